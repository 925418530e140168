/*
 * Runs an idle mode for player characters while the battle scene is 伊甸园 and GamePlay is in battle
 * mode. After 激活伊甸园模式, Update checks those conditions every frame and exits the mode when they
 * fail. It keeps one 角色休闲状态 record per player child of 层级.Instance.玩家层. Every 宝箱间隔秒 of Time.time
 * it drops one 王者宝箱 and three experience books under the windmill and fills the windmill progress
 * bar meanwhile. Update handles landing checks, timed or clicked behavior switches and jump
 * visuals, FixedUpdate writes walk and jump velocities, and 恢复战斗状态 undoes the idle setup when a
 * character leaves or the mode ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Unity runs components with a higher execution order later, so the velocity and state writes here
/// come after scripts with lower order values in the same frame.
/// </summary>
[DefaultExecutionOrder(1000)]
public class 伊甸园管理 : MonoBehaviour
{
    // 王者掉落：沿用 GamePlay.王者宝箱 预制体；经验书按稀有度映射
    public const float 宝箱间隔秒 = 60f;
    /// <summary>
    /// Each of these calls rolls its own rarity in 掉落经验书.
    /// </summary>
    public const int 经验书每次数量 = 3;

    /// <summary>
    /// Set in Awake; OnDestroy clears it only if it still points at this component.
    /// </summary>
    public static 伊甸园管理 Instance { get; private set; }
    /// <summary>
    /// Absolute Time.time of the next drop, so the first drop comes one full interval after
    /// activation.
    /// </summary>
    private float 下次宝箱时间;
    /// <summary>
    /// Gates both Update and FixedUpdate; only 激活伊甸园模式 sets it and 退出伊甸园模式 clears it.
    /// </summary>
    private bool 伊甸园模式激活 = false;
    /// <summary>
    /// Found by 查找风车进度条; when null, drops fall back to the first player or the origin in 获取风车掉落锚点.
    /// </summary>
    private Transform 风车;
    /// <summary>
    /// Its fillAmount is the share of the current drop interval already elapsed.
    /// </summary>
    private Image 进度条填充;

    [Header("经验书奖励（留空时按名称从 Resources 加载）")]
    [Tooltip("低级经验书预制体（Assets/物品/商品/低级经验书.prefab）")]
    public GameObject 低级经验书预制体;
    [Tooltip("中级经验书预制体（Assets/物品/商品/中级经验书.prefab）")]
    public GameObject 中级经验书预制体;
    [Tooltip("高级经验书预制体（Assets/物品/商品/高级经验书.prefab）")]
    public GameObject 高级经验书预制体;
    /// <summary>
    /// Rebuilt from 玩家层 by 同步玩家层角色 and emptied on both activation and exit; no character appears
    /// twice.
    /// </summary>
    private readonly List<角色休闲状态> 休闲角色表 = new List<角色休闲状态>();

    // 行为切换间隔（秒）
    public const float 行为切换间隔秒 = 10f;

    /// <summary>
    /// 是静止组行为 splits these into a resting group (闲置, 睡觉) and an action group (随机移动, 蹦跳); timed and
    /// clicked switches always cross groups.
    /// </summary>
    private enum 休闲行为 { 闲置, 随机移动, 睡觉, 蹦跳 }

    // 睡觉倒地时的Y偏移量
    public const float 睡觉Y下沉量 = 0.02f;

    private class 角色休闲状态
    {
        public character 角色;
        public 休闲行为 当前行为;
        /// <summary>
        /// Absolute Time.time at which Update forces the next switch.
        /// </summary>
        public float 下次切换时间;
        /// <summary>
        /// World X the walk heads for; picked again when the character is within 0.15 of it or has
        /// barely moved for a second.
        /// </summary>
        public float 移动目标X;
        public Vector3 上次位置;
        /// <summary>
        /// Position and time of the stuck check, sampled once per second while walking.
        /// </summary>
        public float 卡住检查时间;
        // 蹦跳状态
        public Transform 跳跃视觉节点;
        /// <summary>
        /// Local Y restored by 复位蹦跳视觉.
        /// </summary>
        public float 视觉原始Y;
        /// <summary>
        /// Seconds per hop, drawn from 0.55 to 0.8 for every hop.
        /// </summary>
        public float 单跳周期;
        public float 跳跃相位起点;
        /// <summary>
        /// True while the MOVE animation is showing for the airborne part of a hop, so the
        /// animation is only replayed on a change.
        /// </summary>
        public bool 空中动画;
        /// <summary>
        /// Signed world units per second, flipped at the camera edges.
        /// </summary>
        public float 蹦跳水平速度;
        // 睡觉特效
        public GameObject 睡觉特效实例;
        // 睡觉倒地
        public Transform 倒地根节点;
        public Quaternion 倒地原始旋转;
        public Vector3 倒地原始位置;
        // 行为首帧立即生效（下一帧 FixedUpdate 才驱动移动）
        public bool 已开始行为;
        /// <summary>
        /// Time.time when the record was made or the mode was activated; 已落地 waits 0.4 s from it.
        /// </summary>
        public float 登场时间;
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        // An older instance being destroyed does not clear a newer one.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Update()
    {
        if (!伊甸园模式激活)
            return;

        // 再次确认场景和战斗模式（防止场景切换后状态残留）
        战斗画面 zb = 层级.Instance != null && 层级.Instance.战斗画面 != null
            ? 层级.Instance.战斗画面.GetComponent<战斗画面>()
            : null;

        // Exiting restores every tracked character, so leaving the scene or battle mode never
        // leaves characters lying down or with a sleep effect.
        if (zb == null || zd_当前场景(zb) != 战斗画面.场景.伊甸园 || !GamePlay.Instance.战斗模式)
        {
            退出伊甸园模式();
            return;
        }

        // Runs every frame, so players added or removed from 玩家层 are tracked or restored before
        // behaviors run.
        同步玩家层角色();

        // 掉落计时（常规，不受倍速影响）
        if (Time.time >= 下次宝箱时间)
        {
            // Scheduled from the current time rather than the previous target, so a late frame
            // never causes catch-up drops: a frame at 60.03 s sets the next drop to 120.03 s.
            下次宝箱时间 = Time.time + 宝箱间隔秒;
            掉落王者宝箱();
            for (int i = 0; i < 经验书每次数量; i++)
            {
                掉落经验书();
            }
        }

        更新风车进度条();

        for (int i = 0; i < 休闲角色表.Count; i++)
        {
            角色休闲状态 状态 = 休闲角色表[i];
            if (状态.角色 == null)
                continue;

            // A new character gets its first behavior only after it has landed; until then it is
            // left alone.
            if (!状态.已开始行为)
            {
                // 刚登场：落地后再应用行为（避免摔死循环/倒着走）
                if (已落地(状态))
                {
                    应用行为(状态, 状态.当前行为);
                }
                continue;
            }

            // Timed switch; 切换行为 also restarts the 10 s timer.
            if (Time.time >= 状态.下次切换时间)
            {
                休闲行为 新行为 = 随机切换行为(状态.当前行为);
                切换行为(状态, 新行为);
            }
            else if (状态.角色.状态 == 角色状态.受伤)
            {
                // Between switches, a tracked character put into 受伤 is returned to 闲置.
                状态.角色.状态 = 角色状态.闲置;
            }

            if (状态.当前行为 == 休闲行为.蹦跳)
            {
                // Jump arc runs in Update so it follows frame time; the sideways velocity is set
                // in FixedUpdate.
                驱动蹦跳(状态);
            }
        }

        // Runs after timed switches, so a click on the same frame switches the character again.
        处理点击切换行为();
    }

    void FixedUpdate()
    {
        if (!伊甸园模式激活)
            return;

        // 物理阶段驱动移动（切换行为后下一帧生效）
        for (int i = 0; i < 休闲角色表.Count; i++)
        {
            角色休闲状态 状态 = 休闲角色表[i];
            // Idle and sleep receive no velocity here; 应用行为 already zeroed their horizontal
            // velocity when they started.
            if (状态.角色 == null || 状态.角色.rb == null || !状态.已开始行为)
                continue;

            if (状态.当前行为 == 休闲行为.随机移动)
            {
                驱动随机移动(状态);
            }
            else if (状态.当前行为 == 休闲行为.蹦跳)
            {
                驱动蹦跳位移(状态);
            }
        }
    }

    private static 战斗画面.场景 zd_当前场景(战斗画面 zb)
    {
        // Returns 精灵之森 for a null argument.
        return zb != null ? zb.当前场景 : 战斗画面.场景.精灵之森;
    }

    public void 激活伊甸园模式()
    {
        伊甸园模式激活 = true;
        下次宝箱时间 = Time.time + 宝箱间隔秒;
        // Cleared before syncing so every current player gets a fresh record; calling this again
        // restarts the drop timer.
        休闲角色表.Clear();
        // The windmill must be found before 更新风车进度条 and the first drop use it.
        查找风车进度条();
        缓存经验书预制体();

        同步玩家层角色();
        // Replaces the 3 to 10 s random switch delay that 同步玩家层角色 gives new records with a full 10
        // s, and draws a new starting behavior.
        foreach (角色休闲状态 状态 in 休闲角色表)
        {
            if (状态.角色 == null)
                continue;
            // 首帧仅落地检查，下一帧 FixedUpdate 起正常行为（UI打开时亦然）
            状态.当前行为 = 随机初始行为();
            状态.已开始行为 = false;
            状态.登场时间 = Time.time;
            状态.下次切换时间 = Time.time + 行为切换间隔秒;
        }

        Debug.Log("[伊甸园] 休闲模式已激活：每60秒在风车下掉落1个王者宝箱+3本经验书，玩家进入休闲状态（10秒轮换+点击切换）。");
    }

    private void 缓存经验书预制体()
    {
        // 依名称约定（无需手动拖拽）：
        // 低级经验书/中级经验书/高级经验书
        if (低级经验书预制体 == null)
            低级经验书预制体 = Resources.Load<GameObject>("物品_低级经验书");
        // Only empty fields are loaded, so prefabs assigned in the inspector take priority.
        if (中级经验书预制体 == null)
            中级经验书预制体 = Resources.Load<GameObject>("物品_中级经验书");
        if (高级经验书预制体 == null)
            高级经验书预制体 = Resources.Load<GameObject>("物品_高级经验书");

        // A missing prefab only makes the drops of that rarity log a skip in 掉落风车奖励物品; the other
        // rarities still drop.
        if (低级经验书预制体 == null || 中级经验书预制体 == null ||
            高级经验书预制体 == null)
        {
            Debug.LogWarning("[伊甸园] 经验书预制体未全部就绪（可在伊甸园管理组件拖拽指定），经验书掉落将跳过。");
        }
    }

    public void 退出伊甸园模式()
    {
        // Returns at once when already inactive, so repeated calls do nothing.
        if (!伊甸园模式激活)
            return;

        伊甸园模式激活 = false;

        foreach (角色休闲状态 状态 in 休闲角色表)
        {
            恢复战斗状态(状态);
        }

        休闲角色表.Clear();
    }

    // ==================== 休闲行为 ====================

    private void 同步玩家层角色()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
            return;

        // Iterates backwards so RemoveAt does not skip the following record.
        for (int i = 休闲角色表.Count - 1; i >= 0; i--)
        {
            角色休闲状态 状态 = 休闲角色表[i];
            if (状态.角色 == null)
            {
                休闲角色表.RemoveAt(i);
                continue;
            }

            Transform 父节点 = 状态.角色.transform != null ? 状态.角色.transform.parent : null;
            // A character moved out of 玩家层 is restored to its normal state before its record is
            // dropped.
            if (状态.角色.transform == null || 父节点 != 层级.Instance.玩家层)
            {
                恢复战斗状态(状态);
                休闲角色表.RemoveAt(i);
            }
        }

        foreach (Transform 子物体 in 层级.Instance.玩家层)
        {
            character 角色 = 子物体 != null ? 子物体.GetComponent<character>() : null;
            // Only characters of type 玩家 are tracked.
            if (角色 == null || 角色.类型 != character.角色类型.玩家)
                continue;

            // Linear scan of the records stops the same character being added twice.
            bool 已存在 = false;
            foreach (角色休闲状态 状态 in 休闲角色表)
            {
                if (状态.角色 == 角色)
                {
                    已存在 = true;
                    break;
                }
            }

            if (!已存在)
            {
                角色休闲状态 新状态 = new 角色休闲状态
                {
                    角色 = 角色,
                    当前行为 = 随机初始行为(),
                    下次切换时间 = Time.time + UnityEngine.Random.Range(3f, 行为切换间隔秒),
                    已开始行为 = false,
                    登场时间 = Time.time
                };
                休闲角色表.Add(新状态);
            }
        }
    }

    private static bool 是静止组行为(休闲行为 行为)
    {
        return 行为 == 休闲行为.闲置 || 行为 == 休闲行为.睡觉;
    }

    private static 休闲行为 随机初始行为()
    {
        // The integer Range excludes the upper bound, giving 0, 1 or 2 with equal chance; 睡觉 is
        // never a starting behavior.
        int 选择 = UnityEngine.Random.Range(0, 3); // 0闲置 1随机移动 2蹦跳（必选一种主行为）
        switch (选择)
        {
            case 0: return 休闲行为.闲置;
            case 1: return 休闲行为.随机移动;
            default: return 休闲行为.蹦跳;
        }
    }

    /// <summary>
    /// Returns false for the first 0.4 s after registration, true when there is no Rigidbody2D, and
    /// otherwise true only when vertical velocity is above -0.05.
    /// </summary>
    private static bool 已落地(角色休闲状态 状态)
    {
        // 生成后给物理短暂缓冲
        if (Time.time - 状态.登场时间 < 0.4f)
            return false;

        Rigidbody2D rb = 状态.角色.rb != null ? 状态.角色.rb
            : 状态.角色.GetComponent<Rigidbody2D>();
        if (rb == null)
            return true;

        // 下落中禁止行为（PC端曾在落地前开始移动，会触发循环摔倒）
        return rb.linearVelocity.y > -0.05f;
    }

    private static 休闲行为 随机切换行为(休闲行为 当前行为)
    {
        // 静止组（闲置/睡觉）⇄ 动作组（随机移动/蹦跳）
        if (是静止组行为(当前行为))
        {
            // From 闲置 or 睡觉 this yields 蹦跳 or 随机移动 at 50% each; from either action it yields 睡觉 or
            // 闲置, so the result always differs from the input.
            return UnityEngine.Random.Range(0, 2) != 0
                ? 休闲行为.蹦跳 : 休闲行为.随机移动;
        }
        return UnityEngine.Random.Range(0, 2) != 0
            ? 休闲行为.睡觉 : 休闲行为.闲置;
    }

    private void 切换行为(角色休闲状态 状态, 休闲行为 新行为)
    {
        // The timer restarts even when the behavior is unchanged and the method returns early.
        状态.下次切换时间 = Time.time + 行为切换间隔秒;
        if (新行为 == 状态.当前行为)
            return;

        // 旧行为的清理（睡觉倒地特效复位等）必须执行，
        // 否则 随机移动中 直接切到 睡觉 会叠加倒地旋转
        状态.当前行为 = 新行为;
        应用行为(状态, 新行为);
    }

    private static void 应用行为(角色休闲状态 状态, 休闲行为 行为)
    {
        character 角色 = 状态.角色;
        if (角色 == null)
            return;

        // Marked started first, so Update and FixedUpdate drive the behavior from now on even if
        // setup below returns partway.
        状态.已开始行为 = true;

        // These resets undo any leftover sleep effect, hop offset and lying pose before the new
        // behavior starts.
        清理睡觉特效(状态);
        复位蹦跳视觉(状态);
        复位睡觉倒地(状态);

        if (角色.rb == null)
        {
            角色.rb = 角色.GetComponent<Rigidbody2D>();
        }

        // These flags stay in place for the whole idle mode; 恢复战斗状态 sets them back.
        角色.等待唤醒 = true;
        角色.允许行为 = false;
        角色.状态 = 角色状态.闲置;
        角色.目标 = null;
        停止横移(角色);

        switch (行为)
        {
            case 休闲行为.闲置:
                播放休闲动画(角色, PlayerState.IDLE);
                break;

            // In SPUM mode 播放休闲动画 only switches between moving and not moving, so sleep is shown
            // by rotating the character instead of a DEATH animation.
            case 休闲行为.睡觉:
                // SPUM 模式使用倒地动作；其他模式播放死亡动画
                if (角色.模式 == character.动画模式.SPUM)
                {
                    播放休闲动画(角色, PlayerState.IDLE);
                    进入睡觉倒地(状态);
                }
                else
                {
                    播放休闲动画(角色, PlayerState.DEATH);
                }

                // Both animation modes get the floating sleep effect.
                创建睡觉特效(状态);
                break;

            case 休闲行为.随机移动:
                状态.移动目标X = 选取随机目标X();
                状态.上次位置 = 角色.transform.position;
                // First stuck check comes one second after the walk starts.
                状态.卡住检查时间 = Time.time + 1f;
                播放休闲动画(角色, PlayerState.MOVE);
                break;

            case 休闲行为.蹦跳:
                // Uses the child found by 原生视觉节点 or the _prefabs transform; if both are missing,
                // 驱动蹦跳 does nothing but FixedUpdate still moves the body sideways.
                状态.跳跃视觉节点 = 原生视觉节点(角色);
                if (状态.跳跃视觉节点 == null)
                    状态.跳跃视觉节点 = 角色._prefabs != null
                        ? 角色._prefabs.transform : null;

                状态.视觉原始Y = 状态.跳跃视觉节点 != null
                    ? 状态.跳跃视觉节点.localPosition.y : 0f;
                状态.单跳周期 = UnityEngine.Random.Range(0.55f, 0.8f);
                状态.跳跃相位起点 = Time.time;
                状态.空中动画 = false;
                状态.蹦跳水平速度 = 随机蹦跳水平速度();
                设置移动朝向(角色, Mathf.Sign(状态.蹦跳水平速度));
                播放休闲动画(角色, PlayerState.IDLE);
                break;
        }
    }

    private void 驱动随机移动(角色休闲状态 状态)
    {
        character 角色 = 状态.角色;
        Rigidbody2D rb = 角色.rb;
        float 当前X = 角色.transform.position.x;
        float 距离 = 状态.移动目标X - 当前X;

        // Reaching the target, within 0.15 units, picks a new one, so walking never stops.
        if (Mathf.Abs(距离) < 0.15f)
        {
            状态.移动目标X = 选取随机目标X();
            距离 = 状态.移动目标X - 当前X;
        }

        if (Time.time >= 状态.卡住检查时间)
        {
            // Moving less than 0.1 units in a second counts as stuck and triggers a new target.
            if (Vector3.Distance(角色.transform.position, 状态.上次位置) < 0.1f)
            {
                状态.移动目标X = 选取随机目标X();
                距离 = 状态.移动目标X - 当前X;
            }
            状态.上次位置 = 角色.transform.position;
            状态.卡住检查时间 = Time.time + 1f;
        }

        float 速度 = 角色.获取实际横向移动速度();
        // Only the direction comes from the distance; the speed is always the character's full
        // horizontal speed.
        float 方向 = 距离 >= 0f ? 1f : -1f;
        // Vertical velocity is kept so gravity still applies.
        rb.linearVelocity = new Vector2(方向 * 速度, rb.linearVelocity.y);
        设置移动朝向(角色, 方向);
    }

    private static void 驱动蹦跳(角色休闲状态 状态)
    {
        character 角色 = 状态.角色;
        if (状态.跳跃视觉节点 == null)
            return;

        // 规则：单跳结束后必落地姿态（y 归 0）
        float 相位 = (Time.time - 状态.跳跃相位起点) / 状态.单跳周期;
        // When a hop finishes, the phase restarts at 0, which puts the visual back at its original
        // Y, and a new period, speed and facing are drawn.
        if (相位 >= 1f)
        {
            状态.单跳周期 = UnityEngine.Random.Range(0.55f, 0.8f);
            状态.跳跃相位起点 = Time.time;
            相位 = 0f;
            状态.蹦跳水平速度 = 随机蹦跳水平速度();
            设置移动朝向(角色, Mathf.Sign(状态.蹦跳水平速度));
        }

        float 缩放 = 0.32f * 当前场景缩放();
        // A parabola that is 0 at both ends and peaks at 缩放 when the phase is 0.5; at scale 1 the
        // peak is 0.32, and at phase 0.25 it is 4 × 0.32 × 0.25 × 0.75 = 0.24.
        float 垂直补偿 = 4f * 缩放 * 相位 * (1f - 相位);
        Vector3 局部坐标 = 状态.跳跃视觉节点.localPosition;
        局部坐标.y = 状态.视觉原始Y + 垂直补偿;
        状态.跳跃视觉节点.localPosition = 局部坐标;

        // At scale 1 the offset passes 0.04 for phases from about 0.032 to 0.968, so only the very
        // start and end of a hop show IDLE.
        bool 应空中 = 垂直补偿 > 0.04f;
        if (应空中 != 状态.空中动画)
        {
            状态.空中动画 = 应空中;
            播放休闲动画(角色, 应空中 ? PlayerState.MOVE : PlayerState.IDLE);
        }
    }

    private static void 复位蹦跳视觉(角色休闲状态 状态)
    {
        if (状态.跳跃视觉节点 != null)
        {
            Vector3 局部坐标 = 状态.跳跃视觉节点.localPosition;
            局部坐标.y = 状态.视觉原始Y;
            状态.跳跃视觉节点.localPosition = 局部坐标;
            // Clearing the reference makes repeated calls do nothing.
            状态.跳跃视觉节点 = null;
        }
        状态.空中动画 = false;
    }

    private static void 驱动蹦跳位移(角色休闲状态 状态)
    {
        character 角色 = 状态.角色;
        Rigidbody2D rb = 角色.rb;
        Camera 相机 = ScreenAdapter.Instance != null && ScreenAdapter.Instance.主相机 != null
            ? ScreenAdapter.Instance.主相机
            : Camera.main;

        if (相机 != null)
        {
            float 相机X = 相机.transform.position.x;
            float 半宽 = 相机.orthographicSize * 相机.aspect;
            float 边距 = 0.35f * 当前场景缩放();
            float 当前X = 角色.transform.position.x;

            // Turns only when moving outward past the margin, so a character already beyond the
            // edge is not flipped back and forth; with orthographicSize 5, aspect 16/9, camera at
            // x 0 and scale 1, it turns past x ≈ 8.89 − 0.35 = 8.54.
            if (当前X > 相机X + 半宽 - 边距 && 状态.蹦跳水平速度 > 0f)
            {
                状态.蹦跳水平速度 = -Mathf.Abs(状态.蹦跳水平速度);
                设置移动朝向(角色, -1f);
            }
            else if (当前X < 相机X - 半宽 + 边距 && 状态.蹦跳水平速度 < 0f)
            {
                状态.蹦跳水平速度 = Mathf.Abs(状态.蹦跳水平速度);
                设置移动朝向(角色, 1f);
            }
        }

        rb.linearVelocity = new Vector2(状态.蹦跳水平速度, rb.linearVelocity.y);
    }

    private static float 随机蹦跳水平速度()
    {
        // Magnitude 0.5 to 1 times the scene scale, with a 50% chance of each direction.
        float 速度 = UnityEngine.Random.Range(0.5f, 1f) * 当前场景缩放();
        return UnityEngine.Random.Range(0, 2) != 0 ? -速度 : 速度;
    }

    private static float 选取随机目标X()
    {
        float 相机X = 0f;
        // Used when no camera exists, giving a range centred on x 0.
        float 半宽 = 2.76f;
        Camera 相机 = ScreenAdapter.Instance != null && ScreenAdapter.Instance.主相机 != null
            ? ScreenAdapter.Instance.主相机
            : Camera.main;

        if (相机 != null)
        {
            相机X = 相机.transform.position.x;
            半宽 = 相机.orthographicSize * 相机.aspect;
        }

        // With the default half width and scale 1, targets fall between −2.36 and 2.36.
        float 边距 = 0.4f * 当前场景缩放();
        return UnityEngine.Random.Range(相机X - 半宽 + 边距, 相机X + 半宽 - 边距);
    }

    private static void 设置移动朝向(character 角色, float 方向)
    {
        // Returns when the stored scale is not positive or the direction is near zero.
        if (角色.缩放 <= 0f || Mathf.Abs(方向) < 0.01f)
            return;

        // SPUM 默认朝左，与 character.面朝右() 一致；死亡模式默认朝右
        float 面向右 = (角色.模式 == character.动画模式.SPUM || !角色.朝向右)
            ? (方向 > 0f ? -Mathf.Abs(角色.缩放) : Mathf.Abs(角色.缩放))
            : (方向 > 0f ? Mathf.Abs(角色.缩放) : -Mathf.Abs(角色.缩放));

        Vector3 缩放 = 角色.transform.localScale;
        // The scale is written only when it differs.
        if (!Mathf.Approximately(缩放.x, 面向右))
        {
            角色.transform.localScale = new Vector3(面向右, 缩放.y, 缩放.z);
        }
    }

    private static float 当前场景缩放()
    {
        if (层级.Instance != null && 层级.Instance.设置UI != null)
        {
            设置UI 设置 = 层级.Instance.设置UI.GetComponent<设置UI>();
            if (设置 != null)
                return 设置.场景缩放;
        }
        // Falls back to 1 when the settings UI or its component is missing.
        return 1f;
    }

    private static void 停止横移(character 角色)
    {
        if (角色.rb != null)
        {
            角色.rb.linearVelocity = new Vector2(0f, 角色.rb.linearVelocity.y);
        }
    }

    private static void 播放休闲动画(character 角色, PlayerState 状态)
    {
        if (角色.模式 == character.动画模式.SPUM)
        {
            // SPUM only has a moving flag, so IDLE and DEATH both stop the moving animation.
            角色.设置原生动画移动(状态 == PlayerState.MOVE);
            return;
        }

        if (角色._prefabs != null)
        {
            角色._prefabs.PlayAnimation(状态, 0);
        }
    }

    private static Transform 原生视觉节点(character 角色)
    {
        // Returns null for non-SPUM characters or when the child is missing.
        if (角色 == null || 角色.模式 != character.动画模式.SPUM)
            return null;

        Transform 节点 = 角色.transform.Find("__幻化外观层");
        return 节点;
    }

    private static void 进入睡觉倒地(角色休闲状态 状态)
    {
        character 角色 = 状态.角色;
        Transform 角色物体 = 角色 != null ? 角色.transform : null;
        if (角色物体 == null)
            return;

        Rigidbody2D 刚体 = 角色.rb != null ? 角色.rb : 角色.GetComponent<Rigidbody2D>();

        角色.伊甸园睡觉倒地中 = true;
        // A Dynamic body is stopped and made Kinematic so the rotated character does not fall or
        // slide while lying.
        if (刚体 != null && 刚体.bodyType == RigidbodyType2D.Dynamic)
        {
            刚体.linearVelocity = Vector2.zero;
            刚体.bodyType = RigidbodyType2D.Kinematic;
        }

        状态.倒地根节点 = 角色物体;
        状态.倒地原始旋转 = 角色物体.localRotation;
        // Saved before the shift, so restoring puts the character back exactly and the 睡觉Y下沉量
        // shift does not add up across naps.
        状态.倒地原始位置 = 角色物体.localPosition;
        // A 90° turn about Z lays the character on its side.
        角色物体.localRotation = Quaternion.Euler(0f, 0f, 90f);
        角色物体.position += Vector3.up * 睡觉Y下沉量;
    }

    private static void 复位睡觉倒地(角色休闲状态 状态)
    {
        if (状态.倒地根节点 != null)
        {
            状态.倒地根节点.localRotation = 状态.倒地原始旋转;
            状态.倒地根节点.localPosition = 状态.倒地原始位置;
            状态.倒地根节点 = null;
        }

        character 角色 = 状态.角色;
        // Runs only when the lying flag is set, and then always sets the body to Dynamic with zero
        // velocity.
        if (角色 != null && 角色.伊甸园睡觉倒地中)
        {
            角色.伊甸园睡觉倒地中 = false;
            Rigidbody2D 刚体 = 角色.rb;
            if (刚体 != null)
            {
                刚体.linearVelocity = Vector2.zero;
                刚体.bodyType = RigidbodyType2D.Dynamic;
            }
        }
    }

    private static void 创建睡觉特效(角色休闲状态 状态)
    {
        // Returns without creating anything when these layers are missing; 应用行为 has already
        // cleared any earlier effect.
        if (层级.Instance == null
            || 层级.Instance.特殊效果 == null
            || 层级.Instance.屏幕UI == null)
            return;

        特殊效果层 特效层 = 层级.Instance.特殊效果;
        if (特效层 == null || 特效层.睡觉特效 == null)
            return;

        // 挂载在 屏幕UI（RectTransform 父物体）
        GameObject 特效 = Instantiate(特效层.睡觉特效, 层级.Instance.屏幕UI);

        if (特效 != null)
        {
            特效.transform.localScale = 特效.transform.localScale * 0.7f;
            // 屏幕UI 下为 RectTransform，需独立 Canvas 设置层级
            Canvas 特效Canvas = 特效.GetComponent<Canvas>();
            if (特效Canvas == null)
                特效Canvas = 特效.AddComponent<Canvas>();
            // Override sorting with order 4 draws the effect by its own canvas order instead of
            // its place under 屏幕UI.
            特效Canvas.overrideSorting = true;
            特效Canvas.sortingLayerName = "Default";
            特效Canvas.sortingOrder = 4;
        }
        UI跟随角色 跟随 = 特效 != null ? 特效.GetComponent<UI跟随角色>() : null;

        if (跟随 != null)
        {
            // Zero offset keeps the effect on the character's position.
            跟随.目标对象 = 状态.角色.transform;
            跟随.偏移坐标 = Vector3.zero;
        }

        状态.睡觉特效实例 = 特效;
    }

    private static void 清理睡觉特效(角色休闲状态 状态)
    {
        if (状态.睡觉特效实例 != null)
        {
            // Unity destroys the object at the end of the frame; the reference is cleared now so
            // it is not destroyed twice.
            Destroy(状态.睡觉特效实例);
            状态.睡觉特效实例 = null;
        }
    }

    private static void 恢复战斗状态(角色休闲状态 状态)
    {
        // Visual resets run before the null check, so a sleep effect is removed even when the
        // character is gone.
        清理睡觉特效(状态);
        复位蹦跳视觉(状态);
        复位睡觉倒地(状态);

        character 角色 = 状态.角色;
        if (角色 == null)
            return;

        角色.等待唤醒 = false;
        角色.允许行为 = true;
        角色.状态 = 角色状态.闲置;
        播放休闲动画(角色, PlayerState.IDLE);
    }

    /// <summary>
    /// 点击生物（玩家层角色）可立即随机切换行为，并顺延10秒切换计时。
    /// </summary>
    private void 处理点击切换行为()
    {
        if (!Input.GetMouseButtonDown(0))
            return;

        // Clicks over UI are ignored.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            return;

        Camera 相机 = ScreenAdapter.Instance != null && ScreenAdapter.Instance.主相机 != null
            ? ScreenAdapter.Instance.主相机
            : Camera.main;
        if (相机 == null)
            return;

        Vector3 世界坐标 = 相机.ScreenToWorldPoint(Input.mousePosition);
        // Z is zeroed so the 2D overlap test uses the point on the play plane.
        世界坐标.z = 0f;

        Collider2D[] 命中列表 = Physics2D.OverlapPointAll(世界坐标);
        foreach (Collider2D 碰撞体 in 命中列表)
        {
            if (碰撞体 == null)
                continue;

            character 角色 = 碰撞体.GetComponentInParent<character>();
            if (角色 == null)
                continue;

            foreach (角色休闲状态 状态 in 休闲角色表)
            {
                if (状态.角色 != 角色)
                    continue;

                // Only the first hit collider that belongs to a tracked character is switched, one
                // per click, and its 10 s timer restarts.
                切换行为(状态, 随机切换行为(状态.当前行为));
                return;
            }
        }
    }

    // ==================== 风车进度条 ====================

    private void 查找风车进度条()
    {
        风车 = null;
        进度条填充 = null;

        if (层级.Instance == null || 层级.Instance.场景层 == null)
            return;

        // Search order: 场景层/伊甸园/0/风车, then a depth-first search under 伊甸园, then a global
        // GameObject.Find, which only returns active objects.
        Transform 伊甸园根节点 = 层级.Instance.场景层.Find("伊甸园");
        if (伊甸园根节点 != null)
        {
            // 精确路径：伊甸园/0/风车
            风车 = 伊甸园根节点.Find("0/风车");
            if (风车 == null)
            {
                风车 = 深度查找(伊甸园根节点, "风车");
            }
        }

        if (风车 == null)
        {
            GameObject 全局风车 = GameObject.Find("风车");
            风车 = 全局风车 != null ? 全局风车.transform : null;
        }

        if (风车 != null)
        {
            // The fill Image sits at 风车/进度条/进度条.
            Transform 进度条 = 风车.Find("进度条");
            Transform 填充节点 = 进度条 != null ? 进度条.Find("进度条") : null;
            进度条填充 = 填充节点 != null ? 填充节点.GetComponent<Image>() : null;
        }

        if (进度条填充 == null)
        {
            Debug.LogWarning("[伊甸园] 未找到风车进度条UI（风车/进度条/进度条），进度显示不可用。");
        }
    }

    private static Transform 深度查找(Transform 父节点, string 名称)
    {
        // Depth-first and pre-order, so the first match found while walking the tree is returned.
        foreach (Transform 子物体 in 父节点)
        {
            if (子物体.name == 名称)
                return 子物体;

            Transform 递归结果 = 深度查找(子物体, 名称);
            if (递归结果 != null)
                return 递归结果;
        }

        return null;
    }

    private void 更新风车进度条()
    {
        if (进度条填充 == null)
            return;

        // With 15 s left the fill is 1 − 15/60 = 0.75; the clamp keeps it within 0 to 1 if the
        // drop time has passed.
        float 进度 = 1f - Mathf.Clamp01((下次宝箱时间 - Time.time) / 宝箱间隔秒);
        进度条填充.fillAmount = 进度;
    }

    // ==================== 奖励掉落 ====================

    private void 掉落王者宝箱()
    {
        掉落风车奖励物品(GamePlay.Instance != null ? GamePlay.Instance.王者宝箱 : null);
    }

    private void 掉落经验书()
    {
        GameObject 目标预制体 = null;
        // Random.value is in 0 to 1, giving low 50%, medium 35% and high 15%.
        float 掷骰 = UnityEngine.Random.value;
        if (掷骰 < 0.5f) 目标预制体 = 低级经验书预制体;
        else if (掷骰 < 0.85f) 目标预制体 = 中级经验书预制体;
        else 目标预制体 = 高级经验书预制体;

        掉落风车奖励物品(目标预制体);
    }

    /// <summary>
    /// 在风车下方掉落奖励物品实例（复用掉落物预制体）。
    /// </summary>
    private void 掉落风车奖励物品(GameObject 物品预制体)
    {
        装备掉率配置 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        // With any part missing nothing is created and only a warning is logged.
        if (物品预制体 == null || 掉率配置 == null || 掉率配置.掉落物预制体 == null
            || 层级.Instance == null || 层级.Instance.掉落层 == null)
        {
            Debug.LogWarning("[伊甸园] 奖励物品或掉落物配置缺失，本次掉落跳过。");
            return;
        }

        Vector3 掉落中心 = 获取风车掉落锚点();
        float 缩放 = 当前场景缩放();

        // The reward instance is parented to 掉落层 and activated, then handed to a separate
        // drop-container object through its 装备 field.
        GameObject 奖励实例 = Instantiate(物品预制体);
        if (奖励实例 == null)
            return;

        奖励实例.transform.SetParent(层级.Instance.掉落层);
        奖励实例.SetActive(true);

        GameObject 掉落物实例 = Instantiate(掉率配置.掉落物预制体, 掉率配置.transform);
        // Random offset of ±0.25 × scale sideways and 0 to 0.2 × scale upward from the anchor.
        Vector3 掉落位置 = 掉落中心 + new Vector3(
            UnityEngine.Random.Range(-0.25f * 缩放, 0.25f * 缩放),
            UnityEngine.Random.Range(0f, 0.2f * 缩放),
            0f);

        if (ScreenAdapter.Instance != null)
        {
            掉落位置 = ScreenAdapter.Instance.钳制世界坐标(掉落位置, 0.3f);
        }

        // 避免 NaN/Infinity 坐标导致掉落物不显示
        if (float.IsNaN(掉落位置.x) || float.IsNaN(掉落位置.y)
            || float.IsInfinity(掉落位置.x) || float.IsInfinity(掉落位置.y))
        {
            掉落位置 = 掉落中心;
        }

        掉落物实例.transform.position = 掉落位置;

        掉落物 掉落物组件 = 掉落物实例.GetComponent<掉落物>();
        if (掉落物组件 != null)
        {
            掉落物组件.装备 = 奖励实例;
            掉落物组件.初始化掉落物();
            if (GamePlay.Instance.库存管理 != null)
            {
                // Auto-pickup runs when either automatic pickup or automatic selling is enabled.
                if (GamePlay.Instance.库存管理.自动拾取装备 || GamePlay.Instance.库存管理.自动出售装备)
                {
                    GamePlay.Instance.库存管理.自动拾取装备方法(掉落物组件);
                }
            }
            Debug.Log("[伊甸园] 奖励物品 " + 奖励实例.name + " 已掉落在风车下方。");
        }
        else
        {
            // Only the container is destroyed; the reward instance stays under 掉落层.
            Destroy(掉落物实例);
            Debug.LogWarning("[伊甸园] 掉落物缺少掉落物组件，物品保留在掉落层。");
        }
    }

    private Vector3 获取风车掉落锚点()
    {
        if (风车 != null)
        {
            SpriteRenderer 渲染器 = 风车.GetComponent<SpriteRenderer>();
            if (渲染器 != null)
            {
                Bounds 边界 = 渲染器.bounds;
                // Bottom centre of the windmill sprite raised by 0.25 × scale.
                return new Vector3(边界.center.x, 边界.min.y + 0.25f * 当前场景缩放(), 0f);
            }

            return 风车.position;
        }

        Vector3 备用 = Vector3.zero;
        if (层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount > 0)
        {
            备用 = 层级.Instance.玩家层.GetChild(0).position;
        }

        // The fallback Y is at least −2.7 × scale: at scale 1, a first player at y −3.5 gives
        // −2.7.
        备用.y = Mathf.Max(备用.y, -2.7f * 当前场景缩放());
        return 备用;
    }
}
