/*
 * Inventory upkeep for the bag manager. 执行库存变更收尾 clears dead references and stray or duplicate
 * slot references after a change, then refreshes the UI and saves. 检查并修复物品引用完整性 compares warehouse
 * child transforms with slot references and only logs what it finds. 标记背包打开 records static
 * baselines that Update reads for 30 seconds to report slow frames, GC and memory. Update also
 * routes right-clicks to the sacrifice panel, the forge, or equip and unequip. The rest equips,
 * swaps, counts and consumes stackable goods across the valid warehouses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System.Collections.Generic;

public partial class 背包管理 : MonoBehaviour
{
    /// <summary>
    /// 库存变更后的统一安全收尾。
    /// 目标：把“角落里残留的装备对象 / 壳体格子”在下一次玩家操作前先清掉，
    /// 避免重复刷新链路再次触发空引用或对象池错误。
    /// </summary>
    public void 执行库存变更收尾(string 来源, bool 刷新界面 = true, bool 保存存档 = true, bool 执行完整性检查 = false)
    {
        // While 拾取静默中 is set, this method does no direct refresh, even when the caller asks for
        // one.
        bool 允许直接刷新界面 = 刷新界面 && !_拾取静默中;

        try
        {
            // 先把所有仓库的空引用洗掉，避免旧逻辑继续把“已销毁对象”当作有效物品。
            if (GamePlay.Instance != null)
            {
                // Null references are cleared in every valid warehouse first, so the slot cleanups
                // below only see live objects.
                foreach (int 仓库索引 in 枚举有效仓库索引(true))
                {
                    清理仓库空引用(仓库索引);
                }
            }

            // Both cleanups get the same flag: direct refresh is allowed and the filter view is
            // off. They return how many slots they repaired.
            int 修复壳格子数 = 清理脱离仓库父级的格子引用(允许直接刷新界面 && !筛选功能开启);
            int 去重格子数 = 清理重复格子物品引用(允许直接刷新界面 && !筛选功能开启);

            if (修复壳格子数 > 0 || 去重格子数 > 0)
            {
                // If the cleanups changed something but direct refresh is blocked (for example
                // during silent pickup), a full UI refresh still runs here so the repaired slots
                // are drawn.
                if (!允许直接刷新界面)
                {
                    刷新UI显示();
                }
            }
        }
        catch (System.Exception ex)
        {
            // Any exception is only logged. The refresh and save below are outside the try, so
            // they still run after a failed cleanup.
            Debug.LogError("[库存收尾] " + 来源 + " 收尾时发生异常: " + ex.Message);
        }

        if (允许直接刷新界面)
        {
            // With the filter on, only the filtered view is redrawn; otherwise the full bag view
            // is rebuilt.
            if (筛选功能开启)
            {
                刷新筛选显示();
            }
            else
            {
                刷新UI显示();
            }
        }

        // The save is skipped without an error when the hierarchy singleton or its save object is
        // absent.
        if (保存存档 && 层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }

        if (执行完整性检查)
        {
            // The flag now only logs a warning. No audit or repair runs from this path.
            Debug.LogWarning("[库存收尾] " + 来源 + " 请求了完整性检查；库存审计现在只读，不会自动修复或回写。");
        }
    }

    public void 安全销毁物品(GameObject 物品)
    {
        if (物品 == null) return;
        // Pooled items go back through the pool helper, and anything else is destroyed with
        // Destroy.
        try
        {
            装备池标记 池标记 = 物品.GetComponent<装备池标记>();
            if (池标记 != null && 池标记.是否来自对象池())
            {
                装备对象池辅助.安全销毁装备(物品);
            }
            else
            {
                Destroy(物品);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[安全销毁物品] 销毁物品时发生异常: " + ex.Message + "，尝试直接销毁");
            // Fallback: if the pool path throws, the object is destroyed directly, as long as
            // Unity still reports it alive.
            if (物品 != null)
            {
                Destroy(物品);
            }
        }
    }

    /// <summary>
    /// 统计所有仓库中物品的总数
    /// </summary>
    private int 统计仓库物品总数()
    {
        if (GamePlay.Instance == null) return 0;
        int 总数 = 0;
        foreach (int 仓库编号 in 枚举有效仓库索引(true))
        {
            var 仓库 = GamePlay.Instance.安全获取仓库(仓库编号);
            if (仓库 == null) continue;
            // Only direct children of each warehouse transform count, and only those with an
            // EquipBase or a Goodsbase component.
            for (int i = 0; i < 仓库.childCount; i++)
            {
                var 孩子 = 仓库.GetChild(i);
                if (孩子 != null && 孩子.gameObject != null)
                {
                    var 装备 = 孩子.GetComponent<EquipBase>();
                    var 商品 = 孩子.GetComponent<Goodsbase>();
                    if (装备 != null || 商品 != null)
                        总数++;
                }
            }
        }
        return 总数;
    }
    /// <summary>
    /// 检查物品引用完整性（只读诊断）
    /// 包括：检测无格子引用物品、孤立引用、幽灵引用与重复引用
    /// </summary>
    public void 检查并修复物品引用完整性()
    {
        // This audit only reads. It logs each problem and its totals, and never changes slots,
        // transforms or the save.
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null) return;

        Debug.Log("[库存审计] 开始检查物品引用完整性...");
        int 问题数 = 0;

        // 1. 收集所有 Transform 有但格子引用没有的物品（诊断）
        var 孤立物品 = new Dictionary<GameObject, System.Collections.Generic.List<仓库格子>>();
        // 孤立物品 starts with every real item under a warehouse, each with an empty list of
        // referencing slots. 物品所在仓库 keeps the warehouse each one was found in for the log.
        var 物品所在仓库 = new Dictionary<GameObject, int>();
        foreach (int 仓库编号 in 枚举有效仓库索引(true))
        {
            var 仓库 = GamePlay.Instance.安全获取仓库(仓库编号);
            if (仓库 == null) continue;
            for (int i = 0; i < 仓库.childCount; i++)
            {
                var 孩子 = 仓库.GetChild(i);
                if (孩子 == null || 孩子.gameObject == null) continue;
                var 装备 = 孩子.GetComponent<EquipBase>();
                var 商品 = 孩子.GetComponent<Goodsbase>();
                if (装备 != null || 商品 != null)
                {
                    GameObject 物品 = 孩子.gameObject;
                    if (!孤立物品.ContainsKey(物品))
                        孤立物品[物品] = new System.Collections.Generic.List<仓库格子>();
                    物品所在仓库[物品] = 仓库编号;
                }
            }
        }

        // 2. 检查所有格子引用
        var 所有格子 = 枚举真实仓库格子();
        foreach (var 格子 in 所有格子)
        {
            if (格子 == null) continue;
            // Each real slot is checked against every valid warehouse index, because one slot
            // object holds a separate item reference per warehouse.
            foreach (int 仓库编号 in 枚举有效仓库索引(true))
            {
                GameObject 引用物品 = 格子.获取对应物品(仓库编号);
                if (引用物品 != null)
                {
                    if (引用物品.Equals(null) || 引用物品 == null)
                    {
                        Debug.LogWarning($"[库存审计] 发现幽灵引用: 格子={格子.name} 仓库={仓库编号}");
                        问题数++;
                    }
                    else if (!孤立物品.ContainsKey(引用物品))
                    {
                        // 引用指向了一个不存在的物品
                        Debug.LogWarning($"[库存审计] 发现孤立引用: 格子={格子.name} 仓库={仓库编号} 物品={引用物品.name}");
                        问题数++;
                    }
                    else
                    {
                        孤立物品[引用物品].Add(格子);
                    }
                }
            }
        }

        // 3. 检查孤立物品（Transform存在但无格子引用）
        int 孤立数 = 0;
        foreach (var kvp in 孤立物品)
        {
            // Zero referencing slots means an item with no slot. Two or more is a duplicate; for
            // example, item A referenced by two slots adds one problem, not two.
            if (kvp.Value.Count == 0)
            {
                Debug.LogWarning($"[库存审计] 发现无格子引用物品: 物品={kvp.Key.name} 仓库={物品所在仓库[kvp.Key]}");
                孤立数++;
                问题数++;
            }
            else if (kvp.Value.Count > 1)
            {
                Debug.LogWarning($"[库存审计] 发现重复引用: 物品={kvp.Key.name} 被{kvp.Value.Count}个格子引用");
                问题数++;
            }
        }

        // 4. 统计当前状态
        int 修复后Transform数 = 统计仓库物品总数();
        int 有效引用数 = 0;
        foreach (var 格子 in 枚举真实仓库格子())
        {
            if (格子 == null) continue;
            foreach (int 仓库编号 in 枚举有效仓库索引(true))
            {
                if (格子.获取对应物品(仓库编号) != null)
                    有效引用数++;
            }
        }
        Debug.Log($"[库存审计] 结果: Transform层级={修复后Transform数} 格子引用={有效引用数} 无格子引用物品={孤立数} 问题={问题数}");

        if (问题数 > 0)
        {
            Debug.LogWarning($"[库存审计] 发现 {问题数} 个引用问题，未自动修改任何库存数据。");
        }
    }

    /// <summary>
    /// 手动触发一次库存审计；只读取并输出诊断信息，不自动修复或回写数据。
    /// </summary>
    public void 手动执行库存审计()
    {
        检查并修复物品引用完整性();
        // The refresh only redraws. No save follows, because the audit changes nothing.
        刷新UI显示();
        // 没有任何库存变更时不保存
    }

    /// <summary>
    /// 背包打开时调用，启动性能监控
    /// </summary>
    public static void 标记背包打开()
    {
        // These static fields are the baselines that Update compares against during the 30-second
        // window after opening.
        _背包打开时间 = Time.realtimeSinceStartup;
        _背包刚打开 = true;
        _上次GC0 = System.GC.CollectionCount(0);
        _上次GC1 = System.GC.CollectionCount(1);
        _上次GC2 = System.GC.CollectionCount(2);
        _上次内存 = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong();
        _上帧时间 = 0f;
        _连续慢帧数 = 0;
        _最大帧时间 = 0f;
        Debug.Log($"[性能监控] 开始监控 背包打开时间={_背包打开时间:F2}s GC0={_上次GC0} GC1={_上次GC1} GC2={_上次GC2} 内存={_上次内存/1024/1024}MB");

        // 检测缺失脚本（只检测一次）
        if (!_已检测缺失脚本)
        {
            // The flag is static, so the whole-scene missing-script scan runs at most once per
            // process, however many times the bag is opened.
            _已检测缺失脚本 = true;
            检测缺失脚本();
        }
    }

    /// <summary>
    /// 检测活动场景中的缺失脚本
    /// </summary>
    private static void 检测缺失脚本()
    {
        Debug.Log("[缺失脚本检测] 开始检测...");
        int 缺失总数 = 0;
        int 检测数 = 0;
        var 场景 = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        // Only the active scene's root objects are walked. Objects in other loaded scenes are not
        // scanned.
        var 根对象列表 = 场景.GetRootGameObjects();
        foreach (var 根对象 in 根对象列表)
        {
            缺失总数 += 检测GameObject及子对象(根对象, ref 检测数);
        }
        if (缺失总数 > 0)
        {
            Debug.LogWarning($"[缺失脚本检测] ⚠\uFE0F 发现 {缺失总数} 个对象有缺失脚本! 这可能导致性能问题。");
        }
        else
        {
            Debug.Log($"[缺失脚本检测] ✓ 已检测 {检测数} 个对象，未发现缺失脚本。");
        }
    }

    /// <summary>
    /// 递归检测GameObject及子对象的缺失脚本
    /// </summary>
    private static int 检测GameObject及子对象(GameObject obj, ref int 检测数)
    {
        int 缺失 = 0;
        if (obj == null) return 0;

        // 检测数 counts every object visited, through ref. The return value counts null components,
        // so one object with two missing scripts adds 2.
        检测数++;

        // 检查缺失脚本：Unity中缺失脚本表现为 component == null
        // 方法：获取所有组件，检查是否有 null 的
        var 组件列表 = obj.GetComponents<Component>();
        foreach (var 组件 in 组件列表)
        {
            if (组件 == null)
            {
                缺失++;
                string 路径 = 获取路径(obj);
                Debug.LogWarning($"[缺失脚本检测] 缺失脚本: {路径}", obj);
            }
        }

        // 递归检测子对象
        foreach (Transform 子对象 in obj.transform)
        {
            缺失 += 检测GameObject及子对象(子对象.gameObject, ref 检测数);
        }

        return 缺失;
    }

    /// <summary>
    /// 获取GameObject的完整路径
    /// </summary>
    private static string 获取路径(GameObject obj)
    {
        if (obj == null) return "(null)";
        string 路径 = obj.name;
        var 父 = obj.transform.parent;
        int 深度 = 0;
        // The path holds at most 8 ancestors above the object. For deeper objects the top-level
        // names are left out.
        while (父 != null && 深度 < 8)
        {
            路径 = 父.name + "/" + 路径;
            父 = 父.parent;
            深度++;
        }
        return 路径;
    }

    private void Update()
    {
        // Unscaled time is used, so pausing or slowing the game does not hide slow frames.
        float 当前帧时间 = Time.unscaledDeltaTime * 1000f; // ms

        if (_背包刚打开)
        {
            float 时间 = Time.realtimeSinceStartup - _背包打开时间;

            // 检测慢帧
            if (当前帧时间 > 50f)
            {
                _连续慢帧数++;
                if (当前帧时间 > _最大帧时间)
                {
                    _最大帧时间 = 当前帧时间;
                    _最大帧时间点 = 时间;
                }

                if (_连续慢帧数 >= 3)
                {
                    // 详细报告
                    long 内存 = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong();
                    int gc0 = System.GC.CollectionCount(0);
                    int gc1 = System.GC.CollectionCount(1);
                    int gc2 = System.GC.CollectionCount(2);
                    Debug.LogWarning($"[性能监控] 慢帧卡顿! 距离打开={时间:F2}s 帧时间={当前帧时间:F1}ms 连续慢帧={_连续慢帧数} GC0={gc0} GC1={gc1} GC2={gc2} 内存={内存/1024/1024}MB");

                    // GC检测
                    if (gc0 != _上次GC0)
                    {
                        Debug.LogWarning($"[GC监控] Gen0 GC! {_上次GC0}->{gc0}");
                        _上次GC0 = gc0;
                    }
                    if (gc1 != _上次GC1)
                    {
                        Debug.LogWarning($"[GC监控] Gen1 GC! {_上次GC1}->{gc1}");
                        _上次GC1 = gc1;
                    }
                    if (gc2 != _上次GC2)
                    {
                        Debug.LogWarning($"[GC监控] Gen2 GC! {_上次GC2}->{gc2}");
                        _上次GC2 = gc2;
                    }

                    // 内存变化检测
                    long 内存差 = 内存 - _上次内存;
                    // 1048576 bytes is 1 MB. Smaller growth is not reported, and the baseline
                    // stays where it was.
                    if (内存差 > 1048576) // >1MB
                    {
                        Debug.LogWarning($"[内存监控] 内存变化! {_上次内存/1024/1024}MB->{内存/1024/1024}MB (差值={内存差/1024/1024}MB)");
                        _上次内存 = 内存;
                    }
                }
            }
            else
            {
                _连续慢帧数 = 0;
            }

            // 每5秒打印一次状态
            if (时间 > 0 && 时间 % 5f < 0.02f && _上帧时间 < 时间 - 0.1f)
            {
                _上帧时间 = 时间;
                long 内存 = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong();
                int gc0 = System.GC.CollectionCount(0);
                int gc1 = System.GC.CollectionCount(1);
                int gc2 = System.GC.CollectionCount(2);
                Debug.Log($"[性能监控] {时间:F0}秒状态: GC0={gc0} GC1={gc1} GC2={gc2} 内存={内存/1024/1024}MB 最大帧时间={_最大帧时间:F1}ms@{_最大帧时间点:F2}s");
            }

            // 打开30秒后结束监控
            if (时间 > 30f)
            {
                _背包刚打开 = false;
                long 内存 = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong();
                int gc0 = System.GC.CollectionCount(0);
                int gc1 = System.GC.CollectionCount(1);
                int gc2 = System.GC.CollectionCount(2);
                Debug.Log($"[性能监控] ===== 监控结束 ===== 30秒内最大帧时间={_最大帧时间:F1}ms@{_最大帧时间点:F2}s 最终GC0={gc0} GC1={gc1} GC2={gc2} 最终内存={内存/1024/1024}MB");
            }
        }

        // 右键背包物品即快捷上装备
        if (Input.GetMouseButtonDown(1) && 献祭装备格子.当前鼠标格子 != null)
        {
            return;
        }

        if (Input.GetMouseButtonDown(1) && 鼠标当前格子 != null)
        {
            // If the silent-slot sync handled the slot, that counts as this click's action.
            if (尝试同步静默格子显示(鼠标当前格子))
            {
                return;
            }

            var 锻造台 = 层级.Instance != null && 层级.Instance.锻造UI != null
                ? 层级.Instance.锻造UI.GetComponent<锻造台UI>()
                : null;
            var 献祭UI = 锻造台 != null ? 锻造台.获取献祭装备面板() : null;
            // When the sacrifice panel is visible and has a target, every right-click goes to it
            // and ends here, whether or not the item was accepted.
            if (献祭UI != null && 献祭UI.gameObject.activeInHierarchy && 献祭UI.存在目标装备())
            {
                if (献祭UI.右键快速放入(鼠标当前格子))
                {
                    鼠标当前格子.鼠标进入();
                }
                return;
            }

            // When the forge is open, right-clicking equipment sends it to the forge.
            // Non-equipment falls through to the equip logic below.
            if (锻造台 != null && 锻造台.gameObject.activeInHierarchy)
            {
                GameObject 锻造物品 = 鼠标当前格子.获取当前操作物品();
                EquipBase 锻造装备 = 锻造物品 != null ? 锻造物品.GetComponent<EquipBase>() : null;
                if (锻造装备 != null)
                {
                    锻造台.置入指定装备(锻造装备);
                    鼠标当前格子.鼠标进入();
                    return;
                }
            }
        }

        // Equip and unequip only happen while the character panel is active. Calling 鼠标进入 again
        // redraws the hover state for the slot's new contents.
        if (Input.GetMouseButtonDown(1) && 鼠标当前格子 != null && 层级.Instance.单独角色属性框.gameObject.activeSelf)
        {
            if (鼠标当前格子.位置 == 仓库格子.存放位置.仓库)
            {
                //上装备
                GameObject 当前物品 = 鼠标当前格子.获取当前操作物品();
                if (当前物品 != null && 当前物品.GetComponent<EquipBase>() != null)
                {
                    上装备(鼠标当前格子);
                    鼠标当前格子.鼠标进入();
                }
            }
            else
            {
                if (鼠标当前格子.装备物品)
                {
                    卸装备(鼠标当前格子);
                }
            }
        }
    }


    public void 卸装备(仓库格子 格子)
    {
        GamePlay.Instance.验证当前选择仓库();
        // The target is the collectible warehouse only when one is selected. Otherwise null lets
        // 尝试合并或存放物品 choose where the item goes.
        int? 库存仓库 = GamePlay.Instance != null && GamePlay.是藏品仓库(GamePlay.Instance.当前选择仓库) ? GamePlay.Instance.当前选择仓库 : (int?)null;
        // The equipment slot is cleared only if storing succeeded, so a full bag leaves the item
        // equipped. The UI refresh runs either way.
        if (尝试合并或存放物品(格子.装备物品, 库存仓库))
        {
            格子.卸载装备和刷新(格子);
            格子.显示空();
        }
        刷新UI显示();
    }
    /// <summary>
    /// 上装备（从背包格子）
    /// </summary>
    public void 上装备(仓库格子 格子)
    {
        GameObject 当前物品 = 格子 != null ? 格子.获取当前操作物品() : null;
        EquipBase b = 当前物品 != null ? 当前物品.GetComponent<EquipBase>() : null;
        if (b == null) return;

        // 确定对应装备格子
        EquipBase a = null;
        仓库格子 对应装备格子 = null;

        // Each equipment type maps to one slot on the character panel; a is whatever is already
        // worn there. A type not listed here leaves 对应装备格子 null, and both transfer methods then
        // return without doing anything.
        switch (b.类型)
        {
            case EquipBase.装备类型.头盔:
                if (层级.Instance.单独角色属性框.头.装备物品)
                    a = 层级.Instance.单独角色属性框.头.装备物品.GetComponent<EquipBase>();
                对应装备格子 = 层级.Instance.单独角色属性框.头;
                break;

            case EquipBase.装备类型.武器:
                if (层级.Instance.单独角色属性框.武器.装备物品)
                    a = 层级.Instance.单独角色属性框.武器.装备物品.GetComponent<EquipBase>();
                对应装备格子 = 层级.Instance.单独角色属性框.武器;
                break;

            case EquipBase.装备类型.鞋子:
                if (层级.Instance.单独角色属性框.脚.装备物品)
                    a = 层级.Instance.单独角色属性框.脚.装备物品.GetComponent<EquipBase>();
                对应装备格子 = 层级.Instance.单独角色属性框.脚;
                break;

            case EquipBase.装备类型.裤子:
                if (层级.Instance.单独角色属性框.下衣.装备物品)
                    a = 层级.Instance.单独角色属性框.下衣.装备物品.GetComponent<EquipBase>();
                对应装备格子 = 层级.Instance.单独角色属性框.下衣;
                break;

            case EquipBase.装备类型.副手:
                if (层级.Instance.单独角色属性框.副手.装备物品)
                    a = 层级.Instance.单独角色属性框.副手.装备物品.GetComponent<EquipBase>();
                对应装备格子 = 层级.Instance.单独角色属性框.副手;
                break;

            case EquipBase.装备类型.手套:
                if (层级.Instance.单独角色属性框.手.装备物品)
                    a = 层级.Instance.单独角色属性框.手.装备物品.GetComponent<EquipBase>();
                对应装备格子 = 层级.Instance.单独角色属性框.手;
                break;

            case EquipBase.装备类型.衣服:
                if (层级.Instance.单独角色属性框.上衣.装备物品)
                    a = 层级.Instance.单独角色属性框.上衣.装备物品.GetComponent<EquipBase>();
                对应装备格子 = 层级.Instance.单独角色属性框.上衣;
                break;

            case EquipBase.装备类型.饰品:
                if (层级.Instance.单独角色属性框.饰品.装备物品)
                    a = 层级.Instance.单独角色属性框.饰品.装备物品.GetComponent<EquipBase>();
                对应装备格子 = 层级.Instance.单独角色属性框.饰品;
                break;
        }

        // 执行装备转移
        if (a != null)
        {
            // 有旧装备，交换
            交换装备(对应装备格子, 格子);
        }
        else
        {
            // 没有旧装备，直接上装备
            直接上装备(对应装备格子, 格子);
        }

        层级.Instance.单独角色属性框.刷新();
        // Achievement evaluation is wrapped so that any exception from it cannot break equipping.
        try { Steam成就管理器.请求装备相关评估(); } catch { }
    }

    public void 直接上装备(仓库格子 对应装备格子, 仓库格子 右键格子)
    {
        if (对应装备格子 == null || 右键格子 == null) return;

        GameObject 物品 = 右键格子.获取当前操作物品();
        int 库存索引 = 右键格子.获取当前操作仓库索引();
        仓库格子 源格子 = 右键格子.获取当前操作格子();
        if (物品 == null || 源格子 == null) return;

        EquipBase 装备 = 物品.GetComponent<EquipBase>();
        if (装备 == null) return;
        character 当前角色 = 层级.Instance.单独角色属性框.对应角色;
        // The placement rule is checked against the panel's current character before anything
        // moves.
        if (!右键格子.判断允许放置装备(装备, 当前角色)) return;

        // 上装备放大动画
        对应装备格子.GetComponent<RectTransform>().DOScale(1.3f, 0.3f).OnComplete(() =>
        {
            if (对应装备格子 != null && 对应装备格子.gameObject.activeInHierarchy)
            {
                声音.Instance.播放SE(声音.Instance.放置音效);
                对应装备格子.GetComponent<RectTransform>().DOScale(1f, 0.3f);
            }
        });

        // Order matters: the slot takes the item, then its instance is placed and stats applied,
        // and only then is the source slot cleared. The source is read from 获取当前操作格子 and its
        // warehouse index, which can differ from the clicked slot itself.
        对应装备格子.装备物品 = 物品;
        右键格子.放置装备实例(对应装备格子);
        右键格子.上装备刷属性(对应装备格子);
        源格子.清空物品(库存索引);
        右键格子.显示空();

        刷新UI显示();
    }
    public bool 尝试放入库存(Transform kc, GameObject 物品, int index)
    {
        // kc is not used. This only forwards to the merge-or-store path with the given warehouse
        // index.
        return 尝试合并或存放物品(物品, index);
    }
    public void 交换装备(仓库格子 对应装备格子, 仓库格子 右键格子)
    {
        if (对应装备格子 == null || 右键格子 == null) return;

        GameObject 新装备物品 = 右键格子.获取当前操作物品();
        if (新装备物品 == null) return;
        int 当前索引 = 右键格子.获取当前操作仓库索引();

        EquipBase 新装备 = 新装备物品.GetComponent<EquipBase>();
        if (新装备 == null) return;
        character 当前角色 = 层级.Instance.单独角色属性框.对应角色;
        if (!右键格子.判断允许放置装备(新装备, 当前角色)) return;

        bool 允许交换 = false;

        // A same-type slot always swaps. A weapon into the off-hand slot swaps only for the five
        // classes listed. Anything else returns before any animation or sound.
        if (对应装备格子.装备类型 == 新装备.类型)
        {
            交换(对应装备格子, 右键格子);
            允许交换 = true;
        }
        else if (对应装备格子.装备类型 == EquipBase.装备类型.副手 && 新装备.类型 == EquipBase.装备类型.武器)
        {
            switch (层级.Instance.单独角色属性框.对应角色.角色职业)
            {
                case character.职业.刺客:
                case character.职业.暗影猎手:
                case character.职业.狂战士:
                case character.职业.忍者:
                case character.职业.战士:
                    交换(对应装备格子, 右键格子);
                    允许交换 = true;
                    break;
            }
        }

        if (!允许交换) return;

        // 成功装备动画
        右键格子.GetComponent<RectTransform>().DOScale(1.3f, 0.3f);
        对应装备格子.GetComponent<RectTransform>().DOScale(1.3f, 0.3f).OnComplete(() =>
        {
            if (对应装备格子 != null && 对应装备格子.gameObject.activeInHierarchy &&
                右键格子 != null && 右键格子.gameObject.activeInHierarchy)
            {
                声音.Instance.播放SE(声音.Instance.放置音效);
                对应装备格子.GetComponent<RectTransform>().DOScale(1f, 0.3f);
                右键格子.GetComponent<RectTransform>().DOScale(1f, 0.3f);
            }
        });
    }
    /// <summary>
    /// 获取指定名称+品质（+等级）的物品总数量
    /// 用于炼金台显示材料库存
    /// </summary>
    public int 获取物品数量(string 物品名称, int? 品质 = null, int? 等级 = null)
    {
        int 总数量 = 0;
        foreach (int 仓库编号 in 枚举有效仓库索引(true))
        {
            var 格子列表 = 枚举真实仓库格子();
            foreach (var 格子 in 格子列表)
            {
                if (!格子.检测对应物品存在(仓库编号)) continue;
                var 物品 = 格子.获取对应物品(仓库编号);
                if (物品 == null) continue;
                Goodsbase 商品 = 物品.GetComponent<Goodsbase>();
                if (商品 != null && 商品.物品名字 == 物品名称)
                {
                    if (品质.HasValue && 商品.品质 != 品质.Value) continue;
                    int? 实际等级 = 获取物品等级(商品);
                    // With a level filter, goods whose level cannot be read are left out instead
                    // of matched.
                    if (等级.HasValue && (!实际等级.HasValue || 实际等级.Value != 等级.Value)) continue;
                    总数量 += 商品.数量;
                }
            }
        }
        return 总数量;
    }

    public int 获取空闲仓库格子数量()
    {
        int 空闲数量 = 0;
        清理所有格子空引用();
        // Warehouses are numbered 1 through 已解锁仓库 here, unlike the valid-index list used
        // elsewhere. Example: 3 warehouses of 20 real slots holding 5 items in total give 55.
        for (int 仓库编号 = 1; 仓库编号 <= GamePlay.Instance.已解锁仓库; 仓库编号++)
        {
            清理仓库空引用(仓库编号);
            var 格子列表 = 枚举真实仓库格子();
            foreach (var 格子 in 格子列表)
            {
                if (格子 != null && !格子.检测对应物品存在(仓库编号))
                    空闲数量++;
            }
        }
        return 空闲数量;
    }
    public void 交换(仓库格子 对应装备格子, 仓库格子 右键格子)
    {
        if (对应装备格子 == null || 右键格子 == null)
        {
            return;
        }

        GameObject 新物品 = 右键格子.获取当前操作物品();
        仓库格子 源格子 = 右键格子.获取当前操作格子();
        int 索引 = 右键格子.获取当前操作仓库索引();
        if (新物品 == null || 源格子 == null) return;

        GameObject 旧物品 = 对应装备格子.装备物品;
        // The worn item goes back into the source slot first, and only when the source warehouse
        // index is at least 1 and something is worn. The read-back check stops the swap if the
        // store failed, so the old item is not lost.
        if (索引 >= 1 && 旧物品 != null)
        {
            源格子.设置仓库容量(索引);
            源格子.储存物品(索引, 旧物品, false, true);
            应用收藏页锁定状态(旧物品, 索引);

            if (源格子.获取对应物品(索引) != 旧物品)
            {
                Debug.LogWarning("[背包管理] 交换失败：旧装备 " + 旧物品.name + " 未能存入源仓库，中止操作避免吞装备。");
                return;
            }
        }

        对应装备格子.装备物品 = 新物品;
        对应装备格子.放置装备实例(对应装备格子);
        对应装备格子.上装备刷属性(对应装备格子);
        // The new item's warehouse slot references are removed only after it is placed, so it
        // stays reachable until then.
        清除格子物品引用(新物品);

        刷新UI显示();
    }

    public void 扣除材料(string 物品名称, int 扣除数量)
    {
        // Consumes across all valid warehouses with no quality or level filter.
        消耗物品(物品名称, 扣除数量);
    }

    // 清空格子并销毁物品（消耗物品学习中“清空+销毁物品”模式的复用）
    private void 清空格子并销毁物品(仓库格子 格子, int 仓库索引, GameObject 物品)
    {
        if (物品 != null)
        {
            // The item is destroyed before the slot is cleared. Pooled objects go back through
            // 安全销毁物品.
            安全销毁物品(物品);
        }
        格子.清空物品(仓库索引);
        格子.显示空();
    }

    /// <summary>
    /// 消耗物品
    /// </summary>
    public bool 消耗物品(string 物品名称, int 消耗数量, int? 限定仓库索引 = null)
    {
        return 消耗物品(物品名称, 消耗数量, null, null, 限定仓库索引);
    }

    public bool 消耗物品(string 物品名称, int 消耗数量, int? 品质, int? 等级, int? 限定仓库索引 = null)
    {
        // An empty name or a count of zero or less returns false at once, and nothing changes.
        if (string.IsNullOrEmpty(物品名称) || 消耗数量 <= 0) return false;

        int 需要消耗 = 消耗数量;
        var 仓库索引列表 = new System.Collections.Generic.List<int>();
        if (限定仓库索引.HasValue)
        {
            int 目标 = 限定仓库索引.Value;
            // A collectible warehouse index is used as given. Any other index is clamped to
            // 1..已解锁仓库, so with 3 unlocked, 0 becomes 1 and 7 becomes 3.
            仓库索引列表.Add(GamePlay.是藏品仓库(目标) ? 目标 : Mathf.Clamp(目标, 1, GamePlay.Instance.已解锁仓库));
        }
        else
        {
            仓库索引列表.AddRange(枚举有效仓库索引(true));
        }

        foreach (int 仓库编号 in 仓库索引列表)
        {
            if (需要消耗 <= 0) break;
            var 格子列表 = 枚举真实仓库格子();
            foreach (var 格子 in 格子列表)
            {
                if (格子 == null) continue;
                if (!格子.检测对应物品存在(仓库编号)) continue;
                var 物品 = 格子.获取对应物品(仓库编号);
                if (物品 == null) continue;
                Goodsbase 商品 = 物品.GetComponent<Goodsbase>();
                if (商品 == null) continue;
                if (商品.物品名字 != 物品名称) continue;
                if (品质.HasValue && 商品.品质 != 品质.Value) continue;
                if (等级.HasValue)
                {
                    int? 物品等级 = 获取物品等级(商品);
                    if (!物品等级.HasValue || 物品等级.Value != 等级.Value) continue;
                }

                // Stacks are used in slot order. Example: needing 5 from stacks of 3 and 4, the
                // first is destroyed (need becomes 2), and the second drops to 2 and stays.
                if (商品.数量 > 需要消耗)
                {
                    商品.数量 -= 需要消耗;
                    格子.刷新物品();
                    需要消耗 = 0;
                    break;
                }
                else if (商品.数量 == 需要消耗)
                {
                    清空格子并销毁物品(格子, 仓库编号, 物品);
                    需要消耗 = 0;
                    break;
                }
                else
                {
                    需要消耗 -= 商品.数量;
                    清空格子并销毁物品(格子, 仓库编号, 物品);
                    if (需要消耗 <= 0) break;
                }
            }
        }

        刷新UI显示();
        // True only if the full amount was found. Stacks used on a partial run stay consumed even
        // when this returns false.
        return 需要消耗 <= 0;
    }
    public void 存放物品(GameObject 物品)
    {
        // 尝试合并或放入仓库（不限指定仓库索引）
        尝试合并或存放物品(物品);
    }
}
