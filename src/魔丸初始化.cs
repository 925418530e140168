/*
 * Builds and animates a three-layer glowing orb for a pooled projectile: a soft halo, a body and a
 * bright core, each a child SpriteRenderer. On each enable it finds existing children by name,
 * creates any that are missing and applies a fixed scale, colour, sprite and sorting. It then
 * shows or hides the children according to 设置UI.特效已屏蔽 and refreshes the pool marker's component
 * cache. Update re-asserts visibility and sorting every frame and pulses the halo and core scale.
 * The two procedurally drawn sprites are static and shared by every instance.
 */
using UnityEngine;

public class 魔丸初始化 : MonoBehaviour
{
    /// <summary>
    /// Base local scales. The sprites are 32 px at 32 pixels per unit, so 0.09 makes the body 0.09
    /// world units wide before parent scale.
    /// </summary>
    private const float 光晕基础缩放 = 0.0504f;
    private const float 弹体基础缩放 = 0.09f;
    private const float 内芯基础缩放 = 0.0396f;
    
    private bool 已初始化 = false;
    private Transform 内芯;
    private Transform 弹体;
    private Transform 光晕;
    private SpriteRenderer 内芯渲染器;
    private SpriteRenderer 弹体渲染器;
    private SpriteRenderer 光晕渲染器;
    private 子弹池标记 池标记;
    /// <summary>
    /// Built on first request and reused by all instances for the rest of the run.
    /// </summary>
    private static Sprite _共享圆形Sprite;
    private static Sprite _共享柔光Sprite;
    private const int 固定渲染层级 = 5;

    /// <summary>
    /// Re-enables any child GameObject or renderer that was switched off elsewhere. When effects
    /// are muted, it hides everything instead.
    /// </summary>
    private void 强制可见性兜底()
    {
        if (设置UI.特效已屏蔽)
        {
            设置视觉启用状态(false);
            return;
        }

        if (光晕 != null)
        {
            if (!光晕.gameObject.activeSelf)
            {
                光晕.gameObject.SetActive(true);
            }
            if (光晕渲染器 != null && !光晕渲染器.enabled)
            {
                光晕渲染器.enabled = true;
            }
        }

        if (弹体 != null)
        {
            if (!弹体.gameObject.activeSelf)
            {
                弹体.gameObject.SetActive(true);
            }
            if (弹体渲染器 != null && !弹体渲染器.enabled)
            {
                弹体渲染器.enabled = true;
            }
        }

        if (内芯 != null)
        {
            if (!内芯.gameObject.activeSelf)
            {
                内芯.gameObject.SetActive(true);
            }
            if (内芯渲染器 != null && !内芯渲染器.enabled)
            {
                内芯渲染器.enabled = true;
            }
        }
    }
    
    // 获取共享圆形Sprite（静态缓存，避免重复创建）
    private static Sprite 获取圆形Sprite()
    {
        if (_共享圆形Sprite != null)
        {
            return _共享圆形Sprite;
        }
        
        int 纹理大小 = 32;
        Texture2D 纹理 = new Texture2D(纹理大小, 纹理大小, TextureFormat.RGBA32, false);
        纹理.filterMode = FilterMode.Bilinear;
        
        float 中心 = 纹理大小 / 2f;
        float 半径 = 中心 - 1f;
        
        for (int y = 0; y < 纹理大小; y++)
        {
            for (int x = 0; x < 纹理大小; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), new Vector2(中心, 中心));
                float 归一化距离 = 距离 / 半径;
                // Alpha stays 1 inside 30% of the radius, then falls quadratically to 0 at the
                // edge. At normalized distance 0.65, (0.35/0.7)^2 = 0.25 gives alpha 0.75. Corner
                // pixels beyond the radius clamp to 0.
                float alpha = Mathf.Clamp01(1f - Mathf.Pow(Mathf.Max(0f, 归一化距离 - 0.3f) / 0.7f, 2f));
                纹理.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }
        
        // Uploads the pixels written by SetPixel to the GPU before the sprite is created.
        纹理.Apply();
        _共享圆形Sprite = Sprite.Create(纹理, new Rect(0, 0, 纹理大小, 纹理大小), new Vector2(0.5f, 0.5f), 纹理大小);
        return _共享圆形Sprite;
    }
    
    // 获取共享柔光Sprite（静态缓存，避免重复创建）
    private static Sprite 获取柔光Sprite()
    {
        if (_共享柔光Sprite != null)
        {
            return _共享柔光Sprite;
        }
        
        int 纹理大小 = 32;
        Texture2D 纹理 = new Texture2D(纹理大小, 纹理大小, TextureFormat.RGBA32, false);
        纹理.filterMode = FilterMode.Bilinear;

        float 中心 = 纹理大小 / 2f;
        float 半径 = 中心 - 1f;

        for (int y = 0; y < 纹理大小; y++)
        {
            for (int x = 0; x < 纹理大小; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), new Vector2(中心, 中心));
                float 归一化距离 = 距离 / 半径;
                float alpha = Mathf.Clamp01(1f - 归一化距离);
                // Cubing gives a fast falloff: at half the radius alpha is 0.5^3 = 0.125.
                alpha = alpha * alpha * alpha;
                纹理.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        纹理.Apply();
        _共享柔光Sprite = Sprite.Create(纹理, new Rect(0, 0, 纹理大小, 纹理大小), new Vector2(0.5f, 0.5f), 纹理大小);
        return _共享柔光Sprite;
    }
    
    void OnEnable()
    {
        // Resets the root scale on every activation, so a reused pooled object starts at unit
        // scale.
        transform.localScale = Vector3.one;

        缓存视觉引用();

        // Rebuilds whenever any child reference is missing, even after the first initialization.
        if (!已初始化 || 内芯 == null || 弹体 == null || 光晕 == null)
        {
            创建视觉效果();
            已初始化 = true;
        }
        应用视觉参数();
        // OnDisable deactivated the children, so this call must re-activate them before the
        // fallback check runs.
        设置视觉启用状态(!设置UI.特效已屏蔽);
        强制可见性兜底();
        刷新对象池缓存();
    }
    
    void OnDisable()
    {
        // Hides the children so the next OnEnable decides their visibility afresh.
        设置视觉启用状态(false);
    }

    private void 缓存视觉引用()
    {
        if (光晕 == null)
        {
            // Children are matched only by these exact names, the same names 创建视觉效果 gives the
            // objects it creates.
            Transform tr = transform.Find("光晕");
            if (tr != null) 光晕 = tr;
        }
        if (弹体 == null)
        {
            Transform tr = transform.Find("弹体");
            if (tr != null) 弹体 = tr;
        }
        if (内芯 == null)
        {
            Transform tr = transform.Find("内芯");
            if (tr != null) 内芯 = tr;
        }

        if (光晕渲染器 == null && 光晕 != null) 光晕渲染器 = 光晕.GetComponent<SpriteRenderer>();
        if (弹体渲染器 == null && 弹体 != null) 弹体渲染器 = 弹体.GetComponent<SpriteRenderer>();
        if (内芯渲染器 == null && 内芯 != null) 内芯渲染器 = 内芯.GetComponent<SpriteRenderer>();
        if (池标记 == null) 池标记 = GetComponent<子弹池标记>();
    }

    private void 刷新对象池缓存()
    {
        if (池标记 == null)
        {
            池标记 = GetComponent<子弹池标记>();
        }
        if (池标记 != null)
        {
            // Runs after children and renderers may have been added, so the marker sees the
            // current component set.
            池标记.刷新组件缓存();
        }
    }

    private void 应用视觉参数()
    {
        if (光晕 != null)
        {
            光晕.localPosition = Vector3.zero;
            光晕.localScale = Vector3.one * 光晕基础缩放;
        }
        if (光晕渲染器 != null)
        {
            光晕渲染器.sprite = 获取柔光Sprite();
            // The halo uses the soft sprite at low alpha. The body and core share the round
            // sprite, with the core nearly white over the red body.
            光晕渲染器.color = new Color(1f, 0.12f, 0.05f, 0.11f);
        }
        if (弹体 != null)
        {
            弹体.localPosition = Vector3.zero;
            弹体.localScale = Vector3.one * 弹体基础缩放;
        }
        if (弹体渲染器 != null)
        {
            弹体渲染器.sprite = 获取圆形Sprite();
            弹体渲染器.color = new Color(1f, 0.2f, 0.1f, 0.88f);
        }
        if (内芯 != null)
        {
            内芯.localPosition = Vector3.zero;
            内芯.localScale = Vector3.one * 内芯基础缩放;
        }
        if (内芯渲染器 != null)
        {
            内芯渲染器.sprite = 获取圆形Sprite();
            内芯渲染器.color = new Color(1f, 0.95f, 0.85f, 0.85f);
        }

        // Update applies this again every frame, so any outside change to sorting is overwritten.
        应用固定渲染层级();
    }

    private void 应用固定渲染层级()
    {
        if (光晕渲染器 != null)
        {
            光晕渲染器.sortingLayerName = "Default";
            光晕渲染器.sortingOrder = 固定渲染层级;
        }
        if (弹体渲染器 != null)
        {
            弹体渲染器.sortingLayerName = "Default";
            弹体渲染器.sortingOrder = 固定渲染层级;
        }
        if (内芯渲染器 != null)
        {
            内芯渲染器.sortingLayerName = "Default";
            内芯渲染器.sortingOrder = 固定渲染层级;
        }
    }

    /// <summary>
    /// Toggles both the child GameObject and its renderer. Null children are skipped.
    /// </summary>
    private void 设置视觉启用状态(bool 启用)
    {
        if (光晕 != null)
        {
            光晕.gameObject.SetActive(启用);
            if (光晕渲染器 != null) 光晕渲染器.enabled = 启用;
        }

        if (弹体 != null)
        {
            弹体.gameObject.SetActive(启用);
            if (弹体渲染器 != null) 弹体渲染器.enabled = 启用;
        }

        if (内芯 != null)
        {
            内芯.gameObject.SetActive(启用);
            if (内芯渲染器 != null) 内芯渲染器.enabled = 启用;
        }
    }
    
    // 创建视觉效果（匹配预制体层次）
    private void 创建视觉效果()
    {
        // Refreshes references first, so only layers still missing after the lookup are created.
        // Existing children that lack a renderer get one added.
        缓存视觉引用();

        // 确保 Sprite 已缓存
        获取圆形Sprite();
        获取柔光Sprite();
        
        // 1. 光晕
        if (光晕 == null)
        {
            GameObject 光晕对象 = new GameObject("光晕");
            光晕对象.transform.SetParent(transform, false);
            光晕 = 光晕对象.transform;
            
            光晕渲染器 = 光晕对象.AddComponent<SpriteRenderer>();
        }
        else if (光晕渲染器 == null)
        {
            光晕渲染器 = 光晕.GetComponent<SpriteRenderer>();
            if (光晕渲染器 == null)
            {
                光晕渲染器 = 光晕.gameObject.AddComponent<SpriteRenderer>();
            }
        }
        
        // 2. 弹体
        if (弹体 == null)
        {
            GameObject 弹体对象 = new GameObject("弹体");
            弹体对象.transform.SetParent(transform, false);
            弹体 = 弹体对象.transform;
            
            弹体渲染器 = 弹体对象.AddComponent<SpriteRenderer>();
        }
        else if (弹体渲染器 == null)
        {
            弹体渲染器 = 弹体.GetComponent<SpriteRenderer>();
            if (弹体渲染器 == null)
            {
                弹体渲染器 = 弹体.gameObject.AddComponent<SpriteRenderer>();
            }
        }
        
        // 3. 内芯
        if (内芯 == null)
        {
            GameObject 内芯对象 = new GameObject("内芯");
            内芯对象.transform.SetParent(transform, false);
            内芯 = 内芯对象.transform;
            
            内芯渲染器 = 内芯对象.AddComponent<SpriteRenderer>();
        }
        else if (内芯渲染器 == null)
        {
            内芯渲染器 = 内芯.GetComponent<SpriteRenderer>();
            if (内芯渲染器 == null)
            {
                内芯渲染器 = 内芯.gameObject.AddComponent<SpriteRenderer>();
            }
        }
        
        // 设置视觉参数（Sprite、颜色等）
        应用视觉参数();
        刷新对象池缓存();
    }
    
    void Update()
    {
        if (设置UI.特效已屏蔽)
        {
            设置视觉启用状态(false);
            return;
        }

        // The body may be missing without stopping the animation. The halo and core are required
        // because both are scaled below.
        if (光晕 == null || 内芯 == null) return;

        强制可见性兜底();
        应用固定渲染层级();

        // The halo scale oscillates 8% around its base, from 0.0504 * 0.92 to 0.0504 * 1.08, about
        // every 0.79 s (2π / 8).
        float 脉动 = 1f + Mathf.Sin(Time.time * 8f) * 0.08f;
        光晕.localScale = Vector3.one * (光晕基础缩放 * 脉动);

        // The core flickers faster, ±6% at 15 rad/s, so it pulses out of step with the halo.
        float 内芯闪烁 = 1f + Mathf.Sin(Time.time * 15f) * 0.06f;
        内芯.localScale = Vector3.one * (内芯基础缩放 * 内芯闪烁);
    }
}
