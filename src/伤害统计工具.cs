/*
 * Records damage attributed to player characters and feeds it into several stores that share
 * static state. 记录伤害 first remaps a summon, pet or Monster owner to a live player in the player
 * layer, then rewrites the skill name onto one of that player's main skills. The damage is then
 * added to character.伤害统计, to signature-keyed runtime dictionaries and to diagnostic buckets.
 * Finally it goes to an active 木桩; if none is active but the stats panel is, it is buffered in
 * 待补录列表 and replayed once a 木桩 starts counting. The public getters read the runtime dictionaries,
 * and 清空运行时统计 resets them all.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Every field is static and shared by all callers, and no member takes a lock, so concurrent calls
/// would interleave on the same dictionaries and list.
/// </summary>
public static class 伤害统计工具
{
    // 候补数量上限:超过时按 FIFO 丢弃最老的一部分,防止木桩长时间未激活时的内存暴涨
    private const int 最大待补录数量 = 2000;

    /// <summary>
    /// A per-key accumulator of total damage, hit count and largest single hit. It is a class, so
    /// 记录诊断项 mutates the stored instance in place and never writes it back into the dictionary.
    /// </summary>
    private sealed class 诊断统计桶
    {
        public long 总伤害;
        public int 命中次数;
        public long 最高单次;

        /// <summary>
        /// Adds one hit. The bucket's totals move only here.
        /// </summary>
        public void 记录(long 伤害值)
        {
            // Non-positive damage is ignored, so 命中次数 counts only positive hits and the average in
            // 追加诊断榜单 never includes zero-damage events.
            if (伤害值 <= 0L)
            {
                return;
            }

            // Saturating adds clamp at the type maximum instead of wrapping to a negative value on
            // very long sessions.
            总伤害 = 饱和相加(总伤害, 伤害值);
            命中次数 = 饱和相加(命中次数, 1);
            if (伤害值 > 最高单次)
            {
                最高单次 = 伤害值;
            }
        }
    }

    /// <summary>
    /// A buffered damage event. It keeps both the owner object and its ID, name and job, so replay
    /// can find the player again if the object was destroyed in between.
    /// </summary>
    private struct 待补录伤害
    {
        public long 伤害值;
        public string 技能名;
        public bool 是暴击;
        public character 归属玩家;
        public int 归属玩家角色ID;
        public string 归属玩家名称;
        public character.职业 归属玩家职业;
        public SkillBase 技能引用;
        public bool 保留原始技能归属; // 子弹等场景:技能名+技能引用由调用者保证是原始技能,不再走 resolve 流程
    }

    // 木桩未激活时暂存的伤害事件，等木桩激活后回放
    private static readonly List<伤害统计工具.待补录伤害> 待补录列表 = new List<伤害统计工具.待补录伤害>();

    /// <summary>
    /// Only ever increases current: a non-positive delta returns current unchanged. For example,
    /// with current = long.MaxValue - 5 and delta = 10, capacity is 5 and 10 is not below 5, so the
    /// result is long.MaxValue rather than an overflow.
    /// </summary>
    private static long 饱和相加(long current, long delta)
    {
        if (delta <= 0L)
        {
            return current;
        }

        long capacity = long.MaxValue - current;
        return delta < capacity ? current + delta : long.MaxValue;
    }

    /// <summary>
    /// This is the int overload used for hit counts. With current = int.MaxValue - 1 and delta = 1,
    /// capacity is 1 and 1 is not below 1, so it returns int.MaxValue, which equals the exact sum.
    /// </summary>
    private static int 饱和相加(int current, int delta)
    {
        if (delta <= 0)
        {
            return current;
        }

        int capacity = int.MaxValue - current;
        return delta < capacity ? current + delta : int.MaxValue;
    }

    /// <summary>
    /// 记录伤害统计的唯一入口。
    /// 无论木桩/面板是否激活,伤害都会累加到角色身上(character.伤害统计)。
    /// 木桩激活时直接走木桩路径,并回放之前缓存的事件;
    /// 木桩未激活但面板已激活时事件缓存在待补录列表里,等木桩激活后回放。
    /// </summary>
    public static void 记录伤害(
        character 归属玩家,
        character 伤害目标,
        long 伤害值,
        string 技能名,
        bool 是暴击 = false,
        SkillBase 技能引用 = null,
        int 归属玩家角色ID = 0,
        string 归属玩家名称 = null,
        character.职业 归属玩家职业 = character.职业.刺客,
        string 诊断来源标签 = null,
        bool 保留原始技能归属 = false)
    {
        // Non-positive damage is dropped before any cache, buffer or character field is touched.
        if (伤害值 <= 0L)
        {
            return;
        }

        // The replacement happens before the snapshot below, so a missing name reaches the
        // diagnostics as "技能:未知技能" and dictionary keys are never empty.
        if (string.IsNullOrEmpty(技能名))
        {
            技能名 = "未知技能";
        }

        // This may return a different live character than the one passed, such as a pet's owner or
        // the player object found again by ID or name.
        character 统计归属玩家 = 归一化统计归属(归属玩家, 归属玩家角色ID, 归属玩家名称, 归属玩家职业);
        if (统计归属玩家 == null)
        {
            // 所有兜底路径都失败了:归属玩家 是召唤物/宠物/Monster 子类且玩家层找不到匹配的角色 ID 或名字。
            // 丢弃比把数据写到无主角色上更符合"总伤害只计本角色真正产生的伤害"语义。
            return;
        }

        // The snapshots are taken before 解析主技能归属 rewrites 技能名 and 技能引用 by ref. As a result, the
        // origin tag records the pre-merge source while the main-skill tables get the merged name.
        string 原始技能名快照 = 技能名;
        SkillBase 原始技能引用快照 = 技能引用;
        string 原始来源标签 = 构建原始来源标签(诊断来源标签,
                                                 原始技能名快照,
                                                 原始技能引用快照);

        // When the flag is set, the caller's name and reference are used exactly as given.
        if (!保留原始技能归属)
        {
            // 职业主技能归并:如果这次伤害来自某个职业的主技能(或其变体),
            // 把 技能名 重写成 该职业主技能的 技能名,把 按角色技能伤害 聚合在主技能这一行下面。
            解析主技能归属(统计归属玩家, ref 技能名, ref 技能引用);
        }

        // 同一伤害事件只累加一次角色统计,避免木桩/待补录两条路径分别重复写入。
        统计归属玩家.伤害统计 = 饱和相加(统计归属玩家.伤害统计, 伤害值);
        // Both caches are keyed by the normalized owner's signature, not by the object. They
        // therefore keep accumulating across destroyed and recreated instances with the same ID.
        记录运行时缓存(统计归属玩家, 技能名, 伤害值);
        记录诊断缓存(统计归属玩家, 技能名, 原始来源标签, 伤害值);

        // This may fall through to a throttled FindObjectOfType; see 获取可用木桩.
        木桩 木桩inst = 获取可用木桩();
        if (木桩inst != null && 木桩inst.正在统计)
        {
            // Earlier buffered events are replayed before the current one, so the 木桩 receives them
            // in arrival order.
            回放待补录(木桩inst);
            木桩inst.记录伤害(伤害值, 技能名, 是暴击, 统计归属玩家, 技能引用);
            return;
        }

        // With neither an active 木桩 nor an active panel, the event reaches only the character
        // total and the runtime caches and is not buffered.
        if (统计面板已激活())
        {
            // The caller's explicit ID and name take precedence, and the normalized player's
            // values fill in when they are absent. The job always comes from the normalized
            // player.
            int 补录角色ID = 归属玩家角色ID > 0 ? 归属玩家角色ID : 统计归属玩家.角色ID;
            string 补录角色名称 = !string.IsNullOrEmpty(归属玩家名称) ? 归属玩家名称 : 统计归属玩家.Cname;
            character.职业 补录角色职业 = 统计归属玩家.角色职业;
            缓存待补录(伤害值, 技能名, 是暴击, 统计归属玩家, 技能引用, 补录角色ID, 补录角色名称, 补录角色职业, 保留原始技能归属);
        }
    }

    /// <summary>
    /// This uses activeInHierarchy, so a panel whose parent is inactive counts as not active.
    /// </summary>
    private static bool 统计面板已激活()
    {
        return GamePlay.Instance != null
            && GamePlay.Instance.伤害统计面板 != null
            && GamePlay.Instance.伤害统计面板.activeInHierarchy;
    }

    private static void 缓存待补录(long 伤害值, string 技能名, bool 是暴击, character 归属玩家, SkillBase 技能引用,
        int 归属玩家角色ID, string 归属玩家名称, character.职业 归属玩家职业, bool 保留原始技能归属 = false)
    {
        // Once the list reaches 2000 entries, the oldest 500 are removed before appending. The
        // length then becomes 1500 + 1 = 1501, so it never exceeds 2000.
        if (待补录列表.Count >= 最大待补录数量)
        {
            // 丢弃最老的事件,避免木桩长期未激活时缓存无限增长
            int 丢弃数量 = 500;
            待补录列表.RemoveRange(0, 丢弃数量);
        }
        待补录列表.Add(new 待补录伤害
        {
            伤害值 = 伤害值,
            技能名 = 技能名,
            是暴击 = 是暴击,
            归属玩家 = 归属玩家,
            归属玩家角色ID = 归属玩家角色ID,
            归属玩家名称 = 归属玩家名称,
            归属玩家职业 = 归属玩家职业,
            技能引用 = 技能引用,
            保留原始技能归属 = 保留原始技能归属
        });
    }

    /// <summary>
    /// Does nothing unless the 木桩 is currently counting and events are waiting.
    /// </summary>
    private static void 回放待补录(木桩 木桩inst)
    {
        if (木桩inst == null || !木桩inst.正在统计 || 待补录列表.Count == 0)
        {
            return;
        }
        for (int i = 0; i < 待补录列表.Count; i++)
        {
            伤害统计工具.待补录伤害 evt = 待补录列表[i];
            // Entries are only created with positive damage, so this skip is a guard.
            if (evt.伤害值 <= 0L)
            {
                continue;
            }
            // 归属玩家 在缓存阶段可能已经过期(对象被 Destroy 后 Unity 端返回 null)。
            // 回放时用角色ID+名称重新定位。
            character 回放归属 = 归一化统计归属(evt.归属玩家, evt.归属玩家角色ID, evt.归属玩家名称, evt.归属玩家职业);
            if (回放归属 == null)
            {
                // 对象已销毁且按角色ID+名称在玩家层找不到同名玩家:丢弃
                // (伤害已经在记录时立即写入角色,总伤害不受影响;缺失的只是木桩的细节统计)
                continue;
            }
            // The stored name was already merged once at buffering time. Resolving again against
            // the replay owner usually hits the exact-name step and keeps it unchanged.
            string 技能名 = evt.技能名;
            SkillBase 技能引用 = evt.技能引用;
            if (!evt.保留原始技能归属)
            {
                解析主技能归属(回放归属, ref 技能名, ref 技能引用);
            }
            木桩inst.记录伤害(evt.伤害值, 技能名, evt.是暴击, 回放归属, 技能引用);
        }
        // The list is emptied after the loop, so entries skipped for a missing owner are discarded
        // as well, not retried.
        待补录列表.Clear();
    }

    /// <summary>
    /// 把潜在的召唤物/子弹归属角色归一化到玩家本人。
    /// - 宠物 (宠物主人 != null 且宠物主人是玩家队伍) → 宠物主人
    /// - Monster 召唤物 (主人 != null 且主人是玩家队伍) → 主人
    /// - 通用召唤物 (召唤技能引用.释放者 存在且是玩家队伍) → 释放者
    /// - 无需归一化的角色 → 原样返回
    /// - 如果原对象已被 Destroy(Unity fake null),用角色ID+名称到玩家层重新寻找同名玩家
    /// </summary>
    private static character 归一化统计归属(character 原归属玩家, int 归属玩家角色ID, string 归属玩家名称, character.职业 归属玩家职业)
    {
        // Unity's overloaded == treats a destroyed object as null, so this branch also covers
        // owners destroyed since the event was raised.
        if (原归属玩家 == null)
        {
            return 通过签名查找玩家(归属玩家角色ID, 归属玩家名称, 归属玩家职业);
        }

        // Characters with no link to the player team, such as enemies, are returned unchanged.
        if (!需要归一化到玩家层(原归属玩家))
        {
            return 原归属玩家;
        }

        // Only one hop is followed, with priority pet owner, then Monster master, then
        // summon-skill caster. For a player character none of these match and the candidate stays
        // the player itself.
        character 候选玩家 = 原归属玩家;
        if (候选玩家.宠物主人 != null && 候选玩家.宠物主人.角色队伍 == character.队伍.玩家)
        {
            候选玩家 = 候选玩家.宠物主人;
        }
        else if (候选玩家 is Monster 召唤怪物 && 召唤怪物.主人 != null && 召唤怪物.主人.角色队伍 == character.队伍.玩家)
        {
            候选玩家 = 召唤怪物.主人;
        }
        else if (候选玩家.召唤技能引用 != null && 候选玩家.召唤技能引用.释放者 != null
            && 候选玩家.召唤技能引用.释放者.角色队伍 == character.队伍.玩家)
        {
            候选玩家 = 候选玩家.召唤技能引用.释放者;
        }

        // 用角色ID+名称去玩家层重新找一个活的玩家,避免把伤害记到已销毁/身份错位的 character 上
        Transform 玩家层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        // When the player layer is missing or empty, the lookup by the passed signature scans that
        // same layer, so this falls back to the candidate.
        if (玩家层 == null || 玩家层.childCount <= 0)
        {
            return 通过签名查找玩家(归属玩家角色ID, 归属玩家名称, 归属玩家职业) ?? 候选玩家;
        }

        character 按签名匹配 = null;
        character 按名字匹配 = null;
        // The scan matches on the candidate's own ID and name, not on the ID and name parameters.
        // An exact reference or an equal positive ID returns at once; otherwise it remembers the
        // first name-and-job hit and the first name-only hit.
        for (int i = 0; i < 玩家层.childCount; i++)
        {
            character 玩家 = 玩家层.GetChild(i).GetComponent<character>();
            if (玩家 == null)
            {
                continue;
            }
            // 直接命中:对象引用就是这个玩家
            if (玩家 == 候选玩家)
            {
                return 玩家;
            }
            // 角色ID相等:同一个玩家
            if (候选玩家.角色ID > 0 && 玩家.角色ID == 候选玩家.角色ID)
            {
                return 玩家;
            }
            // 名字+职业匹配作为兜底
            if (按签名匹配 == null && !string.IsNullOrEmpty(候选玩家.Cname) && 玩家.Cname == 候选玩家.Cname && 玩家.角色职业 == 候选玩家.角色职业)
            {
                按签名匹配 = 玩家;
            }
            // 名字匹配(职业将来可能切换,仍然兜底)
            if (按名字匹配 == null && !string.IsNullOrEmpty(候选玩家.Cname) && 玩家.Cname == 候选玩家.Cname)
            {
                按名字匹配 = 玩家;
            }
        }
        // Preference is name plus job, then name only, then the unmatched candidate itself.
        character 目标玩家 = 按签名匹配 ?? 按名字匹配 ?? 候选玩家;
        if (目标玩家 == null)
        {
            // 最终兜底:按角色ID+名称重新扫描(跨对象引用失效时有用)
            return 通过签名查找玩家(归属玩家角色ID, 归属玩家名称, 归属玩家职业);
        }
        return 目标玩家;
    }

    /// <summary>
    /// 判断一个 character 是否需要归一化到玩家层:
    ///   1. 角色本身属于玩家队伍;
    ///   2. character.宠物主人 != null 且属于玩家队伍 → 宠物;
    ///   3. Monster 类型且 主人 != null 且属于玩家队伍 → 召唤怪物;
    ///   4. 召唤技能引用.释放者 != null 且属于玩家队伍 → 通用召唤物。
    /// 上述任一成立时,伤害应该记在玩家名下,而不是召唤物本身。
    /// </summary>
    private static bool 需要归一化到玩家层(character 角色)
    {
        // A null character never needs normalization.
        if (角色 == null)
        {
            return false;
        }
        // 角色本身就是玩家:同样走玩家层重新定位
        if (角色.角色队伍 == character.队伍.玩家)
        {
            return true;
        }
        // 宠物:宠物主人 != null 且属于玩家队伍
        if (角色.宠物主人 != null && 角色.宠物主人.角色队伍 == character.队伍.玩家)
        {
            return true;
        }
        // Monster 召唤怪物:Monster.主人 != null 且属于玩家队伍
        if (角色 is Monster 召唤怪物 && 召唤怪物.主人 != null && 召唤怪物.主人.角色队伍 == character.队伍.玩家)
        {
            return true;
        }
        // 通用召唤物:召唤技能引用.释放者 != null 且属于玩家队伍
        if (角色.召唤技能引用 != null && 角色.召唤技能引用.释放者 != null && 角色.召唤技能引用.释放者.角色队伍 == character.队伍.玩家)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the label used in summaries. The instance ID tells apart objects that share a name
    /// and ID.
    /// </summary>
    private static string 获取角色标识(character 角色)
    {
        if (角色 == null)
        {
            return "null";
        }

        return $"{角色.Cname}(ID={角色.角色ID},Inst={角色.GetInstanceID()})";
    }

    /// <summary>
    /// A null character gives ID 0, a null name and the default job. That signature only equals
    /// other signatures with the same null name and default job.
    /// </summary>
    private static 角色统计签名 创建角色统计签名(character 角色)
    {
        return new 角色统计签名
        {
            角色ID = 角色 != null ? 角色.角色ID : 0,
            角色名称 = 角色 != null ? 角色.Cname : null,
            角色职业 = 角色 != null ? 角色.角色职业 : default(character.职业)
        };
    }

    /// <summary>
    /// Updates the total, per-skill damage and per-skill hit tables for one event, creating the
    /// inner dictionaries on first use. Hits always increase by exactly 1 per call.
    /// </summary>
    private static void 记录运行时缓存(character 角色, string 技能名, long 伤害值)
    {
        if (角色 == null || 伤害值 <= 0L)
        {
            return;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);

        if (!运行时角色总伤害.ContainsKey(签名))
        {
            运行时角色总伤害[签名] = 0L;
        }
        运行时角色总伤害[签名] = 饱和相加(运行时角色总伤害[签名], 伤害值);

        if (string.IsNullOrEmpty(技能名))
        {
            技能名 = "未知技能";
        }

        if (!运行时角色技能伤害.TryGetValue(签名, out var 技能字典) || 技能字典 == null)
        {
            技能字典 = new Dictionary<string, long>();
            运行时角色技能伤害[签名] = 技能字典;
        }

        if (!技能字典.ContainsKey(技能名))
        {
            技能字典[技能名] = 0;
        }
        技能字典[技能名] = 饱和相加(技能字典[技能名], 伤害值);

        if (!运行时角色技能命中.TryGetValue(签名, out var 命中字典) || 命中字典 == null)
        {
            命中字典 = new Dictionary<string, int>();
            运行时角色技能命中[签名] = 命中字典;
        }

        if (!命中字典.ContainsKey(技能名))
        {
            命中字典[技能名] = 0;
        }
        命中字典[技能名] = 饱和相加(命中字典[技能名], 1);
    }

    /// <summary>
    /// 当 character 已销毁(Unity fake null)时,按 角色ID + 名称 + 职业 重新在玩家层查找一个活的玩家对象。
    /// </summary>
    private static character 通过签名查找玩家(int 角色ID, string 角色名称, character.职业 角色职业)
    {
        // A positive ID match returns immediately. Otherwise the first name-and-job match wins
        // over the first name-only match, and the result is null when nothing matches or the layer
        // is missing. For example, with ID 0, name A and job X against children [A/Y, A/X], the
        // result is A/X.
        Transform 玩家层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        if (玩家层 == null || 玩家层.childCount <= 0)
        {
            return null;
        }
        character 按签名匹配 = null;
        character 按名字匹配 = null;
        for (int i = 0; i < 玩家层.childCount; i++)
        {
            character 玩家 = 玩家层.GetChild(i).GetComponent<character>();
            if (玩家 == null) continue;
            if (角色ID > 0 && 玩家.角色ID == 角色ID)
            {
                return 玩家;
            }
            if (按签名匹配 == null && !string.IsNullOrEmpty(角色名称) && 玩家.Cname == 角色名称 && 玩家.角色职业 == 角色职业)
            {
                按签名匹配 = 玩家;
            }
            if (按名字匹配 == null && !string.IsNullOrEmpty(角色名称) && 玩家.Cname == 角色名称)
            {
                按名字匹配 = 玩家;
            }
        }
        return 按签名匹配 ?? 按名字匹配;
    }

    /// <summary>
    /// This empties the replay buffer and every signature-keyed table. It does not reset
    /// character.伤害统计 or the cached 木桩 reference.
    /// </summary>
    public static void 清空运行时统计()
    {
        待补录列表.Clear();
        运行时角色总伤害.Clear();
        运行时角色技能伤害.Clear();
        运行时角色技能命中.Clear();
        运行时角色主技能诊断.Clear();
        运行时角色原始来源诊断.Clear();
        运行时角色来源配对诊断.Clear();
        运行时角色忍法雷袭伤害.Clear();
        运行时角色忍法雷袭命中.Clear();
    }

    /// <summary>
    /// The 忍法雷袭 counters are fed only through this public method, never by 记录伤害, so they are
    /// independent of the main totals.
    /// </summary>
    public static void 记录运行时忍法雷袭(character 角色, long 伤害值)
    {
        if (角色 == null || 伤害值 <= 0L)
        {
            return;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        if (!运行时角色忍法雷袭伤害.ContainsKey(签名))
        {
            运行时角色忍法雷袭伤害[签名] = 0L;
        }
        运行时角色忍法雷袭伤害[签名] = 饱和相加(运行时角色忍法雷袭伤害[签名], 伤害值);

        if (!运行时角色忍法雷袭命中.ContainsKey(签名))
        {
            运行时角色忍法雷袭命中[签名] = 0;
        }
        运行时角色忍法雷袭命中[签名] = 饱和相加(运行时角色忍法雷袭命中[签名], 1);
    }

    /// <summary>
    /// Returns 0 for a null character or a signature with no recorded 忍法雷袭 damage.
    /// </summary>
    public static long 获取运行时角色忍法雷袭伤害(character 角色)
    {
        if (角色 == null)
        {
            return 0L;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        if (!运行时角色忍法雷袭伤害.TryGetValue(签名, out long 伤害))
        {
            return 0L;
        }

        return 伤害;
    }

    public static int 获取运行时角色忍法雷袭命中(character 角色)
    {
        if (角色 == null)
        {
            return 0;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        if (!运行时角色忍法雷袭命中.TryGetValue(签名, out int 命中))
        {
            return 0;
        }

        return 命中;
    }

    /// <summary>
    /// Pair keys have the form "主技能名 &lt;= 原始来源标签", so the keyword can match either side. For
    /// example, keyword B matches both "A &lt;= 技能:B" and "B &lt;= 技能:C", and their totals are
    /// summed.
    /// </summary>
    public static long 获取运行时角色来源配对伤害(character 角色, string 来源关键字)
    {
        if (角色 == null || string.IsNullOrEmpty(来源关键字))
        {
            return 0L;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        Dictionary<string, 诊断统计桶> 统计表 = 获取诊断表(运行时角色来源配对诊断, 签名);
        if (统计表 == null || 统计表.Count == 0)
        {
            return 0L;
        }

        long 总计 = 0L;
        foreach (var kvp in 统计表)
        {
            if (kvp.Value != null
                && kvp.Value.总伤害 > 0L
                && !string.IsNullOrEmpty(kvp.Key)
                && kvp.Key.Contains(来源关键字))
            {
                总计 = 饱和相加(总计, kvp.Value.总伤害);
            }
        }
        return 总计;
    }

    /// <summary>
    /// This mirrors the pair-damage sum, but adds hit counts from every pair key that contains the
    /// keyword.
    /// </summary>
    public static int 获取运行时角色来源配对命中(character 角色, string 来源关键字)
    {
        if (角色 == null || string.IsNullOrEmpty(来源关键字))
        {
            return 0;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        Dictionary<string, 诊断统计桶> 统计表 = 获取诊断表(运行时角色来源配对诊断, 签名);
        if (统计表 == null || 统计表.Count == 0)
        {
            return 0;
        }

        int 总计 = 0;
        foreach (var kvp in 统计表)
        {
            if (kvp.Value != null
                && kvp.Value.命中次数 > 0
                && !string.IsNullOrEmpty(kvp.Key)
                && kvp.Key.Contains(来源关键字))
            {
                总计 = 饱和相加(总计, kvp.Value.命中次数);
            }
        }
        return 总计;
    }

    public static long 获取运行时角色总伤害(character 角色)
    {
        if (角色 == null)
        {
            return 0L;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        if (!运行时角色总伤害.TryGetValue(签名, out long 总伤害))
        {
            return 0L;
        }

        return 总伤害;
    }

    /// <summary>
    /// Returns a copy, so callers can modify it without touching the cache, or null when nothing
    /// has been recorded.
    /// </summary>
    public static Dictionary<string, long> 获取运行时角色技能伤害(character 角色)
    {
        if (角色 == null)
        {
            return null;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        if (!运行时角色技能伤害.TryGetValue(签名, out var 技能字典) || 技能字典 == null)
        {
            return null;
        }

        return new Dictionary<string, long>(技能字典);
    }

    public static int 获取运行时角色技能命中(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名))
        {
            return 0;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        if (!运行时角色技能命中.TryGetValue(签名, out var 命中字典) || 命中字典 == null)
        {
            return 0;
        }

        if (!命中字典.TryGetValue(技能名, out int 命中次数))
        {
            return 0;
        }

        return 命中次数;
    }

    /// <summary>
    /// Returns an empty string when the character has no runtime total. Otherwise it lists three
    /// top tables under a header line.
    /// </summary>
    public static string 构建角色伤害来源诊断摘要(character 角色, float 战斗时间 = 0f, int topCount = 6)
    {
        if (角色 == null)
        {
            return string.Empty;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        long 总伤害 = 获取运行时角色总伤害(角色);
        if (总伤害 <= 0L)
        {
            return string.Empty;
        }

        StringBuilder 摘要 = new StringBuilder(512);
        摘要.Append("[伤害诊断] 角色=").Append(获取角色标识(角色))
            .Append(" 总伤害=").Append(格式化诊断伤害(总伤害));
        // DPS is shown only for positive fight times. For example, 10000 damage over 4 s gives
        // 2500, truncated to a whole number.
        if (战斗时间 > 0.01f)
        {
            long dps = (long)(总伤害 / UnityEngine.Mathf.Max(0.01f, 战斗时间));
            摘要.Append(" DPS=").Append(格式化诊断伤害(dps))
                .Append(" 战斗=").Append(战斗时间.ToString("F1"))
                .Append("s");
        }
        摘要.AppendLine();

        追加诊断榜单(摘要, "主技能Top", 获取诊断表(运行时角色主技能诊断, 签名), 总伤害, topCount);
        追加诊断榜单(摘要, "原始来源Top", 获取诊断表(运行时角色原始来源诊断, 签名), 总伤害, topCount);
        追加诊断榜单(摘要, "来源配对Top", 获取诊断表(运行时角色来源配对诊断, 签名), 总伤害, topCount);
        // TrimEnd removes the newline left by the last table line.
        return 摘要.ToString().TrimEnd();
    }

    /// <summary>
    /// Precedence is an explicit tag, then "技能:" plus the name, then "技能:" plus the reference's
    /// name, and finally "未知来源".
    /// </summary>
    private static string 构建原始来源标签(string 诊断来源标签, string 原始技能名, SkillBase 原始技能引用)
    {
        if (!string.IsNullOrEmpty(诊断来源标签))
        {
            return 诊断来源标签;
        }

        if (!string.IsNullOrEmpty(原始技能名))
        {
            return "技能:" + 原始技能名;
        }

        if (原始技能引用 != null && !string.IsNullOrEmpty(原始技能引用.技能名))
        {
            return "技能:" + 原始技能引用.技能名;
        }

        return "未知来源";
    }

    /// <summary>
    /// Writes one event into up to three tables: main skill name, origin tag, and the combined
    /// "主技能名 &lt;= 原始来源标签" pair key.
    /// </summary>
    private static void 记录诊断缓存(character 角色, string 主技能名, string 原始来源标签, long 伤害值)
    {
        if (角色 == null || 伤害值 <= 0L)
        {
            return;
        }

        角色统计签名 签名 = 创建角色统计签名(角色);
        if (!string.IsNullOrEmpty(主技能名))
        {
            记录诊断项(运行时角色主技能诊断, 签名, 主技能名, 伤害值);
        }

        if (!string.IsNullOrEmpty(原始来源标签))
        {
            记录诊断项(运行时角色原始来源诊断, 签名, 原始来源标签, 伤害值);
        }

        if (!string.IsNullOrEmpty(主技能名) && !string.IsNullOrEmpty(原始来源标签))
        {
            记录诊断项(运行时角色来源配对诊断, 签名, 主技能名 + " <= " + 原始来源标签, 伤害值);
        }
    }

    /// <summary>
    /// Creates the per-signature table and the bucket on first use. Empty keys and non-positive
    /// damage are skipped.
    /// </summary>
    private static void 记录诊断项(Dictionary<角色统计签名, Dictionary<string, 诊断统计桶>> 容器, 角色统计签名 签名, string 键, long 伤害值)
    {
        if (string.IsNullOrEmpty(键) || 伤害值 <= 0L)
        {
            return;
        }

        if (!容器.TryGetValue(签名, out var 统计表) || 统计表 == null)
        {
            统计表 = new Dictionary<string, 诊断统计桶>();
            容器[签名] = 统计表;
        }

        if (!统计表.TryGetValue(键, out var 统计桶) || 统计桶 == null)
        {
            统计桶 = new 诊断统计桶();
            统计表[键] = 统计桶;
        }

        统计桶.记录(伤害值);
    }

    /// <summary>
    /// Returns the stored table itself, not a copy, or null when the signature has none.
    /// </summary>
    private static Dictionary<string, 诊断统计桶> 获取诊断表(Dictionary<角色统计签名, Dictionary<string, 诊断统计桶>> 容器, 角色统计签名 签名)
    {
        if (!容器.TryGetValue(签名, out var 统计表) || 统计表 == null)
        {
            return null;
        }

        return 统计表;
    }

    /// <summary>
    /// The header line is always written, with a placeholder when there is no data.
    /// </summary>
    private static void 追加诊断榜单(StringBuilder 摘要, string 标题, Dictionary<string, 诊断统计桶> 统计表, long 总伤害, int topCount)
    {
        摘要.Append("  ").Append(标题).Append(':').AppendLine();
        if (统计表 == null || 统计表.Count == 0)
        {
            摘要.AppendLine("    (暂无数据)");
            return;
        }

        int 排名 = 1;
        // Zero-total buckets are filtered out. The rest are sorted by total, descending, with ties
        // broken by largest single hit, and at least one row is taken even if topCount is 0 or
        // negative.
        foreach (var kvp in 统计表
            .Where(kvp => kvp.Value != null && kvp.Value.总伤害 > 0L)
            .OrderByDescending(kvp => kvp.Value.总伤害)
            .ThenByDescending(kvp => kvp.Value.最高单次)
            .Take(UnityEngine.Mathf.Max(1, topCount)))
        {
            // This is integer division: 1000 damage over 3 hits gives 333. The share uses float
            // math: 250 of 1000 gives 25.0.
            long 平均伤害 = kvp.Value.命中次数 > 0 ? kvp.Value.总伤害 / kvp.Value.命中次数 : kvp.Value.总伤害;
            float 占比 = 总伤害 > 0L ? (float)kvp.Value.总伤害 / 总伤害 * 100f : 0f;
            摘要.Append("    ")
                .Append(排名++)
                .Append(". ")
                .Append(kvp.Key)
                .Append(" 伤害=")
                .Append(格式化诊断伤害(kvp.Value.总伤害))
                .Append(" 占比=")
                .Append(占比.ToString("F1"))
                .Append("% 命中=")
                .Append(kvp.Value.命中次数)
                .Append(" 平均=")
                .Append(格式化诊断伤害(平均伤害))
                .Append(" 最高=")
                .Append(格式化诊断伤害(kvp.Value.最高单次))
                .AppendLine();
        }
    }

    /// <summary>
    /// Uses the game's display formatting when GamePlay exists, otherwise plain digits.
    /// </summary>
    private static string 格式化诊断伤害(long 数值)
    {
        if (GamePlay.Instance != null)
        {
            return GamePlay.Instance.格式化伤害数值显示(数值.ToString());
        }
        return 数值.ToString();
    }

    /// <summary>
    /// 判断技能名字符串 aNorm(已规范化)是否是主技能 mainNorm 的变体,用于职业主技能归并:
    /// 1) 精确相等
    /// 2) 前缀匹配
    /// 3) 剑宗技能硬匹配(变体名与主技能名没有共同前缀)
    /// 4) 按下划线分段时首段等于主技能名
    /// </summary>
    private static bool 是技能名变体(string aNorm, string mainNorm)
    {
        // Plain prefix matching means any name starting with the main name matches, so a name like
        // 火球术 matches the main name 火球.
        if (string.IsNullOrEmpty(aNorm) || string.IsNullOrEmpty(mainNorm)) return false;
        if (aNorm == mainNorm) return true;
        if (aNorm.StartsWith(mainNorm)) return true;
        if (是剑宗技能别名(aNorm, mainNorm)) return true;
        // 子系统诊断键:下划线分段的首段与主技能名相同
        if (aNorm.Contains("_") && aNorm.Split('_')[0] == mainNorm) return true;
        return false;
    }

    /// <summary>
    /// 剑宗职业技能硬匹配:这些变体名字与主技能没有共同前缀,必须按关键字硬匹配,
    /// 否则它们无法归并到对应的主技能名下。
    /// </summary>
    private static bool 是剑宗技能别名(string 原始名, string 主技能名)
    {
        // Each rule applies only when the main name contains the listed keyword. It then accepts
        // any original name containing one of that rule's substrings.
        if (string.IsNullOrEmpty(原始名) || string.IsNullOrEmpty(主技能名)) return false;
        if (主技能名.Contains("青莲剑步"))
        {
            if (原始名.Contains("剑步") || 原始名.Contains("青莲"))
            {
                return true;
            }
        }
        if (主技能名.Contains("剑圣十四斩"))
        {
            if (原始名.Contains("剑圣飞剑") || 原始名.Contains("十四斩"))
            {
                return true;
            }
        }
        if (主技能名.Contains("巨剑术"))
        {
            if (原始名.Contains("巨剑") || 原始名.Contains("斩击波") || 原始名.Contains("冲击波") || 原始名.Contains("fj_031"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Requires the component to be active and enabled as well as counting, so a disabled 木桩 that
    /// is still flagged as counting is rejected.
    /// </summary>
    private static bool 木桩可用于统计(木桩 目标)
    {
        return 目标 != null && ((MonoBehaviour)目标).isActiveAndEnabled && 目标.正在统计;
    }

    /// <summary>
    /// Lookup order is the singleton, then the cached instance, then the panel's current 木桩, and
    /// finally a scene search. The cache is cleared whenever it goes stale.
    /// </summary>
    private static 木桩 获取可用木桩()
    {
        木桩 局部实例 = 木桩.Instance;
        if (木桩可用于统计(局部实例))
        {
            缓存木桩 = 局部实例;
            return 局部实例;
        }

        if (木桩可用于统计(缓存木桩))
        {
            return 缓存木桩;
        }

        缓存木桩 = null;

        if (GamePlay.Instance != null && GamePlay.Instance.伤害统计面板 != null)
        {
            伤害统计面板 面板 = GamePlay.Instance.伤害统计面板.GetComponent<伤害统计面板>();
            if (面板 != null && 木桩可用于统计(面板.当前木桩))
            {
                缓存木桩 = 面板.当前木桩;
                return 缓存木桩;
            }
        }

        // The scene search is throttled to once per 0.5 s of unscaled time, so pausing or changing
        // the time scale does not change how often it runs.
        if (Time.unscaledTime < 下次查找木桩时间)
        {
            return null;
        }

        下次查找木桩时间 = Time.unscaledTime + 0.5f;
        缓存木桩 = Object.FindObjectOfType<木桩>();
        if (!木桩可用于统计(缓存木桩))
        {
            缓存木桩 = null;
        }
        return 缓存木桩;
    }

    /// <summary>
    /// The last usable 木桩 found. It is revalidated on every call and cleared when it stops
    /// counting.
    /// </summary>
    private static 木桩 缓存木桩;
    private static float 下次查找木桩时间;

    /// <summary>
    /// The signature used as the key for every runtime table. When both IDs are positive, only the
    /// IDs are compared; otherwise equality is the job plus an ordinal name comparison.
    /// </summary>
    private struct 角色统计签名 : System.IEquatable<伤害统计工具.角色统计签名>
    {
        public int 角色ID;
        public string 角色名称;
        public character.职业 角色职业;

        public bool Equals(伤害统计工具.角色统计签名 other)
        {
            if (角色ID > 0 && other.角色ID > 0)
            {
                return 角色ID == other.角色ID;
            }

            return 角色职业 == other.角色职业
                   && string.Equals(角色名称, other.角色名称, System.StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is 伤害统计工具.角色统计签名 其他签名 && Equals(其他签名);
        }

        /// <summary>
        /// A positive ID hashes by ID alone, matching the ID-only equality. Otherwise the job and
        /// name are combined with the usual 17/31 scheme.
        /// </summary>
        public override int GetHashCode()
        {
            if (角色ID > 0)
            {
                return 角色ID.GetHashCode();
            }

            unchecked
            {
                int hash = 17;
                hash = (hash * 31) + 角色职业.GetHashCode();
                hash = (hash * 31) + (角色名称 != null ? 角色名称.GetHashCode() : 0);
                return hash;
            }
        }
    }

    // 按角色签名(角色ID + 角色名称 + 角色职业)聚合的运行时统计缓存。
    // 不以 Unity 对象作 key,character 对象被 Destroy 后仍能按签名匹配到同一角色。
    private static readonly Dictionary<伤害统计工具.角色统计签名, long> 运行时角色总伤害 = new Dictionary<伤害统计工具.角色统计签名, long>();
    /// <summary>
    /// Per signature, the damage for each merged skill name.
    /// </summary>
    private static readonly Dictionary<伤害统计工具.角色统计签名, Dictionary<string, long>> 运行时角色技能伤害 = new Dictionary<伤害统计工具.角色统计签名, Dictionary<string, long>>();
    /// <summary>
    /// Per signature, the hit count for each merged skill name, updated alongside the damage table.
    /// </summary>
    private static readonly Dictionary<伤害统计工具.角色统计签名, Dictionary<string, int>> 运行时角色技能命中 = new Dictionary<伤害统计工具.角色统计签名, Dictionary<string, int>>();
    /// <summary>
    /// The diagnostic buckets keyed by merged main skill name.
    /// </summary>
    private static readonly Dictionary<伤害统计工具.角色统计签名, Dictionary<string, 伤害统计工具.诊断统计桶>> 运行时角色主技能诊断 = new Dictionary<伤害统计工具.角色统计签名, Dictionary<string, 伤害统计工具.诊断统计桶>>();
    /// <summary>
    /// The diagnostic buckets keyed by origin tag, which is taken before merging.
    /// </summary>
    private static readonly Dictionary<伤害统计工具.角色统计签名, Dictionary<string, 伤害统计工具.诊断统计桶>> 运行时角色原始来源诊断 = new Dictionary<伤害统计工具.角色统计签名, Dictionary<string, 伤害统计工具.诊断统计桶>>();
    /// <summary>
    /// The diagnostic buckets keyed by the pair "main &lt;= origin", which the keyword sums search.
    /// </summary>
    private static readonly Dictionary<伤害统计工具.角色统计签名, Dictionary<string, 伤害统计工具.诊断统计桶>> 运行时角色来源配对诊断 = new Dictionary<伤害统计工具.角色统计签名, Dictionary<string, 伤害统计工具.诊断统计桶>>();
    /// <summary>
    /// 忍法雷袭 damage, written only by 记录运行时忍法雷袭.
    /// </summary>
    private static readonly Dictionary<伤害统计工具.角色统计签名, long> 运行时角色忍法雷袭伤害 = new Dictionary<伤害统计工具.角色统计签名, long>();
    private static readonly Dictionary<伤害统计工具.角色统计签名, int> 运行时角色忍法雷袭命中 = new Dictionary<伤害统计工具.角色统计签名, int>();

    /// <summary>
    /// 把带有职业主技能变体名字的 技能名 / 技能引用 改写成归属角色的主技能(普攻/战技/终结技)。
    ///
    /// 匹配顺序:
    /// 1) 冰球/寒冰衍生名归并到名字含"火球"的主技能;
    /// 2) 技能引用.归属技能引用 精确归并;
    /// 3) 技能名 或 技能引用的名字 等于主技能名;
    /// 4) 召唤物的召唤技能对应主技能;
    /// 5) 名称变体匹配;
    /// 6) 当前待施法技能是主技能;
    /// 7) 技能名与技能引用都缺失时按普攻/战技/终结技兜底。
    /// </summary>
    private static void 解析主技能归属(character 归属角色, ref string 技能名, ref SkillBase 技能引用)
    {
        // Only player-team owners are rewritten; any other owner keeps the name and reference it
        // was given.
        if (归属角色 == null) return;
        if (归属角色.角色队伍 != character.队伍.玩家) return;

        SkillBase 普攻 = 归属角色.普攻;
        SkillBase 战技 = 归属角色.战技;
        SkillBase 终结 = 归属角色.终结技;
        // A character with no main skills leaves the input untouched.
        if (普攻 == null && 战技 == null && 终结 == null) return;

        string 主普攻名 = 普攻 != null ? 普攻.技能名 : null;
        string 主战技名 = 战技 != null ? 战技.技能名 : null;
        string 主终结名 = 终结 != null ? 终结.技能名 : null;

        // The ice-ball rule runs before every other step, so a name containing 冰球 or 寒冰 goes to a
        // 火球 main skill even when its reference points elsewhere.
        if (尝试按冰球归属火球(ref 技能名, ref 技能引用, 普攻, 战技, 终结)) return;

        // 1. 技能引用.归属技能引用 直接归并(最强信号)
        if (技能引用 != null)
        {
            // 已经是主技能自身时直接返回
            if (技能引用 == 普攻 || 技能引用 == 战技 || 技能引用 == 终结)
            {
                // A reference that is already a main skill keeps the caller's name unchanged.
                return;
            }

            // The parent-skill link is checked first by object identity and then by name equality
            // with each main skill.
            SkillBase 归属 = 技能引用.归属技能引用;
            if (归属 != null && 归属 != 技能引用)
            {
                if (归属 == 普攻)
                {
                    技能名 = 主普攻名;
                    技能引用 = 普攻;
                    return;
                }
                if (归属 == 战技)
                {
                    技能名 = 主战技名;
                    技能引用 = 战技;
                    return;
                }
                if (归属 == 终结)
                {
                    技能名 = 主终结名;
                    技能引用 = 终结;
                    return;
                }
                // 归属不在主技能列表中,但其技能名可能与现有主技能同名,按名字一致性也归并
                if (!string.IsNullOrEmpty(归属.技能名))
                {
                    if (归属.技能名 == 主普攻名)
                    {
                        技能名 = 主普攻名;
                        技能引用 = 普攻;
                        return;
                    }
                    if (归属.技能名 == 主战技名)
                    {
                        技能名 = 主战技名;
                        技能引用 = 战技;
                        return;
                    }
                    if (归属.技能名 == 主终结名)
                    {
                        技能名 = 主终结名;
                        技能引用 = 终结;
                        return;
                    }
                }
            }
        }

        // 2. 技能名 本身就是主技能名
        if (!string.IsNullOrEmpty(技能名))
        {
            // An exact name match keeps the name but swaps the reference to the main skill object.
            if (技能名 == 主普攻名) { 技能引用 = 普攻; return; }
            if (技能名 == 主战技名) { 技能引用 = 战技; return; }
            if (技能名 == 主终结名) { 技能引用 = 终结; return; }
        }

        // 3. 技能引用的名字就是主技能名
        if (技能引用 != null && !string.IsNullOrEmpty(技能引用.技能名))
        {
            string t2 = 技能引用.技能名;
            if (t2 == 主普攻名) { 技能名 = 主普攻名; 技能引用 = 普攻; return; }
            if (t2 == 主战技名) { 技能名 = 主战技名; 技能引用 = 战技; return; }
            if (t2 == 主终结名) { 技能名 = 主终结名; 技能引用 = 终结; return; }
        }

        // 4. 召唤物回退:伤害来自召唤物身上的 SkillBase,按该召唤物的召唤技能映射到玩家职业主技能
        if (技能引用 != null && 技能引用.释放者 != null)
        {
            // Only summons whose pet owner or Monster master is this owner count. The summoning
            // skill is then matched by reference or by name, in the order 普攻, 战技, 终结.
            character 召唤者 = 技能引用.释放者;
            SkillBase 召唤者的召唤技能 = null;
            if (召唤者.宠物主人 == 归属角色 && 召唤者.召唤技能引用 != null)
            {
                召唤者的召唤技能 = 召唤者.召唤技能引用;
            }
            else if (召唤者 is Monster 召唤怪物 && 召唤怪物.主人 == 归属角色 && 召唤者.召唤技能引用 != null)
            {
                召唤者的召唤技能 = 召唤者.召唤技能引用;
            }
            if (召唤者的召唤技能 != null)
            {
                if (召唤者的召唤技能 == 普攻 || 召唤者的召唤技能.技能名 == 主普攻名)
                {
                    技能名 = 主普攻名;
                    技能引用 = 普攻;
                    return;
                }
                if (召唤者的召唤技能 == 战技 || 召唤者的召唤技能.技能名 == 主战技名)
                {
                    技能名 = 主战技名;
                    技能引用 = 战技;
                    return;
                }
                if (召唤者的召唤技能 == 终结 || 召唤者的召唤技能.技能名 == 主终结名)
                {
                    技能名 = 主终结名;
                    技能引用 = 终结;
                    return;
                }
            }
        }

        // 5. 名称变体兜底:按规范化后的变体名统一映射到当前职业主技能名
        if (!string.IsNullOrEmpty(技能名))
        {
            // Both sides are normalized and the checks run in the order 普攻, 战技, 终结, with the first
            // match winning. A name that is a variant of two main skills therefore goes to the
            // earlier one.
            string nameNorm = 规范化技能名(技能名);
            if (!string.IsNullOrEmpty(主普攻名) && 是技能名变体(nameNorm, 规范化技能名(主普攻名)))
            {
                技能名 = 主普攻名;
                技能引用 = 普攻;
                return;
            }
            if (!string.IsNullOrEmpty(主战技名) && 是技能名变体(nameNorm, 规范化技能名(主战技名)))
            {
                技能名 = 主战技名;
                技能引用 = 战技;
                return;
            }
            if (!string.IsNullOrEmpty(主终结名) && 是技能名变体(nameNorm, 规范化技能名(主终结名)))
            {
                技能名 = 主终结名;
                技能引用 = 终结;
                return;
            }
        }

        // 6. 当前待施法技能兜底:它是主技能之一时按它归并
        SkillBase 待施 = 归属角色.当前待施法技能;
        // A pending cast is used only when it is itself a main skill. Any unmatched name is then
        // overwritten with that skill's name.
        if (待施 != null && (待施 == 普攻 || 待施 == 战技 || 待施 == 终结))
        {
            技能名 = 待施.技能名;
            技能引用 = 待施;
            return;
        }

        // 7. 技能名与技能引用都缺失时,按普攻/战技/终结技的顺序兜底
        if (string.IsNullOrEmpty(技能名) && 技能引用 == null)
        {
            // This applies only when both name and reference are missing, and picks the first main
            // skill that exists.
            if (普攻 != null)
            {
                技能名 = 主普攻名;
                技能引用 = 普攻;
                return;
            }
            if (战技 != null)
            {
                技能名 = 主战技名;
                技能引用 = 战技;
                return;
            }
            if (终结 != null)
            {
                技能名 = 主终结名;
                技能引用 = 终结;
                return;
            }
        }
    }

    /// <summary>
    /// 技能名或技能引用的名字属于冰球/寒冰衍生时,归并到名字含"火球"的主技能(普攻/战技/终结技依次检查)。
    /// </summary>
    private static bool 尝试按冰球归属火球(ref string 技能名, ref SkillBase 技能引用, SkillBase 普攻, SkillBase 战技, SkillBase 终结)
    {
        // Either the passed name or the reference's name can trigger the merge.
        bool 是冰球起始 = 是冰球衍生技能名(技能名) ||
            (技能引用 != null && 是冰球衍生技能名(技能引用.技能名));
        if (!是冰球起始) return false;

        // The first main skill whose name contains 火球 wins, in the order 普攻, 战技, 终结. If none does,
        // the merge does not happen and resolution continues.
        if (普攻 != null && !string.IsNullOrEmpty(普攻.技能名) && 普攻.技能名.Contains("火球"))
        {
            技能名 = 普攻.技能名;
            技能引用 = 普攻;
            return true;
        }
        if (战技 != null && !string.IsNullOrEmpty(战技.技能名) && 战技.技能名.Contains("火球"))
        {
            技能名 = 战技.技能名;
            技能引用 = 战技;
            return true;
        }
        if (终结 != null && !string.IsNullOrEmpty(终结.技能名) && 终结.技能名.Contains("火球"))
        {
            技能名 = 终结.技能名;
            技能引用 = 终结;
            return true;
        }
        return false;
    }

    /// <summary>
    /// 技能名是否含 冰球/寒冰 字样。
    /// </summary>
    private static bool 是冰球衍生技能名(string 技能名)
    {
        if (string.IsNullOrEmpty(技能名)) return false;
        // This is a plain substring test, so any name containing either word counts as an ice-ball
        // derivative.
        return 技能名.Contains("冰球") || 技能名.Contains("寒冰");
    }

    /// <summary>
    /// 规范化技能名字:统一手里剑的写法,去除 (弹射)/(分裂) 与 _子弹 后缀,
    /// 便于 `是技能名变体` 做精确相等或前缀匹配。
    /// </summary>
    private static string 规范化技能名(string 技能名)
    {
        // A null or empty name is returned as is, so callers still see null or empty.
        if (string.IsNullOrEmpty(技能名)) return 技能名;
        string s = 技能名.Trim();
        // 日文/繁体写法收敛为 "手里剑"
        s = s.Replace("手裏剣", "手里剑").Replace("手裏劍", "手里剑");
        // 去除弹射/分裂等层后缀
        s = s.Replace("(弹射)", "").Replace("(分裂)", "");
        // 去除子弹技能常用后缀
        if (s.EndsWith("_子弹")) s = s.Substring(0, s.Length - 3);
        // "_子弹" is 3 characters, so the Substring removes exactly that suffix and only when it
        // ends the string. The replacements above remove every occurrence of the bracketed
        // markers, wherever they appear.
        return s;
    }
}
