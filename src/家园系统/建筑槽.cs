/*
 * Runs one home-base building slot in Unity UI. It holds the slot's state (uncleared, unbuilt or
 * built), its config, level, four resident seats and a production timer, and redraws the slot
 * through 刷新显示 whenever that state changes. Pointer handlers turn a short left-button press into
 * one debounced action that is handed to 家园管理器: clear the land, choose a building, or manage it.
 * Each frame Update starts or stops the buff ring effect, advances the timer only for built
 * production buildings with at least one resident, drives the progress bar, and pays out through
 * 家园工具 when the timer reaches the effective interval. Click boosts add to that same timer, and
 * 生成存档/从存档加载 write and restore the slot, with loading resolving the config before the view is
 * refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

namespace 家园系统
{
    // 新版建筑格子，UI结构参考旧版建筑项
    public class 建筑槽 : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Header("UI引用 - 匹配旧版建筑项结构")]
        public Image 根图片;               // 背景，未开垦=木牌，未修建=素色格子
        public GameObject 购买项;            // 未开垦时显示，包含价格
        public TextMeshProUGUI 价格文本;       // 解锁价格
        public TextMeshProUGUI 名称文本;       // 建筑名称
        public Image 建筑图标;               // 已修建时的图标
        public TextMeshProUGUI 等级文本;       // 建筑等级
        public TextMeshProUGUI 工作计时文本;    // 生产计时
        public GameObject 允许修建提示;       // 未修建时的操作提示
        public GameObject 锁定标记;          // 锁图标

        [Header("素材引用")]
        public Sprite 木牌贴图;              // 未开垦状态的木牌贴图
        public Sprite 未修建贴图;            // 未修建状态的素色格子贴图

        [Header("木牌对象（修建/未修建后隐藏）")]
        public GameObject 木牌;             // 木牌游戏对象

        [Header("允许建造提示（解锁后激活，循环动效）")]
        public GameObject 允许建造提示;      // 未修建时激活，循环缩放变色动效

        [Header("生产进度条")]
        public GameObject 进度条容器;        // 进度条容器
        public Image 进度条填充;             // 进度条填充Image
        public TextMeshProUGUI 进度条文本;    // 进度条上的时间文本
        [Header("等级描边效果（新版补齐）")]
        public string 描边Shader名称 = "UI/HomeBuildingGlow";
        /// <summary>
        /// Read by 获取等级描边颜色: level 1 or lower uses the first color, levels 2 to 4 use their own,
        /// and every level from 5 up shares the last one.
        /// </summary>
        public Color Lv1描边色 = new Color(0.55f, 0.82f, 1.0f, 1.0f);
        public Color Lv2描边色 = new Color(0.62f, 0.95f, 0.72f, 1.0f);
        public Color Lv3描边色 = new Color(1.0f, 0.88f, 0.46f, 1.0f);
        public Color Lv4描边色 = new Color(1.0f, 0.62f, 0.36f, 1.0f);
        public Color Lv5及以上描边色 = new Color(0.9f, 0.6f, 1.0f, 1.0f);

        // 等级描边状态
        private Material _描边材质实例;     // 持有引用，仅用于清理旧版创建的材质实例
        private Material _描边前材质;       // 记录替换前的原始材质，用于还原
        private Outline _描边Outline;       // 动态添加的标准 UI Outline 组件
        private Image _描边目标图像;        // 当前描边目标图像，退出时按引用还原（避免不同图像间串材）

        /// <summary>
        /// Used in the save record and in the fallback land price: 10000 + index × 5000.
        /// </summary>
        [HideInInspector] public int 槽位索引;
        [HideInInspector] public string 建筑ID;
        /// <summary>
        /// Starts at 1 on build and demolish and is incremented by 升级 without an upper bound; the
        /// level outline clamps it to 1..7.
        /// </summary>
        [HideInInspector] public int 等级 = 1;
        [HideInInspector] public 建筑状态枚举 当前状态;
        /// <summary>
        /// A seat is taken when its entry is non-empty; 获取入驻人数 counts those entries, and 修建/拆除
        /// replace the whole array with four empty seats.
        /// </summary>
        [HideInInspector] public string[] 入驻角色 = new string[4];
        /// <summary>
        /// Set to the current timestamp when a building is placed and again at each payout in
        /// Update.
        /// </summary>
        [HideInInspector] public double 上次产出时间戳;
        /// <summary>
        /// Written to the save as the scene's sibling index and restored by 恢复远征场景 from the info
        /// panel's expedition container.
        /// </summary>
        [HideInInspector] public 远征选择项 远征场景;

        private 建筑配置 _配置;
        /// <summary>
        /// Seconds of production accumulated toward the next payout; it grows by frame time in
        /// Update and by click boosts, and is reset to 0 at each payout.
        /// </summary>
        private float _产出计时;
        /// <summary>
        /// Derived from the config's interval in minutes × 60, so an interval of 5 gives 300
        /// seconds; it stays unchanged for non-production buildings.
        /// </summary>
        private float _产出CD; // 产出间隔，秒
        private int _上次显示剩余秒 = -1; // 进度条上次显示的剩余秒数，用于避免重复分解+赋值
        private string _缓存时间文本 = ""; // 当前秒对应的时间字符串缓存

        // 增益持续运转 - VFX相关字段
        private GameObject _运转特效容器;
        private Image _运转光圈底图;   // 底光圈
        private Image _运转光圈内环;    // 内光圈
        private Coroutine _运转特效协程;
        /// <summary>
        /// Last on/off decision of 刷新运转特效; the effect coroutine also loops only while this is true.
        /// </summary>
        private bool _运转特效激活;
        /// <summary>
        /// Static, so every slot shares one soft-circle sprite and one progress-bar sprite, each
        /// built the first time it is asked for.
        /// </summary>
        static Sprite _运转默认粒子Sprite;
        static Sprite _进度条默认Sprite;
        /// <summary>
        /// Set on the first producing frame so the child lookups in 确保进度条引用与样式 run once per slot
        /// instead of every frame.
        /// </summary>
        private bool _进度条已初始化; // 避免 Update 每帧做组件/Transform 查找

        // 粒子预分配池（避免每0.45s生成新GameObject，消除GC）
        private readonly List<(RectTransform rt, Image img, CanvasGroup cg, bool 在池中)> _粒子池
            = new List<(RectTransform, Image, CanvasGroup, bool)>();

        // 远征营帐标记（缓存结果，避免每帧做字符串包含比较）
        private bool _是远征营帐;

        // 待处理点击标志
        private bool _待处理点击;
        private Vector2 _按下屏幕位置;                 // 按下/键盘点击起点的屏幕坐标，用于判定点击 vs 拖拽
        /// <summary>
        /// Compared against the squared distance between press and release; 位移在点击阈值内 raises it to
        /// the EventSystem drag threshold when that is larger.
        /// </summary>
        private const float 点击最大位移像素 = 22f;    // 超过此位移判定为拖拽，取消点击意图

        // 多指针标识（-2147483648 = int.MinValue，表示当前无按下状态或为键盘触发）
        private int _按下指针ID = int.MinValue;

        // 上次已触发点击的时刻（Time.unscaledTime），用于同帧/近帧去重
        private float _上次触发点击时间 = -999f;
        /// <summary>
        /// Up and Click both reach 尝试处理点击 for one press; a second call within 0.08 s of unscaled
        /// time is dropped. The last-trigger time starts at -999 so the very first click always
        /// passes.
        /// </summary>
        private const float 点击去抖秒数 = 0.08f;    // 相邻两次点击间隔阈值

        /// <summary>
        /// Returns the singleton when it is set; otherwise it searches the scene, including
        /// inactive objects, so callers that run before the manager registers itself still get it.
        /// </summary>
        private 家园管理器 获取管理器()
        {
            if (家园管理器.Instance != null)
            {
                return 家园管理器.Instance;
            }
            // 兼容：Instance 尚未赋值时，回退到场景中查找
            return UnityEngine.Object.FindFirstObjectByType<家园管理器>(FindObjectsInactive.Include);
        }

        public 建筑配置 获取配置()
        {
            return _配置;
        }

        /// <summary>
        /// Coroutines are stopped first so none of them keeps touching this object's images or
        /// transforms while it is torn down.
        /// </summary>
        private void OnDestroy()
        {
            // 停止所有协程，避免 OnDestroy 时协程仍在运行并持有 GameObject 引用
            StopAllCoroutines();

            // 停止运转特效协程（StopAllCoroutines 已覆盖，但我们仍保持显式引用置空）
            if (_运转特效协程 != null)
            {
                // Only the stored handles are cleared here; the coroutines themselves were already
                // stopped above.
                _运转特效协程 = null;
            }

            // 停止允许建造动效协程
            if (_允许建造动效 != null)
            {
                _允许建造动效 = null;
            }

            // 清理等级描边（Outline 组件驱动，需确保解除）
            清理等级描边();

            // 兜底清理旧版共享描边材质实例（若旧版留下）
            if (_描边材质实例 != null)
            {
                // The Outline component and the original material of the outlined image are
                // handled by 清理等级描边 just above; this releases only the separately held material
                // instance.
                Destroy(_描边材质实例);
                _描边材质实例 = null;
            }
        }

        /// <summary>
        /// Redraw-only entry point for callers that set 当前状态 and related fields themselves.
        /// </summary>
        public void 初始化()
        {
            刷新显示();
        }

        /// <summary>
        /// Start covers slots marked as built that never passed through 修建 or 从存档加载, so their
        /// config and expedition-tent flag are still unset.
        /// </summary>
        private void Start()
        {
            // 已修建槽位启动时回填配置并刷新显示
            if (当前状态 == 建筑状态枚举.已修建 && _配置 == null && !string.IsNullOrEmpty(建筑ID))
            {
                _配置 = 获取管理器()?.获取建筑配置(建筑ID);
                // The tent flag is a substring test on the config name, cached here and in the
                // other places _配置 is assigned, so per-frame code only reads a bool.
                _是远征营帐 = _配置 != null && _配置.名称 != null && _配置.名称.Contains("远征营帐");
                if (_配置 != null) 刷新显示();
            }

            // 兜底：确保进度条引用+样式
            确保进度条引用与样式();
        }

        // 运行时兜底构建进度条（仅当缺失进度条引用时调用）
        private void 运行时创建进度条()
        {
            // The bar is attached beside the timer text when that exists, otherwise under the slot
            // itself; it silently does nothing when neither is a RectTransform.
            RectTransform 父级 = 工作计时文本 != null ? 工作计时文本.transform.parent as RectTransform : transform as RectTransform;
            if (父级 == null) return;

            // 容器
            var 容器 = new GameObject("进度条容器", typeof(RectTransform));
            容器.transform.SetParent(父级, false);
            RectTransform 容器RT = 容器.GetComponent<RectTransform>();
            容器RT.anchorMin = new Vector2(0.5f, 0.5f);
            容器RT.anchorMax = new Vector2(0.5f, 0.5f);
            // Centered 50 px below the parent's center and 120 × 12 px in size.
            容器RT.anchoredPosition = new Vector2(0f, -50f);
            容器RT.sizeDelta = new Vector2(120f, 12f);
            // The reference is stored before hiding so 设置进度条显示 controls this new container from
            // now on.
            进度条容器 = 容器;
            容器.SetActive(false);

            // 背景（半透明深色）
            var 背景 = new GameObject("进度条背景", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            背景.transform.SetParent(容器.transform, false);
            RectTransform 背景RT = 背景.GetComponent<RectTransform>();
            背景RT.anchorMin = Vector2.zero;
            背景RT.anchorMax = Vector2.one;
            背景RT.offsetMin = Vector2.zero;
            背景RT.offsetMax = Vector2.zero;
            var 背景图Image = 背景.GetComponent<Image>();
            背景图Image.color = new Color(0.15f, 0.15f, 0.15f, 0.75f);

            // 填充条
            var 填充 = new GameObject("进度条填充", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            填充.transform.SetParent(容器.transform, false);
            RectTransform 填充RT = 填充.GetComponent<RectTransform>();
            填充RT.anchorMin = Vector2.zero;
            填充RT.anchorMax = Vector2.one;
            // The 1 px inset on every side leaves a thin rim of the dark background around the
            // fill.
            填充RT.offsetMin = new Vector2(1f, 1f);
            填充RT.offsetMax = new Vector2(-1f, -1f);
            Image 填充图 = 填充.GetComponent<Image>();
            填充图.color = new Color(0.30f, 0.85f, 0.45f, 1f);
            // Filled / Horizontal / Left makes fillAmount 0..1 grow from the left edge; Update
            // writes that value each producing frame.
            填充图.type = Image.Type.Filled;
            填充图.fillMethod = Image.FillMethod.Horizontal;
            填充图.fillOrigin = (int)Image.OriginHorizontal.Left;
            填充图.fillAmount = 0f;
            进度条填充 = 填充图;

            // 文本
            var 文字 = new GameObject("进度条文本", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            文字.transform.SetParent(容器.transform, false);
            RectTransform 文本RT = 文字.GetComponent<RectTransform>();
            文本RT.anchorMin = Vector2.zero;
            文本RT.anchorMax = Vector2.one;
            文本RT.offsetMin = Vector2.zero;
            文本RT.offsetMax = Vector2.zero;
            TextMeshProUGUI 文本 = 文字.GetComponent<TextMeshProUGUI>();
            文本.alignment = TextAlignmentOptions.Center;
            文本.fontSize = 10f;
            文本.color = Color.white;
            文本.enableAutoSizing = false;
            文本.overflowMode = TextOverflowModes.Overflow;
            // Starting label only; Update replaces it with an m:ss countdown as soon as production
            // runs.
            文本.text = 家园本地化.格式("家园新版_百分比", "{0}%", 0);
            // 若场景中已有文本组件，复用其字体
            if (工作计时文本 != null && 工作计时文本.font != null) 文本.font = 工作计时文本.font;
            进度条文本 = 文本;
        }

        // Start 兜底：共用
        private void 确保进度条引用与样式()
        {
            // 1) 尝试从子节点中查找进度条
            if (进度条容器 == null)
            {
                // Transform.Find with a plain name only looks at direct children, so the bar must
                // sit right under the slot to be found.
                var 容器 = transform.Find("进度条容器");
                if (容器 != null) 进度条容器 = 容器.gameObject;
            }
            if (进度条填充 == null && 进度条容器 != null)
            {
                Transform 填充Tr = 进度条容器.transform.Find("进度条填充");
                if (填充Tr != null) 进度条填充 = 填充Tr.GetComponent<Image>();
            }
            if (进度条文本 == null && 进度条容器 != null)
            {
                Transform 文本Tr = 进度条容器.transform.Find("进度条文本");
                if (文本Tr != null) 进度条文本 = 文本Tr.GetComponent<TextMeshProUGUI>();
            }

            // 2) 若仍然缺失则在运行时动态构建（便于只拖放脚本而没有 UI 引用的场景）
            if (进度条容器 == null || 进度条填充 == null)
            {
                // When the container or the fill is still missing after the lookup, a complete new
                // bar is built and all three references are pointed at its parts.
                运行时创建进度条();
            }

            // 3) 刷新填充样式：确保填充 Image 始终可绘制
            if (进度条填充 != null)
            {
                // A Filled image needs a sprite for the fill to show, so a shared white sprite is
                // supplied when none is set; the fill settings are reapplied even to bars that
                // already existed.
                if (进度条填充.sprite == null)
                    进度条填充.sprite = 获取进度条默认Sprite();
                进度条填充.type = Image.Type.Filled;
                进度条填充.fillMethod = Image.FillMethod.Horizontal;
                进度条填充.fillOrigin = (int)Image.OriginHorizontal.Left;
                // Keeps the bar from catching raycasts meant for the slot underneath.
                进度条填充.raycastTarget = false;
            }
        }

        private Sprite 获取进度条默认Sprite()
        {
            if (_进度条默认Sprite != null)
                return _进度条默认Sprite;

            // Uses Unity's built-in white texture in full, with a centered pivot and 100 pixels
            // per unit.
            var tex = Texture2D.whiteTexture;
            _进度条默认Sprite = Sprite.Create(tex,
                new Rect(0, 0, tex.width, tex.height),
                Vector2.one * 0.5f, 100f);
            _进度条默认Sprite.name = "家园_建筑进度默认Sprite";
            return _进度条默认Sprite;
        }

        // 等级描边：按等级取色
        private Color 获取等级描边颜色(int lv)
        {
            // Any level at or below 1, including 0 or negatives, maps to the first color.
            if (lv <= 1) return Lv1描边色;
            if (lv == 2) return Lv2描边色;
            if (lv == 3) return Lv3描边色;
            if (lv == 4) return Lv4描边色;
            return Lv5及以上描边色;
        }

        /// <summary>
        /// Puts the remembered original material back on the outlined image, removes the added
        /// Outline, and forgets both, so the next 刷新等级描边 starts from a fresh target.
        /// </summary>
        private void 清理等级描边()
        {
            // 按"目标图像"还原材质，检查引用避免图像失效后报错
            if (_描边目标图像 != null)
            {
                // Assigns the remembered value even when that was null.
                _描边目标图像.material = _描边前材质;
            }
            if (_描边Outline != null)
            {
                Destroy(_描边Outline);
                _描边Outline = null;
            }
            _描边目标图像 = null;
            _描边前材质 = null;
        }

        private void 刷新等级描边()
        {
            // Only built slots carry a level outline; any other state removes it.
            if (当前状态 != 建筑状态枚举.已修建)
            {
                清理等级描边();
                return;
            }

            // 目标图：优先建筑图标，其次根图片
            Image 目标 = (建筑图标 != null && 建筑图标.gameObject.activeSelf) ? 建筑图标 : 根图片;
            if (目标 == null) return;

            // 确保当前目标的"前材质"已缓存（只缓存一次）
            if (_描边目标图像 != 目标)
            {
                // When the target changes, the previous image is restored before the new image's
                // current material is recorded, so a level material is never left on the old
                // image.
                清理等级描边();
                _描边目标图像 = 目标;
                _描边前材质 = 目标.material;
            }

            // Levels above 7 share the level 7 material; for example level 9 asks the manager for
            // 7.
            int lv = Mathf.Clamp(等级, 1, 7);

            // 从管理器获取预创建的等级材质
            Material matNew = null;
            var mgr = 获取管理器();
            if (mgr != null)
            {
                matNew = mgr.获取家园等级材质(lv);
            }

            // 管理器提供了材质时才替换
            if (matNew != null)
            {
                // When the manager returns no material, the image keeps whatever material it
                // already has.
                目标.material = matNew;
            }
        }

        // 增益运转持续特效
        private void 刷新运转特效()
        {
            // The effect shows only for a built buff building with at least one resident while the
            // manager allows home visuals.
            bool 应显示 = 当前状态 == 建筑状态枚举.已修建
                       && _配置 != null && _配置.类型 == 建筑类型枚举.增益
                       && 获取入驻人数() > 0
                       && 家园管理器.可播放家园视觉表现();

            // Update calls this every frame, so nothing is done unless the decision flips.
            if (应显示 == _运转特效激活) return;

            _运转特效激活 = 应显示;

            if (_运转特效激活)
            {
                // The container is created once on the first activation and afterwards only shown
                // or hidden.
                if (_运转特效容器 == null) 创建运转特效容器();
                if (_运转特效容器 != null) _运转特效容器.SetActive(true);
                if (_运转特效协程 == null) _运转特效协程 = StartCoroutine(运转特效循环());
            }
            else
            {
                // Stopping kills each live particle's move, scale and fade tweens; by DOTween's
                // default no completion callback runs on kill, so every pool entry is marked free
                // directly instead of through 回收粒子.
                if (_运转特效协程 != null) { StopCoroutine(_运转特效协程); _运转特效协程 = null; }
                // 清理所有活跃粒子
                for (int i = 0; i < _粒子池.Count; i++)
                {
                    var p = _粒子池[i];
                    if (p.rt != null)
                    {
                        DOTween.Kill(p.rt);
                        DOTween.Kill(p.cg);
                        p.rt.gameObject.SetActive(false);
                    }
                    _粒子池[i] = (p.rt, p.img, p.cg, true);
                }
                if (_运转特效容器 != null) _运转特效容器.SetActive(false);
            }
        }

        /// <summary>
        /// Parenting to the building icon makes the rings follow the icon's position and scale; the
        /// 104 px box sits 2 px below the icon's center.
        /// </summary>
        private void 创建运转特效容器()
        {
            // 父对象：建筑图标（若无则用自身）
            RectTransform parent = 建筑图标 != null
                ? 建筑图标.rectTransform
                : transform as RectTransform;
            if (parent == null) return;

            var go = new GameObject("增益运转特效", typeof(RectTransform));
            go.transform.SetParent(parent, false);

            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(0f, -2f);
            rt.sizeDelta = new Vector2(104f, 104f);

            // 底光圈
            var baseGo = new GameObject("底光圈", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            baseGo.transform.SetParent(go.transform, false);
            RectTransform baseRT = baseGo.GetComponent<RectTransform>();
            baseRT.anchorMin = new Vector2(0.5f, 0.5f);
            baseRT.anchorMax = new Vector2(0.5f, 0.5f);
            baseRT.anchoredPosition = Vector2.zero;
            baseRT.sizeDelta = new Vector2(86f, 86f);
            _运转光圈底图 = baseGo.GetComponent<Image>();
            // Both rings reuse the soft-circle particle sprite, tinted blue and gold at low alpha.
            _运转光圈底图.sprite = 获取运转默认粒子Sprite();
            _运转光圈底图.color = new Color(0.62f, 0.88f, 1.0f, 0.12f);
            _运转光圈底图.raycastTarget = false;

            // 内光圈
            var innerGo = new GameObject("内光圈", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            innerGo.transform.SetParent(go.transform, false);
            RectTransform innerRT = innerGo.GetComponent<RectTransform>();
            innerRT.anchorMin = new Vector2(0.5f, 0.5f);
            innerRT.anchorMax = new Vector2(0.5f, 0.5f);
            innerRT.anchoredPosition = Vector2.zero;
            innerRT.sizeDelta = new Vector2(62f, 62f);
            _运转光圈内环 = innerGo.GetComponent<Image>();
            _运转光圈内环.sprite = 获取运转默认粒子Sprite();
            _运转光圈内环.color = new Color(1.0f, 0.9f, 0.55f, 0.16f);
            _运转光圈内环.raycastTarget = false;

            _运转特效容器 = go;
            _运转特效容器.SetActive(false);
        }

        private IEnumerator 运转特效循环()
        {
            // The container transform is read once; the loop then rotates it by 12 degrees per
            // second.
            RectTransform rt = _运转特效容器 != null ? _运转特效容器.GetComponent<RectTransform>() : null;
            while (_运转特效激活)
            {
                // 光圈缓慢旋转
                if (rt != null)
                {
                    rt.localEulerAngles = new Vector3(0f, 0f, rt.localEulerAngles.z + 12f * Time.deltaTime);
                }
                if (_运转光圈底图 != null)
                {
                    // The sine is remapped from -1..1 to 0..1, so alpha swings between 0.10 and
                    // 0.15 while scale breathes by ±2%.
                    float aBase = 0.10f + 0.05f * (Mathf.Sin(Time.time * 1.9f) * 0.5f + 0.5f);
                    _运转光圈底图.color = new Color(0.62f, 0.88f, 1.0f, aBase);
                    _运转光圈底图.rectTransform.localScale = Vector3.one * (1.0f + 0.02f * Mathf.Sin(Time.time * 1.7f));
                }
                if (_运转光圈内环 != null)
                {
                    // Inner ring alpha runs between 0.12 and 0.18 with a different speed and phase
                    // offset, so the two rings never pulse in step.
                    float aInner = 0.12f + 0.06f * (Mathf.Sin(Time.time * 2.2f + 0.8f) * 0.5f + 0.5f);
                    _运转光圈内环.color = new Color(1.0f, 0.9f, 0.55f, aInner);
                    _运转光圈内环.rectTransform.localScale = Vector3.one * (1.0f + 0.03f * Mathf.Sin(Time.time * 2.05f));
                }
                // 每隔 0.45 秒在光圈周围放出 2 颗上飘的小亮点
                for (int i = 0; i < 2; i++)
                {
                    // The two phases sit half a turn apart and drift 0.35 turns per second; at
                    // Time.time = 2 they are 0.7 and 0.2.
                    float phase = ((Time.time * 0.35f) + (i * 0.5f)) % 1f;
                    生成运转光圈粒子(phase);
                }
                // Two particles every 0.45 s, each living 0.85 to 1.15 s, keep roughly six alive
                // at once, so the pool settles near that size.
                yield return new WaitForSeconds(0.45f);
            }
        }

        // 获取或创建一个可复用的粒子对象
        private (RectTransform rt, Image img, CanvasGroup cg) 获取或创建粒子()
        {
            // The pool holds (rect, image, canvas group, free) tuples; the first free entry whose
            // rect still exists is marked busy, reactivated and returned.
            for (int i = 0; i < _粒子池.Count; i++)
            {
                if (_粒子池[i].在池中 && _粒子池[i].rt != null)
                {
                    _粒子池[i] = (_粒子池[i].rt, _粒子池[i].img, _粒子池[i].cg, false);
                    _粒子池[i].rt.gameObject.SetActive(true);
                    return (_粒子池[i].rt, _粒子池[i].img, _粒子池[i].cg);
                }
            }
            // 池无可用粒子，新建一个
            var go = new GameObject("运转粒子", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(CanvasGroup));
            // New particles go under the effect container; the only caller returns early when that
            // container is missing.
            go.transform.SetParent(_运转特效容器.transform, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(7f, 7f);
            var img = go.GetComponent<Image>();
            img.raycastTarget = false;
            img.sprite = 获取运转默认粒子Sprite();
            var cg = go.GetComponent<CanvasGroup>();
            _粒子池.Add((rt, img, cg, false));
            return (rt, img, cg);
        }

        /// <summary>
        /// Deactivates the particle and marks the matching pool entry free; a rect not found in the
        /// pool is simply hidden.
        /// </summary>
        private void 回收粒子(RectTransform rt)
        {
            if (rt != null) rt.gameObject.SetActive(false);
            for (int i = 0; i < _粒子池.Count; i++)
            {
                if (_粒子池[i].rt == rt)
                {
                    _粒子池[i] = (_粒子池[i].rt, _粒子池[i].img, _粒子池[i].cg, true);
                    return;
                }
            }
        }

        private void 生成运转光圈粒子(float phase)
        {
            if (_运转特效容器 == null) return;

            var (rt, img, cg) = 获取或创建粒子();

            // Position on the ring follows the phase with up to ±0.18 rad of jitter, at a radius
            // of 21 to 30 px from the center.
            float angle = (phase * Mathf.PI * 2f) + UnityEngine.Random.Range(-0.18f, 0.18f);
            float radius = UnityEngine.Random.Range(21f, 30f);
            Vector2 start = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            // Each particle drifts 16 to 24 px upward with up to 3 px of sideways sway.
            Vector2 end = start + new Vector2(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(16f, 24f));
            rt.anchoredPosition = start;
            rt.localScale = Vector3.one;

            Color c1 = new Color(1.0f, 0.9f, 0.50f, 0.58f);
            Color c2 = new Color(0.62f, 0.90f, 1.0f, 0.52f);
            img.color = Color.Lerp(c1, c2, UnityEngine.Random.value);
            // Pooled particles keep the scale and alpha of their last run, so both are reset on
            // every reuse.
            cg.alpha = 0.62f;

            float dur = UnityEngine.Random.Range(0.85f, 1.15f);
            rt.DOAnchorPos(end, dur).SetEase(Ease.OutSine);
            rt.DOScale(UnityEngine.Random.Range(0.45f, 0.7f), dur).SetEase(Ease.OutQuad);
            var capturedRT = rt;
            // Move, scale and fade share one duration, so when the fade completes the particle is
            // returned to the pool.
            cg.DOFade(0f, dur).SetEase(Ease.OutQuad).OnComplete(() => 回收粒子(capturedRT));
        }

        // 运转特效专用：带静态缓存避免每次重建纹理
        private Sprite 获取运转默认粒子Sprite()
        {
            if (_运转默认粒子Sprite != null) return _运转默认粒子Sprite;

            // 32x32 RGBA32 软边圆形
            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = "建筑槽_运转默认粒子Tex" };
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            // Alpha = (15.5 − distance) / 1.35 clamped to 0..1: pixels within about 14.15 px of
            // the center are opaque, and one at 15.0 px gets about 0.37, which gives a soft round
            // edge.
            Vector2 center = new Vector2(15.5f, 15.5f);
            float radius = 15.5f;
            float feather = 1.35f;
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), center);
                    float a = Mathf.Clamp01((radius - d) / feather);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }
            // Uploads the pixels to the GPU; the sprite is built once and shared through the
            // static cache.
            tex.Apply(false, false);
            _运转默认粒子Sprite = Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f);
            _运转默认粒子Sprite.name = "建筑槽_运转默认粒子";
            return _运转默认粒子Sprite;
        }

        // 存档读写
        public void 从存档加载(建筑存档 存档)
        {
            建筑ID = 存档.建筑ID;
            等级 = 存档.等级;
            当前状态 = 存档.状态;
            // A save without a resident array becomes four empty seats.
            入驻角色 = 存档.入驻角色 ?? new string[4];
            上次产出时间戳 = 存档.上次产出时间戳;
            // Restoring the timer lets an interrupted cycle resume where it stopped instead of
            // starting over.
            _产出计时 = 存档.产出计时;

            // With an empty id the config and the tent flag stay as they were before loading.
            if (!string.IsNullOrEmpty(建筑ID))
            {
                _配置 = 获取管理器()?.获取建筑配置(建筑ID);
                _是远征营帐 = _配置 != null && _配置.名称 != null && _配置.名称.Contains("远征营帐");
            }

            // The interval is set only for production buildings; 显示已修建 recomputes it during the
            // refresh below as well.
            if (_配置 != null && _配置.类型 == 建筑类型枚举.产出)
            {
                _产出CD = _配置.产出间隔时间 * 60f;
            }

            // 恢复远征营帐场景 引用
            if (存档.远征场景索引 >= 0 && _是远征营帐)
            {
                // Only expedition tents look up their scene, and only when the save recorded an
                // index.
                恢复远征场景(存档.远征场景索引);
            }

            // Runs last, so the view reflects the fully loaded fields and resolved config.
            刷新显示();
        }

        public 建筑存档 生成存档()
        {
            // The save gets its own copy of the seats, so later changes to the live slot do not
            // alter an already produced record.
            string[] 角色副本 = null;
            if (入驻角色 != null)
            {
                角色副本 = new string[入驻角色.Length];
                System.Array.Copy(入驻角色, 角色副本, 入驻角色.Length);
            }

            // The scene is stored as its sibling index, or -1 when there is none, matching how
            // 恢复远征场景 finds it by child index.
            return new 建筑存档
            {
                槽位索引 = 槽位索引,
                建筑ID = 建筑ID,
                等级 = 等级,
                状态 = 当前状态,
                入驻角色 = 角色副本,
                上次产出时间戳 = 上次产出时间戳,
                产出计时 = _产出计时,
                远征场景索引 = 远征场景 != null ? 远征场景.transform.GetSiblingIndex() : -1,
            };
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // 只接受主按键点击（左键/触摸/鼠标笔），其他按钮忽略
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                // A press with another mouse button also drops any click pending from an earlier
                // press.
                _待处理点击 = false;
                return;
            }

            // 重新启动点击反馈前先停掉协程，避免上一次弹跳留下的缩放叠加
            停止缩放动画();
            // The squash-and-bounce feedback starts on press, before the release decides whether
            // the press counts as a click.
            _点击反馈协程 = StartCoroutine(点击反馈());

            // 记录按下位置/指针 ID，用于后续 Up 阶段判定是否构成有效点击（非拖拽）
            _按下指针ID = eventData?.pointerId ?? -1;
            // Without event data the pointer id falls back to -1 and the position to the current
            // mouse position.
            _按下屏幕位置 = eventData != null ? eventData.position : (Vector2)Input.mousePosition;
            _待处理点击 = true;
        }

        /// <summary>
        /// Release turns a recorded press into a click only when it is the same left-button pointer
        /// and it moved less than the threshold.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            // 非按下状态则忽略
            if (!_待处理点击)
            {
                return;
            }
            // The pending flag is cleared before any check, so each press can produce at most one
            // attempt from this path.
            _待处理点击 = false;

            // 只接受主按键释放（应与 OnPointerDown 的主按键约定一致）
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // 必须是同一个指针（多指针/多鼠标笔场景下）
            if (eventData != null && _按下指针ID != int.MinValue && eventData.pointerId != _按下指针ID)
            {
                // The id test is skipped when no pointer id was recorded.
                return;
            }

            // 位移阈值检查：超过阈值视为拖拽，取消点击
            if (eventData != null && !位移在点击阈值内(eventData.position))
            {
                // A release farther than the threshold from the press counts as a drag and
                // triggers nothing.
                return;
            }

            // 在 OnPointerUp 执行点击逻辑
            尝试处理点击(eventData);
        }

        // 保留 OnPointerClick 作为次级事件，由同一个去抖函数兜底
        public void OnPointerClick(PointerEventData eventData)
        {
            // When the release already triggered a click within the last 0.08 s, this call is
            // swallowed by the debounce.
            尝试处理点击(eventData);
        }

        private bool 位移在点击阈值内(Vector2 当前屏幕位置)
        {
            // Example: with a pixelDragThreshold of 10 the limit stays 22 px, and a 20 px move
            // passes because 400 ≤ 484.
            float threshold = 点击最大位移像素;
            if (EventSystem.current != null)
            {
                // 不低于 EventSystem 的 pixelDragThreshold 设置
                threshold = Mathf.Max(threshold, EventSystem.current.pixelDragThreshold);
            }
            return (当前屏幕位置 - _按下屏幕位置).sqrMagnitude <= threshold * threshold;
        }

        private void 尝试处理点击(PointerEventData eventData)
        {
            // 仅接受主按键（左键/触摸/鼠标笔）
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // 同帧内去抖：Up 和 Click 可能都回调，合并为一次
            float 当前时刻 = Time.unscaledTime;
            // Unscaled time keeps the debounce working while the game's time scale is 0.
            if (当前时刻 - _上次触发点击时间 < 点击去抖秒数)
            {
                return;
            }
            _上次触发点击时间 = 当前时刻;

            // Unlike 获取管理器, this reads only the singleton and does nothing when it is not set yet.
            家园管理器 管理器 = 家园管理器.Instance;
            if (管理器 == null) return;
            switch (当前状态)
            {
                case 建筑状态枚举.未开垦:
                    管理器.尝试开垦建筑(this);
                    break;
                case 建筑状态枚举.未修建:
                    管理器.打开建筑选择(this);
                    break;
                case 建筑状态枚举.已修建:
                    管理器.打开建筑管理(this);
                    // 同步显示建筑信息面板
                    var pointer = UnityEngine.Object.FindFirstObjectByType<建筑信息>(FindObjectsInactive.Include);
                    // The info panel is activated and filled only when it is not already showing
                    // this slot.
                    if (pointer != null && pointer.当前建筑槽 != this)
                    {
                        pointer.gameObject.SetActive(true);
                        pointer.刷新建筑信息_新版(this);
                    }
                    break;
            }
        }

        /// <summary>
        /// Press feedback in three timed stages: squash to 0.78 while the root color moves halfway
        /// to white, spring back while the color returns, then a small 5% swell before scale and
        /// color are reset.
        /// </summary>
        private IEnumerator 点击反馈()
        {
            RectTransform rt = GetComponent<RectTransform>();
            Image img = 根图片;
            if (rt == null) yield break;

            // 阶段1：压扁 + 亮起 (0.04秒)
            float 压扁 = 0.04f;
            Color 原色 = img != null ? img.color : Color.white;
            float t = 0f;
            while (t < 压扁)
            {
                float p = t / 压扁;
                // Time is added after each yield, so the first frame of every stage draws with p =
                // 0.
                rt.localScale = Vector3.one * Mathf.Lerp(1f, 0.78f, p);
                if (img != null) img.color = Color.Lerp(原色, Color.white, p * 0.5f);
                yield return null; t += Time.deltaTime;
            }

            // 阶段2：超射弹起（超调至 1.22）+ 颜色还原 (0.09秒半弹跳)
            float 超射 = 0.09f;
            t = 0f;
            while (t < 超射)
            {
                float p = t / 超射;
                // 半弹跳：利用正弦波 sin(p*π) 实现一次完整弹跳
                float 弹跳比例 = 1f + 0.22f * Mathf.Sin(p * Mathf.PI);
                // The target itself rises and falls along sin(p·π), so at p = 0.5 the bounce
                // target is 1.22 and the lerped scale is exactly 1.0.
                rt.localScale = Vector3.one * Mathf.Lerp(0.78f, 弹跳比例, p);
                if (img != null) img.color = Color.Lerp(Color.white, 原色, p);
                yield return null; t += Time.deltaTime;
            }

            // 阶段3：轻微回弹 (0.08秒)
            t = 0f;
            while (t < 0.08f)
            {
                float p = t / 0.08f;
                // A final swell from 1.0 up to 1.05 and back over 0.08 s.
                rt.localScale = Vector3.one * (1f + 0.05f * Mathf.Sin(p * Mathf.PI));
                yield return null; t += Time.deltaTime;
            }

            // 阶段4：复位
            rt.localScale = Vector3.one;
            // Exact reset, since the last loop frame leaves slightly off-target values.
            if (img != null) img.color = 原色;
        }

        /// <summary>
        /// Placing a building resets level, seats and timer, stamps the current time, and caches
        /// the config together with its tent flag.
        /// </summary>
        public void 修建(string id, 建筑配置 config)
        {
            建筑ID = id;
            _配置 = config;
            _是远征营帐 = _配置 != null && _配置.名称 != null && _配置.名称.Contains("远征营帐");
            等级 = 1;
            当前状态 = 建筑状态枚举.已修建;
            上次产出时间戳 = 家园工具.当前时间戳();
            入驻角色 = new string[4];

            if (_配置 != null && _配置.类型 == 建筑类型枚举.产出)
            {
                _产出CD = _配置.产出间隔时间 * 60f;
            }
            // A fresh building starts its cycle from zero even if the slot held an earlier timer.
            _产出计时 = 0;

            刷新显示();
            播放弹跳动画();
        }

        public void 升级()
        {
            // Redraws level text and outline, then plays the pop animation.
            等级++;
            刷新显示();
            播放弹跳动画();
        }

        /// <summary>
        /// Demolishing returns the slot to the unbuilt state, not the uncleared one; the timer and
        /// the last output timestamp are left as they were.
        /// </summary>
        public void 拆除()
        {
            建筑ID = null;
            _配置 = null;
            等级 = 1;
            当前状态 = 建筑状态枚举.未修建;
            入驻角色 = new string[4];

            刷新显示();
        }

        private void 播放弹跳动画()
        {
            // Click feedback and the pop animation both write localScale, so both are stopped
            // before a new one starts.
            停止缩放动画();
            _弹跳协程 = StartCoroutine(弹跳协程());
        }

        /// <summary>
        /// Handles kept only so 停止缩放动画 can stop a running scale animation.
        /// </summary>
        private Coroutine _点击反馈协程;
        private Coroutine _弹跳协程;

        private void 停止缩放动画()
        {
            if (_点击反馈协程 != null) { StopCoroutine(_点击反馈协程); _点击反馈协程 = null; }
            if (_弹跳协程 != null) { StopCoroutine(_弹跳协程); _弹跳协程 = null; }
        }

        /// <summary>
        /// Pops the slot from 0.6 to full size over 0.3 s using an easeOutBack curve.
        /// </summary>
        private IEnumerator 弹跳协程()
        {
            RectTransform rt = GetComponent<RectTransform>();
            if (rt == null) yield break;

            float duration = 0.3f;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                float t = elapsed / duration;

                // easeOutBack：超出目标值一定比例再返回
                // 公式：y = 1 + c * (x - 1)^3 + b * (x - 1)^2
                const float 超出目标值比例 = 1.70158f;
                const float 超出值加值 = 超出目标值比例 + 1f;
                // At t = 0 the curve gives 1 − 2.70158 + 1.70158 = 0; at t = 0.6 it gives about
                // 1.10.
                float bounce = 1f + 超出值加值 * Mathf.Pow(t - 1f, 3) + 超出目标值比例 * Mathf.Pow(t - 1f, 2);
                // Negative curve values are treated as 0, and Mathf.Lerp clamps values above 1, so
                // the scale stays between 0.6 and 1.
                rt.localScale = Vector3.one * Mathf.Lerp(0.6f, 1f, bounce > 0f ? bounce : 0f);

                yield return null;
                elapsed += Time.deltaTime;
            }

            // Ends exactly at 1, since the loop may stop one frame short.
            rt.localScale = Vector3.one;
        }

        // 生产方法
        public int 获取入驻人数()
        {
            int 数量 = 0;
            if (入驻角色 == null) return 0;
            // A seat counts when it holds any non-empty id; null and empty entries are skipped.
            for (int i = 0; i < 入驻角色.Length; i++)
            {
                if (!string.IsNullOrEmpty(入驻角色[i]))
                {
                    数量++;
                }
            }
            return 数量;
        }

        // 获取整数值（当前等级）
        public int 获取整数值()
        {
            if (_配置 == null) return 0;
            // Linear growth per level: base 10, +5 per level, at level 3 gives 10 + 5 × 2 = 20.
            return _配置.整数增益or产出 + _配置.升级_整数增益or产出 * (等级 - 1);
        }

        // 获取浮点值（当前等级）
        public float 获取浮点值()
        {
            if (_配置 == null) return 0f;
            return _配置.浮点数增益 + _配置.升级_浮点数增益 * (等级 - 1);
        }

        // 获取本次产出量（远征营帐使用场景动态值）
        public int 获取产出量()
        {
            // Only production buildings yield output; every other type returns 0.
            if (_配置 == null || _配置.类型 != 建筑类型枚举.产出) return 0;

            if (_是远征营帐 && 远征场景 != null)
            {
                // An expedition tent with a chosen scene takes its values from that scene instead
                // of the config; the result is floored at 0.
                return Mathf.Max(0, 远征场景.产出值 + (等级 - 1) * 远征场景.升级值);
            }

            return Mathf.Max(0, 获取整数值());
        }

        // 获取生产间隔（秒）= 配置间隔 × 人数因子
        // 一人: 减0% 二人: 减10% 三人: 减20% 四人: 减30%
        private float 获取有效产出CD()
        {
            // A zero interval yields 0, which Update reads as hide the bar and never pay out.
            if (_产出CD <= 0f) return 0;

            // No residents is treated as one, so the ratio is never above 1 here; each extra
            // resident removes 10%, and four residents give 0.7.
            int 入驻 = Mathf.Max(1, 获取入驻人数());
            float reduction = Mathf.Clamp(1f - 0.1f * (入驻 - 1), 0.1f, 1.0f);

            // Forge buildings also apply their residents' equipment affixes, with a lower floor of
            // 5%.
            if (是锻造炉建筑())
            {
                float 词条减时比例 = 计算熔炉词条减时比例();
                // Example: three residents (0.8) with a 0.25 affix total give 0.8 × 0.75 = 0.6,
                // turning a 300 s interval into 180 s.
                reduction = Mathf.Clamp(reduction * (1f - 词条减时比例), 0.05f, 1f);
            }

            return _产出CD * reduction;
        }

        private bool 是锻造炉建筑()
        {
            if (_配置 == null) return false;
            string 名称 = _配置.名称 ?? string.Empty;
            string id = _配置.ID ?? string.Empty;
            // Matches either by the name containing one of the listed words or by the id
            // containing "Forge", ignoring case for "Forge".
            return 名称.IndexOf("Forge", System.StringComparison.OrdinalIgnoreCase) >= 0
                || 名称.Contains("锻造炉")
                || 名称.Contains("熔炉")
                || id.IndexOf("Forge", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private float 计算熔炉词条减时比例()
        {
            if (入驻角色 == null || 入驻角色.Length == 0) return 0f;

            float 总减时 = 0f;
            for (int i = 0; i < 入驻角色.Length; i++)
            {
                string 角色标识 = 入驻角色[i];
                if (string.IsNullOrEmpty(角色标识)) continue;
                character 角色 = 查找入驻角色(角色标识);
                if (角色 == null) continue;
                总减时 += 读取角色熔炉词条减时比例(角色);
            }
            // Affix totals from all residents are summed and capped at 1, which the caller
            // multiplies as (1 − total).
            return Mathf.Clamp01(总减时);
        }

        private character 查找入驻角色(string 标识)
        {
            if (string.IsNullOrEmpty(标识) || 层级.Instance == null) return null;

            // Containers are searched in this fixed order, and the first match wins.
            if (从容器查找角色(层级.Instance.玩家层, 标识, out character 角色)) return 角色;
            if (从容器查找角色(层级.Instance.复活区, 标识, out 角色)) return 角色;
            if (从容器查找角色(层级.Instance.待战区, 标识, out 角色)) return 角色;
            return null;
        }

        private bool 从容器查找角色(Transform 容器, string 标识, out character 角色)
        {
            角色 = null;
            if (容器 == null) return false;
            for (int i = 0; i < 容器.childCount; i++)
            {
                character c = 容器.GetChild(i).GetComponent<character>();
                if (c == null) continue;
                // A seat id matches either the character's positive numeric id as text or its
                // GameObject name.
                string ID = c.角色ID > 0 ? c.角色ID.ToString() : string.Empty;
                if (标识 == ID || 标识 == c.name)
                {
                    角色 = c;
                    return true;
                }
            }
            return false;
        }

        // 读取角色装备词条，用于锻造炉减产间隔
        private float 读取角色熔炉词条减时比例(character 角色)
        {
            // Sums the forge affixes across all eight equipment slots; an empty slot contributes
            // 0.
            if (角色 == null) return 0f;

            float 减时 = 0f;
            减时 += 读取装备熔炉词条减时比例(角色.武器);
            减时 += 读取装备熔炉词条减时比例(角色.副手);
            减时 += 读取装备熔炉词条减时比例(角色.头盔);
            减时 += 读取装备熔炉词条减时比例(角色.手套);
            减时 += 读取装备熔炉词条减时比例(角色.衣服);
            减时 += 读取装备熔炉词条减时比例(角色.裤子);
            减时 += 读取装备熔炉词条减时比例(角色.鞋子);
            减时 += 读取装备熔炉词条减时比例(角色.饰品);
            return 减时;
        }

        private float 读取装备熔炉词条减时比例(EquipBase 装备)
        {
            if (装备 == null || 装备.词条列表 == null || 装备.词条列表.Count == 0) return 0f;

            float 合计 = 0f;
            for (int i = 0; i < 装备.词条列表.Count; i++)
            {
                词条base 词条 = 装备.词条列表[i];
                if (词条 == null) continue;
                // Only these two affix names count; each value is floored at 0 and used as a
                // fraction, so 0.1 removes 10% of the interval.
                if (词条.词条名称 != "词条_熔炉之心" && 词条.词条名称 != "词条_熔炉之主") continue;

                // 词条数值复用 属性增伤百分比 字段
                合计 += Mathf.Max(0f, 词条.属性增伤百分比);
            }
            return 合计;
        }

        // 获取增益整数值（加法增益）：每人增益 × 入驻人数
        public int 获取增益整数()
        {
            if (_配置 == null || (int)_配置.类型 != (int)建筑类型枚举.增益) return 0;
            int 入驻 = 获取入驻人数();
            if (入驻 <= 0) return 0;
            // Per-level value times residents: a per-level value of 20 with three residents gives
            // 60.
            return 获取整数值() * 入驻;
        }

        // 获取增益浮点值（乘法增益）：每人增益 × 入驻人数
        public float 获取增益浮点()
        {
            if (_配置 == null || (int)_配置.类型 != (int)建筑类型枚举.增益) return 0f;
            int 入驻 = 获取入驻人数();
            if (入驻 <= 0) return 0f;
            return 获取浮点值() * 入驻;
        }

        // 获取产出类型
        public 建筑产出类型 获取实际产出类型()
        {
            if (_配置 == null) return 建筑产出类型.无;

            if (_是远征营帐 && 远征场景 != null)
            {
                // For a tent with a chosen scene, the scene's output enum is mapped by numeric
                // value.
                return 转换远征产出类型(远征场景.产出);
            }

            return _配置.产出类型;
        }

        /// <summary>
        /// Same conditions under which Update advances the timer.
        /// </summary>
        public bool 是否正在生产()
        {
            if (当前状态 != 建筑状态枚举.已修建) return false;
            if (_配置 == null || _配置.类型 != 建筑类型枚举.产出) return false;
            return 获取入驻人数() > 0;
        }

        // 点击加速：暂存点击产生的进度，之后统一应用
        private float _待加速秒数;

        // 飞行中的情绪粒子与拖尾（挂在共享容器下，需由本槽位负责清理）
        private readonly List<GameObject> _飞行粒子 = new List<GameObject>();

        private void OnEnable()
        {
            // Resumes the ring loop when the effect was left active at disable time.
            if (_运转特效激活 && _运转特效协程 == null) _运转特效协程 = StartCoroutine(运转特效循环());
            // OnDisable clears the prompt handle, so this call starts a fresh loop while the
            // prompt is still shown.
            if (允许建造提示 != null && 允许建造提示.activeSelf) 设置允许建造提示(true);
        }

        private void OnDisable()
        {
            // Handles are cleared so OnEnable starts new coroutines rather than skipping them.
            _允许建造动效 = null;
            _运转特效协程 = null;
            for (int i = 0; i < _飞行粒子.Count; i++)
            {
                if (_飞行粒子[i] != null) Destroy(_飞行粒子[i]);
            }
            _飞行粒子.Clear();
            // Boost seconds still pending at disable time are applied to the timer right away
            // instead of being dropped.
            if (_待加速秒数 > 0f)
            {
                加速进度(_待加速秒数);
                _待加速秒数 = 0f;
            }
        }

        public void 暂存加速进度(float 秒数)
        {
            // Boosts accumulate only while producing and never for emotion-value output, which
            // keeps that output at its natural rate.
            if (!是否正在生产()) return;
            // 情绪价值建筑：点击生产速度上限 = 自然速度（1x，不加速）
            if (获取实际产出类型() == 建筑产出类型.情绪价值) return;
            _待加速秒数 += 秒数;
        }

        // 应用暂存的加速进度并播放反馈
        public void 应用暂存加速并反馈()
        {
            // Takes the pending boost and zeroes it before applying, so repeated calls cannot
            // apply it twice.
            if (_待加速秒数 <= 0f) return;
            float 秒数 = _待加速秒数;
            _待加速秒数 = 0f;

            // 记录原值用于判断是否到达产出点
            float 原计时 = _产出计时;
            // The interval is read before the boost to tell whether this boost crosses a payout.
            float 新CD = 获取有效产出CD();

            加速进度(秒数);

            // 到达产出点时由 Update 统一发放与反馈，否则只播放Q弹反馈
            bool 到达产出点 = 原计时 < 新CD && _产出计时 >= 新CD;
            // Example: timer 250, interval 300, boost 60 reaches 310, which crosses the line, so
            // the bounce is skipped and Update pays out and plays the pulse instead.
            if (!到达产出点 && 家园管理器.可播放家园视觉表现())
            {
                启动Q弹反馈();
            }
        }

        /// <summary>
        /// Adds to the same timer Update advances; any overshoot past the interval is discarded
        /// when Update resets the timer to 0.
        /// </summary>
        private void 加速进度(float 秒数)
        {
            if (!是否正在生产()) return;
            _产出计时 += 秒数;
            // 归零触发推迟到 Update 的 _产出计时>=新CD 判断处，与无加速路径一致
        }

        /// <summary>
        /// Immediate variant: the boost is applied and the bounce plays whether or not a payout was
        /// crossed.
        /// </summary>
        public void 加速进度并反馈(float 秒数)
        {
            加速进度(秒数);
            if (家园管理器.可播放家园视觉表现())
            {
                启动Q弹反馈();
            }
        }

        private Coroutine _Q弹协程;
        private Vector3 _Q弹原始缩放;

        private void 启动Q弹反馈()
        {
            Transform 目标 = 建筑图标 != null ? 建筑图标.transform : transform;
            // A bounce still running is stopped and its starting scale restored first, so rapid
            // boosts never compound the scale.
            if (_Q弹协程 != null) { StopCoroutine(_Q弹协程); 目标.localScale = _Q弹原始缩放; }
            _Q弹原始缩放 = 目标.localScale;
            _Q弹协程 = StartCoroutine(Q弹反馈协程());
        }

        private IEnumerator Q弹反馈协程()
        {
            Transform 目标 = 建筑图标 != null ? 建筑图标.transform : transform;
            Vector3 原始缩放 = 目标.localScale;
            float dur = 0.45f;
            float elapsed = 0f;
            while (elapsed < dur)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / dur;
                // Damped wobble: about one and a quarter sine cycles fading by exp(−4t); at t =
                // 0.2 the factor is about 1 + 0.25 × 0.45 ≈ 1.11.
                float 膨胀 = 1f + 0.25f * Mathf.Sin(t * Mathf.PI * 2.5f) * Mathf.Exp(-t * 4f);
                目标.localScale = 原始缩放 * 膨胀;
                yield return null;
            }
            目标.localScale = 原始缩放;
            // Clearing the handle tells 启动Q弹反馈 that no scale needs restoring next time.
            _Q弹协程 = null;
        }

        // 播放产出的情绪价值粒子飞出动画
        public void 播放情绪粒子飞出(RectTransform 目标)
        {
            if (目标 == null) return;
            if (!家园管理器.可播放家园视觉表现()) return;
            // Flies from the building to the target; nothing is started when visuals are off.
            StartCoroutine(情绪粒子飞行协程(false, 目标));
        }

        // 播放情绪粒子飞入建筑
        public void 播放情绪粒子飞入(RectTransform 来源, System.Action 到达回调 = null)
        {
            // Flies from the source into the building; the callback is meant to run on arrival.
            if (来源 == null) return;
            if (!家园管理器.可播放家园视觉表现()) return;
            StartCoroutine(情绪粒子飞行协程(true, 来源, 到达回调));
        }

        // 获取或创建情绪粒子容器（已存在则复用）
        private static RectTransform 获取或创建情绪粒子容器()
        {
            // One shared layer under the manager, found by its fixed name and created on first
            // use, holds the flying particles of every slot.
            家园管理器 管理器 = 家园管理器.Instance;
            if (管理器 == null) return null;

            Transform 已有 = 管理器.transform.Find("__情绪粒子层__");
            if (已有 != null) return 已有 as RectTransform;

            GameObject 容器 = new GameObject("__情绪粒子层__", typeof(RectTransform));
            容器.transform.SetParent(管理器.transform, false);
            RectTransform rt = 容器.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            // 放在建筑容器之后，让粒子显示在建筑图标上方
            if (管理器.建筑容器 != null)
            {
                // Placed directly after the building container, so particles draw on top of
                // building icons.
                int siblingParent = 管理器.建筑容器.GetSiblingIndex();
                容器.transform.SetSiblingIndex(siblingParent + 1);
            }
            else
            {
                // The new child is last at this point, so index childCount − 2 puts it just before
                // the manager's previous last child.
                容器.transform.SetSiblingIndex(Mathf.Max(0, 管理器.transform.childCount - 2));
            }
            return rt;
        }

        private IEnumerator 情绪粒子飞行协程(bool 飞入, RectTransform 对方, System.Action 到达回调 = null)
        {
            if (!家园管理器.可播放家园视觉表现())
            {
                // With visuals off the callback still runs at once, so whatever depends on the
                // arrival is not held back by the missing animation.
                到达回调?.Invoke();
                yield break;
            }

            RectTransform 建筑RT = 建筑图标 != null ? 建筑图标.rectTransform : transform as RectTransform;
            if (建筑RT == null || 对方 == null) yield break;

            RectTransform 容器 = 获取或创建情绪粒子容器();
            if (容器 == null) yield break;

            家园管理器 管理器 = 家园管理器.Instance;
            // Uses the manager's emotion icon sprite when one is set, otherwise the shared soft
            // circle.
            Sprite 粒子Sprite = 管理器 != null && 管理器.情绪图标 != null && 管理器.情绪图标.sprite != null
                ? 管理器.情绪图标.sprite
                : 获取运转默认粒子Sprite();

            // Both rect centers go to world space and then into the container's local space, so
            // start and end line up whatever their parents are.
            Vector3 建筑世界中心 = 建筑RT.TransformPoint((Vector3)建筑RT.rect.center);
            Vector3 对方世界中心 = 对方.TransformPoint((Vector3)对方.rect.center);
            Vector3 起始世界位置 = 飞入 ? 对方世界中心 : 建筑世界中心;
            Vector3 终点世界位置 = 飞入 ? 建筑世界中心 : 对方世界中心;

            Vector2 起点 = (Vector2)容器.InverseTransformPoint(起始世界位置);
            Vector2 终点 = (Vector2)容器.InverseTransformPoint(终点世界位置);

            GameObject go = new GameObject("情绪飞行粒子", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(CanvasGroup));
            // Destroyed entries are pruned before registering, so OnDisable can remove any
            // particle still in flight.
            _飞行粒子.RemoveAll(o => o == null);
            _飞行粒子.Add(go);
            go.transform.SetParent(容器, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(32f, 32f);
            rt.anchoredPosition = 起点;
            rt.localScale = Vector3.one * 0.5f;

            Image img = go.GetComponent<Image>();
            img.sprite = 粒子Sprite;
            img.color = Color.white;
            img.raycastTarget = false;
            img.preserveAspect = true;

            CanvasGroup cg = go.GetComponent<CanvasGroup>();
            cg.alpha = 1f;

            // 贝塞尔控制点：中点向上偏移，形成弧线
            float 总距离 = Vector2.Distance(起点, 终点);
            // The quadratic Bezier control point is the midpoint raised by 40% of the distance,
            // kept within 40 to 120 px; a 200 px flight arcs 80 px upward.
            Vector2 控制点 = (起点 + 终点) * 0.5f + Vector2.up * Mathf.Clamp(总距离 * 0.4f, 40f, 120f);
            // Duration 1 + 0.0015 × distance, kept within 1.2 to 1.8 s: 200 px takes 1.3 s, 100 px
            // takes the 1.2 s minimum, and 534 px or more takes 1.8 s.
            float 时长 = Mathf.Clamp(1.0f + 总距离 * 0.0015f, 1.2f, 1.8f);
            float 已过 = 0f;
            float 拖尾计时 = 0f;
            while (已过 < 时长)
            {
                // When visuals are turned off mid-flight the particle is removed and the callback
                // is skipped.
                if (!家园管理器.可播放家园视觉表现())
                {
                    if (go != null) Destroy(go);
                    yield break;
                }

                if (rt == null || cg == null || 容器 == null || go == null)
                {
                    yield break;
                }

                已过 += Time.deltaTime;
                float p = Mathf.Clamp01(已过 / 时长);
                // Smoothstep easing, so the particle starts and ends slowly.
                float eased = p * p * (3f - 2f * p);

                // Two nested lerps evaluate the quadratic Bezier point at the eased parameter.
                Vector2 点a = Vector2.Lerp(起点, 控制点, eased);
                Vector2 点b = Vector2.Lerp(控制点, 终点, eased);
                Vector2 当前 = Vector2.Lerp(点a, 点b, eased);
                rt.anchoredPosition = 当前;

                // 缩放：前15%放大，后25%缩小
                float scale;
                // Grows from 0.5 to 1.2 during the first 15%, holds until 75%, then shrinks to
                // 0.3.
                if (p < 0.15f)
                {
                    scale = Mathf.Lerp(0.5f, 1.2f, p / 0.15f);
                }
                else if (p < 0.75f)
                {
                    scale = 1.2f;
                }
                else
                {
                    scale = Mathf.Lerp(1.2f, 0.3f, (p - 0.75f) / 0.25f);
                }
                rt.localScale = Vector3.one * scale;

                // 透明度：最后20%淡出
                cg.alpha = p > 0.8f ? Mathf.Lerp(1f, 0f, (p - 0.8f) / 0.2f) : 1f;

                // 轨迹拖尾：生成残影
                拖尾计时 += Time.deltaTime;
                // A ghost is dropped every 0.035 s until 85% of the flight, leaving no trail near
                // the target.
                if (拖尾计时 >= 0.035f && p < 0.85f)
                {
                    拖尾计时 = 0f;
                    生成情绪拖尾(容器, 当前, scale, 粒子Sprite);
                }

                yield return null;
            }

            // The callback runs before the particle is destroyed and only after a full flight.
            到达回调?.Invoke();
            if (go != null) Destroy(go);
        }

        // 生成单颗粒子拖尾残影
        private void 生成情绪拖尾(RectTransform 容器, Vector2 本地位置, float 缩放, Sprite sprite)
        {
            // Each ghost is also registered in the flight list so OnDisable can clean it up.
            if (!家园管理器.可播放家园视觉表现()) return;

            GameObject trailGo = new GameObject("情绪拖尾", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(CanvasGroup));
            trailGo.transform.SetParent(容器, false);
            _飞行粒子.Add(trailGo);
            RectTransform trailRT = trailGo.GetComponent<RectTransform>();
            trailRT.anchorMin = trailRT.anchorMax = trailRT.pivot = new Vector2(0.5f, 0.5f);
            trailRT.sizeDelta = new Vector2(28f, 28f);
            trailRT.anchoredPosition = 本地位置;
            // Ghosts are 85% of the particle's current scale, kept within 0.3 to 1.1.
            trailRT.localScale = Vector3.one * Mathf.Clamp(缩放 * 0.85f, 0.3f, 1.1f);

            Image trailImg = trailGo.GetComponent<Image>();
            trailImg.sprite = sprite;
            trailImg.color = new Color(1f, 0.7f, 0.3f, 0.85f);
            trailImg.raycastTarget = false;
            trailImg.preserveAspect = true;

            CanvasGroup trailCG = trailGo.GetComponent<CanvasGroup>();
            trailCG.alpha = 0.85f;

            // 0.3秒内缩小并淡出
            StartCoroutine(拖尾淡出协程(trailGo, trailRT, trailCG));
        }

        /// <summary>
        /// Shrinks a ghost to 30% and fades it from 0.6 to 0 over 0.3 s, then destroys it.
        /// </summary>
        private IEnumerator 拖尾淡出协程(GameObject go, RectTransform rt, CanvasGroup cg)
        {
            if (go == null || rt == null || cg == null) yield break;
            float t = 0f;
            float dur = 0.3f;
            Vector3 startScale = rt.localScale;
            while (t < dur)
            {
                if (!家园管理器.可播放家园视觉表现())
                {
                    if (go != null) Destroy(go);
                    yield break;
                }

                if (go == null || rt == null || cg == null) yield break;
                t += Time.deltaTime;
                float p = Mathf.Clamp01(t / dur);
                rt.localScale = startScale * Mathf.Lerp(1f, 0.3f, p);
                cg.alpha = Mathf.Lerp(0.6f, 0f, p);
                yield return null;
            }
            if (go != null) Destroy(go);
        }

        // 进度条
        public float 获取进度比例()
        {
            // Same timer and interval as Update, clamped to 0..1; 0 when there is no interval.
            float cd = 获取有效产出CD();
            if (cd <= 0) return 0f;
            return Mathf.Clamp01(_产出计时 / cd);
        }

        /// <summary>
        /// Runs even for unbuilt slots, since the ring-effect check must be able to switch the
        /// effect off.
        /// </summary>
        private void Update()
        {
            // 驱动运转持续特效（检测状态变化）
            刷新运转特效();

            // Everything past this point concerns built slots with a resolved config.
            if (当前状态 != 建筑状态枚举.已修建) return;
            if (_配置 == null) return;

            // Non-production buildings never show a timer or bar.
            if (_配置.类型 != 建筑类型枚举.产出)
            {
                if (工作计时文本 != null && 工作计时文本.gameObject.activeSelf)
                {
                    工作计时文本.gameObject.SetActive(false);
                }
                设置进度条显示(false);
                return;
            }

            // Without residents the timer is paused and every production readout is hidden.
            if (获取入驻人数() <= 0)
            {
                if (工作计时文本 != null && 工作计时文本.gameObject.activeSelf)
                {
                    工作计时文本.gameObject.SetActive(false);
                }
                设置进度条显示(false);
                if (进度条文本 != null && 进度条文本.gameObject.activeSelf)
                {
                    进度条文本.gameObject.SetActive(false);
                }
                return;
            }

            // Time accrues before the interval is read, so a resident change this frame already
            // shortens the current cycle.
            _产出计时 += Time.deltaTime;
            float cd = 获取有效产出CD();

            if (cd > 0)
            {
                // Lazy one-time setup, for bars that were created or assigned after Start.
                if (!_进度条已初始化)
                {
                    确保进度条引用与样式();
                    _进度条已初始化 = true;
                }

                设置进度条显示(true);

                float 比例 = _产出计时 / cd;
                if (进度条填充 != null)
                {
                    进度条填充.fillAmount = Mathf.Clamp01(比例);
                }

                // The countdown rounds up: interval 180 with timer 59.2 leaves 120.8, shown as
                // 121, which is "2:01".
                int 剩余秒 = Mathf.Max(0, Mathf.CeilToInt(cd - _产出计时));
                // The string is rebuilt only when the whole second changes, not on every frame.
                if (剩余秒 != _上次显示剩余秒)
                {
                    _上次显示剩余秒 = 剩余秒;
                    int 分 = 剩余秒 / 60;
                    int 秒 = 剩余秒 % 60;
                    // 分解只做一次，之后基于秒级缓存赋值
                    _缓存时间文本 = $"{分}:{秒:D2}";

                    // The bar's own text is preferred; the separate timer text is hidden while it
                    // is used and is shown only when the bar has no text.
                    if (进度条文本 != null)
                    {
                        if (!进度条文本.gameObject.activeSelf)
                            进度条文本.gameObject.SetActive(true);
                        进度条文本.text = _缓存时间文本;

                        if (工作计时文本 != null && 工作计时文本.gameObject.activeSelf)
                        {
                            工作计时文本.gameObject.SetActive(false);
                        }
                    }
                    else if (工作计时文本 != null)
                    {
                        if (!工作计时文本.gameObject.activeSelf)
                            工作计时文本.gameObject.SetActive(true);
                        工作计时文本.text = _缓存时间文本;
                    }
                }

                if (_产出计时 >= cd)
                {
                    // Resetting to 0 discards any time beyond the interval, for example from a
                    // large boost.
                    _产出计时 = 0f;

                    bool 是远征 = _是远征营帐 && 远征场景 != null;
                    建筑产出类型 产出类型;
                    int 产出量;
                    // Tent output comes straight from the scene here, with the same level scaling
                    // as 获取产出量.
                    if (是远征)
                    {
                        产出类型 = 转换远征产出类型(远征场景.产出);
                        产出量 = 远征场景.产出值 + (等级 - 1) * 远征场景.升级值;
                    }
                    else
                    {
                        产出类型 = _配置.产出类型;
                        产出量 = 获取产出量();
                    }

                    家园工具.发放建筑产出(产出类型, 产出量);

                    // 归零时才记一次完成，而不是每一帧
                    if (是远征)
                    {
                        // Counted once per completed payout, not once per frame.
                        Steam成就管理器.记录远征完成(1);
                    }
                    上次产出时间戳 = 家园工具.当前时间戳();

                    // Visual effects only; the payout above happens whether or not visuals are
                    // allowed.
                    if (家园管理器.可播放家园视觉表现())
                    {
                        StartCoroutine(产出脉冲动画());

                        if (产出类型 == 建筑产出类型.情绪价值)
                        {
                            RectTransform 目标 = 家园管理器.Instance?.获取情绪图标RT();
                            if (目标 != null)
                            {
                                播放情绪粒子飞出(目标);
                            }
                        }
                    }
                }
            }
            else
            {
                设置进度条显示(false);
            }
        }

        /// <summary>
        /// Shows or hides both the container and the bar text, calling SetActive only when the
        /// state actually differs.
        /// </summary>
        private void 设置进度条显示(bool 显示)
        {
            if (进度条容器 != null)
            {
                // 仅在状态变化时切换，避免重复 SetActive
                if (进度条容器.activeSelf != 显示)
                {
                    进度条容器.SetActive(显示);
                }
            }
            if (进度条文本 != null)
            {
                if (进度条文本.gameObject.activeSelf != 显示)
                {
                    进度条文本.gameObject.SetActive(显示);
                }
            }
        }

        /// <summary>
        /// Each state routine sets the visibility of every widget it owns, so switching state needs
        /// no separate cleanup.
        /// </summary>
        public void 刷新显示()
        {
            switch (当前状态)
            {
                case 建筑状态枚举.未开垦:
                    显示未开垦();
                    break;
                case 建筑状态枚举.未修建:
                    显示未修建();
                    break;
                case 建筑状态枚举.已修建:
                    显示已修建();
                    break;
            }
        }

        private IEnumerator 产出脉冲动画()
        {
            float t = 0f;
            while (t < 0.35f)
            {
                t += Time.deltaTime;
                float p = t / 0.35f;
                // Swells the whole slot to 1.18 at the midpoint and tints the root image toward
                // yellow, then resets both to their defaults.
                float scale = 1f + Mathf.Sin(p * Mathf.PI) * 0.18f;
                transform.localScale = Vector3.one * scale;

                if (根图片 != null)
                {
                    根图片.color = Color.Lerp(Color.white, new Color(1f, 0.92f, 0.3f), Mathf.Sin(p * Mathf.PI) * 0.7f);
                }
                yield return null;
            }
            transform.localScale = Vector3.one;
            if (根图片 != null) 根图片.color = Color.white;
        }

        // 允许建造提示循环动效
        private IEnumerator _允许建造动效;

        /// <summary>
        /// Endless loop: a 0.8 s swell to 1.12 with a light-blue tint on every graphic under the
        /// prompt, then a 0.5 s pause; it stops only through StopCoroutine.
        /// </summary>
        private IEnumerator 允许建造循环()
        {
            // 循环变色 + 放大效果
            RectTransform rt = 允许建造提示?.GetComponent<RectTransform>();
            // Graphics are collected once, including inactive children, so later-activated parts
            // are tinted as well.
            Graphic[] imgs = 允许建造提示?.GetComponentsInChildren<Graphic>(true);
            while (true)
            {
                for (float t = 0f; t < 0.8f; t += Time.deltaTime)
                {
                    float p = t / 0.8f;
                    float 缩放 = 1f + 0.12f * Mathf.Sin(p * Mathf.PI);
                    if (rt != null) rt.localScale = Vector3.one * 缩放;
                    if (imgs != null)
                    {
                        foreach (var g in imgs)
                        {
                            g.color = Color.Lerp(Color.white, new Color(0.5f, 0.9f, 1f, 1f), Mathf.Sin(p * Mathf.PI) * 0.5f);
                        }
                    }
                    yield return null;
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Activating starts the loop only when none is tracked; deactivating stops it and resets
        /// the prompt's scale to 1.
        /// </summary>
        private void 设置允许建造提示(bool 激活)
        {
            if (允许建造提示 == null) return;
            允许建造提示.SetActive(激活);
            if (激活 && _允许建造动效 == null)
            {
                // The enumerator is stored before starting, so the same object can be passed to
                // StopCoroutine later.
                StartCoroutine(_允许建造动效 = 允许建造循环());
            }
            else if (!激活)
            {
                if (_允许建造动效 != null) { StopCoroutine(_允许建造动效); _允许建造动效 = null; }
                允许建造提示.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Every state must keep a raycast target so clicks reach the slot; the slot's own Image is
        /// used when no root image is assigned.
        /// </summary>
        private void 确保根图片可点击()
        {
            if (根图片 != null)
            {
                根图片.enabled = true;
                根图片.raycastTarget = true;
                return;
            }
            var selfImage = GetComponent<Image>();
            if (selfImage != null)
            {
                selfImage.enabled = true;
                selfImage.raycastTarget = true;
            }
        }

        /// <summary>
        /// Uncleared view: wooden sign, visible price, and every building widget hidden.
        /// </summary>
        private void 显示未开垦()
        {
            清理等级描边();

            // 木牌
            if (木牌 != null) 木牌.SetActive(true);

            if (根图片 != null)
            {
                根图片.color = Color.white;
                if (木牌贴图 != null) 根图片.sprite = 木牌贴图;
            }

            if (购买项 != null) 购买项.SetActive(true);
            if (价格文本 != null)
            {
                var mgr = 获取管理器();
                // Without a manager the price falls back to 10000 + 5000 per slot index, so slot 2
                // shows 20000.
                int 费用 = mgr != null ? mgr.获取开垦价格() : 10000 + 槽位索引 * 5000;
                价格文本.text = 家园工具.格式化数字(费用);
            }

            if (名称文本 != null) 名称文本.gameObject.SetActive(false);
            if (建筑图标 != null) 建筑图标.gameObject.SetActive(false);
            if (等级文本 != null) 等级文本.gameObject.SetActive(false);
            if (工作计时文本 != null) 工作计时文本.gameObject.SetActive(false);

            if (允许修建提示 != null) 允许修建提示.SetActive(false);
            if (锁定标记 != null) 锁定标记.SetActive(false);

            // 进度条隐藏
            设置进度条显示(false);
            // Bar and build prompt are hidden through their helpers so the prompt's loop is
            // stopped too.
            设置允许建造提示(false);

            确保根图片可点击();
        }

        private void 显示未修建()
        {
            清理等级描边();

            if (木牌 != null) 木牌.SetActive(false);

            if (根图片 != null)
            {
                if (未修建贴图 != null) 根图片.sprite = 未修建贴图;
                // Root drawn at 10% alpha as a faint empty cell; the build prompt below carries
                // the visible hint.
                根图片.color = new Color(1f, 1f, 1f, 0.1f);
            }

            if (允许修建提示 != null) 允许修建提示.SetActive(true);

            if (购买项 != null) 购买项.SetActive(false);
            if (名称文本 != null) 名称文本.gameObject.SetActive(false);
            if (建筑图标 != null) 建筑图标.gameObject.SetActive(false);
            if (等级文本 != null) 等级文本.gameObject.SetActive(false);
            if (工作计时文本 != null) 工作计时文本.gameObject.SetActive(false);
            if (锁定标记 != null) 锁定标记.SetActive(false);

            // 进度条隐藏
            设置进度条显示(false);
            // Starts the prompt loop that invites the player to build.
            设置允许建造提示(true);

            确保根图片可点击();
        }

        private void 显示已修建()
        {
            // Resolves the config lazily for slots that hold an id but no config yet.
            if (_配置 == null && !string.IsNullOrEmpty(建筑ID))
            {
                _配置 = 获取管理器()?.获取建筑配置(建筑ID);
            }
            // Without a config the view is left exactly as it was.
            if (_配置 == null) return;

            // 木牌隐藏
            if (木牌 != null) 木牌.SetActive(false);

            // 根图片未指定时自动获取
            if (根图片 == null)
            {
                // Falls back to the slot's own Image, then to the first one found among its
                // children.
                根图片 = GetComponent<Image>();
            }
            if (根图片 == null)
            {
                根图片 = GetComponentInChildren<Image>();
            }

            // The icon goes on the dedicated icon image when present, otherwise onto the root
            // image.
            if (建筑图标 != null)
            {
                建筑图标.gameObject.SetActive(true);
                if (_配置.图标 != null) 建筑图标.sprite = _配置.图标;
                建筑图标.color = Color.white; // 图标显示时不受根色相影响
            }
            else if (根图片 != null)
            {
                根图片.color = Color.white;
                if (_配置.图标 != null) 根图片.sprite = _配置.图标;
            }

            if (名称文本 != null)
            {
                名称文本.gameObject.SetActive(true);
                名称文本.text = 家园本地化.建筑名称(_配置);
            }
            if (等级文本 != null)
            {
                等级文本.gameObject.SetActive(true);
                等级文本.text = $"Lv.{等级}";
            }

            if (购买项 != null) 购买项.SetActive(false);
            if (允许修建提示 != null) 允许修建提示.SetActive(false);
            if (锁定标记 != null) 锁定标记.SetActive(false);

            设置允许建造提示(false);
            确保根图片可点击();
            // Called after the icon has been activated, so the outline targets the icon rather
            // than the root image.
            刷新等级描边();

            if (_配置.类型 == 建筑类型枚举.产出)
            {
                // Recomputed on every refresh, so any path that redraws a built production slot
                // has a valid interval.
                _产出CD = _配置.产出间隔时间 * 60f;
            }
        }

        /// <summary>
        /// A plain numeric cast, so both enums must list their members in the same order.
        /// </summary>
        private 建筑产出类型 转换远征产出类型(建筑项.产出类型 旧类型)
        {
            return (建筑产出类型)旧类型;
        }

        private void 恢复远征场景(int 索引)
        {
            var 信息面板 = UnityEngine.Object.FindFirstObjectByType<建筑信息>(FindObjectsInactive.Include);
            if (信息面板 == null || 信息面板.远征容器 == null) return;

            Transform 容器 = 信息面板.远征容器;
            // An index outside the container's children, or a child without the component, leaves
            // the current scene unchanged.
            if (索引 >= 0 && 索引 < 容器.childCount)
            {
                远征选择项 场景 = 容器.GetChild(索引).GetComponent<远征选择项>();
                if (场景 != null)
                {
                    远征场景 = 场景;
                }
            }
        }
    }
}
