/*
 * Turns talent points read from 天赋管理器 into per-skill modifiers. These are additive damage ratios,
 * durations in seconds, pierce or bounce counts and area ratios, plus a few direct effects: slows,
 * bleeds, shields, healing and team invulnerability. Most members are independent reads that
 * return zero when the manager or character is missing, so callers can add the results without
 * guarding. A few keep per-character timers or counters in static dictionaries keyed by character
 * (终极协议, 千雷, 仁慈, 影链), so an effect started by one call is seen by a getter called later. The
 * name-keyed dispatchers at the end route a skill name to its helper, and 获取通用前置伤害加成 sums many of
 * these ratios into one pre-mitigation bonus.
 */
using DG.Tweening;
using System.IO.Compression;
using System.Linq;
using System.Net.Security;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 天赋技能效果辅助类。
/// 负责处理各种天赋对技能效果的修正，包括伤害加成、冷却缩减、蓝耗减少、范围扩大等。
/// 每个公共方法对应一个具体的天赋效果应用点。
/// </summary>
public static partial class TalentEffectHelper
{
    /// <summary>
    /// 检查终极协议天赋（机械分支核心），在角色继续机械单位时触发。
    /// 效果：机械单位数量达到3个时，机械类技能伤害+50%，持续15秒。
    /// 冷却时间为15秒。
    /// </summary>
    /// <param name="释放者">拥有终极协议天赋的角色</param>
    public static void 检查终极协议(character 释放者)
    {
        // A missing manager or caster leaves both 终极协议 timers untouched.
        if (天赋管理器.Instance == null || 释放者 == null) return;
        // Zero points means no trigger; this node id must match the one 获取终极协议机械伤害加成 checks, or
        // the window would never be read.
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_inv_keystone_protocol") <= 0) return;
        // 如果效果尚未过期，跳过
        if (_终极协议到期.TryGetValue(释放者, out float 终极到期) && 终极到期 > Time.time) return;
        // 检查CD是否已冷却
        if (_终极协议CD.TryGetValue(释放者, out float cd) && cd > Time.time) return;

        // The count excludes the caster and any dead or zero-HP unit; see 获取机械单位数量.
        int machineCount = 获取机械单位数量(释放者);
        if (machineCount >= 3)
        {
            // Both timers get the same stamp, so the window and the cooldown end together. A
            // trigger at t=100 gives +50% until 115, and the first call after 115 with three or
            // more units starts a fresh window.
            _终极协议到期[释放者] = Time.time + 15f; // 15秒后效果过期
            _终极协议CD[释放者] = Time.time + 15f;   // CD 15秒
        }
    }

    /// <summary>
    /// 计算玩家控制的机械单位数量（无人机、机械武装等）
    /// </summary>
    private static int 获取机械单位数量(character 主人)
    {
        // Either layer missing yields zero, which keeps 终极协议 from triggering.
        if (主人 == null || 层级.Instance == null || 层级.Instance.玩家层 == null) return 0;

        int count = 0;
        // Passing true includes inactive objects, so disabled children under 玩家层 are scanned too;
        // the filters below decide what counts.
        var allChars = 层级.Instance.玩家层.GetComponentsInChildren<character>(true);
        foreach (var c in allChars)
        {
            // The owner itself is never counted, even if it is mechanical.
            if (c == null || c == 主人) continue;
            if (c.种族 != character.角色种族.机械) continue;
            // HP at or below zero and the dead state each exclude a unit.
            if (c.true_hp <= 0 || c.状态 == 角色状态.死亡) continue;
            // 检查是否是该玩家的宠物（通过Monster组件的主人字段）
            var mon = c.GetComponent<Monster>();
            // When a Monster component exists, only its 主人 decides ownership; 宠物主人 is consulted
            // only for units without Monster.
            if (mon != null)
            {
                if (mon.主人 == 主人) count++;
            }
            else if (c.宠物主人 == 主人) // 否则检查character的宠物主人
            {
                count++;
            }
        }
        // Example: an owner with two drones and one mech pet alive, plus one dead drone, gets 3
        // and meets the threshold.
        return count;
    }

    /// <summary>
    /// 获取终极协议机械伤害加成比例
    /// </summary>
    public static float 获取终极协议机械伤害加成(character 释放者)
    {
        // Returns a ratio meant to be added to other bonuses, with 0.5 meaning +50%.
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_inv_keystone_protocol") <= 0)
            return 0f;

        // Active only while the stored expiry lies in the future; a caster that never triggered
        // has no entry and gets 0.
        if (_终极协议到期.TryGetValue(释放者, out float 到期) && 到期 > Time.time)
            return 0.5f;
        return 0f;
    }

    /// <summary>
    /// 技能过载免冷却已删除，始终返回 false。
    /// </summary>
    /// <param name="释放者">参数</param>
    /// <returns>true表示条件满足</returns>
    public static bool 检查过载免冷却(character 释放者)
    {
        // Returns false for every input, so no caller skips a cooldown through this path.
        return false;
    }

    /// <summary>
    /// 获取感电（增伤标记）持续时间增长加成。
    /// 效果：感电标记持续时间增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>持续时间增长加成比例</returns>
    public static float 获取感电持续加成(character 释放者)
    {
        // The result is points × 0.4, used as a duration amount: 3 points give 1.2. The same node
        // also drives 获取导体穿透加成 at 0.06 per point.
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 每级增加 0.4秒 持续时间
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_ltg_conductor") * 0.4f;
    }

    /// <summary>
    /// 获取电弧射程加成比例。
    /// 效果：电弧技能射程增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>射程加成比例</returns>
    public static float 获取电弧射程加成(character 释放者)
    {
        // 5 points give 0.4, meaning +40% on whatever base range the caller multiplies.
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 每级增加8%电弧射程
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_ltg_blink") * 0.08f;
    }

    /// <summary>
    /// 获取导体穿透加成比例。
    /// 效果：导体技能的对敌人穿透伤害增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>穿透伤害加成比例</returns>
    public static float 获取导体穿透加成(character 释放者)
    {
        // 获取技能穿透加成 rounds this ratio to a whole count. So 8 points (0.48) give 0 extra pierce and
        // 9 points (0.54) give 1.
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 每级增加6%导体穿透伤害
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_ltg_conductor") * 0.06f;
    }

    /// <summary>
    /// 获取雷纹（闪电纹）持续时间加成。
    /// 效果：被雷纹标记的目标持续受伤的持续时间增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>持续时间加成（秒）</returns>
    public static float 获取雷纹持续(character 释放者)
    {
        // No points returns 0 rather than the 2-second base.
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_ltg_pattern");
        // With points, the result is 2 + 0.3 × level: 1 point gives 2.3 s and 5 points give 3.5 s.
        if (lv <= 0) return 0f;
        // 每级增加0.3秒
        return 2f + 0.3f * lv; // Tier3: 2s duration + 0.3s per level
    }

    /// <summary>
    /// 累积千雷天赋的命中计数，并在达到阈值后触发千雷效果。
    /// 效果：每8次命中造成额外伤害
    /// </summary>
    /// <param name="释放者">拥有千雷天赋的角色</param>
    /// <param name="目标">受击目标</param>
    public static void 累计千雷命中(character 释放者, character 目标, SkillBase 触发技能 = null)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_ltg_thousand_thunder") <= 0) return;
        // Hits that land during the 6-second cooldown are not counted, so the next cycle of eight
        // begins only after it ends.
        if (_千雷CD.TryGetValue(释放者, out float 千雷冷却) && 千雷冷却 > Time.time) return;
        // A caster's first hit creates its counter at zero before the increment.
        if (!_千雷计数.ContainsKey(释放者)) _千雷计数[释放者] = 0;
        _千雷计数[释放者]++;
        // The first seven hits return here; the eighth falls through.
        if (_千雷计数[释放者] < 8) return;

        // The counter resets and the cooldown starts before the target check, so a dead or null
        // target on the eighth hit still spends the cycle.
        _千雷计数[释放者] = 0;
        _千雷CD[释放者] = Time.time + 6f;
        // The pre-defense bonus is 2.5 × the caster's true_最大魔法伤害: 400 gives 1000, converted by
        // 安全四舍五入到正整型 with 1 as its second argument.
        int bonus = 安全四舍五入到正整型(释放者.true_最大魔法伤害 * 2.5, 1);
        if (目标 != null && 目标.状态 != 角色状态.死亡)
        {
            // Mathf.Max keeps at least 1 going into the defense step; only a positive result after
            // defense is dealt and shown.
            int finalBonus = character.计算防御后伤害(目标, Mathf.Max(1, bonus), 释放者, 150f, -1f, true, false);
            if (finalBonus > 0)
            {
                // With no triggering skill, the hit is attributed to the caster's 普攻.
                结算天赋直接伤害(释放者, 目标, finalBonus, "千雷", 触发技能 ?? 释放者.普攻);
                // The floating number is drawn only when GamePlay exists; the damage was already
                // settled either way.
                if (GamePlay.Instance != null)
                    GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, finalBonus.ToString());
            }
        }
    }

    /// <summary>
    /// 获取金钟罩（僧侣护盾技能）减伤比例加成。
    /// 效果：金钟罩的减伤比例增加
    /// 铁甲重装叠加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>减伤加成比例</returns>
    public static float 获取金钟罩减伤(character 释放者)
    {
        // Two additive parts: 0.04 per body-training point, plus the 获取文档百分比加成 value for the
        // heavy-armor node. 3 body-training points alone give 0.12.
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_monk_body_train") * 0.04f
            + 获取文档百分比加成(释放者, "node_40_knt_heavy_armor", 0.4f);
    }

    /// <summary>
    /// 获取金钟罩持续时间加成。
    /// 效果：金钟罩持续时间增加
    /// 每级 +0.5秒。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>持续时间加成（秒）</returns>
    public static float 获取金钟罩时长加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Seconds, at 0.5 per point. The same node also feeds 获取金钟罩减伤 and a flat 100 HP per point
        // in 获取炼体生命加成.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_monk_body_train") * 0.5f;
    }

    /// <summary>
    /// 尝试应用崩拳追加减速效果。
    /// 效果：崩拳命中后使目标减速2秒。
    /// 此方法被崩拳技能命中回调调用。
    /// </summary>
    /// <param name="释放者">使用崩拳的角色</param>
    /// <param name="目标">受击目标</param>
    public static void 尝试应用崩拳减速(character 释放者, character 目标)
    {
        // A target is required because the slow lands on it.
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_36_monk_fist_wind");
        if (lv > 0)
        {
            // 0.15 per point, clamped to 1: 4 points give 0.6, and 7 points would be 1.05, which
            // clamps to a full slow.
            float slowRate = Mathf.Clamp01(0.15f * lv);
            // The slow lasts 2 seconds regardless of level.
            应用临时减速效果(目标, slowRate, 2f);
        }
    }

    /// <summary>
    /// 获取炼体（僧侣被动天赋）生命加成比例。
    /// 效果：增加角色的最大生命值。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>生命值加成比例</returns>
    public static float 获取炼体生命加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Unlike the ratio getters, this returns a flat amount: 3 points give 300.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_monk_body_train") * 100f; // 每级增加100点生命值
    }

    /// <summary>
    /// 检查禅心天赋（僧侣核心），在角色生命值变化时调用。
    /// </summary>
    /// <param name="角色">受伤的角色</param>
    public static void 检查禅心(character 角色)
    {
        // 转交禅心触发检查
        尝试触发禅心(角色);
    }

    /// <summary>
    /// 获取天灾军团（死灵弓箭手天赋）技能穿刺次数加成。
    /// 效果：死灵箭的穿刺次数增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>穿刺次数加成</returns>
    public static int 获取天灾军团投射加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;
        // Integer division: 0–2 points give 0, 3–5 give 1, and 6 give 2.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_39_necro_soul_cap") / 3; // 每3级+1穿刺
    }

    /// <summary>
    /// 获取天灾军团元素伤害加成比例。
    /// 效果：天灾军团相关元素技能的伤害增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>元素伤害加成比例</returns>
    public static float 获取天灾军团元素加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Reads the same node as 获取天灾军团投射加成, so 4 points give 0.2 here and 1 extra pierce there.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_39_necro_soul_cap") * 0.05f; // 每级5%元素伤害
    }

    /// <summary>
    /// 获取诅咒强化加成比例。
    /// 效果：诅咒技能的持续伤害增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>诅咒伤害加成比例</returns>
    public static float 获取诅咒强化加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // This is also the value 获取技能伤害加成 returns for 诅咒 when no document value exists.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_necro_death_pulse") * 0.06f; // 每级6%诅咒伤害
    }

    /// <summary>
    /// 获取亡魂（死灵亡魂系统）增幅上限。
    /// 效果：亡魂（死灵单位）的增幅上限增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>亡魂增幅上限值</returns>
    public static int 获取亡魂增幅上限(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;
        // The same node, at 3 or more points, also makes 检查灵魂回响 true.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_necro_soul_echo"); // 每级增加+1上限
    }

    /// <summary>
    /// 应用灵魂献祭回复效果。
    /// 效果：灵魂献祭时获得回复。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    public static void 应用灵魂献祭回复(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        // 死者低语: 灵魂献祭时获得额外回复
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_necro_dead_whisper");
        // Zero points does nothing; otherwise the heal is written straight into true_hp.
        if (lv > 0)
        {
            // 每级回复2%最大生命
            int recovery = Mathf.RoundToInt(释放者.true_maxHP * 0.02f * lv);
            // Clamped to true_maxHP. With maxHP 5000 and 2 points, recovery is RoundToInt(200) =
            // 200, but at 4900 HP only 100 is gained.
            释放者.true_hp = System.Math.Min(释放者.true_maxHP, 释放者.true_hp + recovery);
        }
    }

    /// <summary>
    /// 检查灵魂回响天赋，决定死灵回复是否应用于技能治疗。
    /// 灵魂回响达到3级时生效。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>是否应用死灵回复规则</returns>
    public static bool 检查灵魂回响(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return false;
        // Threshold rule: 0–2 points give false, 3 or more give true.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_necro_soul_echo") >= 3;
    }

    /// <summary>
    /// 检查灵魂灯已删除，不再累计技能范围扩张。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    public static void 检查灵魂灯(character 释放者)
    {
    }

    /// <summary>
    /// 尝试应用手里剑附加的流血效果（暗影忍者天赋）。
    /// 效果：手里剑命中后有概率给予目标流血debuff。
    /// 此方法在手里剑命中时回调。
    /// </summary>
    /// <param name="释放者">使用手里剑的角色</param>
    /// <param name="目标">受击目标</param>
    public static void 尝试应用手里剑出血(character 释放者, character 目标, SkillBase 来源技能 = null, string 来源技能名 = null)
    {
        // Both characters are required; the bleed is attached to the target and sourced from the
        // caster.
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;
        // Only a non-null source skill named exactly 手里剑 qualifies; any other hit returns.
        if (来源技能 == null || 来源技能.技能名 != "手里剑") return;
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_37_nin_shuriken_bleed");
        // The chance is 0.06 per point against Random.value, so 3 points give about 18%. The roll
        // happens before the buff layer is checked.
        if (lv > 0 && UnityEngine.Random.value <= lv * 0.06f)
        {
            // Without the bleed template on buff层, nothing is created.
            if (层级.Instance == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.流血 == null)
                return;
            // Lasts 3 seconds. The name passed on is the explicit 来源技能名 when given, otherwise the
            // skill's own name.
            Buff bleed = 创建并激活Buff(
                层级.Instance.buff层.流血,
                释放者,
                目标,
                3f,
                来源技能,
                !string.IsNullOrEmpty(来源技能名) ? 来源技能名 : 来源技能 != null ? 来源技能.技能名 : null
            );
            // Per-tick damage is 10% of true_最大物理伤害 through 安全四舍五入到正整型: 300 max physical gives 30.
            if (bleed != null)
                bleed.单次伤害 = 安全四舍五入到正整型(释放者.true_最大物理伤害 * 0.10f, 1); // 每秒10%最大物理伤害，写入流血单秒基础伤害
        }
    }

    /// <summary>
    /// 获取御雷苦无天赋（忍者苦无技能）的范围加成。
    /// 效果：苦无技能的范围增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>范围加成比例</returns>
    public static float 获取御雷苦无范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_39_nin_explosive_tag") * 0.06f; // 每级6%苦无范围
    }

    /// <summary>
    /// 获取牧师治疗量加成。
    /// 效果：牧师技能的治疗效果增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>治疗加成比例</returns>
    public static float 获取牧师治疗量加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Reads a float value by id suffix rather than an exact node id; 5.0 gives 0.25.
        return 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(释放者, "priest_prayer") * 0.05f; // 每级5%治疗量
    }

    /// <summary>
    /// 获取牧师冷却减少比例（前摇+后摇）。
    /// </summary>
    public static float 获取牧师冷却减少(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Same source as the heal bonus, at 0.02 per unit: 5.0 gives 0.1.
        return 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(释放者, "priest_prayer") * 0.02f;
    }

    /// <summary>
    /// 获取治疗专精的治疗效果与目标受伤减免。
    /// 效果：牧师治疗效果增加
    /// 受到你的治疗效果时，目标受到的伤害降低。
    /// </summary>
    public static float 获取治疗专精治疗加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Shares the sanctuary node with 获取治疗专精伤害减少 and 应用纯净减伤; both getters return the same
        // 0.04-per-point value.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_priest_sanctuary") * 0.04f; // 每级4%治疗强度
    }

    /// <summary>
    /// Returns a reduction ratio, identical in value to the heal bonus above: 3 points give 0.12.
    /// </summary>
    public static float 获取治疗专精伤害减少(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_priest_sanctuary") * 0.04f; // 受到牧师治疗时受伤降低4%
    }

    /// <summary>
    /// 获取牧师祷言的弹射次数加成。
    /// 效果：祷言治疗的弹射次数增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>弹射次数加成</returns>
    public static int 获取牧师祷言跳数加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;
        // The lookup runs twice. A positive value is divided by 3 and truncated, so 7.0 gives 2
        // and 2.9 gives 0; zero or a negative value gives 0.
        return 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(释放者, "priest_prayer") > 0f
            ? (int)(天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(释放者, "priest_prayer") / 3f) : 0; // 每3级+1弹射
    }

    /// <summary>
    /// 应用纯净减伤效果。
    /// 效果：为释放者添加每级3%最大生命值的护盾。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    public static void 应用纯净减伤(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int level = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_priest_sanctuary");
        // The shield is 3% of true_maxHP per point, rounded and never below 0.
        if (level > 0)
        {
            long shield = System.Math.Max(0L, (long)System.Math.Round(释放者.true_maxHP * 0.03f * level));
            // Each call adds on top of the current shield, and the sum passes through
            // character.Clamp护盾. MaxHP 4000 with 2 points adds 240.
            释放者.true_护盾 = character.Clamp护盾(释放者.true_护盾 + shield);
        }
    }

    /// <summary>
    /// 获取神圣屏障的护盾加成比例。
    /// 效果：保留天赋点兼容性，不覆盖神圣屏障技能实际治疗得出的护盾数值。
    /// </summary>
    public static float 获取神圣屏障护盾加成(character 释放者) => 0f;

    /// <summary>
    /// 获取神罚之光范围加成比例。
    /// 效果：灭愈光环/神罚之光的范围增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>范围加成比例</returns>
    public static float 获取神罚之光范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // The purity node also feeds 获取神罚之光恢复加成 at 0.04 per point.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_40_priest_purity") * 0.06f; // 每级6%神罚之光范围
    }

    /// <summary>
    /// 获取神罚之光复活范围/友军护盾加成。
    /// 效果：复活范围扩展，并让友方神罚之光在当前复活池中生效。
    /// </summary>
    public static float 获取神罚之光恢复加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 0.04 per point: 5 points give 0.2.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_40_priest_purity") * 0.04f;
    }

    /// <summary>
    /// 获取牧师净化之光的复活时间减少。
    /// 效果：净化之光的复活时间减少。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>复活时间减少量（秒）</returns>
    public static float 获取净化之光复活减时(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 4 points shorten revival by 2 seconds.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_35_priest_heal") * 0.5f; // 每级减少0.5秒复活时间
    }

    /// <summary>
    /// 检查仁慈天赋的治疗命中入口，已不再产生任何效果。
    /// </summary>
    /// <param name="释放者">释放仁慈的牧师角色</param>
    /// <param name="目标">受治疗的目标</param>
    public static void 检查仁慈(character 释放者, character 目标)
    {
        // 黑红数值审计：仁慈已清理为真正静默无效果，不能再走“触发命中获得无敌”运行时入口。
        return;
    }

    /// <summary>
    /// 触发仁慈天赋（牧师终极）。
    /// 效果：玩家层所有存活角色获得5秒无敌，冷却20秒。
    /// </summary>
    /// <param name="释放者">拥有仁慈天赋的牧师角色</param>
    public static void 触发仁慈(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_priest_keystone_mercy") <= 0) return;
        // Each caster has one cooldown of 20 seconds.
        if (_仁慈CD.TryGetValue(释放者, out float 仁慈冷却) && 仁慈冷却 > Time.time) return;

        // The cooldown is stamped before the layer check, so a call with no 玩家层 still spends it.
        _仁慈CD[释放者] = Time.time + 20f; // CD 20秒
        float 无敌时长 = 5f;
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return;

        // Only direct children of 玩家层 are visited, unlike the deep search in 获取机械单位数量, so nested
        // characters are not reached.
        foreach (Transform child in 层级.Instance.玩家层)
        {
            character 队友 = child.GetComponent<character>();
            // The dead state skips a character; HP is not checked here.
            if (队友 == null || 队友.状态 == 角色状态.死亡) continue;
            // Assigns the expiry rather than extending it, so a longer invulnerability already on
            // a teammate is replaced by the 5-second one.
            队友.无敌到期时间 = Time.time + 无敌时长;
        }
    }

    /// <summary>
    /// 获取气劲掌（拳师技能）穿透次数加成。
    /// 效果：气劲掌的穿透次数增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>穿透次数加成</returns>
    public static int 获取气劲掌穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;
        // Integer division by 3: 3 points give 1 extra pierce and 6 give 2.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_37_qi_palm") / 3; // 每3级+1穿透
    }

    /// <summary>
    /// 获取气劲掌速度加成比例。
    /// 效果：气劲掌的飞行速度增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>速度加成比例</returns>
    public static float 获取气劲掌速度加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 3 points give +30% speed and, through 获取气劲掌穿透加成, 1 extra pierce from the same node.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_37_qi_palm") * 0.1f; // 每级10%速度
    }

    /// <summary>
    /// 应用真气回路天赋效果。
    /// 此方法在气劲掌或相关技能命中时回调。
    /// </summary>
    /// <param name="释放者">拥有真气回路的角色</param>
    public static void 应用真气回路(character 释放者)
    {
        // Forwards straight to 触发真气回路, with no checks here.
        触发真气回路(释放者);
    }

    /// <summary>
    /// 获取白鹤亮翅（拳师技能）击退加成比例。
    /// 效果：白鹤亮翅的击退距离增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>击退加成比例</returns>
    public static float 获取白鹤亮翅击退加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_37_qi_loop") * 0.06f; // 每级6%击退推力
    }

    /// <summary>
    /// 获取聚气蓄力减少比例。
    /// 效果：聚气层主动释放消耗的冷却时间缩短。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>蓄力减少比例</returns>
    public static float 获取聚气蓄力减少(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 5 points give 0.4.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_qi_gather") * 0.08f; // 每级8%聚气消耗冷却收益
    }

    /// <summary>
    /// 获取聚气暴击加成比例。
    /// 效果：聚气技能命中时增加暴击。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>暴击加成比例</returns>
    public static float 获取聚气暴击加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Shares the gather node with the charge reduction above and is returned by 获取技能暴击加成 for
        // 聚气.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_41_qi_gather") * 0.01f; // 每级1%聚气命中后的暴击
    }

    /// <summary>
    /// 获取气涌增幅比例。
    /// 效果：当前气层满层时增幅多少。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>增幅比例</returns>
    public static float 获取气涌增伤(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_qi_keystone_surge") <= 0) return 0f;
        // Zero or negative max MP returns 0.
        if (释放者.true_maxMP <= 0) return 0f;
        // Current MP must exceed 95% of max: with 200 max, 190 fails and 191 passes.
        if (!(释放者.true_mp > 释放者.true_maxMP * 0.95f)) return 0f;
        // A flat 1.0 with no scaling by points; any positive point count gives the full bonus.
        return 1f; // 满层增幅100%
    }

    /// <summary>
    /// 获取猎魂标记穿透次数加成。
    /// 效果：猎魂标记的穿透次数增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>穿透次数加成</returns>
    public static int 获取猎魂标记穿透(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_37_sh_frame"); // 每级+1穿透
    }

    /// <summary>
    /// 获取猎魂标记伤害加成比例。
    /// 效果：被猎魂标记标记的目标受到的伤害增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>伤害加成比例</returns>
    public static float 获取猎魂标记伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_37_sh_frame") * 0.04f; // 每级4%猎魂标记增伤
    }

    /// <summary>
    /// 尝试应用影链（阴影畜力天赋）的减速和易伤效果。
    /// 效果：影链技能对目标施加减速和易伤。
    /// </summary>
    /// <param name="释放者">使用影链的角色</param>
    /// <param name="目标">受击目标</param>
    public static void 尝试应用影链(character 释放者, character 目标, SkillBase 来源技能 = null, string 来源技能名 = null)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;
        // 影链：命中后额外应用减速
        int lv = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_sh_shadow_step");
        if (lv > 0)
        {
            // 0.1 per point, clamped to 1, lasting 3 seconds. The vulnerability expiry in _影链易伤到期
            // is keyed by target only, so any caster's hit refreshes the same 3-second stamp.
            float slowRate = Mathf.Clamp01(0.1f * lv); // 每级10%减速
            应用临时减速效果(目标, slowRate, 3f);
            // 记录易伤到期时间（持续3秒）
            _影链易伤到期[目标] = Time.time + 3f;
        }
    }

    /// <summary>
    /// 终结射击效果已删除，始终返回 false。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <param name="目标">技能命中的目标</param>
    /// <returns>是否触发终结射击效果</returns>
    public static bool 检查终结射击(character 释放者, character 目标)
    {
        // Returns false for every input.
        return false;
    }

    /// <summary>
    /// 获取剑圣十四斩（剑术十四返）的段数增加量。
    /// 效果：剑舞技能的命中次数增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>段数增加值</returns>
    public static int 获取剑圣十四斩段数加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;
        // Shares the dance node with 获取剑圣十四斩伤害加成.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_38_swd_dance") / 3; // 每3级+1段数
    }

    /// <summary>
    /// 获取剑圣十四斩伤害加成比例。
    /// 效果：剑舞的单段伤害增加。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>伤害加成比例</returns>
    public static float 获取剑圣十四斩伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_38_swd_dance") * 0.04f; // 每级4%剑十四斩伤害
    }

    /// <summary>
    /// 获取斩铁天赋（重剑劈砍）穿透加成。
    /// </summary>
    /// <param name="释放者">参数</param>
    /// <returns>计算结果</returns>
    public static float 获取斩铁穿甲加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 获取技能穿透加成 rounds this float, so 6 points (0.48) give 0 pierce and 7 points (0.56) give 1.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_43_swd_array") * 0.08f; // 每级8%
    }

    /// <summary>
    /// 获取快剑（剑舞前摇减少）技能的前摇减少比例。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>前摇减少比例（值越小，减少越多）</returns>
    public static float 获取快剑前摇减少(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_40_swd_fast") * 0.05f; // 释放迅捷：每级 5% 攻速
    }

    /// <summary>
    /// 获取寒冰剑（冰惑剑舞的刨冰技能）伤害加成比例。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>伤害加成比例</returns>
    public static float 获取刨冰加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 刨冰天赋加成：每级4%刨冰伤害
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_35_frs_ice_blade") * 0.04f;
    }

    /// <summary>
    /// 魔法剑阵主动伤害已整体失效，不再生成加成。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>魔法剑阵伤害加成比例</returns>
    public static float 获取魔法剑阵加成(character 释放者)
    {
        // Returns 0 for every caster, which includes the 魔法剑阵 case in 获取技能伤害加成.
        return 0f;
    }

    /// <summary>
    /// 获取炽热护甲（炽热魔剑技能）吸收加成比例。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>炽热护甲吸收加成比例（0~1）</returns>
    public static float 获取炽热护甲吸收加成(character 释放者)
    {
        return 0f; // 黑红审计：炽热护甲实际伤害转化已下线，守护者文档不再提供吸收加成。
    }

    /// <summary>
    /// 获取炽热护甲吸收伤害反弹比例。
    /// 效果：炽热护甲吸收伤害后反弹给攻击者。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>反弹比例（0~1）</returns>
    public static float 获取炽热护甲反弹(character 释放者)
    {
        return 0f; // 黑红审计：炽热反弹已下线，守护者不再生成反击型护盾语义。
    }

    /// <summary>
    /// 获取剑刃风暴（风暴和剑圣技能）的护体减伤比例。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>减伤比例（0~1）</returns>
    public static float 获取剑刃风暴护体减伤(character 释放者)
    {
        // A value of 10.0 gives 0.1.
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 旋风守卫天赋：从 cyclone_guard 点数获取伤害减免（curve表 +1%/层）
        return 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(释放者, "cyclone_guard") * 0.01f;
    }

    /// <summary>
    /// 获取佣兵-战神怒火叠层天赋 Lv3 的生命回复阈值下限。
    /// Lv3：生命值低于20%时获得额外HP回复。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>0（阈值判定逻辑在调用方）</returns>
    public static float 获取战神怒火回复(character 释放者)
    {
        return 0f; // 半血收益已删除，怒火叠层不再改变受击回复。
    }

    /// <summary>
    /// 治疗术治疗量加成已删除，始终返回0。
    /// </summary>
    /// <param name="释放者">拥有此天赋的角色</param>
    /// <returns>治疗量加成</returns>
    public static int 获取治疗术治疗量(character 释放者)
    {
        return 0;
    }

    /// <summary>
    /// 按技能名获取穿透加成。
    /// </summary>
    /// <param name="角色">角色</param>
    /// <param name="技能名">技能名</param>
    /// <returns>穿透加成</returns>
    public static int 获取技能穿透加成(character 角色, string 技能名)
    {
        // A null character or empty name returns 0; unknown names reach default and also return 0.
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0;
        switch (技能名)
        {
            case "穿透箭": return 获取穿透箭穿透加成(角色);
            case "头骨": return 获取头骨穿透加成(角色);
            case "气劲掌": return 获取气劲掌穿透加成(角色);
            // Ratio getters are rounded with Mathf.RoundToInt, so small ratios become 0; the int
            // getters above pass through unchanged.
            case "导体": return Mathf.RoundToInt(获取导体穿透加成(角色));
            case "猎魂标记": return 获取猎魂标记穿透(角色);
            case "斩铁": return Mathf.RoundToInt(获取斩铁穿甲加成(角色));
            case "青莲剑步": return Mathf.RoundToInt(获取青莲剑步穿透加成(角色));
            case "爆破箭": return Mathf.RoundToInt(获取爆破箭穿透加成(角色));
            case "魂火吐息": return Mathf.RoundToInt(获取魂火吐息穿透加成(角色));
            case "雷霆铠甲": return Mathf.RoundToInt(获取雷霆铠甲穿透加成(角色));
            case "白骨护甲": return Mathf.RoundToInt(获取白骨护甲穿透加成(角色));
            default: return 0;
        }
    }

    /// <summary>
    /// 按技能名获取技能伤害加成。
    /// </summary>
    /// <param name="角色">角色</param>
    /// <param name="技能名">技能名</param>
    /// <returns>伤害加成比例</returns>
    /// <summary>
    /// 伤害结算前置倍率里子弹与雷电领域共用的部分：技能与精确施法、各常驻与依目标而定的增伤天赋，
    /// 农夫套、战争号角、狙击姿态、暗影突袭、副手词条、魔法增幅与文档条件增伤。
    /// </summary>
    public static float 获取通用前置伤害加成(character 释放者, SkillBase 技能, character 目标, bool 是魔法伤害)
    {
        // Everything below is additive: 0.2 from a skill, 0.25 from the farmer set and 0.1 from a
        // cursed target sum to 0.55. 释放者 is read without a null check, so callers must supply one.
        float 额外增幅 = 0f;
        // Skill-name and precise-cast bonuses apply only to player-type casters with a skill.
        if (技能 != null && 释放者.类型 == character.角色类型.玩家)
        {
            额外增幅 += 获取技能伤害加成(释放者, 技能.技能名);
            额外增幅 += 获取精确施法伤害加成(释放者);
        }
        // These eight apply whatever the target, including a null one.
        额外增幅 += 获取血怒伤害加成(释放者);
        额外增幅 += 获取圣光守护加成(释放者);
        额外增幅 += 获取剑意加成(释放者);
        额外增幅 += 获取双持专精加成(释放者);
        额外增幅 += 获取酸液伤害加成(释放者);
        额外增幅 += 获取催化增伤(释放者);
        额外增幅 += 获取兽王嘶吼伤害加成(释放者);
        额外增幅 += 获取天启伤害加成(释放者);

        // Target-dependent bonuses are skipped entirely when there is no target.
        if (目标 != null)
        {
            额外增幅 += 获取碎颅加成(释放者, 目标);
            额外增幅 += 获取死亡连射低血加成(释放者, 目标);
            额外增幅 += 获取鹰眼远距伤害加成(释放者, 目标);
            额外增幅 += 获取处决加成(释放者, 目标);
            额外增幅 += 获取燃爆增伤(释放者, 目标);
            额外增幅 += 获取神罚增伤(释放者, 目标);
            额外增幅 += 获取审判增伤(释放者, 目标);
            额外增幅 += 获取处决印增伤(释放者, 目标);
        }

        // +0.25 only for players, while Time.time is at or before the stored end time.
        if (释放者.类型 == character.角色类型.玩家 && Time.time <= 释放者.农夫套增伤结束时间)
        {
            额外增幅 += 0.25f;
        }

        // Applies to any caster type, but only with a positive stored rate, which is added as is.
        if (Time.time <= 释放者.战争号角增伤结束时间 && 释放者.战争号角增伤倍率 > 0f)
        {
            额外增幅 += 释放者.战争号角增伤倍率;
        }

        // Only ranged or full-screen skills receive the sniper stance bonus.
        if (技能 != null &&
            (技能.攻击距离 == SkillBase.距离.远程 ||
             技能.攻击距离 == SkillBase.距离.全屏))
        {
            额外增幅 += 获取狙击姿态伤害加成(释放者);
        }

        // 0.1 per point of the shadow-step node when the target carries a curse; the same node
        // drives the 影链 slow.
        if (目标 != null && 天赋管理器.Instance != null && 目标存在诅咒(目标))
        {
            int 暗影突袭点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_sh_shadow_step");
            if (暗影突袭点数 > 0)
            {
                额外增幅 += 暗影突袭点数 * 0.1f;
            }
        }

        // The offhand checks need both the manager and a target; 检查奥术魔典 receives the skill, which
        // may be null.
        if (副手词条管理器.Instance != null && 目标 != null)
        {
            额外增幅 += 副手词条管理器.Instance.检查金刚拳套(释放者, 目标);
            额外增幅 += 副手词条管理器.Instance.检查冰霜法球_增伤(释放者, 目标);
            额外增幅 += 副手词条管理器.Instance.检查神谕水晶(释放者, 目标);
            额外增幅 += 副手词条管理器.Instance.检查奥术魔典(释放者, 技能);
        }

        // Magic amplification applies only when the caller flags the hit as magic.
        if (是魔法伤害)
        {
            额外增幅 += 获取魔法增幅加成(释放者);
        }

        if (目标 != null)
        {
            // A null skill passes a null name to the document lookup.
            额外增幅 += 获取文档条件伤害加成(释放者, 技能 != null ? 技能.技能名 : null, 目标);
        }
        return 额外增幅;
    }

    public static float 获取技能伤害加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0f;

        float 文档加成;
        // When a document value is found, it is returned alone and the named switch below is
        // skipped.
        if (尝试获取文档技能伤害加成(角色, 技能名, out 文档加成))
        {
            return 文档加成; // 黑红数值审计：典型攻击命中加成优先走唯一伤害入口。
        }

        float 返回值 = 0f;
        // Names not listed fall through and give 0.
        switch (技能名)
        {
            case "头骨": 返回值 = 获取头骨伤害加成(角色); break;
            case "猎魂标记": 返回值 = 获取猎魂标记伤害加成(角色); break;
            case "剑圣十四斩": 返回值 = 获取剑圣十四斩伤害加成(角色); break;
            case "月光箭": 返回值 = 获取月光箭加成(角色); break;
            case "魔法剑阵": 返回值 = 获取魔法剑阵加成(角色); break;
            case "重剑劈砍": 返回值 = 获取重剑劈砍吸收加成(角色); break;
            case "刨冰": 返回值 = 获取刨冰加成(角色); break;
            case "角色面板_宠物掌握": 返回值 = 获取驯兽精通伤害加成(角色); break;
            case "诅咒": 返回值 = 获取诅咒强化加成(角色); break;
            case "恶霸": 返回值 = 获取恶霸加成(角色); break;
            case "召回": 返回值 = 获取召回加成(角色); break;
            case "兽群": 返回值 = 获取兽群加成(角色); break;
            case "亡灵奴仆": 返回值 = 获取亡灵奴仆伤害加成(角色); break;
            case "血肉蘑菇": 返回值 = 获取血肉蘑菇伤害加成(角色); break;
            case "毒蛇": 返回值 = 获取毒蛇伤害加成(角色); break;
            case "白狼": 返回值 = 获取白狼伤害加成(角色); break;
            case "熊猫战士": 返回值 = 获取熊猫战士伤害加成(角色); break;
            case "机械战士": 返回值 = 获取机械战士伤害加成(角色); break;
            case "骑士侍从": 返回值 = 获取骑士侍从伤害加成(角色); break;
            case "地狱火": 返回值 = 获取地狱火伤害加成(角色); break;
            case "凤凰": 返回值 = 获取凤凰伤害加成(角色); break;
            // Handled inline with its own manager check, at 0.04 per point of the holy-bullet
            // node.
            case "神圣杖击": 返回值 = 天赋管理器.Instance != null ? 天赋管理器.Instance.获取天赋点数(角色, "node_37_priest_holy_bullet") * 0.04f : 0f; break;
            case "影分身": 返回值 = 0f; break;
            case "绝对零度": 返回值 = 0f; break;
        }
        return 返回值;
    }


    public static float 获取死亡骑士物理攻击加成比例(character 释放者, SkillBase 技能)
    {
        // Only player-type 死亡骑士 casters with a named skill qualify; everything else returns 0.
        if (释放者 == null || 技能 == null || 释放者.类型 != character.角色类型.玩家 || 释放者.角色职业 != character.职业.死亡骑士 || string.IsNullOrEmpty(技能.技能名))
        {
            return 0f;
        }

        switch (技能.技能名)
        {
            case "死神掌握":
            case "死亡掌握":
            case "重剑劈砍":
            case "黑焰灼烧":
                // Level is clamped at 0, so level 0 still gives 0.05 and level 3 gives 0.2.
                return 0.05f + 0.05f * Mathf.Max(0, 技能.等级);
            case "终焉之怒":
            case "凋零领域":
                // Twice the scale: level 2 gives 0.3.
                return 0.1f + 0.1f * Mathf.Max(0, 技能.等级);
            default:
                return 0f;
        }
    }

    public static float 获取死亡骑士物理攻击附加伤害(character 释放者, SkillBase 技能)
    {
        // A zero ratio or a missing caster ends early with 0.
        float 比例 = 获取死亡骑士物理攻击加成比例(释放者, 技能);
        if (比例 <= 0f || 释放者 == null) return 0f;
        // The ratio times character.获取安全平均值 of max and min physical damage: a value of 200 with
        // ratio 0.2 gives 40.
        return (float)(character.获取安全平均值(释放者.true_最大物理伤害, 释放者.true_最小物理伤害) * 比例);
    }


    /// <summary>
    /// 获取技能暴击加成（精准射击、聚气）。
    /// </summary>
    /// <param name="角色">角色</param>
    /// <param name="技能名">技能名</param>
    /// <returns>暴击加成比例</returns>
    public static float 获取技能暴击加成(character 角色, string 技能名)
    {
        // Only two names map to a bonus; every other name, and null input, gives 0.
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0f;
        switch (技能名)
        {
            case "精准射击": return 获取精准暴击加成(角色);
            case "聚气": return 获取聚气暴击加成(角色);
            default: return 0f;
        }
    }

    /// <summary>
    /// 获取技能范围加成（火球术、寒流、冰墙等）。
    /// </summary>
    /// <param name="角色">角色</param>
    /// <param name="技能名">技能名</param>
    /// <returns>范围加成比例</returns>
    public static float 获取技能范围加成(character 角色, string 技能名)
    {
        // Each name maps to one helper; names not listed, and 角色面板_宠物掌握, give 0.
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0f;
        switch (技能名)
        {
            case "火球术": return 获取火球爆炸范围加成(角色);
            case "爆破箭": return 获取爆破箭范围加成(角色);
            case "角色面板_宠物掌握": return 0f;
            case "寒流": return 获取寒流范围加成(角色);
            case "终焉之怒": return 获取终焉之怒范围加成(角色);
            case "神罚之光": return 获取神罚之光范围加成(角色);
            case "裂地猛击": return 获取跳斩溅射范围加成(角色);
            case "御雷苦无": return 获取御雷苦无范围加成(角色);
            case "战吼": return 获取嘲讽半径加成(角色);
            case "手里剑": return 获取手里剑追踪半径(角色);
            case "电弧": return 获取电弧射程加成(角色);
            default: return 0f;
        }
    }

    /// <summary>
    /// 获取技能持续加成（冰墙、金钟罩、雷纹、感电）。
    /// </summary>
    /// <param name="角色">角色</param>
    /// <param name="技能名">技能名</param>
    /// <returns>持续加成比例</returns>
    public static float 获取技能持续加成(character 角色, string 技能名)
    {
        // Units follow each helper: 雷纹 includes its 2-second base, while most others scale per
        // point only.
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0f;
        switch (技能名)
        {
            // The ice wall adds 0.8 per point, read through 获取文档天赋点数.
            case "冰墙屏障": return 获取文档天赋点数(角色, "node_37_frs_ice_wall") * 0.8f;
            case "金钟罩": return 获取金钟罩时长加成(角色);
            case "雷纹": return 获取雷纹持续(角色);
            case "感电": return 获取感电持续加成(角色);
            case "超频": return 获取超频持续加成(角色);
            case "骷髅傀儡": return 获取骷髅傀儡持续加成(角色);
            case "信仰壁垒": return 获取信仰壁垒持续(角色);
            case "重剑劈砍": return 获取重剑劈砍时长加成(角色);
            case "备用弹匣": return 获取备用弹匣持续加成(角色);
            // Returns the raw document points of the blessing node, one per point.
            case "大天使": return 获取文档天赋点数(角色, "node_38_bsp_blessing");
            case "精灵王祝福": return 0f; // 黑红审计：下线自然怒火祝福加时，避免温暖祝福和精灵王形成双开自然怒火噪音。
            case "太极领域": return 0f;
            case "战神降临": return 0f;
            default: return 0f;
        }
    }
}
