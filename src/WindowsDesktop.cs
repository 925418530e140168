using UnityEngine;

/// <summary>
/// 老板键：全局监听 记录快捷1 + 记录快捷2 组合键（设置UI.监听）。
/// </summary>
public class GlobalInput : MonoBehaviour
{
    public static GlobalInput Instance;
}

/// <summary>
/// 系统托盘图标（设置UI.托盘管理器、控件.托盘）。
/// </summary>
public class SystemTray : MonoBehaviour
{
}

/// <summary>
/// 窗口置顶与窗口模式切换（设置UI.透明）。
/// </summary>
public class WindowTransparent : MonoBehaviour
{
}
