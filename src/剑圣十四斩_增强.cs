/*
 * Runs a sword-ring skill around a target point fixed at cast time. Swords spawn one at a time on
 * a circle, orbit inward under DOTween control, and are joined by per-frame line renderers in a
 * closed loop. After a charge delay the lines are returned, and each sword in spawn order stops
 * orbiting and flies a spiral path to the target; a finishing burst of prefab, shockwaves and
 * particles follows. The shared fields 目标位置 and 目标存活 carry the target between these steps.
 * Transient effects come from two in-class pools, one keyed by string and one by prefab, and
 * OnDisable returns every object still active to them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using I2.Loc;

/// <summary>
/// 剑圣十四斩_增强
/// 在目标周围逐个生成环绕剑阵，以能量连线相连，随后依次螺旋飞向目标并以终结爆发收尾
/// </summary>
public class 剑圣十四斩_增强 : SkillBase
{
    [Header("华丽特效")]
    public GameObject 剑阵粒子预制体;
    public GameObject 能量连线预制体;
    public GameObject 飞行拖尾预制体;
    public GameObject 击中爆发预制体;
    public GameObject 终结爆发预制体;
    
    [Header("技能参数")]
    public float 初始生成半径 = 3.9f;
    public float 环绕半径 = 1.95f;
    public float 环绕时间 = 2f;
    public float 旋转速度 = 360f; // 每秒旋转角度
    public float 剑间隔时间 = 0.02f; // 剑之间的生成间隔
    public float 剑飞行时间 = 0.5f;
    public float 聚拢范围 = 0.15f;
    public float 发射延迟比例 = 0.5f;
    public float 中心上移偏移 = 0.5f;
    public Color 剑阵颜色 = new Color(0.8f, 0.3f, 1f); // 紫色剑阵
    public Color 终结颜色 = new Color(1f, 0.8f, 0.2f); // 金色终结

    // 私有变量
    private List<GameObject> 能量连线列表 = new List<GameObject>();
    /// <summary>
    /// Set once per cast in 释放技能 and read by orbit, flight and burst code, so all of them share one
    /// center even if the enemy moves.
    /// </summary>
    private Vector3 目标位置;
    /// <summary>
    /// True only when a living target was found at cast time; it decides whether each sword flies
    /// to the enemy's live position or to the fixed point.
    /// </summary>
    private bool 目标存活;
    /// <summary>
    /// Idle simple effects, queued per string key; the key doubles as the object's name so
    /// OnDisable can recover it.
    /// </summary>
    private readonly Dictionary<string, Queue<GameObject>> _简单特效对象池 = new Dictionary<string, Queue<GameObject>>();
    private readonly Dictionary<GameObject, Queue<GameObject>> _预制体特效对象池 = new Dictionary<GameObject, Queue<GameObject>>();
    /// <summary>
    /// Maps each active pooled prefab instance back to its source prefab so the return path knows
    /// which queue it belongs to.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> _活跃预制体特效映射 = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Static, so all instances of this skill share one lazily created line material and one trail
    /// material.
    /// </summary>
    private static Material 连线共享材质;
    private static Material 拖尾共享材质;
    /// <summary>
    /// Effects currently handed out; OnDisable walks these lists to return anything whose delayed
    /// return has not yet run.
    /// </summary>
    private readonly List<GameObject> _活跃简单特效 = new List<GameObject>();
    private readonly List<GameObject> _活跃预制体特效 = new List<GameObject>();

    /// <summary>
    /// Returns null for a null object; otherwise reuses the existing component so a pooled object
    /// never gets a second copy.
    /// </summary>
    private static T 获取或添加组件<T>(GameObject 对象) where T : Component
    {
        if (对象 == null)
        {
            return null;
        }

        T 组件 = 对象.GetComponent<T>();
        if (组件 != null)
        {
            return 组件;
        }

        return 对象.AddComponent<T>();
    }

    /// <summary>
    /// Returns null when no layer manager or bullet layer exists, in which case the caller's
    /// SetParent(null) moves the object to the scene root.
    /// </summary>
    private static Transform 获取战斗特效父层()
    {
        if (层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            return 层级.Instance.子弹层;
        }

        return null;
    }

    /// <summary>
    /// Keeps world position by default so a position set before parenting survives; the layer is
    /// copied only when a parent exists.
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

    /// <summary>
    /// Creates the material once; if the shader cannot be found it returns null, and callers leave
    /// the renderer's current material in place.
    /// </summary>
    private static Material 获取连线材质()
    {
        if (连线共享材质 == null)
        {
            Shader 着色器 = Shader.Find("Sprites/Default");
            if (着色器 == null)
            {
                return null;
            }

            连线共享材质 = new Material(着色器);
        }

        return 连线共享材质;
    }

    private static Material 获取拖尾材质()
    {
        if (拖尾共享材质 == null)
        {
            Shader 着色器 = Shader.Find("Sprites/Default");
            if (着色器 == null)
            {
                return null;
            }

            拖尾共享材质 = new Material(着色器);
        }

        return 拖尾共享材质;
    }

    /// <summary>
    /// The localized base description is followed by a fixed rich-text suffix marking the enhanced
    /// version.
    /// </summary>
    public override void 生成主描述()
    {
        主描述 = LocalizationManager.GetTranslation("技能_剑圣十四斩描述") +
             "\n<color=#CC66FF>【传奇增强】</color>华丽剑阵·能量连线·螺旋飞行";
    }
    
    /// <summary>
    /// Picks the target, freezes its position, then runs the whole attack as one nested coroutine
    /// so the cast ends only when the finishing burst has run.
    /// </summary>
    public override IEnumerator 释放技能()
    {
        // 查找最近的敌人作为目标
        释放者.查找目标();

        if (释放者.目标 != null && 释放者.目标.GetComponent<character>().true_hp > 0)
        {
            目标位置 = 释放者.目标.transform.position;
            目标存活 = true;
        }
        else
        {
            // With no living target the ring is centered 2 units along the caster's local right
            // axis, and 目标存活 stays false.
            目标位置 = 释放者.transform.position + 释放者.transform.right * 2;
            目标存活 = false;
        }

        // 执行华丽剑阵攻击
        yield return StartCoroutine(执行华丽剑阵攻击());
    }

    /// <summary>
    /// The steps run in a fixed order: spawn and orbit, connect, wait, remove lines, launch one by
    /// one, wait for flights, burst. Flight coroutines are started but not awaited individually.
    /// </summary>
    private IEnumerator 执行华丽剑阵攻击()
    {
        // 1. 逐个生成所有剑
        List<GameObject> 剑列表 = new List<GameObject>();
        List<Tween> 环绕动画列表 = new List<Tween>();
        int 实际子弹数量 = 获取实际子弹数量();

        // 生成剑阵中心粒子
        生成剑阵中心粒子();

        // 按间隔逐个生成剑
        for (int i = 0; i < 实际子弹数量; i++)
        {
            // 计算生成位置（目标中心周围）
            float 角度 = (360f / 实际子弹数量) * i;
            // Swords are evenly spaced on the spawn circle; for example, 12 swords sit 30° apart
            // at radius 3.9 from the center.
            Vector3 生成位置 = 目标位置 + Quaternion.Euler(0, 0, 角度) * Vector3.right * 初始生成半径;

            // 创建剑子弹
            GameObject 剑子弹 = 创建自由子弹(子弹, 生成位置);
            // Starts invisible so the OutBack scale tween below makes the sword pop in up to 0.6
            // scale.
            剑子弹.transform.localScale = Vector3.zero;

            子弹Base 子弹组件 = 剑子弹.GetComponent<子弹Base>();
            if (子弹组件 != null)
            {
                // Lifetime must outlast orbit, launch stagger and flight; with defaults and 12
                // swords it is 2 + 2.4 + 0.5 + 1.5 = 6.4 seconds.
                子弹组件.生命周期 = 环绕时间 + 实际子弹数量 * 0.2f + 剑飞行时间 + 1.5f;
            }

            剑列表.Add(剑子弹);

            // 剑生成动画
            剑子弹.transform.DOScale(Vector3.one * 0.6f, 0.3f).SetEase(Ease.OutBack);

            // 剑发光效果
            SpriteRenderer 剑渲染 = 剑子弹.GetComponent<SpriteRenderer>();
            if (剑渲染 != null)
            {
                剑渲染.color = 剑阵颜色;
                // Loops forever between the ring color and white; it is stopped by DOKill on the
                // renderer just before the sword launches.
                剑渲染.DOColor(Color.white, 0.3f).SetLoops(-1, LoopType.Yoyo);
            }
            
            // 剑粒子光环
            生成剑粒子光环(剑子弹);

            // 启动华丽的环绕效果
            Tween 环绕动画 = 启动华丽环绕效果(剑子弹, 角度);
            环绕动画列表.Add(环绕动画);

            // 剑生成间隔
            yield return 协程优化工具.等待(Mathf.Max(0.01f, 剑间隔时间));
        }

        // 2. 生成能量连线网络
        生成能量连线网络(剑列表);

        // 3. 蓄力准备
        float 发射延迟 = 环绕时间 * 发射延迟比例;
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 发射延迟));

        // 清理能量连线
        清理能量连线();
        
        // 4. 剑阵发射 - 螺旋飞行
        float 总发射延迟 = 环绕时间 * (1f - 发射延迟比例);
        float 每把剑延迟 = 总发射延迟 / Mathf.Max(1, 实际子弹数量);
        每把剑延迟 = Mathf.Clamp(每把剑延迟, 0.04f, 0.15f);

        // 优化：缓存WaitForSeconds避免GC分配
        WaitForSeconds 发射间隔等待 = 协程优化工具.等待(每把剑延迟);

        // 按顺序发射剑（螺旋飞行）
        for (int i = 0; i < 剑列表.Count; i++)
        {
            GameObject 剑 = 剑列表[i];
            if (剑 != null)
            {
                // 停止环绕动画
                if (i < 环绕动画列表.Count && 环绕动画列表[i] != null)
                {
                    // The orbit tween writes the position every update, so it must be killed first
                    // or it would fight the flight path.
                    环绕动画列表[i].Kill();
                }

                SpriteRenderer 剑渲染 = 剑.GetComponent<SpriteRenderer>();
                if (剑渲染 != null)
                {
                    剑渲染.DOKill();
                }

                // 启动螺旋飞行
                StartCoroutine(剑螺旋飞向目标(剑, i));

                // 发射间隔 - 优化：使用缓存的WaitForSeconds
                yield return 发射间隔等待;
            }
        }

        // 等待剑飞行完成
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 剑飞行时间 + 0.8f));

        // 5. 终结爆发
        yield return StartCoroutine(终结爆发());
    }
    
    /// <summary>
    /// Two tweens joined in one sequence drive captured floats: the radius eases elastically from
    /// the spawn radius to the orbit radius, and the angle advances linearly by 旋转速度 degrees over
    /// 环绕时间. Only the angle tween's update writes the transform, adding 中心上移偏移 upward, so the first
    /// update lifts the sword 0.5 above its spawn ring. Returns null for a null sword.
    /// </summary>
    private Tween 启动华丽环绕效果(GameObject 剑, float 初始角度)
    {
        if (剑 == null) return null;

        Sequence 序列 = DOTween.Sequence();

        // 使用捕获变量而不是transform读取，防止NaN
        // 这样能确保计算结果始终是有效的数学坐标，而不会随Transform污染
        float 当前半径 = 初始生成半径;
        float 当前角度 = 初始角度;

        // 1. 剑生成时向目标靠拢（半径从初始逐渐缩小到环绕半径）
        序列.Join(DOTween.To(
            () => 当前半径,
            r => 当前半径 = r,
            环绕半径,
            环绕时间
        ).SetEase(Ease.OutElastic));

        // 2. 角度持续叠加，让剑平滑环绕
        序列.Join(DOTween.To(
            () => 当前角度,
            a => 当前角度 = a,
            当前角度 + 旋转速度,
            环绕时间
        ).SetEase(Ease.Linear).OnUpdate(() =>
        {
            if (剑 == null || !剑.activeInHierarchy)
            {
                // Killing the whole sequence also stops the radius tween once the sword is
                // destroyed or deactivated.
                序列.Kill();
                return;
            }

            // 基于捕获的半径和角度重新计算位置（因为使用的是闭包数值，保证永远有效）
            Vector3 新位置 = 目标位置 + Vector3.up * 中心上移偏移 + Quaternion.Euler(0, 0, 当前角度) * Vector3.right * 当前半径;
            剑.transform.position = 新位置;

            // 剑尖对准移动切线方向
            float 切线角度 = 当前角度 + 90f;
            剑.transform.rotation = Quaternion.AngleAxis(切线角度, Vector3.forward);
        }));

        return 序列;
    }
    
    private IEnumerator 剑阵蓄力(List<GameObject> 剑列表)
    {
        foreach (GameObject 剑 in 剑列表)
        {
            if (剑 != null)
            {
                // 剑体闪烁
                SpriteRenderer 剑渲染 = 剑.GetComponent<SpriteRenderer>();
                if (剑渲染 != null)
                {
                    剑渲染.DOKill();
                    剑渲染.DOColor(终结颜色, 0.2f).SetLoops(3, LoopType.Yoyo);
                }
                
                // 剑震动
                剑.transform.DOShakePosition(0.3f, 0.1f, 20);
            }
        }
        
        // 蓄力粒子爆发
        生成蓄力粒子爆发();
        
        yield return 协程优化工具.等待(0.3f);
    }
    
    /// <summary>
    /// Works in the sword's parent space: the start is the local position and the target is
    /// converted with InverseTransformPoint, so the local path below lands on the world target.
    /// </summary>
    private IEnumerator 剑螺旋飞向目标(GameObject 剑, int 索引)
    {
        if (剑 == null) yield break;

        子弹Base 子弹组件 = 剑.GetComponent<子弹Base>();
        if (子弹组件 != null)
        {
            子弹组件.穿透 = 1;
        }

        Vector3 本地起点 = 剑.transform.localPosition;
        Vector3 最终目标位置;
        // A live target is tracked at its position at launch time; otherwise the frozen cast point
        // is used.
        if (目标存活 && 释放者.目标 != null)
        {
            最终目标位置 = 剑.transform.parent != null
                ? 剑.transform.parent.InverseTransformPoint(释放者.目标.transform.position)
                : 释放者.目标.transform.position;
        }
        else
        {
            最终目标位置 = 剑.transform.parent != null
                ? 剑.transform.parent.InverseTransformPoint(目标位置)
                : 目标位置;
        }
        // Each sword gets its own random offset of up to ±0.15 on x and y so the swords do not all
        // land on one point.
        最终目标位置 += new Vector3(UnityEngine.Random.Range(-聚拢范围, 聚拢范围), UnityEngine.Random.Range(-聚拢范围, 聚拢范围), 0);

        // 飞行拖尾特效
        生成飞行拖尾(剑);

        // 螺旋飞行路径
        List<Vector3> 螺旋路径 = 生成螺旋路径(本地起点, 最终目标位置, 索引);

        // 使用DOTween创建螺旋飞行效果
        Sequence 飞行序列 = DOTween.Sequence();

        // 计算初始朝向
        Vector2 方向 = (Vector2)(最终目标位置 - 本地起点).normalized;
        // Facing is taken from the straight start-to-target line, not from the curved path.
        float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;

        // 先快速对准目标方向
        飞行序列.Append(剑.transform.DORotate(new Vector3(0, 0, 角度), 0.05f));

        // 然后进行螺旋飞行
        飞行序列.Append(剑.transform.DOLocalPath(螺旋路径.ToArray(), 剑飞行时间, PathType.CatmullRom, PathMode.Full3D)
            .SetEase(Ease.InCubic));

        // 飞行过程中持续旋转
        飞行序列.Join(剑.transform.DORotate(new Vector3(0, 0, 角度 + 720), 剑飞行时间, RotateMode.FastBeyond360));

        // On arrival the sword hits and then is either returned to the bullet pool when it has no
        // bullet component, sent back toward the caster when the shuttle check allows it, or
        // destroyed.
        飞行序列.OnComplete(() =>
        {
            if (剑 == null || !剑.activeInHierarchy)
            {
                return;
            }

            // 剑击中目标爆发
            生成击中爆发(剑.transform.position);

            if (子弹组件 == null)
            {
                子弹对象池辅助.归还子弹(剑);
            }
            else
            {
                // 强制子弹在落点立即检测一次命中
                子弹组件.强制落点命中检测();

                // The return flight happens only when the bullet agrees and was not already
                // destroyed by the forced hit check just before.
                if (子弹组件.尝试剑圣穿梭() && !子弹组件.已销毁)
                {
                    子弹组件.穿透 = 1;

                    // 穿梭飞回释放者
                    Vector3 穿梭起点 = 剑.transform.position;
                    // When the caster is gone, the return point is taken by extending the flight
                    // direction past the landing point.
                    Vector3 玩家世界位置 = 释放者 != null ? 释放者.transform.position : 穿梭起点 + (穿梭起点 - 最终目标位置);
                    Vector3 本地终点 = 剑.transform.parent != null
                        ? 剑.transform.parent.InverseTransformPoint(玩家世界位置)
                        : 玩家世界位置;

                    Vector2 穿梭方向 = (Vector2)(玩家世界位置 - 穿梭起点).normalized;
                    float 穿梭角度 = Mathf.Atan2(穿梭方向.y, 穿梭方向.x) * Mathf.Rad2Deg;

                    var 穿梭序列 = DOTween.Sequence();
                    穿梭序列.Append(剑.transform.DORotate(new Vector3(0, 0, 穿梭角度), 0.05f));
                    穿梭序列.Append(剑.transform.DOLocalMove(本地终点, 剑飞行时间).SetEase(Ease.InCubic));

                    // The return trip ends with one more hit check and then destruction, unless
                    // the bullet was already destroyed on the way.
                    穿梭序列.OnComplete(() =>
                    {
                        if (剑 != null && 剑.activeInHierarchy && !子弹组件.已销毁)
                        {
                            // 落点再检测一次命中后销毁
                            子弹组件.穿透 = 1; 
                            子弹组件.强制落点命中检测();
                            子弹组件.销毁自己();
                        }
                    });
                    return;
                }

                子弹组件.销毁自己();
            }
        });

        // Resolves when the outbound sequence ends; the optional return trip runs separately
        // afterward.
        yield return 飞行序列.WaitForCompletion();
    }
    
    /// <summary>
    /// Builds 9 points: the start, 7 interior points at eighths of the straight line, and the end.
    /// Each interior point is pushed sideways along the line's perpendicular, rotated by a spiral
    /// angle, with a radius of sin(progress·π)·distance·0.2 that is zero at both ends. For example,
    /// at distance 5 and i = 4 the radius is 1.0 and the angle is 360° plus 30° per sword index.
    /// When start and end coincide, the normalized direction is zero, so every offset is zero.
    /// </summary>
    private List<Vector3> 生成螺旋路径(Vector3 起点, Vector3 终点, int 索引)
    {
        List<Vector3> 路径 = new List<Vector3>();
        路径.Add(起点);

        int 螺旋圈数 = 2;
        int 路径点数量 = 8;

        // 计算飞行方向及其垂直方向
        Vector3 方向 = (终点 - 起点).normalized;
        Vector3 垂直方向 = new Vector3(-方向.y, 方向.x, 0);

        float 距离 = Vector3.Distance(起点, 终点);

        for (int i = 1; i < 路径点数量; i++)
        {
            float 进度 = (float)i / 路径点数量;

            // 基础路径点
            Vector3 基础点 = Vector3.Lerp(起点, 终点, 进度);

            // 螺旋偏移
            float 螺旋角度 = 进度 * 螺旋圈数 * 360f + 索引 * 30f;
            float 螺旋半径 = Mathf.Sin(进度 * Mathf.PI) * 距离 * 0.2f;

            Vector3 螺旋偏移 = Quaternion.Euler(0, 0, 螺旋角度) * 垂直方向 * 螺旋半径;

            // 组合路径点
            Vector3 路径点 = 基础点 + 螺旋偏移;
            路径.Add(路径点);
        }

        // 添加终点
        路径.Add(终点);

        return 路径;
    }
    
    /// <summary>
    /// The burst prefab is instantiated rather than pooled and destroyed after 1.5 seconds, while
    /// shockwaves and particles use the simple pool.
    /// </summary>
    private IEnumerator 终结爆发()
    {
        // 生成终结爆发
        if (终结爆发预制体 != null)
        {
            GameObject 爆发 = Instantiate(终结爆发预制体, 目标位置, Quaternion.identity);
            挂到战斗特效父层(爆发);
            爆发.transform.localScale = Vector3.zero;
            爆发.transform.DOScale(Vector3.one * 4f, 0.5f).SetEase(Ease.OutBack);
            Destroy(爆发, 1.5f);
        }
        
        // 冲击波效果
        生成多重冲击波(目标位置);
        
        // 终结粒子爆发
        生成终结粒子爆发(目标位置);
        
        yield return 协程优化工具.等待(0.5f);
    }
    
    // 特效生成方法
    private void 生成剑阵中心粒子()
    {
        GameObject 粒子 = 获取简单特效对象("剑阵中心粒子");
        粒子.transform.position = 目标位置;
        
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(粒子);
        var main = 粒子系统.main;
        main.startLifetime = 2f;
        main.startSpeed = 1f;
        main.startSize = 0.15f;
        main.startColor = 剑阵颜色;
        main.maxParticles = 100;
        
        var emission = 粒子系统.emission;
        emission.rateOverTime = 50;
        
        var shape = 粒子系统.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.5f;
        
        安排归还简单特效("剑阵中心粒子", 粒子, 2.5f);
    }
    
    private void 生成剑粒子光环(GameObject 剑)
    {
        // An existing child halo is reused so repeated casts on the same sword object do not stack
        // halos.
        Transform 旧光环 = 剑.transform.Find("剑粒子光环");
        GameObject 光环 = 旧光环 != null ? 旧光环.gameObject : new GameObject("剑粒子光环");
        if (旧光环 == null)
        {
            光环.transform.SetParent(剑.transform, false);
            获取或添加组件<ParticleSystem>(光环);
        }
        光环.transform.localPosition = Vector3.zero;
        光环.transform.localRotation = Quaternion.identity;
        光环.transform.localScale = Vector3.one;
        ParticleSystem 粒子系统 = 光环.GetComponent<ParticleSystem>();
        var main = 粒子系统.main;
        main.startLifetime = 0.5f;
        main.startSpeed = 0.5f;
        main.startSize = 0.05f;
        main.startColor = 剑阵颜色;
        main.maxParticles = 20;
        
        var emission = 粒子系统.emission;
        emission.rateOverTime = 20;
        
        var shape = 粒子系统.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 0.2f;
        
        粒子系统.Clear();
        粒子系统.Play();
    }
    
    /// <summary>
    /// Links each sword to the next and the last back to the first; with one sword it links to
    /// itself, and null entries leave gaps in the loop.
    /// </summary>
    private void 生成能量连线网络(List<GameObject> 剑列表)
    {
        // 连接相邻的剑（形成闭环）
        for (int i = 0; i < 剑列表.Count; i++)
        {
            if (剑列表[i] == null) continue;
            
            int 下一个索引 = (i + 1) % 剑列表.Count;
            if (剑列表[下一个索引] == null) continue;
            
            // 创建能量连线
            GameObject 连线 = 创建能量连线(剑列表[i], 剑列表[下一个索引]);
            能量连线列表.Add(连线);
        }
    }
    
    private GameObject 创建能量连线(GameObject 起点剑, GameObject 终点剑)
    {
        GameObject 连线 = 获取简单特效对象("能量连线");
        连线.transform.position = 起点剑.transform.position;
        
        // Every setting is rewritten because the object may come back from the pool with old
        // values or a disabled renderer.
        LineRenderer 线渲染 = 获取或添加组件<LineRenderer>(连线);
        线渲染.positionCount = 2;
        线渲染.startWidth = 0.05f;
        线渲染.endWidth = 0.05f;
        Material 连线材质 = 获取连线材质();
        if (连线材质 != null)
        {
            线渲染.sharedMaterial = 连线材质;
        }
        线渲染.startColor = 剑阵颜色;
        线渲染.endColor = 剑阵颜色;
        线渲染.sortingOrder = 5;
        线渲染.enabled = true;
        
        // 动态更新连线位置
        StartCoroutine(更新连线位置(线渲染, 起点剑, 终点剑));
        
        return 连线;
    }
    
    /// <summary>
    /// Follows both swords every frame and stops on its own once the line is returned to the pool,
    /// which deactivates it, or either sword is destroyed.
    /// </summary>
    private IEnumerator 更新连线位置(LineRenderer lr, GameObject 起点, GameObject 终点)
    {
        while (lr != null && lr.gameObject.activeInHierarchy && 起点 != null && 终点 != null)
        {
            lr.SetPosition(0, 起点.transform.position);
            lr.SetPosition(1, 终点.transform.position);
            yield return null;
        }
    }
    
    /// <summary>
    /// Runs after the charge wait and from OnDisable, then empties the list so a later call has
    /// nothing left to return.
    /// </summary>
    private void 清理能量连线()
    {
        foreach (GameObject 连线 in 能量连线列表)
        {
            if (连线 != null)
            {
                立即归还简单特效("能量连线", 连线);
            }
        }
        能量连线列表.Clear();
    }
    
    /// <summary>
    /// Like the halo, an existing child trail is reused; Clear removes segments left from an
    /// earlier flight before emitting resumes.
    /// </summary>
    private void 生成飞行拖尾(GameObject 剑)
    {
        Transform 旧拖尾 = 剑.transform.Find("飞行拖尾");
        GameObject 拖尾 = 旧拖尾 != null ? 旧拖尾.gameObject : new GameObject("飞行拖尾");
        if (旧拖尾 == null)
        {
            拖尾.transform.SetParent(剑.transform, false);
            拖尾.AddComponent<TrailRenderer>();
        }
        拖尾.transform.localPosition = Vector3.zero;
        拖尾.transform.localRotation = Quaternion.identity;
        拖尾.transform.localScale = Vector3.one;
        TrailRenderer 拖尾渲染 = 拖尾.GetComponent<TrailRenderer>();
        拖尾渲染.time = 0.5f;
        拖尾渲染.startWidth = 0.3f;
        拖尾渲染.endWidth = 0f;
        Material 拖尾材质 = 获取拖尾材质();
        if (拖尾材质 != null)
        {
            拖尾渲染.sharedMaterial = 拖尾材质;
        }
        拖尾渲染.startColor = 终结颜色;
        // The end color keeps the hue with zero alpha, so the trail fades out toward its tail.
        拖尾渲染.endColor = new Color(终结颜色.r, 终结颜色.g, 终结颜色.b, 0f);
        拖尾渲染.Clear();
        拖尾渲染.emitting = true;
        拖尾渲染.enabled = true;
    }
    
    private void 生成蓄力粒子爆发()
    {
        // A single burst of 50 particles at time zero, returned after 1 second.
        GameObject 粒子 = 获取简单特效对象("蓄力粒子爆发");
        粒子.transform.position = 目标位置;
        
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(粒子);
        var main = 粒子系统.main;
        main.startLifetime = 0.5f;
        main.startSpeed = new ParticleSystem.MinMaxCurve(3f, 6f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.2f);
        main.startColor = 终结颜色;
        main.maxParticles = 50;
        
        var emission = 粒子系统.emission;
        emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 50) });
        
        var shape = 粒子系统.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 1f;
        
        安排归还简单特效("蓄力粒子爆发", 粒子, 1f);
    }
    
    /// <summary>
    /// The prefab part is optional and comes from the prefab pool; the particle part always comes
    /// from the simple pool.
    /// </summary>
    private void 生成击中爆发(Vector3 位置)
    {
        if (击中爆发预制体 != null)
        {
            GameObject 爆发 = 获取预制体特效对象(击中爆发预制体, 位置, Quaternion.identity, null);
            爆发.transform.localScale = Vector3.zero;
            爆发.transform.DOScale(Vector3.one * 1.5f, 0.3f).SetEase(Ease.OutQuad);
            安排归还预制体特效(爆发, 0.8f);
        }
        
        GameObject 粒子 = 获取简单特效对象("击中粒子");
        粒子.transform.position = 位置;
        
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(粒子);
        var main = 粒子系统.main;
        main.startLifetime = 0.3f;
        main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 4f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.1f);
        main.startColor = 终结颜色;
        main.maxParticles = 30;
        
        var emission = 粒子系统.emission;
        emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 30) });
        
        安排归还简单特效("击中粒子", 粒子, 0.5f);
    }
    
    private void 生成多重冲击波(Vector3 位置)
    {
        // Three waves start 0, 0.15 and 0.3 seconds apart.
        for (int i = 0; i < 3; i++)
        {
            float 延迟 = i * 0.15f;
            StartCoroutine(延迟生成冲击波(位置, 延迟, i));
        }
    }
    
    private IEnumerator 延迟生成冲击波(Vector3 位置, float 延迟, int 索引)
    {
        // The first wave's zero delay is raised to 0.01, so it still waits at least one frame.
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        
        GameObject 波 = 获取简单特效对象("冲击波");
        波.transform.position = 位置;
        
        SpriteRenderer 渲染器 = 获取或添加组件<SpriteRenderer>(波);
        渲染器.sprite = Resources.Load<Sprite>("Circle"); // 需要准备Circle Sprite
        渲染器.color = new Color(终结颜色.r, 终结颜色.g, 终结颜色.b, 0.5f);
        渲染器.sortingOrder = 10;
        // Re-enabled here because returning a simple effect disables every SpriteRenderer under
        // it.
        渲染器.enabled = true;
        
        // Later waves grow larger: 3, 4.5 and 6 for indexes 0, 1 and 2.
        float 目标大小 = 3f + 索引 * 1.5f;
        波.transform.localScale = Vector3.zero;
        波.transform.DOScale(Vector3.one * 目标大小, 0.5f).SetEase(Ease.OutQuad);
        渲染器.DOFade(0, 0.5f);
        
        安排归还简单特效("冲击波", 波, 0.5f);
    }
    
    private void 生成终结粒子爆发(Vector3 位置)
    {
        GameObject 粒子 = 获取简单特效对象("终结粒子爆发");
        粒子.transform.position = 位置;
        
        ParticleSystem 粒子系统 = 获取或添加组件<ParticleSystem>(粒子);
        var main = 粒子系统.main;
        main.startLifetime = 1f;
        main.startSpeed = new ParticleSystem.MinMaxCurve(5f, 10f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.3f);
        main.startColor = 终结颜色;
        main.maxParticles = 100;
        
        var emission = 粒子系统.emission;
        emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 100) });
        
        var shape = 粒子系统.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.5f;
        
        安排归还简单特效("终结粒子爆发", 粒子, 1.5f);
    }

    /// <summary>
    /// Dequeues until it finds an object that still exists, so destroyed pool entries are dropped.
    /// If none is left, it creates a new empty object. Name, parent, scale and rotation are reset
    /// on every fetch, but position is left for the caller to set.
    /// </summary>
    private GameObject 获取简单特效对象(string 键)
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

        对象.name = 键;
        挂到战斗特效父层(对象);
        对象.transform.localScale = Vector3.one;
        对象.transform.rotation = Quaternion.identity;
        对象.SetActive(true);

        if (!_活跃简单特效.Contains(对象))
        {
            _活跃简单特效.Add(对象);
        }

        return 对象;
    }

    /// <summary>
    /// Same dequeue-skipping rule, keyed by prefab. The parent is set before the world position and
    /// rotation, so those values hold under any parent.
    /// </summary>
    private GameObject 获取预制体特效对象(GameObject 预制体, Vector3 位置, Quaternion 旋转, Transform 父级)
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
            对象 = Instantiate(预制体);
        }

        对象.transform.SetParent(父级, false);
        对象.transform.position = 位置;
        对象.transform.rotation = 旋转;
        对象.transform.localScale = Vector3.one;
        对象.SetActive(true);

        // Recorded so the return path can find this instance's queue; instances without an entry
        // are not pooled again.
        _活跃预制体特效映射[对象] = 预制体;
        if (!_活跃预制体特效.Contains(对象))
        {
            _活跃预制体特效.Add(对象);
        }

        return 对象;
    }

    private void 安排归还简单特效(string 键, GameObject 对象, float 延迟)
    {
        StartCoroutine(延迟归还简单特效(键, 对象, 延迟));
    }

    private IEnumerator 延迟归还简单特效(string 键, GameObject 对象, float 延迟)
    {
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        立即归还简单特效(键, 对象);
    }

    /// <summary>
    /// Moves a returned object under the skill's own transform, but only while this object is
    /// active in the hierarchy; otherwise it keeps its current parent.
    /// </summary>
    private void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        if (目标Transform == null || !base.gameObject.activeInHierarchy)
        {
            return;
        }

        if (目标Transform.parent == base.transform)
        {
            return;
        }

        目标Transform.SetParent(base.transform, false);
    }

    /// <summary>
    /// Stops transform tweens, particles and trails and disables line and sprite renderers so a
    /// reused object stays hidden until its next setup enables what it needs. It then deactivates
    /// the object, drops it from the active list and queues it under the key, creating the queue if
    /// needed.
    /// </summary>
    private void 立即归还简单特效(string 键, GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        对象.transform.DOKill(false);

        foreach (var 粒子系统 in 对象.GetComponentsInChildren<ParticleSystem>(true))
        {
            粒子系统.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子系统.Clear();
        }

        foreach (var 拖尾 in 对象.GetComponentsInChildren<TrailRenderer>(true))
        {
            拖尾.emitting = false;
            拖尾.Clear();
            拖尾.enabled = false;
        }

        foreach (var 线段 in 对象.GetComponentsInChildren<LineRenderer>(true))
        {
            线段.enabled = false;
        }

        foreach (var Sprite渲染器 in 对象.GetComponentsInChildren<SpriteRenderer>(true))
        {
            Sprite渲染器.enabled = false;
        }

        // Deactivation also ends any line-following coroutine tied to this object, because that
        // loop checks activeInHierarchy.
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

    private void 安排归还预制体特效(GameObject 对象, float 延迟)
    {
        StartCoroutine(延迟归还预制体特效(对象, 延迟));
    }

    private IEnumerator 延迟归还预制体特效(GameObject 对象, float 延迟)
    {
        yield return 协程优化工具.等待(Mathf.Max(0.01f, 延迟));
        立即归还预制体特效(对象);
    }

    /// <summary>
    /// Like the simple return, but renderers stay enabled, and the object is queued only if it is
    /// still in the active-instance map.
    /// </summary>
    private void 立即归还预制体特效(GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        对象.transform.DOKill(false);

        foreach (var 粒子系统 in 对象.GetComponentsInChildren<ParticleSystem>(true))
        {
            粒子系统.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子系统.Clear();
        }

        foreach (var 拖尾 in 对象.GetComponentsInChildren<TrailRenderer>(true))
        {
            拖尾.emitting = false;
            拖尾.Clear();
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
    /// Walks backward because each return call removes the object from the same list it is
    /// iterating over. The object's name serves as its pool key, which holds because every fetch
    /// renames the object to its key.
    /// </summary>
    private void OnDisable()
    {
        清理能量连线();

        for (int i = _活跃简单特效.Count - 1; i >= 0; i--)
        {
            GameObject 对象 = _活跃简单特效[i];
            if (对象 != null)
            {
                立即归还简单特效(对象.name, 对象);
            }
        }

        for (int i = _活跃预制体特效.Count - 1; i >= 0; i--)
        {
            GameObject 对象 = _活跃预制体特效[i];
            if (对象 != null)
            {
                立即归还预制体特效(对象);
            }
        }
    }
}
