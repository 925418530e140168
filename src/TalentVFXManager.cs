/*
 * Builds and drives the talent tree's decorative visuals on a Unity UI canvas. Initialize must run
 * first: it creates runtime materials from shaders, places a stretched galaxy background under the
 * mask container, and schedules a layer of drifting star particles inside the content layer. After
 * that, callers use ApplyNodeGlow whenever a node's rank changes and PlayLearnBurst when a node is
 * learned. Per-node glow objects and border materials are tracked in two dictionaries keyed by the
 * node GameObject. Cleanup tears down the glows, borders and particles, while OnDestroy releases
 * the materials this component holds.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// 天赋树全局特效管理器。
/// 负责: 星云流动背景、节点光晕、学习闪光、环境粒子等精致视觉效果。
/// </summary>
public class TalentVFXManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points here, so destroying an
    /// older instance never clears a newer one.
    /// </summary>
    public static TalentVFXManager Instance { get; private set; }

    [Header("Node Glow Colors")]
    public Color learnedGlowColor = new Color(1f, 0.85f, 0.3f, 1f);
    public Color learnedGlowInner = new Color(1f, 0.95f, 0.8f, 1f);
    public Color maxedGlowColor = new Color(0.3f, 1f, 0.6f, 1f);
    public Color maxedGlowInner = new Color(0.7f, 1f, 0.9f, 1f);
    public Color keystoneGlowColor = new Color(0.6f, 0.4f, 1f, 1f);
    public Color keystoneGlowInner = new Color(0.85f, 0.75f, 1f, 1f);

    [Header("Materials (Auto-Created)")]
    public Material galaxyBgMaterial;
    public Material glowLineMaterial;
    public Material nodeGlowMaterial;
    public Material nodeBorderMaterial;
    public Material inactiveLineMaterial;

    [Header("References")]
    public RectTransform bgLayer;
    public RectTransform particleLayer;

    /// <summary>
    /// Holds an entry only while the node has a rank above zero; the value is the child glow
    /// object.
    /// </summary>
    private Dictionary<GameObject, GameObject> _nodeGlowEffects = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Holds the per-node border material instance currently set on each node's main Image.
    /// </summary>
    private Dictionary<GameObject, Material> _nodeBorderMats = new Dictionary<GameObject, Material>();
    /// <summary>
    /// Filled by SpawnAmbientParticles one frame after Initialize.
    /// </summary>
    private List<GameObject> _ambientParticles = new List<GameObject>();
    private bool _initialized;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        // 清理材质
        if (galaxyBgMaterial != null) { Destroy(galaxyBgMaterial); galaxyBgMaterial = null; }
        if (glowLineMaterial != null) { Destroy(glowLineMaterial); glowLineMaterial = null; }
        if (nodeGlowMaterial != null) { Destroy(nodeGlowMaterial); nodeGlowMaterial = null; }
        if (nodeBorderMaterial != null) { Destroy(nodeBorderMaterial); nodeBorderMaterial = null; }
        if (inactiveLineMaterial != null) { Destroy(inactiveLineMaterial); inactiveLineMaterial = null; }
        if (_circleParticleMat != null) { Destroy(_circleParticleMat); _circleParticleMat = null; }
        // 清理动态材质
        foreach (var kvp in _nodeBorderMats)
        {
            // Border instances are created with new Material in ApplyBorderEffect, so they are
            // owned here and destroyed along with the manager.
            if (kvp.Value != null) Destroy(kvp.Value);
        }
        _nodeBorderMats.Clear();
        if (Instance == this) Instance = null;
    }

    // ==================== 初始化 ====================

    public void Initialize(RectTransform maskContainer, RectTransform contentLayer)
    {
        // Order matters. SetupBackgroundLayer returns early when galaxyBgMaterial is null, so the
        // materials must exist first.
        CreateMaterials();
        SetupBackgroundLayer(maskContainer, contentLayer);
        SetupAmbientParticles(contentLayer);
        _initialized = true;
    }

    private void CreateMaterials()
    {
        if (galaxyBgMaterial == null)
        {
            // Each shader is tried first as a Resources asset, then by name through Shader.Find.
            // If both fail, the field stays null and every feature that depends on it quietly
            // skips its work.
            Shader s = Resources.Load<Shader>("TalentShaders/TalentGalaxyBG")
                    ?? Shader.Find("UI/TalentGalaxyBG");
            if (s != null) { galaxyBgMaterial = new Material(s); galaxyBgMaterial.name = "TalentGalaxyBG_Runtime"; }
        }
        if (glowLineMaterial == null)
        {
            Shader s = Resources.Load<Shader>("TalentShaders/TalentGlowLine")
                    ?? Shader.Find("UI/TalentGlowLine");
            if (s != null) { glowLineMaterial = new Material(s); glowLineMaterial.name = "TalentGlowLine_Runtime"; }
        }
        if (inactiveLineMaterial == null)
        {
            Shader s = Resources.Load<Shader>("TalentShaders/TalentInactiveLine")
                    ?? Shader.Find("UI/TalentInactiveLine");
            if (s != null) { inactiveLineMaterial = new Material(s); inactiveLineMaterial.name = "TalentInactiveLine_Runtime"; }
        }
        if (nodeGlowMaterial == null)
        {
            Shader s = Resources.Load<Shader>("TalentShaders/TalentNodeGlow")
                    ?? Shader.Find("UI/TalentNodeGlow");
            if (s != null) { nodeGlowMaterial = new Material(s); nodeGlowMaterial.name = "TalentNodeGlow_Runtime"; }
        }
        if (nodeBorderMaterial == null)
        {
            Shader s = Resources.Load<Shader>("TalentShaders/TalentNodeBorder")
                    ?? Shader.Find("UI/TalentNodeBorder");
            if (s != null) { nodeBorderMaterial = new Material(s); nodeBorderMaterial.name = "TalentNodeBorder_Runtime"; }
        }
    }

    // ==================== 背景系统 ====================

    private void SetupBackgroundLayer(RectTransform maskContainer, RectTransform contentLayer)
    {
        if (maskContainer == null || galaxyBgMaterial == null) return;

        // 查找或创建 GalaxyBG（放在 Mask 内，作为背景最底层）
        Transform existing = maskContainer.Find("GalaxyBG");
        // An existing GalaxyBG child is reused, keeping its layout, and only its material is
        // swapped. This keeps repeated Initialize calls from stacking backgrounds.
        if (existing != null)
        {
            bgLayer = existing.GetComponent<RectTransform>();
            var existingImg = existing.GetComponent<Image>();
            if (existingImg != null) existingImg.material = galaxyBgMaterial;
            return;
        }

        GameObject bgGo = new GameObject("GalaxyBG");
        bgLayer = bgGo.AddComponent<RectTransform>();
        bgLayer.SetParent(maskContainer, false);

        // 拉伸铺满 Mask
        bgLayer.anchorMin = Vector2.zero;
        bgLayer.anchorMax = Vector2.one;
        bgLayer.offsetMin = Vector2.zero;
        bgLayer.offsetMax = Vector2.zero;
        bgLayer.localScale = Vector3.one;

        Image img = bgGo.AddComponent<Image>();
        img.material = galaxyBgMaterial;
        img.color = Color.white;
        img.raycastTarget = false;

        // UGUI draws siblings in order, so the first sibling puts the galaxy behind every other
        // child of the mask.
        bgLayer.SetAsFirstSibling();
    }

    // ==================== 环境粒子（纯星点背景，无亮圆问题） ====================

    private void SetupAmbientParticles(RectTransform contentLayer)
    {
        if (contentLayer == null) return;

        // 清理旧粒子层
        _ambientParticles.Clear();
        Transform existing = contentLayer.Find("AmbientParticles");
        if (existing != null) Destroy(existing.gameObject);

        GameObject pGo = new GameObject("AmbientParticles");
        particleLayer = pGo.AddComponent<RectTransform>();
        particleLayer.SetParent(contentLayer, false);

        particleLayer.anchorMin = Vector2.zero;
        particleLayer.anchorMax = Vector2.one;
        particleLayer.offsetMin = new Vector2(-200, -200);
        particleLayer.offsetMax = new Vector2(200, 200);
        particleLayer.localScale = Vector3.one;

        Transform edgeLayer = contentLayer.Find("EdgeLayer");
        // The layer is placed directly after EdgeLayer, so it draws above it and beneath any
        // sibling that follows. Without an EdgeLayer it goes to the back.
        if (edgeLayer != null)
            particleLayer.SetSiblingIndex(edgeLayer.GetSiblingIndex() + 1);
        else
            particleLayer.SetAsFirstSibling();

        // The particles themselves are created one frame later by the coroutine.
        StartCoroutine(SpawnAmbientParticles());
    }

    /// <summary>
    /// One material is shared by all ambient particles. It is created lazily on the first request
    /// and destroyed in OnDestroy.
    /// </summary>
    private Material _circleParticleMat;

    /// <summary>创建一个发光圆材质用于环境粒子（颜色亮、底色透明）</summary>
    private Material GetCircleParticleMaterial()
    {
        if (_circleParticleMat != null) return _circleParticleMat;

        Shader s = Resources.Load<Shader>("TalentShaders/TalentNodeGlow")
                ?? Shader.Find("UI/TalentNodeGlow");
        if (s != null)
        {
            _circleParticleMat = new Material(s);
            _circleParticleMat.name = "CircleParticle_Runtime";
            // 强力发光 + 亮圆心 + 透明外沿 + 不闪烁 + 无光圈 + 无星星
            _circleParticleMat.SetFloat("_GlowIntensity", 1.5f);
            _circleParticleMat.SetFloat("_InnerRadius", 0.0f);
            _circleParticleMat.SetFloat("_OuterRadius", 0.35f);   // 小范围产生锐利硬边
            _circleParticleMat.SetFloat("_GlowSpeed", 0f);
            _circleParticleMat.SetFloat("_BreathAmount", 0f);
            _circleParticleMat.SetFloat("_RingWidth", 0.001f);     // 极细环(提高精度)
            _circleParticleMat.SetFloat("_SparkleCount", 0f);
            _circleParticleMat.SetFloat("_SparkleBright", 0f);
            _circleParticleMat.SetColor("_RingColor", new Color(1f, 1f, 1f, 0f));
        }
        return _circleParticleMat;
    }

    /// <summary>延后一帧生成环境粒子</summary>
    private System.Collections.IEnumerator SpawnAmbientParticles()
    {
        // This yield defers creation to the next frame, after Initialize has returned.
        yield return null;

        // 120 particles are created in a single frame. When particleLayer is missing,
        // CreateFloatingParticle returns null and nothing is recorded.
        for (int i = 0; i < 120; i++)
        {
            GameObject p = CreateFloatingParticle(i);
            if (p != null)
                _ambientParticles.Add(p);
        }
    }

    /// <summary>创建一颗飘动的小圆装饰粒子</summary>
    private GameObject CreateFloatingParticle(int index)
    {
        if (particleLayer == null) return null;

        GameObject go = new GameObject($"AmbientP_{index}");
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.SetParent(particleLayer, false);

        // 随机起点
        float sx = Random.Range(-700f, 700f);
        float sy = Random.Range(-700f, 700f);
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(sx, sy);

        // 小而精致：6~18px
        float size = Random.Range(6f, 18f);
        rt.sizeDelta = new Vector2(size, size);

        Image img = go.AddComponent<Image>();

        // 颜色底色全透明（不会出现亮底圆），靠核心发光体显示颜色
        float roll = Random.value;
        Color c;
        if (roll < 0.25f) c = new Color(0.6f, 0.8f, 1f, 0f);     // 蓝星
        else if (roll < 0.5f) c = new Color(1f, 0.88f, 0.55f, 0f); // 金星
        else if (roll < 0.75f) c = new Color(0.75f, 0.55f, 1f, 0f); // 紫星
        else c = new Color(1f, 1f, 1f, 0f);                         // 白星
        img.color = c;
        img.raycastTarget = false;

        // 使用共享的发光圆材质
        Material glowMat = GetCircleParticleMaterial();
        if (glowMat != null) img.material = glowMat;

        // 飘动动画
        float moveDuration = Random.Range(4f, 9f);    // 飘动持续时间
        float delay = Random.Range(0f, 4f);
        float maxAlpha = Random.Range(0.2f, 0.55f);   // 较低亮度
        float offsetX = Random.Range(-60f, 60f);
        float offsetY = Random.Range(-50f, 50f);

        // Timeline after the delay: fade in over 35% of moveDuration while drifting for the full
        // moveDuration. Append then starts the fade-out when the drift ends. Example with
        // moveDuration 6: fade in runs 0 to 2.1, drift 0 to 6, fade out 6 to 9.9.
        Sequence seq = DOTween.Sequence();
        seq.SetDelay(delay);
        seq.Append(img.DOFade(maxAlpha, moveDuration * 0.35f).SetEase(Ease.InOutSine));
        seq.Join(rt.DOAnchorPos(rt.anchoredPosition + new Vector2(offsetX, offsetY), moveDuration).SetEase(Ease.InOutSine));
        seq.Append(img.DOFade(0f, moveDuration * 0.65f).SetEase(Ease.InOutSine));
        seq.SetLoops(-1);
        // 每次循环结束时随机重置位置
        seq.OnStepComplete(() =>
        {
            if (rt != null)
                rt.anchoredPosition = new Vector2(Random.Range(-700f, 700f), Random.Range(-700f, 700f));
        });

        return go;
    }

    // ==================== 节点发光系统 ====================

    /// <summary>更新单节点的光晕效果</summary>
    public void ApplyNodeGlow(GameObject nodeObj, int currentRank, int maxRank, bool isKeystone)
    {
        if (nodeObj == null) return;

        // Because the test uses >=, rank 3 of 3 counts as maxed and rank 2 of 3 as learned only. A
        // maxRank of 0 or less counts as maxed for any positive rank.
        bool learned = currentRank > 0;
        bool maxed = currentRank >= maxRank;

        // Four cases. Tracked and unlearned removes the glow and border. Tracked and learned
        // recolors both. Untracked and unlearned does nothing. Untracked and learned builds both.
        if (_nodeGlowEffects.TryGetValue(nodeObj, out GameObject glowGo))
        {
            if (!learned)
            {
                // 未学习：清除光晕
                if (glowGo != null) Destroy(glowGo);
                _nodeGlowEffects.Remove(nodeObj);
                RemoveBorderEffect(nodeObj);
                return;
            }
            // 已有光晕 → 更新参数
            UpdateGlowMaterial(glowGo, maxed, isKeystone);
            UpdateBorderEffect(nodeObj, maxed, isKeystone);
        }
        else
        {
            if (!learned) return; // 没学过不需要

            // 创建光晕层
            GameObject glow = new GameObject("NodeGlow");
            RectTransform glowRt = glow.AddComponent<RectTransform>();
            glowRt.SetParent(nodeObj.transform, false);
            glowRt.anchoredPosition = Vector2.zero;

            // 光晕与节点同大小
            RectTransform nodeRt = nodeObj.GetComponent<RectTransform>();
            // Falls back to 64 when the node has no RectTransform or a non-positive size. For
            // example, stretched anchors can give a sizeDelta of 0 or less.
            float nodeW = nodeRt != null ? nodeRt.sizeDelta.x : 64f;
            float nodeH = nodeRt != null ? nodeRt.sizeDelta.y : 64f;
            if (nodeW <= 0) nodeW = 64f;
            if (nodeH <= 0) nodeH = 64f;
            glowRt.sizeDelta = new Vector2(nodeW, nodeH);

            Image img = glow.AddComponent<Image>();
            img.color = Color.white;
            img.raycastTarget = false;

            if (nodeGlowMaterial != null)
            {
                // Each glow gets its own copy, so recoloring one node never changes another.
                Material mat = new Material(nodeGlowMaterial);
                SetGlowMaterialColors(mat, maxed, isKeystone);
                img.material = mat;
            }

            // 放在节点背后
            glowRt.SetAsFirstSibling();
            _nodeGlowEffects[nodeObj] = glow;

            // 边框效果
            ApplyBorderEffect(nodeObj, maxed, isKeystone);
        }
    }

    private void SetGlowMaterialColors(Material mat, bool maxed, bool isKeystone)
    {
        // Keystone wins over maxed, so a keystone at maximum rank still uses the purple keystone
        // pair.
        Color outerC, innerC;
        if (isKeystone)
        {
            outerC = keystoneGlowColor;
            innerC = keystoneGlowInner;
        }
        else if (maxed)
        {
            outerC = maxedGlowColor;
            innerC = maxedGlowInner;
        }
        else
        {
            outerC = learnedGlowColor;
            innerC = learnedGlowInner;
        }
        mat.SetColor("_GlowColor", outerC);
        mat.SetColor("_GlowColor2", innerC);

        // 根据类型调整参数
        if (isKeystone)
        {
            mat.SetFloat("_SparkleCount", 8f);
            mat.SetFloat("_SparkleSpeed", 2.5f);
            mat.SetFloat("_SparkleBright", 2.5f);
            mat.SetFloat("_GlowIntensity", 2.2f);
        }
        else if (maxed)
        {
            mat.SetFloat("_SparkleCount", 6f);
            mat.SetFloat("_GlowIntensity", 2.0f);
        }
    }

    /// <summary>
    /// Writes the new colors into the material already on the glow Image instead of creating a new
    /// one.
    /// </summary>
    private void UpdateGlowMaterial(GameObject glowGo, bool maxed, bool isKeystone)
    {
        if (glowGo == null) return;
        Image img = glowGo.GetComponent<Image>();
        if (img != null && img.material != null)
        {
            SetGlowMaterialColors(img.material, maxed, isKeystone);
        }
    }

    private void ApplyBorderEffect(GameObject nodeObj, bool maxed, bool isKeystone)
    {
        // 给节点主 Image 添加边框光效
        if (nodeBorderMaterial == null) return;

        // The border material replaces the node's own Image material, so the node itself renders
        // through the border shader.
        Image img = nodeObj.GetComponent<Image>();
        if (img == null) return;

        // 复制材质（实例化）
        Material borderMat = new Material(nodeBorderMaterial);
        SetBorderColors(borderMat, maxed, isKeystone);
        img.material = borderMat;
        _nodeBorderMats[nodeObj] = borderMat;
    }

    /// <summary>
    /// Falls back to building a fresh border when none is tracked or the tracked material has been
    /// destroyed. This covers a glow that was created while nodeBorderMaterial was still null.
    /// </summary>
    private void UpdateBorderEffect(GameObject nodeObj, bool maxed, bool isKeystone)
    {
        if (_nodeBorderMats.TryGetValue(nodeObj, out Material mat))
        {
            if (mat != null)
            {
                SetBorderColors(mat, maxed, isKeystone);
                return;
            }
        }
        ApplyBorderEffect(nodeObj, maxed, isKeystone);
    }

    /// <summary>
    /// Setting the material to null returns the Image to the default UI material. Nodes without a
    /// tracked border are left untouched.
    /// </summary>
    private void RemoveBorderEffect(GameObject nodeObj)
    {
        if (_nodeBorderMats.TryGetValue(nodeObj, out Material mat))
        {
            Image img = nodeObj.GetComponent<Image>();
            if (img != null) img.material = null;
            _nodeBorderMats.Remove(nodeObj);
        }
    }

    /// <summary>
    /// Uses the same precedence as the glow colors: keystone, then maxed, then learned.
    /// </summary>
    private void SetBorderColors(Material mat, bool maxed, bool isKeystone)
    {
        if (isKeystone)
        {
            mat.SetColor("_BorderColor", new Color(0.7f, 0.45f, 1f, 1f));
            mat.SetColor("_BorderColor2", new Color(0.9f, 0.6f, 1f, 1f));
            mat.SetFloat("_BorderIntensity", 2.8f);
            mat.SetFloat("_SparkleIntensity", 2.0f);
        }
        else if (maxed)
        {
            mat.SetColor("_BorderColor", new Color(0.3f, 1f, 0.5f, 1f));
            mat.SetColor("_BorderColor2", new Color(0.5f, 1f, 0.7f, 1f));
            mat.SetFloat("_BorderIntensity", 2.5f);
            mat.SetFloat("_SparkleIntensity", 1.5f);
        }
        else
        {
            mat.SetColor("_BorderColor", new Color(1f, 0.85f, 0.35f, 1f));
            mat.SetColor("_BorderColor2", new Color(1f, 0.6f, 0.15f, 1f));
            mat.SetFloat("_BorderIntensity", 2.2f);
            mat.SetFloat("_SparkleIntensity", 1.2f);
        }
    }

    // ==================== 学习爆发效果 ====================

    /// <summary>在节点位置播放学习爆发特效</summary>
    public void PlayLearnBurst(GameObject nodeObj)
    {
        if (nodeObj == null) return;
        // The coroutine runs on this manager, not on the node.
        StartCoroutine(LearnBurstCoroutine(nodeObj.transform));
    }

    private System.Collections.IEnumerator LearnBurstCoroutine(Transform center)
    {
        // Ten 3px sparks are spaced 36° apart, each jittered by up to ±15°. For example, spark 2
        // aims somewhere between 57° and 87° and travels 25 to 50 units.
        int burstCount = 10;
        for (int i = 0; i < burstCount; i++)
        {
            GameObject spark = new GameObject($"Burst_{i}");
            RectTransform rt = spark.AddComponent<RectTransform>();
            // Parenting to the node makes the sparks follow it, and they are destroyed with it if
            // the node goes first.
            rt.SetParent(center, false);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(3f, 3f);

            Image img = spark.AddComponent<Image>();
            img.color = new Color(1f, 0.92f, 0.55f, 1f);
            img.raycastTarget = false;

            float angle = (360f / burstCount) * i + Random.Range(-15f, 15f);
            float dist = Random.Range(25f, 50f);
            float rad = angle * Mathf.Deg2Rad;
            Vector2 target = new Vector2(Mathf.Cos(rad) * dist, Mathf.Sin(rad) * dist);

            float duration = Random.Range(0.35f, 0.65f);

            Sequence seq = DOTween.Sequence();
            seq.Append(rt.DOAnchorPos(target, duration).SetEase(Ease.OutCubic));
            seq.Join(img.DOFade(0f, duration).SetEase(Ease.InQuad));
            seq.Join(rt.DOScale(Vector3.zero, duration * 0.8f).SetEase(Ease.InQuad));
            // Each spark destroys itself when its tweens finish, so nothing needs tracking here.
            seq.OnComplete(() => Destroy(spark));
        }

        // 中心闪一下（扩散环）
        GameObject ring = new GameObject("BurstRing");
        RectTransform ringRt = ring.AddComponent<RectTransform>();
        ringRt.SetParent(center, false);
        ringRt.anchoredPosition = Vector2.zero;
        ringRt.sizeDelta = new Vector2(10f, 10f);
        Image ringImg = ring.AddComponent<Image>();
        ringImg.color = new Color(1f, 0.9f, 0.4f, 0.5f);
        ringImg.raycastTarget = false;

        RectTransform centerRt = center.GetComponent<RectTransform>();
        // Over 0.5 seconds the ring grows from 10 units to the node's larger side while fading
        // from alpha 0.5 to 0. The size falls back to 64 when it is unknown or non-positive.
        float r = centerRt != null ? Mathf.Max(centerRt.sizeDelta.x, centerRt.sizeDelta.y) : 64f;
        if (r <= 0) r = 64f;
        Sequence ringSeq = DOTween.Sequence();
        ringSeq.Append(ringRt.DOSizeDelta(new Vector2(r, r), 0.5f).SetEase(Ease.OutQuad));
        ringSeq.Join(ringImg.DOFade(0f, 0.5f).SetEase(Ease.InQuad));
        ringSeq.OnComplete(() => Destroy(ring));

        // All objects are created in the first frame; this yield only ends the coroutine one frame
        // later.
        yield return null;
    }

    // ==================== 清理 ====================

    public void Cleanup()
    {
        // Shared materials and _circleParticleMat are kept here, so a later Initialize reuses them
        // rather than recreating them.
        foreach (var kvp in _nodeGlowEffects)
        {
            if (kvp.Value != null) Destroy(kvp.Value);
        }
        _nodeGlowEffects.Clear();

        foreach (var kvp in _nodeBorderMats)
        {
            // The key may be a node that has since been destroyed; the Unity null check skips it.
            if (kvp.Key != null)
            {
                Image img = kvp.Key.GetComponent<Image>();
                if (img != null) img.material = null;
            }
        }
        _nodeBorderMats.Clear();

        // Particle objects are destroyed directly. The particleLayer object stays until the next
        // SetupAmbientParticles call replaces it.
        foreach (var g in _ambientParticles)
        {
            if (g != null) Destroy(g);
        }
        _ambientParticles.Clear();

        _initialized = false;
    }
}
