/*
 * Talent-driven combat effects, each a static method called from hit, heal, cast or damage code
 * with the characters involved. Most read a talent's points from 天赋管理器.Instance by node id, return
 * early on null input or zero points, and scale a fixed per-point factor. Per-character timers and
 * counters sit in static dictionaries keyed by character or instance ID and are compared against
 * Time.time. 应用通用命中特效 is the hub for bullet hits, dispatching by class and skill name to helpers
 * that use 查找同名Debuff to refresh an existing debuff instead of stacking a new one.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 天赋特效辅助类
/// 处理天赋点增加的特殊效果，如圣光盾、冰霜护甲等
/// </summary>
public static partial class TalentEffectHelper
{
    // ==================== 冰霜护甲效果 ====================
    
    /// <summary>
    /// 检查并触发冰霜护甲反击
    /// </summary>
    public static void 触发冰霜护甲反击(character 受击者, character 攻击者) {
        if (天赋管理器.Instance == null || 受击者 == null || 攻击者 == null || !攻击者.gameObject.activeInHierarchy) return;
        
        // Reads the same node as 尝试触发冰川核心, so one talent drives both this counter-slow and the
        // cooldown refund.
        System.Object valObj = 天赋管理器.Instance.获取天赋点数(受击者, "node_44_frs_glacier_core");
        if (valObj != null) {
            int 等级 = System.Convert.ToInt32(valObj);
            if (等级 > 0) {
                // 10% slow per point, clamped to 100%: 3 points give 0.3 for 3 seconds, 12 points
                // still give 1.0.
                float 减速比例 = Mathf.Clamp01(0.10f * 等级);
                应用临时减速效果(攻击者, 减速比例, 3f);
            }
        }
    }
    
    // ==================== 冰川核心效果 ====================
    
    /// <summary>
    /// 每次使用技能时检查冰川核心
    /// </summary>
    public static void 尝试触发冰川核心(character 释放者) {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        
        System.Object iceObj = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_frs_glacier_core");
        int 等级 = iceObj != null ? System.Convert.ToInt32(iceObj) : 0;
        if (等级 <= 0) return;

        // A stored expiry later than now means the 10-second lockout is still running; the new
        // expiry is written before any skill is scanned.
        if (_冰川核心冷却到期.TryGetValue(释放者, out float lastUse) && lastUse > Time.time) return;
        
        _冰川核心冷却到期[释放者] = Time.time + 10f;

        // 降低所有冰系技能 CD (按技能名查找包含 冰/霜/雪 的技能)
        var skills = 释放者.GetComponentsInChildren<SkillBase>();
        foreach (var s in skills) {
            if (s == null || string.IsNullOrEmpty(s.技能名)) continue;
            // Matching is by substring of the skill name; CDkey advances by half of CDtime, capped
            // at CDtime, e.g. CDtime 8 and CDkey 2 give min(8, 6) = 6.
            if (s.技能名.Contains("冰") || s.技能名.Contains("霜") || s.技能名.Contains("雪")) {
                s.CDkey = Mathf.Min(s.CDtime, s.CDkey + s.CDtime * 0.5f);
            }
        }
    }
    
    // ==================== 圣光盾效果 ====================
    
    /// <summary>
    /// 应用圣光盾效果
    /// </summary>
    /// <param name="释放者">释放技能的角色</param>
    /// <param name="目标">获得护盾的角色</param>
    /// <param name="治疗量">治疗转换的护盾量</param>
    public static void 尝试应用圣光盾(character 释放者, character 目标, int 治疗量) {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;
        
        // 获取圣光盾特殊加成的百分比
        float 护盾转换率 = 天赋管理器.Instance.获取技能特殊浮点加成(释放者, "");
        
        if (护盾转换率 > 0) {
            // 将治疗量转换为护盾
            long 额外护盾 = System.Math.Max(0L, (long)System.Math.Round(治疗量 * 护盾转换率));
            long 护盾上限 = System.Math.Max(0L, (long)System.Math.Round(目标.true_maxHP * 1.5f)); // 护盾最大上限为生命上限的150%
            // The cap bounds the sum, so a shield already above 1.5 × max HP is lowered to the cap
            // by this call.
            目标.true_护盾 = character.Clamp护盾(System.Math.Min(护盾上限, 目标.true_护盾 + 额外护盾));
            
        }
    }

    public static void 尝试应用圣光盾(character 释放者, character 目标, long 治疗量) {
        // Heals above int.MaxValue are clamped before delegating, so the int overload does all
        // rounding and capping.
        尝试应用圣光盾(释放者, 目标, (int)System.Math.Min(治疗量, int.MaxValue));
    }

    public static void 触发圣光溅射(character 释放者, Vector3 位置, int 治疗量, SkillBase 触发技能 = null) {
        if (天赋管理器.Instance == null || 释放者 == null) return;

        int 等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_priest_holy_aura");
        if (等级 <= 0) return;

        // 20% of the heal per point, e.g. a 300 heal at 2 points gives 0.4 × 300 = 120 before
        // rounding.
        float 溅射比例 = 0.2f * 等级;
        int 溅射伤害 = 安全四舍五入到正整型((double)治疗量 * 溅射比例, 1);
        // Every collider in a 3-unit circle is checked, and only characters on the monster team
        // take damage.
        Collider2D[] targets = Physics2D.OverlapCircleAll(位置, 3f);
        foreach (Collider2D t in targets) {
            character monster = t.GetComponent<character>();
            if (monster != null && monster.角色队伍 == character.队伍.怪物) {
                // Mathf.Max keeps the raw input at least 1; a result of 0 or less skips both the
                // floating number and the damage settlement.
                int 实际伤害 = character.计算防御后伤害(monster, Mathf.Max(1, 溅射伤害), 释放者, 150f, -1f, true, false);
                if (实际伤害 <= 0) continue;

                if (GamePlay.Instance != null) {
                    GamePlay.Instance.发射飞字(monster.transform.position, 伤害数字.伤害类型.普通, 实际伤害.ToString());
                }

                // The caster's 终结技 is credited when no triggering skill is passed.
                结算天赋直接伤害(释放者, monster, 实际伤害, "圣光溅射", 触发技能 ?? 释放者.终结技);
            }
        }
    }
    
    /// <summary>
    /// 处理治疗溢出辅助（可以在治疗逻辑后调用）
    /// </summary>
    public static void 处理治疗溢出(character 释放者, character 目标, int 实际治疗量, int 原始治疗量) {
    }
    
    /// <summary>
    /// 检查治愈连锁天赋
    /// </summary>
    public static void 检查治愈连锁(character 释放者, character 初始目标, int 治疗量) {
        // Needs at least 3 points in node_42_bsp_chain_heal; fewer leaves the talent inert.
        if (天赋管理器.Instance == null || 释放者 == null || 天赋管理器.Instance.获取天赋点数(释放者, "node_42_bsp_chain_heal") < 3) return;
        
        // 寻找除初始目标外血量最低的友方
        character 连锁目标 = null;
        // Starting above 1.0 lets a full-health teammate still be picked; on equal ratios the
        // first one found is kept.
        float 最低比例 = 1.1f;
        
        foreach (Transform t in 层级.Instance.玩家层) {
            character teammate = t.GetComponent<character>();
            if (teammate != null && teammate != 初始目标 && teammate.状态 != 角色状态.死亡) {
                float 比例 = (float)teammate.true_hp / teammate.true_maxHP;
                if (比例 < 最低比例) {
                    最低比例 = 比例;
                    连锁目标 = teammate;
                }
            }
        }
        
        if (连锁目标 != null) {
            // Half the original heal, e.g. 150 restores 75, capped at max HP; the floating number
            // shows 75 even when the cap cut it.
            int 恢复量 = Mathf.RoundToInt(治疗量 * 0.5f);
            连锁目标.true_hp = System.Math.Min(连锁目标.true_maxHP, 连锁目标.true_hp + 恢复量);
            GamePlay.Instance.发射飞字(连锁目标.transform.position, 伤害数字.伤害类型.治疗, 恢复量.ToString());
        }
    }

    /// <summary>
    /// 应用手里剑分裂天赋效果
    /// </summary>
    public static void 应用手里剑分裂(character 释放者, Vector3 位置, 子弹Base 原始子弹) {
        if (天赋管理器.Instance == null || 释放者 == null || 原始子弹 == null || 原始子弹.父技能 == null || 原始子弹.父技能.技能名 != "手里剑") return;
        // A spawned split is renamed with (Split), so this check keeps splitting to a single
        // generation.
        if (原始子弹.gameObject.name.Contains("(Split)")) return;

        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_36_nin_shuriken_split");
        if (天赋点 < 1) return;

        // 分裂数量上限为 3
        int 额外数量 = Mathf.Min(天赋点, 3);
        
        // 获取原始 Prefab
        GameObject 原始预制体 = 原始子弹.gameObject;
        // 尝试从池化标记获取最原始的 Prefab，防止对已经实例化的副本进行操作
        子弹池标记 标记 = 原始子弹.GetComponent<子弹池标记>();
        if (标记 != null && 标记.获取原始预制体() != null) {
            原始预制体 = 标记.获取原始预制体();
        }
        
        for (int i = 0; i < 额外数量; i++) {
            // 计算偏移角度：向两侧扩散
            float 角度偏移 = (i - 额外数量 * 0.5f + 0.5f) * 15f;
            Quaternion 新角度 = Quaternion.Euler(0, 0, 原始子弹.transform.eulerAngles.z + 角度偏移);
            
            // 生成新子弹 (使用 原始预制体 确保是完整的手里剑)
            GameObject 新子弹 = 子弹对象池辅助.创建子弹(原始预制体, 位置, 新角度, 层级.Instance.子弹层);
            
            if (新子弹 != null) {
                // 标记为分裂子弹，防止再次分裂
                新子弹.name = 原始预制体.name + "(Split)";

                子弹Base 分裂脚本 = 新子弹.GetComponent<子弹Base>();
                if (分裂脚本 != null) {
                    分裂脚本.释放人 = 释放者;
                    分裂脚本.父技能 = 原始子弹.父技能;
                    
                    // 【核心】传承战斗溯源信息 (防止日志记录为未知)
                    分裂脚本.归属玩家 = 原始子弹.归属玩家;
                    分裂脚本.归属技能名 = 原始子弹.归属技能名;
                    分裂脚本.归属技能引用 = 原始子弹.归属技能引用;
                    分裂脚本.归属玩家角色ID = 原始子弹.归属玩家角色ID;
                    分裂脚本.归属玩家名称 = 原始子弹.归属玩家名称;
                    分裂脚本.归属玩家职业 = 原始子弹.归属玩家职业;

                    // Half the original multiplier, truncated: 7 becomes 3.
                    分裂脚本.伤害倍率 = (long)(原始子弹.伤害倍率 * 0.5f);
                    分裂脚本.穿透 = 1; // 分裂出来的手里剑通常只有一段伤害
                }
            }
        }
    }
    
    // ==================== 忍者专属天赋效果 ====================

    /// <summary>
    /// 触发查克拉回收 (快刀 每3次命中回蓝)
    /// </summary>
    public static void 触发查克拉回收(character 释放者) {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_nin_fast_blade");
        if (天赋点 <= 0) return;

        // Per-caster counter; the third hit resets it and restores 4% of max MP per point, e.g.
        // 1000 max MP at 2 points gives 80.
        if (!_查克拉命中计数.ContainsKey(释放者)) _查克拉命中计数[释放者] = 0;
        _查克拉命中计数[释放者]++;

        if (_查克拉命中计数[释放者] >= 3) {
            _查克拉命中计数[释放者] = 0;
            int 回蓝量 = Mathf.RoundToInt(释放者.true_maxMP * 0.04f * 天赋点);
            释放者.true_mp = System.Math.Min(释放者.true_mp + 回蓝量, 释放者.true_maxMP);
            if (GamePlay.Instance != null && 回蓝量 > 0) {
                GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.回蓝, 回蓝量.ToString());
            }
        }
    }

    // ==================== 剑宗专属：剑心效果 ====================

    /// <summary>
    /// 记录技能施放 (剑心追踪)
    /// </summary>
    public static void 记录剑心施法(character 释放者, SkillBase 当前技能 = null) {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_swd_keystone_heart");
        if (天赋点 <= 0) return;

        // Casting a different skill while another holds the empowered slot drops that empowerment.
        if (当前技能 != null &&
            _剑心强化技能.TryGetValue(释放者, out var 当前强化技能) &&
            当前强化技能 != null &&
            当前强化技能 != 当前技能) {
            _剑心强化技能.Remove(释放者);
        }

        // While an empowerment is pending, no call adds to the count; the first call that passes a
        // skill binds it and clears the pending flag.
        if (_剑心待强化.TryGetValue(释放者, out bool otherIsActive) && otherIsActive) {
            if (当前技能 != null) {
                _剑心强化技能[释放者] = 当前技能;
                _剑心待强化[释放者] = false;
            }
            return;
        }

        // Recasting the bound skill does not count; a different skill cleared the binding above,
        // so it counts as cast one.
        if (_剑心强化技能.TryGetValue(释放者, out var other) && other != null) {
            return;
        }
        
        int 计数 = 0;
        _剑心施法计数.TryGetValue(释放者, out 计数);
        计数++;
        // The fifth cast resets the counter and sets the pending flag; casts one to four only
        // store the count.
        if (计数 >= 5) {
            _剑心施法计数[释放者] = 0;
            _剑心待强化[释放者] = true; // 第5次施法预约强化，等待当前这次技能命中链路开始后绑定
        } else {
            _剑心施法计数[释放者] = 计数;
        }
    }

    /// <summary>
    /// 获取剑心效果 (只在下一次技能有效)
    /// </summary>
    public static float 获取剑心增伤(character 释放者, SkillBase 当前技能 = null) {
        if (释放者 == null || 当前技能 == null) return 0f;

        // +50% applies only to the exact bound skill instance, and reading it does not consume the
        // binding.
        if (_剑心强化技能.TryGetValue(释放者, out var 待强化技能) && 待强化技能 == 当前技能) {
            return 0.5f;
        }

        return 0f;
    }

    /// <summary>
    /// 获取陷害处决加成
    /// </summary>
    public static float 获取陷害加成(character 角色) {
        if (天赋管理器.Instance == null || 角色 == null) return 0f;
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(角色, "node_43_assn_execute");
        // 8% per point with no cap: 5 points give 0.4.
        return 天赋点 * 0.08f;
    }

    private static void 清理命中特效冷却缓存() {
        // Runs at most once per 5 seconds of game time; expired entries left between runs still
        // fail the > Time.time test.
        if (Time.time < _下次命中特效冷却清理时间) return;
        _下次命中特效冷却清理时间 = Time.time + 5f;
        if (_命中特效目标冷却.Count == 0) return;

        // Keys are collected first because removing from a Dictionary inside its foreach would
        // throw.
        _命中特效待清理目标.Clear();
        foreach (KeyValuePair<int, float> kv in _命中特效目标冷却) {
            if (kv.Value <= Time.time) {
                _命中特效待清理目标.Add(kv.Key);
            }
        }
        for (int i = 0; i < _命中特效待清理目标.Count; i++) {
            _命中特效目标冷却.Remove(_命中特效待清理目标[i]);
        }
    }

    private static Buff 查找同名Debuff(Transform debuff层, string buff名) {
        if (debuff层 == null || string.IsNullOrEmpty(buff名)) return null;
        // Linear scan of the debuff children; the first same-named buff is returned, so only that
        // one is refreshed.
        for (int i = 0; i < debuff层.childCount; i++) {
            Transform child = debuff层.GetChild(i);
            if (child == null) continue;
            Buff existing = child.GetComponent<Buff>();
            if (existing != null && existing.buff名 == buff名) {
                return existing;
            }
        }
        return null;
    }

    private static Buff 创建并激活Buff(GameObject buff预制体, character 释放者, character 目标, float 持续时间 = 0f, SkillBase 来源技能 = null, string 来源技能名 = null) {
        if (buff预制体 == null || 目标 == null || 目标.debuff == null) return null;

        Buff buffScript = buff预制体.GetComponent<Buff>();
        if (buffScript == null) return null;

        Buff existing = 查找同名Debuff(目标.debuff, buffScript.buff名);
        if (existing != null) {
            // A refresh only extends: both durations take the larger value, and a non-positive
            // duration leaves timing untouched while caster and source skill are still reassigned.
            if (持续时间 > 0f) {
                existing.持续时间 = Mathf.Max(existing.持续时间, 持续时间);
                existing.剩余时间 = Mathf.Max(existing.剩余时间, 持续时间);
            }
            existing.释放角色 = 释放者;
            existing.触发角色 = 目标;
            existing.归属技能引用 = 来源技能;
            existing.归属技能名 = 来源技能名;
            return existing;
        }

        // Spawned under the target's debuff transform, where 查找同名Debuff will find it next time.
        GameObject buffObj = Buff.创建池化Buff(buff预制体, 目标.debuff);
        if (buffObj == null) return null;

        buffScript = buffObj.GetComponent<Buff>();
        if (buffScript == null) {
            // A spawned object without a Buff component is destroyed and null is returned.
            UnityEngine.Object.Destroy(buffObj);
            return null;
        }

        buffScript.释放角色 = 释放者;
        buffScript.触发角色 = 目标;
        buffScript.归属技能引用 = 来源技能;
        buffScript.归属技能名 = 来源技能名;
        // A non-positive duration keeps the prefab's own timing.
        if (持续时间 > 0f) {
            buffScript.持续时间 = 持续时间;
            buffScript.剩余时间 = 持续时间;
        }

        // Owner and timing fields are all set before the object is activated and 池化激活 runs.
        buffObj.transform.localPosition = Vector3.zero;
        buffObj.SetActive(true);
        buffScript.池化激活();
        return buffScript;
    }

    private static void 应用或刷新命中Debuff(character 释放者, character 目标, GameObject debuff预制体, float 持续时间, SkillBase 来源技能, string 来源技能名) {
        // Unlike 创建并激活Buff, a null caster makes this return without applying anything.
        if (释放者 == null || 目标 == null || debuff预制体 == null || 目标.debuff == null) return;

        Buff 原型 = debuff预制体.GetComponent<Buff>();
        if (原型 == null) return;

        Buff existing = 查找同名Debuff(目标.debuff, 原型.buff名);
        if (existing != null) {
            if (持续时间 > 0f) {
                existing.持续时间 = Mathf.Max(existing.持续时间, 持续时间);
                existing.剩余时间 = Mathf.Max(existing.剩余时间, 持续时间);
            }
            existing.释放角色 = 释放者;
            existing.触发角色 = 目标;
            existing.归属技能引用 = 来源技能;
            existing.归属技能名 = 来源技能名;
            return;
        }

        创建并激活Buff(debuff预制体, 释放者, 目标, 持续时间, 来源技能, 来源技能名);
    }

    /// <summary>
    /// 应用通用命中特效（点燃、冻结、流血等）
    /// </summary>
    public static void 应用通用命中特效(character 释放者, character 目标, 子弹Base 子弹) {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;

        string 技能名 = 子弹 != null && 子弹.父技能 != null ? 子弹.父技能.技能名 : null;
        SkillBase 技能来源 = 子弹 != null ? 子弹.父技能 : null;
        string 技能归属 = 子弹 != null && !string.IsNullOrEmpty(子弹.归属技能名) ? 子弹.归属技能名 : 技能名;

        // Runs before the per-target cooldown check, so it applies on every hit.
        应用文档命中特效(释放者, 目标, 1, 技能名, 技能来源, 技能归属);

        清理命中特效冷却缓存();

        int instanceID = 目标.GetInstanceID();
        // Everything below is gated per target by instance ID and shared by all casters: a second
        // caster hitting the same target within _命中特效冷却时间 triggers none of it.
        if (_命中特效目标冷却.TryGetValue(instanceID, out float cd) && cd > Time.time) return;

        _命中特效目标冷却[instanceID] = Time.time + _命中特效冷却时间;

        if (释放者.角色职业 == character.职业.剑宗) {
            // 流血：基于技能系数额外伤害
            int 天赋等级 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_swd_bleed");
            // 30% chance per eligible hit; 单次伤害 is 10% of max physical damage per point, e.g. 1000
            // at 2 points gives 200.
            if (天赋等级 > 0 && Random.value < 0.30f && 层级.Instance != null && 层级.Instance.buff层 != null) {
                Buff 流血 = 创建并激活Buff(层级.Instance.buff层.流血, 释放者, 目标, 4f, 子弹 != null ? 子弹.父技能 : null, 子弹 != null && !string.IsNullOrEmpty(子弹.归属技能名) ? 子弹.归属技能名 : (子弹 != null && 子弹.父技能 != null ? 子弹.父技能.技能名 : null));
                if (流血 != null) {
                    流血.单次伤害 = 安全四舍五入到正整型(释放者.true_最大物理伤害 * 0.10f * 天赋等级, 1);
                }
            }
        }

        if (释放者.角色职业 == character.职业.精灵游侠) {
            尝试应用藤蔓束缚(释放者, 目标, 子弹 != null ? 子弹.父技能 : null, 子弹 != null ? 子弹.归属技能名 : null);
            尝试应用复苏之叶(释放者);
        }

        if (释放者.角色职业 == character.职业.暗影猎手) {
            尝试应用影链(释放者, 目标, 子弹 != null ? 子弹.父技能 : null, 子弹 != null ? 子弹.归属技能名 : null);
        }

        if (释放者.角色职业 == character.职业.忍者) {
            尝试应用手里剑出血(释放者, 目标, 子弹 != null ? 子弹.父技能 : null, 子弹 != null ? 子弹.归属技能名 : null);
        }

        if (释放者.角色职业 == character.职业.武僧 && 子弹 != null && 子弹.父技能 != null && 子弹.父技能.技能名 == "崩拳") {
            尝试应用崩拳减速(释放者, 目标);
        }

        // 元素 Debuff 逻辑
        if (释放者.角色职业 == character.职业.法师 || 
            释放者.角色职业 == character.职业.冰法师 || 
            释放者.角色职业 == character.职业.雷法师) {
            if (子弹 != null && 子弹.父技能 != null && !string.IsNullOrEmpty(子弹.父技能.技能名)) {
                string 技能归属2 = !string.IsNullOrEmpty(子弹.归属技能名) ? 子弹.归属技能名 : (子弹.父技能 != null ? 子弹.父技能.技能名 : null);
                // A name containing both 火 and 冰 first rolls for burn; only when that roll fails
                // does it roll again for freeze.
                if (子弹.父技能.技能名.Contains("火") && Random.value < 0.10f) {
                    if (层级.Instance != null && 层级.Instance.buff层 != null && 层级.Instance.buff层.燃烧 != null) {
                        应用或刷新命中Debuff(释放者, 目标, 层级.Instance.buff层.燃烧, 2f, 子弹.父技能, 技能归属2);
                    }
                } else if (子弹.父技能.技能名.Contains("冰") && Random.value < 0.10f) {
                    if (层级.Instance != null && 层级.Instance.buff层 != null && 层级.Instance.buff层.冻结 != null) {
                        应用或刷新命中Debuff(释放者, 目标, 层级.Instance.buff层.冻结, 1.5f, 子弹.父技能, 技能归属2);
                    }
                }
            }
        }

        if (释放者.角色职业 == character.职业.雷法师) {
            // Credits 归属技能引用 when set, falling back to the parent skill.
            累计千雷命中(释放者, 目标, 子弹 != null ? (子弹.归属技能引用 ?? 子弹.父技能) : null);
        }
        
        if (子弹 != null && 子弹.父技能 != null && 子弹.父技能.技能名 == "盾击") {
            应用盾击嘲讽(释放者, 目标);
        }
        
        if (子弹 != null && 子弹.父技能 != null && 子弹.父技能.技能种类 == SkillBase.种类.终结技) {
            应用战神点燃(释放者, 目标, 子弹.父技能, 子弹.归属技能名);
        }
        
        // Taunt and, at the end, 仁慈 run for every class after the class-specific blocks.
        尝试嘲讽(释放者, 目标);

        if (子弹 != null && 子弹.父技能 != null) {
            string 技能名2 = 子弹.父技能.技能名;
            // 吸血统一在命中阶段结算
            if (技能名2 == "血刃" || 技能名2 == "死神掌握" || 技能名2 == "血月降临" || 技能名2 == "死神镰刀" || 技能名2 == "灵魂抽取") {
                // The bullet's 伤害倍率 is used as the damage, clamped to int range through float and
                // raised to at least 1.
                int 吸血伤害 = (int)Mathf.Min((float)子弹.伤害倍率, int.MaxValue);
                if (吸血伤害 < 1) 吸血伤害 = 1;
                应用技能吸血(释放者, 吸血伤害, 技能名2);
            }

            if (技能名2 == "魔法吞噬") {
                int 回蓝伤害 = (int)Mathf.Min((float)子弹.伤害倍率, int.MaxValue);
                if (回蓝伤害 < 1) 回蓝伤害 = 1;
                应用技能回蓝(释放者, 回蓝伤害, 技能名2);
            }
            
            if (技能名2 == "霜冻新星") {
                应用霜冻新星减速(释放者, 目标);
            }

            if (技能名2 == "降魔棍") {
                应用疯魔棍减速(释放者, 目标);
            }
            if (技能名2 == "黑焰灼烧") {
                应用黑焰灼烧减速(释放者, 目标);
            }

            if (技能名2 == "冰墙屏障") {
                应用冰墙屏障减速(释放者, 目标);
            }

            if (技能名2 == "炼金") {
                应用炼金减速(释放者, 目标);
            }

            if (技能名2 == "碎骨重击") {
                应用碎骨重击削甲(释放者, 目标);
            }

            if (技能名2 == "冲击波") {
                应用冲击波削甲(释放者, 目标);
            }

            if (技能名2 == "肾上腺素") {
                应用肾上腺素削甲(释放者, 目标);
            }

            if (技能名2 == "崩拳") {
                float value = Mathf.Clamp01(天赋管理器.Instance.获取技能特殊浮点加成(释放者, ""));
                应用临时削甲效果(目标, value, 3f);
            }

            if (技能名2 == "硫酸瓶") {
                float value = Mathf.Clamp01(天赋管理器.Instance.获取技能特殊浮点加成(释放者, ""));
                应用临时削甲效果(目标, value, 4f);
            }
        }
        
        检查仁慈(释放者, 目标);
    }
    
    // ==================== 精灵游侠专属：月光箭效果 ====================
    
    /// <summary>
    /// 获取月光箭伤害加成
    /// </summary>
    public static float 获取月光箭加成(character 角色) {
        return 0f;
    }
    
    /// <summary>
    /// 触发忍道: 受击时完全闪避伤害 (6秒CD)
    /// </summary>
    public static bool 尝试触发忍道(character 释放者) {
        if (天赋管理器.Instance == null || 释放者 == null) return false;
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_44_nin_keystone_ninja_way");
        if (天赋点 <= 0) return false;

        // The 6-second lockout starts only when a dodge is granted; true reports the dodge.
        if (_忍道冷却.TryGetValue(释放者, out float 冷却) && 冷却 > Time.time) {
            return false;
        }
        _忍道冷却[释放者] = Time.time + 6f;
        return true;
    }

    /// <summary>
    /// 标记烟雾命中惩罚 (烟雾弹 Debuff)
    /// </summary>
    public static void 标记烟雾命中惩罚(character 目标, float 持续时间) {
        if (目标 == null || 持续时间 <= 0) return;
        // Stores an absolute expiry; a later mark overwrites an earlier one even when it is
        // shorter.
        _烟雾Debuff到期[目标] = Time.time + 持续时间;
    }

    /// <summary>
    /// 计算烟雾命中惩罚获取值
    /// </summary>
    public static float 获取烟雾命中惩罚(character 攻击者) {
        if (天赋管理器.Instance == null || 攻击者 == null) return 0f;
        // Needs both an active smoke mark on the attacker and the attacker's own smoke-bomb
        // points: 6% per point.
        if (!_烟雾Debuff到期.TryGetValue(攻击者, out float 到期) || 到期 < Time.time) {
            return 0f;
        }
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(攻击者, "node_40_nin_smoke_bomb");
        return Mathf.Max(0f, 天赋点 * 0.06f);
    }

    /// <summary>
    /// 标记处决印：带印记的目标受到额外伤害
    /// </summary>
    public static void 标记处决印(character 释放者, character 目标, float 持续时间 = 6.0f) {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return;
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_nin_exec_mark");
        if (天赋点 <= 0) return;
        // The mark is stored on the target, not per caster, so any caster with
        // node_43_nin_exec_mark points gets the bonus while it lasts.
        _处决印到期[目标] = Time.time + 持续时间;
    }

    /// <summary>
    /// 处决：计算处决印增伤
    /// </summary>
    public static float 获取处决印增伤(character 释放者, character 目标) {
        if (天赋管理器.Instance == null || 释放者 == null || 目标 == null) return 0f;
        if (!_处决印到期.TryGetValue(目标, out float 到期) || 到期 < Time.time) {
            return 0f;
        }
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_nin_exec_mark");
        // 12% per point of the querying caster: 3 points give 0.36.
        return 天赋点 * 0.12f;
    }

    public static float 获取快刀冷却减免(character 释放者) {
        if (天赋管理器.Instance == null || 释放者 == null) return 0f;
        // 3% per point, uncapped.
        return 天赋管理器.Instance.获取天赋点数(释放者, "node_42_nin_fast_blade") * 0.03f;
    }

    public static float 获取背刺爆伤加成(character 释放者, character 目标) {
        return 0f;
    }


    public static float 获取手里剑追踪半径(character 释放者) {
        return 0f;
    }

    /// <summary>
    /// 触发暗杀艺术
    /// </summary>
    public static void 触发暗杀艺术(character 释放者) {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        if (天赋管理器.Instance.获取天赋点数(释放者, "node_44_assn_keystone_assassination") <= 0) return;

        if (_暗杀艺术冷却到期.TryGetValue(释放者, out float 到期) && 到期 > Time.time) return;

        // Uses the default GetComponentsInChildren, so skills on inactive children are not
        // reduced.
        SkillBase[] 技能列表 = 释放者.GetComponentsInChildren<SkillBase>();
        foreach (var 技能 in 技能列表) {
            float 剩余CD = Mathf.Max(0f, 技能.CDtime - 技能.CDkey);
            if (剩余CD <= 0f) continue;
            // Removes half the remaining cooldown: CDtime 10 and CDkey 4 leave 6, so CDkey becomes
            // 7.
            技能.CDkey = Mathf.Min(技能.CDtime, 技能.CDkey + 剩余CD * 0.50f);
        }

        // The 15-second lockout is set even when no skill was cooling down.
        _暗杀艺术冷却到期[释放者] = Time.time + 15f;
    }

    // ==================== 武僧专属效果 ====================

    public static int 计算内劲伤害(character 释放者) {
        if (天赋管理器.Instance == null || 释放者 == null) return 0;
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_monk_iron_palm");
        if (天赋点 > 0) {
            // 5% of max physical damage per point: 2000 at 3 points gives 300.
            return 安全四舍五入到正整型(释放者.true_最大物理伤害 * 0.05f * 天赋点, 0);
        }
        return 0;
    }

    public static void 尝试应用气宗护盾(character 释放者) {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_42_monk_body_train");
        if (天赋点 > 0) {
            // 10% of current MP per point, e.g. 500 MP at 2 points adds 100; like 圣光盾, capping the
            // sum can lower a larger existing shield.
            long 得到的护盾 = System.Math.Max(0L, (long)System.Math.Round(释放者.true_mp * 0.10f * 天赋点));
            long 护盾上限 = System.Math.Max(0L, (long)System.Math.Round(释放者.true_maxHP * 2f)); // 最大上限为 200%
            释放者.true_护盾 = character.Clamp护盾(System.Math.Min(护盾上限, 释放者.true_护盾 + 得到的护盾));
        }
    }

    public static void 触发真气回路(character 释放者) {
        if (天赋管理器.Instance == null || 释放者 == null) return;
        int 天赋点 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_monk_mind_eye");
        if (天赋点 > 0) {
            // 1% of max MP per point, rounded, and the new MP is capped at max MP.
            int 回蓝量 = Mathf.RoundToInt(释放者.true_maxMP * 0.01f * 天赋点);
            释放者.true_mp = System.Math.Min(释放者.true_maxMP, 释放者.true_mp + 回蓝量);
        }
    }
}
