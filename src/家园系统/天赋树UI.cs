/*
 * Builds and runs an interactive talent-tree panel. When enabled, it fills in missing scene
 * references and lays the talents out in rings around a root. It creates one node per config and
 * two stacked images for each prerequisite link, then colours everything from the current talent
 * levels. Level, cost, unlock and refund come from 捕鱼管理器 when it exists; otherwise they come from
 * the saved unlocked-ID list in 家园管理器, so each state query has both paths. Node clicks, hover,
 * drag and wheel events all route back into this component, which unlocks, refunds or shows the
 * tooltip and then reruns 刷新所有状态. The dictionaries keyed by talent ID are the shared state: 清空
 * empties them before every rebuild, and Update animates whatever they hold.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace 家园系统
{
    /// <summary>
    /// Implementing the drag, begin-drag and scroll handler interfaces lets pointer gestures that
    /// reach this panel pan and zoom the ScrollRect content directly. Every node forwards the same
    /// three events here, so the gestures behave the same over nodes and over empty space.
    /// </summary>
    public class 天赋树UI : MonoBehaviour, IDragHandler, IScrollHandler, IBeginDragHandler
    {
        [Header("容器")]
        public RectTransform 节点容器;
        /// <summary>
        /// Parent for link images. It sits beside the node container under the same content, so
        /// links pan and zoom with the nodes; 创建连线 returns early while it is null.
        /// </summary>
        public RectTransform 连线容器;
        /// <summary>
        /// Its content RectTransform is what OnDrag, OnScroll and 居中并重置 move and scale.
        /// </summary>
        public ScrollRect 滚动视图;

        [Header("节点预制体")]
        public GameObject 小型节点预制体;
        public GameObject 显著节点预制体;
        public GameObject 基石节点预制体;

        [Header("交互配置")]
        public float 缩放速度 = 0.12f;
        public float 最小缩放 = 0.45f;
        public float 最大缩放 = 2.0f;
        /// <summary>
        /// Pan multiplier. OnDrag divides it by the current content scale, so a zoomed-in tree
        /// moves the same on screen per pixel of mouse travel.
        /// </summary>
        public float 拖拽灵敏度 = 1.2f;

        [Header("Shader与动效")]
        public bool 启用节点动效 = true;
        public float 节点呼吸速度 = 2.2f;
        /// <summary>
        /// Peak scale change for unlocked nodes; nodes not in the saved unlocked list breathe at
        /// 45% of this value.
        /// </summary>
        [Range(0f, 0.2f)] public float 节点呼吸幅度 = 0.035f;
        public float 连线流光速度 = 1.6f;
        /// <summary>
        /// The glow alpha is multiplied by a wave between 1 minus and 1 plus this value; the colour
        /// channels are left as 刷新所有状态 set them.
        /// </summary>
        [Range(0f, 0.3f)] public float 连线流光幅度 = 0.12f;

        [Header("悬浮提示框")]
        public RectTransform 悬浮提示框;
        public TextMeshProUGUI 悬浮名称;
        public TextMeshProUGUI 悬浮描述;
        public TextMeshProUGUI 悬浮价格;
        public TextMeshProUGUI 悬浮状态;
        public Button 悬浮解锁按钮;

        [Header("详情面板")]
        public GameObject 详情面板;
        public TextMeshProUGUI 详情名称;
        public Image 详情图标;
        public TextMeshProUGUI 详情描述;
        public TextMeshProUGUI 详情价格;
        public TextMeshProUGUI 详情状态;
        public Button 解锁按钮;
        public Button 关闭详情按钮;

        [Header("颜色配置")]
        public Color 已解锁颜色 = new Color(1.0f, 0.85f, 0.2f);
        public Color 可解锁颜色 = Color.white;
        public Color 锁定颜色 = new Color(0.3f, 0.3f, 0.3f);
        public Color 已解锁线颜色 = new Color(1.0f, 0.85f, 0.2f, 0.9f);
        public Color 已解锁线光晶 = new Color(1f, 0.9f, 0.1f, 0.25f);
        public Color 锁定线颜色 = new Color(0.55f, 0.58f, 0.68f, 0.75f);
        public Color 锁定线光晶 = new Color(0.42f, 0.48f, 0.6f, 0.3f);
        /// <summary>
        /// Alpha given to the locked colour for nodes that 是正式版锁定首节点 reports, clamped to 0..1 when
        /// applied.
        /// </summary>
        [Range(0.1f, 1f)] public float 正式版锁定节点透明度 = 0.45f;
        [Tooltip("显式指定“正式版分支”的首节点ID（优先级最高）。例如：A01,B01,C01。留空时自动按首层节点计算2/3锁定。")]
        public List<string> 正式版分支首节点ID列表 = new List<string>();
        [Header("节点模板适配")]
        public bool 使用模板原始样式 = true;
        [Range(1f, 4f)] public float 节点统一缩放 = 3.2f;
        /// <summary>
        /// The label box is this fraction of the node's shorter side in width, and the next field's
        /// fraction in height.
        /// </summary>
        [Range(0.35f, 0.95f)] public float 文本宽度占节点比例 = 0.88f;
        [Range(0.2f, 0.95f)] public float 文本高度占节点比例 = 0.78f;
        [Range(8f, 24f)] public float 文本最小字号 = 12f;
        [Range(8f, 40f)] public float 文本最大字号 = 24f;
        public Vector2 文本锚点偏移 = new Vector2(0f, -2f);


        [Header("悬浮框跟随")]
        public Vector2 悬浮框鼠标偏移 = new Vector2(20, -20);

        [Header("UI引用")]
        public Button 关闭面板按钮;
        public TextMeshProUGUI 家园币文本;
        public 星空粒子背景 星空背景;

        [Header("正式版分支锁定")]
        public bool 启用正式版分支锁定;

        /// <summary>
        /// Lookups keyed by talent ID. 创建节点 fills them, 刷新所有状态 and the animation read them, and 清空
        /// empties them together.
        /// </summary>
        private Dictionary<string, GameObject> _节点字典 = new Dictionary<string, GameObject>();
        private Dictionary<string, Image> _节点图片字典 = new Dictionary<string, Image>();
        private Dictionary<string, TextMeshProUGUI> _节点文本字典 = new Dictionary<string, TextMeshProUGUI>();
        /// <summary>
        /// Scale each node had right after creation. The animation multiplies this base every frame
        /// rather than the node's current scale, so the breathing never compounds.
        /// </summary>
        private Dictionary<string, Vector3> _节点基础缩放字典 = new Dictionary<string, Vector3>();
        /// <summary>
        /// Every entry is written as null by 创建节点; 刷新所有状态 only toggles entries that hold an object.
        /// </summary>
        private Dictionary<string, GameObject> _节点正式版标记字典 = new Dictionary<string, GameObject>();
        private List<连线数据> _连线列表 = new List<连线数据>();
        /// <summary>
        /// IDs of first-layer branch nodes, rebuilt from scratch by 重建正式版锁定首节点 on each build.
        /// </summary>
        private HashSet<string> _正式版锁定首节点 = new HashSet<string>();

        /// <summary>
        /// Talent currently in the tooltip, used by the tooltip unlock button. 选中天赋ID is the target
        /// of the detail panel's unlock button.
        /// </summary>
        private string _悬浮天赋ID;
        private string _选中天赋ID;
        /// <summary>
        /// Makes reference lookup and listener binding run once per component, even though OnEnable
        /// runs on every show.
        /// </summary>
        private bool _已绑定;
        /// <summary>
        /// Screen position of the previous drag event, so each OnDrag moves by the difference from
        /// the last one.
        /// </summary>
        private Vector2 _lastDragPos;
        private Canvas _所属Canvas;
        private RectTransform _所属CanvasRect;
        /// <summary>
        /// Accumulated unscaled time, so the animation keeps running when Time.timeScale is zero.
        /// </summary>
        private float _动效时间;
        /// <summary>
        /// Static, so all instances share one material, created the first time an unlocked outline
        /// needs it.
        /// </summary>
        private static Material _天赋节点边框材质缓存;

        /// <summary>
        /// The flag is set before the work runs, so a failing lookup is not retried on the next
        /// enable.
        /// </summary>
        private void 确保绑定()
        {
            if (_已绑定) return;
            _已绑定 = true;
            自动查找引用();
            绑定事件();
        }

        /// <summary>
        /// Fills only fields left null, using fixed child paths below this panel, so assignments
        /// made in the Inspector take precedence.
        /// </summary>
        private void 自动查找引用()
        {
            Transform self = transform;

            if (滚动视图 == null) 滚动视图 = self.Find("Scroll")?.GetComponent<ScrollRect>();

            // Node and link containers are searched for only under this content path; without it
            // both stay as assigned.
            Transform content = self.Find("Scroll/Viewport/Content");
            if (节点容器 == null && content != null) 节点容器 = content.Find("节点容器") as RectTransform;
            if (连线容器 == null && content != null) 连线容器 = content.Find("连线容器") as RectTransform;

            if (小型节点预制体 == null)
            {
                Transform t = self.Find("天赋节点_小型");
                if (t != null) 小型节点预制体 = t.gameObject;
            }
            if (显著节点预制体 == null)
            {
                Transform t = self.Find("天赋节点_显著");
                if (t != null) 显著节点预制体 = t.gameObject;
            }
            if (基石节点预制体 == null)
            {
                Transform t = self.Find("天赋节点_基石");
                if (t != null) 基石节点预制体 = t.gameObject;
            }

            if (悬浮提示框 == null) 悬浮提示框 = self.Find("悬浮提示框") as RectTransform;
            if (悬浮提示框 != null)
            {
                if (悬浮名称 == null) 悬浮名称 = 悬浮提示框.Find("名称")?.GetComponent<TextMeshProUGUI>();
                if (悬浮描述 == null) 悬浮描述 = 悬浮提示框.Find("描述")?.GetComponent<TextMeshProUGUI>();
                if (悬浮价格 == null) 悬浮价格 = 悬浮提示框.Find("价格")?.GetComponent<TextMeshProUGUI>();
                if (悬浮状态 == null) 悬浮状态 = 悬浮提示框.Find("状态")?.GetComponent<TextMeshProUGUI>();
                if (悬浮解锁按钮 == null) 悬浮解锁按钮 = 悬浮提示框.Find("解锁")?.GetComponent<Button>();

                // 兼容：清理旧模板里的关闭按钮对象
                Transform oldClose = 悬浮提示框.Find("关闭");
                if (oldClose != null) Destroy(oldClose.gameObject);
                Transform oldCloseDetail = 悬浮提示框.Find("关闭详情");
                if (oldCloseDetail != null) Destroy(oldCloseDetail.gameObject);
                // Any tooltip button whose name contains 关闭 is destroyed too, except the unlock
                // button. 显示悬浮提示 later hides the unlock button itself.
                Button[] allTipButtons = 悬浮提示框.GetComponentsInChildren<Button>(true);
                for (int i = 0; i < allTipButtons.Length; i++)
                {
                    Button b = allTipButtons[i];
                    if (b == null) continue;
                    if (b == 悬浮解锁按钮) continue;
                    if (b.gameObject.name.Contains("关闭")) Destroy(b.gameObject);
                }
                // Turns on auto-sizing for the tooltip labels; 压缩文本以适配 does nothing for labels
                // without it.
                配置悬浮文本排版();
            }

            if (详情面板 == null) 详情面板 = self.Find("详情面板")?.gameObject;
            if (详情面板 != null)
            {
                Transform d = 详情面板.transform;
                if (详情名称 == null) 详情名称 = d.Find("名称")?.GetComponent<TextMeshProUGUI>();
                if (详情图标 == null) 详情图标 = d.Find("图标")?.GetComponent<Image>();
                if (详情描述 == null) 详情描述 = d.Find("描述")?.GetComponent<TextMeshProUGUI>();
                if (详情价格 == null) 详情价格 = d.Find("价格")?.GetComponent<TextMeshProUGUI>();
                if (详情状态 == null) 详情状态 = d.Find("状态")?.GetComponent<TextMeshProUGUI>();
                if (解锁按钮 == null) 解锁按钮 = d.Find("解锁")?.GetComponent<Button>();
                if (关闭详情按钮 == null) 关闭详情按钮 = d.Find("关闭详情")?.GetComponent<Button>();
            }

            if (家园币文本 == null) 家园币文本 = self.Find("家园币文本")?.GetComponent<TextMeshProUGUI>();
            if (关闭面板按钮 == null) 关闭面板按钮 = self.Find("关闭面板")?.GetComponent<Button>();
            // Searching with includeInactive true finds the starfield background even while it is
            // disabled; OnEnable activates it.
            if (星空背景 == null) 星空背景 = GetComponentInChildren<星空粒子背景>(true);

            if (_所属Canvas == null) _所属Canvas = GetComponentInParent<Canvas>();
            if (_所属Canvas != null) _所属CanvasRect = _所属Canvas.transform as RectTransform;

            if (详情面板 != null) 详情面板.SetActive(false);

            if (滚动视图 != null)
            {
                // Unrestricted movement stops the ScrollRect from pulling the content back after
                // the custom pan and zoom move it outside the viewport.
                滚动视图.movementType = ScrollRect.MovementType.Unrestricted;
                滚动视图.inertia = true;
                滚动视图.decelerationRate = 0.135f;
            }
        }

        /// <summary>
        /// RemoveAllListeners clears listeners added at runtime before each AddListener, so calling
        /// this again would not stack handlers. The close-panel button only deactivates this
        /// GameObject, which triggers OnDisable.
        /// </summary>
        private void 绑定事件()
        {
            if (关闭面板按钮 != null)
            {
                关闭面板按钮.onClick.RemoveAllListeners();
                关闭面板按钮.onClick.AddListener(() => gameObject.SetActive(false));
                设置按钮文本(关闭面板按钮, "");
            }

            if (关闭详情按钮 != null)
            {
                关闭详情按钮.onClick.RemoveAllListeners();
                关闭详情按钮.onClick.AddListener(() =>
                {
                    if (详情面板 != null) 详情面板.SetActive(false);
                });
                设置按钮文本(关闭详情按钮, "");
                // The detail close button is bound but then hidden.
                关闭详情按钮.gameObject.SetActive(false);
            }

            if (解锁按钮 != null)
            {
                解锁按钮.onClick.RemoveAllListeners();
                解锁按钮.onClick.AddListener(解锁选中天赋);
                设置按钮文本(解锁按钮, "");
            }

            if (悬浮解锁按钮 != null)
            {
                悬浮解锁按钮.onClick.RemoveAllListeners();
                悬浮解锁按钮.onClick.AddListener(解锁悬浮天赋);
                设置按钮文本(悬浮解锁按钮, "");
            }
        }

        /// <summary>
        /// Writes a localized label into the first TextMeshProUGUI under the button. Only if there
        /// is none does it try a legacy Text; at most one label is changed.
        /// </summary>
        private static void 设置按钮文本(Button btn, string key)
        {
            if (btn == null) return;
            TextMeshProUGUI tmp = btn.GetComponentInChildren<TextMeshProUGUI>(true);
            if (tmp != null)
            {
                tmp.text = 家园本地化.取(key);
                return;
            }
            Text ui = btn.GetComponentInChildren<Text>(true);
            if (ui != null) ui.text = 家园本地化.取(key);
        }

        /// <summary>
        /// Records where the drag starts, so the first OnDrag delta is measured from the press
        /// point and not from a stale position.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData) => _lastDragPos = eventData.position;

        public void OnDrag(PointerEventData eventData)
        {
            if (滚动视图 == null || 滚动视图.content == null) return;
            // Worked example: a 10-pixel mouse move at sensitivity 1.2 and content scale 2 moves
            // the content by 10 × 1.2 / 2 = 6 units.
            Vector2 delta = (eventData.position - _lastDragPos) * (拖拽灵敏度 / 滚动视图.content.localScale.x);
            _lastDragPos = eventData.position;
            滚动视图.content.anchoredPosition += delta;
        }

        /// <summary>
        /// Zooms around the cursor. It computes the new scale, then moves the content so the point
        /// under the mouse stays under it.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            if (滚动视图 == null || 滚动视图.content == null) return;
            RectTransform content = 滚动视图.content;
            float scroll = eventData.scrollDelta.y;
            float factor = 1 + scroll * 缩放速度;
            // The clamp also guards large negative deltas: scrollDelta.y of -10 gives a factor of
            // -0.2, and the negative product is clamped up to 最小缩放.
            float nextScale = Mathf.Clamp(content.localScale.x * factor, 最小缩放, 最大缩放);

            Vector2 mousePos;
            // The mouse is converted into the content's parent space because anchoredPosition is
            // expressed in that space.
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)content.parent, eventData.position, eventData.pressEventCamera, out mousePos);
            float scaleRatio = nextScale / content.localScale.x;
            content.localScale = new Vector3(nextScale, nextScale, 1f);
            // Worked example: mouse at (100,0), content at (0,0), scale 1 going to 1.12 gives 100
            // + (0 − 100) × 1.12 = −12, so the content shifts left as it grows and the point under
            // the cursor stays fixed.
            content.anchoredPosition = mousePos + (content.anchoredPosition - mousePos) * scaleRatio;
        }

        /// <summary>
        /// References must be bound first, because localization, the coin display and the tree
        /// build all write into the fields that binding fills. The tree is rebuilt on every enable,
        /// so it reflects talent changes made while the panel was hidden.
        /// </summary>
        private void OnEnable()
        {
            确保绑定();
            应用静态文本本地化();
            刷新家园币显示();
            构建天赋树();
            if (星空背景 != null) 星空背景.gameObject.SetActive(true);
            隐藏悬浮提示();
            if (详情面板 != null) 详情面板.SetActive(false);
        }
        /// <summary>
        /// Runs the breathing and glow animation each frame; it returns immediately when animation
        /// is off or no nodes exist.
        /// </summary>
        private void Update()
        {
            更新节点与连线动效();
        }

        /// <summary>
        /// Puts default placeholder texts into the detail and tooltip labels. It also writes into
        /// the three node templates, whose labels each clone copies until 创建节点 overwrites them with
        /// the talent name.
        /// </summary>
        private void 应用静态文本本地化()
        {
            TextMeshProUGUI title = transform.Find("标题")?.GetComponent<TextMeshProUGUI>();
            if (title != null) title.text = 家园本地化.移除Emoji(家园本地化.取("家园新版_捕鱼天赋标题"));
            if (详情名称 != null) 详情名称.text = 家园本地化.取("家园新版_天赋默认名称");
            if (详情描述 != null) 详情描述.text = 家园本地化.取("家园新版_天赋默认描述");
            if (详情价格 != null) 详情价格.text = 家园本地化.取("家园新版_天赋默认价格");
            if (详情状态 != null) 详情状态.text = 家园本地化.取("家园新版_天赋默认状态");
            if (悬浮名称 != null) 悬浮名称.text = 家园本地化.取("家园新版_天赋默认名称");
            if (悬浮描述 != null) 悬浮描述.text = 家园本地化.取("家园新版_天赋默认描述");
            if (悬浮价格 != null) 悬浮价格.text = 家园本地化.取("家园新版_天赋默认价格");
            if (悬浮状态 != null) 悬浮状态.text = 家园本地化.取("家园新版_天赋默认状态");
            设置模板节点文本(小型节点预制体, "");
            设置模板节点文本(显著节点预制体, "");
            设置模板节点文本(基石节点预制体, "");
        }

        /// <summary>
        /// Changes the template object itself, so the new text appears in every node instantiated
        /// from it afterwards.
        /// </summary>
        private static void 设置模板节点文本(GameObject nodePrefab, string key)
        {
            if (nodePrefab == null) return;
            TextMeshProUGUI label = nodePrefab.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null) label.text = 家园本地化.取(key);
        }

        /// <summary>
        /// Hides the tooltip whenever the panel is disabled.
        /// </summary>
        private void OnDisable()
        {
            隐藏悬浮提示();
        }

        /// <summary>
        /// Full rebuild: destroys all nodes and links, recreates them from 家园管理器's talent configs,
        /// colours them, and resets pan and zoom. If the manager is missing, the panel is left
        /// empty after 清空.
        /// </summary>
        public void 构建天赋树()
        {
            清空();
            家园管理器 mgr = 家园管理器.Instance;
            if (mgr == null) return;

            // 自定义/进化类天赋配置不再启用“正式版分支锁定”。
            // 保留 2/3 规则代码，避免业务口径回退。
            关闭正式版分支锁定();
            重建正式版锁定首节点(mgr.天赋配置列表);

            // Auto-layout positions win. A config the layout never reaches falls back to its
            // configured 节点位置.
            Dictionary<string, Vector2> computedPositions = 计算自动布局(mgr.天赋配置列表);

            捕鱼管理器 fishMgr = 捕鱼管理器.Instance;
            foreach (捕鱼天赋配置 cfg in mgr.天赋配置列表)
            {
                Vector2 pos = computedPositions.ContainsKey(cfg.ID) ? computedPositions[cfg.ID] : cfg.节点位置;
                bool unlocked = fishMgr != null
                    ? fishMgr.获取天赋等级(cfg.ID) > 0
                    : mgr.存档数据.捕鱼数据.已解锁天赋.Contains(cfg.ID);
                创建节点(cfg, unlocked, pos);
            }

            // Links are created only after every node exists, because 创建连线 reads both endpoint
            // positions. A prerequisite ID with no node produces no line.
            foreach (捕鱼天赋配置 cfg in mgr.天赋配置列表)
            {
                if (cfg.前置天赋 == null) continue;
                foreach (string p in cfg.前置天赋)
                {
                    if (!string.IsNullOrEmpty(p)) 创建连线(p, cfg.ID);
                }
            }

            // Colours come from live talent state after creation. The view is reset last, so a
            // rebuild always starts centred at scale 1.
            刷新所有状态();

            if (详情面板 != null) 详情面板.SetActive(false);

            居中并重置();
        }

        /// <summary>
        /// Besides switching the flag off, this clears both the runtime set and the Inspector list
        /// of branch head IDs.
        /// </summary>
        private void 关闭正式版分支锁定()
        {
            启用正式版分支锁定 = false;
            _正式版锁定首节点.Clear();
            if (正式版分支首节点ID列表 != null) 正式版分支首节点ID列表.Clear();
        }

        /// <summary>
        /// Candidate sources in order: the explicit ID list, which is seeded with four fixed IDs
        /// when empty, and then the automatic two-thirds rule over the root's direct children. It
        /// returns at once unless the lock is enabled and configs exist.
        /// </summary>
        private void 重建正式版锁定首节点(List<捕鱼天赋配置> configs)
        {
            _正式版锁定首节点.Clear();
            if (!启用正式版分支锁定 || configs == null || configs.Count == 0) return;
            if (正式版分支首节点ID列表 == null) 正式版分支首节点ID列表 = new List<string>();
            if (正式版分支首节点ID列表.Count == 0)
            {
                // 固定的正式版分支首节点（第一层复合节点）
                正式版分支首节点ID列表.Add("M00");
                正式版分支首节点ID列表.Add("R00");
                正式版分支首节点ID列表.Add("S00");
                正式版分支首节点ID列表.Add("W00");
            }

            if (正式版分支首节点ID列表 != null && 正式版分支首节点ID列表.Count > 0)
            {
                for (int i = 0; i < 正式版分支首节点ID列表.Count; i++)
                {
                    string id = 正式版分支首节点ID列表[i];
                    if (string.IsNullOrWhiteSpace(id)) continue;
                    _正式版锁定首节点.Add(id.Trim());
                }
                // Any non-blank explicit ID ends the method here. The automatic rule runs only
                // when the list held nothing but blank entries.
                if (_正式版锁定首节点.Count > 0) return;
            }

            // Collects every config listing the detected root among its prerequisites; these form
            // the first layer.
            string rootId = 自动识别根节点ID(configs);
            if (string.IsNullOrEmpty(rootId)) return;

            List<string> firstLayerIds = new List<string>();
            foreach (捕鱼天赋配置 cfg in configs)
            {
                if (cfg == null || string.IsNullOrEmpty(cfg.ID) || cfg.前置天赋 == null) continue;
                for (int i = 0; i < cfg.前置天赋.Length; i++)
                {
                    if (string.Equals(cfg.前置天赋[i], rootId, System.StringComparison.Ordinal))
                    {
                        firstLayerIds.Add(cfg.ID);
                        break;
                    }
                }
            }

            // Worked example: with 4 first-layer IDs, floor(4 × 2/3) = 2 are locked. After ordinal
            // sorting, those are the last two (indexes 2 and 3). With 2 IDs, one is locked. With
            // one or none, nothing is locked, and the clamp to Count − 1 always leaves at least
            // one branch open.
            if (firstLayerIds.Count <= 1) return;
            firstLayerIds.Sort(System.StringComparer.Ordinal);
            int lockedCount = Mathf.Clamp(Mathf.FloorToInt(firstLayerIds.Count * (2f / 3f)), 0, firstLayerIds.Count - 1);
            int startIndex = firstLayerIds.Count - lockedCount;
            for (int i = startIndex; i < firstLayerIds.Count; i++)
            {
                _正式版锁定首节点.Add(firstLayerIds[i]);
            }
        }

        /// <summary>
        /// Root detection in order: a config whose ID is exactly "C00"; otherwise the first config
        /// with no non-empty prerequisite; otherwise the ID most often listed as a prerequisite. It
        /// returns null for a null or empty list.
        /// </summary>
        private static string 自动识别根节点ID(List<捕鱼天赋配置> configs)
        {
            if (configs == null || configs.Count == 0) return null;
            for (int i = 0; i < configs.Count; i++)
            {
                捕鱼天赋配置 cfg = configs[i];
                if (cfg != null && string.Equals(cfg.ID, "C00", System.StringComparison.Ordinal))
                {
                    return cfg.ID;
                }
            }

            for (int i = 0; i < configs.Count; i++)
            {
                捕鱼天赋配置 cfg = configs[i];
                if (cfg == null || string.IsNullOrEmpty(cfg.ID)) continue;
                if (cfg.前置天赋 == null || cfg.前置天赋.Length == 0) return cfg.ID;

                bool hasPrereq = false;
                for (int j = 0; j < cfg.前置天赋.Length; j++)
                {
                    if (!string.IsNullOrEmpty(cfg.前置天赋[j])) { hasPrereq = true; break; }
                }
                if (!hasPrereq) return cfg.ID;
            }

            // Reached only when every config has a non-empty prerequisite. Counts how often each
            // ID appears as one; a strict greater-than keeps the first entry reached in
            // enumeration order when counts tie.
            Dictionary<string, int> refCountMap = new Dictionary<string, int>(System.StringComparer.Ordinal);
            for (int i = 0; i < configs.Count; i++)
            {
                捕鱼天赋配置 cfg = configs[i];
                if (cfg == null || cfg.前置天赋 == null) continue;
                for (int j = 0; j < cfg.前置天赋.Length; j++)
                {
                    string pre = cfg.前置天赋[j];
                    if (string.IsNullOrEmpty(pre)) continue;
                    if (!refCountMap.ContainsKey(pre)) refCountMap[pre] = 0;
                    refCountMap[pre]++;
                }
            }

            string best = null;
            int bestCount = -1;
            foreach (KeyValuePair<string, int> kv in refCountMap)
            {
                if (kv.Value > bestCount)
                {
                    best = kv.Key;
                    bestCount = kv.Value;
                }
            }
            // When no prerequisite IDs exist at all, it falls back to the first config's ID, or
            // null if that entry is null.
            return string.IsNullOrEmpty(best) ? configs[0]?.ID : best;
        }

        private bool 是正式版锁定首节点(string 天赋ID)
        {
            return false;
        }

        private string 正式版解锁文本()
        {
            return 家园本地化.取("测试_解锁");
        }

        private string 正式版解锁短文本()
        {
            return 家园本地化.取("测试_解锁");
        }

        /// <summary>
        /// One-time tooltip label setup: auto-sizing with word wrap for all four labels. Name and
        /// description overflow with an ellipsis, price and status are cut off. 应用悬浮提示语言排版 later
        /// overrides the maximum sizes.
        /// </summary>
        private void 配置悬浮文本排版()
        {
            if (悬浮名称 != null)
            {
                悬浮名称.enableAutoSizing = true;
                悬浮名称.fontSizeMin = 14f;
                悬浮名称.fontSizeMax = 24f;
                悬浮名称.enableWordWrapping = true;
                悬浮名称.overflowMode = TextOverflowModes.Ellipsis;
            }
            if (悬浮描述 != null)
            {
                悬浮描述.enableAutoSizing = true;
                悬浮描述.fontSizeMin = 12f;
                悬浮描述.fontSizeMax = 20f;
                悬浮描述.enableWordWrapping = true;
                悬浮描述.overflowMode = TextOverflowModes.Ellipsis;
            }
            if (悬浮价格 != null)
            {
                悬浮价格.enableAutoSizing = true;
                悬浮价格.fontSizeMin = 10f;
                悬浮价格.fontSizeMax = 18f;
                悬浮价格.enableWordWrapping = true;
                悬浮价格.overflowMode = TextOverflowModes.Truncate;
            }
            if (悬浮状态 != null)
            {
                悬浮状态.enableAutoSizing = true;
                悬浮状态.fontSizeMin = 10f;
                悬浮状态.fontSizeMax = 17f;
                悬浮状态.enableWordWrapping = true;
                悬浮状态.overflowMode = TextOverflowModes.Truncate;
            }
        }

        /// <summary>
        /// Matches by substring, ignoring case, on I2's current language name; a null or empty name
        /// counts as neither language.
        /// </summary>
        private static bool 当前是日文或韩文()
        {
            string lang = LocalizationManager.CurrentLanguage;
            if (string.IsNullOrEmpty(lang)) return false;
            return lang.IndexOf("Japanese", System.StringComparison.OrdinalIgnoreCase) >= 0
                || lang.IndexOf("Korean", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Runs on every tooltip show, so a language switch takes effect on the next hover.
        /// Japanese and Korean get smaller maximum sizes and tighter line spacing. Resetting
        /// fontSizeMax here also undoes any shrinking 压缩文本以适配 did for the previous tooltip.
        /// </summary>
        private void 应用悬浮提示语言排版()
        {
            bool dense = 当前是日文或韩文();
            float lineSpacing = dense ? -10f : -6f;
            float paragraphSpacing = dense ? 4f : 6f;

            if (悬浮名称 != null)
            {
                悬浮名称.fontSizeMax = dense ? 20f : 24f;
                悬浮名称.lineSpacing = lineSpacing;
                悬浮名称.paragraphSpacing = paragraphSpacing;
            }
            if (悬浮描述 != null)
            {
                悬浮描述.fontSizeMax = dense ? 16f : 20f;
                悬浮描述.lineSpacing = lineSpacing;
                悬浮描述.paragraphSpacing = paragraphSpacing;
            }
            if (悬浮价格 != null)
            {
                悬浮价格.fontSizeMax = dense ? 14f : 18f;
                悬浮价格.lineSpacing = lineSpacing;
                悬浮价格.paragraphSpacing = paragraphSpacing;
            }
            if (悬浮状态 != null)
            {
                悬浮状态.fontSizeMax = dense ? 13f : 17f;
                悬浮状态.lineSpacing = lineSpacing;
                悬浮状态.paragraphSpacing = paragraphSpacing;
            }
        }

        /// <summary>
        /// Lowers fontSizeMax in 0.8 steps until the wrapped text fits the label height, for at
        /// most 8 rounds. Starting at 24 it can go no lower than 17.6, and never below fontSizeMin.
        /// </summary>
        private void 压缩文本以适配(TextMeshProUGUI tmp)
        {
            if (tmp == null) return;
            if (!tmp.enableAutoSizing) return;

            Rect rect = tmp.rectTransform.rect;
            // Skips labels that have no real size yet, such as before the first layout pass, where
            // measuring would shrink the text for nothing.
            if (rect.width <= 1f || rect.height <= 1f) return;

            for (int i = 0; i < 8; i++)
            {
                // Measures with the label width fixed and a height of 10000 so only the wrapped
                // height is tested; half a unit of slack avoids shrinking over rounding.
                Vector2 preferred = tmp.GetPreferredValues(tmp.text, rect.width, 10000f);
                if (preferred.y <= rect.height + 0.5f) return;

                float nextMax = Mathf.Max(tmp.fontSizeMin, tmp.fontSizeMax - 0.8f);
                // Stops once the maximum has reached the minimum, because further rounds could not
                // change anything.
                if (Mathf.Approximately(nextMax, tmp.fontSizeMax)) return;
                tmp.fontSizeMax = nextMax;
                tmp.ForceMeshUpdate();
            }
        }

        /// <summary>
        /// Assigns radial positions from the talent graph: a root at the origin, its children on a
        /// 320-unit ring, and each deeper tier 256 units further out. Returns an empty map for null
        /// or empty input.
        /// </summary>
        private Dictionary<string, Vector2> 计算自动布局(List<捕鱼天赋配置> configs)
        {
            Dictionary<string, Vector2> posDict = new Dictionary<string, Vector2>();
            if (configs == null || configs.Count == 0) return posDict;

            Dictionary<string, List<string>> adj = new Dictionary<string, List<string>>();
            List<string> roots = new List<string>();

            foreach (捕鱼天赋配置 cfg in configs)
            {
                // A config counts as a root when it has no prerequisite array, an empty array, or
                // the ID "C00". adj maps each prerequisite to its children without duplicates.
                if (cfg.前置天赋 == null || cfg.前置天赋.Length == 0 || cfg.ID == "C00")
                {
                    if (!roots.Contains(cfg.ID)) roots.Add(cfg.ID);
                }

                if (cfg.前置天赋 != null)
                {
                    foreach (string preId in cfg.前置天赋)
                    {
                        if (string.IsNullOrEmpty(preId)) continue;
                        if (!adj.ContainsKey(preId)) adj[preId] = new List<string>();
                        if (!adj[preId].Contains(cfg.ID)) adj[preId].Add(cfg.ID);
                    }
                }
            }

            float rBase = 320f;
            float tSpacing = 256f;

            if (roots.Count > 0)
            {
                // Only one root is laid out radially, "C00" if present, otherwise the first root
                // found.
                string rId = roots.Contains("C00") ? "C00" : roots[0];
                posDict[rId] = Vector2.zero;

                if (adj.ContainsKey(rId))
                {
                    List<string> ch = adj[rId];
                    for (int i = 0; i < ch.Count; i++)
                    {
                        // Worked example: 4 children of the root sit at 0°, 90°, 180° and 270°.
                        // Each gets a 76.5° wedge (90° × 0.85), leaving gaps between neighbouring
                        // branches.
                        float ic = 360f / ch.Count * i;
                        递归布局分支(ch[i], 1, ic, 360f / ch.Count * 0.85f, adj, posDict, rBase, tSpacing);
                    }
                }

                foreach (string rr in roots)
                {
                    // Any other root is placed at (0,400); several such roots share that same
                    // point.
                    if (!posDict.ContainsKey(rr)) posDict[rr] = new Vector2(0f, 400f);
                }
            }
            return posDict;
        }

        /// <summary>
        /// Places a node on the ring for its tier at the given angle, then splits its wedge evenly
        /// among children not yet placed.
        /// </summary>
        private void 递归布局分支(string id, int tier, float centerAngle, float angleRange, Dictionary<string, List<string>> adj, Dictionary<string, Vector2> result, float rBase, float tSpacing)
        {
            // The first visit wins. A node reachable through several prerequisites keeps its first
            // position, and cycles in the graph end here instead of recursing forever.
            if (result.ContainsKey(id)) return;
            float r = rBase + (tier - 1) * tSpacing;
            float rad = centerAngle * Mathf.Deg2Rad;
            result[id] = new Vector2(Mathf.Cos(rad) * r, Mathf.Sin(rad) * r);

            if (!adj.ContainsKey(id)) return;
            List<string> children = adj[id];
            List<string> validChildren = new List<string>();
            foreach (string ch in children) { if (!result.ContainsKey(ch)) validChildren.Add(ch); }
            int n = validChildren.Count;
            if (n == 0) return;

            for (int i = 0; i < n; i++)
            {
                float sl = angleRange / n;
                // Worked example: a node at 90° with a 76.5° wedge and two children gives slices
                // of 38.25°. The children go to 90 − 38.25 + 19.125 = 70.875° and 109.125°.
                float startA = centerAngle - angleRange / 2f + sl * (i + 0.5f);
                递归布局分支(validChildren[i], tier + 1, startA, sl, adj, result, rBase, tSpacing);
            }
        }

        /// <summary>
        /// Instantiates one node, stores it in the lookups, and wires clicks and hover through
        /// closures that capture the talent ID.
        /// </summary>
        private void 创建节点(捕鱼天赋配置 cfg, bool 已解锁, Vector2 pos)
        {
            // 显著 and 基石 nodes use their own template when one is set; every other type, or a
            // missing template, uses the small one.
            GameObject nodePrefab = cfg.节点类型 == 天赋节点类型.显著 ? (显著节点预制体 ?? 小型节点预制体)
                : (cfg.节点类型 == 天赋节点类型.基石 ? (基石节点预制体 ?? 小型节点预制体) : 小型节点预制体);

            if (nodePrefab == null || 节点容器 == null) return;

            GameObject node = Instantiate(nodePrefab, 节点容器);
            node.name = cfg.ID;
            // Clones are activated explicitly, because the templates are scene objects that may be
            // inactive.
            node.SetActive(true);

            RectTransform rect = node.GetComponent<RectTransform>();
            rect.anchoredPosition = pos;
            if (!使用模板原始样式) rect.localScale = new Vector3(节点统一缩放, 节点统一缩放, 1f);
            // Recorded after any uniform scaling, so the animation breathes around the final size.
            _节点基础缩放字典[cfg.ID] = rect.localScale;

            TextMeshProUGUI txt = node.GetComponentInChildren<TextMeshProUGUI>();
            if (txt != null)
            {
                string display = 家园本地化.天赋名称(cfg);
                // Falls back to the raw ID when the localized name is empty.
                txt.text = 插入可换行标记(string.IsNullOrEmpty(display) ? cfg.ID : display);
                配置节点文本样式(txt, rect);
                _节点文本字典[cfg.ID] = txt;
            }

            // Reuses a Button from the template if one exists. The ID is copied into a local so
            // each listener keeps its own node's ID.
            Button btn = node.GetComponent<Button>() ?? node.AddComponent<Button>();
            string id = cfg.ID;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => 左键点击节点(id));

            // An EventTrigger handles every pointer event type, so drag and scroll over a node
            // would otherwise stop at the node. Forwarding them to this panel's handlers keeps pan
            // and zoom working there.
            EventTrigger trigger = node.GetComponent<EventTrigger>() ?? node.AddComponent<EventTrigger>();
            trigger.triggers.Clear();
            EventTrigger.Entry e1 = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            e1.callback.AddListener((_) => 显示悬浮提示(id));
            trigger.triggers.Add(e1);
            EventTrigger.Entry e2 = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            e2.callback.AddListener((_) => 隐藏悬浮提示());
            trigger.triggers.Add(e2);
            EventTrigger.Entry e3 = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            e3.callback.AddListener((data) =>
            {
                // Button.onClick reacts only to the left button; right clicks are caught here and
                // sent to the refund path.
                if (((PointerEventData)data).button == PointerEventData.InputButton.Right)
                {
                    右键点击节点(id);
                }
            });
            trigger.triggers.Add(e3);
            EventTrigger.Entry e4 = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag };
            e4.callback.AddListener((data) => OnBeginDrag((PointerEventData)data));
            trigger.triggers.Add(e4);
            EventTrigger.Entry e5 = new EventTrigger.Entry { eventID = EventTriggerType.Drag };
            e5.callback.AddListener((data) => OnDrag((PointerEventData)data));
            trigger.triggers.Add(e5);
            EventTrigger.Entry e6 = new EventTrigger.Entry { eventID = EventTriggerType.Scroll };
            e6.callback.AddListener((data) => OnScroll((PointerEventData)data));
            trigger.triggers.Add(e6);

            Image img = node.GetComponent<Image>();

            _节点字典[cfg.ID] = node;
            if (img != null) _节点图片字典[cfg.ID] = img;
            _节点正式版标记字典[cfg.ID] = null;
        }
        private static bool 是泰文组合符(char c)
        {
            // U+0E31（前置组合符）+ U+0E34~U+0E3A（上下组合符）+ U+0E47~U+0E4E（声调/装饰组合符）
            return c == 0x0E31  // mai han-akat
                || (c >= 0x0E34 && c <= 0x0E3A)
                || (c >= 0x0E47 && c <= 0x0E4E);
        }

        /// <summary>
        /// Lets long unspaced names wrap by inserting a zero-width space between characters.
        /// Strings of six characters or fewer are returned unchanged. For example, a seven-letter
        /// Latin word comes back with six inserted separators.
        /// </summary>
        private static string 插入可换行标记(string s)
        {
            if (string.IsNullOrEmpty(s) || s.Length <= 6) return s;
            // 已有空格或 ZWSP 则不处理
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == ' ' || ch == '\n' || ch == '\u200B') return s;
                // CJK/日文/韩文 已自带换行机会
                if ((ch >= 0x4E00 && ch <= 0x9FFF) || (ch >= 0x3040 && ch <= 0x30FF) || (ch >= 0xAC00 && ch <= 0xD7AF))
                    return s;
            }
            // 拼音等连续字母，每个位置之间插入 ZWSP（跳过泰文组合符，避免渲染断裂）
            int idx = 0;
            // Sized for the worst case of n characters plus n − 1 separators.
            char[] buf = new char[s.Length * 2];
            for (int i = 0; i < s.Length; i++)
            {
                buf[idx++] = s[i];
                if (i < s.Length - 1 && !是泰文组合符(s[i + 1]))
                    buf[idx++] = '\u200B';
            }
            return new string(buf, 0, idx);
        }

        /// <summary>
        /// Centres the label box inside the node, sizes it from the node's shorter side, and picks
        /// the largest font size that fits in two lines.
        /// </summary>
        private void 配置节点文本样式(TextMeshProUGUI txt, RectTransform 节点Rect)
        {
            if (txt == null) return;
            float nodeSide = 96f;
            // Worked example: a 100×80 node gives side 80, and with the default ratios a 70.4×62.4
            // label box. Sides under 24 are raised to 24, and a missing rect uses 96.
            if (节点Rect != null)
                nodeSide = Mathf.Max(24f, Mathf.Min(节点Rect.rect.width, 节点Rect.rect.height));

            RectTransform textRect = txt.rectTransform;
            textRect.anchorMin = new Vector2(0.5f, 0.5f);
            textRect.anchorMax = new Vector2(0.5f, 0.5f);
            textRect.pivot = new Vector2(0.5f, 0.5f);
            textRect.anchoredPosition = 文本锚点偏移;
            textRect.sizeDelta = new Vector2(nodeSide * 文本宽度占节点比例, nodeSide * 文本高度占节点比例);

            txt.alignment = TextAlignmentOptions.Center;
            txt.enableAutoSizing = true;
            txt.fontSizeMin = Mathf.Max(11f, 文本最小字号);
            txt.fontSizeMax = Mathf.Max(txt.fontSizeMin, 文本最大字号);
            txt.enableWordWrapping = true;
            txt.textWrappingMode = TextWrappingModes.Normal;
            txt.overflowMode = TextOverflowModes.Ellipsis;
            txt.maxVisibleLines = 2;
            txt.lineSpacing = -6f;

            // Steps the maximum size down by 0.75, for at most 20 tries, until the preferred size
            // fits the box. Going from 24 to the floor of 12 would take 16 steps, and the floor
            // itself is used when reached.
            float bestSize = txt.fontSizeMax;
            for (int i = 0; i < 20; i++)
            {
                txt.fontSizeMax = bestSize;
                Vector2 preferred = txt.GetPreferredValues(txt.text, textRect.rect.width, textRect.rect.height);
                if (preferred.x <= textRect.rect.width && preferred.y <= textRect.rect.height) break;
                bestSize -= 0.75f;
                if (bestSize <= txt.fontSizeMin)
                {
                    bestSize = txt.fontSizeMin;
                    break;
                }
            }
            txt.fontSizeMax = bestSize;
        }

        private GameObject 创建正式版角标(Transform parent)
        {
            return null;
        }

        /// <summary>
        /// Draws a link as two rotated rectangles centred between the two nodes. Example: nodes at
        /// (0,0) and (0,320) give centre (0,160), length 320 and an angle of 90°.
        /// </summary>
        private void 创建连线(string 起点ID, string 终点ID)
        {
            if (连线容器 == null || !_节点字典.ContainsKey(起点ID) || !_节点字典.ContainsKey(终点ID)) return;
            Vector2 p1 = _节点字典[起点ID].GetComponent<RectTransform>().anchoredPosition;
            Vector2 p2 = _节点字典[终点ID].GetComponent<RectTransform>().anchoredPosition;
            Vector2 mid = (p1 + p2) / 2f;
            float dist = Vector2.Distance(p1, p2);
            float ang = Mathf.Atan2(p2.y - p1.y, p2.x - p1.x) * Mathf.Rad2Deg;

            // The 12-unit glow is parented before the 4-unit core, so the core renders on top of
            // it as the later sibling.
            GameObject glowGo = new GameObject("Glow", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            glowGo.transform.SetParent(连线容器, false);
            RectTransform glowRect = glowGo.GetComponent<RectTransform>();
            glowRect.anchoredPosition = mid;
            glowRect.sizeDelta = new Vector2(dist, 12);
            glowRect.localRotation = Quaternion.Euler(0, 0, ang);
            Image glow = glowGo.GetComponent<Image>();
            glow.color = 锁定线光晶;

            GameObject coreGo = new GameObject("Core", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            coreGo.transform.SetParent(连线容器, false);
            RectTransform coreRect = coreGo.GetComponent<RectTransform>();
            coreRect.anchoredPosition = mid;
            coreRect.sizeDelta = new Vector2(dist, 4);
            coreRect.localRotation = Quaternion.Euler(0, 0, ang);

            Image core = coreGo.GetComponent<Image>();
            core.color = 锁定线颜色;

            // Both images are kept so 刷新所有状态 can recolour them and 清空 can destroy them.
            _连线列表.Add(new 连线数据 { 起点ID = 起点ID, 终点ID = 终点ID, 核心线 = core, 光晶线 = glow });
        }

        /// <summary>
        /// Recolours every node and link from current talent levels, then refreshes the coin text.
        /// It is called after each unlock or refund, so those changes show at once.
        /// </summary>
        public void 刷新所有状态()
        {
            家园管理器 mgr = 家园管理器.Instance;
            if (mgr == null) return;
            捕鱼管理器 fishMgr = 捕鱼管理器.Instance;

            foreach (捕鱼天赋配置 cfg in mgr.天赋配置列表)
            {
                if (!_节点图片字典.ContainsKey(cfg.ID)) continue;

                Image img = _节点图片字典[cfg.ID];
                int level = fishMgr != null
                    ? fishMgr.获取天赋等级(cfg.ID)
                    : (mgr.存档数据.捕鱼数据.已解锁天赋.Contains(cfg.ID) ? 1 : 0);
                int maxLevel = fishMgr != null
                    ? fishMgr.获取天赋最大等级(cfg.ID)
                    : 1;
                bool isUnlocked = level > 0;
                // A max level of zero or less never counts as maxed.
                bool isMax = maxLevel > 0 && level >= maxLevel;
                bool isRelease = 是正式版锁定首节点(cfg.ID);
                bool canUnlock = !isRelease && fishMgr != null && fishMgr.天赋是否可解锁(cfg.ID);

                if (_节点正式版标记字典.TryGetValue(cfg.ID, out GameObject badge) && badge != null)
                    badge.SetActive(isRelease && !isUnlocked);

                if (isRelease)
                {
                    Color c = 锁定颜色;
                    c.a = Mathf.Clamp01(正式版锁定节点透明度);
                    img.color = c;
                }
                else
                {
                    // Node colour priority: unlocked, then unlockable, then locked.
                    img.color = isUnlocked ? 已解锁颜色 : (canUnlock ? 可解锁颜色 : 锁定颜色);
                }

                Image outline = _节点字典[cfg.ID].transform.Find("外圈")?.GetComponent<Image>();
                if (outline != null)
                {
                    // Unlocked outlines get the shared border material, created only if the shader
                    // can be found. Otherwise the cache stays null and the outline keeps the
                    // default UI material.
                    if (isUnlocked)
                    {
                        // 节点动效：给已解锁的节点外圈使用边框材质
                        if (_天赋节点边框材质缓存 == null || _天赋节点边框材质缓存.shader == null)
                        {
                            Shader sh = Shader.Find("UI/TalentNodeBorder");
                            if (sh != null) _天赋节点边框材质缓存 = new Material(sh);
                        }
                        outline.material = _天赋节点边框材质缓存;
                    }
                    else
                    {
                        outline.material = null;
                    }

                    // Outline tint priority: maxed, unlocked, unlockable, then locked. The locked
                    // case uses a fainter alpha for release-locked nodes.
                    outline.color = isMax ? new Color(1f, 0.78f, 0.15f, 0.76f)
                        : (isUnlocked ? new Color(1f, 0.9f, 0.2f, 0.6f)
                            : (canUnlock ? new Color(0.6f, 0.9f, 1f, 0.4f)
                                : (isRelease ? new Color(0.3f, 0.3f, 0.35f, 0.12f) : new Color(0.3f, 0.3f, 0.35f, 0.2f))));
                }
            }

            foreach (连线数据 line in _连线列表)
            {
                bool u1 = fishMgr != null ? fishMgr.获取天赋等级(line.起点ID) > 0 : mgr.存档数据.捕鱼数据.已解锁天赋.Contains(line.起点ID);
                bool u2 = fishMgr != null ? fishMgr.获取天赋等级(line.终点ID) > 0 : mgr.存档数据.捕鱼数据.已解锁天赋.Contains(line.终点ID);
                bool both = u1 && u2;
                bool any = u1 || u2;
                // Worked example: a link whose prerequisite is unlocked but whose target is not
                // gets a colour halfway between the locked and unlocked line colours.
                Color cCore = both ? 已解锁线颜色 : (any ? Color.Lerp(锁定线颜色, 已解锁线颜色, 0.5f) : 锁定线颜色);
                Color cGlow = both ? 已解锁线光晶 : (any ? Color.Lerp(锁定线光晶, 已解锁线光晶, 0.5f) : 锁定线光晶);
                line.核心线.color = cCore;
                line.光晶线.color = cGlow;
            }

            刷新家园币显示();
        }

        /// <summary>
        /// Shows 0 when the manager or its save data is missing.
        /// </summary>
        private void 刷新家园币显示()
        {
            if (家园币文本 == null) return;
            long homeCoin = 家园管理器.Instance?.存档数据?.家园币 ?? 0L;
            家园币文本.text = $" {家园本地化.取("家园新版_家园币")}：<color=#FFD873>{家园工具.格式化数字(homeCoin)}</color>";
        }

        /// <summary>
        /// Stores the selection even when no config matches the ID; it shows details through the
        /// tooltip and keeps the detail panel hidden.
        /// </summary>
        private void 选中节点(string id)
        {
            _选中天赋ID = id;

            家园管理器 mgr = 家园管理器.Instance;
            if (mgr == null) return;
            捕鱼天赋配置 cfg = mgr.天赋配置列表.Find(x => x.ID == id);
            if (cfg == null) return;

            if (详情面板 != null) 详情面板.SetActive(false);
            显示悬浮提示(id);
        }

        /// <summary>
        /// A left click tries to learn the talent when the manager allows it. On success it
        /// recolours the tree and refreshes the tooltip; otherwise, or when there is no manager, it
        /// only selects the node.
        /// </summary>
        private void 左键点击节点(string id)
        {
            if (string.IsNullOrEmpty(id)) return;

            if (是正式版锁定首节点(id))
            {
                选中节点(id);
                return;
            }

            捕鱼管理器 fishMgr = 捕鱼管理器.Instance;
            if (fishMgr != null && fishMgr.天赋是否可解锁(id))
            {
                bool ok = fishMgr.解锁天赋(id);
                if (ok)
                {
                    刷新所有状态();
                    显示悬浮提示(id);
                    return;
                }
            }

            选中节点(id);
        }

        /// <summary>
        /// A right click asks the manager to refund. If it refuses, or no manager exists, nothing
        /// changes.
        /// </summary>
        private void 右键点击节点(string id)
        {
            if (string.IsNullOrEmpty(id)) return;
            捕鱼管理器 fishMgr = 捕鱼管理器.Instance;
            if (fishMgr == null) return;
            if (!fishMgr.退回天赋(id)) return;

            刷新所有状态();
            显示悬浮提示(id);
        }

        /// <summary>
        /// Handler for the detail panel's unlock button; it acts on the stored selection.
        /// </summary>
        private void 解锁选中天赋()
        {
            if (string.IsNullOrEmpty(_选中天赋ID)) return;
            捕鱼管理器 fishMgr = 捕鱼管理器.Instance;
            if (fishMgr == null) return;
            if (是正式版锁定首节点(_选中天赋ID)) return;

            bool ok = fishMgr.解锁天赋(_选中天赋ID);
            if (ok)
            {
                刷新所有状态();
                选中节点(_选中天赋ID);
            }
        }

        /// <summary>
        /// Puts the content back at scale 1 and the origin, undoing any user pan and zoom.
        /// </summary>
        public void 居中并重置()
        {
            if (滚动视图 == null || 滚动视图.content == null) return;

            Canvas.ForceUpdateCanvases();
            滚动视图.content.localScale = Vector3.one;
            滚动视图.content.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Fills and shows the tooltip for one talent. The ID is stored before any check, so the
        /// tooltip unlock path has a target even when the tooltip object is missing.
        /// </summary>
        private void 显示悬浮提示(string id)
        {
            _悬浮天赋ID = id;
            if (悬浮提示框 == null) return;

            家园管理器 mgr = 家园管理器.Instance;
            捕鱼天赋配置 cfg = mgr?.天赋配置列表.Find(x => x.ID == id);
            if (cfg == null) return;

            捕鱼管理器 fishMgr = 捕鱼管理器.Instance;
            int level = fishMgr != null
                ? fishMgr.获取天赋等级(id)
                : (mgr.存档数据.捕鱼数据.已解锁天赋.Contains(id) ? 1 : 0);
            int maxLevel = fishMgr != null
                ? fishMgr.获取天赋最大等级(id)
                : 1;
            bool unlocked = level > 0;
            bool isMax = maxLevel > 0 && level >= maxLevel;
            bool isRelease = 是正式版锁定首节点(id);
            bool canUnlock = !isRelease && fishMgr != null && fishMgr.天赋是否可解锁(id);

            应用悬浮提示语言排版();

            if (悬浮名称) 悬浮名称.text = $"<color=#2B1A0E>{家园本地化.天赋名称(cfg)}</color>";
            if (悬浮描述) 悬浮描述.text = $"<color=#3D2B1A>{家园本地化.天赋描述(cfg, level)}</color>";
            if (悬浮价格)
            {
                // Without a 捕鱼管理器 the price is the config's base 价格 and the maximum level is 1.
                int price = fishMgr != null ? fishMgr.获取天赋学习费用(id) : cfg.价格;
                // The denominator is at least 1, so a talent with no levels shows 0/1.
                string levelText = $"{家园本地化.取("背包_等级", "等级")}：{level}/{Mathf.Max(1, maxLevel)}";
                string priceText = isMax
                    ? $"{levelText}\n{家园本地化.格式("技能加点_等级上限提示", "已满级", maxLevel)}"
                    : $"{levelText}\n{家园本地化.格式("家园新版_费用", price)}";
                悬浮价格.text = $"<color=#6B3A0A>{priceText}</color>";
            }
            if (悬浮状态)
            {
                bool canRefund = unlocked && fishMgr != null && fishMgr.天赋是否可退回(id);
                // Fallback refund is half the base price, rounded down, but at least 1: a price of
                // 5 gives 2 and a price of 1 gives 1.
                int refund = fishMgr != null ? fishMgr.获取天赋退回金额(id) : Mathf.Max(1, cfg.价格 / 2);
                string stateText = unlocked ? (isMax ? 家园本地化.格式("技能加点_等级上限提示", "已满级", maxLevel) : 家园本地化.取("家园新版_状态已解锁"))
                    : (isRelease ? 正式版解锁短文本() : (canUnlock ? 家园本地化.取("家园新版_状态可解锁") : 家园本地化.取("家园新版_状态未解锁")));
                string stateColor = isMax ? "#8B6914" : (unlocked ? "#8B6914" : (canUnlock ? "#2E7D32" : "#5A4A3A"));
                // A learnable talent shows the left-click hint. Otherwise, a refundable one shows
                // the right-click hint with its refund amount.
                string hint = canUnlock ? $"\n<color=#2E7D32>{家园本地化.取("捕鱼_左键学习")}</color>" : (canRefund ? $"\n<color=#8B2500>{家园本地化.格式("捕鱼_右键退回", refund)}</color>" : "");
                悬浮状态.text = $"<color={stateColor}>{stateText}</color>{hint}";
            }
            // Shrinking runs after the texts are assigned, because it measures the actual content.
            if (悬浮名称) 压缩文本以适配(悬浮名称);
            if (悬浮描述) 压缩文本以适配(悬浮描述);
            if (悬浮价格) 压缩文本以适配(悬浮价格);
            if (悬浮状态) 压缩文本以适配(悬浮状态);

            // 悬浮框不使用解锁按钮，始终隐藏
            if (悬浮解锁按钮) 悬浮解锁按钮.gameObject.SetActive(false);

            悬浮提示框.gameObject.SetActive(true);
        }

        private void 隐藏悬浮提示()
        {
            if (悬浮提示框) 悬浮提示框.gameObject.SetActive(false);
        }

        /// <summary>
        /// Handler for the tooltip unlock button; it acts on the ID last shown in the tooltip.
        /// </summary>
        private void 解锁悬浮天赋()
        {
            if (string.IsNullOrEmpty(_悬浮天赋ID)) return;
            捕鱼管理器 fishMgr = 捕鱼管理器.Instance;
            if (fishMgr == null) return;
            if (是正式版锁定首节点(_悬浮天赋ID)) return;
            bool ok = fishMgr.解锁天赋(_悬浮天赋ID);
            if (ok)
            {
                刷新所有状态();
                显示悬浮提示(_悬浮天赋ID);
            }
        }

        /// <summary>
        /// Destroys every node and link object and empties all lookups; 构建天赋树 calls it first, so a
        /// rebuild never duplicates nodes.
        /// </summary>
        private void 清空()
        {
            foreach (GameObject n in _节点字典.Values) { if (n) Destroy(n); }
            _节点字典.Clear(); _节点图片字典.Clear(); _节点文本字典.Clear(); _节点基础缩放字典.Clear(); _节点正式版标记字典.Clear();
            foreach (连线数据 l in _连线列表)
            {
                if (l.核心线) Destroy(l.核心线.gameObject);
                if (l.光晶线) Destroy(l.光晶线.gameObject);
            }
            _连线列表.Clear();
        }

        private void 更新悬浮提示框位置()
        {
        }

        /// <summary>
        /// Unlike the colouring code, this reads unlocked state only from the saved unlocked-ID
        /// list, never from 捕鱼管理器 levels.
        /// </summary>
        private void 更新节点与连线动效()
        {
            if (!启用节点动效 || _节点字典.Count == 0) return;
            _动效时间 += Time.unscaledDeltaTime;

            List<string> unlocked = 家园管理器.Instance?.存档数据?.捕鱼数据?.已解锁天赋;

            // 节点呼吸：让节点逐个浮动，已解锁的幅度更大
            foreach (KeyValuePair<string, GameObject> kv in _节点字典)
            {
                GameObject node = kv.Value;
                if (node == null) continue;
                bool isUnlocked = unlocked?.Contains(kv.Key) ?? false;
                // Gives each node a fixed offset between 0 and 9.99 from its ID's hash, so nodes
                // breathe out of step with each other.
                float phase = Mathf.Abs(kv.Key.GetHashCode() % 1000) * 0.01f;
                float amp = isUnlocked ? 节点呼吸幅度 : 节点呼吸幅度 * 0.45f;
                // Worked example: with amplitude 0.035, an unlocked node swings between 0.965 and
                // 1.035 times its base scale.
                float scaleMul = 1f + Mathf.Sin((_动效时间 + phase) * 节点呼吸速度) * amp;
                Vector3 baseScale = _节点基础缩放字典.TryGetValue(kv.Key, out Vector3 baseScale0) ? baseScale0 : Vector3.one;
                node.transform.localScale = new Vector3(baseScale.x * scaleMul, baseScale.y * scaleMul, baseScale.z);
            }

            // 连线流光：只让光晶线带一点明暗流动
            float lineWave = 1f + Mathf.Sin(_动效时间 * 连线流光速度) * 连线流光幅度;
            // Each glow's alpha is rebuilt from its base alpha by state, not from its current
            // colour, so the wave never drifts.
            for (int i = 0; i < _连线列表.Count; i++)
            {
                Image glow = _连线列表[i].光晶线;
                if (glow == null) continue;

                bool both = unlocked != null && unlocked.Contains(_连线列表[i].起点ID) && unlocked.Contains(_连线列表[i].终点ID);
                bool any = unlocked != null && (unlocked.Contains(_连线列表[i].起点ID) || unlocked.Contains(_连线列表[i].终点ID));
                float baseA = both ? 已解锁线光晶.a : (any ? Color.Lerp(锁定线光晶, 已解锁线光晶, 0.5f).a : 锁定线光晶.a);
                Color c = glow.color;
                c.a = Mathf.Clamp01(baseA * lineWave);
                glow.color = c;
            }
        }

        private void 确保UI材质与动效(GameObject target)
        {
        }

        /// <summary>
        /// One drawn link: the two talent IDs it joins and its core and glow images.
        /// </summary>
        private struct 连线数据 { public string 起点ID; public string 终点ID; public Image 核心线; public Image 光晶线; }
    }
}
