/*
 * Tracks Steam API initialisation as a small state machine and retries it with capped exponential
 * backoff. It starts in 未初始化 and does not poll on its own. Calls from the diagnostics menu to
 * 强制重新初始化 or 重置Steam状态 invoke SteamManager.EnsureInitialized through reflection and move the state
 * to 初始化中. Update then checks every five seconds whether SteamManager reports it is initialised.
 * State changes go through 更新状态, which raises 状态变化事件 only on a real change.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using Steamworks;
using UnityEngine;

/// <summary>
/// 增强型Steam状态管理器
/// 负责Steam初始化状态监控、诊断和自动恢复
/// </summary>
public class 增强Steam状态管理器 : MonoBehaviour
{
    public static 增强Steam状态管理器 Instance { get; private set; }

    [Header("诊断设置")]
    /// <summary>是否启用Steam API重置功能</summary>
    [Tooltip("启用Steam API重置功能")]
    public bool 启用API重置 = true;

    [Header("重试配置")]
    /// <summary>最大重试次数</summary>
    [Tooltip("最大重试次数")]
    public int 最大重试次数 = 20;

    /// <summary>基础重试间隔</summary>
    [Tooltip("基础重试间隔（秒）")]
    public float 基础重试间隔 = 1f;

    /// <summary>最大重试间隔</summary>
    [Tooltip("最大重试间隔（秒）")]
    public float 最大重试间隔 = 30f;

    [Header("状态监控")]
    /// <summary>状态检查间隔</summary>
    [Tooltip("状态检查间隔（秒）")]
    public float 状态检查间隔 = 5f;

    /// <summary>异常状态阈值</summary>
    [Tooltip("异常状态阈值（连续失败次数）")]
    public int 异常状态阈值 = 5;

    private int _连续失败次数;
    private float _下次重试时间;
    private float _下次状态检查时间;
    private float _下次Update驱动时间;
    private DateTime _最后成功时间 = DateTime.MinValue;
    private bool _Steam曾成功初始化;

    private const float Update驱动间隔秒 = 5f;

    /// <summary>
    /// Steam当前状态
    /// </summary>
    public Steam状态 当前状态 { get; private set; }

    /// <summary>
    /// 状态详情描述
    /// </summary>
    public string 状态详情 { get; private set; } = "";

    /// <summary>
    /// 总重试次数
    /// </summary>
    public int 总重试次数 { get; private set; }

    /// <summary>
    /// 成功初始化次数
    /// </summary>
    public int 成功初始化次数 { get; private set; }

    /// <summary>
    /// Steam状态变化事件
    /// </summary>
    public event Action<Steam状态> 状态变化事件;

    /// <summary>
    /// 确保实例存在
    /// </summary>
    public static 增强Steam状态管理器 确保实例()
    {
        if (Instance != null) return Instance;

        GameObject managerObj = new GameObject("增强Steam状态管理器");
        DontDestroyOnLoad(managerObj);
        Instance = managerObj.AddComponent<增强Steam状态管理器>();
        return Instance;
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        更新状态(Steam状态.未初始化, "等待手动Steam诊断");
    }

    private void Update()
    {
        // 常规状态轮询已关闭，仅在初始化中时定期检查结果；需要时通过「强制重新初始化」手动触发。
        if (当前状态 != Steam状态.初始化中 || Time.unscaledTime < _下次Update驱动时间) return;
        _下次Update驱动时间 = Time.unscaledTime + Update驱动间隔秒;
        执行状态检查();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// 强制重新初始化Steam（诊断菜单调用）
    /// </summary>
    public void 强制重新初始化()
    {
        // Resetting the counters lifts the retry cap. _下次重试时间 is kept, so a call inside the
        // current backoff window returns without retrying.
        总重试次数 = 0;
        _连续失败次数 = 0;
        尝试重新初始化();
    }

    /// <summary>
    /// 重置Steam状态（诊断菜单调用）
    /// </summary>
    public void 重置Steam状态()
    {
        try
        {
            尝试关闭SteamAPI();
            清理状态();
            // WaitForSeconds uses scaled time, so this delay stalls while Time.timeScale is 0.
            StartCoroutine(延迟重新初始化(2f));
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// 获取诊断信息
    /// </summary>
    public string 获取诊断信息()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"当前状态: {当前状态}");
        sb.AppendLine($"状态详情: {状态详情}");
        sb.AppendLine($"连续失败次数: {_连续失败次数}");
        sb.AppendLine($"总重试次数: {总重试次数}");
        sb.AppendLine($"成功初始化次数: {成功初始化次数}");
        return sb.ToString();
    }

    /// <summary>
    /// Steam是否处于健康状态
    /// </summary>
    public bool 是否处于健康状态()
    {
        return 当前状态 == Steam状态.已初始化 && _连续失败次数 < 异常状态阈值;
    }

    /// <summary>
    /// 获取Steam初始化状态
    /// </summary>
    public bool 获取Steam初始化状态()
    {
        try
        {
            if (SteamManager.Initialized)
            {
                return true;
            }
        }
        catch { }

        // If SteamManager cannot be queried, the last recorded state decides.
        return 当前状态 == Steam状态.已初始化;
    }

    private void 开始状态监控()
    {
        执行状态检查();
    }

    private void 执行状态检查()
    {
        try
        {
            if (SteamManager.Initialized)
            {
                // Counters change only on the transition into 已初始化, so staying initialised does
                // not inflate 成功初始化次数.
                if (当前状态 != Steam状态.已初始化)
                {
                    更新状态(Steam状态.已初始化, "Steam API已初始化");
                    _Steam曾成功初始化 = true;
                    _最后成功时间 = DateTime.Now;
                    _连续失败次数 = 0;
                    成功初始化次数++;
                }
            }
            else
            {
                if (当前状态 == Steam状态.已初始化)
                {
                    _连续失败次数++;
                    // With the default threshold of 5, a single loss reports 初始化失败; escalation to
                    // 状态异常 needs the count to reach 5.
                    if (_连续失败次数 >= 异常状态阈值)
                    {
                        更新状态(Steam状态.状态异常, $"连续{_连续失败次数}次检测到Steam未初始化");
                    }
                    else
                    {
                        更新状态(Steam状态.初始化失败, "Steam API未初始化");
                    }
                }
                else if (当前状态 == Steam状态.未初始化)
                {
                    // In 初始化中, no new attempt is started here; the state holds and Update keeps
                    // polling.
                    尝试重新初始化();
                }
            }
        }
        catch (Exception)
        {
            更新状态(Steam状态.状态异常, "状态检查异常");
        }
    }

    private void 尝试重新初始化()
    {
        if (总重试次数 >= 最大重试次数)
        {
            return;
        }

        if (Time.unscaledTime < _下次重试时间)
        {
            return;
        }

        总重试次数++;
        _连续失败次数++;

        // Backoff with the default base of 1 s: one failure gives 1.5 s and three give 3.375 s.
        // From nine failures (1.5⁹ ≈ 38.4) it is capped at 30 s.
        float 退避延迟 = Mathf.Min(
            基础重试间隔 * Mathf.Pow(1.5f, _连续失败次数),
            最大重试间隔);
        _下次重试时间 = Time.unscaledTime + 退避延迟;

        更新状态(Steam状态.初始化中, $"第{总重试次数}次重试初始化");

        try
        {
            var 反射方法 = typeof(SteamManager).GetMethod("EnsureInitialized",
                BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);

            if (反射方法 != null)
            {
                // The return value is ignored; success shows up later when 执行状态检查 sees
                // SteamManager.Initialized.
                反射方法.Invoke(null, null);
            }
        }
        catch (Exception)
        {
        }
    }

    private void 尝试关闭SteamAPI()
    {
        try
        {
            var 反射方法 = typeof(SteamManager).GetMethod("Shutdown",
                BindingFlags.Public | BindingFlags.Static);

            if (反射方法 != null)
            {
                反射方法.Invoke(null, null);
            }
        }
        catch (Exception)
        {
        }
    }

    private void 清理状态()
    {
        // Assigns directly instead of calling 更新状态, so no 状态变化事件 is raised for this reset.
        当前状态 = Steam状态.未初始化;
        状态详情 = "已清理状态";
        _连续失败次数 = 0;
        总重试次数 = 0;
        _下次重试时间 = 0f;
    }

    private IEnumerator 延迟重新初始化(float 延迟秒数)
    {
        yield return new WaitForSeconds(延迟秒数);
        尝试重新初始化();
    }

    private void 更新状态(Steam状态 新状态, string 详情 = "")
    {
        // A repeated state keeps its old detail; e.g. a second retry while already 初始化中 still
        // shows "第1次重试初始化".
        if (当前状态 != 新状态)
        {
            当前状态 = 新状态;
            状态详情 = 详情;

            状态变化事件?.Invoke(新状态);
        }
    }

    /// <summary>
    /// Steam状态枚举
    /// </summary>
    public enum Steam状态
    {
        未初始化,
        初始化中,
        已初始化,
        初始化失败,
        状态异常,
        需要重置
    }
}
