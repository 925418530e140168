using UnityEngine;

/// <summary>
/// 应用退出守卫：游戏的退出入口（标题画面、战斗内退出UI、Steam客户端关闭请求）统一经由此处。
/// 首次请求记下来源并调用 Application.Quit，之后的请求不再重复；
/// 是否正在退出 让 SteamManager 在退出过程中不再重新初始化 Steam。
/// 退出时的最后存档由 存档.OnApplicationQuit 完成。
/// </summary>
public static class 应用退出守卫
{
    public static bool 是否正在退出 { get; private set; }

    public static void 请求退出(string 来源)
    {
        if (是否正在退出)
        {
            return;
        }

        是否正在退出 = true;
        Debug.Log($"[退出守卫] 请求退出: {来源}");
        Application.Quit();
    }
}
