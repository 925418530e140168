/*
 * Resolves one bullet hit on a character, from the early guards through to penetration. 造成伤害 is
 * the only entry point and calls the helpers below in a fixed order. The damage stays a float
 * through the flat additions and multipliers, and becomes a long once armour and shields are
 * settled. The attacker's and victim's equipped 词条 lists are fetched once per hit and passed to
 * the dodge, crit, lifesteal, redirect and kill handlers. While _木桩统计模拟中 is set, the hit is only
 * recorded and no health or on-hit effect is touched. Most exits after the guards end in 结算命中后穿透,
 * which consumes penetration and decides how the bullet leaves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class 子弹Base : MonoBehaviour
{
    /// <summary>
    /// Minimum seconds between two 绩效奖金 payouts, compared against the 绩效奖金上次触发时间 field in 处理闪避词条.
    /// </summary>
    private const float 绩效奖金触发间隔 = 1f;
    /// <summary>
    /// Stun length passed to 尝试施加球状闪电眩晕 when a 词条 ball-lightning bullet hits a target that
    /// survives.
    /// </summary>
    private const float 词条球状闪电眩晕秒数 = 1f;
    /// <summary>
    /// Base radius for the 爆瓶 spread and the kill splash 词条; it is always multiplied by 获取缓存场景缩放()
    /// before the overlap query.
    /// </summary>
    private const float 词条范围伤害半径 = 2f;

    /// <summary>
    /// 子弹命中结算（唯一的主伤害入口）。
    /// 顺序：守卫 → 闪避 → 伤害类型 → 基础伤害与固定附加 → 前置倍率 → 暴击 → 最终倍率 → 法则神殿倍率 → 传奇BOSS倍率
    /// → 护甲/护盾/受击结算 → 扣血 → 飘字与统计 → 命中效果 → 击退/额外伤害/弹射 → 穿透与销毁。
    /// </summary>
    public virtual void 造成伤害(character 伤害目标)
    {
        // ===== 守卫 =====
        if (伤害目标 == null || 穿透 <= 0)
        {
            // A null target, or a bullet with no penetration left, ends the hit with no effect at
            // all.
            return;
        }
        if (伤害目标.状态 == 角色状态.死亡 || 伤害目标.true_hp <= 0)
        {
            return;
        }
        if (释放人 == null)
        {
            // With no caster set, the hit-test caster is used as a fallback. If that is also null
            // the hit is dropped, because nearly every later step reads 释放人.
            释放人 = 获取命中判定施法者();
        }
        if (释放人 == null)
        {
            return;
        }

        // 传奇BOSS对本子弹完全免伤：整次命中作废，不消耗穿透，也不触发任何命中效果。
        if (传奇BOSS当前完全免伤(伤害目标, this, 释放人))
        {
            return;
        }

        // 传奇BOSS受击间隔内：子弹照常被挡下，但不结算伤害与命中效果。
        if (!_木桩统计模拟中 && 传奇BOSS处于受击免疫窗口(伤害目标))
        {
            // The 木桩 simulation ignores this window, so simulated hits always produce a damage
            // figure.
            结算命中后穿透(伤害目标);
            return;
        }

        // Both lists come from whatever 获取装备词条来源角色 returns, which need not be the hitting or hit
        // character itself. A list is null when no source exists, and every consumer below checks
        // for null.
        character 攻击词条来源 = 释放人.获取装备词条来源角色();
        List<词条base> 攻击者词条 = 攻击词条来源 != null ? 攻击词条来源.获取所有装备词条() : null;
        character 受击词条来源 = 伤害目标.获取装备词条来源角色();
        List<词条base> 受击者词条 = 受击词条来源 != null ? 受击词条来源.获取所有装备词条() : null;

        // ===== 闪避 =====
        if (!_木桩统计模拟中 && 判定闪避(伤害目标))
        {
            // A dodged hit shows Miss, runs the victim's dodge 词条 and consumes penetration. It
            // applies no damage and no pre-hit buffs.
            尝试发射Miss飞字(伤害目标);
            处理闪避词条(受击词条来源, 受击者词条);
            结算命中后穿透(伤害目标);
            return;
        }

        // ===== 伤害类型 =====
        伤害类型 当前伤害类型 = 决定伤害类型(释放人, 伤害目标, 父技能, 伤害目标.类型 == character.角色类型.玩家 ? 受击者词条 : null);
        // 决定伤害类型只看技能类型与受击者词条；神眷者寄生投射物另按魔法结算。
        if (当前伤害类型 == 伤害类型.物理 && 父技能 != null && 父技能.类型 != SkillBase.技能类型.魔法 && 视为魔法技能结算())
        {
            // Only a physical result from a non-magic skill can be flipped to magic here. The flip
            // then drives the magic crit bonuses and the 外域管理 multiplier.
            当前伤害类型 = 伤害类型.魔法;
        }
        // The damage type is fixed from here on. Victim 词条 only influence it when the target is a
        // player, because the list is passed as null otherwise.
        bool 是魔法伤害 = 当前伤害类型 == 伤害类型.魔法;

        // 命中前联动：Buff 与处决印先于伤害施加，即使本次最终没有造成伤害也会生效。
        if (!_木桩统计模拟中)
        {
            // This runs after the dodge check, so a dodged hit applies no Buff and no 处决印.
            触发命中前联动(伤害目标);
        }

        // ===== 基础伤害 =====
        float 基础伤害 = 计算基础伤害(当前伤害类型, 释放人, 伤害倍率);
        // 物理附加伤害倍率 is a percentage. For example, 50 with a rolled physical attack of 200 adds 0.5
        // × 200 = 100 to the base.
        if (物理附加伤害倍率 > 0)
        {
            // 物理附加单独掷一次物理攻击，与主掷骰互不相关。
            double 附加物理 = character.安全随机整数包含上限(释放人.true_最小物理伤害, 释放人.true_最大物理伤害);
            基础伤害 += (float)((double)物理附加伤害倍率 / 100 * 附加物理);
        }
        // 属性增伤按掌握平加，在任何倍率之前。
        基础伤害 += 计算属性增伤附加();
        // The balance coefficient scales the main roll, the physical addition and the mastery
        // bonus together. It does not scale the fixed additions that follow.
        基础伤害 *= 获取技能平衡伤害系数();
        // The value is clamped to a finite number before more terms are added, so an infinite or
        // NaN base cannot spread into the total.
        基础伤害 = 限制伤害到有限值(基础伤害);

        // ===== 固定附加：忍法雷袭、附魔箭、词条附加伤害、天赋固定伤害 =====
        float 雷袭伤害 = 计算忍法雷袭伤害(伤害目标);
        // 雷袭伤害 is kept as a separate variable so the statistics can later work out its share of
        // the hit.
        float 子弹伤害 = 基础伤害 + 雷袭伤害;
        // 应用附魔箭 takes the running total by ref and may change it in place, so its position in this
        // sequence matters.
        TalentEffectHelper.应用附魔箭(释放人, 父技能, ref 子弹伤害);
        子弹伤害 += 计算词条附加伤害(攻击者词条, 伤害目标);
        子弹伤害 += TalentEffectHelper.计算内劲伤害(释放人);
        if (幻化效果辅助.是箭类子弹(父技能, gameObject))
        {
            子弹伤害 += TalentEffectHelper.获取月神祝福额外伤害(释放人);
        }
        if (父技能 != null)
        {
            子弹伤害 += TalentEffectHelper.获取文档额外固定伤害(释放人, 父技能.技能名, 伤害目标);
        }
        子弹伤害 = 限制伤害到有限值(子弹伤害);
        // A non-positive total has nothing to deal. Penetration is still consumed, but no
        // multiplier, crit or effect runs.
        if (子弹伤害 <= 0f)
        {
            结算命中后穿透(伤害目标);
            return;
        }

        // ===== 前置倍率 =====
        float 当前伤害 = 子弹伤害;
        // The bonus is additive around 1. A bonus of 0.5 gives ×1.5. A bonus of -0.98 gives
        // max(0.01, 0.02) = ×0.02. A bonus of -0.995 is skipped, which leaves ×1.
        float 前置倍率加成 = 计算前置伤害倍率加成(伤害目标, 是魔法伤害, 攻击者词条);
        // -0.99 及以下视为无效加成；其余情况倍率不低于 0.01。
        if (前置倍率加成 > -0.99f)
        {
            当前伤害 *= Mathf.Max(0.01f, 1f + 前置倍率加成);
        }

        // ===== 暴击 =====
        bool 是暴击;
        // The crit step may also consume one of the caster's 必定暴击次数.
        当前伤害 = 计算暴击后伤害(伤害目标, 当前伤害, 是魔法伤害, out 是暴击);

        // ===== 最终倍率 =====
        float 最终倍率加成 = 雷电领域伤害控制.计算领域最终伤害倍率加成(释放人, 伤害目标, 是暴击);
        if (最终倍率加成 > -0.99f)
        {
            当前伤害 *= Mathf.Max(0.01f, 1f + 最终倍率加成);
        }
        // 法则神殿物理/魔法法则：按已定的伤害类型调整对敌伤害。
        当前伤害 *= 外域管理.获取对敌伤害倍率(伤害目标, 是魔法伤害);

        // The fixed 99999 replaces every earlier multiplier. It still passes through the legendary
        // boss multiplier, armour, shields and the final hit settlement afterwards.
        if (释放人.类型 == character.角色类型.玩家 && GamePlay.Instance != null && GamePlay.Instance.一刀必杀)
        {
            当前伤害 = 99999f;
        }

        传奇BOSS基类 传奇BOSS = 伤害目标.GetComponent<传奇BOSS基类>();
        if (传奇BOSS != null)
        {
            float 额外受击倍率 = 传奇BOSS.获取额外受击伤害倍率(this, 释放人);
            // A multiplier of zero or less ends the hit at once, with no penetration step, text or
            // effects. Values within 0.0001 of 1 are not applied.
            if (额外受击倍率 <= 0f)
            {
                return;
            }
            if (Mathf.Abs(额外受击倍率 - 1f) > 0.0001f)
            {
                当前伤害 *= 额外受击倍率;
            }
        }

        // 统计前伤害 is the finite, quantised figure shared by the simulation, the armour step and the
        // statistics.
        float 统计前伤害 = 量化大数伤害(限制伤害到有限值(当前伤害));

        // ===== 木桩统计模拟：只记账与飘字，不扣血，也不触发命中效果 =====
        if (_木桩统计模拟中)
        {
            // The simulation uses the same flags as the 木桩 branch of 结算护甲与受击, so armour and
            // shields are skipped. It then decrements 穿透 directly, without the destroy logic of
            // 结算命中后穿透.
            long 模拟伤害 = character.结算最终受击伤害(伤害目标, 饱和转换统计伤害(统计前伤害), 释放人, true, true, false, true);
            记录木桩统计模拟伤害(伤害目标, 模拟伤害, 基础伤害, 统计前伤害, 最终倍率加成, 子弹伤害, 雷袭伤害, 是暴击);
            伤害目标.开始受伤();
            穿透--;
            return;
        }

        // ===== 护甲 / 护盾 / 受击结算 =====
        float 护甲后基础;
        // 护甲后基础 receives the post-armour, pre-shield figure and is used only for statistics.
        long 最终伤害 = 结算护甲与受击(伤害目标, 统计前伤害, out 护甲后基础);
        if (最终伤害 <= 0L)
        {
            结算命中后穿透(伤害目标);
            return;
        }

        // 护符恢复量 stays 0 unless 检查守护者护符 fills it. It is only applied after 处理最终受击, and only if the
        // target is still alive.
        int 护符恢复量 = 0;
        // 致命一击被守护者护符拦下时只留 1 点生命；回复量在本次受击处理完后才生效。
        if (饰品词条管理器.Instance != null &&
            伤害目标.true_hp > 0L &&
            最终伤害 >= 伤害目标.true_hp &&
            饰品词条管理器.Instance.检查守护者护符(伤害目标, 饱和转换到Int(最终伤害), out 护符恢复量))
        {
            // For example, true_hp 500 and 最终伤害 800 become 499, which leaves exactly 1.
            最终伤害 = Math.Max(0L, 伤害目标.true_hp - 1L);
        }

        if (饰品词条管理器.Instance != null && 最终伤害 > 0L)
        {
            // The ring and thorns checks run before the redirect check, so they fire even when
            // 尝试嫁祸伤害 then spares the target.
            饰品词条管理器.Instance.检查寒冰护盾戒指(伤害目标, 释放人);

            float 荆棘倍率 = 饰品词条管理器.Instance.检查荆棘腰带(伤害目标);
            if (荆棘倍率 > 0f)
            {
                // Example: 最终伤害 400 with a thorns multiplier of 0.25 gives 100. That 100 then goes
                // through the caster's defence, with the target as source, before 扣除生命值.
                long 荆棘伤害 = character.安全四舍五入到Long(最终伤害 * 荆棘倍率);
                if (荆棘伤害 > 0L)
                {
                    long 实际荆棘伤害 = character.计算防御后伤害(释放人, 荆棘伤害, 伤害目标, 150f, -1f, true, false);
                    if (实际荆棘伤害 > 0L)
                    {
                        释放人.扣除生命值(实际荆棘伤害, 伤害目标);
                    }
                }
            }
        }

        // 嫁祸：本次伤害转给攻击方阵营的另一名单位，目标本身不受伤。
        if (尝试嫁祸伤害(伤害目标, 受击者词条, 最终伤害))
        {
            // A redirected hit still consumes penetration. It records no statistics and triggers
            // no on-hit effects for the original target.
            结算命中后穿透(伤害目标);
            return;
        }

        // ===== 扣血 =====
        long 实际伤害 = 处理最终受击(伤害目标, 最终伤害, 受击者词条);
        // The frost-armour counter runs before the 实际伤害 check, so it fires even when nothing was
        // deducted.
        TalentEffectHelper.触发冰霜护甲反击(伤害目标, 释放人);
        if (护符恢复量 > 0 && 伤害目标.true_hp > 0L)
        {
            // The amulet heal is capped at true_maxHP and shown as heal text.
            伤害目标.true_hp = Math.Min(伤害目标.true_hp + 护符恢复量, 伤害目标.true_maxHP);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(伤害目标.transform.position, 伤害数字.伤害类型.治疗, "+" + 护符恢复量);
            }
        }
        // Zero applied damage stops before any text, statistics or on-hit effect.
        if (实际伤害 <= 0L)
        {
            结算命中后穿透(伤害目标);
            return;
        }

        // 弹射按本次真实落地的伤害计算。
        最后实际伤害 = 实际伤害;
        // 已击杀 is captured right after the deduction. It selects the kill linkage and suppresses
        // knockback on a dead target.
        bool 已击杀 = 伤害目标.true_hp <= 0L;

        // ===== 飘字与统计 =====
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(伤害目标.transform.position, 是暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.普通, 实际伤害.ToString());
        }
        // The statistics receive the applied damage plus the intermediate values, so the breakdown
        // can be rebuilt from them.
        记录命中统计(伤害目标, 实际伤害, 护甲后基础, 统计前伤害, 最终倍率加成, 子弹伤害, 雷袭伤害, 是暴击);

        // ===== 命中效果 =====
        触发命中后联动(伤害目标, 实际伤害, 是暴击, 攻击词条来源, 攻击者词条);
        // Crit 词条 run after the on-hit linkage and only for the attacker's own list.
        if (是暴击)
        {
            处理暴击词条(攻击词条来源, 攻击者词条);
        }
        if (已击杀)
        {
            触发击杀联动(伤害目标, 实际伤害, 攻击者词条);
        }

        // ===== 击退 / 额外伤害 / 弹射 =====
        if (!已击杀 && 击退 > 0f)
        {
            // Knockback is only applied to a target that survived.
            击退敌人(伤害目标.gameObject);
        }
        // Extra damage and the bounce run whether or not the target died.
        造成额外伤害(伤害目标);
        尝试弹射(伤害目标);

        // ===== 穿透 / 销毁 =====
        结算命中后穿透(伤害目标);
    }

    /// <summary>
    /// 每次命中消耗一点穿透；用尽时剑圣飞剑先尝试穿梭，魔丸转入物理堆叠，近战挥砍延迟回收，其余立即销毁。
    /// </summary>
    private void 结算命中后穿透(character 当前目标)
    {
        // Penetration is decremented first. The early return covers both a bullet that can still
        // pierce and one already destroyed, so a second call after destruction does nothing.
        穿透--;
        if (穿透 > 0 || 已销毁)
        {
            return;
        }

        // A successful 剑圣 shuttle keeps the bullet alive even at zero penetration.
        if (剑圣飞剑可穿梭 && 尝试剑圣穿梭())
        {
            // 场上只剩这一个敌人时，把子弹摆到目标外侧再打回去。
            if (场上仅剩一个敌对目标(释放人))
            {
                剑圣单目标校准回打(当前目标);
            }
            return;
        }

        // Coroutines cannot be started on an inactive GameObject, so an inactive bullet is
        // destroyed directly instead of taking the delayed melee path.
        if (!gameObject.activeInHierarchy)
        {
            销毁自己();
            return;
        }

        // 魔丸 bullets are never destroyed here; they switch to the physics stacking state.
        if (GetComponent<魔丸初始化>() != null)
        {
            进入命中后物理堆叠态();
            return;
        }

        if (形态 == 子弹形态.近战)
        {
            // 挥砍最多再保留 0.2 秒，让动画播完。
            StartCoroutine(延迟命中后销毁(Mathf.Clamp(生命周期, 0f, 0.2f)));
            return;
        }

        销毁自己();
    }

    private bool 判定闪避(character 伤害目标)
    {
        // Null targets and 木桩 never dodge, so dummy measurements always register the hit.
        if (伤害目标 == null || 伤害目标 is 木桩)
        {
            return false;
        }

        // 持枪攻击无视闪避。
        if (诸神黄昏效果辅助.攻击忽略闪避(释放人))
        {
            return false;
        }

        // 忍道：受击时完全闪避（6秒冷却）。
        if (TalentEffectHelper.尝试触发忍道(伤害目标))
        {
            // 忍道 is checked before any rate roll, so it can dodge even when the combined rate is
            // zero.
            return true;
        }

        float 总闪避率 = 伤害目标.true_闪避率;
        总闪避率 += TalentEffectHelper.获取心眼闪避加成(伤害目标);
        总闪避率 += TalentEffectHelper.获取诡步闪避加成(伤害目标);
        // 攻击方的命中惩罚同样计入闪避。
        总闪避率 += TalentEffectHelper.获取烟雾命中惩罚(释放人);
        总闪避率 += TalentEffectHelper.获取速射命中惩罚(释放人);

        // 超出上限的闪避率不参与判定（由受伤减免折算为免伤）。
        float 有效闪避率 = Mathf.Clamp01(总闪避率 - character.计算闪避率溢出值(总闪避率));
        // A rate of exactly 0 never dodges. Otherwise a uniform roll below the rate dodges, so
        // 0.25 misses about one hit in four.
        return 有效闪避率 > 0f && UnityEngine.Random.value < 有效闪避率;
    }

    private float 计算属性增伤附加()
    {
        // Without a cached 属性增伤 setting no mastery bonus is added.
        if (缓存属性增伤 == null || 释放人 == null)
        {
            return 0f;
        }

        float 增伤系数 = 获取当前属性增伤值();
        // The bonus is one mastery stat times 获取当前属性增伤值(). For example, 火焰掌握 120 × 0.5 adds a flat
        // 60; unlisted types add 0.
        switch (缓存属性增伤.属性类型)
        {
            case 属性增伤.类型.宠物掌握: return 释放人.true_宠物掌握 * 增伤系数;
            case 属性增伤.类型.毒掌握: return 释放人.true_毒掌握 * 增伤系数;
            case 属性增伤.类型.冰霜掌握: return 释放人.true_冰霜掌握 * 增伤系数;
            case 属性增伤.类型.雷电掌握: return 释放人.true_雷电掌握 * 增伤系数;
            case 属性增伤.类型.火焰掌握: return 释放人.true_火焰掌握 * 增伤系数;
            case 属性增伤.类型.神圣掌握: return 释放人.true_神圣掌握 * 增伤系数;
            case 属性增伤.类型.黑暗掌握: return 释放人.true_黑暗掌握 * 增伤系数;
            default: return 0f;
        }
    }

    /// <summary>
    /// 忍法雷袭：概率 = 3% × 被动等级，超过 100% 的部分每 1% 转为 2% 伤害；伤害 = 物理攻击 + 雷电掌握。
    /// </summary>
    private float 计算忍法雷袭伤害(character 伤害目标)
    {
        被动技能 雷袭被动 = 获取忍法雷袭被动来源();
        if (雷袭被动 == null || 释放人 == null || 伤害目标 == null)
        {
            return 0f;
        }

        // Expired entries are removed first. The cooldown is stored per caster, keyed by the
        // caster's instance ID.
        清理过期冷却字典();
        int 释放者ID = 释放人.GetInstanceID();
        if (忍法雷袭下次允许触发时间.TryGetValue(释放者ID, out float 下次允许时间) && Time.time < 下次允许时间)
        {
            return 0f;
        }

        // Level 10 gives a 0.3 chance. Level 40 gives 1.2, which always triggers and multiplies
        // the damage by 1 + 0.2 × 2 = 1.4.
        float 完整概率 = 0.03f * 雷袭被动.等级;
        if (UnityEngine.Random.value >= Mathf.Min(1f, 完整概率))
        {
            return 0f;
        }
        // The cooldown only starts when the roll succeeds, so failed rolls can retry on the next
        // hit.
        忍法雷袭下次允许触发时间[释放者ID] = Time.time + 忍法雷袭触发间隔;

        // The physical roll is separate from the main base roll, so 雷袭 damage varies
        // independently.
        double 物理攻击 = character.安全随机整数包含上限(释放人.true_最小物理伤害, 释放人.true_最大物理伤害);
        double 雷袭 = 物理攻击 + 释放人.true_雷电掌握;
        if (完整概率 > 1f)
        {
            雷袭 *= 1d + (完整概率 - 1f) * 2d;
        }

        // The effect plays only when damage is returned, never on a failed roll or during
        // cooldown.
        尝试播放雷袭特效(伤害目标);
        return 限制伤害到有限值((float)雷袭);
    }

    /// <summary>
    /// 属性增伤类词条（魂魄/通用附加伤害）：按释放者对应属性折算固定附加伤害。
    /// </summary>
    private float 计算词条附加伤害(List<词条base> 攻击者词条, character 伤害目标)
    {
        if (攻击者词条 == null || 攻击者词条.Count == 0 || 释放人 == null)
        {
            return 0f;
        }

        float 合计 = 0f;
        for (int i = 0; i < 攻击者词条.Count; i++)
        {
            词条base 词条 = 攻击者词条[i];
            // Only entries of type 属性增伤 contribute; every other 词条 type is ignored here.
            if (词条 == null || 词条.类型 != 词条base.词条类型.属性增伤)
            {
                continue;
            }

            // Each qualifying entry is converted on its own, so several entries add up and each
            // plays its own effect.
            int 附加伤害 = 获取魂魄附加伤害(释放人, 词条);
            if (附加伤害 <= 0)
            {
                continue;
            }

            合计 += 附加伤害;
            if (伤害目标 != null)
            {
                播放属性增伤特效(词条.属性增伤, 伤害目标.transform.position);
            }
        }
        return 合计;
    }

    private static void 播放属性增伤特效(词条base.属性增伤_属性 属性, Vector3 位置)
    {
        // Values without a case play no effect.
        switch (属性)
        {
            case 词条base.属性增伤_属性.火焰: AffixVFXHelper.播放火焰增伤特效(位置); break;
            case 词条base.属性增伤_属性.冰霜: AffixVFXHelper.播放冰霜增伤特效(位置); break;
            case 词条base.属性增伤_属性.雷电: AffixVFXHelper.播放雷电增伤特效(位置); break;
            case 词条base.属性增伤_属性.神圣: AffixVFXHelper.播放神圣增伤特效(位置); break;
            case 词条base.属性增伤_属性.黑暗: AffixVFXHelper.播放黑暗增伤特效(位置); break;
            case 词条base.属性增伤_属性.物理: AffixVFXHelper.播放物理增伤特效(位置); break;
            case 词条base.属性增伤_属性.魔法: AffixVFXHelper.播放魔法增伤特效(位置); break;
            case 词条base.属性增伤_属性.移速: AffixVFXHelper.播放移速增伤特效(位置); break;
        }
    }

    private float 计算前置伤害倍率加成(character 目标, bool 是魔法伤害, List<词条base> 攻击者词条)
    {
        // The return value is an additive bonus around 1, so 0 means unchanged damage.
        if (释放人 == null)
        {
            return 0f;
        }

        float 额外增幅 = 0f;

        if (释放人.被动技能 != null && 释放人.被动技能.技能名字 == "传导")
        {
            // Example: a 传导 passive at level 2 adds 0.1 + 2 × 0.1 = 0.3.
            额外增幅 += 0.1f + 释放人.被动技能.等级 * 0.1f;
        }

        if (父技能 != null && Mathf.Abs(父技能.临时伤害倍率 - 1f) > 0.0001f)
        {
            // A 临时伤害倍率 of 1.5 adds 0.5, and 0.8 subtracts 0.2.
            额外增幅 += 父技能.临时伤害倍率 - 1f;
        }

        额外增幅 += TalentEffectHelper.获取通用前置伤害加成(释放人, 父技能, 目标, 是魔法伤害);

        // 雷法师的雷电领域与球状闪电：1级 +1.4，随技能等级成长。
        if (释放人.类型 == character.角色类型.玩家 &&
            释放人.角色职业 == character.职业.雷法师 &&
            父技能 != null &&
            (父技能.技能名 == "雷电领域" || 父技能.技能名 == "球状闪电"))
        {
            额外增幅 += 计算按技能等级成长增伤(1.4f, 父技能);
        }


        // 火焰术士来源的伤害按技能追加增伤，目标燃烧时更高。
        if (是玩家火焰术士来源(释放人))
        {
            额外增幅 += 计算火焰术士额外增伤(目标);
        }

        // 宠物协同：每只在场宠物（最多5只）提高一次词条比例。
        if (攻击者词条 != null)
        {
            // All 宠物协同 entries are summed first, then multiplied by 获取宠物协同层数(). For example, 0.05
            // × 3 layers adds 0.15.
            float 协同比例 = 0f;
            for (int i = 0; i < 攻击者词条.Count; i++)
            {
                词条base 词条 = 攻击者词条[i];
                if (词条 != null && 词条.词条名称 == "词条_宠物协同")
                {
                    协同比例 += Mathf.Max(0f, 词条.属性增伤百分比);
                }
            }
            if (协同比例 > 0f)
            {
                额外增幅 += 协同比例 * 获取宠物协同层数();
            }
        }

        // 幻化：战争女神与出卖都是加算。
        额外增幅 += 幻化效果辅助.获取战争女神伤害加成(释放人);
        额外增幅 += 幻化效果辅助.获取出卖伤害加成(释放人);
        if (释放人.类型 == character.角色类型.玩家)
        {
            // 鲜血斩加成只由本次攻击读取一次。
            额外增幅 += 幻化效果辅助.获取并清除鲜血斩加成();
        }

        // 剑圣飞剑穿梭：每穿梭一段按衰减系数递减，5件另有穿梭加成。
        if (剑圣飞剑可穿梭 && 剑圣穿梭初始次数 > 剑圣穿梭剩余)
        {
            // Unlike the terms above, the shuttle factor multiplies the whole bonus. Example: 3
            // initial and 1 left gives 2 segments. With 衰减 0.8 and 加成 0.2 the factor is 0.64 × 1.2
            // = 0.768, and a prior bonus of 0.5 becomes 1.5 × 0.768 - 1 = 0.152.
            int 已穿梭段数 = 剑圣穿梭初始次数 - 剑圣穿梭剩余;
            float 穿梭倍率 = Mathf.Pow(Mathf.Max(0f, 剑圣穿梭衰减), 已穿梭段数) * (1f + 剑圣穿梭伤害加成);
            额外增幅 = (1f + 额外增幅) * 穿梭倍率 - 1f;
        }

        return 额外增幅;
    }

    private float 计算暴击后伤害(character 目标, float 当前伤害, bool 是魔法伤害, out bool 是暴击)
    {
        是暴击 = false;
        // No caster or a non-positive input returns 0, not the input, and never rolls a crit.
        if (释放人 == null || 当前伤害 <= 0f)
        {
            return 0f;
        }
        // 法则神殿防御法则：敌人免疫暴击，不判定暴击，也不消耗必定暴击次数。
        if (外域管理.敌人免疫暴击伤害(目标))
        {
            return 当前伤害;
        }

        float 额外暴击率 = 0f;
        float 暴击伤害加成 = TalentEffectHelper.获取神怒暴击伤害加成(释放人);

        if (父技能 != null && !string.IsNullOrEmpty(父技能.技能名))
        {
            额外暴击率 += TalentEffectHelper.获取技能暴击率加成(释放人, 父技能.技能名);
            暴击伤害加成 += TalentEffectHelper.获取技能暴击伤害加成(释放人, 父技能.技能名);
            // Fire bonuses are chosen by the skill name containing "火", not by damage type.
            if (父技能.技能名.Contains("火"))
            {
                额外暴击率 += TalentEffectHelper.获取火系暴击率加成(释放人);
                暴击伤害加成 += TalentEffectHelper.获取火系暴击伤害加成(释放人);
            }
        }

        if (副手词条管理器.Instance != null && 目标 != null)
        {
            // The target's 钢铁壁垒 resistance lowers the extra crit rate and can make it negative.
            额外暴击率 -= 副手词条管理器.Instance.检查钢铁壁垒_暴击抵抗(目标);
        }

        额外暴击率 += TalentEffectHelper.获取心眼暴击率加成(释放人);
        额外暴击率 += TalentEffectHelper.获取光辉暴击率加成(释放人);
        if (是魔法伤害)
        {
            额外暴击率 += TalentEffectHelper.获取法术暴击率加成(释放人);
            暴击伤害加成 += TalentEffectHelper.获取法术暴击伤害加成(释放人);
        }

        if (角色是否冻结(目标))
        {
            额外暴击率 += TalentEffectHelper.获取冰心暴击加成(释放人);
        }

        if (目标 != null)
        {
            暴击伤害加成 += TalentEffectHelper.获取背刺爆伤加成(释放人, 目标);
        }

        // 爆头：箭类子弹按天赋等级概率追加暴击伤害。
        if (幻化效果辅助.是箭类子弹(父技能, gameObject))
        {
            暴击伤害加成 += TalentEffectHelper.尝试触发爆头(释放人);
        }

        // The multiplier combines the caster's base crit damage, the normalised bonus and the
        // over-cap crit rate. The target's crit resistance is then applied to that total.
        float 基础暴击倍率 = character.计算暴击倍率(释放人.true_暴击伤害, 0f, 0f);
        float 实际暴击概率 = character.计算实际暴击概率(释放人.true_暴击概率, 额外暴击率);
        float 暴击率溢出加成 = character.计算暴击率溢出加成(实际暴击概率, 4f);
        float 总暴击倍率 = 基础暴击倍率 + character.标准化暴击伤害加成(暴击伤害加成) + 暴击率溢出加成;
        总暴击倍率 = character.计算爆抗后暴击倍率(目标, 总暴击倍率);

        // 必定暴击先消耗次数，其余按概率判定。
        if (释放人.必定暴击次数 > 0)
        {
            // Each guaranteed crit takes one charge, so N charges crit the next N hits that reach
            // this point.
            是暴击 = true;
            释放人.必定暴击次数--;
        }
        else if (Mathf.Clamp01(实际暴击概率) > UnityEngine.Random.value)
        {
            // The rate is clamped to 0..1 before the roll; rates at or above 1 always crit.
            是暴击 = true;
        }

        if (!是暴击)
        {
            return 当前伤害;
        }

        // The mana return runs only on a crit.
        TalentEffectHelper.尝试触发月神祝福返蓝(释放人);
        // 暴击直接乘以总暴击倍率（不是 1 + 倍率）。
        return 限制伤害到有限值(当前伤害 * 总暴击倍率);
    }

    /// <summary>
    /// 护甲（含各类防御穿透）→ 护盾 → 大地之心 → 最终受击结算。木桩跳过护甲与护盾。
    /// </summary>
    private long 结算护甲与受击(character 目标, float 统计前伤害, out float 护甲后基础)
    {
        // 护甲后基础 starts as the pre-armour figure, so early returns still report a value.
        long 原始伤害 = 饱和转换统计伤害(统计前伤害);
        护甲后基础 = 统计前伤害;
        if (目标 == null || 原始伤害 <= 0L)
        {
            return 0L;
        }

        // 木桩 targets skip armour, shields and 大地之心 and go straight to the final settlement.
        if (目标 is 木桩)
        {
            return character.结算最终受击伤害(目标, 原始伤害, 释放人, true, true, false, true);
        }

        // 防御保留比例：破绽、黑刃、铁砂掌按比例削减防御，X斩只保留两成，冻结破防完全无视防御。
        float 防御保留比例 = 1f;
        // The factors multiply together. A 0.3 pierce and a 0.2 cut leave 0.7 × 0.8 = 0.56 of the
        // defence. The first two are clamped, while 铁砂掌 and X斩 are used exactly as returned.
        防御保留比例 *= 1f - Mathf.Clamp01(幻化效果辅助.获取额外防御穿透比例(释放人));
        防御保留比例 *= 1f - Mathf.Clamp01(幻化效果辅助.获取黑刃防御削减比例(目标));
        if (释放人.角色职业 == character.职业.武僧)
        {
            防御保留比例 *= 1f - TalentEffectHelper.获取铁砂掌穿透比例(释放人);
        }
        防御保留比例 *= 幻化效果辅助.获取X斩防御系数(释放人);
        if (TalentEffectHelper.角色有文档冻结破防(释放人, 目标))
        {
            // A frozen-break target keeps no defence at all, which forces the CalculateDamage path
            // below with zero defence.
            防御保留比例 = 0f;
        }

        long 护甲后伤害;
        if (防御保留比例 < 1f)
        {
            // Any reduced share uses CalculateDamage with scaled defence. A full share uses the
            // standard armour function, so the two cases follow different formulas.
            护甲后伤害 = 饱和转换统计伤害(CalculateDamage(原始伤害, Mathf.Max(0f, 目标.true_防御) * 防御保留比例));
        }
        else
        {
            护甲后伤害 = character.计算护甲减伤后伤害(目标, 原始伤害, 150f, -1f, 释放人);
        }

        // 强力脉冲：概率无视一部分护甲减伤。
        float 忽略减伤比例 = 幻化效果辅助.获取强力脉冲忽略减伤比例(释放人);
        // Example: 原始 1000, after armour 600, ignore 0.25 gives 600 + 400 × 0.25 = 700.
        if (忽略减伤比例 > 0f && 护甲后伤害 < 原始伤害)
        {
            护甲后伤害 += character.安全四舍五入到Long((原始伤害 - 护甲后伤害) * (double)Mathf.Clamp01(忽略减伤比例));
        }
        护甲后基础 = 护甲后伤害;
        if (护甲后伤害 <= 0L)
        {
            return 0L;
        }

        // Shields absorb after armour. A fully absorbed hit returns 0 and the caller consumes
        // penetration without any effect.
        long 扣护盾后伤害 = character.应用护盾吸收(目标, 护甲后伤害);
        if (扣护盾后伤害 <= 0L)
        {
            return 0L;
        }

        double 额外倍率 = 1d;
        if (饰品词条管理器.Instance != null)
        {
            额外倍率 *= 饰品词条管理器.Instance.检查大地之心(目标);
        }

        long 结算伤害 = character.安全四舍五入到Long(扣护盾后伤害 * 额外倍率);
        // Every form except melee counts as ranged for the final settlement.
        bool 远程攻击 = 形态 != 子弹形态.近战;
        return Math.Max(0L, character.结算最终受击伤害(目标, 结算伤害, 释放人, true, true, 远程攻击, false));
    }

    /// <summary>
    /// 把结算好的伤害落到目标身上，返回真正扣除的数值。魔法盾先扣法力；友方的无敌、守护之心、
    /// 凤凰羽毛、不屈意志与应急护盾在这里生效。
    /// </summary>
    private long 处理最终受击(character 目标, long 实际伤害, List<词条base> 受击者装备词条)
    {
        if (目标 == null || 实际伤害 <= 0L)
        {
            return 0L;
        }

        bool 目标死亡 = false;
        // Under 魔法盾, health and mana form one pool for the lethal check. This branch skips
        // invincibility, spawn protection, 不屈意志 and 应急护盾.
        if (目标.魔法盾)
        {
            long 合计生命 = 目标.true_hp + 目标.true_mp;
            if (实际伤害 >= 合计生命 && 目标.角色队伍 == character.队伍.玩家)
            {
                if (TalentEffectHelper.尝试触发守护之心(目标))
                {
                    // Example: hp 300 and mp 200 with 900 damage becomes 499. Mana drops to 0 and
                    // the remaining 299 leaves hp at 1.
                    实际伤害 = Math.Max(0L, 合计生命 - 1L);
                }
                else if (尝试拦截凤凰羽毛致命伤(目标, 实际伤害))
                {
                    实际伤害 = 0L;
                }
            }
            if (实际伤害 <= 0L)
            {
                return 0L;
            }

            // 法力先吸收，剩余部分再扣生命。
            long 扣减后法力 = 目标.true_mp - 实际伤害;
            // Damage beyond current mana is taken from health through 安全扣减生命.
            if (扣减后法力 < 0L)
            {
                目标.true_mp = 0L;
                目标死亡 = 安全扣减生命(目标, -扣减后法力);
            }
            else
            {
                目标.true_mp = 扣减后法力;
            }
        }
        else
        {
            // Only player-team targets use 无敌到期时间, and invincibility cancels the whole hit.
            if (目标.角色队伍 == character.队伍.玩家 && 目标.无敌到期时间 > Time.time)
            {
                实际伤害 = 0L;
            }

            Monster 怪物目标 = 目标 as Monster;
            // Spawn protection covers challenge monsters but never a 传奇BOSS.
            if (怪物目标 != null && !怪物目标.是传奇BOSS && 目标.挑战BOSS出生保护到期时间 > Time.time)
            {
                实际伤害 = 0L;
            }

            // 守护之心 is tried before the feather; the feather is only tried when 守护之心 does not
            // trigger.
            if (实际伤害 > 0L && 实际伤害 >= 目标.true_hp && 目标.角色队伍 == character.队伍.玩家)
            {
                if (TalentEffectHelper.尝试触发守护之心(目标))
                {
                    实际伤害 = Math.Max(0L, 目标.true_hp - 1L);
                }
                else if (尝试拦截凤凰羽毛致命伤(目标, 实际伤害))
                {
                    实际伤害 = 0L;
                }
            }

            // This is checked against the damage left after 守护之心 and the feather, so it only
            // matters when those did not save the target.
            if (实际伤害 >= 目标.true_hp &&
                目标.角色队伍 == character.队伍.玩家 &&
                目标.true_hp > 0L &&
                受击者装备词条 != null)
            {
                for (int i = 0; i < 受击者装备词条.Count; i++)
                {
                    词条base 词条 = 受击者装备词条[i];
                    // Only the first 不屈意志 entry is examined; the break below runs whether or not
                    // it triggered.
                    if (词条 == null || 词条.词条名称 != "词条_不屈意志") continue;

                    // 180 秒冷却，按词条比例判定；只看第一条。
                    if (Time.time - 目标.不屈意志上次触发时间 >= 180f &&
                        UnityEngine.Random.value < 词条.属性增伤百分比)
                    {
                        目标.不屈意志上次触发时间 = Time.time;
                        // Example: with true_hp 120 a lethal hit of any size becomes 119.
                        实际伤害 = Math.Max(0L, 目标.true_hp - 1L);
                        AffixVFXHelper.播放不屈意志特效(目标.transform.position);
                    }
                    break;
                }
            }

            // 受击后生命将低于 30% 时获得应急护盾（60 秒冷却），不减免本次伤害。
            if (目标.true_hp > 0L &&
                目标.true_hp - 实际伤害 < 目标.true_maxHP * 0.3f &&
                目标.角色队伍 == character.队伍.玩家 &&
                受击者装备词条 != null)
            {
                // The threshold uses the health after this hit. Example: maxHP 2000 with a 0.15
                // entry gives max(1, 300) = 300, and an existing larger shield is kept.
                for (int i = 0; i < 受击者装备词条.Count; i++)
                {
                    词条base 词条 = 受击者装备词条[i];
                    if (词条 == null || 词条.词条名称 != "词条_应急护盾") continue;

                    if (Time.time - 目标.应急护盾上次触发时间 >= 60f)
                    {
                        目标.应急护盾上次触发时间 = Time.time;
                        long 护盾值 = Math.Max(1L, (long)Math.Round(目标.true_maxHP * 词条.属性增伤百分比));
                        目标.true_护盾 = character.Clamp护盾(Math.Max(目标.true_护盾, 护盾值));
                        AffixVFXHelper.播放应急护盾特效(目标.transform.position);
                    }
                    break;
                }
            }

            if (实际伤害 <= 0L)
            {
                return 0L;
            }

            // 安全扣减生命 returns whether the deduction killed the target.
            目标死亡 = 安全扣减生命(目标, 实际伤害);
        }

        // Reaching 0 hp by any path sets hp to exactly 0, records the caster as 凶手 and starts
        // death.
        if (目标死亡 || 目标.true_hp <= 0L)
        {
            目标.true_hp = 0L;
            目标.凶手 = 释放人;
            目标.开始死亡();
        }
        else
        {
            目标.开始受伤();
        }

        // The returned value includes any part absorbed by mana, so text and statistics show the
        // whole hit.
        return 实际伤害;
    }

    /// <summary>
    /// 嫁祸（受击者词条）：按词条比例把本次伤害转给攻击方阵营中另一名存活单位。
    /// </summary>
    private bool 尝试嫁祸伤害(character 伤害目标, List<词条base> 受击者词条, long 伤害值)
    {
        // Only player-team victims can redirect.
        if (伤害目标 == null || 受击者词条 == null || 伤害值 <= 0L || 伤害目标.角色队伍 != character.队伍.玩家 || 层级.Instance == null)
        {
            return false;
        }

        float 概率 = 0f;
        // Entries add up and the sum is clamped: 0.3 and 0.4 give a 0.7 chance.
        for (int i = 0; i < 受击者词条.Count; i++)
        {
            词条base 词条 = 受击者词条[i];
            if (词条 != null && 词条.词条名称 == "词条_嫁祸")
            {
                概率 += Mathf.Max(0f, 词条.属性增伤百分比);
            }
        }
        if (概率 <= 0f || UnityEngine.Random.value >= Mathf.Clamp01(概率))
        {
            return false;
        }

        // Candidates are the children of 敌人层 that are alive, are not the caster and are hostile to
        // the victim.
        Transform 候选层 = 层级.Instance.敌人层;
        if (候选层 == null)
        {
            return false;
        }

        // The shared cache is cleared before filling and after picking, so no references stay in
        // it between hits.
        _嫁祸可选目标缓存.Clear();
        for (int i = 0; i < 候选层.childCount; i++)
        {
            character 候选 = 候选层.GetChild(i).GetComponent<character>();
            if (候选 == null || 候选 == 释放人 || 候选.状态 == 角色状态.死亡 || 候选.true_hp <= 0L)
            {
                continue;
            }
            if (!是敌对关系(伤害目标, 候选))
            {
                continue;
            }
            _嫁祸可选目标缓存.Add(候选);
        }
        if (_嫁祸可选目标缓存.Count == 0)
        {
            return false;
        }

        character 替罪者 = _嫁祸可选目标缓存[UnityEngine.Random.Range(0, _嫁祸可选目标缓存.Count)];
        _嫁祸可选目标缓存.Clear();

        // The redirected amount goes through the scapegoat's defence, with the victim as source.
        long 转嫁伤害 = character.计算防御后伤害(替罪者, 伤害值, 伤害目标, 150f, -1f, false, false);
        if (转嫁伤害 > 0L)
        {
            bool 已死亡 = 安全扣减生命(替罪者, 转嫁伤害);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(替罪者.transform.position, 伤害数字.伤害类型.紫色, 转嫁伤害.ToString());
            }
            // The statistics credit the victim as the damage dealer under the 词条_嫁祸 name.
            伤害统计工具.记录伤害(伤害目标, 替罪者, 转嫁伤害, "词条_嫁祸", false);
            if (已死亡)
            {
                替罪者.凶手 = 伤害目标;
                替罪者.开始死亡();
            }
            else
            {
                替罪者.开始受伤();
            }
        }
        // This returns true once a scapegoat is chosen, even when its defence cuts the damage to
        // 0, so the original target is still spared.
        return true;
    }

    private void 记录命中统计(
        character 伤害目标,
        long 实际伤害,
        float 护甲后基础,
        float 统计前伤害,
        float 最终倍率加成,
        float 子弹伤害,
        float 雷袭伤害,
        bool 是暴击)
    {
        // 解析统计归属 may return null. The main record is then skipped, while the 剑宗 tracker below
        // falls back to 释放人.
        character 统计归属 = 解析统计归属();
        同步归属玩家签名(统计归属);
        string 统计技能 = 解析统计技能();
        if (统计归属 != null)
        {
            伤害统计工具.记录伤害(统计归属, 伤害目标, 实际伤害, 统计技能, 是暴击, 解析统计技能引用(), 归属玩家角色ID, 归属玩家名称, 归属玩家职业);
            if (雷袭伤害 > 0f)
            {
                // 雷袭占比同木桩统计：雷袭伤害 / 子弹伤害，至少 1 点且不超过整次伤害。
                float 雷袭比例 = Mathf.Clamp01(雷袭伤害 / Mathf.Max(1f, 子弹伤害));
                // Example: 子弹伤害 400 with 雷袭 100 gives 0.25. An 实际伤害 of 800 then records 200,
                // always at least 1 and never more than 800.
                long 雷袭统计伤害 = Math.Min(实际伤害, Math.Max(1L, character.安全四舍五入到Long((double)实际伤害 * 雷袭比例)));
                伤害统计工具.记录运行时忍法雷袭(统计归属, 雷袭统计伤害);
            }
        }

        剑宗伤害追踪器.记录主伤害(
            统计归属 != null ? 统计归属 : 释放人,
            伤害目标,
            统计技能,
            gameObject != null ? gameObject.name : "未知子弹",
            子弹伤害,
            护甲后基础,
            统计前伤害,
            最终倍率加成,
            实际伤害,
            是暴击);

        if (发明家伤害诊断.Instance != null)
        {
            发明家伤害诊断.Instance.记录伤害事件(释放人, 伤害目标, 实际伤害, 统计技能);
        }
    }

    private void 触发命中前联动(character 目标)
    {
        if (释放人 == null || 目标 == null)
        {
            return;
        }

        if (缓存BuffSkill != null)
        {
            安全触发Buff(缓存BuffSkill, 目标, 释放人);
        }
        // The runtime main buff is only triggered when it differs from the cached one, so one
        // BuffSkill never fires twice on a hit.
        if (运行时主BuffSkill != null && 运行时主BuffSkill != 缓存BuffSkill && 运行时主BuffSkill.buff != null)
        {
            安全触发Buff(运行时主BuffSkill, 目标, 释放人);
        }

        // The 处决印 mark is refreshed for 6 on every hit that gets past the dodge check.
        TalentEffectHelper.标记处决印(释放人, 目标, 6f);
    }

    private void 触发命中后联动(character 目标, long 实际伤害, bool 是暴击, character 攻击词条来源, List<词条base> 攻击者词条)
    {
        if (释放人 == null || 目标 == null || 实际伤害 <= 0L)
        {
            return;
        }

        // The int copy is saturated for the helpers that take int damage.
        int 伤害Int = 饱和转换到Int(实际伤害);
        string 统计技能 = 解析统计技能();
        SkillBase 统计技能引用 = 解析统计技能引用();

        // 击中效果预制体（命中特效，可自带伤害）在目标处生成并继承归属。
        if (击中效果 != null && 层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            // The pooled hit effect copies the caster and ownership fields, so its own damage and
            // statistics go to the same player. A pool result equal to this bullet is left
            // unchanged.
            GameObject 命中特效 = 子弹对象池辅助.创建子弹(击中效果, 目标.transform.position + 击中效果偏移, Quaternion.identity, 层级.Instance.子弹层);
            子弹Base 特效子弹 = 命中特效 != null ? 命中特效.GetComponent<子弹Base>() : null;
            if (特效子弹 != null && 特效子弹 != this)
            {
                特效子弹.释放人 = 释放人;
                特效子弹.父技能 = 父技能;
                特效子弹.归属玩家 = 归属玩家;
                特效子弹.归属技能名 = 归属技能名;
                特效子弹.归属技能引用 = 归属技能引用;
                特效子弹.归属玩家角色ID = 归属玩家角色ID;
                特效子弹.归属玩家名称 = 归属玩家名称;
                特效子弹.归属玩家职业 = 归属玩家职业;
            }
        }
        if (击中音效 != null)
        {
            声音.播放世界音效(击中音效, 目标.transform.position);
        }

        // 吸血（击中效果组件与吸血词条）同一颗子弹每秒最多回复一次。
        bool 吸血就绪 = Time.time - 上次吸血时间 >= 吸血冷却间隔;
        bool 本次吸血 = false;
        // A lifesteal-type 击中效果 is skipped while the cooldown is running. Other effect types
        // always fire, and 上次吸血时间 only moves when some lifesteal actually ran.
        if (缓存击中效果 != null && (缓存击中效果.效果 != global::击中效果.类型.吸血 || 吸血就绪))
        {
            本次吸血 = 缓存击中效果.效果 == global::击中效果.类型.吸血;
            安全触发击中效果(目标, 实际伤害);
        }
        if (吸血就绪 && 尝试词条吸血(攻击者词条, 目标, 实际伤害))
        {
            本次吸血 = true;
        }
        if (本次吸血)
        {
            上次吸血时间 = Time.time;
        }
        幻化效果辅助.尝试触发血剑吸血(释放人, 实际伤害);
        TalentEffectHelper.尝试灵魂虹吸治疗(释放人, 伤害Int);

        // 中毒类：淬毒技能、武器淬毒词条、毒刃、剧毒之箭。
        尝试淬毒命中(目标, 实际伤害);
        尝试武器淬毒(攻击者词条, 目标);
        TalentEffectHelper.尝试应用毒刃(释放人, 目标, 实际伤害, 统计技能引用, 统计技能);
        if (幻化效果辅助.是箭类子弹(父技能, gameObject))
        {
            幻化效果辅助.尝试应用剧毒之箭(释放人, 目标, 实际伤害, 统计技能引用, 统计技能);
        }

        // 燃烧类：永燃让目标身上的燃烧重新烧满并叠一层。
        if (TalentEffectHelper.尝试触发永燃(释放人, 目标))
        {
            // This only runs when 尝试触发永燃 reports success; the burn is built from this hit's
            // damage.
            续燃目标燃烧(目标, 实际伤害);
        }

        // 削甲 / 减速类。
        幻化效果辅助.尝试应用黑刃(释放人, 目标);
        尝试爆瓶扩散(目标);
        TalentEffectHelper.应用凝固减速(释放人, 目标);
        TalentEffectHelper.记录猛击破甲(释放人, 目标);

        TalentEffectHelper.尝试触发元素脉冲(释放人, 目标, 伤害Int, 统计技能引用);

        if (饰品词条管理器.Instance != null)
        {
            饰品词条管理器.Instance.检查龙牙项链(释放人, 目标, 伤害Int);
            饰品词条管理器.Instance.检查血月徽章(释放人, 是暴击);
        }

        // 反伤：目标的伤害反弹经释放者防御后返还。
        if (目标.true_伤害反弹 > 0L && 释放人.true_hp > 0L)
        {
            // Reflection only applies while the caster is alive. It goes through the caster's
            // defence and can kill the caster, with the target recorded as 凶手.
            long 反弹伤害 = character.计算防御后伤害(释放人, 目标.true_伤害反弹, 目标);
            if (反弹伤害 > 0L)
            {
                AffixVFXHelper.播放反伤尖刺特效(释放人.transform.position);
                if (GamePlay.Instance != null)
                {
                    GamePlay.Instance.发射飞字(释放人.transform.position, 伤害数字.伤害类型.红色, 反弹伤害.ToString());
                }
                if (安全扣减生命(释放人, 反弹伤害))
                {
                    释放人.凶手 = 目标;
                    释放人.开始死亡();
                }
                else
                {
                    释放人.开始受伤();
                }
            }
        }
        幻化效果辅助.尝试击退攻击者(目标, 释放人);

        // 触发类：剑魂飞剑、饰品技能、词条球状闪电、雷法追加、手里剑分裂。
        尝试触发剑魂飞剑(释放人, 目标);
        尝试触发饰品技能(释放人, 目标, 父技能);
        尝试触发词条球状闪电(释放人, 目标);
        // The stun applies only to a 词条 ball-lightning bullet and only to a target that survived.
        if (是词条球状闪电子弹() && 目标.true_hp > 0L)
        {
            尝试施加球状闪电眩晕(释放人, 目标, 词条球状闪电眩晕秒数);
        }
        尝试触发文档雷法追加技能(释放人, 目标);
        TalentEffectHelper.应用手里剑分裂(释放人, transform.position, this);
    }

    /// <summary>
    /// 吸血类词条：回复 = 实际伤害 × 词条比例 + 吸血属性 × 衰减率。
    /// </summary>
    private bool 尝试词条吸血(List<词条base> 攻击者词条, character 目标, long 实际伤害)
    {
        if (攻击者词条 == null || 释放人 == null || 实际伤害 <= 0L || 释放人.true_hp <= 0L)
        {
            return false;
        }

        double 回复 = 0d;
        for (int i = 0; i < 攻击者词条.Count; i++)
        {
            词条base 词条 = 攻击者词条[i];
            if (词条 == null || 词条.类型 != 词条base.词条类型.吸血)
            {
                continue;
            }
            // Example: 实际伤害 1000 × 0.05 gives 50, plus 吸血 20 × 0.5 gives 10, for 60 in total.
            // Several entries stack.
            回复 += 实际伤害 * (double)Mathf.Max(0f, 词条.自定义浮点一);
            回复 += 释放人.true_吸血 * (double)Mathf.Max(0f, 词条.吸血衰减率);
        }

        long 回复量 = character.安全四舍五入到Long(回复);
        if (回复量 <= 0L)
        {
            return false;
        }

        // The bonus is applied before the healing reduction, and the result is capped at
        // true_maxHP.
        回复量 = 应用白毛修女治疗加成(释放人, 回复量);
        回复量 = 释放人.应用受治疗降低修正(回复量);
        long 回复前 = 释放人.true_hp;
        释放人.true_hp = Math.Min(释放人.true_hp + 回复量, 释放人.true_maxHP);
        // 实际回复 is the health actually gained after the cap, and only that amount feeds 天赋_群体治愈回蓝.
        // The heal text shows the uncapped 回复量.
        long 实际回复 = 释放人.true_hp - 回复前;
        TalentEffectHelper.尝试应用生命链接(释放人, 释放人, 回复前, 回复量);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(释放人.transform.position, 伤害数字.伤害类型.治疗, 回复量.ToString());
        }
        if (目标 != null)
        {
            AffixVFXHelper.播放吸血触发特效(目标.transform.position, 释放人.transform.position);
        }
        天赋_群体治愈回蓝(释放人, 父技能, 实际回复);
        return true;
    }

    /// <summary>
    /// 淬毒技能：释放者身上的淬毒BUFF让普攻按概率附加中毒（普攻自身 1 层 + 额外层数，小数部分按概率）。
    /// </summary>
    private void 尝试淬毒命中(character 目标, long 实际伤害)
    {
        // This only applies when the parent skill is the caster's 普攻.
        if (释放人 == null || 释放人.buff == null || 目标 == null || 父技能 == null || 父技能 != 释放人.普攻)
        {
            return;
        }

        淬毒BUFF 淬毒状态 = 释放人.buff.GetComponentInChildren<淬毒BUFF>();
        if (淬毒状态 == null || 淬毒状态.剩余时间 <= 0f)
        {
            return;
        }
        if (UnityEngine.Random.value >= 淬毒状态.触发概率)
        {
            return;
        }

        float 额外层数 = Mathf.Max(0f, 淬毒状态.额外中毒层数);
        // Example: 1.3 extra gives 2 layers, with a 30% chance of a third.
        int 叠层数 = 1 + Mathf.FloorToInt(额外层数);
        if (UnityEngine.Random.value < 额外层数 - Mathf.Floor(额外层数))
        {
            叠层数++;
        }
        应用淬毒命中中毒(目标, 淬毒状态.中毒BUFF, 叠层数, 实际伤害);
    }

    /// <summary>
    /// 武器淬毒词条：按词条比例为目标附加中毒，走临时 BuffSkill 触发。
    /// </summary>
    private void 尝试武器淬毒(List<词条base> 攻击者词条, character 目标)
    {
        if (攻击者词条 == null || 目标 == null || 层级.Instance == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.中毒 == null)
        {
            return;
        }

        float 概率 = 0f;
        for (int i = 0; i < 攻击者词条.Count; i++)
        {
            词条base 词条 = 攻击者词条[i];
            if (词条 != null && 词条.词条名称 == "武器词条_武器淬毒")
            {
                概率 += Mathf.Max(0f, 词条.属性增伤百分比);
            }
        }
        if (概率 <= 0f)
        {
            return;
        }

        // The summed chances are clamped to 0..1 and carried by a temporary BuffSkill wrapped
        // around the shared poison buff.
        BuffSkill 临时触发器 = 获取临时BuffSkill(层级.Instance.buff层.中毒, Mathf.Clamp01(概率));
        安全触发Buff(临时触发器, 目标, 释放人);
    }

    /// <summary>
    /// 永燃：目标身上的燃烧重新烧满并叠加一层；没有燃烧时补一层新的燃烧。
    /// </summary>
    private void 续燃目标燃烧(character 目标, long 实际伤害)
    {
        bool 已存在燃烧;
        Buff 燃烧 = 获取或创建可堆叠燃烧Buff(目标, out 已存在燃烧);
        if (燃烧 == null)
        {
            return;
        }

        燃烧.释放角色 = 释放人;
        燃烧.触发角色 = 目标;
        燃烧.归属技能引用 = 解析统计技能引用();
        燃烧.归属技能名 = 解析统计技能();
        if (已存在燃烧)
        {
            // An existing burn is refreshed to at least its full duration and gains one layer,
            // capped at 500.
            燃烧.剩余时间 = Mathf.Max(燃烧.剩余时间, 燃烧.持续时间);
            燃烧.层数 = Mathf.Min(500, Mathf.Max(0, 燃烧.层数) + 1);
            return;
        }

        燃烧.形式 = Buff.生效形式.持续伤害;
        燃烧.伤害间隔 = 1f;
        燃烧.层数 = 1;
        燃烧.持续时间 = 3f;
        燃烧.剩余时间 = 3f;
        // A new burn lasts 3 and ticks every 1 for 10% of the hit, at least 1. A 250 hit gives 25
        // per tick.
        燃烧.单次伤害 = Math.Max(1L, character.安全四舍五入到Long(实际伤害 * 0.1d));
        燃烧.transform.localPosition = Vector3.zero;
        燃烧.池化激活();
        燃烧.gameObject.SetActive(true);
    }

    /// <summary>
    /// 爆瓶（炼金术士天赋）：命中目标及其周围敌人都被酸液削甲。
    /// </summary>
    private void 尝试爆瓶扩散(character 命中目标)
    {
        if (释放人 == null || 命中目标 == null || 释放人.角色职业 != character.职业.炼金术士 || 天赋管理器.Instance == null)
        {
            return;
        }
        // The talent needs at least one point under this key.
        if (天赋管理器.Instance.获取天赋点数(释放人, "node_36_alch_bottle_blast") <= 0)
        {
            return;
        }

        TalentEffectHelper.应用酸液削甲(释放人, 命中目标);
        float 半径 = 词条范围伤害半径 * 获取缓存场景缩放();
        // The NonAlloc query reports at most as many colliders as the buffer holds. Each slot is
        // nulled after reading so the buffer keeps no references.
        int n = Physics2D.OverlapCircleNonAlloc(命中目标.transform.position, 半径, _爆瓶扩散缓存);
        for (int i = 0; i < n; i++)
        {
            character vic = 获取重叠命中的有效角色(_爆瓶扩散缓存[i]);
            _爆瓶扩散缓存[i] = null;
            if (vic == null || vic == 命中目标 || !是敌对关系(释放人, vic))
            {
                continue;
            }
            TalentEffectHelper.应用酸液削甲(释放人, vic);
        }
    }

    private bool 是词条球状闪电子弹()
    {
        if (父技能 == null || 父技能.技能名 != "球状闪电" || 父技能.transform == null)
        {
            return false;
        }

        Transform 父节点 = 父技能.transform.parent;
        // A ball-lightning bullet counts as a 词条 bullet only when its skill sits under a parent
        // named exactly "__临时触发技能表".
        return 父节点 != null && string.Equals(父节点.name, "__临时触发技能表", StringComparison.Ordinal);
    }

    /// <summary>
    /// 暴击触发的资源词条（装备者为攻击方）：勒索获得资源，溢出回复生命/法力，赔偿与骨折损失生命/法力。
    /// </summary>
    private void 处理暴击词条(character 装备者, List<词条base> 词条列表)
    {
        if (装备者 == null || 词条列表 == null)
        {
            return;
        }

        for (int i = 0; i < 词条列表.Count; i++)
        {
            词条base 词条 = 词条列表[i];
            if (词条 == null)
            {
                continue;
            }

            // Every matching entry fires on its own, so duplicate entries apply more than once.
            switch (词条.词条名称)
            {
                case "词条_勒索":
                    发放词条资源(装备者, 词条);
                    break;
                case "词条_溢出":
                    恢复词条生命魔法(装备者, 词条.额外获得数量, 词条.目标生命);
                    break;
                case "词条_赔偿":
                case "词条_骨折":
                    应用负面词条生命魔法损失(装备者, 词条.额外获得数量, 词条.目标生命);
                    break;
            }
        }
    }

    /// <summary>
    /// 闪避触发的资源词条（装备者为闪避方）：绩效奖金获得资源（全局每秒最多一次），抗生素回复，保护费与惊吓损失。
    /// </summary>
    private void 处理闪避词条(character 装备者, List<词条base> 词条列表)
    {
        if (装备者 == null || 词条列表 == null)
        {
            return;
        }

        for (int i = 0; i < 词条列表.Count; i++)
        {
            词条base 词条 = 词条列表[i];
            if (词条 == null)
            {
                continue;
            }

            switch (词条.词条名称)
            {
                case "词条_绩效奖金":
                    // All entries share one timestamp, so a second 绩效奖金 entry on the same dodge is
                    // always skipped.
                    if (Time.time - 绩效奖金上次触发时间 < 绩效奖金触发间隔)
                    {
                        break;
                    }
                    绩效奖金上次触发时间 = Time.time;
                    发放词条资源(装备者, 词条);
                    break;
                case "词条_抗生素":
                    恢复词条生命魔法(装备者, 词条.额外获得数量, 词条.目标生命);
                    break;
                case "词条_保护费":
                case "词条_惊吓":
                    应用负面词条生命魔法损失(装备者, 词条.额外获得数量, 词条.目标生命);
                    break;
            }
        }
    }

    private static void 发放词条资源(character 获得者, 词条base 词条)
    {
        if (获得者 == null || 词条 == null || GamePlay.Instance == null)
        {
            return;
        }

        int 数量 = Mathf.Max(0, 词条.额外获得数量);
        if (数量 <= 0)
        {
            return;
        }

        // Any value other than 钻石 pays out gold.
        if (词条.额外获得 == 词条base.额外获得_资源.钻石)
        {
            GamePlay.Instance.增加钻石(数量);
            GamePlay.Instance.发射飞字(获得者.transform.position, 伤害数字.伤害类型.紫色, "+" + 数量 + 取本地化飞字("通用_钻石", "钻石"));
        }
        else
        {
            GamePlay.Instance.增加金币(数量);
            GamePlay.Instance.发射飞字(获得者.transform.position, 伤害数字.伤害类型.绿色, "+" + 数量 + 取本地化飞字("通用_金币", "金币"));
        }
    }

    private static void 恢复词条生命魔法(character 承受者, int 数值, bool 恢复生命)
    {
        if (承受者 == null || 数值 <= 0 || 承受者.true_hp <= 0L)
        {
            return;
        }

        // Health restores go through the healing bonus and reduction and are capped at true_maxHP.
        // Mana restores are raw and capped at true_maxMP.
        if (恢复生命)
        {
            long 回复 = 应用白毛修女治疗加成(承受者, (long)数值);
            回复 = 承受者.应用受治疗降低修正(回复);
            承受者.true_hp = Math.Min(承受者.true_hp + 回复, 承受者.true_maxHP);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(承受者.transform.position, 伤害数字.伤害类型.治疗, "+" + 回复);
            }
            return;
        }

        承受者.true_mp = Math.Min(承受者.true_mp + 数值, 承受者.true_maxMP);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(承受者.transform.position, 伤害数字.伤害类型.回蓝, "+" + 数值);
        }
    }

    /// <summary>
    /// 击杀联动：文档击杀天赋；连锁反应把击杀伤害按比例溅射给周围敌人，灵魂裂变按概率裂出灵魂伤害。
    /// </summary>
    private void 触发击杀联动(character 死者, long 击杀伤害, List<词条base> 攻击者词条)
    {
        if (死者 == null || 释放人 == null)
        {
            return;
        }

        // Kill talents run even without 词条 or with zero damage.
        TalentEffectHelper.处理文档击杀天赋(释放人, 死者);
        if (攻击者词条 == null || 击杀伤害 <= 0L)
        {
            return;
        }

        float 连锁比例 = 0f;
        float 裂变概率 = 0f;
        float 裂变比例 = 0f;
        for (int i = 0; i < 攻击者词条.Count; i++)
        {
            词条base 词条 = 攻击者词条[i];
            if (词条 == null)
            {
                continue;
            }
            // 连锁反应 entries add up, while 灵魂裂变 keeps the highest chance and ratio separately.
            // Entries with 0.2 and 0.3 chance give 0.3.
            if (词条.词条名称 == "词条_连锁反应")
            {
                连锁比例 += Mathf.Max(0f, 词条.属性增伤百分比);
            }
            else if (词条.词条名称 == "词条_灵魂裂变")
            {
                裂变概率 = Mathf.Max(裂变概率, 词条.属性增伤百分比);
                裂变比例 = Mathf.Max(裂变比例, 词条.自定义浮点一);
            }
        }

        if (连锁比例 > 0f)
        {
            AffixVFXHelper.播放连锁反应特效(死者.transform.position);
            // Example: a 1000 kill with a 0.4 ratio sends 400 to each nearby enemy before defence.
            对周围敌人造成词条伤害(死者, _连锁反应缓存, character.安全四舍五入到Long(击杀伤害 * (double)连锁比例), "词条_连锁反应");
        }

        if (裂变概率 > 0f && 裂变比例 > 0f && UnityEngine.Random.value < 裂变概率)
        {
            AffixVFXHelper.播放灵魂裂变特效(死者.transform.position);
            对周围敌人造成词条伤害(死者, _灵魂裂变缓存, character.安全四舍五入到Long(击杀伤害 * (double)裂变比例), "词条_灵魂裂变");
        }
    }

    private void 对周围敌人造成词条伤害(character 中心目标, Collider2D[] 缓存, long 伤害值, string 技能名)
    {
        if (中心目标 == null || 缓存 == null || 伤害值 <= 0L || 释放人 == null)
        {
            return;
        }

        float 半径 = 词条范围伤害半径 * 获取缓存场景缩放();
        int n = Physics2D.OverlapCircleNonAlloc(中心目标.transform.position, 半径, 缓存);
        character 统计归属 = 解析统计归属();
        // A new set per call keeps a character with several colliders from being hit more than
        // once.
        HashSet<int> 本次已命中 = new HashSet<int>();
        for (int i = 0; i < n; i++)
        {
            character vic = 获取重叠命中的有效角色(缓存[i]);
            缓存[i] = null;
            if (vic == null || vic == 中心目标 || !是敌对关系(释放人, vic))
            {
                continue;
            }
            // 一个角色有多个碰撞体时只结算一次。
            if (!本次已命中.Add(vic.GetInstanceID()))
            {
                continue;
            }

            // Each victim's defence is applied on its own, so the same splash lands differently on
            // each target.
            long 实伤 = character.计算防御后伤害(vic, 伤害值, 释放人, 150f, -1f, false, false);
            if (实伤 <= 0L)
            {
                continue;
            }

            // When 尝试拦截凤凰羽毛致命伤 returns true, the health deduction is skipped for that victim.
            bool 已死亡 = !尝试拦截凤凰羽毛致命伤(vic, 实伤) && 安全扣减生命(vic, 实伤);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(vic.transform.position, 伤害数字.伤害类型.普通, 实伤.ToString());
            }
            if (统计归属 != null)
            {
                伤害统计工具.记录伤害(统计归属, vic, 实伤, 技能名, false, 解析统计技能引用(), 归属玩家角色ID, 归属玩家名称, 归属玩家职业);
            }
            if (已死亡 || vic.true_hp <= 0L)
            {
                vic.凶手 = 释放人;
                vic.开始死亡();
            }
            else
            {
                vic.开始受伤();
            }
        }
    }
}
