/*
 * Button handler that plays the UI click sound, then deactivates the assigned target object.
 */
using UnityEngine;
using UnityEngine.UI;

public class 关闭按钮 : MonoBehaviour
{
    public GameObject 关闭目标;

    //Unity事件：按钮被点击时触发
    public void clikc_this()
    {
        声音.Instance.播放UI按钮();
        关闭目标.SetActive(false);
    }
}
