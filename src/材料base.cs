/*
 * Drives a single shared hover tooltip for a material icon. On pointer enter it fills the title
 * and description children of 层级.Instance.资源提示框. A static owner field makes sure only the instance
 * that opened the tooltip can hide it, whether on pointer exit, on disable or on losing focus.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class 材料base : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{

    public string 材料名称;
    public string 材料描述;
    public bool 有产出地;
    public 战斗画面.场景 产出地;
    public enum 材料类型
    {
        转职道具,
        其他,
    }
    public 材料类型 类型;

    public character.职业 升级职业;

    private static 材料base 当前提示来源;
    private GameObject 当前提示框;

    /// <summary>
    /// A translation that comes back empty or equal to its own key counts as missing, and gives an
    /// empty string, so a raw key is never shown.
    /// </summary>
    private static string L(string key)
    {
        string 值 = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(值) && 值 != key) return 值;
        return string.Empty;
    }

    private static string LOr(string key, string fallback)
    {
        string 值 = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(值) && 值 != key) return 值;
        return fallback;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Does nothing while any UI is being right-dragged, so no tooltip pops up mid-drag.
        if (!isActiveAndEnabled || 拖拽UI.正在右键拖拽任意UI) return;
        if (层级.Instance == null || 层级.Instance.资源提示框 == null) return;
        当前提示来源 = this;
        当前提示框 = 层级.Instance.资源提示框;
        当前提示框.SetActive(true);
        层级.Instance.资源提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = L(材料名称);

        var 描述文本 = 层级.Instance.资源提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        // A material that maps to a resource type takes its description from 掉落展示项信息, ahead of the
        // class-item and plain-text branches.
        if (掉落信息服务.Try根据材料定位资源类型(this, out var 资源类型))
        {
            描述文本.text = 掉落展示项信息.生成资源描述(this, 资源类型);
            return;
        }

        if (类型 == 材料类型.转职道具)
        {
            // Falls back to the enum name when there is no translation, so {0} in the template is
            // never left blank.
            string 职业名 = LOr("职业_" + 升级职业.ToString(), 升级职业.ToString());
            string 描述模板 = L(string.IsNullOrEmpty(材料描述) ? "转职道具_生成描述" : 材料描述);
            描述文本.text = string.Format(描述模板, 职业名);
            return;
        }
        描述文本.text = L(材料描述);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        关闭自身提示();
    }

    private void OnDisable()
    {
        关闭自身提示();
    }

    private void OnApplicationFocus(bool 有焦点)
    {
        if (!有焦点) 关闭自身提示();
    }

    private void 关闭自身提示()
    {
        // Clears the static owner only when this instance holds it. A late exit from another icon
        // therefore cannot hide a tooltip that is now showing for someone else.
        if (ReferenceEquals(当前提示来源, this))
        {
            当前提示来源 = null;
            if (当前提示框 != null) 当前提示框.SetActive(false);
        }
        当前提示框 = null;
    }
}
