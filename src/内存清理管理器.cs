/*
 * Keeps a single persistent manager alive that empties the game's static caches and pools. A full
 * clean runs at startup, after each scene load and on low-memory warnings. A lighter clean runs on
 * a timer measured in unscaled time. Static hooks create the instance before and after the first
 * scene loads, and Awake destroys any duplicates. Each frame it compares scaled and unscaled frame
 * times; a sustained mismatch beyond the game's own speed multiplier switches the timer to the
 * shorter 加速时清理间隔 until the mismatch fades.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 全局内存清理管理器
/// 核心机制：使用Time.unscaledTime定时清理，不受Unity TimeScale影响
/// 帧时间明显超出游戏速度倍率时判定为外部加速工具，并切换至高频清理
/// </summary>
[DefaultExecutionOrder(-9000)]
public class 内存清理管理器 : MonoBehaviour
{
    /// <summary>
    /// This is the single live manager; both creation hooks and Awake check it so that only one
    /// exists.
    /// </summary>
    private static 内存清理管理器 _instance;
    /// <summary>
    /// This static flag limits the startup full clean to once per domain, even when the manager is
    /// recreated.
    /// </summary>
    private static bool _已执行启动清理 = false;

    [Header("定时清理设置")]
    [Tooltip("定时清理间隔（秒）。长时间挂机时每隔这么久自动清理一次。")]
    [Range(60f, 600f)]
    public float 定时清理间隔 = 60f;

    /// <summary>
    /// The deadline is compared against Time.unscaledTime, so pausing through timeScale = 0 does
    /// not stop the timer.
    /// </summary>
    private float _下次定时清理时间 = 0f;

    [Header("加速检测设置")]
    [Tooltip("是否启用外部加速工具检测（如CE）")]
    public bool 启用加速检测 = true;
    
    [Tooltip("检测到加速后的清理间隔（秒），比正常间隔更短")]
    [Range(10f, 60f)]
    public float 加速时清理间隔 = 15f;
    
    [Tooltip("连续多少帧检测到时间异常才判定为加速，防止误报")]
    [Range(3, 30)]
    public int 加速判定帧阈值 = 10;
    
    private float _上次真实时间;
    private float _上次游戏时间;
    
    // 连续异常帧计数，防止单次微小误差误判
    private int _连续异常帧数 = 0;
    
    // 当前是否处于加速状态
    private bool _当前处于加速状态 = false;

    // 域重载关闭时（进入Play Mode无重编译）必须显式重置静态状态
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void 重置静态状态()
    {
        // Runs before the two creation hooks, so they start from a cleared instance and flag.
        _instance = null;
        _已执行启动清理 = false;
    }

    // 【核心机制】强制在场景加载前创建管理器实例
    // 不依赖挂载外部脚本，不依赖场景初始化顺序
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void 启动前自动创建()
    {
        自动创建实例();
    }

    // 兜底保障：如果启动前挂钩失败，进入主场景后再创建一次
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void 场景后兜底自动创建()
    {
        // Does nothing when the BeforeSceneLoad hook already created an instance.
        自动创建实例();
    }

    static void 自动创建实例()
    {
        if (_instance == null)
        {
            // A manager placed in a scene is adopted instead of creating a second one.
            内存清理管理器 已有实例 = FindObjectOfType<内存清理管理器>();
            if (已有实例 != null)
            {
                _instance = 已有实例;
                return;
            }
            
            GameObject 管理器对象 = new GameObject("内存清理管理器");
            DontDestroyOnLoad(管理器对象);
            // AddComponent runs Awake immediately, which registers the events and may run the
            // startup clean before this assignment returns.
            _instance = 管理器对象.AddComponent<内存清理管理器>();
        }
    }

    private void Awake()
    {
        // A second manager destroys its whole GameObject before it subscribes to anything, so the
        // live instance keeps its handlers.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);

        // 注册场景切换事件
        SceneManager.sceneLoaded += 场景加载后清理;
        
        // 注册低内存事件
        Application.lowMemory += 低内存紧急清理;

        // 初始化定时清理计时器（使用Time.unscaledTime，不受TimeScale影响）
        _下次定时清理时间 = Time.unscaledTime + 定时清理间隔;

        // 【核心机制】只在管理器首次创建时执行一次启动清理
        // 域重载关闭→静态变量不重置→不会重复清理
        if (!_已执行启动清理)
        {
            // The flag is set before the clean runs, so a duplicate created during the clean
            // cannot trigger another one.
            _已执行启动清理 = true;
            Debug.Log("[内存清理管理器] 已激活，启动初始化清理已接管。");
            执行全量清理("启动初始化");
        }
    }

    private void OnDestroy()
    {
        // Only the live instance unsubscribes and clears the static, because duplicates never
        // subscribed.
        if (_instance == this)
        {
            SceneManager.sceneLoaded -= 场景加载后清理;
            Application.lowMemory -= 低内存紧急清理;
            _instance = null;
        }
    }

    private void Update()
    {
        // 每帧检测外部加速
        if (启用加速检测)
        {
            检测外部加速();
        }

        // 定时清理检查
        if (Time.unscaledTime >= _下次定时清理时间)
        {
            // 根据是否在加速状态动态调整下次清理时间
            float 下次间隔 = _当前处于加速状态 
                ? Mathf.Max(10f, 加速时清理间隔) 
                : Mathf.Max(60f, 定时清理间隔);
            // Both branches are clamped at runtime as well as by the inspector Range. With 加速时清理间隔
            // = 5 set from code, the interval becomes 10 s; with 定时清理间隔 = 30 it becomes 60 s. The
            // very first deadline set in Awake uses the raw, unclamped 定时清理间隔.
            _下次定时清理时间 = Time.unscaledTime + 下次间隔;
            执行轻量清理(_当前处于加速状态 ? "定时清理(加速模式)" : "定时清理");
        }
    }

    /// <summary>
    /// 检测外部加速工具（如CE）
    /// 原理：比较受TimeScale影响的帧时间与真实帧时间，
    /// 若超过游戏自身速度倍率的两倍，则视为该帧时间异常
    /// </summary>
    private void 检测外部加速()
    {
        // Despite their names, 游戏时间 holds the unscaled frame time and 动画时间 the scaled frame time.
        float 游戏时间 = Time.unscaledDeltaTime;   // 不受TimeScale影响的真实帧时间
        float 动画时间 = Time.deltaTime;            // 受TimeScale影响的动画帧时间

        // 忽略编辑器暂停等极端情况
        if (游戏时间 <= 0.001f || 动画时间 <= 0.001f || 游戏时间 > 1f || 动画时间 > 1f)
        {
            // Frames of 1 ms or less, or longer than 1 s, such as pauses and hitches, neither
            // raise nor lower the counter.
            return;
        }

        // 游戏自身的速度倍率（至少为1）
        float 当前时间倍率 = Mathf.Max(1, 控件.游戏速度控制.当前倍率);
        
        // 动画帧时间超过真实帧时间乘以倍率的两倍才算异常
        bool 时间异常 = 动画时间 > 游戏时间 * 当前时间倍率 * 2f;

        // Scaled frame time normally equals unscaled time multiplied by timeScale. With a
        // multiplier of 2 and a 0.016 s real frame, a frame counts as abnormal only when the
        // scaled delta exceeds 0.064 s.
        if (时间异常)
        {
            _连续异常帧数++;
            
            // The state switches on once, when the counter first reaches the threshold; later
            // abnormal frames only keep raising the counter.
            if (_连续异常帧数 >= 加速判定帧阈值 && !_当前处于加速状态)
            {
                _当前处于加速状态 = true;
                Debug.LogWarning($"[内存清理管理器] 检测到外部加速工具（已连续{加速判定帧阈值}帧时间异常），切换至高频清理模式（间隔{加速时清理间隔}秒）");
                // 发现加速的瞬间立即执行一次轻量清理
                执行轻量清理("检测到加速-立即清理");
            }
        }
        else
        {
            // 正常帧，减少异常计数（但不低于0）
            if (_连续异常帧数 > 0)
            {
                // Normal frames reduce the counter one at a time. After 25 abnormal frames, 25
                // normal frames are needed before the mode switches back.
                _连续异常帧数--;
            }
            
            // 异常计数归零时，如果之前处于加速状态则退出
            if (_连续异常帧数 <= 0 && _当前处于加速状态)
            {
                _当前处于加速状态 = false;
                Debug.Log("[内存清理管理器] 时间异常消失，恢复正常清理模式");
            }
        }
    }

    /// <summary>
    /// 场景加载完成后执行一次全量清理
    /// </summary>
    private void 场景加载后清理(Scene scene, LoadSceneMode mode)
    {
        执行全量清理("场景切换");
    }

    /// <summary>
    /// 低内存警告 - 紧急全量清理
    /// </summary>
    private void 低内存紧急清理()
    {
        Debug.LogWarning("[内存清理管理器] 收到低内存警告，执行紧急清理！");
        执行全量清理("低内存警告");
        // The forced collection and asset unload come after the full clean, so objects released by
        // the emptied caches can be reclaimed in the same pass.
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// 轻量清理 - 清理对象池、缓存等轻量数据
    /// 挂机时高频调用，每一项单独捕获异常，互不影响
    /// </summary>
    public static void 执行轻量清理(string 触发来源 = "手动")
    {
        // 1. 清理Buff对象池
        try
        {
            // Each step has its own try/catch, so a failing cache logs a warning and the remaining
            // steps still run.
            Buff.清理对象池();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] Buff对象池清理异常: " + 异常.Message);
        }

        // 2. 清理协程优化工具WaitForSeconds缓存
        try
        {
            协程优化工具.清空缓存();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 协程优化工具清理异常: " + 异常.Message);
        }

        // 3. 清理字符串缓存
        try
        {
            字符串缓存.清空缓存();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 字符串缓存清理异常: " + 异常.Message);
        }

        // 4. 清理character内部静态诊断缓存
        try
        {
            character.清理天赋诊断缓存();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 天赋诊断缓存清理异常: " + 异常.Message);
        }

        // 5. 清理独立工具类静态缓存
        try
        {
            AffixVFXHelper.清理静态缓存();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] AffixVFXHelper清理异常: " + 异常.Message);
        }
        try
        {
            BOSS_VFX辅助.清理传奇特效缓存();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] BOSS_VFX辅助清理异常: " + 异常.Message);
        }
        try
        {
            粒子子弹视觉.清理资源缓存();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 粒子子弹视觉清理异常: " + 异常.Message);
        }
        try
        {
            // The UI dictionary is cleared only when the GamePlay singleton exists; otherwise this
            // step does nothing.
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.清理UI动画状态字典();
            }
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] GamePlay UI字典清理异常: " + 异常.Message);
        }

        // 6. 【挂机安全】清理伤害统计静态运行时统计数据
        // 注意：只清空静态的运行时统计（统计列表、伤害记录、会话字典等）
        try
        {
            伤害统计工具.清空运行时统计();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 伤害统计工具清理异常: " + 异常.Message);
        }

        // 7. 【挂机安全】清理子弹Base静态缓存
        try
        {
            子弹Base.清理全局静态缓存();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 子弹Base静态缓存清理异常: " + 异常.Message);
        }

        // 8. 【挂机安全】清理TalentEffectHelper空键
        try
        {
            TalentEffectHelper.清理空键();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] TalentEffectHelper空键清理异常: " + 异常.Message);
        }

        // 9. 清理幻化特效管理器静态缓存
        try
        {
            幻化特效管理器.清理刷新时间缓存();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 幻化特效管理器缓存清理异常: " + 异常.Message);
        }
    }

    /// <summary>
    /// 全量清理 - 包含战斗统计的清理
    /// 只在场景切换、低内存、启动初始化等大事件时调用
    /// </summary>
    public static void 执行全量清理(string 触发来源 = "手动")
    {
        // 1. 清理伤害统计
        try
        {
            伤害统计工具.清空运行时统计();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 伤害统计工具清理异常: " + 异常.Message);
        }

        // 2. 清理剑宗伤害追踪器
        try
        {
            // The full clean adds the damage-statistics reset and the 剑宗伤害追踪器 reset, then runs the
            // whole light clean after them.
            剑宗伤害追踪器.清空统计();
        }
        catch (System.Exception 异常)
        {
            Debug.LogWarning("[内存清理] 剑宗伤害追踪器清理异常: " + 异常.Message);
        }

        // 3. 执行轻量清理
        执行轻量清理(触发来源 + "/全量");
    }
}
