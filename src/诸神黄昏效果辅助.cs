/*
 * Static helpers for transmog effects. Most methods first resolve the effect owner with
 * 幻化效果辅助.获取幻化效果归属角色 and check that the owner has the effect. They then return a bonus, a flag or a
 * side effect. Party-wide checks scan the children of 层级.Instance.玩家层 and skip dead characters.
 * The two dictionaries hold the gun timing state, keyed by the owner's instance ID. Because 是否持枪
 * can start a new gun window when called, 攻击忽略闪避 and 获取持枪额外伤害 can also start one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 诸神黄昏 DLC 幻化与词条效果统一入口。
/// </summary>
public static class 诸神黄昏效果辅助
{
    public const uint 诸神黄昏DLC_AppID = 12345;

    /// <summary>
    /// Holds the Time.time at which the owner's current gun window ends. The entry is removed once
    /// a check finds it has expired.
    /// </summary>
    private static readonly Dictionary<int, float> 持枪结束时间 = new Dictionary<int, float>();
    /// <summary>
    /// Holds the earliest Time.time at which the next window may start. A missing entry counts as
    /// 0, so the first check starts a window at once.
    /// </summary>
    private static readonly Dictionary<int, float> 下次持枪时间 = new Dictionary<int, float>();

    /// <summary>
    /// Measured from the start of each window, so with the default duration the gun is active for
    /// 15 of every 30 seconds.
    /// </summary>
    private const float 持枪周期 = 30f;
    private const float 持枪持续 = 15f;

    private static bool 拥有(character 角色, 幻化效果类型 效果)
    {
        return 幻化效果辅助.检测幻化效果(角色, 效果);
    }

    /// <summary>
    /// Counts living player-layer characters with the effect, owner included. The bonus applies
    /// only when the count is exactly one. Example: two living teammates with 100 and 60 lightning
    /// mastery give 50 + 30 = 80.
    /// </summary>
    public static long 获取雷电体质加成(character 角色)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(角色);
        if (归属 == null || !拥有(归属, 幻化效果类型.雷电体质)) return 0;
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return 0;

        int 同队雷电数量 = 0;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character c = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (c != null && c.状态 != 角色状态.死亡 && 拥有(c, 幻化效果类型.雷电体质)) 同队雷电数量++;
        }
        if (同队雷电数量 != 1) return 0;

        long 其他队友雷电 = 0;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character c = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            // Teammates are counted whether or not they have the effect themselves.
            if (c == null || c == 归属) continue;
            if (c.状态 == 角色状态.死亡) continue;
            其他队友雷电 += character.安全四舍五入到Long(c.true_雷电掌握 * 0.5);
        }
        return 其他队友雷电;
    }

    /// <summary>
    /// Calling this can start a window, not only read it. Example: a first call at t=100 sets the
    /// end to 115 and next to 130. Calls return true until 115, false from 115 to 130, and at 130 a
    /// new window starts.
    /// </summary>
    public static bool 是否持枪(character 角色)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(角色);
        if (归属 == null || !拥有(归属, 幻化效果类型.永恒之枪)) return false;

        int id = 归属.GetInstanceID();
        float now = Time.time;
        if (持枪结束时间.TryGetValue(id, out float end))
        {
            if (now < end) return true;
            // Removing the expired entry lets the code fall through to the cycle check.
            持枪结束时间.Remove(id);
        }

        float next = 下次持枪时间.TryGetValue(id, out float n) ? n : 0f;
        if (now >= next)
        {
            // 词条书【神王】自定义浮点一：增强「持枪」持续时间（秒）
            float 持续 = 持枪持续;
            // Returns -1 when there is no 神王 entry, otherwise a value clamped to 1–60 seconds.
            float 词条持续 = 诸神黄昏词条辅助.获取神王持枪持续(归属);
            if (词条持续 > 0f && 拥有(归属, 幻化效果类型.永恒之枪))
                持续 = 词条持续;

            // If the duration exceeds 30 seconds, next has already passed when the window ends, so
            // the following call restarts the window at once.
            下次持枪时间[id] = now + 持枪周期;
            持枪结束时间[id] = now + 持续;
            if (GamePlay.Instance != null)
                GamePlay.Instance.发射飞字(归属.transform.position, 伤害数字.伤害类型.紫色,
                    I2.Loc.LocalizationManager.GetTranslation("武器_永恒之枪") + "!");
            return true;
        }
        return false;
    }

    public static bool 攻击忽略闪避(character 攻击者)
    {
        return 是否持枪(攻击者);
    }

    public static float 获取持枪额外伤害(character 攻击者)
    {
        if (!是否持枪(攻击者)) return 0f;
        return 0.15f;
    }

    /// <summary>
    /// Returns true whenever a living 影分身_ clone owned by the owner is found, even if this hit
    /// kills the clone. Only the first matching child is used.
    /// </summary>
    public static bool 尝试触发恶作剧(character 受伤角色, long 伤害值)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(受伤角色);
        if (归属 == null || !拥有(归属, 幻化效果类型.恶作剧)) return false;
        if (层级.Instance == null || 层级.Instance.宠物层 == null) return false;

        character 分身 = null;
        for (int i = 0; i < 层级.Instance.宠物层.childCount; i++)
        {
            Transform ch = 层级.Instance.宠物层.GetChild(i);
            if (ch == null || !ch.name.StartsWith("影分身_")) continue;
            character c = ch.GetComponent<character>();
            if (c == null || c.状态 == 角色状态.死亡) continue;
            if (c.宠物主人 != 归属) continue;
            分身 = c;
            break;
        }
        if (分身 == null) return false;

        long 扣除 = 伤害值;
        long 新血 = 分身.true_hp - 扣除;
        // Damage is clamped so HP never goes below 0.
        分身.true_hp = 新血 <= 0 ? 0 : 新血;
        if (分身.true_hp <= 0)
        {
            分身.凶手 = null;
            分身.开始死亡();
        }
        return true;
    }

    public static void 触发丰收()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return;

        // 必须先判断本局有没有人拥有「丰收」——没有任何拥有者时不生效
        bool 有人拥有丰收 = false;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character 角色 = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (角色 == null || 角色.状态 == 角色状态.死亡) continue;
            if (拥有(角色, 幻化效果类型.丰收)) { 有人拥有丰收 = true; break; }
        }
        if (!有人拥有丰收) return;

        // Example: max HP 1000 and HP 900 heals by 200, capped at 1000. The floating text still
        // shows +200.
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character 角色 = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (角色 == null || 角色.状态 == 角色状态.死亡) continue;
            // Skips characters at 0 HP even when their state is not death.
            if (角色.true_hp <= 0) continue;

            // 按单个角色自己的满血比例回复，不乘拥有者人数
            long 回复 = character.安全四舍五入到Long(角色.true_maxHP * 0.20);
            角色.true_hp = System.Math.Min(角色.true_maxHP, 角色.true_hp + 回复);
            if (GamePlay.Instance != null)
                GamePlay.Instance.发射飞字(角色.transform.position, 伤害数字.伤害类型.治疗, "+" + 回复);
        }
    }

    /// <summary>
    /// 【看破弱点】攻击者带的削防比例，由 GamePlay 命中时叠加。
    /// </summary>
    public static float 获取看破弱点削防(character 攻击者)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(攻击者);
        if (归属 == null || !拥有(归属, 幻化效果类型.看破弱点)) return 0f;
        return 0.35f;
    }

    /// <summary>
    /// 【巨人皮肤】受击伤害不低于最大生命 20% 时，30% 概率免疫。
    /// </summary>
    public static bool 尝试触发巨人皮肤(character 目标, long 伤害值)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(目标);
        if (归属 == null || !拥有(归属, 幻化效果类型.巨人皮肤)) return false;
        // The threshold uses the target's own max HP. Example: max HP 1000 sets a threshold of
        // 200, so 199 damage never triggers.
        if (伤害值 < character.安全四舍五入到Long(目标.true_maxHP * 0.2)) return false;
        // Passes when Random.value is below 0.3, which is about a 30% chance.
        if (Random.value >= 0.3f) return false;
        return true; // 完全无效
    }

    /// <summary>
    /// 【疾病】毒爆保底伤害：目标有效最大生命的 15%。
    /// </summary>
    public static long 获取毒爆保底伤害(character 释放者, character 目标)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(释放者);
        if (归属 == null || !拥有(归属, 幻化效果类型.疾病)) return 0;
        if (目标 == null) return 0;
        // The floor is based on the target's effective max HP, not the caster's.
        return character.安全四舍五入到Long(目标.获取有效最大生命() * 0.15);
    }

    /// <summary>
    /// 【青春苹果】生命回复倍率：本人拥有返回 1，队友全场拥有返回 1，否则 0。
    /// </summary>
    public static float 获取青春苹果回复倍率(character 角色)
    {
        character 归属 = 幻化效果辅助.获取幻化效果归属角色(角色);
        if (归属 == null) return 0f;
        if (拥有(归属, 幻化效果类型.青春苹果)) return 1f;

        if (层级.Instance == null || 层级.Instance.玩家层 == null) return 0f;
        // Any single living holder above 0 HP gives 1. Additional holders do not stack.
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character c = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (c != null && c.状态 != 角色状态.死亡 && c.true_hp > 0 && 拥有(c, 幻化效果类型.青春苹果))
                return 1f;
        }
        return 0f;
    }
}
