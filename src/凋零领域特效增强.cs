/*
 * Plays a timed wither-field effect made only of objects it generates at runtime. Start launches
 * coroutines that spawn drifting fog sprites, rising cross-marked sprites and expanding pulse
 * discs, builds a rotating fan of line-rendered rays, and schedules this object's destruction
 * after 特效持续时间 seconds. Every spawned object is parented under this transform, so all of them go
 * with it when it is destroyed, and each per-particle coroutine also destroys its own object when
 * its lifetime ends. The disc and cross sprites are generated once per instance and freed in
 * OnDestroy, while the ray material and gradient are static and shared by all instances.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 凋零领域特效增强 - 提升死亡主题特效的冲击力和沉浸感
/// 特点：暗影波纹、死亡雾气、灵魂射线、骷髅粒子
/// </summary>
public class 凋零领域特效增强 : MonoBehaviour
{
    [Header("死亡雾气")]
    public int 雾气粒子数 = 60;
    public float 雾气生成间隔 = 0.08f;
    public float 雾气范围 = 2.5f;
    public Color 雾气颜色1 = new Color(0.2f, 0.2f, 0.25f, 0.7f);
    public Color 雾气颜色2 = new Color(0.15f, 0.15f, 0.2f, 0.5f);
    
    [Header("暗影射线")]
    public int 射线数量 = 8;
    public float 射线长度 = 1.5f;
    public float 射线宽度 = 0.06f;
    /// <summary>
    /// Degrees per second added to the ray container's z rotation; the negative default turns the
    /// fan clockwise.
    /// </summary>
    public float 射线旋转速度 = -15f;
    public Color 射线颜色 = new Color(0.3f, 0.2f, 0.4f, 0.6f);
    private GameObject 射线容器;
    /// <summary>
    /// Static, so one material serves every ray of every instance of this effect.
    /// </summary>
    private static Material 射线共享材质;
    /// <summary>
    /// Built from the 射线颜色 of the first instance that creates a ray; later instances reuse it as it
    /// is, whatever their own 射线颜色 is.
    /// </summary>
    private static Gradient 射线渐变缓存;
    // 精灵缓存：每种粒子共用一张
    private Sprite 圆形精灵缓存;
    private Sprite 骷髅精灵缓存;
    
    [Header("骷髅粒子")]
    public int 骷髅粒子数 = 20;
    public float 骷髅生成间隔 = 0.2f;
    public float 骷髅上升速度 = 0.8f;
    public float 骷髅范围 = 2f;
    
    [Header("死亡脉冲")]
    public float 脉冲间隔 = 1.2f;
    public float 脉冲大小 = 3.5f;
    public Color 脉冲颜色 = new Color(0.2f, 0.15f, 0.25f, 0.4f);
    
    [Header("持续时间")]
    public float 特效持续时间 = 10f;
    
    /// <summary>
    /// 获取或创建共享的射线材质（静态）
    /// </summary>
    private static Material 获取射线材质()
    {
        // The material is created on the first call only; if the shader can't be found this
        // returns null and the caller keeps the LineRenderer's default material.
        if (射线共享材质 == null)
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                return null;
            }
            
            射线共享材质 = new Material(shader);
            // 设置为叠加模式（有害效果使用叠加）
            射线共享材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            射线共享材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
            
        }
        
        return 射线共享材质;
    }
    
        
    void Start()
    {
        // 创建暗影射线 runs synchronously so 射线容器 exists before its own rotation coroutine uses it.
        StartCoroutine(生成死亡雾气());
        创建暗影射线();
        StartCoroutine(生成骷髅粒子());
        StartCoroutine(生成死亡脉冲());
        
        Destroy(gameObject, 特效持续时间);
    }
    
    void OnDestroy()
    {
        // The sprites and their textures are created at runtime, so both are destroyed here
        // explicitly.
        释放精灵(圆形精灵缓存);
        释放精灵(骷髅精灵缓存);
    }
    
    private void 释放精灵(Sprite 精灵)
    {
        if (精灵 != null)
        {
            Destroy(精灵.texture);
            Destroy(精灵);
        }
    }
    
    IEnumerator 生成死亡雾气()
    {
        // Each fog sprite gets a random point inside a circle of radius 雾气范围 and its own drift
        // coroutine.
        for (int i = 0; i < 雾气粒子数; i++)
        {
            GameObject 雾气 = new GameObject("死亡雾气");
            雾气.transform.SetParent(transform);
            
            Vector2 随机位置 = UnityEngine.Random.insideUnitCircle * 雾气范围;
            雾气.transform.position = transform.position + new Vector3(随机位置.x, 随机位置.y, 0);
            
            SpriteRenderer sr = 雾气.AddComponent<SpriteRenderer>();
            sr.sprite = 创建圆形精灵();
            // Picks one of the two fog colours at random; the drift coroutine later overrides the
            // alpha.
            sr.color = UnityEngine.Random.value > 0.5f ? 雾气颜色1 : 雾气颜色2;
            sr.sortingOrder = 4;
            
            雾气.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.15f, 0.3f);
            
            // 向外漂移
            Vector2 漂移方向 = UnityEngine.Random.insideUnitCircle.normalized;
            float 漂移速度 = UnityEngine.Random.Range(0.15f, 0.35f);
            StartCoroutine(雾气漂移(雾气, sr, 漂移方向 * 漂移速度));
            
            yield return new WaitForSeconds(雾气生成间隔);
        }
    }
    
    IEnumerator 雾气漂移(GameObject obj, SpriteRenderer sr, Vector2 速度)
    {
        // Each fog sprite lives 4–7 s, moving at a fixed velocity and spinning 8° per second
        // before it destroys itself.
        float 生命周期 = UnityEngine.Random.Range(4f, 7f);
        float 计时 = 0f;
        
        while (计时 < 生命周期)
        {
            // 漂移
            obj.transform.position += (Vector3)速度 * Time.deltaTime;
            
            // 旋转
            obj.transform.Rotate(0, 0, 8f * Time.deltaTime);
            
            // 透明度波动
            Color 颜色 = sr.color;
            // The sine is mapped to 0–1 and lerped, so alpha swings between 0.3 and 0.7 with a
            // period of 2π / 1.5 ≈ 4.2 s.
            颜色.a = Mathf.Lerp(0.3f, 0.7f, Mathf.Sin(计时 * 1.5f) * 0.5f + 0.5f);
            sr.color = 颜色;
            
            计时 += Time.deltaTime;
            yield return null;
        }
        
        Destroy(obj);
    }
    
    void 创建暗影射线()
    {
        射线容器 = new GameObject("暗影射线容器");
        射线容器.transform.SetParent(transform);
        射线容器.transform.position = transform.position;
        
        for (int i = 0; i < 射线数量; i++)
        {
            // Rays are spread evenly: with 8 rays the step is 360 / 8 = 45°, giving angles 0, 45,
            // …, 315.
            float 角度 = (360f / 射线数量) * i;
            创建单条射线(角度);
        }
        
        StartCoroutine(旋转射线());
    }
    
    void 创建单条射线(float 角度)
    {
        GameObject ray = new GameObject("暗影射线");
        ray.transform.SetParent(射线容器.transform);
        ray.transform.position = 射线容器.transform.position;
        
        LineRenderer lr = ray.AddComponent<LineRenderer>();
        lr.positionCount = 2;
        lr.startWidth = 射线宽度;
        // Width tapers from 射线宽度 at the centre to 0 at the tip, and the gradient's alpha fades the
        // same way.
        lr.endWidth = 0f;
        
        // 使用共享材质
        Material 共享材质 = 获取射线材质();
        if (共享材质 != null)
        {
            lr.sharedMaterial = 共享材质;
        }
        
        // 缓存 Gradient，避免每次实例化
        if (射线渐变缓存 == null)
        {
            射线渐变缓存 = new Gradient();
            射线渐变缓存.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(射线颜色, 0f),
                    new GradientColorKey(射线颜色, 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0.6f, 0f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
        }
        lr.colorGradient = 射线渐变缓存;
        lr.sortingOrder = 5;
        
        float 弧度 = 角度 * Mathf.Deg2Rad;
        Vector3 方向 = new Vector3(Mathf.Cos(弧度), Mathf.Sin(弧度), 0f);
        
        // Local space lets the points follow the container's rotation; the tip sits at (cos, sin)
        // × 射线长度, so 90° gives about (0, 1.5, 0).
        lr.useWorldSpace = false;
        lr.SetPosition(0, Vector3.zero);
        lr.SetPosition(1, 方向 * 射线长度);
    }
    
    IEnumerator 旋转射线()
    {
        // Runs until the object is destroyed, turning all rays together through their shared
        // container.
        while (true)
        {
            射线容器.transform.Rotate(0, 0, 射线旋转速度 * Time.deltaTime);
            yield return null;
        }
    }
    
    IEnumerator 生成骷髅粒子()
    {
        while (true)
        {
            for (int i = 0; i < 骷髅粒子数; i++)
            {
                GameObject 骷髅 = new GameObject("骷髅粒子");
                骷髅.transform.SetParent(transform);
                
                Vector2 随机位置 = UnityEngine.Random.insideUnitCircle * 骷髅范围;
                // Only x is randomised, within ±骷髅范围; y is fixed one unit below the centre, so
                // skulls start along a line under the effect.
                骷髅.transform.position = transform.position + new Vector3(随机位置.x, -1, 0);
                
                SpriteRenderer sr = 骷髅.AddComponent<SpriteRenderer>();
                sr.sprite = 创建骷髅精灵();
                sr.color = new Color(0.8f, 0.8f, 0.9f, 0.8f);
                sr.sortingOrder = 6;
                
                骷髅.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.04f, 0.07f);
                
                StartCoroutine(骷髅上升(骷髅, sr));
                
                yield return new WaitForSeconds(骷髅生成间隔);
            }
            
            // Pause between waves, after the last skull of a wave has been spawned.
            yield return new WaitForSeconds(2f);
        }
    }
    
    IEnumerator 骷髅上升(GameObject obj, SpriteRenderer sr)
    {
        float 生命周期 = 3f;
        float 计时 = 0f;
        
        while (计时 < 生命周期)
        {
            obj.transform.position += Vector3.up * 骷髅上升速度 * Time.deltaTime;
            // The sideways sway is added once per frame and is not scaled by Time.deltaTime.
            obj.transform.position += new Vector3(Mathf.Sin(计时 * 4f) * 0.015f, 0, 0);
            obj.transform.Rotate(0, 0, 20f * Time.deltaTime);
            
            Color 颜色 = sr.color;
            // Alpha fades linearly from 0.8 to 0 over the 3 s life; at 1.5 s it is 0.4.
            颜色.a = 0.8f * (1f - 计时 / 生命周期);
            sr.color = 颜色;
            
            计时 += Time.deltaTime;
            yield return null;
        }
        
        Destroy(obj);
    }
    
    IEnumerator 生成死亡脉冲()
    {
        while (true)
        {
            GameObject 脉冲 = new GameObject("死亡脉冲");
            脉冲.transform.position = transform.position; // 从源头位置开始
            脉冲.transform.SetParent(transform);
            
            SpriteRenderer sr = 脉冲.AddComponent<SpriteRenderer>();
            sr.sprite = 创建圆形精灵();
            sr.color = 脉冲颜色;
            sr.sortingOrder = 3;
            
            StartCoroutine(脉冲扩散(脉冲, sr));
            
            yield return new WaitForSeconds(脉冲间隔);
        }
    }
    
    IEnumerator 脉冲扩散(GameObject obj, SpriteRenderer sr)
    {
        float 持续时间 = 1.8f;
        float 计时 = 0f;
        // Scale grows from 30% to 100% of 脉冲大小 while alpha falls from 脉冲颜色.a to 0; with the
        // defaults, at 0.9 s the scale is 1.05 + 0.5 × 2.45 ≈ 2.28 and alpha is 0.2.
        Vector3 初始大小 = Vector3.one * 脉冲大小 * 0.3f;
        Vector3 最终大小 = Vector3.one * 脉冲大小;
        
        while (计时 < 持续时间)
        {
            float 进度 = 计时 / 持续时间;
            
            obj.transform.localScale = Vector3.Lerp(初始大小, 最终大小, 进度);
            
            Color 颜色 = sr.color;
            颜色.a = 脉冲颜色.a * (1f - 进度);
            sr.color = 颜色;
            
            计时 += Time.deltaTime;
            yield return null;
        }
        
        Destroy(obj);
    }
    
    /// <summary>
    /// The first call builds the 32×32 soft disc; later calls, and every particle, share it.
    /// </summary>
    Sprite 创建圆形精灵()
    {
        if (圆形精灵缓存 != null)
        {
            return 圆形精灵缓存;
        }
        int 尺寸 = 32;
        Texture2D texture = new Texture2D(尺寸, 尺寸);
        Color[] pixels = new Color[尺寸 * 尺寸];
        
        Vector2 中心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);
        float 半径 = 尺寸 / 2f;
        
        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                // Alpha falls linearly from 1 at the centre to 0 at the 16-pixel radius, so a
                // pixel 8 away gets 0.5 and the corners clamp to 0.
                float alpha = Mathf.Clamp01(1f - (距离 / 半径));
                pixels[y * 尺寸 + x] = new Color(1, 1, 1, alpha);
            }
        }
        
        texture.SetPixels(pixels);
        texture.Apply();
        
        // With Sprite.Create's default of 100 pixels per unit, the disc is 0.32 units wide before
        // any localScale.
        圆形精灵缓存 = Sprite.Create(texture, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));
        return 圆形精灵缓存;
    }
    
    Sprite 创建骷髅精灵()
    {
        if (骷髅精灵缓存 != null)
        {
            return 骷髅精灵缓存;
        }
        int 尺寸 = 16;
        Texture2D texture = new Texture2D(尺寸, 尺寸);
        Color[] pixels = new Color[尺寸 * 尺寸];
        
        Vector2 中心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);
        
        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                float alpha = 0f;
                
                // A soft disc of radius 16 / 3 ≈ 5.33 pixels forms the centre of the shape.
                if (距离 < 尺寸 / 3f)
                {
                    alpha = Mathf.Clamp01(1f - (距离 / (尺寸 / 3f)));
                }
                
                // Pixels within 2 of either diagonal get at least 0.6 alpha, drawing an X over the
                // disc; for example (3, 12) lies on the second diagonal because 15 − 12 = 3.
                float 上下交叉 = Mathf.Abs(x - y);
                float 左右交叉 = Mathf.Abs(x - (尺寸 - 1 - y));
                
                if (上下交叉 < 2f || 左右交叉 < 2f)
                {
                    alpha = Mathf.Max(alpha, 0.6f);
                }
                
                pixels[y * 尺寸 + x] = new Color(1, 1, 1, alpha);
            }
        }
        
        texture.SetPixels(pixels);
        texture.Apply();
        
        骷髅精灵缓存 = Sprite.Create(texture, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));
        return 骷髅精灵缓存;
    }
}
