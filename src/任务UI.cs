/*
 * Drives the beginner-guide quest panel from the current step in 新手引导管理器.Instance. Each refresh
 * builds title and body text from localization keys with hardcoded fallbacks; certificate steps
 * are built from 资格证评估器 results, and a coloured reward paragraph is appended. Alongside the text,
 * a bouncing arrow is placed over the scene Button whose persistent onClick method name matches
 * the step's entry callback. Update re-evaluates the arrow every 0.15 s, and LateUpdate
 * repositions it, re-sorts it, or hides it when it is covered. The 当前指示 fields describe the single
 * live arrow, and 清理所有指示 must reset them before a new one is made. The panel is shown and hidden
 * by moving anchoredPosition, never by deactivating the object.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using 家园系统;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class 任务UI : MonoBehaviour
{
    [Header("对话UI引用（手动拖拽）")]
    public 对话UI 对话UI;

    [Header("简化任务UI（仅新手引导）")]
    public TextMeshProUGUI 标题;
    public TextMeshProUGUI 内容;
    public TextMeshProUGUI 任务序号;

    [Header("进度奖励（可选）")]
    public GameObject 镶嵌任务奖励宝石预制体;
    public GameObject 默认指示预制体;
    public GameObject 帮助;

    /// <summary>
    /// Gives the panel its own Canvas with overrideSorting, sorted one above the nearest ancestor
    /// canvas but never below 30. For example, a parent order of 10 gives max(30, 11) = 30, and a
    /// parent order of 40 gives 41. A GraphicRaycaster is added so the panel's children still
    /// receive pointer events once they sit under their own Canvas. Finally the panel is moved last
    /// among its siblings.
    /// </summary>
    private void 确保任务面板层级()
    {
        if (任务画布 == null)
        {
            任务画布 = GetComponent<Canvas>();
            if (任务画布 == null)
            {
                任务画布 = gameObject.AddComponent<Canvas>();
            }
        }

        // The search starts at the parent so that the panel's own Canvas, possibly just added, is
        // not returned.
        var parentCanvas = transform.parent != null ? transform.parent.GetComponentInParent<Canvas>() : null;
        任务画布.overrideSorting = true;
        任务画布.sortingLayerID = parentCanvas != null ? parentCanvas.sortingLayerID : 0;
        任务画布.sortingOrder = Mathf.Max(30, parentCanvas != null ? parentCanvas.sortingOrder + 1 : 30);

        if (GetComponent<GraphicRaycaster>() == null)
        {
            gameObject.AddComponent<GraphicRaycaster>();
        }

        transform.SetAsLastSibling();
    }

    /// <summary>
    /// The refresh runs first so text and arrows are current, then click_关闭 parks the panel off
    /// screen. Enabling the object therefore never shows the panel by itself; 显示任务ui has to place
    /// it.
    /// </summary>
    private void OnEnable()
    {
        // 页面重新打开后使用同一套安全刷新，避免成就完成态直接抢占焦点。
        请求安全刷新();
        click_关闭();

        // 刷新按钮缓存
        新版指示按钮缓存.Clear();
        场景按钮缓存 = null;
    }
    public void click_帮助()
    {
        帮助.SetActive(true);
    }

    #region 通用
    /// <summary>
    /// Chooses where the panel appears. A remembered drag position wins if it lies on screen.
    /// Otherwise the current position is kept if it is on screen, and if not, the fixed default is
    /// used. After click_关闭 the x value of -3000 is out of range, so the panel comes back at the
    /// default.
    /// </summary>
    public void 显示任务ui()
    {
        确保任务面板层级();
        var rt = GetComponent<RectTransform>();
        var dragger = GetComponent<拖拽UI>();
        // Without a RectTransform, parent canvas or parent RectTransform there is nothing to
        // measure against, so the position is left unchanged.
        if (rt == null) return;

        var canvas = transform.parent != null ? transform.parent.GetComponentInParent<Canvas>() : null;
        var canvasRt = canvas != null ? canvas.GetComponent<RectTransform>() : null;
        var parentRt = transform.parent as RectTransform;
        if (canvasRt == null || parentRt == null) return;

        // 任何在屏内的 anchoredPosition 都接受,不强制把位置 clamp 到锚点矩形原点
        var panelSize = rt.rect.size;
        var canvasSize = canvasRt.rect.size;
        // Rect sizes can be NaN or infinite before layout has run. The bounds below would then
        // reject or accept every point, so no move is made.
        if (float.IsNaN(panelSize.x) || float.IsNaN(panelSize.y) || float.IsInfinity(panelSize.x) || float.IsInfinity(panelSize.y) ||
            float.IsNaN(canvasSize.x) || float.IsNaN(canvasSize.y) || float.IsInfinity(canvasSize.x) || float.IsInfinity(canvasSize.y))
            return;

        // The bounds keep the panel's centre far enough in that the whole panel fits. With a
        // 1920×1080 canvas and a 400×300 panel, x must lie in [-760, 760] and y in [-390, 390], so
        // (-670, 370) is inside.
        float minX = -canvasSize.x / 2f + panelSize.x / 2f;
        float maxX = canvasSize.x / 2f - panelSize.x / 2f;
        float minY = -canvasSize.y / 2f + panelSize.y / 2f;
        float maxY = canvasSize.y / 2f - panelSize.y / 2f;

        bool 在屏内(Vector2 p) {
            if (float.IsNaN(p.x) || float.IsNaN(p.y) || float.IsInfinity(p.x) || float.IsInfinity(p.y)) return false;
            return p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY;
        }

        // Only a drag component that is enabled and has actually been dragged counts, so its
        // stored position is not used while it is still at its initial value.
        if (dragger != null && dragger.enabled && dragger.已拖拽过 && 在屏内(dragger.最近锚点位置))
        {
            rt.anchoredPosition = dragger.最近锚点位置;
            return;
        }

        if (!在屏内(rt.anchoredPosition))
        {
            rt.anchoredPosition = new Vector2(-670, 370);
        }
    }

    // 统一的「关闭当前任务面板」——由自定义关闭按钮调用。
    // 把面板滑出屏幕，清理指示并复位用户隐藏状态。
    public void click_关闭()
    {
        // Moves the panel far off screen but leaves it active, so Update keeps running and arrows
        // can be rebuilt on later refreshes.
        GetComponent<RectTransform>().anchoredPosition = new Vector2(-3000, 0);
        清理所有指示();
        // Clears the user-hide state, so the next refresh is free to show an arrow again.
        指示被用户隐藏 = false;
        指示隐藏时间 = 0f;
    }

    // 对话状态管理：任务UI整体滑出屏幕（保留gameObject活跃，只移动位置）
    public void 对话模式_隐藏()
    {
        清理所有指示();
        var rt = GetComponent<RectTransform>();
        if (rt == null) return;

        // 缓存原始锚点位置
        if (!__已记录原始位置)
        {
            __原始位置 = rt.anchoredPosition;
            __已记录原始位置 = true;
        }

        // 滑出屏幕（不销毁，后续恢复时瞬间回归）
        rt.anchoredPosition = new Vector2(-3000, 0);
    }

    public void 对话模式_恢复()
    {
        // When no position was recorded, 显示任务ui runs its normal placement instead.
        确保任务面板层级();
        var rt = GetComponent<RectTransform>();
        if (rt == null) return;

        if (__已记录原始位置)
        {
            rt.anchoredPosition = __原始位置;
        }
        else
        {
            显示任务ui();
        }
    }

    private Vector2 __原始位置;
    private bool __已记录原始位置;

    #endregion

    #region 进度状态
    /// <summary>
    /// Set by 隐藏当前引导指示. While it is true, 更新按钮指示 clears arrows instead of creating them. Update
    /// clears it after 指示隐藏持续时间 of unscaled time, and a step change also clears it.
    /// </summary>
    private bool 指示被用户隐藏;
    private float 指示隐藏时间 = 0f;
    /// <summary>
    /// Matches the 0.15 s refresh interval in Update, so a user hide suppresses roughly one refresh
    /// cycle before the arrow can reappear.
    /// </summary>
    private const float 指示隐藏持续时间 = 0.15f;
    private Canvas 任务画布;
    /// <summary>
    /// These 当前指示 fields describe the one live arrow. 清理所有指示 nulls the target, prefab, rect, canvas
    /// and entry, but not the top-snap flag or the offset.
    /// </summary>
    private GameObject 当前指示目标;
    private GameObject 当前指示预制体;
    private RectTransform 当前指示矩形;
    private Canvas 当前指示画布;
    private bool 当前指示贴顶;
    private Vector2 当前指示偏移;
    private float 指示刷新计时;
    private float 指示动画起点;
    /// <summary>
    /// Entry callback name stored when the arrow is built. LateUpdate passes it to 目标页面已打开 so the
    /// open-page check uses the same callback that chose the button.
    /// </summary>
    private string 当前指示入口;
    /// <summary>
    /// Result of a full scene Button scan, reused until 下次按钮扫描时间. A null value forces the next call
    /// to rescan.
    /// </summary>
    private UnityEngine.UI.Button[] 场景按钮缓存;
    private float 下次按钮扫描时间;
    /// <summary>
    /// A PointerEventData is reused across occlusion checks and rebuilt only when
    /// EventSystem.current changes.
    /// </summary>
    private EventSystem 指示事件系统;
    private PointerEventData 指示射线事件;

    void Start() {
        请求安全刷新();
    }

    #region 任务指示
    /// <summary>
    /// Starts at -1 so the first refresh always counts as a step change and clears any user hide.
    /// </summary>
    private int 上次任务步骤 = -1;

    /// <summary>
    /// 页面名 → 需闪烁的按钮、可选指示预制体（若未设则用默认指示预制体）
    /// </summary>
    [System.Serializable]
    public class 按钮指示配置
    {
        [System.Obsolete("不再用于触发检测，改为按任务序号")]
        public string 页面名;
        [Tooltip("当当前步骤编号等于此值时，在按钮上显示指示")]
        public int 触发序号;
        public GameObject 按钮;
        public GameObject 指示预制体;
        public bool 自动贴齐按钮顶部 = true;
        public Vector2 指示偏移 = new Vector2(0f, 8f);
    }

    [Header("任务按钮指示（将需打开的页面按钮拖入）")]
    public List<按钮指示配置> 按钮指示列表 = new List<按钮指示配置>();

    /// <summary>
    /// Uses unscaled time, so the hide timer and arrow refresh keep working while Time.timeScale is
    /// 0.
    /// </summary>
    private void Update()
    {
        // 用户隐藏后计时恢复
        if (指示被用户隐藏)
        {
            指示隐藏时间 += Time.unscaledDeltaTime;
            if (指示隐藏时间 >= 指示隐藏持续时间)
            {
                指示被用户隐藏 = false;
                指示隐藏时间 = 0f;
            }
        }

        // 始终刷新指示：某些任务（如31=天赋觉醒）依赖玩法系统异步触发
        指示刷新计时 += Time.unscaledDeltaTime;
        // The timer is reset to zero rather than reduced by the interval, so a long frame produces
        // one refresh, not a burst. A missing manager passes -1, which makes 更新按钮指示 clear the
        // arrows.
        if (指示刷新计时 >= 0.15f)
        {
            指示刷新计时 = 0f;
            更新按钮指示(新手引导管理器.Instance != null ? 新手引导管理器.Instance.当前任务序号 : -1);
        }
    }
    #endregion

    // 主刷新入口，供外部（如NewGuidePopup展示点击按钮/任务变化event时）调用
    public void 请求安全刷新()
    {
        显示当前引导任务();
    }

    /// <summary>
    /// With no manager, the panel is blanked. Otherwise the step number is updated first, then
    /// finished steps, certificate steps and ordinary steps each build their own text. Every path
    /// except the finished one ends in 更新按钮指示 through the text setters.
    /// </summary>
    public void 显示当前引导任务() {
        var mgr = 新手引导管理器.Instance;
        if (mgr == null) {
            清空();
            return;
        }
        int 现任务序号_ = mgr.当前任务序号;
        // A new step drops any user hide, so the new step's arrow can show immediately.
        if (现任务序号_ != 上次任务步骤) {
            指示被用户隐藏 = false;
            指示隐藏时间 = 0f;
            上次任务步骤 = 现任务序号_;
        }

        // 更新序号显示（H1）
        更新任务序号(现任务序号_);

        // 51步及以上引导已退场，不再显示/刷新任务面板。
        if (现任务序号_ >= 51)
        {
            显示任务文本_仅本地化("任务名_新手引导全部完成", "任务描述_新手引导全部完成");
            清理所有指示();
            return;
        }

        // Steps 39, 45, 47, 49 and 50 build text from 资格证评估器 results. All other steps use the
        // localized or hardcoded text path.
        switch (现任务序号_) {
            // 资格证任务（满足时显示实际值，不满足时显示已有/未满足）
            case 39: 显示资格证任务(现任务序号_, mgr); break;
            case 45: 显示资格证任务(现任务序号_, mgr); break;
            case 47: 显示资格证任务(现任务序号_, mgr); break;
            case 49: 显示资格证任务(现任务序号_, mgr); break;
            case 50: 显示资格证任务(现任务序号_, mgr); break;
            default:
                // 进度类（自动续发）
                if (现任务序号_ == 15) // 镶嵌宝石
                {
                    // Runs on every refresh request while the step is 15. Any exception is
                    // swallowed so that the quest text below is still shown.
                    try { mgr?.在镶嵌宝石任务进度发放一次宝石(镶嵌任务奖励宝石预制体); }
                    catch { }
                }
                if (现任务序号_ == 29)
                {
                    try { mgr.在抽取高品质佣兵任务刷新时自动检测(); } catch { }
                }
                显示通用任务(现任务序号_);
                break;
        }
    }

    /// <summary>
    /// Looks up keys 任务名_{n} and 任务描述_{n}, falling back to the hardcoded tables when a translation
    /// is empty. For step 19 with no translations, the title becomes "任意抽取1次" and the body becomes
    /// its hardcoded description. The extra hint goes after highlighting, so its rich-text tags are
    /// left untouched, and the reward paragraph is appended last.
    /// </summary>
    private void 显示通用任务(int 步骤) {
        string 标题key = $"任务名_{步骤}";
        string 描述key = $"任务描述_{步骤}";
        var 标题原文 = I2.Loc.LocalizationManager.GetTranslation(标题key);
        var 描述原文 = I2.Loc.LocalizationManager.GetTranslation(描述key);
        if (string.IsNullOrEmpty(标题原文)) 标题原文 = 获取任务硬编码名称(步骤);
        if (string.IsNullOrEmpty(描述原文)) 描述原文 = 获取任务硬编码描述(步骤);
        if (标题 != null) 标题.text = 文本高亮工具.应用高亮(标题原文 ?? "");
        if (内容 != null) {
            var 高亮描述 = 文本高亮工具.应用高亮(string.IsNullOrEmpty(描述原文) ? "" : 描述原文);
            高亮描述 = 附加任务补充提示(步骤, 高亮描述);
            内容.text = 高亮描述 + 构造奖励段落(步骤);
        }
        更新按钮指示(步骤);
    }

    /// <summary>
    /// Adds at most one extra hint. Steps 42 and 28 return early with their own line; steps 27 and
    /// 35 look up a key; every other step returns the text unchanged, with null turned into an
    /// empty string.
    /// </summary>
    private string 附加任务补充提示(int 步骤, string 内容文本)
    {
        if (步骤 == 42)
        {
            // A missing GamePlay instance counts as level 1, so the "≥ 50" hint is shown.
            int 冒险等级 = GamePlay.Instance?.冒险等级 ?? 1;
            if (冒险等级 < 50)
            {
                var 冒险ed = 翻译或空("通用_冒险等级");
                return 内容文本 + "\n<color=#A8D7C2>" + 冒险ed + " ≥ 50</color>";
            }
        }
        if (步骤 == 28 && 家园管理器.Instance != null && !家园管理器.Instance.种植系统已解锁())
        {
            return 内容文本 + "\n<color=#A8D7C2>" + 家园管理器.Instance.获取种植未解锁提示文本() + "</color>";
        }

        string key = null;
        if (步骤 == 27) key = "挂机提示";
        else if (步骤 == 35) key = "宝石合成任务提示";

        // No key for this step and no translation for the key both return the original text
        // without any separator.
        if (string.IsNullOrEmpty(key))
            return 内容文本 ?? "";

        string 补充文本 = I2.Loc.LocalizationManager.GetTranslation(key);
        if (string.IsNullOrEmpty(补充文本))
            return 内容文本 ?? "";

        string 原内容 = 内容文本 ?? "";
        // A newline is added only when there is existing text, so an empty description does not
        // start with a blank line.
        string 分隔 = string.IsNullOrEmpty(原内容) ? "" : "\n";
        // 补充提示用浅绿色，正文仍是深黑
        return 原内容 + 分隔 + "<size=92%><color=#A8D7C2>" + 补充文本 + "</color></size>";
    }

    /// <summary>
    /// Maps the step to a certificate level and evaluates its three thresholds. The lines are
    /// adventure level, team count at the level threshold, and dungeon scene plus difficulty; each
    /// met line gets a green completed tag. Any other step value falls back to mgr.当前考核证级.
    /// </summary>
    private void 显示资格证任务(int 步骤, 新手引导管理器 mgr) {
        // 以数据驱动方式获取该证级的完成条件与标题键
        var lvl = 步骤 == 39 ? 资格证等级.高级佣兵证 :
                  步骤 == 45 ? 资格证等级.专家级佣兵证 :
                  步骤 == 47 ? 资格证等级.大师级佣兵证 :
                  步骤 == 49 ? 资格证等级.王级佣兵证 :
                  步骤 == 50 ? 资格证等级.帝级佣兵证 : mgr.当前考核证级;
        var 评估 = 资格证评估器.评估(lvl);
        // 标题键优先取本地化，如“任务_高级佣兵证”，否则回退证级名
        string 标题key = lvl == 资格证等级.高级佣兵证 ? "任务_高级佣兵证" :
                              lvl == 资格证等级.专家级佣兵证 ? "任务_专家级佣兵证" :
                              lvl == 资格证等级.大师级佣兵证 ? "任务_大师级佣兵证" :
                              lvl == 资格证等级.王级佣兵证 ? "任务_王级佣兵证" :
                              lvl == 资格证等级.帝级佣兵证 ? "任务_帝级佣兵证" : null;
        var 标题文本 = I2.Loc.LocalizationManager.GetTranslation(标题key);
        if (string.IsNullOrEmpty(标题文本))
            标题文本 = lvl == 资格证等级.高级佣兵证 ? "高级佣兵证" :
                       lvl == 资格证等级.专家级佣兵证 ? "专家佣兵证" :
                       lvl == 资格证等级.大师级佣兵证 ? "大师佣兵证" :
                       lvl == 资格证等级.王级佣兵证 ? "王级佣兵证" :
                       lvl == 资格证等级.帝级佣兵证 ? "帝级佣兵证" : lvl.ToString();

        // 条件文本：若已达标，追加“（已完成）”
        // 条件1：冒险等级 ≥ X
        // 条件2：拥有N名Lv.[M]及以上佣兵
        // 条件3：解锁副本[场景][难度]
        var 冒险ed = 翻译或空("通用_冒险等级");
        var 副本解锁 = 翻译或空("任务_副本解锁");
        var 场景显示 = 翻译或空("地图_" + 评估.需求场景.ToString());
        string 难度key;
        // Difficulty 6 shares the key of 5 and then gets an "S" suffix, so a translation "X"
        // becomes "XS". If that translation is missing, the fallback becomes "地狱S". Values outside
        // 1–6 use the 普通 key but fall back to "难度" followed by the number.
        switch (评估.需求场景难度)
        {
            case 1: 难度key = "难度_简单"; break;
            case 2: 难度key = "难度_普通"; break;
            case 3: 难度key = "难度_困难"; break;
            case 4: 难度key = "难度_噩梦"; break;
            case 5: 难度key = "难度_地狱"; break;
            case 6: 难度key = "难度_地狱"; break;
            default: 难度key = "难度_普通"; break;
        }
        var 难度显示 = 翻译或空(难度key);
        if (评估.需求场景难度 == 6 && !string.IsNullOrEmpty(难度显示))
        {
            难度显示 += "S";
        }

        var 队友达标格式 = I2.Loc.LocalizationManager.GetTranslation("任务_队友达标格式");
        if (string.IsNullOrEmpty(队友达标格式)) 队友达标格式 = "拥有{0}名{1}{2}及以上佣兵";
        // The format arguments are team count, the literal "Lv." and the level threshold. With 3
        // and 20 the fallback format gives "拥有3名Lv.20及以上佣兵".
        var 队友达标行 = string.Format(队友达标格式, 评估.需求队伍人数, "Lv.", 评估.队友达标等级阈值);

        var 完成ed = I2.Loc.LocalizationManager.GetTranslation("任务状态_已完成");
        if (string.IsNullOrEmpty(完成ed)) 完成ed = "已完成";

        // 关键字占位兜底
        if (string.IsNullOrEmpty(冒险ed)) 冒险ed = "冒险等级";
        if (string.IsNullOrEmpty(副本解锁)) 副本解锁 = "解锁";
        if (string.IsNullOrEmpty(场景显示)) 场景显示 = 评估.需求场景.ToString();
        if (string.IsNullOrEmpty(难度显示)) 难度显示 = 评估.需求场景难度 == 6 ? "地狱S" : ("难度" + 评估.需求场景难度);

        string 已完成片段 = "<color=green>（" + 完成ed + "）</color>";
        // Each condition is met when the current value reaches the requirement exactly or exceeds
        // it.
        bool 条件A = 评估.当前冒险等级 >= 评估.需求冒险等级;
        bool 条件B = 评估.当前队伍人数 >= 评估.需求队伍人数;
        bool 条件C = 评估.当前场景难度解锁 >= 评估.需求场景难度;

        // 构造三行
        string 行A = string.Format("{0}≥{1}", 冒险ed, 评估.需求冒险等级) + (条件A ? 已完成片段 : "");
        string 行B = 队友达标行 + (条件B ? 已完成片段 : "");
        string 行C = 副本解锁 + 场景显示 + " " + 难度显示 + (条件C ? 已完成片段 : "");
        // 组装展示文本
        string 展示内容 = 行A + "\n" + 行B + "\n" + 行C;
        显示任务文本(标题文本, 展示内容 + 构造奖励段落(步骤), 步骤);

        // 若三条件满足，触发对话完成
        if ((条件A && 条件B && 条件C) && !mgr.正在播放对话)
        {
            mgr.尝试触发资格证完成();
        }
    }

    /// <summary>
    /// Used only when the 任务名_{n} translation is empty. Steps outside 1–50 get "任务" followed by the
    /// number.
    /// </summary>
    private string 获取任务硬编码名称(int 步骤) {
        switch (步骤) {
            case 1: return "唤醒佣兵";
            case 2: return "观战初体验";
            case 3: return "战利品";
            case 4: return "穿戴装备";
            case 5: return "击败Boss";
            case 6: return "冒险等级达2";
            case 7: return "移动窗口";
            case 8: return "缩放战场";
            case 9: return "打开资源面板";
            case 10: return "招募佣兵";
            case 11: return "队伍管理";
            case 12: return "家园界面";
            case 13: return "修建英雄公寓";
            case 14: return "入驻佣兵";
            case 15: return "镶嵌宝石";
            case 16: return "冒险等级达5";
            case 17: return "场景探索";
            case 18: return "打开幸运市集";
            case 19: return "任意抽取1次";
            case 20: return "整理背包";
            case 21: return "自动拾取";
            case 22: return "自动出售";
            case 23: return "DPS统计";
            case 24: return "建造远征营帐";
            case 25: return "添加词条";
            case 26: return "装备锁定";
            case 27: return "困难模式";
            case 28: return "种植作物";
            case 29: return "抽取高品质佣兵";
            case 30: return "冒险等级达10";
            case 31: return "天赋觉醒";
            case 32: return "转职";
            case 33: return "商店赐福";
            case 34: return "出怪方式";
            case 35: return "宝石合成";
            case 36: return "图鉴";
            case 37: return "显示设置";
            case 38: return "仓库扩展";
            case 39: return "高级佣兵证";
            case 40: return "噩梦模式征服";
            case 41: return "家园发展";
            case 42: return "传奇Boss";
            case 43: return "天赋精通";
            case 44: return "冒险等级达30";
            case 45: return "专家佣兵证";
            case 46: return "地狱模式突破";
            case 47: return "大师佣兵证";
            case 48: return "传说之路";
            case 49: return "王级佣兵证";
            case 50: return "帝级佣兵证";
            default: return $"任务{步骤}";
        }
    }

    /// <summary>
    /// Only steps 19 and 29 have a hardcoded description. Any other step yields an empty body when
    /// its translation is missing.
    /// </summary>
    private string 获取任务硬编码描述(int 步骤) {
        switch (步骤) {
            case 19: return "任意抽取1次即可完成（单抽/十连/五十连均可），进入任务时若已抽过会自动完成。";
            case 29: return "拥有3位品质≥3的佣兵。";
            default: return "";
        }
    }

    // 对外自由设置（供NewGuidePopup调用）
    public void 显示任务文本(string 标题文本, string 内容文本, int 步骤 = -1) {
        if (标题 != null) 标题.text = 文本高亮工具.应用高亮(标题文本 ?? "");
        if (内容 != null) 内容.text = 文本高亮工具.应用高亮(内容文本 ?? "");
        更新按钮指示(步骤);
    }

    /// <summary>
    /// A missing title translation shows the key itself, but a missing body translation shows
    /// nothing.
    /// </summary>
    public void 显示任务文本_本地化(string 标题Key, string 内容Key, int 步骤 = -1) {
        if (标题 != null) 标题.text = 文本高亮工具.应用高亮(翻译或占位(标题Key));
        var 内容原文 = 翻译或空(内容Key);
        if (内容 != null) 内容.text = 文本高亮工具.应用高亮(内容原文);
        更新按钮指示(步骤);
    }

    // 支持“优先本地化，缺失则回退硬编码文本”
    public void 显示任务文本_本地化或回退(string 标题Key, string 标题回退, string 内容Key, string 内容回退, int 步骤 = -1) {
        if (标题 != null) {
            var tTitle = string.IsNullOrEmpty(标题Key) ? null : I2.Loc.LocalizationManager.GetTranslation(标题Key);
            var 标题文本 = !string.IsNullOrEmpty(tTitle) ? tTitle : (标题回退 ?? "");
            标题.text = 文本高亮工具.应用高亮(标题文本);
        }
        if (内容 != null) {
            var tContent = string.IsNullOrEmpty(内容Key) ? null : I2.Loc.LocalizationManager.GetTranslation(内容Key);
            var 内容文本 = !string.IsNullOrEmpty(tContent) ? tContent : (内容回退 ?? "");
            内容.text = 文本高亮工具.应用高亮(内容文本);
            更新按钮指示(步骤);
        }
    }

    public void 清空() {
        if (标题 != null) 标题.text = "";
        if (内容 != null) 内容.text = "";
        if (任务序号 != null) 任务序号.text = "";
        清理所有指示();
    }

    // 显示任务文本（只设置键，不追加奖励段落）
    private void 显示任务文本_仅本地化(string 标题Key, string 内容Key)
    {
        string 标题文本 = string.IsNullOrEmpty(标题Key) ? null : I2.Loc.LocalizationManager.GetTranslation(标题Key);
        string 内容文本 = string.IsNullOrEmpty(内容Key) ? null : I2.Loc.LocalizationManager.GetTranslation(内容Key);

        if (标题 != null)
            标题.text = string.IsNullOrEmpty(标题文本) ? "" : 标题文本;
        if (内容 != null)
            内容.text = string.IsNullOrEmpty(内容文本) ? "" : 内容文本;
    }


    // 更新任务序号显示（H1）
    private void 更新任务序号(int 序号) {
        if (任务序号 == null) return;
        if (序号 >= 51)
        {
            任务序号.text = "";
            return;
        }
        任务序号.text = 序号 > 0 ? $"{序号}" : "";
    }

    // 构建带颜色的奖励文本段落，返回字符串
    private string 构造奖励段落(int 步骤) {
        string 金币ed = 翻译或空("通用_金币");
        string 钻石ed = 翻译或空("通用_钻石");
        int 金币 = 0, 钻石 = 0;
        string 额外资源类型 = null;
        int 额外资源数量 = 0;
        switch (步骤) {
            case 1: 金币 = 2000; break;
            case 2: 金币 = 2000; break;
            case 3: 金币 = 2000; break;
            case 4: 钻石 = 4000; break;
            case 5: 金币 = 10000; break;
            case 6: 额外资源类型 = "树枝"; 额外资源数量 = 50; break;
            case 7: 金币 = 10000; break;
            case 8: 钻石 = 4000; break;
            case 9: 额外资源类型 = "灵魂石"; 额外资源数量 = 10000; break;
            case 10: 额外资源类型 = "简历"; 额外资源数量 = 15; break;
            case 11: 金币 = 10000; break;
            case 12: 钻石 = 4000; break;
            case 13: 额外资源类型 = "树枝"; 额外资源数量 = 50; break;
            case 14: 额外资源类型 = "宝石"; 额外资源数量 = 1; break;
            case 15: 金币 = 10000; break;
            case 16: 钻石 = 4000; break;
            case 17: 金币 = 10000; break;
            case 18: 钻石 = 4000; break;
            case 19: 额外资源类型 = "胡桃"; 额外资源数量 = 300; break;
            case 20: 金币 = 10000; break;
            case 21: 钻石 = 4000; break;
            case 22: 金币 = 10000; break;
            case 23: 钻石 = 4000; break;
            case 24: 额外资源类型 = "树枝"; 额外资源数量 = 100; break;
            case 25: 金币 = 10000; break;
            case 26: 钻石 = 4000; break;
            case 27: 金币 = 10000; break;
            case 28: 额外资源类型 = "水"; 额外资源数量 = 500; break;
            case 29: 额外资源类型 = "简历"; 额外资源数量 = 15; break;
            case 30: 钻石 = 4000; break;
            case 31: 金币 = 20000; break;
            case 32: 钻石 = 8000; break;
            case 33: 金币 = 20000; break;
            case 34: 钻石 = 8000; break;
            case 35: 金币 = 20000; break;
            case 36: 钻石 = 8000; break;
            case 37: 金币 = 20000; break;
            case 38: 钻石 = 8000; break;
            case 39: 钻石 = 30000; break;
            case 40: 金币 = 30000; break;
            case 41: 额外资源类型 = "树枝"; 额外资源数量 = 200; break;
            case 42: 钻石 = 15000; break;
            case 43: 金币 = 30000; break;
            case 44: 钻石 = 15000; break;
            case 45: 钻石 = 60000; break;
            case 46: 金币 = 50000; break;
            case 47: 钻石 = 90000; break;
            case 48: 金币 = 100000; 钻石 = 50000; break;
            case 49: 钻石 = 120000; break;
            case 50: 金币 = 200000; 钻石 = 100000; break;

        }

        if (额外资源类型 != null && 额外资源数量 > 0)
        {
            var 额外标题 = 翻译或空("冒险_奖励");
            // Looks for a 资源_{type} translation first, then a per-type key, and finally uses the
            // raw type string.
            var 额外名称 = 获取奖励资源显示名(额外资源类型);
            if (string.IsNullOrEmpty(额外名称))
                额外名称 = 额外资源类型;
            var 额外行 = $"<color={"#F6C24E"}>{额外标题}：{额外名称}×{额外资源数量}</color>";
            return "\n\n" + 额外行;
        }

        string 金币行 = (金币 > 0 && !string.IsNullOrEmpty(金币ed)) ? $"<color={"#F6C24E"}>{金币ed} +{金币}</color>" : "";
        string 钻石行 = (钻石 > 0 && !string.IsNullOrEmpty(钻石ed)) ? $"<color={"#F6C24E"}>{钻石ed} +{钻石}</color>" : "";
        // 完全不带“奖励：”标题，仅保留数值；每项占二行中的一行
        return "\n\n" + (string.IsNullOrEmpty(金币行) ? "" : 金币行) + "\n" + (string.IsNullOrEmpty(钻石行) ? "" : 钻石行);
    }

    #region 按钮闪烁指示

    private readonly List<GameObject> 已实例化指示 = new List<GameObject>();
    private readonly Dictionary<int, GameObject> 新版指示按钮缓存 = new Dictionary<int, GameObject>();
    /// <summary>
    /// Reused buffer for GetWorldCorners, so the per-frame visibility check does not allocate.
    /// </summary>
    private readonly Vector3[] 按钮四角 = new Vector3[4];
    private readonly List<RaycastResult> 指示射线结果 = new List<RaycastResult>();

    // 更新按钮指示显示/隐藏
    private void 更新按钮指示(int 步骤)
    {
        var 引导 = 新手引导管理器.Instance;
        // Invalid steps, a user hide or a playing dialog all remove the arrow, so one never shows
        // over a conversation.
        if (步骤 <= 0 || 步骤 >= 51 || 指示被用户隐藏 || (引导 != null && 引导.正在播放对话))
        {
            清理所有指示();
            return;
        }

        var 按钮 = 获取新版指示目标按钮(步骤);
        var 配置 = 按钮指示列表?.Find(x => x != null && x.触发序号 == 步骤);
        if (!使用新版指示映射(步骤))
        {
            按钮 = 配置 != null ? 配置.按钮 : null;
        }
        var 预制体 = 配置 != null ? 配置.指示预制体 : null;
        // With no prefab on the matching config, 获取步骤指示预制体 falls back to the default or the first
        // configured prefab.
        if (预制体 == null) 预制体 = 获取步骤指示预制体(步骤);

        // Once the target page is open, the arrow is removed, since its entry button has done its
        // job.
        if (!按钮可操作且可见(按钮) || 预制体 == null || 目标页面已打开(步骤))
        {
            清理所有指示();
            return;
        }

        当前指示贴顶 = 配置 != null ? 配置.自动贴齐按钮顶部 : true;
        当前指示偏移 = 配置 != null ? 配置.指示偏移 : new Vector2(0f, 8f);
        当前指示入口 = 获取步骤入口回调(步骤);

        // 同一步骤重复进入任务面板时保持现有图标，避免刷新时闪烁。
        if (当前指示目标 == 按钮 && 当前指示预制体 == 预制体 && 当前指示矩形 != null) return;

        清理所有指示();
        实例化任务指示(按钮, 预制体, 当前指示贴顶, 当前指示偏移);
        // 清理所有指示 nulled 当前指示入口, so it is set again here for LateUpdate's open-page check.
        当前指示入口 = 获取步骤入口回调(步骤);
    }

    // 实例化指示动画（垂直方向，彻底避免渲染遮挡）
    private void 实例化任务指示(GameObject 按钮, GameObject 指示预制体, bool 自动贴齐按钮顶部, Vector2 指示偏移)
    {
        if (按钮 == null || 指示预制体 == null) return;
        var 容器 = new GameObject("任务指示", typeof(RectTransform), typeof(LayoutElement), typeof(Canvas), typeof(CanvasGroup));
        容器.transform.SetParent(按钮.transform, false);
        var 布局 = 容器.GetComponent<LayoutElement>();
        布局.ignoreLayout = true;
        当前指示矩形 = 容器.GetComponent<RectTransform>();
        当前指示画布 = 容器.GetComponent<Canvas>();
        var 光标组 = 容器.GetComponent<CanvasGroup>();
        光标组.blocksRaycasts = false;
        光标组.interactable = false;
        当前指示矩形.anchorMin = 当前指示矩形.anchorMax = new Vector2(0.5f, 0.5f); // 指示底边中心贴到按钮位置中心
        当前指示矩形.pivot = new Vector2(0.5f, 0f);           // 指示水平中心对齐，底部为缩放锚点
        当前指示矩形.sizeDelta = new Vector2(24, 24);         // 只使资源的箭头尖端指向按钮，背景透明区不参与布局

        // 资源已经定义箭头朝向；只提取箭头本身，避免整张纹理的透明边框扩大图标。
        var 箭头源 = 指示预制体.GetComponentInChildren<SpriteRenderer>(true);
        if (箭头源 != null && 箭头源.sprite != null) {
            var 箭头对象 = new GameObject("箭头", typeof(RectTransform), typeof(Image));
            箭头对象.transform.SetParent(容器.transform, false);
            var 箭头矩形 = 箭头对象.GetComponent<RectTransform>();
            箭头矩形.anchorMin = 箭头矩形.anchorMax = new Vector2(0.5f, 0.5f);
            箭头矩形.sizeDelta = new Vector2(24, 24);
            箭头矩形.localRotation = 箭头源.transform.localRotation;
            var 箭头图片 = 箭头对象.GetComponent<Image>();
            箭头图片.sprite = 箭头源.sprite;
            箭头图片.color = 箭头源.color;
            箭头图片.preserveAspect = true;
            箭头图片.raycastTarget = false;
        } else {
            // 自定义预制体保持兼容，但仍禁止其自身的触发或遮挡。
            var 兼容实例 = Instantiate(指示预制体, 容器.transform, false);
            if (兼容实例.transform is RectTransform 兼容矩形) {
                兼容矩形.anchorMin = 兼容矩形.anchorMax = new Vector2(0.5f, 0.5f);
                兼容矩形.anchoredPosition = Vector2.zero;
            }
            foreach (var 图形 in 兼容实例.GetComponentsInChildren<Graphic>(true)) 图形.raycastTarget = false;
            foreach (var 选择组件 in 兼容实例.GetComponentsInChildren<Selectable>(true)) 选择组件.interactable = false;
        }
        // 确保指示层不遮挡点击
        容器.layer = 按钮.layer;
        foreach (var t in 容器.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = 按钮.layer;
        当前指示目标 = 按钮;
        当前指示预制体 = 指示预制体;
        当前指示贴顶 = 自动贴齐按钮顶部;
        当前指示偏移 = 指示偏移;
        // The bounce animation in 更新指示位置 measures elapsed time from here.
        指示动画起点 = Time.unscaledTime;
        已实例化指示.Add(容器);
        更新指示位置();
    }

    /// <summary>
    /// Runs after Update and layout each frame, and removes the arrow as soon as its button becomes
    /// unusable, a dialog starts, or the page behind the stored entry callback opens.
    /// </summary>
    private void LateUpdate()
    {
        if (当前指示矩形 == null) return;
        var 引导 = 新手引导管理器.Instance;
        if (!按钮可操作且可见(当前指示目标) || (引导 != null && (引导.正在播放对话 || 目标页面已打开(引导.当前任务序号, 当前指示入口))))
        {
            清理所有指示();
            return;
        }

        更新指示位置();
    }

    /// <summary>
    /// Re-sorts, positions and shows or hides the arrow each frame. It returns early when the
    /// target is not a RectTransform.
    /// </summary>
    private void 更新指示位置()
    {
        if (当前指示矩形 == null || !(当前指示目标?.transform is RectTransform 目标矩形)) return;

        // 在每帧最终 UI 绘制结果稳定后校准排序；不要只在实例化时读取层级，
        // 某些招募面板会在进度刷新/切页后重排子节点。
        if (当前指示画布 != null)
        {
            // The walk climbs to the first canvas that is root or sorts independently, because
            // nested canvases without overrideSorting take their order from that ancestor. The
            // result is one above it, clamped to 32767, the largest value sortingOrder accepts.
            var 目标画布 = 当前指示目标.GetComponentInParent<Canvas>();
            // 只向上取首个根画布或独立排序的画布。
            while (目标画布 != null && !目标画布.isRootCanvas && !目标画布.overrideSorting)
                目标画布 = 目标画布.transform.parent != null ? 目标画布.transform.parent.GetComponentInParent<Canvas>() : null;
            当前指示画布.overrideSorting = true;
            当前指示画布.sortingLayerID = 目标画布 != null ? 目标画布.sortingLayerID : 0;
            当前指示画布.sortingOrder = 目标画布 != null ? Mathf.Min(32767, 目标画布.sortingOrder + 1) : 1;
        }

        // The anchor is the button centre and the pivot is the arrow's bottom, so adding half the
        // button height puts the arrow's base on the button's top edge.
        float 上下 = 当前指示贴顶 ? 目标矩形.rect.height * 0.5f : 0f;
        // The bounce is 2·(1 − cos(4πt)), which runs from 0 to 4 units with a 0.5 s period: 0 at t
        // = 0, 2 at 0.125 s and 4 at 0.25 s. With the default (0, 8) offset and a 40-high button,
        // y moves between 28 and 32.
        float 动画 = 2f * (1f - Mathf.Cos((Time.unscaledTime - 指示动画起点) * Mathf.PI * 4f));
        当前指示矩形.anchoredPosition = 当前指示偏移 + new Vector2(0f, 上下 + 动画);

        // 检查该箭头尖端及其指向的按钮中心是否被当前可见的全屏/UI 父面板遮挡。
        // 若被遮挡，隐藏指示箭头；遮挡消失后由调用方继续正常刷新显示。
        if (当前指示画布 != null)
        {
            var 目标Canvas = 当前指示目标.GetComponentInParent<Canvas>()?.rootCanvas;
            // Screen Space Overlay canvases must use a null camera with RectTransformUtility;
            // other modes use the root canvas's worldCamera.
            Camera 命中相机 = (目标Canvas != null && 目标Canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                              ? 目标Canvas.worldCamera : null;
            var 目标屏幕中心 = RectTransformUtility.WorldToScreenPoint(命中相机, 目标矩形.TransformPoint(目标矩形.rect.center));
            var 指示屏幕中心 = RectTransformUtility.WorldToScreenPoint(命中相机, 当前指示矩形.TransformPoint(当前指示矩形.rect.center));
            // Only the canvas is disabled, not destroyed, so the arrow reappears by itself once
            // neither point is covered.
            当前指示画布.enabled = !指示位置被界面遮挡(目标屏幕中心, true)
                                 && !指示位置被界面遮挡(指示屏幕中心, false);
        }
    }

    // 取该位置上最前面的 GraphicRaycaster 命中结果判定是否被其他界面遮挡。
    private bool 指示位置被界面遮挡(Vector2 屏幕位置, bool 检查按钮)
    {
        var 事件系统 = EventSystem.current;
        var 射线器 = 当前指示目标 != null ? 当前指示目标.GetComponentInParent<GraphicRaycaster>() : null;
        // Without an EventSystem or an active GraphicRaycaster above the button, nothing can be
        // tested, so the point is reported as uncovered.
        if (事件系统 == null || 射线器 == null || !射线器.isActiveAndEnabled) return false;
        if (指示事件系统 != 事件系统 || 指示射线事件 == null)
        {
            指示事件系统 = 事件系统;
            指示射线事件 = new PointerEventData(事件系统);
        }
        指示射线事件.position = 屏幕位置;
        指示射线结果.Clear();
        事件系统.RaycastAll(指示射线事件, 指示射线结果);
        foreach (var 射线结果 in 指示射线结果)
        {
            if (!(射线结果.module is GraphicRaycaster) || 射线结果.gameObject == null) continue;
            var 命中 = 射线结果.gameObject.transform;
            // 目标按钮及其子节点视为安全；其他命中的 UI 阻止显示。
            if (命中 == 当前指示目标.transform || 命中.IsChildOf(当前指示目标.transform)) return false;
            if (!检查按钮 && 当前指示目标.transform.IsChildOf(命中)) return false;
            return true;
        }
        return 检查按钮;
    }

    /// <summary>
    /// The step is not used: the default prefab wins, otherwise the first config that has any
    /// prefab.
    /// </summary>
    private GameObject 获取步骤指示预制体(int 步骤)
    {
        if (默认指示预制体 != null)
            return 默认指示预制体;
        if (按钮指示列表 != null)
        {
            foreach (var 配置 in 按钮指示列表)
            {
                if (配置?.指示预制体 != null)
                    return 配置.指示预制体;
            }
        }
        return null;
    }

    private bool 使用新版指示映射(int 步骤)
    {
        // 1-50 使用页面级入口映射；51+ 新手引导全部完成，任务面板不再使用旧序号。
        return 步骤 >= 1 && 步骤 <= 50;
    }

    // 每个任务只指向一个明确的页面入口。这里搜索场景内的按钮，
    // 但不接受帮助、提示、指示、引导等辅助按钮。
    private GameObject 获取新版指示目标按钮(int 步骤)
    {
        var 入口回调 = 获取步骤入口回调(步骤);
        if (string.IsNullOrEmpty(入口回调)) return null;

        if (新版指示按钮缓存.TryGetValue(步骤, out var 缓存按钮) && 按钮可操作且可见(缓存按钮) && 按钮具有回调(缓存按钮.GetComponent<UnityEngine.UI.Button>(), 入口回调))
            return 缓存按钮;

        foreach (var 候选 in 获取场景按钮())
        {
            if (候选 == null || 是提示或引导按钮(候选.gameObject) || !按钮可操作且可见(候选.gameObject))
                continue;
            if (!按钮具有回调(候选, 入口回调)) continue;
            新版指示按钮缓存[步骤] = 候选.gameObject;
            return 候选.gameObject;
        }

        // 家园页左侧天赋/转职复合图标没有公开装配引用，改为查找对应的替代入口按钮。
        if (入口回调 == "click_天赋" || 入口回调 == "Click_转职按钮")
        {
            foreach (var 候选 in 获取场景按钮())
            {
                if (候选 != null && 按钮具有回调(候选, "") && 按钮可操作且可见(候选.gameObject))
                    return 候选.gameObject;
            }
        }

        // 镶嵌菜单可能被隐藏。若目标按钮位于已隐藏的菜单节点下，改为查找替代入口按钮。
        bool 镶嵌锻造隐藏菜单目标 = false;
        foreach (var 候选 in 获取场景按钮())
        {
            if (!按钮具有回调(候选, 入口回调)) continue;
            for (var 父级 = 候选.transform.parent; 父级 != null; 父级 = 父级.parent)
            {
                // A parent named 要隐藏的控件 that is inactive marks a matching button as unreachable,
                // which enables the fallback search below.
                if (父级.name == "要隐藏的控件" && !父级.gameObject.activeSelf)
                    镶嵌锻造隐藏菜单目标 = true;
            }
        }
        if (镶嵌锻造隐藏菜单目标)
        {
            foreach (var 候选 in 获取场景按钮())
            {
                if (候选 != null && 按钮具有回调(候选, "") && 按钮可操作且可见(候选.gameObject))
                    return 候选.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Maps a step to the exact persistent onClick method name of its entry button. Matching is
    /// case-sensitive, so "click_资源" and "Click_掉率" must match the inspector listeners exactly. A
    /// null result means no arrow.
    /// </summary>
    private string 获取步骤入口回调(int 步骤)
    {
        switch (步骤)
        {
            // 背包相关任务统一指向主栏背包按钮。
            case 3:
            case 4:
            case 20:
            case 21:
            case 22:
            case 26:
            case 38:
                return "Click_打开背包";

            // 冒险等级与Boss类任务指向掉率页。
            case 5:
            case 6:
            case 16:
            case 30:
            case 44:
            case 48:
                return "Click_掉率";

            // 冒险等级达50后(42)需打开地图并点击地图内的传奇Boss入口。
            case 42:
                // Below level 50 the arrow points at 掉率. At 50 or above it points at the map
                // button, and once the map is open it points at the in-map entry instead.
                var 当前冒险等级_ = GamePlay.Instance?.冒险等级 ?? 1;
                return 当前冒险等级_ >= 50
                    ? (层级.Instance?.地图UI?.activeInHierarchy == true ? "点击传奇BOSS" : "Click_地图")
                    : "Click_掉率";

            // 设置与统计入口
            case 8:
            case 37:
                return "Click_设置";
            case 9:
                return "click_资源";

            // 佣兵获取与组队
            case 10:
            case 18:
            case 19:
            case 29:
                return "Click_招募";
            case 11:
                return "Click_队伍";

            // 家园系统
            case 12:
            case 13:
            case 14:
            case 24:
            case 41:
                return "Click_家园";
            case 28:
                // If the adventure level is below 种植解锁冒险等级, the arrow points at 掉率 instead of the
                // home button.
                return 家园管理器.Instance != null && (GamePlay.Instance?.冒险等级 ?? 1) < 家园管理器.Instance.种植解锁冒险等级
                    ? "Click_掉率"
                    : "Click_家园";

            // 锻造工坊
            case 15:
            case 25:
            case 35:
                return "Click_锻造";

            // 地图难度
            case 17:
            case 27:
            case 34:
            case 40:
            case 46:
                return "Click_地图";

            // DPS面板与特性/转职面板
            case 23:
                return "click_dps图标";
            case 31:
            case 43:
                return "click_天赋";
            case 32:
                return "Click_转职按钮";
            case 33:
                return "Click_商店";
            case 36:
                return "Click_图鉴";

            // 资格证考核
            case 39:
            case 45:
            case 47:
            case 49:
            case 50:
                return 获取资格证入口回调(步骤);

            default:
                return null;
        }
    }

    // 与任务文本相同的阈值优先级：冒险等级 -> 队伍人数 -> 副本难度。
    private string 获取资格证入口回调(int 步骤)
    {
        var lvl = 步骤 == 39 ? 资格证等级.高级佣兵证 :
                  步骤 == 45 ? 资格证等级.专家级佣兵证 :
                  步骤 == 47 ? 资格证等级.大师级佣兵证 :
                  步骤 == 49 ? 资格证等级.王级佣兵证 : 资格证等级.帝级佣兵证;
        var 评估 = 资格证评估器.评估(lvl);
        if (评估.当前冒险等级 < 评估.需求冒险等级) return "Click_掉率";
        if (评估.当前队伍人数 < 评估.需求队伍人数) return "Click_队伍";
        if (评估.当前场景难度解锁 < 评估.需求场景难度) return "Click_地图";
        return null;
    }

    private UnityEngine.UI.Button[] 获取场景按钮()
    {
        // Rescans at most once per second of unscaled time, including inactive buttons, since a
        // full scene search is costly.
        if (场景按钮缓存 == null || Time.unscaledTime >= 下次按钮扫描时间)
        {
            场景按钮缓存 = FindObjectsByType<UnityEngine.UI.Button>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            下次按钮扫描时间 = Time.unscaledTime + 1f;
        }
        return 场景按钮缓存;
    }

    /// <summary>
    /// Only inspector-assigned persistent listeners are inspected. Listeners added with AddListener
    /// at runtime are invisible here, and listeners whose state is Off do not count.
    /// </summary>
    private bool 按钮具有回调(UnityEngine.UI.Button 按钮, string 方法)
    {
        if (按钮 == null) return false;

        for (int i = 0; i < 按钮.onClick.GetPersistentEventCount(); i++)
        {
            if (按钮.onClick.GetPersistentMethodName(i) == 方法 && 按钮.onClick.GetPersistentListenerState(i) != UnityEngine.Events.UnityEventCallState.Off)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A button is usable when it is active, enabled and interactable, and when no ancestor
    /// CanvasGroup is nearly transparent, non-blocking or non-interactable. Its canvas must be
    /// active and its screen rectangle must overlap the screen; for example, corners all at
    /// negative x give a maximum x of 0 or less and the button is rejected.
    /// </summary>
    private bool 按钮可操作且可见(GameObject 对象)
    {
        if (对象 == null || !对象.activeInHierarchy) return false;
        var 按钮 = 对象.GetComponent<UnityEngine.UI.Button>();
        if (按钮 == null || !按钮.isActiveAndEnabled || !按钮.IsInteractable()) return false;

        // 按钮容器的透明父节点不能接受点击；纯视觉父节点不会影响 CanvasGroup。
        foreach (var 布局 in 对象.GetComponentsInParent<CanvasGroup>())
        {
            if (布局.alpha <= 0.01f || !布局.blocksRaycasts || !布局.interactable) return false;
        }

        var 画布 = 对象.GetComponentInParent<Canvas>();
        if (画布 == null || !画布.isActiveAndEnabled || !(对象.transform is RectTransform 矩形)) return false;

        // 屏幕空间相机为 null 是 Unity 标记的正确用法；不能再把所有按钮误判为屏外。
        var 相机 = 画布.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : 画布.rootCanvas.worldCamera;
        矩形.GetWorldCorners(按钮四角);
        Vector2 最小 = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 最大 = new Vector2(float.MinValue, float.MinValue);
        foreach (var 角 in 按钮四角)
        {
            var 点 = RectTransformUtility.WorldToScreenPoint(相机, 角);
            最小 = Vector2.Min(最小, 点);
            最大 = Vector2.Max(最大, 点);
        }
        return 最大.x > 0 && 最大.y > 0 && 最小.x < Screen.width && 最小.y < Screen.height;
    }

    /// <summary>
    /// Translates the entry callback into the page object it opens and reports whether that page is
    /// active in the hierarchy. The home page is checked through 家园管理器 when one exists. Unknown or
    /// null callbacks report closed.
    /// </summary>
    private bool 目标页面已打开(int 步骤, string 入口回调 = null)
    {
        var ui = 层级.Instance;
        if (ui == null) return false;

        // 使用当前任务的入口按钮判断；不要依赖 mgr.正在播放对话，
        // 用户提前打开页面时播放框可能正在挂起或已关闭。
        var 回调 = 入口回调 ?? 获取步骤入口回调(步骤);
        var 页面 = 回调 == "Click_打开背包" ? ui.背包
            : 回调 == "Click_掉率" ? ui.冒险UI
            : 回调 == "Click_设置" ? ui.设置UI
            : 回调 == "click_资源" ? ui.资源UI
            : 回调 == "Click_招募" ? ui.招募UI
            : 回调 == "Click_队伍" ? ui.队伍管理ui
            : 回调 == "Click_锻造" ? ui.锻造UI
            : 回调 == "Click_地图" ? ui.地图UI
            : 回调 == "click_天赋" ? ui.天赋UI
            : 回调 == "点击传奇BOSS" ? ui.地图UI?.GetComponent<地图>()?.传奇BOSSUI
            : 回调 == "Click_转职按钮" ? ui.转职UI
            : 回调 == "Click_商店" ? ui.商店UI
            : 回调 == "Click_图鉴" ? ui.图鉴ui
            : null;

        if (回调 == "Click_家园")
            return 家园管理器.Instance != null ? 家园管理器.Instance.是否显示 : (ui.家园UI != null && ui.家园UI.GetComponent<家园UI>()?.是否已显示 == true);
        return 页面 != null && 页面.activeInHierarchy;
    }

    /// <summary>
    /// Checks the object and every ancestor by name, with substring matches for three words and an
    /// exact match for 帮助.
    /// </summary>
    private bool 是提示或引导按钮(GameObject 对象)
    {
        // 任务图标不能挂在帮助/引导按钮下，否则会干扰新手流程且容易被误认为任务入口。
        for (var 节点 = 对象.transform; 节点 != null; 节点 = 节点.parent)
        {
            if (节点.name.Contains("提示") || 节点.name.Contains("指示") || 节点.name.Contains("引导") || 节点.name == "帮助")
                return true;
        }
        return false;
    }

    // 清理所有指示（SetActive(false) 与 Destroy 同步进行）
    private void 清理所有指示()
    {
        foreach (var go in 已实例化指示)
        {
            if (go == null) continue;
            // 关键：立即失活，避免旧实例在 Destroy 延迟期间继续渲染并遮挡按钮点击
            go.SetActive(false);
            if (Application.isPlaying)
                Destroy(go);
            else
                DestroyImmediate(go);
        }
        已实例化指示.Clear();
        当前指示目标 = null;
        当前指示预制体 = null;
        当前指示矩形 = null;
        当前指示画布 = null;
        当前指示入口 = null;
    }

    private void OnDisable()
    {
        清理所有指示();
    }

    /// <summary>
    /// The hide lasts only 指示隐藏持续时间, or until the step changes, after which the regular refresh can
    /// bring the arrow back.
    /// </summary>
    public void 隐藏当前引导指示()
    {
        清理所有指示();
        指示被用户隐藏 = true;
        指示隐藏时间 = 0f;
    }

    #region 文本检索辅助
    // 根据本地化键返回翻译文本，若不存在则回退为键名字符串
    private string 翻译或占位(string key) {
        if (string.IsNullOrEmpty(key)) return "";
        var s = I2.Loc.LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(s) ? key : s;
    }

    // 根据本地化键返回翻译文本，不存在则返回空字符串
    private string 翻译或空(string key) {
        if (string.IsNullOrEmpty(key)) return "";
        var s = I2.Loc.LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(s) ? "" : s;
    }

    // 奖励资源显示名：优先用本地化键 资源_{资源类型}，不存在时回退到内建映射
    private string 获取奖励资源显示名(string 资源类型) {
        if (string.IsNullOrEmpty(资源类型)) return "";
        // 首先尝试本地化键
        var keyedName = 翻译或空($"资源_{资源类型}");
        if (!string.IsNullOrEmpty(keyedName)) return keyedName;
        // 回退到内建映射
        switch (资源类型) {
            case "简历": {
                var 显示 = 翻译或空("物品_佣兵简历");
                if (!string.IsNullOrEmpty(显示)) return 显示;
                break;
            }
            case "灵魂石": {
                var 显示 = 翻译或空("材料_灵魂石");
                if (!string.IsNullOrEmpty(显示)) return 显示;
                break;
            }
            case "宝石": {
                var 显示 = 翻译或空("锻造_镶嵌宝石");
                if (!string.IsNullOrEmpty(显示)) return 显示;
                break;
            }
        }
        return "";
    }

    // 将证级转换为对应序号
    private int 获取证级序号(资格证等级 lvl) {
        switch (lvl) {
            case 资格证等级.高级佣兵证: return 1;
            case 资格证等级.专家级佣兵证: return 2;
            case 资格证等级.大师级佣兵证: return 3;
            case 资格证等级.王级佣兵证: return 4;
            case 资格证等级.帝级佣兵证: return 5;
            default: return 1;
        }
    }
    #endregion

    #endregion
    #endregion
}
