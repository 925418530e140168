/*
 * Gives a bullet a particle-prefab appearance in place of its sprite renderers, and survives
 * object-pool reuse. OnEnable first sets sprite visibility from the global effects-blocked flag.
 * It then lazily instantiates the prefab under this transform, restarts its particles, and forces
 * sorting order and one shared runtime material onto every renderer. Loaded prefabs sit in a
 * static cache keyed by resource name and shared by all instances. OnDisable hides the instance
 * and re-enables the sprites, and OnDestroy destroys the instance and the runtime material.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 子弹视觉桥：读取 Resources/BOSS_VFX 下的粒子预制体作为子弹的动态外观。
/// 绑在子弹 prefab 上，复用现有 Sprite 流程。
/// </summary>
public class 粒子子弹视觉 : MonoBehaviour
{
    [Header("Resources/BOSS_VFX 下的资源名")]
    public string 资源名 = "DashYellow";

    [Header("局部偏移")]
    public Vector3 本地偏移 = Vector3.zero;

    [Header("局部缩放")]
    public Vector3 本地缩放 = Vector3.one * 0.16f;

    [Header("隐藏旧SpriteRenderer")]
    public bool 隐藏旧Sprite渲染器 = true;

    /// <summary>
    /// Shared across all components, so a given name is loaded from Resources once per run until
    /// the cache is cleared.
    /// </summary>
    private static readonly Dictionary<string, GameObject> 资源缓存 = new Dictionary<string, GameObject>();
    /// <summary>
    /// Created once per component and kept across pool cycles; later enables only reactivate it.
    /// </summary>
    private GameObject 特效实例;
    /// <summary>
    /// Created at most once per component and assigned to every renderer of its instance; it is
    /// owned and destroyed here.
    /// </summary>
    private Material _安全材质;

    /// <summary>
    /// 清除特效资源缓存
    /// </summary>
    public static void 清理资源缓存()
    {
        // After clearing, the next lookup for each name reloads through Resources.Load.
        资源缓存.Clear();
    }

    private void Awake()
    {
        // 立即同步 Sprite 显示状态，防止旧 Sprite 在下一帧才隐藏的单帧闪烁问题
        同步旧Sprite显示状态();
    }

    private void OnEnable()
    {
        // 每次 OnEnable 强制同步一次 Sprite 状态，覆盖新建与对象池复用两种情况
        同步旧Sprite显示状态();

        // 特效已屏蔽时，整条粒子 prefab 链路（资源加载/实例化/渲染层级）全部跳过
        if (设置UI.特效已屏蔽)
        {
            // 对象池复用时必须把之前已激活的粒子隐藏
            if (特效实例 != null)
                特效实例.SetActive(false);
            // Returning early leaves the instance uncreated, or hidden if it already exists, until
            // a later enable finds the flag off.
            return;
        }

        // 首次激活：从资源池获取主体特效并挂到自身节点
        确保特效存在();
        if (特效实例 != null)
        {
            特效实例.SetActive(true);
            // Restart happens before renderer setup each time, so a pooled bullet never shows
            // particles left from its previous life.
            重播粒子(特效实例);

            // 应用sorting layer和order - 确保特效不被地形遮挡
            应用渲染层级();
        }
    }

    private void OnDisable()
    {
        if (特效实例 != null)
        {
            特效实例.SetActive(false);
        }

        // 恢复旧的Sprite显示（如果之前隐藏了）
        if (隐藏旧Sprite渲染器)
        {
            // Re-enables every child sprite, including ones that were disabled before this
            // component hid them.
            显示所有SpriteRenderer();
        }
    }

    private void OnDestroy()
    {
        if (特效实例 != null)
        {
            Destroy(特效实例);
        }

        // 清理运行时创建的材质（防止泄漏）
        if (_安全材质 != null)
        {
            Destroy(_安全材质);
            _安全材质 = null;
        }
    }

    /// <summary>
    /// 隐藏所有子对象中的SpriteRenderer
    /// </summary>
    private void 隐藏所有SpriteRenderer()
    {
        // Passing true includes inactive children, so sprites under disabled nodes are also
        // hidden.
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = false;
        }
    }

    /// <summary>
    /// 显示所有子对象中的SpriteRenderer
    /// </summary>
    private void 显示所有SpriteRenderer()
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = true;
        }
    }

    /// <summary>
    /// 根据设置屏蔽状态，即时同步旧 Sprite 渲染器的显示状态。
    /// Awake/OnEnable 时读取当前屏蔽状态，选择性隐藏旧 Sprite。
    /// </summary>
    private void 同步旧Sprite显示状态()
    {
        // When the option is off, sprites are left exactly as the prefab set them.
        if (!隐藏旧Sprite渲染器) return;

        if (设置UI.特效已屏蔽)
        {
            // 屏蔽设置开启：不隐藏旧 Sprite，保留简单外观
            显示所有SpriteRenderer();
        }
        else
        {
            // 特效开启：隐藏旧 Sprite，显示粒子特效
            隐藏所有SpriteRenderer();
        }
    }

    private void 确保特效存在()
    {
        // The early return makes this idempotent; the prefab is instantiated only once per
        // component.
        if (特效实例 != null) return;

        // 特效已屏蔽时，完全跳过资源加载和实例化
        if (设置UI.特效已屏蔽) return;

        if (string.IsNullOrEmpty(资源名)) return;
        GameObject 预制体 = 获取资源预制体(资源名);
        if (预制体 == null) return;
        // Parenting to this transform makes the effect follow the bullet and get destroyed with
        // it.
        特效实例 = Instantiate(预制体, transform);
        应用本地变换();
        // 实例化后立即设置渲染层级
        应用渲染层级();
    }

    private void 应用本地变换()
    {
        if (特效实例 == null) return;
        Transform 子节点 = 特效实例.transform;
        子节点.localPosition = 本地偏移;
        子节点.localRotation = Quaternion.identity;
        子节点.localScale = 本地缩放;
    }

    /// <summary>
    /// 应用sorting layer和order设置，确保特效不被地形遮挡
    /// </summary>
    private void 应用渲染层级()
    {
        if (特效实例 == null) return;

        // The same order value is written to every renderer, so the effect's internal draw order
        // falls back on the renderer's own sorting.
        int 目标层级 = 层级.限制战斗特效层级(4);

        // 确保所有ParticleSystemRenderer组件都设置了正确的sorting属性
        Renderer[] renderers = 特效实例.GetComponentsInChildren<Renderer>(true);

        // 使用 Custom/Particles/PreMultAlpha shader，不用系统默认粒子材质避免遮挡问题
        Shader preMultAlphaShader = Shader.Find("Custom/Particles/PreMultAlpha");
        // The shader search falls through four names in order and keeps the first one found. If
        // none resolves, no material is created and only the sorting values change.
        if (preMultAlphaShader == null)
        {
            // 备选：尝试桌面宠物shader
            preMultAlphaShader = Shader.Find("Hidden/DesktopParticlesPreMultAlpha");
        }
        if (preMultAlphaShader == null)
        {
            // 最后备选：Built-in透明粒子shader
            preMultAlphaShader = Shader.Find("Particles/Alpha Blended");
        }
        if (preMultAlphaShader == null)
        {
            // 如果还是找不到，使用简单加色shader
            preMultAlphaShader = Shader.Find("Particles/Additive");
        }

        Material 安全材质 = _安全材质;
        if (安全材质 == null && preMultAlphaShader != null)
        {
            安全材质 = new Material(preMultAlphaShader);
            // The material color, render queue 3000 (the transparent queue) and disabled depth
            // writing are set once, when the material is first built.
            安全材质.color = new Color(1f, 0.8f, 0.5f, 0.8f); // 稍微透明
            安全材质.renderQueue = 3000;  // 明确设置渲染队列
            安全材质.SetInt("_ZWrite", 0);  // 关闭深度写入
            _安全材质 = 安全材质;
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] == null) continue;

            renderers[i].sortingLayerName = "Default";
            renderers[i].sortingOrder = 目标层级;

            // 关键：强制覆盖为安全材质，防止原Shader导致遮挡问题
            ParticleSystemRenderer psRenderer = renderers[i] as ParticleSystemRenderer;
            if (psRenderer != null)
            {
                if (安全材质 != null)
                {
                    // A null material array counts as one slot. A renderer with two slots receives
                    // a two-element array, both entries holding the shared material.
                    int materialSlots = psRenderer.sharedMaterials != null ? psRenderer.sharedMaterials.Length : 1;
                    if (materialSlots <= 1)
                    {
                        psRenderer.sharedMaterial = 安全材质;
                    }
                    else
                    {
                        Material[] 安全材质数组 = new Material[materialSlots];
                        for (int j = 0; j < materialSlots; j++)
                        {
                            安全材质数组[j] = 安全材质;
                        }
                        psRenderer.sharedMaterials = 安全材质数组;
                    }
                }
            }
            else if (安全材质 != null)
            {
                // Non-particle renderers such as trail or line renderers get the single shared
                // material.
                renderers[i].sharedMaterial = 安全材质;
            }
        }
    }

    private static GameObject 获取资源预制体(string 名称)
    {
        if (资源缓存.TryGetValue(名称, out GameObject 缓存))
        {
            // A cached entry that Unity reports as destroyed falls through, is reloaded and
            // overwrites the stale key.
            if (缓存 != null) return 缓存;
        }

        GameObject 加载 = Resources.Load<GameObject>("BOSS_VFX/" + 名称);
        if (加载 == null)
        {
            Debug.LogWarning("[粒子子弹视觉] 未找到资源 BOSS_VFX/" + 名称);
            return null;
        }

        // Failed loads are not cached, so a missing name logs its warning again on every lookup.
        资源缓存[名称] = 加载;
        return 加载;
    }

    private static void 重播粒子(GameObject 根)
    {
        // 特效被屏蔽时直接跳过
        if (设置UI.特效已屏蔽)
        {
            根.SetActive(false);
            return;
        }

        ParticleSystem[] 粒子组 = 根.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < 粒子组.Length; i++)
        {
            // Clear(true) then Play(true) affects each system and its children; clearing first
            // drops leftover particles before the restart.
            粒子组[i].Clear(true);
            粒子组[i].Play(true);
        }
    }
}
