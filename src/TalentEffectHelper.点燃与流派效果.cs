/*
 * Turns each character's talent points into effect values, read from the 天赋管理器 singleton by node
 * id and scaled by a fixed rate per point. Many effects also keep per-character timers in static
 * dictionaries keyed by character, holding absolute Time.time deadlines. Trigger methods write a
 * cooldown end or a buff-window end, and the matching getter methods compare it to Time.time.
 * 应用召唤物天赋 folds several owner talents into a summon's stats. 清理角色状态 drops one character's entries
 * from the dictionaries, and 清理空键 periodically removes keys whose character has been destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 天赋效果辅助类
/// 包含各种天赋特殊效果的实现逻辑
/// </summary>
public static partial class TalentEffectHelper
{
    #region 通用辅助方法

    /// <summary>
    /// 天赋：墓碑 - 死亡时有几率创建随机障碍物
    /// </summary>
    public static void 尝试产生墓碑(character 释放者, Vector3 位置)
    {
        // The talent manager and caster are checked first, so the effect silently does nothing
        // when either is missing.
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 天赋点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_gk_epitaph");
        if (天赋点数 <= 0) return;
        
        // 每级天赋10%概率
        float 概率 = 0.1f * 天赋点数;
        // The chance is 10% per point, so 3 points gives 0.3 and about three in ten deaths go on
        // to spawn a tombstone.
        if (UnityEngine.Random.value >= 概率) return;
        
        // 生成墓碑（使用终结技的子弹模型作为替代）
        GameObject 墓碑模型 = null;
        // The tombstone reuses the caster's 终结技 bullet prefab, so a caster without one gets no
        // tombstone even after the roll succeeds.
        if (释放者.终结技 != null && 释放者.终结技.子弹 != null)
        {
            墓碑模型 = 释放者.终结技.子弹;
        }
        
        if (墓碑模型 != null)
        {
            // The tombstone is spawned through the bullet pool under the bullet layer, so it is
            // handled like any other bullet.
            GameObject 墓碑 = 子弹对象池辅助.创建子弹(
                墓碑模型,
                位置,
                Quaternion.identity,
                层级.Instance.子弹层
            );
            
            // If the prefab has no 子弹Base, the object is spawned but keeps its prefab defaults for
            // owner, lifetime and damage.
            子弹Base 墓碑组件 = 墓碑.GetComponent<子弹Base>();
            if (墓碑组件 != null)
            {
                // Lifetime grows by 2 per point on top of 5, so 2 points gives 9.
                墓碑组件.释放人 = 释放者;
                // 墓碑存在时间随天赋点数增加
                墓碑组件.生命周期 = 5f + 天赋点数 * 2f;
                // 墓碑本身不造成伤害（伤害倍率设为0）
                墓碑组件.伤害倍率 = 0L;
            }
        }
    }
    
    /// <summary>
    /// 天赋：药水强化 - 增强药水效果
    /// </summary>
    public static void 应用药水强化(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 天赋点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_alch_elixir");
        if (天赋点数 <= 0) return;
        
        float 强化比例 = 0.05f * 天赋点数;  // 小幅增强 5%/级
        
        // 药水强化：每点天赋增加药水治疗量5%
        int 额外治疗 = Mathf.RoundToInt(释放者.true_maxHP * 强化比例);
        // Healing is capped at max HP, so a character already at full health gains nothing here.
        释放者.true_hp = Math.Min(释放者.true_maxHP, 释放者.true_hp + 额外治疗);
        
        // 护盾也增强
        释放者.true_护盾 = character.Clamp护盾(释放者.true_护盾 + 额外治疗);
        
        // 显示飞字
        GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.治疗, 额外治疗.ToString());
    }
    
    #endregion
    
    #region 组合天赋：点燃与引爆

    /// <summary>
    /// Counts a target as burning when any Buff under its debuff transform has type 燃烧 or a name
    /// containing "燃烧"; a null target or a missing debuff container gives false.
    /// </summary>
    public static bool 目标燃烧(character 目标)
    {
        if (目标 == null || 目标.debuff == null) return false;
        foreach (Transform debuff in 目标.debuff)
        {
            var buff = debuff.GetComponent<Buff>();
            if (buff != null && (buff.类型 == Buff.buff类型.燃烧 || (buff.buff名 != null && buff.buff名.Contains("燃烧"))))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Scans the debuff children and returns true on the first one that slows, freezes, stuns or
    /// stops behaviour; children without a Buff are skipped.
    /// </summary>
    public static bool 目标存在减速或定身(character 目标)
    {
        if (目标 == null || 目标.debuff == null) return false;
        foreach (Transform debuff in 目标.debuff)
        {
            var buff = debuff.GetComponent<Buff>();
            if (buff == null) continue;
            // A buff that stops behaviour (root) counts as well as slow, freeze and stun.
            if (buff.形式 == Buff.生效形式.停止行为 || buff.类型 == Buff.buff类型.减速 || buff.类型 == Buff.buff类型.冻结 || buff.类型 == Buff.buff类型.眩晕)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Detects curses only by buff name, matching "诅咒" or "瘟疫", since no buff type is checked here.
    /// </summary>
    public static bool 目标存在诅咒(character 目标)
    {
        if (目标 == null || 目标.debuff == null) return false;
        foreach (Transform debuff in 目标.debuff)
        {
            var buff = debuff.GetComponent<Buff>();
            if (buff != null && buff.buff名 != null && (buff.buff名.Contains("诅咒") || buff.buff名.Contains("瘟疫")))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Gives no bonus unless the target is burning; otherwise adds 8% per point from each of two
    /// nodes, so 2 and 3 points give 0.16 + 0.24 = 0.4.
    /// </summary>
    public static float 获取燃爆增伤(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return 0f;
        if (!目标燃烧(目标)) return 0f;

        int 药剂强化点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_39_alch_burn_agent");
        int 燃痕点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_warlock_burst");
        return 药剂强化点数 * 0.08f + 燃痕点数 * 0.08f;
    }

    /// <summary>
    /// Adds 0.6 per node_41_warlock_burst point to the ignite duration; the same node also feeds
    /// 获取点燃延展伤害加成 and the burn bonus above.
    /// </summary>
    public static float 获取点燃延展持续加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_warlock_burst") * 0.6f;
    }

    public static float 获取点燃延展伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_warlock_burst") * 0.05f;
    }

    /// <summary>
    /// node_42_warlock_heat_wave feeds three values: 1% crit rate, 4% crit damage and 0.1 area
    /// bonus per point.
    /// </summary>
    public static float 获取火系暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_warlock_heat_wave") * 0.01f;
    }

    public static float 获取火系暴击伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_warlock_heat_wave") * 0.04f;
    }

    /// <summary>
    /// Returns true only with the keystone, a burning target and no running cooldown. A true result
    /// starts a 10 second cooldown for this caster, so callers should ask only when they will apply
    /// the effect.
    /// </summary>
    public static bool 尝试触发永燃(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return false;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_warlock_keystone_everburn") <= 0) return false;
        if (!目标燃烧(目标)) return false;
        float 时间;
        if (_永燃冷却到期.TryGetValue(释放者, out 时间) && 时间 > Time.time) return false;
        _永燃冷却到期[释放者] = Time.time + 10f;
        return true;
    }

    /// <summary>
    /// Fires for a living character below 30% HP. For example 290 / 1000 = 0.29 qualifies, and it
    /// heals 30% of max HP and raises the shield to at least that amount. It then starts a 20
    /// second cooldown.
    /// </summary>
    public static void 尝试触发死亡君主(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null || 角色.true_maxHP <= 0 || 角色.true_hp <= 0) return;
        if (天赋管理器.Instance.获取天赋点数(角色, "node_44_dk_keystone_lord") <= 0) return;
        float 时间;
        if (_死亡君主冷却到期.TryGetValue(角色, out 时间) && 时间 > Time.time) return;
        // The cast to float avoids integer division, which would make the ratio 0 for any HP below
        // max.
        if ((float)角色.true_hp / 角色.true_maxHP >= 0.3f) return;
        long 治疗量 = Math.Max(1L, character.安全四舍五入到Long(角色.true_maxHP * 0.3f));
        long 护盾值 = Math.Max(1L, character.安全四舍五入到Long(角色.true_maxHP * 0.3f));
        // The HP before the heal is kept so 尝试应用生命链接 can work from the pre-heal value together
        // with the heal amount.
        long 旧HP = 角色.true_hp;
        角色.true_hp = Math.Min(角色.true_maxHP, 角色.true_hp + 治疗量);
        // Math.Max keeps a larger existing shield instead of replacing it with the smaller 30%
        // value.
        角色.true_护盾 = character.Clamp护盾(Math.Max(角色.true_护盾, 护盾值));
        _死亡君主冷却到期[角色] = Time.time + 20f;
        尝试应用生命链接(角色, 角色, 旧HP, 治疗量);
    }

    /// <summary>
    /// Opens a 3 second window from now; calling again refreshes the end time rather than stacking
    /// time.
    /// </summary>
    public static void 触发火舌(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_43_warlock_flame_tongue") <= 0) return;
        _火舌到期[释放者] = Time.time + 3f;
    }

    public static float 获取火舌冷却减免(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;
        float 时间;
        // The window counts as active up to and including its end time, since only an end time
        // strictly before Time.time is treated as expired.
        if (!_火舌到期.TryGetValue(角色, out 时间) || 时间 < Time.time) return 0f;
        return 天赋管理器.Instance.获取天赋点数(角色, "node_43_warlock_flame_tongue") * 0.04f;
    }

    public static float 获取热浪范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_warlock_heat_wave") * 0.1f;
    }

    public static float 获取铁砂掌穿透比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 6% per point, clamped to at most 1, so 17 points (1.02) gives full penetration.
        return Mathf.Clamp01(天赋管理器.Instance.获取天赋点数(释放者, "node_41_monk_iron_palm") * 0.06f);
    }

    public static void 触发禅定回蓝(character 释放者)
    {
    }

    /// <summary>
    /// Below 30% HP this heals half of max HP, adds one guaranteed critical hit and starts a 20
    /// second cooldown.
    /// </summary>
    public static void 尝试触发禅心(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_monk_keystone_heart") <= 0) return;
        float 时间;
        if (_禅心冷却到期.TryGetValue(释放者, out 时间) && 时间 > Time.time) return;
        // With max HP of 0 or less the ratio is treated as 1, so the effect cannot fire.
        float HP比例 = 释放者.true_maxHP > 0 ? (float)释放者.true_hp / 释放者.true_maxHP : 1f;
        if (HP比例 >= 0.3f) return;
        long 治疗量 = Math.Max(1L, character.安全四舍五入到Long(释放者.true_maxHP * 0.5f));
        long 旧HP = 释放者.true_hp;
        释放者.true_hp = Math.Min(释放者.true_maxHP, 释放者.true_hp + 治疗量);
        尝试应用生命链接(释放者, 释放者, 旧HP, 治疗量);
        // 必定暴击次数 is incremented rather than set, so charges not yet spent are kept.
        释放者.必定暴击次数 += 1;
        _禅心冷却到期[释放者] = Time.time + 20f;
    }

    /// <summary>
    /// Like 触发火舌, this sets a 3 second window that later calls refresh; 获取神佑减伤 returns 6% per point
    /// while the window is open.
    /// </summary>
    public static void 触发神佑(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_42_god_protection") <= 0) return;
        _神佑到期[释放者] = Time.time + 3f;
    }

    public static float 获取神佑减伤(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;
        float 时间;
        if (!_神佑到期.TryGetValue(角色, out 时间) || 时间 < Time.time) return 0f;
        return 天赋管理器.Instance.获取天赋点数(角色, "node_42_god_protection") * 0.06f;
    }

    public static float 获取神罚增伤(character 释放者, character 目标)
    {
        return 0f;
    }

    public static float 获取审判增伤(character 释放者, character 目标)
    {
        return 0f;
    }

    public static float 获取光辉暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 1.5% crit rate per point, so 4 points gives 0.06.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_bsp_radiance") * 0.015f;
    }

    public static float 获取神怒暴击伤害加成(character 释放者)
    {
        return 0f;
    }

    public static float 获取心眼闪避加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // node_43_monk_mind_eye gives 2% dodge per point here and 1% crit rate per point in the
        // next method.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_43_monk_mind_eye") * 0.02f;
    }

    public static float 获取心眼暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_43_monk_mind_eye") * 0.01f;
    }

    public static void 触发灵魂链接减伤(character 释放者)
    {
    }

    public static float 获取灵魂链接减伤(character 角色)
    {
        return 0f;
    }

    /// <summary>
    /// Revives only a Monster whose 主人 is the given owner, and the cooldown is kept per owner, so
    /// all of one owner's summons share it.
    /// </summary>
    public static bool 尝试复活亡灵军团(character 召唤物, character 主人)
    {
        if (天赋管理器.Instance == null || 召唤物 == null || 主人 == null) return false;
        int 点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_44_gk_keystone_legion");
        if (点数 <= 0) return false;
        Monster 怪物 = 召唤物.GetComponent<Monster>();
        if (怪物 == null || 怪物.主人 != 主人) return false;
        float cd结束;
        if (_亡灵军团冷却到期.TryGetValue(主人, out cd结束) && cd结束 > Time.time) return false;
        // 40% per point, clamped to 1, so 3 points (1.2) means every roll passes.
        float 几率 = Mathf.Clamp01(0.4f * 点数);
        if (UnityEngine.Random.value > 几率) return false;
        // The 15 second cooldown starts only after a successful roll, so failed rolls can be
        // retried at once.
        _亡灵军团冷却到期[主人] = Time.time + 15f;
        // The summon comes back at half its max HP, never below 1, and its state is reset to 闲置.
        召唤物.true_hp = Math.Max(1L, character.安全四舍五入到Long((double)召唤物.true_maxHP * 0.5));
        召唤物.状态 = 角色状态.闲置;
        return true;
    }
    
    #endregion

    #region 流派与怪物质天赋辅助效果
    
    /// <summary>
    /// 对召唤物应用所有天赋增益
    /// </summary>
    public static void 应用召唤物天赋(character 主人, character 召唤物)
    {
        if (天赋管理器.Instance == null || 召唤物 == null) return;
        if (主人 == null)
        {
            // With no owner given, the talent source is looked up from the summon itself.
            主人 = 获取天赋来源角色(召唤物);
        }
        // A summon that is its own talent source is skipped, so a character never buffs itself
        // through this path.
        if (主人 == null || 主人 == 召唤物) return;
        
        // Damage bonuses multiply rather than add: 2 elixir points (1.12) with 1 resonance point
        // (1.1) gives 1.232.
        float 天赋伤害倍率 = 1f;
        
        // 1. 药剂强化 (node_43_alch_elixir)
        int 药剂强化点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_43_alch_elixir");
        if (药剂强化点数 > 0)
        {
            天赋伤害倍率 *= (1f + 药剂强化点数 * 0.06f);
        }
        
        // 2. 亡灵共鸣 (node_37_gk_undead_resonance)
        int 亡灵共鸣点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_37_gk_undead_resonance");
        if (亡灵共鸣点数 > 0)
        {
            天赋伤害倍率 *= (1f + 亡灵共鸣点数 * 0.1f);
        }
        
        int 死亡低语点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_43_necro_dead_whisper");
        if (死亡低语点数 > 0)
        {
            // Crit, cooldown and HP changes are added to the summon's current stats, so each call
            // adds them again; the method expects one call per summon.
            召唤物.true_暴击伤害 += 死亡低语点数 * 0.06f;
        }
        
        int 墓志铭点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_43_gk_epitaph");
        if (墓志铭点数 > 0)
        {
            召唤物.true_暴击概率 += 墓志铭点数 * 0.03f;
        }
        
        int 轻量芯片点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_40_inv_chip");
        if (轻量芯片点数 > 0 && 召唤物.种族 == character.角色种族.机械)
        {
            float 倍率2 = 1f + 轻量芯片点数 * 0.1f;
            // Max and current HP are scaled by the same factor, so the HP ratio holds: 3 points
            // turns 400/500 into 520/650.
            召唤物.true_maxHP = character.安全四舍五入到Long((double)召唤物.true_maxHP * (double)倍率2);
            召唤物.true_hp = character.安全四舍五入到Long((double)召唤物.true_hp * (double)倍率2);
        }
        
        int 迭代超频点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_38_inv_overheat");
        if (迭代超频点数 > 0 && 召唤物.种族 == character.角色种族.机械)
        {
            召唤物.true_暴击概率 += 迭代超频点数 * 0.06f;
        }
        
        int 陷阱精通点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_37_hnt_trap_mastery");
        if (陷阱精通点数 > 0 && 是召唤物(召唤物))
        {
            // Cooldown reduction is clamped to 0–0.7, so summons already near the cap gain less
            // than 6% per point.
            召唤物.true_冷却缩减 = Mathf.Clamp(召唤物.true_冷却缩减 + 陷阱精通点数 * 0.06f, 0f, 0.7f);
        }
        
        int 威吓之吼点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_40_hnt_roar");
        if (威吓之吼点数 > 0 && 是召唤物(召唤物))
        {
            召唤物.true_暴击概率 += 威吓之吼点数 * 0.06f;
        }
        
        int 烈焰护盾点数 = 天赋管理器.Instance.获取天赋点数(主人, "node_38_warlock_flame_shield");
        // The phoenix is found by its name containing "凤凰", not by race or type.
        if (烈焰护盾点数 > 0 && 召唤物.Cname != null && 召唤物.Cname.Contains("凤凰"))
        {
            召唤物.true_冷却缩减 = Mathf.Clamp(召唤物.true_冷却缩减 + 烈焰护盾点数 * 0.05f, 0f, 0.7f);
        }
        
        float 毒蛇伤害加成 = 获取毒蛇伤害加成(主人);
        if (毒蛇伤害加成 > 0f)
        {
            天赋伤害倍率 *= (1f + 毒蛇伤害加成);
        }
        
        float 白狼伤害加成 = 获取白狼伤害加成(主人);
        if (白狼伤害加成 > 0f)
        {
            天赋伤害倍率 *= (1f + 白狼伤害加成);
        }
        
        float 熊猫战士伤害加成 = 获取熊猫战士伤害加成(主人);
        if (熊猫战士伤害加成 > 0f)
        {
            天赋伤害倍率 *= (1f + 熊猫战士伤害加成);
        }
        
        float 机械战士伤害加成 = 获取机械战士伤害加成(主人);
        if (机械战士伤害加成 > 0f)
        {
            天赋伤害倍率 *= (1f + 机械战士伤害加成);
        }
        
        float 终极协议伤害加成 = 获取终极协议机械伤害加成(主人);
        // The 终极协议 bonus applies only to mechanical summons, unlike the other per-summon bonuses
        // in this chain.
        if (终极协议伤害加成 > 0f && 召唤物.种族 == character.角色种族.机械)
        {
            天赋伤害倍率 *= (1f + 终极协议伤害加成);
        }
        
        float 骑士侍从伤害加成 = 获取骑士侍从伤害加成(主人);
        if (骑士侍从伤害加成 > 0f)
        {
            天赋伤害倍率 *= (1f + 骑士侍从伤害加成);
        }
        
        float 亡灵奴仆伤害加成 = 获取亡灵奴仆伤害加成(主人);
        if (亡灵奴仆伤害加成 > 0f)
        {
            天赋伤害倍率 *= (1f + 亡灵奴仆伤害加成);
        }
        
        float 地狱火伤害加成 = 获取地狱火伤害加成(主人);
        if (地狱火伤害加成 > 0f)
        {
            天赋伤害倍率 *= (1f + 地狱火伤害加成);
        }
        
        float 凤凰伤害加成 = 获取凤凰伤害加成(主人);
        if (凤凰伤害加成 > 0f)
        {
            天赋伤害倍率 *= (1f + 凤凰伤害加成);
        }
        
        // 应用伤害倍率
        if (天赋伤害倍率 > 1f)
        {
            // The four damage bounds are rescaled only when the product exceeds 1, and each is
            // rounded through 安全四舍五入到正整型.
            召唤物.true_最小物理伤害 = 安全四舍五入到正整型((double)召唤物.true_最小物理伤害 * 天赋伤害倍率, 1);
            召唤物.true_最大物理伤害 = 安全四舍五入到正整型((double)召唤物.true_最大物理伤害 * 天赋伤害倍率, 1);
            召唤物.true_最小魔法伤害 = 安全四舍五入到正整型((double)召唤物.true_最小魔法伤害 * 天赋伤害倍率, 1);
            召唤物.true_最大魔法伤害 = 安全四舍五入到正整型((double)召唤物.true_最大魔法伤害 * 天赋伤害倍率, 1);
        }
    }
    
    #endregion

    #region 死灵系/元素巫师特有效果
    
    /// <summary>
    /// 死灵天赋：灵魂虹吸 - 攻击时有几率回复生命
    /// 对应 node_42_necro_soul_echo
    /// </summary>
    public static void 尝试灵魂虹吸治疗(character 释放者, int 造成伤害)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 灵魂虹吸点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_necro_soul_echo");
        if (灵魂虹吸点数 > 0)
        {
            // The heal is 1% of max HP per point, at least 1: max HP 2000 with 3 points heals 60.
            long 治疗量 = Math.Max(1L, character.安全四舍五入到Long(释放者.true_maxHP * 0.01f * 灵魂虹吸点数));
            if (治疗量 > 0L)
            {
                // The HP before healing is passed on so the life link sees the same before and
                // after values as the other heals in this file.
                long 旧HP = 释放者.true_hp;
                释放者.true_hp = Math.Min(释放者.true_maxHP, 释放者.true_hp + 治疗量);
                尝试应用生命链接(释放者, 释放者, 旧HP, 治疗量);
            }
        }
    }
    
    /// <summary>
    /// 灵魂虹吸重载 - 接受long类型参数
    /// 对应 node_42_necro_soul_echo
    /// </summary>
    public static void 尝试灵魂虹吸治疗(character 释放者, long 造成伤害)
    {
        // Values outside the int range are clamped before forwarding, so 5,000,000,000 becomes
        // int.MaxValue instead of wrapping around.
        int 伤害转int = (int)(造成伤害 > int.MaxValue ? int.MaxValue : (造成伤害 < int.MinValue ? int.MinValue : 造成伤害));
        尝试灵魂虹吸治疗(释放者, 伤害转int);
    }
    
    /// <summary>
    /// 死亡脉冲之核：死亡脉冲/冰冻判定 - 获取攻击时冰冻几率
    /// 对应 node_41_necro_death_pulse
    /// </summary>
    public static float 获取灵魂冰冻几率(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        int 死亡脉冲点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_necro_death_pulse");
        // The chance is not clamped, so 13 points gives 1.04; callers compare it to a roll.
        return 死亡脉冲点数 * 0.08f;  // 每点+8%几率
    }
    
    #endregion

    #region 元素巫师特有效果
    
    /// <summary>
    /// 元素步法：火焰雨额外滴数
    /// 对应 node_39_warlock_fire_step
    /// </summary>
    public static int 获取火焰雨额外滴数(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;
        int 步法点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_39_warlock_fire_step");
        // Integer division: 2 points gives 0 drops, 5 gives 1 and 6 gives 2.
        return 步法点数 / 3;  // 每3点增加1滴
    }
    
    /// <summary>
    /// 元素步法：火焰雨持续加成
    /// 对应 node_39_warlock_fire_step
    /// </summary>
    public static float 获取火焰雨持续加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        int 步法点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_39_warlock_fire_step");
        return 步法点数 * 0.5f;  // 每点+0.5秒持续
    }
    
    /// <summary>
    /// 电塔/雷链额外链跳上限
    /// </summary>
    public static int 获取电塔额外链弹(character 释放者)
    {
        return 0;
    }
    
    #endregion

    #region 鬼剑士特有效果
    
    /// <summary>
    /// 亡者步（天赋效果）：触发减速免疫与移速加成
    /// </summary>
    public static void 触发亡者步(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        // 亡者步 reads its points from node_41_gk_plague_land.
        int 亡者步点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_gk_plague_land");
        if (亡者步点数 > 0)
        {
            // The 3 second immunity window and the 3 second speed boost start together; the
            // coroutine runs on the caster itself.
            _亡者步到期[释放者] = Time.time + 3f;
            释放者.StartCoroutine(应用临时加速(释放者, 亡者步点数 * 0.06f, 3f));
        }
    }

    /// <summary>
    /// Reports immunity while the window written by 触发亡者步 has not passed, whatever the current
    /// point count.
    /// </summary>
    public static bool 亡者步免疫减速(character 角色)
    {
        if (角色 == null) return false;
        float 时间;
        if (!_亡者步到期.TryGetValue(角色, out 时间) || 时间 < Time.time) return false;
        return true;
    }

    /// <summary>
    /// The amount added at the start is taken back after the wait, so overlapping boosts and other
    /// changes to 移动速度 made during the window are kept. The boosted speed is never below 0.5.
    /// </summary>
    private static System.Collections.IEnumerator 应用临时加速(character 角色, float 加成比例, float 持续时间)
    {
        if (角色 == null) yield break;
        float 原速 = 角色.true_移动速度;
        // Speed 4 with a 0.12 boost becomes 4.48, a delta of 0.48; speed 0.3 with no boost is
        // raised to the 0.5 floor, a delta of 0.2.
        角色.true_移动速度 = Mathf.Max(0.5f, 原速 * (1f + Mathf.Max(0f, 加成比例)));
        float 增量 = 角色.true_移动速度 - 原速;
        yield return new WaitForSeconds(持续时间);
        // The Unity null check covers a character destroyed during the wait.
        if (角色 != null)
            角色.true_移动速度 -= 增量;
    }
    
    #endregion

    #region 祭祀神殿Boss 天赋效果

    public static void 触发神迹(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_bsp_miracle");
        if (点数 <= 0) return;
        float 冷却;
        if (_神迹冷却到期.TryGetValue(释放者, out 冷却) && 冷却 > Time.time) return;
        // The 18 second cooldown is written before the player layer is checked, so the cooldown is
        // used even if no player is found.
        _神迹冷却到期[释放者] = Time.time + 18f;

        if (层级.Instance == null || 层级.Instance.玩家层 == null) return;
        foreach (Transform child in 层级.Instance.玩家层)
        {
            character 玩家 = child.GetComponent<character>();
            if (玩家 == null || 玩家.状态 == 角色状态.死亡) continue;
            _神迹到期[玩家] = Time.time + 4f;
            // Each living character under the player layer gets a 4 second window with 0.3
            // reduction per point, so 2 points gives 0.6; a later trigger overwrites both values.
            _神迹减伤加成[玩家] = 0.3f * 点数;
        }
    }

    public static float 获取神迹减伤(character 角色)
    {
        if (角色 == null) return 0f;
        float 到期;
        // Expired entries are removed from both miracle dictionaries when read, so stale values
        // never come back.
        if (!_神迹到期.TryGetValue(角色, out 到期) || 到期 < Time.time)
        {
            _神迹到期.Remove(角色);
            _神迹减伤加成.Remove(角色);
            return 0f;
        }
        float 加成;
        if (!_神迹减伤加成.TryGetValue(角色, out 加成)) return 0f;
        // Negative stored values are returned as 0.
        return Mathf.Max(0f, 加成);
    }

    #endregion

    /// <summary>清理角色相关的天赋状态（防止角色销毁后字典引用泄漏）</summary>
    public static void 清理角色状态(character 角色)
    {
        // Removes the character from each per-character dictionary so a destroyed character's
        // cooldowns and windows do not stay keyed in static memory.
        if (角色 == null) return;
        _守护之心CD.Remove(角色);
        _死亡君主冷却到期.Remove(角色);
        _狂热层数.Remove(角色);
        _狂热计时.Remove(角色);
        _圣光守护时间.Remove(角色);
        _格挡反击标记.Remove(角色);
        _灵巧标记.Remove(角色);
        _火舌到期.Remove(角色);
        _永燃冷却到期.Remove(角色);
        _神佑到期.Remove(角色);
        _禅心冷却到期.Remove(角色);
        _灵魂链接到期.Remove(角色);
        _亡灵军团冷却到期.Remove(角色);
        _亡者步到期.Remove(角色);
        _神迹到期.Remove(角色);
        _神迹减伤加成.Remove(角色);
        _神迹冷却到期.Remove(角色);
        _元素脉冲冷却.Remove(角色);
        _诡步到期.Remove(角色);
        _暗杀艺术冷却到期.Remove(角色);
        _战吼怒涛到期.Remove(角色);
        _猛击破甲到期.Remove(角色);
        _快刀冷却减免到期.Remove(角色);
        _烟雾Debuff到期.Remove(角色);
        _处决印到期.Remove(角色);
        _忍道冷却.Remove(角色);
        _查克拉命中计数.Remove(角色);
        _终极射手冷却到期.Remove(角色);
        _附魔箭叠层.Remove(角色);
        _终结射击CD.Remove(角色);
        _战旗到期.Remove(角色);
        _战旗点数缓存.Remove(角色);
        _奥术涌动计数.Remove(角色);
        _奥术涌动准备.Remove(角色);
        _奥术涌动冷却到期.Remove(角色);
        _冰川核心冷却到期.Remove(角色);
        _雷遁下次可触发时间.Remove(角色);
        _雷纹CD.Remove(角色);
        _千雷CD.Remove(角色);
        _千雷计数.Remove(角色);
        _仁慈CD.Remove(角色);
        _天启CD.Remove(角色);
        _天启buff到期.Remove(角色);
        _天启buff点数.Remove(角色);
        _剑心施法计数.Remove(角色);
        _剑心待强化.Remove(角色);
        _剑心强化技能.Remove(角色);
        _烈火步CD.Remove(角色);
        _终极协议CD.Remove(角色);
        _终极协议到期.Remove(角色);
        _兽王冷却到期.Remove(角色);
        _兽王嘶吼到期.Remove(角色);
        _兽王嘶吼加成.Remove(角色);
    }

    /// <summary>定期清理所有字典中的空键（Unity null）</summary>
    public static void 清理空键()
    {
        float now = Time.time;
        // Work runs at most once per 空键清理间隔, so calling this every frame is cheap.
        if (now < _下次空键清理时间) return;
        _下次空键清理时间 = now + 空键清理间隔;
        移除空键(_诡步到期);
        移除空键(_终极射手冷却到期);
        移除空键(_战吼怒涛到期);
        移除空键(_猛击破甲到期);
        移除空键(_忍道冷却);
        移除空键(_快刀冷却减免到期);
        移除空键(_烟雾Debuff到期);
        移除空键(_处决印到期);
        移除空键(_奥术涌动计数);
        移除空键(_奥术涌动准备);
        移除空键(_奥术涌动冷却到期);
        移除空键(_冰川核心冷却到期);
        移除空键(_死亡君主冷却到期);
        移除空键(_剑心施法计数);
        移除空键(_剑心待强化);
        移除空键(_剑心强化技能);
        移除空键(_火舌到期);
        移除空键(_永燃冷却到期);
        移除空键(_神佑到期);
        移除空键(_禅心冷却到期);
        移除空键(_灵魂链接到期);
        移除空键(_亡灵军团冷却到期);
        移除空键(_暗杀艺术冷却到期);
        移除空键(_雷遁下次可触发时间);
        移除空键(_附魔箭叠层);
        移除空键(_亡者步到期);
        移除空键(_神迹到期);
        移除空键(_神迹减伤加成);
        移除空键(_神迹冷却到期);
        移除空键(_元素脉冲冷却);
        移除空键(_战旗到期);
        移除空键(_战旗点数缓存);
        移除空键(_兽王冷却到期);
        移除空键(_兽王嘶吼到期);
        移除空键(_兽王嘶吼加成);
        移除空键(_连续施法上次技能);
        移除空键(_连续施法层数);
        移除空键(_守护之心CD);
        移除空键(_狂热层数);
        移除空键(_狂热计时);
        移除空键(_圣光守护时间);
        移除空键(_格挡反击标记);
        移除空键(_灵巧标记);
        移除空键(_终结射击CD);
        移除空键(_雷纹CD);
        移除空键(_千雷CD);
        移除空键(_千雷计数);
        移除空键(_仁慈CD);
        移除空键(_天启CD);
        移除空键(_天启buff到期);
        移除空键(_天启buff点数);
        移除空键(_烈火步CD);
        移除空键(_终极协议CD);
        移除空键(_终极协议到期);
        移除空键(_查克拉命中计数);
    }

    /// <summary>
    /// Keys are collected first and removed afterwards because a Dictionary cannot be changed while
    /// it is being enumerated.
    /// </summary>
    private static void 移除空键<T>(System.Collections.Generic.Dictionary<character, T> 字典)
    {
        if (字典.Count == 0) return;
        // One shared buffer is reused for each dictionary, so this method must not run inside
        // itself.
        _空键清理缓存.Clear();
        foreach (var kv in 字典)
        {
            // For destroyed Unity objects the == check reports null even though the reference
            // remains, which is how dead characters are found.
            if (kv.Key == null)
                _空键清理缓存.Add(kv.Key);
        }
        for (int i = 0; i < _空键清理缓存.Count; i++)
        {
            字典.Remove(_空键清理缓存[i]);
        }
        // 字典较小时压缩底层数组
        if (字典.Count > 0 && 字典.Count < 32) 字典.TrimExcess();
    }
}
