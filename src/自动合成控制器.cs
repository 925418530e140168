/*
 * Drives a forging toolkit through repeated three-gem merges until a stack of the chosen core type
 * reaches the target quality, and builds its own panel at runtime to configure and watch the run.
 * 开始自动合成 starts a coroutine; each pass takes three gems of the best usable quality out of the
 * inventory root, places them in the toolkit's three merge slots, charges diamonds if
 * high-probability mode is on, and calls the toolkit's merge. The loop ends on its own when the
 * target is met, the attempt cap is hit, or materials, gold or diamonds run short. Otherwise
 * 停止自动合成 ends it. Either way the toolkit's bonus and silent flags are reset. RefreshUI rereads the
 * inventory on every change, so the panel always reflects the current children of the inventory
 * root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 自动合成控制器 : MonoBehaviour
{
    /// <summary>
    /// Why the last run ended, shown by StopText. None means nothing has ended since the last start
    /// or since the core or quality was changed in the panel.
    /// </summary>
    private enum StopReason
    {
        None,
        用户停止,
        达成目标,
        材料不足,
        钻石不足,
        尝试次数耗尽
    }

    /// <summary>
    /// Widget references for one inventory cell, filled once in EnsureUI and rewritten by
    /// RefreshUI.
    /// </summary>
    private sealed class SlotUI
    {
        public Image Bg;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Desc;
        public TextMeshProUGUI Count;
    }

    /// <summary>
    /// Number of inventory cells built. With five columns this gives four rows, and only the first
    /// 20 stacks returned by GetCurrentGems are shown.
    /// </summary>
    private const int 最大显示库存格数 = 20;
    private const int 默认最大尝试次数 = 300;
    private const float 普通模式间隔秒 = 0.05f;
    private const float 五十倍速间隔秒 = 0.01f;
    /// <summary>
    /// Bonus handed to the toolkit's 自动合成额外成功率加成 and to 获取宝石合成成功概率 when high-probability mode
    /// applies.
    /// </summary>
    private const int 高概率额外成功率 = 15;
    /// <summary>
    /// Diamond cost per input quality level, scaled in GetHighProbCost.
    /// </summary>
    private const int 高概率每品质钻石消耗 = 10000;

    public 锻造工具包 锻造工具包;
    public int 目标品质 = 7;
    public 镶嵌材料.核心属性 目标核心;
    public int 最大尝试次数 = 300;
    public bool 五十倍速;
    public bool 高概率模式;
    public bool 自动合成中;
    public int 当前尝试次数;

    /// <summary>
    /// Handle of the running merge loop; null when no loop is active, so 停止自动合成 can tell whether
    /// StopCoroutine is needed.
    /// </summary>
    private Coroutine 自动协程;
    /// <summary>
    /// Written by the loop when it ends itself and by 停止自动合成. It is read by StopText and by the
    /// status colour.
    /// </summary>
    private StopReason 当前停止原因 = StopReason.None;
    /// <summary>
    /// Extra status line appended under the run state. RefreshUI overwrites it whenever a usable
    /// input quality exists.
    /// </summary>
    private string 最近状态文本 = string.Empty;
    private int 最近输入品质 = -1;
    private RectTransform 根面板;
    private TextMeshProUGUI 标题文本;
    private TextMeshProUGUI 描述文本;
    private TextMeshProUGUI 成功率文本;
    private TextMeshProUGUI 库存标题文本;
    private TextMeshProUGUI 状态文本;
    private Toggle 五十倍速开关;
    private Toggle 高概率开关;
    private Button 开始按钮;
    private Button 停止按钮;
    private readonly List<Button> 类型按钮 = new List<Button>();
    private readonly List<Button> 品质按钮 = new List<Button>();
    private readonly List<SlotUI> 库存格列表 = new List<SlotUI>();
    /// <summary>
    /// Font borrowed from the toolkit's 废料文本 in EnsureUI so the generated texts match it. When it
    /// is null, TextMeshPro's default font stays.
    /// </summary>
    private TMP_FontAsset 默认字体;

    /// <summary>
    /// Falls back to a toolkit on the same GameObject when none was assigned in the inspector.
    /// </summary>
    private void Awake()
    {
        if (this.锻造工具包 == null)
        {
            this.锻造工具包 = base.GetComponent<锻造工具包>();
        }
    }

    /// <summary>
    /// Ends any running loop, resetting the toolkit flags, and hides the panel so a re-enabled
    /// object starts closed.
    /// </summary>
    private void OnDisable()
    {
        this.停止自动合成();
        if (this.根面板 != null)
        {
            this.根面板.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the panel on first use. It does nothing when no toolkit is found or the toolkit has
    /// no RectTransform to host the panel.
    /// </summary>
    public void 打开自动合成面板()
    {
        if (this.锻造工具包 == null)
        {
            this.锻造工具包 = base.GetComponent<锻造工具包>();
        }
        if (this.锻造工具包 == null || !this.EnsureUI())
        {
            return;
        }
        this.根面板.gameObject.SetActive(true);
        this.RefreshUI();
    }

    /// <summary>
    /// Stopping first restores the toolkit's bonus and silent mode before the panel disappears.
    /// </summary>
    public void 关闭自动合成面板()
    {
        this.停止自动合成();
        if (this.根面板 != null)
        {
            this.根面板.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ignored while a run is active. Only gems of the selected core are checked here, so a run can
    /// still end on its first pass with 达成目标 or 材料不足.
    /// </summary>
    public void 开始自动合成()
    {
        if (this.自动合成中 || this.锻造工具包 == null)
        {
            return;
        }
        // With no gems of this core at all, the run never starts and a message is set instead.
        // RefreshUI keeps that message only when no usable input quality exists.
        if (!this.GetCurrentGems().Any<镶嵌材料>())
        {
            this.当前停止原因 = StopReason.材料不足;
            this.最近状态文本 = this.T("锻造_自动合成未找到该类型宝石", "未找到该类型宝石");
            this.RefreshUI();
            return;
        }
        this.自动合成中 = true;
        this.当前尝试次数 = 0;
        this.当前停止原因 = StopReason.None;
        this.最近状态文本 = string.Empty;
        this.自动协程 = base.StartCoroutine(this.自动合成循环());
        this.RefreshUI();
    }

    /// <summary>
    /// Safe to call repeatedly: once the loop has ended itself, both flags are already cleared and
    /// the call returns at once.
    /// </summary>
    public void 停止自动合成()
    {
        // Returns when the loop has already finished and cleared both the running flag and the
        // handle.
        if (!this.自动合成中 && this.自动协程 == null)
        {
            return;
        }
        this.自动合成中 = false;
        if (this.自动协程 != null)
        {
            base.StopCoroutine(this.自动协程);
        }
        this.自动协程 = null;
        // Keeps a reason the loop already set, such as 钻石不足, and only records a manual stop when
        // none was set.
        if (this.当前停止原因 == StopReason.None)
        {
            this.当前停止原因 = StopReason.用户停止;
        }
        // StopCoroutine skips the loop's own cleanup after the while block, so the same reset of
        // bonus, silent mode and toolkit refresh is repeated here.
        if (this.锻造工具包 != null)
        {
            this.锻造工具包.自动合成额外成功率加成 = 0;
            this.锻造工具包.自动合成静默模式 = false;
            this.锻造工具包.刷新工具包();
        }
        this.RefreshUI();
    }

    /// <summary>
    /// One merge per pass: it checks the target, then the attempt cap, then prepares inputs, then
    /// runs the gold and diamond checks, then merges, then waits. Any break falls through to the
    /// shared cleanup below.
    /// </summary>
    private IEnumerator 自动合成循环()
    {
        while (this.自动合成中)
        {
            // Checked before the cap, so a run that reaches the target on its last allowed attempt
            // still reports 达成目标.
            if (this.HasTargetGem())
            {
                this.当前停止原因 = StopReason.达成目标;
                break;
            }
            // A cap of zero or less is raised to one, so at least one attempt is allowed. With 300
            // the loop stops once 当前尝试次数 reaches 300.
            if (this.当前尝试次数 >= Mathf.Max(1, this.最大尝试次数))
            {
                this.当前停止原因 = StopReason.尝试次数耗尽;
                break;
            }
            int inputQuality;
            // Fills the three merge slots; a false result means no quality below the target has
            // three gems left.
            if (!this.PrepareThreeGems(out inputQuality))
            {
                this.当前停止原因 = StopReason.材料不足;
                break;
            }
            this.最近输入品质 = inputQuality;

            // Gold cost for this input quality comes from the toolkit; a cost of zero skips the
            // check.
            long gold = this.锻造工具包.计算合成金币消耗(inputQuality);
            if (gold > 0L)
            {
                // The long cost is clamped to about int.MaxValue as a float before the int cast,
                // because the balance check takes an int. A failure returns the three gems to the
                // inventory before stopping.
                if (GamePlay.Instance == null || !GamePlay.Instance.检查金币余额((int)Mathf.Min((float)gold, 2.14748365E+09f)))
                {
                    this.当前停止原因 = StopReason.钻石不足;
                    this.ReturnBoardGems();
                    break;
                }
            }

            // The diamond bonus applies only to inputs below quality 7. Both other branches clear
            // any bonus left from an earlier pass.
            if (inputQuality < 7 && this.高概率模式)
            {
                int diamondCost = this.GetHighProbCost(inputQuality);
                if (GamePlay.Instance == null || !GamePlay.Instance.检查钻石余额(diamondCost))
                {
                    this.当前停止原因 = StopReason.钻石不足;
                    this.ReturnBoardGems();
                    break;
                }
                // Diamonds are deducted before the merge, so they are spent whether or not the
                // merge succeeds.
                GamePlay.Instance.减少钻石(diamondCost);
                this.锻造工具包.自动合成额外成功率加成 = 高概率额外成功率;
            }
            else if (inputQuality < 7 && !this.高概率模式)
            {
                this.锻造工具包.自动合成额外成功率加成 = 0;
            }
            else
            {
                this.锻造工具包.自动合成额外成功率加成 = 0;
            }

            // Silent mode is set on every pass before the merge call and stays on until the
            // cleanup after the loop.
            this.锻造工具包.自动合成静默模式 = true;
            this.锻造工具包.click_合成();
            this.当前尝试次数++;
            this.RefreshUI();

            // Real-time wait, so the pace is unaffected by Time.timeScale: 0.05 s per attempt
            // normally, 0.01 s with the fast toggle.
            yield return new WaitForSecondsRealtime(this.五十倍速 ? 五十倍速间隔秒 : 普通模式间隔秒);
        }

        // Runs only when the loop exits through a break or a cleared flag, not when the coroutine
        // is stopped from outside.
        this.自动合成中 = false;
        this.自动协程 = null;
        if (this.当前停止原因 == StopReason.None)
        {
            this.当前停止原因 = StopReason.用户停止;
        }
        if (this.锻造工具包 != null)
        {
            this.锻造工具包.自动合成额外成功率加成 = 0;
            this.锻造工具包.自动合成静默模式 = false;
            this.锻造工具包.刷新工具包();
        }
        this.RefreshUI();
    }

    /// <summary>
    /// True when any stack of the selected core has reached the target quality or above; stacks
    /// below quality 1 are not counted.
    /// </summary>
    private bool HasTargetGem()
    {
        foreach (镶嵌材料 gem in this.GetCurrentGems())
        {
            if (gem.品质 >= this.目标品质 && gem.数量 > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks the highest quality below the target that has at least three gems across its stacks,
    /// and splits exactly three single gems out into the toolkit's merge slots. targetInputQuality
    /// is -1 on failure.
    /// </summary>
    private bool PrepareThreeGems(out int targetInputQuality)
    {
        targetInputQuality = -1;
        // Gems left in the slots from a previous pass go back first, so they are counted again in
        // the inventory scan.
        this.ReturnBoardGems();

        // Gems at or above the target are excluded so the loop never merges them further.
        List<镶嵌材料> gems = (from g in this.GetCurrentGems()
                               where g.品质 < this.目标品质 && g.数量 > 0
                               select g).ToList<镶嵌材料>();
        int selectedQuality = -1;
        // Stacks are grouped by quality and walked from highest to lowest. Example with target 7:
        // quality 5 has 2 gems and quality 4 has 5, so 5 is skipped and 4 is chosen.
        foreach (IGrouping<int, 镶嵌材料> group in (from g in gems
                                                    group g by g.品质 into g
                                                    orderby g.Key descending
                                                    select g))
        {
            // Counts gems across all stacks of this quality, not stacks, so one stack of 3
            // qualifies.
            int sum = group.Sum((镶嵌材料 x) => Mathf.Max(1, x.数量));
            if (sum >= 3)
            {
                selectedQuality = group.Key;
                break;
            }
        }
        if (selectedQuality < 0)
        {
            return false;
        }
        targetInputQuality = selectedQuality;

        // The same stack is added once per gem it holds, up to three entries. A stack of 2
        // followed by a stack of 1 gives entries A, A, B.
        List<镶嵌材料> picked = new List<镶嵌材料>();
        foreach (镶嵌材料 gem in gems.Where((镶嵌材料 g) => g.品质 == selectedQuality))
        {
            // Stops adding as soon as three entries exist, including in the middle of a stack.
            for (int n = 0; n < Mathf.Max(1, gem.数量) && picked.Count < 3; n++)
            {
                picked.Add(gem);
            }
            if (picked.Count >= 3)
            {
                break;
            }
        }
        if (picked.Count < 3)
        {
            return false;
        }

        // Splits happen in order and each lowers the source count. With entries A, A, B and A
        // holding 2, the first split clones from A, leaving A at 1, and the second split moves A
        // itself.
        镶嵌材料 a = this.SplitSingleGem(picked[0]);
        镶嵌材料 b = this.SplitSingleGem(picked[1]);
        镶嵌材料 c = this.SplitSingleGem(picked[2]);
        // If any split fails, whatever already reached the slots is returned. Gems already pulled
        // out by a successful split are not placed in a slot.
        if (a == null || b == null || c == null)
        {
            this.ReturnBoardGems();
            return false;
        }

        // Slots are assigned only after all three splits succeed, then each slot refreshes its
        // display.
        this.锻造工具包.合成1.对应材料 = a;
        this.锻造工具包.合成2.对应材料 = b;
        this.锻造工具包.合成3.对应材料 = c;
        this.锻造工具包.合成1.刷新();
        this.锻造工具包.合成2.刷新();
        this.锻造工具包.合成3.刷新();
        return true;
    }

    /// <summary>
    /// Returns one gem taken from src: a fresh single copy when src holds more, or src itself when
    /// it holds one. Either way the gem is reparented under the toolkit's temporary merge
    /// container, or under the toolkit when no container is set.
    /// </summary>
    private 镶嵌材料 SplitSingleGem(镶嵌材料 src)
    {
        if (src == null || src.gameObject == null || this.锻造工具包 == null)
        {
            return null;
        }

        GameObject go;
        // Decrementing before the copy means the stack keeps the remaining count, for example 5
        // becomes 4, while the copy is set to 1.
        if (src.数量 > 1)
        {
            src.数量--;
            // Instantiate copies the whole GameObject, including its current count, which is why
            // the count is forced to 1 right after.
            go = UnityEngine.Object.Instantiate<GameObject>(src.gameObject);
            Goodsbase goods = go.GetComponent<Goodsbase>();
            if (goods != null)
            {
                goods.数量 = 1;
            }
            // worldPositionStays false keeps the copy's local layout values under its new parent.
            // Reparenting takes it out of the inventory root that GetCurrentGems scans.
            go.transform.SetParent((this.锻造工具包.临时合成容器 != null) ? this.锻造工具包.临时合成容器 : this.锻造工具包.transform, false);
        }
        else
        {
            go = src.gameObject;
            go.transform.SetParent((this.锻造工具包.临时合成容器 != null) ? this.锻造工具包.临时合成容器 : this.锻造工具包.transform, false);
        }
        this.锻造工具包.刷新工具包();
        // Null if the copied or moved object has no 镶嵌材料 component, which makes PrepareThreeGems
        // abort.
        return go.GetComponent<镶嵌材料>();
    }

    /// <summary>
    /// Sends any gem still sitting in the three merge slots back through each slot's own 回归材料.
    /// Empty or missing slots are skipped.
    /// </summary>
    private void ReturnBoardGems()
    {
        if (this.锻造工具包 == null)
        {
            return;
        }
        if (this.锻造工具包.合成1 != null && this.锻造工具包.合成1.对应材料 != null)
        {
            this.锻造工具包.合成1.回归材料();
        }
        if (this.锻造工具包.合成2 != null && this.锻造工具包.合成2.对应材料 != null)
        {
            this.锻造工具包.合成2.回归材料();
        }
        if (this.锻造工具包.合成3 != null && this.锻造工具包.合成3.对应材料 != null)
        {
            this.锻造工具包.合成3.回归材料();
        }
    }

    /// <summary>
    /// Lists the inventory root's direct children that are gems of the selected core with a
    /// positive count. They are sorted by quality, then count, both descending, and the list is
    /// empty when GamePlay or the root is missing.
    /// </summary>
    private List<镶嵌材料> GetCurrentGems()
    {
        List<镶嵌材料> list = new List<镶嵌材料>();
        // The inventory root is read from GamePlay on every call, so this always reflects the
        // current child list.
        Transform root = (GamePlay.Instance != null) ? GamePlay.Instance.锻造工具小包库存 : null;
        if (root == null)
        {
            return list;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            镶嵌材料 g = root.GetChild(i).GetComponent<镶嵌材料>();
            if (g != null && g.数量 > 0 && g.核心 == this.目标核心)
            {
                list.Add(g);
            }
        }
        // Sort order decides which stacks fill the 20 display cells: highest quality first, and
        // among equal qualities the biggest stack first.
        return (from g in list
                orderby g.品质 descending, g.数量 descending
                select g).ToList<镶嵌材料>();
    }

    /// <summary>
    /// Same selection rule as PrepareThreeGems, but it only reads the inventory, so RefreshUI can
    /// show odds and cost without moving any gem.
    /// </summary>
    private int GetBestInputQuality()
    {
        foreach (IGrouping<int, 镶嵌材料> group in (from g in (from g in this.GetCurrentGems()
                                                               where g.品质 < this.目标品质
                                                               select g)
                                                    group g by g.品质 into g
                                                    orderby g.Key descending
                                                    select g))
        {
            int sum = group.Sum((镶嵌材料 x) => Mathf.Max(1, x.数量));
            if (sum >= 3)
            {
                return group.Key;
            }
        }
        return -1;
    }

    /// <summary>
    /// Quality below 1 is costed as 1. Example: quality 3 costs 3 × 10000 = 30000 diamonds; quality
    /// 0 costs 10000.
    /// </summary>
    private int GetHighProbCost(int quality)
    {
        return Mathf.Max(1, quality) * 高概率每品质钻石消耗;
    }

    /// <summary>
    /// Looks the key up in I2 Localization. An empty result, or one equal to the key, counts as
    /// untranslated and yields the fallback, or the key when there is no fallback.
    /// </summary>
    private string T(string key, string fallback = null)
    {
        string text = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        // An untranslated key often comes back as the key itself, which is why it is treated like
        // an empty result.
        if (string.IsNullOrWhiteSpace(text) || text == key)
        {
            return fallback ?? key;
        }
        return text;
    }

    /// <summary>
    /// Formats the localized text with args. If a translation has placeholders that do not match
    /// args, the FormatException is swallowed and the unformatted text is shown.
    /// </summary>
    private string F(string key, string fallback, params object[] args)
    {
        string text = this.T(key, fallback);
        if (args == null || args.Length == 0)
        {
            return text;
        }
        // The catch also covers any other formatting exception, always returning the raw template.
        try
        {
            return string.Format(text, args);
        }
        catch
        {
            return text;
        }
    }

    /// <summary>
    /// Uses the shared quality name when one exists, otherwise the number followed by 品, for
    /// example 5品.
    /// </summary>
    private string QualityText(int q)
    {
        string text = 锻造提示工具.获取品质本地化文本(q);
        if (!string.IsNullOrEmpty(text))
        {
            return text;
        }
        return q + "品";
    }

    /// <summary>
    /// Uses GamePlay's symbol-notation formatting when available, plain digits otherwise.
    /// </summary>
    private string NumberText(int n)
    {
        if (!(GamePlay.Instance != null))
        {
            return n.ToString();
        }
        return GamePlay.Instance.获取符号法显示文本(n);
    }

    /// <summary>
    /// Maps the stop reason to a localized status line; None falls to the not-started text.
    /// </summary>
    private string StopText()
    {
        switch (this.当前停止原因)
        {
            case StopReason.达成目标:
                return this.T("锻造_自动合成已达成目标品质", "已达成目标品质");
            case StopReason.材料不足:
                return this.T("锻造_材料不足停止", "材料不足，已停止");
            case StopReason.钻石不足:
                return this.T("锻造_自动合成钻石不足停止", "钻石不足，已停止");
            case StopReason.尝试次数耗尽:
                return this.T("锻造_自动合成达到最大尝试次数已停止", "达到最大尝试次数，已停止");
            case StopReason.用户停止:
                return this.T("锻造_自动合成已手动停止", "已手动停止");
            default:
                return this.T("锻造_自动合成未开始", "未开始");
        }
    }

    /// <summary>
    /// Localized display name for each core attribute. Several reuse character-panel keys.
    /// </summary>
    private string CoreName(镶嵌材料.核心属性 c)
    {
        switch (c)
        {
            case 镶嵌材料.核心属性.物理伤害:
                return this.T("角色面板_物理攻击", "物理伤害");
            case 镶嵌材料.核心属性.魔法伤害:
                return this.T("角色面板_魔法攻击", "魔法伤害");
            case 镶嵌材料.核心属性.防御:
                return this.T("角色面板_防御", "防御");
            case 镶嵌材料.核心属性.移动速度:
                return this.T("角色面板_移动速度", "移动速度");
            case 镶嵌材料.核心属性.暴击概率:
                return this.T("角色面板_暴击率", "暴击率");
            case 镶嵌材料.核心属性.暴击伤害:
                return this.T("角色面板_暴击伤害", "暴击伤害");
            case 镶嵌材料.核心属性.闪避率:
                return this.T("角色面板_闪避率", "闪避率");
            case 镶嵌材料.核心属性.火焰掌握:
                return this.T("角色面板_火焰掌握", "火焰掌握");
            case 镶嵌材料.核心属性.冰霜掌握:
                return this.T("角色面板_冰霜掌握", "冰霜掌握");
            case 镶嵌材料.核心属性.神圣掌握:
                return this.T("角色面板_神圣掌握", "神圣掌握");
            case 镶嵌材料.核心属性.黑暗掌握:
                return this.T("角色面板_黑暗掌握", "黑暗掌握");
            case 镶嵌材料.核心属性.雷电掌握:
                return this.T("角色面板_雷电掌握", "雷电掌握");
            case 镶嵌材料.核心属性.毒掌握:
                return this.T("角色面板_毒掌握", "毒掌握");
            case 镶嵌材料.核心属性.宠物掌握:
                return this.T("角色面板_宠物掌握", "宠物掌握");
            case 镶嵌材料.核心属性.吸血:
                return this.T("角色面板_吸血", "吸血");
            case 镶嵌材料.核心属性.反弹伤害:
                return this.T("角色面板_反弹伤害", "反弹伤害");
            case 镶嵌材料.核心属性.hp:
                return this.T("通用_生命值", "生命");
            case 镶嵌材料.核心属性.hp回复:
                return this.T("通用描述_生命回复", "生命回复");
            case 镶嵌材料.核心属性.mp:
                return this.T("通用_魔法值", "魔力");
            case 镶嵌材料.核心属性.mp回复:
                return this.T("通用描述_魔法回复", "魔力回复");
            case 镶嵌材料.核心属性.冷却缩减:
                return this.T("角色面板_冷却缩减", "冷却缩减");
            // Any core without a case here is shown by its enum identifier.
            default:
                return c.ToString();
        }
    }

    /// <summary>
    /// Expected stat bonus of a gem at the target quality, scaled linearly by quality. Example at
    /// quality 7: physical damage 80 × 7 = 560, HP 500 × 7 = 3500.
    /// </summary>
    private string TargetValueText()
    {
        switch (this.目标核心)
        {
            case 镶嵌材料.核心属性.物理伤害:
            case 镶嵌材料.核心属性.魔法伤害:
                return (80 * this.目标品质).ToString();
            case 镶嵌材料.核心属性.防御:
                return (70 * this.目标品质).ToString();
            case 镶嵌材料.核心属性.hp:
            case 镶嵌材料.核心属性.mp:
                return (500 * this.目标品质).ToString();
            case 镶嵌材料.核心属性.hp回复:
            case 镶嵌材料.核心属性.mp回复:
                return this.目标品质.ToString();
            case 镶嵌材料.核心属性.移动速度:
            case 镶嵌材料.核心属性.冷却缩减:
                // Fractions are shown as whole percentages: move speed at quality 7 is 0.02 × 7 ×
                // 100 = 14, shown as 14%.
                return (0.02f * this.目标品质 * 100f).ToString("F0") + "%";
            case 镶嵌材料.核心属性.暴击伤害:
                return (0.03f * this.目标品质 * 100f).ToString("F0") + "%";
            case 镶嵌材料.核心属性.暴击概率:
            case 镶嵌材料.核心属性.闪避率:
                // One decimal place is kept because these steps are small: quality 7 gives 0.005 ×
                // 7 × 100 = 3.5, shown as 3.5%.
                return (0.005f * this.目标品质 * 100f).ToString("F1") + "%";
            default:
                return (100 * this.目标品质).ToString();
        }
    }

    /// <summary>
    /// Shows the first non-blank line of the shared gem description with rich-text tags removed.
    /// This keeps a cell's description to one line.
    /// </summary>
    private string OneLineDesc(镶嵌材料 gem)
    {
        string raw = 锻造提示工具.生成镶嵌材料描述(gem) ?? "";
        foreach (string line in raw.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string clean = this.StripTags(line).Trim();
            if (!string.IsNullOrEmpty(clean))
            {
                return clean;
            }
        }
        // When the description is empty, it falls back to the core name and the target-quality
        // value, not the gem's own quality.
        return this.CoreName(gem.核心) + "+" + this.TargetValueText();
    }

    /// <summary>
    /// Drops everything from a '&lt;' up to the next '&gt;', so "&lt;b&gt;攻击&lt;/b&gt;+5" becomes
    /// "攻击+5". Text after an unmatched '&lt;' is dropped too.
    /// </summary>
    private string StripTags(string text)
    {
        StringBuilder sb = new StringBuilder();
        bool skip = false;
        foreach (char ch in text)
        {
            if (ch == '<')
            {
                skip = true;
            }
            else if (ch == '>')
            {
                skip = false;
            }
            else if (!skip)
            {
                sb.Append(ch);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Builds the whole panel once under the toolkit's RectTransform and caches every widget it
    /// later updates. It returns false only when the toolkit has no RectTransform.
    /// </summary>
    private bool EnsureUI()
    {
        if (this.根面板 != null)
        {
            return true;
        }
        // The panel is parented to the toolkit itself, so it shares the toolkit's canvas and
        // visibility.
        RectTransform parent = (this.锻造工具包 != null) ? this.锻造工具包.GetComponent<RectTransform>() : null;
        if (parent == null)
        {
            return false;
        }
        // The font must be captured before any text is created, because Txt and Btn read it while
        // building.
        this.默认字体 = ((this.锻造工具包 != null && this.锻造工具包.废料文本 != null) ? this.锻造工具包.废料文本.font : null);

        // Centered fixed 920 × 700 panel; most offsets below are measured against this size.
        this.根面板 = this.Panel("自动合成面板", parent, new Vector2(920f, 700f), new Color(0.08f, 0.09f, 0.11f, 0.97f));
        // Txt takes the top-left and bottom-right offsets from the panel's top edge. Here the
        // title spans y −18 to −54, which makes it 36 units tall, inset 20 on the left and 60 on
        // the right to leave room for the close button.
        this.标题文本 = this.Txt("标题", this.根面板, 26, TextAlignmentOptions.Left, new Vector2(20f, -18f), new Vector2(-60f, -54f));
        this.描述文本 = this.Txt("描述", this.根面板, 22, TextAlignmentOptions.Left, new Vector2(20f, -58f), new Vector2(-20f, -94f));
        this.成功率文本 = this.Txt("成功率", this.根面板, 18, TextAlignmentOptions.Left, new Vector2(20f, -100f), new Vector2(-20f, -128f));
        this.Btn("关闭", this.根面板, "×", new Vector2(-54f, -14f), new Vector2(38f, 32f), new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f)).onClick.AddListener(new UnityEngine.Events.UnityAction(this.关闭自动合成面板));

        // Stretched over the panel with insets of 20 left, 280 right, 372 bottom and 146 top. On
        // 920 × 700 that leaves a 620 × 182 area.
        RectTransform leftArea = this.Panel("类型区", this.根面板, new Color(0.13f, 0.14f, 0.16f, 0.94f), new Vector2(20f, 372f), new Vector2(-280f, -146f), Vector2.zero, Vector2.one, new Vector2(0f, 1f));
        this.Txt("类型标题", leftArea, 20, TextAlignmentOptions.Left, new Vector2(12f, -8f), new Vector2(-12f, -34f)).text = this.T("锻造_自动合成宝石类型", "宝石类型");
        RectTransform leftContent = this.Stretch("类型内容", leftArea, 10f, -42f, -10f, 10f);
        GridLayoutGroup leftGrid = leftContent.gameObject.AddComponent<GridLayoutGroup>();
        leftGrid.cellSize = new Vector2(134f, 36f);
        leftGrid.spacing = new Vector2(8f, 8f);
        leftGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        leftGrid.constraintCount = 3;
        // One button per core value in enum value order. The foreach variable is copied into
        // captured, so each listener stores its own core.
        foreach (镶嵌材料.核心属性 core in Enum.GetValues(typeof(镶嵌材料.核心属性)))
        {
            Button b = this.Btn("类型_" + core.ToString(), leftContent, this.CoreName(core));
            镶嵌材料.核心属性 captured = core;
            b.onClick.AddListener(delegate
            {
                this.目标核心 = captured;
                this.当前停止原因 = StopReason.None;
                this.最近状态文本 = string.Empty;
                this.RefreshUI();
            });
            this.类型按钮.Add(b);
        }

        RectTransform rightArea = this.Panel("品质区", this.根面板, new Color(0.13f, 0.14f, 0.16f, 0.94f), new Vector2(-250f, 372f), new Vector2(-20f, -146f), Vector2.zero, Vector2.one, new Vector2(1f, 1f));
        this.Txt("品质标题", rightArea, 20, TextAlignmentOptions.Left, new Vector2(12f, -8f), new Vector2(-12f, -34f)).text = this.T("锻造_目标品质", "目标品质");
        RectTransform rightContent = this.Stretch("品质内容", rightArea, 10f, -42f, -10f, 10f);
        GridLayoutGroup rightGrid = rightContent.gameObject.AddComponent<GridLayoutGroup>();
        rightGrid.cellSize = new Vector2(180f, 36f);
        rightGrid.spacing = new Vector2(8f, 8f);
        rightGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        rightGrid.constraintCount = 1;
        // Quality buttons 1 to 7; list index i holds quality i + 1, which RefreshUI relies on for
        // highlighting. The for index is copied because a for-loop variable is shared by all
        // lambdas.
        for (int i = 1; i <= 7; i++)
        {
            int captured = i;
            Button b2 = this.Btn("品质_" + i.ToString(), rightContent, this.F("锻造_自动合成品质按钮", "{0}  {1}品", new object[]
            {
                this.QualityText(i),
                i
            }));
            b2.onClick.AddListener(delegate
            {
                this.目标品质 = captured;
                this.当前停止原因 = StopReason.None;
                this.最近状态文本 = string.Empty;
                this.RefreshUI();
            });
            this.品质按钮.Add(b2);
        }

        // Inset 20 at the sides, 338 from the top and 70 from the bottom, leaving 292 units. That
        // fits the 24-unit title, the 32-unit gap and four 58-unit rows with 8-unit spacing (256).
        RectTransform inventoryArea = this.Stretch("库存区", this.根面板, 20f, -338f, -20f, 70f);
        this.库存标题文本 = this.Txt("库存标题", inventoryArea, 18, TextAlignmentOptions.Left, Vector2.zero, new Vector2(0f, -24f));
        RectTransform grid = this.Stretch("格子区", inventoryArea, 0f, -32f, 0f, 0f);
        GridLayoutGroup gridLayout = grid.gameObject.AddComponent<GridLayoutGroup>();
        gridLayout.cellSize = new Vector2(170f, 58f);
        gridLayout.spacing = new Vector2(8f, 8f);
        gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        gridLayout.constraintCount = 5;
        // Cells are created once and reused; RefreshUI only rewrites their texts and colours.
        for (int i = 0; i < 最大显示库存格数; i++)
        {
            RectTransform cell = this.CellPanel("格子_" + i.ToString(), grid, new Vector2(170f, 58f), new Color(0.16f, 0.16f, 0.16f, 0.92f));
            SlotUI slot = new SlotUI();
            slot.Bg = cell.GetComponent<Image>();
            slot.Title = this.Txt("标题", cell, 14, TextAlignmentOptions.Left, new Vector2(8f, -4f), new Vector2(-8f, -20f));
            slot.Desc = this.Txt("描述", cell, 12, TextAlignmentOptions.Left, new Vector2(8f, -24f), new Vector2(-44f, -54f));
            slot.Desc.enableWordWrapping = false;
            slot.Count = this.Txt("数量", cell, 12, TextAlignmentOptions.Right, new Vector2(-44f, -24f), new Vector2(-8f, -54f));
            this.库存格列表.Add(slot);
        }

        // The toggles only set the matching field. The loop reads 五十倍速 and 高概率模式 anew on every
        // pass, so changes apply to a running loop.
        this.五十倍速开关 = this.ToggleField(this.T("锻造_自动合成50倍速", "50倍速"), this.根面板, new Vector2(22f, -622f));
        this.五十倍速开关.onValueChanged.AddListener(delegate(bool v)
        {
            this.五十倍速 = v;
            this.RefreshUI();
        });
        this.高概率开关 = this.ToggleField(this.T("锻造_自动合成高概率模式", "高概率模式"), this.根面板, new Vector2(220f, -622f));
        this.高概率开关.onValueChanged.AddListener(delegate(bool v)
        {
            this.高概率模式 = v;
            this.RefreshUI();
        });
        this.开始按钮 = this.Btn("开始", this.根面板, this.T("锻造_开始自动合成", "开始自动合成"), new Vector2(20f, -684f), new Vector2(180f, 44f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f));
        this.开始按钮.onClick.AddListener(new UnityEngine.Events.UnityAction(this.开始自动合成));
        this.停止按钮 = this.Btn("停止", this.根面板, this.T("锻造_停止自动合成", "停止"), new Vector2(220f, -684f), new Vector2(180f, 44f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f));
        this.停止按钮.onClick.AddListener(new UnityEngine.Events.UnityAction(this.停止自动合成));
        this.状态文本 = this.Txt("状态", this.根面板, 18, TextAlignmentOptions.Right, new Vector2(420f, -650f), new Vector2(-20f, -684f));
        this.状态文本.enableWordWrapping = true;

        // Built hidden; 打开自动合成面板 activates it right after.
        this.根面板.gameObject.SetActive(false);
        return true;
    }

    /// <summary>
    /// Rewrites every widget from the current fields and the live inventory. It is called after
    /// each state change and each merge attempt, and does nothing until the panel has been built.
    /// </summary>
    private void RefreshUI()
    {
        if (this.根面板 == null)
        {
            return;
        }

        this.标题文本.text = this.F("锻造_自动合成标题", "自动合成宝石  [{0}]{1}", new object[]
        {
            this.QualityText(this.目标品质),
            this.CoreName(this.目标核心)
        });
        this.描述文本.text = this.CoreName(this.目标核心) + " +" + this.TargetValueText();

        // The odds line uses the same best-quality rule as the next merge would, showing the
        // toolkit's odds with a bonus of 0 and with 15, plus the diamond price.
        int inputQuality = this.GetBestInputQuality();
        this.成功率文本.text = (inputQuality < 0) ?
            this.T("锻造_自动合成成功率无材料", "当前成功率：无可用材料") :
            this.F("锻造_自动合成成功率", "当前成功率：{0}%   高概率后：{1}%   钻石/次：{2}",
                new object[]
                {
                    (this.锻造工具包 != null) ? this.锻造工具包.获取宝石合成成功概率(inputQuality, 0) : 0,
                    (this.锻造工具包 != null) ? this.锻造工具包.获取宝石合成成功概率(inputQuality, 高概率额外成功率) : 0,
                    this.NumberText(this.GetHighProbCost(inputQuality))
                });

        List<镶嵌材料> gems = this.GetCurrentGems();
        // Every listed stack has a positive count, so this is the total number of gems of the
        // selected core, including stacks beyond the 20 shown.
        int total = gems.Sum((镶嵌材料 x) => Mathf.Max(1, x.数量));
        this.库存标题文本.text = this.F("锻造_自动合成库存标题", "当前类型库存（{0}格）  总数:{1}",
            new object[] { 最大显示库存格数, total });

        // Button i is compared with the core's integer value. This relies on the core values
        // running from zero in the same order Enum.GetValues listed them when the buttons were
        // made.
        for (int i = 0; i < this.类型按钮.Count; i++)
        {
            this.SetBtnState(this.类型按钮[i], i == (int)this.目标核心);
        }
        // Index offset by one because the first quality button is quality 1.
        for (int i = 0; i < this.品质按钮.Count; i++)
        {
            this.SetBtnState(this.品质按钮[i], i + 1 == this.目标品质);
        }

        for (int i = 0; i < this.库存格列表.Count; i++)
        {
            SlotUI slot = this.库存格列表[i];
            if (i < gems.Count)
            {
                镶嵌材料 g = gems[i];
                slot.Bg.color = 锻造提示工具.获取品质背景颜色(g.品质);
                slot.Title.text = this.QualityText(g.品质) + " " + this.CoreName(g.核心);
                slot.Desc.text = this.OneLineDesc(g);
                slot.Count.text = "x" + Mathf.Max(1, g.数量).ToString();
            }
            else
            {
                slot.Bg.color = new Color(0.16f, 0.16f, 0.16f, 0.92f);
                slot.Title.text = this.T("锻造_自动合成空槽", "空");
                slot.Desc.text = "";
                slot.Count.text = "";
            }
        }

        // Sets the toggles without firing onValueChanged, so refreshing never runs the toggle
        // listeners, which would call RefreshUI again.
        this.五十倍速开关.SetIsOnWithoutNotify(this.五十倍速);
        this.高概率开关.SetIsOnWithoutNotify(this.高概率模式);
        this.开始按钮.interactable = !this.自动合成中;
        this.停止按钮.interactable = this.自动合成中;

        // Replaces any earlier message whenever a usable input quality exists, so messages such as
        // the missing-type notice survive only while nothing can be merged.
        if (inputQuality > 0)
        {
            this.最近状态文本 = this.F("锻造_自动合成当前输入品质", "当前输入品质：{0}品", new object[] { inputQuality });
            if (this.高概率模式)
            {
                this.最近状态文本 += "  " + this.F("锻造_自动合成高概率消耗", "高概率消耗：{0}", new object[]
                {
                    this.NumberText(this.GetHighProbCost(inputQuality))
                });
            }
        }
        // While running it shows attempts against the cap (at least 1); otherwise it shows the
        // stop text. The extra message goes on a second line when present.
        this.状态文本.text = (this.自动合成中 ?
            this.F("锻造_自动合成运行中", "运行中  尝试:{0}/{1}", new object[] { this.当前尝试次数, Mathf.Max(1, this.最大尝试次数) }) :
            this.StopText()) + ((string.IsNullOrEmpty(this.最近状态文本) ? "" : ("\n" + this.最近状态文本)));
        // Red only for the two shortage reasons; every other state uses white.
        this.状态文本.color = (this.当前停止原因 == StopReason.钻石不足 || this.当前停止原因 == StopReason.材料不足) ?
            new Color(1f, 0.45f, 0.45f, 1f) : Color.white;
    }

    /// <summary>
    /// Full-stretch child inset by the given edge offsets. Top and right are usually negative, for
    /// example 10, −42, −10, 10 insets 10 on three sides and 42 at the top.
    /// </summary>
    private RectTransform Stretch(string name, RectTransform parent, float left, float top, float right, float bottom)
    {
        RectTransform rt = new GameObject(name, new Type[] { typeof(RectTransform) }).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(left, bottom);
        rt.offsetMax = new Vector2(right, top);
        return rt;
    }

    /// <summary>
    /// Centered panel of fixed size, with anchors and pivot all at the middle of the parent.
    /// </summary>
    private RectTransform Panel(string name, RectTransform parent, Vector2 size, Color color)
    {
        RectTransform rt = new GameObject(name, new Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(Image) }).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.GetComponent<Image>().color = color;
        Vector2 v2;
        Vector2 v3 = v2 = new Vector2(0.5f, 0.5f);
        rt.pivot = v2;
        RectTransform rt2 = rt;
        rt.anchorMax = v3;
        rt2.anchorMin = v3;
        rt.sizeDelta = size;
        return rt;
    }

    /// <summary>
    /// Panel with explicit anchors, pivot and edge offsets, used for the areas that stretch with
    /// the root panel.
    /// </summary>
    private RectTransform Panel(string name, RectTransform parent, Color color, Vector2 offMin, Vector2 offMax, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot)
    {
        RectTransform rt = new GameObject(name, new Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(Image) }).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.GetComponent<Image>().color = color;
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.pivot = pivot;
        rt.offsetMin = offMin;
        rt.offsetMax = offMax;
        return rt;
    }

    /// <summary>
    /// Only size and colour are set, because the grid layout positions and sizes the cell.
    /// </summary>
    private RectTransform CellPanel(string name, RectTransform parent, Vector2 size, Color color)
    {
        RectTransform rt = new GameObject(name, new Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(Image) }).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.GetComponent<Image>().color = color;
        rt.sizeDelta = size;
        return rt;
    }

    /// <summary>
    /// Text anchored across the top of its parent. offMin holds the left and top offsets and offMax
    /// holds the right and bottom offsets, both measured downward from the top edge.
    /// </summary>
    private TextMeshProUGUI Txt(string name, RectTransform parent, int size, TextAlignmentOptions align, Vector2 offMin, Vector2 offMax)
    {
        TextMeshProUGUI txt = new GameObject(name, new Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI) }).GetComponent<TextMeshProUGUI>();
        txt.transform.SetParent(parent, false);
        txt.fontSize = (float)size;
        txt.alignment = align;
        txt.color = Color.white;
        if (this.默认字体 != null)
        {
            txt.font = this.默认字体;
        }
        RectTransform rt = txt.rectTransform;
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        // Swaps the y values, because Unity's offsetMin holds the bottom edge and offsetMax the
        // top.
        rt.offsetMin = new Vector2(offMin.x, offMax.y);
        rt.offsetMax = new Vector2(offMax.x, offMin.y);
        return txt;
    }

    /// <summary>
    /// Default-placed button for grid children, whose layout group overrides its position and size.
    /// </summary>
    private Button Btn(string name, RectTransform parent, string text)
    {
        return this.Btn(name, parent, text, Vector2.zero, new Vector2(160f, 36f), Vector2.zero, Vector2.zero, Vector2.zero);
    }

    /// <summary>
    /// Creates a button with a dark background, matching hover, press and disabled tints, and a
    /// centered label inset 6 by 4.
    /// </summary>
    private Button Btn(string name, RectTransform parent, string text, Vector2 pos, Vector2 size, Vector2 aMin, Vector2 aMax, Vector2 pivot)
    {
        RectTransform rt = new GameObject(name, new Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button) }).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchorMin = aMin;
        rt.anchorMax = aMax;
        rt.pivot = pivot;
        rt.sizeDelta = size;
        rt.anchoredPosition = pos;
        Image img = rt.GetComponent<Image>();
        img.color = new Color(0.2f, 0.23f, 0.27f, 1f);
        Button btn = rt.GetComponent<Button>();
        // normalColor matches the image colour; SetBtnState later changes the image colour for
        // selection, and the tint is applied over it.
        ColorBlock colors = btn.colors;
        colors.normalColor = img.color;
        colors.highlightedColor = new Color(0.28f, 0.31f, 0.36f, 1f);
        colors.pressedColor = new Color(0.18f, 0.21f, 0.25f, 1f);
        colors.selectedColor = colors.pressedColor;
        colors.disabledColor = new Color(0.15f, 0.15f, 0.15f, 0.8f);
        btn.colors = colors;

        TextMeshProUGUI label = new GameObject("Text", new Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI) }).GetComponent<TextMeshProUGUI>();
        label.transform.SetParent(rt, false);
        label.text = text;
        label.fontSize = 16f;
        label.alignment = TextAlignmentOptions.Center;
        label.color = Color.white;
        if (this.默认字体 != null)
        {
            label.font = this.默认字体;
        }
        label.rectTransform.anchorMin = Vector2.zero;
        label.rectTransform.anchorMax = Vector2.one;
        label.rectTransform.offsetMin = new Vector2(6f, 4f);
        label.rectTransform.offsetMax = new Vector2(-6f, -4f);
        return btn;
    }

    /// <summary>
    /// Toggle with a 22-unit box, a 14-unit check mark and a label 32 units to the right. The
    /// GameObject is named after the label text.
    /// </summary>
    private Toggle ToggleField(string text, RectTransform parent, Vector2 pos)
    {
        RectTransform rt = new GameObject(text, new Type[] { typeof(RectTransform), typeof(Toggle) }).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.sizeDelta = new Vector2(180f, 24f);
        rt.anchoredPosition = pos;

        Image bgImg = new GameObject("Bg", new Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(Image) }).GetComponent<Image>();
        bgImg.transform.SetParent(rt, false);
        bgImg.rectTransform.anchorMin = new Vector2(0f, 0.5f);
        bgImg.rectTransform.anchorMax = new Vector2(0f, 0.5f);
        bgImg.rectTransform.pivot = new Vector2(0f, 0.5f);
        bgImg.rectTransform.sizeDelta = new Vector2(22f, 22f);
        bgImg.color = new Color(0.18f, 0.19f, 0.22f, 1f);

        // The check mark is centered inside the box; the Toggle shows or hides it as its graphic.
        Image ck = new GameObject("Ck", new Type[] { typeof(RectTransform), typeof(CanvasRenderer), typeof(Image) }).GetComponent<Image>();
        ck.transform.SetParent(bgImg.transform, false);
        RectTransform cr = ck.rectTransform;
        RectTransform ckRt = ck.rectTransform;
        RectTransform ckRt2 = ck.rectTransform;
        Vector2 v2;
        Vector2 v3 = v2 = new Vector2(0.5f, 0.5f);
        ckRt2.pivot = v2;
        ckRt.anchorMax = v3;
        cr.anchorMin = v3;
        ck.rectTransform.sizeDelta = new Vector2(14f, 14f);
        ck.color = new Color(0.67f, 0.95f, 0.33f, 1f);

        TextMeshProUGUI label = this.Txt("Label", rt, 18, TextAlignmentOptions.Left, new Vector2(32f, 0f), Vector2.zero);
        label.text = text;

        // targetGraphic receives the hover and press tints, while graphic is faded in only when
        // the toggle is on.
        Toggle tg = rt.GetComponent<Toggle>();
        tg.targetGraphic = bgImg;
        tg.graphic = ck;
        return tg;
    }

    /// <summary>
    /// Selected buttons get a green background with dark text, others the default dark background
    /// with white text. Missing image or label components are skipped.
    /// </summary>
    private void SetBtnState(Button b, bool on)
    {
        if (b == null)
        {
            return;
        }
        Image img = b.GetComponent<Image>();
        if (img != null)
        {
            img.color = (on ? new Color(0.47f, 0.78f, 0.3f, 1f) : new Color(0.2f, 0.23f, 0.27f, 1f));
        }
        TextMeshProUGUI t = b.GetComponentInChildren<TextMeshProUGUI>(true);
        if (t != null)
        {
            t.color = (on ? new Color(0.08f, 0.11f, 0.08f, 1f) : Color.white);
        }
    }
}
