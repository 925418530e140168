/*
 * Draws a chained red beam from a source transform through nearby living enemies, and applies one
 * round of decaying damage along that chain. Each LateUpdate pins the carrier to the source with
 * its physics off, rebuilds the chain, redraws two LineRenderers and the glow dots, and settles
 * damage the first time the chain holds an enemy. Damage goes through the 子弹Base on the same
 * object, whose fields are temporarily overridden and then restored. Materials, beam texture and
 * glow sprite are static, built lazily and shared by every instance. OnEnable and OnDisable reset
 * per-use state for pooled reuse, and the skill class spawns and configures the eye.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 眼球专属激光控制器 - 链式跳射系统
/// 激光会依次命中多个敌人，伤害逐跳衰减
/// </summary>
public class 眼球激光控制 : MonoBehaviour
{
    /// <summary>
    /// Sorting order shared by both lines and every glow dot on the "Default" layer, so they draw
    /// as one group.
    /// </summary>
    private const int 固定渲染层级 = 5;
    /// <summary>
    /// Outer start width; its end width is 0.6 of this, and the pulse in 更新激光显示 scales both by 0.85
    /// to 1.15.
    /// </summary>
    private const float 外层宽度 = 0.09f;
    private const float 内芯宽度 = 0.045f;
    [HideInInspector] public Transform 发射源;
    [HideInInspector] public Transform 目标;
    /// <summary>
    /// Counts enemies in the chain, not hops: with 3 the chain holds the source plus at most 3
    /// enemies. Values of 0 or 1 still allow the first enemy.
    /// </summary>
    [HideInInspector] public int 最大传递次数 = 3;
    /// <summary>
    /// World-unit radius for each hop, compared as a squared distance in 查找最近敌人.
    /// </summary>
    [HideInInspector] public float 传递搜索范围 = 5f;
    /// <summary>
    /// Damage ratio drops by this fraction per damaged enemy: with 0.2 the ratios are 1, 0.8 and
    /// 0.64.
    /// </summary>
    [HideInInspector] public float 每次衰减 = 0.2f;
    private const bool 输出调试日志 = false; // v45：日志门禁

    private LineRenderer 外层光晕线;
    private LineRenderer 内芯线;
    /// <summary>
    /// Index 0 is always the source; later entries are enemies in hit order, rebuilt every frame.
    /// </summary>
    private List<Transform> 链路节点 = new List<Transform>(8);
    /// <summary>
    /// Instance IDs of enemies already in the chain, so a hop never returns to an earlier enemy.
    /// </summary>
    private HashSet<int> 已命中ID = new HashSet<int>();
    /// <summary>
    /// Dot i marks chain node i+1; the list only grows while enabled and is emptied in OnDisable.
    /// </summary>
    private List<SpriteRenderer> 节点光点列表 = new List<SpriteRenderer>(8);

    // v45 缓存：共享材质、光束纹理与光点 Sprite，避免每次命中重复创建资源。
    // 这些资源属于整个激光类型共享，销毁激光时不销毁它们。
    private static Material _共享外层材质;
    private static Material _共享内芯材质;
    private static Sprite _共享光晕Sprite;
    private static Texture2D _共享光束纹理;

    /// <summary>
    /// Lets damage settle once per activation; cleared in OnEnable and OnDisable so a pooled laser
    /// can hit again.
    /// </summary>
    private bool 已结算伤害 = false;
    private bool 已记录发射源异常 = false;
    private bool 已记录链路异常 = false;
    private bool 已记录材质异常 = false;

    // v45 修复：共享材质可能来自URP/Particle/Unlit，颜色属性不统一。
    // 这里同时设置常见的 _Color、_TintColor、_BaseColor，避免某些 Shader 找不到属性后显示为紫黑警告色。
    private static void 设置兼容材质颜色(Material 材质, Color 颜色)
    {
        // Each property is set only if the shader has it, so a material may receive all three.
        if (材质 == null) return;
        if (材质.HasProperty("_TintColor")) 材质.SetColor("_TintColor", 颜色);
        if (材质.HasProperty("_Color")) 材质.SetColor("_Color", 颜色);
        if (材质.HasProperty("_BaseColor")) 材质.SetColor("_BaseColor", 颜色);
    }

    private 子弹池标记 池标记;
    
void 刷新对象池缓存()
    {
        // Unity Destroy 后的对象会变成“伪 null”。这里不能只判断 == null，
        // 否则从对象池 SetActive/Reset 时会继续访问已释放引用并报错。
        if (池标记 == null) 池标记 = GetComponent<子弹池标记>();
        // Also called after new dot children are created, so the marker refreshes with them
        // present.
        if (池标记 != null) 池标记.刷新组件缓存();
    }

    // v45 修复：眼球激光没有原版 new_laser06 材质资源。
    // 改为代码生成“中心高亮的柔边光束纹理”，用无光照 Shader 输出鲜红/橙色能量光。
    private static Texture2D 获取光束纹理()
    {
        // Built once and reused by every instance.
        if (_共享光束纹理 != null) return _共享光束纹理;

        int 宽 = 8;
        int 高 = 32;
        _共享光束纹理 = new Texture2D(宽, 高, TextureFormat.RGBA32, false);
        _共享光束纹理.wrapMode = TextureWrapMode.Clamp;
        _共享光束纹理.filterMode = FilterMode.Bilinear;

        // Alpha varies only along the 32-pixel height: row 16 gets 1, rows 0 and 32 reach about
        // e^-3, roughly 0.05. With Stretch texture mode the length runs along the line, so the
        // fade falls across the beam's width.
        float 中心 = 高 / 2f;
        for (int y = 0; y < 高; y++)
        {
            // 横向强度：中心亮，左右软边。用指数曲线做中心高亮
            float 距离中心 = Mathf.Abs(y - 中心) / 中心;
            float alpha = Mathf.Exp(-距离中心 * 距离中心 * 3f);

            for (int x = 0; x < 宽; x++)
            {
                // 纹理 RGB 保持白色，最终颜色交给 Shader 颜色属性控制。
                // 这样不会出现白色纹理乘 tint 后发灰、发黑的问题。
                _共享光束纹理.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }
        _共享光束纹理.Apply();
        return _共享光束纹理;
    }

    private static Material 获取外层材质()
    {
        if (_共享外层材质 != null) return _共享外层材质;

        Shader shader = 查找激光Shader();
        // A null here leaves the line's material unset; 更新线条位置 retries each frame while
        // sharedMaterial is null.
        if (shader == null) return null; // 材质缺失时保坑：不强行创建洋红 URP/Particles/Unlit，避免运行时再次警告。

        _共享外层材质 = new Material(shader);
        _共享外层材质.mainTexture = 获取光束纹理();
        // The outer glow uses additive blending (true); the inner core passes false for alpha
        // blending.
        配置激光材质(_共享外层材质, new Color(1f, 0.15f, 0.08f, 0.9f), true);
        return _共享外层材质;
    }

    private static Material 获取内芯材质()
    {
        if (_共享内芯材质 != null) return _共享内芯材质;

        Shader shader = 查找激光Shader();
        if (shader == null) return null;

        _共享内芯材质 = new Material(shader);
        _共享内芯材质.mainTexture = 获取光束纹理();
        配置激光材质(_共享内芯材质, new Color(1f, 0.85f, 0.7f, 1f), false);
        return _共享内芯材质;
    }

    // 激光使用自绘细长渐变纹理做 LineRenderer 材质。
    // 普通无光照 Sprite Shader 只做贴图着色，不会像导弹那种高强度粒子材质一样被后处理冲成一片白。
    private static readonly string[] 激光Shader候选 =
    {
        "Sprites/Default",
        "Universal Render Pipeline/Particles/Unlit",
        "Particles/Standard Unlit",
        "Unlit/Transparent",
        "Legacy Shaders/Particles/Additive"
    };

    private static Shader 查找激光Shader()
    {
        // Candidates are tried in array order and the first one Shader.Find resolves wins.
        for (int i = 0; i < 激光Shader候选.Length; i++)
        {
            Shader shader = Shader.Find(激光Shader候选[i]);
            if (shader != null) return shader;
        }
        return null;
    }

    // v45 修复：激光真正显示的是自绘细长纹理。
    private static void 配置激光材质(Material 材质, Color 颜色, bool 加亮)
    {
        if (材质 == null) return;
        设置兼容材质颜色(材质, 颜色);
        if (材质.HasProperty("_MainTex")) 材质.SetTexture("_MainTex", 获取光束纹理());
        if (材质.HasProperty("_BaseMap")) 材质.SetTexture("_BaseMap", 获取光束纹理());
        // Only properties the shader declares are touched, so one routine serves Sprites, URP and
        // legacy particle shaders.
        if (材质.HasProperty("_Mode")) 材质.SetFloat("_Mode", 加亮 ? 1f : 0f);
        if (材质.HasProperty("_Surface")) 材质.SetFloat("_Surface", 1f);
        if (材质.HasProperty("_Blend")) 材质.SetFloat("_Blend", 加亮 ? 0f : 1f);
        if (材质.HasProperty("_ZWrite")) 材质.SetFloat("_ZWrite", 0f);
        if (材质.HasProperty("_Cull")) 材质.SetFloat("_Cull", 0f);
        材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        // 外层使用叠加；内芯使用柔和透明混合。
        材质.SetInt("_DstBlend", 加亮 ? (int)UnityEngine.Rendering.BlendMode.One : (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        // Transparent queue keeps the beam drawn after opaque geometry.
        材质.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        材质.EnableKeyword("_ALPHABLEND_ON");
    }

    private static Sprite 获取光晕Sprite()
    {
        if (_共享光晕Sprite != null) return _共享光晕Sprite;

        // Radial falloff with radius 15 and cubed strength: centre pixel 1, distance 7.5 gives
        // 0.5^3 = 0.125, 15 or more gives 0. With 32 pixels per unit the sprite is one world unit
        // wide.
        int 尺寸 = 32;
        Texture2D 纹理 = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
        纹理.filterMode = FilterMode.Bilinear;
        float 中心 = 尺寸 / 2f;
        float 半径 = 中心 - 1f;
        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), new Vector2(中心, 中心));
                float 强度 = Mathf.Clamp01(1f - 距离 / 半径);
                强度 = 强度 * 强度 * 强度;
                纹理.SetPixel(x, y, new Color(1f, 1f, 1f, 强度));
            }
        }
        纹理.Apply();
        _共享光晕Sprite = Sprite.Create(纹理, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f), 尺寸);
        return _共享光晕Sprite;
    }

    void OnEnable()
    {
        // Per-activation reset; a pooled laser re-enabled here can settle damage again.
        已结算伤害 = false;
        已记录发射源异常 = false;
        已记录链路异常 = false;
        已记录材质异常 = false;
        链路节点.Clear();
        已命中ID.Clear();
        初始化激光线();
        同步载体状态();
        刷新对象池缓存();
        // Renderers are still built when effects are off, just hidden.
        if (设置UI.特效已屏蔽) 隐藏激光视觉();
    }

    /// <summary>
    /// 由寄生物/跨精灵寄生等外部系统统一重绑链路。
    /// 这里不能留在父物体立即返回里，否则跨精灵寄生复制出来的子精灵
    /// 不会用“寄生物.发射源”重建实际激光节点，就会表现为放置了但不出激光。
    /// </summary>
    public void 绑定链路(Transform 新发射源, Transform 新目标)
    {
        发射源 = 新发射源;
        目标 = 新目标;
        已记录发射源异常 = false;
        已记录链路异常 = false;
        已记录材质异常 = false;
        确保激光节点完整();
        同步载体状态();
        // With no source the chain is not rebuilt; the next LateUpdate then disables both lines.
        if (发射源 == null) return;
        构建链路();
        // 视觉必须立刻建立到当前寄生对象的第一帧。
        // 若这里推迟到 LateUpdate，跨精灵寄生/换目标瞬间会短暂画到旧坐标，造成激光挡在士兵前方。
        // 关闭特效时绑定链路仍会建立 LineRenderer，但保持隐藏，打开特效后无需等待下一帧补建。
        if (设置UI.特效已屏蔽) 隐藏激光视觉();
        else 更新激光显示();
    }

void OnDisable()
    {
        // 新生成/系统接管重绑时不能保留上一个枚举缓存下来的链路。
        发射源 = null;
        目标 = null;
        链路节点.Clear();
        已命中ID.Clear();
        已结算伤害 = false;
        已记录发射源异常 = false;
        已记录链路异常 = false;
        已记录材质异常 = false;
        // Dots are destroyed here and recreated on demand by 更新激光显示.
        for (int i = 0; i < 节点光点列表.Count; i++)
        {
            if (节点光点列表[i] != null && 节点光点列表[i].gameObject != null)
                Destroy(节点光点列表[i].gameObject);
        }
        节点光点列表.Clear();
        // Only the child core is destroyed; the outer line lives on this object and is reused.
        // Nulling 内芯线 makes the next 初始化激光线 find or create "激光内芯" again.
        if (内芯线 != null && 内芯线.gameObject != gameObject)
            Destroy(内芯线.gameObject);
        内芯线 = null;
    }

    void 初始化激光线()
    {
        // The outer line is this object's own LineRenderer, added if missing.
        外层光晕线 = GetComponent<LineRenderer>();
        if (外层光晕线 == null) 外层光晕线 = gameObject.AddComponent<LineRenderer>();

        配置线条(外层光晕线, 外层宽度, 外层宽度 * 0.6f, 获取外层材质());
        外层光晕线.colorGradient = 创建外层颜色();

        // 第二个 LineRenderer 作为内芯挂在子物体“激光内芯”上，已有时直接复用。
        if (内芯线 == null)
        {
            // An existing "激光内芯" child is reused by name instead of adding a duplicate.
            Transform 旧节点 = transform.Find("激光内芯");
            if (旧节点 == null)
            {
                GameObject 内芯节点 = new GameObject("激光内芯");
                内芯节点.transform.SetParent(transform, false);
                内芯线 = 内芯节点.AddComponent<LineRenderer>();
            }
            else
            {
                内芯线 = 旧节点.GetComponent<LineRenderer>();
                if (内芯线 == null) 内芯线 = 旧节点.gameObject.AddComponent<LineRenderer>();
            }
        }

        配置线条(内芯线, 内芯宽度, 内芯宽度 * 0.5f, 获取内芯材质());
        内芯线.colorGradient = 创建内芯颜色();
        应用固定渲染层级();

        // 激光不依赖碰撞盒，关闭胶囊碰撞
        CapsuleCollider2D 碰撞 = GetComponent<CapsuleCollider2D>();
        if (碰撞 != null) 碰撞.enabled = false;
        刷新对象池缓存();
    }

    void 确保激光节点完整()
    {
        // Reruns the full setup whenever either renderer reference is gone.
        if (外层光晕线 == null || 内芯线 == null || 内芯线 != null && 内芯线.gameObject == null)
            初始化激光线();
    }

    void 同步载体状态()
    {
        // 激光逻辑挂在寄生物本体上；这里只同步位置供定位使用。
        if (发射源 != null) transform.position = 发射源.position;
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            rb.simulated = false;
        }
        Collider2D col = GetComponent<Collider2D>();
        if (col != null) col.enabled = false;
    }

    void 隐藏激光视觉()
    {
        if (外层光晕线 != null) 外层光晕线.enabled = false;
        if (内芯线 != null) 内芯线.enabled = false;
        // Dots are only deactivated, so showing them again does not recreate them.
        for (int i = 0; i < 节点光点列表.Count; i++)
        {
            if (节点光点列表[i] != null) 节点光点列表[i].gameObject.SetActive(false);
        }
    }

    private void 配置线条(LineRenderer lr, float startW, float endW, Material mat)
    {
        // World-space points with camera-facing alignment; positionCount stays 0 until 更新线条位置
        // fills it.
        lr.startWidth = startW; lr.endWidth = endW; lr.useWorldSpace = true;
        lr.alignment = LineAlignment.View; lr.numCapVertices = 4; lr.numCornerVertices = 3;
        lr.positionCount = 0; lr.textureMode = LineTextureMode.Stretch; lr.generateLightingData = false;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; lr.receiveShadows = false;
        // A null material keeps whatever material the renderer already has.
        if (mat != null) lr.sharedMaterial = mat;
    }

    void 应用固定渲染层级()
    {
        // 统一压到 Default/5，避免内芯或点光源被冻结层级覆盖。
        if (外层光晕线 != null)
        {
            外层光晕线.sortingLayerName = "Default";
            外层光晕线.sortingOrder = 固定渲染层级;
        }
        if (内芯线 != null)
        {
            内芯线.sortingLayerName = "Default";
            内芯线.sortingOrder = 固定渲染层级;
        }
        for (int i = 0; i < 节点光点列表.Count; i++)
        {
            SpriteRenderer sr = 节点光点列表[i];
            if (sr == null) continue;
            sr.sortingLayerName = "Default";
            sr.sortingOrder = 固定渲染层级;
            // A dot's core is its first child, as built by 创建命中光点.
            if (sr.transform.childCount > 0)
            {
                Transform child = sr.transform.GetChild(0);
                if (child != null)
                {
                    SpriteRenderer coreSr = child.GetComponent<SpriteRenderer>();
                    if (coreSr != null)
                    {
                        coreSr.sortingLayerName = "Default";
                        coreSr.sortingOrder = 固定渲染层级;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Outer beam fades from orange-red at the source to dark red at the far end, with alpha 1 down
    /// to 0.85.
    /// </summary>
    Gradient 创建外层颜色()
    {
        Gradient g = new Gradient();
        g.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(new Color(1f, 0.35f, 0.2f), 0f),
                new GradientColorKey(new Color(1f, 0.15f, 0.08f), 0.5f),
                new GradientColorKey(new Color(0.7f, 0.05f, 0.02f), 1f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(1f, 0.3f),
                new GradientAlphaKey(0.85f, 1f)
            }
        );
        return g;
    }

/// <summary>
/// Search order: the source's own Renderer, then any child (inactive included), then a parent.
/// </summary>
Renderer 获取排序源()
    {
        // 激光遮挡顺序优先跟随眼球/寄生物本体，
        // 保持与原版眼球一致的表现，不会因为发射源变化而换俯视角。
        if (发射源 == null) return null;
        Renderer self = 发射源.GetComponent<Renderer>();
        if (self != null) return self;
        Renderer childRenderer = 发射源.GetComponentInChildren<Renderer>(true);
        if (childRenderer != null) return childRenderer;
        return 发射源.GetComponentInParent<Renderer>();
    }

    Gradient 创建内芯颜色()
    {
        Gradient g = new Gradient();
        g.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(new Color(1f, 0.9f, 0.8f), 0f),
                new GradientColorKey(new Color(1f, 0.7f, 0.5f), 0.5f),
                new GradientColorKey(new Color(1f, 0.5f, 0.3f), 1f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(1f, 0.5f),
                new GradientAlphaKey(0.95f, 1f)
            }
        );
        return g;
    }

    void LateUpdate()
    {
        // Renderers, position and sorting are reasserted every frame before drawing.
        确保激光节点完整();
        同步载体状态();
        应用固定渲染层级();

        bool 特效已屏蔽 = 设置UI.特效已屏蔽;

        // A missing or inactive source hides both lines but leaves glow dots and the damage flag
        // as they are.
        if (发射源 == null || !发射源.gameObject.activeInHierarchy)
        {
            if (外层光晕线 != null) 外层光晕线.enabled = false;
            if (内芯线 != null) 内芯线.enabled = false;
            return;
        }

        构建链路();

        if (特效已屏蔽) 隐藏激光视觉();
        else 更新激光显示();

        // Damage waits until the chain has at least one enemy, retrying each frame until one
        // appears, then fires once.
        if (!已结算伤害 && 链路节点.Count > 1)
        {
            结算链路伤害();
            已结算伤害 = true;
        }
    }

    void 构建链路()
    {
        链路节点.Clear();
        已命中ID.Clear();
        // The source is added before the enemy-layer check, so a missing layer gives a one-node
        // chain that draws nothing.
        链路节点.Add(发射源);

        if (层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            return;
        }

        Transform 最近 = 发射源;
        Transform 第一个 = null;

        // An active explicit target becomes the first hop without the range, death or hit-point
        // checks applied to later hops.
        if (目标 != null && 目标.gameObject.activeInHierarchy)
            第一个 = 目标;
        if (第一个 == null)
            第一个 = 查找最近敌人(最近.position);

        if (第一个 == null)
        {
            return;
        }

        链路节点.Add(第一个);
        已命中ID.Add(第一个.GetInstanceID());
        最近 = 第一个;

        // Example: with 最大传递次数 3 the loop runs for i = 1 and 2, adding up to two more enemies,
        // each nearest to the previous one.
        for (int i = 1; i < 最大传递次数; i++)
        {
            Transform 下一个 = 查找最近敌人(最近.position);
            if (下一个 == null) break;
            链路节点.Add(下一个);
            已命中ID.Add(下一个.GetInstanceID());
            最近 = 下一个;
        }
    }

    Transform 查找最近敌人(Vector3 起点)
    {
        Transform 最近目标 = null;
        // Starts at range squared (5 gives 25), so only enemies strictly closer than 传递搜索范围
        // qualify.
        float 最近距离 = 传递搜索范围 * 传递搜索范围;

        // Inactive enemies are excluded, and the enemy layer is scanned again on every hop of
        // every frame.
        character[] 敌人列表 = 层级.Instance.敌人层.GetComponentsInChildren<character>(false);
        foreach (character 敌人 in 敌人列表)
        {
            if (敌人 == null) continue;
            Transform t = 敌人.transform;
            if (t == null || !t.gameObject.activeInHierarchy) continue;
            if (已命中ID.Contains(t.GetInstanceID())) continue;
            if (敌人 == null) continue;
            if (敌人.状态 == 角色状态.死亡 || 敌人.true_hp <= 0) continue;
            float 距离 = (t.position - 起点).sqrMagnitude;
            // Strict less-than keeps the first enemy found when distances tie.
            if (距离 < 最近距离) { 最近距离 = 距离; 最近目标 = t; }
        }
        return 最近目标;
    }

    void 更新激光显示()
    {
        if (链路节点.Count < 2)
        {
            if (外层光晕线 != null) 外层光晕线.enabled = false;
            if (内芯线 != null) 内芯线.enabled = false;
            return;
        }

        // Width pulse swings between 0.85 and 1.15 at 12 radians per second.
        float 脉动 = 1f + Mathf.Sin(Time.time * 12f) * 0.15f;

        更新线条位置(外层光晕线, 外层宽度 * 脉动, 外层宽度 * 0.6f * 脉动);
        更新线条位置(内芯线, 内芯宽度 * 脉动, 内芯宽度 * 0.5f * 脉动);

        // One dot per enemy node; dot i is placed at chain node i+1.
        int 所需光点数 = 链路节点.Count - 1;
        while (节点光点列表.Count < 所需光点数) 节点光点列表.Add(创建命中光点());

        for (int i = 0; i < 节点光点列表.Count; i++)
        {
            if (节点光点列表[i] == null) continue;
            if (i < 所需光点数 && 链路节点[i + 1] != null)
            {
                节点光点列表[i].gameObject.SetActive(true);
                节点光点列表[i].transform.position = 获取链路节点显示位置(i + 1);
                // Scale breathes between 0.016 and 0.024 units, each dot offset by 1.5 radians of
                // phase.
                float 呼吸 = 0.02f + Mathf.Sin(Time.time * 10f + i * 1.5f) * 0.004f;
                节点光点列表[i].transform.localScale = Vector3.one * 呼吸;
            }
            else
            {
                节点光点列表[i].gameObject.SetActive(false);
            }
        }
    }

    void 更新线条位置(LineRenderer lr, float startW, float endW)
    {
        if (lr == null) return;
        lr.enabled = true;
        lr.startWidth = startW; lr.endWidth = endW;
        lr.positionCount = 链路节点.Count;
        for (int i = 0; i < 链路节点.Count; i++)
        {
            if (链路节点[i] != null) lr.SetPosition(i, 获取链路节点显示位置(i));
        }
        // Retries a material that could not be created earlier, matching the core or outer role.
        if (lr.sharedMaterial == null)
        {
            lr.sharedMaterial = (lr == 内芯线) ? 获取内芯材质() : 获取外层材质();
        }
    }

    SpriteRenderer 创建命中光点()
    {
        GameObject 光点 = new GameObject("激光命中点");
        光点.transform.SetParent(transform, false);
        SpriteRenderer 外光 = 光点.AddComponent<SpriteRenderer>();
        外光.sprite = 获取光晕Sprite();
        外光.color = new Color(1f, 0.35f, 0.2f, 0.45f);
        外光.sortingLayerName = "Default";
        外光.sortingOrder = 固定渲染层级;

        GameObject 内芯 = new GameObject("内芯");
        内芯.transform.SetParent(光点.transform, false);
        SpriteRenderer 内芯光 = 内芯.AddComponent<SpriteRenderer>();
        内芯光.sprite = 获取光晕Sprite();
        内芯光.color = new Color(1f, 0.95f, 0.9f, 0.8f);
        内芯光.sortingLayerName = 外光.sortingLayerName;
        内芯光.sortingOrder = 固定渲染层级;
        // The core is a smaller, whiter copy of the same sprite at 0.45 of the dot's scale.
        内芯.transform.localScale = Vector3.one * 0.45f;

        刷新对象池缓存();
        应用固定渲染层级();
        // Returns the outer renderer; the core is reached later as child 0.
        return 外光;
    }

    // 激光接触点视觉修正：节点 0 仍然锁在眼球/寄生物发射源；
    // 从第二个节点开始，渲染端点统一使用目标中心。碰撞和伤害仍使用原目标节点。
    // 这样不需要改动伤害系统或寻敌逻辑，只修正眼球/寄生激光的显示终点。
    private Vector3 获取链路节点显示位置(int 节点索引)
    {
        // Out-of-range indices and null nodes return the world origin.
        if (节点索引 < 0 || 节点索引 >= 链路节点.Count || 链路节点[节点索引] == null) return Vector3.zero;
        Transform 节点 = 链路节点[节点索引];
        // Node 0 stays at the source's pivot; enemy nodes are drawn at their body centre.
        if (节点索引 == 0) return 节点.position;
        return 获取目标中心位置(节点);
    }

    private Vector3 获取目标中心位置(Transform 目标节点)
    {
        if (目标节点 == null) return Vector3.zero;

        // 优先使用碰撞盒中心：角色碰撞盒最接近玩家看到的身体中心。
        // 如果目标本体没有碰撞盒，则继续查找子物体碰撞盒，避免仍然敲中脚部/根节点。
        Vector3 旧坐标 = 目标节点.position;
        Collider2D 碰撞盒 = 目标节点.GetComponent<Collider2D>();
        if (碰撞盒 == null) 碰撞盒 = 目标节点.GetComponentInChildren<Collider2D>();
        if (碰撞盒 != null)
        {
            Bounds 范围 = 碰撞盒.bounds;
            // Takes x and y from the bounds centre but keeps the node's own z.
            return new Vector3(范围.center.x, 范围.center.y, 旧坐标.z);
        }

        // 没有碰撞盒时退回渲染器中心；再没有时保持旧坐标，避免视觉死线/空缺。
        Renderer 渲染器 = 目标节点.GetComponent<Renderer>();
        if (渲染器 == null) 渲染器 = 目标节点.GetComponentInChildren<Renderer>();
        if (渲染器 != null)
        {
            Bounds 范围 = 渲染器.bounds;
            return new Vector3(范围.center.x, 范围.center.y, 旧坐标.z);
        }
        return 旧坐标;
    }

    void 结算链路伤害()
    {
        // v84：激光当前状态是直接对命中链路结算伤害，没有继续复用子弹结算主干。
        // 因此这里必须显式继承寄生物写入激光组件的伤害倍率/穿透/父技能，
        // 否则伤害页永远记成“未知技能”，也看不到后续技能继承是否生效。
        子弹Base 本体 = GetComponent<子弹Base>();
        // Without a 子弹Base or shooter nothing is dealt, yet LateUpdate still marks damage as
        // settled, so there is no retry.
        if (本体 == null || 本体.释放人 == null) return;

        // Snapshot of every field overwritten per hop, restored after the loop.
        long s = 本体.伤害倍率;
        int origPen = 本体.穿透;
        GameObject origTarget = 本体.目标;
        character origShooter = 本体.释放人;
        string origName = 本体.归属技能名;
        SkillBase origSkillRef = 本体.归属技能引用;
        // v84：激光二跳/三跳仍属于同一技能事件。保留原始枪手给链路后续统计复用。
        character statShooter = 本体.释放人;

        float dmgRatio = 1f;
        // Example with 伤害倍率 100 and 每次衰减 0.2: hops deal multipliers 100, 80, 64. Skipped dead
        // enemies do not advance the ratio, and the floor keeps each hop at least 1.
        for (int i = 1; i < 链路节点.Count; i++)
        {
            if (链路节点[i] == null) continue;
            character enemy = 链路节点[i].GetComponent<character>();
            if (enemy == null || enemy.状态 == 角色状态.死亡 || enemy.true_hp <= 0) continue;

            // v91：链路节点直接伤害不经过子弹Base.触发主动技能命中，
            // 必须在造成伤害前把归属快照重绑到当前的父技能。
            if (本体.父技能 != null)
            {
                // Falls back to the original shooter when the parent skill has no 释放者.
                本体.释放人 = 本体.父技能.释放者 != null ? 本体.父技能.释放者 : statShooter;
                本体.归属技能名 = 本体.父技能.技能名;
                本体.归属技能引用 = 本体.父技能;
                本体.同步统计归属签名();
            }

            本体.目标 = enemy.gameObject;
            // 激光是多段结算，不能复用同一子弹引用的穿透状态，否则所有跳数都会匹配主目标。
            // 这里只给链路结算开启临时穿透，结算完立即恢复子弹原状态。
            本体.穿透 = 999;
            本体.伤害倍率 = System.Math.Max(1L, character.安全四舍五入到Long((double)s * dmgRatio));
            本体.造成伤害(enemy);
            dmgRatio *= (1f - 每次衰减);
        }
        // Restores the snapshot so the bullet keeps its own multiplier, pierce, target and
        // attribution.
        本体.伤害倍率 = s;
        本体.穿透 = origPen;
        本体.目标 = origTarget;
        本体.释放人 = origShooter;
        本体.归属技能名 = origName;
        本体.归属技能引用 = origSkillRef;
        本体.同步统计归属签名();
    }
}

/// <summary>
/// 神之眼专属技能：继承寄生物通用能力，并覆盖眼球专用激光视觉与链式结算。
/// </summary>
public class 神之眼_技能 : SkillBase
{
    public GameObject 神眼;
    public GameObject 眼球子弹预制体;

    /// <summary>
    /// Shown multiplier is the prefab's value plus growth per level above 1. Growth comes from 技能成长
    /// when positive, otherwise 10: prefab 50 at level 3 with no growth shows 70.
    /// </summary>
    public override void 生成主描述()
    {
        long 当前子弹倍率 = 0;
        if (眼球子弹预制体 != null)
        {
            子弹Base 子弹脚本 = 眼球子弹预制体.GetComponent<子弹Base>();
            if (子弹脚本 != null) 当前子弹倍率 = 子弹脚本.伤害倍率;
        }
        技能成长 等级数据 = GetComponent<技能成长>();
        if (等级数据 != null && 等级数据.伤害倍率 > 0 && 等级 > 1)
            当前子弹倍率 += 等级数据.伤害倍率 * (等级 - 1);
        else if (等级 > 1)
            当前子弹倍率 += 10 * (等级 - 1);
        主描述 = 严格本地化格式("技能_神之眼描述_神眷修正", "", 1, 当前子弹倍率);
    }

    public override System.Collections.IEnumerator 释放技能()
    {
        // Waits half a second, then stops if the spawn cap allows no more eyes.
        yield return 协程优化工具.等待(0.5f);
        if (寄生物.获取可生成数量(释放者 != null ? 释放者.gameObject : null, 释放者, this, 1) <= 0) yield break;
        // The eye is spawned through the pool as a child of the caster.
        GameObject 眼 = 子弹对象池辅助.创建子弹(神眼, 释放者.transform.position, Quaternion.identity, 释放者.transform);
        if (眼 == null) yield break;
        // Random angle from 0 to 140 degrees; cos × 0.05 puts local x between 0.05 and about
        // -0.038, with y fixed 0.5 above the caster.
        float 进攻方向角度 = Random.Range(0f, 140f);
        眼.transform.rotation = Quaternion.Euler(0, 0, 进攻方向角度);
        float 角度Rad = 进攻方向角度 * Mathf.Deg2Rad;
        float X = Mathf.Cos(角度Rad) * 0.05f;
        眼.transform.localPosition = new Vector3(X, 0.5f, 0);
        // The spawned eye must carry a 寄生物; its fields are all assigned before the staggered fire
        // timing is applied.
        寄生物 p = 眼.GetComponent<寄生物>();
        p.父技能 = this;
        p.主人 = 释放者;
        p.自动型 = true;
        p.专属子弹 = 眼球子弹预制体;
        p.技能等级 = 等级;
        p.每级伤害成长 = 10;
        if (p.子弹锚点 == null) p.子弹锚点 = 眼.transform;
        p.应用错开发射计时();
    }
}
