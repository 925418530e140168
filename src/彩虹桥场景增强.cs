/*
 * Gives the cloud sprites and the rainbow floor under this object their own shader materials once,
 * in Start. Shaders are found by name and cached in static fields shared by all instances. Each
 * component builds at most one cloud material and one rainbow material, and copies its inspector
 * values into shader properties only at that moment. All cloud sprites share one material and
 * differ only by a per-renderer _Phase, written through one reused MaterialPropertyBlock.
 */
using UnityEngine;

/// <summary>
/// 彩虹桥专属魔法视觉 -- 挂在彩虹桥根节点
/// 负责挂载云和彩虹地面各自的专属 Shader，自动查找并挂载材质
/// </summary>
public class 彩虹桥场景增强 : MonoBehaviour
{
    // Shader 引用（缓存，不会重复 Find）
    private static Shader _云shader;
    private static Shader _彩虹shader;

    // 材质实例
    private Material _云材质;
    private Material _彩虹材质;
    private MaterialPropertyBlock _属性块;

    [Header("云漂浮（顶点动画，不裁切）")]
    [Range(0f, 0.5f)] public float 云漂浮幅度Y = 0.12f;
    [Range(0f, 0.5f)] public float 云漂浮幅度X = 0.06f;
    [Range(0.1f, 3f)] public float 云漂浮速度 = 0.8f;
    [Range(0f, 5f)] public float 云轻微摆动 = 1.2f;

    [Header("端点外扩（左右向外飘散扩张）")]
    [Range(0.1f, 0.5f)] public float 外扩宽度 = 0.3f;
    [Range(0f, 0.8f)] public float 外扩幅度 = 0.3f;
    [Range(0.1f, 2f)] public float 外扩节奏 = 0.4f;
    [Range(0f, 1f)] public float 外扩边缘柔化 = 0.5f;

    [Header("光带扫描")]
    [ColorUsage(false)] public Color 光带色 = new Color(1f, 0.98f, 0.92f);
    [Range(0f, 1f)] public float 光带强度 = 0.45f;
    [Range(0.05f, 0.6f)] public float 光带宽度 = 0.22f;
    [Range(0.05f, 1.5f)] public float 光带速度 = 0.35f;

    [Header("云效果（同南天门梦幻云）")]
    [Range(0f, 1f)] public float 梦幻强度 = 0.4f;
    [Range(0f, 1f)] public float 梦幻流转速度 = 0.25f;
    [ColorUsage(false)] public Color 底部光晕色 = new Color(0.65f, 0.6f, 1f);
    [Range(0f, 1f)] public float 底部光晕强度 = 0.35f;

    [Header("彩虹地面")]
    [Range(0f, 0.5f)] public float 桥漂浮幅度Y = 0.05f;
    [Range(0.1f, 3f)] public float 桥漂浮速度 = 0.6f;
    [Range(0f, 0.5f)] public float 彩虹流动速度 = 0.12f;
    [Range(0f, 1f)] public float 彩虹饱和增强 = 0.4f;
    [Range(0f, 2f)] public float 星星闪烁强度 = 1f;
    [Range(0f, 3f)] public float 星星闪烁速度 = 1.2f;
    [ColorUsage(false)] public Color 白云柔光色 = new Color(0.85f, 0.9f, 1f);
    [Range(0f, 1f)] public float 白云柔光强度 = 0.3f;
    [Range(0f, 2f)] public float 整体呼吸速度 = 0.5f;
    [Range(0f, 0.3f)] public float 整体呼吸幅度 = 0.12f;

    void Start()
    {
        装饰云();
        装饰彩虹地面();
    }

    // ---- Shader 查找 ----

    private Shader 获取云shader()
    {
        // Shader.Find runs only while the static cache is null. If the shader is still missing, a
        // warning is logged on every call and the next call searches again.
        if (_云shader == null)
            _云shader = Shader.Find("Custom/MagicCloud");
        if (_云shader == null)
            Debug.LogWarning("[彩虹桥] Custom/MagicCloud 未找到");
        return _云shader;
    }

    private Shader 获取彩虹shader()
    {
        if (_彩虹shader == null)
            _彩虹shader = Shader.Find("Custom/MagicRainbow");
        if (_彩虹shader == null)
            Debug.LogWarning("[彩虹桥] Custom/MagicRainbow 未找到");
        return _彩虹shader;
    }

    private Material 获取云材质()
    {
        // The material is built on the first request only, so the fields are read once and later
        // inspector changes do not reach this material.
        if (_云材质 == null)
        {
            var s = 获取云shader();
            // With no shader, null is returned and 装饰云 skips all cloud work.
            if (s == null) return null;
            _云材质 = new Material(s);
            _云材质.SetFloat("_FloatYAmp", 云漂浮幅度Y);
            _云材质.SetFloat("_FloatXAmp", 云漂浮幅度X);
            _云材质.SetFloat("_FloatSpeed", 云漂浮速度);
            _云材质.SetFloat("_FloatRotate", 云轻微摆动);
            _云材质.SetFloat("_ExpandWidth", 外扩宽度);
            _云材质.SetFloat("_ExpandAmp", 外扩幅度);
            _云材质.SetFloat("_ExpandSpeed", 外扩节奏);
            _云材质.SetFloat("_ExpandFade", 外扩边缘柔化);
            _云材质.SetColor("_BandColor", 光带色);
            _云材质.SetFloat("_BandStrength", 光带强度);
            _云材质.SetFloat("_BandWidth", 光带宽度);
            _云材质.SetFloat("_BandSpeed", 光带速度);
            _云材质.SetColor("_GlowColor", new Color(0.85f, 0.92f, 1f));
            _云材质.SetFloat("_GlowStrength", 0.22f);
            _云材质.SetFloat("_BreatheSpeed", 0.4f);
            _云材质.SetFloat("_EdgeFeather", 0.65f);
            _云材质.SetColor("_SparkleColor", new Color(1f, 0.98f, 0.88f));
            _云材质.SetFloat("_SparkleScale", 4f);
            _云材质.SetFloat("_SparkleDensity", 0.18f);
            _云材质.SetFloat("_SparkleSpeed", 1f);
            _云材质.SetFloat("_SparkleStrength", 0.45f);

            _云材质.SetFloat("_DreamStrength", 梦幻强度);
            _云材质.SetFloat("_DreamSpeed", 梦幻流转速度);
            _云材质.SetColor("_AuraColor", 底部光晕色);
            _云材质.SetFloat("_AuraStrength", 底部光晕强度);
        }
        return _云材质;
    }

    private Material 获取彩虹材质()
    {
        if (_彩虹材质 == null)
        {
            var s = 获取彩虹shader();
            // A missing shader returns null here, and 装饰彩虹地面 then leaves the bridge sprite's
            // material unchanged.
            if (s == null) return null;
            _彩虹材质 = new Material(s);
            _彩虹材质.SetFloat("_FloatYAmp", 桥漂浮幅度Y);
            _彩虹材质.SetFloat("_FloatSpeed", 桥漂浮速度);
            _彩虹材质.SetFloat("_RainbowFlowSpeed", 彩虹流动速度);
            _彩虹材质.SetFloat("_RainbowBoost", 彩虹饱和增强);
            _彩虹材质.SetFloat("_StarBoost", 星星闪烁强度);
            _彩虹材质.SetFloat("_StarSpeed", 星星闪烁速度);
            _彩虹材质.SetColor("_CloudGlowColor", 白云柔光色);
            _彩虹材质.SetFloat("_CloudGlowStrength", 白云柔光强度);
            _彩虹材质.SetFloat("_BreatheSpeed", 整体呼吸速度);
            _彩虹材质.SetFloat("_BreatheAmount", 整体呼吸幅度);
        }
        return _彩虹材质;
    }

    // ---- 装饰方法 ----

    private void 装饰云()
    {
        Material mat = 获取云材质();
        if (mat == null) return;

        // One block serves every cloud renderer. Each use first reads back the renderer's current
        // block, so only _Phase is changed.
        if (_属性块 == null)
            _属性块 = new MaterialPropertyBlock();

        // The counter is passed by ref through both containers, so clouds under "2" continue the
        // numbering after those under "0" and each cloud gets its own phase.
        int idx = 0;
        // 左侧容器云（"0" 下的背景22/23）
        给背景套云材质(transform.Find("0"), mat, ref idx);
        // 右侧容器云（"2" 下的背景22/23）
        给背景套云材质(transform.Find("2"), mat, ref idx);
    }

    private void 给背景套云材质(Transform 父, Material 材质, ref int 序号)
    {
        if (父 == null) return;
        // Only direct children are visited. Children lacking a SpriteRenderer or a sprite are
        // skipped without using up an index.
        foreach (Transform c in 父)
        {
            if (c.name.StartsWith("背景"))
            {
                SpriteRenderer sr = c.GetComponent<SpriteRenderer>();
                if (sr == null || sr.sprite == null) continue;
                // Assigning sharedMaterial lets every matched renderer use the one material
                // instead of each getting its own copy.
                sr.sharedMaterial = 材质;
                sr.GetPropertyBlock(_属性块);
                // The phase is the index times 0.6180339, wrapped into [0,1). Index 0 gives 0, 1
                // gives 0.618, 2 gives 0.236 and 3 gives 0.854, so neighbouring clouds start far
                // apart.
                _属性块.SetFloat("_Phase", (序号 * 0.6180339f) % 1f);
                sr.SetPropertyBlock(_属性块);
                序号++;
            }
        }
    }

    private void 装饰彩虹地面()
    {
        Material mat = 获取彩虹材质();
        if (mat == null) return;

        // Only the child 彩虹桥 of child 0 is used. If either is missing, or the bridge lacks a
        // SpriteRenderer, nothing changes.
        Transform 桥 = transform.Find("0/彩虹桥");
        if (桥 == null) return;
        SpriteRenderer sr = 桥.GetComponent<SpriteRenderer>();
        if (sr == null) return;
        sr.sharedMaterial = mat;
    }
}
