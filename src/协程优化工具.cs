using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// WaitForSeconds 缓存工具。
/// 避免每帧 new WaitForSeconds 产生 GC 压力。
/// 使用方式：yield return 协程优化工具.等待(0.5f);
/// </summary>
public static class 协程优化工具
{
    /// <summary>
    /// Keys are exact floats, so 0.5f and 0.50001f are separate entries. Each distinct duration
    /// stays cached until the cache is cleared.
    /// </summary>
    private static readonly Dictionary<float, WaitForSeconds> _等待缓存 = new Dictionary<float, WaitForSeconds>();
    private static readonly Dictionary<float, WaitForSecondsRealtime> _实时等待缓存 = new Dictionary<float, WaitForSecondsRealtime>();

    /// <summary>
    /// 获取缓存的 WaitForSeconds 实例。
    /// </summary>
    public static WaitForSeconds 等待(float 秒)
    {
        // The same instance is returned to every caller asking for that duration.
        if (!_等待缓存.TryGetValue(秒, out WaitForSeconds ws))
        {
            ws = new WaitForSeconds(秒);
            _等待缓存[秒] = ws;
        }
        return ws;
    }

    /// <summary>
    /// 获取新的 WaitForSecondsRealtime 实例（不受游戏倍率影响）。
    /// </summary>
    public static WaitForSecondsRealtime 实时等待(float 秒)
    {
        // Realtime waits keep their own end time, so each caller gets its own instance.
        return new WaitForSecondsRealtime(秒);
    }

    /// <summary>
    /// 清空缓存（场景切换时可选调用）。
    /// </summary>
    public static void 清空缓存()
    {
        // Clearing only drops the cached references. Instances already handed out keep working.
        _等待缓存.Clear();
        _实时等待缓存.Clear();
    }
}
