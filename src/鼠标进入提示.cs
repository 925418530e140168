/*
 * Shows the tishi object while the pointer is over this element and hides it on leave.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class 鼠标进入提示 : MonoBehaviour
{
    public GameObject tishi;
    public void 鼠标进入()
    {
        tishi.SetActive(true);
    }

    public void 鼠标离开()
    {
        tishi.SetActive(false);
    }
}
