/*
 * Holds the core data and helpers of a pooled projectile component. Awake snapshots the prefab's
 * serialized values so each reuse can restore them before new growth bonuses are applied. Static
 * dictionaries keyed by instance ID rate-limit per-target effects such as "Miss" text and are
 * pruned on a timer. Other helpers decide when a legendary boss ignores hits, hide or restore the
 * projectile's own renderers when effects are switched off in settings, and retune physics or
 * trails for particular skills.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System;
using System.Collections.Generic;
[RequireComponent(typeof(技能成长))]
public partial class 子弹Base : MonoBehaviour
{
    private const bool 开启MP调试日志 = false;
    private const bool 开启抛物线坐标日志 = false;
    private const bool 开启伤害调试日志 = false;
    private const float 大数值量化阈值 = 100000f;
    private const int 手里剑投射物排序层级 = 15;
    private const float Miss飞字最小间隔 = 2f;
    private const float Miss飞字冷却清理间隔 = 5f;
    /// <summary>
    /// Shared by every projectile: maps a target's instance ID to the earliest time its next "Miss"
    /// text may appear.
    /// </summary>
    private static readonly Dictionary<int, float> Miss飞字下次允许时间 = new Dictionary<int, float>();
    private static float Miss飞字下次清理时间;

    /// <summary>
    /// Uses the translation only when it is non-empty and differs from the key itself; otherwise
    /// the caller's fallback text is shown.
    /// </summary>
    private static string 取本地化飞字(string key, string fallback)
    {
        string 翻译 = I2.Loc.LocalizationManager.GetTranslation(key, true);
        if (!string.IsNullOrEmpty(翻译) && 翻译 != key)
            return 翻译;
        return fallback;
    }

    /// <summary>
    /// Shows at most one "Miss" per target every 2 seconds. Example: a miss at t=10 stores 12, a
    /// miss at t=11 is dropped, and a miss at t=12.0 shows again.
    /// </summary>
    private static void 尝试发射Miss飞字(character 目标)
    {
        if (目标 == null || GamePlay.Instance == null)
            return;
        // Every 5 seconds, expired entries are removed so the dictionary does not grow with dead
        // targets. Keys are gathered into a scratch list first, because removing entries while
        // enumerating a Dictionary throws.
        if (Time.time >= Miss飞字下次清理时间)
        {
            Miss飞字下次清理时间 = Time.time + Miss飞字冷却清理间隔;
            _冷却清理键缓存.Clear();
            foreach (var kv in Miss飞字下次允许时间)
            {
                if (kv.Value <= Time.time)
                    _冷却清理键缓存.Add(kv.Key);
            }
            for (int i = 0; i < _冷却清理键缓存.Count; i++)
                Miss飞字下次允许时间.Remove(_冷却清理键缓存[i]);
            _冷却清理键缓存.Clear();
        }
        int key = 目标.GetInstanceID();
        if (Miss飞字下次允许时间.TryGetValue(key, out float nextAllowed) && Time.time < nextAllowed)
            return;
        // The time is stored before the text is emitted, so any further miss in the same frame is
        // suppressed.
        Miss飞字下次允许时间[key] = Time.time + Miss飞字最小间隔;
        GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.闪避, "Miss");
    }

    /// <summary>
    /// Counts active pets under the pet layer that have a character component and are not dead,
    /// capped at 5. Example: seven live pets give 5, and the loop stops as soon as the fifth one is
    /// found.
    /// </summary>
    private static int 获取宠物协同层数()
    {
        if (层级.Instance == null || 层级.Instance.宠物层 == null)
            return 0;

        int 层数 = 0;
        Transform 宠物层 = 层级.Instance.宠物层;
        for (int i = 0; i < 宠物层.childCount; i++)
        {
            Transform child = 宠物层.GetChild(i);
            if (child == null || !child.gameObject.activeInHierarchy)
                continue;

            character 宠物 = child.GetComponent<character>();
            if (宠物 == null || 宠物.状态 == 角色状态.死亡)
                continue;

            层数++;
            if (层数 >= 5)
                return 5;
        }
        return 层数;
    }

    /// <summary>
    /// True only for a BOSS-type character whose Monster is flagged legendary while the current
    /// time is still before that target's next hittable time.
    /// </summary>
    private static bool 传奇BOSS处于受击免疫窗口(character 目标)
    {
        if (目标 == null || 目标.类型 != character.角色类型.BOSS)
            return false;

        Monster 怪物 = 目标.GetComponent<Monster>();
        return 怪物 != null && 怪物.是传奇BOSS && Time.time < 目标.传奇BOSS下次可受击时间;
    }

    /// <summary>
    /// A legendary boss counts as fully immune when its extra damage multiplier for this projectile
    /// and attacker is zero or negative. Without a 传奇BOSS基类 component the result is false.
    /// </summary>
    private static bool 传奇BOSS当前完全免伤(character 目标, 子弹Base 子弹, character 攻击者)
    {
        if (目标 == null || 目标.类型 != character.角色类型.BOSS)
            return false;

        Monster 怪物 = 目标.GetComponent<Monster>();
        if (怪物 == null || !怪物.是传奇BOSS)
            return false;

        传奇BOSS基类 传奇BOSS = 目标.GetComponent<传奇BOSS基类>();
        return 传奇BOSS != null && 传奇BOSS.获取额外受击伤害倍率(子弹, 攻击者) <= 0f;
    }
    // 伤害计算
    [Tooltip("继承自父技能的属性配置")]
    public SkillBase 父技能;
    /// <summary>
    /// Stored as long, as is 物理附加伤害倍率, and restored to the prefab value on every reuse.
    /// </summary>
    public long 伤害倍率;
    [Tooltip("技能成长伤害是否已由释放流程应用，防止子弹延迟计算重复叠加")]
    public bool 技能成长伤害已应用;
    public long 物理附加伤害倍率; // 用于额外的物理伤害计算
    [Tooltip("0表示无法穿透")]
    public int 穿透;
    public float 子弹速度;
    public float 生命周期;
    public 子弹形态 形态;
    [Tooltip("自动追踪的实体目标")]
    public GameObject 目标;
    public GameObject 击中效果;
    public Vector3 击中效果偏移;
    public GameObject 销毁效果;
    [Range(0, 10)]
    public float 击退;
    public character 释放人;
    [HideInInspector]
    public character 归属玩家;
    [HideInInspector]
    public string 归属技能名;
    [HideInInspector]
    public SkillBase 归属技能引用;
    [HideInInspector]
    public int 归属玩家角色ID;
    [HideInInspector]
    public string 归属玩家名称;
    [HideInInspector]
    public character.职业 归属玩家职业;

    public float 环绕半径;
    [Range(0, 360)]
    public float 环绕初始角度;
    private Rigidbody2D rb2d;
    private Transform target;
    public bool 物理刚体;
    public GameObject 衍生子弹;
    public AudioClip 击中音效;
    public AudioClip 销毁音效;
    public AudioClip 创建音效;
    public float 允许释放技能计时;
    private float originalLifetime;

    // 吸血冷却管理
    private float 上次吸血时间;
    /// <summary>
    /// Minimum interval, in seconds, between two life-steal procs of this projectile.
    /// </summary>
    private const float 吸血冷却间隔 = 1f;

    // 雷鸣霹雳触发冷却管理
    private static float 绩效奖金上次触发时间;
    private const float 忍法雷袭触发间隔 = 0.02f;
    /// <summary>
    /// Keyed by instance ID and shared by all projectiles, so a cooldown set by one projectile also
    /// blocks the others for the same key.
    /// </summary>
    private static readonly Dictionary<int, float> 忍法雷袭下次允许触发时间 = new Dictionary<int, float>();
    private const float 雷袭特效间隔 = 0.25f;
    private static readonly Dictionary<int, float> 雷袭特效下次允许时间 = new Dictionary<int, float>();

    // 剑魂触发冷却管理
    private static readonly Dictionary<int, float> 剑魂下次允许触发时间 = new Dictionary<int, float>();
    private static readonly Dictionary<int, float> 剑魂触发累积概率 = new Dictionary<int, float>();
    // ========== 子弹弹射：内置被动计数 ==========
    private static readonly List<(character c, float dist)> _弹射候选缓存 = new List<(character, float)>();
    private static readonly List<character> _嫁祸可选目标缓存 = new List<character>();
    private static Material 飞剑拖尾材质缓存;
    private const bool 开启剑魂调试日志 = false;
    private static readonly bool 开启球状闪电调试日志;
    private const float 词条球状闪电最短触发间隔 = 0.12f;
    private static readonly Dictionary<int, float> 球状闪电词条下次可触发时间 = new Dictionary<int, float>();
    private const int 临时触发技能最大数量 = 48;
    private Vector3 startPoint;
    private Vector3 controlPoint;
    private Vector3 endPoint;
    private float timeElapsed;
    private float 螺旋追踪角度;
    private bool 魔丸曲线已初始化;
    private float 魔丸曲线总时长;
    private bool 御雷苦无曲线已初始化;
    private Vector3 御雷苦无上一目标位置;
    private float 御雷苦无曲线总时长;
    private float 御雷苦无环绕角度;
    private Vector3 direction;
    public bool 已销毁;
    private BuffSkill 缓存BuffSkill;
    private BuffSkill 临时BuffSkill缓存;
    private BuffSkill 预制体主BuffSkill;
    private BuffSkill 运行时主BuffSkill;
    private 击中效果 缓存击中效果;
    private 击中效果 预制体击中效果;
    private float 原始Buff触发概率;
    private float 原始击中效果数值;
    private 属性增伤 缓存属性增伤;
    /// <summary>
    /// Static map from Transform to its running tween, shared by all projectiles.
    /// </summary>
    private static readonly Dictionary<Transform, Tween> activeTweens = new Dictionary<Transform, Tween>();
    private const float TWEEN_REUSE_THRESHOLD = 0.05f;
    private static float lastTweenCleanupTime;
    private const float TWEEN_CLEANUP_INTERVAL = 5f;
    private const float BATTLE_TWEEN_CLEANUP_INTERVAL = 3f;
    private const float SMALL_SET_TWEEN_CLEANUP_INTERVAL = 8f;
    private const int TWEEN_CLEANUP_SMALL_SET_THRESHOLD = 48;
    private static readonly List<Transform> _tweenCleanupKeys = new List<Transform>();
    private static readonly List<int> _冷却清理键缓存 = new List<int>();
    private static float _下次冷却字典清理时间;
    private const float 冷却字典清理间隔 = 5f;
    private bool _抛物线协程运行中;
    private Transform cachedTransform;
    private Vector2 cachedDirection;
    private Vector3 cachedScale;
    /// <summary>释放时累积的弹射次数。</summary>
    private int 天赋弹射剩余;
    /// <summary>弹射每跳承载比例。</summary>
    private const float 天赋弹射减伤比例 = 0.1f;
    /// <summary>实际给出的伤害（含减伤/暴击）。</summary>
    private long 最后实际伤害;
    /// <summary>
    /// The 原始 fields below hold the prefab values captured in Awake, and the reset methods copy
    /// them back on reuse.
    /// </summary>
    private bool 通用投射物天赋已初始化;
    private int 原始穿透;
    private long 原始伤害倍率;
    private long 原始物理附加伤害倍率;
    private float 原始击退;
    private float 原始子弹速度;
    private float 原始生命周期;
    private 子弹形态 原始形态;
    private float 原始环绕半径;
    private float 原始环绕初始角度;
    private float 原始曲线强度;
    private float 原始波动频率;
    private float 原始波动幅度;
    private Vector3 原始本地缩放;
    private Vector2 原始胶囊尺寸;
    private CircleCollider2D 缓存圆形碰撞体;
    private CapsuleCollider2D 缓存胶囊碰撞体;
    private const int 雷电领域单目标最大命中次数 = 3;
    private bool _木桩统计模拟中;
    private float 雷霆铠甲下次允许重复命中时间;
    private const float 雷霆铠甲重复命中间隔 = 0.1f;
    private float 火焰雨下次允许重复命中时间;
    private const float 火焰雨重复命中间隔 = 1f;
    private bool 火焰雨已接管物理触发器;
    private float 火焰雨缓存检测半径;
    // ========== 剑圣穿梭状态 ==========
    public int 剑圣穿梭剩余;
    public int 剑圣穿梭初始次数;
    public float 剑圣穿梭伤害加成;
    private bool 剑圣飞剑可穿梭;
    /// <summary>
    /// Exact skill names that are eligible for sword-shuttling; lookup is by whole-string match.
    /// </summary>
    private static readonly HashSet<string> 剑圣飞剑技能白名单 = new HashSet<string>
    {
        "寂静之刃", "剑气", "歼灭之剑", "剑之领域",
        "御剑术·飞剑阵", "御剑术·飞剑连发", "御剑术·飞剑决", "御剑术·剑雨"
    };
    private const int 剑魂飞剑最大同时存在 = 10;
    private const int 万剑归宗飞剑最大同时存在 = 10;
    private const string 飞剑战斗排序层 = "Default";
    /// <summary>
    /// Per-frame caches keyed by instance ID, for the burning state and the frame number it was
    /// computed in.
    /// </summary>
    private static readonly Dictionary<int, bool> _子弹燃烧状态帧缓存 = new Dictionary<int, bool>();
    private static readonly Dictionary<int, int> _子弹燃烧帧号缓存 = new Dictionary<int, int>();

    /// <summary>
    /// Returns 0 without a cached 属性增伤. Otherwise the parent skill computes the final value; with
    /// no parent the increase is clamped at 0 and multiplied by 1.5, e.g. 20 becomes 30.
    /// </summary>
    private float 获取当前属性增伤值()
    {
        if (缓存属性增伤 == null)
            return 0f;
        return 父技能 != null ? 父技能.获取最终属性增伤值(缓存属性增伤.增加值) : Mathf.Max(0f, 缓存属性增伤.增加值) * 1.5f;
    }

    /// <summary>
    /// Runs before any runtime changes, so the snapshot holds prefab values. The BuffSkill trigger
    /// chance and the hit-effect value live on components of this same object, so they are recorded
    /// here for later restore.
    /// </summary>
    private void Awake()
    {
        缓存原始参数();
        预制体主BuffSkill = GetComponent<BuffSkill>();
        原始Buff触发概率 = 预制体主BuffSkill != null ? 预制体主BuffSkill.触发概率 : 0f;
        预制体击中效果 = GetComponent<击中效果>();
        原始击中效果数值 = 预制体击中效果 != null ? 预制体击中效果.数值 : 0f;
    }

    /// <summary>
    /// The collider radius and size are recorded only when such a collider exists; the collider
    /// references are cached here for the reset path.
    /// </summary>
    private void 缓存原始参数()
    {
        原始穿透 = 穿透;
        原始伤害倍率 = 伤害倍率;
        原始物理附加伤害倍率 = 物理附加伤害倍率;
        原始击退 = 击退;
        原始子弹速度 = 子弹速度;
        原始生命周期 = 生命周期;
        原始形态 = 形态;
        原始环绕半径 = 环绕半径;
        原始环绕初始角度 = 环绕初始角度;
        原始曲线强度 = 曲线强度;
        原始波动频率 = waveFrequency;
        原始波动幅度 = waveAmplitude;
        // Falls back to unit scale if no transform is available.
        原始本地缩放 = transform != null ? transform.localScale : Vector3.one;
        缓存圆形碰撞体 = GetComponent<CircleCollider2D>();
        if (缓存圆形碰撞体 != null)
            原始圆形半径 = 缓存圆形碰撞体.radius;
        缓存胶囊碰撞体 = GetComponent<CapsuleCollider2D>();
        if (缓存胶囊碰撞体 != null)
            原始胶囊尺寸 = 缓存胶囊碰撞体.size;
    }

    /// <summary>
    /// A fuller reset than 重置池化成长数值: it also restores motion parameters, curve progress, scale and
    /// collider sizes.
    /// </summary>
    private void 重置可变参数到原始值()
    {
        伤害倍率 = 原始伤害倍率;
        技能成长伤害已应用 = false;
        物理附加伤害倍率 = 原始物理附加伤害倍率;
        穿透 = 原始穿透;
        击退 = 原始击退;
        子弹速度 = 原始子弹速度;
        生命周期 = 原始生命周期;
        形态 = 原始形态;
        环绕半径 = 原始环绕半径;
        环绕初始角度 = 原始环绕初始角度;
        曲线强度 = 原始曲线强度;
        waveFrequency = 原始波动频率;
        waveAmplitude = 原始波动幅度;
        timeElapsed = 0f;
        魔丸曲线已初始化 = false;
        魔丸曲线总时长 = 0f;
        御雷苦无曲线已初始化 = false;
        御雷苦无曲线总时长 = 0f;
        // Each reuse starts the orbit at a fresh random angle between 0 and 2π radians, so reused
        // projectiles do not overlap.
        御雷苦无环绕角度 = UnityEngine.Random.Range(0f, Mathf.PI * 2f);

        // Scale is restored only after cachedTransform has been assigned.
        if (cachedTransform != null)
        {
            cachedTransform.localScale = 原始本地缩放;
        }

        // The radius is written back only when the recorded value is non-negative, and the capsule
        // only when its recorded size is non-zero.
        if (缓存圆形碰撞体 != null && 原始圆形半径 >= 0f)
        {
            缓存圆形碰撞体.radius = 原始圆形半径;
        }

        if (缓存胶囊碰撞体 != null && 原始胶囊尺寸 != Vector2.zero)
        {
            缓存胶囊碰撞体.size = 原始胶囊尺寸;
        }
    }
    /// <summary>
    /// 对象池取出时调用：将成长相关数值恢复为原始值，避免沿用旧值计算伤害。
    /// </summary>
    public void 重置池化成长数值()
    {
        伤害倍率 = 原始伤害倍率;
        物理附加伤害倍率 = 原始物理附加伤害倍率;
        生命周期 = 原始生命周期;
        击退 = 原始击退;
        穿透 = 原始穿透;
        技能成长伤害已应用 = false;
        if (预制体主BuffSkill != null)
            预制体主BuffSkill.触发概率 = 原始Buff触发概率;
        if (预制体击中效果 != null)
            预制体击中效果.数值 = 原始击中效果数值;
    }
    /// <summary>
    /// Searches every 子弹Base in the scene, inactive ones included, so its cost grows with the
    /// number of pooled objects.
    /// </summary>
    public static void 同步全局子弹外观屏蔽状态()
    {
        子弹Base[] 子弹列表 = UnityEngine.Object.FindObjectsByType<子弹Base>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < 子弹列表.Length; i++)
        {
            if (子弹列表[i] != null)
                子弹列表[i].同步外观屏蔽状态();
        }
    }
    // ===== 延迟命中后销毁（仅延迟，不改变命中流程） =====
    private IEnumerator 延迟命中后销毁(float 延迟时间)
    {
        if (!已销毁)
        {
            已销毁 = true;
            // The second argument false kills the tweens without jumping them to their end values.
            DOTween.Kill(transform, false);

            Collider2D col = GetComponent<Collider2D>();
            if (col != null)
                col.enabled = false;

            Rigidbody2D rb = GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.linearVelocity = Vector2.zero;
                rb.angularVelocity = 0f;
                rb.simulated = false;
            }

            yield return 协程优化工具.等待(延迟时间);

            子弹池标记 drop = GetComponent<子弹池标记>();
            if (drop != null && drop.是否来自对象池())
                StartCoroutine(播放销毁效果并归还到对象池());
            else
                StartCoroutine(彻底销毁(0f));
        }
    }

    public void 同步外观屏蔽状态()
    {
        if (设置UI.特效已屏蔽)
        {
            屏蔽子弹外观();
            return;
        }

        恢复子弹外观();
    }

    /// <summary>
    /// Only renderers that are currently enabled are recorded, so restoring does not switch on
    /// renderers that were off by design.
    /// </summary>
    private void 屏蔽子弹外观()
    {
        记录并禁用渲染器(获取当前子弹直属渲染器<SpriteRenderer>(), _被屏蔽的精灵渲染器);
        记录并禁用渲染器(获取当前子弹直属渲染器<TrailRenderer>(), _被屏蔽的拖尾渲染器);
        记录并禁用渲染器(获取当前子弹直属渲染器<LineRenderer>(), _被屏蔽的线段渲染器);
    }

    private void 恢复子弹外观()
    {
        恢复渲染器(_被屏蔽的精灵渲染器);
        恢复渲染器(_被屏蔽的拖尾渲染器);
        恢复渲染器(_被屏蔽的线段渲染器);
    }

    /// <summary>
    /// Falls back to the GameObject name when there is no parent skill or its name differs.
    /// </summary>
    private bool 是手里剑投射物()
    {
        if (父技能 != null && 父技能.技能名 == "手里剑")
            return true;
        return gameObject.name.Contains("手里剑");
    }

    /// <summary>
    /// Enables every sprite, including inactive children, raises alpha to 1 only when it is below
    /// 0.95, and lifts the sorting order to at least 15 before 层级.限制战斗特效层级 clamps it.
    /// </summary>
    private void 确保手里剑投射物可见()
    {
        if (!是手里剑投射物())
            return;

        SpriteRenderer[] 精灵列表 = GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < 精灵列表.Length; i++)
        {
            SpriteRenderer sr = 精灵列表[i];
            if (sr == null)
                continue;
            sr.enabled = true;
            Color c = sr.color;
            if (c.a < 0.95f)
            {
                c.a = 1f;
                sr.color = c;
            }
            sr.sortingOrder = 层级.限制战斗特效层级(Mathf.Max(sr.sortingOrder, 手里剑投射物排序层级));
        }
    }

    private static void 记录并禁用渲染器<T>(T[] 渲染器列表, List<T> 已屏蔽列表) where T : Renderer
    {
        for (int i = 0; i < 渲染器列表.Length; i++)
        {
            T renderer = 渲染器列表[i];
            if (renderer == null || !renderer.enabled)
                continue;

            // The Contains check keeps repeated hide calls from recording the same renderer twice.
            if (!已屏蔽列表.Contains(renderer))
                已屏蔽列表.Add(renderer);

            renderer.enabled = false;
        }
    }

    /// <summary>
    /// Null entries are skipped, and the list is cleared so the next hide starts fresh.
    /// </summary>
    private static void 恢复渲染器<T>(List<T> 已屏蔽列表) where T : Renderer
    {
        for (int i = 已屏蔽列表.Count - 1; i >= 0; i--)
        {
            T renderer = 已屏蔽列表[i];
            if (renderer != null)
                renderer.enabled = true;
        }
        已屏蔽列表.Clear();
    }

    private static readonly List<Renderer> _渲染器过滤缓存 = new List<Renderer>();

    /// <summary>
    /// Keeps only renderers whose nearest 子弹Base ancestor is this one. Renderers that belong to a
    /// nested projectile are therefore left to that projectile. The result is copied into a new
    /// array because the filter list is a shared static buffer.
    /// </summary>
    private T[] 获取当前子弹直属渲染器<T>() where T : Renderer
    {
        T[] 所有渲染器 = GetComponentsInChildren<T>(true);
        _渲染器过滤缓存.Clear();

        for (int i = 0; i < 所有渲染器.Length; i++)
        {
            T renderer = 所有渲染器[i];
            if (renderer == null)
                continue;
            if (renderer.GetComponentInParent<子弹Base>(true) != this)
                continue;
            _渲染器过滤缓存.Add(renderer);
        }

        T[] 结果 = new T[_渲染器过滤缓存.Count];
        for (int i = 0; i < _渲染器过滤缓存.Count; i++)
        {
            结果[i] = (T)_渲染器过滤缓存[i];
        }

        return 结果;
    }

    private GameObject _缓存目标对象;
    private character _缓存目标角色;
    private Collider2D _缓存目标碰撞体;

    /// <summary>
    /// Fetches the character and collider again only when the target object has changed or the
    /// cached character is missing. A null target clears all three caches.
    /// </summary>
    private void 刷新目标缓存()
    {
        if (目标 == null)
        {
            _缓存目标对象 = null;
            _缓存目标角色 = null;
            _缓存目标碰撞体 = null;
            return;
        }
        if (_缓存目标对象 != 目标 || _缓存目标角色 == null)
        {
            _缓存目标对象 = 目标;
            _缓存目标角色 = 目标.GetComponent<character>();
            _缓存目标碰撞体 = 目标.GetComponent<Collider2D>();
        }
    }

    private static float _缓存场景缩放值 = 1f;
    private static float _下次场景缩放刷新时间;
    private static 设置UI _缓存设置UI;

    /// <summary>
    /// Reads the settings scale at most once every 0.25 s and uses 1 when the settings panel cannot
    /// be found.
    /// </summary>
    private static float 获取缓存场景缩放()
    {
        if (Time.time < _下次场景缩放刷新时间)
            return _缓存场景缩放值;
        _下次场景缩放刷新时间 = Time.time + 0.25f;
        if (_缓存设置UI == null && 层级.Instance != null && 层级.Instance.设置UI != null)
            _缓存设置UI = 层级.Instance.设置UI.GetComponent<设置UI>();
        _缓存场景缩放值 = _缓存设置UI != null ? _缓存设置UI.场景缩放 : 1f;
        return _缓存场景缩放值;
    }

    private bool _命中后物理堆叠中;

    /// <summary>
    /// Turns the projectile into a light dynamic body that falls with gravity. The flag makes
    /// repeated calls do nothing. Coroutines and tweens are stopped first so scripted motion does
    /// not fight the physics, and the collider becomes solid instead of a trigger.
    /// </summary>
    private void 进入命中后物理堆叠态()
    {
        if (_命中后物理堆叠中 || 已销毁)
            return;

        _命中后物理堆叠中 = true;
        StopAllCoroutines();
        _抛物线协程运行中 = false;
        CleanupTween();
        形态 = 子弹形态.近战;

        // The same exclude mask is applied to both the collider and the rigidbody.
        int 忽略图层 = -130;

        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = true;
            col.isTrigger = false;
            col.excludeLayers = 忽略图层;
        }

        if (rb2d == null)
            rb2d = GetComponent<Rigidbody2D>();
        if (rb2d != null)
        {
            rb2d.simulated = true;
            rb2d.bodyType = RigidbodyType2D.Dynamic;
            rb2d.gravityScale = 1f;
            rb2d.constraints = RigidbodyConstraints2D.None;
            rb2d.angularDamping = 0.2f;
            rb2d.linearDamping = 0.2f;
            rb2d.mass = 0.001f;
            rb2d.excludeLayers = 忽略图层;
        }
    }

    /// <summary>
    /// Only for 球状闪电: it forces a trigger collider and a still kinematic body, so the projectile
    /// detects overlaps without pushing or being pushed.
    /// </summary>
    private void 应用球状闪电无实体碰撞保护()
    {
        if (父技能 == null || 父技能.技能名 != "球状闪电")
            return;

        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = true;
            col.isTrigger = true;
        }
        if (rb2d == null)
            rb2d = GetComponent<Rigidbody2D>();
        if (rb2d != null)
        {
            rb2d.bodyType = RigidbodyType2D.Kinematic;
            rb2d.gravityScale = 0f;
            rb2d.linearVelocity = Vector2.zero;
            rb2d.angularVelocity = 0f;
        }
    }

    private TrailRenderer 附魔箭拖尾组件;
    private bool 已应用附魔箭拖尾;
    private bool 已应用火焰剑外观;
    private bool 已应用火焰剑拖尾;
    private TrailRenderer 火焰剑拖尾组件;
    private static Material 附魔箭拖尾材质缓存;

    private bool 是否附魔箭激活()
    {
        if (释放人 == null || 释放人.类型 != character.角色类型.玩家)
            return false;

        return TalentEffectHelper.是否激活附魔箭(释放人);
    }

    private static Material _弹射拖尾材质缓存;

    private static readonly Stack<GameObject> _弹射投射物池 = new Stack<GameObject>();
    private const int 弹射投射物池上限 = 96;

    private static readonly Stack<GameObject> _临时飞剑对象池 = new Stack<GameObject>();
    private const int 临时飞剑对象池上限 = 48;

    private Collider2D _缓存自身碰撞体;

    /// <summary>
    /// Created lazily from the Sprites/Default shader and shared by all projectiles. It stays null
    /// if the shader is not found, and the trail then keeps its current material.
    /// </summary>
    private static Material 获取默认拖尾材质()
    {
        if (附魔箭拖尾材质缓存 == null)
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader != null)
                附魔箭拖尾材质缓存 = new Material(shader);
        }
        return 附魔箭拖尾材质缓存;
    }

    /// <summary>
    /// Runs once per activation. The trail child object is built on first use and reused after
    /// that. Clear drops points left from a previous life so no streak jumps from the old position.
    /// </summary>
    private void 尝试应用附魔箭拖尾()
    {
        if (已应用附魔箭拖尾)
            return;

        if (!是否附魔箭激活())
            return;

        已应用附魔箭拖尾 = true;

        if (附魔箭拖尾组件 == null)
        {
            GameObject trailObj = new GameObject("附魔箭紫色拖尾");
            trailObj.transform.SetParent(transform, false);
            trailObj.transform.localPosition = Vector3.zero;

            附魔箭拖尾组件 = trailObj.AddComponent<TrailRenderer>();
            附魔箭拖尾组件.time = 0.28f;
            附魔箭拖尾组件.startWidth = 0.022f;
            附魔箭拖尾组件.endWidth = 0.002f;
            附魔箭拖尾组件.minVertexDistance = 0.02f;
            附魔箭拖尾组件.numCornerVertices = 3;
            附魔箭拖尾组件.numCapVertices = 3;
            附魔箭拖尾组件.autodestruct = false;
            附魔箭拖尾组件.alignment = LineAlignment.View;
            附魔箭拖尾组件.sortingOrder = 4;

            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(0.86f, 0.43f, 1f), 0f),
                    new GradientColorKey(new Color(0.56f, 0.18f, 0.95f), 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0.95f, 0f),
                    new GradientAlphaKey(0f, 1f)
                });
            附魔箭拖尾组件.colorGradient = gradient;
        }

        Material defaultMaterial = 获取默认拖尾材质();
        if (defaultMaterial != null)
            附魔箭拖尾组件.sharedMaterial = defaultMaterial;

        附魔箭拖尾组件.enabled = true;
        附魔箭拖尾组件.emitting = true;
        附魔箭拖尾组件.Clear();
    }

    /// <summary>
    /// Only for player casters. The fire-mage effect applies only to skills whose names contain
    /// 奥术冲击 or 奥术球, and the flag passed tells which of the two it is.
    /// </summary>
    private void 应用幻化特效()
    {
        if (释放人 == null || 释放人.类型 != character.角色类型.玩家)
            return;
        if (幻化效果辅助.检测幻化效果(释放人, 幻化效果类型.火法师) && 父技能 != null)
        {
            bool 奥术冲击 = 父技能.技能名 != null && 父技能.技能名.Contains("奥术冲击");
            bool 奥术球 = 父技能.技能名 != null && 父技能.技能名.Contains("奥术球");
            if (奥术冲击 || 奥术球)
                幻化特效管理器.Instance.应用火法师特效(gameObject, 奥术球);
        }
        if (幻化效果辅助.检测幻化效果(释放人, 幻化效果类型.森之妖精))
            幻化特效管理器.Instance.应用森之妖精特效(gameObject, 释放人);
    }

    /// <summary>
    /// Stops emitting and disables the trail instead of destroying it, so the next activation can
    /// reuse the component.
    /// </summary>
    private void 重置附魔箭拖尾()
    {
        已应用附魔箭拖尾 = false;
        if (附魔箭拖尾组件 != null)
        {
            附魔箭拖尾组件.emitting = false;
            附魔箭拖尾组件.Clear();
            附魔箭拖尾组件.enabled = false;
        }
    }

    /// <summary>
    /// Resolves the skill name from the parent skill first, then the owning skill reference, then
    /// the stored owning skill name.
    /// </summary>
    private bool 是魔法剑系技能()
    {
        string 技能名 = 父技能 != null ? 父技能.技能名 : null;
        if (string.IsNullOrEmpty(技能名) && 归属技能引用 != null)
            技能名 = 归属技能引用.技能名;
        if (string.IsNullOrEmpty(技能名) && !string.IsNullOrEmpty(归属技能名))
            技能名 = 归属技能名;
        return !string.IsNullOrEmpty(技能名) && 技能名.Contains("魔法剑");
    }

    /// <summary>
    /// Sums the non-negative 属性增伤百分比 of every equipped affix named 词条_火焰剑 on the caster's player
    /// owner. Example: 15 and 10 give 25. A negative value adds 0 but still counts as found, so
    /// true can come back with a multiplier of 0.
    /// </summary>
    private bool 尝试获取火焰剑词条倍率(out float 倍率)
    {
        倍率 = 0f;
        if (释放人 == null)
            return false;
        if (!是魔法剑系技能())
            return false;

        character 主人 = SkillBase.查找玩家主人(释放人);
        if (主人 == null || 主人.角色队伍 != character.队伍.玩家)
            return false;

        var 装备词条 = 主人.获取所有装备词条();
        if (装备词条 == null || 装备词条.Count == 0)
            return false;

        bool 命中 = false;
        float 总倍率 = 0f;
        for (int i = 0; i < 装备词条.Count; i++)
        {
            词条base 词条 = 装备词条[i];
            if (词条 == null || 词条.词条名称 != "词条_火焰剑")
                continue;
            总倍率 += Mathf.Max(0f, 词条.属性增伤百分比);
            命中 = true;
        }

        if (!命中)
            return false;

        倍率 = 总倍率;
        return true;
    }
}
