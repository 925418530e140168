/*
 * Forwards pointer enter and exit to a 掉落展示项信息 on the same GameObject, adding one in Awake if none
 * exists, so prefabs that still carry this component get the newer tooltip behaviour.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 旧版奖励表格控件的兼容壳。
/// 历史预制体可能仍挂着它；真正行为迁移到 `掉落展示项信息`，避免继续维护两套悬浮提示逻辑。
/// </summary>
[Obsolete("旧奖励展示组件已弃用，请改用 掉落展示项信息。")]
public class 奖励物信息 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private 掉落展示项信息 新版组件;

    private void Awake()
    {
        新版组件 = GetComponent<掉落展示项信息>();
        if (新版组件 == null)
        {
            新版组件 = gameObject.AddComponent<掉落展示项信息>();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        新版组件?.OnPointerEnter(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        新版组件?.OnPointerExit(eventData);
    }

    /// <summary>
    /// Null event data is fine here because the forwarded handlers never read it.
    /// </summary>
    public void 鼠标进入()
    {
        OnPointerEnter(null);
    }

    public void 鼠标离开()
    {
        OnPointerExit(null);
    }
}
