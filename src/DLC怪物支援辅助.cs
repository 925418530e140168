/*
 * Static helpers shared by the monster support skills. One gathers living monsters from the enemy
 * layer, one draws a dotted line out of flash effects, and two add HP or shield as a fraction of
 * maximum HP. The gatherer hands back one shared static list that it clears on every call. A
 * caller must therefore finish iterating the list before anything calls the gatherer again. The
 * heal and shield helpers return only the amount actually gained after clamping, and they show
 * floating text only when that amount is positive.
 */
using UnityEngine;

public static class DLC怪物支援辅助
{
    /// <summary>
    /// Each call to 收集存活怪物 clears and refills this same instance, so any list returned earlier
    /// becomes invalid.
    /// </summary>
    private static readonly System.Collections.Generic.List<character> 缓存 = new System.Collections.Generic.List<character>(8);

    public static System.Collections.Generic.List<character> 收集存活怪物(character 释放者, bool 包含自己, float 最大距离 = 0f)
    {
        缓存.Clear();
        if (释放者 == null || 层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            return 缓存;
        }

        // A maximum distance of 0.01 or less disables the range check. Otherwise the squared
        // radius is compared with squared distances, so a radius of 2.6 gives 6.76.
        float 距离平方 = 最大距离 <= 0.01f ? 0f : 最大距离 * 最大距离;
        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            var child = 层级.Instance.敌人层.GetChild(i);
            if (child == null || !child.gameObject.activeInHierarchy) continue;
            character 角色 = child.GetComponent<character>();
            // Skips units in the death state and units at 0 HP or less, even while their objects
            // are still active.
            if (角色 == null || 角色.状态 == 角色状态.死亡 || 角色.true_hp <= 0) continue;
            if (!包含自己 && 角色 == 释放者) continue;
            if (距离平方 > 0f && (角色.transform.position - 释放者.transform.position).sqrMagnitude > 距离平方) continue;
            缓存.Add(角色);
        }

        return 缓存;
    }

    public static void 播放连线(Vector3 起点, Vector3 终点, Color 颜色)
    {
        int 节点 = 10;
        for (int i = 0; i <= 节点; i++)
        {
            float 比例 = (float)i / (float)节点;
            Vector3 位置 = Vector3.Lerp(起点, 终点, 比例);
            // Eleven points are spawned, at i = 0 to 10. The point scale peaks at the midpoint: a
            // ratio of 0.5 gives 0.16 + 1 × 0.12 = 0.28, and both ends give 0.16. The lifetime
            // grows slightly toward the end point.
            float 缩放 = 0.16f + (1f - Mathf.Abs(比例 - 0.5f) * 2f) * 0.12f;
            AffixVFXHelper.播放闪光核心特效(位置, 颜色, 缩放, 0.35f + 比例 * 0.08f);
        }
    }

    public static long 治疗怪物(character 目标, float 生命比例, string 飞字前缀)
    {
        if (目标 == null || 目标.true_maxHP <= 0) return 0L;
        long 原有生命 = 目标.true_hp;
        // The heal is rounded and is always at least 1. For example, a max HP of 1000 at 0.12
        // gives 120.
        long 回复量 = System.Math.Max(1L, (long)System.Math.Round((double)目标.true_maxHP * (double)生命比例));
        目标.true_hp = System.Math.Min(目标.true_maxHP, 目标.true_hp + 回复量);
        // Measured after clamping to max HP, so a target already at full HP gains 0 and gets no
        // floating text.
        long 实际回复 = System.Math.Max(0L, 目标.true_hp - 原有生命);
        if (实际回复 > 0L && GamePlay.Instance != null)
        {
            string 实际文本 = string.IsNullOrEmpty(飞字前缀) ? "+" + 实际回复.ToString() : 飞字前缀 + "+" + 实际回复.ToString();
            GamePlay.Instance.发射飞字(目标.transform.position, global::伤害数字.伤害类型.治疗, 实际文本);
        }
        return 实际回复;
    }

    public static long 叠加护盾(character 目标, float 生命比例)
    {
        if (目标 == null || 目标.true_maxHP <= 0) return 0L;
        long 护盾额度 = System.Math.Max(1L, (long)System.Math.Round((double)目标.true_maxHP * (double)生命比例));
        // The total shield is capped at 45% of max HP. With a max HP of 1000 and a ratio of 0.18,
        // casts add 180, then 180, then only 90 once the cap of 450 is reached.
        long 护盾上限 = System.Math.Max(1L, (long)System.Math.Round(目标.true_maxHP * 0.45));
        long 原有护盾 = 目标.true_护盾;
        // There is also an absolute cap of 2,000,000,000, whatever the 45% cap works out to.
        目标.true_护盾 = System.Math.Min(2000000000L, System.Math.Min(护盾上限, 目标.true_护盾 + 护盾额度));
        // The maximum shield is raised when needed so it is never below the current shield.
        目标.true_max护盾 = System.Math.Max(目标.true_max护盾, 目标.true_护盾);
        long 实际增加 = System.Math.Max(0L, 目标.true_护盾 - 原有护盾);
        if (实际增加 > 0L && GamePlay.Instance != null)
        {
            // Shown in the mana-restore float style, with the localized shield word before the
            // amount.
            GamePlay.Instance.发射飞字(目标.transform.position + Vector3.up * 0.25f, global::伤害数字.伤害类型.回蓝, I2.Loc.LocalizationManager.GetTranslation("词_护盾") + "+" + 实际增加.ToString());
        }
        return 实际增加;
    }
}
