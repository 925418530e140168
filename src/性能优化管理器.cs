/*
 * Applies global frame-rate, vsync, physics-step and quality settings on Awake, and keeps runtime
 * particle systems in check while 层级.Instance.战斗画面 is active. Particle systems are tracked through
 * a nested tracker component, which adds itself to a static list-plus-set registry in OnEnable and
 * removes itself in OnDestroy. Update runs two timers: an optional whole-scene scan that attaches
 * trackers to particle systems outside any Canvas, and a periodic cull. The cull lowers each
 * active system's maxParticles and destroys the oldest tracked objects above the count limit. Both
 * limits shrink while 存档.处于读档后性能保护期(20f) returns true.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 性能优化管理器 - 管理帧率、质量设置和CPU占用优化
/// </summary>
public class 性能优化管理器 : MonoBehaviour
{
    [Header("帧率设置")]
    [Tooltip("帧率模式：自动适配屏幕刷新率 或 手动设置")]
    public 帧率模式类型 帧率模式 = 帧率模式类型.自动适配屏幕;
    
    [Tooltip("手动设置的目标帧率（仅在手动模式下生效）")]
    [Range(30, 240)]
    public int 手动目标帧率 = 60;
    
    [Tooltip("是否启用垂直同步（推荐开启以匹配屏幕刷新率）")]
    public bool 启用垂直同步 = true;

    [Tooltip("自动适配屏幕刷新率时的最大帧率上限，避免高刷新率显示器把打包版负载直接拉满")]
    [Range(30, 240)]
    public int 自动适配帧率上限 = 60;
    
    [Header("物理设置")]
    [Tooltip("物理更新频率（次/秒），降低可减少CPU占用")]
    [Range(20, 50)]
    public int 物理更新频率 = 20;
    
    [Header("质量设置")]
    [Tooltip("质量等级：0=VeryLow, 1=Low, 2=Medium")]
    [Range(0, 2)]
    public int 质量等级 = 1;
    
    [Header("优化选项")]
    [Tooltip("是否禁用阴影（2D游戏推荐禁用）")]
    public bool 禁用阴影 = true;
    
    [Tooltip("是否禁用抗锯齿（像素游戏推荐禁用）")]
    public bool 禁用抗锯齿 = true;
    
    [Tooltip("是否限制粒子数量")]
    public bool 限制粒子数量 = true;
    
    [Tooltip("最大粒子预算")]
    [Range(16, 256)]
    public int 最大粒子预算 = 64;
    
    [Header("运行时粒子裁剪")]
    [Tooltip("是否启用运行时粒子系统数量限制")]
    public bool 启用粒子裁剪 = true;
    
    [Tooltip("同时存在的最大粒子系统数量，超出时销毁最老的")]
    [Range(8, 60)]
    public int 最大粒子系统数 = 20;
    
    [Tooltip("每个粒子系统的最大粒子数上限（运行时强制裁剪）")]
    [Range(8, 64)]
    public int 单系统粒子上限 = 16;
    
    [Tooltip("读档后性能保护期内的最大粒子系统数量")]
    [Range(4, 30)]
    public int 读档后最大粒子系统数 = 10;
    
    [Tooltip("读档后性能保护期内的单系统粒子上限")]
    [Range(4, 32)]
    public int 读档后单系统粒子上限 = 8;
    
    [Tooltip("粒子裁剪检查间隔（秒）")]
    [Range(0.5f, 3f)]
    public float 粒子裁剪间隔 = 1f;

    [Tooltip("运行时粒子注册补扫间隔（秒）。数值越大，全场扫描越少。")]
    [Range(5f, 30f)]
    public float 粒子注册补扫间隔 = 12f;

    [Tooltip("是否启用全场粒子补扫（FindObjectsByType）。默认关闭以降低CPU占用。")]
    public bool 启用全场粒子补扫 = false;

    [Header("GC优化")]
    [Tooltip("启用对象池")]
    public bool 启用对象池 = true;
    
    [Tooltip("启用字符串缓存")]
    public bool 启用字符串缓存 = true;
    
    [Tooltip("启用协程缓存")]
    public bool 启用协程缓存 = true;
    
    [Header("渲染优化")]
    [Tooltip("启用动态批处理")]
    public bool 启用动态批处理 = true;
    
    [Tooltip("启用静态批处理")]
    public bool 启用静态批处理 = true;
    
    public enum 帧率模式类型
    {
        自动适配屏幕,
        手动设置
    }

    /// <summary>
    /// The set rejects duplicates cheaply, while the list gives an index order the cull can walk
    /// and remove from. The two helpers below keep the list and the set in step.
    /// </summary>
    private static readonly List<运行时粒子裁剪跟踪器> 运行时粒子跟踪列表 = new List<运行时粒子裁剪跟踪器>(256);
    private static readonly HashSet<运行时粒子裁剪跟踪器> 运行时粒子跟踪集 = new HashSet<运行时粒子裁剪跟踪器>();
    private static readonly List<运行时粒子裁剪跟踪器> _裁剪临时列表 = new List<运行时粒子裁剪跟踪器>(256);
    /// <summary>
    /// This is left at 0, so the first cull runs on the first Update with culling on. The scan time
    /// is set in Awake instead.
    /// </summary>
    private float _下次粒子裁剪时间;
    private float _下次粒子注册扫描时间;

    private static void 注册运行时粒子(运行时粒子裁剪跟踪器 跟踪器)
    {
        if (跟踪器 == null)
        {
            return;
        }

        if (运行时粒子跟踪集.Add(跟踪器))
        {
            运行时粒子跟踪列表.Add(跟踪器);
        }
    }

    private static void 反注册运行时粒子(运行时粒子裁剪跟踪器 跟踪器)
    {
        if (跟踪器 == null)
        {
            return;
        }

        if (运行时粒子跟踪集.Remove(跟踪器))
        {
            运行时粒子跟踪列表.Remove(跟踪器);
        }
    }

    private sealed class 运行时粒子裁剪跟踪器 : MonoBehaviour
    {
        public ParticleSystem 粒子系统;
        public float 注册时间;

        private void Awake()
        {
            if (粒子系统 == null)
            {
                粒子系统 = GetComponent<ParticleSystem>();
            }
        }

        private void OnEnable()
        {
            // Nothing unregisters on disable. A disabled tracker stays listed and is only skipped
            // by the cull while inactive, until OnDestroy removes it.
            注册运行时粒子(this);
        }

        private void OnDestroy()
        {
            反注册运行时粒子(this);
        }
    }

    void Awake()
    {
        应用性能设置();
        _下次粒子注册扫描时间 = Time.time + Mathf.Max(5f, 粒子注册补扫间隔);
    }

    void Update()
    {
        bool 读档保护期 = 存档.处于读档后性能保护期(20f);

        // The scan needs both switches on and is skipped while the protection check is true. It is
        // rescheduled at least 5 s ahead before it runs, and with 启用全场粒子补扫 left false it never
        // runs.
        if (启用粒子裁剪 && 启用全场粒子补扫 && !读档保护期 && Time.time >= _下次粒子注册扫描时间)
        {
            _下次粒子注册扫描时间 = Time.time + Mathf.Max(5f, 粒子注册补扫间隔);
            刷新运行时粒子跟踪();
        }

        if (启用粒子裁剪 && Time.time >= _下次粒子裁剪时间)
        {
            // The next cull is scheduled before this one runs, never sooner than 0.5 s ahead. With
            // the default of 1 s it runs about once a second.
            _下次粒子裁剪时间 = Time.time + Mathf.Max(0.5f, 粒子裁剪间隔);
            执行粒子裁剪();
        }
    }

    private void 执行粒子裁剪()
    {
        if (层级.Instance == null || 层级.Instance.战斗画面 == null || !层级.Instance.战斗画面.activeInHierarchy)
        {
            return;
        }

        bool 读档保护期 = 存档.处于读档后性能保护期(20f);
        // With the defaults, the limits are 20 systems of at most 16 particles normally, and 10
        // systems of 8 while the protection check is true.
        int 粒子系统上限 = 读档保护期 ? 读档后最大粒子系统数 : 最大粒子系统数;
        int 单系统上限 = 读档保护期 ? 读档后单系统粒子上限 : 单系统粒子上限;

        if (运行时粒子跟踪列表.Count == 0)
        {
            return;
        }

        _裁剪临时列表.Clear();
        // The loop walks backwards so RemoveAt never shifts entries not yet visited. Unity's ==
        // null also catches destroyed trackers or systems, which are dropped from both the list
        // and the set.
        for (int i = 运行时粒子跟踪列表.Count - 1; i >= 0; i--)
        {
            运行时粒子裁剪跟踪器 跟踪器 = 运行时粒子跟踪列表[i];
            if (跟踪器 == null || 跟踪器.粒子系统 == null)
            {
                运行时粒子跟踪集.Remove(跟踪器);
                运行时粒子跟踪列表.RemoveAt(i);
                continue;
            }

            ParticleSystem ps = 跟踪器.粒子系统;
            if (!ps.gameObject.activeInHierarchy)
            {
                // Inactive systems are neither capped nor counted toward the system limit.
                continue;
            }

            _裁剪临时列表.Add(跟踪器);
            ParticleSystem.MainModule main = ps.main;
            // maxParticles is only ever lowered, so a system keeps the smaller cap after the
            // protection period ends.
            if (main.maxParticles > 单系统上限)
            {
                main.maxParticles = 单系统上限;
            }
        }

        // Example: 25 active trackers and a limit of 20 give 5 to delete. After sorting by 注册时间
        // ascending, the first 5 (the oldest) lose their whole GameObject, and their OnDestroy
        // later removes them from the registry.
        int 应删除数量 = _裁剪临时列表.Count - 粒子系统上限;
        if (应删除数量 > 0)
        {
            _裁剪临时列表.Sort((a, b) => a.注册时间.CompareTo(b.注册时间));
            for (int i = 0; i < 应删除数量 && i < _裁剪临时列表.Count; i++)
            {
                运行时粒子裁剪跟踪器 跟踪器 = _裁剪临时列表[i];
                if (跟踪器 != null && 跟踪器.gameObject != null)
                {
                    Destroy(跟踪器.gameObject);
                }
            }
        }
    }

    private void 刷新运行时粒子跟踪()
    {
        if (层级.Instance == null || 层级.Instance.战斗画面 == null || !层级.Instance.战斗画面.activeInHierarchy)
        {
            return;
        }

        // This call fetches every loaded ParticleSystem in one pass, the costliest step here. The
        // switches and timer in Update gate it.
        ParticleSystem[] 粒子系统列表 = FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None);
        if (粒子系统列表 == null || 粒子系统列表.Length == 0)
        {
            return;
        }

        float 当前时间 = Time.unscaledTime;
        for (int i = 0; i < 粒子系统列表.Length; i++)
        {
            ParticleSystem ps = 粒子系统列表[i];
            if (!应跟踪运行时粒子(ps))
            {
                continue;
            }

            // An existing tracker keeps its 注册时间 and only a newly added one is stamped, so
            // repeated scans do not make old systems look new to the cull.
            运行时粒子裁剪跟踪器 跟踪器 = ps.GetComponent<运行时粒子裁剪跟踪器>();
            if (跟踪器 == null)
            {
                跟踪器 = ps.gameObject.AddComponent<运行时粒子裁剪跟踪器>();
                跟踪器.粒子系统 = ps;
                跟踪器.注册时间 = 当前时间;
            }
            else if (跟踪器.粒子系统 == null)
            {
                跟踪器.粒子系统 = ps;
            }

            注册运行时粒子(跟踪器);
        }
    }
    
    private static bool 应跟踪运行时粒子(ParticleSystem ps)
    {
        if (ps == null || !ps.gameObject.activeInHierarchy)
        {
            return false;
        }

        // Systems below any Canvas, even one on an inactive parent, are never tracked, so those
        // particles are neither capped nor destroyed.
        if (ps.GetComponentInParent<Canvas>(true) != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 应用性能设置
    /// </summary>
    public void 应用性能设置()
    {
        // 设置目标帧率 - 根据模式自动匹配屏幕刷新率
        Application.targetFrameRate = 获取目标帧率();
        
        // 启用/禁用垂直同步
        // 垂直同步会让帧率与屏幕刷新率匹配
        QualitySettings.vSyncCount = 启用垂直同步 ? 1 : 0;
        
        // 设置物理更新频率
#pragma warning disable CS0618
        // 统一使用游戏速度控制器的基础物理步长接口
        控件.游戏速度控制.设置基础物理步长(1f / 物理更新频率);
#pragma warning restore CS0618
        
        // 设置质量等级
        QualitySettings.SetQualityLevel(质量等级, true);
        
        // 禁用阴影
        if (禁用阴影)
        {
            // Shadows, anti-aliasing and the particle budget are written after SetQualityLevel, so
            // switching the level does not replace them.
            QualitySettings.shadows = ShadowQuality.Disable;
        }
        
        // 禁用抗锯齿
        if (禁用抗锯齿)
        {
            QualitySettings.antiAliasing = 0;
        }

        if (限制粒子数量)
        {
            // When this switch is off, the budget loaded by the quality level stays.
            QualitySettings.particleRaycastBudget = 最大粒子预算;
        }

        // 禁用软粒子，降低ParticleSystem与屏幕深度/法线相关的额外开销。
        QualitySettings.softParticles = false;

        // 关闭对首页背景和战斗场景没有必要的实时反射与面向摄像机优化。
        QualitySettings.realtimeReflectionProbes = false;
        QualitySettings.billboardsFaceCameraPosition = false;
        
        // 启用动态批处理
        if (启用动态批处理)
        {
            UnityEngine.Rendering.GraphicsSettings.useScriptableRenderPipelineBatching = true;
        }
    }
    
    /// <summary>
    /// 获取质量等级名称
    /// </summary>
    private string GetQualityName(int level)
    {
        switch (level)
        {
            case 0: return "Very Low";
            case 1: return "Low";
            case 2: return "Medium";
            default: return "Unknown";
        }
    }
    
    /// <summary>
    /// 获取目标帧率 - 根据模式自动匹配屏幕刷新率
    /// </summary>
    private int 获取目标帧率()
    {
        if (帧率模式 == 帧率模式类型.自动适配屏幕)
        {
            // 自动适配屏幕刷新率
            int 屏幕刷新率 = 获取屏幕刷新率();
            if (屏幕刷新率 <= 0)
            {
                return 60;
            }

            // Example: a 144 Hz screen with the default cap of 60 gives 60, and with a cap of 240
            // it gives 144. A 24 Hz reading gives 24, which is raised to the floor of 30.
            return Mathf.Clamp(Mathf.Min(屏幕刷新率, 自动适配帧率上限), 30, 240);
        }
        else
        {
            // 手动设置
            return Mathf.Clamp(手动目标帧率, 30, 240);
        }
    }
    
    /// <summary>
    /// 获取屏幕刷新率（自动检测）
    /// </summary>
    private int 获取屏幕刷新率()
    {
        // 使用 currentResolution.refreshRateRatio 获取精确刷新率
        // 比 refreshRate 更可靠
        try
        {
            // A 59.94 Hz mode reported as 60000/1001 rounds to 60.
            RefreshRate 刷新率 = Screen.currentResolution.refreshRateRatio;
            // refreshRateRatio 返回的是分数形式，如 60/1
            return Mathf.RoundToInt((float)刷新率.numerator / (float)刷新率.denominator);
        }
        catch
        {
            // 回退到 refreshRate
            return Screen.currentResolution.refreshRate;
        }
    }
    
    /// <summary>
    /// 获取当前性能信息
    /// </summary>
    public string 获取性能信息()
    {
        // The text shows the computed target rate, not a measured frame rate.
        int 当前帧率 = 获取目标帧率();
        string 帧率模式文本 = 帧率模式 == 帧率模式类型.自动适配屏幕 
            ? $"FPS: {当前帧率} (自动)" 
            : $"FPS: {当前帧率} (手动)";
        
        return $"{帧率模式文本} | VSync: {(启用垂直同步 ? "开" : "关")} | " +
               $"质量: {GetQualityName(质量等级)} | 物理: {物理更新频率}Hz";
    }
    
    /// <summary>
    /// 获取屏幕刷新率信息（用于调试）
    /// </summary>
    public string 获取屏幕信息()
    {
        int 刷新率 = 获取屏幕刷新率();
        return $"屏幕分辨率: {Screen.currentResolution.width}x{Screen.currentResolution.height} @ {刷新率}Hz";
    }

    /// <summary>
    /// 设置帧率模式
    /// </summary>
    public void 设置帧率模式(帧率模式类型 模式)
    {
        帧率模式 = 模式;
        // This reapplies every setting, not only the frame rate.
        应用性能设置();
    }
    
    /// <summary>
    /// 设置手动帧率（仅在手动模式下有效）
    /// </summary>
    public void 设置手动帧率(int fps)
    {
        // The clamped value is stored in any mode but only pushed to Application.targetFrameRate
        // in manual mode. In auto mode it takes effect once 设置帧率模式 switches to manual.
        手动目标帧率 = Mathf.Clamp(fps, 30, 240);
        if (帧率模式 == 帧率模式类型.手动设置)
        {
            Application.targetFrameRate = 手动目标帧率;
        }
    }
    
    /// <summary>
    /// 设置质量等级
    /// </summary>
    public void 设置质量等级(int level)
    {
        质量等级 = Mathf.Clamp(level, 0, 2);
        QualitySettings.SetQualityLevel(质量等级, true);
    }
}
