/*
 * Runs a legendary boss that picks one of six attacks from its HP ratio and one random roll. Each
 * attack plays as a DOTween sequence between 技能前置准备 and 技能结束恢复, so only one special attack runs at
 * a time. Hits deal percentage damage scaled by the noble-form multiplier and 深红女爵伤害系数, and many
 * of them also add blood debt stacks through 施加血债. Debt entries live in _血债表, and Update ticks
 * them every frame through 刷新血债目标. At three stacks an entry bursts: it damages the player and
 * sends a particle back that heals the boss when it arrives.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// 传奇BOSS - 深红女爵
/// 攻击方式：鲜血飞弹、蝙蝠风暴、猩红剑舞、血之枷锁、贵族形态、猩红月蚀
///
/// 技能设计思路：
///   鲜血飞弹 - 向随机位置抛射血弹，落点造成小范围伤害并附加血债
///   蝙蝠风暴 - 在玩家位置预警，随后蝙蝠命中并由BOSS贴身追击
///   猩红剑舞 - 冲向玩家并连续三次范围攻击
///   血之枷锁 - 对最近的多名玩家造成伤害并附加血债
///   贵族形态 - 提升伤害倍率，持续一段时间
///   猩红月蚀 - HP<15%时概率触发，蓄力后四次全场伤害并最终强力结算
/// </summary>
public class 传奇BOSS_深红女爵 : 传奇BOSS基类
{
    [Header("深红女爵专属")]
    public GameObject 鲜血特效预制体;
    public GameObject 蝙蝠特效预制体;
    public GameObject 猩红月特效预制体;
    public GameObject 预警圈特效预制体;

	/// <summary>
	/// Multiplies every percentage heal made through BOSS回复生命. At 0.5 a 0.035 heal becomes 0.0175,
	/// and 极境强化初始化 raises it to 1.0.
	/// </summary>
	private float 主动吸血倍率 = 0.5f;
    /// <summary>
    /// Set by 技能前置准备 and cleared only by 技能结束恢复. While it is true, 执行特殊攻击 returns at once.
    /// </summary>
    private bool _正在执行技能 = false;
    /// <summary>
    /// Latches the first time the HP ratio is 0.3 or lower and is never cleared. It also raises
    /// 鲜血飞弹 from 7 shots to 10.
    /// </summary>
    private bool _强化模式 = false; // HP<30%时触发

    // 贵族形态状态
    private bool _贵族形态 = false;
    /// <summary>
    /// Counts down in Update; strengthen mode sets it to float.MaxValue, so subtracting deltaTime
    /// never brings it to zero.
    /// </summary>
    private float _贵族形态计时器 = 0f;
    private const float 贵族形态持续时间 = 30f;
    /// <summary>
    /// Every percentage passes through 应用女爵伤害系数 before 计算机制伤害, so a 0.12 hit becomes 0.036.
    /// </summary>
    private const float 深红女爵伤害系数 = 0.3f;
    private const float 血债回流系数_常态 = 0.22f;
    private const float 血债回流系数_贵族 = 0.3f;
    /// <summary>
    /// Per-burst heal cap as a fraction of true_maxHP, used in 播放血债回流粒子: with maxHP 8000 the cap is
    /// 200 in normal form and 280 in noble form.
    /// </summary>
    private const float 血债单次回流上限_常态 = 0.025f;
    private const float 血债单次回流上限_贵族 = 0.035f;

    /// <summary>
    /// One player's debt: stacks held between 0 and 3, remaining time capped at 10 s, a burst flag
    /// with its countdown, and a marker object parented to the player.
    /// </summary>
    private class 血债状态
    {
        public character 玩家;
        public int 层数;
        public float 剩余时间;
        public bool 待爆发;
        public float 爆发倒计时;
        public GameObject 标记特效;
    }

    /// <summary>
    /// Keyed by the player's instance ID, so repeated applications on one player merge into a
    /// single entry.
    /// </summary>
    private readonly Dictionary<int, 血债状态> _血债表 = new Dictionary<int, 血债状态>();
    /// <summary>
    /// Collects keys during the frame's enumeration and removes them afterwards, because the
    /// dictionary can't be changed while foreach walks it.
    /// </summary>
    private readonly List<int> _待移除血债键缓存 = new List<int>(8);

    public override void Start()
    {
        base.Start();
        // Each prefab field is passed by ref together with an effect name; the moon field is given
        // the same name as the blood field.
        BOSS_VFX辅助.自动绑定(ref 鲜血特效预制体, "LegendaryBloodDebtSigil");
        BOSS_VFX辅助.自动绑定(ref 蝙蝠特效预制体, "VampireAura");
        BOSS_VFX辅助.自动绑定(ref 猩红月特效预制体, "LegendaryBloodDebtSigil");
        BOSS_VFX辅助.自动绑定(ref 预警圈特效预制体, "GlowZoneRed");
    }

    protected override void 极境强化初始化()
    {
        // Doubles percentage heals relative to the default 0.5.
        主动吸血倍率 = 1.0f;
        极境狂暴频率加成 = 1.8f;
    }

    public override void Update()
    {
        base.Update();
        if (_贵族形态)
        {
            _贵族形态计时器 -= Time.deltaTime;
            if (_贵族形态计时器 <= 0)
                _贵族形态 = false;
        }
        // Runs every frame, including between skills, so debt countdowns and bursts keep going
        // while the boss is idle.
        刷新血债目标();
    }

    protected override void 执行特殊攻击()
    {
        if (_正在执行技能) return;

        // A zero max HP gives a ratio of 0, which sends selection into the low-HP branches.
        float HP比例 = true_maxHP > 0 ? (float)true_hp / true_maxHP : 0f;
        // The same roll is tested against rising thresholds, so each branch owns a band: at 50% HP
        // a roll of 0.4 passes 0.30 and lands under 0.50, giving 猩红剑舞.
        float roll = UnityEngine.Random.value;

        // 强化模式检测（HP<30%）
        if (HP比例 <= 0.3f && !_强化模式)
        {
            // Happens only once; the timer set to float.MaxValue makes noble form effectively
            // permanent from here on.
            _强化模式 = true;
            _贵族形态 = true;
            _贵族形态计时器 = float.MaxValue; // 永久化
        }

        // HP<15% 额外小概率猩红月蚀
        if (HP比例 <= 0.15f && roll < 0.15f)
        {
            // Because the roll is shared, a roll that misses this check is at least 0.15. Below
            // 15% HP that skips the noble-form band, so 血之枷锁 takes 0.15 to 0.30.
            执行猩红月蚀();
            return;
        }

        // HP <= 60%: 技能倾向
        if (HP比例 <= 0.6f)
        {
            // 贵族形态 15%
            if (roll < 0.15f && !_贵族形态) { 执行贵族形态(); return; }
            // 血之枷锁 15%
            if (roll < 0.30f) { 执行血之枷锁(); return; }
            // 猩红剑舞 20%
            if (roll < 0.50f) { 执行猩红剑舞(); return; }
            // 蝙蝠风暴 20%
            if (roll < 0.70f) { 执行蝙蝠风暴(); return; }
            // 鲜血飞弹 30%
            执行鲜血飞弹();
        }
        else
        {
            // HP > 60%: 均衡出招
            if (roll < 0.25f) { 执行猩红剑舞(); return; }
            if (roll < 0.45f) { 执行鲜血飞弹(); return; }
            if (roll < 0.60f) { 执行蝙蝠风暴(); return; }
            if (roll < 0.80f) { 执行血之枷锁(); return; }
            // Reached for rolls of 0.80 and above; if noble form is already on, 执行贵族形态 turns into
            // 猩红剑舞.
            执行贵族形态();
        }
    }

    private void 技能前置准备()
    {
        // Kills tweens on the transform without completing them, so a leftover move or punch
        // doesn't run against the new sequence.
        DG.Tweening.DOTween.Kill(transform, false);
        状态 = 角色状态.攻击;
        _正在执行技能 = true;
        开始通用传奇技能演出();
    }

    private void 技能结束恢复()
    {
        // Every skill sequence calls this from OnComplete, so the next special attack can start
        // only after the current sequence finishes.
        _正在执行技能 = false;
        状态 = 角色状态.闲置;
        结束通用传奇技能演出();
    }

    private float 获取伤害倍率()
    {
        // 贵族形态攻击力+85%
        return _贵族形态 ? 1.85f : 1.0f;
    }

    private float 应用女爵伤害系数(float 伤害百分比)
    {
        // Negative percentages are clamped to zero.
        return Mathf.Max(0f, 伤害百分比 * 深红女爵伤害系数);
    }

    private void BOSS回复生命(float 百分比)
    {
        // Skips healing when max HP isn't positive, then scales the percentage by 主动吸血倍率.
        if (true_maxHP <= 0) return;
        回复传奇BOSS生命(百分比 * 主动吸血倍率, true);
    }

    #region 技能实现

    /// <summary>
    /// 猩红剑舞 - 冲向玩家并连续攻击，范围覆盖为主
    /// </summary>
    private void 执行猩红剑舞()
    {
        技能前置准备();

        // Falls back to scale 1 when 设置 is null.
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        Vector3 玩家位置 = 获取玩家中心位置();
        Vector3 目标位置 = 限制位置范围(玩家位置);
        // Computed once when the skill is cast, so noble form ending mid-sequence doesn't change
        // these three hits.
        float 单次伤害 = 0.12f * 获取伤害倍率();

        Sequence seq = DOTween.Sequence();

        // 第一次：移动到玩家位置并攻击
        seq.Append(transform.DOLocalMove(目标位置, 0.2f).SetEase(Ease.InQuart))
            .AppendCallback(() =>
            {
                设置朝向();
                播放攻击表现(false);
                // Each hit reads transform.localPosition when it runs, which is after the 0.2 s
                // dash has finished.
                对范围内玩家造成伤害(transform.localPosition, 2.5f * 缩放值, 单次伤害);
                播放特效(鲜血特效预制体, transform.localPosition);
                对范围内玩家附加血债(transform.localPosition, 2.5f * 缩放值, 1, 10f);
                BOSS回复生命(0.035f);
            })
            .AppendInterval(0.25f)
            // 第二次：原地再次攻击
            .AppendCallback(() =>
            {
                播放攻击表现(false);
                对范围内玩家造成伤害(transform.localPosition, 2.5f * 缩放值, 单次伤害);
                对范围内玩家附加血债(transform.localPosition, 2.5f * 缩放值, 1, 10f);
                BOSS回复生命(0.035f);
            })
            .AppendInterval(0.25f)
            // 第三次：终结击
            .AppendCallback(() =>
            {
                播放攻击表现(true);
                安全摄像机震动(0.3f, 0.2f * 缩放值, 20);
                对范围内玩家造成伤害(transform.localPosition, 2.5f * 缩放值, 单次伤害);
                播放特效(鲜血特效预制体, transform.localPosition);
                // The finisher widens the debt radius to 2.8 and adds two stacks; 施加血债 caps the 12
                // s duration at 10 s.
                对范围内玩家附加血债(transform.localPosition, 2.8f * 缩放值, 2, 12f);
                BOSS回复生命(0.04f);
            })
            .AppendInterval(0.5f)
            .OnComplete(() => 技能结束恢复());
    }

    /// <summary>
    /// 鲜血飞弹 - 向随机位置抛射血弹
    /// 每个落点先显示预警圈，0.8秒后造成小范围伤害并附加血债
    /// </summary>
    private void 执行鲜血飞弹()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        float 单次伤害 = 0.12f * 获取伤害倍率();
        int 弹点数量 = _强化模式 ? 10 : 7;

        Sequence seq = DOTween.Sequence();

        // BOSS蓄力
        seq.AppendCallback(() =>
        {
            transform.DOPunchScale(Vector3.one * 0.3f, 0.3f, 6, 0.8f);
        });

        // 逐个发射血弹
        for (int i = 0; i < 弹点数量; i++)
        {
            // Landing points are random within a box from -4 to 4 and -2.5 to 1, times the scale,
            // then clamped to the allowed area.
            Vector3 弹点位置 = 限制位置范围(new Vector3(
                UnityEngine.Random.Range(-4f, 4f) * 缩放值,
                UnityEngine.Random.Range(-2.5f, 1f) * 缩放值,
                0f
            ));
            // A per-shot copy shared by both callbacks, so each shot's warning and impact use the
            // same point.
            Vector3 捕获位置 = 弹点位置;

            // Shots are staggered by 0.15 s after a 0.4 s wind-up: with 7 shots the last warning
            // is at 1.3 s and its impact at 2.1 s.
            float 延迟 = 0.4f + i * 0.15f;

            // InsertCallback places the event at an absolute time, so every shot's warning and
            // impact overlap on one timeline instead of queueing one after another.
            seq.InsertCallback(延迟, () =>
            {
                播放特效(预警圈特效预制体, 捕获位置);
                播放抛物特效(
                    鲜血特效预制体,
                    transform.localPosition + new Vector3(0f, 0.35f * 缩放值, 0f),
                    捕获位置,
                    0.55f,
                    1.1f * 缩放值,
                    UnityEngine.Random.Range(-1.1f, 1.1f) * 缩放值,
                    0.18f,
                    2.5f,
                    UnityEngine.Random.Range(420f, 720f));
            });

            seq.InsertCallback(延迟 + 0.8f, () =>
            {
                播放攻击表现(false);
                对范围内玩家造成伤害(捕获位置, 1.6f * 缩放值, 单次伤害);
                播放特效(鲜血特效预制体, 捕获位置);
                // 附加血债并小幅回复
                对范围内玩家附加血债(捕获位置, 1.6f * 缩放值, 1, 10f);
                BOSS回复生命(0.02f);
            });
        }

        // With 7 shots the total is 0.4+1.05+0.8+0.5 = 2.75 s, while the last insert sits at 2.1
        // s, so 0.65 s of tail is appended; Mathf.Max keeps the padding from going negative.
        float 总持续时间 = 0.4f + 弹点数量 * 0.15f + 0.8f + 0.5f;
        seq.AppendInterval(Mathf.Max(0f, 总持续时间 - seq.Duration(false)))
            .OnComplete(() => 技能结束恢复());
    }

    /// <summary>
    /// 蝙蝠风暴 - 在玩家位置预警后蝙蝠命中，BOSS随即贴身追击
    /// </summary>
    private void 执行蝙蝠风暴()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // Captured when the skill is cast, so the warning, the bat hit and the boss's landing spot
        // all use where the player stood at that moment.
        Vector3 玩家位置 = 获取玩家中心位置();
        float 伤害 = 0.18f * 获取伤害倍率();

        Sequence seq = DOTween.Sequence();

        // 预警并召唤蝙蝠
        seq.AppendCallback(() =>
        {
            播放特效(预警圈特效预制体, 玩家位置);
            播放特效(蝙蝠特效预制体, transform.localPosition);
            播放盘旋特效(
                蝙蝠特效预制体,
                transform.localPosition + new Vector3(0f, 0.4f * 缩放值, 0f),
                玩家位置,
                0.75f,
                1.25f * 缩放值,
                0.2f,
                2.5f,
                760f);
        })
            .AppendInterval(1.2f) // 预警
            // 蝙蝠命中预警位置
            .AppendCallback(() =>
            {
                播放攻击表现(true);
                安全摄像机震动(0.3f, 0.25f * 缩放值, 20);
                对范围内玩家造成伤害(玩家位置, 2.5f * 缩放值, 伤害);
                播放特效(蝙蝠特效预制体, 玩家位置);
                
                // BOSS移动靠近玩家
                Vector3 靠近位置 = 限制位置范围(new Vector3(
                    玩家位置.x + (UnityEngine.Random.value > 0.5f ? 2f : -2f) * 缩放值,
                    玩家位置.y,
                    0f
                ));
                // Set directly rather than tweened: the boss teleports 2 units left or right of
                // the captured point, clamped to the allowed area.
                transform.localPosition = 靠近位置;
            })
            .AppendInterval(0.3f)
            // 第二次蝙蝠攻击
            .AppendCallback(() =>
            {
                设置朝向();
                播放攻击表现(false);
                // Unlike the first hit, this damage is computed inside the callback, so it
                // reflects noble form at that moment.
                对范围内玩家造成伤害(transform.localPosition, 2.4f * 缩放值, 0.16f * 获取伤害倍率());
                播放特效(鲜血特效预制体, transform.localPosition);
                对范围内玩家附加血债(transform.localPosition, 2.4f * 缩放值, 2, 12f);
                BOSS回复生命(0.04f);
            })
            .AppendInterval(0.6f)
            .OnComplete(() => 技能结束恢复());
    }

    /// <summary>
    /// 血之枷锁 - 对最近的多名玩家造成伤害并附加血债
    /// </summary>
    private void 执行血之枷锁()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        float 伤害 = 0.28f * 获取伤害倍率();

        Sequence seq = DOTween.Sequence();

        seq.AppendCallback(() =>
        {
            transform.DOPunchScale(new Vector3(-0.2f, 0.4f, 0f), 0.8f, 5, 0.6f);
            安全摄像机震动(0.8f, 0.15f * 缩放值, 10);
            播放特效(鲜血特效预制体, transform.localPosition);
        })
            .AppendInterval(0.8f)
            .AppendCallback(() =>
            {
                播放攻击表现(true);
                安全摄像机震动(0.4f, 0.3f * 缩放值, 20);
                // Hits up to the three nearest players whose 允许行为 is true, each also getting two
                // debt stacks for 14 s (capped at 10 s).
                对最近N名玩家造成伤害(3, 伤害, true);
                // The largest single heal of any skill, scaled by 主动吸血倍率.
                BOSS回复生命(0.09f);
                播放特效(鲜血特效预制体, transform.localPosition);
            })
            .AppendInterval(0.6f)
            .OnComplete(() => 技能结束恢复());
    }

    /// <summary>
    /// 贵族形态 - 提升伤害倍率，持续一段时间
    /// 技能设计：变身特效 + 蝙蝠盘旋
    /// </summary>
    private void 执行贵族形态()
    {
        // Already in noble form: casting 猩红剑舞 instead also keeps the timer from being reset.
        if (_贵族形态) // 已经是贵族形态就转为剑舞
        {
            执行猩红剑舞();
            return;
        }

        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // Set before the animation plays, so the damage bonus applies at once and the 30 s count
        // starts now.
        _贵族形态 = true;
        _贵族形态计时器 = 贵族形态持续时间;
        
        Sequence seq = DOTween.Sequence();
        seq.AppendCallback(() =>
        {
            transform.DOPunchScale(Vector3.one * 0.5f, 1f, 10, 1f);
            安全摄像机震动(1f, 0.3f * 缩放值, 15);
            播放特效(鲜血特效预制体, transform.localPosition);
            播放特效(蝙蝠特效预制体, transform.localPosition);
            // 蝙蝠盘旋特效
            for (int i = 0; i < 4; i++)
            {
                // For i = 0..3 the offsets are -0.9, -0.3, 0.3 and 0.9, each times the scale.
                float 偏移 = (i - 1.5f) * 0.6f * 缩放值;
                播放盘旋特效(
                    蝙蝠特效预制体,
                    transform.localPosition + new Vector3(偏移, 0.25f * 缩放值, 0f),
                    transform.localPosition,
                    0.65f + i * 0.06f,
                    0.85f * 缩放值 + i * 0.15f,
                    0.16f,
                    2.5f,
                    680f + i * 90f);
            }
        })
            .AppendInterval(1.2f)
            .OnComplete(() => 技能结束恢复());
    }

    /// <summary>
    /// 猩红月蚀 - 全场AOE
    ///
    /// 技能设计思路：
    ///   - BOSS移动到玩家上方并蓄力2秒
    ///   - 之后每隔0.8秒一次全场伤害，共4次，每次回复少量生命
    ///   - 最后一次强力全场伤害并回复更多生命
    ///   - 结束后移向玩家右侧
    /// </summary>
    private void 执行猩红月蚀()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        Vector3 起始位置 = 获取玩家中心位置();
        // Targets a point 3.5 units above the player's position at cast time, clamped to the
        // allowed area.
        Vector3 顶部中心 = 限制位置范围(
            new Vector3(起始位置.x, 起始位置.y + 3.5f * 缩放值, 0f));

        Sequence seq = DOTween.Sequence();

        // 蓄力阶段
        seq.Append(transform.DOLocalMove(顶部中心, 0.8f).SetEase(Ease.OutQuart))
            .AppendCallback(() =>
            {
                transform.DOPunchScale(Vector3.one * 0.4f, 2f, 5, 0.8f);
                安全摄像机震动(2f, 0.15f * 缩放值, 10);
                播放特效(猩红月特效预制体, transform.localPosition);
            })
            .AppendInterval(2f);

        // 连续全场伤害
        for (int 节点 = 0; 节点 < 4; 节点++)
        {
            // The closure doesn't use 节点, so the four pulses are identical, each followed by 0.8
            // s.
            seq.AppendCallback(() =>
            {
                播放攻击表现(false);
                // Full-screen damage goes through the boss coefficient but not 获取伤害倍率, so 0.14
                // becomes 0.042 whether or not noble form is on.
                执行全屏伤害(应用女爵伤害系数(0.14f));
                BOSS回复生命(0.05f);
            })
                .AppendInterval(0.8f);
        }

        // 结算阶段
        seq.AppendCallback(() =>
        {
            播放攻击表现(true);
            执行全屏伤害(应用女爵伤害系数(0.2f));
            BOSS回复生命(0.08f);
            播放特效(鲜血特效预制体, transform.localPosition);
        })
            .AppendInterval(0.5f)
            // 移动到右侧
            .AppendCallback(() =>
            {
                Vector3 右侧位置 = 限制位置范围(
                    起始位置 + Vector3.right * 1.5f * 缩放值
                );
                // This tween runs outside the sequence; the 3 s interval that follows keeps the
                // skill flag set while it plays. The whole eclipse takes 0.8+2+3.2+0.5+3 = 9.5 s.
                transform.DOLocalMove(右侧位置, 0.6f).SetEase(Ease.InQuart);
            })
            .AppendInterval(3f)
            .OnComplete(() => 技能结束恢复());
    }

    #endregion

    #region 辅助方法

    private void 对范围内玩家造成伤害(Vector3 中心, float 半径, float 伤害百分比)
    {
        float 实际伤害 = 应用女爵伤害系数(伤害百分比);
        // Damage is converted once, then applied to each target returned by 选择AOE目标_范围.
        List<character> 范围玩家 = 选择AOE目标_范围(中心, 半径, 3);

        for (int i = 0; i < 范围玩家.Count; i++)
        {
            character player = 范围玩家[i];
            if (player == null) continue;
            int 伤害 = 计算机制伤害(player, 实际伤害, true, 0.03f);
            player.扣除生命值(伤害, this);
            GamePlay.Instance.发射飞字(player.transform.position, 伤害数字.伤害类型.暴击, 伤害.ToString());
        }
    }

    private void 对范围内玩家附加血债(Vector3 中心, float 半径, int 层数, float 持续时间)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;

        // Walks every child of the player layer instead of the AOE target list, so every living
        // player inside the radius gets debt, with no count limit.
        foreach (Transform student in 玩家层)
        {
            if (Vector3.Distance(student.localPosition, 中心) > 半径)
                continue;

            character player = student.GetComponent<character>();
            if (player == null || player.true_hp <= 0)
                continue;

            施加血债(player, 层数, 持续时间);
        }
    }

    private void 对最近N名玩家造成伤害(int 数量, float 伤害百分比, bool 附加血债 = false)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;

        float 实际伤害 = 应用女爵伤害系数(伤害百分比);

        List<(Transform transform, float distance)> 排序列表 = new List<(Transform, float)>();
        foreach (Transform student in 玩家层)
        {
            character player = student.GetComponent<character>();
            // Players whose 允许行为 is false are neither sorted nor hit.
            if (player == null || !player.允许行为) continue;
            float dist = Vector3.Distance(student.localPosition, transform.localPosition);
            排序列表.Add((student, dist));
        }
        // Ascending distance; List.Sort isn't stable, so tied players may come in any order.
        排序列表.Sort((a, b) => a.distance.CompareTo(b.distance));

        // Fewer players than requested simply hits them all.
        int 实际数量 = Mathf.Min(数量, 排序列表.Count);
        for (int i = 0; i < 实际数量; i++)
        {
            character player = 排序列表[i].transform.GetComponent<character>();
            if (player == null) continue;
            int 伤害 = 计算机制伤害(player, 实际伤害, true, 0.03f);
            player.扣除生命值(伤害, this);
            if (附加血债)
                施加血债(player, 2, 14f);
            GamePlay.Instance.发射飞字(player.transform.position, 伤害数字.伤害类型.暴击, 伤害.ToString());
        }
    }

    private void 施加血债(character 玩家, int 层数, float 持续时间)
    {
        // Dead or null players get no entry.
        if (玩家 == null || 玩家.true_hp <= 0) return;

        int 玩家ID = 玩家.GetInstanceID();
        if (!_血债表.TryGetValue(玩家ID, out 血债状态 状态))
        {
            状态 = new 血债状态
            {
                玩家 = 玩家
            };
            _血债表[玩家ID] = 状态;
        }

        // Stacks saturate at 3: two existing stacks plus two new ones give 3.
        状态.层数 = Mathf.Clamp(状态.层数 + 层数, 0, 3);
        // Keeps the longer of the remaining and new duration, capped at 10 s: with 4 s left, a new
        // 12 s gives 10 s.
        状态.剩余时间 = Mathf.Min(Mathf.Max(状态.剩余时间, 持续时间), 10f);

        if (状态.标记特效 == null)
        {
            // 创建血债标记
            状态.标记特效 = 创建血债标记(玩家.transform);
        }

        忽略父级缩放跟随器 缩放器 = 状态.标记特效 != null ? 状态.标记特效.GetComponent<忽略父级缩放跟随器>() : null;
        if (缩放器 != null)
        {
            // The marker grows by stack count: scale 1.0, 1.1 and 1.2 for 1, 2 and 3 stacks.
            缩放器.设置缩放倍率(0.9f + 状态.层数 * 0.1f);
        }
        else if (状态.标记特效 != null)
        {
            状态.标记特效.transform.localScale = Vector3.one * (0.9f + 状态.层数 * 0.1f);
        }

        // The burst is armed once; stacks added during the countdown don't restart it. The
        // countdown is 0.8 s in noble form and 1.1 s otherwise.
        if (状态.层数 >= 3 && !状态.待爆发)
        {
            状态.待爆发 = true;
            状态.爆发倒计时 = _贵族形态 ? 0.8f : 1.1f;
        }
    }

    private void 刷新血债目标()
    {
        if (_血债表.Count == 0)
            return;

        _待移除血债键缓存.Clear();

        foreach (var kvp in _血债表)
        {
            血债状态 状态 = kvp.Value;
            // Drops entries whose player is gone (Unity's null check also catches destroyed
            // objects), dead or inactive, removing their markers first.
            if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0 || !状态.玩家.gameObject.activeInHierarchy)
            {
                清理血债标记(状态);
                _待移除血债键缓存.Add(kvp.Key);
                continue;
            }

            状态.剩余时间 -= Time.deltaTime;

            if (状态.待爆发)
            {
                状态.爆发倒计时 -= Time.deltaTime;
                if (状态.爆发倒计时 <= 0f)
                {
                    // After a burst the entry is left with zero stacks and zero time and no
                    // pending flag, so the check below removes it in the same frame.
                    结算血债爆发(状态);
                    清理血债标记(状态);
                    状态.待爆发 = false;
                    状态.层数 = 0;
                    状态.剩余时间 = 0f;
                }
            }

            if (状态.剩余时间 <= 0f && !状态.待爆发)
            {
                清理血债标记(状态);
                _待移除血债键缓存.Add(kvp.Key);
            }
        }

        for (int i = 0; i < _待移除血债键缓存.Count; i++)
        {
            _血债表.Remove(_待移除血债键缓存[i]);
        }
    }

    private GameObject 创建血债标记(Transform 玩家)
    {
        if (玩家 == null) return null;

        GameObject 标记 = new GameObject("女爵血债标记");
        // worldPositionStays is false, so the marker sits 0.35 local units above the player's
        // pivot.
        标记.transform.SetParent(玩家, false);
        标记.transform.localPosition = new Vector3(0f, 0.35f, 0f);
        特效屏蔽工具.标记为特效根(标记);
        BOSS_VFX辅助.应用忽略父级缩放(标记.transform, Vector3.one);

        BOSS_VFX辅助.创建2D粒子(
            "外环",
            BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.9f, 0.1f, 0.2f, 0.22f),
            0.18f,
            标记.transform,
            Vector3.zero,
            14
        );

        GameObject 核心 = BOSS_VFX辅助.创建2D粒子(
            "核心",
            BOSS_VFX辅助.获取圆形精灵(),
            new Color(1f, 0.35f, 0.45f, 0.95f),
            0.07f,
            标记.transform,
            Vector3.zero,
            15
        );
        // An endless yoyo pulse; SetLink ties it to the marker, so destroying the marker also
        // stops the tween.
        核心.transform.DOScale(0.22f, 0.45f)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.InOutSine)
            .SetLink(标记);

        return 标记;
    }

    private void 结算血债爆发(血债状态 状态)
    {
        if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0)
            return;

        // Burst damage is 0.16 of the base percentage, or 0.22 in noble form, before the 0.3
        // coefficient.
        float 伤害百分比 = _贵族形态 ? 0.22f : 0.16f;

        int 实际伤害 = 计算机制伤害(状态.玩家, 应用女爵伤害系数(伤害百分比), true, 0.03f);
        状态.玩家.扣除生命值(实际伤害, this);

        GamePlay.Instance?.发射飞字(状态.玩家.transform.position, 伤害数字.伤害类型.暴击, 实际伤害.ToString());
        播放特效(鲜血特效预制体, 状态.玩家.transform.localPosition);
        // The heal is 22% of the damage dealt, or 30% in noble form, and at least 1: 200 damage
        // sends 44.
        播放血债回流粒子(状态.玩家.transform, Mathf.Max(1, Mathf.RoundToInt(实际伤害 * (_贵族形态 ? 0.3f : 0.22f))));
    }

    private void 播放血债回流粒子(Transform 玩家, int 回复量)
    {
        if (玩家 == null || 回复量 <= 0) return;

        Transform 特效父节点 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        GameObject 粒子根 = new GameObject("女爵血债回流");
        // If 层级 has no instance the parent is null and the root sits at the scene top level.
        粒子根.transform.SetParent(特效父节点, false);
        粒子根.transform.position = 玩家.position + Vector3.up * 0.45f;
        特效屏蔽工具.标记为特效根(粒子根);

        GameObject 核心 = BOSS_VFX辅助.创建2D粒子(
            "核心",
            BOSS_VFX辅助.获取圆形精灵(),
            new Color(1f, 0.2f, 0.35f, 1f),
            0.18f,
            粒子根.transform,
            Vector3.zero,
            15
        );
        GameObject 光晕 = BOSS_VFX辅助.创建2D粒子(
            "光晕",
            BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.8f, 0.05f, 0.1f, 0.35f),
            0.34f,
            粒子根.transform,
            Vector3.zero,
            14
        );

        // Flies to the boss's position at launch time; the heal is applied only on arrival, 0.42 s
        // later.
        粒子根.transform.DOMove(transform.position + Vector3.up * 0.75f, 0.42f)
            .SetEase(Ease.InQuad)
            .SetLink(粒子根)
            .OnComplete(() =>
            {
                // The heal is clamped to the per-burst cap: with maxHP 8000 and 44 sent, 44 is
                // healed, since the normal cap is 200.
                int 单次上限 = Mathf.Max(1, Mathf.RoundToInt(true_maxHP * (_贵族形态 ? 血债单次回流上限_贵族 : 血债单次回流上限_常态)));
                int 实际回复 = Mathf.Clamp(回复量, 1, 单次上限);
                回复传奇BOSS固定值(实际回复, true);
                播放特效(蝙蝠特效预制体 != null ? 蝙蝠特效预制体 : 鲜血特效预制体, transform.localPosition);
                if (粒子根 != null)
                    Destroy(粒子根);
            });

        核心.transform.DOScale(0.08f, 0.42f).SetEase(Ease.InQuad).SetLink(粒子根);
        光晕.transform.DOScale(0.1f, 0.42f).SetEase(Ease.InQuad).SetLink(粒子根);

        SpriteRenderer 核心精灵 = 核心.GetComponent<SpriteRenderer>();
        if (核心精灵 != null)
            核心精灵.DOFade(0f, 0.42f).SetLink(粒子根);

        SpriteRenderer 光晕精灵 = 光晕.GetComponent<SpriteRenderer>();
        if (光晕精灵 != null)
            光晕精灵.DOFade(0f, 0.42f).SetLink(粒子根);

        // A second destruction is scheduled at 1 s, separate from the tween that ends at 0.42 s.
        Destroy(粒子根, 1f);
    }

    private void 清理血债标记(血债状态 状态)
    {
        if (状态 == null || 状态.标记特效 == null)
            return;

        // Kills tweens on the marker's own transform; the core's pulse stops through its SetLink
        // when the marker is destroyed.
        状态.标记特效.transform.DOKill(false);
        Destroy(状态.标记特效);
        状态.标记特效 = null;
    }

    public override void OnDestroy()
    {
        // Removes every remaining marker from the players, since markers are parented to them and
        // not to the boss.
        foreach (var kvp in _血债表)
        {
            清理血债标记(kvp.Value);
        }
        _血债表.Clear();
        _待移除血债键缓存.Clear();
        base.OnDestroy();
    }

    private void 播放特效(GameObject 特效预制体, Vector3 局部位置)
    {
        // All effects go through the shared legendary helper with the same two fixed arguments.
        播放传奇主题特效(特效预制体, 局部位置, 0.2f, 2.5f);
    }

    #endregion
}
