/*
 * Lightweight particle effect for UI that spawns Image objects under a child container and moves,
 * scales and recolors them itself each frame, without Unity's built-in particle system. Awake
 * builds the container and, when no prefab is assigned, a runtime prefab with a soft round sprite;
 * Start calls Play when playOnAwake is set. While isPlaying is true, Update converts elapsed time
 * into emissions at emissionRate per second, ages every particle, and destroys those past
 * particleLifetime. Each particle carries its own age and velocity in a UIParticle component, and
 * all other settings are read live from this component. Stop halts emission and freezes particles
 * already on screen, since Update returns early, while Clear destroys them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// UIParticle - 轻量级UI粒子系统 (不使用Unity一方粒子系统)
/// 用于游戏UI元素的动态效果
/// </summary>
public class UIParticleSystem : MonoBehaviour
{
    #region Settings
    [Header("粒子设置")]
    [Tooltip("粒子预制体（Image组件）")]
    public GameObject particlePrefab;
    
    [Tooltip("粒子生成速率（每秒）")]
    [Range(1, 100)]
    public int emissionRate = 10;
    
    [Tooltip("粒子生命周期")]
    [Range(0.5f, 5f)]
    public float particleLifetime = 2f;
    
    [Tooltip("粒子起始大小")]
    [Range(0.1f, 2f)]
    public float startSize = 0.5f;
    
    [Tooltip("粒子结束大小")]
    [Range(0.1f, 2f)]
    public float endSize = 0.1f;
    #endregion

    #region Motion Settings
    [Header("运动设置")]
    [Tooltip("粒子速度")]
    public Vector2 velocity = new Vector2(0f, 50f);
    
    [Tooltip("速度随机范围")]
    public Vector2 velocityRandomness = new Vector2(20f, 20f);
    
    [Tooltip("重力影响")]
    [Range(-100f, 100f)]
    public float gravity = -20f;
    #endregion

    #region Color Settings
    [Header("颜色设置")]
    [Tooltip("起始颜色")]
    public Color startColor = Color.white;
    
    [Tooltip("结束颜色")]
    public Color endColor = new Color(1f, 1f, 1f, 0f);
    
    [Tooltip("使用渐变色")]
    public bool useGradient;
    [Tooltip("颜色渐变")]
    public Gradient colorGradient;
    #endregion

    #region Shape Settings
    [Header("生成区域")]
    [Tooltip("生成形状")]
    public EmissionShape emissionShape = EmissionShape.Rectangle;
    
    [Tooltip("生成区域大小")]
    public Vector2 emissionArea = new Vector2(100f, 10f);
    #endregion

    #region Lifecycle Settings
    [Header("控制")]
    [Tooltip("自动播放")]
    public bool playOnAwake = true;
    
    [Tooltip("循环播放")]
    public bool loop = true;
    
    private float emissionTimer;
    private bool isPlaying;
    /// <summary>
    /// Particles currently on screen; Update removes each when it expires, and Clear empties the
    /// list.
    /// </summary>
    private List<UIParticle> activeParticles = new List<UIParticle>();
    private Transform particleContainer;
    private Canvas parentCanvas;
    #endregion

    #region Unity Lifecycle
    private void Awake()
    {
        // 创建粒子容器
        var containerObj = new GameObject("ParticleContainer");
        particleContainer = containerObj.transform;
        // Particles are instantiated under this child, so their anchored positions are relative to
        // this object's position.
        particleContainer.SetParent(transform);
        particleContainer.localPosition = Vector3.zero;
        particleContainer.localScale = Vector3.one;
        
        parentCanvas = GetComponentInParent<Canvas>();
        
        if (particlePrefab == null)
        {
            CreateDefaultParticlePrefab();
        }
    }
    
    private void Start()
    {
        if (playOnAwake)
        {
            Play();
        }
    }
    
    private void Update()
    {
        if (!isPlaying) return;
        
        emissionTimer += Time.deltaTime;
        // At 10 per second the interval is 0.1 s; a 0.25 s frame emits two particles and carries
        // 0.05 s into the next frame.
        float emissionInterval = 1f / emissionRate;
        
        // 生成新粒子
        while (emissionTimer >= emissionInterval)
        {
            EmitParticle();
            emissionTimer -= emissionInterval;
        }
        
        // 更新现有粒子
        for (int i = activeParticles.Count - 1; i >= 0; i--)
        {
            var particle = activeParticles[i];
            particle.lifetime += Time.deltaTime;
            
            if (particle.lifetime >= particleLifetime)
            {
                Destroy(particle.gameObject);
                activeParticles.RemoveAt(i);
            }
            else
            {
                UpdateParticle(particle);
            }
        }
    }
    #endregion

    #region Particle Methods
    private void EmitParticle()
    {
        if (particlePrefab == null || particleContainer == null) return;
        
        var particleObj = Instantiate(particlePrefab, particleContainer);
        // Needed because the default prefab is kept inactive, and its clones copy that state.
        particleObj.SetActive(true);
        var particle = particleObj.AddComponent<UIParticle>();
        
        // 设置初始位置
        Vector2 spawnPos = GetSpawnPosition();
        var rt = particleObj.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.anchoredPosition = spawnPos;
            // Scale, not size, is set, so the prefab's own RectTransform size is multiplied by
            // startSize.
            rt.localScale = Vector3.one * startSize;
        }
        
        // 设置初始速度
        particle.velocity = velocity + new Vector2(
            UnityEngine.Random.Range(-velocityRandomness.x, velocityRandomness.x),
            UnityEngine.Random.Range(-velocityRandomness.y, velocityRandomness.y)
        );
        
        // 设置初始颜色
        var image = particleObj.GetComponent<Image>();
        if (image != null)
        {
            image.color = startColor;
        }
        
        activeParticles.Add(particle);
    }
    
    private void UpdateParticle(UIParticle particle)
    {
        if (particle == null || particle.gameObject == null) return;
        
        // Normalized age from 0 to just under 1, which drives both the size and the color blend.
        float t = particle.lifetime / particleLifetime;
        var rt = particle.GetComponent<RectTransform>();
        var image = particle.GetComponent<Image>();
        
        // 更新位置
        if (rt != null)
        {
            // 应用重力
            particle.velocity.y += gravity * Time.deltaTime;
            
            // 更新位置
            Vector2 newPos = rt.anchoredPosition;
            newPos += particle.velocity * Time.deltaTime;
            rt.anchoredPosition = newPos;
            
            // 更新大小
            float currentSize = Mathf.Lerp(startSize, endSize, t);
            // With defaults the size shrinks from 0.5 to 0.1, so halfway through the lifetime it
            // is 0.3.
            rt.localScale = Vector3.one * currentSize;
        }
        
        // 更新颜色
        if (image != null)
        {
            // The gradient is used only when enabled and assigned; otherwise start and end colors
            // are blended, which by default fades white to transparent.
            if (useGradient && colorGradient != null)
            {
                image.color = colorGradient.Evaluate(t);
            }
            else
            {
                image.color = Color.Lerp(startColor, endColor, t);
            }
        }
    }
    
    private Vector2 GetSpawnPosition()
    {
        Vector2 pos = Vector2.zero;
        
        switch (emissionShape)
        {
            case EmissionShape.Point:
                pos = Vector2.zero;
                break;
                
            case EmissionShape.Rectangle:
                // Uniform within a box centered on the container: the default 100 by 10 area gives
                // x in [-50, 50] and y in [-5, 5].
                pos = new Vector2(
                    UnityEngine.Random.Range(-emissionArea.x * 0.5f, emissionArea.x * 0.5f),
                    UnityEngine.Random.Range(-emissionArea.y * 0.5f, emissionArea.y * 0.5f)
                );
                break;
                
            case EmissionShape.Circle:
                float angle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
                // Only emissionArea.x is used, as the circle's diameter, and radius is drawn
                // uniformly, so points cluster toward the center.
                float radius = UnityEngine.Random.Range(0f, emissionArea.x * 0.5f);
                pos = new Vector2(
                    Mathf.Cos(angle) * radius,
                    Mathf.Sin(angle) * radius
                );
                break;
                
            case EmissionShape.Edge:
                float side = UnityEngine.Random.value;
                float halfWidth = emissionArea.x * 0.5f;
                // Spawns along a horizontal line through the center, spanning the area's width,
                // with y fixed at 0.
                pos = new Vector2(
                    Mathf.Lerp(-halfWidth, halfWidth, side),
                    0
                );
                break;
        }
        
        return pos;
    }
    
    private void CreateDefaultParticlePrefab()
    {
        // 创建默认粒子预制体
        var prefab = new GameObject("DefaultParticle");
        prefab.AddComponent<RectTransform>();
        var image = prefab.AddComponent<Image>();
        image.color = Color.white;
        
        // 创建默认圆形图片
        var texture = new Texture2D(32, 32);
        var colors = new Color[32 * 32];
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                // Alpha falls off linearly from the center: pixel (16, 16) is fully opaque, (24,
                // 16) has alpha 0.5, and the corners are transparent.
                float dx = (x - 16) / 16f;
                float dy = (y - 16) / 16f;
                float dist = Mathf.Sqrt(dx * dx + dy * dy);
                colors[y * 32 + x] = new Color(1, 1, 1, dist < 1 ? 1 - dist : 0);
            }
        }
        texture.SetPixels(colors);
        texture.Apply();
        
        var sprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        image.sprite = sprite;
        
        particlePrefab = prefab;
        // Kept inactive so the template itself never shows or renders; clones are activated in
        // EmitParticle.
        prefab.SetActive(false);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// 开始播放粒子
    /// </summary>
    public void Play()
    {
        isPlaying = true;
        // Resetting the timer means a fresh Play waits one full interval before its first
        // emission.
        emissionTimer = 0f;
    }
    
    /// <summary>
    /// 停止播放粒子
    /// </summary>
    public void Stop()
    {
        isPlaying = false;
    }
    
    /// <summary>
    /// 清除所有粒子
    /// </summary>
    public void Clear()
    {
        foreach (var particle in activeParticles)
        {
            // Checks for entries whose objects have already been destroyed elsewhere before
            // destroying.
            if (particle != null && particle.gameObject != null)
            {
                Destroy(particle.gameObject);
            }
        }
        activeParticles.Clear();
    }
    
    private void OnDestroy()
    {
        Clear();
    }
    #endregion
}

/// <summary>
/// UI粒子数据类
/// </summary>
public class UIParticle : MonoBehaviour
{
    /// <summary>
    /// Seconds since spawn, advanced in Update and compared with particleLifetime.
    /// </summary>
    public float lifetime;
    /// <summary>
    /// Units per second in the container's anchored space; gravity alters its y component each
    /// frame.
    /// </summary>
    public Vector2 velocity = Vector2.zero;
}
