/*
 * Handles what happens when a save slot is chosen and its data is brought back into the scene.
 * Slot existence is decided from a per-slot cache, the ES3 delete, flag and data keys, and the
 * in-memory save objects, in that order. A new save gets the default layout and backpack options
 * of a fresh 存档类. Warehouse, forge-toolkit and recruit-area contents are rebuilt from a 存档类
 * snapshot, either in one call or as a coroutine spread over frames. All warehouse rebuilds go
 * through 读取库存_同步, and the sets _读档中仓库 and _已加载读档仓库 keep each warehouse from being rebuilt more
 * than once per load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// Runs before switching to slot 新序号, and does nothing when the slot is unchanged. A pending
    /// delayed save still belongs to the old slot, so it is cancelled rather than run under the new
    /// index. Queued writes are then flushed; a flush failure is only logged, so the switch still
    /// goes ahead.
    /// </summary>
    private void 切换存档前清理旧槽待保存状态(int 新序号)
    {
        if (新序号 == 序号)
            return;

        if (_延迟保存待执行)
        {
            Debug.LogWarning($"[存档] 切换存档槽 {序号} -> {新序号} 前检测到旧槽延迟保存待执行，已取消以避免串档");
            // The flag and both timers are cleared together so that no later timer tick starts the
            // cancelled save again.
            _延迟保存待执行 = false;
            _延迟保存计时器 = 0f;
            _自动备份计时器 = 0f;
        }

        try
        {
            刷新排队写入操作();
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 切换存档槽前刷新排队写入失败: {e.Message}");
        }
    }

    /// <summary>
    /// Resets display settings, scene and UI scale, the character-frame position, the scene
    /// position, the control position and the backpack auto-pickup/auto-sell options to the values
    /// a freshly constructed 存档类 carries. Each group sits in its own try and null check, so a
    /// missing reference or an exception in one group does not stop the rest.
    /// </summary>
    public void 应用新存档默认显示与布局()
    {
        // This object is never saved; it is used only as the source of default values.
        var 默认存档 = new 存档类();

        try
        {
            if (this.设置 != null)
            {
                this.设置.显示设置 = 默认存档.显示设置;
                this.设置.场景缩放 = 默认存档.场景缩放;
                this.设置.UI缩放 = 默认存档.UI缩放;
                // Both scale values are assigned before either one is applied, and the page is
                // refreshed last so it shows the applied scales.
                this.设置.应用场景缩放();
                this.设置.应用UI缩放();
                this.设置.刷新页面();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 应用新存档默认缩放失败: {e.Message}");
        }

        try
        {
            if (this.角色父 != null)
            {
                this.角色父.角色框父级坐标 = 默认存档.头像父级坐标;
                this.角色父.刷新坐标();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 应用新存档默认角色框位置失败: {e.Message}");
        }

        try
        {
            if (this.拖拽场景 != null)
            {
                this.拖拽场景.最后坐标 = 默认存档.场景坐标;
                this.拖拽场景.刷新坐标();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 应用新存档默认场景位置失败: {e.Message}");
        }

        try
        {
            if (this.控件 != null)
            {
                RectTransform 控件Rect = this.控件.GetComponent<RectTransform>();
                if (控件Rect != null)
                {
                    控件Rect.localPosition = 默认存档.控件坐标;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 应用新存档默认控件位置失败: {e.Message}");
        }

        try
        {
            if (this.bb != null)
            {
                this.bb.自动拾取装备 = 默认存档.自动拾取装备;
                this.bb.自动出售装备 = 默认存档.自动出售装备;
                this.bb.出售条件使用或者 = 默认存档.出售条件使用或者;
                this.bb.仅品质7受等级限制 = 默认存档.仅品质7受等级限制;
                // The level limit is set through the setter rather than a field, and the icons are
                // refreshed afterwards so they match the new flags.
                this.bb.设置限制等级数值(默认存档.限制等级);
                this.bb.刷新自动图标();
                this.bb.更新所有图标状态();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 应用新存档默认背包设置失败: {e.Message}");
        }
    }

    /// <summary>
    /// Compatibility entry point that can only load a slot and never creates one. It checks 存档槽存在
    /// first. If that fails, it refreshes the slot once, ignoring any exception, and checks again.
    /// If both checks fail, it logs an error and leaves the slot untouched.
    /// </summary>
    public void 进入存档(int index)
    {
        Debug.LogWarning($"[存档] 兼容入口 进入存档({index}) 已被调用，自动按当前存档状态分流到读档或新建。建议后续将按钮事件改绑到 读取存档/新建存档。");

        // 首选使用当前存档状态判断
        if (存档槽存在(index))
        {
            读取存档(index);
            return;
        }

        // 补一次兜底ES3检测：只要键或有效玩家数据存在，就优先按读档处理
        try
        {
            // The refresh can update the cached slot state that the second 存档槽存在 call reads.
            刷新单个存档(index);
        }
        catch { }

        if (存档槽存在(index))
        {
            读取存档(index);
            return;
        }

        // 兼容路径不再自动新建，避免旧弹窗/旧绑定把已有档误判为空槽后覆盖存档
        Debug.LogError($"[存档] 进入存档({index}) 二次确认后仍未检测到有效存档，已阻止自动新建以避免误覆盖已有数据。若确认是空槽，请显式调用 新建存档({index})。");
    }

    /// <summary>
    /// Public entry that restores a list into 层 right away, with the warehouse index inferred from
    /// 层.
    /// </summary>
    public void 读取库存(List<物品存档> 库存表, Transform 层)
    {
        读取库存_同步(库存表, 层, -1);
        return;
    }

    /// <summary>
    /// Resolves the target warehouse and clears what that warehouse holds now. It then creates each
    /// saved item under 层 and registers it in a backpack slot. The loop times creation and
    /// placement, and a performance mark is set every 32 items.
    /// </summary>
    private void 读取库存_同步(List<物品存档> 库存表, Transform 层, int 指定仓库索引 = -1)
    {
        // Only a positive index is used as given. For example, -1 or 0 falls back to 推断仓库索引(层),
        // while 3 is used as 3.
        int 目标仓库索引 = 指定仓库索引 > 0 ? 指定仓库索引 : 推断仓库索引(层);
        背包管理 背包管理器 = bb;

        记录背包打开关联日志(
            "读取库存_同步",
            "开始恢复仓库物品",
            目标仓库索引,
            库存表 != null ? 库存表.Count : 0);
        标记性能阶段("读取库存_同步", "开始恢复仓库物品", 目标仓库索引, 库存表 != null ? 库存表.Count : 0);

        // Clearing comes first so that objects from the previous state are not left beside the
        // restored ones.
        清理待读档仓库运行时数据(目标仓库索引, 层, 背包管理器);

        Stopwatch 总计时 = Stopwatch.StartNew();
        int 物品数量 = 0;
        long 创建总毫秒 = 0;
        long 放置总毫秒 = 0;

        foreach (物品存档 存档物品 in 库存表)
        {
            物品数量++;
            // (n & 31) == 1 holds for n = 1, 33, 65 and so on, so the first item and every 32nd
            // after it are marked.
            if ((物品数量 & 31) == 1)
            {
                标记性能阶段("读取库存_同步", "恢复仓库物品中", 目标仓库索引, 物品数量, 存档物品 != null ? 存档物品.装备名字 : string.Empty);
            }

            Stopwatch 创建计时 = Stopwatch.StartNew();
            GameObject 物品对象 = 创建单个物品(存档物品, 层);
            创建计时.Stop();
            创建总毫秒 += 创建计时.ElapsedMilliseconds;

            // An item that fails to create is still counted in 物品数量, but it is never placed.
            if (物品对象 == null)
                continue;

            Stopwatch 放置计时 = Stopwatch.StartNew();
            放置读档物品到仓库格子(存档物品, 物品对象, 目标仓库索引, 背包管理器);
            放置计时.Stop();
            放置总毫秒 += 放置计时.ElapsedMilliseconds;
        }

        总计时.Stop();

        标记性能阶段("读取库存_同步", "恢复仓库物品完成", 目标仓库索引, 物品数量);
        return;
    }

    /// <summary>
    /// Works only for warehouse indices of 1 or more. When the index is 0, because 层 was not
    /// recognised, neither the slot references nor 层's children are cleared. For every backpack
    /// slot, only the entry for this warehouse is emptied, so references held for other warehouses
    /// stay.
    /// </summary>
    private void 清理待读档仓库运行时数据(int 仓库索引, Transform 层, 背包管理 背包管理器)
    {
        if (仓库索引 < 1)
            return;

        if (背包管理器 != null && 背包管理器.背包容器 != null)
        {
            for (int i = 0; i < 背包管理器.背包容器.childCount; i++)
            {
                仓库格子 格子脚本 = 背包管理器.背包容器.GetChild(i).GetComponent<仓库格子>();
                if (格子脚本 == null)
                    continue;
                格子脚本.清空物品(仓库索引);
            }
        }

        if (层 == null)
            return;

        // Goes back to front because each detach takes a child out of 层 and shifts the indices of
        // the children after it.
        for (int i = 层.childCount - 1; i >= 0; i--)
        {
            Transform 子对象 = 层.GetChild(i);
            if (子对象 == null || 子对象.gameObject == null)
                continue;

            立即脱离并销毁(子对象.gameObject);
        }
    }

    /// <summary>
    /// A coroutine form that does the whole load within its first step.
    /// </summary>
    IEnumerator 读取库存_分帧慢(List<物品存档> 库存表, Transform 层)
    {
        读取库存_同步(库存表, 层, -1);
        yield break;
    }

    /// <summary>
    /// Maps a layer to its warehouse index. The collection-page container gives 藏品仓库索引 and is
    /// checked first. Child i of GamePlay.Instance, for i from 0 to 8, gives i + 1, so child 0 is
    /// warehouse 1. Anything else gives 0.
    /// </summary>
    private int 推断仓库索引(Transform 层)
    {
        if (层 == null || GamePlay.Instance == null || GamePlay.Instance.transform == null)
            return 0;

        if (GamePlay.Instance.获取收藏页库存容器() == 层)
            return GamePlay.藏品仓库索引;

        for (int i = 0; i < 9; i++)
        {
            if (i < GamePlay.Instance.transform.childCount && GamePlay.Instance.transform.GetChild(i) == 层)
                return i + 1;
        }

        return 0;
    }

    /// <summary>
    /// Uses the saved 格子索引 when it is in range and that child has a 仓库格子; the item is stored there
    /// even if the slot already holds one for this warehouse. Otherwise the first slot with no item
    /// for this warehouse is used. For example, 格子索引 -1 scans from slot 0. If no slot is free, the
    /// object stays under its layer without a slot reference.
    /// </summary>
    private void 放置读档物品到仓库格子(物品存档 存档物品, GameObject 物品对象, int 仓库索引, 背包管理 背包管理器)
    {
        if (存档物品 == null || 物品对象 == null || 背包管理器 == null || 背包管理器.背包容器 == null)
            return;

        if (存档物品.格子索引 >= 0 && 存档物品.格子索引 < 背包管理器.背包容器.childCount)
        {
            仓库格子 格子脚本 = 背包管理器.背包容器.GetChild(存档物品.格子索引).GetComponent<仓库格子>();
            if (格子脚本 != null)
            {
                格子脚本.储存物品引用(仓库索引, 物品对象);
                return;
            }
        }

        for (int i = 0; i < 背包管理器.背包容器.childCount; i++)
        {
            仓库格子 格子脚本 = 背包管理器.背包容器.GetChild(i).GetComponent<仓库格子>();
            if (格子脚本 == null)
                continue;
            if (格子脚本.获取对应物品(仓库索引) != null)
                continue;

            格子脚本.储存物品引用(仓库索引, 物品对象);
            return;
        }
    }

    /// <summary>
    /// Stops any finishing coroutine that is still running, so at most one runs. It then starts a
    /// new one only when the component is active and enabled and a snapshot exists; otherwise the
    /// old one stays stopped and nothing replaces it.
    /// </summary>
    private void 开始异步恢复读档非关键内容(存档类 存档快照)
    {
        if (_异步读档收尾协程 != null)
        {
            StopCoroutine(_异步读档收尾协程);
            _异步读档收尾协程 = null;
        }

        if (!isActiveAndEnabled || 存档快照 == null)
            return;

        _异步读档收尾协程 = StartCoroutine(异步恢复读档非关键内容(存档快照));
        return;
    }

    /// <summary>
    /// Does in one call what 异步恢复读档非关键内容 does over several frames. It stops that coroutine first so
    /// the two never rebuild the same containers. It then updates the scrap text, rebuilds the
    /// forge-toolkit inventory and the recruit area, and makes sure every player warehouse is
    /// loaded.
    /// </summary>
    private void 恢复读档非关键内容_同步(存档类 存档快照)
    {
        记录背包打开关联日志("恢复读档非关键内容_同步", "进入同步恢复收尾", -1, 0);
        标记性能阶段("恢复读档非关键内容_同步", "进入同步恢复收尾", -1, 0);

        if (_异步读档收尾协程 != null)
        {
            StopCoroutine(_异步读档收尾协程);
            _异步读档收尾协程 = null;
        }

        if (存档快照 == null || GamePlay.Instance == null)
            return;

        背包管理 库存管理脚本 = GamePlay.Instance.库存管理;
        if (库存管理脚本 != null && 库存管理脚本.锻造小包UI != null)
        {
            锻造工具包 锻造UI脚本 = 库存管理脚本.锻造小包UI.GetComponent<锻造工具包>();
            if (锻造UI脚本 != null && 锻造UI脚本.废料文本 != null)
            {
                锻造UI脚本.废料文本.text = GamePlay.Instance.资源 != null
                    ? GamePlay.Instance.资源.废料.ToString()
                    : "0";
            }
        }

        // The gameObject == null test uses Unity's overloaded equality, so a destroyed container
        // also leads to a new one being created under GamePlay.Instance.
        if (GamePlay.Instance.锻造工具小包库存 == null || GamePlay.Instance.锻造工具小包库存.gameObject == null)
        {
            GameObject 库存对象 = new GameObject("锻造工具小包库存");
            库存对象.transform.SetParent(GamePlay.Instance.transform);
            GamePlay.Instance.锻造工具小包库存 = 库存对象.transform;
        }

        Transform 库存层 = GamePlay.Instance.锻造工具小包库存;

        for (int i = 库存层.childCount - 1; i >= 0; i--)
        {
            Transform 子对象 = 库存层.GetChild(i);
            if (子对象 == null)
                continue;

            立即脱离并销毁(子对象.gameObject);
        }

        if (存档快照.锻造工具小包库存 != null && 存档快照.锻造工具小包库存.Count > 0)
        {
            // Sorting by 格子索引 makes the creation order follow the saved slot order before 整理库存
            // arranges the items.
            var 排序后的材料数据 = 存档快照.锻造工具小包库存.OrderBy(x => x.格子索引).ToList();

            for (int i = 0; i < 排序后的材料数据.Count; i++)
            {
                物品存档 材料数据 = 排序后的材料数据[i];
                GameObject 新材料 = 创建单个物品(材料数据, 库存层);
                if (新材料 == null)
                    continue;

                新材料.transform.SetParent(库存层);
                新材料.transform.localPosition = Vector3.zero;
                新材料.transform.localScale = Vector3.one;
            }
        }

        锻造工具小包管理器 锻造管理器 = GamePlay.Instance.锻造工具小包管理器;
        if (锻造管理器 != null)
        {
            锻造管理器.整理库存();
        }

        if (存档快照.招募区 != null && 存档快照.招募区.Count > 0 && 层级.Instance != null)
        {
            招募 招募组件 =
                层级.Instance.招募UI != null
                    ? 层级.Instance.招募UI.GetComponent<招募>()
                    : null;

            if (招募组件 != null && 招募组件.容器 != null)
            {
                // Limited by both counts. For example, 5 saved characters and 3 container children
                // create 3 characters.
                for (int i = 0; i < 存档快照.招募区.Count && i < 招募组件.容器.childCount; i++)
                {
                    角色存档 单个角色数据 = 存档快照.招募区[i];
                    int 目标父级索引 = 1;

                    // Child 1 of each recruit slot holds the character.
                    GameObject 新角色 = 创建角色(单个角色数据, 招募组件.容器.GetChild(i).GetChild(目标父级索引));
                    if (新角色 == null)
                        continue;

                    // Only the first three characters are stored in 新角色0 to 新角色2; any beyond that
                    // are created but not kept in a field.
                    switch (i)
                    {
                        case 0:
                            招募组件.新角色0 = 新角色;
                            break;
                        case 1:
                            招募组件.新角色1 = 新角色;
                            break;
                        case 2:
                            招募组件.新角色2 = 新角色;
                            break;
                    }

                    新角色.transform.localPosition = Vector3.zero;
                    新角色.transform.localScale = Vector3.one;

                    // Zero gravity and 允许行为 = false keep a recruit candidate standing still where
                    // it is displayed.
                    Rigidbody2D 招募刚体 = 新角色.GetComponent<Rigidbody2D>();
                    if (招募刚体 != null)
                    {
                        招募刚体.gravityScale = 0f;
                    }

                    character 招募角色 = 新角色.GetComponent<character>();
                    if (招募角色 != null)
                    {
                        招募角色.允许行为 = false;
                    }
                }
            }
        }

        // 读档时统一同步恢复全部仓库，保证读取后立即可见/可操作。
        foreach (int 仓库索引 in 枚举玩家仓库索引())
        {
            确保读档仓库已加载(仓库索引);
        }
        return;
    }

    /// <summary>
    /// Loads one warehouse at most once per load, using the snapshot from 获取当前存档. Invalid indices,
    /// and warehouses already loaded or loading, are skipped. After the index is added to the
    /// loading set, every exit marks it as loaded, including a missing layer or an empty list, so
    /// later calls skip it. The UI is redrawn only when the backpack is visible and this warehouse
    /// is the one selected.
    /// </summary>
    public void 确保读档仓库已加载(int 仓库索引)
    {
        记录背包打开关联日志("确保读档仓库已加载", "请求加载仓库", 仓库索引, 0);
        标记性能阶段("确保读档仓库已加载", "请求加载仓库", 仓库索引, 0);

        if (!是有效玩家仓库存档索引(仓库索引))
            return;

        if (_已加载读档仓库.Contains(仓库索引) || _读档中仓库.Contains(仓库索引))
        {
            标记性能阶段("确保读档仓库已加载", "跳过:已加载或加载中", 仓库索引, 0);
            return;
        }

        _读档中仓库.Add(仓库索引);

        Stopwatch 总计时 = Stopwatch.StartNew();

        Transform 仓库层 = 获取仓库层(仓库索引);
        if (仓库层 == null)
        {
            标记读档仓库加载完成(仓库索引);
            标记性能阶段("确保读档仓库已加载", "跳过:仓库层为空", 仓库索引, 0);
            return;
        }

        总计时.Restart();
        存档类 当前存档快照 = 获取当前存档();
        // A null list in the snapshot is replaced by an empty one stored back into the snapshot,
        // so the Count check after this never sees null.
        List<物品存档> 仓库物品列表 = 获取仓库物品列表(当前存档快照, 仓库索引);
        if (仓库物品列表 == null || 仓库物品列表.Count == 0)
        {
            标记读档仓库加载完成(仓库索引);
            标记性能阶段("确保读档仓库已加载", "跳过:仓库无物品", 仓库索引, 0);
            return;
        }

        总计时.Restart();
        标记性能阶段("确保读档仓库已加载", "同步恢复仓库物品", 仓库索引, 仓库物品列表.Count);
        // Integer division turns bytes into whole megabytes, so memory under 1 MB reads as 0.
        long 开始内存MB = Profiler.GetMonoUsedSizeLong() / 1024 / 1024;
        // The index is passed explicitly, so 读取库存_同步 does not infer it from the layer.
        读取库存_同步(仓库物品列表, 仓库层, 仓库索引);
        long 读库存后内存MB = Profiler.GetMonoUsedSizeLong() / 1024 / 1024;
        标记读档仓库加载完成(仓库索引);
        标记性能阶段("确保读档仓库已加载", "同步恢复完成", 仓库索引, 仓库物品列表.Count);

        if (bb != null && GamePlay.Instance != null && 层级.Instance != null && 层级.Instance.背包 != null && 层级.Instance.背包.activeInHierarchy && GamePlay.Instance.当前选择仓库 == 仓库索引)
        {
            bb.刷新UI显示();
        }
    }

    /// <summary>
    /// Rebuilds the whole warehouse in its first step, marks it as loaded, and redraws the UI under
    /// the same conditions as 确保读档仓库已加载.
    /// </summary>
    private IEnumerator 异步确保单仓库已加载(int 仓库索引, List<物品存档> 仓库物品, Transform 仓库层)
    {
        读取库存_同步(仓库物品, 仓库层, 仓库索引);
        标记读档仓库加载完成(仓库索引);
        if (bb != null && GamePlay.Instance != null && 层级.Instance != null && 层级.Instance.背包 != null && 层级.Instance.背包.activeInHierarchy && GamePlay.Instance.当前选择仓库 == 仓库索引)
        {
            bb.刷新UI显示();
        }
        yield break;
    }

    /// <summary>
    /// Claims a warehouse for loading. It returns true only for a valid index that is neither
    /// loaded nor loading, and in that case adds it to the loading set. 标记读档仓库加载完成 releases the
    /// claim.
    /// </summary>
    private bool 尝试开始读档仓库加载(int 仓库索引)
    {
        if (!是有效玩家仓库存档索引(仓库索引))
            return false;
        if (_已加载读档仓库.Contains(仓库索引) || _读档中仓库.Contains(仓库索引))
            return false;

        _读档中仓库.Add(仓库索引);
        return true;
    }

    /// <summary>
    /// Moves the index from the loading set to the loaded set; from then on both 确保读档仓库已加载 and
    /// 尝试开始读档仓库加载 skip it.
    /// </summary>
    private void 标记读档仓库加载完成(int 仓库索引)
    {
        _读档中仓库.Remove(仓库索引);
        _已加载读档仓库.Add(仓库索引);
    }

    /// <summary>
    /// Spreads the finishing work over frames: it waits one frame, restores the forge toolkit,
    /// waits again, and restores the recruit area. It then rebuilds each warehouse not yet loaded
    /// from the given snapshot. Unlike 确保读档仓库已加载, it skips only warehouses already loaded, not ones
    /// still loading. If the backpack is visible, it then redraws every slot for the selected
    /// warehouse.
    /// </summary>
    private IEnumerator 异步恢复读档非关键内容(存档类 存档快照)
    {
        // Lets the frame that started the coroutine finish before any work begins.
        yield return null;

        yield return 恢复锻造工具小包库存_分帧(存档快照);
        yield return null;
        yield return 恢复招募区角色_分帧(存档快照);

        foreach (int 仓库索引 in 枚举玩家仓库索引())
        {
            if (_已加载读档仓库.Contains(仓库索引))
                continue;

            _读档中仓库.Add(仓库索引);
            标记性能阶段("恢复读档非关键内容_同步", "同步恢复仓库", 仓库索引, 0);
            List<物品存档> 仓库物品列表 = 获取仓库物品列表(存档快照, 仓库索引);
            Transform 仓库层 = 获取仓库层(仓库索引);
            if (仓库物品列表 != null && 仓库物品列表.Count > 0 && 仓库层 != null)
            {
                读取库存_同步(仓库物品列表, 仓库层, 仓库索引);
            }
            标记读档仓库加载完成(仓库索引);
        }

        标记性能阶段("恢复读档非关键内容_同步", "同步恢复收尾完成", -1, 0);
        if (bb != null && 层级.Instance != null && 层级.Instance.背包 != null && 层级.Instance.背包.activeInHierarchy)
        {
            bb.刷新解锁();
            for (int i = 0; i < bb.背包容器.childCount; i++)
            {
                仓库格子 格子脚本 = bb.背包容器.GetChild(i).GetComponent<仓库格子>();
                if (格子脚本 == null)
                    continue;

                // A slot that holds an item for the selected warehouse is redrawn, and any other
                // slot is shown as empty.
                if (格子脚本.检测对应物品存在(GamePlay.Instance.当前选择仓库))
                    格子脚本.刷新物品(-1);
                else
                    格子脚本.显示空();
            }
        }

        // Cleared at the end so that 开始异步恢复读档非关键内容 and the synchronous path no longer see a
        // running coroutine.
        _异步读档收尾协程 = null;
        yield break;
    }

    /// <summary>
    /// Follows the same steps as the forge part of 恢复读档非关键内容_同步, but yields once per 10 destroyed
    /// children and once per 4 created items. For example, 9 materials yield after the 4th and the
    /// 8th.
    /// </summary>
    private IEnumerator 恢复锻造工具小包库存_分帧(存档类 存档快照)
    {
        if (存档快照 == null || GamePlay.Instance == null)
            yield break;

        背包管理 锻造来源管理脚本 = GamePlay.Instance.库存管理;
        if (锻造来源管理脚本 != null && 锻造来源管理脚本.锻造小包UI != null)
        {
            锻造工具包 锻造UI脚本 = 锻造来源管理脚本.锻造小包UI.GetComponent<锻造工具包>();
            if (锻造UI脚本 != null && 锻造UI脚本.废料文本 != null)
            {
                锻造UI脚本.废料文本.text = GamePlay.Instance.资源 != null
                    ? GamePlay.Instance.资源.废料.ToString()
                    : "0";
            }
        }

        if (GamePlay.Instance.锻造工具小包库存 == null || GamePlay.Instance.锻造工具小包库存.gameObject == null)
        {
            GameObject 库存对象 = new GameObject("锻造工具小包库存");
            库存对象.transform.SetParent(GamePlay.Instance.transform);
            GamePlay.Instance.锻造工具小包库存 = 库存对象.transform;
        }

        Transform 库存层 = GamePlay.Instance.锻造工具小包库存;
        int 已销毁 = 0;
        // The loop ends only when 立即脱离并销毁 takes each child out of 库存层; otherwise childCount never
        // drops.
        while (库存层.childCount > 0)
        {
            Transform 子对象 = 库存层.GetChild(库存层.childCount - 1);
            if (子对象 != null)
            {
                立即脱离并销毁(子对象.gameObject);
            }
            已销毁++;
            if (已销毁 % 10 == 0)
                yield return null;
        }

        if (存档快照.锻造工具小包库存 == null || 存档快照.锻造工具小包库存.Count == 0)
            yield break;

        var 排序后的材料数据 = 存档快照.锻造工具小包库存.OrderBy(x => x.格子索引).ToList();

        for (int i = 0; i < 排序后的材料数据.Count; i++)
        {
            物品存档 材料数据 = 排序后的材料数据[i];
            GameObject 新材料 = 创建单个物品(材料数据, 库存层);
            if (新材料 != null)
            {
                新材料.transform.SetParent(库存层);
                新材料.transform.localPosition = Vector3.zero;
                新材料.transform.localScale = Vector3.one;
            }

            if ((i + 1) % 4 == 0)
                yield return null;
        }

        var 锻造管理器 = GamePlay.Instance.锻造工具小包管理器;
        if (锻造管理器 != null)
        {
            锻造管理器.整理库存();
        }
    }

    /// <summary>
    /// Restores recruit characters one per frame, one per container slot, up to the smaller of the
    /// two counts. Gravity is zeroed through the character's rb field rather than a Rigidbody2D
    /// lookup.
    /// </summary>
    private IEnumerator 恢复招募区角色_分帧(存档类 存档快照)
    {
        if (存档快照 == null || 存档快照.招募区 == null || 存档快照.招募区.Count == 0 || 层级.Instance == null)
            yield break;

        招募 招募组件 = 层级.Instance.招募UI != null
            ? 层级.Instance.招募UI.GetComponent<招募>()
            : null;

        if (招募组件 == null || 招募组件.容器 == null)
            yield break;

        for (int i = 0; i < 存档快照.招募区.Count && i < 招募组件.容器.childCount; i++)
        {
            角色存档 单个角色数据 = 存档快照.招募区[i];
            int 目标父级索引 = 1;
            GameObject 新角色 = 创建角色(单个角色数据, 招募组件.容器.GetChild(i).GetChild(目标父级索引));

            if (新角色 != null)
            {
                switch (i)
                {
                    case 0:
                        招募组件.新角色0 = 新角色;
                        break;
                    case 1:
                        招募组件.新角色1 = 新角色;
                        break;
                    case 2:
                        招募组件.新角色2 = 新角色;
                        break;
                }

                新角色.transform.localPosition = Vector3.zero;
                新角色.transform.localScale = Vector3.one;
                character 角色脚本 = 新角色.GetComponent<character>();
                if (角色脚本 != null)
                {
                    角色脚本.允许行为 = false;
                    if (角色脚本.rb != null)
                        角色脚本.rb.gravityScale = 0f;
                }
            }

            yield return null;
        }
    }

    private IEnumerator 读取库存_分帧(List<物品存档> 库存表, Transform 层, int 每帧数量)
    {
        // 兼容协程调用形态：直接委托给同步实现。
        读取库存_同步(库存表, 层, -1);
        yield break;
    }

    /// <summary>
    /// Warehouses 1 to 9 map to 玩家库存1 to 玩家库存9, and 藏品仓库索引 maps to 玩家藏品库存. Any other index returns
    /// null. The numbered cases are checked first. Because each list is passed by ref, a null list
    /// is replaced in the snapshot itself.
    /// </summary>
    private List<物品存档> 获取仓库物品列表(存档类 存档快照, int 仓库索引)
    {
        if (存档快照 == null)
            return null;

        switch (仓库索引)
        {
            case 1: return 确保物品列表(ref 存档快照.玩家库存1);
            case 2: return 确保物品列表(ref 存档快照.玩家库存2);
            case 3: return 确保物品列表(ref 存档快照.玩家库存3);
            case 4: return 确保物品列表(ref 存档快照.玩家库存4);
            case 5: return 确保物品列表(ref 存档快照.玩家库存5);
            case 6: return 确保物品列表(ref 存档快照.玩家库存6);
            case 7: return 确保物品列表(ref 存档快照.玩家库存7);
            case 8: return 确保物品列表(ref 存档快照.玩家库存8);
            case 9: return 确保物品列表(ref 存档快照.玩家库存9);
        }

        if (仓库索引 == GamePlay.藏品仓库索引)
            return 确保物品列表(ref 存档快照.玩家藏品库存);

        return null;
    }

    /// <summary>
    /// The inverse of 推断仓库索引: 藏品仓库索引 gives the collection container, and warehouse 3 gives child 2
    /// of GamePlay.Instance. Indices outside 1 to 9, or past the child count, give null.
    /// </summary>
    private Transform 获取仓库层(int CurrentWarehouseIndex)
    {
        if (GamePlay.Instance == null || GamePlay.Instance.transform == null)
            return null;

        if (CurrentWarehouseIndex == GamePlay.藏品仓库索引)
            return GamePlay.Instance.获取收藏页库存容器();

        int 索引 = CurrentWarehouseIndex - 1;
        if (索引 < 0 || 索引 >= 9 || 索引 >= GamePlay.Instance.transform.childCount)
            return null;

        return GamePlay.Instance.transform.GetChild(索引);
    }

    /// <summary>
    /// Yields ten values lazily, 1 to 9 and then 藏品仓库索引, in the order the load loops walk the
    /// warehouses.
    /// </summary>
    private IEnumerable<int> 枚举玩家仓库索引()
    {
        for (int i = 1; i <= 9; i++)
            yield return i;
        yield return GamePlay.藏品仓库索引;
    }

    private bool 是有效玩家仓库存档索引(int 仓库索引)
    {
        return (仓库索引 >= 1 && 仓库索引 <= 9) || 仓库索引 == GamePlay.藏品仓库索引;
    }

    /// <summary>
    /// The ref parameter lets a newly created list be written back into the caller's field, so
    /// later reads of the same field get the same list.
    /// </summary>
    private List<物品存档> 确保物品列表(ref List<物品存档> 列表)
    {
        if (列表 == null)
            列表 = new List<物品存档>();
        return 列表;
    }

    public void 标记存档槽存在_外部(int 存档序号, bool 存在)
    {
        标记存档槽存在_内部(存档序号, 存在);
    }

    /// <summary>
    /// An out-of-range slot is ignored. Otherwise the value is written and the slot is marked as
    /// initialised, which lets 存档槽存在 use the cached true.
    /// </summary>
    private void 标记存档槽存在_内部(int 存档序号, bool 存在)
    {
        if (存档序号 < 0 || 存档序号 >= _存档槽已存在.Length)
            return;

        _存档槽已存在[存档序号] = 存在;
        _存档槽状态已初始化[存档序号] = true;
    }

    /// <summary>
    /// Only ever moves the deadline later. The new deadline is unscaled time now plus 删除存档防误触时长
    /// plus the extra time, with a negative extra treated as 0. For example, at time 10 with extra
    /// 0.2 the deadline becomes 10.2 plus the base duration, unless the current deadline is already
    /// later. Unscaled time keeps a paused timeScale from stretching the window.
    /// </summary>
    private void 延长删除弹窗防误触(float 额外时长 = 0f)
    {
        float 截止时间 = Time.unscaledTime + 删除存档防误触时长 + Mathf.Max(0f, 额外时长);
        if (截止时间 > _删除存档防误触截止时间)
            _删除存档防误触截止时间 = 截止时间;
    }

    public void 标记删除弹窗正在交互()
    {
        延长删除弹窗防误触(0f);
    }

    public void 标记删除弹窗刚关闭()
    {
        延长删除弹窗防误触(0.2f);
    }

    /// <summary>
    /// Checks the file at the default ES3Settings path. It returns false when the path is empty,
    /// the file is missing or the file is 0 bytes. An exception while checking counts as valid.
    /// </summary>
    private bool 验证存档文件有效性(string 存档键)
    {
        try
        {
            ES3Settings 临时设置 = new ES3Settings();
            if (string.IsNullOrEmpty(临时设置.FullPath) || !File.Exists(临时设置.FullPath))
                return false;

            FileInfo 文件信息 = new FileInfo(临时设置.FullPath);
            if (文件信息.Length == 0)
            {
                Debug.LogWarning($"[存档] 存档文件大小为0，可能已损坏: {临时设置.FullPath}");
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[存档] 验证存档文件有效性时出错: {e.Message}");
            return true;
        }
    }

    /// <summary>
    /// Checks run in order. A cached true returns true, but a cached false still falls through to
    /// the key checks. A deleted flag returns false. A HaveSave flag or a Save key each need valid
    /// player data, and a success is cached. Each key stage swallows its own exceptions and moves
    /// on. Last comes the in-memory object for the slot.
    /// </summary>
    private bool 存档槽存在(int 序号)
    {
        // 先走缓存，避免重复从磁盘加载 HaveSave 标记
        if (序号 >= 0 && 序号 < _存档槽已存在.Length && _存档槽状态已初始化[序号])
        {
            if (_存档槽已存在[序号])
                return true;
        }

        string 删除键 = "DeletedSave" + 序号;
        string 标记键 = "HaveSave" + 序号;
        string 数据键 = "Save" + 序号;

        // 先看删除标记
        try
        {
            if (ES3.KeyExists(删除键))
            {
                bool 已删除 = ES3.Load<bool>(删除键, false);
                if (已删除)
                {
                    return false;
                }
            }
        }
        catch { }

        // 可读取性判断同时看 HaveSave{n}、Save{n} 和可实例化角色数据。
        try
        {
            if (ES3.KeyExists(标记键))
            {
                bool 已有存档 = ES3.Load<bool>(标记键, false);
                if (已有存档)
                {
                    // With the HaveSave flag set but no usable player data, the method returns
                    // false right away and does not try the Save key.
                    if (!槽位有有效玩家数据(序号))
                        return false;

                    标记存档槽存在_内部(序号, true);
                    return true;
                }
            }
        }
        catch { }

        try
        {
            if (ES3.KeyExists(数据键))
            {
                if (!槽位有有效玩家数据(序号))
                    return false;

                标记存档槽存在_内部(序号, true);
                return true;
            }
        }
        catch { }

        // 最后回退到当前存档对象判断
        存档类 档 = null;
        // Slot indices start at 0, so slot 0 maps to 存档1 and slot 2 to 存档3; other indices find no
        // object and end up false.
        switch (序号)
        {
            case 0: 档 = 存档1; break;
            case 1: 档 = 存档2; break;
            case 2: 档 = 存档3; break;
        }

        if (档 != null)
        {
            // This fallback result is not written to the cache.
            return !是空存档对象(档);
        }

        return false;
    }

    /// <summary>
    /// The slot counts as valid only when 读取槽位存档对象 returns an object with at least one character.
    /// </summary>
    private bool 槽位有有效玩家数据(int 序号)
    {
        存档类 档 = 读取槽位存档对象(序号);
        return 档 != null && !是空存档对象(档);
    }

    /// <summary>
    /// A save counts as empty only when both 玩家区 and 待战区 are null or empty; one character in either
    /// list makes it non-empty.
    /// </summary>
    private bool 是空存档对象(存档类 存档对象)
    {
        if (存档对象 == null)
            return true;

        bool 玩家区为空 = 存档对象.玩家区 == null || 存档对象.玩家区.Count == 0;
        bool 待战区为空 = 存档对象.待战区 == null || 存档对象.待战区.Count == 0;

        return 玩家区为空 && 待战区为空;
    }

    /// <summary>
    /// Picks the first character of 玩家区, falls back to the first of 待战区, and returns null when both
    /// are null or empty.
    /// </summary>
    private 角色存档 获取存档展示角色(存档类 存档对象)
    {
        if (存档对象 == null)
            return null;

        if (存档对象.玩家区 != null && 存档对象.玩家区.Count > 0)
            return 存档对象.玩家区[0];

        if (存档对象.待战区 != null && 存档对象.待战区.Count > 0)
            return 存档对象.待战区[0];

        return null;
    }
}
