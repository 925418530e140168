/*
 * Builds a lightning field effect entirely from runtime objects: a pulsing translucent circle, and
 * on each strike a jagged LineRenderer bolt, an expanding shockwave sprite and a burst of arc
 * particles. Each of these objects runs its own coroutine that animates it and then destroys it.
 * Material, disc sprite and gradient are static caches shared by every instance. OnEnable takes
 * the radius from 雷电领域伤害控制 when present. Stopping or disabling cancels the tracked strike and
 * recycle coroutines, and 延迟回收领域 returns the object to the bullet pool or destroys it.
 */
using UnityEngine;
using System.Collections;

public class 雷电领域特效 : MonoBehaviour
{
    public AudioClip 雷击音效;
    private AudioSource audioSource;
    private GameObject 领域圈;
    /// <summary>
    /// These static caches are shared by all instances. The gradient is built from the colours of
    /// whichever instance draws the first bolt, so colour changes on other instances do not reach
    /// their bolts.
    /// </summary>
    private static Material 闪电共享材质;
    private static Sprite 圆形精灵缓存;
    private static Gradient 闪电渐变缓存;
    /// <summary>
    /// Handles for the only two coroutines that 停止播放 cancels; the pulse, flicker, shockwave and
    /// particle coroutines are not tracked.
    /// </summary>
    private Coroutine 领域回收协程;
    private Coroutine 闪电协程;

    // 基础设置
    [Header("基础设置")]
    public float 领域持续时间 = 5f; // 持续5秒
    /// <summary>
    /// OnEnable overwrites this, with a floor of 0.5, when a 雷电领域伤害控制 is attached.
    /// </summary>
    public float 领域半径 = 2f; // 半径2米

    // 闪电设置
    [Header("闪电设置")]
    public float 闪电间隔 = 0.1f; // 每0.1秒生成一次
    public float 闪电宽度 = 0.14f; // 主干闪电线条宽度
    public float 闪电持续时间 = 0.25f; // 每道闪电显示时间
    /// <summary>
    /// Point count including both ends. It must be at least 2 so that the interpolation step 1 /
    /// (段数 - 1) is defined.
    /// </summary>
    public int 闪电段数 = 10;
    /// <summary>
    /// Maximum sideways offset of inner bolt points, in world units.
    /// </summary>
    public float 曲折幅度 = 0.2f;
    public float 闪电高度 = 3f; // 闪电从上方向下劈的高度
    public Color 闪电颜色1 = new Color(0.6f, 0.9f, 1f, 1f); // 闪电蓝
    public Color 闪电颜色2 = new Color(1f, 1f, 0.9f, 1f);   // 闪电白

    // 领域标记
    [Header("领域标记")]
    public float 领域圈大小 = 2.8f; // 领域圈精灵直径，略大于领域半径使覆盖更明显
    public Color 领域圈颜色 = new Color(0.5f, 0.8f, 1f, 0.3f); // 半透明蓝色

    // 冲击波设置
    [Header("冲击波设置")]
    public float 冲击波大小 = 0.42f; // 初始大小
    public float 冲击波持续时间 = 0.3f;

    // 电弧粒子设置
    [Header("电弧粒子设置")]
    public int 电弧粒子数 = 15; // 每道闪电生成的粒子数量

    /// <summary>
    /// Matches the 0.04 added to the flicker timer each step, so a 0.25 s bolt flickers 7 times.
    /// </summary>
    private static readonly WaitForSeconds 闪电闪烁等待 = 协程优化工具.等待(0.04f);

    // 获取（或创建）全局共享的雷电材质：SetInt 只生效一次，后续所有实例直接复用
    private static Material 获取闪电材质()
    {
        // Created lazily once with an additive SrcAlpha/One blend; if the shader is not found it
        // returns null, and bolts keep the LineRenderer's default material.
        if (闪电共享材质 == null)
        {
            Shader sp = Shader.Find("Sprites/Default");
            if (sp == null) return null;
            闪电共享材质 = new Material(sp);
            闪电共享材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            闪电共享材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        }
        return 闪电共享材质;
    }

    // 启用时从伤害逻辑同步领域半径与领域圈大小
    void OnEnable()
    {
        雷电领域伤害控制 逻辑 = GetComponent<雷电领域伤害控制>();
        if (逻辑 != null)
        {
            // A damage radius of 1.5 gives a circle scale of 3, which replaces the 2.8 default.
            领域半径 = Mathf.Max(0.5f, 逻辑.当前领域半径);
            领域圈大小 = 领域半径 * 2f;
        }
    }

    void OnDisable()
    {
        停止播放();
    }

    public void 开始播放(float 半径, float 持续秒, float 间隔秒)
    {
        停止播放();
    }

    // 显式停止挂在 this 上的协程
    public void 停止播放()
    {
        // Each handle is cleared after stopping, so repeated calls do nothing.
        if (闪电协程 != null)
        {
            StopCoroutine(闪电协程);
            闪电协程 = null;
        }
        if (领域回收协程 != null)
        {
            StopCoroutine(领域回收协程);
            领域回收协程 = null;
        }
    }

    IEnumerator 延迟回收领域()
    {
        // Waits at least 0.1 s even for a zero or negative duration. The handle is cleared first
        // so that a later 停止播放 does not target a finished coroutine.
        yield return 协程优化工具.等待(Mathf.Max(0.1f, 领域持续时间));
        领域回收协程 = null;
        子弹池标记 池标记 = GetComponent<子弹池标记>();
        // Pooled objects must go back to the pool instead of being destroyed.
        if (池标记 != null && 池标记.是否来自对象池())
        {
            子弹对象池辅助.归还子弹(gameObject);
            yield break;
        }
        Destroy(gameObject);
    }

    // 创建领域圈标记
    void 创建领域圈()
    {
        领域圈 = new GameObject("领域圈");
        领域圈.transform.position = transform.position;
        领域圈.transform.SetParent(transform); // 跟随英雄移动
        
        SpriteRenderer sr = 领域圈.AddComponent<SpriteRenderer>();
        sr.sprite = 创建圆形精灵();
        sr.color = 领域圈颜色;
        sr.sortingOrder = 5;
        // The shared sprite is 32 px at Sprite.Create's default 100 pixels per unit, so it is 0.32
        // units wide; the world diameter is 0.32 times this scale.
        领域圈.transform.localScale = Vector3.one * 领域圈大小;
        
        // 添加脉冲效果
        StartCoroutine(领域圈脉冲());
    }

    // 领域圈脉冲效果
    IEnumerator 领域圈脉冲()
    {
        float 时间 = 0f;
        SpriteRenderer sr = 领域圈.GetComponent<SpriteRenderer>();
        
        while (true)
        {
            // Time runs at double speed, so alpha swings between 0.1 and 0.3 about every 3.1 s and
            // replaces the alpha of 领域圈颜色. The loop has no exit.
            时间 += Time.deltaTime * 2f;
            
            // 颜色脉冲
            Color 当前颜色 = sr.color;
            当前颜色.a = 0.2f + Mathf.Sin(时间) * 0.1f;
            sr.color = 当前颜色;
            
            yield return null;
        }
    }

    // 持续生成闪电
    IEnumerator 持续生成闪电()
    {
        float 已用时间 = 0f;
        WaitForSeconds 闪电生成等待 = 协程优化工具.等待(Mathf.Max(0.01f, 闪电间隔));

        // Elapsed time counts strikes times 闪电间隔, not real time, so 5 s at 0.1 s gives about 50
        // strikes.
        while (已用时间 < 领域持续时间)
        {
            // 随机位置
            Vector2 随机点 = Random.insideUnitCircle * 领域半径;
            // The strike point is uniform inside the radius in the XY plane around the current
            // position.
            Vector3 闪电位置 = transform.position + new Vector3(随机点.x, 随机点.y, 0f);

            // 生成闪电效果
            生成垂直闪电(闪电位置);
            生成冲击波(闪电位置);
            生成电弧粒子(闪电位置);
            声音.播放音效源(audioSource, 雷击音效);

            已用时间 += 闪电间隔;
            yield return 闪电生成等待;
        }
    }

    // 生成垂直闪电（从上往下劈下）
    void 生成垂直闪电(Vector3 目标位置)
    {
        GameObject 闪电对象 = new GameObject("领域雷击_" + Time.time.ToString());
        闪电对象.transform.position = transform.position;
        闪电对象.transform.SetParent(transform);

        LineRenderer line = 闪电对象.AddComponent<LineRenderer>();
        line.positionCount = 闪电段数;
        line.startWidth = 闪电宽度;
        line.endWidth = 闪电宽度 * 0.4f;
        Material 共享闪电材质 = 获取闪电材质();
        if (共享闪电材质 != null)
        {
            line.sharedMaterial = 共享闪电材质;
        }
        // 渐变为静态常量，缓存一份给所有闪电复用（避免反复分配）
        if (闪电渐变缓存 == null)
        {
            闪电渐变缓存 = new Gradient();
            GradientColorKey[] colorKeys = new GradientColorKey[]
            {
                new GradientColorKey(闪电颜色1, 0f),
                new GradientColorKey(闪电颜色2, 0.5f),
                new GradientColorKey(闪电颜色1, 1f)
            };
            GradientAlphaKey[] alphaKeys = new GradientAlphaKey[]
            {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(1f, 0.5f),
                new GradientAlphaKey(0f, 1f)
            };
            闪电渐变缓存.SetKeys(colorKeys, alphaKeys);
        }
        line.colorGradient = 闪电渐变缓存;
        line.sortingOrder = 10;

        // 生成闪电路径
        Vector3 起点 = 目标位置;
        // The bolt runs from a point 闪电高度 above, with ±0.2 horizontal jitter, down to the strike
        // point.
        Vector3 终点 = 起点 + Vector3.up * 闪电高度;
        终点 += new Vector3(Random.Range(-0.2f, 0.2f), 0f, 0f);

        Vector3 方向 = (起点 - 终点).normalized;
        // Rotates the direction 90° in the XY plane to push inner points sideways.
        Vector3 垂直方向 = new Vector3(-方向.y, 方向.x, 0);

        for (int i = 0; i < 闪电段数; i++)
        {
            // t runs from 0 at the top to 1 at the strike point; with 10 points, point 4 lies 4/9
            // of the way down. The two end points get no offset, so the bolt meets the strike
            // point exactly.
            float t = i / (float)(闪电段数 - 1);
            Vector3 基点 = Vector3.Lerp(终点, 起点, t);

            float 偏移 = Random.Range(-曲折幅度, 曲折幅度);
            if (i == 0 || i == 闪电段数 - 1)
            {
                偏移 = 0f;
            }

            Vector3 点 = 基点 + 垂直方向 * 偏移;
            line.SetPosition(i, 点);
        }

        // 启动闪烁效果
        StartCoroutine(闪电闪烁(line, 闪电对象));
    }

    // 闪电闪烁效果
    IEnumerator 闪电闪烁(LineRenderer line, GameObject obj)
    {
        float 计时 = 0f;
        while (计时 < 闪电持续时间)
        {
            // In each step the bolt is visible with a 75% chance.
            line.enabled = Random.value > 0.25f;
            计时 += 0.04f;
            yield return 闪电闪烁等待;
        }
        Destroy(obj);
    }

    // 生成冲击波效果
    void 生成冲击波(Vector3 位置)
    {
        GameObject 冲击波 = new GameObject("冲击波");
        冲击波.transform.position = 位置;
        冲击波.transform.SetParent(transform);
        
        SpriteRenderer sr = 冲击波.AddComponent<SpriteRenderer>();
        sr.sprite = 创建圆形精灵();
        sr.color = new Color(0.6f, 0.9f, 1f, 0.7f);
        sr.sortingOrder = 9;
        
        // 冲击波扩散动画
        StartCoroutine(冲击波扩散(冲击波, sr));
    }

    // 冲击波扩散动画
    IEnumerator 冲击波扩散(GameObject obj, SpriteRenderer sr)
    {
        float 计时 = 0f;
        // Grows linearly from 20% to full size while alpha falls from 0.7, so the default 0.42
        // starts at 0.084; the last frame can stop just short of full size.
        Vector3 初始大小 = Vector3.one * 冲击波大小 * 0.2f;
        Vector3 最终大小 = Vector3.one * 冲击波大小;
        
        while (计时 < 冲击波持续时间)
        {
            float 进度 = 计时 / 冲击波持续时间;
            
            // 扩散动画
            obj.transform.localScale = Vector3.Lerp(初始大小, 最终大小, 进度);
            
            // 逐渐淡出
            Color 当前颜色 = sr.color;
            当前颜色.a = 0.7f * (1 - 进度);
            sr.color = 当前颜色;
            
            计时 += Time.deltaTime;
            yield return null;
        }
        
        // 销毁冲击波
        Destroy(obj);
    }

    // 生成电弧粒子
    void 生成电弧粒子(Vector3 位置)
    {
        // Every strike creates 电弧粒子数 objects, each with its own coroutine; 15 particles at 10
        // strikes per second is 150 new objects a second, each living 0.35 s.
        for (int i = 0; i < 电弧粒子数; i++)
        {
            GameObject 粒子 = new GameObject("电弧粒子");
            粒子.transform.position = 位置;
            粒子.transform.SetParent(transform);
            
            SpriteRenderer sr = 粒子.AddComponent<SpriteRenderer>();
            sr.sprite = 创建圆形精灵();
            sr.color = Random.value > 0.5f ? 闪电颜色1 : 闪电颜色2;
            sr.sortingOrder = 8;
            
            // 粒子大小
            粒子.transform.localScale = Vector3.one * 0.025f;
            
            // 粒子飞散速度
            Vector2 速度方向 = Random.insideUnitCircle.normalized;
            float 速度 = Random.Range(0.6f, 1.6f);
            Vector2 最终速度 = 速度方向 * 速度;
            
            // 启动粒子飞散
            StartCoroutine(电弧粒子飞散(粒子, sr, 最终速度));
        }
    }

    // 电弧粒子飞散效果
    IEnumerator 电弧粒子飞散(GameObject obj, SpriteRenderer sr, Vector2 速度)
    {
        float 生命周期 = 0.35f;
        float 计时 = 0f;
        
        while (计时 < 生命周期)
        {
            // 移动粒子
            obj.transform.position += (Vector3)速度 * Time.deltaTime;
            
            // 逐渐淡出
            Color 当前颜色 = sr.color;
            // Fades linearly to zero over 0.35 s while moving in a straight line.
            当前颜色.a = 1 - (计时 / 生命周期);
            sr.color = 当前颜色;
            
            计时 += Time.deltaTime;
            yield return null;
        }
        
        // 销毁粒子
        Destroy(obj);
    }

    // 创建圆形精灵
    Sprite 创建圆形精灵()
    {
        // Built once and cached statically: a 32×32 white texture whose alpha falls linearly from
        // the centre, pivoted at its middle.
        if (圆形精灵缓存 != null) return 圆形精灵缓存;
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
                // A pixel 8 px from the centre gets alpha 0.5; pixels at or beyond 16 px, such as
                // the corners, clamp to 0.
                float alpha = Mathf.Clamp01(1 - (dist / radius));
                colors[y * size + x] = new Color(1, 1, 1, alpha);
            }
        }
        tex.SetPixels(colors);
        tex.Apply();
        圆形精灵缓存 = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        return 圆形精灵缓存;
    }
}
