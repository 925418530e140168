/*
 * Drives a legendary boss that picks one of six timed attack sequences from its health ratio and a
 * random roll, builds a capped soul-power stack that scales the damage of five of those skills,
 * and tracks per-player soul marks that detonate once they reach three layers. Each skill calls
 * 技能前置准备 first, which sets _正在执行技能 so 执行特殊攻击 ignores new requests until the DOTween sequence's
 * OnComplete calls 技能结束恢复. Update runs the base update, then the 极境 void-phase timer, then mark
 * ticking. Marks are stored per player instance ID, ticked every frame and removed through a
 * reused key list. In 极境 mode a repeating void phase makes the boss translucent and returns a 0.05
 * incoming damage multiplier, with original sprite colours cached so they can be restored when the
 * phase ends, on enable and on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// 传奇BOSS: 虚空之主 (Void Master)
/// 技能组：灵魂抽取 / 哀嚎冲击 / 虚无传送门 / 灵魂标记 / 暗影分裂 / 虚无吞噬
/// 特效配置：LegendaryVoidSoulRift
/// </summary>
public class 传奇BOSS_虚空之主 : 传奇BOSS基类
{
    [Header("虚空之主专属")]
    public GameObject 暗影特效预制体;
    public GameObject 传送门特效预制体;
    public GameObject 黑洞特效预制体;

    /// <summary>
    /// Set by 技能前置准备 and cleared by 技能结束恢复 when a skill sequence completes. While it is true,
    /// 执行特殊攻击 returns at once.
    /// </summary>
    private bool _正在执行技能 = false;
    /// <summary>
    /// Once 执行特殊攻击 sets it, nothing here clears it. It raises the multiplier base, adds one portal
    /// point and one flash, and shortens the detonation delay.
    /// </summary>
    private bool _强化模式 = false; // 血量<30%
    private int _灵魂之力层数 = 0; // 战斗中积累，提升技能伤害
    /// <summary>
    /// At 0.04 per stack, the cap adds at most 0.6 to the damage multiplier.
    /// </summary>
    private const int 灵魂之力上限 = 15;
    private bool _极境虚无状态 = false;
    /// <summary>
    /// -1 means no void phase is running.
    /// </summary>
    private float _极境虚无结束时间 = -1f;
    /// <summary>
    /// -1 means unscheduled, in which case 刷新极境虚无状态 schedules the phase 20 seconds out instead of
    /// starting it.
    /// </summary>
    private float _极境下次虚无时间 = -1f;
    /// <summary>
    /// Holds each child renderer's colour from the first time it is faded. Entries survive a
    /// restore, so later phases fade from the same originals.
    /// </summary>
    private readonly Dictionary<SpriteRenderer, Color> _极境虚无原始颜色 = new Dictionary<SpriteRenderer, Color>();
    /// <summary>
    /// Keyed by the player's GetInstanceID, so each player has at most one mark state.
    /// </summary>
    private readonly Dictionary<int, 灵魂印记状态> _灵魂印记表 = new Dictionary<int, 灵魂印记状态>();
    /// <summary>
    /// Keys are collected here and removed after the dictionary loop, because removing entries
    /// inside a foreach over the dictionary throws.
    /// </summary>
    private readonly List<int> _待移除灵魂印记键缓存 = new List<int>(8);

    /// <summary>
    /// 层数 stays within 0–3 and 剩余时间 is capped at 10 seconds. 待抽魂 and 抽魂倒计时 hold a pending
    /// detonation after three layers are reached.
    /// </summary>
    private class 灵魂印记状态
    {
        public character 玩家;
        public int 层数;
        public float 剩余时间;
        public bool 待抽魂;
        public float 抽魂倒计时;
        public GameObject 标记特效;
    }

    public override void Start()
    {
        base.Start();
        BOSS_VFX辅助.自动绑定(ref 暗影特效预制体, "LegendaryVoidSoulRift");
        BOSS_VFX辅助.自动绑定(ref 传送门特效预制体, "LegendaryVoidSoulRift");
        BOSS_VFX辅助.自动绑定(ref 黑洞特效预制体, "LegendaryVoidSoulRift");
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Re-enabling ends any void phase but keeps the schedule in _极境下次虚无时间.
        _极境虚无状态 = false;
        _极境虚无结束时间 = -1f;
        if (_极境虚无原始颜色.Count > 0)
        {
            恢复极境虚无外观();
        }
    }

    protected override void 极境强化初始化()
    {
        极境狂暴频率加成 = 2f;
        // Schedules the first void phase 20 seconds after 极境 initialisation.
        _极境下次虚无时间 = Time.time + 20f;
    }

    public override void Update()
    {
        base.Update();
        刷新极境虚无状态();
        刷新灵魂印记();
    }

    public override float 获取额外受击伤害倍率(子弹Base 子弹, character 攻击者)
    {
        if (是极境模式 && _极境虚无状态)
        {
            // During the void phase, hits get a 0.05 multiplier instead of the base value.
            return 0.05f;
        }

        return base.获取额外受击伤害倍率(子弹, 攻击者);
    }

    protected override void 执行特殊攻击()
    {
        if (_正在执行技能) return;

        // A max HP of zero gives a ratio of 0, which enables every low-health branch.
        float 血量比例 = true_maxHP > 0 ? (float)true_hp / (float)true_maxHP : 0f;
        float 随机值 = UnityEngine.Random.value;

        if (血量比例 <= 0.3f && !_强化模式)
        {
            _强化模式 = true;
        }

        // A roll of 0.15 or above falls through to the ≤0.6 table with the same value. Below 20%
        // health, 暗影分裂 then only wins on rolls from 0.15 to 0.2, a 5% chance.
        if (血量比例 <= 0.2f && 随机值 < 0.15f)
        {
            执行虚无吞噬();
            return;
        }

        // Split of the roll here is 20% 暗影分裂, 15% 灵魂标记, 15% 灵魂抽取, 20% 虚无传送门 and 30% 哀嚎冲击.
        if (血量比例 <= 0.6f)
        {
            if (随机值 < 0.2f) 执行暗影分裂();
            else if (随机值 < 0.35f) 执行灵魂标记();
            else if (随机值 < 0.5f) 执行灵魂抽取();
            else if (随机值 < 0.7f) 执行虚无传送门();
            else 执行哀嚎冲击();
            return;
        }

        // Above 60% health the split is 20% 灵魂抽取, 20% 哀嚎冲击, 15% 虚无传送门, 20% 灵魂标记 and 25% 暗影分裂.
        if (随机值 < 0.2f) 执行灵魂抽取();
        else if (随机值 < 0.4f) 执行哀嚎冲击();
        else if (随机值 < 0.55f) 执行虚无传送门();
        else if (随机值 < 0.75f) 执行灵魂标记();
        else 执行暗影分裂();
    }

    private void 技能前置准备()
    {
        // DOKill(false) stops any running transform tweens, such as a previous punch scale,
        // without jumping them to their end values.
        transform.DOKill(false);
        状态 = 角色状态.攻击;
        _正在执行技能 = true;
        开始通用传奇技能演出();
    }

    private void 技能结束恢复()
    {
        _正在执行技能 = false;
        状态 = 角色状态.闲置;
        结束通用传奇技能演出();
    }

    private float 获取灵魂倍率()
    {
        // With no stacks the multiplier is 1.1. In 强化模式 with 15 stacks it is 1.55 + 0.6 = 2.15.
        return (_强化模式 ? 1.55f : 1.1f) + _灵魂之力层数 * 0.04f;
    }

    private void 累积灵魂之力()
    {
        if (_灵魂之力层数 < 灵魂之力上限)
        {
            _灵魂之力层数++;
        }
    }

    private void 清零灵魂之力()
    {
        _灵魂之力层数 = 0;
    }

    private void 刷新极境虚无状态()
    {
        // Leaving 极境 mode or dying ends an active phase immediately.
        if (!是极境模式 || 状态 == 角色状态.死亡)
        {
            if (_极境虚无状态)
            {
                结束极境虚无状态();
            }
            return;
        }

        if (_极境虚无状态)
        {
            if (Time.time >= _极境虚无结束时间)
            {
                结束极境虚无状态();
            }
            return;
        }

        if (_极境下次虚无时间 < 0f)
        {
            _极境下次虚无时间 = Time.time + 20f;
            return;
        }

        if (Time.time < _极境下次虚无时间)
        {
            return;
        }

        开始极境虚无状态();
    }

    private void 开始极境虚无状态()
    {
        _极境虚无状态 = true;
        // The phase lasts 10 seconds and the next one is due 20 seconds after this start, leaving
        // 10 seconds of normal state between phases.
        _极境虚无结束时间 = Time.time + 10f;
        _极境下次虚无时间 = Time.time + 20f;
        播放极境史诗演出("虚无显现", new Color(0.38f, 0.20f, 1f, 1f), new Color(0.75f, 0.95f, 1f, 1f), 1.25f, 0.35f);
        播放特效(暗影特效预制体 != null ? 暗影特效预制体 : 黑洞特效预制体, transform.localPosition);
        应用极境虚无外观(0.42f);
    }

    private void 结束极境虚无状态()
    {
        _极境虚无状态 = false;
        _极境虚无结束时间 = -1f;
        恢复极境虚无外观();
    }

    private void 应用极境虚无外观(float alpha)
    {
        // Passing true includes inactive children, so they are faded and cached too.
        foreach (var sr in GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (sr == null) continue;
            if (!_极境虚无原始颜色.ContainsKey(sr))
            {
                _极境虚无原始颜色[sr] = sr.color;
            }

            var color = _极境虚无原始颜色[sr];
            // Only alpha changes, and it is taken from the cached colour rather than the current
            // one, so repeated phases never compound the fade.
            color.a = Mathf.Clamp01(alpha);
            sr.color = color;
        }
    }

    private void 恢复极境虚无外观()
    {
        foreach (var kv in _极境虚无原始颜色)
        {
            // Unity's null check skips renderers that have been destroyed since they were cached.
            if (kv.Key == null) continue;
            kv.Key.color = kv.Value;
        }
    }

    // ─────────────────────────────────────────────
    //  清理
    // ─────────────────────────────────────────────
    public override void OnDestroy()
    {
        // Mark effects are destroyed before the table is cleared so no effect object outlives the
        // boss.
        foreach (var kv in _灵魂印记表)
        {
            清理灵魂印记(kv.Value);
        }
        _灵魂印记表.Clear();
        _待移除灵魂印记键缓存.Clear();
        恢复极境虚无外观();
        _极境虚无原始颜色.Clear();
        base.OnDestroy();
    }

    // ─────────────────────────────────────────────
    //  技能 1：灵魂抽取
    //  连续发射紫色暗影球，施加灵魂印记并回复生命
    // ─────────────────────────────────────────────
    private void 执行灵魂抽取()
    {
        技能前置准备();
        float _缩放值 = 设置?.场景缩放 ?? 1f;
        Vector3 _玩家位置 = 获取玩家中心位置();
        // With no stacks this is 0.12 × 1.1 = 0.132 per wave.
        float _单次伤害 = 0.12f * 获取灵魂倍率();

        Sequence _seq = DOTween.Sequence();

        // 起手盘旋暗影球
        _seq.AppendCallback(() =>
        {
            设置朝向();
            transform.DOPunchScale(new Vector3(-0.2f, 0.3f, 0f), 0.5f, 5, 0.6f);
            播放特效(暗影特效预制体, _玩家位置);
            播放盘旋特效(暗影特效预制体,
                _玩家位置,
                transform.localPosition + new Vector3(0f, 0.5f * _缩放值, 0f),
                0.5f,
                1.15f * _缩放值,
                0.19f,
                2.5f,
                840f);
        });

        // 第1-2波
        _seq.AppendInterval(0.5f).AppendCallback(() =>
        {
            播放攻击表现(false);
            对全体玩家造成伤害(_单次伤害);
            对所有玩家施加灵魂印记(1, 10f);
            BOSS回复生命(0.05f);
            // Only the first wave adds a soul-power stack.
            累积灵魂之力();
        });

        _seq.AppendInterval(0.8f).AppendCallback(() =>
        {
            播放攻击表现(false);
            对全体玩家造成伤害(_单次伤害);
            对所有玩家施加灵魂印记(1, 10f);
            BOSS回复生命(0.05f);
        });

        // 第3波：加深印记
        _seq.AppendInterval(0.8f).AppendCallback(() =>
        {
            播放攻击表现(true);
            对全体玩家造成伤害(_单次伤害);
            // A player hit by all three waves goes 1 → 2 → 3 layers and gets a pending detonation.
            // The 12-second duration is capped to 10 in 施加灵魂印记.
            对所有玩家施加灵魂印记(2, 12f);
            BOSS回复生命(0.06f);
            播放特效(暗影特效预制体, transform.localPosition);
        });

        // Total timeline: 0.5 + 0.8 + 0.8 s of waves plus 0.5 s before the skill ends.
        _seq.AppendInterval(0.5f).OnComplete(() =>
        {
            技能结束恢复();
        });
    }

    // ─────────────────────────────────────────────
    //  技能 2：哀嚎冲击
    //  全屏轰击
    // ─────────────────────────────────────────────
    private void 执行哀嚎冲击()
    {
        技能前置准备();
        float _缩放值 = 设置?.场景缩放 ?? 1f;
        float _伤害 = 0.24f * 获取灵魂倍率();

        Sequence _seq = DOTween.Sequence();

        _seq.AppendCallback(() =>
        {
            transform.DOPunchScale(Vector3.one * 0.4f, 0.6f, 8, 1f);
            安全摄像机震动(0.6f, 0.25f * _缩放值, 20);
            播放特效(暗影特效预制体, transform.localPosition);
        });

        _seq.AppendInterval(0.6f).AppendCallback(() =>
        {
            播放攻击表现(true);
            安全摄像机震动(0.4f, 0.35f * _缩放值, 25);

            执行全屏伤害(_伤害);
            累积灵魂之力();
        });

        _seq.AppendInterval(0.8f).OnComplete(() =>
        {
            技能结束恢复();
        });
    }

    // ─────────────────────────────────────────────
    //  技能 3：虚无传送门
    //  多点触发连续闪爆
    // ─────────────────────────────────────────────
    private void 执行虚无传送门()
    {
        技能前置准备();
        float _缩放值 = 设置?.场景缩放 ?? 1f;
        // 强化模式 uses four points instead of three.
        int _传送点数 = _强化模式 ? 4 : 3;
        float _单次伤害 = 0.12f * 获取灵魂倍率();

        Sequence _seq = DOTween.Sequence();
        _seq.AppendCallback(() =>
        {
            transform.DOPunchScale(Vector3.one * 0.2f, 0.3f, 5, 0.6f);
        });

        for (int _i = 0; _i < _传送点数; _i++)
        {
            // All points are rolled when the skill starts, not when their callbacks run.
            Vector3 _传送目标 = 限制位置范围(new Vector3(
                UnityEngine.Random.Range(-4.0f, 4.0f) * _缩放值,
                UnityEngine.Random.Range(-2.0f, 1.0f) * _缩放值,
                0f));
            // A local declared inside the loop body gives each closure its own point.
            Vector3 _捕获位置 = _传送目标;

            // InsertCallback uses absolute times, so every point shows its portal at 0.3 s
            // together.
            _seq.InsertCallback(0.3f, () =>
            {
                播放特效(传送门特效预制体, _捕获位置);
                播放盘旋特效(暗影特效预制体,
                    transform.localPosition + new Vector3(0f, 0.4f * _缩放值, 0f),
                    _捕获位置,
                    0.52f,
                    0.95f * _缩放值,
                    0.17f,
                    2.5f,
                    UnityEngine.Random.Range(520f, 860f));
            });

            // 每个传送点3次连续爆炸
            for (int _h = 0; _h < 3; _h++)
            {
                // Each point blasts at 1.0, 2.2 and 3.4 seconds. Points overlap in time, so a
                // player standing where two circles meet is hit by both.
                float _爆炸时间 = 1.0f + _h * 1.2f;
                _seq.InsertCallback(_爆炸时间, () =>
                {
                    播放攻击表现(false);
                    对范围内玩家造成伤害(_捕获位置, 2.0f * _缩放值, _单次伤害);
                    对范围内玩家施加灵魂印记(_捕获位置, 2.2f * _缩放值, 1, 10f);
                    播放特效(暗影特效预制体, _捕获位置);
                });
            }
        }

        // AppendInterval adds its wait after everything already in the sequence, including the
        // inserted blasts.
        _seq.AppendInterval(5.1f).AppendCallback(() =>
        {
            累积灵魂之力();
        }).OnComplete(() =>
        {
            技能结束恢复();
        });
    }

    // ─────────────────────────────────────────────
    //  技能 4：灵魂标记
    //  优先标记低血量玩家，连续爆炸
    // ─────────────────────────────────────────────
    private void 执行灵魂标记()
    {
        技能前置准备();
        float _缩放值 = 设置?.场景缩放 ?? 1f;
        // The target spot is fixed at cast time, so both blasts land there even if the player
        // moves.
        Vector3 _目标位置 = 获取最低血量玩家位置();
        float _伤害1 = 0.30f * 获取灵魂倍率();
        float _伤害2 = 0.22f * 获取灵魂倍率();

        Sequence _seq = DOTween.Sequence();

        _seq.AppendCallback(() =>
        {
            播放特效(暗影特效预制体, _目标位置);
            安全摄像机震动(0.5f, 0.15f * _缩放值, 10);
            播放盘旋特效(暗影特效预制体,
                transform.localPosition + new Vector3(0f, 0.25f * _缩放值, 0f),
                _目标位置,
                0.6f,
                1.25f * _缩放值,
                0.18f,
                2.5f,
                760f);
        });

        _seq.AppendInterval(1.0f).AppendCallback(() =>
        {
            播放攻击表现(true);
            安全摄像机震动(0.4f, 0.3f * _缩放值, 25);
            对范围内玩家造成伤害(_目标位置, 2.5f * _缩放值, _伤害1);
            // Only the first blast marks, adding 2 layers. Its 14-second duration is capped to 10.
            对范围内玩家施加灵魂印记(_目标位置, 2.5f * _缩放值, 2, 14f);
            播放特效(暗影特效预制体, _目标位置);
        });

        _seq.AppendInterval(0.6f).AppendCallback(() =>
        {
            播放攻击表现(true);
            对范围内玩家造成伤害(_目标位置, 2.5f * _缩放值, _伤害2);
            累积灵魂之力();
        });

        _seq.AppendInterval(0.5f).OnComplete(() =>
        {
            技能结束恢复();
        });
    }

    // ─────────────────────────────────────────────
    //  技能 5：暗影分裂
    //  随机闪现斩击
    // ─────────────────────────────────────────────
    private void 执行暗影分裂()
    {
        技能前置准备();
        float _缩放值 = 设置?.场景缩放 ?? 1f;
        float _单次伤害 = 0.18f * 获取灵魂倍率();
        int _闪现次数 = _强化模式 ? 5 : 4;

        Sequence _seq = DOTween.Sequence();

        for (int _i = 0; _i < _闪现次数; _i++)
        {
            // The for variable _i is shared across iterations in closures, so each round copies it
            // for the last-flash check.
            int _轮次 = _i;
            _seq.AppendCallback(() =>
            {
                // Unlike the portal points, each flash position is rolled when its callback runs.
                Vector3 _随机位置 = 限制位置范围(new Vector3(
                    UnityEngine.Random.Range(-4.0f, 4.0f) * _缩放值,
                    UnityEngine.Random.Range(-2.0f, 1.0f) * _缩放值,
                    0f));
                transform.localPosition = _随机位置;
                播放特效(暗影特效预制体, _随机位置);
            }).AppendInterval(0.15f).AppendCallback(() =>
            {
                播放攻击表现(_轮次 == _闪现次数 - 1);
                安全摄像机震动(0.2f, 0.2f * _缩放值, 15);
                // The hit and mark centre on the boss's new position, 0.15 s after it teleports.
                对范围内玩家造成伤害(transform.localPosition, 3f * _缩放值, _单次伤害);
                对范围内玩家施加灵魂印记(transform.localPosition, 3f * _缩放值, 1, 8f);
            }).AppendInterval(0.8f);
        }

        _seq.AppendCallback(() =>
        {
            累积灵魂之力();
        }).AppendInterval(0.5f).OnComplete(() =>
        {
            技能结束恢复();
        });
    }

    // ─────────────────────────────────────────────
    //  技能 6：虚无吞噬
    //  吸引玩家→全屏伤害
    // ─────────────────────────────────────────────
    private void 执行虚无吞噬()
    {
        技能前置准备();
        float _缩放值 = 设置?.场景缩放 ?? 1f;
        // Clamped so the boss, the black hole and the pull all use a reachable point.
        Vector3 _中心 = 限制位置范围(获取玩家中心位置());

        Sequence _seq = DOTween.Sequence();

        _seq.AppendCallback(() =>
        {
            transform.DOLocalMove(_中心, 0.5f).SetEase(Ease.OutQuart);
            播放特效(黑洞特效预制体, _中心);
            安全摄像机震动(3f, 0.2f * _缩放值, 10);
            for (int i = 0; i < 6; i++)
            {
                float angle = i * 60f * Mathf.Deg2Rad;
                Vector3 pullOffset = _中心 + new Vector3(Mathf.Cos(angle) * 4f * _缩放值, Mathf.Sin(angle) * 2.2f * _缩放值, 0f);
                // The six swirl sources sit at 60° steps on an ellipse with radii of 4 and 2.2
                // scene units around the centre.
                播放盘旋特效(暗影特效预制体, 限制位置范围(pullOffset), _中心, 0.7f + i * 0.04f, 1.1f * _缩放值, 0.16f, 2.5f, 680f + i * 60f);
            }
        });

        _seq.AppendInterval(0.5f).AppendCallback(() =>
        {
            Transform playerLayer = 层级.Instance?.玩家层;
            if (playerLayer != null)
            {
                foreach (Transform child in playerLayer)
                {
                    // Each player moves 60% of the way to the centre. A player at (5, 0) with the
                    // centre at (0, 0) ends at (2, 0).
                    Vector3 pullTarget = Vector3.Lerp(child.localPosition, _中心, 0.6f);
                    child.DOLocalMove(pullTarget, 1.5f).SetEase(Ease.InQuad);
                }
            }
        });

        _seq.AppendInterval(2f).AppendCallback(() =>
        {
            播放攻击表现(true);
            安全摄像机震动(1f, 0.6f * _缩放值, 35);
            // This damage is a fixed fraction and is not scaled by 获取灵魂倍率.
            执行全屏伤害(_强化模式 ? 0.5f : 0.4f);
            执行击飞效果();
            播放特效(暗影特效预制体, transform.localPosition);
            BOSS回复生命(_强化模式 ? 0.10f : 0.07f);
        });

        _seq.AppendInterval(4f).AppendCallback(() =>
        {
            // The stack reset happens 4 seconds after the blast, just before the skill ends.
            清零灵魂之力();
        }).OnComplete(() =>
        {
            技能结束恢复();
        });
    }

    // ─────────────────────────────────────────────
    //  工具：对全体玩家造成伤害
    // ─────────────────────────────────────────────
    private void 对全体玩家造成伤害(float 伤害百分比)
    {
        Transform playerLayer = 层级.Instance?.玩家层;
        if (playerLayer == null) return;
        foreach (Transform child in playerLayer)
        {
            character c = child.GetComponent<character>();
            if (c == null) continue;
            int _掉血 = 计算机制伤害(c, 伤害百分比, true);
            c.扣除生命值(_掉血, this);
            GamePlay.Instance.发射飞字(c.transform.position,
                伤害数字.伤害类型.暴击, _掉血.ToString());
        }
    }

    private void 对所有玩家施加灵魂印记(int 层数, float 持续时间)
    {
        Transform playerLayer = 层级.Instance?.玩家层;
        if (playerLayer == null) return;

        foreach (Transform child in playerLayer)
        {
            character c = child.GetComponent<character>();
            // Players at zero HP or below are skipped, matching the guard in 施加灵魂印记.
            if (c == null || c.true_hp <= 0) continue;
            施加灵魂印记(c, 层数, 持续时间);
        }
    }

    // ─────────────────────────────────────────────
    //  工具：对范围内玩家造成伤害（为AOE技能使用）
    // ─────────────────────────────────────────────
    private void 对范围内玩家造成伤害(Vector3 中心, float 半径, float 伤害百分比)
    {
        // Damage targets come from the base class's range selection, while the marking helper
        // below measures the distance itself.
        List<character> 目标 = 选择AOE目标_范围(中心, 半径);
        for (int 索引 = 0; 索引 < 目标.Count; 索引++)
        {
            character 玩家 = 目标[索引];
            if (玩家 == null) continue;
            int _掉血 = 计算机制伤害(玩家, 伤害百分比, true);
            玩家.扣除生命值(_掉血, this);
            GamePlay.Instance.发射飞字(玩家.transform.position,
                伤害数字.伤害类型.暴击, _掉血.ToString());
        }
    }

    private void 对范围内玩家施加灵魂印记(Vector3 中心, float 半径, int 层数, float 持续时间)
    {
        Transform playerLayer = 层级.Instance?.玩家层;
        if (playerLayer == null) return;

        foreach (Transform child in playerLayer)
        {
            // Distance is measured between local positions, so the centre must be in the same
            // local space as the player layer.
            if (Vector3.Distance(child.localPosition, 中心) > 半径) continue;
            character c = child.GetComponent<character>();
            if (c == null || c.true_hp <= 0) continue;
            施加灵魂印记(c, 层数, 持续时间);
        }
    }

    private void 施加灵魂印记(character 玩家, int 层数, float 持续时间)
    {
        if (玩家 == null || 玩家.true_hp <= 0) return;

        int _编号 = 玩家.GetInstanceID();
        // The first mark on a player creates its state. Later marks add to the same state.
        if (!_灵魂印记表.TryGetValue(_编号, out 灵魂印记状态 状态))
        {
            状态 = new 灵魂印记状态
            {
                玩家 = 玩家
            };
            _灵魂印记表[_编号] = 状态;
        }

        // Layers add and clamp, so two layers on top of two gives 3, not 4.
        状态.层数 = Mathf.Clamp(状态.层数 + 层数, 0, 3);
        // The longer of the old and new durations is kept, capped at 10. A remaining 3 s plus a
        // new 8 s gives 8 s, and a new 14 s gives 10 s.
        状态.剩余时间 = Mathf.Min(Mathf.Max(状态.剩余时间, 持续时间), 10f);

        if (状态.标记特效 == null)
        {
            状态.标记特效 = 创建灵魂印记特效(玩家.transform);
        }

        // A follower that ignores parent scale gets the multiplier; otherwise localScale is set.
        // Either way 1 layer gives 1.0 and 3 layers give 1.2.
        var _跟随器 = 状态.标记特效 != null ? 状态.标记特效.GetComponent<忽略父级缩放跟随器>() : null;
        if (_跟随器 != null)
        {
            _跟随器.设置缩放倍率(0.9f + 状态.层数 * 0.1f);
        }
        else if (状态.标记特效 != null)
        {
            状态.标记特效.transform.localScale = Vector3.one * (0.9f + 状态.层数 * 0.1f);
        }

        // While a detonation is pending, more marks don't restart its countdown.
        if (状态.层数 >= 3 && !状态.待抽魂)
        {
            状态.待抽魂 = true;
            状态.抽魂倒计时 = _强化模式 ? 0.85f : 1.1f;
        }
    }

    private void 刷新灵魂印记()
    {
        if (_灵魂印记表.Count == 0) return;

        _待移除灵魂印记键缓存.Clear();
        foreach (var kv in _灵魂印记表)
        {
            灵魂印记状态 状态 = kv.Value;
            // States whose player is gone, dead or inactive lose their effect and are queued for
            // removal.
            if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0 || !状态.玩家.gameObject.activeInHierarchy)
            {
                清理灵魂印记(状态);
                _待移除灵魂印记键缓存.Add(kv.Key);
                continue;
            }

            状态.剩余时间 -= Time.deltaTime;

            if (状态.待抽魂)
            {
                状态.抽魂倒计时 -= Time.deltaTime;
                if (状态.抽魂倒计时 <= 0f)
                {
                    // After detonating, the state is emptied, so the check below sees 剩余时间 at 0
                    // with nothing pending and removes the entry in the same frame.
                    结算抽魂(状态);
                    清理灵魂印记(状态);
                    状态.待抽魂 = false;
                    状态.层数 = 0;
                    状态.剩余时间 = 0f;
                }
            }

            if (状态.剩余时间 <= 0f && !状态.待抽魂)
            {
                清理灵魂印记(状态);
                _待移除灵魂印记键缓存.Add(kv.Key);
            }
        }

        for (int i = 0; i < _待移除灵魂印记键缓存.Count; i++)
        {
            _灵魂印记表.Remove(_待移除灵魂印记键缓存[i]);
        }
    }

    private GameObject 创建灵魂印记特效(Transform 玩家)
    {
        if (玩家 == null) return null;

        GameObject 根 = new GameObject("虚空灵魂印记");
        // The effect is parented to the player with a 0.35 upward offset, so it follows them.
        // 应用忽略父级缩放 keeps it at unit scale.
        根.transform.SetParent(玩家, false);
        根.transform.localPosition = new Vector3(0f, 0.35f, 0f);
        特效屏蔽工具.标记为特效根(根);
        BOSS_VFX辅助.应用忽略父级缩放(根.transform, Vector3.one);

        var 外环 = BOSS_VFX辅助.创建2D粒子("外环", BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.45f, 0.15f, 1f, 0.22f), 0.18f, 根.transform, Vector3.zero, 14);
        var 核心 = BOSS_VFX辅助.创建2D粒子("核心", BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.8f, 0.55f, 1f, 0.95f), 0.07f, 根.transform, Vector3.zero, 15);
        // The looping yoyo pulse is linked to the root, so it is killed when the root is
        // destroyed.
        核心.transform.DOScale(0.22f, 0.4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetLink(根);

        return 根;
    }

    private void 结算抽魂(灵魂印记状态 状态)
    {
        if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0) return;

        // 强化模式 raises the detonation damage fraction from 0.18 to 0.24.
        int 伤害 = 计算机制伤害(状态.玩家, _强化模式 ? 0.24f : 0.18f, true);
        状态.玩家.扣除生命值(伤害, this);
        GamePlay.Instance?.发射飞字(状态.玩家.transform.position, 伤害数字.伤害类型.暴击, 伤害.ToString());
        播放特效(暗影特效预制体, 状态.玩家.transform.localPosition);

        // The heal is 45% of the damage, rounded, with a minimum of 1. For example, 200 damage
        // gives 90.
        播放抽魂粒子(状态.玩家.transform, Mathf.Max(1, Mathf.RoundToInt(伤害 * 0.45f)));

        累积灵魂之力();
    }

    private void 播放抽魂粒子(Transform 玩家, int 回复量)
    {
        if (玩家 == null || 回复量 <= 0) return;

        Transform 子弹层 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        GameObject 粒子根 = new GameObject("虚空抽魂粒子");
        // When there is no 子弹层 the parent is null, so the particle sits at the scene root.
        粒子根.transform.SetParent(子弹层, false);
        粒子根.transform.position = 玩家.position + Vector3.up * 0.5f;
        特效屏蔽工具.标记为特效根(粒子根);

        var 暗核 = BOSS_VFX辅助.创建2D粒子("核心", BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.85f, 0.65f, 1f, 1f), 0.18f, 粒子根.transform, Vector3.zero, 15);
        var 暗晕 = BOSS_VFX辅助.创建2D粒子("光晕", BOSS_VFX辅助.获取圆形精灵(),
            new Color(0.45f, 0.2f, 1f, 0.35f), 0.36f, 粒子根.transform, Vector3.zero, 14);

        // The heal is applied only when the particle reaches the boss after 0.42 s, so it follows
        // the boss's position at that moment.
        粒子根.transform.DOMove(transform.position + Vector3.up * 0.75f, 0.42f)
            .SetEase(Ease.InQuad)
            .SetLink(粒子根)
            .OnComplete(() =>
            {
                回复传奇BOSS固定值(回复量);
                播放特效(黑洞特效预制体 != null ? 黑洞特效预制体 : 暗影特效预制体, transform.localPosition);
                if (粒子根 != null) Destroy(粒子根);
            });

        暗核.transform.DOScale(0.08f, 0.42f).SetEase(Ease.InQuad).SetLink(粒子根);
        暗晕.transform.DOScale(0.1f, 0.42f).SetEase(Ease.InQuad).SetLink(粒子根);

        var 暗Sr = 暗核.GetComponent<SpriteRenderer>();
        if (暗Sr != null)
        {
            暗Sr.DOFade(0f, 0.42f).SetLink(粒子根);
        }

        var 晕Sr = 暗晕.GetComponent<SpriteRenderer>();
        if (晕Sr != null)
        {
            晕Sr.DOFade(0f, 0.42f).SetLink(粒子根);
        }

        // Destroys the particle after 1 second as a fallback in case the move never completes.
        Destroy(粒子根, 1f);
    }

    private void 清理灵魂印记(灵魂印记状态 状态)
    {
        if (状态 == null || 状态.标记特效 == null) return;
        // Kills tweens on the effect root before destroying it; the pulse on the child core is
        // linked to the root instead.
        状态.标记特效.transform.DOKill();
        Destroy(状态.标记特效);
        状态.标记特效 = null;
    }

    /// <summary>获取HP最低的存活玩家位置（局部坐标）</summary>
    private Vector3 获取最低血量玩家位置()
    {
        Transform playerLayer = 层级.Instance?.玩家层;
        // With no player layer or no players, the target falls back to the player centre.
        if (playerLayer == null || playerLayer.childCount == 0) return 获取玩家中心位置();

        float minRatio = float.MaxValue;
        Vector3 result = 获取玩家中心位置();

        foreach (Transform child in playerLayer)
        {
            character c = child.GetComponent<character>();
            // Players who can't act or have no max HP are skipped. If every player is skipped, the
            // centre position is returned.
            if (c == null || !c.允许行为 || c.true_maxHP <= 0) continue;
            float ratio = (float)c.true_hp / c.true_maxHP;
            // A strict comparison keeps the first player found when ratios tie.
            if (ratio < minRatio)
            {
                minRatio = ratio;
                result = child.localPosition;
            }
        }

        return result;
    }

    private void BOSS回复生命(float 百分比)
    {
        回复传奇BOSS生命(百分比);
    }

    private void 播放特效(GameObject 特效预制体, Vector3 局部位置)
    {
        播放传奇主题特效(特效预制体, 局部位置);
    }
}
