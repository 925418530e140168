/*
 * Recomputes a character's effective true_ stats from its base fields, then layers passive skills,
 * equipment, set bonuses, buildings, talents, equipment affixes, buffs and mirror-world
 * adjustments in a fixed order. Each later step reads values the earlier steps wrote, so
 * reordering the calls inside 刷新被动和装备属性 changes the results. Equipment slot references are rebuilt
 * from the equipment layer before anything is summed. Surplus items in a slot are returned to
 * inventory or parked in a hidden recovery container. Mirror copies keep their pre-refresh health
 * ratio, and a load-time guard can force full HP and MP at the very end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public partial class character : CharacterBase
{
    public void 刷新被动和装备属性()
    {
        // The health and its cap are captured before anything is reset, because the mirror-panel
        // step and the error log at the end compare against the pre-refresh values.
        long 刷新前生命 = true_hp;
        long 刷新前生命上限 = true_maxHP;

        // Slot references must be rebuilt first, since the 增加装备 calls below read the 头盔/武器/…
        // fields that this rebinds.
        同步装备槽位引用();
        技能等级上限 = 计算基础技能等级上限();
        // Every true_ stat is reset from its base field, so bonuses never accumulate across
        // repeated refreshes.
        true_最大物理伤害 = 最大物理伤害;
        true_最大魔法伤害 = 最大魔法伤害;
        true_最小物理伤害 = 最小物理伤害;
        true_最小魔法伤害 = 最小魔法伤害;

        true_防御 = 防御;
        true_移动速度 = 移动速度;
        true_暴击概率 = 暴击概率;
        true_暴击伤害 = 暴击伤害;
        true_闪避率 = 闪避率;

        true_火焰掌握 = 火焰掌握;
        true_冰霜掌握 = 冰霜掌握;
        true_雷电掌握 = 雷电掌握;
        true_神圣掌握 = 神圣掌握;
        true_黑暗掌握 = 黑暗掌握;
        true_毒掌握 = 毒掌握;
        true_宠物掌握 = 宠物掌握;

        true_maxHP = maxhp;
        true_maxMP = maxmp;

        true_吸血 = 吸血;
        true_伤害反弹 = 反弹伤害;
        true_冷却缩减 = 冷却缩减;

        // Base MP regen gets one point per 500 max MP. For example, maxmp 2000 gives +4. The later
        // correction before 以当前生命上限重置扩展层 moves this bonus to the boosted cap.
        true_MP回复 = mp回复 + (int)(true_maxMP / 500);
        true_HP回复 = hp回复;

        // 应用被动技能属性
        if (被动技能)
        {
            增加被动(被动技能);

            // 处理献祭双腿被动效果（移速降为 70% + 8%/级增伤）
            if (被动技能.技能名字 == "献祭双腿")
            {
                // Movement speed becomes 70% of the base. Physical damage scales by 1 + 0.08 ×
                // level, so level 3 multiplies both ends by 1.24.
                true_移动速度 *= 0.7f;
                float 双腿增伤 = 被动技能.等级 * 0.08f;
                true_最大物理伤害 = SafeMulInt(true_最大物理伤害, 1f + 双腿增伤);
                true_最小物理伤害 = SafeMulInt(true_最小物理伤害, 1f + 双腿增伤);
            }

            // 处理献祭灵魂被动效果（8%/级魔攻）
            if (被动技能.技能名字 == "献祭灵魂")
            {
                // Magic damage uses the same 8%-per-level rule. Level 5 gives ×1.4 on both the min
                // and max values.
                float 灵魂增幅 = 被动技能.等级 * 0.08f;
                true_最大魔法伤害 = SafeMulInt(true_最大魔法伤害, 1f + 灵魂增幅);
                true_最小魔法伤害 = SafeMulInt(true_最小魔法伤害, 1f + 灵魂增幅);
            }

            // 处理献祭眼睛被动效果（每级暴伤 +45%）
            if (被动技能.技能名字 == "献祭眼睛")
            {
                // Crit damage is added flat rather than multiplied: level 2 adds 0.9.
                true_暴击伤害 += 被动技能.等级 * 0.45f;
            }

            if (被动技能.技能名字 == "冰霜亲和")
            {
                // Frost mastery gets a flat 15 + 5 × level, so level 2 adds 25.
                true_冰霜掌握 = SafeAddInt(true_冰霜掌握, 15 + 被动技能.等级 * 5);
            }

            if (被动技能.技能名字 == "修理工")
            {
                // HP regen gets a flat 5 + 2 × level.
                true_HP回复 += 5 + 被动技能.等级 * 2;
            }

            if (被动技能.技能名字 == "热情")
            {
                // Cooldown reduction gets (20 + 6 × level)%. Level 5 adds 0.5, and the total is
                // capped at 0.7 further down.
                true_冷却缩减 += (20f + 被动技能.等级 * 6f) / 100f;
            }

        }

        // 应用装备属性
        if (头盔)
        {
            增加装备(头盔);
        }

        if (武器)
        {
            增加装备(武器);
        }

        if (衣服)
        {
            增加装备(衣服);
        }

        if (鞋子)
        {
            增加装备(鞋子);
        }

        if (手套)
        {
            增加装备(手套);
        }

        if (裤子)
        {
            增加装备(裤子);
        }

        if (饰品)
        {
            增加装备(饰品);
        }

        if (副手)
        {
            增加装备(副手);
        }


        // The magician set count is only refreshed in player-panel mode, and only when 套装层
        // actually carries a 套装层 component.
        if (按玩家面板结算 && 套装层 && 套装层.GetComponent<套装层>())
        {
            魔术师套装数量 = 套装层.GetComponent<套装层>().获取套装件数(EquipBase.装备套装.魔术师);
            重置魔术师触发时间(true);
        }

        if (正在入驻 != null)
        {
            匹配入驻();
        }

        // The name is swapped to the mirror's original owner only for the building-bonus call. The
        // building bonus is looked up under that name, and then Cname is restored right away.
        string 镜世界原始角色名 = Cname;
        if (是镜世界镜像 && 镜世界镜像标记 != null && !string.IsNullOrEmpty(镜世界镜像标记.本体名称))
        {
            Cname = 镜世界镜像标记.本体名称;
        }
        家园系统.家园管理器.Instance?.应用角色建筑加成(this);
        Cname = 镜世界原始角色名;
        // Talents are applied after buildings and before the affix snapshot, so affix percentages
        // are computed on a base that already includes them.
        应用天赋加成();
        TalentEffectHelper.应用角色天赋属性(this);
        if (按玩家面板结算)
        {
            List<词条base> 装备词条列表 = 获取所有装备词条();
            // These bases are snapshotted before the loop. Every percentage affix is therefore
            // taken from the same pre-affix value and stacks additively instead of compounding.
            // For example, two 铁壁 affixes of 0.1 sum to 0.2 of the snapshotted defense.
            long 词条防御基础 = true_防御;
            long 词条生命上限基础 = true_maxHP;
            long 词条魔法上限基础 = true_maxMP;
            long 词条物攻基础 = true_最大物理伤害;
            long 词条物攻最小基础 = true_最小物理伤害;
            long 词条魔攻基础 = true_最大魔法伤害;
            long 词条魔攻最小基础 = true_最小魔法伤害;
            long 词条生命回复基础 = true_HP回复;
            long 词条魔法回复基础 = true_MP回复;
            long 词条火系掌握基础 = true_火焰掌握;
            long 词条冰系掌握基础 = true_冰霜掌握;
            long 词条雷系掌握基础 = true_雷电掌握;
            long 词条神系掌握基础 = true_神圣掌握;
            long 词条暗系掌握基础 = true_黑暗掌握;
            long 词条毒系掌握基础 = true_毒掌握;
            long 词条召唤掌握基础 = true_宠物掌握;
            long 词条反弹基础 = true_伤害反弹;
            float 词条移速基础 = true_移动速度;
            float 词条防御百分比总和 = 0f;
            float 词条生命百分比总和 = 0f;
            float 词条魔法百分比总和 = 0f;
            float 词条物攻百分比总和 = 0f;
            float 词条物攻最小百分比总和 = 0f;
            float 词条魔攻百分比总和 = 0f;
            float 词条魔攻最小百分比总和 = 0f;
            float 词条火系掌握增幅 = 0f;
            float 词条冰系掌握增幅 = 0f;
            float 词条雷系掌握增幅 = 0f;
            float 词条神系掌握增幅 = 0f;
            float 词条暗系掌握增幅 = 0f;
            float 词条毒系掌握增幅 = 0f;
            float 词条召唤掌握增幅 = 0f;
            float 词条魔法回复增幅 = 0f;
            float 词条生命回复增幅 = 0f;
            float 词条反弹增幅 = 0f;
            float 词条能量转化增幅 = 0f;
            float 词条天使之翼增幅 = 0f;
            float 词条鬼步增幅 = 0f;
            int 词条伤害反弹固定增幅 = 0;
            // Null entries are skipped, and affix names that match no case are simply ignored.
            for (int 词条序号 = 0; 词条序号 < 装备词条列表.Count; 词条序号++)
            {
                词条base 当前词条 = 装备词条列表[词条序号];
                if (当前词条 == null)
                {
                    continue;
                }
                switch (当前词条.词条名称)
                {
                    case "词条_铁壁":
                        词条防御百分比总和 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_吸收体质":
                        词条生命回复增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_充沛魔力":
                        词条魔法百分比总和 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_荆棘之甲":
                        // Thorns turns a share of base defense into flat reflect. With defense 400
                        // and 0.25, it adds RoundToInt(100) = 100.
                        词条伤害反弹固定增幅 += Mathf.RoundToInt(词条防御基础 * 当前词条.属性增伤百分比);
                        break;
                    case "词条_冷却加速":
                        // Cooldown and dodge affixes add straight into the true_ value instead of
                        // into a percentage total.
                        true_冷却缩减 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_治疗增幅":
                        词条生命回复增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_圣盾守护":
                        词条防御百分比总和 += 当前词条.属性增伤百分比;
                        // Besides its own defense share, this affix always adds a fixed 0.35 to
                        // the reflect percentage, whatever its value.
                        词条反弹增幅 += 0.35f;
                        break;
                    case "词条_闪避大师":
                        true_闪避率 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_元素大师":
                        词条火系掌握增幅 += 当前词条.属性增伤百分比;
                        词条冰系掌握增幅 += 当前词条.属性增伤百分比;
                        词条雷系掌握增幅 += 当前词条.属性增伤百分比;
                        词条神系掌握增幅 += 当前词条.属性增伤百分比;
                        词条暗系掌握增幅 += 当前词条.属性增伤百分比;
                        词条毒系掌握增幅 += 当前词条.属性增伤百分比;
                        词条召唤掌握增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_星辰引力":
                        词条魔攻百分比总和 += 当前词条.属性增伤百分比;
                        词条魔攻最小百分比总和 += 当前词条.属性增伤百分比;
                        词条神系掌握增幅 += 当前词条.自定义浮点一;
                        break;
                    case "词条_虹吸领域":
                        词条生命回复增幅 += 当前词条.自定义浮点一;
                        break;
                    case "词条_灵魂守卫":
                        {
                            // This counts every child of the pet layer, up to 5, without checking
                            // the owner. Four pets with 0.05 give +0.2 defense.
                            int 存活宠物数 = 层级.Instance != null && 层级.Instance.宠物层 != null ? Mathf.Min(层级.Instance.宠物层.childCount, 5) : 0;
                            if (存活宠物数 > 0)
                            {
                                词条防御百分比总和 += 当前词条.属性增伤百分比 * 存活宠物数;
                            }
                        }
                        break;
                    case "词条_天使之翼":
                        {
                            // Unlike the case above, only pets whose 主人 is this character are
                            // counted. The count is capped at 5 when applied.
                            int 我方存活宠物 = 0;
                            if (层级.Instance != null && 层级.Instance.宠物层 != null)
                            {
                                for (int 宠物序号 = 0; 宠物序号 < 层级.Instance.宠物层.childCount; 宠物序号++)
                                {
                                    Transform 宠物变换 = 层级.Instance.宠物层.GetChild(宠物序号);
                                    if (宠物变换 == null)
                                    {
                                        continue;
                                    }
                                    Monster 宠物 = 宠物变换.GetComponent<Monster>();
                                    if (宠物 == null || 宠物.主人 != this)
                                    {
                                        continue;
                                    }
                                    我方存活宠物++;
                                }
                            }
                            // For example, 0.04 × 3 owned pets = 0.12. This is kept apart from the
                            // other magic-attack totals and applied as a separate increment below.
                            词条天使之翼增幅 += 当前词条.属性增伤百分比 * Mathf.Min(我方存活宠物, 5);
                        }
                        break;
                    case "词条_守护之力":
                        词条防御百分比总和 += 当前词条.属性增伤百分比;
                        词条生命回复增幅 += 当前词条.自定义浮点一;
                        break;
                    case "词条_移速之风":
                        词条鬼步增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_疾风步":
                        词条鬼步增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_战场机动":
                        词条鬼步增幅 += 当前词条.属性增伤百分比;
                        true_闪避率 += 当前词条.自定义浮点一;
                        break;
                    case "词条_影子步":
                        true_闪避率 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_防御强化":
                        词条防御百分比总和 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_元素抗性":
                        词条火系掌握增幅 += 当前词条.属性增伤百分比;
                        词条冰系掌握增幅 += 当前词条.属性增伤百分比;
                        词条雷系掌握增幅 += 当前词条.属性增伤百分比;
                        词条神系掌握增幅 += 当前词条.属性增伤百分比;
                        词条暗系掌握增幅 += 当前词条.属性增伤百分比;
                        词条毒系掌握增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_冥想专注":
                        词条魔法回复增幅 += 当前词条.属性增伤百分比;
                        true_冷却缩减 += 当前词条.自定义浮点一;
                        break;
                    case "词条_战斗冥想":
                        词条魔法回复增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_回春术":
                        词条生命回复增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_复苏之风":
                        词条生命回复增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_团队治愈":
                        词条生命回复增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_战吼":
                        词条物攻百分比总和 += 当前词条.属性增伤百分比;
                        词条物攻最小百分比总和 += 当前词条.属性增伤百分比;
                        词条魔攻百分比总和 += 当前词条.属性增伤百分比;
                        词条魔攻最小百分比总和 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_能量转化":
                        词条魔法回复增幅 += 当前词条.属性增伤百分比;
                        词条能量转化增幅 += 当前词条.自定义浮点一;
                        break;
                    case "词条_召唤增幅":
                        词条召唤掌握增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_同步打击":
                        词条召唤掌握增幅 += 当前词条.属性增伤百分比;
                        break;
                    case "词条_生命之链":
                        词条生命回复增幅 += 当前词条.自定义浮点一;
                        break;
                    case "词条_创世之力":
                        词条火系掌握增幅 += 当前词条.属性增伤百分比;
                        词条冰系掌握增幅 += 当前词条.属性增伤百分比;
                        词条雷系掌握增幅 += 当前词条.属性增伤百分比;
                        词条神系掌握增幅 += 当前词条.属性增伤百分比;
                        词条暗系掌握增幅 += 当前词条.属性增伤百分比;
                        词条毒系掌握增幅 += 当前词条.属性增伤百分比;
                        // Here the life bonus comes from 自定义浮点二, while the six element masteries
                        // use 属性增伤百分比.
                        词条生命百分比总和 += 当前词条.自定义浮点二;
                        break;
                    case "词条_觉悟":
                        // This works like thorns, but the defense share is read from 自定义浮点一.
                        词条伤害反弹固定增幅 += Mathf.RoundToInt(词条防御基础 * 当前词条.自定义浮点一);
                        break;
                }
            }

            // Each stat adds the increment 计算加法百分比增量 returns for its snapshotted base and summed
            // fraction. Max HP and MP are then clamped with ClampToPositiveLong.
            true_防御 = SafeAddInt(true_防御, 计算加法百分比增量(词条防御基础, 词条防御百分比总和));
            true_maxHP = ClampToPositiveLong(SafeAddInt(词条生命上限基础, 计算加法百分比增量(词条生命上限基础, 词条生命百分比总和)));
            true_maxMP = ClampToPositiveLong(SafeAddInt(词条魔法上限基础, 计算加法百分比增量(词条魔法上限基础, 词条魔法百分比总和)));
            true_最大物理伤害 = SafeAddInt(true_最大物理伤害, 计算加法百分比增量(词条物攻基础, 词条物攻百分比总和));
            true_最小物理伤害 = SafeAddInt(true_最小物理伤害, 计算加法百分比增量(词条物攻最小基础, 词条物攻最小百分比总和));
            true_最大魔法伤害 = SafeAddInt(true_最大魔法伤害, 计算加法百分比增量(词条魔攻基础, 词条魔攻百分比总和));
            true_最小魔法伤害 = SafeAddInt(true_最小魔法伤害, 计算加法百分比增量(词条魔攻最小基础, 词条魔攻最小百分比总和));
            // The wing bonus is again taken from the snapshotted magic bases, so it adds on top of
            // the other magic percentages instead of multiplying them.
            if (词条天使之翼增幅 > 0f)
            {
                true_最大魔法伤害 = SafeAddInt(true_最大魔法伤害, 计算加法百分比增量(词条魔攻基础, 词条天使之翼增幅));
                true_最小魔法伤害 = SafeAddInt(true_最小魔法伤害, 计算加法百分比增量(词条魔攻最小基础, 词条天使之翼增幅));
            }

            true_火焰掌握 = SafeAddInt(true_火焰掌握, 计算加法百分比增量(词条火系掌握基础, 词条火系掌握增幅));
            true_冰霜掌握 = SafeAddInt(true_冰霜掌握, 计算加法百分比增量(词条冰系掌握基础, 词条冰系掌握增幅));
            true_雷电掌握 = SafeAddInt(true_雷电掌握, 计算加法百分比增量(词条雷系掌握基础, 词条雷系掌握增幅));
            true_神圣掌握 = SafeAddInt(true_神圣掌握, 计算加法百分比增量(词条神系掌握基础, 词条神系掌握增幅));
            true_黑暗掌握 = SafeAddInt(true_黑暗掌握, 计算加法百分比增量(词条暗系掌握基础, 词条暗系掌握增幅));
            true_毒掌握 = SafeAddInt(true_毒掌握, 计算加法百分比增量(词条毒系掌握基础, 词条毒系掌握增幅));
            true_宠物掌握 = SafeAddInt(true_宠物掌握, 计算加法百分比增量(词条召唤掌握基础, 词条召唤掌握增幅));
            // Only the regen and reflect increments pass 允许负数结果: true; the other stats use the
            // default.
            true_MP回复 += 计算加法百分比增量(词条魔法回复基础, 词条魔法回复增幅, 允许负数结果: true);
            true_HP回复 += 计算加法百分比增量(词条生命回复基础, 词条生命回复增幅, 允许负数结果: true);
            if (词条能量转化增幅 > 0f)
            {
                // Energy conversion reads true_MP回复 after the MP-regen increment above, so it
                // converts the already-boosted MP regen into HP regen.
                true_HP回复 += 计算加法百分比增量(true_MP回复, 词条能量转化增幅, 允许负数结果: true);
            }
            // The flat thorns/awakening reflect is added first. The percentage is computed from
            // 词条反弹基础, which was snapshotted before the loop, so the flat part is not scaled.
            true_伤害反弹 = SafeAddInt(true_伤害反弹, 词条伤害反弹固定增幅);
            true_伤害反弹 = SafeAddInt(true_伤害反弹, 计算加法百分比增量(词条反弹基础, 词条反弹增幅, 允许负数结果: true));
            // Speed grows by base × summed fraction. With base 5 and two 0.1 affixes, it gains 1.
            true_移动速度 += 词条移速基础 * 词条鬼步增幅;
            // Team affix bonuses from teammates come after this character's own affixes.
            应用来自队友的团队属性词条加成();

        }

        // This swaps the earlier maxmp/500 bonus for one based on the current true_maxMP. With
        // maxmp 2000 and true_maxMP 3000, it adds 6 − 4 = 2, for a total bonus of 6.
        true_MP回复 += (int)(true_maxMP / 500) - (int)(maxmp / 500);
        以当前生命上限重置扩展层();
        // The uncapped dodge and cooldown values are recorded before the 0.7 cap below.
        true_原始闪避率 = true_闪避率;
        true_原始冷却缩减 = true_冷却缩减;
        // Cooldown reduction is capped at 0.7.
        if (true_冷却缩减 > 0.7f)
        {
            true_冷却缩减 = 0.7f;
        }


        // The order of these steps matters: the hunter bonus reads current true_mp, the element
        // floor reads masteries so far, and buffs add onto everything before them.
        应用猎魔人当前魔法物攻加成();
        应用元素博士掌握保底();
        应用当前Buff属性();
        应用幻化属性效果();
        应用幻化掌握与护盾效果();
        应用堕落之刃属性();

        // 毒法师转化：按最大魔法追加毒掌握
        float 毒法师转化比例 = 镜世界词条辅助.获取毒法师转化比例(this);
        // Poison-mage conversion adds max MP × ratio to poison mastery. With max MP 1000 and 0.2,
        // it adds 200.
        if (毒法师转化比例 > 0f && true_maxMP > 0)
            true_毒掌握 = SafeAddInt(true_毒掌握, 安全四舍五入到Long(true_maxMP * 毒法师转化比例));

        匹配成长();
        // The mirror adjustment runs after every other bonus, so its multiplier scales the full
        // totals. The load guard runs last and can override the health ratio it sets.
        应用镜世界镜像面板增益(刷新前生命, 刷新前生命上限);
        应用读档后满状态保护();
        // This is only logged: a player whose cap was above 1 before the refresh ended at 1 or
        // less.
        if (类型 == character.角色类型.玩家 && 刷新前生命上限 > 1 && true_maxHP <= 1)
        {
            Debug.LogError($"[生命属性异常] {Cname} 职业={角色职业} 刷新前={刷新前生命}/{刷新前生命上限} " +
                           $"刷新后={true_hp}/{true_maxHP} 战吼加成={战吼攻击加成}/{战吼防御加成} 血怒加成={血怒攻击加成}/{血怒暴伤加成}");
        }
    }

    private void 应用镜世界镜像面板增益(long 刷新前生命, long 刷新前生命上限)
    {
        // Only mirror copies have a marker; every other character returns here unchanged.
        镜像BOSS标记 镜像标记 = 镜世界镜像标记;
        if (镜像标记 == null)
        {
            return;
        }

        // The law-temple mode replaces the multiplier path with its own normal-monster values for
        // the stored difficulty and floor.
        if (镜像标记.用法则神殿数值)
        {
            镜世界镜像.应用法则神殿普通怪物战斗数值(this, 镜像标记.参考难度, 镜像标记.参考层数);
        }
        else
        {
            // A non-positive multiplier is treated as 1. Scaling only happens above 1.0001, so
            // values at or near 1 leave the stats untouched.
            float 增益倍率 = 镜像标记.数值增益倍率 > 0f ? 镜像标记.数值增益倍率 : 1f;
            if (增益倍率 > 1.0001f)
            {
                true_maxHP = 安全四舍五入到Long((double)true_maxHP * 增益倍率);
                true_maxMP = 安全四舍五入到Long((double)true_maxMP * 增益倍率);
                true_最大物理伤害 = 安全四舍五入到Long((double)true_最大物理伤害 * 增益倍率);
                true_最小物理伤害 = 安全四舍五入到Long((double)true_最小物理伤害 * 增益倍率);
                true_最大魔法伤害 = 安全四舍五入到Long((double)true_最大魔法伤害 * 增益倍率);
                true_最小魔法伤害 = 安全四舍五入到Long((double)true_最小魔法伤害 * 增益倍率);
                true_防御 = 安全四舍五入到Long((double)true_防御 * 增益倍率);
            }

            // After any scaling, the BOSS floor curve and overall strength are applied in that
            // order for the stored difficulty and floor.
            镜世界镜像.托底BOSS按外域BOSS曲线(this, 镜像标记.参考难度, 镜像标记.参考层数);
            镜世界镜像.应用整体强度(this);
        }

        // The pre-refresh health ratio is kept and clamped to 0..1. A zero or negative old cap
        // counts as full. For example, 300/1000 gives 0.3, and a new cap of 5000 gives 1500 HP,
        // never below 1.
        double 刷新前生命比例 = 刷新前生命上限 > 0 ? (double)刷新前生命 / 刷新前生命上限 : 1d;
        if (刷新前生命比例 < 0d)
        {
            刷新前生命比例 = 0d;
        }

        if (刷新前生命比例 > 1d)
        {
            刷新前生命比例 = 1d;
        }

        true_hp = ClampLong(安全四舍五入到Long((double)true_maxHP * 刷新前生命比例), 1, true_maxHP);
        // MP and the base hp/mp fields are set to full. Only true_hp keeps the ratio.
        true_mp = true_maxMP;

        hp = true_maxHP;
        mp = true_maxMP;
        以当前生命上限重置扩展层();
        // The ratio is applied again after the layer reset, so true_hp ends at that share of
        // whatever true_maxHP is at this point.
        true_hp = ClampLong(安全四舍五入到Long((double)true_maxHP * 刷新前生命比例), 1, true_maxHP);
    }

    private void 应用读档后满状态保护()
    {
        // The guard is active only while the real-time clock is before the stored deadline. Until
        // then, every refresh fills base and true HP and MP.
        if (读档后保持满状态到 <= Time.realtimeSinceStartup)
        {
            return;
        }

        hp = maxhp;
        mp = maxmp;
        true_hp = true_maxHP;
        true_mp = true_maxMP;
    }

    private void 应用堕落之刃属性()
    {
        if (角色职业 != 职业.暗影猎手)
        {
            return;
        }

        天赋管理器 天赋实例 = 天赋管理器.获取或查找实例();
        // This applies only to shadow hunters with at least one point in that talent node. Their
        // max physical damage, if positive, is added to dark mastery.
        if (天赋实例 == null || 天赋实例.获取天赋点数(this, "node_44_sh_keystone_finish") <= 0)
        {
            return;
        }

        long 物攻探针 = Math.Max(0, true_最大物理伤害);
        if (物攻探针 > 0)
        {
            true_黑暗掌握 = SafeAddInt(true_黑暗掌握, 物攻探针);
        }
    }

    private void 应用幻化属性效果()
    {
        // While the stationary-cast check holds, magic damage is multiplied by 1.5 and speed drops
        // to 30%, never below 0.
        if (!幻化效果辅助.检测站桩施法(this))
        {
            return;
        }

        true_最大魔法伤害 = SafeMulInt(true_最大魔法伤害, 1.5f);
        true_最小魔法伤害 = SafeMulInt(true_最小魔法伤害, 1.5f);
        true_移动速度 = Mathf.Max(0f, true_移动速度 * 0.3f);
    }

    private void 应用幻化掌握与护盾效果()
    {
        幻化效果辅助.应用幻化掌握加成(this);
    }

    private void 应用猎魔人当前魔法物攻加成()
    {
        if (套装层 == null)
        {
            return;
        }

        // Sets are recounted before reading the hunter piece count, so the check uses the current
        // equipment.
        套装层.统计套装();
        if (套装层.猎魔人 == null || 套装层.猎魔人.套装件数 < 1)
        {
            return;
        }

        float 当前物攻比例 = 套装层.猎魔人.获取当前魔法转物攻比例();
        if (当前物攻比例 <= 0f)
        {
            return;
        }

        // Current MP, not max MP, is converted into flat physical attack on both ends. For
        // example, 800 MP × 0.1 adds 80.
        long 追加物攻 = 安全四舍五入到Long(Math.Max(0L, true_mp) * (double)当前物攻比例);
        if (追加物攻 <= 0)
        {
            return;
        }

        true_最小物理伤害 = SafeAddInt(true_最小物理伤害, 追加物攻);
        true_最大物理伤害 = SafeAddInt(true_最大物理伤害, 追加物攻);
        套装层.猎魔人?.播放魔法转化特效(transform.position, 当前物攻比例);
    }

    public long 应用猎魔人魔法消耗加成(long 基础消耗)
    {
        // Zero or negative costs are returned untouched. Otherwise the chakra multiplier is
        // applied first, then the hunter set multiplier if it is above 1.
        if (基础消耗 <= 0)
        {
            return 基础消耗;
        }

        基础消耗 = 幻化效果辅助.应用雷电查克拉魔法消耗倍率(this, 基础消耗);

        if (套装层 == null)
        {
            return 基础消耗;
        }

        套装层.统计套装();
        if (套装层.猎魔人 == null || 套装层.猎魔人.套装件数 < 1)
        {
            return 基础消耗;
        }

        float 魔法消耗倍率 = 套装层.猎魔人.获取魔法消耗倍率();
        if (魔法消耗倍率 <= 1f)
        {
            return 基础消耗;
        }

        // The result is rounded and kept at least 1. For example, a cost of 40 with multiplier
        // 1.25 becomes 50.
        return Math.Max(1L, 安全四舍五入到Long(基础消耗 * (double)魔法消耗倍率));
    }

    private void 应用元素博士掌握保底()
    {
        if (套装层 == null)
        {
            return;
        }

        套装层.统计套装();
        // The element-doctor floor runs before the flat thunder bonuses. The frost and poison
        // multipliers then scale whatever mastery exists at that point.
        套装层.元素博士?.应用掌握保底(this);
        true_雷电掌握 = SafeAddInt(true_雷电掌握, 幻化效果辅助.获取雷电查克拉额外雷电掌握(this));
        true_雷电掌握 = SafeAddInt(true_雷电掌握, 诸神黄昏效果辅助.获取雷电体质加成(this));

        float 冰霜掌握倍率 = 冰霜巨人套装.获取冰霜掌握加成(this);
        if (冰霜掌握倍率 > 0f)
        {
            // Frost mastery grows by its own current value × the multiplier. For example, 200 ×
            // 0.3 adds 60.
            true_冰霜掌握 = SafeAddInt(true_冰霜掌握, 安全四舍五入到Long(true_冰霜掌握 * 冰霜掌握倍率));
        }

        float 毒掌握倍率 = 毒师套装.获取毒掌握加成(this);
        if (毒掌握倍率 > 0f)
        {
            true_毒掌握 = SafeAddInt(true_毒掌握, 安全四舍五入到Long(true_毒掌握 * 毒掌握倍率));
        }
    }

    /// <summary>
    /// 判断角色是否仍处于攻击动画播放阶段。
    /// 说明：状态机和 SPUM/Animator 的切换时机并不完全对齐，
    /// 这里用“状态=攻击 且 动画未播完”来补齐中间空窗期，避免 Boss 提前进入 AI 反应。
    /// </summary>
    /// <returns>若仍处于攻击动画阶段则返回 true，否则返回 false。</returns>
    public bool 是否处于攻击动画期间()
    {
        // Any state other than attack returns false at once, whatever the animators show.
        if (状态 != 角色状态.攻击)
        {
            return false;
        }

        // The native Animator is checked first, then the SPUM prefab animator. Either one still
        // below normalizedTime 1 on layer 0 counts as mid-animation.
        Animator 原生动画 = 获取原生Animator();
        if (原生动画 != null && 原生动画.isActiveAndEnabled)
        {
            AnimatorStateInfo 当前状态 = 原生动画.GetCurrentAnimatorStateInfo(0);
            if (当前状态.normalizedTime < 1f)
            {
                return true;
            }
        }

        if (_prefabs != null && _prefabs._anim != null && _prefabs._anim.isActiveAndEnabled)
        {
            AnimatorStateInfo 当前状态 = _prefabs._anim.GetCurrentAnimatorStateInfo(0);
            if (当前状态.normalizedTime < 1f)
            {
                return true;
            }
        }

        // When neither animator reports an unfinished clip, a queued cast still counts as
        // attacking.
        return 当前待施法技能 != null;
    }

    private void 应用当前Buff属性()
    {
        long 当前BUFF物攻 = 0L;
        long 当前BUFF魔攻 = 0L;
        long 当前BUFF生命 = 0L;
        long 当前BUFF防御 = 0L;
        long 当前BUFF火掌握 = 0L;
        float 当前BUFF暴击概率 = 0f;
        float 当前BUFF暴击伤害 = 0f;
        bool 当前BUFF生效 = false;
        int Buff数量 = buff != null ? buff.childCount : 0;
        // Only buff children with a 失去BUFF降属性 component and a positive countdown are summed.
        // Expired ones are skipped.
        for (int Buff序号 = 0; Buff序号 < Buff数量; Buff序号++)
        {
            Transform Buff项 = buff.GetChild(Buff序号);
            if (Buff项 == null)
            {
                continue;
            }

            失去BUFF降属性 属性Buff = Buff项.GetComponent<失去BUFF降属性>();
            if (属性Buff == null || 属性Buff.倒计数 <= 0f)
            {
                continue;
            }

            当前BUFF生效 = true;
            当前BUFF物攻 = SafeAddStat(当前BUFF物攻, 属性Buff.物理攻击);
            当前BUFF魔攻 = SafeAddStat(当前BUFF魔攻, 属性Buff.魔法攻击);
            当前BUFF生命 = SafeAddStat(当前BUFF生命, 属性Buff.生命值);
            当前BUFF防御 = SafeAddStat(当前BUFF防御, 属性Buff.防御);
            当前BUFF火掌握 = SafeAddStat(当前BUFF火掌握, 属性Buff.火焰掌握);
            当前BUFF暴击概率 += 属性Buff.暴击概率;
            当前BUFF暴击伤害 += 属性Buff.暴击伤害;
        }

        // Buff totals are applied only if at least one buff was live. Each physical and magic
        // total is added to both the min and max damage.
        if (当前BUFF生效)
        {
            true_最大物理伤害 = SafeAddStat(true_最大物理伤害, 当前BUFF物攻, 1L);
            true_最小物理伤害 = SafeAddStat(true_最小物理伤害, 当前BUFF物攻, 1L);
            true_最大魔法伤害 = SafeAddStat(true_最大魔法伤害, 当前BUFF魔攻, 1L);
            true_最小魔法伤害 = SafeAddStat(true_最小魔法伤害, 当前BUFF魔攻, 1L);
            true_maxHP = SafeAddStat(true_maxHP, 当前BUFF生命, 1L);
            true_防御 = SafeAddStat(true_防御, 当前BUFF防御, 0L);
            true_火焰掌握 = SafeAddStat(true_火焰掌握, 当前BUFF火掌握, 0L);
            true_暴击概率 += 当前BUFF暴击概率;
            true_暴击伤害 += 当前BUFF暴击伤害;
        }

        if (血怒攻击加成 > 0)
        {
            true_最大物理伤害 = SafeAddStat(true_最大物理伤害, 血怒攻击加成, 1L);
            true_最小物理伤害 = SafeAddStat(true_最小物理伤害, 血怒攻击加成, 1L);
        }

        if (血怒暴伤加成 > 0)
        {
            true_暴击伤害 += 血怒暴伤加成;
        }

        // The crit-damage multiplier scales the total after buffs and blood rage. For example, 1.5
        // × 0.2 adds 0.3.
        float 破刃暴伤加成 = 镜世界词条辅助.获取破刃暴伤加成(this);
        if (破刃暴伤加成 > 0f)
        {
            true_暴击伤害 += true_暴击伤害 * 破刃暴伤加成;
        }
    }

    /// <summary>
    /// 将装备槽中的装备实例引用同步到当前角色的缓存字段。
    /// 只要装备层里确实挂着装备，就以装备层为准重新绑定，避免旧引用悬空。
    /// </summary>
    private void 同步单个装备槽(Transform 槽位, ref EquipBase 引用)
    {
        // An empty or missing slot returns early, so the previous reference in the field is kept.
        if (槽位 == null || 槽位.childCount <= 0)
        {
            return;
        }

        // The first child is the kept item. It gets this character as wearer, and its affix list
        // is resynced.
        EquipBase 当前装备 = 槽位.GetChild(0).GetComponent<EquipBase>();
        if (当前装备 != null)
        {
            引用 = 当前装备;
            当前装备.穿戴者 = this;
            // 刷新当前装备的词条引用，避免读档后词条需要再进背包才生效。
            当前装备.同步词条列表();
        }

        if (槽位.childCount > 1)
        {
            GameObject 保留对象 = 槽位.GetChild(0).gameObject;
            Debug.LogWarning($"[character] 装备槽 {槽位.name} 发现 {槽位.childCount} 个子对象，进行多余装备清理兜底。");

            // Iteration runs backwards because moving a child out of the slot shifts the indices
            // of the ones after it. The kept item and children without EquipBase are left alone.
            for (int i = 槽位.childCount - 1; i >= 0; i--)
            {
                Transform 子对象 = 槽位.GetChild(i);
                if (子对象.gameObject == 保留对象 || 子对象.GetComponent<EquipBase>() == null)
                {
                    continue;
                }

                // Surplus items on a mirror copy are destroyed rather than stored.
                if (是镜世界镜像)
                {
                    Destroy(子对象.gameObject);
                    continue;
                }

                if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
                {
                    // If the inventory cannot take the item, it is moved into an inactive
                    // "__EquipRecovery" object under GamePlay, which is created the first time it
                    // is needed.
                    if (!GamePlay.Instance.库存管理.尝试合并或存放物品(子对象.gameObject))
                    {
                        Debug.LogWarning($"[character] 装备槽 {槽位.name} 的多余装备 {子对象.name} 无法归还仓库，已移至异常恢复容器。");
                        Transform 恢复容器 = GamePlay.Instance.transform.Find("__EquipRecovery");
                        if (恢复容器 == null)
                        {
                            GameObject 容器对象 = new GameObject("__EquipRecovery");
                            容器对象.SetActive(false);
                            恢复容器 = 容器对象.transform;
                            恢复容器.SetParent(GamePlay.Instance.transform, false);
                        }

                        子对象.SetParent(恢复容器, false);
                    }

                    continue;
                }

                // Without an inventory manager, the item still goes to the recovery container. It
                // is destroyed only when there is no GamePlay instance at all.
                Transform 读档恢复容器 = GamePlay.Instance != null
                    ? GamePlay.Instance.transform.Find("__EquipRecovery")
                    : null;
                if (读档恢复容器 == null && GamePlay.Instance != null)
                {
                    GameObject 容器对象 = new GameObject("__EquipRecovery");
                    容器对象.SetActive(false);
                    读档恢复容器 = 容器对象.transform;
                    读档恢复容器.SetParent(GamePlay.Instance.transform, false);
                }

                if (读档恢复容器 != null)
                {
                    子对象.SetParent(读档恢复容器, false);
                }
                else
                {
                    Destroy(子对象.gameObject);
                }
            }
        }
    }

    private void 同步装备槽位引用()
    {
        // Without an equipment layer, nothing is rebound and every cached slot reference stays as
        // it was.
        if (装备层 == null)
        {
            return;
        }

        同步单个装备槽(装备层.头盔, ref 头盔);
        同步单个装备槽(装备层.手套, ref 手套);
        同步单个装备槽(装备层.衣服, ref 衣服);
        同步单个装备槽(装备层.裤子, ref 裤子);
        同步单个装备槽(装备层.鞋子, ref 鞋子);
        同步单个装备槽(装备层.武器, ref 武器);
        同步单个装备槽(装备层.副手, ref 副手);
        同步单个装备槽(装备层.饰品, ref 饰品);
    }

    /// <summary>
    /// 对外暴露装备槽强制同步入口，供存档读取等需要主动修正装备唯一性的流程按需调用。
    /// </summary>
    public void 强制同步装备槽位引用()
    {
        同步装备槽位引用();
    }
}
