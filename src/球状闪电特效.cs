/*
 * Builds a self-destroying electric-orb effect: Start creates a pulsing sprite at the object's
 * center, a ring of small orbiting sprites and repeating bursts of jagged LineRenderer arcs, then
 * schedules its own destruction after 生命周期 seconds. Each moving part runs in its own endless
 * coroutine, and all of them stop only when OnDisable calls StopAllCoroutines. Ring and arc
 * objects come from per-instance queues through 获取池化对象 and go back through 归还池化对象. The circle
 * sprite, arc material and arc gradient are static, built on first use and then shared by every
 * instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class 球状闪电特效 : MonoBehaviour
{
    [Header("基础设置")]
    public float 生命周期 = 2.5f;

    [Header("球体设置")]
    public float 球体大小 = 0.42f;
    public Color 球体颜色 = new Color(0.6f, 0.9f, 1f, 0.8f);
    public float 脉冲速度 = 3f;
    public float 脉冲幅度 = 0.15f;

    [Header("电弧设置")]
    public int 电弧数量 = 6;
    public float 电弧生成间隔 = 0.15f;
    public float 电弧长度 = 0.28f;
    public float 电弧宽度 = 0.06f;
    public float 电弧持续时间 = 0.2f;
    public int 电弧段数 = 5;
    public Color 电弧颜色1 = new Color(0.5f, 0.8f, 1f, 1f);
    public Color 电弧颜色2 = new Color(1f, 1f, 0.8f, 1f);

    [Header("粒子设置")]
    public int 环绕粒子数 = 8;
    public float 环绕半径 = 0.24f;
    public float 环绕速度 = 2f;

    public AudioClip 创建音效;

    private GameObject 球体;
    private SpriteRenderer 球体渲染器;
    private AudioSource audioSource;
    private float 初始大小;

    /// <summary>
    /// Queues hold deactivated objects for reuse. A queued object that was later destroyed compares
    /// equal to null, so 获取池化对象 skips such entries.
    /// </summary>
    private readonly Queue<GameObject> _粒子对象池 = new Queue<GameObject>();
    private readonly Queue<GameObject> _电弧对象池 = new Queue<GameObject>();

    private static Material 电弧共享材质;
    private static Sprite 圆形精灵缓存;
    private static Gradient 电弧渐变缓存;
    /// <summary>
    /// 电弧闪烁 adds the same 0.04 to its timer on each wait, so this value and that step must stay
    /// equal.
    /// </summary>
    private static readonly WaitForSeconds 电弧闪烁等待 = 协程优化工具.等待(0.04f);

    /// <summary>
    /// Built lazily and cached statically. SrcAlpha/One gives additive blending, so overlapping
    /// arcs brighten. If the shader is missing, null is returned and nothing is cached, so the next
    /// call tries again.
    /// </summary>
    private static Material 获取电弧材质()
    {
        if (电弧共享材质 == null)
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                return null;
            }
            电弧共享材质 = new Material(shader);
            电弧共享材质.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            电弧共享材质.SetInt("_DstBlend", (int)BlendMode.One);
        }
        return 电弧共享材质;
    }

    /// <summary>
    /// Order matters: 初始大小 must be set and 创建球体 must run before 球体脉冲 starts, because the pulse
    /// reads 初始大小, 球体 and 球体渲染器 every frame.
    /// </summary>
    private void Start()
    {
        特效屏蔽工具.标记为特效根(gameObject);
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        声音.配置音效源(audioSource, false);
        声音.播放音效源(audioSource, 创建音效, 1f, 1f);

        初始大小 = 球体大小;
        创建球体();
        创建环绕粒子();
        StartCoroutine(生成电弧循环());
        StartCoroutine(球体脉冲());
        // Destroying the object disables it first, so OnDisable stops every coroutine and returns
        // the pooled children.
        Destroy(gameObject, 生命周期);
    }

    private void 创建球体()
    {
        // An existing child named "闪电球" is reused. Setting the position before SetParent keeps the
        // orb at this object's world position.
        Transform 已有球体 = transform.Find("闪电球");
        球体 = 已有球体 != null ? 已有球体.gameObject : new GameObject("闪电球");
        球体.transform.position = transform.position;
        球体.transform.SetParent(transform);

        球体渲染器 = 球体.GetComponent<SpriteRenderer>();
        if (球体渲染器 == null)
        {
            球体渲染器 = 球体.AddComponent<SpriteRenderer>();
        }
        球体渲染器.sprite = 创建圆形精灵();
        球体渲染器.color = 球体颜色;
        球体渲染器.enabled = true;
        球体渲染器.sortingOrder = 10;
        球体.transform.localScale = Vector3.one * 球体大小;
    }

    /// <summary>
    /// With the defaults 初始大小 0.42 and 脉冲幅度 0.15, the scale swings between 0.357 and 0.483. Alpha
    /// swings between 0.4 and 0.8, replacing the alpha from 球体颜色.
    /// </summary>
    private IEnumerator 球体脉冲()
    {
        float 时间 = 0f;
        while (true)
        {
            时间 += Time.deltaTime * 脉冲速度;
            float 缩放系数 = 1f + Mathf.Sin(时间) * 脉冲幅度;
            球体.transform.localScale = Vector3.one * 初始大小 * 缩放系数;

            Color 颜色 = 球体渲染器.color;
            颜色.a = 0.6f + Mathf.Sin(时间) * 0.2f;
            球体渲染器.color = 颜色;
            yield return null;
        }
    }

    /// <summary>
    /// Particles are spread evenly around the ring. With 8 particles the start angles are 0, 45, 90
    /// … 315 degrees. A count of 0 skips the loop, so no division takes place.
    /// </summary>
    private void 创建环绕粒子()
    {
        for (int i = 0; i < 环绕粒子数; i++)
        {
            GameObject 粒子 = 获取池化对象(_粒子对象池, "环绕粒子");
            粒子.transform.SetParent(transform);

            SpriteRenderer 渲染器 = 获取或添加SpriteRenderer(粒子);
            渲染器.sprite = 创建圆形精灵();
            渲染器.color = Random.value > 0.5f ? 电弧颜色1 : 电弧颜色2;
            渲染器.sortingOrder = 9;
            // Set after 获取池化对象, which resets the scale to one.
            粒子.transform.localScale = Vector3.one * 0.028f;

            float 初始角度 = 360f / 环绕粒子数 * i;
            StartCoroutine(环绕运动(粒子, 初始角度));
        }
    }

    private IEnumerator 环绕运动(GameObject 粒子, float 初始角度)
    {
        float 角度 = 初始角度;
        while (true)
        {
            // 环绕速度 is in degrees per frame at 60 fps. A value of 2 gives 120 degrees per second,
            // or one full orbit every 3 seconds.
            角度 += 环绕速度 * Time.deltaTime * 60f;
            float 弧度 = 角度 * Mathf.Deg2Rad;
            粒子.transform.localPosition = new Vector3(Mathf.Cos(弧度) * 环绕半径, Mathf.Sin(弧度) * 环绕半径, 0f);
            yield return null;
        }
    }

    private IEnumerator 生成电弧循环()
    {
        // The interval is read once, when the coroutine starts, and clamped to at least 0.01 s.
        // With the defaults, 6 arcs appear every 0.15 s and each lives about 0.2 s, so bursts
        // overlap.
        WaitForSeconds 电弧生成等待 = 协程优化工具.等待(Mathf.Max(0.01f, 电弧生成间隔));
        while (true)
        {
            for (int i = 0; i < 电弧数量; i++)
            {
                生成随机电弧();
            }
            yield return 电弧生成等待;
        }
    }

    private void 生成随机电弧()
    {
        GameObject 电弧 = 获取池化对象(_电弧对象池, "电弧");
        // Set before SetParent so the arc keeps the center as its world position.
        电弧.transform.position = transform.position;
        电弧.transform.SetParent(transform);

        LineRenderer 线条 = 获取或添加LineRenderer(电弧);
        线条.positionCount = 电弧段数;
        线条.startWidth = 电弧宽度;
        // The arc tapers to 20% of its start width at the far end.
        线条.endWidth = 电弧宽度 * 0.2f;

        Material 材质 = 获取电弧材质();
        if (材质 != null)
        {
            线条.sharedMaterial = 材质;
        }

        // Built once from the arc colors of the first instance that reaches this point, then
        // reused by all instances. Alpha fades from 1 at the center to 0 at the tip.
        if (电弧渐变缓存 == null)
        {
            电弧渐变缓存 = new Gradient();
            电弧渐变缓存.SetKeys(
                new GradientColorKey[] { new GradientColorKey(电弧颜色1, 0f), new GradientColorKey(电弧颜色2, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        }
        线条.colorGradient = 电弧渐变缓存;
        线条.sortingOrder = 11;

        // A normalized point inside the unit circle gives a random unit direction in the XY plane.
        // 垂直方向 is that direction rotated 90 degrees.
        Vector2 方向 = Random.insideUnitCircle.normalized;
        Vector3 起点 = transform.position;
        Vector3 终点 = 起点 + (Vector3)方向 * 电弧长度;
        Vector3 弧向 = (终点 - 起点).normalized;
        Vector3 垂直方向 = new Vector3(-弧向.y, 弧向.x, 0f);

        for (int i = 0; i < 电弧段数; i++)
        {
            // With 5 segments the points sit at 0, 0.25, 0.5, 0.75 and 1 along the line.
            float 比例 = (float)i / (float)(电弧段数 - 1);
            Vector3 基准点 = Vector3.Lerp(起点, 终点, 比例);
            float 偏移 = Random.Range(-0.1f, 0.1f);
            // Endpoints get no jitter, so every arc starts exactly at the center and ends exactly
            // 电弧长度 away. Only interior points wobble by up to ±0.1.
            if (i == 0 || i == 电弧段数 - 1)
            {
                偏移 = 0f;
            }
            线条.SetPosition(i, 基准点 + 垂直方向 * 偏移);
        }

        StartCoroutine(电弧闪烁(线条, 电弧));
    }

    private IEnumerator 电弧闪烁(LineRenderer line, GameObject obj)
    {
        float 计时 = 0f;
        while (计时 < 电弧持续时间)
        {
            // Each step shows the arc with about a 70% chance. This happens for about 0.2 s of
            // fixed steps, after which the arc goes back to the pool.
            line.enabled = Random.value > 0.3f;
            计时 += 0.04f;
            yield return 电弧闪烁等待;
        }
        归还池化对象(_电弧对象池, obj);
    }

    /// <summary>
    /// Name, scale, rotation and active state are reset here, but position and parent are left to
    /// the caller.
    /// </summary>
    private GameObject 获取池化对象(Queue<GameObject> 池, string 名称)
    {
        GameObject 对象 = null;
        while (池.Count > 0 && 对象 == null)
        {
            对象 = 池.Dequeue();
        }
        if (对象 == null)
        {
            对象 = new GameObject(名称);
        }
        对象.name = 名称;
        特效屏蔽工具.标记为特效根(对象);
        对象.transform.localScale = Vector3.one;
        对象.transform.rotation = Quaternion.identity;
        对象.SetActive(true);
        return 对象;
    }

    private static LineRenderer 获取或添加LineRenderer(GameObject 对象)
    {
        LineRenderer 渲染器 = 对象.GetComponent<LineRenderer>();
        if (渲染器 == null)
        {
            渲染器 = 对象.AddComponent<LineRenderer>();
        }
        // Re-enabled because 归还池化对象 disables renderers.
        渲染器.enabled = true;
        return 渲染器;
    }

    private static SpriteRenderer 获取或添加SpriteRenderer(GameObject 对象)
    {
        SpriteRenderer 渲染器 = 对象.GetComponent<SpriteRenderer>();
        if (渲染器 == null)
        {
            渲染器 = 对象.AddComponent<SpriteRenderer>();
        }
        渲染器.enabled = true;
        return 渲染器;
    }

    private void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        // Only reparents while this object is active in the hierarchy and the target is not
        // already a child.
        if (目标Transform == null || !gameObject.activeInHierarchy || 目标Transform.parent == transform)
        {
            return;
        }
        目标Transform.SetParent(transform, false);
    }

    /// <summary>
    /// Null objects are ignored. Renderers are disabled as well as the object being deactivated, so
    /// a reused object stays hidden until a getter re-enables it.
    /// </summary>
    private void 归还池化对象(Queue<GameObject> 池, GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }
        LineRenderer 线条 = 对象.GetComponent<LineRenderer>();
        if (线条 != null)
        {
            线条.enabled = false;
        }
        SpriteRenderer 精灵 = 对象.GetComponent<SpriteRenderer>();
        if (精灵 != null)
        {
            精灵.enabled = false;
        }
        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        池.Enqueue(对象);
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        if (球体渲染器 != null)
        {
            球体渲染器.enabled = false;
        }

        // The loop walks backward over the children. Inactive children are skipped so
        // already-pooled objects are not enqueued twice, and only children named "环绕粒子" or "电弧"
        // are returned.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform 子节点 = transform.GetChild(i);
            if (子节点 == null || !子节点.gameObject.activeSelf)
            {
                continue;
            }
            string 名称 = 子节点.gameObject.name;
            if (名称 == "环绕粒子")
            {
                归还池化对象(_粒子对象池, 子节点.gameObject);
            }
            else if (名称 == "电弧")
            {
                归还池化对象(_电弧对象池, 子节点.gameObject);
            }
        }
    }

    private Sprite 创建圆形精灵()
    {
        if (圆形精灵缓存 != null)
        {
            return 圆形精灵缓存;
        }

        // Builds a 32×32 soft disc whose alpha falls linearly from the center. Pixel (16,16) gets
        // 1, pixel (24,16) gets 0.5 at distance 8, and the corners get 0.
        int 尺寸 = 32;
        Texture2D 纹理 = new Texture2D(尺寸, 尺寸);
        Color[] 像素 = new Color[尺寸 * 尺寸];
        Vector2 中心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);
        float 半径 = 尺寸 / 2f;

        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                float 透明度 = Mathf.Clamp01(1f - 距离 / 半径);
                像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, 透明度);
            }
        }

        纹理.SetPixels(像素);
        纹理.Apply();
        圆形精灵缓存 = Sprite.Create(纹理, new Rect(0f, 0f, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));
        return 圆形精灵缓存;
    }
}
