/*
 * Singleton that adds hover, click, breathing, fade, slide, shake and glow effects to UI objects,
 * mostly by tweening a target's RectTransform scale or position, or its CanvasGroup alpha, with
 * DOTween. EnhanceUI and AutoEnhanceSceneUI attach a UIEnhancedElement that holds the effect type
 * and a reference back to this manager. The Play methods are public so outside code can trigger
 * effects on any GameObject. The methods that animate a RectTransform kill that transform's
 * running tweens first, so a new effect replaces the old one. Hover enter and exit also swap an
 * Image's material through ApplyGlow, which stores each original material in a shared dictionary
 * until the exit call restores it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// UI美化管理器 - 统一管理游戏UI样式与效果
/// </summary>
public class UIEnhancementManager : MonoBehaviour
{
    #region Instance
    /// <summary>
    /// Set by the first instance to wake; later copies destroy their whole GameObject in Awake,
    /// including any other components on it.
    /// </summary>
    public static UIEnhancementManager Instance { get; private set; }
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps the manager, and the materials it has saved, alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion

    #region Settings
    [Header("全局设置")]
    [Tooltip("启用UI美化效果")]
    public bool enableEnhancement = true;
    
    [Tooltip("启用悬停动画")]
    public bool enableHoverEffect = true;
    
    [Tooltip("启用点击动画")]
    public bool enableClickEffect = true;
    
    [Tooltip("启用呼吸动画")]
    public bool enableBreathingEffect;
    
    [Header("动画参数")]
    [Range(0.1f, 2f)]
    public float hoverScaleFactor = 1.1f;
    
    [Range(0.1f, 1f)]
    public float clickScaleFactor = 0.95f;
    
    [Range(0.1f, 1f)]
    public float animationDuration = 0.2f;
    #endregion

    #region Glow Effects
    [Header("发光效果")]
    public Material glowMaterial;
    public Color defaultGlowColor = new Color(1f, 1f, 0.5f, 1f);
    [Range(0f, 5f)]
    public float glowIntensity = 2f;
    
    /// <summary>
    /// Maps each glowing target to the material its Image had before the glow was applied, so hover
    /// exit can put it back.
    /// </summary>
    private Dictionary<GameObject, Material> originalMaterials = new Dictionary<GameObject, Material>();
    #endregion

    #region Animation Methods
    /// <summary>
    /// 为UI元素添加UI增强效果
    /// </summary>
    public void EnhanceUI(GameObject target, UIEnhanceType enhanceType = UIEnhanceType.Button)
    {
        if (!enableEnhancement || target == null) return;
        
        // Calling this again on an already enhanced object does nothing, so repeated or
        // overlapping batch calls never stack components.
        var existing = target.GetComponent<UIEnhancedElement>();
        if (existing != null) return;
        
        var enhanced = target.AddComponent<UIEnhancedElement>();
        enhanced.enhanceType = enhanceType;
        // The added element gets its effect type and a reference back to this manager.
        enhanced.manager = this;
    }
    
    /// <summary>
    /// 批量增强UI元素
    /// </summary>
    public void EnhanceUIBatch(GameObject[] targets, UIEnhanceType enhanceType = UIEnhanceType.Button)
    {
        // The array itself must not be null, or foreach throws; null entries are skipped by
        // EnhanceUI.
        foreach (var target in targets)
        {
            EnhanceUI(target, enhanceType);
        }
    }
    
    /// <summary>
    /// 自动增强场景中的所有按钮、Toggle和Slider
    /// </summary>
    public void AutoEnhanceSceneUI()
    {
        // 查找所有按钮
        var buttons = FindObjectsOfType<Button>();
        // The passes run in a fixed order, so an object carrying both a Button and a Toggle is
        // tagged as Button, and the Toggle pass then skips it.
        foreach (var btn in buttons)
        {
            EnhanceUI(btn.gameObject, UIEnhanceType.Button);
        }
        
        // 查找所有Toggle
        var toggles = FindObjectsOfType<Toggle>();
        foreach (var toggle in toggles)
        {
            EnhanceUI(toggle.gameObject, UIEnhanceType.Toggle);
        }
        
        // 查找所有Slider
        var sliders = FindObjectsOfType<Slider>();
        foreach (var slider in sliders)
        {
            EnhanceUI(slider.gameObject, UIEnhanceType.Slider);
        }
    }
    
    /// <summary>
    /// 播放悬停进入动画
    /// </summary>
    public void PlayHoverEnter(GameObject target)
    {
        if (!enableHoverEffect || target == null) return;
        
        var rt = target.GetComponent<RectTransform>();
        if (rt != null)
        {
            // Killing first stops a running click, exit or breathing tween from fighting this one
            // over the scale.
            rt.DOKill();
            // With the defaults, this grows to 1.1 over 0.2 s, and OutBack briefly overshoots past
            // 1.1 before settling.
            rt.DOScale(hoverScaleFactor, animationDuration).SetEase(Ease.OutBack);
        }
        
        // 应用发光效果
        ApplyGlow(target, true);
    }
    
    /// <summary>
    /// 播放悬停退出动画
    /// </summary>
    public void PlayHoverExit(GameObject target)
    {
        if (!enableHoverEffect || target == null) return;
        
        var rt = target.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.DOKill();
            rt.DOScale(1f, animationDuration).SetEase(Ease.OutQuad);
        }
        
        // 移除发光效果
        ApplyGlow(target, false);
    }
    
    /// <summary>
    /// 播放点击动画
    /// </summary>
    public void PlayClickAnimation(GameObject target, System.Action onComplete = null)
    {
        // When clicks are disabled or the target is null, onComplete is never invoked, so callers
        // that wait on it get nothing.
        if (!enableClickEffect || target == null) return;
        
        var rt = target.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.DOKill();
            
            // The sequence is targeted at rt, so a later DOKill on the same transform also cancels
            // it.
            var seq = DOTween.Sequence().SetTarget(rt);
            // Each half takes half the duration: with defaults, 0.1 s down to 0.95 and 0.1 s back
            // to 1.
            seq.Append(rt.DOScale(clickScaleFactor, animationDuration * 0.5f).SetEase(Ease.InQuad));
            seq.Append(rt.DOScale(1f, animationDuration * 0.5f).SetEase(Ease.OutBack));
            seq.OnComplete(() => onComplete?.Invoke());
        }
        else
        {
            // Without a RectTransform there is nothing to animate, so the callback runs right
            // away.
            onComplete?.Invoke();
        }
    }
    
    /// <summary>
    /// 播放呼吸动画
    /// </summary>
    public void PlayBreathingAnimation(GameObject target)
    {
        if (!enableBreathingEffect || target == null) return;
        
        var rt = target.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.DOKill();
            
            // 持续的呼吸缩放
            rt.DOScale(1.05f, 1.5f)
                .SetEase(Ease.InOutSine)
                .SetTarget(rt)
                .SetLoops(-1, LoopType.Yoyo)
                .SetLink(target);
        }
    }
    
    /// <summary>
    /// 停止呼吸动画
    /// </summary>
    public void StopBreathingAnimation(GameObject target)
    {
        // Not gated by enableBreathingEffect, so it also cancels any hover or click tween and
        // snaps the scale to 1.
        if (target == null) return;
        
        var rt = target.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.DOKill();
            rt.localScale = Vector3.one;
        }
    }
    
    /// <summary>
    /// 应用或移除发光效果
    /// </summary>
    private void ApplyGlow(GameObject target, bool enable)
    {
        // Glow needs both a glow material and an Image on the target; otherwise hover only scales.
        if (glowMaterial == null) return;
        
        var image = target.GetComponent<Image>();
        if (image == null) return;
        
        if (enable)
        {
            // 保存原始材质
            if (!originalMaterials.ContainsKey(target))
            {
                originalMaterials[target] = image.material;
            }
            
            // 应用发光材质
            image.material = glowMaterial;
            
            // 设置发光颜色
            if (glowMaterial.HasProperty("_GlowColor"))
            {
                // glowMaterial is one shared asset, so this color and intensity apply to every
                // Image currently using it.
                glowMaterial.SetColor("_GlowColor", defaultGlowColor);
            }
            if (glowMaterial.HasProperty("_GlowIntensity"))
            {
                glowMaterial.SetFloat("_GlowIntensity", glowIntensity);
            }
        }
        else
        {
            // 恢复原始材质
            if (originalMaterials.TryGetValue(target, out var original))
            {
                image.material = original;
            }
            // Removing the entry lets the next hover save a fresh original.
            originalMaterials.Remove(target);
        }
    }
    
    /// <summary>
    /// 淡入动画
    /// </summary>
    public void PlayFadeIn(GameObject target, float duration = 0.3f, System.Action onComplete = null)
    {
        if (target == null) return;
        
        var cg = target.GetComponent<CanvasGroup>();
        if (cg == null)
        {
            cg = target.AddComponent<CanvasGroup>();
        }
        
        // Alpha is forced to 0 first, so a fade-in always starts fully transparent, even over a
        // visible object.
        cg.alpha = 0f;
        cg.DOKill();
        cg.DOFade(1f, duration).OnComplete(() => onComplete?.Invoke());
    }
    
    /// <summary>
    /// 淡出动画
    /// </summary>
    public void PlayFadeOut(GameObject target, float duration = 0.3f, System.Action onComplete = null)
    {
        if (target == null) return;
        
        var cg = target.GetComponent<CanvasGroup>();
        if (cg == null)
        {
            cg = target.AddComponent<CanvasGroup>();
        }
        
        // Unlike fade-in, this fades from whatever alpha is current.
        cg.DOKill();
        cg.DOFade(0f, duration).OnComplete(() => onComplete?.Invoke());
    }
    
    /// <summary>
    /// 滑入动画
    /// </summary>
    public void PlaySlideIn(GameObject target, Vector2 fromOffset, float duration = 0.5f, System.Action onComplete = null)
    {
        if (target == null) return;
        
        var rt = target.GetComponent<RectTransform>();
        if (rt == null) return;
        
        // The current position is taken as the resting place: an offset of (0, -200) starts the
        // target 200 units below it and eases back up.
        var originalPos = rt.anchoredPosition;
        rt.anchoredPosition = originalPos + fromOffset;
        rt.DOKill();
        rt.DOAnchorPos(originalPos, duration).SetEase(Ease.OutBack).OnComplete(() => onComplete?.Invoke());
    }
    
    /// <summary>
    /// 震动动画
    /// </summary>
    public void PlayShakeAnimation(GameObject target, float strength = 10f, float duration = 0.5f)
    {
        if (target == null) return;
        
        var rt = target.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.DOKill();
            // 10 vibrato and 90 randomness, no snapping, with fadeOut true so the shake dies down
            // toward the end.
            rt.DOShakePosition(duration, strength, 10, 90f, false, true);
        }
    }
    #endregion

    #region Update
    private void LateUpdate()
    {
        // 清理失效的材质引用
        if (originalMaterials.Count > 0)
        {
            var keysToRemove = new List<GameObject>();
            foreach (var kvp in originalMaterials)
            {
                // Unity's == treats a destroyed GameObject as null, so entries for targets
                // destroyed while glowing are found and dropped here.
                if (kvp.Key == null)
                {
                    keysToRemove.Add(kvp.Key);
                }
            }
            foreach (var key in keysToRemove)
            {
                originalMaterials.Remove(key);
            }
        }
    }
    #endregion

    #region Cleanup
    private void OnDestroy()
    {
        originalMaterials.Clear();
    }
    #endregion
}
