/*
 * Shared helpers for the character partial class. They cover percentage-increment arithmetic and
 * scans of 层级.Instance.玩家层 that pick living teammates, resolve monster taunt targets and sum team
 * auras. Experience-settlement helpers depend on the 探险者 piece count, and there are the 替罪 and 复活
 * death-avoidance triggers, the 小丑 set heal, and the timed 愚者降智 debuff with its overhead particle
 * setup. Most scans skip null components, the caller itself, and anyone dead or at zero true_hp.
 * Two static lookups cache their result by Time.time (0.05 s and 0.5 s), so many monsters asking
 * in one frame share one scan. Every 愚者降智 getter goes through 处于愚者降智状态, which expires the debuff
 * before answering.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public partial class character : CharacterBase {
    // ==========【=== 辅助函数集 ===】==========

    protected static long 计算加法百分比增量(long 基础值, float 百分比总和, bool 至少为1 = false, bool 允许负数结果 = false) {
        // Returns 0 for a non-positive base or a zero sum, and for a negative sum unless 允许负数结果 is
        // set. For example, base 200 with sum 0.15 gives 30, while base 3 with sum 0.1 rounds 0.3
        // to 0 and becomes 1 only when 至少为1 is set.
        if (基础值 <= 0 || 百分比总和 == 0f || (百分比总和 < 0f && !允许负数结果)) return 0;
        long 增量 = 安全四舍五入到Long(基础值 * (double)百分比总和);
        if (至少为1 && 增量 <= 0) 增量 = 1;
        return 增量;
    }

    /// <summary>
    /// Returns a uniformly random living teammate from the player layer, never this character, or
    /// null when none qualify or the hierarchy is missing.
    /// </summary>
    private character 获取随机存活队友() {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return null;

        // _随机队友缓存列表 is a reused buffer, so it must be cleared or candidates from earlier calls
        // would stay in the draw.
        _随机队友缓存列表.Clear();
        for (int 遍历索引 = 0; 遍历索引 < 层级.Instance.玩家层.childCount; 遍历索引++) {
            Transform 角色队伍节点 = 层级.Instance.玩家层.GetChild(遍历索引);
            character 角色组件 = 角色队伍节点.GetComponent<character>();
            if (角色组件 == null || 角色组件 == this || 角色组件.状态 == 角色状态.死亡 || 角色组件.true_hp <= 0) continue;
            _随机队友缓存列表.Add(角色组件);
        }

        if (_随机队友缓存列表.Count == 0) return null;
        // The int overload of Random.Range excludes its upper bound, so every index from 0 to
        // Count-1 can be picked.
        return _随机队友缓存列表[UnityEngine.Random.Range(0, _随机队友缓存列表.Count)];
    }

    /// <summary>
    /// Moves this character's death onto a random living teammate, who is killed with this
    /// character's 凶手, while this character comes back with HP taken from the affix percentage.
    /// Returns false, changing nothing, when no teammate qualifies.
    /// </summary>
    private bool 尝试触发替罪(词条base 替罪词条) {
        character 承受替罪的队友 = 获取随机存活队友();
        if (承受替罪的队友 == null) return false;

        // The flag is set before 开始死亡 runs, so that call already sees 忽略替罪触发 as true on the
        // teammate.
        承受替罪的队友.忽略替罪触发 = true;
        承受替罪的队友.true_hp = 0;
        承受替罪的队友.凶手 = 凶手;
        承受替罪的队友.开始死亡();

        // Heal is true_maxHP × 属性增伤百分比, at least 1, then passed through 应用受治疗降低修正. For example,
        // 1000 max HP at 0.3 gives 300 before that reduction.
        long 回复量 = Math.Max(1, 安全四舍五入到Long(true_maxHP * 替罪词条.属性增伤百分比));
        回复量 = 应用受治疗降低修正(回复量);
        // HP is assigned rather than added and capped at true_maxHP, and 状态 goes back to 闲置.
        true_hp = Math.Min(true_maxHP, 回复量);
        状态 = 角色状态.闲置;

        AffixVFXHelper.播放替罪触发特效(transform.position);
        if (GamePlay.Instance != null) GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.治疗, "+" + 回复量);
        return true;
    }

    /// <summary>
    /// Checks living teammates in hierarchy order. The first one holding 词条_复活吧我的爱人 whose roll
    /// passes (Random.value not above 属性增伤百分比) fully restores this character's HP and MP and ends
    /// the loop, so at most one teammate's affix fires per call.
    /// </summary>
    private bool 尝试触发队友复活词条() {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return false;

        foreach (Transform 队友节点 in 层级.Instance.玩家层) {
            character 队友角色 = 队友节点.GetComponent<character>();
            if (队友角色 == null || 队友角色 == this || 队友角色.状态 == 角色状态.死亡 || 队友角色.true_hp <= 0) continue;

            词条base 复活词条 = 队友角色.获取最高数值词条("词条_复活吧我的爱人");
            if (复活词条 == null || UnityEngine.Random.value > 复活词条.属性增伤百分比) continue;

            清除所有负面BUFF();
            true_hp = true_maxHP;
            true_mp = true_maxMP;
            状态 = 角色状态.闲置;

            开始复活敌人Buff免疫();
            // The revive effect plays both on the teammate that granted it and on the revived
            // character.
            AffixVFXHelper.播放复活触发特效(队友角色.transform.position);
            AffixVFXHelper.播放复活触发特效(transform.position);

            if (GamePlay.Instance != null) GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.治疗, 取本地化飞字("传奇BOSS_复活提示", "复活!"));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the single living player-type character holding 词条_强力嘲讽, or null when there are none
    /// or several. Two or more holders cancel each other, so no one forces the taunt.
    /// </summary>
    private static character 获取唯一强力嘲讽角色() {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return null;

        // Results younger than 0.05 s are reused. A cached conflict returns null at once, but a
        // cached holder who has since died falls through to a fresh scan.
        if (Time.time - _强力嘲讽缓存时间戳 <= 0.05f) {
            if (_强力嘲讽缓存是否多人冲突) return null;
            if (_强力嘲讽缓存角色 != null && _强力嘲讽缓存角色.状态 != 角色状态.死亡 && _强力嘲讽缓存角色.true_hp > 0) return _强力嘲讽缓存角色;
        }

        character 唯一来源 = null;
        int 存活数量 = 0;

        for (int 遍历索引 = 0; 遍历索引 < 层级.Instance.玩家层.childCount; 遍历索引++) {
            Transform 角色队伍节点 = 层级.Instance.玩家层.GetChild(遍历索引);
            character 角色组件 = 角色队伍节点.GetComponent<character>();
            if (角色组件 == null || 角色组件.状态 == 角色状态.死亡 || 角色组件.true_hp <= 0 || 角色组件.类型 != character.角色类型.玩家 || !角色组件.拥有词条("词条_强力嘲讽")) continue;

            存活数量 += 1;
            // A second holder stops the scan early and caches the conflict.
            if (存活数量 > 1) {
                _强力嘲讽缓存时间戳 = Time.time;
                _强力嘲讽缓存角色 = null;
                _强力嘲讽缓存是否多人冲突 = true;
                return null;
            }
            唯一来源 = 角色组件;
        }

        _强力嘲讽缓存时间戳 = Time.time;
        // With no holder found, 唯一来源 is still null, so the cache stores null with no conflict.
        _强力嘲讽缓存角色 = 存活数量 == 1 ? 唯一来源 : null;
        _强力嘲讽缓存是否多人冲突 = false;
        return _强力嘲讽缓存角色;
    }

    /// <summary>
    /// Tells a monster whether its 目标 must change, checked in priority order. First comes a sole
    /// 强力嘲讽 holder, then a living 嘲讽来源, then moving off a non-tank player while a 战士, 骑士 or 死亡骑士
    /// player lives. Characters outside the monster team always get false.
    /// </summary>
    private bool 是否需要强制刷新嘲讽目标() {
        if (角色队伍 != character.队伍.怪物) return false;

        character 唯一强力嘲讽角色 = 获取唯一强力嘲讽角色();
        // When a sole holder exists, the answer depends only on whether the monster already
        // targets it; 嘲讽来源 is not consulted.
        if (唯一强力嘲讽角色 != null) return this.目标 != 唯一强力嘲讽角色.gameObject;

        if (嘲讽来源 != null) {
            character 来源角色 = 嘲讽来源.GetComponent<character>();
            // A missing or dead taunt source does not force anything and falls through to the
            // class check.
            if (来源角色 != null && 来源角色.true_hp > 0 && 来源角色.状态 != 角色状态.死亡) return this.目标 != 嘲讽来源;
        }

        if (目标 != null && 层级.Instance != null && 层级.Instance.玩家层 != null) {
            character 当前目标角色 = 目标.GetComponent<character>();
            // True when the current target is a player whose class is none of the three listed
            // while a living player of one of those classes exists.
            if (当前目标角色 != null && 当前目标角色.角色队伍 == character.队伍.玩家 && 当前目标角色.类型 == character.角色类型.玩家 && 当前目标角色.角色职业 != character.职业.战士 && 当前目标角色.角色职业 != character.职业.骑士 && 当前目标角色.角色职业 != character.职业.死亡骑士 && 是否有存活嘲讽职业角色()) return true;
        }

        return false;
    }

    /// <summary>
    /// Static and cached for 0.5 s across all callers, so a death or revival of a 战士, 骑士 or 死亡骑士
    /// inside that window is not reflected until the cache ages out.
    /// </summary>
    private static bool 是否有存活嘲讽职业角色() {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return false;

        if (Time.time - _嘲讽职业存活检测时间戳 <= 0.5f) return _嘲讽职业存活检测结果;

        _嘲讽职业存活检测时间戳 = Time.time;
        // The result is reset to false before scanning, so an empty player layer caches false.
        _嘲讽职业存活检测结果 = false;
        for (int 遍历索引 = 0; 遍历索引 < 层级.Instance.玩家层.childCount; 遍历索引++) {
            Transform 角色队伍节点 = 层级.Instance.玩家层.GetChild(遍历索引);
            character 角色组件 = 角色队伍节点.GetComponent<character>();
            if (角色组件 == null || 角色组件.状态 == 角色状态.死亡 || 角色组件.true_hp <= 0 || 角色组件.类型 != character.角色类型.玩家) continue;
            if (角色组件.角色职业 == character.职业.战士 || 角色组件.角色职业 == character.职业.骑士 || 角色组件.角色职业 == character.职业.死亡骑士) {
                _嘲讽职业存活检测结果 = true;
                break;
            }
        }
        return _嘲讽职业存活检测结果;
    }

    /// <summary>
    /// Appends to 结果 without clearing it first. Every character under both the player layer and 复活区
    /// is added regardless of HP or state.
    /// </summary>
    private static void 收集经验结算角色(List<character> 结果) {
        if (结果 == null || 层级.Instance == null) return;

        if (层级.Instance.玩家层 != null) {
            foreach (Transform 玩家节点 in 层级.Instance.玩家层) {
                character 玩家角色 = 玩家节点.GetComponent<character>();
                if (玩家角色 != null) 结果.Add(玩家角色);
            }
        }

        if (层级.Instance.复活区 != null) {
            foreach (Transform 复活节点 in 层级.Instance.复活区) {
                character 复活角色 = 复活节点.GetComponent<character>();
                if (复活角色 != null) 结果.Add(复活角色);
            }
        }
    }

    /// <summary>
    /// Counts 探险者 pieces two ways and returns the larger: directly across the five armor slots, and
    /// through the 套装层 tally. For example, 3 direct pieces and a tally of 4 gives 4.
    /// </summary>
    private static int 获取探险者套装件数(character 角色) {
        if (角色 == null) return 0;

        int 直接件数 = 0;
        if (角色.头盔 != null && 角色.头盔.套装 == EquipBase.装备套装.探险者) 直接件数 += 1;
        if (角色.衣服 != null && 角色.衣服.套装 == EquipBase.装备套装.探险者) 直接件数 += 1;
        if (角色.裤子 != null && 角色.裤子.套装 == EquipBase.装备套装.探险者) 直接件数 += 1;
        if (角色.手套 != null && 角色.手套.套装 == EquipBase.装备套装.探险者) 直接件数 += 1;
        if (角色.鞋子 != null && 角色.鞋子.套装 == EquipBase.装备套装.探险者) 直接件数 += 1;

        int 统计件数 = 0;
        if (角色.套装层 != null) {
            // 统计套装 runs first so 获取套装件数 reads a tally computed from the current equipment.
            角色.套装层.统计套装();
            统计件数 = 角色.套装层.获取套装件数(EquipBase.装备套装.探险者);
        }

        return Mathf.Max(直接件数, 统计件数);
    }

    /// <summary>
    /// Looks for an affix by exact ordinal name across all eight equipment slots, weapon, off-hand
    /// and accessory included. A null character or an empty name gives false.
    /// </summary>
    private static bool 角色直接装备含有词条(character 角色, string 词条名) {
        if (角色 == null || string.IsNullOrEmpty(词条名)) return false;

        bool 装备含有(EquipBase 装备) {
            if (装备 == null || 装备.词条列表 == null) return false;

            for (int 词条索引 = 0; 词条索引 < 装备.词条列表.Count; 词条索引++) {
                词条base 当前词条 = 装备.词条列表[词条索引];
                if (当前词条 != null && string.Equals(当前词条.词条名称, 词条名, StringComparison.Ordinal)) return true;
            }

            return false;
        }

        return 装备含有(角色.头盔) || 装备含有(角色.衣服) || 装备含有(角色.裤子) ||
               装备含有(角色.手套) || 装备含有(角色.鞋子) ||
               装备含有(角色.武器) || 装备含有(角色.副手) || 装备含有(角色.饰品);
    }

    /// <summary>
    /// Returns the share of experience a dead character keeps. It is 1 with 词条_诈死 or an equipped
    /// 弑神领主 affix; otherwise 0.45 at five 探险者 pieces, 0.25 at four, and 0 below that.
    /// </summary>
    private static float 获取死亡经验比例(character 角色) {
        if (角色 == null) return 0f;
        if (角色.拥有词条("词条_诈死") || 角色直接装备含有词条(角色, "弑神领主")) return 1f;
        return 获取探险者死亡经验比例(角色);
    }

    private static float 获取探险者经验倍率(character 角色) {
        int 套装件数 = 获取探险者套装件数(角色);
        // Any single 探险者 piece gives the flat 1.15 multiplier, and more pieces do not raise it.
        return 套装件数 >= 1 ? 1.15f : 1f;
    }

    private static float 获取探险者死亡经验比例(character 角色) {
        int 套装件数 = 获取探险者套装件数(角色);
        if (套装件数 >= 5) return 0.45f;
        if (套装件数 >= 4) return 0.25f;
        return 0f;
    }

    private static int 获取探险者复活减时秒数(character 角色) {
        int 套装件数 = 获取探险者套装件数(角色);
        // Three or more pieces cut 10 seconds; fewer cut nothing.
        return 套装件数 >= 3 ? 10 : 0;
    }

    /// <summary>
    /// Scales this character's current true_ stats by team affixes of living teammates. Each
    /// teammate contributes only its highest affix of each name, and contributions from several
    /// teammates add up. Each call multiplies the current values again: two calls with a 0.1
    /// defense sum raise 100 to 110, then to 121.
    /// </summary>
    private void 应用来自队友的团队属性词条加成() {
        if (角色队伍 != 队伍.玩家 || 层级.Instance == null || 层级.Instance.玩家层 == null) return;
        float 守护之力总和 = 0f, 恢复类总和 = 0f, 战吼以攻制攻总和 = 0f;

        foreach (Transform 队友节点 in 层级.Instance.玩家层) {
            if (队友节点 == null) continue;
            character 队友角色 = 队友节点.GetComponent<character>();
            if (队友角色 == null || 队友角色 == this || 队友角色.状态 == 角色状态.死亡 || 队友角色.true_hp <= 0) continue;

            词条base 守护之力 = 队友角色.获取最高数值词条("词条_守护之力");
            if (守护之力 != null) {
                // 守护之力 feeds two sums, defense through 属性增伤百分比 and recovery through 自定义浮点一.
                守护之力总和 += 守护之力.属性增伤百分比;
                恢复类总和 += 守护之力.自定义浮点一;
            }

            词条base 复苏之风 = 队友角色.获取最高数值词条("词条_复苏之风");
            if (复苏之风 != null) 恢复类总和 += 复苏之风.属性增伤百分比;

            词条base 团队治愈 = 队友角色.获取最高数值词条("词条_团队治愈");
            if (团队治愈 != null) 恢复类总和 += 团队治愈.属性增伤百分比;

            词条base 战吼 = 队友角色.获取最高数值词条("词条_战吼");
            if (战吼 != null) 战吼以攻制攻总和 += 战吼.属性增伤百分比;
        }

        // For example, defense 200 with a 0.2 total gains 40 and becomes 240.
        if (守护之力总和 > 0f) true_防御 = SafeAddInt(true_防御, 安全四舍五入到Long(true_防御 * (double)守护之力总和));
        // Recovery gains at least 1 once any recovery affix is present, even when true_HP回复 is 0.
        if (恢复类总和 > 0f) true_HP回复 += Math.Max(1, 安全四舍五入到Long(true_HP回复 * (double)恢复类总和));
        if (战吼以攻制攻总和 > 0f) {
            // One 战吼 total scales minimum and maximum physical and magic damage alike, each
            // rounded separately.
            true_最大物理伤害 = SafeAddInt(true_最大物理伤害, 安全四舍五入到Long(true_最大物理伤害 * (double)战吼以攻制攻总和));
            true_最小物理伤害 = SafeAddInt(true_最小物理伤害, 安全四舍五入到Long(true_最小物理伤害 * (double)战吼以攻制攻总和));
            true_最大魔法伤害 = SafeAddInt(true_最大魔法伤害, 安全四舍五入到Long(true_最大魔法伤害 * (double)战吼以攻制攻总和));
            true_最小魔法伤害 = SafeAddInt(true_最小魔法伤害, 安全四舍五入到Long(true_最小魔法伤害 * (double)战吼以攻制攻总和));
        }
    }

    /// <summary>
    /// Adds up the damage reduction granted by living teammates: 生命之链 through 属性增伤百分比 and 嘲讽光环
    /// through 自定义浮点一. This character's own affixes are excluded, and no upper limit is applied
    /// here, so the sum can exceed 1.
    /// </summary>
    public float 获取来自队友的团队减伤总和() {
        if (角色队伍 != 队伍.玩家 || 层级.Instance == null || 层级.Instance.玩家层 == null) return 0f;
        float 总减伤 = 0f;
        for (int 遍历索引 = 0; 遍历索引 < 层级.Instance.玩家层.childCount; 遍历索引++) {
            Transform 队友节点 = 层级.Instance.玩家层.GetChild(遍历索引);
            if (队友节点 == null) continue;
            character 队友角色 = 队友节点.GetComponent<character>();
            if (队友角色 == null || 队友角色 == this || 队友角色.状态 == 角色状态.死亡 || 队友角色.true_hp <= 0) continue;
            词条base 生命之链 = 队友角色.获取最高数值词条("词条_生命之链");
            if (生命之链 != null) 总减伤 += 生命之链.属性增伤百分比;
            词条base 嘲讽光环 = 队友角色.获取最高数值词条("词条_嘲讽光环");
            if (嘲讽光环 != null) 总减伤 += 嘲讽光环.自定义浮点一;
        }
        return 总减伤;
    }

    protected static long ClampToPositiveLong(long value) {
        // Raises anything below 1, zero and negatives included, to 1.
        return value >= 1L ? value : 1L;
    }

    protected static long ClampLong(long value, long min, long max) {
        // min is tested first, so when min exceeds max, low values return min and all others
        // return max.
        if (value < min) return min;
        if (value > max) return max;
        return value;
    }

    /// <summary>
    /// Player-only proc for the 小丑 set. On success it heals 45% of max HP, adjusted first by
    /// 应用白毛修女治疗加成 and then by healing reduction. It also sets 小丑套暴击增伤结束时间 two seconds ahead.
    /// </summary>
    public void 尝试触发小丑套技能烟花() {
        if (类型 != 角色类型.玩家 || 套装层 == null) return;
        int 小丑套件数 = 套装层.获取套装件数(EquipBase.装备套装.小丑);
        if (小丑套件数 <= 0) return;

        float 基础概率 = 小丑烟花基础概率;
        // Each later check overwrites the earlier one, so five pieces end on 小丑烟花五件概率 and one or
        // two pieces keep the base chance.
        if (小丑套件数 >= 3) 基础概率 = 小丑烟花三件概率;
        if (小丑套件数 >= 4) 基础概率 = 小丑烟花四件概率;
        if (小丑套件数 >= 5) 基础概率 = 小丑烟花五件概率;
        if (UnityEngine.Random.value > 基础概率) return;

        // For example, 2000 max HP gives a base heal of 900 before the two modifiers.
        long 基础治疗量 = Math.Max(1, 安全四舍五入到Long(true_maxHP * 0.45f));
        基础治疗量 = 应用白毛修女治疗加成(基础治疗量);
        基础治疗量 = 应用受治疗降低修正(基础治疗量);

        long 原始生命值 = true_hp;
        true_hp = Math.Min(true_maxHP, true_hp + 基础治疗量);
        // Only HP actually gained is shown. Near full HP the cap can make this 0, and then no
        // number appears.
        long 实际回复量 = Math.Max(0, true_hp - 原始生命值);

        if (实际回复量 > 0 && GamePlay.Instance != null) GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.治疗, 实际回复量.ToString());

        小丑套暴击增伤结束时间 = Time.time + 2f;
        生成小丑同款烟花_简化版(transform.position);
    }

    private void 生成小丑同款烟花_简化版(Vector3 局部位置) {
        // Allows one call per 0.5 s; calls inside that window return without moving the timestamp.
        if (Time.time - _小丑烟花上次触发时间 < 0.5f) return;
        _小丑烟花上次触发时间 = Time.time;
    }

    private void 刷新愚者降智状态() {
        // Expires the debuff lazily. Once the end time passes, all its values reset and the end
        // time becomes -1, which every check treats as inactive because it tests for > 0.
        if (愚者降智结束时间 > 0f && Time.time >= 愚者降智结束时间) {
            愚者降智结束时间 = -1f;
            愚者降智冷却延长倍率 = 0f;
            愚者降智伤害降低比例 = 0f;
            愚者降智允许互殴 = false;
            // Passing false hides the overhead effect rather than destroying it, so its objects
            // can be shown again later.
            清理愚者降智头顶特效(false);
        }
    }

    public bool 处于愚者降智状态() {
        // Every getter goes through this, so an expired debuff is cleared on its first read after
        // expiry.
        刷新愚者降智状态();
        return 愚者降智结束时间 > 0f && Time.time < 愚者降智结束时间;
    }

    public float 获取愚者降智冷却延长倍率() {
        if (!处于愚者降智状态()) return 0f;
        return Mathf.Max(0f, 愚者降智冷却延长倍率);
    }

    public float 获取愚者降智伤害降低比例() {
        if (!处于愚者降智状态()) return 0f;
        return Mathf.Clamp01(愚者降智伤害降低比例);
    }

    public bool 愚者降智可互殴() {
        return 处于愚者降智状态() && 愚者降智允许互殴;
    }

    public void 应用愚者降智(float 持续时间, float 冷却延长倍率, bool 允许互殴, float 伤害降低比例) {
        // Stacking keeps the strongest of each part: the later end time, the larger cooldown
        // multiplier, and the larger damage reduction (clamped to 0..1). 互殴 stays on once granted
        // until expiry. For example, a debuff ending at t=10 with reduction 0.3, reapplied at t=8
        // for 1 s with 0.5, keeps the end at 10 and takes 0.5.
        if (持续时间 <= 0f) return;
        float 结束时间 = Time.time + 持续时间;
        if (结束时间 > 愚者降智结束时间) 愚者降智结束时间 = 结束时间;
        愚者降智冷却延长倍率 = Mathf.Max(愚者降智冷却延长倍率, Mathf.Max(0f, 冷却延长倍率));
        愚者降智伤害降低比例 = Mathf.Max(愚者降智伤害降低比例, Mathf.Clamp01(伤害降低比例));
        if (允许互殴) 愚者降智允许互殴 = true;

        更新愚者降智头顶特效();
    }

    private void 更新愚者降智头顶特效() {
        bool 降智生效中 = 愚者降智结束时间 > 0f && Time.time < 愚者降智结束时间;
        // Hides the effect when the debuff is inactive or the character is dead or at 0 HP.
        if (!降智生效中 || 状态 == 角色状态.死亡 || true_hp <= 0) {
            清理愚者降智头顶特效(false);
            return;
        }
    }

    private void 确保愚者降智头顶特效已创建() { }

    private void 清理愚者降智头顶特效(bool 彻底销毁) {
        // Does nothing when no root exists. With 彻底销毁, the root is destroyed and every cached
        // renderer and particle reference is nulled. Otherwise particles are stopped and cleared
        // and the root is deactivated.
        if (_愚者降智特效根 == null) return;
        if (彻底销毁) {
            Destroy(_愚者降智特效根);
            _愚者降智特效根 = null;
            _愚者降智笑脸渲染 = null;
            _愚者降智光晕渲染 = null;
            _愚者降智彩屑粒子 = null;
            return;
        }
        if (_愚者降智彩屑粒子 != null) _愚者降智彩屑粒子.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        _愚者降智特效根.SetActive(false);
    }

    private float 计算愚者降智特效本地高度() {
        // Returns the local height above the pivot: the collider's top edge plus 愚者降智特效额外高度, never
        // below 0.88. Without a Collider2D it stays 0.88.
        float 默认高度 = 0.88f;
        Collider2D 碰撞体 = GetComponent<Collider2D>();
        if (碰撞体 != null) {
            Vector3 顶部世界点 = new Vector3(transform.position.x, 碰撞体.bounds.max.y, transform.position.z);
            // The top point is converted to local space, so the character's own scale and rotation
            // are accounted for.
            Vector3 顶部局部点 = transform.InverseTransformPoint(顶部世界点);
            默认高度 = Mathf.Max(默认高度, 顶部局部点.y + 愚者降智特效额外高度);
        }
        return 默认高度;
    }

    private static float 获取愚者降智安全基础缩放() {
        // Caps the base scale so the halo stays about 0.16 world units tall. For example, with
        // 愚者降智光晕局部缩放 at 0.5 the cap is 0.16 / (0.5 × 1.06) ≈ 0.30, and the smaller of that and
        // 愚者降智特效基础缩放 wins.
        float 角色局部缩放 = 1.06f;
        float 目标世界高度 = 0.16f;
        float 光晕等效单位直径 = 愚者降智光晕局部缩放 * 角色局部缩放;
        float 基于高度的安全上限 = 目标世界高度 / 光晕等效单位直径;
        return Mathf.Min(愚者降智特效基础缩放, 基于高度的安全上限);
    }

    /// <summary>
    /// Configures a looping ring of confetti particles. Gradients and the size curve live in static
    /// fields, built only on the first call and then shared by every character's particle system.
    /// </summary>
    private static void 配置愚者降智彩屑粒子(ParticleSystem 粒子) {
        if (粒子 == null) return;
        if (_愚者降智颜色渐变缓存 == null) {
            _愚者降智颜色渐变缓存 = new Gradient();
            _愚者降智颜色渐变缓存.SetKeys(
                new[] {
                    new GradientColorKey(new Color(1f, 0.2f, 0.85f), 0f),
                    new GradientColorKey(new Color(0.2f, 0.9f, 1f), 0.25f),
                    new GradientColorKey(new Color(1f, 0.95f, 0.25f), 0.5f),
                    new GradientColorKey(new Color(0.5f, 1f, 0.35f), 0.75f),
                    new GradientColorKey(new Color(1f, 0.45f, 0.2f), 1f)
                },
                new[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(1f, 1f)
                }
            );
        }

        // Alpha rises to 0.9 by 12% of a particle's life, eases to 0.6 at 65%, then fades to 0.
        if (_愚者降智透明渐变缓存 == null) {
            _愚者降智透明渐变缓存 = new Gradient();
            _愚者降智透明渐变缓存.SetKeys(
                new[] {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(Color.white, 1f)
                },
                new[] {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.9f, 0.12f),
                    new GradientAlphaKey(0.6f, 0.65f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
        }

        // Size grows to full in the first 15% of lifetime and shrinks to 0 by the end; the curve
        // multiplies the start size.
        if (_愚者降智尺寸曲线缓存 == null) {
            _愚者降智尺寸曲线缓存 = new AnimationCurve(
                new Keyframe(0f, 0f),
                new Keyframe(0.15f, 1f),
                new Keyframe(1f, 0f)
            );
        }

        var main = 粒子.main;
        main.duration = 1f;
        main.loop = true;
        main.playOnAwake = false;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.8f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.08f, 0.22f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.16f);
        // Local simulation keeps live particles moving with the character instead of trailing
        // behind.
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.maxParticles = 22;
        main.gravityModifier = 0f;
        main.startColor = new ParticleSystem.MinMaxGradient(_愚者降智颜色渐变缓存);

        var emission = 粒子.emission;
        // Twelve per second with lifetimes up to 0.8 s keeps at most about 10 alive, under the cap
        // of 22.
        emission.rateOverTime = 12f;

        var shape = 粒子.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 0.28f;
        shape.arcMode = ParticleSystemShapeMultiModeValue.Loop;

        var velocity = 粒子.velocityOverLifetime;
        velocity.enabled = true;
        // Orbital velocity around Z spins the particles around the circle, and the small radial
        // range lets them drift in or out.
        velocity.orbitalZ = new ParticleSystem.MinMaxCurve(0.28f);
        velocity.radial = new ParticleSystem.MinMaxCurve(-0.08f, 0.04f);

        var sizeOverLifetime = 粒子.sizeOverLifetime;
        sizeOverLifetime.enabled = true;
        sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, _愚者降智尺寸曲线缓存);

        var colorOverLifetime = 粒子.colorOverLifetime;
        colorOverLifetime.enabled = true;
        colorOverLifetime.color = new ParticleSystem.MinMaxGradient(_愚者降智透明渐变缓存);

        var noise = 粒子.noise;
        noise.enabled = true;
        noise.strength = new ParticleSystem.MinMaxCurve(0.12f);
        noise.frequency = 0.5f;
        noise.scrollSpeed = 0.3f;

        var renderer = 粒子.GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.sortingLayerName = "Default";
        renderer.sortingOrder = 层级.限制战斗特效层级(19);

        Material 安全材质 = 获取愚者降智加法材质();
        // When no shader is found, the renderer keeps whatever material it already had.
        if (安全材质 != null) renderer.sharedMaterial = 安全材质;
    }

    private static Material 获取愚者降智加法材质() {
        // Builds one shared material, trying three shaders in order. Returns null when none
        // exists, and turns off culling and depth writes.
        if (_愚者降智加法材质缓存 != null) return _愚者降智加法材质缓存;

        Shader 安全粒子Shader = Shader.Find("Custom/Particles/PreMultAlpha");
        if (安全粒子Shader == null) 安全粒子Shader = Shader.Find("Hidden/DesktopParticlesPreMultAlpha");
        if (安全粒子Shader == null) 安全粒子Shader = Shader.Find("Sprites/Default");
        if (安全粒子Shader == null) return null;

        _愚者降智加法材质缓存 = new Material(安全粒子Shader);
        _愚者降智加法材质缓存.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
        _愚者降智加法材质缓存.SetInt("_ZWrite", 0);
        return _愚者降智加法材质缓存;
    }

    private static Sprite 获取愚者降智笑脸Sprite() {
        // The sprite is generated once and cached in a static field for every character.
        if (_愚者降智笑脸Sprite缓存 != null) return _愚者降智笑脸Sprite缓存;
        _愚者降智笑脸Sprite缓存 = 生成愚者降智笑脸Sprite();
        return _愚者降智笑脸Sprite缓存;
    }
}
