/*
 * Replaces a character's visible body with an instance of an appearance-only prefab (one without a
 * character component). 应用仅外观 removes any earlier overlay and hides the character's own sprite
 * children, root SpriteRenderer and root Animator. It then instantiates the prefab as a named
 * child and sizes and places it, by collider bottom-centre when possible. After that it disables
 * the overlay's physics and switches the character to native animation mode. Finally it starts the
 * overlay's Animator, with a self-heal guard, and applies an outline.
 */
using UnityEngine;

public static class 幻化外观适配器
{
    /// <summary>
    /// This child name is used both to find an earlier overlay and to name the new one, so one call
    /// replaces the previous overlay.
    /// </summary>
    private const string 覆盖节点名 = "__幻化外观层";

    private static readonly Vector3 默认幻化缩放 = Vector3.one * 0.25f;

    private static readonly Vector3 默认挂点位置 = new Vector3(0f, 0.37f, 0f);

    private const float 幻化缩放倍率 = 2.6f;

    public static bool 是仅外观预制体(GameObject 预制体)
    {
        return 预制体 != null && 预制体.GetComponent<character>() == null;
    }

    public static bool 具备完整角色组件(GameObject 预制体)
    {
        if (预制体 == null)
        {
            return false;
        }

        return 预制体.GetComponent<character>() != null
            && 预制体.GetComponent<Rigidbody2D>() != null
            && 预制体.GetComponent<CapsuleCollider2D>() != null;
    }

    /// <summary>
    /// Returns false and changes nothing when either argument is null or the prefab carries a
    /// character component.
    /// </summary>
    public static bool 应用仅外观(character 目标角色, GameObject 外观预制体)
    {
        if (目标角色 == null || 外观预制体 == null)
        {
            return false;
        }

        if (!是仅外观预制体(外观预制体))
        {
            return false;
        }

        Transform targetRoot = 目标角色.transform;

        Transform oldOverlay = targetRoot.Find(覆盖节点名);
        if (oldOverlay != null)
        {
            // Destroy takes effect at the end of the frame, so the old overlay is still a child
            // during the loop below; the name check skips it.
            Object.Destroy(oldOverlay.gameObject);
        }

        for (int i = 0; i < targetRoot.childCount; i++)
        {
            Transform child = targetRoot.GetChild(i);
            if (child == null || child.name == 覆盖节点名)
            {
                continue;
            }

            // Equipment and set layers stay visible on top of the overlay.
            if (child.GetComponent<装备层>() != null || child.GetComponent<套装层>() != null)
            {
                continue;
            }

            // Children with any SpriteRenderer, including inactive ones, or with SPUM_Prefabs are
            // deactivated, not destroyed.
            bool isVisualChild = child.GetComponentInChildren<SpriteRenderer>(true) != null || child.GetComponent<SPUM_Prefabs>() != null;
            if (isVisualChild)
            {
                child.gameObject.SetActive(false);
            }
        }

        SpriteRenderer rootSprite = 目标角色.GetComponent<SpriteRenderer>();
        if (rootSprite != null)
        {
            rootSprite.enabled = false;
        }

        Animator rootAnimator = 目标角色.GetComponent<Animator>();
        if (rootAnimator != null)
        {
            rootAnimator.enabled = false;
        }

        GameObject overlayRoot = GameObject.Instantiate(外观预制体, targetRoot);
        overlayRoot.name = 覆盖节点名;

        // A prefab scale of (1,1,1) gives 2.6. A NaN, infinite or all-near-zero scale falls back
        // to 0.25 on each axis, giving 0.65.
        overlayRoot.transform.localScale = 获取安全缩放(外观预制体.transform.localScale) * 幻化缩放倍率;
        Vector3 附加偏移 = 获取附加偏移(外观预制体);
        overlayRoot.transform.localPosition = 默认挂点位置 + 附加偏移;
        overlayRoot.transform.localRotation = 外观预制体.transform.localRotation;
        // On success the collider's bottom-centre sits at 默认挂点位置, and adding the offset again puts
        // it at 默认挂点位置 + offset, which matches the fallback position.
        if (!尝试按碰撞体对齐轴心(targetRoot, overlayRoot.transform))
        {
            overlayRoot.transform.localPosition = 默认挂点位置 + 附加偏移;
        }
        else
        {
            overlayRoot.transform.localPosition = overlayRoot.transform.localPosition + 附加偏移;
        }

        // This comes after the alignment because the alignment reads the overlay collider's
        // bounds.
        禁用外观上的物理组件(overlayRoot);

        目标角色.模式 = character.动画模式.原生;
        // Prefabs marked 素材朝左 set 朝向右 to false. Prefabs without the marker face right.
        目标角色.朝向右 = !获取素材朝左(外观预制体);
        目标角色.重置原生Animator缓存();

        Animator overlayAnimator = overlayRoot.GetComponent<Animator>();
        if (overlayAnimator != null && overlayAnimator.runtimeAnimatorController != null)
        {
            overlayAnimator.enabled = true;
            // AlwaysAnimate keeps the overlay animating even when it is off screen.
            overlayAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            overlayAnimator.updateMode = AnimatorUpdateMode.Normal;
            overlayAnimator.Rebind();
            overlayAnimator.Play("闲置", 0, 0f);

            if (overlayRoot.GetComponent<幻化动画自愈>() == null)
            {
                overlayRoot.AddComponent<幻化动画自愈>();
            }

            Debug.Log(string.Format("[幻化外观] 动画已启动: ctrl={0} state={1}",
                overlayAnimator.runtimeAnimatorController.name,
                overlayAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash));
        }
        else
        {
            Debug.LogWarning("[幻化外观] 覆盖对象缺少Animator或Controller，将只显示静帧");
        }

        // While 法天相地 is active its outline wins; otherwise the prefab may get an eastern-skin
        // outline.
        if (东方神话效果辅助.法天相地战神激活(目标角色))
        {
            东方神话效果辅助.应用法天相地描边(目标角色);
        }
        else
        {
            东方神话效果辅助.尝试应用东方皮肤描边(目标角色, 外观预制体);
        }

        return true;
    }

    private static bool 尝试按碰撞体对齐轴心(Transform 角色根, Transform 外观根)
    {
        if (角色根 == null || 外观根 == null)
        {
            return false;
        }

        Collider2D overlayCollider = 外观根.GetComponent<Collider2D>();
        if (overlayCollider == null)
        {
            overlayCollider = 外观根.GetComponentInChildren<Collider2D>(true);
        }

        if (overlayCollider == null)
        {
            return false;
        }

        Bounds overlayBounds = overlayCollider.bounds;
        // A collider with near-zero bounds gives no usable pivot, so the caller keeps the default
        // mount position.
        if (overlayBounds.size.sqrMagnitude <= 0.000001f)
        {
            return false;
        }

        // The pivot is the bottom-centre of the bounds, keeping the overlay's own z.
        Vector3 overlayPivotWorld = new Vector3(overlayBounds.center.x, overlayBounds.min.y, 外观根.position.z);
        Vector3 overlayPivotLocal = 角色根.InverseTransformPoint(overlayPivotWorld);
        Vector3 delta = 默认挂点位置 - overlayPivotLocal;
        外观根.localPosition = 外观根.localPosition + delta;
        return true;
    }

    private static void 禁用外观上的物理组件(GameObject 外观对象)
    {
        if (外观对象 == null)
        {
            return;
        }

        Rigidbody2D[] rigidbodies = 外观对象.GetComponentsInChildren<Rigidbody2D>(true);
        for (int i = 0; i < rigidbodies.Length; i++)
        {
            if (rigidbodies[i] != null)
            {
                rigidbodies[i].simulated = false;
            }
        }

        Collider2D[] colliders = 外观对象.GetComponentsInChildren<Collider2D>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] != null)
            {
                colliders[i].enabled = false;
            }
        }
    }

    private static Vector3 获取附加偏移(GameObject 外观预制体)
    {
        if (外观预制体 == null)
        {
            return Vector3.zero;
        }

        幻化皮肤偏移 skinOffset = 外观预制体.GetComponent<幻化皮肤偏移>();
        if (skinOffset != null)
        {
            return skinOffset.本地偏移;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// 判断该幻化素材是否默认朝左。
    /// 未挂 <see cref="幻化皮肤偏移"/> 的素材视为默认右（false）。
    /// </summary>
    private static bool 获取素材朝左(GameObject 外观预制体)
    {
        if (外观预制体 == null) return false;
        幻化皮肤偏移 skinOffset = 外观预制体.GetComponent<幻化皮肤偏移>();
        return skinOffset != null && skinOffset.素材朝左;
    }

    private static Vector3 获取安全缩放(Vector3 输入缩放)
    {
        if (float.IsNaN(输入缩放.x) || float.IsNaN(输入缩放.y) || float.IsNaN(输入缩放.z)
            || float.IsInfinity(输入缩放.x) || float.IsInfinity(输入缩放.y) || float.IsInfinity(输入缩放.z)
            || (Mathf.Abs(输入缩放.x) < 0.0001f && Mathf.Abs(输入缩放.y) < 0.0001f && Mathf.Abs(输入缩放.z) < 0.0001f))
        {
            return 默认幻化缩放;
        }

        // Mathf.Sign returns 1 for 0, so a zero axis becomes 0.0001; (-2, 0, 1) becomes (-2,
        // 0.0001, 1).
        float x = Mathf.Sign(输入缩放.x) * Mathf.Max(0.0001f, Mathf.Abs(输入缩放.x));
        float y = Mathf.Sign(输入缩放.y) * Mathf.Max(0.0001f, Mathf.Abs(输入缩放.y));
        float z = Mathf.Sign(输入缩放.z) * Mathf.Max(0.0001f, Mathf.Abs(输入缩放.z));
        return new Vector3(x, y, z);
    }
}
