/*
 * Polls two recorded Windows virtual keys every frame and hides or shows the game window when both
 * go down together. Only the press edge counts, so holding the keys does not toggle again. The
 * hide can also mute the game, and the later show undoes only that mute. WindowTransparent sets
 * the window topmost or not, and switches between a borderless window with its DWM frame extended
 * over the client area and a normal bordered one. Its handle lookup is shared with GlobalInput.
 */
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// 老板键：全局监听 记录快捷1 + 记录快捷2 组合键（设置UI.监听）。
/// 两键（Windows 虚拟键码）同时按下时隐藏游戏窗口，再按一次恢复；设置UI.隐藏后静音 时隐藏期间全局静音。
/// 设置UI 捕获新组合期间、设置UI.允许老板键 为 false 时不响应。
/// </summary>
public class GlobalInput : MonoBehaviour
{
    public static GlobalInput Instance;

    public int 记录快捷1;
    public int 记录快捷2;

    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;

    private bool _正在捕获老板键;
    private bool _组合键已按下;
    private float _恢复检测时间;
    private bool _窗口已隐藏;
    private bool _隐藏时已静音;
    /// <summary>
    /// Once set, polling stops for the rest of the object's life.
    /// </summary>
    private bool _无法读取按键;
    /// <summary>
    /// Cached when the window is hidden and reused to show it again.
    /// </summary>
    private System.IntPtr _窗口句柄 = System.IntPtr.Zero;

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

    private void Awake()
    {
        // Only the first instance survives; later ones destroy their own GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 捕获期间不响应组合键；捕获开始或结束时都要求先松开再按下才算一次。
    /// </summary>
    public void 设置老板键捕获状态(bool 捕获中)
    {
        _正在捕获老板键 = 捕获中;
        // Marks the combo as held, so the keys must be released and pressed again before a toggle
        // fires.
        _组合键已按下 = true;
    }

    /// <summary>
    /// 新组合刚保存时，捕获时仍按着的键在 屏蔽秒数 内、且松开之前都不触发隐藏。
    /// </summary>
    public void 重置老板键检测状态(float 屏蔽秒数)
    {
        _组合键已按下 = true;
        // Uses unscaled time, so pause or timeScale changes do not stretch the block. Negative
        // values count as 0.
        _恢复检测时间 = Time.unscaledTime + Mathf.Max(0f, 屏蔽秒数);
    }

    private void Update()
    {
        // A key code of 0 or less means no combo has been recorded.
        if (_正在捕获老板键 || _无法读取按键 || 记录快捷1 <= 0 || 记录快捷2 <= 0)
        {
            return;
        }

        bool 两键按下;
        try
        {
            // The high bit 0x8000 of GetAsyncKeyState means the key is down right now.
            两键按下 = (GetAsyncKeyState(记录快捷1) & 0x8000) != 0 && (GetAsyncKeyState(记录快捷2) & 0x8000) != 0;
        }
        catch (System.Exception ex)
        {
            // user32 不可用（非 Windows）时停止轮询。
            _无法读取按键 = true;
            Debug.LogWarning($"[老板键] 无法读取全局按键: {ex.Message}");
            return;
        }

        if (!两键按下)
        {
            _组合键已按下 = false;
            return;
        }

        // Within the block window, the held state is refreshed. A combo still held after the
        // window ends therefore needs a release before it can toggle.
        if (_组合键已按下 || Time.unscaledTime < _恢复检测时间)
        {
            _组合键已按下 = true;
            return;
        }
        _组合键已按下 = true;

        // Without settings, the toggle is allowed and no muting happens.
        设置UI 设置 = 层级.Instance != null && 层级.Instance.设置UI != null ? 层级.Instance.设置UI.GetComponent<设置UI>() : null;
        if (设置 != null && !设置.允许老板键)
        {
            return;
        }

        切换窗口显示(设置);
    }

    private void 切换窗口显示(设置UI 设置)
    {
        // 隐藏后的窗口不再是进程主窗口，所以句柄在隐藏前记下。
        if (!_窗口已隐藏)
        {
            _窗口句柄 = WindowTransparent.获取窗口句柄();
        }
        if (_窗口句柄 == System.IntPtr.Zero)
        {
            return;
        }

        _窗口已隐藏 = !_窗口已隐藏;
        ShowWindow(_窗口句柄, _窗口已隐藏 ? SW_HIDE : SW_SHOW);

        if (_窗口已隐藏)
        {
            // Mutes only if the game was not already muted, so showing the window never unmutes a
            // mute the user set.
            _隐藏时已静音 = 设置 != null && 设置.隐藏后静音 && !声音.已全局静音();
            if (_隐藏时已静音)
            {
                声音.设置全局静音(true);
            }
        }
        else if (_隐藏时已静音)
        {
            _隐藏时已静音 = false;
            声音.设置全局静音(false);
        }
    }
}

/// <summary>
/// 系统托盘图标（设置UI.托盘管理器、控件.托盘）。
/// </summary>
public class SystemTray : MonoBehaviour
{
}

/// <summary>
/// 窗口置顶与窗口模式切换（设置UI.透明）。
/// 透明模式：无边框窗口，DWM 把窗口框架延伸到整个客户区，相机透明背景处露出桌面；
/// 窗口模式：普通带边框窗口，不透明。
/// </summary>
public class WindowTransparent : MonoBehaviour
{
    private const int GWL_STYLE = -16;
    private const uint WS_POPUP = 0x80000000;
    private const uint WS_VISIBLE = 0x10000000;
    private const uint WS_OVERLAPPEDWINDOW = 0x00CF0000;
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOZORDER = 0x0004;
    private const uint SWP_NOACTIVATE = 0x0010;
    private const uint SWP_FRAMECHANGED = 0x0020;

    private struct MARGINS
    {
        public int cxLeftWidth;
        public int cxRightWidth;
        public int cyTopHeight;
        public int cyBottomHeight;
    }

    [DllImport("user32.dll")]
    private static extern System.IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    private static extern uint SetWindowLong(System.IntPtr hWnd, int nIndex, uint dwNewLong);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(System.IntPtr hWnd, System.IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("dwmapi.dll")]
    private static extern int DwmExtendFrameIntoClientArea(System.IntPtr hWnd, ref MARGINS margins);

    public void 置顶()
    {
        设置置顶状态(true);
    }

    public void 取消置顶()
    {
        设置置顶状态(false);
    }

    public void 设置置顶状态(bool 置顶)
    {
        System.IntPtr hWnd = 获取窗口句柄();
        if (hWnd == System.IntPtr.Zero)
        {
            return;
        }

        // -1 and -2 are the Win32 HWND_TOPMOST and HWND_NOTOPMOST; the flags keep the position,
        // size and focus.
        SetWindowPos(hWnd, 置顶 ? new System.IntPtr(-1) : new System.IntPtr(-2), 0, 0, 0, 0,
            SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
    }

    public void 进入窗口模式()
    {
        // Margins of 0 remove the frame extension for the normal bordered window.
        应用窗口样式(WS_OVERLAPPEDWINDOW | WS_VISIBLE, 0);
    }

    public void 退出窗口模式()
    {
        // Margins of -1 extend the DWM frame over the whole client area, so transparent camera
        // pixels show the desktop.
        应用窗口样式(WS_POPUP | WS_VISIBLE, -1);
    }

    private void 应用窗口样式(uint 样式, int 边距)
    {
        System.IntPtr hWnd = 获取窗口句柄();
        if (hWnd == System.IntPtr.Zero)
        {
            return;
        }

        SetWindowLong(hWnd, GWL_STYLE, 样式);
        MARGINS margins = new MARGINS { cxLeftWidth = 边距, cxRightWidth = 边距, cyTopHeight = 边距, cyBottomHeight = 边距 };
        DwmExtendFrameIntoClientArea(hWnd, ref margins);
        // SWP_FRAMECHANGED makes the new window style take effect without moving or resizing the
        // window.
        SetWindowPos(hWnd, System.IntPtr.Zero, 0, 0, 0, 0,
            SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
    }

    internal static System.IntPtr 获取窗口句柄()
    {
        System.IntPtr 句柄 = System.IntPtr.Zero;
        try
        {
            // Tries the process main window first, then the active window. Errors are swallowed,
            // and Zero is returned if both fail.
            句柄 = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
        }
        catch { }

        if (句柄 == System.IntPtr.Zero)
        {
            try
            {
                句柄 = GetActiveWindow();
            }
            catch { }
        }
        return 句柄;
    }
}
