/*
 * Plays a lightning strike in which 闪电数量 jagged bolts drop onto 目标, or onto this object's position
 * when 目标 is null, one every 闪电间隔. Only the first bolt also spawns a fading shockwave and a burst
 * of arc particles. Each visual runs its own coroutine and returns its object to one of three
 * per-instance queues parented under this root. OnDisable returns stragglers by name, and the
 * final Destroy removes them all.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class 雷击术特效 : MonoBehaviour
{
    [Header("基础设置")]
    public Transform 目标;
    public AudioClip 雷击音效;

    private AudioSource audioSource;
    private static Material 闪电共享材质;
    private static Sprite 圆形精灵缓存;
    /// <summary>
    /// Built from the colours of the first instance to draw a bolt and reused by all later ones.
    /// </summary>
    private static Gradient 闪电渐变缓存;
    /// <summary>
    /// Cached 0.04 s wait, paired with the 0.04 that 闪电闪烁 adds to its timer per tick.
    /// </summary>
    private static readonly WaitForSeconds 闪电闪烁等待 = 协程优化工具.等待(0.04f);

    [Header("闪电设置")]
    public int 闪电数量 = 3;
    public float 闪电间隔 = 0.08f;
    public float 闪电宽度 = 0.15f;
    public float 闪电持续时间 = 0.3f;
    public int 闪电段数 = 12;
    public float 曲折幅度 = 0.25f;
    public float 闪电高度 = 3f;
    public Color 闪电颜色1 = new Color(0.6f, 0.9f, 1f, 1f);
    public Color 闪电颜色2 = new Color(1f, 1f, 0.9f, 1f);

    [Header("冲击波设置")]
    public float 冲击波大小 = 0.5f;
    public float 冲击波持续时间 = 0.4f;

    [Header("电弧粒子设置")]
    public int 电弧粒子数 = 25;
    public float 电弧范围 = 0.6f;

    private readonly Queue<GameObject> _闪电对象池 = new Queue<GameObject>();
    private readonly Queue<GameObject> _冲击波对象池 = new Queue<GameObject>();
    private readonly Queue<GameObject> _电弧粒子对象池 = new Queue<GameObject>();

    /// <summary>
    /// Builds the Sprites/Default material once with SrcAlpha/One (additive) blending; a missing
    /// shader gives null and the line keeps its current material.
    /// </summary>
    private static Material 获取闪电材质()
    {
        if (闪电共享材质 == null)
        {
            var shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                return null;
            }

            闪电共享材质 = new Material(shader);
            闪电共享材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            闪电共享材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        }

        return 闪电共享材质;
    }

    private void Start()
    {
        特效屏蔽工具.标记为特效根(gameObject);

        // 初始化音频源组件
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        声音.配置音效源(audioSource, false);

        StartCoroutine(执行雷击());
    }

    private IEnumerator 执行雷击()
    {
        // Clamped to at least 0.01 s so a zero 闪电间隔 still waits.
        WaitForSeconds 闪电生成等待 = 协程优化工具.等待(Mathf.Max(0.01f, 闪电间隔));

        for (int 当前索引 = 0; 当前索引 < 闪电数量; 当前索引++)
        {
            生成垂直闪电();

            if (当前索引 == 0)
            {
                生成冲击波();
                生成电弧粒子();
            }

            // The sound plays once per bolt, not only with the first.
            声音.播放音效源(audioSource, 雷击音效);
            yield return 闪电生成等待;
        }

        // 销毁特效根对象，由池化系统管理子对象
        Destroy(gameObject, 闪电持续时间 + 冲击波持续时间);
    }

    private void 生成垂直闪电()
    {
        GameObject 闪电对象 = 获取池化对象(_闪电对象池, "雷击闪电");
        闪电对象.transform.position = transform.position;
        闪电对象.transform.SetParent(transform);

        var line = 获取或添加LineRenderer(闪电对象);
        line.positionCount = 闪电段数;
        line.startWidth = 闪电宽度;
        line.endWidth = 闪电宽度 * 0.4f;

        var 材质 = 获取闪电材质();
        if (材质 != null)
        {
            line.sharedMaterial = 材质;
        }

        if (闪电渐变缓存 == null)
        {
            闪电渐变缓存 = new Gradient();
            闪电渐变缓存.SetKeys(
                new GradientColorKey[] { new GradientColorKey(闪电颜色1, 0), new GradientColorKey(闪电颜色2, 0.5f), new GradientColorKey(闪电颜色1, 1) },
                new GradientAlphaKey[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 0.5f), new GradientAlphaKey(0, 1) }
            );
        }

        line.colorGradient = 闪电渐变缓存;
        line.sortingOrder = 10;

        // 目标 is read per bolt, so later bolts follow a moving target; the top point sits 闪电高度
        // above it, shifted up to 0.3 units sideways so the bolts differ.
        Vector3 起点 = 目标 != null ? 目标.position : transform.position;
        Vector3 终点 = 起点 + Vector3.up * 闪电高度;
        终点 += new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), 0, 0);

        // Direction points from the top down to the target; its XY perpendicular is the jitter
        // axis.
        Vector3 方向 = (起点 - 终点).normalized;
        Vector3 垂直 = new Vector3(-方向.y, 方向.x, 0);

        for (int i = 0; i < 闪电段数; i++)
        {
            // Index 0 is the top and the last index is the target, so the width tapers from 闪电宽度
            // to 40% at the target and the gradient fades to zero alpha there; with 12 points
            // progress steps by 1/11.
            float 段进度 = (float)i / (闪电段数 - 1);
            Vector3 中间点 = Vector3.Lerp(终点, 起点, 段进度);
            float 偏移量 = UnityEngine.Random.Range(-曲折幅度, 曲折幅度);

            // Pinned ends keep the bolt anchored at the target and at the top point.
            if (i == 0 || i == 闪电段数 - 1)
            {
                偏移量 = 0;
            }

            Vector3 点 = 中间点 + 垂直 * 偏移量;
            line.SetPosition(i, 点);
        }

        StartCoroutine(闪电闪烁(line, 闪电对象));
    }

    /// <summary>
    /// Each tick shows the line with a 75% chance; the timer counts fixed 0.04 s steps, so the
    /// default 0.3 s gives about eight ticks before the object is returned.
    /// </summary>
    private IEnumerator 闪电闪烁(LineRenderer line, GameObject obj)
    {
        float 计时器 = 0f;
        while (计时器 < 闪电持续时间)
        {
            line.enabled = UnityEngine.Random.value > 0.25f;
            计时器 += 0.04f;
            yield return 闪电闪烁等待;
        }

        归还池化对象(_闪电对象池, obj);
    }

    private void 生成冲击波()
    {
        Vector3 位置 = 目标 != null ? 目标.position : transform.position;
        GameObject 波纹 = 获取池化对象(_冲击波对象池, "冲击波");
        波纹.transform.position = 位置;
        波纹.transform.SetParent(transform);

        var sr = 获取或添加SpriteRenderer(波纹);
        sr.sprite = 创建圆形精灵();
        sr.color = new Color(0.6f, 0.9f, 1f, 0.8f);
        // Sorting 10, 9 and 8 layers the bolt over the shockwave over the particles.
        sr.sortingOrder = 9;

        StartCoroutine(冲击波扩散(波纹, sr));
    }

    /// <summary>
    /// Driven by frame time, the scale grows from 20% to 100% of 冲击波大小 (0.1 to 0.5 by default)
    /// while alpha falls from 0.8 to 0.
    /// </summary>
    private IEnumerator 冲击波扩散(GameObject obj, SpriteRenderer sr)
    {
        float 计时器 = 0f;
        Vector3 初始大小 = Vector3.one * 冲击波大小 * 0.2f;
        Vector3 最终大小 = Vector3.one * 冲击波大小;

        while (计时器 < 冲击波持续时间)
        {
            float 进度 = 计时器 / 冲击波持续时间;
            obj.transform.localScale = Vector3.Lerp(初始大小, 最终大小, 进度);

            Color 颜色 = sr.color;
            颜色.a = 0.8f * (1 - 进度);
            sr.color = 颜色;

            计时器 += Time.deltaTime;
            yield return null;
        }

        归还池化对象(_冲击波对象池, obj);
    }

    private void 生成电弧粒子()
    {
        Vector3 位置 = 目标 != null ? 目标.position : transform.position;

        for (int i = 0; i < 电弧粒子数; i++)
        {
            GameObject 粒子 = 获取池化对象(_电弧粒子对象池, "电弧粒子");
            粒子.transform.position = 位置;
            粒子.transform.SetParent(transform);

            var sr = 获取或添加SpriteRenderer(粒子);
            sr.sprite = 创建圆形精灵();
            sr.color = UnityEngine.Random.value > 0.5f ? 闪电颜色1 : 闪电颜色2;
            sr.sortingOrder = 8;

            粒子.transform.localScale = Vector3.one * 0.028f;

            // Speed 0.8–2 units/s over the 0.4 s life carries a particle 0.32–0.8 units before it
            // is returned.
            Vector2 方向 = UnityEngine.Random.insideUnitCircle.normalized;
            float 速度 = UnityEngine.Random.Range(0.8f, 2f);
            StartCoroutine(电弧粒子飞散(粒子, sr, 方向 * 速度));
        }
    }

    /// <summary>
    /// Moves at constant world velocity and fades alpha linearly from 1 to 0, overriding the alpha
    /// of the chosen colour.
    /// </summary>
    private IEnumerator 电弧粒子飞散(GameObject obj, SpriteRenderer sr, Vector2 速度)
    {
        float 生命周期 = 0.4f;
        float 计时器 = 0f;

        while (计时器 < 生命周期)
        {
            obj.transform.position += (Vector3)速度 * Time.deltaTime;

            Color 颜色 = sr.color;
            颜色.a = 1 - (计时器 / 生命周期);
            sr.color = 颜色;

            计时器 += Time.deltaTime;
            yield return null;
        }

        归还池化对象(_电弧粒子对象池, obj);
    } 

    /// <summary>
    /// Skips queue entries that no longer exist and builds a new object only when none is left; the
    /// reset below means a reused object carries no scale or rotation from its last use.
    /// </summary>
    private GameObject 获取池化对象(Queue<GameObject> 池, string 名称)
    {
        GameObject obj = null;
        while (池.Count > 0 && obj == null)
        {
            obj = 池.Dequeue();
        }

        if (obj == null)
        {
            obj = new GameObject(名称);
        }

        obj.name = 名称;
        特效屏蔽工具.标记为特效根(obj);
        obj.transform.localScale = Vector3.one;
        obj.transform.rotation = Quaternion.identity;
        obj.SetActive(true); // 启用对象
        return obj;
    }

    private static LineRenderer 获取或添加LineRenderer(GameObject 对象)
    {
        var line = 对象.GetComponent<LineRenderer>();
        if (line == null)
        {
            line = 对象.AddComponent<LineRenderer>();
        }

        line.enabled = true;
        return line;
    }

    private static SpriteRenderer 获取或添加SpriteRenderer(GameObject 对象)
    {
        var sr = 对象.GetComponent<SpriteRenderer>();
        if (sr == null)
        {
            sr = 对象.AddComponent<SpriteRenderer>();
        }

        sr.enabled = true;
        return sr;
    }

    /// <summary>
    /// Keeps local values when reparenting, and skips null, an already-parented object, or a root
    /// that is inactive in the hierarchy.
    /// </summary>
    private void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        if (目标Transform == null || !gameObject.activeInHierarchy || 目标Transform.parent == transform)
        {
            return;
        }

        目标Transform.SetParent(transform, false);
    }

    /// <summary>
    /// Hidden renderers plus deactivation keep a queued object invisible until it is taken again; a
    /// null object is ignored rather than queued.
    /// </summary>
    private void 归还池化对象(Queue<GameObject> 池, GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        var line = 对象.GetComponent<LineRenderer>();
        if (line != null)
        {
            line.enabled = false; // 禁用 LineRenderer 渲染
        }

        var sr = 对象.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.enabled = false; // 禁用 SpriteRenderer 渲染
        }

        对象.SetActive(false); // 禁用对象，避免冗余
        尝试归位到对象池根节点(对象.transform);
        池.Enqueue(对象);
    }

    /// <summary>
    /// Returns still-active children whose coroutines may have stopped with this object, so they do
    /// not stay visible; inactive children are already in a queue.
    /// </summary>
    private void OnDisable()
    {
        for (int childIndex = transform.childCount - 1; childIndex >= 0; childIndex--)
        {
            Transform childTransform = transform.GetChild(childIndex);
            if (childTransform == null || !childTransform.gameObject.activeSelf)
            {
                continue;
            }

            string childName = childTransform.gameObject.name;
            // The "雷击" prefix matches the "雷击闪电" bolt name; the other two names must match
            // exactly.
            if (childName.StartsWith("雷击"))
            {
                归还池化对象(_闪电对象池, childTransform.gameObject);
                continue;
            }

            if (childName == "冲击波")
            {
                归还池化对象(_冲击波对象池, childTransform.gameObject);
                continue;
            }

            if (childName == "电弧粒子")
            {
                归还池化对象(_电弧粒子对象池, childTransform.gameObject);
            }
        }
    }

    /// <summary>
    /// Builds once a 32×32 texture with alpha 1 at the centre falling linearly to 0 at 16 px (0.5
    /// at 8 px) and clamped at the corners, then caches the sprite for all later calls.
    /// </summary>
    private Sprite 创建圆形精灵()
    {
        if (圆形精灵缓存 != null)
        {
            return 圆形精灵缓存;
        }

        int 尺寸 = 32;
        Texture2D texture = new Texture2D(尺寸, 尺寸);
        Color[] 像素 = new Color[尺寸 * 尺寸];
        Vector2 中心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);
        float 半径 = 尺寸 / 2f;

        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                float alpha = Mathf.Clamp01(1 - (距离 / 半径));
                像素[y * 尺寸 + x] = new Color(1, 1, 1, alpha);
            }
        }

        texture.SetPixels(像素);
        texture.Apply();

        圆形精灵缓存 = Sprite.Create(texture, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));
        return 圆形精灵缓存;
    }
}
