/*
 * Forwards pointer enter and exit events to a bound panel, which shows or hides the target gem
 * tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 目标宝石栏的鼠标悬停检测。
/// </summary>
public class 升级宝石目标提示触发器 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private 升级宝石面板UI 宿主;

    public void 绑定(升级宝石面板UI 面板)
    {
        宿主 = 面板;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Before 绑定 is called, hovering does nothing.
        宿主?.显示目标宝石提示();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        宿主?.隐藏目标宝石提示();
    }
}
