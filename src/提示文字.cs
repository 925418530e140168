/*
 * Tooltip widget whose text starts hidden and is toggled by the pointer enter and leave methods;
 * each enable resets scale to 1.2 and pulses to 1.3 and back over 0.4 s.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class 提示文字 : MonoBehaviour
{
    private void Start()
    {
        text.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Scale is reset on each enable so repeated pulses don't keep growing from a previous
        // animation.
        transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        Sequence S = DOTween.Sequence();

        S.Append(transform.DOScale(1.3f, 0.2f));
        S.Append(transform.DOScale(1.2f, 0.2f));
    }

    public TextMeshProUGUI text;
    public string 文本;

    public void 鼠标进入()
    {
        text.gameObject.SetActive(true);
    }

    public void 鼠标离开()
    {
        text.gameObject.SetActive(false);
    }
}
