/*
 * Drives one inventory UI slot. A warehouse slot maps each storage page index to an item
 * GameObject, while an attribute-panel slot holds a single worn equipment object in 装备物品. Clicks,
 * hover and drags resolve their target through 获取当前操作格子, 获取当前操作仓库索引 and 获取当前操作物品, so a slot
 * showing a temporary filter item acts on the real source slot and page. Drag state lives in
 * shared fields on GamePlay.Instance.库存管理: 开始拖拽 sets them, and 结束拖拽 clears them in a finally block
 * once past its early checks. Moves store the item in the target first, read it back, and only
 * then clear the source and save. Equipment changes are mirrored onto 层级.Instance.单独角色属性框.对应角色
 * through 设置角色装备槽.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;
using DG.Tweening;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// IPointerClickHandler is used only for the Ctrl+click forge shortcut on attribute-panel slots.
/// Click_this is a separate public entry point that handles plain, Ctrl and Shift clicks.
/// </summary>
public class 仓库格子 : MonoBehaviour, IPointerClickHandler
{
    //对应物品
    public GameObject[] 对应物品数组 = new GameObject[10];
    /// <summary>
    /// Source page of the temporary filter item, or -1 when unknown. 获取当前操作仓库索引 uses it only when
    /// it is above 0.
    /// </summary>
    public int 筛选临时仓库索引 = -1;
    /// <summary>
    /// Source slot index of the temporary filter item, or -1. 解析筛选临时来源格子 tries it before falling
    /// back to a full search.
    /// </summary>
    public int 筛选临时格子索引 = -1;

    //数量文本
    public TextMeshProUGUI 数量;
    //物品图标
    public Image icon;
    //物品底板
    public Image 背景;
    //空白显示
    public Image 空白;
    //装备物品
    public GameObject 装备物品;
    //存放
    public 存放位置 位置;

    //鼠标进入的格子
    public 仓库格子 鼠标格子;
    //装备类型
    public EquipBase.装备类型 装备类型;

    //新增：挂在格子上的锁定图标对象（GameObject）
    public GameObject 锁;
    //继续怎加选中框的显示
    public GameObject 选中框;

    /// <summary>属性面板装备槽「一键锻造穿戴」最近一次成功快捷置入帧，用于防单帧多次 OnPointerClick 重复触发。</summary>
    private int 上次Ctrl快捷置入帧 = -1;

    /// <summary>
    /// While true, Click_this, 鼠标进入 and 开始拖拽 ignore this slot, and 结束拖拽 only clears the drag state.
    /// </summary>
    [HideInInspector]
    public bool 被筛选隐藏 = false;
    /// <summary>
    /// Read only by 筛选呈现中禁止改画真实物品, where it makes this slot count as a filter slot even with no
    /// temporary item shown.
    /// </summary>
    public bool 是筛选临时扩展格子;
    public bool 正在显示筛选临时物品 = false;
    public GameObject 筛选临时物品;

    /// <summary>
    /// Only 仓库 and 属性栏 are singled out. A 商店 slot follows the non-warehouse branches, such as
    /// drawing 装备物品 in 刷新物品, and matches none of the four drop combinations in 结束拖拽.
    /// </summary>
    public enum 存放位置
    {
        仓库 = 0,
        属性栏 = 1,
        商店 = 2
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only left clicks reach the forge shortcut; other buttons and a null event are ignored.
        if (eventData == null || eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        // 属性面板上的装备槽：Ctrl+单击 将当前装备置入锻造台（与仓库 Ctrl 置换分离）
        if (位置 != 存放位置.属性栏 || !正在按住Ctrl())
        {
            return;
        }

        // A click arriving while a drag is in progress is dropped, so a drag release is not also
        // treated as a forge shortcut.
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null || GamePlay.Instance.库存管理.正在拖拽)
        {
            return;
        }

        尝试Ctrl点击装备置入锻造台();
    }

    //鼠标显示效果
    private void OnEnable()
    {
        // OnDisable can kill a scale tween partway, so the scale is reset to 1 on every re-enable.
        transform.localScale = new Vector3(1f, 1f, 1f);
        int 已解锁数量 = GamePlay.Instance != null ? GamePlay.Instance.已解锁仓库 : 1;
        // Reserves array room up to the larger of the collection page index and the unlocked page
        // count. For example, 12 unlocked pages and a smaller collection index give 所需长度 13, so
        // index 12 is ensured and the array grows to length 13.
        int 所需长度 = Mathf.Max(GamePlay.藏品仓库索引 + 1, 已解锁数量 + 1);
        确保数组容量(所需长度 - 1);
    }

    public void Click_this()
    {
        // The checks run in a fixed order: filter-hidden, silent sync, Ctrl on attribute slot,
        // Ctrl on warehouse slot, Shift sell, then the use menu. Each branch returns, so only one
        // action happens per click.
        if (被筛选隐藏) return;
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null) return;

        // When 库存管理 reports that it synced this slot's display, the click is consumed instead of
        // acting on a possibly stale item.
        if (GamePlay.Instance.库存管理.尝试同步静默格子显示(this)) return;

        // 仓库/背包格子：Ctrl+单击 翻转 AutoLock（属性面板装备槽见 OnPointerClick）
        if (正在按住Ctrl() && 位置 == 存放位置.属性栏)
        {
            if (GamePlay.Instance.库存管理.正在拖拽)
            {
                return;
            }
            尝试Ctrl点击装备置入锻造台();
            return;
        }

        if (正在按住Ctrl() && 位置 == 存放位置.仓库)
        {
            if (GamePlay.Instance.库存管理.正在拖拽)
            {
                return;
            }
            切换当前仓库物品锁定状态();
            return;
        }

        // In filter view Shift-sell acts on the item in the resolved source slot and page, not on
        // whatever this slot's own array holds for the current page.
        if (正在按住Shift() && 位置 == 存放位置.仓库)
        {
            GameObject Shift物品 = 获取当前操作物品();
            if (Shift物品 == null)
            {
                return;
            }
            GamePlay.Instance.库存管理.执行Shift出售物品(Shift物品);
            return;
        }

        // Opens the use menu for any non-empty slot. 清理格子选中 runs before this slot's 选中框 is
        // switched on, and the item is recorded in 选中物品 for the menu.
        GameObject wp = 获取当前操作物品();
        if (wp != null)
        {
            GamePlay.Instance.库存管理.使用选中格子 = this;
            GamePlay.Instance.库存管理.清理格子选中();
            GamePlay.Instance.库存管理.选中物品 = wp;
            选中框.SetActive(true);

            // 无论什么物品都显示使用菜单，在菜单中控制按钮显示
            GameObject menu = GamePlay.Instance.库存管理.使用物品菜单;
            menu.SetActive(true);

            // 将菜单定位在当前格子位置
            var parentCanvas = menu.GetComponentInParent<Canvas>();
            var canvasRT = parentCanvas != null ? parentCanvas.GetComponent<RectTransform>() : null;
            var menuRT = menu.GetComponent<RectTransform>();
            if (canvasRT != null && menuRT != null)
            {
                // Unity expects a null camera for Screen Space - Overlay canvases. The canvas
                // world camera is passed only in Screen Space - Camera mode.
                Camera eventCam = null;
                if (parentCanvas != null && parentCanvas.renderMode == RenderMode.ScreenSpaceCamera)
                {
                    eventCam = parentCanvas.worldCamera;
                }

                Vector2 localPoint;
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRT, Input.mousePosition, eventCam, out localPoint))
                {
                    // The menu is placed 40 canvas-local units to the right of the cursor, at the
                    // same height.
                    menuRT.anchoredPosition = new Vector2(localPoint.x + 40f, localPoint.y);
                }
            }

            // 刷新 runs after the menu is activated and 选中物品 is set, so it sees the current
            // selection.
            GamePlay.Instance.库存管理.使用物品菜单.GetComponent<使用菜单>().刷新();
        }
    }

    private bool 正在按住Ctrl()
    {
        // Either Control key counts.
        return Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl);
    }

    private bool 正在按住Shift()
    {
        return Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);
    }

    /// <summary>
    /// Toggles the lock flag of the operated item. EquipBase takes precedence when both components
    /// exist. An object with neither component returns before any sound, redraw or save. Each
    /// successful toggle redraws the slot, hides the use menu, saves the game, and notifies the
    /// tutorial only when the new state is locked.
    /// </summary>
    private void 切换当前仓库物品锁定状态()
    {
        GameObject 当前物品 = 获取当前操作物品();
        if (当前物品 == null)
        {
            return;
        }

        bool 锁定状态;
        var 装备 = 当前物品.GetComponent<EquipBase>();
        var 物品 = 当前物品.GetComponent<Goodsbase>();
        // The sibling index and page are used only in the log lines.
        int 当前格子序号 = transform.GetSiblingIndex();
        int 当前仓库索引 = GamePlay.Instance != null ? GamePlay.Instance.当前选择仓库 : 0;
        if (装备 != null)
        {
            锁定状态 = !装备.锁定装备;
            装备.锁定装备 = 锁定状态;
            UnityEngine.Debug.Log($"[锁定] Ctrl+点击: 格子={当前格子序号} 仓库={当前仓库索引} 物品={当前物品.name} 实例ID={当前物品.GetInstanceID()} 新状态={(锁定状态 ? "锁定" : "解锁")} 装备名={装备.装备名字}");
        }
        else if (物品 != null)
        {
            锁定状态 = !物品.锁定装备;
            物品.锁定装备 = 锁定状态;
            UnityEngine.Debug.Log($"[锁定] Ctrl+点击: 格子={当前格子序号} 仓库={当前仓库索引} 物品={当前物品.name} 实例ID={当前物品.GetInstanceID()} 新状态={(锁定状态 ? "锁定" : "解锁")} 物品名={物品.物品名字}");
        }
        else
        {
            return;
        }

        声音.Instance.播放UI按钮();
        // Redraw goes through 刷新锁定后的当前显示 so a filter slot keeps showing its temporary item instead
        // of the real page content.
        刷新锁定后的当前显示();

        if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null && GamePlay.Instance.库存管理.使用物品菜单 != null)
        {
            GamePlay.Instance.库存管理.使用物品菜单.SetActive(false);
        }

        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }

        if (锁定状态)
        {
            // Tutorial errors are swallowed so they cannot interrupt the lock toggle after the
            // save.
            try { 新手引导管理器.Instance?.装备锁定完成(); } catch { }
        }
    }

    private void 刷新锁定后的当前显示()
    {
        // For a filter slot, the item from the resolved source slot is preferred. If that lookup
        // fails, the cached 筛选临时物品 is used, and the slot is cleared only when both are null.
        if (正在显示筛选临时物品)
        {
            GameObject 当前选中物品 = 获取当前操作物品();
            if (当前选中物品 == null)
            {
                当前选中物品 = 筛选临时物品;
            }
            if (当前选中物品 != null)
            {
                筛选临时物品 = 当前选中物品;
                显示指定物品(当前选中物品);
                return;
            }
            显示空();
            return;
        }

        刷新物品();
    }

    //刷新物品
    public void 刷新物品(int 仓库索引 = -1)
    {
        // While filter rendering is active for this slot, the real page content is never drawn. A
        // cached temporary item is redrawn. A temporary slot without a cached item asks for a view
        // rebuild. Any other filter state pushes the real item's appearance through 同步筛选中的物品外观.
        if (筛选呈现中禁止改画真实物品())
        {
            if (正在显示筛选临时物品 && 筛选临时物品 != null)
            {
                显示指定物品(筛选临时物品);
                return;
            }

            if (正在显示筛选临时物品)
            {
                GamePlay.Instance.库存管理.筛选视图请求重建();
                return;
            }

            int 当前索引 = 仓库索引 > 0 ? 仓库索引 : GamePlay.Instance != null ? GamePlay.Instance.当前选择仓库 : -1;
            GameObject 当前参考物品 = 获取对应物品(当前索引);
            if (当前参考物品 != null)
            {
                GamePlay.Instance.库存管理.同步筛选中的物品外观(当前参考物品);
            }
            return;
        }

        // The Stopwatches exist only for statistics. A refresh taking more than 1 ms adds to the
        // static counters and logs only when 启用性能日志 is set.
        Stopwatch 总计时 = Stopwatch.StartNew();
        // A normal refresh always clears the hidden flag, so a slot drawn outside filter rendering
        // becomes interactive again.
        被筛选隐藏 = false;
        背包管理.调试记录仓库格子刷新(true);
        if (位置 == 存放位置.仓库)
        {
            int 目标仓库 = 仓库索引 > 0 ? 仓库索引 : GamePlay.Instance.当前选择仓库;
            Stopwatch 获取计时 = Stopwatch.StartNew();
            GameObject 当前物品 = 获取对应物品(目标仓库);
            long 获取耗时 = 获取计时.ElapsedMilliseconds;
            if (当前物品 != null)
            {
                if (空白) 空白.gameObject.SetActive(false);
                icon.gameObject.SetActive(true);
                背景.gameObject.SetActive(true);

                Stopwatch 组件计时 = Stopwatch.StartNew();
                var 装备 = 当前物品.GetComponent<EquipBase>();
                var 物品 = 当前物品.GetComponent<Goodsbase>();
                long 组件耗时 = 组件计时.ElapsedMilliseconds;

                // EquipBase is checked before Goodsbase. Equipment hides the count text, while
                // goods show it.
                if (装备 != null)
                {
                    if (数量) 数量.gameObject.SetActive(false);
                    Stopwatch 图标计时 = Stopwatch.StartNew();
                    this.icon.sprite = 装备.图标;
                    long 图标耗时 = 图标计时.ElapsedMilliseconds;

          

                    显示颜色(装备.品质);
                    if (锁) 锁.SetActive(装备.锁定装备);

                    总计时.Stop();
                    if (总计时.ElapsedMilliseconds > 1)
                    {
                        _慢速格子计数++;
                        _累计刷新物品耗时 += 总计时.ElapsedMilliseconds;
                        if (启用性能日志)
                        {
                            UnityEngine.Debug.Log($"[格子性能] 慢速装备格子#{transform.GetSiblingIndex()}: 总={总计时.ElapsedMilliseconds}ms 获取={获取耗时}ms 组件={组件耗时}ms 图标={图标耗时}ms 装备={装备.装备名字}");
                        }
                    }
                }
                else if (物品 != null)
                {
                    if (数量)
                    {
                        数量.gameObject.SetActive(true);
                        // Counts use GamePlay's symbol-notation text when available and fall back
                        // to the plain integer.
                        数量.text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(物品.数量) : 物品.数量.ToString();
                    }
                    Stopwatch 图标计时 = Stopwatch.StartNew();
                    this.icon.sprite = 物品.图标;
                    long 图标耗时 = 图标计时.ElapsedMilliseconds;


                 

                    显示颜色(物品.品质);
                    if (锁) 锁.SetActive(物品.锁定装备);

                    总计时.Stop();
                    if (总计时.ElapsedMilliseconds > 1)
                    {
                        _慢速格子计数++;
                        _累计刷新物品耗时 += 总计时.ElapsedMilliseconds;
                        if (启用性能日志)
                        {
                            UnityEngine.Debug.Log($"[格子性能] 慢速物品格子#{transform.GetSiblingIndex()}: 总={总计时.ElapsedMilliseconds}ms 获取={获取耗时}ms 组件={组件耗时}ms 图标={图标耗时}ms 物品={物品.物品名字}");
                        }
                    }
                }
            }
            else
            {
                显示空();
            }
        }
        else
        {
            // Non-warehouse slots draw from 装备物品 instead of the page array.
            if (装备物品)
            {
                空白.gameObject.SetActive(false);
                icon.gameObject.SetActive(true);
                背景.gameObject.SetActive(true);

                var zb = 装备物品.GetComponent<EquipBase>();
                icon.sprite = zb.图标;
                显示颜色(zb.品质);
                if (锁) 锁.SetActive(zb.锁定装备);
            }
            else
            {
                显示空();
            }
        }
    }

    /// <summary>
    /// 专为筛选使用：只显示传入的物品，不改变格子与库存的原始映射。
    /// </summary>
    public void 显示指定物品(GameObject 当前物品)
    {
        被筛选隐藏 = false;

        if (当前物品 == null)
        {
            显示空();
            return;
        }

        if (空白) 空白.gameObject.SetActive(false);
        icon.gameObject.SetActive(true);
        背景.gameObject.SetActive(true);

        var zb = 当前物品.GetComponent<EquipBase>();
        var 物品 = 当前物品.GetComponent<Goodsbase>();

        if (zb != null)
        {
            if (数量) 数量.gameObject.SetActive(false);
            icon.sprite = zb.图标;
            显示颜色(zb.品质);
            if (锁) 锁.SetActive(zb.锁定装备);
        }
        else if (物品 != null)
        {
            if (数量)
            {
                数量.gameObject.SetActive(true);
                数量.text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(物品.数量) : 物品.数量.ToString();
            }
            icon.sprite = 物品.图标;
            显示颜色(物品.品质);
            if (锁) 锁.SetActive(物品.锁定装备);
        }
        else
        {
            显示空();
        }
    }

    #region 性能统计
    /// <summary>
    /// These statics are shared by every slot instance and keep growing until 重置格子性能统计 is called.
    /// </summary>
    private static long _累计刷新物品耗时 = 0;
    private static int _慢速格子计数 = 0;
    public static bool 启用性能日志 = false;

    public static void 重置格子性能统计()
    {
        _累计刷新物品耗时 = 0;
        _慢速格子计数 = 0;
    }

    /// <summary>
    /// Logs only when logging is enabled and at least one slow refresh was counted.
    /// </summary>
    public static void 输出格子性能统计()
    {
        if (启用性能日志 && _慢速格子计数 > 0)
        {
            UnityEngine.Debug.LogWarning($"[格子性能] 摘要: 慢速格子数={_慢速格子计数} 累计耗时={_累计刷新物品耗时}ms");
        }
    }
    #endregion
 

    /// <summary>
    /// DOTween.Kill on the transform also stops 当前缩放动画, because DOScale targets the RectTransform,
    /// which is this same transform. The page references are nulled, but the item objects are left
    /// alone.
    /// </summary>
    private void OnDestroy()
    {
        StopAllCoroutines();
        if (transform != null) DOTween.Kill(transform, false);
        装备物品 = null;
        if (对应物品数组 != null)
            for (int i = 0; i < 对应物品数组.Length; i++) 对应物品数组[i] = null;
        数量 = null;
        icon = null;
        背景 = null;
        空白 = null;
    }

    /// <summary>
    /// Quality values 1 to 20 select fixed background colours. Any other value, including 0 or
    /// negative, falls back to the same grey as quality 1.
    /// </summary>
    public void 显示颜色(int 品质)
    {
        switch (品质)
        {
            case 1: this.背景.color = new Color(0.5f, 0.5f, 0.5f); break; // 普通 - 灰色
            case 2: this.背景.color = new Color(0.68f, 0.95f, 0.33f); break; // 优秀 - 绿色
            case 3: this.背景.color = new Color(0.63f, 0.88f, 1f); break; // 稀有 - 蓝色
            case 4: this.背景.color = new Color(0.94f, 0.78f, 0.98f); break; // 史诗 - 暗粉色
            case 5: this.背景.color = new Color(0.96f, 0.76f, 0.3f); break; // 传说 - 金黄色
            case 6: this.背景.color = new Color(1f, 0.4f, 0.4f); break; // 神话 - 红色
            case 7: this.背景.color = new Color(1f, 0f, 0.8f); break; // 不朽 - 粉玫红
            case 8: this.背景.color = new Color(0.8f, 0.6f, 1f); break; // 晦光 - 浅紫色
            case 9: this.背景.color = new Color(1f, 0.84f, 0f); break; // 辉光 - 金色
            case 10: this.背景.color = new Color(0f, 1f, 1f); break; // 华光 - 青色
            case 11: this.背景.color = new Color(0.1f, 0.85f, 0.75f); break; // 翡翠
            case 12: this.背景.color = new Color(0.2f, 1f, 0.5f); break; // 青玉
            case 13: this.背景.color = new Color(0.82f, 0.82f, 0.92f); break; // 银白
            case 14: this.背景.color = new Color(1f, 0.55f, 0.65f); break; // 粉晶
            case 15: this.背景.color = new Color(0.6f, 0.3f, 1f); break; // 湛紫
            case 16: this.背景.color = new Color(1f, 0.65f, 0.15f); break; // 赤金
            case 17: this.背景.color = new Color(0.15f, 0.55f, 1f); break; // 靛蓝
            case 18: this.背景.color = new Color(0.95f, 0.2f, 0.7f); break; // 绛紫红
            case 19: this.背景.color = new Color(0.9f, 0.9f, 0.95f); break; // 月辉
            case 20: this.背景.color = new Color(1f, 0.95f, 0.7f); break; // 烛光
            default: this.背景.color = new Color(0.5f, 0.5f, 0.5f); break;
        }
    }

    //灰色背景
    public void 显示空()
    {
        // During filter rendering, clearing is refused and a rebuild is requested instead, so
        // filter slots are not blanked by real-inventory updates.
        if (筛选呈现中禁止改画真实物品())
        {
            GamePlay.Instance.库存管理.筛选视图请求重建();
            return;
        }

        // Temporary filter state is dropped before hiding visuals, so later operations on this
        // slot resolve to itself and the current page again.
        清除筛选临时显示();
        被筛选隐藏 = false;
        背包管理.调试记录仓库格子刷新(false);
        icon.gameObject.SetActive(false);
        if (背景) 背景.gameObject.SetActive(false);
        if (数量) 数量.gameObject.SetActive(false);
        if (空白) 空白.gameObject.SetActive(true);
        if (锁 != null) 锁.SetActive(false);
        if (选中框 != null) 选中框.SetActive(false);

        // Non-warehouse slots lose their 装备物品 reference here. Warehouse slots keep their page
        // mapping, because only the visuals are cleared.
        if (位置 != 存放位置.仓库)
        {
            装备物品 = null;
        }

        // An emptied off-hand slot on the attribute panel asks the shared 大角色属性框 to redraw its
        // empty-slot icon.
        if (位置 == 存放位置.属性栏 && 装备类型 == EquipBase.装备类型.副手)
        {
            大角色属性框 共用框 = 层级.Instance != null ? 层级.Instance.单独角色属性框 : null;
            if (共用框 != null)
            {
                共用框.刷新副手空槽图标();
            }
        }
    }

    /// <summary>
    /// Returns true only for a warehouse slot in some filter state (temporary item, hidden, or
    /// extension slot) while the filter is on and no rebuild is running. During 正在重建筛选显示 it returns
    /// false, so the rebuild itself can draw real items.
    /// </summary>
    private bool 筛选呈现中禁止改画真实物品()
    {
        if (位置 != 存放位置.仓库)
        {
            return false;
        }

        if (!正在显示筛选临时物品 && !被筛选隐藏 && !是筛选临时扩展格子)
        {
            return false;
        }

        背包管理 背包 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        return 背包 != null && 背包.筛选功能开启 && !背包.正在重建筛选显示;
    }

    /// <summary>
    /// Unlike 显示空, this is not gated by the filter check, marks the slot as hidden so it ignores
    /// input, and keeps 装备物品.
    /// </summary>
    public void 显示筛选隐藏()
    {
        清除筛选临时显示();
        被筛选隐藏 = true;
        icon.gameObject.SetActive(false);
        if (背景) 背景.gameObject.SetActive(false);
        if (数量) 数量.gameObject.SetActive(false);
        if (空白) 空白.gameObject.SetActive(true);
        if (锁 != null) 锁.SetActive(false);
        if (选中框 != null) 选中框.SetActive(false);
    }

    /// <summary>
    /// Records this slot as the hover target, hides both tooltips, then shows the one matching the
    /// displayed item. Warehouse slots read 获取当前显示物品, so a filter slot describes its temporary
    /// item.
    /// </summary>
    public void 鼠标进入()
    {
        if (被筛选隐藏) return;
        if (拖拽UI.正在右键拖拽任意UI) return;
        GamePlay.Instance.库存管理.鼠标当前格子 = this;
        GamePlay.Instance.库存管理.尝试同步静默格子显示(this);
        if (层级.Instance != null)
        {
            if (层级.Instance.装备提示框 != null) 层级.Instance.装备提示框.gameObject.SetActive(false);
            if (层级.Instance.物品提示 != null) 层级.Instance.物品提示.gameObject.SetActive(false);
        }

        if (位置 == 存放位置.仓库)
        {
            var 显示的物品 = 获取当前显示物品();
            if (显示的物品 != null)
            {
                var 装备 = 显示的物品.GetComponent<EquipBase>();
                if (装备 != null)
                {
                    var 装备框 = 层级.Instance.装备提示框.GetComponent<装备提示框>();
                    装备框.对应装备 = 装备;
                    层级.Instance.装备提示框.gameObject.SetActive(true);
                    装备框.刷新(true,false,false);

                }
                else 
                {
                    var 物品对象 = 显示的物品.GetComponent<Goodsbase>();
                    if (物品对象 == null) return;

                    // The item tooltip is addressed by child index: 0 icon, 1 name, 2 description,
                    // child 0 of 3 price, and 4 quality line.
                    var 物品框 = 层级.Instance.物品提示.transform;
                    物品框.gameObject.SetActive(true);

                    物品框.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = 物品对象.图标;

                    // 皮肤类型：从皮肤数据中读取
                    if (物品对象.GetComponent<皮肤base>())
                    {
                        物品框.GetChild(1).GetComponent<TextMeshProUGUI>().text =
                            LocalizationManager.GetTranslation(物品对象.物品名字);

                        // 用皮肤的适配职业着色描述
                        var 皮肤 = 物品对象.GetComponent<皮肤base>();
                        string 职业着色 = "";
                        if (皮肤 != null && 皮肤.适配职业 != null && 皮肤.适配职业.Count > 0)
                        {
                            var 职业列表 = new List<string>();
                            foreach (var 职业 in 皮肤.适配职业)
                            {
                                // Class keys are built as "职业_" plus the enum name, then
                                // translated one by one.
                                string 职业文本 = "职业_" + 职业.ToString();
                                职业列表.Add(LocalizationManager.GetTranslation(职业文本));
                            }
                            // Translated class names are joined with "/", so two classes give
                            // "A/B". An empty or null list uses 职业_通用 instead.
                            职业着色 = string.Join("/", 职业列表);
                        }
                        else
                        {
                            职业着色 = LocalizationManager.GetTranslation("职业_通用");
                        }
                        // The 皮肤_后缀 translation is used as a format string with the class text as
                        // its {0} argument.
                        物品框.GetChild(2).GetComponent<TextMeshProUGUI>().text =
                            string.Format(LocalizationManager.GetTranslation("皮肤_后缀"), 职业着色);
                    }

                    // 幻化类型：名称与描述由幻化数据提供
                    else if (物品对象.GetComponent<幻化base>())
                    {
                        var 幻化 = 物品对象.GetComponent<幻化base>();
                        物品框.GetChild(1).GetComponent<TextMeshProUGUI>().text = 幻化.获取显示名称文本();

                        string 幻化职业 = "";
                        if (幻化.适配职业 != null && 幻化.适配职业.Count > 0)
                        {
                            var 职业列表 = new List<string>();
                            foreach (character.职业 职业 in 幻化.适配职业)
                            {
                                string 职业文本 = "职业_" + 职业.ToString();
                                职业列表.Add(LocalizationManager.GetTranslation(职业文本));
                            }
                            幻化职业 = string.Join("/", 职业列表);
                        }
                        else
                        {
                            幻化职业 = LocalizationManager.GetTranslation("职业_通用");
                        }
                        物品框.GetChild(2).GetComponent<TextMeshProUGUI>().text = 幻化.获取提示描述富文本(幻化职业);
                    }

                    // 遗忘卷轴类型：动态拼接"遗忘卷轴"+技能名称
                    else if (物品对象.物品名字.Contains("遗忘卷轴"))
                    {
                        var 卷轴 = 物品对象.GetComponent<遗忘卷轴>();
                        string 技能名称 = "";
                        string 卷轴名称 = "";

                        switch (卷轴.遗忘序号)
                        {
                            case 0:
                                技能名称 = "A";
                                卷轴名称 = "<color=#F6C24E>" + LocalizationManager.GetTranslation("技能_普攻") + "</color>";
                                break;
                            case 1:
                                技能名称 = "B";
                                卷轴名称 = "<color=#F6C24E>" + LocalizationManager.GetTranslation("技能_战技") + "</color>";
                                break;
                            case 2:
                                技能名称 = "C";
                                卷轴名称 = "<color=#F6C24E>" + LocalizationManager.GetTranslation("技能_终结技") + "</color>";
                                break;
                            case 3:
                                技能名称 = "D";
                                卷轴名称 = "<color=#F6C24E>" + LocalizationManager.GetTranslation("技能_被动") + "</color>";
                                break;
                        }

                        物品框.GetChild(1).GetComponent<TextMeshProUGUI>().text =
                            LocalizationManager.GetTranslation("物品_遗忘卷轴") + 技能名称;
                        物品框.GetChild(2).GetComponent<TextMeshProUGUI>().text =
                            string.Format(LocalizationManager.GetTranslation("物品_遗忘卷轴描述"), 卷轴名称);
                    }

                    // 其他物品类型：使用数据库翻译字段
                    else
                    {
                        var 装备对象 = 显示的物品.GetComponent<EquipBase>();
                        // Name fallback chain: the localized EquipBase name, then the translation
                        // of 物品名字, then the raw key when the translation is empty.
                        string 物品名称 = 装备对象 != null ? EquipBase.获取本地化显示名称(装备对象) : string.Empty;
                        if (string.IsNullOrEmpty(物品名称))
                        {
                            string 物品名字键 = 物品对象.物品名字;
                            物品名称 = string.IsNullOrEmpty(物品名字键) ? string.Empty : LocalizationManager.GetTranslation(物品名字键);
                            if (string.IsNullOrEmpty(物品名称))
                            {
                                物品名称 = 物品名字键;
                            }
                        }

                        物品框.GetChild(1).GetComponent<TextMeshProUGUI>().text = 物品名称;
                        // Chests supply their own description. Other goods translate 主描述, fall
                        // back to the raw key, and items implementing I有等级 fill {0} with their
                        // level.
                        宝箱base 宝箱对象 = 物品对象 as 宝箱base;
string 描述文本;
if (宝箱对象 != null)
{
    描述文本 = 宝箱对象.获取提示描述文本();
}
else
{
    string 主描述键 = 物品对象.主描述;
    描述文本 = string.IsNullOrEmpty(主描述键) ? string.Empty : LocalizationManager.GetTranslation(主描述键);
    if (string.IsNullOrEmpty(描述文本))
    {
        描述文本 = 主描述键;
    }
    if (物品对象 is I有等级 有等级物品)
    {
        描述文本 = string.Format(描述文本, 有等级物品.等级);
    }
}
物品框.GetChild(2).GetComponent<TextMeshProUGUI>().text = 描述文本;
                    }

                    物品框.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(物品对象.价值) : 物品对象.价值.ToString();

                    // The quality colour is written as six-digit RGB hex with no alpha, so (1, 0,
                    // 0) becomes "FF0000".
                    string htmlColor = ColorUtility.ToHtmlStringRGB(锻造提示工具.获取品质背景颜色(物品对象.品质));
                    物品框.GetChild(4).GetComponent<TextMeshProUGUI>().text =
                        "<color=#" + htmlColor + ">" +
                        LocalizationManager.GetTranslation("背包_品质") + ":" + 物品对象.品质.ToString() +
                        "</color>";
                }
            }
        }
        else
        {
            // Attribute-panel slots only show the equipment tooltip, with a different flag set for
            // 刷新 than warehouse slots use.
            if (装备物品)
            {
                var zb = 装备物品.GetComponent<EquipBase>();
                if (zb == null) return;

                var 装备框 = 层级.Instance.装备提示框.GetComponent<装备提示框>();
                装备框.对应装备 = zb;
                层级.Instance.装备提示框.gameObject.SetActive(true);
                装备框.刷新(false, false, true);
            }
        }
    }

    /// <summary>
    /// Clears the hover target even if another slot has already claimed it, and hides both
    /// tooltips.
    /// </summary>
    public void 鼠标离开()
    {
        GamePlay.Instance.库存管理.鼠标当前格子 = null;
        if (层级.Instance != null && 层级.Instance.装备提示框 != null) 层级.Instance.装备提示框.gameObject.SetActive(false);
        if (层级.Instance != null && 层级.Instance.物品提示 != null) 层级.Instance.物品提示.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true only when the filter is on, its scope is all warehouses, the pointer is over a
    /// page container, and that container's page equals the drag source page. With 清理拖拽状态 set, the
    /// shared drag fields are reset, but 退出容器 is not called.
    /// </summary>
    private bool 筛选全部拖拽交换被禁止(bool 清理拖拽状态 = false)
    {
        背包管理 背包筛选检查 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        if (背包筛选检查 == null)
        {
            return false;
        }
        if (!背包筛选检查.筛选功能开启 || !背包筛选检查.筛选范围全部仓库)
        {
            return false;
        }

        if (背包筛选检查.鼠标进入容器 == null)
        {
            return false;
        }

        // The collection button maps to 藏品仓库索引. The source page falls back to the current page
        // when 拖拽源仓库索引 is not above 0, so dragging page 2 onto container 2 is refused.
        int 目标仓库索引 = 背包筛选检查.鼠标进入容器.作为藏品按钮 ? GamePlay.藏品仓库索引 : 背包筛选检查.鼠标进入容器.序号;
        int 拖拽起始仓库 = 背包筛选检查.拖拽源仓库索引 > 0 ? 背包筛选检查.拖拽源仓库索引 : GamePlay.Instance != null ? GamePlay.Instance.当前选择仓库 : -1;

        if (目标仓库索引 == 拖拽起始仓库)
        {
            if (清理拖拽状态)
            {
                if (背包筛选检查.拖拽替身 != null)
                {
                    背包筛选检查.拖拽替身.gameObject.SetActive(false);
                }
                背包筛选检查.正在拖拽 = false;
                背包筛选检查.拖拽物品 = null;
                背包筛选检查.拖拽格子 = null;
                背包筛选检查.拖拽源仓库索引 = -1;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// A true result tells callers the whole view was refreshed, so they skip their per-slot 刷新物品
    /// calls.
    /// </summary>
    private bool 筛选中刷新整个背包视图()
    {
        背包管理 背包筛选检查 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        if (背包筛选检查 == null || !背包筛选检查.筛选功能开启)
        {
            return false;
        }

        背包筛选检查.刷新UI显示();
        return true;
    }

    

    /// <summary>
    /// Refuses every drop with a hint while an all-warehouse filter is active, so 装备进仓库 and 仓库进仓库
    /// do nothing in that mode.
    /// </summary>
    private bool 筛选全部格子拖拽被禁止()
    {
        背包管理 背包筛选检查 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        if (背包筛选检查 == null || !背包筛选检查.筛选功能开启 || !背包筛选检查.筛选范围全部仓库)
        {
            return false;
        }

        背包筛选检查.显示背包提示("筛选时禁止拖拽");
        return true;
    }

    /// <summary>
    /// Moves the item under the page transform at this slot's sibling index, clamped to the last
    /// child. For slot 7 on a page holding 5 children, the item ends at index 4.
    /// </summary>
    private void 同步物品层级到当前格子(GameObject 物品, int 仓库索引)
    {
        if (物品 == null || GamePlay.Instance == null)
        {
            return;
        }

        Transform 目标仓库 = GamePlay.Instance.安全获取仓库(仓库索引);
        if (目标仓库 == null)
        {
            return;
        }

        if (物品.transform.parent != 目标仓库)
        {
            物品.transform.SetParent(目标仓库);
        }

        int 格子序号 = Mathf.Clamp(transform.GetSiblingIndex(), 0, Mathf.Max(0, 目标仓库.childCount - 1));
        物品.transform.SetSiblingIndex(格子序号);
    }

    ///拖拽效果//////////////////////////////////////////////////
  #region
  public void 开始拖拽()
    {
        // Drags are refused while filter-hidden, while 正在整理 reports true, when a silent sync
        // consumed the event, or when the drop would stay on the same page under an all-warehouse
        // filter.
        if (被筛选隐藏)
        {
            return;
        }
        if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null && GamePlay.Instance.库存管理.正在整理())
        {
            UnityEngine.Debug.LogWarning("[仓库格子] 正在整理中，禁止拖拽");
            return;
        }
        if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null && GamePlay.Instance.库存管理.尝试同步静默格子显示(this))
        {
            return;
        }
        if (筛选全部拖拽交换被禁止())
        {
            return;
        }

        bool 可拖拽仓库物品 = 位置 == 存放位置.仓库 && 获取当前操作物品() != null;
        // Unity's implicit bool conversion makes a destroyed 装备物品 count as absent.
        bool 可拖拽装备物品 = 装备物品;

        // Nothing starts while the 库存管理 object is inactive.
        if ((可拖拽仓库物品 || 可拖拽装备物品) && GamePlay.Instance.库存管理.gameObject.activeSelf)
        {
            GamePlay.Instance.库存管理.正在拖拽 = true;
            // The source page is recorded before the drag begins. 结束拖拽 and 筛选全部拖拽交换被禁止 compare
            // drop targets against it.
            GamePlay.Instance.库存管理.拖拽源仓库索引 = 获取当前操作仓库索引();

            if (位置 == 存放位置.仓库)
            {
                GameObject 当前仓库物品 = 获取当前操作物品();
                if (当前仓库物品 == null)
                {
                    return;
                }
                GamePlay.Instance.库存管理.拖拽物品 = 当前仓库物品;
                GamePlay.Instance.库存管理.拖拽格子 = this;
                GamePlay.Instance.库存管理.拖拽替身.gameObject.SetActive(true);
                var zb = 当前仓库物品.GetComponent<EquipBase>();
                if (zb != null)
                {
                    GamePlay.Instance.库存管理.拖拽替身.sprite = zb.图标;
                }
                else
                {
                    var wp物品 = 当前仓库物品.GetComponent<Goodsbase>();
                    if (wp物品 != null)
                    {
                        GamePlay.Instance.库存管理.拖拽替身.sprite = wp物品.图标;
                    }
                }
            }
            else // 角色属性格子拖拽
            {
                if (装备物品 == null)
                {
                    UnityEngine.Debug.LogWarning("[仓库格子] 开始拖拽失败：装备物品为空");
                    return;
                }

                var zb = 装备物品.GetComponent<EquipBase>();
                if (zb == null)
                {
                    UnityEngine.Debug.LogWarning("[仓库格子] 开始拖拽失败：装备物品缺少EquipBase组件");
                    return;
                }

                GamePlay.Instance.库存管理.拖拽物品 = 装备物品;
                GamePlay.Instance.库存管理.拖拽格子 = this;
                GamePlay.Instance.库存管理.拖拽替身.gameObject.SetActive(true);
                GamePlay.Instance.库存管理.拖拽替身.sprite = zb.图标;
            }
            // The use menu is closed so it does not stay open over a dragged item.
            GamePlay.Instance.库存管理.使用物品菜单.SetActive(false);
        }
    }

    public void 拖拽中()
    {
        // The drag image follows Camera.main's world point with z forced to 0. NaN or infinite
        // results, possible when no usable camera projection exists, leave it where it is.
        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (!float.IsNaN(mouseWorldPos.x) && !float.IsNaN(mouseWorldPos.y) &&
            !float.IsInfinity(mouseWorldPos.x) && !float.IsInfinity(mouseWorldPos.y))
        {
            GamePlay.Instance.库存管理.拖拽替身.GetComponent<RectTransform>().position = new Vector3(mouseWorldPos.x, mouseWorldPos.y, 0);
        }
    }

    public void 结束拖拽()
    {
        // A hidden slot never owns a valid drag, so the state is reset and nothing is moved.
        if (被筛选隐藏)
        {
            清理拖拽状态();
            return;
        }

        if (筛选全部拖拽交换被禁止(true))
        {
            背包管理 背包筛选检查 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
            if (背包筛选检查 != null)
            {
                背包筛选检查.显示背包提示("筛选时禁止拖拽");
            }
            return;
        }

        GameObject 拖拽物品 = GamePlay.Instance.库存管理.拖拽物品;
        // Casting to UnityEngine.Object makes Equals use Unity's destroyed-object check, which
        // catches items consumed or destroyed during the drag.
        if (拖拽物品 == null || ((UnityEngine.Object)拖拽物品).Equals(null))
        {
            UnityEngine.Debug.LogWarning("[仓库拖拽] 拖拽物品已失效（可能被消耗或销毁），取消拖拽");
            清理拖拽状态();
            return;
        }

        try
        {
        // Dropping on a page container takes priority over the forge, sacrifice and slot drops.
        // The item goes into the first real slot that is empty on that page.
        if (GamePlay.Instance.库存管理.鼠标进入容器 != null)
        {
            var 鼠标格子索引 = GamePlay.Instance.库存管理.鼠标进入容器.序号;
            if (GamePlay.Instance.库存管理.鼠标进入容器.作为藏品按钮)
            {
                int 首个藏品页 = GamePlay.Instance != null && GamePlay.Instance.库存管理 != null
                    ? GamePlay.Instance.库存管理.获取首个藏品页索引()
                    : -1;
                // A collection-button drop with no collection page (index below 1) is abandoned;
                // the finally block still clears the drag state.
                if (首个藏品页 < 1)
                {
                    return;
                }
                鼠标格子索引 = 首个藏品页;
            }
            var 当前仓库索引 = GamePlay.Instance.库存管理.拖拽源仓库索引 > 0
                ? GamePlay.Instance.库存管理.拖拽源仓库索引
                : GamePlay.Instance.当前选择仓库;

            if (!GamePlay.Instance.是否有效背包目标索引(鼠标格子索引))
            {
                return;
            }

            if (GamePlay.Instance.安全获取仓库(鼠标格子索引) != null)
            {
                var 当前操作格子 = 获取当前操作格子();
                var 当前拖拽物品 = GamePlay.Instance.库存管理.拖拽物品;
                if (当前拖拽物品 != null)
                {
                    bool 拖拽已存档 = false;
                    仓库格子 拖拽已存档格子 = null;

                    // Each empty candidate is offered the item, and success is confirmed by
                    // reading it back. Slots that refuse are skipped until one accepts or the scan
                    // ends.
                    int 容量 = GamePlay.Instance.库存管理.获取真实仓库格子数量();
                    for (int i = 0; i < 容量; i++)
                    {
                        var 候选格子 = GamePlay.Instance.库存管理.获取真实仓库格子(i);
                        if (候选格子 != null && !候选格子.检测对应物品存在(鼠标格子索引))
                        {
                            GamePlay.Instance.库存管理.存放到指定格子(候选格子, 鼠标格子索引, 当前拖拽物品, false);
                            if (候选格子.获取对应物品(鼠标格子索引) == 当前拖拽物品)
                            {
                                拖拽已存档格子 = 候选格子;
                                拖拽已存档 = true;
                                break;
                            }
                        }
                    }

                    if (拖拽已存档)
                    {
                        if (GamePlay.Instance.库存管理 != null)
                        {
                            GamePlay.Instance.库存管理.按物品真实父级清理错误引用(当前拖拽物品, true);
                        }
                        // The source is cleared only if the item really left its old slot or page.
                        // Clearing when it landed back in this slot on the same page would erase
                        // its only reference.
                        if (拖拽已存档格子 != this || 鼠标格子索引 != 当前仓库索引)
                        {
                            if (当前操作格子 != null && 当前操作格子.获取对应物品(当前仓库索引) == 当前拖拽物品)
                            {
                                当前操作格子.清空物品(当前仓库索引);
                            }
                        }

                        // Dragging worn equipment onto a page container also empties the
                        // character's slot of that type.
                        if (位置 == 存放位置.属性栏 && 装备物品 == 当前拖拽物品)
                        {
                            装备物品 = null;
                            卸载装备和刷新(this);
                        }

                        GamePlay.Instance.库存管理.刷新UI显示();
                        层级.Instance.存档.保存游戏();
                    }
                }
            }

            // The attribute panel is refreshed after any container drop, including refused ones.
            层级.Instance.单独角色属性框.刷新();
            return;
        }

        var 锻造界面组件 = (层级.Instance != null && 层级.Instance.锻造UI != null)
            ? 层级.Instance.锻造UI.GetComponent<锻造台UI>()
            : null;
        // While the forge reports 进入置入, only an EquipBase can be dropped in. Other items are
        // ignored.
        if (锻造界面组件 != null && 锻造界面组件.进入置入)
        {
            GameObject 置入物品 = GamePlay.Instance != null && GamePlay.Instance.库存管理 != null
                ? GamePlay.Instance.库存管理.拖拽物品
                : null;
            var 装备对象 = 置入物品 != null ? 置入物品.GetComponent<EquipBase>() : null;
            if (装备对象 == null)
            {
                return;
            }
            锻造界面组件.置入指定装备(装备对象);
            return;
        }

        // A sacrifice-slot hover handles the drop completely, so it never falls through to
        // slot-to-slot handling.
        if (献祭装备格子.当前鼠标格子 != null)
        {
            GameObject 献祭物品 = GamePlay.Instance != null && GamePlay.Instance.库存管理 != null
                ? GamePlay.Instance.库存管理.拖拽物品
                : null;

            if (献祭装备格子.当前鼠标格子.用途 == 献祭装备格子.格子用途.目标装备)
            {
                var 锻造台界面 = 献祭装备格子.当前鼠标格子.面板 != null ? 献祭装备格子.当前鼠标格子.面板.锻造台 : null;
                var 装备对象 = 献祭物品 != null ? 献祭物品.GetComponent<EquipBase>() : null;
                if (锻造台界面 != null && 装备对象 != null)
                {
                    锻造台界面.置入指定装备(装备对象);
                    return;
                }
            }
            else if (献祭装备格子.当前鼠标格子.用途 == 献祭装备格子.格子用途.祭品)
            {
                var 面板 = 献祭装备格子.当前鼠标格子.面板;
                if (面板 == null)
                {
                    return;
                }
                面板.尝试放入拖拽装备(献祭物品, this);
                return;
            }
            return;
        }

        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null || GamePlay.Instance.库存管理.鼠标当前格子 == null)
        {
            return;
        }

        // The hovered slot is copied into 鼠标格子, which 仓库进装备, 装备进仓库, 仓库进仓库 and 装备进装备 all read as
        // their target.
        鼠标格子 = GamePlay.Instance.库存管理.鼠标当前格子.GetComponent<仓库格子>();
        if (鼠标格子 != null && 鼠标格子.被筛选隐藏)
        {
            return;
        }
        if (鼠标格子 != null && GamePlay.Instance.库存管理.尝试同步静默格子显示(鼠标格子))
        {
            return;
        }

        // Dropping on the same slot does nothing. Only the four warehouse and attribute
        // combinations are handled.
        if (鼠标格子 != this)
        {
            // 仓库到装备 - 包括替换装备的情况
            if (位置 == 存放位置.仓库 && 鼠标格子.位置 == 存放位置.属性栏)
            {
                仓库进装备();
            }
            else if (位置 == 存放位置.属性栏 && 鼠标格子.位置 == 存放位置.仓库)
            {
                装备进仓库();
            }
            else if (位置 == 存放位置.仓库 && 鼠标格子.位置 == 存放位置.仓库)
            {
                仓库进仓库();
            }
            else if (位置 == 存放位置.属性栏 && 鼠标格子.位置 == 存放位置.属性栏)
            {
                装备进装备();
            }

            层级.Instance.单独角色属性框.刷新();
        }
        }
        finally
        {
            // Runs for every path inside the try, including the early returns.
            清理拖拽状态();
        }
    }

    private void 清理拖拽状态()
    {
        背包管理 背包 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        if (背包 == null)
        {
            return;
        }

        if (背包.拖拽替身 != null)
        {
            背包.拖拽替身.gameObject.SetActive(false);
        }

        if (背包.鼠标进入容器 != null)
        {
            // The hovered container is told 退出容器 so it does not stay in its hover state after the
            // drop.
            背包.鼠标进入容器.退出容器();
        }

        背包.正在拖拽 = false;
        背包.拖拽物品 = null;
        背包.拖拽格子 = null;
        背包.拖拽源仓库索引 = -1;
    }

    //仓库到装备




    public void 仓库进装备()
    {
        if (被筛选隐藏)
        {
            return;
        }

        if (筛选全部拖拽交换被禁止())
        {
            return;
        }

        GameObject 仓库物品 = 获取当前操作物品();
        var zb = 仓库物品 != null ? 仓库物品.GetComponent<EquipBase>() : null;
        var jsbase = 层级.Instance.单独角色属性框.对应角色;

        if (鼠标格子 != null && 鼠标格子.判断允许拖拽放入装备槽(zb, jsbase))
        {
            仓库to装备_允许();
        }
    }

    public void 仓库to装备_允许()
    {
        if (筛选全部拖拽交换被禁止())
        {
            return;
        }

        int orig = 获取当前操作仓库索引();
        仓库格子 origGrid = 获取当前操作格子();
        GameObject dragItem = 获取当前操作物品();

        // For a swap, the old equipment must first be stored back into the source slot and page.
        // If that fails, nothing else changes, so neither piece is lost.
        if (鼠标格子.装备物品)
        {
            // 有装备 - 执行交换
            GameObject equipItem = 鼠标格子.装备物品;
            if (!安全存放到指定格子(origGrid, orig, equipItem, "仓库→装备（替换）"))
            {
                UnityEngine.Debug.LogWarning($"[仓库格子] 仓库→装备替换失败：旧装备 {equipItem?.name} 无法放回源仓库，中止操作避免吞装备。");
                return;
            }

            // The source slot now holds the old equipment, so it is not cleared in this branch.
            鼠标格子.装备物品 = dragItem;
            放置装备实例(鼠标格子); // 装备穿戴声音
            上装备刷属性(鼠标格子);
        }
        else
        {
            // 空装备格子 - 直接放置
            鼠标格子.装备物品 = dragItem;
            放置装备实例(鼠标格子); // 装备穿戴声音
            上装备刷属性(鼠标格子);
            // When the equipment slot was empty, the source reference is cleared only after the
            // item was handed to 鼠标格子.
            origGrid?.清空物品(orig);
            this.显示空();
        }

        // The target pops to 1.35 over 0.3 s, plays the place sound on completion, then eases back
        // to 1 over 0.3 s.
        鼠标格子.优化缩放动画(1.35f, 0.3f, () =>
        {
            声音.Instance.播放SE(声音.Instance.放置音效);
            鼠标格子.优化缩放动画(1f, 0.3f);
        });

        if (!筛选中刷新整个背包视图())
        {
            origGrid?.刷新物品(orig);
            鼠标格子.刷新物品();
        }

        层级.Instance.存档.保存游戏();
    }

    //上装备//////////////////////////
    public void 上装备刷属性(仓库格子 格子)
    {
        格子.刷新物品();
        var jsbase = 层级.Instance.单独角色属性框.对应角色;
        设置角色装备槽(jsbase, 格子.装备类型, 格子.装备物品 != null ? 格子.装备物品.GetComponent<EquipBase>() : null);
        jsbase.刷新被动和装备属性();
        try { 新手引导管理器.Instance?.穿戴装备完成(); } catch { }
    }

    //装备卸下到仓库/////////////////////////

    public void 卸载装备和刷新(仓库格子 格子)
    {
        格子.刷新物品();
        var jsbase = 层级.Instance.单独角色属性框.对应角色;
        清空角色装备槽(jsbase, 格子.装备类型);
        jsbase.刷新被动和装备属性();
    }

    /// <summary>
    /// Decision order: refuse a locked target while locked positions are fixed. An unlocked
    /// equipment piece of matching type (or an off-hand into a weapon slot) swaps through 装备to仓库_装备
    /// when the class allows it. An off-hand slot swaps with a weapon only for the five dual-wield
    /// classes. Anything else is merged or stored through 尝试放入库存. An empty target stores first and
    /// unequips only after a read-back.
    /// </summary>
    public void 装备进仓库()
    {
        if (鼠标格子 != null && 鼠标格子.被筛选隐藏)
        {
            return;
        }

        if (筛选全部格子拖拽被禁止())
        {
            return;
        }

        if (筛选全部拖拽交换被禁止())
        {
            return;
        }

        仓库格子 目标库存格 = 鼠标格子 != null ? 鼠标格子.获取当前操作格子() : null;
        int 目标仓库索引 = 鼠标格子 != null ? 鼠标格子.获取当前操作仓库索引() : GamePlay.Instance.当前选择仓库;
        // A page of 0 or below, or an unresolved filter source, aborts the drop.
        if (目标库存格 == null || 目标仓库索引 <= 0)
        {
            return;
        }

        bool 已完成存档刷新 = false;

        if (目标库存格.检测对应物品存在(目标仓库索引))
        {
            GameObject 仓库物品 = 目标库存格.获取对应物品(目标仓库索引);
            if (物品是否锁定(仓库物品) && 锁定物品固定位置中())
            {
                return;
            }
        }

        if (目标库存格.检测对应物品存在(目标仓库索引))
        {
            var 仓库道具 = 目标库存格.获取对应物品(目标仓库索引).GetComponent<EquipBase>();

            if (仓库道具 != null)
            {
                var 装备道具 = 装备物品.GetComponent<EquipBase>();

                // 类型完全匹配，或武器格子替换副手装备
                if (仓库道具.类型 == 装备类型 || (装备类型 == EquipBase.装备类型.武器 && 仓库道具.类型 == EquipBase.装备类型.副手))
                {
                    // A locked piece of matching type does not swap. It falls through to the
                    // checks below and can reach the merge-or-store branch.
                    if (!物品是否锁定(仓库道具.gameObject))
                    {
                        if (判断允许放置装备(仓库道具, 层级.Instance.单独角色属性框.对应角色))
                        {
                            装备to仓库_装备();
                        }
                        return;
                    }
                }

                if (装备类型 == EquipBase.装备类型.副手 && 仓库道具.类型 == EquipBase.装备类型.武器 && !物品是否锁定(仓库道具.gameObject))
                {
                    // 副手格子只能替换武器装备（如果角色职业支持双持武器）
                    var 角色 = 层级.Instance.单独角色属性框.对应角色;
                    var 职业 = 角色.角色职业;

                    // 支持双持武器的职业：刺客、暗影猎手、狂战士、忍者、战士
                    bool 支持双持武器 =
                        职业 == character.职业.刺客 ||
                        职业 == character.职业.暗影猎手 ||
                        职业 == character.职业.狂战士 ||
                        职业 == character.职业.忍者 ||
                        职业 == character.职业.战士;

                    if (支持双持武器 && 判断允许放置装备(仓库道具, 层级.Instance.单独角色属性框.对应角色))
                    {
                        // 执行替换逻辑
                        装备to仓库_装备();
                    }
                    return;
                }
                else
                {
                    // The selected page is validated before the target page transform is fetched.
                    GamePlay.Instance.验证当前选择仓库();
                    Transform 目标仓库 = GamePlay.Instance.安全获取仓库(目标仓库索引);
                    if (目标仓库 != null && 尝试放入库存(目标仓库, 装备物品, 目标仓库索引))
                    {
                        卸载装备和刷新(this);
                        this.显示空();
                        层级.Instance.存档.保存游戏();
                        已完成存档刷新 = true;
                    }
                }
            }
            else 
            {
                GamePlay.Instance.验证当前选择仓库();
                Transform 目标仓库 = GamePlay.Instance.安全获取仓库(目标仓库索引);
                if (目标仓库 != null && 尝试放入库存(目标仓库, 装备物品, 目标仓库索引))
                {
                    卸载装备和刷新(this);
                    this.显示空();
                    层级.Instance.存档.保存游戏();
                    已完成存档刷新 = true;
                }
            }
        }
        else
        {
            // 空格子：先放入，再清装备槽，避免装备物品意外吞装备
            GameObject 装备实例 = 装备物品;
            GamePlay.Instance.库存管理.存放到指定格子(目标库存格, 目标仓库索引, 装备实例, false);
            if (目标库存格.获取对应物品(目标仓库索引) != 装备实例)
            {
                UnityEngine.Debug.LogWarning($"[仓库格子] 装备进仓库失败：装备 {装备实例?.name} 未能放入目标仓库，中止操作避免吞装备。");
                return;
            }

            装备物品 = null;
            卸载装备和刷新(this);
            层级.Instance.存档.保存游戏();
            已完成存档刷新 = true;
        }

        // Slot redraws run only after a successful move and only when no full filter refresh
        // happened.
        if (已完成存档刷新 && !筛选中刷新整个背包视图())
        {
            刷新物品();
            目标库存格.刷新物品(目标仓库索引);
        }
    }


    //仓库到仓库    
    public void 仓库进仓库()
    {
        if (被筛选隐藏)
        {
            return;
        }

        if (鼠标格子 != null && 鼠标格子.被筛选隐藏)
        {
            return;
        }

        if (筛选全部格子拖拽被禁止())
        {
            return;
        }

        if (筛选全部拖拽交换被禁止())
        {
            return;
        }

        int orig = 获取当前操作仓库索引();
        仓库格子 origGrid = 获取当前操作格子();

        仓库格子 mouseGrid = 鼠标格子 != null ? 鼠标格子.获取当前操作格子() : null;
        int idx = 鼠标格子 != null ? 鼠标格子.获取当前操作仓库索引() : -1;

        if (origGrid == null || mouseGrid == null || orig <= 0 || idx <= 0)
        {
            return;
        }

        if (origGrid == mouseGrid && orig == idx)
        {
            return;
        }

        bool 已完成存档刷新 = false;

        // 原始格子中的物品
        GameObject origItem = origGrid.获取对应物品(orig);

        if (mouseGrid.检测对应物品存在(idx))
        {
            GameObject mouseItem = mouseGrid.获取对应物品(idx);
            // A swap exchanges references in both arrays, moves each object to the other slot's
            // hierarchy position, then calls 清除格子物品引用 for each item with its new owner slot and
            // page.
            if (origItem != null && mouseItem != null)
            {
                origGrid.储存物品引用(orig, mouseItem);
                mouseGrid.储存物品引用(idx, origItem);
                origGrid.同步物品层级到当前格子(mouseItem, orig);
                mouseGrid.同步物品层级到当前格子(origItem, idx);
                if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
                {
                    GamePlay.Instance.库存管理.清除格子物品引用(mouseItem, origGrid, orig);
                    GamePlay.Instance.库存管理.清除格子物品引用(origItem, mouseGrid, idx);
                }
                已完成存档刷新 = true;
            }
        }
        else
        {
            // 目标格子为空，直接移动物品
            var item = origGrid.获取对应物品(orig);
            if (item != null)
            {
                // 使用事务包装：先尝试放入目标
                GamePlay.Instance.库存管理.存放到指定格子(mouseGrid, idx, item, false, true);
                // 只有在确认放入成功后才清空原格子
                if (mouseGrid.检测对应物品存在(idx) && mouseGrid.获取对应物品(idx) == item)
                {
                    origGrid.清空物品(orig);
                    this.显示空(); // 清除当前格子的显示
                    已完成存档刷新 = true;
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"[仓库格子] 移动到空格子失败，物品保留在原位置: {item.name}");
                }
            }
        }

        if (已完成存档刷新)
        {
            层级.Instance.存档.保存游戏();
        }

        // Both slots are redrawn even when the move failed, so they reflect the real state.
        if (!筛选中刷新整个背包视图())
        {
            origGrid.刷新物品(orig);
            mouseGrid.刷新物品(idx);
        }
    }

    //装备到装备
    public void 装备进装备()
    {
        if (筛选全部拖拽交换被禁止())
        {
            return;
        }

        if (鼠标格子 == null || 鼠标格子 == this || 装备物品 == null)
        {
            return;
        }

        var jsbase = 层级.Instance.单独角色属性框.对应角色;
        EquipBase 当前装备 = 装备物品.GetComponent<EquipBase>();
        EquipBase 目标装备 = 鼠标格子.装备物品 != null ? 鼠标格子.装备物品.GetComponent<EquipBase>() : null;

        if (!鼠标格子.判断允许拖拽放入装备槽(当前装备, jsbase))
        {
            return;
        }

        if (鼠标格子.装备物品 != null && !判断允许拖拽放入装备槽(目标装备, jsbase))
        {
            return;
        }

        // 交换前先把两件装备脱离格子父级到临时容器，避免 RefreshItems 在中间态误归纳仓库。
        GameObject thisEquipment = 装备物品;
        GameObject otherEquipment = 鼠标格子.装备物品;
        Transform tempHolder = 获取或创建装备交换临时容器();
        if (tempHolder != null)
        {
            thisEquipment.transform.SetParent(tempHolder, false);
            if (otherEquipment != null)
            {
                otherEquipment.transform.SetParent(tempHolder, false);
            }
        }

        装备物品 = otherEquipment;
        鼠标格子.装备物品 = thisEquipment;

        if (装备物品 != null)
        {
            this.放置装备实例(this);
        }

        鼠标格子.放置装备实例(鼠标格子);

        // This slot's character entry gets the target piece (null when the target was empty), and
        // the target slot's entry gets the dragged piece.
        设置角色装备槽(jsbase, 装备类型, 目标装备);
        设置角色装备槽(jsbase, 鼠标格子.装备类型, 当前装备);
        jsbase.刷新被动和装备属性();
        try { 新手引导管理器.Instance?.穿戴装备完成(); } catch { }

        鼠标格子.优化缩放动画(1.35f, 0.3f, () =>
        {
            声音.Instance.播放SE(声音.Instance.放置音效);
            鼠标格子.优化缩放动画(1f, 0.3f);
        });

        刷新物品();
        鼠标格子.刷新物品();
        层级.Instance.存档.保存游戏();
    }

    //装备油仓库
    public void 装备to仓库_装备()
    {
        if (筛选全部拖拽交换被禁止())
        {
            return;
        }

        仓库格子 mouseGrid = 鼠标格子 != null ? 鼠标格子.获取当前操作格子() : null;
        int mouseIdx = 鼠标格子 != null ? 鼠标格子.获取当前操作仓库索引() : GamePlay.Instance.当前选择仓库;
        if (mouseGrid == null || mouseIdx <= 0)
        {
            return;
        }

        var 装备道具 = mouseGrid.获取对应物品(mouseIdx)?.GetComponent<EquipBase>();
        var jsbase = 层级.Instance.单独角色属性框.对应角色;
        
        // 检查角色是否可以装备该装备
        if (装备道具 != null && !判断允许放置装备(装备道具, jsbase))
        {
            return; // 角色不能装备该装备，禁止替换
        }

        // 保存当前拖拽的装备（从装备格子拖出来的）
        GameObject dragEquip = 装备物品;
        GameObject targetItem = mouseGrid.获取对应物品(mouseIdx);
        if (targetItem == null)
        {
            return;
        }

        // 直接清空目标仓库格子，存放装备后再还原引用
        mouseGrid.清空物品(mouseIdx);

        // If the worn piece cannot be stored, only the previous array reference is restored and
        // the swap is abandoned.
        if (!安全存放到指定格子(mouseGrid, mouseIdx, dragEquip, "装备→仓库（替换）"))
        {
            mouseGrid.储存物品引用(mouseIdx, targetItem);
            UnityEngine.Debug.LogWarning($"[仓库格子] 装备→仓库替换失败：旧装备 {dragEquip?.name} 无法放入目标仓库，已回滚避免吞装备。");
            return;
        }

        // 将仓库中的物品装备到角色槽位
        装备物品 = targetItem;
        this.卸载装备和刷新(this);

        // 应用装备穿戴音效和效果
        this.放置装备实例(this);
        上装备刷属性(this);

        if (!筛选中刷新整个背包视图())
        {
            mouseGrid.刷新物品(mouseIdx);
            this.刷新物品();
        }

        层级.Instance.存档.保存游戏();
    }

    #endregion

    //检测对应物品
    public bool 检测对应物品存在(int 仓库索引)
    {
        return 获取对应物品(仓库索引) != null;
    }

    // 放置到指定格子
    public void 储存物品(int index, GameObject wp)
    {
        // Defaults to honouring locks and not reordering.
        储存物品(index, wp, false, false);
    }

    /// <summary>
    /// Ignores null items, pages below 1 and missing page transforms. It refuses silently when a
    /// locked item occupies the slot while locked positions are fixed, unless 忽略锁定限制 is set.
    /// Storing the same object only cleans up duplicate references. Otherwise the old item just
    /// loses this slot's reference; it is not moved or destroyed.
    /// </summary>
    public void 储存物品(int index, GameObject wp, bool 允许排位, bool 忽略锁定限制 = false)
    {
        if (wp == null)
        {
            return;
        }

        if (index < 1)
        {
            return;
        }

        Transform target = GamePlay.Instance != null ? GamePlay.Instance.安全获取仓库(index) : null;
        if (target == null)
        {
            return;
        }

        GameObject 原有物品 = 获取对应物品(index);
        Transform 原父级 = wp.transform.parent;
        int 原序号 = wp.transform.GetSiblingIndex();

        if (原有物品 != null)
        {
            if (!忽略锁定限制 && 物品是否锁定(原有物品) && 锁定物品固定位置中())
            {
                return;
            }

            if (原有物品 == wp)
            {
                if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
                {
                    GamePlay.Instance.库存管理.清除格子物品引用(wp, this, index);
                }
                return;
            }
        }

        try
        {
            if (原有物品 != null)
            {
                清空物品(index);
            }

            if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
            {
                GamePlay.Instance.库存管理.清除格子物品引用(wp);
            }

            声音.Instance.播放SE(声音.Instance.放置音效);

            设置格子物品(index, wp);
            wp.transform.SetParent(target);
            // The item is placed at this slot's sibling index, capped at the page's child count.
            int targetIndex = Mathf.Min(transform.GetSiblingIndex(), target.childCount);
            wp.transform.SetSiblingIndex(targetIndex);
        }
        catch (Exception ex)
        {
            // Rollback undoes the array write, returns the item to its previous parent and
            // position, asks 库存管理 to rebuild its reference from the hierarchy, and restores the
            // displaced item's reference.
            UnityEngine.Debug.LogError($"[仓库格子] 储存物品失败，已执行回滚: index={index}, 物品={wp.name}, 异常={ex.Message}");
            if (获取对应物品(index) == wp)
            {
                清空物品(index);
            }

            if (wp != null && 原父级 != null)
            {
                wp.transform.SetParent(原父级);
                // The old position is clamped into the parent's current range, so index 9 under a
                // parent with 4 children becomes 3.
                int 安全序号 = Mathf.Clamp(原序号, 0, 原父级.childCount - 1);
                wp.transform.SetSiblingIndex(安全序号);
            }

            if (wp != null && GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
            {
                GamePlay.Instance.库存管理.尝试按层级恢复物品引用(wp);
            }

            if (原有物品 != null && 获取对应物品(index) == null)
            {
                储存物品引用(index, 原有物品);
            }
        }
    }

    public GameObject 获取对应物品(int 仓库索引)
    {
        if (对应物品数组 == null)
        {
            return null;
        }
        // Indices below 1 or past the array end return null instead of throwing.
        if (仓库索引 < 1 || 仓库索引 >= 对应物品数组.Length)
        {
            return null;
        }
        return 对应物品数组[仓库索引];
    }

    // 清空物品引用（从格子中移除物品）
    public void 清空物品(int 仓库索引)
    {
        清空格子物品(仓库索引);
    }

    // 消耗物品（减少指定物品的数量）
    public bool 消耗物品(int 仓库索引, int 消耗数量)
    {
        if (消耗数量 <= 0)
        {
            return false;
        }

        GameObject 当前物品 = 获取对应物品(仓库索引);
        if (当前物品 == null)
        {
            return false;
        }

        var 对应的物品 = 当前物品.GetComponent<Goodsbase>();
        if (对应的物品 == null)
        {
            return false;
        }

        if (对应的物品.数量 > 消耗数量)
        {
            对应的物品.数量 -= 消耗数量;
            刷新物品();
            return true;
        }
        else if (对应的物品.数量 == 消耗数量)
        {
            // The reference is cleared and the slot blanked before the object is destroyed.
            清空物品(仓库索引);
            显示空();
            if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
            {
                GamePlay.Instance.库存管理.安全销毁物品(当前物品);
            }
            else if (当前物品 != null)
            {
                UnityEngine.Object.Destroy(当前物品);
            }
            return true;
        }
        return false;
    }

    //尝试放入库存///////////////
    public bool 尝试放入库存(Transform kc, GameObject 物品, int index)
    {
        return GamePlay.Instance.库存管理.尝试合并或存放物品(物品, index);
    }

    private void 尝试Ctrl点击装备置入锻造台()
    {
        EquipBase 装备 = 获取属性栏装备();
        if (装备 == null)
        {
            return;
        }

        锻造台UI 锻造界面 = 获取锻造台();
        if (锻造界面 == null)
        {
            return;
        }
        // The frame check comes after the equipment and forge lookups, so an attempt that failed
        // earlier in the same frame does not block a later one.
        if (上次Ctrl快捷置入帧 == Time.frameCount)
        {
            return;
        }
        上次Ctrl快捷置入帧 = Time.frameCount;

        // The forge is opened and refreshed before the piece is placed, and 由属性面板装备槽进入 is set
        // afterwards.
        打开并刷新锻造界面用于装备快捷置入(锻造界面);
        锻造界面.置入指定装备(装备);
        锻造界面.由属性面板装备槽进入 = true;
        声音.Instance?.播放UI按钮();
    }

    // 属性面板里身上已穿戴的这一格装备
    private EquipBase 获取属性栏装备()
    {
        if (装备物品 == null)
        {
            return null;
        }
        return 装备物品.GetComponent<EquipBase>();
    }

    private 锻造台UI 获取锻造台()
    {
        if (层级.Instance == null || 层级.Instance.锻造UI == null)
        {
            return null;
        }
        return 层级.Instance.锻造UI.GetComponent<锻造台UI>();
    }

    /// <summary>
    /// Opens the forge, opens the bag if it is closed, hides the attribute panel, shows the small
    /// forge bag, then refreshes the forge.
    /// </summary>
    private void 打开并刷新锻造界面用于装备快捷置入(锻造台UI 锻造台)
    {
        if (层级.Instance == null || GamePlay.Instance == null || GamePlay.Instance.库存管理 == null || 锻造台 == null)
        {
            return;
        }

        if (层级.Instance.锻造UI != null)
        {
            层级.Instance.锻造UI.SetActive(true);
        }

        if (层级.Instance.背包 != null && !层级.Instance.背包.activeSelf)
        {
            GamePlay.Instance.Click_打开背包();
        }

        if (层级.Instance.单独角色属性框 != null)
        {
            层级.Instance.单独角色属性框.gameObject.SetActive(false);
        }

        GamePlay.Instance.库存管理.显示锻造小包();
        锻造台.刷新锻造台();
    }
    #region 可以放置装备的判定
    /// <summary>
    /// Checks the item against this slot's 装备类型. It passes the class check, then needs a same type,
    /// an off-hand going into a weapon slot, or a weapon going into an off-hand slot for one of the
    /// five dual-wield classes. A null item or character is rejected.
    /// </summary>
    private bool 判断允许拖拽放入装备槽(EquipBase 装备, character 角色)
    {
        if (装备 == null || 角色 == null || !判断允许放置装备(装备, 角色))
        {
            return false;
        }

        if (装备类型 == 装备.类型)
        {
            return true;
        }

        if (装备类型 == EquipBase.装备类型.武器 && 装备.类型 == EquipBase.装备类型.副手)
        {
            return true;
        }

        if (装备类型 == EquipBase.装备类型.副手 && 装备.类型 == EquipBase.装备类型.武器)
        {
            var 职业 = 角色.角色职业;
            return 职业 == character.职业.刺客
                || 职业 == character.职业.暗影猎手
                || 职业 == character.职业.狂战士
                || 职业 == character.职业.忍者
                || 职业 == character.职业.战士;
        }

        return false;
    }


    /// <summary>
    /// 判定某件装备是否允许穿戴
    /// 
    /// 使用场景：
    /// - 当物品放在背包/仓库栏，需要判断角色是否允许装备时使用
    /// 
    /// 判定逻辑：
    /// - 如果装备没有职业限制（限制职业数量 ≤ 0）：允许穿戴
    /// - 如果当前角色职业在限制列表中：允许穿戴
    /// - 否则：不允许穿戴
    /// </summary>
    /// <param name="zb">要检查的装备</param>
    /// <param name="角色">当前角色</param>
    /// <returns>true：允许穿戴；false：不允许穿戴</returns>
    public bool 判断允许放置装备(EquipBase zb, character 角色)
    {
        // 情况1：装备没有职业限制
        if (zb.限制职业.Count <= 0)
        {
            return true;  // 任何职业都可以穿
        }

        // 情况2：检查角色职业是否满足装备要求
        return zb.限制职业.Contains(角色.角色职业);
    }
    #endregion

    //放置装备的实例化。
    public void 放置装备实例(仓库格子 格)
    {
        声音.Instance.播放SE(声音.Instance.放置音效);
        var jsbase = 层级.Instance.单独角色属性框.对应角色;
        EquipBase 当前装备 = 格.装备物品 != null ? 格.装备物品.GetComponent<EquipBase>() : null;

        //生成的物体的父物体
        Transform tf = this.transform;
        //接下来就可以了，先检索出装备类型，根据不同的装备类型生成
        switch (格.装备类型)
        {
            case EquipBase.装备类型.头盔:
                tf = jsbase.装备层.头盔; break;
            case EquipBase.装备类型.副手:
                tf = jsbase.装备层.副手;
                break;
            case EquipBase.装备类型.裤子:
                tf = jsbase.装备层.裤子; break;
            case EquipBase.装备类型.武器:
                tf = jsbase.装备层.武器; break;
            case EquipBase.装备类型.衣服:
                tf = jsbase.装备层.衣服; break;
            case EquipBase.装备类型.饰品:
                tf = jsbase.装备层.饰品; break;
            case EquipBase.装备类型.鞋子:
                tf = jsbase.装备层.鞋子; break;
            case EquipBase.装备类型.手套:
                tf = jsbase.装备层.手套; break;
        }

        if (格.装备物品 == null)
        {
            return;
        }

        if (tf != this.transform)
        {
            清理装备层旧对象(tf, 格.装备物品);
        }

        格.装备物品.transform.SetParent(tf);
    }

    /// <summary>
    /// Writes only the array entry, without moving the object. A null item is ignored, so this
    /// cannot clear a slot.
    /// </summary>
    public void 储存物品引用(int index, GameObject wp)
    {
        if (wp == null)
        {
            return;
        }

        设置格子物品(index, wp);
    }

    /// <summary>
    /// Only ever grows the array. A null array gets length max(10, target + 1), and a length-10
    /// array asked for index 10 grows to 11.
    /// </summary>
    private void 确保数组容量(int 目标索引)
    {
        if (目标索引 < 1)
        {
            目标索引 = 1;
        }

        if (对应物品数组 == null)
        {
            对应物品数组 = new GameObject[Mathf.Max(10, 目标索引 + 1)];
            return;
        }

        if (对应物品数组.Length <= 目标索引)
        {
            Array.Resize(ref 对应物品数组, 目标索引 + 1);
        }
    }

    public void 设置仓库容量(int 最大索引)
    {
        确保数组容量(Mathf.Max(1, 最大索引));
    }

    private void 设置格子物品(int index, GameObject wp)
    {
        if (index < 1)
        {
            return;
        }
        确保数组容量(index);
        对应物品数组[index] = wp;
    }

    private void 清空格子物品(int index)
    {
        设置格子物品(index, null);
    }
    /// <summary>
    /// Rebuilds every page reference from the hierarchy, taking the child at this slot's sibling
    /// index on each page. This relies on page children being ordered like the slots; for slot 3 on
    /// a page with 2 children, that page's entry is cleared.
    /// </summary>
    public void 同步当前格子引用()
    {
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            return;
        }

        int 格子序号 = transform.GetSiblingIndex();
        int 最大仓库 = Mathf.Max(GamePlay.Instance.已解锁仓库, GamePlay.藏品仓库索引);
        if (最大仓库 < 1) return;
        设置仓库容量(最大仓库);

        for (int i = 1; i <= 最大仓库; i++)
        {
            Transform 目标仓库 = GamePlay.Instance.安全获取仓库(i);
            if (目标仓库 == null) continue;

            if (格子序号 < 目标仓库.childCount)
            {
                GameObject 物品 = 目标仓库.GetChild(格子序号)?.gameObject;
                设置格子物品(i, 物品);
            }
            else
            {
                清空格子物品(i);
            }
        }
    }

    /// <summary>
    /// An EquipBase lock flag takes precedence over a Goodsbase one; objects with neither count as
    /// unlocked.
    /// </summary>
    private bool 物品是否锁定(GameObject go)
    {
        if (go == null) return false;
        var 装备 = go.GetComponent<EquipBase>();
        if (装备 != null) return 装备.锁定装备;
        var 物品 = go.GetComponent<Goodsbase>();
        if (物品 != null) return 物品.锁定装备;
        return false;
    }

    private bool 锁定物品固定位置中()
    {
        // Locked items keep their positions whenever 整理时影响锁定物品位置 is false.
        return GamePlay.Instance != null && GamePlay.Instance.库存管理 != null && !GamePlay.Instance.库存管理.整理时影响锁定物品位置;
    }

    /// <summary>
    /// Unlisted types leave the character unchanged, but set bonuses are still recounted.
    /// </summary>
    private void 设置角色装备槽(character 角色, EquipBase.装备类型 类型, EquipBase 装备)
    {
        switch (类型)
        {
            case EquipBase.装备类型.武器: 角色.武器 = 装备; break;
            case EquipBase.装备类型.副手: 角色.副手 = 装备; break;
            case EquipBase.装备类型.头盔: 角色.头盔 = 装备; break;
            case EquipBase.装备类型.手套: 角色.手套 = 装备; break;
            case EquipBase.装备类型.裤子: 角色.裤子 = 装备; break;
            case EquipBase.装备类型.衣服: 角色.衣服 = 装备; break;
            case EquipBase.装备类型.鞋子: 角色.鞋子 = 装备; break;
            case EquipBase.装备类型.饰品: 角色.饰品 = 装备; break;
        }
        if (角色 != null && 角色.套装层 != null)
        {
            角色.套装层.统计套装();
        }
    }

    private void 清空角色装备槽(character 角色, EquipBase.装备类型 类型)
    {
        设置角色装备槽(角色, 类型, null);
    }

    /// <summary>
    /// Success means the target slot reads back the exact object after 存放到指定格子; anything else is
    /// logged and reported as false.
    /// </summary>
    private bool 安全存放到指定格子(仓库格子 目标格子, int 仓库索引, GameObject 物品, string 上下文)
    {
        if (目标格子 == null || 物品 == null || 仓库索引 < 1)
        {
            return false;
        }

        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            return false;
        }

        GamePlay.Instance.库存管理.存放到指定格子(目标格子, 仓库索引, 物品, false, true);
        bool 已存入 = 目标格子.获取对应物品(仓库索引) == 物品;
        if (!已存入)
        {
            UnityEngine.Debug.LogWarning($"[仓库格子] {上下文} 存放验证失败，物品可能丢失：{物品.name}");
        }
        return 已存入;
    }

    /// <summary>
    /// The inactive holder is looked up by name under the GamePlay root, or the 层级 root as a
    /// fallback, and created on first use. Later swaps reuse it.
    /// </summary>
    private Transform 获取或创建装备交换临时容器()
    {
        Transform root = GamePlay.Instance != null ? GamePlay.Instance.transform : (层级.Instance != null ? 层级.Instance.transform : null);
        if (root == null) return null;
        Transform holder = root.Find("__EquipSwapTemp");
        if (holder == null)
        {
            var go = new GameObject("__EquipSwapTemp");
            go.SetActive(false);
            holder = go.transform;
            holder.SetParent(root, false);
        }
        return holder;
    }

    /// <summary>
    /// Iterates backwards because children are reparented during the loop. Non-equipment children
    /// and the kept piece stay. Other pieces are offered back to storage; if that fails they go to
    /// the recovery holder, or are destroyed when no root exists.
    /// </summary>
    private void 清理装备层旧对象(Transform 层, GameObject 保留物品)
    {
        if (层 == null) return;

        for (int i = 层.childCount - 1; i >= 0; i--)
        {
            Transform child = 层.GetChild(i);
            if (保留物品 != null && child.gameObject == 保留物品) continue;
            if (child.GetComponent<EquipBase>() == null) continue;

            if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
            {
                bool 已归还仓库 = GamePlay.Instance.库存管理.尝试合并或存放物品(child.gameObject, null);
                if (!已归还仓库)
                {
                    UnityEngine.Debug.LogWarning($"[仓库格子] 装备层 {层.name} 发现未引用旧装备 {child.name}，归还仓库失败，已移至异常恢复容器。");
                    Transform 恢复容器 = 获取或创建异常恢复容器();
                    if (恢复容器 != null)
                    {
                        child.SetParent(恢复容器, false);
                    }
                    else
                    {
                        Destroy(child.gameObject);
                    }
                }
            }
            else
            {
                Transform 恢复容器 = 获取或创建异常恢复容器();
                if (恢复容器 != null)
                {
                    child.SetParent(恢复容器, false);
                }
                else
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }

    private Transform 获取或创建异常恢复容器()
    {
        Transform root = GamePlay.Instance != null ? GamePlay.Instance.transform : (层级.Instance != null ? 层级.Instance.transform : null);
        if (root == null) return null;

        Transform holder = root.Find("__EquipRecovery");
        if (holder == null)
        {
            var go = new GameObject("__EquipRecovery");
            go.SetActive(false);
            holder = go.transform;
            holder.SetParent(root, false);
        }
        return holder;
    }

    ///UI效果////////////////////////////////////////

    public void 绝对清空格子()
    {
        if (对应物品数组 != null)
            for (int i = 0; i < 对应物品数组.Length; i++) 对应物品数组[i] = null;
        this.显示空();
    }

    // UI动画管理
    private Tween 当前缩放动画;
    // 优化：直接传参控制不同状态
    // 浮动状态：传入 目标缩放=1.35f, 持续时间=0.3f, 回调=无
    // 静止状态：传入 目标缩放=1f, 持续时间=0.3f, 回调=无
    // 放置动画：完成后执行回调，回调内修改目标缩放和持续时间
    public void 优化缩放动画(float 目标缩放, float 持续时间, Action 完成回调 = null)
    {
        if (当前缩放动画 != null && 当前缩放动画.IsActive())
        {
            当前缩放动画.Kill();
        }

        RectTransform rt = GetComponent<RectTransform>();
        当前缩放动画 = rt.DOScale(目标缩放, 持续时间);

        if (完成回调 != null)
        {
            当前缩放动画.OnComplete(() => 完成回调.Invoke());
        }
    }

    /// <summary>
    /// OnEnable restores the scale to 1 after a tween is killed here.
    /// </summary>
    private void OnDisable()
    {
        if (当前缩放动画 != null && 当前缩放动画.IsActive())
        {
            当前缩放动画.Kill();
        }
    }

    public void 显示筛选临时物品(GameObject 物品)
    {
        显示筛选临时物品(物品, -1, -1);
    }

    /// <summary>
    /// A null item clears the slot. Page or slot indices of -1 mean unknown, so operations fall
    /// back to this slot and the current page.
    /// </summary>
    public void 显示筛选临时物品(GameObject 物品, int 仓库索引, int 格子索引)
    {
        if (物品 == null)
        {
            显示空();
            return;
        }

        正在显示筛选临时物品 = true;
        筛选临时物品 = 物品;
        筛选临时仓库索引 = 仓库索引;
        筛选临时格子索引 = 格子索引;
        被筛选隐藏 = false;
        显示指定物品(物品);
    }

    public void 清除筛选临时显示()
    {
        正在显示筛选临时物品 = false;
        筛选临时物品 = null;
        筛选临时仓库索引 = -1;
        筛选临时格子索引 = -1;
    }

    /// <summary>
    /// The temporary source page wins when it is above 0. Otherwise the current page is returned,
    /// or -1 without GamePlay.
    /// </summary>
    public int 获取当前操作仓库索引()
    {
        if (正在显示筛选临时物品 && 筛选临时仓库索引 > 0)
        {
            return 筛选临时仓库索引;
        }
        if (GamePlay.Instance == null)
        {
            return -1;
        }
        return GamePlay.Instance.当前选择仓库;
    }

    /// <summary>
    /// Returns this slot when there is no usable temporary source. Otherwise it tries the cached
    /// slot index, confirmed by object identity, then searches every real slot. Null means the
    /// source vanished, and callers then abort.
    /// </summary>
    private 仓库格子 解析筛选临时来源格子()
    {
        if (!正在显示筛选临时物品 || 筛选临时物品 == null || 筛选临时仓库索引 < 1)
        {
            return this;
        }

        var 背包 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
        if (背包 == null || 背包.背包容器 == null)
        {
            return null;
        }

        if (筛选临时格子索引 >= 0)
        {
            var 索引格子 = 背包.获取真实仓库格子(筛选临时格子索引);
            if (索引格子 != null && 索引格子.获取对应物品(筛选临时仓库索引) == 筛选临时物品)
            {
                return 索引格子;
            }
        }

        foreach (var 格子对象 in 背包.枚举真实仓库格子())
        {
            if (格子对象 == null) continue;
            if (格子对象.获取对应物品(筛选临时仓库索引) == 筛选临时物品)
            {
                return 格子对象;
            }
        }

        return null;
    }

    public 仓库格子 获取当前操作格子()
    {
        if (!正在显示筛选临时物品)
        {
            return this;
        }

        return 解析筛选临时来源格子();
    }

    /// <summary>
    /// Returns what the slot shows, which for a filter slot is the cached object even if it has
    /// since moved. 获取当前操作物品 instead re-reads the resolved source slot.
    /// </summary>
    public GameObject 获取当前显示物品()
    {
        if (!正在显示筛选临时物品)
        {
            return 获取对应物品(GamePlay.Instance.当前选择仓库);
        }
        return 筛选临时物品;
    }

    // 优化后获取当前操作物品
    public GameObject 获取当前操作物品()
    {
        var 格子 = 获取当前操作格子();
        var 仓库索引 = 获取当前操作仓库索引();
        if (格子 != null && 仓库索引 > 0)
        {
            return 格子.获取对应物品(仓库索引);
        }
        return null;
    }
}
