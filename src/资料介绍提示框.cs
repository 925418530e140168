/*
 * Shows a localized description in the shared tooltip on hover and hides it on exit. 提示名称 is the
 * localization key and also the fallback text when the translation is empty. With 仅不可用时显示 set, the
 * tooltip appears only while the linked Button is not interactable. For the cooldown key, an extra
 * red line is added when the shown character's raw cooldown reduction gives a positive overflow
 * coefficient.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using I2.Loc;
using DG.Tweening;

public class 资料介绍提示框 : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    public string 提示名称;

    public void OnPointerExit(PointerEventData eventData)
    {
        层级.Instance.介绍提示框.SetActive(false);
    }

    public bool 仅不可用时显示;

    public GameObject 关联按钮;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // With no linked button, or a button lacking a Button component, the flag has no effect
        // and the tooltip is always shown.
        if (仅不可用时显示 && 关联按钮 != null)
        {
            UnityEngine.UI.Button 按钮 = 关联按钮.GetComponent<UnityEngine.UI.Button>();
            if (按钮 != null && 按钮.interactable)
            {
                层级.Instance.介绍提示框.SetActive(false);
                return;
            }
        }

        层级.Instance.介绍提示框.SetActive(true);
        string 翻译文本 = LocalizationManager.GetTranslation(提示名称);
        if (string.IsNullOrEmpty(翻译文本))
        {
            翻译文本 = 提示名称;
        }

        if (提示名称 == "属性介绍_技能冷却")
        {
            character 角色 = 层级.Instance != null && 层级.Instance.单独角色属性框 != null
                ? 层级.Instance.单独角色属性框.对应角色
                : null;
            // Passes 0 when there is no character or the value is not positive.
            float 原始冷却 = 角色 != null && 角色.true_原始冷却缩减 > 0
                ? 角色.true_原始冷却缩减
                : 0f;
            float 冷却溢出系数 = character.计算冷却溢出伤害加成(原始冷却, 0.01f, 0.7f);
            if (冷却溢出系数 > 0f)
            {
                string 溢出提示 = LocalizationManager.GetTranslation("冷却溢出说明");
                // Skips the extra line when the lookup is empty or returns the key text itself, so
                // the raw key never appears in red.
                if (!string.IsNullOrEmpty(溢出提示) && 溢出提示 != "冷却溢出说明")
                {
                    翻译文本 = 翻译文本 + "\n<color=#FF6266>" + 溢出提示 + "</color>";
                }
            }
        }

        层级.Instance.介绍提示框.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = 翻译文本;
    }
}
