/*
 * Singleton of off-hand affix checks. Combat and skill code pass characters in and get back bonus
 * ratios, shot counts or triggered effects. Per-character state such as stack counts, cooldowns
 * and expiry times lives on the character, so the manager holds only constants. A BeforeSceneLoad
 * hook creates or adopts the instance and keeps it across scenes, and Awake destroys later
 * duplicates. Negative affix values are clamped to 0.
 */
using UnityEngine;

/// <summary>
/// 副手词条效果的统一入口：每个检查读取角色副手上的同名词条（character.获取副手词条），
/// 词条数值由 词条base 按名称生成；没有该词条时一律返回 0 / false。
/// </summary>
public class 副手词条管理器 : MonoBehaviour
{
    public static 副手词条管理器 Instance { get; private set; }

    private const int 金刚拳套最大叠加层数 = 5;
    private const float 战争号角冷却时间 = 20f;
    private const float 祝福香炉触发间隔 = 1f;

    // 与饰品词条管理器相同：游戏启动时确保单例存在。
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void 自动创建实例()
    {
        if (Instance != null) return;

        // An instance already in the scene is adopted instead of creating a second one.
        副手词条管理器 existing = FindFirstObjectByType<副手词条管理器>();
        if (existing != null)
        {
            Instance = existing;
            DontDestroyOnLoad(existing.gameObject);
            return;
        }

        GameObject go = new GameObject("副手词条管理器");
        Instance = go.AddComponent<副手词条管理器>();
        DontDestroyOnLoad(go);
    }

    private void Awake()
    {
        // The first instance wins; a later duplicate destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Only the current singleton clears Instance, so destroying a duplicate leaves the real
        // one registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private static void 显示词条提示(character 角色, 伤害数字.伤害类型 类型, string 文本)
    {
        if (角色 == null || GamePlay.Instance == null || string.IsNullOrEmpty(文本)) return;
        GamePlay.Instance.发射飞字(角色.transform.position, 类型, 文本);
    }

    private static string 取本地化文本(string key)
    {
        string translated = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        // Returns an empty string when there is no translation or the key comes back unchanged,
        // and 显示词条提示 then shows nothing.
        if (!string.IsNullOrEmpty(translated) && translated != key)
        {
            return translated;
        }
        return string.Empty;
    }

    /// <summary>金刚拳套：连续命中同一目标时逐层叠加增伤（最多5层），换目标重新计层。</summary>
    public float 检查金刚拳套(character 攻击者, character 目标)
    {
        if (攻击者 == null || 目标 == null) return 0f;

        var config = 攻击者.获取副手词条("副手_金刚拳套");
        if (config == null) return 0f;

        // Each call counts as a hit and updates the stacks. At 0.04 per layer, repeated hits on
        // one target give 0.04, 0.08 and so on up to 0.20 at five layers. A new target resets to
        // one layer.
        if (攻击者.金刚拳套上次目标 == 目标)
        {
            攻击者.金刚拳套叠加层数 = Mathf.Min(金刚拳套最大叠加层数, 攻击者.金刚拳套叠加层数 + 1);
        }
        else
        {
            攻击者.金刚拳套上次目标 = 目标;
            攻击者.金刚拳套叠加层数 = 1;
        }
        return 攻击者.金刚拳套叠加层数 * Mathf.Max(0f, config.属性增伤百分比);
    }

    /// <summary>冰霜法球：对冻结、减速或定身中的目标增伤。</summary>
    public float 检查冰霜法球_增伤(character 攻击者, character 目标)
    {
        if (攻击者 == null || 目标 == null) return 0f;

        var config = 攻击者.获取副手词条("副手_冰霜法球");
        if (config == null) return 0f;

        return TalentEffectHelper.目标存在减速或定身(目标) ? Mathf.Max(0f, config.属性增伤百分比) : 0f;
    }

    /// <summary>神谕水晶：对满血目标增伤。</summary>
    public float 检查神谕水晶(character 攻击者, character 目标)
    {
        if (攻击者 == null || 目标 == null) return 0f;

        var config = 攻击者.获取副手词条("副手_神谕水晶");
        if (config == null) return 0f;

        // Uses >=, so a target above its max HP also counts as full.
        return 目标.true_hp >= 目标.true_maxHP ? Mathf.Max(0f, config.属性增伤百分比) : 0f;
    }

    /// <summary>奥术魔典：魔法技能增伤。</summary>
    public float 检查奥术魔典(character 攻击者, SkillBase 技能)
    {
        if (攻击者 == null || 技能 == null || 技能.类型 != SkillBase.技能类型.魔法) return 0f;

        var config = 攻击者.获取副手词条("副手_奥术魔典");
        if (config == null) return 0f;

        return Mathf.Max(0f, config.属性增伤百分比);
    }

    /// <summary>钢铁壁垒：降低攻击者对持有者的暴击率。</summary>
    public float 检查钢铁壁垒_暴击抵抗(character 受击者)
    {
        if (受击者 == null) return 0f;

        var config = 受击者.获取副手词条("副手_钢铁壁垒");
        if (config == null) return 0f;

        return Mathf.Max(0f, config.属性增伤百分比);
    }

    /// <summary>钢铁壁垒：机制伤害减免比例（调用方再折半）。</summary>
    public float 检查钢铁壁垒_减伤(character 受击者)
    {
        if (受击者 == null) return 0f;

        var config = 受击者.获取副手词条("副手_钢铁壁垒");
        if (config == null) return 0f;

        return Mathf.Max(0f, config.属性增伤百分比);
    }

    /// <summary>气功卷轴：施法时按概率获得若干秒伤害免疫（自定义浮点一为秒数）。</summary>
    public void 检查气功卷轴(character 施法者)
    {
        if (施法者 == null) return;

        var config = 施法者.获取副手词条("副手_气功卷轴");
        if (config == null) return;

        // Procs when Random.value is below 属性增伤百分比, so 0.2 means about a 20% chance and 0 never
        // procs.
        if (UnityEngine.Random.value >= config.属性增伤百分比) return;

        float 免疫秒数 = Mathf.Max(0f, config.自定义浮点一);
        // Max keeps an existing longer immunity rather than shortening it.
        施法者.气功卷轴免疫结束时间 = Mathf.Max(施法者.气功卷轴免疫结束时间, Time.time + 免疫秒数);
        显示词条提示(施法者, 伤害数字.伤害类型.格挡, 取本地化文本("副手_气功卷轴"));
    }

    public bool 是否气功卷轴免疫(character 角色)
    {
        return 角色 != null && Time.time < 角色.气功卷轴免疫结束时间;
    }

    /// <summary>机械臂：机械召唤技能冷却加速比例。</summary>
    public float 检查机械臂(character 释放者)
    {
        if (释放者 == null) return 0f;

        var config = 释放者.获取副手词条("副手_机械臂");
        if (config == null) return 0f;

        return Mathf.Max(0f, config.属性增伤百分比);
    }

    /// <summary>
    /// 精灵箭袋：每攻击 自定义浮点一 次，下一轮额外发射 自定义浮点二 发。
    /// </summary>
    public int 获取精灵箭袋额外子弹数(character 释放者)
    {
        if (释放者 == null) return 0;

        var config = 释放者.获取副手词条("副手_精灵箭袋");
        if (config == null) return 0;

        // With 自定义浮点一 at 3 and 自定义浮点二 at 2, attacks one and two return 0, and attack three returns
        // 2 and resets the count. The interval is at least 1, so an interval rounding to 0 or 1
        // grants extra shots on every call.
        int 间隔 = Mathf.Max(1, Mathf.RoundToInt(config.自定义浮点一));
        释放者.精灵箭袋攻击计数++;
        if (释放者.精灵箭袋攻击计数 < 间隔) return 0;

        释放者.精灵箭袋攻击计数 = 0;
        return Mathf.Max(0, Mathf.RoundToInt(config.自定义浮点二));
    }

    /// <summary>
    /// 战争号角：新一波敌人出现时吹响，持续 自定义浮点一 秒提高伤害（属性增伤百分比），之后进入冷却。
    /// </summary>
    public void 检查战争号角(character 角色)
    {
        if (角色 == null) return;

        var config = 角色.获取副手词条("副手_战争号角");
        if (config == null) return;

        // The 20 s cooldown starts when the horn triggers, so the buff duration runs inside it.
        if (Time.time < 角色.战争号角冷却结束时间) return;

        角色.战争号角增伤倍率 = Mathf.Max(0f, config.属性增伤百分比);
        角色.战争号角增伤结束时间 = Time.time + Mathf.Max(0f, config.自定义浮点一);
        角色.战争号角冷却结束时间 = Time.time + 战争号角冷却时间;
        显示词条提示(角色, 伤害数字.伤害类型.红色, 取本地化文本("副手_战争号角"));
    }

    /// <summary>
    /// 祝福香炉：回复时每秒额外回复最大生命的 属性增伤百分比（至少1点）；上限由调用方统一收口。
    /// </summary>
    public void 检查祝福香炉(character 角色)
    {
        if (角色 == null || 角色.true_hp <= 0L) return;

        var config = 角色.获取副手词条("副手_祝福香炉");
        if (config == null) return;

        // Fires at most once per second per character; calls in between do nothing.
        if (Time.time - 角色.祝福香炉上次触发时间 < 祝福香炉触发间隔) return;
        角色.祝福香炉上次触发时间 = Time.time;

        // For example, 5000 max HP at 0.01 gives 50, at least 1, then reduced by healing reduction
        // and added straight to true_hp.
        long 回复量 = System.Math.Max(1L, character.安全四舍五入到Long(角色.true_maxHP * (double)Mathf.Max(0f, config.属性增伤百分比)));
        回复量 = 角色.应用受治疗降低修正(回复量);
        角色.true_hp += 回复量;
    }

    /// <summary>圣光圣经：治疗时额外回复目标最大生命的 属性增伤百分比。</summary>
    public long 检查圣光圣经(character 治疗者, character 目标)
    {
        if (治疗者 == null || 目标 == null) return 0L;

        var config = 治疗者.获取副手词条("副手_圣光圣经");
        if (config == null) return 0L;

        // Returns the bonus only; the caller adds it to its heal. A zero or negative percentage
        // gives 0.
        return System.Math.Max(0L, character.安全四舍五入到Long(目标.true_maxHP * (double)Mathf.Max(0f, config.属性增伤百分比)));
    }

    /// <summary>灵魂灯笼：击杀敌人时收集灵魂，获得 额外获得数量 个灵魂石。</summary>
    public void 检查灵魂灯笼(character 击杀者)
    {
        if (击杀者 == null || GamePlay.Instance == null) return;

        var config = 击杀者.获取副手词条("副手_灵魂灯笼");
        if (config == null) return;

        // At least one soul stone per kill, even when 额外获得数量 is 0 or negative.
        int 数量 = Mathf.Max(1, config.额外获得数量);
        GamePlay.Instance.资源.灵魂石 += 数量;
        显示词条提示(击杀者, 伤害数字.伤害类型.紫色, "+" + 数量 + 取本地化文本("通用_灵魂石"));
    }

    /// <summary>死灵之书：亡灵召唤物的伤害与生命加成比例。</summary>
    public float 检查死灵之书(character 主人)
    {
        if (主人 == null) return 0f;

        var config = 主人.获取副手词条("副手_死灵之书");
        if (config == null) return 0f;

        return Mathf.Max(0f, config.属性增伤百分比);
    }

    /// <summary>游侠徽记：野兽召唤物的闪避率加成。</summary>
    public float 检查游侠徽记_闪避(character 主人)
    {
        if (主人 == null) return 0f;

        var config = 主人.获取副手词条("副手_游侠徽记");
        if (config == null) return 0f;

        return Mathf.Max(0f, config.属性增伤百分比);
    }
}
