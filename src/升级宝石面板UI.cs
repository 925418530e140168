/*
 * Upgrades an inlaid gem's quality by drawing random cards and checking them against the target
 * cards configured for the next quality. 打开 receives a forge and an inlay slot, and 刷新当前显示 then
 * reads the gem and its requirement to show the target cards, price, quality and summary. The
 * start button runs a coroutine that, each round, checks the gem, charges diamonds, samples a
 * deck, shows the drawn cards and evaluates them; it stops on success or on any blocking
 * condition. Diamond spending sets a dirty flag that is saved when the loop ends, the panel closes
 * or it is disabled. Drawn and target cards share one fan layout routine that scales, rotates and
 * then clamps cards inside their parent rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class 升级宝石面板UI : MonoBehaviour
{
    /// <summary>
    /// Multiplies every diamond price (see 应用自动强化费用倍率). Example: 130 becomes 91.
    /// </summary>
    private const float 自动强化费用倍率 = 0.7f;
    #region 序列化字段
    /// <summary>
    /// Can be assigned in the inspector; when left null, 加载配置 fills it from Resources. Most price
    /// and draw helpers return 0 while it is null.
    /// </summary>
    [SerializeField]
    private 宝石强化卡牌配置 配置;

    /// <summary>
    /// Resources path used by 加载配置, and only while 配置 is null and this path is not blank.
    /// </summary>
    [Header("配置")]
    [SerializeField]
    private string 配置资源路径 = "宝石强化卡牌配置";

    [Header("UI 引用")]
    [SerializeField]
    private Button 关闭按钮;

    [SerializeField]
    private Transform 目标宝石提示区域;

    [SerializeField]
    private UnityEngine.UI.Image 目标宝石图标;

    [SerializeField]
    private UnityEngine.UI.Image 目标宝石品质颜色;

    [SerializeField]
    private TextMeshProUGUI 当前报价文本;

    [SerializeField]
    private TextMeshProUGUI 当前品质文本;

    [SerializeField]
    private Transform 目标牌区域;

    [SerializeField]
    private UnityEngine.UI.Image 目标牌图片;

    [SerializeField]
    private Transform 抽卡区;

    [Header("抽牌动效")]
    [SerializeField]
    private float 抽牌入场时长 = 0.18f;

    [SerializeField]
    private float 抽牌入场间隔 = 0.06f;

    [SerializeField]
    private float 抽牌起始偏移Y = 48f;

    [SerializeField]
    private float 抽牌起始旋转角度 = 14f;

    [SerializeField]
    private float 抽牌起始缩放 = 0.82f;

    [SerializeField]
    private float 抽牌卡牌基础间距 = 12f;

    [SerializeField]
    private float 抽牌卡牌最大重叠 = 34f;

    [SerializeField]
    private float 抽牌扇形角度 = 22f;

    [SerializeField]
    private float 抽牌区边距 = 12f;

    [SerializeField]
    private float 抽牌区向上偏移 = 40f;

    [SerializeField]
    private float 抽牌边缘抬升 = 28f;

    [SerializeField]
    private float 抽牌中心放大 = 0.14f;

    [SerializeField]
    private float 抽牌区底部安全边距 = 24f;

    [SerializeField]
    private float 抽牌区顶部安全边距 = 8f;

    [Header("目标牌排版")]
    [SerializeField]
    private float 目标牌基础间距 = 8f;

    [SerializeField]
    private float 目标牌最大重叠 = 36f;

    [SerializeField]
    private float 目标牌扇形角度 = 24f;

    [SerializeField]
    private float 目标牌区边距 = 10f;

    [SerializeField]
    private float 目标牌缩放上限 = 0.92f;

    [SerializeField]
    private float 目标牌区向上偏移 = 4f;

    [SerializeField]
    private float 目标牌边缘抬升 = 22f;

    [SerializeField]
    private float 目标牌中心放大 = 0.12f;

    [SerializeField]
    private float 目标牌区底部安全边距 = 8f;

    [SerializeField]
    private float 目标牌区顶部安全边距 = 8f;

    [SerializeField]
    private UnityEngine.UI.Button 开始按钮;

    [SerializeField]
    private UnityEngine.UI.Button 停止按钮;

    [SerializeField]
    private UnityEngine.UI.Button 百倍开关按钮;

    /// <summary>
    /// Check marks that 刷新开关显示 shows or hides to mirror the three toggle flags.
    /// </summary>
    [SerializeField]
    private GameObject 百倍勾;

    /// <summary>
    /// Toggle for the two-card option: when on, 获取本次额外抽牌数 adds 2 draws and the price gains twice
    /// the per-card extra cost.
    /// </summary>
    [FormerlySerializedAs("额外抽一组开关按钮")]
    [SerializeField]
    private UnityEngine.UI.Button 额外抽一组开关按钮;

    [FormerlySerializedAs("额外抽一组勾")]
    [SerializeField]
    private GameObject 额外抽一组勾;

    [FormerlySerializedAs("额外抽一组价格文本")]
    [SerializeField]
    private TextMeshProUGUI 额外抽一组价格文本;

    /// <summary>
    /// Toggle for the three-card option. It is mutually exclusive with the two-card toggle and
    /// takes precedence over it in the draw count and the cost.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Button 额外抽三张开关按钮;

    [SerializeField]
    private GameObject 额外抽三张勾;

    [SerializeField]
    private TextMeshProUGUI 额外抽三张价格文本;

    [SerializeField]
    private TextMeshProUGUI 说明文本;
    #endregion

    #region 运行时字段
    [Header("自动强化")]
    [SerializeField]
    private float 自动抽卡间隔 = 0.5f;

    [Header("命中烟花")]
    [SerializeField]
    private int 命中特效粒子数量 = 18;

    [SerializeField]
    private float 命中特效持续时长 = 0.72f;

    [SerializeField]
    private float 命中特效半径 = 96f;

    [SerializeField]
    private Vector2 命中特效粒子尺寸 = new Vector2(12f, 22f);

    /// <summary>
    /// Particle colors, cycled by particle index through 获取命中特效颜色.
    /// </summary>
    [SerializeField]
    private Color[] 命中特效颜色 = new Color[]
    {
        new Color(1f, 0.35f, 0.35f, 1f),
        new Color(1f, 0.8f, 0.2f, 1f),
        new Color(0.35f, 0.9f, 1f, 1f),
        new Color(0.7f, 0.45f, 1f, 1f)
    };

    /// <summary>
    /// Set by 打开 and cleared on close or disable. A successful upgrade refreshes this forge's
    /// socket display.
    /// </summary>
    private 锻造台UI 当前锻造台;
    /// <summary>
    /// Slot whose current material is the gem being upgraded; every read of the gem goes through
    /// 获取当前宝石.
    /// </summary>
    private 镶嵌项 当前镶嵌项;
    /// <summary>
    /// Handle of the automatic loop, so 停止批量强化 can stop it.
    /// </summary>
    private Coroutine 批量强化协程;
    /// <summary>
    /// Handle of the running card entry animation, stopped before a new draw is shown.
    /// </summary>
    private Coroutine 抽牌展示协程;
    private bool 百倍模式已开启;
    private bool 额外抽一组已开启;
    private bool 额外抽三张已开启;
    private bool 正在批量强化;
    /// <summary>
    /// Set after each diamond deduction. 提交保存 writes the save only when this is set, then clears
    /// it, so a long loop saves once at its end.
    /// </summary>
    private bool 有待保存变更;
    /// <summary>
    /// Set by 打开 before the object is activated, so Awake does not hide a panel that is being
    /// opened on purpose.
    /// </summary>
    private bool 由打开流程激活;
    /// <summary>
    /// Counts misses in a row. From the fifth miss on, a warning line is appended, and the count
    /// resets on success or when the gem cannot be upgraded.
    /// </summary>
    private int 连续未命中次数;
    /// <summary>
    /// Set on a successful round. While it is true, 刷新当前显示 keeps the shown target cards and the
    /// success text instead of rebuilding them.
    /// </summary>
    private bool 正在等待成功展示;
    /// <summary>
    /// Created lazily under 抽卡区 by 获取抽卡展示层 and holds the drawn card instances.
    /// </summary>
    private RectTransform 抽卡展示层;
    private RectTransform 目标牌展示层;
    /// <summary>
    /// Child canvas created on demand by 获取命中特效层 that sorts above the panel.
    /// </summary>
    private RectTransform 命中特效层;
    /// <summary>
    /// Firework roots still alive, so 清理命中特效 can destroy them early.
    /// </summary>
    private readonly List<GameObject> 命中特效实例列表 = new List<GameObject>();
    /// <summary>
    /// Static, so the white sprite is built once and shared by every panel instance.
    /// </summary>
    private static Sprite 纯白精灵;
    /// <summary>
    /// Guards 绑定按钮 so the listeners are replaced only once per instance.
    /// </summary>
    private bool 已绑定按钮;
    #endregion

    #region 生命周期
    /// <summary>
    /// Loads the config first. In play mode, a panel that starts active hides itself unless 打开 has
    /// already raised 由打开流程激活.
    /// </summary>
    private void Awake()
    {
        加载配置();
        if (Application.isPlaying && gameObject.activeSelf && !由打开流程激活)
        {
            gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        绑定按钮();
    }

    /// <summary>
    /// Each activation re-reads the gem and requirement, because the gem may have changed while the
    /// panel was hidden.
    /// </summary>
    private void OnEnable()
    {
        刷新当前显示();
    }

    /// <summary>
    /// Stops the loop silently, then saves any diamonds already spent before the references are
    /// dropped. After that it destroys every drawn card, target card and firework instance.
    /// </summary>
    private void OnDisable()
    {
        停止批量强化(false);
        提交保存();
        隐藏目标宝石提示();
        由打开流程激活 = false;
        当前镶嵌项 = null;
        当前锻造台 = null;
        清理抽卡区();
        清理目标牌区();
        清理抽卡展示层();
        清理命中特效();
        清理命中特效();
    }
    #endregion

    #region 公共流程
    /// <summary>
    /// The flag must be set before SetActive(true), because the first activation runs Awake, which
    /// would otherwise hide the panel again. If the panel is already active, OnEnable does not run,
    /// so the explicit refresh at the end updates it.
    /// </summary>
    public void 打开(锻造台UI 锻造台, 镶嵌项 镶嵌项)
    {
        由打开流程激活 = true;
        当前锻造台 = 锻造台;
        当前镶嵌项 = 镶嵌项;
        停止批量强化(false);
        清理抽卡区();

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        刷新当前显示();
    }

    /// <summary>
    /// Saves and clears state before deactivating. Deactivation then runs OnDisable, which repeats
    /// the cleanup for anything left over.
    /// </summary>
    public void 关闭面板()
    {
        停止批量强化(false);
        提交保存();
        当前镶嵌项 = null;
        当前锻造台 = null;
        清理抽卡区();
        清理抽卡展示层();

        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks one of four states: no gem, quality at 20 or above, no requirement for quality + 1
    /// (quality below 7 or not configured), or upgradable. Each blocked state clears the cards,
    /// zeroes the price, disables start and resets the miss counter. For example, quality 12 looks
    /// up the requirement for 13 and enables start.
    /// </summary>
    public void 刷新当前显示()
    {
        加载配置();
        刷新开关显示();

        镶嵌材料 当前宝石 = 获取当前宝石();
        if (当前宝石 == null)
        {
            清理抽卡区();
            清理目标牌区();
            清理抽卡展示层();
            设置说明(获取本地化文本("宝石强化_请先选择已镶嵌宝石", "请先选择一个已镶嵌的宝石。"));
            if (目标宝石图标 != null)
            {
                目标宝石图标.sprite = null;
                目标宝石图标.enabled = false;
            }
            设置报价文本(0);
            设置当前品质文本("-");
            设置开始按钮状态(false);
            连续未命中次数 = 0;
            正在等待成功展示 = false;
            return;
        }

        if (目标宝石图标 != null)
        {
            目标宝石图标.enabled = 当前宝石.图标 != null;
        }

        if (目标宝石图标 != null)
        {
            目标宝石图标.sprite = 当前宝石.图标;
        }

        if (目标宝石品质颜色 != null)
        {
            目标宝石品质颜色.color = 锻造提示工具.获取品质背景颜色(当前宝石.品质);
        }

        int 当前品质 = 当前宝石.品质;
        // The requirement stays null when 配置 is null or the gem is already at 20, which routes the
        // method into one of the early exits below.
        宝石强化卡牌配置.品质需求配置 当前需求 = 配置 != null && 当前品质 < 20 ? 配置.获取品质需求(当前品质 + 1) : null;
        bool 当前品质可配置 = 当前品质 >= 7 && 当前品质 < 20 && 当前需求 != null;

        if (当前品质 >= 20)
        {
            清理抽卡区();
            清理目标牌区();
            清理抽卡展示层();
            设置当前品质文本(获取本地化格式("宝石强化_品质已满显示", "{0}（已满）", 当前品质));
            设置报价文本(0);
            设置开始按钮状态(false);
            设置说明(获取本地化文本("宝石强化_当前宝石已满提示", "当前宝石已达到最高20品质，无法继续强化。"));
            连续未命中次数 = 0;
            正在等待成功展示 = false;
            return;
        }

        if (当前需求 == null)
        {
            清理抽卡区();
            清理目标牌区();
            清理抽卡展示层();
            设置当前品质文本(当前品质.ToString());
            设置报价文本(0);
            设置开始按钮状态(false);
            // Below 7 the message is about minimum quality; otherwise the config simply has no
            // entry for quality + 1.
            设置说明(当前品质 < 7 ? 获取本地化文本("宝石强化_品质不足", "只有品质7及以上的宝石才能强化。") : 获取本地化格式("宝石强化_未配置需求卡牌", "未配置品质{0}的需求卡牌。", 当前品质 + 1));
            连续未命中次数 = 0;
            正在等待成功展示 = false;
            return;
        }

        if (!正在等待成功展示)
        {
            List<宝石强化卡牌配置.扑克牌数据> 目标卡牌列表 = 配置.获取目标卡牌列表(当前需求);
            显示目标牌结果(目标卡牌列表);
        }

        // Reaching this point means 当前需求 is non-null, which in turn needs 配置 to be non-null.
        int 本次花费 = 配置 != null ? 获取本次花费(当前需求) : 0;

        设置当前品质文本(string.Format("{0} -> {1}", 当前品质, 当前需求.目标品质));
        设置报价文本(本次花费);
        int 本次抽牌数 = 配置 != null ? 获取本次抽牌数量(当前需求) : 0;
        string 目标牌显示 = 配置 != null ? 配置.获取目标牌显示名(当前需求) : 获取本地化文本("宝石强化_未配置", "未配置");
        int 抽牌库数量 = 配置 != null ? 配置.获取可抽取卡牌列表(当前需求).Count : 0;
        // Skipped during the loop or a success display so the progress, miss or success text
        // written by 执行一次强化 stays visible.
        if (!正在批量强化 && !正在等待成功展示)
        {
            设置说明(获取本地化格式("宝石强化_目标摘要", "目标:{0} | 抽:{1} | 牌库:{2}", 目标牌显示, 本次抽牌数, 抽牌库数量));
        }
        设置开始按钮状态(当前品质可配置);
    }

    public void click_关闭()
    {
        声音.Instance?.播放UI按钮();
        关闭面板();
    }

    /// <summary>
    /// Ignores clicks while a loop is running, so only one loop coroutine exists at a time.
    /// </summary>
    public void click_开始()
    {
        if (正在批量强化)
        {
            return;
        }

        声音.Instance?.播放UI按钮();
        批量强化协程 = StartCoroutine(执行批量强化());
    }

    public void click_停止()
    {
        声音.Instance?.播放UI按钮();
        // Writes the stopped message only if a loop was actually running.
        停止批量强化(true);
    }

    /// <summary>
    /// Only the round interval and the static display choice depend on this flag; the per-round
    /// cost does not.
    /// </summary>
    public void click_切换100倍()
    {
        百倍模式已开启 = !百倍模式已开启;
        刷新当前显示();
    }

    /// <summary>
    /// Turning this on switches the three-card option off, and turning it off leaves the other
    /// option unchanged. The refresh then updates the prices and check marks.
    /// </summary>
    public void click_切换额外抽一组()
    {
        额外抽一组已开启 = !额外抽一组已开启;
        if (额外抽一组已开启)
        {
            额外抽三张已开启 = false;
        }
        刷新当前显示();
    }

    public void click_切换额外抽三张()
    {
        额外抽三张已开启 = !额外抽三张已开启;
        if (额外抽三张已开启)
        {
            额外抽一组已开启 = false;
        }
        刷新当前显示();
    }
    #endregion

    #region 强化流程
    /// <summary>
    /// Runs rounds until one succeeds or terminates; after a miss it waits the realtime interval,
    /// so the game's time scale does not slow it. Stopping from outside via StopCoroutine skips the
    /// epilogue, so 停止批量强化 resets the running flag itself, and the save then happens on close or
    /// disable.
    /// </summary>
    private IEnumerator 执行批量强化()
    {
        正在批量强化 = true;
        设置开始按钮状态(false);
        // The interval is shown with up to three decimals, so the hundredfold interval of 0.01 is
        // shown as it is rather than rounded to 0.
        设置说明(获取本地化格式("宝石强化_自动强化中", "自动强化中 {0}秒/轮", 获取当前抽卡间隔().ToString("0.###")));

        while (true)
        {
            强化执行结果 结果 = 执行一次强化();
            if (结果 == 强化执行结果.成功 || 结果 == 强化执行结果.终止)
            {
                break;
            }
            yield return new WaitForSecondsRealtime(获取当前抽卡间隔());
        }

        正在批量强化 = false;
        批量强化协程 = null;
        正在等待成功展示 = false;
        提交保存();
        刷新当前显示();
    }

    /// <summary>
    /// The start button is re-enabled on the quality range 7–19 alone, without checking for a
    /// requirement; the next 刷新当前显示 applies the full check.
    /// </summary>
    private void 停止批量强化(bool 写说明)
    {
        if (批量强化协程 != null)
        {
            StopCoroutine(批量强化协程);
            批量强化协程 = null;
        }

        if (正在批量强化 && 写说明)
        {
            设置说明(获取本地化文本("宝石强化_已停止连续强化", "已停止连续强化。"));
        }

        正在批量强化 = false;
        镶嵌材料 当前宝石 = 获取当前宝石();
        设置开始按钮状态(当前宝石 != null && 当前宝石.品质 >= 7 && 当前宝石.品质 < 20);
    }

    /// <summary>
    /// Steps in order: validate, check the balance, deduct, mark dirty, draw, show, then evaluate.
    /// The diamonds are spent before the outcome is known, so a miss still costs the full price.
    /// </summary>
    private 强化执行结果 执行一次强化()
    {
        镶嵌材料 当前宝石;
        宝石强化卡牌配置.品质需求配置 品质需求;
        if (!尝试获取本次强化数据(out 当前宝石, out 品质需求))
        {
            return 强化执行结果.终止;
        }

        int 本次花费 = 配置 != null ? 获取本次花费(品质需求) : 0;
        // A missing GamePlay instance is treated like an empty balance and ends the loop.
        if (GamePlay.Instance == null || !GamePlay.Instance.检查钻石余额(本次花费))
        {
            设置说明(获取本地化格式("宝石强化_钻石不足", "钻石不足，本次强化需要 {0} 钻石。", 格式化数字(本次花费)));
            return 强化执行结果.终止;
        }

        GamePlay.Instance.减少钻石(本次花费);
        GamePlay.Instance.刷新资源();
        有待保存变更 = true;

        List<宝石强化卡牌配置.扑克牌数据> 抽牌结果 = 抽取卡牌(品质需求);
        List<宝石强化卡牌配置.扑克牌数据> 命中目标牌 = 品质需求.获取命中的目标卡牌(抽牌结果);

        显示抽牌结果(抽牌结果, 命中目标牌);

        // The requirement's 是否全部命中 on the drawn list decides success; any other outcome is a miss
        // that lets the loop continue.
        if (!品质需求.是否全部命中(抽牌结果))
        {
            连续未命中次数++;
            string 本次结果文本 = string.Join("、", 抽牌结果.Select(x => 配置.获取卡牌显示名(x)));
            // The warning appears when the miss counter reaches 5 and on every later miss until a
            // success resets the counter.
            string 警示文本 = 连续未命中次数 >= 5 ? "\n" + 获取本地化文本("宝石强化_未命中警示", "<color=red>卡牌是大后期的玩法，钻石缺少时不建议玩</color>") : string.Empty;
            设置说明(获取本地化格式("宝石强化_未命中结果", "本次抽到 {0}，未命中目标{1}", 本次结果文本, 警示文本));
            return 强化执行结果.继续;
        }

        连续未命中次数 = 0;
        正在等待成功展示 = true;
        // The quality jumps straight to the requirement's 目标品质. The gem's attributes are then
        // rematched, and the equipment, slot and forge are told to refresh so they show the new
        // values.
        当前宝石.品质 = 品质需求.目标品质;
        当前宝石.根据品质匹配属性();
        if (当前锻造台?.置入装备 != null)
        {
            当前锻造台.置入装备.标记镶嵌属性需要更新();
            当前锻造台.置入装备.刷新镶嵌属性();
        }
        当前镶嵌项?.标记需要刷新();
        当前锻造台?.刷新开孔();
        设置说明(获取本地化格式("宝石强化_强化成功", "恭喜命中！宝石已强化到品质 {0}", 当前宝石.品质));
        return 强化执行结果.成功;
    }

    /// <summary>
    /// Checks run in order: gem present, quality at least 7, quality below 20, config loaded,
    /// requirement for quality + 1. The first failure writes its message and returns false, which
    /// ends the loop as 终止.
    /// </summary>
    private bool 尝试获取本次强化数据(out 镶嵌材料 当前宝石, out 宝石强化卡牌配置.品质需求配置 品质需求)
    {
        当前宝石 = 获取当前宝石();
        品质需求 = null;

        if (当前宝石 == null)
        {
            设置说明(获取本地化文本("宝石强化_目标宝石不存在", "目标宝石不存在，请重新选择。"));
            return false;
        }

        if (当前宝石.品质 < 7)
        {
            设置说明(获取本地化文本("宝石强化_品质不足", "只有品质7及以上的宝石才能强化。"));
            return false;
        }

        if (当前宝石.品质 >= 20)
        {
            设置说明(获取本地化文本("宝石强化_当前宝石已满提示", "当前宝石已达到最高20品质，无法继续强化。"));
            return false;
        }

        if (配置 == null)
        {
            设置说明(获取本地化文本("宝石强化_未找到配置", "未找到宝石强化配置，请检查 Resources/宝石强化卡牌配置.asset。"));
            return false;
        }

        品质需求 = 配置.获取品质需求(当前宝石.品质 + 1);
        if (品质需求 == null)
        {
            设置说明(获取本地化格式("宝石强化_未配置目标牌", "未配置品质{0}的目标牌。", 当前宝石.品质 + 1));
            return false;
        }

        return true;
    }

    private 镶嵌材料 获取当前宝石()
    {
        return 当前镶嵌项 != null ? 当前镶嵌项.获取当前材料引用() : null;
    }

    /// <summary>
    /// Samples without replacement from a freshly generated deck. For a 10-card deck and 3 draws,
    /// indices come from 0–9, then 0–8, then 0–7, so no position is picked twice. The draw count is
    /// capped by 获取本次抽牌数量 to the drawable list size.
    /// </summary>
    private List<宝石强化卡牌配置.扑克牌数据> 抽取卡牌(宝石强化卡牌配置.品质需求配置 品质需求)
    {
        List<宝石强化卡牌配置.扑克牌数据> 可抽卡牌 = 配置 != null
            ? 配置.生成可抽牌堆(品质需求)
            : new List<宝石强化卡牌配置.扑克牌数据>();
        List<宝石强化卡牌配置.扑克牌数据> 抽牌结果 = new List<宝石强化卡牌配置.扑克牌数据>();

        int 抽牌数量 = 配置 != null ? 获取本次抽牌数量(品质需求) : 0;
        for (int i = 0; i < 抽牌数量; i++)
        {
            int 随机索引 = UnityEngine.Random.Range(0, 可抽卡牌.Count);
            抽牌结果.Add(可抽卡牌[随机索引]);
            可抽卡牌.RemoveAt(随机索引);
        }

        return 抽牌结果;
    }

    /// <summary>
    /// Clears the previous round's cards, animation and fireworks first so rounds never stack. The
    /// layout is applied before animating because the animation reads each card's laid-out
    /// position, scale and tilt as its end state.
    /// </summary>
    private void 显示抽牌结果(List<宝石强化卡牌配置.扑克牌数据> 抽牌结果, List<宝石强化卡牌配置.扑克牌数据> 命中目标牌)
    {
        停止抽牌展示动画();
        清理抽卡区();
        清理抽卡展示层();
        清理命中特效();

        if (抽卡区 == null || 配置 == null || 配置.卡牌预制体 == null || 获取抽卡展示层() == null)
        {
            return;
        }

        // Membership uses the card data type's own equality; a null hit list marks no card as a
        // target.
        HashSet<宝石强化卡牌配置.扑克牌数据> 命中集合 = 命中目标牌 != null
            ? new HashSet<宝石强化卡牌配置.扑克牌数据>(命中目标牌)
            : new HashSet<宝石强化卡牌配置.扑克牌数据>();
        List<抽牌展示条目> 卡牌实例列表 = new List<抽牌展示条目>(抽牌结果.Count);

        for (int i = 0; i < 抽牌结果.Count; i++)
        {
            GameObject 卡牌实例 = 创建卡牌实例(抽牌结果[i], 获取抽卡展示层());
            if (卡牌实例 != null)
            {
                卡牌实例列表.Add(new 抽牌展示条目
                {
                    卡牌数据 = 抽牌结果[i],
                    卡牌实例 = 卡牌实例,
                    是目标卡牌 = 命中集合.Contains(抽牌结果[i])
                });
            }
        }

        if (卡牌实例列表.Count == 0)
        {
            return;
        }

        布局卡牌实例列表(卡牌实例列表);

        // Coroutines cannot start on an object inactive in the hierarchy, and hundredfold rounds
        // may come every 0.01 s. In either case the cards are shown at full opacity and all hit
        // fireworks fire at once.
        if (!gameObject.activeInHierarchy || (正在批量强化 && 百倍模式已开启))
        {
            设置卡牌为静态展示(卡牌实例列表);
            播放命中特效(卡牌实例列表.Where(x => x.是目标卡牌).Select(x => x.卡牌实例));
            return;
        }

        抽牌展示协程 = StartCoroutine(播放抽牌结果动画(卡牌实例列表));
    }

    private void 清理抽卡区()
    {
        清理抽卡展示层();
    }

    /// <summary>
    /// Iterates from the last child down so the indices stay valid while children are destroyed.
    /// </summary>
    private void 清理抽卡展示层()
    {
        if (抽卡展示层 == null)
        {
            return;
        }

        for (int i = 抽卡展示层.childCount - 1; i >= 0; i--)
        {
            Destroy(抽卡展示层.GetChild(i).gameObject);
        }
    }

    private void 清理目标牌区()
    {
        if (目标牌展示层 == null)
        {
            return;
        }

        for (int i = 目标牌展示层.childCount - 1; i >= 0; i--)
        {
            Destroy(目标牌展示层.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// The sprite goes on the root Image, or else on the first child Image (inactive children
    /// included). The image is hidden when the config has no sprite for the card, and raycast is
    /// turned off so cards do not take pointer events.
    /// </summary>
    private GameObject 创建卡牌实例(宝石强化卡牌配置.扑克牌数据 卡牌数据, Transform 父节点)
    {
        if (父节点 == null || 配置 == null || 配置.卡牌预制体 == null)
        {
            return null;
        }

        GameObject 卡牌实例 = Instantiate(配置.卡牌预制体, 父节点);
        卡牌实例.name = 配置.获取卡牌显示名(卡牌数据);
        同步卡牌预制体尺寸(卡牌实例);

        UnityEngine.UI.Image 卡牌图片 = 卡牌实例.GetComponent<UnityEngine.UI.Image>();
        if (卡牌图片 == null)
        {
            卡牌图片 = 卡牌实例.GetComponentInChildren<UnityEngine.UI.Image>(true);
        }

        if (卡牌图片 != null)
        {
            卡牌图片.sprite = 配置.获取卡牌素材(卡牌数据);
            卡牌图片.enabled = 卡牌图片.sprite != null;
            卡牌图片.preserveAspect = true;
            卡牌图片.raycastTarget = false;
        }

        return 卡牌实例;
    }

    /// <summary>
    /// Copies the anchors, pivot and size from the prefab asset and resets the scale and position.
    /// Layout then starts from the prefab's nominal size.
    /// </summary>
    private void 同步卡牌预制体尺寸(GameObject 卡牌实例)
    {
        if (卡牌实例 == null || 配置 == null || 配置.卡牌预制体 == null)
        {
            return;
        }

        RectTransform 预制体Rect = 配置.卡牌预制体.GetComponent<RectTransform>();
        RectTransform 卡牌Rect = 卡牌实例.GetComponent<RectTransform>();
        if (预制体Rect == null || 卡牌Rect == null)
        {
            return;
        }

        卡牌Rect.anchorMin = 预制体Rect.anchorMin;
        卡牌Rect.anchorMax = 预制体Rect.anchorMax;
        卡牌Rect.pivot = 预制体Rect.pivot;
        卡牌Rect.sizeDelta = 预制体Rect.sizeDelta;
        卡牌Rect.localScale = Vector3.one;
        卡牌Rect.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Drawn cards use a scale cap of 1 and a floor of 0.45, and keep their draw order as sibling
    /// order.
    /// </summary>
    private void 布局卡牌实例列表(List<抽牌展示条目> 卡牌实例列表)
    {
        RectTransform 展示层 = 获取抽卡展示层();
        if (展示层 == null || 卡牌实例列表 == null || 卡牌实例列表.Count == 0)
        {
            return;
        }

        List<RectTransform> 卡牌Rects = 卡牌实例列表
            .Select(x => x?.卡牌实例 != null ? x.卡牌实例.GetComponent<RectTransform>() : null)
            .Where(x => x != null)
            .ToList();

        应用卡牌排版(
            展示层,
            卡牌Rects,
            抽牌卡牌基础间距,
            抽牌卡牌最大重叠,
            抽牌扇形角度,
            抽牌区边距,
            抽牌区向上偏移,
            抽牌边缘抬升,
            抽牌中心放大,
            抽牌区底部安全边距,
            抽牌区顶部安全边距,
            1f,
            0.45f,
            false
        );
    }

    /// <summary>
    /// Rebuilt from scratch on each call. Target cards use their own cap, a floor of 0.5, and put
    /// the center card on top.
    /// </summary>
    private void 显示目标牌结果(List<宝石强化卡牌配置.扑克牌数据> 目标卡牌列表)
    {
        清理目标牌区();

        RectTransform 目标牌Rect = 获取目标牌展示层();
        if (目标牌Rect == null || 配置 == null || 配置.卡牌预制体 == null || 目标卡牌列表 == null || 目标卡牌列表.Count == 0)
        {
            return;
        }

        List<RectTransform> 卡牌Rects = new List<RectTransform>(目标卡牌列表.Count);
        for (int i = 0; i < 目标卡牌列表.Count; i++)
        {
            GameObject 卡牌实例 = 创建卡牌实例(目标卡牌列表[i], 目标牌Rect);
            RectTransform 卡牌Rect = 卡牌实例 != null ? 卡牌实例.GetComponent<RectTransform>() : null;
            if (卡牌Rect != null)
            {
                卡牌Rects.Add(卡牌Rect);
            }
        }

        应用卡牌排版(
            目标牌Rect,
            卡牌Rects,
            目标牌基础间距,
            目标牌最大重叠,
            目标牌扇形角度,
            目标牌区边距,
            目标牌区向上偏移,
            目标牌边缘抬升,
            目标牌中心放大,
            目标牌区底部安全边距,
            目标牌区顶部安全边距,
            目标牌缩放上限,
            0.5f,
            true
        );
    }

    /// <summary>
    /// Computes one uniform scale so the row fits, spaces the cards evenly around x = 0, and gives
    /// each card a tilt, a lift and a scale by its distance from the center. It then clamps the set
    /// into the parent and sets the stacking order. Example: a 600×300 area with margin 12 and five
    /// 100×140 cards gives x = −156, −78, 0, 78, 156 and tilts −22, −11, 0, 11, 22.
    /// </summary>
    private void 应用卡牌排版(
        RectTransform 展示层,
        List<RectTransform> 卡牌Rects,
        float 基础间距,
        float 最大重叠,
        float 扇形角度,
        float 边距,
        float 垂直偏移,
        float 边缘抬升,
        float 中心放大,
        float 底部安全边距,
        float 顶部安全边距,
        float 缩放上限,
        float 最小缩放,
        bool 中心牌置顶
    )
    {
        if (展示层 == null || 卡牌Rects == null || 卡牌Rects.Count == 0)
        {
            return;
        }

        // The largest card size is used for all cards; any zero size aborts the layout and leaves
        // the cards where they are.
        float 单张宽度 = 卡牌Rects.Max(x => x.sizeDelta.x);
        float 单张高度 = 卡牌Rects.Max(x => x.sizeDelta.y);
        if (单张宽度 <= 0f || 单张高度 <= 0f)
        {
            return;
        }

        int 卡牌数量 = 卡牌Rects.Count;
        float 可用宽度 = Mathf.Max(1f, 展示层.rect.width - 边距 * 2f);
        float 可用高度 = Mathf.Max(1f, 展示层.rect.height - 边距 * 2f);
        float 半宽限制 = Mathf.Max(1f, 展示层.rect.width * 0.5f - 边距);
        float 下边界限制 = -Mathf.Max(1f, 展示层.rect.height * 0.5f - 边距) + Mathf.Max(0f, 底部安全边距);
        float 上边界限制 = Mathf.Max(1f, 展示层.rect.height * 0.5f - 边距) - Mathf.Max(0f, 顶部安全边距);

        // Despite the name, this is the center-to-center step before scaling, e.g. 100 − 34 + 12 =
        // 78. A single card has no step.
        float 标准重叠容差 = 卡牌数量 > 1 ? Mathf.Max(0f, 单张宽度 - 最大重叠 + 基础间距) : 0f;
        float 标准原始横排间距 = 卡牌数量 > 1 ? 单张宽度 + 标准重叠容差 * (卡牌数量 - 1) : 单张宽度;
        // The nominal row is 100 + 78 × 4 = 412 wide, which fits in 576, so the factor stays 1. A
        // row wider than the available width shrinks proportionally.
        float 组宽缩放 = 标准原始横排间距 > 可用宽度 ? 可用宽度 / 标准原始横排间距 : 1f;

        float 单张缩放 = Mathf.Min(组宽缩放, 可用高度 / 单张高度, Mathf.Max(0.01f, 缩放上限));
        // The floor is applied after the caps, so it can push cards past the area; 压缩并限制到父级范围
        // pulls them back afterwards.
        单张缩放 = Mathf.Max(最小缩放, 单张缩放);

        float 缩放后单张宽度 = 单张宽度 * 单张缩放;
        // Takes the smaller of the scaled step and the step that fits the row into the available
        // width: min(78, (576 − 100) / 4 = 119) = 78.
        float 重叠距离 = 卡牌数量 > 1 ? Mathf.Min(标准重叠容差 * 单张缩放, (可用宽度 - 缩放后单张宽度) / (卡牌数量 - 1)) : 0f;
        float 横向步长 = 重叠距离;
        // Centers the row: −(100 + 78 × 4) / 2 + 50 = −156 for the first card's center.
        float 起始X = -(卡牌数量 > 1 ? 缩放后单张宽度 + 重叠距离 * (卡牌数量 - 1) : 缩放后单张宽度) * 0.5f + 缩放后单张宽度 * 0.5f;
        float 角度步长 = 卡牌数量 > 1 ? 扇形角度 * 2f / (卡牌数量 - 1) : 0f;
        float 缩放后高度 = 单张高度 * 单张缩放;
        // Vertical slack is half the unused height: (276 − 140) / 2 = 68. Both the base offset and
        // each card's final Y are clamped into ±68.
        float 垂直余量 = Mathf.Max(0f, (可用高度 - 缩放后高度) * 0.5f);
        float 垂直偏移上限 = Mathf.Clamp(垂直偏移, -垂直余量, 垂直余量);
        float 中心索引 = (卡牌数量 - 1) * 0.5f;
        List<(RectTransform rectTransform, float depthRank)> 排序缓存 = new List<(RectTransform rectTransform, float depthRank)>(卡牌数量);

        float[] 位置X列表 = new float[卡牌数量];
        float[] 位置Y列表 = new float[卡牌数量];
        float[] 角度列表 = new float[卡牌数量];
        float[] 缩放列表 = new float[卡牌数量];

        for (int i = 0; i < 卡牌数量; i++)
        {
            // 0 at the center and 1 at the outermost cards: for five cards, 1, 0.5, 0, 0.5, 1.
            float 深度比值 = 卡牌数量 > 1
                ? Mathf.Abs(i - 中心索引) / Mathf.Max(0.0001f, 中心索引)
                : 0f;
            float 边缘距离比值 = Mathf.Pow(深度比值, 1.15f);
            // With an offset of 40 and a lift of 28, the center card sits at 40, its neighbours at
            // about 40 + 28 × 0.45 ≈ 52.6, and the edge cards at 68 after the clamp.
            float 垂直高度 = Mathf.Clamp(垂直偏移上限 + 边缘抬升 * 边缘距离比值, -垂直余量, 垂直余量);
            // With 中心放大 = 0.14, the center scales ×1.14, the edges ×(1 − 0.056) = 0.944, and the
            // cards halfway ×1.042.
            float 当前缩放 = 单张缩放 * (1f + Mathf.Lerp(Mathf.Max(-0.2f, -中心放大 * 0.4f), 中心放大, 1f - 深度比值));
            float 当前角度 = (卡牌数量 > 1) ? (-扇形角度 + 角度步长 * i) : 0f;

            位置X列表[i] = 起始X + i * 横向步长;
            位置Y列表[i] = 垂直高度;
            角度列表[i] = 当前角度;
            缩放列表[i] = 当前缩放;
            排序缓存.Add((卡牌Rects[i], 深度比值));
        }

        压缩并限制到父级范围(
            卡牌Rects,
            位置X列表,
            位置Y列表,
            角度列表,
            缩放列表,
            半宽限制,
            下边界限制,
            上边界限制
        );

        for (int i = 0; i < 卡牌数量; i++)
        {
            RectTransform 当前卡牌 = 卡牌Rects[i];
            当前卡牌.anchorMin = new Vector2(0.5f, 0.5f);
            当前卡牌.anchorMax = new Vector2(0.5f, 0.5f);
            当前卡牌.pivot = new Vector2(0.5f, 0.5f);
            当前卡牌.anchoredPosition = new Vector2(位置X列表[i], 位置Y列表[i]);
            当前卡牌.localScale = Vector3.one * 缩放列表[i];
            当前卡牌.localEulerAngles = new Vector3(0f, 0f, 角度列表[i]);
        }

        // Sorting by depth descending puts the outermost cards first and the center last, so the
        // center renders on top. Without this option, later cards overlap earlier ones.
        if (中心牌置顶)
        {
            排序缓存.Sort((a, b) => b.depthRank.CompareTo(a.depthRank));
            for (int i = 0; i < 排序缓存.Count; i++)
            {
                排序缓存[i].rectTransform.SetSiblingIndex(i);
            }
        }
        else
        {
            for (int i = 0; i < 卡牌Rects.Count; i++)
            {
                卡牌Rects[i].SetSiblingIndex(i);
            }
        }
    }

    /// <summary>
    /// Measures the axis-aligned box of every rotated card and shrinks all positions and scales
    /// uniformly about the parent center until the box fits. It then shifts everything to remove
    /// any remaining overflow. Example: a 100×140 card tilted 22° has a half-width of 0.927 × 50 +
    /// 0.375 × 70 ≈ 72.6.
    /// </summary>
    private void 压缩并限制到父级范围(
        List<RectTransform> 卡牌Rects,
        float[] 位置X列表,
        float[] 位置Y列表,
        float[] 角度列表,
        float[] 缩放列表,
        float 半宽限制,
        float 下边界限制,
        float 上边界限制
    )
    {
        if (卡牌Rects == null || 位置X列表 == null || 位置Y列表 == null || 角度列表 == null || 缩放列表 == null)
        {
            return;
        }

        float 最小X = float.MaxValue;
        float 最大X = float.MinValue;
        float 最小Y = float.MaxValue;
        float 最大Y = float.MinValue;
        for (int i = 0; i < 卡牌Rects.Count; i++)
        {
            RectTransform 当前卡牌 = 卡牌Rects[i];
            float 缩放后宽度 = 当前卡牌.sizeDelta.x * 缩放列表[i];
            float 缩放后高度 = 当前卡牌.sizeDelta.y * 缩放列表[i];
            float 局部半宽 = 缩放后宽度 * 0.5f;
            float 局部半高 = 缩放后高度 * 0.5f;
            float PivotX = 位置X列表[i];
            float PivotY = 位置Y列表[i];
            float rotationZ = 角度列表[i] * Mathf.Deg2Rad;
            float 世界半宽 = Mathf.Abs(Mathf.Cos(rotationZ)) * 局部半宽 + Mathf.Abs(Mathf.Sin(rotationZ)) * 局部半高;
            float 世界半高 = Mathf.Abs(Mathf.Sin(rotationZ)) * 局部半宽 + Mathf.Abs(Mathf.Cos(rotationZ)) * 局部半高;

            最小X = Mathf.Min(最小X, PivotX - 世界半宽);
            最大X = Mathf.Max(最大X, PivotX + 世界半宽);
            最小Y = Mathf.Min(最小Y, PivotY - 世界半高);
            最大Y = Mathf.Max(最大Y, PivotY + 世界半高);
        }

        // Each ratio says how far the box exceeds its limit: a right edge at 360 against a limit
        // of 288 gives 1.25.
        float 水平溢出缩放 = Mathf.Max(
            最大X > 半宽限制 ? 最大X / Mathf.Max(0.0001f, 半宽限制) : 1f,
            最小X < -半宽限制 ? (-最小X) / Mathf.Max(0.0001f, 半宽限制) : 1f
        );
        float 垂直溢出缩放 = Mathf.Max(
            最大Y > 上边界限制 ? 最大Y / Mathf.Max(0.0001f, 上边界限制) : 1f,
            最小Y < 下边界限制 ? Mathf.Abs(最小Y) / Mathf.Max(0.0001f, Mathf.Abs(下边界限制)) : 1f
        );
        // Never above 1, so this step only shrinks; a ratio of 1.25 gives 0.8, bringing 360 back
        // to 288.
        float 自动压缩比例 = 1f / Mathf.Max(1f, 水平溢出缩放, 垂直溢出缩放);
        if (自动压缩比例 < 1f)
        {
            for (int i = 0; i < 卡牌Rects.Count; i++)
            {
                位置X列表[i] *= 自动压缩比例;
                位置Y列表[i] *= 自动压缩比例;
                缩放列表[i] *= 自动压缩比例;
            }

            最小X *= 自动压缩比例;
            最大X *= 自动压缩比例;
            最小Y *= 自动压缩比例;
            最大Y *= 自动压缩比例;
        }

        // Covers boxes that are off center, such as lifted cards. When both sides overflow, the
        // two shifts add and partly cancel.
        float 水平补偿 = 0f;
        if (最小X < -半宽限制)
        {
            水平补偿 += (-半宽限制 - 最小X);
        }
        if (最大X > 半宽限制)
        {
            水平补偿 += (半宽限制 - 最大X);
        }

        float 垂直补偿 = 0f;
        if (最小Y < 下边界限制)
        {
            垂直补偿 += (下边界限制 - 最小Y);
        }
        if (最大Y > 上边界限制)
        {
            垂直补偿 += (上边界限制 - 最大Y);
        }

        if (!Mathf.Approximately(水平补偿, 0f) || !Mathf.Approximately(垂直补偿, 0f))
        {
            for (int i = 0; i < 卡牌Rects.Count; i++)
            {
                位置X列表[i] += 水平补偿;
                位置Y列表[i] += 垂直补偿;
            }
        }
    }

    /// <summary>
    /// Used when no entry animation runs; it forces every graphic in each card to full opacity.
    /// </summary>
    private void 设置卡牌为静态展示(List<抽牌展示条目> 卡牌实例列表)
    {
        for (int i = 0; i < 卡牌实例列表.Count; i++)
        {
            GameObject 卡牌实例 = 卡牌实例列表[i]?.卡牌实例;
            if (卡牌实例 == null)
            {
                continue;
            }

            设置卡牌透明度(卡牌实例, 1f);
        }
    }

    /// <summary>
    /// Animates cards one at a time in draw order. Each starts higher, smaller, tilted and
    /// transparent, and eases into its laid-out state with the cubic ease-out 1 − (1 − t)³, so at
    /// half time it is 87.5% of the way there. Time is unscaled.
    /// </summary>
    private IEnumerator 播放抽牌结果动画(List<抽牌展示条目> 卡牌实例列表)
    {
        for (int i = 0; i < 卡牌实例列表.Count; i++)
        {
            抽牌展示条目 条目 = 卡牌实例列表[i];
            GameObject 卡牌实例 = 条目?.卡牌实例;
            if (卡牌实例 == null)
            {
                continue;
            }

            RectTransform 卡牌Rect = 卡牌实例.GetComponent<RectTransform>();
            if (卡牌Rect == null)
            {
                设置卡牌透明度(卡牌实例, 1f);
                continue;
            }

            Vector2 目标位置 = 卡牌Rect.anchoredPosition;
            Vector2 起始位置 = 目标位置 + Vector2.up * 抽牌起始偏移Y;
            Vector3 目标缩放 = 卡牌Rect.localScale;
            Vector3 目标旋转 = 卡牌Rect.localEulerAngles;
            Vector3 起始缩放 = 目标缩放 * Mathf.Max(0.1f, 抽牌起始缩放);
            float 起始旋转 = (i % 2 == 0 ? -1f : 1f) * 抽牌起始旋转角度;

            卡牌Rect.anchoredPosition = 起始位置;
            卡牌Rect.localScale = 起始缩放;
            卡牌Rect.localEulerAngles = new Vector3(0f, 0f, 起始旋转);
            设置卡牌透明度(卡牌实例, 0f);

            float 计时 = 0f;
            float 动画时长 = Mathf.Max(0.01f, 抽牌入场时长);
            while (计时 < 动画时长)
            {
                float 进度 = Mathf.Clamp01(计时 / 动画时长);
                float 缓动 = 1f - Mathf.Pow(1f - 进度, 3f);
                卡牌Rect.anchoredPosition = Vector2.LerpUnclamped(起始位置, 目标位置, 缓动);
                卡牌Rect.localScale = Vector3.LerpUnclamped(起始缩放, 目标缩放, 缓动);
                卡牌Rect.localEulerAngles = Vector3.LerpUnclamped(new Vector3(0f, 0f, 起始旋转), 目标旋转, 缓动);
                设置卡牌透明度(卡牌实例, 缓动);
                计时 += Time.unscaledDeltaTime;
                yield return null;
            }

            // The loop can end just short of the full duration, so the final state is written
            // exactly here.
            卡牌Rect.anchoredPosition = 目标位置;
            卡牌Rect.localScale = 目标缩放;
            卡牌Rect.localEulerAngles = 目标旋转;
            设置卡牌透明度(卡牌实例, 1f);

            // The firework for a target card starts as soon as that card lands, not after the
            // whole row.
            if (条目.是目标卡牌)
            {
                播放单张命中特效(卡牌实例);
            }

            if (i < 卡牌实例列表.Count - 1)
            {
                yield return new WaitForSecondsRealtime(Mathf.Max(0f, 抽牌入场间隔));
            }
        }

        抽牌展示协程 = null;
    }

    private void 停止抽牌展示动画()
    {
        if (抽牌展示协程 != null)
        {
            StopCoroutine(抽牌展示协程);
            抽牌展示协程 = null;
        }
    }

    /// <summary>
    /// Destroys the roots of running fireworks. Their coroutines keep ticking, but the null checks
    /// there skip the destroyed parts.
    /// </summary>
    private void 清理命中特效()
    {
        for (int i = 命中特效实例列表.Count - 1; i >= 0; i--)
        {
            if (命中特效实例列表[i] != null)
            {
                Destroy(命中特效实例列表[i]);
            }
        }
        命中特效实例列表.Clear();
    }

    private void 播放命中特效(IEnumerable<GameObject> 命中卡牌实例)
    {
        if (命中卡牌实例 == null)
        {
            return;
        }

        foreach (GameObject 卡牌实例 in 命中卡牌实例)
        {
            播放单张命中特效(卡牌实例);
        }
    }

    /// <summary>
    /// Maps the card's center into the effect layer through screen space, using the canvas camera
    /// unless the canvas is screen-space overlay. Each root is tracked so it can be cleared early.
    /// </summary>
    private void 播放单张命中特效(GameObject 卡牌实例)
    {
        RectTransform 卡牌Rect = 卡牌实例 != null ? 卡牌实例.GetComponent<RectTransform>() : null;
        RectTransform 特效层 = 获取命中特效层();
        if (卡牌Rect == null || 特效层 == null)
        {
            return;
        }

        Canvas 当前Canvas = 特效层.GetComponentInParent<Canvas>();
        Camera 相机 = 当前Canvas != null && 当前Canvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? 当前Canvas.worldCamera
            : null;
        Vector3 世界中心 = 卡牌Rect.TransformPoint(卡牌Rect.rect.center);
        Vector2 局部中心;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                特效层,
                RectTransformUtility.WorldToScreenPoint(相机, 世界中心),
                相机,
                out 局部中心))
        {
            return;
        }

        GameObject 烟花节点 = new GameObject("命中烟花", typeof(RectTransform));
        RectTransform 烟花Rect = 烟花节点.GetComponent<RectTransform>();
        烟花Rect.SetParent(特效层, false);
        烟花Rect.anchorMin = new Vector2(0.5f, 0.5f);
        烟花Rect.anchorMax = new Vector2(0.5f, 0.5f);
        烟花Rect.pivot = new Vector2(0.5f, 0.5f);
        烟花Rect.anchoredPosition = 局部中心;
        烟花Rect.sizeDelta = Vector2.zero;
        烟花Rect.SetAsLastSibling();

        命中特效实例列表.Add(烟花节点);
        StartCoroutine(播放命中烟花协程(烟花Rect));
    }

    /// <summary>
    /// Spreads particles evenly with ±8° jitter; 18 particles sit 20° apart. Every third particle
    /// is elongated, rotated along its direction and flies the full radius, while the others are
    /// square and fly 72% of it. Alpha fades linearly and the radius follows the cubic ease-out.
    /// </summary>
    private IEnumerator 播放命中烟花协程(RectTransform 特效根节点)
    {
        if (特效根节点 == null)
        {
            yield break;
        }

        int 粒子数量 = Mathf.Max(8, 命中特效粒子数量);
        float 持续时长 = Mathf.Max(0.1f, 命中特效持续时长);
        float 半径 = Mathf.Max(12f, 命中特效半径);
        Vector2 粒子尺寸 = new Vector2(Mathf.Max(6f, 命中特效粒子尺寸.x), Mathf.Max(8f, 命中特效粒子尺寸.y));
        List<RectTransform> 粒子列表 = new List<RectTransform>(粒子数量 + 1);
        List<Vector2> 方向列表 = new List<Vector2>(粒子数量);
        List<Color> 颜色列表 = new List<Color>(粒子数量);

        for (int i = 0; i < 粒子数量; i++)
        {
            GameObject 粒子节点 = new GameObject($"粒子_{i}", typeof(RectTransform), typeof(CanvasRenderer), typeof(UnityEngine.UI.Image));
            RectTransform 粒子Rect = 粒子节点.GetComponent<RectTransform>();
            粒子Rect.SetParent(特效根节点, false);
            粒子Rect.anchorMin = new Vector2(0.5f, 0.5f);
            粒子Rect.anchorMax = new Vector2(0.5f, 0.5f);
            粒子Rect.pivot = new Vector2(0.5f, 0.5f);
            // Square particles have a side of max(8, 0.7 × width); the default width of 12 gives
            // 8.4.
            粒子Rect.sizeDelta = i % 3 == 0 ? 粒子尺寸 : Vector2.one * Mathf.Max(8f, 粒子尺寸.x * 0.7f);

            float 角度 = 360f / 粒子数量 * i + UnityEngine.Random.Range(-8f, 8f);
            // Rotating up about Z by the angle gives the flight direction, where an angle of 0
            // points straight up.
            Vector2 方向 = Quaternion.Euler(0f, 0f, 角度) * Vector3.up;
            Color 颜色 = 获取命中特效颜色(i);
            UnityEngine.UI.Image 粒子图片 = 粒子节点.GetComponent<UnityEngine.UI.Image>();
            粒子图片.sprite = 获取纯白精灵();
            粒子图片.color = 颜色;
            粒子图片.raycastTarget = false;

            if (i % 3 == 0)
            {
                粒子Rect.localEulerAngles = new Vector3(0f, 0f, 角度);
            }

            粒子列表.Add(粒子Rect);
            方向列表.Add(方向);
            颜色列表.Add(颜色);
        }

        // A white flash at the center grows from 20 to 72 while its alpha drops from 0.9 to 0.
        GameObject 中心闪光节点 = new GameObject("中心闪光", typeof(RectTransform), typeof(CanvasRenderer), typeof(UnityEngine.UI.Image));
        RectTransform 闪光Rect = 中心闪光节点.GetComponent<RectTransform>();
        闪光Rect.SetParent(特效根节点, false);
        闪光Rect.anchorMin = new Vector2(0.5f, 0.5f);
        闪光Rect.anchorMax = new Vector2(0.5f, 0.5f);
        闪光Rect.pivot = new Vector2(0.5f, 0.5f);
        闪光Rect.sizeDelta = Vector2.one * 22f;
        UnityEngine.UI.Image 闪光图片 = 中心闪光节点.GetComponent<UnityEngine.UI.Image>();
        闪光图片.sprite = 获取纯白精灵();
        闪光图片.color = new Color(1f, 1f, 1f, 0.9f);
        闪光图片.raycastTarget = false;

        float 计时 = 0f;
        while (计时 < 持续时长)
        {
            float 进度 = Mathf.Clamp01(计时 / 持续时长);
            float 缓动 = 1f - Mathf.Pow(1f - 进度, 3f);
            float 透明度 = 1f - 进度;

            for (int i = 0; i < 粒子列表.Count; i++)
            {
                if (粒子列表[i] == null)
                {
                    continue;
                }

                float 当前半径 = (i % 3 == 0 ? 1f : 0.72f) * 半径 * 缓动;
                粒子列表[i].anchoredPosition = 方向列表[i] * 当前半径;
                粒子列表[i].localScale = Vector3.one * Mathf.Lerp(1.1f, 0.45f, 进度);

                UnityEngine.UI.Image 粒子图片 = 粒子列表[i].GetComponent<UnityEngine.UI.Image>();
                if (粒子图片 != null)
                {
                    Color 当前颜色 = 颜色列表[i];
                    当前颜色.a = 透明度;
                    粒子图片.color = 当前颜色;
                }
            }

            if (闪光Rect != null)
            {
                闪光Rect.sizeDelta = Vector2.one * Mathf.Lerp(20f, 72f, 缓动);
                闪光Rect.localScale = Vector3.one * Mathf.Lerp(1f, 0.7f, 进度);
            }

            if (闪光图片 != null)
            {
                Color 当前闪光颜色 = 闪光图片.color;
                当前闪光颜色.a = Mathf.Lerp(0.9f, 0f, 进度);
                闪光图片.color = 当前闪光颜色;
            }

            计时 += Time.unscaledDeltaTime;
            yield return null;
        }

        // Removes the root from the tracking list before destroying it, so 清理命中特效 does not destroy
        // it twice.
        命中特效实例列表.Remove(特效根节点 != null ? 特效根节点.gameObject : null);
        if (特效根节点 != null)
        {
            Destroy(特效根节点.gameObject);
        }
    }

    /// <summary>
    /// Created once as a full-stretch child with its own Canvas. It uses the host canvas's sorting
    /// layer and an order 20 higher, so fireworks draw over the panel's other content.
    /// </summary>
    private RectTransform 获取命中特效层()
    {
        if (命中特效层 != null)
        {
            return 命中特效层;
        }

        GameObject 特效层节点 = new GameObject("升级宝石命中特效层", typeof(RectTransform), typeof(Canvas));
        命中特效层 = 特效层节点.GetComponent<RectTransform>();
        命中特效层.SetParent(transform, false);
        命中特效层.anchorMin = Vector2.zero;
        命中特效层.anchorMax = Vector2.one;
        命中特效层.pivot = new Vector2(0.5f, 0.5f);
        命中特效层.offsetMin = Vector2.zero;
        命中特效层.offsetMax = Vector2.zero;
        命中特效层.SetAsLastSibling();

        Canvas 宿主Canvas = GetComponentInParent<Canvas>();
        Canvas 特效Canvas = 特效层节点.GetComponent<Canvas>();
        特效Canvas.overrideSorting = true;
        特效Canvas.sortingLayerID = 宿主Canvas != null ? 宿主Canvas.sortingLayerID : 0;
        特效Canvas.sortingOrder = 宿主Canvas != null ? 宿主Canvas.sortingOrder + 20 : 20;
        特效Canvas.additionalShaderChannels = AdditionalCanvasShaderChannels.None;
        return 命中特效层;
    }

    /// <summary>
    /// Returns null unless 抽卡区 is a RectTransform. The layer is created lazily, reparented under
    /// 抽卡区 if needed, given the same anchor, pivot, position and size values as 抽卡区, and moved to
    /// the last sibling.
    /// </summary>
    private RectTransform 获取抽卡展示层()
    {
        if (抽卡区 == null)
        {
            return null;
        }

        if (!(抽卡区 is RectTransform 抽卡区Rect))
        {
            return null;
        }

        if (抽卡展示层 == null)
        {
            GameObject 抽卡展示层节点 = new GameObject("抽卡展示层", typeof(RectTransform));
            抽卡展示层 = 抽卡展示层节点.GetComponent<RectTransform>();
        }

        if (抽卡展示层.parent != 抽卡区Rect)
        {
            抽卡展示层.SetParent(抽卡区Rect, false);
        }

        同步抽卡展示层布局(抽卡区Rect);
        抽卡展示层.SetAsLastSibling();
        return 抽卡展示层;
    }

    private void 同步抽卡展示层布局(RectTransform 抽卡区Rect)
    {
        if (抽卡展示层 == null || 抽卡区Rect == null)
        {
            return;
        }

        抽卡展示层.anchorMin = 抽卡区Rect.anchorMin;
        抽卡展示层.anchorMax = 抽卡区Rect.anchorMax;
        抽卡展示层.pivot = 抽卡区Rect.pivot;
        抽卡展示层.anchoredPosition = 抽卡区Rect.anchoredPosition;
        抽卡展示层.sizeDelta = 抽卡区Rect.sizeDelta;
        抽卡展示层.localRotation = Quaternion.identity;
        抽卡展示层.localScale = Vector3.one;
    }

    /// <summary>
    /// Stretches the layer over the whole target area with zero offsets and puts it last among the
    /// siblings, so target cards draw above the area's other children.
    /// </summary>
    private RectTransform 获取目标牌展示层()
    {
        if (目标牌区域 == null)
        {
            return null;
        }

        if (!(目标牌区域 is RectTransform 目标牌区域Rect))
        {
            return null;
        }

        if (目标牌展示层 == null)
        {
            GameObject 目标牌展示层节点 = new GameObject("目标牌展示层", typeof(RectTransform));
            目标牌展示层 = 目标牌展示层节点.GetComponent<RectTransform>();
        }

        if (目标牌展示层.parent != 目标牌区域Rect)
        {
            目标牌展示层.SetParent(目标牌区域Rect, false);
        }

        目标牌展示层.anchorMin = Vector2.zero;
        目标牌展示层.anchorMax = Vector2.one;
        目标牌展示层.pivot = new Vector2(0.5f, 0.5f);
        目标牌展示层.offsetMin = Vector2.zero;
        目标牌展示层.offsetMax = Vector2.zero;
        目标牌展示层.localRotation = Quaternion.identity;
        目标牌展示层.localScale = Vector3.one;
        目标牌展示层.SetAsLastSibling();

        return 目标牌展示层;
    }

    /// <summary>
    /// Wraps Unity's built-in white texture in a centered sprite, so particle colors come purely
    /// from Image.color.
    /// </summary>
    private Sprite 获取纯白精灵()
    {
        if (纯白精灵 != null)
        {
            return 纯白精灵;
        }

        Texture2D 白贴图 = Texture2D.whiteTexture;
        纯白精灵 = Sprite.Create(白贴图, new Rect(0f, 0f, 白贴图.width, 白贴图.height), new Vector2(0.5f, 0.5f));
        return 纯白精灵;
    }

    /// <summary>
    /// Wraps by modulo: with four colors, index 5 gives the second color. An empty or missing array
    /// yields white.
    /// </summary>
    private Color 获取命中特效颜色(int 索引)
    {
        if (命中特效颜色 == null || 命中特效颜色.Length == 0)
        {
            return Color.white;
        }

        return 命中特效颜色[Mathf.Abs(索引) % 命中特效颜色.Length];
    }

    /// <summary>
    /// Overwrites only the alpha of every Graphic in the card, inactive children included, so any
    /// alpha set on the prefab is replaced.
    /// </summary>
    private void 设置卡牌透明度(GameObject 卡牌实例, float 透明度)
    {
        if (卡牌实例 == null)
        {
            return;
        }

        float 最终透明度 = Mathf.Clamp01(透明度);
        Graphic[] 图形组件列表 = 卡牌实例.GetComponentsInChildren<Graphic>(true);
        for (int i = 0; i < 图形组件列表.Length; i++)
        {
            Graphic 图形 = 图形组件列表[i];
            if (图形 == null)
            {
                continue;
            }

            Color 颜色 = 图形.color;
            颜色.a = 最终透明度;
            图形.color = 颜色;
        }
    }
    #endregion

    #region 界面辅助
    /// <summary>
    /// Clears the inspector-assigned calls and the runtime listeners before adding one handler, so
    /// each button fires exactly one handler once. It then stops the images at three fixed child
    /// paths from receiving raycasts.
    /// </summary>
    private void 绑定按钮()
    {
        if (已绑定按钮)
        {
            return;
        }

        已绑定按钮 = true;

        清除按钮持久化监听器(关闭按钮);
        if (关闭按钮 != null)
        {
            关闭按钮.onClick.RemoveAllListeners();
            关闭按钮.onClick.AddListener(click_关闭);
        }

        清除按钮持久化监听器(开始按钮);
        if (开始按钮 != null)
        {
            开始按钮.onClick.RemoveAllListeners();
            开始按钮.onClick.AddListener(click_开始);
        }

        清除按钮持久化监听器(停止按钮);
        if (停止按钮 != null)
        {
            停止按钮.onClick.RemoveAllListeners();
            停止按钮.onClick.AddListener(click_停止);
        }

        清除按钮持久化监听器(百倍开关按钮);
        if (百倍开关按钮 != null)
        {
            百倍开关按钮.onClick.RemoveAllListeners();
            百倍开关按钮.onClick.AddListener(click_切换100倍);
        }

        清除按钮持久化监听器(额外抽一组开关按钮);
        if (额外抽一组开关按钮 != null)
        {
            额外抽一组开关按钮.onClick.RemoveAllListeners();
            额外抽一组开关按钮.onClick.AddListener(click_切换额外抽一组);
        }

        清除按钮持久化监听器(额外抽三张开关按钮);
        if (额外抽三张开关按钮 != null)
        {
            额外抽三张开关按钮.onClick.RemoveAllListeners();
            额外抽三张开关按钮.onClick.AddListener(click_切换额外抽三张);
        }

        禁用子图片射线检测("100倍/开关");
        禁用子图片射线检测("额外抽2张/开关");
        禁用子图片射线检测("额外抽3张/开关");
    }

    /// <summary>
    /// Reaches into UnityEventBase's private m_PersistentCalls.m_Calls list by reflection. If
    /// either field is not found, it returns without changing anything.
    /// </summary>
    private static void 清除按钮持久化监听器(Button 按钮)
    {
        if (按钮 == null)
        {
            return;
        }

        System.Reflection.FieldInfo 字段 = typeof(UnityEngine.Events.UnityEventBase).GetField(
            "m_PersistentCalls",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (字段 == null)
        {
            return;
        }

        object 持久化调用 = 字段.GetValue(按钮.onClick);
        if (持久化调用 == null)
        {
            return;
        }

        System.Reflection.FieldInfo 调用列表字段 = 持久化调用.GetType().GetField(
            "m_Calls",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (调用列表字段 == null)
        {
            return;
        }

        if (调用列表字段.GetValue(持久化调用) is System.Collections.IList 调用列表)
        {
            调用列表.Clear();
        }
    }

    private void 禁用子图片射线检测(string 路径)
    {
        Transform 子节点 = transform.Find(路径);
        if (子节点 != null)
        {
            UnityEngine.UI.Image 图片 = 子节点.GetComponent<UnityEngine.UI.Image>();
            if (图片 != null)
            {
                图片.raycastTarget = false;
            }
        }
    }

    /// <summary>
    /// With a base of 0.5 and 百倍模式次数 = 100, 0.5 / 100 = 0.005 is raised to the 0.01 floor. Without
    /// a config, the divisor is 100.
    /// </summary>
    private float 获取当前抽卡间隔()
    {
        float 基础间隔 = Mathf.Max(0.02f, 自动抽卡间隔);
        if (!百倍模式已开启)
        {
            return 基础间隔;
        }

        int 百倍次数 = 配置 != null ? Mathf.Max(1, 配置.百倍模式次数) : 100;
        return Mathf.Max(0.01f, 基础间隔 / 百倍次数);
    }

    private void 加载配置()
    {
        if (配置 == null && !string.IsNullOrWhiteSpace(配置资源路径))
        {
            配置 = Resources.Load<宝石强化卡牌配置>(配置资源路径);
        }
    }

    private void 刷新开关显示()
    {
        if (百倍勾 != null)
        {
            百倍勾.SetActive(百倍模式已开启);
        }

        if (额外抽一组勾 != null)
        {
            额外抽一组勾.SetActive(额外抽一组已开启);
        }

        if (额外抽三张勾 != null)
        {
            额外抽三张勾.SetActive(额外抽三张已开启);
        }
    }

    /// <summary>
    /// Start is enabled only when allowed and no loop is running; stop is enabled exactly while a
    /// loop runs.
    /// </summary>
    private void 设置开始按钮状态(bool 可用)
    {
        if (开始按钮 != null)
        {
            开始按钮.interactable = 可用 && !正在批量强化;
        }

        if (停止按钮 != null)
        {
            停止按钮.interactable = 正在批量强化;
        }
    }

    private void 设置说明(string 文本)
    {
        if (说明文本 != null)
        {
            说明文本.text = 文本;
        }
    }

    private void 设置当前品质文本(string 文本)
    {
        if (当前品质文本 != null)
        {
            当前品质文本.text = 文本;
        }
    }

    /// <summary>
    /// The main price passed in already includes the 0.7 multiplier, but the toggle labels show the
    /// raw add-on. A per-card extra cost of 20 gives +40 and +60.
    /// </summary>
    private void 设置报价文本(int 金额)
    {
        if (当前报价文本 != null)
        {
            当前报价文本.text = 格式化数字(金额);
        }

        if (额外抽一组价格文本 != null)
        {
            镶嵌材料 当前宝石 = 获取当前宝石();
            宝石强化卡牌配置.品质需求配置 当前需求 = 当前宝石 != null && 配置 != null
                ? 配置.获取品质需求(当前宝石.品质 + 1)
                : null;
            int 附加花费 = 当前需求 != null ? 获取额外抽二张附加花费(当前需求) : 0;
            额外抽一组价格文本.text = "+" + 格式化数字(附加花费);
        }

        if (额外抽三张价格文本 != null)
        {
            镶嵌材料 当前宝石 = 获取当前宝石();
            宝石强化卡牌配置.品质需求配置 当前需求 = 当前宝石 != null && 配置 != null
                ? 配置.获取品质需求(当前宝石.品质 + 1)
                : null;
            int 附加花费 = 当前需求 != null ? 获取额外抽三张附加花费(当前需求) : 0;
            额外抽三张价格文本.text = "+" + 格式化数字(附加花费);
        }
    }

    /// <summary>
    /// Falls back when the term is blank, unknown to I2 Localization, or translates to an empty
    /// string.
    /// </summary>
    private static string 获取本地化文本(string 词条, string 回退)
    {
        if (string.IsNullOrWhiteSpace(词条))
        {
            return 回退 ?? string.Empty;
        }

        if (LocalizationManager.GetTermData(词条) == null)
        {
            return 回退 ?? string.Empty;
        }

        string 文本 = LocalizationManager.GetTranslation(词条);
        return string.IsNullOrEmpty(文本) ? (回退 ?? string.Empty) : 文本;
    }

    /// <summary>
    /// Formats only when arguments are given; the fallback strings carry the same placeholders as
    /// the terms.
    /// </summary>
    private static string 获取本地化格式(string 词条, string 回退, params object[] 参数)
    {
        string 文本 = 获取本地化文本(词条, 回退);
        return 参数 != null && 参数.Length > 0 ? string.Format(文本, 参数) : 文本;
    }

    private string 格式化数字(int 数值)
    {
        return GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(数值) : 数值.ToString();
    }

    private void 提交保存()
    {
        if (有待保存变更)
        {
            层级.Instance?.存档?.保存游戏();
            有待保存变更 = false;
        }
    }
    #endregion

    #region 提示相关
    /// <summary>
    /// Shows the forge tooltip for the gem's Goodsbase component, or hides the tooltips when there
    /// is no gem or component.
    /// </summary>
    public void 显示目标宝石提示()
    {
        镶嵌材料 当前宝石 = 获取当前宝石();
        Goodsbase 目标物品 = 当前宝石 != null ? 当前宝石.GetComponent<Goodsbase>() : null;
        if (目标物品 == null)
        {
            隐藏目标宝石提示();
            return;
        }

        锻造提示工具.显示锻造格子提示(目标物品);
    }

    public void 隐藏目标宝石提示()
    {
        if (层级.Instance?.物品提示 != null)
        {
            层级.Instance.物品提示.gameObject.SetActive(false);
        }

        if (锻造材料提示框.instance != null)
        {
            锻造材料提示框.instance.gameObject.SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// The three-card option wins if both flags are somehow set. The click handlers keep them
    /// exclusive.
    /// </summary>
    private int 获取本次额外抽牌数()
    {
        if (额外抽三张已开启)
        {
            return 3;
        }

        if (额外抽一组已开启)
        {
            return 2;
        }

        return 0;
    }

    /// <summary>
    /// Base draws (with the config's base count floored to 1) plus extra draws, capped by the
    /// drawable list. A base of 5 plus 2 extra against 6 drawable cards gives 6.
    /// </summary>
    private int 获取本次抽牌数量(宝石强化卡牌配置.品质需求配置 需求)
    {
        if (配置 == null || 需求 == null)
        {
            return 0;
        }

        int 总抽牌数 = 需求.获取基础抽牌数量(Mathf.Max(1, 配置.基础抽牌张数)) + 获取本次额外抽牌数();
        return Mathf.Min(配置.获取可抽取卡牌列表(需求).Count, Mathf.Max(0, 总抽牌数));
    }

    /// <summary>
    /// Temporarily writes the current extra count into the shared requirement object and queries
    /// the config, then restores the original value. The restore keeps the config data unchanged
    /// after the call.
    /// </summary>
    private float 获取理论成功率(宝石强化卡牌配置.品质需求配置 需求)
    {
        if (配置 == null || 需求 == null)
        {
            return 0f;
        }

        int 原始额外抽牌数 = 需求.额外抽牌张数;
        需求.额外抽牌张数 = 获取本次额外抽牌数();
        float 成功率 = 配置.获取理论成功率(需求, 获取本次额外抽牌数() > 0);
        需求.额外抽牌张数 = 原始额外抽牌数;
        return 成功率;
    }

    /// <summary>
    /// Base draws × per-card base cost, plus the add-on for the active toggle, then the multiplier.
    /// Five draws at 20 = 100, plus a three-card add-on of 3 × 30 = 90, gives 190 × 0.7 = 133.
    /// </summary>
    private int 获取本次花费(宝石强化卡牌配置.品质需求配置 需求)
    {
        if (配置 == null || 需求 == null)
        {
            return 0;
        }

        int 基础抽牌张数 = 需求.获取基础抽牌数量(Mathf.Max(1, 配置.基础抽牌张数));
        int 单张基础花费 = Mathf.Max(0, 需求.获取单张基础花费());
        int 本次抽牌花费 = 基础抽牌张数 * 单张基础花费;
        if (额外抽三张已开启)
        {
            return 应用自动强化费用倍率(本次抽牌花费 + 获取额外抽三张附加花费(需求));
        }

        return 应用自动强化费用倍率(额外抽一组已开启 ? 本次抽牌花费 + 获取额外抽二张附加花费(需求) : 本次抽牌花费);
    }

    private int 获取额外抽二张附加花费(宝石强化卡牌配置.品质需求配置 需求)
    {
        if (需求 == null)
        {
            return 0;
        }

        return 2 * Mathf.Max(0, 需求.获取单张额外花费());
    }

    private int 获取额外抽三张附加花费(宝石强化卡牌配置.品质需求配置 需求)
    {
        if (需求 == null)
        {
            return 0;
        }

        return 3 * Mathf.Max(0, 需求.获取单张额外花费());
    }

    /// <summary>
    /// Zero or negative prices become 0, while any positive price costs at least 1: a price of 1
    /// gives 0.7, which rounds to 1.
    /// </summary>
    private static int 应用自动强化费用倍率(int 原价)
    {
        if (原价 <= 0)
        {
            return 0;
        }

        return Mathf.Max(1, Mathf.RoundToInt(原价 * 自动强化费用倍率));
    }

    /// <summary>
    /// 继续 means a miss and the loop retries, 成功 means the gem was upgraded, and 终止 means a
    /// validation or balance check stopped the loop.
    /// </summary>
    private enum 强化执行结果
    {
        继续,
        成功,
        终止
    }

    /// <summary>
    /// Links one drawn card's data to its instance and marks whether it was among the hit targets,
    /// which decides whether a firework plays.
    /// </summary>
    private sealed class 抽牌展示条目
    {
        public 宝石强化卡牌配置.扑克牌数据 卡牌数据;
        public GameObject 卡牌实例;
        public bool 是目标卡牌;
    }
}
