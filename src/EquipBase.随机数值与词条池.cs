/*
 * Rebuilds an item's random stats and its affix list. 生成随机装备数值 resets to the base snapshot and
 * notes which attributes are active. It then picks a quality multiplier and level limit, fills
 * quality base stats, and clears old affixes before 生成特殊词条 adds new ones. After that it scales
 * each nonzero attribute by level, quality and a random factor, applies crit and cooldown
 * exclusivity, prices the item and restores any core attribute left at zero. The affix helpers
 * build pools from the drop config, drop entries that don't match the equipment type, make
 * weighted draws and instantiate affixes under the container.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;


public partial class EquipBase : EquipData

{
    /// <summary>
    /// When 跳过随机词条 is true it is only passed on to 生成特殊词条. Every other step runs regardless,
    /// including the scaling below.
    /// </summary>
    public void 生成随机装备数值(bool 跳过随机词条 = false)
    {
        // The snapshot restore must come first. The core set read on the next line is meant to
        // reflect only the prefab's own attributes, and each scaling step below grows the current
        // value, so skipping the reset would compound the old results.
        恢复到基础属性快照();
        HashSet<属性类型> 需要保留的核心属性 = 获取当前核心属性集合();
        // Each formula below uses the item's current 等级 as its level input.
        int 最大等级 = 等级;
        // 基础数值与属性缩放概率
        float 天赋加成概率 = 0;

        // Maps quality to a multiplier used by every scaling step below, and sets 限制等级 to the
        // level minus an offset that shrinks as quality rises. For example, quality 5 at level 20
        // gives a multiplier of 1.8 and a limit of 16. At level 11 the threshold is not passed, so
        // 限制等级 keeps whatever value it already had.
        switch (品质)
        {
            case 1:
                天赋加成概率 = 1f;
                if (最大等级 > 15) 限制等级 = 最大等级 - 8;
                break;
            case 2:
                天赋加成概率 = 1.3f;
                if (最大等级 > 14) 限制等级 = 最大等级 - 7;
                break;
            case 3:
                天赋加成概率 = 1.4f;
                if (最大等级 > 13) 限制等级 = 最大等级 - 6;
                break;
            case 4:
                天赋加成概率 = 1.6f;
                if (最大等级 > 12) 限制等级 = 最大等级 - 5;
                break;
            case 5:
                天赋加成概率 = 1.8f;
                if (最大等级 > 11) 限制等级 = 最大等级 - 4;
                break;
            case 6:
                天赋加成概率 = 2f;
                if (最大等级 > 10) 限制等级 = 最大等级 - 3;
                break;
            case 7:
                天赋加成概率 = 2.5f; // 法杖品质7
                if (最大等级 > 10) 限制等级 = 最大等级 - 2;
                break;
            case 8:
                天赋加成概率 = 3.0f;
                if (最大等级 > 10) 限制等级 = 最大等级 - 1;
                break;
            case 9:
                天赋加成概率 = 3.5f;
                限制等级 = 最大等级;
                break;
            case 10:
                天赋加成概率 = 4.0f;
                限制等级 = 最大等级;
                break;
            // Quality 0, negatives and values above 10 land here. For example, quality 0 gives 0.5
            // and quality 11 gives 6.0, with the limit equal to the level.
            default:
                天赋加成概率 = 1f + (品质 - 1) * 0.5f;
                限制等级 = 最大等级;
                break;
        }

        // 1) 先应用品质固有的基础属性（动态补齐）
        if (品质 > 0)
        {
            // This runs before the scaling steps, so the filled-in base values are scaled like
            // prefab values.
            按品质补齐基础属性();
        }

        // 清空词条容器和列表（编辑器中使用DestroyImmediate确保立即生效）
        if (词条容器 != null && 词条容器.childCount > 0)
        {
            // Iterates backwards because each destroy removes a child and shifts the indices of
            // the ones after it.
            for (int i = 词条容器.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(词条容器.GetChild(i).gameObject);
            }
        }

        if (词条列表 != null && 词条列表.Count > 0)
        {
            词条列表.Clear();
        }

        // 2) 随机 + 特殊词条
        生成特殊词条(跳过随机词条);

        // 3) 属性生成规则（基于等级和品质）- 必须在生成完随机词条后应用
        if (最大物理伤害 > 0 || 最小物理伤害 > 0)
        {
            // Max and min use separate random factors, so the max/min ratio can drift from the
            // base ratio.
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f); // 放宽随机范围
            float 最小值随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            // Worked example at level 20: 1 + 20/20 + sqrt(20)/15 ≈ 2.298.
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            // 新增线性加成保证随等级线性提升 (每级+4)
            // 变更：线性加成提高至 3
            最大物理伤害 = 安全四舍五入到Int(最大物理伤害 + (最大物理伤害 * 等级因子 + 最大等级 * 4d) * 天赋加成概率 * 随机因子);
            最小物理伤害 = 安全四舍五入到Int(最小物理伤害 + (最小物理伤害 * 等级因子 + 最大等级 * 3d) * 天赋加成概率 * 最小值随机因子);
        }

        // Same curve as physical damage, with the same per-level linear terms for max and min.
        if (最大魔法伤害 > 0 || 最小魔法伤害 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f); // 放宽随机范围
            float 最小值随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            // 变更：线性加成提高至 3
            最大魔法伤害 = 安全四舍五入到Int(最大魔法伤害 + (最大魔法伤害 * 等级因子 + 最大等级 * 4d) * 天赋加成概率 * 随机因子);
            最小魔法伤害 = 安全四舍五入到Int(最小魔法伤害 + (最小魔法伤害 * 等级因子 + 最大等级 * 3d) * 天赋加成概率 * 最小值随机因子);
        }

        // Defense uses only the per-level term of 3, with one random factor.
        if (防御 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f); // 放宽随机范围
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            // 变更：线性加成提高至 3
            防御 = 安全四舍五入到Int(防御 + (防御 * 等级因子 + 最大等级 * 3d) * 天赋加成概率 * 随机因子);
        }

        if (冷却缩减 > 0)
        {
            // 冷却缩减不再随等级变化，根据品质设置范围，但确保总冷却缩减不超过10%
            float 最小值, 最大值;
            // The existing base value only decides whether this runs; it is then replaced outright
            // by a quality-based range.
            if (品质 <= 3)
            {
                最小值 = 0.01f; // 品质1-3最低1%
                最大值 = 0.03f; // 最高3%
            }
            else if (品质 <= 5)
            {
                最小值 = 0.02f; // 品质4-5最低2%
                最大值 = 0.05f; // 最高5%
            }
            else if (品质 <= 7)
            {
                最小值 = 0.03f; // 品质6-7最低3%
                最大值 = 0.07f; // 最高7%
            }
            else
            {
                最小值 = 0.04f; // 品质8-10最低4%
                最大值 = 0.1f; // 最高10%
            }
            冷却缩减 = UnityEngine.Random.Range(最小值, 最大值);
            // 确保不超过上限
            if (冷却缩减 > 0.1f) 冷却缩减 = 0.1f;
        }

        // The value grows by base × multiplier and ignores level. For example, 0.05 at quality 4
        // becomes 0.05 + 0.08 = 0.13, with no upper clamp here.
        if (移动速度 > 0)
        {
            // 新增线性加成
            移动速度 += 移动速度 * 天赋加成概率;
            // 移除最大速度限制，允许 > 16% 无上限（摩擦衰减自动处理）
        }

        // Rolls between the base and base × multiplier, so quality 6 can at most double it. The
        // 0.3 clamp applies after the quality-7 weapon override.
        if (暴击概率 > 0)
        {
            // 随机浮动暴击概率而非随等级持续提升（上限30%）
            暴击概率 = UnityEngine.Random.Range(暴击概率, 暴击概率 * 天赋加成概率);
            // 黑铁法杖固定范围覆盖
            if (品质 == 7 && 类型 == 装备类型.武器)
            {
                暴击概率 = 0.1f + UnityEngine.Random.Range(0f, 0.2f); // 0.1 ~ 0.3
            }
            if (暴击概率 > 0.3f) 暴击概率 = 0.3f;
        }

        // Same roll as crit chance, with a clamp at 1.3.
        if (暴击伤害 > 0)
        {
            // 随机浮动暴伤而非随等级持续提升
            暴击伤害 = UnityEngine.Random.Range(暴击伤害, 暴击伤害 * 天赋加成概率);
            // 黑铁法杖固定范围覆盖
            if (品质 == 7 && 类型 == 装备类型.武器)
            {
                暴击伤害 = 0.45f + UnityEngine.Random.Range(0f, 0.75f); // 0.45 ~ 1.2
            }
            if (暴击伤害 > 1.3f) 暴击伤害 = 1.3f;
        }

        // 暴击属性互斥性处理
        // 1. 如果暴击概率大于20%，强制归0暴击伤害和冷却缩减（除非预制体固有）
        if (暴击概率 > 0.2f)
        {
            if (!属性是否为预制体固有(属性类型.暴击伤害)) 暴击伤害 = 0f;
            if (!属性是否为预制体固有(属性类型.冷却缩减)) 冷却缩减 = 0f;
        }
        // 2. 如果暴击伤害大于100%，强制归0暴击概率和冷却缩减（除非预制体固有）
        if (暴击伤害 > 1.0f)
        {
            if (!属性是否为预制体固有(属性类型.暴击概率)) 暴击概率 = 0f;
            if (!属性是否为预制体固有(属性类型.冷却缩减)) 冷却缩减 = 0f;
        }
        // 3. 如果冷却缩减大于8%，强制归0两个暴击属性（除非预制体固有）
        if (冷却缩减 > 0.08f)
        {
            if (!属性是否为预制体固有(属性类型.暴击伤害)) 暴击伤害 = 0f;
            if (!属性是否为预制体固有(属性类型.暴击概率)) 暴击概率 = 0f;
        }


        // 八大元素掌握按品质等级提升
        if (火焰掌握 > 0)
        {
            // Each mastery keeps its base via 安全相加到Int and adds a separately rounded increment
            // with a per-level term of 1.3. At level 20 with base 5, multiplier 1.0 and factor
            // 1.0, that gives 5 + round(11.49 + 26) = 42.
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            // 变更：线性加成提高至 1.3
            火焰掌握 = 安全相加到Int(火焰掌握, 安全四舍五入到Int((火焰掌握 * 等级因子 + 最大等级 * 1.3f) * 天赋加成概率 * 随机因子));
        }
        if (冰霜掌握 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            冰霜掌握 = 安全相加到Int(冰霜掌握, 安全四舍五入到Int((冰霜掌握 * 等级因子 + 最大等级 * 1.3f) * 天赋加成概率 * 随机因子));
        }
        if (神圣掌握 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            神圣掌握 = 安全相加到Int(神圣掌握, 安全四舍五入到Int((神圣掌握 * 等级因子 + 最大等级 * 1.3f) * 天赋加成概率 * 随机因子));
        }
        if (黑暗掌握 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            黑暗掌握 = 安全相加到Int(黑暗掌握, 安全四舍五入到Int((黑暗掌握 * 等级因子 + 最大等级 * 1.3f) * 天赋加成概率 * 随机因子));
        }
        if (雷电掌握 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            雷电掌握 = 安全相加到Int(雷电掌握, 安全四舍五入到Int((雷电掌握 * 等级因子 + 最大等级 * 1.3f) * 天赋加成概率 * 随机因子));
        }
        if (宠物掌握 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            宠物掌握 = 安全相加到Int(宠物掌握, 安全四舍五入到Int((宠物掌握 * 等级因子 + 最大等级 * 1.3f) * 天赋加成概率 * 随机因子));
        }
        if (毒掌握 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            毒掌握 = 安全相加到Int(毒掌握, 安全四舍五入到Int((毒掌握 * 等级因子 + 最大等级 * 1.3f) * 天赋加成概率 * 随机因子));
        }

        // This is a flat random 0–0.05 added to the base, independent of level and quality.
        if (闪避率 > 0)
        {
            // 闪避随机浮动不随等级提升
            闪避率 += UnityEngine.Random.Range(0f, 0.05f);
        }

        // 新增属性生成逻辑
        // 吸血：类似伤害指数增长
        if (吸血 > 0)
        {
            // Lifesteal adds the raw level as its linear term.
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            吸血 = 安全相加到Int(吸血, 安全四舍五入到Int((吸血 * 等级因子 + 最大等级) * 天赋加成概率 * 随机因子));
        }
        // 反弹伤害：类似伤害指数增长
        if (反弹伤害 > 0)
        {
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            // 变更：线性加成提高至 2
            反弹伤害 = 安全相加到Int(反弹伤害, 安全四舍五入到Int((反弹伤害 * 等级因子 + 最大等级 * 2) * 天赋加成概率 * 随机因子));
        }

        // hpmp和回复：上面已经计算了基础属性，这里是词条叠加的增加
        if (hp > 0)
        {
            // 生命值随等级和品质大幅增长（基于最终等级）
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            // With base 100, level 20, multiplier 1.0 and factor 1.0: 100 + (229.8 + 200) ≈ 530.
            float 等级因子 = 1f + 最大等级 / 20f + Mathf.Sqrt(最大等级) / 15f;
            // 线性加成从2提高到10
            hp = 安全四舍五入到Int(hp + (hp * 等级因子 + 最大等级 * 10d) * 天赋加成概率 * 随机因子);
        }

        if (mp > 0)
        {
            // 蓝量增长降低到生命值的15%（基于最终等级）
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            // The mp curve grows faster with level than the shared one (level/10 instead of /20).
            // At level 20 it is ≈ 3.224, before the whole increment is scaled by 0.15.
            float 等级因子 = 1f + 最大等级 / 10f + Mathf.Sqrt(最大等级) / 20f;
            // 线性加成从2提高到10，系数0.01提高到0.15
            mp = 安全四舍五入到Int(mp + (mp * 等级因子 + 最大等级 * 10d) * 天赋加成概率 * 随机因子 * 0.15f);
        }



        // The base value is discarded and replaced by a quality/level formula, capped at 40.
        if (hp回复 > 0)
        {
            // 生命回复随等级缓慢增长
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            // 1级1，36级4
            float 基础等级系数 = 1f + (品质 - 1) * 0.33f;
            float 目标等级增长系数 = 0.0368f + (品质 - 1) * 0.0117f;
            // For quality 4 at level 36: 1.99 + 35 × 0.0719 ≈ 4.51, which rounds to 5 with a
            // factor of 1.0.
            float 计算值 = 基础等级系数 + (最大等级 - 1) * 目标等级增长系数;
            hp回复 = 安全四舍五入到Int(计算值 * 随机因子);
            // 添加最大值限制为40
            hp回复 = Math.Min(hp回复, 40);
        }

        if (mp回复 > 0)
        {
            // 魔法回复随等级增长
            float 随机因子 = UnityEngine.Random.Range(0.85f, 1.15f);
            // 1级1，36级4（与hp回复相同）
            float 基础等级系数 = 1f + (品质 - 1) * 0.33f;
            float 目标等级增长系数 = 0.0368f + (品质 - 1) * 0.0117f;
            float 计算值 = 基础等级系数 + (最大等级 - 1) * 目标等级增长系数;
            mp回复 = 安全四舍五入到Int(计算值 * 随机因子);
            // 添加最大值限制为40
            mp回复 = Math.Min(mp回复, 40);
        }

        // This runs after all scaling, so its changes are not multiplied by the quality or level
        // factors.
        应用勋章词条强化();
        
        // 计算装备价格（考虑新增属性）
        计算价格();

        // This runs last, so an attribute the prefab had but that was zeroed above, for example by
        // the exclusivity rules, gets one more random increment.
        确保核心属性存在(需要保留的核心属性);
    }

    /// <summary>
    /// 当前已生效的属性（重置到基础属性快照后即预制体自带的属性）。
    /// </summary>
    private HashSet<属性类型> 获取当前核心属性集合()
    {
        HashSet<属性类型> 集合 = new HashSet<属性类型>();
        // Checks every enum value. The result depends on 是否属性已生效 and is read right after the
        // snapshot restore.
        foreach (属性类型 属性 in System.Enum.GetValues(typeof(属性类型)))
        {
            if (是否属性已生效(属性)) 集合.Add(属性);
        }
        return 集合;
    }

    /// <summary>
    /// 随机生成后仍未生效的核心属性按科学范围补回一次随机值。
    /// </summary>
    private void 确保核心属性存在(HashSet<属性类型> 核心属性)
    {
        // A null set is a no-op. Each missing attribute gets exactly one call to 应用随机属性增量, with no
        // retry if it stays inactive.
        if (核心属性 == null) return;
        foreach (属性类型 属性 in 核心属性)
        {
            if (!是否属性已生效(属性)) 应用随机属性增量(属性, true);
        }
    }

    /// <summary>
    /// 价值随品质与等级增长；每条生效属性加一成，每个词条加两成。
    /// </summary>
    public void 计算价格()
    {
        // Quality and level are floored at 1, so quality 0 prices like quality 1.
        int 品质值 = Mathf.Max(1, 品质);
        double 基础价格 = 10d * 品质值 * 品质值 + 2d * 品质值 * Mathf.Max(1, 等级);
        // Worked example: quality 3 at level 20 gives 90 + 120 = 210. With 4 active attributes and
        // 2 affixes, 210 × 1.8 = 378.
        double 加成 = 1d + 获取当前属性词条数量() * 0.1d + 获取当前词条总数() * 0.2d;
        // The value is rounded in double and limited to int.MaxValue before the cast, so large
        // bonuses cannot wrap negative.
        价值 = (int)Math.Min(int.MaxValue, Math.Round(基础价格 * 加成));
    }

    /// <summary>
    /// Attributes whose range maximum is ≤ 0 are left alone, except that physical damage on
    /// staff-like gear is forced to zero. Only the maximum of each range is applied; the minimum is
    /// read but not used.
    /// </summary>
    private void 约束最终属性到科学范围()
    {
        foreach (属性类型 属性 in System.Enum.GetValues(typeof(属性类型)))
        {
            (float 最小值 , float 最大值) = 获取属性科学范围(属性);
            if (最大值 <= 0f)
            {
                if (属性 == 属性类型.物理伤害 && 视为法杖类装备())
                {
                    最小物理伤害 = 0;
                    最大物理伤害 = 0;
                }
                continue;
            }

            switch (属性)
            {
                case 属性类型.物理伤害:
                    // Damage keeps its minimum at least 1 and its maximum at least the clamped
                    // minimum. For example, range max 50 with min 60 and max 80 gives min 50 and
                    // max 50.
                    最小物理伤害 = Math.Max(1, Math.Min(最小物理伤害, (long)Mathf.RoundToInt(最大值)));
                    最大物理伤害 = Math.Max(最小物理伤害, Math.Min(最大物理伤害, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.魔法伤害:
                    最小魔法伤害 = Math.Max(1, Math.Min(最小魔法伤害, (long)Mathf.RoundToInt(最大值)));
                    最大魔法伤害 = Math.Max(最小魔法伤害, Math.Min(最大魔法伤害, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.防御:
                    防御 = Math.Max(0, Math.Min(防御, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.移动速度:
                    移动速度 = Mathf.Clamp(移动速度, 0f, 最大值);
                    break;
                case 属性类型.暴击概率:
                    暴击概率 = Mathf.Clamp(暴击概率, 0f, 最大值);
                    break;
                case 属性类型.暴击伤害:
                    暴击伤害 = Mathf.Clamp(暴击伤害, 0f, 最大值);
                    break;
                case 属性类型.闪避率:
                    闪避率 = Mathf.Clamp(闪避率, 0f, 最大值);
                    break;
                case 属性类型.火焰掌握:
                    火焰掌握 = Math.Max(0, Math.Min(火焰掌握, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.冰霜掌握:
                    冰霜掌握 = Math.Max(0, Math.Min(冰霜掌握, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.神圣掌握:
                    神圣掌握 = Math.Max(0, Math.Min(神圣掌握, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.黑暗掌握:
                    黑暗掌握 = Math.Max(0, Math.Min(黑暗掌握, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.雷电掌握:
                    雷电掌握 = Math.Max(0, Math.Min(雷电掌握, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.毒掌握:
                    毒掌握 = Math.Max(0, Math.Min(毒掌握, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.宠物掌握:
                    宠物掌握 = Math.Max(0, Math.Min(宠物掌握, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.吸血:
                    吸血 = Math.Max(0, Math.Min(吸血, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.反弹伤害:
                    反弹伤害 = Math.Max(0, Math.Min(反弹伤害, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.hp:
                    hp = Math.Max(0, Math.Min(hp, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.hp回复:
                    hp回复 = Math.Max(0, Math.Min(hp回复, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.mp:
                    mp = Math.Max(0, Math.Min(mp, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.mp回复:
                    mp回复 = Math.Max(0, Math.Min(mp回复, (long)Mathf.RoundToInt(最大值)));
                    break;
                case 属性类型.冷却缩减:
                    冷却缩减 = Mathf.Clamp(冷却缩减, 0f, 最大值);
                    break;
            }
        }
    }

    private void 确保词条容器()
    {
        // A null container stops the method. Otherwise the container is reparented under this item
        // with its local position, rotation and scale reset.
        Transform 容器 = 标准化词条容器();
        if (容器 == null) return;
        容器.SetParent(transform);
        容器.localPosition = Vector3.zero;
        容器.localRotation = Quaternion.identity;
        容器.localScale = Vector3.one;
    }

    private bool 是否已拥有词条(GameObject 词条预制体)
    {
        // The `!词条预制体` test uses Unity's check for destroyed objects, which a plain null
        // comparison misses.
        if (词条预制体 == null || !词条预制体 || 词条列表 == null || 词条列表.Count == 0) return false;

        词条base 预制体词条 = null;
        try { 预制体词条 = 词条预制体.GetComponent<词条base>(); } catch { return false; }
        string 预制体词条名称 = 预制体词条 != null ? 预制体词条.词条名称 : "";
        string 预制体名 = 词条预制体.name;

        for (int i = 0; i < 词条列表.Count; i++)
        {
            词条base 词条 = 词条列表[i];
            if (词条 == null) continue;

            // When the prefab component has a non-empty 词条名称, only names are compared.
            if (!string.IsNullOrEmpty(预制体词条名称) && 词条.词条名称 == 预制体词条名称) return true;

            string 运行时名 = 词条.gameObject != null ? 词条.gameObject.name.Replace("(Clone)", "") : "";
            // Without a 词条名称, the instance's object name with "(Clone)" removed is compared to the
            // prefab name.
            if (string.IsNullOrEmpty(预制体词条名称) && 运行时名 == 预制体名) return true;
        }
        return false;
    }

    private static bool 是唯一词条预制体(GameObject 词条预制体)
    {
        // A prefab without a 词条base component is never treated as unique.
        if (词条预制体 == null) return false;

        词条base 词条组件 = null;
        try { 词条组件 = 词条预制体.GetComponent<词条base>(); } catch { return false; }
        if (词条组件 != null) return 是唯一词条名称(词条组件.词条名称);

        return false;
    }

    private int 获取当前词条总数()
    {
        if (词条列表 == null || 词条列表.Count == 0) return 0;
        int count = 0;
        // Null entries, such as destroyed affixes, are not counted.
        foreach (var 词条 in 词条列表) if (词条 != null) count++;
        return count;
    }

    private 词条base 创建词条实例(GameObject 词条预制体, bool 必带 = false, bool 随机 = false)
    {
        if (词条预制体 == null) return null;
        // Unique affixes are refused here even when the caller allows duplicates.
        if (是唯一词条预制体(词条预制体) && 是否已拥有词条(词条预制体)) return null;

        确保词条容器();

        GameObject 词条实体 = Instantiate(词条预制体);
        词条实体.transform.SetParent(词条容器);
        词条实体.transform.localPosition = Vector3.zero;
        词条实体.transform.localScale = Vector3.one;

        词条base 词条 = 词条实体.GetComponent<词条base>();
        // A prefab missing 词条base leaves no orphan child: the instance is destroyed and null is
        // returned.
        if (词条 == null)
        {
            DestroyImmediate(词条实体);
            return null;
        }

        词条.父装备 = this;
        词条.是否必带 = 必带;
        词条.是否随机 = 随机;

        if (词条列表 == null) 词条列表 = new List<词条base>();
        词条列表.Add(词条);

        // This runs only after the owner, the flags and the list entry are all set.
        词条.初次生产属性();
        return 词条;
    }

    private bool 尝试创建词条(GameObject 词条预制体, bool 允许重复 = false, bool 必带 = false, bool 随机 = false)
    {
        if (词条预制体 == null) return false;
        // With 允许重复 true, only the uniqueness check inside 创建词条实例 can block a repeat.
        if (!允许重复 && 是否已拥有词条(词条预制体)) return false;

        return 创建词条实例(词条预制体, 必带, 随机) != null;
    }

    private string 获取词条标识(GameObject 词条预制体)
    {
        // Prefers the component's 词条名称 and falls back to the object name, with "(Clone)" stripped
        // either way. Any exception from GetComponent is swallowed.
        if (词条预制体 == null) return "";
        string 标识 = "";
        try
        {
            var 词条 = 词条预制体.GetComponent<词条base>();
            if (词条 != null)
            {
                标识 = 词条.词条名称;
            }
        }
        catch
        {
        }
        if (string.IsNullOrEmpty(标识)) 标识 = 词条预制体.name;
        return string.IsNullOrEmpty(标识) ? "" : 标识.Replace("(Clone)", "");
    }

    private bool 词条是否匹配装备类型(GameObject 词条预制体, 装备类型 目标装备类型)
    {
        if (词条预制体 == null) return false;
        string 标识 = 获取词条标识(词条预制体);
        if (string.IsNullOrEmpty(标识)) return false;

        // Name rules take precedence over the forge-slot check. The three listed names, and any
        // "饰品_" prefix, match accessories only.
        bool 命中跨类型词条 = 标识 == "词条_龟壳" || 标识 == "词条_皇帝的新装" || 标识 == "词条_奢侈品";
        bool 命中副手词条 = 标识.StartsWith("副手_");
        bool 命中饰品词条 = 标识.StartsWith("饰品_");

        if (命中副手词条) return 目标装备类型 == 装备类型.副手;
        if (命中饰品词条 || 命中跨类型词条) return 目标装备类型 == 装备类型.饰品;
        if (标识.StartsWith("武器词条_")) return 目标装备类型 == 装备类型.武器;

        词条base 词条 = 词条预制体.GetComponent<词条base>();
        if (词条 != null)
        {
            词条base.锻造词条部位 部位 = 词条.获取当前锻造部位();
            if (部位 == 词条base.锻造词条部位.武器) return 目标装备类型 == 装备类型.武器;
            if (部位 == 词条base.锻造词条部位.副手) return 目标装备类型 == 装备类型.副手;
            if (部位 == 词条base.锻造词条部位.饰品) return 目标装备类型 == 装备类型.饰品;
        }

        // If no rule matched, a weapon or any other type accepts the affix, while off-hand and
        // accessory reject it.
        switch (目标装备类型)
        {
            case 装备类型.武器:
                return true;
            case 装备类型.副手:
                return false;
            case 装备类型.饰品:
                return false;
            default:
                return true;
        }
    }

    private List<GameObject> 过滤词条池(List<GameObject> 原始词条池, 装备类型 目标装备类型, string 池标记)
    {
        List<GameObject> 过滤后 = new List<GameObject>();
        if (原始词条池 == null || 原始词条池.Count == 0) return 过滤后;

        int 丢弃数量 = 0;
        // Null entries are skipped without counting. Affixes on the retired-name list are dropped
        // whatever the type.
        for (int i = 0; i < 原始词条池.Count; i++)
        {
            GameObject 词条预制体 = 原始词条池[i];
            if (词条预制体 == null) continue;
            词条base 词条组件 = 词条预制体.GetComponent<词条base>();
            if (词条组件 != null && 淘汰词条名称集合.Contains(词条组件.词条名称))
            {
                丢弃数量++;
                continue;
            }
            if (词条是否匹配装备类型(词条预制体, 目标装备类型))
            {
                过滤后.Add(词条预制体);
            }
            else
            {
                丢弃数量++;
            }
        }

        if (丢弃数量 > 0)
        {
            // One warning per call reports the total number dropped.
            Debug.LogWarning($"[EquipBase] {池标记}词条池过滤了 {丢弃数量} 个不匹配词条（目标装备类型：{目标装备类型}）");
        }
        return 过滤后;
    }

    private void 作弊模式补充测试词条(List<GameObject> 词条池, 装备类型 目标装备类型)
    {
        // This only runs when cheat mode is on, and it adds to the given list in place.
        if (词条池 == null || GamePlay.Instance == null || !GamePlay.Instance.作弊版) return;
        装备掉率配置 掉率配置 = GamePlay.Instance.掉率配置;
        List<GameObject> 全部词条 = 掉率配置 != null ? 掉率配置.获取全部词条预制体() : null;
        if (全部词条 == null || 全部词条.Count == 0) return;

        string[] 目标词条名单;
        switch (目标装备类型)
        {
            case 装备类型.武器:
                目标词条名单 = new string[] { "词条_球状闪电", "词条_雷霆链" };
                break;
            case 装备类型.饰品:
                目标词条名单 = new string[] { "饰品_雷霆手环" };
                break;
            case 装备类型.副手:
                目标词条名单 = new string[] { "副手_雷霆符文书" };
                break;
            default:
                目标词条名单 = null;
                break;
        }
        if (目标词条名单 == null || 目标词条名单.Length == 0) return;

        foreach (string 目标词条名 in 目标词条名单)
        {
            // Names already present are not added twice. For each missing name, only the first
            // matching prefab from the full list is appended, and only if it passes the type
            // check.
            bool 已存在 = 词条池.Exists(x => 获取词条标识(x) == 目标词条名);
            if (已存在) continue;
            for (int i = 0; i < 全部词条.Count; i++)
            {
                GameObject 词条预制体 = 全部词条[i];
                if (词条预制体 == null) continue;
                if (!词条是否匹配装备类型(词条预制体, 目标装备类型)) continue;
                if (获取词条标识(词条预制体) != 目标词条名) continue;
                词条池.Add(词条预制体);
                break;
            }
        }
    }

    private List<GameObject> 获取武器通用词条池()
    {
        装备掉率配置 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        List<GameObject> 过滤后 = 过滤词条池(掉率配置 != null ? 掉率配置.获取词条池_武器(武器) : null, 装备类型.武器, "武器");
        作弊模式补充测试词条(过滤后, 装备类型.武器);
        return 过滤后;
    }

    private List<GameObject> 获取武器专属词条池()
    {
        装备掉率配置 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        List<GameObject> 原池 = 掉率配置 != null ? 掉率配置.获取词条池_武器专属(武器) : null;
        List<GameObject> 过滤后 = 过滤词条池(原池, 装备类型.武器, "武器专属");
        // When the exclusive pool comes back empty after filtering, the general weapon pool is
        // used instead.
        if (过滤后 == null || 过滤后.Count == 0)
        {
            过滤后 = 获取武器通用词条池();
        }
        return 过滤后;
    }

    private List<GameObject> 获取传奇固定词条池()
    {
        // Any null link in the chain yields null, which the filter turns into an empty list.
        List<GameObject> 原始 = GamePlay.Instance?.传奇武器词条配置?.获取固定词条(装备名字);
        List<GameObject> 过滤后 = 过滤词条池(原始, 装备类型.武器, "传奇武器固定");
        return 过滤后;
    }

    private GameObject 从词条池随机选取(List<GameObject> 词条池, bool 允许重复)
    {
        if (词条池 == null || 词条池.Count == 0) return null;
        List<GameObject> 候选池 = new List<GameObject>();
        for (int i = 0; i < 词条池.Count; i++)
        {
            GameObject 预制体 = 词条池[i];
            if (预制体 == null) continue;
            // The uniqueness check applies even when duplicates are allowed.
            if (!允许重复 && 是否已拥有词条(预制体)) continue;
            if (是唯一词条预制体(预制体) && 是否已拥有词条(预制体)) continue;
            候选池.Add(预制体);
        }
        if (候选池.Count == 0) return null;

        装备掉率配置 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        if (掉率配置 != null)
        {
            // With a drop config present, selection goes to its weighted draw. Without one, a
            // uniform index is used; the int overload excludes Count.
            return 掉率配置.抽取掉落词条(候选池);
        }

        return 候选池[UnityEngine.Random.Range(0, 候选池.Count)];
    }

    /// <summary>
    /// 尝试添加随机正面词条（锻造用）
    /// </summary>
    private bool 尝试添加随机正面词条()
    {
        switch (类型)
        {
            case 装备类型.武器:
            {
                var 通用池 = 获取武器通用词条池();
                var 专属池 = 获取武器专属词条池();
                // A weapon prefers the exclusive pool about 35% of the time, and only when it has
                // entries.
                bool 优先专属 = 专属池 != null && 专属池.Count > 0 && UnityEngine.Random.value < 0.35f;
                GameObject 优先词条 = 优先专属
                    ? (从词条池随机选取(专属池, false) ?? 从词条池随机选取(通用池, false))
                    : (从词条池随机选取(通用池, false) ?? 从词条池随机选取(专属池, false));
                // If every draw without duplicates fails, the same pool order is tried again with
                // duplicates allowed. A null result makes 尝试创建词条 return false.
                GameObject 词条 = 优先词条 ?? (优先专属 ? (从词条池随机选取(专属池, true) ?? 从词条池随机选取(通用池, true)) : (从词条池随机选取(通用池, true) ?? 从词条池随机选取(专属池, true)));
                return 尝试创建词条(词条, true, false, true);
            }
            case 装备类型.饰品:
                装备掉率配置 饰品配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
                List<GameObject> 饰品词条池 = 过滤词条池(饰品配置 != null ? 饰品配置.获取词条池_饰品() : null, 装备类型.饰品, "饰品");
                作弊模式补充测试词条(饰品词条池, 装备类型.饰品);
                // Accessory and off-hand affixes follow the same pattern with one filtered pool,
                // plus any cheat-mode additions.
                GameObject 饰品词条 = 从词条池随机选取(饰品词条池, false) ?? 从词条池随机选取(饰品词条池, true);
                return 尝试创建词条(饰品词条, true, false, true);
            case 装备类型.副手:
                装备掉率配置 副手配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
                List<GameObject> 副手词条池 = 过滤词条池(副手配置 != null ? 副手配置.获取词条池_副手() : null, 装备类型.副手, "副手");
                作弊模式补充测试词条(副手词条池, 装备类型.副手);
                GameObject 副手词条 = 从词条池随机选取(副手词条池, false) ?? 从词条池随机选取(副手词条池, true);
                return 尝试创建词条(副手词条, true, false, true);
        }
        // Types other than weapon, accessory and off-hand add nothing.
        return false;
    }

    /// <summary>
    /// 尝试添加初始词条（升级用）
    /// </summary>
    private bool 尝试添加初始词条()
    {
        // 尝试创建初始词条（不允许重复，并标记为必带）
        try
        {
            // The `初始词条` truth test also rejects a destroyed reference that is not plain null.
            if (初始词条 != null && 初始词条)
            {
                return 尝试创建词条(初始词条, false, true, false);
            }
        }
        catch (Exception e)
        {
            // Any failure while creating the affix is logged here and the method returns false
            // instead of throwing.
            Debug.LogWarning("[装备] 初始词条创建失败（可能绑定丢失）: " + e.Message);
        }
        return false;
    }
}
