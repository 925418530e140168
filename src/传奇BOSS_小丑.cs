/*
 * Drives a boss enemy that hops toward its target between moves and, on each special-attack call,
 * picks one of several tweened skills weighted by its remaining health ratio and an enraged flag.
 * Each tweened skill starts with 技能前置准备, which kills running transform tweens, resets scale and
 * enters the attack state, and ends with 技能结束恢复, which returns to idle and opens a window of
 * ordinary behaviour; 执行特殊攻击 uses that window and a consecutive-skill counter to pace how often
 * skills fire. While a skill runs, FixedUpdate skips the base movement and only clamps the
 * position. Shared helpers spawn fireworks, effects, colour pulses and area damage, converting
 * local positions to world space through the parent transform. A one-time revive on the first
 * lethal hit and a timed forced hop skill in 极境 mode add further behaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class 传奇BOSS_小丑 : 传奇BOSS基类
{
    #region 小丑专属特效
    [Header("小丑专属预制体")]
    public GameObject 炸弹预警预制体;
    public GameObject 分身外观预制体;

    [Header("华丽特效")]
    public GameObject 跳跃落地特效预制体;
    public GameObject 变大冲击特效预制体;
    public GameObject 终结戏法特效预制体;
    public GameObject 瞬移特效预制体;
    public GameObject 变形爆炸特效预制体;

    [Header("烟花音效")]
    public AudioClip 烟花爆炸音效;
    #endregion

    /// <summary>
    /// Default pulse settings, also multiplied per skill; 执行Shader脉冲 clamps strength to 0..1, so
    /// 0.8 × 1.15 = 0.92 passes through, while 1.5 × 1.15 is cut to 1.
    /// </summary>
    [Range(0f, 2f)] public float Shader脉冲强度 = 0.8f;
    [Range(0.05f, 1.5f)] public float Shader脉冲时长 = 0.35f;

    /// <summary>
    /// Unflipped base scale; every scale helper multiplies this and reapplies the sign of the
    /// current x scale, so the facing survives scale tweens.
    /// </summary>
    private Vector3 _原始缩放;
    /// <summary>
    /// True from 技能前置准备 until 技能结束恢复; while set, FixedUpdate skips base.FixedUpdate and 刷新极境连环爆演出
    /// will not start its forced hop skill.
    /// </summary>
    private bool _正在执行技能 = false;
    /// <summary>
    /// Makes the revive in 开始死亡 happen once per enable; OnEnable clears it again.
    /// </summary>
    private bool _不死之身已触发 = false;
    /// <summary>
    /// Set by the revive or by 极境替身回血后处理; it shortens rests, lowers the chance of skipping a skill
    /// and opens the late-game skill pool.
    /// </summary>
    private bool _狂暴状态 = false;
    private Animator _animator;
    private SpriteRenderer _spriteRenderer;
    private MaterialPropertyBlock _材质参数块;
    /// <summary>
    /// Cached once from the shared material; pulses write _EmissionColor only when this is true.
    /// </summary>
    private bool _支持发光属性 = false;

    [Header("小丑强化机制")]
    public bool 强化模式 = true;
    [Range(1f, 4f)] public float 强化系数 = 1.8f;
    /// <summary>
    /// Copied into _剩余替死次数 in Start, negatives clamped to 0; 配置小丑难度 zeroes both.
    /// </summary>
    [Min(0)] public int 替死次数 = 1;
    /// <summary>
    /// Damage ratio each mirror clone deals when it expires in 强化模式.
    /// </summary>
    [Min(0f)] public float 分身误导伤害比例 = 0.08f;

    /// <summary>
    /// Negative means not yet scheduled: the first 刷新极境连环爆演出 call only schedules a time 5 s ahead
    /// instead of firing.
    /// </summary>
    private float _极境连爆下次触发时间 = -1f;
    private long _上次血量 = long.MaxValue;

    // 跳跃移动相关
    private bool _正在跳跃移动 = false;
    private float _跳跃移动计时器 = 0f;
    /// <summary>
    /// Seconds spent in the move state between hops; 配置小丑难度 rewrites it.
    /// </summary>
    private float _跳跃移动间隔 = 0.6f;
    private int _剩余替死次数;
    /// <summary>
    /// Time.time until which 执行特殊攻击 defers skills; 进入普通戏耍窗口 only pushes it later, while OnEnable
    /// and the 极境 forced skill reset it to 0.
    /// </summary>
    private float _普通戏耍窗口结束时间 = 0f;
    /// <summary>
    /// Length staged by 预设技能后空档 just before a skill starts and consumed by 技能结束恢复 when the skill
    /// ends.
    /// </summary>
    private float _技能后普通窗口时长 = 0f;
    /// <summary>
    /// Counts finished skills; once it reaches 2, 执行特殊攻击 forces a rest and resets it.
    /// </summary>
    private int _连续特殊攻击次数 = 0;

    public override void Start()
    {
        base.Start();
        _原始缩放 = transform.localScale;
        // A zero starting scale would make every scale helper collapse the sprite, so a uniform 3
        // is used instead.
        if (_原始缩放 == Vector3.zero) _原始缩放 = Vector3.one * 3f;

        _上次血量 = true_hp;
        _animator = GetComponent<Animator>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _材质参数块 = new MaterialPropertyBlock();
        if (_spriteRenderer != null && _spriteRenderer.sharedMaterial != null)
        {
            // Checked once here; pulses later rely on this flag rather than asking the material
            // again.
            _支持发光属性 = _spriteRenderer.sharedMaterial.HasProperty("_EmissionColor");
        }
        // Negative inspector values become 0 spare lives.
        _剩余替死次数 = Mathf.Max(0, 替死次数);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        _正在跳跃移动 = false;
        _跳跃移动计时器 = 0f;
        _狂暴状态 = false;
        _不死之身已触发 = false;
        _普通戏耍窗口结束时间 = 0f;
        _技能后普通窗口时长 = 0f;
        _连续特殊攻击次数 = 0;
        _上次血量 = true_hp;
        // Stops tweens targeting this transform without completing them, so a re-enabled boss does
        // not resume a half-finished hop or scale tween.
        DOTween.Kill(transform, false);
        // Unity calls OnEnable before Start, so on the first enable _原始缩放 is still zero and the
        // next line captures the current scale instead; Start then sets it again.
        if (_原始缩放 != Vector3.zero) transform.localScale = _原始缩放;
        if (_原始缩放 == Vector3.zero) _原始缩放 = transform.localScale;
        if (_spriteRenderer == null) _spriteRenderer = GetComponent<SpriteRenderer>();
        if (_材质参数块 == null) _材质参数块 = new MaterialPropertyBlock();
        if (_spriteRenderer != null)
        {
            // A pulse cut off before its OnComplete could leave a tint or emission behind, so both
            // are reset here.
            _spriteRenderer.color = Color.white;
            if (_支持发光属性)
            {
                _spriteRenderer.GetPropertyBlock(_材质参数块);
                _材质参数块.SetColor("_EmissionColor", Color.black);
                _spriteRenderer.SetPropertyBlock(_材质参数块);
            }
        }
    }

    /// <summary>
    /// Example: 龙难度 5 gives 强化系数 1.6, hop interval 0.925 s and next special after 2.8 s; 龙难度 10
    /// gives 2.2, 0.8 s and 2.4 s; 龙难度 0 or below is treated as 1, giving 1.2 (clamped from 1.12),
    /// 1.025 s and 3.12 s. Spare lives are removed either way.
    /// </summary>
    public void 配置小丑难度(int 龙难度)
    {
        传奇难度 = Mathf.Max(1, 龙难度);
        强化模式 = true;
        强化系数 = Mathf.Clamp(1f + 传奇难度 * 0.12f, 1.2f, 2.3f);
        替死次数 = 0;
        _剩余替死次数 = 0;
        _跳跃移动间隔 = Mathf.Clamp(1.05f - 传奇难度 * 0.025f, 0.7f, 1.05f);
        下次特殊行为时间 = Mathf.Clamp(3.2f - 传奇难度 * 0.08f, 1.9f, 3.2f);
    }

    private void 进入普通戏耍窗口(float 时长)
    {
        // The window end only moves later and lasts at least 0.2 s: at Time.time 10 with the end
        // at 11, a call with 0.1 keeps 11, while a call with 3 moves it to 13.
        _普通戏耍窗口结束时间 = Mathf.Max(_普通戏耍窗口结束时间, Time.time + Mathf.Max(0.2f, 时长));
    }

    private void 预设技能后空档(float 时长)
    {
        // Keeps the largest staged length until 技能结束恢复 consumes it.
        _技能后普通窗口时长 = Mathf.Max(_技能后普通窗口时长, 时长);
    }

    private void 触发动画(string 动画名)
    {
        // Fetched lazily in case a skill triggers before Start has run.
        if (_animator == null) _animator = GetComponent<Animator>();
        if (_animator != null) _animator.SetTrigger(动画名);
    }

    public override void FixedUpdate()
    {
        // During a skill the base movement is skipped and only bounds are kept: x past ±8 snaps
        // back to ±6 (x = 8.3 becomes 6), and y below -5 snaps to -2.7 × scene scale.
        if (_正在执行技能)
        {
            // 钳制 X 范围防越界
            if (transform.localPosition.x > 8f)
                transform.localPosition = new Vector3(6f, transform.localPosition.y, 0f);
            if (transform.localPosition.x < -8f)
                transform.localPosition = new Vector3(-6f, transform.localPosition.y, 0f);
            // 兜底钳制 Y 底部
            if (transform.localPosition.y < -5f)
            {
                float 底部 = -2.7f * (设置 != null ? 设置.场景缩放 : 1f);
                transform.localPosition = new Vector3(transform.localPosition.x, 底部, 0f);
            }
        }
        else
        {
            base.FixedUpdate();
        }

        // 跳跃移动期间：冻结刚体速度防止横向漂移（立即执行，不依赖闲置状态）
        if (_正在跳跃移动 && rb != null)
        {
            // The hop is moved by a path tween, so horizontal velocity is zeroed every physics
            // step to stop the rigidbody drifting sideways; y velocity is kept.
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
        }

        // 定期原地跳跃移动
        if (状态 == 角色状态.移动 && 目标 != null && !_正在跳跃移动
            && 允许行为)
        {
            // The timer only advances while moving with a target, allowed to act and not already
            // hopping; at 50 physics steps per second a 0.6 s interval means one hop every 30
            // steps. The return skips the reset below.
            _跳跃移动计时器 += Time.fixedDeltaTime;
            if (_跳跃移动计时器 >= _跳跃移动间隔)
            {
                _跳跃移动计时器 = 0f;
                执行跳跃移动();
            }
            return;
        }

        // Leaving the move state restarts the count, so the next walk waits a full interval before
        // hopping.
        if (状态 != 角色状态.移动)
        {
            _跳跃移动计时器 = 0f;
        }
    }

    /// <summary>执行原地跳跃移动</summary>
    private void 执行跳跃移动()
    {
        // Prevents overlapping hops; the flag is cleared in the landing callback, and 技能前置准备
        // clears it directly because a skill can interrupt a hop before it lands.
        if (_正在跳跃移动) return;
        if (目标 == null) return;
        _正在跳跃移动 = true;
        float 缩放 = 设置?.场景缩放 ?? 1f;

        // 自行计算目标方向
        Vector3 目标位置 = 目标.transform.localPosition;
        Vector3 当前位置 = transform.localPosition;
        Vector3 方向 = (目标位置 - 当前位置).normalized;
        // Hop length is 2 × scene scale at most, otherwise 60% of the gap: at scale 1 a target 5
        // away gives 2, one 2 away gives 1.2. If both positions match, the normalized direction is
        // zero and the landing point stays put.
        float 跳跃距离 = Mathf.Min(2.0f * 缩放, Vector3.Distance(当前位置, 目标位置) * 0.6f);
        Vector3 落点 = 限制位置范围(当前位置 + 方向 * 跳跃距离);
        float 跳跃高度 = 1.5f * 缩放;
        // The apex sits midway in x and 1.5 × scene scale above the higher endpoint; the
        // CatmullRom path passes through it to the landing point over 0.52 s.
        Vector3 顶点 = new Vector3((当前位置.x + 落点.x) * 0.5f, Mathf.Max(当前位置.y, 落点.y) + 跳跃高度, 0f);

        // 只冻结刚体速度防止横向漂移，Y 方向保持物理（让敌人能落地）
        if (rb != null)
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
        }

        触发动画("跳跃");
        设置朝向();

        DOTween.Sequence()
            .Append(transform.DOLocalPath(new[] { 顶点, 落点 }, 0.52f, PathType.CatmullRom)
                    .SetEase(Ease.OutQuad))
            .AppendCallback(() =>
            {
                transform.DOPunchScale(Vector3.one * 0.15f, 0.15f, 5, 0.5f);
                播放特效(跳跃落地特效预制体, transform.localPosition, 0.9f);
                // Clearing the flag only here lets FixedUpdate count toward the next hop once this
                // one has landed.
                _正在跳跃移动 = false;
            });
    }

    public override void Update()
    {
        base.Update();
        刷新极境连环爆演出();
        _上次血量 = true_hp;
    }

    protected override void 极境强化初始化()
    {
        // 极境 tuning: up to 3 revives, a 2.2 frenzy frequency bonus, and the first forced hop skill
        // 5 s from now.
        极境复活次数上限 = 3;
        极境狂暴频率加成 = 2.2f;
        _极境连爆下次触发时间 = Time.time + 5f;
    }

    protected override void 极境替身回血后处理()
    {
        base.极境替身回血后处理();
        // Enters the enraged state and brings the next special forward to 1.5 s.
        _狂暴状态 = true;
        下次特殊行为时间 = 1.5f;
    }

    public override void 开始死亡()
    {
        // The first lethal hit outside 极境 mode restores 20% of max HP (at least 1; 200 of 1000),
        // enrages and returns before base.开始死亡, so death does not start.
        if (true_hp <= 0 && !是极境模式 && !_不死之身已触发)
        {
            _不死之身已触发 = true;
            true_hp = System.Math.Max(1L, character.安全四舍五入到Long(true_maxHP * 0.20));
            _狂暴状态 = true;
            下次特殊行为时间 = 1.5f;
            transform.DOPunchScale(Vector3.one * 0.5f, 0.5f, 8, 1f);
            return;
        }
        base.开始死亡();
    }

    private Vector3 获取带朝向缩放()
    {
        // A negative x scale marks facing left; reusing its sign keeps the flip through every
        // scale reset.
        float 朝向 = transform.localScale.x < 0f ? -1f : 1f;
        return new Vector3(_原始缩放.x * 朝向, _原始缩放.y, _原始缩放.z);
    }

    private Vector3 获取带朝向缩放(float 倍率)
    {
        Vector3 当前缩放 = 获取带朝向缩放();
        // Scales x and y only, z kept: base (3,3,1) facing left with 倍率 2.33 gives (-6.99, 6.99,
        // 1).
        return new Vector3(当前缩放.x * 倍率, 当前缩放.y * 倍率, 当前缩放.z);
    }

    private Vector3 获取带朝向变形缩放(float x倍率, float y倍率)
    {
        float 朝向 = transform.localScale.x < 0f ? -1f : 1f;
        // Separate x and y factors for squash and stretch, e.g. (2, 0.4) for a wide flat pose.
        return new Vector3(_原始缩放.x * 朝向 * x倍率, _原始缩放.y * y倍率, _原始缩放.z);
    }

    /// <summary>
    /// Reused set of instance IDs, cleared before and after each use in 击飞并伤害近距离玩家.
    /// </summary>
    private readonly HashSet<int> _范围伤害目标缓存 = new HashSet<int>();

    private void 技能前置准备()
    {
        // Shared start of each skill: kills transform tweens (including a hop), resets scale,
        // enters the attack state and raises the skill flag that stops base movement in
        // FixedUpdate.
        DOTween.Kill(transform, false);
        transform.localScale = 获取带朝向缩放();
        状态 = 角色状态.攻击;
        _正在执行技能 = true;
        _正在跳跃移动 = false;
    }

    private void 技能结束恢复()
    {
        // Tweened skills end by calling this; it turns the staged gap into an ordinary window and
        // counts the skill toward the limit of two in a row.
        _正在执行技能 = false;
        transform.localScale = 获取带朝向缩放();
        状态 = 角色状态.闲置;
        if (_技能后普通窗口时长 > 0f)
        {
            进入普通戏耍窗口(_技能后普通窗口时长);
            _技能后普通窗口时长 = 0f;
        }
        _连续特殊攻击次数++;
    }

    // ==================== 特殊攻击系统 ====================
    protected override void 执行特殊攻击()
    {
        // Zero max HP counts as a ratio of 0, the lowest tier. 随机值 is drawn once and reused for
        // every skill choice below, while the skip check draws its own value.
        float 血量比例 = true_maxHP > 0 ? (float)true_hp / true_maxHP : 0f;
        float 随机值 = Random.value;

        // Inside the window the next check is delayed to the window end, but at least 0.6 s: 0.3 s
        // left gives 0.6.
        if (Time.time < _普通戏耍窗口结束时间)
        {
            下次特殊行为时间 = Mathf.Max(0.6f, _普通戏耍窗口结束时间 - Time.time);
            return;
        }

        // After two skills in a row a rest is forced: a 3 s window (2.2 s when enraged) with the
        // counter reset.
        if (_连续特殊攻击次数 >= 2)
        {
            _连续特殊攻击次数 = 0;
            进入普通戏耍窗口(_狂暴状态 ? 2.2f : 3.0f);
            下次特殊行为时间 = _狂暴状态 ? 1.8f : 2.5f;
            return;
        }

        // Chance of skipping this turn for ordinary play: 18% when enraged, otherwise 52% above
        // 60% HP, 38% above 30% (e.g. at a ratio of 0.5) and 24% below.
        float 继续戏耍概率 = _狂暴状态 ? 0.18f : 血量比例 > 0.6f ? 0.52f : 血量比例 > 0.3f ? 0.38f : 0.24f;
        if (Random.value < 继续戏耍概率)
        {
            _连续特殊攻击次数 = 0;
            进入普通戏耍窗口(_狂暴状态 ? 1.6f : 2.4f);
            下次特殊行为时间 = _狂暴状态 ? 1.4f : 2.1f;
            return;
        }

        // With 强化模式 on and the boss at or below 60% HP or enraged, 随机值 below 0.28 always ends
        // here; since the late pool below needs a subset of those conditions, 执行终结戏法 (below 0.22)
        // is then reached there only when 强化模式 is off, and 疯狂蹦跳 covers 0.28 to 0.46.
        if (强化模式)
        {
            if (血量比例 <= 0.6f || _狂暴状态)
            {
                if (随机值 < 0.28f)
                {
                    预设技能后空档(3.2f);
                    执行分身误导处决();
                    return;
                }
            }
        }

        // Late pool at or below 30% HP or when enraged, by 随机值 bands: 22% finale, 24% hops, 20%
        // bombs, 16% dive, 18% growth, each with a longer staged gap.
        if (血量比例 <= 0.3f || _狂暴状态)
        {
            if (随机值 < 0.22f)
            {
                预设技能后空档(3.4f);
                执行终结戏法();
            }
            else if (随机值 < 0.46f)
            {
                预设技能后空档(2.3f);
                执行疯狂蹦跳();
            }
            else if (随机值 < 0.66f)
            {
                预设技能后空档(2.1f);
                执行魔法炸弹雨();
            }
            else if (随机值 < 0.82f)
            {
                预设技能后空档(2.5f);
                执行致命玩笑();
            }
            else
            {
                预设技能后空档(2.8f);
                执行突然变大();
            }
        }
        else
        {
            // Early pool bands of 16–18% each; this is the only path to 执行镜像分身. Between 30% and
            // 60% HP with 强化模式, values below 0.28 already went to the misdirection skill, so here
            // only 0.28 to 0.32 reaches the bombs and none reaches the hops.
            if (随机值 < 0.16f)
            {
                预设技能后空档(2.2f);
                执行疯狂蹦跳();
            }
            else if (随机值 < 0.32f)
            {
                预设技能后空档(2.0f);
                执行魔法炸弹雨();
            }
            else if (随机值 < 0.48f)
            {
                预设技能后空档(2.6f);
                执行突然变大();
            }
            else if (随机值 < 0.66f)
            {
                预设技能后空档(2.8f);
                执行镜像分身();
            }
            else if (随机值 < 0.82f)
            {
                预设技能后空档(2.4f);
                执行致命玩笑();
            }
            else
            {
                预设技能后空档(3.2f);
                执行终结戏法();
            }
        }
    }

    private void 刷新极境连环爆演出()
    {
        // 极境 only: every 5 s outside skills and death, pacing is cleared and 疯狂蹦跳 is forced with a
        // 1.8 s gap afterwards.
        if (!是极境模式) return;
        if (_正在执行技能) return;
        if (状态 == 角色状态.死亡) return;

        if (_极境连爆下次触发时间 < 0f)
        {
            _极境连爆下次触发时间 = Time.time + 5f;
            return;
        }

        if (Time.time < _极境连爆下次触发时间) return;

        _极境连爆下次触发时间 = Time.time + 5f;
        _连续特殊攻击次数 = 0;
        _普通戏耍窗口结束时间 = 0f;
        预设技能后空档(1.8f);
        执行疯狂蹦跳();
    }

    #region 疯狂蹦跳
    private void 执行疯狂蹦跳()
    {
        技能前置准备();
        播放传奇蓄力签名(
            new Color(1f, 0.2f, 0.95f, 1f),
            0.22f,
            0.16f,
            1.1f);

        // Random.Range with ints excludes the top value: 4–5 hops in 强化模式, 3–4 otherwise.
        int 次数 = 强化模式 ? Random.Range(4, 6) : Random.Range(3, 5);
        float 缩放 = 设置?.场景缩放 ?? 1f;
        float 每跳时长 = _狂暴状态 ? 0.36f : 0.42f;
        Sequence 序列 = DOTween.Sequence();

        for (int i = 0; i < 次数; i++)
        {
            // Landing points are chosen when the sequence is built, and each apex x uses the boss
            // position at build time rather than the previous landing.
            Vector3 目标 = 限制位置范围(new Vector3(
                Random.Range(-4f, 4f) * 缩放,
                Random.Range(-2.5f, 1f) * 缩放,
                0f
            ));

            // A copy per iteration so each callback keeps its own landing point.
            Vector3 落点 = 目标;
            Vector3 顶点 = new Vector3((transform.localPosition.x + 落点.x) * 0.5f, 落点.y + 2.5f * 缩放, 0f);
            序列.AppendCallback(() =>
            {
                触发动画("跳跃攻击");
            }).Append(transform.DOLocalPath(new[] { 顶点, 落点 }, 每跳时长, PathType.CatmullRom).SetEase(Ease.OutQuad)).AppendCallback(() =>
                {
                    播放攻击表现(false);
                    播放传奇重击签名(
                        new Color(1f, 0.35f, 0.9f, 1f),
                        1.2f,
                        0.26f);
                    执行Shader脉冲(Shader脉冲时长, Shader脉冲强度 * 0.8f);
                    播放特效(跳跃落地特效预制体, 落点, 1.1f);
                    transform.DOPunchScale(Vector3.one * 0.3f, 0.2f, 6, 0.8f);
                    生成彩色烟花(落点, 强化模式 ? 18 : 14, 1.35f);
                    // Each landing damages targets within 1.6 × scene scale for 9% (7% without
                    // 强化模式).
                    对落点造成范围伤害(落点, 1.6f * 缩放, 强化模式 ? 0.09f : 0.07f);
                }).AppendInterval(_狂暴状态 ? 0.08f : 0.12f);
        }

        // Recovery comes 0.35 s after the last hop, for about hops × (hop time + pause) + 0.35 s:
        // 5 enraged hops take 5 × 0.44 + 0.35 = 2.55 s.
        序列.AppendInterval(0.35f).OnComplete(() =>
        {
            技能结束恢复();
        });
    }
    #endregion

    #region 突然变大
    private void 执行突然变大()
    {
        技能前置准备();
        播放传奇蓄力签名(
            new Color(1f, 0.55f, 0.12f, 1f),
            0.24f,
            0.18f,
            1.2f);

        float 缩放 = 设置?.场景缩放 ?? 1f;

        触发动画("攻击");

        // Timeline: 0.1 s wide squash, pulse, 0.1 s tall stretch, 0.25 s settle at 2.33×, impact,
        // 0.8 s punch, 1.8 s hold, 0.14 s stretch, 0.35 s back to base, 0.3 s wait — about 3.84 s
        // before recovery.
        DOTween.Sequence()
            .Append(transform.DOScale(获取带朝向变形缩放(2f, 0.4f), 0.1f).SetEase(Ease.OutQuad))  // 准备 0.1s
            .AppendCallback(() => 执行多色脉冲(0.08f, 0.7f))
            .Append(transform.DOScale(获取带朝向变形缩放(0.45f, 2.5f), 0.1f).SetEase(Ease.OutQuad)) // 突然变大 0.1s
            .Append(transform.DOScale(获取带朝向缩放(2.33f), 0.25f).SetEase(Ease.OutBack))           // 稳定 0.25s
            .AppendCallback(() =>
            {
                播放传奇重击签名(
                    new Color(1f, 0.45f, 0.08f, 1f),
                    1.8f,
                    0.38f);
                播放特效(变大冲击特效预制体, transform.localPosition, 2.2f);
                播放特效(变形爆炸特效预制体, transform.localPosition, 1.8f);
                执行Shader脉冲(Shader脉冲时长, Shader脉冲强度);
                // Knocks back players within 4.5 × scene scale and damages those also found by the
                // area selection for 32%.
                击飞并伤害近距离玩家(4.5f * 缩放, 0.32f);
                生成彩色烟花(transform.localPosition, 28, 2.2f);
            })
            .Append(transform.DOPunchScale(new Vector3(0.7f, -0.4f, 0f), 0.8f, 10, 0.6f))
            .AppendCallback(() => 执行多色脉冲(Shader脉冲时长 * 0.8f, Shader脉冲强度 * 0.8f))
            .AppendInterval(1.8f)
            .Append(transform.DOScale(获取带朝向变形缩放(0.55f, 2.8f), 0.14f).SetEase(Ease.InQuad))
            .Append(transform.DOScale(获取带朝向缩放(), 0.35f).SetEase(Ease.OutBack))
            .AppendInterval(0.3f)
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }
    #endregion

    #region 魔法炸弹雨
    private void 执行魔法炸弹雨()
    {
        技能前置准备();

        触发动画("攻击");
        播放传奇蓄力签名(
            new Color(1f, 0.25f, 0.85f, 1f),
            0.35f,
            0.16f,
            1.0f);
        float 血量比例 = true_maxHP > 0 ? (float)true_hp / true_maxHP : 0f;
        float 最小炸弹数 = 强化模式 ? 5f : 3f;
        float 最大炸弹数 = 强化模式 ? 8f : 5f;
        // Bomb count rises with missing health: with 强化模式, full HP gives 5, empty gives 8, and at
        // half HP Lerp gives 6.5, which RoundToInt rounds to the even 6; without it the range is
        // 3–5.
        int 炸弹数量 = Mathf.RoundToInt(Mathf.Lerp(最小炸弹数, 最大炸弹数, 1f - 血量比例));
        float 缩放 = 设置?.场景缩放 ?? 1f;

        Transform 子弹父层 = 层级.Instance != null ? 层级.Instance.子弹层 : transform;
        for (int i = 0; i < 炸弹数量; i++)
        {
            Vector3 局部位置 = 限制位置范围(new Vector3(
                Random.Range(-5f, 5f) * 缩放,
                Random.Range(-2.5f, 1f) * 缩放,
                0f
            ));

            // Bombs land 0.25 s apart, the first after 0.5 s; each warning is destroyed 0.1 s
            // after its bomb lands.
            float 固定延迟 = i * 0.25f + 0.5f;

            if (炸弹预警预制体 != null)
            {
                Transform 敌人层 = transform.parent;
                // The impact uses local coordinates, so the warning converts the same point
                // through the enemy parent to line up in world space.
                Vector3 预警世界位置 = 敌人层 != null ? 敌人层.TransformPoint(局部位置) : 局部位置;
                GameObject 预警 = Instantiate(炸弹预警预制体, 预警世界位置, Quaternion.identity, 子弹父层);
                // Set again after Instantiate so the warning sits exactly at the converted point
                // under the bullet parent.
                预警.transform.position = 预警世界位置;
                Destroy(预警, 固定延迟 + 0.1f);
            }

            // A copy per iteration so each delayed callback hits its own point.
            Vector3 捕获位置 = 局部位置;

            DOTween.Sequence()
                .AppendInterval(固定延迟)
                .AppendCallback(() =>
                {
                    // Falls back from the finale effect to the explosion effect to the warning
                    // prefab for the falling visual.
                    GameObject 坠落特效 = 终结戏法特效预制体 != null
                    ? 终结戏法特效预制体
                    : (变形爆炸特效预制体 != null ? 变形爆炸特效预制体 : 炸弹预警预制体);
                    if (坠落特效 != null)
                    {
                        播放坠落特效(
                        坠落特效,
                        捕获位置,
                        Random.Range(2.5f, 4.2f) * 缩放,
                        Random.Range(0.26f, 0.42f),
                        Random.Range(-0.8f, 0.8f) * 缩放,
                        0.18f,
                        2.5f);
                    }

                    播放攻击表现(true);
                    播放传奇重击签名(
                        new Color(1f, 0.3f, 0.95f, 1f),
                        1.15f,
                        0.22f);
                    播放特效(炸弹预警预制体, 捕获位置, 0.75f);
                    执行Shader脉冲(Shader脉冲时长 * 0.7f, Shader脉冲强度 * 0.65f);
                    生成彩色烟花(捕获位置, 强化模式 ? 18 : 12, 1.35f);
                    // Each bomb damages targets within 1.45 × scene scale for 18% (14% without
                    // 强化模式).
                    对落点造成范围伤害(捕获位置, 1.45f * 缩放, 强化模式 ? 0.18f : 0.14f);
                });
        }

        // Ends 0.9 s after the last impact: 6 bombs land last at 1.75 s and recovery runs at 2.65
        // s.
        float 抛掷总时长 = 炸弹数量 * 0.25f + 1.15f;
        DOTween.Sequence().AppendInterval(抛掷总时长).OnComplete(() =>
        {
            技能结束恢复();
        });
    }
    #endregion

    #region 镜像分身
    private void 执行镜像分身()
    {
        技能前置准备();
        触发动画("跳跃");
        // Without a clone prefab only the trigger plays; recovery on both paths is handed to
        // 恢复闲置状态 by name after 0.5 s rather than to 技能结束恢复.
        if (分身外观预制体 == null)
        {
            Invoke("恢复闲置状态", 0.5f);
            return;
        }

        Transform 层级父物体 = 层级.Instance != null ? 层级.Instance.敌人层 : transform.parent;
        int 分身数 = 强化模式 ? 4 : 2;
        float 缩放 = 设置?.场景缩放 ?? 1f;
        Vector3 玩家中心 = 获取玩家中心位置();

        for (int i = 0; i < 分身数; i++)
        {
            // Clones are spaced 1.3 × scene scale apart, centred on the player: 4 clones at scale
            // 1 sit at offsets -1.95, -0.65, 0.65 and 1.95.
            Vector3 分身目标 = 限制位置范围(玩家中心 + new Vector3((i - (分身数 - 1) * 0.5f) * 1.3f * 缩放, 0f, 0f));
            GameObject 分身 = Instantiate(分身外观预制体, 分身目标, Quaternion.identity, 层级父物体);
            // Copies the current scale, flip included, so clones face the same way as the boss.
            分身.transform.localScale = transform.localScale;
            配置分身外观(分身);

            // Each clone lasts 3 s; in 强化模式 it then deals 分身误导伤害比例 within 1 × scene scale of its
            // own position before being destroyed.
            DOTween.Sequence()
                .AppendInterval(3.0f)
                .AppendCallback(() =>
                {
                        if (强化模式)
                        {
                            对落点造成范围伤害(分身.transform.localPosition, 1.0f * 缩放, 分身误导伤害比例);
                        }
                        if (分身 != null) Destroy(分身);
                    });
        }

        Invoke("恢复闲置状态", 0.5f);
    }
    #endregion

    #region 致命玩笑（冲天一击）
    private void 执行致命玩笑()
    {
        技能前置准备();
        播放传奇蓄力签名(
            new Color(0.25f, 1f, 1f, 1f),
            0.24f,
            0.14f,
            0.9f);

        float 缩放 = 设置?.场景缩放 ?? 1f;
        // The player position is read once at the start, so the dive aims where the player stood
        // when the skill began.
        Vector3 玩家位置 = 获取玩家中心位置();
        // Timeline: 0.08 s shrink, blink to 4 × scene scale above the player, 0.18 s punch,
        // trigger, 0.4 s wait, 0.35 s drop to the player's y, full-screen 25% damage plus
        // knockback, then 0.8 s before recovery.
        DOTween.Sequence()
            .Append(transform.DOScale(获取带朝向缩放(0.1f), 0.08f).SetEase(Ease.InBack))  // 准备 0.08s
            .AppendCallback(() =>
            {
                执行多色脉冲(0.06f, 1f);
                播放特效(瞬移特效预制体, transform.localPosition, 1f);
                Vector3 冲天起点 = 限制位置范围(new Vector3(玩家位置.x, 玩家位置.y + 4f * 缩放, 0f));
                transform.localScale = 获取带朝向缩放();
                // The returned hop tween runs on its own, in parallel with the punch appended
                // next.
                执行跳跃位移到(冲天起点, 0.22f);
            })
            .Append(transform.DOPunchScale(new Vector3(-0.5f, 0.5f, 0f), 0.18f, 4, 0.7f)) // 攻击预兆 0.18s
            .AppendCallback(() =>
            {
                触发动画("跳跃攻击");
            })
            .AppendInterval(0.4f)  // 上升 0.4s
            .Append(transform.DOLocalMoveY(玩家位置.y, 0.35f, false).SetEase(Ease.InQuart)) // 下落 0.35s 到玩家高度
            .AppendCallback(() =>
            {
                播放攻击表现(true);
                播放传奇重击签名(
                    new Color(1f, 0.25f, 0.85f, 1f),
                    1.55f,
                    0.34f);
                执行Shader脉冲(Shader脉冲时长, Shader脉冲强度 * 0.95f);
                播放特效(变大冲击特效预制体, transform.localPosition, 1.2f);
                transform.DOPunchScale(Vector3.one * 0.7f, 0.3f, 10, 1f);
                执行全屏伤害(0.25f);
                执行击飞效果();
            })
            .AppendInterval(0.8f)  // 落地及伤判 0.8s
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }
    #endregion

    #region 终结戏法
    private void 执行终结戏法()
    {
        技能前置准备();
        播放传奇蓄力签名(
            new Color(1f, 0.15f, 0.75f, 1f),
            0.45f,
            0.2f,
            1.35f);

        float 缩放 = 设置?.场景缩放 ?? 1f;

        // Three blinks fire at 0.18 s, 1.13 s and 2.08 s after the start; recovery follows at 3.23
        // s.
        DOTween.Sequence()
            .AppendCallback(() =>
            {
                执行多色脉冲(0.12f, 1f);
                安全摄像机震动(0.2f, 0.3f * (设置?.场景缩放 ?? 1f), 15);
                transform.DOPunchScale(Vector3.one * 0.4f, 0.15f, 5, 0.8f);
            })
            .AppendInterval(0.18f)
            .AppendCallback(() =>
            {
                戏法闪现攻击(缩放, 0);
            })
            .AppendInterval(0.95f)
            .AppendCallback(() =>
            {
                戏法闪现攻击(缩放, 1);
            })
            .AppendInterval(0.95f)
            .AppendCallback(() =>
            {
                戏法闪现攻击(缩放, 2);
            })
            .AppendInterval(1.15f)
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }

    /// <summary>
    /// Each round jumps to a random point (not the player), grows back over 0.15 s, strikes with
    /// effects that grow per round, waits 0.6 s and shrinks to 8%; those 0.83 s finish inside the
    /// 0.95 s gap before the next round, and 技能结束恢复 restores the scale after the last one.
    /// </summary>
    private void 戏法闪现攻击(float 缩放, int 轮次)
    {
        Vector3 目标位置 = 限制位置范围(new Vector3(
            Random.Range(-4f, 4f) * 缩放,
            Random.Range(-2f, 1f) * 缩放,
            0f));
        执行跳跃位移到(目标位置, 0.22f);

        DOTween.Sequence()
            .Append(transform.DOScale(获取带朝向缩放(), 0.15f).SetEase(Ease.OutBack))
            .AppendCallback(() =>
            {
                触发动画("跳跃攻击");
                播放攻击表现(true);
                播放传奇重击签名(
                    new Color(1f, 0.18f, 0.95f, 1f),
                    1.35f + 轮次 * 0.18f,
                    0.28f + 轮次 * 0.05f);
                播放特效(终结戏法特效预制体, transform.localPosition, 1.4f + 轮次 * 0.2f);
                生成彩色烟花(目标位置, 16 + 轮次 * 4, 1.35f + 轮次 * 0.15f);
                执行Shader脉冲(Shader脉冲时长, Shader脉冲强度 * 1.15f);
                // Full-screen damage in each of the three rounds, 30% (24% without 强化模式); only the
                // last round adds knockback.
                执行全屏伤害(强化模式 ? 0.30f : 0.24f);
                if (轮次 == 2)
                {
                    执行击飞效果();
                }
            })
            .AppendInterval(0.6f)
            .AppendCallback(() =>
            {
                执行多色脉冲(0.06f, 0.9f);
                播放特效(瞬移特效预制体, transform.localPosition, 0.9f);
            })
            .Append(transform.DOScale(获取带朝向缩放(0.08f), 0.08f).SetEase(Ease.InBack));
    }
    #endregion

    #region 分身误导与爆炸处决
    private void 执行分身误导处决()
    {
        技能前置准备();
        触发动画("跳跃攻击");
        播放传奇蓄力签名(
            new Color(0.9f, 0.2f, 1f, 1f),
            0.32f,
            0.18f,
            1.15f);

        float 缩放 = 设置?.场景缩放 ?? 1f;

        Transform 层级父物体 = 层级.Instance != null ? 层级.Instance.敌人层 : transform.parent;
        if (分身外观预制体 != null)
        {
            // Decoy count is 3 + 强化系数 clamped to 3..5 and rounded: 1.8 gives 5, 1.2 gives 4;
            // decoys deal no damage and vanish after 2.2 s.
            int 干扰数 = Mathf.RoundToInt(Mathf.Clamp(3f + 强化系数, 3f, 5f));
            for (int i = 0; i < 干扰数; i++)
            {
                Vector3 干扰位置 = 限制位置范围(获取玩家中心位置() + new Vector3(
                    Random.Range(-3.2f, 3.2f) * 缩放,
                    Random.Range(-0.8f, 1.2f) * 缩放,
                    0f));
                GameObject 干扰分身 = Instantiate(分身外观预制体, 干扰位置, Quaternion.identity, 层级父物体);
                干扰分身.transform.localScale = transform.localScale;
                配置分身外观(干扰分身);
                Destroy(干扰分身, 2.2f);
            }
        }

        // Timeline: 0.08 s shrink, blink, 0.72 s wait, jump above the player position read at that
        // moment, 0.15 s, drop to a fixed y of -2.3 × scene scale, full-screen 30% damage plus
        // knockback, then 0.55 s before recovery.
        DOTween.Sequence()
            .Append(transform.DOScale(获取带朝向缩放(0.1f), 0.08f).SetEase(Ease.InBack))
            .AppendCallback(() =>
            {
                执行多色脉冲(0.06f, 1f);
                播放特效(瞬移特效预制体, transform.localPosition, 1f);
            })
            .AppendInterval(0.72f)
            .AppendCallback(() =>
            {
                Vector3 玩家位置 = 获取玩家中心位置();
                Vector3 顶点起点 = 限制位置范围(new Vector3(
                    玩家位置.x + Random.Range(-0.8f, 0.8f) * 缩放,
                    玩家位置.y + 3.8f * 缩放,
                    0f));
                transform.localScale = 获取带朝向缩放();
                执行跳跃位移到(顶点起点, 0.2f);
                触发动画("跳跃攻击");
            })
            .AppendInterval(0.15f)
            .Append(transform.DOLocalMoveY(-2.3f * 缩放, 0.33f, false).SetEase(Ease.InQuart))
            .AppendCallback(() =>
            {
                播放攻击表现(true);
                播放传奇重击签名(
                    new Color(1f, 0.28f, 0.9f, 1f),
                    1.7f,
                    0.4f);
                执行全屏伤害(0.30f);
                执行击飞效果();
            })
            .AppendInterval(0.55f)
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }
    #endregion

    #region 华丽效果方法
    private Tween 执行跳跃位移到(Vector3 目标位置, float 时长)
    {
        // The apex rises above the higher endpoint by 35% of the distance, at least 1.2, times
        // scene scale: a distance of 6 at scale 1 gives 2.1. Duration is at least 0.16 s.
        Vector3 起点 = transform.localPosition;
        Vector3 终点 = 限制位置范围(目标位置);
        float 缩放 = 设置?.场景缩放 ?? 1f;
        float 抬升高度 = Mathf.Max(1.2f, Vector3.Distance(起点, 终点) * 0.35f) * 缩放;
        Vector3 顶点 = new Vector3((起点.x + 终点.x) * 0.5f, Mathf.Max(起点.y, 终点.y) + 抬升高度, 0f);
        return transform.DOLocalPath(new[] { 顶点, 终点 }, Mathf.Max(0.16f, 时长), PathType.CatmullRom).SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// Clones copy sprite, flip, sorting (one step behind), material and a reduced alpha: 1 becomes
    /// 0.72, 0.3 clamps up to 0.35, and alpha at or below 0.05 is treated as 1.
    /// </summary>
    private void 配置分身外观(GameObject 分身)
    {
        if (分身 == null) return;
        if (_spriteRenderer == null) _spriteRenderer = GetComponent<SpriteRenderer>();
        if (_spriteRenderer == null) return;

        SpriteRenderer 分身渲染器 = 分身.GetComponent<SpriteRenderer>();
        if (分身渲染器 == null) 分身渲染器 = 分身.GetComponentInChildren<SpriteRenderer>();
        if (分身渲染器 == null) return;

        分身渲染器.sprite = _spriteRenderer.sprite;
        分身渲染器.flipX = _spriteRenderer.flipX;
        分身渲染器.sortingLayerID = _spriteRenderer.sortingLayerID;
        分身渲染器.sortingOrder = _spriteRenderer.sortingOrder - 1;
        分身渲染器.sharedMaterial = _spriteRenderer.sharedMaterial;

        Color 复制颜色 = _spriteRenderer.color;
        float 原始透明 = 复制颜色.a > 0.05f ? 复制颜色.a : 1f;
        复制颜色.a = Mathf.Clamp(原始透明 * 0.72f, 0.35f, 0.85f);
        分身渲染器.color = 复制颜色;
    }

    /// <summary>
    /// Static, so all instances share one material, created on the first firework from
    /// Sprites/Default or else UI/Default.
    /// </summary>
    private static Material _烟花缓存材质;

    /// <summary>
    /// Builds four self-destroying parts at the parent-converted world position: a flash, a
    /// coloured burst, flying stars and embers.
    /// </summary>
    private void 生成彩色烟花(Vector3 局部位置, int 总粒子数, float 扩散半径)
    {
        Transform 敌人层 = transform.parent;
        Vector3 烟花世界位置 = 敌人层 != null ? 敌人层.TransformPoint(局部位置) : 局部位置;

        // Plays through 声音.Instance when it exists, otherwise on this boss's own audio source.
        if (烟花爆炸音效 != null)
        {
            if (声音.Instance != null)
                声音.Instance.播放SE(烟花爆炸音效);
            else if (_音频 != null)
                声音.播放音效源(_音频, 烟花爆炸音效, 0.8f, 1f);
        }

        if (_烟花缓存材质 == null)
        {
            Shader sp = Shader.Find("Sprites/Default");
            _烟花缓存材质 = sp != null ? new Material(sp) : new Material(Shader.Find("UI/Default"));
        }

        // === 中心高亮闪光 ===
        if (_spriteRenderer != null && _spriteRenderer.sprite != null)
        {
            // The flash reuses the boss sprite, grows to 1.5 over 0.18 s while fading over 0.35 s;
            // SetLink ties the tween to the object's lifetime.
            GameObject flashGo = new GameObject("_烟花闪光");
            flashGo.transform.position = 烟花世界位置;
            特效屏蔽工具.标记为特效根(flashGo);
            SpriteRenderer flashRenderer = flashGo.AddComponent<SpriteRenderer>();
            flashRenderer.sprite = _spriteRenderer.sprite;
            flashRenderer.color = new Color(1f, 0.97f, 0.8f, 0.7f);
            flashRenderer.sortingLayerName = "Default";
            flashRenderer.sortingOrder = 12;
            flashGo.transform.localScale = Vector3.one * 0.15f;
            DOTween.Sequence()
                .Append(flashGo.transform.DOScale(Vector3.one * 1.5f, 0.18f).SetEase(Ease.OutQuad))
                .Join(flashRenderer.DOFade(0f, 0.35f))
                .SetLink(flashGo)
                .OnComplete(() => Destroy(flashGo));
        }

        // === 粒子烟花效果 ===
        GameObject bigBurst = new GameObject("_烟花粒子");
        // A new ParticleSystem is stopped and cleared at once so the settings below are applied
        // before it plays.
        bigBurst.transform.position = 烟花世界位置;
        特效屏蔽工具.标记为特效根(bigBurst);
        ParticleSystem ps = bigBurst.AddComponent<ParticleSystem>();
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = ps.main;
        main.duration = 0.05f;
        main.loop = false;
        main.playOnAwake = false;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.5f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.7f, 1.8f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.02f, 0.045f);

        Gradient endlessColorGrad = new Gradient();
        endlessColorGrad.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(new Color(1f, 0.15f, 0.85f), 0f),
                new GradientColorKey(new Color(0.15f, 0.85f, 1f), 0.2f),
                new GradientColorKey(new Color(1f, 0.95f, 0.1f), 0.4f),
                new GradientColorKey(new Color(0.6f, 0.1f, 1f), 0.6f),
                new GradientColorKey(new Color(0.1f, 1f, 0.35f), 0.8f),
                new GradientColorKey(new Color(1f, 0.45f, 0.1f), 1f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(1f, 1f)
            }
        );
        main.startColor = new ParticleSystem.MinMaxGradient(endlessColorGrad);
        // At most 42 particles fit in the single burst, with 10 extra slots in maxParticles.
        int 粒子数 = Mathf.Min(总粒子数, 42);
        // Speed scales with the spread radius, replacing the values set above: a radius of 1.35
        // gives 1.49–3.78.
        main.startSpeed = new ParticleSystem.MinMaxCurve(1.1f * 扩散半径, 2.8f * 扩散半径);
        main.startSize = new ParticleSystem.MinMaxCurve(0.028f, 0.065f);
        main.maxParticles = 粒子数 + 10;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.gravityModifier = 0.03f;

        var emission = ps.emission;
        emission.rateOverTime = 0f;
        emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)粒子数) });

        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.035f;

        var vel = ps.velocityOverLifetime;
        vel.enabled = true;
        vel.speedModifier = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 1f),
            new Keyframe(0.4f, 0.5f),
            new Keyframe(1f, 0.1f)
        ));

        var sizeOverLife = ps.sizeOverLifetime;
        sizeOverLife.enabled = true;
        sizeOverLife.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 0.8f),
            new Keyframe(0.15f, 1f),
            new Keyframe(1f, 0f)
        ));

        var colorOverLife = ps.colorOverLifetime;
        colorOverLife.enabled = true;
        Gradient alphaGrad = new Gradient();
        alphaGrad.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.8f, 0.5f), new GradientAlphaKey(0f, 1f) }
        );
        colorOverLife.color = new ParticleSystem.MinMaxGradient(alphaGrad);

        var trails = ps.trails;
        trails.enabled = true;
        trails.ratio = 0.85f;
        trails.lifetime = new ParticleSystem.MinMaxCurve(0.55f, 0.95f);
        trails.minVertexDistance = 0.008f;
        trails.worldSpace = true;
        trails.dieWithParticles = true;
        trails.widthOverTrail = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 1f),
            new Keyframe(1f, 0f)
        ));

        ParticleSystemRenderer psRenderer = bigBurst.GetComponent<ParticleSystemRenderer>();
        psRenderer.sharedMaterial = _烟花缓存材质;
        psRenderer.trailMaterial = _烟花缓存材质;
        psRenderer.sortingLayerName = "Default";
        psRenderer.sortingOrder = 11;
        ps.Play();
        Destroy(bigBurst, 2.5f);

        // === 独立闪烁星形彩色小方块 ===
        int 星彩数 = Mathf.Clamp(粒子数 / 2, 8, 18);
        // Star count is half the particles, clamped to 8..18: 18 particles give 9, 42 give 18.
        for (int s = 0; s < 星彩数; s++)
        {
            GameObject star = new GameObject("_烟花星彩");
            star.transform.position = 烟花世界位置;
            特效屏蔽工具.标记为特效根(star);
            SpriteRenderer starSR = star.AddComponent<SpriteRenderer>();
            starSR.sprite = BOSS_VFX辅助.获取星形精灵();
            starSR.sortingLayerName = "Default";
            starSR.sortingOrder = 13;
            starSR.color = endlessColorGrad.Evaluate(Random.value);
            float sSize = Random.Range(0.09f, 0.16f);
            star.transform.localScale = Vector3.one * sSize;

            // insideUnitCircle can return a vector near zero, whose normalized form has no
            // direction, so it falls back to up.
            Vector2 dir = Random.insideUnitCircle.normalized;
            if (dir.sqrMagnitude < 0.01f) dir = Vector2.up;
            float dist = Random.Range(0.8f, 1.45f) * 扩散半径;
            // Each star travels 0.8–1.45 times the spread radius from the centre.
            Vector3 tPos = 烟花世界位置 + new Vector3(dir.x, dir.y, 0f) * dist;

            DOTween.Sequence()
                .Append(star.transform.DOMove(tPos, Random.Range(0.36f, 0.58f)).SetEase(Ease.OutCubic))
                .Join(star.transform.DORotate(new Vector3(0f, 0f, Random.Range(180f, 540f)), 0.55f, RotateMode.FastBeyond360).SetEase(Ease.Linear))
                .Join(star.transform.DOScale(Random.Range(0.03f, 0.06f), 0.55f).SetEase(Ease.OutQuad))
                .Join(starSR.DOFade(0f, 0.55f))
                .SetLink(star)
                .OnComplete(() => { if (star != null) Destroy(star); });
        }

        // === 金黄色余烬尾焰 ===
        GameObject emberGo = new GameObject("_烟花余烬");
        // Embers use a fixed burst of 18, capped at 22, sorted below the main burst.
        emberGo.transform.position = 烟花世界位置;
        特效屏蔽工具.标记为特效根(emberGo);
        ParticleSystem emberPs = emberGo.AddComponent<ParticleSystem>();
        emberPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var emMain = emberPs.main;
        emMain.duration = 0.05f;
        emMain.loop = false;
        emMain.playOnAwake = false;
        emMain.startLifetime = new ParticleSystem.MinMaxCurve(1.0f, 1.6f);
        emMain.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.5f);
        emMain.startSize = new ParticleSystem.MinMaxCurve(0.008f, 0.018f);
        emMain.startColor = new ParticleSystem.MinMaxGradient(
            new Color(1f, 0.9f, 0.4f), new Color(1f, 0.6f, 0.85f)
        );
        emMain.maxParticles = 22;
        emMain.simulationSpace = ParticleSystemSimulationSpace.World;
        emMain.gravityModifier = 0.05f;

        var emEmission = emberPs.emission;
        emEmission.rateOverTime = 0f;
        emEmission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)18) });

        var emShape = emberPs.shape;
        emShape.shapeType = ParticleSystemShapeType.Sphere;
        emShape.radius = 0.03f;

        var emSizeOverLife = emberPs.sizeOverLifetime;
        emSizeOverLife.enabled = true;
        emSizeOverLife.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
            new Keyframe(0f, 1f),
            new Keyframe(0.5f, 0.5f),
            new Keyframe(1f, 0f)
        ));

        var emColorOverLife = emberPs.colorOverLifetime;
        emColorOverLife.enabled = true;
        Gradient emAlphaGrad = new Gradient();
        emAlphaGrad.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(1f, 0.7f, 0.3f), 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) }
        );
        emColorOverLife.color = new ParticleSystem.MinMaxGradient(emAlphaGrad);

        ParticleSystemRenderer emRenderer = emberGo.GetComponent<ParticleSystemRenderer>();
        emRenderer.sharedMaterial = _烟花缓存材质;
        emRenderer.sortingLayerName = "Default";
        emRenderer.sortingOrder = 10;
        emberPs.Play();
        Destroy(emberGo, 2.5f);
    }

    private void 播放特效(GameObject 特效预制体, Vector3 位置, float 缩放倍率)
    {
        // Effects are skipped quietly when the prefab slot is empty; the scale is kept at least
        // 0.1.
        if (特效预制体 == null) return;

        Transform 敌人层 = transform.parent;
        Vector3 世界位置 = 敌人层 != null ? 敌人层.TransformPoint(位置) : 位置;
        float 播放缩放 = Mathf.Max(0.1f, 缩放倍率);
        BOSS_VFX辅助.播放(特效预制体, 世界位置, 播放缩放, 2.2f);
    }

    private void 执行多色脉冲(float 时长, float 强度)
    {
        if (_spriteRenderer == null) return;
        float 脉冲强度 = Mathf.Clamp01(强度);
        Color[] 颜色组 = new Color[]
        {
            new Color(1f, 0.2f, 1f, 1f),
            new Color(0.2f, 1f, 1f, 1f),
            new Color(1f, 1f, 0.1f, 1f),
            new Color(1f, 0.4f, 0.1f, 1f)
        };
        Color 随机颜色 = 颜色组[Random.Range(0, 颜色组.Length)];
        DOTween.To(() => 0f, (v) =>
        {
            // v runs 0→1 and 1 - |2v - 1| forms a triangle peaking at v = 0.5 (v = 0.25 gives
            // 0.5), so one random colour of the four fades in and out before the reset to white.
            float 变化 = 1f - Mathf.Abs((v * 2f) - 1f);
            if (_spriteRenderer != null)
                _spriteRenderer.color = Color.Lerp(Color.white, 随机颜色, 变化 * 脉冲强度);
        }, 1f, Mathf.Max(0.04f, 时长))
        .OnComplete(() =>
        {
            if (_spriteRenderer != null) _spriteRenderer.color = Color.white;
        });
    }

    private void 执行Shader脉冲(float 时长, float 强度)
    {
        float 安全时长 = Mathf.Max(0.05f, 时长);
        float 脉冲强度 = Mathf.Clamp01(强度);
        if (_spriteRenderer == null)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            if (_spriteRenderer == null) return;
        }

        DOTween.To(() => 0f, (v) =>
        {
            // Same triangle curve; the emission is 1.8× the tint strength and is written only when
            // the material supports it, then reset to black on completion.
            float 边缘脉冲 = (1f - Mathf.Abs((v * 2f) - 1f)) * 脉冲强度;
            _spriteRenderer.color = Color.Lerp(Color.white, new Color(1f, 0.35f, 0.95f, 1f), 边缘脉冲);
            if (_支持发光属性)
            {
                _spriteRenderer.GetPropertyBlock(_材质参数块);
                _材质参数块.SetColor("_EmissionColor", new Color(1f, 0.25f, 0.9f, 1f) * (边缘脉冲 * 1.8f));
                _spriteRenderer.SetPropertyBlock(_材质参数块);
            }
        }, 1f, 安全时长)
        .OnComplete(() =>
        {
            if (_spriteRenderer != null)
            {
                _spriteRenderer.color = Color.white;
                if (_支持发光属性)
                {
                    _spriteRenderer.GetPropertyBlock(_材质参数块);
                    _材质参数块.SetColor("_EmissionColor", Color.black);
                    _spriteRenderer.SetPropertyBlock(_材质参数块);
                }
            }
        });
    }

    private void 对落点造成范围伤害(Vector3 capturedPos, float 半径, float 伤害百分比)
    {
        // Targets come from 选择AOE目标_范围; each takes 计算机制伤害 damage shown as a crit number.
        List<character> targets = 选择AOE目标_范围(capturedPos, 半径, 3);
        for (int i = 0; i < targets.Count; i++)
        {
            character p = targets[i];
            if (p == null) continue;
            int 伤害 = 计算机制伤害(p, 伤害百分比, true, 0.03f);
            p.扣除生命值(伤害, this);
            GamePlay.Instance.发射飞字(p.transform.position, 伤害数字.伤害类型.暴击, 伤害.ToString());
        }
    }

    private void 击飞并伤害近距离玩家(float 范围, float 伤害百分比)
    {
        // Without a player layer the skill neither knocks back nor damages anyone.
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;
        float 缩放 = 设置?.场景缩放 ?? 1f;

        List<character> primary = 选择AOE目标_范围(transform.localPosition, 范围, 3);
        _范围伤害目标缓存.Clear();
        for (int i = 0; i < primary.Count; i++)
        {
            // Only targets chosen by the area selection take damage below; other players in range
            // are knocked back only.
            if (primary[i] != null) _范围伤害目标缓存.Add(primary[i].GetInstanceID());
        }

        foreach (Transform 玩家 in 玩家层)
        {
            if (Vector3.Distance(玩家.localPosition, transform.localPosition) <= 范围)
            {
                character playerChar = 玩家.GetComponent<character>();
                if (playerChar != null)
                {
                    Vector3 方向 = (玩家.localPosition - transform.localPosition).normalized;
                    // A player at the boss position has no direction, so the push goes right.
                    if (方向.magnitude < 0.1f) 方向 = Vector3.right;
                    // Flung 3 × scene scale away and 2 up over 0.4 s, then dropped to a fixed y of
                    // -4.27 over 0.3 s while spinning for 0.7 s; rotation resets afterwards.
                    Vector3 击飞目标 = 限制位置范围(玩家.localPosition + 方向 * 3f * 缩放 + Vector3.up * 2f * 缩放);

                    DOTween.Sequence()
                        .Append(玩家.DOLocalMove(击飞目标, 0.4f, false).SetEase(Ease.OutQuart))
                        .Append(玩家.DOLocalMoveY(-4.27f, 0.3f, false).SetEase(Ease.InQuart));

                    玩家.DORotate(new Vector3(0f, 0f, Random.Range(-180f, 180f)), 0.7f, RotateMode.FastBeyond360).OnComplete(() =>
                    {
                        if (玩家 != null) 玩家.rotation = Quaternion.identity;
                    });

                    // Matches the character component's instance ID against the area selection
                    // before applying damage.
                    if (_范围伤害目标缓存.Contains(playerChar.GetInstanceID()))
                    {
                        int 伤害 = 计算机制伤害(playerChar, 伤害百分比, true, 0.03f);
                        playerChar.扣除生命值(伤害, this);
                        GamePlay.Instance.发射飞字(playerChar.transform.position, 伤害数字.伤害类型.暴击, 伤害.ToString());
                    }
                }
            }
        }
        _范围伤害目标缓存.Clear();
    }
    #endregion
}
