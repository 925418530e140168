/*
 * Keeps its own copy of the key list, shows one translated line at a time, and advances on a left
 * click or when the auto-play time is due, as the flags allow.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// 新手引导的对话框，挂在 任务UI.对话UI 上。
/// 按顺序逐句显示一组本地化 Key 的译文；点击（或自动播放时到时）进入下一句，最后一句之后关闭并回调。
/// </summary>
public class 对话UI : MonoBehaviour
{
    public TextMeshProUGUI 对话文本;

    public bool 是否正在播放 { get; private set; }

    private readonly List<string> _Key序列 = new List<string>();
    private int _当前句;
    private bool _自动播放;
    private float _自动播放间隔;
    private float _下一句时间;
    private bool _点击继续;
    private Action _结束回调;
    private int _开始帧;

    public void 播放对话_用Key序列(List<string> Key序列, bool 自动播放, float 自动播放间隔, Action 结束回调, bool 点击继续)
    {
        _Key序列.Clear();
        if (Key序列 != null)
        {
            _Key序列.AddRange(Key序列);
        }
        _当前句 = 0;
        _自动播放 = 自动播放;
        // A negative interval becomes 0, so with auto-play on each line advances on the next
        // eligible frame.
        _自动播放间隔 = Mathf.Max(0f, 自动播放间隔);
        _点击继续 = 点击继续;
        _结束回调 = 结束回调;

        // An empty or null list ends at once: the callback still runs and the object is hidden if
        // it was active.
        if (_Key序列.Count == 0)
        {
            结束对话();
            return;
        }

        是否正在播放 = true;
        // 触发对话的那次点击不算作“下一句”。
        _开始帧 = Time.frameCount;
        gameObject.SetActive(true);
        显示当前句();
    }

    private void Update()
    {
        if (!是否正在播放 || Time.frameCount == _开始帧)
        {
            return;
        }

        if ((_点击继续 && Input.GetMouseButtonDown(0)) || (_自动播放 && Time.unscaledTime >= _下一句时间))
        {
            _当前句++;
            if (_当前句 >= _Key序列.Count)
            {
                结束对话();
                return;
            }
            显示当前句();
        }
    }

    /// <summary>
    /// 播放中被关闭时按播放结束处理，回调照常执行（任务UI 由回调恢复）。
    /// </summary>
    private void OnDisable()
    {
        if (是否正在播放)
        {
            结束对话();
        }
    }

    private void 显示当前句()
    {
        _下一句时间 = Time.unscaledTime + _自动播放间隔;
        if (对话文本 != null)
        {
            对话文本.text = I2.Loc.LocalizationManager.GetTranslation(_Key序列[_当前句]);
        }
    }

    private void 结束对话()
    {
        是否正在播放 = false;
        Action 回调 = _结束回调;
        // The callback is cleared before SetActive(false) runs OnDisable; since 是否正在播放 is already
        // false there, the end is not repeated and the callback runs once.
        _结束回调 = null;
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
        回调?.Invoke();
    }
}
