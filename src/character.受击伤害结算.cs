/*
 * Works out how much damage a hit finally deals, writes that damage to health, and plays the hit
 * tint. The long overload of 结算最终受击伤害 runs an ordered chain. It applies the attacker bonus, then
 * immunity checks that return 0 at once, then multiplicative bonuses and reductions, then
 * 应用玩家侧受伤减免 for monster-to-player hits. After that come per-target hit intervals and caps, the
 * offering transfer, scene and boss caps, and finally 压缩大数伤害精度. The int overloads widen to long
 * and narrow back with ClampToIntSafe. 扣除生命值 scales damage and subtracts health, then starts the
 * hurt or death flow. 开始受伤, 结束受击变色 and 受伤结束 share the _正在受击变色 flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using Random = UnityEngine.Random;

public partial class character : CharacterBase
{
    // 伤害结算入口：统一应用玩家受击减伤、各类词条/套装效果与受击间隔限制。
    // 调用方可以选择是否跳过目标侧减伤；跳过后此处不会重复扣减固定减伤。
    // 该接口相比历史 int 接口可承载 int64，后续大额伤害主路径应优先走它。
    public static long 结算最终受击伤害(character 目标, long 原始伤害, character 攻击者 = null, bool 对玩家应用减伤 = true, bool 应用攻击者最终增伤 = true, bool 伤害来源为远程攻击 = false, bool 跳过目标受击间隔 = false)
    {
        // When the attacker bonus is skipped, a negative input is only clamped to 0, so every
        // later step works on a non-negative value.
        long 最终伤害 = 应用攻击者最终增伤
            ? 应用玩家侧伤害加成(攻击者, 原始伤害)
            : Math.Max(0L, 原始伤害);

        // 通用BUFF管线：目标残废
        最终伤害 = 新BUFF机制.调整伤害_残废(攻击者, 目标, 最终伤害);

        // A null target or zero damage leaves before any effect runs, so no immunity, reduction or
        // interval state is touched.
        if (目标 == null || 最终伤害 <= 0L)
        {
            return 最终伤害;
        }

        // 木桩不受任何词条/BUFF/减伤影响
        if (目标 is 木桩)
        {
            return 最终伤害;
        }

        // A character counts as the player if either its team or its type says so, so a
        // player-team character of another type gets player-side effects too.
        bool 目标是玩家 = 目标.角色队伍 == 队伍.玩家 || 目标.类型 == 角色类型.玩家;

        // 七圣诅咒：玩家使用"立棍"时免疫受到的伤害
        if (目标是玩家 && 目标.套装层 != null && 目标.套装层.大圣 != null && 目标.套装层.大圣.立棍免伤())
        {
            // Each immunity below returns 0 straight away. This skips every later step, including
            // the interval timers, so an immune hit never starts a hit interval.
            return 0L;
        }

        // ☯东方神话-八九玄功：玩家受击时可能免疫该次伤害。
        if (目标是玩家 && 攻击者 != null && 东方神话词条辅助.尝试触发八九玄功(目标, 攻击者, 最终伤害))
        {
            return 0L;
        }

        // 诸神黄昏词条：恶作剧——受伤时可能免疫该次伤害。
        if (目标是玩家 && 诸神黄昏效果辅助.尝试触发恶作剧(目标, 最终伤害))
        {
            return 0L;
        }

        // 诸神黄昏词条：盾反——本次伤害直接免疫
        if (目标是玩家 && 攻击者 != null && 诸神黄昏词条辅助.尝试触发盾反(目标, 攻击者, 最终伤害))
        {
            return 0L;
        }

        // ☯诸神黄昏词条：震慑——受到传奇BOSS伤害时按比例减伤。
        if (目标是玩家 && 攻击者 != null)
        {
            // The tremor reduction needs a positive ratio and an attacker that carries 传奇BOSS基类.
            // For example, with a ratio of 0.3, 1000 damage becomes 700.
            float 震慑减伤 = 诸神黄昏词条辅助.获取震慑减伤(目标);
            if (震慑减伤 > 0f && 攻击者.GetComponent<传奇BOSS基类>() != null)
            {
                最终伤害 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * (1f - 震慑减伤)));
            }
        }

        // 诸神黄昏词条：雷神之锤
        if (目标是玩家 && 攻击者 != null)
        {
            // The return value is ignored. This call is made for its side effects only and never
            // changes 最终伤害 here.
            诸神黄昏词条辅助.尝试触发雷神之锤(目标, 攻击者);
        }

        // 诸神黄昏（巨人皮肤）：效果生效时免疫该次伤害
        if (目标是玩家 && 诸神黄昏效果辅助.尝试触发巨人皮肤(目标, 最终伤害))
        {
            return 0L;
        }

        // 冰霜巨人套装：受到伤害按比例减少。
        if (目标是玩家)
        {
            // These ratio steps multiply in sequence rather than adding. For example, 1000 with a
            // 0.2 reduction and then a 0.1 reduction ends at 720, not 700.
            float 冰芯增益减伤 = 冰霜巨人套装.获取减伤比例(目标);
            if (冰芯增益减伤 > 0f)
            {
                最终伤害 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * (1f - 冰芯增益减伤)));
            }
        }

        // 战神套装：玩家受到战神BOSS伤害时减伤
        if (目标是玩家 && 攻击者 != null)
        {
            float 战神BOSS减伤 = 战神套装.获取战神BOSS减伤(目标, 攻击者);
            if (战神BOSS减伤 > 0f)
            {
                最终伤害 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * (1f - 战神BOSS减伤)));
            }
        }

        // ☯东方神话-超度：对部分怪物造成的伤害提高
        if (攻击者 != null && 攻击者.角色队伍 == character.队伍.玩家 && !目标是玩家)
        {
            // This step and the three after it only apply when a player-team attacker hits a
            // non-player target.
            float 超度加成 = 东方神话词条辅助.获取超度增伤(攻击者, 目标);
            if (超度加成 > 0f)
            {
                最终伤害 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * (1f + 超度加成)));
            }
        }

        // ☯镜世界词条"挖矿"：玩家侧攻击者造成的伤害按比例降低。
        if (攻击者 != null && 攻击者.角色队伍 == character.队伍.玩家 && !目标是玩家)
        {
            float 挖矿减伤比例 = 镜世界词条辅助.获取挖矿减伤比例(攻击者);
            if (挖矿减伤比例 > 0f)
            {
                最终伤害 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * (1f - 挖矿减伤比例)));
            }
        }

        // 战神套装：玩家对BOSS增伤
        if (攻击者 != null && 攻击者.角色队伍 == character.队伍.玩家 && !目标是玩家)
        {
            float 战神最终增伤 = 战神套装.获取战神对BOSS增伤(攻击者, 目标);
            if (战神最终增伤 > 0f)
            {
                最终伤害 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * (1f + 战神最终增伤)));
            }
        }

        // 冰霜之力套装：玩家对冻结状态增伤。
        // 挂在最终伤害阶段，统一影响普通伤害与招架/机制伤害。
        if (攻击者 != null && 攻击者.角色队伍 == character.队伍.玩家 && !目标是玩家)
        {
            float 冰霜对冻结增伤 = 冰霜巨人套装.获取对冻结增伤(攻击者, 目标);
            if (冰霜对冻结增伤 > 0f)
            {
                最终伤害 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * (1f + 冰霜对冻结增伤)));
            }
        }

        //七圣诅咒-棍花乱舞：受到怪物远程伤害时尝试棍花反弹。
        if (目标是玩家 && 伤害来源为远程攻击 && 攻击者 != null && 攻击者.角色队伍 == character.队伍.怪物)
        {
            // The staff-flourish reflect needs at least one piece of the set and a ranged monster
            // hit. A successful reflect cancels the whole hit.
            if (目标.套装层 != null && 目标.套装层.大圣 != null && 目标.套装层.大圣.套装件数 >= 1)
            {
                if (目标.套装层.大圣.尝试棍花反弹(攻击者, 最终伤害))
                {
                    return 0L;
                }
            }
        }

        // ☯东方神话-气功卷轴：免疫伤害
        if (副手词条管理器.Instance != null && 副手词条管理器.Instance.是否气功卷轴免疫(目标))
        {
            // Unlike the player checks above, this immunity has no team check, so any target that
            // the manager reports as immune takes nothing.
            return 0L;
        }

        // 挑战BOSS出生保护期：非传奇BOSS怪物在保护期内免疫伤害
        Monster 目标怪物 = 目标.GetComponent<Monster>();
        // The spawn protection compares against Time.time, so it depends on the time scale.
        // Legendary bosses are excluded even inside the window.
        if (目标怪物 != null && !目标怪物.是传奇BOSS && 目标.挑战BOSS出生保护到期时间 > Time.time)
        {
            return 0L;
        }

        // ☯烙印词条"愚者降智"：怪物攻击伤害按比例降低。
        if (攻击者 != null && 攻击者.角色队伍 == character.队伍.怪物)
        {
            float 降智比例 = 攻击者.获取愚者降智伤害降低比例();
            if (降智比例 > 0f)
            {
                最终伤害 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * (1f - 降智比例)));
            }
        }

        // 分流规则：怪物侧 -> 玩家 的直接受伤才进入玩家侧减伤。
        bool 对玩家受伤走受怪物减伤 = 攻击者 != null &&
                        (攻击者.角色队伍 == character.队伍.怪物 ||
                         (攻击者.GetComponent<Monster>() != null && !(攻击者.类型 == character.角色类型.宠物)));

        if (对玩家应用减伤 && 目标是玩家 && 对玩家受伤走受怪物减伤)
        {
            // This passes no crit, effects on and a full coefficient. The reduction is skipped
            // when the caller has already reduced the damage and passes 对玩家应用减伤 false.
            最终伤害 = 应用玩家侧受伤减免(目标, 最终伤害, 攻击者, false, true, 1f);
            if (最终伤害 <= 0L)
            {
                return 0L;
            }
        }

        // 词条：振金盾——承受伤害减少10%，该10%累计到“振金盾吸收量”
        if (目标是玩家 && 目标.获取最高数值词条("词条_振金盾") != null)
        {
            // The absorbed amount is rounded down. For example, 999 damage absorbs 99 and lets 900
            // through, while any damage below 10 absorbs nothing.
            long 振金盾吸收 = Math.Max(0L, (long)Math.Floor(最终伤害 * 0.10));
            if (振金盾吸收 > 0L)
            {
                最终伤害 -= 振金盾吸收;
                目标.振金盾累积吸收伤害 += 振金盾吸收;
            }
        }

        // 玩家受击间隔保护：按怪物与玩家的等级差限制单次最大承受伤害（按最大生命值比例），并进入受击间隔。
        if (目标是玩家 && 对玩家受伤走受怪物减伤)
        {
            bool 是镜世界敌人 = 镜世界镜像.是镜世界敌人(攻击者);

            // Mirror-world enemies use their own timer, so hits from mirror enemies and from
            // normal monsters don't block each other. During the interval the hit returns 0.
            if (是镜世界敌人)
            {
                if (Time.time < 目标.镜世界下次可受击时间)
                {
                    return 0L;
                }
            }
            else
            {
                if (Time.time < 目标.玩家下次可受击时间)
                {
                    return 0L;
                }
            }

            if (目标.true_maxHP > 0L)
            {
                // The cap comes from the monster level minus the player level. A gap of 50 or less
                // gives 20% of max HP, 100 or less gives 50%, and larger gaps use the two
                // constants. A negative gap also falls into the 20% tier. Mirror images use their
                // own ratio whatever the level.
                int 怪物等级 = 攻击者.level;
                int 玩家等级 = 目标.level;
                int 等级差 = 怪物等级 - 玩家等级;
                float 最大承受比例 = -1f;

                if (攻击者.是镜世界镜像)
                {
                    最大承受比例 = 玩家受击上限比例_镜世界镜像;
                }
                else if (等级差 <= 50)
                {
                    最大承受比例 = 0.2f;
                }
                else if (等级差 <= 100)
                {
                    最大承受比例 = 0.5f;
                }
                else if (等级差 <= 200)
                {
                    最大承受比例 = 玩家受击上限比例_高100至200级;
                }
                else
                {
                    最大承受比例 = 玩家受击上限比例_高200级以上;
                }

                if (最大承受比例 > 0f)
                {
                    // The cap is rounded up with a floor of 1. For example, with 10000 max HP and
                    // a gap of 30, the cap is 2000.
                    long 最大承受伤害 = Math.Max(1L, (long)Math.Ceiling(目标.true_maxHP * 最大承受比例));
                    if (最终伤害 > 最大承受伤害)
                    {
                        最终伤害 = 最大承受伤害;
                    }
                }
            }
            // The interval starts even when the hit was capped. Mirror enemies use a fixed 0.5 s,
            // and other monsters use 玩家受击最小间隔秒.
            if (是镜世界敌人)
            {
                目标.镜世界下次可受击时间 = Time.time + 0.5f;
            }
            else
            {
                目标.玩家下次可受击时间 = Time.time + 玩家受击最小间隔秒;
            }
        }

        // 奉献词条转移：玩家受伤前，把部分伤害转移到队伍中“带奉献词条且属性增伤百分比最高”的其他角色。
        if (!_正在处理奉献转移 && 目标是玩家 && 最终伤害 > 0L && 层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            // 选出携带奉献词条的最强者（不含目标自己）；无人携带则无落点
            character 奉献承伤者 = null;
            float 奉献转移比例 = 0f;
            // Candidates come from the children of 玩家层, skipping the target, the dead and anyone
            // at zero HP. A strict comparison means that on a tie the first child keeps the role.
            for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
            {
                character candidate = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
                if (candidate == null || candidate == 目标 || candidate.状态 == 角色状态.死亡 || candidate.true_hp <= 0L) continue;
                词条base 奉献词条 = candidate.获取最高数值词条("词条_奉献");
                if (奉献词条 == null) continue;
                if (奉献词条.属性增伤百分比 > 奉献转移比例)
                {
                    奉献转移比例 = 奉献词条.属性增伤百分比;
                    奉献承伤者 = candidate;
                }
            }

            if (奉献承伤者 != null && 奉献转移比例 > 0f)
            {
                // The ratio is capped at 1. For example, a ratio of 0.3 on 1000 damage moves 300
                // to the carrier and leaves 700 on the target.
                奉献转移比例 = Mathf.Clamp01(奉献转移比例);
                long 转移伤害 = 安全四舍五入到Long(最终伤害 * 奉献转移比例);
                if (转移伤害 > 0L)
                {
                    _正在处理奉献转移 = true;
                    try
                    {
                        最终伤害 -= 转移伤害;

                        // 转移伤害经承伤者护甲减伤，并限制在其最大生命值的50%以内；承伤者侧保留护盾优先级。
                        long 承伤者侧转移伤害 = 计算护甲减伤后伤害(奉献承伤者, 转移伤害, 防御公式默认k, -1f, null);
                        if (奉献承伤者.true_maxHP > 0L)
                        {
                            long 最大转移承受伤害 = Math.Max(1L, (long)Math.Ceiling(奉献承伤者.true_maxHP * 0.5f));
                            if (承伤者侧转移伤害 > 最大转移承受伤害)
                                承伤者侧转移伤害 = 最大转移承受伤害;
                        }
                        long 实伤转入 = Math.Max(0L, 承伤者侧转移伤害);
                        if (实伤转入 > 0L)
                        {
                            // The talent shield absorbs first and true_护盾 absorbs next. Only the
                            // remainder reaches 扣除生命值, which scales it again by 0.83.
                            TalentShieldTracker 转入盾 = 奉献承伤者.GetComponent<TalentShieldTracker>();
                            if (转入盾 != null)
                            {
                                转入盾.AbsorbShield(ref 实伤转入);
                            }

                            if (奉献承伤者.true_护盾 > 0L)
                            {
                                if (实伤转入 >= 奉献承伤者.true_护盾)
                                {
                                    实伤转入 -= 奉献承伤者.true_护盾;
                                    奉献承伤者.true_护盾 = 0L;
                                }
                                else
                                {
                                    奉献承伤者.true_护盾 -= 实伤转入;
                                    实伤转入 = 0L;
                                }
                            }

                            // 走承伤者完整受伤管线
                            奉献承伤者.扣除生命值(实伤转入, 攻击者);
                        }
                    }
                    finally
                    {
                        // The flag is cleared in finally, so an exception during the transfer
                        // doesn't leave later hits unable to transfer.
                        _正在处理奉献转移 = false;
                    }
                }
            }
        }


        // This scene step only applies when a player-team attacker hits a monster-team target that
        // still takes positive damage.
        if (最终伤害 > 0L && 目标.角色队伍 == character.队伍.怪物 && 攻击者 != null && 攻击者.角色队伍 == character.队伍.玩家)
        {
            var 战斗画面Instance = 层级.Instance?.战斗画面?.GetComponent<战斗画面>();
            if (战斗画面Instance != null &&
                (战斗画面Instance.当前场景 == 战斗画面.场景.创世塔 || 战斗画面Instance.当前场景 == 战斗画面.场景.规则神殿 || 战斗画面Instance.当前场景 == 战斗画面.场景.镜世界))
            {
                // 创世塔/规则神殿/镜世界：玩家对怪物伤害按20%结算，并按难度与层数限制单次伤害占最大生命的比例
                最终伤害 = Math.Max(1L, 安全四舍五入到Long(最终伤害 * 0.2f));
                int 塔难度 = 战斗画面Instance.当前场景难度;
                int 塔层数 = 战斗画面Instance.当前层数;
                float 震荡比例 = 0f;
                if (塔难度 >= 6 && 塔层数 >= 5000)
                {
                    震荡比例 = 0.05f;
                }
                else if (塔难度 >= 6 && 塔层数 >= 3000)
                {
                    震荡比例 = 0.1f;
                }
                else if (塔难度 >= 6 || 塔层数 >= 2000)
                {
                    震荡比例 = 1f / 6f;
                }
                else if (塔难度 >= 5 || 塔层数 >= 1000)
                {
                    震荡比例 = 1f / 3f;
                }

                if (震荡比例 > 0f)
                {
                    long 目标最大生命 = Math.Max(1L, 目标.获取有效最大生命());
                    // For example, 50000 raw damage becomes 10000, and against 30000 effective max
                    // life at a 1/3 ratio the cap is also 10000.
                    long 震荡震幅 = Math.Max(1L, 安全四舍五入到Long(目标最大生命 * 震荡比例));
                    if (最终伤害 > 震荡震幅)
                    {
                        最终伤害 = 震荡震幅;
                    }
                }
            }
        }

        // 非BOSS怪物的受击间隔限制（调用方可跳过）
        if (!跳过目标受击间隔 && 最终伤害 > 0L && 目标.角色队伍 == character.队伍.怪物 && 目标.类型 != character.角色类型.BOSS)
        {
            // Non-boss monsters ignore further hits for 0.2 s after taking damage, unless the
            // caller asks to skip this.
            if (Time.time < 目标.创世塔怪物下次可受击时间)
            {
                return 0L;
            }
            if (最终伤害 > 0L)
            {
                目标.创世塔怪物下次可受击时间 = Time.time + 0.2f;
            }
        }

        // 传奇BOSS受击间隔限制：召唤物伤害减半、极境全局减伤，单次伤害上限为最大生命的5%
        if (目标.类型 == character.角色类型.BOSS)
        {
            Monster 目标BOSS怪物 = 目标.GetComponent<Monster>();
            传奇BOSS基类 目标传奇BOSS = 目标BOSS怪物 != null ? 目标BOSS怪物.GetComponent<传奇BOSS基类>() : null;
            // A boss counts as legendary through either the 是传奇BOSS flag or a 传奇BOSS基类 component.
            // The summon halving and the 极境 reduction need the component.
            if (目标BOSS怪物 != null && (目标BOSS怪物.是传奇BOSS || 目标传奇BOSS != null))
            {
                if (!跳过目标受击间隔 && Time.time < 目标.传奇BOSS下次可受击时间)
                {
                    return 0L;
                }
                if (目标传奇BOSS != null && 攻击者 != null && 攻击者.角色队伍 == character.队伍.玩家)
                {
                    if (是玩家召唤物攻击者(攻击者))
                    {
                        // 召唤/宠物伤害减半
                        最终伤害 = Math.Max(1L, 安全四舍五入到Long(最终伤害 * 0.5f));
                    }

                    if (目标传奇BOSS.极境全局减伤比例 > 0f)
                    {
                        float 减免比例 = Mathf.Clamp01(目标传奇BOSS.极境全局减伤比例);
                        // Both the summon and 极境 steps keep a minimum of 1, so a hit that got this
                        // far never drops to 0 here.
                        最终伤害 = Math.Max(1L, 安全四舍五入到Long(最终伤害 * (1f - 减免比例)));
                    }
                }

                // 单次受击上限=最大生命值的5%
                long 单次受击硬下限 = (long)Math.Ceiling(Math.Max(1L, 目标.获取有效最大生命()) * 0.05);
                long 硬门前伤害 = Math.Max(1L, 单次受击硬下限);
                if (最终伤害 > 硬门前伤害)
                {
                    最终伤害 = 硬门前伤害;
                }

                if (!跳过目标受击间隔 && 最终伤害 > 0L)
                {
                    // The boss interval is only set when it is not skipped. A skipped hit neither
                    // waits for the timer nor restarts it.
                    目标.传奇BOSS下次可受击时间 = Time.time + 0.2f;
                }
            }
        }
        // Only hits that run the whole chain pass through 压缩大数伤害精度. The early returns skip it.
        return 压缩大数伤害精度(最终伤害, 目标);
    }

    /// <summary>
    /// Counts the attacker as a player summon if it is a pet, has a player-team 宠物主人, or is a
    /// Monster whose 主人 is on the player team.
    /// </summary>
    private static bool 是玩家召唤物攻击者(character 攻击者)
    {
        if (攻击者 == null)
        {
            return false;
        }

        if (攻击者.类型 == character.角色类型.宠物)
        {
            return true;
        }

        if (攻击者.宠物主人 != null && 攻击者.宠物主人.角色队伍 == character.队伍.玩家)
        {
            return true;
        }

        Monster 攻击者怪物 = 攻击者.GetComponent<Monster>();
        if (攻击者怪物 != null && 攻击者怪物.主人 != null && 攻击者怪物.主人.角色队伍 == character.队伍.玩家)
        {
            return true;
        }

        return false;
    }

    // 兼容封装：历史 int 路径会先进入 int64 主路径，再压缩为调用方已有的返回类型。
    public static int 结算最终受击伤害(character 目标, int 原始伤害, character 攻击者 = null, bool 对玩家应用减伤 = true, bool 伤害来源为远程攻击 = false, bool 跳过目标受击间隔 = false)
    {
        // Passes true for the attacker bonus, which the int signature cannot switch off.
        return ClampToIntSafe(结算最终受击伤害(目标, (long)原始伤害, 攻击者, 对玩家应用减伤, true, 伤害来源为远程攻击, 跳过目标受击间隔));
    }

    /// <summary>
    /// 统一 character 真源伤害写入入口：先折算直伤，再走生命扣除并让血条读取真源数值。
    /// </summary>
    public void 扣除生命值(long 原始伤害, character 攻击者 = null)
    {
        // Direct writes check the 立棍 immunity themselves, so callers that bypass settlement still
        // respect it.
        if (原始伤害 <= 0)
        {
            return;
        }

        // 七圣诅咒：玩家使用"立棍"时免疫受到的伤害
        if (this.类型 == 角色类型.玩家)
        {
            if (this.套装层 != null && this.套装层.大圣 != null && this.套装层.大圣.立棍免伤())
            {
                return;
            }
        }

        // 直伤：按83%折算后扣除生命。
        long 二十直伤触发伤害 = Math.Max(1L, 安全四舍五入到Long(原始伤害 * 0.83f));
        二十直伤触发伤害 = Math.Max(1L, 压缩大数伤害精度(二十直伤触发伤害, this));
        true_hp -= 二十直伤触发伤害;

        if (二十直伤触发伤害 > 0L && 攻击者 != null)
        {
            伤害统计工具.记录伤害(
                攻击者,
                this,
                二十直伤触发伤害,
                "扣除生命值"
            );
        }

        // Health is clamped at 0, and the killer is only recorded when an attacker is known.
        if (true_hp <= 0)
        {
            true_hp = 0;
            if (攻击者 != null)
            {
                凶手 = 攻击者;
            }
        }

        // For a player, if 尝试触发吞鬼 returns true and HP is still positive, only the hurt tint plays
        // and 七分熟 is skipped. Otherwise a player at zero HP falls through to death.
        if (this.类型 == 角色类型.玩家 && 东方神话效果辅助.尝试触发吞鬼(this) && true_hp > 0)
        {
            开始受伤();
            return;
        }

        if (true_hp <= 0)
        {
            开始死亡();
        }
        else
        {
            镜世界词条辅助.尝试触发七分熟(this);
            开始受伤();
        }
    }

    public void 扣除生命值(int 原始伤害, character 攻击者 = null)
    {
        扣除生命值((long)原始伤害, 攻击者);
    }

    /// <summary>
    /// 表：百分比属性値标准算例
    /// - ≤0：不生效
    /// - 0~10：直接按小数算
    /// - ＞10：按×100折小数算（如 5000→50）
    /// </summary>
    public static float 标准化百分比属性(float 数值)
    {
        // Uses the same rule as the crit damage normalizer after its own guard.
        if (float.IsNaN(数值) || float.IsInfinity(数值) || 数值 <= 0f)
        {
            return 0f;
        }
        return 标准化暴击伤害加成(数值);
    }

    public static float 标准化暴击概率(float 数值)
    {
        if (float.IsNaN(数值) || float.IsInfinity(数值) || 数值 <= 0f)
        {
            return 0f;
        }
        // Values above 10 are read as percentages. For example, 25 becomes 0.25, while 8 stays 8
        // and 0 or NaN becomes 0.
        return 数值 > 10f ? (数值 / 100f) : 数值;
    }

    public static float 标准化暴击伤害加成(float 数值)
    {
        if (float.IsNaN(数值) || float.IsInfinity(数值) || 数值 <= 0f)
        {
            return 0f;
        }
        return 数值 > 10f ? (数值 / 100f) : 数值;
    }

    public static float 计算实际暴击概率(float 基础暴击概率, float 额外暴击概率 = 0f)
    {
        float 实际暴击概率 = 基础暴击概率 + 额外暴击概率;
        return Mathf.Max(0f, 实际暴击概率);
    }

    public static float 计算暴击率溢出加成(float 总暴击概率, float 转化系数 = 4f)
    {
        // Only the part of the normalized rate above 1 counts. For example, a total of 1.2 or 120
        // gives 0.2 times 4, which is 0.8.
        return Mathf.Max(0f, 标准化暴击概率(总暴击概率) - 1f) * Mathf.Max(0f, 转化系数);
    }

    public static float 计算冷却缩减溢出值(float 总冷却缩减, float 上限 = 0.7f)
    {
        return Mathf.Max(0f, 总冷却缩减 - Mathf.Max(0f, 上限));
    }

    public static float 计算闪避率溢出值(float 总闪避率, float 上限 = 0.7f)
    {
        return Mathf.Max(0f, 总闪避率 - Mathf.Max(0f, 上限));
    }

    public static float 计算冷却溢出伤害加成(float 总冷却缩减, float 每10百分比转伤害 = 0.01f, float 上限 = 0.7f)
    {
        // Each 10 percentage points above the cap converts at the given rate. For example, 0.9
        // cooldown reduction with a 0.7 cap gives 0.2 times 10 times 0.01, which is 0.02.
        return 计算冷却缩减溢出值(总冷却缩减, 上限) * 10f * Mathf.Max(0f, 每10百分比转伤害);
    }

    public static float 计算闪避溢出免伤(float 总闪避率, float 每10百分比转免伤 = 0.01f, float 上限 = 0.7f, float 最大免伤 = 0.45f)
    {
        // Dodge uses the same conversion, then clamps the result to the maximum reduction, 0.45 by
        // default.
        return Mathf.Clamp(计算闪避率溢出值(总闪避率, 上限) * 10f * Mathf.Max(0f, 每10百分比转免伤), 0f, Mathf.Max(0f, 最大免伤));
    }

    public static float 计算暴击倍率(float 暴击伤害加成, float 额外暴击伤害加成 = 0f, float 暴击率溢出加成 = 0f)
    {
        float 角色暴击倍率 = 暴击伤害加成;
        if (float.IsNaN(角色暴击倍率) || float.IsInfinity(角色暴击倍率))
        {
            角色暴击倍率 = 0f;
        }

        // The base multiplier is 1 plus the bonus, with a floor of 1.5. For example, a bonus of
        // 0.3 gives 1.5 and a bonus of 2 gives 3. Only the two extra terms are normalized.
        角色暴击倍率 = Mathf.Max(1.5f, 1f + 角色暴击倍率);
        float 额外暴击倍率 = 标准化暴击伤害加成(额外暴击伤害加成) + 标准化暴击伤害加成(暴击率溢出加成);
        return 角色暴击倍率 + 额外暴击倍率;
    }

    /// <summary>
    /// 表：暴输伤
    /// 公式：梯度爆抗 = 0.05 + max(0, floor((爆伤 - 1 - 19) / 10)) * 0.07，当值边界应为 0.05/0.12/0.19/…
    /// </summary>
    public static float 计算梯度爆抗(float 暴击倍率)
    {
        if (float.IsNaN(暴击倍率) || float.IsInfinity(暴击倍率) || 暴击倍率 <= 1f)
        {
            return 0f;
        }

        // For example, a multiplier of 20 gives a level of 19 and 0.05, 30 gives 0.12, and
        // anything below 20 gives 0. The 0.9 cap applies from a multiplier of 150 up.
        float 爆伤挡位 = Mathf.Max(0f, 暴击倍率 - 1f);
        if (爆伤挡位 < 19f)
        {
            return 0f;
        }

        int 额外档位 = Mathf.FloorToInt((爆伤挡位 - 19f) / 10f);
        float 梯度爆抗 = 0.05f + Mathf.Max(0, 额外档位) * 0.07f;
        return Mathf.Min(0.9f, 梯度爆抗);
    }

    public static long 应用玩家侧受伤减免(character 目标, long 原始伤害, character 攻击者 = null, bool 是否暴击 = false, bool 播放特效 = false, float 生效系数 = 1f)
    {
        // Reductions add into one signed sum, where negative means less damage. 触发减免 only decides
        // whether the barrier effect plays.
        long 最终伤害 = Math.Max(0L, 原始伤害);
        bool 目标是玩家 = 目标 != null && (目标.角色队伍 == 队伍.玩家 || 目标.类型 == 角色类型.玩家);
        if (目标 == null || 最终伤害 <= 0L || !目标是玩家)
        {
            return 最终伤害;
        }

        float 生效比例 = Mathf.Clamp01(生效系数);
        if (生效比例 <= 0f)
        {
            return 最终伤害;
        }

        float 减免有效位数 = 0f;
        bool 触发减免 = false;

        List<词条base> 装备词条 = 目标.获取所有装备词条();
        if (装备词条 != null)
        {
            foreach (var 词条 in 装备词条)
            {
                if (词条 == null || 词条.类型 != 词条base.词条类型.特殊效果)
                {
                    continue;
                }

                // 生命之链 and 血之契约 change the sum without flagging the effect. 血之契约 adds to the sum,
                // so it raises damage.
                switch (词条.词条名称)
                {
                    case "词条_铁壁":
                        if (!是否暴击) break;
                        减免有效位数 -= 词条.自定义浮点一;
                        触发减免 = true;
                        break;
                    case "词条_坚韧":
                        减免有效位数 -= 词条.属性增伤百分比;
                        触发减免 = true;
                        break;
                    case "词条_生命之链":
                        减免有效位数 -= 词条.属性增伤百分比;
                        break;
                    case "词条_血之契约":
                        减免有效位数 += 词条.自定义浮点一;
                        break;
                    case "词条_嘲讽光环":
                        减免有效位数 -= 词条.属性增伤百分比;
                        触发减免 = true;
                        break;
                    case "词条_觉悟":
                        // 觉悟 applies below 60% current-to-max HP, so a target with zero max HP
                        // never gets it.
                        if (目标.true_maxHP > 0L && (float)目标.true_hp / (float)目标.true_maxHP < 0.6f)
                        {
                            减免有效位数 -= 词条.属性增伤百分比;
                            触发减免 = true;
                        }
                        break;
                }
            }
        }

        float 队友团队减伤 = 目标.获取来自队友的团队减伤总和();
        if (队友团队减伤 > 0f)
        {
            减免有效位数 -= 队友团队减伤;
            触发减免 = true;
        }

        // This talent block also encloses all of the TalentEffectHelper reductions, so none of
        // them apply when 天赋管理器.Instance is null.
        if (天赋管理器.Instance != null)
        {
            if (目标.魔法盾)
            {
                float 冰之屏障减伤 = 天赋管理器.Instance.获取天赋浮点加成(目标, "node_36_mage_ice_barrier");
                float 护盾技能减伤 = 0f;
                if (目标.战技 != null && 目标.战技.技能名 == "魔法护盾")
                {
                    // The shield skill gives 1.5% per level, capped at 60%, and its total with ice
                    // barrier is capped at 90%.
                    护盾技能减伤 = Mathf.Min(目标.战技.等级 * 0.015f, 0.6f);
                }
                float 总冰之屏障减伤 = Mathf.Min(冰之屏障减伤 + 护盾技能减伤, 0.9f);
                if (总冰之屏障减伤 > 0f)
                {
                    减免有效位数 -= 总冰之屏障减伤;
                    触发减免 = true;
                }
            }

        float 神佑减伤 = TalentEffectHelper.获取神佑减伤(目标);
        float 灵魂链接减伤 = TalentEffectHelper.获取灵魂链接减伤(目标);
        float 神迹减伤 = TalentEffectHelper.获取神迹减伤(目标);
        float 稳定配方受伤减免 = TalentEffectHelper.获取稳定配方受伤减免(目标);
        float 系统升级减伤 = TalentEffectHelper.获取系统升级减伤(目标);
        float 金钟罩减伤 = TalentEffectHelper.获取金钟罩减伤(目标);
        float 破釜沉舟减伤 = 目标.剑刃风暴状态
            ? 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(目标, "war_cyclone_guard")
            : 0f;

        减免有效位数 -= 神佑减伤;
        减免有效位数 -= 灵魂链接减伤;
        减免有效位数 -= 神迹减伤;
        减免有效位数 -= 稳定配方受伤减免;
        减免有效位数 -= 系统升级减伤;
        减免有效位数 -= 金钟罩减伤;
        减免有效位数 -= 破釜沉舟减伤;

        if (神佑减伤 > 0f || 灵魂链接减伤 > 0f || 神迹减伤 > 0f ||
            稳定配方受伤减免 > 0f || 系统升级减伤 > 0f || 金钟罩减伤 > 0f || 破釜沉舟减伤 > 0f)
        {
            触发减免 = true;
        }
        }

        if (目标.神圣护甲减伤 > 0f)
        {
            减免有效位数 -= 目标.神圣护甲减伤;
            触发减免 = true;
        }

        // 死神掌握：受到伤害的减免
        float 亡灵统治减免 = 获取死神掌握减伤(目标);
        if (亡灵统治减免 > 0f)
        {
            减免有效位数 -= 亡灵统治减免;
            触发减免 = true;
        }

        // 幻影转移：转移激活时附带受伤减免。
        float 幻影转移减伤 = 幻化效果辅助.获取幻影转移减伤倍率(目标);
        // The phantom helper returns a damage multiplier, so 0.8 adds 0.2 of reduction.
        if (幻影转移减伤 < 1f)
        {
            减免有效位数 -= (1f - 幻影转移减伤);
            触发减免 = true;
        }

        if (攻击者 != null && 攻击者.角色队伍 == 队伍.怪物)
        {
            float 守护姿态减伤 = TalentEffectHelper.获取守护姿态减伤(攻击者, 目标);
            if (守护姿态减伤 > 0f)
            {
                减免有效位数 -= 守护姿态减伤;
                触发减免 = true;
            }
        }

        // The raw dodge rate is used when it is positive, and the current rate otherwise.
        float 闪避免伤 = 计算闪避溢出免伤((目标.true_原始闪避率 > 0f ? 目标.true_原始闪避率 : 目标.true_闪避率), 0.01f, 0.7f, 0.45f);
        if (闪避免伤 > 0) { 减免有效位数 -= 闪避免伤; 触发减免 = true; }

        // 统一施加生效系数
        减免有效位数 *= 生效比例;

        // 合并后再一次性施加（加权），并保留 10% 底线
        if (!Mathf.Approximately(减免有效位数, 0f))
        {
            long 减伤下限 = Math.Max(0L, 安全四舍五入到Long(最终伤害 * 0.1f));
            // Everything is applied at once with a floor of 10% of the input. For example, 1000
            // with a sum of -0.95 would give 50, which is raised to 100. Two 30% reductions add to
            // 40% of the damage rather than multiplying.
            最终伤害 = Math.Max(减伤下限, 安全四舍五入到Long(最终伤害 + 最终伤害 * 减免有效位数));
        }

        if (播放特效 && 触发减免)
        {
            AffixVFXHelper.播放减伤屏障特效(目标.transform.position);
        }

        return Math.Max(0L, 最终伤害);
    }

    public static int 应用玩家侧受伤减免(character 目标, int 原始伤害, character 攻击者 = null, bool 是否暴击 = false, bool 播放特效 = false, float 生效系数 = 1f)
    {
        return ClampToIntSafe(应用玩家侧受伤减免(目标, (long)原始伤害, 攻击者, 是否暴击, 播放特效, 生效系数));
    }

    private static float 获取死神掌握减伤(character 目标)
    {
        if (目标 == null || 目标.技能表 == null)
        {
            return 0f;
        }

        死亡之握 死亡之握技能 = 目标.获取死亡之握缓存();
        if (死亡之握技能 == null)
        {
            return 0f;
        }

        // The skill's percentage is clamped to 0 through 1 so it can't push the sum beyond full
        // reduction.
        return Mathf.Clamp01(死亡之握技能.获取当前减伤百分比());
    }

    private 死亡之握 获取死亡之握缓存()
    {
        // The cache is keyed on the skill child count, with -1 when there is no skill table. A
        // found skill is reused until the count changes. A miss is retried only after 30 frames.
        int 技能数量 = this.技能表 != null ? this.技能表.childCount : -1;
        if (_死亡之握缓存已查找 &&
            _死亡之握缓存技能数量 == 技能数量)
        {
            if (_死亡之握缓存 != null)
            {
                return _死亡之握缓存;
            }

            // 负缓存延迟重试：避免每帧重复 GetComponentInChildren
            if (Time.frameCount - _死亡之握缓存查找帧 < 30)
            {
                return null;
            }
        }

        _死亡之握缓存已查找 = true;
        _死亡之握缓存技能数量 = 技能数量;
        _死亡之握缓存查找帧 = Time.frameCount;
        _死亡之握缓存 = this.技能表 != null
            ? this.技能表.GetComponentInChildren<死亡之握>(true)
            : null;

        return _死亡之握缓存;
    }

    public bool 处于强制位移锁定()
    {
        return Time.time < _强制位移锁定结束时间;
    }

    public void 施加强制位移锁定(float 持续时间)
    {
        // A new lock can only extend the current end time, never shorten it, and lasts at least
        // 0.01 s.
        _强制位移锁定结束时间 = Mathf.Max(_强制位移锁定结束时间, Time.time + Mathf.Max(0.01f, 持续时间));
    }

    private void 清除死亡之握缓存()
    {
        // Clears the cache flag so the next lookup searches again whatever the child count.
        _死亡之握缓存已查找 = false;
        _死亡之握缓存技能数量 = -1;
        _死亡之握缓存查找帧 = -9999;
        _死亡之握缓存 = null;
    }

    /// <summary>
    /// 玩家受到传奇BOSS机制伤害的统一受击结算。
    /// 规则：玩家目标先按护甲/受伤减免/装备免伤处理可减伤部分，再走最终受击结算。
    /// </summary>
    public static long 结算传奇BOSS机制受击伤害(
    character 目标,
    long 原始伤害,
    character 攻击者 = null,
    bool 播放减伤特效 = true,
    float 防御k = 150f,
    float 最低伤害比例 = -1f)
    {
        long 最终伤害 = Math.Max(0L, 原始伤害);
        if (目标 == null || 最终伤害 <= 0L)
        {
            return 最终伤害;
        }

        // 玩家目标：10% 伤害不吃减伤，其余走护甲减伤、玩家侧受伤减免与装备免伤；其他目标直接走最终结算。
        if (目标.角色队伍 == 队伍.玩家 && 攻击者 != null && 攻击者.角色队伍 == 队伍.怪物)
        {
            // The 10% share is rounded up. For example, 1000 damage keeps 100 fixed and sends 900
            // through armor, player reduction and equipment.
            long 软上限 = Math.Max(0L, (long)Math.Ceiling(最终伤害 * 0.1)); // 固定10%伤害不吃减伤
            long 可吃减伤伤害 = Math.Max(0L, 最终伤害 - 软上限);

            可吃减伤伤害 = 计算护甲减伤后伤害(目标, 可吃减伤伤害, 防御k, 最低伤害比例, null);
            可吃减伤伤害 = 应用玩家侧受伤减免(目标, 可吃减伤伤害, 攻击者, false, 播放减伤特效, 1f);
            可吃减伤伤害 = 应用机制伤害装备免伤(目标, 可吃减伤伤害);
            最终伤害 = Math.Max(0L, 软上限 + 可吃减伤伤害);
        }

        // Passes false for player reduction because it was already applied above. This keeps a
        // player from being reduced twice.
        return 结算最终受击伤害(目标, 最终伤害, 攻击者, false, true, false, false);
    }

    public static int 结算传奇BOSS机制受击伤害(
    character 目标,
    int 原始伤害,
    character 攻击者 = null,
    bool 播放减伤特效 = true,
    float 防御k = 150f,
    float 最低伤害比例 = -1f)
    {
        return ClampToIntSafe(结算传奇BOSS机制受击伤害(目标, (long)原始伤害, 攻击者, 播放减伤特效, 防御k, 最低伤害比例));
    }

    private static long 应用机制伤害装备免伤(character 目标, long 原始伤害)
    {
        long 最终伤害 = Math.Max(0L, 原始伤害);
        if (目标 == null || 最终伤害 <= 0)
        {
            return 最终伤害;
        }

        float 倍率 = 1f;

        var 副手管理器 = 副手词条管理器.Instance;
        if (副手管理器 != null)
        {
            // The 钢铁壁垒 reduction counts at half strength. For example, 0.4 takes the rate from 1
            // to 0.8.
            倍率 -= Mathf.Clamp01(副手管理器.检查钢铁壁垒_减伤(目标)) * 0.5f;
        }

        var 饰品管理器 = 饰品词条管理器.Instance;
        if (饰品管理器 != null)
        {
            // A 大地之心 value of 1 leaves the rate unchanged, and lower values cut it, down to half
            // at 0. For example, 0.6 multiplies the rate by 0.8.
            float 大地之心减伤 = 1f - Mathf.Clamp01(饰品管理器.检查大地之心(目标));
            float 饰品百分比减伤 = 大地之心减伤;
            倍率 *= (1f - 饰品百分比减伤 * 0.5f);
        }

        // The rate is clamped to the range 0.1 through 10 before it is applied.
        倍率 = Mathf.Clamp(倍率, 0.1f, 10f);
        return Math.Max(0L, 安全四舍五入到Long(最终伤害 * 倍率));
    }

    // 护盾先吸收（天赋护盾、再角色护盾），剩余伤害返回
    public static long 应用护盾吸收(character 目标, long 原始伤害)
    {
        long 最终伤害 = Math.Max(0L, 原始伤害);
        if (目标 == null || 最终伤害 <= 0)
        {
            return 最终伤害;
        }

        TalentShieldTracker 信心盾跟踪器 = 目标.GetComponent<TalentShieldTracker>();
        if (信心盾跟踪器 != null)
        {
            // The talent shield absorbs before 真护盾, and whatever is left is returned unchanged.
            信心盾跟踪器.AbsorbShield(ref 最终伤害);
        }

        if (目标.true_护盾 > 0L)
        {
            if (最终伤害 >= 目标.true_护盾)
            {
                最终伤害 -= 目标.true_护盾;
                目标.true_护盾 = 0L;
            }
            else
            {
                目标.true_护盾 -= 最终伤害;
                最终伤害 = 0L;
            }
        }

        if (最终伤害 <= 0L)
        {
            return 0L;
        }

        return 最终伤害;
    }

    // int 重载保留给尚未完整 int64 化的旧调用方；新伤害路径应改传 long。
    public static int 应用护盾吸收(character 目标, int 原始伤害)
    {
        return ClampToIntSafe(应用护盾吸收(目标, (long)原始伤害));
    }

    public static float 计算爆抗后暴击倍率(character 目标, float 暴击倍率)
    {
        if (目标 == null)
        {
            return 暴击倍率;
        }

        float 梯度爆抗 = 计算梯度爆抗(暴击倍率);
        Monster 怪物 = 目标 as Monster;
        // Against a non-legendary Monster the resistance is capped at 0.5.
        if (怪物 != null && !怪物.是传奇BOSS)
        {
            梯度爆抗 = Mathf.Min(0.5f, 梯度爆抗);
        }
        if (梯度爆抗 <= 0f || 暴击倍率 <= 1f)
        {
            return 暴击倍率;
        }

        // Only the part above 1 shrinks. For example, a multiplier of 31 with 0.12 resistance
        // becomes 1 + 30 × 0.88, which is 27.4.
        return 1f + (暴击倍率 - 1f) * (1f - 梯度爆抗);
    }

    public virtual void 开始受伤()
    {
        if (!gameObject.activeInHierarchy || this.状态 == 角色状态.死亡)
        {
            return;
        }

        // A tint that is already running is not restarted, so rapid hits don't extend it.
        if (_正在受击变色)
        {
            return;
        }

        _正在受击变色 = true;
        // The restore deadline uses unscaled time: 0.12 s for SPUM models and 0.2 s otherwise.
        _受击还原时间 = Time.unscaledTime +
            (this.模式 == 动画模式.SPUM ? 0.12f : 0.2f);
        改变颜色(角色颜色.受击);
    }

    private void 清理受击表现()
    {
        if (_受击闪烁协程 != null)
        {
            StopCoroutine(_受击闪烁协程);
            _受击闪烁协程 = null;
        }

        if (_受伤协程 != null)
        {
            StopCoroutine(_受伤协程);
            _受伤协程 = null;
        }

        结束受击变色();
    }

    private void 结束受击变色()
    {
        // The flags are cleared even when GamePlay.Instance is null, in which case only the
        // material restore is skipped.
        _正在受击变色 = false;
        _受击还原时间 = 0f;
        if (GamePlay.Instance != null)
        {
            恢复当前显示材质();
        }
    }

    public System.Collections.IEnumerator 受伤结束()
    {
        开始受伤();

        // The loop ends only once 结束受击变色 or another writer clears _正在受击变色.
        while (_正在受击变色)
        {
            yield return null;
        }

        _受伤协程 = null;
    }
}
