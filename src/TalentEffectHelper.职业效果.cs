/*
 * Turns talent points read from 天赋管理器 into numeric bonuses and applies the side effects of class
 * talents. Most getters look up the points for one node id and multiply by a fixed per-point
 * factor. They return 0 or false when the manager or the character is null. Stateful effects keep
 * per-character entries in shared static dictionaries: cooldown timestamps, frenzy stacks,
 * one-shot crit flags, arcane surge counters and enchanted-arrow trigger keys. Their paired calls
 * must run in order, so a trigger or record call has to come before the matching consume or getter
 * call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 天赋效果辅助类
/// 处理所有需要特殊逻辑的天赋效果
/// </summary>
public static partial class TalentEffectHelper
{
    #region 通用效果

    /// <summary>
    /// Polls every 0.1 s for as long as the target exists and is not dead. It stops without
    /// touching anything if the entry for 目标ID is gone or now belongs to a different character
    /// object. When 到期时间 passes, it writes back 原始速度 and removes the entry. If the target dies or
    /// becomes null first, it only removes the entry and does not restore the speed.
    /// </summary>
    private static IEnumerator 维护临时减速(int 目标ID, character 目标)
    {
        while (目标 != null && 目标.状态 != 角色状态.死亡)
        {
            // The entry can be removed or replaced while this coroutine waits. The object check
            // makes an older coroutine back off instead of undoing a newer slow.
            if (!_临时减速状态表.TryGetValue(目标ID, out 临时减速状态 状态) || 状态 == null || 状态.目标 != 目标)
            {
                yield break;
            }

            if (Time.time >= 状态.到期时间)
            {
                目标.true_移动速度 = 状态.原始速度;
                _临时减速状态表.Remove(目标ID);
                yield break;
            }

            yield return 协程优化工具.等待(0.1f);
        }

        _临时减速状态表.Remove(目标ID);
    }
    /// <summary>
    /// 获取炼金术增伤百分比
    /// </summary>
    public static float 获取催化增伤(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_alch_catalyst");
        // Example: 3 points give 3 × 0.04 = 0.12, which is +12% damage.
        return 等级 * 0.04f; // 每级4%增伤
    }

    /// <summary>
    /// 获取稳定配方的反噬减免
    /// </summary>
    public static float 获取稳定配方反噬减免(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_alch_stable_formula");
        // 文档：反噬-5%
        return Mathf.Clamp01(0.05f * 等级);
    }

    /// <summary>
    /// 获取自动炮穿透加成
    /// </summary>
    public static float 获取自动炮穿透加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_35_inv_gatling");
        // The integer point count is returned directly as a float pierce count, so 2 points give
        // 2.
        return 等级; // 每级1穿透
    }

    /// <summary>
    /// 获取炼金物品卖价加成
    /// </summary>
    public static float 获取炼金术卖价加成()
    {
        if (天赋管理器.Instance == null || 层级.Instance == null || 层级.Instance.玩家层 == null) return 0f;

        // Scans the children of the player layer. It returns the flat 10% as soon as any
        // player-team character has at least one point in the keystone, so more points or more
        // players do not stack.
        foreach (Transform t in 层级.Instance.玩家层)
        {
            if (t == null) continue;

            character c = t.GetComponent<character>();
            if (c != null && c.角色队伍 == character.队伍.玩家)
            {
                int 等级 = 天赋管理器.Instance.获取天赋点数(c, "node_44_alch_keystone_god");
                if (等级 > 0)
                    return 0.10f;
            }
        }

        return 0f;
    }

    #endregion

    #region 战士效果

    /// <summary>
    /// 嘲讽尝试（盾击命中时）
    /// </summary>
    public static bool 尝试嘲讽(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return false;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_war_taunt_radius");
        // The chance is 15% per point. Random.value lies in [0, 1], so 7 points (1.05) always pass
        // the roll. Even then, the result is true only if 尝试应用嘲讽 accepts the taunt.
        float 概率 = 等级 * 0.15f;

        if (概率 > 0 && UnityEngine.Random.value < 概率)
        {
            if (目标.尝试应用嘲讽(释放者))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 风暴牵引效果接口：旋风斧命中时将敌人向释放者牵引一点点
    /// </summary>
    public static void 应用风暴牵引(character 释放者, character 目标, float 牵引强度 = 2f)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;
        if (目标.免疫强制位移) return;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_38_war_cyclone_pull");
        // Needs at least 3 points. Each call moves the target by strength × deltaTime × 10 toward
        // the caster. For example, strength 2 at 60 fps gives about 2 × 0.0167 × 10 ≈ 0.33 units
        // per call, so the total pull depends on how often hits call this.
        if (等级 >= 3)
        {
            Vector3 方向 = (释放者.transform.position - 目标.transform.position).normalized;
            目标.transform.position += 方向 * 牵引强度 * Time.deltaTime * 10f;
        }
    }

    /// <summary>
    /// 战神之怒：命中时附加燃烧。
    /// </summary>
    public static void 应用战神点燃(character 释放者, character 目标, SkillBase 来源技能 = null, string 来源技能名 = null)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;

        // The value is in percent units. The burn tick is fire mastery × 百分比 / 100, so 200 mastery
        // with 50 gives a tick of 100.
        float 百分比 = 天赋管理器.Instance.获取天赋浮点加成ByIdSuffix(释放者, "avatar_burn");
        if (百分比 > 0 && 层级.Instance != null && 层级.Instance.buff层 != null && 层级.Instance.buff层.燃烧 != null)
        {
            // The burn lasts 3 s. The source name is the explicit 来源技能名 when it is non-empty;
            // otherwise the skill's own 技能名 is used, or null if there is no skill.
            Buff 燃烧 = 创建并激活Buff(
                层级.Instance.buff层.燃烧,
                释放者,
                目标,
                3f,
                来源技能,
                string.IsNullOrEmpty(来源技能名) ? (来源技能 != null ? 来源技能.技能名 : null) : 来源技能名);
            if (燃烧 != null)
            {
                // The tick damage is set only after the buff was actually created, because
                // 创建并激活Buff can return null.
                燃烧.单次伤害 = character.安全四舍五入到Long(释放者.true_火焰掌握 * 百分比 / 100.0);
            }
        }
    }

    /// <summary>
    /// 获取旋风斧额外时间（文档：永久增加0.4秒持续时间）
    /// </summary>
    public static float 获取旋风斧额外时间(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_36_brk_blood_slash_leech");
        // Each point adds 0.4 s, so 3 points add 1.2 s.
        return 等级 * 0.4f;
    }

    /// <summary>
    /// 获取盾击眩晕延长（技能特殊浮点值）
    /// </summary>
    public static float 获取盾击眩晕时间(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        // Returns whatever special float bonus the talent manager holds for the skill key 战技_盾击.
        return 天赋管理器.Instance.获取技能特殊浮点加成(释放者, "战技_盾击");
    }

    /// <summary>
    /// 获取跳斩溅射范围加成
    /// </summary>
    public static float 获取跳斩溅射范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_40_war_avatar_burn");
        // Each point adds 6%, so 3 points give 0.18.
        return 等级 * 0.06f;
    }

    /// <summary>
    /// 获取嘲讽范围加成
    /// </summary>
    public static float 获取嘲讽半径加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_war_taunt_radius");
        // Each point adds 15%. The per-point factor matches the taunt chance computed in 尝试嘲讽 from
        // the same node.
        return 等级 * 0.15f;
    }

    /// <summary>
    /// 获取血怒伤害加成
    /// </summary>
    public static float 获取血怒加成(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;

        // The bonus applies only strictly below 40% HP. For example, 390 of 1000 HP is 0.39, so 2
        // points give 0.12; at exactly 400 HP the result is 0.
        float 生命百分比 = (float)角色.true_hp / (float)角色.true_maxHP;
        if (生命百分比 < 0.4f)
        {
            int 等级 = 天赋管理器.Instance.获取天赋点数(角色, "node_42_brk_blood_fury");
            return 等级 * 0.06f;
        }

        return 0f;
    }

    /// <summary>
    /// 触发守护之心（濒死护盾）
    /// </summary>
    public static bool 尝试触发守护之心(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return false;

        int 等级 = 天赋管理器.Instance.获取天赋点数(角色, "node_44_knt_keystone_guardian");
        if (等级 <= 0) return false;

        // 检查是否已冷却（30秒）
        if (_守护之心CD.ContainsKey(角色) && Time.time - _守护之心CD[角色] < 30f)
            return false;

        // Sets the shield to the larger of the current shield and half of max HP; it does not add
        // to it. With max HP 1000, a shield of 200 becomes 500, while a shield of 700 stays 700.
        // The 30 s cooldown starts in both cases.
        long 护盾量 = System.Math.Max(0L, (long)System.Math.Round(角色.true_maxHP * 0.5f));
        角色.true_护盾 = character.Clamp护盾(System.Math.Max(角色.true_护盾, 护盾量));
        _守护之心CD[角色] = Time.time;

        return true;
    }

    /// <summary>
    /// 检查嗜血刷新
    /// </summary>
    public static void 检查嗜血刷新(character 释放者, character 被击杀者, SkillBase 技能)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;

        if (技能 == null) return;
    }

    /// <summary>
    /// 获取跳斩眩晕时间加成
    /// </summary>
    public static float 获取跳斩眩晕时间(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // Each point adds 0.3 s of stun.
        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_38_brk_cyclone_backfire");
        // 每级眩晕 +0.3s
        return 等级 * 0.3f;
    }

    /// <summary>
    /// 获取血怒概率暴击加符
    /// </summary>
    public static float 获取血怒伤害加成(character 角色)
    {
        // 此方法当前逻辑未被使用，血怒已改为生命值低于40%时暴击率+6%
        return 0f;
    }

    /// <summary>
    /// 获取碎颅暴击加成
    /// </summary>
    public static float 获取碎颅加成(character 角色, character 目标)
    {
        // 此方法当前逻辑未被使用，碎颅已改为对眩晕目标概率暴击
        return 0f;
    }

    /// <summary>
    /// 检查目标是否眩晕
    /// </summary>
    public static bool 检查是否眩晕(character 角色)
    {
        // 像 Buff 类型.眩晕
        if (角色 == null || 角色.debuff == null) return false;

        // Walks the child objects under the debuff transform. Any Buff of type 眩晕, or any Buff
        // whose form is 停止行为, counts as a stun.
        foreach (Transform 子物体 in 角色.debuff)
        {
            Buff 子Buff = 子物体.GetComponent<Buff>();
            if (子Buff != null && (子Buff.类型 == Buff.buff类型.眩晕 || 子Buff.形式 == Buff.生效形式.停止行为))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 获取狂热加成
    /// </summary>
    public static float 获取狂热加成(character 角色, bool 是暴击)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(角色, "node_44_brk_frenzy");
        if (等级 <= 0) return 0f;

        // Creates the entries on first use. With a timer of 0, the timeout check below resets the
        // stacks as soon as game time passes 5 s.
        if (!_狂热层数.ContainsKey(角色)) _狂热层数[角色] = 0;
        if (!_狂热计时.ContainsKey(角色)) _狂热计时[角色] = 0;

        // 检查是否超时
        if (Time.time - _狂热计时[角色] > 5f)
        {
            _狂热层数[角色] = 0;
        }

        // 更新层数
        if (是暴击)
        {
            // A crit adds one stack, capped at 5, and refreshes the timer. The result is stacks ×
            // points × 0.1, so 3 stacks at 2 points give 0.6.
            _狂热层数[角色] = Mathf.Min(5, _狂热层数[角色] + 1);
            _狂热计时[角色] = Time.time;
        }

        return _狂热层数[角色] * 等级 * 0.1f;
    }

    /// <summary>
    /// 应用盾击嘲讽
    /// </summary>
    public static void 应用盾击嘲讽(character 释放者, character 目标)
    {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;

        // 嘲讽数量 is the maximum number of enemies to pull; zero or less means no pull.
        int 嘲讽数量 = 获取文档整数加成(释放者, "node_35_knt_shield_taunt", 5);
        if (嘲讽数量 > 0)
        {
            List<character> 被拉来的目标 = 获取盾击拉取目标(释放者, 目标, 嘲讽数量);
            for (int i = 0; i < 被拉来的目标.Count; i++)
            {
                // The index and the total are passed on so that the pulled enemies are spread
                // evenly around the caster instead of stacking on one point.
                拉到释放者身边(释放者, 被拉来的目标[i], i, 被拉来的目标.Count);
            }
        }
    }

    /// <summary>
    /// The hit target is taken first if it is valid. The method then repeatedly takes the nearest
    /// remaining valid enemy within 6 units of the hit target's position, until 最大数量 is reached or
    /// no candidate is left. Each pass rescans the whole enemy layer.
    /// </summary>
    private static List<character> 获取盾击拉取目标(character 释放者, character 命中目标, int 最大数量)
    {
        List<character> 结果 = new List<character>();
        if (释放者 == null || 命中目标 == null || 最大数量 <= 0)
            return 结果;

        尝试加入盾击拉取目标(结果, 命中目标, 最大数量);
        if (结果.Count >= 最大数量 || 层级.Instance == null || 层级.Instance.敌人层 == null)
            return 结果;

        Vector3 参考点 = 命中目标.transform.position;
        Transform 敌人层 = 层级.Instance.敌人层;

        while (结果.Count < 最大数量)
        {
            character 最近目标 = null;
            float 最近距离平方 = float.MaxValue;

            for (int i = 0; i < 敌人层.childCount; i++)
            {
                character 候选 = 敌人层.GetChild(i).GetComponent<character>();
                if (!是有效盾击拉取目标(候选) || 结果.Contains(候选))
                    continue;

                float 距离平方 = (候选.transform.position - 参考点).sqrMagnitude;
                // Squared distances avoid a square root. A candidate exactly 6 units away (36) is
                // still accepted, and ties keep the earlier child.
                if (距离平方 > 6f * 6f || 距离平方 >= 最近距离平方)
                    continue;

                最近目标 = 候选;
                最近距离平方 = 距离平方;
            }

            if (最近目标 == null)
            {
                break;
            }

            结果.Add(最近目标);
        }

        return 结果;
    }

    private static void 尝试加入盾击拉取目标(List<character> 目标列表, character 目标, int 最大数量)
    {
        if (目标列表 == null || 目标列表.Count >= 最大数量 || !是有效盾击拉取目标(目标) || 目标列表.Contains(目标))
            return;
        目标列表.Add(目标);
    }

    private static bool 是有效盾击拉取目标(character 目标)
    {
        // Dead, zero-HP, or forced-movement-immune enemies are never pulled.
        return 目标 != null && 目标.true_hp > 0 && 目标.状态 != 角色状态.死亡 && !目标.免疫强制位移;
    }

    private static void 拉到释放者身边(character 释放者, character 目标, int 序号, int 总数)
    {
        if (释放者 == null || 目标 == null)
            return;

        // The angles are evenly spaced: 4 targets land at 0°, 90°, 180° and 270°, each 0.65 units
        // from the caster in the XY plane. A single target goes to +0.65 on x.
        float 角度 = 总数 <= 1 ? 0f : Mathf.PI * 2f * 序号 / 总数;
        Vector3 偏移 = new Vector3(Mathf.Cos(角度), Mathf.Sin(角度), 0f) * 0.65f;
        目标.transform.position = 释放者.transform.position + 偏移;
    }

    /// <summary>
    /// 圣光守护（阻挡后奶妈/铁壁）
    /// </summary>
    public static void 触发圣光守护(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return;

        int 等级 = 天赋管理器.Instance.获取天赋点数(角色, "node_38_knt_holy_guard");
        if (等级 > 0)
        {
            // Writes into the same dictionary that 尝试文档圣光守护回复 uses for its 10 s cooldown. A call
            // here therefore starts that cooldown as well.
            _圣光守护时间[角色] = Time.time;
        }
    }

    /// <summary>
    /// 获取圣光守护奶妈增幅
    /// </summary>
    public static float 获取圣光守护加成(character 角色)
    {
        // 此方法当前逻辑未被使用，实际奶妈增幅在铁壁技能中处理
        return 0f;
    }

    /// <summary>
    /// 尝试处理文档描述的圣光守护回复效果。
    /// </summary>
    public static void 尝试文档圣光守护回复(character 角色)
    {
        if (角色 == null || 角色.角色职业 != character.职业.骑士)
            return;

        // Only knights are affected, and the heal triggers at most once per 10 s. 3 points pass
        // 0.12 to 文档回复生命.
        int 等级 = 获取文档天赋点数(角色, "node_38_knt_holy_guard");
        if (等级 <= 0)
            return;

        if (_圣光守护时间.TryGetValue(角色, out float 上次触发) && Time.time - 上次触发 < 10f)
            return;

        _圣光守护时间[角色] = Time.time;
        文档回复生命(角色, 等级 * 0.04f);
    }

    /// <summary>
    /// 获取受控时间减略（CC免疫增加）
    /// </summary>
    public static float 获取受控时间减免(character 角色)
    {
        // 此方法当前逻辑未被使用，实际CC免疫在character类中处理
        return 0f;
    }

    /// <summary>
    /// 触发格挡反击
    /// </summary>
    public static void 触发格挡反击(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return;

        int 等级 = 天赋管理器.Instance.获取天赋点数(角色, "node_43_knt_block_counter");
        if (等级 > 0)
        {
            // This is a one-shot flag. The next call to 获取格挡反击暴击加成 consumes it and returns 20%
            // exactly once.
            _格挡反击标记[角色] = true;
        }
    }

    /// <summary>
    /// 获取格挡反击暴击加成
    /// </summary>
    public static float 获取格挡反击暴击加成(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;

        if (_格挡反击标记.ContainsKey(角色) && _格挡反击标记[角色])
        {
            // The flag is cleared before returning, so only one attack gets the crit bonus per
            // block.
            _格挡反击标记[角色] = false;
            return 0.20f;
        }

        return 0f;
    }

    #endregion

    #region 弓箭手效果

    /// <summary>
    /// 检查是否应用附魔箭效果（任意元素）
    /// </summary>
    public static bool 是否激活附魔箭(character 释放者)
    {
        if (释放者 == null || 天赋管理器.Instance == null) return false;
        if (释放者.角色职业 != character.职业.弓箭手) return false;

        // 检查是否点亮任意附魔箭
        return 获取附魔箭点数(释放者) > 0;
    }

    /// <summary>
    /// 应用附魔箭元素伤害加成
    /// 注意：此方法会把加成累加到子弹伤害，并返回本次加成值
    /// </summary>
    public static float 应用附魔箭(character 释放者, SkillBase 来源技能, ref float 子弹伤害)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        if (!是否激活附魔箭(释放者)) return 0f;

        int 触发点数 = 获取附魔箭点数(释放者);
        if (触发点数 <= 0) return 0f;

        // The key combines the caster, the skill name and the cast frame. Every bullet from one
        // cast therefore shares one key, and only the first bullet gets the bonus. Without a
        // skill, the current frame is used, so calls in the same frame share the key.
        int 技能帧号 = 来源技能 != null ? 来源技能.最近施法帧 : Time.frameCount;
        string 技能名 = 来源技能 != null ? 来源技能.技能名 : "unknown";
        string 触发键 = $"{释放者.角色ID}_{技能名}_{技能帧号}";
        if (_附魔箭本次施法触发键.Contains(触发键)) return 0f;

        // Example: 2 points give a 0.4 multiplier. Masteries of 100 + 50 + 50 give 200 × 0.4 = 80,
        // which is added to 子弹伤害 and also returned.
        float 元素加成倍率 = 触发点数 * 0.20f;
        float 加三元素 = (释放者.true_火焰掌握 + 释放者.true_雷电掌握 + 释放者.true_冰霜掌握) * 元素加成倍率;

        _附魔箭本次施法触发键.Add(触发键);
        // The whole set is cleared once it holds more than 20000 keys, which keeps its size
        // bounded.
        if (_附魔箭本次施法触发键.Count > 20000)
        {
            _附魔箭本次施法触发键.Clear();
        }

        子弹伤害 += 加三元素; // 累加到子弹伤害
        return 加三元素;
    }

    /// <summary>
    /// 应用元素箭矢（冰霜箭附加冰冻）
    /// </summary>
    public static void 应用元素箭矢(character 释放者, character 目标, string 元素类型)
    {
    }

    /// <summary>
    /// 获取精准暴击加成
    /// </summary>
    public static float 获取精准暴击加成(character 释放者)
    {

        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_38_arch_headshot");
        return 等级 * 0.03f; // 每级3%暴击
    }

    /// <summary>
    /// 触发精灵结界（闪避时）
    /// </summary>
    public static void 尝试触发精灵结界(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_36_elf_barrier");
        if (等级 > 0)
        {
            // Each point adds 6% of max HP, but the total shield is capped at 1.5 × max HP. With
            // max HP 1000 and 2 points, 120 is added; a shield of 1450 would end at 1500.
            long 护盾量 = System.Math.Max(0L, (long)System.Math.Round(释放者.true_maxHP * 0.06f * 等级));
            long 护盾上限 = System.Math.Max(0L, (long)System.Math.Round(释放者.true_maxHP * 1.5f));
            释放者.true_护盾 = character.Clamp护盾(System.Math.Min(护盾上限, 释放者.true_护盾 + 护盾量));
        }
    }

    /// <summary>
    /// 触发灵巧（冲刺结束时）
    /// </summary>
    public static void 触发灵巧(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return;

        int 等级_喵舞 = 天赋管理器.Instance.获取天赋点数(角色, "node_35_assn_cat_dance");
        if (等级_喵舞 > 0)
        {
            // Each dash end adds one guaranteed crit charge, and the charges accumulate.
            角色.必定暴击次数++;
        }

        int 等级_灵巧 = 天赋管理器.Instance.获取天赋点数(角色, "node_41_elf_agility");
        if (等级_灵巧 > 0)
        {
            // This is a one-shot flag that 获取灵巧暴击加成 consumes, giving +10% once.
            _灵巧标记[角色] = true;
        }
    }

    /// <summary>
    /// 获取灵巧加成
    /// </summary>
    public static float 获取灵巧暴击加成(character 角色)
    {
        if (角色 == null) return 0f;

        if (_灵巧标记.ContainsKey(角色) && _灵巧标记[角色])
        {
            _灵巧标记[角色] = false;
            return 0.10f;
        }

        return 0f;
    }

    /// <summary>
    /// 检查精灵导引效果
    /// </summary>
    public static bool 检查精灵导引(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return false;

        int 等级 = 天赋管理器.Instance.获取天赋点数(角色, "node_42_elf_guide");
        // Rolls 6% per point on every call, so each check is independent.
        float 概率 = 等级 * 0.06f;
        return UnityEngine.Random.value < 概率;
    }

    #endregion

    #region 猎人效果

    /// <summary>
    /// 应用宠物加成
    /// </summary>
    public static void 应用宠物加成(character 主人, character 宠物)
    {
        if (天赋管理器.Instance == null || 主人 == null || 宠物 == null) return;

        float 冷却缩减 = 0;
        // Adding 0 still clamps the pet's existing cooldown reduction into [0, 0.7].
        宠物.true_冷却缩减 = UnityEngine.Mathf.Clamp(宠物.true_冷却缩减 + 冷却缩减, 0f, 0.7f);

        float 百分比伤害加成 = 获取驯兽精通伤害加成(主人);
        if (百分比伤害加成 > 0f)
        {
            // Scales the pet's current damage values in place, so each call compounds. For
            // example, a 0.4 bonus turns a max damage of 50 into 70.
            宠物.true_最大物理伤害 = 安全四舍五入到正整型(宠物.true_最大物理伤害 * (1.0 + 百分比伤害加成), 1);
            宠物.true_最小物理伤害 = 安全四舍五入到正整型(宠物.true_最小物理伤害 * (1.0 + 百分比伤害加成), 1);
        }

        // Attack-speed bonuses are added to the pet's cooldown reduction under the same 0.7 cap.
        float 攻速加成 = 获取猎捕本能减速(主人) + 获取野猪攻速加成(主人);
        if (攻速加成 > 0f)
        {
            宠物.true_冷却缩减 = UnityEngine.Mathf.Clamp(宠物.true_冷却缩减 + 攻速加成, 0f, 0.7f);
        }

        float 兽牙加成 = 获取兽牙加成(主人);
        if (兽牙加成 > 0f)
        {
            宠物.true_暴击伤害 += 兽牙加成;
        }

        float 兽群加成 = 获取兽群暴击伤害加成(主人);
        if (兽群加成 > 0f)
        {
            宠物.true_暴击伤害 += 兽群加成;
        }
    }

    /// <summary>
    /// 自动机伤害加成（驯兽精通）
    /// </summary>
    public static float 获取驯兽精通伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_18_pet");
        // 8% per pet point, plus the document bonuses from the trap mastery and boar nodes.
        return 等级 * 0.08f + 获取文档百分比加成(释放者, "node_37_hnt_trap_mastery", 0.4f) + 获取文档百分比加成(释放者, "node_41_hnt_boar", 0.4f);
    }

    private static float 获取野猪攻速加成(character 释放者)
    {
        return 获取文档百分比加成(释放者, "node_41_hnt_boar", 0.3f);
    }

    public static float 获取驯兽精通攻速加成(character 释放者)
    {
        return 0f;
    }

    #endregion

    #region 法师效果

    /// <summary>
    /// 卢恩术士伤害加成（火球爆炸范围和元素冲击）
    /// </summary>
    public static float 获取火球爆炸范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_35_warlock_fireball");
        return 等级 * 0.08f; // 每级+8%爆炸范围
    }

    /// <summary>
    /// 获取冰枪反弹几率（基础33%，随天赋提升）
    /// </summary>
    public static int 获取冰枪反弹加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_36_frs_shaved_ice");
        // Integer division: 0–2 points give 0, and 3–5 points give 1.
        return 等级 / 3; // 每级+33.33%反弹
    }

    /// <summary>
    /// 获取节流术减伤加成（法伤转物理）
    /// </summary>
    public static float 获取法术节流加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        return 获取文档百分比加成(释放者, "node_36_mage_spell_throttle", 0.3f);
    }

    /// <summary>
    /// 获取奥术飞弹跳弹次数
    /// </summary>
    public static int 获取奥术飞弹跳弹次数(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_35_mage_arcane_missile");
        return 等级 / 3; // 每级+33.33%几率额外弹射
    }

    /// <summary>
    /// 获取奥数飞弹额外弹射
    /// </summary>
    public static int 获取奥数飞弹额外弹射(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_35_mage_arcane_missile");
        // Uses the same node and integer division as 获取奥术飞弹跳弹次数, so the two always return the same
        // value.
        return 等级 / 3; // 整数计算
    }

    /// <summary>
    /// 获取法术暴击率（元素亲和）
    /// </summary>
    public static float 获取法术暴击率加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_mage_element_affinity");
        return 等级 * 0.01f; // 每级1%暴击
    }

    /// <summary>
    /// 获取法术暴击伤害（元素亲和）
    /// </summary>
    public static float 获取法术暴击伤害加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_mage_element_affinity");
        // 8% crit damage per point, plus the spell-crit document bonus.
        return 等级 * 0.08f + 获取文档百分比加成(释放者, "node_39_mage_spell_crit", 0.4f);
    }

    /// <summary>
    /// 获取魔法增幅（魔伤提升）
    /// </summary>
    public static float 获取魔法增幅加成(character 释放者)
    {
        // 此方法当前逻辑未被使用，魔法增幅已在character.cs中处理
        return 0f;
    }

    /// <summary>
    /// 获取快速吟唱前摇减免
    /// </summary>
    public static float 获取快速吟唱前摇减免(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_mage_fast_cast");
        // Each point reduces the cast wind-up by 6%.
        return 等级 * 0.06f;
    }

    /// <summary>
    /// 获取法力源泉伤害加成
    /// </summary>
    public static float 获取法力源泉加成(character 释放者)
    {
        return 获取文档百分比加成(释放者, "node_40_mage_mana_pool", 0.5f);
    }

    /// <summary>
    /// 获取魔法盾减伤加成
    /// </summary>
    public static float 获取魔法盾减伤加成(character 角色)
    {
        // 此方法当前逻辑未被使用，魔法盾减伤已在physical_perticle.cs中处理
        return 0f;
    }

    /// <summary>
    /// 获取魔法盾减伤持续时间加成（魔法盾时长延长）
    /// </summary>
    public static float 获取魔法盾持续时间加成(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;

        return 天赋管理器.Instance.获取技能特殊浮点加成(角色, "战技_护盾");
    }

    /// <summary>
    /// 获取魔法盾可吸收伤害量加成
    /// </summary>
    public static float 获取魔法盾吸收量加成(character 角色)
    {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;

        return 获取文档百分比加成(角色, "node_38_mage_magic_shield", 0.4f);
    }

    /// <summary>
    /// 记录奥术涌动施法次数
    /// </summary>
    public static void 记录奥术涌动施法(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_mage_keystone_arcane");
        if (等级 > 0)
        {
            // 检查是否在冷却中
            if (_奥术涌动冷却到期.TryGetValue(释放者, out float 冷却到期) && 冷却到期 > Time.time)
                return;

            // 如果已经准备好，跳过
            if (_奥术涌动准备.TryGetValue(释放者, out bool 已准备) && 已准备) return;

            // 增加计数
            if (!_奥术涌动计数.ContainsKey(释放者))
                _奥术涌动计数[释放者] = 0;

            _奥术涌动计数[释放者]++;

            // 检查是否达到5次（文档修正：5次）
            if (_奥术涌动计数[释放者] >= 5)
            {
                _奥术涌动计数[释放者] = 0;
                _奥术涌动准备[释放者] = true;
            }
        }
    }

    /// <summary>
    /// 尝试消耗奥术涌动
    /// </summary>
    public static bool 尝试消耗奥术涌动(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return false;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_mage_keystone_arcane");
        if (等级 <= 0) return false;

        // 检查是否在 CD 中
        if (_奥术涌动冷却到期.TryGetValue(释放者, out float 冷却到期) && 冷却到期 > Time.time)
        {
            return false; // 冷却未结束
        }

        if (!_奥术涌动准备.TryGetValue(释放者, out bool 已准备) || !已准备)
            return false;

        // 消耗并进入冷却
        _奥术涌动准备[释放者] = false;
        _奥术涌动冷却到期[释放者] = Time.time + 12f; // 12秒冷却
        return true;
    }

    /// <summary>
    /// 获取雷遁距离加成
    /// </summary>
    public static float 获取雷遁距离加成(character 释放者)
    {
        // redesign: flow tempo skill; no direct distance mutation
        return 0f;
    }

    /// <summary>
    /// 触发雷遁（传送时）
    /// </summary>
    public static void 触发雷遁(character 释放者, SkillBase 触发技能 = null)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_ltg_blink");
        if (等级 > 0)
        {
            // Hits every collider within 4 units whose character belongs to the monster team. The
            // raw damage is thunder mastery × 1.5 × points, with a minimum of 1, so 100 mastery at
            // 2 points gives 300 before defence.
            Collider2D[] 周围敌人 = Physics2D.OverlapCircleAll(释放者.transform.position, 4f);
            foreach (var col in 周围敌人)
            {
                character 目标 = col.GetComponent<character>();
                if (目标 != null && 目标.角色队伍 == character.队伍.怪物)
                {
                    int 预计算伤害 = 安全四舍五入到正整型(释放者.true_雷电掌握 * 1.5 * 等级, 1);
                    int 最终伤害 = character.计算防御后伤害(目标, UnityEngine.Mathf.Max(1, 预计算伤害), 释放者, 150f, -1f, true, false);
                    if (最终伤害 > 0)
                    {
                        if (GamePlay.Instance != null)
                        {
                            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, 最终伤害.ToString());
                        }
                        // The damage is attributed to the triggering skill, or to the caster's 战技
                        // when no skill is given.
                        结算天赋直接伤害(释放者, 目标, 最终伤害, "雷遁", 触发技能 ?? 释放者.战技);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 获取冰刃额外冰冻几率
    /// </summary>
    public static float 获取冰刃额外冰冻几率(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_35_frs_ice_blade");
        // Each point adds 10% freeze chance.
        return 等级 * 0.10f;
    }

    /// <summary>
    /// 获取冰封增伤
    /// </summary>
    public static float 获取冰封增伤(character 释放者)
    {
        // 此方法当前逻辑未被使用，冰封增伤已改为扩散传播效果
        return 0f;
    }

    public static float 获取暴风雪冰冻增伤(character 释放者)
    {
        return 获取文档百分比加成(释放者, "node_39_frs_frozen_dmg", 0.5f);
    }

    public static float 获取冰心暴击加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        // Each point adds 1.2% crit chance.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_44_frs_glacier_core") * 0.012f;
    }

    public static float 获取绝对零度冻结延长(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        // Each point adds 2 to the freeze duration.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_40_frs_ice_armor") * 2f;
    }

    public static float 获取永冻冻结延长(character 释放者)
    {
        return 0f; // redesign: core skill (e_03)
    }

    /// <summary>
    /// 获取天赋来源角色。
    /// </summary>
    public static character 获取天赋来源(character 释放者)
    {
        // The talent source is the caster itself.
        return 释放者;
    }

    /// <summary>
    /// 获取冰墙持续加成
    /// </summary>
    public static float 获取冰墙持续加成(character 释放者)
    {
        return 0f; // redesign: moved to core skill (e_07)
    }

    /// <summary>
    /// 获取冰墙减速加成
    /// </summary>
    public static float 获取冰墙减速加成(character 释放者)
    {
        return 0f;
    }

    #endregion

    #region 骑士效果

    #endregion

    #region 元素效果

    /// <summary>
    /// 炼金 S 级中立天赋触发
    /// </summary>
    public static void 触发炼金术S(character 释放者)
    {
    }

    #endregion

    #region 通用检查方法

    /// <summary>
    /// 获取寒流范围加成（冰封触发时）
    /// </summary>
    public static float 获取寒流范围加成(character 释放者)
    {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_frs_frost_nova");
        // Each point adds 8%, so 3 points give 0.24.
        return 等级 * 0.08f; // 文档：范围+8%
    }
    #endregion
}
