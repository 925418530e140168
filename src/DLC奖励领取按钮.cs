/*
 * Button that claims a DLC reward once per player save and keeps its own state in step with the
 * save. Clicking starts 执行领取流程, which calls the save system's retrying claim and waits up to
 * 领取等待超时秒 of unscaled time for its callback. On success it records the claim marker in 补偿已领取ID and
 * saves. 已经领取过 reads that same list, so it drives both the button's interactable state and the
 * hiding. An optional coroutine refreshes diagnostic text from 增强SteamDLC检测器 while the component
 * is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DLC奖励领取按钮 : MonoBehaviour
{
    private const float 领取等待超时秒 = 15f;

    public uint DLCAppId = 1000000;

    // 为空时会使用 DLCAppId 自动拼接唯一标记
    public string 领取标记;

    public GameObject 领取后隐藏对象;
    public bool 领取后隐藏 = true;

    public Button 目标按钮;

    [Header("DLC诊断显示")]
    public bool 启用DLC诊断显示 = true;
    public TextMeshProUGUI DLC诊断文本;
    public float 诊断刷新间隔秒 = 1f;

    private bool _领取中;
    private Coroutine _诊断刷新协程;

    private void Awake()
    {
        if (目标按钮 == null)
        {
            目标按钮 = GetComponent<Button>();
        }
    }

    private void OnEnable()
    {
        if (目标按钮 == null)
        {
            目标按钮 = GetComponent<Button>();
        }

        if (目标按钮 != null)
        {
            // Removing before adding keeps a single listener when the object is re-enabled.
            目标按钮.onClick.RemoveListener(点击领取);
            目标按钮.onClick.AddListener(点击领取);
        }

        刷新可领取状态();
        启动诊断刷新();
    }

    private void OnDisable()
    {
        if (目标按钮 != null)
        {
            目标按钮.onClick.RemoveListener(点击领取);
        }

        停止诊断刷新();
    }

    public void 刷新可领取状态()
    {
        bool 已领取 = 已经领取过();

        if (目标按钮 != null)
        {
            目标按钮.interactable = !已领取;
        }

        // Hiding this object itself triggers OnDisable, which removes the listener and stops the
        // diagnostic coroutine.
        if (领取后隐藏 && 已领取)
        {
            GameObject 目标 = 领取后隐藏对象 != null ? 领取后隐藏对象 : gameObject;
            目标.SetActive(false);
        }

        刷新DLC诊断文本();
    }

    private void 启动诊断刷新()
    {
        if (!启用DLC诊断显示 || DLC诊断文本 == null)
        {
            return;
        }

        if (_诊断刷新协程 != null)
        {
            return;
        }

        _诊断刷新协程 = StartCoroutine(诊断刷新协程());
    }

    private void 停止诊断刷新()
    {
        if (_诊断刷新协程 == null)
        {
            return;
        }

        StopCoroutine(_诊断刷新协程);
        _诊断刷新协程 = null;
    }

    private IEnumerator 诊断刷新协程()
    {
        // The interval is at least 0.2 seconds of real time, so refreshing continues when
        // Time.timeScale is 0. The loop ends once the component or object is inactive and clears
        // the handle, so 启动诊断刷新 can start it again.
        float 间隔 = Mathf.Max(0.2f, 诊断刷新间隔秒);

        while (enabled && gameObject.activeInHierarchy)
        {
            刷新DLC诊断文本();
            yield return new WaitForSecondsRealtime(间隔);
        }

        _诊断刷新协程 = null;
    }

    private void 刷新DLC诊断文本()
    {
        if (!启用DLC诊断显示 || DLC诊断文本 == null)
        {
            return;
        }

        string 领取状态 = 已经领取过() ? "已领取" : "未领取";
        增强SteamDLC检测器 检测器 = 增强SteamDLC检测器.Instance;
        if (检测器 == null)
        {
            DLC诊断文本.text = $"DLC状态({领取状态})\n检测器未初始化";
            return;
        }

        string DLC状态 = 检测器.获取DLC诊断文本(DLCAppId);
        DLC诊断文本.text = $"DLC状态({领取状态})\n{DLC状态}";
    }

    private bool 已经领取过()
    {
        if (层级.Instance == null || 层级.Instance.存档 == null)
        {
            return false;
        }

        存档类 玩家存档 = 层级.Instance.存档.获取当前玩家存档类();
        if (玩家存档 == null)
        {
            return false;
        }

        // A save without the list gets an empty one, so this check and the later Add never hit
        // null.
        if (玩家存档.补偿已领取ID == null)
        {
            玩家存档.补偿已领取ID = new List<string>();
        }

        string 标记 = 获取领取标记();
        return !string.IsNullOrEmpty(标记) && 玩家存档.补偿已领取ID.Contains(标记);
    }

    /// <summary>
    /// An explicit 领取标记 takes priority; otherwise the default 1000000 gives DLC奖励_1000000. With
    /// DLCAppId 0 and no explicit marker there is no marker, so the reward never counts as claimed
    /// and none is recorded.
    /// </summary>
    private string 获取领取标记()
    {
        if (!string.IsNullOrEmpty(领取标记))
        {
            return 领取标记;
        }

        if (DLCAppId == 0)
        {
            return string.Empty;
        }

        return $"DLC奖励_{DLCAppId}";
    }

    public void 点击领取()
    {
        存档 存档系统 = 层级.Instance != null ? 层级.Instance.存档 : null;
        if (存档系统 == null)
        {
            return;
        }

        // _领取中 blocks a second claim while one is still waiting.
        if (_领取中)
        {
            return;
        }

        if (已经领取过())
        {
            刷新可领取状态();
            return;
        }

        StartCoroutine(执行领取流程(存档系统));
    }

    private IEnumerator 执行领取流程(存档 存档系统)
    {
        _领取中 = true;

        if (目标按钮 != null)
        {
            目标按钮.interactable = false;
        }

        bool 已完成 = false;
        bool 领取成功 = false;

        存档系统.点击领取DLC奖励带重试(DLCAppId, 成功 =>
        {
            领取成功 = 成功;
            已完成 = true;
        });

        // If the callback has not run by the deadline, the claim is treated as failed. A late
        // callback only writes the local flags, which are no longer read.
        float 截止时间 = Time.unscaledTime + 领取等待超时秒;
        while (!已完成 && Time.unscaledTime < 截止时间)
        {
            yield return null;
        }

        if (!已完成)
        {
            领取成功 = false;
            已完成 = true;
        }

        _领取中 = false;

        if (!领取成功)
        {
            刷新可领取状态();
            yield break;
        }

        存档类 玩家存档 = 存档系统.获取当前玩家存档类();
        if (玩家存档 != null)
        {
            if (玩家存档.补偿已领取ID == null)
            {
                玩家存档.补偿已领取ID = new List<string>();
            }

            string 标记 = 获取领取标记();
            if (!string.IsNullOrEmpty(标记) && !玩家存档.补偿已领取ID.Contains(标记))
            {
                玩家存档.补偿已领取ID.Add(标记);
            }
        }

        // Exceptions from 保存游戏 are discarded so the final refresh still runs; the marker stays in
        // the in-memory save either way.
        try
        {
            存档系统.保存游戏();
        }
        catch
        {
            // ignored
        }

        刷新可领取状态();
    }
}
