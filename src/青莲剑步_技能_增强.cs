/*
 * Casts a chain of dashes that carry the caster along curved tween paths to randomly chosen live
 * enemies, firing a projectile and layered visual effects at each arrival, then plays a closing
 * burst. 释放技能 runs the charge-up, then one 执行华丽斩击 per strike (5 + level/3, capped at 12), and the
 * last one is the finisher with its own colour, speed, spin and size. Effects come from two pools:
 * runtime-built objects keyed by a string, and prefab instances keyed by their prefab. Each effect
 * is handed out by a 获取 method and later handed back by a delayed coroutine that stops tweens,
 * particles and trails, deactivates it and queues it again. The active lists and the prefab map
 * record what is out, so OnDisable can hand everything back at once.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class 青莲剑步_技能_增强 : SkillBase
{
    [Header("技能参数")]
    public int 斩击次数 = 5;        // 基础斩击次数 = 5 + 等级/3
    /// <summary>
    /// Duration of each dash tween in seconds; the finisher dashes in 80% of this.
    /// </summary>
    public float 移动时间 = 0.12f;    // 瞬移时间（加快）
    /// <summary>
    /// Pause between strikes, clamped to at least 0.01s and skipped after the finisher.
    /// </summary>
    public float 斩击后延迟 = 0.05f;   // 斩击之间的延迟
    public Color 剑气颜色 = new Color(0.3f, 0.8f, 1f); // 剑气颜色
    public Color 终结颜色 = new Color(1f, 0.3f, 0.3f); // 终结击颜色

    [Header("华丽特效")]
    public GameObject 残影预制体;
    public GameObject 剑气轨迹预制体;
    public GameObject 斩击冲击波预制体;
    public GameObject 终结爆发预制体;

    // 残影列表
    List<GameObject> 残影列表 = new List<GameObject>();
    /// <summary>
    /// Runtime-built effects queued by key; the key is also written as the object's name, which
    /// bulk cleanup reads to find the queue.
    /// </summary>
    private readonly Dictionary<string, Queue<GameObject>> _简单特效对象池
        = new Dictionary<string, Queue<GameObject>>();
    /// <summary>
    /// Prefab instances queued by the prefab they were instantiated from.
    /// </summary>
    private readonly Dictionary<GameObject, Queue<GameObject>> _预制体特效对象池
        = new Dictionary<GameObject, Queue<GameObject>>();
    /// <summary>
    /// Links each handed-out instance to its source prefab; an instance is requeued only while it
    /// has an entry here.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> _活跃预制体特效映射
        = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Handed-out objects of both pools, kept so 清理全部池化特效 can reclaim them.
    /// </summary>
    private readonly List<GameObject> _活跃简单特效 = new List<GameObject>();
    private readonly List<GameObject> _活跃预制体特效 = new List<GameObject>();

    /// <summary>
    /// Formats the localized template with the strike count and turns literal "`n" markers into
    /// real newlines; an empty result stays empty.
    /// </summary>
    private string 获取增强描述(int 实际斩击)
    {
        string description = 严格本地化格式("技能_青莲剑步增强描述", string.Empty, 实际斩击);
        return string.IsNullOrEmpty(description)
            ? string.Empty
            : description.Replace("`n", "\n");
    }

    /// <summary>
    /// Returns the existing component or adds one, and returns null for a null object.
    /// </summary>
    private static T 获取或添加组件<T>(GameObject 对象) where T : Component
    {
        if (对象 == null)
        {
            return null;
        }

        T component = 对象.GetComponent<T>();
        return component != null ? component : 对象.AddComponent<T>();
    }

    /// <summary>
    /// Falls back to null when either the 层级 singleton or its bullet layer is missing.
    /// </summary>
    private static Transform 获取战斗特效父层()
    {
        if (层级.Instance == null || 层级.Instance.子弹层 == null)
        {
            return null;
        }

        return 层级.Instance.子弹层;
    }

    /// <summary>
    /// With a null parent the object moves to the scene root and keeps its current layer.
    /// </summary>
    private static void 挂到战斗特效父层(GameObject 对象, bool 保持世界坐标 = true)
    {
        if (对象 == null)
        {
            return;
        }

        Transform 战斗特效父层 = 获取战斗特效父层();
        对象.transform.SetParent(战斗特效父层, 保持世界坐标);
        if (战斗特效父层 != null)
        {
            对象.layer = 战斗特效父层.gameObject.layer;
        }
    }

    /// <summary>
    /// Integer division makes strikes step every three levels: level 2 gives 5, level 9 gives 8,
    /// and level 30 gives 15, which is capped to 12.
    /// </summary>
    public override void 生成主描述()
    {
        int 斩击次数 = 5 + 等级 / 3;
        int 实际斩击 = Mathf.Min(斩击次数, 12);

        string 主描述文本 = 严格本地化("技能_青莲剑步描述", string.Empty);
        string 增强描述 = 获取增强描述(实际斩击);
        if (!string.IsNullOrEmpty(增强描述))
        {
            主描述文本 += "\n" + 增强描述;
        }

        // Strikes past the cap become bonus text at 15 per extra strike; level 30 gives (15 − 12)
        // × 15 = 45, matching the 0.15 × 100 bonus in 创建华丽斩击特效.
        if (斩击次数 > 12)
        {
            float 额外倍率 = (斩击次数 - 12) * 15;
            主描述文本 += "\n" + 严格本地化格式("技能_高等级_次数转倍率", string.Empty, Mathf.RoundToInt(额外倍率));
        }
        主描述 = 主描述文本;
    }

    public override IEnumerator 释放技能()
    {
        // Nothing happens when the enemy layer has no children, not even the charge-up.
        if (层级.Instance.敌人层.childCount == 0) yield break;

        GameObject 当前目标 = null;
        int 实际斩击 = Mathf.Min(5 + 等级 / 3, 12);
        // Reset so combo text and the every-third check count from 1 on each cast.
        当前连击数 = 0;

        // 开场蓄力特效
        yield return StartCoroutine(开场蓄力());

        // If enemies run out, the loop breaks before the planned last strike, so no strike gets
        // the finisher look, yet the closing burst still plays.
        for (int i = 0; i < 实际斩击; i++)
        {
            当前目标 = 获取随机目标(当前目标);

            if (当前目标 == null) break;

            // 在移动前设置目标
            释放者.目标 = 当前目标;
            当前连击数++;

            // The finisher is the last planned strike; with 8 strikes it is i == 7.
            bool 是终结击 = (i == 实际斩击 - 1);
            yield return StartCoroutine(执行华丽斩击(当前目标, 是终结击));

            if (!是终结击)
            {
                yield return 协程优化工具.等待(Mathf.Max(0.01f, 斩击后延迟));
            }
        }

        // 终结爆发
        yield return StartCoroutine(终结爆发());

        // Hands afterimages back before their own 0.4s return timers fire.
        清理残影();
    }

    int 当前连击数 = 0;

    /// <summary>
    /// The colour tween to 剑气颜色 and back lasts 0.6s, but the wait is only 0.4s, so the first dash
    /// starts while the tint is still fading.
    /// </summary>
    IEnumerator 开场蓄力()
    {
        SpriteRenderer sr = 释放者.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.DOColor(剑气颜色, 0.3f).SetLoops(2, LoopType.Yoyo);
        }

        // 生成蓄力粒子
        生成蓄力粒子();

        yield return 协程优化工具.等待(0.4f);
    }

    /// <summary>
    /// Start and end are captured before the dash, so an enemy that moves during the tween is not
    /// followed.
    /// </summary>
    IEnumerator 执行华丽斩击(GameObject 目标, bool 是终结击)
    {
        Vector3 起点 = 释放者.transform.position;
        Vector3 终点 = 目标.transform.position;

        调整朝向(目标);

        // 生成残影
        生成残影(起点, 是终结击);

        // 华丽瞬移
        yield return StartCoroutine(华丽瞬移(起点, 终点, 是终结击));

        // 斩击特效
        创建华丽斩击特效(是终结击);

        // 角色闪烁
        SpriteRenderer sr = 释放者.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            Color 闪烁色 = 是终结击 ? 终结颜色 : 剑气颜色;
            sr.DOColor(闪烁色, 0.1f).SetLoops(2, LoopType.Yoyo);
        }

        // 连击指示
        if (当前连击数 % 3 == 0 || 是终结击)
        {
            显示连击数(是终结击);
        }
    }

    /// <summary>
    /// The arc bends through a midpoint pushed sideways along the direction rotated 90° in the XY
    /// plane; from (0,0) to (4,0) the midpoint is (2,0.8), or (2,1.5) for the finisher.
    /// </summary>
    IEnumerator 华丽瞬移(Vector3 起点, Vector3 终点, bool 是终结击)
    {
        Vector3 dir = (终点 - 起点).normalized;
        Vector3 perpendicular = new Vector3(-dir.y, dir.x, 0);

        float 曲线偏移 = 是终结击 ? 1.5f : 0.8f;
        Vector3 中点 = (起点 + 终点) * 0.5f + perpendicular * 曲线偏移;

        // 生成剑气轨迹
        生成剑气轨迹(是终结击);

        float 瞬移时间 = 是终结击 ? 移动时间 * 0.8f : 移动时间;

        Sequence seq = DOTween.Sequence();

        seq.Append(释放者.transform.DOPath(new Vector3[] { 中点, 终点 }, 瞬移时间, PathType.CatmullRom, PathMode.Full3D, 10)
            .SetEase(是终结击 ? Ease.InOutQuad : Ease.OutQuad));

        if (是终结击)
        {
            // Join runs the 720° spin at the same time as the path instead of after it.
            seq.Join(释放者.transform.DORotate(new Vector3(0, 0, 720), 瞬移时间, RotateMode.FastBeyond360));
        }

        yield return seq.WaitForCompletion();

        if (是终结击)
        {
            // Puts the caster upright after the spin; 生成残影 copies this rotation onto the next
            // afterimage.
            释放者.transform.rotation = Quaternion.identity;
        }
    }

    void 创建华丽斩击特效(bool 是终结击)
    {
        // Without a projectile prefab this returns early, so no shock wave or slash particles
        // appear either.
        if (子弹 == null) return;

        // Offsets 0.06 against the facing given by the sign of localScale.x, scaled by scene
        // scale; scale.x 1 with 场景缩放 2 gives −0.12.
        float 偏移 = (释放者.transform.localScale.x > 0 ? -1 : 1) * 0.06f;
        偏移 *= 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
        Vector3 生成位置 = 释放者.transform.position + new Vector3(偏移, 0, 0);

        // 生成剑气子弹
        GameObject bullet = 创建自由子弹(子弹, 生成位置);

        // Bonus damage applies only above the cap; level 24 gives 13 strikes, so 0.15 × 100 adds
        // 15 to 伤害倍率, and the finisher adds another 50.
        int 当前斩击次数 = 5 + 等级 / 3;
        if (当前斩击次数 > 12 && bullet != null)
        {
            float 额外倍率 = (当前斩击次数 - 12) * 0.15f;
            子弹Base bulletComp = bullet.GetComponent<子弹Base>();
            if (bulletComp != null)
            {
                bulletComp.伤害倍率 += (long)(额外倍率 * 100);
                if (是终结击)
                {
                    bulletComp.伤害倍率 += 50;
                }
            }
        }

        // 斩击波
        if (斩击冲击波预制体 != null)
        {
            // The wave grows from zero to 1 (2 for the finisher) over 0.3s and fades over 0.5s,
            // when it is handed back.
            GameObject wave = 获取预制体特效对象(斩击冲击波预制体, 生成位置, Quaternion.identity, null);
            
            float 波浪大小 = 是终结击 ? 2f : 1f;
            wave.transform.localScale = Vector3.zero;
            wave.transform.DOScale(Vector3.one * 波浪大小, 0.3f).SetEase(Ease.OutQuad);
            
            SpriteRenderer sr = wave.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.color = 是终结击 ? 终结颜色 : 剑气颜色;
                sr.DOFade(0, 0.5f);
            }

            安排归还预制体特效(wave, 0.5f);
        }

        // 生成斩击粒子
        生成斩击粒子(生成位置, 是终结击);
    }

    IEnumerator 终结爆发()
    {
        if (终结爆发预制体 != null)
        {
            // The burst scales from zero to 3 with an overshoot ease and is handed back after
            // 1.5s, so it outlives the 0.4s wait below.
            GameObject fx = 获取预制体特效对象(终结爆发预制体, 释放者.transform.position, Quaternion.identity, null);
            
            fx.transform.localScale = Vector3.zero;
            fx.transform.DOScale(Vector3.one * 3f, 0.4f).SetEase(Ease.OutBack);
            
            安排归还预制体特效(fx, 1.5f);
        }

        SpriteRenderer sr = 释放者.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.DOColor(终结颜色, 0.2f).SetLoops(3, LoopType.Yoyo);
        }

        生成环形冲击波();

        yield return 协程优化工具.等待(0.4f);
    }

    /// <summary>
    /// Position, rotation and scale are set after 获取简单特效对象, which resets rotation and scale on
    /// every reuse.
    /// </summary>
    void 生成残影(Vector3 位置, bool 是终结击)
    {
        GameObject ghost = 获取简单特效对象("剑步残影");
        
        ghost.transform.position = 位置;
        ghost.transform.rotation = 释放者.transform.rotation;
        ghost.transform.localScale = 释放者.transform.localScale;
        
        SpriteRenderer srOriginal = 释放者.GetComponent<SpriteRenderer>();
        // If the caster has no SpriteRenderer, the afterimage gets a renderer with no sprite
        // copied and stays invisible.
        SpriteRenderer srGhost = 获取或添加组件<SpriteRenderer>(ghost);
        
        if (srOriginal != null)
        {
            srGhost.sprite = srOriginal.sprite;
            srGhost.sortingLayerName = srOriginal.sortingLayerName;
            // One sorting step below the caster keeps the afterimage drawn behind it.
            srGhost.sortingOrder = srOriginal.sortingOrder - 1;
            
            Color 残影色 = 是终结击 ? 终结颜色 : 剑气颜色;
            srGhost.color = new Color(残影色.r, 残影色.g, 残影色.b, 0.6f);
        }
        
        // 残影淡出
        srGhost.DOFade(0, 0.4f);
        // The growth is relative to the copied scale, so a flipped caster with negative x stays
        // flipped.
        ghost.transform.DOScale(ghost.transform.localScale * 1.3f, 0.4f);

        残影列表.Add(ghost);
        安排归还简单特效("剑步残影", ghost, 0.4f);
    }

    void 生成剑气轨迹(bool 是终结击)
    {
        if (剑气轨迹预制体 != null)
        {
            // Parenting to the caster makes the trail follow it along the dash; it is handed back
            // after 1s.
            GameObject trail = 获取预制体特效对象(剑气轨迹预制体, 释放者.transform.position, Quaternion.identity, 释放者.transform);
            trail.transform.SetParent(释放者.transform);
            
            TrailRenderer tr = trail.GetComponent<TrailRenderer>();
            if (tr != null)
            {
                Color 轨迹色 = 是终结击 ? 终结颜色 : 剑气颜色;
                tr.startColor = 轨迹色;
                tr.endColor = new Color(轨迹色.r, 轨迹色.g, 轨迹色.b, 0f);
                tr.widthMultiplier = 是终结击 ? 0.5f : 0.3f;
            }
            
            安排归还预制体特效(trail, 1f);
        }
    }

    void 生成蓄力粒子()
    {
        GameObject particle = 获取简单特效对象("蓄力粒子");
        
        particle.transform.position = 释放者.transform.position;
        
        // The particle settings are written again on every call because a pooled object may come
        // back unconfigured or newly created.
        ParticleSystem ps = 获取或添加组件<ParticleSystem>(particle);
        
        var main = ps.main;
        main.startLifetime = 0.5f;
        main.startSpeed = 2f;
        main.startSize = 0.1f;
        main.startColor = 剑气颜色;
        main.maxParticles = 30;
        
        var emission = ps.emission;
        emission.rateOverTime = 60f;
        
        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 1f;

        安排归还简单特效("蓄力粒子", particle, 0.5f);
    }

    /// <summary>
    /// A single burst at time 0 emits 30 particles, or 50 for the finisher; the 1s return covers
    /// their 0.5s lifetime.
    /// </summary>
    void 生成斩击粒子(Vector3 位置, bool 是终结击)
    {
        GameObject particle = 获取简单特效对象("斩击粒子");
        
        particle.transform.position = 位置;
        
        ParticleSystem ps = 获取或添加组件<ParticleSystem>(particle);
        
        var main = ps.main;
        main.startLifetime = 0.5f;
        main.startSpeed = new ParticleSystem.MinMaxCurve(3f, 6f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.15f);
        main.startColor = 是终结击 ? 终结颜色 : 剑气颜色;
        main.maxParticles = 是终结击 ? 50 : 30;
        
        var emission = ps.emission;
        emission.SetBursts(new ParticleSystem.Burst[] {
            new ParticleSystem.Burst(0f, (short)(是终结击 ? 50 : 30))
        });
        
        var shape = ps.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 30f;

        安排归还简单特效("斩击粒子", particle, 1f);
    }

    void 生成环形冲击波()
    {
        GameObject ring = 获取简单特效对象("环形冲击波");
        
        ring.transform.position = 释放者.transform.position;
        
        SpriteRenderer sr = 获取或添加组件<SpriteRenderer>(ring);
        // The ring sprite is loaded from Resources under "Circle" on each call.
        sr.sprite = Resources.Load<Sprite>("Circle");
        sr.color = new Color(终结颜色.r, 终结颜色.g, 终结颜色.b, 0.5f);
        sr.sortingOrder = 10;
        
        ring.transform.localScale = Vector3.zero;
        ring.transform.DOScale(Vector3.one * 5f, 0.5f).SetEase(Ease.OutQuad);
        sr.DOFade(0, 0.5f);

        安排归还简单特效("环形冲击波", ring, 0.5f);
    }

    /// <summary>
    /// Shows nothing when there is no GamePlay instance; the crit damage type is used only to carry
    /// the styled text.
    /// </summary>
    void 显示连击数(bool 是终结击)
    {
        if (GamePlay.Instance != null)
        {
            string 连击文本 = 是终结击 
                ? $"<color=#FF3333>{当前连击数} HITS! FINISH!</color>" 
                : $"<color=#00FFFF>{当前连击数} COMBO!</color>";
                
            Vector3 位置 = 释放者.transform.position + Vector3.up * 1.5f;
            GamePlay.Instance.发射飞字(位置, 伤害数字.伤害类型.暴击, 连击文本);
        }
    }

    void 调整朝向(GameObject 目标)
    {
        if (目标 == null) return;
        float 差值 = 目标.transform.position.x - 释放者.transform.position.x;
        // Equal x positions count as facing left.
        释放者.朝向右 = 差值 > 0;
    }

    /// <summary>
    /// Reservoir sampling: the k-th eligible enemy other than the current one replaces the pick
    /// with chance 1/k, so with A, B and C each ends up chosen one time in three.
    /// </summary>
    GameObject 获取随机目标(GameObject 当前目标)
    {
        Transform 敌人层 = 层级.Instance.敌人层;
        if (敌人层 == null || 敌人层.childCount == 0)
        {
            return null;
        }

        GameObject fallbackTarget = null;
        GameObject nextRandomTarget = null;
        int candidateCount = 0;

        foreach (Transform child in 敌人层)
        {
            GameObject candidate = child.gameObject;
            if (!candidate.activeSelf)
            {
                continue;
            }

            character enemy = child.GetComponent<character>();
            // Eligible means active, carrying a character, with positive true_hp and not in the
            // dead state.
            if (enemy == null || enemy.true_hp <= 0 || enemy.状态 == 角色状态.死亡)
            {
                continue;
            }

            if (fallbackTarget == null)
            {
                fallbackTarget = candidate;
            }

            if (candidate == 当前目标)
            {
                continue;
            }

            candidateCount++;
            if (UnityEngine.Random.Range(0, candidateCount) == 0)
            {
                nextRandomTarget = candidate;
            }
        }

        // The pick is null only when every eligible enemy is the current target, so the fallback
        // repeats that target.
        return nextRandomTarget != null ? nextRandomTarget : fallbackTarget;
    }

    void 清理残影()
    {
        foreach (GameObject ghost in 残影列表)
        {
            if (ghost != null)
            {
                立即归还简单特效(string.Empty, ghost);
            }
        }
        残影列表.Clear();
    }

    /// <summary>
    /// Destroyed objects still queued compare equal to null and are dropped until a live one is
    /// found; an empty queue yields a new empty GameObject named by the key.
    /// </summary>
    GameObject 获取简单特效对象(string 键)
    {
        if (!_简单特效对象池.TryGetValue(键, out Queue<GameObject> 对象池))
        {
            对象池 = new Queue<GameObject>();
            _简单特效对象池[键] = 对象池;
        }

        GameObject 对象 = null;
        while (对象池.Count > 0 && 对象 == null)
        {
            对象 = 对象池.Dequeue();
        }

        if (对象 == null)
        {
            对象 = new GameObject(键);
        }

        // Reuse resets name, parent, scale and rotation, and enables the renderer that the return
        // step disabled; callers set the position.
        对象.name = 键;
        挂到战斗特效父层(对象, true);
        对象.transform.localScale = Vector3.one;
        对象.transform.rotation = Quaternion.identity;
        对象.SetActive(true);

        SpriteRenderer 渲染器 = 对象.GetComponent<SpriteRenderer>();
        if (渲染器 != null)
        {
            渲染器.enabled = true;
        }

        if (!_活跃简单特效.Contains(对象))
        {
            _活跃简单特效.Add(对象);
        }

        return 对象;
    }

    GameObject 获取预制体特效对象(GameObject 预制体, Vector3 位置, Quaternion 旋转, Transform 父级)
    {
        if (预制体 == null)
        {
            return null;
        }

        if (!_预制体特效对象池.TryGetValue(预制体, out Queue<GameObject> 对象池))
        {
            对象池 = new Queue<GameObject>();
            _预制体特效对象池[预制体] = 对象池;
        }

        GameObject 对象 = null;
        while (对象池.Count > 0 && 对象 == null)
        {
            对象 = 对象池.Dequeue();
        }

        if (对象 == null)
        {
            对象 = UnityEngine.Object.Instantiate(预制体);
        }

        // Parenting with worldPositionStays false comes before setting the world position, so the
        // given position holds under any parent.
        对象.transform.SetParent(父级, false);
        对象.transform.position = 位置;
        对象.transform.rotation = 旋转;
        对象.transform.localScale = Vector3.one;
        对象.SetActive(true);

        var 轨迹列表 = 对象.GetComponentsInChildren<TrailRenderer>(true);
        for (int i = 0; i < 轨迹列表.Length; i++)
        {
            // Emission is turned back on because returning an instance turns it off.
            轨迹列表[i].emitting = true;
        }

        _活跃预制体特效映射[对象] = 预制体;
        if (!_活跃预制体特效.Contains(对象))
        {
            _活跃预制体特效.Add(对象);
        }

        return 对象;
    }

    void 安排归还简单特效(string 键, GameObject 对象, float 延迟)
    {
        StartCoroutine(延迟归还简单特效(键, 对象, 延迟));
    }

    IEnumerator 延迟归还简单特效(string 键, GameObject 对象, float 延迟)
    {
        // The 0.01s floor keeps even a zero delay from handing an object back in the same frame it
        // was shown.
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        立即归还简单特效(键, 对象);
    }

    /// <summary>
    /// Reparenting under this skill happens only while the skill is active in the hierarchy and the
    /// object is not already its child.
    /// </summary>
    void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        if (目标Transform == null || !gameObject.activeInHierarchy || 目标Transform.parent == transform)
        {
            return;
        }

        目标Transform.SetParent(transform, false);
    }

    void 立即归还简单特效(string 键, GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        // Kills only the transform's tweens without completing them, so scale tweens stop where
        // they are.
        对象.transform.DOKill(false);

        TrailRenderer 轨迹 = 对象.GetComponent<TrailRenderer>();
        if (轨迹 != null)
        {
            轨迹.emitting = false;
            轨迹.Clear();
        }

        ParticleSystem 粒子 = 对象.GetComponent<ParticleSystem>();
        if (粒子 != null)
        {
            粒子.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子.Clear(true);
        }

        SpriteRenderer 渲染器 = 对象.GetComponent<SpriteRenderer>();
        if (渲染器 != null)
        {
            渲染器.enabled = false;
        }

        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        _活跃简单特效.Remove(对象);

        if (!_简单特效对象池.TryGetValue(键, out Queue<GameObject> 对象池))
        {
            对象池 = new Queue<GameObject>();
            _简单特效对象池[键] = 对象池;
        }

        对象池.Enqueue(对象);
    }

    void 安排归还预制体特效(GameObject 对象, float 延迟)
    {
        StartCoroutine(延迟归还预制体特效(对象, 延迟));
    }

    IEnumerator 延迟归还预制体特效(GameObject 对象, float 延迟)
    {
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        立即归还预制体特效(对象);
    }

    /// <summary>
    /// Removing the map entry means a second return of the same instance finds no entry and does
    /// not requeue it.
    /// </summary>
    void 立即归还预制体特效(GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        对象.transform.DOKill(false);

        var 粒子列表 = 对象.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < 粒子列表.Length; i++)
        {
            var 粒子 = 粒子列表[i];
            粒子.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子.Clear(true);
        }

        var 轨迹列表 = 对象.GetComponentsInChildren<TrailRenderer>(true);
        for (int i = 0; i < 轨迹列表.Length; i++)
        {
            var 轨迹 = 轨迹列表[i];
            轨迹.emitting = false;
            轨迹.Clear();
        }

        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        _活跃预制体特效.Remove(对象);

        if (_活跃预制体特效映射.TryGetValue(对象, out GameObject 预制体))
        {
            _活跃预制体特效映射.Remove(对象);
            if (!_预制体特效对象池.TryGetValue(预制体, out Queue<GameObject> 对象池))
            {
                对象池 = new Queue<GameObject>();
                _预制体特效对象池[预制体] = 对象池;
            }

            对象池.Enqueue(对象);
        }
    }

    /// <summary>
    /// Loops run backwards because each return removes the object from the list being walked.
    /// </summary>
    void 清理全部池化特效()
    {
        for (int i = 残影列表.Count - 1; i >= 0; i--)
        {
            if (残影列表[i] != null)
            {
                立即归还简单特效("剑步残影", 残影列表[i]);
            }
        }
        残影列表.Clear();

        for (int i = _活跃简单特效.Count - 1; i >= 0; i--)
        {
            if (_活跃简单特效[i] != null)
            {
                // Uses the object's name as the key, since 获取简单特效对象 names each object after its
                // pool key.
                立即归还简单特效(_活跃简单特效[i].name, _活跃简单特效[i]);
            }
        }

        for (int i = _活跃预制体特效.Count - 1; i >= 0; i--)
        {
            if (_活跃预制体特效[i] != null)
            {
                立即归还预制体特效(_活跃预制体特效[i]);
            }
        }
    }

    void OnDisable()
    {
        清理全部池化特效();
        if (释放者 != null)
        {
            // Also stops any dash, spin or tint tweens still running on the caster's transform.
            DOTween.Kill(释放者.transform);
        }
    }
}
