/*
 * Decides whether the current player owns a Steam DLC by answering from layered caches before
 * asking the Steam API. A query passes through a short-term result cache, a per-session set of
 * confirmed IDs and PlayerPrefs flags. Only after those does it run SteamApps subscription and
 * install checks. A positive Steam answer is written to the session set and persistent flags, so
 * confirmed ownership also answers later sessions. When Steam is not ready or the account is
 * offline, cached ownership is honoured only if Steam has been ready at some point, and the ID is
 * queued for a later recheck. A DlcInstalled_t callback marks newly installed DLC as owned, and
 * Update evicts expired short-term entries.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// 增强型Steam DLC检测器
/// 主动检测DLC拥有权，带缓存与重试
/// </summary>
public class 增强SteamDLC检测器 : MonoBehaviour
{
    public static 增强SteamDLC检测器 Instance { get; private set; }

    [Header("检测配置")]
    [Tooltip("支持者包DLC App ID")]
    public const uint 支持者包DLCAppId = 4463340u;

    /// <summary>启用自动恢复</summary>
    [Tooltip("启用自动恢复")]
    public bool 启用自动恢复 = true;

    [Header("重试配置")]
    /// <summary>最大重试次数</summary>
    [Tooltip("最大重试次数")]
    public int 最大重试次数 = 15;

    /// <summary>基础重试间隔</summary>
    [Tooltip("基础重试间隔（秒）")]
    public float 基础重试间隔 = 1.5f;

    /// <summary>最大重试间隔</summary>
    [Tooltip("最大重试间隔（秒）")]
    public float 最大重试间隔 = 45f;

    [Header("缓存配置")]
    /// <summary>短期缓存时间</summary>
    [Tooltip("短期缓存时间（秒）")]
    public float 短期缓存时间 = 10f;

    /// <summary>
    /// Gates 尝试宽松缓存兜底. It is set whenever a readiness check succeeds and cleared only by 刷新所有DLC状态.
    /// </summary>
    private bool _steam曾经就绪;
    private int _初始化重试次数;
    private float _下次初始化重试时间;
    private float _最后成功检测时间;

    /// <summary>
    /// Two PlayerPrefs key families exist: the per-user key adds a Steam ID suffix, and the global
    /// key does not. A 1 under either one counts as owned.
    /// </summary>
    private const string DLC持久缓存键前缀 = "EnhancedSteamDLC_Owned_";
    private const string DLC全局缓存键前缀 = "EnhancedSteamDLC_Owned_Global_";
    private const float Update驱动间隔秒 = 5f;
    private const float 缓存检查间隔秒 = 10f;

    private float _下次Update驱动时间;
    private float _下次缓存检查时间;

    private readonly HashSet<uint> _本会话已确认拥有DLC = new HashSet<uint>();
    /// <summary>
    /// IDs waiting for a recheck once Steam can answer, consumed by 处理待检测DLC列表.
    /// </summary>
    private readonly HashSet<uint> _待Steam就绪后复查DLC = new HashSet<uint>();
    /// <summary>
    /// This dictionary and 283 form one cache entry and are always written or removed together;
    /// 尝试读取短期缓存 needs both.
    /// </summary>
    private readonly Dictionary<uint, bool> _检测结果缓存 = new Dictionary<uint, bool>();
    private readonly Dictionary<uint, float> _检测时间缓存 = new Dictionary<uint, float>();
    /// <summary>
    /// Counts rechecks per ID so that 处理待检测DLC列表 stops at 最大重试次数.
    /// </summary>
    private readonly Dictionary<uint, int> _DLC重试次数 = new Dictionary<uint, int>();

    private Callback<DlcInstalled_t> _dlc安装回调;

    /// <summary>
    /// 确保实例存在
    /// </summary>
    public static 增强SteamDLC检测器 确保实例()
    {
        if (Instance != null) return Instance;

        GameObject exObj = new GameObject("增强SteamDLC检测器");
        DontDestroyOnLoad(exObj);
        // AddComponent runs Awake immediately, and Awake also assigns Instance; the assignment
        // here repeats it.
        Instance = exObj.AddComponent<增强SteamDLC检测器>();
        return Instance;
    }

    private void Awake()
    {
        // A second instance destroys itself, so Instance always refers to the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // This only succeeds if SteamManager is already initialised when Awake runs.
        尝试注册Steam回调();
    }

    private void Update()
    {
        // Unscaled time keeps cache expiry running while Time.timeScale is 0.
        float 当前非暂停时间 = Time.unscaledTime;

        if (当前非暂停时间 >= _下次缓存检查时间)
        {
            _下次缓存检查时间 = 当前非暂停时间 + 缓存检查间隔秒;
            检查缓存有效性();
        }

        if (当前非暂停时间 < _下次Update驱动时间)
        {
            return;
        }

        _下次Update驱动时间 = 当前非暂停时间 + Update驱动间隔秒;
    }

    private void OnDestroy()
    {
        try
        {
            // A failure while disposing is ignored so that the reference is still cleared.
            _dlc安装回调?.Dispose();
        }
        catch { }
        _dlc安装回调 = null;
    }

    /// <summary>
    /// 检测DLC是否已购买
    /// 优先级：内存缓存 -> 持久缓存 -> Steam API检测
    /// </summary>
    public bool 检测DLC是否已购买(uint dlcAppId)
    {
        // App ID 0 is treated as "no DLC" and is never owned.
        if (dlcAppId == 0u)
        {
            return false;
        }

        // 检查短期缓存
        if (尝试读取短期缓存(dlcAppId, out var 结果))
        {
            return 结果;
        }

        // 检查内存缓存
        if (_本会话已确认拥有DLC.Contains(dlcAppId))
        {
            写入短期缓存(dlcAppId, true);
            return true;
        }

        // 检查持久缓存
        if (读取持久缓存(dlcAppId))
        {
            _本会话已确认拥有DLC.Add(dlcAppId);
            写入短期缓存(dlcAppId, true);
            return true;
        }

        // Steam未就绪时，仅允许缓存兜底命中
        if (!SteamIsInitialized())
        {
            if (尝试宽松缓存兜底(dlcAppId))
            {
                _待Steam就绪后复查DLC.Add(dlcAppId);
                return true;
            }

            _待Steam就绪后复查DLC.Add(dlcAppId);
            return false;
        }

        // Steam API就绪，执行检测
        return 立即检测DLC拥有权(dlcAppId);
    }

    /// <summary>
    /// 宽松检测DLC是否已购买
    /// </summary>
    public bool 宽松检测DLC是否已购买(uint dlcAppId, string 关联标识 = null)
    {
        // Candidate lists work like this: ID 0 with identifier "transmog_01" tries only the
        // supporter pack, while ID 5 with "Supporter robe" tries 5 and then the supporter pack.
        // The first owned candidate wins.
        var 候选列表 = 收集候选DLCAppId(dlcAppId, 关联标识);
        for (int i = 0; i < 候选列表.Count; i++)
        {
            if (检测DLC是否已购买(候选列表[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 主动刷新DLC状态
    /// </summary>
    public void 主动刷新DLC状态(uint dlcAppId)
    {
        // Drops the short-term entry and retry count so the next query reaches Steam. Session and
        // persistent ownership are kept, so a confirmed DLC still reports owned.
        _检测结果缓存.Remove(dlcAppId);
        _检测时间缓存.Remove(dlcAppId);
        _DLC重试次数.Remove(dlcAppId);

        if (dlcAppId != 0u)
        {
            _待Steam就绪后复查DLC.Add(dlcAppId);
        }

        if (!SteamIsInitialized())
        {
            return;
        }

        if (dlcAppId != 0u && Steam账号已登录())
        {
            立即检测DLC拥有权(dlcAppId);
        }
    }

    /// <summary>
    /// 刷新所有DLC状态
    /// </summary>
    public void 刷新所有DLC状态()
    {
        // Clears all in-memory state and readiness. PlayerPrefs flags stay and still answer
        // 检测DLC是否已购买 directly, but the fallback path stays closed until Steam is seen ready again.
        _检测结果缓存.Clear();
        _检测时间缓存.Clear();
        _本会话已确认拥有DLC.Clear();
        _待Steam就绪后复查DLC.Clear();
        _DLC重试次数.Clear();

        _steam曾经就绪 = false;
        _初始化重试次数 = 0;
        _下次初始化重试时间 = 0f;
    }

    /// <summary>
    /// 标记DLC已拥有
    /// </summary>
    public void 标记DLC已拥有(uint dlcAppId)
    {
        if (dlcAppId == 0u)
        {
            return;
        }

        _本会话已确认拥有DLC.Add(dlcAppId);
        _待Steam就绪后复查DLC.Remove(dlcAppId);
        // Writes both persistent keys and calls PlayerPrefs.Save, so ownership survives a crash.
        写入持久缓存(dlcAppId);
    }

    /// <summary>
    /// 获取DLC诊断文本（供外部日志收集）
    /// </summary>
    public string 获取DLC诊断文本(uint dlcAppId)
    {
        bool 从会话缓存已拥有 = _本会话已确认拥有DLC.Contains(dlcAppId);
        bool 从持久缓存已拥有 = 读取持久缓存(dlcAppId);
        bool Steam已初始化 = SteamIsInitialized();
        bool 是否已登录 = false;
        bool Steam已安装DLC = false;
        bool Steam已订阅DLC = false;

        if (Steam已初始化)
        {
            // Each Steam call is wrapped separately, so one failure leaves the others' values
            // intact and the report is still produced.
            try { 是否已登录 = SteamUser.BLoggedOn(); } catch { }

            if (是否已登录)
            {
                try { Steam已安装DLC = SteamApps.BIsDlcInstalled(new AppId_t(dlcAppId)); } catch { }
                try { Steam已订阅DLC = SteamApps.BIsSubscribedApp(new AppId_t(dlcAppId)); } catch { }
            }
        }

        // Unlike 检测DLC是否已购买, this reads every source regardless of the short-term cache and
        // readiness history, and it writes no cache.
        bool 最终判定 = 从会话缓存已拥有 || 从持久缓存已拥有 || Steam已安装DLC || Steam已订阅DLC;

        return
            $"AppID={dlcAppId}\n" +
            $"Steam初始化={Steam已初始化}, 已登录={是否已登录}\n" +
            $"会话缓存={从会话缓存已拥有}, 持久缓存={从持久缓存已拥有}\n" +
            $"DLC已安装={Steam已安装DLC}, DLC已订阅={Steam已订阅DLC}\n" +
            $"最终判定={最终判定}\n" +
            $"Steam曾经就绪={_steam曾经就绪}\n" +
            $"重试次数={_初始化重试次数}/{最大重试次数}";
    }

    /// <summary>
    /// 获取增强诊断信息
    /// </summary>
    public string 获取增强诊断信息()
    {
        System.Text.StringBuilder 诊断信息 = new System.Text.StringBuilder();
        诊断信息.AppendLine($"Steam曾经就绪: {_steam曾经就绪}");
        诊断信息.AppendLine($"初始化重试次数: {_初始化重试次数}/{最大重试次数}");
        诊断信息.AppendLine($"会话缓存DLC数: {_本会话已确认拥有DLC.Count}");
        诊断信息.AppendLine($"待检测DLC数: {_待Steam就绪后复查DLC.Count}");
        诊断信息.AppendLine($"结果缓存数: {_检测结果缓存.Count}");

        if (_本会话已确认拥有DLC.Count > 0)
        {
            诊断信息.AppendLine("已确认拥有的DLC:");
            foreach (var dlc in _本会话已确认拥有DLC)
            {
                诊断信息.AppendLine($"  - DLC {dlc}");
            }
        }

        return 诊断信息.ToString();
    }

    /// <summary>
    /// Steam是否就绪
    /// </summary>
    public bool Steam已就绪()
    {
        // Readiness here requires both API initialisation and an online account, and a true result
        // also unlocks the cache fallback.
        bool 当前就绪 = SteamIsInitialized() && Steam账号已登录();
        if (当前就绪) _steam曾经就绪 = true;
        return 当前就绪;
    }

    /// <summary>
    /// 验证幻化是否可用
    /// </summary>
    public bool 验证幻化可用(幻化base 幻化)
    {
        if (幻化 == null) return false;
        if (!幻化.需要DLC) return true;
        // The identifier "幻化ID|name" lets supporter-pack keywords in either part add the supporter
        // pack as a second candidate.
        return 宽松检测DLC是否已购买(幻化.DLC_AppID, $"{幻化.幻化ID}|{幻化.name}");
    }

    // ==================== 内部方法 ====================

    private bool SteamIsInitialized()
    {
        try
        {
            if (SteamManager.Initialized)
            {
                _steam曾经就绪 = true;
                return true;
            }

            // Looks for a public static parameterless EnsureInitialized on SteamManager. If the
            // method returns anything other than a bool, the cast throws and the catch reports
            // false.
            var 反射方法 = typeof(SteamManager).GetMethod("EnsureInitialized",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, Type.EmptyTypes, null);

            if (反射方法 != null)
            {
                bool 结果 = (bool)反射方法.Invoke(null, null);
                if (结果) _steam曾经就绪 = true;
                return 结果;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    private bool Steam账号已登录()
    {
        // This checks SteamManager.Initialized directly, without the EnsureInitialized attempt.
        if (!SteamManager.Initialized)
        {
            return false;
        }

        try
        {
            return SteamUser.BLoggedOn();
        }
        catch
        {
            return false;
        }
    }

    private void 尝试注册Steam回调()
    {
        if (_dlc安装回调 != null)
        {
            return;
        }

        if (!SteamManager.Initialized)
        {
            return;
        }

        try
        {
            _dlc安装回调 = Callback<DlcInstalled_t>.Create(收到DLC安装回调);
        }
        catch { }
    }

    private bool 立即检测DLC拥有权(uint dlcAppId)
    {
        try
        {
            // An offline account cannot answer ownership queries, so only the cache fallback
            // applies. The stale short-term entry is dropped so the next query tries again.
            if (!Steam账号已登录())
            {
                if (尝试宽松缓存兜底(dlcAppId))
                {
                    _待Steam就绪后复查DLC.Add(dlcAppId);
                    return true;
                }

                _待Steam就绪后复查DLC.Add(dlcAppId);
                _检测结果缓存.Remove(dlcAppId);
                _检测时间缓存.Remove(dlcAppId);
                return false;
            }

            AppId_t dlcId = new AppId_t(dlcAppId);
            bool 检测结果 = false;

            try
            {
                // Subscription is checked first, and install state only if it returns false. A
                // throw from either leaves the result false.
                检测结果 = SteamApps.BIsSubscribedApp(dlcId);
            }
            catch { }

            if (!检测结果)
            {
                try
                {
                    检测结果 = SteamApps.BIsDlcInstalled(dlcId);
                }
                catch { }
            }

            if (检测结果)
            {
                标记DLC已拥有(dlcAppId);
                写入短期缓存(dlcAppId, true);
            }
            else
            {
                // Steam said no, but ownership confirmed earlier still wins. The ID stays queued
                // for a recheck.
                if (尝试宽松缓存兜底(dlcAppId))
                {
                    _待Steam就绪后复查DLC.Add(dlcAppId);
                    return true;
                }

                _检测结果缓存.Remove(dlcAppId);
                _检测时间缓存.Remove(dlcAppId);
            }

            // After a definitive Steam answer the ID leaves the queue and the success time is
            // recorded.
            _待Steam就绪后复查DLC.Remove(dlcAppId);
            _最后成功检测时间 = Time.unscaledTime;

            return 检测结果;
        }
        catch (Exception)
        {
            // On an unexpected failure, cached ownership is accepted and the ID is not queued.
            // Otherwise the ID is queued for a recheck.
            if (尝试宽松缓存兜底(dlcAppId))
            {
                _待Steam就绪后复查DLC.Remove(dlcAppId);
                return true;
            }

            _检测结果缓存.Remove(dlcAppId);
            _检测时间缓存.Remove(dlcAppId);
            _待Steam就绪后复查DLC.Add(dlcAppId);
            return false;
        }
    }

    private void 收到DLC安装回调(DlcInstalled_t 回调数据)
    {
        uint dlc编号 = 回调数据.m_nAppID.m_AppId;

        // Installation is taken as proof of ownership and persisted immediately.
        标记DLC已拥有(dlc编号);
    }

    /// <summary>
    /// 宽松缓存兜底
    /// 只看会话缓存与持久缓存，且要求Steam曾经就绪
    /// </summary>
    private bool 尝试宽松缓存兜底(uint dlcAppId)
    {
        // 如果Steam从未就绪过，不允许任何兜底
        if (!_steam曾经就绪)
        {
            return false;
        }

        // The session set bypasses PlayerPrefs; a persistent hit is promoted into it so later
        // lookups stay in memory.
        if (_本会话已确认拥有DLC.Contains(dlcAppId))
        {
            return true;
        }

        // 只有持久缓存有记录才返回true（必须之前确认过拥有）
        if (读取持久缓存(dlcAppId))
        {
            _本会话已确认拥有DLC.Add(dlcAppId);
            return true;
        }

        return false;
    }

    private void 处理待检测DLC列表()
    {
        if (_待Steam就绪后复查DLC.Count == 0) return;

        // The IDs are copied before clearing so that 立即检测DLC拥有权 can re-queue IDs without
        // disturbing this loop.
        List<uint> 待检测列表 = new List<uint>(_待Steam就绪后复查DLC);
        _待Steam就绪后复查DLC.Clear();

        for (int i = 0; i < 待检测列表.Count; i++)
        {
            uint dlc = 待检测列表[i];

            if (!_DLC重试次数.ContainsKey(dlc))
            {
                _DLC重试次数[dlc] = 0;
            }

            // With 最大重试次数 = 15, an ID is rechecked at most 15 times. After that it is cleared from
            // the queue and not re-added.
            if (_DLC重试次数[dlc] < 最大重试次数)
            {
                _DLC重试次数[dlc]++;
                立即检测DLC拥有权(dlc);
            }
        }
    }

    private void 检查缓存有效性()
    {
        // Expired keys are collected first because removing from a dictionary while enumerating it
        // would throw.
        List<uint> 过期列表 = new List<uint>();

        foreach (var 缓存项 in _检测时间缓存)
        {
            if (Time.unscaledTime - 缓存项.Value > 短期缓存时间)
            {
                过期列表.Add(缓存项.Key);
            }
        }

        foreach (uint dlc in 过期列表)
        {
            _检测结果缓存.Remove(dlc);
            _检测时间缓存.Remove(dlc);
        }
    }

    private bool 尝试读取短期缓存(uint dlcAppId, out bool 结果)
    {
        结果 = false;
        // An entry counts only if both halves exist and its age is at most 短期缓存时间. For example,
        // one written at 100 s still hits at 110 s but misses at 110.1 s.
        if (_检测结果缓存.TryGetValue(dlcAppId, out 结果) &&
            _检测时间缓存.TryGetValue(dlcAppId, out var 时间) &&
            Time.unscaledTime - 时间 <= 短期缓存时间)
        {
            return true;
        }
        return false;
    }

    private void 写入短期缓存(uint dlcAppId, bool 结果)
    {
        _检测结果缓存[dlcAppId] = 结果;
        _检测时间缓存[dlcAppId] = Time.unscaledTime;
    }

    private bool 读取持久缓存(uint dlcAppId)
    {
        if (dlcAppId == 0u)
        {
            return false;
        }

        // The per-user key is read first, then the global key as a fallback.
        if (PlayerPrefs.GetInt(获取DLC持久缓存键(dlcAppId), 0) == 1)
        {
            return true;
        }

        return PlayerPrefs.GetInt(获取DLC全局缓存键(dlcAppId), 0) == 1;
    }

    private void 写入持久缓存(uint dlcAppId)
    {
        if (dlcAppId == 0u) return;

        PlayerPrefs.SetInt(获取DLC持久缓存键(dlcAppId), 1);
        PlayerPrefs.SetInt(获取DLC全局缓存键(dlcAppId), 1);
        PlayerPrefs.Save();
    }

    private string 获取DLC全局缓存键(uint dlcAppId)
    {
        return DLC全局缓存键前缀 + dlcAppId.ToString();
    }

    private string 获取DLC持久缓存键(uint dlcAppId)
    {
        // The key is built from the prefix, the app ID, an underscore and the Steam ID, or
        // "Unknown" while Steam is not initialised.
        return DLC持久缓存键前缀 + dlcAppId.ToString() + "_" + 获取当前Steam用户后缀();
    }

    private string 获取当前Steam用户后缀()
    {
        try
        {
            if (SteamManager.Initialized)
            {
                CSteamID 用户 = SteamUser.GetSteamID();
                return 用户.m_SteamID.ToString();
            }
        }
        catch { }

        return "Unknown";
    }

    private List<uint> 收集候选DLCAppId(uint dlcAppId, string 关联标识)
    {
        List<uint> 结果 = new List<uint>();

        if (dlcAppId != 0u && !结果.Contains(dlcAppId))
        {
            结果.Add(dlcAppId);
        }

        if (疑似支持者包内容(关联标识) && !结果.Contains(支持者包DLCAppId))
        {
            结果.Add(支持者包DLCAppId);
        }

        return 结果;
    }

    private bool 疑似支持者包内容(string 关联标识)
    {
        if (string.IsNullOrEmpty(关联标识)) return false;

        // Matching is a case-insensitive substring test; e.g. "12|Transmog Robe" matches
        // "transmog".
        string 小写 = 关联标识.ToLower();
        string[] 关键词 = new string[]
        {
            "支持者包", "supporter", "幻化", "transmog", "森之妖精", "火法师", "白毛修女", "魅魔"
        };

        for (int i = 0; i < 关键词.Length; i++)
        {
            if (小写.Contains(关键词[i].ToLower()))
            {
                return true;
            }
        }

        return false;
    }
}
