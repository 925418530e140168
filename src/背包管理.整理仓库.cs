/*
 * Reorganises the player's storage: 整理所有仓库 works over every unlocked storage, and 整理当前仓库 works
 * over only the selected one. Both share the `_正在整理中` guard and the same five steps. First they
 * collect equipment and items from the storage children and from slot references. Items with the
 * same merge key are combined into one stack. Then the unlocked slots are cleared, both lists are
 * sorted with 比较装备排序 and 比较物品排序, and the entries are placed into the next free slots, skipping
 * slots that still hold locked items. The remaining helpers repair slot references: clearing every
 * reference to an object, keeping only the highest-scored of duplicate references, and dropping
 * references whose object is not a direct child of that storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class 背包管理 : MonoBehaviour
{
    /// <summary>
    /// Places equipment first and then items, filling storage 1 slot by slot before moving on to
    /// storage 2 and beyond. The finally block always clears the guard, checks for lost items,
    /// refreshes every storage and runs the inventory-change wrap-up, even when a step above
    /// throws.
    /// </summary>
    public void 整理所有仓库()
    {
        // Re-entrancy guard: a second call made while sorting is in progress returns at once. The
        // flag is reset only in the finally block, so an exception in the body still releases it.
        if (_正在整理中)
        {
            Debug.LogWarning("[整理] 整理操作正在进行中，忽略重复调用");
            return;
        }
        
        _正在整理中 = true;
        // Compared with the count taken in the finally block, so a drop in the total is logged
        // after sorting.
        int 整理前物品总数 = 统计仓库物品总数();
        
        try
        {
            使用物品菜单.SetActive(false);
            // The temporary filter display is cleared before objects move; 刷新筛选显示 rebuilds it at
            // the end.
            if (筛选功能开启) { 清除所有筛选临时显示(true); }
            
            // 清理所有格子中的空引用（有效仓库范围内）
            foreach (int 清理索引 in 枚举有效仓库索引(true))
            { 清理仓库空引用(清理索引); }
            // Stale references are cleared before collection, so the later passes do not read
            // slots that point at objects that no longer exist.
            清理所有格子空引用();
            
            // 收集所有可堆叠物品和装备
            List<Transform> 装备列表 = new List<Transform>();
            List<Transform> 物品列表 = new List<Transform>();
            // Maps each merge key to the first Goodsbase seen with it. A later item with the same
            // key adds its 数量 to that entry and is destroyed. For example, stacks of 3 and 5 with
            // one key become a single stack of 8.
            Dictionary<string, Goodsbase> 可堆叠物品映射 = new Dictionary<string, Goodsbase>();
            // Shared by both collection passes, so an object found as a child in pass 1 and again
            // through a slot reference in pass 2 is collected only once.
            HashSet<GameObject> 已处理物品 = new HashSet<GameObject>();

            // 1. 收集所有已解锁仓库中的物品
            for (int storageIndex = 1; storageIndex <= GamePlay.Instance.已解锁仓库; storageIndex++)
            {
                // A separate try for each storage, so an exception in one storage does not stop
                // the others from being collected.
                try
                {
                    Transform 仓库 = GamePlay.Instance.安全获取仓库(storageIndex);
                    if (仓库 == null) { continue; }

                    // 【关键】先复制子物体列表，避免在遍历时修改父级导致枚举器失效
                    List<Transform> 子物体列表 = new List<Transform>();
                    // The children are first copied into a list, so that destroying merged
                    // duplicates below does not change the hierarchy being enumerated.
                    foreach (Transform child in 仓库)
                    {
                        // The Equals(null) test also filters out Unity objects that are destroyed
                        // but still referenced from C#.
                        if (child != null && child.gameObject != null && !child.gameObject.Equals(null))
                        {
                            子物体列表.Add(child);
                        }
                    }

                    foreach (Transform i in 子物体列表)
                    {
                        try
                        {
                            if (i == null || i.gameObject == null || i.gameObject.Equals(null) || 已处理物品.Contains(i.gameObject))
                            { continue; }

                            // 重复轨迹：同一物品实例已被前一次枚举记录，跳过重复收集
                            if (!已处理物品.Add(i.gameObject))
                            { continue; }

                            // 处理装备
                            if (i.GetComponent<EquipBase>())
                            {
                                // Locked equipment is collected only when 整理时影响锁定物品位置 is set.
                                // Otherwise step 3 also keeps its slot, so the equipment stays
                                // where it is.
                                if (!i.GetComponent<EquipBase>().锁定装备 || 整理时影响锁定物品位置)
                                {
                                    装备列表.Add(i);
                                }
                            }
                            // 处理物品
                            else if (i.GetComponent<Goodsbase>())
                            {
                                Goodsbase 物品信息 = i.GetComponent<Goodsbase>();
                                if (!物品信息.锁定装备 || 整理时影响锁定物品位置)
                                {
                                    if (物品信息 == null || string.IsNullOrEmpty(物品信息.物品名字)) { continue; }

                                    string 合并键 = 获取物品合并键(物品信息);
                                    if (可堆叠物品映射.ContainsKey(合并键))
                                    {
                                        可堆叠物品映射[合并键].数量 += 物品信息.数量;
                                        // Its quantity has already been added to the first stack
                                        // with this key, so the object itself is removed.
                                        安全销毁物品(i.gameObject);
                                    }
                                    else
                                    {
                                        可堆叠物品映射.Add(合并键, 物品信息);
                                        // Only the first instance for each key enters 物品列表, so
                                        // each merge key is placed as one stack.
                                        物品列表.Add(i);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("[整理所有仓库] 处理物品时发生异常: " + ex.Message + "，物品: " + i?.name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[整理所有仓库] 处理仓库 {storageIndex} 时发生异常: {ex.Message}");
                }
            }

            // 2. 收集格子引用的、但没有作为仓库子物体出现的物品。
            //    这类物品可能被格子引用清理误脱离父级；这里把它们接回当前仓库并继续参与整理。
            for (int storageIndex = 1; storageIndex <= GamePlay.Instance.已解锁仓库; storageIndex++)
            {
                Transform 仓库 = GamePlay.Instance.安全获取仓库(storageIndex);
                if (仓库 == null) { continue; }

                // Pass 2 visits every real slot for each storage index and picks up referenced
                // objects that pass 1 did not see as children.
                foreach (仓库格子 格子 in 枚举真实仓库格子())
                {
                    if (格子 == null) { continue; }
                    if (格子.检测对应物品存在(storageIndex))
                    {
                        GameObject 物品 = 格子.获取对应物品(storageIndex);
                        if (物品 != null && !((object)物品).Equals(null))
                        {
                            if (已处理物品.Contains(物品))
                            { continue; }

                            已处理物品.Add(物品);
                            // Reparenting keeps the object consistent with 清理脱离仓库父级的格子引用, which
                            // clears any slot reference whose object is not a direct child of that
                            // storage.
                            if (物品.transform.parent != 仓库)
                            {
                                物品.transform.SetParent(仓库);
                            }

                            EquipBase 装备组件 = 物品.GetComponent<EquipBase>();
                            if (装备组件 != null)
                            {
                                if (!装备组件.锁定装备 || 整理时影响锁定物品位置)
                                {
                                    装备列表.Add(物品.transform);
                                }
                                // An object with EquipBase never goes on to the Goodsbase branch,
                                // even when it was left out because it is locked.
                                continue;
                            }

                            Goodsbase 物品信息 = 物品.GetComponent<Goodsbase>();
                            if (物品信息 != null && (!物品信息.锁定装备 || 整理时影响锁定物品位置))
                            {
                                if (string.IsNullOrEmpty(物品信息.物品名字))
                                { continue; }

                                string 合并键 = 获取物品合并键(物品信息);
                                if (可堆叠物品映射.ContainsKey(合并键))
                                {
                                    可堆叠物品映射[合并键].数量 += 物品信息.数量;
                                    // Unlike pass 1, this object is known to be held by a slot, so
                                    // its references are cleared before it is destroyed.
                                    清除格子物品引用(物品);
                                    安全销毁物品(物品);
                                }
                                else
                                {
                                    可堆叠物品映射.Add(合并键, 物品信息);
                                    物品列表.Add(物品.transform);
                                }
                            }
                        }
                    }
                }
            }

            // 3. 先清空整理范围内所有非锁定格子，再按排序重新放置。
            //    这里必须遍历全部真实格子，而不是只遍历整理前被枚举到的物品格子
            foreach (仓库格子 格子 in 枚举真实仓库格子())
            {
                if (格子 == null) { continue; }
                for (int i = 1; i <= GamePlay.Instance.已解锁仓库; i++)
                {
                    // Every real slot is checked against every unlocked storage index, not only
                    // the slots whose objects were collected, so no stale reference survives into
                    // placement.
                    if (!格子.检测对应物品存在(i)) { continue; }

                    GameObject 物品 = 格子.获取对应物品(i);
                    if (物品 == null) { continue; }

                    EquipBase 装备 = 物品.GetComponent<EquipBase>();
                    Goodsbase 物品信息 = 物品.GetComponent<Goodsbase>();
                    // With the setting off, a locked object keeps its slot reference. The
                    // placement scans below then treat that slot as occupied and step over it.
                    if (!整理时影响锁定物品位置 && ((装备 != null && 装备.锁定装备) || (物品信息 != null && 物品信息.锁定装备)))
                    { continue; }

                    格子.清空物品(i);
                }
            }

            // 4. 排序物品和装备
            装备列表.Sort(delegate (Transform x, Transform y)
            {
                // Both comparers read the current 排序按种类, 排序按品质 and 排序按等级 toggles. Ties fall back
                // to an ordinal name comparison.
                return 比较装备排序(x, y);
            });
            物品列表.Sort(delegate (Transform x, Transform y)
            {
                return 比较物品排序(x, y);
            });

            // 5. 重新放置物品
            int 格子索引 = 0;
            // 格子索引 and 当前仓库索引 are shared by the equipment loop and the item loop. Items therefore
            // start at the slot right after the last piece of equipment, which may already be in a
            // later storage.
            int 总格子数 = 获取真实仓库格子数量();
            
            // 声明局部变量，两轮复用，避免重复声明
            仓库格子 记1;
            bool 记2;
            GameObject 记3;
            EquipBase 记4;
            Goodsbase 记5;
            
            // 放置装备
            int 当前仓库索引 = 1;
            // Starts with storage 1. The cursor only ever moves forward, so once the last unlocked
            // storage is used up, nothing more is placed.
            foreach (Transform 装备 in 装备列表)
            {
                try
                {
                    if (装备 == null) break;
                    bool 放置成功 = false;
                    
                    // 寻找合适的格子（依次检查所有已解锁仓库）
                    while (当前仓库索引 <= GamePlay.Instance.已解锁仓库 && !放置成功)
                    {
                        // Scans forward from the cursor for the first slot that holds no locked
                        // object for this storage. Slots emptied in step 3 count as free. Example:
                        // with 30 slots, where slot 0 is locked and slot 1 is empty, the equipment
                        // goes to slot 1 and the cursor moves on to 2.
                        while (格子索引 < 总格子数)
                        {
                            记1 = 获取真实仓库格子(格子索引);
                            if (记1 == null) { 格子索引++; continue; }
                            记2 = false;
                            if (记1.检测对应物品存在(当前仓库索引))
                            {
                                记3 = 记1.获取对应物品(当前仓库索引);
                                if (记3 != null)
                                {
                                    记4 = 记3.GetComponent<EquipBase>();
                                    记5 = 记3.GetComponent<Goodsbase>();
                                    if ((记4 != null && 记4.锁定装备) || (记5 != null && 记5.锁定装备))
                                    { 记2 = true; }
                                }
                            }
                            if (!记2)
                            { 放置成功 = true; break; }
                            格子索引++;
                        }
                        
                        if (!放置成功)
                        {
                            // This storage has no free slot left, so the scan moves to the next
                            // storage and starts again at slot 0.
                            当前仓库索引++;
                            格子索引 = 0;
                        }
                    }
                    
                    // 所有仓库都没有可用格子时停止放置
                    if (!放置成功 || 当前仓库索引 > GamePlay.Instance.已解锁仓库) break;
                    
                    // 额外验证：确保仓库存在
                    if (GamePlay.Instance.安全获取仓库(当前仓库索引) != null)
                    {
                        仓库格子 记6 = 获取真实仓库格子(格子索引);
                        存放到指定格子(记6, 当前仓库索引, 装备.gameObject, true);
                        // 播放放置物品音效
                        if (声音.Instance != null)
                        {
                            声音.Instance.播放SE(声音.Instance.放置音效);
                        }
                        // The cursor advances only after a successful placement. If the storage
                        // lookup returns null, the next entry tries the same slot again.
                        格子索引++;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("[整理所有仓库] 分配装备时发生异常: " + ex.Message + "，装备: " + 装备?.name);
                }
            }
            
            // 放置物品
            foreach (Transform 物品 in 物品列表)
            {
                try
                {
                    // Uses the same scan as the equipment loop and continues from the shared
                    // cursor. If the equipment already filled every storage, this loop stops at
                    // its first item.
                    if (物品 == null) break;
                    bool 放置成功 = false;
                    
                    // 寻找合适的格子（依次检查所有已解锁仓库）
                    while (当前仓库索引 <= GamePlay.Instance.已解锁仓库 && !放置成功)
                    {
                        while (格子索引 < 总格子数)
                        {
                            记1 = 获取真实仓库格子(格子索引);
                            if (记1 == null) { 格子索引++; continue; }
                            记2 = false;
                            if (记1.检测对应物品存在(当前仓库索引))
                            {
                                记3 = 记1.获取对应物品(当前仓库索引);
                                if (记3 != null)
                                {
                                    记4 = 记3.GetComponent<EquipBase>();
                                    记5 = 记3.GetComponent<Goodsbase>();
                                    if ((记4 != null && 记4.锁定装备) || (记5 != null && 记5.锁定装备))
                                    { 记2 = true; }
                                }
                            }
                            if (!记2)
                            { 放置成功 = true; break; }
                            格子索引++;
                        }
                        
                        if (!放置成功)
                        {
                            当前仓库索引++;
                            格子索引 = 0;
                        }
                    }
                    
                    // 所有仓库都没有可用格子时停止放置
                    if (!放置成功 || 当前仓库索引 > GamePlay.Instance.已解锁仓库) break;
                    
                    // 额外验证：确保仓库存在
                    if (GamePlay.Instance.安全获取仓库(当前仓库索引) != null)
                    {
                        仓库格子 记6 = 获取真实仓库格子(格子索引);
                        存放到指定格子(记6, 当前仓库索引, 物品.gameObject, true);
                        // 播放放置物品音效
                        if (声音.Instance != null)
                        {
                            声音.Instance.播放SE(声音.Instance.放置音效);
                        }
                        格子索引++;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("[整理所有仓库] 分配物品时发生异常: " + ex.Message + "，物品: " + 物品?.name);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("[整理所有仓库] 整体操作发生异常: " + ex.Message);
        }
        finally
        {
            // Runs whether or not the body threw, so the pickup state, the loss check and the UI
            // refresh always follow a sort.
            清空静默拾取状态();
            int 整理后物品总数 = 统计仓库物品总数();
            // A smaller total after sorting is only logged here; nothing is restored.
            if (整理后物品总数 < 整理前物品总数)
            {
                Debug.LogError($"[防丢失] 整理所有仓库后物品减少! 整理前={整理前物品总数} 整理后={整理后物品总数} 丢失={整理前物品总数 - 整理后物品总数}");
            }
            // Cleared before the UI refresh. The refresh has its own try, so an error there cannot
            // leave the guard set.
            _正在整理中 = false;
            try
            {
                // 刷新所有仓库的显示
                GamePlay.Instance.验证当前选择仓库();
                for (int i = 1; i <= GamePlay.Instance.已解锁仓库; i++)
                {
                    try
                    {
                        Transform 仓库 = GamePlay.Instance.安全获取仓库(i);
                        if (仓库 != null)
                        {
                            // Only the selected storage gets the full 整理仓库 pass; the others just
                            // redraw their slot display.
                            if (i == GamePlay.Instance.当前选择仓库) 整理仓库(仓库, i);
                            else 刷新仓库格子显示(i);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[整理所有仓库] 刷新仓库{i}时发生异常: {ex.Message}");
                    }
                }

                if (筛选功能开启) { 刷新筛选显示(false); }
            }
            catch (Exception ex)
            {
                Debug.LogError("[整理所有仓库] UI刷新时发生异常: " + ex.Message);
            }
            执行库存变更收尾("整理所有仓库", false, true, false);
            // 整理完成后通知新手引导
            try
            {
                // Errors from the tutorial notification are swallowed, so they cannot escape the
                // finally block.
                if (新手引导管理器.Instance != null)
                {
                    新手引导管理器.Instance.整理背包完成();
                }
            }
            catch
            {
            }
        }
    }
    
    // 获取整理装备分类顺序：装备种类优先级的 single source。
    // 副手、饰品不具备固定部位，作为补充分类排在固定部位之后。
    private int 获取整理装备分类顺序(EquipBase 装备)
    {
        // A null piece of equipment returns int.MaxValue, which sorts after every type, including
        // the default value 99.
        if (装备 == null) { return int.MaxValue; }

        string _清洗名 = ((UnityEngine.Object)装备).name;
        if (!string.IsNullOrEmpty(_清洗名))
        {
            // The "(Clone)" suffix is removed so that instantiated copies are still recognised by
            // the 副手_ name prefix.
            _清洗名 = _清洗名.Replace("(Clone)", string.Empty).Trim();
        }
        bool _副手名字 = !string.IsNullOrEmpty(_清洗名)
                         && _清洗名.StartsWith("副手_", System.StringComparison.Ordinal);

        // Off-hand is recognised either by type or by name prefix and gets 6. That places it after
        // the weapon (5) and before accessories (7).
        if (装备.类型 == EquipBase.装备类型.副手 || _副手名字)
        { return 6; }

        switch (装备.类型)
        {
            case EquipBase.装备类型.头盔:
                return 0;
            case EquipBase.装备类型.手套:
                return 1;
            case EquipBase.装备类型.衣服:
                return 2;
            case EquipBase.装备类型.裤子:
                return 3;
            case EquipBase.装备类型.鞋子:
                return 4;
            case EquipBase.装备类型.武器:
                return 5;
            case EquipBase.装备类型.饰品:
                return 7;
            default:
                return 99;
        }
    }
    
    // 装备排序比较函数
    private int 比较装备排序(Transform x, Transform y)
    {
        // Orders equipment by lock state, then by type, quality and level as the toggles select,
        // then by name. Locked pieces sort first, but they are in the list only when 整理时影响锁定物品位置
        // is set.
        EquipBase 装备X = x.GetComponent<EquipBase>();
        EquipBase 装备Y = y.GetComponent<EquipBase>();
        
        // 先排序锁定状态
        bool 锁定X = 装备X.锁定装备;
        bool 锁定Y = 装备Y.锁定装备;
        if (锁定X != 锁定Y)
        {
            // Descending bool comparison: when X is locked and Y is not, false.CompareTo(true)
            // gives -1, so X comes first.
            return 锁定Y.CompareTo(锁定X);
        }
        
        bool 按种类 = 排序按种类;
        bool 按品质 = 排序按品质;
        bool 按等级 = 排序按等级;

        // 默认无优先级：固定分类 > 品质 > 等级。
        // 装备固定分类见 获取整理装备分类顺序。
        if (!按种类 && !按品质 && !按等级)
        {
            int 默认顺序X = 获取整理装备分类顺序(装备X);
            int 默认顺序Y = 获取整理装备分类顺序(装备Y);
            int 默认顺序比较 = 默认顺序X.CompareTo(默认顺序Y);
            if (默认顺序比较 != 0) { return 默认顺序比较; }

            // Y is compared with X to get descending order, so higher quality comes first.
            int 默认比较 = 装备Y.品质.CompareTo(装备X.品质);
            if (默认比较 != 0) { return 默认比较; }

            int 默认等级比较 = 装备Y.等级.CompareTo(装备X.等级);
            if (默认等级比较 != 0) { return 默认等级比较; }
        }
        else
        {
            // 按照优先级排序：分类 > 品质 > 等级
            if (按种类)
            {
                int 分类比较 = 获取整理装备分类顺序(装备X).CompareTo(获取整理装备分类顺序(装备Y));
                if (分类比较 != 0)
                {
                    return 分类比较;
                }
            }

            if (按品质)
            {
                // 按品质降序
                int 品质比较 = 装备Y.品质.CompareTo(装备X.品质);
                if (品质比较 != 0)
                {
                    return 品质比较;
                }
            }

            if (按等级)
            {
                // 第三优先级：按等级排序（降序）
                // 装备等级是int类型，直接降序比较
                int 等级比较 = 装备Y.等级.CompareTo(装备X.等级);
                if (等级比较 != 0)
                {
                    return 等级比较;
                }
            }
        }

        // 如果以上都相同，按名称排序
        return string.Compare(x.name, y.name, System.StringComparison.Ordinal);
    }
    
    // 物品排序比较函数
    private int 比较物品排序(Transform x, Transform y)
    {
        // Unlike the equipment comparer, item order ignores lock state.
        Goodsbase 物品X = x.GetComponent<Goodsbase>();
        Goodsbase 物品Y = y.GetComponent<Goodsbase>();
        
        bool 按种类 = 排序按种类;
        bool 按品质 = 排序按品质;
        bool 按等级 = 排序按等级;
        
        // 不按任何选项排序时默认按品质（品质高的在前）；品质相同时按名称排序
        if (!按种类 && !按品质 && !按等级)
        {
            int 默认比较 = 物品Y.品质.CompareTo(物品X.品质);
            if (默认比较 != 0) { return 默认比较; }
        }
        else
        {
            // 按照优先级排序：分类 > 品质 > 等级
            if (按种类)
            {
                // 物品按名称 id 排序，保证同名物品自然相邻
                int 种类比较 = string.Compare(物品X.物品名字, 物品Y.物品名字, System.StringComparison.Ordinal);
                if (种类比较 != 0) { return 种类比较; }
            }
            
            if (按品质)
            {
                // 按品质降序
                int 品质比较 = 物品Y.品质.CompareTo(物品X.品质);
                if (品质比较 != 0) { return 品质比较; }
            }
            
            if (按等级)
            {
                // 按等级降序，缺失等级视为最低
                int? 等级X = 获取物品等级(物品X);
                int? 等级Y = 获取物品等级(物品Y);
                // A missing level becomes int.MinValue, so it sorts last under the descending
                // order. Example: X at level 5 and Y with no level gives MinValue.CompareTo(5) =
                // -1, so X comes first.
                int 等级X值 = 等级X.HasValue ? 等级X.Value : int.MinValue;
                int 等级Y值 = 等级Y.HasValue ? 等级Y.Value : int.MinValue;
                int 等级比较 = 等级Y值.CompareTo(等级X值);
                if (等级比较 != 0) { return 等级比较; }
            }
        }
        
        // 如果以上都相同，按名称排序
        return string.Compare(x.name, y.name, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// The same steps as 整理所有仓库, limited to the selected storage and a single slot cursor. Entries
    /// that do not fit are not carried over into another storage.
    /// </summary>
    public void 整理当前仓库()
    {
        if (_正在整理中)
        {
            Debug.LogWarning("[整理] 整理操作正在进行中，忽略重复调用");
            return;
        }
        
        _正在整理中 = true;

        try
        {
            使用物品菜单.SetActive(false);
            if (筛选功能开启) { 清除所有筛选临时显示(true); }
            // References pointing across storages and null references are cleared for the selected
            // storage before anything is collected from it.
            清理跨仓库错误引用(GamePlay.Instance.当前选择仓库);
            清理仓库空引用(GamePlay.Instance.当前选择仓库);
            Transform 当前仓库 = GamePlay.Instance.安全获取仓库(GamePlay.Instance.当前选择仓库);
            // This return still runs the finally block, but it skips 刷新解锁 and the delayed refresh
            // at the end of the method.
            if (当前仓库 == null) { return; }

            // 收集当前仓库中的所有物品和装备
            List<Transform> 装备列表 = new List<Transform>();
            List<Transform> 物品列表 = new List<Transform>();
            Dictionary<string, Goodsbase> 可堆叠物品映射 = new Dictionary<string, Goodsbase>();
            HashSet<GameObject> 已处理物品 = new HashSet<GameObject>();

            // 1. 收集当前仓库子物体
            foreach (Transform i in 当前仓库)
            {
                if (i != null && i.gameObject != null)
                {
                    if (i.GetComponent<EquipBase>())
                    {
                        if (!i.GetComponent<EquipBase>().锁定装备 || 整理时影响锁定物品位置)
                        {
                            装备列表.Add(i);
                            // Only collected objects are recorded. A locked child is therefore
                            // seen again in pass 2 and excluded there by the same lock test.
                            已处理物品.Add(i.gameObject);
                        }
                    }
                    else if (i.GetComponent<Goodsbase>())
                    {
                        Goodsbase 物品信息 = i.GetComponent<Goodsbase>();
                        if (!物品信息.锁定装备 || 整理时影响锁定物品位置)
                        {
                            string 合并键 = 获取物品合并键(物品信息);
                            if (可堆叠物品映射.ContainsKey(合并键))
                            {
                                可堆叠物品映射[合并键].数量 += 物品信息.数量;
                                清除格子物品引用(i.gameObject);
                                安全销毁物品(i.gameObject);
                            }
                            else
                            {
                                可堆叠物品映射.Add(合并键, 物品信息);
                                物品列表.Add(i);
                            }
                            已处理物品.Add(i.gameObject);
                        }
                    }
                }
            }

            // 2. 收集格子引用但未出现在父级中的物品，并接回当前仓库，避免参与整理时被误清空。
            foreach (仓库格子 格子 in 枚举真实仓库格子())
            {
                if (格子.检测对应物品存在(GamePlay.Instance.当前选择仓库))
                {
                    GameObject 物品 = 格子.获取对应物品(GamePlay.Instance.当前选择仓库);
                    if (物品 != null && !已处理物品.Contains(物品))
                    {
                        if (物品.transform.parent != 当前仓库)
                        {
                            // The reparenting happens before the lock test, so a locked object
                            // found only through a slot is also moved under this storage.
                            物品.transform.SetParent(当前仓库);
                        }

                        if (物品.GetComponent<EquipBase>())
                        {
                            if (!物品.GetComponent<EquipBase>().锁定装备 || 整理时影响锁定物品位置)
                            {
                                装备列表.Add(物品.transform);
                                已处理物品.Add(物品);
                            }
                        }
                        else if (物品.GetComponent<Goodsbase>())
                        {
                            Goodsbase 物品信息 = 物品.GetComponent<Goodsbase>();
                            if (!物品信息.锁定装备 || 整理时影响锁定物品位置)
                            {
                                string 合并键 = 获取物品合并键(物品信息);
                                if (可堆叠物品映射.ContainsKey(合并键))
                                {
                                    可堆叠物品映射[合并键].数量 += 物品信息.数量;
                                    清除格子物品引用(物品);
                                    安全销毁物品(物品);
                                }
                                else
                                {
                                    可堆叠物品映射.Add(合并键, 物品信息);
                                    物品列表.Add(物品.transform);
                                }
                                已处理物品.Add(物品);
                            }
                        }
                    }
                }
            }

            // 3. 先清空当前仓库范围内所有非锁定格子，再按排序重新放置。
            //    这里遍历全部真实格子，避免尾端/未被枚举到的同仓库引用残留造成整理后消失
            foreach (仓库格子 格子 in 枚举真实仓库格子())
            {
                // Every real slot is cleared for this storage unless it holds a locked object and
                // the setting keeps locked positions.
                bool 保留锁定物品 = false;
                if (格子.检测对应物品存在(GamePlay.Instance.当前选择仓库))
                {
                    GameObject 物品 = 格子.获取对应物品(GamePlay.Instance.当前选择仓库);
                    if (物品 != null)
                    {
                        EquipBase 装备组件 = 物品.GetComponent<EquipBase>();
                        Goodsbase 物品信息 = 物品.GetComponent<Goodsbase>();
                        if (!整理时影响锁定物品位置 && ((装备组件 != null && 装备组件.锁定装备) || (物品信息 != null && 物品信息.锁定装备)))
                        {
                            保留锁定物品 = true;
                        }
                    }
                }

                if (!保留锁定物品)
                {
                    格子.清空物品(GamePlay.Instance.当前选择仓库);
                }
            }

            // 4. 排序物品和装备
            装备列表.Sort(delegate (Transform x, Transform y)
            {
                return 比较装备排序(x, y);
            });
            物品列表.Sort(delegate (Transform x, Transform y)
            {
                return 比较物品排序(x, y);
            });

            // 5. 重新放置物品
            int 当前仓库格子数 = 获取真实仓库格子数量();
            // A single cursor is used for equipment and then for items. Once it reaches the slot
            // count, every later entry is left unplaced.
            int 格子索引 = 0;

            foreach (Transform 装备 in 装备列表)
            {
                while (格子索引 < 当前仓库格子数)
                {
                    仓库格子 检查格子 = 获取真实仓库格子(格子索引);
                    if (检查格子 == null) { 格子索引++; continue; }
                    bool 格子可用 = true;
                    if (检查格子.检测对应物品存在(GamePlay.Instance.当前选择仓库))
                    {
                        GameObject 物品 = 检查格子.获取对应物品(GamePlay.Instance.当前选择仓库);
                        if (物品 != null)
                        {
                            EquipBase 装备组件 = 物品.GetComponent<EquipBase>();
                            Goodsbase 物品信息 = 物品.GetComponent<Goodsbase>();
                            if ((装备组件 != null && 装备组件.锁定装备) || (物品信息 != null && 物品信息.锁定装备))
                            {
                                格子可用 = false;
                            }
                        }
                    }

                    if (格子可用) break;
                    格子索引++;
                }

                // Equipment that finds no free slot ends this loop. The item loop below then stops
                // at once, because the cursor stays at the end.
                if (格子索引 >= 当前仓库格子数) break;

                仓库格子 格子 = 获取真实仓库格子(格子索引);
                存放到指定格子(格子, GamePlay.Instance.当前选择仓库, 装备.gameObject, true);
                // 播放放置物品音效
                if (声音.Instance != null)
                {
                    声音.Instance.播放SE(声音.Instance.放置音效);
                }
                格子索引++;
            }

            foreach (Transform 物品 in 物品列表)
            {
                while (格子索引 < 当前仓库格子数)
                {
                    仓库格子 检查格子 = 获取真实仓库格子(格子索引);
                    if (检查格子 == null) { 格子索引++; continue; }
                    bool 格子可用 = true;
                    if (检查格子.检测对应物品存在(GamePlay.Instance.当前选择仓库))
                    {
                        GameObject 物品格子对象 = 检查格子.获取对应物品(GamePlay.Instance.当前选择仓库);
                        if (物品格子对象 != null)
                        {
                            EquipBase 装备组件 = 物品格子对象.GetComponent<EquipBase>();
                            Goodsbase 物品信息 = 物品格子对象.GetComponent<Goodsbase>();
                            if ((装备组件 != null && 装备组件.锁定装备) || (物品信息 != null && 物品信息.锁定装备))
                            {
                                格子可用 = false;
                            }
                        }
                    }

                    if (格子可用) break;
                    格子索引++;
                }

                if (格子索引 >= 当前仓库格子数) break;

                仓库格子 格子 = 获取真实仓库格子(格子索引);
                存放到指定格子(格子, GamePlay.Instance.当前选择仓库, 物品.gameObject, true);
                // 播放放置物品音效
                if (声音.Instance != null)
                {
                    声音.Instance.播放SE(声音.Instance.放置音效);
                }
                格子索引++;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("[整理当前仓库] 发生异常: " + ex.Message);
        }
        finally
        {
            // There is no before-and-after count here, unlike 整理所有仓库.
            _正在整理中 = false;
            清空静默拾取状态();
            执行库存变更收尾("整理当前仓库", false, true, false);
            // 整理完成后通知新手引导
            try
            {
                if (新手引导管理器.Instance != null)
                {
                    新手引导管理器.Instance.整理背包完成();
                }
            }
            catch
            {
            }
        }

        // Reached after a normal finish or after a caught exception, but not after the early
        // return.
        刷新解锁();
        StartCoroutine(延迟刷新());
    }

    public IEnumerator 延迟刷新()
    {
        // WaitForSeconds uses scaled time, so the UI refresh is delayed while the game is paused.
        yield return new WaitForSeconds(0.1f);
        刷新UI显示();
    }

    // 方法：清除格子中对物品的引用（有效仓库范围内）
    public void 清除格子物品引用(GameObject 物品)
    {
        // Clears every slot and unlocked storage pair that holds this object. The slot display is
        // not redrawn here.
        if (物品 == null) return;

        foreach (仓库格子 格子 in 枚举真实仓库格子())
        {
            if (格子 == null) continue;
            foreach (int 仓库索引 in 枚举有效仓库索引(true))
            {
                if (格子.获取对应物品(仓库索引) == 物品)
                {
                    格子.清空物品(仓库索引);
                }
            }
        }
    }

    // 方法：清除格子中对物品的引用，但保留指定格子/仓库引用
    // 用于交换/整理等原地操作，避免解除源格子-物品绑定时把物品误判成丢失
    public void 清除格子物品引用(GameObject 物品, 仓库格子 保留格子, int 保留仓库索引)
    {
        // Like the overload above, but it skips the one slot and storage pair given. When the
        // cleared storage is the selected one, it also shows that slot as empty.
        if (物品 == null) return;

        foreach (仓库格子 格子 in 枚举真实仓库格子())
        {
            if (格子 == null) continue;
            foreach (int 仓库索引 in 枚举有效仓库索引(true))
            {
                if (格子 == 保留格子 && 仓库索引 == 保留仓库索引) continue;
                if (格子.获取对应物品(仓库索引) == 物品)
                {
                    格子.清空物品(仓库索引);
                    if (GamePlay.Instance != null && 仓库索引 == GamePlay.Instance.当前选择仓库)
                    {
                        格子.显示空();
                    }
                }
            }
        }
    }

    // 清理重复格子引用：同一物品实例被多个格子引用时，只保留可信分数最高的引用，
    // 其余引用清空，避免物品被重复显示。
    private int 清理重复格子物品引用(bool 刷新当前显示 = false)
    {
        // Keeps the first reference found for each object, unless a later one scores strictly
        // higher. The reference that loses is queued for clearing, and ties keep the earlier one.
        // Example: slot A under storage 1 scores 0 because the object sits in storage 2, and slot
        // B under storage 2 scores 10, so A is cleared.
        if (GamePlay.Instance == null || 背包容器 == null)
        {
            return 0;
        }

        Dictionary<GameObject, (仓库格子 格子, int 仓库索引, int 可信分数)> 首次引用表 =
            new Dictionary<GameObject, (仓库格子 格子, int 仓库索引, int 可信分数)>();
        List<(仓库格子 格子, int 仓库索引)> 待清理列表 =
            new List<(仓库格子 格子, int 仓库索引)>();

        foreach (仓库格子 格子项 in 枚举真实仓库格子())
        {
            if (格子项 == null) continue;
            foreach (int 仓库索引 in 枚举有效仓库索引(true))
            {
                GameObject 物品 = 格子项.获取对应物品(仓库索引);
                // References that compare equal to null, destroyed Unity objects included, are
                // cleared on the spot and are neither scored nor counted.
                if (物品 == null || ((object)物品).Equals(null))
                {
                    if (物品 == null)
                    {
                        格子项.清空物品(仓库索引);
                    }
                    continue;
                }

                int 可信分数 = 计算格子引用可信分数(物品, 格子项, 仓库索引);
                if (!首次引用表.TryGetValue(物品, out (仓库格子 格子, int 仓库索引, int 可信分数) 已记录))
                {
                    首次引用表.Add(物品, (格子项, 仓库索引, 可信分数));
                    continue;
                }

                if (可信分数 > 已记录.可信分数)
                {
                    待清理列表.Add((已记录.格子, 已记录.仓库索引));
                    首次引用表[物品] = (格子项, 仓库索引, 可信分数);
                }
                else
                {
                    待清理列表.Add((格子项, 仓库索引));
                }
            }
        }

        int 清理数量 = 0;
        // Clearing waits until the scan is finished, so the scan runs over an unchanged set of
        // references. The count includes only duplicates, not the null entries cleared above.
        foreach ((仓库格子 目标格子, int 目标仓库索引) in 待清理列表)
        {
            if (目标格子 == null) continue;
            目标格子.清空物品(目标仓库索引);
            if (刷新当前显示 && 目标仓库索引 == GamePlay.Instance.当前选择仓库)
            {
                目标格子.显示空();
            }
            清理数量++;
        }

        if (清理数量 > 0)
        {
            Debug.LogWarning($"[背包修复] 清理重复格子引用 {清理数量} 个，已阻止物品假复制显示。");
        }
        return 清理数量;
    }

    /// <summary>
    /// Clears every reference whose object is not a direct child of that storage's transform, or
    /// whose storage lookup fails. Null entries are cleared too, but they are not counted.
    /// </summary>
    private int 清理脱离仓库父级的格子引用(bool 刷新当前显示 = false)
    {
        if (GamePlay.Instance == null || 背包容器 == null)
        {
            return 0;
        }

        int 清理数量 = 0;
        foreach (仓库格子 格子项 in 枚举真实仓库格子())
        {
            if (格子项 == null) continue;
            foreach (int 仓库索引 in 枚举有效仓库索引(true))
            {
                GameObject 物品 = 格子项.获取对应物品(仓库索引);
                if (物品 == null || ((object)物品).Equals(null))
                {
                    格子项.清空物品(仓库索引);
                    continue;
                }

                Transform 仓库父级 = GamePlay.Instance.安全获取仓库(仓库索引);
                if (仓库父级 == null || 物品.transform.parent != 仓库父级)
                {
                    格子项.清空物品(仓库索引);
                    if (刷新当前显示 && 仓库索引 == GamePlay.Instance.当前选择仓库)
                    {
                        格子项.显示空();
                    }
                    清理数量++;
                }
            }
        }

        if (清理数量 > 0)
        {
            Debug.LogWarning($"[背包修复] 清理脱离仓库父级的格子引用 {清理数量} 个。");
        }
        return 清理数量;
    }

    // 重复格子引用的"靠谱度"评分：物品挂在该仓库父级下的引用得分更高。
    // 分数越高越应该被保留为该物品的"权威"格子，其余引用应被清空。
    private int 计算格子引用可信分数(GameObject 物品, 仓库格子 格子, int 仓库索引)
    {
        // The score is 10 when the object is a direct child of the storage and 0 otherwise, so two
        // references that both qualify tie.
        if (物品 == null || 格子 == null || GamePlay.Instance == null) return 0;
        int 分数 = 0;

        Transform 仓库 = GamePlay.Instance.安全获取仓库(仓库索引);
        if (仓库 != null && 物品.transform.parent == 仓库)
        {
            分数 += 10;
        }

        return 分数;
    }
}
