/*
 * Applies talent effects for characters based on points read from the 天赋管理器 singleton. Most
 * bonuses scale linearly so that 5 points gives the listed full value. Lookup tables map skill
 * names to damage bonuses or extra projectile counts. Timed effects store an expiry time based on
 * Time.time in per-character maps and count as active until that time passes. Poison is merged
 * into one stacking buff on the target. Temporary armor reduction and slow record the target's
 * original value in a table keyed by instance ID, and a coroutine clears the entry when it
 * expires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public static partial class TalentEffectHelper
{
    /// <summary>
    /// The enchanted arrow point total adds the points from this ID and the one below, so both
    /// talents feed one effect.
    /// </summary>
    private const string 附魔箭天赋ID = "node_37_arch_enchanted_arrow";
    private const string 附魔箭技能天赋ID = "node_42_arch_enchanted_arrow";
    private const float _命中特效冷却时间 = 0.15f;
    private const float _命中特效冷却清理间隔 = 5f;
    private const float 空键清理间隔 = 60f;
    private static Material _元素脉冲缓存材质;
    private const int 每猎人额外宠物位 = 4;
    private const int 宠物硬上限 = 36;

    /// <summary>
    /// Returns 0 when the manager singleton or the character is missing, so the bonus helpers built
    /// on it return 0 instead of throwing.
    /// </summary>
    private static int 获取文档天赋点数(character 角色, string 天赋ID)
    {
        if (天赋管理器.Instance != null && 角色 != null)
        {
            return 天赋管理器.Instance.获取天赋点数(角色, 天赋ID);
        }
        return 0;
    }

    private static int 获取附魔箭点数(character 角色)
    {
        return 获取文档天赋点数(角色, 附魔箭天赋ID) + 获取文档天赋点数(角色, 附魔箭技能天赋ID);
    }

    /// <summary>
    /// Linear scale with the full value at 5 points. For example, a full value of 0.5 with 3 points
    /// gives 0.5/5*3 = 0.3. Zero or negative points give 0, and nothing clamps counts above 5.
    /// </summary>
    public static float 获取文档百分比加成(character 角色, string 天赋ID, float 满级加成)
    {
        int 点数 = 获取文档天赋点数(角色, 天赋ID);
        return 点数 > 0 ? (满级加成 / 5f) * 点数 : 0f;
    }

    /// <summary>
    /// Same scale as the float version, but floored. A full value of 4 with 3 points gives
    /// floor(2.4) = 2, and a full value of 5 with 3 points gives 3.
    /// </summary>
    public static int 获取文档整数加成(character 角色, string 天赋ID, int 满级加成)
    {
        int 点数 = 获取文档天赋点数(角色, 天赋ID);
        return 点数 > 0 ? Mathf.FloorToInt((满级加成 / 5f) * 点数) : 0;
    }

    /// <summary>
    /// Checks only the direct children of the debuff container. It returns true at the first Buff
    /// whose name contains 中毒, so any poison variant counts.
    /// </summary>
    public static bool 目标中毒(character 目标)
    {
        if (目标 == null || 目标.debuff == null) return false;
        for (int i = 0; i < 目标.debuff.childCount; i++)
        {
            var childBuff = 目标.debuff.GetChild(i).GetComponent<Buff>();
            if (childBuff != null && childBuff.buff名 != null && childBuff.buff名.Contains("中毒"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A true result means the table handles this skill, even when the bonus works out to 0. A
    /// false result leaves 加成 at 0 and comes both from unlisted skills and from the names grouped
    /// near the end of the switch.
    /// </summary>
    private static bool 尝试获取文档技能伤害加成(character 角色, string 技能名, out float 加成)
    {
        加成 = 0f;
        if (角色 == null || string.IsNullOrEmpty(技能名)) return false;

        switch (技能名)
        {
            case "硫酸瓶": 加成 = 获取文档百分比加成(角色, "node_36_alch_bottle_blast", 0.5f); return true;
            case "穿透箭": 加成 = 获取文档百分比加成(角色, "node_36_arch_death_barrage", 0.5f); return true;
            case "箭矢雨": 加成 = 获取文档百分比加成(角色, "node_40_arch_piercing_shot", 0.15f); return true;
            case "旋风斧": 加成 = 获取文档百分比加成(角色, "node_36_brk_blood_slash_leech", 0.5f); return true;
            case "崩山裂地": 加成 = 获取文档百分比加成(角色, "node_38_brk_cyclone_backfire", 1f); return true;
            case "血怒觉醒": 加成 = 获取文档百分比加成(角色, "node_40_brk_whirl_ms", 0.25f); return true;
            case "信仰之矢": 加成 = 获取文档百分比加成(角色, "node_35_bsp_group_heal", 0.3f); return true;
            // Case labels that share a body read the same talent, so each of these skill names
            // gets an identical bonus.
            case "死神掌握":
            case "死亡缠绕": 加成 = 获取文档百分比加成(角色, "node_35_dk_death_coil", 0.6f); return true;
            case "黑焰灼烧":
            case "死亡凋零": 加成 = 获取文档百分比加成(角色, "node_37_dk_death_decay", 0.5f); return true;
            case "神之眼": 加成 = 获取文档百分比加成(角色, "node_36_god_consecrate", 0.35f); return true;
            case "克总降临": 加成 = 获取文档百分比加成(角色, "node_38_god_blessing", 0.5f); return true;
            case "血肉蘑菇": 加成 = 获取文档百分比加成(角色, "node_40_god_wrath", 1f); return true;
            case "腐土喷涌":
            case "骨矛": 加成 = 获取文档百分比加成(角色, "node_35_gk_bone_spear", 0.3f); return true;
            case "白狼": 加成 = 获取文档百分比加成(角色, "node_36_hnt_bully", 0.4f); return true;
            case "无人机": 加成 = 获取文档百分比加成(角色, "node_35_inv_gatling", 0.3f); return true;
            case "系统升级": 加成 = 获取文档百分比加成(角色, "node_39_inv_suicide_bot", 0.2f); return true;
            case "寒冰箭":
            case "绝对零度":
            case "奥术飞弹":
            case "奥数飞弹":
            case "奥术冲击":
            // These names return false just like an unlisted skill, so a caller cannot tell them
            // apart by the return value alone.
            case "魔法剑阵": return false; // 特殊处理
            case "光剑斩": 加成 = 获取文档百分比加成(角色, "node_35_monk_qi", 0.3f); return true;
            case "崩拳": 加成 = 获取文档百分比加成(角色, "node_36_monk_fist_wind", 0.4f); return true;
            // A fixed 0 bonus with a true result marks this skill as handled while adding nothing.
            case "怨灵冲击": 加成 = 0f; return true;
            case "灵魂抽取": 加成 = 获取文档百分比加成(角色, "node_36_necro_curse_boost", 0.5f); return true;
            case "地狱火": 加成 = 获取文档百分比加成(角色, "node_38_necro_soul_burst", 1f); return true;
            case "霜之高兴": 加成 = 获取文档百分比加成(角色, "node_40_necro_soul_sacrifice", 0.7f); return true;
            case "多重影分身": 加成 = 获取文档百分比加成(角色, "node_38_nin_shadow_clone", 0.4f); return true;
            case "御雷苦无": 加成 = 获取文档百分比加成(角色, "node_39_nin_explosive_tag", 0.4f); return true;
            case "拔刀斩": 加成 = 获取文档百分比加成(角色, "node_45_nin_draw_slash", 0.7f); return true;
            case "血刃": 加成 = 0f; return true;
            case "净化之光": 加成 = 获取文档百分比加成(角色, "node_35_priest_heal", 0.7f); return true;
            case "圣光弹": 加成 = 获取文档百分比加成(角色, "node_36_priest_heal_master", 0.4f); return true;
            case "神圣杖击": 加成 = 获取文档百分比加成(角色, "node_37_priest_holy_bullet", 0.5f); return true;
            case "神罚之光": 加成 = 获取文档百分比加成(角色, "node_40_priest_purity", 0.6f); return true;
            case "云手": 加成 = 获取文档百分比加成(角色, "node_35_qi_blade", 0.4f); return true;
            case "白鹤亮翅": 加成 = 获取文档百分比加成(角色, "node_37_qi_loop", 0.5f); return true;
            case "排山倒海": 加成 = 获取文档百分比加成(角色, "node_39_qi_shockwave", 0.5f); return true;
            case "幻月斩": 加成 = 获取文档百分比加成(角色, "node_35_sh_shadow_arrow", 0.25f); return true;
            case "燃烧光环": 加成 = 获取文档百分比加成(角色, "node_36_sh_slaughter", 0.25f); return true;
            case "猎魂标记": 加成 = 获取文档百分比加成(角色, "node_37_sh_frame", 0.25f); return true;
            case "恶魔之刃": 加成 = 获取文档百分比加成(角色, "node_38_sh_lurk_shot", 0.4f); return true;
            case "泯灭": 加成 = 获取文档百分比加成(角色, "node_39_sh_shadow_chain", 0.4f); return true;
            case "魔法吞噬": 加成 = 获取文档百分比加成(角色, "node_40_sh_poison_arrow", 0.4f); return true;
            case "刺剑": 加成 = 获取文档百分比加成(角色, "node_35_swd_slash", 0.5f); return true;
            case "剑气斩": 加成 = 获取文档百分比加成(角色, "node_36_swd_qi", 0.5f); return true;
            case "剑圣十四斩": 加成 = 获取文档百分比加成(角色, "node_38_swd_dance", 0.5f); return true;
            case "巨剑术": 加成 = 获取文档百分比加成(角色, "node_39_swd_soft_hard", 1f); return true;
            case "炎爆术": 加成 = 获取文档百分比加成(角色, "node_35_warlock_fireball", 0.7f); return true;
            case "龙息术": 加成 = 获取文档百分比加成(角色, "node_37_warlock_ignite_extend", 0.6f); return true;
            case "火焰雨": 加成 = 获取文档百分比加成(角色, "node_39_warlock_fire_step", 0.6f); return true;
            case "冲击波": 加成 = 获取文档百分比加成(角色, "node_35_war_shout_armorbreak", 1f); return true;
            case "横扫斩": 加成 = 获取文档百分比加成(角色, "node_37_war_cyclone_guard", 0.6f); return true;
            case "裂地猛击": 加成 = 获取文档百分比加成(角色, "node_40_war_avatar_burn", 1f); return true;
        }
        return false;
    }

    /// <summary>
    /// Rounds through character.安全四舍五入到Int, then raises the result to 最低值 when that is positive, or
    /// to 0 otherwise. For example, 0.2 with 最低值 1 gives 1.
    /// </summary>
    private static int 安全四舍五入到正整型(double value, int 最低值 = 0)
    {
        int rounded = character.安全四舍五入到Int(value);
        return 最低值 > 0 ? Mathf.Max(最低值, rounded) : Mathf.Max(0, rounded);
    }

    /// <summary>
    /// Subtracts the damage straight from true_hp and clamps HP at 0. It then logs the hit and
    /// starts the death sequence with the caster stored as killer, or the hurt reaction if the
    /// target survives. Zero or negative damage does nothing.
    /// </summary>
    private static void 结算天赋直接伤害(character 释放者, character 目标, long 实际伤害, string 技能名, SkillBase 统计技能)
    {
        if (目标 == null || 实际伤害 <= 0) return;

        long newHp = 目标.true_hp - 实际伤害;
        目标.true_hp = newHp < 0 ? 0 : newHp;

        伤害统计工具.记录伤害(释放者, 目标, 实际伤害, 技能名, false, 统计技能, 0, null, character.职业.刺客, null, false);

        if (目标.true_hp <= 0)
        {
            目标.凶手 = 释放者;
            目标.开始死亡();
        }
        else
        {
            目标.开始受伤();
        }
    }

    /// <summary>
    /// Saturating add. long.MaxValue - 1 plus 5 returns long.MaxValue instead of wrapping to a
    /// negative value, and the same guard applies at the low end.
    /// </summary>
    private static long 安全相加到Long(long 当前值, long 增量)
    {
        if (增量 > 0 && 当前值 > long.MaxValue - 增量) return long.MaxValue;
        if (增量 < 0 && 当前值 < long.MinValue - 增量) return long.MinValue;
        return 当前值 + 增量;
    }

    // --- 强韧护盾 ---
    private static TalentShieldTracker 获取护盾跟踪器(character 角色)
    {
        if (角色 == null) return null;
        var tracker = 角色.GetComponent<TalentShieldTracker>();
        if (tracker == null) { tracker = 角色.gameObject.AddComponent<TalentShieldTracker>(); tracker.Init(角色); }
        return tracker;
    }

    public static void 尝试触发强韧护盾(character 释放者)
    {
    }

    /// <summary>
    /// Keeps a tinted copy of the defense buff prefab under the character's buff transform, shown
    /// only while the tough shield talent has points. The child name 防御(Clone) is how an existing
    /// copy is found, so changing it would make later calls add duplicates.
    /// </summary>
    public static void 更新强韧护盾视觉(character 角色)
    {
        if (角色 == null || 天赋管理器.Instance == null) return;
        bool hasShield = 天赋管理器.Instance.获取天赋点数(角色, "node_28_common_tough_shield") > 0;

        Transform buffTransform = 角色.buff;
        if (buffTransform == null) return;

        GameObject defenseObj = null;
        foreach (Transform child in buffTransform)
        {
            if (child.name == "防御(Clone)") { defenseObj = child.gameObject; break; }
        }

        if (hasShield && defenseObj == null)
        {
            if (层级.Instance != null && 层级.Instance.buff层 != null && 层级.Instance.buff层.防御 != null)
            {
                defenseObj = GameObject.Instantiate(层级.Instance.buff层.防御, buffTransform);
                defenseObj.name = "防御(Clone)";
                Buff targetBUFF = defenseObj.GetComponent<Buff>();
                // Removing the Buff component right away makes the copy purely visual, so it runs
                // no buff logic of its own.
                if (targetBUFF != null) UnityEngine.Object.DestroyImmediate(targetBUFF);
                var sprite = defenseObj.GetComponentInChildren<SpriteRenderer>();
                if (sprite != null) sprite.color = new Color(0.3f, 0.7f, 1f, 0.8f);
            }
        }
        else if (!hasShield && defenseObj != null)
        {
            UnityEngine.Object.DestroyImmediate(defenseObj);
        }
    }

    // --- 生命链接 ---
    public static void 尝试应用生命链接(character 施法者, character 受益者, long 治疗前生命, long 实际治疗量)
    {
        if (天赋管理器.Instance == null || 施法者 == null || 受益者 == null || 实际治疗量 <= 0 || 施法者.角色队伍 != 受益者.角色队伍) return;

        int linkLevel = 天赋管理器.Instance.获取天赋点数(施法者, "node_29_common_life_link");
        if (linkLevel <= 0) return;

        long targetMaxHp = Math.Max(1L, 受益者.true_maxHP);
        long overheal = Math.Max(0L, targetMaxHp - 治疗前生命);
        long shieldAmt = Math.Max(0L, 实际治疗量 - overheal);

        if (shieldAmt > 0)
        {
            float percent = 0.30f * linkLevel;
            long finalShield = Math.Max(0L, (long)Math.Round(shieldAmt * percent));
            var tracker = 获取护盾跟踪器(受益者);
            if (tracker != null) tracker.AddShield(finalShield, 5f, 0);
        }
    }
    /// <summary>
    /// Int overload that widens both values to long and forwards to the long version.
    /// </summary>
    public static void 尝试应用生命链接(character 施法者, character 受益者, int 治疗前生命, int 实际治疗量)
    {
        尝试应用生命链接(施法者, 受益者, (long)治疗前生命, (long)实际治疗量);
    }

    /// <summary>
    /// Extra projectiles use the integer scale with 5 at full points, so 3 points gives 3 extra.
    /// Unlisted skills and a missing manager give 0.
    /// </summary>
    public static int 获取额外投射物(character 释放者, string 技能名)
    {
        if (天赋管理器.Instance == null || 释放者 == null || string.IsNullOrEmpty(技能名)) return 0;
        switch (技能名)
        {
            case "连射": return 获取文档整数加成(释放者, "node_35_arch_rapid_shot", 5);
            case "投掷": return 获取文档整数加成(释放者, "node_35_alch_throw", 5);
            case "召唤骷髅": return 获取文档整数加成(释放者, "node_36_gk_skeleton", 5);
            case "怨灵冲击": return 获取文档整数加成(释放者, "node_35_necro_skeleton_mage", 5);
            case "天灾军团": return 获取文档整数加成(释放者, "node_39_necro_soul_cap", 5);
            case "手里剑": return 获取文档整数加成(释放者, "node_36_nin_shuriken_split", 5);
            case "奥术飞弹":
            case "奥数飞弹": return 获取文档整数加成(释放者, "node_35_mage_arcane_missile", 5);
            case "魔法剑阵": return 获取文档整数加成(释放者, "node_37_mage_magic_sword", 5);
        }
        return 0;
    }

    /// <summary>
    /// Stores an expiry 2 seconds ahead, keyed by character. A new trigger overwrites the old
    /// expiry rather than adding to it.
    /// </summary>
    public static void 触发诡步(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_41_assn_shadow_step") > 0) _诡步到期[释放者] = Time.time + 2f;
    }

    /// <summary>
    /// Same pattern as 触发诡步, with a 6-second window.
    /// </summary>
    public static void 触发战吼怒涛(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_41_brk_jump_stun") > 0) _战吼怒涛到期[释放者] = Time.time + 6f;
    }

    /// <summary>
    /// Returns a bonus only while the stored expiry has not passed. The value is points × 0.06, so
    /// 3 points gives 0.18. Points are read when queried, not when triggered.
    /// </summary>
    public static float 获取战吼怒涛冷却减免(character 角色)
    {
        if (角色 == null) return 0f;
        float expireTime;
        if (!_战吼怒涛到期.TryGetValue(角色, out expireTime) || expireTime < Time.time) return 0f;
        return (天赋管理器.Instance != null ? 天赋管理器.Instance.获取天赋点数(角色, "node_41_brk_jump_stun") : 0) * 0.06f;
    }

    /// <summary>
    /// The expiry is keyed by the target, so a hit from any caster with the talent refreshes the
    /// same entry to about 5 seconds ahead.
    /// </summary>
    public static void 记录猛击破甲(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_brk_skull_crack");
        if (lv > 0) { var expireTime = Time.time + 5f; _猛击破甲到期[目标] = expireTime + lv * 0.001f; }
    }

    /// <summary>
    /// Returns 0 for a target with no entry or with an expiry already passed.
    /// </summary>
    public static float 获取破甲增伤(character 目标)
    {
        if (目标 == null) return 0f;
        float expireTime;
        if (!_猛击破甲到期.TryGetValue(目标, out expireTime) || expireTime < Time.time) return 0f;
        int stack = 5;
        return 0.08f * Mathf.Min(stack, 5);
    }

    /// <summary>
    /// While the window is active, gives 4% evasion per point, read at query time.
    /// </summary>
    public static float 获取诡步闪避加成(character 角色)
    {
        if (角色 == null) return 0f;
        float expireTime;
        if (!_诡步到期.TryGetValue(角色, out expireTime) || expireTime < Time.time) return 0f;
        return (天赋管理器.Instance != null ? 天赋管理器.Instance.获取天赋点数(角色, "node_41_assn_shadow_step") : 0) * 0.04f;
    }
    public static float 获取死亡连射低血加成(character 释放者, character 目标) => 0f;
    public static float 获取爆头暴击率加成(character 释放者) => 0f;
    public static float 获取爆头暴击伤害加成(character 释放者) => 0f;
    /// <summary>
    /// Rolls once per call with a 10% chance per point, so 3 points gives a 30% chance. A success
    /// returns a flat 0.5 whatever the level.
    /// </summary>
    public static float 尝试触发爆头(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_38_arch_headshot");
        if (lv > 0) { float chance = lv * 0.10f; if (UnityEngine.Random.value < chance) return 0.5f; }
        return 0f;
    }
    /// <summary>
    /// 4% per point, with no condition on distance or state.
    /// </summary>
    public static float 获取狙击姿态伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_arch_snipe_stance") * 0.04f;
    }
    /// <summary>
    /// Cooldown cut of 8% per point. It shares a talent ID with the hit penalty below, so both rise
    /// together.
    /// </summary>
    public static float 获取速射冷却缩减(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_arch_rapid_fire") * 0.08f;
    }
    public static float 获取速射命中惩罚(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_arch_rapid_fire") * 0.01f;
    }
    public static float 获取速射伤害惩罚(character 释放者) => 0f;
    public static float 获取鹰眼射程加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_43_arch_hawk_eye") * 0.08f;
    }

    /// <summary>
    /// Applies only when the target is at least 90% of attack range away. With range 10, targets 9
    /// or more units away give 6% per point.
    /// </summary>
    public static float 获取鹰眼远距伤害加成(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return 0f;
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_arch_hawk_eye");
        if (lv <= 0) return 0f;

        float distance = UnityEngine.Vector3.Distance(释放者.transform.position, 目标.transform.position);
        float threshold = 释放者.获取攻击距离() * 0.9f;
        if (distance >= threshold)
        {
            return lv * 0.06f;
        }
        return 0f;
    }

    /// <summary>
    /// Compares HP as a fraction of max. A target with max HP 0 counts as full HP and gets no
    /// bonus. Below 25%, for example 200/1000 = 0.2, the bonus is 10% per point.
    /// </summary>
    public static float 获取处决加成(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return 0f;
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_assn_execute");
        if (lv <= 0) return 0f;

        float currentHp = 目标.true_hp;
        float maxHp = 目标.true_maxHP;
        float hpPct = maxHp > 0 ? currentHp / maxHp : 1f;
        if (hpPct < 0.25f)
        {
            return lv * 0.10f;
        }
        return 0f;
    }

    /// <summary>
    /// Grants one guaranteed hit and one guaranteed crit at most once per 8 seconds. Calls during
    /// the cooldown do nothing and do not restart it.
    /// </summary>
    public static void 尝试触发终极射手(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_arch_keystone_ultimate") <= 0) return;

        float cd;
        if (!_终极射手冷却到期.TryGetValue(释放者, out cd) || cd <= Time.time)
        {
            _终极射手冷却到期[释放者] = Time.time + 8f;
            释放者.必中次数++;
            释放者.必定暴击次数++;
        }
    }

    // --- 毒刃 ---
    public static void 尝试应用毒刃(character 释放者, character 目标, float 基准伤害, SkillBase 来源技能 = null, string 来源技能名 = null)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_assn_poison_blade");
        if (lv <= 0) return;

        if (层级.Instance == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.中毒 == null) return;

        // 毒刃统一为叠层：单次赋予中毒，不再额外生成“厚毒叠层”buff。
        int addPerStack = 安全四舍五入到正整型(基准伤害 * (double)0.3f * lv, 1);

        bool existed;
        // existed reports whether an existing mergeable poison buff was reused rather than
        // created, which picks the branch below.
        var xiaodu = Buff.获取或创建可合并Buff(层级.Instance.buff层.中毒, 目标.debuff, out existed);
        if (xiaodu == null) return;

        xiaodu.释放角色 = 释放者; xiaodu.触发角色 = 目标;
        xiaodu.归属技能引用 = 来源技能;
        // An explicit skill name takes priority over the SkillBase's own name for damage
        // attribution.
        xiaodu.归属技能名 = !string.IsNullOrEmpty(来源技能名) ? 来源技能名 : (来源技能 != null ? 来源技能.技能名 : null);
        xiaodu.伤害间隔 = 1f; xiaodu.形式 = Buff.生效形式.持续伤害;

        if (existed)
        {
            xiaodu.持续时间 = Mathf.Min(5000f, xiaodu.持续时间 + 3f);
            xiaodu.剩余时间 = Mathf.Min(5000f, xiaodu.剩余时间 + 3f);
            int beforeStacks = Mathf.Clamp(xiaodu.层数, 0, 500);
            // At 500 stacks the per-tick damage stops growing, but the duration still extends. The
            // addition saturates instead of overflowing.
            if (beforeStacks < 500) xiaodu.单次伤害 = 安全相加到Long(xiaodu.单次伤害, addPerStack);
            xiaodu.层数 = Mathf.Min(500, beforeStacks + 1);
        }
        else
        {
            // A new buff starts at 1 stack, 3 seconds and the single-stack damage. Only this
            // branch positions, enables and pool-activates it.
            xiaodu.层数 = 1; xiaodu.持续时间 = 3f; xiaodu.剩余时间 = 3f; xiaodu.单次伤害 = addPerStack;
            xiaodu.transform.localPosition = Vector3.zero; xiaodu.gameObject.SetActive(true);
            xiaodu.池化激活();
        }
    }

    // --- 手里剑 ---
    public static void 尝试手里剑追踪回血(character 释放者)
    {
    }

    /// <summary>
    /// Cuts 6% of defense per point, clamped to 100%, for 3 seconds. For example, 3 points removes
    /// 18%.
    /// </summary>
    public static void 应用酸液削甲(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;

        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_36_alch_bottle_blast");
        if (lv <= 0) return;

        float ratio = Mathf.Clamp01(0.06f * lv);
        应用临时削甲效果(目标, ratio, 3f);
    }

    /// <summary>
    /// Keeps one state per target instance ID holding the defense before any reduction. Repeat
    /// applications keep the larger ratio and the later expiry instead of stacking. Defense is
    /// recomputed from the stored original, so reductions do not compound.
    /// </summary>
    private static void 应用临时削甲效果(character 目标, float 比例, float 持续时间)
    {
        if (目标 == null || 持续时间 <= 0f) return;

        float ratio = Mathf.Clamp01(比例);
        if (ratio <= 0f) return;

        int instanceId = 目标.GetInstanceID();
        float expireTime = Time.time + 持续时间;
        临时削甲状态 state;
        // A missing entry, or one holding a different character, starts fresh. The current
        // defense, clamped into int range, is captured as the original.
        if (!_临时削甲状态表.TryGetValue(instanceId, out state) || state == null || state.目标 != 目标)
        {
            int originalDef = (int)Math.Min(Math.Max(0L, 目标.true_防御), int.MaxValue);
            state = new 临时削甲状态
            {
                目标 = 目标,
                原始防御 = originalDef,
                当前削甲比例 = ratio,
                到期时间 = expireTime
            };

            _临时削甲状态表[instanceId] = state;
            刷新临时削甲数值(state);

            // The expiry coroutine runs on GamePlay when that exists, otherwise on the target. If
            // the chosen runner is inactive, this method starts no coroutine to end the reduction.
            MonoBehaviour runner = GamePlay.Instance != null ? (MonoBehaviour)GamePlay.Instance : 目标;
            if (runner != null && runner.gameObject.activeInHierarchy)
            {
                runner.StartCoroutine(维护临时削甲(instanceId, 目标));
            }
            return;
        }

        state.当前削甲比例 = Mathf.Max(state.当前削甲比例, ratio);
        state.到期时间 = Mathf.Max(state.到期时间, expireTime);
        刷新临时削甲数值(state);
    }

    private static void 刷新临时削甲数值(临时削甲状态 状态)
    {
        if (状态 == null || 状态.目标 == null) return;
        // An original of 200 with ratio 0.18 removes round(36) = 36, leaving 164. The result never
        // goes below 0.
        int reduction = Mathf.RoundToInt(状态.原始防御 * 状态.当前削甲比例);
        状态.目标.true_防御 = Mathf.Max(0, 状态.原始防御 - reduction);
    }

    /// <summary>
    /// Polls every 0.1 seconds. At expiry it writes back the original defense and removes the
    /// entry. If the target dies or is destroyed first, the entry is removed without writing
    /// defense back. It also stops if the entry now belongs to another character.
    /// </summary>
    private static IEnumerator 维护临时削甲(int 目标ID, character 目标)
    {
        while (目标 != null && 目标.状态 != 角色状态.死亡)
        {
            临时削甲状态 state;
            if (!_临时削甲状态表.TryGetValue(目标ID, out state) || state == null || state.目标 != 目标)
            {
                yield break;
            }

            if (Time.time >= state.到期时间)
            {
                目标.true_防御 = state.原始防御;
                _临时削甲状态表.Remove(目标ID);
                yield break;
            }

            yield return 协程优化工具.等待(0.1f);
        }

        _临时削甲状态表.Remove(目标ID);
    }

    // --- Getters ---
    public static float 获取投掷范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_36_elf_barrier") * 0.06f;
    }
    public static float 获取酸液伤害加成(character 释放者) => 0f;

    /// <summary>
    /// Slows by 8% per point for 2 seconds, clamped to 100%. For example, 3 points gives a 24%
    /// slow.
    /// </summary>
    public static void 应用凝固减速(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;

        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_40_alch_coagulant");
        if (lv <= 0) return;

        float ratio = Mathf.Clamp01(0.08f * lv);
        应用临时减速效果(目标, ratio, 2f);
    }

    /// <summary>
    /// The slow only lowers speed, using Min, so a slower speed already set elsewhere is kept. The
    /// 0.5 floor applies both to the recorded original and to the slowed speed.
    /// </summary>
    private static void 应用临时减速效果(character 目标, float 减速比例, float 持续时间)
    {
        if (目标 == null || 持续时间 <= 0f) return;

        float ratio = Mathf.Clamp01(减速比例);
        if (ratio <= 0f) return;

        int instanceId = 目标.GetInstanceID();
        float expireTime = Time.time + 持续时间;
        临时减速状态 state;
        if (!_临时减速状态表.TryGetValue(instanceId, out state) || state == null || state.目标 != 目标)
        {
            // Speed 4 with ratio 0.24 records an original of 4 and a slowest speed of 3.04.
            float originalSpeed = Mathf.Max(0.5f, 目标.true_移动速度);
            state = new 临时减速状态
            {
                目标 = 目标,
                原始速度 = originalSpeed,
                当前最慢速度 = Mathf.Max(0.5f, originalSpeed * (1f - ratio)),
                到期时间 = expireTime
            };

            _临时减速状态表[instanceId] = state;
            目标.true_移动速度 = Mathf.Min(目标.true_移动速度, state.当前最慢速度);

            MonoBehaviour runner = GamePlay.Instance != null ? (MonoBehaviour)GamePlay.Instance : 目标;
            if (runner != null && runner.gameObject.activeInHierarchy)
            {
                runner.StartCoroutine(维护临时减速(instanceId, 目标));
            }
            return;
        }

        // Repeats keep the later expiry and the slowest speed, both based on the first recorded
        // original, so slows do not compound. Two 24% slows on speed 4 still give 3.04.
        state.到期时间 = Mathf.Max(state.到期时间, expireTime);
        float newSlowSpeed = Mathf.Max(0.5f, state.原始速度 * (1f - ratio));
        state.当前最慢速度 = Mathf.Min(state.当前最慢速度, newSlowSpeed);
        目标.true_移动速度 = Mathf.Min(目标.true_移动速度, state.当前最慢速度);
    }
}
