/*
 * Keeps this game's own Win32 window on a real monitor and moves it between the rectangles that
 * EnumDisplayMonitors reports. Start caches the monitor rectangles, clamps the saved screen index
 * and, after a delay, applies it. The button steps to the next monitor, and the public 检测显示器变化
 * compares a string fingerprint of the rectangles and the window centre to decide when to place
 * the window again. Every move goes through 安全移动窗口到显示器: in borderless transparent mode it hands
 * off to a coroutine that goes windowed, moves, resizes and restores the style, and otherwise it
 * calls SetWindowPos directly. The chosen index is written to both the settings object and the
 * system save, and failures fall back to the first monitor with a positive size, then to (0,0).
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using TMPro;
using System.Collections.Generic;
using I2.Loc;
using DG.Tweening;

/// <summary>
/// Makes Unity add a Button when none exists, so the GetComponent&lt;Button&gt; call in Start finds
/// one.
/// </summary>
[RequireComponent(typeof(Button))]
public class WindowsScreenSwitcher : MonoBehaviour
{
    /// <summary>
    /// 切屏诊断开关。
    /// </summary>
    private const bool 输出切屏诊断日志 = true;

    #region Windows API
    // 窗口位置标志
    private const uint SWP_SHOWWINDOW = 0x0040;
    /// <summary>
    /// Makes Windows recompute the window frame during the move, so a border style change made by
    /// 恢复透明样式 shows together with the new position.
    /// </summary>
    private const uint SWP_FRAMECHANGED = 0x0020;

    /// <summary>
    /// Neither SWP_NOMOVE nor SWP_NOSIZE is ever passed, so every call here sets both position and
    /// size.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    private static extern bool SetWindowPos(
        System.IntPtr hWnd,
        System.IntPtr hWndInsertAfter,
        int X,
        int Y,
        int cx,
        int cy,
        uint uFlags);

    // 获取当前窗口句柄
    [DllImport("user32.dll")]
    private static extern System.IntPtr GetActiveWindow();

    // 通过窗口标题获取句柄
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

    // 显示器信息结构
    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        /// <summary>
        /// Coordinates are in the virtual screen space; width is right minus left and height is
        /// bottom minus top everywhere in this class.
        /// </summary>
        public int left;
        public int top;
        public int right;
        public int bottom;

        // 实现ToString方法，用于哈希计算
        public override string ToString()
        {
            // This comma-joined form is what the configuration fingerprint is built from, so
            // changing the format changes every fingerprint comparison.
            return $"{left},{top},{right},{bottom}";
        }

        // 实现GetHashCode方法，确保RECT可用于哈希比较
        public override bool Equals(object obj)
        {
            // A null or non-RECT argument returns false.
            if (!(obj is RECT))
            {
                return false;
            }
            RECT other = (RECT)obj;
            return left == other.left && top == other.top &&
                   right == other.right && bottom == other.bottom;
        }

        public override int GetHashCode()
        {
            // XOR keeps equal rectangles hashing equal, matching Equals; different rectangles can
            // share a hash, for example when left and top are swapped.
            return left.GetHashCode() ^ top.GetHashCode() ^
                   right.GetHashCode() ^ bottom.GetHashCode();
        }
    }

    // 枚举显示器回调
    private delegate bool MonitorEnumProc(
        System.IntPtr hMonitor,
        System.IntPtr hdcMonitor,
        ref RECT lprcMonitor,
        System.IntPtr dwData);

    // 枚举显示器函数
    [DllImport("user32.dll")]
    private static extern bool EnumDisplayMonitors(
        System.IntPtr hdc,
        System.IntPtr lprcClip,
        MonitorEnumProc lpfnEnum,
        System.IntPtr dwData);

    // 获取窗口矩形信息
    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(System.IntPtr hWnd, out RECT lpRect);


    // 获取窗口所属进程ID
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(System.IntPtr hWnd, out uint lpdwProcessId);

    // 窗口可见性检测
    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(System.IntPtr hWnd);
    #endregion

    private Button switchButton;
    /// <summary>
    /// Last index placed or requested; 记录当前屏幕序号 keeps it in step with 设置.当前屏幕序号 and the save's
    /// 当前屏幕序号.
    /// </summary>
    private int currentDisplayIndex;
    /// <summary>
    /// Cached monitor rectangles in enumeration order; GetDisplayInfo replaces the cache only when
    /// at least one entry has a positive size, so it can be stale but is never replaced by empty
    /// data.
    /// </summary>
    private RECT[] displayRects;
    /// <summary>
    /// Each rectangle's ToString followed by "|", for example "0,0,1920,1080|1920,0,3840,1080|" for
    /// two side-by-side monitors.
    /// </summary>
    private string 上次显示器配置Hash = ""; // 用于检测显示器配置变化
    public 设置UI 设置; // 从本地设置读取当前屏幕编号
    // 记录上次显示器状态以检测热插拔
    private int 上次显示器数量;
    /// <summary>
    /// Counts consecutive windowed-mode checks in which the window centre was on no monitor; it is
    /// reset as soon as the window is back on screen or after it has been moved.
    /// </summary>
    private int 窗口模式出屏计数; // 连续探测轮数，瞬时异常不搬窗口
    private const int 窗口模式出屏确认轮数 = 2;
    // 透明切屏移动期间禁止重复探测/修正。
    private bool _正在透明切屏;
    /// <summary>
    /// True only inside 停止切屏协程(true) around its StopCoroutine call; the coroutine's finally block
    /// reads it to skip its final re-check.
    /// </summary>
    private bool _切屏协程被替换;
    private Coroutine _切屏协程;
    /// <summary>
    /// StopCoroutine must be called on the MonoBehaviour that started the coroutine, so the host is
    /// stored and cleared together with the handle.
    /// </summary>
    private MonoBehaviour _切屏协程宿主;

    void Start()
    {
        // SwitchToNextDisplay is registered as the click handler, and OnDestroy removes it again.
        switchButton = GetComponent<Button>();
        switchButton.onClick.AddListener(SwitchToNextDisplay);

        // 初始化时自动检测显示器
        GetDisplayInfo();

        // 从存档系统的 GameSave 中读取当前屏幕编号
        if (设置 != null && 设置.存档 != null && 设置.存档.系统存档 != null)
        {
            // The saved index is clamped only when monitor data exists; for example, a saved 2
            // with two monitors becomes 0. When displayRects is still null, the value is kept as
            // read.
            int 读取到的屏幕 = 设置.存档.系统存档.当前屏幕序号;
            if (displayRects != null)
            {
                if (读取到的屏幕 < 0 || 读取到的屏幕 >= displayRects.Length)
                {
                    读取到的屏幕 = 0; // 越界回退到主屏
                }
            }
            // This also writes the clamped value back into the save, so an out-of-range saved
            // index is replaced by 0 here.
            记录当前屏幕序号(读取到的屏幕);
        }

        // 如果只有一个显示器或没有多显示器，禁用切换按钮
        if (displayRects == null || displayRects.Length <= 1)
        {
            DisableButtonIfSingleDisplay();
        }
        else
        {
            // The fingerprint below is recorded after enumeration, so the first 检测显示器变化 call
            // starts from the same monitor set and does not report a change.
            UpdateButtonText();
        }

        // 记录初始显示器状态
        更新显示器状态记录();

        // 延迟执行窗口位置校正
        StartCoroutine(延迟校正窗口位置());
    }

    // 延迟执行窗口位置校正，确保系统数据和UI都已准备就绪
    private System.Collections.IEnumerator 延迟校正窗口位置()
    {
        // 等待1秒，确保系统数据和UI都已加载完成
        yield return new WaitForSeconds(1f);

        // 等待设置对象和系统存档数据准备就绪
        float 等待计时 = 0f;
        // Polls every 0.1 s and gives up after about 2 s; it then carries on even if the data is
        // still missing, and 应用存档屏幕位置 then uses index 0.
        while ((设置 == null || 设置.存档 == null || 设置.存档.系统存档 == null) && 等待计时 < 2f)
        {
            // 2秒超时保护
            等待计时 += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }

        // While the protection check reports true, this correction is skipped, and this coroutine
        // does not retry it later.
        if (存档.处于读档后性能保护期(8f))
        {
            yield break;
        }

        // 窗口模式由 Windows 直接记住窗口自己的矩形位置；启动阶段不再读存档屏幕编号搬窗口。
        if (设置 != null && 设置.是窗口模式)
        {
            yield break;
        }

        // 正在透明切屏时不重复处理。
        if (_正在透明切屏)
        {
            yield break;
        }
            // Reached only in borderless mode or when 设置 is null.
            应用存档屏幕位置();
    }

    /// <summary>
    /// 根据存档数据应用屏幕位置
    /// </summary>
    public void 应用存档屏幕位置()
    {
        // Uses the saved index, or 0 when the settings or the save data are missing.
        int 脱监控 = (设置 != null && 设置.存档 != null && 设置.存档.系统存档 != null)
            ? 设置.存档.系统存档.当前屏幕序号
            : 0;

        // 校验屏幕序号 enumerates the monitors again and returns the requested index if it has a size,
        // otherwise the first sized monitor, or -1 when there is none, in which case the window is
        // left where it is.
        int 安全坐标 = 校验屏幕序号(脱监控);
        if (安全坐标 < 0)
        {
            return;
        }

        安全移动窗口到显示器(安全坐标);
    }

    /// <summary>
    /// 透明切屏流水线的公共状态入口。
    /// </summary>
    public bool 正在切换屏幕 => _正在透明切屏;

    // 更新显示器状态记录
    private void 更新显示器状态记录()
    {
        // Stores the count and fingerprint of the current cache as the baseline for the next
        // 检测显示器变化 comparison; with no data, both are reset to 0 and an empty string.
        if (displayRects != null)
        {
            上次显示器数量 = displayRects.Length;
            上次显示器配置Hash = "";
            foreach (var r in displayRects)
            {
                上次显示器配置Hash += r.ToString() + "|";
            }
        }
        else
        {
            上次显示器数量 = 0;
            上次显示器配置Hash = "";
        }
    }

    // 检测显示器变化（激进模式：只要有变化立刻重置）
    public void 检测显示器变化()
    {
        // Errors are logged and swallowed, so a failed check never reaches the caller.
        try
        {
            //这里不检测
            if (_正在透明切屏)
            {
                return;
            }

            // The baseline is still refreshed here, so monitor changes made during the protection
            // period are absorbed and not acted on once it ends.
            if (存档.处于读档后性能保护期(8f))
            {
                更新显示器状态记录();
                return;
            }

            // 窗口模式直接读取真实窗口矩形；用户拖到第二显示器属于有效位置，不能清成主屏幕。
            if (设置 != null && 设置.是窗口模式)
            {
                // Windowed mode skips the fingerprint comparison and only tests the window centre;
                // refreshing the baseline keeps a later switch to borderless from seeing an old
                // change.
                GetDisplayInfo();
                更新显示器状态记录();
                if (窗口中心在屏幕内())
                {
                    窗口模式出屏计数 = 0;
                    return;
                }

                // Two consecutive off-screen results are needed: the first call raises the count
                // to 1 and only warns, and the second reaches 2 and moves the window.
                窗口模式出屏计数++;
                if (窗口模式出屏计数 < 窗口模式出屏确认轮数)
                {
                    Debug.LogWarning($"[显示器检测] 窗口模式窗口疑似出屏({窗口模式出屏计数}/{窗口模式出屏确认轮数})，下轮确认后再处理");
                    return;
                }

                窗口模式出屏计数 = 0;
                Debug.LogWarning("[显示器检测] 窗口模式窗口确认出屏，搬回默认屏幕");
                // Passing -1 never matches a monitor, so the first monitor with a positive size is
                // returned.
                int 可用屏幕 = 校验屏幕序号(-1);
                if (可用屏幕 < 0)
                {
                    可用屏幕 = 0;
                }

                记录当前屏幕序号(可用屏幕);
                安全移动窗口到显示器(可用屏幕);
                return;
            }

            // 获取当前显示器信息
            GetDisplayInfo();

            // --- 计算当前状态指纹 ---
            int 当前显示器数量 = displayRects != null ? displayRects.Length : 0;
            // Built in the same format as 更新显示器状态记录, so a change in monitor order or in any
            // coordinate counts as a configuration change.
            string 当前配置Hash = "";
            if (displayRects != null)
            {
                foreach (var r in displayRects)
                {
                    当前配置Hash += r.ToString() + "|";
                }
            }

            // --- 激进检测 ---
            // 条件1：显示器数量变了
            // 条件2：显示器列表（顺序或数值）变了
            bool 显示器配置已变化 = (当前显示器数量 != 上次显示器数量 || 当前配置Hash != 上次显示器配置Hash);

            // 条件3：窗口位置依然异常（比如拔线了，它既不在A也不在B...）
            bool 窗口位置异常 = false;
            {
                // Tests against the rectangles just refreshed; an unreadable or hidden window
                // counts as on screen, so it never triggers a reset.
                if (!窗口中心在屏幕内())
                {
                    Debug.LogWarning("[显示器检测] 窗口位置异常(中心点不在任何屏幕内)，准备强制重置");
                    窗口位置异常 = true;
                }
            }

            // 只要【配置变化】或者【位置异常】，立刻校正
            if (显示器配置已变化 || 窗口位置异常)
            {
                if (显示器配置已变化) Debug.Log($"[显示器检测] 显示器配置变化: {上次显示器数量}->{当前显示器数量} (Hash变动)");

                // 1. 更新记录
                更新显示器状态记录();

                // 2. 执行逻辑处理
                if (设置 != null && 设置.存档 != null && 设置.存档.系统存档 != null)
                {
                    // Only this branch moves the window; without settings or save data, only the
                    // baseline and the button state are updated. The saved index is checked here,
                    // not currentDisplayIndex.
                    int 当前配置的显示器 = 设置.存档.系统存档.当前屏幕序号;
                    bool 需要全动强制重置 = false;

                    // 检查是否本来就完蛋了（比如拔线了，导致越界）
                    if (displayRects == null || displayRects.Length == 0)
                    {
                        需要全动强制重置 = true;
                    }
                    else if (当前配置的显示器 >= displayRects.Length || 当前配置的显示器 < 0)
                    {
                        Debug.LogWarning($"[显示器检测] 索引 {当前配置的显示器} 越界，重置为主屏");
                        需要全动强制重置 = true;
                    }

                    // 如果索引没坏，但有变化或位置异常，依然要校正位置
                    if (需要全动强制重置 || 窗口位置异常)
                    {
                        // An out-of-range index is replaced by the first sized monitor, while a
                        // valid index with a misplaced window is reused as it is. For example,
                        // with a saved index of 1 and one monitor left after unplugging, 1 >= 1,
                        // so the window is reset to 0.
                        int 安全编号 = 需要全动强制重置 ? 校验屏幕序号(当前配置的显示器) : 当前配置的显示器;
                        if (安全编号 < 0)
                        {
                            安全编号 = 0;
                        }

                        记录当前屏幕序号(安全编号);
                        // In the case where only the configuration changed, the window is moved
                        // again to currentDisplayIndex, not to the saved index.
                        安全移动窗口到显示器(安全编号);
                    }
                    else if (显示器配置已变化)
                    {
                        // 索引没坏但显示器配置变了，强制把窗口挪回原位置确认一遍
                        安全移动窗口到显示器(currentDisplayIndex);
                    }
                }

                // 3. 更新按钮状态
                更新按钮状态();
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[显示器检测] 检测过程出错: {ex.Message}");
        }
    }

    // 更新UI按钮状态（抽取出来的工具函数）
    private void 更新按钮状态()
    {
        // Also re-enables the button when a second monitor appears, because
        // DisableButtonIfSingleDisplay only ever sets interactable to false.
        if (displayRects == null || displayRects.Length <= 1)
        {
            DisableButtonIfSingleDisplay();
            return;
        }

        if (switchButton != null)
            switchButton.interactable = true;

        UpdateButtonText();
    }

    // 记录当前屏幕序号（使用统一的字段）
    private void 记录当前屏幕序号(int displayIndex)
    {
        // The only place the index is stored; nothing is validated here, so callers clamp the
        // value before calling.
        currentDisplayIndex = displayIndex;

        // 同时写回设置与存档，避免后续读取到旧数据
        if (设置 != null)
        {
            设置.当前屏幕序号 = displayIndex;
            if (设置.存档 != null && 设置.存档.系统存档 != null)
            {
                设置.存档.系统存档.当前屏幕序号 = displayIndex;
            }
        }
    }

    /// <summary>
    /// True only when both width and height are positive, so a zero-size rectangle is rejected.
    /// </summary>
    private static bool 显示器尺寸有效(RECT rect)
    {
        // 某些驱动/鼠标信息更新阶段可能返回空矩形，直接拿它做窗口边界会落到 0,0。
        return rect.right - rect.left > 0 && rect.bottom - rect.top > 0;
    }

    // 只检查程序窗口中心是否落在当前显示器集合内。
    private bool 窗口中心在屏幕内()
    {
        // A missing handle, a hidden window or a failed GetWindowRect all return true, so these
        // cases never cause a move.
        System.IntPtr 窗口句柄 = 获取本窗口句柄();
        if (窗口句柄 == System.IntPtr.Zero)
        {
            return true;
        }

        if (!IsWindowVisible(窗口句柄))
        {
            return true;
        }

        RECT 窗口矩形;
        if (!GetWindowRect(窗口句柄, out 窗口矩形))
        {
            return true;
        }

        // Integer midpoint: a window from (1900,0) to (2500,600) has its centre at (2200,300),
        // which falls on a monitor spanning x 1920 to 3840. Edges are inclusive, so a centre on a
        // shared border matches both monitors.
        int 中心X = (窗口矩形.left + 窗口矩形.right) / 2;
        int 中心Y = (窗口矩形.top + 窗口矩形.bottom) / 2;

        // --- 性能优化 ---
        // 直接使用缓存的 displayRects 判断窗口是否在屏幕内，
        // 不重复枚举显示器，消除检查到移动之间的时间窗口。
        if (displayRects != null)
        {
            foreach (RECT 屏幕 in displayRects)
            {
                // 计算窗口中心并判断
                if (中心X >= 屏幕.left && 中心X <= 屏幕.right &&
                    中心Y >= 屏幕.top && 中心Y <= 屏幕.bottom)
                {
                    return true;
                }
            }
        }

        // Also reached when displayRects is null.
        return false;
    }

    // 把存档/运行时序号统一夹紧到当前真实显示器集合内。
    // 异常序号不再调用 SetWindowPos，避免窗口出现在 (0,0) 附近。
    private int 校验屏幕序号(int 期望序号)
    {
        // The cache is refreshed first, so the result is valid for the monitors present at this
        // moment.
        GetDisplayInfo();
        if (displayRects == null || displayRects.Length == 0)
        {
            return -1;
        }

        // For example, with two sized monitors a request for 1 returns 1, while a request for 3
        // falls through to the loop and returns 0.
        if (期望序号 >= 0 && 期望序号 < displayRects.Length && 显示器尺寸有效(displayRects[期望序号]))
        {
            return 期望序号;
        }

        for (int 索引 = 0; 索引 < displayRects.Length; 索引++)
        {
            if (显示器尺寸有效(displayRects[索引]))
            {
                Debug.Log($"[显示器检测] 存档屏幕序号 {期望序号} 无效，回退到默认屏幕 {索引}");
                return 索引;
            }
        }

        return -1;
    }

    // 只接受当前 Unity 进程的窗口句柄，避免 FindWindow/ActiveWindow 误伤外部程序。
    private System.IntPtr 获取本窗口句柄()
    {
        // Tries three sources in order: the process main window, the window titled with
        // productName, and the active window. Each is accepted only if it belongs to this process,
        // and IntPtr.Zero is returned when none does.
        try
        {
            System.IntPtr 进程主窗口句柄 = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (是本进程窗口(进程主窗口句柄))
            {
                return 进程主窗口句柄;
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[显示器检测] MainWindowHandle 失败: {ex.Message}");
        }

        try
        {
            string 窗口名 = Application.productName;
            if (!string.IsNullOrEmpty(窗口名))
            {
                // FindWindow returns the first window with this title, which may belong to another
                // process; 是本进程窗口 rejects it in that case.
                System.IntPtr 标题窗口句柄 = FindWindow(null, 窗口名);
                if (是本进程窗口(标题窗口句柄))
                {
                    return 标题窗口句柄;
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[显示器检测] FindWindow 失败: {ex.Message}");
        }

        System.IntPtr 活动窗口句柄 = GetActiveWindow();
        if (!是本进程窗口(活动窗口句柄))
        {
            return System.IntPtr.Zero;
        }

        return 活动窗口句柄;
    }

    private static bool 是本进程窗口(System.IntPtr hWnd)
    {
        if (hWnd == System.IntPtr.Zero)
        {
            return false;
        }

        uint 窗口进程ID;
        GetWindowThreadProcessId(hWnd, out 窗口进程ID);
        // Only the process id is compared; the returned thread id is ignored.
        return 窗口进程ID == (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
    }

    private bool 当前是透明全屏()
    {
        // A null 设置 counts as not transparent fullscreen, so callers take the direct SetWindowPos
        // path.
        return 设置 != null && !设置.是窗口模式;
    }

    private bool 窗口中心在指定显示器(int displayIndex)
    {
        // Uses the same inclusive midpoint test as 窗口中心在屏幕内 but against one monitor; here every
        // failure returns false, so callers treat the window as not yet placed.
        if (displayRects == null || displayIndex < 0 || displayIndex >= displayRects.Length)
        {
            return false;
        }

        System.IntPtr 窗口句柄 = 获取本窗口句柄();
        if (窗口句柄 == System.IntPtr.Zero)
        {
            return false;
        }

        RECT 窗口矩形;
        if (!GetWindowRect(窗口句柄, out 窗口矩形))
        {
            return false;
        }

        int 中心X = (窗口矩形.left + 窗口矩形.right) / 2;
        int 中心Y = (窗口矩形.top + 窗口矩形.bottom) / 2;
        RECT 目标 = displayRects[displayIndex];
        return 中心X >= 目标.left && 中心X <= 目标.right && 中心Y >= 目标.top && 中心Y <= 目标.bottom;
    }

    private bool 窗口尺寸接近(int width, int height)
    {
        System.IntPtr 窗口句柄 = 获取本窗口句柄();
        RECT 窗口矩形;
        if (窗口句柄 == System.IntPtr.Zero || !GetWindowRect(窗口句柄, out 窗口矩形))
        {
            return false;
        }

        int 当前宽 = 窗口矩形.right - 窗口矩形.left;
        int 当前高 = 窗口矩形.bottom - 窗口矩形.top;
        // Allows 16 pixels in each dimension: a 1920x1080 target accepts a 1912x1080 window but
        // not a 1900x1080 one.
        return Mathf.Abs(当前宽 - width) <= 16 && Mathf.Abs(当前高 - height) <= 16;
    }

    // 透明流水线的首选宿主是 GlobalInput；其次是设置UI，最后是自身。
    private MonoBehaviour 切屏协程宿主()
    {
        // A host must be active and enabled for StartCoroutine to run; null means none qualifies,
        // and the caller then moves the window synchronously.
        if (GlobalInput.Instance != null && GlobalInput.Instance.isActiveAndEnabled)
        {
            return GlobalInput.Instance;
        }
        if (设置 != null && 设置.isActiveAndEnabled)
        {
            return 设置;
        }
        if (isActiveAndEnabled)
        {
            return this;
        }
        return null;
    }

    private void 停止切屏协程(bool 作为替换 = false)
    {
        // The flag is raised before StopCoroutine so that a finally block running during the stop
        // sees the replacement; all fields are reset afterwards, so the flag never stays true.
        if (作为替换)
        {
            _切屏协程被替换 = true;
        }
        if (_切屏协程 != null && _切屏协程宿主 != null)
        {
            _切屏协程宿主.StopCoroutine(_切屏协程);
        }
        _切屏协程 = null;
        _切屏协程宿主 = null;
        // The busy flag is cleared even if the coroutine's finally block did not run, so detection
        // is not blocked from then on.
        _正在透明切屏 = false;
        _切屏协程被替换 = false;
    }

    /// <summary>
    /// 安全地移动窗口到指定显示器
    /// 以后所有关于屏幕尺寸的计算，一律走这里
    /// </summary>
    private void 安全移动窗口到显示器(int displayIndex)
    {
        try
        {
            // Editor下不伸缩也不移动
            if (Application.isEditor)
            {
                // In the editor, only the index is recorded and the editor window is never moved.
                记录当前屏幕序号(displayIndex);
                return;
            }

            // 没有显示器数据时先获取一次
            if (displayRects == null || displayRects.Length == 0)
            {
                GetDisplayInfo();
            }

            // 仍然获取失败，放弃
            if (displayRects == null || displayRects.Length == 0)
            {
                Debug.LogError("[显示器检测] 无法获取显示器信息，无法移动窗口");
                return;
            }

            if (displayIndex < 0 || displayIndex >= displayRects.Length)
            {
                // An out-of-range index becomes 0 here, and 解析目标显示器 may change it again if that
                // monitor has no size.
                displayIndex = 0;
            }

            // 窗口模式限制为 1920x1080 以内，透明模式使用显示器原生尺寸。
            RECT 目标矩形;
            int 宽, 高;
            if (!解析目标显示器(ref displayIndex, out 目标矩形, out 宽, out 高))
            {
                return;
            }

            // 透明全屏切屏走协程流水线。
            if (当前是透明全屏())
            {
                // The rebuild is skipped only when all three hold: the centre is already on the
                // target, Unity is in a non-windowed mode, and the size is within 16 px of the
                // target.
                bool 已在目标显示器 = 窗口中心在指定显示器(displayIndex);
                bool 已经是FullScreenCamera = Screen.fullScreenMode != FullScreenMode.Windowed;
                if (已在目标显示器 && 已经是FullScreenCamera && 窗口尺寸接近(宽, 高))
                {
                    // 已经在当前显示器且模式/尺寸稳定时不二次重建，避免登录后重复闪烁。
                    记录当前屏幕序号(displayIndex);
                    return;
                }

                MonoBehaviour 宿主 = 切屏协程宿主();
                if (宿主 == null)
                {
                    // Without a host, a single synchronous move is done, without the coroutine's
                    // windowed and resolution steps.
                    if (!执行窗口移动(displayIndex, 目标矩形, 宽, 高) || !窗口中心在屏幕内())
                    {
                        回退到默认可显示屏();
                    }
                    return;
                }

                // 多次点击时替换队列里的旧任务，保证最后一次运行时选择生效。
                停止切屏协程(true);
                // The host is stored with the handle so that a later 停止切屏协程 stops the coroutine on
                // the right MonoBehaviour.
                _切屏协程宿主 = 宿主;
                _切屏协程 = 宿主.StartCoroutine(透明模式切屏协程(displayIndex, 目标矩形, 宽, 高));
                return;
            }

            // The windowed path also cancels any running transparent coroutine, so that coroutine
            // cannot later resize the window back to borderless.
            停止切屏协程(true);

            if (窗口中心在指定显示器(displayIndex) && 窗口尺寸接近(宽, 高))
            {
                记录当前屏幕序号(displayIndex);
                return;
            }

            // 执行窗口移动
            // 移动后必须复核窗口确实落在目标显示器；不能只依赖这次 SetWindowPos 成败。
            if (!执行窗口移动(displayIndex, 目标矩形, 宽, 高) || !窗口中心在屏幕内())
            {
                回退到默认可显示屏();
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[显示器检测] 移动窗口时出错: {ex.Message}");
            // Any exception during the move also ends in the fallback.
            回退到默认可显示屏();
        }
    }

    /// <summary>
    /// The ref index may be rewritten to the monitor actually used, and the position is always that
    /// monitor's top-left corner. In windowed mode, width and height are capped separately: a
    /// 2560x1440 monitor gives 1920x1080, while a 1600x900 monitor stays 1600x900.
    /// </summary>
    private bool 解析目标显示器(ref int displayIndex, out RECT rect, out int width, out int height)
    {
        rect = new RECT();
        width = 0;
        height = 0;
        if (displayRects == null || displayRects.Length == 0)
        {
            return false;
        }

        if (displayIndex < 0 || displayIndex >= displayRects.Length)
        {
            displayIndex = 0;
        }

        rect = displayRects[displayIndex];
        width = rect.right - rect.left;
        height = rect.bottom - rect.top;

        if (设置 != null && 设置.是窗口模式)
        {
            width = width >= 1920 ? 1920 : width;
            height = height >= 1080 ? 1080 : height;
        }

        if (width > 0 && height > 0)
        {
            return true;
        }

        Debug.LogWarning($"[显示器检测] 显示器 {displayIndex} 尺寸无效，尝试查找有效显示器");
        // The fallback loop applies the same windowed cap and returns the first monitor with a
        // positive size, switching displayIndex to it.
        for (int 索引 = 0; 索引 < displayRects.Length; 索引++)
        {
            RECT 备用矩形 = displayRects[索引];
            int 备用宽 = 备用矩形.right - 备用矩形.left;
            int 备用高 = 备用矩形.bottom - 备用矩形.top;
            if (备用宽 > 0 && 备用高 > 0)
            {
                rect = 备用矩形;
                width = 设置 != null && 设置.是窗口模式 && 备用宽 >= 1920 ? 1920 : 备用宽;
                height = 设置 != null && 设置.是窗口模式 && 备用高 >= 1080 ? 1080 : 备用高;
                displayIndex = 索引;
                Debug.Log($"[显示器检测] 使用备用显示器 {索引}");
                return true;
            }
        }

        Debug.LogError("[显示器检测] 所有显示器尺寸都无效，无法移动窗口");
        return false;
    }

    private bool 刷新并解析目标(ref int displayIndex, out RECT rect, out int width, out int height)
    {
        // Enumerates and validates again before resolving, so coroutine steps spread over several
        // frames use current monitor data; on failure, all outputs are zeroed.
        GetDisplayInfo();
        int 校验结果 = 校验屏幕序号(displayIndex);
        if (校验结果 < 0)
        {
            rect = new RECT();
            width = 0;
            height = 0;
            return false;
        }
        displayIndex = 校验结果;
        return 解析目标显示器(ref displayIndex, out rect, out width, out height);
    }

    // 透明切屏过程中若已切换为窗口模式，应停止旧任务，避免它反向抢回无边框。
    private bool 已改为窗口模式()
    {
        // Checked after each wait in the coroutine, because the user may change modes while it is
        // running.
        return 设置 != null && 设置.是窗口模式;
    }

    // 通过透明组件恢复无边框样式，并重新应用置顶偏好。
    private void 恢复透明样式()
    {
        if (设置 == null || 设置.透明 == null)
        {
            return;
        }
        // The border style is restored first, then the topmost state is applied from the save.
        设置.透明.退出窗口模式();
        // 切屏后置顶偏好会丢失，这里重新应用
        bool 需要置顶 = 设置.存档 != null && 设置.存档.系统存档 != null && 设置.存档.系统存档.始终置顶;
        设置.透明.设置置顶状态(需要置顶);
    }

    // 兜底：回退到第一个可用显示器，仍失败则强制重置到主屏幕
    private void 回退到默认可显示屏()
    {
        GetDisplayInfo();

        // Passing -1 selects the first monitor with a positive size, and 0 is used if there is
        // none.
        int 回退编号 = 校验屏幕序号(-1);
        if (回退编号 < 0)
        {
            回退编号 = 0;
        }

        RECT 回退矩形;
        int 回退宽, 回退高;
        if (!解析目标显示器(ref 回退编号, out 回退矩形, out 回退宽, out 回退高))
        {
            强制重置窗口到主屏幕();
            return;
        }

        执行窗口移动(回退编号, 回退矩形, 回退宽, 回退高);

        // If transparent mode is still windowed, Unity is switched back to FullScreenWindow at the
        // fallback size, the style is restored, and the window is moved again so the final
        // position follows the mode change.
        if (当前是透明全屏() && Screen.fullScreenMode == FullScreenMode.Windowed)
        {
            Screen.SetResolution(回退宽, 回退高, FullScreenMode.FullScreenWindow);
            恢复透明样式();
            执行窗口移动(回退编号, 回退矩形, 回退宽, 回退高);
        }

        // The last resort is the (0,0) reset, used when the centre is still on no monitor.
        if (!窗口中心在屏幕内())
        {
            强制重置窗口到主屏幕();
        }
    }

    /// <summary>
    /// Success is judged by where the window centre ends up, not by the SetWindowPos return value,
    /// and the index is recorded only on success.
    /// </summary>
    private bool 执行窗口移动(int displayIndex, RECT rect, int width, int height)
    {
        System.IntPtr hWnd = 获取本窗口句柄();
        if (hWnd == System.IntPtr.Zero)
        {
            Debug.LogWarning("[显示器检测] 无法获取本进程窗口句柄，稍后重试");
            return false;
        }

        if (width <= 0 || height <= 0)
        {
            Debug.LogWarning("[显示器检测] 目标尺寸无效，取消移动");
            return false;
        }

        // --- 切屏调试：窗口移动前后的关键状态 ---
        记录切屏诊断("", hWnd, displayIndex);

        // The topmost preference is read from the save on every move, so repositioning never drops
        // it.
        bool 需要置顶 = 设置 != null && 设置.存档 != null && 设置.存档.系统存档 != null && 设置.存档.系统存档.始终置顶;
        bool 移动成功 = SetWindowPos(hWnd,
            需要置顶 ? new System.IntPtr(-1) : new System.IntPtr(-2),  // 置顶 or 取消置顶状态
            rect.left, rect.top, width, height,
            SWP_SHOWWINDOW | SWP_FRAMECHANGED);

        if (!移动成功)
        {
            Debug.LogWarning("[显示器检测] SetWindowPos 返回失败，但窗口可能已移动");
        }
        else
        {
            记录切屏诊断($"切屏后 success target=({rect.left},{rect.top},{width},{height})", hWnd, displayIndex);
        }

        bool 窗口已检测在目标显示器 = 窗口中心在指定显示器(displayIndex);
        if (窗口已检测在目标显示器)
        {
            记录当前屏幕序号(displayIndex);
        }

        return 窗口已检测在目标显示器;
    }

    /// <summary>
    /// 切屏诊断：整理窗口矩形和目标显示器矩形的关键数值。
    /// </summary>
    private void 记录切屏诊断(string 阶段, System.IntPtr hWnd, int displayIndex)
    {
        if (hWnd == System.IntPtr.Zero) return;

        RECT 当前窗口;
        if (GetWindowRect(hWnd, out 当前窗口))
        {
            string 窗口详情 = $"rect=({当前窗口.left},{当前窗口.top})-({当前窗口.right},{当前窗口.bottom}) size={当前窗口.right - 当前窗口.left}x{当前窗口.bottom - 当前窗口.top}";
        }

        if (displayRects != null && displayIndex >= 0 && displayIndex < displayRects.Length)
        {
            RECT 目标 = displayRects[displayIndex];
            string 目标详情 = $"display[{displayIndex}]=({目标.left},{目标.top})-({目标.right},{目标.bottom}) size={目标.right - 目标.left}x{目标.bottom - 目标.top}";
        }
    }

    /// <summary>
    /// 获取显示器信息
    /// </summary>
    private void GetDisplayInfo()
    {
        // Enumerates twice: the first pass counts monitors to size the array and the second fills
        // it. The index guard stops a monitor added between the passes from writing past the end.
        try
        {
            // 使用局部变量存储显示器信息
            int displayCount = 0;

            // 先获取显示器数量
            EnumDisplayMonitors(System.IntPtr.Zero, System.IntPtr.Zero,
                (System.IntPtr hMonitor, System.IntPtr hdcMonitor, ref RECT lprcMonitor, System.IntPtr dwData) =>
                {
                    displayCount++;
                    return true;
                }, System.IntPtr.Zero);

            // 未枚举到显示器时，不应该清空现有的有效数据
            if (displayCount == 0)
            {
                Debug.LogWarning("[显示器检测] GetDisplayInfo: 未检测到显示器，保持原有数据");
                return; // 保持原有数据不变
            }

            RECT[] newDisplayRects = new RECT[displayCount];
            int index = 0;

            // 再次枚举获取详细信息
            EnumDisplayMonitors(System.IntPtr.Zero, System.IntPtr.Zero,
                (System.IntPtr hMonitor, System.IntPtr hdcMonitor, ref RECT lprcMonitor, System.IntPtr dwData) =>
                {
                    if (index < newDisplayRects.Length)
                    {
                        newDisplayRects[index] = lprcMonitor;
                        index++;
                    }
                    return true;
                }, System.IntPtr.Zero);

            // 验证是否有有效的显示器数据
            bool 有有效显示器 = false;
            for (int i = 0; i < newDisplayRects.Length; i++)
            {
                int 宽 = newDisplayRects[i].right - newDisplayRects[i].left;
                int 高 = newDisplayRects[i].bottom - newDisplayRects[i].top;
                if (宽 > 0 && 高 > 0)
                {
                    有有效显示器 = true;
                    break;
                }
            }

            // 只有在有效数据时才更新displayRects
            if (有有效显示器)
            {
                // Replaced only when the count is above zero and at least one rectangle has a
                // size, so callers may keep using older rectangles.
                displayRects = newDisplayRects;
            }
            else
            {
                Debug.LogWarning("[显示器检测] GetDisplayInfo: 所有显示器尺寸无效，保持原有数据");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[显示器检测] 移动窗口时发生异常: {ex.Message}");

            // 发生异常时，也尝试强制重置
            try
            {
                // An exception during enumeration leads to the (0,0) reset, and any error raised
                // there is swallowed.
                强制重置窗口到主屏幕();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// 强制重置窗口到主屏幕（终极手段）
    /// </summary>
    private void 强制重置窗口到主屏幕()
    {
        try
        {
            // 获取窗口句柄
            System.IntPtr hWnd = 获取本窗口句柄();
            if (hWnd == System.IntPtr.Zero)
            {
                return;
            }

            // 获取当前窗口尺寸
            RECT currentRect;
            // The current window size is kept, or 1280x720 when it cannot be read or is not
            // positive.
            int width = 1280, height = 720;
            if (GetWindowRect(hWnd, out currentRect))
            {
                width = currentRect.right - currentRect.left;
                height = currentRect.bottom - currentRect.top;
                if (width <= 0) width = 1280;
                if (height <= 0) height = 720;
            }

            Debug.Log("[显示器检测] 执行强制重置到 (0,0)");

            // 强制移动到(0,0)位置
            SetWindowPos(hWnd,
                (设置 != null && 设置.存档 != null && 设置.存档.系统存档 != null && 设置.存档.系统存档.始终置顶)
                    ? new System.IntPtr(-1)    // 置顶开启
                    : new System.IntPtr(-2),    // 取消置顶状态
                0, 0, width, height,
                SWP_SHOWWINDOW);

            // 更新显示器信息为主屏幕
            记录当前屏幕序号(0);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[显示器检测] 强制重置失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 切换到下一个显示器
    /// </summary>
    public void SwitchToNextDisplay()
    {
        GetDisplayInfo();
        if (displayRects == null || displayRects.Length <= 1)
            return;

        // 关键：先读取当前记录
        if (设置 != null && 设置.存档 != null && 设置.存档.系统存档 != null)
        {
            // The saved value takes precedence over the field, so a change made through the save
            // is honoured.
            currentDisplayIndex = 设置.存档.系统存档.当前屏幕序号;
        }

        // 再做边界保险
        if (currentDisplayIndex >= displayRects.Length || currentDisplayIndex < 0)
            currentDisplayIndex = 0;

        // 切屏到下一个
        currentDisplayIndex = (currentDisplayIndex + 1) % displayRects.Length;
        安全移动窗口到显示器(currentDisplayIndex);

        UpdateButtonText();
    }

    /// <summary>
    /// Moves the window again to the saved index, or to the field when there is no save; unlike
    /// SwitchToNextDisplay, it does not advance.
    /// </summary>
    public void 切换当前显示器()
    {
        int 要切换到的编号 = (设置 != null && 设置.存档 != null && 设置.存档.系统存档 != null)
            ? 设置.存档.系统存档.当前屏幕序号
            : currentDisplayIndex;

        int 校验结果 = 校验屏幕序号(要切换到的编号);
        if (校验结果 < 0)
        {
            return;
        }

        安全移动窗口到显示器(校验结果);
    }

    /// <summary>
    /// 透明模式切屏协程：
    ///   1. 切到窗口化模式并等待一帧交付。
    ///   2. 移动窗口到目标显示器，再设置目标分辨率。
    ///   3. 恢复透明样式后再次移动并复核窗口位置。
    /// </summary>
    private System.Collections.IEnumerator 透明模式切屏协程(int displayIndex, RECT rect, int width, int height)
    {
        // The busy flag blocks detection and the delayed correction for the entire run, including
        // the early exits.
        _正在透明切屏 = true;
        _切屏协程被替换 = false;
        try
        {
            if (Screen.fullScreenMode != FullScreenMode.Windowed)
            {
                // The window leaves fullscreen first, then one frame and the end of that frame are
                // awaited, because the mode request is applied later.
                Screen.fullScreenMode = FullScreenMode.Windowed;
                Screen.fullScreen = false;
            }

            yield return null;
            yield return new WaitForEndOfFrame();

            // 模式请求是异步的；此时已改回窗口模式则放弃旧任务。
            if (已改为窗口模式())
            {
                yield break;
            }

            // The target is resolved again after each wait, so a monitor unplugged between frames
            // leads to the fallback instead of an outdated rectangle.
            if (!刷新并解析目标(ref displayIndex, out rect, out width, out height))
            {
                回退到默认可显示屏();
                yield break;
            }

            // The result is not used here; the checks after the later steps decide whether a
            // fallback is needed.
            执行窗口移动(displayIndex, rect, width, height);

            yield return null;

            // 下一帧再次检查；用户若已选择窗口模式，不再设置分辨率。
            if (已改为窗口模式())
            {
                yield break;
            }

            if (!刷新并解析目标(ref displayIndex, out rect, out width, out height))
            {
                回退到默认可显示屏();
                yield break;
            }

            // In transparent mode, the width and height are the monitor's full size.
            Screen.SetResolution(width, height, FullScreenMode.FullScreenWindow);

            yield return null;
            yield return new WaitForEndOfFrame();

            // 分辨率阶段结束后用户可能已经改为窗口模式，此时旧任务必须退出。
            if (已改为窗口模式())
            {
                yield break;
            }

            恢复透明样式();
            if (!刷新并解析目标(ref displayIndex, out rect, out width, out height))
            {
                回退到默认可显示屏();
                yield break;
            }

            执行窗口移动(displayIndex, rect, width, height);

            if (!窗口中心在屏幕内())
            {
                回退到默认可显示屏();
            }
        }
        finally
        {
            // finally 除清理标记外，还在未被替换且仍为透明模式时做最终复核。
            bool 需要主动预检 = !_切屏协程被替换
                && 当前是透明全屏()
                && Screen.fullScreenMode == FullScreenMode.Windowed;

            _正在透明切屏 = false;
            _切屏协程 = null;
            _切屏协程宿主 = null;

            if (需要主动预检)
            {
                // 目标矩形需以当前显示器信息重新核对。
                if (刷新并解析目标(ref displayIndex, out rect, out width, out height))
                {
                    Screen.SetResolution(width, height, FullScreenMode.FullScreenWindow);
                    恢复透明样式();
                    执行窗口移动(displayIndex, rect, width, height);
                }

                // 最终检测：窗口中心不在任何屏幕内则回退
                if (!窗口中心在屏幕内())
                {
                    回退到默认可显示屏();
                }
            }
        }
    }

    // 隐藏或禁用按钮（单显示器时）
    private void DisableButtonIfSingleDisplay()
    {
        if (switchButton != null)
        {
            // The button is only made non-interactive; it stays visible.
            switchButton.interactable = false;
        }
    }

    /// <summary>
    /// 辅助方法：更新按钮文本
    /// </summary>
    private void UpdateButtonText()
    {
        var textComponent = switchButton.GetComponentInChildren<TextMeshProUGUI>();
    }

    // On 对象销毁时移除监听
    void OnDestroy()
    {
        // Only a coroutine hosted on this object is stopped here; one running on GlobalInput or 设置
        // keeps going after this component is destroyed.
        if (_切屏协程宿主 == this)
        {
            停止切屏协程();
        }

        if (switchButton != null)
        {
            switchButton.onClick.RemoveListener(SwitchToNextDisplay);
        }
    }
}
