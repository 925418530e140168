/*
 * Fills a recruitment progress image a fixed step per frame after the recruit UI is hidden. When
 * the image is full, it shows the recruited-character frame, plus two more frames in triple mode,
 * and hides the loading frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class 招募读条 : MonoBehaviour
{
    public Image 进度条;
    public 层级 层级;
    private float 进度速度 = 0.015f;

    private bool 已完成;

    void OnEnable()
    {
        // 初始化进度条
        进度条.fillAmount = 0;
        已完成 = false;
        enabled = true;
        层级.Instance.招募UI.SetActive(false);
    }

    void Update()
    {
        if (已完成)
            return;

        // Adds a fixed 0.015 per frame rather than per second, so filling takes about 67 frames at
        // any frame rate.
        进度条.fillAmount += 进度速度;
        if (进度条.fillAmount >= 1)
        {
            进度条.fillAmount = 1;
            已完成 = true;
            OnProgressComplete();
        }
    }

    void OnProgressComplete()
    {
        层级.Instance.招募角色框.SetActive(true);
        if (层级.Instance.招募三连简历模式)
        {
            层级.Instance.招募角色框2.SetActive(true);
            层级.Instance.招募角色框3.SetActive(true);
            // Triple mode is cleared after one use, so the next run shows one frame unless the
            // flag is set again.
            层级.Instance.招募三连简历模式 = false;
        }
        层级.Instance.招募读条框.SetActive(false);
    }
}
