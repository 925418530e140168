/*
 * Stores a picked-up or moved item in the inventory, first by stacking it onto an existing item
 * and otherwise by placing it in an empty slot. Every lookup goes through 枚举真实仓库格子, where each
 * slot holds a separate item reference for each warehouse index. Stacking matches items by 获取物品合并键
 * across the unlocked warehouses, and across the collection warehouse when its container exists.
 * Placement tries the currently selected ordinary warehouse, then the other unlocked ones, and for
 * pickups finally the collection warehouse. While _拾取静默中 is set, slot redraws are recorded for
 * later syncing instead of shown at once; otherwise 刷新UI显示 redraws every slot after detached and
 * duplicate references are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// 背包管理 - 管理物品存放、仓库类型、合并与整理
/// 与 仓库格子 配合使用
/// </summary>
public partial class 背包管理 : MonoBehaviour
{
    private static readonly Dictionary<Type, System.Reflection.FieldInfo[]> 筛选搜索字段缓存 = new Dictionary<Type, System.Reflection.FieldInfo[]>();

    #region 设置与引用
    [Header("仓库设置")]
    [SerializeField] private int 仓库容量 = 45;
    #endregion

    private static bool _正在整理中 = false;

    #region 主方法
    /// <summary>
    /// 拾取物品后，尝试把掉落物存入玩家真实仓库中的某个格子。
    /// 这条链会先做合并，再查找空格子，最后逐仓回退。
    /// </summary>
    public bool 尝试存放拾取掉落物(GameObject 物品)
    {
        // A null item is rejected before any warehouse is scanned or changed.
        if (物品 == null)
        {
            return false;
        }

        // 先走正常的物品合并/存放逻辑，尽量复用现有叠加和品质排序规则。
        if (尝试合并或存放物品(物品))
        {
            return true;
        }

        // Reached only when every ordinary warehouse failed; the collection warehouse is tried
        // only if pickup there is allowed and its inventory exists.
        if (!收藏页允许拾取)
        {
            return false;
        }

        if (收藏页库存 == null)
        {
            return false;
        }

        // 收藏仓单独走自己的格子集合，必须显式指定为收藏仓索引。
        return 尝试合并或存放物品(物品, GamePlay.藏品仓库索引);
    }

    /// <summary>
    /// 通用存放入口：
    /// 1. 先尝试与现有物品合并
    /// 2. 再存到当前选中仓库
    /// 3. 最后遍历解锁的其他仓库兜底
    /// </summary>
    public bool 尝试合并或存放物品(GameObject 物品, int? 限定仓库 = null)
    {
        // Items without Goodsbase or EquipBase are rejected; items with only EquipBase skip the
        // stacking pass and go straight to slot placement.
        if (物品 == null)
        {
            return false;
        }

        Goodsbase goodsBase = 物品.GetComponent<Goodsbase>();
        EquipBase equipBase = 物品.GetComponent<EquipBase>();
        if (goodsBase == null && equipBase == null)
        {
            return false;
        }

        bool 合并成功 = false;

        if (goodsBase != null)
        {
            // Stacking compares this key by string equality, so only items whose keys are
            // identical can merge.
            string 合并键 = 获取物品合并键(goodsBase);
            List<int> 目标仓库列表 = new List<int>();

            // 限定仓库模式只扫指定仓，避免拾取时把不相关的背包物品牵进来。
            if (限定仓库.HasValue)
            {
                目标仓库列表.Add(限定仓库.Value);
            }
            else
            {
                // Warehouse indices are 1-based and inclusive: with 3 unlocked the list becomes 1,
                // 2, 3, and the collection index is appended last so ordinary warehouses are
                // matched first.
                for (int i = 1; i <= GamePlay.Instance.已解锁仓库; i++)
                {
                    目标仓库列表.Add(i);
                }

                if (GamePlay.Instance.获取收藏页库存容器() != null)
                {
                    // 默认背包拾取也允许顺手堆叠到收藏页已存在的同类道具。
                    目标仓库列表.Add(GamePlay.藏品仓库索引);
                }
            }

            // The outer loop walks warehouses and the inner loop walks slots; the first matching
            // stack wins and both loops stop.
            foreach (int 目标仓库索引 in 目标仓库列表)
            {
                foreach (仓库格子 源格子 in 枚举真实仓库格子())
                {
                    if (源格子 == null || !源格子.检测对应物品存在(目标仓库索引))
                    {
                        continue;
                    }

                    GameObject 现有物品 = 源格子.获取对应物品(目标仓库索引);
                    // Skips the picked item itself, so an item already registered in a slot is
                    // never merged into itself.
                    if (现有物品 == null || 现有物品 == 物品)
                    {
                        continue;
                    }

                    Goodsbase 现有物品Goods = 现有物品.GetComponent<Goodsbase>();
                    if (现有物品Goods == null || 获取物品合并键(现有物品Goods) != 合并键)
                    {
                        continue;
                    }

                    // 这里只做纯数据叠加。
                    现有物品Goods.数量 += goodsBase.数量;
                    // The stack stays locked if either side was locked; the quantity simply adds,
                    // e.g. an existing 5 plus a picked 3 gives 8, with no cap checked here.
                    现有物品Goods.锁定装备 = 现有物品Goods.锁定装备 || goodsBase.锁定装备;
                    应用收藏页锁定状态(现有物品, 目标仓库索引);

                    // Only silent pickup with filtering on skips the direct slot redraw and
                    // updates the filtered view instead, and only while the panel is open; silent
                    // pickup without filtering still redraws the slot.
                    if (_拾取静默中 && 筛选功能开启)
                    {
                        // 筛选模式下如果面板已开，只在当前临时页里同步对应格子的数量。
                        if (背包界面打开中)
                        {
                            刷新筛选显示中的物品(现有物品);
                        }
                    }
                    else
                    {
                        源格子.刷新物品();
                    }
                    合并成功 = true;

                    // The picked object's slot references are dropped before it is destroyed, so
                    // no slot is left pointing at it once its quantity lives in the existing
                    // stack.
                    清除格子物品引用(物品);
                    安全销毁物品(物品);
                    break;
                }

                if (合并成功)
                {
                    break;
                }
            }
        }

        // 只有没有合并成功时，才继续按真实入仓逻辑走。
        bool 存放成功 = false;

        if (!合并成功)
        {
            if (限定仓库.HasValue)
            {
                存放成功 = 尝试存放到指定仓库(物品, 限定仓库.Value);
            }
            else
            {
                int 当前仓 = GamePlay.Instance.当前选择仓库;

                // The collection warehouse is never picked as the default target; it only receives
                // items when passed explicitly as 限定仓库.
                if (!GamePlay.是藏品仓库(当前仓))
                {
                    // 优先存到玩家当前正在查看的普通仓库，保证体验上符合直觉。
                    存放成功 = 尝试存放到指定仓库(物品, 当前仓);
                }

                if (!存放成功)
                {
                    // 当前仓库放不下时，才按顺序尝试其他普通仓库兜底。
                    for (int i = 1; i <= GamePlay.Instance.已解锁仓库; i++)
                    {
                        if (存放成功)
                        {
                            break;
                        }
                        // The current warehouse was already tried above, so it is skipped in the
                        // fallback pass.
                        if (i != 当前仓)
                        {
                            存放成功 = 尝试存放到指定仓库(物品, i);
                        }
                    }
                }
            }
        }

        // Silent pickup defers the full redraw; the slots it touched were recorded instead.
        if (!_拾取静默中)
        {
            刷新UI显示();
        }

        // Achievement evaluation and codex unlock run only on success; any exception from the
        // achievement request is swallowed so it cannot change the return value.
        if (合并成功 || 存放成功)
        {
            try { Steam成就管理器.请求装备相关评估(); } catch { }
            图鉴解锁触发器.触发装备解锁(物品);
        }

        return (合并成功 || 存放成功);
    }

    /// <summary>
    /// 把物品放进指定仓库的第一个可用格子。
    /// </summary>
    public bool 尝试存放到指定仓库(GameObject 物品, int 仓库索引)
    {
        // An index that resolves to no warehouse transform fails without touching any slot.
        Transform 目标仓库 = GamePlay.Instance.安全获取仓库(仓库索引);
        if (目标仓库 == null)
        {
            return false;
        }

        // 入库前先清一次格子缓存里的失效引用，避免旧引用把新物品误判成已经占位。
        if (!_拾取静默中)
        {
            清理仓库空引用(仓库索引);
        }

        // Takes the first slot, in enumeration order, that has no reference for this warehouse;
        // returns false once every slot is occupied.
        foreach (仓库格子 格子 in 枚举真实仓库格子())
        {
            if (格子.检测对应物品存在(仓库索引))
            {
                continue;
            }

            存放到指定格子(格子, 仓库索引, 物品, false);
            // In silent mode the new item is recorded for appending to the current page later,
            // instead of redrawing the slot now.
            if (_拾取静默中)
            {
                记录静默拾取新增物品(格子, 仓库索引, 物品);
            }
            else
            {
                格子.刷新物品();
            }
            return true;
        }

        return false;
    }

    /// <summary>把物品直接放到目标格子，并登记到指定仓库。</summary>
    public void 存放到指定格子(仓库格子 目标格子, int 仓库索引, GameObject 物品, bool 允许排位 = false)
    {
        // Null inputs or an unresolvable warehouse return quietly, so callers get no signal that
        // nothing was stored.
        if (目标格子 == null || 物品 == null)
        {
            return;
        }

        Transform 目标仓库 = GamePlay.Instance.安全获取仓库(仓库索引);
        if (目标仓库 == null)
        {
            return;
        }

        if (!_拾取静默中)
        {
            清理仓库空引用(仓库索引);
        }
        目标格子.储存物品(仓库索引, 物品, 允许排位, false);
        // The collection lock state is applied after the item is registered under its warehouse
        // index.
        应用收藏页锁定状态(物品, 仓库索引);
    }

    /// <summary>兼容装备交换流程调用的重载</summary>
    public void 存放到指定格子(仓库格子 目标格子, int 仓库索引, GameObject 物品, bool 允许排位, bool 来自交换流程)
    {
        // The exchange flag is ignored; behaviour is identical to the four-argument overload.
        存放到指定格子(目标格子, 仓库索引, 物品, 允许排位);
    }

    /// <summary>
    /// 把旧仓库里跑错地方的引用清掉，避免后面划分出错。
    /// </summary>
    private void 清理跨仓库错误引用(int 目标仓库索引)
    {
        Transform 目标仓库 = GamePlay.Instance.安全获取仓库(目标仓库索引);
        if (目标仓库 == null)
        {
            return;
        }

        foreach (仓库格子 源格子 in 枚举真实仓库格子())
        {
            if (源格子 == null || !源格子.检测对应物品存在(目标仓库索引))
            {
                continue;
            }

            GameObject 物品 = 源格子.获取对应物品(目标仓库索引);
            // The object's real transform parent is treated as ground truth: a reference whose
            // object sits under another parent is cleared from this warehouse's slot.
            if (物品 != null && 物品.transform.parent != 目标仓库)
            {
                源格子.清空物品(目标仓库索引);
            }
        }
    }

    /// <summary>
    /// 保存前统一清一遍所有仓库和格子的死引用，避免把坏状态写进存档。
    /// </summary>
    public void 保存前清理仓库引用()
    {
        if (GamePlay.Instance == null || 背包容器 == null)
        {
            return;
        }

        // Order matters: cross-warehouse and null references are removed per warehouse first, then
        // each remaining object is rechecked against its actual parent, and finally detached and
        // duplicate references are removed.
        foreach (int 仓库索引 in 枚举有效仓库索引(true))
        {
            清理跨仓库错误引用(仓库索引);
            清理仓库空引用(仓库索引);
        }

        foreach (仓库格子 格子 in 枚举真实仓库格子())
        {
            if (格子 == null)
            {
                continue;
            }

            foreach (int 仓库索引 in 枚举有效仓库索引(true))
            {
                GameObject 物品 = 格子.获取对应物品(仓库索引);
                if (物品 != null)
                {
                    按物品真实父级清理错误引用(物品);
                }
            }
        }

        清理脱离仓库父级的格子引用();
        清理重复格子物品引用();
    }

    /// <summary>兼容旧调用名；当前是藏品仓库时只整理当前仓库，否则整理所有仓库。</summary>
    public void 整理所有()
    {
        // When GamePlay.Instance is missing, this falls through to sorting all warehouses.
        if (GamePlay.Instance != null && GamePlay.是藏品仓库(GamePlay.Instance.当前选择仓库))
        {
            整理当前仓库();
            return;
        }

        整理所有仓库();
    }

    /// <summary>兼容旧调用名；整理当前仓库。</summary>
    public void 整理当前页面()
    {
        整理当前仓库();
    }

    /// <summary>
    /// 刷新当前仓库格子的显示。
    /// 会先清掉失效引用，再按当前选中仓库重新刷新格子。
    /// </summary>
    public void 刷新UI显示()
    {
        // Without a GamePlay instance or slot container, only the filter's temporary display is
        // cleared and nothing is redrawn.
        if (GamePlay.Instance == null || 背包容器 == null)
        {
            清除所有筛选临时显示();
            return;
        }

        // Filter mode uses its own redraw path and skips the rest of this method, including the
        // silent-pickup reset.
        if (筛选功能开启)
        {
            刷新筛选显示();
            return;
        }

        // Pending silent-pickup bookkeeping is cleared before the full redraw.
        清空静默拾取状态();
        // 正常显示链也得先清筛选临时态，避免扩展显示残留。
        清除所有筛选临时显示();
        // sw times the whole refresh while subSw is restarted for each phase; both only feed the
        // performance log.
        System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
        System.Diagnostics.Stopwatch subSw = System.Diagnostics.Stopwatch.StartNew();
        仓库格子.重置格子性能统计();

        使用物品菜单.SetActive(false);
        GamePlay.Instance.验证当前选择仓库();
        记录背包性能日志($"[背包性能]   刷新UI-验证仓库: {subSw.ElapsedMilliseconds}ms");

        subSw.Restart();
        // The returned warehouse is discarded.
        GamePlay.Instance.安全获取仓库(GamePlay.Instance.当前选择仓库);
        记录背包性能日志($"[背包性能]   刷新UI-获取仓库: {subSw.ElapsedMilliseconds}ms");

        subSw.Restart();
        清理脱离仓库父级的格子引用();
        清理重复格子物品引用();
        刷新解锁();
        记录背包性能日志($"[背包性能]   刷新UI-刷新解锁: {subSw.ElapsedMilliseconds}ms");

        subSw.Restart();
        int 格子累计刷新 = 0;
        int 格子累计空白 = 0;
        long 刷新累计耗时 = 0;
        long 空白累计耗时 = 0;
        foreach (仓库格子 格子 in 枚举真实仓库格子())
        {
            if (格子 == null)
            {
                continue;
            }

            // Slots holding a reference for the current warehouse redraw their item; all others
            // are shown empty.
            if (格子.检测对应物品存在(GamePlay.Instance.当前选择仓库))
            {
                System.Diagnostics.Stopwatch 子格子SW = System.Diagnostics.Stopwatch.StartNew();
                格子.刷新物品();
                子格子SW.Stop();
                // ElapsedMilliseconds is whole milliseconds, so per-slot times under 1 ms add
                // nothing to these totals.
                刷新累计耗时 += 子格子SW.ElapsedMilliseconds;
                格子累计刷新++;
            }
            else
            {
                System.Diagnostics.Stopwatch 空白格SW = System.Diagnostics.Stopwatch.StartNew();
                格子.显示空();
                空白格SW.Stop();
                空白累计耗时 += 空白格SW.ElapsedMilliseconds;
                格子累计空白++;
            }
        }
        sw.Stop();
        记录背包性能日志($"[背包性能]   刷新UI-格子遍历: {subSw.ElapsedMilliseconds}ms (有物品={格子累计刷新} 耗时={刷新累计耗时}ms, 空={格子累计空白} 耗时={空白累计耗时}ms)");
        记录背包性能日志($"[背包性能] ===== 刷新UI显示 完成 ===== 总耗时={sw.ElapsedMilliseconds}ms");
        
        // 输出格子内部性能统计
        仓库格子.输出格子性能统计();
    }

    /// <summary>选择出售机制</summary>
    public int 选择出售颜色 = 1;
    /// <summary>当前拖拽涉及的源仓库索引</summary>
    public int 拖拽源仓库索引 = -1;

    /// <summary>批量出售 - 品质条件开关</summary>
    public bool 出售条件_品质 = true;
    /// <summary>批量出售 - 等级条件开关</summary>
    public bool 出售条件_等级 = true;

    /// <summary>批量出售 - 仅出售装备开关</summary>
    public bool 出售_装备 = true;
    /// <summary>整理当前包 - 按种类合并开关</summary>
    public bool 排序按种类 = true;
    /// <summary>整理当前包 - 按品质分点开关</summary>
    public bool 排序按品质 = true;

    #endregion

    #region 整理当前包
    /// <summary>
    /// Candidate for one-click equipping: an EquipBase with the warehouse and slot it came from and
    /// a long score.
    /// </summary>
    private class 一键穿戴候选
    {
        public int 仓库索引;
        public 仓库格子 格子;
        public EquipBase 装备;
        public long 评分;
    }

    private enum 一键穿戴攻击偏好
    {
        均衡,
        物理,
        魔法
    }
    #endregion

    #region 筛选功能
    /// <summary>
    /// 筛选分类枚举
    /// </summary>
    public enum 筛选分类
    {
        全部,
        装备,
        武器,
        饰品,
        皮肤,
        其他
    }

    /// <summary>当前物品使用菜单来源仓库索引</summary>
    public int 使用物品来源仓库索引 = -1;

    // ==================== 锻造小背包高度调整 ====================

    [SerializeField] private float 锻造小包打开时背包Y = 170f;
    [SerializeField] private float 锻造小包打开时工具包Y = -438f;
    private float 背包容器原始高度 = -1f;
    private float 背包滚动布局上次目标高度 = -1f;
    private int 背包滚动布局上次显示格子数量 = -1;
    private readonly List<GameObject> 筛选临时扩展格子列表 = new List<GameObject>();
    private readonly List<仓库格子> 真实仓库格子缓存 = new List<仓库格子>();

    /// <summary>筛选全部仓库时，重新压紧当前页面格子显示。
    /// 仓库原格子顺序不变，底层数据仍按各仓库真实位置保存，只让筛选结果优先靠近起点。</summary>
    public int 筛选全部移除后补位(int 起始显示索引)
    {
        // Outside all-warehouse filtering nothing is compacted, and the real slot count is
        // returned unchanged.
        if (!筛选功能开启 || !筛选范围全部仓库 || 背包容器 == null)
        {
            return 获取真实仓库格子数量();
        }

        List<仓库格子> 当前显示格子列表 = new List<仓库格子>();
        foreach (仓库格子 格子 in 枚举真实仓库格子())
        {
            if (格子 != null)
            {
                当前显示格子列表.Add(格子);
            }
        }

        foreach (GameObject 扩展格子物体 in 筛选临时扩展格子列表)
        {
            if (扩展格子物体 == null)
            {
                continue;
            }

            仓库格子 扩展格子 = 扩展格子物体.GetComponent<仓库格子>();
            if (扩展格子 != null)
            {
                当前显示格子列表.Add(扩展格子);
            }
        }

        // The default visible count is one less than the slot list, because the last slot is
        // always hidden below.
        int 滚动内容显示格数 = Mathf.Max(0, 当前显示格子列表.Count - 1);
        int 起始索引 = Mathf.Clamp(起始显示索引, 0, Mathf.Max(0, 当前显示格子列表.Count - 1));

        // Shifts each following slot's displayed item back by one, starting at the removed
        // position. With slots A to E, start 1, and items shown in C and D but E empty: slot 1
        // shows C, slot 2 shows D, and at i = 3 the next slot is empty, so slot 3 is hidden and
        // the count becomes 3.
        for (int i = 起始索引; i < 当前显示格子列表.Count - 1; i++)
        {
            仓库格子 当前格子 = 当前显示格子列表[i];
            仓库格子 下一格子 = 当前显示格子列表[i + 1];
            if (当前格子 == null || 下一格子 == null)
            {
                continue;
            }

            GameObject 后续物品 = 下一格子.获取当前操作物品();
            if (后续物品 != null)
            {
                仓库格子 来源格子 = 下一格子.获取当前操作格子();
                int 来源格子索引 = 下一格子.筛选临时格子索引;
                if (来源格子 != null)
                {
                    // The write-back index prefers the source slot's real index and falls back to
                    // the temporary filter index when the source is not a real slot, which is
                    // signalled by a negative result.
                    int 真实写回索引 = 获取真实仓库格子索引(来源格子);
                    if (真实写回索引 >= 0)
                    {
                        来源格子索引 = 真实写回索引;
                    }
                }

                当前格子.显示筛选临时物品(
                    后续物品,
                    下一格子.获取当前操作仓库索引(),
                    来源格子索引);
            }
            else
            {
                当前格子.显示筛选隐藏();
                滚动内容显示格数 = i;
                break;
            }
        }

        if (当前显示格子列表.Count > 0)
        {
            仓库格子 最后格子 = 当前显示格子列表[当前显示格子列表.Count - 1];
            if (最后格子 != null)
            {
                最后格子.显示筛选隐藏();
            }
        }

        // The scroll layout is never made shorter than the number of real slots.
        刷新背包滚动布局(Mathf.Max(获取真实仓库格子数量(), 滚动内容显示格数));

        return 滚动内容显示格数;
    }
    #endregion

    #region 筛选刷新

    /// <summary>
    /// 类型筛选刷新 - 遍历所有仓库格子，筛选显示匹配物品
    /// </summary>
    private void 刷新类型筛选显示()
    {
        // Unlike the all-warehouse filter, this only looks at the current warehouse and shows
        // non-matching items as empty slots, without moving anything.
        if (GamePlay.Instance == null || 背包容器 == null)
        {
            return;
        }

        清理脱离仓库父级的格子引用();
        清理重复格子物品引用();
        清除所有筛选临时显示();

        // 关闭物品使用菜单
        使用物品菜单?.SetActive(false);

        GamePlay.Instance.验证当前选择仓库();
        刷新解锁();

        // 遍历所有格子，逐个检查物品是否匹配筛选条件
        int 目标仓库 = GamePlay.Instance.当前选择仓库;

        foreach (仓库格子 格子 in 枚举真实仓库格子())
        {
            if (格子 == null)
            {
                continue;
            }

            if (格子.检测对应物品存在(目标仓库))
            {
                GameObject 物品 = 格子.获取对应物品(目标仓库);
                if (物品 != null && 匹配筛选条件(物品))
                {
                    格子.刷新物品(目标仓库);
                }
                else
                {
                    格子.显示空();
                }
            }
            else
            {
                // 格子没有物品 - 显示空
                格子.显示空();
            }
        }
    }

    #endregion

    #region 仓库背景物体保存与恢复

    /// <summary>
    /// 父物体索引直接绑定物品数据；物体跑了、数据也得跟着改对，不能只刷界面。
    /// </summary>
    public bool 尝试按层级恢复物品引用(GameObject 物品)
    {
        if (物品 == null || GamePlay.Instance == null || 背包容器 == null)
        {
            return false;
        }

        if (物品.transform.parent == null)
        {
            return false;
        }

        // An index below 1 means the parent did not resolve to any warehouse.
        int 目标仓库 = 根据物品父级解析仓库索引(物品);
        if (目标仓库 < 1)
        {
            return false;
        }

        // If some slot already references the object under that warehouse, the data is already
        // consistent and nothing changes.
        foreach (仓库格子 格子 in 枚举真实仓库格子())
        {
            if (格子 != null && 格子.获取对应物品(目标仓库) == 物品)
            {
                return true;
            }
        }

        // Otherwise the object is attached to the first direct child of the container, in sibling
        // order, that has a 仓库格子 with no reference for that warehouse.
        for (int i = 0; i < 背包容器.childCount; i++)
        {
            仓库格子 格子 = 背包容器.GetChild(i).GetComponent<仓库格子>();
            if (格子 != null && 格子.获取对应物品(目标仓库) == null)
            {
                格子.储存物品引用(目标仓库, 物品);
                return true;
            }
        }

        return false;
    }

    #endregion

    private static bool _背包刚打开 = false;
    private static float _背包打开时间 = 0f;
    public static bool 调试_背包打开追踪中 { get; private set; } = false;
    public static int 调试_背包打开追踪序号 { get; private set; } = 0;
    private static int _上次GC0 = 0;
    private static int _上次GC1 = 0;
    private static int _上次GC2 = 0;
    private static long _上次内存 = 0;
    private static float _上帧时间 = 0f;
    private static int _连续慢帧数 = 0;
    private static float _最大帧时间 = 0f;
    private static float _最大帧时间点 = 0f;

    private static bool _已检测缺失脚本 = false;

    // ==================== 静默拾取 ====================

    /// <summary>静默拾取时脏过的格子集合</summary>
    private readonly HashSet<仓库格子> _静默拾取待同步格子 = new HashSet<仓库格子>();
    /// <summary>静默拾取时直接追加进当前页的新物品</summary>
    private readonly List<GameObject> _静默拾取新增物品 = new List<GameObject>();
    /// <summary>静默拾取目前允许直接追加显示的仓库索引 - -1 表示当前不是普通仓库追加显示</summary>
    private int _静默拾取待追加仓库索引 = -1;
    /// <summary>上一次 OnEnable 已完成一次正常刷新的帧号</summary>
    private int _OnEnable刷新完成帧 = -1;

}
