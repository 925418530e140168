/*
 * Groups several bullet segments under one container and returns the container to the pool only
 * after every segment has ended. Registration copies the given segments, skipping nulls and any
 * bullet on the container itself. Each ending segment deactivates itself through the notify call,
 * and the container is returned when none remain active. A flag blocks a second return until the
 * next enable or registration.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 头尾拼接组合子弹容器：统一追踪所有命中结束的分段，
/// 全部分段结束后，容器自身归还对象池。
/// </summary>
public class 组合子弹容器 : MonoBehaviour
{
    private readonly List<子弹Base> _子弹列表 = new List<子弹Base>(16);
    private bool _已安排归还;

    /// <summary>
    /// 在实例化分段子弹后调用，登记旗下全部分段。
    /// </summary>
    public void 初始化(Transform 根节点, List<子弹Base> 子弹列表)
    {
        _子弹列表.Clear();

        if (子弹列表 != null)
        {
            for (int i = 0; i < 子弹列表.Count; i++)
            {
                子弹Base 子弹 = 子弹列表[i];
                if (子弹 == null) continue;
                // Excluding a bullet on the container itself keeps its deactivation from hiding
                // the container before the return call.
                if (子弹.transform == transform) continue; // 跳过挂在容器自身上的子弹
                _子弹列表.Add(子弹);
            }
        }

        _已安排归还 = false;
    }

    /// <summary>
    /// 容器从子弹池取出时，确保全部分段都已重新显示
    /// （防御性兜底：若取出流程只激活容器而未显式激活分段，
    /// 分段会永久停在 SetActive(false) 池态）。
    /// </summary>
    private void OnEnable()
    {
        // Resetting here lets a pooled container be returned again after its next use.
        _已安排归还 = false;
        for (int i = 0; i < _子弹列表.Count; i++)
        {
            子弹Base 子弹 = _子弹列表[i];
            if (子弹 == null) continue;
            // Reactivates segments deactivated during the previous use, which restarts their own
            // OnEnable logic.
            if (!子弹.gameObject.activeSelf)
                子弹.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 某个分段命中结束时由其自身调用。
    /// 关键：
    /// 1) 先显式 SetActive(false) 该分段，避免分段游离可见；
    /// 2) 仅当所有分段都已非激活时才归还容器，绝不二次归还。
    /// </summary>
    public void 通知子弹结束(子弹Base 子弹)
    {
        if (子弹 != null && 子弹.gameObject.activeSelf)
            子弹.gameObject.SetActive(false);

        if (_已安排归还) return;

        // Any segment still active cancels the return. With three segments, only the third
        // notification gets past this loop.
        for (int i = 0; i < _子弹列表.Count; i++)
        {
            子弹Base 分段 = _子弹列表[i];
            if (分段 != null && 分段.gameObject.activeSelf)
                return;
        }

        _已安排归还 = true;
        子弹对象池辅助.归还子弹(gameObject);
    }
}
