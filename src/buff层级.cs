using UnityEngine;

/// <summary>
/// Holds Inspector references to eight status-effect objects, and clears a character's debuffs by
/// destroying every child under that character's debuff transform.
/// </summary>
public class buff层级 : MonoBehaviour
{
    public GameObject 中毒;
    public GameObject 燃烧;
    public GameObject 流血;
    public GameObject 眩晕;
    public GameObject 寄生;
    public GameObject 减速;
    public GameObject 冻结;
    public GameObject 防御;

    /// <summary>
    /// 清除角色身上的所有负面BUFF
    /// </summary>
    /// <param name="角色">要清除BUFF的角色</param>
    public void 清除角色所有负面BUFF(character 角色)
    {
        if (角色 == null || 角色.debuff == null)
            return;

        // 遍历角色的debuff子对象并销毁
        for (int i = 角色.debuff.childCount - 1; i >= 0; i--)
        {
            // Destroy is deferred to the end of the frame, so the children stay under debuff, and
            // childCount is unchanged, until then.
            Destroy(角色.debuff.GetChild(i).gameObject);
        }
    }
    
}
