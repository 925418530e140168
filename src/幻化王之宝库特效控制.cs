/*
 * A one-shot sprite effect: a tilted, spinning elliptical door opens at one world point, a sword
 * built from stretched circle sprites grows out of it, pauses, turns toward a second point and
 * dives there, then an impact burst plays and everything fades and is destroyed. 初始化 must be
 * called once after the component is added; it stores both points and the start time, builds the
 * door and sword pieces as children, fires the opening burst and queues one DOTween sequence that
 * runs the rest. Update animates the door pieces every frame from the time since 初始化. Every tween
 * is linked to this GameObject, so destroying it at the end of the sequence also stops them.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class 幻化王之宝库特效控制 : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance and created lazily by 获取加色材质 on first success; nothing here
    /// destroys it.
    /// </summary>
    private static Material _加色材质;

    private const float 王之宝库整体缩放系数 = 0.5f;
    /// <summary>
    /// Ring target scales use this factor, while the slit and side glows use the overall 0.5
    /// factor. For example, the outer ring's target is (0.34, 0.12, 1) * 0.01 = (0.0034, 0.0012,
    /// 0.01).
    /// </summary>
    private const float 门缩放系数 = 0.01f;
    /// <summary>
    /// Sequence timeline: 0.12 s pause, 0.14 s outward move, 0.24 s dive, then 0.22 s linger, for
    /// 0.72 s from 初始化 to Destroy.
    /// </summary>
    private const float 起手停顿时间 = 0.12f;
    private const float 门口停留时间 = 0.14f;
    private const float 剑体俯冲时间 = 0.24f;
    private const float 命中后停留时间 = 0.22f;
    /// <summary>
    /// 获取王之宝库安全层级 caps every requested order at the high level, so a request of 王之宝库高层级 + 15 = 19
    /// resolves like a request of 4.
    /// </summary>
    private const int 王之宝库低层级 = 2;
    private const int 王之宝库中层级 = 3;
    private const int 王之宝库高层级 = 4;

    private static readonly Color 门外色 = new Color(1f, 0.78f, 0.18f, 0.95f);
    private static readonly Color 门内色 = new Color(0.96f, 0.22f, 0.05f, 0.78f);
    private static readonly Color 门裂色 = new Color(1f, 0.34f, 0.08f, 0.9f);
    private static readonly Color 门辉色 = new Color(1f, 0.88f, 0.5f, 0.72f);
    private static readonly Color 剑芯色 = new Color(1f, 0.95f, 0.75f, 1f);
    private static readonly Color 剑锋色 = new Color(1f, 0.78f, 0.2f, 0.96f);
    private static readonly Color 剑暗色 = new Color(0.18f, 0.03f, 0.01f, 0.88f);

    private static readonly Vector3 门外环目标缩放 = new Vector3(0.34f, 0.12f, 1f) * 门缩放系数;
    private static readonly Vector3 门内环目标缩放 = new Vector3(0.22f, 0.065f, 1f) * 门缩放系数;
    private static readonly Vector3 门裂隙目标缩放 = new Vector3(0.008f, 0.045f, 1f) * 王之宝库整体缩放系数;
    private static readonly Vector3 门侧辉目标缩放 = new Vector3(0.0035f, 0.03f, 1f) * 王之宝库整体缩放系数;

    private Vector3 _落点;
    private Vector3 _门位置;
    private GameObject _门外环;
    private GameObject _门内环;
    private GameObject _门裂隙;
    private GameObject _门侧辉左;
    private GameObject _门侧辉右;
    private GameObject _剑根节点;
    private TrailRenderer _剑拖尾;
    /// <summary>
    /// Base time for the sine-wave pulsing in Update.
    /// </summary>
    private float _开始时间;

    /// <summary>
    /// The order matters: the positions must be stored before 创建空间门 reads _门位置, and 创建剑体 must run
    /// before 播放剑体俯冲, because the sequence reads _剑根节点.transform when it is built. Until this runs,
    /// every piece is null and Update does nothing.
    /// </summary>
    public void 初始化(Vector3 落点, Vector3 门位置)
    {
        _落点 = 落点;
        _门位置 = 门位置;
        _开始时间 = Time.time;
        创建空间门();
        创建剑体();
        播放起手门纹();
        播放剑体俯冲();
    }

    private void 创建空间门()
    {
        transform.position = _门位置;
        // The random tilt of ±10° is inherited by every door piece and by the sword, because they
        // are all children of this transform.
        transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(-10f, 10f));

        _门外环 = 创建圆环("王财_门外环", 门外色, 门外环目标缩放, 王之宝库低层级);
        _门内环 = 创建圆环("王财_门内环", 门内色, 门内环目标缩放, 王之宝库中层级);
        // 创建部件 does not parent its object, so it is parented here with worldPositionStays false.
        // This keeps the given values as local position and scale under the door root.
        _门裂隙 = 创建部件("王财_门裂隙", 门裂色, Vector3.zero, 门裂隙目标缩放, 王之宝库中层级);
        _门裂隙.transform.SetParent(transform, false);
        _门侧辉左 = 创建部件("王财_门侧辉左", 门辉色, new Vector3(-0.007f, 0f, 0f) * 王之宝库整体缩放系数, 门侧辉目标缩放, 王之宝库高层级 + 15);
        _门侧辉左.transform.SetParent(transform, false);
        _门侧辉右 = 创建部件("王财_门侧辉右", 门辉色, new Vector3(0.007f, 0f, 0f) * 王之宝库整体缩放系数, 门侧辉目标缩放, 王之宝库高层级 + 15);
        _门侧辉右.transform.SetParent(transform, false);

        // Each piece starts at 8% or 18% of its target scale, and the tweens below grow it to full
        // size in 0.14 to 0.18 s.
        _门外环.transform.localScale = 门外环目标缩放 * 0.08f;
        _门内环.transform.localScale = 门内环目标缩放 * 0.08f;
        _门裂隙.transform.localScale = 门裂隙目标缩放 * 0.18f;
        _门侧辉左.transform.localScale = 门侧辉目标缩放 * 0.18f;
        _门侧辉右.transform.localScale = 门侧辉目标缩放 * 0.18f;

        _门外环.transform.DOScale(门外环目标缩放, 0.18f).SetEase(Ease.OutSine).SetLink(gameObject);
        _门内环.transform.DOScale(门内环目标缩放, 0.16f).SetEase(Ease.OutSine).SetLink(gameObject);
        _门裂隙.transform.DOScale(门裂隙目标缩放, 0.14f).SetEase(Ease.OutCubic).SetLink(gameObject);
        _门侧辉左.transform.DOScale(门侧辉目标缩放, 0.16f).SetEase(Ease.OutSine).SetLink(gameObject);
        _门侧辉右.transform.DOScale(门侧辉目标缩放, 0.16f).SetEase(Ease.OutSine).SetLink(gameObject);
        // LocalAxisAdd adds to the current rotation, and Update also spins the rings every frame,
        // so the two rotations stack.
        _门外环.transform.DORotate(new Vector3(0f, 0f, 16f), 0.32f, RotateMode.LocalAxisAdd).SetEase(Ease.OutSine).SetLink(gameObject);
        _门内环.transform.DORotate(new Vector3(0f, 0f, -12f), 0.32f, RotateMode.LocalAxisAdd).SetEase(Ease.OutSine).SetLink(gameObject);
        _门裂隙.transform.DORotate(new Vector3(0f, 0f, Random.Range(-4f, 4f)), 0.22f, RotateMode.LocalAxisAdd).SetEase(Ease.OutSine).SetLink(gameObject);
    }

    private void 创建剑体()
    {
        _剑根节点 = new GameObject("王财_剑体");
        _剑根节点.transform.SetParent(transform, false);
        _剑根节点.transform.localPosition = new Vector3(0f, 0f, 0f);
        // The blade lies along local +x, from the hilt at -0.31 to the tip at +0.325. This -90°
        // turn makes it point along the door's local -y until the dive callback sets a world
        // rotation.
        _剑根节点.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);

        GameObject 剑影 = 创建部件("王财_剑影", 剑暗色, new Vector3(-0.022f, -0.014f, 0f), new Vector3(0.62f, 0.05f, 1f), 18);
        剑影.transform.SetParent(_剑根节点.transform, false);

        GameObject 剑身 = 创建部件("王财_剑身", 剑锋色, new Vector3(0.02f, 0f, 0f), new Vector3(0.56f, 0.026f, 1f), 19);
        剑身.transform.SetParent(_剑根节点.transform, false);

        GameObject 剑芯 = 创建部件("王财_剑芯", 剑芯色, new Vector3(0.05f, 0f, 0f), new Vector3(0.46f, 0.012f, 1f), 20);
        剑芯.transform.SetParent(_剑根节点.transform, false);

        GameObject 剑棱上 = 创建部件("王财_剑棱上", new Color(1f, 0.9f, 0.45f, 0.95f), new Vector3(0.055f, 0.011f, 0f), new Vector3(0.38f, 0.005f, 1f), 20);
        剑棱上.transform.SetParent(_剑根节点.transform, false);

        GameObject 剑棱下 = 创建部件("王财_剑棱下", new Color(0.62f, 0.16f, 0.04f, 0.7f), new Vector3(0.055f, -0.011f, 0f), new Vector3(0.38f, 0.005f, 1f), 19);
        剑棱下.transform.SetParent(_剑根节点.transform, false);

        GameObject 剑镡 = 创建部件("王财_剑镡", new Color(0.96f, 0.72f, 0.15f, 1f), new Vector3(-0.24f, 0f, 0f), new Vector3(0.045f, 0.065f, 1f), 20);
        剑镡.transform.SetParent(_剑根节点.transform, false);

        GameObject 剑柄 = 创建部件("王财_剑柄", new Color(0.35f, 0.1f, 0.04f, 1f), new Vector3(-0.31f, 0f, 0f), new Vector3(0.1f, 0.014f, 1f), 19);
        剑柄.transform.SetParent(_剑根节点.transform, false);

        GameObject 剑尖 = 创建部件("王财_剑尖", 剑芯色, new Vector3(0.325f, 0f, 0f), new Vector3(0.085f, 0.016f, 1f), 20);
        剑尖.transform.SetParent(_剑根节点.transform, false);
        剑尖.transform.localRotation = Quaternion.Euler(0f, 0f, 45f);

        // The sword starts at 0.2 of its full size (0.1 world factor) and grows to 0.5 over 0.16 s
        // after a 0.04 s delay.
        _剑根节点.transform.localScale = new Vector3(0.2f, 0.2f, 1f) * 王之宝库整体缩放系数;
        _剑根节点.transform.DOScale(new Vector3(1f, 1f, 1f) * 王之宝库整体缩放系数, 0.16f).SetEase(Ease.OutSine).SetDelay(0.04f).SetLink(gameObject);

        _剑拖尾 = _剑根节点.AddComponent<TrailRenderer>();
        _剑拖尾.time = 0.4f;
        _剑拖尾.minVertexDistance = 0.015f;
        _剑拖尾.numCapVertices = 4;
        _剑拖尾.numCornerVertices = 2;
        _剑拖尾.alignment = LineAlignment.View;
        _剑拖尾.textureMode = LineTextureMode.Stretch;
        _剑拖尾.sortingLayerName = "Default";
        _剑拖尾.sortingOrder = 获取王之宝库安全层级(20);
        // The trail tapers from a width of 0.055 at the head to 0.03 at 30% of its length, then to
        // 0 at the tail.
        _剑拖尾.widthCurve = new AnimationCurve(
            new Keyframe(0f, 0.055f),
            new Keyframe(0.3f, 0.03f),
            new Keyframe(1f, 0f)
        );
        _剑拖尾.colorGradient = 创建王财拖尾渐变();
        Material 拖尾材质 = 获取加色材质();
        // If neither shader is found, the trail keeps its default material.
        if (拖尾材质 != null)
        {
            _剑拖尾.sharedMaterial = 拖尾材质;
        }
        // Emission stays off while the sword grows inside the door; the first sequence callback
        // turns it on.
        _剑拖尾.emitting = false;
    }

    private void 播放起手门纹()
    {
        AffixVFXHelper.播放圆环扩散特效(transform.position, new Color(1f, 0.92f, 0.55f, 0.92f), new Color(1f, 0.58f, 0.12f, 0f), 0.005f, 0.06f, 0.28f, 获取王之宝库安全层级(王之宝库中层级 + 15));
        AffixVFXHelper.播放闪光核心特效(transform.position, new Color(1f, 0.88f, 0.45f, 0.92f), 0.025f, 0.24f);
        // With a count of 2, the rays point at about 0° and 180°, each jittered by ±10°.
        CreateBurstRays(transform.position, new Color(1f, 0.78f, 0.2f, 0.45f), 2, 0.0125f, 0.18f, 18);
    }

    private void 播放剑体俯冲()
    {
        // Linking the sequence to the GameObject kills it if the object is destroyed before the
        // sequence ends.
        Sequence seq = DOTween.Sequence().SetLink(gameObject);
        seq.AppendInterval(起手停顿时间);
        seq.AppendCallback(() =>
        {
            if (_剑拖尾 != null)
            {
                _剑拖尾.emitting = true;
            }
            if (_门外环 != null)
            {
                // The pulse runs to 108% and back, because 2 Yoyo loops of 0.12 s take 0.24 s in
                // all.
                _门外环.transform.DOScale(门外环目标缩放 * 1.08f, 0.12f)
                    .SetEase(Ease.OutQuad)
                    .SetLoops(2, LoopType.Yoyo)
                    .SetLink(gameObject);
            }
        });
        // The move is in door-root local space, along the door's tilted x axis.
        seq.Append(_剑根节点.transform.DOLocalMove(new Vector3(0.085f, 0f, 0f), 门口停留时间, false).SetEase(Ease.OutQuad));
        seq.AppendCallback(() =>
        {
            // The direction is taken from the sword's world position after the outward move. The
            // 0.0001 squared-length guard, a distance of 0.01, skips Atan2 on a near-zero vector
            // and leaves the rotation unchanged. Example: a landing point straight below gives (0,
            // -d), which is an angle of -90°.
            Vector3 方向 = _落点 - _剑根节点.transform.position;
            if (方向.sqrMagnitude > 0.0001f)
            {
                float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
                _剑根节点.transform.rotation = Quaternion.Euler(0f, 0f, 角度);
            }
        });
        // InCubic starts slowly and speeds up, so the sword hits at full speed.
        seq.Append(_剑根节点.transform.DOMove(_落点, 剑体俯冲时间, false).SetEase(Ease.InCubic));
        // The hit runs first, then the 0.22 s linger, which outlasts the 0.18 s fades. Destroy
        // then removes all the children, including any rays still alive.
        seq.AppendCallback(播放命中特效);
        seq.AppendInterval(命中后停留时间);
        seq.AppendCallback(() =>
        {
            Destroy(gameObject);
        });
    }

    private void 播放命中特效()
    {
        Vector3 落点 = _落点;
        AffixVFXHelper.播放圆环扩散特效(落点, new Color(1f, 0.94f, 0.56f, 0.8f), new Color(1f, 0.52f, 0.08f, 0f), 0.005f, 0.08f, 0.2f, 获取王之宝库安全层级(王之宝库中层级 + 15));
        AffixVFXHelper.播放闪光核心特效(落点, new Color(1f, 0.98f, 0.76f, 0.95f), 0.04f, 0.18f);
        CreateBurstRays(落点, new Color(1f, 0.82f, 0.22f, 0.65f), 2, 0.025f, 0.16f, 王之宝库中层级 + 16);

        if (_剑拖尾 != null)
        {
            _剑拖尾.emitting = false;
        }
        if (_门外环 != null)
        {
            SpriteRenderer s = _门外环.GetComponent<SpriteRenderer>();
            if (s != null) s.DOFade(0f, 0.18f).SetLink(gameObject);
        }
        if (_门内环 != null)
        {
            SpriteRenderer s = _门内环.GetComponent<SpriteRenderer>();
            if (s != null) s.DOFade(0f, 0.18f).SetLink(gameObject);
        }
        if (_门裂隙 != null)
        {
            SpriteRenderer s = _门裂隙.GetComponent<SpriteRenderer>();
            if (s != null) s.DOFade(0f, 0.18f).SetLink(gameObject);
        }
        if (_门侧辉左 != null)
        {
            SpriteRenderer s = _门侧辉左.GetComponent<SpriteRenderer>();
            if (s != null) s.DOFade(0f, 0.18f).SetLink(gameObject);
        }
        if (_门侧辉右 != null)
        {
            SpriteRenderer s = _门侧辉右.GetComponent<SpriteRenderer>();
            if (s != null) s.DOFade(0f, 0.18f).SetLink(gameObject);
        }
        if (_剑根节点 != null)
        {
            // The squash to (0.85, 1.05) of full size over 0.08 s runs while the sword sprites
            // fade.
            _剑根节点.transform.DOScale(new Vector3(0.85f, 1.05f, 1f) * 王之宝库整体缩放系数, 0.08f).SetEase(Ease.OutQuad).SetLink(gameObject);
            // The root holds only the TrailRenderer, so this collects the child part sprites.
            SpriteRenderer[] renderers = _剑根节点.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer renderer in renderers)
            {
                renderer.DOFade(0f, 0.18f).SetLink(gameObject);
            }
        }
    }

    private GameObject 创建圆环(string 名称, Color 颜色, Vector3 缩放, int 排序层级)
    {
        GameObject go = new GameObject(名称);
        // This parents first, so the local values set next are relative to the door root.
        go.transform.SetParent(transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = 缩放;
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = BOSS_VFX辅助.获取圆形精灵();
        renderer.color = 颜色;
        renderer.sortingLayerName = "Default";
        renderer.sortingOrder = 获取王之宝库安全层级(排序层级);
        return go;
    }

    private GameObject 创建部件(string 名称, Color 颜色, Vector3 位置, Vector3 缩放, int 排序层级)
    {
        // These values are set while the object has no parent; the caller's SetParent(transform,
        // false) keeps them as local values.
        GameObject go = new GameObject(名称)
        {
            transform =
            {
                localPosition = 位置,
                localScale = 缩放
            }
        };
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = BOSS_VFX辅助.获取圆形精灵();
        renderer.color = 颜色;
        renderer.sortingLayerName = "Default";
        renderer.sortingOrder = 获取王之宝库安全层级(排序层级);
        return go;
    }

    private void CreateBurstRays(Vector3 position, Color color, int count, float length, float duration, int sortingOrder)
    {
        Material material = 获取加色材质();
        for (int i = 0; i < count; i++)
        {
            // Max(1, count) avoids a division by zero, although a count of 0 never enters the
            // loop. Example: for count 3, the base angles are 0°, 120° and 240°, each shifted by
            // ±10°.
            float angle = 360f / Mathf.Max(1, count) * i + Random.Range(-10f, 10f);
            GameObject ray = new GameObject("王财_射线");
            ray.transform.SetParent(transform, false);
            // The world position and rotation are set after parenting, so the ray sits exactly at
            // the given point whatever the door's tilt is.
            ray.transform.position = position;
            ray.transform.rotation = Quaternion.Euler(0f, 0f, angle);

            SpriteRenderer renderer = ray.AddComponent<SpriteRenderer>();
            renderer.sprite = BOSS_VFX辅助.获取圆形精灵();
            renderer.color = color;
            renderer.sortingLayerName = "Default";
            renderer.sortingOrder = 获取王之宝库安全层级(sortingOrder);
            if (material != null)
            {
                renderer.sharedMaterial = material;
            }

            float rayLength = length * Random.Range(0.75f, 1.15f);
            // The width is random and does not depend on the length.
            float width = Random.Range(0.03f, 0.08f);
            ray.transform.localScale = new Vector3(rayLength, width, 1f);
            // Each ray drifts 40% of its length along its own rotated x axis while its height
            // collapses to 0 and it fades. It is destroyed 0.05 s after the tweens end.
            ray.transform.DOMove(position + ray.transform.right * rayLength * 0.4f, duration).SetEase(Ease.OutQuad).SetLink(gameObject);
            ray.transform.DOScale(new Vector3(rayLength * 1.2f, 0f, 1f), duration).SetEase(Ease.InQuad).SetLink(gameObject);
            renderer.DOFade(0f, duration).SetEase(Ease.OutQuad).SetLink(gameObject);
            Destroy(ray, duration + 0.05f);
        }
    }

    private int 获取王之宝库安全层级(int 原层级)
    {
        // Example: a request of 20 becomes 4 and a request of 2 stays 2, before the result goes to
        // 层级.限制战斗特效层级.
        return 层级.限制战斗特效层级(Mathf.Min(原层级, 王之宝库高层级));
    }

    private static Gradient 创建王财拖尾渐变()
    {
        Gradient gradient = new Gradient();
        // The trail runs from near-white at the head, through orange at 35%, to dark red at the
        // tail. Alpha goes from 0.95 to 0.5 at 40% and to 0 at the end.
        gradient.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(new Color(1f, 0.98f, 0.82f), 0f),
                new GradientColorKey(new Color(1f, 0.72f, 0.18f), 0.35f),
                new GradientColorKey(new Color(0.55f, 0.08f, 0.03f), 1f)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(0.95f, 0f),
                new GradientAlphaKey(0.5f, 0.4f),
                new GradientAlphaKey(0f, 1f)
            }
        );
        return gradient;
    }

    private static Material 获取加色材质()
    {
        // The material is cached only when a shader was found, so a failed lookup is tried again
        // on the next call.
        if (_加色材质 != null)
        {
            return _加色材质;
        }

        // The additive particle shader is tried first and the default sprite shader second; if
        // both are missing, the method returns null and callers keep their renderer's own
        // material.
        Shader shader = Shader.Find("Legacy Shaders/Particles/Additive");
        if (shader == null)
        {
            shader = Shader.Find("Sprites/Default");
        }
        if (shader == null)
        {
            return null;
        }

        _加色材质 = new Material(shader);
        return _加色材质;
    }

    private void Update()
    {
        // Measured from 初始化, so each instance's pulses start at phase zero.
        float time = Time.time - _开始时间;
        if (_门外环 != null)
        {
            // Per-frame spin: 150°/s for the outer ring and -210°/s for the inner ring, which adds
            // to the tweened rotations.
            _门外环.transform.Rotate(0f, 0f, 150f * Time.deltaTime);
        }
        if (_门内环 != null)
        {
            _门内环.transform.Rotate(0f, 0f, -210f * Time.deltaTime);
            SpriteRenderer renderer = _门内环.GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                // 0.72 ± 0.18 stays within 0.54 to 0.90, so Clamp01 never changes it here. This
                // alpha is rewritten every frame.
                float alpha = 0.72f + Mathf.Sin(time * 28f) * 0.18f;
                renderer.color = new Color(门内色.r, 门内色.g, 门内色.b, Mathf.Clamp01(alpha));
            }
        }
        if (_门裂隙 != null)
        {
            SpriteRenderer renderer = _门裂隙.GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                // The slit alpha swings between 0.60 and 0.96.
                float alpha = 0.78f + Mathf.Sin(time * 20f) * 0.18f;
                renderer.color = new Color(门裂色.r, 门裂色.g, 门裂色.b, Mathf.Clamp01(alpha));
            }
            // The target of (0.004, 0.0225) is wobbled by ±0.0008 in x and ±0.0032 in y, and z is
            // set back to 1.
            _门裂隙.transform.localScale = new Vector3(
                门裂隙目标缩放.x + Mathf.Sin(time * 18f) * 0.0008f,
                门裂隙目标缩放.y + Mathf.Sin(time * 12f) * 0.0032f,
                1f
            );
        }
        if (_门侧辉左 != null)
        {
            // The glow height swings 0.015 ± 0.0035, that is between 0.0115 and 0.0185; the right
            // glow below is shifted by 0.7 rad so the two sides do not pulse together.
            _门侧辉左.transform.localScale = new Vector3(
                门侧辉目标缩放.x,
                门侧辉目标缩放.y + Mathf.Sin(time * 9f) * 0.0035f,
                1f
            );
        }
        if (_门侧辉右 != null)
        {
            _门侧辉右.transform.localScale = new Vector3(
                门侧辉目标缩放.x,
                门侧辉目标缩放.y + Mathf.Sin(time * 9f + 0.7f) * 0.0035f,
                1f
            );
        }
    }
}
