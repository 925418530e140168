/*
 * Builds and refreshes a sea-area selection panel. It lists every entry of 家园管理器.Instance.海域配置列表
 * as a clickable item showing name, quality and unlock state, and calls 切换海域 when an item is
 * clicked. OnEnable or 显示并刷新 first runs 确保绑定 once, which finds or creates the list container, item
 * template and close button. They then run 刷新, which repeats the container and template lookup,
 * resizes the item pool in 确保动态海域项 and fills each item by index. _生成的项 is the state shared by
 * those two steps: item i always displays config i.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace 家园系统
{
    /// <summary>
    /// 海域选择界面：切换海域（捕鱼专用）
    /// 挂载到 海域选择 Panel 上
    /// </summary>
    public class 海域选择UI : MonoBehaviour
    {
        private const string 海域项模板预制体路径 = "Assets/新功能/家园/家园_新版/Prefabs/海域项模板 1.prefab";

        [Header("UI引用")]
        public Transform 海域列表容器;
        /// <summary>
        /// 海域项模板 is a node in the scene hierarchy and is kept hidden. 海域项模板预制体 is a prefab asset.
        /// New items and the standard item size come from the prefab first, and the template is
        /// cloned only when no prefab is set.
        /// </summary>
        public GameObject 海域项模板;
        public GameObject 海域项模板预制体;
        public TextMeshProUGUI 当前海域文本;
        public Button 关闭按钮;

        /// <summary>
        /// This flag makes 确保绑定 run only once for the lifetime of this component. Nothing resets
        /// it.
        /// </summary>
        private bool _已绑定;
        /// <summary>
        /// Holds the pooled item objects. The list is rebuilt from the container's real children on
        /// every 刷新, so 刷新 can read index i as the item for 海域配置列表[i].
        /// </summary>
        private List<GameObject> _生成的项 = new List<GameObject>();

        private 家园管理器 获取管理器()
        {
            return 家园管理器.Instance;
        }

        /// <summary>
        /// Matches the number of container children to the config count. Valid children already
        /// present are reused, surplus ones are destroyed from the end, and missing ones are
        /// instantiated. Example: 5 configs and 7 valid children means the last 2 are destroyed; 5
        /// configs and 3 children means 2 new items are created.
        /// </summary>
        private void 确保动态海域项(家园管理器 mgr)
        {
            if (mgr == null || mgr.海域配置列表 == null)
            {
                return;
            }

            // The list is cleared and rescanned so that children created in the editor or by an
            // earlier refresh are counted and not duplicated.
            _生成的项.Clear();
            // 扫描容器中已有的项（编辑器烘焙或上次运行残留）
            if (海域列表容器 != null)
            {
                for (int i = 0; i < 海域列表容器.childCount; i++)
                {
                    GameObject go = 海域列表容器.GetChild(i)?.gameObject;
                    // The template is skipped even though 是有效海域项 accepts it. This keeps the hidden
                    // template from ever occupying a list slot.
                    if (go == null || go == 海域项模板)
                    {
                        continue;
                    }
                    if (是有效海域项(go))
                    {
                        _生成的项.Add(go);
                    }
                }
            }

            int 需要数量 = mgr.海域配置列表.Count;
            // With zero configs the method returns before trimming, so existing children are left
            // as they are.
            if (需要数量 <= 0)
            {
                return;
            }
            Vector2 标准尺寸 = 获取海域项标准尺寸();

            // 删除多余项
            while (_生成的项.Count > 需要数量)
            {
                // Items are removed from the end so that earlier items keep their index-to-config
                // mapping.
                int 删除索引 = _生成的项.Count - 1;
                GameObject 待删除 = _生成的项[删除索引];
                _生成的项.RemoveAt(删除索引);
                if (待删除 != null)
                {
                    // Unity destroys the object at the end of the frame. It has already left the
                    // list, so 刷新 no longer writes to it.
                    Destroy(待删除);
                }
            }

            // 创建缺少项
            while (_生成的项.Count < 需要数量)
            {
                GameObject 新项 = 创建海域项实例();
                if (新项 == null)
                {
                    // This happens when neither a prefab nor a template can be instantiated. The
                    // list can then be shorter than the config count, and 刷新 skips configs that
                    // have no item.
                    break;
                }
                新项.SetActive(true);
                应用海域项标准布局(新项, 标准尺寸);
                _生成的项.Add(新项);
            }

            // 统一锁定当前列表里的海域项尺寸，避免垂直布局挤压/拉伸预制体
            for (int i = 0; i < _生成的项.Count; i++)
            {
                GameObject go = _生成的项[i];
                if (go == null)
                {
                    continue;
                }
                应用海域项标准布局(go, 标准尺寸);
                // After trimming, the count is never above 需要数量, so this activates every pooled
                // item, including reused children that were inactive.
                go.SetActive(i < 需要数量);
            }

            // 模板隐藏
            if (海域项模板 != null && 海域项模板.transform.parent == 海域列表容器)
            {
                海域项模板.SetActive(false);
            }
        }

        /// <summary>
        /// Picks the item size in this order: the prefab's rect size, then its sizeDelta, then the
        /// fixed 380.79×84.2. Each candidate is used only when both sides exceed 1. Example: a
        /// prefab with rect height 0 but sizeDelta (400, 90) yields (400, 90).
        /// </summary>
        private Vector2 获取海域项标准尺寸()
        {
            // 优先使用预制体本身的标准尺寸，保证实例化后始终一致
            GameObject prefab = 获取海域项预制体();
            RectTransform 预制体Rt = prefab != null ? prefab.GetComponent<RectTransform>() : null;
            if (预制体Rt != null)
            {
                if (预制体Rt.rect.width > 1f && 预制体Rt.rect.height > 1f)
                {
                    return new Vector2(预制体Rt.rect.width, 预制体Rt.rect.height);
                }
                if (预制体Rt.sizeDelta.x > 1f && 预制体Rt.sizeDelta.y > 1f)
                {
                    return 预制体Rt.sizeDelta;
                }
            }

            return new Vector2(380.79f, 84.2f);
        }

        /// <summary>
        /// Gives the item top-centre anchors, unit scale and the standard size. It also sets a
        /// LayoutElement with min and preferred values equal to that size and flexible set to -1
        /// (no override). The container's preferred height, which its ContentSizeFitter reads,
        /// therefore sums exactly these heights.
        /// </summary>
        private void 应用海域项标准布局(GameObject go, Vector2 标准尺寸)
        {
            if (go == null)
            {
                return;
            }

            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.anchorMin = new Vector2(0.5f, 1f);
                rt.anchorMax = new Vector2(0.5f, 1f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.localScale = Vector3.one;
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 标准尺寸.x);
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 标准尺寸.y);
                // Both anchors are equal, so sizeDelta equals the size set just above and this
                // assignment repeats the same value.
                rt.sizeDelta = 标准尺寸;
            }

            LayoutElement le = go.GetComponent<LayoutElement>();
            if (le == null)
            {
                le = go.AddComponent<LayoutElement>();
            }
            le.minWidth = 标准尺寸.x;
            le.preferredWidth = 标准尺寸.x;
            le.flexibleWidth = -1f;
            le.minHeight = 标准尺寸.y;
            le.preferredHeight = 标准尺寸.y;
            le.flexibleHeight = -1f;

            // 刷新本次布局结算，确保首帧可见
            LayoutRebuilder.MarkLayoutForRebuild(go.transform as RectTransform);
        }

        /// <summary>
        /// Apart from the template, which always counts as valid, an item needs a Button and an
        /// Image on its root. It also needs direct children named 名称, 品质文本 and 解锁文本, because Find
        /// with a plain name searches only direct children. 锁定遮罩 is optional.
        /// </summary>
        private bool 是有效海域项(GameObject go)
        {
            if (go == null)
            {
                return false;
            }
            if (go == 海域项模板)
            {
                return true;
            }

            // 按钮 + 图标 + 名称 + 品质 + 解锁文本
            if (go.GetComponent<Button>() == null)
            {
                return false;
            }
            if (go.GetComponent<Image>() == null)
            {
                return false;
            }
            if (go.transform.Find("名称") == null)
            {
                return false;
            }
            if (go.transform.Find("品质文本") == null)
            {
                return false;
            }
            if (go.transform.Find("解锁文本") == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gathers the children that fail 是有效海域项 first and destroys them afterwards, so the
        /// childCount loop runs over an unchanged child set. The template is never gathered.
        /// </summary>
        private void 清理无效海域子节点()
        {
            if (海域列表容器 == null)
            {
                return;
            }

            List<GameObject> 可删除节点 = new List<GameObject>();
            for (int i = 0; i < 海域列表容器.childCount; i++)
            {
                GameObject go = 海域列表容器.GetChild(i)?.gameObject;
                if (go == null)
                {
                    continue;
                }

                if (!是有效海域项(go))
                {
                    可删除节点.Add(go);
                }
            }

            for (int i = 0; i < 可删除节点.Count; i++)
            {
                Destroy(可删除节点[i]);
            }
        }

        /// <summary>
        /// Anchors the container across the top and gives it an 8-pixel padded vertical layout. A
        /// ContentSizeFitter makes its height follow its content, so the list grows by one row per
        /// active item. The parent then gets an almost transparent Image and a Mask, and the
        /// grandparent gets a vertical ScrollRect when it has none.
        /// </summary>
        private void 确保容器排版约束()
        {
            if (海域列表容器 == null)
            {
                return;
            }

            RectTransform 列表Rt = 海域列表容器 as RectTransform;
            if (列表Rt != null)
            {
                列表Rt.anchorMin = new Vector2(0, 1);
                列表Rt.anchorMax = new Vector2(1, 1);
                列表Rt.pivot = new Vector2(0.5f, 1);
            }

            VerticalLayoutGroup layout = 海域列表容器.GetComponent<VerticalLayoutGroup>();
            if (layout == null)
            {
                layout = 海域列表容器.gameObject.AddComponent<VerticalLayoutGroup>();
            }
            layout.padding = new RectOffset(8, 8, 8, 8);
            layout.spacing = 8;
            layout.childAlignment = TextAnchor.UpperCenter;
            // Child control is off, so the layout group only positions items and their size stays
            // what 应用海域项标准布局 set.
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;

            ContentSizeFitter fitter = 海域列表容器.GetComponent<ContentSizeFitter>();
            if (fitter == null)
            {
                fitter = 海域列表容器.gameObject.AddComponent<ContentSizeFitter>();
            }
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // 在容器外层补充滚动区（如果配置缺失）
            Transform viewport = 海域列表容器.parent;
            if (viewport != null)
            {
                if (viewport.GetComponent<Image>() == null)
                {
                    Image 视窗Img = viewport.gameObject.AddComponent<Image>();
                    // Mask needs a Graphic to define the clip area. The 0.01 alpha together with
                    // showMaskGraphic false keeps that graphic invisible.
                    视窗Img.color = new Color(1f, 1f, 1f, 0.01f);
                }
                if (viewport.GetComponent<Mask>() == null)
                {
                    Mask 视窗Mask = viewport.gameObject.AddComponent<Mask>();
                    视窗Mask.showMaskGraphic = false;
                }

                Transform 滚动区 = viewport.parent;
                // An existing ScrollRect is left exactly as configured; only a newly added one
                // gets its content and viewport assigned here.
                if (滚动区 != null && 滚动区.GetComponent<ScrollRect>() == null)
                {
                    ScrollRect 滚动 = 滚动区.gameObject.AddComponent<ScrollRect>();
                    滚动.content = 列表Rt;
                    滚动.viewport = viewport as RectTransform;
                    滚动.horizontal = false;
                    滚动.vertical = true;
                    滚动.movementType = ScrollRect.MovementType.Clamped;
                    滚动.inertia = true;
                    滚动.decelerationRate = 0.135f;
                    滚动.scrollSensitivity = 20f;
                }
            }
        }

        /// <summary>
        /// Returns only the serialized prefab field, or null; no asset is loaded from a path.
        /// </summary>
        private GameObject 获取海域项预制体()
        {
            if (海域项模板预制体 != null)
            {
                return 海域项模板预制体;
            }

            return null;
        }

        /// <summary>
        /// Tries the prefab first and falls back to cloning the template node, parenting either to
        /// the container. A clone of the inactive template starts inactive, so the caller activates
        /// it.
        /// </summary>
        private GameObject 创建海域项实例()
        {
            if (海域列表容器 == null)
            {
                return null;
            }

            GameObject prefab = 获取海域项预制体();
            GameObject 实例 = null;
            if (prefab != null)
            {
                实例 = Instantiate(prefab, 海域列表容器);
            }
            if (实例 == null && 海域项模板 != null)
            {
                // 备用方案：克隆运行时模板节点作为新节点
                实例 = Instantiate(海域项模板, 海域列表容器);
            }

            return 实例;
        }

        /// <summary>
        /// Creates a RectTransform child that stretches to fill its parent. SetParent with false
        /// keeps the local anchor and offset values set after it.
        /// </summary>
        private Transform 创建基础UI节点(string 节点名, Transform 父节点)
        {
            GameObject go = new GameObject(节点名, typeof(RectTransform));
            RectTransform rt = go.transform as RectTransform;
            rt.SetParent(父节点, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            return rt;
        }

        /// <summary>
        /// A TextMeshProUGUI label is used before a legacy Text, and both searches include inactive
        /// children. The text comes from 家园本地化.取, which takes the given fallback.
        /// </summary>
        private static void 设置按钮文本(Button btn, string key, string fallback)
        {
            if (btn == null)
            {
                return;
            }
            TextMeshProUGUI tmp = btn.GetComponentInChildren<TextMeshProUGUI>(true);
            if (tmp != null)
            {
                tmp.text = 家园本地化.取(key, fallback);
                return;
            }
            Text txt = btn.GetComponentInChildren<Text>(true);
            if (txt != null)
            {
                txt.text = 家园本地化.取(key, fallback);
            }
        }

        /// <summary>
        /// Searches depth-first and tests each child before descending into it, returning the first
        /// match. The root itself is never tested.
        /// </summary>
        private Transform 递归查找(Transform root, Func<Transform, bool> 匹配)
        {
            if (root == null || 匹配 == null)
            {
                return null;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (匹配(child))
                {
                    return child;
                }
                Transform nested = 递归查找(child, 匹配);
                if (nested != null)
                {
                    return nested;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the container in this order: the serialized field, known child paths, the
        /// content of the first ScrollRect in the children, a recursive name search, and finally a
        /// created 卡片滚动区 → viewport → container chain. The template is resolved as the serialized
        /// field, a root child 海域项模板, the first Button child of the container, or a hidden prefab
        /// instance. This runs on every 刷新, but fields that are already set skip their lookup.
        /// </summary>
        private void 自动补齐海域列表容器与模板()
        {
            Transform root = transform;

            if (海域列表容器 == null)
            {
                海域列表容器 = root.Find("卡片滚动区/Viewport/海域列表容器");
            }
            if (海域列表容器 == null)
            {
                海域列表容器 = root.Find("海域列表容器");
            }
            if (海域列表容器 == null)
            {
                海域列表容器 = root.Find("Scroll View/Viewport/Content");
            }
            if (海域列表容器 == null)
            {
                海域列表容器 = root.Find("Viewport/Content");
            }
            if (海域列表容器 == null)
            {
                ScrollRect 旧滚动区 = GetComponentInChildren<ScrollRect>(true);
                if (旧滚动区 != null && 旧滚动区.content != null)
                {
                    海域列表容器 = 旧滚动区.content;
                }
            }
            if (海域列表容器 == null)
            {
                // The first node in depth-first order whose name contains 海域列表 or List, or equals
                // Content, becomes the container.
                海域列表容器 = 递归查找(root, x => x != null && (x.name.Contains("海域列表")
                    || x.name.Contains("List")
                    || x.name == "Content"));
            }

            if (海域列表容器 == null)
            {
                Transform 卡片滚动区 = root.Find("卡片滚动区");
                if (卡片滚动区 == null)
                {
                    卡片滚动区 = 创建基础UI节点("", root);
                }

                Transform 视窗 = 卡片滚动区.Find("Viewport");
                if (视窗 == null)
                {
                    视窗 = 创建基础UI节点("", 卡片滚动区);
                }

                Transform 容器 = 视窗.Find("海域列表容器");
                if (容器 == null)
                {
                    容器 = 创建基础UI节点("", 视窗);
                }
                海域列表容器 = 容器;
            }

            if (海域项模板 == null)
            {
                Transform 模板 = root.Find("海域项模板");
                if (模板 != null)
                {
                    海域项模板 = 模板.gameObject;
                }
            }
            if (海域项模板 == null && 海域列表容器 != null)
            {
                for (int i = 0; i < 海域列表容器.childCount; i++)
                {
                    Transform child = 海域列表容器.GetChild(i);
                    if (child == null)
                    {
                        continue;
                    }
                    // The first Button child is taken as the template and hidden, which then
                    // excludes it from the item pool.
                    if (child.GetComponent<Button>() != null)
                    {
                        海域项模板 = child.gameObject;
                        海域项模板.SetActive(false);
                        break;
                    }
                }
            }
            if (海域项模板 == null && 海域列表容器 != null)
            {
                GameObject prefab = 获取海域项预制体();
                if (prefab != null)
                {
                    // This template instance lives inside the container and is re-hidden by
                    // 确保动态海域项 on each refresh.
                    海域项模板 = Instantiate(prefab, 海域列表容器);
                    if (海域项模板 != null)
                    {
                        海域项模板.name = "海域项模板";
                        海域项模板.SetActive(false);
                    }
                }
            }

            确保容器排版约束();
        }

        private void 确保绑定()
        {
            if (_已绑定)
            {
                return;
            }
            // The flag is set before any lookup, so failed lookups are not retried on later calls.
            _已绑定 = true;

            Transform root = transform;
            自动补齐海域列表容器与模板();

            if (当前海域文本 == null)
            {
                当前海域文本 = root.Find("当前海域文本")?.GetComponent<TextMeshProUGUI>();
            }
            if (关闭按钮 == null)
            {
                关闭按钮 = root.Find("关闭")?.GetComponent<Button>();
            }
            if (关闭按钮 == null)
            {
                Button[] allButtons = GetComponentsInChildren<Button>(true);
                foreach (Button btn in allButtons)
                {
                    if (btn == null)
                    {
                        continue;
                    }
                    // Falls back to the first button, in GetComponentsInChildren order, whose name
                    // contains 关闭 or Close or equals X.
                    if (btn.name.Contains("关闭") || btn.name.Contains("Close") || btn.name == "X")
                    {
                        关闭按钮 = btn;
                        break;
                    }
                }
            }
            if (关闭按钮 != null)
            {
                // Clearing the listeners first keeps repeated binding from stacking them. The
                // close action only deactivates this panel's GameObject.
                关闭按钮.onClick.RemoveAllListeners();
                关闭按钮.onClick.AddListener(() => gameObject.SetActive(false));
            }
            设置按钮文本(关闭按钮, "通用_关闭", "关闭");
            TextMeshProUGUI 标题文本 = transform.Find("标题")?.GetComponent<TextMeshProUGUI>();
            if (标题文本 != null)
            {
                标题文本.text = 家园本地化.移除Emoji(家园本地化.取("家园新版_海域选择标题", "海域选择"));
            }
        }

        /// <summary>
        /// Runs on every activation. It restores any CanvasGroup to fully visible and clickable,
        /// then binds and refreshes.
        /// </summary>
        private void OnEnable()
        {
            CanvasGroup 组 = GetComponent<CanvasGroup>();
            if (组 != null)
            {
                组.alpha = 1f;
                组.interactable = true;
                组.blocksRaycasts = true;
            }
            确保绑定();
            刷新();
        }

        /// <summary>
        /// When this activation makes the panel active in the hierarchy, OnEnable has already bound
        /// and refreshed it, and the two calls below repeat that work.
        /// </summary>
        public void 显示并刷新()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            确保绑定();
            刷新();
        }

        /// <summary>
        /// Rebuilds the item pool, then writes each item's name, quality, unlock label, lock mask
        /// and click handler from its config, the current adventure level and the saved current sea
        /// area.
        /// </summary>
        private void 刷新()
        {
            家园管理器 mgr = 获取管理器();
            if (mgr == null)
            {
                return;
            }

            自动补齐海域列表容器与模板();
            // A template binding is required here even when a prefab is set.
            if (海域列表容器 == null || 海域项模板 == null)
            {
                Debug.LogWarning("[海域选择UI] 缺少海域列表容器或模板绑定", this);
                return;
            }

            确保动态海域项(mgr);

            // 当前海域
            string 当前海域ID = mgr.存档数据 != null && mgr.存档数据.捕鱼数据 != null
                ? mgr.存档数据.捕鱼数据.当前海域
                : (mgr.海域配置列表 != null && mgr.海域配置列表.Count > 0 ? mgr.海域配置列表[0].ID : string.Empty);
            // The current ID comes from 存档数据.捕鱼数据.当前海域 when both objects exist, otherwise from the
            // first config. When 获取海域配置 returns null, the 当前海域空 text is shown.
            海域配置 当前海域配置 = mgr.获取海域配置(当前海域ID);
            if (当前海域文本 != null)
            {
                当前海域文本.text = 当前海域配置 != null
                    ? 家园本地化.格式("家园新版_当前海域", "当前海域：<color=#7FD4FF>{0}</color>", 家园本地化.海域名称(当前海域配置))
                    : 家园本地化.取("家园新版_当前海域空", "当前海域：暂无");
            }

            // 刷新海域列表
            int 当前冒险等级 = mgr.获取当前冒险等级();
            for (int i = 0; i < mgr.海域配置列表.Count; i++)
            {
                海域配置 海域 = mgr.海域配置列表[i];
                // Configs without a matching pooled item are skipped.
                GameObject 项 = i < _生成的项.Count ? _生成的项[i] : null;
                if (海域 == null || 项 == null)
                {
                    continue;
                }

                项.name = "海域项_" + 海域.ID;
                bool 可用于当前版本 = mgr.海域在当前版本可用(海域.ID);
                // Unlocking needs both version availability and enough level. Example: at level 10
                // a sea area that needs level 12 stays locked and shows the level-12 requirement.
                bool 已解锁 = 可用于当前版本 && 当前冒险等级 >= 海域.解锁冒险等级;
                // IDs are compared through 海域ID相同, not with ==.
                bool 是当前海域 = 家园管理器.海域ID相同(海域.ID, 当前海域ID);

                Transform itemTransform = 项.transform;

                // 海域名称
                TextMeshProUGUI 名称 = itemTransform.Find("名称")?.GetComponent<TextMeshProUGUI>();
                if (名称 != null)
                {
                    // The current area is green, other unlocked areas are uncoloured and locked
                    // areas are grey.
                    名称.text = 是当前海域 ? "<color=#7FFF9F>" + 家园本地化.海域名称(海域) + "</color>"
                        : (已解锁 ? 家园本地化.海域名称(海域)
                        : "<color=#666>" + 家园本地化.海域名称(海域) + "</color>");
                }

                // 品质标签
                TextMeshProUGUI 品质 = itemTransform.Find("品质文本")?.GetComponent<TextMeshProUGUI>();
                if (品质 != null)
                {
                    if (已解锁)
                    {
                        // F1 keeps one decimal place: a coefficient of 1.5 shows as "品质 1.5".
                        品质.text = string.Format("{0} {1:F1}", 家园本地化.取("词_品质", "品质"), 海域.鱼类品质系数);
                    }
                    else
                    {
                        品质.text = !可用于当前版本 ? 家园本地化.取("词_品质", "品质") + " " + 家园本地化.取("测试_解锁", "正式版解锁") : 家园本地化.格式("家园新版_海域等级解锁", "<color=#666>解锁：冒险等级{0}</color>", 海域.解锁冒险等级);
                    }
                }

                // 解锁状态标签
                TextMeshProUGUI 解锁 = itemTransform.Find("解锁文本")?.GetComponent<TextMeshProUGUI>();
                if (解锁 != null)
                {
                    // Label priority: current area, then unlocked, then unavailable in this
                    // version, then the level requirement.
                    if (是当前海域)
                    {
                        解锁.text = 家园本地化.取("家园新版_海域当前", "<color=#7FFF9F>当前海域</color>");
                    }
                    else if (已解锁)
                    {
                        // A quality coefficient within 0.01 of 12 shows the 最佳自动渔场 tag. The
                        // tolerance avoids an exact float comparison.
                        if (Mathf.Abs(海域.鱼类品质系数 - 12f) < 0.01f)
                        {
                            string bestFishTag = 家园本地化.取("家园新版_最佳自动渔场", "[最佳自动渔场]");
                            解锁.text = "<color=#7FFF9F>" + bestFishTag + "</color>";
                        }
                        else
                        {
                            解锁.text = 家园本地化.取("家园新版_海域已解锁", "<color=#AAA>已解锁</color>");
                        }
                    }
                    else if (!可用于当前版本)
                    {
                        解锁.text = "<color=#666>" + 家园本地化.取("测试_解锁", "正式版解锁") + "</color>";
                    }
                    else
                    {
                        解锁.text = 家园本地化.格式("家园新版_海域等级解锁", "<color=#666>解锁：冒险等级{0}</color>", 海域.解锁冒险等级);
                    }
                }

                // 锁定遮罩
                Transform 遮罩 = itemTransform.Find("锁定遮罩");
                if (遮罩 != null)
                {
                    // The mask shows whenever the area is not unlocked, whichever reason applies.
                    遮罩.gameObject.SetActive(!已解锁);
                    TextMeshProUGUI 锁文本 = 遮罩.Find("锁定图标")?.GetComponent<TextMeshProUGUI>();
                    if (锁文本 != null)
                    {
                        锁文本.text = !可用于当前版本 ? 家园本地化.取("测试_解锁", "正式版解锁") : 家园本地化.格式("家园新版_海域等级解锁", "解锁：冒险等级{0}", 海域.解锁冒险等级);
                    }
                }

                // 点击切换
                Button btn = 项.GetComponent<Button>();
                if (btn == null)
                {
                    Debug.LogWarning("[海域选择UI] 项模板缺少Button: " + 项.name, 项);
                    continue;
                }
                // Items are reused across refreshes, so old handlers are cleared to keep one click
                // from switching several times.
                btn.onClick.RemoveAllListeners();
                // Clicks work only on areas that are available, unlocked and not already current.
                btn.interactable = 可用于当前版本 && 已解锁 && !是当前海域;
                // Copies the loop's config into a per-iteration local so that each handler
                // switches to its own area.
                海域配置 解除绑定海域 = 海域;
                btn.onClick.AddListener(() =>
                {
                    // After switching, the panel refreshes so that labels, colours and
                    // interactable states follow the new current area.
                    mgr.切换海域(解除绑定海域.ID);
                    刷新();
                });
            }
        }
    }
}
