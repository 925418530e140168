/*
 * Keeps UI panels and positions inside the visible screen area. It sets the main CanvasScaler to a
 * 1920x1080 reference in Expand mode, then works out how much of the canvas is actually visible
 * and clamps dragged elements into that rectangle. The first clamp runs in a coroutine two frames
 * after Start. After that, LateUpdate polls the screen size once a second and repeats the scaler
 * setup and the clamp whenever the resolution changes. The clamp helpers also read 层级.Instance and
 * its referenced objects.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenAdapter : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance, so other code can call the clamp
    /// helpers without holding a reference.
    /// </summary>
    public static ScreenAdapter Instance;

    [Header("引用（Inspector赋值）")]
    public Camera 主相机;
    public CanvasScaler 主画布缩放器;

    [Header("UI防出屏兜底")]
    public bool 使用屏幕安全区 = true;
    public float 面板边距 = 2f;

    private int _cachedW, _cachedH;
    private float 检查计时器;
    private const float 检查间隔 = 1f;

    void Awake()
    {
        Instance = this;

        if (主相机 == null) 主相机 = Camera.main;

        // Caps the Inspector value at 2, so a larger panel margin set in the Inspector is never
        // used.
        面板边距 = Mathf.Min(面板边距, 2f);

        // Seeds the cached size so LateUpdate only reacts to a real change after startup.
        _cachedW = Screen.width;
        _cachedH = Screen.height;
    }

    void Start()
    {
        修正画布缩放器();
        StartCoroutine(延迟首次智能约束());
    }

    /// <summary>
    /// Each clamp waits for the next frame and forces a canvas update first, so the rect sizes and
    /// positions it reads reflect the layout built so far. The pass is repeated one frame later for
    /// layouts that settle late.
    /// </summary>
    System.Collections.IEnumerator 延迟首次智能约束()
    {
        yield return null;
        Canvas.ForceUpdateCanvases();
        钳制所有可拖拽元素();
        yield return null;
        Canvas.ForceUpdateCanvases();
        钳制所有可拖拽元素();
    }

    void LateUpdate()
    {
        检查计时器 += Time.deltaTime;
        // Polls once per second instead of every frame; a resolution change can therefore take up
        // to a second to be handled.
        if (检查计时器 >= 检查间隔)
        {
            检查计时器 = 0f;
            if (Screen.width != _cachedW || Screen.height != _cachedH)
            {
                _cachedW = Screen.width;
                _cachedH = Screen.height;
                Debug.Log($"[ScreenAdapter] 分辨率变化: {_cachedW}x{_cachedH}");
                修正画布缩放器();
                钳制所有可拖拽元素();
            }
        }
    }

    public void 修正画布缩放器()
    {
        // Falls back to the scaler held by 层级.Instance when none was assigned; without either, the
        // method leaves the canvas untouched.
        if (主画布缩放器 == null)
        {
            if (层级.Instance != null && 层级.Instance.主画布缩放器 != null)
                主画布缩放器 = 层级.Instance.主画布缩放器;
        }

        if (主画布缩放器 == null) return;

        主画布缩放器.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        主画布缩放器.referenceResolution = new Vector2(1920, 1080);
        主画布缩放器.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
        主画布缩放器.matchWidthOrHeight = 0f;
    }

    /// <summary>
    /// Mirrors the CanvasScaler scale-factor formula to find the half-size of the visible canvas in
    /// reference units. Example with Expand: a 2560x1080 screen gives ScaleW 1.333 and ScaleH 1, so
    /// the factor is 1, the visible size is 2560x1080 and the result is (1280, 540). A 1280x720
    /// screen gives a factor of 0.667, so the visible size is 1920x1080 and the result is (960,
    /// 540).
    /// </summary>
    public Vector2 获取画布可见半尺寸()
    {
        if (主画布缩放器 == null) return new Vector2(960f, 540f);

        var RefRes = 主画布缩放器.referenceResolution;
        float screenW = Screen.width;
        float screenH = Screen.height;
        if (screenW <= 0f || screenH <= 0f) return RefRes * 0.5f;

        float ScaleW = screenW / RefRes.x;
        float ScaleH = screenH / RefRes.y;
        float scaleFactor;
        switch (主画布缩放器.screenMatchMode)
        {
            case CanvasScaler.ScreenMatchMode.Shrink:
                scaleFactor = Mathf.Max(ScaleW, ScaleH);
                break;
            case CanvasScaler.ScreenMatchMode.Expand:
                scaleFactor = Mathf.Min(ScaleW, ScaleH);
                break;
            default:
                float match = 主画布缩放器.matchWidthOrHeight;
                float logWidth = Mathf.Log(ScaleW, 2f);
                float logHeight = Mathf.Log(ScaleH, 2f);
                scaleFactor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, match));
                break;
        }

        if (scaleFactor <= 0f) scaleFactor = 1f;
        float visible半宽 = screenW / scaleFactor;
        float visible半高 = screenH / scaleFactor;
        return new Vector2(visible半宽 * 0.5f, visible半高 * 0.5f);
    }

    /// <summary>
    /// Returns the visible rectangle centred on the canvas origin, shrunk by the margin and, if
    /// enabled, by the screen safe area.
    /// </summary>
    public Rect 获取画布可见矩形(float 边距 = 0f)
    {
        Vector2 半尺寸 = 获取画布可见半尺寸();
        float left = -半尺寸.x + 边距;
        float right = 半尺寸.x - 边距;
        float bottom = -半尺寸.y + 边距;
        float top = 半尺寸.y - 边距;

        if (使用屏幕安全区 && Screen.width > 0 && Screen.height > 0)
        {
            Rect safe = Screen.safeArea;
            if (safe.width > 0f && safe.height > 0f)
            {
                float localLeft = -半尺寸.x;
                float localBottom = -半尺寸.y;
                float localWidth = 半尺寸.x * 2f;
                float localHeight = 半尺寸.y * 2f;
                float screenW = Screen.width;
                float screenH = Screen.height;

                // Maps safe-area pixels to canvas units by their fraction of the screen. Example:
                // half-size 960, screen width 1920 and safe.xMin 100 give -960 + 1920 × 100/1920 =
                // -860, plus the margin.
                left = Mathf.Max(left, localLeft + localWidth * (safe.xMin / screenW) + 边距);
                right = Mathf.Min(right, localLeft + localWidth * (safe.xMax / screenW) - 边距);
                bottom = Mathf.Max(bottom, localBottom + localHeight * (safe.yMin / screenH) + 边距);
                top = Mathf.Min(top, localBottom + localHeight * (safe.yMax / screenH) - 边距);
            }
        }

        // If the margins or safe area leave no room on an axis, that axis reverts to the full
        // visible extent instead of an inverted rectangle.
        if (left > right)
        {
            left = -半尺寸.x;
            right = 半尺寸.x;
        }

        if (bottom > top)
        {
            bottom = -半尺寸.y;
            top = 半尺寸.y;
        }

        return Rect.MinMaxRect(left, bottom, right, top);
    }

    public Vector2 获取相机半尺寸()
    {
        if (主相机 == null) 主相机 = Camera.main;
        if (主相机 == null) return new Vector2(2.76f, 1.55f);
        float halfH = 主相机.orthographicSize;
        return new Vector2(halfH * 主相机.aspect, halfH);
    }

    /// <summary>
    /// Clamps a position relative to the canvas centre. Example: a half-width of 960 with margin 2
    /// limits x to ±958. A margin larger than the half-size is dropped, not allowed to invert the
    /// range.
    /// </summary>
    public Vector3 钳制UI坐标(Vector3 pos, float 边距 = 2f)
    {
        Vector2 Bounds = 获取画布可见半尺寸();
        float 安全X = Bounds.x - 边距;
        float 安全Y = Bounds.y - 边距;
        if (安全X < 0f) 安全X = Bounds.x;
        if (安全Y < 0f) 安全Y = Bounds.y;

        pos.x = Mathf.Clamp(pos.x, -安全X, 安全X);
        pos.y = Mathf.Clamp(pos.y, -安全Y, 安全Y);
        return pos;
    }

    /// <summary>
    /// Clamps a world position to the orthographic camera's view around its current position, using
    /// the half-size from 获取相机半尺寸.
    /// </summary>
    public Vector3 钳制世界坐标(Vector3 pos, float 边距 = 0f)
    {
        Vector2 半尺寸 = 获取相机半尺寸();
        if (主相机 == null) 主相机 = Camera.main;
        float cx = 主相机 != null ? 主相机.transform.position.x : 0f;
        float cy = 主相机 != null ? 主相机.transform.position.y : 0f;
        pos.x = Mathf.Clamp(pos.x, cx - (半尺寸.x - 边距), cx + (半尺寸.x - 边距));
        pos.y = Mathf.Clamp(pos.y, cy - (半尺寸.y - 边距), cy + (半尺寸.y - 边距));
        return pos;
    }

    /// <summary>
    /// Measures the element's corners in canvas space and shifts it by the amount it overhangs the
    /// visible rectangle. If it overhangs both sides, the two corrections add up; for example, +10
    /// on the left and -5 on the right give a net shift of +5. Returns true only when the shift is
    /// more than 0.01 units.
    /// </summary>
    public bool 钳制RectTransform到画布内(RectTransform rt, float 边距 = 2f,
        bool 超大时自动缩小 = true, float 最小缩放比例 = 0.05f)
    {
        if (rt == null) return false;
        if (主画布缩放器 == null && 层级.Instance != null)
        {
            主画布缩放器 = 层级.Instance.主画布缩放器;
        }

        if (主画布缩放器 == null) return false;

        RectTransform 画布Rect = 主画布缩放器.GetComponent<RectTransform>();
        RectTransform 父 = rt.parent as RectTransform;
        if (画布Rect == null || 父 == null) return false;

        Rect 可见矩形 = 获取画布可见矩形(边距);
        // Forces a layout rebuild so the corners read below match the element's current content
        // size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(rt);

        Bounds b = 获取画布空间Bounds(rt, 画布Rect);
        bool 已修改 = false;

        Vector2 修正 = Vector2.zero;
        if (b.min.x < 可见矩形.xMin) 修正.x += 可见矩形.xMin - b.min.x;
        if (b.max.x > 可见矩形.xMax) 修正.x += 可见矩形.xMax - b.max.x;
        if (b.min.y < 可见矩形.yMin) 修正.y += 可见矩形.yMin - b.min.y;
        if (b.max.y > 可见矩形.yMax) 修正.y += 可见矩形.yMax - b.max.y;

        if (修正.sqrMagnitude > 0.0001f)
        {
            // The shift is applied in canvas space, then converted back to world space and into
            // the parent's local space. This keeps it correct under scaled or nested parents, and
            // the existing z value is kept.
            Vector3 realLocalPos = 画布Rect.InverseTransformPoint(rt.position);
            realLocalPos += new Vector3(修正.x, 修正.y, 0f);
            Vector3 design = 画布Rect.TransformPoint(realLocalPos);
            Vector3 after = 父.InverseTransformPoint(design);
            rt.localPosition = new Vector3(after.x, after.y, rt.localPosition.z);
            已修改 = true;
        }

        return 已修改;
    }

    /// <summary>
    /// Builds an axis-aligned box from the canvas-space positions of all four world corners, so
    /// rotated or scaled elements are covered.
    /// </summary>
    static Bounds 获取画布空间Bounds(RectTransform rt, RectTransform 画布Rect)
    {
        Vector3[] 角点 = new Vector3[4];
        rt.GetWorldCorners(角点);

        Vector3 min = 画布Rect.InverseTransformPoint(角点[0]);
        Vector3 max = min;

        for (int i = 1; i < 角点.Length; i++)
        {
            Vector3 p = 画布Rect.InverseTransformPoint(角点[i]);
            min = Vector3.Min(min, p);
            max = Vector3.Max(max, p);
        }

        Vector3 中心 = (min + max) * 0.5f;
        Vector3 尺寸 = max - min;
        return new Bounds(中心, 尺寸);
    }

    public Vector3 钳制UI坐标考虑缩放(RectTransform rt, float 父级缩放, float 边距 = 2f)
    {
        if (rt == null) return Vector3.zero;

        钳制RectTransform到画布内(rt, 边距);
        return rt.localPosition;
    }

    public void 钳制缩放层子元素(Transform 缩放层, float 缩放值)
    {
        if (缩放层 == null) return;
        for (int i = 0; i < 缩放层.childCount; i++)
        {
            Transform child = 缩放层.GetChild(i);
            if (child == null || !child.gameObject.activeInHierarchy) continue;

            var rt2D = child as RectTransform;
            if (rt2D == null) continue;

            钳制RectTransform到画布内(rt2D, 面板边距);
        }
    }

    /// <summary>
    /// Each target is clamped inside its own try block, so a failure in one does not stop the
    /// others; any exceptions are discarded.
    /// </summary>
    public void 钳制所有可拖拽元素()
    {
        层级 d = 层级.Instance;
        if (d == null) return;

        try
        {
            存档 sd = d.存档;
            if (sd != null)
            {
                拖拽场景 ts = sd.拖拽场景;
                if (ts != null)
                {
                    ts.最后坐标 = ts.钳制坐标(ts.最后坐标);
                    ts.刷新坐标();
                }
            }
        }
        catch { }

        try
        {
            if (d.角色框父级 != null)
            {
                d.角色框父级.角色框父级坐标 = 钳制UI坐标(d.角色框父级.角色框父级坐标, 2f);
                d.角色框父级.刷新坐标();
            }
        }
        catch { }

        try
        {
            设置UI st = d.设置UI != null ? d.设置UI.GetComponent<设置UI>() : null;
            if (st != null && st.控件 != null)
            {
                RectTransform rt = st.控件.GetComponent<RectTransform>();
                if (rt != null) rt.localPosition = 钳制UI坐标(rt.localPosition, 2f);
            }
            if (st != null)
            {
                st.钳制所有UI缩放层();
            }
        }
        catch { }
    }
}
