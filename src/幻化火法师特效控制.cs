/*
 * Builds a fire sprite effect as children of this object: a pulsing gold core and a ring of orange
 * points, each drawing a fading trail. The flag passed to 初始化 selects a larger variant with more
 * points, bigger sprites and longer, brighter trails. One gradient and one width curve are built
 * per call and assigned to every trail. The trail material is created once and kept in a static
 * field for all instances. Update orbits the points on a flattened ellipse and stays idle until
 * 初始化 has run.
 */
using UnityEngine;
using DG.Tweening;

public class 幻化火法师特效控制 : MonoBehaviour
{
    // 火系颜色缓存，避免每次初始化创建临时Color
    private static readonly Color _橙红 = new Color(1f, 0.3f, 0f, 0.85f);
    private static readonly Color _金黄 = new Color(1f, 0.85f, 0.2f, 1f);
    private static readonly Color _深橙 = new Color(1f, 0.5f, 0.1f, 0.7f);

    private bool _是奥术球;
    private float _角度;
    private GameObject[] _环绕点;
    private GameObject _核心;

    private static Material _拖尾材质;

    public void 初始化(bool 是奥术球)
    {
        _是奥术球 = 是奥术球;
        // The larger variant uses 8 points instead of 6.
        int 点数 = 是奥术球 ? 8 : 6;
        // This value only sets the sprite size of the points; the orbit radius is chosen
        // separately in Update.
        float 半径 = 是奥术球 ? 0.0275f : 0.019f;
        var 拖尾渐变 = 创建火焰拖尾渐变(是奥术球 ? 0.9f : 0.75f);
        var 拖尾宽度曲线 = 创建拖尾宽度曲线(是奥术球);

        // 中央核心
        _核心 = new GameObject("火_核心");
        _核心.transform.SetParent(transform, false);
        _核心.transform.localPosition = Vector3.zero;
        _核心.transform.localScale = Vector3.one * (是奥术球 ? 0.045f : 0.03f);
        var 核心渲染 = _核心.AddComponent<SpriteRenderer>();
        核心渲染.sprite = BOSS_VFX辅助.获取圆形精灵();
        核心渲染.color = _金黄;
        核心渲染.sortingLayerName = "Default";
        核心渲染.sortingOrder = 20;
        _核心.transform.DOScale(是奥术球 ? 0.065f : 0.045f, 0.18f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetLink(_核心);

        // 环绕点
        _环绕点 = new GameObject[点数];
        for (int i = 0; i < 点数; i++)
        {
            _环绕点[i] = new GameObject($"火_点{i}");
            _环绕点[i].transform.SetParent(transform, false);
            var sr = _环绕点[i].AddComponent<SpriteRenderer>();
            sr.sprite = BOSS_VFX辅助.获取圆形精灵();
            // The random weight stays below 0.5, so each point lands between orange-red and the
            // halfway mix with deep orange.
            sr.color = Color.Lerp(_橙红, _深橙, UnityEngine.Random.value * 0.5f);
            sr.sortingLayerName = "Default";
            sr.sortingOrder = 19;
            // For the small variant the base is 0.019, so each point's scale falls between 0.0152
            // and 0.0228.
            _环绕点[i].transform.localScale = Vector3.one * UnityEngine.Random.Range(半径 * 0.8f, 半径 * 1.2f);

            var trail = _环绕点[i].AddComponent<TrailRenderer>();
            trail.time = 是奥术球 ? 0.24f : 0.18f;
            trail.minVertexDistance = 0.003f;
            trail.numCapVertices = 3;
            trail.numCornerVertices = 2;
            trail.textureMode = LineTextureMode.Stretch;
            trail.alignment = LineAlignment.View;
            trail.sortingLayerName = "Default";
            trail.sortingOrder = 18;
            trail.colorGradient = 拖尾渐变;
            trail.widthCurve = 拖尾宽度曲线;
            trail.emitting = true;

            // If the shader lookup fails, no material is set and the trail keeps its default
            // material.
            var 拖尾材质 = 获取拖尾材质();
            if (拖尾材质 != null)
            {
                trail.sharedMaterial = 拖尾材质;
            }
        }
    }

    /// <summary>
    /// 静态：火焰拖尾渐变（金->橙->深红）
    /// </summary>
    private static Gradient 创建火焰拖尾渐变(float 起始透明度)
    {
        var 渐变 = new Gradient();
        渐变.SetKeys(new[]
        {
            new GradientColorKey(new Color(1f, 0.95f, 0.45f), 0f),
            new GradientColorKey(new Color(1f, 0.52f, 0.1f), 0.45f),
            new GradientColorKey(new Color(0.85f, 0.16f, 0.02f), 1f)
        }, new[]
        {
            new GradientAlphaKey(Mathf.Clamp01(起始透明度), 0f),
            new GradientAlphaKey(Mathf.Clamp01(起始透明度 * 0.65f), 0.45f),
            new GradientAlphaKey(0f, 1f)
        });
        return 渐变;
    }

    /// <summary>
    /// 静态：拖尾宽度从粗到细
    /// </summary>
    private static AnimationCurve 创建拖尾宽度曲线(bool 是奥术球)
    {
        // The width eases from the start value to 70 percent of it at 35 percent of the length,
        // then tapers to 0. For the larger variant that is 0.013, then 0.0091, then 0.
        float 初始宽度 = 是奥术球 ? 0.013f : 0.01f;
        return new AnimationCurve(
            new Keyframe(0f, 初始宽度),
            new Keyframe(0.35f, 初始宽度 * 0.7f),
            new Keyframe(1f, 0f)
        );
    }

    /// <summary>
    /// 静态：获取或创建拖尾材质（Sprites/Default Shader）
    /// </summary>
    private static Material 获取拖尾材质()
    {
        // The cached material is shared by every instance. If Sprites/Default is not found, null
        // is returned and nothing is cached, so the next call looks the shader up again.
        if (_拖尾材质 != null) return _拖尾材质;
        Shader sh = Shader.Find("Sprites/Default");
        if (sh == null) return null;
        _拖尾材质 = new Material(sh);
        return _拖尾材质;
    }

    void Update()
    {
        if (_环绕点 == null) return;

        _角度 += 120f * Time.deltaTime;
        // The orbit radius is larger than the sprite scales set in 初始化: 0.055 for the larger
        // variant, 0.035 otherwise.
        float 半径 = _是奥术球 ? 0.055f : 0.035f;
        for (int i = 0; i < _环绕点.Length; i++)
        {
            if (_环绕点[i] == null) continue;
            float 角度 = (_角度 + 360f / _环绕点.Length * i) * Mathf.Deg2Rad;
            float 波动 = Mathf.Sin(Time.time * 5f + i) * 0.01f;
            // Scaling y by 0.6 flattens the circle into an ellipse. A per-point sine bob of up to
            // 0.01 is added on top, phase-shifted by i.
            _环绕点[i].transform.localPosition = new Vector3(
                Mathf.Cos(角度) * 半径,
                Mathf.Sin(角度) * 半径 * 0.6f + 波动,
                0f
            );
        }
    }
}
