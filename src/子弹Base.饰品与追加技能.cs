/*
 * Spawns bonus skills from accessory affixes and thunder-mage talents, computes bullet damage,
 * keeps per-transform tween records and per-caster cooldown dictionaries, and sends a bullet back
 * at a new target. The shared static dictionaries (activeTweens and the cooldown tables, keyed by
 * transform or caster instance ID) are pruned on timers, not on every call. Each trigger path runs
 * the same way: guards and a random roll, then 创建饰品技能实例 clones a skill under the "__临时触发技能表"
 * container, the caller sets bullet count and multiplier, calls 开始释放技能, and then 安排临时技能自动清理
 * schedules its destruction. Every trigger refuses to fire when the source skill's parent is that
 * container, which stops spawned skills from spawning more.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System;
using UnityEngine.Tilemaps;
using TMPro;
using UnityEngine.UI;

public partial class 子弹Base : MonoBehaviour
{
    /// <summary>
    /// Draws a value from the caster's min/max range through 安全随机整数包含上限 and scales it by 伤害倍率 read
    /// as a percentage: a multiplier of 150 with a roll of 40 gives 60. Only 伤害类型.魔法 takes the
    /// magic range; every other type uses the physical range.
    /// </summary>
    private float 计算基础伤害(伤害类型 类型, character 释放人, long 伤害倍率)
    {
        if (类型 == 伤害类型.魔法)
        {
            double 魔法 = character.安全随机整数包含上限(释放人.true_最小魔法伤害, 释放人.true_最大魔法伤害);
            // 神眷者寄生投射物额外叠加原始施放者的黑暗掌握。
            if (是神眷者寄生投射物())
            {
                // Falls back to 释放人 when there is no parent skill or it has no caster, so the
                // bonus still applies to directly fired projectiles.
                var 施放者 = 父技能 != null && 父技能.释放者 != null ? 父技能.释放者 : 释放人;
                if (施放者 != null)
                {
                    魔法 += 施放者.true_黑暗掌握;
                }
            }
            // With a multiplier of 120, a roll of 50 and 黑暗掌握 of 10, the magic value is 60 and the
            // result is 72.
            return (float)((double)伤害倍率 / 100 * 魔法);
        }
        double 物理 = character.安全随机整数包含上限(释放人.true_最小物理伤害, 释放人.true_最大物理伤害);
        return (float)((double)伤害倍率 / 100 * 物理);
    }

    /// <summary>
    /// Hyperbolic reduction, baseDamage / (1 + defense / k), floored at baseDamage × 最低伤害比例. Base
    /// 100, defense 150, k 150 gives 50, above the floor of 5. Defense 3000 gives about 4.76, so
    /// the floor of 5 is returned. k of 0 returns the base unchanged, which avoids dividing by
    /// zero.
    /// </summary>
    public float CalculateDamage(float baseDamage, float defense, float k = 150f, float 最低伤害比例 = 0.05f)
    {
        if (k == 0)
        {
            return baseDamage;
        }
        // Negative defense would raise damage above the base, so it is treated as zero. The ratio
        // is clamped to [0,1].
        defense = Mathf.Max(0f, defense);
        最低伤害比例 = Mathf.Clamp01(最低伤害比例);
        float 减害后 = baseDamage / (1 + defense / k);
        if (最低伤害比例 <= 0f)
        {
            return 减害后;
        }
        float 伤害下限 = baseDamage * 最低伤害比例;
        return Mathf.Max(减害后, 伤害下限);
    }

    /// <summary>
    /// Stops every movement tween on this bullet: first the tween tracked in activeTweens, then any
    /// DOTween tween that targets the transform or rb2d. It ends with the throttled sweep of the
    /// shared table.
    /// </summary>
    private void CleanupTween()
    {
        if (transform != null)
        {
            // 1. 先清理我们自己的追踪记录
            if (activeTweens.ContainsKey(transform))
            {
                var tween = activeTweens[transform];
                // Kill(false) does not complete the tween, so the OnComplete callback that would
                // remove the record never runs. That is why the entry is removed by hand on the
                // next line.
                tween?.Kill(false);
                activeTweens.Remove(transform);
            }

            // 2. 清理该 Transform 上的所有补间动画
            // 使用 DOTween.Kill(target) 而不是 targetGameObject.DOKill()
            DOTween.Kill(transform, false);

            // 3. 同样清理可能关联的Rigidbody2D动画
            if (rb2d != null)
            {
                DOTween.Kill(rb2d, false);
            }
        }

        CleanupInactiveTweens();
    }

    /// <summary>
    /// Sweeps the whole shared tween table at most once per interval from 获取Tween全表清理间隔. An entry
    /// is dropped when its transform is destroyed (Unity's == null), its tween is null, or its
    /// tween is no longer active.
    /// </summary>
    private static void CleanupInactiveTweens()
    {
        if (activeTweens.Count == 0)
        {
            return;
        }

        var currentTime = Time.time;
        var tweenCleanupInterval = 获取Tween全表清理间隔();
        // The comparison is <=, so the sweep is skipped until strictly more than the interval has
        // passed since the last one.
        if (currentTime - lastTweenCleanupTime <= tweenCleanupInterval)
        {
            return;
        }

        lastTweenCleanupTime = currentTime;
        // Keys are collected into the reused list first, because a Dictionary cannot be modified
        // while it is being enumerated.
        _tweenCleanupKeys.Clear();
        foreach (var kvp in activeTweens)
        {
            if (kvp.Key == null || kvp.Value == null || !kvp.Value.IsActive())
            {
                _tweenCleanupKeys.Add(kvp.Key);
            }
        }

        foreach (var key in _tweenCleanupKeys)
        {
            activeTweens.Remove(key);
        }
    }

    /// <summary>
    /// Picks the sweep interval. With fewer than 48 tracked tweens it returns 8s, in the editor or
    /// a debug build 5s, during combat or while the battle screen is active 3s, and otherwise 5s.
    /// </summary>
    private static float 获取Tween全表清理间隔()
    {
        if (activeTweens.Count < 48)
        {
            return 8f;
        }

        if (Application.isEditor || Debug.isDebugBuild)
        {
            return 5f;
        }

        try
        {
            // Any exception thrown while reading these singletons is swallowed, and the method
            // falls through to the 5s default.
            if ((GamePlay.Instance != null && GamePlay.Instance.战斗模式) ||
                (层级.Instance != null && 层级.Instance.战斗画面 != null && 层级.Instance.战斗画面.activeInHierarchy))
            {
                return 3f;
            }
        }
        catch
        {
        }

        return 5f;
    }

    /// <summary>
    /// Runs at most every 5 seconds and removes cooldown entries whose next-allowed time has
    /// passed.
    /// </summary>
    private static void 清理过期冷却字典()
    {
        var currentTime = Time.time;
        if (currentTime < _下次冷却字典清理时间)
        {
            return;
        }
        _下次冷却字典清理时间 = currentTime + 5f;

        清理过期字典项(忍法雷袭下次允许触发时间, currentTime);
        清理过期字典项(雷袭特效下次允许时间, currentTime);
        清理过期字典项(剑魂下次允许触发时间, currentTime);
        清理过期字典项(球状闪电词条下次可触发时间, currentTime);
        // 剑魂触发累积概率 stores probabilities, not times, so NaN is passed to make the helper empty it
        // completely on every sweep.
        清理过期字典项(剑魂触发累积概率, float.NaN);
    }

    /// <summary>
    /// Removes every entry whose value is at or below 当前时间; NaN removes all entries. An entry at
    /// 12.0 with 当前时间 12.5 is removed, and one at 13.0 is kept. The static _冷却清理键缓存 is shared by
    /// all calls, so this must not be called reentrantly.
    /// </summary>
    private static void 清理过期字典项(Dictionary<int, float> 字典, float 当前时间)
    {
        if (字典 == null || 字典.Count == 0)
        {
            return;
        }

        _冷却清理键缓存.Clear();
        foreach (var kv in 字典)
        {
            if (float.IsNaN(当前时间) || kv.Value <= 当前时间)
            {
                _冷却清理键缓存.Add(kv.Key);
            }
        }

        if (_冷却清理键缓存.Count == 0)
        {
            return;
        }

        for (int i = 0; i < _冷却清理键缓存.Count; i++)
        {
            字典.Remove(_冷却清理键缓存[i]);
        }
    }

    /// <summary>
    /// Drops one character's entries from every cooldown table. An ID of 0 is ignored.
    /// </summary>
    public static void 清理角色相关静态缓存(int 实例ID)
    {
        if (实例ID == 0)
        {
            return;
        }

        忍法雷袭下次允许触发时间.Remove(实例ID);
        雷袭特效下次允许时间.Remove(实例ID);
        剑魂下次允许触发时间.Remove(实例ID);
        剑魂触发累积概率.Remove(实例ID);
        球状闪电词条下次可触发时间.Remove(实例ID);
    }

    /// <summary>
    /// Resets every static table. Tweens that are still active are killed without completing, and
    /// then the tween table is emptied.
    /// </summary>
    public static void 清理全局静态缓存()
    {
        忍法雷袭下次允许触发时间.Clear();
        雷袭特效下次允许时间.Clear();
        剑魂下次允许触发时间.Clear();
        剑魂触发累积概率.Clear();
        球状闪电词条下次可触发时间.Clear();

        foreach (var kvp in activeTweens)
        {
            if (kvp.Value != null && kvp.Value.IsActive())
            {
                kvp.Value.Kill(false);
            }
        }
        activeTweens.Clear();
    }

    /// <summary>
    /// Keeps at most one tracked world-space move per transform. If an active tween exists and the
    /// bullet's current position is within TWEEN_REUSE_THRESHOLD of the new end point, that tween
    /// is returned as is, and the new duration is ignored. Otherwise the old tween is killed and
    /// replaced.
    /// </summary>
    private Tween OptimizedDOMove(Vector3 endValue, float duration)
    {
        // 清理之前的补间动画（使用Transform作为key，更稳定）
        if (activeTweens.ContainsKey(transform))
        {
            var existingTween = activeTweens[transform];
            if (existingTween != null && existingTween.IsActive())
            {
                // 如果目标位置相近，复用现有动画
                if (Vector3.Distance(transform.position, endValue) < TWEEN_REUSE_THRESHOLD)
                {
                    return existingTween;
                }
                else
                {
                    existingTween.Kill(false);
                }
            }
        }

        var newTween = transform.DOMove(endValue, duration);
        activeTweens[transform] = newTween;

        // 动画完成后清理记录
        newTween.OnComplete(() =>
        {
            if (activeTweens.ContainsKey(transform))
            {
                activeTweens.Remove(transform);
            }
        });

        return newTween;
    }

    /// <summary>
    /// Same reuse-or-replace rule as OptimizedDOMove, but the distance is measured on localPosition
    /// against a local-space end point.
    /// </summary>
    private Tween OptimizedDOLocalMove(Vector3 endValue, float duration)
    {
        // 清理之前的补间动画（使用Transform作为key，更稳定）
        if (activeTweens.ContainsKey(transform))
        {
            var existingTween = activeTweens[transform];
            if (existingTween != null && existingTween.IsActive())
            {
                if (Vector3.Distance(transform.localPosition, endValue) < TWEEN_REUSE_THRESHOLD)
                {
                    return existingTween; // 复用补间
                }
                existingTween.Kill(false);
            }
        }

        // 确保使用本地坐标
        var newTween = transform.DOLocalMove(endValue, duration);
        activeTweens[transform] = newTween;

        // 动画完成后清理记录
        newTween.OnComplete(() =>
        {
            if (activeTweens.ContainsKey(transform))
            {
                activeTweens.Remove(transform);
            }
        });

        return newTween;
    }

    /// <summary>
    /// Only player casters can fire accessory skills. The 雷霆手环 and 龙牙项链 rolls are independent, so a
    /// single hit can launch both.
    /// </summary>
    private void 尝试触发饰品技能(character 释放者, character 目标, SkillBase 来源技能)
    {
        if (释放者 == null || 目标 == null || 释放者.类型 != character.角色类型.玩家)
        {
            return;
        }

        // 防止饰品技能自己的临时弹体再次触发饰品技能，形成递归链
        if (来源技能 != null && 来源技能.transform != null)
        {
            var 父节点 = 来源技能.transform.parent;
            // Skills created by 创建饰品技能实例 live under this container, so a hit coming from one of
            // them stops here instead of chaining.
            if (父节点 != null && string.Equals(父节点.name, "__临时触发技能表", StringComparison.Ordinal))
            {
                return;
            }
        }

        if (饰品词条管理器.Instance == null)
        {
            return;
        }

        if (饰品词条管理器.Instance.尝试触发雷霆手环(释放者, 来源技能, out var 雷霆手环词条))
        {
            var 雷霆手环技能 = 创建饰品技能实例(释放者, 雷霆手环词条.触发技能Prefab, 来源技能);
            if (雷霆手环技能 != null)
            {
                AffixVFXHelper.播放暴击风暴特效(目标.transform.position);
                // The bullet count is overridden only when the affix gives a positive value;
                // otherwise the prefab's own count stays.
                if (雷霆手环词条.额外弹射次数 > 0)
                {
                    // 自定义触发技能的弹射数来自词条。
                    雷霆手环技能.子弹数量 = 雷霆手环词条.额外弹射次数;
                }

                雷霆手环技能.开始释放技能();
                安排临时技能自动清理(雷霆手环技能);
            }
        }

        if (饰品词条管理器.Instance.尝试触发龙牙项链技能(释放者, 来源技能, out var 龙牙项链词条))
        {
            var 龙牙项链技能 = 创建饰品技能实例(释放者, 龙牙项链词条.触发技能Prefab, 来源技能);
            if (龙牙项链技能 != null)
            {
                AffixVFXHelper.播放火焰增伤特效(目标.transform.position);
                // 火焰增伤类型：由词条动态衍生倍率。
                龙牙项链技能.临时伤害倍率 = Mathf.Max(0.01f, 1f + 龙牙项链词条.属性增伤百分比);
                龙牙项链技能.开始释放技能();
                安排临时技能自动清理(龙牙项链技能);
            }
        }
    }

    /// <summary>
    /// Reuses or adds a 临时技能自动销毁 component and starts it with the computed delay, so the clone does
    /// not stay under the container.
    /// </summary>
    private static void 安排临时技能自动清理(SkillBase 技能实例)
    {
        if (技能实例 == null || 技能实例.gameObject == null)
        {
            return;
        }

        float 清理延迟 = 计算临时技能清理延迟(技能实例);

        // 用独立组件兜底销毁，避免临时技能长期滞留在 __临时触发技能表 下。
        临时技能自动销毁 自动销毁组件 = 技能实例.GetComponent<临时技能自动销毁>();
        if (自动销毁组件 == null)
        {
            自动销毁组件 = 技能实例.gameObject.AddComponent<临时技能自动销毁>();
        }
        自动销毁组件.初始化(清理延迟);
    }

    /// <summary>
    /// Estimates how long the clone needs: 0.5, plus the wait and delay times, plus (bullets − 1) ×
    /// interval, plus the bullet lifetime (at least 0.5) or 2s when there is no bullet, plus 0.35,
    /// clamped to [1.5, 8]. For wait 0.2, 3 bullets at 0.1s and lifetime 1, that is 1.9 + 0.35 =
    /// 2.25. A null instance gives 3.
    /// </summary>
    private static float 计算临时技能清理延迟(SkillBase 技能实例)
    {
        if (技能实例 == null)
        {
            return 3f;
        }

        float 延迟 = 0.5f;
        延迟 += Mathf.Max(0f, 技能实例.等待释放子弹时间);
        延迟 += Mathf.Max(0f, 技能实例.延迟子弹释放);
        延迟 += Mathf.Max(0, 技能实例.获取实际子弹数量() - 1) * Mathf.Max(0f, 技能实例.子弹间隔);

        if (技能实例.子弹 != null)
        {
            var 子弹实例 = 技能实例.子弹.GetComponent<子弹Base>();
            if (子弹实例 != null)
            {
                延迟 += Mathf.Max(0.5f, 子弹实例.生命周期);
            }
        }
        else
        {
            // 无弹体实例的技能也给一个短缓冲，允许命中检测/动画先完成。
            延迟 += 2f;
        }

        // 统一兜底上限，避免临时技能长期残留造成实体数量增长。
        return Mathf.Clamp(延迟 + 0.35f, 1.5f, 8f);
    }

    /// <summary>
    /// Ball-lightning affix trigger. It runs only for a living target hit by a thunder-mage
    /// player's 闪电链 that was not itself spawned into the container. It then requires a successful
    /// probability roll and an expired per-caster cooldown. Each rejection logs its reason when
    /// 开启球状闪电调试日志 is set.
    /// </summary>
    private void 尝试触发词条球状闪电(character 释放者, character 目标)
    {
        清理过期冷却字典();
        if (释放者 == null || 目标 == null)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 跳过触发: 释放者或目标为空");
            }
            return;
        }
        if (释放者.类型 != character.角色类型.玩家)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 跳过触发: 非玩家单位 caster=" + 释放者.Cname);
            }
            return;
        }
        if (释放者.角色职业 != character.职业.雷法师)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 跳过触发: 非雷法师 caster=" + 释放者.Cname + ", job=" + 释放者.角色职业);
            }
            return;
        }

        // 只允许“闪电链”触发，防止被衍生技能自触发导致递归放大伤害。
        if (父技能 == null || 父技能.技能名 != "闪电链")
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 跳过触发: 来源不是闪电链 source=" + (父技能 != null ? 父技能.技能名 : "null"));
            }
            return;
        }

        if (目标.true_hp <= 0 || 目标.状态 == 角色状态.死亡)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 跳过触发: 目标已死亡 target=" + 目标.Cname);
            }
            return;
        }

        if (父技能 != null && 父技能.transform != null)
        {
            var 父节点 = 父技能.transform.parent;
            if (父节点 != null && string.Equals(父节点.name, "__临时触发技能表", StringComparison.Ordinal))
            {
                if (开启球状闪电调试日志)
                {
                    Debug.Log("[球状闪电调试] 跳过触发: 来自临时技能表，防递归");
                }
                return;
            }
        }

        var 词条列表 = 释放者.获取所有装备词条();
        if (词条列表 == null || 词条列表.Count == 0)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 跳过触发: 没有装备词条 caster=" + 释放者.Cname);
            }
            return;
        }

        // The chance is the sum of 属性增伤百分比 across every equipped 词条_球状闪电, clamped to 1. Affixes at
        // 0.15 and 0.2 give 0.35, so a roll of 0.3 passes and 0.4 fails.
        float 触发概率 = 0f;
        for (int i = 0; i < 词条列表.Count; i++)
        {
            词条base 词条 = 词条列表[i];
            if (词条 == null || 词条.词条名称 != "词条_球状闪电")
            {
                continue;
            }
            // 全局增伤词条的“增伤百分比”直接作为触发概率。
            触发概率 += Mathf.Max(0f, 词条.属性增伤百分比);
        }

        触发概率 = Mathf.Clamp01(触发概率);
        if (触发概率 <= 0f)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 跳过触发: 概率<=0 caster=" + 释放者.Cname);
            }
            return;
        }

        var 随机 = UnityEngine.Random.value;
        if (开启球状闪电调试日志)
        {
            Debug.Log(string.Format("[球状闪电调试] 概率判定 caster={0}, target={1}, rate={2:F3}, roll={3:F3}", 释放者.Cname, 目标.Cname, 触发概率, 随机));
        }
        if (随机 > 触发概率)
        {
            return;
        }

        int 释放者ID = 释放者.GetInstanceID();
        if (球状闪电词条下次可触发时间.TryGetValue(释放者ID, out var 下次可触发时间) && Time.time < 下次可触发时间)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log(string.Format("[球状闪电调试] 跳过触发: 命中过密 caster={0}, readyAt={1:F3}", 释放者.Cname, 下次可触发时间));
            }
            return;
        }
        // The cooldown is stamped before the source skill is looked up, so a later failure still
        // uses up this window.
        球状闪电词条下次可触发时间[释放者ID] = Time.time + 词条球状闪电最短触发间隔;

        var 来源技能 = 获取球状闪电来源技能(释放者);
        if (来源技能 == null)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 触发失败: 找不到球状闪电来源技能 caster=" + 释放者.Cname);
            }
            return;
        }

        var 词条球状闪电技能 = 创建饰品技能实例(释放者, 来源技能, 父技能);
        if (词条球状闪电技能 == null)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 触发失败: 创建临时技能实例失败 caster=" + 释放者.Cname);
            }
            return;
        }
        // 词条触发固定单发，避免触发本体的弹数继续放大成群伤。
        词条球状闪电技能.子弹数量 = 1;
        词条球状闪电技能.临时伤害倍率 = 1f;
        // The caster's 目标 is overwritten before launch so that the new skill aims at the struck
        // enemy.
        释放者.目标 = 目标.gameObject;
        词条球状闪电技能.开始释放技能();
        安排临时技能自动清理(词条球状闪电技能);
        if (开启球状闪电调试日志)
        {
            Debug.Log(string.Format("[球状闪电调试] 触发成功 caster={0}, target={1}, 来源技能={2}, 实例={3}, 等级={4}", 释放者.Cname, 目标.Cname, 来源技能.技能名, 词条球状闪电技能.name, 词条球状闪电技能.等级));
        }
        if (GamePlay.Instance != null && 目标 != null)
        {
            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, 取本地化飞字("技能_球状闪电", "球状闪电"));
        }
        AffixVFXHelper.播放雷电增伤特效(目标.transform.position);
    }

    /// <summary>
    /// Sends this bullet back toward 新目标 as if 新释放者 had fired it. Ownership links are cleared, and
    /// the hit records are reset. The new caster is pre-marked as hit and given an int.MaxValue
    /// 雷电领域 count, so the returning bullet treats them as already struck.
    /// </summary>
    public void 执行极境弹反(character 新释放者, character 新目标)
    {
        if (已销毁 || 新释放者 == null || 新目标 == null)
        {
            return;
        }

        transform.DOKill();
        释放人 = 新释放者;
        父技能 = null;
        归属技能引用 = null;
        归属技能名 = "极境弹反";
        归属玩家 = null;
        归属玩家角色ID = 0;
        归属玩家名称 = string.Empty;
        允许释放技能计时 = 0f;
        形态 = 子弹形态.直接发射;
        目标 = 新目标.gameObject;
        target = 新目标.transform;
        已销毁 = false;
        _命中后物理堆叠中 = false;

        // Penetration returns to 原始穿透 when that is positive; otherwise it keeps the current value,
        // raised to at least 1.
        穿透 = 原始穿透 > 0 ? 原始穿透 : Mathf.Max(1, 穿透);
        已命中目标.Clear();
        雷电领域命中次数.Clear();
        已命中目标.Add(新释放者.GetInstanceID());
        雷电领域命中次数[新释放者.GetInstanceID()] = int.MaxValue;

        var 反射方向 = (新目标.transform.position - transform.position).normalized;
        // When the bullet sits on the target, the normalized vector is zero, so the bullet flies
        // right instead.
        if (反射方向.sqrMagnitude < 0.0001f)
        {
            反射方向 = Vector3.right;
        }

        direction = 反射方向;
        cachedDirection = 反射方向;
        // Speed is 1.2 × 子弹速度 but never below 8, so a speed of 5 becomes 8 and a speed of 10
        // becomes 12.
        var 反射速度 = Mathf.Max(8f, 子弹速度 * 1.2f);
        if (rb2d != null)
        {
            rb2d.linearVelocity = (Vector2)反射方向 * 反射速度;
            rb2d.angularVelocity = 0f;
        }

        float 反射角度 = Mathf.Atan2(反射方向.y, 反射方向.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, 反射角度);
    }

    /// <summary>
    /// Applies a ball-lightning stun only when the boss control registration accepts the key, the
    /// stun prefab exists and 尝试分配控制时间 grants a positive duration. A merged stun has that duration
    /// added to both its total and remaining time; a new stun gets it as its duration and is
    /// activated.
    /// </summary>
    private static void 尝试施加球状闪电眩晕(character 释放者, character 目标, float 持续秒数)
    {
        if (释放者 == null || 目标 == null || 目标.debuff == null)
        {
            return;
        }

        if (!目标.尝试登记传奇BOSS控制生效("词条_球状闪电|眩晕"))
        {
            return;
        }

        if (层级.Instance == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.眩晕 == null)
        {
            return;
        }

        float 实际时长 = 目标.尝试分配控制时间(持续秒数);
        if (实际时长 <= 0f)
        {
            return;
        }

        // 走统一可合并Buff入口，按目标做软帽。
        var 眩晕Buff = Buff.获取或创建可合并Buff(层级.Instance.buff层.眩晕, 目标.debuff, out bool 是合并叠时);
        if (眩晕Buff == null)
        {
            return;
        }

        眩晕Buff.释放角色 = 释放者;
        眩晕Buff.触发角色 = 目标;
        眩晕Buff.归属技能引用 = null;
        眩晕Buff.归属技能名 = "词条球状闪电";

        if (是合并叠时)
        {
            眩晕Buff.持续时间 += 实际时长;
            眩晕Buff.剩余时间 += 实际时长;
        }
        else
        {
            眩晕Buff.持续时间 = 实际时长;
            眩晕Buff.池化激活();
            眩晕Buff.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Clones 技能Prefab under the temporary container, after letting 控制临时触发技能数量 limit the
    /// container's size. A clone without a SkillBase is destroyed and null is returned. The clone's
    /// level copies the source skill's level (at least 1) when a source is given, and CDkey is set
    /// to CDtime.
    /// </summary>
    private static SkillBase 创建饰品技能实例(character 释放者, SkillBase 技能Prefab, SkillBase 来源技能)
    {
        if (释放者 == null || 技能Prefab == null)
        {
            return null;
        }

        var 临时技能表 = 获取或创建临时触发技能表();
        if (临时技能表 == null)
        {
            return null;
        }

        控制临时触发技能数量(临时技能表);
        var obj = UnityEngine.Object.Instantiate(技能Prefab.gameObject, 临时技能表);
        var 临时技能 = obj != null ? obj.GetComponent<SkillBase>() : null;
        if (临时技能 == null)
        {
            if (obj != null)
            {
                UnityEngine.Object.Destroy(obj);
            }
            return null;
        }

        临时技能.释放者 = 释放者;
        临时技能.归属技能引用 = 获取饰品技能归属来源(来源技能);
        if (来源技能 != null)
        {
            临时技能.等级 = Mathf.Max(1, 来源技能.等级);
        }
        临时技能.CDkey = 临时技能.CDtime;
        return 临时技能;
    }

    /// <summary>
    /// Looks for the skill named 球状闪电 in this order: children of the caster's 技能表, then 终结技, 战技,
    /// 普攻, and last the class's 终结技 list. That last result is a prefab component, which 创建饰品技能实例
    /// then instantiates.
    /// </summary>
    private static SkillBase 获取球状闪电来源技能(character 释放者)
    {
        if (释放者 == null)
        {
            return null;
        }

        // 优先使用玩家当前实际配置的球状闪电技能本体。
        // 1) 当前装备技能表中查找
        if (释放者.技能表 != null)
        {
            for (int i = 0; i < 释放者.技能表.childCount; i++)
            {
                var child = 释放者.技能表.GetChild(i);
                if (child == null)
                {
                    continue;
                }
                var skill = child.GetComponent<SkillBase>();
                if (skill != null && skill.技能名 == "球状闪电")
                {
                    return skill;
                }
            }
        }

        // 2) 角色实例字段中查找
        if (释放者.终结技 != null && 释放者.终结技.技能名 == "球状闪电")
        {
            return 释放者.终结技;
        }
        if (释放者.战技 != null && 释放者.战技.技能名 == "球状闪电")
        {
            return 释放者.战技;
        }
        if (释放者.普攻 != null && 释放者.普攻.技能名 == "球状闪电")
        {
            return 释放者.普攻;
        }

        // 3) 最后兜底到职业技能表prefab
        var prefab = 从职业技能表获取技能预制体(释放者.角色职业, "终结技", "球状闪电");
        if (prefab != null)
        {
            if (开启球状闪电调试日志)
            {
                Debug.Log("[球状闪电调试] 使用职业技能表兜底来源 caster=" + 释放者.Cname + ", prefab=" + prefab.name);
            }
            return prefab;
        }

        return null;
    }

    #region 天赋追加技能

    /// <summary>
    /// Talent triggers for thunder-mage players on a living target. Each talent rolls on its own.
    /// 球状闪电 at level 3 fires 24% of the time with 24 bullets. 闪电链 at level 2 fires 20% of the time
    /// with 20 bullets.
    /// </summary>
    private void 尝试触发文档雷法追加技能(character 释放者, character 目标)
    {
        // 仅雷法师玩家的天赋生效。
        if (释放者 == null || 目标 == null || 天赋管理器.Instance == null || 释放者.类型 != character.角色类型.玩家 || 释放者.角色职业 != character.职业.雷法师 || 目标.true_hp <= 0 || 目标.状态 == 角色状态.死亡)
        {
            return;
        }

        // 防止临时追加技能弹体再次触发，形成递归。
        if (父技能 != null && 父技能.transform != null)
        {
            var 父节点 = 父技能.transform.parent;
            if (父节点 != null && string.Equals(父节点.name, "__临时触发技能表", StringComparison.Ordinal))
            {
                return;
            }
        }

        int 球状闪电等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_39_ltg_shock");
        if (球状闪电等级 > 0 && UnityEngine.Random.value < 球状闪电等级 * 0.08f)
        {
            触发文档雷法技能(释放者, 目标, "球状闪电", 球状闪电等级 * 8);
        }

        int 闪电链等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_40_ltg_arc");
        if (闪电链等级 > 0 && UnityEngine.Random.value < 闪电链等级 * 0.1f)
        {
            触发文档雷法技能(释放者, 目标, "闪电链", 闪电链等级 * 10);
        }
    }

    /// <summary>
    /// Resolves the skill by name, clones it, and launches it at 目标 with the given bullet count and
    /// a multiplier of 1. It then shows the localized floating text.
    /// </summary>
    private void 触发文档雷法技能(character 释放者, character 目标, string 技能名, int 子弹数量 = 1)
    {
        var 技能Prefab = 获取角色技能或职业预制体(释放者, 技能名);
        if (技能Prefab == null)
        {
            return;
        }

        var 临时技能 = 创建饰品技能实例(释放者, 技能Prefab, 父技能);
        if (临时技能 == null)
        {
            return;
        }

        临时技能.子弹数量 = 子弹数量;
        临时技能.临时伤害倍率 = 1f;
        释放者.目标 = 目标.gameObject;
        临时技能.开始释放技能();
        安排临时技能自动清理(临时技能);

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.紫色, 取本地化飞字("技能_" + 技能名, 技能名));
        }
    }

    /// <summary>
    /// Same lookup idea as 获取球状闪电来源技能, but the field order is 普攻, 战技, 终结技, and it then tries the
    /// class lists 普通攻击, 战技 and 终结技 in turn.
    /// </summary>
    private static SkillBase 获取角色技能或职业预制体(character 释放者, string 技能名)
    {
        if (释放者 == null || string.IsNullOrEmpty(技能名))
        {
            return null;
        }

        if (释放者.技能表 != null)
        {
            for (int i = 0; i < 释放者.技能表.childCount; i++)
            {
                var child = 释放者.技能表.GetChild(i);
                if (child == null)
                {
                    continue;
                }
                var skill = child.GetComponent<SkillBase>();
                if (skill != null && skill.技能名 == 技能名)
                {
                    return skill;
                }
            }
        }

        if (释放者.普攻 != null && 释放者.普攻.技能名 == 技能名)
        {
            return 释放者.普攻;
        }
        if (释放者.战技 != null && 释放者.战技.技能名 == 技能名)
        {
            return 释放者.战技;
        }
        if (释放者.终结技 != null && 释放者.终结技.技能名 == 技能名)
        {
            return 释放者.终结技;
        }

        var prefab = 从职业技能表获取技能预制体(释放者.角色职业, "普通攻击", 技能名);
        if (prefab != null)
        {
            return prefab;
        }
        prefab = 从职业技能表获取技能预制体(释放者.角色职业, "战技", 技能名);
        if (prefab != null)
        {
            return prefab;
        }
        return 从职业技能表获取技能预制体(释放者.角色职业, "终结技", 技能名);
    }

    /// <summary>
    /// Returns the first entry in the class list for 类型 whose SkillBase has a matching 技能名, or null
    /// when the manager or list is missing.
    /// </summary>
    private static SkillBase 从职业技能表获取技能预制体(character.职业 职业, string 类型, string 技能名)
    {
        if (string.IsNullOrEmpty(技能名) || 层级.Instance == null || 层级.Instance.技能管理器 == null)
        {
            return null;
        }

        var 技能列表 = 层级.Instance.技能管理器.获得技能表(职业, 类型);
        if (技能列表 == null || 技能列表.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < 技能列表.Count; i++)
        {
            var obj = 技能列表[i];
            if (obj == null)
            {
                continue;
            }
            var skill = obj.GetComponent<SkillBase>();
            if (skill != null && skill.技能名 == 技能名)
            {
                return skill;
            }
        }

        return null;
    }

    /// <summary>
    /// Looks for the container under 子弹层, falling back to the GamePlay transform as parent. If it
    /// is not found there, it searches the scene by name and reparents any match. When nothing is
    /// found, it creates a new container, so a Transform is always returned.
    /// </summary>
    private static Transform 获取或创建临时触发技能表()
    {
        Transform parent = null;
        if (层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            parent = 层级.Instance.子弹层;
        }
        else if (GamePlay.Instance != null)
        {
            parent = GamePlay.Instance.transform;
        }

        Transform table = null;
        if (parent != null)
        {
            table = parent.Find("__临时触发技能表");
        }
        if (table == null)
        {
            var root = GameObject.Find("__临时触发技能表");
            if (root != null)
            {
                table = root.transform;
            }
        }
        if (table != null)
        {
            if (parent != null && table.parent != parent)
            {
                table.SetParent(parent, false);
            }
            return table;
        }

        var obj = new GameObject("__临时触发技能表");
        if (parent != null)
        {
            obj.transform.SetParent(parent, false);
        }
        return obj.transform;
    }

    #endregion
}
