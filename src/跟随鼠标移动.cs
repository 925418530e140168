/*
 * Places a UI element beside the mouse cursor every frame and keeps it inside a pixel margin of
 * the screen. LateUpdate refreshes the canvas references, picks a side offset from the cursor's
 * position, and scales it for resolution. It then runs corner-based correction passes and
 * recentres the element if it is too big for the screen, before turning the screen point into a
 * world position. A last pass measures the corners of the element as placed and shifts it once
 * more. While 允许修正 is true, 偏移 is overwritten each frame, so its Inspector value only matters when
 * 允许修正 is false.
 */
using UnityEngine;
using UnityEngine.UI;

public class 跟随鼠标移动 : MonoBehaviour
{
    public Vector2 偏移 = new Vector2(-100, 0);
    public Vector2 额外偏移 = Vector2.zero;
    public bool 允许修正 = true;
    public float 边距 = 10f;
    public int 最大迭代 = 4;
    
    public bool 启用分辨率适配 = true;
    public Vector2 参考分辨率 = new Vector2(1920, 1080);
    
    private RectTransform 自身Rect;
    private Canvas 所在画布;
    private RectTransform 画布Rect;
    private Camera 渲染相机;
    private Vector2 当前分辨率;
    private CanvasScaler 画布缩放器;
    private Vector2 上一帧屏幕位置;
    
    void Awake()
    {
        // Called here, in Start and in every LateUpdate. Missing references are looked up again
        // until found, and the camera and scaler are re-read from the canvas each time.
        初始化组件();
    }
    
    void Start()
    {
        初始化组件();
        if (自身Rect != null)
        {
            if (渲染相机 != null)
            {
                // With a camera, the world position is projected to screen pixels; without one,
                // the world position is stored as-is, as if it were already in screen pixels.
                上一帧屏幕位置 = RectTransformUtility.WorldToScreenPoint(渲染相机, 自身Rect.position);
            }
            else
            {
                上一帧屏幕位置 = 自身Rect.position;
            }
        }
    }
    
    void 初始化组件()
    {
        if (自身Rect == null)
        {
            自身Rect = GetComponent<RectTransform>();
        }
        
        if (所在画布 == null)
        {
            所在画布 = GetComponentInParent<Canvas>();
        }
        
        if (所在画布 != null)
        {
            画布Rect = 所在画布.transform as RectTransform;
            渲染相机 = 所在画布.worldCamera;
            画布缩放器 = 所在画布.GetComponent<CanvasScaler>();
        }
        
        当前分辨率 = new Vector2(Screen.width, Screen.height);
    }
    
    void LateUpdate()
    {
        // Refreshing every frame picks up a canvas camera or scaler that changes at runtime.
        初始化组件();
        if (自身Rect == null || 所在画布 == null)
        {
            return;
        }
        
        Vector2 鼠标位置 = Input.mousePosition;
        
        // This first offset is used only by the simple-follow branch; the corrected path
        // recomputes it after choosing a side.
        Vector2 适配后偏移 = 计算适配偏移();
        Vector2 目标屏幕 = 鼠标位置 + 适配后偏移;
        
        if (!允许修正)
        {
            简单跟随(目标屏幕);
            return;
        }
        
        // The cursor in the right third of the screen puts the element on its left. For example,
        // at width 1920 a cursor at x 1400 is past 1280, so the offset becomes -270; otherwise it
        // is +240.
        if (鼠标位置.x > (Screen.width * 2f / 3f))
        {
            偏移 = new Vector2(-270f, 0f);
        }
        else
        {
            偏移 = new Vector2(240f, 0f);
        }
        
        if (额外偏移 != Vector2.zero)
        {
            // The sign follows the chosen side, so a positive 额外偏移.x always pushes further from
            // the cursor: -270 with 20 gives -290, and 240 with 20 gives 260.
            float 缩进方向 = (偏移.x >= 0) ? 1f : -1f;
            偏移 = new Vector2(偏移.x + 额外偏移.x * 缩进方向, 偏移.y + 额外偏移.y);
        }
        
        适配后偏移 = 计算适配偏移();
        目标屏幕 = 鼠标位置 + 适配后偏移;
        
        // Order matters: the iterative pass clamps the edges first, then the oversize check may
        // override an axis by centring it.
        迭代修正位置(ref 目标屏幕);
        极端情况处理(ref 目标屏幕);
        
        应用最终位置(目标屏幕);
        // Measures the element after it has actually been placed, which catches scaling or
        // rotation that the pivot-based estimate missed.
        最终边界修正(ref 目标屏幕);
        
        上一帧屏幕位置 = 目标屏幕;
    }
    
    Vector2 计算适配偏移()
    {
        if (!启用分辨率适配)
        {
            return 偏移;
        }
        
        Vector2 当前屏幕 = new Vector2(Screen.width, Screen.height);
        if (当前屏幕 != 当前分辨率)
        {
            当前分辨率 = 当前屏幕;
        }
        
        float 缩放比例X = 1f;
        float 缩放比例Y = 1f;
        
        if (画布缩放器 != null)
        {
            switch (画布缩放器.uiScaleMode)
            {
                case CanvasScaler.ScaleMode.ConstantPixelSize:
                    缩放比例X = 1f;
                    缩放比例Y = 1f;
                    break;
                    
                case CanvasScaler.ScaleMode.ScaleWithScreenSize:
                    // Uses this component's own 参考分辨率, not the scaler's reference resolution. At
                    // 2560x1440 against 1920x1080 the ratio is 1.333, so an offset of 240 becomes
                    // 320.
                    缩放比例X = 当前屏幕.x / 参考分辨率.x;
                    缩放比例Y = 当前屏幕.y / 参考分辨率.y;
                    break;
                    
                case CanvasScaler.ScaleMode.ConstantPhysicalSize:
                    // Screen.dpi divided by 96; other scale modes fall through the switch and keep
                    // a factor of 1.
                    float dpiScale = Screen.dpi / 96f;
                    缩放比例X = dpiScale;
                    缩放比例Y = dpiScale;
                    break;
            }
        }
        else
        {
            缩放比例X = 当前屏幕.x / 参考分辨率.x;
            缩放比例Y = 当前屏幕.y / 参考分辨率.y;
        }
        
        return new Vector2(偏移.x * 缩放比例X, 偏移.y * 缩放比例Y);
    }
    
    void 简单跟随(Vector2 目标屏幕)
    {
        if (所在画布 == null)
        {
            自身Rect.position = 目标屏幕;
            return;
        }
        
        Vector3 世界位置;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(
            画布Rect, 目标屏幕, 渲染相机, out 世界位置))
        {
            自身Rect.position = 世界位置;
        }
        else
        {
            // If the point cannot be projected onto the canvas plane, the screen point is written
            // as the world position.
            自身Rect.position = 目标屏幕;
        }
    }
    
    void 迭代修正位置(ref Vector2 目标屏幕)
    {
        Vector2 矩形大小 = 自身Rect.rect.size;
        Vector2 矩形中心偏移 = 自身Rect.pivot;
        
        // At most 最大迭代 passes. A pass stops early when every corner is inside the margin, or when
        // the point does not hit the canvas plane.
        for (int i = 0; i < 最大迭代; i++)
        {
            Vector2 矩形本地位置;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                画布Rect, 目标屏幕, 渲染相机, out 矩形本地位置))
            {
                break;
            }
            
            // Corners are built in canvas-local space from the target point, the rect size and the
            // pivot. With the pivot at 0.5 they lie half the size away on each axis.
            Vector2 左下 = new Vector2(
                矩形本地位置.x - 矩形大小.x * (1f - 矩形中心偏移.x),
                矩形本地位置.y - 矩形大小.y * 矩形中心偏移.y
            );
            Vector2 右下 = new Vector2(
                矩形本地位置.x + 矩形大小.x * 矩形中心偏移.x,
                矩形本地位置.y - 矩形大小.y * 矩形中心偏移.y
            );
            Vector2 左上 = new Vector2(
                矩形本地位置.x - 矩形大小.x * (1f - 矩形中心偏移.x),
                矩形本地位置.y + 矩形大小.y * (1f - 矩形中心偏移.y)
            );
            Vector2 右上 = new Vector2(
                矩形本地位置.x + 矩形大小.x * 矩形中心偏移.x,
                矩形本地位置.y + 矩形大小.y * (1f - 矩形中心偏移.y)
            );
            
            Vector2 左下屏幕 = RectTransformUtility.WorldToScreenPoint(
                渲染相机, 画布Rect.TransformPoint(左下));
            Vector2 右下屏幕 = RectTransformUtility.WorldToScreenPoint(
                渲染相机, 画布Rect.TransformPoint(右下));
            Vector2 左上屏幕 = RectTransformUtility.WorldToScreenPoint(
                渲染相机, 画布Rect.TransformPoint(左上));
            Vector2 右上屏幕 = RectTransformUtility.WorldToScreenPoint(
                渲染相机, 画布Rect.TransformPoint(右上));
            
            bool 需要修正 = false;
            Vector2 修正量 = Vector2.zero;
            float 左溢出 = 0f, 右溢出 = 0f, 下溢出 = 0f, 上溢出 = 0f;
            
            Vector2[] 所有角点 = new Vector2[] { 左下屏幕, 右下屏幕, 左上屏幕, 右上屏幕 };
            
            for (int j = 0; j < 4; j++)
            {
                Vector2 角点 = 所有角点[j];
                
                if (角点.x < 边距)
                {
                    // Each side keeps the largest overshoot among the four corners. With a margin
                    // of 10, a corner at x -30 gives a left overflow of 40.
                    左溢出 = Mathf.Max(左溢出, 边距 - 角点.x);
                    需要修正 = true;
                }
                
                if (角点.x > (Screen.width - 边距))
                {
                    右溢出 = Mathf.Max(右溢出, 角点.x - (Screen.width - 边距));
                    需要修正 = true;
                }
                
                if (角点.y < 边距)
                {
                    下溢出 = Mathf.Max(下溢出, 边距 - 角点.y);
                    需要修正 = true;
                }
                
                if (角点.y > (Screen.height - 边距))
                {
                    上溢出 = Mathf.Max(上溢出, 角点.y - (Screen.height - 边距));
                    需要修正 = true;
                }
            }
            
            if (!需要修正) break;
            
            // Opposing overflows cancel each other. In the example above the point moves right by
            // 40 pixels and the next pass rechecks.
            修正量 = new Vector2(左溢出 - 右溢出, 下溢出 - 上溢出);
            目标屏幕 += 修正量;
        }
    }
    
    void 极端情况处理(ref Vector2 目标屏幕)
    {
        Vector2 矩形大小 = 自身Rect.rect.size;
        
        float 缩放比例 = 1f;
        if (画布缩放器 != null)
        {
            switch (画布缩放器.uiScaleMode)
            {
                case CanvasScaler.ScaleMode.ScaleWithScreenSize:
                    // The size factor is the average of the two axis ratios. At 1280x720 against
                    // 1920x1080 it is 0.667.
                    缩放比例 = (Screen.width / 参考分辨率.x + Screen.height / 参考分辨率.y) / 2f;
                    break;
                case CanvasScaler.ScaleMode.ConstantPhysicalSize:
                    缩放比例 = Screen.dpi / 96f;
                    break;
            }
        }
        else
        {
            缩放比例 = (Screen.width / 参考分辨率.x + Screen.height / 参考分辨率.y) / 2f;
        }
        
        float 实际宽度 = 矩形大小.x * 缩放比例;
        float 实际高度 = 矩形大小.y * 缩放比例;
        
        // An element wider than the usable width cannot fit on either side, so it is centred
        // horizontally instead.
        if (实际宽度 > Screen.width - 2f * 边距)
        {
            目标屏幕.x = Screen.width / 2f;
        }
        
        if (实际高度 > Screen.height - 2f * 边距)
        {
            目标屏幕.y = Screen.height / 2f;
        }
    }
    
    void 应用最终位置(Vector2 目标屏幕)
    {
        Vector3 世界位置;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(
            画布Rect, 目标屏幕, 渲染相机, out 世界位置))
        {
            自身Rect.position = 世界位置;
        }
        else
        {
            自身Rect.position = 目标屏幕;
        }
    }
    
    void 最终边界修正(ref Vector2 目标屏幕)
    {
        if (自身Rect == null) return;
        
        Vector3[] 世界角点 = new Vector3[4];
        自身Rect.GetWorldCorners(世界角点);
        
        Vector2[] 屏幕角点 = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            屏幕角点[i] = RectTransformUtility.WorldToScreenPoint(渲染相机, 世界角点[i]);
        }
        
        float 最小x = Mathf.Min(Mathf.Min(屏幕角点[0].x, 屏幕角点[1].x), 
                                Mathf.Min(屏幕角点[2].x, 屏幕角点[3].x));
        float 最大x = Mathf.Max(Mathf.Max(屏幕角点[0].x, 屏幕角点[1].x), 
                                Mathf.Max(屏幕角点[2].x, 屏幕角点[3].x));
        float 最小y = Mathf.Min(Mathf.Min(屏幕角点[0].y, 屏幕角点[1].y), 
                                Mathf.Min(屏幕角点[2].y, 屏幕角点[3].y));
        float 最大y = Mathf.Max(Mathf.Max(屏幕角点[0].y, 屏幕角点[1].y), 
                                Mathf.Max(屏幕角点[2].y, 屏幕角点[3].y));
        
        float 屏幕宽度 = 最大x - 最小x;
        float 屏幕高度 = 最大y - 最小y;
        
        float 修正x = 0f;
        float 修正y = 0f;
        
        // If the measured box is wider than the screen minus both margins, it is centred.
        // Otherwise it is shifted inward, and when both edges overflow the right-edge check runs
        // last and wins.
        if (屏幕宽度 > Screen.width - 2f * 边距)
        {
            float 中心x = (最小x + 最大x) * 0.5f;
            修正x = Screen.width * 0.5f - 中心x;
        }
        else
        {
            if (最小x < 边距)
            {
                修正x = 边距 - 最小x;
            }
            if (最大x > Screen.width - 边距)
            {
                修正x = -(最大x - (Screen.width - 边距));
            }
        }
        
        if (屏幕高度 > Screen.height - 2f * 边距)
        {
            float 中心y = (最小y + 最大y) * 0.5f;
            // Mathf.Max clamps the vertical recentring shift so it is never negative: an oversize
            // element can be moved up but never down.
            修正y = Mathf.Max(0f, Screen.height * 0.5f - 中心y);
        }
        else
        {
            if (最小y < 边距)
            {
                修正y = 边距 - 最小y;
            }
            if (最大y > Screen.height - 边距)
            {
                修正y = -(最大y - (Screen.height - 边距));
            }
        }
        
        // Re-applies the position only when the shift exceeds 0.01 pixel. The updated point flows
        // back to LateUpdate through the ref parameter.
        if (Mathf.Abs(修正x) > 0.01f || Mathf.Abs(修正y) > 0.01f)
        {
            目标屏幕 += new Vector2(修正x, 修正y);
            应用最终位置(目标屏幕);
        }
    }
    
    void OnDrawGizmosSelected()
    {
        // 自身Rect is set only in Awake, Start or LateUpdate, so outside play mode it may be null.
        if (!Application.isPlaying) return;
        
        Vector3[] 世界角点 = new Vector3[4];
        自身Rect.GetWorldCorners(世界角点);
        
        Gizmos.color = Color.red;
        for (int i = 0; i < 4; i++)
        {
            // Wrapping with modulo 4 joins the last corner back to the first, closing the outline.
            int 下一个 = (i + 1) % 4;
            Gizmos.DrawLine(世界角点[i], 世界角点[下一个]);
        }
    }
}
