/*
 * Scans the 玩家区, 待战区 and 招募区 lists of a save and estimates an expected magic-damage ceiling for
 * each character from quality, class and level. A min or max value above six times its ceiling
 * (floor 2,000,000), or at or below -2,000,000, is overwritten with a repair value and logged.
 * 检查并修复 returns true when at least one character changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class 角色基础魔攻存档修复
{
    private const long 严重异常绝对下限 = 2000000L;
    private const double 严重异常倍率 = 6d;
    private const long 每级小法师永久魔攻 = 5L;
    private const long 每级未记录永久魔攻余量 = 5L;

    public static bool 检查并修复(存档类 存档)
    {
        if (存档 == null)
        {
            return false;
        }

        int 修正数量 = 0;
        修正数量 += 检查列表(存档.玩家区, "玩家区");
        修正数量 += 检查列表(存档.待战区, "待战区");
        修正数量 += 检查列表(存档.招募区, "招募区");
        return 修正数量 > 0;
    }

    private static int 检查列表(List<角色存档> 角色列表, string 区域)
    {
        if (角色列表 == null)
        {
            return 0;
        }

        int 修正数量 = 0;
        for (int 序号 = 0; 序号 < 角色列表.Count; 序号++)
        {
            角色存档 角色 = 角色列表[序号];
            if (角色 == null)
            {
                continue;
            }

            魔攻上限 上限 = 计算上限(角色);
            long 旧最小 = 角色.最小魔法伤害;
            long 旧最大 = 角色.最大魔法伤害;
            bool 最小异常 = 是严重异常魔攻(旧最小, 上限.触发最小);
            bool 最大异常 = 是严重异常魔攻(旧最大, 上限.触发最大);
            // Characters with neither value flagged are left untouched and not counted.
            if (!最小异常 && !最大异常)
            {
                continue;
            }

            if (最小异常)
            {
                角色.最小魔法伤害 = 上限.修复最小;
            }
            if (最大异常)
            {
                角色.最大魔法伤害 = 上限.修复最大;
            }
            // After the repair, max is kept at least as large as min.
            if (角色.最大魔法伤害 < 角色.最小魔法伤害)
            {
                角色.最大魔法伤害 = Math.Max(上限.修复最大, 角色.最小魔法伤害);
            }

            修正数量 += 1;
            Debug.LogWarning(
                "[存档修复] 已修正严重异常的角色基础魔攻: " +
                $"区域={区域}, 角色={角色.Cname}, " +
                $"职业={角色.角色职业}, 等级={角色.level}, 品质={角色.品质}, " +
                $"原值={旧最小}-{旧最大}, 修正值={角色.最小魔法伤害}-{角色.最大魔法伤害}, " +
                $"正常上限={上限.正常最小}-{上限.正常最大}, 触发线={上限.触发最小}-{上限.触发最大}"
            );
        }
        return 修正数量;
    }

    /// <summary>
    /// Example: quality 3, level 11, 法师. The increment is 10, growth is 1.4, and the per-level
    /// values are 11 and 14. Initial values are 86 and 103, so normal is 246–293, repair is 296–343
    /// (5 per level added to each), and both triggers are 2,000,000 because 6× stays below the
    /// floor.
    /// </summary>
    private static 魔攻上限 计算上限(角色存档 角色)
    {
        long 等级增量 = Math.Max(1, 角色.level) - 1L;
        float 品质成长 = 计算品质成长(角色.品质);
        bool 魔攻核心 = 是魔攻核心职业(角色.角色职业);
        long 每级小法师魔攻 = 安全四舍五入((魔攻核心 ? 8d : 4d) * 品质成长);
        long 每级未记录魔攻 = 安全四舍五入((魔攻核心 ? 10d : 5d) * 品质成长);

        计算最高初始魔攻(
            角色.品质,
            角色.角色职业,
            out long 初始最小,
            out long 初始最大
        );

        long 正常最小 = 安全累加(
            初始最小,
            安全乘法(等级增量, 每级小法师魔攻 + 每级小法师永久魔攻)
        );
        long 正常最大 = 安全累加(
            初始最大,
            安全乘法(等级增量, 每级未记录魔攻 + 每级未记录永久魔攻余量)
        );
        long 修复最小 = 安全乘法(等级增量, 每级小法师永久魔攻);
        long 修复最大 = 安全乘法(等级增量, 每级小法师永久魔攻);
        return new 魔攻上限
        {
            正常最小 = 正常最小,
            正常最大 = 正常最大,
            修复最小 = 安全累加(正常最小, 修复最小),
            修复最大 = 安全累加(正常最大, 修复最大),
            触发最小 = 计算严重异常触发线(正常最小),
            触发最大 = 计算严重异常触发线(正常最大),
        };
    }

    private static void 计算最高初始魔攻(
        int 品质,
        character.职业 职业,
        out long 最小,
        out long 最大
    )
    {
        // Quality is clamped to 1–7 only for table indexing; 计算品质成长 applies only a lower bound.
        int 下标 = Mathf.Clamp(品质, 1, 7) - 1;
        int[] 最低 = { 9, 28, 46, 65, 83, 102, 121 };
        int[] 最高 = { 18, 37, 55, 74, 92, 111, 130 };
        double 倍率 = 获取初始魔攻职业倍率(职业);
        最小 = 安全四舍五入((最低[下标] + 2d) * 倍率);
        最大 = 安全四舍五入((最高[下标] + 2d) * 倍率);
    }

    private static float 计算品质成长(int 品质)
    {
        int 等效品质 = Math.Max(1, 品质);
        return 1f + (等效品质 - 1) * 0.2f;
    }

    private static bool 是魔攻核心职业(character.职业 职业)
    {
        return 职业 == character.职业.法师 ||
               职业 == character.职业.冰法师 ||
               职业 == character.职业.雷法师 ||
               职业 == character.职业.发明家 ||
               职业 == character.职业.气宗;
    }

    private static double 获取初始魔攻职业倍率(character.职业 职业)
    {
        switch (职业)
        {
            case character.职业.法师:
            case character.职业.冰法师:
            case character.职业.雷法师:
            case character.职业.炼金术士:
            case character.职业.发明家:
            case character.职业.火焰术士:
            case character.职业.牧师:
            case character.职业.主教:
            case character.职业.神眷者:
                return 1.8d;
            case character.职业.刺客:
            case character.职业.忍者:
            case character.职业.暗影猎手:
            case character.职业.弓箭手:
            case character.职业.猎人:
            case character.职业.精灵游侠:
            case character.职业.战士:
            case character.职业.狂战士:
            case character.职业.骑士:
                return 0.2d;
            default:
                return 1d;
        }
    }

    private static long 计算严重异常触发线(long 正常上限)
    {
        long 倍率线 = 安全四舍五入(正常上限 * 严重异常倍率);
        return Math.Max(严重异常绝对下限, 倍率线);
    }

    private static bool 是严重异常魔攻(long 当前值, long 正向触发线)
    {
        // The negative check uses the absolute floor alone, not the per-character line.
        return 当前值 > 正向触发线 || 当前值 <= -严重异常绝对下限;
    }

    /// <summary>
    /// NaN or ≤0 gives 0, infinite or too large gives long.MaxValue, and otherwise the value rounds
    /// half away from zero (19.5 → 20).
    /// </summary>
    private static long 安全四舍五入(double 数值)
    {
        if (double.IsNaN(数值) || 数值 <= 0d)
        {
            return 0L;
        }
        if (double.IsInfinity(数值) || 数值 >= long.MaxValue)
        {
            return long.MaxValue;
        }
        return (long)Math.Round(数值, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Non-positive operands give 0; a product that would overflow gives long.MaxValue.
    /// </summary>
    private static long 安全乘法(long 左, long 右)
    {
        if (左 <= 0L || 右 <= 0L)
        {
            return 0L;
        }
        if (左 > long.MaxValue / 右)
        {
            return long.MaxValue;
        }
        return 左 * 右;
    }

    private static long 安全累加(long 左, long 右)
    {
        return 左 >= long.MaxValue - 右 ? long.MaxValue : 左 + 右;
    }

    /// <summary>
    /// 正常 is the expected ceiling, 修复 the value written back, and 触发 the line above which a value
    /// is flagged.
    /// </summary>
    private struct 魔攻上限
    {
        public long 正常最小;
        public long 正常最大;
        public long 修复最小;
        public long 修复最大;
        public long 触发最小;
        public long 触发最大;
    }
}
