/*
 * Runs a legendary boss whose special-attack hook picks one of six skill routines, weighted by its
 * current HP ratio. Each routine runs as a DOTween sequence between 技能前置准备 and 技能结束恢复, and the
 * _正在执行技能 flag keeps a second skill from starting while one is in progress. Update drives three
 * timers: the forest-domain heal ticks, the periodic raids in 是极境模式, and the spore-seed stacks on
 * players. Skills damage players in a radius and add seed stacks, tracked per player in _孢种表.
 * Three stacks schedule a bloom that damages the area around that player. Once _强化模式 is set, it
 * raises damage multipliers, hit counts and heal amounts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

// 恐怖小鹿 - 被遗忘的古树，原始森林的适应者
// 5个专属技能：鹿角冲撞、藤蔓缠绕、森林领域、孢子迸发、荆棘反击
// 狂暴机制：低血量时进入强化模式，伤害倍率提升
public class 传奇BOSS_恐怖小鹿 : 传奇BOSS基类
{
    [Header("恐怖小鹿专属")]
    public GameObject 藤蔓特效预制体;
    public GameObject 冲撞特效预制体;
    public GameObject 领域特效预制体;
    public GameObject 孢子特效预制体;
    public GameObject 预警圈特效预制体;

    // 新的特殊状态
    private bool _正在执行技能 = false;
    /// <summary>
    /// Latches on: set when a special attack sees HP at or below 30%, or when an extreme-mode raid
    /// sees HP at or below 55%.
    /// </summary>
    private bool _强化模式 = false;
    /// <summary>
    /// While active, Update counts _领域计时器 down and _回复计时器 up, healing _每秒回复百分比 per whole second.
    /// </summary>
    private bool _领域激活 = false;
    private float _领域计时器 = 0f;
    private float _回复计时器 = 0f;
    private float _每秒回复百分比 = 0f;
    /// <summary>
    /// A negative value means no raid is scheduled yet; 刷新极境疯狗压迫 then schedules the first one 3.5 s
    /// out.
    /// </summary>
    private float _极境疯狗下次突袭时间 = -1f;
    /// <summary>
    /// Keyed by each player's GetInstanceID, so repeated hits on one player update a single entry.
    /// </summary>
    private readonly Dictionary<int, 孢种状态> _孢种表 = new Dictionary<int, 孢种状态>();
    /// <summary>
    /// Keys are collected here and removed after the foreach, because a Dictionary cannot be
    /// changed while it is being enumerated.
    /// </summary>
    private readonly List<int> _待移除孢种键缓存 = new List<int>(8); // GC优化：避免每帧分配内存

    /// <summary>
    /// Seed state for one player: stacks clamped to 0–3, remaining time capped at 10 s, a
    /// pending-bloom flag with its countdown, and a marker object parented to the player.
    /// </summary>
    private class 孢种状态
    {
        public character 玩家;
        public int 层数;
        public float 剩余时间;
        public bool 待绽放;
        public float 绽放倒计时;
        public GameObject 标记特效;
    }

    public override void Start()
    {
        // The base Start runs first. The prefabs are then bound, and grounding may push the body
        // down as well as up.
        base.Start();
        BOSS_VFX辅助.自动绑定(ref 藤蔓特效预制体, "EntangleVineSimple");
        BOSS_VFX辅助.自动绑定(ref 冲撞特效预制体, "LegendaryNightmareBloom");
        BOSS_VFX辅助.自动绑定(ref 领域特效预制体, "LegendaryNightmareBloom");
        BOSS_VFX辅助.自动绑定(ref 孢子特效预制体, "LegendaryNightmareBloom");
        BOSS_VFX辅助.自动绑定(ref 预警圈特效预制体, "GlowZoneGreen");
        强制贴地(true);
    }

    protected override void 极境强化初始化()
    {
        极境狂暴频率加成 = 2.5f;
        极境复活次数上限 = 3;  // +3次复活
        // Sets the first raid 3.5 s after extreme-mode setup.
        _极境疯狗下次突袭时间 = Time.time + 3.5f;
    }

    public override void Update()
    {
        base.Update();
        // Grounding is skipped during a skill so dashes and hovers are not pulled back. Between
        // skills it only lifts the body (false forbids pushing down).
        if (!_正在执行技能)
        {
            强制贴地(false);
        }

        // 防卡住机制：更新领域计时器
        if (_领域激活)
        {
            _领域计时器 -= Time.deltaTime;
            // Subtracting 1 below keeps the leftover fraction, so heals stay at one per elapsed
            // second, with at most one heal per frame.
            _回复计时器 += Time.deltaTime;

            // 每秒回复HP
            if (_回复计时器 >= 1f)
            {
                _回复计时器 -= 1f;
                执行自我回复(_每秒回复百分比);
            }

            // 强制关闭领域（防止永久卡住）
            if (_领域计时器 <= 0f)
            {
                // The domain ends here unless a bloom has raised the timer in the meantime.
                _领域激活 = false;
            }
        }

        刷新极境疯狗压迫();
        刷新孢种状态();
    }

    protected override void 执行特殊攻击()
    {
        if (_正在执行技能)
        {
            return;
        }

        // A max HP of 0 or less gives a ratio of 0, which counts as the lowest-HP case. Example:
        // 30/200 = 0.15 qualifies for the ultimate.
        float 当前血量比例 = true_maxHP > 0 ? (float)true_hp / true_maxHP : 0f;
        float 随机 = UnityEngine.Random.value;

        if (当前血量比例 <= 0.3f && !_强化模式)
        {
            _强化模式 = true;
        }

        // 15%血量以下释放大招
        if (当前血量比例 <= 0.15f && 随机 < 0.06f)
        {
            // Needs HP ≤ 15% and a 6% roll. If the roll fails at low HP, control falls to the ≤
            // 50% table, because 0.15 is also ≤ 0.5.
            执行梦魇降临();
        }
        // 50%血量以下使用更激进的招式
        else if (当前血量比例 <= 0.5f)
        {
            // Cumulative thresholds give: domain 18%, charge 18%, vines 16%, spores 18%, thorns
            // 30%.
            if (随机 < 0.18f) 执行森林领域();
            else if (随机 < 0.36f) 执行鹿角冲撞();
            else if (随机 < 0.52f) 执行藤蔓缠绕();
            else if (随机 < 0.7f) 执行孢子迸发();
            else 执行荆棘反击();
        }
        // 正常状态
        else
        {
            // Cumulative thresholds give: charge 25%, vines 20%, domain 15%, spores 20%, thorns
            // 20%.
            if (随机 < 0.25f) 执行鹿角冲撞();
            else if (随机 < 0.45f) 执行藤蔓缠绕();
            else if (随机 < 0.6f) 执行森林领域();
            else if (随机 < 0.8f) 执行孢子迸发();
            else 执行荆棘反击();
        }
    }

    private void 技能前置准备()
    {
        // Killing leftover tweens on the transform stops an earlier move from fighting the new
        // skill's movement.
        DOTween.Kill(transform);
        状态 = 角色状态.攻击;
        _正在执行技能 = true;
        开始通用传奇技能演出();
    }

    private void 技能结束恢复()
    {
        // Clears the busy flag, returns to idle and allows a full grounding correction, including
        // pushing down.
        _正在执行技能 = false;
        状态 = 角色状态.闲置;
        结束通用传奇技能演出();
        强制贴地(true);
    }

    private void 强制贴地(bool 允许下压)
    {
        // If no bottom can be measured, no correction is made.
        if (!尝试获取主体底部Y(out float 当前底部Y)) return;

        float 倍率 = 设置?.场景缩放 ?? 1f;
        // The target is a bottom edge at -2.7 × scene scale.
        float 目标底部Y = -2.7f * 倍率;
        float 偏移 = 目标底部Y - 当前底部Y;
        if (Mathf.Abs(偏移) <= 0.001f) return;

        // When pushing down is not allowed, only upward (positive) offsets apply.
        if (!允许下压 && 偏移 < 0f) return;
        // Each call moves at most 0.5 units, so large gaps close over several frames. Example:
        // scale 1, bottom at -1.5 → offset -1.2 → one step of -0.5.
        偏移 = Mathf.Clamp(偏移, -0.5f, 0.5f);
        transform.position += new Vector3(0f, 偏移, 0f);
    }

    private bool 尝试获取主体底部Y(out float 底部Y)
    {
        底部Y = 0f;

        var 主碰撞体 = GetComponent<Collider2D>();
        // An enabled root collider is used even if it is a trigger.
        if (主碰撞体 != null && 主碰撞体.enabled)
        {
            底部Y = 主碰撞体.bounds.min.y;
            return true;
        }

        // The search includes inactive objects and takes the first enabled non-trigger collider
        // found.
        var 子碰撞体列表 = GetComponentsInChildren<Collider2D>(true);
        for (int i = 0; i < 子碰撞体列表.Length; i++)
        {
            var 碰撞体 = 子碰撞体列表[i];
            if (碰撞体 == null || !碰撞体.enabled || 碰撞体.isTrigger) continue;
            底部Y = 碰撞体.bounds.min.y;
            return true;
        }

        // The last fallback is the union of every SpriteRenderer's bounds; false is returned only
        // when there are none.
        var 渲染列表 = GetComponentsInChildren<SpriteRenderer>(true);
        if (渲染列表 == null || 渲染列表.Length == 0) return false;

        Bounds 总体范围 = 渲染列表[0].bounds;
        for (int i = 1; i < 渲染列表.Length; i++)
        {
            var 渲染器 = 渲染列表[i];
            if (渲染器 == null) continue;
            总体范围.Encapsulate(渲染器.bounds);
        }

        底部Y = 总体范围.min.y;
        return true;
    }

    private float 获取伤害倍率()
    {
        float 基础倍率 = _强化模式 ? 1.65f : 1.15f;
        // Normal 1.15, enhanced 1.65. Extreme mode multiplies these by 1.18 or 1.3, giving 1.357
        // or 2.145.
        return 基础倍率 * (是极境模式 ? (_强化模式 ? 1.3f : 1.18f) : 1f);
    }

    private void 刷新极境疯狗压迫()
    {
        // Raids fire only in extreme mode, outside another skill and while the boss is alive.
        if (!是极境模式 || _正在执行技能 || 状态 == 角色状态.死亡) return;
        if (_极境疯狗下次突袭时间 < 0f)
        {
            _极境疯狗下次突袭时间 = Time.time + 3.5f;
            return;
        }
        if (Time.time < _极境疯狗下次突袭时间) return;

        // Unlike 执行特殊攻击, a max HP of 0 or less counts here as full HP.
        float 当前血量比例 = true_maxHP > 0 ? (float)true_hp / true_maxHP : 1f;
        if (当前血量比例 <= 0.55f)
        {
            _强化模式 = true;
        }
        // The next raid comes after 3.05 s, or 2.15 s once HP is at or below 35%.
        _极境疯狗下次突袭时间 = Time.time + (当前血量比例 <= 0.35f ? 2.15f : 3.05f);

        float 随机 = UnityEngine.Random.value;
        // The raid skill is picked as charge 50%, spores 32%, vines 18%.
        if (随机 < 0.50f)
        {
            执行鹿角冲撞();
        }
        else if (随机 < 0.82f)
        {
            执行孢子迸发();
        }
        else
        {
            执行藤蔓缠绕();
        }
    }

    private void 执行鹿角冲撞()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;

        // 获取玩家位置
        Vector3 玩家位置 = 获取玩家中心位置();
        // A zero-length vector normalizes to zero, so when the player overlaps the boss the dash
        // falls back to the right.
        Vector3 冲刺方向 = (玩家位置 - transform.localPosition).normalized;
        if (冲刺方向.magnitude < 0.1f)
        {
            冲刺方向 = Vector3.right;
        }

        // The end point overshoots the player by 0.5 × scale along the dash, then is clamped.
        Vector3 冲刺终点 = 限制位置范围(玩家位置 + 冲刺方向 * 0.5f * 缩放值);
        // Example: normal mode gives 0.24 × 1.15 = 0.276.
        float 伤害 = 0.24f * 获取伤害倍率();

        播放特效(冲撞特效预制体, transform.localPosition);

        // 快速冲刺
        float 冲刺用时 = 是极境模式 ? 0.14f : 0.2f;
        DOTween.Sequence()
            .Append(transform.DOLocalMove(冲刺终点, 冲刺用时).SetEase(Ease.InQuart))
            .AppendCallback(() =>
            {
                设置朝向();
                播放攻击表现(true);
                安全摄像机震动(0.3f, 0.3f * 缩放值, 22);

                // 命中判定
                对范围内玩家造成伤害(冲刺终点, 3f * 缩放值, 伤害);
                // Adds one seed stack lasting 8 s within the same 3 × scale radius as the damage.
                对范围内玩家附加孢种(冲刺终点, 3f * 缩放值, 1, 8f);
                播放特效(冲撞特效预制体, 冲刺终点);

                // 击退效果
                击退范围内玩家(3f * 缩放值, 2.5f * 缩放值);

                if (是极境模式)
                {
                    // The second hit's damage lands at once at the clamped landing point, while
                    // the 0.12 s move toward it plays out.
                    Vector3 二段落点 = 限制位置范围(冲刺终点 + 冲刺方向 * 1.8f * 缩放值);
                    transform.DOLocalMove(二段落点, 0.12f).SetEase(Ease.InQuart);
                    对范围内玩家造成伤害(二段落点, 2.8f * 缩放值, 伤害 * 0.55f);
                }
            })
            .AppendInterval(是极境模式 ? 0.32f : 0.6f)
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }

    private void 执行藤蔓缠绕()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // Normal 5 or 8 vines; extreme 7 or 10; the larger number applies in enhanced mode.
        int 藤蔓次数 = 是极境模式 ? (_强化模式 ? 10 : 7) : (_强化模式 ? 8 : 5);
        float 单次伤害 = 0.16f * 获取伤害倍率();

        Sequence 缠绕序列 = DOTween.Sequence();

        // 蓄力
        缠绕序列.AppendCallback(() =>
        {
            transform.DOPunchScale(Vector3.one * 0.3f, 0.4f, 6, 0.8f);
        });

        // 召唤多条藤蔓
        for (int i = 0; i < 藤蔓次数; i++)
        {
            Vector3 藤蔓位置 = 限制位置范围(new Vector3(
                UnityEngine.Random.Range(-4.5f, 4.5f) * 缩放值,
                UnityEngine.Random.Range(-2.5f, 1.5f) * 缩放值,
                0f
            ));
            // A per-iteration copy, so each callback keeps its own position.
            Vector3 捕获位置 = 藤蔓位置;
            // Example: normal mode, i = 2 → warning at 0.75 s and strike at 1.75 s.
            float 出现时间 = 0.25f + i * (是极境模式 ? 0.17f : 0.25f);

            // 预警圈
            缠绕序列.InsertCallback(出现时间, () =>
            {
                播放特效(预警圈特效预制体, 捕获位置);
                // Falls back to the vine prefab if the spore prefab is unset.
                播放盘旋特效(孢子特效预制体 != null ? 孢子特效预制体 : 藤蔓特效预制体,
                    transform.localPosition + new Vector3(0f, 0.35f * 缩放值, 0f),
                    捕获位置, 0.58f, 1.15f * 缩放值, 0.17f, 2.5f, UnityEngine.Random.Range(420f, 720f));
            });

            // 藤蔓生长
            缠绕序列.InsertCallback(出现时间 + (是极境模式 ? 0.72f : 1f), () =>
            {
                播放攻击表现(true);
                安全摄像机震动(0.3f, 0.25f * 缩放值, 20);

                对范围内玩家造成伤害(捕获位置, 1.8f * 缩放值, 单次伤害);
                // Each vine hit adds one stack lasting 10 s.
                对范围内玩家附加孢种(捕获位置, 1.8f * 缩放值, 1, 10f);

                播放特效(藤蔓特效预制体, 捕获位置);
            });
        }

        // The end time is padded by the difference from the sequence's current duration, never
        // below 0. Example: normal mode with 5 vines → 0.25 + 1.25 + 1 + 0.35 = 2.85 s.
        float 总时长 = 0.25f + 藤蔓次数 * (是极境模式 ? 0.17f : 0.25f) + (是极境模式 ? 0.72f : 1f) + 0.35f;
        缠绕序列.AppendInterval(Mathf.Max(0f, 总时长 - 缠绕序列.Duration(false)))
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }

    private void 执行森林领域()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;

        // 激活持续回复效果
        _领域激活 = true;
        // Example: normal mode gives 10 s at 7% per second, about ten heals. The domain keeps
        // running after this 0.8 s animation, and casting it again resets all three values.
        _领域计时器 = 是极境模式 ? (_强化模式 ? 16f : 12f) : (_强化模式 ? 14f : 10f);
        _每秒回复百分比 = 是极境模式 ? (_强化模式 ? 0.13f : 0.10f) : (_强化模式 ? 0.10f : 0.07f);
        _回复计时器 = 0f;

        // 激活特效
        DOTween.Sequence()
            .AppendCallback(() =>
            {
                transform.DOPunchScale(Vector3.one * 0.3f, 0.5f, 8, 1f);
                安全摄像机震动(0.3f, 0.15f * 缩放值, 10);
                播放特效(领域特效预制体, transform.localPosition);
            })
            .AppendInterval(0.8f)
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }

    private void 执行孢子迸发()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // The spore burst centers on the player's clamped position, captured once at cast time.
        Vector3 中心 = 限制位置范围(获取玩家中心位置());
        float 单次伤害 = 0.12f * 获取伤害倍率();
        // The falling spores are effects only; the timed hits below deal the damage.
        int 额外坠落数 = 是极境模式 ? 8 : 5;

        Sequence 序列 = DOTween.Sequence();
        序列.Append(transform.DOLocalMove(中心, 0.4f).SetEase(Ease.OutQuart))
            .AppendCallback(() =>
            {
                触发通用攻击动画(true);
                // The spin is undone by resetting the rotation in the final hit.
                transform.DORotate(new Vector3(0f, 0f, 720f), 2f, RotateMode.FastBeyond360).SetEase(Ease.OutQuart);
                transform.DOPunchScale(Vector3.one * 0.4f, 2f, 10, 0.8f);
                安全摄像机震动(2f, 0.2f * 缩放值, 15);
                播放特效(孢子特效预制体, 中心);

                for (int i = 0; i < 额外坠落数; i++)
                {
                    Vector3 坠落位 = 中心 + new Vector3(
                        UnityEngine.Random.Range(-3.5f, 3.5f),
                        UnityEngine.Random.Range(-1.4f, 1.2f),
                        0f) * 缩放值;

                    播放坠落特效(孢子特效预制体, 限制位置范围(坠落位),
                        UnityEngine.Random.Range(2.2f, 3.8f) * 缩放值, UnityEngine.Random.Range(0.35f, 0.55f),
                        UnityEngine.Random.Range(-0.9f, 0.9f) * 缩放值, 0.17f, 2.5f);
                }
            })
            .AppendInterval(是极境模式 ? 0.32f : 0.5f)
            .AppendCallback(() =>
            {
                播放攻击表现(false);
                // Three identical pulses, each dealing 0.12 × multiplier within 3 × scale of the
                // center.
                对范围内玩家造成伤害(中心, 3f * 缩放值, 单次伤害);
                播放特效(孢子特效预制体, 中心);
            })
            .AppendInterval(是极境模式 ? 0.32f : 0.5f)
            .AppendCallback(() =>
            {
                播放攻击表现(false);
                对范围内玩家造成伤害(中心, 3f * 缩放值, 单次伤害);
                播放特效(孢子特效预制体, 中心);
            })
            .AppendInterval(是极境模式 ? 0.32f : 0.5f)
            .AppendCallback(() =>
            {
                播放攻击表现(false);
                对范围内玩家造成伤害(中心, 3f * 缩放值, 单次伤害);
                播放特效(孢子特效预制体, 中心);
            })
            .AppendInterval(是极境模式 ? 0.32f : 0.5f)
            .AppendCallback(() =>
            {
                transform.rotation = Quaternion.identity;
                播放攻击表现(true);
                安全摄像机震动(0.5f, 0.4f * 缩放值, 25);

                // The wider final burst adds two stacks for 12 s, but 附加孢种 caps the time at 10 s.
                对范围内玩家造成伤害(中心, 4.5f * 缩放值, 0.18f * 获取伤害倍率());
                对范围内玩家附加孢种(中心, 4.5f * 缩放值, 2, 12f);
                播放特效(领域特效预制体, 中心);

                // Heals 9% or 13% normally, 12% or 16% in extreme mode.
                执行自我回复(是极境模式 ? (_强化模式 ? 0.16f : 0.12f) : (_强化模式 ? 0.13f : 0.09f));
            })
            .AppendInterval(是极境模式 ? 0.25f : 0.5f)
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }

    private void 执行荆棘反击()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // Example: normal mode gives 0.32 × 1.15 = 0.368, applied full-screen after the wind-up.
        float 伤害 = 0.32f * 获取伤害倍率();

        // 荆棘护盾特效
        DOTween.Sequence()
            .AppendCallback(() =>
            {
                transform.DOPunchScale(new Vector3(-0.2f, 0.4f, 0f), 1.5f, 5, 0.6f);
                安全摄像机震动(1.5f, 0.12f * 缩放值, 8);
                播放特效(藤蔓特效预制体, transform.localPosition);
            })
            .AppendInterval(是极境模式 ? 0.9f : 1.5f)
            .AppendCallback(() =>
            {
                播放攻击表现(true);
                安全摄像机震动(0.6f, 0.5f * 缩放值, 30);

                // 对全屏玩家造成伤害
                执行全屏伤害(伤害);

                播放特效(领域特效预制体, transform.localPosition);

                // 反击后恢复少量生命
                执行自我回复(是极境模式 ? (_强化模式 ? 0.24f : 0.17f) : (_强化模式 ? 0.18f : 0.12f));
            })
            .AppendInterval(是极境模式 ? 0.35f : 0.8f)
            .OnComplete(() =>
            {
                技能结束恢复();
            });
    }

    private void 执行梦魇降临()
    {
        技能前置准备();

        float 缩放值 = 设置?.场景缩放 ?? 1f;

        Vector3 玩家位置 = 获取玩家中心位置();
        // Hovers 4 × scale above the player position captured at cast time.
        Vector3 目标悬停位 = 限制位置范围(new Vector3(玩家位置.x, 玩家位置.y + 4f * 缩放值, 0f));

        // 蓄力
        DOTween.Sequence()
            .Append(transform.DOLocalMove(目标悬停位, 0.8f).SetEase(Ease.OutQuart))
            .AppendCallback(() =>
            {
                触发通用攻击动画(true);
                transform.DOPunchScale(Vector3.one * 0.5f, 2.5f, 8, 1f);
                transform.DOShakeRotation(2.5f, 20f, 15, 90f);
                安全摄像机震动(2.5f, 0.2f * 缩放值, 12);
                播放特效(领域特效预制体, transform.localPosition);

                for (int i = 0; i < 8; i++)
                {
                    Vector3 坠落位 = 玩家位置 + new Vector3(
                        UnityEngine.Random.Range(-4.2f, 4.2f),
                        UnityEngine.Random.Range(-1.9f, 1.6f),
                        0f) * 缩放值;

                    播放坠落特效(孢子特效预制体 != null ? 孢子特效预制体 : 领域特效预制体,
                        限制位置范围(坠落位),
                        UnityEngine.Random.Range(2.6f, 4.4f) * 缩放值, UnityEngine.Random.Range(0.32f, 0.52f),
                        UnityEngine.Random.Range(-1f, 1f) * 缩放值, 0.17f, 2.5f);
                }
            })
            .AppendInterval(2.5f)
            .AppendCallback(() =>
            {
                transform.rotation = Quaternion.identity;
                播放攻击表现(true);
                安全摄像机震动(1f, 0.7f * 缩放值, 35);

                // 全屏大伤害
                执行全屏伤害(_强化模式 ? 0.6f : 0.48f);

                执行击飞效果();

                播放特效(藤蔓特效预制体, transform.localPosition);
                播放特效(领域特效预制体, 获取玩家中心位置());

                // 恢复生命
                执行自我回复(_强化模式 ? 0.28f : 0.2f);
            })
            .AppendInterval(0.5f)
            .AppendCallback(() =>
            {
                // The return point uses the player position from cast time and keeps the boss's
                // current y; grounding follows when the move finishes.
                Vector3 目标位 = 玩家位置 + Vector3.right * 1.5f * 缩放值;
                Vector3 归位点 = 限制位置范围(目标位);
                transform.DOLocalMove(new Vector3(归位点.x, transform.localPosition.y, 归位点.z), 0.6f)
                    .SetEase(Ease.InQuart)
                    .OnComplete(() => 强制贴地(true));
            })
            .AppendInterval(3.5f)
            .OnComplete(() =>
            {
                // The whole ultimate takes about 0.8 + 2.5 + 0.5 + 3.5 = 7.3 s before the busy
                // flag clears.
                技能结束恢复();
            });
    }

    private void 执行自我回复(float 回复百分比)
    {
        回复传奇BOSS生命(回复百分比, true);
    }

    // 对范围内玩家造成伤害（使用AOE辅助类）
    private void 对范围内玩家造成伤害(Vector3 中心, float 半径, float 伤害百分比)
    {
        var 目标 = 选择AOE目标_范围(中心, 半径, 3);
        foreach (var 玩家 in 目标)
        {
            // Null entries are skipped; each hit shows its integer damage as a crit-style floating
            // number.
            if (玩家 == null) continue;
            int 伤害 = 计算机制伤害(玩家, 伤害百分比, true, 0.03f);
            玩家.扣除生命值(伤害, this);
            GamePlay.Instance.发射飞字(玩家.transform.position, 伤害数字.伤害类型.暴击, 伤害.ToString());
        }
    }

    private void 对范围内玩家附加孢种(Vector3 中心, float 半径, int 层数, float 持续时间)
    {
        var 玩家层 = 层级.Instance?.玩家层;
        if (玩家层 == null) return;

        // Walks the children of 玩家层 and compares local positions against the center; dead players
        // are skipped.
        foreach (Transform 单位 in 玩家层)
        {
            if (Vector3.Distance(单位.localPosition, 中心) > 半径) continue;

            var 玩家 = 单位.GetComponent<character>();
            if (玩家 == null || 玩家.true_hp <= 0) continue;

            附加孢种(玩家, 层数, 持续时间);
        }
    }

    private void 附加孢种(character 玩家, int 层数, float 持续时间)
    {
        if (玩家 == null || 玩家.true_hp <= 0) return;

        int instanceId = 玩家.GetInstanceID();
        if (!_孢种表.TryGetValue(instanceId, out var 状态))
        {
            状态 = new 孢种状态
            {
                玩家 = 玩家
            };
            _孢种表[instanceId] = 状态;
        }

        // Example: 2 stacks + 2 → 3. Remaining 4 s with a new 12 s → 10 s, since the longer time
        // wins but is capped.
        状态.层数 = Mathf.Clamp(状态.层数 + 层数, 0, 3);
        状态.剩余时间 = Mathf.Min(Mathf.Max(状态.剩余时间, 持续时间), 10f);

        // The marker is made once per entry and only resized after that.
        if (状态.标记特效 == null)
        {
            状态.标记特效 = 创建孢种标记(玩家.transform);
        }

        // 优化：使用忽略父级缩放跟随器快速缩放（替代Destroy + Create）
        var follower = 状态.标记特效 != null ? 状态.标记特效.GetComponent<忽略父级缩放跟随器>() : null;
        if (follower != null)
        {
            // Scale is 0.9 + 0.1 × stacks: 1 stack → 1.0, 3 stacks → 1.2.
            follower.设置缩放倍率(0.9f + 状态.层数 * 0.1f);
        }
        else if (状态.标记特效 != null)
        {
            // 降级方案：如果没有follower，直接缩放特效本体
            状态.标记特效.transform.localScale = Vector3.one * (0.9f + 状态.层数 * 0.1f);
        }

        // Reaching 3 stacks arms the bloom once; more stacks do not restart the countdown.
        if (状态.层数 >= 3 && !状态.待绽放)
        {
            状态.待绽放 = true;
            状态.绽放倒计时 = _强化模式 ? 0.85f : 1.15f;
        }
    }

    private void 刷新孢种状态()
    {
        if (_孢种表.Count == 0) return;

        _待移除孢种键缓存.Clear(); // GC优化：复用List而非每帧分配new
        foreach (var kv in _孢种表)
        {
            var 状态 = kv.Value;
            // Entries whose player is gone, dead or inactive are cleared and queued for removal.
            if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0 || !状态.玩家.gameObject.activeInHierarchy)
            {
                清理孢种标记(状态);
                _待移除孢种键缓存.Add(kv.Key);
                continue;
            }

            // Time keeps falling during a pending bloom, but the entry is not removed until the
            // bloom resolves.
            状态.剩余时间 -= Time.deltaTime;

            if (状态.待绽放)
            {
                状态.绽放倒计时 -= Time.deltaTime;
                if (状态.绽放倒计时 <= 0f)
                {
                    结算孢种绽放(状态);
                    清理孢种标记(状态);
                    状态.待绽放 = false;
                    // After a bloom, remaining time is 0, so the check below removes the entry in
                    // the same frame.
                    状态.层数 = 0;
                    状态.剩余时间 = 0f;
                }
            }

            if (状态.剩余时间 <= 0f && !状态.待绽放)
            {
                清理孢种标记(状态);
                _待移除孢种键缓存.Add(kv.Key);
            }
        }

        for (int i = 0; i < _待移除孢种键缓存.Count; i++)
        {
            _孢种表.Remove(_待移除孢种键缓存[i]);
        }
    }

    private GameObject 创建孢种标记(Transform 玩家)
    {
        if (玩家 == null) return null;

        var 标记 = new GameObject("小鹿孢种标记");
        // Parented without keeping world position, so the marker sits 0.35 local units above the
        // player's pivot.
        标记.transform.SetParent(玩家, false);
        标记.transform.localPosition = new Vector3(0f, 0.35f, 0f);
        特效屏蔽工具.标记为特效根(标记);
        // 优化：消除所有已知父级缩放
        BOSS_VFX辅助.应用忽略父级缩放(标记.transform, Vector3.one);

        BOSS_VFX辅助.创建2D粒子("外圈", BOSS_VFX辅助.获取圆形精灵(), new Color(0.45f, 1f, 0.35f, 0.18f), 0.17f, 标记.transform, Vector3.zero, 14);
        var 内核 = BOSS_VFX辅助.创建2D粒子("核心", BOSS_VFX辅助.获取圆形精灵(), new Color(0.75f, 1f, 0.55f, 0.95f), 0.07f, 标记.transform, Vector3.zero, 15);
        // The core pulses between 0.07 and 0.21 forever; SetLink ties this tween's lifetime to the
        // marker.
        内核.transform.DOScale(0.21f, 0.45f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetLink(标记);

        return 标记;
    }

    private void 结算孢种绽放(孢种状态 状态)
    {
        if (状态 == null || 状态.玩家 == null || 状态.玩家.true_hp <= 0) return;

        Vector3 位置 = 状态.玩家.transform.localPosition;
        float 缩放值 = 设置?.场景缩放 ?? 1f;

        播放特效(孢子特效预制体, 位置);
        播放特效(领域特效预制体, 位置);
        // Damages everyone within 2.6 × scale of the bloomed player, including that player.
        对范围内玩家造成伤害(位置, 2.6f * 缩放值, _强化模式 ? 0.24f : 0.18f);

        if (_领域激活)
        {
            // A bloom keeps an active domain alive for at least 2.5 s, or 4 s in enhanced mode.
            _领域计时器 = Mathf.Max(_领域计时器, _强化模式 ? 4f : 2.5f);
        }
    }

    private void 清理孢种标记(孢种状态 状态)
    {
        if (状态 == null || 状态.标记特效 == null) return;
        // Tweens on the marker root are killed before the object is destroyed.
        DOTween.Kill(状态.标记特效.transform);
        Destroy(状态.标记特效);
        状态.标记特效 = null;
    }

    private void 击退范围内玩家(float 范围, float 击退距离)
    {
        var 玩家 = 层级.Instance?.玩家层;
        if (玩家 == null) return;

        foreach (Transform 单位 in 玩家)
        {
            // Distance and push direction are measured from the boss's current local position;
            // overlapping units are pushed to the right.
            if (Vector3.Distance(单位.localPosition, transform.localPosition) > 范围) continue;

            Vector3 方向 = (单位.localPosition - transform.localPosition).normalized;
            if (方向.magnitude < 0.1f) 方向 = Vector3.right;

            Vector3 击退位置 = 限制位置范围(单位.localPosition + 方向 * 击退距离);
            单位.DOLocalMove(击退位置, 0.3f).SetEase(Ease.OutQuart);
        }
    }

    // 播放特效
    private void 播放特效(GameObject 特效预制体, Vector3 局部位置)
    {
        // All effects here share the same two numeric arguments.
        播放传奇主题特效(特效预制体, 局部位置, 0.2f, 2.5f);
    }

    public override void OnDestroy()
    {
        // Destroys every player's marker before the base teardown.
        foreach (var kv in _孢种表)
        {
            清理孢种标记(kv.Value);
        }
        _孢种表.Clear();
        _待移除孢种键缓存.Clear(); // GC优化：清理复用List
        base.OnDestroy();
    }
}
