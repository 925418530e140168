/*
 * Runs a boss that picks one of five timed attack routines at random. Each routine is a DOTween
 * sequence of callbacks and intervals that spawns effect prefabs, moves or squashes the boss,
 * shakes the camera and deals damage in an area or to all players. 执行特殊攻击 is the entry point: it
 * returns early while _正在施法 is set, otherwise reads the health ratio and one random roll and calls
 * a single routine. Every routine calls 开始技能 before building its sequence and passes 结束技能 to that
 * sequence's OnComplete, so the two calls bracket the whole show. The only state the routines
 * share is _面具轮次, which 面具错位 raises and which the others read to scale damage and angles.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 混沌使者 · 奈亚拉托提普：异形表演。
/// 面具特效（多层忍者面具）、黑法老（图坦卡蒙金棺）、虚妄（短暂消失扭曲闪现）。
/// </summary>
public class 古神BOSS_奈亚拉托提普 : 古神BOSS基类
{
    /// <summary>
    /// All five effect fields are passed by ref to BOSS_VFX辅助.自动绑定 in Start, and every routine then
    /// uses them as the first argument of 播放古神特效.
    /// </summary>
    [Header("奈亚拉托提普特效")]
    public GameObject 混沌特效;
    public GameObject 面具特效;
    public GameObject 黑法老特效;
    public GameObject 幻影特效;
    public GameObject 虚妄特效;

    /// <summary>
    /// Counts 面具错位 casts on this instance and is never reset here, so each cast raises later damage
    /// for good. After three casts the 爬行混沌 finale uses 0.48 + 3 × 0.015 = 0.525.
    /// </summary>
    private int _面具轮次 = 0;

    public override void Start()
    {
        // The base Start runs before the effect fields are bound, so anything it sets up already
        // exists when binding happens.
        base.Start();
        // Each call pairs one effect field with a resource key string; the ref lets the helper
        // write the field in place.
        BOSS_VFX辅助.自动绑定(ref 混沌特效, "LegendaryVoidSoulRift");
        BOSS_VFX辅助.自动绑定(ref 面具特效, "BlackHolePurple");
        BOSS_VFX辅助.自动绑定(ref 黑法老特效, "LegendaryBloodDebtSigil");
        BOSS_VFX辅助.自动绑定(ref 幻影特效, "ShadowNova");
        BOSS_VFX辅助.自动绑定(ref 虚妄特效, "LegendaryVoidShardWheel");
    }

    protected override void 播放技能预警()
    {
        // 面具预警：紫色魔法法阵+色彩旋转（面具轮播暗示）
        AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.9f, 0.2f, 0.9f, 0.55f), new Color(0.5f, 0.1f, 0.5f, 0), 0.10f, 0.70f, 0.45f, 28);
        // Five masks sit about 72° apart with ±15° of jitter at a distance of 1 to 2 units. The
        // vertical sine term is halved, so the ring reads as a flat ellipse rather than a circle.
        for (int i = 0; i < 5; i++)
        {
            float ang = (i * 72f + Random.Range(-15f,15f)) * Mathf.Deg2Rad;
            float dist = Random.Range(1f,2f);
            Vector3 p = transform.position + new Vector3(Mathf.Cos(ang)*dist, Mathf.Sin(ang)*dist*0.5f, 0);
            播放古神特效(面具特效, p, 0.4f, 0.4f);
        }
        播放古神特效(虚妄特效, transform.position, 0.33f, 0.5f);
        播放古神特效(混沌特效, transform.position, 0.26f, 0.4f);
        // 闪烁
        var sr = GetComponent<SpriteRenderer>();
        // Four Yoyo loops fade to 0.3 and back twice over 0.4 s and end on the starting alpha. The
        // null check skips the flicker when the object has no SpriteRenderer.
        if (sr != null) sr.DOFade(0.3f, 0.1f).SetLoops(4, LoopType.Yoyo).SetLink(gameObject);
        安全摄像机震动(0.06f, 攻击摄像机震动 * 0.35f, 10);
    }

    public override void 应用古神墓地运行时配置(int 难度索引)
    {
        base.应用古神墓地运行时配置(难度索引);
        // The bonus is added after the base call, so it stacks on whatever dodge value the base
        // configuration leaves.
        true_闪避率 += 0.08f;
    }

    protected override void 执行特殊攻击()
    {
        if (_正在施法) return;
        // If true_maxHP is zero or below, the ratio is taken as 1 (full health), which avoids a
        // division by zero and rules out the low-health branch.
        float health = true_maxHP > 0 ? (float)true_hp / true_maxHP : 1f;
        float roll = Random.value;
        // At or below 35% health, a roll under 0.34 plays 千面剧场. Because the same roll is reused
        // below, 爬行混沌 (roll < 0.25) can't be picked in this state, and 黑法老敕令 only gets rolls from
        // 0.34 to 0.5.
        if (health <= 0.35f && roll < 0.34f) { 千面剧场(); return; }
        // Otherwise the roll splits into four equal quarters, in the order 爬行混沌, 黑法老敕令, 面具错位,
        // 欺诈星爆.
        if (roll < 0.25f) 爬行混沌();
        else if (roll < 0.5f) 黑法老敕令();
        else if (roll < 0.75f) 面具错位();
        else 欺诈星爆();
    }

    // ============================================================
    // 技能1【爬行混沌】奈亚拉托提普真面——色彩斑斓面具疾闪
    // 机制：多面具疾闪（短暂隐形→瞬现），从玩家背后/侧面突然出现攻击
    // ============================================================
    private void 爬行混沌()
    {
        开始技能();
        Vector3 center = 获取玩家中心位置();
        // The starting local position is saved so the last tween of the sequence can bring the
        // boss back after all the teleports.
        Vector3 bossLocalBackup = transform.localPosition;
        // SetLink ties the sequence to this GameObject, so DOTween kills it if the boss is
        // destroyed mid-cast.
        var seq = DOTween.Sequence().SetLink(gameObject);

        seq.AppendCallback(() =>
        {
            // 虚妄特效全屏扭曲（黄色→蓝色→白色掠过）
            播放古神特效(虚妄特效, transform.localPosition, 0.52f, 2.5f);
            AffixVFXHelper.播放圆环扩散特效(transform.localPosition, new Color(0.95f,0.75f,0.2f,0.45f), new Color(0.65f,0.95f,1f,0), 0.14f, 0.75f, 0.45f, 20);
            // 多面具分身掠过
            for (int i = 0; i < 3; i++)
            {
                float ang = i * 120f * Mathf.Deg2Rad;
                Vector3 m = transform.position + new Vector3(Mathf.Cos(ang)*1.2f, Mathf.Sin(ang)*0.55f, 0);
                播放古神特效(幻影特效, m, 0.33f, 0.8f);
                播放古神特效(面具特效, m, 0.4f, 0.7f);
            }
        });

        // 8次疾闪，瞬移到玩家背后或侧面
        for (int i = 0; i < 8; i++)
        {
            int idx = i;
            // Steps of 135° go round three full turns in eight blinks (8 × 135 = 1080), so each
            // blink lands roughly across from the one before. The 0.4 factor flattens the circle
            // into an ellipse.
            float ang = (i * 135f + Random.Range(-25f,25f)) * Mathf.Deg2Rad;
            float dist = Random.Range(2.5f, 4.5f);
            // Targets are worked out while the sequence is being built, so all eight sit around
            // the player center captured at cast start, not where players move later.
            Vector3 pos = 限制古神位置(center + new Vector3(Mathf.Cos(ang)*dist, Mathf.Sin(ang)*dist*0.4f, 0));

            // jj is a per-iteration copy that the lambdas capture. A for-loop variable is shared
            // across iterations, so capturing i would make every callback read its final value, 8.
            int jj = idx;
            seq.AppendCallback(() =>
            {
                // 虚妄隐形（扭曲闪烁）
                播放古神特效(幻影特效, transform.localPosition, 0.42f, 0.6f);
                播放古神特效(混沌特效, transform.localPosition, 0.29f, 0.5f);
                var sr = GetComponent<SpriteRenderer>();
                // Fading to 0.1 over 0.06 s matches the interval that follows, so the boss is
                // nearly invisible at the moment it teleports.
                if (sr != null) sr.DOFade(0.1f, 0.06f).SetLink(gameObject);
                // 混沌轨迹
                播放轨迹特效(transform.localPosition, pos, new Color(0.7f, 0.3f, 1f), 0.25f);
            });
            // Each blink takes 0.06 + 0.08 + 0.08 = 0.22 s: fade, reappear, strike. All eight take
            // 1.76 s before the finale.
            seq.AppendInterval(0.06f);
            seq.AppendCallback(() =>
            {
                // The move is an instant assignment, not a tween, so the boss pops into place at
                // the target.
                transform.localPosition = pos;
                触发古神攻击动画();
                var sr = GetComponent<SpriteRenderer>();
                if (sr != null) sr.DOFade(1.0f, 0.05f).SetLink(gameObject);
                // 出现光效
                播放古神特效(混沌特效, pos, 0.52f + jj * 0.03f, 2f + jj * 0.1f);
                播放古神特效(幻影特效, pos, 0.42f, 1.6f);
                for (int k = 0; k < 3; k++)
                {
                    float mAng = (k * 120f + jj * 45f) * Mathf.Deg2Rad;
                    Vector3 m = pos + new Vector3(Mathf.Cos(mAng)*0.8f, Mathf.Sin(mAng)*0.8f*0.5f, 0);
                    播放古神特效(面具特效, m, 0.27f, 0.8f);
                }
            });
            seq.AppendInterval(0.08f);
            seq.AppendCallback(() =>
            {
                AffixVFXHelper.播放圆环扩散特效(pos, new Color(0.95f,0.75f,0.2f,0.3f + jj*0.03f), new Color(0.65f,0.95f,1f,0), 0.10f, 0.45f + jj*0.06f, 0.30f, 20);
                // Radius and damage rise with each blink. At jj = 7 the radius is 3.0 + 7 × 0.22 =
                // 4.54 and the damage factor is 0.30 + 7 × 0.012 = 0.384.
                对范围玩家造成古神伤害(pos, 3.0f + jj * 0.22f, 0.30f + jj*0.012f, 3,
                                         伤害数字.伤害类型.暴击);
                安全摄像机震动(0.12f + jj*0.02f, 攻击摄像机震动 * (1f + jj*0.12f), 16 + jj*2);
            });
            seq.AppendInterval(0.08f);
        }

        // ✦✦✦ 极境终结：面具真身释放 ✦✦✦
        seq.AppendCallback(() =>
        {
            // 面具飞舞
            for (int i = 0; i < 6; i++)
            {
                float ang = i * 60f * Mathf.Deg2Rad;
                Vector3 p = center + new Vector3(Mathf.Cos(ang) * 3f, Mathf.Sin(ang) * 3f * 0.4f, 0);
                播放古神特效(幻影特效, p, 0.45f, 0.6f);
                播放古神特效(面具特效, p, 0.4f, 0.5f);
            }
            // The boss dashes to the player center in 0.15 s, and only when that move completes
            // does it pulse to 1.3× scale and settle back with an OutBack ease.
            transform.DOLocalMove(限制古神位置(center), 0.15f).SetEase(Ease.InOutQuad).SetLink(gameObject)
                .OnComplete(() => {
                    transform.DOScale(Vector3.one * 1.3f, 0.15f).SetEase(Ease.OutQuad).SetLink(gameObject)
                        .OnComplete(() => { transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetLink(gameObject); });
                });

            // 面具真身终结：多面具同时出现+混沌全屏+虚妄扭曲
            播放古神特效(混沌特效, center, 0.85f, 3.5f);
            播放古神特效(幻影特效, center, 0.83f, 3.2f);
            播放古神特效(虚妄特效, center, 0.65f, 3.0f);
            播放古神特效(面具特效, center, 0.81f, 2.8f);
            播放古神特效(黑法老特效, center, 0.52f, 2.5f);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.95f,0.75f,0.2f,0.6f), new Color(0.65f,0.95f,1f,0), 0.2f, 1.1f, 0.6f, 28);
            // The finale damage grows by 0.015 per earlier 面具错位 cast, e.g. 0.495 after one cast.
            对范围玩家造成古神伤害(center, 5.5f, 0.48f + _面具轮次 * 0.015f, 4,
                                         伤害数字.伤害类型.暴击);
            安全摄像机震动(0.35f, 攻击摄像机震动 * 2.8f, 32);
            安全传奇BOSS缩放晃动(Vector3.one * 0.25f, 0.28f, 10, 0.90f);
        });

        // The return tween is appended after the finale callback and takes 0.2 s, so OnComplete
        // fires only after it finishes.
        seq.Append(transform.DOLocalMove(限制古神位置(bossLocalBackup), 0.2f).SetEase(Ease.OutSine).SetLink(gameObject));
        // 结束技能 runs once the whole sequence has played, which pairs it with the 开始技能 call at the
        // top.
        seq.OnComplete(结束技能);
    }

    // ============================================================
    // 技能2【黑法老敕令】图坦卡蒙黑金面具金棺爬行波
    // 机制：五排金色横线依次凿击，最后全体爆发
    // ============================================================
    private void 黑法老敕令()
    {
        开始技能();
        Vector3 center = 获取玩家中心位置();

        var seq = DOTween.Sequence().SetLink(gameObject);

        seq.AppendCallback(() =>
        {
            // The title banner uses the display name and plays first; the rest waits 0.25 s behind
            // it.
            播放极境史诗演出(获取显示名(), new Color(0.95f, 0.75f, 0.2f, 1f), new Color(0.12f, 0.08f, 0.22f, 1f), 1.25f, 0.42f);
        });

        // 黑法老金棺升起
        seq.AppendInterval(0.25f);
        seq.AppendCallback(() =>
        {
            播放古神特效(黑法老特效, center, 0.78f, 3.5f);
            播放古神特效(虚妄特效, center, 0.59f, 3f);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.95f,0.75f,0.2f,0.5f), new Color(0.12f,0.08f,0.22f,0), 0.18f, 0.9f, 0.55f, 20);
            // The tall, thin squash set here stays on through all five rows and is undone by the
            // DOScale to one in the finale.
            transform.DOScale(new Vector3(0.8f, 1.2f, 1), 0.35f).SetEase(Ease.OutQuad).SetLink(gameObject);
            // 面具围绕
            for (int i = 0; i < 6; i++)
            {
                float ang = i * 60f * Mathf.Deg2Rad;
                Vector3 p = center + new Vector3(Mathf.Cos(ang)*2.5f, Mathf.Sin(ang)*2.5f*0.45f, 0);
                播放古神特效(面具特效, p, 0.5f, 2f);
            }
        });

        // 金色斜线凿击 5排
        seq.AppendInterval(0.30f);
        for (int i = 0; i < 5; i++)
        {
            // Rows are spaced 1.6 units apart around the player center: offsets of −3.2, −1.6, 0,
            // 1.6 and 3.2.
            float yOff = (i - 2) * 1.6f;
            Vector3 line = 限制古神位置(center + Vector3.up * yOff);

            int idx = i;
            // Each row waits 0.18 s, so the first strike lands 0.25 + 0.30 + 0.18 = 0.73 s into
            // the cast and the rest follow 0.18 s apart.
            seq.AppendInterval(0.18f);
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                播放古神特效(黑法老特效, line, 0.72f + idx*0.03f, 2.5f);
                播放古神特效(混沌特效, line, 0.39f, 1.8f);
                播放古神特效(虚妄特效, line, 0.33f, 1.6f);
                // Only rows 0, 2 and 4 add the shadow effect.
                if (idx % 2 == 0) 播放古神特效(幻影特效, line, 0.33f, 1.0f);
                for (int k = 0; k < 2; k++)
                {
                    // Two masks flank each row center, one unit to the left and one to the right,
                    // with a small random vertical jitter.
                    Vector3 mp = line + new Vector3((k==0?-1f:1f)*1f, Random.Range(-0.3f,0.3f), 0);
                    播放古神特效(面具特效, mp, 0.3f, 1.0f);
                }
                AffixVFXHelper.播放圆环扩散特效(line, new Color(0.95f,0.75f,0.2f,0.35f + idx*0.04f), new Color(0.12f,0.08f,0.22f,0), 0.10f + idx*0.02f, 0.5f + idx*0.08f, 0.35f, 20);
                // Later rows hit wider and harder. Row 4 uses radius 3.5 + 4 × 0.25 = 4.5 and
                // damage 0.38 + 4 × 0.02 = 0.46.
                对范围玩家造成古神伤害(line, 3.5f + idx * 0.25f, 0.38f + idx*0.02f, 4,
                                         伤害数字.伤害类型.暴击);
                安全摄像机震动(0.15f + idx*0.03f, 攻击摄像机震动 * (1.1f + idx*0.18f), 18 + idx*2);
            });
        }

        // 黑法老终结
        seq.AppendInterval(0.2f);
        seq.AppendCallback(() =>
        {
            transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetLink(gameObject);
            for (int k = 0; k < 8; k++)
            {
                float ang = k * 45f * Mathf.Deg2Rad;
                Vector3 p = center + new Vector3(Mathf.Cos(ang)*3.5f, Mathf.Sin(ang)*3.5f*0.45f, 0);
                播放古神特效(面具特效, p, 0.4f, 0.5f);
            }
            // 全屏金色爆发
            播放古神特效(黑法老特效, center, 1.04f, 4.5f);
            播放古神特效(虚妄特效, center, 0.91f, 4f);
            播放古神特效(混沌特效, center, 0.85f, 3.8f);
            播放古神特效(面具特效, center, 0.99f, 3.5f);
            播放古神特效(幻影特效, center, 0.75f, 3.2f);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.95f,0.75f,0.2f,0.65f), new Color(0.12f,0.08f,0.22f,0), 0.22f, 1.3f, 0.65f, 28);
            // The finale hits every player with no radius, scaled by 0.018 per 面具错位 cast.
            对全体玩家造成古神伤害(0.35f + _面具轮次 * 0.018f);
            安全摄像机震动(0.38f, 攻击摄像机震动 * 3.0f, 34);
            安全传奇BOSS缩放晃动(Vector3.one * 0.28f, 0.30f, 10, 0.90f);
        });

        // As in the other routines, the skill ends only when the sequence completes.
        seq.OnComplete(结束技能);
    }

    // ============================================================
    // 技能3【面具错位】不同面具掩盖→切换攻击模式
    // ============================================================
    private void 面具错位()
    {
        开始技能();
        // The counter goes up before any angle or damage is worked out, so the first cast already
        // uses 1.
        _面具轮次++;
        // Strikes circle a random player's position, while the overload and finale circle the
        // player center.
        Vector3 anchor = 获取随机玩家位置();
        Vector3 center = 获取玩家中心位置();

        var seq = DOTween.Sequence().SetLink(gameObject);

        seq.AppendCallback(() =>
        {
            播放古神特效(面具特效, anchor, 0.9f, 3f);
            播放古神特效(虚妄特效, anchor, 0.49f, 2.5f);
            AffixVFXHelper.播放时间裂缝特效(anchor);
            AffixVFXHelper.播放圆环扩散特效(anchor, new Color(0.65f,0.95f,1f,0.45f), new Color(1f,0.22f,0.82f,0), 0.14f, 0.8f, 0.5f, 20);
            // The wide, flat squash lasts until the finale restores scale one.
            transform.DOScale(new Vector3(1.3f, 0.6f, 1), 0.25f).SetEase(Ease.OutQuad).SetLink(gameObject);
        });

        seq.AppendInterval(0.2f);

        // 4个不同面具轮流攻击
        for (int i = 0; i < 4; i++)
        {
            // The base angle turns 35° per cast. On the first cast the four masks sit at 35°,
            // 125°, 215° and 305° around the anchor, 3 units out.
            float ang = (i * 90f + _面具轮次 * 35f) * Mathf.Deg2Rad;
            float dist = 3f;
            Vector3 pos = 限制古神位置(anchor + new Vector3(Mathf.Cos(ang)*dist, Mathf.Sin(ang)*dist*0.42f, 0));

            int idx = i;
            seq.AppendCallback(() =>
            {
                播放古神特效(面具特效, pos, 0.58f + idx*0.02f, 2.0f);
                播放古神特效(幻影特效, pos, 0.33f, 1.6f);
                if (idx % 2 == 0) 播放古神特效(混沌特效, pos, 0.26f, 1.4f);
                AffixVFXHelper.播放圆环扩散特效(pos, new Color(0.65f,0.95f,1f,0.3f), new Color(1f,0.22f,0.82f,0), 0.10f, 0.4f, 0.30f, 20);
            });
            seq.AppendInterval(0.08f);
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                // Damage adds 0.008 per cast and 0.02 per mask. The fourth mask on the first cast
                // uses 0.3 + 0.008 + 0.06 = 0.368.
                对范围玩家造成古神伤害(pos, 2.6f + idx * 0.15f, 0.3f + _面具轮次 * 0.008f + idx * 0.02f, 3,
                                         伤害数字.伤害类型.暴击);
                安全摄像机震动(0.1f + idx*0.02f, 攻击摄像机震动 * (0.85f + idx*0.15f), 14 + idx*2);
            });
            seq.AppendInterval(0.06f);
        }

        seq.AppendInterval(0.15f);

        // 面具超载——三轮高伤
        for (int i = 0; i < 3; i++)
        {
            // The overload ring turns the other way, −25° per cast. The first cast gives 35°, 155°
            // and 275° around the center.
            float ang = (i * 120f + 60f - _面具轮次 * 25f) * Mathf.Deg2Rad;
            float dist = 2.2f;
            Vector3 pos = 限制古神位置(center + new Vector3(Mathf.Cos(ang)*dist, Mathf.Sin(ang)*dist*0.42f, 0));

            int idx = i;
            seq.AppendCallback(() =>
            {
                播放古神特效(面具特效, pos, 0.63f, 2.2f);
                播放古神特效(混沌特效, pos, 0.33f, 1.6f);
                播放古神特效(虚妄特效, pos, 0.26f, 1.4f);
                AffixVFXHelper.播放圆环扩散特效(pos, new Color(1f,0.22f,0.82f,0.35f), new Color(0.65f,0.95f,1f,0), 0.12f, 0.45f, 0.32f, 20);
            });
            seq.AppendInterval(0.08f);
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                对范围玩家造成古神伤害(pos, 3.0f + idx*0.2f, 0.32f + _面具轮次*0.01f + idx*0.025f, 3,
                                         伤害数字.伤害类型.暴击);
                安全摄像机震动(0.12f + idx*0.03f, 攻击摄像机震动 * (1.0f + idx*0.2f), 16 + idx*3);
            });
            seq.AppendInterval(0.06f);
        }

        seq.AppendInterval(0.15f);

        // ✦✦✦ 极境终结：面具全屏爆发 ✦✦✦
        seq.AppendCallback(() =>
        {
            transform.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack).SetLink(gameObject);
            // FastBeyond360 makes the 360° target a full spin; otherwise it would count as no
            // rotation at all.
            transform.DOLocalRotate(new Vector3(0, 0, 360), 0.4f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad).SetLink(gameObject);
            for (int k = 0; k < 10; k++)
            {
                float ang = (k * 36f + _面具轮次 * 20f) * Mathf.Deg2Rad;
                // The distance drops by 0.2 for each mask, from 3.5 down to 1.7, so the ten masks
                // trace an inward spiral.
                float dist = 3.5f - k*0.2f;
                Vector3 pos = center + new Vector3(Mathf.Cos(ang)*dist, Mathf.Sin(ang)*dist*0.45f, 0);
                播放古神特效(面具特效, pos, 0.36f, 0.6f);
            }
            播放古神特效(面具特效, center, 1.26f, 4f);
            播放古神特效(虚妄特效, center, 0.78f, 3.5f);
            播放古神特效(混沌特效, center, 0.72f, 3.2f);
            播放古神特效(幻影特效, center, 0.75f, 3f);
            播放古神特效(黑法老特效, center, 0.59f, 2.8f);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(1f,0.22f,0.82f,0.6f), new Color(0.65f,0.95f,1f,0), 0.2f, 1.2f, 0.6f, 28);
            // Finale damage is 0.45 plus 0.018 per cast; after this cast's increment that is at
            // least 0.468.
            对范围玩家造成古神伤害(center, 5.2f, 0.45f + _面具轮次 * 0.018f, 4,
                                         伤害数字.伤害类型.暴击);
            安全摄像机震动(0.35f, 攻击摄像机震动 * 2.8f, 32);
            安全传奇BOSS缩放晃动(Vector3.one * 0.25f, 0.28f, 8, 0.88f);
        });

        seq.OnComplete(结束技能);
    }

    // ============================================================
    // 技能4【欺诈星爆】虚妄全屏扭曲+时间错位+真身突袭
    // ============================================================
    private void 欺诈星爆()
    {
        开始技能();
        // All three points are captured at cast start: two random player positions as decoys and
        // the player center as the real target.
        Vector3 falsePoint = 获取随机玩家位置();
        Vector3 counterPoint = 获取随机玩家位置();
        Vector3 truePoint = 获取玩家中心位置();

        var seq = DOTween.Sequence().SetLink(gameObject);

        // 假体爆发
        seq.AppendCallback(() =>
        {
            播放古神特效(面具特效, falsePoint, 0.81f, 2.5f);
            播放古神特效(幻影特效, falsePoint, 0.52f, 2.2f);
            播放古神特效(虚妄特效, falsePoint, 0.33f, 1.8f);
            for (int i = 0; i < 3; i++)
            {
                float ang = i * 120f * Mathf.Deg2Rad;
                Vector3 p = falsePoint + new Vector3(Mathf.Cos(ang)*1f, Mathf.Sin(ang)*1f*0.5f, 0);
                播放古神特效(面具特效, p, 0.36f, 1.2f);
            }
            AffixVFXHelper.播放时间裂缝特效(falsePoint);
            AffixVFXHelper.播放圆环扩散特效(falsePoint, new Color(0.65f,0.95f,1f,0.4f), new Color(1f,0.22f,0.82f,0), 0.12f, 0.6f, 0.40f, 20);
            安全摄像机震动(0.14f, 攻击摄像机震动 * 0.7f, 16);
        });

        // The decoy blast is shown 0.25 s before it deals damage, which gives players a window to
        // leave its area.
        seq.AppendInterval(0.25f);
        seq.AppendCallback(() =>
        {
            播放古神特效(混沌特效, falsePoint, 0.52f, 2.0f);
            AffixVFXHelper.播放圆环扩散特效(falsePoint, new Color(1f,0.22f,0.82f,0.35f), new Color(0.65f,0.95f,1f,0), 0.10f, 0.45f, 0.30f, 20);
            // The decoy and counter hits use small fixed factors (0.18 and 0.16) that don't scale
            // with the cast counter.
            对范围玩家造成古神伤害(falsePoint, 3.0f, 0.18f, 3,
                                     伤害数字.伤害类型.暴击);
        });
        seq.AppendInterval(0.15f);

        // 反击点
        seq.AppendCallback(() =>
        {
            播放古神特效(黑法老特效, counterPoint, 0.45f, 2.2f);
            播放古神特效(虚妄特效, counterPoint, 0.39f, 1.8f);
            AffixVFXHelper.播放圆环扩散特效(counterPoint, new Color(0.95f,0.75f,0.2f,0.4f), new Color(0.65f,0.95f,1f,0), 0.12f, 0.55f, 0.38f, 20);
            安全摄像机震动(0.12f, 攻击摄像机震动 * 0.6f, 14);
        });

        seq.AppendInterval(0.2f);
        seq.AppendCallback(() =>
        {
            播放古神特效(混沌特效, counterPoint, 0.45f, 1.8f);
            播放古神特效(面具特效, counterPoint, 0.45f, 1f);
            AffixVFXHelper.播放圆环扩散特效(counterPoint, new Color(0.95f,0.75f,0.2f,0.35f), new Color(1f,0.22f,0.82f,0), 0.10f, 0.5f, 0.32f, 20);
            // The counter point fires 0.2 s after its telegraph, mirroring the decoy's pattern.
            对范围玩家造成古神伤害(counterPoint, 2.6f, 0.16f, 3,
                                     伤害数字.伤害类型.暴击);
        });

        // ✦✦✦ 极境终结：欺诈星爆真身突袭 ✦✦✦
        seq.AppendInterval(0.15f);
        seq.AppendCallback(() =>
        {
            播放古神特效(混沌特效, truePoint, 0.85f, 3.2f);
            播放古神特效(面具特效, truePoint, 0.99f, 3f);
            播放古神特效(黑法老特效, truePoint, 0.62f, 2.8f);
            播放古神特效(虚妄特效, truePoint, 0.55f, 2.5f);
            AffixVFXHelper.播放超级暴击特效(truePoint);
            AffixVFXHelper.播放时间裂缝特效(truePoint);
            AffixVFXHelper.播放圆环扩散特效(truePoint, new Color(1f,0.22f,0.82f,0.55f), new Color(0.65f,0.95f,1f,0), 0.18f, 0.9f, 0.55f, 20);
            触发古神攻击动画();
            // The boss dashes to the true point in 0.1 s, and the damage on the next line lands in
            // the same callback.
            transform.DOLocalMove(限制古神位置(truePoint), 0.1f).SetEase(Ease.InOutQuad).SetLink(gameObject);
            // This strike is the heaviest single hit of the routine: 0.6 plus 0.015 per 面具错位 cast,
            // radius 5.8.
            对范围玩家造成古神伤害(truePoint, 5.8f, 0.6f + _面具轮次 * 0.015f, 4, 伤害数字.伤害类型.暴击);
            安全摄像机震动(0.15f, 攻击摄像机震动 * 2.5f, 30);
            安全传奇BOSS缩放晃动(Vector3.one * 0.25f, 0.25f, 8, 0.88f);
        });

        seq.AppendInterval(0.2f);
        seq.AppendCallback(() =>
        {
            // 全屏欺诈轰炸
            for (int i = 0; i < 12; i++)
            {
                // Twelve masks sit about 30° apart with ±10° of jitter at 2 to 4 units; they are
                // visual only, and the damage is the all-player hit below.
                float ang = (i * 30f + Random.Range(-10f,10f)) * Mathf.Deg2Rad;
                float dist = Random.Range(2f,4f);
                Vector3 pos = truePoint + new Vector3(Mathf.Cos(ang)*dist, Mathf.Sin(ang)*dist*0.5f, 0);
                播放古神特效(面具特效, pos, 0.4f, 0.8f);
            }
            播放古神特效(幻影特效, truePoint, 0.9f, 3.5f);
            播放古神特效(混沌特效, truePoint, 0.72f, 3.2f);
            播放古神特效(面具特效, truePoint, 0.9f, 3f);
            播放古神特效(黑法老特效, truePoint, 0.59f, 2.8f);
            AffixVFXHelper.播放超级暴击特效(truePoint);
            AffixVFXHelper.播放圆环扩散特效(truePoint, new Color(0.65f,0.95f,1f,0.55f), new Color(1f,0.22f,0.82f,0), 0.2f, 1.1f, 0.6f, 28);
            // The closing all-player hit starts at 0.25 and adds 0.012 per cast.
            对全体玩家造成古神伤害(0.25f + _面具轮次 * 0.012f);
            安全摄像机震动(0.3f, 攻击摄像机震动 * 2.5f, 30);
            安全传奇BOSS缩放晃动(Vector3.one * 0.22f, 0.24f, 7, 0.85f);
        });

        // 结束技能 fires after the bombardment callback, about 0.95 s of intervals into the sequence.
        seq.OnComplete(结束技能);
    }

    // ============================================================
    // 技能5【千面剧场】面具极境：面具真身白日、虚妄、时间裂缝与全屏欺诈汇成极境
    // ============================================================
    private void 千面剧场()
    {
        开始技能();
        Vector3 center = 获取玩家中心位置();

        var seq = DOTween.Sequence().SetLink(gameObject);

        seq.AppendCallback(() =>
        {
            // The banner uses the same cyan and magenta pair that the routine's ring effects use.
            播放极境史诗演出(获取显示名(), new Color(0.65f, 0.95f, 1f, 1f), new Color(1f, 0.22f, 0.82f, 1f), 1.55f, 0.52f);
        });

        seq.AppendInterval(0.3f);
        seq.AppendCallback(() =>
        {
            播放古神特效(虚妄特效, center, 0.72f, 3.5f);
            播放古神特效(幻影特效, center, 0.68f, 3.2f);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(0.65f,0.95f,1f,0.5f), new Color(1f,0.22f,0.82f,0), 0.18f, 0.9f, 0.55f, 20);
            // 面具真身显现（搞笑变形：变大+混沌）
            transform.DOScale(new Vector3(0.5f, 1.8f, 1), 0.3f).SetEase(Ease.OutQuad).SetLink(gameObject)
                .OnComplete(() => transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutElastic, 1.2f).SetLink(gameObject));
            // 面具环绕
            for (int i = 0; i < 12; i++)
            {
                float ang = i * 30f * Mathf.Deg2Rad;
                // The ring distance ripples with sin(i × 0.6), swinging up to ±0.6 around 4 units.
                // At i = 3, sin(1.8) ≈ 0.974 gives about 4.58.
                float len = 4f + Mathf.Sin(i*0.6f)*0.6f;
                Vector3 pos = center + new Vector3(Mathf.Cos(ang)*len, Mathf.Sin(ang)*len*0.42f, 0);
                播放古神特效(面具特效, pos, 0.5f, 2f);
                播放古神特效(混沌特效, pos, 0.26f, 1.6f);
                if (i%3==0) 播放古神特效(幻影特效, pos, 0.27f, 1.4f);
            }
        });

        // 幻影全屏撒播——表演性极强，12个撒播位置
        for (int i = 0; i < 12; i++)
        {
            float ang = i * 30f * Mathf.Deg2Rad;
            // The damage points use the same ripple around 3.8 instead of 4, so each hit sits just
            // inside the visual ring. At i = 3 that is about 4.38.
            float dist = 3.8f + Mathf.Sin(i*0.6f)*0.6f;
            Vector3 pos = 限制古神位置(center + new Vector3(Mathf.Cos(ang)*dist, Mathf.Sin(ang)*dist*0.42f, 0));

            int idx = i;
            seq.AppendCallback(() =>
            {
                播放古神特效(面具特效, pos, 0.63f, 1.2f);
                播放古神特效(混沌特效, pos, 0.33f, 1.0f);
            });
            // Each point waits 0.05 s between flash and hit, so the twelve hits sweep round the
            // ring in 0.6 s.
            seq.AppendInterval(0.05f);
            seq.AppendCallback(() =>
            {
                AffixVFXHelper.播放圆环扩散特效(pos, new Color(1f,0.22f,0.82f,0.3f + idx*0.02f), new Color(0.65f,0.95f,1f,0), 0.08f, 0.35f + idx*0.03f, 0.28f, 20);
                对范围玩家造成古神伤害(pos, 1.8f, 0.20f + _面具轮次 * 0.004f, 3,
                                         伤害数字.伤害类型.暴击);
                // Only every third hit shakes the camera (i = 0, 3, 6, 9), which keeps the sweep
                // from shaking nonstop.
                if (idx%3==0) 安全摄像机震动(0.09f, 攻击摄像机震动 * 0.65f, 12);
            });
        }

        seq.AppendInterval(0.2f);

        // 面具齐攻——3波集中打击
        for (int wave = 0; wave < 3; wave++)
        {
            int waveIdx = wave;
            seq.AppendCallback(() =>
            {
                触发古神攻击动画();
                // The waves close in: radii of 3.5, 2.4 and 1.3 with 6, 8 and 10 points, each wave
                // turned another 25°.
                float rr = 3.5f - waveIdx*1.1f;
                int count = 6 + waveIdx*2;
                for (int i = 0; i < count; i++)
                {
                    // 360f / count is float division, so the points are evenly spaced: 60°, 45°
                    // and 36° apart.
                    float ang = (i * (360f/count) + waveIdx*25f) * Mathf.Deg2Rad;
                    Vector3 pos = 限制古神位置(center + new Vector3(Mathf.Cos(ang)*rr, Mathf.Sin(ang)*rr*0.4f, 0));
                    播放古神特效(混沌特效, pos, 0.42f + waveIdx*0.05f, 1.8f);
                    播放古神特效(面具特效, pos, 0.43f + waveIdx*0.03f, 1.0f);
                    if (i%2==0) 播放古神特效(幻影特效, pos, 0.3f, 1.3f);
                    if (waveIdx == 2 && i%3==0) 播放古神特效(黑法老特效, pos, 0.26f, 1.2f);
                    // Each ring point deals its own area damage, with the radius and factor rising
                    // per wave. Wave 2 uses radius 3.3 and 0.264 plus 0.008 per cast.
                    对范围玩家造成古神伤害(pos, 2.6f + waveIdx*0.35f, 0.22f + _面具轮次*0.008f + waveIdx*0.022f, 3,
                                             伤害数字.伤害类型.暴击);
                }
                AffixVFXHelper.播放圆环扩散特效(center, new Color(1f,0.22f,0.82f,0.35f + waveIdx*0.1f),
                    new Color(0.65f,0.95f,1f,0), 0.12f + waveIdx*0.04f, 0.55f + waveIdx*0.15f, 0.4f, 20);
                安全摄像机震动(0.2f + waveIdx*0.07f, 攻击摄像机震动 * (1.6f + waveIdx*0.55f), 24 + waveIdx*5);
            });
            // Waves are 0.28 s apart, and the finale follows the last wave after the same gap.
            seq.AppendInterval(0.28f);
        }

        // ✦✦✦ 极境终结：千面剧场面具超载 ✦✦✦
        seq.AppendCallback(() =>
        {
            // 面具最终闪现
            for (int i = 0; i < 5; i++)
            {
                float ang = (i * 72f + Random.Range(-15f,15f)) * Mathf.Deg2Rad;
                float dist = Random.Range(1f,3f);
                Vector3 p = center + new Vector3(Mathf.Cos(ang)*dist, Mathf.Sin(ang)*dist*0.45f, 0);
                播放古神特效(幻影特效, p, 0.52f, 0.5f);
                播放古神特效(面具特效, p, 0.5f, 0.5f);
            }
            // The boss snaps to the center in 0.1 s, then its scale springs up to 1.8× and eases
            // back to one.
            transform.DOLocalMove(限制古神位置(center), 0.1f).SetEase(Ease.InOutQuad).SetLink(gameObject)
                .OnComplete(() => {
                    transform.DOScale(Vector3.one * 1.8f, 0.25f).SetEase(Ease.OutElastic, 0.7f).SetLink(gameObject)
                        .OnComplete(() => { transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetLink(gameObject); });
                });

            // 面具真身终极
            播放古神特效(混沌特效, center, 1.23f, 5f);
            播放古神特效(虚妄特效, center, 1.10f, 4.5f);
            播放古神特效(幻影特效, center, 1.12f, 4.2f);
            播放古神特效(黑法老特效, center, 0.91f, 4f);
            播放古神特效(面具特效, center, 1.17f, 3.8f);
            AffixVFXHelper.播放末日审判特效(center);
            AffixVFXHelper.播放超级暴击特效(center);
            AffixVFXHelper.播放时间裂缝特效(center);
            播放地面残留(center, new Color(0.65f,0.25f,0.85f), 2f, 4f);
            AffixVFXHelper.播放圆环扩散特效(center, new Color(1f,0.22f,0.82f,0.75f), new Color(0.65f,0.95f,1f,0), 0.25f, 1.6f, 0.75f, 28);
            // This is the largest all-player hit in the file: 0.45 plus 0.022 per 面具错位 cast.
            对全体玩家造成古神伤害(0.45f + _面具轮次 * 0.022f);
            安全摄像机震动(0.50f, 攻击摄像机震动 * 4.0f, 42);
            安全传奇BOSS缩放晃动(Vector3.one * 0.35f, 0.35f, 14, 0.95f);

            // 将面具真身碎片残余——最后震荡
            var finalSeq = DOTween.Sequence().SetLink(gameObject);
            for (int i = 0; i < 3; i++)
            {
                // Three random flash points within ±3 horizontally and ±1.5 vertically are picked
                // once, while the sequence is built.
                Vector3 flashPos = 限制古神位置(center + new Vector3(Random.Range(-3f,3f), Random.Range(-1.5f,1.5f), 0));
                finalSeq.AppendCallback(() => {
                    播放古神特效(幻影特效, flashPos, 0.45f, 0.4f);
                    播放古神特效(面具特效, flashPos, 0.4f, 0.4f);
                });
                // These hops use DOMove on the world position, 0.06 s each, before a 0.08 s move
                // back to the center.
                finalSeq.Append(transform.DOMove(flashPos, 0.06f).SetEase(Ease.InOutQuad));
            }
            finalSeq.AppendCallback(() => 播放古神特效(混沌特效, center, 0.65f, 1f));
            finalSeq.Append(transform.DOMove(限制古神位置(center), 0.08f).SetEase(Ease.InOutQuad));
        });

        // seq completes right after the finale callback, so this fires while the finalSeq hops are
        // still running.
        seq.OnComplete(结束技能);
    }
}
