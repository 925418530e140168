/*
 * Handles a shop entry click. It checks the gold or diamond balance and charges the price. A
 * resource is then credited through the resource UI; equipment is instantiated with its quantity
 * and stored in inventory, after checking for a free slot.
 */
using UnityEngine;

public class 商品项 : MonoBehaviour
{
    public GameObject 对应商品;
    public int 数量;
    public int 价格;
    public bool 消耗金币; // true: 消耗金币, false（默认）: 消耗钻石
    public 资源UI.资源类型 对应资源; // 仅资源类型需要（如木材、铁矿等）
    public bool 是资源; // true: 资源类型，直接加到资源UI；false: 装备类型，存到库存

    /// <summary>
    /// Both failed-balance branches return, so 可以购买 is always true once past the currency checks.
    /// </summary>
    public void 点击购买()
    {
        // 检查货币是否足够
        bool 可以购买 = false;
        
        if (消耗金币)
        {
            // 消耗金币
            if (GamePlay.Instance.检查金币余额(价格))
            {
                可以购买 = true;
            }
            else
            {
                Debug.Log("金币不足，无法购买");
                return;
            }
        }
        else
        {
            // 消耗钻石
            if (GamePlay.Instance.检查钻石余额(价格))
            {
                可以购买 = true;
            }
            else
            {
                Debug.Log("钻石不足，无法购买");
                return;
            }
        }

        if (是资源)
        {
            // 购买资源：直接加到资源UI
            if (可以购买)
            {
                // 扣除货币
                if (消耗金币)
                {
                    GamePlay.Instance.减少金币(价格);
                }
                else
                {
                    GamePlay.Instance.减少钻石(价格);
                }
                
                // 创建临时资源对象用于转化
                if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
                {
                    // A throwaway object carries only the quantity into 转化数量 alongside the
                    // resource type; Unity's Destroy removes it at the end of the frame.
                    GameObject tempResource = new GameObject("临时资源");
                    Goodsbase tempGoodsBase = tempResource.AddComponent<Goodsbase>();
                    tempGoodsBase.数量 = 数量;
                    
                    // 直接转化为资源并加入资源UI
                    GamePlay.Instance.资源.转化数量(tempGoodsBase, 对应资源);
                    
                    // 销毁临时对象
                    Destroy(tempResource);
                    
                    // 刷新资源显示
                    GamePlay.Instance.资源.刷新资源();
                    
                    Debug.Log($"成功购买资源 {对应资源} x{数量}");
                }
                else
                {
                    Debug.LogError("商品项: 无法获取资源UI，购买失败");
                }

                if (声音.Instance != null)
                {
                    声音.Instance.播放UI按钮();
                }
            }
        }
        else
        {
            // 购买装备：检查仓库空间并存到库存
            if (GamePlay.Instance.库存管理.获取空闲仓库格子数量() <= 0)
            {
                Debug.Log("背包已满，无法购买");
                return;
            }

            if (可以购买)
            {
                // 扣除货币
                if (消耗金币)
                {
                    GamePlay.Instance.减少金币(价格);
                }
                else
                {
                    GamePlay.Instance.减少钻石(价格);
                }
                
                // 购买装备
                GameObject newItem = Instantiate(对应商品);
                // Quantity is set only when the prefab has a Goodsbase component.
                if (newItem.GetComponent<Goodsbase>() != null)
                {
                    newItem.GetComponent<Goodsbase>().数量 = 数量;
                }
                GamePlay.Instance.库存管理.存放物品(newItem);
                GamePlay.Instance.刷新资源();

                if (声音.Instance != null)
                {
                    声音.Instance.播放UI按钮();
                }

                Debug.Log($"成功购买 {newItem.name} x{数量}");
            }
        }
    }
}
