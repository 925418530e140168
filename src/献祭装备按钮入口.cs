/*
 * Passes pointer enter, exit and click on this button to a 锻造台UI, so the station handles hover and
 * opening the sacrifice panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class 献祭装备按钮入口 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public 锻造台UI 锻造台;
    private Button 按钮;

    private void Awake()
    {
        按钮 = GetComponent<Button>();
        if (锻造台 == null)
        {
            // Passing true also searches inactive parents.
            锻造台 = GetComponentInParent<锻造台UI>(true);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (锻造台 != null)
        {
            锻造台.鼠标进入献祭装备按钮();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (锻造台 != null)
        {
            锻造台.鼠标离开献祭装备按钮();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Without a station or a Button, clicks are ignored.
        if (锻造台 == null || 按钮 == null)
        {
            return;
        }

        锻造台.click_打开献祭装备();
    }
}
