/*
 * Shows a coloured floating text, such as a damage or heal number, that rises in three timed
 * stages and then deactivates its own GameObject. 发射伤害数字 sets the text, position, scale and colour
 * from the 伤害类型, then starts 飞字动画. The coroutine handle is kept in _当前动画, so calling 发射伤害数字 again
 * on the same object cancels the flight already running. At the end the object is deactivated, not
 * destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class 伤害数字 : MonoBehaviour
{

    public TextMeshProUGUI 文本;//文本UI
    public 伤害类型 文字类型; //判断伤害类型
    /// <summary>
    /// Handle of the running flight coroutine. It is null while idle and is set back to null by
    /// 飞字动画 when the flight ends.
    /// </summary>
    private Coroutine _当前动画;

    /// <summary>
    /// 伤害类型枚举：决定伤害数字的文字颜色
    /// </summary>
    public enum 伤害类型
    {
        普通,
        闪避,
        暴击,
        治疗,
        回蓝,
        格挡,
        绿色,
        红色,
        紫色,
        治疗暴击
    }

    /// <summary>
    /// 发射伤害数字：在指定位置显示伤害数值并播放飞行动画
    /// </summary>
    /// <param name="类型">伤害类型，决定文字颜色和视觉效果</param>
    /// <param name="伤害">要显示的伤害值或文本内容</param>
    /// <param name="起始位置">伤害数字显示的世界坐标位置</param>
    public void 发射伤害数字(伤害类型 类型, string 伤害, Vector3 起始位置)
    {
        // 停止之前的动画
        if (_当前动画 != null)
        {
            // Stopping the old flight first keeps two coroutines from writing position and scale
            // at the same time.
            StopCoroutine(_当前动画);
        }

        文本.text = 伤害;
        transform.position = 起始位置;
        // Scale is reset because an interrupted flight may have left it anywhere between 1.0 and
        // 1.2.
        transform.localScale = Vector3.one;

        文字类型 = 类型;

        // 根据类型设置颜色
        switch (类型)
        {
            case 伤害类型.普通:
                文本.color = new Color(1f, 0.33f, 0.33f, 1f); // 浅红色
                break;
            case 伤害类型.闪避:
                文本.color = new Color(0.48f, 0.47f, 0.96f, 1f); // 蓝紫色
                break;
            case 伤害类型.暴击:
                文本.color = new Color(0.96f, 0.74f, 0.07f, 1f); // 金色
                break;
            case 伤害类型.治疗:
                文本.color = new Color(0.75f, 1f, 0.66f, 1f); // 绿色
                break;
            case 伤害类型.治疗暴击:
                文本.color = new Color(1f, 0.84f, 0f, 1f); // 金色
                break;
            case 伤害类型.回蓝:
                文本.color = new Color(0f, 0.81f, 1f, 1f); // 蓝色
                break;
            case 伤害类型.格挡:
                文本.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f); // 白色
                break;
            case 伤害类型.绿色:
                文本.color = new Color(0 / 255f, 255 / 255f, 153 / 255f, 255 / 255f); // 蓝绿色
                break;
            case 伤害类型.红色:
                文本.color = new Color(1f, 0f, 0.16f, 1f); // 红色
                break;
            case 伤害类型.紫色:
                文本.color = new Color(0.8f, 0.2f, 1f, 1f); // 紫色
                break;
        }

        _当前动画 = StartCoroutine(飞字动画(起始位置));
    }

    /// <summary>
    /// The whole flight takes about 1.0 s: a 0.2 s rise, a 0.6 s drift and a 0.2 s finish. Each
    /// stage advances by Time.deltaTime, so its length does not depend on frame rate.
    /// </summary>
    private IEnumerator 飞字动画(Vector3 起始位置)
    {
        // === 阶段1：上升 (0-0.2秒) ===
        Vector3 阶段1目标 = 起始位置 + new Vector3(0, 0.2f, 0);
        float t = 0f;

        while (t < 0.2f)
        {
            t += Time.deltaTime;
            // Clamp01 caps the last frame's progress at 1. For example, if t jumps from 0.19 to
            // 0.206, progress is 1 and the text lands exactly on 阶段1目标.
            float progress = Mathf.Clamp01(t / 0.2f);
            transform.position = Vector3.Lerp(起始位置, 阶段1目标, progress);
            // 阶段1中图标从1.0放大到1.2
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.2f, progress);
            yield return null;
        }

        // === 阶段2：随机偏移上飘 (0.2-0.8秒) ===
        float ran = Random.Range(-0.4f, 0.4f);
        // Each stage starts from the actual position, so stages chain without jumps.
        Vector3 阶段2起点 = transform.position;
        Vector3 阶段2目标 = 阶段2起点 + new Vector3(ran, 0.4f, 0);
        t = 0f;

        while (t < 0.6f)
        {
            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / 0.6f);
            transform.position = Vector3.Lerp(阶段2起点, 阶段2目标, progress);

            // 缩放恢复到1.0（前0.2秒完成）
            if (t < 0.2f)
            {
                // The shrink from 1.2 back to 1.0 runs only during the first 0.2 s of this 0.6 s
                // stage. After that, scale is not written again.
                float scaleProgress = Mathf.Clamp01(t / 0.2f);
                transform.localScale = Vector3.Lerp(Vector3.one * 1.2f, Vector3.one, scaleProgress);
            }
            yield return null;
        }

        // === 阶段3：继续上飘后隐藏 (0.8-1.0秒) ===
        Vector3 阶段3起点 = transform.position;
        // The last stage adds another ran sideways and 0.25 upward, for a total rise of 0.85.
        Vector3 阶段3目标 = 阶段3起点 + new Vector3(ran, 0.25f, 0);
        t = 0f;

        while (t < 0.2f)
        {
            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / 0.2f);
            transform.position = Vector3.Lerp(阶段3起点, 阶段3目标, progress);
            yield return null;
        }

        // Cleared before deactivating, so the next 发射伤害数字 finds no coroutine to stop.
        _当前动画 = null;

        // Deactivating ends the flight. The object must be reactivated before it can run another
        // coroutine.
        gameObject.SetActive(false);
    }




}
