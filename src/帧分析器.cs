/*
 * Logs frame hitches to a file, but only when a switch file exists in the persistent data folder.
 * Each Update measures the frame time from one Update to the next. It compares GC collection
 * counts and Mono heap snapshots taken at the first FixedUpdate, at Update and at LateUpdate, so
 * allocation can be split across parts of the frame. Hitch frames feed a periodic summary and
 * rate-limited detail lines, and a 30-second window logs the hitch rate. All text goes to
 * 玩家帧日志写入器, whose background thread appends it to a size-capped file and warns when the main
 * thread stops sending heartbeats.
 */
using UnityEngine;
using System.IO;
using System.Text;

/// <summary>
/// A negative execution order runs this component's update callbacks ahead of scripts left at the
/// default order 0.
/// </summary>
[DefaultExecutionOrder(-8400)]
public class 帧分析器 : MonoBehaviour
{
    private const bool 允许自动创建 = true;
    /// <summary>
    /// Only the file's presence matters, not its content. Both 自动创建 and Start check for it.
    /// </summary>
    private const string 开关文件名 = "enable-hitch-log.txt";

    /// <summary>
    /// A frame counts as a hitch only when it is strictly longer than this value.
    /// </summary>
    [Header("卡顿阈值(毫秒)")]
    public float 卡顿阈值ms = 50f;

    [Header("日志设置")]
    [Tooltip("是否将卡顿摘要写入文件")]
    public bool 写入文件日志 = true;
    [Tooltip("摘要写入间隔(秒)")]
    public float 摘要间隔秒 = 30f;
    [Tooltip("单次卡顿详情最小写入间隔(秒)")]
    public float 明细冷却秒 = 2f;
    [Tooltip("达到该阈值视为严重卡顿，立即写明细")]
    public float 严重卡顿阈值ms = 120f;
    [Tooltip("Profiler内存采样最小间隔(秒)，降低该值会增加CPU开销")]
    public float 内存采样间隔秒 = 0.5f;

    /// <summary>
    /// Frame time is measured between consecutive Update calls using realtimeSinceStartup.
    /// </summary>
    private float _上帧时间;
    /// <summary>
    /// GC counts from the previous Update, subtracted on hitch frames to show how many collections
    /// of each generation happened.
    /// </summary>
    private int _上次GC0, _上次GC1, _上次GC2;
    /// <summary>
    /// Mono used bytes at the previous Update. When that frame skipped a live sample, this is a
    /// carried-forward value.
    /// </summary>
    private long _上次MonoUsed;
    /// <summary>
    /// _总帧数 and _卡顿帧数 cover the current 30-second window and are reset with it.
    /// </summary>
    private int _卡顿计数, _总帧数, _卡顿帧数;
    private float _最大帧时间;
    private float _统计开始时间;

    /// <summary>
    /// Counts the FixedUpdate calls since the last Update. There may be zero or several per frame,
    /// and Update resets the count.
    /// </summary>
    private int _fixedUpdate次数 = 0;
    private float _fixedUpdate开始时间 = 0f;
    /// <summary>
    /// The Mono snapshots at the first FixedUpdate, at Update start and at LateUpdate are each
    /// either a live Profiler read or the previous snapshot reused.
    /// </summary>
    private long _fuStartMono = 0;
    private long _updateStartMono = 0;
    private long _lateUpdateEndMono = 0;
    private float _updateEndTime = 0f;
    private float _lateUpdateEndTime = 0f;
    /// <summary>
    /// Set by the first FixedUpdate after an Update and cleared by Update, so it tells whether
    /// _fuStartMono belongs to the current frame.
    /// </summary>
    private bool _本帧已记录FU;

    /// <summary>
    /// These summary accumulators hold peaks since the last summary, and 刷新卡顿摘要 resets them.
    /// </summary>
    private float _上次摘要写入时间;
    private float _上次明细写入时间;
    private int _摘要卡顿帧数;
    private float _摘要最大帧时间;
    private long _摘要最大Mono增量字节;
    private int _摘要最大敌人数;
    private int _摘要最大子弹数;

    private readonly StringBuilder _日志缓存 = new StringBuilder(1024);
    private string _日志路径;
    private float _下次内存采样时间 = 0f;
    /// <summary>
    /// Set in Update. LateUpdate reads it in the same frame, while FixedUpdate reads it at the
    /// start of the next frame.
    /// </summary>
    private bool _本帧使用实时内存采样 = false;
    private 玩家帧日志写入器 _文件写入器;
    /// <summary>
    /// Limits the status snapshot and the save-completion check to once per second.
    /// </summary>
    private float _下次状态采样时间;
    /// <summary>
    /// The sentinel makes the first check log a save whenever 存档.最近保存完成时间 holds any other value.
    /// </summary>
    private float _已记录保存完成时间 = -999f;

    private static bool 允许自动创建诊断器()
    {
        return 允许自动创建;
    }

    /// <summary>
    /// Runs once after the first scene loads. The created object is marked DontDestroyOnLoad so it
    /// survives scene changes.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
    private static void 自动创建()
    {
        if (!允许自动创建诊断器())
        {
            return;
        }

        // Avoids a second instance when a scene already contains one.
        if (FindObjectOfType<帧分析器>() != null)
        {
            return;
        }

        string 开关路径 = Path.Combine(Application.persistentDataPath, 开关文件名);
        if (!File.Exists(开关路径))
        {
            return;
        }
        GameObject 初始化者 = new GameObject("帧分析器");
        DontDestroyOnLoad(初始化者);
        初始化者.AddComponent<帧分析器>();
    }

    /// <summary>
    /// Repeats the switch check because an instance placed in a scene never passes through 自动创建.
    /// Setting enabled to false stops its Update, FixedUpdate and LateUpdate.
    /// </summary>
    void Start()
    {
        string 开关路径 = Path.Combine(Application.persistentDataPath, 开关文件名);
        if (!File.Exists(开关路径))
        {
            enabled = false;
            return;
        }

        _上帧时间 = Time.realtimeSinceStartup;
        _上次GC0 = System.GC.CollectionCount(0);
        _上次GC1 = System.GC.CollectionCount(1);
        _上次GC2 = System.GC.CollectionCount(2);
        _上次MonoUsed = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong();
        _统计开始时间 = Time.realtimeSinceStartup;
        _上次摘要写入时间 = _统计开始时间;
        // The negative start lets the first severe hitch pass the cooldown check.
        _上次明细写入时间 = -999f;
        // Seeds the LateUpdate snapshot so the first hitch's render delta is not measured against
        // zero.
        _lateUpdateEndMono = _上次MonoUsed;
        _下次内存采样时间 = 0f;

        初始化日志文件();
    }

    void FixedUpdate()
    {
        // Only the first call of a frame records the time and memory. Later calls just increase
        // the count.
        if (_fixedUpdate次数 == 0)
        {
            _fixedUpdate开始时间 = Time.realtimeSinceStartup;
            _fuStartMono = _本帧使用实时内存采样
                ? UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong()
                : _上次MonoUsed;
            _本帧已记录FU = true;
        }
        _fixedUpdate次数++;
    }

    void Update()
    {
        // The heartbeat on each frame keeps the writer's watchdog quiet. A main-thread stall of 5
        // s or more produces a NO-HEARTBEAT line.
        _文件写入器?.心跳();
        float 现在 = Time.realtimeSinceStartup;
        if (_文件写入器 != null && 现在 >= _下次状态采样时间)
        {
            _下次状态采样时间 = 现在 + 1f;
            string 状态 = 获取现场状态();
            _文件写入器.更新现场(状态);
            // A new completion timestamp means a save finished since the last check. For example,
            // a timestamp of 12.0 read at 13.4 logs age=1.4s.
            if (存档.最近保存完成时间 != _已记录保存完成时间)
            {
                _已记录保存完成时间 = 存档.最近保存完成时间;
                写入文本($"[SAVE-COMPLETE] costMs={存档.最近保存耗时毫秒:F1} age={现在 - _已记录保存完成时间:F1}s {状态}");
            }
        }
        // For example, a previous Update at 10.000 s and now at 10.075 s give 75 ms, which is
        // above 50 and counts as a hitch.
        float 帧时间ms = (现在 - _上帧时间) * 1000f;
        _上帧时间 = 现在;
        bool 预计卡顿 = 帧时间ms > 卡顿阈值ms;
        // Live Profiler reads happen on hitch frames and otherwise at most once per interval,
        // floored at 0.2 s. Frames without a read reuse the last value, so their memory deltas
        // come out as 0.
        bool 需要实时内存采样 = 预计卡顿 || 现在 >= _下次内存采样时间;
        _本帧使用实时内存采样 = 需要实时内存采样;
        if (需要实时内存采样)
        {
            _updateStartMono = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong();
            _下次内存采样时间 = 现在 + Mathf.Max(0.2f, 内存采样间隔秒);
        }
        else
        {
            _updateStartMono = _上次MonoUsed;
        }
        _总帧数++;
        if (帧时间ms > _最大帧时间) _最大帧时间 = 帧时间ms;

        int 当前GC0 = System.GC.CollectionCount(0);
        int 当前GC1 = System.GC.CollectionCount(1);
        int 当前GC2 = System.GC.CollectionCount(2);

        if (预计卡顿)
        {
            _卡顿计数++;
            _卡顿帧数++;

            int d0 = 当前GC0 - _上次GC0;
            int d1 = 当前GC1 - _上次GC1;
            int d2 = 当前GC2 - _上次GC2;

            long 渲染阶段 = 0;
            long FU阶段 = 0;
            // With FixedUpdate this frame, allocation splits into LateUpdate-to-FixedUpdate and
            // FixedUpdate-to-Update parts. Otherwise it is all charged to the render part.
            // Dividing by 1 MiB truncates toward zero, so 1.9 MB reads as 1, and a GC can make the
            // result negative.
            if (_本帧已记录FU)
            {
                渲染阶段 = (_fuStartMono - _lateUpdateEndMono) / (1024 * 1024);
                FU阶段 = (_updateStartMono - _fuStartMono) / (1024 * 1024);
            }
            else
            {
                渲染阶段 = (_updateStartMono - _lateUpdateEndMono) / (1024 * 1024);
            }

            // The byte value is kept unrounded for the summary's maximum. The MB values are only
            // used in the detail line.
            long 总deltaBytes = _updateStartMono - _上次MonoUsed;
            long 总deltaMB = 总deltaBytes / (1024 * 1024);
            long monoUsedMB = _updateStartMono / (1024 * 1024);

            // Milliseconds from the first FixedUpdate to this Update, or 0 when no FixedUpdate ran
            // this frame.
            float 物理帧耗时 = _fixedUpdate次数 > 0 && _fixedUpdate开始时间 > 0f
                ? (现在 - _fixedUpdate开始时间) * 1000f
                : 0f;

            // Both timestamps come from the previous frame, because this frame's LateUpdate has
            // not run yet.
            float 渲染阶段耗时 = _lateUpdateEndTime > 0f && _updateEndTime > 0f
                ? (_lateUpdateEndTime - _updateEndTime) * 1000f
                : 0f;

            int enemyCount = 0;
            int bulletCount = 0;
            if (层级.Instance != null)
            {
                if (层级.Instance.敌人层 != null) enemyCount = 层级.Instance.敌人层.childCount;
                if (层级.Instance.子弹层 != null) bulletCount = 层级.Instance.子弹层.childCount;
            }

            // The summary counts every hitch, while the detail line is further filtered by the
            // severe threshold and the cooldown.
            记录卡顿摘要(帧时间ms, 总deltaBytes, enemyCount, bulletCount);
            尝试写入卡顿明细(现在, 帧时间ms, 物理帧耗时, _fixedUpdate次数, d0, d1, d2, 总deltaMB, 渲染阶段, FU阶段, monoUsedMB, enemyCount, bulletCount, 渲染阶段耗时);
        }

        _上次GC0 = 当前GC0;
        _上次GC1 = 当前GC1;
        _上次GC2 = 当前GC2;
        // From here on, this Update's snapshot is the baseline for the next frame's total delta.
        _上次MonoUsed = _updateStartMono;
        _fixedUpdate次数 = 0;
        _本帧已记录FU = false;
        _updateEndTime = Time.realtimeSinceStartup;

        // This 30-second window is fixed and independent of 摘要间隔秒. For example, 1800 frames with
        // 36 hitches log 2.0%.
        if (现在 - _统计开始时间 > 30f)
        {
            float 卡顿率 = _总帧数 > 0 ? (float)_卡顿帧数 / _总帧数 * 100f : 0f;
            if (写入文件日志)
            {
                写入文本(
                        $"[FRAME-WINDOW] scene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} total={_总帧数} hitch={_卡顿帧数}({卡顿率:F1}%) " +
                        $"max={_最大帧时间:F1}ms mono={UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong() / 1024L / 1024L}MB heap={UnityEngine.Profiling.Profiler.GetMonoHeapSizeLong() / 1024L / 1024L}MB");
            }
            _总帧数 = 0;
            _卡顿帧数 = 0;
            _最大帧时间 = 0;
            _统计开始时间 = 现在;
        }

        // The summary interval is floored at 5 s whatever the field is set to.
        if (写入文件日志 && 现在 - _上次摘要写入时间 >= Mathf.Max(5f, 摘要间隔秒))
        {
            刷新卡顿摘要(现在);
        }
    }

    void LateUpdate()
    {
        // Gives the next frame's render delta its starting point.
        _lateUpdateEndMono = _本帧使用实时内存采样
            ? UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong()
            : _updateStartMono;
        _lateUpdateEndTime = Time.realtimeSinceStartup;
    }

    void OnApplicationQuit()
    {
        if (写入文件日志)
        {
            // Forcing writes a summary even when it has no hitches. The writer is then disposed,
            // which lets its thread drain the queued lines.
            刷新卡顿摘要(Time.realtimeSinceStartup, true);
            写入文本("[HITCH-END] quit");
        }
        停止文件日志();
    }

    /// <summary>
    /// _日志路径 is assigned only here. 写入文本 drops text while the path is empty, so a failed start
    /// silences all logging.
    /// </summary>
    private void 初始化日志文件()
    {
        if (!写入文件日志) return;
        try
        {
            _日志路径 = Path.Combine(Application.persistentDataPath, "player-hitch.log");
            // The callback lets the worker thread report the save flag in watchdog lines without
            // touching this component.
            _文件写入器 = new 玩家帧日志写入器(_日志路径, () => 存档.运行时正在执行保存);
            _文件写入器.更新现场(获取现场状态());
            _文件写入器.心跳();
            写入文本(
                $"[HITCH-START] utc={System.DateTime.UtcNow:O} version={Application.version} unity={Application.unityVersion} " +
                $"debugBuild={Debug.isDebugBuild} graphics={SystemInfo.graphicsDeviceType} " +
                $"cpuCount={SystemInfo.processorCount} systemMemoryMB={SystemInfo.systemMemorySize} " +
                获取现场状态());
        }
        catch
        {
            停止文件日志();
        }
    }

    /// <summary>
    /// Builds one space-separated key=value line. It is used in detail lines, save lines and the
    /// watchdog's last-known state.
    /// </summary>
    private string 获取现场状态()
    {
            int enemyCount = 0;
            int bulletCount = 0;
            if (层级.Instance != null)
            {
                if (层级.Instance.敌人层 != null) enemyCount = 层级.Instance.敌人层.childCount;
                if (层级.Instance.子弹层 != null) bulletCount = 层级.Instance.子弹层.childCount;
            }
        return $"scene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} " +
               $"timeScale={Time.timeScale:F3} " +
               $"speed={控件.游戏速度控制.当前倍率} fixedDt={Time.fixedDeltaTime:F4} maxDt={Time.maximumDeltaTime:F4} " +
               $"effectsHidden={设置UI.特效已屏蔽} focused={Application.isFocused} " +
               $"runInBackground={Application.runInBackground} targetFps={Application.targetFrameRate} vsync={QualitySettings.vSyncCount} " +
               $"enemyLayerChildren={enemyCount} bulletLayerChildren={bulletCount}";
    }
    private void OnApplicationFocus(bool focus)
    {
        _文件写入器?.记录($"[FOCUS] focused={focus}");
    }
    private void OnDisable()
    {
        // Pausing stops watchdog warnings while the component is disabled. 设置暂停 also refreshes the
        // heartbeat.
        _文件写入器?.设置暂停(true);
    }
    private void OnEnable()
    {
        _文件写入器?.设置暂停(false);
    }
    private void OnDestroy()
    {
        停止文件日志();
    }
    /// <summary>
    /// The null-conditional call and the cleared field let this run more than once, from
    /// OnApplicationQuit, OnDestroy or a failed start.
    /// </summary>
    private void 停止文件日志()
    {
        _文件写入器?.Dispose();
        _文件写入器 = null;
    }

    private void 记录卡顿摘要(float 帧时间ms, long monoDeltaBytes, int 敌人数, int 子弹数)
    {
        _摘要卡顿帧数++;
        if (帧时间ms > _摘要最大帧时间) _摘要最大帧时间 = 帧时间ms;
        if (monoDeltaBytes > _摘要最大Mono增量字节) _摘要最大Mono增量字节 = monoDeltaBytes;
        if (敌人数 > _摘要最大敌人数) _摘要最大敌人数 = 敌人数;
        if (子弹数 > _摘要最大子弹数) _摘要最大子弹数 = 子弹数;
    }

    /// <summary>
    /// A detail line needs a frame at or above the severe threshold and a gap of at least max(0.5,
    /// 明细冷却秒) since the last one. With a 2 s cooldown, a 130 ms frame at t=10 is written and a 150
    /// ms frame at t=11 is dropped.
    /// </summary>
    private void 尝试写入卡顿明细(
        float 当前时间,
        float 帧时间ms,
        float 物理ms,
        int fixedUpdate次数,
        int deltaGC0,
        int deltaGC1,
        int deltaGC2,
        long 总deltaMB,
        long 渲染阶段MB,
        long FU阶段MB,
        long monoUsedMB,
        int 敌人数,
        int 子弹数,
        float 上帧LateUpdatems)
    {
        if (!写入文件日志) return;
        if (帧时间ms < 严重卡顿阈值ms) return;
        if (当前时间 - _上次明细写入时间 < Mathf.Max(0.5f, 明细冷却秒)) return;

        _上次明细写入时间 = 当前时间;
        写入文本(
            $"[HITCH-DETAIL] scene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} frame={帧时间ms:F1}ms " +
            $"fixedWindow={物理ms:F1}ms fu={fixedUpdate次数} earlyUpdateToLateWindowPrev={上帧LateUpdatems:F1}ms " +
            $"gc=+{deltaGC0}/{deltaGC1}/{deltaGC2} mono={monoUsedMB}MB delta={总deltaMB}MB renderDelta={渲染阶段MB}MB fuDelta={FU阶段MB}MB " +
            $"enemy={敌人数} bullet={子弹数} " +
            $"saving={(存档.运行时正在执行保存 ? 1 : 0)} saveCostMs={存档.最近保存耗时毫秒:F1} saveAge={当前时间 - 存档.最近保存完成时间:F1}s {获取现场状态()}");
    }

    private void 刷新卡顿摘要(float 当前时间, bool 强制 = false)
    {
        if (!写入文件日志) return;
        // With no hitches, this only moves the interval start forward, so empty intervals write
        // nothing.
        if (!强制 && _摘要卡顿帧数 <= 0)
        {
            _上次摘要写入时间 = 当前时间;
            return;
        }

        _日志缓存.Clear();
        _日志缓存.Append("[HITCH-SUMMARY] ");
        _日志缓存.Append("scene=").Append(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        _日志缓存.Append(" interval=")
            .Append((当前时间 - _上次摘要写入时间).ToString("F1"))
            .Append("s");
        _日志缓存.Append(" count=").Append(_摘要卡顿帧数);
        _日志缓存.Append(" max=").Append(_摘要最大帧时间.ToString("F1")).Append("ms");
        // Converts bytes to MB with two decimals. For example, 3,145,728 bytes prints as 3.00MB.
        _日志缓存.Append(" monoDeltaMax=")
            .Append((_摘要最大Mono增量字节 / 1024f / 1024f).ToString("F2"))
            .Append("MB");
        _日志缓存.Append(" enemyMax=").Append(_摘要最大敌人数);
        _日志缓存.Append(" bulletMax=").Append(_摘要最大子弹数);

        写入文本(_日志缓存.ToString());

        _摘要卡顿帧数 = 0;
        _摘要最大帧时间 = 0;
        _摘要最大Mono增量字节 = 0;
        _摘要最大敌人数 = 0;
        _摘要最大子弹数 = 0;
        _上次摘要写入时间 = 当前时间;
    }

    private void 写入文本(string text)
    {
        if (!写入文件日志 || string.IsNullOrEmpty(_日志路径)) return;
        _文件写入器?.记录(text);
    }
}

/// <summary>
/// A single background thread moves lines from a bounded queue into an append-only file. It also
/// watches the main-thread heartbeat.
/// </summary>
internal sealed class 玩家帧日志写入器 : System.IDisposable
{
    /// <summary>
    /// When the queue is full, the oldest line is dropped to make room.
    /// </summary>
    private const int 最大队列条数 = 128;
    private const long 文件上限字节 = 2L * 1024L * 1024L;
    private readonly string _路径;
    private readonly System.Func<bool> _读取保存标记;
    private readonly System.Threading.Thread _线程;
    private readonly System.Collections.Generic.Queue<string> _队列 = new System.Collections.Generic.Queue<string>();
    private readonly object _队列锁 = new object();
    private readonly System.Threading.AutoResetEvent _唤醒 = new System.Threading.AutoResetEvent(false);
    private volatile bool _停止;
    private volatile bool _暂停;
    /// <summary>
    /// Only the worker thread touches this. After any IO failure it stays set and every later write
    /// is skipped.
    /// </summary>
    private bool _已停止写入;
    /// <summary>
    /// Holds Stopwatch ticks. Interlocked is used because the main thread writes it and the worker
    /// reads it.
    /// </summary>
    private long _最近心跳 = System.Diagnostics.Stopwatch.GetTimestamp();
    private string _现场 = "snapshot=unavailable";

    internal 玩家帧日志写入器(string 路径, System.Func<bool> 读取保存标记)
    {
        _路径 = 路径;
        _读取保存标记 = 读取保存标记;
        // A background thread does not keep the process alive at exit.
        _线程 = new System.Threading.Thread(工作循环) { IsBackground = true, Name = "PlayerHitchLog" };
        _线程.Start();
    }

    internal void 心跳()
    {
        System.Threading.Interlocked.Exchange(ref _最近心跳, System.Diagnostics.Stopwatch.GetTimestamp());
    }

    internal void 更新现场(string 现场)
    {
        System.Threading.Volatile.Write(ref _现场, 现场);
    }

    internal void 设置暂停(bool 暂停)
    {
        心跳();
        _暂停 = 暂停;
    }

    /// <summary>
    /// Lines are dropped once stopping has begun. Text is cut to 4096 characters, and the UTC stamp
    /// records the enqueue time, not the write time.
    /// </summary>
    internal void 记录(string 文本)
    {
        lock (_队列锁)
        {
            if (_停止) return;
            if (_队列.Count >= 最大队列条数) _队列.Dequeue();
            if (文本.Length > 4096) 文本 = 文本.Substring(0, 4096);
            _队列.Enqueue($"utc={System.DateTime.UtcNow:O} {文本}");
            _唤醒.Set();
        }
    }

    private void 工作循环()
    {
        double 上次主线程警告 = -999;
        try
        {
            while (true)
            {
                // The 250 ms timeout lets the watchdog check at least four times per second even
                // without log lines.
                _唤醒.WaitOne(250);
                string 取出;
                bool 停止;
                lock (_队列锁)
                {
                    取出 = _队列.Count > 0 ? _队列.Dequeue() : null;
                    // The loop ends only when a stop is requested and the queue is empty, so
                    // Dispose drains pending lines first. It takes one line per pass and
                    // re-signals while more remain.
                    停止 = _停止 && _队列.Count == 0;
                    if (_队列.Count > 0) _唤醒.Set();
                }
                if (取出 != null) 写入磁盘(取出);
                if (停止) break;
                double 现在 = (double)System.Diagnostics.Stopwatch.GetTimestamp() /
                              System.Diagnostics.Stopwatch.Frequency;
                double 主线程间隔 = 现在 - (double)System.Threading.Interlocked.Read(ref _最近心跳) /
                                    System.Diagnostics.Stopwatch.Frequency;
                // A warning needs no pause, a heartbeat gap of 5 s or more, and 10 s since the
                // last warning. It goes straight to disk instead of through the queue.
                if (!_暂停 && 主线程间隔 >= 5.0 && 现在 - 上次主线程警告 >= 10.0)
                {
                    上次主线程警告 = 现在;
                    写入磁盘($"utc={System.DateTime.UtcNow:O} [MAIN-THREAD-NO-HEARTBEAT] gapSeconds={主线程间隔:F1} " +
                        $"saving={(_读取保存标记() ? 1 : 0)} lastSnapshot=({System.Threading.Volatile.Read(ref _现场)})");
                }
            }
        }
        catch { }
        finally
        {
            // After the loop ends, this marks the writer stopped. 记录 then returns before touching
            // the disposed event.
            lock (_队列锁) { _停止 = true; _队列.Clear(); _唤醒.Dispose(); }
        }
    }

    private void 写入磁盘(string 文本)
    {
        if (_已停止写入) return;
        try
        {
            // At 2 MiB the file is renamed to .previous, replacing the older one. Disk use stays
            // near two files' worth.
            if (System.IO.File.Exists(_路径) && new System.IO.FileInfo(_路径).Length >= 文件上限字节)
            {
                string 上一份 = _路径 + ".previous";
                if (System.IO.File.Exists(上一份)) System.IO.File.Delete(上一份);
                System.IO.File.Move(_路径, 上一份);
            }
            System.IO.File.AppendAllText(_路径, 文本 + System.Environment.NewLine,
                System.Text.Encoding.UTF8);
        }
        catch { _已停止写入 = true; }
    }

    /// <summary>
    /// Only signals the worker and returns without waiting for the thread to finish.
    /// </summary>
    public void Dispose()
    {
        lock (_队列锁)
        {
            if (_停止) return;
            _停止 = true;
            _唤醒.Set();
        }
    }
}
