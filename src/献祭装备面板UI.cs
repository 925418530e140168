/*
 * Runs a panel that raises the level of the item placed in the forge (锻造台.置入装备) by consuming up to
 * 18 other items taken out of the inventory. Items enter the 祭品装备 list by drag, right click or
 * 自动放入, and each must pass 允许作为祭品. 退回祭品 sends them back to storage, and 刷新全部显示 shows the list in
 * the slot widgets by index. Click_献祭 sums a gain for each item, then a coroutine animates the
 * slots, scales the target's stats, raises its level, destroys the consumed items and saves. The
 * 献祭进行中 flag blocks the add, return and start actions while this runs. It is cleared by the
 * coroutine, OnDisable, 关闭面板 or a 15-second watchdog in Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 献祭装备面板UI : MonoBehaviour
{
    public 锻造台UI 锻造台;
    public 献祭装备格子 目标装备格子;
    public List<献祭装备格子> 祭品格子 = new List<献祭装备格子>();
    public Transform 祭品容器;
    public TextMeshProUGUI 预估提升文本;
    public GameObject 献祭提示框;
    public TextMeshProUGUI 献祭提示文本;
    public GameObject 低等级优先_勾;
    public GameObject 高等级优先_勾;
    public Button 低等级优先按钮;
    public Button 高等级优先按钮;
    public Image 低等级优先按钮背景;
    public Image 高等级优先按钮背景;
    public GameObject 仅限当前背包_勾;

    /// <summary>
    /// When set, 自动放入 scans only the currently selected storage page instead of pages 1 through
    /// 已解锁仓库.
    /// </summary>
    private bool 仅限当前背包 = false;
    /// <summary>
    /// Chooses the sort order 自动放入 uses for candidates. Items already placed are not re-sorted.
    /// </summary>
    private bool 高等级优先模式 = false;
    private bool 献祭进行中 = false;
    /// <summary>
    /// Every sacrifice tween is tagged with this id, so 清理DOTween动画 can kill all of them with one
    /// DOTween.Kill call.
    /// </summary>
    private const string 献祭动画ID = "献祭动画";
    /// <summary>
    /// Item i of this list is shown in 祭品格子[i]. Items are always appended at the end, so the next
    /// free slot index equals Count.
    /// </summary>
    private readonly List<EquipBase> 祭品装备 = new List<EquipBase>(最大祭品数量);
    private float 献祭开始时间 = 0f;
    private const float 献祭超时秒 = 15f;
    /// <summary>
    /// Unscaled time at which Update hides the tip box. 显示提示 sets it to now plus the duration.
    /// </summary>
    private float 隐藏提示时间 = 0f;
    /// <summary>
    /// Frame number of the last handled right click. A second call in the same frame is ignored.
    /// </summary>
    private int 上次右键处理帧 = -1;
    /// <summary>
    /// Caps both the item list (through 获取空位索引) and the number of slots taken from 祭品容器.
    /// </summary>
    private const int 最大祭品数量 = 18;
    private const string 品质不足提示Key = "献祭装备_品质不足提示";
    private const string 请先放入目标装备Key = "献祭装备_请先放入目标装备";
    private const string 背包空间不足Key = "献祭装备_背包空间不足";
    private const string 预估等效提升等级Key = "献祭装备_预估等效提升等级";
    private const string 超出警告Key = "超出警告";
    private const string 没有祭品Key = "献祭装备_没有祭品";
    private const string 献祭成功Key = "献祭装备_献祭成功";
    private const string 高等级限制Key = "高等级限制";
    /// <summary>
    /// Maps a substring found in a text object's name or current text to a localization key. Keys
    /// are tested as substrings, so "献祭" also matches any text containing "献祭装备", and the first
    /// entry the enumeration yields wins.
    /// </summary>
    private static readonly Dictionary<string, string> 静态文本本地化表 =
        new Dictionary<string, string>
        {
            { "献祭装备", "献祭装备_标题" },
            { "强化目标", "献祭装备_强化目标" },
            { "强化装备", "献祭装备_强化装备" },
            { "祭品", "献祭装备_祭品" },
            { "自动放入", "献祭装备_自动放入" },
            { "清空格子", "献祭装备_清空格子" },
            { "低等级优先", "献祭装备_低等级优先" },
            { "高等级优先", "献祭装备_高等级优先" },
            { "仅限当前背包", "献祭装备_仅限当前背包" },
            { "献祭", "献祭装备_执行献祭" },
            { "关闭", "通用_关闭" }
        };

    /// <summary>
    /// Per-frame cache for 获取献祭等级上限. It is read many times per refresh (once per stat in the
    /// preview), and each uncached read rescans scene layers and the save.
    /// </summary>
    private int _等级上限缓存;
    private int _等级上限缓存帧 = -1;

    private void Awake()
    {
        // Awake builds references and the slot list on first activation. OnEnable repeats the same
        // steps each time the panel is shown.
        自动绑定引用();
        刷新静态文本();
        初始化格子();
    }

    private void OnEnable()
    {
        // Rebinding and re-collecting slots on every enable means any change made in the hierarchy
        // while hidden is picked up, and then the target is re-read from the forge.
        自动绑定引用();
        刷新静态文本();
        初始化格子();
        同步目标装备();
        刷新全部显示();
    }

    private void OnDisable()
    {
        // The flag and hover state are reset directly here rather than relying on the coroutine's
        // finally. Items still in 祭品装备 stay in the list while the panel is disabled.
        献祭进行中 = false;
        StopAllCoroutines();
        清理DOTween动画();
        清理交互状态();
    }

    private void Update()
    {
        // Hides the tip once its unscaled expiry time passes, so it still times out while the game
        // is paused.
        if (献祭提示框 != null && 献祭提示框.activeSelf && Time.unscaledTime >= 隐藏提示时间)
        {
            献祭提示框.SetActive(false);
        }

        // Watchdog: if a sacrifice has run for more than 15 unscaled seconds, the flag is dropped
        // and every effect is torn down, so the panel cannot stay locked.
        if (献祭进行中 && Time.unscaledTime - 献祭开始时间 > 献祭超时秒)
        {
            Debug.LogWarning("[献祭装备] 献祭协程超时，自动重置状态");
            献祭进行中 = false;
            StopAllCoroutines();
            清理DOTween动画();
            清理交互状态();
            刷新全部显示();
        }

        // Polls the forge every frame. When its placed item changed, 同步目标装备 updates the target
        // slot and may send back items that no longer qualify.
        if (目标装备格子 != null && 锻造台 != null && 目标装备格子.装备 != 锻造台.置入装备)
        {
            同步目标装备();
        }
    }

    /// <summary>
    /// Fills only the references left empty in the inspector. The container is looked up by the
    /// child names "祭品容器" or "祭品项容器", and the preview text is the first text whose object name
    /// contains "预估".
    /// </summary>
    private void 自动绑定引用()
    {
        if (锻造台 == null && 层级.Instance != null && 层级.Instance.锻造UI != null)
        {
            锻造台 = 层级.Instance.锻造UI.GetComponent<锻造台UI>();
        }

        if (目标装备格子 == null)
        {
            // Takes the first slot, including inactive ones, whose 用途 is already set to 目标装备.
            目标装备格子 = GetComponentsInChildren<献祭装备格子>(true)
                .FirstOrDefault(x => x != null && x.用途 == 献祭装备格子.格子用途.目标装备);
        }

        if (祭品容器 == null)
        {
            Transform 容器 = transform.Find("祭品容器");
            if (容器 == null) 容器 = transform.Find("祭品项容器");
            if (容器 != null)
                祭品容器 = 容器;
        }

        if (预估提升文本 == null)
        {
            var texts = GetComponentsInChildren<TextMeshProUGUI>(true);
            预估提升文本 = texts.FirstOrDefault(t => t != null && t.name.Contains("预估"));
        }

        if (献祭提示框 != null && 献祭提示文本 == null)
        {
            献祭提示文本 = 献祭提示框.GetComponentInChildren<TextMeshProUGUI>(true);
        }
    }

    private void 刷新静态文本()
    {
        // Localizes every static label under the panel. The preview and tip texts are skipped
        // because their content is written at runtime.
        TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < texts.Length; i++)
        {
            TextMeshProUGUI text = texts[i];
            if (text == null || text == 预估提升文本 || text == 献祭提示文本)
                continue;

            string key = 获取静态文本Key(text);
            if (!string.IsNullOrEmpty(key))
            {
                text.text = 本地化(key);
            }
        }
    }

    private string 获取静态文本Key(TextMeshProUGUI text)
    {
        // Matching also looks at the current text. After one localization pass a label may only
        // still match through its object name.
        string name = text.name ?? string.Empty;
        string current = text.text ?? string.Empty;
        foreach (var pair in 静态文本本地化表)
        {
            if (name.Contains(pair.Key) || current.Contains(pair.Key))
            {
                return pair.Value;
            }
        }
        // An empty key makes the caller leave that label unchanged.
        return string.Empty;
    }

    /// <summary>
    /// Runs two passes. The first tags every slot under the panel as either the target or a
    /// sacrifice slot and points it at this panel; the last target candidate found becomes 目标装备格子.
    /// The second pass, when a container exists, replaces the sacrifice list with at most 18
    /// sacrifice slots from that container only.
    /// </summary>
    private void 初始化格子()
    {
        祭品格子.Clear();

        献祭装备格子[] 格子列表 = GetComponentsInChildren<献祭装备格子>(true);
        for (int i = 0; i < 格子列表.Length; i++)
        {
            献祭装备格子 格子 = 格子列表[i];
            if (格子 == null) continue;

            格子.面板 = this;

            if (格子 == 目标装备格子 || 格子.用途 == 献祭装备格子.格子用途.目标装备)
            {
                格子.用途 = 献祭装备格子.格子用途.目标装备;
                目标装备格子 = 格子;
            }
            else
            {
                格子.用途 = 献祭装备格子.格子用途.祭品;
                祭品格子.Add(格子);
            }
        }

        if (祭品容器 != null)
        {
            祭品格子 = 祭品容器.GetComponentsInChildren<献祭装备格子>(true)
                .Where(x => x != null && x.用途 == 献祭装备格子.格子用途.祭品)
                .Take(最大祭品数量)
                .ToList();
            foreach (var grid in 祭品格子)
                grid.面板 = this;
        }

        // Keeps 祭品装备.Count at or below 祭品格子.Count, which 刷新全部显示 relies on to give every listed
        // item a slot.
        while (祭品装备.Count > 祭品格子.Count)
        {
            祭品装备.RemoveAt(祭品装备.Count - 1);
        }
    }

    /// <summary>
    /// SetActive already triggers OnEnable on a hidden panel. The explicit sync and redraw cover
    /// the case where the panel was already active.
    /// </summary>
    public void 打开面板()
    {
        gameObject.SetActive(true);
        同步目标装备();
        刷新全部显示();
    }

    public void 关闭面板()
    {
        // finally makes sure the panel is hidden and its state reset even if returning throws.
        // Items that could not be stored because the inventory is full remain in 祭品装备.
        try
        {
            退回全部祭品();
        }
        finally
        {
            献祭进行中 = false;
            StopAllCoroutines();
            清理DOTween动画();
            清理交互状态();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Mirrors the forge's item into the target slot. When no sacrifice is running, it re-checks
    /// every listed item against that target.
    /// </summary>
    public void 同步目标装备()
    {
        EquipBase 目标 = 锻造台 != null ? 锻造台.置入装备 : null;
        if (目标装备格子 != null)
        {
            目标装备格子.设置装备(目标);
        }

        if (!献祭进行中)
        {
            for (int i = 祭品装备.Count - 1; i >= 0; i--)
            {
                // Duplicate and cap checks are off here: each item is already in the list, so the
                // Contains check would reject all of them. Iteration runs backward because 退回祭品
                // removes by index.
                if (!允许作为祭品(祭品装备[i], false, false))
                {
                    退回祭品(i);
                }
            }
        }

        刷新全部显示();
    }

    public bool 尝试放入拖拽装备(GameObject 物品, 仓库格子 来源格子)
    {
        if (献祭进行中)
        {
            return false;
        }

        EquipBase 装备 = 物品 != null ? 物品.GetComponent<EquipBase>() : null;
        // Validates with error display, including the cap check: once the items already placed
        // reach the level cap, further drops are refused.
        if (!允许作为祭品(装备, true))
        {
            return false;
        }

        // Returns -1 when 18 items are placed or every slot is filled.
        int index = 获取空位索引();
        if (index < 0)
        {
            return false;
        }

        祭品装备.Add(装备);
        if (来源格子 != null)
        {
            int 来源索引 = 来源格子.获取当前操作仓库索引();
            仓库格子 来源仓库格子 = 来源格子.获取当前操作格子();
            // Clears the source cell only when it still holds this exact object at that page. Page
            // numbers start at 1 here, as in 自动放入.
            if (来源仓库格子 != null && 来源索引 > 0 && 来源仓库格子.获取对应物品(来源索引) == 物品)
            {
                来源仓库格子.清空物品(来源索引);
                来源仓库格子.显示空();
            }
        }
        else if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
        {
            // With no source cell, the inventory is asked to drop any cell reference it keeps to
            // the object.
            GamePlay.Instance.库存管理.清除格子物品引用(物品);
        }

        刷新全部显示();
        保存并刷新背包();
        return true;
    }

    public void 右键点击献祭格子(献祭装备格子 格子)
    {
        if (献祭进行中)
        {
            return;
        }

        if (Time.frameCount == 上次右键处理帧)
        {
            return;
        }
        上次右键处理帧 = Time.frameCount;

        if (格子 == null)
        {
            return;
        }

        // A sacrifice slot is resolved by its item, not by slot index, and that item is sent back
        // to storage.
        if (格子.用途 == 献祭装备格子.格子用途.祭品)
        {
            EquipBase 装备 = 格子.装备;
            int index = 装备 != null ? 祭品装备.IndexOf(装备) : -1;
            if (index >= 0)
            {
                退回祭品(index);
            }
            return;
        }

        if (格子.用途 == 献祭装备格子.格子用途.目标装备 && 锻造台 != null)
        {
            // Removing the forge item leaves no target. Every listed item then fails 允许作为祭品, so
            // 同步目标装备 tries to return all of them.
            锻造台.click_移除置入();
            同步目标装备();
        }
    }

    public bool 右键快速放入(仓库格子 来源格子)
    {
        if (来源格子 == null)
        {
            return false;
        }

        GameObject 物品 = 来源格子.获取当前操作物品();
        return 尝试放入拖拽装备(物品, 来源格子);
    }

    public void 结束从献祭格子拖拽(献祭装备格子 来源格子)
    {
        if (献祭进行中)
        {
            return;
        }

        // Only a filled sacrifice slot can be dragged out.
        if (来源格子 == null || 来源格子.用途 != 献祭装备格子.格子用途.祭品 || 来源格子.装备 == null)
        {
            return;
        }

        if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null && GamePlay.Instance.库存管理.鼠标当前格子 != null)
        {
            仓库格子 目标格子 = GamePlay.Instance.库存管理.鼠标当前格子;
            int 当前索引 = GamePlay.Instance.当前选择仓库;
            // Dropping on an empty storage cell of the current page puts the item exactly there.
            // Any other drop falls through to 退回祭品, which picks a storage spot itself.
            if (目标格子.位置 == 仓库格子.存放位置.仓库 && !目标格子.检测对应物品存在(当前索引))
            {
                EquipBase 装备 = 来源格子.装备;
                祭品装备.Remove(装备);
                GamePlay.Instance.库存管理.存放到指定格子(目标格子, 当前索引, 装备.gameObject, false);
                刷新全部显示();
                保存并刷新背包();
                return;
            }
        }

        // Slot index equals list index because 刷新全部显示 fills slots in list order.
        退回祭品(祭品格子.IndexOf(来源格子));
    }

    public void Click_自动放入()
    {
        自动放入();
    }

    public void Click_低等级优先()
    {
        高等级优先模式 = false;
        if (低等级优先_勾 != null) 低等级优先_勾.SetActive(true);
        if (高等级优先_勾 != null) 高等级优先_勾.SetActive(false);
        // Re-applies the checkmarks from the flag. The mode only affects the next 自动放入 run.
        刷新优先按钮视觉();
    }

    public void Click_高等级优先()
    {
        高等级优先模式 = true;
        if (低等级优先_勾 != null) 低等级优先_勾.SetActive(false);
        if (高等级优先_勾 != null) 高等级优先_勾.SetActive(true);
        刷新优先按钮视觉();
    }

    public void Click_仅限当前背包()
    {
        // Toggles page scope for later 自动放入 runs. Items already placed stay.
        仅限当前背包 = !仅限当前背包;
        if (仅限当前背包_勾 != null)
        {
            仅限当前背包_勾.SetActive(仅限当前背包);
        }
    }

    public void Click_清空格子()
    {
        if (献祭进行中) return;
        声音.Instance?.播放UI按钮();
        退回全部祭品();
    }

    public void Click_关闭()
    {
        声音.Instance?.播放UI按钮();
        关闭面板();
    }

    public void Click_献祭()
    {
        声音.Instance?.播放UI按钮();
        if (献祭进行中)
        {
            return;
        }

        // Checks run in order: target present, at least one item, target below the level cap, and
        // a positive total gain.
        EquipBase 目标 = 目标装备;
        if (目标 == null)
        {
            显示提示Key(请先放入目标装备Key);
            return;
        }
        if (祭品装备.Count == 0)
        {
            显示提示Key(没有祭品Key);
            return;
        }
        if (目标.等级 >= 获取献祭等级上限())
        {
            显示提示Key(高等级限制Key);
            return;
        }

        // Uses the unclamped sum. The coroutine clamps the final level to the cap, so gain beyond
        // the cap is lost.
        int 等效等级 = 祭品装备.Sum(e => 计算单件提升等级(目标, e));
        // Each non-null item adds at least 1, so this branch is reached only when every entry is
        // null.
        if (等效等级 <= 0)
        {
            显示提示Key(没有祭品Key);
            return;
        }

        献祭进行中 = true;
        献祭开始时间 = Time.unscaledTime;
        StartCoroutine(献祭仪式协程(目标, 等效等级));
    }

    /// <summary>
    /// The wrapper's finally clears the flag and hover state once the inner routine ends. The inner
    /// routine itself never resets them.
    /// </summary>
    private System.Collections.IEnumerator 献祭仪式协程(EquipBase 目标, int 等效等级)
    {
        try
        {
            yield return StartCoroutine(献祭仪式协程内部(目标, 等效等级));
        }
        finally
        {
            献祭进行中 = false;
            清理交互状态();
        }
    }

    private System.Collections.IEnumerator 献祭仪式协程内部(EquipBase 目标, int 等效等级)
    {
        int 原等级 = 目标.等级;
        // Example: level 200 with a gain of 8 and a cap of 240 gives 208; a gain of 60 would be
        // clamped to 240.
        int 新等级 = Mathf.Clamp(原等级 + 等效等级, 1, 获取献祭等级上限());
        Vector3 目标位置 = 目标装备格子 != null
            ? 目标装备格子.GetComponent<RectTransform>().position
            : Vector3.zero;

        // Collects the slots holding listed items, in slot order, before any slot is cleared,
        // because clearing sets each slot's item to null.
        var 有祭品的格子 = 祭品格子
            .Where(g => g != null && g.装备 != null && 祭品装备.Contains(g.装备))
            .ToArray();
        int 总数 = 有祭品的格子.Length;

        for (int i = 0; i < 总数; i++)
        {
            var 格子 = 有祭品的格子[i];
            if (格子 == null) continue;
            RectTransform 格子rt = 格子.GetComponent<RectTransform>();
            if (格子rt == null) continue;

            GameObject 幻影 = 创建格子幻影(格子, 格子rt);
            int 品质 = 格子.装备 != null ? 格子.装备.品质 : 0;
            // Quality is read before clearing so the burst uses the item's color. The slot empties
            // visually while the item is still in the list.
            格子.清空();

            RectTransform 幻影rt = 幻影.GetComponent<RectTransform>();
            播放献祭爆发(格子rt.position, 品质);

            // The flight uses unscaled time (SetUpdate(true)) so it plays during a pause. It pops
            // up, then shrinks while moving to the target's position over 0.35 s.
            Sequence 飞行 = DOTween.Sequence()
                .SetId(献祭动画ID).SetUpdate(true)
                .AppendInterval(0.08f)
                .Append(幻影rt.DOScale(1.3f, 0.1f).SetEase(Ease.OutQuad))
                .Append(幻影rt.DOScale(0.15f, 0.35f).SetEase(Ease.InBack))
                .Join(幻影rt.DOMove(目标位置, 0.35f).SetEase(Ease.InCubic));

            CanvasGroup cg = 幻影.GetComponent<CanvasGroup>();
            if (cg != null)
                飞行.Join(cg.DOFade(0.3f, 0.3f).SetDelay(0.15f));

            飞行.OnComplete(() =>
            {
                Destroy(幻影);
            });

            播放拖尾(幻影, 目标位置);

            // Starts the next flight every 0.1 s. After the last one it waits for that flight to
            // finish before the stats change.
            if (i < 总数 - 1)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }
            else
            {
                yield return 飞行.WaitForCompletion();
            }
        }

        // For each scalable stat the target has, the ratio compares the top of the stat range at
        // the new level with the one at the old level. Example: a range top of 50 at the old level
        // and 80 at the new gives 1.6, so 防御 30 becomes 48. Max against the base keeps the ratio
        // at or above 1, and ratios of exactly 1 are skipped.
        foreach (EquipBase.属性类型 属性 in Enum.GetValues(typeof(EquipBase.属性类型)))
        {
            if (是否献祭排除属性(属性) || !属性已有值(目标, 属性)) continue;
            var 当前范围 = 目标.获取属性科学范围(属性);
            float 基础范围 = Mathf.Max(0.0001f, 当前范围.Item2);
            float 比例;
            // 等级 is changed only to query the range, and finally restores it. This way each stat
            // is compared against the old level, and the level is committed once after the loop.
            try { 目标.等级 = 新等级; var 新范围 = 目标.获取属性科学范围(属性); 比例 = Mathf.Max(基础范围, 新范围.Item2) / 基础范围; }
            finally { 目标.等级 = 原等级; }
            if (比例 <= 1f) continue;
            应用属性缩放(目标, 属性, 比例);
        }
        目标.等级 = 新等级;

        // Consumed items are destroyed and the list cleared. The redraw below then shows empty
        // slots, and the save records the raised target.
        for (int i = 祭品装备.Count - 1; i >= 0; i--)
        {
            EquipBase 装备 = 祭品装备[i];
            if (装备 != null && 装备.gameObject != null) Destroy(装备.gameObject);
        }
        祭品装备.Clear();

        // Rebuilds the target's description so it shows the new level and stats.
        目标.生成描述(true);
        刷新全部显示();
        保存并刷新背包();

        if (目标装备格子 != null)
        {
            RectTransform 目标rt = 目标装备格子.GetComponent<RectTransform>();
            if (目标rt != null)
            {
                播放献祭爆发(目标rt.position, 目标.品质);

                yield return new WaitForSecondsRealtime(0.15f);

                Sequence 弹跳 = DOTween.Sequence()
                    .SetId(献祭动画ID).SetUpdate(true)
                    .Append(目标rt.DOScale(1.5f, 0.12f).SetEase(Ease.OutQuad))
                    .Append(目标rt.DOScale(0.9f, 0.08f).SetEase(Ease.InQuad))
                    .Append(目标rt.DOScale(1.1f, 0.1f).SetEase(Ease.OutQuad))
                    .Append(目标rt.DOScale(1f, 0.15f).SetEase(Ease.OutBack));

                yield return 弹跳.WaitForCompletion();
            }
        }
    }

    private GameObject 创建格子幻影(献祭装备格子 格子, RectTransform 格子rt)
    {
        GameObject 幻影 = new GameObject("献祭幻影");
        // Effects are parented to the panel so 清理DOTween动画 can find leftovers by name among its
        // direct children.
        幻影.transform.SetParent(transform, false);
        幻影.transform.position = 格子rt.position;
        幻影.transform.localScale = 格子rt.localScale;

        RectTransform 幻影rt = 幻影.AddComponent<RectTransform>();
        幻影rt.sizeDelta = 格子rt.rect.size;

        // The CanvasGroup lets the flight sequence fade the ghost. raycastTarget is off so the
        // ghost never blocks pointer input.
        幻影.AddComponent<CanvasGroup>();
        Image 幻影图 = 幻影.AddComponent<Image>();
        if (格子.icon != null && 格子.icon.sprite != null)
        {
            幻影图.sprite = 格子.icon.sprite;
            幻影图.color = 格子.icon.color;
        }
        幻影图.raycastTarget = false;

        return 幻影;
    }

    private void 播放献祭爆发(Vector3 位置, int 品质)
    {
        Color 主色 = 锻造提示工具.获取品质背景颜色(品质);
        Color 亮色 = Color.Lerp(主色, Color.white, 0.5f);

        // Six dots spaced 60 degrees apart, each jittered by up to 15 degrees, plus one ring, all
        // tinted halfway between the quality color and white.
        for (int i = 0; i < 6; i++)
        {
            float 偏移 = UnityEngine.Random.Range(-15f, 15f);
            float 角度 = 60f * i + 偏移;
            Vector2 方向 = UnityEngine.Quaternion.Euler(0, 0, 角度) * Vector2.right;
            CreateBurstDot(位置, 方向, 主色, 亮色);
        }

        CreateFlashRing(位置, 亮色);
    }

    private void CreateBurstDot(Vector3 中心, Vector2 方向, Color 主色, Color 亮色)
    {
        GameObject dot = new GameObject("爆发点");
        dot.transform.SetParent(transform, false);
        dot.transform.position = 中心;
        RectTransform rt = dot.AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(10f, 10f);
        Image img = dot.AddComponent<Image>();
        img.color = 亮色;
        img.raycastTarget = false;

        Vector3 目标 = 中心 + (Vector3)(方向 * UnityEngine.Random.Range(30f, 60f));

        // This sequence runs on scaled time, unlike the flight, so it freezes when Time.timeScale
        // is 0.
        Sequence seq = DOTween.Sequence()
            .SetId(献祭动画ID)
            .Append(rt.DOMove(目标, 0.35f).SetEase(Ease.OutCubic))
            .Join(rt.DOScale(0.1f, 0.35f).SetEase(Ease.InQuad))
            .Join(img.DOFade(0f, 0.3f));
        seq.OnComplete(() => Destroy(dot));
    }

    private void CreateFlashRing(Vector3 位置, Color 颜色)
    {
        GameObject ring = new GameObject("闪光环");
        ring.transform.SetParent(transform, false);
        ring.transform.position = 位置;
        RectTransform rt = ring.AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(20f, 20f);
        Image img = ring.AddComponent<Image>();
        img.color = new Color(颜色.r, 颜色.g, 颜色.b, 0.9f);
        img.raycastTarget = false;

        Sequence seq = DOTween.Sequence()
            .SetId(献祭动画ID)
            .Append(rt.DOScale(3.5f, 0.25f).SetEase(Ease.OutQuad))
            .Join(img.DOFade(0f, 0.25f));
        seq.OnComplete(() => Destroy(ring));
    }

    private void 播放拖尾(GameObject 幻影, Vector3 目标位置)
    {
        Transform 幻影t = 幻影.transform;
        // Tweens a dummy float from 0 to 1 over 0.35 s, the flight's move length, only to get a
        // callback on each update. Each update spawns a fading trail dot at the ghost's current
        // position.
        DOTween.To(() => 0f, _ =>
        {
            GameObject trail = new GameObject("拖尾");
            trail.transform.SetParent(transform, false);
            trail.transform.position = 幻影t.position;
            RectTransform rt = trail.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(8f, 8f);
            Image img = trail.AddComponent<Image>();
            img.color = new Color(1f, 0.9f, 0.5f, 0.6f);
            img.raycastTarget = false;
            Sequence seq = DOTween.Sequence().SetId(献祭动画ID)
                .Append(rt.DOScale(0.05f, 0.2f))
                .Join(img.DOFade(0f, 0.2f));
            seq.OnComplete(() => Destroy(trail));
        }, 1f, 0.35f).SetEase(Ease.Linear).SetId(献祭动画ID);
    }

    /// <summary>
    /// Integer stats are scaled and rounded, so 防御 7 with ratio 1.3 becomes 9 (9.1 rounded). 移动速度
    /// is scaled as a float, and 冷却缩减 is capped at 0.15. Stats without a case stay unchanged.
    /// </summary>
    private void 应用属性缩放(EquipBase 装备, EquipBase.属性类型 属性, float 比例)
    {
        switch (属性)
        {
            case EquipBase.属性类型.物理伤害:
                装备.最小物理伤害 = Mathf.RoundToInt(装备.最小物理伤害 * 比例);
                装备.最大物理伤害 = Mathf.RoundToInt(装备.最大物理伤害 * 比例);
                break;
            case EquipBase.属性类型.魔法伤害:
                装备.最小魔法伤害 = Mathf.RoundToInt(装备.最小魔法伤害 * 比例);
                装备.最大魔法伤害 = Mathf.RoundToInt(装备.最大魔法伤害 * 比例);
                break;
            case EquipBase.属性类型.防御:
                装备.防御 = Mathf.RoundToInt(装备.防御 * 比例);
                break;
            case EquipBase.属性类型.移动速度:
                装备.移动速度 *= 比例;
                break;
            case EquipBase.属性类型.冷却缩减:
                装备.冷却缩减 = Mathf.Min(装备.冷却缩减 * 比例, 0.15f);
                break;
            case EquipBase.属性类型.火焰掌握:
                装备.火焰掌握 = Mathf.RoundToInt(装备.火焰掌握 * 比例);
                break;
            case EquipBase.属性类型.冰霜掌握:
                装备.冰霜掌握 = Mathf.RoundToInt(装备.冰霜掌握 * 比例);
                break;
            case EquipBase.属性类型.神圣掌握:
                装备.神圣掌握 = Mathf.RoundToInt(装备.神圣掌握 * 比例);
                break;
            case EquipBase.属性类型.黑暗掌握:
                装备.黑暗掌握 = Mathf.RoundToInt(装备.黑暗掌握 * 比例);
                break;
            case EquipBase.属性类型.雷电掌握:
                装备.雷电掌握 = Mathf.RoundToInt(装备.雷电掌握 * 比例);
                break;
            case EquipBase.属性类型.毒掌握:
                装备.毒掌握 = Mathf.RoundToInt(装备.毒掌握 * 比例);
                break;
            case EquipBase.属性类型.宠物掌握:
                装备.宠物掌握 = Mathf.RoundToInt(装备.宠物掌握 * 比例);
                break;
            case EquipBase.属性类型.吸血:
                装备.吸血 = Mathf.RoundToInt(装备.吸血 * 比例);
                break;
            case EquipBase.属性类型.反弹伤害:
                装备.反弹伤害 = Mathf.RoundToInt(装备.反弹伤害 * 比例);
                break;
            case EquipBase.属性类型.hp:
                装备.hp = Mathf.RoundToInt(装备.hp * 比例);
                break;
            case EquipBase.属性类型.mp:
                装备.mp = Mathf.RoundToInt(装备.mp * 比例);
                break;
        }
    }

    public void 自动放入()
    {
        if (献祭进行中)
        {
            return;
        }

        if (目标装备 == null)
        {
            显示提示Key(请先放入目标装备Key);
            return;
        }

        // Collects candidates across the chosen pages and every storage cell, sorts them by level,
        // then moves them in until the slots run out.
        List<(仓库格子 格子, int 索引, EquipBase 装备)> 可用列表 =
            new List<(仓库格子, int, EquipBase)>();

        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null)
        {
            return;
        }

        bool 限当前 = 仅限当前背包;
        // Pages are numbered from 1. With the restriction on, the range is just the selected page.
        int 从 = 限当前 ? GamePlay.Instance.当前选择仓库 : 1;
        int 到 = 限当前 ? GamePlay.Instance.当前选择仓库 : GamePlay.Instance.已解锁仓库;
        仓库格子[] 全部格子 = GamePlay.Instance.库存管理.背包容器 != null
            ? GamePlay.Instance.库存管理.背包容器.GetComponentsInChildren<仓库格子>(true)
            : Array.Empty<仓库格子>();
        for (int 索引 = 从; 索引 <= 到; 索引++)
        {
            foreach (仓库格子 格子 in 全部格子)
            {
                if (格子 == null)
                {
                    continue;
                }

                GameObject 物品 = 格子.获取对应物品(索引);
                EquipBase 装备 = 物品 != null ? 物品.GetComponent<EquipBase>() : null;
                // No error display here, so ineligible items are skipped silently. The duplicate
                // and cap checks still apply.
                if (!允许作为祭品(装备, false))
                {
                    continue;
                }

                可用列表.Add((格子, 索引, 装备));
            }
        }

        bool 高等级优先 = 高等级优先模式;
        // List.Sort is not stable, so items of equal level come in no fixed order.
        可用列表.Sort((a, b) =>
            高等级优先
                ? b.装备.等级.CompareTo(a.装备.等级)
                : a.装备.等级.CompareTo(b.装备.等级));

        foreach (var (格子, 索引, 装备) in 可用列表)
        {
            if (获取空位索引() < 0)
            {
                break;
            }

            // Re-checked for each item because every addition raises the summed gain. Once it
            // reaches the level cap, the remaining candidates are rejected.
            if (!允许作为祭品(装备, false))
            {
                continue;
            }

            祭品装备.Add(装备);
            格子.清空物品(索引);
            // Only cells of the visible page are redrawn. Other pages are updated in data only.
            if (索引 == GamePlay.Instance.当前选择仓库)
            {
                格子.显示空();
            }
        }

        刷新全部显示();
        保存并刷新背包();
    }

    /// <summary>
    /// Read live from the forge on every access, so it is never stale.
    /// </summary>
    private EquipBase 目标装备
    {
        get
        {
            return 锻造台 != null ? 锻造台.置入装备 : null;
        }
    }

    public bool 存在目标装备()
    {
        return 目标装备 != null;
    }

    public bool 是否献祭进行中()
    {
        return 献祭进行中;
    }

    /// <summary>
    /// The cap is twice the highest mercenary level, clamped to 1..5000, or 5000 when no level is
    /// found. Example: highest 120 gives 240; any reborn character counts as 5000, so the cap
    /// becomes 5000.
    /// </summary>
    private int 获取献祭等级上限()
    {
        int 帧 = Time.frameCount;
        // The result is always at least 1, so the >0 test only rules out the initial empty cache.
        if (_等级上限缓存帧 == 帧 && _等级上限缓存 > 0)
            return _等级上限缓存;

        int 最高佣兵等级 = 获取最高佣兵等级();
        int 返回值 = 最高佣兵等级 > 0
            ? Mathf.Clamp(Mathf.FloorToInt(最高佣兵等级 * 2f), 1, 5000)
            : 5000;

        if (最高佣兵等级 <= 0)
            Debug.LogWarning("[献祭装备] 获取最高佣兵等级返回0，可能层级未就绪或存档未加载，使用最大装备等级作为兜底上限。");

        _等级上限缓存 = 返回值;
        _等级上限缓存帧 = 帧;
        return 返回值;
    }

    /// <summary>
    /// Takes the maximum over three scene layers and two save lists. It returns 0 when 层级 is
    /// missing or nothing is found.
    /// </summary>
    private int 获取最高佣兵等级()
    {
        int 最高 = 0;
        if (层级.Instance != null)
        {
            最高 = 扫描层级最高等级(层级.Instance.玩家层, 最高);
            最高 = 扫描层级最高等级(层级.Instance.待战区, 最高);
            最高 = 扫描层级最高等级(层级.Instance.复活区, 最高);
            var 存档 = 层级.Instance.存档 != null ? 层级.Instance.存档.获取当前玩家存档类() : null;
            if (存档 != null)
            {
                最高 = 扫描存档角色最高等级(存档.玩家区, 最高);
                最高 = 扫描存档角色最高等级(存档.待战区, 最高);
            }
        }
        return 最高;
    }

    private int 扫描层级最高等级(Transform 层, int 当前最高)
    {
        if (层 == null) return 当前最高;
        for (int i = 0; i < 层.childCount; i++)
        {
            character ch = 层.GetChild(i).GetComponent<character>();
            if (ch == null) continue;
            // Only direct children of the layer are checked. A character with any rebirth counts
            // as level 5000.
            int 实际等级 = ch.转生次数 > 0 ? 5000 : ch.level;
            当前最高 = Mathf.Max(当前最高, 实际等级);
        }
        return 当前最高;
    }

    private int 扫描存档角色最高等级(List<角色存档> 列表, int 当前最高)
    {
        if (列表 == null) return 当前最高;
        for (int i = 0; i < 列表.Count; i++)
        {
            角色存档 存档 = 列表[i];
            if (存档 == null) continue;
            int 实际等级 = 存档.转生次数 > 0 ? 5000 : 存档.level;
            当前最高 = Mathf.Max(当前最高, 实际等级);
        }
        return 当前最高;
    }

    /// <summary>
    /// With no target it reports the cap as reached.
    /// </summary>
    private bool 已达到献祭等级上限()
    {
        EquipBase 目标 = 目标装备;
        if (目标 == null)
        {
            return true;
        }

        return 目标.等级 >= 获取献祭等级上限();
    }

    private bool 允许作为祭品(EquipBase 装备, bool 显示错误)
    {
        return 允许作为祭品(装备, 显示错误, true);
    }

    /// <summary>
    /// Rejects null, a missing target, the target itself, duplicates, locked items, adding once the
    /// cap is reached, and items below the target in quality or level. Only the last two rules show
    /// a tip, and only when 显示错误 is set.
    /// </summary>
    private bool 允许作为祭品(EquipBase 装备, bool 显示错误, bool 检查重复和放入上限)
    {
        EquipBase 目标 = 目标装备;
        if (装备 == null || 目标 == null || 装备 == 目标)
        {
            return false;
        }

        if (检查重复和放入上限 && 祭品装备.Contains(装备))
        {
            return false;
        }

        if (装备.锁定装备)
        {
            return false;
        }

        if (检查重复和放入上限 && 当前祭品已足够达到献祭上限())
        {
            if (显示错误)
            {
                显示提示Key(高等级限制Key);
            }
            return false;
        }

        if (装备.品质 < 目标.品质 || 装备.等级 < 目标.等级)
        {
            if (显示错误)
            {
                显示提示Key(品质不足提示Key);
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Example: target 200, cap 240 and placed items summing to 40 gives 240, so it counts as full
    /// and no more items are accepted.
    /// </summary>
    private bool 当前祭品已足够达到献祭上限()
    {
        EquipBase 目标 = 目标装备;
        if (目标 == null)
        {
            return true;
        }

        if (目标.等级 >= 获取献祭等级上限())
        {
            return true;
        }

        int 当前等效 = 祭品装备.Sum(e => 计算单件提升等级(目标, e));
        return 目标.等级 + 当前等效 >= 获取献祭等级上限();
    }

    private int 获取空位索引()
    {
        // The next free index is simply the count, because items are packed from slot 0.
        if (祭品装备.Count >= 最大祭品数量 || 祭品装备.Count >= 祭品格子.Count)
        {
            return -1;
        }
        return 祭品装备.Count;
    }

    private void 退回祭品(int index)
    {
        // Out-of-range indices are ignored, so the -1 from a failed IndexOf does nothing.
        if (index < 0 || index >= 祭品装备.Count)
            return;

        EquipBase 装备 = 祭品装备[index];
        if (装备 != null && GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
        {
            // If storage is full, the item stays listed and a tip is shown. Without an inventory
            // manager, the item is taken off the list without being stored.
            if (!GamePlay.Instance.库存管理.尝试合并或存放物品(装备.gameObject))
            {
                显示提示Key(背包空间不足Key);
                return;
            }
        }

        祭品装备.RemoveAt(index);
        刷新全部显示();
        保存并刷新背包();
    }

    private void 退回全部祭品()
    {
        // Backward iteration keeps the remaining indices valid. Items that cannot be stored stay
        // in the list.
        for (int i = 祭品装备.Count - 1; i >= 0; i--)
        {
            退回祭品(i);
        }
    }

    private void 刷新全部显示()
    {
        if (目标装备格子 != null)
        {
            目标装备格子.设置装备(目标装备);
        }

        // Slots past the item count are cleared with null.
        for (int i = 0; i < 祭品格子.Count; i++)
        {
            祭品格子[i].设置装备(i < 祭品装备.Count ? 祭品装备[i] : null);
        }

        刷新预估提升();

        if (仅限当前背包_勾 != null)
        {
            仅限当前背包_勾.SetActive(仅限当前背包);
        }
    }

    private void 刷新预估提升()
    {
        if (预估提升文本 == null)
        {
            return;
        }

        EquipBase 目标 = 目标装备;
        if (目标 == null || 祭品装备.Count == 0)
        {
            预估提升文本.text = string.Empty;
            return;
        }

        int 等效等级 = 祭品装备.Sum(e => 计算单件提升等级(目标, e));
        var lines = new List<string>();
        // Line one is the total gain, line two a warning when the target's level plus the gain
        // exceeds the cap, then one line per stat increase.
        lines.Add(string.Format(本地化(预估等效提升等级Key), 等效等级));

        if (目标.等级 + 等效等级 > 获取献祭等级上限())
        {
            lines.Add(本地化(超出警告Key));
        }
        追加属性预估(lines, 目标, 等效等级);

        预估提升文本.text = string.Join("\n", lines);
    }

    private int 计算单件提升等级(EquipBase 目标, EquipBase 祭品)
    {
        if (目标 == null || 祭品 == null)
        {
            return 0;
        }

        // The base gain is 5, scaled by three factors. InverseLerp clamps, so the first factor is
        // 0.2 up to level 100 and rises to 1.0 at level 4000.
        float 低级奖励 = Mathf.Lerp(0.2f, 1.0f, Mathf.InverseLerp(100f, 4000f, 目标.等级));
        // Qualities outside 1..10 weigh the same as quality 1.
        float 品质比 = 祭品.品质 switch
        {
            1 => 1f,
            2 => 2f,
            3 => 3.5f,
            4 => 5f,
            5 => 7f,
            6 => 9f,
            7 => 12f,
            8 => 14f,
            9 => 17f,
            10 => 20f,
            _ => 1f
        };
        // Example: target level 100 and a quality-3 item at level 100 give 5 × 0.2 × 3.5 × 1 =
        // 3.5, which rounds to 4. A quality-10 item at level 4000 on a level-4000 target gives the
        // maximum of 100.
        float 等级比 = 目标.等级 > 0 ? Mathf.Pow(祭品.等级 / (float)目标.等级, 0.3f) : 1f;

        // Every non-null item yields between 1 and 100 levels.
        return Mathf.Clamp(Mathf.RoundToInt(5f * 低级奖励 * 品质比 * 等级比), 1, 100);
    }

    private void 追加属性预估(List<string> lines, EquipBase 目标, int 等效等级)
    {
        if (等效等级 <= 0)
        {
            return;
        }

        foreach (EquipBase.属性类型 属性 in Enum.GetValues(typeof(EquipBase.属性类型)))
        {
            if (是否献祭排除属性(属性) || !属性已有值(目标, 属性))
            {
                continue;
            }

            // Only the upper value is previewed, for example the maximum damage of a damage range.
            float 当前最高 = 获取属性值(目标, 属性, false);
            float 最高预估 = 计算提升后属性值(目标, 属性, 等效等级, false);

            float 提升 = Mathf.Max(0f, 最高预估 - 当前最高);
            if (提升 <= 0f)
            {
                continue;
            }

            lines.Add($"{属性显示名(属性)} +{格式化属性(提升, 属性)}");
        }
    }

    /// <summary>
    /// Uses the same range-ratio rule as the coroutine, at the clamped new level. The preview
    /// matches the result before the integer rounding of 应用属性缩放.
    /// </summary>
    private float 计算提升后属性值(EquipBase 目标, EquipBase.属性类型 属性, int 等效等级, bool 取最小)
    {
        int 原等级 = 目标.等级;
        var 当前范围 = 目标.获取属性科学范围(属性);

        try
        {
            目标.等级 = Mathf.Clamp(原等级 + 等效等级, 1, 获取献祭等级上限());
            var 新范围 = 目标.获取属性科学范围(属性);
            float 当前值 = 获取属性值(目标, 属性, 取最小);
            // The 0.0001 floor prevents dividing by zero when a range top is 0.
            float 基础范围 = Mathf.Max(0.0001f, 取最小 ? 当前范围.Item1 : 当前范围.Item2);
            float 新范围值 = Mathf.Max(基础范围, 取最小 ? 新范围.Item1 : 新范围.Item2);
            return 当前值 * (新范围值 / 基础范围);
        }
        finally
        {
            // finally restores the real level even if the range lookup throws.
            目标.等级 = 原等级;
        }
    }

    private bool 属性已有值(EquipBase 装备, EquipBase.属性类型 属性)
    {
        // A damage stat also counts when only its minimum is positive.
        return 获取属性值(装备, 属性, false) > 0f
            || (属性 == EquipBase.属性类型.物理伤害 && 装备.最小物理伤害 > 0)
            || (属性 == EquipBase.属性类型.魔法伤害 && 装备.最小魔法伤害 > 0);
    }

    private static bool 是否献祭排除属性(EquipBase.属性类型 属性)
    {
        // These five stats are neither previewed nor scaled by a sacrifice.
        return 属性 == EquipBase.属性类型.hp回复
            || 属性 == EquipBase.属性类型.mp回复
            || 属性 == EquipBase.属性类型.暴击概率
            || 属性 == EquipBase.属性类型.暴击伤害
            || 属性 == EquipBase.属性类型.闪避率;
    }

    private float 获取属性值(EquipBase 装备, EquipBase.属性类型 属性, bool 取最小)
    {
        switch (属性)
        {
            case EquipBase.属性类型.物理伤害:
                return 取最小 ? 装备.最小物理伤害 : 装备.最大物理伤害;
            case EquipBase.属性类型.魔法伤害:
                return 取最小 ? 装备.最小魔法伤害 : 装备.最大魔法伤害;
            case EquipBase.属性类型.防御:
                return 装备.防御;
            case EquipBase.属性类型.移动速度:
                return 装备.移动速度;
            case EquipBase.属性类型.暴击概率:
                return 装备.暴击概率;
            case EquipBase.属性类型.暴击伤害:
                return 装备.暴击伤害;
            case EquipBase.属性类型.闪避率:
                return 装备.闪避率;
            case EquipBase.属性类型.火焰掌握:
                return 装备.火焰掌握;
            case EquipBase.属性类型.冰霜掌握:
                return 装备.冰霜掌握;
            case EquipBase.属性类型.神圣掌握:
                return 装备.神圣掌握;
            case EquipBase.属性类型.黑暗掌握:
                return 装备.黑暗掌握;
            case EquipBase.属性类型.雷电掌握:
                return 装备.雷电掌握;
            case EquipBase.属性类型.毒掌握:
                return 装备.毒掌握;
            case EquipBase.属性类型.宠物掌握:
                return 装备.宠物掌握;
            case EquipBase.属性类型.吸血:
                return 装备.吸血;
            case EquipBase.属性类型.反弹伤害:
                return 装备.反弹伤害;
            case EquipBase.属性类型.hp:
                return 装备.hp;
            case EquipBase.属性类型.hp回复:
                return 装备.hp回复;
            case EquipBase.属性类型.mp:
                return 装备.mp;
            case EquipBase.属性类型.mp回复:
                return 装备.mp回复;
            case EquipBase.属性类型.冷却缩减:
                return 装备.冷却缩减;
            // Unknown stats read as 0, so 属性已有值 treats them as absent.
            default:
                return 0f;
        }
    }

    private string 属性显示名(EquipBase.属性类型 属性)
    {
        string key;
        switch (属性)
        {
            case EquipBase.属性类型.物理伤害: key = "角色面板_物理攻击"; break;
            case EquipBase.属性类型.魔法伤害: key = "角色面板_魔法攻击"; break;
            case EquipBase.属性类型.防御: key = "角色面板_防御"; break;
            case EquipBase.属性类型.移动速度: key = "角色面板_移动速度"; break;
            case EquipBase.属性类型.暴击概率: key = "角色面板_暴击率"; break;
            case EquipBase.属性类型.暴击伤害: key = "角色面板_暴击伤害"; break;
            case EquipBase.属性类型.闪避率: key = "角色面板_闪避率"; break;
            case EquipBase.属性类型.火焰掌握: key = "角色面板_火焰掌握"; break;
            case EquipBase.属性类型.冰霜掌握: key = "角色面板_冰霜掌握"; break;
            case EquipBase.属性类型.神圣掌握: key = "角色面板_神圣掌握"; break;
            case EquipBase.属性类型.黑暗掌握: key = "角色面板_黑暗掌握"; break;
            case EquipBase.属性类型.雷电掌握: key = "角色面板_雷电掌握"; break;
            case EquipBase.属性类型.毒掌握: key = "角色面板_毒掌握"; break;
            case EquipBase.属性类型.宠物掌握: key = "角色面板_宠物掌握"; break;
            case EquipBase.属性类型.吸血: key = "角色面板_吸血"; break;
            case EquipBase.属性类型.反弹伤害: key = "角色面板_反弹伤害"; break;
            case EquipBase.属性类型.hp: key = "通用_生命值"; break;
            case EquipBase.属性类型.hp回复: key = "通用描述_生命回复"; break;
            case EquipBase.属性类型.mp: key = "通用_魔法值"; break;
            case EquipBase.属性类型.mp回复: key = "通用描述_魔法回复"; break;
            case EquipBase.属性类型.冷却缩减: key = "角色面板_冷却缩减"; break;
            default: key = 属性.ToString(); break;
        }
        string translated = LocalizationManager.GetTranslation(key);
        // Falls back to the raw key when no translation exists.
        return string.IsNullOrEmpty(translated) ? key : translated;
    }

    private string 格式化属性(float value, EquipBase.属性类型 属性)
    {
        switch (属性)
        {
            case EquipBase.属性类型.移动速度:
                return value.ToString("F2");
            case EquipBase.属性类型.暴击概率:
            case EquipBase.属性类型.暴击伤害:
            case EquipBase.属性类型.闪避率:
            case EquipBase.属性类型.冷却缩减:
                // Ratio stats are shown as percentages with one decimal: 0.125 becomes "12.5%".
                return (value * 100f).ToString("F1") + "%";
            default:
                // Other stats are rounded to an integer and formatted by GamePlay when it exists.
                return GamePlay.Instance != null
                    ? GamePlay.Instance.获取符号法显示文本(Mathf.RoundToInt(value))
                    : Mathf.RoundToInt(value).ToString();
        }
    }

    private void 显示提示(string 文本, float 持续 = 2f)
    {
        // Every tip plays the error sound.
        if (声音.Instance != null)
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
        }

        if (献祭提示框 != null)
        {
            if (献祭提示文本 == null)
            {
                献祭提示文本 = 献祭提示框.GetComponentInChildren<TextMeshProUGUI>(true);
            }
            if (献祭提示文本 != null)
            {
                献祭提示文本.text = 文本;
            }
            献祭提示框.SetActive(true);
            // With no tip box, the text goes to the inventory's own tip display instead.
            隐藏提示时间 = Time.unscaledTime + 持续;
        }
        else if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
        {
            GamePlay.Instance.库存管理.显示背包提示(文本);
        }
    }

    private void 显示提示Key(string key)
    {
        显示提示(本地化(key), 2f);
    }

    private string 本地化(string key)
    {
        string translation = LocalizationManager.GetTranslation(key);
        // An untranslated key is returned as is, so missing entries show their key text.
        return string.IsNullOrEmpty(translation) ? key : translation;
    }

    private void 刷新优先按钮视觉()
    {
        if (低等级优先_勾 != null) 低等级优先_勾.SetActive(!高等级优先模式);
        if (高等级优先_勾 != null) 高等级优先_勾.SetActive(高等级优先模式);
    }

    /// <summary>
    /// Called after every change to the item list. Items move between the inventory and this panel,
    /// so the game is saved each time.
    /// </summary>
    private void 保存并刷新背包()
    {
        if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
        {
            GamePlay.Instance.库存管理.刷新UI显示();
        }
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }

    private void 清理DOTween动画()
    {
        // Kill does not fire OnComplete, so the Destroy calls in those callbacks never run.
        // Leftover effect objects are therefore removed by name below.
        DOTween.Kill(献祭动画ID);
        if (目标装备格子 != null)
        {
            var rt = 目标装备格子.GetComponent<RectTransform>();
            if (rt != null)
            {
                DOTween.Kill(rt);
                // Resets the target slot's scale in case the bounce was stopped midway.
                rt.localScale = Vector3.one;
            }
        }
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (child == null) continue;
            if (child.name == "献祭幻影" || child.name == "爆发点" || child.name == "闪光环" || child.name == "拖尾")
            {
                Destroy(child.gameObject);
            }
        }
    }

    private void 清理交互状态()
    {
        // Clears the shared hover slot only when it belongs to this panel, leaving other panels'
        // hover state untouched.
        if (献祭装备格子.当前鼠标格子 != null && 献祭装备格子.当前鼠标格子.面板 == this)
        {
            献祭装备格子.当前鼠标格子 = null;
        }
    }
}
