/*
 * Drives one boss's special attacks. 执行特殊攻击 uses the HP ratio and one random roll to pick one of
 * five skills. Each skill builds a DOTween Sequence of callbacks and intervals that squash, move,
 * rotate and fade the boss, spawn effects around the player center, and apply area or all-player
 * damage. Every skill calls 开始技能 at once and gives 结束技能 to the sequence's OnComplete, and 执行特殊攻击
 * returns early while _正在施法 is set. _門层数 is the only state carried between casts: 时间封锁 and 万门归一
 * raise it, and several damage formulas add a per-layer bonus from it.
 */
using DG.Tweening;
using UnityEngine;

public class 古神BOSS_犹格索托斯 : 古神BOSS基类
{
    [Header("犹格·索托斯特效")]
    public GameObject 星门特效;
    public GameObject 门钥特效;
    public GameObject 时空裂隙特效;
    public GameObject 传送门阵特效;
    public GameObject 宇宙能量特效;

    /// <summary>
    /// Gate layer count, starting at 0. 门层递增 caps it at 10, and several damage ratios add a
    /// per-layer bonus from it.
    /// </summary>
    private int _门层数 = 0;

    /// <summary>
    /// Runs base.Start first, then passes each of the five effect fields by ref to BOSS_VFX辅助.自动绑定
    /// with a name string. Unity calls Start before the first Update, so the fields are bound
    /// before any effect call reads them.
    /// </summary>
    public override void Start()
    {
        base.Start();
        BOSS_VFX辅助.自动绑定(ref 星门特效, "LegendaryVoidShardWheel");
        BOSS_VFX辅助.自动绑定(ref 门钥特效, "ChargeSphereBlue");
        BOSS_VFX辅助.自动绑定(ref 时空裂隙特效, "LegendaryVoidSoulRift");
        BOSS_VFX辅助.自动绑定(ref 传送门阵特效, "BlackHolePurple");
        BOSS_VFX辅助.自动绑定(ref 宇宙能量特效, "LightningStrikeBlue");
    }

    protected override void 播放技能预警()
    {
        AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.2f, 0.7f, 1f, 0.55f), new Color(0.1f, 0.3f, 0.6f, 0f), 0.10f, 0.7f, 0.45f, 28);
        AffixVFXHelper.播放闪光核心特效(transform.position, new Color(0.3f, 0.85f, 1f), 0.2f, 0.5f);
        播放古神特效(时空裂隙特效, transform.position, 0.33f, 0.5f);
        播放古神特效(星门特效, transform.position, 0.26f, 0.4f);

        // The fade uses 4 Yoyo loops, an even count, so alpha ends back at its starting value
        // after 4 × 0.08 = 0.32 s. The scale pulse likewise goes to 1.15 and back to 1 in 0.27 s.
        var sr = GetComponent<SpriteRenderer>();
        if (sr != null) sr.DOFade(0.15f, 0.08f).SetLoops(4, LoopType.Yoyo).SetLink(gameObject);
        transform.DOScale(Vector3.one * 1.15f, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject)
            .OnComplete(() => { transform.DOScale(Vector3.one, 0.12f).SetEase(Ease.InQuad).SetLink(gameObject); });
        // Three key/gate pairs sit about 120° apart with ±15° jitter on an ellipse 0.8 wide and
        // 0.4 tall, because the 0.5 factor flattens y. For example, i = 1 with no jitter gives
        // 120° and an offset of (−0.4, 0.35). These offsets are added to localPosition, while the
        // effects above use world position.
        for (int i = 0; i < 3; i++)
        {
            float angle = (i * 120f + Random.Range(-15f, 15f)) * Mathf.Deg2Rad;
            Vector3 pos = transform.localPosition + new Vector3(Mathf.Cos(angle) * 0.8f, Mathf.Sin(angle) * 0.8f * 0.5f, 0f);
            播放古神特效(门钥特效, pos, 0.32f, 0.6f);
            播放古神特效(星门特效, pos, 0.26f, 0.5f);
        }
        播放地面残留(transform.position, new Color(0.15f, 0.4f, 0.75f), 0.8f, 2.0f);
        安全摄像机震动(0.06f, 攻击摄像机震动 * 0.35f, 10);
    }

    /// <summary>
    /// Leaves two effects at one spot: the key effect for the full duration and the portal-array
    /// effect for 60% of it, so a duration of 0.4 gives 0.24 s. Callers mostly pass the spot the
    /// boss has just left.
    /// </summary>
    private void 生成残影(Vector3 localPos, float delay, float duration)
    {
        播放古神特效(门钥特效, localPos, 0.27f, duration);
        播放古神特效(传送门阵特效, localPos, 0.22f, duration * 0.6f);
    }

    // ==================== 运行时配置 ====================
    public override void 应用古神墓地运行时配置(int 难度索引)
    {
        // The difficulty index goes straight to the base implementation, and this class adds
        // nothing of its own.
        base.应用古神墓地运行时配置(难度索引);
    }

    // ==================== 技能执行 ====================
    protected override void 执行特殊攻击()
    {
        // One roll drives every branch, so the thresholds below are cumulative ranges of the same
        // value.
        if (_正在施法) return;
        // A non-positive true_maxHP falls back to a ratio of 1. This avoids dividing by zero and
        // keeps the low-HP branch closed.
        float hpRatio = true_maxHP > 0 ? (float)true_hp / true_maxHP : 1f;
        float roll = Random.value;

        // Above 30% HP the odds are 24% 门之钥, 26% 三重门环, 26% 星门穿刺 and 24% 时间封锁. At or below 30% HP,
        // rolls under 0.34 go to 万门归一. In that case 门之钥 is never chosen and 三重门环 drops to 16%
        // (rolls from 0.34 to 0.50).
        if (hpRatio <= 0.30f && roll < 0.34f) { 万门归一(); return; }
        if (roll < 0.24f) { this.门之钥(); return; }
        if (roll < 0.50f) { 三重门环(); return; }
        if (roll < 0.76f) { 星门穿刺(); return; }
        { 时间封锁(); return; }
    }

    private void 门之钥()
    {
        // The player center and the three gates are fixed once, when the skill starts, and every
        // later hit uses these captured values even if players move. Gate A is 3.4 left of the
        // center, B is 3.4 right and C is 1.2 above, each passed through 限制古神位置.
        开始技能();
        Vector3 center = 获取玩家中心位置();
        Vector3 start = transform.localPosition;
        Vector3 gateA = 限制古神位置(center + Vector3.left * 3.4f);
        Vector3 gateB = 限制古神位置(center + Vector3.right * 3.4f);
        Vector3 gateC = 限制古神位置(center + Vector3.up * 1.2f);

        // SetLink ties the sequence to this GameObject, so DOTween kills it if the object is
        // destroyed. A killed tween does not run OnComplete, so 结束技能 is not reached in that case.
        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放古神特效(门钥特效, gateA, 0.81f, 2.5f);
            播放古神特效(门钥特效, gateB, 0.81f, 2.5f);
            播放古神特效(传送门阵特效, gateC, 0.68f, 2.2f);
            AffixVFXHelper.播放圆环扩散特效(transform.localPosition, new Color(0.3f, 0.85f, 1f, 0.5f), new Color(1f, 0.92f, 0.4f, 0f), 0.15f, 0.75f, 0.50f, 20);
            AffixVFXHelper.播放闪光核心特效(transform.localPosition, new Color(0.3f, 0.85f, 1f), 0.18f, 0.45f);
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(0.08f, 0.12f).SetLink(gameObject);
            transform.DOScale(new Vector3(1.5f, 0.3f, 1f), 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject);
        });
        // The 0.25 s pause lets the opening gates show before the first dash.
        seq.AppendInterval(0.25f);

        // 播放轨迹特效 runs while the sequence is being built, not inside a callback, so all three
        // trails start the moment the skill begins rather than at each dash.
        播放轨迹特效(start, gateA, new Color(0.3f, 0.6f, 1f), 0.25f);
        // The boss dashes to A, then C, then B. Each hop takes 0.08–0.1 s, and the callback right
        // after it lands that hit.
        seq.Append(transform.DOLocalMove(gateA, 0.08f).SetEase(Ease.OutQuart).SetLink(gameObject));
        seq.AppendCallback(() =>
        {
            // Alpha returns to 1 on arrival, undoing the fade to 0.08 from the step before.
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(1f, 0.06f).SetLink(gameObject);
            生成残影(start, 0f, 0.4f);
            触发古神攻击动画();
            播放古神特效(时空裂隙特效, center, 0.62f, 2.5f);
            播放古神特效(星门特效, gateA, 0.36f, 1.8f);
            AffixVFXHelper.播放时间裂缝特效(center);
            AffixVFXHelper.播放圆环扩散特效(gateA, new Color(0.3f, 0.85f, 1f, 0.4f), new Color(1f, 0.92f, 0.4f, 0f), 0.12f, 0.6f, 0.40f, 20);
            AffixVFXHelper.播放闪光核心特效(center, new Color(0.3f, 0.85f, 1f), 0.16f, 0.4f);
            播放地面残留(center, new Color(0.15f, 0.4f, 0.75f), 1.2f, 3f);
            transform.DOScale(new Vector3(0.6f, 1.4f, 1f), 0.08f).SetEase(Ease.OutQuad).SetLink(gameObject)
                .OnComplete(() => { transform.DOScale(new Vector3(1.3f, 0.4f, 1f), 0.1f).SetEase(Ease.InQuad).SetLink(gameObject); });
            // Each of the three gate hits strikes around the captured player center, not the gate
            // the boss stands at. The radius grows 3.8, 4.1, 4.5 while the ratio goes 0.468,
            // 0.437, 0.541.
            对范围玩家造成古神伤害(center, 3.8f, 0.468f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.18f, 攻击摄像机震动 * 1.3f, 22);
        });
        seq.AppendInterval(0.12f);
        // Fading to 0.08 just before each dash hides the boss while it crosses to the next gate.
        seq.AppendCallback(() => { var sr = GetComponent<SpriteRenderer>(); if (sr != null) sr.DOFade(0.08f, 0.06f).SetLink(gameObject); });
        播放轨迹特效(gateA, gateC, new Color(0.3f, 0.6f, 1f), 0.25f);
        seq.Append(transform.DOLocalMove(gateC, 0.1f).SetEase(Ease.InOutSine).SetLink(gameObject));
        seq.AppendCallback(() =>
        {
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(1f, 0.05f).SetLink(gameObject);
            生成残影(gateA, 0f, 0.35f);
            触发古神攻击动画();
            播放古神特效(宇宙能量特效, gateC, 0.6f, 2.2f);
            播放古神特效(传送门阵特效, center, 0.58f, 1.8f);
            AffixVFXHelper.播放圆环扩散特效(gateC, new Color(1f, 0.92f, 0.4f, 0.4f), new Color(0.3f, 0.85f, 1f, 0f), 0.12f, 0.55f, 0.40f, 20);
            AffixVFXHelper.播放闪光核心特效(gateC, new Color(1f, 0.92f, 0.4f), 0.14f, 0.35f);
            transform.DOScale(new Vector3(0.5f, 1.6f, 1f), 0.08f).SetEase(Ease.OutQuad).SetLink(gameObject)
                .OnComplete(() => { transform.DOScale(new Vector3(1.3f, 0.4f, 1f), 0.1f).SetEase(Ease.InQuad).SetLink(gameObject); });
            对范围玩家造成古神伤害(center, 4.1f, 0.437f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.16f, 攻击摄像机震动 * 1.1f, 20);
        });
        seq.AppendInterval(0.12f);
        seq.AppendCallback(() => { var sr = GetComponent<SpriteRenderer>(); if (sr != null) sr.DOFade(0.08f, 0.06f).SetLink(gameObject); });
        播放轨迹特效(gateC, gateB, new Color(0.3f, 0.6f, 1f), 0.25f);
        seq.Append(transform.DOLocalMove(gateB, 0.08f).SetEase(Ease.InOutSine).SetLink(gameObject));
        seq.AppendCallback(() =>
        {
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(1f, 0.05f).SetLink(gameObject);
            生成残影(gateC, 0f, 0.35f);
            触发古神攻击动画();
            播放古神特效(时空裂隙特效, center, 0.72f, 2.8f);
            播放古神特效(星门特效, gateB, 0.39f, 2f);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放圆环扩散特效(gateB, new Color(0.3f, 0.85f, 1f, 0.45f), new Color(1f, 0.92f, 0.4f, 0f), 0.14f, 0.7f, 0.45f, 20);
            AffixVFXHelper.播放闪光核心特效(center, new Color(1f, 0.92f, 0.4f), 0.2f, 0.5f);
            播放地面残留(center, new Color(0.2f, 0.5f, 0.85f), 1.5f, 3f);
            transform.DOScale(new Vector3(0.6f, 1.5f, 1f), 0.10f).SetEase(Ease.OutQuad).SetLink(gameObject)
                .OnComplete(() => { transform.DOScale(new Vector3(1.4f, 0.3f, 1f), 0.08f).SetEase(Ease.InQuad).SetLink(gameObject); });
            对范围玩家造成古神伤害(center, 4.5f, 0.541f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.24f, 攻击摄像机震动 * 1.6f, 26);
        });
        seq.AppendInterval(0.2f);
        seq.AppendCallback(() =>
        {
            生成残影(gateB, 0f, 0.40f);
            // The shrink, move-to-center and bounce form their own nested tween chain lasting 0.12
            // + 0.08 + 0.15 + 0.2 = 0.55 s. The chain is not part of seq, so seq goes straight on
            // to the return move appended after this callback.
            transform.DOScale(Vector3.one * 0.5f, 0.12f).SetEase(Ease.InQuad).SetLink(gameObject)
                .OnComplete(() =>
                {
                    transform.DOLocalMove(限制古神位置(center), 0.08f).SetEase(Ease.InOutQuad).SetLink(gameObject)
                        .OnComplete(() =>
                        {
                            transform.DOScale(Vector3.one * 1.5f, 0.15f).SetEase(Ease.OutElastic, 1.5f).SetLink(gameObject)
                                .OnComplete(() => { transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack).SetLink(gameObject); });
                        });
                });
            播放古神特效(时空裂隙特效, center, 0.91f, 3.5f);
            播放古神特效(宇宙能量特效, center, 0.9f, 3f);
            播放古神特效(星门特效, center, 0.59f, 2.5f);
            播放古神特效(门钥特效, center, 0.72f, 2.2f);
            播放古神特效(传送门阵特效, center, 0.65f, 2.0f);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放时间裂缝特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(1f, 0.92f, 0.4f, 0.6f), new Color(0.3f, 0.85f, 1f, 0f), 0.2f, 1.1f, 0.6f, 28);
            AffixVFXHelper.播放闪光核心特效(center, new Color(1f, 0.92f, 0.4f), 0.3f, 0.6f);
            播放地面残留(center, new Color(0.15f, 0.45f, 0.85f), 2f, 4f);
            // All-player damage scales with gate layers: 0.26 at 0 layers and 0.26 + 10 × 0.0156 =
            // 0.416 at the cap. This skill reads the layer count but does not raise it.
            对全体玩家造成古神伤害(0.26f + _门层数 * 0.0156f);
            安全摄像机震动(0.35f, 攻击摄像机震动 * 2.8f, 34);
            安全传奇BOSS缩放晃动(Vector3.one * 0.25f, 0.28f, 10, 0.9f);
        });
        // The move back to the cast's start position is the last sequence step, so 结束技能 runs 0.2 s
        // after the finale callback.
        seq.Append(transform.DOLocalMove(限制古神位置(start), 0.2f).SetEase(Ease.OutSine).SetLink(gameObject));
        seq.OnComplete(结束技能);
    }

    private void 三重门环()
    {
        // The player center is captured once. The boss rises to 1 unit above it, stretches tall
        // and spins a full turn while the opening effects play.
        开始技能();
        Vector3 center = 获取玩家中心位置();
        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            transform.DOScale(new Vector3(0.6f, 1.5f, 1f), 0.3f).SetEase(Ease.OutQuad).SetLink(gameObject);
            transform.DOLocalMove(限制古神位置(center + Vector3.up * 1f), 0.3f).SetEase(Ease.OutQuad).SetLink(gameObject);
            transform.DOLocalRotate(new Vector3(0f, 0f, 360f), 0.6f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).SetLink(gameObject);
            播放古神特效(宇宙能量特效, center, 0.68f, 3f);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.3f, 0.85f, 1f, 0.4f), new Color(1f, 0.92f, 0.4f, 0f), 0.12f, 0.7f, 0.45f, 20);
            AffixVFXHelper.播放闪光核心特效(center, new Color(0.3f, 0.85f, 1f), 0.18f, 0.5f);
            播放地面残留(center, new Color(0.15f, 0.4f, 0.75f), 1.2f, 3f);
        });
        seq.AppendInterval(0.35f);
        // There are four waves after a 0.35 s opening, each followed by 0.28 s, so the finale
        // comes about 0.35 + 4 × 0.28 = 1.47 s in.
        for (int wave = 0; wave < 4; wave++)
        {
            // ringIndex copies the loop variable because the callback runs after the loop ends. A
            // C# for-loop variable is shared across iterations, so capturing wave directly would
            // read 4 in every callback.
            int ringIndex = wave;
            // The rings shrink inward, with radius 3.8, 2.9, 2.0 and 1.1 for waves 0 to 3.
            float radius = 3.8f - wave * 0.9f;
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                // The rotation target is absolute, 90° × (ringIndex + 1), so the boss reaches 360°
                // on the last wave.
                transform.DOLocalRotate(new Vector3(0f, 0f, 90f * (ringIndex + 1)), 0.2f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).SetLink(gameObject);
                float scale = 1f + ringIndex * 0.08f;
                transform.DOScale(Vector3.one * scale, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject)
                    .OnComplete(() => { transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.InQuad).SetLink(gameObject); });
                // Gate counts per ring are 8, 10, 12 and 14. The angle adds 25° per ring, plus a
                // wobble of up to ringIndex × 15° from Time.time read when the callback fires.
                // Ring 0 is therefore an exact 45°-step octagon, while later rings are shifted and
                // uneven. The y offset is flattened by 0.42.
                int count = 8 + ringIndex * 2;
                for (int i = 0; i < count; i++)
                {
                    float angle = (i * (360f / count) + ringIndex * 25f + ringIndex * 15f * Mathf.Sin(Time.time * 3f + i)) * Mathf.Deg2Rad;
                    Vector3 pos = 限制古神位置(center + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius * 0.42f, 0f));
                    播放古神特效(星门特效, pos, 0.29f + ringIndex * 0.03f, 1.8f);
                    // Every third gate (i = 0, 3, 6 and so on) adds a portal array, and every even
                    // gate adds a key effect.
                    if (i % 3 == 0) 播放古神特效(传送门阵特效, pos, 0.32f, 1.4f);
                    if (i % 2 == 0) 播放古神特效(门钥特效, pos, 0.27f, 1.2f);
                    AffixVFXHelper.播放圆环扩散特效(pos, new Color(0.3f, 0.85f, 1f, 0.2f + ringIndex * 0.04f), new Color(1f, 0.92f, 0.4f, 0f), 0.06f, 0.3f + ringIndex * 0.06f, 0.25f, 20);
                }
                AffixVFXHelper.播放闪光核心特效(center, new Color(0.3f, 0.85f, 1f), 0.15f + ringIndex * 0.04f, 0.4f);
                播放地面残留(center, new Color(0.15f, 0.4f, 0.75f), 0.8f + ringIndex * 0.25f, 2.5f);
                // Damage is one area around the center whose radius and ratio grow per wave even
                // though the rings shrink: 1.6/0.208, 1.95/0.2704, 2.3/0.3328 and 2.65/0.3952.
                对范围玩家造成古神伤害(center, 1.6f + ringIndex * 0.35f, 0.208f + ringIndex * 0.0624f, 4, 伤害数字.伤害类型.暴击);
                安全摄像机震动(0.18f + ringIndex * 0.04f, 攻击摄像机震动 * (1.1f + ringIndex * 0.3f), 22 + ringIndex * 3);
            });
            seq.AppendInterval(0.28f);
        }
        seq.AppendCallback(() =>
        {
            // Rotation goes back to zero and the scale bounces 1.6, 0.7, then 1 in a nested chain
            // while the boss moves onto the center.
            transform.DOLocalRotate(Vector3.zero, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject);
            transform.DOScale(Vector3.one * 1.6f, 0.15f).SetEase(Ease.OutBack, 1.5f).SetLink(gameObject)
                .OnComplete(() =>
                {
                    transform.DOScale(Vector3.one * 0.7f, 0.12f).SetEase(Ease.InQuad).SetLink(gameObject)
                        .OnComplete(() => { transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutElastic).SetLink(gameObject); });
                });
            transform.DOLocalMove(限制古神位置(center), 0.15f).SetEase(Ease.InQuint).SetLink(gameObject);
            播放古神特效(时空裂隙特效, center, 0.91f, 3.5f);
            播放古神特效(星门特效, center, 0.78f, 3f);
            播放古神特效(门钥特效, center, 0.9f, 2.8f);
            播放古神特效(传送门阵特效, center, 0.81f, 2.5f);
            播放古神特效(宇宙能量特效, center, 0.57f, 2.2f);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放时间裂缝特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.3f, 0.85f, 1f, 0.55f), new Color(1f, 0.92f, 0.4f, 0f), 0.18f, 1.0f, 0.55f, 28);
            AffixVFXHelper.播放闪光核心特效(center, new Color(1f, 0.92f, 0.4f), 0.28f, 0.55f);
            播放地面残留(center, new Color(0.2f, 0.5f, 0.85f), 1.8f, 3.5f);
            // The finale hits radius 4.8 with ratio 0.437 plus 0.0156 per gate layer, so 3 layers
            // gives 0.4838.
            对范围玩家造成古神伤害(center, 4.8f, 0.437f + _门层数 * 0.0156f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.32f, 攻击摄像机震动 * 2.6f, 32);
            安全传奇BOSS缩放晃动(Vector3.one * 0.24f, 0.26f, 8, 0.88f);
        });
        seq.OnComplete(结束技能);
    }

    private void 星门穿刺()
    {
        // The two waves aim at different anchors: the first at one random player's position, the
        // second at the player center. Both are captured once, here.
        开始技能();
        Vector3 target = 获取随机玩家位置();
        Vector3 center = 获取玩家中心位置();
        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放古神特效(传送门阵特效, target, 0.72f, 2.2f);
            播放古神特效(星门特效, target, 0.39f, 1.8f);
            AffixVFXHelper.播放时间裂缝特效(target);
            AffixVFXHelper.播放圆环扩散特效(target, new Color(0.3f, 0.85f, 1f, 0.45f), new Color(1f, 0.92f, 0.4f, 0f), 0.14f, 0.7f, 0.45f, 20);
            AffixVFXHelper.播放闪光核心特效(target, new Color(0.3f, 0.85f, 1f), 0.16f, 0.4f);
            transform.DOScale(new Vector3(0.35f, 1.8f, 1f), 0.2f).SetEase(Ease.OutQuad).SetLink(gameObject);
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(0.4f, 0.08f).SetLoops(3, LoopType.Yoyo).SetLink(gameObject);
        });
        seq.AppendInterval(0.25f);

        for (int wave = 0; wave < 2; wave++)
        {
            int waveIndex = wave;
            for (int i = 0; i < 6; i++)
            {
                // Positions, including the Random.Range jitter, are rolled while the sequence is
                // built, so the strike path is fixed when the skill starts. Wave 0 puts six points
                // in a row through target at x offsets −3.25 to 3.25 in steps of 1.3, with y
                // jitter from −0.6 to 0.7. Wave 1 stacks six points in a column through center at
                // y −2.5 to 2.5, with x jitter of ±0.7.
                Vector3 pos;
                if (waveIndex == 0)
                    pos = 限制古神位置(target + new Vector3((i - 2.5f) * 1.3f, Random.Range(-0.6f, 0.7f), 0f));
                else
                    pos = 限制古神位置(center + new Vector3(Random.Range(-0.7f, 0.7f), (i - 2.5f) * 1f, 0f));
                // pos and idx are declared inside the loop body, so each callback captures its own
                // copy.
                int idx = i;
                // Each point takes 0.14 s: telegraph, 0.06 s, strike, 0.06 s, alpha restore, 0.02
                // s. One wave of six points therefore lasts 0.84 s.
                seq.AppendCallback(() =>
                {
                    播放古神特效(门钥特效, pos + Vector3.up * 0.6f, 0.4f, 1.4f);
                    播放古神特效(星门特效, pos, 0.23f, 1.2f);
                    AffixVFXHelper.播放闪光核心特效(pos, new Color(0.3f, 0.85f, 1f), 0.1f, 0.25f);
                });
                seq.AppendInterval(0.06f);
                seq.AppendCallback(() =>
                {
                    触发古神攻击动画();
                    // The boss jumps to the strike point in 0.04 s, which finishes inside the 0.06
                    // s before the next step.
                    transform.DOLocalMove(限制古神位置(pos), 0.04f).SetEase(Ease.InOutQuad).SetLink(gameObject);
                    播放古神特效(时空裂隙特效, pos, 0.36f, 1.8f);
                    播放古神特效(宇宙能量特效, pos, 0.36f, 1.5f);
                    AffixVFXHelper.播放圆环扩散特效(pos, new Color(1f, 0.92f, 0.4f, 0.35f), new Color(0.3f, 0.85f, 1f, 0f), 0.1f, 0.5f, 0.35f, 20);
                    AffixVFXHelper.播放闪光核心特效(pos, new Color(1f, 0.92f, 0.4f), 0.12f, 0.3f);
                    播放地面残留(pos, new Color(0.15f, 0.4f, 0.75f), 0.6f, 2f);
                    var sr = GetComponent<SpriteRenderer>();
                    // Only even points (0, 2, 4) fade the sprite and shake the camera. The restore
                    // two steps later checks the same parity, so every fade to 0.3 is undone.
                    if (sr != null && idx % 2 == 0) sr.DOFade(0.3f, 0.04f).SetLink(gameObject);
                    // Wave 0 hits radius 1.8 at ratio 0.312, and wave 1 hits radius 2.2 at 0.3536.
                    对范围玩家造成古神伤害(pos, 1.8f + waveIndex * 0.4f, 0.312f + waveIndex * 0.0416f, 3, 伤害数字.伤害类型.暴击);
                    if (idx % 2 == 0) 安全摄像机震动(0.12f, 攻击摄像机震动 * 0.85f, 16);
                });
                seq.AppendInterval(0.06f);
                seq.AppendCallback(() =>
                {
                    var sr = GetComponent<SpriteRenderer>();
                    if (sr != null && idx % 2 == 0) sr.DOFade(1f, 0.03f).SetLink(gameObject);
                });
                seq.AppendInterval(0.02f);
            }
            // The interlude runs only between the two waves. It swings the boss to 180° and back,
            // turns the wide squash into a tall one, then waits 0.25 s.
            if (waveIndex == 0)
            {
                seq.AppendCallback(() =>
                {
                    // transform.localPosition is read when this callback runs, so the afterimage
                    // marks the last wave-0 strike point.
                    生成残影(transform.localPosition, 0f, 0.3f);
                    播放古神特效(宇宙能量特效, target, 0.68f, 2.2f);
                    AffixVFXHelper.播放圆环扩散特效(target, new Color(0.3f, 0.85f, 1f, 0.4f), new Color(0.3f, 0.85f, 1f, 0f), 0.12f, 0.6f, 0.4f, 20);
                    AffixVFXHelper.播放闪光核心特效(target, new Color(0.3f, 0.85f, 1f), 0.18f, 0.4f);
                    transform.DOLocalRotate(new Vector3(0f, 0f, 180f), 0.25f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).SetLink(gameObject)
                        .OnComplete(() => { transform.DOLocalRotate(Vector3.zero, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject); });
                    transform.DOScale(new Vector3(1.8f, 0.35f, 1f), 0.12f).SetEase(Ease.OutQuad).SetLink(gameObject)
                        .OnComplete(() => { transform.DOScale(new Vector3(0.35f, 1.8f, 1f), 0.12f).SetEase(Ease.OutQuad).SetLink(gameObject); });
                });
                seq.AppendInterval(0.25f);
            }
        }

        seq.AppendCallback(() =>
        {
            // Scale and rotation are reset because the strikes and interlude leave the boss
            // squashed. The finale radius and ratio match those of 三重门环.
            transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetLink(gameObject);
            transform.DOLocalRotate(Vector3.zero, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject);
            播放古神特效(时空裂隙特效, center, 0.85f, 3.5f);
            播放古神特效(星门特效, center, 0.72f, 3f);
            播放古神特效(门钥特效, center, 0.86f, 2.8f);
            播放古神特效(传送门阵特效, center, 0.76f, 2.5f);
            播放古神特效(宇宙能量特效, center, 0.57f, 2.2f);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放时间裂缝特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.3f, 0.85f, 1f, 0.55f), new Color(1f, 0.92f, 0.4f, 0f), 0.18f, 1f, 0.55f, 28);
            AffixVFXHelper.播放闪光核心特效(center, new Color(1f, 0.92f, 0.4f), 0.28f, 0.55f);
            播放地面残留(center, new Color(0.2f, 0.5f, 0.85f), 1.8f, 3.5f);
            对范围玩家造成古神伤害(center, 4.8f, 0.437f + _门层数 * 0.0156f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.32f, 攻击摄像机震动 * 2.6f, 32);
            安全传奇BOSS缩放晃动(Vector3.one * 0.24f, 0.26f, 8, 0.88f);
        });
        seq.OnComplete(结束技能);
    }

    private void 时间封锁()
    {
        // All five pulses and the finale land on the center captured here.
        开始技能();
        Vector3 center = 获取玩家中心位置();
        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendCallback(() =>
        {
            播放古神特效(门钥特效, center, 1.17f, 4f);
            播放古神特效(传送门阵特效, center, 0.9f, 3.5f);
            AffixVFXHelper.播放时间裂缝特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.3f, 0.85f, 1f, 0.55f), new Color(1f, 0.92f, 0.4f, 0f), 0.18f, 0.95f, 0.55f, 20);
            AffixVFXHelper.播放闪光核心特效(center, new Color(0.3f, 0.85f, 1f), 0.22f, 0.55f);
            播放地面残留(center, new Color(0.15f, 0.4f, 0.75f), 1.5f, 3.5f);
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(0.20f, 0.08f).SetLoops(3, LoopType.Yoyo).SetLink(gameObject);
            // The squash to 0.5 and overshoot to 1.3 run as a nested chain outside seq.
            transform.DOScale(Vector3.one * 0.5f, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject)
                .OnComplete(() => { transform.DOScale(Vector3.one * 1.3f, 0.25f).SetEase(Ease.OutBack, 1.3f).SetLink(gameObject); });
            安全摄像机震动(0.22f, 攻击摄像机震动 * 1.4f, 24);
        });

        // Each pulse waits 0.22 s, hits, waits 0.06 s, then restores alpha and leaves ground
        // residue. Five pulses take 5 × 0.28 = 1.4 s.
        for (int pulse = 0; pulse < 5; pulse++)
        {
            // pulseIndex copies the loop variable for the delayed callbacks.
            int pulseIndex = pulse;
            seq.AppendInterval(0.22f);
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                float scale = 1.2f + pulseIndex * 0.1f;
                transform.DOScale(Vector3.one * scale, 0.12f).SetEase(Ease.OutQuad).SetLink(gameObject)
                    .OnComplete(() => { transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.InQuad).SetLink(gameObject); });
                // Even pulses (0, 2, 4) fade to 0.3, and the callback after the 0.06 s wait checks
                // the same parity to fade back to 1.
                if (pulseIndex % 2 == 0)
                {
                    var sr = GetComponent<SpriteRenderer>();
                    if (sr != null) sr.DOFade(0.30f, 0.04f).SetLink(gameObject);
                }
                float effectScale = 0.4f + pulseIndex * 0.07f;
                播放古神特效(时空裂隙特效, center, effectScale, 2.2f + pulseIndex * 0.2f);
                // Even pulses show the stargate effect, and odd pulses show the cosmic energy
                // effect.
                if (pulseIndex % 2 == 0)
                    播放古神特效(星门特效, center, 0.36f, 1.8f);
                else
                    播放古神特效(宇宙能量特效, center, 0.48f, 1.7f);
                AffixVFXHelper.播放圆环扩散特效(center, new Color(0.3f, 0.85f, 1f, 0.35f + pulseIndex * 0.05f), new Color(1f, 0.92f, 0.4f, 0f), 0.12f + pulseIndex * 0.02f, 0.55f + pulseIndex * 0.10f, 0.40f, 20);
                AffixVFXHelper.播放圆环扩散特效(center, new Color(0.3f, 0.85f, 1f, 0.2f + pulseIndex * 0.03f), new Color(1f, 0.92f, 0.4f, 0f), 0.08f + pulseIndex * 0.015f, 0.35f + pulseIndex * 0.06f, 0.25f, 20);
                AffixVFXHelper.播放闪光核心特效(center, new Color(0.3f, 0.85f, 1f), 0.14f + pulseIndex * 0.03f, 0.35f + pulseIndex * 0.03f);
                // The radius grows from 4.0 to 5.4 in steps of 0.35. The ratio is 0.312 + 0.0125
                // per layer + 0.0187 per pulse, so pulse 4 with 2 layers gives 0.312 + 0.025 +
                // 0.0748 = 0.4118.
                对范围玩家造成古神伤害(center, 4.0f + pulseIndex * 0.35f, 0.312f + _门层数 * 0.0125f + pulseIndex * 0.0187f, 4, 伤害数字.伤害类型.暴击);
                安全摄像机震动(0.16f + pulseIndex * 0.03f, 攻击摄像机震动 * (1.1f + pulseIndex * 0.22f), 20 + pulseIndex * 2);
            });
            seq.AppendInterval(0.06f);
            seq.AppendCallback(() =>
            {
                if (pulseIndex % 2 == 0)
                {
                    var sr = GetComponent<SpriteRenderer>();
                    if (sr != null) sr.DOFade(1f, 0.03f).SetLink(gameObject);
                }
                播放地面残留(center, new Color(0.15f, 0.4f, 0.75f), 0.6f + pulseIndex * 0.15f, 2.0f);
            });
        }
        seq.AppendCallback(() =>
        {
            var sr = GetComponent<SpriteRenderer>();
            // Alpha is forced to 1 before the finale bounce of 1.8, 0.7, then 1.
            if (sr != null) sr.DOFade(1f, 0.05f).SetLink(gameObject);
            transform.DOScale(Vector3.one * 1.8f, 0.2f).SetEase(Ease.OutBack, 1.5f).SetLink(gameObject)
                .OnComplete(() =>
                {
                    transform.DOScale(Vector3.one * 0.7f, 0.12f).SetEase(Ease.InQuad).SetLink(gameObject)
                        .OnComplete(() => { transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutElastic).SetLink(gameObject); });
                });
            播放古神特效(时空裂隙特效, center, 1.1f, 4.5f);
            播放古神特效(传送门阵特效, center, 1.26f, 4f);
            播放古神特效(星门特效, center, 0.78f, 3.5f);
            播放古神特效(门钥特效, center, 0.99f, 3.2f);
            播放古神特效(宇宙能量特效, center, 0.75f, 3f);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放时间裂缝特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.3f, 0.85f, 1f, 0.65f), new Color(1f, 0.92f, 0.4f, 0f), 0.22f, 1.3f, 0.65f, 28);
            AffixVFXHelper.播放闪光核心特效(center, new Color(1f, 0.92f, 0.4f), 0.35f, 0.65f);
            播放地面残留(center, new Color(0.2f, 0.5f, 0.85f), 2.2f, 4f);
            // Damage is computed before 门层递增, so this cast uses the old layer count: 0.26 at 0
            // layers, and the next cast sees one more layer. 回复传奇BOSS生命 is then given 0.029.
            对全体玩家造成古神伤害(0.26f + _门层数 * 0.0187f);
            门层递增();
            回复传奇BOSS生命(0.029f);
            安全摄像机震动(0.45f, 攻击摄像机震动 * 3.5f, 40);
            安全传奇BOSS缩放晃动(Vector3.one * 0.32f, 0.32f, 12, 0.92f);
        });
        seq.OnComplete(结束技能);
    }

    // ==================== 万门归一 ====================
    private void 万门归一()
    {
        // This skill is reached only from 执行特殊攻击 at 30% HP or less. The center is captured once
        // for every gate, wave and the finale.
        开始技能();
        Vector3 center = 获取玩家中心位置();
        Sequence seq = DOTween.Sequence().SetLink(gameObject);

        seq.AppendCallback(() =>
        {
            // The epic display starts first, 0.35 s ahead of the boss stretching to 0.3 × 2.2,
            // rising 1.5 above the center and spinning two full turns.
            播放极境史诗演出(获取显示名(), new Color(0.3f, 0.85f, 1f, 1f), new Color(1f, 0.92f, 0.4f, 1f), 1.8f, 0.65f);
        });
        seq.AppendInterval(0.35f);
        seq.AppendCallback(() =>
        {
            transform.DOScale(new Vector3(0.3f, 2.2f, 1f), 0.4f).SetEase(Ease.OutQuad).SetLink(gameObject);
            transform.DOLocalMove(限制古神位置(center + Vector3.up * 1.5f), 0.4f).SetEase(Ease.OutQuad).SetLink(gameObject);
            transform.DOLocalRotate(new Vector3(0f, 0f, 720f), 0.8f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).SetLink(gameObject);
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(0.2f, 0.1f).SetLoops(4, LoopType.Yoyo).SetLink(gameObject);
            播放古神特效(时空裂隙特效, center, 0.78f, 4f);
            AffixVFXHelper.播放时间裂缝特效(center);
            AffixVFXHelper.播放闪光核心特效(center, new Color(0.3f, 0.85f, 1f), 0.25f, 0.6f);
            播放地面残留(center, new Color(0.15f, 0.45f, 0.85f), 2f, 4f);
        });

        // Sixteen gates sit at 22.5° steps around an ellipse 4.5 wide and 2.025 tall (4.5 × 0.45),
        // one every 0.04 s, so the ring takes 0.64 s. For example, i = 4 is at 90°, center + (0,
        // 2.025) before 限制古神位置.
        for (int i = 0; i < 16; i++)
        {
            float angle = i * 22.5f * Mathf.Deg2Rad;
            float dist = 4.5f;
            Vector3 pos = 限制古神位置(center + new Vector3(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist * 0.45f, 0f));
            int idx = i;
            seq.AppendCallback(() =>
            {
                播放古神特效(星门特效, pos, 0.42f, 2.2f);
                播放古神特效(门钥特效, pos, 0.43f, 1.8f);
                // idx % 3 == 0 picks gates 0, 3, 6, 9, 12 and 15, six of the sixteen, for the
                // extra portal and flash.
                if (idx % 3 == 0)
                {
                    播放古神特效(传送门阵特效, pos, 0.36f, 1.6f);
                    AffixVFXHelper.播放闪光核心特效(pos, new Color(0.3f, 0.85f, 1f), 0.08f, 0.2f);
                }
                AffixVFXHelper.播放圆环扩散特效(pos, new Color(0.3f, 0.85f, 1f, 0.25f), new Color(1f, 0.92f, 0.4f, 0f), 0.06f, 0.25f, 0.2f, 20);
            });
            seq.AppendInterval(0.04f);
        }

        seq.AppendInterval(0.2f);

        // There are three waves, each lasting 0.33 s: the hit, 0.08 s, the alpha restore, then
        // 0.25 s.
        for (int wave = 0; wave < 3; wave++)
        {
            int waveIdx = wave;
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                transform.DOLocalRotate(new Vector3(0f, 0f, 180f * (waveIdx + 1)), 0.3f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).SetLink(gameObject);
                float scale = 1.2f + waveIdx * 0.15f;
                transform.DOScale(Vector3.one * scale, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject)
                    .OnComplete(() => { transform.DOScale(Vector3.one, 0.15f).SetEase(Ease.InQuad).SetLink(gameObject); });
                var sr = GetComponent<SpriteRenderer>();
                if (sr != null) sr.DOFade(0.3f, 0.04f).SetLink(gameObject);
                // The radius shrinks 4.0, 2.6, 1.2. Each wave turns the six points by 30°, so they
                // sit between the previous wave's angles.
                float radius = 4f - waveIdx * 1.4f;
                for (int i = 0; i < 6; i++)
                {
                    float angle = (i * 60f + waveIdx * 30f) * Mathf.Deg2Rad;
                    Vector3 pos = 限制古神位置(center + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius * 0.42f, 0f));
                    播放古神特效(时空裂隙特效, pos, 0.45f + waveIdx * 0.1f, 2f);
                    播放古神特效(星门特效, pos, 0.33f, 1.6f);
                    播放古神特效(门钥特效, pos, 0.36f, 1.4f);
                    // Each of the six points makes its own area-damage call, with radius 3.2, 3.7
                    // or 4.2 by wave, so the areas near the center overlap. The ratio is 0.208 +
                    // 0.0104 per layer + 0.0364 per wave, so wave 2 at 0 layers gives 0.2808.
                    对范围玩家造成古神伤害(pos, 3.2f + waveIdx * 0.5f, 0.208f + _门层数 * 0.0104f + waveIdx * 0.0364f, 3, 伤害数字.伤害类型.暴击);
                }
                AffixVFXHelper.播放圆环扩散特效(center, new Color(1f, 0.92f, 0.4f, 0.35f + waveIdx * 0.1f), new Color(0.3f, 0.85f, 1f, 0f), 0.12f + waveIdx * 0.04f, 0.6f + waveIdx * 0.15f, 0.4f, 20);
                AffixVFXHelper.播放闪光核心特效(center, new Color(1f, 0.92f, 0.4f), 0.15f + waveIdx * 0.06f, 0.4f + waveIdx * 0.05f);
                播放地面残留(center, new Color(0.2f, 0.5f, 0.85f), 1.2f + waveIdx * 0.3f, 3f);
                安全摄像机震动(0.22f + waveIdx * 0.07f, 攻击摄像机震动 * (2f + waveIdx * 0.6f), 26 + waveIdx * 5);
            });
            seq.AppendInterval(0.08f);
            seq.AppendCallback(() => { var sr = GetComponent<SpriteRenderer>(); if (sr != null) sr.DOFade(1f, 0.04f).SetLink(gameObject); });
            seq.AppendInterval(0.25f);
        }

        seq.AppendCallback(() =>
        {
            transform.DOLocalRotate(Vector3.zero, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject);
            var sr = GetComponent<SpriteRenderer>();
            if (sr != null) sr.DOFade(1f, 0.05f).SetLink(gameObject);
            // The bounce of 2, 0.6, then 1 runs as a nested chain, and the big hit lands 0.1 s
            // later in the next callback.
            transform.DOScale(Vector3.one * 2f, 0.2f).SetEase(Ease.OutBack, 1.5f).SetLink(gameObject)
                .OnComplete(() =>
                {
                    transform.DOScale(Vector3.one * 0.6f, 0.12f).SetEase(Ease.InQuad).SetLink(gameObject)
                        .OnComplete(() => { transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack, 1.5f).SetLink(gameObject); });
                });
        });
        seq.AppendInterval(0.1f);

        seq.AppendCallback(() =>
        {
            播放古神特效(宇宙能量特效, center, 1.42f, 5f);
            播放古神特效(时空裂隙特效, center, 1f, 5f);
            播放古神特效(传送门阵特效, center, 1.44f, 4.5f);
            播放古神特效(星门特效, center, 0.91f, 4f);
            播放古神特效(门钥特效, center, 1.08f, 3.5f);
            AffixVFXHelper.播放末日审判特效(center);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放时间裂缝特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(1f, 0.92f, 0.4f, 0.75f), new Color(0.3f, 0.85f, 1f, 0f), 0.25f, 1.6f, 0.75f, 28);
            AffixVFXHelper.播放闪光核心特效(center, new Color(1f, 0.92f, 0.4f), 0.45f, 0.8f);
            播放地面残留(center, new Color(0.25f, 0.55f, 0.9f), 2.5f, 5f);
            // This is the largest all-player hit: 0.499 + 0.026 per layer, or 0.759 at the
            // 10-layer cap. The layer count rises only after the damage is applied.
            对全体玩家造成古神伤害(0.499f + _门层数 * 0.0260f);
            门层递增();
            安全摄像机震动(0.55f, 攻击摄像机震动 * 4.5f, 45);
            安全传奇BOSS缩放晃动(Vector3.one * 0.4f, 0.38f, 16, 0.95f);
        });
        seq.OnComplete(结束技能);
    }

    private void 门层递增()
    {
        // Raises _門层数 by one and caps it at 10, so 9 becomes 10 and 10 stays 10. Only the 时间封锁 and
        // 万门归一 finales call this, and no code here lowers the count.
        _门层数 = Mathf.Min(_门层数 + 1, 10);
    }
}
