/*
 * Shows a UI overlay over a region while the adventure level is below a threshold, and removes it
 * once the threshold is reached. 确保遮罩节点 finds or builds the overlay hierarchy: the root, its
 * image, a fog material, a centered text child and a transparent click blocker. Awake, OnValidate
 * and 初始化 each call it. Outside code must then call 刷新显示 with the current level to toggle the root
 * and set its text. 同步遮罩区域 can fit the root to the reference region's rectangle within its parent.
 * The fog material is either reused from the image or created here, and only a created one is
 * destroyed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace 家园系统
{
    /// <summary>
    /// 左下角建造区域遮罩（由于结构清晰可控）：
    /// 1) 未达到冒险等级时显示整块遮罩
    /// 2) 达到冒险等级后整块遮罩消失
    /// 3) 仅挂载该脚本 + 场景RectTransform引用，可直接手动改位置/尺寸做效果微调
    /// </summary>
    public class 冒险等级迷雾遮罩 : MonoBehaviour
    {
        /// <summary>
        /// The overlay shows while the current level is below this value; with 10, level 9 shows
        /// the overlay and level 10 hides it.
        /// </summary>
        [Header("配置")]
        public int 解锁冒险等级 = 10;
        public Color 文本颜色 = new Color(0.92f, 0.96f, 1.0f, 0.95f);
        public Vector2 文本偏移 = Vector2.zero;
        public bool 自动创建默认遮罩;
        /// <summary>
        /// When false and no root is assigned or found by name, 确保遮罩节点 stops early, so the image
        /// and text stay unset and 刷新显示 does nothing.
        /// </summary>
        public bool 跟随参考区域 = true;
        /// <summary>
        /// Overrides the level check, keeping the overlay visible with the localized text of
        /// 强制锁定文本Key instead of the level message.
        /// </summary>
        public bool 强制锁定显示;
        public string 强制锁定文本Key = "测试_解锁";

        [Header("场景物体（可手动调整位置/尺寸）")]
        public GameObject 遮罩根物体;
        public Image 遮罩图片;
        public TextMeshProUGUI 提示文本;
        public RectTransform 参考区域;      // 要遮住的区域（例如左下角建造区）
        public RectTransform 限制容器;      // 遮罩父容器（限制在某窗口内）

        private RectTransform _root;
        /// <summary>
        /// Reused buffer for GetWorldCorners, so each sync allocates nothing; Unity fills index 0
        /// with the bottom-left corner and index 2 with the top-right corner.
        /// </summary>
        private readonly Vector3[] _refCorners = new Vector3[4];
        private Material _fogMat;
        /// <summary>
        /// True only when this component created the material, so OnDestroy never destroys a
        /// material taken from the image.
        /// </summary>
        private bool _fogMatIsInstance;

        public void 初始化(int 目标等级)
        {
            // Targets of 0 or below become 1.
            解锁冒险等级 = UnityEngine.Mathf.Max(1, 目标等级);
            确保遮罩节点();
        }

        private void Awake()
        {
            确保遮罩节点();
        }

        private void OnValidate()
        {
            // 编辑器下勾选项变化时，立即刷新，便于在Inspector直接看到效果
            确保遮罩节点();
        }

        private void OnEnable()
        {
            // 由外部按当前冒险等级刷新，避免此处误判导致 localPosition/SetActive 异常
        }

        private void OnDestroy()
        {
            if (_fogMat != null && _fogMatIsInstance)
            {
                UnityEngine.Object.Destroy(_fogMat);
            }
        }

        private void 确保遮罩节点()
        {
            // Missing references default to this object's own rect and its parent, and stay null
            // when those transforms are not RectTransforms.
            if (参考区域 == null)
            {
                参考区域 = transform as RectTransform;
            }
            if (限制容器 == null)
            {
                限制容器 = transform.parent as RectTransform;
            }

            if (遮罩根物体 == null)
            {
                // Searches only this object's direct children, for the name that 创建默认遮罩根物体 gives
                // its root.
                Transform 已存在 = transform.Find("冒险等级迷雾遮罩");
                if (已存在 != null)
                {
                    遮罩根物体 = 已存在.gameObject;
                }
            }

            if (遮罩根物体 == null)
            {
                if (!自动创建默认遮罩)
                {
                    return;
                }
                遮罩根物体 = 创建默认遮罩根物体();
            }

            _root = 遮罩根物体.GetComponent<RectTransform>();
            if (_root == null)
            {
                _root = 遮罩根物体.AddComponent<RectTransform>();
            }

            if (遮罩图片 == null)
            {
                遮罩图片 = 遮罩根物体.GetComponent<Image>();
            }
            if (遮罩图片 == null)
            {
                遮罩图片 = 遮罩根物体.AddComponent<Image>();
            }
            遮罩图片.raycastTarget = true;
            // Only a nearly invisible color (alpha at most 0.01) is replaced by the dark
            // translucent default, so a visible color set on the prefab is kept.
            if (遮罩图片.color.a <= 0.01f)
            {
                遮罩图片.color = new Color(0.1f, 0.14f, 0.2f, 0.48f);
            }
            // 优先复用手工在 prefab 上拖好的材质，避免每次 Awake/OnEnable 都重新 new Material 造成闪烁。
            if (_fogMat == null)
            {
                Material current = 遮罩图片.material;
                // An existing material is reused only when its shader has this exact name, and it
                // is marked as not owned.
                if (current != null && current.shader != null && current.shader.name == "UI/FogMaskHome")
                {
                    _fogMat = current;
                    _fogMatIsInstance = false;
                }
            }

            if (_fogMat == null)
            {
                // If neither shader is found, the image keeps its current material and _fogMat
                // stays null, so the lookup runs again on the next call.
                Shader shader = Shader.Find("UI/FogMaskHome");
                if (shader == null)
                {
                    shader = Shader.Find("Unlit/Transparent");
                }
                if (shader != null)
                {
                    _fogMat = new Material(shader);
                    _fogMatIsInstance = true;
                    遮罩图片.material = _fogMat;
                }
            }

            // The text child is looked up by name on every call, so the layout and font settings
            // below are reapplied each time, overwriting manual edits.
            Transform textTf = 遮罩根物体.transform.Find("解锁文本");
            if (textTf == null)
            {
                GameObject textGo = new GameObject("解锁文本", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
                textTf = textGo.transform;
                textTf.SetParent(遮罩根物体.transform, false);
            }

            RectTransform textRect = textTf as RectTransform;
            if (textRect != null)
            {
                textRect.anchorMin = new Vector2(0.5f, 0.5f);
                textRect.anchorMax = new Vector2(0.5f, 0.5f);
                textRect.pivot = new Vector2(0.5f, 0.5f);
                textRect.anchoredPosition = 文本偏移;
                // Fixed 520 by 96 box centered on the root, shifted by 文本偏移.
                textRect.sizeDelta = new Vector2(520f, 96f);
            }

            if (提示文本 == null)
            {
                提示文本 = textTf.GetComponent<TextMeshProUGUI>();
            }
            if (提示文本 == null)
            {
                提示文本 = textTf.gameObject.AddComponent<TextMeshProUGUI>();
            }
            提示文本.alignment = TextAlignmentOptions.Center;
            提示文本.fontSize = 38f;
            提示文本.textWrappingMode = TextWrappingModes.NoWrap;
            提示文本.color = 文本颜色;

            // 解锁前遮罩内禁用射线，避免“左下角建造区”的按钮被点击。
            if (遮罩根物体.transform.Find("输入拦截层") == null)
            {
                // A transparent Image stretched over the whole root with raycastTarget on catches
                // clicks while the root is active. Made first sibling, it stays behind the text.
                GameObject blocker = new GameObject("输入拦截层", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                Transform blockerTf = blocker.transform;
                blockerTf.SetParent(遮罩根物体.transform, false);
                blockerTf.SetAsFirstSibling();
                RectTransform blockerRect = blocker.GetComponent<RectTransform>();
                blockerRect.anchorMin = Vector2.zero;
                blockerRect.anchorMax = Vector2.one;
                blockerRect.offsetMin = Vector2.zero;
                blockerRect.offsetMax = Vector2.zero;
                Image blockerImg = blocker.GetComponent<Image>();
                blockerImg.color = new Color(0f, 0f, 0f, 0f);
                blockerImg.raycastTarget = true;
            }
        }

        private GameObject 创建默认遮罩根物体()
        {
            // The default root stretches over 限制容器, or this object if that is missing, with zero
            // offsets. Placed last among its siblings, it draws above them.
            GameObject root = new GameObject("冒险等级迷雾遮罩", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            Transform parent = 限制容器 != null ? 限制容器 : transform;
            root.transform.SetParent(parent, false);
            RectTransform rect = root.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            rect.SetAsLastSibling();
            return root;
        }

        private void 同步遮罩区域()
        {
            // 默认不跟随：使用你在根物体上手动拖好的 anchors/position/size，避免每帧改布局导致“非动画”型材质抖动。
            if (!跟随参考区域 || _root == null || 参考区域 == null)
            {
                return;
            }

            // 让遮罩与参考区域保持同一父坐标空间（通常遮罩直接做参考区域的兄弟节点）
            RectTransform targetParent = _root.parent as RectTransform;
            // Without a RectTransform parent there is no local space to map into, so the layout is
            // left as is.
            if (targetParent == null)
            {
                return;
            }

            参考区域.GetWorldCorners(_refCorners);
            // Overlay 画布下屏幕坐标系更稳定，先换算再映射本地坐标
            Vector2 screen0 = RectTransformUtility.WorldToScreenPoint(null, _refCorners[0]);
            Vector2 screen2 = RectTransformUtility.WorldToScreenPoint(null, _refCorners[2]);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(targetParent, screen0, null, out Vector2 localMin);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(targetParent, screen2, null, out Vector2 localMax);

            Vector2 size = localMax - localMin;
            Vector2 center = (localMin + localMax) * 0.5f;

            // 把遮罩矩形裁到父容器范围内（容器外部区域不显示遮罩）
            Rect bounds = targetParent.rect;
            // Half sizes have a floor of 1, so a zero-sized region still gives a usable clamp
            // range.
            float halfW = Mathf.Max(1f, size.x * 0.5f);
            float halfH = Mathf.Max(1f, size.y * 0.5f);
            float minX = bounds.xMin + halfW;
            float maxX = bounds.xMax - halfW;
            float minY = bounds.yMin + halfH;
            float maxY = bounds.yMax - halfH;

            // Example with a parent spanning x -400 to 400: a 300-wide region centered at 350
            // gives a range of -250 to 250, so the center moves to 250 and the width is unchanged.
            // A 900-wide region gives minX 50 above maxX -50, so the mask is centered at 0 at the
            // full 800 width.
            if (minX > maxX)
            {
                center.x = (bounds.xMin + bounds.xMax) * 0.5f;
                size.x = bounds.width;
            }
            else
            {
                center.x = Mathf.Clamp(center.x, minX, maxX);
            }

            if (minY > maxY)
            {
                center.y = (bounds.yMin + bounds.yMax) * 0.5f;
                size.y = bounds.height;
            }
            else
            {
                center.y = Mathf.Clamp(center.y, minY, maxY);
            }

            // 固定锚点再设位置/尺寸，避免拉伸锚点让 sizeDelta 被隐式改写
            _root.anchorMin = new Vector2(0.5f, 0.5f);
            _root.anchorMax = new Vector2(0.5f, 0.5f);
            _root.pivot = new Vector2(0.5f, 0.5f);
            _root.anchoredPosition = center;
            // Sizes are at least 1 on each axis.
            _root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(1f, size.x));
            _root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(1f, size.y));
            _root.SetAsLastSibling(); // 保证始终压在建造区上方
        }

        public void 刷新显示(int 当前冒险等级)
        {
            // Does nothing until 确保遮罩节点 has resolved the root, image and text, for example when
            // auto-creation is off and no root exists.
            if (遮罩根物体 == null || 提示文本 == null || 遮罩图片 == null)
            {
                return;
            }

            bool shouldShow = 强制锁定显示 || 当前冒险等级 < 解锁冒险等级;
            遮罩根物体.SetActive(shouldShow);
            if (!shouldShow)
            {
                return;
            }

            if (强制锁定显示)
            {
                // A blank or whitespace key falls back to the default key.
                string key = string.IsNullOrWhiteSpace(强制锁定文本Key) ? "测试_解锁" : 强制锁定文本Key;
                提示文本.text = 家园本地化.取(key, "");
                return;
            }
            // Passes the unlock level, not the current level, so the message stays the same until
            // the threshold is reached.
            提示文本.text = 家园本地化.格式("家园新版_冒险等级解锁", "冒险等级{0}解锁", 解锁冒险等级);
        }
    }
}
