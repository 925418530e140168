/*
 * A Unity singleton that evaluates accessory affixes on characters. Each check method looks up its
 * affix by key through 获取饰品词条 and returns a neutral value (1, 0 or false) when the character or
 * affix is missing. Otherwise it rolls a chance, applies healing, buffs, cooldowns or stat gains,
 * or returns a multiplier or flag for the caller's own damage and skill flow. Cooldowns live
 * either in fields on the character or, for the two skill-triggering affixes, in dictionaries here
 * keyed by instance ID, which are pruned at most every 15 seconds. The instance is created before
 * the first scene loads, and Awake destroys later duplicates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class 饰品词条管理器 : MonoBehaviour
{
    public static 饰品词条管理器 Instance { get; private set; }
    /// <summary>
    /// Next Time.time at which expired cooldown entries may be swept; starting at 0 makes the first
    /// trigger attempt sweep.
    /// </summary>
    private float 下次清理冷却缓存时间 = 0f;
    private const float 冷却缓存清理间隔 = 15f;
    /// <summary>
    /// For the bracelet, 自定义浮点二 values at or above 0.08 are clamped to 0.08..3.0, and anything
    /// lower (including 0) falls back to 0.3. For example, 5 gives 3.0 and 0.05 gives 0.3.
    /// </summary>
    private const float 雷霆手环默认最小触发间隔 = 0.3f;
    private const float 雷霆手环最小间隔下限 = 0.08f;
    private const float 雷霆手环最小间隔上限 = 3.0f;
    /// <summary>
    /// For the necklace, values at or above 0.10 are clamped to 0.10..3.0, and anything lower falls
    /// back to 0.45.
    /// </summary>
    private const float 龙牙项链默认最小触发间隔 = 0.45f;
    private const float 龙牙项链最小间隔下限 = 0.10f;
    private const float 龙牙项链最小间隔上限 = 3.0f;
    /// <summary>
    /// Key is the caster's GetInstanceID, value is the Time.time when that caster may trigger
    /// again.
    /// </summary>
    private readonly Dictionary<int, float> 雷霆手环下次可触发时间 = new Dictionary<int, float>();
    private readonly Dictionary<int, float> 龙牙项链下次可触发时间 = new Dictionary<int, float>();
    /// <summary>
    /// Reused key buffer: a dictionary cannot be modified inside its own foreach, so expired keys
    /// are collected here first and removed afterwards.
    /// </summary>
    private readonly List<int> 待清理角色键 = new List<int>(16);

    /// <summary>
    /// Rounds through character.安全四舍五入到Int, then floors at 最低值, or at 0 when 最低值 is zero or
    /// negative. Example: value 0.4 with 最低值 1 rounds to 0 and returns 1.
    /// </summary>
    private static int 安全四舍五入到正整型(double value, int 最低值 = 0)
    {
        int result = character.安全四舍五入到Int(value);
        if (最低值 <= 0)
        {
            return Mathf.Max(0, result);
        }
        return Mathf.Max(最低值, result);
    }

    /// <summary>
    /// Values strictly between 0 and 1 are read as percentages: 0.05 gives 5, and 0.004 rounds to 0
    /// but is raised to 1. Values of 1 or more are rounded with a minimum of 1, so 2.6 gives 3.
    /// Zero or negative values return 默认值.
    /// </summary>
    private static int 获取离散词条值(float 数值, int 默认值 = 1)
    {
        if (数值 > 0f && 数值 < 1f)
        {
            return Mathf.Max(1, Mathf.RoundToInt(数值 * 100f));
        }
        if (数值 > 0f)
        {
            return Mathf.Max(1, Mathf.RoundToInt(数值));
        }
        return 默认值;
    }
    // 使用 RuntimeInitializeOnLoadMethod 在游戏启动时自动创建管理器
    // 无论场景中是否有预放的 饰品词条管理器，都会确保单例存在
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void 自动创建实例()
    {
        if (Instance != null) return;

        // 先查找场景中已有的（预放的或已创建的）
        饰品词条管理器 existing = FindFirstObjectByType<饰品词条管理器>();
        if (existing != null)
        {
            Instance = existing;
            DontDestroyOnLoad(existing.gameObject);
            return;
        }

        // 没有则动态创建
        GameObject go = new GameObject("饰品词条管理器");
        // AddComponent runs Awake immediately, and that Awake sees Instance still null and
        // registers itself, so this assignment stores the same object.
        Instance = go.AddComponent<饰品词条管理器>();
        DontDestroyOnLoad(go);
    }

    private static void 显示词条提示(character 角色, 伤害数字.伤害类型 类型, string 文本)
    {
        // Skips silently when the character, GamePlay or text is missing, so an affix without a
        // translation shows no popup.
        if (角色 == null || GamePlay.Instance == null || string.IsNullOrEmpty(文本)) return;
        GamePlay.Instance.发射飞字(角色.transform.position, 类型, 文本);
    }

    /// <summary>
    /// Returns empty when no translation exists or the lookup just echoes the key, so raw keys
    /// never reach the floating text.
    /// </summary>
    private static string 取本地化文本(string key)
    {
        string translated = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(translated) && translated != key)
        {
            return translated;
        }
        return string.Empty;
    }

    private void Awake()
    {
        // The first manager wins; any later one destroys its whole GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Fixed 8% chance per call. Extra damage is base × 属性增伤百分比, with a minimum of 1: 200 × 0.5
    /// gives 100. This path does not use the necklace cooldown dictionary.
    /// </summary>
    public void 检查龙牙项链(character 攻击者, character 目标, int 基础伤害)
    {
        if (攻击者 == null || 目标 == null) return;

        var config = 攻击者.获取饰品词条("饰品_龙牙项链");
        if (config == null) return;

        if (UnityEngine.Random.value < 0.08f)
        {
            int extraDamage = 安全四舍五入到正整型((double)基础伤害 * config.属性增伤百分比, 1);
            目标.扣除生命值(extraDamage, 攻击者);
            if (GamePlay.Instance != null)
                GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.暴击, extraDamage.ToString());
        }
    }

    /// <summary>
    /// Only crits trigger it. Drain is level × 自定义浮点一, rounded, passed through the healing bonus,
    /// and capped at max HP. Level 20 × 1.5 gives 30.
    /// </summary>
    public void 检查血月徽章(character 攻击者, bool 是否暴击)
    {
        if (攻击者 == null || !是否暴击) return;

        var config = 攻击者.获取饰品词条("饰品_血月徽章");
        if (config == null) return;

        //吸血量 = 玩家等级 × 自定义浮点一
        int drain = Mathf.RoundToInt(攻击者.level * config.自定义浮点一);
        drain = 攻击者.应用白毛修女治疗加成(drain);
        攻击者.true_hp = Math.Min(攻击者.true_hp + drain, 攻击者.true_maxHP);
        if (GamePlay.Instance != null)
            GamePlay.Instance.发射飞字(攻击者.transform.position, 伤害数字.伤害类型.治疗, "+" + drain.ToString());
    }

    /// <summary>
    /// Returns a damage multiplier of at least 1.
    /// </summary>
    public float 检查刺客印记(character 攻击者, character 目标)
    {
        if (攻击者 == null || 目标 == null) return 1f;

        var config = 攻击者.获取饰品词条("饰品_刺客印记");
        if (config == null) return 1f;

        //判断是否背刺目标（攻击者在目标身后）
        bool isBackstab = false;
        // A backstab means the attacker stands on the side the target faces away from: behind a
        // right-facing target is a smaller x, behind a left-facing one is a larger x. Equal x is
        // never a backstab.
        if (攻击者.transform.localPosition.x < 目标.transform.localPosition.x && 目标.朝向右) isBackstab = true;
        else if (攻击者.transform.localPosition.x > 目标.transform.localPosition.x && !目标.朝向右) isBackstab = true;

        if (isBackstab)
        {
            // A configured value below 1 is raised to 1, so this affix can never reduce damage.
            return Mathf.Max(1f, config.属性增伤百分比);
        }

        return 1f;
    }

    public float 检查命运骰子(character 攻击者)
    {
        if (攻击者 == null) return 1f;

        var config = 攻击者.获取饰品词条("饰品_命运骰子");
        if (config == null) return 1f;

        // Uniform roll between 0.5 and 2.0 on every call; the config only gates whether the roll
        // happens.
        return UnityEngine.Random.Range(0.5f, 2.0f);
    }

    public bool 检查魔力之源戒指(character 施法者)
    {
        if (施法者 == null) return false;

        var config = 施法者.获取饰品词条("饰品_魔力之源戒指");
        if (config == null) return false;

        // Chance is 属性增伤百分比 with negatives treated as 0; values of 1 or more always trigger.
        bool triggered = UnityEngine.Random.value < Mathf.Max(0f, config.属性增伤百分比);
        if (triggered)
        {
            显示词条提示(施法者, 伤害数字.伤害类型.回蓝, 取本地化文本("饰品_魔力之源戒指"));
            AffixVFXHelper.播放时间裂缝特效(施法者.transform.position);
        }
        return triggered;
    }

    public float 检查大地之心(character 受击者)
    {
        if (受击者 == null) return 1f;

        var config = 受击者.获取饰品词条("饰品_大地之心");
        if (config == null) return 1f;

        // Incoming-damage multiplier: 0.2 gives 0.8. The value is not clamped here.
        return 1f - config.属性增伤百分比;
    }

    public float 检查荆棘腰带(character 受击者)
    {
        if (受击者 == null) return 0f;

        var config = 受击者.获取饰品词条("饰品_荆棘腰带");
        if (config == null) return 0f;

        // Returns the raw ratio and leaves to the caller how reflected damage is computed.
        return config.属性增伤百分比;
    }

    public void 检查寒冰护盾戒指(character 受击者, character 攻击者)
    {
        if (受击者 == null || 攻击者 == null) return;

        // 0.5秒冷却
        if (Time.time - 受击者.寒冰护盾上次触发时间 < 0.5f) return;

        var config = 受击者.获取饰品词条("饰品_寒冰护盾戒指");
        if (config == null) return;

        if (UnityEngine.Random.value < Mathf.Max(0f, config.属性增伤百分比))
        {
            受击者.寒冰护盾上次触发时间 = Time.time;

            // 给攻击者上冻结 Buff：BOSS 1秒，其他 2秒（已有则叠加持续时间）
            if (攻击者.debuff != null && 层级.Instance != null && 层级.Instance.buff层 != null && 层级.Instance.buff层.冻结 != null)
            {
                float 冻结秒数 = (攻击者.类型 == character.角色类型.BOSS) ? 1f : 2f;
                bool 复用;
                Buff 冻结 = Buff.获取或创建可合并Buff(层级.Instance.buff层.冻结, 攻击者.debuff, out 复用);
                if (冻结 != null)
                {
                    冻结.释放角色 = 受击者;
                    冻结.触发角色 = 攻击者;
                    // 复用 means an existing mergeable freeze was returned. Both total and remaining
                    // time are extended, and the method returns without reactivating it. A BOSS
                    // with 0.4 s left ends with 1.4 s.
                    if (复用)
                    {
                        冻结.持续时间 += 冻结秒数;
                        冻结.剩余时间 += 冻结秒数;
                        return;
                    }

                    // A fresh buff only gets its duration here before pooled activation and
                    // SetActive.
                    冻结.持续时间 = 冻结秒数;
                    冻结.池化激活();
                    冻结.gameObject.SetActive(true);
                }
            }
        }
    }

    public void 清理角色相关冷却缓存(int 实例ID)
    {
        // ID 0 is ignored; any other ID drops both cooldowns for that character at once.
        if (实例ID == 0) return;
        雷霆手环下次可触发时间.Remove(实例ID);
        龙牙项链下次可触发时间.Remove(实例ID);
    }

    private void 清理过期冷却缓存()
    {
        // Throttles sweeps to one per 15 seconds, whichever trigger method calls it.
        if (Time.time < 下次清理冷却缓存时间) return;
        下次清理冷却缓存时间 = Time.time + 冷却缓存清理间隔;

        清理过期字典项(雷霆手环下次可触发时间);
        清理过期字典项(龙牙项链下次可触发时间);
    }

    private void 清理过期字典项(Dictionary<int, float> 字典)
    {
        if (字典 == null || 字典.Count == 0) return;

        待清理角色键.Clear();
        float now = Time.time;
        foreach (var kv in 字典)
        {
            // Entries whose ready time has passed act like missing ones for the TryGetValue check,
            // so removing them changes no outcome.
            if (kv.Value <= now)
            {
                待清理角色键.Add(kv.Key);
            }
        }

        for (int i = 0; i < 待清理角色键.Count; i++)
        {
            字典.Remove(待清理角色键[i]);
        }
    }

    public bool 检查不屈意志项链(character 受击者)
    {
        if (受击者 == null) return false;

        var config = 受击者.获取饰品词条("饰品_不屈意志项链");
        if (config == null) return false;

        // 30秒内部冷却
        if (Time.time >= 受击者.不屈意志冷却结束时间)
        {
            受击者.不屈意志冷却结束时间 = Time.time + 30f;
            AffixVFXHelper.播放不屈意志特效(受击者.transform.position);
            显示词条提示(受击者, 伤害数字.伤害类型.格挡, 取本地化文本("饰品_不屈意志项链"));
            return true;
        }
        return false;
    }

    /// <summary>
    /// 回复量 is always set, to 0 unless the guard fires, and this method does not apply the heal. It
    /// fires only if the hit would drop HP to 0 or below, the 60-second cooldown is over, and the
    /// roll passes. A max HP of 1000 gives 300 before the healing bonus.
    /// </summary>
    public bool 检查守护者护符(character 受击者, int 伤害, out int 回复量)
    {
        回复量 = 0;
        if (受击者 == null) return false;

        var config = 受击者.获取饰品词条("饰品_守护者护符");
        if (config == null) return false;

        // 致命一击 + 60秒冷却 + 概率
        if (受击者.true_hp - 伤害 <= 0 && Time.time >= 受击者.守护者护符冷却结束时间)
        {
            if (UnityEngine.Random.value < config.属性增伤百分比) // 使用属性增伤百分比作为概率(0.5 = 50%)
            {
                受击者.守护者护符冷却结束时间 = Time.time + 60f;
                回复量 = Mathf.RoundToInt(受击者.true_maxHP * 0.3f); // 回复30%最大气血
                回复量 = 受击者.应用白毛修女治疗加成(回复量);
                AffixVFXHelper.播放应急护盾特效(受击者.transform.position);
                显示词条提示(受击者, 伤害数字.伤害类型.格挡, 取本地化文本("饰品_守护者护符"));
                return true;
            }
        }
        return false;
    }

    public float 检查狂怒之戒(character 角色)
    {
        if (角色 == null) return 0f;

        var config = 角色.获取饰品词条("饰品_狂怒之戒");
        if (config == null) return 0f;

        // 低血量(<30%)触发暴击加成
        if (角色.true_hp < 角色.true_maxHP * 0.3f)
        {
            return config.属性增伤百分比; // 返回暴击率加成(如 0.5=+50%暴击率)
        }
        return 0f;
    }

    public float 检查虚空之眼(character 攻击者, character 目标)
    {
        if (攻击者 == null || 目标 == null) return 0f;

        var config = 攻击者.获取饰品词条("饰品_虚空之眼");
        if (config == null) return 0f;

        // 对精英/BOSS额外伤害
        if (目标.类型 == character.角色类型.BOSS || (目标 is Monster && ((Monster)目标).是精英怪))
        {
            return Mathf.Max(0f, config.属性增伤百分比); // 返回增伤比例
        }
        return 0f;
    }

    public void 检查时光沙漏(character 施法者)
    {
        if (施法者 == null) return;
        var config = 施法者.获取饰品词条("饰品_时光沙漏");
        if (config == null) return;

        // Adds 0.5 to each skill's CDkey, capped at CDtime, on every call. Skills with no cooldown
        // are skipped, and inactive children are included.
        float cdRefreshRatio = 0.5f;

        SkillBase[] allSkills = 施法者.GetComponentsInChildren<SkillBase>(true);
        if (allSkills == null) return;

        foreach (SkillBase skill in allSkills)
        {
            if (skill == null || skill.CDtime <= 0f) continue;
            skill.CDkey = Mathf.Min(skill.CDtime, skill.CDkey + cdRefreshRatio);
        }

        显示词条提示(施法者, 伤害数字.伤害类型.回蓝, 取本地化文本("饰品_时光沙漏"));
        AffixVFXHelper.播放时间裂缝特效(施法者.transform.position);
    }

    public void 检查幸运四叶草(character 击杀者, character 被击杀者)
    {
        if (击杀者 == null || 被击杀者 == null) return;

        var config = 击杀者.获取饰品词条("饰品_幸运四叶草");
        if (config == null) return;

        // 击杀传奇BOSS时触发额外掉落
        if (被击杀者 is Monster)
        {
            Monster monster = 被击杀者 as Monster;
            // Only legendary BOSS monsters qualify; chance is 属性增伤百分比 with negatives treated as 0.
            if (monster.是传奇BOSS && UnityEngine.Random.value < Mathf.Max(0f, config.属性增伤百分比))
            {
                if (GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null)
                {
                    GamePlay.Instance.掉率配置.掉落物品(被击杀者.transform.position, 1f, 1f);
                }
            }
        }
    }

    public void 检查灵魂链接项链(character 治疗者, long 治疗量)
    {
        if (治疗者 == null || 层级.Instance == null) return;
        var config = 治疗者.获取饰品词条("饰品_灵魂链接项链");
        if (config == null) return;

        // 百分比语义安全化
        float 链接比例 = Mathf.Max(0f, config.属性增伤百分比);
        // Teammate heal is heal × ratio, with negatives floored at 0: 1000 × 0.25 gives 250. The
        // healing bonus is not applied.
        long 链接治疗量 = Math.Max(0L, character.安全四舍五入到Long(治疗量 * 链接比例));
        foreach (Transform p in 层级.Instance.玩家层)
        {
            character 队友 = p.GetComponent<character>();
            // Only living characters under 玩家层 other than the healer receive it, each capped at
            // their max HP.
            if (队友 != null && 队友 != 治疗者 && 队友.true_hp > 0L)
            {
                队友.true_hp = Math.Min(队友.true_hp + 链接治疗量, 队友.true_maxHP);
                if (GamePlay.Instance != null)
                    GamePlay.Instance.发射飞字(队友.transform.position, 伤害数字.伤害类型.治疗, "+" + 链接治疗量.ToString());
            }
        }
    }

    /// <summary>
    /// The affix is passed in rather than looked up. The 30-second cooldown is stamped before
    /// debuffs are cleared, and the heal is at least 1.
    /// </summary>
    public void 检查变形者面具(character 角色, 词条base 词条)
    {
        if (角色 == null || 词条 == null) return;

        if (Time.time - 角色.变形者面具上次触发时间 < 30f) return;
        角色.变形者面具上次触发时间 = Time.time;

        // 清除角色身上所有减益
        角色.清除所有负面BUFF外部调用();

        // 饰品自愈接入白毛修女治疗加成（属性增伤百分比 = 回复最大气血百分比）
        long 回复量 = Math.Max(1L, character.安全四舍五入到Long(角色.true_maxHP * 词条.属性增伤百分比));
        回复量 = 角色.应用白毛修女治疗加成(回复量);
        角色.true_hp = Math.Min(角色.true_hp + 回复量, 角色.true_maxHP);
        if (GamePlay.Instance != null)
            GamePlay.Instance.发射飞字(角色.transform.position, 伤害数字.伤害类型.治疗, 回复量.ToString());
    }

    public void 检查贤者之石(character 角色)
    {
        if (角色 == null) return;
        var config = 角色.获取饰品词条("饰品_贤者之石");
        if (config == null) return;

        // 全元素掌握
        int 元素增益 = 获取离散词条值(config.自定义浮点一, 1);
        角色.火焰掌握 += 元素增益;
        角色.冰霜掌握 += 元素增益;
        角色.雷电掌握 += 元素增益;
        角色.神圣掌握 += 元素增益;
        角色.黑暗掌握 += 元素增益;
        角色.毒掌握 += 元素增益;
        角色.宠物掌握 += 元素增益;
        显示词条提示(角色, 伤害数字.伤害类型.绿色, 取本地化文本("饰品_贤者之石"));
    }

    /// <summary>
    /// Only characters settled by the player panel can revive.
    /// </summary>
    public bool 检查凤凰羽毛复活(character 角色)
    {
        if (角色 == null || !角色.按玩家面板结算) return false;

        var config = 角色.获取饰品词条("饰品_凤凰羽毛");
        if (config == null) return false;

        // 120秒冷却
        if (Time.time >= 角色.凤凰羽毛冷却结束时间)
        {
            角色.凤凰羽毛冷却结束时间 = Time.time + 120f;

            // 复活回复固定百分比气血（属性增伤百分比，未配置时默认 0.5 = 50%）
            float 复活恢复比例 = config.属性增伤百分比 > 0f ? config.属性增伤百分比 : 0.5f;
            int 回复量 = Mathf.Max(1, Mathf.RoundToInt(角色.true_maxHP * 复活恢复比例));

            // 进入复活状态：清负面 + debuffjs 开启
            角色.清除所有负面BUFF外部调用();
            角色.开始复活敌人Buff免疫();

            角色.true_hp = 回复量;

            // 表现层：通用命中特效入口 + 飞字
            AffixVFXHelper.播放复活触发特效(角色.transform.position);
            if (GamePlay.Instance != null)
                GamePlay.Instance.发射飞字(角色.transform.position, 伤害数字.伤害类型.治疗, 回复量.ToString());

            return true;
        }
        return false;
    }

    /// <summary>
    /// 词条 is null on early exits, but it can be non-null when the method returns false for cooldown
    /// or a missed roll. Skills parented under the temporary trigger table cannot trigger this
    /// again.
    /// </summary>
    public bool 尝试触发雷霆手环(character 释放者, SkillBase 来源技能, out 饰品词条_雷霆手环 词条)
    {
        清理过期冷却缓存();

        词条 = null;
        if (释放者 == null || !释放者.按玩家面板结算) return false;
        if (来源技能 != null && 是临时触发技能(来源技能)) return false;

        词条 = 释放者.获取饰品词条("饰品_雷霆手环") as 饰品词条_雷霆手环;
        if (词条 == null || 词条.触发技能Prefab == null) return false;

        int instanceId = 释放者.GetInstanceID();
        if (雷霆手环下次可触发时间.TryGetValue(instanceId, out float nextReadyTime) && Time.time < nextReadyTime)
        {
            return false;
        }

        // Chance is 属性增伤百分比 clamped to 0..1.
        float 基础概率 = Mathf.Clamp01(词条.属性增伤百分比);
        bool 命中 = UnityEngine.Random.value < 基础概率;
        if (命中)
        {
            float 触发间隔 = 词条.自定义浮点二 >= 雷霆手环最小间隔下限
                ? Mathf.Clamp(词条.自定义浮点二, 雷霆手环最小间隔下限, 雷霆手环最小间隔上限)
                : 雷霆手环默认最小触发间隔;
            // The cooldown is set only on a hit, so misses leave the next call free to roll again.
            雷霆手环下次可触发时间[instanceId] = Time.time + 触发间隔;
            显示词条提示(释放者, 伤害数字.伤害类型.暴击, 取本地化文本("饰品_雷霆手环"));
        }
        return 命中;
    }

    public bool 尝试触发龙牙项链技能(character 释放者, SkillBase 来源技能, out 饰品词条_龙牙项链 词条)
    {
        清理过期冷却缓存();

        词条 = null;
        if (释放者 == null || !释放者.按玩家面板结算) return false;
        if (来源技能 != null && 是临时触发技能(来源技能)) return false;

        词条 = 释放者.获取饰品词条("饰品_龙牙项链") as 饰品词条_龙牙项链;
        if (词条 == null || 词条.触发技能Prefab == null) return false;

        int instanceId = 释放者.GetInstanceID();
        if (龙牙项链下次可触发时间.TryGetValue(instanceId, out float nextReadyTime) && Time.time < nextReadyTime)
        {
            return false;
        }

        // Chance is 自定义浮点一 clamped to 0..1, or 0.08 when it is 0 or less.
        float 基础概率 = 词条.自定义浮点一 > 0f
            ? Mathf.Clamp01(词条.自定义浮点一)
            : 0.08f;
        bool 命中 = UnityEngine.Random.value < 基础概率;
        if (命中)
        {
            float 触发间隔 = 词条.自定义浮点二 >= 龙牙项链最小间隔下限
                ? Mathf.Clamp(词条.自定义浮点二, 龙牙项链最小间隔下限, 龙牙项链最小间隔上限)
                : 龙牙项链默认最小触发间隔;
            龙牙项链下次可触发时间[instanceId] = Time.time + 触发间隔;
            显示词条提示(释放者, 伤害数字.伤害类型.暴击, 取本地化文本("技能_龙息术"));
        }
        return 命中;
    }

    private static bool 是临时触发技能(SkillBase 技能)
    {
        if (技能 == null) return false;

        Transform parent = 技能.transform != null ? 技能.transform.parent : null;
        // Temporary skills are recognised solely by an exact, case-sensitive parent name match.
        return parent != null && string.Equals(parent.name, "__临时触发技能表", StringComparison.Ordinal);
    }

    private static bool 是雷电技能(SkillBase 技能)
    {
        if (技能 == null) return false;

        // Uses 技能名, or the GameObject name when that is empty, and matches on either character.
        string skillName = !string.IsNullOrEmpty(技能.技能名) ? 技能.技能名 : 技能.name;
        if (string.IsNullOrEmpty(skillName)) return false;

        return skillName.IndexOf("雷", StringComparison.Ordinal) >= 0 ||
               skillName.IndexOf("电", StringComparison.Ordinal) >= 0;
    }

    public void 检查永恒之戒(character 角色)
    {
        if (角色 == null) return;
        var config = 角色.获取饰品词条("饰品_永恒之戒");
        if (config == null) return;

        // 额外护甲
        int 防御加成 = 获取离散词条值(config.自定义浮点一, 1);
        角色.防御 += 防御加成;
        显示词条提示(角色, 伤害数字.伤害类型.绿色, 取本地化文本("饰品_永恒之戒"));
    }
}
