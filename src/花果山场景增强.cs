/*
 * Runs once on Start to add procedural decoration to direct children of the node named "0", chosen
 * by their sprite-name prefixes. Trees and shrubs get a swaying animation component, and some of
 * them also get a new material built from a custom shader with the inspector's glow, sparkle and
 * wind values. The animation manager's table is rebuilt only after every component is attached. A
 * separate pass adds warm-light components to lantern sprites. The shader lookup is cached
 * statically and shared by all instances.
 */
using UnityEngine;

/// <summary>
/// 花果山场景气质增强：只做两项“低风险、低性能”升级，
/// 不改美术资产，全部用程序增量叠加。
///
/// 1) 植物摇曳：给装饰类植物挂 场景装饰动画（自然摆动），
///    由 场景装饰动画管理器 统一重建装饰表。
/// 2) 石灯笼暖光：给名为 20_* 的石灯笼挂 石灯笼暖光。
/// </summary>
public class 花果山场景增强 : MonoBehaviour
{
    [Header("植物摇曳")]
    [Range(1f, 6f)] public float 树摆动幅度 = 3f;
    [Range(0.3f, 2f)] public float 树摆动速度 = 0.9f;
    [Range(1f, 4f)] public float 灌木摆动幅度 = 1.5f;
    [Range(0.5f, 2.5f)] public float 灌木摆动速度 = 1.3f;

    [Header("仙树shader·粉花树")]
    [ColorUsage(false)] public Color 粉花冠光色 = new Color(1f, 0.55f, 0.75f);
    [Range(0f, 1f)] public float 粉花冠光强度 = 0.3f;

    [Header("仙树shader·黄金树")]
    [ColorUsage(false)] public Color 金树冠光色 = new Color(1f, 0.8f, 0.35f);
    [Range(0f, 1f)] public float 金树冠光强度 = 0.28f;

    [Header("仙树shader·微光闪烁")]
    [Range(0f, 1f)] public float 微光强度 = 0.35f;
    [Range(0f, 3f)] public float 微光速度 = 0.8f;

    [Header("仙树shader·风感流动")]
    [Range(0f, 1f)] public float 风感强度 = 0.18f;
    [Range(0f, 2f)] public float 风感速度 = 0.35f;

    [Header("石灯笼暖光")]
    public bool 启用灯笼暖光 = true;
    [ColorUsage(false)] public Color 灯笼暖光色 = new Color(1f, 0.72f, 0.4f);
    [Range(0f, 1f)] public float 灯笼暖光强度 = 0.5f;
    [Range(0f, 3f)] public float 灯笼闪烁速度 = 1.5f;

    /// <summary>
    /// Static, so every instance shares one lookup. A failed lookup leaves it null, so the search
    /// and its warning repeat on the next call.
    /// </summary>
    private static Shader _仙树shader缓存;

    private void Start()
    {
        装饰植物();
        if (启用灯笼暖光)
            装饰石灯笼();
    }

    private static Shader 获取仙树shader()
    {
        if (_仙树shader缓存 == null)
        {
            _仙树shader缓存 = Shader.Find("Custom/FairyFlora");
            if (_仙树shader缓存 == null)
                Debug.LogWarning("[花果山] 未找到 Custom/FairyFlora，植物保持默认材质");
        }
        return _仙树shader缓存;
    }

    private void 装饰植物()
    {
        // 子节点 "0" 是全部场景图的父对象；统一挂管理器。
        Transform 场景子节点 = transform.Find("0");
        // Without a "0" child nothing is decorated, and no manager is added.
        if (场景子节点 == null) return;
        场景装饰动画管理器 管理器 = GetComponent<场景装饰动画管理器>();
        if (管理器 == null)
            管理器 = gameObject.AddComponent<场景装饰动画管理器>();
        Shader 仙树 = 获取仙树shader();
        // Only direct children are visited; sprites nested deeper are skipped.
        foreach (Transform 子 in 场景子节点)
        {
            SpriteRenderer 渲染 = 子.GetComponent<SpriteRenderer>();
            if (渲染 == null || 渲染.sprite == null) continue;
            string 名 = 渲染.sprite.name;

            // 树（17_* / 24_* / 23_*）与灌木（27_*）挂 场景装饰动画（自然摆动）。
            bool 是树 = 名.StartsWith("17_") || 名.StartsWith("24_") || 名.StartsWith("23_");
            bool 是灌木 = 名.StartsWith("27_");
            if (是树 || 是灌木)
            {
                场景装饰动画 摆 = 子.GetComponent<场景装饰动画>();
                if (摆 == null)
                    摆 = 子.gameObject.AddComponent<场景装饰动画>();
                摆.类型 = 场景装饰动画.动画类型.自然摆动;
                摆.摆动幅度 = 是树 ? 树摆动幅度 : 灌木摆动幅度;
                摆.摆动速度 = 是树 ? 树摆动速度 : 灌木摆动速度;
                摆.轴心在底部 = true;
                摆.轴心底部偏移 = 0f;
            }

            // 仙树shader作用于 17_* / 24_* / 27_*
            if (仙树 != null)
            {
                // The prefix set differs from the sway check: 23_ trees sway but keep their
                // material, while 27_ shrubs get both.
                bool 装仙树shader = 名.StartsWith("17_") || 名.StartsWith("24_") || 名.StartsWith("27_");
                if (装仙树shader)
                {
                    // A separate material is created for each matching sprite, so each one can be
                    // tuned on its own.
                    Material 材质 = new Material(仙树);
                    // 冠光：粉花树用粉色，其余用金色
                    bool 粉花 = 名.StartsWith("17_");
                    材质.SetColor("_CanopyColor", 粉花 ? 粉花冠光色 : 金树冠光色);
                    材质.SetFloat("_CanopyStrength", 粉花 ? 粉花冠光强度 : 金树冠光强度);
                    材质.SetFloat("_CanopyHeight", 粉花 ? 0.45f : 0.5f);
                    材质.SetFloat("_CanopySoft", 0.25f);
                    材质.SetFloat("_SparkleStrength", 微光强度);
                    材质.SetFloat("_SparkleSpeed", 微光速度);
                    材质.SetFloat("_SparkleScale", 14f);
                    材质.SetFloat("_SparkleDensity", 0.12f);
                    材质.SetFloat("_WindStrength", 风感强度);
                    材质.SetFloat("_WindSpeed", 风感速度);
                    // 灌木（27_*）减弱冠光与微光闪烁
                    if (名.StartsWith("27_"))
                    {
                        // Shrubs overwrite the values just set with scaled gold ones: 0.28 × 0.6 =
                        // 0.168 canopy strength and 0.35 × 0.5 = 0.175 sparkle.
                        材质.SetFloat("_CanopyStrength", 金树冠光强度 * 0.6f);
                        材质.SetFloat("_SparkleStrength", 微光强度 * 0.5f);
                    }
                    渲染.sharedMaterial = 材质;
                }
            }
        }

        // Called after the loop so the rebuilt table includes every animation component just added
        // or updated.
        管理器.重建装饰表();
    }

    private void 装饰石灯笼()
    {
        // 石灯笼顶部暖光由 石灯笼暖光 脚本在运行时生成。
        Transform 场景子节点 = transform.Find("0");
        if (场景子节点 == null) return;
        foreach (Transform 子 in 场景子节点)
        {
            SpriteRenderer 渲染 = 子.GetComponent<SpriteRenderer>();
            if (渲染 == null || 渲染.sprite == null) continue;
            // Components that already exist are reused and overwritten with the inspector values,
            // so repeated runs do not stack lights.
            if (!渲染.sprite.name.StartsWith("20_")) continue;
            石灯笼暖光 暖 = 子.GetComponent<石灯笼暖光>();
            if (暖 == null)
                暖 = 子.gameObject.AddComponent<石灯笼暖光>();
            暖.暖光色 = 灯笼暖光色;
            暖.强度 = 灯笼暖光强度;
            暖.闪烁速度 = 灯笼闪烁速度;
        }
    }
}
