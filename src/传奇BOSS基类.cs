/*
 * Base class for legendary bosses, built on Monster. One frame after Start it marks the instance
 * as a legendary boss, clears heal counts and suppression marks, applies the extreme-mode (是极境模式)
 * configuration for the current 极境档位 and caches base cooldown and move speed. Each Update runs the
 * base logic, then 刷新极境战斗强化 (rage phases at 65% and 30% HP, timed regen), then drives a shared
 * Animator for bosses other than 龙 and 小丑. Subclasses supply 执行特殊攻击, which 传奇BOSS特殊行为 calls after
 * resetting the cooldown. Subclass mechanic damage goes through 计算机制伤害, which scales with the
 * target's max HP and stacks per-player suppression marks. 开始死亡 is intercepted for extreme-mode
 * revives, and 掉落传奇装备 hands out quality-7 gear through a chain of fallbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 传奇BOSS基类 - 站撸版本
/// 支持装备压制机制 + 击杀掉落传奇装备
/// 龙/小丑/难度5(地狱S)掉落传奇套装装备
/// </summary>
public abstract class 传奇BOSS基类 : Monster
{
    #region 机制伤害参数
    /// <summary>
    /// Floor ratio passed to 计算防御后伤害 when a caller gives none; 执行击飞效果 relies on it, while 执行全屏伤害
    /// uses the higher finisher floor.
    /// </summary>
    private const float 默认机制最低伤害比例 = 0.03f;
    /// <summary>
    /// Used as the floor ratio passed to 计算防御后伤害 for finisher damage.
    /// </summary>
    private const float 终结技最低伤害比例 = 0.05f;
    /// <summary>
    /// Final multiplier on raw mechanic damage, applied after the fixed 1.35 × 0.7 step in 计算机制伤害;
    /// at 1 it changes nothing.
    /// </summary>
    private const float 传奇BOSS机制全局伤害系数 = 1f;
    #endregion

    #region 快捷参数（Inspector 可调）
    /// <summary>
    /// Cap on suppression stacks per player. At 0, 计算机制伤害 never adds marks and 获取压制增伤倍率 returns 1,
    /// so the whole mechanism is off.
    /// </summary>
    [Header("机制压制印记")]
    [Min(0)] public int 压制层数上限;

    /// <summary>
    /// Damage bonus per stack. For example, 3 stacks × 0.1 with 运行时难度压制倍率 at 1 gives a ×1.3
    /// multiplier on the next mechanic hit.
    /// </summary>
    [Range(0f, 1f)] public float 压制每层增伤;
    #endregion

    #region 攻击表现参数（Inspector 可调）
    /// <summary>
    /// 播放攻击表现 plays at most one of these clips: the swing clip at volume 0.7 when it is set,
    /// otherwise the hit clip at 0.6.
    /// </summary>
    [Header("攻击表现")]
    public AudioClip 攻击挥砍音;

    public AudioClip 攻击命中音;

    /// <summary>
    /// Spawned under 层级.Instance.子弹层 (or at the root when there is no 层级) in front of and above the
    /// boss, then destroyed after 2 seconds.
    /// </summary>
    public GameObject 攻击火花特效;
    #endregion

    // 是极境模式/已回血次数 由 锚点.cs 按难度设置
    [HideInInspector] public bool 是极境模式 = false;
    /// <summary>
    /// Counts successful heals made through the limited heal methods. It is compared against 最大回血次数
    /// and is also spent by revives when 极境替身回血消耗回血次数 is true.
    /// </summary>
    [HideInInspector] public int  当前已回血次数 = 0;
    /// <summary>
    /// Makes the "heals used up" floating text appear once per fight instead of on every blocked
    /// heal. It is cleared together with 当前已回血次数.
    /// </summary>
    private bool _回血次数耗尽已提示 = false;

    /// <summary>
    /// These keys go through 取本地化文本, so a key with no translation produces an empty prompt rather
    /// than the raw key.
    /// </summary>
    private const string 本地化Key_复活提示 = "传奇BOSS_复活提示";
    private const string 本地化Key_回血次数已用尽 = "传奇BOSS_回血次数已用尽";
    private const string 本地化Key_极境狂暴提示 = "技能_狂暴";
    private const string 本地化Key_极境开场提示 = "传奇BOSS_极境开场提示";
    private const string 本地化Key_极境狂暴一阶段提示 = "传奇BOSS_极境狂暴一阶段提示";
    private const string 本地化Key_极境狂暴二阶段提示 = "传奇BOSS_极境狂暴二阶段提示";
    private const string 本地化Key_极境再生提示 = "传奇BOSS_极境再生提示";
    /// <summary>
    /// 应用极境运行时配置 resets this to 0 before calling 极境强化初始化 and never raises it afterwards, so only
    /// that hook or outside code can enable revives; while it is 0, 尝试极境替身回血 returns false.
    /// </summary>
    [HideInInspector] public int      极境复活次数上限 = 0;
    /// <summary>
    /// Revives used in this fight. It is zeroed only when 应用极境运行时配置 runs with 重置复活计数 true.
    /// </summary>
    [HideInInspector] public int      _极境已复活次数 = 0;
    /// <summary>
    /// The tier bonus is added with +=, so a value set by 极境强化初始化 adds to it. 应用传奇难度修正 reads it to
    /// raise the special-attack frequency.
    /// </summary>
    [HideInInspector] public float    极境狂暴频率加成 = 0f;
    [HideInInspector] public float    极境全局减伤比例 = 0f;
    [HideInInspector] public float    极境狂暴冷却缩减加成 = 0f;
    [HideInInspector] public float    极境狂暴移速加成 = 0f;
    /// <summary>
    /// Fraction of true_maxHP healed per regen tick before phase and efficiency multipliers; 0
    /// turns regen off.
    /// </summary>
    [HideInInspector] public float    极境持续回血比例 = 0f;
    [HideInInspector] public float    极境持续回血间隔 = 0f;

    /// <summary>
    /// Found or added in 延迟初始化. It stays null until that frame, so an attack played before then
    /// makes no sound.
    /// </summary>
    protected AudioSource _音频;
    /// <summary>
    /// Fetched lazily. Each generic animation method re-fetches it when null and does nothing if
    /// the object has no Animator.
    /// </summary>
    protected Animator _通用传奇BOSS动画器;
    /// <summary>
    /// Tracks the running punch-scale tween so a new punch can kill it first; otherwise punches
    /// would stack on a scale already being shaken.
    /// </summary>
    private Tween _传奇缩放晃动Tween;
    /// <summary>
    /// Makes the extreme-mode intro presentation play only once after each 应用极境运行时配置.
    /// </summary>
    private bool _已播放极境开场演出 = false;
    /// <summary>
    /// Makes light attacks alternate between the 攻击1 and 攻击2 triggers.
    /// </summary>
    private bool _下次播放攻击2 = false;

    /// <summary>
    /// Animator parameter hashes are computed once and shared by all instances.
    /// </summary>
    private static readonly int 动画参数攻击1 = Animator.StringToHash("攻击1");
    private static readonly int 动画参数攻击2 = Animator.StringToHash("攻击2");
    private static readonly int 动画参数移动 = Animator.StringToHash("移动");

    /// <summary>
    /// Per-boss tuning for projectile paths and burst rings, chosen by runtime type in 获取传奇视觉签名.
    /// Multipliers of 1 and the default colours apply to any type that has no entry.
    /// </summary>
    protected struct 传奇视觉签名
    {
        public Color 主色;
        public Color 辅色;
        public float 弹道摆幅;
        public float 弹道抬升;
        public float 旋转倍率;
        public float 拖尾密度;
        public float 拖尾寿命倍率;
        public float 余晖倍率;
        public float 爆裂环倍率;
        public float 轨迹扭转;
    }

    /// <summary>传奇BOSS奖励套装名称Key（与装备.套装名称Key 对齐；如龙 → SetName_圣龙宝藏；小丑 → SetName_小丑的诡计）</summary>
    [Header("传奇BOSS展示")]
    public string 奖励套装名称Key = "";

    [Header("传奇BOSS强度倍率")]
    [Min(1f)] public float 数值强度倍率 = 1f;

    /// <summary>传奇BOSS机制伤害倍率</summary>
    [Min(1f)] public float 机制伤害倍率 = 1f;

    /// <summary>传奇BOSS机制触发频率倍率 — 与伤害倍率解耦，可单独调控技能节奏
    /// 注：更高 = 冷却更短 = 技能更频繁</summary>
    [Min(1f)] public float 机制频率倍率 = 1f;

    /// <summary>压制印记持续秒数</summary>
    [Min(1f)] public float 压制持续秒数 = 12f;

    /// <summary>
    /// Base strength for every shake this class starts; callers scale it. At 0 or below, attack
    /// shakes are skipped and 安全摄像机震动 returns early for all other callers.
    /// </summary>
    public float 攻击摄像机震动 = 0.15f;
    /// <summary>
    /// Punch strength for 播放攻击表现; 0 or below disables the punch.
    /// </summary>
    public float 攻击缩放晃动 = 0.12f;

    /// <summary>玩家身上的压制状态记录</summary>
    private struct 压制状态
    {
        /// <summary>
        /// An entry whose 过期时间 has passed counts as zero stacks; 施加压制标记 restarts the count from 0
        /// instead of adding to it.
        /// </summary>
        public int 层数;
        public float 过期时间;
    }

    /// <summary>
    /// Keyed by the target character's GetInstanceID. It is cleared on initialization, on reset and
    /// in 清理传奇BOSS残余效果, and pruned lazily by 清理过期压制标记.
    /// </summary>
    private readonly Dictionary<int, 压制状态> _压制状态表 = new Dictionary<int, 压制状态>();

    #region 传奇装备掉落配置
    /// <summary>传奇装备掉落池 - 可选填写，为空时自动使用掉率配置中的传奇套装池</summary>
    [Header("传奇掉落")]
    public List<GameObject> 传奇掉落装备池 = new List<GameObject>();
    /// <summary>传奇装备掉落数量（默认1个）</summary>
    [Min(1)] public int 传奇装备掉落数量 = 1;
    #endregion

    #region 回血限制
    /// <summary>传奇BOSS战斗中最多可回血次数（每场重置）</summary>
    [Header("回血限制")]
    [Min(1)] public int 最大回血次数 = 3;
    #endregion

    #region 传奇BOSS难度系统
    /// <summary>选择难度（1~5）</summary>
    [HideInInspector] public int 选择难度 = 1;
    /// <summary>极境等级</summary>
    [HideInInspector] public int 极境等级 = 1600;
    /// <summary>极境档位（1~10）</summary>
    [HideInInspector] public int 极境档位 = 1;
    /// <summary>运行时机制伤害倍率</summary>
    [HideInInspector] public float 运行时难度机制伤害倍率 = 1f;
    /// <summary>运行时机制触发频率倍率 - 与伤害倍率解耦</summary>
    [HideInInspector] public float 运行时难度机制频率倍率 = 1f;
    /// <summary>运行时压制增伤倍率</summary>
    [HideInInspector] public float 运行时难度压制倍率 = 1f;
    /// <summary>极境复活回血比例（仅极境 BOSS 生效；复活时 true_maxHP × 此比例 → true_hp）</summary>
    [HideInInspector] public float 极境复活回血比例 = 0.2f;
    /// <summary>极境持续回血触发阈值（生命比例低于此值才开始持续回血）</summary>
    [HideInInspector] public float 极境持续回血触发阈值 = 1f;
    #endregion

    /// <summary>
    /// A value of -1 means no base cooldown reduction has been cached yet; 恢复极境基础战斗属性 skips the
    /// field until it is cached.
    /// </summary>
    private float _极境基础冷却缩减 = -1f;
    /// <summary>
    /// 0.25 or below counts as not cached: 刷新极境战斗强化 re-caches, and restore leaves speeds untouched
    /// while the value is -1.
    /// </summary>
    private float _极境基础移动速度 = -1f;
    /// <summary>
    /// -1 means the regen timer is not armed. The first eligible frame arms it instead of healing
    /// at once.
    /// </summary>
    private float _极境下次持续回血时间 = -1f;
    /// <summary>
    /// -1 means no extreme phase is applied. The change to -1 on leaving extreme mode or dying
    /// triggers a single restore of base stats, and phase rises are detected against this value.
    /// </summary>
    private int _极境当前狂暴阶段 = -1;
    /// <summary>
    /// Set when a special attack is deferred because the boss is mid-attack. The next call then
    /// runs the attack instead of deferring again.
    /// </summary>
    private bool _特殊行为已推迟;

    /// <summary>
    /// Hides the base static with the same name. When legendary-boss shake is disabled in settings,
    /// it stops any shake on the main camera and puts the camera back at its recorded base
    /// position.
    /// </summary>
    public static new void 同步全局震屏设置()
    {
        if (设置UI.传奇BOSS震动已禁用)
        {
            Camera mainCamera = Camera.main;
            if (mainCamera != null)
            {
                停止传奇BOSS屏幕震动(mainCamera.transform);
            }
        }
    }

    private static void 停止传奇BOSS屏幕震动(Transform 摄像机变换)
    {
        if (摄像机变换 == null)
        {
            return;
        }
        // DOKill ends every tween on the camera transform, not only shakes. Their OnKill callbacks
        // also reset the position to the base captured when they started.
        摄像机变换.DOKill();
        // The position is restored only when the recorded base belongs to this same camera; a base
        // from another camera would be meaningless here.
        if (_摄像机震动目标 == 摄像机变换 && _已记录摄像机基准)
        {
            摄像机变换.localPosition = _摄像机震动基准;
        }
        _已记录摄像机基准 = false;
        // Leaves this camera as the target with no base recorded, so the next shake reads its
        // current position afresh.
        _摄像机震动目标 = 摄像机变换;
    }
    #region 抽象/虚方法
    /// <summary>
    /// Called by 传奇BOSS特殊行为 after it has reset 下次特殊行为时间 and cleared the deferral flag; subclasses
    /// put their skill logic here.
    /// </summary>
    protected abstract void 执行特殊攻击();

    /// <summary>
    /// When true, the extreme regen in 刷新极境战斗强化 goes through 回复传奇BOSS生命 and uses up heal counts
    /// like any other heal.
    /// </summary>
    protected virtual bool 无次数限制回血仍受次数限制 => false;
    /// <summary>
    /// When true, a revive needs 当前已回血次数 below 最大回血次数 and then increments it.
    /// </summary>
    protected virtual bool 极境替身回血消耗回血次数 => false;
    /// <summary>
    /// Multiplies every heal amount. For example, healing 10% of 1,000,000 gives round(100,000 ×
    /// 0.9) = 90,000.
    /// </summary>
    protected virtual float 回血效率倍率 => 0.9f;

    public override void Start()
    {
        base.Start();
        // Initialization is postponed by one frame through the coroutine, so external setup made
        // after spawn (such as the difficulty fields) is already in place.
        StartCoroutine(延迟初始化());
    }

    private IEnumerator 延迟初始化()
    {
        yield return null;
        // If 是传奇BOSS is already true, the coroutine exits without any of the setup below,
        // including the AudioSource and Animator lookups.
        if (是传奇BOSS)
        {
            yield break;
        }
        // Marks the boss legendary unless 外域管理 reports it as a 古神墓地 spawn. A second frame-delayed
        // start then exits at the check above.
        是传奇BOSS = !外域管理.是古神墓地刷怪BOSS(this);
        _压制状态表.Clear();
        当前已回血次数 = 0;
        _回血次数耗尽已提示 = false;
        // The order matters: on the first run the base stats are still -1, so the restore inside
        // this call does nothing, and the cache below then records the starting cooldown and
        // speed.
        应用极境运行时配置();
        缓存极境基础战斗属性();
        _音频 = GetComponent<AudioSource>();
        if (_音频 == null) _音频 = gameObject.AddComponent<AudioSource>();
        // 声音.配置音效源 prepares the source, whether it was found or just added, before 播放攻击表现 uses it.
        声音.配置音效源(_音频);

        _通用传奇BOSS动画器 = GetComponent<Animator>();
    }

    /// <summary>
    /// 极境强化初始化钩子 - 子类可重写以配置各自的极境独有机制强度
    /// 调用时机：应用极境运行时配置 开始
    /// </summary>
    protected virtual void 极境强化初始化()
    {
        // 默认无机制强化，由子类覆盖
    }

    /// <summary>
    /// 复活回血后的技能重置钩子 - 子类可重写
    /// 调用时机：尝试极境替身回血 成功之后
    /// </summary>
    protected virtual void 极境替身回血后处理()
    {
        // Makes the boss act soon after a revive: the next special cooldown is capped at 1.2 s,
        // and a value of 0 or less becomes 1.2. For example, 4.0 becomes 1.2, and 0.8 stays 0.8.
        下次特殊行为时间 = Mathf.Min(下次特殊行为时间 <= 0f ? 1.2f : 下次特殊行为时间, 1.2f);
    }

    /// <summary>
    /// Default hooks: no bullet is intercepted and incoming damage is multiplied by 1. Subclasses
    /// override them for shields or weak points.
    /// </summary>
    public virtual bool 尝试拦截受击子弹(子弹Base 子弹, character 攻击者) => false;
    public virtual float 获取额外受击伤害倍率(子弹Base 子弹, character 攻击者) => 1f;

    /// <summary>
    /// 应用极境运行时配置
    /// 非极境：所有极境机制置0
    /// 极境：按极境档位（1~10）计算减伤、狂暴、复活回血、持续回血等参数
    /// </summary>
    public void 应用极境运行时配置(bool 重置复活计数 = true)
    {
        // Passing false keeps the revives already used, so the configuration can be reapplied
        // mid-fight without granting fresh revives.
        if (重置复活计数) _极境已复活次数 = 0;

        // 默认全部置0（难度1~5 无特殊机制）
        极境复活次数上限 = 0;
        极境狂暴频率加成 = 0f;
        极境全局减伤比例 = 0f;
        极境狂暴冷却缩减加成 = 0f;
        极境狂暴移速加成 = 0f;
        极境复活回血比例 = 0.2f;
        极境持续回血比例 = 0f;
        极境持续回血间隔 = 0f;
        极境持续回血触发阈值 = 1f;
        _极境当前狂暴阶段 = -1;
        _极境下次持续回血时间 = -1f;
        // Crit resistance is cleared first and set again only in extreme mode, so a non-extreme
        // boss ends with 0.
        true_爆抗 = 0f;

        if (是极境模式)
        {
            // 子类机制强化
            极境强化初始化();

            // Tiers outside 1–10 are clamped, so tier 0 behaves as 1 and tier 15 as 10.
            int 档位 = Mathf.Clamp(极境档位, 1, 10);

            // Worked example for tier 5: damage reduction 0.12 + 4 × 0.0255 = 0.222; rage cooldown
            // bonus 0.164; rage speed bonus 0.168; revive ratio (0.35 + 0.12) × 0.7 = 0.329; regen
            // ratio (0.05 + 0.034) × 0.7 = 0.0588; regen interval 11 − 2.4 = 8.6 s; frequency
            // bonus 0.822.
            极境全局减伤比例   = Mathf.Clamp01(0.12f + (档位 - 1) * 0.0255f);
            极境狂暴冷却缩减加成 = Mathf.Clamp(0.08f + (档位 - 1) * 0.021f, 0.08f, 0.32f);
            极境狂暴移速加成   = Mathf.Clamp(0.1f + (档位 - 1) * 0.017f, 0.1f, 0.28f);
            极境复活回血比例   = Mathf.Clamp((0.35f + (档位 - 1) * 0.03f) * 0.7f, 0.245f, 0.455f);
            极境持续回血比例   = Mathf.Clamp((0.05f + (档位 - 1) * 0.0085f) * 0.7f, 0.035f, 0.098f);
            极境持续回血间隔   = Mathf.Clamp(11f - (档位 - 1) * 0.6f, 5f, 11f);
            极境持续回血触发阈值 = 0.75f;            // 血量 < 75% 时开始持续回血
            极境狂暴频率加成   += Mathf.Clamp(0.55f + (档位 - 1) * 0.068f, 0.55f, 1.3f);

            // The first regen tick can come one full interval after the configuration is applied,
            // at the earliest.
            _极境下次持续回血时间 = UnityEngine.Time.time + 极境持续回血间隔;
            _已播放极境开场演出 = false;

            // For example, tier 5 gives 0.3 and tier 10 gives 0.6.
            true_爆抗 = Mathf.Clamp01(档位 * 0.06f);
        }
        else
        {
            // Outside extreme mode, any rage-modified cooldown or speed goes back to the cached
            // base values.
            恢复极境基础战斗属性();
            _已播放极境开场演出 = false;
        }
    }

    /// <summary>
    /// 重置传奇 BOSS 运行时状态
    /// </summary>
    public void 重置传奇BOSS运行时状态()
    {
        if (_传奇缩放晃动Tween != null)
        {
            // Killing with complete=false still fires the tween's OnKill, which puts the standard
            // scale back and clears the field.
            _传奇缩放晃动Tween.Kill(false);
            _传奇缩放晃动Tween = null;
        }
        _压制状态表.Clear();
        当前已回血次数 = 0;
        _回血次数耗尽已提示 = false;
        _下次播放攻击2 = false;
        _已播放极境开场演出 = false;
        // Runs last so the revive counter and every derived extreme value are recomputed after the
        // per-fight state above is cleared.
        应用极境运行时配置(true); // 重置复活计数 + 所有衍生值（复活回血比例等）
    }

    public override void OnEnable()
    {
        // The BOSS type is set before base.OnEnable runs.
        类型 = character.角色类型.BOSS;
        base.OnEnable();
        // The cache only replaces values that are unset or lower. For a non-extreme boss, the
        // restore then writes those base values back to the live fields.
        缓存极境基础战斗属性();
        if (!是极境模式) 恢复极境基础战斗属性();
    }

    /// <summary>传奇BOSS免疫秒杀/斩杀与处决</summary>
    public override bool 免疫秒杀与处决 => true;

    #endregion

    #region 击杀逻辑
    public override void Update()
    {
        // Order each frame: base behaviour, then extreme rage/regen, which may rewrite cooldown
        // and speed, then the movement animation flag.
        base.Update();
        刷新极境战斗强化();
        刷新通用传奇BOSS动画();
    }

    public override void OnDestroy()
    {
        if (_传奇缩放晃动Tween != null)
        {
            _传奇缩放晃动Tween.Kill(false);
            _传奇缩放晃动Tween = null;
        }

        // Ends any remaining tweens that target this transform or game object, without completing
        // them, before the base destroy runs.
        DOTween.Kill(transform, false);
        DOTween.Kill(gameObject, false);
        // Stops coroutines, clears suppression marks, ends debuffs this boss placed on players and
        // destroys the boss's child objects.
        清理传奇BOSS残余效果();

        base.OnDestroy();
    }

    protected bool 尝试极境替身回血()
    {
        // A revive needs extreme mode, a revive cap above 0, revives left and true_hp at 0 or
        // below. A living boss is never "revived".
        if (!是极境模式 || 极境复活次数上限 <= 0) return false;
        if (_极境已复活次数 >= 极境复活次数上限) return false;
        if (true_hp > 0L) return false;

        // Only when revives consume heal counts: with no heals left, the revive is refused and the
        // boss is allowed to die, and the exhausted message shows once.
        if (极境替身回血消耗回血次数 && 当前已回血次数 >= 最大回血次数)
        {
            if (GamePlay.Instance != null && !_回血次数耗尽已提示)
            {
                GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.普通, 取本地化文本(本地化Key_回血次数已用尽));
                _回血次数耗尽已提示 = true;
            }
            return false;
        }

        _极境已复活次数++;
        // Revive HP is true_maxHP × max(0.2, 极境复活回血比例), at least 1. For example, 2,000,000 × 0.329
        // gives 658,000.
        true_hp = Math.Max(1L, character.安全四舍五入到Long(true_maxHP * Mathf.Max(0.2f, 极境复活回血比例)));
        if (极境替身回血消耗回血次数) 当前已回血次数++;
        // Copies the restored true_hp into hp, clamped to the current maximum, so both health
        // values agree.
        同步传奇BOSS当前层生命();

        // Puts the boss back into a state that can act: idle, behaviour allowed, physics velocity
        // zeroed and combat behaviour reset, so a death in progress does not carry over.
        状态 = 角色状态.闲置;
        允许行为 = true;
        if (rb == null) rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }
        重置战斗行为状态(true);
        播放极境史诗演出(取本地化文本(本地化Key_复活提示), new Color(1f, 0.82f, 0.22f, 1f), new Color(1f, 0.45f, 0.15f, 1f), 1.3f, 0.45f);
        transform.DOPunchScale(Vector3.one * 0.4f, 0.5f, 8, 1f);
        极境替身回血后处理();
        return true;
    }

    /// <summary>
    /// 开始死亡 - 仍有生命时忽略；极境BOSS先尝试替身回血
    /// </summary>
    public override void 开始死亡()
    {
        // Death requests while effective HP is still positive are ignored.
        if (获取有效当前生命() > 0L)
        {
            return;
        }

        // A successful revive consumes the death request; otherwise the normal death flow runs.
        if (尝试极境替身回血()) return;

        base.开始死亡();
    }

    /// <summary>取本地化文本 - 无翻译时返回空字符串</summary>
    protected static string 取本地化文本(string key)
    {
        // Any result that is empty or equal to the key itself counts as untranslated, so callers
        // get string.Empty instead of the raw key.
        string 实际翻译 = I2.Loc.LocalizationManager.GetTranslation(key, true);
        if (!string.IsNullOrEmpty(实际翻译) && 实际翻译 != key)
            return 实际翻译;
        return string.Empty;
    }

    /// <summary>格式化回血次数文本：「实际回复 (当前次数/最大次数)」。</summary>
    protected static string 格式化回血次数文本(long 实际回复量, int 当前回血次数, int 最大回血次数)
    {
        // For example, (90000, 2, 3) produces "90000 (2/3)".
        return string.Format("{0} ({1}/{2})", 实际回复量, 当前回血次数, 最大回血次数);
    }

    /// <summary>
    /// 缓存/刷新极境基础战斗属性 — 始终保留最高基础值
    /// </summary>
    private void 缓存极境基础战斗属性()
    {
        float 当前冷却缩减 = Mathf.Max(0f, true_冷却缩减);
        // The cache only grows: a value counts as new when nothing is cached yet or when it beats
        // the cached value by more than 0.001. A temporary drop never lowers the stored base.
        if (_极境基础冷却缩减 < 0f || 当前冷却缩减 > _极境基础冷却缩减 + 0.001f)
            _极境基础冷却缩减 = 当前冷却缩减;

        // Move speeds at or below 0.25 are treated as unset and replaced by 1.6. The cached speed
        // is only raised when the new value beats it by more than 0.05.
        float 当前移动速度 = Mathf.Max(true_移动速度, Mathf.Max(移动速度, 速度记录));
        if (当前移动速度 <= 0.25f) 当前移动速度 = Mathf.Max(当前移动速度, 1.6f);
        if (_极境基础移动速度 <= 0.25f || 当前移动速度 > _极境基础移动速度 + 0.05f)
            _极境基础移动速度 = Mathf.Max(0.25f, 当前移动速度);
    }

    /// <summary>恢复极境基础战斗属性</summary>
    private void 恢复极境基础战斗属性()
    {
        // Each field is restored only if it has been cached, so restoring before the first cache
        // is a no-op.
        if (_极境基础冷却缩减 >= 0f) true_冷却缩减 = _极境基础冷却缩减;
        if (_极境基础移动速度 > 0f)
        {
            // All three speed fields get the same base value, so none of them keeps a rage-boosted
            // value.
            true_移动速度 = _极境基础移动速度;
            移动速度 = _极境基础移动速度;
            速度记录 = _极境基础移动速度;
        }
    }

    private void 同步传奇BOSS当前层生命()
    {
        // hp is clamped into [0, maxhp]; when maxhp is not positive, true_maxHP (at least 1) is
        // used as the upper bound instead.
        long 最大值 = maxhp > 0L ? maxhp : Math.Max(1L, true_maxHP);
        hp = character.ClampLong(true_hp, 0L, 最大值);
    }

    /// <summary>获取极境当前所处的狂暴阶段（0/1/2）</summary>
    private int 获取极境狂暴阶段()
    {
        // Phase 0 above 65% HP, phase 1 from 65% down to just above 30%, phase 2 at 30% and below.
        // The bounds are inclusive, so exactly 65% is phase 1 and exactly 30% is phase 2. Outside
        // extreme mode, or with no HP, the phase is 0.
        if (!是极境模式 || true_maxHP <= 0L || true_hp <= 0L) return 0;
        float 血百分比 = (float)true_hp / true_maxHP;
        if (血百分比 <= 0.3f) return 2;
        if (血百分比 <= 0.65f) return 1;
        return 0;
    }

    private void 刷新极境战斗强化()
    {
        // When extreme mode ends or the boss dies, base stats are restored once; the -1 marker
        // keeps later frames from restoring again.
        if (!是极境模式 || 状态 == 角色状态.死亡)
        {
            if (_极境当前狂暴阶段 != -1)
            {
                _极境当前狂暴阶段 = -1;
                恢复极境基础战斗属性();
            }
            return;
        }

        if (!_已播放极境开场演出)
        {
            _已播放极境开场演出 = true;
            播放极境史诗演出(取本地化文本(本地化Key_极境开场提示), new Color(1f, 0.32f, 0.18f, 1f), new Color(1f, 0.82f, 0.3f, 1f), 1.55f, 0.55f);
        }

        // Re-caches if the base values were never recorded, so the rage formulas below never build
        // on the -1 sentinels.
        if (_极境基础冷却缩减 < 0f || _极境基础移动速度 <= 0.25f) 缓存极境基础战斗属性();

        int 当前阶段 = 获取极境狂暴阶段();
        // Phase 1 applies 55% of the rage bonuses and phase 2 all of them. Example: base cooldown
        // reduction 0.1, bonus 0.164, phase 1 → 0.1 + 0.164 × 0.55 = 0.1902, and the result is
        // capped at 0.7.
        float 狂暴强度 = 当前阶段 == 0 ? 0f : 当前阶段 == 1 ? 0.55f : 1f;
        true_冷却缩减 = Mathf.Clamp(_极境基础冷却缩减 + 极境狂暴冷却缩减加成 * 狂暴强度, 0f, 0.7f);

        // For example, base speed 1.6 with bonus 0.168 in phase 2 → 1.6 × 1.168 = 1.8688. The
        // result is floored at 0.05 and written to all three speed fields.
        float 狂暴移速 = _极境基础移动速度 * (1f + 极境狂暴移速加成 * 狂暴强度);
        true_移动速度 = Mathf.Max(0.05f, 狂暴移速);
        移动速度 = true_移动速度;
        速度记录 = true_移动速度;

        // Presentation and cooldown cuts fire only when the phase rises. If regen lifts the boss
        // back to a lower phase, the stored phase drops too, so crossing the threshold again
        // replays them.
        if (当前阶段 > _极境当前狂暴阶段)
        {
            if (当前阶段 > 0)
            {
                string 提示文本 = 当前阶段 >= 2 ? 取本地化文本(本地化Key_极境狂暴二阶段提示) : 取本地化文本(本地化Key_极境狂暴一阶段提示);
                Color 主色 = 当前阶段 >= 2 ? new Color(1f, 0.18f, 0.12f, 1f) : new Color(1f, 0.45f, 0.18f, 1f);
                Color 辅色 = 当前阶段 >= 2 ? new Color(1f, 0.8f, 0.4f, 1f) : new Color(1f, 0.95f, 0.55f, 1f);
                播放极境史诗演出(提示文本, 主色, 辅色, 当前阶段 >= 2 ? 1.6f : 1.2f, 当前阶段 >= 2 ? 0.52f : 0.38f);
            }
            // On entering phase 2, the next special is capped at 1 s, and 特殊行为计时器 is moved up to
            // at least 85% of that value.
            if (当前阶段 >= 2)
            {
                下次特殊行为时间 = Mathf.Min(下次特殊行为时间 <= 0f ? 1f : 下次特殊行为时间, 1f);
                特殊行为计时器 = Mathf.Max(特殊行为计时器, 下次特殊行为时间 * 0.85f);
            }
        }

        _极境当前狂暴阶段 = 当前阶段;

        // Outside extreme mode the regen ratio and interval are 0, so the method stops here.
        if (极境持续回血比例 <= 0f || 极境持续回血间隔 <= 0f)
        {
            return;
        }
        // Regen needs a living boss at or below the threshold and not at full HP. Exactly 75%
        // still qualifies, because only a ratio above the threshold exits.
        if (true_maxHP <= 0L || true_hp <= 0L || (float)true_hp / true_maxHP > 极境持续回血触发阈值 || true_hp >= true_maxHP)
        {
            return;
        }
        // An unarmed timer is armed for one interval from now, so regen never fires on the first
        // eligible frame.
        if (_极境下次持续回血时间 < 0f)
        {
            _极境下次持续回血时间 = UnityEngine.Time.time + 极境持续回血间隔;
            return;
        }
        if (UnityEngine.Time.time < _极境下次持续回血时间)
        {
            return;
        }

        // The heal ratio grows with the phase (×1.2, ×1.5). For tier 5 in phase 2: 0.0588 × 1.5 =
        // 0.0882 of max HP, then × 回血效率倍率. The heal's own text is suppressed because the regen
        // presentation shows its own.
        long 持续回复量 = 回复传奇BOSS生命_无次数限制(极境持续回血比例 * (当前阶段 == 1 ? 1.2f : 当前阶段 == 2 ? 1.5f : 1f), false);
        if (持续回复量 > 0L)
        {
            播放极境再生演出(持续回复量, 当前阶段);
        }
        // The next tick comes sooner in rage: at tier 5, 8.6 s becomes about 7.05 s in phase 1 and
        // 5.59 s in phase 2.
        _极境下次持续回血时间 = UnityEngine.Time.time + 极境持续回血间隔 * (当前阶段 == 1 ? 0.82f : 当前阶段 == 2 ? 0.65f : 1f);
    }

    /// <summary>
    /// Shared big-moment presentation: crit-style floating text, three affix effects and a ring 0.4
    /// above the boss, plus a shake and a punch scaled by 特效倍率.
    /// </summary>
    protected void 播放极境史诗演出(string 文本, Color 主色, Color 辅色, float 特效倍率, float 震动时长)
    {
        Vector3 特效位置 = transform.position + Vector3.up * 0.4f;
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(特效位置, 伤害数字.伤害类型.暴击, 文本);
        }

        AffixVFXHelper.播放末日审判特效(特效位置);
        AffixVFXHelper.播放超级暴击特效(特效位置);
        AffixVFXHelper.播放不屈意志特效(特效位置);
        AffixVFXHelper.播放圆环扩散特效(特效位置, new Color(主色.r, 主色.g, 主色.b, 0.7f), new Color(辅色.r, 辅色.g, 辅色.b, 0f), 0.18f * 特效倍率, 1.35f * 特效倍率, 0.58f, 26);
        // Shake strength is 攻击摄像机震动 × Lerp(1.8, 2.8, 特效倍率 / 1.6). For example, 1.3 gives t ≈ 0.81,
        // a factor of about 2.61, and 0.39 at the default 0.15; Lerp clamps t, so multipliers of
        // 1.6 and above give 2.8.
        安全摄像机震动(Mathf.Max(0.22f, 震动时长), 攻击摄像机震动 * Mathf.Lerp(1.8f, 2.8f, 特效倍率 / 1.6f), 28);
        安全传奇BOSS缩放晃动(Vector3.one * 0.28f * 特效倍率, 0.28f, 8, 0.9f);
    }

    private void 播放极境再生演出(long 实际回复, int 当前阶段)
    {
        Vector3 特效位置 = transform.position + Vector3.up * 0.35f;
        AffixVFXHelper.播放复活触发特效(特效位置);
        AffixVFXHelper.播放治疗触发特效(特效位置, 实际回复);
        // Phase 2 makes the ring more opaque, larger and longer-lasting than phases 0 and 1.
        AffixVFXHelper.播放圆环扩散特效(特效位置, new Color(0.3f, 1f, 0.45f, 当前阶段 >= 2 ? 0.9f : 0.7f), new Color(1f, 0.92f, 0.35f, 0f), 0.12f, 当前阶段 >= 2 ? 1.15f : 0.9f, 当前阶段 >= 2 ? 0.7f : 0.55f, 27);
        if (GamePlay.Instance != null)
        {
            string 飞字文本 = $"{取本地化文本(本地化Key_极境再生提示)} +{实际回复}";
            GamePlay.Instance.发射飞字(特效位置, 伤害数字.伤害类型.治疗, 飞字文本);
        }
        // Only phase-2 regen shakes the camera; this still goes through the shared 1.5 s shake
        // gap.
        if (当前阶段 >= 2)
        {
            安全摄像机震动(0.24f, 攻击摄像机震动 * 1.4f, 24);
        }
    }

    /// <summary>清理传奇 BOSS 残余视觉/Debuff —— 死亡/销毁时收口</summary>
    private void 清理传奇BOSS残余效果()
    {
        // Stops this component's coroutines before anything else is cleared.
        StopAllCoroutines();
        _压制状态表.Clear();

        if (层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            // Every object under the player layer that has a character component is checked, so
            // debuffs this boss left on any player are ended.
            foreach (Transform child in 层级.Instance.玩家层)
            {
                character ch = child.GetComponent<character>();
                if (ch != null)
                {
                    清理玩家身上由当前传奇BOSS创建的Debuff(ch);
                }
            }
        }

        // Destroys every child of the boss, such as effects parented to it. Walking from the last
        // index keeps each index valid while iterating.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child == null || child.gameObject == null) continue;
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// 只清当前 BOSS 自己创建的 Buff（释放角色 == this），不误伤其他来源的 Debuff
    /// </summary>
    private void 清理玩家身上由当前传奇BOSS创建的Debuff(character 玩家)
    {
        if (玩家 == null || 玩家.debuff == null) return;
        // Walks the debuff container from the end, so recycling the current child cannot shift the
        // children not yet visited.
        for (int i = 玩家.debuff.childCount - 1; i >= 0; i--)
        {
            Transform 孩子 = 玩家.debuff.GetChild(i);
            if (孩子 == null) continue;
            Buff 载体 = 孩子.GetComponent<Buff>();
            if (载体 == null) continue;
            if (载体.释放角色 != this) continue; // 只清当前 BOSS 创建的 Debuff
            // Ends and recycles the buff object through the buff itself, instead of destroying the
            // object directly.
            载体.结束并回收();
        }
    }

    /// <summary>
    /// Virtual opt-out: 龙 and 小丑 return false, and every generic animation method then does
    /// nothing.
    /// </summary>
    protected virtual bool 使用通用传奇BOSS动画驱动()
    {
        // 龙/小丑各自有专门动画脚本,不覆盖!
        return !(this is 传奇BOSS_龙) && !(this is 传奇BOSS_小丑);
    }

    protected void 开始通用传奇技能演出()
    {
        if (!使用通用传奇BOSS动画驱动()) return;
        if (_通用传奇BOSS动画器 == null) _通用传奇BOSS动画器 = GetComponent<Animator>();
        if (_通用传奇BOSS动画器 == null) return;
        // Movement is switched off before the attack trigger so the skill animation is not blended
        // with walking.
        _通用传奇BOSS动画器.SetBool(动画参数移动, false);
        触发通用攻击动画();
    }

    protected void 结束通用传奇技能演出()
    {
        if (!使用通用传奇BOSS动画驱动()) return;
        if (_通用传奇BOSS动画器 == null) _通用传奇BOSS动画器 = GetComponent<Animator>();
        if (_通用传奇BOSS动画器 == null) return;
        // Clears the movement flag only; 刷新通用传奇BOSS动画 sets it again on the next frame if the boss
        // is moving.
        _通用传奇BOSS动画器.SetBool(动画参数移动, false);
    }

    protected void 触发通用攻击动画(bool 重击 = false)
    {
        if (!使用通用传奇BOSS动画驱动()) return;
        if (_通用传奇BOSS动画器 == null) _通用传奇BOSS动画器 = GetComponent<Animator>();
        if (_通用传奇BOSS动画器 == null) return;
        // Both triggers are reset first, so a trigger still pending from an earlier call cannot
        // fire after the new one.
        _通用传奇BOSS动画器.ResetTrigger(动画参数攻击1);
        _通用传奇BOSS动画器.ResetTrigger(动画参数攻击2);

        // Heavy attacks always use 攻击2 and leave the alternation unchanged; light attacks
        // alternate 攻击1, 攻击2, 攻击1, …
        int 动画参数 = 重击
            ? 动画参数攻击2
            : (_下次播放攻击2 ? 动画参数攻击2 : 动画参数攻击1);
        _通用传奇BOSS动画器.SetTrigger(动画参数);

        if (!重击)
        {
            _下次播放攻击2 = !_下次播放攻击2;
        }
    }

    protected void 刷新通用传奇BOSS动画()
    {
        if (!使用通用传奇BOSS动画驱动()) return;
        if (_通用传奇BOSS动画器 == null) _通用传奇BOSS动画器 = GetComponent<Animator>();
        if (_通用传奇BOSS动画器 == null) return;
        // Moving means: state is 移动, behaviour is allowed, and there is a target, or 实际在移动 is
        // true, or horizontal velocity exceeds 0.05.
        bool 移动中 = 状态 == 角色状态.移动 && 允许行为 && (目标 != null || 实际在移动 || (rb != null && Mathf.Abs(rb.linearVelocity.x) > 0.05f));
        _通用传奇BOSS动画器.SetBool(动画参数移动, 移动中);
    }

    /// <summary>
    /// Purely visual: spawns a drop object showing the item icon (quality clamped to 1–7) at the
    /// drop point and moves it to the 锚点 position in 1 s, using its RectTransform position when it
    /// has one. It is destroyed on arrival, and any exception is swallowed.
    /// </summary>
    private void 播放入包飞行动画(装备掉率配置 掉率, Sprite 图标, int 品质, Vector3 起点)
    {
        if (掉率 == null || 掉率.掉落物预制体 == null || 图标 == null || GamePlay.Instance == null || GamePlay.Instance.锚点 == null)
        {
            return;
        }

        try
        {
            GameObject 动画物 = UnityEngine.Object.Instantiate(掉率.掉落物预制体, 掉率.transform);
            if (动画物 == null)
            {
                return;
            }

            动画物.transform.position = 起点;
            掉落物 动画掉落物 = 动画物.GetComponent<掉落物>();
            if (动画掉落物 == null)
            {
                UnityEngine.Object.Destroy(动画物);
                return;
            }

            动画掉落物.初始化资源掉落物(图标, Mathf.Clamp(品质, 1, 7));
            Vector3 目标位置 = GamePlay.Instance.锚点.transform.position;
            RectTransform 背包图标 = GamePlay.Instance.锚点.GetComponent<RectTransform>();
            if (背包图标 != null)
            {
                目标位置 = 背包图标.position;
            }
            动画掉落物.移动到(目标位置, 1f, () =>
            {
                if (动画物 != null && 动画物.activeInHierarchy)
                {
                    UnityEngine.Object.Destroy(动画物);
                }
            });
        }
        catch (Exception)
        {
        }
    }

    protected override void 传奇BOSS特殊行为()
    {
        // With no max HP or a dead boss, the special is skipped entirely, including the cooldown
        // reset below.
        if (true_maxHP <= 0L || 状态 == 角色状态.死亡)
        {
            return;
        }

        // While attacking, the next special is held back once: clamped to 0.18–0.35 s and the
        // timer moved to 85% of it, so it runs soon after, attacking or not. The clown is exempt.
        if (状态 == 角色状态.攻击 && !(this is 传奇BOSS_小丑) && !_特殊行为已推迟)
        {
            _特殊行为已推迟 = true;
            下次特殊行为时间 = Mathf.Min(Mathf.Max(0.18f, 下次特殊行为时间), 0.35f);
            特殊行为计时器 = Mathf.Max(特殊行为计时器, 下次特殊行为时间 * 0.85f);
            return;
        }

        // Cooldown bands by HP: the base is 6 s normally, 4.2 s in extreme mode and 3.2 s for an
        // extreme 龙. Example: a non-extreme boss at 25% HP gets 6 × 0.6 = 3.6 s; an extreme boss
        // above 30% gets 4.2 × 0.8 = 3.36 s.
        float 生命比例 = (float)true_hp / true_maxHP;
        float 冷却基数 = 是极境模式 ? 4.2f : 6f;
        if (是极境模式 && this is 传奇BOSS_龙)
        {
            冷却基数 = 3.2f;
        }

        // The lowest band uses 0.05 HP, giving 0.3 of the base cooldown.
        if (生命比例 <= 0.05f)
        {
            下次特殊行为时间 = 冷却基数 * 0.3f;
        }
        else if (生命比例 <= 0.15f)
        {
            下次特殊行为时间 = 冷却基数 * 0.4f;
        }
        else if (生命比例 <= 0.3f)
        {
            下次特殊行为时间 = 冷却基数 * 0.6f;
        }
        else
        {
            下次特殊行为时间 = 冷却基数 * 0.8f;
        }

        // The cooldown is divided by the combined frequency (floored at 0.2) and floored at 0.1 s.
        // For example, 3.6 / (1 × 1.822) ≈ 1.98 s.
        float 频率系数 = Mathf.Max(0.2f, 机制频率倍率 * 运行时难度机制频率倍率);
        下次特殊行为时间 = Mathf.Max(0.1f, 下次特殊行为时间 / 频率系数);

        // Clears the deferral so the next special that arrives mid-attack can be held back again.
        _特殊行为已推迟 = false;
        执行特殊攻击();
    }

    protected Vector3 获取玩家中心位置()
    {
        // Reads 层级.Instance without a null check. An empty or missing player layer returns
        // Vector3.zero.
        Transform 玩家层 = 层级.Instance.玩家层;
        if (玩家层 == null || 玩家层.childCount == 0)
        {
            return Vector3.zero;
        }
        Vector3 有效坐标总和 = Vector3.zero;
        int 有效玩家数 = 0;
        foreach (Transform 玩家 in 玩家层)
        {
            character charComp = 玩家.GetComponent<character>();
            if (charComp != null && charComp.允许行为)
            {
                // Averages the local positions of players that are allowed to act. If none are,
                // the first child's position is used, so downed players are ignored unless every
                // player is down.
                有效坐标总和 += 玩家.localPosition;
                有效玩家数++;
            }
        }
        Vector3 返回值 = 有效玩家数 > 0 ? 有效坐标总和 / 有效玩家数 : 玩家层.GetChild(0).localPosition;
        // 小丑不加走位偏移
        if (!(this is 传奇BOSS_小丑))
        {
            // Every boss but 小丑 adds a time-based wander offset, and the result is clamped by
            // 限制位置范围; the result is in the player layer's local space.
            返回值 = 限制位置范围(返回值 + 获取走位偏移());
        }
        return 返回值;
    }

    private Vector3 获取走位偏移()
    {
        // The offset traces a looping pattern: ±1.8 × scene scale sideways and ±0.7 × scale
        // vertically, with a horizontal period of about 18 s (2π / 0.35). The instance ID shifts
        // the phase so several bosses do not move in step.
        float 尺度 = 设置?.场景缩放 ?? 1f;
        int seed = GetInstanceID();
        float t = Time.time * 0.35f + seed * 0.001f;
        float 左右幅度 = 1.8f * 尺度;
        float 上下幅度 = 0.7f * 尺度;
        return new Vector3(Mathf.Sin(t) * 左右幅度, Mathf.Cos(t * 1.4f) * 上下幅度, 0f);
    }

    /// <summary>
    /// 传奇BOSS局部坐标转世界坐标 - 以父级为参照转换；无父级时原样返回
    /// </summary>
    protected Vector3 传奇局部转世界(Vector3 局部位置)
    {
        Transform 父级 = transform.parent;
        if (父级 != null)
        {
            return 父级.TransformPoint(局部位置);
        }
        return 局部位置;
    }

    protected 传奇视觉签名 获取传奇视觉签名()
    {
        // Checked in a fixed order by runtime type; any type not listed falls through to the
        // neutral default at the end.
        if (this is 传奇BOSS_毒蛛王)
        {
            return new 传奇视觉签名
            {
                主色 = new Color(0.25f, 0.9f, 0.35f, 1f),
                辅色 = new Color(0.65f, 1f, 0.35f, 1f),
                弹道摆幅 = 0.48f,
                弹道抬升 = 0.32f,
                旋转倍率 = 1.05f,
                拖尾密度 = 9.8f,
                拖尾寿命倍率 = 1.08f,
                余晖倍率 = 1.05f,
                爆裂环倍率 = 1.12f,
                轨迹扭转 = 0.22f
            };
        }
        if (this is 传奇BOSS_医生)
        {
            return new 传奇视觉签名
            {
                主色 = new Color(0.55f, 0.95f, 1f, 1f),
                辅色 = new Color(1f, 1f, 1f, 1f),
                弹道摆幅 = 0.26f,
                弹道抬升 = 0.24f,
                旋转倍率 = 0.9f,
                拖尾密度 = 8.2f,
                拖尾寿命倍率 = 0.95f,
                余晖倍率 = 0.92f,
                爆裂环倍率 = 0.88f,
                轨迹扭转 = 0.08f
            };
        }
        if (this is 传奇BOSS_深红女爵)
        {
            return new 传奇视觉签名
            {
                主色 = new Color(1f, 0.2f, 0.35f, 1f),
                辅色 = new Color(1f, 0.7f, 0.75f, 1f),
                弹道摆幅 = 0.58f,
                弹道抬升 = 0.38f,
                旋转倍率 = 1.24f,
                拖尾密度 = 10.4f,
                拖尾寿命倍率 = 1.18f,
                余晖倍率 = 1.22f,
                爆裂环倍率 = 1.2f,
                轨迹扭转 = 0.26f
            };
        }
        if (this is 传奇BOSS_虚空之主)
        {
            return new 传奇视觉签名
            {
                主色 = new Color(0.55f, 0.3f, 1f, 1f),
                辅色 = new Color(0.9f, 0.65f, 1f, 1f),
                弹道摆幅 = 0.72f,
                弹道抬升 = 0.5f,
                旋转倍率 = 1.58f,
                拖尾密度 = 11.8f,
                拖尾寿命倍率 = 1.25f,
                余晖倍率 = 1.3f,
                爆裂环倍率 = 1.28f,
                轨迹扭转 = 0.34f
            };
        }
        if (this is 传奇BOSS_巫女)
        {
            return new 传奇视觉签名
            {
                主色 = new Color(1f, 0.9f, 0.35f, 1f),
                辅色 = new Color(1f, 0.58f, 0.88f, 1f),
                弹道摆幅 = 0.66f,
                弹道抬升 = 0.46f,
                旋转倍率 = 1.42f,
                拖尾密度 = 12.2f,
                拖尾寿命倍率 = 1.15f,
                余晖倍率 = 1.35f,
                爆裂环倍率 = 1.32f,
                轨迹扭转 = 0.3f
            };
        }
        if (this is 传奇BOSS_恐怖小鹿)
        {
            return new 传奇视觉签名
            {
                主色 = new Color(0.42f, 0.95f, 0.55f, 1f),
                辅色 = new Color(0.86f, 1f, 0.7f, 1f),
                弹道摆幅 = 0.54f,
                弹道抬升 = 0.42f,
                旋转倍率 = 1.02f,
                拖尾密度 = 9.6f,
                拖尾寿命倍率 = 1.12f,
                余晖倍率 = 1.12f,
                爆裂环倍率 = 1.08f,
                轨迹扭转 = 0.18f
            };
        }
        if (this is 传奇BOSS_小丑)
        {
            return new 传奇视觉签名
            {
                主色 = new Color(1f, 0.35f, 0.95f, 1f),
                辅色 = new Color(0.25f, 1f, 1f, 1f),
                弹道摆幅 = 0.68f,
                弹道抬升 = 0.52f,
                旋转倍率 = 1.36f,
                拖尾密度 = 13.5f,
                拖尾寿命倍率 = 1.22f,
                余晖倍率 = 1.45f,
                爆裂环倍率 = 1.38f,
                轨迹扭转 = 0.42f
            };
        }
        if (this is 传奇BOSS_龙)
        {
            return new 传奇视觉签名
            {
                主色 = new Color(1f, 0.6f, 0.15f, 1f),
                辅色 = new Color(1f, 0.88f, 0.42f, 1f),
                弹道摆幅 = 0.22f,
                弹道抬升 = 0.28f,
                旋转倍率 = 0.96f,
                拖尾密度 = 7f,
                拖尾寿命倍率 = 0.9f,
                余晖倍率 = 0.95f,
                爆裂环倍率 = 1f,
                轨迹扭转 = 0.05f
            };
        }
        return new 传奇视觉签名
        {
            主色 = new Color(0.95f, 0.92f, 1f, 1f),
            辅色 = new Color(1f, 1f, 1f, 1f),
            弹道摆幅 = 0.35f,
            弹道抬升 = 0.28f,
            旋转倍率 = 1f,
            拖尾密度 = 7f,
            拖尾寿命倍率 = 1f,
            余晖倍率 = 1f,
            爆裂环倍率 = 1f,
            轨迹扭转 = 0.12f
        };
    }

    private Sprite 获取传奇视觉精灵(bool 强调星芒 = false)
    {
        if (强调星芒 || this is 传奇BOSS_巫女 || this is 传奇BOSS_小丑)
        {
            return BOSS_VFX辅助.获取星形精灵();
        }
        if (this is 传奇BOSS_医生 || this is 传奇BOSS_虚空之主)
        {
            return BOSS_VFX辅助.获取菱形精灵();
        }
        return BOSS_VFX辅助.获取圆形精灵();
    }

    protected GameObject 播放传奇主题特效(GameObject 特效预制体, Vector3 局部位置, float 缩放 = 0.2f, float 存活时间 = 2.5f)
    {
        GameObject 特效物 = 播放传奇特效(特效预制体, 局部位置, 缩放, 存活时间);
        if (特效物 != null)
        {
            传奇视觉签名 签名 = 获取传奇视觉签名();
        }
        return 特效物;
    }

    private void 追加传奇弹道拖尾(Transform 跟随目标, float 飞行时长, float 基础缩放, bool 强调星芒)
    {
        if (跟随目标 == null)
        {
            return;
        }
        传奇视觉签名 签名 = 获取传奇视觉签名();

        int 拖尾数量 = Mathf.Clamp(Mathf.RoundToInt(Mathf.Max(0.18f, 飞行时长) * 签名.拖尾密度), 2, 18);
        float 间隔 = Mathf.Max(0.03f, 飞行时长 / Mathf.Max(1, 拖尾数量));
        for (int i = 0; i < 拖尾数量; i++)
        {
            int 索引 = i;
            DOVirtual.DelayedCall(索引 * 间隔, () =>
            {
                if (跟随目标 == null)
                {
                    return;
                }
                float 缩放 = Mathf.Clamp(基础缩放 * UnityEngine.Random.Range(0.72f, 1.08f), 0.07f, 0.35f);
                float 存活 = 签名.拖尾寿命倍率 * (0.14f + 索引 * 0.008f + UnityEngine.Random.Range(0f, 0.12f));
            }).SetLink(跟随目标.gameObject);
        }
    }

    protected GameObject 播放传奇特效(GameObject 特效预制体, Vector3 局部位置, float 缩放 = 0.2f, float 存活时间 = 2.5f)
    {
        // A null prefab returns null. Otherwise the local offset is converted with 传奇局部转世界 before
        // spawning through BOSS_VFX辅助.
        if (特效预制体 == null)
        {
            return null;
        }
        // 局部坐标需要转世界坐标
        return BOSS_VFX辅助.播放(特效预制体, 传奇局部转世界(局部位置), 缩放, 存活时间);
    }

    protected GameObject 播放抛物特效(GameObject 特效预制体, Vector3 起点局部, Vector3 终点局部, float 飞行时长, float 弧高, float 侧向偏移, float 缩放 = 0.18f, float 存活时间 = 2.5f, float 自转角速度 = 360f)
    {
        if (特效预制体 == null)
        {
            return null;
        }

        // 传奇BOSS子物体局部坐标需转世界坐标
        Vector3 起点 = 传奇局部转世界(起点局部);
        Vector3 终点 = 传奇局部转世界(终点局部);

        // Lifetime is at least the flight time plus 0.6 s, so the effect cannot vanish mid-flight.
        GameObject 特效物 = BOSS_VFX辅助.播放(特效预制体, 起点, 缩放, Mathf.Max(存活时间, 飞行时长 + 0.6f));
        if (特效物 == null)
        {
            return null;
        }
        传奇视觉签名 签名 = 获取传奇视觉签名();

        Vector3 方向 = (终点 - 起点).normalized;
        // Identical start and end points would give a zero direction; a rightward direction is
        // used instead so the perpendicular below is defined.
        if (方向.sqrMagnitude < 0.0001f)
        {
            方向 = Vector3.right;
        }

        // 侧向 is the in-plane perpendicular used to swing the path sideways.
        Vector3 侧向 = new Vector3(-方向.y, 方向.x, 0f);
        // Sway is the caller's offset plus the signature sway, signed like the offset or randomly
        // when the offset is 0. For example, offset 0.3 with the default 0.35 gives 0.65.
        float 摆幅 = 侧向偏移 + 签名.弹道摆幅 * Mathf.Sign(侧向偏移 != 0f ? 侧向偏移 : (UnityEngine.Random.value > 0.5f ? 1f : -1f));
        float 抬升 = 弧高 + 签名.弹道抬升;
        float 扭转 = 签名.轨迹扭转;
        // Two control points at 36% and 72% of the path, the second swung to the opposite side.
        // With default twist 0.12 and arc height 1: lift 1.28 × 1.004 ≈ 1.285, then 1.28 × 0.392 ≈
        // 0.50; sideways −0.65 × 0.622 ≈ −0.40 at the second point.
        Vector3 控制点1 = Vector3.Lerp(起点, 终点, 0.36f) + Vector3.up * (抬升 * (0.95f + 扭转 * 0.45f)) + 侧向 * 摆幅;
        Vector3 控制点2 = Vector3.Lerp(起点, 终点, 0.72f) + Vector3.up * (抬升 * (0.35f + 扭转 * 0.35f)) - 侧向 * (摆幅 * (0.58f + 扭转 * 0.35f));

        // A CatmullRom path runs from the current position through both control points to the end.
        // SetLink kills the tween when the effect object is destroyed.
        特效物.transform.DOPath(new[] { 控制点1, 控制点2, 终点 }, 飞行时长, PathType.CatmullRom, PathMode.Full3D, 10)
            .SetEase(Ease.OutCubic)
            .SetLink(特效物);
        // The angle is a total turn over the flight, not a rate: 360 × 1.05 gives 378° whether the
        // flight lasts 0.5 s or 2 s.
        特效物.transform.DORotate(new Vector3(0f, 0f, 自转角速度 * Mathf.Max(0.6f, 签名.旋转倍率)), 飞行时长, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetLink(特效物);
        追加传奇弹道拖尾(特效物.transform, 飞行时长, Mathf.Clamp(缩放 * 0.75f, 0.08f, 0.22f), this is 传奇BOSS_巫女 || this is 传奇BOSS_小丑);
        return 特效物;
    }

    protected GameObject 播放盘旋特效(GameObject 特效预制体, Vector3 起点局部, Vector3 终点局部, float 飞行时长, float 盘旋半径, float 缩放 = 0.18f, float 存活时间 = 2.5f, float 自转角速度 = 540f)
    {
        if (特效预制体 == null)
        {
            return null;
        }

        // 传奇BOSS子物体局部坐标需转世界坐标
        Vector3 起点 = 传奇局部转世界(起点局部);
        Vector3 终点 = 传奇局部转世界(终点局部);

        GameObject 特效物 = BOSS_VFX辅助.播放(特效预制体, 起点, 缩放, Mathf.Max(存活时间, 飞行时长 + 0.6f));
        if (特效物 == null)
        {
            return null;
        }
        传奇视觉签名 签名 = 获取传奇视觉签名();

        Vector3 方向 = (终点 - 起点).normalized;
        if (方向.sqrMagnitude < 0.0001f)
        {
            方向 = Vector3.right;
        }

        Vector3 侧向 = new Vector3(-方向.y, 方向.x, 0f);
        // The orbit radius is the caller's radius plus 60% of the signature sway; the three
        // control points at 20%, 48% and 76% alternate sides with shrinking lift.
        float 半径 = 盘旋半径 + 签名.弹道摆幅 * 0.6f;
        float 扭转 = 签名.轨迹扭转;
        Vector3 控制点1 = Vector3.Lerp(起点, 终点, 0.2f) + 侧向 * 半径 + Vector3.up * (0.22f + 签名.弹道抬升 + 扭转 * 0.3f);
        Vector3 控制点2 = Vector3.Lerp(起点, 终点, 0.48f) - 侧向 * (半径 * (0.72f + 扭转 * 0.25f)) + Vector3.up * (0.12f + 签名.弹道抬升 * 0.65f);
        Vector3 控制点3 = Vector3.Lerp(起点, 终点, 0.76f) + 侧向 * (半径 * (0.42f + 扭转 * 0.45f)) + Vector3.up * (0.08f + 签名.弹道抬升 * 0.25f);

        // InOutSine gives a slow start and end, unlike the OutCubic throw path.
        特效物.transform.DOPath(new[] { 控制点1, 控制点2, 控制点3, 终点 }, 飞行时长, PathType.CatmullRom, PathMode.Full3D, 10)
            .SetEase(Ease.InOutSine)
            .SetLink(特效物);
        特效物.transform.DORotate(new Vector3(0f, 0f, 自转角速度 * Mathf.Max(0.7f, 签名.旋转倍率)), 飞行时长, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetLink(特效物);
        追加传奇弹道拖尾(特效物.transform, 飞行时长, Mathf.Clamp(缩放 * 0.72f, 0.08f, 0.2f), this is 传奇BOSS_巫女 || this is 传奇BOSS_小丑);
        return 特效物;
    }

    protected GameObject 播放坠落特效(GameObject 特效预制体, Vector3 终点局部, float 起始高度, float 飞行时长, float 横向偏移 = 0f, float 缩放 = 0.18f, float 存活时间 = 2.5f)
    {
        if (特效预制体 == null)
        {
            return null;
        }

        // The start point is directly above the target (plus any sideways offset) in local space,
        // and is converted to world space afterwards.
        Vector3 起点局部 = 终点局部 + new Vector3(横向偏移, 起始高度, 0f);
        Vector3 起点 = 传奇局部转世界(起点局部);
        Vector3 终点 = 传奇局部转世界(终点局部);

        GameObject 特效物 = BOSS_VFX辅助.播放(特效预制体, 起点, 缩放, Mathf.Max(存活时间, 飞行时长 + 0.6f));
        if (特效物 == null)
        {
            return null;
        }
        传奇视觉签名 签名 = 获取传奇视觉签名();

        // The drift is 42% of the signature sway, clamped to 0.06–0.45, placed at 58% of the drop
        // and raised by at least 0.2. InCubic makes the fall speed up toward the end.
        float 摆幅 = Mathf.Clamp(签名.弹道摆幅 * 0.42f, 0.06f, 0.45f);
        float 方向 = 横向偏移 != 0f ? Mathf.Sign(横向偏移) : (UnityEngine.Random.value > 0.5f ? 1f : -1f);
        Vector3 中段控制点 = Vector3.Lerp(起点, 终点, 0.58f) + new Vector3(摆幅 * 方向 * (1f + 签名.轨迹扭转 * 0.6f), Mathf.Max(0.2f, 起始高度 * 0.18f), 0f);
        特效物.transform.DOPath(new[] { 中段控制点, 终点 }, 飞行时长, PathType.CatmullRom, PathMode.Full3D, 10)
            .SetEase(Ease.InCubic)
            .SetLink(特效物);
        特效物.transform.DORotate(new Vector3(0f, 0f, 280f * Mathf.Max(0.7f, 签名.旋转倍率)), 飞行时长, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetLink(特效物);
        // A small squash-and-stretch punch runs during the first 65% of the fall.
        特效物.transform.DOPunchScale(new Vector3(0.08f, 0.12f, 0f), 飞行时长 * 0.65f, 4, 0.3f)
            .SetLink(特效物);
        追加传奇弹道拖尾(特效物.transform, 飞行时长, Mathf.Clamp(缩放 * 0.68f, 0.08f, 0.2f), this is 传奇BOSS_巫女 || this is 传奇BOSS_小丑);
        return 特效物;
    }

    protected void 播放传奇蓄力签名(Color 主色, float 时长 = 0.35f, float 缩放脉冲 = 0.18f, float 震动强度倍率 = 1f)
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        Color 原色 = default;
        if (sr != null)
        {
            原色 = sr.color;
            // The tween runs v from 0 to 1; 1 − |2v − 1| rises to 1 at the midpoint and back to 0,
            // so the tint peaks at 75% toward 主色 and fades out. The original colour is written
            // back on completion.
            DOTween.To(() => 0f, v =>
            {
                float 混合 = 1f - Mathf.Abs(v * 2f - 1f);
                sr.color = Color.Lerp(原色, 主色, 混合 * 0.75f);
            }, 1f, Mathf.Max(0.08f, 时长)).SetLink(gameObject).OnComplete(() =>
            {
                if (sr != null)
                {
                    sr.color = 原色;
                }
            });
        }
        // The duration is floored at 0.08 s, and the punch and shake use that floor as well.
        安全传奇BOSS缩放晃动(Vector3.one * Mathf.Max(0.05f, 缩放脉冲), Mathf.Max(0.08f, 时长), 6, 0.75f);
        安全摄像机震动(Mathf.Max(0.08f, 时长 * 0.8f), 攻击摄像机震动 * Mathf.Max(0.4f, 震动强度倍率), 16);
    }

    protected void 播放传奇重击签名(Color 主色, float 环大小 = 1.25f, float 持续时间 = 0.45f)
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        Color 原色 = default;
        if (sr != null)
        {
            原色 = sr.color;
            // Same tint ping-pong as the charge signature, but peaking at 90%, with a minimum
            // duration of 0.12 s.
            DOTween.To(() => 0f, v =>
            {
                float 混合 = 1f - Mathf.Abs(v * 2f - 1f);
                sr.color = Color.Lerp(原色, 主色, 混合 * 0.9f);
            }, 1f, Mathf.Max(0.12f, 持续时间)).SetLink(gameObject).OnComplete(() =>
            {
                if (sr != null)
                {
                    sr.color = 原色;
                }
            });
        }

        AffixVFXHelper.播放圆环扩散特效(transform.position + Vector3.up * 0.35f, new Color(主色.r, 主色.g, 主色.b, 0.45f), new Color(主色.r, 主色.g, 主色.b, 0f), 0.12f * 环大小, 0.55f * 环大小, Mathf.Max(0.18f, 持续时间), 24);
        // A heavy-hit shake at 1.8 × 攻击摄像机震动, still subject to the shared 1.5 s gap between
        // shakes.
        安全摄像机震动(Mathf.Max(0.12f, 持续时间 * 0.8f), 攻击摄像机震动 * 1.8f, 24);
    }
    
    protected void 执行全屏伤害(float 伤害百分比)
    {
        // Reads 层级.Instance directly. Targets come from 选择AOE目标, so at most 3 players are hit even
        // though every player is checked.
        if (层级.Instance.玩家层 == null) return;
        var 目标列表 = 选择AOE目标();
        foreach (var ch in 目标列表)
        {
            if (ch == null) continue;
            // Uses the higher finisher floor, then shield absorption, then the HP deduction; the
            // floating text shows the damage left after the shield.
            int 伤害值 = 计算机制伤害(ch, 伤害百分比, true, 终结技最低伤害比例);
            伤害值 = character.应用护盾吸收(ch, 伤害值);
            ch.扣除生命值(伤害值, this);
            GamePlay.Instance.发射飞字(ch.transform.position, 伤害数字.伤害类型.暴击, 伤害值.ToString());
        }
    }

    /// <summary>
    /// Live players (true_hp above 0) are taken in child order. If there are no more than 最大数量, all
    /// are returned; otherwise melee players come first and ranged players fill the rest. Example:
    /// 1 melee and 4 ranged with a limit of 3 → the melee player plus the first two ranged.
    /// </summary>
    protected List<character> 选择AOE目标(int 最大数量 = 3)
    {
        var 返回列表 = new List<character>();
        Transform 玩家层 = 层级.Instance.玩家层;
        if (玩家层 == null) return 返回列表;

        var 所有存活玩家 = new List<character>();
        var 近战玩家 = new List<character>();
        var 远程玩家 = new List<character>();

        foreach (Transform 玩家 in 玩家层)
        {
            var ch = 玩家.GetComponent<character>();
            if (ch == null || ch.true_hp <= 0L) continue;
            所有存活玩家.Add(ch);
            if (是近战职业(ch)) 近战玩家.Add(ch);
            else 远程玩家.Add(ch);
        }

        // 存活玩家不超过上限时全选
        if (所有存活玩家.Count <= 最大数量)
        {
            返回列表.AddRange(所有存活玩家);
            return 返回列表;
        }

        // 优先选近战，不足再来远程
        int 已选数量 = 0;
        foreach (var ch in 近战玩家)
        {
            if (已选数量 >= 最大数量) break;
            返回列表.Add(ch);
            已选数量++;
        }
        if (已选数量 < 最大数量)
        {
            foreach (var ch in 远程玩家)
            {
                if (已选数量 >= 最大数量) break;
                返回列表.Add(ch);
                已选数量++;
            }
        }
        return 返回列表;
    }

    protected List<character> 选择AOE目标_范围(Vector3 中心, float 半径, int 最大数量 = 3)
    {
        var 返回列表 = new List<character>();
        Transform 玩家层 = 层级.Instance.玩家层;
        if (玩家层 == null) return 返回列表;

        var 近战范围内 = new List<(character ch, float dist)>();
        var 远程范围内 = new List<(character ch, float dist)>();

        foreach (Transform 玩家 in 玩家层)
        {
            var ch = 玩家.GetComponent<character>();
            if (ch == null || ch.true_hp <= 0L) continue;
            // Distance is measured from each player's localPosition, so 中心 must be in the player
            // layer's local space.
            float dist = Vector3.Distance(玩家.localPosition, 中心);
            if (dist > 半径) continue;
            if (是近战职业(ch)) 近战范围内.Add((ch, dist));
            else 远程范围内.Add((ch, dist));
        }

        // 范围内数量不到上限，全选
        if (近战范围内.Count + 远程范围内.Count <= 最大数量)
        {
            foreach (var (ch, _) in 近战范围内) 返回列表.Add(ch);
            foreach (var (ch, _) in 远程范围内) 返回列表.Add(ch);
            return 返回列表;
        }

        // 按距离排序取最近
        近战范围内.Sort((a, b) => a.dist.CompareTo(b.dist));
        远程范围内.Sort((a, b) => a.dist.CompareTo(b.dist));

        int 已选数量 = 0;
        for (int i = 0; i < 近战范围内.Count && 已选数量 < 最大数量; i++)
        {
            返回列表.Add(近战范围内[i].ch);
            已选数量++;
        }
        for (int i = 0; i < 远程范围内.Count && 已选数量 < 最大数量; i++)
        {
            返回列表.Add(远程范围内[i].ch);
            已选数量++;
        }
        return 返回列表;
    }

    protected bool 是近战职业(character ch)
    {
        if (ch == null) return false;
        // Only 战士 and 刺客 count as melee; every other class, and null, counts as not melee.
        return ch.角色职业 == character.职业.战士 || ch.角色职业 == character.职业.刺客;
    }

    /// <summary>回复传奇 BOSS 生命值 - 按当前生命上限百分比回复并显示飞字。返回实际回复量</summary>
    protected long 回复传奇BOSS生命(float 回复百分比, bool 显示飞字 = true)
    {
        if (状态 == 角色状态.死亡 || true_hp <= 0L || true_maxHP <= 0L || 回复百分比 <= 0f) return 0L;

        if (当前已回血次数 >= 最大回血次数)
        {
            if (显示飞字 && GamePlay.Instance != null && !_回血次数耗尽已提示)
            {
                GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.普通, 取本地化文本(本地化Key_回血次数已用尽));
                _回血次数耗尽已提示 = true;
            }
            return 0L;
        }

        // Any positive percentage heals at least 1 HP.
        long 回复量 = Math.Max(1L, character.安全四舍五入到Long(true_maxHP * 回复百分比 * 回血效率倍率));
        long 回复前生命 = true_hp;
        true_hp = Math.Min(true_hp + 回复量, true_maxHP);
        long 实际回复 = Math.Max(0L, true_hp - 回复前生命);

        if (实际回复 > 0L)
        {
            当前已回血次数++;
            同步传奇BOSS当前层生命();

            if (显示飞字 && GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.治疗, 格式化回血次数文本(实际回复, 当前已回血次数, 最大回血次数));
            }
        }
        return 实际回复;
    }

    /// <summary>回复传奇 BOSS 固定生命值 - 按固定数值回复并显示飞字</summary>
    protected void 回复传奇BOSS固定值(long 回复量, bool 显示飞字 = true)
    {
        if (状态 == 角色状态.死亡 || true_hp <= 0L || true_maxHP <= 0L || 回复量 <= 0L) return;

        if (当前已回血次数 >= 最大回血次数)
        {
            if (显示飞字 && GamePlay.Instance != null && !_回血次数耗尽已提示)
            {
                GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.普通, 取本地化文本(本地化Key_回血次数已用尽));
                _回血次数耗尽已提示 = true;
            }
            return;
        }

        long 回复前生命 = true_hp;
        long 基础回复 = Math.Max(1L, character.安全四舍五入到Long((double)回复量 * 回血效率倍率));
        true_hp = Math.Min(true_hp + 基础回复, true_maxHP);
        long 实际回复 = Math.Max(0L, true_hp - 回复前生命);

        if (实际回复 > 0L)
        {
            当前已回血次数++;
            同步传奇BOSS当前层生命();

            if (显示飞字 && GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.治疗, 格式化回血次数文本(实际回复, 当前已回血次数, 最大回血次数));
            }
        }
    }

    /// <summary>极境持续回血专用：不受回血次数限制，但仍统一返回整数真实生命值。</summary>
    protected long 回复传奇BOSS生命_无次数限制(float 回复百分比, bool 显示飞字 = true)
    {
        if (无次数限制回血仍受次数限制)
        {
            return 回复传奇BOSS生命(回复百分比, 显示飞字);
        }

        if (状态 == 角色状态.死亡 || true_hp <= 0L || true_maxHP <= 0L || 回复百分比 <= 0f) return 0L;

        long 回复量 = Math.Max(1L, character.安全四舍五入到Long(true_maxHP * 回复百分比 * 回血效率倍率));
        long 回复前生命 = true_hp;
        true_hp = Math.Min(true_hp + 回复量, true_maxHP);
        long 实际回复 = Math.Max(0L, true_hp - 回复前生命);
        if (实际回复 <= 0L) return 0L;

        同步传奇BOSS当前层生命();

        if (显示飞字 && GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(transform.position, 伤害数字.伤害类型.治疗, 实际回复.ToString());
        }
        return 实际回复;
    }
    #endregion

    #region 击飞效果（龙/小丑共享）
    /// <summary>执行击飞效果 - 击飞所有玩家，仅对 AOE 选中的目标造成伤害</summary>
    protected void 执行击飞效果()
    {
        Transform 玩家层 = 层级.Instance.玩家层;
        if (玩家层 == null) return;

        // 复用统一AOE选择逻辑（近战优先，存活不足3自动全选）
        var AOE列表 = 选择AOE目标();
        // Targets are matched by instance ID, so the loop below can test each player in O(1).
        var AOE实例ID集合 = new HashSet<int>();
        foreach (var ch in AOE列表)
            if (ch != null) AOE实例ID集合.Add(ch.GetInstanceID());

        foreach (Transform 玩家 in 玩家层)
        {
            character ch = 玩家.GetComponent<character>();
            if (ch == null) continue;

            // 计算从BOSS指向玩家的方向向量并归一化
            Vector3 从BOSS指向玩家 = (玩家.localPosition - transform.localPosition).normalized;
            // A player standing exactly on the boss gives a zero vector after normalization; that
            // player is thrown to the right instead.
            if (从BOSS指向玩家.magnitude < 0.1f) 从BOSS指向玩家 = Vector3.right;

            float 偏移水平 = 3.0f * (设置?.场景缩放 ?? 1f);
            float 偏移垂直 = 2.0f * (设置?.场景缩放 ?? 1f);
            float 下落底部Y = -4.27f;
            // Rises 3 × scale outward and 2 × scale upward in 0.5 s (clamped by 限制位置范围), then
            // drops to the fixed local Y of −4.27 in 0.3 s. The random spin lasts 0.8 s and the
            // rotation resets to identity when it ends.
            Vector3 击飞目标位置 = 限制位置范围(玩家.localPosition + 从BOSS指向玩家 * 偏移水平 + Vector3.up * 偏移垂直);

            float 下落时间 = 0.3f;
            DOTween.Sequence()
                .Append(玩家.DOLocalMove(击飞目标位置, 0.5f).SetEase(Ease.OutQuart))
                .Append(玩家.DOLocalMoveY(下落底部Y, 下落时间).SetEase(Ease.InQuart));
            玩家.DORotate(new Vector3(0f, 0f, UnityEngine.Random.Range(-180f, 180f)), 0.8f, RotateMode.FastBeyond360).OnComplete(() =>
            {
                if (玩家 != null) 玩家.rotation = Quaternion.identity;
            });

            // 仅 AOE 目标造成伤害
            if (AOE实例ID集合.Contains(ch.GetInstanceID()))
            {
                // Knockback damage is 15% of the target's max HP before multipliers, with the
                // default 3% floor.
                int 伤害值 = 计算机制伤害(ch, 0.15f, true, 默认机制最低伤害比例);
                伤害值 = character.应用护盾吸收(ch, 伤害值);
                ch.扣除生命值(伤害值, this);
                GamePlay.Instance.发射飞字(ch.transform.position, 伤害数字.伤害类型.暴击, 伤害值.ToString());
            }
        }
    }
    #endregion
    
    // ===== 机制伤害辅助 =====
    /// <summary>
    /// 计算传奇BOSS机制造成的生命值百分比伤害：
    /// 目标生命上限 × 百分比 × 难度倍率 × 压制增伤，再经 计算防御后伤害（含最低保底），
    /// 命中后可附加一层压制印记。
    /// </summary>
    protected int 计算机制伤害(character 目标, float 基础伤害百分比,
                               bool 附加压制层 = true, float 最低伤害比例 = 默认机制最低伤害比例)
    {
        // A null target, or one with no max HP, returns 1, not 0.
        if (目标 == null || 目标.true_maxHP <= 0L) return 1;
        // Expired marks are pruned first so stale stacks cannot raise the multiplier.
        清理过期压制标记();

        // Worked example: target max 100,000, 10%, 机制伤害倍率 1, runtime multiplier 1.5, two stacks at
        // 0.1 → 1.5 × 1.2 = 1.8 → raw 18,000 → × 0.945 = 17,010 before defense.
        float 难度倍率 = Mathf.Max(0.05f, 机制伤害倍率 * 运行时难度机制伤害倍率) * 获取压制增伤倍率(目标);
        int 原始伤害 = Mathf.Max(1, Mathf.RoundToInt(
            目标.true_maxHP * 基础伤害百分比  * 难度倍率));

        原始伤害 = Mathf.RoundToInt(原始伤害 * 1.35f * 0.7f * 传奇BOSS机制全局伤害系数);

        int 传奇BOSS伤害值 = character.计算防御后伤害(目标, 原始伤害, this, 150f, 最低伤害比例);

        // The stack is added after this hit is computed, so a hit never benefits from its own
        // mark; a hit reduced to 0 adds no mark.
        if (传奇BOSS伤害值 > 0 && 附加压制层 && 压制层数上限 > 0 && 压制每层增伤 > 0f)
        {
            施加压制标记(目标, 1);
        }
        return 传奇BOSS伤害值;
    }

    protected float 获取压制增伤倍率(character 目标)
    {
        if (目标 == null || 压制层数上限 <= 0 || 压制每层增伤 <= 0f) return 1f;
        int id = 目标.GetInstanceID();
        if (!_压制状态表.TryGetValue(id, out var 状态)) return 1f;
        if (状态.过期时间 <= Time.time) return 1f;
        // Stacks are clamped to the cap and the runtime multiplier is floored at 0.05. An entry
        // missing or expired gives exactly 1.
        return 1f + Mathf.Clamp(状态.层数, 0, 压制层数上限) * 压制每层增伤 * Mathf.Max(0.05f, 运行时难度压制倍率);
    }

    /// <summary>
    /// 注入运行时难度系数，覆盖当前 BOSS 的运行时机制系数。
    /// </summary>
    public void 应用传奇难度修正(float 机制伤害倍率, float 机制频率倍率, float 压制倍率)
    {
        // All three runtime multipliers are clamped to a minimum of 0.05; frequency may go up to
        // 20, the others to 10.
        运行时难度机制伤害倍率 = Mathf.Clamp(机制伤害倍率, 0.05f, 10f);
        // The extreme frequency bonus is read at call time. Example: 1.0 × (1 + 0.822) = 1.822. If
        // this is called before 应用极境运行时配置, the tier bonus is left out.
        float 极境加成 = 机制频率倍率 * (1f + 极境狂暴频率加成);
        运行时难度机制频率倍率 = Mathf.Clamp(极境加成, 0.05f, 20f);
        运行时难度压制倍率 = Mathf.Clamp(压制倍率, 0.05f, 10f);
    }

    protected void 施加压制标记(character 目标, int 层数)
    {
        if (目标 == null || 压制层数上限 <= 0 || 层数 <= 0) return;

        int id = 目标.GetInstanceID();
        // A missing entry yields a default struct with 过期时间 0, which the expiry check below treats
        // as expired, so the count starts from 0.
        _压制状态表.TryGetValue(id, out var 状态);

        if (状态.过期时间 <= Time.time)
        {
            状态.层数 = 0;
        }

        状态.层数 = Mathf.Clamp(状态.层数 + 层数, 0, 压制层数上限);
        // Each application refreshes the duration to at least 1 s from now, so steady hits keep
        // the stacks alive.
        状态.过期时间 = Time.time + Mathf.Max(1f, 压制持续秒数);
        _压制状态表[id] = 状态;
    }

    protected void 清理过期压制标记()
    {
        if (_压制状态表.Count == 0) return;

        // Expired keys are collected first because a Dictionary cannot be modified while it is
        // being enumerated; the list is allocated only when something has expired.
        List<int> 过期键 = null;
        foreach (var kvp in _压制状态表)
        {
            if (kvp.Value.过期时间 <= Time.time)
            {
                过期键 ??= new List<int>();
                过期键.Add(kvp.Key);
            }
        }

        if (过期键 != null)
        {
            foreach (int key in 过期键)
            {
                _压制状态表.Remove(key);
            }
        }
    }

    /// <summary>
    /// 检查所有玩家生命值 - 生命值耗尽的玩家进入死亡流程
    /// </summary>
    protected void 检查所有玩家生命值()
    {
        Transform 玩家层 = 层级.Instance.玩家层;
        if (玩家层 == null) return;

        foreach (Transform child in 玩家层)
        {
            character ch = child.GetComponent<character>();
            // Every player with true_hp at 0 or below is sent into death, so callers that deal
            // damage without this check leave dead players standing.
            if (ch != null && ch.true_hp <= 0)
            {
                ch.开始死亡();
            }
        }
    }

    /// <summary>
    /// 释放技能、播放攻击表现后检查玩家死亡
    /// </summary>
    protected void 释放技能并检查玩家死亡()
    {
        // 释放者 is assigned before release so the skill attributes its effects to this boss.
        if (战技 != null)
        {
            战技.释放者 = this;
            战技.开始释放技能();
        }

        播放攻击表现(false);
        检查所有玩家生命值();
    }

    /// <summary>播放普通攻击 / 重击的攻击表现：动画、音效、火花、圆环、摄像机震动、缩放晃动。
    /// 仅表现，不产生伤害。</summary>
    protected void 播放攻击表现(bool 重击 = false)
    {
        // Animation, sound, sparks, burst ring, shake and punch; it never applies damage.
        触发通用攻击动画(重击);

        var 视觉签名 = 获取传奇视觉签名();

        if (_音频 != null)
        {
            if (攻击挥砍音 != null)
            {
                声音.播放音效源(_音频, 攻击挥砍音, 0.7f);
            }
            else if (攻击命中音 != null)
            {
                声音.播放音效源(_音频, 攻击命中音, 0.6f);
            }
        }

        if (攻击火花特效 != null)
        {
            Vector3 特效位置 = transform.position + transform.right * 0.4f + Vector3.up * 0.5f;
            var 容器 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
            var 火花 = UnityEngine.Object.Instantiate(攻击火花特效, 特效位置, Quaternion.identity, 容器);
            UnityEngine.Object.Destroy(火花, 2f);
        }

        Vector3 爆裂中心 = transform.position + Vector3.up * (重击 ? 0.58f : 0.42f);
        float 爆环扩散 = 视觉签名.爆裂环倍率;
        AffixVFXHelper.播放圆环扩散特效(
            爆裂中心,
            new Color(视觉签名.主色.r, 视觉签名.主色.g, 视觉签名.主色.b, 重击 ? 0.45f : 0.3f),
            new Color(视觉签名.辅色.r, 视觉签名.辅色.g, 视觉签名.辅色.b, 0f),
            (重击 ? 0.16f : 0.11f) * 爆环扩散,
            (重击 ? 0.72f : 0.46f) * 爆环扩散,
            (重击 ? 0.52f : 0.34f) * Mathf.Lerp(0.88f, 1.2f, 爆环扩散 - 0.8f),
            20);

        if (攻击摄像机震动 > 0)
        {
            float 时长 = 重击 ? 0.22f : 0.15f;
            float 强度 = 攻击摄像机震动 * (重击 ? 1.6f : 1.0f);
            安全摄像机震动(时长, 强度, 25);
        }

        if (攻击缩放晃动 > 0f)
        {
            安全传奇BOSS缩放晃动(Vector3.one * 攻击缩放晃动, 0.2f, 8, 0.8f);
        }
    }

    /// <summary>传奇BOSS缩放晃动 - 先结束上一次晃动并复位到标准缩放，结束或被杀时恢复标准缩放（保留朝向）。
    /// </summary>
    protected void 安全传奇BOSS缩放晃动(Vector3 力度, float 时长, int 振动次数, float 弹性)
    {
        if (transform == null) return;
        // The standard scale comes from the 缩放 field (absolute value, at least 0.01), keeping the
        // current horizontal facing sign.
        float 基础缩放 = Mathf.Max(0.01f, Mathf.Abs(缩放));
        float 朝向 = transform.localScale.x < 0f ? -1f : 1f;
        var 标准缩放 = new Vector3(基础缩放 * 朝向, 基础缩放, 基础缩放);
        // Killing the previous punch fires its OnKill, which restores the scale and clears the
        // field before the new tween is stored.
        _传奇缩放晃动Tween?.Kill();
        transform.localScale = 标准缩放;
        _传奇缩放晃动Tween = transform.DOPunchScale(力度, Mathf.Max(0.05f, 时长), Mathf.Max(1, 振动次数), Mathf.Clamp01(弹性))
            .SetLink(gameObject)
            .OnComplete(() => {
                if (transform != null)
                {
                    // Both callbacks read the facing again at the end, so a flip made during the
                    // punch is kept when the scale is restored.
                    float 朝向2 = transform.localScale.x < 0f ? -1f : 1f;
                    transform.localScale = new Vector3(基础缩放 * 朝向2, 基础缩放, 基础缩放);
                }
                _传奇缩放晃动Tween = null;
            })
            .OnKill(() => {
                if (transform != null)
                {
                    float 朝向2 = transform.localScale.x < 0f ? -1f : 1f;
                    transform.localScale = new Vector3(基础缩放 * 朝向2, 基础缩放, 基础缩放);
                }
                _传奇缩放晃动Tween = null;
            });
    }

    /// <summary>摄像机震动 - 以固定基准点复位，避免多次震动累积偏移。
    /// </summary>
    private static Vector3 _摄像机震动基准;
    private static bool _已记录摄像机基准 = false;
    private static Transform _摄像机震动目标;
    /// <summary>
    /// Starting far in the past lets the first shake run at once.
    /// </summary>
    private static float _上次摄像机震动时间 = -10f;
    private const float 震动最小间隔 = 5f;

    protected void 安全摄像机震动(float 时长, float 强度, int 频率 = 20)
    {
        Camera 摄像机 = Camera.main;
        if (摄像机 == null || 强度 <= 0f || 设置UI.传奇BOSS震动已禁用) return;
        // A stored time ahead of Time.time, such as a static left from an earlier run, would
        // otherwise block shakes until the clock caught up, so it is reset.
        if (_上次摄像机震动时间 > Time.time) _上次摄像机震动时间 = -10f;
        // The minimum gap between shakes is 1.5 s and is shared by every legendary
        // boss, because these fields are static.
        if (Time.time - _上次摄像机震动时间 < 1.5f) return;
        _上次摄像机震动时间 = Time.time;
        Transform t = 摄像机.transform;
        // 先清除残留 Tween
        t.DOKill();
        if (_摄像机震动目标 != t)
        {
            _已记录摄像机基准 = false;
            _摄像机震动目标 = t;
        }
        // The base is read only at the start of a shake run; in the else branch, a shake still in
        // progress is snapped back to the base before the new shake starts.
        if (!_已记录摄像机基准)
        {
            _摄像机震动基准 = t.localPosition;
            _已记录摄像机基准 = true;
        }
        else
        {
            t.localPosition = _摄像机震动基准;
        }
        Vector3 基准 = _摄像机震动基准;
        // When the shake completes, the base flag is cleared so the next shake re-reads the camera
        // position, letting the camera move between shakes.
        t.DOShakePosition(时长, 强度, 频率, 90, false, true)
            .OnComplete(() => { t.localPosition = 基准; _已记录摄像机基准 = false; })
            .OnKill(() => { t.localPosition = 基准; });
    }

    protected void 恢复闲置状态()
    {
        状态 = 角色状态.闲置;
    }

    #region 传奇装备掉落
    /// <summary>
    /// 击杀掉落传奇品质装备
    /// 掉落顺序：标准拾取表现入库 → 直接入库 → 掉落实体 → 兜底掉落
    /// </summary>
    public virtual void 掉落传奇装备()
    {
        // The drop config is looked up in order: GamePlay, then the title screen's 掉落管理, then
        // 层级.Instance.掉率管理; with none of them, 尝试无配置兜底发奖 runs instead.
        装备掉率配置 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        if (掉率配置 == null)
        {
            var 标题画面组件 = 层级.Instance?.标题画面?.GetComponent<标题画面>();
            if (标题画面组件?.掉落管理 != null) 掉率配置 = 标题画面组件.掉落管理;
        }
        if (掉率配置 == null && 层级.Instance != null && 层级.Instance.掉率管理 != null)
        {
            掉率配置 = 层级.Instance.掉率管理;
        }
        if (掉率配置 == null)
        {
            尝试无配置兜底发奖();
            return;
        }

        int 装备数量 = Mathf.Max(1, 传奇装备掉落数量);
        int 成功掉落数量 = 0;
        int 入库数量 = 0;
        // 层级.Instance is read here without a null check; scene scale defaults to 1 when there is
        // no settings UI.
        float 场景缩放 = 1f;
        if (层级.Instance.设置UI != null)
        {
            var 设置UI器 = 层级.Instance.设置UI.GetComponent<设置UI>();
            if (设置UI器 != null) 场景缩放 = 设置UI器.场景缩放;
        }
        Vector3 掉落中心 = transform.position;
        // A BOSS drawn above world y 2 drops at y −2.7 instead, keeping the loot on the ground
        // band.
        if (类型 == character.角色类型.BOSS && 掉落中心.y > 2f)
        {
            掉落中心.y = -2.7f;
        }

        for (int k = 0; k < 装备数量; k++)
        {
            // Each item gets its own try block, so an exception on one item is swallowed and the
            // loop continues with the next.
            try
            {
                GameObject 选定装备 = 获取传奇掉落预制体(掉率配置);
                if (选定装备 == null) continue;

                // 实例化装备 - 使用对象池统一分配实例ID（解决UID重复问题）
                GameObject 装备实例 = 装备对象池辅助.创建装备(选定装备, Vector3.zero, 层级.Instance.掉落层);
                if (装备实例 == null)
                {
                    装备实例 = UnityEngine.Object.Instantiate(选定装备, 层级.Instance.掉落层);
                }
                if (装备实例 == null) continue;

                EquipBase 装备图标组件 = 装备实例.GetComponent<EquipBase>();
                if (装备图标组件 == null)
                {
                    装备对象池辅助.安全销毁装备(装备实例);
                    continue;
                }

                // Loot is forced to quality 7, with a level from 获取传奇掉落等级 passed through
                // EquipData.限制装备等级 before the stats are rolled.
                装备图标组件.品质 = 7;
                装备图标组件.等级 = EquipData.限制装备等级(获取传奇掉落等级());
                装备图标组件.生成随机装备数值(false);

                // Random scatter of ±1 × scale horizontally and −0.25 to +0.35 × scale vertically,
                // clamped to the screen with a 0.3 margin; a NaN or infinite result falls back to
                // the drop centre.
                Vector3 装备飞落起点 = 掉落中心 + new Vector3(
                   UnityEngine.Random.Range(-1f * 场景缩放, 1f * 场景缩放),
                   UnityEngine.Random.Range(-0.25f * 场景缩放, 0.35f * 场景缩放),
                   0f
                );
                if (ScreenAdapter.Instance != null)
                {
                    装备飞落起点 = ScreenAdapter.Instance.钳制世界坐标(装备飞落起点, 0.3f);
                }
                if (float.IsNaN(装备飞落起点.x) || float.IsNaN(装备飞落起点.y) || float.IsInfinity(装备飞落起点.x) || float.IsInfinity(装备飞落起点.y))
                    装备飞落起点 = 掉落中心;

                // Preferred route: the standard pickup presentation, which counts as both dropped
                // and stored.
                if (尝试通过标准拾取表现发放到库存(掉率配置, 装备实例, 装备飞落起点))
                {
                    成功掉落数量++;
                    入库数量++;
                    continue;
                }

                // Second route: direct inventory insertion plus the icon fly-to-bag animation.
                if (尝试将装备发放到库存(装备实例))
                {
                    播放入包飞行动画(掉率配置, 装备图标组件.图标, 装备图标组件.品质, 装备飞落起点);
                    成功掉落数量++;
                    入库数量++;
                    continue;
                }

                // Without the drop prefab or the drop layer, no ground drop can be made: the item
                // is destroyed and a fallback drop is made instead, and this counts as a success.
                if (掉率配置.掉落物预制体 == null || 掉率配置.transform == null || 层级.Instance == null || 层级.Instance.掉落层 == null)
                {
                    装备对象池辅助.安全销毁装备(装备实例);
                    执行传奇兜底掉落(掉率配置, 掉落中心, 场景缩放);
                    成功掉落数量++;
                    continue;
                }
                Vector3 装备掉落点 = 掉落中心 + new Vector3(
                   UnityEngine.Random.Range(-1f * 场景缩放, 1f * 场景缩放),
                   UnityEngine.Random.Range(-0.25f * 场景缩放, 0.35f * 场景缩放),
                   0f
                );
                if (ScreenAdapter.Instance != null)
                {
                    装备掉落点 = ScreenAdapter.Instance.钳制世界坐标(装备掉落点, 0.3f);
                }
                if (float.IsNaN(装备掉落点.x) || float.IsNaN(装备掉落点.y) || float.IsInfinity(装备掉落点.x) || float.IsInfinity(装备掉落点.y))
                    装备掉落点 = 掉落中心;

                GameObject 掉落物实例 = UnityEngine.Object.Instantiate(掉率配置.掉落物预制体, 掉率配置.transform);
                掉落物实例.transform.position = 装备掉落点;

                掉落物 掉落物组件 = 掉落物实例.GetComponent<掉落物>();
                if (掉落物组件 != null)
                {
                    掉落物组件.装备 = 装备实例;
                    掉落物组件.初始化掉落物();
                    装备实例.transform.SetParent(层级.Instance.掉落层);
                    // Auto-pickup runs when the inventory has auto-pickup or auto-sell enabled.
                    if (GamePlay.Instance.库存管理 != null &&
                        (GamePlay.Instance.库存管理.自动拾取装备 || GamePlay.Instance.库存管理.自动出售装备))
                    {
                        GamePlay.Instance.库存管理.自动拾取装备方法(掉落物组件);
                    }
                    成功掉落数量++;
                }
                else
                {
                    // Without a 掉落物 component, the equipment itself lies loose on the drop layer
                    // at the drop point.
                    装备实例.transform.SetParent(层级.Instance.掉落层);
                    装备实例.transform.position = 装备掉落点;
                    成功掉落数量++;
                }
            }
            catch (Exception)
            {
            }
        }

        // Only when every item failed is a single fallback drop made, whatever 装备数量 was.
        if (成功掉落数量 == 0)
        {
            执行传奇兜底掉落(掉率配置, 掉落中心, 场景缩放);
        }
    }

    /// <summary>
    /// 兜底掉落：绕过常规流程直接创建装备，优先入库，否则生成掉落物
    /// </summary>
    private void 执行传奇兜底掉落(装备掉率配置 掉率配置, Vector3 掉落锚点, float 场景缩放)
    {
        try
        {
            GameObject 兜底预制体 = 获取传奇掉落预制体(掉率配置);
            if (兜底预制体 == null)
            {
                return;
            }

            // 使用对象池统一分配兜底装备的实例ID（解决UID重复问题）
            GameObject 兜底装备 = null;
            try
            {
                // Pool creation has its own try/catch so its failure falls back to Instantiate
                // instead of aborting the whole fallback.
                兜底装备 = 装备对象池辅助.创建装备(兜底预制体, Vector3.zero, 层级.Instance.掉落层);
            }
            catch { }
            if (兜底装备 == null)
            {
                兜底装备 = UnityEngine.Object.Instantiate(兜底预制体, 层级.Instance.掉落层);
            }
            if (兜底装备 == null)
            {
                return;
            }

            EquipBase 装备组件 = 兜底装备.GetComponent<EquipBase>();
            if (装备组件 != null)
            {
                装备组件.品质 = 7;
                装备组件.等级 = EquipData.限制装备等级(获取传奇掉落等级());
                装备组件.生成随机装备数值(false);
            }

            // The same routes as the main loop: standard pickup, then direct inventory with the
            // fly animation, then a ground drop, then one more inventory attempt, and finally the
            // item left loose on the drop layer.
            if (尝试通过标准拾取表现发放到库存(掉率配置, 兜底装备, 掉落锚点))
            {
                return;
            }

            // 直接走背包入库路径
            if (尝试将装备发放到库存(兜底装备))
            {
                播放入包飞行动画(掉率配置, 装备组件 != null ? 装备组件.图标 : null, 装备组件 != null ? 装备组件.品质 : 7, 掉落锚点);
                return;
            }

            // 入库失败则再走掉落实体兜底，尽量保留可拾取表现。
            Vector3 兜底位置 = 掉落锚点 + new Vector3(
                UnityEngine.Random.Range(-0.5f * 场景缩放, 0.5f * 场景缩放),
                UnityEngine.Random.Range(-0.2f * 场景缩放, 0.2f * 场景缩放),
                0f
            );
            if (ScreenAdapter.Instance != null)
            {
                兜底位置 = ScreenAdapter.Instance.钳制世界坐标(兜底位置, 0.3f);
            }
            if (float.IsNaN(兜底位置.x) || float.IsNaN(兜底位置.y) || float.IsInfinity(兜底位置.x) || float.IsInfinity(兜底位置.y))
                兜底位置 = 掉落锚点;

            // With no drop prefab, or one without a 掉落物 component, control falls through to the
            // final inventory attempt below.
            if (掉率配置.掉落物预制体 != null)
            {
                GameObject 兜底掉落物 = UnityEngine.Object.Instantiate(掉率配置.掉落物预制体, 掉率配置.transform);
                兜底掉落物.transform.position = 兜底位置;

                掉落物 掉落物组件 = 兜底掉落物.GetComponent<掉落物>();
                if (掉落物组件 != null)
                {
                    掉落物组件.装备 = 兜底装备;
                    掉落物组件.初始化掉落物();
                    兜底装备.transform.SetParent(层级.Instance.掉落层);
                    if (GamePlay.Instance.库存管理 != null &&
                        (GamePlay.Instance.库存管理.自动拾取装备 || GamePlay.Instance.库存管理.自动出售装备))
                    {
                        GamePlay.Instance.库存管理.自动拾取装备方法(掉落物组件);
                    }
                    return;
                }
            }

            bool 已直接入库 = false;
            var 背包兜底 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
            if (背包兜底 != null)
            {
                try
                {
                    已直接入库 = 背包兜底.拾取物品入库并按条件出售(兜底装备);
                }
                catch (Exception) { }
            }
            if (!已直接入库)
            {
                兜底装备.transform.SetParent(层级.Instance.掉落层);
                兜底装备.transform.position = 兜底位置;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>获取传奇装备掉落预制体 - 优先使用自定义装备池，否则从套装管理器获取</summary>
    private GameObject 获取传奇掉落预制体(装备掉率配置 掉率配置)
    {
        // 优先使用Inspector面板中配置的传奇掉落装备池
        if (传奇掉落装备池 != null && 传奇掉落装备池.Count > 0)
        {
            // Null entries in the Inspector pool are skipped; the pick is uniform over the entries
            // that are not null.
            var 有效列表 = new List<GameObject>();
            for (int i = 0; i < 传奇掉落装备池.Count; i++)
            {
                if (传奇掉落装备池[i] != null) 有效列表.Add(传奇掉落装备池[i]);
            }
            if (有效列表.Count > 0)
                return 有效列表[UnityEngine.Random.Range(0, 有效列表.Count)];
        }

        // 套装管理器按BOSS从传奇专属池随机
        var 候选列表 = 获取传奇套装候选池(掉率配置);
        if (候选列表 != null && 候选列表.Count > 0)
        {
            // Up to 8 random picks; if all of them land on null entries, the global fallback
            // prefab is used.
            for (int 尝试 = 0; 尝试 < 8; 尝试++)
            {
                GameObject 候选 = 候选列表[UnityEngine.Random.Range(0, 候选列表.Count)];
                if (候选 != null) return 候选;
            }
        }

        // 最后从装备管理取首个有效装备
        GameObject 兜底预制体 = 获取全局兜底装备预制体(掉率配置);
        return 兜底预制体;
    }

    /// <summary>按当前BOSS从套装管理器拿候选池：先专属套装，再通用套装池。</summary>
    private List<GameObject> 获取传奇套装候选池(装备掉率配置 掉率配置)
    {
        if (掉率配置 == null) return null;
        var 套装管理 =  掉率配置.套装管理;
        if (套装管理 == null) return null;

        // The boss's own set, looked up by 奖励套装名称Key, comes first; the general legendary pool is
        // used only when it returns nothing.
        var 候选传奇 = 套装管理.获取传奇BOSS专属套装掉落(this, 奖励套装名称Key);
        if (候选传奇 != null && 候选传奇.Count > 0)
        {
            return 候选传奇;
        }
        return 套装管理.获取传奇BOSS通用套装池();
    }

    private bool 尝试将装备发放到库存(GameObject 装备实例)
    {
        if (装备实例 == null || GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            return false;
        }

        try
        {
            // True means the inventory accepted the item; a missing inventory or an exception
            // gives false.
            return GamePlay.Instance.库存管理.拾取物品入库并按条件出售(装备实例);
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool 尝试通过标准拾取表现发放到库存(装备掉率配置 掉率配置, GameObject 装备实例, Vector3 起点)
    {
        if (装备实例 == null || 掉率配置 == null || 掉率配置.掉落物预制体 == null ||
            掉率配置.transform == null || 层级.Instance == null || 层级.Instance.掉落层 == null)
        {
            return false;
        }

        try
        {
            // Spawns a real drop object holding the equipment and clicks it at once in code, so
            // the normal pickup path and its animation store the item.
            GameObject 动画物 = UnityEngine.Object.Instantiate(掉率配置.掉落物预制体, 掉率配置.transform);
            if (动画物 == null)
            {
                return false;
            }

            动画物.transform.position = 起点;

            掉落物 掉落物组件 = 动画物.GetComponent<掉落物>();
            if (掉落物组件 == null)
            {
                UnityEngine.Object.Destroy(动画物);
                return false;
            }

            掉落物组件.装备 = 装备实例;
            掉落物组件.初始化掉落物();
            装备实例.transform.SetParent(层级.Instance.掉落层);
            掉落物组件.Click_掉落物();
            // True means the click ran without an exception; what the click did with the item is
            // not checked here.
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private GameObject 获取全局兜底装备预制体(装备掉率配置 掉率配置)
    {
        if (掉率配置 == null || 掉率配置.装备管理 == null)
        {
            return null;
        }

        // Categories are searched in a fixed order, from weapons through armour to 饰品, and the
        // first non-null equipment found is used.
        GameObject 兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.剑);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.斧);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.长柄);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.法杖);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.弓);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.盾);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.副手);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.头盔);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.衣服);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.裤子);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.靴子);
        if (兜底预制体 != null) return 兜底预制体;
        兜底预制体 = 从装备列表取首个有效预制体(掉率配置.装备管理.护手);
        if (兜底预制体 != null) return 兜底预制体;
        return 从装备列表取首个有效预制体(掉率配置.装备管理.饰品);
    }

    private GameObject 从装备列表取首个有效预制体(List<EquipBase> 列表)
    {
        if (列表 == null || 列表.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < 列表.Count; i++)
        {
            EquipBase 装备 = 列表[i];
            if (装备 != null)
            {
                return 装备.gameObject;
            }
        }
        return null;
    }

    // 各传奇BOSS 难度1~5 掉落等级表
    private void 获取BOSS掉落等级表(out int[] 最低表, out int[] 最高表)
    {
        // Each boss type picks its own table pair; any type not listed, including 龙, uses the 龙
        // tables.
        if (this is 传奇BOSS_小丑) 
        { 
            最低表 = 小丑掉落最低等级表; 
            最高表 = 小丑掉落最高等级表; 
        }
        else  if (this is 传奇BOSS_毒蛛王) 
        { 
            最低表 = 毒蛛王掉落最低等级表; 
            最高表 = 毒蛛王掉落最高等级表; 
        }
        else  if (this is 传奇BOSS_医生) 
        { 
            最低表 = 医生掉落最低等级表; 
            最高表 = 医生掉落最高等级表; 
        }
        else  if (this is 传奇BOSS_深红女爵) 
        { 
            最低表 = 深红女爵掉落最低等级表; 
            最高表 = 深红女爵掉落最高等级表; 
        }
        else   if (this is 传奇BOSS_虚空之主) 
        { 
            最低表 = 虚空之主掉落最低等级表; 
            最高表 = 虚空之主掉落最高等级表; 
        }
        else   if (this is 传奇BOSS_巫女) 
        { 
            最低表 = 巫女掉落最低等级表; 
            最高表 = 巫女掉落最高等级表; 
        }
        else  if (this is 传奇BOSS_恐怖小鹿) 
        { 
            最低表 = 恐怖小鹿掉落最低等级表; 
            最高表 = 恐怖小鹿掉落最高等级表; 
        }
        else 
        { 
            最低表 = 龙掉落最低等级表; 
            最高表 = 龙掉落最高等级表; 
        }
    }

    /// <summary>
    /// Tables are indexed by 选择难度 − 1. Each minimum equals the maximum of the previous entry; for
    /// example, 龙 at 选择难度 2 rolls 80–160.
    /// </summary>
    private static readonly int[] 龙掉落最低等级表 = { 30, 80, 160, 250, 340, 400 };
    private static readonly int[] 龙掉落最高等级表 = { 80, 160, 250, 340, 400, 550 };
    private static readonly int[] 小丑掉落最低等级表 = { 32, 85, 170, 260, 350, 410 };
    private static readonly int[] 小丑掉落最高等级表 = { 85, 170, 260, 350, 410, 550 };
    private static readonly int[] 毒蛛王掉落最低等级表 = { 34, 88, 175, 265, 355, 415 };
    private static readonly int[] 毒蛛王掉落最高等级表 = { 88, 175, 265, 355, 415, 550 };
    private static readonly int[] 医生掉落最低等级表 = { 35, 90, 180, 270, 360, 420 };
    private static readonly int[] 医生掉落最高等级表 = { 90, 180, 270, 360, 420, 550 };
    private static readonly int[] 深红女爵掉落最低等级表 = { 40, 100, 200, 300, 380, 440 };
    private static readonly int[] 深红女爵掉落最高等级表 = { 100, 200, 300, 380, 440, 550 };
    private static readonly int[] 虚空之主掉落最低等级表 = { 50, 120, 220, 320, 400, 460 };
    private static readonly int[] 虚空之主掉落最高等级表 = { 120, 220, 320, 400, 460, 550 };
    private static readonly int[] 巫女掉落最低等级表 = { 60, 140, 240, 340, 420, 480 };
    private static readonly int[] 巫女掉落最高等级表 = { 140, 240, 340, 420, 480, 550 };
    private static readonly int[] 恐怖小鹿掉落最低等级表 = { 70, 160, 260, 360, 440, 500 };
    private static readonly int[] 恐怖小鹿掉落最高等级表 = { 160, 260, 360, 440, 500, 550 };

    /// <summary>
    /// 获取传奇掉落等级：
    /// 极境模式按极境等级随机 [极境等级, 极境等级+200]（上限 3700，≥3500 时上限取 3700）；
    /// 难度5 使用地狱S范围；其余按BOSS掉落等级表。
    /// </summary>
    protected virtual int 获取传奇掉落等级()
    {
        if (是极境模式)
        {
            // Extreme range is [极境等级, min(3700, 极境等级 + 200)], and 3500 or above always reaches
            // 3700. For example, 1600 → 1600–1800, and 3600 → 3600–3700.
            long 极境随机最低 = Math.Max(1L, 极境等级);
            long 极境随机最高 = Math.Max(1L, Math.Min(3700L, 极境等级 + 200L));
            if (极境等级 >= 3500) 极境随机最高 = 3700L;
            int 随机最低 = (int)极境随机最低;
            int 随机最高 = (int)极境随机最高;
            return 安全随机等级(随机最低, 随机最高);
        }
        // 选择难度 is clamped into index 0–5. Index 5 (选择难度 6 or more) uses the 地狱S range; indices 0–4
        // read the tables.
        int 选择难度 = Mathf.Clamp(this.选择难度 - 1, 0, 5);
        if (选择难度 == 5)
        {
            int 最低, 最高;
            获取地狱S掉落等级范围(out 最低, out 最高);
            return 安全随机等级(最低, 最高);
        }

        int[] 最低表, 最高表;
        获取BOSS掉落等级表(out 最低表, out 最高表);
        return 安全随机等级(最低表[选择难度], 最高表[选择难度]);
    }

    protected int 安全随机等级(int 最低, int 最高)
    {
        // Both bounds are clamped to 1–3700 and swapped if reversed. Random.Range excludes its int
        // upper bound, hence the +1: 80–160 can return 160.
        int 实际最低 = Mathf.Clamp(最低, 1, 3700);
        int 实际最高 = Mathf.Clamp(最高, 1, 3700);
        if (实际最高 < 实际最低)
        {
            int 临时值 = 实际最低;
            实际最低 = 实际最高;
            实际最高 = 临时值;
        }
        return UnityEngine.Random.Range(实际最低, 实际最高 + 1);
    }

    private bool 尝试无配置兜底发奖()
    {
        try
        {
            GameObject 兜底预制体 = null;
            // Uses the first non-null Inspector pool entry, then the global fallback from the
            // GamePlay config, then the one from the 层级 config; with nothing found it returns
            // false.
            if (传奇掉落装备池 != null)
            {
                for (int i = 0; i < 传奇掉落装备池.Count; i++)
                {
                    if (传奇掉落装备池[i] != null) { 兜底预制体 = 传奇掉落装备池[i]; break; }
                }
            }
            if (兜底预制体 == null && GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null)
            {
                兜底预制体 = 获取全局兜底装备预制体(GamePlay.Instance.掉率配置);
            }
            if (兜底预制体 == null && 层级.Instance != null && 层级.Instance.掉率管理 != null)
            {
                兜底预制体 = 获取全局兜底装备预制体(层级.Instance.掉率管理);
            }
            if (兜底预制体 == null)
            {
                return false;
            }

            // The item is parented to the drop layer when one exists, otherwise to the boss
            // itself.
            Transform 父级 = 层级.Instance != null && 层级.Instance.掉落层 != null ? 层级.Instance.掉落层 : transform;
            // 使用对象池统一分配无配置兜底装备的实例ID（解决UID重复问题）
            GameObject 兜底装备 = null;
            try
            {
                兜底装备 = 装备对象池辅助.创建装备(兜底预制体, Vector3.zero, 父级);
            }
            catch { }
            if (兜底装备 == null)
            {
                兜底装备 = UnityEngine.Object.Instantiate(兜底预制体, 父级);
            }
            if (兜底装备 == null)
            {
                return false;
            }

            EquipBase 装备组件 = 兜底装备.GetComponent<EquipBase>();
            if (装备组件 != null)
            {
                装备组件.品质 = 7;
                装备组件.等级 = EquipData.限制装备等级(获取传奇掉落等级());
                装备组件.生成随机装备数值(false);
            }

            if (尝试将装备发放到库存(兜底装备))
            {
                return true;
            }

            // Returns true even when the item is only left loose at the boss position rather than
            // stored.
            兜底装备.transform.SetParent(父级);
            兜底装备.transform.position = transform.position;
            return true;
        }
        catch
        {
            return false;
        }
    }

    private int 获取传奇BOSS序号()
    {
        // Index used by the 地狱S table; any type not listed maps to 0, the 龙 entry.
        if (this is 传奇BOSS_龙) return 0;
        if (this is 传奇BOSS_小丑) return 1;
        if (this is 传奇BOSS_毒蛛王) return 2;
        if (this is 传奇BOSS_医生) return 3;
        if (this is 传奇BOSS_深红女爵) return 4;
        if (this is 传奇BOSS_虚空之主) return 5;
        if (this is 传奇BOSS_巫女) return 6;
        if (this is 传奇BOSS_恐怖小鹿) return 7;
        return 0;
    }

    // 地狱S难度掉落等级范围：[最高-150, 最高]
    private void 获取地狱S掉落等级范围(out int 最低, out int 最高)
    {
        // BOSS 序号：0=龙 1=小丑 2=毒蛛王 3=医生 4=深红女爵 5=虚空之主 6=巫女 7=恐怖小鹿
        switch (获取传奇BOSS序号())
        {
            case 0: 最高 = 550; break;
            case 1: 最高 = 700; break;
            case 2: 最高 = 850; break;
            case 3: 最高 = 1000; break;
            case 4: 最高 = 1150; break;
            case 5: 最高 = 1300; break;
            case 6: 最高 = 1425; break;
            case 7: 最高 = 1500; break;
            default: 最高 = 550; break;
        }
        // The range is the boss's 地狱S maximum minus 150 up to that maximum; for example, 巫女 rolls
        // 1275–1425.
        最低 = Mathf.Max(1, 最高 - 150);
    }

    // 按BOSS与难度查询掉落等级范围
    public static void 查询掉落等级范围(bool 是小丑, int 选择难度, out int 最低, out int 最高)
    {
        // The bool overload only ever picks "小丑" or "龙".
        查询掉落等级范围(是小丑 ? "小丑" : "龙", 选择难度, out 最低, out 最高);
    }

    public static void 查询掉落等级范围(string BOSS标识, int 选择难度, out int 最低, out int 最高)
    {
        // Static lookup by string id for callers without an instance; it clamps the difficulty the
        // same way as 获取传奇掉落等级, and unknown ids use the 龙 tables.
        int 难度索引 = Mathf.Clamp(选择难度 - 1, 0, 5);
        if (难度索引 == 5)
        {
            // The 地狱S maximum comes from the switch below, whose values must be kept equal to
            // those in 获取地狱S掉落等级范围, or displayed ranges will differ from actual drops.
            最高 = 获取地狱S最高等级(BOSS标识);
            最低 = Mathf.Max(1, 最高 - 150);
            return;
        }

        int[] 最低表, 最高表;
        switch (BOSS标识)
        {
            case "小丑": 最低表 = 小丑掉落最低等级表; 最高表 = 小丑掉落最高等级表; break;
            case "毒蛛王": 最低表 = 毒蛛王掉落最低等级表; 最高表 = 毒蛛王掉落最高等级表; break;
            case "医生": 最低表 = 医生掉落最低等级表; 最高表 = 医生掉落最高等级表; break;
            case "深红女爵": 最低表 = 深红女爵掉落最低等级表; 最高表 = 深红女爵掉落最高等级表; break;
            case "虚空之主": 最低表 = 虚空之主掉落最低等级表; 最高表 = 虚空之主掉落最高等级表; break;
            case "巫女": 最低表 = 巫女掉落最低等级表; 最高表 = 巫女掉落最高等级表; break;
            case "恐怖小鹿": 最低表 = 恐怖小鹿掉落最低等级表; 最高表 = 恐怖小鹿掉落最高等级表; break;
            default: 最低表 = 龙掉落最低等级表; 最高表 = 龙掉落最高等级表; break;
        }
        最低 = 最低表[难度索引];
        最高 = 最高表[难度索引];
    }

    private static int 获取地狱S最高等级(string BOSS标识)
    {
        switch (BOSS标识)
        {
            case "龙": return 550;
            case "小丑": return 700;
            case "毒蛛王": return 850;
            case "医生": return 1000;
            case "深红女爵": return 1150;
            case "虚空之主": return 1300;
            case "巫女": return 1425;
            case "恐怖小鹿": return 1500;
            default: return 550;
        }
    }
    #endregion
}
