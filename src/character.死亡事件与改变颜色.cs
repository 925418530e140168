/*
 * Runs a character's death sequence and manages its skill instances and sprite tinting. 死亡事件 marks
 * the character dead, plays the death animation and waits, then branches on 类型. Players go to a
 * death and wipe check. Pets either revive under the "不眠" passive or detach and are pooled or
 * destroyed. Monsters and bosses settle experience for every character gathered by 收集经验结算角色,
 * trigger drops and then leave the scene. 实例化技能 clones the skill objects under a 技能表 child and
 * 刷新技能 rebinds the slots from those children. 改变颜色 swaps materials and tints on the renderers from
 * 收集变色精灵, using the caches _受击前材质 and _精灵原始颜色缓存 so a hit flash can be undone and SPUM colors
 * restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// 角色类基类，继承自CharacterBase
/// </summary>
public partial class character : CharacterBase
{
    /// <summary>
    /// 死亡动画
    /// 并且开始销毁
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerator 死亡事件()
    {
        // The state is set before the first yield, so for the whole wait below this character
        // already reads as dead to any code that checks 状态.
        状态 = 角色状态.死亡;
        // Kills tweens on this transform so a running move or shake tween does not keep moving the
        // body while the death animation plays.
        DOTween.Kill(this.transform);

        // Only SPUM-mode characters with a filled 精灵表 get the death material; native-mode
        // characters only play their animation.
        if (模式 == character.动画模式.SPUM && this.精灵表 != null && this.精灵表.Count > 0)
        {
            // If GamePlay.Instance is missing the material is null and no renderer is changed.
            Material 灰色死亡材质 = GamePlay.Instance?.普通材质;
            if (灰色死亡材质 != null)
            {
                foreach (SpriteRenderer sr in this.精灵表)
                {
                    if (sr != null)
                    {
                        sr.sharedMaterial = 灰色死亡材质;
                        // Takes the color recorded in _精灵原始颜色缓存; a renderer that was never cached
                        // keeps its current color.
                        恢复单个精灵原始颜色(sr);     // 灰色死亡：灰材质 + 完整白色
                    }
                }
            }
        }

        // SPUM characters animate through _prefabs, while all others use 触发原生动画 with the "死亡" key.
        if (模式 == character.动画模式.SPUM)
        {
            if (this._prefabs != null)
            {
                this._prefabs.PlayAnimation(PlayerState.DEATH, 0);
            }
        }
        else
        {
            触发原生动画("死亡");
        }

        // Gives the death animation 1.3 seconds before any cleanup runs.
        yield return 协程优化工具.等待(1.3f);

        // The integer overload of Random.Range excludes the upper bound, so this yields 0 or 1 and
        // about half of all deaths take the extra frame.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            // 额外等一帧，让不同死亡对象的清理落在不同帧里。
            yield return null;
        }

        switch (this.类型)
        {
            case 角色类型.玩家:
                // Players are never pooled or destroyed here; the helper handles their return and
                // the team-wipe check.
                完成玩家死亡归位与团灭检查();
                break;
            case 角色类型.宠物:
                {
                    // Stays true unless the owner's passive is "不眠", in which case the pet keeps
                    // its object, refills HP to true_maxHP and returns to 移动.
                    bool 需要移除宠物 = true;

                    // 不眠内置机制：宠物死亡后立即复活刷新
                    if (this.GetComponent<Monster>() &&
                        this.GetComponent<Monster>().主人 &&
                        this.GetComponent<Monster>().主人.被动技能 &&
                        this.GetComponent<Monster>().主人.被动技能.技能名字 == "不眠")
                    {
                        需要移除宠物 = false;
                        this.true_hp = this.true_maxHP;
                        this.状态 = 角色状态.移动;
                    }

                    if (需要移除宠物)
                    {
                        // 清除对主人的引用，防止主人死亡时 Destroy(this.gameObject) 误删宠物
                        Monster 宠物怪物 = this.GetComponent<Monster>();
                        if (宠物怪物 != null)
                        {
                            // 召唤技能名 is cleared together with the owner so the pet no longer counts
                            // as this owner's summon.
                            宠物怪物.主人 = null;
                            宠物怪物.召唤技能名 = "";
                        }
                        
                        // 清除宠物技能对主人的引用和释放者，防止主人死亡后继续释放技能
                        SkillBase[] 宠物技能列表2 = this.GetComponentsInChildren<SkillBase>();
                        // GetComponentsInChildren is called without includeInactive, so skills on
                        // inactive children keep their 释放者.
                        foreach (SkillBase 技能 in 宠物技能列表2)
                        {
                            if (技能 != null)
                            {
                                技能.释放者 = null;
                                技能.归属技能引用 = null;
                            }
                        }
                        
                        // 清理宠物 buff 子物体，防止 buff 效果挂到主人身上
                        if (this.buff != null)
                        {
                            // Walks the buff children in reverse; Destroy is deferred to the end
                            // of the frame, so the children are only removed afterwards.
                            for (int i = buff.childCount - 1; i >= 0; i--)
                            {
                                Transform child = buff.GetChild(i);
                                if (child != null) UnityEngine.Object.Destroy(child.gameObject);
                            }
                        }
                        
                        // 停止所有协程和DOTween动画
                        DOTween.Kill(this.transform);
                        // Stops coroutines running on this behaviour; the disposal below does not
                        // yield, so it still runs in this frame.
                        StopAllCoroutines();

                        // The bullet-pool marker is checked first, then the monster-pool marker;
                        // only objects with neither are destroyed.
                        if (this.GetComponent<子弹池标记>() != null)
                        {
                            子弹对象池辅助.归还子弹(this.gameObject);
                        }
                        else if (this.GetComponent<怪物池标记>())
                        {
                            GamePlay.Instance.刷怪.归还怪物(this.gameObject);
                        }
                        else
                        {
                            UnityEngine.Object.Destroy(this.gameObject);
                        }
                    }
                    break;
                }
            case 角色类型.怪物:
                {
                    // Only a killer whose passive is named "敛财" adds drop chance: 0.05 + 0.02 ×
                    // level, so a level 3 passive gives 0.11, passed as the first bonus to 掉落物品.
                    float 敛财概率加成 = 0f;
                    if (this.凶手 && this.凶手.被动技能 && this.凶手.被动技能.技能名字 == "敛财")
                    {
                        敛财概率加成 = 0.05f + 0.02f * this.凶手.被动技能.等级;
                    }

                    // Under 死亡之王赐福 every character under 玩家层 heals by 赐福数值 truncated to int,
                    // reduced by 应用受治疗降低修正 and capped at true_maxHP. For example, 40 healing at
                    // 980/1000 HP ends at 1000.
                    if (GamePlay.Instance.赐福 == GamePlay.全局赐福.死亡之王赐福)
                    {
                        var 赐福伤害 = (int)GamePlay.Instance.赐福数值;
                        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
                        {
                            character chr = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
                            if (chr == null) continue;
                            int 实际回血 = chr.应用受治疗降低修正(赐福伤害);
                            chr.true_hp += 实际回血;
                            if (chr.true_hp > chr.true_maxHP) chr.true_hp = chr.true_maxHP;
                        }
                    }

                    int 玩家数量 = Mathf.Max(1, 层级.Instance.玩家层.childCount);

                    // The shared list is cleared and refilled on every monster death, so no new
                    // list is created for each kill.
                    _经验结算角色缓存.Clear();
                    收集经验结算角色(_经验结算角色缓存);
                    // This count, not the size of 玩家层, selects the party multiplier below.
                    int 经验结算玩家数量 = Mathf.Max(1, _经验结算角色缓存.Count);

                    // If anyone in this settlement holds 词条_抢经验, every participant without it
                    // later gets only 85% experience.
                    bool 当前结算有抢经验者 = false;
                    foreach (character 经验检查玩家 in _经验结算角色缓存)
                    {
                        if (经验检查玩家 != null && 经验检查玩家.拥有词条("词条_抢经验"))
                        {
                            当前结算有抢经验者 = true; break;
                        }
                    }

                    // 遍历所有的玩家
                    foreach (character 玩家角色 in _经验结算角色缓存)
                    {
                        // Each character is settled inside its own try, so an exception for one
                        // character is logged and the rest still receive experience.
                        try
                        {
                            // 基础经验计算
                            // 外域模式下使用外域专用经验公式，确保经验匹配敌人等级
                            Monster 死亡怪物组件 = this.GetComponent<Monster>();
                            long 基础经验;
                            // Scenes that are 外域 normal, DLC or 镜世界 take experience from 获取外域经验 by
                            // difficulty and layer. Otherwise the rule is (level − 外域经验加成) × 4, so
                            // level 12 with a bonus of 0 gives 48.
                            if (层级.Instance != null && 层级.Instance.战斗画面 != null)
                            {
                                战斗画面 战画组件 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
                                if (战画组件 != null && (外域管理.是外域普通场景(战画组件.当前场景) || 外域管理.是DLC场景(战画组件.当前场景) || 外域管理.是镜世界场景(战画组件.当前场景)))
                                {
                                    基础经验 = 外域管理.获取外域经验(战画组件.当前场景难度, 战画组件.当前层数);
                                }
                                else
                                {
                                    // 传说假人/镜世界样本怪 level 已被缩放，使用 外域经验加成（原始level+1）反算被缩放前的 level
                                    基础经验 = (level - (死亡怪物组件 != null ? 死亡怪物组件.外域经验加成 : 0)) * 4;
                                }
                            }
                            else
                            {
                                // 传说假人/镜世界样本怪 level 已被缩放，使用 外域经验加成（原始level+1）反算被缩放前的 level
                                基础经验 = (level - (死亡怪物组件 != null ? 死亡怪物组件.外域经验加成 : 0)) * 4;
                            }
                            // The multiplier depends on how many players take part in this
                            // settlement: 1 player gets x2.5, 2 get x2, 3 get x1.5, and 4 or
                            // more are unchanged. For example, a base of 40 becomes 100 when solo.
                            // Each cast to long truncates.
                            if (经验结算玩家数量 == 1)
                            {
                                基础经验 = (long)(基础经验 * 2.5f);
                            }
                            if (经验结算玩家数量 == 2)
                            {
                                基础经验 = 基础经验 * 2;
                            }
                            if (经验结算玩家数量 == 3)
                            {
                                基础经验 = (long)(基础经验 * 1.5f);
                            }

                            // 夜之王赐福 adds 赐福数值 percent of the current value: with 20, a base of 100
                            // becomes 120.
                            if (GamePlay.Instance.赐福 == GamePlay.全局赐福.夜之王赐福)
                            {
                                基础经验 += (long)(基础经验 * GamePlay.Instance.赐福数值 / 100f);
                            }

                            // A holder of 词条_抢经验 multiplies by 1 + 属性增伤百分比, so 100 with 0.3
                            // becomes 130. A non-holder in the same settlement gets 85.
                            long 计算经验值 = 基础经验;
                            词条base 经验词条 = 玩家角色.获取最高数值词条("词条_抢经验");
                            if (经验词条 != null)
                            {
                                计算经验值 = (long)(计算经验值 * (1f + 经验词条.属性增伤百分比));
                            }
                            else if (当前结算有抢经验者)
                            {
                                计算经验值 = (long)(计算经验值 * 0.85f);
                            }

                            // The 吐纳 bonus is applied only when positive, after the 抢经验 step, and
                            // each step truncates.
                            float 吐纳加成 = 东方神话词条辅助.获取吐纳经验加成(玩家角色);
                            if (吐纳加成 > 0f)
                            {
                                计算经验值 = (long)(计算经验值 * (1f + 吐纳加成));
                            }
                            // 死亡/复活区的经验已在击杀时结算，这里不重复给
                            if (玩家角色.transform.parent == 层级.Instance.复活区 ||
                            !玩家角色.gameObject.activeInHierarchy ||
                            玩家角色.状态 == 角色状态.死亡 ||
                            玩家角色.true_hp <= 0)
                            {
                                // Characters in 复活区, inactive, dead or at 0 HP use 获取死亡经验比例; all
                                // others use 获取探险者经验倍率. Both ratios are clamped at 0, so a
                                // negative ratio yields no experience rather than a loss.
                                float 死亡经验比例 = 获取死亡经验比例(玩家角色);
                                计算经验值 = (long)(计算经验值 * Mathf.Max(0f, 死亡经验比例));
                            }
                            else
                            {
                                float 探险者经验倍率 = 获取探险者经验倍率(玩家角色);
                                计算经验值 = (long)(计算经验值 * Mathf.Max(0f, 探险者经验倍率));
                            }

                            // A single kill gives at most 20% of maxexp, rounded up and never
                            // below 1. With maxexp 1000 the cap is 200, so 130 passes unchanged;
                            // with maxexp 3 the cap is ceil(0.6) = 1.
                            long 每次经验上限 = Math.Max(1L, (long)Math.Ceiling(玩家角色.maxexp * 0.2f));
                            计算经验值 = Math.Min(计算经验值, 每次经验上限);
                            玩家角色.exp += 计算经验值;
                            // Guards against a negative total after the addition.
                            if (玩家角色.exp < 0) 玩家角色.exp = 0;
                            // 升级 is called at most once per kill; the cap above keeps any single
                            // gain to a fifth of maxexp.
                            if (玩家角色.exp >= 玩家角色.maxexp)
                            {
                                玩家角色.升级();
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"[怪物死亡] 玩家经验结算异常: {e.Message}");
                        }
                    }

                    // 掉落概率计算
                    float 玩家掉落加成 = 0.04f;
                    // Drop luck starts at 0.04 and adds the killer's highest 词条_幸运星 percentage,
                    // clamped so a negative value adds nothing.
                    if (this.凶手 != null) // 凶手 就是杀死当前怪物的角色
                    {
                        词条base 物品字典 = this.凶手.获取最高数值词条("词条_幸运星");
                        if (物品字典 != null)
                        {
                            玩家掉落加成 += Mathf.Max(0f, 物品字典.属性增伤百分比);
                        }
                    }
                    // Drops are rolled once per monster, not once per player.
                    GamePlay.Instance.掉率配置.掉落物品(this.transform.position, 敛财概率加成, 玩家掉落加成);
                    if (this.凶手 != null)
                    {
                        // Extra currency, the 幸运四叶草 check and the 灵魂灯笼 check all need a known
                        // killer, so a monster without 凶手 skips them.
                        尝试触发击杀额外货币(this.凶手, this.transform.position);
                    }
                    if (饰品词条管理器.Instance != null && this.凶手 != null)
                    {
                        饰品词条管理器.Instance.检查幸运四叶草(this.凶手, this);
                    }
                    
                    if (副手词条管理器.Instance != null && this.凶手 != null)
                    {
                        副手词条管理器.Instance.检查灵魂灯笼(this.凶手);
                    }

                    // Pooled monsters go back to the spawner; unpooled ones are destroyed.
                    if (this.GetComponent<怪物池标记>())
                    {
                        GamePlay.Instance.刷怪.归还怪物(this.gameObject);
                    }
                    else
                    {
                        UnityEngine.Object.Destroy(this.gameObject);
                    }
                    break;
                }
            case 角色类型.BOSS:
                {
                    //经验和掉落概率
                    long 基础经验 = 50 * this.level;
                    if (GamePlay.Instance.赐福 == GamePlay.全局赐福.夜之王赐福)
                    {
                        基础经验 += (long)(基础经验 * GamePlay.Instance.赐福数值 / 100);
                    }
                    Monster 死亡Boss组件 = this.GetComponent<Monster>();
                    _经验结算角色缓存.Clear();
                    收集经验结算角色(_经验结算角色缓存);
                    bool Boss当前有抢经验者 = false;
                    foreach (character BOSS经验检查玩家 in _经验结算角色缓存)
                    {
                        if (BOSS经验检查玩家 != null && BOSS经验检查玩家.拥有词条("词条_抢经验"))
                        {
                            Boss当前有抢经验者 = true; break;
                        }
                    }
                    foreach (character 玩家角色 in _经验结算角色缓存)
                    {
                        try
                        {
                            // The boss rule is 50 × level for each player, so level 10 gives 500
                            // before modifiers. Unlike the monster path, there is no party-size
                            // multiplier and no 吐纳 bonus.
                            long 玩家经验 = 50 * this.level;
                            if (GamePlay.Instance.赐福 == GamePlay.全局赐福.夜之王赐福)
                            {
                                玩家经验 += (long)(玩家经验 * GamePlay.Instance.赐福数值 / 100);
                            }
                            long 计算经验值 = 玩家经验;
                            词条base 经验词条 = 玩家角色.获取最高数值词条("词条_抢经验");
                            if (经验词条 != null)
                            {
                                计算经验值 = (long)(计算经验值 * (1f + 经验词条.属性增伤百分比));
                            }
                            else if (Boss当前有抢经验者)
                            {
                                计算经验值 = (long)(计算经验值 * 0.85f);
                            }
                            if (玩家角色.transform.parent == 层级.Instance.复活区 ||
                                !玩家角色.gameObject.activeInHierarchy ||
                                玩家角色.状态 == 角色状态.死亡 ||
                                玩家角色.true_hp <= 0)
                            {
                                float 死亡经验比例 = 获取死亡经验比例(玩家角色);
                                计算经验值 = (long)(计算经验值 * Mathf.Max(0f, 死亡经验比例));
                            }
                            else
                            {
                                float 探险者经验倍率 = 获取探险者经验倍率(玩家角色);
                                计算经验值 = (long)(计算经验值 * Mathf.Max(0f, 探险者经验倍率));
                            }

                            // 与普通怪一致：Boss每次最多也只结算自己20%经验槽，多余溢出
                            long BOSS每次经验上限 = Math.Max(1L, (long)Math.Ceiling(玩家角色.maxexp * 0.2f));
                            计算经验值 = Math.Min(计算经验值, BOSS每次经验上限);

                            玩家角色.exp += 计算经验值;
                            if (玩家角色.exp < 0) 玩家角色.exp = 0;
                            if (玩家角色.exp >= 玩家角色.maxexp)
                            {
                                玩家角色.升级();
                            }
                            // Every collected character is fully restored in HP and MP on a boss
                            // kill, whatever its state.
                            玩家角色.true_hp = 玩家角色.true_maxHP;
                            玩家角色.true_mp = 玩家角色.true_maxMP;
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"[BOSS死亡] 玩家经验结算异常: {e.Message}");
                        }
                    }

                    // Reports the boss kill to the tutorial when its manager exists.
                    if (新手引导管理器.Instance != null)
                    {
                        新手引导管理器.Instance.击败Boss完成();
                    }

                    // The achievement is recorded for every boss kind; the flag from 是传奇BOSS击杀目标
                    // tells the legendary ones apart.
                    Steam成就管理器.记录击败Boss(是传奇BOSS击杀目标(死亡Boss组件, this.GetComponent<传奇BOSS基类>()));

                    // ==================== 传奇BOSS ====================
                    // 传奇BOSS与普通BOSS完全隔离:
                    // - 不解锁下一关、不进入下一关
                    // - 不给基础掉落(掉落由 尝试结算传奇BOSS掉落 处理)
                    if (死亡Boss组件 != null && 死亡Boss组件.是传奇BOSS && !外域管理.是古神墓地刷怪BOSS(死亡Boss组件))
                    {
                        // Legendary bosses outside the 古神 graveyard settle their own drops here
                        // and end the fight. Then the coroutine exits without unlocking or
                        // entering the next stage.
                        尝试结算传奇BOSS掉落();

                        bool 传奇连续挑战中 = false;
                        if (GamePlay.Instance != null)
                        {
                            // A run counts as continuous when either the adventure auto mode or
                            // the legendary UI auto challenge is active; the spawner then stays
                            // off so the next challenge can start.
                            传奇连续挑战中 = (GamePlay.Instance.冒险 != null && GamePlay.Instance.冒险.自动冒险中)
                                || (传奇BOSSUI.Instance != null && 传奇BOSSUI.Instance.自动挑战中);
                        }

                        GamePlay.Instance.是BOSS战 = false;
                        GamePlay.Instance.刷怪.刷怪开关 = !传奇连续挑战中;

                        if (饰品词条管理器.Instance != null && this.凶手 != null)
                        {
                            饰品词条管理器.Instance.检查幸运四叶草(this.凶手, this);
                        }

                        // 传奇单次结束后立即回到小怪刷前挂机节奏，不再接续挑战BOSS倒计时。
                        if (!传奇连续挑战中)
                        {
                            // Restarts monster spawning at once only when no continuous challenge
                            // follows.
                            GamePlay.Instance.刷怪.刷怪();
                        }
                        // Legendary bosses are always destroyed, never returned to the pool.
                        UnityEngine.Object.Destroy(this.gameObject);
                        yield break; // 全路径 return,不再走下面的挑战BOSS分支
                    }

                    // ==================== 古神刷怪BOSS独特逻辑 ====================
                    if (死亡Boss组件 != null && 外域管理.是古神墓地刷怪BOSS(死亡Boss组件))
                    {
                        // 传奇掉落已结算 ensures the unlock and the drops below happen once per boss
                        // object.
                        if (!this.传奇掉落已结算)
                        {
                            外域管理.尝试解锁下一古神难度(外域管理.获取当前古神Boss索引());
                        }

                        传奇BOSS基类 古神刷怪BOSS组件 = this.GetComponent<传奇BOSS基类>();
                        if (古神刷怪BOSS组件 != null && !this.传奇掉落已结算)
                        {
                            古神刷怪BOSS组件.掉落传奇装备();

                            // Difficulty is 选择难度 when it is at least 2, else 传奇难度. A value of 0 or
                            // less falls back to 获取最近选择难度, with a floor of 1. For example, 选择难度 1,
                            // 传奇难度 0 and a recent choice of 6 give 6, which earns the extra chest.
                            int 古神击杀难度 = 古神刷怪BOSS组件.选择难度 >= 2 ? 古神刷怪BOSS组件.选择难度 : 死亡Boss组件.传奇难度;
                            if (古神击杀难度 <= 0)
                            {
                                古神击杀难度 = 传奇BOSSUI.获取最近选择难度();
                            }
                            古神击杀难度 = Mathf.Max(1, 古神击杀难度);

                            if (古神击杀难度 >= 5)
                            {
                                GameObject 古神击杀宝箱预制体 = 获取传奇额外宝箱预制体(古神击杀难度);
                                if (古神击杀宝箱预制体 != null)
                                {
                                    掉落宝箱物品(古神击杀宝箱预制体, 1);
                                }
                            }

                            this.传奇掉落已结算 = true;
                        }
                    }

                    //基础掉落
                    bool 是古神刷怪BOSS死亡 = 死亡Boss组件 != null && 外域管理.是古神墓地刷怪BOSS(死亡Boss组件);
                    // Base drops apply only to bosses that are neither legendary nor 古神 graveyard
                    // spawns; legendary 古神 bosses reach this point because the earlier legendary
                    // branch excluded them.
                    if (!(死亡Boss组件 != null && 死亡Boss组件.是传奇BOSS))
                    {
                        if (!是古神刷怪BOSS死亡)
                        {
                            try
                            {
                                // The try keeps a failing drop roll from stopping the boss cleanup
                                // and stage handling below.
                                GamePlay.Instance.掉率配置.掉落物品(this.transform.position, 1, 1f);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError($"[BOSS死亡] 掉落物品异常: {e.Message}");
                            }

                            //挑战BOSS模式
                            if (死亡Boss组件 != null && 死亡Boss组件.是挑战BOSS)
                            {
                                GamePlay.Instance.是BOSS战 = false;
                                bool 挑战连续中 = false;
                                if (GamePlay.Instance != null && GamePlay.Instance.冒险 != null) 挑战连续中 = GamePlay.Instance.冒险.自动冒险中;
                                if (传奇BOSSUI.Instance != null && 传奇BOSSUI.Instance.自动挑战中) 挑战连续中 = true; // 自动挑战期间挑战BOSS击杀也维持连续挑战
                                GamePlay.Instance.刷怪.刷怪开关 = !挑战连续中;
                                尝试前置结算挑战BOSS();
                                if (GetComponent<怪物池标记>())
                                {
                                    GamePlay.Instance.刷怪.归还怪物(this.gameObject);
                                }
                                else
                                {
                                    UnityEngine.Object.Destroy(this.gameObject);
                                }
                                yield break;
                            }
                        }
                    }
                    // 普通BOSS和古神刷怪BOSS都走这里
                    GamePlay.Instance.是BOSS战 = false;
                    // Normal and 古神 spawn bosses always turn spawning back on and advance the
                    // stage once 当前波次 has reached 总波次.
                    GamePlay.Instance.刷怪.刷怪开关 = true;
                    if (GamePlay.Instance.刷怪.当前波次 >= GamePlay.Instance.刷怪.总波次)
                    {
                        GamePlay.Instance.刷怪.进入下一关();
                    }
                    if (GetComponent<怪物池标记>())
                    {
                        GamePlay.Instance.刷怪.归还怪物(this.gameObject);
                    }
                    else
                    {
                        UnityEngine.Object.Destroy(this.gameObject);
                    }
                    break;
                }
        }
    }
    
    /// <summary>
    /// 技能列表实例化
    /// </summary>
    public virtual void 实例化技能()
    {
            清除死亡之握缓存();
        //技能列表实例化
        //1.清空实例化对象
        if (this.技能表 == null)
        {
            // Creates the 技能表 container under this character the first time skills are set up.
            GameObject obj = new GameObject("技能表");
            obj.transform.SetParent(this.transform);
            this.技能表 = obj.transform;
        }
        // Destroy is deferred to the end of the frame, so enumerating the children while
        // destroying them is allowed. The old clones still exist this frame, and the slots below
        // can still be cloned from them.
        if (this.技能表.childCount > 0)
        {
            foreach (Transform child in this.技能表)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
        //2.实例化
        if (this.普攻 != null && this.普攻.gameObject != null)
        {
            // Each slot is replaced by its clone under 技能表, so a later call clones the current
            // instances rather than the first assets.
            GameObject 新技能 = UnityEngine.Object.Instantiate(this.普攻.gameObject, this.技能表);
            if (新技能 != null)
            {
                this.普攻 = 新技能.GetComponent<SkillBase>();
                if (this.普攻 != null)
                {
                    this.普攻.释放者 = this;
                    // A CDkey carried over above CDtime is reset to 0.
                    if (this.普攻.CDkey > this.普攻.CDtime)
                    {
                        this.普攻.CDkey = 0f;
                    }
                }
            }
            else
            {
                this.普攻 = null;
            }
        }
        // Same cloning and rebinding as for 普攻, applied to the 战技 slot.
        if (this.战技 != null && this.战技.gameObject != null)
        {
            GameObject 新技能 = UnityEngine.Object.Instantiate(this.战技.gameObject, this.技能表);
            if (新技能 != null)
            {
                this.战技 = 新技能.GetComponent<SkillBase>();
                if (this.战技 != null)
                {
                    this.战技.释放者 = this;
                    if (this.战技.CDkey > this.战技.CDtime)
                    {
                        this.战技.CDkey = 0f;
                    }
                }
            }
            else
            {
                this.战技 = null;
            }
        }
        // Same cloning and rebinding as for 普攻, applied to the 终结技 slot.
        if (this.终结技 != null && this.终结技.gameObject != null)
        {
            GameObject 新技能 = UnityEngine.Object.Instantiate(this.终结技.gameObject, this.技能表);
            if (新技能 != null)
            {
                this.终结技 = 新技能.GetComponent<SkillBase>();
                if (this.终结技 != null)
                {
                    this.终结技.释放者 = this;
                    if (this.终结技.CDkey > this.终结技.CDtime)
                    {
                        this.终结技.CDkey = 0f;
                    }
                }
            }
            else
            {
                this.终结技 = null;
            }
        }
        // The passive is cloned and rebound by its 被动技能 component and gets no 释放者 here.
        if (this.被动技能 != null && this.被动技能.gameObject != null)
        {
            GameObject 新技能 = UnityEngine.Object.Instantiate(this.被动技能.gameObject, this.技能表);
            if (新技能 != null)
            {
                this.被动技能 = 新技能.GetComponent<被动技能>();
            }
            else
            {
                this.被动技能 = null;
            }
        }

        // 允许行为 is only switched on here, when at least one active skill exists; it is never
        // switched off.
        if (this.普攻 != null || this.战技 != null || this.终结技 != null)
        {
            允许行为 = true;
        }
    }
    /// <summary>
    /// Rebinds the skill slots from the children of 技能表 by 技能种类; if two children share a kind the
    /// later one wins, and a slot with no matching child keeps its old value.
    /// </summary>
    public void 刷新技能()
    {
        if (this.技能表 == null) return;
        if (this.技能表.childCount > 0)
        {
            foreach (Transform child in this.技能表)
            {
                if (child.GetComponent<SkillBase>())
                {
                    switch (child.GetComponent<SkillBase>().技能种类)
                    {
                        case SkillBase.种类.普攻:
                            this.普攻 = child.GetComponent<SkillBase>();
                            if (this.普攻 != null)
                            {
                                this.普攻.释放者 = this;
                            }
                            break;
                        case SkillBase.种类.战技:
                            this.战技 = child.GetComponent<SkillBase>();
                            if (this.战技 != null)
                            {
                                this.战技.释放者 = this;
                            }
                            break;
                        case SkillBase.种类.终结技:
                            this.终结技 = child.GetComponent<SkillBase>();
                            if (this.终结技 != null)
                            {
                                this.终结技.释放者 = this;
                            }
                            break;
                    }
                }
                else if (child.GetComponent<被动技能>())
                {
                    this.被动技能 = child.GetComponent<被动技能>();
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds 精灵表 from the SPUM_MatchingList on this object's first grandchild, skipping entries
    /// without a renderer. Clearing the color cache lets 改变颜色 record fresh original colors; if the
    /// hierarchy is missing, the list stays empty.
    /// </summary>
    public void 获取精灵表()
    {
        if (精灵表 == null)
        {
            精灵表 = new List<SpriteRenderer>();
        }
        精灵表.Clear();
        _精灵原始颜色缓存.Clear();

        if (this.transform.childCount > 0 && this.transform.GetChild(0).childCount > 0)
        {
            SPUM_MatchingList 获取组件 = this.transform.GetChild(0).GetChild(0).GetComponent<SPUM_MatchingList>();
            if (获取组件 != null)
            {
                foreach (var item in 获取组件.matchingTables)
                {
                    if (item.renderer)
                    {
                        精灵表.Add(item.renderer);
                    }
                }
            }
        }
    }
    public void 改变颜色(character.角色颜色 颜色)
    {
        // All target materials come from GamePlay.Instance, so nothing changes without it.
        if (GamePlay.Instance == null)
        {
            return;
        }

        Material 目标材质 = null;
        Color 目标颜色 = Color.white;
        bool 是否置入颜色 = false;
        var 是传奇Boss目标 = this as Monster;
        // For status colors, legendary bosses keep 普通材质 and get a tint instead of a status
        // material.
        bool 是传奇Boss色彩目标 = 是传奇Boss目标 != null && 是传奇Boss目标.是传奇BOSS;

        switch (颜色)
        {
            // Before swapping, each renderer's current material is recorded below so the next 普通
            // call can restore it.
            case 角色颜色.受击:
                {
                    目标材质 = GamePlay.Instance.受击材质;
                    break;
                }
            case 角色颜色.普通:
                {
                    // The hit flash is undone first so its record is cleared even when an override
                    // below returns early. If a restore happened, the method stops so 普通材质 does
                    // not overwrite the restored material.
                    bool 已还原受击前材质 = 还原受击前材质();
                    if (东方神话效果辅助.法天相地战神激活(this))
                    {
                        东方神话效果辅助.应用法天相地描边(this);
                        return;
                    }
                    if (镜世界镜像标记 != null)
                    {
                        镜世界镜像标记.应用变色();
                        return;
                    }
                    if (东方神话效果辅助.尝试应用东方皮肤描边(this))
                    {
                        return;
                    }
                    if (已还原受击前材质)
                    {
                        return;
                    }
                    目标材质 = GamePlay.Instance.普通材质;
                    break;
                }
            case 角色颜色.中毒:
                {
                    // In native mode poison is shown by a buff effect, so any leftover poison
                    // material is replaced instead of tinting the whole body.
                    if (使用Buff特效代替全身中毒色())
                    {
                        清除残留中毒材质();
                        return;
                    }
                    目标材质 = 是传奇Boss色彩目标 ? GamePlay.Instance.普通材质 : GamePlay.Instance.中毒材质;
                    // The tint is applied only when 是否置入颜色 is true, that is for legendary bosses.
                    目标颜色 = new Color(0.82f, 1f, 0.86f, 1f);
                    是否置入颜色 = 是传奇Boss色彩目标;
                    break;
                }
            case 角色颜色.冰冻:
                {
                    目标材质 = 是传奇Boss色彩目标 ? GamePlay.Instance.普通材质 : GamePlay.Instance.冻结材质;
                    目标颜色 = new Color(0.82f, 0.92f, 1f, 1f);
                    是否置入颜色 = 是传奇Boss色彩目标;
                    break;
                }
            case 角色颜色.燃烧:
                {
                    目标材质 = 是传奇Boss色彩目标 ? GamePlay.Instance.普通材质 : GamePlay.Instance.燃烧材质;
                    目标颜色 = new Color(1f, 0.9f, 0.82f, 1f);
                    是否置入颜色 = 是传奇Boss色彩目标;
                    break;
                }
        }

        // Fills the shared _变色精灵缓存, which 清除残留中毒材质 and 还原受击前材质 also refill.
        收集变色精灵(_变色精灵缓存);

        // Records each SPUM renderer's color before tinting; only the first color seen per
        // renderer is kept.
        if (模式 == character.动画模式.SPUM)
        {
            缓存精灵原始颜色();
        }

        for (int i = 0; i < _变色精灵缓存.Count; i++)
        {
            SpriteRenderer sr = _变色精灵缓存[i];
            if (sr == null)
            {
                continue;
            }

            // Only a hit records the previous material; status colors do not.
            if (颜色 == 角色颜色.受击)
            {
                记录受击前材质(sr);
            }

            // When GamePlay has no material for the chosen color, the renderer keeps its current
            // material.
            if (目标材质 != null)
            {
                sr.sharedMaterial = 目标材质;
            }

            // Legendary bosses get the tint; SPUM renderers otherwise return to their cached
            // color, which clears any earlier tint.
            if (是否置入颜色)
            {
                sr.color = 目标颜色;
            }
            else if (模式 == character.动画模式.SPUM)
            {
                恢复单个精灵原始颜色(sr);
            }
        }
    }
    /// <summary>
    /// Gathers the SPUM renderers, the native renderer, every renderer under "__幻化外观层" including
    /// inactive ones, and the frame visual layer's own renderer, without duplicates.
    /// </summary>
    private void 收集变色精灵(List<SpriteRenderer> 列表)
    {
        列表.Clear();
        if (模式 == character.动画模式.SPUM && this.精灵表 != null)
        {
            for (int i = 0; i < this.精灵表.Count; i++)
            {
                SpriteRenderer sr = this.精灵表[i];
                if (sr != null)
                {
                    列表.Add(sr);
                }
            }
        }

        SpriteRenderer 原生Sr = 获取原生SpriteRenderer();
        加入变色精灵(列表, 原生Sr);

        Transform equipLayer = this.transform.Find("__幻化外观层");
        if (equipLayer != null)
        {
            SpriteRenderer[] renderers = equipLayer.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                加入变色精灵(列表, renderers[i]);
            }
        }

        Transform 帧视觉层 = this.transform.Find(原生存列帧视觉层名);
        if (帧视觉层 != null)
        {
            加入变色精灵(列表, 帧视觉层.GetComponent<SpriteRenderer>());
        }
    }
    /// <summary>
    /// Skips null and checks each existing entry by a linear scan, so a renderer reached two ways
    /// is added once.
    /// </summary>
    private static void 加入变色精灵(List<SpriteRenderer> 列表, SpriteRenderer sr)
    {
        if (sr == null)
        {
            return;
        }

        for (int i = 0; i < 列表.Count; i++)
        {
            if (列表[i] == sr)
            {
                return;
            }
        }

        列表.Add(sr);
    }
    /// <summary>
    /// Native-mode characters show poison through a buff effect rather than a full-body color.
    /// </summary>
    private bool 使用Buff特效代替全身中毒色()
    {
        return 模式 == character.动画模式.原生;
    }
    /// <summary>
    /// Undoes a recorded hit flash, then swaps any poison material or poison copy back to 普通材质; it
    /// does nothing further unless both materials exist.
    /// </summary>
    private void 清除残留中毒材质()
    {
        还原受击前材质();

        if (GamePlay.Instance == null || GamePlay.Instance.中毒材质 == null || GamePlay.Instance.普通材质 == null)
        {
            return;
        }

        收集变色精灵(_变色精灵缓存);
        for (int i = 0; i < _变色精灵缓存.Count; i++)
        {
            SpriteRenderer sr = _变色精灵缓存[i];
            if (sr == null)
            {
                continue;
            }

            if (是同一材质或其实例(sr.sharedMaterial, GamePlay.Instance.中毒材质))
            {
                sr.sharedMaterial = GamePlay.Instance.普通材质;
            }
        }
    }
    /// <summary>
    /// Matches the template itself or any material whose name begins with the template's name, such
    /// as a Unity runtime copy whose name gains an " (Instance)" suffix.
    /// </summary>
    private static bool 是同一材质或其实例(Material 当前, Material 模板)
    {
        return 模板 != null &&
               当前 != null &&
               (当前 == 模板 || 当前.name.StartsWith(模板.name));
    }
    /// <summary>
    /// True for the hit material and the three status materials, or for copies of them.
    /// </summary>
    private static bool 是受击或状态材质(Material 材质)
    {
        if (材质 == null || GamePlay.Instance == null)
        {
            return false;
        }

        return 是同一材质或其实例(材质, GamePlay.Instance.受击材质)
            || 是同一材质或其实例(材质, GamePlay.Instance.中毒材质)
            || 是同一材质或其实例(材质, GamePlay.Instance.冻结材质)
            || 是同一材质或其实例(材质, GamePlay.Instance.燃烧材质);
    }
    /// <summary>
    /// Keyed by the renderer's instance ID, only the first material is kept, so repeated hits still
    /// restore the pre-hit one. A status material is never recorded, so a hit during poison does
    /// not save poison. A 法天相地 outline is saved as 普通材质.
    /// </summary>
    private void 记录受击前材质(SpriteRenderer sr)
    {
        if (sr == null)
        {
            return;
        }

        int 实例ID = sr.GetInstanceID();
        if (_受击前材质.ContainsKey(实例ID))
        {
            return;
        }

        Material 当前材质 = sr.sharedMaterial;
        if (是受击或状态材质(当前材质))
        {
            return;
        }
        if (东方神话效果辅助.是法天相地描边材质(当前材质))
        {
            当前材质 = GamePlay.Instance != null ? GamePlay.Instance.普通材质 : null;
            if (当前材质 == null)
            {
                return;
            }
        }

        _受击前材质[实例ID] = 当前材质;
    }
    /// <summary>
    /// Restores every recorded material, then clears the record. It returns true whenever anything
    /// was recorded, even if no gathered renderer matched.
    /// </summary>
    private bool 还原受击前材质()
    {
        if (_受击前材质.Count == 0)
        {
            return false;
        }

        收集变色精灵(_变色精灵缓存);
        for (int i = 0; i < _变色精灵缓存.Count; i++)
        {
            SpriteRenderer sr = _变色精灵缓存[i];
            if (sr == null)
            {
                continue;
            }

            Material 原始材质;
            if (_受击前材质.TryGetValue(sr.GetInstanceID(), out 原始材质) && 原始材质 != null)
            {
                sr.sharedMaterial = 原始材质;
            }
        }
        _受击前材质.Clear();
        return true;
    }
    /// <summary>
    /// Walks 精灵表 in reverse so destroyed renderers can be removed by index, and records a color
    /// only for renderers not yet cached.
    /// </summary>
    private void 缓存精灵原始颜色()
    {
        if (this.精灵表 == null || this.精灵表.Count == 0)
        {
            return;
        }

        for (int i = this.精灵表.Count - 1; i >= 0; i--)
        {
            SpriteRenderer sr = this.精灵表[i];
            if (sr == null)
            {
                this.精灵表.RemoveAt(i);
                continue;
            }

            if (!_精灵原始颜色缓存.ContainsKey(sr))
            {
                _精灵原始颜色缓存[sr] = sr.color;
            }
        }
    }
    /// <summary>
    /// A renderer without a cached color is left unchanged.
    /// </summary>
    private void 恢复单个精灵原始颜色(SpriteRenderer sr)
    {
        if (sr == null)
        {
            return;
        }

        Color 原始颜色;
        if (_精灵原始颜色缓存.TryGetValue(sr, out 原始颜色))
        {
            sr.color = 原始颜色;
        }
    }
}
