/*
 * Runs a boss that, whenever the base class asks for a special attack, picks one of several timed
 * attacks from its health ratio and a random roll. In 极境 mode it can instead enter a hovering
 * phase whose projectile waves are fired from Update. Each normal attack calls 技能前置准备, runs a
 * DOTween Sequence of callbacks and intervals bound by 绑定技能序列, and calls 技能结束恢复 on completion;
 * _正在执行技能 blocks new attacks in between. Hits stack seal layers per player in _封印表, which Update
 * ticks every frame, and three layers arm a delayed blast around that player. _强化模式 turns on at
 * 35% health and changes counts, damage and timings throughout.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// 传奇BOSS - 灵梦
/// 红白巫女，博丽神社的守护者
/// 技能：符卡连射、弹幕展开、灵符追踪、星弹散射、灵力结界、梦想封印
/// </summary>
public class 传奇BOSS_巫女 : 传奇BOSS基类
{
    [Header("巫女专属")]
    public GameObject 符卡特效预制体;
    public GameObject 结界特效预制体;
    /// <summary>
    /// 灵力特效预制体 may be null. Most call sites then fall back to 符卡特效预制体, and 发射极境视觉符弹 falls back as
    /// well.
    /// </summary>
    public GameObject 灵力特效预制体;
    /// <summary>
    /// Spawned at the landing spots of 弹幕展开, 星弹散射 and 天降弹幕 as a warning marker.
    /// </summary>
    public GameObject 预警圈特效预制体;
    
    // 技能状态
    private bool _正在执行技能 = false;
    /// <summary>
    /// Set in 执行特殊攻击 once hpRatio reaches 0.35 or less. Nothing in this class clears it, so it also
    /// survives later OnEnable calls.
    /// </summary>
    private bool _强化模式 = false;
    /// <summary>
    /// Read by Update. While it is true, _结界计时器 counts down the barrier's remaining time and
    /// _结界脉冲计时器 builds up toward the next one-second pulse.
    /// </summary>
    private bool _结界激活 = false;
    private float _结界计时器 = 0f;
    private float _结界脉冲计时器 = 0f;

    /// <summary>
    /// These hold absolute Time.time values, and -1 means unset. _极境下次符卡时间 limits how often
    /// 执行极境幻想天舞 can be chosen; the other three matter only while _极境符卡展开中 is true.
    /// </summary>
    private float _极境符卡结束时间 = -1f;
    private float _极境下次符卡时间 = -1f;
    private float _极境下次弹幕波次时间 = -1f;
    private float _极境下次追尾针时间 = -1f;
    private bool _极境符卡展开中 = false;
    /// <summary>
    /// A smoothed copy of the hover point. The boss eases toward this copy, not toward the live
    /// point, so it trails the player with two layers of lag.
    /// </summary>
    private Vector3 _极境悬空目标点 = Vector3.zero;
    
    // 巫女封印状态（3层引爆）
    private class 封印状态
    {
        /// <summary>
        /// Holds one entry per sealed player. 层数 stays within 0..3, 剩余时间 is capped at 10 seconds,
        /// 待引爆 and 引爆倒计时 hold an armed detonation, and 标记特效 is the marker parented to the player.
        /// </summary>
        public character 玩家;
        public int 层数;
        public float 剩余时间;
        public bool 待引爆;
        public float 引爆倒计时;
        public GameObject 标记特效;
    }
    
    /// <summary>
    /// Keyed by the player's GetInstanceID, so repeated seals on the same player stack into one
    /// entry instead of creating duplicates.
    /// </summary>
    private readonly Dictionary<int, 封印状态> _封印表 = new Dictionary<int, 封印状态>();
    /// <summary>
    /// Reused every frame by 刷新封印状态 to collect the keys to remove after enumeration, so no new list
    /// is allocated per frame.
    /// </summary>
    private readonly List<int> _待移除封印键缓存 = new List<int>(8);
    private static readonly Color 博丽主色 = new Color(1f, 0.18f, 0.24f, 0.95f);
    private static readonly Color 博丽辅色 = new Color(1f, 0.98f, 0.94f, 0.92f);
    
    /// <summary>
    /// Runs base setup first, then passes each prefab field by ref to BOSS_VFX辅助.自动绑定 with a
    /// resource name. The card, barrier and spirit fields share the same name.
    /// </summary>
    public override void Start()
    {
        base.Start();
        BOSS_VFX辅助.自动绑定(ref 符卡特效预制体, "LegendarySealArray");
        BOSS_VFX辅助.自动绑定(ref 结界特效预制体, "LegendarySealArray");
        BOSS_VFX辅助.自动绑定(ref 灵力特效预制体, "LegendarySealArray");
        BOSS_VFX辅助.自动绑定(ref 预警圈特效预制体, "GlowZoneRed_Sand");
    }

    /// <summary>
    /// Clears the hover-phase timers and the barrier flag, so a re-enabled boss starts outside
    /// both. Sequences linked with KillOnDisable are killed on disable without running OnComplete,
    /// which leaves _正在执行技能 true; calling 技能结束恢复 here releases that lock.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        _极境符卡展开中 = false;
        _极境符卡结束时间 = -1f;
        _极境下次弹幕波次时间 = -1f;
        _极境下次追尾针时间 = -1f;
        _结界激活 = false;
        if (_正在执行技能) 技能结束恢复();
    }

    protected override void 极境强化初始化()
    {
        // 灵梦极境期：起手符卡预热更短，避免一出场就只读基础技能。
        极境狂暴频率加成 = 2.5f;
        // The first 幻想天舞 becomes eligible 8 seconds after this runs. Later ones are spaced 16
        // seconds apart (14 when strengthened) by 执行极境幻想天舞.
        _极境下次符卡时间 = Time.time + 8f;
    }
    
    public override void Update()
    {
        base.Update();
        
        // 灵力结界持续回血与全屏脉冲伤害
        if (_结界激活)
        {
            _结界计时器 -= Time.deltaTime;
            _结界脉冲计时器 += Time.deltaTime;
            // The pulse accumulator subtracts 1 rather than resetting, so a long frame keeps its
            // excess time. For example, at 1.03 it fires and carries 0.03 into the next second.
            // Each pulse passes 0.05 (0.08 strengthened) to 执行全屏伤害 and 0.015 (0.025) to
            // 回复传奇BOSS生命.
            if (_结界脉冲计时器 >= 1f)
            {
                _结界脉冲计时器 -= 1f;
                播放博丽结界演出(transform.localPosition, _强化模式 ? 1.05f : 0.9f, _强化模式);
                执行全屏伤害(_强化模式 ? 0.08f : 0.05f);
                回复传奇BOSS生命(_强化模式 ? 0.025f : 0.015f);
            }
            // The barrier ends here independently of the sequence in 执行灵力结界, which clears the same
            // flag after waiting the same duration.
            if (_结界计时器 <= 0f)
            {
                _结界激活 = false;
            }
        }

        // Both refreshes run every frame even when no attack is active, and each returns early
        // when it has nothing to do.
        刷新极境符卡弹幕状态();
        刷新封印状态();
    }
    
    /// <summary>
    /// Returns at once while any attack or the 极境 hover phase is running. Otherwise a single
    /// Random.value roll picks the attack. In 极境 mode with the card timer elapsed, a roll under
    /// 0.34 starts 幻想天舞 before any other branch. At 20% health or less, a roll under 0.1 starts
    /// 梦想封印. All other rolls index the mid-health or high-health table.
    /// </summary>
    protected override void 执行特殊攻击()
    {
        if (_正在执行技能) return;
        if (是极境模式 && _极境符卡展开中) return;
        
        // A max HP of zero or less gives a ratio of 0, which selects the lowest-health branches.
        float hpRatio = true_maxHP > 0 ? (float)true_hp / true_maxHP : 0f;
        float roll = Random.value;
        
        // 进入强化模式
        if (hpRatio <= 0.35f && !_强化模式)
        {
            _强化模式 = true;
        }

        if (是极境模式 && Time.time >= _极境下次符卡时间 && roll < 0.34f)
        {
            执行极境幻想天舞();
            return;
        }
        
        // 低血量：大招梦想封印
        if (hpRatio <= 0.2f && roll < 0.1f)
        {
            执行梦想封印();
        }
        // 低血量概率执行灵力结界
        else if (hpRatio <= 0.6f)
        {
            // This mid table is used at 60% health or less, including rolls of 0.1 or more at 20%
            // or less. The odds are barrier 18%, 连射 17%, 弹幕展开 17%, 追踪 18% and 星弹 30%.
            if (roll < 0.18f)
                执行灵力结界();
            else if (roll < 0.35f)
                执行符卡连射();
            else if (roll < 0.52f)
                执行弹幕展开();
            else if (roll < 0.7f)
                执行灵符追踪();
            else
                执行星弹散射();
        }
        else
        {
            // The high-health odds are 连射 25%, 弹幕展开 20%, 追踪 15%, 星弹 20% and barrier 20%.
            if (roll < 0.25f)
                执行符卡连射();
            else if (roll < 0.45f)
                执行弹幕展开();
            else if (roll < 0.6f)
                执行灵符追踪();
            else if (roll < 0.8f)
                执行星弹散射();
            else
                执行灵力结界();
        }
    }

    private void 技能前置准备()
    {
        // Kills tweens on the boss transform without completing them, so any leftover movement
        // stops where it is before the new attack takes over.
        DOTween.Kill(transform, false);
        状态 = 角色状态.攻击;
        _正在执行技能 = true;
        开始通用传奇技能演出();
    }

    /// <summary>
    /// Counterpart of 技能前置准备. It is reached from a sequence's OnComplete, from the fall tween after
    /// the hover phase, from the death branch of the hover phase, or from OnEnable.
    /// </summary>
    private void 技能结束恢复()
    {
        _正在执行技能 = false;
        状态 = 角色状态.闲置;
        结束通用传奇技能演出();
    }

    private void 绑定技能序列(Sequence seq)
    {
        // KillOnDisable kills the sequence when the boss object is disabled, and the OnUpdate
        // check kills it once the boss is in the death state. A killed sequence does not run its
        // OnComplete.
        seq.SetLink(gameObject, LinkBehaviour.KillOnDisable);
        seq.OnUpdate(() => { if (状态 == 角色状态.死亡) seq.Kill(); });
    }

    private void 刷新极境符卡弹幕状态()
    {
        if (!是极境模式 || !_极境符卡展开中) return;
        // On death the phase ends at once without the fall tween, and the skill lock is released
        // directly.
        if (状态 == 角色状态.死亡)
        {
            结束极境符卡展开(false);
            return;
        }

        Vector3 悬点 = 获取极境悬空点();
        // Two frame-based lerps: the target moves 8% and the boss 14% of the remaining gap each
        // frame. For example, a 1-unit gap between the boss and the target shrinks to 0.86 after
        // one frame.
        _极境悬空目标点 = Vector3.Lerp(_极境悬空目标点, 悬点, 0.08f);
        transform.localPosition = Vector3.Lerp(transform.localPosition, _极境悬空目标点, 0.14f);
        设置朝向();

        // Needles fire every 0.70s and waves every 1.15s. The next time is set from the current
        // Time.time, so each kind fires at most once per frame and never catches up on missed
        // intervals.
        if (Time.time >= _极境下次追尾针时间)
        {
            _极境下次追尾针时间 = Time.time + 0.70f;
            发射极境追尾针();
        }

        if (Time.time >= _极境下次弹幕波次时间)
        {
            _极境下次弹幕波次时间 = Time.time + 1.15f;
            发射极境符卡波次();
        }

        // The end check comes after the firing checks, so a wave that falls due on the last frame
        // still fires before the phase ends.
        if (Time.time >= _极境符卡结束时间)
        {
            结束极境符卡展开(true);
        }
    }

    /// <summary>
    /// The hover point sits 3.8 scaled units above the player's center, with z set to 0, and is
    /// then passed through 限制位置范围.
    /// </summary>
    private Vector3 获取极境悬空点()
    {
        float scale = 设置?.场景缩放 ?? 1f;
        Vector3 player = 获取玩家中心位置();
        return 限制位置范围(new Vector3(player.x, player.y + 3.8f * scale, 0f));
    }

    /// <summary>
    /// Starts the hover phase. It lasts 8s (10s strengthened), the first wave comes after 0.55s and
    /// the first needle after 0.30s. The next phase is allowed 16s (14s) from now, so the gap after
    /// the phase ends is 8s (4s). The move tween lifts the boss while 刷新极境符卡弹幕状态 also lerps its
    /// position every frame.
    /// </summary>
    private void 执行极境幻想天舞()
    {
        技能前置准备();
        _极境符卡展开中 = true;
        _极境符卡结束时间 = Time.time + (_强化模式 ? 10f : 8f);
        _极境下次弹幕波次时间 = Time.time + 0.55f;
        _极境下次追尾针时间 = Time.time + 0.30f;
        _极境下次符卡时间 = Time.time + (_强化模式 ? 14f : 16f);
        _极境悬空目标点 = 获取极境悬空点();

        播放极境史诗演出("符卡展开", 博丽主色, 博丽辅色, 1.35f, 0.42f);
        DOTween.Kill(transform, false);
        transform.DOLocalMove(_极境悬空目标点, 0.55f).SetEase(Ease.OutCubic);
        安全传奇BOSS缩放晃动(new Vector3(0.5f, -0.25f, 0f), 0.7f, 8, 0.9f);
        播放博丽结界演出(transform.localPosition, 1.55f, true);
        播放特效(符卡特效预制体, transform.localPosition);
        播放特效(灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体, transform.localPosition);
    }

    /// <summary>
    /// Resets the phase timers to -1. With 平稳落回, the boss drops over 0.42s to -1.35 scaled units at
    /// its current x, and the skill lock is released only when that fall completes. Otherwise the
    /// lock is released at once.
    /// </summary>
    private void 结束极境符卡展开(bool 平稳落回)
    {
        _极境符卡展开中 = false;
        _极境符卡结束时间 = -1f;
        _极境下次弹幕波次时间 = -1f;
        _极境下次追尾针时间 = -1f;
        if (平稳落回)
        {
            float scale = 设置?.场景缩放 ?? 1f;
            Vector3 目标 = 限制位置范围(new Vector3(transform.localPosition.x, -1.35f * scale, 0f));
            transform.DOLocalMove(目标, 0.42f)
                .SetEase(Ease.InQuad)
                .OnComplete(() => 技能结束恢复());
        }
        else
        {
            技能结束恢复();
        }
    }

    private void 发射极境符卡波次()
    {
        // Repeats the caller's check so a wave cannot fire after the phase has ended.
        if (!_极境符卡展开中) return;

        float scale = 设置?.场景缩放 ?? 1f;
        // The int overload of Random.Range excludes the upper bound, so the three patterns are
        // equally likely.
        int pattern = Random.Range(0, 3);
        switch (pattern)
        {
            case 0:
                发射极境扇面弹幕(scale, _强化模式 ? 13 : 9);
                break;
            case 1:
                发射极境环形弹幕(scale, _强化模式 ? 18 : 12);
                break;
            default:
                发射极境天降弹幕(scale, _强化模式 ? 12 : 8);
                break;
        }
    }

    private void 发射极境扇面弹幕(float 缩放值, int 数量)
    {
        Vector3 目标 = 获取玩家中心位置();
        Vector3 方向 = (目标 - transform.localPosition).normalized;
        // If the boss sits on the target, the normalized vector is zero, so the fan aims straight
        // down instead.
        if (方向.sqrMagnitude < 0.001f) 方向 = Vector3.down;

        float 基础角 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
        float 扇面角 = 110f;
        // Spreads the shots evenly across 110 degrees, and the -55 offset centres the fan on the
        // aim. For example, 9 shots give 13.75-degree steps from base-55 to base+55. Max(1, …)
        // keeps a single shot from dividing by zero.
        float 间隔 = 扇面角 / Mathf.Max(1, 数量 - 1);
        for (int i = 0; i < 数量; i++)
        {
            float 角度 = 基础角 + 间隔 * i - 55f;
            Vector3 弹道方向 = Quaternion.Euler(0f, 0f, 角度) * Vector3.right;
            发射极境视觉符弹(
                i % 2 == 0 ? 符卡特效预制体 : (灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体),
                transform.position,
                弹道方向,
                (_强化模式 ? 8.5f : 7.2f) * 缩放值,
                1.25f,
                i % 2 == 0 ? 博丽主色 : 博丽辅色,
                0.24f,
                true);
        }
        播放攻击表现(false);
        // The projectiles are only visual. Damage is applied once, immediately, within a 1.8-unit
        // radius of the player's position at cast time.
        对范围内玩家造成伤害(目标, 1.8f * 缩放值, _强化模式 ? 0.14f : 0.10f);
    }

    private void 发射极境环形弹幕(float 缩放值, int 数量)
    {
        Vector3 世界中心 = transform.position;

        for (int i = 0; i < 数量; i++)
        {
            // Spaces the shots evenly around a full circle: 12 shots give 30-degree steps and 18
            // give 20.
            float 角度 = 360f * i / 数量;
            Vector3 弹道方向 = Quaternion.Euler(0f, 0f, 角度) * Vector3.right;
            发射极境视觉符弹(
                i % 3 == 0 ? 灵力特效预制体 : 符卡特效预制体,
                世界中心,
                弹道方向,
                (_强化模式 ? 7.8f : 6.4f) * 缩放值,
                1.15f,
                i % 2 == 0 ? new Color(1f, 0.30f, 0.35f, 0.95f) : new Color(0.95f, 0.95f, 1f, 0.92f),
                0.20f,
                false);
        }
        播放攻击表现(false);
        // Damage and one seal layer land at the nearest player's position, not along the ring.
        对最近玩家区域采样伤害(_强化模式 ? 0.12f : 0.08f, 2.2f * 缩放值);
    }

    private void 发射极境天降弹幕(float 缩放值, int 数量)
    {
        Vector3 玩家位置 = 获取玩家中心位置();

        for (int i = 0; i < 数量; i++)
        {
            // Each drop picks a random clamped landing point around the player. Its start lies 3.0
            // to 4.2 scaled units straight above, so the shot falls vertically.
            Vector3 局部目标 = 限制位置范围(玩家位置 + new Vector3(UnityEngine.Random.Range(-4.2f, 4.2f), UnityEngine.Random.Range(-1.8f, 1.4f), 0f) * 缩放值);
            Vector3 局部起点 = 局部目标 + Vector3.up * (2.8f + UnityEngine.Random.Range(0.2f, 1.4f)) * 缩放值;
            发射极境视觉符弹(
                i % 2 == 0 ? 符卡特效预制体 : (灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体),
                局部起点,
                (局部目标 - 局部起点).normalized,
                (_强化模式 ? 9.5f : 8.0f) * 缩放值,
                0.7f,
                i % 2 == 0 ? new Color(1f, 0.85f, 0.30f, 0.95f) : new Color(1f, 0.45f, 0.45f, 0.92f),
                0.20f,
                false);
            播放特效(预警圈特效预制体, 局部目标);
            // Damage hits each landing point as the shot spawns, at the same time as its warning
            // circle appears.
            对范围内玩家造成伤害(局部目标, 1.2f * 缩放值, _强化模式 ? 0.10f : 0.07f);
        }
    }

    private void 发射极境追尾针()
    {
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        Vector3 目标 = 获取最近玩家位置();
        int 数量 = _强化模式 ? 4 : 3;
        for (int i = 0; i < 数量; i++)
        {
            // Side offsets are centred on the boss. Three needles sit at -0.45, 0 and 0.45 units
            // times scene scale; four sit at -0.675, -0.225, 0.225 and 0.675. Each needle is aimed
            // separately at the nearest player, and this method deals no damage.
            Vector3 局部起点 = transform.position + new Vector3((i - (数量 - 1) * 0.5f) * 0.45f * 缩放值, -0.2f * 缩放值, 0f);
            Vector3 方向 = (目标 - 局部起点).normalized;
            if (方向.sqrMagnitude < 0.001f) 方向 = Vector3.down;
            发射极境视觉符弹(
                灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体,
                局部起点,
                方向,
                (_强化模式 ? 10.5f : 8.8f) * 缩放值,
                0.95f,
                new Color(1f, 0.96f, 0.80f, 0.98f),
                0.16f,
                true);
        }
    }

    /// <summary>
    /// Spawns one pooled projectile and tweens it along a straight or curved path for 存活时间 seconds,
    /// returning it to the pool when the tween completes. It falls back to the card prefab and
    /// spawns nothing if both prefabs are null or the pool returns null.
    /// </summary>
    private void 发射极境视觉符弹(GameObject 预制体, Vector3 世界起点, Vector3 方向, float 速度, float 存活时间, Color 染色, float 缩放倍率, bool 螺旋摆动)
    {
        GameObject 资源 = 预制体 != null ? 预制体 : 符卡特效预制体;
        if (资源 == null) return;

        Transform 父级 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        GameObject 弹体 = 子弹对象池辅助.创建子弹(资源, 世界起点, Quaternion.identity, 父级);
        if (弹体 == null) return;

        // A pooled object may still carry tweens from an earlier use; killing them first stops the
        // old motion from fighting the new one.
        DOTween.Kill(弹体.transform, false);
        弹体.transform.position = 世界起点;
        // Whatever the caller asks for, the scale is clamped to between 0.14 and 0.32.
        弹体.transform.localScale = Vector3.one * Mathf.Clamp(缩放倍率, 0.14f, 0.32f);
        染色弹幕视觉(弹体, 染色);
        // Sets a backup removal 0.15s after the tween's length.
        配置弹幕自动回收(弹体, 存活时间 + 0.15f);

        // The endpoint lies speed × lifetime along the direction; for example, 7.2 × 1.25 gives 9
        // units.
        Vector3 终点 = 世界起点 + 方向.normalized * 速度 * 存活时间;
        if (螺旋摆动)
        {
            // Crossing forward with a direction in the XY plane gives the in-plane perpendicular.
            // The path bends 0.9 units sideways at its midpoint and still ends at the same
            // endpoint.
            Vector3 侧向 = Vector3.Cross(Vector3.forward, 方向).normalized;
            Vector3 回环点 = Vector3.Lerp(世界起点, 终点, 0.5f) + 侧向 * 0.9f;
            // SetLink ties the tween to the projectile, so destroying the projectile kills the
            // tween.
            弹体.transform.DOPath(new[] { 回环点, 终点 }, 存活时间, PathType.CatmullRom, PathMode.Full3D, 10)
                .SetEase(Ease.Linear)
                .SetLink(弹体)
                .OnComplete(() => 子弹对象池辅助.归还子弹(弹体));
        }
        else
        {
            弹体.transform.DOMove(终点, 存活时间)
                .SetEase(Ease.Linear)
                .SetLink(弹体)
                .OnComplete(() => 子弹对象池辅助.归还子弹(弹体));
        }
    }

    /// <summary>
    /// Restarts each particle system after setting startColor, because a new start colour only
    /// affects newly emitted particles. Sprites move 75% of the way to the tint: a white sprite
    /// tinted with 博丽主色 ends with green = 1 + (0.18 − 1) × 0.75 = 0.385.
    /// </summary>
    private void 染色弹幕视觉(GameObject 弹体, Color 染色)
    {
        if (弹体 == null) return;

        ParticleSystem[] particles = 弹体.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem particle in particles)
        {
            if (particle == null) continue;
            ParticleSystem.MainModule main = particle.main;
            main.startColor = 染色;
            particle.Clear(true);
            particle.Play(true);
        }

        SpriteRenderer[] sprites = 弹体.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer sprite in sprites)
        {
            if (sprite == null) continue;
            sprite.color = Color.Lerp(sprite.color, 染色, 0.75f);
        }
    }

    /// <summary>
    /// Turns a lifetime into settings on two components. For 1.4s, 粒子特效自动销毁 gets 额外延迟 1.0 and 限时销毁
    /// gets 销毁时间 1.4. 限时销毁 is added if it is missing, and its time never drops below 0.4.
    /// </summary>
    private void 配置弹幕自动回收(GameObject 弹体, float 销毁时间)
    {
        if (弹体 == null) return;

        粒子特效自动销毁 gc = 弹体.GetComponent<粒子特效自动销毁>();
        if (gc != null)
        {
            gc.使用对象池 = true;
            gc.仅对象池实例生效 = false;
            gc.启用自动回收 = true;
            gc.额外延迟 = Mathf.Max(0f, 销毁时间 - 0.4f);
        }

        限时销毁 timeout = 弹体.GetComponent<限时销毁>();
        if (timeout == null)
        {
            timeout = 弹体.AddComponent<限时销毁>();
        }
        timeout.优先回收对象池 = true;
        timeout.启用自动销毁 = true;
        timeout.销毁时间 = Mathf.Max(0.4f, 销毁时间);
    }

    /// <summary>
    /// Centres both the damage and one 7-second seal layer on the nearest player.
    /// </summary>
    private void 对最近玩家区域采样伤害(float 伤害百分比, float 半径)
    {
        Vector3 目标 = 获取最近玩家位置();
        对范围内玩家造成伤害(目标, 半径, 伤害百分比);
        对范围内玩家附加封印(目标, 半径, 1, 7f);
    }

    private Vector3 局部转世界(Vector3 局部位置)
    {
        // With no parent, the local position already is the world position.
        if (transform.parent == null) return 局部位置;
        return transform.parent.TransformPoint(局部位置);
    }

    /// <summary>
    /// Builds a short-lived composite effect at a local position: two themed effect calls, a charge
    /// signature, an expanding ring, and a rotating root that holds three named sprites and four
    /// talismans. 缩放倍率 is clamped to 0.6..2.4 before it sizes anything.
    /// </summary>
    private void 播放博丽结界演出(Vector3 局部位置, float 缩放倍率 = 1f, bool 强化星芒 = false)
    {
        float 倍率 = Mathf.Clamp(缩放倍率, 0.6f, 2.4f);
        float scale = 设置?.场景缩放 ?? 1f;
        播放传奇主题特效(符卡特效预制体, 局部位置, 0.22f * 倍率, 2.8f);
        播放传奇主题特效(灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体, 局部位置, 0.18f * 倍率, 2.6f);
        播放传奇蓄力签名(博丽主色, 0.28f, 0.12f * 倍率, 强化星芒 ? 1.45f : 1.10f);

        // Converted to world space because the ring effect and the root are placed in world
        // coordinates, then lifted 0.05 scaled units.
        Vector3 世界位置 = 局部转世界(局部位置) + Vector3.up * 0.05f * scale;
        AffixVFXHelper.播放圆环扩散特效(
            世界位置,
            new Color(博丽主色.r, 博丽主色.g, 博丽主色.b, 0.45f),
            new Color(博丽辅色.r, 博丽辅色.g, 博丽辅色.b, 0.0f),
            0.12f * 倍率,
            0.78f * 倍率,
            0.46f);

        Transform 父级 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        // Creates a fresh root on each call, parented under the bullet layer when one exists.
        GameObject 根节点 = new GameObject("巫女博丽符阵");
        if (父级 != null)
            根节点.transform.SetParent(父级, false);
        根节点.transform.position = 世界位置;
        特效屏蔽工具.标记为特效根(根节点);
        BOSS_VFX辅助.应用忽略父级缩放(根节点.transform, Vector3.one);

        GameObject 阴阳玉 = BOSS_VFX辅助.创建2D粒子("阴阳玉", BOSS_VFX辅助.获取圆形精灵(), 博丽辅色, 0.14f * 倍率, 根节点.transform, Vector3.zero, 17);
        GameObject 红环 = BOSS_VFX辅助.创建2D粒子("博丽红环", BOSS_VFX辅助.获取圆形精灵(), new Color(博丽主色.r, 博丽主色.g, 博丽主色.b, 0.28f), 0.36f * 倍率, 根节点.transform, Vector3.zero, 15);
        GameObject 星芒 = BOSS_VFX辅助.创建2D粒子("灵符星芒", BOSS_VFX辅助.获取星形精灵(), new Color(1f, 0.95f, 0.72f, 0.9f), (强化星芒 ? 0.20f : 0.16f) * 倍率, 根节点.transform, Vector3.zero, 16);

        for (int i = 0; i < 4; i++)
        {
            // Places four talismans at 0, 90, 180 and 270 degrees on a radius of 0.28 × 倍率 × scene
            // scale, alternating red and white.
            float 角度 = i * 90f * Mathf.Deg2Rad;
            Vector3 偏移 = new Vector3(Mathf.Cos(角度), Mathf.Sin(角度), 0f) * (0.28f * 倍率 * scale);
            Color talismanColor = i % 2 == 0 ? new Color(1f, 0.25f, 0.3f, 0.82f) : new Color(1f, 0.96f, 0.90f, 0.78f);
            BOSS_VFX辅助.创建2D粒子("博丽灵符", BOSS_VFX辅助.获取菱形精灵(), talismanColor, 0.10f * 倍率, 根节点.transform, 偏移, 16);
        }

        根节点.transform.DORotate(new Vector3(0f, 0f, 强化星芒 ? 260f : 200f), 0.7f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLink(根节点);
        // Overshoots to 1.08 (1.20) over 0.36s, then the completion callback settles to 0.88 over
        // 0.5s. The null check covers a root that has already been destroyed.
        根节点.transform.DOScale(强化星芒 ? 1.20f : 1.08f, 0.36f).SetEase(Ease.OutCubic).SetLink(根节点).OnComplete(() =>
        {
            if (根节点 != null)
                根节点.transform.DOScale(0.88f, 0.5f).SetEase(Ease.InSine).SetLink(根节点);
        });
        if (阴阳玉 != null)
        {
            阴阳玉.transform.DOPunchScale(Vector3.one * 0.12f, 0.35f, 4, 0.6f).SetLink(根节点);
            SpriteRenderer sr = 阴阳玉.GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(0.25f, 0.85f).SetEase(Ease.OutQuad).SetLink(根节点);
        }
        if (红环 != null)
        {
            红环.transform.DORotate(new Vector3(0f, 0f, -240f), 0.8f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLink(根节点);
            红环.transform.DOScale(1.45f, 0.8f).SetEase(Ease.OutSine).SetLink(根节点);
            SpriteRenderer sr = 红环.GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(0f, 0.8f).SetEase(Ease.OutQuad).SetLink(根节点);
        }
        if (星芒 != null)
        {
            星芒.transform.DORotate(new Vector3(0f, 0f, 320f), 0.75f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLink(根节点);
            星芒.transform.DOScale(强化星芒 ? 1.35f : 1.20f, 0.75f).SetEase(Ease.OutSine).SetLink(根节点);
            SpriteRenderer sr = 星芒.GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(0f, 0.75f).SetEase(Ease.OutQuad).SetLink(根节点);
        }
        // Destroyed after 1.3s, which is longer than the longest tween chain (0.36 + 0.5 = 0.86s).
        // SetLink(根节点) stops the child tweens along with it.
        Object.Destroy(根节点, 1.3f);
    }

    private void 播放灵梦追尾符纸(Vector3 起点局部, Vector3 目标局部, float 场景缩放值, int 数量)
    {
        // Clamps the count to 1..8 and fans the talismans sideways around the start. For example,
        // 4 gives offsets −0.72, −0.24, 0.24 and 0.72 × scale, delays of 0.70, 0.78, 0.86 and
        // 0.94s, and speeds rising by 0.15 × scale per talisman.
        int talismanCount = Mathf.Clamp(数量, 1, 8);
        for (int i = 0; i < talismanCount; i++)
        {
            float 横向偏移 = (i - (talismanCount - 1) * 0.5f) * 0.48f * 场景缩放值;
            float 延迟 = 0.70f + i * 0.08f;
            float 追踪速度 = 0.9f * 场景缩放值 + i * 0.15f * 场景缩放值;
            播放盘旋特效(
                灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体,
                起点局部 + new Vector3(横向偏移, 0.28f * 场景缩放值 , 0f),
                目标局部,
                延迟,
                追踪速度,
                0.20f,
                2.8f,
                720f + i * 90f);
        }
    }
    
    #region 技能实现
    
    /// <summary>
    /// 符卡连射：向玩家抛射符卡后连续三轮全屏爆发
    /// </summary>
    private void 执行符卡连射()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        float 单次伤害 = _强化模式 ? 0.18f : 0.14f;

        // Timeline: throw at 0s, bursts at 0.8, 1.8 and 2.8s, end at 3.3s. The seal layers go 1,
        // 1, 2, so a player with no layers who is hit by all three rounds reaches 3 on the third
        // round and is armed for detonation.
        Sequence seq = DOTween.Sequence();

        // 起手：抛射符卡
        seq.AppendCallback(() =>
        {
            设置朝向();
            安全传奇BOSS缩放晃动(new Vector3(0.4f, -0.2f, 0f), 0.5f, 6, 0.8f);
            播放特效(符卡特效预制体, transform.localPosition);
            播放博丽结界演出(transform.localPosition, 1.05f, true);
            播放灵梦追尾符纸(transform.localPosition, 获取玩家中心位置(), 缩放值, 3);

            for (int i = 0; i < 3; i++)
            {
                // Three landing points spread 1.2 scaled units apart horizontally around the
                // player, with random vertical jitter; the player's position is read at throw
                // time.
                Vector3 落点 = 获取玩家中心位置() + new Vector3((i - 1) * 1.2f * 缩放值, UnityEngine.Random.Range(-0.6f, 0.6f) * 缩放值, 0f);
                播放抛物特效(符卡特效预制体, transform.localPosition + new Vector3(0f, 0.35f * 缩放值, 0f), 限制位置范围(落点), 0.55f + i * 0.05f, 1.2f * 缩放值, (i - 1) * 0.85f * 缩放值, 0.18f, 2.5f, 620f + i * 120f);
            }
        });
        seq.AppendInterval(0.8f);

        // 第一轮爆发
        seq.AppendCallback(() =>
        {
            播放攻击表现(false);
            执行全屏伤害(单次伤害);
            播放特效(符卡特效预制体, 获取玩家中心位置());
            播放博丽结界演出(获取玩家中心位置(), 0.9f, false);
            对所有玩家附加封印(1, 8f);
        });
        seq.AppendInterval(1f);

        // 第二轮爆发
        seq.AppendCallback(() =>
        {
            播放攻击表现(false);
            执行全屏伤害(单次伤害);
            对所有玩家附加封印(1, 8f);
        });
        seq.AppendInterval(1f);

        // 第三轮爆发
        seq.AppendCallback(() =>
        {
            播放攻击表现(true);
            执行全屏伤害(单次伤害);
            播放特效(灵力特效预制体, 获取玩家中心位置());
            播放博丽结界演出(获取玩家中心位置(), 1.15f, true);
            对所有玩家附加封印(2, 10f);
        });
        绑定技能序列(seq);
        seq.AppendInterval(0.5f);
        seq.OnComplete(() => 技能结束恢复());
    }
    
    /// <summary>
    /// 弹幕展开：在场地随机位置生成红白弹幕预警并爆发
    /// </summary>
    private void 执行弹幕展开()
    {
        技能前置准备();
        
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        int 弹幕数量 = _强化模式 ? 12 : 8;
        float 单次伤害 = _强化模式 ? 0.18f : 0.14f;
        
        Sequence seq = DOTween.Sequence();
        绑定技能序列(seq);
        for (int i = 0; i < 弹幕数量; i++)
        {
            // Positions are rolled once at cast time, so the whole pattern is fixed before any
            // warning appears.
            Vector3 局部位置 = new Vector3(UnityEngine.Random.Range(-5f, 5f) * 缩放值, UnityEngine.Random.Range(-2.5f, 1.5f) * 缩放值, 0f);
            Vector3 目标位置 = 限制位置范围(局部位置);

            // 1. 在目标位置生成预警圈
            Vector3 捕获位置 = 目标位置; // C# 5.0 闭包捕获
            // Warnings appear 0.1s apart starting at 0.1s, and each one detonates 1.4s after it
            // appears.
            seq.InsertCallback(0.1f + i * 0.1f, () =>
            {
                // 预警圈（即将爆发）
                播放特效(预警圈特效预制体, 捕获位置);

                // 在预警圈位置播放红白弹幕落下效果
                播放坠落特效(符卡特效预制体, 捕获位置, UnityEngine.Random.Range(2.6f, 4.2f) * 缩放值, UnityEngine.Random.Range(0.35f, 0.55f), UnityEngine.Random.Range(-0.8f, 0.8f) * 缩放值, 0.16f, 2.5f);
            });

            // 2. 预警后造成伤害
            seq.InsertCallback(1.5f + i * 0.1f, () =>
            {
                播放攻击表现(false);
                对范围内玩家造成伤害(捕获位置, 1.3f * 缩放值, 单次伤害);
                // The seal radius of 1.5 is wider than the damage radius of 1.3, so a player at
                // the edge can gain a layer without taking damage.
                对范围内玩家附加封印(捕获位置, 1.5f * 缩放值, 1, 8f);
                // 播放实际伤害时的爆炸/消散特效
                播放特效(符卡特效预制体, 捕获位置);
            });
        }

        // Pads the sequence so it ends 0.5s after the last detonation. With 8 shots the last
        // callback is at 2.2s and 总时长 is 2.8, so 0.6s is appended. Max(0, …) prevents a negative
        // interval.
        float 总时长 = 1.5f + 弹幕数量 * 0.1f + 0.5f;
        seq.AppendInterval(Mathf.Max(0f, 总时长 - seq.Duration(false)));
        seq.OnComplete(() => 技能结束恢复());
    }
    
    /// <summary>
    /// 灵符追踪：向最近玩家发射追踪红白弹
    /// </summary>
    private void 执行灵符追踪()
    {
        技能前置准备();
        
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // The target is sampled once at cast time, so the hit 2s later lands on that spot even if
        // the player has moved.
        Vector3 目标位置 = 获取最近玩家位置();
        float 伤害 = _强化模式 ? 0.42f : 0.34f;
        
        Sequence seq = DOTween.Sequence();
        
        // 准备动作
        seq.AppendCallback(() =>
        {
            播放特效(符卡特效预制体, 目标位置);
            安全摄像机震动(1.5f, 0.1f * 缩放值, 8);

            // 灵符追踪锁定效果
            播放博丽结界演出(目标位置, 1.2f, true);
            
            // 多张符纸追踪
            播放灵梦追尾符纸(transform.localPosition, 目标位置, 缩放值, _强化模式 ? 5 : 4);

            // 符纸旋转瞄准
            播放盘旋特效(灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体, transform.localPosition + new Vector3(0, 0.25f * 缩放值, 0), 目标位置, 0.9f, 1.4f * 缩放值, 0.18f, 2.5f, 820f);
        });
        // 追踪延迟（和子弹飞行逻辑配合）
        seq.AppendInterval(2f);
        
        // 爆炸伤害
        seq.AppendCallback(() =>
        {
            播放攻击表现(true);
            // 脉冲震动照着子弹爆炸时机给一次强烈震感
            安全摄像机震动(0.5f, 0.4f * 缩放值, 25);
            
            // Knockback and two seal layers reach players within 2.5 scaled units. A player who
            // already has one layer reaches three and is armed.
            对范围内玩家造成伤害并击飞(目标位置, 2.5f * 缩放值, 伤害);
            对范围内玩家附加封印(目标位置, 2.5f * 缩放值, 2, 12f); // 追踪弹额外附加2层封印
            播放特效(灵力特效预制体, 目标位置);
        });
        绑定技能序列(seq);
        
        seq.AppendInterval(0.5f);
        seq.OnComplete(() => 技能结束恢复());
    }
    
    /// <summary>
    /// 星弹散射：在场地随机位置生成红白光点预警，随后星弹落下爆炸
    /// </summary>
    private void 执行星弹散射()
    {
        技能前置准备();
        
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        int 星星数量 = _强化模式 ? 10 : 6;
        float 单次伤害 = _强化模式 ? 0.22f : 0.16f;
        
        Sequence seq = DOTween.Sequence();
        绑定技能序列(seq);
        for (int i = 0; i < 星星数量; i++)
        {
            // Positions are fixed at cast time. Warnings come 0.2s apart starting at 0.2s, and
            // each star lands 0.8s after its warning.
            Vector3 局部位置 = new Vector3(UnityEngine.Random.Range(-4.5f, 4.5f) * 缩放值, UnityEngine.Random.Range(-2.5f, 1f) * 缩放值, 0f);
            Vector3 目标位置 = 限制位置范围(局部位置);
            float delay = 0.2f + i * 0.2f;

            Vector3 捕获位置 = 目标位置; // C# 5.0 闭包捕获

            seq.InsertCallback(delay, () =>
            {
                // 星星点预警
                播放特效(预警圈特效预制体, 捕获位置);
                // 星弹从自身抛向预警点
                播放抛物特效(灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体, transform.localPosition + new Vector3(0, 0.35f * 缩放值, 0), 捕获位置, 0.42f, 0.85f * 缩放值, UnityEngine.Random.Range(-0.9f, 0.9f) * 缩放值, 0.16f, 2.5f, UnityEngine.Random.Range(520f, 760f));
            });
            
            seq.InsertCallback(delay + 0.8f, () =>
            {
                播放攻击表现(true);
                安全摄像机震动(0.2f, 0.2f * 缩放值, 15);
                
                对范围内玩家造成伤害并击飞(捕获位置, 1.5f * 缩放值, 单次伤害);
                对范围内玩家附加封印(捕获位置, 1.5f * 缩放值, 1, 8f);
                
                // 星弹爆炸特效
                播放特效(灵力特效预制体, 捕获位置);
            });
        }
        
        // With 6 stars the last hit is at 2.0s and 总时长 is 2.7, so 0.7s is appended. With 10 stars
        // the last hit is at 2.8s and 总时长 is 3.5.
        float 总时长 = 0.2f + 星星数量 * 0.2f + 0.8f + 0.5f;
        seq.AppendInterval(Mathf.Max(0f, 总时长 - seq.Duration(false)));
        seq.OnComplete(() => 技能结束恢复());
    }
    
    /// <summary>
    /// 灵力结界：在自身位置展开结界，持续期间周期性全屏伤害并回血
    /// </summary>
    private void 执行灵力结界()
    {
        技能前置准备();
        
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // The flag and timers are set before the sequence is built, so Update begins counting
        // toward the first pulse at once.
        _结界激活 = true;
        _结界计时器 = _强化模式 ? 8f : 6f;
        _结界脉冲计时器 = 0f;
        
        Sequence seq = DOTween.Sequence();
        
        // 结界生成动画
        seq.AppendCallback(() =>
        {
            安全传奇BOSS缩放晃动(new Vector3(-0.3f, 0.5f, 0f), 0.5f, 5, 0.6f);
            播放特效(结界特效预制体, transform.localPosition);
            播放博丽结界演出(transform.localPosition, _强化模式 ? 1.45f : 1.25f, true);
            
            // 震动
            安全摄像机震动(0.5f, 0.1f * 缩放值, 8);
        });
        
        // Waits the same 6s (8s) that Update counts down; whichever reaches zero first clears
        // _结界激活.
        seq.AppendInterval(_结界计时器);
        
        // 结界结束爆炸
        seq.AppendCallback(() =>
        {
            _结界激活 = false;
            // 结界结束时回复生命并给全场补一波
            回复传奇BOSS生命(_强化模式 ? 0.15f : 0.10f);
            
            播放特效(符卡特效预制体, transform.localPosition);
            执行全屏伤害(_强化模式 ? 0.16f : 0.12f);
        });
        绑定技能序列(seq);
        
        seq.AppendInterval(0.3f);
        seq.OnComplete(() => 技能结束恢复());
    }
    
    /// <summary>
    /// 梦想封印：大招，3段弹幕+大范围击飞
    /// </summary>
    private void 执行梦想封印()
    {
        // Timeline: 1.5s charge, 0.18 full-screen hits at 1.5, 3.5 and 5.5s, the final knockback
        // hit at 7.5s, and the end at 9.0s. This is the only attack here that applies no seal
        // layers.
        技能前置准备();
        
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        
        Sequence seq = DOTween.Sequence();
        
        // 蓄力动画
        seq.AppendCallback(() =>
        {
            安全传奇BOSS缩放晃动(Vector3.one * 0.6f, 1f, 10, 1f);
            
            安全摄像机震动(8f, 0.12f * 缩放值, 8);
            
            播放特效(符卡特效预制体, transform.localPosition);
            播放特效(灵力特效预制体, transform.localPosition);
            播放博丽结界演出(transform.localPosition, 1.7f, true);

            Vector3 玩家位置 = 获取玩家中心位置();
            播放灵梦追尾符纸(transform.localPosition, 玩家位置, 缩放值, 6);
            int 落点数量 = 12;
            for (int i = 0; i < 落点数量; i++)
            {
                // Twelve visual falls scattered around the player; no damage is tied to where they
                // land.
                Vector3 局部目标 = 玩家位置 + new Vector3(UnityEngine.Random.Range(-4.8f, 4.8f), UnityEngine.Random.Range(-2.0f, 1.8f), 0f) * 缩放值;
                播放坠落特效(i % 2 == 0 ? 符卡特效预制体 : (灵力特效预制体 != null ? 灵力特效预制体 : 符卡特效预制体), 限制位置范围(局部目标), UnityEngine.Random.Range(2.8f, 4.8f) * 缩放值, UnityEngine.Random.Range(0.32f, 0.55f), UnityEngine.Random.Range(-1f, 1f) * 缩放值, 0.17f, 2.5f);
            }
        });
        
        seq.AppendInterval(1.5f);
        
        // 第一段弹幕
        seq.AppendCallback(() =>
        {
            播放攻击表现(false);
            执行全屏伤害(0.18f);
            播放特效(符卡特效预制体, 获取玩家中心位置());
        });
        seq.AppendInterval(2f);
        
        // 第二段弹幕
        seq.AppendCallback(() =>
        {
            播放攻击表现(false);
            执行全屏伤害(0.18f);
            播放特效(灵力特效预制体, 获取玩家中心位置());
        });
        seq.AppendInterval(2f);
        
        // 第三段弹幕
        seq.AppendCallback(() =>
        {
            播放攻击表现(false);
            执行全屏伤害(0.18f);
        });
        seq.AppendInterval(2f);
        
        // 最终爆炸 - 大范围击飞
        seq.AppendCallback(() =>
        {
            播放攻击表现(true);
            执行全屏伤害(_强化模式 ? 0.28f : 0.22f);
            执行击飞效果();
            
            // 大爆炸特效
            播放特效(灵力特效预制体, 获取玩家中心位置());
            
            // 自身回复
            回复传奇BOSS生命(_强化模式 ? 0.06f : 0.03f);
        });
        绑定技能序列(seq);
        
        seq.AppendInterval(1.5f);
        seq.OnComplete(() => 技能结束恢复());
    }
    
    #endregion
    
    #region 辅助方法

    /// <summary>
    /// 对附近玩家造成伤害
    /// </summary>
    private void 对范围内玩家造成伤害(Vector3 中心, float 半径, float 伤害百分比)
    {
        // Targets come from 选择AOE目标_范围. Each one receives 计算机制伤害 and shows a number using the 暴击
        // damage-number type.
        List<character> AOE目标列表 = 选择AOE目标_范围(中心, 半径, 3);
        
        foreach (var 玩家 in AOE目标列表)
        {
            if (玩家 == null) continue;
            
            int 伤害值 = 计算机制伤害(玩家, 伤害百分比, true, 0.03f);
            
            玩家.扣除生命值(伤害值, this);
            GamePlay.Instance.发射飞字(玩家.transform.position, 伤害数字.伤害类型.暴击, 伤害值.ToString());
        }
    }

    /// <summary>
    /// 对全图存活玩家附加巫女封印层数
    /// </summary>
    private void 对所有玩家附加封印(int 层数, float 持续时间)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        // Returns silently when there is no player layer. Children without a character, or with
        // true_hp of zero or less, are skipped.
        if (玩家层 == null) return;
        
        foreach (Transform child in 玩家层)
        {
            character 玩家 = child.GetComponent<character>();
            if (玩家 == null || 玩家.true_hp <= 0) continue;
            附加封印(玩家, 层数, 持续时间);
        }
    }

    private void 对范围内玩家附加封印(Vector3 中心, float 半径, int 层数, float 持续时间)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;
        
        foreach (Transform child in 玩家层)
        {
            // Distance is measured with the child's localPosition, so 中心 is taken in the player
            // layer's local space. The range test runs before GetComponent.
            if (Vector3.Distance(child.localPosition, 中心) > 半径) continue;
            character 玩家 = child.GetComponent<character>();
            if (玩家 == null || 玩家.true_hp <= 0) continue;
            附加封印(玩家, 层数, 持续时间);
        }
    }

    private void 附加封印(character 玩家, int 层数, float 持续时间)
    {
        if (玩家 == null || 玩家.true_hp <= 0) return;

        int key = 玩家.GetInstanceID();
        if (!_封印表.TryGetValue(key, out 封印状态 状态))
        {
            状态 = new 封印状态 { 玩家 = 玩家 };
            _封印表[key] = 状态;
        }

        // Layers add and then clamp, so 2 + 2 gives 3. Duration keeps the longer of the old and
        // new values, capped at 10: old 4 with new 12 gives 10, and old 9 with new 8 keeps 9.
        状态.层数 = Mathf.Clamp(状态.层数 + 层数, 0, 3);
        状态.剩余时间 = Mathf.Min(Mathf.Max(状态.剩余时间, 持续时间), 10f);

        if (状态.标记特效 == null)
        {
            状态.标记特效 = 创建封印标记(玩家.transform);
        }

        // The marker grows by 0.1 per layer, giving 1.0 at one layer and 1.2 at three. It uses the
        // follower component's own scale setter when present, otherwise localScale.
        忽略父级缩放跟随器 hiddenTag = 状态.标记特效 != null ? 状态.标记特效.GetComponent<忽略父级缩放跟随器>() : null;
        if (hiddenTag != null)
        {
            hiddenTag.设置缩放倍率(0.9f + 状态.层数 * 0.1f);
        }
        else if (状态.标记特效 != null)
        {
            状态.标记特效.transform.localScale = Vector3.one * (0.9f + 状态.层数 * 0.1f);
        }

        // Arms only once. While 待引爆 is set, further layers do not restart the 1.1s countdown (0.8s
        // strengthened).
        if (状态.层数 >= 3 && !状态.待引爆)
        {
            状态.待引爆 = true;
            状态.引爆倒计时 = _强化模式 ? 0.8f : 1.1f;
        }
    }

    private void 刷新封印状态()
    {
        if (_封印表.Count == 0) return;

        // Keys are only collected during enumeration and removed afterwards, because removing from
        // a Dictionary while iterating over it throws.
        _待移除封印键缓存.Clear();

        foreach (var kv in _封印表)
        {
            var 状态 = kv.Value;
            // Entries whose player is missing, dead or inactive in the hierarchy are dropped
            // together with their markers.
            if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0 || !状态.玩家.gameObject.activeInHierarchy)
            {
                清理封印标记(状态);
                _待移除封印键缓存.Add(kv.Key);
                continue;
            }

            状态.剩余时间 -= Time.deltaTime;
            if (状态.待引爆)
            {
                状态.引爆倒计时 -= Time.deltaTime;
                if (状态.引爆倒计时 <= 0f)
                {
                    // After detonation the state is zeroed, so the expiry check below removes the
                    // entry on the same frame.
                    结算封印引爆(状态);
                    清理封印标记(状态);
                    状态.待引爆 = false; // 防呆：引爆后清除待引爆标记
                    状态.层数 = 0;       // 引爆后层数清零
                    状态.剩余时间 = 0f;  // 引爆后剩余时间清零
                }
            }

            // An armed entry is kept even after its time runs out, so the detonation still
            // happens.
            if (状态.剩余时间 <= 0f && !状态.待引爆)
            {
                清理封印标记(状态);
                _待移除封印键缓存.Add(kv.Key);
            }
        }

        for (int i = 0; i < _待移除封印键缓存.Count; i++)
        {
            _封印表.Remove(_待移除封印键缓存[i]);
        }
    }

    private GameObject 创建封印标记(Transform 玩家)
    {
        if (玩家 == null) return null;

        GameObject 标记 = new GameObject("巫女封印标记");
        // Parented to the player with worldPositionStays false, 0.35 units above the player's
        // origin, so it follows the player.
        标记.transform.SetParent(玩家, false);
        标记.transform.localPosition = new Vector3(0f, 0.35f, 0f);
        特效屏蔽工具.标记为特效根(标记);
        BOSS_VFX辅助.应用忽略父级缩放(标记.transform, Vector3.one);

        BOSS_VFX辅助.创建2D粒子("外环", BOSS_VFX辅助.获取圆形精灵(), new Color(1f, 0.8f, 0.25f, 0.2f), 0.17f, 标记.transform, Vector3.zero, 14);
        GameObject 核心 = BOSS_VFX辅助.创建2D粒子("核心", BOSS_VFX辅助.获取菱形精灵(), new Color(1f, 0.95f, 0.55f, 0.95f), 0.08f, 标记.transform, Vector3.zero, 15);

        // The core spins forever. DOKill in 清理封印标记 targets only the marker's own transform, so
        // this loop ends through SetLink(标记) when the marker is destroyed.
        核心.transform.DORotate(new Vector3(0f, 0f, 360f), 1.1f, RotateMode.FastBeyond360).SetLoops(-1).SetEase(Ease.Linear).SetLink(标记);
        return 标记;
    }

    private void 结算封印引爆(封印状态 状态)
    {
        if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0) return;

        Vector3 center = 状态.玩家.transform.localPosition;
        float scale = 设置?.场景缩放 ?? 1f;
        float 引爆伤害 = _强化模式 ? 0.22f : 0.16f;

        // The blast hits every player within 2.4 scaled units of the sealed player, with
        // knockback, not only the sealed player.
        对范围内玩家造成伤害并击飞(center, 2.4f * scale, 引爆伤害);
        播放特效(符卡特效预制体, center);
        播放特效(灵力特效预制体, center);
    }
    private void 清理封印标记(封印状态 状态)
    {
        if (状态 == null || 状态.标记特效 == null) return;
        状态.标记特效.transform.DOKill();
        Destroy(状态.标记特效);
        状态.标记特效 = null;
    }
    
    /// <summary>
    /// 对范围内玩家造成伤害并击飞
    /// </summary>
    private void 对范围内玩家造成伤害并击飞(Vector3 中心, float 半径, float 伤害百分比)
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;

        float scale = 设置?.场景缩放 ?? 1f;
        foreach (Transform child in 玩家层)
        {
            if (Vector3.Distance(child.localPosition, 中心) > 半径) continue;
            
            character 玩家 = child.GetComponent<character>();
            if (玩家 == null) continue;
            
            int 伤害值 = 计算机制伤害(玩家, 伤害百分比, true, 0.03f);
            玩家.扣除生命值(伤害值, this);
            GamePlay.Instance.发射飞字(玩家.transform.position, 伤害数字.伤害类型.暴击, 伤害值.ToString());
            
            // 击飞效果
            Vector3 击飞方向 = (child.localPosition - 中心).normalized;
            // The normalized form of a zero vector is zero, so overlapping positions fall back to
            // straight up.
            if (击飞方向.magnitude < 0.1f) 击飞方向 = Vector3.up; // 如果重合，默认向上
            // Launch point: 2 scaled units away from the center plus 1.5 up, then clamped. For
            // example, a player 1 unit right of the center at scale 1 moves +2 in x and +1.5 in y.
            // The second tween then drops the player to a fixed y over 0.25s.
            Vector3 击飞位置 = 限制位置范围(child.localPosition + 击飞方向 * 2f * scale + Vector3.up * 1.5f * scale);
            Sequence flySeq = DOTween.Sequence();
            flySeq.Append(child.DOLocalMove(击飞位置, 0.3f).SetEase(Ease.OutQuart));
            flySeq.Append(child.DOLocalMoveY(-4.27f, 0.25f).SetEase(Ease.InQuart));
        }
    }
    
    /// <summary>
    /// 获取最近玩家位置
    /// </summary>
    private Vector3 获取最近玩家位置()
    {
        Transform 玩家层 = 层级.Instance?.玩家层;
        // Without a player layer or any children, this falls back to 获取玩家中心位置.
        if (玩家层 == null || 玩家层.childCount == 0) return 获取玩家中心位置();
        
        float 最近距离 = float.MaxValue;
        Vector3 最近位置 = 获取玩家中心位置();
        
        foreach (Transform child in 玩家层)
        {
            character 玩家 = child.GetComponent<character>();
            // Players whose 允许行为 is false are skipped. If none qualifies, the fallback from
            // 获取玩家中心位置 is returned.
            if (玩家 == null || !玩家.允许行为) continue;
            
            // Distances compare localPositions of player and boss, so both are read in their local
            // spaces.
            float 距离 = Vector3.Distance(child.localPosition, transform.localPosition);
            if (距离 < 最近距离)
            {
                最近距离 = 距离;
                最近位置 = child.localPosition;
            }
        }
        
        return 最近位置;
    }
    #endregion
    
    public override void OnDestroy()
    {
        // Destroys every remaining marker before base cleanup, because the markers are parented
        // under player objects and would otherwise outlive the boss.
        foreach (var kv in _封印表)
        {
            清理封印标记(kv.Value);
        }
        _封印表.Clear();
        _待移除封印键缓存.Clear();
        base.OnDestroy();
    }
    
    private void 播放特效(GameObject 特效预制体, Vector3 局部位置)
    {
        // Shorthand for 播放传奇主题特效 with the fixed arguments 0.20 and 2.5, used by most effect calls
        // in this class.
        播放传奇主题特效(特效预制体, 局部位置, 0.20f, 2.5f);
    }
}
