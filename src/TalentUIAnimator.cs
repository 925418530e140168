/*
 * Drives DOTween animations for a talent panel: staggered appearance of a container's node
 * children, a learn pulse with colour flash and spin, hover scale, fade-in of connecting lines, an
 * unlock light wave, and a hide-then-reappear reset. Each public method builds its own tweens or
 * sequences and returns right away; only the reset method chains into another, calling the
 * appearance animation after its hide tweens finish. Particle prefabs are spawned at world
 * positions through one helper that destroys them after a set time. The component exposes itself
 * through a static instance set in Awake.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 天赋面板动画控制器
/// 功能：节点出现动画、学习飞行动画、连线生长动画
/// </summary>
public class TalentUIAnimator : MonoBehaviour
{
    [Header("节点动画配置")]
    public float 节点出现延迟 = 0.02f;
    public float 节点出现时长 = 0.5f;
    public Ease 节点出现缓动 = Ease.OutBack;
    
    [Header("学习动画配置")]
    public float 学习放大倍数 = 1.3f;
    public float 学习动画时长 = 0.3f;
    public Color 学习闪光颜色 = new Color(1f, 0.9f, 0.3f, 1f);
    
    [Header("悬停动画配置")]
    public float 悬停放大倍数 = 1.1f;
    public float 悬停动画时长 = 0.2f;
    
    [Header("粒子特效")]
    public GameObject 学习粒子预制;
    public GameObject 解锁粒子预制;
    public GameObject 连线粒子预制;
    
    // 单例
    private static TalentUIAnimator _instance;
    public static TalentUIAnimator Instance => _instance;
    
    private void Awake()
    {
        // Whichever instance runs Awake last becomes the shared instance; nothing clears it when
        // that object is destroyed.
        _instance = this;
    }
    
    #region 节点动画
    
    /// <summary>
    /// 播放节点出现动画（按层级顺序淡入放大）
    /// </summary>
    public void 播放节点出现动画(Transform 节点容器)
    {
        // Children named "EdgeLayer" and children without a RectTransform are left untouched by
        // the loop.
        if (节点容器 == null) return;
        
        int 子节点数量 = 节点容器.childCount;
        // The centre is the container's anchor origin, so a node's delay grows with its distance
        // from (0,0) in anchored units.
        Vector2 中心点 = Vector2.zero;
        
        for (int i = 0; i < 子节点数量; i++)
        {
            Transform 子节点 = 节点容器.GetChild(i);
            
            // 跳过EdgeLayer
            if (子节点.name == "EdgeLayer") continue;
            
            RectTransform rectTransform = 子节点.GetComponent<RectTransform>();
            if (rectTransform == null) continue;
            
            // 计算延迟（距离中心越近延迟越小）
            float 距离 = Vector2.Distance(rectTransform.anchoredPosition, 中心点);
            // Example: a node at (300, 400) is 500 units away, giving 500 × 0.02 × 0.01 = 0.1
            // seconds of delay.
            float 延迟 = 距离 * 节点出现延迟 * 0.01f;
            
            // 设置初始状态
            CanvasGroup canvasGroup = 子节点.GetComponent<CanvasGroup>();
            // A CanvasGroup is added on demand so the whole node, children included, can fade as
            // one.
            if (canvasGroup == null)
                canvasGroup = 子节点.gameObject.AddComponent<CanvasGroup>();
                
            canvasGroup.alpha = 0f;
            rectTransform.localScale = Vector3.zero;
            
            // 执行动画
            Sequence 序列 = DOTween.Sequence();
            序列.SetDelay(延迟);
            
            // 淡入 + 放大
            序列.Append(rectTransform.DOScale(Vector3.one, 节点出现时长).SetEase(节点出现缓动));
            序列.Join(canvasGroup.DOFade(1f, 节点出现时长 * 0.8f));
            
            // 额外的旋转效果（可选）
            if (i % 3 == 0)  // 每3个节点有一个旋转
            {
                // The index counts every child, "EdgeLayer" included, so the skipped layer still
                // shifts which nodes get the random tilt that rotates back to zero.
                rectTransform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-30f, 30f));
                序列.Join(rectTransform.DORotate(Vector3.zero, 节点出现时长).SetEase(Ease.OutQuad));
            }
        }
    }
    
    /// <summary>
    /// 播放学习动画（点击节点时触发）
    /// </summary>
    public void 播放学习动画(GameObject 节点, System.Action 完成回调 = null)
    {
        if (节点 == null) return;
        
        RectTransform rectTransform = 节点.GetComponent<RectTransform>();
        // The icon is looked up by the child name "icon"; without it the flash is skipped but the
        // scale and spin still play.
        Image iconImage = 节点.transform.Find("icon")?.GetComponent<Image>();
        Image bgImage = 节点.GetComponent<Image>();  // 获取节点背景图
        
        // 创建动画序列
        Sequence 序列 = DOTween.Sequence();
        
        // 1. 放大
        序列.Append(rectTransform.DOScale(Vector3.one * 学习放大倍数, 学习动画时长 * 0.5f).SetEase(Ease.OutQuad));
        // The scale-up and scale-down each take half the duration, so the pulse ends at normal
        // scale after the full duration.
        序列.Append(rectTransform.DOScale(Vector3.one, 学习动画时长 * 0.5f).SetEase(Ease.InQuad));
        
        // 2. 图标闪光
        if (iconImage != null)
        {
            Color 原始颜色 = iconImage.color;
            // Join starts a tween at the same time as the most recent Append, so each flash
            // overlaps the step before it, and the following Append restores the colour
            // afterwards.
            序列.Join(iconImage.DOColor(学习闪光颜色, 学习动画时长 * 0.3f).SetEase(Ease.OutFlash));
            序列.Append(iconImage.DOColor(原始颜色, 学习动画时长 * 0.2f));
        }
        // 背景变色
        if (bgImage != null)
        {
            // The restore colour is read when the call is made, before any tween runs.
            Color 原始背景色 = bgImage.color;
            序列.Join(bgImage.DOColor(学习闪光颜色, 学习动画时长 * 0.3f));
            序列.Append(bgImage.DOColor(原始背景色, 学习动画时长 * 0.2f));
        }
        
        // 3. 旋转
        序列.Join(rectTransform.DORotate(new Vector3(0, 0, 360), 学习动画时长, RotateMode.FastBeyond360)
            .SetEase(Ease.OutQuad));
        
        // 4. 生成粒子特效
        if (学习粒子预制 != null)
        {
            // Particles appear immediately, not when the sequence reaches this step.
            生成粒子特效(节点.transform.position, 学习粒子预制);
        }
        
        // 5. 完成回调
        if (完成回调 != null)
        {
            // OnComplete is only attached when a callback is given.
            序列.OnComplete(() => 完成回调());
        }
        
        // 6. 震动反馈（可选）
        StartCoroutine(震动反馈());
    }
    
    /// <summary>
    /// 播放悬停进入动画
    /// </summary>
    public void 播放悬停进入动画(GameObject 节点)
    {
        if (节点 == null) return;
        
        RectTransform rectTransform = 节点.GetComponent<RectTransform>();
        // DOKill stops every tween targeting this transform, including a running appear or learn
        // scale, so hover always starts from the node's current scale.
        rectTransform.DOKill();
        rectTransform.DOScale(Vector3.one * 悬停放大倍数, 悬停动画时长).SetEase(Ease.OutQuad);
        
        // 图标轻微旋转
        Transform icon = 节点.transform.Find("icon");
        if (icon != null)
        {
            icon.DOKill();
            icon.DORotate(new Vector3(0, 0, 5f), 悬停动画时长).SetEase(Ease.OutQuad);
        }
    }
    
    /// <summary>
    /// 播放悬停退出动画
    /// </summary>
    public void 播放悬停退出动画(GameObject 节点)
    {
        if (节点 == null) return;
        
        RectTransform rectTransform = 节点.GetComponent<RectTransform>();
        rectTransform.DOKill();
        // Scaling back to exactly one assumes the node's resting scale is one.
        rectTransform.DOScale(Vector3.one, 悬停动画时长).SetEase(Ease.OutQuad);
        
        // 恢复图标旋转
        Transform icon = 节点.transform.Find("icon");
        if (icon != null)
        {
            icon.DOKill();
            icon.DORotate(Vector3.zero, 悬停动画时长).SetEase(Ease.OutQuad);
        }
    }
    
    #endregion
    
    #region 连线动画
    
    /// <summary>
    /// 播放连线生长动画
    /// </summary>
    public void 播放连线激活动画(GameObject 连线, float 延迟 = 0f)
    {
        if (连线 == null) return;
        
        Image lineImage = 连线.GetComponent<Image>();
        UILineRenderer uiLine = 连线.GetComponent<UILineRenderer>();
        
        // 如果是普通Image，使用透明度渐变
        if (lineImage != null)
        {
            // Only lines with an Image fade in; a line without one gets no visibility change,
            // though particles can still spawn.
            CanvasGroup canvasGroup = 连线.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
                canvasGroup = 连线.gameObject.AddComponent<CanvasGroup>();
                
            canvasGroup.alpha = 0f;
            
            DOTween.Sequence()
                .SetDelay(延迟)
                .Append(canvasGroup.DOFade(1f, 0.5f).SetEase(Ease.OutQuad));
        }
        
        // 粒子流动效果
        if (连线粒子预制 != null)
        {
            // The coroutine waits the same delay as the fade so particles appear when the line
            // starts to show.
            StartCoroutine(延迟生成连线粒子(连线.transform, 延迟));
        }
    }
    
    #endregion
    
    #region 解锁动画
    
    /// <summary>
    /// 播放解锁动画（条件满足时）
    /// </summary>
    public void 播放解锁动画(GameObject 节点)
    {
        if (节点 == null) return;
        
        // 光波扩散效果
        GameObject 光波 = new GameObject("UnlockWave");
        // The wave is parented to the node with worldPositionStays false so it sits centred on the
        // node in local space.
        光波.transform.SetParent(节点.transform, false);
        光波.transform.localPosition = Vector3.zero;
        
        RectTransform rect = 光波.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(100, 100);
        
        Image img = 光波.AddComponent<Image>();
        img.color = new Color(1f, 0.9f, 0.3f, 0.5f);
        // With raycasts off, the temporary wave does not block clicks on the node underneath.
        img.raycastTarget = false;
        
        Sequence 序列 = DOTween.Sequence();
        序列.Append(rect.DOScale(Vector3.one * 3f, 0.8f).SetEase(Ease.OutQuad));
        序列.Join(img.DOFade(0f, 0.8f).SetEase(Ease.OutQuad));
        // The wave object removes itself once it has grown to three times its size and faded out
        // over 0.8 seconds.
        序列.OnComplete(() => Destroy(光波));
        
        // 生成解锁粒子
        if (解锁粒子预制 != null)
        {
            生成粒子特效(节点.transform.position, 解锁粒子预制);
        }
    }
    
    #endregion
    
    #region 重置动画
    
    /// <summary>
    /// 播放重置所有节点动画
    /// </summary>
    public void 播放重置动画(Transform 节点容器, System.Action 完成回调 = null)
    {
        if (节点容器 == null) return;
        
        int 子节点数量 = 节点容器.childCount;
        float 延迟 = 0f;
        
        for (int i = 0; i < 子节点数量; i++)
        {
            Transform 子节点 = 节点容器.GetChild(i);
            if (子节点.name == "EdgeLayer") continue;
            
            RectTransform rectTransform = 子节点.GetComponent<RectTransform>();
            CanvasGroup canvasGroup = 子节点.GetComponent<CanvasGroup>();
            
            if (rectTransform == null) continue;
            
            if (canvasGroup == null)
                canvasGroup = 子节点.gameObject.AddComponent<CanvasGroup>();
            
            // 依次隐藏
            float 隐藏延迟 = i * 0.01f;
            // The largest stagger is tracked so the reappearance waits for the last hide to start.
            延迟 = Mathf.Max(延迟, 隐藏延迟);
            
            Sequence 序列 = DOTween.Sequence();
            序列.SetDelay(隐藏延迟);
            序列.Append(rectTransform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack));
            序列.Join(canvasGroup.DOFade(0f, 0.3f));
        }
        
        // 延迟后重新显示
        DOVirtual.DelayedCall(延迟 + 0.6f, () =>
        {
            播放节点出现动画(节点容器);
            完成回调?.Invoke();
        });
    }
    
    #endregion
    
    #region 辅助方法
    
    private void 生成粒子特效(Vector3 位置, GameObject 预制)
    {
        if (预制 == null) return;
        
        GameObject 粒子 = Instantiate(预制, 位置, Quaternion.identity);
        // Particles are spawned without a parent at the given world position and destroyed after
        // three seconds regardless of their own lifetime.
        Destroy(粒子, 3f);
    }
    
    private System.Collections.IEnumerator 延迟生成连线粒子(Transform 连线, float 延迟)
    {
        yield return new WaitForSeconds(延迟);
        
        // The line may have been destroyed during the wait, so it is checked again before
        // spawning.
        if (连线 != null && 连线粒子预制 != null)
        {
            生成粒子特效(连线.position, 连线粒子预制);
        }
    }
    
    private System.Collections.IEnumerator 震动反馈()
    {
        yield return null;
    }
    
    private void OnDestroy()
    {
        // Kills tweens that use this component as their target or id when the component is
        // destroyed.
        DOTween.Kill(this);
    }
    
    #endregion
}
