using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base component for an equipment set effect. It finds the owning character from its grandparent
/// transform and, on Start, calls the four virtual description hooks. Subclasses override those
/// hooks, and any coroutines they start are stopped on disable or destroy.
/// </summary>
public class 套装效果 : MonoBehaviour
{
    public character 释放人;
    public EquipBase.装备套装 套装类型; //应使用角色固有枚举
    public string 名字; //套装名称（。。。。之光）

    public int 套装件数; //当前装备数量

    public string 主描述; //主描述（开启xx套装）
    public string 三件描述; //三层套装效果，第一个1已经有加准备，不需要写，从第二层开始写
    public string 四件描述; //四层套装效果
    public string 五件描述; //五层套装效果
    public string 套装描述; //全局套装描述，会拼接在套件效果后，用于显示额外的套装效果，此变量比较自由，小恶魔使用其显示额外提示

    private void Awake()
    {
        初始化释放人();
    }

    private void OnEnable()
    {
        初始化释放人();
    }

    void Start()
    {
        初始化释放人();
        刷新描述();
    }

    protected virtual void OnDisable()
    {
        StopAllCoroutines();
    }

    protected virtual void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Returns at once if 释放人 is already set. Otherwise it expects the chain character → equipment
    /// parent → this object. It runs from Awake, OnEnable and Start, so a missing parent at Awake
    /// can still be resolved later.
    /// </summary>
    private void 初始化释放人()
    {
        if (释放人 != null)
        {
            return;
        }

        Transform 装备父物体 = transform.parent;
        if (装备父物体 == null)
        {
            return;
        }

        Transform 角色根物体 = 装备父物体.parent;
        if (角色根物体 == null)
        {
            return;
        }

        释放人 = 角色根物体.GetComponent<character>();
    }

    /// <summary>
    /// Calls the hooks in a fixed order: main, then three-, four- and five-piece. The base bodies
    /// are empty.
    /// </summary>
    public void 刷新描述()
    {
        主描述刷新();
        三件效果();
        四件效果();
        五件效果();
    }

    /// <summary>
    /// 主描述刷新，用于显示主描述
    /// </summary>
    public virtual void 主描述刷新()
    {

    }

    /// <summary>
    /// 显示三装备效果，原描述无需带生效层数，游戏本体统一加
    /// </summary>
    public virtual void 三件效果()
    {

    }

    /// <summary>
    /// 显示四装备效果，原描述无需带生效层数，游戏本体统一加
    /// </summary>
    public virtual void 四件效果()
    {

    }

    /// <summary>
    /// 显示五装备效果，原描述无需带生效层数，游戏本体统一加
    /// </summary>
    public virtual void 五件效果()
    {

    }
}
