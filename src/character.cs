/*
 * Part of the character class that picks which Animator and SpriteRenderer actually drive a
 * character's visuals, writes movement and trigger parameters to them, and holds the character's
 * stat, timer and cooldown fields. For native-mode monsters and BOSSes, 确保原生存列帧视觉层 can move
 * rendering onto a dedicated child object and disable the root's Animator and SpriteRenderer.
 * Animator lookup is cached in _缓存Animator and _已缓存Animator, and 重置原生Animator缓存 must run after any
 * change to the visual hierarchy so the next lookup probes again. The file also sets the wander
 * velocity and facing on each physics step and starts two cooldown-gated timed effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public partial class character : CharacterBase
{
    private const bool 开启敌人AI调试日志 = false;
    public const float 默认初始移动速度 = 2f;
    public const float 玩家实际移速上限倍率 = 1.5f;
    /// <summary>
    /// Drives the branching here: only 怪物 and BOSS get the native visual child and the
    /// move-animation sync, 宠物 never wanders on its own, and 玩家 stands still when no enemy is
    /// alive.
    /// </summary>
    public character.角色类型 类型;
    public string 描述;
    public bool 角色锁定;
    public character.队伍 角色队伍;
    /// <summary>
    /// 标记是否由镜BOSS运行时克隆生成，仅存在于本局内存中。
    /// </summary>
    [NonSerialized]
    public 镜像BOSS标记 镜世界镜像标记;
    [HideInInspector]
    public character 宠物主人;
    [HideInInspector]
    public SkillBase 召唤技能引用;

    public Transform 技能表;
    /// <summary>
    /// Child object name shared by the creator, both visual lookups and 设置原生动画移动, so all of them
    /// must use this same constant.
    /// </summary>
    private const string 原生存列帧视觉层名 = "__原生存列帧视觉层";

    /// <summary>
    /// Probes in a fixed order. First an enabled Animator on the 原生存列帧视觉层名 child, then an enabled
    /// root Animator, then an enabled one on the "__幻化外观层" child, then the first other enabled
    /// Animator in any descendant, and finally any descendant Animator even if disabled. The native
    /// child comes first because 确保原生存列帧视觉层 disables the root Animator once that child exists.
    /// </summary>
    private Animator 获取原生Animator()
    {
        // The flag is set even when the probe finds nothing. A null result therefore stays cached,
        // and no Find calls repeat, until 重置原生Animator缓存 clears it.
        if (!_已缓存Animator)
        {
            Transform nativeChild = base.transform.Find(原生存列帧视觉层名);
            if (nativeChild != null)
            {
                Animator childAnimator = nativeChild.GetComponent<Animator>();
                if (childAnimator != null && childAnimator.enabled)
                {
                    _缓存Animator = childAnimator;
                    _已缓存Animator = true;
                    return _缓存Animator;
                }
            }

            Animator animator = GetComponent<Animator>();
            if (animator != null && animator.enabled)
            {
                _缓存Animator = animator;
            }
            else
            {
                Transform disguiseChild = base.transform.Find("__幻化外观层");
                if (disguiseChild != null)
                {
                    Animator childAnimator = disguiseChild.GetComponent<Animator>();
                    if (childAnimator != null && childAnimator.enabled)
                        _缓存Animator = childAnimator;
                }
                if (_缓存Animator == null)
                {
                    // The search includes inactive children and the root itself, so the loop skips
                    // the root's own Animator and any disabled one, then takes the first that
                    // remains.
                    Animator[] animators = GetComponentsInChildren<Animator>(true);
                    if (animators != null)
                    {
                        for (int i = 0; i < animators.Length; i++)
                        {
                            Animator candidate = animators[i];
                            if (candidate == null || candidate == animator || !candidate.enabled)
                                continue;
                            _缓存Animator = candidate;
                            break;
                        }
                    }
                }
                // This last fallback accepts a disabled Animator, so callers can receive one that
                // is not running.
                if (_缓存Animator == null)
                    _缓存Animator = GetComponentInChildren<Animator>(true);
            }
            _已缓存Animator = true;
        }
        return _缓存Animator;
    }

    /// <summary>
    /// 外部替换或重建视觉 SPUM 后调用，清空原生 Animator 缓存，让 getter 下次重新探测。
    /// </summary>
    public void 重置原生Animator缓存()
    {
        // Clearing both fields is needed because _已缓存Animator alone would keep returning the old
        // reference, including a cached null.
        _缓存Animator = null;
        _已缓存Animator = false;
    }

    /// <summary>
    /// Returns early, changing nothing, unless the mode is 原生, there is no disguise, the type is 怪物
    /// or BOSS, there is no "__幻化外观层" child, and the root has a SpriteRenderer, an Animator and a
    /// Rigidbody2D. The method is repeatable: a second call finds the existing child and only
    /// re-enables its Animator and disables the root components again.
    /// </summary>
    private void 确保原生存列帧视觉层()
    {
        if (模式 != character.动画模式.原生) return;
        if (使用幻化) return;
        if (类型 != character.角色类型.怪物 && 类型 != character.角色类型.BOSS) return;
        if (transform.Find("__幻化外观层") != null) return;

        SpriteRenderer sourceSprite = GetComponent<SpriteRenderer>();
        Animator sourceAnimator = GetComponent<Animator>();
        if (sourceSprite == null || sourceAnimator == null) return;
        if (GetComponent<Rigidbody2D>() == null) return;

        Transform visualChild = transform.Find(原生存列帧视觉层名);
        if (visualChild == null)
        {
            // The new child takes the character's own layer, so layer-based rendering and culling
            // treat it like the root.
            GameObject visualObj = new GameObject(原生存列帧视觉层名)
            {
                layer = base.gameObject.layer
            };
            // Parenting without keeping world position, then zeroing local offsets, places the
            // child exactly on the root so it follows the root's movement and its localScale
            // flips.
            visualObj.transform.SetParent(base.transform, false);
            visualObj.transform.localPosition = Vector3.zero;
            visualObj.transform.localRotation = Quaternion.identity;
            visualObj.transform.localScale = Vector3.one;

            SpriteRenderer visualSprite = visualObj.AddComponent<SpriteRenderer>();
            // This is a one-time copy. Later changes to the root SpriteRenderer do not reach the
            // child.
            复制精灵渲染器设置(sourceSprite, visualSprite);

            Animator visualAnimator = visualObj.AddComponent<Animator>();
            visualAnimator.runtimeAnimatorController = sourceAnimator.runtimeAnimatorController;
            visualAnimator.avatar = sourceAnimator.avatar;
            // With root motion off, clips cannot shift the child away from the root, whose
            // Rigidbody2D does the actual movement.
            visualAnimator.applyRootMotion = false;
            visualAnimator.updateMode = sourceAnimator.updateMode;
            visualAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            visualAnimator.speed = sourceAnimator.speed;

            visualChild = visualObj.transform;
        }

        // Runs for both a new and an existing child, so an Animator disabled elsewhere is switched
        // back on.
        Animator visualAnimatorRef = visualChild.GetComponent<Animator>();
        if (visualAnimatorRef != null)
        {
            visualAnimatorRef.applyRootMotion = false;
            visualAnimatorRef.enabled = true;
            visualAnimatorRef.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        // Disabling the root Animator and sprite keeps the character from being drawn and animated
        // twice. The cache reset that follows makes 获取原生Animator pick the child's Animator next
        // time.
        sourceAnimator.applyRootMotion = false;
        sourceAnimator.enabled = false;
        sourceSprite.enabled = false;
        重置原生Animator缓存();
    }

    /// <summary>
    /// Copies only the listed properties. Every other SpriteRenderer property on the target keeps
    /// its default.
    /// </summary>
    private static void 复制精灵渲染器设置(SpriteRenderer 源, SpriteRenderer 目标)
    {
        目标.sprite = 源.sprite;
        目标.color = 源.color;
        目标.flipX = 源.flipX;
        目标.flipY = 源.flipY;
        目标.sharedMaterials = 源.sharedMaterials;
        目标.sortingLayerID = 源.sortingLayerID;
        目标.sortingOrder = 源.sortingOrder;
        目标.drawMode = 源.drawMode;
        目标.size = 源.size;
        目标.adaptiveModeThreshold = 源.adaptiveModeThreshold;
        目标.tileMode = 源.tileMode;
        目标.maskInteraction = 源.maskInteraction;
        目标.spriteSortPoint = 源.spriteSortPoint;
        目标.shadowCastingMode = 源.shadowCastingMode;
        目标.receiveShadows = 源.receiveShadows;
        目标.lightProbeUsage = 源.lightProbeUsage;
    }

    /// <summary>
    /// Not cached: every call runs Transform.Find. The priority differs from the Animator lookup:
    /// the "__幻化外观层" child (itself, then descendants including inactive ones) wins over the native
    /// child.
    /// </summary>
    private SpriteRenderer 获取原生SpriteRenderer()
    {
        Transform disguiseChild = base.transform.Find("__幻化外观层");
        if (disguiseChild != null)
        {
            SpriteRenderer disguiseSprite = disguiseChild.GetComponent<SpriteRenderer>();
            if (disguiseSprite == null)
                disguiseSprite = disguiseChild.GetComponentInChildren<SpriteRenderer>(true);
            if (disguiseSprite != null)
                return disguiseSprite;
        }

        Transform nativeChild = base.transform.Find(原生存列帧视觉层名);
        if (nativeChild != null)
        {
            SpriteRenderer nativeSprite = nativeChild.GetComponent<SpriteRenderer>();
            if (nativeSprite != null)
                return nativeSprite;
        }
        // May return the root renderer that 确保原生存列帧视觉层 disabled, or null.
        return GetComponent<SpriteRenderer>();
    }

    public UnityEngine.GameObject 目标;
    public UnityEngine.GameObject 嘲讽来源;
    public SPUM_Prefabs _prefabs;
    public Transform 目标层;
    public SkillBase 当前待施法技能;
    /// <summary>
    /// Both wandering and the move-animation sync require this; when it is null, both skip all
    /// velocity logic.
    /// </summary>
    public Rigidbody2D rb;
    private bool _rb已查找;
    public List<SpriteRenderer> 精灵表;
    private UnityEngine.Coroutine _受击闪烁协程;
    private UnityEngine.Coroutine _受伤协程;
    private bool _正在受击变色;
    private float _受击还原时间;
    private bool _死亡之握缓存已查找;
    private 死亡之握 _死亡之握缓存;
    private bool _亡灵之主宠物消失已结算;
    private UnityEngine.Transform _spum初始姿势根;
    public long 单_最大物理伤害;
    public long 单_最大魔法伤害;
    public long 单_最小物理伤害;
    public long 单_最小魔法伤害;
    public long 单_防御;
    public float 单_移动速度;
    public float 单_暴击概率;
    public float 单_暴击伤害;
    public float 单_闪避率;
    public long 单_火焰掌握;
    public long 单_冰霜掌握;
    public long 单_雷电掌握;
    public long 单_神圣掌握;
    public long 单_黑暗掌握;
    public long 单_毒掌握;
    public long 单_宠物掌握;
    public long 单_hp;
    public long 单_mp;
    /// <summary>
    /// Gates the wander velocity write and the move animation. The wander direction timer still
    /// counts down while this is false.
    /// </summary>
    public bool 允许行为;
    public bool 等待唤醒;
    public UnityEngine.Transform debuff;
    public UnityEngine.Transform buff;
    private const float 复活敌人Buff免疫秒 = 12f;
    public float 速度记录;
    public long true_最大物理伤害;
    public long true_最大魔法伤害;
    public long true_最小物理伤害;
    public long true_最小魔法伤害;
    public long true_防御;
    public float true_移动速度;
    public float true_暴击概率;
    public float true_暴击伤害;
    [NonSerialized]
    public float true_爆抗;
    public float true_闪避率;
    public float true_原始闪避率;
    public long true_火焰掌握;
    public long true_冰霜掌握;
    public long true_雷电掌握;
    public long true_神圣掌握;
    public long true_黑暗掌握;
    public long true_毒掌握;
    public long true_宠物掌握;
    [NonSerialized]
    public float true_对冻结伤害加成;
    [NonSerialized]
    private float _控制窗口起始时间 = -1f;
    [NonSerialized]
    private float _控制窗口已用时间;
    public long true_吸血;
    public long true_伤害反弹;
    public long true_hp;
    public long true_mp;
    public long true_maxHP;
    public long true_maxMP;
    public float true_冷却缩减;
    public float true_原始冷却缩减;
    public long true_MP回复;
    public long true_HP回复;
    public long true_护盾;
    public long true_max护盾 = 0L;

    public const long 护盾上限 = 2000000000L;
    /// <summary>单个扩展生命层上限。</summary>
    protected const long 扩展生命单层上限 = 9223372036854774783L;
    [NonSerialized]
    private int 扩展生命剩余层数;
    [NonSerialized]
    private long 扩展生命末层血量;
    [NonSerialized]
    private long 扩展生命总上限;
    public character.角色种族 种族;
    public bool 魔法盾;
    public bool 肾上腺素;
    public bool 剑刃风暴状态;
    public float 神圣护甲减伤;
    /// <summary>
    /// Seconds until the wander direction is chosen again. It starts at 0, so the first wander step
    /// picks a direction at once.
    /// </summary>
    private float 闲逛倒计时;
    public float findCD;
    public float 技能选择计时器;
    public character 凶手;
    public 套装层 套装层;
    public 装备层 装备层;
    /// <summary>
    /// Its 场景缩放 scales the horizontal speed threshold in 同步原生存列帧移动动画, and 1 is assumed when this is
    /// null.
    /// </summary>
    public 设置UI 设置;
    public bool 正在跳跃;
    [HideInInspector]
    public bool 伊甸园睡觉倒地中;
    private float 技能获取计时器;
    private const float 技能获取间隔 = 0.1f;
    private float 逻辑更新计时器;
    private const float 玩家逻辑更新间隔 = 0.05f;
    private const float 怪物逻辑更新间隔 = 0.12f;
    private const float 宠物逻辑更新间隔 = 0.08f;
    private float 状态机更新计时器;
    private Transform _存活目标缓存层;
    private bool _存活目标缓存结果;
    private Transform _分离缓存层;
    private const float 强力嘲讽缓存间隔 = 0.05f;
    private const float 状态机技能重选间隔 = 0.12f;
    private const float 魅魔幻化检测间隔 = 1.0f;
    private const float 嘲讽职业存活检测间隔 = 0.5f;
    private float 允许战斗保底计时器;
    private const float 允许战斗保底秒数 = 10f;
    private float 玩家战斗卡住计时器;
    private const float 玩家战斗卡住重置秒数 = 1.2f;
    private float 玩家悬空计时器;
    private const float 玩家悬空强制落地秒数 = 10f;
    private const float 玩家悬空判定高度偏移 = 0.5f;
    private float 移动卡住计时器;
    private const float 移动卡住重置秒数 = 1.2f;
    private float 横向速度平滑速度;
    private const float 横向速度平滑时间 = 0.08f;
    private const float 横向速度死区 = 0.02f;
    private bool 后台恢复待重置状态;
    private bool _已缓存SPUM机动动画;
    private bool _上次SPUM机动动画为移动;
    private CapsuleCollider2D ca2d;
    private float 阵营层级自愈计时器;
    private const float 阵营层级自愈间隔秒 = 30f;
    /// <summary>
    /// Cache behind 获取原生Animator. _已缓存Animator separates "probed and found nothing" from "not
    /// probed yet".
    /// </summary>
    private Animator _缓存Animator;
    private bool _已缓存Animator;
    public 太极领域_子弹 太极领域;
    public float 系统升级加成;
    public int 五号化合物;
    public float 魔术师倒计时;
    public int 魔术师套装数量;
    private ShieldVisualController _shieldVisual;
    private Coroutine _魔法盾协程;
    public 角色头像 对应角色头像UI;
    public float 血怒觉醒总加成;
    public int 必定暴击次数;
    public int 必中次数;
    [NonSerialized]
    public long 血怒攻击加成;
    [NonSerialized]
    public float 血怒暴伤加成;
    [NonSerialized]
    public long 战吼攻击加成;
    [NonSerialized]
    public long 战吼防御加成;
    /// <summary>
    /// Returns the localized string, or an empty string when the lookup gives null, empty, or the
    /// key itself, so a missing translation never shows the raw key.
    /// </summary>
    private static string 取本地化飞字(string key, string fallback)
    {
        string value = I2.Loc.LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(value) || value == key ? string.Empty : value;
    }
    public float 死亡时间;
    public long 伤害统计;
    public long 治疗统计;
    [NonSerialized]
    private bool 传奇掉落已结算;
    [NonSerialized]
    private bool 挑战BOSS结算已完成;
    [NonSerialized]
    private bool 挑战BOSS奖励已发放;
    [HideInInspector]
    public int 因果律攻击计数;
    [HideInInspector]
    public int 命运之刃层数;
    [HideInInspector]
    public int 灵魂收割层数;
    [HideInInspector]
    public int 命运齿轮层数;
    [HideInInspector]
    public int 连击大师层数;
    [HideInInspector]
    public int 末日倒计时层数;
    [HideInInspector]
    public float 战争女神累计出战时间;
    [HideInInspector]
    public int 战争女神层数;
    [HideInInspector]
    public float 黑刃削减防御累计;
    [HideInInspector]
    public float 血剑冷却结束时间;
    [HideInInspector]
    public int 出卖层数;
    [HideInInspector]
    public bool 虚空裂隙激活;
    [HideInInspector]
    public int 披萨库存;
    [HideInInspector]
    public float 振金盾累积吸收伤害;
    [HideInInspector]
    public float 振金盾释放计时;
    [HideInInspector]
    public bool 忽略替罪触发;
    [HideInInspector]
    public float 愚者降智冷却延长倍率 = 1f;
    [HideInInspector]
    public float 愚者降智伤害降低比例;
    [HideInInspector]
    public bool 愚者降智允许互殴;
    private const float 愚者降智特效基础缩放 = 0.325f;
    private const float 愚者降智光晕局部缩放 = 1.28f;
    private const float 愚者降智呼吸幅度 = 0.06f;
    private const float 愚者降智特效额外高度 = 0.14f;
    private GameObject _愚者降智特效根;
    private SpriteRenderer _愚者降智笑脸渲染;
    private SpriteRenderer _愚者降智光晕渲染;
    private ParticleSystem _愚者降智彩屑粒子;
    private float _愚者降智特效计时;
    private static Sprite _愚者降智笑脸Sprite缓存;
    private static Material _愚者降智加法材质缓存;
    private static Gradient _愚者降智颜色渐变缓存;
    private static Gradient _愚者降智透明渐变缓存;
    private static AnimationCurve _愚者降智尺寸曲线缓存;
    public bool 实际在移动;
    public bool 使用自定义行为状态机;
    public bool 使用自定义移动控制;
    public Vector2 当前速度;
    public 建筑项 正在入驻;
    public int 入驻序号;
    [HideInInspector]
    public float 治疗术计时器;
    [HideInInspector]
    public float 无敌到期时间;
    [HideInInspector]
    public float 挑战BOSS出生保护到期时间;
    [HideInInspector]
    public float 受治疗降低百分比;
    [HideInInspector]
    public float 受治疗降低结束时间;
    private const float 小丑烟花基础概率 = 0.15f;
    private const float 小丑烟花三件概率 = 0.22f;
    private const float 小丑烟花四件概率 = 0.28f;
    private const float 小丑烟花五件概率 = 0.35f;
    private const float 小丑烟花回血比例 = 0.45f;
    private const float 小丑烟花暴击增伤持续秒数 = 2f;
    [HideInInspector]
    public float 小丑套暴击增伤结束时间;
    [HideInInspector]
    public float 农夫套增伤结束时间;
    [HideInInspector]
    public float 魔法免疫结束时间;
    [HideInInspector]
    public float 魔法免疫冷却结束时间;
    /// <summary>
    /// Absolute Time.time stamps set by 尝试触发生命涌泉. Their default of 0 means the first trigger is
    /// never blocked by cooldown.
    /// </summary>
    [HideInInspector]
    public float 生命涌泉效果结束时间;
    [HideInInspector]
    public float 生命涌泉冷却结束时间;
    /// <summary>
    /// Same scheme as 生命涌泉, written by 尝试触发魔力泉源.
    /// </summary>
    [HideInInspector]
    public float 魔力泉源效果结束时间;
    [HideInInspector]
    public float 魔力泉源冷却结束时间;
    [HideInInspector]
    public float 凤凰羽毛冷却结束时间;
    [HideInInspector]
    public float 不屈意志冷却结束时间;
    [HideInInspector]
    public float 变形者面具上次触发时间;
    [HideInInspector]
    public float 守护者护符冷却结束时间;
    [HideInInspector]
    public float 寒冰护盾上次触发时间;
    [HideInInspector]
    public float 战争号角增伤结束时间;
    [HideInInspector]
    public float 战争号角增伤倍率;
    [HideInInspector]
    public float 致盲命中惩罚结束时间;
    [HideInInspector]
    public float 致盲命中惩罚概率;
    [HideInInspector]
    public float 暗影苦无减防结束时间;
    [HideInInspector]
    public int 暗影苦无减防层数;
    [HideInInspector]
    public float 暗影苦无减防每层比例;
    [HideInInspector]
    public bool 炼金奖励已触发;
    [HideInInspector]
    public int 精灵箭袋攻击计数;
    [HideInInspector]
    public character 金刚拳套上次目标;
    [HideInInspector]
    public int 金刚拳套叠加层数;
    [HideInInspector]
    public float 气功卷轴免疫结束时间;
    [HideInInspector]
    public float 战争号角冷却结束时间;
    [HideInInspector]
    public float 祝福香炉上次触发时间;
    private const float 玩家受击上限比例_同级及高50级内 = 0.2f;
    private const float 玩家受击上限比例_高50至100级 = 0.5f;
    private const float 玩家受击上限比例_高100至200级 = 0.7f;
    private const float 玩家受击上限比例_高200级以上 = 0.8f;
    private const float 玩家受击上限比例_镜世界镜像 = 0.25f;
    private const float 玩家单次经验上限比例 = 0.2f;
    private const float 玩家受击最小间隔秒 = 0.4f;
    private const float 镜世界敌人受击最小间隔秒 = 0.5f;
    private const float 传奇BOSS受击最小间隔秒 = 0.2f;
    private const float 防御公式默认k = 150f;
    private const float 防御公式默认最低伤害比例_玩家受击 = 0.005f;
    private const float 防御公式默认最低伤害比例_非玩家受击 = 0.05f;
    private const int 大数伤害精度压缩阈值 = 100000;
    [HideInInspector]
    public float 玩家下次可受击时间;
    [HideInInspector]
    public float 镜世界下次可受击时间;
    [HideInInspector]
    public float 传奇BOSS下次可受击时间;
    [HideInInspector]
    public float 创世塔怪物下次可受击时间;
    private const float 创世塔怪物受击最小间隔秒 = 0.2f;
    private float 动画更新计时器;
    private const float 动画更新间隔 = 0.05f;
    private float 下次宠物强制索敌时间;
    private const float 宠物强制索敌间隔 = 0.1f;
    private static GameObject _治疗祷言预制体;
    private const int 治疗术特效池上限 = 12;
    private const float _小丑烟花最小间隔 = 0.5f;
    private static Material _小丑烟花缓存材质;
    private static Gradient _小丑烟花多色渐变缓存;
    private static Gradient _小丑烟花透明渐变缓存;
    private static Gradient _小丑烟花余烬渐变缓存;
    private static AnimationCurve _小丑烟花速度曲线缓存;
    private static AnimationCurve _小丑烟花尺寸曲线缓存;
    private static AnimationCurve _小丑烟花轨迹曲线缓存;
    private static AnimationCurve _小丑烟花余烬尺寸曲线缓存;
    private const int 旧版天赋阈值下限 = 35;
    private const int 旧版天赋阈值上限 = 50;
    private float 反向朝向切换冷却;
    private const float 反向朝向切换间隔 = 0.3f;
    private float 朝向切换冷却;
    private const float 朝向切换间隔 = 0.5f;
    public bool 触碰敌人 = false;
    private const float 分离检测半径 = 0.9f;
    private const float 分离排斥力度 = 0.45f;
    private float _跳跃前重力 = 1f;
    /// <summary>
    /// True for exactly the objects whose marker is set, so clones lose this status if the marker
    /// is cleared.
    /// </summary>
    public bool 是镜世界镜像 => 镜世界镜像标记 != null;
    /// <summary>
    /// Mirror clones are settled like players, so checks on this property treat both the same.
    /// </summary>
    public bool 按玩家面板结算 => 类型 == 角色类型.玩家 || 是镜世界镜像;

    /// <summary>
    /// Uses Time.fixedDeltaTime, so each call is treated as one physics step. Every branch keeps
    /// the current vertical velocity and changes only the horizontal part.
    /// </summary>
    private void 应用闲逛横向位移()
    {
        if (rb == null) return;

        // Pets never wander: they either take the pull-back speed from 尝试获取影分身拉回速度 or stop
        // horizontally.
        if (类型 == 角色类型.宠物)
        {
            float 玩家拉回速度;
            if (尝试获取影分身拉回速度(out 玩家拉回速度))
            {
                rb.linearVelocity = new Vector2(玩家拉回速度, rb.linearVelocity.y);
                return;
            }
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            return;
        }

        if (类型 == 角色类型.玩家 && !是否存在存活敌人())
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            return;
        }

        闲逛倒计时 -= Time.fixedDeltaTime;
        if (闲逛倒计时 <= 0f)
        {
            // Heads back toward local x = 0. For example, at localPosition.x = 3 the character
            // moves left, while at x = -2 or exactly 0 it moves right.
            闲逛朝向左 = (base.transform.localPosition.x > 0f);
            // The direction is re-evaluated after a random 1 to 2 seconds, not every step.
            闲逛倒计时 = UnityEngine.Random.Range(1f, 2f);
        }
        // When behaviour is disallowed, the rigidbody keeps whatever horizontal velocity it
        // already had.
        if (!允许行为) return;

        float 横向移动速度 = 计算横向移动速度值(获取当前有效移动速度());
        rb.linearVelocity = new Vector2(闲逛朝向左 ? -横向移动速度 : 横向移动速度, rb.linearVelocity.y);

        // 闲逛时镜像翻转朝向，确保角色面朝移动方向
        if (模式 == character.动画模式.SPUM ? true : !朝向右)
        {
            // Only the x sign changes, and y and z use 缩放 as stored. In SPUM mode, or when 朝向右 is
            // false, moving left gives a positive x scale. Non-SPUM characters with 朝向右 set get
            // the opposite sign.
            base.transform.localScale = 闲逛朝向左 ? new UnityEngine.Vector3(UnityEngine.Mathf.Abs(缩放), 缩放, 缩放) : new UnityEngine.Vector3(-UnityEngine.Mathf.Abs(缩放), 缩放, 缩放);
        }
        else
        {
            base.transform.localScale = 闲逛朝向左 ? new UnityEngine.Vector3(-UnityEngine.Mathf.Abs(缩放), 缩放, 缩放) : new UnityEngine.Vector3(UnityEngine.Mathf.Abs(缩放), 缩放, 缩放);
        }
    }

    /// <summary>
    /// Checks only the cached Animator from 获取原生Animator, not the root or native child separately.
    /// </summary>
    private bool 原生Animator有参数(string 参数名, UnityEngine.AnimatorControllerParameterType 参数类型)
    {
        return Animator有参数(获取原生Animator(), 参数名, 参数类型);
    }

    /// <summary>
    /// Scans the parameter list on every call. A match needs both the same name and the same type,
    /// so a Trigger named like a Bool does not count.
    /// </summary>
    private static bool Animator有参数(UnityEngine.Animator animator, string 参数名, UnityEngine.AnimatorControllerParameterType 参数类型)
    {
        if (animator == null || string.IsNullOrEmpty(参数名)) return false;
        UnityEngine.AnimatorControllerParameter[] parameters = animator.parameters;
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].name == 参数名 && parameters[i].type == 参数类型)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets whichever of the "移动" and "walk" Bool parameters exist, so controllers using either
    /// name react. Missing parameters are skipped instead of set.
    /// </summary>
    private static void 写入原生动画移动参数(UnityEngine.Animator animator, bool 是否移动)
    {
        if (animator == null) return;
        if (Animator有参数(animator, "移动", UnityEngine.AnimatorControllerParameterType.Bool))
        {
            animator.SetBool("移动", 是否移动);
        }
        if (Animator有参数(animator, "walk", UnityEngine.AnimatorControllerParameterType.Bool))
        {
            animator.SetBool("walk", 是否移动);
        }
    }

    /// <summary>
    /// Writes to up to three distinct Animators: the cached one, the root one (even if 确保原生存列帧视觉层
    /// disabled it) and the native child's. The inequality checks keep any Animator from being
    /// written twice when these references coincide.
    /// </summary>
    public void 设置原生动画移动(bool 是否移动)
    {
        UnityEngine.Animator visualAnimator = 获取原生Animator();
        写入原生动画移动参数(visualAnimator, 是否移动);

        UnityEngine.Animator rootAnimator = base.GetComponent<UnityEngine.Animator>();
        if (rootAnimator != null && rootAnimator != visualAnimator)
        {
            写入原生动画移动参数(rootAnimator, 是否移动);
        }

        UnityEngine.Transform 原生存列帧视觉层 = base.transform.Find(原生存列帧视觉层名);
        if (原生存列帧视觉层 != null)
        {
            UnityEngine.Animator 视觉层Animator = 原生存列帧视觉层.GetComponent<UnityEngine.Animator>();
            if (视觉层Animator != null && 视觉层Animator != visualAnimator && 视觉层Animator != rootAnimator)
            {
                写入原生动画移动参数(视觉层Animator, 是否移动);
            }
        }
    }

    /// <summary>
    /// The local 缩放 shadows the field of the same name used in 应用闲逛横向位移. For example, with 场景缩放 = 2
    /// the threshold is 0.03, and a horizontal speed of 0.02 shows no walk animation.
    /// </summary>
    private void 同步原生存列帧移动动画()
    {
        if (模式 != character.动画模式.原生) return;
        if (类型 != character.角色类型.怪物 && 类型 != character.角色类型.BOSS) return;

        float 缩放 = 设置 != null ? 设置.场景缩放 : 1f;
        float 横向移动阈值 = 0.015f * 缩放;
        // Dead, hurt or attacking characters never show movement, however fast they slide.
        bool 需要移动动画 = 允许行为
            && 状态 != 角色状态.死亡
            && 状态 != 角色状态.受伤
            && 状态 != 角色状态.攻击
            && rb != null
            && UnityEngine.Mathf.Abs(rb.linearVelocity.x) > 横向移动阈值;

        设置原生动画移动(需要移动动画);
    }

    /// <summary>
    /// Unlike 设置原生动画移动, only the cached Animator receives the trigger, and only if it has a Trigger
    /// parameter with this exact name.
    /// </summary>
    public void 触发原生动画(string 参数名)
    {
        UnityEngine.Animator a = 获取原生Animator();
        if (a == null) return;
        if (原生Animator有参数(参数名, UnityEngine.AnimatorControllerParameterType.Trigger))
        {
            a.SetTrigger(参数名);
        }
    }

    private float 获取词条总比例(string 词条名称)
    {
        return 获取词条总属性增伤比例(词条名称, true);
    }

    /// <summary>
    /// Needs the character alive, the cooldown elapsed and a positive affix ratio. The ratio is
    /// otherwise unused here. For example, triggering at Time.time = 100 sets the effect to end at
    /// 105 and allows the next trigger at 140. Calls during cooldown neither retrigger nor extend
    /// the effect.
    /// </summary>
    public void 尝试触发生命涌泉()
    {
        if (状态 == 角色状态.死亡) return;
        if (UnityEngine.Time.time < 生命涌泉冷却结束时间) return;

        float 比例 = 获取词条总比例("词条_生命涌泉");
        if (比例 <= 0f) return;

        生命涌泉效果结束时间 = UnityEngine.Time.time + 5f;
        生命涌泉冷却结束时间 = UnityEngine.Time.time + 40f;
    }

    /// <summary>
    /// Same gating and 5 s / 40 s timings as 尝试触发生命涌泉. Both use scaled Time.time, so the windows
    /// stretch with timeScale.
    /// </summary>
    public void 尝试触发魔力泉源()
    {
        if (状态 == 角色状态.死亡) return;
        if (UnityEngine.Time.time < 魔力泉源冷却结束时间) return;

        float 比例 = 获取词条总比例("词条_魔力泉源");
        if (比例 <= 0f) return;

        魔力泉源效果结束时间 = UnityEngine.Time.time + 5f;
        魔力泉源冷却结束时间 = UnityEngine.Time.time + 40f;
    }
}
