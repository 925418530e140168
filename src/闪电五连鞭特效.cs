/*
 * Starting from Start, a coroutine runs 鞭挞次数 strikes, 每次间隔 apart, each with a sound. Each strike
 * draws a jagged LineRenderer bolt from this object to the target, an expanding and fading circle
 * at the target, and a burst of small circles flying outward. Every piece comes from one of three
 * per-instance queues of child objects and goes back to its queue when its own coroutine ends;
 * OnDisable returns any pieces still active. The material and circle sprite are static and built
 * once. The object destroys itself after the last strike.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 闪电五连鞭特效 - 子弹生成时自动创建的五次连续鞭挞效果
/// 挂载在特效子弹上，子弹生成时自动触发
/// 
/// 特效设计：
/// 1. 闪电鞭 - 连续5次快速闪电鞭挞，每次独立特效
/// 2. 冲击波 - 每次鞭挞命中时生成冲击波
/// 3. 电弧粒子 - 命中时的电弧粒子爆发
/// </summary>
public class 闪电五连鞭特效 : MonoBehaviour
{
    [Header("基础设置")]
    public Transform 目标;              // 目标（玩家指向的方向）
    public int 鞭挞次数 = 5;          // 鞭挞总次数
    public float 每次间隔 = 0.15f;     // 每次鞭挞间隔（快速）
    public AudioClip 鞭击音效;        // 鞭击音效
    
    [Header("闪电鞭设置")]
    public float 鞭子宽度 = 0.15f;     // 闪电鞭宽度
    public float 鞭子持续时间 = 0.2f;  // 每次鞭挞持续时间
    public int 闪电段数 = 8;          // 闪电折线段数
    public float 曲折幅度 = 0.3f;      // 闪电曲折幅度
    public Color 闪电颜色1 = new Color(0.5f, 0.8f, 1f, 1f); // 闪电主色
    public Color 闪电颜色2 = new Color(1f, 1f, 0.8f, 1f);   // 闪电辅色
    
    [Header("冲击波设置")]
    public float 冲击波大小 = 0.5f;    // 冲击波大小
    public float 冲击波持续时间 = 0.3f; // 冲击波持续时间
    
    [Header("电弧粒子设置")]
    public int 电弧粒子数 = 15;       // 每次命中的电弧粒子数
    public float 电弧范围 = 0.4f;     // 电弧扩散范围

    /// <summary>
    /// Pooled objects stay children of this object, so they are destroyed with it and not shared
    /// between instances.
    /// </summary>
    private readonly Queue<GameObject> _闪电对象池 = new Queue<GameObject>();
    private readonly Queue<GameObject> _冲击波对象池 = new Queue<GameObject>();
    private readonly Queue<GameObject> _电弧粒子对象池 = new Queue<GameObject>();
    /// <summary>
    /// Its 0.05 s must stay equal to the 0.05 added to 计时 per flicker step, because that loop
    /// counts steps rather than real time.
    /// </summary>
    private static readonly WaitForSeconds 闪电闪烁等待 = 协程优化工具.等待(0.05f);

    // 私有变量
    private AudioSource audioSource;
    /// <summary>
    /// Both caches are static, built on first use and shared by every instance.
    /// </summary>
    private static Material 闪电共享材质;
    private static Sprite 圆形精灵缓存;

    private static Material 获取闪电材质()
    {
        // If Shader.Find fails, nothing is cached, so the lookup is tried again on the next call
        // and the caller keeps the renderer's own material.
        if (闪电共享材质 == null)
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null) return null;
            闪电共享材质 = new Material(shader);
            // 加法混合，使闪电边缘发光
            闪电共享材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            闪电共享材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        }
        return 闪电共享材质;
    }

    private void Start()
    {
        // 获取或添加 AudioSource
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        声音.配置音效源(audioSource);
        
        // 开始五连鞭挞序列
        StartCoroutine(执行五连鞭());
    }

    /// <summary>
    /// 执行五连鞭挞序列
    /// </summary>
    private IEnumerator 执行五连鞭()
    {
        // The wait also runs after the last strike. With the defaults the loop takes 0.75 s, and
        // the object is destroyed 0.5 s later, after the 0.2 s flicker, the 0.3 s wave and the 0.3
        // s particles have all ended.
        for (int i = 0; i < 鞭挞次数; i++)
        {
            // 生成闪电鞭
            生成闪电鞭();
            
            // 生成冲击波
            生成冲击波();
            
            // 生成电弧粒子
            生成电弧粒子();
            
            // 播放鞭击音效（立即播放）
            声音.播放音效源(audioSource, 鞭击音效);
            
            // 等待下一次鞭挞
            yield return new WaitForSeconds(每次间隔);
        }
        
        // 全部鞭挞完成后销毁
        Destroy(gameObject, 鞭子持续时间 + 冲击波持续时间);
    }

    /// <summary>
    /// 生成闪电鞭（每次独立）
    /// </summary>
    private void 生成闪电鞭()
    {
        GameObject 鞭子对象 = 获取池化对象(_闪电对象池, "闪电鞭");
        鞭子对象.transform.position = transform.position;
        鞭子对象.transform.SetParent(transform);
        
        // 添加 LineRenderer
        LineRenderer line = 获取或添加LineRenderer(鞭子对象);
        line.positionCount = 闪电段数;
        line.startWidth = 鞭子宽度;
        // The bolt tapers to 30% of 鞭子宽度 at the target end.
        line.endWidth = 鞭子宽度 * 0.3f;
        // 共享材质，颜色由渐变控制
        Material 共享材质 = 获取闪电材质();
        if (共享材质 != null)
            line.sharedMaterial = 共享材质;
        
        // 设置渐变颜色
        Gradient gradient = new Gradient();
        // The colour runs 闪电颜色1, then 闪电颜色2, then 闪电颜色1, while alpha stays full to the midpoint
        // and fades to zero at the target.
        gradient.SetKeys(
            new GradientColorKey[] { 
                new GradientColorKey(闪电颜色1, 0f), 
                new GradientColorKey(闪电颜色2, 0.5f), 
                new GradientColorKey(闪电颜色1, 1f) 
            },
            new GradientAlphaKey[] { 
                new GradientAlphaKey(1f, 0f), 
                new GradientAlphaKey(1f, 0.5f), 
                new GradientAlphaKey(0f, 1f) 
            }
        );
        line.colorGradient = gradient;
        // Sorting orders 10, 9 and 8 draw the bolt over the shockwave and the shockwave over the
        // particles.
        line.sortingOrder = 10;
        
        // 计算目标方向
        Vector3 起点 = transform.position;
        // With no target, the bolt, wave and particles all use a point 2 units to the right.
        Vector3 终点 = 目标 != null ? 目标.position : transform.position + Vector3.right * 2f;
        Vector3 方向 = (终点 - 起点).normalized;
        // Rotating the direction 90° in the XY plane gives the sideways axis for the jags; if the
        // target sits at the start point, the direction is zero and no jags appear.
        Vector3 垂直方向 = new Vector3(-方向.y, 方向.x, 0);
        
        // 生成曲折的闪电折线
        for (int i = 0; i < 闪电段数; i++)
        {
            // 闪电段数 must be at least 2 for t to be defined; with 8, t steps 0, 1/7 … 1.
            float t = i / (float)(闪电段数 - 1);
            Vector3 基点 = Vector3.Lerp(起点, 终点, t);
            
            float 曲折 = Random.Range(-曲折幅度, 曲折幅度);
            if (i == 0 || i == 闪电段数 - 1) 曲折 = 0;
            
            Vector3 位置 = 基点 + 垂直方向 * 曲折;
            line.SetPosition(i, 位置);
        }
        
        // 闪烁效果
        StartCoroutine(闪电闪烁(line, 鞭子对象));
    }

    private IEnumerator 闪电闪烁(LineRenderer line, GameObject obj)
    {
        float 计时 = 0;
        while (计时 < 鞭子持续时间)
        {
            // Each step shows the line with a 70% chance, which gives about 4 steps for a 鞭子持续时间
            // of 0.2 before the object is pooled.
            line.enabled = Random.value > 0.3f;
            计时 += 0.05f;
            yield return 闪电闪烁等待;
        }

        归还池化对象(_闪电对象池, obj);
    }

    /// <summary>
    /// 生成冲击波效果
    /// </summary>
    private void 生成冲击波()
    {
        Vector3 位置 = 目标 != null ? 目标.position : transform.position + Vector3.right * 2f;
        
        GameObject 波纹对象 = 获取池化对象(_冲击波对象池, "冲击波");
        波纹对象.transform.position = 位置;
        波纹对象.transform.SetParent(transform);
        
        // 添加 SpriteRenderer
        SpriteRenderer sr = 获取或添加SpriteRenderer(波纹对象);
        sr.sprite = 创建圆形精灵();
        // The starting alpha of 0.6 is replaced every frame by the fade in 冲击波扩散.
        sr.color = new Color(0.5f, 0.8f, 1f, 0.6f);
        sr.sortingOrder = 9;
        
        // 扩散动画
        StartCoroutine(冲击波扩散(波纹对象, sr));
    }

    private IEnumerator 冲击波扩散(GameObject obj, SpriteRenderer sr)
    {
        float 计时 = 0;
        // Scale grows from 30% to 100% of 冲击波大小, so 0.5 gives 0.15 to 0.5. The 32-pixel sprite at
        // Sprite.Create's default 100 pixels per unit is 0.32 units wide at scale 1.
        Vector3 初始大小 = Vector3.one * 冲击波大小 * 0.3f;
        Vector3 最终大小 = Vector3.one * 冲击波大小;
        
        while (计时 < 冲击波持续时间)
        {
            // Progress stays below 1 inside the loop, so the last drawn frame is just short of
            // full size before the object is pooled.
            float 进度 = 计时 / 冲击波持续时间;
            obj.transform.localScale = Vector3.Lerp(初始大小, 最终大小, 进度);
            
            Color c = sr.color;
            c.a = 0.6f * (1 - 进度);
            sr.color = c;
            
            计时 += Time.deltaTime;
            yield return null;
        }

        归还池化对象(_冲击波对象池, obj);
    }

    /// <summary>
    /// 生成电弧粒子爆发
    /// </summary>
    private void 生成电弧粒子()
    {
        Vector3 中心 = 目标 != null ? 目标.position : transform.position + Vector3.right * 2f;
        
        for (int i = 0; i < 电弧粒子数; i++)
        {
            GameObject 电弧对象 = 获取池化对象(_电弧粒子对象池, "电弧粒子");
            电弧对象.transform.position = 中心;
            电弧对象.transform.SetParent(transform);
            
            // 添加 SpriteRenderer
            SpriteRenderer sr = 获取或添加SpriteRenderer(电弧对象);
            sr.sprite = 创建圆形精灵();
            sr.color = Random.value > 0.5f ? 闪电颜色1 : 闪电颜色2;
            sr.sortingOrder = 8;
            
            电弧对象.transform.localScale = Vector3.one * 0.03f;
            
            Vector2 方向 = Random.insideUnitCircle.normalized;
            // Over the fixed 0.3 s life, speeds of 0.5 to 1.5 units per second carry a particle
            // 0.15 to 0.45 units.
            float 速度 = Random.Range(0.5f, 1.5f);
            
            StartCoroutine(电弧粒子飞散(电弧对象, sr, 方向 * 速度));
        }
    }

    private IEnumerator 电弧粒子飞散(GameObject obj, SpriteRenderer sr, Vector2 速度)
    {
        float 生命周期 = 0.3f;
        float 计时 = 0;
        
        while (计时 < 生命周期)
        {
            obj.transform.position += (Vector3)速度 * Time.deltaTime;
            
            Color c = sr.color;
            // Alpha falls linearly from 1 to 0 over the life and overrides the alpha of the
            // randomly chosen colour.
            c.a = 1f - (计时 / 生命周期);
            sr.color = c;
            
            计时 += Time.deltaTime;
            yield return null;
        }

        归还池化对象(_电弧粒子对象池, obj);
    }

    /// <summary>
    /// Dequeues until it finds a live entry, because destroyed objects compare equal to null in
    /// Unity, and creates a new GameObject if none is left. Name, scale, rotation and active state
    /// are reset, but position is left to the caller. OnDisable relies on the reset name.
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
        对象.transform.localScale = Vector3.one;
        对象.transform.rotation = Quaternion.identity;
        对象.SetActive(true);
        return 对象;
    }

    private static LineRenderer 获取或添加LineRenderer(GameObject 对象)
    {
        LineRenderer line = 对象.GetComponent<LineRenderer>();
        if (line == null)
        {
            line = 对象.AddComponent<LineRenderer>();
        }
        // Renderers are re-enabled here because returning an object to its pool disables them.
        line.enabled = true;
        return line;
    }

    private static SpriteRenderer 获取或添加SpriteRenderer(GameObject 对象)
    {
        SpriteRenderer sr = 对象.GetComponent<SpriteRenderer>();
        if (sr == null)
        {
            sr = 对象.AddComponent<SpriteRenderer>();
        }
        sr.enabled = true;
        return sr;
    }

    private void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        if (目标Transform == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (目标Transform.parent == transform)
        {
            return;
        }

        目标Transform.SetParent(transform, false);
    }

    private void 归还池化对象(Queue<GameObject> 池, GameObject 对象)
    {
        if (对象 == null)
        {
            return;
        }

        LineRenderer line = 对象.GetComponent<LineRenderer>();
        if (line != null)
        {
            line.enabled = false;
        }

        SpriteRenderer sr = 对象.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.enabled = false;
        }

        // The object is deactivated before it is queued, so pooled objects do not draw and
        // OnDisable skips them.
        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        池.Enqueue(对象);
    }

    private void OnDisable()
    {
        // Only active children are returned, because inactive ones are already queued. Children
        // are matched by the names that 获取池化对象 assigns; other names are left alone.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child == null || !child.gameObject.activeSelf) continue;

            string name = child.gameObject.name;
            if (name == "闪电鞭")
                归还池化对象(_闪电对象池, child.gameObject);
            else if (name == "冲击波")
                归还池化对象(_冲击波对象池, child.gameObject);
            else if (name == "电弧粒子")
                归还池化对象(_电弧粒子对象池, child.gameObject);
        }
    }

    private Sprite 创建圆形精灵()
    {
        if (圆形精灵缓存 != null) return 圆形精灵缓存;

        // The texture is white, with alpha falling linearly from 1 at the centre to 0 at 16 pixels
        // out, which gives a soft disc: a pixel 8 pixels from the centre gets 0.5 and the corners
        // get 0.
        int size = 32;
        Texture2D tex = new Texture2D(size, size);
        Color[] colors = new Color[size * size];
        Vector2 center = new Vector2(size / 2f, size / 2f);
        float radius = size / 2f;
        
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dist = Vector2.Distance(new Vector2(x, y), center);
                float alpha = Mathf.Clamp01(1f - (dist / radius));
                colors[y * size + x] = new Color(1, 1, 1, alpha);
            }
        }
        
        tex.SetPixels(colors);
        tex.Apply();
        
        // With the pivot at the centre, scaling expands the disc around the target point.
        圆形精灵缓存 = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        return 圆形精灵缓存;
    }
}
