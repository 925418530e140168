/*
 * Displays one row of a skill damage breakdown: 刷新显示 sets the icon, a formatted damage and
 * hit-count label, a bar whose X scale follows the share, and a one-decimal percent label, and
 * destroys the row when no icon is given.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 单个技能伤害统计条目 - 技能链中每个技能是独立条目
/// 技能树职阶是并列的，同名技能在不同职阶下是独立条目
/// 挂在技能伤害展示窗口的Contentst下的预制体上
/// </summary>
public class 技能伤害项 : MonoBehaviour
{
    [Header("UI引用")]
    public Image 技能图标;
    public TextMeshProUGUI 伤害文本;
    public Transform 进度条;
    public TextMeshProUGUI 进度条百分比;
    [HideInInspector]
    public string 当前技能名;
    /// <summary>
    /// 刷新伤害显示
    /// </summary>
    public bool 刷新显示(Sprite 图标, long 伤害值, float 占比, int 命中次数, string 技能名 = null)
    {
        if (图标 == null)
        {
            // The row removes itself and returns false, so the caller can tell that this entry no
            // longer exists.
            Destroy(gameObject);
            return false;
        }

        if (!string.IsNullOrEmpty(技能名))
        {
            当前技能名 = 技能名;
        }

        if (技能图标 != null)
        {
            技能图标.sprite = 图标;
            技能图标.enabled = true;
        }

        if (伤害文本 != null)
        {
            伤害文本.text = $"{格式化数字(伤害值)} ×{命中次数}";
        }

        if (进度条 != null)
        {
            Vector3 scale = 进度条.localScale;
            // 占比 is a percentage, so 45 gives an X scale of 0.45; values below 0 or above 100 are
            // clamped to the 0 to 1 range.
            scale.x = Mathf.Clamp01(占比 / 100f);
            进度条.localScale = scale;
        }

        if (进度条百分比 != null)
        {
            进度条百分比.text = $"{占比:F1}%";
        }

        return true;
    }

    /// <summary>
    /// 使用游戏符号法格式化数字
    /// </summary>
    private static string 格式化数字(long 数值)
    {
        if (GamePlay.Instance != null)
        {
            return GamePlay.Instance.获取符号法显示文本(数值);
        }

        // Used only when no GamePlay instance exists: 1500 becomes "1.5K" and 2500000 becomes
        // "2.50M".
        if (数值 < 1000) return 数值.ToString();
        if (数值 < 1000000) return $"{数值 / 1000f:F1}K";
        if (数值 < 1000000000) return $"{数值 / 1000000f:F2}M";
        return $"{数值 / 1000000000f:F2}B";
    }
}
