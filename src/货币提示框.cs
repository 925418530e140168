/*
 * Shows the full coin or diamond amount in the shared description tooltip while the pointer is
 * over this element. On enter, the tooltip's first child text is filled from GamePlay, unless
 * GamePlay is absent or some UI is being right-dragged. Leaving the element hides the tooltip in
 * every case.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class 货币提示框 : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    public enum 货币类型
    {
        金币,
        钻石
    }
    public 货币类型 类型;
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (GamePlay.Instance == null)
        {
           return;
        }
        if (!拖拽UI.正在右键拖拽任意UI)
        {
            层级.Instance.介绍提示框.SetActive(true);
            string 介绍文本 = "";
            switch (类型)
            {
                case 货币类型.金币:
                    介绍文本 = GamePlay.Instance.获取金币完整数字();
                    break;
                // The only type other than 金币 is 钻石, so this branch shows the diamond amount.
                default:
                    介绍文本 = GamePlay.Instance.获取钻石完整数字();
                    break;
            }

            层级.Instance.介绍提示框.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = 介绍文本;
        }
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        层级.Instance.介绍提示框.SetActive(false);
    }
}
