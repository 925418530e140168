/*
 * A shop card for a global blessing that shows its localized name and description and grows while
 * the pointer is over it. Holding the left mouse button over it fills a progress image, and after
 * three seconds it grants the blessing through GamePlay.Instance and hides the shop. Leaving the
 * card stops the timer, and releasing the button resets the timer and the fill.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 赐福UI : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}


public class 赐福base : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler,UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IPointerDownHandler
{
    public 商店UI 商店;
    public Sprite 背景图;
    public GamePlay.全局赐福 赐福;
    public int 数值;

    public float 持续按的时间;

    public bool 在范围内;
    /// <summary>
    /// Child 0 gets the name and child 1 the description, formatted with 数值 and followed by a
    /// duration line formatted with 30; both keys use 赐福's enum name.
    /// </summary>
    public void 刷新描述()
    {
        transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("赐福_"+赐福.ToString());
        transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("赐福描述_"+赐福.ToString()), 数值)
            + string.Format(LocalizationManager.GetTranslation("通用_持续分钟"), 30);
    }
    
     public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.5f);
        在范围内 = true;
    }
    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f);
        在范围内 = false;
    }
    
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        持续按的时间 = 0;
        transform.GetChild(2).GetComponent<Image>().fillAmount = 0;
    }
    
    void Update()
    {
        // Fill is elapsed hold time over three seconds, so 1.5 seconds of holding gives a fill of
        // 0.5.
        if (在范围内&&Input.GetMouseButton(0))
        {
            持续按的时间 += Time.deltaTime;
            transform.GetChild(2).GetComponent<Image>().fillAmount = 持续按的时间/3;

            if (持续按的时间 >= 3)
            {
                获得赐福();
            }
        }
    }

    public void 获得赐福()
    {
        GamePlay.Instance.获得赐福(this, 0);
        商店.gameObject.SetActive(false);
    }
}
