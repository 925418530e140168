/*
 * Implements two stack-driven mechanics: a burst when a poison or burning buff reaches its stack
 * threshold, and a cripple damage modifier derived from bleed stacks. 尝试叠层爆发 checks teams and
 * stack count, then runs either a single-target poison burst or an ash burst over every living
 * enemy. Both bursts clear the buff and send damage through 结算爆发伤害, which rolls crit, applies the
 * final-hit calculation, records stats, shows a floating number and lowers HP. Both bursts share
 * one cooldown dictionary keyed by the triggered character's instance ID, so a poison burst also
 * delays an ash burst on that character. The cripple part keeps no state and rereads bleed stacks
 * on every call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 新BUFF相关机制的统一实现（属性由各BUFF皮脚本填充，效果逻辑集中于此）。
/// 包含：毒素/灰烬（叠层爆发）、残废（流血层数联动减益）。
/// </summary>
public static class 新BUFF机制
{
    /// <summary>毒素叠层爆发阈值</summary>
    public const int 毒爆触发层数 = 200;
    /// <summary>灰烬点火叠层爆发阈值</summary>
    public const int 灰烬触发层数 = 200;
    /// <summary>爆发触发后的冷却（秒）</summary>
    public const float 爆发冷却秒 = 10f;

    /// <summary>残废：流血层数阈值（每满一个阈值 +1 残废层）</summary>
    public const int 残废触发流血层数 = 20;
    /// <summary>残废最大层数</summary>
    public const int 残废最大层数 = 10;
    /// <summary>残废每层：普通目标出伤降低比例</summary>
    public const float 残废每层造成伤害降低 = 0.05f;
    /// <summary>残废每层：受到伤害增加比例</summary>
    public const float 残废每层受到伤害增加 = 0.10f;

    // 角色实例ID -> 下次可爆发时间（毒/灰共用同一冷却池）
    private static readonly Dictionary<int, float> 下次可爆发时间 = new Dictionary<int, float>();

    #region 毒素 / 灰烬 叠层爆发

    /// <summary>
    /// 检查并触发叠层爆发。
    /// 触发后：条件层数归零、进入冷却。
    /// 爆发伤害属性：毒素取「自身真实毒掌握×200」、灰烬取「自身真实火焰掌握×150」。
    /// </summary>
    public static bool 尝试叠层爆发(Buff buff)
    {
        // 释放角色 is the caster whose stats drive the damage, and 触发角色 is the character the stacks
        // sit on.
        if (buff == null || buff.触发角色 == null) return false;
        character owner = buff.释放角色;
        if (owner == null || owner.角色队伍 != character.队伍.玩家) return false;
        if (buff.触发角色.角色队伍 == character.队伍.玩家) return false;

        // Only a player-team buff on a non-player target can burst. Below the threshold
        // nothing happens, so stacks keep building.
        if (buff.类型 == Buff.buff类型.中毒 && buff.层数 >= 毒爆触发层数)
            return 触发毒爆(buff);
        // Poison is checked first, so a buff only bursts as ash when it is not poison.
        if (buff.类型 == Buff.buff类型.燃烧 && buff.层数 >= 灰烬触发层数)
            return 触发灰烬(buff);
        return false;
    }

    /// <summary>冷却就绪判定（可选同时占用冷却）。</summary>
    private static bool 冷却就绪(character 目标, bool 占用冷却, float 冷却秒 = 爆发冷却秒)
    {
        if (目标 == null) return false;
        int id = 目标.GetInstanceID();
        // A missing entry or a time already passed counts as ready. While the cooldown runs, false
        // is returned and the entry is left as it is.
        if (下次可爆发时间.TryGetValue(id, out float t) && Time.time < t) return false;
        if (占用冷却)
        {
            // Example: at Time.time 30 with a 10 s cooldown, the next burst on this character is
            // allowed from 40.
            下次可爆发时间[id] = Time.time + 冷却秒;
            清理过期冷却();
        }
        return true;
    }

    /// <summary>清理过期冷却条目，避免字典无限增长。</summary>
    private static void 清理过期冷却()
    {
        // Below 256 entries stale times are kept, which does no harm because an expired time
        // already reads as ready.
        if (下次可爆发时间.Count < 256) return;
        var 过期键 = new List<int>();
        foreach (var kv in 下次可爆发时间)
            if (Time.time >= kv.Value) 过期键.Add(kv.Key);
        foreach (var k in 过期键) 下次可爆发时间.Remove(k);
    }

    /// <summary>
    /// 毒爆：对触发目标结算一次「毒掌握×200」的爆发伤害（含套装增伤与保底伤害）。
    /// </summary>
    private static bool 触发毒爆(Buff buff)
    {
        character target = buff.触发角色;
        character owner = buff.释放角色;
        // The cooldown is taken before the stacks are cleared, so a call during cooldown leaves
        // the stacks at 200 or more and a later call can retry.
        if (!冷却就绪(target, true, 毒师套装.获取毒爆冷却秒(owner))) return false;

        // 层数归零
        buff.层数 = 0;
        // Owner and target were copied into locals above, so the damage step below does not read
        // the recycled buff.
        buff.结束并回收();

        // True is still returned because the stacks and the cooldown have been used up.
        if (owner == null || target == null || target.状态 == 角色状态.死亡 || target.true_hp <= 0) return true;

        // Example: 毒掌握 50 gives 10000, a 0.2 bonus raises it to 12000, and a floor of 15000 lifts
        // it to 15000.
        long 基础伤害 = character.安全四舍五入到Long(owner.true_毒掌握 * 200.0);
        float 增伤 = 毒师套装.获取毒爆增伤(owner);
        if (增伤 > 0f) 基础伤害 = character.安全四舍五入到Long(基础伤害 * (1.0 + 增伤));
        long 保底 = 诸神黄昏效果辅助.获取毒爆保底伤害(owner, target);
        if (保底 > 0L && 基础伤害 < 保底) 基础伤害 = 保底;

        结算爆发伤害(owner, target, 基础伤害, Buff.buff类型.中毒, true);
        return true;
    }

    /// <summary>
    /// 灰烬：点火叠层结算——当前战斗层级中已生成的存活敌人受到火焰掌握×150 的火焰伤害。
    /// </summary>
    private static bool 触发灰烬(Buff buff)
    {
        character owner = buff.释放角色;
        character trigger = buff.触发角色;
        // Ash uses the default 10 s cooldown, while poison takes its length from the poison suit.
        if (!冷却就绪(trigger, true)) return false;

        buff.层数 = 0;
        buff.结束并回收();

        if (owner == null) return true;

        // Example: 火焰掌握 40 gives 6000 per target.
        long 基础伤害 = character.安全四舍五入到Long(owner.true_火焰掌握 * 150.0);

        var 目标列表 = new List<character>();
        // A player-team owner reads the enemy layer.
        Transform 敌人层 = (owner.角色队伍 == character.队伍.玩家 && 层级.Instance != null) ? 层级.Instance.敌人层 : (层级.Instance != null ? 层级.Instance.玩家层 : null);
        // With no layer instance the list stays empty, and the fallback below falls back to the
        // ignited character.
        if (敌人层 != null)
        {
            foreach (Transform child in 敌人层)
            {
                character c = child != null ? child.GetComponent<character>() : null;
                // Children without a character component, and dead or zero-HP ones, are skipped.
                if (c == null || c.状态 == 角色状态.死亡 || c.true_hp <= 0) continue;
                目标列表.Add(c);
            }
        }

        // 战斗区域内无可见敌人时，回退为点火目标本身
        if (目标列表.Count == 0 && trigger != null && trigger.true_hp > 0) 目标列表.Add(trigger);

        // One crit roll is shared, so either every target takes crit damage or none does.
        bool 暴击 = 判定暴击(owner);
        foreach (character tar in 目标列表) 结算爆发伤害(owner, tar, 基础伤害, Buff.buff类型.燃烧, false, 暴击);
        return true;
    }

    /// <summary>暴击判定（暴击概率经 character.计算实际暴击概率 归一化）。</summary>
    private static bool 判定暴击(character 释放者)
    {
        if (释放者 == null) return false;
        float 暴击概率 = character.计算实际暴击概率(释放者.true_暴击概率, 0f);
        // Example: a probability of 0.3 crits when Random.value is below 0.3. Values above 1 are
        // clamped, so they always crit.
        return 暴击概率 > 0f && Mathf.Clamp01(暴击概率) > Random.value;
    }

    /// <summary>
    /// 单目标爆发伤害结算：走 character.结算最终受击伤害，
    /// 写入伤害统计与伤害飞字。
    /// 支持外部传入已判定的暴击结果，避免重复判定暴击。
    /// </summary>
    private static void 结算爆发伤害(character 释放者, character 目标, long 基础伤害, Buff.buff类型 来源类型, bool 单体, bool? 预判定暴击 = null)
    {
        if (释放者 == null || 目标 == null || 基础伤害 <= 0L) return;

        // 毒爆为单体全额伤害；灰烬为本场全体敌人同额伤害。均需判定暴击。
        bool 暴击 = 预判定暴击 ?? 判定暴击(释放者);
        if (暴击)
        {
            float 暴击倍率 = character.计算暴击倍率(释放者.true_暴击伤害, 0f, character.计算暴击率溢出加成(character.计算实际暴击概率(释放者.true_暴击概率, 0f), 4f));
            // The multiplier is floored at 1, so a crit never lowers the damage.
            基础伤害 = character.安全四舍五入到Long(基础伤害 * Mathf.Max(1f, 暴击倍率));
        }

        long 最终伤害 = character.结算最终受击伤害(目标, 基础伤害, 释放者);
        // When nothing gets through, no stats, floating text or HP change follow.
        if (最终伤害 <= 0L) return;

        // Any source other than poison is labelled as ash.
        string 来源名称 = 来源类型 == Buff.buff类型.中毒 ? "毒爆" : "灰烬";
        伤害统计工具.记录伤害(释放者, 目标, 最终伤害, 来源名称, 暴击, null, 0, null, character.职业.刺客, "新BUFF:" + 来源名称);

        伤害数字.伤害类型 飞字类型 = 来源类型 == Buff.buff类型.中毒 ? 伤害数字.伤害类型.紫色 : 伤害数字.伤害类型.红色;
        // A "!" prefix marks a crit. With no GamePlay instance the text is skipped.
        GamePlay.Instance?.发射飞字(目标.transform.position, 飞字类型, (暴击 ? "!" : "") + 最终伤害.ToString());

        // HP is clamped at 0. Reaching 0 sets the killer and starts death, otherwise the hurt
        // reaction plays.
        long 剩余 = 目标.true_hp - 最终伤害;
        目标.true_hp = 剩余 <= 0 ? 0 : 剩余;
        if (目标.true_hp <= 0) { 目标.凶手 = 释放者; 目标.开始死亡(); }
        else 目标.开始受伤();
    }

    #endregion

    #region 残废

    /// <summary>
    /// 获取角色当前「残废」层数（由自身流血层数派生：每满20层流血 +1 残废）。
    /// </summary>
    public static int 获取残废层数(character 目标)
    {
        if (目标 == null || 目标.debuff == null) return 0;
        // Only the first bleed buff found is counted.
        Buff 流血 = Buff.查找首个同类型Buff(目标.debuff, Buff.buff类型.流血);
        if (流血 == null || 流血.层数 <= 0) return 0;
        // Integer division: 45 bleed stacks give 2, and 250 give 25, capped to 10.
        return Mathf.Min(残废最大层数, 流血.层数 / 残废触发流血层数);
    }

    /// <summary>传奇/古神BOSS判定（这两类的残废效果按减半比例结算）。</summary>
    private static bool 是传奇或古神Boss(character 目标)
    {
        // Training dummies never count, whatever components they carry.
        if (目标 == null || 目标 is 木桩) return false;
        if (目标.类型 == character.角色类型.BOSS)
        {
            Monster m = 目标.GetComponent<Monster>();
            if (m != null && m.是传奇BOSS) return true;
        }
        // A character that is not of BOSS type still qualifies through either base component.
        return 目标.GetComponent<传奇BOSS基类>() != null || 目标.GetComponent<古神BOSS基类>() != null;
    }

    /// <summary>
    /// 残废效果：
    /// - 攻击者为残废状态：出伤 -（每层5%，传奇/古神每层2.5%）
    /// - 受击者为残废状态：受到伤害 +（每层10%，传奇/古神每层5%）
    /// </summary>
    public static long 调整伤害_残废(character 攻击者, character 目标, long 伤害值)
    {
        // Zero or negative damage is returned unchanged.
        if (伤害值 <= 0L) return 伤害值;

        // === 攻击者残废：出伤修正 ===
        int 攻残 = 获取残废层数(攻击者);
        if (攻残 > 0)
        {
            float 每层 = 是传奇或古神Boss(攻击者) ? 残废每层造成伤害降低 * 0.5f : 残废每层造成伤害降低;
            // Example: 3 stacks give 0.15, so 85% of damage remains. A legend or ancient-god boss
            // gets 0.075. At 10 stacks the most is 0.5.
            float 系数 = Mathf.Clamp01(每层 * 攻残);
            if (系数 > 0f) 伤害值 = character.安全四舍五入到Long(伤害值 * (1.0 - 系数));
        }

        // === 受击者残废：增伤修正 ===
        int 受残 = 获取残废层数(目标);
        if (受残 > 0)
        {
            // 0.05 is half the normal 0.10. The attacker reduction is applied first: 1000 damage
            // with an attacker at 2 stacks gives 900, and a target at 3 stacks then gives 1170.
            float 每层 = 是传奇或古神Boss(目标) ? 0.05f : 残废每层受到伤害增加;
            float 系数 = Mathf.Max(0f, 每层 * 受残);
            if (系数 > 0f) 伤害值 = character.安全四舍五入到Long(伤害值 * (1.0 + 系数));
        }

        return 伤害值;
    }

    #endregion
}
