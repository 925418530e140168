/*
 * Turns Unity logging off before the first scene loads and detaches the process from its console
 * window through kernel32.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class 禁用日志 : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void 禁用Unity日志()
    {
        // 禁用Unity原生日志系统
        Debug.unityLogger.logEnabled = false;
        
        // 释放控制台窗口
        FreeConsole();
    }

    // 导入Windows API来释放控制台窗口
    [DllImport("kernel32.dll")]
    private static extern bool FreeConsole();
    
    [DllImport("kernel32.dll")]
    private static extern bool AllocConsole();

    /// <summary>
    /// Keeps this object across scene loads and switches logging off again.
    /// </summary>
    void Awake()
    {
        // 确保这个GameObject在场景加载时不被销毁
        DontDestroyOnLoad(gameObject);
        
        // 再次确保日志被禁用
        Debug.unityLogger.logEnabled = false;
    }
}
