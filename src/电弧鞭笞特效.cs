/*
 * Plays a one-shot electric whip hit. On Start it plays a sound, then draws a jagged line from
 * this object to 目标, an expanding ring at the hit point and a burst of small sparks. It destroys
 * itself once the whip and shockwave durations have passed. Each piece is a child GameObject taken
 * from one of three per-instance queues, animated by its own coroutine and put back into the same
 * queue when it ends or when this component is disabled. Material, circle sprite and whip gradient
 * are static, so they are built once and shared by every instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 电弧鞭笞特效组件，仅负责表现。
/// </summary>
public class 电弧鞭笞特效 : MonoBehaviour
{
    [Header("基础设置")]
    public Transform 目标;
    public AudioClip 鞭击音效;
    private AudioSource audioSource;

    [Header("闪电鞭设置")]
    public float 鞭子宽度 = 0.18f;               // 鞭子宽度
    public float 鞭子持续时间 = 0.25f;           // 鞭子显示时间
    /// <summary>
    /// Number of LineRenderer points, not gaps; it must be at least 2 because point positions
    /// divide by 闪电段数 - 1.
    /// </summary>
    public int 闪电段数 = 10;                    // 曲折段数
    /// <summary>
    /// Largest sideways offset in world units for each inner point; the two end points are never
    /// offset.
    /// </summary>
    public float 曲折幅度 = 0.4f;                // 曲折幅度
    /// <summary>
    /// Read for the whip only when the shared gradient is first built, while the sparks read these
    /// colors on every spawn.
    /// </summary>
    public Color 闪电颜色1 = new Color(0.5f, 0.8f, 1f, 1f);  // 浅蓝色
    public Color 闪电颜色2 = new Color(1f, 1f, 0.8f, 1f);    // 淡黄色

    [Header("冲击波设置")]
    public float 冲击波大小 = 0.6f;             // 冲击波大小
    public float 冲击波持续时间 = 0.35f;         // 冲击波持续时间

    [Header("电弧粒子设置")]
    public int 电弧粒子数 = 20;                  // 电弧粒子数量
    public float 电弧范围 = 0.5f;               // 电弧范围

    /// <summary>
    /// Each effect type has its own queue, the queues belong to this instance only, and OnDisable
    /// sorts children back into them by name.
    /// </summary>
    private readonly Queue<GameObject> _闪电对象池 = new Queue<GameObject>();
    private readonly Queue<GameObject> _冲击波对象池 = new Queue<GameObject>();
    private readonly Queue<GameObject> _电弧粒子对象池 = new Queue<GameObject>();
    /// <summary>
    /// One wait object shared by all whip flicker coroutines; each step counts as 0.05 s toward
    /// 鞭子持续时间.
    /// </summary>
    private static readonly WaitForSeconds 闪电闪烁等待 = 协程优化工具.等待(0.05f);

    private static Material 闪电共享材质;

    /// <summary>
    /// Creates the shared material on first call and returns it afterwards; when the
    /// Sprites/Default shader cannot be found it returns null and caches nothing, so callers keep
    /// the renderer's own material and the lookup runs again next call.
    /// </summary>
    private static Material 获取闪电材质()
    {
        if (闪电共享材质 == null)
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                return null;
            }

            闪电共享材质 = new Material(shader)
            {
                hideFlags = HideFlags.None
            };
            闪电共享材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            闪电共享材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        }

        return 闪电共享材质;
    }

    void Start()
    {
        // 标记为特效根，屏蔽暂停/大厅冻结/HitStop
        特效屏蔽工具.标记为特效根(this.gameObject);

        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // The sound starts before any visual piece is created, in the same frame.
        声音.配置音效源(audioSource, false);
        声音.播放音效源(audioSource, 鞭击音效);
        生成闪电鞭();
        生成冲击波();
        生成电弧粒子();
        // With the defaults this is 0.25 + 0.35 = 0.6 s, longer than the 0.35 s spark lifetime, so
        // the coroutines normally finish before the root is destroyed.
        Destroy(gameObject, 鞭子持续时间 + 冲击波持续时间);
    }

    // 生成闪电鞭
    private void 生成闪电鞭()
    {
        GameObject 闪电鞭 = 获取池化对象(_闪电对象池, "电弧鞭");
        闪电鞭.transform.position = transform.position;
        // Parenting to this root means destroying the root after the delay also destroys any piece
        // still out.
        闪电鞭.transform.SetParent(transform);

        LineRenderer 线段 = 获取或添加LineRenderer(闪电鞭);
        线段.positionCount = 闪电段数;
        线段.startWidth = 鞭子宽度;
        // The bolt tapers to 30% of its width at the target end.
        线段.endWidth = 鞭子宽度 * 0.3f;

        Material 线材质 = 获取闪电材质();
        if (线材质 != null)
        {
            线段.sharedMaterial = 线材质;
        }

        // The gradient is static and built only once, from the colors of whichever instance
        // reaches this first; colors set on later instances do not change it.
        if (闪电渐变缓存 == null)
        {
            闪电渐变缓存 = new Gradient();
            // Blue at both ends and yellow in the middle, fully opaque until halfway and fading to
            // transparent at the target end.
            闪电渐变缓存.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(闪电颜色1, 0f),
                    new GradientColorKey(闪电颜色2, 0.5f),
                    new GradientColorKey(闪电颜色1, 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(1f, 0.5f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
        }
        线段.colorGradient = 闪电渐变缓存;

        // Drawn above the shockwave (9) and the sparks (8).
        线段.sortingOrder = 10;

        Vector3 startPos = transform.position;
        Vector3 endPos = 目标 != null ? 目标.position : (transform.position + Vector3.right * 2f);
        Vector3 方向 = (endPos - startPos).normalized;
        // Rotating the direction 90 degrees in the XY plane gives the sideways axis for the
        // zigzag.
        Vector3 垂直方向 = new Vector3(-方向.y, 方向.x, 0);

        for (int i = 0; i < 闪电段数; i++)
        {
            // With 10 points, progress runs 0, 1/9, 2/9 ... 1, so the first point sits on this
            // object and the last on the target.
            float progress = (float)i / (闪电段数 - 1);
            Vector3 pos = Vector3.Lerp(startPos, endPos, progress);
            float offset = UnityEngine.Random.Range(-曲折幅度, 曲折幅度);
            // Pinning both ends keeps the bolt attached to the caster and the hit point.
            if (i == 0 || i == 闪电段数 - 1)
            {
                offset = 0;
            }

            Vector3 finalPos = pos + 垂直方向 * offset;
            线段.SetPosition(i, finalPos);
        }

        StartCoroutine(闪电闪烁(线段, 闪电鞭));
    }

    // 闪电鞭闪烁效果
    private IEnumerator 闪电闪烁(LineRenderer line, GameObject obj)
    {
        float 计时 = 0f;
        // The timer advances by a fixed 0.05 per step rather than by real time, so with the
        // default 0.25 s the loop runs five times, each time showing the line with about 70%
        // probability.
        while (计时 < 鞭子持续时间)
        {
            line.enabled = UnityEngine.Random.value > 0.3f;
            计时 += 0.05f;
            yield return 闪电闪烁等待;
        }

        // Returning disables the renderer and deactivates the object, which ends the whip.
        归还池化对象(_闪电对象池, obj);
    }

    // 生成冲击波
    private void 生成冲击波()
    {
        Vector3 hitPos = 目标 != null ? 目标.position : (transform.position + Vector3.right * 2f);
        GameObject 冲击波 = 获取池化对象(_冲击波对象池, "冲击波");
        冲击波.transform.position = hitPos;
        冲击波.transform.SetParent(transform);

        SpriteRenderer sr = 获取或添加SpriteRenderer(冲击波);
        sr.sprite = 创建圆形精灵();
        // Alpha starts at 0.7, the value the fade loop scales down from.
        sr.color = new Color(0.5f, 0.8f, 1f, 0.7f);
        sr.sortingOrder = 9;

        StartCoroutine(冲击波扩散(冲击波, sr));
    }

    // 冲击波扩散效果
    private IEnumerator 冲击波扩散(GameObject obj, SpriteRenderer sr)
    {
        float 计时 = 0f;
        // With 冲击波大小 0.6 the ring grows from a local scale of 0.18 to 0.6 while alpha drops from
        // 0.7 toward 0.
        Vector3 初始大小 = Vector3.one * 冲击波大小 * 0.3f;
        Vector3 最终大小 = Vector3.one * 冲击波大小;

        while (计时 < 冲击波持续时间)
        {
            float progress = 计时 / 冲击波持续时间;
            obj.transform.localScale = Vector3.Lerp(初始大小, 最终大小, progress);

            Color color = sr.color;
            color.a = 0.7f * (1 - progress);
            sr.color = color;

            // Real frame time drives this loop, so the last frame drawn has progress just under 1
            // and the ring is returned slightly before reaching full size.
            计时 += Time.deltaTime;
            yield return null;
        }

        归还池化对象(_冲击波对象池, obj);
    }

    // 生成电弧粒子：前期一次性生成，不在攻击期间每帧创建。
    private void 生成电弧粒子()
    {
        Vector3 hitPos = 目标 != null ? 目标.position : (transform.position + Vector3.right * 2f);
        // All sparks are spawned in the same frame, each with its own coroutine.
        for (int i = 0; i < 电弧粒子数; i++)
        {
            GameObject particle = 获取池化对象(_电弧粒子对象池, "电弧粒子");
            particle.transform.position = hitPos;
            particle.transform.SetParent(transform);

            SpriteRenderer sr = 获取或添加SpriteRenderer(particle);
            sr.sprite = 创建圆形精灵();
            sr.color = UnityEngine.Random.value > 0.5f ? 闪电颜色1 : 闪电颜色2;
            sr.sortingOrder = 8;
            // Scale is set after fetching because fetching resets it to one.
            particle.transform.localScale = Vector3.one * 0.035f;

            // Random direction with a speed of 0.6 to 1.8 units per second; over the 0.35 s
            // lifetime a spark travels at most about 0.63 units.
            Vector2 velocity = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(0.6f, 1.8f);
            StartCoroutine(电弧粒子飞散(particle, sr, velocity));
        }
    }

    // 协程：电弧粒子飞散
    private IEnumerator 电弧粒子飞散(GameObject obj, SpriteRenderer sr, Vector2 velocity)
    {
        float lifetime = 0.35f;
        float 计时 = 0f;

        while (计时 < lifetime)
        {
            obj.transform.position += (Vector3)velocity * Time.deltaTime;

            Color color = sr.color;
            // Alpha falls linearly from 1 toward 0 across the lifetime.
            color.a = 1f - (计时 / lifetime);
            sr.color = color;

            计时 += Time.deltaTime;
            yield return null;
        }

        归还池化对象(_电弧粒子对象池, obj);
    }

    /// <summary>
    /// Dequeues until it finds an entry that is still alive, discarding destroyed ones, and creates
    /// a new object only when the queue runs out. The name is rewritten because OnDisable
    /// identifies pieces by it. Scale and rotation are reset so nothing from a previous use carries
    /// over.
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
        else
        {
            obj.name = 名称;
        }

        特效屏蔽工具.标记为特效根(obj);
        obj.transform.localScale = Vector3.one;
        obj.transform.rotation = Quaternion.identity;
        obj.SetActive(true);
        return obj;
    }

    /// <summary>
    /// A reused object may have had its renderer disabled by 归还池化对象, so the renderer is always
    /// re-enabled here.
    /// </summary>
    private static LineRenderer 获取或添加LineRenderer(GameObject 对象)
    {
        LineRenderer renderer = 对象.GetComponent<LineRenderer>();
        if (renderer == null)
        {
            renderer = 对象.AddComponent<LineRenderer>();
        }
        renderer.enabled = true;
        return renderer;
    }

    private static SpriteRenderer 获取或添加SpriteRenderer(GameObject 对象)
    {
        SpriteRenderer renderer = 对象.GetComponent<SpriteRenderer>();
        if (renderer == null)
        {
            renderer = 对象.AddComponent<SpriteRenderer>();
        }
        renderer.enabled = true;
        return renderer;
    }

    /// <summary>
    /// Reparenting is skipped for a missing transform, for one already under this root, and while
    /// this root is not active in the hierarchy.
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
    /// Turns off both renderer kinds before deactivating, and fetching turns them back on; a null
    /// object is ignored and never queued.
    /// </summary>
    private void 归还池化对象(Queue<GameObject> 池, GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        LineRenderer renderer = 对象.GetComponent<LineRenderer>();
        if (renderer != null)
        {
            renderer.enabled = false;
        }

        SpriteRenderer spriteRenderer = 对象.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = false;
        }

        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        池.Enqueue(对象);
    }

    void OnDisable()
    {
        // Walks children from last to first and handles only active ones, so pieces already
        // returned, and therefore inactive, are not queued a second time.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child == null || !child.gameObject.activeSelf)
            {
                continue;
            }

            string childName = child.gameObject.name;
            // The whip is matched by prefix and the other two by exact name; any other child is
            // left untouched.
            if (childName.StartsWith("电弧鞭"))
            {
                归还池化对象(_闪电对象池, child.gameObject);
            }
            else if (childName == "冲击波")
            {
                归还池化对象(_冲击波对象池, child.gameObject);
            }
            else if (childName == "电弧粒子")
            {
                归还池化对象(_电弧粒子对象池, child.gameObject);
            }
        }
    }

    // 创建圆形精灵（固定缓存，避免频繁生成）
    private Sprite 创建圆形精灵()
    {
        if (圆形精灵缓存 != null)
        {
            return 圆形精灵缓存;
        }

        // Builds a 32 by 32 white texture whose alpha falls linearly from 1 at the center to 0 at
        // radius 16. For example, the pixel at (0, 16) is 16 away and gets alpha 0, and the
        // corners are clamped to 0.
        int size = 32;
        Texture2D texture = new Texture2D(size, size);
        Color[] pixels = new Color[size * size];
        Vector2 center = new Vector2(size / 2f, size / 2f);
        float radius = size / 2f;

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), center);
                float alpha = Mathf.Clamp01(1f - (distance / radius));
                pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
            }
        }

        texture.SetPixels(pixels);
        texture.Apply();

        // The pivot is the center, so scaling the sprite keeps it centered on the hit point.
        圆形精灵缓存 = Sprite.Create(
            texture,
            new Rect(0, 0, size, size),
            new Vector2(0.5f, 0.5f)
        );

        return 圆形精灵缓存;
    }

    private static Sprite 圆形精灵缓存;
    private static Gradient 闪电渐变缓存;
}
