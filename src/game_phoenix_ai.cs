/*
 * Drives a flying summoned phoenix that belongs to an owner character. Each frame, Update searches
 * for the nearest living enemy at a throttled rate, hovers above the owner when none is found, and
 * otherwise circles above the target. When custom skills are enabled and the cooldown and range
 * allow, it starts the dive coroutine. A running skill sets a busy flag that suspends flight
 * takeover and new skills, and a completed skill writes the next skill time through the
 * talent-reduced cooldown. Area damage, fire zones and pooled effects share static overlap
 * buffers, a cached layer mask and a lazily created pool root. OnEnable resets state, while
 * OnDisable and OnDestroy stop coroutines and tweens and return or destroy tracked objects.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class 凤凰AI : MonoBehaviour
{
    // 凤凰AI的主流程：
    // 1. 缓存怪物组件与主人引用。
    // 2. 重置飞行体状态，防止从对象池拿出来时残留速度、缩放与目标。
    // 3. 寻找最近敌人并在合适时机播放技能。
    private const int 最大火焰区域缓存数量 = 8;
    /// <summary>
    /// Per-prefab cap on idle effect instances; once a queue holds twelve, further returned
    /// instances are destroyed instead of queued.
    /// </summary>
    private const int 每种特效最大缓存数量 = 12;
    /// <summary>
    /// Enemy search radius in world units around transform.position, whereas the skill range check
    /// in Update compares local positions.
    /// </summary>
    private const float 凤凰寻敌半径 = 10f;
    /// <summary>
    /// Overlap results beyond the buffer size are not reported, so at most 48 colliders take damage
    /// from one area hit and at most 64 are considered per search.
    /// </summary>
    private const int 范围伤害缓存容量 = 48;
    private const int 寻敌缓存容量 = 64;
    private Monster _怪物;
    private character _主人;
    private character _目标;
    private SpriteRenderer _精灵渲染器;
    private Rigidbody2D _刚体;
    private Collider2D _碰撞体;
    private Transform _对象池根节点;
    private readonly List<GameObject> _火焰区域对象 = new List<GameObject>();
    private readonly Queue<GameObject> _火焰区域对象池 = new Queue<GameObject>();
    private readonly Dictionary<GameObject, GameObject> _火焰区域特效缓存 = new Dictionary<GameObject, GameObject>();
    private readonly Dictionary<GameObject, Queue<GameObject>> _特效对象池 = new Dictionary<GameObject, Queue<GameObject>>();
    private readonly List<GameObject> _活跃特效对象 = new List<GameObject>();
    private readonly Dictionary<GameObject, GameObject> _特效实例映射 = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Static, so every phoenix instance shares these buffers; each call fills and reads its buffer
    /// before returning, so no contents carry over between calls.
    /// </summary>
    private static readonly Collider2D[] 范围伤害缓存 = new Collider2D[范围伤害缓存容量];
    private static readonly Collider2D[] 寻敌缓存 = new Collider2D[寻敌缓存容量];

    [HideInInspector]
    public bool 使用自定义技能 = false;

    [Header("特效")]
    [SerializeField] private GameObject 火焰轨迹特效;
    [SerializeField] private GameObject 涅槃火焰特效;
    [SerializeField] private GameObject 火羽特效;
    [SerializeField] private GameObject 重生光环特效;
    [Header("AI行为参数")]
    [SerializeField] private float 技能冷却时间 = 4.8f;
    [SerializeField] private float 飞行速度 = 3.5f;
    [SerializeField] private float 攻击范围 = 8.5f;
    [SerializeField] private float 飞行高度 = 3f;
    private const int 基础火羽数量 = 3;
    private const int 最低火羽数量 = 1;
    [Header("火羽风暴")]
    // 火羽风暴会在施法瞬间从自机位置发射飞行体。
    // 速度与最短生命周期设有下限，避免子弹过早消失。
    [SerializeField] private float 火羽飞行速度 = 7.2f;
    [SerializeField] private float 火羽最短生命周期 = 1.8f;
    [SerializeField] [Range(0.2f, 1.5f)] private float 火羽伤害系数 = 1.15f;
    [SerializeField] private int 火羽最大穿透 = 6;

    /// <summary>
    /// Time.time after which a skill may start; set 0.8 s ahead on reset and after each skill
    /// through 获取技能冷却间隔.
    /// </summary>
    private float _下次技能时间;
    /// <summary>
    /// True while a skill coroutine runs; every exit path of the skills clears it, and 停止并清理运行状态
    /// clears it too.
    /// </summary>
    private bool _正在执行技能;
    private int _技能计数;
    /// <summary>
    /// Reference scale for facing; flipping rebuilds the sign of x from its absolute value, so a
    /// flipped scale captured here still works.
    /// </summary>
    private Vector3 _原始缩放;
    /// <summary>
    /// Orbit phase in degrees, kept in [0, 360).
    /// </summary>
    private float _绕圈角度;
    private float _下次寻敌时间;
    private const float 寻敌间隔秒数 = 1.2f;
    /// <summary>
    /// Shared by all instances and computed once, on first use.
    /// </summary>
    private static int _碰撞层Mask缓存;
    private static bool _碰撞层Mask已缓存;

    /// <summary>
    /// When true and no skill runs, Update moves the phoenix itself with 优雅飞行 and zeroes its
    /// rigidbody velocity.
    /// </summary>
    [HideInInspector] public bool 接管飞行移动 = true;

    /// <summary>
    /// 统一完成对象池复用时的基础状态重置。
    /// </summary>
    public void 重置状态()
    {
        // The owner is read from the monster, and the monster is switched off its own state
        // machine and marked as externally moved.
        _怪物 = GetComponent<Monster>();
        _主人 = _怪物 != null ? _怪物.主人 : null;

        if (_怪物 != null)
        {
            _怪物.使用自定义行为状态机 = false;
            _怪物.使用自定义移动控制 = true;
        }

        _精灵渲染器 = GetComponent<SpriteRenderer>();
        _刚体 = GetComponent<Rigidbody2D>();
        _碰撞体 = GetComponent<Collider2D>();

        // 默认缩放为 0 时退回 Vector3.one，避免对象刚从池子里取出来就不可见。
        _原始缩放 = transform.localScale == Vector3.zero ? Vector3.one : transform.localScale;
        // The first skill is allowed 0.8 s after reset, and the next Update may search
        // immediately.
        _下次技能时间 = Time.time + 0.8f;
        _下次寻敌时间 = Time.time;
        // Each reset gets a random starting phase on the orbit.
        _绕圈角度 = Random.Range(0f, 360f);
        _正在执行技能 = false;
        _技能计数 = 0;
        _目标 = null;

        // Zones still tracked from an earlier run are returned to the queue here.
        应用飞行体设置();
        清理火焰区域对象();
    }

    /// <summary>
    /// 先停止并清理运行状态，再重新初始化，供对象池复用时调用。
    /// </summary>
    public void 准备复用()
    {
        // Stopping first ends running coroutines, tweens, tracked zones and effects, so the reset
        // starts with no active skill.
        停止并清理运行状态();
        重置状态();
    }

    private void OnEnable()
    {
        重置状态();
    }

    private void OnDisable()
    {
        停止并清理运行状态();
    }

    private void Update()
    {
        // Until the Monster component exists, Update retries every frame and does nothing else.
        if (_怪物 == null)
        {
            _怪物 = GetComponent<Monster>();
            if (_怪物 == null)
            {
                return;
            }
        }

        if (_主人 == null)
        {
            _主人 = _怪物.主人;
        }

        // A phoenix that is not allowed to act, or is dead, neither moves nor searches.
        if (!_怪物.允许行为 || _怪物.状态 == 角色状态.死亡)
        {
            return;
        }

        // Retargeting happens only when the target is missing or dead, and at most once per 1.2 s;
        // until then a dead target stays assigned and is still circled.
        if (_目标 == null || _目标.true_hp <= 0)
        {
            if (Time.time >= _下次寻敌时间)
            {
                _下次寻敌时间 = Time.time + 寻敌间隔秒数;
                寻找最近敌人();
            }
        }

        if (_目标 == null)
        {
            if (_主人 != null)
            {
                // Idle hover sits 3 units above the owner's local position with a ±0.3 bob,
                // clamped to the area and approached by Lerp with factor 飞行速度 × deltaTime, about
                // 0.058 per frame at 60 fps.
                Vector3 宿主本地位置 = _主人.transform.localPosition;
                Vector3 待机位置 = new Vector3(宿主本地位置.x, 宿主本地位置.y + 飞行高度, 0f);
                float 漂浮偏移 = Mathf.Sin(Time.time * 2f) * 0.3f;
                待机位置.y += 漂浮偏移;
                transform.localPosition = Vector3.Lerp(transform.localPosition, 限制位置(待机位置), 飞行速度 * Time.deltaTime);
            }

            if (_刚体 != null)
            {
                _刚体.linearVelocity = Vector2.zero;
            }
            return;
        }

        if (_怪物 != null)
        {
            // The target is copied onto the monster's own target field every frame.
            _怪物.目标 = _目标.gameObject;
        }

        if (接管飞行移动 && !_正在执行技能)
        {
            优雅飞行();
            if (_刚体 != null)
            {
                _刚体.linearVelocity = Vector2.zero;
            }
        }

        if (使用自定义技能 && !_正在执行技能)
        {
            // Squared distances avoid a square root; with 攻击范围 8.5 the threshold is 72.25.
            float 到目标距离平方 = (transform.localPosition - _目标.transform.localPosition).sqrMagnitude;
            float 攻击范围平方 = 攻击范围 * 攻击范围;
            if (Time.time >= _下次技能时间 && 到目标距离平方 <= 攻击范围平方)
            {
                执行随机技能();
            }
        }
    }

    /// <summary>
    /// Makes the body a kinematic trigger with no gravity, so physics never pushes it and script
    /// sets its position directly.
    /// </summary>
    private void 应用飞行体设置()
    {
        if (_碰撞体 != null)
        {
            _碰撞体.isTrigger = true;
        }

        if (_刚体 != null)
        {
            _刚体.bodyType = RigidbodyType2D.Kinematic;
            _刚体.interpolation = RigidbodyInterpolation2D.None;
            _刚体.gravityScale = 0f;
            _刚体.linearVelocity = Vector2.zero;
        }
    }

    private float 获取技能冷却间隔(float 基础冷却)
    {
        // 按天赋节点 38 的百分比加成缩短技能冷却。
        float 冷却减免比例 = TalentEffectHelper.获取文档百分比加成(
            _主人 != null ? _主人 : _怪物 != null ? _怪物.主人 : null,
            "node_38_warlock_flame_shield",
            0.4f);
        // The cooldown is divided rather than reduced by subtraction, so any positive bonus
        // shortens it without reaching zero: a 0.2 bonus turns 4.8 s into 4.0 s, and 1.0 turns it
        // into 2.4 s. A zero or negative bonus keeps the base value.
        return 冷却减免比例 > 0f ? 基础冷却 / (1f + 冷却减免比例) : 基础冷却;
    }

    /// <summary>
    /// 从 Physics2D 寻敌结果里挑出距离最近的敌对目标。
    /// </summary>
    private void 寻找最近敌人()
    {
        // Without an owner, the player team is treated as friendly.
        character.队伍 主人队伍 = _主人 != null ? _主人.角色队伍 : character.队伍.玩家;
        int 角色碰撞层Mask = 获取角色碰撞层Mask();
        float 最近距离平方 = float.MaxValue;
        character 当前目标 = null;

        // 复用静态缓冲数组进行无分配寻敌，并仅请求玩家/怪物相关层级。
        int 命中数量 = Physics2D.OverlapCircleNonAlloc(transform.position, 凤凰寻敌半径, 寻敌缓存, 角色碰撞层Mask);
        for (int i = 0; i < 命中数量; i++)
        {
            Collider2D 碰撞体 = 寻敌缓存[i];
            if (碰撞体 == null)
            {
                continue;
            }

            // Colliders without a character, with zero health or on the owner's team are skipped.
            character 候选角色 = 碰撞体.GetComponent<character>();
            if (候选角色 == null || 候选角色.true_hp <= 0)
            {
                continue;
            }

            if (候选角色.角色队伍 == 主人队伍)
            {
                continue;
            }

            float 当前距离平方 = (transform.position - 候选角色.transform.position).sqrMagnitude;
            // Strict less-than keeps the first-found candidate when distances tie; no valid hit
            // leaves the target null.
            if (当前距离平方 < 最近距离平方)
            {
                最近距离平方 = 当前距离平方;
                当前目标 = 候选角色;
            }
        }

        _目标 = 当前目标;
    }

    /// <summary>
    /// 在目标上方绕飞：按角度沿水平方向摆动并轻微上下漂浮，
    /// 位置限制在活动区内，并按目标方向翻转朝向。
    /// </summary>
    private void 优雅飞行()
    {
        if (_目标 == null) return;

        // At the default speed the phase advances 70 degrees per second, one full sway in about
        // 5.1 s.
        _绕圈角度 += 飞行速度 * 20f * Time.deltaTime;
        if (_绕圈角度 >= 360f) _绕圈角度 -= 360f;

        float 绕圈半径 = 4.0f;
        float 弧度 = _绕圈角度 * Mathf.Deg2Rad;
        Vector3 目标位置 = _目标.transform.localPosition;
        float 漂浮偏移 = Mathf.Sin(Time.time * 2f) * 0.3f;
        // Only the cosine drives x, so the phoenix sways up to 4 units either side of the target
        // while y stays 3 units above it plus the bob. For example, a target at local (6, 0) with
        // phase 0 gives (10, about 3), which is clamped to (7, 2).
        Vector3 理想飞行位置 = 限制位置(new Vector3(
            目标位置.x + Mathf.Cos(弧度) * 绕圈半径,
            目标位置.y + 飞行高度 + 漂浮偏移,
            0f
        ));

        // 通过 Lerp 平滑逼近理想位置
        Vector3 本地位置 = Vector3.Lerp(transform.localPosition, 理想飞行位置, 飞行速度 * Time.deltaTime);
        transform.localPosition = 本地位置;

        // 朝向：按指向目标的方向翻转缩放符号
        Vector3 方向 = _目标.transform.localPosition - transform.localPosition;
        Vector3 归一化 = 方向.normalized;
        // Facing changes only when the horizontal direction to the target is clear; when the
        // target is nearly straight above or below, the previous scale is kept.
        if (Mathf.Abs(归一化.x) > 0.01f)
            transform.localScale = new Vector3(Mathf.Abs(_原始缩放.x) * Mathf.Sign(归一化.x), _原始缩放.y, _原始缩放.z);
    }

    private void 执行随机技能()
    {
        // The counter only increments, and the dive is the skill started here.
        _技能计数++;
        StartCoroutine(火焰俯冲());
    }

    private IEnumerator 火焰俯冲()
    {
        // The busy flag is set first so Update stops flight and skill checks during the yields
        // below.
        _正在执行技能 = true;

        if (_目标 == null)
        {
            _正在执行技能 = false;
            yield break;
        }

        // Teleports to 2.5 units above the target, clamped, then pauses 0.2 s.
        Vector3 起手位置 = 限制位置(new Vector3(_目标.transform.localPosition.x, _目标.transform.localPosition.y + 2.5f, 0f));
        transform.localPosition = 起手位置;
        yield return 等待0_2秒;

        // The target may have died or been destroyed during the pause; aborting then uses a short
        // 0.35 s base cooldown instead of the full one.
        if (_目标 == null || _目标.transform == null || _目标.true_hp <= 0)
        {
            _正在执行技能 = false;
            _下次技能时间 = Time.time + 获取技能冷却间隔(0.35f);
            yield break;
        }

        Vector3 目标本地位置 = 限制位置(_目标.transform.localPosition);
        float 飞扑耗时 = 0.12f;
        // Snaps onto the target's clamped position; 0.12 s later, damage with radius 2.2 and
        // multiplier 1.7 is dealt around wherever the phoenix then stands.
        transform.localPosition = 目标本地位置;
        yield return 协程优化工具.等待(飞扑耗时);

        对范围内敌人造成伤害(2.2f, 1.7f, false);

        _下次技能时间 = Time.time + 获取技能冷却间隔(技能冷却时间);
        _正在执行技能 = false;
    }

    private IEnumerator 涅槃之火()
    {
        _正在执行技能 = true;

        // Existing tweens on the transform and renderer are killed first, so scale and colour
        // tweens from a previous cast do not stack.
        DG.Tweening.DOTween.Kill(transform);
        if (_精灵渲染器 != null)
        {
            DG.Tweening.DOTween.Kill(_精灵渲染器);
        }
        transform.DOPunchScale(Vector3.one * 0.4f, 0.5f, 8, 1f);
        Color 原色 = _精灵渲染器 != null ? _精灵渲染器.color : Color.white;
        if (_精灵渲染器 != null)
        {
            // The orange tint goes out and back over two 0.3 s loops, and the stored colour is
            // reassigned afterwards.
            _精灵渲染器.DOColor(new Color(1f, 0.5f, 0f), 0.3f).SetLoops(2, LoopType.Yoyo);
        }

        yield return 等待0_5秒;

        // 同主人已有多只凤凰时不再生成火焰，避免造成战场视觉噪点。
        int 火焰数量 = 获取同主人存活凤凰数量() > 1 ? 0 : 1;
        for (int i = 0; i < 火焰数量; i++)
        {
            Vector3 中心 = new Vector3(
                Random.Range(-5f, 5f),
                Random.Range(-3f, 0f),
                0f
            );
            // Zone radius is 2 and duration 2.5 s; 火焰区域持续伤害 shows how many ticks that gives.
            生成持续火焰(限制位置(中心), 2f, 2.5f);
            yield return 等待0_2秒;
        }

        if (_精灵渲染器 != null)
        {
            _精灵渲染器.color = 原色;
        }

        // The base is 95% of 技能冷却时间, 4.56 s by default, before talent reduction.
        _下次技能时间 = Time.time + 获取技能冷却间隔(技能冷却时间 * 0.95f);
        _正在执行技能 = false;
    }

    private IEnumerator 火羽风暴()
    {
        _正在执行技能 = true;

        DG.Tweening.DOTween.Kill(transform);
        // FastBeyond360 makes the tween spin a full turn instead of treating 360 as the same
        // angle.
        transform.DORotate(new Vector3(0f, 0f, 360f), 1f, RotateMode.FastBeyond360);
        transform.DOPunchScale(Vector3.one * 0.4f, 1f, 10, 1f);

        // The count is 3 when this phoenix is alone and 1 otherwise; the zero check guards the
        // division below.
        int 火羽数量 = 获取本次火羽数量();
        if (火羽数量 <= 0)
        {
            transform.rotation = Quaternion.identity;
            _下次技能时间 = Time.time + 获取技能冷却间隔(技能冷却时间);
            _正在执行技能 = false;
            yield break;
        }
        // Three feathers are spaced 120 degrees apart, at 0, 120 and 240; a single feather fires
        // at 0.
        float 角度间隔 = 360f / 火羽数量;

        for (int i = 0; i < 火羽数量; i++)
        {
            float 发射角度 = i * 角度间隔;
            // Only the first feather of a lone phoenix plays the launch effect.
            bool 播放发射特效 = 获取同主人存活凤凰数量() <= 1 && i == 0;
            发射火羽(发射角度, 播放发射特效);
            yield return 等待0_12秒;
        }

        yield return 等待0_5秒;
        transform.rotation = Quaternion.identity;
        // The base is 85% of 技能冷却时间, 4.08 s by default.
        _下次技能时间 = Time.time + 获取技能冷却间隔(技能冷却时间 * 0.85f);
        _正在执行技能 = false;
    }

    private void 生成持续火焰(Vector3 位置, float 半径, float 持续时间)
    {
        GameObject 区域 = 获取火焰区域对象();
        if (区域 == null)
        {
            return;
        }

        // The position is in the phoenix's parent space and is converted to world for the zone;
        // the damage coroutine keeps the local value and converts it again on each tick.
        Vector3 世界位置 = transform.parent != null ? transform.parent.TransformPoint(位置) : 位置;
        区域.transform.position = 世界位置;
        if (!区域.activeSelf)
        {
            区域.SetActive(true);
        }

        if (涅槃火焰特效 != null)
        {
            // Each zone gets one effect instance, created on first use and reused when the zone
            // comes back from the queue; a destroyed instance compares null and is recreated.
            if (!_火焰区域特效缓存.TryGetValue(区域, out GameObject 特效对象) || 特效对象 == null)
            {
                特效对象 = Instantiate(涅槃火焰特效, 区域.transform);
                特效对象.transform.localPosition = Vector3.zero;
                _火焰区域特效缓存[区域] = 特效对象;
            }
            else
            {
                特效对象.transform.localPosition = Vector3.zero;
                if (!特效对象.activeSelf)
                {
                    特效对象.SetActive(true);
                }
            }
        }

        // Zones are tracked so a stop or reset can return those whose coroutines were cut off.
        _火焰区域对象.Add(区域);
        StartCoroutine(火焰区域持续伤害(位置, 半径, 持续时间, 区域));
    }

    private IEnumerator 火焰区域持续伤害(Vector3 位置, float 半径, float 持续时间, GameObject 火焰对象)
    {
        float 经过时间 = 0f;
        // Damage lands before each 0.75 s wait, so a 2.5 s zone ticks at 0, 0.75, 1.5 and 2.25 s
        // and is returned at about 3 s. Elapsed time is counted in fixed steps, not measured.
        while (经过时间 < 持续时间)
        {
            对指定位置范围敌人造成伤害(位置, 半径, 0.45f, false);
            yield return 火焰区域伤害间隔等待;
            经过时间 += 0.75f;
        }

        if (火焰对象 != null)
        {
            归还火焰区域对象(火焰对象);
        }
    }

    private int 获取本次火羽数量()
    {
        return 获取同主人存活凤凰数量() <= 1 ? 基础火羽数量 : 最低火羽数量;
    }

    private int 获取同主人存活凤凰数量()
    {
        // Without the pet layer or an owner the count defaults to 1, which callers read as alone.
        Transform 宠物层 = 层级.Instance != null ? 层级.Instance.宠物层 : null;
        if (宠物层 == null || _主人 == null)
        {
            return 1;
        }

        int 数量 = 0;
        // Counts active, living children of the pet layer that have the same owner and a Cname
        // equal to 凤凰; the result is never below 1, so callers compare against 1.
        for (int i = 0; i < 宠物层.childCount; i++)
        {
            Transform 子物体 = 宠物层.GetChild(i);
            if (子物体 == null || !子物体.gameObject.activeInHierarchy)
            {
                continue;
            }

            Monster 子怪物 = 子物体.GetComponent<Monster>();
            if (子怪物 == null)
            {
                continue;
            }

            if (子怪物.状态 == 角色状态.死亡 || 子怪物.true_hp <= 0)
            {
                continue;
            }

            if (子怪物.主人 != _主人)
            {
                continue;
            }

            if (子怪物.Cname == "凤凰")
            {
                数量++;
            }
        }

        return Mathf.Max(1, 数量);
    }

    private void 发射火羽(float 角度, bool 播放发射特效)
    {
        // Requires the monster's combat skill, its bullet prefab and the bullet layer; otherwise
        // nothing fires.
        if (_怪物 == null || _怪物.战技 == null || _怪物.战技.子弹 == null || 层级.Instance == null || 层级.Instance.子弹层 == null)
        {
            return;
        }

        _怪物.战技.释放者 = _怪物;
        Vector3 发射位置 = transform.position + new Vector3(0f, 0.2f, 0f);
        GameObject 子弹对象 = _怪物.战技.创建自由子弹(_怪物.战技.子弹, 发射位置);
        if (子弹对象 == null)
        {
            return;
        }

        子弹对象.transform.rotation = Quaternion.Euler(0f, 0f, 角度);

        子弹Base 子弹 = 子弹对象.GetComponent<子弹Base>();
        if (子弹 == null)
        {
            // An object without 子弹Base is handed back to the bullet pool rather than left active.
            子弹对象池辅助.归还子弹(子弹对象);
            return;
        }

        子弹.形态 = 子弹Base.子弹形态.直接发射;
        // 速度与生命周期只取下限，不压低子弹原有的更大值。
        子弹.子弹速度 = Mathf.Max(子弹.子弹速度, 火羽飞行速度);
        子弹.生命周期 = Mathf.Max(子弹.生命周期, 火羽最短生命周期);
        // 穿透至少为 1，并受火羽最大穿透限制。
        int 当前穿透 = 子弹.穿透 <= 0 ? 1 : 子弹.穿透;
        子弹.穿透 = Mathf.Clamp(当前穿透, 1, 火羽最大穿透);
        // The damage multiplier is scaled by 火羽伤害系数, rounded and floored at 1: 20 becomes 23, and
        // 1 rounds from 1.15 back to 1.
        子弹.伤害倍率 = System.Math.Max(1L, character.安全四舍五入到Long((double)子弹.伤害倍率 * 火羽伤害系数));

        if (播放发射特效)
        {
            // 发射特效走通用对象池，避免重复实例化。
            播放特效(火羽特效, 发射位置, 子弹对象.transform.rotation, null, 0.8f);
        }
    }

    private void 对范围内敌人造成伤害(float 范围, float 伤害倍率, bool 击退)
    {
        // The centre is the phoenix's local position, which the callee converts to world.
        对指定位置范围敌人造成伤害(transform.localPosition, 范围, 伤害倍率, 击退);
    }

    private void 对指定位置范围敌人造成伤害(Vector3 中心位置, float 范围, float 伤害倍率, bool 击退)
    {
        if (_怪物 == null)
        {
            return;
        }

        // Without an owner, the player team is treated as friendly, as in the enemy search.
        character.队伍 主人队伍 = _主人 != null ? _主人.角色队伍 : character.队伍.玩家;
        int 角色碰撞层Mask = 获取角色碰撞层Mask();
        // The centre arrives in parent space and is converted to world for the overlap.
        Vector3 世界中心位置 = transform.parent != null ? transform.parent.TransformPoint(中心位置) : 中心位置;

        // 复用静态数组并配合角色层 Mask，避免高频范围伤害产生额外分配。
        int 命中数量 = Physics2D.OverlapCircleNonAlloc(世界中心位置, 范围, 范围伤害缓存, 角色碰撞层Mask);
        for (int i = 0; i < 命中数量; i++)
        {
            Collider2D 碰撞体 = 范围伤害缓存[i];
            if (碰撞体 == null)
            {
                continue;
            }

            character 目标角色 = 碰撞体.GetComponent<character>();
            if (目标角色 == null || 目标角色.true_hp <= 0 || 目标角色.角色队伍 == 主人队伍)
            {
                continue;
            }

            float 燃爆伤害加成 = TalentEffectHelper.获取燃爆增伤(_怪物, 目标角色) + TalentEffectHelper.获取文档条件伤害加成(_怪物, "", 目标角色);
            // Average magic damage × multiplier × (1 + talent bonuses): an average of 100,
            // multiplier 1.7 and bonus 0.2 give 204 before defense.
            int 计算伤害 = character.安全四舍五入到Int(
                character.获取安全平均值(_怪物.true_最小魔法伤害, _怪物.true_最大魔法伤害) * 伤害倍率 * (1f + 燃爆伤害加成));
            int 实际伤害 = character.计算防御后伤害(目标角色, 计算伤害, _怪物, 150f, -1f, true, false);

            if (实际伤害 > 0)
            {
                // 按召唤技能记录伤害贡献。
                SkillBase 火焰区域_召唤技能引用 = _怪物 != null ? _怪物.召唤技能引用 : null;
                // Damage is recorded under the summoning skill's name, then the monster's summon
                // name, then 凤凰.
                string 火焰区域_技能名称 = 火焰区域_召唤技能引用 != null && !string.IsNullOrEmpty(火焰区域_召唤技能引用.技能名) ? 火焰区域_召唤技能引用.技能名
                    : !string.IsNullOrEmpty(_怪物.召唤技能名) ? _怪物.召唤技能名 : "凤凰";
                伤害统计工具.记录伤害(_怪物, 目标角色, 实际伤害, 火焰区域_技能名称, false, 火焰区域_召唤技能引用, 0, null, character.职业.刺客, null, false);
                // Health is reduced directly here and floored at 0; a hit that brings it to 0
                // starts the death.
                long 应用后的真实 = 目标角色.true_hp - 实际伤害;
                目标角色.true_hp = 应用后的真实 < 0L ? 0L : 应用后的真实;
                if (GamePlay.Instance != null)
                {
                    GamePlay.Instance.发射飞字(目标角色.transform.position, 伤害数字.伤害类型.普通, 实际伤害.ToString());
                }

                if (目标角色.true_hp <= 0)
                {
                    目标角色.开始死亡();
                }
            }
        }
    }

    /// <summary>
    /// 角色类碰撞体检测只需要玩家与怪物，两个标准层映射常驻缓存即可，
    /// 避免每次范围检测都重复做字符串层名查表。
    /// </summary>
    private int 获取角色碰撞层Mask()
    {
        // Layer names are looked up once for all instances. A missing layer adds no bit, and with
        // neither present the mask is 0 and overlaps find nothing.
        if (_碰撞层Mask已缓存)
        {
            return _碰撞层Mask缓存;
        }

        int 掩码 = 0;
        int 玩家层 = LayerMask.NameToLayer("Player");
        int 怪物层 = LayerMask.NameToLayer("Monster");

        if (玩家层 >= 0)
        {
            掩码 |= 1 << 玩家层;
        }
        if (怪物层 >= 0)
        {
            掩码 |= 1 << 怪物层;
        }

        _碰撞层Mask缓存 = 掩码;
        _碰撞层Mask已缓存 = true;
        return 掩码;
    }

    private Vector3 限制位置(Vector3 位置)
    {
        // 把坐标限制在凤凰的活动区内。
        float nx = Mathf.Clamp(位置.x, -7f, 7f);
        float ny = Mathf.Clamp(位置.y, -4f, 2f);
        return new Vector3(nx, ny, 0f);
    }

    private void 停止并清理运行状态()
    {
        // Coroutines stop first so no damage tick or delayed effect return runs during cleanup;
        // tracked zones and effects are then returned, stale references pruned and tweens killed.
        StopAllCoroutines();
        _正在执行技能 = false;
        _目标 = null;
        清理火焰区域对象();
        清理活跃特效对象();
        清理失效缓存引用();

        DG.Tweening.DOTween.Kill(transform);
        if (_精灵渲染器 != null)
        {
            DG.Tweening.DOTween.Kill(_精灵渲染器);
        }
    }

    private void 清理火焰区域对象()
    {
        // Each pass removes index 0, either through 归还火焰区域对象 or directly for destroyed entries, so
        // the loop always ends.
        while (_火焰区域对象.Count > 0)
        {
            GameObject 区域 = _火焰区域对象[0];
            if (区域 != null)
            {
                归还火焰区域对象(区域);
            }
            else
            {
                _火焰区域对象.RemoveAt(0);
            }
        }
    }

    private GameObject 获取火焰区域对象()
    {
        GameObject 区域 = null;
        // Destroyed zones left in the queue compare null and are skipped; a new zone is created
        // under the pool root when none is usable.
        while (_火焰区域对象池.Count > 0 && 区域 == null)
        {
            区域 = _火焰区域对象池.Dequeue();
        }
        if (区域 == null)
        {
            区域 = new GameObject("涅槃之火");
            尝试归位到对象池根节点(区域.transform);
        }

        return 区域;
    }

    private void 归还火焰区域对象(GameObject 区域)
    {
        if (区域 == null)
        {
            return;
        }

        // A zone that is not tracked is still accepted and pooled.
        if (_火焰区域对象.Contains(区域))
        {
            _火焰区域对象.Remove(区域);
        }

        // The zone is deactivated and reparented with a reset local transform before the cap
        // check.
        区域.SetActive(false);
        尝试归位到对象池根节点(区域.transform);

        // At the cap of eight, the zone and its cached effect are destroyed and the dictionary
        // entry removed; below the cap the entry stays, so the effect comes back with the zone.
        if (_火焰区域对象池.Count >= 最大火焰区域缓存数量)
        {
            if (_火焰区域特效缓存.TryGetValue(区域, out GameObject 特效对象) && 特效对象 != null)
            {
                _火焰区域特效缓存.Remove(区域);
                Destroy(特效对象);
            }
            else if (_火焰区域特效缓存.ContainsKey(区域))
            {
                _火焰区域特效缓存.Remove(区域);
            }

            Destroy(区域);
        }
        else
        {
            _火焰区域对象池.Enqueue(区域);
        }
    }

    private void 播放特效(GameObject 特效预制体, Vector3 位置, Quaternion 旋转, Transform 父级, float 归还秒数)
    {
        if (特效预制体 == null)
        {
            return;
        }

        GameObject 特效对象 = 获取特效对象(特效预制体, 位置, 旋转, 父级);
        if (特效对象 == null)
        {
            return;
        }

        // Each play schedules its own return after 归还秒数.
        StartCoroutine(延迟归还特效(特效预制体, 特效对象, 归还秒数));
    }

    private GameObject 获取特效对象(GameObject 特效预制体, Vector3 位置, Quaternion 旋转, Transform 父级)
    {
        if (特效预制体 == null)
        {
            return null;
        }

        // A queue per prefab is created on first request, so 归还特效对象 only pools prefabs that have
        // passed through here.
        if (!_特效对象池.TryGetValue(特效预制体, out Queue<GameObject> 队列))
        {
            队列 = new Queue<GameObject>();
            _特效对象池[特效预制体] = 队列;
        }

        GameObject 特效对象 = null;
        // Destroyed instances left in the queue are skipped.
        while (队列.Count > 0 && 特效对象 == null)
        {
            特效对象 = 队列.Dequeue();
        }
        if (特效对象 == null)
        {
            特效对象 = Instantiate(特效预制体);
            尝试归位到对象池根节点(特效对象.transform);
        }

        if (父级 != null)
        {
            特效对象.transform.SetParent(父级, false);
        }
        else
        {
            // With no parent, the effect is detached to the scene root and placed in world space.
            特效对象.transform.SetParent(null);
        }

        特效对象.transform.position = 位置;
        特效对象.transform.rotation = 旋转;
        if (!特效对象.activeSelf)
        {
            特效对象.SetActive(true);
        }

        if (!_活跃特效对象.Contains(特效对象))
        {
            _活跃特效对象.Add(特效对象);
        }
        // The instance-to-prefab map lets cleanup return each active effect to its own queue.
        _特效实例映射[特效对象] = 特效预制体;

        return 特效对象;
    }

    private IEnumerator 延迟归还特效(GameObject 特效预制体, GameObject 特效对象, float 秒数)
    {
        if (特效对象 == null)
        {
            yield break;
        }

        // The wait is never shorter than 0.01 s.
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 秒数));

        归还特效对象(特效预制体, 特效对象);
    }

    private void 归还特效对象(GameObject 特效预制体, GameObject 特效对象)
    {
        if (特效预制体 == null || 特效对象 == null)
        {
            return;
        }

        // When the prefab has no queue, the object is only dropped from tracking and keeps its
        // active state.
        if (_特效对象池.TryGetValue(特效预制体, out Queue<GameObject> 队列))
        {
            特效对象.SetActive(false);
            尝试归位到对象池根节点(特效对象.transform);

            // Once twelve instances are queued, the returned one is destroyed instead.
            if (队列.Count >= 每种特效最大缓存数量)
            {
                if (_特效实例映射.ContainsKey(特效对象))
                {
                    _特效实例映射.Remove(特效对象);
                }
                if (_活跃特效对象.Contains(特效对象))
                {
                    _活跃特效对象.Remove(特效对象);
                }

                Destroy(特效对象);
                return;
            }

            队列.Enqueue(特效对象);
        }

        if (_特效实例映射.ContainsKey(特效对象))
        {
            _特效实例映射.Remove(特效对象);
        }
        if (_活跃特效对象.Contains(特效对象))
        {
            _活跃特效对象.Remove(特效对象);
        }
    }

    private void 清理活跃特效对象()
    {
        // Iterates backwards because 归还特效对象 and RemoveAt shrink the list during the loop.
        for (int i = _活跃特效对象.Count - 1; i >= 0; i--)
        {
            GameObject 特效对象 = _活跃特效对象[i];
            if (特效对象 == null)
            {
                _活跃特效对象.RemoveAt(i);
                continue;
            }

            if (_特效实例映射.TryGetValue(特效对象, out GameObject 特效预制体))
            {
                归还特效对象(特效预制体, 特效对象);
            }
            else
            {
                // 没有预制体映射的活跃特效，先失活避免残留，并移出列表。
                特效对象.SetActive(false);
                _活跃特效对象.RemoveAt(i);
            }
        }
    }

    private void 清理失效缓存引用()
    {
        // 把已销毁的区域/特效引用从缓存中移除，避免下一轮召唤还带着旧对象引用。
        if (_火焰区域特效缓存.Count > 0)
        {
            // Destroyed Unity objects compare null, so entries with a destroyed key or value are
            // gathered first and removed after enumeration, since a dictionary cannot change while
            // it is being enumerated.
            List<GameObject> 失效区域 = new List<GameObject>();
            foreach (KeyValuePair<GameObject, GameObject> kv in _火焰区域特效缓存)
            {
                if (kv.Key == null || kv.Value == null)
                {
                    失效区域.Add(kv.Key);
                }
            }
            for (int i = 0; i < 失效区域.Count; i++)
            {
                _火焰区域特效缓存.Remove(失效区域[i]);
            }
        }

        if (_特效实例映射.Count > 0)
        {
            List<GameObject> 失效特效 = new List<GameObject>();
            foreach (KeyValuePair<GameObject, GameObject> kv in _特效实例映射)
            {
                if (kv.Key == null || kv.Value == null)
                {
                    失效特效.Add(kv.Key);
                }
            }
            for (int i = 0; i < 失效特效.Count; i++)
            {
                _特效实例映射.Remove(失效特效[i]);
            }
        }

        if (_活跃特效对象.Count > 0)
        {
            for (int i = _活跃特效对象.Count - 1; i >= 0; i--)
            {
                if (_活跃特效对象[i] == null)
                {
                    _活跃特效对象.RemoveAt(i);
                }
            }
        }
    }

    private void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        if (目标Transform == null)
        {
            return;
        }

        // The pool root is created lazily, named after this object, and placed under the pet layer
        // when one exists; otherwise it stays at the scene root.
        if (_对象池根节点 == null)
        {
            GameObject 池对象 = new GameObject($"{name}_PhoenixFxPool");
            _对象池根节点 = 池对象.transform;
            if (层级.Instance != null && 层级.Instance.宠物层 != null)
            {
                _对象池根节点.SetParent(层级.Instance.宠物层, false);
            }
        }

        // Parenting with worldPositionStays false and resetting the local transform leaves pooled
        // objects at the root's origin with unit scale.
        目标Transform.SetParent(_对象池根节点, false);
        目标Transform.localPosition = Vector3.zero;
        目标Transform.localRotation = Quaternion.identity;
        目标Transform.localScale = Vector3.one;
    }

    private void OnDestroy()
    {
        停止并清理运行状态();
        // After the shared stop, all caches are emptied; destroying the root also destroys pooled
        // zones and effects still parented under it.
        _火焰区域特效缓存.Clear();
        _特效实例映射.Clear();
        _活跃特效对象.Clear();
        _火焰区域对象.Clear();
        _火焰区域对象池.Clear();
        _特效对象池.Clear();

        if (_对象池根节点 != null)
        {
            Destroy(_对象池根节点.gameObject);
            _对象池根节点 = null;
        }
    }

    /// <summary>
    /// Cached yield instructions shared by all instances; WaitForSeconds holds no per-use state, so
    /// one object can be yielded repeatedly.
    /// </summary>
    private static readonly WaitForSeconds 火焰区域伤害间隔等待 = 协程优化工具.等待(0.75f);
    private static readonly WaitForSeconds 等待0_5秒 = 协程优化工具.等待(0.5f);
    private static readonly WaitForSeconds 等待0_3秒 = 协程优化工具.等待(0.3f);
    private static readonly WaitForSeconds 等待0_2秒 = 协程优化工具.等待(0.2f);
    private static readonly WaitForSeconds 等待0_12秒 = 协程优化工具.等待(0.12f);
}
