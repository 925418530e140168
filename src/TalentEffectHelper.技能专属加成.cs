/*
 * Turns talent points into per-skill bonuses, on-hit effects and death effects, keyed by exact
 * Chinese skill names and talent node ids. Most getters are thin. They check 天赋管理器.Instance and
 * the character, then either ask 获取技能特殊浮点加成 for a SpecialTalentIds key, or call 获取文档百分比加成 or
 * 获取文档天赋点数 with a node id and a factor. Dispatchers such as 获取技能暴击率加成, 获取技能冷却缩减加成 and 应用通用命中特效
 * route a skill name to those pieces. 获取天赋来源角色 finds the owner whose talents a summon uses. Combo
 * state is kept in static dictionaries keyed by character, which 清理空键 prunes.
 */
using System;
using UnityEngine;

public static partial class TalentEffectHelper
{
    /// <summary>
    /// Returns 0 when the talent manager or caster is missing, and otherwise the special float
    /// bonus for this skill's key. Every getter through 获取系统升级冷却加成, plus 获取神圣禁锢冷却加成, has this same
    /// shape and differs only in the key.
    /// </summary>
    public static float 获取青莲剑步穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_QingLianJianBu_Pen);
    }

    public static float 获取爆破箭穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_BaoPoJian_Pen);
    }

    public static float 获取魂火吐息穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_HunHuo_Pen);
    }

    public static float 获取雷霆铠甲穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_LeiTingKaiJia_Pen);
    }

    public static float 获取白骨护甲穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_BaiGuHuJia_Pen);
    }

    public static float 获取神圣护甲治疗加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_ShenShengHuJia_Heal);
    }

    public static float 获取月亮井治疗加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_YueLiangJing_Heal);
    }

    public static float 获取恶魔实验暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_EMoShiYan_Crit);
    }

    public static float 获取燃烧光环暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_RanShaoGuangHuan_Crit);
    }

    public static float 获取炎魔降临暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_YanMoJiangLin_CritRate);
    }

    public static float 获取激活兽血暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_JiHuoShouXue_Crit);
    }

    public static float 获取雷电领域暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_LeiDianLingYu_Crit);
    }

    public static float 获取毒烟滚滚暴击伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_DuYanGunGun_CritDmg);
    }

    public static float 获取龙息术暴击伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_LongXiShu_CritDmg);
    }

    public static float 获取炽热护甲火焰掌握加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_ChiReHuJia_FireMastery);
    }

    public static float 获取神之眼暴击伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_ShenZhiYan_CritDmg);
    }

    public static float 获取凋零领域冷却加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_DiaoLingLingYu_Cooldown);
    }

    public static float 获取球状闪电冷却加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_QiuZhuangShanDian_Cooldown);
    }

    public static float 获取系统升级冷却加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_XiTongShengJi_Cooldown);
    }

    /// <summary>
    /// Reads a node talent through 获取文档百分比加成 with a per-point factor instead of a special-bonus
    /// key. 获取神圣屏障控制持续加成 works the same way.
    /// </summary>
    public static float 获取太极领域生命回复比例(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;
        return 获取文档百分比加成(角色, "node_38_qi_burst", 0.05f);
    }

    public static float 获取神圣屏障控制持续加成(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;
        return 获取文档百分比加成(角色, "node_39_priest_prayer", 5f);
    }

    /// <summary>
    /// Applies only to mechanical characters recognised as 机械战士. The node is read from the talent
    /// source, so a summoned 机械战士 uses its owner's talent.
    /// </summary>
    public static float 获取机械战士施法间隔降低(character 角色)
    {
        character 天赋角色 = 获取天赋来源角色(角色);
        if (天赋管理器.Instance == null || 天赋角色 == null || 角色 == null) return 0f;
        if (角色.种族 != character.角色种族.机械) return 0f;
        // The summoning skill's name is preferred. Monster.召唤技能名 is the fallback when that
        // reference is missing or its name is empty.
        string 技能名 = 角色.召唤技能引用 != null ? 角色.召唤技能引用.技能名 : null;
        Monster 怪物 = 角色 as Monster;
        if (string.IsNullOrEmpty(技能名) && 怪物 != null)
        {
            技能名 = 怪物.召唤技能名;
        }
        // One match among the skill name, Cname or object name is enough, so a unit with Cname
        // 机械战士 qualifies without a recorded summon skill.
        if (技能名 != "机械战士" && 角色.Cname != "机械战士" && 角色.name != "机械战士")
        {
            return 0f;
        }
        return 获取文档百分比加成(天赋角色, "node_36_inv_tower", 2f);
    }

    public static float 获取神圣禁锢冷却加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, TalentConfigManager.SpecialTalentIds.Skill_ShenShengJinGu_Cooldown);
    }

    /// <summary>
    /// Unknown names, a null character and an empty name all give 0.
    /// </summary>
    public static float 获取技能暴击率加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0f;
        switch (技能名)
        {
            case "恶魔实验": return 获取恶魔实验暴击率加成(角色);
            case "燃烧光环": return 获取燃烧光环暴击率加成(角色);
            case "炎魔降临": return 获取炎魔降临暴击率加成(角色);
            case "激活兽血": return 获取激活兽血暴击率加成(角色);
            case "雷电领域": return 获取雷电领域暴击率加成(角色);
            default: return 0f;
        }
    }

    /// <summary>
    /// Only 闪电五连鞭 and 炎魔降临 get a bonus, each from its own node with factor 1.
    /// </summary>
    public static float 获取技能暴击伤害加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0f;
        if (技能名 == "闪电五连鞭")
        {
            return 获取文档百分比加成(角色, "node_40_qi_vortex", 1f);
        }
        if (技能名 == "炎魔降临")
        {
            return 获取文档百分比加成(角色, "node_40_warlock_hot_heart", 1f);
        }
        return 0f;
    }

    public static float 获取震脚暴击伤害加成(character 角色)
    {
        return 获取文档百分比加成(角色, "node_40_monk_stomp", 1f);
    }

    public static float 获取雷暴暴击伤害加成(character 角色)
    {
        return 0f;
    }

    /// <summary>
    /// Points times 0.2, so 3 points give 0.6.
    /// </summary>
    public static float 获取猫之舞暴击伤害加成(character 角色)
    {
        return 获取文档天赋点数(角色, "node_35_assn_cat_dance") * 0.2f;
    }

    /// <summary>
    /// Counts consecutive casts of one skill per character. A first cast or a different skill sets
    /// the stack to 1 and stores the name, and each repeat adds 1, up to 5. Casting A, A, B, B, B
    /// gives 1, 2, 1, 2, 3. Without combo points it returns before touching the state, so counting
    /// begins only once the node has points.
    /// </summary>
    public static float 获取文档连续施法增伤(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名) || 获取文档天赋点数(角色, "node_39_monk_combo") <= 0) return 0f;
        string 上次技能;
        if (_连续施法上次技能.TryGetValue(角色, out 上次技能) && 上次技能 == 技能名)
        {
            int 层数;
            _连续施法层数[角色] = Mathf.Min(5, (!_连续施法层数.TryGetValue(角色, out 层数) ? 1 : 层数 + 1));
        }
        else
        {
            _连续施法上次技能[角色] = 技能名;
            _连续施法层数[角色] = 1;
        }
        return Mathf.Min(5, _连续施法层数[角色]) * 获取文档百分比加成(角色, "node_39_monk_combo", 0.15f);
    }

    /// <summary>
    /// Returns a multiplier, 1 plus the node bonus, rather than a bonus fraction.
    /// </summary>
    public static float 获取御雷苦无范围倍率(character 角色)
    {
        return 1f + 获取文档百分比加成(角色, "node_39_nin_explosive_tag", 0.5f);
    }

    public static long 获取文档雷霆之怒固定伤害(character 角色)
    {
        return 0;
    }

    /// <summary>
    /// Invincibility lasts 2 s plus 1 s per point. With 3 points at time 10 it ends at 15, and Max
    /// keeps any later expiry that is already set.
    /// </summary>
    public static void 尝试触发青莲剑步无敌(character 角色, string 技能名)
    {
        if (角色 == null || 技能名 != "青莲剑步") return;
        int 点数 = 获取文档天赋点数(角色, "node_40_swd_iron");
        if (点数 > 0)
        {
            角色.无敌到期时间 = Mathf.Max(角色.无敌到期时间, Time.time + 2f + 点数);
        }
    }

    /// <summary>
    /// 闪现 uses 获取牧师冷却减少. Unknown names give 0.
    /// </summary>
    public static float 获取技能冷却缩减加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0f;
        switch (技能名)
        {
            case "毒蛇": return 获取文档百分比加成(角色, "node_35_hnt_frenzy", 0.3f);
            case "精灵王祝福": return 获取文档百分比加成(角色, "node_40_elf_forest", 0.3f);
            case "闪现": return 获取牧师冷却减少(角色);
            case "凋零领域": return 获取凋零领域冷却加成(角色);
            case "球状闪电": return 获取球状闪电冷却加成(角色);
            case "系统升级": return 获取系统升级冷却加成(角色);
            case "神圣禁锢": return 获取神圣禁锢冷却加成(角色);
            default: return 0f;
        }
    }

    /// <summary>
    /// Node hit effects run first. Then come per-skill extras chosen by exact name: lifesteal for
    /// five skills, mana return for five, and a slow or armor break for eight. 冰墙屏障 and 炼金
    /// therefore get a slow from 应用文档命中特效 and another from their own helper.
    /// </summary>
    public static void 应用通用命中特效(character 释放者, character 目标, int 造成伤害, string 技能名)
    {
        if (释放者 == null || 目标 == null || string.IsNullOrEmpty(技能名)) return;
        应用文档命中特效(释放者, 目标, 造成伤害, 技能名, null, null);

        if (技能名 == "血刃" || 技能名 == "死神掌握" || 技能名 == "血月降临" || 技能名 == "死神镰刀" || 技能名 == "灵魂抽取")
            应用技能吸血(释放者, 造成伤害, 技能名);

        if (技能名 == "魔法吞噬" || 技能名 == "魔法护盾" || 技能名 == "冰刃" || 技能名 == "闪电链" || 技能名 == "野猪")
            应用技能回蓝(释放者, 造成伤害, 技能名);

        if (技能名 == "霜冻新星") 应用霜冻新星减速(释放者, 目标);
        if (技能名 == "降魔棍") 应用疯魔棍减速(释放者, 目标);
        if (技能名 == "黑焰灼烧") 应用黑焰灼烧减速(释放者, 目标);
        if (技能名 == "冰墙屏障") 应用冰墙屏障减速(释放者, 目标);
        if (技能名 == "炼金") 应用炼金减速(释放者, 目标);

        if (技能名 == "碎骨重击") 应用碎骨重击削甲(释放者, 目标);
        if (技能名 == "冲击波") 应用冲击波削甲(释放者, 目标);
        if (技能名 == "肾上腺素") 应用肾上腺素削甲(释放者, 目标);
    }

    /// <summary>
    /// 3% per point, read straight from the talent manager, so 5 points give 0.15.
    /// </summary>
    public static float 获取精确施法伤害加成(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(角色, "node_25_common_precise_cast") * 0.03f;
    }

    public static float 获取影分身伤害加成(character 角色)
    {
        return 0f;
    }

    public static float 获取战神降临持续加成(character 角色)
    {
        return 0f;
    }

    /// <summary>
    /// Every matching bonus is added to one sum. Class checks use the owner's class and nodes,
    /// while the target-type and shadow-chain bonuses read the caster's own nodes.
    /// </summary>
    public static float 获取文档条件伤害加成(character 释放者, string 技能名, character 目标)
    {
        if (释放者 == null) return 0f;
        character 天赋角色 = 获取天赋来源角色(释放者);
        float 加成 = 0f;
        if (天赋角色 != null)
        {
            // Dual wield means both 武器 and 副手 are set. The summon checks test 释放者, so the owner's
            // class bonus applies to its summons.
            if (天赋角色.角色职业 == character.职业.刺客 && 角色正在双持(天赋角色)) 加成 += 获取文档百分比加成(天赋角色, "node_36_assn_dual_wield", 0.3f);
            if (天赋角色.角色职业 == character.职业.死亡骑士 && 是召唤物(释放者)) 加成 += 获取文档百分比加成(天赋角色, "node_39_dk_skeleton_horse", 0.5f);
            if (天赋角色.角色职业 == character.职业.守墓人 && 是召唤物(释放者)) 加成 += 获取文档百分比加成(天赋角色, "node_37_gk_undead_resonance", 0.5f);
            if (天赋角色.角色职业 == character.职业.猎人 && 是召唤物(释放者)) 加成 += 获取文档百分比加成(天赋角色, "node_37_hnt_trap_mastery", 0.4f);
            if (天赋角色.角色职业 == character.职业.发明家 && 释放者.种族 == character.角色种族.机械) 加成 += 获取文档百分比加成(天赋角色, "node_39_inv_suicide_bot", 0.2f);
            if (天赋角色.角色职业 == character.职业.神眷者 && 是召唤物(释放者)) 加成 += 获取文档百分比加成(天赋角色, "node_39_god_mercy", 0.25f);
        }
        if (目标 != null)
        {
            if (技能名 == "触手" && 是精英或首领(目标)) 加成 += 获取文档百分比加成(释放者, "node_37_god_punishment", 1f);
            if (是亡灵或恶魔(目标)) 加成 += 获取文档百分比加成(释放者, "node_39_bsp_exorcism", 0.4f);
        }
        float 易伤到期;
        // Checks the caster's own class and the expiry stored for the target. The mark counts only
        // while that expiry is later than Time.time.
        if (释放者.角色职业 == character.职业.暗影猎手 && 目标 != null &&
            _影链易伤到期.TryGetValue(目标, out 易伤到期) && 易伤到期 > Time.time)
        {
            加成 += 获取文档百分比加成(释放者, "node_41_sh_shadow_step", 0.25f);
        }
        return 加成;
    }

    /// <summary>
    /// Mastery times node points. For 月光箭, dark mastery 200 and 2 points give 400.
    /// </summary>
    public static float 获取文档额外固定伤害(character 释放者, string 技能名, character 目标)
    {
        if (释放者 == null || string.IsNullOrEmpty(技能名)) return 0f;
        if (技能名 == "月光箭") return 释放者.true_黑暗掌握 * 获取文档天赋点数(释放者, "node_35_elf_arrow");
        if (技能名 == "逐日箭") return 释放者.true_火焰掌握 * 获取文档天赋点数(释放者, "node_37_elf_wind");
        return 0f;
    }

    /// <summary>
    /// An empty 技能名 falls back to the source skill's name. Effects created here get 来源技能名 when it
    /// is given, and 技能名 otherwise.
    /// </summary>
    public static void 应用文档命中特效(character 释放者, character 目标, int 造成伤害, string 技能名, SkillBase 来源技能 = null, string 来源技能名 = null)
    {
        if (释放者 == null || 目标 == null || 天赋管理器.Instance == null) return;
        if (string.IsNullOrEmpty(技能名)) 技能名 = 来源技能 != null ? 来源技能.技能名 : null;
        int 致命药剂 = 获取文档天赋点数(释放者, "node_36_dk_plague_strike");
        int 撕裂 = 获取文档天赋点数(释放者, "node_40_assn_shadow_strike");
        // The two rolls are independent, at 20% and 10% per point. The second draw happens only if
        // the first talent has no points or fails, so 2 and 3 points give 1 − 0.6 × 0.7 = 58%.
        if ((致命药剂 > 0 && UnityEngine.Random.value < 致命药剂 * 0.20f) || (撕裂 > 0 && UnityEngine.Random.value < 撕裂 * 0.10f))
        {
            应用中毒叠加(释放者, 目标, 5f, 0, 来源技能, 来源技能名 ?? 技能名);
        }
        if (技能名 == "烟雾斩" && UnityEngine.Random.value < 获取文档天赋点数(释放者, "node_37_nin_shuriken_bleed") * 0.10f)
        {
            // The bleed is skipped when no bleed prefab is reachable.
            应用文档Debuff(释放者, 目标, 层级.Instance != null && 层级.Instance.buff层 != null ? 层级.Instance.buff层.流血 : null, 5f, 来源技能, 来源技能名 ?? 技能名);
        }
        if (技能名 == "疯子乱砍") 应用临时削甲效果(目标, 获取文档百分比加成(释放者, "node_39_brk_slam_armorbreak", 0.40f), 6f);
        // Strength and duration both scale with points: 3 points give a 0.3 slow for 4 + 2.4 = 6.4
        // s.
        if (技能名 == "冰墙屏障" || 技能名 == "冰墙") 应用临时减速效果(目标, 0.10f * 获取文档天赋点数(释放者, "node_37_frs_ice_wall"), 4f + 0.8f * 获取文档天赋点数(释放者, "node_37_frs_ice_wall"));
        if (技能名 == "炼金") 应用临时减速效果(目标, 获取文档百分比加成(释放者, "node_40_alch_coagulant", 0.40f), 2f);
        if (技能名 == "绞杀") 文档回复生命(释放者, 获取文档百分比加成(释放者, "node_38_assn_shuriken_track", 0.10f));
        if (技能名 == "冲锋") 文档回复生命(释放者, 获取文档百分比加成(释放者, "node_36_war_shout_taunt", 0.20f));
        if (技能名 == "揽雀尾") 文档回复生命(释放者, 获取文档百分比加成(释放者, "node_36_qi_shield", 0.20f));
        if (技能名 == "太极拳") 文档回复魔法(释放者, 获取文档百分比加成(释放者, "node_38_monk_meditation", 0.40f));
        if (技能名 == "魔法吞噬") 文档回复生命(释放者, 获取文档百分比加成(释放者, "node_40_sh_poison_arrow", 0.20f));
    }

    public static void 尝试触发文档灵魂护盾(character 释放者)
    {
        if (释放者 == null) return;
        int 点数 = 获取文档天赋点数(释放者, "node_40_gk_soul_shield");
        // 2% of max HP per point, so 10000 max HP and 3 points give a 600 shield.
        if (点数 > 0) 添加文档护盾(释放者, 释放者.true_maxHP * 0.02f * 点数);
    }

    /// <summary>
    /// Acts only when the dead character's talent source is a different character, and every node
    /// is read from that owner. A shadow clone's death refunds mana, and corpse explosion then hits
    /// nearby enemies.
    /// </summary>
    public static void 处理文档召唤物死亡天赋(character 死者, character 凶手)
    {
        if (死者 == null) return;
        character 天赋角色 = 获取天赋来源角色(死者);
        if (天赋角色 == null || 天赋角色 == 死者) return;
        if (获取文档天赋点数(天赋角色, "node_35_nin_chakra") > 0 && 是影分身召唤物(死者))
            文档回复魔法(天赋角色, 获取文档百分比加成(天赋角色, "node_35_nin_chakra", 0.10f));
        int 尸爆 = 获取文档天赋点数(天赋角色, "node_38_gk_corpse_explosion");
        if (尸爆 <= 0 || 层级.Instance == null || 层级.Instance.敌人层 == null) return;
        // The owner's dark mastery times points over 5, so mastery 500 with 2 points gives 200. A
        // result of 0 or less ends here.
        long 伤害 = character.安全四舍五入到Long(天赋角色.true_黑暗掌握 * (尸爆 / 5f));
        if (伤害 <= 0) return;
        Vector3 位置 = 死者.transform.position;
        // Each living enemy within 2.5 units of the corpse gets its own defense-adjusted damage
        // and is skipped when that damage is 0.
        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            character 目标 = 层级.Instance.敌人层.GetChild(i).GetComponent<character>();
            if (目标 == null || 目标.状态 == 角色状态.死亡 || 目标.true_hp <= 0) continue;
            if (Vector3.Distance(位置, 目标.transform.position) > 2.5f) continue;
            long 实际 = character.计算防御后伤害(目标, 伤害, 天赋角色, 150f, -1f, true, false);
            if (实际 <= 0) continue;
            目标.true_hp = Math.Max(0L, 目标.true_hp - 实际);
            伤害统计工具.记录伤害(天赋角色, 目标, 实际, "尸爆", false, 天赋角色.普攻, 0, null, character.职业.刺客, null, false);
            if (GamePlay.Instance != null)
                GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, 实际.ToString());
            // A kill is credited to the owner, not the summon.
            if (目标.true_hp <= 0) { 目标.凶手 = 天赋角色; 目标.开始死亡(); }
            else 目标.开始受伤();
        }
    }

    public static void 处理文档击杀天赋(character 凶手, character 死者)
    {
        if (凶手 == null || 死者 == null) return;
        文档回复生命(凶手, 获取文档百分比加成(凶手, "node_39_gk_soul_siphon", 0.10f));
    }

    public static float 获取文档技能消耗倍率(character 释放者, string 技能名)
    {
        return 1f;
    }

    /// <summary>
    /// Only finishers with a positive cost refund mana. The amount is divided by max MP, floored at
    /// 1, to give a fraction. For example, cost 100 with a 0.5 bonus and 500 max MP gives 0.1.
    /// </summary>
    public static void 尝试文档终结技返蓝(character 释放者, SkillBase 技能, int 实际消耗)
    {
        if (释放者 == null || 技能 == null || 技能.技能种类 != SkillBase.种类.终结技 || 实际消耗 <= 0) return;
        文档回复魔法(释放者, 实际消耗 * 获取文档百分比加成(释放者, "node_37_bsp_grace", 0.5f) / Mathf.Max(1f, 释放者.true_maxMP));
    }

    /// <summary>
    /// Needs ice-rain points and any debuff child that is frozen by type or named 冻结.
    /// </summary>
    public static bool 角色有文档冻结破防(character 攻击者, character 目标)
    {
        if (攻击者 == null || 目标 == null || 获取文档天赋点数(攻击者, "node_38_frs_ice_rain") <= 0 || 目标.debuff == null) return false;
        for (int i = 0; i < 目标.debuff.childCount; i++)
        {
            Buff buff = 目标.debuff.GetChild(i).GetComponent<Buff>();
            if (buff != null && (buff.类型 == Buff.buff类型.冻结 || buff.buff名 == "冻结")) return true;
        }
        return false;
    }

    /// <summary>
    /// Takes the largest bonus among living knights other than the protected one, so several
    /// knights do not stack.
    /// </summary>
    private static float 获取队友骑士守护姿态减伤(character 被保护者)
    {
        if (被保护者 == null || 层级.Instance == null || 层级.Instance.玩家层 == null) return 0f;
        float 加成 = 0f;
        foreach (Transform child in 层级.Instance.玩家层)
        {
            if (child == null) continue;
            character 角色 = child.GetComponent<character>();
            if (角色 == null || 角色 == 被保护者 || 角色.状态 == 角色状态.死亡 || 角色.true_hp <= 0 || 角色.角色职业 != character.职业.骑士) continue;
            加成 = Mathf.Max(加成, 获取文档百分比加成(角色, "node_39_knt_taunt_protect", 0.10f));
        }
        return 加成;
    }

    /// <summary>
    /// A pet owner wins over a Monster owner. A character with neither is its own talent source.
    /// </summary>
    private static character 获取天赋来源角色(character 角色)
    {
        if (角色 == null) return null;
        if (角色.宠物主人 != null) return 角色.宠物主人;
        Monster 怪物 = 角色.GetComponent<Monster>();
        return 怪物 != null && 怪物.主人 != null ? 怪物.主人 : 角色;
    }

    private static bool 角色正在双持(character 角色)
    {
        return 角色 != null && 角色.武器 != null && 角色.副手 != null;
    }

    /// <summary>
    /// Undead race counts directly. Otherwise Cname and the object name are joined and searched for
    /// 恶魔, or for demon ignoring case.
    /// </summary>
    private static bool 是亡灵或恶魔(character 目标)
    {
        if (目标 == null) return false;
        if (目标.种族 == character.角色种族.亡灵) return true;
        string 字符 = ((目标.Cname ?? string.Empty) + (目标.name ?? string.Empty));
        return 字符.Contains("恶魔") || 字符.IndexOf("demon", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Must be a summon, and either named with 影分身 or summoned by a skill whose name contains it.
    /// </summary>
    private static bool 是影分身召唤物(character 角色)
    {
        if (角色 == null || !是召唤物(角色)) return false;
        if (((角色.Cname ?? string.Empty) + (角色.name ?? string.Empty)).Contains("影分身")) return true;
        Monster 怪物 = 角色.GetComponent<Monster>();
        return 怪物 != null && !string.IsNullOrEmpty(怪物.召唤技能名) && 怪物.召唤技能名.Contains("影分身");
    }

    private static bool 是召唤物(character 角色)
    {
        if (角色 == null) return false;
        if (角色.宠物主人 != null) return true;
        Monster 怪物 = 角色.GetComponent<Monster>();
        return 怪物 != null && 怪物.主人 != null;
    }

    private static bool 是精英或首领(character 目标)
    {
        if (目标 == null) return false;
        if (目标.类型 == character.角色类型.BOSS) return true;
        Monster 怪物 = 目标.GetComponent<Monster>();
        return 怪物 != null && (怪物.是精英怪 || 怪物.是挑战BOSS || 怪物.是传奇BOSS);
    }

    private static void 应用文档Debuff(character 释放者, character 目标, GameObject 预制体, float 持续时间, SkillBase 来源技能, string 来源技能名)
    {
        if (预制体 == null) return;
        创建并激活Buff(预制体, 释放者, 目标, 持续时间, 来源技能, 来源技能名);
    }
}
