/*
 * Builds and manages the filtered view of the bag grid, plus related storage, selling and
 * auto-equip actions. A filter pass scans the real grid cells of each storage from 获取筛选仓库索引列表 and
 * collects the items that match the filter. It moves silently picked-up items to the end and
 * writes the results into real cells, adding temporary extension cells only when the scope covers
 * all storages. It then hides the unused positions and resizes the scroll content while keeping
 * the scroll offset. Click handlers set the shared flags 筛选功能开启, 筛选范围全部仓库 and 当前筛选分类, then run a
 * full rebuild and scroll to the top. Other members reconcile cell records with each item's real
 * parent, decide auto-sell and pickup, and pick the best-scoring equipment for each slot type.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System;
using Random = UnityEngine.Random;
using TMPro;
using System.Collections.Generic;

public partial class 背包管理:MonoBehaviour
{
    // 保留底层原始高度为最低保障，只在格子填满时才扩展高度
    private void 刷新背包滚动布局(int 显示格子数量 = -1, float? 保持滚动偏移 = null)
    {
        if (背包容器 == null)
        {
            return;
        }

        var rect = 背包容器 as RectTransform;
        if (rect == null)
        {
            return;
        }

        // A negative value means the height has not been captured yet. The first call records the
        // current height, and the resize below never goes under it.
        if (背包容器原始高度 < 0f)
        {
            背包容器原始高度 = rect.sizeDelta.y;
        }

        // The default -1 means use the real cell count. Filter passes in all-storages scope send a
        // larger count that includes extension cells.
        if (显示格子数量 < 0)
        {
            显示格子数量 = 获取真实仓库格子数量();
        }

        float 目标高度 = 背包容器原始高度;
        var grid = rect.GetComponent<GridLayoutGroup>();
        if (grid != null && 显示格子数量 > 0)
        {
            int columnCount = 1;
            if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                columnCount = Mathf.Max(1, grid.constraintCount);
            }
            else if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                int rowCount = Mathf.Max(1, grid.constraintCount);
                // With a fixed row count, the column count is derived from the cells. For example,
                // 10 cells over 3 rows gives ceil(10/3) = 4 columns.
                columnCount = Mathf.Max(1, Mathf.CeilToInt((float)显示格子数量 / rowCount));
            }
            else
            {
                // spacing.x is added back to the width because n cells need only n-1 gaps. For
                // example, width 500 with padding 10+10, cell 100 and spacing 20 gives 500/120 =
                // 4.16, floored to 4 columns.
                float cellWidth = grid.cellSize.x + grid.spacing.x;
                float contentWidth = rect.rect.width - grid.padding.left - grid.padding.right + grid.spacing.x;
                if (cellWidth > 0.01f)
                {
                    columnCount = Mathf.Max(1, Mathf.FloorToInt(contentWidth / cellWidth));
                }
            }

            // For example, 25 cells in 4 columns make 7 rows. With cell height 100, spacing 10 and
            // padding 5+5, the target is 10 + 700 + 60 = 770.
            int rowCountVisible = Mathf.Max(1, Mathf.CeilToInt((float)显示格子数量 / columnCount));
            目标高度 = grid.padding.top + grid.padding.bottom
                + rowCountVisible * grid.cellSize.y
                + Mathf.Max(0, rowCountVisible - 1) * grid.spacing.y;
        }

        // The search includes inactive parents. If the ScrollRect drives some other content, it is
        // pointed at the bag container so the normalized position set below applies to this rect.
        var scrollRect = rect.GetComponentInParent<ScrollRect>(true);
        if (scrollRect != null && scrollRect.content != rect)
        {
            scrollRect.content = rect;
        }

        // Nothing is resized when height and count match the last pass, unless the caller gives an
        // offset to restore. The cache fields are only written at the end, after a full rebuild.
        if (!保持滚动偏移.HasValue &&
            Mathf.Approximately(背包滚动布局上次目标高度, 目标高度) &&
            背包滚动布局上次显示格子数量 == 显示格子数量)
        {
            return;
        }

        // The offset is used below as a distance from the top, taken before resizing, so the same
        // rows stay in view after the content changes height. Velocity is saved so that setting
        // the position does not kill an ongoing fling.
        float 当前滚动偏移 = 保持滚动偏移 ?? 获取背包滚动偏移();
        Vector2 rememberedVelocity = scrollRect != null ? scrollRect.velocity : Vector2.zero;
        // The content height never drops below the captured original height, so a short list still
        // fills the area.
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(背包容器原始高度, 目标高度));
        // The rebuild and canvas update must come before the heights are read below. Otherwise the
        // old rect sizes would be used for the offset maths.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        Canvas.ForceUpdateCanvases();
        if (scrollRect != null)
        {
            var viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform;
            if (viewport != null)
            {
                float contentHeight = Mathf.Max(0f, rect.rect.height);
                float viewportHeight = Mathf.Max(0f, viewport.rect.height);
                float maxOffset = Mathf.Max(0f, contentHeight - viewportHeight);
                // Turns the offset back into a normalized value where 1 is the top. For example,
                // offset 200 with content 1000 and viewport 600 gives maxOffset 400, so the
                // position is 1 - 0.5 = 0.5. An offset past maxOffset clamps to 0, and content
                // that fits snaps to the top.
                scrollRect.verticalNormalizedPosition = maxOffset > 0f
                    ? Mathf.Clamp01(1f - 当前滚动偏移 / maxOffset)
                    : 1f;
                scrollRect.velocity = rememberedVelocity;
            }
        }

        背包滚动布局上次目标高度 = 目标高度;
        背包滚动布局上次显示格子数量 = 显示格子数量;
    }

    public void 背包滚动回到顶部()
    {
        if (背包容器 == null)
        {
            return;
        }

        var rect = 背包容器 as RectTransform;
        if (rect == null)
        {
            return;
        }

        // This only acts when the container is the ScrollRect's content, which 刷新背包滚动布局 sets up.
        // The canvas update lets the position apply to current sizes, and zero velocity plus
        // StopMovement cancel inertia.
        var scrollRect = rect.GetComponentInParent<ScrollRect>(true);
        if (scrollRect == null || scrollRect.content != rect)
        {
            return;
        }

        Canvas.ForceUpdateCanvases();
        scrollRect.verticalNormalizedPosition = 1f;
        scrollRect.velocity = Vector2.zero;
        scrollRect.StopMovement();
    }

    /// <summary>
    /// Resets extension cells for later reuse instead of destroying them. It clears their item
    /// references, makes any CanvasGroup fully visible and interactive again, then deactivates them
    /// so the next filter pass can turn them back on clean.
    /// </summary>
    private void 隐藏筛选临时扩展格子()
    {
        foreach (var 临时格 in 筛选临时扩展格子列表)
        {
            if (临时格 == null)
            {
                continue;
            }
            var 格子 = 临时格.GetComponent<仓库格子>();
            if (格子 != null)
            {
                格子.装备物品 = null;
                格子.绝对清空格子();
            }
            var group = 临时格.GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.alpha = 1f;
                group.interactable = true;
                group.blocksRaycasts = true;
            }
            临时格.SetActive(false);
        }
    }

    private void 清理筛选临时扩展格子()
    {
        foreach (var 临时格 in 筛选临时扩展格子列表)
        {
            if (临时格 != null)
            {
                // Unity's Destroy takes effect at the end of the frame. The list is cleared at
                // once, so these objects are no longer tracked even while they briefly still
                // exist.
                UnityEngine.Object.Destroy(临时格);
            }
        }
        筛选临时扩展格子列表.Clear();
    }

    private void 清除所有筛选临时显示(bool 清理扩展格子 = true)
    {
        if (背包容器 == null)
        {
            return;
        }

        // The selection is cleared first, passing true, because it may point at a temporary filter
        // item that is about to disappear.
        清理失效选中状态(true);
        int 显示格子数量 = 获取真实仓库格子数量();
        for (int i = 0; i < 显示格子数量; i++)
        {
            var 格子 = 获取真实仓库格子(i);
            if (格子 != null)
            {
                格子.清除筛选临时显示();
            }
        }

        if (清理扩展格子)
        {
            清理筛选临时扩展格子();
        }
        else
        {
            隐藏筛选临时扩展格子();
        }

        // The layout is sized back to the real cell count only, since extension cells are gone or
        // hidden at this point.
        刷新背包滚动布局(获取真实仓库格子数量());
    }

    private void 清理失效选中状态(bool 清理筛选临时选中 = false)
    {
        // Equals(null) catches a destroyed Unity object whose C# reference is still non-null.
        if (选中物品 != null && 选中物品.Equals(null))
        {
            选中物品 = null;
        }

        if (使用选中格子 == null)
        {
            if (选中物品 != null)
            {
                选中物品 = null;
                清理格子选中();
                使用物品菜单?.SetActive(false);
            }
            return;
        }

        // The selection is dropped when asked to and the cell shows a temporary filter item. It is
        // also dropped when the cell no longer has an item, or has a different one than 选中物品.
        bool 应清理选中 = 清理筛选临时选中 && 使用选中格子.正在显示筛选临时物品;
        if (!应清理选中)
        {
            var 当前格子物品 = 使用选中格子.获取当前操作物品();
            if (当前格子物品 == null || (选中物品 != null && 当前格子物品 != 选中物品))
            {
                应清理选中 = true;
            }
        }

        if (应清理选中)
        {
            使用选中格子 = null;
            选中物品 = null;
            清理格子选中();
            使用物品菜单?.SetActive(false);
        }
    }

    public void 同步筛选中的物品外观(GameObject 物品)
    {
        if (!筛选功能开启 || 物品 == null)
        {
            return;
        }

        刷新筛选显示中的物品(物品);
    }

    public void 筛选视图请求重建()
    {
        // Debounces rebuild requests. A request is ignored during a rebuild, when filtering is
        // off, when the component is inactive and cannot start coroutines, or when a rebuild is
        // already queued.
        if (_筛选重建中 || !筛选功能开启 || !isActiveAndEnabled || _筛选重建协程 != null)
        {
            return;
        }

        _筛选重建协程 = StartCoroutine(帧末重建筛选显示());
    }

    private IEnumerator 帧末重建筛选显示()
    {
        yield return null;
        // The handle is cleared before rebuilding so requests made during or after this rebuild
        // can queue again. Filtering is checked again because it may have been turned off during
        // the one-frame wait.
        _筛选重建协程 = null;
        if (!筛选功能开启)
        {
            yield break;
        }

        刷新筛选显示(false);
    }

    private void 刷新筛选显示(bool 仅更新变化格子 = false)
    {
        if (GamePlay.Instance == null || 背包容器 == null)
        {
            return;
        }

        if (_筛选重建中)
        {
            return;
        }

        // This flag guards against reentry. Callbacks fired while cells are rewritten return early
        // instead of nesting, and finally releases the flag even if the refresh throws.
        _筛选重建中 = true;
        try
        {
            刷新筛选显示内容(仅更新变化格子);
        }
        finally
        {
            _筛选重建中 = false;
        }
    }

    private void 刷新筛选显示内容(bool 仅更新变化格子)
    {
        // The offset is read before any cell changes so the final layout call can restore the same
        // view.
        float 原滚动偏移 = 获取背包滚动偏移();
        清理脱离仓库父级的格子引用(false);
        清理重复格子物品引用(false);
        使用物品菜单?.SetActive(false);
        GamePlay.Instance.验证当前选择仓库();
        刷新解锁();

        int 真实格子数量 = 获取真实仓库格子数量();
        var 匹配项列表 = new List<(GameObject 物品, int 仓库索引, int 格子索引)>();
        var 已记录物品 = new HashSet<GameObject>();

        // Matches are collected in storage order, then cell order. The HashSet keeps an item
        // recorded by several cells or storages from showing twice; its first occurrence wins.
        foreach (int 仓库索引 in 获取筛选仓库索引列表())
        {
            for (int 格子索引 = 0; 格子索引 < 真实格子数量; 格子索引++)
            {
                仓库格子 格子 = 获取真实仓库格子(格子索引);
                if (格子 == null || !格子.检测对应物品存在(仓库索引))
                {
                    continue;
                }

                var 物品 = 格子.获取对应物品(仓库索引);
                if (物品 == null || 已记录物品.Contains(物品) || !匹配筛选条件(物品))
                {
                    continue;
                }

                已记录物品.Add(物品);
                匹配项列表.Add((物品, 仓库索引, 格子索引));
            }
        }

        if (_静默拾取新增物品.Count > 0)
        {
            匹配项列表 = 静默拾取物品排到末尾(匹配项列表);
        }

        // Only the all-storages scope can go past the real cells. For example, 30 real cells and
        // 42 matches ensure 12 extension cells. In the other scope the display is capped at the
        // real count, so matches past it get no cell.
        if (筛选范围全部仓库 && 匹配项列表.Count > 真实格子数量)
        {
            确保筛选临时扩展格子数量(匹配项列表.Count - 真实格子数量);
        }

        int 显示格子数量 = 筛选范围全部仓库 ? Mathf.Max(真实格子数量, 匹配项列表.Count) : 真实格子数量;

        for (int i = 0; i < 显示格子数量; i++)
        {
            var 格子 = 获取筛选显示格子(i, 真实格子数量);
            if (格子 == null)
            {
                continue;
            }

            if (i < 匹配项列表.Count)
            {
                var 结果 = 匹配项列表[i];
                // When only changed cells are requested, a cell already showing the same item,
                // storage index and cell index is left alone. Otherwise every matched position is
                // rewritten.
                if (!仅更新变化格子 ||
                    !格子.正在显示筛选临时物品 ||
                    格子.筛选临时物品 != 结果.物品 ||
                    格子.筛选临时仓库索引 != 结果.仓库索引 ||
                    格子.筛选临时格子索引 != 结果.格子索引)
                {
                    格子.显示筛选临时物品(结果.物品, 结果.仓库索引, 结果.格子索引);
                }
                continue;
            }

            // Positions past the last match become filter-hidden, skipping cells already in that
            // state.
            if (格子.被筛选隐藏)
            {
                continue;
            }

            格子.显示筛选隐藏();
        }

        // Extension cells the current pass does not need are hidden. For example, 42 shown and 30
        // real keeps the first 12 active and hides the rest. When the shown count equals the real
        // count, the loop starts at 0 and hides them all.
        for (int i = Mathf.Max(0, 显示格子数量 - 真实格子数量); i < 筛选临时扩展格子列表.Count; i++)
        {
            var 临时格 = 筛选临时扩展格子列表[i];
            if (临时格 == null || !临时格.activeSelf)
            {
                continue;
            }
            var 格子 = 临时格.GetComponent<仓库格子>();
            格子?.显示筛选隐藏();
            临时格.SetActive(false);
        }

        // Selection is checked again after the rewrite, because the selected cell may now show
        // another item.
        清理失效选中状态();
        刷新背包滚动布局(显示格子数量, 原滚动偏移);
    }

    private List<(GameObject 物品, int 仓库索引, int 格子索引)> 静默拾取物品排到末尾(
        List<(GameObject 物品, int 仓库索引, int 格子索引)> 原列表)
    {
        // Prunes null or destroyed entries from the shared pending list itself. It walks backwards
        // so RemoveAt does not skip elements.
        for (int i = _静默拾取新增物品.Count - 1; i >= 0; i--)
        {
            var 新拾取物品 = _静默拾取新增物品[i];
            if (新拾取物品 == null || 新拾取物品.Equals(null))
            {
                _静默拾取新增物品.RemoveAt(i);
            }
        }

        if (_静默拾取新增物品.Count == 0)
        {
            return 原列表;
        }

        var 新拾取集合 = new HashSet<GameObject>(_静默拾取新增物品);
        var 普通列表 = new List<(GameObject 物品, int 仓库索引, int 格子索引)>(原列表.Count);
        var 新拾取列表 = new List<(GameObject 物品, int 仓库索引, int 格子索引)>();
        // This is a stable split: order is kept inside each group. For example, [A, N1, B, N2]
        // becomes [A, B, N1, N2].
        for (int i = 0; i < 原列表.Count; i++)
        {
            if (新拾取集合.Contains(原列表[i].物品))
            {
                新拾取列表.Add(原列表[i]);
            }
            else
            {
                普通列表.Add(原列表[i]);
            }
        }
        普通列表.AddRange(新拾取列表);
        return 普通列表;
    }

    public void Click_筛选当前()
    {
        // Every filter entry point follows the same order: set the flags, refresh the buttons, run
        // a full rebuild (not a changed-cells-only one), then scroll to the top.
        筛选功能开启 = true;
        筛选范围全部仓库 = false;
        刷新筛选按钮显示();
        刷新筛选显示(false);
        背包滚动回到顶部();
    }

    public void Click_筛选全部()
    {
        // The same handler may be wired to the toggle. When the selected UI object is the toggle,
        // it acts as the toggle instead.
        if (是否来自开启筛选开关())
        {
            Click_开启筛选();
            return;
        }

        筛选功能开启 = true;
        筛选范围全部仓库 = true;
        刷新筛选按钮显示();
        刷新筛选显示(false);
        背包滚动回到顶部();
    }

    public void Click_开启筛选()
    {
        // Turning filtering on resets the scope to the current storage. Turning it off skips the
        // filter rebuild and redraws the normal view.
        筛选功能开启 = !筛选功能开启;
        if (筛选功能开启)
        {
            筛选范围全部仓库 = false;
        }
        刷新筛选按钮显示();
        if (筛选功能开启)
        {
            刷新筛选显示(false);
            背包滚动回到顶部();
        }
        else
        {
            刷新UI显示();
        }
    }

    public void Click_筛选类型_全部()
    {
        切换筛选分类(筛选分类.全部);
    }

    public void Click_筛选类型_装备()
    {
        切换筛选分类(筛选分类.装备);
    }

    public void Click_筛选类型_武器()
    {
        切换筛选分类(筛选分类.武器);
    }

    public void Click_筛选类型_饰品()
    {
        切换筛选分类(筛选分类.饰品);
    }

    public void Click_筛选类型_皮肤()
    {
        切换筛选分类(筛选分类.皮肤);
    }

    public void Click_筛选类型_其他()
    {
        切换筛选分类(筛选分类.其他);
    }

    private void 切换筛选分类(筛选分类 分类)
    {
        当前筛选分类 = 分类;
        if (!筛选功能开启)
        {
            筛选功能开启 = true;
        }
        刷新筛选按钮显示();
        刷新筛选显示(false);
        背包滚动回到顶部();
    }

    public void Click_应用筛选搜索()
    {
        筛选功能开启 = true;
        刷新筛选按钮显示();
        刷新筛选显示(false);
        背包滚动回到顶部();
    }

    private bool 是否来自开启筛选开关()
    {
        // Matches the name 开启筛选 on the selected object itself or its direct parent only.
        var 当前按钮 = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (当前按钮 == null)
        {
            return false;
        }

        var 按钮Transform = 当前按钮.transform;
        if (按钮Transform.name == "开启筛选")
        {
            return true;
        }

        return 按钮Transform.parent != null && 按钮Transform.parent.name == "开启筛选";
    }

    public void Click_点击仓库格子(int 序号)
    {
        声音.Instance.播放UI按钮();
        // Selects the storage and, when a save exists, asks it to load that storage's data before
        // unlock state and the UI are refreshed.
        GamePlay.Instance.当前选择仓库 = 序号;
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.确保读档仓库已加载(序号);
        }
        刷新解锁();
        刷新UI显示();
    }

    public void Click_进入藏品页()
    {
        int 藏品仓 = GamePlay.藏品仓库索引;
        if (GamePlay.Instance == null || !GamePlay.Instance.是否有效背包目标索引(藏品仓))
        {
            // Falls back to storage 1 when there is no GamePlay instance or the collection index
            // is not a valid target.
            藏品仓 = 1;
        }

        Click_点击仓库格子(藏品仓);
    }

    public void Click_切换仓库页类型(int 仓库索引)
    {
        Click_点击仓库格子(仓库索引);
    }

    public void Click_当前页设为藏品页()
    {
        Click_进入藏品页();
    }

    public int 获取首个藏品页索引()
    {
        return GamePlay.藏品仓库索引;
    }

    public int 获取收藏按钮拖拽目标仓库(int 源仓库索引)
    {
        // Returns -1 when the collection storage is no valid drag target: there is no instance,
        // the source already is that storage, or the index is invalid.
        if (GamePlay.Instance == null)
        {
            return -1;
        }

        int 藏品索引 = GamePlay.藏品仓库索引;
        if (源仓库索引 == 藏品索引)
        {
            return -1;
        }

        if (!GamePlay.Instance.是否有效背包目标索引(藏品索引))
        {
            return -1;
        }

        return 藏品索引;
    }

    public void 应用收藏页锁定状态(GameObject 物品, int 仓库索引)
    {
        if (物品 == null || !GamePlay.是藏品仓库(仓库索引))
        {
            return;
        }

        // EquipBase is checked first, so an object with both components only has its EquipBase
        // locked.
        var 装备 = 物品.GetComponent<EquipBase>();
        if (装备 != null)
        {
            装备.锁定装备 = true;
            return;
        }

        var 物品组件 = 物品.GetComponent<Goodsbase>();
        if (物品组件 != null)
        {
            物品组件.锁定装备 = true;
        }
    }

    public void 显示背包提示(string 本地化Key)
    {
        if (string.IsNullOrEmpty(本地化Key) || 层级.Instance == null)
        {
            return;
        }

        GameObject 提示框对象 = 层级.Instance.小提示框;
        // Only the key 筛选时禁止拖拽 uses the dedicated box, and only when that box exists. Other keys
        // use the small tip box, which this method does not auto-hide.
        bool 禁止拖拽提示 = string.Equals(本地化Key, "筛选时禁止拖拽") && 层级.Instance.不可拖拽提示框 != null;
        if (禁止拖拽提示)
        {
            提示框对象 = 层级.Instance.不可拖拽提示框;
        }

        if (提示框对象 == null)
        {
            return;
        }

        string 提示文本 = I2.Loc.LocalizationManager.GetTranslation(
            本地化Key,
            true,
            0,
            true,
            false,
            null,
            null,
            true);

        // If no translation comes back, the raw key is shown.
        if (string.IsNullOrEmpty(提示文本))
        {
            提示文本 = 本地化Key;
        }

        提示框对象.SetActive(true);
        var 提示文本节点 = 提示框对象.transform.childCount > 0 ? 提示框对象.transform.GetChild(0) : null;
        var 文本组件 = 提示文本节点 != null ? 提示文本节点.GetComponent<TextMeshProUGUI>() : null;
        if (文本组件 != null)
        {
            文本组件.text = 提示文本;
        }

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.Q弹UI(提示框对象.transform);
        }

        // Repeated drag warnings restart the 3-second hide timer rather than stacking coroutines.
        if (禁止拖拽提示)
        {
            if (不可拖拽提示关闭协程 != null)
            {
                StopCoroutine(不可拖拽提示关闭协程);
            }
            不可拖拽提示关闭协程 = StartCoroutine(延迟隐藏不可拖拽提示框(提示框对象));
        }
    }

    public bool 筛选全部时禁止拖拽交换()
    {
        // Drag and swap code can use this as a gate. It returns true, and shows the warning, only
        // while filtering covers all storages.
        if (筛选功能开启 && 筛选范围全部仓库)
        {
            显示背包提示("筛选时禁止拖拽");
            return true;
        }

        return false;
    }

    private IEnumerator 延迟隐藏不可拖拽提示框(GameObject 提示框对象)
    {
        yield return new WaitForSeconds(3f);
        if (提示框对象 != null)
        {
            提示框对象.SetActive(false);
        }
        不可拖拽提示关闭协程 = null;
    }

    public void 标记需要清理跨仓库引用()
    {
    }

    public int 根据物品父级解析仓库索引(GameObject 物品)
    {
        if (物品 == null || GamePlay.Instance == null || 物品.transform == null)
        {
            return -1;
        }

        var 父级 = 物品.transform.parent;
        if (父级 == null)
        {
            return -1;
        }

        // Finds the storage whose transform is the item's direct parent. It returns -1 when none
        // matches.
        foreach (int 仓库索引 in 枚举有效仓库索引(true))
        {
            if (GamePlay.Instance.安全获取仓库(仓库索引) == 父级)
            {
                return 仓库索引;
            }
        }

        return -1;
    }

    /// <summary>
    /// Reconciles cell records with where the item really sits. Records in any storage other than
    /// its parent's are cleared, and shown as empty if that is the current storage and a refresh
    /// was requested. Records in the parent's storage are kept.
    /// </summary>
    public void 按物品真实父级清理错误引用(GameObject 物品, bool 刷新当前显示 = false)
    {
        if (物品 == null || 背包容器 == null || GamePlay.Instance == null)
        {
            return;
        }

        int 父级仓库索引 = 根据物品父级解析仓库索引(物品);
        bool 已清理错误引用 = false;
        bool 保留了正确父级引用 = false;
        var 格子列表 = 枚举真实仓库格子();
        foreach (var 格子 in 格子列表)
        {
            if (格子 == null)
            {
                continue;
            }

            foreach (int 仓库索引 in 枚举有效仓库索引(true))
            {
                var 记录物品 = 格子.获取对应物品(仓库索引);
                if (记录物品 != 物品)
                {
                    continue;
                }

                if (仓库索引 != 父级仓库索引)
                {
                    格子.清空物品(仓库索引);
                    if (刷新当前显示 && 仓库索引 == GamePlay.Instance.当前选择仓库)
                    {
                        格子.显示空();
                    }
                    已清理错误引用 = true;
                }
                else
                {
                    保留了正确父级引用 = true;
                }
            }
        }

        // Recovery by hierarchy is attempted only for a positive parent index, when wrong records
        // were removed and none remained in the right storage.
        if (父级仓库索引 > 0 && 已清理错误引用 && !保留了正确父级引用)
        {
            尝试按层级恢复物品引用(物品);
        }
    }

    public void 清空物品在所有仓库的引用(GameObject 物品, int 最大仓库索引, int 当前仓库索引)
    {
        if (物品 == null || 背包容器 == null)
        {
            return;
        }

        // Targets the collection storage (only when 收藏页库存 exists) plus storages 1 to max(1,
        // 最大仓库索引). For example, 3 gives [collection, 1, 2, 3].
        int 上限 = Mathf.Max(1, 最大仓库索引);
        var 目标仓库列表 = new List<int>();
        if (收藏页库存 != null)
        {
            目标仓库列表.Add(GamePlay.藏品仓库索引);
        }
        for (int i = 1; i <= 上限; i++)
        {
            目标仓库列表.Add(i);
        }

        foreach (var 索引 in 目标仓库列表)
        {
            var 格子列表 = 枚举真实仓库格子();
            foreach (var 格子 in 格子列表)
            {
                if (格子.获取对应物品(索引) == 物品)
                {
                    格子.清空物品(索引);
                    if (索引 == 当前仓库索引)
                    {
                        // Only cells of the current storage get visual updates, and such a cell
                        // also leaves the pending silent-pickup sync set.
                        _静默拾取待同步格子.Remove(格子);
                        // In filter mode the cell may be showing a different item as a temporary
                        // match, and blanking it would hide that match.
                        bool 跳过显示空 = 筛选功能开启
                            && 格子.正在显示筛选临时物品
                            && 格子.筛选临时物品 != null
                            && 格子.筛选临时物品 != 物品;
                        if (!跳过显示空)
                        {
                            格子.显示空();
                        }
                    }
                }
            }
        }
    }

    private static bool 是否锁定物品(GameObject 物品)
    {
        if (物品 == null)
        {
            return false;
        }

        // The lock flag comes from EquipBase when present, else from Goodsbase. Null items or
        // items with neither component count as unlocked.
        var 装备 = 物品.GetComponent<EquipBase>();
        if (装备 != null)
        {
            return 装备.锁定装备;
        }

        var 物品组件 = 物品.GetComponent<Goodsbase>();
        return 物品组件 != null && 物品组件.锁定装备;
    }

    public bool 满足统一出售条件(GameObject 物品)
    {
        if (是否锁定物品(物品))
        {
            return false;
        }

        return 匹配出售类型(物品);
    }

    /// <summary>
    /// Locked items are never sold. Selling also needs 自动出售装备 and the sell-type match. Equipment
    /// and goods use different sell methods, and anything else returns false.
    /// </summary>
    public bool 尝试按统一条件出售(GameObject 物品)
    {
        if (是否锁定物品(物品))
        {
            return false;
        }

        bool 满足条件 = 满足统一出售条件(物品);

        if (!自动出售装备 || !满足条件)
        {
            return false;
        }

        var 装备 = 物品 != null ? 物品.GetComponent<EquipBase>() : null;
        if (装备 != null)
        {
            出售指定装备(物品);
            return true;
        }

        var 物品组件 = 物品 != null ? 物品.GetComponent<Goodsbase>() : null;
        if (物品组件 != null)
        {
            出售指定物品(物品);
            return true;
        }

        return false;
    }

    public bool 尝试拾取后自动出售(掉落物 掉落物组件)
    {
        // Goes ahead when either auto-pickup or auto-sell is on.
        if (!自动拾取装备 && !自动出售装备)
        {
            return false;
        }

        return 尝试拾取并按统一条件出售(掉落物组件);
    }

    /// <summary>
    /// Handles only unpicked drops whose item has EquipBase or Goodsbase. It clicks the drop with
    /// 跳过自动拾取代理 set, then reports success by reading 已拾取 back.
    /// </summary>
    private bool 尝试拾取并按统一条件出售(掉落物 掉落物组件)
    {
        if (掉落物组件 == null || 掉落物组件.装备 == null || 掉落物组件.已拾取)
        {
            return false;
        }

        var 物品 = 掉落物组件.装备;
        var 装备 = 物品.GetComponent<EquipBase>();
        var 物品组件 = 物品.GetComponent<Goodsbase>();
        if (装备 == null && 物品组件 == null)
        {
            return false;
        }

        掉落物组件.Click_掉落物(跳过自动拾取代理: true);

        if (!掉落物组件.已拾取)
        {
            return false;
        }
        
        return true;
    }

    public void Click_切换出售条件_品质()
    {
        出售条件_品质 = !出售条件_品质;
    }

    public void Click_切换出售条件_等级()
    {
        出售条件_等级 = !出售条件_等级;
    }

    /// <summary>
    /// Unlike the 品质 and 等级 toggles, which only flip a flag, the 并且 and 或者 setters refresh icons
    /// and save the game when a save exists.
    /// </summary>
    public void Click_设置出售条件_并且()
    {
        出售条件使用或者 = false;
        更新所有图标状态();
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }

    public void Click_设置出售条件_或者()
    {
        出售条件使用或者 = true;
        更新所有图标状态();
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }

    public void Click_切换仅品质7受等级限制()
    {
        仅品质7受等级限制 = !仅品质7受等级限制;
    }

    /// <summary>
    /// Scans every valid storage for equipment the cell allows for this character, keeping the
    /// highest score per slot type. Each winner is worn only if it beats the score of the item
    /// already worn. 上装备 takes a cell, so the selected storage is switched for each winner and
    /// restored afterwards, followed by a single UI refresh.
    /// </summary>
    public void Click_一键穿戴()
    {
        if (层级.Instance == null || 层级.Instance.单独角色属性框 == null)
        {
            return;
        }

        character 角色 = 层级.Instance.单独角色属性框.对应角色;
        if (角色 == null || 背包容器 == null || GamePlay.Instance == null)
        {
            return;
        }

        int 原仓库 = GamePlay.Instance.当前选择仓库;
        var 最佳候选 = new Dictionary<EquipBase.装备类型, 一键穿戴候选>();
        foreach (int 仓库索引 in 枚举有效仓库索引(true))
        {
            _ = GamePlay.是藏品仓库(仓库索引);
            var 格子列表 = 枚举真实仓库格子();
            foreach (var 格子 in 格子列表)
            {
                if (格子 == null)
                {
                    continue;
                }

                var 物品 = 格子.获取对应物品(仓库索引);
                var 装备 = 物品 ? 物品.GetComponent<EquipBase>() : null;
                if (装备 == null || !格子.判断允许放置装备(装备, 角色))
                {
                    continue;
                }

                long 装备评分 = 计算一键穿戴评分(角色, 装备);
                // Ties go to the lower storage index. For example, helmets scoring 500 in storages
                // 3 and 1 keep the one in storage 1, and a later 600 replaces it.
                if (!最佳候选.TryGetValue(装备.类型, out var 候选) ||
                    装备评分 > 候选.评分 ||
                    (装备评分 == 候选.评分 && 仓库索引 < 候选.仓库索引))
                {
                    最佳候选[装备.类型] = new 一键穿戴候选
                    {
                        仓库索引 = 仓库索引,
                        格子 = 格子,
                        装备 = 装备,
                        评分 = 装备评分
                    };
                }
            }
        }

        int 穿戴数量 = 0;
        foreach (var 候选键值对 in 最佳候选)
        {
            var 候选项 = 候选键值对.Value;
            if (候选项 == null || 候选项.格子 == null)
            {
                continue;
            }

            var 当前装备 = 获取角色当前装备(角色, 候选键值对.Key);
            // An empty slot sends null to the scorer for the comparison.
            long 当前评分 = 计算一键穿戴评分(角色, 当前装备);
            if (候选项.评分 <= 当前评分)
            {
                continue;
            }

            GamePlay.Instance.当前选择仓库 = 候选项.仓库索引;
            上装备(候选项.格子);
            穿戴数量++;
        }

        GamePlay.Instance.当前选择仓库 = 原仓库;
        刷新UI显示();

        if (穿戴数量 > 0 && 层级.Instance != null && 层级.Instance.单独角色属性框 != null)
        {
            层级.Instance.单独角色属性框.刷新();
        }
    }

    private EquipBase 获取角色当前装备(character 角色, EquipBase.装备类型 类型)
    {
        if (角色 == null)
        {
            return null;
        }

        // Unknown slot types return null, so such candidates are compared against the score of a
        // null item.
        switch (类型)
        {
            case EquipBase.装备类型.头盔: return 角色.头盔;
            case EquipBase.装备类型.手套: return 角色.手套;
            case EquipBase.装备类型.衣服: return 角色.衣服;
            case EquipBase.装备类型.裤子: return 角色.裤子;
            case EquipBase.装备类型.鞋子: return 角色.鞋子;
            case EquipBase.装备类型.武器: return 角色.武器;
            case EquipBase.装备类型.副手: return 角色.副手;
            case EquipBase.装备类型.饰品: return 角色.饰品;
            default: return null;
        }
    }
}
