/*
 * Maps a character's active transmog ID to an effect type and turns that type into gameplay
 * numbers: multipliers, flat stat bonuses, random procs, stacking counters and timed rewards. The
 * ID is looked up in a small built-in table first and then in the 幻化管理器 catalog. Many queries
 * first resolve the player master through 获取幻化效果归属角色, so a summon uses its master's transmog.
 * Per-character state lives in character fields such as 战争女神层数, 出卖层数, 黑刃削减防御累计 and 血剑冷却结束时间. The
 * static 鲜血斩 bonus must be set by 尝试触发鲜血斩 before 获取并清除鲜血斩加成 reads it. 王之宝库 runs as a coroutine
 * that picks targets, builds launch points and deals damage through pooled bullets or a direct
 * fallback.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public static class 幻化效果辅助
{
    /// <summary>
    /// Public tuning values. Float ratios are fractions (0.2 means 20%) and durations are in
    /// seconds.
    /// </summary>
    public const float 森之妖精回蓝比例 = 0.08f;
    public const float 火法师火焰掌握附伤系数 = 0.65f;
    public const float 火法师点燃持续时间 = 4.5f;
    public const float 火法师点燃每跳系数 = 0.35f;
    public const float 白毛修女治疗加成 = 0.6f;
    public const float 强力治疗加成 = 0.5f;
    public const float 破绽忽视防御比例 = 0.2f;
    public const float 死亡祝福伤害加成 = 0.3f;
    public const float 剧毒之箭持续时间 = 3f;
    public const float 剧毒之箭每层伤害系数 = 0.1f;
    public const float 站桩施法移速倍率 = 0.3f;
    public const float 站桩施法魔攻加成 = 0.5f;
    /// <summary>
    /// At 600 seconds per stack and 5 stacks at most, the full +50% bonus takes 3000 seconds of
    /// uninterrupted fighting.
    /// </summary>
    public const float 战争女神每层所需秒数 = 600f;
    public const float 战争女神每层伤害加成 = 0.1f;
    public const int 战争女神最大层数 = 5;
    public const int 王之宝库剑雨数量 = 5;
    public const float 王之宝库单剑伤害系数 = 0.35f;
    public const float 王之宝库剑雨间隔 = 0.08f;
    public const float 王之宝库目标搜索半径 = 12f;
    public const float 物理学击退力度 = 5f;
    public const int 领悟额外掌握点数 = 5;
    public const float 雷电查克拉魔法转雷电掌握比例 = 0.4f;
    public const float 雷电查克拉魔法消耗额外倍率 = 2f;
    /// <summary>
    /// When X斩 procs (20% of rolls), the defense factor is 0.2, so the target keeps only a fifth of
    /// its defense.
    /// </summary>
    public const float X斩触发概率 = 0.2f;
    public const float X斩防御保留比例 = 0.2f;
    public const float 幻影转移减伤比例 = 0.8f;
    /// <summary>
    /// Each 黑刃 stack removes 1% of defense, and further stacks stop once the total reaches the 20%
    /// cap.
    /// </summary>
    public const float 黑刃每次削减防御比例 = 0.01f;
    public const float 黑刃最大削减比例 = 0.2f;
    public const float 血剑吸血比例 = 0.1f;
    public const float 血剑冷却时间 = 10f;
    public const float 黑夜护盾掌握倍率 = 3f;
    public const float 出卖每层伤害加成 = 0.05f;
    public const int 出卖最大层数 = 20;
    public const float 深海冰霜掌握加成 = 0.1f;
    public const float X芯片全掌握加成 = 0.05f;
    public const float 数据灌输宠物伤害加成 = 0.1f;
    public const float 数据回收治疗比例 = 0.1f;
    public const long 天才学徒每级魔法攻击 = 5L;
    public const float 强力脉冲触发概率 = 0.3f;
    public const float 强力脉冲忽略减伤比例 = 0.5f;
    public const float 鲜血斩生命消耗比例 = 0.05f;
    public const float 鲜血斩伤害加成 = 0.2f;
    public const float 鲜血斩触发生命阈值 = 0.5f;
    public const float 收割治疗比例 = 0.3f;

    /// <summary>
    /// Recycled damage bullets are pushed onto this stack until it holds 24. Any bullet recycled
    /// beyond that is destroyed instead.
    /// </summary>
    private const int 王之宝库伤害子弹池上限 = 24;
    private static readonly Stack<子弹Base> _王之宝库伤害子弹池 = new Stack<子弹Base>();
    /// <summary>
    /// These four IDs resolve without asking the catalog manager, so they work even when
    /// 幻化管理器.Instance is null.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, 幻化效果类型> 内置效果映射 = new System.Collections.Generic.Dictionary<string, 幻化效果类型>
    {
        { "supporter_transmog_fire_mage", 幻化效果类型.火法师 },
        { "supporter_transmog_forest_fairy", 幻化效果类型.森之妖精 },
        { "supporter_transmog_succubus", 幻化效果类型.魅魔 },
        { "supporter_transmog_white_nun", 幻化效果类型.白毛修女 }
    };

    /// <summary>
    /// Resolution order is empty ID, built-in table, catalog lookup. Anything unresolved, including
    /// an ID the catalog doesn't know, becomes 无.
    /// </summary>
    private static 幻化效果类型 获取效果类型从ID(string 幻化ID)
    {
        if (string.IsNullOrEmpty(幻化ID))
        {
            return 幻化效果类型.无;
        }

        if (内置效果映射.TryGetValue(幻化ID, out var type))
        {
            return type;
        }

        var catalogEntry = 幻化管理器.Instance?.查找幻化(幻化ID);
        if (catalogEntry != null)
        {
            return catalogEntry.效果类型;
        }

        return 幻化效果类型.无;
    }

    /// <summary>
    /// A transmog counts only when 使用幻化 is set and an ID is present. The match is by exact type, so
    /// one active transmog yields exactly one effect type.
    /// </summary>
    public static bool 检测幻化效果(角色存档 角色, 幻化效果类型 效果类型)
    {
        if (角色 == null || !角色.使用幻化 || string.IsNullOrEmpty(角色.当前幻化ID))
        {
            return false;
        }

        return 获取效果类型从ID(角色.当前幻化ID) == 效果类型;
    }

    /// <summary>
    /// Same rule as the save-data overload, applied to a live character. It does not resolve the
    /// owner, so a summon only matches if it carries the transmog itself.
    /// </summary>
    public static bool 检测幻化效果(character 角色, 幻化效果类型 效果类型)
    {
        if (角色 == null || !角色.使用幻化 || string.IsNullOrEmpty(角色.当前幻化ID))
        {
            return false;
        }

        return 获取效果类型从ID(角色.当前幻化ID) == 效果类型;
    }

    public static 幻化效果类型 获取幻化效果类型(角色存档 角色)
    {
        if (角色 == null || !角色.使用幻化 || string.IsNullOrEmpty(角色.当前幻化ID))
        {
            return 幻化效果类型.无;
        }

        return 获取效果类型从ID(角色.当前幻化ID);
    }

    public static 幻化效果类型 获取幻化效果类型(character 角色)
    {
        if (角色 == null || !角色.使用幻化 || string.IsNullOrEmpty(角色.当前幻化ID))
        {
            return 幻化效果类型.无;
        }

        return 获取效果类型从ID(角色.当前幻化ID);
    }

    /// <summary>
    /// Returns the player master when one is found and otherwise the character itself. The result
    /// is null only for null input.
    /// </summary>
    public static character 获取幻化效果归属角色(character 角色)
    {
        if (角色 == null)
        {
            return null;
        }

        character owner = SkillBase.查找玩家主人(角色);
        return owner != null ? owner : 角色;
    }

    public static bool 检测归属幻化效果(character 角色, 幻化效果类型 效果类型)
    {
        return 检测幻化效果(获取幻化效果归属角色(角色), 效果类型);
    }

    public static 幻化效果类型 获取归属幻化效果类型(character 角色)
    {
        return 获取幻化效果类型(获取幻化效果归属角色(角色));
    }

    // 严格判断弓箭类：技能名或子弹对象名须含"箭"。
    public static bool 是箭类子弹(SkillBase 父技能, GameObject 子弹对象)
    {
        // The skill name is tested before the bullet object's name, and a "箭" in either is enough.
        if (父技能 != null && !string.IsNullOrEmpty(父技能.技能名) && 父技能.技能名.Contains("箭"))
        {
            return true;
        }
        if (子弹对象 != null && !string.IsNullOrEmpty(子弹对象.name) && 子弹对象.name.Contains("箭"))
        {
            return true;
        }
        return false;
    }

    public static bool 是火法师奥术技能(SkillBase 父技能)
    {
        if (父技能 == null || string.IsNullOrEmpty(父技能.技能名))
        {
            return false;
        }

        // This is a substring test, so any skill whose name contains either phrase qualifies.
        return 父技能.技能名.Contains("奥术冲击") || 父技能.技能名.Contains("奥术球");
    }
    /// <summary>
    /// Only one effect type can be active, so at most one bonus applies: 1.6 for 白毛修女, 1.5 for
    /// 强力治疗, and 1 otherwise, including when there is no owner.
    /// </summary>
    public static float 获取治疗倍率(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null)
        {
            return 1f;
        }

        if (检测幻化效果(owner, 幻化效果类型.白毛修女))
        {
            return 1f + 白毛修女治疗加成;
        }

        if (检测幻化效果(owner, 幻化效果类型.强力治疗))
        {
            return 1f + 强力治疗加成;
        }

        return 1f;
    }

    public static bool 检测站桩施法(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        return owner != null && 检测幻化效果(owner, 幻化效果类型.站桩施法);
    }

    /// <summary>
    /// The bonus is 40% of the owner's true_mp, with negative mana counted as 0. For example, 250
    /// mana gives 100 extra lightning mastery.
    /// </summary>
    public static long 获取雷电查克拉额外雷电掌握(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.雷电查克拉))
        {
            return 0L;
        }

        return System.Math.Max(0L, character.安全四舍五入到Long(System.Math.Max(0L, owner.true_mp) * (double)雷电查克拉魔法转雷电掌握比例));
    }

    /// <summary>
    /// The cost is multiplied by 1 + 2 = 3, so a base cost of 40 becomes 120. A non-positive base
    /// cost is returned untouched, and an affected cost is at least 1.
    /// </summary>
    public static long 应用雷电查克拉魔法消耗倍率(character 角色, long 基础消耗)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (基础消耗 <= 0L || owner == null || !检测幻化效果(owner, 幻化效果类型.雷电查克拉))
        {
            return 基础消耗;
        }

        return System.Math.Max(1L, character.安全四舍五入到Long(基础消耗 * (1d + 雷电查克拉魔法消耗额外倍率)));
    }

    public static bool 应触发X斩(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.X斩))
        {
            return false;
        }

        // Random.value is in [0, 1], so this is true about 20% of the time. Every call rolls
        // again.
        return Random.value < X斩触发概率;
    }

    public static float 获取X斩防御系数(character 角色)
    {
        // This rolls a new X斩 chance on each call, independent of any other call to 应触发X斩.
        return 应触发X斩(角色) ? X斩防御保留比例 : 1f;
    }

    /// <summary>
    /// The owner gets a damage multiplier of 0.2 (an 80% reduction) only while playing an attack
    /// animation. Otherwise, or without the effect, it gets 1.
    /// </summary>
    public static float 获取幻影转移减伤倍率(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.幻影转移))
        {
            return 1f;
        }

        if (!owner.是否处于攻击动画期间())
        {
            return 1f;
        }

        return 0.2f;
    }

    public static bool 是否剑来归属(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        return owner != null && 检测幻化效果(owner, 幻化效果类型.剑来);
    }

    /// <summary>
    /// A sword can be taken only between two different player-team characters, and never from a 剑宗
    /// class owner.
    /// </summary>
    public static bool 是否可被剑来掠夺飞剑(character 飞剑拥有者, character 剑来持有者)
    {
        if (飞剑拥有者 == null || 剑来持有者 == null || 飞剑拥有者 == 剑来持有者)
        {
            return false;
        }

        if (飞剑拥有者.角色队伍 != character.队伍.玩家 || 剑来持有者.角色队伍 != character.队伍.玩家)
        {
            return false;
        }

        if (飞剑拥有者.角色职业 == character.职业.剑宗)
        {
            return false;
        }

        return true;
    }

    public static float 获取额外防御穿透比例(character 角色)
    {
        // This resolves the owner, so summons also ignore 20% of defense when their master has 破绽.
        return 检测归属幻化效果(角色, 幻化效果类型.破绽) ? 破绽忽视防御比例 : 0f;
    }

    public static float 获取死亡祝福伤害倍率(character 角色)
    {
        // Unlike most getters here, this checks 角色 directly without resolving the owner.
        return 检测幻化效果(角色, 幻化效果类型.死亡祝福) ? 1f + 死亡祝福伤害加成 : 1f;
    }

    /// <summary>
    /// Accumulates time spent fighting and converts it into stacks. Stacks reset when the effect is
    /// absent, when the character is dead, or when it is idle and not allowed to act.
    /// </summary>
    public static void 更新战争女神状态(character 角色, float deltaTime)
    {
        if (角色 == null)
        {
            return;
        }

        if (!检测幻化效果(角色, 幻化效果类型.战争女神))
        {
            重置战争女神状态(角色);
            return;
        }

        bool 队友阵亡需要清空 = 角色.状态 == 角色状态.死亡;
        bool 角色离开战场需要清空 = 角色.状态 == 角色状态.闲置 && !角色.允许行为;
        if (队友阵亡需要清空 || 角色离开战场需要清空)
        {
            重置战争女神状态(角色);
            return;
        }

        // The reset checks run before this guard, so a zero or negative delta can still clear the
        // stacks.
        if (deltaTime <= 0f)
        {
            return;
        }

        // The while loop spends time in 600-second chunks, so one large delta can grant several
        // stacks. For example, 1250 seconds at 0 stacks gives 2 stacks and leaves 50. At 5 stacks
        // the timer keeps growing but no stack is added.
        角色.战争女神累计出战时间 += deltaTime;
        while (角色.战争女神层数 < 战争女神最大层数 && 角色.战争女神累计出战时间 >= 战争女神每层所需秒数)
        {
            角色.战争女神累计出战时间 -= 战争女神每层所需秒数;
            角色.战争女神层数++;
            幻化特效管理器.Instance.播放战争女神进阶特效(角色.transform.position, 角色.战争女神层数);
        }
    }

    public static void 重置战争女神状态(character 角色)
    {
        if (角色 == null)
        {
            return;
        }

        角色.战争女神累计出战时间 = 0f;
        角色.战争女神层数 = 0;
    }

    public static float 获取战争女神伤害加成(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.战争女神))
        {
            return 0f;
        }

        // Stacks are clamped to 0..5 and multiplied by 0.1, so 3 stacks give 0.3.
        return Mathf.Clamp(owner.战争女神层数, 0, 战争女神最大层数) * 战争女神每层伤害加成;
    }

    /// <summary>
    /// Adds or deepens a poison debuff on the target, built from the 中毒 template in the target's
    /// debuff container. The caller's damage sets the strength of each tick.
    /// </summary>
    public static void 尝试应用剧毒之箭(character 释放者, character 目标, float 基准伤害, SkillBase 来源技能 = null, string 来源技能名 = null)
    {
        character owner = 获取幻化效果归属角色(释放者);
        if (owner == null || 目标 == null || 目标.debuff == null)
        {
            return;
        }

        if (!检测幻化效果(owner, 幻化效果类型.剧毒之箭) || 层级.Instance == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.中毒 == null)
        {
            return;
        }

        bool reused;
        Buff buff = Buff.获取或创建可合并Buff(层级.Instance.buff层.中毒, 目标.debuff, out reused);
        if (buff == null)
        {
            return;
        }
        // The per-tick amount is 10% of the base damage, with the base treated as at least 1 and
        // the result at least 1. For example, a base of 250 gives 25.
        long per = System.Math.Max(1L, character.安全四舍五入到Long(Mathf.Max(1f, 基准伤害) * 0.1f));
        buff.释放角色 = owner;
        buff.触发角色 = 目标;
        buff.归属技能引用 = 来源技能;
        // The name is the explicit name if given, then the source skill's name, then "剧毒之箭".
        buff.归属技能名 = !string.IsNullOrEmpty(来源技能名) ? 来源技能名 : (来源技能 != null ? 来源技能.技能名 : "剧毒之箭");
        buff.形式 = Buff.生效形式.持续伤害;
        buff.伤害间隔 = 1f;

        // On a merge, duration and remaining time each grow by 3.5 s (capped at 5000), stacks grow
        // by 1 (capped at 500), and tick damage adds up. Two hits of base 250 therefore tick for
        // 50.
        if (reused)
        {
            float addDuration = 3.5f;
            buff.持续时间 = Mathf.Min(5000f, buff.持续时间 + addDuration);
            buff.剩余时间 = Mathf.Min(5000f, buff.剩余时间 + addDuration);
            buff.层数 = Mathf.Min(500, buff.层数 + 1);
            buff.单次伤害 = System.Math.Max(1L, buff.单次伤害 + per);
        }
        else
        {
            buff.层数 = 1;
            buff.持续时间 = 3.5f;
            buff.剩余时间 = 3.5f;
            buff.单次伤害 = per;

            // A new buff is pool-activated and then enabled. A reused buff skips both steps.
            buff.池化激活();

            buff.gameObject.SetActive(true);
        }

        幻化特效管理器.Instance.播放剧毒之箭特效(目标.transform.position, buff.层数);
    }

    public static void 尝试触发王之宝库(SkillBase 技能, bool 酒仙额外释放)
    {
        // Extra 酒仙 casts are ignored, so a repeated cast does not start a second sword rain.
        if (酒仙额外释放 || 技能 == null || 技能.释放者 == null)
        {
            return;
        }

        character owner = 获取幻化效果归属角色(技能.释放者);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.王之宝库))
        {
            return;
        }

        // The coroutine runs on the caster's component, not the owner's, so it depends on the
        // caster's GameObject staying active.
        技能.释放者.StartCoroutine(王之宝库剑雨协程(技能, owner));
    }

    /// <summary>
    /// Fires one sword per launch entry at 0.08-second intervals, with no wait after the last one;
    /// five swords span about 0.32 s. It stops if the owner is gone or dead before a launch, and
    /// the finally block destroys the temporary skill when the loop ends or exits early.
    /// </summary>
    private static System.Collections.IEnumerator 王之宝库剑雨协程(SkillBase 技能, character 效果归属)
    {
        if (效果归属 == null || 效果归属.状态 == 角色状态.死亡)
        {
            yield break;
        }

        var 目标列表 = 获取王之宝库目标列表(效果归属);
        var 发射列表 = 构建王之宝库发射列表(效果归属, 目标列表);
        if (发射列表.Count <= 0)
        {
            yield break;
        }

        SkillBase 临时技能 = 创建王之宝库临时技能(效果归属, 技能);
        try
        {
            for (int i = 0; i < 发射列表.Count; i++ )
            {
                if (效果归属 == null)
                {
                    yield break;
                }

                if (效果归属.状态 == 角色状态.死亡)
                {
                    yield break;
                }

                var 发射 = 发射列表[i];
                幻化特效管理器.Instance.播放王之宝库特效(发射.落点, 发射.门位置);

                // A launch whose target is missing or dead still plays its visual but deals no
                // damage.
                if (发射.目标 != null && 发射.目标.状态 != 角色状态.死亡 && 发射.目标.true_hp > 0L)
                {
                    通过子弹链造成王之宝库伤害(效果归属, 发射.目标, 临时技能, 技能, 发射.落点);
                }

                if (i < 发射列表.Count - 1)
                {
                    yield return new WaitForSeconds(王之宝库剑雨间隔);
                }
            }
        }
        finally
        {
            if (临时技能 != null && 临时技能.gameObject != null)
            {
                Object.Destroy(临时技能.gameObject);
            }
        }
    }

    /// <summary>
    /// Builds one launch per sword. Portal positions spread symmetrically around the caster and are
    /// mirrored when lossyScale.x is negative. For example, the first sword facing right has offset
    /// -1.1 and a portal at (-0.462, 1.005) relative to the caster.
    /// </summary>
    private static List<王之宝库发射信息> 构建王之宝库发射列表(
        character 释放者,
        List<character> 目标列表)
    {
        List<王之宝库发射信息> 发射列表 = new List<王之宝库发射信息>();
        if (释放者 == null)
        {
            return 发射列表;
        }

        Vector3 释放点 = 释放者.transform.position;
        float[] 偏移序列 = new float[] { -1.1f, -0.55f, 0f, 0.55f, 1.1f };
        float 方向符号 = 释放者.transform.lossyScale.x >= 0f ? 1f : -1f;
        float 基础地面Y = 释放点.y + 0.08f;

        for (int i = 0; i < 王之宝库剑雨数量; i++ )
        {
            // The index clamp repeats the last offset if the sword count ever exceeds the five
            // listed offsets.
            float 偏移 = 偏移序列[Mathf.Clamp(i, 0, 偏移序列.Length - 1)] * 方向符号;
            Vector3 门位置 = 释放点 + new Vector3(偏移 * 0.42f, 0.95f + Mathf.Abs(偏移) * 0.05f, 0f);
            character 目标 = i < 目标列表.Count ? 目标列表[i] : null;
            // A live target gives a landing point jittered around its position. Otherwise the
            // sword lands just below its portal near the caster's ground height.
            Vector3 落点 = 目标 == null || 目标.状态 == 角色状态.死亡 || 目标.true_hp <= 0L
                ? new Vector3(门位置.x, 基础地面Y + Random.Range(-0.05f, 0.08f), 0f)
                : 目标.transform.position + new Vector3(Random.Range(-0.18f, 0.18f), Random.Range(-0.06f, 0.18f), 0f);

            发射列表.Add(new 王之宝库发射信息
            {
                目标 = 目标,
                门位置 = 门位置,
                落点 = 落点
            });
        }

        return 发射列表;
    }

    /// <summary>
    /// Picks up to five distinct targets: living enemies within 12 units (compared as squared
    /// distance 144), or any living enemy when none is in range. The result is sorted nearest
    /// first, so with fewer enemies than swords the later launches have no target.
    /// </summary>
    private static List<character> 获取王之宝库目标列表(character 释放者)
    {
        List<character> 目标列表 = new List<character>();
        if (释放者 == null || 层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            return 目标列表;
        }

        List<character> 候选列表 = new List<character>();
        float 搜索半径平方 = 王之宝库目标搜索半径 * 王之宝库目标搜索半径;
        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            Transform child = 层级.Instance.敌人层.GetChild(i);
            if (child == null)
            {
                continue;
            }
            character 敌人 = child.GetComponent<character>();
            if (敌人 == null || 敌人.状态 == 角色状态.死亡 || 敌人.true_hp <= 0L)
            {
                continue;
            }
            if ((敌人.transform.position - 释放者.transform.position).sqrMagnitude <= 搜索半径平方)
            {
                候选列表.Add(敌人);
            }
        }

        if (候选列表.Count <= 0)
        {
            for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
            {
                Transform child = 层级.Instance.敌人层.GetChild(i);
                if (child == null)
                {
                    continue;
                }
                character 敌人 = child.GetComponent<character>();
                if (敌人 != null && 敌人.状态 != 角色状态.死亡 && 敌人.true_hp > 0L)
                {
                    候选列表.Add(敌人);
                }
            }
        }

        候选列表.Sort((character a, character b) =>
            Vector3.SqrMagnitude(a.transform.position - 释放者.transform.position)
                .CompareTo(Vector3.SqrMagnitude(b.transform.position - 释放者.transform.position)));

        int 数量 = Mathf.Min(王之宝库剑雨数量, 候选列表.Count);
        for (int i = 0; i < 数量; i++)
        {
            目标列表.Add(候选列表[i]);
        }

        return 目标列表;
    }

    /// <summary>
    /// Deals damage through a pooled bullet so the usual bullet hit logic applies. It switches to
    /// the direct fallback when no bullet or temporary skill is available.
    /// </summary>
    private static void 通过子弹链造成王之宝库伤害(character 释放者, character 目标, SkillBase 临时技能, SkillBase 来源技能, Vector3 落点)
    {
        if (释放者 == null || 目标 == null || 目标.状态 == 角色状态.死亡 || 目标.true_hp <= 0L)
        {
            return;
        }

        子弹Base 子弹组件 = 获取王之宝库伤害子弹();
        if (子弹组件 == null || 临时技能 == null)
        {
            造成王之宝库伤害回退(释放者, 目标, 来源技能);
            return;
        }

        try
        {
            GameObject 子弹对象 = 子弹组件.gameObject;
            子弹对象.transform.SetParent(层级.Instance != null ? 层级.Instance.子弹层 : null, false);
            子弹对象.transform.position = 落点;
            子弹对象.transform.rotation = Quaternion.identity;
            子弹组件.enabled = true;
            子弹组件.初始化(临时技能, 释放者);
            子弹组件.形态 = 子弹Base.子弹形态.近战;
            子弹组件.子弹速度 = 0f;
            子弹组件.生命周期 = 0.2f;
            // 0.35 × 100 rounds to 35. Newly created pool bullets start at 100.
            子弹组件.伤害倍率 = System.Math.Max(1L, character.安全四舍五入到Long(王之宝库单剑伤害系数 * 100f));
            子弹组件.穿透 = 101;
            子弹组件.击退 = 0f;
            子弹组件.目标 = 目标.gameObject;
            子弹组件.击中效果 = null;
            子弹组件.销毁效果 = null;
            子弹组件.造成伤害(目标);
        }
        finally
        {
            // The bullet goes back to the pool even if setup or 造成伤害 throws.
            回收王之宝库伤害子弹(子弹组件);
        }
    }

    /// <summary>
    /// Direct-damage path. The base is 35% of the caster's larger maximum physical or magic damage,
    /// at least 1. For example, 400 against 250 gives 140. Defense and then shields are applied,
    /// and nothing happens if the result is zero or less.
    /// </summary>
    private static void 造成王之宝库伤害回退(character 释放者, character 目标, SkillBase 技能)
    {
        if (释放者 == null || 目标 == null || 目标.状态 == 角色状态.死亡 || 目标.true_hp <= 0L)
        {
            return;
        }

        long 基础伤害 = System.Math.Max(1L, character.安全四舍五入到Long(Mathf.Max((float)释放者.true_最大物理伤害, (float)释放者.true_最大魔法伤害) * 王之宝库单剑伤害系数));
        long 实际伤害 = character.计算防御后伤害(目标, 基础伤害, 释放者, 150f, -1f, true, false);
        实际伤害 = character.应用护盾吸收(目标, 实际伤害);
        if (实际伤害 <= 0L)
        {
            return;
        }

        // A killing blow records the caster as the killer before starting death. Otherwise the
        // hurt reaction plays.
        目标.true_hp = System.Math.Max(0L, 目标.true_hp - 实际伤害);
        if (目标.true_hp <= 0L)
        {
            目标.true_hp = 0L;
            目标.凶手 = 释放者;
            目标.开始死亡();
        }
        else
        {
            目标.开始受伤();
        }

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.普通, 实际伤害.ToString());
        }

        伤害统计工具.记录伤害(释放者, 目标, 实际伤害, "王之宝库", false, 技能, 0, null, character.职业.刺客, "幻化:王之宝库", false);
        // This checks the caster directly, while 尝试应用剧毒之箭 resolves the owner again.
        if (检测幻化效果(释放者, 幻化效果类型.剧毒之箭))
        {
            尝试应用剧毒之箭(释放者, 目标, 实际伤害, 技能, "王之宝库");
        }
    }

    /// <summary>
    /// Pops entries until it finds one whose object still exists and discards destroyed ones. Only
    /// then does it build a new kinematic trigger bullet under the bullet layer. It returns null
    /// when that layer is unavailable.
    /// </summary>
    private static 子弹Base 获取王之宝库伤害子弹()
    {
        while (_王之宝库伤害子弹池.Count > 0)
        {
            子弹Base 池中子弹 = _王之宝库伤害子弹池.Pop();
            if (池中子弹 != null && 池中子弹.gameObject != null)
            {
                池中子弹.gameObject.SetActive(true);
                return 池中子弹;
            }
        }

        if (层级.Instance == null || 层级.Instance.子弹层 == null)
        {
            return null;
        }

        GameObject 子弹对象 = new GameObject("幻化_王之宝库伤害子弹");
        子弹对象.transform.SetParent(层级.Instance.子弹层, false);
        子弹对象.layer = 层级.Instance.子弹层.gameObject.layer;

        Rigidbody2D 刚体 = 子弹对象.AddComponent<Rigidbody2D>();
        刚体.bodyType = RigidbodyType2D.Kinematic;
        刚体.gravityScale = 0f;
        刚体.simulated = true;
        刚体.linearVelocity = Vector2.zero;
        刚体.angularVelocity = 0f;

        CircleCollider2D 碰撞体 = 子弹对象.AddComponent<CircleCollider2D>();
        碰撞体.isTrigger = true;
        碰撞体.radius = 0.08f;

        子弹Base 子弹组件 = 子弹对象.AddComponent<子弹Base>();
        子弹组件.形态 = 子弹Base.子弹形态.近战;
        子弹组件.穿透 = 101;
        子弹组件.伤害倍率 = 100;
        子弹组件.生命周期 = 0.2f;
        子弹组件.击退 = 0f;

        return 子弹组件;
    }

    /// <summary>
    /// Stops tweens and motion, disables the collider and hides the object before pooling it, so a
    /// pooled bullet stays inert until it is taken again.
    /// </summary>
    private static void 回收王之宝库伤害子弹(子弹Base 子弹组件)
    {
        if (子弹组件 == null || 子弹组件.gameObject == null)
        {
            return;
        }

        GameObject 子弹对象 = 子弹组件.gameObject;
        DOTween.Kill(子弹对象.transform, false);

        Rigidbody2D 刚体 = 子弹对象.GetComponent<Rigidbody2D>();
        if (刚体 != null)
        {
            刚体.linearVelocity = Vector2.zero;
            刚体.angularVelocity = 0f;
        }

        Collider2D 碰撞体 = 子弹对象.GetComponent<Collider2D>();
        if (碰撞体 != null)
        {
            碰撞体.enabled = false;
        }

        子弹对象.SetActive(false);

        if (_王之宝库伤害子弹池.Count >= 王之宝库伤害子弹池上限)
        {
            Object.Destroy(子弹对象);
            return;
        }

        _王之宝库伤害子弹池.Push(子弹组件);
    }

    /// <summary>
    /// Creates a throwaway skill named 王之宝库 under the shared holder. Its level comes from the
    /// source skill (at least 1), and its type comes from the source skill or, without one, is
    /// magic only when maximum magic damage is strictly greater than physical.
    /// </summary>
    private static SkillBase 创建王之宝库临时技能(character 释放者, SkillBase 来源技能)
    {
        if (释放者 == null)
        {
            return null;
        }

        Transform 临时父级 = 获取或创建临时技能表();
        if (临时父级 == null)
        {
            return null;
        }

        GameObject 临时对象 = new GameObject("__王之宝库临时技能");
        临时对象.transform.SetParent(临时父级, false);

        SkillBase 技能 = 临时对象.AddComponent<SkillBase>();
        技能.释放者 = 释放者;
        技能.技能名 = "王之宝库";
        技能.归属技能名 = "王之宝库";
        技能.归属技能引用 = null;
        技能.等级 = 来源技能 != null ? Mathf.Max(1, 来源技能.等级) : 1;
        技能.类型 = 来源技能 != null ? 来源技能.类型 : (释放者.true_最大魔法伤害 > 释放者.true_最大物理伤害 ? SkillBase.技能类型.魔法 : SkillBase.技能类型.物理);
        技能.CDkey = 技能.CDtime;
        return 技能;
    }

    /// <summary>
    /// Looks for the holder as a child of the GamePlay or 层级 transform, then anywhere in the scene,
    /// reparenting a stray one. If neither exists it creates the holder. It returns null when
    /// neither singleton exists.
    /// </summary>
    private static Transform 获取或创建临时技能表()
    {
        Transform 基准父级 = GamePlay.Instance != null ? GamePlay.Instance.transform : 层级.Instance != null ? 层级.Instance.transform : null;
        if (基准父级 == null)
        {
            return null;
        }

        Transform 已存在 = 基准父级.Find("__临时触发技能表");
        if (已存在 == null)
        {
            GameObject 备用对象 = GameObject.Find("__临时触发技能表");
            if (备用对象 != null)
            {
                已存在 = 备用对象.transform;
                if (已存在.parent != 基准父级)
                {
                    已存在.SetParent(基准父级, false);
                }
            }
            else
            {
                已存在 = new GameObject("__临时触发技能表").transform;
                已存在.SetParent(基准父级, false);
            }
        }

        return 已存在;
    }

    /// <summary>
    /// When the hit character has 物理学, pushes its attacker horizontally away from it over 0.1 s.
    /// Dead attackers, bosses, training dummies and frozen attackers are left alone.
    /// </summary>
    public static void 尝试击退攻击者(character 受击者, character 攻击者)
    {
        if (受击者 == null || 攻击者 == null || !检测幻化效果(受击者, 幻化效果类型.物理学))
        {
            return;
        }
        if (攻击者.状态 == 角色状态.死亡 || 攻击者.类型 == character.角色类型.BOSS || 攻击者.GetComponent<木桩>() != null || 目标处于冻结(攻击者))
        {
            return;
        }
        Rigidbody2D rigidbody = 攻击者.GetComponent<Rigidbody2D>();
        if (rigidbody == null)
        {
            return;
        }

        // Player-team attackers not readying a melee skill are pushed only 30% as far.
        float actorPriorityFactor = 1f;
        if (攻击者.角色队伍 == character.队伍.玩家)
        {
            if (攻击者.当前待施法技能 == null || 攻击者.当前待施法技能.攻击距离 != SkillBase.距离.近战)
            {
                actorPriorityFactor = 0.3f;
            }
        }

        float sceneScale = 获取场景缩放();
        float rawForce = 物理学击退力度 * sceneScale;
        // Distance = 5 × scene scale × 0.2 × factor. At scale 1 an enemy moves 1 unit and a ranged
        // player 0.3.
        float distance = rawForce * 0.2f * actorPriorityFactor;
        float direction = 攻击者.transform.position.x >= 受击者.transform.position.x ? 1f : -1f;
        Vector3 targetPosition = 攻击者.transform.position + new Vector3(distance * direction, 0f, 0f);

        // SetLink ties the tween to the attacker's GameObject, so destroying the attacker ends the
        // tween.
        rigidbody.DOMove(targetPosition, 0.1f).SetLink(攻击者.gameObject);
        幻化特效管理器.Instance.播放物理学特效(受击者.transform.position, 攻击者.transform.position);
    }

    /// <summary>
    /// A target counts as frozen when any buff under its debuff container is named "冻结".
    /// </summary>
    private static bool 目标处于冻结(character 角色)
    {
        if (角色 == null || 角色.debuff == null)
        {
            return false;
        }

        for (int i = 0; i < 角色.debuff.childCount; i++)
        {
            Buff buff = 角色.debuff.GetChild(i).GetComponent<Buff>();
            if (buff != null && buff.buff名 == "冻结")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Falls back to scale 1 when the settings UI or its component is missing.
    /// </summary>
    private static float 获取场景缩放()
    {
        if (层级.Instance == null || 层级.Instance.设置UI == null)
        {
            return 1f;
        }

        var 设置 = 层级.Instance.设置UI.GetComponent<设置UI>();
        return 设置 != null ? 设置.场景缩放 : 1f;
    }

    /// <summary>
    /// These are the five 领悟 effects. The two dictionaries below give each one a mastery label key
    /// and a transmog name key.
    /// </summary>
    private static readonly 幻化效果类型[] _领悟效果列表 = new[]
    {
        幻化效果类型.冰之领悟,
        幻化效果类型.暗之领悟,
        幻化效果类型.毒之领悟,
        幻化效果类型.火之领悟,
        幻化效果类型.雷之领悟
    };
    private static readonly System.Collections.Generic.Dictionary<幻化效果类型, string> _领悟掌握名称Key = new System.Collections.Generic.Dictionary<幻化效果类型, string>
    {
        { 幻化效果类型.冰之领悟, "角色面板_冰霜掌握" },
        { 幻化效果类型.暗之领悟, "角色面板_黑暗掌握" },
        { 幻化效果类型.毒之领悟, "角色面板_毒掌握" },
        { 幻化效果类型.火之领悟, "角色面板_火焰掌握" },
        { 幻化效果类型.雷之领悟, "角色面板_雷电掌握" }
    };
    private static readonly System.Collections.Generic.Dictionary<幻化效果类型, string> _领悟名称Key = new System.Collections.Generic.Dictionary<幻化效果类型, string>
    {
        { 幻化效果类型.冰之领悟, "幻化名称_冰之领悟" },
        { 幻化效果类型.暗之领悟, "幻化名称_暗之领悟" },
        { 幻化效果类型.毒之领悟, "幻化名称_毒之领悟" },
        { 幻化效果类型.火之领悟, "幻化名称_火之领悟" },
        { 幻化效果类型.雷之领悟, "幻化名称_雷之领悟" }
    };

    /// <summary>
    /// For each 领悟 effect the owner has, adds 5 points to the matching mastery on 角色 itself and
    /// shows a floating notice. Since only one effect type is active at a time, at most one mastery
    /// is raised per call.
    /// </summary>
    public static void 结算领悟升级掌握(character 角色)
    {
        if (角色 == null) return;
        foreach (var 效果 in _领悟效果列表)
        {
            if (!检测归属幻化效果(角色, 效果)) continue;
            if (!_领悟掌握名称Key.TryGetValue(效果, out var 掌握名称Key)) continue;
            switch (效果)
            {
                case 幻化效果类型.冰之领悟:
                    角色.冰霜掌握 = 安全增加Long(角色.冰霜掌握, 领悟额外掌握点数);
                    break;
                case 幻化效果类型.暗之领悟:
                    角色.黑暗掌握 = 安全增加Long(角色.黑暗掌握, 领悟额外掌握点数);
                    break;
                case 幻化效果类型.毒之领悟:
                    角色.毒掌握 = 安全增加Long(角色.毒掌握, 领悟额外掌握点数);
                    break;
                case 幻化效果类型.火之领悟:
                    角色.火焰掌握 = 安全增加Long(角色.火焰掌握, 领悟额外掌握点数);
                    break;
                case 幻化效果类型.雷之领悟:
                    角色.雷电掌握 = 安全增加Long(角色.雷电掌握, 领悟额外掌握点数);
                    break;
            }
            显示领悟升级提示(角色, 效果);
        }
    }

    /// <summary>
    /// Saturating add: results clamp at long.MaxValue or long.MinValue instead of wrapping. For
    /// example, MaxValue - 2 plus 5 gives MaxValue.
    /// </summary>
    private static long 安全增加Long(long 当前值, long 增量)
    {
        if (增量 > 0 && 当前值 > long.MaxValue - 增量)
        {
            return long.MaxValue;
        }

        if (增量 < 0 && 当前值 < long.MinValue - 增量)
        {
            return long.MinValue;
        }

        return 当前值 + 增量;
    }

    private static void 显示领悟升级提示(character 角色, 幻化效果类型 效果)
    {
        if (角色 == null || GamePlay.Instance == null) return;
        if (!_领悟名称Key.TryGetValue(效果, out var 本地化Key)) return;

        var 翻译文本 = I2.Loc.LocalizationManager.GetTranslation(本地化Key);
        // A translation equal to its key is treated as missing, and no notice is shown.
        if (string.IsNullOrEmpty(翻译文本) || 翻译文本 == 本地化Key) 翻译文本 = string.Empty;
        if (string.IsNullOrEmpty(翻译文本)) return;

        GamePlay.Instance.发射飞字(角色.transform.position, 伤害数字.伤害类型.绿色, 翻译文本);
    }

    /// <summary>
    /// Builds "name：description". An empty translation falls back to its raw key, and the template
    /// gets the point count as {0} and the mastery name as {1}.
    /// </summary>
    public static string 获取领悟效果描述(幻化效果类型 效果)
    {
        if (!_领悟掌握名称Key.TryGetValue(效果, out var 掌握名称Key))
        {
            return string.Empty;
        }

        if (!_领悟名称Key.TryGetValue(效果, out var 幻化名称Key))
        {
            return string.Empty;
        }

        string 显示名称 = I2.Loc.LocalizationManager.GetTranslation(幻化名称Key);
        if (string.IsNullOrEmpty(显示名称))
        {
            显示名称 = 幻化名称Key;
        }

        string 属性名称 = I2.Loc.LocalizationManager.GetTranslation(掌握名称Key);
        if (string.IsNullOrEmpty(属性名称))
        {
            属性名称 = 掌握名称Key;
        }

        string 模板 = I2.Loc.LocalizationManager.GetTranslation("幻化描述_领悟模板");
        string 属性描述 = string.Format(模板, 领悟额外掌握点数, 属性名称);
        return 显示名称 + "：" + 属性描述;
    }

    /// <summary>
    /// The reduction is stacks × 0.01, clamped to 0..1. Stacks gained through 尝试应用黑刃 keep it at or
    /// below 0.2.
    /// </summary>
    public static float 获取黑刃防御削减比例(character 目标)
    {
        if (目标 == null)
        {
            return 0f;
        }

        return Mathf.Clamp01(目标.黑刃削减防御累计 * 黑刃每次削减防御比例);
    }

    public static void 尝试应用黑刃(character 释放者, character 目标)
    {
        character owner = 获取幻化效果归属角色(释放者);
        if (owner == null || 目标 == null || !检测幻化效果(owner, 幻化效果类型.黑刃))
        {
            return;
        }

        // The cap is tested before adding, so stacks stop growing once the reduction reaches 20%.
        if (目标.黑刃削减防御累计 * 黑刃每次削减防御比例 >= 黑刃最大削减比例)
        {
            return;
        }

        目标.黑刃削减防御累计++;
    }

    /// <summary>
    /// Heals the owner 10% of the damage, at least 1, with a 10-second cooldown measured in
    /// Time.time. For example, 1234 damage heals 123 before healing-reduction modifiers, and
    /// healing never exceeds maximum HP.
    /// </summary>
    public static void 尝试触发血剑吸血(character 释放者, long 伤害值)
    {
        character owner = 获取幻化效果归属角色(释放者);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.血剑))
        {
            return;
        }

        if (伤害值 <= 0 || owner.状态 == 角色状态.死亡)
        {
            return;
        }

        if (Time.time < owner.血剑冷却结束时间)
        {
            return;
        }

        // The cooldown starts before the heal is applied, so a heal reduced to nothing still uses
        // it.
        owner.血剑冷却结束时间 = Time.time + 血剑冷却时间;
        long 吸血量 = System.Math.Max(1L, character.安全四舍五入到Long(伤害值 * 血剑吸血比例));
        吸血量 = owner.应用受治疗降低修正(吸血量);
        owner.true_hp = System.Math.Min(owner.true_hp + 吸血量, owner.true_maxHP);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(owner.transform.position, 伤害数字.伤害类型.绿色, 吸血量.ToString());
        }
    }

    public static long 获取黑夜护盾额外防御(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.黑夜护盾))
        {
            return 0L;
        }
        // Defense bonus = true_黑暗掌握 × 3, and negative mastery gives 0.
        return System.Math.Max(0L, owner.true_黑暗掌握 * Mathf.RoundToInt(黑夜护盾掌握倍率));
    }

    public static float 获取出卖伤害加成(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.出卖))
        {
            return 0f;
        }
        // Up to 20 stacks at 5% each, so the bonus peaks at +100%.
        return Mathf.Clamp(owner.出卖层数, 0, 出卖最大层数) * 出卖每层伤害加成;
    }

    /// <summary>
    /// When a player-team character dies, each other living character in the player layer that
    /// itself has 出卖 gains one stack, up to 20.
    /// </summary>
    public static void 尝试触发出卖(character 死亡队友)
    {
        if (死亡队友 == null || 死亡队友.角色队伍 != character.队伍.玩家)
        {
            return;
        }
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            Transform child = 层级.Instance.玩家层.GetChild(i);
            if (child == null)
            {
                continue;
            }
            character 队友 = child.GetComponent<character>();
            if (队友 == null || 队友 == 死亡队友 || 队友.状态 == 角色状态.死亡)
            {
                continue;
            }
            if (!检测幻化效果(队友, 幻化效果类型.出卖))
            {
                continue;
            }
            if (队友.出卖层数 >= 出卖最大层数)
            {
                continue;
            }
            队友.出卖层数++;
        }
    }

    public static float 获取深海冰霜掌握加成(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.深海))
        {
            return 0f;
        }
        return 深海冰霜掌握加成;
    }

    public static float 获取X芯片全掌握加成(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.X芯片))
        {
            return 0f;
        }
        return X芯片全掌握加成;
    }

    /// <summary>
    /// Adds transmog bonuses onto the current true_ values: +10% frost mastery for 深海, +5% to seven
    /// masteries for X芯片, and 黑夜护盾 defense. Each call compounds on the values present, so running
    /// it twice on the same totals adds the bonus twice. For example, frost 200 with 深海 becomes
    /// 220.
    /// </summary>
    public static void 应用幻化掌握加成(character 角色)
    {
        if (角色 == null)
        {
            return;
        }

        float 深海加成 = 获取深海冰霜掌握加成(角色);
        if (深海加成 > 0f)
        {
            角色.true_冰霜掌握 = 安全增加Long(角色.true_冰霜掌握, character.安全四舍五入到Long(角色.true_冰霜掌握 * 深海加成));
        }

        float X芯片加成 = 获取X芯片全掌握加成(角色);
        if (X芯片加成 > 0f)
        {
            角色.true_火焰掌握 = 安全增加Long(角色.true_火焰掌握, character.安全四舍五入到Long(角色.true_火焰掌握 * X芯片加成));
            角色.true_冰霜掌握 = 安全增加Long(角色.true_冰霜掌握, character.安全四舍五入到Long(角色.true_冰霜掌握 * X芯片加成));
            角色.true_雷电掌握 = 安全增加Long(角色.true_雷电掌握, character.安全四舍五入到Long(角色.true_雷电掌握 * X芯片加成));
            角色.true_神圣掌握 = 安全增加Long(角色.true_神圣掌握, character.安全四舍五入到Long(角色.true_神圣掌握 * X芯片加成));
            角色.true_黑暗掌握 = 安全增加Long(角色.true_黑暗掌握, character.安全四舍五入到Long(角色.true_黑暗掌握 * X芯片加成));
            角色.true_毒掌握 = 安全增加Long(角色.true_毒掌握, character.安全四舍五入到Long(角色.true_毒掌握 * X芯片加成));
            角色.true_宠物掌握 = 安全增加Long(角色.true_宠物掌握, character.安全四舍五入到Long(角色.true_宠物掌握 * X芯片加成));
        }

        long 黑夜护盾额外防御 = 获取黑夜护盾额外防御(角色);
        if (黑夜护盾额外防御 > 0L)
        {
            角色.true_防御 = 安全增加Long(角色.true_防御, 黑夜护盾额外防御);
        }
    }

    public static float 获取数据灌输宠物伤害加成(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.数据灌输))
        {
            return 0f;
        }
        return 数据灌输宠物伤害加成;
    }

    /// <summary>
    /// When the character is a pet, heals its owner 10% of the owner's maximum HP, at least 1,
    /// after healing-reduction modifiers, if the owner is alive and has 数据回收.
    /// </summary>
    public static void 尝试触发数据回收(character 宠物)
    {
        if (宠物 == null || 宠物.类型 != character.角色类型.宠物)
        {
            return;
        }

        character owner = 获取幻化效果归属角色(宠物);
        if (owner == null || owner.状态 == 角色状态.死亡)
        {
            return;
        }

        if (!检测幻化效果(owner, 幻化效果类型.数据回收))
        {
            return;
        }

        long 治疗量 = System.Math.Max(1L, character.安全四舍五入到Long(owner.true_maxHP * (double)数据回收治疗比例));
        治疗量 = owner.应用受治疗降低修正(治疗量);
        owner.true_hp = System.Math.Min(owner.true_hp + 治疗量, owner.true_maxHP);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(owner.transform.position, 伤害数字.伤害类型.绿色, 治疗量.ToString());
        }
    }

    /// <summary>
    /// Each level gained adds 5 to both maximum and minimum magic damage, so three levels add 15 to
    /// each.
    /// </summary>
    public static void 尝试触发天才学徒(character 角色, int 升级次数 = 1)
    {
        if (角色 == null || 升级次数 <= 0 || !检测幻化效果(角色, 幻化效果类型.天才学徒))
        {
            return;
        }

        long 加成 = character.安全四舍五入到Long((double)天才学徒每级魔法攻击 * 升级次数);
        角色.最大魔法伤害 = 安全增加Long(角色.最大魔法伤害, 加成);
        角色.最小魔法伤害 = 安全增加Long(角色.最小魔法伤害, 加成);
    }

    /// <summary>
    /// Each call rolls again: 30% of the time it returns 0.5, otherwise 0.
    /// </summary>
    public static float 获取强力脉冲忽略减伤比例(character 角色)
    {
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.强力脉冲))
        {
            return 0f;
        }

        if (Random.value < 强力脉冲触发概率)
        {
            return 强力脉冲忽略减伤比例;
        }

        return 0f;
    }

    /// <summary>
    /// A single static value shared by all characters. A second trigger before it is consumed
    /// overwrites the first one's value.
    /// </summary>
    public static float _当前鲜血斩加成 = 0f;

    /// <summary>
    /// Clears the pending bonus first, so any failed check leaves 0. When it fires, it costs 5% of
    /// maximum HP (never dropping HP below 1) and sets a 0.2 bonus.
    /// </summary>
    public static void 尝试触发鲜血斩(character 角色)
    {
        _当前鲜血斩加成 = 0f;
        character owner = 获取幻化效果归属角色(角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.鲜血斩))
        {
            return;
        }

        if (owner.状态 == 角色状态.死亡 || owner.true_maxHP <= 0L)
        {
            return;
        }

        // It fires only above half HP. For example, 1500/2000 HP pays 100 and drops to 1400, while
        // 1000/2000 does not fire.
        if (owner.true_hp <= owner.true_maxHP * (double)鲜血斩触发生命阈值)
        {
            return;
        }

        long 消耗 = System.Math.Max(1L, character.安全四舍五入到Long(owner.true_maxHP * (double)鲜血斩生命消耗比例));
        owner.true_hp = System.Math.Max(1L, owner.true_hp - 消耗);
        _当前鲜血斩加成 = 鲜血斩伤害加成;

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(owner.transform.position, 伤害数字.伤害类型.普通, "-" + 消耗.ToString());
        }
    }

    /// <summary>
    /// Reading the bonus also clears it, so each trigger applies to only one damage calculation.
    /// </summary>
    public static float 获取并清除鲜血斩加成()
    {
        float 加成 = _当前鲜血斩加成;
        _当前鲜血斩加成 = 0f;
        return 加成;
    }

    /// <summary>
    /// On a kill, heals one random living player-layer character other than the owner by 30% of
    /// that character's maximum HP, at least 1, after healing-reduction modifiers.
    /// </summary>
    public static void 尝试触发收割(character 凶手角色)
    {
        if (凶手角色 == null || 凶手角色.状态 == 角色状态.死亡)
        {
            return;
        }

        character owner = 获取幻化效果归属角色(凶手角色);
        if (owner == null || !检测幻化效果(owner, 幻化效果类型.收割))
        {
            return;
        }

        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        System.Collections.Generic.List<character> 存活队友列表 = new System.Collections.Generic.List<character>();
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            Transform child = 层级.Instance.玩家层.GetChild(i);
            if (child == null)
            {
                continue;
            }
            character 队友 = child.GetComponent<character>();
            if (队友 == null || 队友.状态 == 角色状态.死亡 || 队友.true_hp <= 0L || 队友 == owner)
            {
                continue;
            }
            存活队友列表.Add(队友);
        }

        if (存活队友列表.Count == 0)
        {
            return;
        }

        int 随机索引 = Random.Range(0, 存活队友列表.Count);
        character 目标 = 存活队友列表[随机索引];
        long 治疗量 = System.Math.Max(1L, character.安全四舍五入到Long(目标.true_maxHP * (double)收割治疗比例));
        治疗量 = 目标.应用受治疗降低修正(治疗量);
        目标.true_hp = System.Math.Min(目标.true_hp + 治疗量, 目标.true_maxHP);

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.绿色, 治疗量.ToString());
        }
    }

    /// <summary>
    /// One entry per sword: an optional target, the portal position for the visual, and the landing
    /// point where damage is applied.
    /// </summary>
    private sealed class 王之宝库发射信息
    {
        public character 目标;
        public Vector3 门位置;
        public Vector3 落点;
    }
}
