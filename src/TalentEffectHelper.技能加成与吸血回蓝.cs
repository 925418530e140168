/*
 * Turns a character's talent points into concrete combat numbers: per-skill bonuses for projectile
 * pierce, speed, lifetime, knockback, windup and count; summed healing, mana, movement, life,
 * cooldown and shield bonuses; life steal and mana return on hit; timed slows and armor breaks;
 * and two ground effects that deal periodic area damage. Most getters share one shape: they return
 * zero when 天赋管理器.Instance or the character is missing, and otherwise read a float from
 * 天赋管理器.Instance.获取技能特殊浮点加成 or from the document-style percentage helpers. The appliers 应用子弹天赋加成
 * and 应用角色天赋属性 call these getters and change the bullet or character in place. The two area
 * effects keep a per-caster deadline in the _雷纹CD and _烈火步CD dictionaries and run as coroutines on
 * the caster.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 天赋效果辅助类
/// 负责将天赋点数应用到具体的游戏机制中
/// </summary>
public static partial class TalentEffectHelper
{
    /// <summary>
    /// 获取技能速度加成
    /// </summary>
    public static float 获取技能速度加成(character 角色, string 技能名)
    {
        // A null character or an empty skill name yields 0, which every caller treats as no bonus.
        if (角色 == null || string.IsNullOrEmpty(技能名))
            return 0f;

        // Only 气劲掌 has a speed bonus here; any other name falls through to 0 rather than throwing.
        switch (技能名)
        {
            case "气劲掌":
                return 获取气劲掌速度加成(角色);
            default:
                return 0f;
        }
    }

    /// <summary>
    /// 应用子弹创建时的通用天赋效果
    /// </summary>
    public static void 应用子弹天赋加成(子弹Base 子弹, character 释放人, string 技能名)
    {
        // Each stat below changes only when its bonus is strictly positive, so a zero or negative
        // bonus leaves the bullet as it was instead of shrinking it.
        if (子弹 == null || 释放人 == null || string.IsNullOrEmpty(技能名))
            return;

        // 穿透
        int 穿透加成 = 获取技能穿透加成(释放人, 技能名);
        // Pierce is additive: a bullet with 穿透 1 and a bonus of 2 ends with 3.
        if (穿透加成 > 0) 子弹.穿透 += 穿透加成;

        // 速度
        float 速度加成 = 获取技能速度加成(释放人, 技能名);
        // Speed, lifetime and knockback are multiplicative; for example, 子弹速度 10 with a 0.2 bonus
        // becomes 12.
        if (速度加成 > 0) 子弹.子弹速度 *= (1f + 速度加成);

        // 生命周期
        float 生命加成 = 获取技能持续加成(释放人, 技能名);
        if (生命加成 > 0) 子弹.生命周期 *= (1f + 生命加成);

        // 击退
        float 击退加成 = 获取技能击退加成(释放人, 技能名);
        if (击退加成 > 0) 子弹.击退 *= (1f + 击退加成);

        // 治疗惩罚
        float 治疗惩罚 = 获取治疗专精伤害减少(释放人);
        // The penalty scales the damage multiplier down, and the cast to long truncates: 伤害倍率 100
        // with a 0.25 penalty becomes 75, while 99 gives 74.25, stored as 74.
        if (治疗惩罚 > 0) 子弹.伤害倍率 = (long)(子弹.伤害倍率 * (1f - 治疗惩罚));
    }

    /// <summary>
    /// 获取技能击退加成
    /// </summary>
    public static float 获取技能击退加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名))
            return 0f;

        // Knockback bonuses are dispatched by exact skill name, and unlisted names return 0.
        switch (技能名)
        {
            case "白鹤亮翅":
                return 获取白鹤亮翅击退加成(角色);
            case "踢飞":
                return 获取踢飞击退加成(角色);
            case "气劲掌":
                return 获取气劲掌击退加成(角色);
            case "神罚之光":
                return 获取神罚之光击退加成(角色);
            default:
                return 0f;
        }
    }

    /// <summary>
    /// 获取技能前摇/准备减免
    /// </summary>
    public static float 获取技能前摇减免(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名))
            return 0f;

        // Windup reduction is also matched by exact name; each case delegates to its own helper.
        switch (技能名)
        {
            case "快速吟唱":
                return 获取快速吟唱前摇减免(角色);
            case "快剑":
                return 获取快剑前摇减少(角色);
            case "聚气":
                return 获取聚气蓄力减少(角色);
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Returns an integer count bonus per skill. Helpers that return floats are rounded with
    /// Mathf.RoundToInt, which rounds halves to the nearest even integer, so 2.5 becomes 2 and 3.5
    /// becomes 4.
    /// </summary>
    public static int 获取技能数量加成(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0;
        switch (技能名)
        {
            case "环绕剑": return 获取文档整数加成(角色, "node_37_swd_break", 5); 
            case "火焰雨": return Mathf.RoundToInt(获取火焰雨额外滴数(角色));
            case "骷髅傀儡": return Mathf.RoundToInt(获取骷髅傀儡数量加成(角色));
            case "剑圣十四斩": return 获取剑圣十四斩段数加成(角色);
            // Both spellings in each paired case share one result, so callers that use either name
            // get the same bonus.
            case "冰枪":
            case "冰枪雨": return 获取冰枪反弹加成(角色);
            case "奥术飞弹":
            case "奥数飞弹": return Mathf.RoundToInt(获取奥术飞弹跳弹次数(角色));
            // These two names are listed explicitly, but both always return 0.
            case "机械狗": return 0;
            case "闪电链": return 0;
            case "治疗祷言": return Mathf.RoundToInt(获取牧师祷言跳数加成(角色));
            default: return 0;
        }
    }

    public static float 获取治疗加成(character 角色)
    {
        if (角色 == null) return 0f;
        // The healing bonus is a plain sum of six independent talent sources, and no cap is
        // applied here.
        float sum = 获取牧师治疗量加成(角色) + 获取治疗专精治疗加成(角色) + 获取群体治愈治疗加成(角色) + 
               获取神罚之光恢复加成(角色) + 获取神圣护甲治疗加成(角色) + 获取月亮井治疗加成(角色);
        return sum;
    }

    public static float 获取蓝量加成(character 角色)
    {
        if (角色 == null) return 0f;
        // The mana bonus likewise adds two sources without clamping.
        float sum = 获取法力源泉加成(角色) + 获取群体治愈回蓝比(角色);
        return sum;
    }

    public static float 获取移速天赋加成(character 角色)
    {
        if (角色 == null) return 0f;
        // The result is used as a fraction in 应用角色天赋属性, where the speed is multiplied by one plus
        // this value.
        return 获取战旗移速加成(角色) + 获取文档百分比加成(角色, "node_38_dk_dead_step", 0.5f);
    }

    public static float 获取生命天赋加成(character 角色)
    {
        if (角色 == null) return 0f;
        return 获取炼体生命加成(角色);
    }

    public static float 获取冷却天赋加成(character 角色)
    {
        if (角色 == null) return 0f;
        return 获取牧师冷却减少(角色);
    }

    public static float 获取护盾天赋加成(character 角色)
    {
        if (角色 == null) return 0f;
        return 获取神圣屏障护盾加成(角色);
    }

    public static float 获取复活减时加成(character 角色)
    {
        if (角色 == null) return 0f;
        return 获取净化之光复活减时(角色);
    }

    public static float 获取天灾投射加成(character 角色)
    {
        if (角色 == null) return 0f;
        return 获取天灾军团投射加成(角色) + 获取天灾军团元素加成(角色);
    }

    public static int 获取亡魂上限加成(character 角色)
    {
        if (角色 == null) return 0;
        // The float from the helper is rounded to a whole count.
        return Mathf.RoundToInt(获取亡魂增幅上限(角色));
    }

    public static float 获取猎捕本能天赋加成(character 角色)
    {
        if (角色 == null) return 0f;
        return 获取猎捕本能减速(角色);
    }

    /// <summary>
    /// Writes talent stats into the character's true_ fields in place. Each call multiplies and
    /// adds again, so running it twice on the same values compounds the bonuses.
    /// </summary>
    public static void 应用角色天赋属性(character 角色)
    {
        if (角色 == null || 天赋管理器.Instance == null)
            return;

        float 移速加成 = 获取移速天赋加成(角色);
        if (移速加成 > 0f)
        {
            // For example, a speed of 5 with a 0.1 bonus becomes 5.5.
            角色.true_移动速度 *= (1f + 移速加成);
        }

        float 生命加成 = 获取生命天赋加成(角色);
        if (生命加成 > 0f)
        {
            // The life bonus is a flat amount, not a percentage: 12.6 rounds to 13 and is added to
            // both maximum and current HP, so the gap between them stays the same.
            int 额外生命 = Mathf.RoundToInt(生命加成);
            角色.true_maxHP += 额外生命;
            角色.true_hp += 额外生命;
        }

        // 防御加成
        float 守护加成 = 获取文档百分比加成(角色, "node_40_bsp_bulwark", 1f);
        if (守护加成 > 0f) {
            // Defense grows by a rounded share of itself, and the comparison saturates at
            // long.MaxValue instead of overflowing; 200 defense with a 0.1 bonus becomes 220.
            long add = character.安全四舍五入到Long((double)角色.true_防御 * (double)守护加成);
            角色.true_防御 = (add > 0 && 角色.true_防御 > long.MaxValue - add) ? long.MaxValue : (角色.true_防御 + add);
        }

        // 召唤物
        应用召唤物天赋(null, 角色);

        // This share is taken from the defense already raised by the step above, so the two
        // compound: with 0.1 each, 200 becomes 220 and then 242.
        float 修行者钟声加成 = 获取文档百分比加成(角色, "node_37_monk_bell", 1f);
        if (修行者钟声加成 > 0f) {
            long add = character.安全四舍五入到Long((double)角色.true_防御 * (double)修行者钟声加成);
            角色.true_防御 = (add > 0 && 角色.true_防御 > long.MaxValue - add) ? long.MaxValue : (角色.true_防御 + add);
        }

        float 护盾加成 = 获取护盾天赋加成(角色);
        if (护盾加成 > 0f)
        {
            // The shield gains a share of true_maxHP, which already includes the life bonus added
            // above. A max HP of 1000 with a 0.2 bonus adds 200 before Clamp护盾 bounds the total,
            // and Math.Max stops a negative product from lowering the shield.
            角色.true_护盾 = character.Clamp护盾(
                角色.true_护盾 + Math.Max(0L, (long)Math.Round(角色.true_maxHP * 护盾加成))
            );
        }
        
        // The shield visual is refreshed last and unconditionally, after every stat above has been
        // written.
        更新强韧护盾视觉(角色);
    }

    /// <summary>
    /// Starts the 雷纹 field only when the caster has points in node_43_ltg_pattern and its
    /// per-caster cooldown has run out.
    /// </summary>
    public static void 尝试触发雷纹(character 释放者, SkillBase 触发技能 = null)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_ltg_pattern");
        if (点数 <= 0) return;

        float cd;
        // The dictionary stores an absolute Time.time deadline, and a missing entry means the
        // effect is ready.
        if (_雷纹CD.TryGetValue(释放者, out cd) && cd > Time.time) return;

        // Duration grows with points, and the cooldown runs one second past it. With 2 points the
        // field lasts 2.6 s and the lockout 3.6 s, so a new field cannot start while the previous
        // one is active.
        float 持续 = 2f + 0.3f * 点数;
        _雷纹CD[释放者] = Time.time + 持续 + 1f; // 冷却

        // The field is anchored at the position the caster had when it was triggered, and the
        // coroutine runs on the caster's own MonoBehaviour.
        释放者.StartCoroutine(雷纹持续伤害(释放者, 释放者.transform.position, 持续, 点数, 触发技能));
    }

    private static IEnumerator 雷纹持续伤害(character 释放者, Vector3 位置, float 持续, int 点数, SkillBase 触发技能 = null)
    {
        float 结束时间 = Time.time + 持续;
        float 半径 = 3f;
        // The field ticks every half second until its time ends or the caster is gone, disabled,
        // inactive or dead. The first tick happens at once, so a 2.6 s field hits about six times.
        while (Time.time < 结束时间 && 释放者 != null && 释放者.isActiveAndEnabled && 释放者.gameObject.activeInHierarchy && 释放者.状态 != 角色状态.死亡)
        {
            // The static buffer is filled and read in the same frame, with no yield in between,
            // which is why one buffer can serve every active field. Overlaps beyond the buffer's
            // length are not returned.
            int count = Physics2D.OverlapCircleNonAlloc(位置, 半径, _雷纹碰撞缓存);
            for (int i = 0; i < count; i++)
            {
                Collider2D col = _雷纹碰撞缓存[i];
                if (col == null) continue;
                character 目标 = col.GetComponent<character>();
                // Only living monsters are damaged, and colliders without a character component
                // are skipped.
                if (目标 != null && 目标.角色队伍 == character.队伍.怪物 && 目标.状态 != 角色状态.死亡)
                {
                    // Raw damage is 0.3 of the caster's max magic damage per point: 1000 with 2
                    // points gives 600 before defense, and the result is raised to at least 1.
                    int 伤害 = 安全四舍五入到正整型(释放者.true_最大魔法伤害 * (double)0.3f * 点数, 1);
                    if (伤害 < 1) 伤害 = 1;
                    
                    // If defense reduces the damage to 0, the hit is skipped entirely, including
                    // the number popup.
                    伤害 = character.计算防御后伤害(目标, 伤害, 释放者, 150f, -1f, true, false);
                    if (伤害 > 0)
                    {
                        // When there is no triggering skill, the hit is credited to the caster's
                        // 普攻.
                        结算天赋直接伤害(释放者, 目标, 伤害, "雷纹", 触发技能 ?? 释放者.普攻);
                        if (GamePlay.Instance != null)
                        {
                            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, 伤害.ToString());
                        }
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Follows the same pattern as 雷纹, but with fixed numbers whatever the point count: a 3 s field
    /// of radius 2.5 and a 4 s cooldown.
    /// </summary>
    public static void 尝试触发烈火步(character 释放者, SkillBase 触发技能 = null)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_warlock_burst");
        if (点数 <= 0) return;

        float cd;
        if (_烈火步CD.TryGetValue(释放者, out cd) && cd > Time.time) return;

        _烈火步CD[释放者] = Time.time + 4f;
        释放者.StartCoroutine(烈火步持续伤害(释放者, 释放者.transform.position, 3f, 点数, 触发技能));
    }

    private static IEnumerator 烈火步持续伤害(character 释放者, Vector3 位置, float 持续, int 点数, SkillBase 触发技能 = null)
    {
        float 结束时间 = Time.time + 持续;
        float 半径 = 2.5f;
        while (Time.time < 结束时间 && 释放者 != null && 释放者.isActiveAndEnabled && 释放者.gameObject.activeInHierarchy && 释放者.状态 != 角色状态.死亡)
        {
            int count = Physics2D.OverlapCircleNonAlloc(位置, 半径, _烈火步碰撞缓存);
            for (int i = 0; i < count; i++)
            {
                Collider2D col = _烈火步碰撞缓存[i];
                if (col == null) continue;
                character 目标 = col.GetComponent<character>();
                if (目标 != null && 目标.角色队伍 == character.队伍.怪物 && 目标.状态 != 角色状态.死亡)
                {
                    // Damage is 0.5 of max magic damage per point, so 800 with 1 point gives 400
                    // before defense.
                    int 伤害 = 安全四舍五入到正整型(释放者.true_最大魔法伤害 * 0.5 * 点数, 1);
                    if (伤害 < 1) 伤害 = 1;
                    
                    伤害 = character.计算防御后伤害(目标, 伤害, 释放者, 150f, -1f, true, false);
                    if (伤害 > 0)
                    {
                        结算天赋直接伤害(释放者, 目标, 伤害, "烈火步", 触发技能 ?? 释放者.普攻);
                        if (GamePlay.Instance != null)
                        {
                            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.红色, 伤害.ToString());
                        }
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// 获取稳定配方受伤减免
    /// </summary>
    public static float 获取稳定配方受伤减免(character 受伤者)
    {
        if (天赋管理器.Instance == null || 受伤者 == null) return 0f;
        
        float sum = 0f;
        int points = 天赋管理器.Instance.获取天赋点数(受伤者, "node_42_alch_stable_formula");
        // Each point gives 5%, so 4 points give 0.2. Clamp01 caps the reduction at 1 from 20
        // points on and turns a negative total into 0.
        sum += 0.05f * points;
        return Mathf.Clamp01(sum);
    }

    /// <summary>
    /// 获取涬毒伤害加成
    /// </summary>
    public static float 获取涬毒伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // This getter and those that follow return the raw value stored for one SkillNodeIds
        // entry, with no clamping.
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.涂抹);
    }

    /// <summary>
    /// 获取亡灵奴仆伤害加成
    /// </summary>
    public static float 获取亡灵奴仆伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.亡灵奴仆);
    }

    /// <summary>
    /// 获取血肉蘑菇伤害加成
    /// </summary>
    public static float 获取血肉蘑菇伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.血肉蘑菇);
    }

    /// <summary>
    /// 获取毒蛇伤害加成
    /// </summary>
    public static float 获取毒蛇伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.毒蛇);
    }

    /// <summary>
    /// 获取白狼伤害加成
    /// </summary>
    public static float 获取白狼伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.白狼);
    }

    /// <summary>
    /// 获取熊猫战士伤害加成
    /// </summary>
    public static float 获取熊猫战士伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.熊猫战士);
    }

    /// <summary>
    /// 获取机械战士伤害加成
    /// </summary>
    public static float 获取机械战士伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.机械战士);
    }

    /// <summary>
    /// 获取机械生命加成
    /// </summary>
    public static float 获取机械单位生命加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Unlike its neighbours, this getter reads a document-driven percentage rather than a
        // SkillNodeIds value.
        return 获取文档百分比加成(释放者, "node_40_inv_chip", 0.5f);
    }

    /// <summary>
    /// 获取骑士侍从伤害加成
    /// </summary>
    public static float 获取骑士侍从伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.侍从召唤);
    }

    /// <summary>
    /// 获取地狱火伤害加成
    /// </summary>
    public static float 获取地狱火伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.地狱火);
    }

    /// <summary>
    /// 获取凤凰伤害加成
    /// </summary>
    public static float 获取凤凰伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.凤凰);
    }

    /// <summary>
    /// 获取大天使持续加成
    /// </summary>
    public static float 获取大天使持续加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.大天使之杖_加成_持续时间);
    }

    /// <summary>
    /// 获取精灵王祝福持续加成
    /// </summary>
    public static float 获取精灵王祝福持续加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.精灵王祝福_加成_持续时间);
    }

    /// <summary>
    /// 获取太极领域持续加成
    /// </summary>
    public static float 获取太极领域持续加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.太极领域_加成_持续时间);
    }

    /// <summary>
    /// 获取血刃吸血比例
    /// </summary>
    public static float 获取血刃吸血比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.血刃);
    }

    /// <summary>
    /// 获取死神掌握吸血比例
    /// </summary>
    public static float 获取死神掌握吸血比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.死神掌握_强化);
    }

    /// <summary>
    /// 获取血月降临吸血比例
    /// </summary>
    public static float 获取血月降临吸血比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.血月降临_强化);
    }

    /// <summary>
    /// 获取死神镰刀吸血比例
    /// </summary>
    public static float 获取死神镰刀吸血比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.死神镰刀);
    }

    /// <summary>
    /// 获取灵魂抽取吸血比例
    /// </summary>
    public static float 获取灵魂抽取吸血比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.灵魂抽取);
    }

    /// <summary>
    /// 应用技能吸血
    /// </summary>
    public static void 应用技能吸血(character 释放者, int 造成伤害, string 技能名)
    {
        // Zero or negative damage never heals.
        if (天赋管理器.Instance == null || 释放者 == null || 造成伤害 <= 0)
            return;

        // 查找技能的吸血比例
        float 吸血比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, 技能名);
        if (吸血比例 <= 0f)
            return;

        // 计算吸血值
        long 吸血值 = Math.Max(1L, character.安全四舍五入到Long(造成伤害 * 吸血比例));

        // 应用治疗
        long 原血量 = 释放者.true_hp;
        // Healing stops at true_maxHP, but the popup and 尝试应用生命链接 still receive the full computed
        // 吸血值 even when less was actually restored.
        释放者.true_hp = Math.Min(释放者.true_maxHP, 释放者.true_hp + 吸血值);

        // 显示飞字提示
        if (GamePlay.Instance != null && 吸血值 > 0)
        {
            GamePlay.Instance.发射飞字(
                释放者.transform.position,
                伤害数字.伤害类型.治疗,
                吸血值.ToString()
            );
        }
        尝试应用生命链接(释放者, 释放者, 原血量, 吸血值);
    }

    /// <summary>
    /// 检查技能是否有吸血天赋
    /// </summary>
    public static bool 有技能吸血天赋(character 释放者, string 技能名)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
            return false;
            
        // Uses the same lookup as 应用技能吸血, so it is true exactly when that method would heal for
        // positive damage.
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, 技能名) > 0f;
    }

    /// <summary>
    /// 应用技能回蓝
    /// </summary>
    public static void 应用技能回蓝(character 释放者, int 造成伤害, string 技能名)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 造成伤害 <= 0)
            return;

        // 查找技能的回蓝比例
        float 回蓝比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, 技能名);
        if (回蓝比例 <= 0f)
            return;

        // 计算回蓝值
        int 回蓝值 = Mathf.Max(1, Mathf.RoundToInt(造成伤害 * 回蓝比例));

        // 应用回蓝
        释放者.true_mp = Math.Min(释放者.true_maxMP, 释放者.true_mp + 回蓝值);

        // 显示飞字提示
        if (GamePlay.Instance != null && 回蓝值 > 0)
        {
            GamePlay.Instance.发射飞字(
                释放者.transform.position,
                伤害数字.伤害类型.回蓝,
                回蓝值.ToString()
            );
        }
    }

    /// <summary>
    /// 获取魔法吞噬回蓝比例
    /// </summary>
    public static float 获取魔法吞噬回蓝比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.魔法吞噬);
    }

    /// <summary>
    /// 获取魔法护盾回蓝比例
    /// </summary>
    public static float 获取魔法护盾回蓝比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.魔法护盾);
    }

    /// <summary>
    /// 获取冰刃回蓝比例
    /// </summary>
    public static float 获取冰刃回蓝比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.冰刃);
    }

    /// <summary>
    /// 获取闪电链回蓝比例
    /// </summary>
    public static float 获取闪电链回蓝比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.闪电链前置_加成_回蓝百分比);
    }

    /// <summary>
    /// 获取野猪回蓝比例
    /// </summary>
    public static float 获取野猪回蓝比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.野猪);
    }

    /// <summary>
    /// 应用霜冻新星减速
    /// </summary>
    public static void 应用霜冻新星减速(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null)
            return;

        float 减速比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.霜冻新星_减速);
        if (减速比例 <= 0f)
            return;

        // The slow ratio is clamped to 0..1 and lasts 3 s. The 疯魔棍 variant below lasts 2 s.
        应用临时减速效果(目标, Mathf.Clamp01(减速比例), 3f);
    }

    public static void 应用疯魔棍减速(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null)
            return;

        float 减速比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.疯魔棍_伤害_减速);
        if (减速比例 <= 0f)
            return;

        应用临时减速效果(目标, Mathf.Clamp01(减速比例), 2f);
    }

    public static void 应用黑焰灼烧减速(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null)
            return;

        float 减速比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.黑焰灼烧_减速);
        if (减速比例 <= 0f)
            return;

        应用临时减速效果(目标, Mathf.Clamp01(减速比例), 3f);
    }

    public static void 应用冰墙屏障减速(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null)
            return;

        // 冰墙默认25%减速，再加上天赋加成
        float 减速比例 = 0.25f + 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.冰墙_减速);
        应用临时减速效果(目标, Mathf.Clamp01(减速比例), 6f);
    }

    public static void 应用炼金减速(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null)
            return;

        float 减速比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.炼金减速);
        if (减速比例 <= 0f)
            return;

        应用临时减速效果(目标, Mathf.Clamp01(减速比例), 3f);
    }

    public static void 应用碎骨重击削甲(character 释放者, character 目标)
    {
        // 已经移除
    }

    public static void 尝试触发碎骨重击恢复(character 释放者, SkillBase 技能)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 技能 == null)
            return;

        // Fires only for a skill whose 技能名 is exactly 碎骨重击.
        if (技能.技能名 != "碎骨重击")
            return;

        float 冷却恢复加成 = 获取文档百分比加成(释放者, "node_37_brk_shout_haste", 0.30f);
        if (冷却恢复加成 <= 0f)
            return;

        // The bonus lasts 6 s, run as a coroutine on the caster itself.
        释放者.StartCoroutine(临时冷却恢复加成(释放者, 冷却恢复加成, 6f));
    }

    private static IEnumerator 临时冷却恢复加成(character 角色, float 加成, float 持续)
    {
        if (角色 == null || 加成 <= 0f || 持续 <= 0f)
            yield break;

        // Each call adds its own amount and later removes exactly that amount, so overlapping
        // triggers stack and unwind independently.
        角色.true_冷却缩减 += 加成;

        yield return new WaitForSeconds(持续);

        if (角色 != null)
        {
            角色.true_冷却缩减 -= 加成;
            // The floor at 0 stops the removal from leaving a negative cooldown reduction if the
            // value was lowered elsewhere in the meantime.
            if (角色.true_冷却缩减 < 0f)
                角色.true_冷却缩减 = 0f;
        }
    }

    public static void 应用冲击波削甲(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null)
            return;

        float 削甲比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.冲击波削甲);
        if (削甲比例 <= 0f)
            return;

        // The armor-break ratio is clamped to 0..1 and lasts 4 s. The 肾上腺素 variant below lasts 3
        // s.
        应用临时削甲效果(目标, Mathf.Clamp01(削甲比例), 4f);
    }

    public static void 应用肾上腺素削甲(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null)
            return;

        float 削甲比例 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.肾上腺素削甲);
        if (削甲比例 <= 0f)
            return;

        应用临时削甲效果(目标, Mathf.Clamp01(削甲比例), 3f);
    }

    public static float 获取崩拳削甲比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
            return 0f;
        // These return the raw ratio for the caller to apply, with no clamping, unlike the
        // appliers above.
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.崩拳削甲);
    }

    public static float 获取硫酸瓶削甲比例(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
            return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.硫酸瓶削甲);
    }

    public static float 获取踢飞击退加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
            return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.踢飞_加成_击退);
    }

    public static float 获取气劲掌击退加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
            return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.气劲掌_加成_击退);
    }

    public static float 获取绝对零度伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
            return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.绝对零度_加成_伤害);
    }

    public static float 获取神罚之光击退加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null)
            return 0f;
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, SkillNodeIds.神罚之光_加成_击退);
    }
}
