/*
 * Supplies the bullet class with its path-shape enum, tuning fields, reusable query buffers, and a
 * set of static helpers that keep damage and health values finite and in range. The helpers can be
 * used one at a time. 限制伤害到有限值 replaces NaN and infinity. 量化大数伤害 rounds very large values to
 * coarse steps. The rounding and saturating helpers convert values into int or long without
 * wrapping. 安全扣减生命 lowers true_hp but never below a floor. 尝试拦截凤凰羽毛致命伤 gives the accessory manager
 * the first say on a lethal hit to a player.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using System.Linq;
using System;

public partial class 子弹Base : MonoBehaviour
{
    /// <summary>子弹路径形态</summary>
    public enum 子弹形态
    {
        近战,     // 直接生成在角色手中
        直接发射, // 从角色位置直线发射
        追踪敌人, // 自动寻找并追踪敌人
        环绕,     // 围绕角色旋转
        抛物线,   // 抛物线轨迹
        曲线投射, // 可调节弯曲度的抛物线轨迹
    }

    [Tooltip("0表示直线，数值越大曲线越明显")]
    public float 曲线强度 = 1f;
    public float 转化刚体时间 = 1f;
    [Tooltip("数值越大，波动越频繁")]
    public float waveFrequency = 5f;
    [Tooltip("0表示直线，数值越大曲线起伏越大")]
    public float waveAmplitude = 1f;
    
    // #spare_controls - 复用集合和List到字段级别，避免每次创建新对象
    private readonly Dictionary<UnityEngine.SpriteRenderer, UnityEngine.Color> 火焰剑原始颜色缓存 = new Dictionary<UnityEngine.SpriteRenderer, UnityEngine.Color>();
    /// <summary>
    /// These buffers are readonly arrays created once and reused for every query that fills them. A
    /// query can therefore hold at most 32 or 48 colliders at a time.
    /// </summary>
    private readonly Collider2D[] _落点命中缓存 = new Collider2D[32];
    private readonly Collider2D[] _灵魂裂变缓存 = new Collider2D[48];
    private readonly Collider2D[] _爆瓶扩散缓存 = new Collider2D[48];
    private readonly Collider2D[] _连锁反应缓存 = new Collider2D[48];
    /// <summary>
    /// These sets hold int keys, so adding the same key twice is a no-op. They can record a target
    /// at most once per set.
    /// </summary>
    private readonly HashSet<int> 天赋弹射命中 = new HashSet<int>();
    private Vector3 原始缩放 = Vector3.one;
    private float 原始圆形半径 = -1f;
    private readonly HashSet<int> 已命中目标 = new HashSet<int>();
    private readonly Dictionary<int, int> 雷电领域命中次数 = new Dictionary<int, int>();
    
    // 剑圣穿梭衰减系数
    public float 剑圣穿梭衰减 = 1f;
    
    // 缓存被屏蔽的渲染器列表，恢复时使用（使用 UnityEngine 命名空间限定以避免类型冲突）
    private readonly List<UnityEngine.SpriteRenderer> _被屏蔽的精灵渲染器 = new List<UnityEngine.SpriteRenderer>();
    private readonly List<UnityEngine.TrailRenderer> _被屏蔽的拖尾渲染器 = new List<UnityEngine.TrailRenderer>();
    private readonly List<UnityEngine.LineRenderer> _被屏蔽的线段渲染器 = new List<UnityEngine.LineRenderer>();

    /// <summary>
    /// 确保临时技能容器不会无限堆积，避免命中特效残留导致的持续性能衰减。
    /// </summary>
    private static void 控制临时触发技能数量(Transform 临时技能表)
    {
        // A missing container means there is nothing to trim.
        if (临时技能表 == null)
        {
            return;
        }

        const int 最大临时技能数量 = 48;
        // The extra +1 leaves room for the child about to be added. Example: with 50 children, 50
        // - 48 + 1 = 3 are destroyed, so the next addition brings the count back to 48. With 47 or
        // fewer children, Max keeps the result at 0 and the loop does not run.
        int 超出数量 = Mathf.Max(0, 临时技能表.childCount - 最大临时技能数量 + 1);

        // Object.Destroy is deferred to the end of the frame, so childCount does not shrink during
        // this loop. That is why GetChild(i) with a rising i reaches successive children rather
        // than skipping any.
        for (int i = 0; i < 超出数量; i++)
        {
            if (临时技能表.childCount <= 0)
            {
                break;
            }

            // Children from index 0 upward are taken as the oldest because newly parented children are appended last.
            Transform 最旧临时技能 = 临时技能表.GetChild(i);
            if (最旧临时技能 != null)
            {
                UnityEngine.Object.Destroy(最旧临时技能.gameObject);
            }
        }
    }

    private static SkillBase 获取饰品技能归属来源(SkillBase 来源技能)
    {
        if (来源技能 == null)
        {
            return null;
        }

        // A skill that lists a different owner is credited to that owner. A skill whose owner
        // field is null or points to itself is returned unchanged, and a null input gives null.
        if (来源技能.归属技能引用 != null && 来源技能.归属技能引用 != 来源技能)
        {
            return 来源技能.归属技能引用;
        }

        return 来源技能;
    }

    private static float 限制伤害到有限值(float 数值)
    {
        // NaN becomes 0. Positive and negative infinity become the largest and most negative
        // finite floats. Finite values pass through as they are.
        if (float.IsNaN(数值))
        {
            return 0f;
        }

        if (float.IsInfinity(数值))
        {
            return float.IsPositiveInfinity(数值) ? float.MaxValue : float.MinValue;
        }

        return 数值;
    }

    /// <summary>
    /// 仅在超大数值下进行保留约两位有效数字的量化，避免无限凝视时出现过度精细的个位伤害。
    /// </summary>
    private static float 量化大数伤害(float 数值)
    {
        // Zero, NaN and infinity are returned as they are, so the division and rounding below only
        // ever see finite non-zero values.
        if (float.IsNaN(数值) || float.IsInfinity(数值) || 数值 == 0f)
        {
            return 数值;
        }

        float 绝对值 = Mathf.Abs(数值);
        // Any magnitude below 大数值量化阈值 keeps its exact value.
        if (绝对值 < 大数值量化阈值)
        {
            return 数值;
        }

        // The thresholds rise in order, so each later if overrides the step set before it.
        // Example: 2,345,678 takes step 10,000; 234.5678 rounds to 235, giving 2,350,000. The sign
        // is kept because the signed value is the one divided.
        float 量化步长 = 1000f;
        if (绝对值 >= 1000000f)
        {
            量化步长 = 10000f;
        }

        if (绝对值 >= 10000000f)
        {
            量化步长 = 100000f;
        }

        if (绝对值 >= 100000000f)
        {
            量化步长 = 1000000f;
        }

        if (绝对值 >= 1000000000f)
        {
            量化步长 = 10000000f;
        }

        return Mathf.Round(数值 / 量化步长) * 量化步长;
    }

    /// <summary>
    /// 伤害统一取整，传给 character 带四舍五入
    /// </summary>
    private static int 安全四舍五入伤害(double 伤害, int 最低值 = 0)
    {
        // The double-to-int rounding is done by character.安全四舍五入到Int.
        int 四舍五入值 = character.安全四舍五入到Int(伤害);
        // A floor of 0 or below still clamps negatives to 0. A positive floor lifts small hits.
        // Example: with 最低值 = 1, a damage that rounds to 0 returns 1.
        if (最低值 <= 0)
        {
            return Mathf.Max(0, 四舍五入值);
        }

        return Mathf.Max(最低值, 四舍五入值);
    }

    private static long 安全相加整型(long 当前值, long 增量)
    {
        try
        {
            // checked makes overflow throw instead of wrapping. Overflow can only happen in the
            // direction of 增量, so the catch saturates toward that sign. Example: long.MaxValue - 1
            // plus 5 returns long.MaxValue.
            return checked(当前值 + 增量);
        }
        catch (OverflowException)
        {
            return 增量 >= 0 ? long.MaxValue : long.MinValue;
        }
    }

    private static int 饱和转换伤害(float 伤害)
    {
        // Non-positive, NaN and infinite damage all count as no damage.
        if (float.IsNaN(伤害) || float.IsInfinity(伤害) || 伤害 <= 0f)
        {
            return 0;
        }

        // int.MaxValue converts to the float 2147483648. Any float at or above it would overflow
        // the cast, so such values saturate instead.
        if (伤害 >= int.MaxValue)
        {
            return int.MaxValue;
        }

        // The cast truncates toward zero, so 12.9 becomes 12.
        return (int)伤害;
    }

    private static long 饱和转换统计伤害(float 伤害)
    {
        if (float.IsNaN(伤害) || float.IsInfinity(伤害) || 伤害 <= 0f)
        {
            return 0L;
        }

        // This does the same saturation as the int version, but for long. Any float at or above
        // long.MaxValue, once converted, is capped.
        if (伤害 >= long.MaxValue)
        {
            return long.MaxValue;
        }

        return (long)伤害;
    }

    /// <summary>
    /// 统一的伤害定性：物理/魔法。
    /// </summary>
    private enum 伤害类型 { 物理, 魔法 }

    /// <summary>
    /// 安全地扣减目标生命，不低于保留下限。
    /// </summary>
    private static bool 安全扣减生命(character 目标, long 伤害值, long 最低保留生命 = 0L)
    {
        // A null target or non-positive damage leaves health untouched and reports no lethal hit.
        if (目标 == null || 伤害值 <= 0)
        {
            return false;
        }

        // A negative floor is treated as 0.
        long 保留下限 = 最低保留生命 < 0 ? 0 : 最低保留生命;
        long 扣减后生命 = 目标.true_hp - 伤害值;
        // The hit counts as reaching the floor when the result is at or below it. Example: true_hp
        // 100, damage 100, floor 0 sets hp to 0 and returns true. Damage 99 leaves 1 and returns
        // false.
        if (扣减后生命 <= 保留下限)
        {
            目标.true_hp = 保留下限;
            return true;
        }

        目标.true_hp = 扣减后生命;
        return false;
    }

    /// <summary>
    /// 子弹命中致命伤害前，优先交由 饰品词条管理器 判定凤凰羽毛是否可复活。
    /// 这里只对“本次伤害会把玩家直接打到 0 血以下/等于 0 血”的情况触发。
    /// </summary>
    private static bool 尝试拦截凤凰羽毛致命伤(character 目标, long 伤害值)
    {
        if (目标 == null || 伤害值 <= 0)
        {
            return false;
        }

        // Only player-type targets are offered to the revive check.
        if (目标.类型 != character.角色类型.玩家)
        {
            return false;
        }

        // The check applies only while the target is still alive and this hit alone would bring hp
        // to 0 or below. Example: hp 50 qualifies at damage 50 but not at 49.
        if (目标.true_hp <= 0 || 伤害值 < 目标.true_hp)
        {
            return false;
        }

        // Without a manager instance, no revive can happen and the hit goes through.
        if (饰品词条管理器.Instance == null)
        {
            return false;
        }

        return 饰品词条管理器.Instance.检查凤凰羽毛复活(目标);
    }

    private static int 饱和转换到Int(long 数值)
    {
        // Values outside the int range are clamped to its ends rather than wrapped.
        if (数值 > int.MaxValue)
        {
            return int.MaxValue;
        }

        if (数值 < int.MinValue)
        {
            return int.MinValue;
        }

        return (int)数值;
    }
}
