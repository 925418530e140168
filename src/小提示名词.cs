using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using static UnityEngine.EventSystems.EventTrigger;

/// <summary>
/// Shows the shared 小提示框 tooltip while the pointer is over this element, with the translated 提示名称
/// as its text, and hides it on exit.
/// </summary>
public class 小提示名词 : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    public string 提示名称;
    public void OnPointerExit(PointerEventData eventData)
    {
        层级.Instance.小提示框.SetActive(false);
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        层级.Instance.小提示框.SetActive(true);
        string 名称 = LocalizationManager.GetTranslation(提示名称);
        if (string.IsNullOrEmpty(名称)) 名称 = 提示名称;  //本地化完成
        // The text goes to child 0 of the tooltip.
        层级.Instance.小提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 名称;
    }
}
