/*
 * Loads and applies the system settings save, resolves the active save slot and its characters,
 * and grants DLC rewards. Start reads the "SaveS" key through ES3 and copies its fields into 设置.
 * It then hands UI layout to a coroutine and can also start warm-up coroutines. The reading
 * helpers retry only on sharing-violation errors, sleeping longer each time, and the game-flow
 * reader falls back to saveback.es3. Slot lookups go through 序号 (0 to 2), and the character, copy
 * and DLC helpers all rely on it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using ES3Internal;
using Steamworks;
using TMPro;
using Object = UnityEngine.Object;
using System.Linq;
using DG.Tweening;
using System.Reflection;

public partial class 存档 : MonoBehaviour
{
    public 模式选择面板 新建存档模式选择面板;
    private bool _旧版天赋需保存;
    private bool _本次读档需要一次性重置天赋;
    private bool _待写入天赋重置标记;
    private bool _本次读档疑似物品丢失;
    private bool _本次读档致命异常阻止保存;
    private bool _读档阶段中;
    private int _本次读档物品创建尝试数;
    private int _本次读档物品创建成功数;
    private int _本次读档物品创建失败数;
    private Coroutine _异步读档收尾协程;
    private Coroutine _异步家园加载协程;
    private Coroutine _新建存档标题态复查协程;
    private Coroutine _读档后玩家层回满协程;
    private int _切换流程令牌;
    private bool _家园数据加载中;
    private float _家园加载进度;
    private Dictionary<string, GameObject> _物品预制体缓存 = new Dictionary<string, GameObject>();
    private Dictionary<string, GameObject> _掉落表物品缓存 = new Dictionary<string, GameObject>();
    private bool _全局读档资源索引已构建;
    private 读档资源索引资产 _读档资源索引资产;
    private Coroutine _读档缓存预热协程;
    private Coroutine _启动期对象池预热协程;
    private bool _读档缓存已预热;
    private bool _启动期对象池已预热;
    [Header("预热开关")]
    [Tooltip("启动后是否主动预热装备/物品/掉落/技能缓存。默认关闭，避免读档后后台扫全表造成持续卡顿。")]
    public bool 启用启动期读档缓存预热;
    [Tooltip("启动后是否主动为全部装备预制体建立对象池。默认关闭，避免读档后后台扫全表造成持续卡顿。")]
    public bool 启用启动期对象池预热;
    private bool _延迟保存待执行 = false;
    private float _延迟保存计时器 = 0f;
    private const float _延迟保存间隔 = 20f;
    private const float _保存冷却秒 = 20f;
    private const float 读档后延迟保存保护秒 = 12f;
    private bool _允许一次立即保存 = false;
    private float _自动保存计时器 = 0f;
    private const float _自动保存间隔 = 12f;
    private const bool 启用存档性能检测 = false;
    private bool _强制同步保存 = false;
    private float _删除存档防误触截止时间 = -1f;
    private const float 删除存档防误触时长 = 0.35f;

    public Transform 存档容器;
    public Transform 友军层;
    public GameObject 空存档;
    public 设置UI 设置;
    public 角色框父级 角色父;
    public 控件 控件;
    public 拖拽场景 拖拽场景;
    public int 序号;

    public 存档类 存档1;
    public 存档类 存档2;
    public 存档类 存档3;
    public 系统存档类 系统存档;

    public int 监听1;
    public int 监听2;

    public 背包管理 bb;
    public 冒险UI 冒险ui;
    public Transform 远征容器;

    public bool 家园存档_打印日志 = false;

    bool _读取游戏使用当前序号 = false;
    float _自动备份计时器 = 0f;
    /// <summary>
    /// 180 seconds, so at most one backup every three minutes.
    /// </summary>
    const float 备份最小间隔秒 = 180f;
    int 连续成功保存次数 = 0;
    const int 备份所需连续成功次数 = 1;
    bool 正在保存中 = false;
    private bool 游戏已初始化 = false;
    private const float 初始化稳定等待秒 = 30f;
    private float 初始化完成时间 = -1f;
    /// <summary>
    /// Steam app ID that 自动发放DLC皮肤协程 refreshes and checks before granting the 英灵包 skins.
    /// </summary>
    private const uint 英灵包DLCAppID = 4539650u;
    /// <summary>
    /// Markers kept in the slot's 补偿已领取ID list. Once a marker is present, the matching skin grant
    /// is skipped, so it is never repeated.
    /// </summary>
    private const string 英灵包皮肤发放标记 = "DLC皮肤发放_英灵包";
    private const string 东方神话包皮肤发放标记 = "DLC皮肤发放_东方神话包";
    private Coroutine _DLC皮肤发放协程;

    private static bool 正在背包打开追踪窗口()
    {
        return 背包管理.调试_背包打开追踪中;
    }

    private static void 记录背包打开关联日志(string 方法, string 详情 = "", int 仓库索引 = -1, int 物品计数 = 0, string 物品名 = "")
    {
        return;
    }

    /// <summary>
    /// Builds a "Type.Method &lt;- Type.Method" chain from the current stack, newest frame first.
    /// It stops after 最大层数 frames that have a method, so the default of 4 gives at most four names.
    /// It returns "-" when nothing was collected or any step throws.
    /// </summary>
    private static string 获取当前调用链简述(int 跳过帧数 = 0, int 最大层数 = 4)
    {
        try
        {
            // The 1 skips this method's own frame, and false skips file and line lookup.
            var trace = new System.Diagnostics.StackTrace(1 + 跳过帧数, false);
            var sb = new StringBuilder();
            int count = 0;
            for (int i = 0; i < trace.FrameCount && count < 最大层数; i++)
            {
                var frame = trace.GetFrame(i);
                var method = frame != null ? frame.GetMethod() : null;
                if (method == null) continue;
                var typeName = method.DeclaringType != null ? method.DeclaringType.Name : "?";
                var methodName = method.Name;
                if (sb.Length > 0)
                {
                    sb.Append(" <- ");
                }
                sb.Append(typeName).Append(".").Append(methodName);
                count++;
            }
            return sb.Length > 0 ? sb.ToString() : "-";
        }
        catch
        {
            return "-";
        }
    }

    /// <summary>
    /// Overwrites one shared static record of the current stage, so only the latest call is kept. A
    /// null or empty stage is stored as "空闲". The start time uses realtimeSinceStartup, so it is
    /// unaffected by time scale. The backpack session number and elapsed seconds are -1 when no
    /// backpack-open trace is running.
    /// </summary>
    public static void 标记性能阶段(string 阶段, string 详情 = "", int 仓库索引 = -1, int 物品计数 = 0, string 物品名 = "")
    {
        最近性能阶段 = string.IsNullOrEmpty(阶段) ? "空闲" : 阶段;
        最近性能详情 = 详情 ?? string.Empty;
        最近性能阶段开始时间 = Time.realtimeSinceStartup;
        最近性能仓库索引 = 仓库索引;
        最近性能物品计数 = 物品计数;
        最近性能物品名 = 物品名 ?? string.Empty;
        最近性能阶段发生于背包打开 = 正在背包打开追踪窗口();
        最近性能阶段背包会话序号 = 最近性能阶段发生于背包打开 ? 背包管理.调试_背包打开追踪序号 : -1;
        最近性能阶段背包打开后秒数 = 最近性能阶段发生于背包打开 ? 背包管理.获取背包打开追踪已持续秒数() : -1f;
    }

    /// <summary>
    /// The duration is measured from the last 标记性能阶段 call and shows -1 while the start time is
    /// still negative. Empty detail or item text shows as "-", and both time values are formatted
    /// to three decimals.
    /// </summary>
    public static string 获取性能阶段快照()
    {
        float 已持续 = 最近性能阶段开始时间 >= 0f ? Time.realtimeSinceStartup - 最近性能阶段开始时间 : -1f;
        string 详情 = string.IsNullOrEmpty(最近性能详情) ? "-" : 最近性能详情;
        string 物品 = string.IsNullOrEmpty(最近性能物品名) ? "-" : 最近性能物品名;
        return $"阶段={最近性能阶段} | 持续={已持续:F3}s | 仓库={最近性能仓库索引} | 计数={最近性能物品计数} | 详情={详情} | 物品={物品} | 背包打开关联={最近性能阶段发生于背包打开} | 会话={最近性能阶段背包会话序号} | 打开后={最近性能阶段背包打开后秒数:F3}s";
    }

    private static void 记录创建物品阶段耗时(string 物品名, int 仓库索引, string 阶段, long 毫秒)
    {
        return;
    }

    /// <summary>
    /// Any exception from ES3.Load, such as a corrupt or locked file, is swallowed and 默认值 is
    /// returned instead. A missing key also yields 默认值 through the ES3 overload.
    /// </summary>
    private static T ES3重试读取<T>(string key, T 默认值, int 最大重试 = 1)
    {
        try
        {
            return ES3.Load<T>(key, 默认值);
        }
        catch
        {
            return 默认值;
        }
    }

    /// <summary>
    /// Returns false both when the key is absent and when the check throws, so callers cannot tell
    /// the two cases apart.
    /// </summary>
    private static bool ES3重试检查键(string key, int 最大重试 = 1)
    {
        try
        {
            return ES3.KeyExists(key);
        }
        catch
        {
            return false;
        }
    }

    // 正在创建新存档标志
    public bool 正在创建新存档 = false;

    // 创建新存档时已在背包界面预热，此标志记录预热是否已执行
    private bool _背包界面预热已执行 = false;

    private const string 原子写入后缀 = ".saving";
    private const int 主存档写入最大重试次数 = 3;

    private Coroutine _延迟安全备份协程;

    public 装备管理 装备管理;
    public 物品管理 物品管理;
    public 技能层级表 技能层级;
    private const int 合法装备词条上限 = 6;

    private static 词条池配置 _可获得判定池来源;
    private static HashSet<string> _可获得词条名缓存;

    /// <summary>
    /// Static read-only view of the saving flag, for code that has no instance reference.
    /// </summary>
    public static bool 运行时正在执行保存
    {
        get { return 正在执行保存; }
    }

    public void Start()
    {
        // Runs before any save data is read, so the load below sees the directory after cleanup.
        清理存档目录();

        允许存档 = true;

        try
        {
            // When the key is absent (first launch), the defaults keep the volumes already set on
            // 设置 instead of the class defaults.
            if (ES3.KeyExists("SaveS"))
                系统存档 = ES3.Load<系统存档类>("SaveS", new 系统存档类());
            else
            {
                系统存档 = new 系统存档类();
                系统存档.BGM音量 = 设置.BGM音量;
                系统存档.音效音量 = 设置.音效音量;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[存档.Start] 读取系统存档失败，使用默认值。异常: {e.Message}");
            系统存档 = new 系统存档类();
            系统存档.BGM音量 = 设置.BGM音量;
            系统存档.音效音量 = 设置.音效音量;
        }

        // Settings flow from the loaded save into the UI component, never the other way here.
        设置.BGM音量 = 系统存档.BGM音量;
        设置.音效音量 = 系统存档.音效音量;
        设置.隐藏后静音 = 系统存档.隐藏后静音;
        设置.显示设置 = 系统存档.显示设置;
        设置.老板键组合 = 系统存档.老板键组合;
        设置.监听1 = 系统存档.监听1;
        设置.监听2 = 系统存档.监听2;

        设置.允许拖拽场景 = 系统存档.允许拖拽场景;
            设置.显示伤害数字 = 系统存档.显示伤害数字;
        设置.屏蔽特效 = 系统存档.屏蔽特效;
        设置.禁用传奇BOSS震动 = 系统存档.禁用传奇BOSS震动;
        设置.当前屏幕序号 = 系统存档.当前屏幕序号;
        设置.允许老板键 = 系统存档.允许老板键;
        设置.是窗口模式 = 系统存档.是窗口模式;
        // A stored scale of zero or below, e.g. 0 from a save that lacks the field, becomes 1.
        设置.场景缩放 = 系统存档.场景缩放 > 0f ? 系统存档.场景缩放 : 1f;
        设置.UI缩放 = 系统存档.UI缩放 > 0f ? 系统存档.UI缩放 : 1f;
        // Static mirrors read by code that does not hold this 设置 instance.
        设置UI.特效已屏蔽 = 设置.屏蔽特效;
        设置UI.传奇BOSS震动已禁用 = 设置.禁用传奇BOSS震动;

        if (声音.Instance != null)
        {
            声音.Instance.应用音量设置();
        }

        // Deferred because the settings UI and its 缩放层 may not exist yet during this Start.
        StartCoroutine(延迟应用设置());

        // Each warm-up starts only when its inspector switch is on and no run of it is already
        // active.
        if (启用启动期读档缓存预热 && _读档缓存预热协程 == null)
        {
            _读档缓存预热协程 = StartCoroutine(预热读档缓存_分帧());
        }

        if (启用启动期对象池预热 && _启动期对象池预热协程 == null)
        {
            _启动期对象池预热协程 = StartCoroutine(启动期预热对象池与实例_分帧());
        }
    }

    private 系统存档类 创建默认系统存档_保留当前音量()
    {
        return new 系统存档类
        {
            BGM音量 = 设置.BGM音量,
            音效音量 = 设置.音效音量
        };
    }

    /// <summary>
    /// Any IOException counts, as does any exception whose message contains "Sharing violation"
    /// (case-insensitive). Null gives false.
    /// </summary>
    private static bool 是共享冲突异常(System.Exception 异常)
    {
        if (异常 == null)
        {
            return false;
        }
        if (异常 is System.IO.IOException)
        {
            return true;
        }
        return !string.IsNullOrEmpty(异常.Message) &&
               异常.Message.IndexOf("Sharing violation", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Makes up to four attempts. After a sharing violation on attempts 1 to 3 it sleeps 40, 80 and
    /// then 120 ms, so at most 240 ms in total. Any other error stops at once. A missing key is not
    /// an error and returns defaults immediately.
    /// </summary>
    private 系统存档类 启动阶段读取系统存档_带重试()
    {
        System.Exception 最终异常 = null;
        for (int i = 0; i < 4; i++)
        {
            try
            {
                if (ES3.KeyExists("SaveS"))
                {
                    return ES3.Load<系统存档类>("SaveS", new 系统存档类());
                }

                return 创建默认系统存档_保留当前音量();
            }
            catch (System.Exception e)
            {
                最终异常 = e;
                bool 可重试 = 是共享冲突异常(e) && i < 3;
                if (!可重试)
                {
                    break;
                }

                // Thread.Sleep blocks the calling thread, which is the main thread when called
                // from Unity callbacks.
                System.Threading.Thread.Sleep(40 * (i + 1));
            }
        }

        // Lock contention is logged as a warning and other failures as errors, but both return the
        // same defaults.
        if (是共享冲突异常(最终异常))
        {
            Debug.LogWarning($"[存档.Start] 读取系统存档失败(文件占用/并发访问)，使用默认值。异常: {最终异常?.Message}");
        }
        else
        {
            Debug.LogError($"[存档.Start] 读取系统存档失败，使用默认值。异常: {最终异常?.Message}");
        }

        return 创建默认系统存档_保留当前音量();
    }

    /// <summary>
    /// Volumes of zero or below are replaced with 0.5 both in the new save and on 设置 itself. A
    /// muted volume of 0 therefore comes back as 0.5.
    /// </summary>
    private 系统存档类 创建默认系统存档_读取游戏回退策略()
    {
        var 默认系统存档 = new 系统存档类();
        if (设置.BGM音量 > 0f)
        {
            默认系统存档.BGM音量 = 设置.BGM音量;
        }
        else
        {
            默认系统存档.BGM音量 = 0.5f;
            设置.BGM音量 = 0.5f;
        }

        if (设置.音效音量 > 0f)
        {
            默认系统存档.音效音量 = 设置.音效音量;
        }
        else
        {
            默认系统存档.音效音量 = 0.5f;
            设置.音效音量 = 0.5f;
        }
        return 默认系统存档;
    }

    /// <summary>
    /// Uses the same four-attempt retry as the startup reader. When the main file has no key, it
    /// returns defaults without consulting the backup. The backup is tried only after every attempt
    /// has failed or a non-retryable error occurred.
    /// </summary>
    private 系统存档类 读取系统存档_读取游戏流程_带重试()
    {
        System.Exception 最终异常 = null;
        for (int i = 0; i < 4; i++)
        {
            try
            {
                if (!ES3.KeyExists("SaveS"))
                {
                    return 创建默认系统存档_读取游戏回退策略();
                }

                return ES3.Load<系统存档类>("SaveS", new 系统存档类());
            }
            catch (System.Exception e)
            {
                最终异常 = e;
                bool 可重试 = 是共享冲突异常(e) && i < 3;
                if (!可重试)
                {
                    break;
                }

                System.Threading.Thread.Sleep(40 * (i + 1));
            }
        }

        // 兜底：备份存在则从备份读取系统存档
        try
        {
            // The backup is used only if saveback.es3 exists and contains "SaveS". Otherwise
            // control falls through to the defaults below.
            var ES3备份设置 = new ES3Settings("saveback.es3");
            if (System.IO.File.Exists(ES3备份设置.FullPath) && ES3.KeyExists("SaveS", ES3备份设置))
            {
                Debug.LogWarning($"[存档] 主档读取失败，已从备份读取系统存档: {最终异常?.Message}");
                return ES3.Load<系统存档类>("SaveS", ES3备份设置);
            }
        }
        catch (System.Exception backupEx)
        {
            Debug.LogWarning($"[存档] 从备份读取系统存档失败: {backupEx.Message}");
        }

        if (是共享冲突异常(最终异常))
        {
            Debug.LogWarning($"[存档] 读取系统存档失败(文件占用/并发访问)，使用默认值: {最终异常?.Message}");
        }
        else
        {
            Debug.LogError($"[存档] 读取系统存档失败，使用默认值: {最终异常?.Message}");
        }

        return 创建默认系统存档_读取游戏回退策略();
    }

    /// <summary>
    /// Waits one frame, then up to 60 more for 设置.缩放层 to appear, looking up 设置 again each frame. If
    /// 缩放层 never appears, the settings are still applied after the wait.
    /// </summary>
    private System.Collections.IEnumerator 延迟应用设置()
    {
        yield return null;

        确保设置UI引用();

        if (设置 == null)
        {
            Debug.LogWarning("[存档] 未找到设置UI，跳过应用设置");
            yield break;
        }

        for (int i = 0; i < 60; i++)
        {
            if (设置.缩放层 != null)
                break;
            yield return null;
            确保设置UI引用();
            if (设置 == null)
                break;
        }

        if (声音.Instance != null)
        {
            声音.Instance.应用音量设置();
        }

        设置.初始化页面();
        设置.拖拽缩放();
        设置.强制重新应用窗口模式();
    }

    /// <summary>
    /// Searches only while 设置 is null. FindObjectsOfTypeAll also returns inactive objects, and the
    /// first match is used.
    /// </summary>
    private void 确保设置UI引用()
    {
        if (设置 != null)
            return;
        var candidates = Resources.FindObjectsOfTypeAll<设置UI>();
        if (candidates != null && candidates.Length > 0)
            设置 = candidates[0];
    }

    /// <summary>
    /// Cancels Invoke calls scheduled on this component so they do not fire after it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        CancelInvoke();
    }

    /// <summary>
    /// 游戏退出应用时的最后存档机会。
    /// 仅在战斗画面处于激活状态且允许存档时执行同步保存。
    /// </summary>
    private void OnApplicationQuit()
    {
        // The exit flags are set first so other code can see that the application is quitting
        // before the save runs.
        _退出中 = true;
        _正在退出应用 = true;
        try
        {
            // Each timestamp call is isolated, so a failure in one does not prevent the other or
            // the save.
            try { 家园系统.家园管理器.Instance?.标记离线时间戳(); } catch { }
            try { 离线收益管理器.Instance?.排队离线时间戳(); } catch { }

            bool panel可用 = 层级.Instance != null && 层级.Instance.战斗画面 != null && 层级.Instance.战斗画面.activeSelf;
            if (允许存档 & panel可用)
            {
                // A save finished under one unscaled second ago is treated as fresh. Only the
                // queued writes are flushed.
                if (Time.unscaledTime - _上次保存时间 < 1f)
                {
                    刷新排队写入操作();
                    return;
                }
                // The flag is raised only around this call, so 执行保存游戏 runs synchronously just for
                // the exit save.
                _强制同步保存 = true;
                执行保存游戏();
                _强制同步保存 = false;
            }
            刷新排队写入操作();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[存档] 退出时保存失败: {e.Message}");
        }
    }

    /// <summary>
    /// Maps 序号 0, 1 and 2 to 存档1, 存档2 and 存档3. Any other value gives null, and callers must handle
    /// that.
    /// </summary>
    private 存档类 获取当前存档()
    {
        switch (序号)
        {
            case 0: return 存档1;
            case 1: return 存档2;
            case 2: return 存档3;
            default: return null;
        }
    }

    /// <summary>
    /// Field-by-field copy of the legendary-boss unlocks, the best extreme tiers and the last
    /// selection. It does nothing if either side is null.
    /// </summary>
    private void 复制传奇BOSS存档字段(存档类 来源, 存档类 目标, string 来源标记)
    {
        if (来源 == null || 目标 == null)
        {
            return;
        }
        目标.传奇BOSS_悲伤小丑已解锁 = 来源.传奇BOSS_悲伤小丑已解锁;
        目标.传奇BOSS_毒蛛王已解锁 = 来源.传奇BOSS_毒蛛王已解锁;
        目标.传奇BOSS_医生已解锁 = 来源.传奇BOSS_医生已解锁;
        目标.传奇BOSS_深红女爵已解锁 = 来源.传奇BOSS_深红女爵已解锁;
        目标.传奇BOSS_虚空之主已解锁 = 来源.传奇BOSS_虚空之主已解锁;
        目标.传奇BOSS_巫女已解锁 = 来源.传奇BOSS_巫女已解锁;
        目标.传奇BOSS_恐怖小鹿已解锁 = 来源.传奇BOSS_恐怖小鹿已解锁;
        目标.传奇BOSS_已执行旧版迁移 = 来源.传奇BOSS_已执行旧版迁移;
        目标.极境最高通关档位 = 来源.极境最高通关档位;
        目标.极境最高通关档位_大肌霸龙 = 来源.极境最高通关档位_大肌霸龙;
        目标.极境最高通关档位_悲伤小丑 = 来源.极境最高通关档位_悲伤小丑;
        目标.极境最高通关档位_毒蛛王 = 来源.极境最高通关档位_毒蛛王;
        目标.极境最高通关档位_医生 = 来源.极境最高通关档位_医生;
        目标.极境最高通关档位_深红女爵 = 来源.极境最高通关档位_深红女爵;
        目标.极境最高通关档位_虚空之主 = 来源.极境最高通关档位_虚空之主;
        目标.极境最高通关档位_巫女 = 来源.极境最高通关档位_巫女;
        目标.极境最高通关档位_恐怖小鹿 = 来源.极境最高通关档位_恐怖小鹿;
        目标.传奇BOSS_最近选择BOSS = 来源.传奇BOSS_最近选择BOSS;
        目标.传奇BOSS_最近选择难度 = 来源.传奇BOSS_最近选择难度;
        目标.传奇BOSS_最近选择极境模式 = 来源.传奇BOSS_最近选择极境模式;
        目标.传奇BOSS_极境档位_大肌霸龙 = 来源.传奇BOSS_极境档位_大肌霸龙;
        目标.传奇BOSS_极境档位_悲伤小丑 = 来源.传奇BOSS_极境档位_悲伤小丑;
        目标.传奇BOSS_极境档位_毒蛛王 = 来源.传奇BOSS_极境档位_毒蛛王;
        目标.传奇BOSS_极境档位_医生 = 来源.传奇BOSS_极境档位_医生;
        目标.传奇BOSS_极境档位_深红女爵 = 来源.传奇BOSS_极境档位_深红女爵;
        目标.传奇BOSS_极境档位_虚空之主 = 来源.传奇BOSS_极境档位_虚空之主;
        目标.传奇BOSS_极境档位_巫女 = 来源.传奇BOSS_极境档位_巫女;
        目标.传奇BOSS_极境档位_恐怖小鹿 = 来源.传奇BOSS_极境档位_恐怖小鹿;
    }

    private void 复制Steam成就存档字段(存档类 来源, 存档类 目标)
    {
        if (来源 == null || 目标 == null) return;
        // Creates a new list so the two slots do not share one; a null source becomes an empty
        // list.
        目标.成就_已解锁编号 = 来源.成就_已解锁编号 != null ? new List<int>(来源.成就_已解锁编号) : new List<int>();
        目标.成就_累计镶嵌宝石数 = 来源.成就_累计镶嵌宝石数;
        目标.成就_累计添加词条数 = 来源.成就_累计添加词条数;
        目标.成就_远征完成次数 = 来源.成就_远征完成次数;
        目标.成就_作物收获次数 = 来源.成就_作物收获次数;
        目标.成就_传奇Boss击杀数 = 来源.成就_传奇Boss击杀数;
        目标.成就_累计Boss击杀数 = 来源.成就_累计Boss击杀数;
        目标.成就_累计简历招募次数 = 来源.成就_累计简历招募次数;
        目标.成就_累计十连抽次数 = 来源.成就_累计十连抽次数;
        目标.成就_累计二阶转职次数 = 来源.成就_累计二阶转职次数;
    }

    public 存档类 获取当前玩家存档类()
    {
        return 获取当前存档();
    }

    /// <summary>
    /// Returns the first character whose Cname matches exactly, searching 玩家区, then 待战区, then 招募区.
    /// It returns null for an empty name, when there is no current slot, or when nothing matches.
    /// </summary>
    public 角色存档 获取角色存档(string 角色名称)
    {
        if (string.IsNullOrEmpty(角色名称))
        {
            return null;
        }

        var 存档 = 获取当前存档();
        if (存档 == null)
        {
            return null;
        }

        角色存档 查找(List<角色存档> 列表)
        {
            if (列表 == null)
            {
                return null;
            }

            for (int i = 0; i < 列表.Count; i++)
            {
                var 角色 = 列表[i];
                if (角色 != null && 角色.Cname == 角色名称)
                {
                    return 角色;
                }
            }
            return null;
        }

        return 查找(存档.玩家区) ?? 查找(存档.待战区) ?? 查找(存档.招募区);
    }

    public GameObject 获取角色外观预制体(角色存档 角色存档)
    {
        if (角色存档 == null)
        {
            return null;
        }

        // The portrait class overrides the real class only when 立绘职业已设置 is true.
        var 职业 = 角色存档.立绘职业已设置 ? 角色存档.立绘职业 : 角色存档.角色职业;
        return 获取角色外观预制体(职业, 角色存档.立绘索引, 角色存档.使用独立皮肤预制体, 角色存档.当前皮肤资源路径);
    }

    /// <summary>
    /// An independent skin path is tried first. If that path is unset or loads nothing, the class
    /// portrait table is used. An out-of-range index falls back to entry 0, e.g. index 5 on a
    /// 3-entry table returns entry 0. An empty table gives null.
    /// </summary>
    public GameObject 获取角色外观预制体(character.职业 职业, int 立绘索引, bool 使用独立皮肤, string 独立皮肤资源路径)
    {
        if (使用独立皮肤 && !string.IsNullOrEmpty(独立皮肤资源路径))
        {
            var 皮肤预制体 = 从缓存读取角色外观资源(独立皮肤资源路径);
            if (皮肤预制体 != null)
            {
                return 皮肤预制体;
            }
        }

        var 立绘表 = 获取角色立绘表(职业);
        if (立绘表 == null || 立绘表.Count == 0)
        {
            return null;
        }

        if (立绘索引 < 0 || 立绘索引 >= 立绘表.Count)
        {
            立绘索引 = 0;
        }

        return 立绘表[立绘索引];
    }

    /// <summary>
    /// Advanced classes share their base class's portrait table. Unknown classes, or a missing 层级
    /// or 角色表, return a new empty list instead of null.
    /// </summary>
    private List<GameObject> 获取角色立绘表(character.职业 职业)
    {
        if (层级.Instance == null || 层级.Instance.角色表 == null)
        {
            return new List<GameObject>();
        }

        switch (职业)
        {
            case character.职业.刺客:
            case character.职业.忍者:
            case character.职业.暗影猎手:
                return 层级.Instance.角色表.刺客立绘表;
            case character.职业.法师:
            case character.职业.冰法师:
            case character.职业.雷法师:
                return 层级.Instance.角色表.法师立绘表;
            case character.职业.炼金术士:
            case character.职业.发明家:
            case character.职业.火焰术士:
                return 层级.Instance.角色表.炼金术士立绘表;
            case character.职业.剑宗:
                return 层级.Instance.角色表.剑宗立绘表;
            case character.职业.精灵游侠:
                return 层级.Instance.角色表.精灵游侠立绘表;
            case character.职业.战士:
            case character.职业.狂战士:
                return 层级.Instance.角色表.战士立绘表;
            case character.职业.弓箭手:
            case character.职业.猎人:
                return 层级.Instance.角色表.弓箭手立绘表;
            case character.职业.骑士:
                return 层级.Instance.角色表.骑士立绘表;
            case character.职业.武僧:
            case character.职业.气宗:
                return 层级.Instance.角色表.武僧立绘表;
            case character.职业.牧师:
            case character.职业.主教:
            case character.职业.神眷者:
                return 层级.Instance.角色表.牧师立绘表;
            case character.职业.死灵法师:
                return 层级.Instance.角色表.死灵法师立绘表;
            case character.职业.死亡骑士:
                return 层级.Instance.角色表.死亡骑士立绘表;
            case character.职业.守墓人:
                return 层级.Instance.角色表.守墓人立绘表;
            default:
                return new List<GameObject>();
        }
    }

    /// <summary>
    /// 点击「领取奖励」按钮时调用——带重试的领取。
    /// 在 20 秒内每 0.5 秒主动刷新一次 DLC 状态并尝试领取，成功即停止。
    /// </summary>
    /// <param name="dlcAppId">DLC的AppID（0 时不会领取）</param>
    /// <param name="回调">领取成功返回true，超时仍未成功返回false。</param>
    public void 点击领取DLC奖励带重试(uint dlcAppId, Action<bool> 回调)
    {
        StartCoroutine(点击领取DLC奖励重试协程(dlcAppId, 回调));
    }

    /// <summary>
    /// Polls until 20 unscaled seconds have passed, refreshing and trying again every 0.5 s, which
    /// is roughly 40 attempts. The realtime wait keeps polling while the game is paused. The
    /// callback, if not null, fires once with the final result.
    /// </summary>
    private System.Collections.IEnumerator 点击领取DLC奖励重试协程(uint dlcAppId, Action<bool> 回调)
    {
        bool 成功 = false;
        float 截止时间 = Time.unscaledTime + 20f;

        while (Time.unscaledTime < 截止时间)
        {
            // 主动刷新DLC状态（不依赖启动时的缓存）
            var det = 增强SteamDLC检测器.Instance;
            if (det != null)
            {
                det.主动刷新DLC状态(dlcAppId);
            }

            // 尝试发放
            成功 = 尝试领取DLC奖励(dlcAppId);
            if (成功) break;

            yield return new WaitForSecondsRealtime(0.5f);
        }

        回调?.Invoke(成功);
    }

    /// <summary>
    /// 存档加载完成后调用：按当前 Steam DLC 拥有情况，对漏发的支持者包奖励与 DLC 皮肤
    /// （英灵包 / 东方神话包）做兜底发放。皮肤的发放标记记录在存档的补偿已领取ID 字段里。
    /// 协程化 + 分帧重试：刚启动时 Steam 拥有状态可能尚未稳定，需轮询多次。已发过则跳过，不重复发。
    /// </summary>
    public void 尝试自动发放DLC皮肤()
    {
        // Only one run at a time; the handle is cleared in the finally block when the run ends.
        if (_DLC皮肤发放协程 != null) return;
        _DLC皮肤发放协程 = StartCoroutine(自动发放DLC皮肤协程());
    }

    private System.Collections.IEnumerator 自动发放DLC皮肤协程()
    {
        try
        {
            // 1) 等游戏就绪（库存管理/掉率配置/物品管理实例就绪）
            float 等待截止 = Time.unscaledTime + 10f;
            while (Time.unscaledTime < 等待截止)
            {
                if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null
                    && GamePlay.Instance.掉率配置 != null && GamePlay.Instance.物品管理 != null)
                    break;
                yield return new WaitForSecondsRealtime(0.2f);
            }

            // 2) 分帧轮询 Steam DLC 状态，直到全部发完（或达到上限）
            for (int i = 0; i < 40; i++)
            {
                var cur = 获取当前存档();
                if (cur == null)
                    break;

                // Older saves may lack the list, so it is created before any Contains or Add call.
                if (cur.补偿已领取ID == null)
                    cur.补偿已领取ID = new List<string>();

                var det = 增强SteamDLC检测器.Instance;
                if (det != null)
                {
                    // ---- 捐赠侯爵 ----
                    if (!cur.已领取支持者包)
                    {
                        det.主动刷新DLC状态(4463340u);
                        // The slot flag is set only after the grant reports success, so a failed
                        // grant is retried next round.
                        if (det.宽松检测DLC是否已购买(4463340u) && 发放支持者包奖励(true))
                        {
                            cur.已领取支持者包 = true;
                            // Each successful grant is saved at once. A save exception is
                            // swallowed so the remaining grants still run.
                            try { 保存游戏(); } catch { }
                        }
                    }
                    // ---- 英灵包 ----
                    if (!cur.补偿已领取ID.Contains(英灵包皮肤发放标记))
                    {
                        det.主动刷新DLC状态(英灵包DLCAppID);
                        if (det.宽松检测DLC是否已购买(英灵包DLCAppID))
                        {
                            招募 英灵包招募脚本 = (层级.Instance != null && 层级.Instance.招募UI != null)
                                ? 层级.Instance.招募UI.GetComponent<招募>()
                                : null;
                            // The marker is added only when the skins actually reached the bag, so
                            // a missing 招募 component or a failed grant is retried next round.
                            if (英灵包招募脚本 != null && 英灵包招募脚本.发放英灵包皮肤到背包())
                            {
                                cur.补偿已领取ID.Add(英灵包皮肤发放标记);
                                try { 保存游戏(); } catch { }
                            }
                        }
                    }
                    // ---- 东方神话包 ----
                    if (!cur.补偿已领取ID.Contains(东方神话包皮肤发放标记))
                    {
                        det.主动刷新DLC状态(4539660u);
                        if (det.宽松检测DLC是否已购买(4539660u))
                        {
                            招募 神话包招募脚本 = (层级.Instance != null && 层级.Instance.招募UI != null)
                                ? 层级.Instance.招募UI.GetComponent<招募>()
                                : null;
                            if (神话包招募脚本 != null && 神话包招募脚本.发放东方神话皮肤到背包())
                            {
                                cur.补偿已领取ID.Add(东方神话包皮肤发放标记);
                                try { 保存游戏(); } catch { }
                            }
                        }
                    }

                    if (cur.已领取支持者包 && cur.补偿已领取ID.Contains(英灵包皮肤发放标记) && cur.补偿已领取ID.Contains(东方神话包皮肤发放标记))
                        break;
                }

                yield return new WaitForSecondsRealtime(0.5f);
            }
        }
        finally
        {
            _DLC皮肤发放协程 = null;
        }
    }

    /// <summary>
    /// Returns false for app ID 0 or when the detector is missing or reports no purchase. On
    /// success it marks the current slot's supporter flag but does not itself call 保存游戏.
    /// </summary>
    private bool 尝试领取DLC奖励(uint dlcAppId)
    {
        if (dlcAppId == 0)
        {
            return false;
        }

        var det = 增强SteamDLC检测器.Instance;
        if (det == null || !det.宽松检测DLC是否已购买(dlcAppId))
        {
            return false;
        }

        bool 成功 = 发放支持者包奖励(true);
        if (成功)
        {
            var 存档 = 获取当前存档();
            if (存档 != null)
            {
                存档.已领取支持者包 = true;
            }
        }
        return 成功;
    }

}
