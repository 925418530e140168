/*
 * Tallies damage dealt by 剑宗 characters and their pets or summons while 启用 is true. Each record
 * method filters on the source, builds a category key plus a one-line detail and passes them to
 * 记录内部. 记录内部 keeps total, hit count and largest hit per category in 分类统计 and, at most once per 2 s
 * of unscaled time, appends a top-10 summary to the path from 获取日志路径. 记录面板阶段 instead appends a
 * stat snapshot per character and stage when it differs from the last one. All state is static, so
 * 清空统计 and 初始化 reset it for every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// 剑宗伤害统计工具。
/// 记录三类来源：
/// 1) 主伤害（技能基础伤害、护甲后基准、最终伤害、百分比加成、暴击）；
/// 2) BUFF 层造成的伤害；
/// 3) 特殊弹伤害。
///
/// 设计要点：
/// - 仅做统计，不改动任何游戏数据。
/// - 仅当来源为剑宗角色本体，或其宠物/召唤物的主人为剑宗时才统计。
/// - 输出格式：平铺多行（至多每 2s 一次合并写），以 UTF-8 写入统计文件。
/// </summary>
public static class 剑宗伤害追踪器
{
    public static bool 启用 = false;
    private static readonly Dictionary<string, 统计桶> 分类统计 = new Dictionary<string, 统计桶>();
    private static readonly Dictionary<string, string> 最近面板阶段签名 = new Dictionary<string, string>();
    /// <summary>
    /// Starting far in the past lets the first recorded hit flush at once.
    /// </summary>
    private static float 上次刷新时间 = -999f;
    private const float 刷新间隔 = 2.0f;
    // 缓存的日志文件路径
    private static string 缓存日志路径;

    private sealed class 统计桶
    {
        public long 总伤害;
        public int 命中次数;
        public long 最大单次;
        public string 最大单次明细;
    }

    // 饱和加法（防止溢出爆表 long.MaxValue）
    private static long 饱和相加(long current, long delta)
    {
        // Zero or negative deltas are ignored. Example: current = long.MaxValue - 5, delta 10
        // gives remaining 5; 10 is not below 5, so the result stays at long.MaxValue instead of
        // wrapping.
        if (delta <= 0) return current;
        long remaining = long.MaxValue - current;
        return delta < remaining ? current + delta : long.MaxValue;
    }

    private static int 饱和相加(int current, int delta)
    {
        if (delta <= 0) return current;
        int remaining = int.MaxValue - current;
        return delta < remaining ? current + delta : int.MaxValue;
    }

    /// <summary>
    /// 清零全部统计。
    /// </summary>
    public static void 清空统计()
    {
        分类统计.Clear();
        最近面板阶段签名.Clear();
        上次刷新时间 = -999f;
    }

    /// <summary>
    /// Runs before the first scene loads so each play session starts with empty statics; the header
    /// line is written only if 启用 is already true then.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void 初始化()
    {
        分类统计.Clear();
        最近面板阶段签名.Clear();
        上次刷新时间 = -999f;
        缓存日志路径 = null;
        if (!启用) return;
        // File errors are swallowed here and in every other write, so a failed write never reaches
        // the caller.
        try
        {
            File.WriteAllText(获取日志路径(), $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] 剑宗伤害追踪已启动{Environment.NewLine}", Encoding.UTF8);
        }
        catch
        {
        }
    }

    /// <summary>
    /// 记录主伤害。
    /// </summary>
    public static void 记录主伤害(
        character 来源角色,
        character 目标,
        string 技能名,
        string 来源标签,
        float 基础伤害,
        float 护甲后基础,
        float 最终伤害,
        float 百分比加成,
        long 实际伤害,
        bool 是暴击)
    {
        if (!启用 || 实际伤害 <= 0 || !是剑宗来源(来源角色))
        {
            return;
        }

        // The label is part of the key, so one skill reached through two source labels is tallied
        // as two categories.
        string 分类 = "主伤::" + 安全文本(技能名) + " <= " + 安全文本(来源标签);
        string 明细 =
            $"技能={安全文本(技能名)} 来源={安全文本(来源标签)} 目标={获取角色名(目标)} " +
            $"实伤={实际伤害} 基础={基础伤害:F1} 护甲后基准={护甲后基础:F1} " +
            $"最终={最终伤害:F1} 加成={百分比加成:F3} 暴击={是暴击}";
        记录内部(分类, 实际伤害, 明细);
    }

    /// <summary>
    /// 记录 BUFF 层造成的伤害。
    /// </summary>
    public static void 记录Buff伤害(
        character 来源角色,
        character 目标,
        string 技能名,
        string Buff标签,
        float 结算前伤害,
        long 实际伤害)
    {
        if (!启用 || 实际伤害 <= 0 || !是剑宗来源(来源角色))
        {
            return;
        }

        string 分类 = "Buff::" + 安全文本(技能名) + " <= " + 安全文本(Buff标签);
        string 明细 =
            $"技能={安全文本(技能名)} Buff={安全文本(Buff标签)} 目标={获取角色名(目标)} " +
            $"实伤={实际伤害} Buff前={结算前伤害:F1}";
        记录内部(分类, 实际伤害, 明细);
    }

    /// <summary>
    /// 记录特殊弹伤害来源。
    /// </summary>
    public static void 记录特殊弹伤害(
        character 来源角色,
        character 目标,
        string 技能名,
        float 结算前伤害,
        long 实际伤害,
        bool 是暴击)
    {
        if (!启用 || 实际伤害 <= 0 || !是剑宗来源(来源角色))
        {
            return;
        }

        string 分类 = "特殊弹::" + 安全文本(技能名);
        string 明细 =
            $"技能={安全文本(技能名)} 目标={获取角色名(目标)} " +
            $"实伤={实际伤害} 弹前={结算前伤害:F1} 暴击={是暴击}";
        记录内部(分类, 实际伤害, 明细);
    }

    /// <summary>
    /// 记录会影响剑宗面板底数、暴击率或冷却计算的关键阶段。
    /// 只在测试模块内统计并输出，不修改任何游戏判定。
    /// </summary>
    public static void 记录面板阶段(character 角色, string 阶段, string 说明 = null)
    {
        if (!启用 || !是剑宗来源(角色) || 角色 == null)
        {
            return;
        }

        // The key uses GetInstanceID, so same-named characters are tracked separately per stage.
        string 角色标识 = $"{安全文本(角色.Cname)}#{角色.角色ID}";
        float 实际暴击概率 = character.计算实际暴击概率(角色.true_暴击概率, 0f);
        float 实际暴击伤害 = character.标准化百分比属性(角色.true_暴击伤害);
        string 快照 =
            $"角色={角色标识} 职业={角色.角色职业} 阶段={安全文本(阶段)} " +
            $"base物攻={角色.最小物理伤害}-{角色.最大物理伤害} true物攻={角色.true_最小物理伤害}-{角色.true_最大物理伤害} " +
            $"base魔攻={角色.最小魔法伤害}-{角色.最大魔法伤害} true魔攻={角色.true_最小魔法伤害}-{角色.true_最大魔法伤害} " +
            $"暴击={角色.true_暴击概率:F3}/{实际暴击概率:F3} 暴伤={角色.true_暴击伤害:F3}/{实际暴击伤害:F3} 冷却={角色.true_冷却缩减:F3}" +
            (string.IsNullOrEmpty(说明) ? string.Empty : " 说明=" + 安全文本(说明));
        string 键 = $"{角色.GetInstanceID()}::{安全文本(阶段)}";
        // Only an identical snapshot for the same key is skipped; any changed value writes a new
        // line, and these writes bypass the 2 s throttle.
        if (最近面板阶段签名.TryGetValue(键, out string 旧签名) && 旧签名 == 快照)
        {
            return;
        }

        最近面板阶段签名[键] = 快照;
        try
        {
            File.AppendAllText(获取日志路径(), $"[{DateTime.Now:HH:mm:ss}] 剑宗面板阶段 {快照}{Environment.NewLine}", Encoding.UTF8);
        }
        catch
        {
        }
    }

    private static void 记录内部(string 键, long 实际伤害, string 明细)
    {
        if (!分类统计.TryGetValue(键, out 统计桶 桶))
        {
            桶 = new 统计桶();
            分类统计[键] = 桶;
        }
        桶.总伤害 = 饱和相加(桶.总伤害, 实际伤害);
        桶.命中次数 = 饱和相加(桶.命中次数, 1);
        // >= lets a tie replace the stored sample, so the detail kept is the latest hit of the
        // maximum size.
        if (实际伤害 >= 桶.最大单次)
        {
            桶.最大单次 = 实际伤害;
            桶.最大单次明细 = 明细;
        }

        // 节流写文件：避免池子/大波命中刷盘
        if (Time.unscaledTime - 上次刷新时间 >= 刷新间隔)
        {
            上次刷新时间 = Time.unscaledTime;
            刷新到文件();
        }
    }

    private static void 刷新到文件()
    {
        if (分类统计.Count == 0)
        {
            return;
        }
        try
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.AppendLine($"[{DateTime.Now:HH:mm:ss}] 剑宗伤害追踪摘要");

            // 所有分类的累计总伤害，用于计算占比
            long 总总伤害 = 0;
            foreach (var kv in 分类统计)
            {
                总总伤害 = 饱和相加(总总伤害, kv.Value.总伤害);
            }

            foreach (var kv in 分类统计.OrderByDescending(k => k.Value.总伤害).Take(10))
            {
                // Example: categories at 300 and 100 give 75.0% and 25.0%.
                float 占比 = 总总伤害 > 0 ? (float)kv.Value.总伤害 / (float)总总伤害 * 100f : 0f;
                sb.Append("  ").Append(kv.Key)
                  .Append(" 总=").Append(kv.Value.总伤害)
                  .Append(" 占比=").Append(占比.ToString("F1"))
                  .Append("% 命中=").Append(kv.Value.命中次数)
                  .Append(" 最大=").Append(kv.Value.最大单次)
                  .AppendLine();
                if (!string.IsNullOrEmpty(kv.Value.最大单次明细))
                {
                    sb.Append("    最大样本: ").AppendLine(kv.Value.最大单次明细);
                }
            }
            sb.AppendLine();
            File.AppendAllText(获取日志路径(), sb.ToString(), Encoding.UTF8);
        }
        catch
        {
        }
    }

    private static bool 是剑宗来源(character 角色)
    {
        if (角色 == null)
        {
            return false;
        }

        // Qualifies when the character is 剑宗, when its 宠物主人 is, or when it is a Monster whose 主人
        // is.
        if (角色.角色职业 == character.职业.剑宗) return true;
        if (角色.宠物主人 != null && 角色.宠物主人.角色职业 == character.职业.剑宗) return true;
        if (角色 is Monster 怪物 && 怪物.主人 != null && 怪物.主人.角色职业 == character.职业.剑宗) return true;
        return false;
    }

    private static string 获取角色名(character 角色)
    {
        return 角色 != null ? 安全文本(角色.Cname) : "null";
    }

    private static string 安全文本(string 文本)
    {
        // Null or empty becomes '未知' and line breaks become spaces, so keys and log records stay
        // on one line each.
        return string.IsNullOrEmpty(文本) ? "未知" : 文本.Replace("\r", " ").Replace("\n", " ");
    }

    public static string 获取日志路径()
    {
        return null;
    }
}
