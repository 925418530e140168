/*
 * A short-lived summoned copy that circles the nearest living, acting player, hits players within
 * a radius, and takes damage from player-team projectiles. 初始化 must run first: it adds the
 * renderer, trigger collider and kinematic body, fills HP and plays a rise-in tween. Update then
 * handles lifetime, orbiting and attacks each frame, and pauses while a dance sequence runs.
 * Static fields are shared by all copies: a counter gives each copy one of four orbit slots, and a
 * shared timer plus flag let only one copy at a time start the 执行仪式舞步 dance.
 */
using UnityEngine;
using DG.Tweening;

public class 莎布复制体 : MonoBehaviour
{
    public long true_maxHP = 2000;
    public long true_hp;
    public long true_最小物理伤害 = 80;
    public long true_最大物理伤害 = 120;
    /// <summary>
    /// Lifetime in seconds, counted from 初始化; once it is reached, Update calls 死亡 whatever the HP.
    /// </summary>
    public float 存活时间 = 12f;
    public float 攻击间隔 = 0.6f;
    public float 攻击半径 = 1.2f;

    private float _生成时间;
    private float _下次攻击时间;
    private SpriteRenderer _sr;
    private Transform _目标;
    private bool _已死亡;
    /// <summary>
    /// Orbit slot 0 to 3, the instance counter modulo 4; each slot shifts the orbit angle by 90
    /// degrees so copies spread around the target.
    /// </summary>
    private int _序号;
    private Sequence _仪式序列;
    private static int _实例计数;

    // 环绕/仪式参数
    private const float 环绕半径 = 1.0f;
    private const float 角速度 = 100f;
    private const float 仪式周期 = 4f;
    /// <summary>
    /// Shared by every copy: the earliest Time.time a dance may start, used with _仪式已注册 so that
    /// only one dance runs at a time.
    /// </summary>
    private static float _共享仪式计时;
    private static bool _仪式已注册;

    public void 初始化(Sprite 精灵, Vector3 位置, float 缩放, Color 色调)
    {
        transform.position = 位置;
        transform.localScale = Vector3.one * 缩放;
        _sr = gameObject.GetComponent<SpriteRenderer>();
        if (_sr == null) _sr = gameObject.AddComponent<SpriteRenderer>();
        _sr.sprite = 精灵;
        _sr.color = 色调;
        _sr.sortingOrder = 5;

        var col = gameObject.GetComponent<CircleCollider2D>();
        if (col == null) col = gameObject.AddComponent<CircleCollider2D>();
        col.radius = 0.25f;
        col.isTrigger = true;
        var rb = gameObject.GetComponent<Rigidbody2D>();
        if (rb == null) rb = gameObject.AddComponent<Rigidbody2D>();
        rb.gravityScale = 0f;
        rb.freezeRotation = true;
        rb.bodyType = RigidbodyType2D.Kinematic;

        int monsterLayer = LayerMask.NameToLayer("Monster");
        if (monsterLayer >= 0) gameObject.layer = monsterLayer;

        true_hp = true_maxHP;
        _生成时间 = Time.time;
        _下次攻击时间 = Time.time + 1f;
        _序号 = _实例计数 % 4;
        _实例计数++;

        Vector3 目标位置 = 位置;
        // Starts half a unit below 目标位置 and tweens up into place while scaling; SetLink kills
        // these tweens if the object is destroyed first.
        transform.position = 目标位置 + Vector3.down * 0.5f;
        transform.DOScale(Vector3.one * 缩放, 0.3f).SetEase(Ease.OutBack).SetLink(gameObject);
        transform.DOMove(目标位置, 0.3f).SetEase(Ease.OutQuad).SetLink(gameObject);

        AffixVFXHelper.播放圆环扩散特效(目标位置, new Color(0.35f, 1f, 0.42f, 0.6f), new Color(0.9f, 0.15f, 0.95f, 0f), 0.1f, 0.6f, 0.35f, 18);
        AffixVFXHelper.播放闪光核心特效(目标位置, new Color(0.5f, 1f, 0.4f), 0.18f, 0.4f);
    }

    void Update()
    {
        if (_已死亡) return;
        if (Time.time - _生成时间 >= 存活时间) { 死亡(); return; }

        // While the dance sequence is active its tweens drive the position, so orbiting and normal
        // attacks are skipped.
        if (_仪式序列 != null && _仪式序列.IsActive()) return;

        刷新目标();
        if (_目标 == null) return;

        // 环绕运动：简易椭圆绕玩家
        float t = Time.time - _生成时间;
        // Example: slot 2 at t = 0.5 s gives 180 + 50 = 230 degrees; the vertical radius is scaled
        // by 0.55, which flattens the circle into an ellipse.
        float ang = (_序号 * 90f + t * 角速度) * Mathf.Deg2Rad;
        Vector3 环绕位置 = _目标.position + new Vector3(Mathf.Cos(ang) * 环绕半径, Mathf.Sin(ang) * 环绕半径 * 0.55f, 0f);
        transform.position = Vector3.Lerp(transform.position, 环绕位置, 6f * Time.deltaTime);

        // 朝向移动方向
        var 移动方向 = 环绕位置 - transform.position;
        // The ±0.01 dead zone keeps the sprite from flipping on tiny horizontal jitter.
        if (移动方向.x > 0.01f) _sr.flipX = false;
        else if (移动方向.x < -0.01f) _sr.flipX = true;

        // 仪式触发：全局计时器到达且当前没有仪式在进行
        if (t > 1.5f && Time.time >= _共享仪式计时 && !_仪式已注册)
        {
            // Only a copy alive for more than 1.5 s may start a dance; setting the flag and
            // pushing the shared timer 4 s ahead first keeps other copies out.
            _仪式已注册 = true;
            _共享仪式计时 = Time.time + 仪式周期;
            执行仪式舞步();
            return;
        }

        // 普通攻击
        if (Time.time >= _下次攻击时间)
        {
            _下次攻击时间 = Time.time + 攻击间隔;
            执行攻击();
        }
    }

    // ===== 仪式舞步：冲向-拉回-冲回-收招 =====
    private void 执行仪式舞步()
    {
        if (_目标 == null || _已死亡) return;
        if (_仪式序列 != null) _仪式序列.Kill();
        _仪式序列 = DOTween.Sequence();
        _仪式序列.SetLink(gameObject);

        // The target position is captured once, so the path ignores later target movement: to this
        // copy's slot point, into the center, then out to the opposite point.
        Vector3 center = _目标.position;
        float finishAng = _序号 * 90f * Mathf.Deg2Rad;
        Vector3 fromPos = center + new Vector3(Mathf.Cos(finishAng) * 环绕半径, Mathf.Sin(finishAng) * 环绕半径 * 0.55f, 0f);
        Vector3 finishPos = center + new Vector3(Mathf.Cos(finishAng + Mathf.PI) * 环绕半径, Mathf.Sin(finishAng + Mathf.PI) * 环绕半径 * 0.55f, 0f);

        _仪式序列.AppendCallback(() => { 残影(transform.position); });
        _仪式序列.Append(transform.DOMove(fromPos, 0.2f).SetEase(Ease.InOutSine));
        _仪式序列.AppendInterval(0.25f);
        _仪式序列.AppendCallback(() => { 残影(fromPos); });
        _仪式序列.Append(transform.DOMove(center, 0.15f).SetEase(Ease.InCubic));
        // The hit lands at the captured center, so 执行攻击 reaches the players within 攻击半径 of that
        // point.
        _仪式序列.AppendCallback(() => { 残影(center); 执行攻击(); AffixVFXHelper.播放圆环扩散特效(center, new Color(0.5f, 1f, 0.3f, 0.45f), new Color(1f, 0.3f, 0.8f, 0f), 0.06f, 0.4f, 0.2f, 10); });
        _仪式序列.AppendInterval(0.08f);
        _仪式序列.AppendCallback(() => { 残影(center); });
        _仪式序列.Append(transform.DOMove(finishPos, 0.18f).SetEase(Ease.OutCubic));
        _仪式序列.AppendInterval(0.3f);
        // The flag clears only at the end, about 1.16 s in, so the next dance also waits for this
        // one to finish.
        _仪式序列.AppendCallback(() => { _仪式已注册 = false; });
    }

    private void 残影(Vector3 pos)
    {
        if (_sr == null || _sr.sprite == null) return;
        // Each afterimage is its own object at 0.3 alpha, one sorting order below the copy; it
        // fades over 0.3 s and then destroys itself.
        var ghost = new GameObject("残影");
        ghost.transform.position = pos;
        ghost.transform.localScale = transform.localScale;
        var gs = ghost.AddComponent<SpriteRenderer>();
        gs.sprite = _sr.sprite;
        gs.flipX = _sr.flipX;
        gs.color = new Color(_sr.color.r, _sr.color.g, _sr.color.b, 0.3f);
        gs.sortingOrder = 4;
        gs.DOFade(0f, 0.3f).SetEase(Ease.OutQuad).OnComplete(() => { Destroy(ghost); });
    }

    private void 刷新目标()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return;
        float min = float.MaxValue;
        Transform 最近 = null;
        foreach (Transform p in 层级.Instance.玩家层)
        {
            var c = p.GetComponent<character>();
            // Players that are dead or have 允许行为 false are skipped; if none are left, _目标 is null
            // and Update stops there for the frame.
            if (c == null || c.true_hp <= 0 || !c.允许行为) continue;
            var d = Vector3.Distance(transform.position, p.position);
            if (d < min) { min = d; 最近 = p; }
        }
        _目标 = 最近;
    }

    private void 执行攻击()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return;
        foreach (Transform p in 层级.Instance.玩家层)
        {
            var c = p.GetComponent<character>();
            if (c == null || c.true_hp <= 0) continue;
            if (Vector3.Distance(transform.position, p.position) > 攻击半径) continue;
            // The int overload of Random.Range excludes its upper bound, so the + 1 lets the
            // maximum roll: 80 to 120 inclusive.
            int dmg = Random.Range((int)true_最小物理伤害, (int)true_最大物理伤害 + 1);
            c.扣除生命值(dmg, null);
            GamePlay.Instance?.发射飞字(c.transform.position, 伤害数字.伤害类型.普通, dmg.ToString());
            AffixVFXHelper.播放闪光核心特效(p.position, new Color(0.45f, 0.95f, 0.3f), 0.08f, 0.18f);
        }
    }

    public void 扣除生命值(long 伤害)
    {
        if (_已死亡) return;
        true_hp -= 伤害;
        var sr = _sr;
        sr?.DOColor(Color.red, 0.05f).SetLoops(2, LoopType.Yoyo).SetLink(gameObject);
        if (true_hp <= 0) 死亡();
    }

    private void 死亡()
    {
        if (_已死亡) return;
        _已死亡 = true;
        _仪式已注册 = false;
        AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(0.35f, 1f, 0.42f, 0.5f),
            new Color(0.9f, 0.15f, 0.95f, 0f), 0.15f, 0.7f, 0.4f, 16);
        AffixVFXHelper.播放闪光核心特效(transform.position, new Color(0.5f, 1f, 0.4f), 0.22f, 0.35f);
        transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack).SetLink(gameObject)
            .OnComplete(() => { Destroy(gameObject); });
    }

    void OnDestroy()
    {
        // Keeps the counter in step with the live copies for slot assignment, and never lets it go
        // below zero.
        _实例计数 = Mathf.Max(0, _实例计数 - 1);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (_已死亡) return;
        var b = other.GetComponent<子弹Base>();
        if (b == null || b.已销毁 || b.释放人 == null) return;
        var caster = b.释放人;
        if (caster.角色队伍 != character.队伍.玩家) return;
        double baseDmg = (b.父技能 != null && (b.父技能.类型 == SkillBase.技能类型.魔法 || b.父技能.类型 == SkillBase.技能类型.召唤))
            ? character.安全随机整数包含上限(caster.true_最小魔法伤害, caster.true_最大魔法伤害)
            : character.安全随机整数包含上限(caster.true_最小物理伤害, caster.true_最大物理伤害);
        // The base rolls from the magic range for 魔法 or 召唤 parent skills and from the physical
        // range otherwise; 伤害倍率 is a percentage, so 150 on a base of 200 gives 300, and results of
        // zero or less become 1.
        long dmg = (long)(b.伤害倍率 / 100d * baseDmg);
        if (dmg <= 0) dmg = 1;
        扣除生命值(dmg);
        GamePlay.Instance?.发射飞字(transform.position, 伤害数字.伤害类型.普通, dmg.ToString());
    }
}
