/*
 * Runs a legendary doctor boss. Each Update ticks the backflip cooldown, closes the 极境 deflect
 * window and advances per-player anesthesia state, while 执行特殊攻击 picks one skill from the HP
 * fraction and one random roll. Every skill wraps its DOTween sequence between 技能前置准备 and 技能结束恢复,
 * and the shared _正在执行技能 flag blocks new skills, stagger backflips and deflections while one runs.
 * Skill hits add anesthesia stacks to _麻醉目标表; at three stacks a countdown starts, then a surgery
 * burst damages that player and sends particles back that heal the boss by part of that damage.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 传奇BOSS - 医生
/// 技能：解剖打击、手术刀投掷、五连斩、麻醉注射、急救缝合、后空翻、禁忌手术
/// 强化模式（BOSS血量 ≤ 35%）：伤害提高
/// </summary>
public class 传奇BOSS_医生 : 传奇BOSS基类
{
    // 医生战斗表现保留，只禁用“黄色主题”特效染色，避免把战斗演出整体吞掉。
    private const bool 禁用医生黄色主题特效 = true;

    [Header("医生专属")]
    // 技能特效预制体默认留空，不借用数学/物理场景里的粒子资源，避免视觉语义串台。
    public GameObject 手术刀特效预制体;
    public GameObject 注射特效预制体;
    public GameObject 麻醉特效预制体;
    public GameObject 预警圈特效预制体;
    private bool _正在执行技能;
    private bool _强化模式;
    /// <summary>
    /// Guards the backflip heal so it happens at most once per boss instance; Start resets it.
    /// </summary>
    private bool _已触发回血;
    private int _硬直计数;
    private const int 硬直阈值 = 5;
    private bool _正在后空翻;
    /// <summary>
    /// Seconds left, counted down in Update; while positive, 通知受击 ignores hits, so backflips are at
    /// least 5 s apart.
    /// </summary>
    private float _后空翻冷却;
    /// <summary>
    /// Keyed by the player character's instance ID, so each player has at most one state and one
    /// marker.
    /// </summary>
    private readonly Dictionary<int, 麻醉状态> _麻醉目标表 = new Dictionary<int, 麻醉状态>();
    /// <summary>
    /// Reused buffer of keys to drop, because the dictionary cannot be changed while 刷新麻醉目标
    /// enumerates it.
    /// </summary>
    private readonly List<int> _待移除麻醉键缓存 = new List<int>(8);
    private bool _极境弹反中;
    /// <summary>
    /// Absolute Time.time stamps; the initial -1 makes the first end and cooldown checks pass at
    /// once.
    /// </summary>
    private float _极境弹反结束时间 = -1f;
    private float _极境弹反冷却到期时间 = -1f;
    /// <summary>
    /// Kept so a new deflect can kill the previous deflect sequence before starting its own.
    /// </summary>
    private Sequence _极境弹反演出序列;

    public override void Start()
    {
        base.Start();
        _已触发回血 = false;
        // After base.Start, all four prefab fields are set to null, so any inspector values are
        // not used by the skills below.
        手术刀特效预制体 = null;
        注射特效预制体 = null;
        麻醉特效预制体 = null;
        预警圈特效预制体 = null;
    }

    protected override void 极境强化初始化()
    {
        // Sets the base field 极境狂暴频率加成 to 2.5 when 极境 strengthening is initialised.
        极境狂暴频率加成 = 2.5f;
    }

    public override void Update()
    {
        // Base update runs first; then the cooldown, deflect window and anesthesia states are
        // advanced with the same frame delta.
        base.Update();
        if (_后空翻冷却 > 0f)
        {
            _后空翻冷却 -= Time.deltaTime;
        }

        刷新极境弹反状态();
        刷新麻醉目标();
    }

    /// <summary>
    /// On a successful check the deflect show starts, the bullet runs its own 执行极境弹反 against this
    /// boss and the attacker, and the boss heals with 0.035; returning true reports the bullet as
    /// intercepted.
    /// </summary>
    public override bool 尝试拦截受击子弹(子弹Base 子弹, character 攻击者)
    {
        if (!应该触发极境弹反(子弹, 攻击者))
        {
            return false;
        }

        触发极境弹反演出();
        子弹.执行极境弹反(this, 攻击者);
        回复传奇BOSS生命(0.035f, false);
        return true;
    }

    public override float 获取额外受击伤害倍率(子弹Base 子弹, character 攻击者)
    {
        // During the 0.85 s deflect window the extra hit-damage multiplier is 0 instead of the
        // base value.
        if (_极境弹反中)
        {
            return 0f;
        }

        return base.获取额外受击伤害倍率(子弹, 攻击者);
    }

    /// <summary>
    /// Counts hits toward a stagger backflip, except during a backflip, a skill or the cooldown;
    /// the fifth counted hit resets the count and backflips.
    /// </summary>
    public void 通知受击()
    {
        if (_正在后空翻 || _正在执行技能 || _后空翻冷却 > 0f) return;
        _硬直计数++;
        if (_硬直计数 >= 硬直阈值)
        {
            _硬直计数 = 0;
            执行后空翻();
        }
    }

    private void 刷新极境弹反状态()
    {
        if (!_极境弹反中)
        {
            return;
        }

        // Only the window ends here; the 10 s cooldown stamp is checked separately in 应该触发极境弹反.
        if (Time.time >= _极境弹反结束时间)
        {
            _极境弹反中 = false;
        }
    }

    /// <summary>
    /// Deflection needs all of these: 极境 mode, a living player as the shooter, no active window, an
    /// expired cooldown, no running skill and no backflip. After that, any one of a locked skill name, a dense volley
    /// or a heavy single shot is enough.
    /// </summary>
    private bool 应该触发极境弹反(子弹Base 子弹, character 攻击者)
    {
        if (!是极境模式 || 子弹 == null || 攻击者 == null)
        {
            return false;
        }

        if (攻击者.角色队伍 != character.队伍.玩家 || 攻击者.true_hp <= 0)
        {
            return false;
        }

        if (_极境弹反中 || Time.time < _极境弹反冷却到期时间 || _正在后空翻 || _正在执行技能)
        {
            return false;
        }

        string 技能名 = 获取子弹技能名(子弹);
        // Example: a parent skill with 子弹数量 3 and 子弹间隔 0.1 gives max(1, 3, 2) = 3, not enough for
        // a volley; 子弹数量 4 gives 4 and qualifies.
        int 本次弹量 = 1;
        if (子弹.父技能 != null)
        {
            本次弹量 = Mathf.Max(本次弹量, 子弹.父技能.子弹数量);
            if (子弹.父技能.子弹间隔 > 0f)
            {
                本次弹量 = Mathf.Max(本次弹量, 2);
            }
        }

        // Substring checks on the resolved skill name; an empty name matches none of them.
        bool 属于锁定技能 =
            技能名.Contains("十四斩") ||
            技能名.Contains("飞剑") ||
            技能名.Contains("箭雨") ||
            技能名.Contains("连射") ||
            技能名.Contains("弹幕") ||
            技能名.Contains("奥术飞弹") ||
            技能名.Contains("手里剑") ||
            技能名.Contains("乱射") ||
            技能名.Contains("枪林");

        // A volley needs at least four bullets or penetration of at least 3; a heavy shot needs a
        // damage multiplier of at least 220.
        bool 高密度齐射 = 本次弹量 >= 4 || 子弹.穿透 >= 3;
        bool 高额单发 = 子弹.伤害倍率 >= 220L;

        return 属于锁定技能 || 高密度齐射 || 高额单发;
    }

    /// <summary>
    /// Resolves a name in order: parent skill name, then 归属技能名, then the GameObject name; it never
    /// returns null.
    /// </summary>
    private string 获取子弹技能名(子弹Base 子弹)
    {
        if (子弹 == null)
        {
            return string.Empty;
        }

        if (子弹.父技能 != null && !string.IsNullOrEmpty(子弹.父技能.技能名))
        {
            return 子弹.父技能.技能名;
        }

        if (!string.IsNullOrEmpty(子弹.归属技能名))
        {
            return 子弹.归属技能名;
        }

        return 子弹.name ?? string.Empty;
    }

    private void 触发极境弹反演出()
    {
        _极境弹反中 = true;
        // Window and cooldown both start now: the window lasts 0.85 s and the next deflect is
        // possible 10 s from now. The stagger count is also reset.
        _极境弹反结束时间 = Time.time + 0.85f;
        _极境弹反冷却到期时间 = Time.time + 10f;
        _硬直计数 = 0;

        状态 = 角色状态.攻击;
        // Marks a skill as running, so skills, stagger and further deflects stay blocked until the
        // sequence's closing callback.
        _正在执行技能 = true;
        DOTween.Kill(transform, false);
        开始通用传奇技能演出();
        播放攻击表现(true);
        安全摄像机震动(0.25f, 0.18f * (设置?.场景缩放 ?? 1f), 18);

        播放特效(注射特效预制体 != null ? 注射特效预制体 : 手术刀特效预制体, transform.localPosition);

        // Kill(false) stops the old sequence without completing it, so its closing callback does
        // not run; the new sequence clears the flags instead.
        if (_极境弹反演出序列 != null && _极境弹反演出序列.IsActive())
        {
            _极境弹反演出序列.Kill(false);
        }

        // Timeline: the 0.22 s punch runs alongside the joined 0.24 s shake, then 0.18 s of
        // waiting, so flags clear at about 0.42 s, inside the 0.85 s window.
        _极境弹反演出序列 = DOTween.Sequence()
            .Append(transform.DOPunchScale(new Vector3(-0.25f, 0.38f, 0f), 0.22f, 10, 0.85f))
            .Join(transform.DOShakeRotation(0.24f, 12f, 20, 90f, true, ShakeRandomnessMode.Full))
            .AppendInterval(0.18f)
            .AppendCallback(() =>
            {
                _正在执行技能 = false;
                状态 = 角色状态.闲置;
                结束通用传奇技能演出();
            });
    }

    protected override void 执行特殊攻击()
    {
        if (_正在执行技能 || _正在后空翻) return;

        // A non-positive max HP gives 0, which falls into the lowest HP bands.
        float 血量百分比 = true_maxHP > 0 ? (float)true_hp / true_maxHP : 0f;
        float 随机值 = Random.value;

        // Enhanced mode latches once HP is at or below 35% and is never cleared in this class.
        if (血量百分比 <= 0.35f && !_强化模式) _强化模式 = true;

        // At or below 25% HP, rolls under 0.1 go to the forbidden surgery. That leaves only rolls
        // from 0.1 to 0.22 for the five-slash in the branch below.
        if (血量百分比 <= 0.25f && 随机值 < 0.1f)
        {
            执行禁忌手术(); return;
        }

        if (血量百分比 <= 0.6f)
        {
            // Shares at or below 60% HP: five-slash 22%, throw 18%, injection 15%, suture 17%,
            // strike 28%.
            if (随机值 < 0.22f) 执行五连斩();
            else if (随机值 < 0.4f) 执行手术刀投掷();
            else if (随机值 < 0.55f) 执行麻醉注射();
            else if (随机值 < 0.72f) 执行急救缝合();
            else 执行解剖打击();
        }
        else
        {
            // Shares above 60% HP: throw 25%, five-slash 20%, strike 15%, injection 20%, suture
            // 20%.
            if (随机值 < 0.25f) 执行手术刀投掷();
            else if (随机值 < 0.45f) 执行五连斩();
            else if (随机值 < 0.6f) 执行解剖打击();
            else if (随机值 < 0.8f) 执行麻醉注射();
            else 执行急救缝合();
        }
    }

    private void 技能前置准备()
    {
        // Kills every tween on the transform, including a running backflip move, so the skill's
        // own movement does not compete with it.
        DOTween.Kill(transform, false);
        状态 = 角色状态.攻击;
        _正在执行技能 = true;
        开始通用传奇技能演出();
    }

    private void 技能结束恢复()
    {
        // Called from each skill sequence's OnComplete; a killed sequence never reaches this.
        _正在执行技能 = false;
        状态 = 角色状态.闲置;
        结束通用传奇技能演出();
    }

    private void 执行后空翻()
    {
        _正在后空翻 = true;
        // Unlike the skills, a backflip does not set _正在执行技能 or change 状态.
        _后空翻冷却 = 5f;
        DOTween.Kill(transform, false);

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        Vector3 玩家中心 = 获取玩家中心位置();
        // Direction away from the player; if the boss stands on the player centre the normalized
        // vector is zero and Vector3.left is used.
        Vector3 闪避方向 = (transform.localPosition - 玩家中心).normalized;
        if (闪避方向.magnitude < 0.1f) 闪避方向 = Vector3.left;

        Vector3 目标位置 = 限制位置范围(transform.localPosition + 闪避方向 * 3f * 缩放值);

        Sequence 序列 = DOTween.Sequence();
        // The spin is started inside a time-zero callback, so it runs alongside the 0.4 s move
        // instead of before it.
        序列.AppendCallback(() =>
        {
            transform.DORotate(new Vector3(0f, 0f, -360f), 0.4f, RotateMode.FastBeyond360)
                     .SetEase(Ease.OutQuart);
            播放特效(手术刀特效预制体, transform.localPosition);
        });

        序列.Append(transform.DOLocalMove(目标位置, 0.4f).SetEase(Ease.OutQuart));
        序列.AppendCallback(() =>
        {
            // Clears the leftover rotation from the spin before facing is set.
            transform.rotation = Quaternion.identity;
            设置朝向();
            if (!_已触发回血)
            {
                // One-time heal with 0.05, or 0.08 in enhanced mode.
                回复传奇BOSS生命(_强化模式 ? 0.08f : 0.05f, true);
                _已触发回血 = true;
            }
        });
        序列.AppendInterval(0.3f);
        // The flag clears after 0.4 s of movement plus 0.3 s of waiting, 0.7 s in total.
        序列.OnComplete(() => { _正在后空翻 = false; });
    }

    private void 执行五连斩()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // Per hit fraction; five landed hits total 0.45, or 0.55 in enhanced mode.
        float 单次伤害 = _强化模式 ? 0.11f : 0.09f;
        Vector3 玩家位置 = 获取玩家中心位置();
        Vector3 目标位置 = 限制位置范围(玩家位置);

        Sequence 序列 = DOTween.Sequence();
        序列.Append(transform.DOLocalMove(目标位置, 0.2f).SetEase(Ease.InQuart));
        序列.AppendCallback(() => 设置朝向());

        for (int i = 0; i < 5; i++)
        {
            // Copies the loop index so each callback sees its own hit number.
            int 击数 = i;
            序列.AppendCallback(() =>
            {
                播放攻击表现(击数 == 4);
                安全摄像机震动(0.15f, 0.15f * 缩放值, 12);
                对范围内玩家造成伤害(transform.localPosition, 2.5f * 缩放值, 单次伤害);
                // Range is measured from the boss's position when the callback fires. A player who
                // stays in range reaches 3 stacks on the third hit, which starts the surgery
                // countdown.
                对范围内玩家附加麻醉(2.5f * 缩放值, 击数 == 4 ? 2 : 1, 8f);
                // Effects play on hits 0, 2 and 4.
                if (击数 % 2 == 0) 播放特效(手术刀特效预制体, transform.localPosition);
            });
            序列.AppendInterval(0.25f);
        }

        序列.AppendCallback(() =>
        {
            安全摄像机震动(0.3f, 0.3f * 缩放值, 20);
            // Closes after 0.2 s of dash and five hits 0.25 s apart, then 0.5 s of waiting, about
            // 1.95 s in total.
            击退范围内玩家(2.5f * 缩放值, 2f * 缩放值);
        });
        序列.AppendInterval(0.5f);

        序列.OnComplete(() => { 技能结束恢复(); });
    }

    private void 执行手术刀投掷()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        int 刀数 = _强化模式 ? 7 : 5;
        float 单次伤害 = _强化模式 ? 0.18f : 0.14f;

        Sequence 序列 = DOTween.Sequence();
        序列.AppendCallback(() =>
        {
            设置朝向();
            transform.DOPunchScale(new Vector3(0.3f, -0.15f, 0f), 0.3f, 6, 0.8f);
        });

        for (int i = 0; i < 刀数; i++)
        {
            // Targets are drawn when the sequence is built, inside a scaled box and clamped by
            // 限制位置范围.
            Vector3 目标 = 限制位置范围(new Vector3(
                Random.Range(-4.5f, 4.5f) * 缩放值,
                Random.Range(-2.5f, 1.5f) * 缩放值,
                0f
            ));
            Vector3 捕获位置 = 目标;
            // Knife i shows its warning at 0.3 + 0.25·i s and lands 0.8 s later.
            float 插入时间 = 0.3f + i * 0.25f;

            序列.InsertCallback(插入时间, () =>
            {
                播放特效(预警圈特效预制体, 捕获位置);
                播放盘旋特效(
                    手术刀特效预制体,
                    transform.localPosition + new Vector3(0f, 0.25f * 缩放值, 0f),
                    捕获位置,
                    0.48f,
                    1.05f * 缩放值,
                    0.17f,
                    2.5f,
                    Random.Range(780f, 1080f)
                );
            });

            序列.InsertCallback(插入时间 + 0.8f, () =>
            {
                播放攻击表现(true);
                安全摄像机震动(0.2f, 0.2f * 缩放值, 15);
                对范围内玩家造成伤害(捕获位置, 1.5f * 缩放值, 单次伤害);
                对范围内玩家附加麻醉(捕获位置, 1.8f * 缩放值, 1, 10f);
                播放特效(手术刀特效预制体, 捕获位置);
            });
        }

        // Example with 5 knives: total 2.85 s, last impact at 2.1 s, so 0.75 s of padding is
        // appended; with 7 knives: 3.35 − 2.6 = 0.75 s as well.
        float 投掷总时长 = 0.3f + 刀数 * 0.25f + 0.8f + 0.5f;
        序列.AppendInterval(Mathf.Max(0f, 投掷总时长 - 序列.Duration(false)));
        序列.OnComplete(() => { 技能结束恢复(); });
    }

    private void 执行解剖打击()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        Vector3 玩家位置 = 获取玩家中心位置();
        // Dash direction toward the player, falling back to Vector3.right when the two positions
        // coincide.
        Vector3 冲刺方向 = (玩家位置 - transform.localPosition).normalized;
        if (冲刺方向.magnitude < 0.1f) 冲刺方向 = Vector3.right;

        // The end point overshoots the player centre by 0.5 scaled units before clamping.
        Vector3 冲刺终点 = 限制位置范围(玩家位置 + 冲刺方向 * 0.5f * 缩放值);
        float 伤害 = _强化模式 ? 0.30f : 0.24f;

        播放特效(手术刀特效预制体, transform.localPosition);

        Sequence 序列 = DOTween.Sequence();
        序列.Append(transform.DOLocalMove(冲刺终点, 0.2f).SetEase(Ease.InQuart));

        序列.AppendCallback(() =>
        {
            设置朝向();
            播放攻击表现(true);
            安全摄像机震动(0.4f, 0.35f * 缩放值, 25);
            对范围内玩家造成伤害(冲刺终点, 3f * 缩放值, 伤害);
            // Adds 2 stacks within radius 3 of the end point, so two strikes in a row reach the
            // 3-stack cap.
            对范围内玩家附加麻醉(冲刺终点, 3f * 缩放值, 2, 10f);
            执行击飞效果();
            播放特效(注射特效预制体, 冲刺终点);
        });

        序列.AppendInterval(0.8f);
        序列.OnComplete(() => { 技能结束恢复(); });
    }

    private void 执行麻醉注射()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        float 伤害 = _强化模式 ? 0.34f : 0.28f;

        Sequence 序列 = DOTween.Sequence();

        // 蓄力：下沉 + 麻醉粒子汇聚
        序列.AppendCallback(() =>
        {
            transform.DOPunchScale(new Vector3(0.5f, -0.3f, 0f), 0.6f, 8, 1f);
            安全摄像机震动(0.6f, 0.2f * 缩放值, 15);
            播放特效(麻醉特效预制体, transform.localPosition);

            // 粒子汇聚
            Vector3 中心 = 获取玩家中心位置();
            // These falling effects are visual only; damage comes later from the release callback.
            for (int i = 0; i < (_强化模式 ? 7 : 5); i++)
            {
                Vector3 起始 = 中心 + new Vector3(
                    Random.Range(-4.2f, 4.2f),
                    Random.Range(-1.8f, 1.6f),
                    0f
                ) * 缩放值;
                播放坠落特效(
                    注射特效预制体 != null ? 注射特效预制体 : 麻醉特效预制体,
                    限制位置范围(起始),
                    Random.Range(2.4f, 4.2f) * 缩放值,
                    Random.Range(0.28f, 0.46f),
                    Random.Range(-0.9f, 0.9f) * 缩放值,
                    0.17f,
                    2.5f
                );
            }
        });
        // Charge time before the full-screen release.
        序列.AppendInterval(1.2f);

        // 释放
        序列.AppendCallback(() =>
        {
            播放攻击表现(true);
            安全摄像机震动(0.6f, 0.5f * 缩放值, 30);
            执行全屏伤害(伤害);
            播放特效(麻醉特效预制体, 获取玩家中心位置());
            // The 12 s duration is capped to 10 s by 附加麻醉层.
            对所有玩家附加麻醉(2, 12f);
            回复传奇BOSS生命(_强化模式 ? 0.04f : 0.02f, true);
        });
        序列.AppendInterval(0.8f);

        序列.OnComplete(() => { 技能结束恢复(); });
    }

    private void 执行急救缝合()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        float 回复百分比 = _强化模式 ? 0.15f : 0.12f;

        Sequence 序列 = DOTween.Sequence();

        序列.AppendCallback(() =>
        {
            transform.DOPunchScale(new Vector3(-0.3f, 0.5f, 0f), 0.5f, 5, 0.6f);
            播放特效(注射特效预制体, transform.localPosition);
            安全摄像机震动(0.5f, 0.1f * 缩放值, 8);
            // Healing happens at once when the sequence starts; the following 1 s only keeps the
            // skill flags set.
            回复传奇BOSS生命(回复百分比, true);
        });
        序列.AppendInterval(1f);
        序列.OnComplete(() => { 技能结束恢复(); });
    }

    private void 执行禁忌手术()
    {
        技能前置准备();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // The player position is captured once; both the hover point and the later retreat
        // direction use it, even if the player moves.
        Vector3 玩家位置 = 获取玩家中心位置();
        Vector3 上方 = 限制位置范围(new Vector3(
            玩家位置.x,
            玩家位置.y + 3.5f * 缩放值,
            0f
        ));

        Sequence 序列 = DOTween.Sequence();

        // 飞天 + 手术盘旋
        序列.Append(transform.DOLocalMove(上方, 0.6f).SetEase(Ease.OutQuart));
        序列.AppendCallback(() =>
        {
            触发通用攻击动画(true);
            transform.DOPunchScale(Vector3.one * 0.5f, 2f, 8, 1f);
            transform.DOShakeRotation(2f, 15f, 12, 90f, true, ShakeRandomnessMode.Full);
            安全摄像机震动(2f, 0.2f * 缩放值, 12);
            播放特效(手术刀特效预制体, transform.localPosition);
            播放特效(注射特效预制体, transform.localPosition);

            // 更多手术刀粒子
            Vector3 中心 = 获取玩家中心位置();
            for (int i = 0; i < 6; i++)
            {
                Vector3 起始 = 中心 + new Vector3(
                    Random.Range(-4.5f, 4.5f),
                    Random.Range(-2f, 1.8f),
                    0f
                ) * 缩放值;
                播放坠落特效(
                    手术刀特效预制体,
                    限制位置范围(起始),
                    Random.Range(3f, 4.8f) * 缩放值,
                    Random.Range(0.3f, 0.5f),
                    Random.Range(-0.8f, 0.8f) * 缩放值,
                    0.16f,
                    2.5f
                );
            }
        });
        // 2 s hover, matching the 2 s punch, shake and camera shake started in the previous
        // callback.
        序列.AppendInterval(2f);

        // 手术降临
        序列.AppendCallback(() =>
        {
            transform.rotation = Quaternion.identity;
            播放攻击表现(true);
            安全摄像机震动(1f, 0.7f * 缩放值, 35);
            // Full-screen damage with 0.38, or 0.46 in enhanced mode.
            执行全屏伤害(_强化模式 ? 0.46f : 0.38f);
            执行击飞效果();
            播放特效(麻醉特效预制体, transform.localPosition);
            播放特效(注射特效预制体, 获取玩家中心位置());
            回复传奇BOSS生命(_强化模式 ? 0.05f : 0.03f, true);
        });
        序列.AppendInterval(0.3f);

        // 翻滚后撤
        序列.AppendCallback(() =>
        {
            // Retreats 3 scaled units away from the captured player position, falling back to
            // Vector3.left.
            Vector3 方向 = (transform.localPosition - 玩家位置).normalized;
            if (方向.magnitude < 0.1f) 方向 = Vector3.left;
            Vector3 目标 = 限制位置范围(transform.localPosition + 方向 * 3f * 缩放值);
            transform.DORotate(new Vector3(0f, 0f, -360f), 0.4f, RotateMode.FastBeyond360)
                     .SetEase(Ease.OutQuart);
            transform.DOLocalMove(目标, 0.5f).SetEase(Ease.OutQuart);
        });
        序列.AppendInterval(0.5f);
        序列.AppendCallback(() =>
        {
            transform.rotation = Quaternion.identity;
        });

        序列.AppendInterval(2f);
        // Whole skill: 0.6 + 2 + 0.3 + 0.5 + 2 = 5.4 s before the flags clear.
        序列.OnComplete(() => { 技能结束恢复(); });
    }

    private void 对范围内玩家造成伤害(Vector3 中心, float 半径, float 伤害百分比)
    {
        // Each target gets damage from 计算机制伤害 and a floating number of type 暴击.
        List<character> 目标列表 = 选择AOE目标_范围(中心, 半径, 3);
        for (int i = 0; i < 目标列表.Count; i++)
        {
            character 玩家 = 目标列表[i];
            if (玩家 == null) continue;
            int 伤害值 = 计算机制伤害(玩家, 伤害百分比, true, 0.03f);
            玩家.扣除生命值(伤害值, this);
            GamePlay.Instance.发射飞字(玩家.transform.position, 伤害数字.伤害类型.暴击, 伤害值.ToString());
        }
    }

    private void 对所有玩家附加麻醉(int 层数, float 持续时间)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;

        // Iterates the direct children of the player layer and skips any without a living
        // character.
        foreach (Transform 玩家 in 玩家层)
        {
            character 玩家角色 = 玩家.GetComponent<character>();
            if (玩家角色 == null || 玩家角色.true_hp <= 0) continue;
            附加麻醉层(玩家角色, 层数, 持续时间);
        }
    }

    private void 对范围内玩家附加麻醉(float 范围, int 层数, float 持续时间)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;

        foreach (Transform 玩家 in 玩家层)
        {
            // This overload measures range from the boss's current position; the next one takes an
            // explicit centre.
            if (Vector3.Distance(玩家.localPosition, transform.localPosition) > 范围) continue;
            character 玩家角色 = 玩家.GetComponent<character>();
            if (玩家角色 == null || 玩家角色.true_hp <= 0) continue;
            附加麻醉层(玩家角色, 层数, 持续时间);
        }
    }

    private void 对范围内玩家附加麻醉(Vector3 中心, float 范围, int 层数, float 持续时间)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;

        foreach (Transform 玩家 in 玩家层)
        {
            if (Vector3.Distance(玩家.localPosition, 中心) > 范围) continue;
            character 玩家角色 = 玩家.GetComponent<character>();
            if (玩家角色 == null || 玩家角色.true_hp <= 0) continue;
            附加麻醉层(玩家角色, 层数, 持续时间);
        }
    }

    /// <summary>
    /// Creates or updates the single anesthesia state for a living player.
    /// </summary>
    private void 附加麻醉层(character 玩家, int 层数, float 持续时间)
    {
        if (玩家 == null || 玩家.true_hp <= 0) return;

        int 实例Id = 玩家.GetInstanceID();
        麻醉状态 状态;
        if (!_麻醉目标表.TryGetValue(实例Id, out 状态))
        {
            状态 = new 麻醉状态();
            状态.玩家 = 玩家;
            _麻醉目标表[实例Id] = 状态;
        }

        // Stacks are clamped to 0..3. Example: 2 stacks plus 2 gives 3.
        状态.层数 = Mathf.Clamp(状态.层数 + 层数, 0, 3);
        // Keeps the longer of the remaining and new duration, capped at 10 s. Example: 3 s left
        // plus 8 s gives 8; 12 s gives 10.
        状态.剩余时间 = Mathf.Min(Mathf.Max(状态.剩余时间, 持续时间), 10f);

        if (状态.标记特效 == null)
        {
            状态.标记特效 = 创建麻醉标记(玩家.transform);
        }

        更新麻醉标记表现(状态);

        // The countdown starts only once, when 3 stacks are reached. The 0.9 or 1.2 s length
        // follows enhanced mode at that moment, and more stacks do not restart it.
        if (状态.层数 >= 3 && !状态.待手术)
        {
            状态.待手术 = true;
            状态.手术倒计时 = _强化模式 ? 0.9f : 1.2f;
        }
    }

    private void 刷新麻醉目标()
    {
        if (_麻醉目标表.Count == 0) return;

        _待移除麻醉键缓存.Clear();
        foreach (KeyValuePair<int, 麻醉状态> pair in _麻醉目标表)
        {
            麻醉状态 状态 = pair.Value;
            // Drops states whose player is destroyed, dead or inactive in the hierarchy.
            if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0 || !状态.玩家.gameObject.activeInHierarchy)
            {
                清理麻醉标记(状态);
                _待移除麻醉键缓存.Add(pair.Key);
                continue;
            }

            // Remaining time keeps falling while surgery is pending, but expiry does not remove a
            // pending state.
            状态.剩余时间 -= Time.deltaTime;

            if (状态.待手术)
            {
                状态.手术倒计时 -= Time.deltaTime;
                if (状态.手术倒计时 <= 0f)
                {
                    // After the burst, stacks and time are zeroed, so the check below also removes
                    // the state in this same frame.
                    结算手术爆发(状态);
                    清理麻醉标记(状态);
                    状态.待手术 = false;
                    状态.层数 = 0;
                    状态.剩余时间 = 0f;
                }
            }

            if (状态.剩余时间 <= 0f && !状态.待手术)
            {
                清理麻醉标记(状态);
                _待移除麻醉键缓存.Add(pair.Key);
            }
        }

        // Removal happens after enumeration to avoid changing the dictionary during the foreach.
        for (int i = 0; i < _待移除麻醉键缓存.Count; i++)
        {
            _麻醉目标表.Remove(_待移除麻醉键缓存[i]);
        }
    }

    private GameObject 创建麻醉标记(Transform 玩家)
    {
        if (玩家 == null) return null;

        GameObject 标记 = new GameObject("医生麻醉标记");
        // The marker is parented to the player 0.35 units above its pivot, so it follows the
        // player.
        标记.transform.SetParent(玩家, false);
        标记.transform.localPosition = new Vector3(0f, 0.35f, 0f);
        特效屏蔽工具.标记为特效根(标记);
        BOSS_VFX辅助.应用忽略父级缩放(标记.transform, Vector3.one);

        BOSS_VFX辅助.创建2D粒子(
            "底环",
            BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.7f, 1f, 0.2f, 0.25f),
            0.16f,
            标记.transform,
            Vector3.zero,
            14
        );

        GameObject 横针 = BOSS_VFX辅助.创建2D粒子(
            "横",
            BOSS_VFX辅助.获取菱形精灵(),
            new Color(1f, 0.95f, 0.5f, 0.9f),
            0.09f,
            标记.transform,
            Vector3.zero,
            15
        );

        GameObject 竖针 = BOSS_VFX辅助.创建2D粒子(
            "竖",
            BOSS_VFX辅助.获取菱形精灵(),
            new Color(0.75f, 1f, 0.45f, 0.9f),
            0.09f,
            标记.transform,
            Vector3.zero,
            15
        );

        // Thin horizontal and vertical diamonds form a plus sign over the ring.
        横针.transform.localScale = new Vector3(0.3f, 0.08f, 1f);
        竖针.transform.localScale = new Vector3(0.08f, 0.3f, 1f);

        // Pulses forever; SetLink ends the tween when the marker object is destroyed.
        标记.transform.DOScale(1.05f, 0.55f)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.InOutSine)
            .SetLink(标记);

        return 标记;
    }

    private void 更新麻醉标记表现(麻醉状态 状态)
    {
        if (状态 == null || 状态.标记特效 == null) return;

        // Example: 1 stack gives 1.02, 3 stacks give 1.26. The follower component is used when
        // present; otherwise localScale is set directly.
        float 缩放 = 0.9f + 状态.层数 * 0.12f;
        忽略父级缩放跟随器 跟随器 = 状态.标记特效.GetComponent<忽略父级缩放跟随器>();
        if (跟随器 != null)
        {
            跟随器.设置缩放倍率(缩放);
        }
        else
        {
            状态.标记特效.transform.localScale = Vector3.one * 缩放;
        }
    }

    private void 结算手术爆发(麻醉状态 状态)
    {
        if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0) return;

        // Burst damage uses 0.20, or 0.26 in enhanced mode. The boss then heals round(damage ×
        // 0.4), at least 1; for example 150 damage heals 60.
        int 伤害 = 计算机制伤害(状态.玩家, _强化模式 ? 0.26f : 0.20f, true, 0.03f);
        状态.玩家.扣除生命值(伤害, this);
        GamePlay.Instance?.发射飞字(状态.玩家.transform.position, 伤害数字.伤害类型.暴击, 伤害.ToString());
        播放特效(麻醉特效预制体, 状态.玩家.transform.localPosition);
        播放手术回流粒子(状态.玩家.transform, Mathf.Max(1, Mathf.RoundToInt(伤害 * 0.4f)));
    }

    private void 播放手术回流粒子(Transform 玩家, int 回复量)
    {
        if (玩家 == null || 回复量 <= 0) return;

        // Particles go under the bullet layer; with no 层级 instance the parent is null and the root
        // sits at the scene root.
        Transform 粒子层 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        GameObject 粒子根 = new GameObject("医生回流粒子");
        粒子根.transform.SetParent(粒子层, false);
        粒子根.transform.position = 玩家.position + Vector3.up * 0.5f;
        特效屏蔽工具.标记为特效根(粒子根);
        GameObject 核心粒子 = BOSS_VFX辅助.创建2D粒子(
            "核心",
            BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.9f, 1f, 0.35f, 1f),
            0.18f,
            粒子根.transform,
            Vector3.zero,
            15
        );
        GameObject 光晕粒子 = BOSS_VFX辅助.创建2D粒子(
            "光晕",
            BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.55f, 1f, 0.2f, 0.35f),
            0.36f,
            粒子根.transform,
            Vector3.zero,
            14
        );

        // The heal is applied only when the 0.4 s flight to the boss completes. The timed Destroy
        // below removes the root after 1 s either way.
        粒子根.transform.DOMove(transform.position + Vector3.up * 0.7f, 0.4f)
            .SetEase(Ease.InQuad)
            .SetLink(粒子根)
            .OnComplete(() =>
            {
                回复传奇BOSS固定值(回复量, true);
                播放特效(注射特效预制体 != null ? 注射特效预制体 : 麻醉特效预制体, transform.localPosition);
                if (粒子根 != null) Destroy(粒子根);
            });

        核心粒子.transform.DOScale(0.08f, 0.4f).SetEase(Ease.InQuad).SetLink(粒子根);
        光晕粒子.transform.DOScale(0.12f, 0.4f).SetEase(Ease.InQuad).SetLink(粒子根);

        SpriteRenderer 核心Sprite = 核心粒子.GetComponent<SpriteRenderer>();
        if (核心Sprite != null) 核心Sprite.DOFade(0f, 0.4f).SetLink(粒子根);

        SpriteRenderer 光晕Sprite = 光晕粒子.GetComponent<SpriteRenderer>();
        if (光晕Sprite != null) 光晕Sprite.DOFade(0f, 0.4f).SetLink(粒子根);

        Destroy(粒子根, 1f);
    }

    private void 清理麻醉标记(麻醉状态 状态)
    {
        if (状态 == null || 状态.标记特效 == null) return;
        // Kills the pulse tween first, then destroys the marker; nulling the field makes repeated
        // calls harmless.
        状态.标记特效.transform.DOKill(false);
        Destroy(状态.标记特效);
        状态.标记特效 = null;
    }

    private void 击退范围内玩家(float 范围, float 击退距离)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;

        foreach (Transform 玩家 in 玩家层)
        {
            // Moves every child transform within range, with no character or HP check, 击退距离 units
            // away from the boss over 0.3 s.
            if (Vector3.Distance(玩家.localPosition, transform.localPosition) > 范围) continue;
            Vector3 方向 = (玩家.localPosition - transform.localPosition).normalized;
            if (方向.magnitude < 0.1f) 方向 = Vector3.right;
            Vector3 目标 = 限制位置范围(玩家.localPosition + 方向 * 击退距离);
            玩家.DOLocalMove(目标, 0.3f).SetEase(Ease.OutQuart);
        }
    }

    private void 播放特效(GameObject 特效预制体, Vector3 局部位置)
    {
        // All effects in this class go through 播放传奇主题特效 with the same 0.2 and 2.5 arguments.
        播放传奇主题特效(特效预制体, 局部位置, 0.2f, 2.5f);
    }

    public override void OnDestroy()
    {
        // Destroys every remaining player marker, since markers are parented to players and would
        // outlive the boss.
        foreach (KeyValuePair<int, 麻醉状态> pair in _麻醉目标表)
        {
            清理麻醉标记(pair.Value);
        }
        _麻醉目标表.Clear();
        _待移除麻醉键缓存.Clear();
        base.OnDestroy();
    }

    /// <summary>
    /// Per-player anesthesia state: stack count, remaining time, pending surgery with its
    /// countdown, and the marker object.
    /// </summary>
    private class 麻醉状态
    {
        public character 玩家;
        public int 层数;
        public float 剩余时间;
        public bool 待手术;
        public float 手术倒计时;
        public GameObject 标记特效;
    }
}
