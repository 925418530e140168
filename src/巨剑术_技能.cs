/*
 * Plays a six-phase giant-sword skill as one coroutine: a summon circle and light beam, a sword
 * that drops from above, the caster leaping to grab it, a charge-up, spinning slashes that fire
 * slash bullets, expanding shock rings with a ground crack, and a landing. Each phase is a
 * coroutine that 释放技能 awaits in order, and all share 原始位置 and 当前巨剑, so the sword must exist before
 * the jump and charge phases run. Visual effects come from three pools: the sword pool, name-keyed
 * pools of bare GameObjects and prefab-keyed pools. Each effect is returned after a delay and
 * tracked in active lists so OnDisable can take back whatever is still out.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

public class 巨剑术_技能 : SkillBase
{
    [Header("华丽特效")]
    public GameObject 巨剑预制体;
    public GameObject 召唤法阵预制体;
    public GameObject 降临光柱预制体;
    public GameObject 蓄力粒子预制体;
    public GameObject 斩击波预制体;
    public GameObject 冲击波预制体;
    public GameObject 地面龟裂预制体;
    
    [Header("技能参数")]
    public float 巨剑降临时间 = 0.8f;
    public float 跳跃时间 = 0.4f;
    public float 蓄力时间 = 0.6f;
    public float 旋转斩击时间 = 0.8f;
    public float 巨剑缩放 = 3f;
    public int 旋转圈数 = 2;
    
    public Color 召唤颜色 = new Color(1f, 0.8f, 0.2f); // 金色
    public Color 蓄力颜色 = new Color(1f, 0.3f, 0.3f); // 红色
    public Color 斩击颜色 = new Color(0.3f, 0.8f, 1f); // 蓝色
    
    /// <summary>
    /// Created in the summon phase, made a child of the caster in the jump phase, then faded and
    /// handed to the delayed sword return in the finish phase.
    /// </summary>
    private GameObject 当前巨剑;
    /// <summary>
    /// Caster position captured at cast start; the summon, crack and landing effects are placed
    /// relative to it, and the caster is moved back to it at the end.
    /// </summary>
    private Vector3 原始位置;
    /// <summary>
    /// Slash bullets from 创建自由子弹 are not pooled; this list exists only so 清理斩击波 can destroy them.
    /// </summary>
    private List<GameObject> 斩击波列表 = new List<GameObject>();
    private readonly Queue<GameObject> _巨剑对象池 = new Queue<GameObject>();
    /// <summary>
    /// Keyed by effect name; 获取简单特效对象 sets each object's name to its key, which lets OnDisable use
    /// the name as the key when returning it.
    /// </summary>
    private readonly Dictionary<string, Queue<GameObject>> _简单特效对象池 = new Dictionary<string, Queue<GameObject>>();
    private readonly Dictionary<GameObject, Queue<GameObject>> _预制体特效对象池 = new Dictionary<GameObject, Queue<GameObject>>();
    /// <summary>
    /// Maps each active pooled prefab instance to the prefab it came from, so the return step can
    /// find the right queue.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> _活跃预制体特效映射 = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// The two active lists hold what is currently out of the pools, so OnDisable can return it
    /// early.
    /// </summary>
    private readonly List<GameObject> _活跃简单特效 = new List<GameObject>();
    private readonly List<GameObject> _活跃预制体特效 = new List<GameObject>();

    /// <summary>
    /// Returns null only for a null object; otherwise reuses an existing component, so pooled
    /// objects keep their renderers and particle systems between uses.
    /// </summary>
    private static T 获取或添加组件<T>(GameObject 对象) where T : Component
    {
        if (对象 == null)
        {
            return null;
        }

        T 组件 = 对象.GetComponent<T>();
        return 组件 != null ? 组件 : 对象.AddComponent<T>();
    }

    /// <summary>
    /// Falls back to null, which puts effects at the scene root when no 层级 instance or bullet layer
    /// exists.
    /// </summary>
    private static Transform 获取战斗特效父层()
    {
        return 层级.Instance != null && 层级.Instance.子弹层 != null ? 层级.Instance.子弹层 : null;
    }

    /// <summary>
    /// The layer is copied only when a parent layer was found; with no parent the object keeps its
    /// current layer.
    /// </summary>
    private static void 挂到战斗特效父层(GameObject 对象, bool 保持世界坐标 = true)
    {
        if (对象 == null)
        {
            return;
        }

        Transform 父层 = 获取战斗特效父层();
        对象.transform.SetParent(父层, 保持世界坐标);
        if (父层 != null)
        {
            对象.layer = 父层.gameObject.layer;
        }
    }

    public override void 生成主描述()
    {
        主描述 = LocalizationManager.GetTranslation("技能_巨剑术描述");
    }
    
    public override IEnumerator 释放技能()
    {
        // Must be captured before phase 1, which places the summon circle and sword relative to
        // it.
        原始位置 = 释放者.transform.position;
        
        // 阶段1：巨剑降临
        yield return StartCoroutine(召唤巨剑降临());
        
        // 阶段2：跳跃抓起巨剑
        yield return StartCoroutine(跳跃抓剑());
        
        // 阶段3：蓄力阶段
        yield return StartCoroutine(蓄力阶段());
        
        // 阶段4：旋转斩击
        yield return StartCoroutine(旋转斩击());
        
        // 阶段5：冲击波扩散
        yield return StartCoroutine(冲击波扩散());
        
        // 阶段6：技能收尾
        yield return StartCoroutine(技能收尾());
    }
    
    /// <summary>
    /// With default settings this phase lasts 0.3 + 0.8 = 1.1 s, and it leaves the sword at 原始位置 +
    /// 2 up.
    /// </summary>
    IEnumerator 召唤巨剑降临()
    {
        // 生成召唤法阵
        if (召唤法阵预制体 != null)
        {
            Vector3 法阵位置 = 原始位置 + Vector3.up * 5f;
            // The parent is null, so the circle sits at the scene root at its world position.
            GameObject 法阵 = 获取预制体特效对象(召唤法阵预制体, 法阵位置, Quaternion.identity, null);
            法阵.transform.localScale = Vector3.zero;
            // Scale and rotation tweens run together; the circle grows from zero to 2 in 0.3 s
            // while turning a full circle over the fall time.
            法阵.transform.DOScale(Vector3.one * 2f, 0.3f).SetEase(Ease.OutBack);
            法阵.transform.DORotate(new Vector3(0, 0, 360), 巨剑降临时间, RotateMode.FastBeyond360).SetEase(Ease.Linear);
            
            SpriteRenderer 法阵渲染器 = 法阵.GetComponent<SpriteRenderer>();
            if (法阵渲染器 != null)
            {
                法阵渲染器.color = 召唤颜色;
            }
            
            // The return is timed to the fall time, so the circle vanishes as the sword lands.
            安排归还预制体特效(法阵, 巨剑降临时间);
        }

        // 生成降临光柱
        生成降临光柱();
        
        // 释放者蓄力动画
        SpriteRenderer 释放者渲染器 = 释放者.GetComponent<SpriteRenderer>();
        if (释放者渲染器 != null)
        {
            // Two Yoyo loops of 0.3 s tint the caster gold and then back, over 0.6 s.
            释放者渲染器.DOColor(召唤颜色, 0.3f).SetLoops(2, LoopType.Yoyo);
        }
        
        yield return 协程优化工具.等待(0.3f);
        
        // 巨剑从天而降
        Vector3 起始位置 = 原始位置 + Vector3.up * 6f;
        当前巨剑 = 创建巨剑(起始位置);
        
        // 巨剑下落动画
        当前巨剑.transform.DOMove(原始位置 + Vector3.up * 2f, 巨剑降临时间).SetEase(Ease.OutBounce);
        当前巨剑.transform.DORotate(new Vector3(0, 0, 360), 巨剑降临时间, RotateMode.FastBeyond360);
        
        // Mathf.Max keeps a zero or negative fall time from producing a zero wait.
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 巨剑降临时间));
    }
    
    IEnumerator 跳跃抓剑()
    {
        // Relies on 当前巨剑 set in phase 1.
        Vector3 巨剑位置 = 当前巨剑.transform.position;
        
        // 释放者跳跃到巨剑位置
        Sequence 跳跃序列 = DOTween.Sequence();
        // DOPath begins at the caster's current position and curves through the high point. With
        // defaults, the sword is at 原始位置 + 2 up, the midpoint is 原始位置 + 1 up, and the peak is 原始位置
        // + 2.5 up.
        跳跃序列.Append(释放者.transform.DOPath(
            new Vector3[] { 
                (原始位置 + 巨剑位置) / 2f + Vector3.up * 1.5f,  // 跳跃高点
                巨剑位置 
            }, 
            跳跃时间, 
            PathType.CatmullRom, 
            PathMode.Full3D, 
            10).SetEase(Ease.OutQuad));
        
        // 跳跃过程中旋转
        跳跃序列.Join(释放者.transform.DORotate(new Vector3(0, 0, 360), 跳跃时间, RotateMode.FastBeyond360));
        
        // 生成跳跃轨迹特效
        生成跳跃轨迹粒子();
        
        yield return 跳跃序列.WaitForCompletion();
        
        // 携带巨剑
        释放者.transform.rotation = Quaternion.identity;
        // The sword follows the caster from here on, so the later spin turns it with the caster,
        // and the landing DOMove carries it back.
        当前巨剑.transform.SetParent(释放者.transform);
        当前巨剑.transform.localPosition = Vector3.zero;
        当前巨剑.transform.localRotation = Quaternion.identity;
        
        // 生成抓剑冲击波
        生成抓剑冲击效果();
    }
    
    /// <summary>
    /// The two tints each take half the charge time per leg, so each color goes there and back over
    /// exactly 蓄力时间.
    /// </summary>
    IEnumerator 蓄力阶段()
    {
        SpriteRenderer 巨剑渲染器 = 当前巨剑.GetComponent<SpriteRenderer>();
        
        // 蓄力闪烁
        if (巨剑渲染器 != null)
        {
            巨剑渲染器.DOColor(蓄力颜色, 蓄力时间 * 0.5f).SetLoops(2, LoopType.Yoyo);
        }
        
        SpriteRenderer 释放者渲染器 = 释放者.GetComponent<SpriteRenderer>();
        if (释放者渲染器 != null)
        {
            释放者渲染器.DOColor(蓄力颜色, 蓄力时间 * 0.5f).SetLoops(2, LoopType.Yoyo);
        }
        
        // 巨剑震动效果
        当前巨剑.transform.DOShakePosition(蓄力时间, 0.2f, 20, 90f, false, true);
        
        // 巨剑变大
        当前巨剑.transform.DOScale(Vector3.one * 巨剑缩放 * 1.2f, 蓄力时间).SetEase(Ease.OutQuad);
        
        // 生成蓄力粒子环绕
        生成蓄力粒子环绕();
        
        // 能量聚集效果
        生成能量聚集效果();
        
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 蓄力时间));
    }
    
    /// <summary>
    /// With defaults this is 2 turns = 720° over 0.8 s, eased in and out.
    /// </summary>
    IEnumerator 旋转斩击()
    {
        float 旋转角度 = 360f * 旋转圈数;
        
        // 释放者旋转
        Sequence 旋转序列 = DOTween.Sequence();
        旋转序列.Append(释放者.transform.DORotate(new Vector3(0, 0, 旋转角度), 旋转斩击时间, RotateMode.FastBeyond360)
            .SetEase(Ease.InOutQuad));
        
        // 分段生成斩击波
        StartCoroutine(生成连续斩击波());
        
        // 旋转轨迹粒子
        生成旋转轨迹粒子();
        
        // Waits only for the spin; slash spawning ends at about the same moment.
        yield return 旋转序列.WaitForCompletion();
        
        // 旋转结束，生成终结斩击
        释放者.transform.rotation = Quaternion.identity;
        生成终结斩击();
    }
    
    /// <summary>
    /// With the 0.1 s gaps and the final 0.3 s, this phase lasts 0.7 s.
    /// </summary>
    IEnumerator 冲击波扩散()
    {
        // 依次生成4个扩散冲击波
        for (int i = 0; i < 4; i++)
        {
            生成单个冲击波(i);
            yield return 协程优化工具.等待(0.1f);
        }

        生成地面龟裂();

        yield return 协程优化工具.等待(0.3f);
    }
    
    IEnumerator 技能收尾()
    {
        if (当前巨剑 != null)
        {
            // 巨剑消失
            SpriteRenderer 巨剑渲染器 = 当前巨剑.GetComponent<SpriteRenderer>();
            if (巨剑渲染器 != null)
            {
                巨剑渲染器.DOFade(0, 0.3f);
            }
            当前巨剑.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack);
            
            安排归还巨剑对象(当前巨剑, 0.3f);
            // Clearing the reference here means OnDisable will not return this sword a second
            // time; the delayed return started above handles it.
            当前巨剑 = null;
        }

        // 释放者恢复位置
        释放者.transform.DOMove(原始位置, 0.3f).SetEase(Ease.OutBounce);

        // 落地冲击效果
        生成落地冲击();

        yield return 协程优化工具.等待(0.3f);

        // Slash bullets are destroyed only after the 0.3 s wait, at the very end of the cast.
        清理斩击波();
    }
    
    GameObject 创建巨剑(Vector3 位置)
    {
        GameObject 对象 = null;

        // Skips pooled entries that Unity reports as destroyed; a new sword is made only when no
        // live one is left.
        while (_巨剑对象池.Count > 0 && 对象 == null)
        {
            对象 = _巨剑对象池.Dequeue();
        }

        if (对象 == null)
        {
            if (巨剑预制体 != null)
            {
                // The Instantiate position is overwritten below, after the object is put under the
                // effect parent layer.
                对象 = Object.Instantiate(巨剑预制体, 位置, Quaternion.identity);
            }
            else
            {
                // Fallback when no prefab is set: a sprite object loaded from Resources, tinted
                // with the summon color.
                对象 = new GameObject("巨剑");
                SpriteRenderer 渲染器 = 获取或添加组件<SpriteRenderer>(对象);
                渲染器.sprite = Resources.Load<Sprite>("Sword");
                渲染器.color = 召唤颜色;
                渲染器.sortingOrder = 10;
            }
        }

        对象.name = "巨剑";
        挂到战斗特效父层(对象);
        对象.transform.position = 位置;
        对象.transform.rotation = Quaternion.identity;
        对象.transform.localScale = Vector3.one * 巨剑缩放;
        // 池中的巨剑在上次收尾时已淡出，恢复预制体（或备用巨剑）的不透明度
        SpriteRenderer 巨剑渲染器 = 对象.GetComponent<SpriteRenderer>();
        if (巨剑渲染器 != null)
        {
            SpriteRenderer 预制体渲染器 = 巨剑预制体 != null ? 巨剑预制体.GetComponent<SpriteRenderer>() : null;
            Color 颜色 = 巨剑渲染器.color;
            // The alpha comes from the prefab's renderer when there is one, otherwise from the
            // summon color's alpha.
            颜色.a = 预制体渲染器 != null ? 预制体渲染器.color.a : 召唤颜色.a;
            巨剑渲染器.color = 颜色;
        }
        // Activated last, after position, scale and alpha are reset, so a reused sword never shows
        // with last cast's state.
        对象.SetActive(true);
        return 对象;
    }
    
    void 生成降临光柱()
    {
        GameObject 光柱 = 获取简单特效对象("降临光柱");
        光柱.transform.position = 原始位置;

        SpriteRenderer 光柱渲染器 = 获取或添加组件<SpriteRenderer>(光柱);
        光柱渲染器.sprite = Resources.Load<Sprite>("LightBeam");
        光柱渲染器.color = new Color(召唤颜色.r, 召唤颜色.g, 召唤颜色.b, 0.6f);
        光柱渲染器.sortingOrder = 5;

        // Starts flat on Y and stretches to 10 units tall while it fades, both over the fall time.
        光柱.transform.localScale = new Vector3(1f, 0f, 1f);
        光柱.transform.DOScaleY(10f, 巨剑降临时间).SetEase(Ease.OutQuad);
        光柱渲染器.DOFade(0, 巨剑降临时间);

        安排归还简单特效("降临光柱", 光柱, 巨剑降临时间);

        GameObject 光柱粒子 = 获取简单特效对象("光柱粒子");
        光柱粒子.transform.position = 原始位置;
        // A reused object keeps its earlier particle system; every setting this effect needs is
        // written again on each use.
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(光柱粒子);
        ParticleSystem.MainModule main = 粒子系统.main;
        main.startLifetime = 巨剑降临时间;
        main.startSpeed = 5f;
        main.startSize = 0.2f;
        main.startColor = 召唤颜色;
        main.maxParticles = 100;

        ParticleSystem.EmissionModule emission = 粒子系统.emission;
        emission.rateOverTime = 100f;

        ParticleSystem.ShapeModule shape = 粒子系统.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 10f;

        安排归还简单特效("光柱粒子", 光柱粒子, 巨剑降临时间);
    }
    
    void 生成跳跃轨迹粒子()
    {
        GameObject 轨迹 = 获取简单特效对象("跳跃轨迹粒子");
        // Parented to the caster so the trail follows the jump; the return step moves it back
        // under this object.
        轨迹.transform.SetParent(释放者.transform);
        轨迹.transform.localPosition = Vector3.zero;
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(轨迹);
        ParticleSystem.MainModule main = 粒子系统.main;
        main.startLifetime = 0.5f;
        main.startSpeed = 1f;
        main.startSize = 0.1f;
        main.startColor = 召唤颜色;
        main.maxParticles = 50;
        ParticleSystem.EmissionModule emission = 粒子系统.emission;
        emission.rateOverTime = 50f;

        // The extra 0.5 s matches the particle lifetime, so particles emitted at the end of the
        // jump can live out their time.
        安排归还简单特效("跳跃轨迹粒子", 轨迹, 跳跃时间 + 0.5f);
    }
    
    void 生成抓剑冲击效果()
    {
        GameObject 冲击 = 获取简单特效对象("抓剑冲击");
        冲击.transform.position = 释放者.transform.position;

        SpriteRenderer 渲染器 = 获取或添加组件<SpriteRenderer>(冲击);
        渲染器.sprite = Resources.Load<Sprite>("Circle");
        渲染器.color = new Color(召唤颜色.r, 召唤颜色.g, 召唤颜色.b, 0.6f);
        渲染器.sortingOrder = 8;
        冲击.transform.localScale = Vector3.zero;
        冲击.transform.DOScale(Vector3.one * 2f, 0.3f).SetEase(Ease.OutQuad);
        渲染器.DOFade(0, 0.3f);

        安排归还简单特效("抓剑冲击", 冲击, 0.3f);
    }
    
    void 生成蓄力粒子环绕()
    {
        GameObject 粒子 = 获取简单特效对象("蓄力粒子环绕");
        粒子.transform.SetParent(释放者.transform);
        粒子.transform.localPosition = Vector3.zero;
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(粒子);
        ParticleSystem.MainModule main = 粒子系统.main;
        main.startLifetime = 1f;
        main.startSpeed = 2f;
        main.startSize = 0.15f;
        main.startColor = 蓄力颜色;
        main.maxParticles = 100;
        ParticleSystem.EmissionModule emission = 粒子系统.emission;
        emission.rateOverTime = 100f;

        ParticleSystem.ShapeModule shape = 粒子系统.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 1.5f;

        // The extra second equals the particle lifetime, covering particles emitted late in the
        // charge.
        安排归还简单特效("蓄力粒子环绕", 粒子, 蓄力时间 + 1f);
    }
    
    void 生成能量聚集效果()
    {
        // Eight orbs on a 3-unit ring at 45° steps (0°, 45°, …, 315°) fly inward to the caster
        // over the charge time while fading.
        for (int i = 0; i < 8; i++)
        {
            float 角度 = i * 45f;
            Vector3 起始偏移 = Quaternion.Euler(0, 0, 角度) * Vector3.right * 3f;
            Vector3 起始位置 = 释放者.transform.position + 起始偏移;

            GameObject 能量球 = 获取简单特效对象("能量球");
            能量球.transform.position = 起始位置;
            SpriteRenderer 渲染器 = 获取或添加组件<SpriteRenderer>(能量球);
            渲染器.sprite = Resources.Load<Sprite>("Circle");
            渲染器.color = 蓄力颜色;
            渲染器.sortingOrder = 9;
            能量球.transform.localScale = Vector3.one * 0.2f;

            // The target is the caster's position at spawn time; the orbs do not track later
            // movement.
            能量球.transform.DOMove(释放者.transform.position, 蓄力时间).SetEase(Ease.InQuad);
            渲染器.DOFade(0, 蓄力时间);

            安排归还简单特效("能量球", 能量球, 蓄力时间);
        }
    }
    
    IEnumerator 生成连续斩击波()
    {
        // With 2 turns this gives 8 waves spaced 0.8 / 8 = 0.1 s apart; with 0 turns no wave is
        // spawned.
        int 斩击波数量 = 旋转圈数 * 4;
        float 间隔 = 旋转斩击时间 / 斩击波数量;
        
        for (int i = 0; i < 斩击波数量; i++)
        {
            生成单个斩击波(i);
            yield return 协程优化工具.等待(Mathf.Max(0.01f, 间隔));
        }
    }
    
    void 生成单个斩击波(int 索引)
    {
        if (子弹 == null)
            return;
            
        // The step is 360 / (turns × 4), so the waves cover one full circle once in total, not
        // once per turn: with 2 turns that is 45°, giving 0°, 45°, …, 315°.
        float 角度 = 索引 * (360f / (旋转圈数 * 4));
        Vector3 方向 = Quaternion.Euler(0, 0, 角度) * Vector3.right;
        // Each wave starts half a unit out from the caster along its direction and is rotated to
        // face that way.
        Vector3 生成位置 = 释放者.transform.position + 方向 * 0.5f;
        
        GameObject 斩击波 = 创建自由子弹(子弹, 生成位置);
        if (斩击波 != null)
        {
            斩击波.transform.rotation = Quaternion.Euler(0, 0, 角度);
            SpriteRenderer 渲染器 = 斩击波.GetComponent<SpriteRenderer>();
            if (渲染器 != null)
            {
                渲染器.color = 斩击颜色;
            }
            
            斩击波列表.Add(斩击波);
        }
    }
    
    void 生成旋转轨迹粒子()
    {
        GameObject 轨迹 = 获取简单特效对象("旋转轨迹粒子");
        轨迹.transform.SetParent(释放者.transform);
        轨迹.transform.localPosition = Vector3.zero;
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(轨迹);
        ParticleSystem.MainModule main = 粒子系统.main;
        main.startLifetime = 0.5f;
        main.startSpeed = 3f;
        main.startSize = 0.15f;
        main.startColor = 斩击颜色;
        main.maxParticles = 200;
        ParticleSystem.EmissionModule emission = 粒子系统.emission;
        emission.rateOverTime = 200f;

        ParticleSystem.ShapeModule shape = 粒子系统.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 2f;

        安排归还简单特效("旋转轨迹粒子", 轨迹, 旋转斩击时间 + 0.5f);
    }
    
    void 生成终结斩击()
    {
        GameObject 终结波 = 获取简单特效对象("终结斩击波");
        终结波.transform.position = 释放者.transform.position;

        SpriteRenderer 渲染器 = 获取或添加组件<SpriteRenderer>(终结波);
        渲染器.sprite = Resources.Load<Sprite>("Circle");
        渲染器.color = new Color(斩击颜色.r, 斩击颜色.g, 斩击颜色.b, 0.7f);
        渲染器.sortingOrder = 10;
        终结波.transform.localScale = Vector3.zero;
        终结波.transform.DOScale(Vector3.one * 5f, 0.4f).SetEase(Ease.OutQuad);
        渲染器.DOFade(0, 0.4f);

        安排归还简单特效("终结斩击波", 终结波, 0.4f);

        GameObject 终结粒子 = 获取简单特效对象("终结粒子爆发");
        终结粒子.transform.position = 释放者.transform.position;
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(终结粒子);
        ParticleSystem.MainModule main = 粒子系统.main;
        main.startLifetime = 1f;
        main.startSpeed = new ParticleSystem.MinMaxCurve(5f, 10f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.3f);
        main.startColor = 斩击颜色;
        main.maxParticles = 100;

        ParticleSystem.EmissionModule emission = 粒子系统.emission;
        // A single burst of 100 at time zero replaces continuous emission; the return after 1.5 s
        // outlasts the 1 s lifetime.
        emission.SetBursts(new ParticleSystem.Burst[]
        {
            new ParticleSystem.Burst(0f, 100)
        });

        安排归还简单特效("终结粒子爆发", 终结粒子, 1.5f);
    }
    
    void 生成单个冲击波(int 索引)
    {
        GameObject 冲击波 = 获取简单特效对象("冲击波");
        冲击波.transform.position = 释放者.transform.position;

        SpriteRenderer 渲染器 = 获取或添加组件<SpriteRenderer>(冲击波);
        渲染器.sprite = Resources.Load<Sprite>("Circle");
        渲染器.color = new Color(蓄力颜色.r, 蓄力颜色.g, 蓄力颜色.b, 0.5f);
        渲染器.sortingOrder = 7;

        // The rings grow to radii of 3, 4.5, 6 and 7.5 for indices 0 to 3, all in 0.5 s.
        float 扩散半径 = 3f + 索引 * 1.5f;
        冲击波.transform.localScale = Vector3.zero;
        冲击波.transform.DOScale(Vector3.one * 扩散半径, 0.5f).SetEase(Ease.OutQuad);
        渲染器.DOFade(0, 0.5f);

        安排归还简单特效("冲击波", 冲击波, 0.5f);
    }
    
    void 生成地面龟裂()
    {
        if (地面龟裂预制体 != null)
        {
            GameObject 龟裂 = 获取预制体特效对象(地面龟裂预制体, 原始位置, Quaternion.identity, null);
            龟裂.transform.localScale = Vector3.zero;
            龟裂.transform.DOScale(Vector3.one * 4f, 0.5f).SetEase(Ease.OutQuad);
            SpriteRenderer 渲染器 = 龟裂.GetComponent<SpriteRenderer>();
            if (渲染器 != null)
            {
                // 池中的龟裂在上次已淡出，恢复预制体的不透明度
                Color 颜色 = 渲染器.color;
                // Restores the prefab's alpha, because a reused crack was faded to zero on its
                // last use.
                颜色.a = 地面龟裂预制体.GetComponent<SpriteRenderer>().color.a;
                渲染器.color = 颜色;
                渲染器.DOFade(0, 1f);
            }

            // The return delay equals the fade time, so the crack is pooled just as it turns
            // invisible.
            安排归还预制体特效(龟裂, 1f);
        }
    }
    
    void 生成落地冲击()
    {
        GameObject 冲击 = 获取简单特效对象("落地冲击");
        冲击.transform.position = 原始位置;

        SpriteRenderer 渲染器 = 获取或添加组件<SpriteRenderer>(冲击);
        渲染器.sprite = Resources.Load<Sprite>("Circle");
        渲染器.color = new Color(召唤颜色.r, 召唤颜色.g, 召唤颜色.b, 0.5f);
        渲染器.sortingOrder = 6;
        冲击.transform.localScale = Vector3.zero;
        冲击.transform.DOScale(Vector3.one * 2f, 0.3f).SetEase(Ease.OutQuad);
        渲染器.DOFade(0, 0.3f);

        安排归还简单特效("落地冲击", 冲击, 0.3f);

        GameObject 落地粒子 = 获取简单特效对象("落地粒子");
        落地粒子.transform.position = 原始位置;
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(落地粒子);
        ParticleSystem.MainModule main = 粒子系统.main;
        main.startLifetime = 0.5f;
        // A random speed range with a one-time burst of 50 gives a scattered puff; the return
        // after 1 s covers the 0.5 s lifetime.
        main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 4f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.15f);
        main.startColor = 召唤颜色;
        main.maxParticles = 50;

        ParticleSystem.EmissionModule emission = 粒子系统.emission;
        emission.SetBursts(new ParticleSystem.Burst[]
        {
            new ParticleSystem.Burst(0f, 50)
        });

        安排归还简单特效("落地粒子", 落地粒子, 1f);
    }
    
    void 清理斩击波()
    {
        foreach (GameObject 斩击波 in 斩击波列表)
        {
            if (斩击波 != null)
            {
                // Destroy only queues each bullet's removal, so Clear right after is fine.
                Destroy(斩击波);
            }
        }
        斩击波列表.Clear();
    }

    /// <summary>
    /// Creates the key's queue on first use, and dequeues until it finds a live object or makes a
    /// new one. It then resets scale and rotation and re-enables the sprite renderers that the
    /// return step turned off.
    /// </summary>
    GameObject 获取简单特效对象(string 键)
    {
        if (!_简单特效对象池.TryGetValue(键, out Queue<GameObject> 队列))
        {
            队列 = new Queue<GameObject>();
            _简单特效对象池[键] = 队列;
        }

        GameObject 对象 = null;
        while (队列.Count > 0 && 对象 == null)
        {
            对象 = 队列.Dequeue();
        }

        if (对象 == null)
        {
            对象 = new GameObject(键);
        }

        对象.name = 键;
        // Also undoes any parenting to the caster from a previous use.
        挂到战斗特效父层(对象);
        对象.transform.localScale = Vector3.one;
        对象.transform.rotation = Quaternion.identity;
        对象.SetActive(true);

        foreach (SpriteRenderer 渲染器 in 对象.GetComponentsInChildren<SpriteRenderer>(true))
        {
            渲染器.enabled = true;
        }

        // The Contains check keeps the active list free of duplicates.
        if (!_活跃简单特效.Contains(对象))
        {
            _活跃简单特效.Add(对象);
        }

        return 对象;
    }

    /// <summary>
    /// The local SetParent is followed by world position and rotation, so 位置 and 旋转 are world
    /// values whatever 父级 is.
    /// </summary>
    GameObject 获取预制体特效对象(GameObject 预制体, Vector3 位置, Quaternion 旋转, Transform 父级)
    {
        if (预制体 == null)
        {
            return null;
        }

        if (!_预制体特效对象池.TryGetValue(预制体, out Queue<GameObject> 队列))
        {
            队列 = new Queue<GameObject>();
            _预制体特效对象池[预制体] = 队列;
        }

        GameObject 对象 = null;
        while (队列.Count > 0 && 对象 == null)
        {
            对象 = 队列.Dequeue();
        }

        if (对象 == null)
        {
            对象 = Instantiate(预制体);
        }

        对象.transform.SetParent(父级, false);
        对象.transform.position = 位置;
        对象.transform.rotation = 旋转;
        对象.transform.localScale = Vector3.one;
        对象.SetActive(true);

        // The mapping is written on every acquire, so the return step can always find the source
        // prefab.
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

    /// <summary>
    /// Mathf.Max raises a zero or negative delay to 0.01 s, so the return always waits at least
    /// that long.
    /// </summary>
    IEnumerator 延迟归还简单特效(string 键, GameObject 对象, float 延迟)
    {
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        立即归还简单特效(键, 对象);
    }

    /// <summary>
    /// Skips objects already under this transform, and skips all objects whenever this GameObject
    /// is not active in the hierarchy, such as while it is being deactivated; in that case returned
    /// objects keep their current parent.
    /// </summary>
    void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        if (目标Transform == null || !gameObject.activeInHierarchy || 目标Transform.parent == transform)
        {
            return;
        }

        目标Transform.SetParent(transform, false);
    }

    /// <summary>
    /// Kills tweens, then stops and clears particles and hides sprites, so nothing lingers or keeps
    /// animating on a pooled object. Only then is it deactivated, moved under this object and
    /// queued.
    /// </summary>
    void 立即归还简单特效(string 键, GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        对象.transform.DOKill();

        ParticleSystem[] 粒子数组 = 对象.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem 粒子系统 in 粒子数组)
        {
            粒子系统.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子系统.Clear(true);
        }

        SpriteRenderer[] 渲染器数组 = 对象.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer 渲染器 in 渲染器数组)
        {
            渲染器.enabled = false;
        }

        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        // Removing from the active list here is why OnDisable walks that list backwards.
        _活跃简单特效.Remove(对象);

        if (!_简单特效对象池.TryGetValue(键, out Queue<GameObject> 队列))
        {
            队列 = new Queue<GameObject>();
            _简单特效对象池[键] = 队列;
        }
        队列.Enqueue(对象);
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
    /// Objects with no prefab mapping are only deactivated and reparented, not queued.
    /// </summary>
    void 立即归还预制体特效(GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        对象.transform.DOKill();

        ParticleSystem[] 粒子数组 = 对象.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem 粒子系统 in 粒子数组)
        {
            粒子系统.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子系统.Clear(true);
        }

        // Trails are stopped and cleared so a reused instance does not draw a streak from its old
        // position.
        TrailRenderer[] 轨迹数组 = 对象.GetComponentsInChildren<TrailRenderer>(true);
        foreach (TrailRenderer 轨迹 in 轨迹数组)
        {
            轨迹.emitting = false;
            轨迹.Clear();
        }

        if (_活跃预制体特效映射.TryGetValue(对象, out GameObject 预制体))
        {
            _活跃预制体特效映射.Remove(对象);
            对象.SetActive(false);
            尝试归位到对象池根节点(对象.transform);

            if (!_预制体特效对象池.TryGetValue(预制体, out Queue<GameObject> 队列))
            {
                队列 = new Queue<GameObject>();
                _预制体特效对象池[预制体] = 队列;
            }
            队列.Enqueue(对象);
        }
        else
        {
            对象.SetActive(false);
            尝试归位到对象池根节点(对象.transform);
        }

        _活跃预制体特效.Remove(对象);
    }

    void 安排归还巨剑对象(GameObject 对象, float 延迟)
    {
        StartCoroutine(延迟归还巨剑对象(对象, 延迟));
    }

    IEnumerator 延迟归还巨剑对象(GameObject 对象, float 延迟)
    {
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        立即归还巨剑对象(对象);
    }

    /// <summary>
    /// Kills tweens first, so the fade and shrink from the finish phase cannot keep running on a
    /// pooled sword.
    /// </summary>
    void 立即归还巨剑对象(GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        对象.transform.DOKill();
        尝试归位到对象池根节点(对象.transform);
        对象.SetActive(false);
        _巨剑对象池.Enqueue(对象);
    }

    /// <summary>
    /// Takes everything back when the component is disabled mid-cast: the sword, the slash bullets,
    /// and every active simple and prefab effect. It then kills all tweens whose target is the
    /// caster's transform.
    /// </summary>
    private void OnDisable()
    {
        if (当前巨剑 != null)
        {
            立即归还巨剑对象(当前巨剑);
            当前巨剑 = null;
        }

        清理斩击波();

        // Walked from the end because each return removes its item from this list.
        for (int i = _活跃简单特效.Count - 1; i >= 0; i--)
        {
            if (_活跃简单特效[i] != null)
            {
                // The object's name serves as its pool key, since 获取简单特效对象 sets the name equal to
                // the key.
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

        if (释放者 != null)
        {
            DOTween.Kill(释放者.transform);
        }
    }
}
