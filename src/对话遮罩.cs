/*
 * A singleton MonoBehaviour that, on Awake, builds an inactive child object holding its own
 * sorting-override Canvas, a GraphicRaycaster and a nearly transparent Image stretched over the
 * parent. Showing the mask activates that child and sets its alpha, and hiding it deactivates the
 * child. While the child is active, UI raycasts land on the image ahead of UI sorted below it.
 * Callers reach the mask through Instance, which stays null until the first Awake and is cleared
 * again when that instance is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 对话遮罩组件
/// 用于在对话界面打开时显示全屏遮罩，阻止鼠标操作打开其他界面
/// </summary>
public class 对话遮罩 : MonoBehaviour
{
    private static 对话遮罩 _instance;
    private GameObject 遮罩物体;
    private Image 遮罩图片;
    private Canvas 遮罩画布;
    private GraphicRaycaster 射线投射器;
    
    public static 对话遮罩 Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        // 单例模式
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            // A duplicate destroys its whole GameObject, not just this component, and returns
            // before initialising, so no second mask is built.
            Destroy(this.gameObject);
            return;
        }
        
        初始化遮罩();
    }

    /// <summary>
    /// 初始化遮罩物体
    /// </summary>
    private void 初始化遮罩()
    {
        // 创建遮罩物体
        遮罩物体 = new GameObject("对话遮罩_全屏拦截");
        // The mask is a child of this object, so it lives and dies with the singleton.
        遮罩物体.transform.SetParent(transform);
        遮罩物体.transform.localPosition = Vector3.zero;
        遮罩物体.transform.localScale = Vector3.one;
        
        // 添加Canvas组件（用于置顶）
        遮罩画布 = 遮罩物体.AddComponent<Canvas>();
        遮罩画布.overrideSorting = true;
        遮罩画布.sortingOrder = 9999; // 确保在最上层
        
        // 添加GraphicRaycaster用于拦截点击
        射线投射器 = 遮罩物体.AddComponent<GraphicRaycaster>();
        
        // 设置RectTransform为全屏
        RectTransform rectTransform = 遮罩物体.GetComponent<RectTransform>();
        // The RectTransform exists because adding the Canvas converted the plain Transform;
        // anchors 0..1 with zero offsets make the mask fill its parent.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        
        // 添加Image组件用于显示半透明效果和接收点击
        遮罩图片 = 遮罩物体.AddComponent<Image>();
        // 极低透明度，做到几乎不可见但仍属于可视对象，以便接收点击
        遮罩图片.color = new Color(0, 0, 0, 0.01f); // 极低透明度的黑色
        遮罩图片.raycastTarget = true; // 必须为true才能接收点击
        
        // 初始状态为隐藏
        遮罩物体.SetActive(false);
        
        Debug.Log("[对话遮罩] 初始化完成：透明全屏拦截遮罩已创建");
    }

    /// <summary>
    /// 显示遮罩（在对话打开时调用）
    /// </summary>
    public void 显示遮罩(float 透明度 = 0.01f)
    {
        if (遮罩物体 == null)
        {
            Debug.LogWarning("[对话遮罩] 遮罩物体不存在，尝试重新初始化");
            // This also covers the case where the child was destroyed from outside, since Unity's
            // null check is then true.
            初始化遮罩();
        }
        
        if (遮罩物体 != null)
        {
            遮罩物体.SetActive(true);
            // 允许在对话期间微调遮罩强度（默认极低透明度）
            if (遮罩图片 != null)
            {
                // The alpha is clamped to 0.01..1, so 0 becomes 0.01, 1.5 becomes 1 and 0.3 stays
                // 0.3; the log below prints the unclamped argument.
                float clamped = Mathf.Max(0.01f, Mathf.Clamp01(透明度));
                遮罩图片.color = new Color(0, 0, 0, clamped);
            }
            Debug.Log($"[对话遮罩] 已显示遮罩（透明度={透明度}），拦截所有鼠标操作");
        }
    }

    /// <summary>
    /// 显示半透明灰色遮罩（用于重要对话场景）
    /// </summary>
    public void 显示半透明遮罩(float 透明度 = 0.3f)
    {
        // This differs from 显示遮罩 only in its default alpha of 0.3.
        显示遮罩(透明度);
    }

    /// <summary>
    /// 隐藏遮罩（在对话关闭时调用）
    /// </summary>
    public void 隐藏遮罩()
    {
        if (遮罩物体 != null)
        {
            遮罩物体.SetActive(false);
            Debug.Log("[对话遮罩] 已隐藏遮罩，恢复正常操作");
        }
    }

    /// <summary>
    /// 检查遮罩是否正在显示
    /// </summary>
    public bool 是否显示中()
    {
        // activeSelf reports the child's own flag even when a parent is inactive.
        return 遮罩物体 != null && 遮罩物体.activeSelf;
    }

    /// <summary>
    /// 设置遮罩层级（如果需要调整优先级）
    /// </summary>
    public void 设置层级(int 层级)
    {
        if (遮罩画布 != null)
        {
            // Nothing restores the initial 9999, so the new order stays until it is set again.
            遮罩画布.sortingOrder = 层级;
            Debug.Log($"[对话遮罩] 遮罩层级已设置为：{层级}");
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the static, so a destroyed duplicate leaves it
        // intact.
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
