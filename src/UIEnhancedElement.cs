/*
 * Scales its own RectTransform in response to pointer hover, press and release, and plays a UI
 * button sound on release. Every scale is computed from the localScale captured in Awake. Hover
 * and release go through UIEnhancementManager when there is one; without it, hover falls back to
 * local values only when useLocalSettings is on, while press uses local values whenever
 * useLocalSettings is set. isHovering and isPressed link the handlers: leaving while pressed keeps
 * the pressed scale, and the release callback restores hover if the pointer is still over the
 * element.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// 增强的UI元素组件 - 这个脚本可以添加到任何UI物体上，定制化地增强UI动画效果
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class UIEnhancedElement : MonoBehaviour, 
    IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [Header("增强设置")]
    public UIEnhanceType enhanceType = UIEnhanceType.Button;

    /// <summary>
    /// 由UIEnhancementManager设置的引用
    /// </summary>
    [HideInInspector] public UIEnhancementManager manager;
    
    [Header("本地覆盖")]
    [Tooltip("启用本地自定义设置")]
    public bool useLocalSettings = false;
    
    [Tooltip("本地悬停缩放")]
    public float localHoverScale = 1.1f;

    [Tooltip("本地点击缩放")]
    public float localClickScale = 0.95f;

    [Tooltip("本地动画时长")]
    public float localAnimationDuration = 0.2f;
    
    [Header("特效控制")]
    public bool enableHoverEffect = true;
    public bool enableClickEffect = true;
    public bool enableSoundEffect = true;
    
    private RectTransform rectTransform;
    /// <summary>
    /// Base for every scale set here, captured once in Awake; for example (1,1,1) with
    /// localHoverScale 1.1 gives (1.1,1.1,1.1) on local hover.
    /// </summary>
    private Vector3 originalScale;
    private bool isHovering;
    private bool isPressed;
    
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        originalScale = rectTransform.localScale;
        
        // 尝试获取Manager
        if (manager == null)
        {
            // A manager assigned before Awake is kept; otherwise the singleton is used, which is
            // null if none exists yet.
            manager = UIEnhancementManager.Instance;
        }
    }
    
    void OnEnable()
    {
        // Reset because exit and up events missed while disabled would otherwise leave stale flags
        // and a hover or pressed scale.
        isHovering = false;
        isPressed = false;
        if (rectTransform != null)
        {
            rectTransform.localScale = originalScale;
        }
    }
    
    void OnDisable()
    {
        // 确保停止所有动画
        if (rectTransform != null)
        {
            // Kills DOTween tweens whose target is this RectTransform, so none keeps running while
            // disabled.
            rectTransform.DOKill();
        }
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!enableHoverEffect || !enabled) return;
        
        isHovering = true;
        
        if (manager != null)
        {
            manager.PlayHoverEnter(gameObject);
        }
        else if (useLocalSettings)
        {
            PlayLocalHoverEnter();
        }
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!enableHoverEffect || !enabled) return;
        
        isHovering = false;
        
        // While pressed, leaving does not undo the pressed scale; the release handler takes care
        // of it.
        if (!isPressed)
        {
            if (manager != null)
            {
                manager.PlayHoverExit(gameObject);
            }
            else if (useLocalSettings)
            {
                PlayLocalHoverExit();
            }
        }
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!enableClickEffect || !enabled) return;
        
        isPressed = true;
        
        // Here useLocalSettings takes precedence even when a manager exists, unlike hover and
        // release.
        if (useLocalSettings)
        {
            PlayLocalClickDown();
        }
        else
        {
            // 使用Manager的默认值，但立即执行缩小
            float scale = manager != null ? manager.clickScaleFactor : localClickScale;
            // Immediate, untweened scale; originalScale (1,1,1) with clickScaleFactor 0.9 gives
            // (0.9,0.9,0.9). Without a manager, localClickScale is used even when useLocalSettings
            // is off.
            rectTransform.localScale = originalScale * scale;
        }
    }
    
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!enableClickEffect || !enabled) return;
        
        isPressed = false;
        
        if (manager != null)
        {
            // OnClickComplete is passed so the hover scale can be reapplied after the click
            // animation.
            manager.PlayClickAnimation(gameObject, OnClickComplete);
        }
        else
        {
            // Without a manager, release always snaps back to originalScale, even if the pointer
            // is still over the element.
            PlayLocalClickUp();
        }
        
        // 播放声音
        if (enableSoundEffect && 声音.Instance != null)
        {
            // The sound does not depend on the manager, only on the 声音 singleton existing.
            声音.Instance.播放UI按钮();
        }
    }
    
    private void OnClickComplete()
    {
        // 点击完成后，如果鼠标还在上面，保持悬停状态
        if (isHovering && manager != null)
        {
            // Only the manager path restores hover; the local path has no completion callback.
            manager.PlayHoverEnter(gameObject);
        }
    }
    
    // 本地覆盖缩放实现
    void PlayLocalHoverEnter()
    {
        if (rectTransform != null)
        {
            rectTransform.localScale = originalScale * localHoverScale;
        }
    }
    
    void PlayLocalHoverExit()
    {
        if (rectTransform != null)
        {
            rectTransform.localScale = originalScale;
        }
    }
    
    void PlayLocalClickDown()
    {
        if (rectTransform != null)
        {
            rectTransform.localScale = originalScale * localClickScale;
        }
    }
    
    void PlayLocalClickUp()
    {
        if (rectTransform != null)
        {
            rectTransform.localScale = originalScale;
        }
    }
    
    /// <summary>
    /// 启用呼吸动画
    /// </summary>
    public void EnableBreathing()
    {
        if (manager != null)
        {
            manager.PlayBreathingAnimation(gameObject);
        }
    }
    
    /// <summary>
    /// 禁用呼吸动画
    /// </summary>
    public void DisableBreathing()
    {
        if (manager != null)
        {
            manager.StopBreathingAnimation(gameObject);
        }
    }
    
    /// <summary>
    /// 手动触发点击动画
    /// </summary>
    public void PlayClickAnimation(System.Action onComplete = null)
    {
        if (manager != null)
        {
            manager.PlayClickAnimation(gameObject, onComplete);
        }
    }
    
    /// <summary>
    /// 手动触发震动效果
    /// </summary>
    public void PlayShake(float strength = 10f, float duration = 0.5f)
    {
        if (manager != null)
        {
            manager.PlayShakeAnimation(gameObject, strength, duration);
        }
    }
}
