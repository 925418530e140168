/*
 * Runs a self-contained blood-moon visual made of four parts under this object: a one-time burst
 * of drifting mist dots, a ring of rays that keeps turning, batches of falling drops that repeat,
 * and expanding pulse rings that repeat. The repeating parts and every particle's motion run as
 * coroutines, so Unity stops them when this object is destroyed. Created particles are parented
 * here, so they are destroyed with it. The mist, drops and rings all draw one soft circle sprite
 * that each instance builds once. All ray LineRenderers share one static material.
 */
using UnityEngine;
using System.Collections;

public class 血月特效增强 : MonoBehaviour
{
    // 材质缓存
    private static Material 射线共享材质;
    
    // 射线容器（用于旋转效果）
    private GameObject 射线容器;
    
    // 圆形精灵缓存
    private Sprite 圆形精灵缓存;
    
    // 血雾粒子参数
    [Header("血雾粒子")]
    public int 血雾粒子数 = 50;
    /// <summary>
    /// With the default 50 particles, one every 0.1 s, the mist is spawned over about 5 s and then
    /// stops. Each particle starts inside a disc whose radius is 血雾范围.
    /// </summary>
    public float 血雾生成间隔 = 0.1f;
    public float 血雾范围 = 3f;
    /// <summary>
    /// Each particle gets one of these two colours with even odds. The drift coroutine rewrites the
    /// alpha every frame, so only the RGB part lasts.
    /// </summary>
    public Color 血雾颜色1 = new Color(0.8f, 0.1f, 0.1f, 0.6f);
    public Color 血雾颜色2 = new Color(0.5f, 0f, 0f, 0.4f);
    
    // 血光射线参数
    [Header("血光射线")]
    public int 射线数量 = 12;
    public float 射线长度 = 2f;
    public float 射线宽度 = 0.08f;
    /// <summary>
    /// Degrees per second. At 20 the rays make a full turn every 18 s.
    /// </summary>
    public float 射线旋转速度 = 20f;
    /// <summary>
    /// Only the RGB part is used. The gradient's alpha keys set the opacity.
    /// </summary>
    public Color 射线颜色 = new Color(1f, 0.2f, 0.2f, 0.8f);
    
    // 血珠下落参数
    [Header("血珠下落")]
    public int 血珠数量 = 30;
    public float 血珠生成间隔 = 0.15f;
    /// <summary>
    /// Units per second. Each drop falls for a fixed 3 s, so at 1.5 it travels 4.5 units. Starting
    /// 4 units above the centre, it ends about 0.5 below it.
    /// </summary>
    public float 血珠下落速度 = 1.5f;
    public float 血珠范围 = 4f;
    
    // 光环参数
    [Header("脉冲光环")]
    public float 光环间隔 = 1f;
    /// <summary>
    /// Each ring grows from 30% of this value to the full value.
    /// </summary>
    public float 光环大小 = 3f;
    /// <summary>
    /// The alpha is the ring's starting opacity. It fades to zero.
    /// </summary>
    public Color 光环颜色 = new Color(1f, 0f, 0f, 0.5f);
    
    // 获取射线材质
    private static Material 获取射线材质()
    {
        // Built on first use and kept in a static field, so every instance of this component
        // shares the one material.
        if (射线共享材质 == null)
        {
            Shader sprite = Shader.Find("Sprites/Default");
            if (sprite == null)
            {
                // If the shader is missing, this returns null and ray LineRenderers keep their
                // default material. The next call tries again.
                return null;
            }

            射线共享材质 = new Material(sprite);
            // Writes SrcAlpha and One into the blend properties, asking for additive blending so
            // overlapping rays brighten each other.
            射线共享材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            射线共享材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        }

        return 射线共享材质;
    }
    
    /// <summary>
    /// The mist coroutine runs once. The drop and ring coroutines loop until the object is
    /// destroyed. The rays are built right away, before the first frame.
    /// </summary>
    void Start()
    {
        StartCoroutine(生成血雾粒子());
        创建血光射线();
        StartCoroutine(生成血珠下落());
        StartCoroutine(生成脉冲光环());
    }
    
    #region 血雾粒子效果
    
    IEnumerator 生成血雾粒子()
    {
        for (int i = 0; i < 血雾粒子数; i++)
        {
            GameObject mistParticle = new GameObject("血雾粒子");
            mistParticle.transform.SetParent(transform);
            
            Vector2 randomPos = UnityEngine.Random.insideUnitCircle * 血雾范围;
            mistParticle.transform.position = transform.position + new Vector3(randomPos.x, randomPos.y, 0);
            
            SpriteRenderer sr = mistParticle.AddComponent<SpriteRenderer>();
            // Every mist particle uses the same cached sprite, so no texture is made per particle.
            sr.sprite = 创建圆形精灵();
            sr.color = UnityEngine.Random.value > 0.5f ? 血雾颜色1 : 血雾颜色2;
            sr.sortingOrder = 1;
            
            // At the default 100 pixels per unit, the 32 px sprite is 0.32 units wide, so these
            // scales give dots 0.032 to 0.08 units across.
            float size = UnityEngine.Random.Range(0.1f, 0.25f);
            mistParticle.transform.localScale = Vector3.one * size;
            
            Vector2 randomDirection = UnityEngine.Random.insideUnitCircle.normalized;
            float moveSpeed = UnityEngine.Random.Range(0.2f, 0.5f);
            
            // Each particle moves in its own coroutine, which lets the spawn loop go straight on
            // to its next wait.
            StartCoroutine(血雾漂移(mistParticle, sr, randomDirection * moveSpeed));
            
            yield return new WaitForSeconds(血雾生成间隔);
        }
    }
    
    IEnumerator 血雾漂移(GameObject obj, SpriteRenderer sr, Vector2 速度)
    {
        float lifeTime = UnityEngine.Random.Range(3f, 6f);
        float timer = 0f;

        while (timer < lifeTime)
        {
            obj.transform.position += (Vector3)速度 * Time.deltaTime;
            obj.transform.Rotate(0, 0, 10f * Time.deltaTime);
            
            Color currentColor = sr.color;
            // sin(timer*2) is mapped into 0..1 and used to lerp alpha between 0.2 and 0.6. At
            // timer 0 the alpha is 0.4, and it peaks at 0.6 when timer is about 0.785 s.
            currentColor.a = Mathf.Lerp(0.2f, 0.6f, Mathf.Sin(timer * 2f) * 0.5f + 0.5f);
            sr.color = currentColor;

            timer += Time.deltaTime;
            yield return null;
        }
        
        Destroy(obj);
    }
    
    #endregion
    
    #region 血光射线效果
    
    private void 创建血光射线()
    {
        // 创建射线容器
        射线容器 = new GameObject("血光射线容器");
        射线容器.transform.SetParent(transform);
        射线容器.transform.position = transform.position;
        
        // 创建多条射线
        for (int i = 0; i < 射线数量; i++)
        {
            // The rays are evenly spaced. With 12 rays the angles are 0, 30, 60 … 330 degrees.
            float angle = (360f / 射线数量) * i;
            创建单条射线(angle);
        }
        
        // Only the container is rotated, so all rays turn together.
        StartCoroutine(旋转射线());
    }
    
    private void 创建单条射线(float 角度)
    {
        GameObject rayObj = new GameObject("血光射线");
        rayObj.transform.SetParent(射线容器.transform);
        rayObj.transform.position = 射线容器.transform.position;
        
        LineRenderer lr = rayObj.AddComponent<LineRenderer>();
        lr.positionCount = 2;
        lr.startWidth = 射线宽度;
        // The ray tapers from full width at the centre to a point at its tip.
        lr.endWidth = 0f;

        // 使用共享材质
        Material material = 获取射线材质();
        if (material != null)
        {
            lr.sharedMaterial = material;
        }
        
        // 设置渐变颜色（中心到外围）
        Gradient gradient = new Gradient();
        // The colour keeps the same RGB along the whole ray. Opacity fades from 0.8 at the centre
        // to 0 at the tip.
        gradient.SetKeys(
            new GradientColorKey[] { 
                new GradientColorKey(射线颜色, 0f), 
                new GradientColorKey(射线颜色, 1f) 
            },
            new GradientAlphaKey[] { 
                new GradientAlphaKey(0.8f, 0f), 
                new GradientAlphaKey(0f, 1f) 
            }
        );
        lr.colorGradient = gradient;
        
        lr.sortingOrder = 1;

        // 设置方向
        float rad = 角度 * Mathf.Deg2Rad;
        Vector3 direction = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0);
        // The points are in the ray object's local space, so rotating the container carries each
        // ray with it.
        lr.useWorldSpace = false;
        lr.SetPosition(0, Vector3.zero);
        lr.SetPosition(1, direction * 射线长度);
    }
    
    IEnumerator 旋转射线()
    {
        while (true)
        {
            // 旋转射线容器
            射线容器.transform.Rotate(0, 0, 射线旋转速度 * Time.deltaTime);
            yield return null;
        }
    }

    #endregion

    #region 血珠下落效果

    IEnumerator 生成血珠下落()
    {
        while (true)
        {
            // One batch of 30 drops, 0.15 s apart, takes about 4.5 s. A 2 s pause follows before
            // the next batch.
            for (int i = 0; i < 血珠数量; i++)
            {
                GameObject bloodDrop = new GameObject("血珠");
                bloodDrop.transform.SetParent(transform);
                
                // 在上方随机横向位置生成
                float randomX = UnityEngine.Random.Range(-血珠范围, 血珠范围);
                // Drops start on a horizontal line 血珠范围 above the centre, at a random x within
                // ±血珠范围.
                bloodDrop.transform.position = transform.position + new Vector3(randomX, 血珠范围, 0);
                
                SpriteRenderer sr = bloodDrop.AddComponent<SpriteRenderer>();
                sr.sprite = 创建圆形精灵();
                sr.color = new Color(0.8f, 0f, 0f, 0.9f);
                sr.sortingOrder = 1;
                
                float size = UnityEngine.Random.Range(0.03f, 0.06f);
                bloodDrop.transform.localScale = Vector3.one * size;
                
                StartCoroutine(血珠下落(bloodDrop, sr));
                
                yield return new WaitForSeconds(血珠生成间隔);
            }
            
            yield return new WaitForSeconds(2f);
        }
    }
    
    IEnumerator 血珠下落(GameObject obj, SpriteRenderer sr)
    {
        float lifeTime = 3f;
        float timer = 0f;
        
        // Each frame a drop moves down by speed × deltaTime. It also gets a sideways nudge of up
        // to 0.01 that follows sin(timer*5).
        while (timer < lifeTime)
        {
            // 下落移动
            obj.transform.position += Vector3.down * 血珠下落速度 * Time.deltaTime;
            
            // 轻微摆动
            obj.transform.position += new Vector3(Mathf.Sin(timer * 5f) * 0.01f, 0, 0);

            timer += Time.deltaTime;
            yield return null;
        }
        
        Destroy(obj);
    }
    
    #endregion
    
    #region 脉冲光环效果

    IEnumerator 生成脉冲光环()
    {
        while (true)
        {
            GameObject ring = new GameObject("脉冲光环");
            // The position is set before parenting. SetParent keeps the world position by default.
            ring.transform.position = transform.position;
            ring.transform.SetParent(transform);
            
            SpriteRenderer sr = ring.AddComponent<SpriteRenderer>();
            sr.sprite = 创建圆形精灵();
            sr.color = 光环颜色;
            sr.sortingOrder = 1;
            
            StartCoroutine(光环扩散(ring, sr));
            
            // A new ring starts every second and each lasts 1.5 s, so up to two rings can be on
            // screen at once.
            yield return new WaitForSeconds(光环间隔);
        }
    }
    
    IEnumerator 光环扩散(GameObject obj, SpriteRenderer sr)
    {
        float duration = 1.5f;
        float timer = 0f;
        // With the default size of 3, the scale runs from 0.9 to 3.
        Vector3 initialScale = Vector3.one * 光环大小 * 0.3f;
        Vector3 finalScale = Vector3.one * 光环大小;
        
        while (timer < duration)
        {
            float progress = timer / duration;
            obj.transform.localScale = Vector3.Lerp(initialScale, finalScale, progress);

            // 逐渐变淡
            Color color = sr.color;
            // The fade is linear. Halfway through, with the default alpha of 0.5, the ring is at
            // 0.25.
            color.a = 光环颜色.a * (1 - progress);
            sr.color = color;

            timer += Time.deltaTime;
            yield return null;
        }
        
        Destroy(obj);
    }
    
    #endregion

    #region 辅助方法

    /// <summary>
    /// 创建圆形精灵（中心不透明、边缘渐隐）
    /// </summary>
    private Sprite 创建圆形精灵()
    {
        // The first call allocates a 32×32 texture and sprite; later calls reuse them.
        if (圆形精灵缓存 != null)
        {
            return 圆形精灵缓存;
        }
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
                // Alpha falls linearly from 1 at the centre to 0 at a distance of 16 px. Pixel
                // (24,16) is 8 px from the centre and gets 0.5. The corners get 0.
                float alpha = Mathf.Clamp01(1f - (distance / radius));
                pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
            }
        }

        texture.SetPixels(pixels);
        texture.Apply();

        // The pivot is at the centre, so scaling and rotation happen around the middle of the
        // circle.
        圆形精灵缓存 = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        return 圆形精灵缓存;
    }

    /// <summary>
    /// The cache belongs to this instance, and destroying a sprite does not destroy its texture, so
    /// both are destroyed here.
    /// </summary>
    private void OnDestroy()
    {
        if (圆形精灵缓存 != null)
        {
            Destroy(圆形精灵缓存.texture);
            Destroy(圆形精灵缓存);
        }
    }

    #endregion
}
