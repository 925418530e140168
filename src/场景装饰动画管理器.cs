/*
 * Drives every 场景装饰动画 under this object from a single Update. On enable it collects those
 * components from all children, inactive ones included, and keeps the ones whose 初始化装饰 reports
 * they need animating. Each frame it passes them the same Time.time.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 场景装饰动画管理器（共享组件，挂在屏幕根物体上）
/// 每屏只有一个Update，统一驱动所有带场景装饰动画组件的植物/装饰物
/// </summary>
public class 场景装饰动画管理器 : MonoBehaviour
{
    private readonly List<场景装饰动画> 装饰表 = new List<场景装饰动画>();

    private void OnEnable()
    {
        重建装饰表();
    }

    /// <summary>
    /// 重建装饰表。
    /// 收集所有带场景装饰动画组件且动画类型不为"无"的子物体
    /// </summary>
    public void 重建装饰表()
    {
        装饰表.Clear();
        场景装饰动画[] 全部 = GetComponentsInChildren<场景装饰动画>(true);
        foreach (场景装饰动画 动画 in 全部)
        {
            if (动画 == null) continue;
            if (动画.类型 == 场景装饰动画.动画类型.无) continue;
            if (动画.初始化装饰())
            {
                装饰表.Add(动画);
            }
        }
    }

    private void Update()
    {
        int 数量 = 装饰表.Count;
        if (数量 == 0) return;
        float 时间 = Time.time;
        for (int i = 0; i < 数量; i++)
        {
            场景装饰动画 物体 = 装饰表[i];
            // Unity's == treats destroyed components as null, so decorations removed since the
            // last rebuild are skipped.
            if (物体 == null) continue;
            物体.驱动动画(时间);
        }
    }
}
