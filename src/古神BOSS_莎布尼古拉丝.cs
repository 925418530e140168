/*
 * Runs a boss that, whenever the base class asks for a special attack, picks one of six timed
 * skills with a single random roll. Each skill calls 开始技能, builds a DOTween Sequence of callbacks
 * and intervals that play effects, scale the boss, deal area or all-player damage and shake the
 * camera, and passes 结束技能 to the sequence's OnComplete. The stack field _千子层数 is shared state: the
 * finisher raises it, and most skills add it, times a per-skill step, to their damage coefficient,
 * so the fight escalates after each finisher. Sequences and tweens are linked to the GameObject,
 * so DOTween kills them when it is destroyed.
 */
using UnityEngine;
using System.Linq;
using DG.Tweening;

public class 古神BOSS_莎布尼古拉丝 : 古神BOSS基类
{
    [Header("莎布·尼古拉丝特效")]
    public GameObject 母巢特效;
    public GameObject 孢群特效;
    public GameObject 根须特效;
    public GameObject 腐败印记特效;
    public GameObject 黑暗能量特效;

    /// <summary>
    /// Finisher stack count. 千子圣餐 raises it with a cap of 12, and nothing in this class lowers it.
    /// Most skills add it, times a skill-specific step, to their damage coefficient, and 母巢脉动 also
    /// adds it to its heal.
    /// </summary>
    private int _千子层数 = 0;

    /// <summary>
    /// Runs the base setup first, then passes each of the five effect fields by ref with a resource
    /// name so the helper can assign it. The skills later hand these fields to 播放古神特效.
    /// </summary>
    public override void Start()
    {
        base.Start();
        BOSS_VFX辅助.自动绑定(ref 母巢特效, "LegendaryNightmareBloom");
        BOSS_VFX辅助.自动绑定(ref 孢群特效, "LegendarySpiderBloom");
        BOSS_VFX辅助.自动绑定(ref 根须特效, "LegendaryNightmareField");
        BOSS_VFX辅助.自动绑定(ref 腐败印记特效, "LegendaryBloodDebtSigil");
        BOSS_VFX辅助.自动绑定(ref 黑暗能量特效, "LegendaryVoidSoulRift");
    }

    private Vector3 玩家中心世界坐标()
    {
        // 获取玩家中心位置 is treated as a point local to the player layer, which the skills use for
        // damage and clamping. This lifts it to world space for the AffixVFXHelper calls, and
        // returns the raw value when the layer singleton or its player layer is missing.
        Vector3 center = 获取玩家中心位置();
        if (层级.Instance != null && 层级.Instance.玩家层 != null)
            return 层级.Instance.玩家层.TransformPoint(center);
        return center;
    }

    protected override void 播放技能预警()
    {
        Vector3 worldPos = transform.position;
        AffixVFXHelper.播放圆环扩散特效(worldPos, new Color(0.25f, 0.95f, 0.2f, 0.7f),
            new Color(0.1f, 0.5f, 0.1f, 0f), 0.15f, 1.1f, 0.65f, 28);
        AffixVFXHelper.播放闪光核心特效(worldPos, new Color(0.45f, 1f, 0.35f), 0.2f, 0.55f);
        播放古神特效(腐败印记特效, transform.localPosition, 0.38f, 0.5f);
        transform.DOScale(Vector3.one * 1.3f, 0.4f).SetEase(Ease.OutQuad).SetLink(gameObject);
        安全摄像机震动(0.06f, 攻击摄像机震动 * 0.35f, 10);
    }

    public override void 应用古神墓地运行时配置(int 难度索引)
    {
        base.应用古神墓地运行时配置(难度索引);
    }

    protected override void 执行特殊攻击()
    {
        // Returns without rolling while a skill is running, so a new sequence does not start over
        // one still playing.
        if (_正在施法) return;

        // A zero or negative max HP counts as full health, which avoids dividing by zero and keeps
        // the finisher from firing.
        float healthPercent = true_maxHP > 0 ? (float)true_hp / true_maxHP : 1f;
        float roll = Random.value;

        // 必杀：千子圣餐（25%血量以下+30%概率）
        if (healthPercent <= 0.25f && roll < 0.3f)
        {
            // One roll drives every branch. Below 25% health the finisher takes the whole [0, 0.3)
            // range, so 千子增殖 (roll < 0.2) cannot fire and 黑山羊奔涌 keeps only [0.3, 0.4). At 20%
            // health a roll of 0.25 casts the finisher and 0.35 casts the charge; above 25% each
            // of the five skills gets 20%.
            千子圣餐();
            return;
        }

        // 20% 软资源：千子增殖
        if (roll < 0.2f)
        {
            千子增殖();
            return;
        }

        // 20% 黑山羊奔涌
        if (roll < 0.4f)
        {
            黑山羊奔涌();
        }
        // 20% 星胎孢雨
        else if (roll < 0.6f)
        {
            星胎孢雨();
        }
        // 20% 母巢脉动
        else if (roll < 0.8f)
        {
            母巢脉动();
        }
        // 20% 根须合围
        else
        {
            根须合围();
        }
    }

    /// <summary>
    /// 黑山羊奔涌
    /// 母体现身 → 左右往返冲锋 ×3
    /// </summary>
    private void 黑山羊奔涌()
    {
        // Positions are computed once here from the player's current center, so the charges hit
        // where the player stood at cast time. Total length is 0.4 s plus three passes of 0.1 +
        // 0.28 + 0.2 s, about 2.14 s before 结束技能 runs.
        开始技能();
        Vector3 center = 获取玩家中心位置();
        玩家中心世界坐标();
        // Charge endpoints sit 3.5 units left and right of the player center, each clamped by
        // 限制古神位置, so a charge near an edge can be shorter than 7 units.
        Vector3 chargeLeft = 限制古神位置(center + Vector3.left * 3.5f);
        Vector3 chargeRight = 限制古神位置(center + Vector3.right * 3.5f);

        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放古神特效(母巢特效, transform.localPosition, 0.65f, 3f);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.35f, 1f, 0.42f, 0.7f),
                new Color(0.9f, 0.15f, 0.95f, 0f), 0.15f, 1.2f, 0.7f, 20);
            transform.DOScale(Vector3.one * 1.35f, 0.3f).SetEase(Ease.OutQuad).SetLink(gameObject);
        });
        seq.AppendInterval(0.4f);
        for (int i = 0; i < 3; i++)
        {
            // Even passes run left to right and odd ones right to left, giving left→right,
            // right→left, left→right.
            Vector3 from = i % 2 == 0 ? chargeLeft : chargeRight;
            Vector3 to = i % 2 == 0 ? chargeRight : chargeLeft;
            // Copies the counter because the lambdas run later; capturing i directly would make
            // every callback see its final value, 3.
            int idx = i;
            seq.AppendCallback(() =>
            {
                // Snaps to the pass's start point first, since the following DOLocalMove tweens
                // from wherever the transform currently is.
                transform.localPosition = from;
                触发古神攻击动画();
                播放古神特效(根须特效, from, 0.55f, 1.8f);
                AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.4f, 0.95f, 0.35f, 0.6f),
                    new Color(0.15f, 0.5f, 0.1f, 0f), 0.12f, 0.9f, 0.55f, 20);
            });
            seq.AppendInterval(0.1f);
            seq.Append(transform.DOLocalMove(to, 0.28f).SetEase(Ease.InOutQuad).SetLink(gameObject));
            seq.AppendCallback(() =>
            {
                Vector3 worldFrom = transform.position;
                // The trail starts at the midpoint between the current position and that position
                // pushed back by the whole charge delta, so it covers the tail end of the pass.
                Vector3 worldFromBefore = Vector3.Lerp(transform.position - (to - from), worldFrom, 0.5f);
                播放古神特效(腐败印记特效, to, 0.48f, 2f);
                播放轨迹特效(worldFromBefore, worldFrom, new Color(0.4f, 0.85f, 0.25f), 0.3f);
                播放地面残留(worldFrom, new Color(0.35f, 0.7f, 0.15f), 1.3f, 3f);
                AffixVFXHelper.播放圆环扩散特效(worldFrom, new Color(0.35f, 1f, 0.42f, 0.6f),
                    new Color(0.9f, 0.15f, 0.95f, 0f), 0.12f, 1.0f, 0.6f, 20);
                AffixVFXHelper.播放闪光核心特效(worldFrom, new Color(0.55f, 1f, 0.45f), 0.18f, 0.5f);
                // Damage lands at the pass's end point with radius 4.5, 5.1, then 5.7. The
                // coefficient is 0.5299 plus 0.02484 per stack, e.g. 0.5299 + 12 × 0.02484 =
                // 0.82798 at the cap.
                对范围玩家造成古神伤害(to, 4.5f + idx * 0.6f, 0.5299f + _千子层数 * 0.02484f, 4, 伤害数字.伤害类型.暴击);
                安全摄像机震动(0.2f + idx * 0.04f, 攻击摄像机震动 * (1.3f + idx * 0.25f), 22 + idx * 3);
            });
            seq.AppendInterval(0.2f);
        }
        seq.AppendCallback(() =>
        {
            // The finale overshoots to 1.5 scale and then returns to 1, replacing the 1.35 set at
            // the start. Its damage is centered on the boss itself with radius 5.5.
            transform.DOScale(Vector3.one * 1.5f, 0.2f).SetEase(Ease.OutQuad).SetLink(gameObject)
                .OnComplete(() => transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.InQuad).SetLink(gameObject));
            播放古神特效(母巢特效, transform.localPosition, 0.9f, 3.5f);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.35f, 1f, 0.42f, 0.75f),
                new Color(0.9f, 0.15f, 0.95f, 0f), 0.2f, 1.5f, 0.75f, 28);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.5f, 1f, 0.45f, 0.55f),
                new Color(0.2f, 0.7f, 0.2f, 0f), 0.15f, 1.1f, 0.6f, 20);
            AffixVFXHelper.播放闪光核心特效(transform.position, new Color(0.65f, 1f, 0.55f), 0.28f, 0.6f);
            对范围玩家造成古神伤害(transform.localPosition, 5.5f, 0.7452f + _千子层数 * 0.02981f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.35f, 攻击摄像机震动 * 2.8f, 32);
            安全传奇BOSS缩放晃动(Vector3.one * 0.25f, 0.28f, 10, 0.9f);
        });
        // 结束技能 is deferred to sequence completion so the casting state lasts for the whole
        // animation.
        seq.OnComplete(结束技能);
    }

    /// <summary>
    /// 星胎孢雨
    /// 母体拉伸 → 4个落点孢云依次砸落 → 母体收缩后全域爆发
    /// </summary>
    private void 星胎孢雨()
    {
        开始技能();
        Vector3 center = 获取玩家中心位置();
        // Both frames are captured at cast time: center feeds damage and clamping, and centerWorld
        // feeds the closing helper effects.
        Vector3 centerWorld = 玩家中心世界坐标();

        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放古神特效(母巢特效, transform.localPosition, 0.55f, 2.5f);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.9f, 0.15f, 0.95f, 0.65f),
                new Color(0.35f, 1f, 0.42f, 0f), 0.15f, 1.1f, 0.6f, 20);
            transform.DOScale(new Vector3(0.8f, 1.4f, 1f), 0.25f).SetEase(Ease.OutQuad).SetLink(gameObject)
                .OnComplete(() =>
                {
                    transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetLink(gameObject);
                });
        });
        seq.AppendInterval(0.35f);
        for (int i = 0; i < 4; i++)
        {
            float angle = (i * 90f + 45f) * Mathf.Deg2Rad;
            float dist = 2.5f + i * 0.5f;
            // Impact points sit at 45°, 135°, 225° and 315° around the player, 2.5, 3, 3.5 and 4
            // units out, with the vertical offset squashed by 0.4 into an ellipse. For i = 0 the
            // offset is about (1.77, 0.71).
            Vector3 landLocal = 限制古神位置(center + new Vector3(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist * 0.4f, 0f));
            // Damage and 播放古神特效 take the local point while the helper effects take world space, so
            // the point is converted through the parent when there is one.
            Vector3 landWorld = transform.parent != null ? transform.parent.TransformPoint(landLocal) : landLocal;
            seq.AppendCallback(() =>
            {
                // Serves as the telegraph: a flash 2.5 units above the impact and a trail down to
                // it, 0.25 s before the damage callback.
                Vector3 dmgWorld = landWorld + Vector3.up * 2.5f;
                AffixVFXHelper.播放闪光核心特效(dmgWorld, new Color(0.5f, 0.95f, 0.35f), 0.14f, 0.35f);
                播放轨迹特效(dmgWorld, landWorld, new Color(0.4f, 0.85f, 0.25f), 0.35f);
            });
            seq.AppendInterval(0.25f);
            seq.AppendCallback(() =>
            {
                播放古神特效(根须特效, landLocal, 0.32f, 1.4f);
                播放地面残留(landWorld, new Color(0.4f, 0.75f, 0.2f), 1f, 3f);
                AffixVFXHelper.播放圆环扩散特效(landWorld, new Color(0.35f, 1f, 0.42f, 0.6f),
                    new Color(0.9f, 0.15f, 0.95f, 0f), 0.1f, 0.85f, 0.55f, 20);
                AffixVFXHelper.播放闪光核心特效(landWorld, new Color(0.55f, 1f, 0.45f), 0.16f, 0.45f);
                对范围玩家造成古神伤害(landLocal, 2.8f, 0.4637f + _千子层数 * 0.01325f, 3, 伤害数字.伤害类型.暴击);
                安全摄像机震动(0.12f, 攻击摄像机震动 * 0.8f, 15);
            });
            seq.AppendInterval(0.15f);
        }
        seq.AppendCallback(() =>
        {
            触发古神攻击动画();
            transform.DOScale(Vector3.one * 0.7f, 0.15f).SetEase(Ease.InQuad).SetLink(gameObject)
                .OnComplete(() => transform.DOScale(Vector3.one * 1.35f, 0.25f).SetEase(Ease.OutBack).SetLink(gameObject));
            播放古神特效(母巢特效, transform.localPosition, 0.9f, 3.5f);
            AffixVFXHelper.播放圆环扩散特效(centerWorld, new Color(0.9f, 0.15f, 0.95f, 0.7f),
                new Color(0.35f, 1f, 0.42f, 0f), 0.2f, 1.4f, 0.7f, 28);
            AffixVFXHelper.播放圆环扩散特效(centerWorld, new Color(0.5f, 1f, 0.45f, 0.5f),
                new Color(0.2f, 0.7f, 0.2f, 0f), 0.15f, 0.95f, 0.55f, 20);
            AffixVFXHelper.播放闪光核心特效(centerWorld, new Color(0.65f, 1f, 0.55f), 0.24f, 0.55f);
            // The closing burst at the cast-time player center uses a flat 0.7949 coefficient that
            // does not grow with stacks, unlike the four impacts.
            对范围玩家造成古神伤害(center, 5.5f, 0.7949f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.35f, 攻击摄像机震动 * 2.8f, 32);
        });
        seq.OnComplete(结束技能);
    }

    /// <summary>
    /// 母巢脉动 - 传奇BOSS·母巢 纯防守牵制技
    /// 母体周期性压缩释放脉冲波 × 3
    /// </summary>
    private void 母巢脉动()
    {
        开始技能();
        // Pulses are centered on where the boss stood when the skill began. The position is
        // captured once and reused by all three pulses.
        var centerLocal = transform.localPosition;
        var centerWorld = transform.position;

        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放古神特效(母巢特效, centerLocal, 0.7f, 3.5f);
            AffixVFXHelper.播放圆环扩散特效(centerWorld, new Color(0.35f, 1f, 0.42f, 0.65f),
                new Color(0.9f, 0.15f, 0.95f, 0f), 0.15f, 1.1f, 0.65f, 20);
            transform.DOScale(new Vector3(1.2f, 0.7f, 1f), 0.2f).SetEase(Ease.OutBack).SetLink(gameObject)
                .OnComplete(() =>
                {
                    transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetLink(gameObject);
                });
        });
        seq.AppendInterval(0.4f);
        for (int p = 0; p < 3; p++)
        {
            int pulseIdx = p;
            // After the opening 0.4 s, each pulse waits 0.35 s, so pulses fire at about 0.75, 1.10
            // and 1.45 s.
            seq.AppendInterval(0.35f);
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                // The squeeze peaks at 1.2, 1.3, then 1.4 before settling at 1.35. The final
                // callback shrinks the boss to 0.8 and returns it to 1.
                transform.DOScale(Vector3.one * (1.2f + pulseIdx * 0.1f), 0.2f).SetEase(Ease.OutBack).SetLink(gameObject)
                    .OnComplete(() => transform.DOScale(Vector3.one * 1.35f, 0.22f).SetEase(Ease.InQuad).SetLink(gameObject));
                播放古神特效(母巢特效, centerLocal, 0.55f + pulseIdx * 0.06f, 2.5f);
                AffixVFXHelper.播放圆环扩散特效(centerWorld, new Color(0.35f, 1f, 0.42f, 0.55f),
                    new Color(0.9f, 0.15f, 0.95f, 0f), 0.12f + pulseIdx * 0.02f, 0.9f + pulseIdx * 0.15f, 0.6f, 20);
                AffixVFXHelper.播放圆环扩散特效(centerWorld, new Color(0.5f, 1f, 0.45f, 0.4f),
                    new Color(0.2f, 0.7f, 0.2f, 0f), 0.1f + pulseIdx * 0.015f, 0.65f + pulseIdx * 0.1f, 0.5f, 20);
                AffixVFXHelper.播放闪光核心特效(centerWorld, new Color(0.55f, 1f, 0.45f), 0.16f + pulseIdx * 0.01f, 0.5f);
                播放地面残留(centerWorld, new Color(0.3f, 0.6f, 0.15f), 0.8f + pulseIdx * 0.15f, 3f);
                // Hits all players regardless of distance. The coefficient climbs 0.02484 per
                // pulse and 0.01325 per stack, e.g. the third pulse at 0 stacks is 0.4637 +
                // 0.04968 = 0.51338.
                对全体玩家造成古神伤害(0.4637f + _千子层数 * 0.01325f + pulseIdx * 0.02484f);
                // Each pulse also heals the boss by 0.018 plus 0.001 per stack, so three pulses
                // add up to 0.054 at 0 stacks and 0.09 at 12.
                回复传奇BOSS生命(0.018f + _千子层数 * 0.001f, true);
                安全摄像机震动(0.18f + pulseIdx * 0.04f, 攻击摄像机震动 * (1.2f + pulseIdx * 0.25f), 20 + pulseIdx * 3);
            });
        }
        seq.AppendCallback(() =>
        {
            transform.DOScale(Vector3.one * 0.8f, 0.25f).SetEase(Ease.InQuad).SetLink(gameObject)
                .OnComplete(() => transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack).SetLink(gameObject));
        });
        seq.OnComplete(结束技能);
    }

    /// <summary>
    /// 根须合围 - 传奇BOSS·母巢
    /// 母体拉伸 → 四方向地面依次生长根须 → 收束爆发
    /// </summary>
    private void 根须合围()
    {
        开始技能();
        Vector3 center = 获取玩家中心位置();
        Vector3 centerWorld = 玩家中心世界坐标();

        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放古神特效(黑暗能量特效, transform.localPosition, 0.6f, 2.5f);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.35f, 1f, 0.42f, 0.55f),
                new Color(0.9f, 0.15f, 0.95f, 0f), 0.15f, 1f, 0.6f, 20);
            transform.DOScale(new Vector3(0.75f, 1.3f, 1f), 0.3f).SetEase(Ease.OutQuad).SetLink(gameObject);
        });
        seq.AppendInterval(0.35f);
        for (int w = 0; w < 4; w++)
        {
            float angle = (w * 90f + 45f) * Mathf.Deg2Rad;
            // Roots sit on the four diagonals around the cast-time player center. Their radius
            // shrinks 3.2, 2.9, 2.6, 2.3 while the damage radius grows 3, 3.4, 3.8, 4.2, closing
            // in on the player.
            float radius = 3.2f - w * 0.3f;
            Vector3 groundLocal = 限制古神位置(center + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius * 0.38f, 0f));
            Vector3 groundWorld = transform.parent != null ? transform.parent.TransformPoint(groundLocal) : groundLocal;
            int idx = w;
            seq.AppendCallback(() =>
            {
                播放古神特效(根须特效, groundLocal, 0.45f, 2f);
                AffixVFXHelper.播放圆环扩散特效(groundWorld, new Color(0.35f, 1f, 0.42f, 0.55f),
                    new Color(0.9f, 0.15f, 0.95f, 0f), 0.1f, 0.8f, 0.5f, 20);
                AffixVFXHelper.播放闪光核心特效(groundWorld, new Color(0.5f, 0.95f, 0.35f), 0.14f, 0.45f);
                播放地面残留(groundWorld, new Color(0.3f, 0.6f, 0.15f), 1f, 3f);
            });
            // The 0.15 s gap between the root visual and its damage callback is the only warning
            // each point gets.
            seq.AppendInterval(0.15f);
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                对范围玩家造成古神伤害(groundLocal, 3f + idx * 0.4f, 0.4968f + _千子层数 * 0.01325f, 3, 伤害数字.伤害类型.暴击);
                安全摄像机震动(0.12f, 攻击摄像机震动 * 0.9f, 16);
            });
            seq.AppendInterval(0.1f);
        }
        seq.AppendCallback(() =>
        {
            transform.DOScale(Vector3.one * 1.4f, 0.25f).SetEase(Ease.OutBack, 1.5f).SetLink(gameObject)
                .OnComplete(() => transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutQuad).SetLink(gameObject));
            播放古神特效(母巢特效, transform.localPosition, 0.85f, 3f);
            AffixVFXHelper.播放圆环扩散特效(centerWorld, new Color(0.9f, 0.15f, 0.95f, 0.65f),
                new Color(0.35f, 1f, 0.42f, 0f), 0.2f, 1.4f, 0.7f, 28);
            AffixVFXHelper.播放圆环扩散特效(centerWorld, new Color(0.35f, 1f, 0.42f, 0.5f),
                new Color(0.2f, 0.6f, 0.15f, 0f), 0.15f, 0.95f, 0.55f, 20);
            AffixVFXHelper.播放闪光核心特效(centerWorld, new Color(0.6f, 1f, 0.5f), 0.26f, 0.55f);
            // The closing burst hits radius 5.5 at the cast-time player center with 0.6955 plus
            // 0.02484 per stack.
            对范围玩家造成古神伤害(center, 5.5f, 0.6955f + _千子层数 * 0.02484f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.32f, 攻击摄像机震动 * 2.5f, 30);
        });
        seq.OnComplete(结束技能);
    }

    /// <summary>
    /// 千子增殖（常规技能，软资源）- 召唤4只莎布尼古拉丝复制体围攻玩家
    /// </summary>
    private void 千子增殖()
    {
        // This skill deals no damage itself; its pressure comes from four clones spawned 0.2 s
        // apart.
        开始技能();
        Vector3 center = 获取玩家中心位置();
        玩家中心世界坐标();

        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放古神特效(母巢特效, transform.localPosition, 0.8f, 3.5f);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.35f, 1f, 0.42f, 0.7f),
                new Color(0.9f, 0.15f, 0.95f, 0f), 0.2f, 1.3f, 0.7f, 20);
            AffixVFXHelper.播放闪光核心特效(transform.position, new Color(0.6f, 1f, 0.5f), 0.24f, 0.55f);
            transform.DOScale(Vector3.one * 1.5f, 0.35f).SetEase(Ease.OutElastic, 1.2f).SetLink(gameObject);
        });
        seq.AppendInterval(0.45f);
        for (int i = 0; i < 4; i++)
        {
            float angle = (i * 90f + 45f) * Mathf.Deg2Rad;
            float dist = 2.5f;
            // Spawn points use a fixed 2.5 distance on the four diagonals, with the vertical
            // offset squashed by 0.4. They are clamped like the other skills' points and then
            // converted to world space for the clone.
            Vector3 spawnLocal = 限制古神位置(center + new Vector3(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist * 0.4f, 0f));
            Vector3 spawnWorld = transform.parent != null ? transform.parent.TransformPoint(spawnLocal) : spawnLocal;
            seq.AppendCallback(() =>
            {
                创建复制体(spawnWorld);
                AffixVFXHelper.播放圆环扩散特效(spawnWorld, new Color(0.35f, 1f, 0.42f, 0.55f),
                    new Color(0.9f, 0.15f, 0.95f, 0f), 0.12f, 0.9f, 0.55f, 20);
                AffixVFXHelper.播放闪光核心特效(spawnWorld, new Color(0.55f, 1f, 0.45f), 0.18f, 0.45f);
                安全摄像机震动(0.08f, 攻击摄像机震动 * 0.5f, 12);
            });
            seq.AppendInterval(0.2f);
        }
        seq.AppendCallback(() =>
        {
            transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetLink(gameObject);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.35f, 1f, 0.42f, 0.5f),
                new Color(0.2f, 0.6f, 0.15f, 0f), 0.15f, 1f, 0.6f, 20);
        });
        seq.OnComplete(结束技能);
    }

    private void 创建复制体(Vector3 位置)
    {
        // Clones reuse the boss's current sprite, so without a SpriteRenderer no clone is made and
        // the summon plays only its effects.
        SpriteRenderer myRenderer = GetComponent<SpriteRenderer>();
        if (myRenderer == null) return;

        GameObject copyObj = new GameObject("莎布复制体");
        莎布复制体 clone = copyObj.AddComponent<莎布复制体>();
        // Clone stats scale by boss max HP over 50000, clamped to 0.3..1. At 20000 max HP the
        // ratio is 0.4, giving 800 HP, 32 minimum damage and 50 maximum damage, because 48 is
        // raised to the floor of 50.
        float copyHpRatio = Mathf.Clamp(true_maxHP / 50000f, 0.3f, 1f);
        clone.true_maxHP = Mathf.Max(500, Mathf.RoundToInt(2000 * copyHpRatio));
        clone.true_最小物理伤害 = Mathf.Max(30, Mathf.RoundToInt(80 * copyHpRatio));
        clone.true_最大物理伤害 = Mathf.Max(50, Mathf.RoundToInt(120 * copyHpRatio));
        clone.存活时间 = 12f;
        clone.初始化(myRenderer.sprite, 位置, 0.33f, new Color(0.7f, 1f, 0.65f));
    }

    /// <summary>
    /// 千子圣餐（必杀技）- 叠加千子层数
    /// 全体演出 → 4方向孢子汇聚 → 3轮脉冲爆发 → 母体膨胀后收束，全体伤害并回复生命
    /// </summary>
    private void 千子圣餐()
    {
        开始技能();
        // The stack is raised before any damage is queued, so the cast already uses the new count:
        // the first finisher hits at 1 stack, and from the twelfth cast on the count stays at 12.
        _千子层数 = Mathf.Min(_千子层数 + 1, 12);
        Vector3 center = 获取玩家中心位置();
        玩家中心世界坐标();

        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放极境史诗演出(获取显示名(), new Color(0.35f, 1f, 0.42f, 1f), new Color(0.9f, 0.15f, 0.95f, 1f), 1.6f, 0.55f);
        });
        seq.AppendInterval(0.3f);
        for (int i = 0; i < 4; i++)
        {
            // Works along the four axis directions (0°, 90°, 180°, 270°), with an outer point 4
            // units out and an inner one at 2, vertical offset halved. Each trail runs from outer
            // to inner so the spores appear to converge; this phase deals no damage.
            float angle = i * 90f * Mathf.Deg2Rad;
            float dist = 4f;
            Vector3 land = 限制古神位置(center + new Vector3(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist * 0.5f, 0f));
            Vector3 near = 限制古神位置(center + new Vector3(Mathf.Cos(angle) * 2f, Mathf.Sin(angle) * 2f * 0.5f, 0f));
            Vector3 landWorld = transform.parent != null ? transform.parent.TransformPoint(land) : land;
            Vector3 nearWorld = transform.parent != null ? transform.parent.TransformPoint(near) : near;
            seq.AppendCallback(() =>
            {
                AffixVFXHelper.播放圆环扩散特效(landWorld, new Color(0.35f, 1f, 0.42f, 0.55f),
                    new Color(0.9f, 0.15f, 0.95f, 0f), 0.12f, 0.9f, 0.55f, 20);
                AffixVFXHelper.播放闪光核心特效(landWorld, new Color(0.5f, 0.95f, 0.35f), 0.14f, 0.4f);
                播放轨迹特效(landWorld, nearWorld, new Color(0.4f, 0.85f, 0.25f), 0.25f);
            });
            seq.AppendInterval(0.1f);
            seq.AppendCallback(() => AffixVFXHelper.播放闪光核心特效(nearWorld, new Color(0.55f, 1f, 0.45f), 0.12f, 0.35f));
            seq.AppendInterval(0.05f);
        }
        seq.AppendInterval(0.2f);
        for (int burst = 0; burst < 3; burst++)
        {
            // Three bursts centered on the boss, 0.25 s apart, with radius 5.5, 6 and 6.5. The
            // coefficient is 0.6624, plus 0.02981 per stack, plus 0.0414 per burst.
            int idx = burst;
            seq.AppendInterval(0.25f);
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                float scaleVal = 1.25f + idx * 0.12f;
                transform.DOScale(Vector3.one * scaleVal, 0.18f).SetEase(Ease.OutQuad).SetLink(gameObject)
                    .OnComplete(() => transform.DOScale(Vector3.one * 0.9f, 0.14f).SetEase(Ease.InQuad).SetLink(gameObject));
                AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.9f, 0.15f, 0.95f, 0.55f),
                    new Color(0.35f, 1f, 0.42f, 0f), 0.15f + idx * 0.02f, 1f + idx * 0.15f, 0.6f, 20);
                AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.5f, 1f, 0.45f, 0.4f),
                    new Color(0.2f, 0.7f, 0.2f, 0f), 0.12f + idx * 0.015f, 0.75f + idx * 0.1f, 0.5f, 20);
                AffixVFXHelper.播放闪光核心特效(transform.position, new Color(0.6f, 1f, 0.5f), 0.18f + idx * 0.02f, 0.5f);
                对范围玩家造成古神伤害(transform.localPosition, 5.5f + idx * 0.5f, 0.6624f + _千子层数 * 0.02981f + idx * 0.0414f, 4, 伤害数字.伤害类型.暴击);
                安全摄像机震动(0.22f + idx * 0.05f, 攻击摄像机震动 * (1.8f + idx * 0.4f), 26 + idx * 4);
            });
        }
        seq.AppendCallback(() =>
        {
            // The scale chain 1.8 → 0.7 → 1 runs through nested OnComplete callbacks, so the boss
            // ends at normal size after the 0.9 left by the bursts.
            transform.DOScale(Vector3.one * 1.8f, 0.3f).SetEase(Ease.OutElastic, 1.5f).SetLink(gameObject)
                .OnComplete(() =>
                {
                    transform.DOScale(Vector3.one * 0.7f, 0.2f).SetEase(Ease.InQuad).SetLink(gameObject)
                        .OnComplete(() =>
                        {
                            transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetLink(gameObject);
                        });
                });
            AffixVFXHelper.播放末日审判特效(transform.position);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.9f, 0.15f, 0.95f, 0.8f),
                new Color(0.35f, 1f, 0.42f, 0f), 0.25f, 1.8f, 0.85f, 28);
            AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.5f, 1f, 0.45f, 0.65f),
                new Color(0.2f, 0.7f, 0.2f, 0f), 0.2f, 1.3f, 0.7f, 20);
            AffixVFXHelper.播放闪光核心特效(transform.position, new Color(0.75f, 1f, 0.65f), 0.4f, 0.7f);
            // The final all-player hit is 0.6624 plus 0.04968 per stack: 0.71208 at 1 stack and
            // 1.25856 at the cap of 12. A heal with argument 0.05 follows.
            对全体玩家造成古神伤害(0.6624f + _千子层数 * 0.04968f);
            回复传奇BOSS生命(0.05f, true);
            安全摄像机震动(0.5f, 攻击摄像机震动 * 4f, 42);
            安全传奇BOSS缩放晃动(Vector3.one * 0.35f, 0.35f, 14, 0.95f);
        });
        seq.OnComplete(结束技能);
    }
}
