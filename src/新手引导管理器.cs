/*
 * Tracks a linear beginner quest chain of steps 1 to 51, held in 当前任务序号. It moves forward one step
 * at a time and pays a fixed reward for each step it leaves. Progress arrives two ways: public
 * event methods that advance only when the current step matches, and an Update poll that checks
 * the live game or the save for most steps and advances once the condition already holds. Each
 * advance saves the game and may chain through further steps that are already met. It then plays
 * the localized dialog for the new step once, and polling stays locked until that dialog ends. On
 * start, and whenever the selected save slot changes, runtime state is rebuilt from the player
 * save, with older save layouts mapped onto the current numbering.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using I2.Loc;
using 家园系统;

/// <summary>
/// 新手任务管理器 V2 — 完全重写。
/// 核心设计：
///   - 单一数据源：存档.引导_当前任务序号
///   - 自动轮询形式判定：打怪/装备/冒险等级/对话完成/打开资源
///   - 奖励自动发放
///   - 向后兼容旧版存档字段
/// </summary>
public class 新手引导管理器 : MonoBehaviour
{
    /// <summary>
    /// Singleton reference assigned in Awake; a second instance destroys its own GameObject instead
    /// of replacing this one.
    /// </summary>
    public static 新手引导管理器 Instance;

    public const int 任务系统版本号 = 3;
    /// <summary>
    /// Terminal step. Once 当前任务序号 reaches 51, nothing advances, polling stops and no reward table
    /// entry exists for it, because rewards are paid for the step being left (1 to 50).
    /// </summary>
    public const int 最大任务序号 = 51;

    [Header("奖励配置（可选，旧版兼容）")]
    public 新手引导奖励配置 奖励配置;

    // ========== 运行时状态 ==========

    /// <summary>当前任务序号（1~51）</summary>
    public int 当前任务序号 = 1;

    /// <summary>当前佣兵考核证级</summary>
    public 资格证等级 当前考核证级;

    /// <summary>抽取高品质佣兵任务进度</summary>
    public int 高品质抽取进度 = 0;
    public int 任务_十连抽进度 = 0;   // 0~1，1 表示首次十连已完成
    /// <summary>
    /// Overwritten with the live count of built home slots whenever step 41 is checked, so it
    /// reflects the current total rather than a running tally.
    /// </summary>
    public int 任务_家园建筑数 = 0;
    /// <summary>
    /// Set from 通知天赋节点变化 or raised by the step 31 and 43 checks, always from a fresh count of lit
    /// nodes across characters and fishing talents.
    /// </summary>
    public int 任务_天赋节点数 = 0;   // 已点亮天赋节点数
    public int 任务_十连抽分类进度 = 0; // 0 未完成，1 已完成
    /// <summary>
    /// The action counters from here to 任务_打开图鉴进度 are raised to 1 by 记录动作任务进度 whenever the matching
    /// action happens, even before its step is current. The polled check for that step then passes
    /// as soon as the step is reached.
    /// </summary>
    public int 任务_整理背包进度 = 0;
    public int 任务_添加词条进度 = 0;
    public int 任务_种植作物进度 = 0;
    public int 任务_转职进度 = 0;
    public int 任务_宝石合成进度 = 0;
    public int 任务_打开图鉴进度 = 0;

    /// <summary>已触发过的任务序号，避免重复播放</summary>
    private HashSet<int> 已触发对话步骤 = new HashSet<int>();

    /// <summary>已发放过进度奖励的任务序号（防重复）</summary>
    private HashSet<int> 已发放_步骤编号奖励 = new HashSet<int>();
    /// <summary>已在镶嵌宝石任务进度发放过宝石</summary>
    private bool 已发放_镶嵌宝石进度奖励 = false;
    /// <summary>已补发过资格证书</summary>
    private bool 已发放_证书奖励 = false;
    /// <summary>待播放对话的任务序号</summary>
    private int _待播放对话步骤 = -1;
    /// <summary>
    /// Step name kept for the retry in Update. "新手第一步" routes the retry to 尝试触发新手第一步对话, and any
    /// other name routes it to 引导步骤完成反馈_内部.
    /// </summary>
    private string _待播放对话步骤名 = null;
    private float _待播放对话等待计时 = 0f;
    /// <summary>
    /// Measured in unscaled seconds. After this long without a usable dialog UI, Update requests a
    /// UI refresh, resets the timer and lets the rest of that frame run.
    /// </summary>
    private const float _待播放对话最大等待 = 5f;
    /// <summary>正在播放对话时锁定轮询，防止移动/缩放任务在过场中提前触发</summary>
    private bool _正在播放对话 = false;
    /// <summary>防止完成反馈重入</summary>
    private bool _正在执行完成反馈 = false;
    /// <summary>正式存档里已完成的引导奖励记录，避免跨场景重跑时重复发奖</summary>
    private HashSet<新手引导步骤> 已补发奖励步骤 = new HashSet<新手引导步骤>();

    /// <summary>检测是否进入选择存档界面，防止非选档状态下弹出对话</summary>
    private int 上次选择存档索引 = -1;
    /// <summary>
    /// 任务UI 刷新必须走安全入口，否则新存档时会反复查背包/锻造信息。
    /// </summary>
    private float 任务UI_自动刷新间隔 = 0.3f;
    /// <summary>
    /// Accumulates unscaled time and triggers 请求安全刷新 on the task UI every 0.3 s, independent of the
    /// completion poll.
    /// </summary>
    private float 任务UI_刷新计时 = 0f;
    /// <summary>
    /// Light polling interval used for most steps; 获取当前步骤自动完成轮询间隔 picks the heavier 1 s interval
    /// for the late steps listed there.
    /// </summary>
    private const float 自动完成评估轮询间隔 = 0.3f;
    private const float 重型自动完成评估轮询间隔 = 1f;
    private float 自动完成评估计时 = 0f;
    /// <summary>
    /// Set when 玩家条件变化时立即检查 is called during a dialog or an advance; Update runs the deferred check
    /// once neither is active.
    /// </summary>
    private bool 待检查玩家条件 = false;
    /// <summary>
    /// Re-entrancy guard for 推进到下一任务. An event fired from inside a reward or a save during an
    /// advance is ignored rather than advancing twice.
    /// </summary>
    private bool 正在推进任务 = false;
    private 任务UI _任务UI缓存;
    /// <summary>
    /// The GameObject the cached component came from, compared by identity so a replaced 任务UI
    /// object forces a fresh GetComponent.
    /// </summary>
    private GameObject _任务UI缓存对象;

    /// <summary>起始波次/层数/总波次 用于计算本次层已被击败波数</summary>
    private bool 波次_已记录起始 = false;
    /// <summary>
    /// Baseline for step 2, captured on the first check and compared by 计算已击败波数: the wave, the
    /// floor and the wave total of that floor.
    /// </summary>
    private int 波次_起始波次 = 0;
    private int 波次_起始层数 = 0;
    private int 波次_起始总波次 = 0;

    // ========== 外部查询属性 ==========

    public bool 已完成_第一场战斗开始 { get { return 当前任务序号 > 1; } }
    /// <summary>
    /// Each flag turns true once the step with that number has been passed. For example, 已完成_购买角色
    /// tests &gt; 10 because 购买角色完成 advances only from step 10, and 已完成_打开资源面板 tests &gt; 9 for the
    /// same reason.
    /// </summary>
    public bool 处于新手第一步 { get { return 当前任务序号 <= 1; } }
    public bool 已完成_购买角色 { get { return 当前任务序号 > 10; } }
    public bool 已完成_修建英雄公寓 { get { return 当前任务序号 > 13; } }
    public bool 已完成_入驻角色 { get { return 当前任务序号 > 14; } }
    public bool 已完成_镶嵌宝石 { get { return 当前任务序号 > 15; } }
    public bool 已完成_打开资源面板 { get { return 当前任务序号 > 9; } }
    public bool 已完成_击败Boss { get { return 当前任务序号 > 5; } }
    public bool 已完成_打败两波敌人 { get { return 当前任务序号 > 2; } }
    public bool 已完成_冒险等级达2 { get { return 当前任务序号 > 6; } }
    public bool 已完成_冒险等级达5 { get { return 当前任务序号 > 16; } }
    public bool 已完成_打开招募幸运市集 { get { return 当前任务序号 > 18; } }
    public bool 已完成_锻造材料十连抽 { get { return 当前任务序号 > 19; } }
    public bool 已完成_抽取3位高品质佣兵 { get { return 当前任务序号 > 29; } }
    public bool 已完成_建造远征营帐 { get { return 当前任务序号 > 24; } }
    public bool 已完成_合格祝贺 { get { return 当前任务序号 > 39; } }
    public bool 正在播放对话 { get { return _正在播放对话; } }

    // ========== 旧版存档兼容接口 ==========

    /// <summary>旧版 管理器.引导_当前任务序号 → 仍然存在，仅作为存档字段映射</summary>

    public int 获取当前任务序号_用于持久化() { return 当前任务序号; }
    /// <summary>
    /// Returns the literal 3, the same value as 任务系统版本号; 从玩家存档同步到本地 compares the saved version
    /// against 2 and 3 to decide which migrations apply.
    /// </summary>
    public int 获取任务系统版本号_用于持久化() { return 3; }
    public bool 获取_已发放镶嵌宝石进度奖励() { return 已发放_镶嵌宝石进度奖励; }
    public void 从存档恢复_镶嵌进度奖励(bool 已发放) { 已发放_镶嵌宝石进度奖励 = 已发放; }
    /// <summary>
    /// Returns a new list, so callers that store or edit the snapshot do not change the live set.
    /// </summary>
    public List<int> 获取已触发对话步骤快照() { return new List<int>(已触发对话步骤); }
    /// <summary>
    /// Replaces the set wholesale; a null list leaves it empty, which lets every step's dialog play
    /// again.
    /// </summary>
    public void 从存档恢复_已触发对话步骤(List<int> 步骤列表) {
        已触发对话步骤.Clear();
        if (步骤列表 == null) return;
        foreach (int s in 步骤列表) 已触发对话步骤.Add(s);
    }
    public bool 获取_已发放证书奖励() { return 已发放_证书奖励; }
    public void 从存档恢复_证书奖励(bool 已发放) { 已发放_证书奖励 = 已发放; }
    public List<int> 获取已发放步骤编号奖励快照() { return new List<int>(已发放_步骤编号奖励); }
    public void 从存档恢复_已发放步骤编号奖励(List<int> 步骤列表) {
        已发放_步骤编号奖励.Clear();
        if (步骤列表 == null) return;
        foreach (int s in 步骤列表) 已发放_步骤编号奖励.Add(s);
    }
    public int 获取_十连抽任务进度() { return 任务_十连抽进度; }
    public int 获取_十连抽任务分类进度() { return 任务_十连抽分类进度; }
    public int 获取_高品质抽取进度() { return 高品质抽取进度; }
    public int 获取_家园建筑任务进度() { return 任务_家园建筑数; }
    public int 获取_天赋节点任务进度() { return 任务_天赋节点数; }
    public int 获取_整理背包任务进度() { return 任务_整理背包进度; }
    public int 获取_添加词条任务进度() { return 任务_添加词条进度; }
    public int 获取_种植作物任务进度() { return 任务_种植作物进度; }
    public int 获取_转职任务进度() { return 任务_转职进度; }
    public int 获取_宝石合成任务进度() { return 任务_宝石合成进度; }
    public int 获取_打开图鉴任务进度() { return 任务_打开图鉴进度; }
    /// <summary>
    /// Negative saved values are clamped to 0. The category argument defaults to 0 for callers
    /// written before that field existed.
    /// </summary>
    public void 从存档恢复_任务累计进度(int 十连抽进度, int 高品质进度, int 家园建筑进度, int 天赋节点进度, int 十连抽分类进度 = 0) {
        任务_十连抽进度 = Mathf.Max(0, 十连抽进度);
        高品质抽取进度 = Mathf.Max(0, 高品质进度);
        任务_家园建筑数 = Mathf.Max(0, 家园建筑进度);
        任务_天赋节点数 = Mathf.Max(0, 天赋节点进度);
        任务_十连抽分类进度 = Mathf.Max(0, 十连抽分类进度);
    }
    public void 从存档恢复_动作任务进度(int 整理背包进度, int 添加词条进度, int 种植作物进度, int 转职进度, int 宝石合成进度, int 打开图鉴进度) {
        任务_整理背包进度 = Mathf.Max(0, 整理背包进度);
        任务_添加词条进度 = Mathf.Max(0, 添加词条进度);
        任务_种植作物进度 = Mathf.Max(0, 种植作物进度);
        任务_转职进度 = Mathf.Max(0, 转职进度);
        任务_宝石合成进度 = Mathf.Max(0, 宝石合成进度);
        任务_打开图鉴进度 = Mathf.Max(0, 打开图鉴进度);
    }
    /// <summary>
    /// Dialog keys use the step number directly, so this is the same value as 当前任务序号.
    /// </summary>
    public int 计算当前步骤编号_用于对话() { return 当前任务序号; }

    /// <summary>
    /// 根据步骤编号推算当前章节（1~5）。
    /// 任务1-10 → 第1章，11-20 → 第2章，21-30 → 第3章，31-39 → 第4章，40+ → 第5章
    /// </summary>
    private static int 获取章节号(int 任务序号) {
        // Example: step 35 falls through the first three tests and returns chapter 4, so its keys
        // start "任务_引导4_35_".
        if (任务序号 <= 10) return 1;
        if (任务序号 <= 20) return 2;
        if (任务序号 <= 30) return 3;
        if (任务序号 <= 39) return 4;
        return 5;
    }

    /// <summary>
    /// 映射旧任务序号到新任务序号（兼容旧存档自动迁移）
    /// </summary>
    private static int 映射旧序号到新序号(int 旧序号) {
        // Only called from 从玩家存档同步到本地 with values 1 to 20, so the default branch is not reached
        // from there. Example: old step 5 maps to new step 10 and old 10 maps back to 9, so old
        // numbers are not monotonic in the new chain.
        switch (旧序号) {
            case 1: return 1;
            case 2: return 2;
            case 3: return 5;
            case 4: return 6;
            case 5: return 10;
            case 6: return 13;
            case 7: return 14;
            case 8: return 15;
            case 9: return 16;
            case 10: return 9;
            case 11: return 18;
            case 12: return 19;
            case 13: return 29;
            case 14: return 24;
            case 15: return 39;
            case 16: return 45;
            case 17: return 47;
            case 18: return 48;
            case 19: return 48;
            case 20: return 49;
            default: return (旧序号 <= 20) ? 1 : 49;
        }
    }

    // ========== Unity 生命周期 ==========

    void Awake() {
        // Combined with DontDestroyOnLoad, the first instance survives scene loads and every later
        // copy destroys itself, keeping a single owner of the quest state.
        if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        } else if (Instance != this) {
            Destroy(gameObject);
        }
    }

    void OnEnable() {
        // Subscribes to static home-system events. The matching unsubscribe in OnDisable keeps a
        // disabled or destroyed instance from being called.
        家园管理器.On建筑修建 += 处理新版家园建筑修建;
        家园管理器.On天赋解锁 += 处理新版家园天赋解锁;
    }

    void OnDisable() {
        家园管理器.On建筑修建 -= 处理新版家园建筑修建;
        家园管理器.On天赋解锁 -= 处理新版家园天赋解锁;
    }

    private void 处理新版家园建筑修建(string 建筑名称) {
        if (!string.IsNullOrEmpty(建筑名称)) {
            // Home events report English building names; they are converted to the Chinese names
            // that 修建建筑完成 compares against.
            string 旧建筑名 = 家园本地化.建筑名称英转中(建筑名称);
            修建建筑完成(旧建筑名);
        }
    }

    private void 处理新版家园天赋解锁(string 天赋ID) {
        if (!string.IsNullOrWhiteSpace(天赋ID)) {
            // Advances step 31 first, then recounts lit nodes so step 43 sees the real total
            // rather than an incremented guess.
            天赋觉醒完成();
            // 直接统计当前已点亮的节点总数并更新进度，而非无条件+1导致计数虚增
            int 当前总数 = 获取当前已点亮天赋节点总数_全系统();
            通知天赋节点变化(当前总数);
        }
    }

    /// <summary>
    /// Counts lit talent nodes in two independent parts, each wrapped in its own try, so a failure
    /// in one still returns the other's total.
    /// </summary>
    private int 获取当前已点亮天赋节点总数_全系统() {
        int 总数 = 0;
        try {
            // Player layer, bench and revive area together hold every owned character; missing
            // roots are skipped.
            Transform[] 角色根列表 = { 层级.Instance?.玩家层, 层级.Instance?.待战区, 层级.Instance?.复活区 };
            foreach (Transform 根 in 角色根列表) {
                if (根 == null) continue;
                for (int i = 0; i < 根.childCount; i++) {
                    character c = 根.GetChild(i).GetComponent<character>();
                    // A node counts as lit when its entry in the character's 天赋 list is above 0.
                    // Example: [2, 0, 1] adds 2.
                    if (c != null && c.天赋 != null) 总数 += c.天赋.FindAll(x => x > 0).Count;
                }
            }
        } catch { }

        try {
            家园系统.捕鱼存档 捕鱼 = 家园系统.家园管理器.Instance?.存档数据?.捕鱼数据;
            if (捕鱼 != null) {
                // The fishing level table is preferred. The unlocked-ID list is read only when the
                // table is empty, and duplicate IDs there are collapsed by the HashSet, so
                // ["a","a","b"] adds 2.
                if (捕鱼.天赋等级表 != null && 捕鱼.天赋等级表.Count > 0) {
                    foreach (var kv in 捕鱼.天赋等级表) {
                        if (kv.Value > 0) 总数++;
                    }
                } else if (捕鱼.已解锁天赋 != null && 捕鱼.已解锁天赋.Count > 0) {
                    总数 += new HashSet<string>(捕鱼.已解锁天赋).Count;
                }
            }
        } catch { }

        return Mathf.Max(0, 总数);
    }

    /// <summary>
    /// Awake 执行顺序是随机的，Start 在所有 Awake 完成后才执行。
    /// 必须在 Start 里调用 从玩家存档同步到本地，否则其他脚本在 Awake 里
    /// 触发的判定可能读到未初始化的值（如 当前任务序号 仍是默认值 1）。
    /// </summary>
    void Start() {
        try {
            存档 当前存档 = 层级.Instance != null ? 层级.Instance.存档 : null;
            // The slot index must be known before 从玩家存档同步到本地, because 获取当前玩家存档类 selects the save
            // by this index. Any failure falls back to slot 0.
            上次选择存档索引 = 当前存档 != null ? 当前存档.序号 : 0;
        } catch {
            上次选择存档索引 = 0;
        }
        从玩家存档同步到本地();
        尝试触发新手第一步对话();
    }

    void Update() {
        // Runs first each frame so a slot switch resets and reloads state before any check uses
        // the old slot's values.
        检测并同步存档选择();
        // While the current save is flagged 新建存档不触发一次性补偿, the whole update is skipped: no dialog
        // retries, polling or UI refresh.
        if (等待新存档模式选择()) {
            return;
        }
        // 防止对话播放结束后_正在播放对话未复位导致永久锁死
        if (_正在播放对话) {
            // The dialog lock is released when the dialog UI is missing, inactive or no longer
            // playing. This also covers dialogs whose end callback never ran.
            对话UI ui = 获取任务UI()?.对话UI;
            if (ui == null || !ui.gameObject.activeInHierarchy || !ui.是否正在播放) {
                _正在播放对话 = false;
            }
        }
        // A pending dialog blocks the rest of Update until the UI appears or the 5 s wait expires.
        // On timeout the frame continues, but the pending step stays queued and waiting restarts
        // next frame.
        if (_待播放对话步骤 > 0 && _待播放对话步骤名 != null) {
            bool 超时 = false;
            try {
                任务UI quiTry = 获取任务UI();
                if (quiTry != null && quiTry.对话UI != null) {
                    string 已恢复步骤名 = _待播放对话步骤名;
                    // Pending fields are cleared before the retry, so the retry's own guard
                    // (_待播放对话步骤 == 1 for the first step) does not reject it, and a failed retry
                    // can queue itself again.
                    _待播放对话步骤 = -1;
                    _待播放对话步骤名 = null;
                    _待播放对话等待计时 = 0f;
                    _正在播放对话 = false;
                    if (已恢复步骤名 == "新手第一步") 尝试触发新手第一步对话();
                    else 引导步骤完成反馈_内部(已恢复步骤名);
                    return;
                }
            } catch { }
            _待播放对话等待计时 += Time.unscaledDeltaTime;
            if (_待播放对话等待计时 >= _待播放对话最大等待) {
                超时 = true;
                _待播放对话等待计时 = 0f;
                try { 获取任务UI()?.请求安全刷新(); } catch { }
            }
            if (!超时) return;
        }
        // Polling and deferred checks stay off for the whole dialog, so a step cannot complete
        // silently while its introduction is still playing.
        if (正在播放对话) return;
        if (待检查玩家条件) {
            待检查玩家条件 = false;
            玩家条件变化时立即检查();
        }
        // When the current step is not polled, the timer is held at 0. Returning to a polled step
        // therefore waits a full interval before its first check.
        if (需要自动完成轮询()) {
            自动完成评估计时 += Time.unscaledDeltaTime;
            float 当前轮询间隔 = 获取当前步骤自动完成轮询间隔();
            if (自动完成评估计时 >= 当前轮询间隔) {
                自动完成评估计时 = 0f;
                评估当前步骤自动完成();
            }
        } else {
            自动完成评估计时 = 0f;
        }
        // 每帧检测任务UI是否需要自动刷新
        任务UI_刷新计时 += Time.unscaledDeltaTime;
        if (任务UI_刷新计时 >= 任务UI_自动刷新间隔) {
            try {
                获取任务UI()?.请求安全刷新();
            } catch { }
            任务UI_刷新计时 = 0f;
        }
    }

    /// <summary>
    /// Returns the 任务UI component on 层级.任务UI, cached until that GameObject reference changes. A
    /// missing GameObject clears the cache.
    /// </summary>
    private 任务UI 获取任务UI() {
        层级 root = 层级.Instance;
        GameObject ui对象 = root != null ? root.任务UI : null;
        if (ui对象 == null) {
            _任务UI缓存 = null;
            _任务UI缓存对象 = null;
            return null;
        }
        if (_任务UI缓存 != null && _任务UI缓存对象 == ui对象) {
            return _任务UI缓存;
        }
        _任务UI缓存对象 = ui对象;
        // If the object has no 任务UI component, the cache stays null and the next call queries
        // GetComponent again.
        _任务UI缓存 = ui对象.GetComponent<任务UI>();
        return _任务UI缓存;
    }

    /// <summary>
    /// Immediate mode evaluates right now. Otherwise the timer is set to a full interval, so the
    /// next Update that adds any delta crosses the threshold and evaluates.
    /// </summary>
    private void 请求自动完成评估(bool 立即执行 = false) {
        if (!需要自动完成轮询()) {
            自动完成评估计时 = 0f;
            return;
        }
        if (立即执行) {
            自动完成评估计时 = 0f;
            评估当前步骤自动完成();
            return;
        }
        自动完成评估计时 = 获取当前步骤自动完成轮询间隔();
    }

    /// <summary>
    /// Steps not listed here (1, 3, 4, 5, 7, 9, 11, 12, 15, 17 and 42) advance only through their
    /// event methods, never by polling.
    /// </summary>
    private bool 需要自动完成轮询() {
        if (正在播放对话) return false;
        if (当前任务序号 >= 最大任务序号) return false;
        switch (当前任务序号) {
            case 2:  // 打败两波敌人
            case 6:  // 冒险等级达2
            case 8:  // 缩放战场
            case 10: // 招募佣兵
            case 13: // 修建英雄公寓
            case 14: // 入驻佣兵
            case 16: // 冒险等级达5
            case 18: // 打开招募幸运市集
            case 19: // 锻造材料十连抽
            case 20: // 整理背包
            case 21: // 自动拾取
            case 22: // 自动出售
            case 23: // DPS统计
            case 24: // 建造远征营帐
            case 25: // 添加词条
            case 26: // 装备锁定
            case 27: // 困难模式
            case 28: // 种植作物
            case 29: // 抽取3位高品质佣兵
            case 30: // 冒险等级达10
            case 31: // 天赋觉醒
            case 32: // 转职
            case 33: // 商店赐福
            case 34: // 战斗风格
            case 35: // 宝石合成
            case 36: // 图鉴
            case 37: // 显示设置
            case 38: // 仓库扩展
            case 39: // 高级佣兵证
            case 40: // 噩梦模式征服
            case 41: // 家园发展
            case 43: // 天赋精通
            case 44: // 冒险等级达30
            case 45: // 专家级佣兵证
            case 46: // 地狱模式突破
            case 47: // 大师级佣兵证
            case 48: // 传说之路
            case 49: // 王级佣兵证
            case 50: // 帝级佣兵证
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Steps 29, 39 to 41 and 43 to 50 are checked once per second, and all others every 0.3 s.
    /// Step 29's check may also top up 简历 and save.
    /// </summary>
    private float 获取当前步骤自动完成轮询间隔() {
        switch (当前任务序号) {
            case 29: // 高品质引导奖励需要确认简历补给，保留低频兜底
            case 39: // 高级佣兵证
            case 40:
            case 41:
            case 43:
            case 44: // 冒险等级达30
            case 45: // 专家级佣兵证
            case 46:
            case 47: // 大师级佣兵证
            case 48: // 传说之路
            case 49: // 王级佣兵证
            case 50: // 帝级佣兵证
                return 重型自动完成评估轮询间隔;
            default:
                return 自动完成评估轮询间隔;
        }
    }

    private bool 等待新存档模式选择() {
        层级 root = 层级.Instance;
        if (root == null) return false;
        // True only when the current save explicitly sets 新建存档不触发一次性补偿 to true; a missing root,
        // save or class gives false.
        return root.存档?.获取当前玩家存档类()?.新建存档不触发一次性补偿 == true;
    }

    // ========== 对话播放 ==========

    private void 新手第一步对话结束() {
        _正在播放对话 = false;
        try {
            任务UI uiRef = 获取任务UI();
            uiRef?.请求安全刷新();
            uiRef?.显示任务ui();
        } catch { }
    }

    /// <summary>
    /// 尝试触发新手第一步对话（进入关卡后自动调用）。
    /// </summary>
    public void 尝试触发新手第一步对话() {
        if (等待新存档模式选择()) {
            return;
        }
        // Plays only while on step 1, only if step 1's dialog has never been marked played, and
        // not while it is already queued.
        if (!处于新手第一步 || 已触发对话步骤.Contains(1) || _待播放对话步骤 == 1) return;

        任务UI ui = 获取任务UI();
        对话UI 对话 = ui != null ? ui.对话UI : null;
        if (对话 == null) {
            // UI 引用未就绪：先记录步骤，等 UI 就绪后重试
            _待播放对话步骤 = 1;
            _待播放对话步骤名 = "新手第一步";
            _待播放对话等待计时 = 0f;
            // The lock is set while queued, but the Update check releases it on any frame where
            // the dialog UI is absent.
            _正在播放对话 = true;
            return;
        }

        List<string> 对话keys = 构造对话Keys(1);
        if (对话keys == null || 对话keys.Count == 0) {
            // 无可播放对话时先挂起，等待后续重试。
            _待播放对话步骤 = 1;
            _待播放对话步骤名 = "新手第一步";
            _待播放对话等待计时 = 0f;
            _正在播放对话 = true;
            return;
        }

        // Step 1 is marked played and saved before playback starts, so a scene change mid-dialog
        // does not replay it.
        已触发对话步骤.Add(1);
        _正在播放对话 = true;
        try { 层级.Instance?.存档?.保存游戏(); } catch { }
        对话.播放对话_用Key序列(对话keys, false, 0f, 新手第一步对话结束, true);
    }

    /// <summary>
    /// 构造对话Keys，章节自动推算，重复文本只保留一次。
    /// 格式：任务_引导{章节}_{步骤}_{方}_{句}
    /// </summary>
    private List<string> 构造对话Keys(int 任务序号) {
        int 章节号 = 获取章节号(任务序号);
        List<string> keys = new List<string>();
        HashSet<string> 已收集文本 = new HashSet<string>();
        for (int 方 = 1; 方 <= 2; 方++) {
            for (int 句 = 1; 句 <= 5; 句++) {
                string key = string.Format("任务_引导{0}_{1}_{2}_{3}", 章节号, 任务序号, 方, 句);
                string 文本 = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
                if (string.IsNullOrEmpty(文本)) break;
                string 当前文本 = 文本.Trim();
                // Skips a key whose trimmed text was already collected but keeps scanning, so a
                // duplicate line does not cut off the lines after it.
                if (!已收集文本.Add(当前文本)) continue;
                keys.Add(key);
            }
        }
        return keys;
    }

    /// <summary>推进到指定序号（不超过上限），并在推进后重新评估当前步骤</summary>
    private void 推进到下一任务(string 完成步骤名) {
        // Refuses at the last step and while another advance is running, so a nested event call
        // during rewards or saving cannot double-advance.
        if (当前任务序号 >= 最大任务序号 || 正在推进任务) return;

        正在推进任务 = true;
        try {
            // Advances exactly one step for the event that fired, then keeps advancing while the
            // new step's real condition already holds. Example: reaching step 20 with 任务_整理背包进度
            // already 1 moves straight on to 21.
            执行单步任务推进(完成步骤名, false);

            // 相邻步骤大多只是“补发奖励”而不代表真实玩法完成。
            // 这里把可确认已经成立的旧任务一次性吃掉，避免玩家看到任务名丢失又从上一步重做。
            while (当前任务序号 < 最大任务序号) {
                string 静默推进步骤名;
                if (!尝试获取当前步骤自动完成步骤名(out 静默推进步骤名)) break;
                执行单步任务推进(静默推进步骤名, true);
            }

            获取任务UI()?.请求安全刷新();
            // Feedback runs once, after the chain. It plays the dialog of the final step reached,
            // not of each step skipped over.
            引导步骤完成反馈(完成步骤名);
        } finally {
            正在推进任务 = false;
        }
    }

    /// <summary>
    /// 单步推进的抽出版：把原有的前进一步 + 发放奖励 + 保存存档的流程单独拆出来，
    /// 供主流程和隐式补偿连跳共用。
    /// </summary>
    private void 执行单步任务推进(string 完成步骤名, bool 静默连跳) {
        // Rewards go to the step being left. Example: moving from 14 to 15 pays step 14's gem, and
        // every step saves the game.
        if (当前任务序号 >= 最大任务序号) return;
        int 旧序号 = 当前任务序号;
        当前任务序号 += 1;
        string 日志标签 = 静默连跳 ? "[新手引导] 连跳推进" : "[新手引导] 任务推进";
        Debug.Log(string.Format("{0}: {1}→{2} (完成:{3})", 日志标签, 旧序号, 当前任务序号, 完成步骤名));

        发放任务奖励(旧序号);

        try {
            层级.Instance?.存档?.保存游戏();
        } catch { }
    }

    /// <summary>
    /// 检测当前步骤的真实完成条件，成立时给出完成步骤名。
    /// </summary>
    private bool 尝试获取当前步骤自动完成步骤名(out string 完成步骤名) {
        完成步骤名 = null;
        if (当前任务序号 >= 最大任务序号) return false;
        // Each case reports whether the current step's condition already holds, reading live
        // objects first and often the save as a fallback. Some cases also update progress fields
        // or resources as a side effect.
        switch (当前任务序号) {
            case 2: {
                刷怪管理 刷怪 = GamePlay.Instance?.刷怪;
                if (刷怪 == null) return false;
                int 当前层 = 获取当前层数();
                // On the first check at step 2 this captures the baseline, so only waves cleared
                // after that moment count towards the two.
                if (!波次_已记录起始) {
                    波次_起始波次 = 刷怪.当前波次;
                    波次_起始总波次 = 刷怪.总波次;
                    波次_起始层数 = 当前层;
                    波次_已记录起始 = true;
                }
                if (计算已击败波数(刷怪, 当前层) >= 2) {
                    完成步骤名 = "打败两波敌人";
                    return true;
                }
                return false;
            }
            case 6:
                if ((GamePlay.Instance != null ? GamePlay.Instance.冒险等级 : 1) >= 2) {
                    完成步骤名 = "冒险等级达2";
                    return true;
                }
                return false;
            case 8:
                if (检测已调整场景缩放()) {
                    完成步骤名 = "缩放战场";
                    return true;
                }
                return false;
            case 10:
                if (获取当前佣兵数量() >= 2) {
                    完成步骤名 = "招募佣兵";
                    return true;
                }
                return false;
            case 13:
                if (检测已修建建筑("英雄公寓")) {
                    完成步骤名 = "修建英雄公寓";
                    return true;
                }
                return false;
            case 14:
                if (获取入驻角色数量() >= 2) {
                    完成步骤名 = "入驻佣兵";
                    return true;
                }
                return false;
            case 16:
                if ((GamePlay.Instance != null ? GamePlay.Instance.冒险等级 : 1) >= 5) {
                    完成步骤名 = "冒险等级达5";
                    return true;
                }
                return false;
            case 18:
                if (是否已打开幸运市集()) {
                    完成步骤名 = "打开招募幸运市集";
                    return true;
                }
                return false;
            case 19: {
                存档类 玩家存档 = 获取当前玩家存档类();
                int 存档进度 = 任务_十连抽进度;
                // Takes the larger of the runtime and saved draw progress. If the save is ahead,
                // the runtime value is raised, the category flag is set and the game saved before
                // testing.
                if (玩家存档 != null) 存档进度 = Mathf.Max(存档进度, 玩家存档.引导_十连抽任务进度);
                if (存档进度 > 任务_十连抽进度) {
                    任务_十连抽进度 = 存档进度;
                    if (任务_十连抽分类进度 <= 0 && 任务_十连抽进度 > 0) 任务_十连抽分类进度 = 1;
                    try { 层级.Instance?.存档?.保存游戏(); } catch { }
                }
                if (任务_十连抽进度 >= 1) {
                    完成步骤名 = "十连抽";
                    return true;
                }
                return false;
            }
            case 20:
                if (任务_整理背包进度 >= 1) {
                    完成步骤名 = "整理背包";
                    return true;
                }
                return false;
            case 21: {
                背包管理 库存 = GamePlay.Instance != null ? GamePlay.Instance.库存管理 : null;
                if (库存 != null && 库存.自动拾取装备) {
                    完成步骤名 = "自动拾取";
                    return true;
                }
                return false;
            }
            case 22:
                if (检测自动出售设置有效()) {
                    完成步骤名 = "自动出售";
                    return true;
                }
                return false;
            case 23:
                if (是否已打开DPS统计()) {
                    完成步骤名 = "DPS统计";
                    return true;
                }
                return false;
            case 24:
                if (检测已修建建筑("远征营帐")) {
                    完成步骤名 = "建造远征营帐";
                    return true;
                }
                return false;
            case 25:
                if (任务_添加词条进度 >= 1) {
                    完成步骤名 = "添加词条";
                    return true;
                }
                return false;
            case 26:
                if (检测已锁定任意背包物品()) {
                    完成步骤名 = "装备锁定";
                    return true;
                }
                return false;
            case 27:
                if (检测已进入困难难度()) {
                    完成步骤名 = "困难模式";
                    return true;
                }
                return false;
            case 28:
                if (任务_种植作物进度 >= 1 || 检测已种植任意作物()) {
                    完成步骤名 = "种植作物";
                    return true;
                }
                return false;
            case 29: {
                // Counts characters of quality 3 or higher. Live characters are counted first; the
                // save is read only when none are found live.
                if (获取高品质佣兵数量(3) >= 3) {
                    高品质抽取进度 = 3;
                    完成步骤名 = "抽取3位高品质佣兵";
                    return true;
                }
                // 简历不足且佣兵未满时补足简历，保证可以继续招募
                资源UI 资源 = GamePlay.Instance?.资源;
                if (资源 != null) {
                    int 佣兵数量 = 获取当前佣兵数量();
                    // Tops up 简历 to exactly 15 while the player holds fewer than 4 mercenaries, so
                    // recruiting for this step can continue. Example: 6 becomes 6 + 9 = 15.
                    if (资源.简历 < 15 && 佣兵数量 < 4) {
                        资源.简历 += 15 - 资源.简历;
                        资源.刷新资源();
                        try { 层级.Instance?.存档?.保存游戏(); } catch { }
                    }
                }
                return false;
            }
            case 30:
                if ((GamePlay.Instance != null ? GamePlay.Instance.冒险等级 : 1) >= 10) {
                    完成步骤名 = "冒险等级达10";
                    return true;
                }
                return false;
            case 31: {
                int 已点亮数 = 获取当前已点亮天赋节点总数_全系统();
                if (已点亮数 >= 1) {
                    // Keeps the larger of the stored and live counts, so the recorded node total
                    // never drops here.
                    任务_天赋节点数 = Mathf.Max(任务_天赋节点数, 已点亮数);
                    完成步骤名 = "天赋觉醒";
                    return true;
                }
                return false;
            }
            case 32:
                if (任务_转职进度 >= 1 || 检测已完成任意二阶转职()) {
                    完成步骤名 = "转职";
                    return true;
                }
                return false;
            case 33: {
                GamePlay gp = GamePlay.Instance;
                if (gp != null && gp.赐福 != 0) {
                    完成步骤名 = "商店赐福";
                    return true;
                }
                return false;
            }
            case 34: {
                GamePlay gp = GamePlay.Instance;
                if (gp != null && gp.战斗风格 != 0) {
                    完成步骤名 = "战斗风格";
                    return true;
                }
                return false;
            }
            case 35:
                if (任务_宝石合成进度 >= 1) {
                    完成步骤名 = "宝石合成";
                    return true;
                }
                return false;
            case 36:
                if (任务_打开图鉴进度 >= 1 || 检测图鉴界面当前已打开()) {
                    完成步骤名 = "图鉴";
                    return true;
                }
                return false;
            case 37:
                if (检测已切换显示设置()) {
                    完成步骤名 = "显示设置";
                    return true;
                }
                return false;
            case 38:
                if ((GamePlay.Instance != null ? GamePlay.Instance.已解锁仓库 : 0) >= 2) {
                    完成步骤名 = "仓库扩展";
                    return true;
                }
                return false;
            case 39:
            case 45:
            case 47:
            case 49:
            case 50: {
                // Steps 39, 45, 47, 49 and 50 each test one fixed certificate tier through 资格证评估器.
                // On a pass, the tier moves up one and the certificate reward flag is cleared.
                资格证等级 考核证级;
                switch (当前任务序号) {
                    case 39: 考核证级 = 资格证等级.高级佣兵证; break;
                    case 45: 考核证级 = 资格证等级.专家级佣兵证; break;
                    case 47: 考核证级 = 资格证等级.大师级佣兵证; break;
                    case 49: 考核证级 = 资格证等级.王级佣兵证; break;
                    case 50: 考核证级 = 资格证等级.帝级佣兵证; break;
                    default: 考核证级 = 当前考核证级; break;
                }
                if (!资格证评估器.评估(考核证级).通过) return false;
                当前考核证级 = 获取下一证级(考核证级);
                已发放_证书奖励 = false;
                完成步骤名 = "资格证通过";
                return true;
            }
            case 40:
                if (检测已通过任意副本噩梦第10层()) {
                    完成步骤名 = "噩梦模式征服";
                    return true;
                }
                return false;
            case 41:
                // Recounts built slots each check; five or more completes step 41.
                任务_家园建筑数 = 获取已修建建筑数量();
                if (任务_家园建筑数 >= 5) {
                    完成步骤名 = "家园发展";
                    return true;
                }
                return false;
            case 43: {
                int 已点亮数 = 获取当前已点亮天赋节点总数_全系统();
                if (已点亮数 >= 15) {
                    // Requires 15 lit nodes across characters and fishing talents; the stored
                    // count is overwritten with the live total.
                    任务_天赋节点数 = 已点亮数;
                    完成步骤名 = "天赋精通";
                    return true;
                }
                return false;
            }
            case 44:
                if ((GamePlay.Instance != null ? GamePlay.Instance.冒险等级 : 1) >= 30) {
                    完成步骤名 = "冒险等级达30";
                    return true;
                }
                return false;
            case 46:
                if (检测已通过任意副本地狱第1层()) {
                    完成步骤名 = "地狱模式突破";
                    return true;
                }
                return false;
            case 48:
                if ((GamePlay.Instance != null ? GamePlay.Instance.冒险等级 : 1) >= 50) {
                    完成步骤名 = "传说之路";
                    return true;
                }
                return false;
            default:
                return false;
        }
    }

    // ========== 外部事件入口 ==========

    public void 第一场战斗开始() {
        // The event methods from here on share one pattern: they advance only if the current step
        // equals the step they belong to, so calls at any other time are ignored.
        if (当前任务序号 == 1) 推进到下一任务("第一场战斗开始");
    }

    public void 击败Boss完成() {
        if (当前任务序号 == 5) 推进到下一任务("击败Boss");
    }

    public void 购买角色完成() {
        if (当前任务序号 == 10) 推进到下一任务("招募佣兵");
    }

    public void 修建建筑完成(string 建筑名称) {
        if (string.IsNullOrEmpty(建筑名称)) return;
        // Accepts the Chinese name exactly or an English fragment. A building event completes step
        // 13 or 24 only when its type matches the current step.
        bool 是英雄公寓 = 建筑名称 == "英雄公寓" || 建筑名称.Contains("HeroApt") || 建筑名称.Contains("Hero's Apt");
        bool 是远征营帐 = 建筑名称 == "远征营帐" || 建筑名称.Contains("远征营帐") || 建筑名称.Contains("Expedition Tent");
        if (当前任务序号 == 13 && 是英雄公寓) {
            推进到下一任务("修建英雄公寓");
            return;
        }
        if (当前任务序号 == 24 && 是远征营帐) {
            推进到下一任务("建造远征营帐");
            return;
        }
        // At step 41 any building counts: the built-slot total is recomputed, and the step
        // completes at five or more.
        if (当前任务序号 == 41) {
            任务_家园建筑数 = 获取已修建建筑数量();
            if (任务_家园建筑数 >= 5) 推进到下一任务("家园发展");
        }
    }

    public void 入驻完成(string 建筑名称, character 入驻角色 = null) {
        // The arguments are not read; completion depends only on the total of named residents
        // across all slots reaching 2.
        if (当前任务序号 == 14 && 获取入驻角色数量() >= 2) 推进到下一任务("入驻佣兵");
    }

    public void 镶嵌完成() {
        if (当前任务序号 == 15) 推进到下一任务("镶嵌宝石");
    }

    public void 打开资源面板完成() {
        if (当前任务序号 == 9) 推进到下一任务("打开资源面板");
    }

    public void 冒险等级达2完成() {
        if (当前任务序号 == 6) 推进到下一任务("冒险等级达2");
    }

    public void 冒险等级达5完成() {
        if (当前任务序号 == 16) 推进到下一任务("冒险等级达5");
    }

    public void 打开招募幸运市集完成() {
        if (当前任务序号 == 18) 推进到下一任务("打开招募幸运市集");
    }

    public void 任意抽取完成() {
        // Every draw type funnels here, so any draw satisfies the ten-draw step.
        标记十连抽完成(false);
    }

    public void 锻造材料十连抽完成() {
        任意抽取完成();
    }

    public void 皮肤十连抽完成() {
        任意抽取完成();
    }

    private void 标记十连抽完成(bool 皮肤十连) {
        // Progress saturates at 1. Once it is set, further draws only try to advance step 19.
        if (任务_十连抽进度 >= 1) {
            if (当前任务序号 == 19) 推进到下一任务("十连抽");
            return;
        }
        // A draw made before step 19 is still recorded and saved, so step 19 completes on its
        // first poll or event.
        任务_十连抽进度 = Mathf.Clamp(任务_十连抽进度 + 1, 0, 1);
        if (任务_十连抽分类进度 <= 0) 任务_十连抽分类进度 = 1;
        try { 层级.Instance?.存档?.保存游戏(); } catch { }
        if (当前任务序号 == 19 && 任务_十连抽进度 >= 1) 推进到下一任务("十连抽");
    }

    public void 抽取高品质佣兵完成() {
        if (当前任务序号 == 29) {
            // Re-counts high-quality characters instead of incrementing, so duplicate calls cannot
            // push progress past the real number.
            高品质抽取进度 = 获取高品质佣兵数量(3);
            if (高品质抽取进度 >= 3) 推进到下一任务("抽取3位高品质佣兵");
        }
    }

    public void 建造远征营帐完成() {
        修建建筑完成("远征营帐");
    }

    public void 打败两波敌人完成() {
        if (当前任务序号 == 2) 推进到下一任务("打败两波敌人");
    }

    public void 波次推进时检查两波任务() {
        if (当前任务序号 != 2) return;
        刷怪管理 刷怪 = GamePlay.Instance?.刷怪;
        if (刷怪 == null) return;
        int 当前层 = 获取当前层数();
        // The first call only records the baseline and returns; only later calls compare the waves
        // cleared against it.
        if (!波次_已记录起始) {
            波次_起始波次 = 刷怪.当前波次;
            波次_起始总波次 = 刷怪.总波次;
            波次_起始层数 = 当前层;
            波次_已记录起始 = true;
            return;
        }
        if (计算已击败波数(刷怪, 当前层) >= 2) 推进到下一任务("打败两波敌人");
    }

    public void 拾取掉落物完成() {
        if (当前任务序号 == 3) 推进到下一任务("拾取掉落物");
    }

    public void 穿戴装备完成() {
        if (当前任务序号 == 4) 推进到下一任务("穿戴装备");
    }

    public void 移动窗口完成() {
        if (当前任务序号 == 7) 推进到下一任务("移动窗口");
    }

    public void 缩放战场完成() {
        if (当前任务序号 == 8) 推进到下一任务("缩放战场");
    }

    public void 打开队伍管理完成() {
        if (当前任务序号 == 11) 推进到下一任务("打开队伍管理");
    }

    public void 打开家园界面完成() {
        if (当前任务序号 == 12) 推进到下一任务("打开家园界面");
    }

    public void 切换场景完成() {
        if (当前任务序号 == 17) 推进到下一任务("场景探索");
    }

    public void 整理背包完成() {
        // Progress is recorded even off-step; advancing still requires step 20.
        记录动作任务进度(ref 任务_整理背包进度, 1);
        if (当前任务序号 == 20) 推进到下一任务("整理背包");
    }

    public void 开启自动拾取完成() {
        if (当前任务序号 == 21) 推进到下一任务("自动拾取");
    }

    public void 开启自动出售完成() {
        // The toggle event needs the auto-sell flag actually on, while the threshold event below
        // advances step 22 without checking it.
        if (当前任务序号 == 22 && 检测自动出售设置有效()) 推进到下一任务("自动出售");
    }

    private bool 检测自动出售设置有效() {
        背包管理 库存 = GamePlay.Instance?.库存管理;
        return 库存 != null && 库存.自动出售装备;
    }

    public void 设置出售品质阈值完成() {
        if (当前任务序号 == 22) 推进到下一任务("自动出售");
    }

    public void 打开DPS面板完成() {
        if (当前任务序号 == 23) 推进到下一任务("DPS统计");
    }

    public void 添加词条完成() {
        记录动作任务进度(ref 任务_添加词条进度, 1);
        if (当前任务序号 == 25) 推进到下一任务("添加词条");
    }

    public void 装备锁定完成() {
        if (当前任务序号 == 26) 推进到下一任务("装备锁定");
    }

    public void 冒险等级达10完成() {
        if (当前任务序号 == 30) 推进到下一任务("冒险等级达10");
    }

    /// <summary>
    /// Tests the adventure level against the threshold of whichever level step is current: 2 at 6,
    /// 5 at 16, 10 at 30, 30 at 44 and 50 at 48. At most one step advances per call.
    /// </summary>
    public void 冒险等级变化时检查任务() {
        int 冒险等级 = GamePlay.Instance != null ? GamePlay.Instance.冒险等级 : 1;
        if (当前任务序号 == 6 && 冒险等级 >= 2) {
            推进到下一任务("冒险等级达2");
            return;
        }
        if (当前任务序号 == 16 && 冒险等级 >= 5) {
            推进到下一任务("冒险等级达5");
            return;
        }
        if (当前任务序号 == 30 && 冒险等级 >= 10) {
            推进到下一任务("冒险等级达10");
            return;
        }
        if (当前任务序号 == 44 && 冒险等级 >= 30) {
            推进到下一任务("冒险等级达30");
            return;
        }
        if (当前任务序号 == 48 && 冒险等级 >= 50) {
            推进到下一任务("传说之路");
        }
    }

    /// <summary>
    /// Advances step 30 without checking a mercenary count.
    /// </summary>
    public void 佣兵达6人完成() {
        if (当前任务序号 == 30) 推进到下一任务("佣兵达6人");
    }

    public void 困难模式完成() {
        if (当前任务序号 == 27) 推进到下一任务("困难模式");
    }

    public void 进入场景时检查困难模式任务() {
        if (当前任务序号 == 27 && 检测已进入困难难度()) 推进到下一任务("困难模式");
    }

    public void 种植作物完成() {
        记录动作任务进度(ref 任务_种植作物进度, 1);
        if (当前任务序号 == 28) 推进到下一任务("种植作物");
    }

    public void 天赋觉醒完成() {
        if (当前任务序号 == 31) 推进到下一任务("天赋觉醒");
    }

    public void 转职完成() {
        记录动作任务进度(ref 任务_转职进度, 1);
        if (当前任务序号 == 32) 推进到下一任务("转职");
    }

    public void 购买赐福完成() {
        if (当前任务序号 == 33) 推进到下一任务("商店赐福");
    }

    public void 抽取赐福完成() {
    }

    public void 切换战斗风格完成() {
        if (当前任务序号 == 34) 推进到下一任务("战斗风格");
    }

    public void 宝石合成完成() {
        记录动作任务进度(ref 任务_宝石合成进度, 1);
        if (当前任务序号 == 35) 推进到下一任务("宝石合成");
    }

    public void 打开图鉴完成() {
        记录动作任务进度(ref 任务_打开图鉴进度, 1);
        if (当前任务序号 == 36) 推进到下一任务("图鉴");
    }

    public void 切换显示模式完成() {
        if (当前任务序号 == 37) 推进到下一任务("显示设置");
    }

    public void 仓库扩展完成() {
        int 已解锁仓库 = GamePlay.Instance != null ? GamePlay.Instance.已解锁仓库 : 0;
        // The parameterless form assumes exactly one storage was just unlocked. Example: 2
        // unlocked now gives before = 1 and after = 2, which completes step 38.
        仓库扩展完成(-1, 已解锁仓库 - 1, 已解锁仓库);
    }

    public void 仓库扩展完成(int 页签序号, int 解锁前仓库数, int 解锁后仓库数) {
        if (当前任务序号 != 38) return;
        // Completes when this unlock crossed from fewer than 2 storages to 2 or more. Otherwise it
        // completes when tab 2 is involved and at least 2 are unlocked.
        if (解锁前仓库数 < 2 && 解锁后仓库数 >= 2) {
            推进到下一任务("仓库扩展");
            return;
        }
        if (页签序号 == 2 && 解锁后仓库数 >= 2) 推进到下一任务("仓库扩展");
    }

    public void 冒险等级达20完成() {
        // Completes the nightmare step 40, using the same check as 副本进度变化时检查任务.
        if (当前任务序号 == 40 && 检测已通过任意副本噩梦第10层()) 推进到下一任务("噩梦模式征服");
    }

    public void 家园发展完成() {
        if (当前任务序号 == 41) {
            任务_家园建筑数 = 获取已修建建筑数量();
            if (任务_家园建筑数 >= 5) 推进到下一任务("家园发展");
        }
    }

    public void 传奇Boss挑战完成() {
        if (当前任务序号 == 42) 推进到下一任务("传奇Boss初战");
    }

    public void 通知天赋节点变化(int 当前总数) {
        // Overwrites the stored count with the caller's total, so it can go down as well as up.
        任务_天赋节点数 = 当前总数;
        if (当前任务序号 == 43 && 任务_天赋节点数 >= 15) 推进到下一任务("天赋精通");
    }

    public void 冒险等级达30完成() {
        if (当前任务序号 == 44) 推进到下一任务("冒险等级达30");
    }

    public void 冒险等级达50完成() {
        // Forwards to the hell-mode step 46 handler.
        地狱模式突破完成();
    }

    public void 地狱模式突破完成() {
        if (当前任务序号 == 46) 推进到下一任务("地狱模式突破");
    }

    public void 副本进度变化时检查任务() {
        if (当前任务序号 == 40 && 检测已通过任意副本噩梦第10层()) {
            推进到下一任务("噩梦模式征服");
            return;
        }
        if (当前任务序号 == 46 && 检测已通过任意副本地狱第1层()) {
            推进到下一任务("地狱模式突破");
        }
    }

    public void 传说之路完成() {
        if (当前任务序号 == 48) 推进到下一任务("传说之路");
    }

    public void 尝试触发资格证完成() {
        // Ignored while a dialog plays. Certificates are checked only on steps 39, 45, 47, 49 and
        // 50, each against a fixed tier.
        if (正在播放对话) return;
        资格证等级 考核证级;
        if (当前任务序号 == 39) 考核证级 = 资格证等级.高级佣兵证;
        else if (当前任务序号 == 45) 考核证级 = 资格证等级.专家级佣兵证;
        else if (当前任务序号 == 47) 考核证级 = 资格证等级.大师级佣兵证;
        else if (当前任务序号 == 49) 考核证级 = 资格证等级.王级佣兵证;
        else if (当前任务序号 == 50) 考核证级 = 资格证等级.帝级佣兵证;
        else return;

        if (资格证评估器.评估(考核证级).通过) {
            当前考核证级 = 获取下一证级(考核证级);
            已发放_证书奖励 = false;
            推进到下一任务("资格证通过");
        }
    }

    public void 检测并补发关键物资() {
    }

    public void 在镶嵌宝石任务进度发放一次宝石(GameObject 指定预制体 = null) {
        // Pays the gem at most once and only while on step 15. The flag is set only after the gem
        // is created and stored, so a failed attempt can be retried.
        if (已发放_镶嵌宝石进度奖励 || 当前任务序号 != 15) return;
        try {
            GameObject 预制体 = 指定预制体 ?? 随机挑选一个镶嵌材料预制体();
            if (预制体 == null) return;
            GameObject 实例 = 装备对象池辅助.创建装备(预制体, Vector3.zero, null);
            if (实例 == null) return;
            // The rolled quality is clamped to at least 1 on both the item base and the gem before
            // the gem's attributes are matched to it.
            int 品质 = 招募品质概率();
            Goodsbase gb = 实例.GetComponent<Goodsbase>();
            if (gb != null) {
                gb.数量 = 1;
                gb.品质 = Mathf.Max(1, 品质);
            }
            镶嵌材料 宝石 = 实例.GetComponent<镶嵌材料>();
            if (宝石 != null) {
                宝石.品质 = Mathf.Max(1, 品质);
                try { 宝石.根据品质匹配属性(); } catch { }
            }
            存放宝石到锻造包(实例, 宝石 != null);
            已发放_镶嵌宝石进度奖励 = true;
            try { 层级.Instance?.存档?.保存游戏(); } catch { }
        } catch (Exception e) {
            Debug.LogWarning("[新手引导奖励] 进度发放宝石失败：" + e.Message);
        }
    }

    public void 在抽取高品质佣兵任务刷新时自动检测() {
        // Shares step 29's poll logic: complete with three high-quality characters, or else top 简历
        // up to 15 while fewer than four mercenaries are held.
        if (当前任务序号 != 29) return;
        if (获取高品质佣兵数量(3) >= 3) {
            高品质抽取进度 = 3;
            推进到下一任务("抽取3位高品质佣兵");
            return;
        }
        资源UI 资源 = GamePlay.Instance?.资源;
        if (资源 == null) return;
        int 佣兵数量 = 获取当前佣兵数量();
        if (资源.简历 >= 15 || 佣兵数量 >= 4) return;
        资源.简历 += 15 - 资源.简历;
        资源.刷新资源();
        try { 层级.Instance?.存档?.保存游戏(); } catch { }
    }

    // ========== 完成反馈与奖励 ==========

    private void 引导步骤完成反馈(string 步骤名) {
        // Drops a nested call made while feedback is already running, for example from a save or
        // UI refresh inside a dialog start.
        if (_正在执行完成反馈) return;
        _正在执行完成反馈 = true;
        try {
            引导步骤完成反馈_内部(步骤名);
        } finally {
            _正在执行完成反馈 = false;
        }
    }

    private void 引导步骤完成反馈_内部(string 步骤名) {
        // While the new-save choice is pending, the dialog is queued under the current step for
        // Update to replay, without setting the dialog lock.
        if (等待新存档模式选择()) {
            _待播放对话步骤 = 当前任务序号;
            _待播放对话步骤名 = 步骤名;
            _待播放对话等待计时 = 0f;
            return;
        }
        任务UI tui = 获取任务UI();
        对话UI 对话 = tui != null ? tui.对话UI : null;
        int 任务序号 = 当前任务序号;
        List<string> 对话keys = 构造对话Keys(任务序号);
        // Shared end action: restores the task UI from dialog mode, refreshes and shows it, saves,
        // and releases the dialog lock. It runs whether or not a dialog actually played.
        Action 对话结束 = () => {
            try { tui?.对话模式_恢复(); } catch { }
            try {
                tui?.请求安全刷新();
                tui?.显示任务ui();
            } catch { }
            try { 层级.Instance?.存档?.保存游戏(); } catch { }
            _正在播放对话 = false;
        };
        // Captures the step number before branching. The queued retry then replays this step even
        // if later code changes 当前任务序号.
        bool 未触发过 = !已触发对话步骤.Contains(任务序号);
        // With a UI, keys and an unplayed step, the step is marked and saved first, the task UI
        // hidden, and the lock held until the dialog's end callback.
        if (对话 != null && 对话keys.Count > 0 && 未触发过) {
            已触发对话步骤.Add(任务序号);
            try { 层级.Instance?.存档?.保存游戏(); } catch { }
            try { tui?.对话模式_隐藏(); } catch { }
            _正在播放对话 = true;
            对话.播放对话_用Key序列(对话keys, false, 0f, 对话结束, true);
            return;
        }
        // With keys but no UI, the step is queued and locked without being marked played, so the
        // Update retry can still play it.
        if (对话 == null && 对话keys.Count > 0 && 未触发过) {
            // UI 未就绪：挂起，等 Update 里 UI 就绪后重播
            _待播放对话步骤 = 任务序号;
            _待播放对话步骤名 = 步骤名;
            _正在播放对话 = true;
            return;
        }
        // A step with no localized lines is marked played so later calls skip key building checks
        // for it, and the UI is restored immediately.
        if (未触发过 && 对话keys.Count == 0) {
            已触发对话步骤.Add(任务序号);
            try { 层级.Instance?.存档?.保存游戏(); } catch { }
            对话结束();
            return;
        }
        // An already played step only restores and refreshes the UI.
        对话结束();
    }

    /// <summary>
    /// 任务奖励发放：每步骤只发一次，结果持久化到存档。
    /// </summary>
    private void 发放任务奖励(int 完成的任务序号) {
        // The step is marked paid before anything is granted, so if GamePlay or the resource UI is
        // missing the reward is not tried again later.
        if (已发放_步骤编号奖励.Contains(完成的任务序号)) return;
        已发放_步骤编号奖励.Add(完成的任务序号);

        int 金币 = 0;
        int 钻石 = 0;
        string 资源字段名 = null;
        int 资源数量 = 0;
        bool 发放宝石 = false;
        bool 发放锻造材料 = false;
        // One table covers steps 1 to 50. Steps with no entry, or 51, mark the set and grant
        // nothing.
        switch (完成的任务序号) {
            case 1: 金币 = 2000; break;
            case 2: 金币 = 2000; break;
            case 3: 金币 = 2000; break;
            case 4: 钻石 = 4000; break;
            case 5: 金币 = 10000; break;
            case 6: 资源字段名 = "树枝"; 资源数量 = 50; break;
            case 7: 金币 = 10000; break;
            case 8: 钻石 = 4000; break;
            case 9: 资源字段名 = "灵魂石"; 资源数量 = 10000; break;
            case 10: 资源字段名 = "简历"; 资源数量 = 15; break;
            case 11: 金币 = 10000; break;
            case 12: 钻石 = 4000; break;
            case 13: 资源字段名 = "树枝"; 资源数量 = 50; break;
            case 14: 发放宝石 = true; break;
            case 15: 金币 = 10000; break;
            case 16: 钻石 = 4000; break;
            case 17: 金币 = 10000; break;
            case 18: 钻石 = 4000; break;
            case 19: 资源字段名 = "胡桃"; 资源数量 = 300; break;
            case 20: 金币 = 10000; break;
            case 21: 钻石 = 4000; break;
            case 22: 金币 = 10000; break;
            case 23: 钻石 = 4000; break;
            case 24: 资源字段名 = "树枝"; 资源数量 = 100; 发放锻造材料 = true; break;
            case 25: 金币 = 10000; break;
            case 26: 钻石 = 4000; break;
            case 27: 金币 = 10000; break;
            case 28: 资源字段名 = "水"; 资源数量 = 500; break;
            case 29: 资源字段名 = "简历"; 资源数量 = 15; break;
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
            case 41: 资源字段名 = "树枝"; 资源数量 = 200; break;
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

        if (GamePlay.Instance != null) {
            if (金币 > 0) {
                GamePlay.Instance.增加金币(金币);
                Debug.Log(string.Format("[新手引导奖励] 任务{0}：金币+{1}", 完成的任务序号, 金币));
            }
            if (钻石 > 0) {
                GamePlay.Instance.增加钻石(钻石);
                Debug.Log(string.Format("[新手引导奖励] 任务{0}：钻石+{1}", 完成的任务序号, 钻石));
            }
        }

        // Resource rewards are added by reflecting over a public field of 资源UI with the given
        // name. Example: step 9 adds 10000 to 灵魂石.
        if (资源字段名 != null && 资源数量 > 0) {
            资源UI 资源 = GamePlay.Instance?.资源;
            if (资源 != null) {
                // 资源按字段名反射累加
                FieldInfo 字段 = 资源.GetType().GetField(资源字段名);
                // Only int and long fields are updated. Any other type, or a missing field, logs a
                // warning and grants nothing.
                if (字段 != null && 字段.FieldType == typeof(int)) {
                    int 原值 = (int)字段.GetValue(资源);
                    字段.SetValue(资源, 原值 + 资源数量);
                    资源.刷新资源();
                    Debug.Log(string.Format("[新手引导奖励] 任务{0}：{1}+{2}", 完成的任务序号, 资源字段名, 资源数量));
                } else if (字段 != null && 字段.FieldType == typeof(long)) {
                    long 原值 = (long)字段.GetValue(资源);
                    字段.SetValue(资源, 原值 + 资源数量);
                    资源.刷新资源();
                    Debug.Log(string.Format("[新手引导奖励] 任务{0}：{1}+{2}", 完成的任务序号, 资源字段名, 资源数量));
                } else {
                    Debug.LogWarning("[新手引导奖励] 未找到资源字段：" + 资源字段名);
                }
            }
        }

        if (发放锻造材料) {
            发放指定锻造材料奖励("", 1);
        }

        // Only step 14 grants a gem: a random inlay prefab, instantiated with a rolled quality and
        // stored in the forge pack.
        if (!发放宝石) return;
        try {
            GameObject 预制体 = 随机挑选一个镶嵌材料预制体();
            if (预制体 == null) return;
            GameObject 实例 = 装备对象池辅助.创建装备(预制体, Vector3.zero, null);
            if (实例 == null) return;
            int 品质 = 招募品质概率();
            Goodsbase gb = 实例.GetComponent<Goodsbase>();
            if (gb != null) {
                gb.数量 = 1;
                gb.品质 = Mathf.Max(1, 品质);
            }
            镶嵌材料 宝石 = 实例.GetComponent<镶嵌材料>();
            if (宝石 != null) {
                宝石.品质 = Mathf.Max(1, 品质);
                try { 宝石.根据品质匹配属性(); } catch { }
            }
            存放宝石到锻造包(实例, 宝石 != null);
        } catch (Exception e) {
            Debug.LogWarning("[新手引导奖励] 物品发放失败：" + e.Message);
        }
    }

    /// <summary>
    /// 静默重新评估当前步骤是否达成真实条件，达成则推进。
    /// </summary>
    private void 评估当前步骤自动完成() {
        string 完成步骤名;
        // Skipped during dialogs and at the last step; on success it runs the full advance,
        // including chaining and dialog.
        if (_正在播放对话) return;
        if (当前任务序号 >= 最大任务序号) return;
        if (尝试获取当前步骤自动完成步骤名(out 完成步骤名)) {
            推进到下一任务(完成步骤名);
        }
    }

    /// <summary>
    /// 玩家属性或背包数量变化时立即检查，并阻止对话期间静默跳过。
    /// </summary>
    public void 玩家条件变化时立即检查() {
        // Calls during a dialog or an advance set the deferred flag instead; Update runs the check
        // once both have ended.
        if (当前任务序号 >= 最大任务序号) return;
        if (正在播放对话 || 正在推进任务) {
            待检查玩家条件 = true;
            return;
        }
        待检查玩家条件 = false;
        评估当前步骤自动完成();
        // The certificate check is skipped if the evaluation above started a dialog.
        if (!正在播放对话) 尝试触发资格证完成();
    }

    /// <summary>
    /// 从当前玩家存档读取引导进度到运行时，并兼容旧版序号。
    /// </summary>
    private void 从玩家存档同步到本地() {
        // Order matters: certificate tier, step number with migrations, counters, then reward and
        // dialog sets. A missing save leaves the runtime state untouched.
        存档类 存档 = 获取当前玩家存档类();
        if (存档 == null) return;

        try {
            // A failure reading the saved tier falls back to the first tier.
            当前考核证级 = 存档.引导_当前考核证级;
        } catch {
            当前考核证级 = 资格证等级.高级佣兵证;
        }

        // ========== 任务序号迁移逻辑 ==========
        int 原始序号 = 存档.引导_当前任务序号;

        // ① 版本1强制升级
        if (存档.引导_任务系统版本 < 2 && 原始序号 > 0 && 原始序号 <= 20 &&
            存档.玩家区 != null && 存档.玩家区.Count > 0) {
            // Saves older than version 2 at old steps 1 to 20 with characters are remapped only
            // when their adventure level shows real progress. Example: old step 7 at level 6
            // becomes 14, while old step 16 at level 10 stays 16.
            int 冒险等级 = 存档.冒险等级;
            bool 强制升级 = false;
            if (原始序号 <= 14 && 冒险等级 >= 5) 强制升级 = true;
            if (原始序号 <= 9 && 冒险等级 >= 2) 强制升级 = true;
            if (强制升级) {
                int 映射结果 = 映射旧序号到新序号(原始序号);
                Debug.Log(string.Format("[新手引导] 旧存档兼容映射：旧序号{0}→新序号{1}", 原始序号, 映射结果));
                原始序号 = 映射结果;
            }
        } else if (原始序号 <= 0 && 存档.玩家区 != null && 存档.玩家区.Count > 0) {
            // 兼容极旧存档（序号未初始化）
            int 冒险等级 = 存档.冒险等级;
            // For saves with characters but no step recorded, the step is derived from adventure
            // level. Example: level 12 gives step 27 and level 1 gives step 2.
            if (冒险等级 >= 20) 原始序号 = 39;
            else if (冒险等级 >= 10) 原始序号 = 27;
            else if (冒险等级 >= 5) 原始序号 = 16;
            else if (冒险等级 >= 2) 原始序号 = 6;
            else 原始序号 = 2;
            Debug.Log(string.Format("[新手引导] 极旧存档兼容：冒险等级={0}，推导进度为{1}", 冒险等级, 原始序号));
        }

        // ③ 旧版本已到收尾的存档直接视为全部完成
        if (存档.引导_任务系统版本 < 3 && 原始序号 >= 49) {
            // Version 1 and 2 saves already at 49 or later are treated as finished.
            原始序号 = 最大任务序号;
        }

        // ④ 已通关存档的特殊处理
        if (存档已证明引导全部完成(存档)) {
            // Saves whose reward record proves the chain finished jump to the last step regardless
            // of the stored number.
            原始序号 = 最大任务序号;
        }

        // Clamped to 1 to 51 so a corrupt or migrated value never leaves the chain's range.
        当前任务序号 = UnityEngine.Mathf.Clamp(原始序号, 1, 最大任务序号);
        从存档恢复_任务累计进度(存档.引导_十连抽任务进度, 存档.引导_高品质抽取进度, 存档.引导_家园建筑任务进度, 存档.引导_天赋节点任务进度, 存档.引导_十连抽分类进度);
        从存档恢复_动作任务进度(存档.引导_整理背包任务进度, 存档.引导_添加词条任务进度, 存档.引导_种植作物任务进度, 存档.引导_转职任务进度, 存档.引导_宝石合成任务进度, 存档.引导_打开图鉴任务进度);

        // A save still at step 1 with no dialog history and no gem payout clears the reward sets.
        // The block below then reloads them from the save's own lists.
        if (存档.引导_当前任务序号 <= 1 &&
            (存档.引导_已触发对话步骤 == null || 存档.引导_已触发对话步骤.Count == 0) &&
            !存档.引导_已发放镶嵌进度奖励) {
            已发放_步骤编号奖励.Clear();
            已补发奖励步骤.Clear();
            已发放_证书奖励 = false;
        }

        try {
            // Reward and dialog sets are replaced, not merged, from the save; a null list leaves
            // the set empty.
            已发放_镶嵌宝石进度奖励 = 存档.引导_已发放镶嵌进度奖励;
            已触发对话步骤.Clear();
            if (存档.引导_已触发对话步骤 != null) foreach (int s in 存档.引导_已触发对话步骤) 已触发对话步骤.Add(s);
            已发放_证书奖励 = 存档.引导_已发放证书奖励;
            已发放_步骤编号奖励.Clear();
            if (存档.引导_已发放步骤编号奖励 != null)
                foreach (int s in 存档.引导_已发放步骤编号奖励) 已发放_步骤编号奖励.Add(s);
        } catch { }
    }

    /// <summary>判断存档是否是已通关或已进入高难的成熟档（避免显示过低序号）</summary>
    private bool 存档已证明引导全部完成(存档类 c) {
        // Counts as finished when the save has paid at least 50 step rewards or has paid step 50's
        // reward; an empty or missing list never does.
        if (c == null) return false;
        List<int> rewardList = c.引导_已发放步骤编号奖励;
        if (rewardList == null || rewardList.Count == 0) return false;
        int 已发放数量 = rewardList.Count;
        if (已发放数量 >= 50) return true;
        if (rewardList.Contains(50)) return true;
        return false;
    }

    /// <summary>创建全新存档时调用，重置所有引导状态</summary>
    public void 重置为新存档() {
        // Clears every runtime field, including the action counters and wave baseline, without
        // reading or saving the player save.
        当前任务序号 = 1;
        当前考核证级 = 资格证等级.高级佣兵证;
        高品质抽取进度 = 0;
        任务_十连抽进度 = 0;
        任务_十连抽分类进度 = 0;
        任务_家园建筑数 = 0;
        任务_天赋节点数 = 0;
        任务_整理背包进度 = 0;
        任务_添加词条进度 = 0;
        任务_种植作物进度 = 0;
        任务_转职进度 = 0;
        任务_宝石合成进度 = 0;
        任务_打开图鉴进度 = 0;
        待检查玩家条件 = false;
        正在推进任务 = false;
        波次_已记录起始 = false;
        波次_起始波次 = 0;
        波次_起始层数 = 0;
        波次_起始总波次 = 0;
        已触发对话步骤.Clear();
        已发放_步骤编号奖励.Clear();
        已补发奖励步骤.Clear();
        已发放_证书奖励 = false;
        已发放_镶嵌宝石进度奖励 = false;
        _正在播放对话 = false;
        _待播放对话步骤 = -1;
        _待播放对话步骤名 = null;
    }

    /// <summary>
    /// 按存档复位后，必须在同一次流程里把运行时缓存重新读一遍。
    /// 旧存档之间切换时，触发判定会继续用内存值，导致绿叶/镶嵌/简历奖励判断失效。
    /// 这里不修改存档内容，只把已经保存好的状态重新拉回运行时。
    /// </summary>
    private void 重置运行时引导状态并从存档同步() {
        // Resets the core fields and then reloads from the save. The action counters are not reset
        // here but are overwritten by the reload when a save exists.
        当前任务序号 = 1;
        当前考核证级 = 资格证等级.高级佣兵证;
        高品质抽取进度 = 0;
        任务_十连抽进度 = 0;
        任务_十连抽分类进度 = 0;
        任务_家园建筑数 = 0;
        任务_天赋节点数 = 0;
        波次_已记录起始 = false;
        已触发对话步骤.Clear();
        已发放_步骤编号奖励.Clear();
        已补发奖励步骤.Clear();
        已发放_证书奖励 = false;
        已发放_镶嵌宝石进度奖励 = false;
        _正在播放对话 = false;
        _待播放对话步骤 = -1;
        _待播放对话步骤名 = null;
        自动完成评估计时 = 0f;

        // After reloading, it refreshes the UI, retries the step 1 dialog and evaluates the
        // current step immediately, so a loaded save does not wait a poll interval.
        从玩家存档同步到本地();
        try { 获取任务UI()?.请求安全刷新(); } catch { }
        尝试触发新手第一步对话();
        请求自动完成评估(立即执行: true);
    }

    /// <summary>
    /// 供层级切换/UI恢复时直接复用的显式入口，防止等下一次Update。
    /// </summary>
    public void 同步当前存档状态_立即() {
        重置运行时引导状态并从存档同步();
    }

    // ========== 进度判定辅助 ==========

    private void 检测并同步存档选择() {
        存档 当前存档 = 层级.Instance != null ? 层级.Instance.存档 : null;
        if (当前存档 == null) return;

        int 当前索引 = 当前存档.序号;
        // A slot change detected here triggers the full reset and reload. The index must be
        // updated first, because 获取当前玩家存档类 reads it during the reload.
        if (当前索引 != 上次选择存档索引) {
            上次选择存档索引 = 当前索引;
            重置运行时引导状态并从存档同步();
        }
    }

    private int 获取当前佣兵数量() {
        int 总数量 = 0;
        try {
            层级 levelRoot = 层级.Instance;
            if (levelRoot == null) return 0;
            // Counts the children of the three character roots, whatever components they carry.
            if (levelRoot.玩家层 != null) 总数量 += levelRoot.玩家层.childCount;
            if (levelRoot.复活区 != null) 总数量 += levelRoot.复活区.childCount;
            if (levelRoot.待战区 != null) 总数量 += levelRoot.待战区.childCount;

        } catch (Exception e) {
            Debug.LogError("[新手引导] 获取当前佣兵数量异常: " + e.Message);
        }
        return 总数量;
    }

    private int 获取高品质佣兵数量(int 品质阈值) {
        int 数量 = 0;
        try {
            Transform[] 角色根列表 = {
                层级.Instance?.玩家层,
                层级.Instance?.待战区,
                层级.Instance?.复活区
            };
            for (int r = 0; r < 角色根列表.Length; r++) {
                Transform root = 角色根列表[r];
                if (root == null) continue;
                for (int i = 0; i < root.childCount; i++) {
                    character 角色 = root.GetChild(i).GetComponent<character>();
                    if (角色 != null && 角色.品质 >= 品质阈值) 数量++;
                }
            }
        } catch { }
        // The save is read only when no live character qualifies, so live and saved counts are
        // never added together. The save fallback reads 玩家区 and 待战区 only.
        if (数量 > 0) return 数量;

        // 抽角色只是购买动作，进度奖励必须在确认收入后发放。
        // 这里补读当前玩家存档作为兜底，避免确认入队后短时间内 Update 仍依赖旧运行态。
        try {
            存档类 存档 = 获取当前玩家存档类();
            if (存档 == null) return 数量;
            数量 += 统计存档高品质数量(存档.玩家区, 品质阈值);
            数量 += 统计存档高品质数量(存档.待战区, 品质阈值);
        } catch { }
        return 数量;
    }

    private int 统计存档高品质数量(List<角色存档> 列表, int 品质阈值) {
        if (列表 == null) return 0;
        int 数量 = 0;
        for (int i = 0; i < 列表.Count; i++) {
            角色存档 角色 = 列表[i];
            if (角色 != null && 角色.品质 >= 品质阈值) 数量++;
        }
        return 数量;
    }

    private bool 检测已修建建筑(string 名称关键字) {
        家园系统.家园管理器 家园 = 家园系统.家园管理器.Instance;
        if (家园 == null) return false;
        var 槽列表 = 家园.获取所有建筑槽();
        if (槽列表 == null) return false;
        for (int i = 0; i < 槽列表.Count; i++) {
            家园系统.建筑槽 槽 = 槽列表[i];
            if (槽 == null || 槽.当前状态 != 家园系统.建筑状态枚举.已修建) continue;
            // Matches against the configured display name when present, otherwise the raw building
            // ID. Slots not in the built state are skipped.
            string 槽名称 = 槽.获取配置() != null ? 槽.获取配置().名称 : 槽.建筑ID;
            if (string.IsNullOrEmpty(槽名称)) continue;
            if (槽名称.Contains(名称关键字)) return true;
            // English fragments are accepted for the two buildings the quest chain names, covering
            // slots configured with English names.
            if (名称关键字 == "英雄公寓" && (槽名称.Contains("HeroApt") || 槽名称.Contains("Hero's Apt"))) return true;
            if (名称关键字 == "远征营帐" && 槽名称.Contains("Expedition Tent")) return true;
        }
        return false;
    }

    private int 获取已修建建筑数量() {
        家园系统.家园管理器 家园 = 家园系统.家园管理器.Instance;
        if (家园 == null) return 0;
        var 槽列表 = 家园.获取所有建筑槽();
        if (槽列表 == null) return 0;
        int 数量 = 0;
        for (int i = 0; i < 槽列表.Count; i++) {
            var 槽 = 槽列表[i];
            if (槽 != null && 槽.当前状态 == 家园系统.建筑状态枚举.已修建) 数量++;
        }
        return 数量;
    }

    private bool 检测已进入困难难度() {
        try {
            战斗画面 zd = 层级.Instance?.战斗画面?.GetComponent<战斗画面>();
            if (zd != null) {
                // Difficulty values at or above 3 count as hard. A current scene below 1 is
                // treated as 1.
                if (Mathf.Max(1, zd.当前场景难度) >= 3) return true;
                // 内存中难度大于3代表用户已经解锁过该难度
                if (获取最高难度解锁(zd) > 3) return true;
            }
        } catch { }
        // 战斗已结束的场景在内存中会被重置为普通难度，转而扫描存档
        存档类 c = 获取当前玩家存档类();
        if (c == null) return false;
        // 存档中难度解锁大于3代表解锁过困难或更高
        if (获取最高难度解锁(c) > 3) return true;
        // 兼容旧存档中已通关困难难度且未到下一难度的情况
        // 条件：存在任意场景在当前难度推进到第2层及以上
        return 获取任意场景难度最高层(c, 3) >= 2;
    }

    private bool 检测已锁定任意背包物品() {
        try {
            Transform 背包容器 = GamePlay.Instance?.库存管理?.背包容器;
            if (背包容器 != null) {
                // Passing true includes inactive children, so locked items on hidden bag pages are
                // still found.
                EquipBase[] 装备列表 = 背包容器.GetComponentsInChildren<EquipBase>(true);
                for (int i = 0; i < 装备列表.Length; i++) {
                    if (装备列表[i] != null && 装备列表[i].锁定装备) return true;
                }
                Goodsbase[] 物品列表 = 背包容器.GetComponentsInChildren<Goodsbase>(true);
                for (int i = 0; i < 物品列表.Length; i++) {
                    if (物品列表[i] != null && 物品列表[i].锁定装备) return true;
                }
            }
        } catch { }
        return false;
    }

    private void 记录动作任务进度(ref int 进度字段, int 至少值 = 1) {
        // Only raises the field, never lowers it, and saves only when the value actually changes.
        int 目标值 = Mathf.Max(0, 至少值);
        if (进度字段 >= 目标值) return;
        进度字段 = 目标值;
        try { 层级.Instance?.存档?.保存游戏(); } catch { }
    }

    private bool 检测已种植任意作物() {
        try {
            家园管理器 家园 = 家园管理器.Instance;
            // Any plant that 家园管理器 reports as removable counts as a crop having been planted.
            if (家园 != null && 家园.有可铲除的植物()) return true;
        } catch { }
        return false;
    }

    private bool 检测已完成任意二阶转职() {
        try {
            int 二阶及以上 = 0;
            Transform[] 角色根列表 = {
                层级.Instance?.玩家层,
                层级.Instance?.待战区,
                层级.Instance?.复活区
            };
            foreach (Transform 角色根 in 角色根列表) {
                if (角色根 == null) continue;
                foreach (Transform 子物体 in 角色根) {
                    character 角色 = 子物体 != null ? 子物体.GetComponent<character>() : null;
                    if (角色 == null) continue;
                    // A character counts when its integer job value leaves remainder 1 or 2 when
                    // divided by 3. Example: 4 % 3 = 1 counts, while 3 % 3 = 0 does not.
                    if (((int)角色.角色职业 % 3) >= 1) 二阶及以上++;
                }
            }
            if (二阶及以上 > 0) return true;
        } catch { }
        return false;
    }

    private bool 检测图鉴界面当前已打开() {
        try {
            图鉴UI 图鉴 = 图鉴UI.instance;
            // True only while the codex UI object is active in the hierarchy; a missing instance
            // gives false.
            return 图鉴 != null && 图鉴.gameObject != null && 图鉴.gameObject.activeInHierarchy;
        } catch { }
        return false;
    }

    private bool 检测已通过任意副本噩梦第10层() {
        try {
            战斗画面 zd = 层级.Instance?.战斗画面?.GetComponent<战斗画面>();
            if (zd != null) {
                // Live check: difficulty 4 at floor 10 or more, or any difficulty of 5 or above.
                if ((zd.当前场景难度 >= 4 && zd.当前层数 >= 10) || zd.当前场景难度 >= 5) return true;
            }
        } catch { }

        存档类 c = 获取当前玩家存档类();
        if (c == null) return false;
        // Save check: any scene at difficulty 4 reaching floor 10, or else any scene with
        // difficulty 5 unlocked.
        if (获取任意场景难度最高层(c, 4) < 10) return 获取存档最高难度解锁(c) >= 5;
        return true;
    }

    private bool 检测已通过任意副本地狱第1层() {
        try {
            战斗画面 zd = 层级.Instance?.战斗画面?.GetComponent<战斗画面>();
            // Live check passes at difficulty 5 or above. The save checks below need floor 2 at
            // difficulty 5 or 6, or any scene with difficulty 5 unlocked.
            if (zd != null && zd.当前场景难度 >= 5) return true;
        } catch { }

        存档类 c = 获取当前玩家存档类();
        if (c == null) return false;
        if (获取任意场景难度最高层(c, 5) >= 2) return true;
        if (获取任意场景难度最高层(c, 6) >= 2) return true;
        return Mathf.Max(
            c.精灵之森难度解锁, c.旧镇难度解锁, c.女妖花园难度解锁, c.黄昏庭院难度解锁,
            c.血族古堡难度解锁, c.北涯雪山难度解锁, c.荒蛮草原难度解锁, c.永夜暗泽难度解锁,
            c.闹鬼农场难度解锁, c.绿洲镇难度解锁, c.孢子祖地难度解锁, c.天神塔遗迹难度解锁,
            c.远古竞技场难度解锁
        ) >= 5;
    }

    private int 获取存档最高难度解锁(存档类 c) {
        return Mathf.Max(
            c.精灵之森难度解锁, c.旧镇难度解锁, c.女妖花园难度解锁, c.黄昏庭院难度解锁,
            c.血族古堡难度解锁, c.北涯雪山难度解锁, c.荒蛮草原难度解锁, c.永夜暗泽难度解锁,
            c.闹鬼农场难度解锁, c.绿洲镇难度解锁, c.孢子祖地难度解锁, c.天神塔遗迹难度解锁,
            c.远古竞技场难度解锁
        );
    }

    /// <summary>
    /// 只读查询任意场景在某个难度上达到的最远层数（不做任何修改）。
    /// 用于判定进入第 N 层等"进度型"引导完成条件。
    /// </summary>
    private int 获取任意场景难度最高层(存档类 c, int 难度索引) {
        if (c == null) return 1;
        // Difficulty N reads index N − 1 of each scene's floor list, clamped to 0 to 5. Example:
        // difficulty 3 reads index 2, and the result is the highest value over all thirteen
        // scenes.
        int 场景key索引 = Mathf.Clamp(难度索引 - 1, 0, 5);
        return Mathf.Max(
            安全读取难度层数(c.精灵之森最高层数, 场景key索引),
            安全读取难度层数(c.旧镇最高层数, 场景key索引),
            安全读取难度层数(c.女妖花园最高层数, 场景key索引),
            安全读取难度层数(c.黄昏庭院最高层数, 场景key索引),
            安全读取难度层数(c.血族古堡最高层数, 场景key索引),
            安全读取难度层数(c.北涯雪山最高层数, 场景key索引),
            安全读取难度层数(c.荒蛮草原最高层数, 场景key索引),
            安全读取难度层数(c.永夜暗泽最高层数, 场景key索引),
            安全读取难度层数(c.闹鬼农场最高层数, 场景key索引),
            安全读取难度层数(c.绿洲镇最高层数, 场景key索引),
            安全读取难度层数(c.孢子祖地最高层数, 场景key索引),
            安全读取难度层数(c.天神塔遗迹最高层数, 场景key索引),
            安全读取难度层数(c.远古竞技场最高层数, 场景key索引)
        );
    }

    private int 安全读取难度层数(List<int> 列表, int 索引) {
        // A missing list or index counts as floor 1, and stored values below 1 are raised to 1, so
        // missing data never meets a floor-2 test.
        if (列表 == null || 列表.Count <= 索引) return 1;
        return Mathf.Max(1, 列表[索引]);
    }

    private bool 检测已调整场景缩放() {
        try {
            设置UI sz = 层级.Instance?.设置UI?.GetComponent<设置UI>();
            // Any zoom further than 0.001 from 1, live or saved, counts as adjusted.
            if (sz != null && Mathf.Abs(sz.场景缩放 - 1f) > 0.001f) return true;
        } catch { }
        存档类 c = 获取当前玩家存档类();
        return c != null && Mathf.Abs(c.场景缩放 - 1f) > 0.001f;
    }

    private bool 检测已切换显示设置() {
        try {
            设置UI sz = 层级.Instance?.设置UI?.GetComponent<设置UI>();
            // Any mode other than 完全显示, live or saved, counts as switched.
            if (sz != null && sz.显示设置 != 设置UI.显示模式.完全显示) return true;
        } catch { }
        存档类 c = 获取当前玩家存档类();
        return c != null && c.显示设置 != 设置UI.显示模式.完全显示;
    }

    private int 获取最高难度解锁(战斗画面 zd) {
        if (zd == null) return 1;
        return Mathf.Max(zd.精灵之森难度解锁, zd.旧镇难度解锁, zd.女妖花园难度解锁,
            zd.黄昏庭院难度解锁, zd.血族古堡难度解锁, zd.北涯雪山难度解锁,
            zd.荒蛮草原难度解锁, zd.永夜暗泽难度解锁, zd.闹鬼农场难度解锁,
            zd.绿洲镇难度解锁, zd.孢子祖地难度解锁, zd.天神塔遗迹难度解锁, zd.远古竞技场难度解锁);
    }

    /// <summary>
    /// 从存档类（内存）直接读取最高难度解锁，不修改任何状态。
    /// 用于已经返回标题的场景，避免触发存档加载/难度解锁副作用。
    /// </summary>
    private int 获取最高难度解锁(存档类 c) {
        if (c == null) return 1;
        return Mathf.Max(c.精灵之森难度解锁, c.旧镇难度解锁, c.女妖花园难度解锁,
            c.黄昏庭院难度解锁, c.血族古堡难度解锁, c.北涯雪山难度解锁,
            c.荒蛮草原难度解锁, c.永夜暗泽难度解锁, c.闹鬼农场难度解锁,
            c.绿洲镇难度解锁, c.孢子祖地难度解锁, c.天神塔遗迹难度解锁, c.远古竞技场难度解锁);
    }

    /// <summary>
    /// Returns the highest selected difficulty recorded across the thirteen scenes, or 1 when there
    /// is no battle screen; the save overload below does the same from the save.
    /// </summary>
    private int 获取最高难度选择记录(战斗画面 zd) {
        if (zd == null) return 1;
        return Mathf.Max(zd.精灵之森难度选择记录, zd.旧镇难度选择记录, zd.女妖花园难度选择记录,
            zd.黄昏庭院难度选择记录, zd.血族古堡难度选择记录, zd.北涯雪山难度选择记录,
            zd.荒蛮草原难度选择记录, zd.永夜暗泽难度选择记录, zd.闹鬼农场难度选择记录,
            zd.绿洲镇难度选择记录, zd.孢子祖地难度选择记录, zd.天神塔遗迹难度选择记录, zd.远古竞技场难度选择记录);
    }

    private int 获取最高难度选择记录(存档类 c) {
        if (c == null) return 1;
        return Mathf.Max(c.精灵之森难度选择记录, c.旧镇难度选择记录, c.女妖花园难度选择记录,
            c.黄昏庭院难度选择记录, c.血族古堡难度选择记录, c.北涯雪山难度选择记录,
            c.荒蛮草原难度选择记录, c.永夜暗泽难度选择记录, c.闹鬼农场难度选择记录,
            c.绿洲镇难度选择记录, c.孢子祖地难度选择记录, c.天神塔遗迹难度选择记录, c.远古竞技场难度选择记录);
    }

    private int 获取入驻角色数量() {
        家园系统.家园管理器 家园 = 家园系统.家园管理器.Instance;
        if (家园 == null) return 0;
        var 槽列表 = 家园.获取所有建筑槽();
        if (槽列表 == null) return 0;
        int 总数 = 0;
        for (int i = 0; i < 槽列表.Count; i++) {
            家园系统.建筑槽 槽 = 槽列表[i];
            if (槽 == null || 槽.入驻角色 == null) continue;
            // Counts non-empty resident names in every slot's array. Example: two slots with ["a",
            // "", "b"] and ["c"] give 3.
            for (int j = 0; j < 槽.入驻角色.Length; j++) {
                if (!string.IsNullOrEmpty(槽.入驻角色[j])) 总数++;
            }
        }
        return 总数;
    }

    /// <summary>获取当前层数</summary>
    private int 获取当前层数() {
        try {
            // Returns the live floor, or 1 when the battle screen or its component is unavailable.
            GameObject 战斗画面对象 = 层级.Instance?.战斗画面 as GameObject;
            战斗画面 zd = 战斗画面对象?.GetComponent<战斗画面>();
            if (zd != null) return zd.当前层数;
        } catch { }
        return 1;
    }

    private bool 是否已打开幸运市集() {
        try {
            招募 招募对象 = 层级.Instance?.招募UI?.GetComponent<招募>();
            // True only while the lucky market panel inside the recruit UI is active.
            if (招募对象 != null && 招募对象.幸运集市UI != null && 招募对象.幸运集市UI.activeInHierarchy) return true;
        } catch { }
        return false;
    }

    private bool 是否已打开DPS统计() {
        try {
            if (GamePlay.Instance != null) {
                // Either the DPS UI or the damage statistics panel being active counts as open.
                if (GamePlay.Instance.dpsUI != null && GamePlay.Instance.dpsUI.activeInHierarchy) return true;
                if (GamePlay.Instance.伤害统计面板 != null && GamePlay.Instance.伤害统计面板.activeInHierarchy) return true;
            }
        } catch { }
        return false;
    }

    private bool 检测已打开背包() {
        try {
            GamePlay gp = GamePlay.Instance;
            if (gp == null) return false;
            // Counts as used when the backpack is visible, when two or more storages are unlocked,
            // or when the save's first inventory list holds five or more entries.
            if (层级.Instance != null && 层级.Instance.背包 != null && 层级.Instance.背包.activeInHierarchy) return true;
            // 仓库解锁兜底：解锁仓库就需要玩过背包操作（运行时就地证据）
            if (gp.已解锁仓库 >= 2) return true;
            // 存档兜底：现有库存拥有超过起始装备数量说明玩家玩过背包
            存档类 c = 获取当前玩家存档类();
            if (c != null && c.玩家库存1 != null && c.玩家库存1.Count >= 5) return true;
        } catch { }
        return false;
    }

    /// <summary>
    /// 计算自记录起始波次以来已击败的波数。
    /// </summary>
    private int 计算已击败波数(object 刷怪实例, int 当前层) {
        刷怪管理 刷怪 = GamePlay.Instance?.刷怪;
        if (刷怪 == null) return 0;
        // Example: with a baseline of wave 3 of 5 on floor 1, wave 5 on floor 1 gives 2. Wave 2 on
        // floor 2 gives 5 − 3 + 1 + (2 − 1) = 4.
        if (当前层 == 波次_起始层数) {
            // 同一层内：当前波次是当前进度，计算差值即可（范围 0~总波次-起始波次）
            return 刷怪.当前波次 - 波次_起始波次;
        } else if (当前层 > 波次_起始层数) {
            // 跨层了：起始层剩余波次 + 当前层已推进波次
            return 波次_起始总波次 - 波次_起始波次 + 1 + (刷怪.当前波次 - 1);
        }
        // 安全兜底
        波次_起始层数 = 当前层;
        // When the floor went down, for example after a reset, the baseline is moved to the
        // current position and counting starts again from 0.
        波次_起始波次 = 刷怪.当前波次;
        波次_起始总波次 = 刷怪.总波次;
        return 0;
    }

    // ========== 新增任务奖励辅助方法 ==========

    /// <summary>将宝石/锻造材料实例存入锻造包（宝石优先）</summary>
    private void 存放宝石到锻造包(GameObject 实例, bool 是宝石) {
        if (实例 == null) return;
        bool 已存放 = false;
        if (是宝石) {
            // Gems go first to the toolkit on the inventory's small-pack UI, then to the one on
            // the forge UI. Failing both, the gem is parented under the small-pack inventory,
            // which is then sorted.
            锻造工具包 锻造包 = GamePlay.Instance?.库存管理?.锻造小包UI != null
                ? GamePlay.Instance.库存管理.锻造小包UI.GetComponent<锻造工具包>()
                : 层级.Instance?.锻造UI?.GetComponent<锻造工具包>();
            if (锻造包 != null) {
                锻造包.存放锻造材料(实例);
                已存放 = true;
            } else {
                Transform 小包库存 = GamePlay.Instance?.锻造工具小包库存;
                if (小包库存 != null) {
                    实例.transform.SetParent(小包库存);
                    实例.transform.localPosition = Vector3.zero;
                    实例.transform.localScale = Vector3.one;
                    GamePlay.Instance?.锻造工具小包管理器?.整理库存();
                    已存放 = true;
                }
            }
        }
        if (已存放) return;
        // Anything not stored above goes under the temporary gem container, else the drop layer.
        // If neither exists it keeps the parent it was created with.
        Transform 临时容器 = GamePlay.Instance != null ? GamePlay.Instance.临时宝石库存 : null;
        if (临时容器 != null) {
            实例.transform.SetParent(临时容器);
        } else {
            Transform 掉落层 = 层级.Instance != null ? 层级.Instance.掉落层 : null;
            if (掉落层 != null) 实例.transform.SetParent(掉落层);
        }
    }

    // ========== 新增材料查找替换方案 ==========

    private void 发放指定锻造材料奖励(string 物品名, int 数量) {
        // Returns without granting when the item name is null or empty or the count is not
        // positive.
        if (string.IsNullOrEmpty(物品名) || 数量 <= 0) return;
        try {
            // 在物品管理器/掉落表中查找预制体
            GameObject 预制体 = 查找锻造材料预制体(物品名);
            if (预制体 == null) { Debug.LogWarning("[新手引导奖励] 未找到锻造材料：" + 物品名); return; }
            GameObject 实例 = 装备对象池辅助.创建装备(预制体, Vector3.zero, null);
            if (实例 == null) return;
            Goodsbase gb = 实例.GetComponent<Goodsbase>();
            if (gb != null) {
                gb.数量 = 数量;
                gb.品质 = Mathf.Max(1, gb.品质);
            }
            // The item is routed as a gem when it carries either a forge-material or an inlay
            // component, so forge materials take the same forge-pack path.
            存放宝石到锻造包(实例, 实例.GetComponent<锻造材料base>() != null || 实例.GetComponent<镶嵌材料>() != null);
            Debug.Log(string.Format("[新手引导奖励] 锻造材料：{0}+{1}", 物品名, 数量));
        } catch (Exception e) {
            Debug.LogWarning("[新手引导奖励] 锻造材料发放失败：" + e.Message);
        }
    }

    private GameObject 查找锻造材料预制体(string 物品名) {
        // 从招募.锻造材料池中查找
        try {
            // The recruit forge pool is searched first and matches by name alone. The item and
            // drop tables below also require a 锻造材料base component.
            招募 招募实例 = 层级.Instance?.招募UI?.GetComponent<招募>();
            if (招募实例 != null && 招募实例.锻造材料池 != null) {
                foreach (var item in 招募实例.锻造材料池) {
                    if (item == null) continue;
                    Goodsbase gb = item.GetComponent<Goodsbase>();
                    if (gb != null && gb.物品名字 == 物品名) return item;
                }
            }
        } catch { }
        // 从物品管理器中查找
        GameObject 物实例 = 在物品表中查找物体(物品名);
        if (物实例 != null && 物实例.GetComponent<锻造材料base>() != null) return 物实例;
        GameObject 掉落实例 = 在掉落表中查找物品(物品名);
        if (掉落实例 != null && 掉落实例.GetComponent<锻造材料base>() != null) return 掉落实例;
        return null;
    }

    private GameObject 在物品表中查找物体(string 名) {
        存档 存档 = 层级.Instance != null ? 层级.Instance.存档 : null;
        if (存档 != null && 存档.物品管理 != null && 存档.物品管理.物品表 != null) {
            foreach (Goodsbase 物 in 存档.物品管理.物品表) {
                if (物 != null && 物.物品名字 == 名) return 物.gameObject;
            }
        }
        return null;
    }

    private GameObject 在掉落表中查找物品(string 物品名) {
        装备掉率配置 掉落管理器 = null;
        // The drop tables are only reachable through the title screen's 掉落管理. Without it the
        // search returns null.
        if (层级.Instance?.标题画面?.GetComponent<标题画面>()?.掉落管理 != null) {
            掉落管理器 = 层级.Instance.标题画面.GetComponent<标题画面>().掉落管理;
        }
        if (掉落管理器 == null) return null;
        var 列表 = new List<List<GameObject>> {
            掉落管理器.优质物品掉落表, 掉落管理器.稀有物品掉落表,
            掉落管理器.史诗物品掉落表, 掉落管理器.传说物品掉落表, 掉落管理器.神器物品掉落表
        };
        foreach (var 表 in 列表) {
            if (表 == null) continue;
            foreach (GameObject 预制体 in 表) {
                if (预制体 == null) continue;
                Goodsbase gb = 预制体.GetComponent<Goodsbase>();
                if (gb != null && gb.物品名字 == 物品名) return 预制体;
            }
        }
        return null;
    }

    private GameObject 随机挑选一个镶嵌材料预制体() {
        // 方式1：从招募池中挑选
        try {
            招募 招募实例 = 层级.Instance?.招募UI?.GetComponent<招募>();
            // If the recruit gem pool holds any valid inlay prefab, one of those is picked at
            // random and the other sources are never read.
            if (招募实例 != null && 招募实例.宝石池 != null && 招募实例.宝石池.Count > 0) {
                List<GameObject> 可选 = new List<GameObject>();
                foreach (var 宝石 in 招募实例.宝石池) {
                    if (宝石 == null || 宝石.GetComponent<镶嵌材料>() == null) continue;
                    可选.Add(宝石);
                }
                if (可选.Count > 0) return 可选[UnityEngine.Random.Range(0, 可选.Count)];
            }
        } catch { }
        // 方式2：从物品管理器
        List<GameObject> 候选列表 = new List<GameObject>();
        // The fallback pools the item table and all five drop tables into one list and picks
        // uniformly, so a prefab listed in several places is proportionally more likely.
        存档 存档 = 层级.Instance != null ? 层级.Instance.存档 : null;
        if (存档 != null && 存档.物品管理 != null && 存档.物品管理.物品表 != null) {
            foreach (Goodsbase 物品 in 存档.物品管理.物品表) {
                if (物品 == null || 物品.GetComponent<镶嵌材料>() == null) continue;
                候选列表.Add(物品.gameObject);
            }
        }
        // 方式3：从掉落表中
        装备掉率配置 掉率 = 层级.Instance?.标题画面?.GetComponent<标题画面>()?.掉落管理;
        if (掉率 != null) {
            var 列表 = new List<List<GameObject>> {
                掉率.优质物品掉落表, 掉率.稀有物品掉落表,
                掉率.史诗物品掉落表, 掉率.传说物品掉落表, 掉率.神器物品掉落表
            };
            foreach (var 表 in 列表) {
                if (表 == null) continue;
                foreach (GameObject 预制体 in 表) {
                    if (预制体 == null || 预制体.GetComponent<镶嵌材料>() == null) continue;
                    候选列表.Add(预制体);
                }
            }
        }
        return 候选列表.Count == 0 ? null : 候选列表[UnityEngine.Random.Range(0, 候选列表.Count)];
    }

    private int 招募品质概率() {
        float r = UnityEngine.Random.value;
        // Random.Range with ints excludes its upper bound, so this gives 1 to 3. Overall, 50% land
        // in 1 to 3, 30% give 4, 15% give 5, 4% give 6 and 1% give 7.
        if (r < 0.50f) return UnityEngine.Random.Range(1, 4);
        if (r < 0.80f) return 4;
        if (r < 0.95f) return 5;
        if (r < 0.99f) return 6;
        return 7;
    }

    /// <summary>按当前选择的存档序号取玩家存档，未加载时先刷新该槽位</summary>
    private 存档类 获取当前玩家存档类() {
        存档 存档管理 = 层级.Instance != null ? 层级.Instance.存档 : null;
        if (存档管理 == null) return null;
        // Slots 0 to 2 map to 存档1 to 存档3. A slot whose data or 玩家区 is null is reloaded first. Any
        // other index returns null, which makes most checks fall back to live data only.
        switch (上次选择存档索引) {
            case 0:
                if (存档管理.存档1 == null || 存档管理.存档1.玩家区 == null) 存档管理.刷新单个存档(0);
                return 存档管理.存档1;
            case 1:
                if (存档管理.存档2 == null || 存档管理.存档2.玩家区 == null) 存档管理.刷新单个存档(1);
                return 存档管理.存档2;
            case 2:
                if (存档管理.存档3 == null || 存档管理.存档3.玩家区 == null) 存档管理.刷新单个存档(2);
                return 存档管理.存档3;
            default:
                return null;
        }
    }

    private int 获取证级序号(资格证等级 lvl) {
        switch (lvl) {
            // Maps the five tiers to 1 to 5 in ascending order; unknown values count as 1.
            case 资格证等级.高级佣兵证: return 1;
            case 资格证等级.专家级佣兵证: return 2;
            case 资格证等级.大师级佣兵证: return 3;
            case 资格证等级.王级佣兵证: return 4;
            case 资格证等级.帝级佣兵证: return 5;
            default: return 1;
        }
    }

    /// <summary>
    /// V6：获取证级的下一阶（5阶满级证）
    /// </summary>
    private 资格证等级 获取下一证级(资格证等级 lvl) {
        switch (lvl) {
            case 资格证等级.高级佣兵证: return 资格证等级.专家级佣兵证;
            case 资格证等级.专家级佣兵证: return 资格证等级.大师级佣兵证;
            case 资格证等级.大师级佣兵证: return 资格证等级.王级佣兵证;
            case 资格证等级.王级佣兵证: return 资格证等级.帝级佣兵证;
            // The top tier maps to itself, which 尝试推进到下一证级 uses to detect that there is nothing
            // left to advance.
            case 资格证等级.帝级佣兵证: return 资格证等级.帝级佣兵证;
            default: return 资格证等级.高级佣兵证;
        }
    }

    /// <summary>
    /// 检测当前新手考核证级是否达成，达成则证级+1。
    /// </summary>
    private void 尝试推进到下一证级() {
        try {
            // 使用评估器唯一判定入口，避免和具体任务分支分别维护一套标准。
            if (!资格证评估器.评估(当前考核证级).通过) return;
            资格证等级 喊当前考核证 = 当前考核证级;
            资格证等级 下一证级 = 获取下一证级(喊当前考核证);
            // Stops at the top tier. Otherwise the tier moves up once, the certificate reward flag
            // is cleared and the game saved.
            if (下一证级 == 喊当前考核证) return;
            当前考核证级 = 下一证级;
            已发放_证书奖励 = false;
            try { 层级.Instance?.存档?.保存游戏(); } catch { }
        } catch (Exception e) {
            Debug.LogWarning("[资格证] 推进证级失败：" + e.Message);
        }
    }
}
