/*
 * Turns fragments into mercenary resumes at 50 fragments each. A single use deducts 50 once, and
 * use-all repeats the deduction once per complete set of 50. Each resume is instantiated from
 * 库存管理.佣兵简历 and offered to the unlocked warehouses through the grid slots. If none accepts it, it
 * is placed in a ground drop near the player, which is picked up automatically when auto-pickup is
 * on.
 */
using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    

public class 简历碎片 : Goodsbase
{
    /// <summary>
/// 使用全部碎片，循环合成简历
/// </summary>
public override void 使用全部()
{
    
    
    // The warehouse selection is validated before counting, so the count and the deductions refer
    // to the same selection.
    GamePlay.Instance.验证当前选择仓库();
    
    // 查找当前仓库内该绝对物品名字的总和
    int 总数量 = GamePlay.Instance.库存管理.获取物品数量(物品名字, null, null);
    
    // 检查碎片数量
    if (总数量 < 50)
    {
        Debug.Log("简历碎片数量不足，需要50个碎片才能合成佣兵简历");
        GamePlay.Instance.库存管理.使用物品菜单.SetActive(false);
        return;
    }
    
    // 计算可以合成的数量
    int 合成数量 = 总数量 / 50;
    int 实际合成数量 = 0;      // 实际成功合成的数量
    
    // 循环合成
    for (int i = 0; i < 合成数量; i++)
    {
        // 扣除50个碎片
        bool 扣除成功 =GamePlay.Instance.库存管理.消耗物品(物品名字, 50);
        
        // 如果扣除成功则创建一个佣兵简历 否则中断循环
        if (扣除成功)
        {
            创建佣兵简历掉落物();
            实际合成数量++;
        }
        else
        {
            Debug.LogWarning("批量合成中断：碎片不足或被外部消耗");
            break;
        }
    }
    
    Debug.Log($"简历碎片使用全部：尝试合成{合成数量}次，实际成功{实际合成数量}次");
    GamePlay.Instance.库存管理.使用物品菜单.SetActive(false);
}

public override void 使用物品()
{
    
    GamePlay.Instance.验证当前选择仓库();
    // There is no count check first; the result of the deduction alone decides whether a resume is
    // made.
    bool 扣除成功 =GamePlay.Instance.库存管理.消耗物品(物品名字, 50);
    // 如果扣除成功则创建一个佣兵简历 否则提示碎片数量不足
    if (扣除成功)
    {
        创建佣兵简历掉落物();
    }
    else
    {
        Debug.Log("简历碎片数量不足，需要50个碎片才能合成佣兵简历");
    }

    GamePlay.Instance.库存管理.使用物品菜单.SetActive(false);
}

/// <summary>
/// 创建佣兵简历掉落物的核心方法
/// </summary>
private void 创建佣兵简历掉落物()
{
    // 检查必要组件
    if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null || GamePlay.Instance.库存管理.佣兵简历 == null)
    {
        Debug.LogError("简历碎片使用失败：GamePlay或佣兵简历为空");
        return;
    }

    // 创建佣兵简历实例
    GameObject 简历实例 = UnityEngine.Object.Instantiate(GamePlay.Instance.库存管理.佣兵简历);
    
    
    // 优先：直接添加到仓库（自动处理数量合并）
    if (直接添加简历到仓库(简历实例))
    {
        Debug.Log("简历碎片合成成功：佣兵简历已直接添加到仓库");
        return;
    }
    
    // 仓库满或不合适：回退到掉落物方案
    Debug.LogWarning("直接添加简历到仓库失败，尝试掉落物方案");
    
    // 检查掉落物预制体
    if (GamePlay.Instance.掉率配置 == null || GamePlay.Instance.掉率配置.掉落物预制体 == null)
    {
        Debug.LogError("简历碎片使用失败：掉率配置或掉落物预制体为空，简历将被销毁");
        UnityEngine.Object.Destroy(简历实例);
        return;
    }

    // 创建掉落物
    GameObject 掉落物实例 = UnityEngine.Object.Instantiate(GamePlay.Instance.掉率配置.掉落物预制体, GamePlay.Instance.掉率配置.transform);
    
    // 设置掉落位置（在玩家附近）
    Vector3 掉落位置 = Vector3.zero;
    // Without a player child the drop stays at the origin; otherwise it gets a random ±1 offset in
    // x and y, with no scene scaling.
    if (层级.Instance.玩家层.childCount > 0)
    {
        掉落位置 = 层级.Instance.玩家层.GetChild(0).position + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f);
    }
    
    // 验证位置有效性
    if (!float.IsNaN(掉落位置.x) && !float.IsNaN(掉落位置.y) && !float.IsInfinity(掉落位置.x) && !float.IsInfinity(掉落位置.y))
    {
        掉落物实例.transform.position = 掉落位置;
    }

    // 获取掉落物组件并配置
    掉落物 掉落物组件 = 掉落物实例.GetComponent<掉落物>();
    if (掉落物组件 != null)
    {
        掉落物组件.装备 = 简历实例;
        掉落物组件.初始化掉落物();
        
        // 将装备设置为掉落层的子对象
        简历实例.transform.SetParent(层级.Instance.掉落层);

        // 调用统一的自动拾取方法
        if (GamePlay.Instance.库存管理.自动拾取装备)
        {
            // Auto-pickup runs only when its flag is set; otherwise the resume waits on the
            // ground.
            GamePlay.Instance.库存管理.自动拾取装备方法(掉落物组件);
        }
        
        Debug.Log("简历碎片合成成功：获得佣兵简历（通过掉落物）");
    }
    else
    {
        Debug.LogError("简历碎片使用失败：掉落物缺少掉落物组件");
        // Both objects are destroyed, so neither the drop nor the resume is left behind.
        UnityEngine.Object.Destroy(掉落物实例);
        UnityEngine.Object.Destroy(简历实例);
    }
}

/// <summary>
/// 直接将简历添加到仓库（处理数量合并和堆叠）
/// </summary>
/// <param name="简历实例">简历实例对象</param>
/// <returns>是否成功添加到仓库</returns>
private bool 直接添加简历到仓库(GameObject 简历实例)
{
    if (简历实例 == null || GamePlay.Instance.库存管理 == null)
    {
        return false;
    }
    
    // 验证当前选择的仓库
    GamePlay.Instance.验证当前选择仓库();
    
    // 获取背包容器（仓库物品容器）
    Transform 背包容器 = GamePlay.Instance.库存管理.背包容器;
    if (背包容器 == null)
    {
        Debug.LogError("背包容器为空");
        return false;
    }

    // 遍历所有已解锁的仓库
    for (int 仓库序号 = 1; 仓库序号 <= GamePlay.Instance.已解锁仓库; 仓库序号++)
    {
        // Warehouses that come back null are skipped rather than ending the search.
        Transform 仓库容器 = GamePlay.Instance.安全获取仓库(仓库序号);
        if (仓库容器 == null)
            continue;

        // 遍历背包中的所有格子
        for (int 格子索引 = 0; 格子索引 < 背包容器.childCount; 格子索引++)
        {
            仓库格子 目标格子 = 背包容器.GetChild(格子索引).GetComponent<仓库格子>();
            if (目标格子 == null)
                continue;

            // 使用仓库格子的通用方法尝试存放简历物品
            if (目标格子.尝试放入库存(仓库容器, 简历实例, 仓库序号))
            {
                // 成功存放，刷新UI并返回成功
                GamePlay.Instance.库存管理.刷新UI显示();
                Debug.Log($"简历已成功添加到仓库{仓库序号}（自动处理数量合并）");
                return true;
            }
        }
    }

    Debug.LogWarning("所有仓库都已满，无法添加简历");
    return false;
}

/// <summary>
/// 手动处理简历的合并和存储逻辑（备用方案，使用物品管理系统）
/// </summary>
/// <param name="简历实例">简历实例对象</param>
/// <returns>是否成功处理</returns>
private bool 手动合并简历到仓库(GameObject 简历实例)
{
    if (简历实例 == null || GamePlay.Instance.库存管理 == null)
    {
        return false;
    }

    Goodsbase 简历组件 = 简历实例.GetComponent<Goodsbase>();
    if (简历组件 == null)
    {
        Debug.LogError("简历实例缺少Goodsbase组件");
        return false;
    }

    // 直接调用物品管理类的合并或存放方法
    bool 处理成功 = GamePlay.Instance.库存管理.尝试合并或存放物品(简历实例);
    
    if (!处理成功)
    {
        Debug.LogWarning("所有仓库都已满或不满足合并条件，无法添加简历");
    }

    return 处理成功;
}








}
