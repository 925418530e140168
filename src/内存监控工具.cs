/*
 * Samples managed heap size and generation-0 collection counts to show memory growth and
 * collection frequency on an on-screen panel. Start records a baseline, and the panel and the
 * public getters report averages over the whole time since that baseline. Update takes a periodic
 * sample into capped history lists and handles the F12 (toggle panel) and F11 (forced collection)
 * keys. OnGUI rebuilds the text on every GUI event from live readings.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 内存监控工具 - 用于检测内存泄漏和垃圾回收问题
/// 功能：
/// 1. 显示当前内存使用情况
/// 2. 显示GC（垃圾回收）频率
/// 3. 记录内存增长趋势
/// </summary>
public class 内存监控工具 : MonoBehaviour
{
    [Header("显示设置")]
    [Tooltip("是否显示监控面板")]
    public bool 显示面板 = true;
    [Tooltip("更新间隔（秒）")]
    public float 更新间隔 = 1f;
    [Tooltip("面板位置")]
    public Vector2 面板位置 = new Vector2(10, 10);

    [Header("警告阈值")]
    [Tooltip("内存增长警告阈值（MB/分钟）")]
    public float 内存增长警告阈值 = 10f;
    [Tooltip("GC频率警告阈值（次/分钟）")]
    public int GC频率警告阈值 = 10;

    // 私有变量
    private float 上次更新时间;
    /// <summary>
    /// Baseline readings from Start; every rate is measured against them, so Start must run before
    /// any rate is read.
    /// </summary>
    private long 上次总内存;
    private int 上次GC次数;
    private float 监控开始时间;
    private long 监控开始内存;
    private int 监控开始GC次数;

    // 历史记录
    private List<float> 内存历史 = new List<float>();
    private List<int> GC历史 = new List<int>();
    /// <summary>
    /// This is a sample count, not a time span: it matches 60 seconds only while 更新间隔 is 1.
    /// </summary>
    private const int 历史记录数量 = 60; // 记录60秒的数据

    // 显示文本
    private System.Text.StringBuilder sb = new System.Text.StringBuilder();

    private void Start()
    {
        监控开始时间 = Time.time;
        监控开始内存 = System.GC.GetTotalMemory(false);
        上次总内存 = 监控开始内存;
        上次GC次数 = System.GC.CollectionCount(0);
        监控开始GC次数 = 上次GC次数;
    }

    private void Update()
    {
        // 上次更新时间 starts at 0, so the first sample is taken once Time.time reaches 更新间隔.
        if (Time.time - 上次更新时间 >= 更新间隔)
        {
            更新监控数据();
            上次更新时间 = Time.time;
        }

        // 按F12切换显示
        if (Input.GetKeyDown(KeyCode.F12))
        {
            显示面板 = !显示面板;
        }

        // 按F11强制GC
        if (Input.GetKeyDown(KeyCode.F11))
        {
            强制GC();
        }
    }

    private void 更新监控数据()
    {
        long 当前总内存 = System.GC.GetTotalMemory(false);
        int 当前GC次数 = System.GC.CollectionCount(0);

        // 记录历史数据
        内存历史.Add(当前总内存 / 1024f / 1024f); // 转换为MB
        GC历史.Add(当前GC次数);

        // 限制历史记录数量
        if (内存历史.Count > 历史记录数量)
        {
            内存历史.RemoveAt(0);
            GC历史.RemoveAt(0);
        }

        上次总内存 = 当前总内存;
        上次GC次数 = 当前GC次数;
    }

    private void OnGUI()
    {
        if (!显示面板)
            return;

        long 当前总内存 = System.GC.GetTotalMemory(false);
        int 当前GC次数 = System.GC.CollectionCount(0);
        float 运行时间 = Time.time - 监控开始时间;

        // 计算增长率
        long 内存增长 = 当前总内存 - 监控开始内存;
        int GC增长 = 当前GC次数 - 监控开始GC次数;
        // This is the average over the whole run, not the recent trend: for example, 30 MB of
        // growth over 180 s is 30 / 3 min = 10 MB/min. That does not trigger the warning, because
        // the test below uses a strict greater-than.
        float 内存增长速率 = 运行时间 > 0 ? (内存增长 / 1024f / 1024f) / (运行时间 / 60f) : 0f;
        float GC频率速率 = 运行时间 > 0 ? GC增长 / (运行时间 / 60f) : 0f;

        // 构建显示文本
        sb.Clear();
        sb.AppendLine("=== 内存监控工具 ===");
        sb.AppendLine($"运行时间: {FormatTime(运行时间)}");
        sb.AppendLine();
        sb.AppendLine($"当前内存: {当前总内存 / 1024f / 1024f:F2} MB");
        sb.AppendLine($"起始内存: {监控开始内存 / 1024f / 1024f:F2} MB");
        sb.AppendLine($"内存增长: {内存增长 / 1024f / 1024f:F2} MB");
        sb.AppendLine($"增长速率: {内存增长速率:F2} MB/分钟");
        sb.AppendLine();
        sb.AppendLine($"GC次数: {当前GC次数}");
        sb.AppendLine($"GC频率: {GC频率速率:F1} 次/分钟");
        sb.AppendLine();

        // 警告
        if (内存增长速率 > 内存增长警告阈值)
        {
            sb.AppendLine("<color=red>⚠ 内存增长过快！</color>");
        }
        // The int threshold is promoted to float for this comparison.
        if (GC频率速率 > GC频率警告阈值)
        {
            sb.AppendLine("<color=red>⚠ GC频率过高！</color>");
        }
        sb.AppendLine();
        sb.AppendLine("快捷键:");
        sb.AppendLine("F12 - 切换显示");
        sb.AppendLine("F11 - 强制GC");

        // 绘制面板
        GUI.Box(new Rect(面板位置.x, 面板位置.y, 300, 280), "");

        GUIStyle 样式 = new GUIStyle(GUI.skin.label);
        样式.fontSize = 12;
        // Rich text must be on, or the red color tags in the warnings would show as literal text.
        样式.richText = true;

        GUI.Label(new Rect(面板位置.x + 10, 面板位置.y + 10, 280, 260), sb.ToString(), 样式);
    }

    private string FormatTime(float seconds)
    {
        int hours = (int)(seconds / 3600);
        int minutes = (int)((seconds % 3600) / 60);
        // Example: 3725 s gives hours 1, minutes (125 / 60) = 2, secs 5, shown as "01:02:05".
        int secs = (int)(seconds % 60);
        return $"{hours:D2}:{minutes:D2}:{secs:D2}";
    }

    /// <summary>
    /// 强制执行垃圾回收
    /// </summary>
    private void 强制GC()
    {
        Debug.Log("[内存监控] 执行强制GC");
        long 前 = System.GC.GetTotalMemory(false);
        // The second Collect reclaims objects whose finalizers have just run. 释放 can be negative
        // if allocations happen in between.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
        long 后 = System.GC.GetTotalMemory(false);
        long 释放 = 前 - 后;
        Debug.Log($"[内存监控] GC完成，释放内存: {释放 / 1024f / 1024f:F2} MB");
    }

    /// <summary>
    /// 获取当前内存使用量（MB）
    /// </summary>
    public float 获取当前内存MB()
    {
        return System.GC.GetTotalMemory(false) / 1024f / 1024f;
    }

    /// <summary>
    /// 获取内存增长速率（MB/分钟）
    /// </summary>
    public float 获取内存增长速率()
    {
        float 运行时间 = Time.time - 监控开始时间;
        if (运行时间 <= 0) return 0f;
        long 内存增长 = System.GC.GetTotalMemory(false) - 监控开始内存;
        return (内存增长 / 1024f / 1024f) / (运行时间 / 60f);
    }

    /// <summary>
    /// 获取GC频率（次/分钟）
    /// </summary>
    public float 获取GC频率()
    {
        float 运行时间 = Time.time - 监控开始时间;
        if (运行时间 <= 0) return 0f;
        // This divides the full generation-0 count since process start, not the growth since
        // Start, so it can exceed the panel's GC频率.
        return System.GC.CollectionCount(0) / (运行时间 / 60f);
    }
}
