/*
 * Dresses up the mirror-world scene once at Start. Every sprite under child "0" (or the first
 * child) gets one shared material built from the Custom/MagicMirror shader. The Inspector values
 * are copied into it at creation, and each renderer gets its own phase through a property block.
 * If 启用玻璃地面 is set, the Tilemap on child "1" is tinted fully transparent and its 玻璃地面 child gets a
 * material from Resources when it has none. OnDestroy clears the static Instance and destroys the
 * material.
 */
using UnityEngine;

/// <summary>
/// 镜世界主题：镜框柔和内发光 + 斜向流光 + 星芒；玻璃地面透明化。
/// 所有镜子共享一份材质。
/// </summary>
public class 镜世界场景增强 : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; cleared in OnDestroy only while it still points to this object.
    /// </summary>
    public static 镜世界场景增强 Instance { get; private set; }

    [Header("柔和内发光")]
    [ColorUsage(false)] public Color 发光色A = new Color(0.62f, 0.72f, 1.0f);
    [ColorUsage(false)] public Color 发光色B = new Color(0.78f, 0.60f, 1.0f);
    [Range(0f, 1f)] public float 发光强度 = 0.24f;
    [Range(0f, 2f)] public float 发光流转速度 = 0.5f;

    [Header("斜向流光")]
    [ColorUsage(false)] public Color 流光色 = new Color(0.90f, 0.95f, 1.0f);
    [Range(0f, 1.5f)] public float 流光强度 = 0.36f;
    [Range(0.02f, 0.5f)] public float 流光宽度 = 0.18f;
    [Range(0f, 2f)] public float 流光速度 = 0.35f;

    [Header("星芒闪烁")]
    [ColorUsage(false)] public Color 星芒色 = new Color(1.0f, 0.98f, 0.90f);
    [Range(1f, 8f)] public float 星芒密度网格 = 2.5f;
    [Range(0f, 1f)] public float 星芒占比 = 0.4f;
    [Range(0f, 4f)] public float 星芒速度 = 1.6f;
    [Range(0f, 2.5f)] public float 星芒强度 = 1.3f;

    [Header("UV涟漪（极轻微）")]
    [Range(0f, 0.01f)] public float 涟漪幅度 = 0.003f;
    [Range(0f, 3f)] public float 涟漪速度 = 1.1f;

    [Header("玻璃地面")]
    [Tooltip("勾选后清掉石砖Tilemap，用透明魔法玻璃地面（保留碰撞）")]
    public bool 启用玻璃地面 = true;
    [ColorUsage(false)] public Color 玻璃色 = new Color(0.42f, 0.58f, 1.0f);
    [Range(0f, 1f)] public float 玻璃透明度 = 0.55f;
    [Range(0f, 2f)] public float 玻璃边缘光 = 1.3f;

    /// <summary>
    /// Static, so one lookup serves every instance; a null result is not kept, so each call retries
    /// Find and warns again.
    /// </summary>
    private static Shader _shader;
    private Material _共享材质;
    private MaterialPropertyBlock _属性块;
    private bool _地面已改造;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        装饰全部镜子();
        if (启用玻璃地面) 改造玻璃地面();
    }

    // === shader / 共享材质 ===
    private Shader 获取shader()
    {
        if (_shader == null)
        {
            _shader = Shader.Find("Custom/MagicMirror");
            if (_shader == null)
                Debug.LogWarning("[镜世界] Custom/MagicMirror 未找到，镜子保持默认材质");
        }
        return _shader;
    }

    private Material 获取共享材质()
    {
        // Parameters are copied only when the material is first created; later Inspector edits do
        // not reach it.
        if (_共享材质 == null)
        {
            Shader s = 获取shader();
            // Without the shader this returns null, and 装饰全部镜子 then leaves every sprite's material
            // as it is.
            if (s == null) return null;
            _共享材质 = new Material(s);
            // 将Inspector中的参数同步到共享材质
            _共享材质.SetColor("_GlowColor", 发光色A);
            _共享材质.SetColor("_GlowColorB", 发光色B);
            _共享材质.SetFloat("_GlowStrength", 发光强度);
            _共享材质.SetFloat("_ShimmerSpeed", 发光流转速度);
            _共享材质.SetColor("_ShineColor", 流光色);
            _共享材质.SetFloat("_ShineStrength", 流光强度);
            _共享材质.SetFloat("_ShineWidth", 流光宽度);
            _共享材质.SetFloat("_ShineSpeed", 流光速度);
            _共享材质.SetColor("_SparkleColor", 星芒色);
            _共享材质.SetFloat("_SparkleScale", 星芒密度网格);
            _共享材质.SetFloat("_SparkleDensity", 星芒占比);
            _共享材质.SetFloat("_SparkleSpeed", 星芒速度);
            _共享材质.SetFloat("_SparkleStrength", 星芒强度);
            _共享材质.SetFloat("_Ripple", 涟漪幅度);
            _共享材质.SetFloat("_RippleSpeed", 涟漪速度);
        }
        return _共享材质;
    }

    private void 装饰全部镜子()
    {
        Material mat = 获取共享材质();
        if (mat == null) return;

        // The decoration layer is the child named "0", or the first child when none has that name.
        Transform 装饰层 = transform.Find("0");
        if (装饰层 == null && transform.childCount > 0) 装饰层 = transform.GetChild(0);
        if (装饰层 == null) return;

        if (_属性块 == null) _属性块 = new MaterialPropertyBlock();

        int 序号 = 0;
        foreach (Transform child in 装饰层)
        {
            SpriteRenderer sr = child.GetComponent<SpriteRenderer>();
            // Children without a SpriteRenderer or sprite are skipped and do not use up a phase
            // index.
            if (sr == null || sr.sprite == null) continue;
            sr.sharedMaterial = mat;
            // 错开流光相位，用黄金分割序列散落，避免一起闪
            sr.GetPropertyBlock(_属性块);
            // Example: indices 0, 1, 2, 3 give phases 0, 0.618, 0.236 and 0.854.
            _属性块.SetFloat("_Phase", (序号 * 0.6180339f) % 1f);
            sr.SetPropertyBlock(_属性块);
            序号++;
        }
    }

    private void 改造玻璃地面()
    {
        // The flag is set only at the end, so an early return for a missing layer or missing glass
        // lets a later call try again.
        if (_地面已改造) return;

        Transform 地面层 = transform.Find("1");
        if (地面层 == null) return;

        // 石砖Tilemap运行时整层设为透明（碰撞体不受影响）
        UnityEngine.Tilemaps.Tilemap tm = 地面层.GetComponent<UnityEngine.Tilemaps.Tilemap>();
        // A Tilemap that is already near-transparent (alpha 0.01 or less) is left alone; otherwise
        // it becomes white with alpha 0.
        if (tm != null && tm.color.a > 0.01f)
        {
            tm.color = new Color(1f, 1f, 1f, 0f);
        }

        // 场景中的静态玻璃地面，缺少材质时补上
        Transform 静态玻璃 = 地面层.Find("玻璃地面");
        if (静态玻璃 == null)
        {
            Debug.LogWarning("[镜世界] 场景缺少静态玻璃地面，请在编辑器执行一次静态化");
            return;
        }
        SpriteRenderer 玻璃SR = 静态玻璃.GetComponent<SpriteRenderer>();
        // Only a missing material is filled; an assigned one is kept.
        if (玻璃SR != null && 玻璃SR.sharedMaterial == null)
        {
            玻璃SR.sharedMaterial = Resources.Load<Material>("玻璃地面材质");
        }

        _地面已改造 = true;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        if (_共享材质 != null)
        {
            // Destroy is used in play mode and DestroyImmediate in edit mode, where deferred
            // destruction does not run.
            if (Application.isPlaying) Object.Destroy(_共享材质);
            else Object.DestroyImmediate(_共享材质);
            _共享材质 = null;
        }
    }
}
