/*
 * Manages the items held as children of GamePlay.Instance.锻造工具小包库存, where each child carries a
 * Goodsbase. 整理库存 first calls 清理空引用 to destroy children that have no Goodsbase. It then merges
 * stacks that share the key from 背包管理.获取物品合并键, destroys the emptied duplicates, and re-sorts what
 * remains by 物品名字. 获取物品数量 sums 数量 over every stack with a given name. 消耗物品 uses that sum as a
 * pre-check, deducts from stacks in child order, and reports a successful change through
 * 标记锻造库存已变更.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 锻造工具小包管理器
/// 用于管理锻造工具小包内的物品,包括物品的整理、消耗和计数等功能
/// </summary>
public class 锻造工具小包管理器 : MonoBehaviour
{
    #region 库存管理
    /// <summary>
    /// 清理空引用
    /// </summary>
    public void 清理空引用()
    {
        if (GamePlay.Instance?.锻造工具小包库存 == null)
        {
            return;
        }
        
        Transform 库存 = GamePlay.Instance.锻造工具小包库存;
        List<Transform> 需要清理的物品列表 = new List<Transform>();

        for (int i = 0; i < 库存.childCount; i++)
        {
            Transform 物品 = 库存.GetChild(i);
            // Unity's overloaded null comparison also treats destroyed objects as null, so
            // children that were already destroyed are queued here too.
            if (物品 == null || 物品.gameObject == null)
            {
                需要清理的物品列表.Add(物品);
                continue;
            }
            if (物品.GetComponent<Goodsbase>() == null)
            {
                需要清理的物品列表.Add(物品);
            }
        }

        // Destruction runs only after the scan has finished. Unity's Destroy takes effect at the
        // end of the frame, so the children stay in the hierarchy until then.
        foreach (Transform 物品 in 需要清理的物品列表)
        {
            if (物品 != null)
            {
                Destroy(物品.gameObject);
            }
        }
    }

    /// <summary>
    /// 整理库存物品，合并相同物品并按名称排列
    /// </summary>
    public void 整理库存()
    {
        清理空引用();
        
        // 创建物品类型字典，用于合并相同物品
        Dictionary<string, Goodsbase> 物品合并字典 = new Dictionary<string, Goodsbase>();
        List<Transform> 需要移除的物品列表 = new List<Transform>();
        Transform 库存 = GamePlay.Instance.锻造工具小包库存;

        // 先合并相同物品
        for (int i = 0; i < 库存.childCount; i++)
        {
            Transform childTransform = 库存.GetChild(i);
            if (childTransform == null) continue;
            
            Goodsbase childGoodsbase = childTransform.GetComponent<Goodsbase>();
            if (childGoodsbase == null) continue;

            // 生成物品合并键
            string itemKey = 背包管理.获取物品合并键(childGoodsbase);

            // The first stack seen for a key keeps the total. For example, stacks of 3 and 2 with
            // the same key leave the first at 5, and the second is set to 0 and queued for
            // removal.
            if (物品合并字典.ContainsKey(itemKey))
            {
                // 相同物品则合并数量
                物品合并字典[itemKey].数量 += childGoodsbase.数量;
                // Setting 数量 to zero means the pending-destroy stack adds nothing to 获取物品数量 during
                // the rest of this frame.
                childGoodsbase.数量 = 0;
                需要移除的物品列表.Add(childTransform);
            }
            else
            {
                物品合并字典.Add(itemKey, childGoodsbase);
            }
        }
        
        // 先移除被合并的物品
        foreach (Transform item in 需要移除的物品列表)
        {
            if (item != null)
            {
                Destroy(item.gameObject);
            }
        }
        
        // 重新排列位置
        重新排列物品位置();
    }
    
    /// <summary>
    /// 重新排列物品位置
    /// </summary>
    private void 重新排列物品位置()
    {
        if (GamePlay.Instance?.锻造工具小包库存 == null) return;
        
        Transform 库存 = GamePlay.Instance.锻造工具小包库存;
        // 获取所有物品并按名称排序
        List<Transform> 物品列表 = new List<Transform>();
        
        for (int i = 0; i < 库存.childCount; i++)
        {
            Transform child = 库存.GetChild(i);
            if (child != null && child.GetComponent<Goodsbase>() != null)
            {
                物品列表.Add(child);
            }
        }
        
        // 按物品名称排序
        物品列表.Sort((x, y) => {
            Goodsbase goods1 = x.GetComponent<Goodsbase>();
            Goodsbase goods2 = y.GetComponent<Goodsbase>();
            // A pair with a missing component compares as equal, which leaves their relative order
            // up to List.Sort.
            if (goods1 == null || goods2 == null) return 0;
            return string.Compare(goods1.物品名字, goods2.物品名字);
        });
        
        // 重新排列UI位置
        for (int i = 0; i < 物品列表.Count; i++)
        {
            // The sorted order becomes the sibling order, and local position and scale are reset
            // on every item.
            物品列表[i].SetSiblingIndex(i);
            物品列表[i].localPosition = Vector3.zero;
            物品列表[i].localScale = Vector3.one;
        }
    }
    
    /// <summary>
    /// 获取当前库存中指定物品的数量
    /// </summary>
    public int 获取物品数量(string 物品名称)
    {
        if (GamePlay.Instance?.锻造工具小包库存 == null)
        {
            // With no inventory the count is 0, so 消耗物品 fails its sufficiency check for any
            // positive amount before it touches the inventory.
            return 0;
        }
        
        int 总数量 = 0;
        // 遍历库存中所有物品
        Transform 库存 = GamePlay.Instance.锻造工具小包库存;
        for (int i = 0; i < 库存.childCount; i++)
        {
            Transform childTransform = 库存.GetChild(i);
            if (childTransform == null) continue;
            
            Goodsbase childGoodsbase = childTransform.GetComponent<Goodsbase>();
            
            // 找到匹配的物品，直接计算总数量
            if (childGoodsbase != null && childGoodsbase.物品名字 == 物品名称)
            {
                总数量 += childGoodsbase.数量;
            }
        }
        
        return 总数量;
    }
    
    /// <summary>
    /// 消耗锻造库存中的指定物品，返回是否消耗成功
    /// </summary>
    public bool 消耗物品(string 物品名称, int 消耗数量)
    {
        // Zero or negative requests fail and leave the inventory unmarked.
        if (消耗数量 <= 0) return false;
        
        // 先检查是否足够
        if (获取物品数量(物品名称) < 消耗数量)
        {
            return false;
        }
        
        // 遍历锻造库存，消耗物品
        Transform 库存 = GamePlay.Instance.锻造工具小包库存;
        int 剩余消耗数量 = 消耗数量;
        
        // For example, with stacks of 3 then 4 and a request for 5, the first stack is used up (2
        // still needed), the second drops to 2, and the loop stops.
        for (int i = 0; i < 库存.childCount && 剩余消耗数量 > 0; i++)
        {
            Transform childTransform = 库存.GetChild(i);
            if (childTransform == null) continue;
            
            Goodsbase childGoodsbase = childTransform.GetComponent<Goodsbase>();
            if (childGoodsbase == null || childGoodsbase.物品名字 != 物品名称) continue;
            
            // 如果当前堆叠数量小于等于剩余消耗数量
            if (childGoodsbase.数量 <= 剩余消耗数量)
            {
                剩余消耗数量 -= childGoodsbase.数量;
                // Zeroing the count before the deferred destroy keeps this stack out of any count
                // taken later in the same frame.
                childGoodsbase.数量 = 0;
                // 销毁整个物品对象
                Destroy(childTransform.gameObject);
            }
            else
            {
                // 当前堆叠数量大于剩余消耗数量，只扣减数量
                childGoodsbase.数量 -= 剩余消耗数量;
                剩余消耗数量 = 0;
            }
        }
        
        // The change mark is raised only when the whole amount was deducted.
        bool 成功 = 剩余消耗数量 == 0;
        
        // 如果消耗成功则标记库存已变更
        if (成功 && GamePlay.Instance != null)
        {
            GamePlay.Instance.标记锻造库存已变更();
        }
        
        return 成功;
    }

    #endregion
}
