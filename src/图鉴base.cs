/*
 * Base component for one codex entry: it holds the linked object, the entry kind and an unlocked
 * flag. 鼠标进入 shows the shared 图鉴UI tooltip and then calls the overridable 刷新提示框, and 鼠标离开 hides
 * it. Both do nothing when 图鉴UI.instance or its tooltip is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
public class 图鉴base : MonoBehaviour
{
    public GameObject 对应物; // 武器、饰品、技能等直接拿过来
    public 图鉴类型 类型; // 武器、饰品、技能等
    public bool 解锁;
    public enum 图鉴类型
    {
        装备,
        套装,
        词条,
        技能,
        职业,
        锻造材料,
    }
    public virtual void 刷新提示框()
    {

    }
    public void 鼠标进入()
    {
        if (图鉴UI.instance == null || 图鉴UI.instance.图鉴提示框 == null) return;
        图鉴UI.instance.图鉴提示框.SetActive(true);
        刷新提示框();
    }
    public void 鼠标离开()
    {
        if (图鉴UI.instance == null || 图鉴UI.instance.图鉴提示框 == null) return;
        图鉴UI.instance.图鉴提示框.SetActive(false);
    }
}
