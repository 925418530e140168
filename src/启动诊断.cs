/*
 * Appends startup diagnostics (scene loads, unhandled exceptions, and Unity log messages with
 * their stack traces) as UTF-8 lines to a log file. Every handler funnels into 写入, which does
 * nothing while 日志路径 is empty and serialises appends through 文件锁. 清理回调 detaches all handlers,
 * including itself from Application.quitting, and is guarded by 已注册回调 so a repeated call is a
 * no-op.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 启动诊断工具
/// 用于捕获游戏启动时的异常和警告信息
/// </summary>
public static class 启动诊断
{
    /// <summary>
    /// 是否启用启动诊断，默认关闭。
    /// </summary>
    private const bool 启用启动诊断 = false;

    /// <summary>
    /// logMessageReceivedThreaded can call 记录Unity日志 from worker threads, so every append must take
    /// this lock to keep lines from interleaving.
    /// </summary>
    private static readonly object 文件锁 = new object();
    private static string 日志路径;
    private static bool 已初始化;
    private static bool 已注册回调;
    
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void 初始化()
    {
    }

    private static void 场景加载完成(Scene 场景, LoadSceneMode 模式)
    {
        写入($"sceneLoaded name={场景.name} mode={模式}");
    }

    private static void 当前域未处理异常(object sender, UnhandledExceptionEventArgs e)
    {
        写入("UnhandledException:");
        // ExceptionObject can be null; the literal text "null" is written instead so the entry is
        // never blank.
        写入(e.ExceptionObject?.ToString() ?? "null");
    }

    private static void 记录Unity日志(string condition, string stackTrace, LogType type)
    {
        写入($"[{type}] {condition}");
        // Blank stack traces are skipped to avoid empty lines after each message.
        if (!string.IsNullOrWhiteSpace(stackTrace))
        {
            写入(stackTrace);
        }
    }
    
    /// <summary>
    /// 清理回调
    /// </summary>
    private static void 清理回调()
    {
        if (!已注册回调) return;
        
        Application.logMessageReceivedThreaded -= 记录Unity日志;
        AppDomain.CurrentDomain.UnhandledException -= 当前域未处理异常;
        SceneManager.sceneLoaded -= 场景加载完成;
        Application.quitting -= 清理回调;
        
        已注册回调 = false;
    }

    private static void 写入(string text)
    {
        if (string.IsNullOrEmpty(日志路径)) return;

        lock (文件锁)
        {
            try
            {
                // Any I/O failure is swallowed inside the lock, so logging can never throw back
                // into a Unity or AppDomain callback.
                File.AppendAllText(日志路径, text + Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
            }
        }
    }
}
