/*
 * Swaps this object's Image sprite between the settings UI's normal and selected border sprites as
 * the pointer enters and leaves, starting from the normal one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class 设置_进入格子 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public 设置UI 设置Ui;
    private void Start()
    {
        GetComponent<Image>().sprite = 设置Ui.普通边框材质;
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        GetComponent<Image>().sprite = 设置Ui.选中边框材质;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        GetComponent<Image>().sprite = 设置Ui.普通边框材质;
    }
}
