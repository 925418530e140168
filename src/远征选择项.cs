using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 远征营帐场景选择项。
/// 负责按钮显示文本与点击选择场景。
/// </summary>
public class 远征选择项 : MonoBehaviour
{
    /// <summary>
    /// 场景名称。
    /// </summary>
    public 战斗画面.场景 场景;

    /// <summary>
    /// 家园UI引用。
    /// </summary>
    public 家园UI 家园;

    /// <summary>
    /// 此场景固定产出的类型。
    /// </summary>
    public 建筑项.产出类型 产出;

    /// <summary>
    /// 每周期基础产出值。
    /// </summary>
    public int 产出值;

    /// <summary>
    /// 远征营帐每升一级额外增加的产出值。
    /// </summary>
    public int 升级值 = 0;

    /// <summary>
    /// 该场景是否已解锁。
    /// </summary>
    public bool 解锁;

    /// <summary>
    /// 当前打开的建筑信息面板。
    /// 通过家园管理器统一绑定。
    /// </summary>
    [HideInInspector]
    public 建筑信息 建筑信息UI;

    private void OnEnable()
    {
        // The label is the first child's text. The raw scene name shows when no map translation
        // exists.
        TextMeshProUGUI buttonText = transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        buttonText.text = 家园系统.家园本地化.取("地图_" + 场景.ToString(), 场景.ToString());
    }

    /// <summary>
    /// 场景按钮点击。
    /// </summary>
    public void click_点击()
    {
        if (!解锁)
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
            return;
        }

        声音.Instance.播放UI按钮();

        //优先写入当前正在浏览的远征营帐，避免固定绑定到启动时的 选择建筑索引。
        if (建筑信息UI != null && 建筑信息UI.当前建筑槽 != null)
        {
            // Only this path saves. The path below changes the slot without saving.
            建筑信息UI.当前建筑槽.远征场景 = this;
            建筑信息UI.刷新建筑信息_新版(建筑信息UI.当前建筑槽);
            家园系统.家园管理器.Instance?.保存存档();
            return;
        }

        // 选择建筑索引 is the slot's sibling index in 建筑容器, set when that slot was clicked.
        家园.建筑容器.GetChild(家园.选择建筑索引).GetComponent<建筑项>().远征场景 = this;
        家园.建筑属性UI.GetComponent<建筑信息>().刷新建筑信息();
    }
}
