/*
 * Restyles the 南天门 scene once at Start. Sprites named with the prefix 云 under children 0 and 2
 * share one material built from Custom/MagicCloud, and each gets its own _Phase so their
 * animations are offset. The child 0/树 gets a 场景装饰动画 set to natural sway, then a 场景装饰动画管理器 on this
 * object rebuilds its table. The inspector fields feed the cloud material properties and the tree
 * sway settings.
 */
using UnityEngine;

/// <summary>
/// 南天门场景增强：
/// - 子节点 0 与 2 下名字以「云」开头的精灵 → 共享 Custom/MagicCloud 材质
/// - 南天门/0/树 挂 场景装饰动画（自然摆动），并由 场景装饰动画管理器 管理
/// </summary>
public class 南天门场景增强 : MonoBehaviour
{
    /// <summary>
    /// These values are copied into the material only when it is first created, so editing them
    /// after Start does not affect clouds already set up.
    /// </summary>
    [Header("云漂浮（顶点动画，不裁切）")]
    [Range(0f, 0.5f)] public float 云漂浮幅度Y = 0.12f;
    [Range(0f, 0.5f)] public float 云漂浮幅度X = 0.06f;
    [Range(0.1f, 3f)] public float 云漂浮速度 = 0.8f;
    [Range(0f, 5f)] public float 云轻微摆动 = 1.2f;

    [Header("端点外扩（左右向外飘散扩张）")]
    [Range(0.1f, 0.5f)] public float 外扩宽度 = 0.30f;
    [Range(0f, 0.8f)] public float 外扩幅度 = 0.30f;
    [Range(0.1f, 2f)] public float 外扩节奏 = 0.40f;
    [Range(0f, 1f)] public float 外扩边缘柔化 = 0.50f;

    [Header("光带扫描")]
    [ColorUsage(false)] public Color 光带色 = new Color(1f, 0.98f, 0.92f);
    [Range(0f, 1f)] public float 光带强度 = 0.45f;
    [Range(0.05f, 0.6f)] public float 光带宽度 = 0.22f;
    [Range(0.05f, 1.5f)] public float 光带速度 = 0.35f;

    [Header("云效果")]
    [ColorUsage(false)] public Color 云柔光色 = new Color(0.85f, 0.92f, 1f);
    [Range(0f, 1f)] public float 云柔光强度 = 0.35f;
    [Range(0f, 2f)] public float 云呼吸速度 = 0.4f;
    [Range(0f, 1f)] public float 云边缘羽化 = 0.5f;
    [ColorUsage(false)] public Color 云星点色 = new Color(1f, 0.98f, 0.88f);
    [Range(1f, 10f)] public float 云星点网格 = 4f;
    [Range(0f, 1f)] public float 云星点占比 = 0.18f;
    [Range(0f, 3f)] public float 云星点速度 = 1f;
    [Range(0f, 2f)] public float 云星点强度 = 0.6f;

    [Header("梦幻魔法")]
    [Range(0f, 1f)] public float 梦幻强度 = 0.40f;
    [Range(0f, 1f)] public float 梦幻流转速度 = 0.25f;
    [ColorUsage(false)] public Color 底部光晕色 = new Color(0.65f, 0.6f, 1f);
    [Range(0f, 1f)] public float 底部光晕强度 = 0.35f;

    [Header("树摇曳")]
    [Range(1f, 8f)] public float 树摆动幅度 = 2.5f;
    [Range(0.3f, 2f)] public float 树摆动速度 = 0.9f;

    /// <summary>
    /// Static, so once Shader.Find succeeds it is not run again by any instance; a failed lookup is
    /// retried and warns again on the next call.
    /// </summary>
    private static Shader _云shader;
    /// <summary>
    /// One material per component, shared by every cloud it styles; per-cloud variation comes only
    /// from the property block.
    /// </summary>
    private Material _云材质;
    /// <summary>
    /// One block is reused for every cloud, since each SetPropertyBlock call copies the block's
    /// current values into that renderer.
    /// </summary>
    private MaterialPropertyBlock _属性块;

    private void Start()
    {
        // Clouds first, then the tree; a missing shader stops only the cloud setup.
        装饰云();
        装饰树();
    }

    private Shader 获取云shader()
    {
        if (_云shader == null)
        {
            _云shader = Shader.Find("Custom/MagicCloud");
            if (_云shader == null)
            {
                Debug.LogWarning("[南天门] Custom/MagicCloud 未找到，云保持默认材质");
            }
        }
        return _云shader;
    }

    /// <summary>云共享一份材质</summary>
    private Material 获取云材质()
    {
        if (_云材质 == null)
        {
            Shader shader = 获取云shader();
            if (shader == null)
            {
                return null;
            }
            _云材质 = new Material(shader);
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
            _云材质.SetColor("_GlowColor", 云柔光色);
            _云材质.SetFloat("_GlowStrength", 云柔光强度);
            _云材质.SetFloat("_BreatheSpeed", 云呼吸速度);
            _云材质.SetFloat("_EdgeFeather", 云边缘羽化);
            _云材质.SetColor("_SparkleColor", 云星点色);
            _云材质.SetFloat("_SparkleScale", 云星点网格);
            _云材质.SetFloat("_SparkleDensity", 云星点占比);
            _云材质.SetFloat("_SparkleSpeed", 云星点速度);
            _云材质.SetFloat("_SparkleStrength", 云星点强度);
            _云材质.SetFloat("_DreamStrength", 梦幻强度);
            _云材质.SetFloat("_DreamSpeed", 梦幻流转速度);
            _云材质.SetColor("_AuraColor", 底部光晕色);
            _云材质.SetFloat("_AuraStrength", 底部光晕强度);
        }
        return _云材质;
    }

    /// <summary>
    /// 装饰云朵：子节点 0 与 2 下的云统一套用 MagicCloud 材质，
    /// 并通过 per-instance _Phase 错开每朵云的动画相位。
    /// </summary>
    private void 装饰云()
    {
        Material 材质 = 获取云材质();
        if (材质 == null)
        {
            return;
        }
        if (_属性块 == null)
        {
            _属性块 = new MaterialPropertyBlock();
        }
        // The counter is shared by both parents, so clouds under 2 continue the phase sequence
        // from 0 instead of restarting.
        int 序号 = 0;
        给云套材质(transform.Find("0"), 材质, ref 序号);
        给云套材质(transform.Find("2"), 材质, ref 序号);
    }

    private void 给云套材质(Transform 父, Material 材质, ref int 序号)
    {
        if (父 == null)
        {
            return;
        }
        // Only direct children are checked; a child needs the 云 prefix and a renderer with a
        // sprite.
        foreach (Transform 子 in 父)
        {
            if (!子.name.StartsWith("云"))
            {
                continue;
            }
            SpriteRenderer sr = 子.GetComponent<SpriteRenderer>();
            if (sr == null || sr.sprite == null)
            {
                continue;
            }
            sr.sharedMaterial = 材质;
            // 黄金分割散相位，每朵云错开飘动
            sr.GetPropertyBlock(_属性块);
            // Reading the renderer's existing block first keeps its other per-renderer values.
            // Phases wrap into [0,1): cloud 0 gets 0, cloud 1 gets 0.618, cloud 2 gets 0.236 and
            // cloud 3 gets 0.854.
            _属性块.SetFloat("_Phase", (序号 * 0.6180339f) % 1f);
            sr.SetPropertyBlock(_属性块);
            序号++;
        }
    }

    /// <summary>
    /// 南天门/0/树：自然风摇曳。
    /// 挂 场景装饰动画（自然摆动、轴心在底部），
    /// 并在本物体上确保有 场景装饰动画管理器 后重建装饰表。
    /// </summary>
    private void 装饰树()
    {
        // Nested path to the 树 child under child 0; if it is absent, all tree setup is skipped.
        Transform 树 = transform.Find("0/树");
        if (树 == null)
        {
            return;
        }
        // An existing component is reused and its settings overwritten below, so running again
        // does not stack components.
        场景装饰动画 动画 = 树.GetComponent<场景装饰动画>();
        if (动画 == null)
        {
            动画 = 树.gameObject.AddComponent<场景装饰动画>();
        }
        动画.类型 = 场景装饰动画.动画类型.自然摆动;
        动画.摆动幅度 = 树摆动幅度;
        动画.摆动速度 = 树摆动速度;
        // Pivot settings are fixed here rather than exposed in the inspector.
        动画.轴心在底部 = true;
        动画.轴心底部偏移 = 0f;
        场景装饰动画管理器 管理器 = GetComponent<场景装饰动画管理器>();
        if (管理器 == null)
        {
            管理器 = gameObject.AddComponent<场景装饰动画管理器>();
        }
        // Called only after the tree's component exists and is configured.
        管理器.重建装饰表();
    }
}
