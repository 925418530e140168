/*
 * Drives one planting slot in the home scene. It holds the slot's state (unreclaimed, idle,
 * growing, mature), advances growth from absolute timestamps, turns pointer input into reclaim,
 * plant or harvest requests, and rebuilds its UI from that state. The home manager
 * (家园管理器.Instance) supplies plant configs and performs the actual reclaim, plant selection and
 * harvest; it also calls back into the slot through 种植, 更新生长 and 收获完成. Growth is stored as a stage
 * counter (0 to 5) plus a stage-anchor timestamp, so a save holds only timestamps and the
 * remaining time is derived again on each update. Every slot shares one static tooltip, which is
 * bound on first use and follows the pointer while a slot is hovered. Most entry points first
 * check that a growing or mature slot still has a positive level and a config, and reset it to
 * idle if not.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace 家园系统
{
    /// <summary>
    /// 单块种植槽。显示状态(未开垦/空闲/生长中/成熟)、生长计时、可交互。
    /// 生长按阶段推进，共 5 个阶段，效率(1~2 倍)缩短每阶段时长，全部阶段结束后成熟。
    /// </summary>
    public class 种植槽 : MonoBehaviour,
        IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Shared by all slots. A left press sets it and any release clears it. While it is true,
        /// entering a mature slot in OnPointerEnter harvests that slot, which gives
        /// drag-to-harvest.
        /// </summary>
        private static bool _正在滑动交互;

        [Header("UI引用")]
        public Image 植物图标;             // 植物图标（Image）
        public Image 背景图;                // 种植槽背景图（SelectCrop_9）
        public Image 进度条填充;           // 进度条子节点的 Image(Filled, amount=0~1)
        public TextMeshProUGUI 阶段文本;   // 显示倒计时或“已成熟”等文字
        public TextMeshProUGUI 价格文本;   // 底部的开垦价格文本
        public GameObject 锁定标记;        // 未开垦时显示的锁
        public GameObject 空地标记;        // 空闲/可种植状态下显示的边框
        public GameObject 成熟标记;        // 成熟金色边框（始终隐藏）
        public GameObject 生长内容;        // 生长中时包含图标+进度条的容器

        [Header("木牌 - 种植/成熟后隐藏")]
        public GameObject 木牌;            // ZhongZhiPai9 木牌子节点（仅未开垦状态显示）
        public RectTransform 木牌容器;     // 木牌内容容器（木牌路径+木牌价格、可选木牌底）
        public TextMeshProUGUI 空闲提示文本;   // 空闲状态下显示的提示文本
        [Header("开垃费用图标")]
        public Image 钻石图标;             // 价格左侧的 钻石 Image(左侧小钻石)

        [Header("允许建造提示")]
        public GameObject 允许建造提示;     // 仅空闲状态显示的提示图标

        /// <summary>
        /// Written to the save, and used in the fallback reclaim price when no manager exists.
        /// </summary>
        [HideInInspector] public int 槽位索引;
        [HideInInspector] public 种植槽状态枚举 当前状态;
        [HideInInspector] public int 植物等级;
        /// <summary>
        /// Number of completed stages, 0 to 5; reaching 5 switches the slot to mature.
        /// </summary>
        [HideInInspector] public int 当前阶段;
        /// <summary>
        /// Absolute seconds from 家园工具.当前时间戳, taken at planting.
        /// </summary>
        [HideInInspector] public double 种植时间戳;
        /// <summary>
        /// Anchor of the current stage. 更新生长 moves it forward by one whole period per completed
        /// stage, so surplus time carries over into the next stage.
        /// </summary>
        [HideInInspector] public double 阶段开始时间戳;
        private double _缺水开始时间戳 = -1; // 当前周期未达标的起始绝对秒,-1=水量充足未缺水

        // [美术提示] Tooltip静态字段由 种植槽Tooltip初始化器 绑定
        public static GameObject 全局Tooltip根;
        public static Image 全局Tooltip图标;
        public static TextMeshProUGUI 全局Tooltip名称;
        public static TextMeshProUGUI 全局Tooltip状态;
        public static TextMeshProUGUI 全局Tooltip产出;
        public static TextMeshProUGUI 全局Tooltip家园币;
        /// <summary>
        /// Legacy single-text tooltip. 刷新Tooltip内容 still fills it and it is still styled as
        /// auto-sized multi-line text whenever it is assigned.
        /// </summary>
        [Obsolete]
        public static TextMeshProUGUI 全局Tooltip文本;

        /// <summary>
        /// Config for the planted level. It is null for idle and unreclaimed slots, and a growing
        /// or mature slot without it is treated as inconsistent and reset.
        /// </summary>
        private 植物配置 _配置;
        /// <summary>
        /// Total seconds until maturity. Only 种植, 从存档加载 and 更新生长 write it; the countdown text and
        /// the progress bar read it.
        /// </summary>
        private double _剩余秒数;
        /// <summary>
        /// Kept as the IEnumerator so the same instance can be passed to StopCoroutine; non-null
        /// means the pulse counts as running.
        /// </summary>
        private IEnumerator _成熟脉冲协程;
        private Coroutine _跟Tooltip协程;
        /// <summary>
        /// Records that the pulse must start once the object is active again, because coroutines
        /// cannot start on an inactive object.
        /// </summary>
        private bool _待激活后启动成熟脉冲;
        private bool _显示缓存已初始化;
        /// <summary>
        /// Arrays start empty so loops over them need no null check before 确保显示缓存 has filled them.
        /// </summary>
        private Graphic[] _木牌Graphic缓存 = Array.Empty<Graphic>();
        private Graphic[] _空地Graphic缓存 = Array.Empty<Graphic>();
        private Button[] _空地Button缓存 = Array.Empty<Button>();
        private Button[] _子按钮缓存 = Array.Empty<Button>();
        private Image _根Image缓存;
        /// <summary>
        /// Pointer that began the current press. int.MinValue means none was recorded, which turns
        /// off the pointer-id match in OnPointerUp.
        /// </summary>
        private int _按下指针ID = int.MinValue;
        /// <summary>
        /// Starting at -999 lets the very first click pass the debounce.
        /// </summary>
        private float _上次触发点击时间 = -999f;
        private bool _待处理点击;
        private Vector2 _按下屏幕位置;
        /// <summary>
        /// Largest pointer movement between press and release that still counts as a click; raised
        /// to the EventSystem drag threshold when that is larger.
        /// </summary>
        private const float 点击最大位移像素 = 18f;
        /// <summary>
        /// One tap fires both OnPointerUp and OnPointerClick, and this gap drops the second one.
        /// E.g. Up at 10.00 s and Click at 10.01 s: 0.01 &lt; 0.08, so the Click is ignored.
        /// </summary>
        private const float 点击去抖秒数 = 0.08f;
        /// <summary>
        /// Turns the bar grey and shows the water-shortage text in 刷新显示; 更新生长 clears it on every
        /// growing update.
        /// </summary>
        [HideInInspector] public bool 缺水暂停 = false;
        /// <summary>
        /// Handle of the breathing loop on 允许建造提示. Null means it is not running, which tells 刷新显示
        /// whether to start or stop it.
        /// </summary>
        private IEnumerator _允许建造动效;

        public 植物配置 获取配置()
        {
            return _配置;
        }

        private void OnEnable()
        {
            // The caches must exist before any display code runs, and OnEnable can run before 初始化.
            确保显示缓存();

            // Restarts a pulse that OnDisable dropped (its coroutine died with the object) or that
            // was requested while the object was inactive.
            if (_待激活后启动成熟脉冲 || 当前状态 == 种植槽状态枚举.成熟)
            {
                _待激活后启动成熟脉冲 = false;
                启动成熟脉冲();
            }
        }

        private void OnDisable()
        {
            // Unity stops coroutines on disable, so the handle is cleared and the pulse's scale
            // and tint are reset; the flag makes OnEnable start the pulse again if the slot is
            // still mature.
            _待激活后启动成熟脉冲 = 当前状态 == 种植槽状态枚举.成熟;
            _成熟脉冲协程 = null;
            transform.localScale = Vector3.one;
            if (植物图标 != null)
            {
                植物图标.color = Color.white;
            }

            // A non-null handle means this slot was driving the shared tooltip, so only then is
            // the tooltip hidden.
            if (_跟Tooltip协程 != null)
            {
                StopCoroutine(_跟Tooltip协程);
                _跟Tooltip协程 = null;
                if (全局Tooltip根 != null)
                {
                    全局Tooltip根.SetActive(false);
                }
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
            // Clearing the handles keeps later code from treating stopped coroutines as still
            // running.
            _成熟脉冲协程 = null;
            _跟Tooltip协程 = null;
        }

        /// <summary>
        /// Builds the caches and draws whatever the state fields already hold.
        /// </summary>
        public void 初始化()
        {
            确保显示缓存();
            刷新显示();
        }

        /// <summary>
        /// Restores the saved fields, then derives the config and remaining time again. The
        /// water-shortage timer is not saved and restarts at -1.
        /// </summary>
        public void 从存档加载(种植槽存档 存档)
        {
            确保显示缓存();
            当前状态 = 存档.状态;
            植物等级 = 存档.植物等级;
            当前阶段 = 存档.当前阶段;
            种植时间戳 = 存档.种植时间戳;
            阶段开始时间戳 = 存档.阶段开始时间戳;
            _缺水开始时间戳 = -1;
            if (植物等级 > 0)
            {
                // The config is looked up by level through the manager. Without a manager it stays
                // null, and the consistency check below resets the slot.
                _配置 = 家园管理器.Instance?.获取植物配置(植物等级);
                // 诊断：配置为 null 时打印根因，便于排查“种植后进生长阶段消失”等问题
                if (_配置 == null)
                {
                    Debug.LogError(string.Format("[种植槽] 从存档加载时无法获取植物配置：槽位索引={0}，植物等级={1}，家园管理器实例={2}，植物配置列表数量={3}",
                        槽位索引, 植物等级,
                        家园管理器.Instance != null,
                        家园管理器.Instance?.植物配置列表?.Count ?? -1));
                }
                else if (当前状态 == 种植槽状态枚举.生长中)
                {
                    // 重新计算剩余秒数
                    _剩余秒数 = _配置.每阶段秒数 * (4 - 当前阶段 + 1);
                }
            }

            // 对状态与数据的一致性进行校验
            // 如果状态是成熟或生长中，但植物等级为0或配置为null，说明数据不一致，强制重置为空闲
            if ((当前状态 == 种植槽状态枚举.成熟 || 当前状态 == 种植槽状态枚举.生长中) && (植物等级 <= 0 || _配置 == null))
            {
                // All growth fields are cleared together, so a later save does not keep a stale
                // stage or stale timestamps.
                Debug.LogWarning($"[种植槽] 存档加载时检测到状态不一致：状态={当前状态}，植物等级={植物等级}，配置={(_配置 != null ? "存在" : "null")}，已重置为空闲");
                当前状态 = 种植槽状态枚举.空闲;
                植物等级 = 0;
                当前阶段 = 0;
                种植时间戳 = 0;
                阶段开始时间戳 = 0;
                _配置 = null;
            }
            刷新显示();
        }

        /// <summary>
        /// Runs once per instance. The flag short-circuits later calls, so children or components
        /// added after the first call are not picked up.
        /// </summary>
        private void 确保显示缓存()
        {
            if (_显示缓存已初始化)
            {
                return;
            }

            if (木牌 != null)
            {
                _木牌Graphic缓存 = 木牌.GetComponentsInChildren<Graphic>(true);
            }

            if (空地标记 != null)
            {
                _空地Graphic缓存 = 空地标记.GetComponentsInChildren<Graphic>(true);
                _空地Button缓存 = 空地标记.GetComponentsInChildren<Button>(true);
            }

            // Includes buttons on this object and on every child, even under 木牌 and 空地标记. The
            // display code disables all of them, which leaves input to this component's pointer
            // handlers on the background image.
            _子按钮缓存 = GetComponentsInChildren<Button>(true);
            // Click target used when no 背景图 is assigned.
            _根Image缓存 = GetComponent<Image>();
            _显示缓存已初始化 = true;
        }

        /// <summary>
        /// Snapshot of the persisted fields only; the config, remaining seconds and animation state
        /// are rebuilt on load.
        /// </summary>
        public 种植槽存档 生成存档()
        {
            return new 种植槽存档
            {
                槽位索引 = 槽位索引,
                状态 = 当前状态,
                植物等级 = 植物等级,
                当前阶段 = 当前阶段,
                种植时间戳 = 种植时间戳,
                阶段开始时间戳 = 阶段开始时间戳
            };
        }

        // ---------------- 交互反馈 ----------------
        public void OnPointerDown(PointerEventData eventData)
        {
            // A non-left button cancels any pending click, so a later left release cannot complete
            // it.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                _待处理点击 = false;
                return;
            }

            // Tells OnPointerEnter on other slots that a drag is in progress.
            _正在滑动交互 = true;
            // Stops every coroutine on this slot before the press bounce starts, including the
            // harvest animation, tooltip follow loop, pulse and build-hint loop.
            StopAllCoroutines();
            StartCoroutine(点击反馈());

            _待处理点击 = true;
            // Null event data (a call from code) records -1 and falls back to the mouse position.
            _按下指针ID = eventData != null ? eventData.pointerId : -1;
            _按下屏幕位置 = eventData != null ? eventData.position : (Vector2)Input.mousePosition;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _正在滑动交互 = false;

            // Only a release that follows an accepted left press on this slot counts.
            if (!_待处理点击)
            {
                return;
            }

            _待处理点击 = false;

            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // The release must come from the same pointer as the press, which matters with
            // multi-touch.
            if (eventData != null && _按下指针ID != int.MinValue && eventData.pointerId != _按下指针ID)
            {
                return;
            }

            if (eventData != null && !位移在点击阈值内(eventData.position))
            {
                return;
            }

            // Passes true, so the movement check runs again inside 尝试处理点击 before the debounce.
            尝试处理点击(eventData, true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // 兜底：部分环境下 Down/Up 未正确触发时，仍可响应 Unity 原生 Click。
            尝试处理点击(eventData, false);
        }

        /// <summary>
        /// Sends a validated click to the manager by state: reclaim, open the plant picker, or
        /// harvest. A growing slot ignores clicks.
        /// </summary>
        private void 处理点击()
        {
            var mgr = 家园管理器.Instance;
            // Without a manager nothing can be reclaimed, planted or harvested.
            if (mgr == null)
            {
                return;
            }

            // 在处理点击前，先校验状态与数据的一致性，避免异常数据导致走错逻辑
            if ((当前状态 == 种植槽状态枚举.成熟 || 当前状态 == 种植槽状态枚举.生长中) && (植物等级 <= 0 || _配置 == null))
            {
                Debug.LogWarning($"[种植槽] 点击时检测到状态不一致：状态={当前状态}，植物等级={植物等级}，配置={(_配置 != null ? "存在" : "null")}，已重置为空闲");
                当前状态 = 种植槽状态枚举.空闲;
                植物等级 = 0;
                当前阶段 = 0;
                种植时间戳 = 0;
                阶段开始时间戳 = 0;
                _配置 = null;
                刷新显示();
                return;
            }

            // 种植系统（开垦/播种/种植）未解锁，给个提示，待主线解锁
            if (!mgr.种植系统已解锁())
            {
                // While planting is locked, every state only shows this info hint, and that
                // includes harvesting.
                家园提示.显示(mgr.获取种植未解锁提示文本(), 提示类型.信息);
                return;
            }

            switch (当前状态)
            {
                case 种植槽状态枚举.未开垦:
                    mgr.尝试开垦种植槽(this);
                    break;
                case 种植槽状态枚举.空闲:
                    mgr.打开植物选择(this);
                    break;
                case 种植槽状态枚举.生长中:
                    break;
                case 种植槽状态枚举.成熟:
                    mgr.收获植物(this);
                    break;
            }
        }

        // ---------------- 状态变更 ----------------
        public void 种植(int 等级, 植物配置 config)
        {
            // Switches the slot to growing with the stage anchor at the current time. If config is
            // null, the 刷新显示 call below resets the slot to idle at once.
            植物等级 = 等级;
            _配置 = config;
            当前状态 = 种植槽状态枚举.生长中;
            当前阶段 = 0;
            _缺水开始时间戳 = -1;
            double now = 家园工具.当前时间戳();
            种植时间戳 = now;
            阶段开始时间戳 = now;
            // Full growth is 5 stages at base speed; e.g. 60 s per stage gives 300 s.
            _剩余秒数 = (config != null) ? config.每阶段秒数 * 5f : 0f;
            if (家园管理器.可播放家园音效())
            {
                声音.Instance?.播放SE(声音.Instance?.种植音效);
            }
            // Tutorial errors are swallowed, so planting still reaches its refresh and animation.
            try { 新手引导管理器.Instance?.种植作物完成(); } catch { }
            刷新显示();
            // The bounce starts after the refresh, so it is the new growing UI that scales.
            StartCoroutine(种植弹跳());
        }

        // 点击/滑动进入时的通用反馈：根节点轻量缩放 + 背景高亮
        private IEnumerator 点击反馈()
        {
            // Three phases, about 0.21 s: shrink to 0.78 in 0.04 s while the background lightens
            // halfway towards white, spring back through a sine overshoot to the original colour
            // in 0.09 s, then a 5% wobble for 0.08 s. Scale and colour end as before.
            RectTransform rt = GetComponent<RectTransform>();
            // The background colour is captured at the start and restored at the end; the scaling
            // acts on the root RectTransform.
            Image img = 背景图;
            if (rt == null) yield break;

            Color 原色 = img != null ? img.color : Color.white;

            float t = 0f;
            // Time is added after the yield, so the first frame renders the start value r = 0.
            while (t < 0.04f)
            {
                float r = t / 0.04f;
                rt.localScale = Vector3.one * Mathf.Lerp(1f, 0.78f, r);
                if (img != null)
                {
                    img.color = Color.Lerp(原色, Color.white, r * 0.5f);
                }
                yield return null;
                t += Time.deltaTime;
            }

            t = 0f;
            while (t < 0.09f)
            {
                float r = t / 0.09f;
                // The target rises to 1.22 at mid-phase and falls back to 1, while the lerp weight
                // goes from 0 to 1. At r = 0.5 the scale is lerp(0.78, 1.22, 0.5) = 1.0.
                float overshoot = 1f + 0.22f * Mathf.Sin(r * Mathf.PI);
                rt.localScale = Vector3.one * Mathf.Lerp(0.78f, overshoot, r);
                if (img != null)
                {
                    img.color = Color.Lerp(Color.white, 原色, r);
                }
                yield return null;
                t += Time.deltaTime;
            }

            t = 0f;
            while (t < 0.08f)
            {
                float r = t / 0.08f;
                rt.localScale = Vector3.one * (1f + 0.05f * Mathf.Sin(r * Mathf.PI));
                yield return null;
                t += Time.deltaTime;
            }

            // The last loop frame stops short of r = 1, so scale and colour are set exactly here.
            rt.localScale = Vector3.one;
            if (img != null)
            {
                img.color = 原色;
            }
        }

        // 种植时一次性弹跳动画
        private IEnumerator 种植弹跳()
        {
            // A single 0.25 s half-sine pulse that peaks at 1.25× scale at 0.125 s.
            RectTransform rt = GetComponent<RectTransform>();
            if (rt == null) yield break;
            
            float t = 0f;
            while (t < 0.25f)
            {
                float r = t / 0.25f;
                float s = 1f + Mathf.Sin(r * Mathf.PI) * 0.25f;
                rt.localScale = Vector3.one * s;
                yield return null;
                t += Time.deltaTime;
            }
            rt.localScale = Vector3.one;
        }

        /// <summary>
        /// Takes the current absolute time and a speed factor. It steps whole stages from the
        /// anchor, updates the remaining time and the bar, and may switch the slot to mature.
        /// </summary>
        public void 更新生长(double 当前时间, float 效率, bool 有水 = true)
        {
            // An inconsistent growing or mature slot is reset here; idle and unreclaimed slots
            // just return.
            if (_配置 == null || 植物等级 <= 0)
            {
                if (当前状态 == 种植槽状态枚举.生长中 || 当前状态 == 种植槽状态枚举.成熟)
                {
                    Debug.LogWarning($"[种植槽] 生长更新时检测到状态不一致：状态={当前状态}，植物等级={植物等级}，配置={(_配置 != null ? "存在" : "null")}，已重置为空闲");
                    当前状态 = 种植槽状态枚举.空闲;
                    植物等级 = 0;
                    当前阶段 = 0;
                    种植时间戳 = 0;
                    阶段开始时间戳 = 0;
                    _配置 = null;
                    刷新显示();
                }
                return;
            }

            // A mature slot stops advancing, so a late call cannot push the stage past 5.
            if (当前状态 != 种植槽状态枚举.生长中) return;

            // Both water-shortage markers are cleared on every growing update.
            缺水暂停 = false;
            if (_缺水开始时间戳 >= 0)
            {
                _缺水开始时间戳 = -1;
            }
            // Efficiency applies only with water and is clamped to 1..2. E.g. 1.5 with water turns
            // a 60 s stage into a 40 s period; without water the period stays 60 s.
            float 计时效率 = Mathf.Clamp(有水 ? 效率 : 1f, 1f, 2f);
            float 周期 = _配置.每阶段秒数 / 计时效率;

            // 从阶段锚点继续推进
            double elapsed = 当前时间 - 阶段开始时间戳;
            // This loop catches up several stages at once after a long absence, moving the anchor
            // by whole periods. E.g. period 40, anchor 0, now 100: the stage goes up by 2, the
            // anchor becomes 80 and elapsed becomes 20.
            while (elapsed >= 周期 && 当前阶段 < 5)
            {
                当前阶段++;
                阶段开始时间戳 += 周期;
                elapsed = 当前时间 - 阶段开始时间戳;
                // Stage 5 means mature. The break leaves the anchor at the end of the last stage.
                if (当前阶段 >= 5)
                {
                    当前状态 = 种植槽状态枚举.成熟;
                    break;
                }
            }

            if (当前状态 == 种植槽状态枚举.生长中 && 进度条填充 != null)
            {
                // This sets the bar to progress within the current stage, but 刷新显示 below
                // overwrites it with progress over the whole growth.
                进度条填充.fillAmount = (float)(elapsed / 周期);
            }
            if (当前状态 == 种植槽状态枚举.生长中)
            {
                double 当前周期剩余 = 周期 - (当前时间 - 阶段开始时间戳);
                int 后续阶段数 = 4 - 当前阶段;
                // Remaining time is the rest of this stage plus every later stage. With period 40,
                // stage 2 and elapsed 20: 20 + (4 − 2) × 40 = 100 s.
                _剩余秒数 = System.Math.Max(0, 当前周期剩余 + 后续阶段数 * 周期);
            }

            刷新显示();
        }

        // ---------- 情绪消耗（v1.51）----------
        // 生长中的种植槽消耗情绪 0.1 × 植物等级；其余状态不消耗。
        public float 获取情绪消耗()
        {
            if (当前状态 != 种植槽状态枚举.生长中) return 0f;
            // E.g. level 3 gives 0.3.
            return 0.1f * 植物等级;
        }

        // ---------- 饲料加速生长（v1.53）----------
        // 阶段开始时间戳向前推 秒数，立即缩短剩余时间。
        // 剩余秒数会在下一次 更新生长 时结合新锚点重新计算。
        public void 加速生长(int 秒数)
        {
            if (当前状态 != 种植槽状态枚举.生长中 || _配置 == null) return;
            // Moving the anchor back makes the next 更新生长 see more elapsed time. A push larger than
            // the time left completes several stages, or matures the slot, in that one call.
            阶段开始时间戳 -= 秒数;
        }

        /// <summary>执行收获。若已成熟则收获，否则返回不做任何事。
        /// 有 家园管理器 时交由 家园管理器.收获植物 处理。</summary>
        public void 执行收获()
        {
            if (当前状态 != 种植槽状态枚举.成熟) return;
            var mgr = 家园管理器.Instance;
            if (mgr != null)
            {
                mgr.收获植物(this);
            }
            else
            {
                收获完成();
            }
        }

        /// <summary>
        /// Resets the slot to idle at once, so saves and clicks already see an empty slot. It then
        /// either plays the shrink animation, which switches the display at its end, or refreshes
        /// straight away.
        /// </summary>
        public void 收获完成(bool 播放动画 = true, bool 快速刷新 = false)
        {
            // The pulse is stopped first so its scale and tint reset does not fight the harvest
            // animation.
            停止成熟脉冲();
            清空种植状态();

            // Coroutines cannot run on an inactive object, so an inactive slot, or a caller
            // passing 播放动画 = false, refreshes right away; 快速刷新 chooses the lighter idle-only
            // refresh.
            if (!播放动画 || !gameObject.activeInHierarchy)
            {
                立即完成收获(快速刷新);
                return;
            }

            StartCoroutine(收获动画());
        }

        /// <summary>
        /// Over 0.2 s, shrinks the slot to 0.3× and fades the icon toward transparent yellow. The
        /// state is already cleared, so the 刷新显示 afterwards swaps the UI to idle.
        /// </summary>
        private IEnumerator 收获动画()
        {
            // 植物缩小，模拟被收回家园背包
            RectTransform rt = GetComponent<RectTransform>();
            if (rt != null)
            {
                float t = 0f;
                while (t < 0.2f)
                {
                    float s = Mathf.Lerp(1f, 0.3f, t / 0.2f);
                    rt.localScale = Vector3.one * s;
                    if (植物图标 != null) 植物图标.color = Color.Lerp(Color.white, new Color(1f, 1f, 0.5f, 0f), t / 0.2f);
                    yield return null;
                    t += Time.deltaTime;
                }
            }

            // 切换空地状态（生长中/成熟 → 空地）
            刷新显示();

            // 刷新显示 does not reset the root scale or the icon tint here, so both are restored
            // explicitly.
            if (rt != null) rt.localScale = Vector3.one;
            if (植物图标 != null) 植物图标.color = Color.white;
        }

        private void 立即完成收获(bool 快速刷新 = false)
        {
            清空种植状态();   // 收获后抹掉原种植数据，植物图标/名称等改由 刷新显示 重建
            if (快速刷新)
            {
                快速刷新为空闲显示();
                return;
            }

            刷新显示();       // 重置 UI 状态
        }

        /// <summary>
        /// Clears every persisted growth field and the shortage timer; the caller is left to
        /// refresh the UI.
        /// </summary>
        private void 清空种植状态()
        {
            植物等级 = 0;
            _配置 = null;
            当前状态 = 种植槽状态枚举.空闲;
            当前阶段 = 0;
            种植时间戳 = 0;
            阶段开始时间戳 = 0;
            _缺水开始时间戳 = -1;
        }

        /// <summary>
        /// Sets the idle layout directly. It skips the consistency check, the state branches and
        /// the pulse handling of 刷新显示, and expects the state to have just been cleared to idle.
        /// </summary>
        private void 快速刷新为空闲显示()
        {
            确保显示缓存();

            if (木牌 != null)
            {
                木牌.SetActive(false);
            }
            for (int i = 0; i < _木牌Graphic缓存.Length; i++)
            {
                Graphic g = _木牌Graphic缓存[i];
                if (g != null)
                {
                    g.raycastTarget = false;
                }
            }

            if (空地标记 != null)
            {
                空地标记.SetActive(true);
            }
            for (int i = 0; i < _空地Graphic缓存.Length; i++)
            {
                Graphic g = _空地Graphic缓存[i];
                if (g != null)
                {
                    g.raycastTarget = false;
                }
            }
            for (int i = 0; i < _空地Button缓存.Length; i++)
            {
                Button b = _空地Button缓存[i];
                if (b != null)
                {
                    b.enabled = false;
                }
            }
            for (int i = 0; i < _子按钮缓存.Length; i++)
            {
                Button b = _子按钮缓存[i];
                if (b != null)
                {
                    b.enabled = false;
                }
            }

            // Same rule as in 刷新显示: child graphics and buttons are non-interactive, so the
            // background (or the root Image) must stay raycastable to receive clicks.
            if (背景图 != null)
            {
                背景图.enabled = true;
                背景图.raycastTarget = true;
            }
            else if (_根Image缓存 != null)
            {
                _根Image缓存.enabled = true;
                _根Image缓存.raycastTarget = true;
            }

            if (木牌容器 != null)
            {
                木牌容器.localScale = Vector3.one;
            }
            if (锁定标记 != null)
            {
                锁定标记.SetActive(false);
            }
            if (成熟标记 != null)
            {
                成熟标记.SetActive(false);
            }
            if (生长内容 != null)
            {
                生长内容.SetActive(false);
            }
            if (植物图标 != null)
            {
                植物图标.gameObject.SetActive(false);
                植物图标.color = Color.white;
            }
            if (阶段文本 != null)
            {
                阶段文本.gameObject.SetActive(false);
            }
            if (进度条填充 != null)
            {
                进度条填充.gameObject.SetActive(false);
            }
            if (钻石图标 != null)
            {
                钻石图标.gameObject.SetActive(false);
            }
            if (价格文本 != null)
            {
                价格文本.gameObject.SetActive(false);
            }
            if (空闲提示文本 != null)
            {
                空闲提示文本.gameObject.SetActive(true);
                if (家园管理器.Instance != null)
                {
                    植物配置 一级配置 = 家园管理器.Instance.获取植物配置(1);
                    string 提示 = 一级配置 != null
                        ? 家园本地化.格式("家园新版_种植费用起", "{0}起", 家园工具.格式化数字(一级配置.种植费用金币))
                        : 家园本地化.取("家园新版_点击种植", "点击种植");
                    // Shows the level-1 planting cost, or a generic prompt when no level-1 config
                    // exists; the text is left unchanged when there is no manager.
                    空闲提示文本.text = "<size=80%>🌱 " + 提示 + "</size>";
                }
            }
            if (允许建造提示 != null)
            {
                允许建造提示.SetActive(true);
                // Starts the loop only if it is not already running, so loops do not stack on the
                // same object.
                if (_允许建造动效 == null)
                {
                    StartCoroutine(_允许建造动效 = 允许建造循环());
                }
            }
        }

        // ---------------- UI 刷新 ----------------
        public void 刷新显示()
        {
            确保显示缓存();

            // 在刷新显示前，先校验状态与数据的一致性，避免空节点仍显示生长信息
            if ((当前状态 == 种植槽状态枚举.成熟 || 当前状态 == 种植槽状态枚举.生长中) && (植物等级 <= 0 || _配置 == null))
            {
                Debug.LogWarning($"[种植槽] 检测到状态不一致：状态={当前状态}，植物等级={植物等级}，配置={(_配置 != null ? "存在" : "null")}，已重置为空闲");
                当前状态 = 种植槽状态枚举.空闲;
                植物等级 = 0;
                当前阶段 = 0;
                种植时间戳 = 0;
                阶段开始时间戳 = 0;
                _配置 = null;
            }

            bool isLocked = 当前状态 == 种植槽状态枚举.未开垦;
            bool isIdle   = 当前状态 == 种植槽状态枚举.空闲;
            bool isGrow   = 当前状态 == 种植槽状态枚举.生长中;
            bool isMature = 当前状态 == 种植槽状态枚举.成熟;

            bool 显示木牌 = isLocked;

            // --- 控制 木牌 / 空地 子节点（都是种植槽的子物体）---
            if (木牌 != null)
            {
                木牌.SetActive(显示木牌);
                // The sign, the empty-land graphics and every child button are made
                // non-interactive, so all clicks reach this component through the background
                // image.
                for (int i = 0; i < _木牌Graphic缓存.Length; i++)
                {
                    Graphic g = _木牌Graphic缓存[i];
                    if (g != null)
                    {
                        g.raycastTarget = false;
                    }
                }
            }
            if (空地标记 != null)
            {
                for (int i = 0; i < _空地Graphic缓存.Length; i++)
                {
                    Graphic g = _空地Graphic缓存[i];
                    if (g != null)
                    {
                        g.raycastTarget = false;
                    }
                }
                for (int i = 0; i < _空地Button缓存.Length; i++)
                {
                    Button b = _空地Button缓存[i];
                    if (b != null)
                    {
                        b.enabled = false;
                    }
                }
            }

            // 种植槽根物体可能还挂着自己的 Button 组件
            for (int i = 0; i < _子按钮缓存.Length; i++)
            {
                Button b = _子按钮缓存[i];
                if (b != null)
                {
                    b.enabled = false;
                }
            }

            if (背景图 != null)
            {
                背景图.enabled = true; // 背景必须一直显示，黑幕在 Inspector 里统一改
                背景图.raycastTarget = true; // 保持背景图能接收点击，否则未开垦状态下槽位无法交互
            }
            else if (_根Image缓存 != null)
            {
                _根Image缓存.enabled = true;
                _根Image缓存.raycastTarget = true;
            }

            // 允许建造提示:仅空闲状态显示
            if (允许建造提示 != null)
            {
                bool kx = isIdle;
                允许建造提示.SetActive(kx);
                // The loop starts only once while the slot is idle; leaving idle stops it and
                // resets the hint's scale.
                if (kx && _允许建造动效 == null)
                {
                    // 开启循环动画
                    StartCoroutine(_允许建造动效 = 允许建造循环());
                }
                else if (!kx)
                {
                    // 隐藏前先停止动画并重置缩放
                    if (_允许建造动效 != null)
                    {
                        StopCoroutine(_允许建造动效);
                        _允许建造动效 = null;
                    }
                    允许建造提示.transform.localScale = Vector3.one;
                }
            }

            // 重置木牌容器缩放
            if (木牌容器 != null)
            {
                木牌容器.localScale = Vector3.one;
            }

            // --- 内部元素 ---
            // 锁定标记：仅未开垦状态显示
            if (锁定标记 != null) 锁定标记.SetActive(isLocked);
            
            // 状态边框：空地（仅空闲状态）
            if (空地标记 != null) 空地标记.SetActive(isIdle);
            if (成熟标记 != null) 成熟标记.SetActive(false); // 成熟金色框已移除
            
            // 生长内容容器：生长中时显示（包含图标和进度条）
            if (生长内容 != null) 生长内容.SetActive(isGrow);
            
            // 植物图标：生长中或成熟时显示
            if (植物图标 != null)
            {
                bool 显示图标 = (isGrow || isMature) && _配置 != null;
                植物图标.gameObject.SetActive(显示图标);
                if (显示图标 && _配置.生长阶段图 != null)
                {
                    // A mature slot always asks for sprite 4. The index is clamped to the array,
                    // so a shorter array shows its last sprite; e.g. 3 sprites at stage 4 gives
                    // index 2.
                    int 索引 = Mathf.Clamp(isMature ? 4 : 当前阶段, 0, _配置.生长阶段图.Length - 1);
                    if (_配置.生长阶段图[索引] != null)
                    {
                        植物图标.sprite = _配置.生长阶段图[索引];
                    }
                }
            }
            
            // 阶段文本：生长中显示倒计时，成熟时显示“已成熟”
            if (阶段文本 != null)
            {
                阶段文本.gameObject.SetActive(isGrow || isMature);
                if (isGrow)
                {
                    // Whole seconds split into h:m:s; e.g. 3725 s shows 01:02:05.
                    int 总秒 = System.Math.Max(0, (int)_剩余秒数);
                    int 时 = 总秒 / 3600;
                    int 分 = (总秒 % 3600) / 60;
                    int 秒 = 总秒 % 60;
                    if (缺水暂停)
                    {
                        阶段文本.text = "<color=#FF6666>💧 " + 家园本地化.取("家园新版_缺水暂停", "缺水") + "</color>";
                    }
                    else
                    {
                        阶段文本.text = $"{时:D2}:{分:D2}:{秒:D2}";
                    }
                }
                else if (isMature)
                {
                    阶段文本.text = "<color=#FFD45A>" + 家园本地化.取("家园新版_已成熟", "已成熟") + "</color>";
                }
            }
            
            // 进度条：仅生长中显示（长条绿→橙）
            if (进度条填充 != null)
            {
                进度条填充.gameObject.SetActive(isGrow);
                if (isGrow && _配置 != null)
                {
                    // Progress over all 5 stages, derived from the remaining seconds. E.g. 300 s
                    // total with 100 s left gives 0.67, so the colour is two-thirds of the way
                    // from green toward yellow-orange.
                    float 总时长 = _配置.每阶段秒数 * 5f;
                    float 已经过 = 总时长 - (float)_剩余秒数;
                    进度条填充.fillAmount = Mathf.Clamp01(已经过 / 总时长);
                    float 阶段进度 = Mathf.Clamp01(进度条填充.fillAmount);
                    if (缺水暂停)
                    {
                        进度条填充.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                    }
                    else
                    {
                        进度条填充.color = Color.Lerp(
                            new Color(0.36f, 0.95f, 0.43f, 1f),
                            new Color(1f, 0.86f, 0.35f, 1f),
                            阶段进度);
                    }
                }
            }

            // --- 未开垦状态下的底部元素（木牌子节点）显示 ---
            if (钻石图标 != null) 钻石图标.gameObject.SetActive(isLocked);

            if (价格文本 != null)
            {
                if (isLocked)
                {
                    // Without a manager the price falls back to 1000 plus 500 per slot index; e.g.
                    // slot 2 costs 2000.
                    int 开垃金币价格 = 家园管理器.Instance != null ? 家园管理器.Instance.获取种植开垦价格() : (1000 + 槽位索引 * 500);
                    价格文本.gameObject.SetActive(true);
                    价格文本.text = 家园工具.格式化数字(开垃金币价格);
                }
                else
                {
                    价格文本.gameObject.SetActive(false);
                }
            }

            // 空闲提示文本：仅空闲状态显示
            if (空闲提示文本 != null)
            {
                空闲提示文本.gameObject.SetActive(isIdle);
                if (isIdle && 家园管理器.Instance != null)
                {
                    植物配置 一级配置 = 家园管理器.Instance.获取植物配置(1);
                    string 提示 = 一级配置 != null
                        ? 家园本地化.格式("家园新版_种植费用起", "{0}起", 家园工具.格式化数字(一级配置.种植费用金币))
                        : 家园本地化.取("家园新版_点击种植", "点击种植");
                    空闲提示文本.text = "<size=80%>🌱 " + 提示 + "</size>";
                }
            }

            // --- 成熟脉冲特效 ---
            if (isMature)
            {
                // Starting the pulse is idempotent and deferred while the slot is inactive; every
                // non-mature refresh stops it and clears any pending start.
                启动成熟脉冲();
            }
            else
            {
                停止成熟脉冲();
            }
        }

        // ---------------- 悬浮 Tooltip ----------------
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_正在滑动交互)
            {
                var mgr = 家园管理器.Instance;
                if (mgr != null && mgr.种植系统已解锁() && 当前状态 == 种植槽状态枚举.成熟)
                {
                    mgr.收获植物(this);
                    // The tooltip content below is built from the state left after the harvest
                    // call.
                    StartCoroutine(点击反馈());
                }
            }

            // An unreclaimed slot shows no tooltip.
            if (!(当前状态 == 种植槽状态枚举.空闲 || 当前状态 == 种植槽状态枚举.生长中 || 当前状态 == 种植槽状态枚举.成熟))
            {
                return;
            }

            尝试补全Tooltip引用();
            if (全局Tooltip根 == null)
            {
                return;
            }

            刷新Tooltip内容();
            应用紧凑Tooltip布局();
            全局Tooltip根.SetActive(true);
            // Draws the tooltip above its sibling UI.
            全局Tooltip根.transform.SetAsLastSibling();
            将Tooltip放到鼠标下方();

            // Each slot runs one follow loop at a time, and the loop ends by itself once the
            // tooltip root is hidden.
            if (_跟Tooltip协程 != null)
            {
                StopCoroutine(_跟Tooltip协程);
            }
            _跟Tooltip协程 = StartCoroutine(跟Tooltip移动());
        }

        /// <summary>
        /// Returns early only when the root and four children are bound; 家园币 and the legacy text
        /// are optional. Otherwise it binds through the first initializer found in a loaded scene,
        /// then fills the remaining gaps by child name under the root.
        /// </summary>
        private static void 尝试补全Tooltip引用()
        {
            if (全局Tooltip根 != null
                && 全局Tooltip图标 != null
                && 全局Tooltip名称 != null
                && 全局Tooltip状态 != null
                && 全局Tooltip产出 != null)
            {
                return;
            }

            种植槽Tooltip初始化器 初始化器 = null;
            // FindObjectsOfTypeAll also returns inactive objects and assets; the scene.IsValid
            // check keeps only instances that live in a scene.
            种植槽Tooltip初始化器[] 初始化器们 = Resources.FindObjectsOfTypeAll<种植槽Tooltip初始化器>();
            if (初始化器们 != null)
            {
                for (int i = 0; i < 初始化器们.Length; i++)
                {
                    if (初始化器们[i] != null && 初始化器们[i].gameObject.scene.IsValid())
                    {
                        初始化器 = 初始化器们[i];
                        break;
                    }
                }
            }
            if (初始化器 != null)
            {
                初始化器.绑定到静态字段();
            }

            if (全局Tooltip根 == null)
            {
                return;
            }

            Transform tip = 全局Tooltip根.transform;
            if (全局Tooltip图标 == null)
            {
                全局Tooltip图标 = tip.Find("图标")?.GetComponent<Image>();
            }
            if (全局Tooltip名称 == null)
            {
                全局Tooltip名称 = tip.Find("名称")?.GetComponent<TextMeshProUGUI>();
            }
            if (全局Tooltip状态 == null)
            {
                全局Tooltip状态 = tip.Find("状态")?.GetComponent<TextMeshProUGUI>();
            }
            if (全局Tooltip产出 == null)
            {
                全局Tooltip产出 = tip.Find("产出")?.GetComponent<TextMeshProUGUI>();
            }
            if (全局Tooltip家园币 == null)
            {
                全局Tooltip家园币 = tip.Find("家园币")?.GetComponent<TextMeshProUGUI>();
            }

            // Styles are applied here after binding, and 应用紧凑Tooltip布局 applies them again on every
            // layout pass.
            配置Tooltip文本排版();
        }

        private static void 配置Tooltip文本排版()
        {
            // The title is 16 pt bold; the status, output and coin lines are 13 pt single lines.
            配置Tooltip单行文本(全局Tooltip名称, 16f, new Color(1f, 0.95f, 0.86f), true);
            配置Tooltip单行文本(全局Tooltip状态, 13f, new Color(0.93f, 0.93f, 0.9f), false);
            配置Tooltip单行文本(全局Tooltip产出, 13f, new Color(0.93f, 0.93f, 0.9f), false);
            配置Tooltip单行文本(全局Tooltip家园币, 13f, new Color(0.93f, 0.93f, 0.9f), false);
            配置Tooltip多行文本(全局Tooltip文本, 13f, 16f);
        }

        private static void 配置Tooltip单行文本(TextMeshProUGUI 文本, float 字号, Color 颜色, bool 加粗)
        {
            if (文本 == null)
            {
                return;
            }

            // Fixed size, no wrapping and overflow allowed, so 文本首选宽 measures the whole line in
            // one row.
            文本.enableAutoSizing = false;
            文本.fontSize = 字号;
            文本.color = 颜色;
            文本.fontStyle = 加粗 ? FontStyles.Bold : FontStyles.Normal;
            文本.enableWordWrapping = false;
            文本.overflowMode = TextOverflowModes.Overflow;
            文本.raycastTarget = false;
            文本.richText = true;
            文本.alignment = TextAlignmentOptions.MidlineLeft;
            文本.margin = Vector4.zero;
        }

        private static void 配置Tooltip多行文本(TextMeshProUGUI 文本, float 最小字号, float 最大字号)
        {
            if (文本 == null)
            {
                return;
            }

            // The legacy text auto-sizes between the two sizes and is truncated when it still does
            // not fit.
            文本.enableAutoSizing = true;
            文本.fontSizeMin = 最小字号;
            文本.fontSizeMax = 最大字号;
            文本.enableWordWrapping = true;
            文本.overflowMode = TextOverflowModes.Truncate;
            文本.lineSpacing = -5f;
        }

        /// <summary>
        /// Hides the shared tooltip no matter which slot showed it, and stops this slot's follow
        /// loop.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (全局Tooltip根 != null)
            {
                全局Tooltip根.SetActive(false);
            }
            if (_跟Tooltip协程 != null)
            {
                StopCoroutine(_跟Tooltip协程);
                _跟Tooltip协程 = null;
            }
        }

        /// <summary>
        /// Compares squared distances, which avoids a square root. E.g. with a drag threshold of 10
        /// the limit stays 18, so a move of (12, 12) gives 288 ≤ 324 and still counts as a click.
        /// </summary>
        private bool 位移在点击阈值内(Vector2 当前屏幕位置)
        {
            float 阈值 = 点击最大位移像素;
            if (EventSystem.current != null)
            {
                阈值 = Mathf.Max(阈值, EventSystem.current.pixelDragThreshold);
            }

            float 距离平方 = (当前屏幕位置 - _按下屏幕位置).sqrMagnitude;
            return 距离平方 <= 阈值 * 阈值;
        }

        /// <summary>
        /// Common gate for the Up and Click paths: left button only, an optional movement check,
        /// then a debounce on unscaled time so a zero time scale does not block clicks.
        /// </summary>
        private void 尝试处理点击(PointerEventData eventData, bool 需要位移校验)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (需要位移校验 && eventData != null && !位移在点击阈值内(eventData.position))
            {
                return;
            }

            float 当前时间 = Time.unscaledTime;
            if (当前时间 - _上次触发点击时间 < 点击去抖秒数)
            {
                return;
            }

            _上次触发点击时间 = 当前时间;
            处理点击();
        }

        /// <summary>
        /// Fills the shared tooltip from this slot's state and config. It runs on enter and on
        /// every frame while hovered, so the countdown stays current.
        /// </summary>
        private void 刷新Tooltip内容()
        {
            植物配置 配置 = _配置;

            if (全局Tooltip图标 != null)
            {
                bool 显示图标 = 配置 != null && 配置.生长阶段图 != null;
                全局Tooltip图标.gameObject.SetActive(显示图标);
                全局Tooltip图标.color = Color.white;
                if (显示图标)
                {
                    // Uses the same stage-to-sprite rule as the slot icon.
                    int 阶段索引 = Mathf.Clamp(当前状态 == 种植槽状态枚举.成熟 ? 4 : 当前阶段, 0, 配置.生长阶段图.Length - 1);
                    if (配置.生长阶段图[阶段索引] != null)
                    {
                        全局Tooltip图标.sprite = 配置.生长阶段图[阶段索引];
                    }
                }
            }

            if (全局Tooltip名称 != null)
            {
                // Without a config, an idle slot gets the idle-slot title and any other state gets
                // the generic title.
                全局Tooltip名称.text = 配置 != null ? 家园本地化.植物名称(配置) : (当前状态 == 种植槽状态枚举.空闲 ? 家园本地化.取("家园新版_空闲种植槽", "空闲种植槽") : 家园本地化.取("家园新版_种植槽", "种植槽"));
            }

            if (全局Tooltip状态 != null)
            {
                switch (当前状态)
                {
                    case 种植槽状态枚举.空闲:
                        // Colour tags are stripped so the fixed colours set in 配置Tooltip单行文本
                        // apply.
                        全局Tooltip状态.text = 去掉颜色标签(家园本地化.取("家园新版_空闲点击种植", "空闲，点击种植"));
                        break;
                    case 种植槽状态枚举.生长中:
                        全局Tooltip状态.text = 去掉颜色标签(家园本地化.格式("家园新版_生长中剩余", "生长中  {0}", 得到剩余时间文本()));
                        break;
                    case 种植槽状态枚举.成熟:
                        全局Tooltip状态.text = 去掉颜色标签(家园本地化.移除Emoji(家园本地化.取("家园新版_成熟点击收获", "已成熟，点击收获")));
                        break;
                    default:
                        全局Tooltip状态.text = "";
                        break;
                }
            }

            if (全局Tooltip产出 != null)
            {
                if (配置 != null)
                {
                    // The output line shows the fruit name and the harvest range text from 家园工具.
                    全局Tooltip产出.text = 去掉颜色标签(家园本地化.格式("家园新版_产出格式", "产出  {0} ×{1}", 获取植物产出名称(配置), 家园工具.植物收获范围文本(配置)));
                    全局Tooltip产出.gameObject.SetActive(true);
                }
                else
                {
                    全局Tooltip产出.text = "";
                    全局Tooltip产出.gameObject.SetActive(false);
                }
            }

            if (全局Tooltip家园币 != null)
            {
                // The coin line is always hidden.
                全局Tooltip家园币.text = "";
                全局Tooltip家园币.gameObject.SetActive(false);
            }

            if (全局Tooltip文本 != null)
            {
                string 状态;
                switch (当前状态)
                {
                    case 种植槽状态枚举.空闲:
                        状态 = 家园本地化.取("家园新版_空闲点击种植_纯文本", "空闲，点击种植");
                        break;
                    case 种植槽状态枚举.生长中:
                        状态 = 得到剩余时间文本();
                        break;
                    case 种植槽状态枚举.成熟:
                        状态 = 家园本地化.取("家园新版_成熟点击收获_纯文本", "已成熟，点击收获");
                        break;
                    default:
                        状态 = "";
                        break;
                }
                string 产出 = 配置 != null ? 家园本地化.格式("家园新版_产出格式冒号", "产出：{0} ×{1}", 获取植物产出名称(配置), 家园工具.植物收获范围文本(配置)) : "";
                string 名称 = 配置 != null ? 家园本地化.植物名称(配置) : 家园本地化.取("家园新版_种植槽", "种植槽");
                全局Tooltip文本.text = $"<b>{名称}</b>\n{状态}\n{产出}";
            }

            // Makes the text meshes update in this frame instead of at the next canvas rebuild.
            if (全局Tooltip名称 != null)
            {
                全局Tooltip名称.ForceMeshUpdate();
            }
            if (全局Tooltip状态 != null)
            {
                全局Tooltip状态.ForceMeshUpdate();
            }
            if (全局Tooltip产出 != null)
            {
                全局Tooltip产出.ForceMeshUpdate();
            }
        }

        /// <summary>
        /// Uses the manager's fruit name when a manager exists. Otherwise it uses the default fruit
        /// for the level, or a generic word when that index is negative.
        /// </summary>
        private string 获取植物产出名称(植物配置 配置)
        {
            if (配置 == null)
            {
                return string.Empty;
            }
            家园管理器 mgr = 家园管理器.Instance;
            if (mgr != null)
            {
                return mgr.获取植物果实名(配置);
            }

            int 默认果实索引 = 家园管理器.获取默认植物果实索引(配置.等级);
            return 默认果实索引 >= 0 ? 家园本地化.果实名称((果实类型)默认果实索引) : 家园本地化.取("家园新版_果实", "果实");
        }

        /// <summary>
        /// Drops fractional seconds and never goes below 0; e.g. 59.9 s shows 00:00:59.
        /// </summary>
        private string 得到剩余时间文本()
        {
            int 总秒 = System.Math.Max(0, (int)_剩余秒数);
            int 时 = 总秒 / 3600;
            int 分 = (总秒 % 3600) / 60;
            int 秒 = 总秒 % 60;
            return 家园本地化.格式("家园新版_剩余时间", "剩余：{0:D2}:{1:D2}:{2:D2}", 时, 分, 秒);
        }

        /// <summary>
        /// Removes only &lt;color...&gt; and &lt;/color...&gt; tags and keeps other rich-text tags
        /// and all text; a '&lt;' with no later '&gt;' is copied as is. E.g.
        /// "&lt;color=#F00&gt;Ripe&lt;/color&gt;!" becomes "Ripe!".
        /// </summary>
        private static string 去掉颜色标签(string 文本)
        {
            if (string.IsNullOrEmpty(文本))
            {
                return 文本;
            }
            if (文本.IndexOf("<color", StringComparison.OrdinalIgnoreCase) < 0
                && 文本.IndexOf("</color>", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return 文本;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder(文本.Length);
            for (int i = 0; i < 文本.Length; i++)
            {
                if (文本[i] == '<')
                {
                    int end = 文本.IndexOf('>', i);
                    if (end > i)
                    {
                        string tag = 文本.Substring(i, end - i + 1);
                        if (tag.StartsWith("<color", StringComparison.OrdinalIgnoreCase)
                            || tag.StartsWith("</color", StringComparison.OrdinalIgnoreCase))
                        {
                            i = end;
                            continue;
                        }
                    }
                }
                builder.Append(文本[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Single-line width rounded up, plus 2 px; missing or empty text counts as 0. As a side
        /// effect, it switches the text to no-wrap and overflow.
        /// </summary>
        private static float 文本首选宽(TextMeshProUGUI 文本)
        {
            if (文本 == null || string.IsNullOrEmpty(文本.text))
            {
                return 0f;
            }

            文本.enableWordWrapping = false;
            文本.overflowMode = TextOverflowModes.Overflow;
            return Mathf.Ceil(Mathf.Max(文本.GetPreferredValues(文本.text, 4096f, 64f).x, 0f)) + 2f;
        }

        /// <summary>
        /// Lays the tooltip out by hand: it turns off the layout components, sizes the root from
        /// the widest text line, and places each child from the top-left corner.
        /// </summary>
        private static void 应用紧凑Tooltip布局()
        {
            if (全局Tooltip根 == null)
            {
                return;
            }

            RectTransform tipRT = 全局Tooltip根.transform as RectTransform;
            if (tipRT == null)
            {
                return;
            }

            配置Tooltip文本排版();

            bool 显示图标 = 全局Tooltip图标 != null && 全局Tooltip图标.gameObject.activeSelf;
            bool 显示产出 = 全局Tooltip产出 != null && 全局Tooltip产出.gameObject.activeSelf && !string.IsNullOrEmpty(全局Tooltip产出.text);

            float 文字宽 = Mathf.Max(
                文本首选宽(全局Tooltip名称),
                文本首选宽(全局Tooltip状态),
                显示产出 ? 文本首选宽(全局Tooltip产出) : 0f);
            文字宽 = Mathf.Max(文字宽, 8f);

            float 文字区宽 = (显示图标 ? 40f : 0f) + 文字宽;
            // Width is 22 px padding on each side around an optional 40 px icon column and the
            // text, clamped to 168..360; the text width is then taken back from the clamped width.
            // E.g. icon shown and widest text 300: 22 + 40 + 300 + 22 = 384, clamped to 360, so
            // the text width becomes 276.
            float 宽 = Mathf.Clamp(22f + 文字区宽 + 22f, 168f, 360f);
            文字宽 = 宽 - 22f - 22f - (显示图标 ? 40f : 0f);

            // Always 42, since the 32 px icon row never exceeds it. The height is 16 + 42 + 16 =
            // 74, or 98 with an output line.
            float 图标行高 = Mathf.Max((显示图标 ? 32f : 0f), 42f);
            float 高 = 16f + 图标行高 + (显示产出 ? 24f : 0f) + 16f;
            tipRT.anchorMin = tipRT.anchorMax = new Vector2(0.5f, 0.5f);
            // A top-left pivot makes anchoredPosition in 将Tooltip放到鼠标下方 the tooltip's top-left
            // corner.
            tipRT.pivot = new Vector2(0f, 1f);
            tipRT.sizeDelta = new Vector2(宽, 高);
            tipRT.localScale = Vector3.one;

            Image 根背景 = 全局Tooltip根.GetComponent<Image>();
            if (根背景 != null)
            {
                // The root background, content size fitter and vertical layout are turned off so
                // they do not override the manual sizes below; the 边框 child, stretched over the
                // whole rect, draws the frame.
                根背景.enabled = false;
                根背景.raycastTarget = false;
            }

            ContentSizeFitter 尺寸控制 = 全局Tooltip根.GetComponent<ContentSizeFitter>();
            if (尺寸控制 != null)
            {
                尺寸控制.enabled = false;
            }

            VerticalLayoutGroup 垂直布局 = 全局Tooltip根.GetComponent<VerticalLayoutGroup>();
            if (垂直布局 != null)
            {
                垂直布局.enabled = false;
            }

            // The CanvasGroup makes the whole tooltip ignore raycasts, so it cannot take the hover
            // away from the slot under the pointer.
            CanvasGroup 画布组 = 全局Tooltip根.GetComponent<CanvasGroup>();
            if (画布组 == null)
            {
                画布组 = 全局Tooltip根.AddComponent<CanvasGroup>();
            }
            画布组.blocksRaycasts = false;
            画布组.interactable = false;
            画布组.alpha = 1f;

            RectTransform 边框 = 全局Tooltip根.transform.Find("边框") as RectTransform;
            if (边框 != null)
            {
                边框.anchorMin = Vector2.zero;
                边框.anchorMax = Vector2.one;
                边框.pivot = new Vector2(0.5f, 0.5f);
                边框.offsetMin = Vector2.zero;
                边框.offsetMax = Vector2.zero;
                Image 边框图 = 边框.GetComponent<Image>();
                if (边框图 != null)
                {
                    边框图.raycastTarget = false;
                }
            }

            float 文字左 = 22f + (显示图标 ? 40f : 0f);
            // With 图标行高 at 42 this is -16. The status line sits 24 px lower, the output line at
            // -16 - 42 - 6 = -64, and the icon top at -21.
            float 标题顶 = -16f - (图标行高 - 42f) * 0.5f;

            if (全局Tooltip图标 != null)
            {
                全局Tooltip图标.color = Color.white;
                全局Tooltip图标.raycastTarget = false;
                float 图标顶 = -16f - (图标行高 - 32f) * 0.5f;
                放置Tooltip子节点(全局Tooltip图标.rectTransform, 22f, 图标顶, 32f, 32f);
            }

            放置Tooltip子节点(全局Tooltip名称 != null ? 全局Tooltip名称.rectTransform : null, 文字左, 标题顶, 文字宽, 22f);
            放置Tooltip子节点(全局Tooltip状态 != null ? 全局Tooltip状态.rectTransform : null, 文字左, 标题顶 - 24f, 文字宽, 18f);

            if (显示产出)
            {
                放置Tooltip子节点(全局Tooltip产出.rectTransform, 文字左, -16f - 图标行高 - 6f, 文字宽, 18f);
            }
            else if (全局Tooltip产出 != null)
            {
                全局Tooltip产出.gameObject.SetActive(false);
            }

            if (全局Tooltip家园币 != null)
            {
                全局Tooltip家园币.gameObject.SetActive(false);
            }

            if (全局Tooltip名称 != null)
            {
                全局Tooltip名称.raycastTarget = false;
            }
            if (全局Tooltip状态 != null)
            {
                全局Tooltip状态.raycastTarget = false;
            }
            if (全局Tooltip产出 != null)
            {
                全局Tooltip产出.raycastTarget = false;
            }
        }

        /// <summary>
        /// Anchors and pivot at the top-left, so x and y are offsets from the tooltip's top-left
        /// corner, with negative y going down.
        /// </summary>
        private static void 放置Tooltip子节点(RectTransform rt, float x, float y, float 宽, float 高)
        {
            if (rt == null)
            {
                return;
            }

            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(宽, 高);
        }

        /// <summary>
        /// Converts the mouse position into the parent's local space (through the canvas camera
        /// unless the canvas is overlay), offsets it 8 px right and 12 px down, then clamps so the
        /// whole box stays inside the parent.
        /// </summary>
        private static void 将Tooltip放到鼠标下方()
        {
            if (全局Tooltip根 == null || !全局Tooltip根.activeSelf)
            {
                return;
            }

            RectTransform tipRT = 全局Tooltip根.transform as RectTransform;
            RectTransform parentRT = tipRT != null ? tipRT.parent as RectTransform : null;
            if (tipRT == null || parentRT == null)
            {
                return;
            }

            Canvas canvas = tipRT.GetComponentInParent<Canvas>();
            Camera uiCamera = null;
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                uiCamera = canvas.worldCamera;
            }

            Vector2 localPoint;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, Input.mousePosition, uiCamera, out localPoint))
            {
                return;
            }

            Vector2 pos = localPoint + new Vector2(8f, -12f);
            Vector2 size = tipRT.rect.size;
            // rect size can be zero before the first layout pass; in that case the sizeDelta set
            // by 应用紧凑Tooltip布局 is used.
            if (size.x < 1f)
            {
                size = tipRT.sizeDelta;
            }
            Rect 父区域 = parentRT.rect;
            pos.x = Mathf.Clamp(pos.x, 父区域.xMin, 父区域.xMax - size.x);
            // With a top-left pivot, y must be at least yMin plus the height for the bottom edge
            // to stay inside.
            pos.y = Mathf.Clamp(pos.y, 父区域.yMin + size.y, 父区域.yMax);
            tipRT.anchoredPosition = pos;
        }

        /// <summary>
        /// Refreshes content, layout and position every frame until the shared root is hidden or
        /// destroyed; OnPointerExit and OnDisable also stop it.
        /// </summary>
        private IEnumerator 跟Tooltip移动()
        {
            while (全局Tooltip根 != null && 全局Tooltip根.activeSelf)
            {
                刷新Tooltip内容();
                应用紧凑Tooltip布局();
                将Tooltip放到鼠标下方();
                yield return null;
            }

            _跟Tooltip协程 = null;
        }

        // [美术提示] 允许建造提示的循环呼吸动画
        private IEnumerator 允许建造循环()
        {
            // Scales the hint 1.0 to 1.1 to 1.0 over 0.7 s with a light green tint, then waits 0.5
            // s, and repeats until 刷新显示 or disabling stops it.
            RectTransform rt = 允许建造提示?.GetComponent<RectTransform>();
            if (rt == null)
            {
                rt = 允许建造提示?.transform as RectTransform;
            }
            // Collected once when the loop starts, so graphics added later are not tinted.
            Graphic[] imgs = 允许建造提示?.GetComponentsInChildren<Graphic>(true);

            while (true)
            {
                // 1. 轻微放大再恢复（约 0.7s 循环）
                float t = 0f;
                float 周期 = 0.7f;
                while (t < 周期)
                {
                    float r = t / 周期;
                    float sin = Mathf.Sin(r * Mathf.PI);

                    if (rt != null)
                    {
                        // 缩放：1.0 -> 1.1 -> 1.0
                        float s = 1f + 0.1f * sin;
                        rt.localScale = Vector3.one * s;
                    }

                    if (imgs != null)
                    {
                        // 轻微颜色呼吸
                        Color c = Color.Lerp(Color.white, new Color(0.6f, 1f, 0.6f, 1f), sin * 0.5f);
                        foreach (var g in imgs)
                        {
                            g.color = c;
                        }
                    }

                    yield return null;
                    t += Time.deltaTime;
                }

                // 2. 停顿一小段
                yield return new WaitForSeconds(0.5f);
            }
        }

        // ---------------- 成熟脉冲特效 ----------------
        private void 启动成熟脉冲()
        {
            // A non-null handle means the pulse is already running, which makes this call
            // idempotent.
            if (_成熟脉冲协程 != null)
            {
                return;
            }

            // StartCoroutine cannot run on an inactive object, so the start is deferred to
            // OnEnable.
            if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            {
                _待激活后启动成熟脉冲 = true;
                return;
            }

            _待激活后启动成熟脉冲 = false;
            _成熟脉冲协程 = 成熟脉冲循环();
            StartCoroutine(_成熟脉冲协程);
        }

        private void 停止成熟脉冲()
        {
            _待激活后启动成熟脉冲 = false;
            // Only a running pulse needs its scale and tint reset.
            if (_成熟脉冲协程 != null)
            {
                StopCoroutine(_成熟脉冲协程);
                _成熟脉冲协程 = null;
                // 重置缩放和颜色
                transform.localScale = Vector3.one;
                if (植物图标 != null)
                {
                    植物图标.color = Color.white;
                }
            }
        }

        /// <summary>
        /// Pulses the whole slot up to 1.12× with a gold icon tint over 0.4 s, then rests 0.8 s,
        /// and repeats.
        /// </summary>
        private IEnumerator 成熟脉冲循环()
        {
            while (true)
            {
                // 脉冲动画（约 0.4s 循环）：放大+金色闪烁
                float t = 0f;
                float 周期 = 0.4f;
                while (t < 周期)
                {
                    // Time is added before r is computed, so the last frame can pass r = 1
                    // slightly; the reset after the loop snaps everything back.
                    t += Time.deltaTime;
                    float r = t / 周期;
                    float sin = Mathf.Sin(r * Mathf.PI);

                    // 缩放：1.0 -> 1.12 -> 1.0
                    float s = 1f + sin * 0.12f;
                    transform.localScale = Vector3.one * s;

                    // 颜色：白 -> 金黄 -> 白
                    if (植物图标 != null)
                    {
                        Color c = Color.Lerp(Color.white, new Color(1f, 0.95f, 0.4f), sin * 0.6f);
                        植物图标.color = c;
                    }

                    yield return null;
                }

                // 恢复原状
                transform.localScale = Vector3.one;
                if (植物图标 != null)
                {
                    植物图标.color = Color.white;
                }

                // 停顿一小段时间
                yield return new WaitForSeconds(0.8f);
            }
        }
    }
}
