/*
 * Spawns, places and animates boss and legendary effect prefabs loaded from Resources under
 * BOSS_VFX/, and deals no damage. 播放 and 附着播放 are the entry points. Each first claims a slot from
 * a shared per-frame and live-count budget, then scales size and lifetime by an intensity factor
 * built from quality level, game speed and recent slow frames. Effects outside a fixed name set
 * are flattened for 2D and, outside lightweight mode, get looping DOTween styles and a delayed
 * companion effect; names in the set only have their renderers pushed to the back. The budget
 * counters are static state shared by every caller, and the bottom section builds cached
 * procedural sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using static 控件;

/// <summary>
/// BOSS/传奇特效辅助工具。
/// 不负责伤害结算，只负责实例化、摆放并驱动特效预制体。
/// 资源统一通过 Resources.Load 从 BOSS_VFX/ 目录拉取。
/// </summary>
public static class BOSS_VFX辅助
{
    /// <summary>
    /// Upper bound for any particle size. Start-size curves and the scale given to 创建2D粒子 are
    /// clamped into 0..0.16.
    /// </summary>
    public const float 单粒子最大尺寸 = 0.16f;

    /// <summary>
    /// Companion prefabs keyed by resource name without the BOSS_VFX/ prefix. Only 获取传奇特效预制体 fills
    /// it, and 清理传奇特效缓存 empties it.
    /// </summary>
    private static readonly Dictionary<string, GameObject> _传奇特效缓存 = new Dictionary<string, GameObject>();
    /// <summary>
    /// Low-queue material copies keyed by the source material's instance ID, so all renderers
    /// sharing a source also share one copy.
    /// </summary>
    private static readonly Dictionary<int, Material> _幻化低队列材质 = new Dictionary<int, Material>();
    private const string 资源根路径 = "BOSS_VFX/";
    /// <summary>
    /// Base number of effects allowed per frame and alive at once; 尝试占用共享特效预算 scales both by the
    /// intensity factor.
    /// </summary>
    private const int 共享每帧创建上限 = 10;
    private const int 共享存活上限 = 70;
    /// <summary>
    /// Unscaled frame time above about 23.8 ms counts as a light slow frame, and above about 33.3
    /// ms as a heavy one.
    /// </summary>
    private const float 轻度慢帧阈值 = 1f / 42f;
    private const float 重度慢帧阈值 = 1f / 30f;
    /// <summary>
    /// Number of frames the slow-frame penalty lasts after a light slow frame. A heavy slow frame
    /// sets twice this.
    /// </summary>
    private const int 慢帧降级持续帧 = 90;
    /// <summary>
    /// Frame number the counters below were last refreshed for. -1 forces a refresh on the first
    /// call.
    /// </summary>
    private static int _共享预算帧号 = -1;
    private static int _共享预算本帧创建数 = 0;
    private static int _共享预算当前存活数 = 0;
    private static int _慢帧降级剩余帧 = 0;
    /// <summary>
    /// Effects matched by name (with "(Clone)" stripped) skip 2D fitting, styling and companions,
    /// and only get their renderers moved behind everything else.
    /// </summary>
    private static readonly HashSet<string> _幻化特效名称集 = new HashSet<string>
    {
        "FukaLaunch",
        "FukaOrb",
        "EnergyNovaGreen",
        "ShadowNova",
        "HolyNova"
    };

    /// <summary>
    /// 清空传奇特效资源缓存，下次使用时重新加载预制体。
    /// </summary>
    public static void 清理传奇特效缓存()
    {
        // Only drops companion prefabs. Fields filled by 自动绑定 and the cached low-queue materials
        // stay as they are.
        _传奇特效缓存.Clear();
    }

    /// <summary>
    /// Runs at Unity's SubsystemRegistration stage, so budget counts and the slow-frame penalty
    /// from a previous play session do not carry into the next one when statics survive.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void 重置共享特效运行时状态()
    {
        _共享预算帧号 = -1;
        _共享预算本帧创建数 = 0;
        _共享预算当前存活数 = 0;
        _慢帧降级剩余帧 = 0;
    }

    /// <summary>
    /// 自动绑定资源：字段已有值时直接返回，否则从 Resources 加载。
    /// 用法：自动绑定(ref _预制体, "资源名称")
    /// </summary>
    public static GameObject 自动绑定(ref GameObject 字段, string 资源名)
    {
        // The caller's field is the cache: once it is set, Resources is never queried again for
        // it.
        if (字段 != null) return 字段;
        字段 = Resources.Load<GameObject>(资源根路径 + 资源名);
        // On a missing resource the field stays null, so every later call tries the load again and
        // logs another warning.
        if (字段 == null)
            Debug.LogWarning($"[BOSS_VFX] 未找到资源: BOSS_VFX/{资源名}");
        return 字段;
    }

    /// <summary>
    /// 实例化特效预制体，放到 子弹层 下，存活时间到后自动销毁。
    /// </summary>
    /// <param name="预制体">通过 自动绑定 拿到的资源</param>
    /// <param name="世界位置">生成的世界坐标</param>
    /// <param name="缩放">整体缩放，默认 0.2f</param>
    /// <param name="存活时间">自动销毁延迟（秒），默认 2.5f</param>
    public static GameObject 播放(GameObject 预制体, Vector3 世界位置,
        float 缩放 = 0.20f, float 存活时间 = 2.5f)
    {
        if (预制体 == null) return null;
        // When the budget is exhausted nothing is spawned and null is returned. Callers must
        // handle null both here and for a null prefab.
        if (!尝试占用共享特效预算()) return null;

        float 强度系数 = 获取共享特效强度系数();
        // Example: 缩放 0.2 with factor 0.75 gives Lerp = 0.78 + 0.22 × 0.75 = 0.945, so the scale
        // is 0.189. The result is never below 0.05.
        float 实际缩放 = Mathf.Max(0.05f, 缩放 * Mathf.Lerp(0.78f, 1f, 强度系数));
        // Example: 2.5 s with factor 0.75 gives 2.5 × 0.93 = 2.325 s. The lifetime is never below
        // 0.35 s.
        float 实际存活时间 = Mathf.Max(0.35f, 存活时间 * Mathf.Lerp(0.72f, 1f, 强度系数));

        // Without a 层级 instance the effect is spawned at scene root.
        Transform 父层 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        var fx = UnityEngine.Object.Instantiate(预制体, 世界位置, Quaternion.identity, 父层);
        // The recycler component is added right after spawning, before any step that could return
        // early.
        绑定共享预算回收器(fx);
        特效屏蔽工具.标记为特效根(fx);
        fx.transform.position = 世界位置;
        fx.transform.localScale = Vector3.one * 实际缩放;
        // The name lookup uses the prefab's name, not the instance's, so the "(Clone)" suffix does
        // not matter here.
        bool 是预制特效 = _幻化特效名称集.Contains(获取特效名(预制体.name));
        if (!是预制特效)
        {
            强制2D适配(fx, 强度系数);
            if (!是否共享特效轻量模式())
            {
                配置传奇特效样式(fx);
            }
        }
        else
        {
            修正粒子渲染层(fx);
        }
        // The companion layer is only for non-set effects in full-intensity mode. The mode is read
        // again here, after the style step.
        if (!是预制特效 && !是否共享特效轻量模式())
        {
            尝试播放传奇伴生层(fx, 世界位置, 父层, 实际缩放, 实际存活时间, false, 强度系数);
        }
        禁用特效音效(fx);
        // A 粒子特效自动销毁 already on the prefab is kept with its own settings; otherwise one is added
        // with pooling off.
        if (fx.GetComponent<粒子特效自动销毁>() == null)
        {
            var 自动销毁 = fx.AddComponent<粒子特效自动销毁>();
            自动销毁.使用对象池 = false;
            自动销毁.额外延迟 = 0.20f;
        }
        // Timed destroy one second past the lifetime, whatever the added component does. Example:
        // 2.325 s is destroyed at 3.325 s.
        UnityEngine.Object.Destroy(fx, 实际存活时间 + 1f);
        return fx;
    }

    /// <summary>
    /// 将特效 附着在某个 Transform 上（跟随该对象）。
    /// </summary>
    public static GameObject 附着播放(GameObject 预制体, Transform 目标,
        float 缩放 = 0.20f, float 存活时间 = 30f)
    {
        if (预制体 == null || 目标 == null) return null;
        // Same budget gate as 播放. The default lifetime is longer here (30 s), and the lower bound
        // is 0.45 s instead of 0.35 s.
        if (!尝试占用共享特效预算()) return null;

        float 强度系数 = 获取共享特效强度系数();
        float 实际缩放 = Mathf.Max(0.05f, 缩放 * Mathf.Lerp(0.78f, 1f, 强度系数));
        float 实际存活时间 = Mathf.Max(0.45f, 存活时间 * Mathf.Lerp(0.75f, 1f, 强度系数));

        // Parented to the target and zeroed locally, so the effect follows the target's movement.
        var fx = UnityEngine.Object.Instantiate(预制体, 目标.position, Quaternion.identity, 目标);
        绑定共享预算回收器(fx);
        特效屏蔽工具.标记为特效根(fx);
        fx.transform.localPosition = Vector3.zero;
        if (!_幻化特效名称集.Contains(获取特效名(预制体.name)))
        {
            // Only non-set effects get a base world scale through the follower component. Set
            // effects keep the prefab's own local scale under the target.
            应用忽略父级缩放(fx.transform, Vector3.one * 实际缩放);
            强制2D适配(fx, 强度系数);
            if (!是否共享特效轻量模式())
            {
                配置传奇特效样式(fx);
            }
            if (!是否共享特效轻量模式())
            {
                // Passes the target as parent with 附着 = true, so the companion also spawns under
                // the target at local zero.
                尝试播放传奇伴生层(fx, 目标.position, 目标, 实际缩放, 实际存活时间, true, 强度系数);
            }
        }
        else
        {
            修正粒子渲染层(fx);
        }
        禁用特效音效(fx);
        if (fx.GetComponent<粒子特效自动销毁>() == null)
        {
            var 自动销毁 = fx.AddComponent<粒子特效自动销毁>();
            自动销毁.使用对象池 = false;
            自动销毁.额外延迟 = 0.30f;
        }
        UnityEngine.Object.Destroy(fx, 实际存活时间 + 1f);
        return fx;
    }

    /// <summary>
    /// Adds the follower component at most once, then resets it to the given base world scale with
    /// a unit multiplier. Returns null for a null target.
    /// </summary>
    public static 忽略父级缩放跟随器 应用忽略父级缩放(Transform 目标, Vector3 基础世界缩放)
    {
        if (目标 == null)
        {
            return null;
        }

        var 跟随器 = 目标.GetComponent<忽略父级缩放跟随器>();
        if (跟随器 == null)
        {
            跟随器 = 目标.gameObject.AddComponent<忽略父级缩放跟随器>();
        }

        跟随器.设置基础世界缩放(基础世界缩放);
        跟随器.设置缩放倍率(Vector3.one);
        return 跟随器;
    }

    private static float 钳制单粒子尺寸(float 尺寸)
    {
        return Mathf.Clamp(尺寸, 0f, 单粒子最大尺寸);
    }

    /// <summary>
    /// Clamps every constant field and the curve multiplier into 0..0.16, so a start size of 0.5
    /// becomes 0.16 whatever mode the curve uses.
    /// </summary>
    private static ParticleSystem.MinMaxCurve 钳制粒子尺寸曲线(ParticleSystem.MinMaxCurve 曲线)
    {
        曲线.constant = 钳制单粒子尺寸(曲线.constant);
        曲线.constantMin = 钳制单粒子尺寸(曲线.constantMin);
        曲线.constantMax = 钳制单粒子尺寸(曲线.constantMax);
        曲线.curveMultiplier = 钳制单粒子尺寸(曲线.curveMultiplier);
        return 曲线;
    }

    /// <summary>
    /// 强制将 fx 下所有 ParticleSystem 的旋转归零，
    /// 抵消 3D ParticleSystem 自带的 rotation 值导致的场景级旋转问题。
    /// </summary>
    public static void 强制2D适配(GameObject fx, float 强度系数 = 1f)
    {
        if (fx == null) return;
        // Beyond zeroing rotation, this also caps particle count, speed, lifetime and size by
        // intensity, zeroes Z velocity, mutes audio and flattens billboard modes.
        fx.transform.localRotation = Quaternion.identity;

        // The factor is clamped to at least 0.35. At 0.35 the caps are 54 particles, speed 1.785
        // and lifetime 1.345; at 1 they are 80, 2.5 and 1.8.
        float 上限系数 = Mathf.Clamp(强度系数, 0.35f, 1f);
        int 最大粒子上限 = Mathf.Clamp(Mathf.RoundToInt(80f * Mathf.Lerp(0.5f, 1f, 上限系数)), 24, 80);
        float 速度上限 = Mathf.Lerp(1.4f, 2.5f, 上限系数);
        float 寿命上限 = Mathf.Lerp(1.1f, 1.8f, 上限系数);

        foreach (var ps in fx.GetComponentsInChildren<ParticleSystem>(includeInactive: true))
        {
            var tf = ps.transform;
            var euler = tf.localEulerAngles;
            float rx = euler.x;
            // localEulerAngles.x is in 0..360, so it is mapped to -180..180. A child tilted about
            // -90° (raw 270°) around X gets X reset to 0.
            if (rx > 180f) rx -= 360f;
            if (Mathf.Abs(rx + 90f) < 5f || Mathf.Abs(rx - 270f) < 5f)
                tf.localEulerAngles = new Vector3(0f, euler.y, euler.z);

            ParticleSystem.MainModule main = ps.main;

            if (main.maxParticles > 最大粒子上限)
            {
                main.maxParticles = 最大粒子上限;
            }

            main.startSize = 钳制粒子尺寸曲线(main.startSize);

            // Only streams whose top speed is over the cap are replaced, with a two-constant
            // range; the lower bound is pulled to at most 0.5.
            if (main.startSpeed.constantMax > 速度上限)
            {
                main.startSpeed = new ParticleSystem.MinMaxCurve(
                    Mathf.Min(main.startSpeed.constantMin, 0.5f),
                    Mathf.Min(main.startSpeed.constantMax, 速度上限));
            }

            // Same rule for lifetime, with the lower bound pulled to at most 0.6 s.
            if (main.startLifetime.constantMax > 寿命上限)
            {
                main.startLifetime = new ParticleSystem.MinMaxCurve(
                    Mathf.Min(main.startLifetime.constantMin, 0.6f),
                    Mathf.Min(main.startLifetime.constantMax, 寿命上限));
            }

            var velModule = ps.velocityOverLifetime;
            // Z velocity is zeroed only when the module is enabled, which keeps particles in the
            // 2D plane.
            if (velModule.enabled)
                velModule.z = new ParticleSystem.MinMaxCurve(0f);

            var audioSource = ps.GetComponent<AudioSource>();
            if (audioSource != null)
            {
                audioSource.enabled = false;
                audioSource.Stop();
            }

            var psr = ps.GetComponent<ParticleSystemRenderer>();
            if (psr != null)
            {
                if (psr.renderMode == ParticleSystemRenderMode.HorizontalBillboard ||
                    psr.renderMode == ParticleSystemRenderMode.VerticalBillboard)
                    psr.renderMode = ParticleSystemRenderMode.Billboard;
            }
        }
    }

    /// <summary>
    /// Disables and stops every AudioSource in the hierarchy, inactive ones included.
    /// </summary>
    private static void 禁用特效音效(GameObject fx)
    {
        if (fx == null) return;

        var sources = fx.GetComponentsInChildren<AudioSource>(includeInactive: true);
        foreach (var source in sources)
        {
            if (source == null) continue;
            source.enabled = false;
            source.Stop();
        }
    }

    /// <summary>
    /// 按特效名称为传奇特效挂上对应的缩放、旋转、漂浮与淡入淡出动画。
    /// </summary>
    private static void 配置传奇特效样式(GameObject fx)
    {
        if (fx == null) return;

        // The instance name is used here, so "(Clone)" is stripped. Names with no case get no
        // animation.
        string 名称 = fx.name;
        int cloneIndex = 名称.IndexOf("(Clone)");
        if (cloneIndex >= 0) 名称 = 名称.Substring(0, cloneIndex).Trim();

        switch (名称)
        {
            case "LegendarySpiderBloom":
                配置毒蛛样式(fx.transform);
                break;
            case "LegendarySurgeryPulse":
                配置手术样式(fx.transform);
                break;
            case "LegendaryBloodDebtSigil":
                配置血债样式(fx.transform);
                break;
            case "LegendaryVoidSoulRift":
                配置虚空样式(fx.transform);
                break;
            case "LegendarySealArray":
                配置封印样式(fx.transform);
                break;
            case "LegendaryNightmareBloom":
                配置梦魇样式(fx.transform);
                break;
            case "LegendarySpiderVenomHalo":
                配置毒环样式(fx.transform);
                break;
            case "LegendarySurgeryCross":
                配置十字样式(fx.transform);
                break;
            case "LegendaryBloodMoonHalo":
                配置血月样式(fx.transform);
                break;
            case "LegendaryVoidShardWheel":
                配置碎轮样式(fx.transform);
                break;
            case "LegendarySealOrbit":
                配置符环样式(fx.transform);
                break;
            case "LegendaryNightmareField":
                配置梦魇领域样式(fx.transform);
                break;
        }
    }

    private static void 尝试播放传奇伴生层(GameObject 主特效, Vector3 世界位置, Transform 父层, float 缩放, float 存活时间, bool 附着, float 强度系数)
    {
        if (主特效 == null) return;

        string 名称 = 获取特效名(主特效.name);
        string 伴生资源名 = null;
        // Default companion scale is 1.28× the main scale and the default delay is 0.06 s. Each
        // case overrides the scale. Example: SpiderBloom at 0.2 gives 0.2 × 1.45 = 0.29 after 0.04
        // s.
        float 伴生缩放 = Mathf.Max(0.05f, 缩放) * 1.28f;
        float 触发延迟 = 0.06f;

        switch (名称)
        {
            case "LegendarySpiderBloom":
                伴生资源名 = "LegendarySpiderVenomHalo";
                伴生缩放 = Mathf.Max(0.05f, 缩放) * 1.45f;
                触发延迟 = 0.04f;
                break;
            case "LegendarySurgeryPulse":
                伴生资源名 = "LegendarySurgeryCross";
                伴生缩放 = Mathf.Max(0.05f, 缩放) * 1.15f;
                break;
            case "LegendaryBloodDebtSigil":
                伴生资源名 = "LegendaryBloodMoonHalo";
                伴生缩放 = Mathf.Max(0.05f, 缩放) * 1.40f;
                break;
            case "LegendaryVoidSoulRift":
                伴生资源名 = "LegendaryVoidShardWheel";
                伴生缩放 = Mathf.Max(0.05f, 缩放) * 1.50f;
                break;
            case "LegendarySealArray":
                伴生资源名 = "LegendarySealOrbit";
                伴生缩放 = Mathf.Max(0.05f, 缩放) * 1.35f;
                break;
            case "LegendaryNightmareBloom":
                伴生资源名 = "LegendaryNightmareField";
                伴生缩放 = Mathf.Max(0.05f, 缩放) * 1.65f;
                触发延迟 = 0.10f;
                break;
        }

        // Companions themselves and any other name have no case, so companions never spawn further
        // companions.
        if (string.IsNullOrEmpty(伴生资源名)) return;

        var 伴生预制体 = 获取传奇特效预制体(伴生资源名);
        if (伴生预制体 == null) return;

        // Runs on scaled time and is linked to the main effect, so the sequence dies with it. The
        // callback still checks for null.
        var 序列 = DOTween.Sequence()
            .SetUpdate(false)
            .SetLink(主特效);
        序列.AppendInterval(触发延迟);
        序列.AppendCallback(() =>
        {
            if (主特效 == null) return;
            // The companion takes its own budget slot at spawn time, so it can be dropped even
            // though the main effect spawned.
            if (!尝试占用共享特效预算()) return;

            GameObject 伴生实例;
            if (附着 && 父层 != null)
            {
                伴生实例 = UnityEngine.Object.Instantiate(伴生预制体, 父层.position, Quaternion.identity, 父层);
                伴生实例.transform.localPosition = Vector3.zero;
            }
            else
            {
                伴生实例 = UnityEngine.Object.Instantiate(伴生预制体, 世界位置, Quaternion.identity, 父层);
                伴生实例.transform.position = 世界位置;
            }

            绑定共享预算回收器(伴生实例);
            伴生实例.transform.localScale = Vector3.one * 伴生缩放;
            强制2D适配(伴生实例, 强度系数);
            if (!是否共享特效轻量模式())
            {
                配置传奇特效样式(伴生实例);
            }
            // Sprite alpha is multiplied by 0.92, making the companion slightly dimmer than its
            // prefab.
            foreach (var renderer in 伴生实例.GetComponentsInChildren<SpriteRenderer>(true))
            {
                renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, renderer.color.a * 0.92f);
            }

            // Lives 92% of the main lifetime, but at least 0.35 s. Example: 2.325 s gives about
            // 2.139 s.
            UnityEngine.Object.Destroy(伴生实例, Mathf.Max(0.35f, 存活时间 * 0.92f));
        });
    }

    private static void 绑定共享预算回收器(GameObject fx)
    {
        if (fx == null) return;
        // Adds the recycler at most once per object, so one spawn holds one recycler.
        if (fx.GetComponent<共享特效预算回收器>() == null)
        {
            fx.AddComponent<共享特效预算回收器>();
        }
    }

    private static void 更新共享预算帧状态()
    {
        int 当前帧 = Time.frameCount;
        // The per-frame count resets and slow-frame tracking runs at most once per frame, however
        // many effects ask.
        if (_共享预算帧号 == 当前帧) return;

        _共享预算帧号 = 当前帧;
        _共享预算本帧创建数 = 0;

        float 真实帧间隔 = Time.unscaledDeltaTime;
        // A slow frame raises the penalty but never shortens it, and skips the countdown. Example:
        // one 40 ms frame leaves 180 frames of penalty, which then fall by one per fast frame.
        if (真实帧间隔 > 重度慢帧阈值)
        {
            _慢帧降级剩余帧 = Mathf.Max(_慢帧降级剩余帧, 慢帧降级持续帧 * 2);
            return;
        }
        if (真实帧间隔 > 轻度慢帧阈值)
        {
            _慢帧降级剩余帧 = Mathf.Max(_慢帧降级剩余帧, 慢帧降级持续帧);
            return;
        }

        if (_慢帧降级剩余帧 > 0)
            _慢帧降级剩余帧--;
    }

    private static float 计算共享特效强度系数()
    {
        float 画质系数;
        int 画质等级 = QualitySettings.GetQualityLevel();
        // Quality level 0 or below gives 0.55, level 1 gives 0.75, and higher levels give 1.
        if (画质等级 <= 0)
        {
            画质系数 = 0.55f;
        }
        else if (画质等级 == 1)
        {
            画质系数 = 0.75f;
        }
        else
        {
            画质系数 = 1f;
        }

        // Speed multiplier 3 or more scales by 0.55 and 2 by 0.75. Active slow-frame penalty
        // scales by 0.72. Example: quality 0 at speed 3 under penalty gives 0.218, clamped up to
        // 0.35.
        int 当前倍率 = 游戏速度控制.当前倍率;
        if (当前倍率 >= 3)
        {
            画质系数 *= 0.55f;
        }
        else if (当前倍率 == 2)
        {
            画质系数 *= 0.75f;
        }

        if (_慢帧降级剩余帧 > 0)
        {
            画质系数 *= 0.72f;
        }

        return Mathf.Clamp(画质系数, 0.35f, 1f);
    }

    /// <summary>
    /// Public read that also refreshes the frame state. 尝试占用共享特效预算 refreshes once and then calls
    /// the pure calculation.
    /// </summary>
    public static float 获取共享特效强度系数()
    {
        更新共享预算帧状态();
        return 计算共享特效强度系数();
    }

    public static bool 是否共享特效轻量模式()
    {
        // Below 0.8 counts as lightweight. Quality level 1 always is, and a level-2 game at speed
        // 2 (0.75) is too.
        return 获取共享特效强度系数() < 0.8f;
    }

    public static bool 尝试占用共享特效预算(int 权重 = 1)
    {
        权重 = Mathf.Max(1, 权重);
        更新共享预算帧状态();

        float 强度系数 = 计算共享特效强度系数();
        // Example: factor 0.72 allows round(7.2) = 7 creations per frame and round(50.4) = 50
        // alive. The bounds are at least 1 per frame and at least 8 alive.
        int 当前每帧上限 = Mathf.Max(1, Mathf.RoundToInt(共享每帧创建上限 * 强度系数));
        int 当前存活上限 = Mathf.Max(8, Mathf.RoundToInt(共享存活上限 * 强度系数));

        // If either check fails, neither counter changes.
        if (_共享预算本帧创建数 + 权重 > 当前每帧上限) return false;
        if (_共享预算当前存活数 + 权重 > 当前存活上限) return false;

        _共享预算本帧创建数 += 权重;
        _共享预算当前存活数 += 权重;
        return true;
    }

    /// <summary>
    /// Only the live count goes down, and it is floored at 0. The per-frame count is only cleared
    /// by the next frame's refresh.
    /// </summary>
    public static void 回收共享特效预算(int 权重 = 1)
    {
        权重 = Mathf.Max(1, 权重);
        _共享预算当前存活数 = Mathf.Max(0, _共享预算当前存活数 - 权重);
    }

    private static string 获取特效名(string 名称)
    {
        // Strips "(Clone)" and anything after it, so "FukaOrb(Clone)" becomes "FukaOrb". Null or
        // empty input gives an empty string.
        if (string.IsNullOrEmpty(名称)) return string.Empty;
        int cloneIndex = 名称.IndexOf("(Clone)");
        return cloneIndex < 0 ? 名称 : 名称.Substring(0, cloneIndex).Trim();
    }

    /// <summary>
    /// A subset of 强制2D适配: the same X-tilt reset, size clamp and Z-velocity zeroing, with no
    /// intensity caps and no audio or render-mode changes.
    /// </summary>
    private static void 修正粒子旋转(GameObject fx)
    {
        if (fx == null) return;
        fx.transform.localRotation = Quaternion.identity;
        foreach (var ps in fx.GetComponentsInChildren<ParticleSystem>(true))
        {
            var tf = ps.transform;
            var euler = tf.localEulerAngles;
            float rx = euler.x;
            if (rx > 180f) rx -= 360f;
            if (Mathf.Abs(rx + 90f) < 5f || Mathf.Abs(rx - 270f) < 5f)
                tf.localEulerAngles = new Vector3(0f, euler.y, euler.z);

            var main = ps.main;
            main.startSize = 钳制粒子尺寸曲线(main.startSize);
            var velModule = ps.velocityOverLifetime;
            if (velModule.enabled)
                velModule.z = new ParticleSystem.MinMaxCurve(0f);
        }
    }

    private static void 修正粒子渲染层(GameObject fx)
    {
        if (fx == null) return;

        foreach (var renderer in fx.GetComponentsInChildren<ParticleSystemRenderer>(true))
        {
            if (renderer.renderMode == ParticleSystemRenderMode.HorizontalBillboard ||
                renderer.renderMode == ParticleSystemRenderMode.VerticalBillboard)
            {
                renderer.renderMode = ParticleSystemRenderMode.Billboard;
            }

            // Particle renderers are moved to the Default sorting layer at order -999. Sprite
            // renderers below only get the order.
            renderer.sortingLayerName = "Default";
            renderer.sortingOrder = -999;

            // Assigns a shared, cached copy rather than editing the source material, so other
            // users of the source are unaffected.
            var lowQueueMaterial = 获取幻化低队列材质(renderer.sharedMaterial);
            if (lowQueueMaterial != null)
            {
                renderer.sharedMaterial = lowQueueMaterial;
            }
        }

        foreach (var renderer in fx.GetComponentsInChildren<SpriteRenderer>(true))
        {
            renderer.sortingOrder = -999;

            var lowQueueMaterial = 获取幻化低队列材质(renderer.sharedMaterial);
            if (lowQueueMaterial != null)
            {
                renderer.sharedMaterial = lowQueueMaterial;
            }
        }
    }

    private static Material 获取幻化低队列材质(Material 源)
    {
        if (源 == null) return null;

        int instanceId = 源.GetInstanceID();
        if (_幻化低队列材质.TryGetValue(instanceId, out Material 缓存) && 缓存 != null)
        {
            return 缓存;
        }

        var 材质 = new Material(源);
        // 1000 is Unity's Background queue value, so these materials draw before regular geometry.
        材质.renderQueue = 1000;
        _幻化低队列材质[instanceId] = 材质;
        return 材质;
    }

    private static GameObject 获取传奇特效预制体(string 资源名)
    {
        if (string.IsNullOrEmpty(资源名)) return null;
        // Unity's null check also treats a destroyed cached prefab as missing, so it gets
        // reloaded.
        if (_传奇特效缓存.TryGetValue(资源名, out var 缓存) && 缓存 != null)
        {
            return 缓存;
        }

        var 预制体 = Resources.Load<GameObject>(资源根路径 + 资源名);
        if (预制体 != null)
        {
            _传奇特效缓存[资源名] = 预制体;
        }
        return 预制体;
    }

    private static void 配置毒蛛样式(Transform 根)
    {
        // Child lookups use direct children named Outer, Core, AccentA and AccentB. A missing
        // child is skipped, because every tween helper returns on null.
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");
        var 子环B = 根.Find("AccentB");

        缩放脉冲(外环, 0.78f, 1.18f, 0.48f);
        缩放脉冲(核心, 0.60f, 1.32f, 0.32f);
        旋转循环(子环A, 300f, 0.95f);
        旋转循环(子环B, -280f, 1.05f);

        淡入淡出(获取渲染(外环), 0.22f, 0.45f);
        淡入淡出(获取渲染(核心), 0.50f, 0.28f);
    }

    private static void 配置手术样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");
        var 子环B = 根.Find("AccentB");

        缩放脉冲(外环, 0.82f, 1.12f, 0.38f);
        缩放脉冲(核心, 0.52f, 1.42f, 0.24f);
        旋转循环(子环A, 180f, 0.8f);
        旋转循环(子环B, -180f, 0.8f);

        淡入淡出(获取渲染(核心), 0.45f, 0.22f);
    }

    private static void 配置血债样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");
        var 子环B = 根.Find("AccentB");

        缩放脉冲(外环, 0.72f, 1.15f, 0.55f);
        缩放脉冲(核心, 0.58f, 1.26f, 0.30f);
        旋转循环(子环A, 140f, 1.2f);
        旋转循环(子环B, -140f, 1.2f);

        淡入淡出(获取渲染(外环), 0.18f, 0.52f);
        淡入淡出(获取渲染(核心), 0.55f, 0.34f);
    }

    private static void 配置虚空样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");
        var 子环B = 根.Find("AccentB");

        缩放脉冲(外环, 0.75f, 1.10f, 0.50f);
        缩放脉冲(核心, 0.65f, 1.28f, 0.36f);
        // Outer both pulses in scale and spins, as two independent tweens on the same node.
        旋转循环(外环, 360f, 1.8f);
        旋转循环(子环A, 220f, 0.95f);
        旋转循环(子环B, -220f, 0.95f);

        淡入淡出(获取渲染(核心), 0.45f, 0.28f);
    }

    private static void 配置封印样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");
        var 子环B = 根.Find("AccentB");

        缩放脉冲(外环, 0.80f, 1.08f, 0.44f);
        缩放脉冲(核心, 0.58f, 1.18f, 0.32f);
        // Outer and Core both spin here in opposite directions on top of their pulses; AccentA and
        // AccentB counter-rotate.
        旋转循环(外环, 220f, 1.6f);
        旋转循环(核心, -280f, 0.95f);
        旋转循环(子环A, 120f, 0.8f);
        旋转循环(子环B, -120f, 0.8f);
    }

    private static void 配置梦魇样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");
        var 子环B = 根.Find("AccentB");

        缩放脉冲(外环, 0.72f, 1.12f, 0.62f);
        缩放脉冲(核心, 0.60f, 1.24f, 0.40f);
        // The two accents drift in opposite directions (+0.08 and -0.06 local Y) with slightly
        // different periods.
        上下漂浮(子环A, 0.08f, 0.55f);
        上下漂浮(子环B, -0.06f, 0.6f);

        淡入淡出(获取渲染(外环), 0.18f, 0.6f);
    }

    private static void 配置毒环样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");

        旋转循环(外环, 180f, 1.4f);
        // Rotation and scale tweens on Outer run in parallel, because they drive different
        // properties.
        缩放脉冲(外环, 0.88f, 1.10f, 0.7f);
        旋转循环(核心, -220f, 1.1f);
        旋转循环(子环A, 220f, 1.0f);

        淡入淡出(获取渲染(外环), 0.08f, 0.6f);
    }

    private static void 配置十字样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");

        缩放脉冲(外环, 0.9f, 1.12f, 0.28f);
        缩放脉冲(核心, 0.9f, 1.12f, 0.28f);
        // Cross uses three pulses and fades only AccentA.
        缩放脉冲(子环A, 0.75f, 1.30f, 0.22f);

        淡入淡出(获取渲染(子环A), 0.35f, 0.18f);
    }

    private static void 配置血月样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");

        旋转循环(外环, -120f, 2.0f);
        缩放脉冲(核心, 0.82f, 1.16f, 0.5f);
        旋转循环(子环A, 180f, 1.25f);

        淡入淡出(获取渲染(外环), 0.10f, 0.7f);
    }

    private static void 配置碎轮样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");

        旋转循环(外环, 260f, 1.7f);
        旋转循环(核心, -320f, 1.0f);
        旋转循环(子环A, 320f, 1.08f);

        淡入淡出(获取渲染(外环), 0.08f, 0.65f);
    }

    private static void 配置符环样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");

        旋转循环(外环, 120f, 1.8f);
        旋转循环(核心, -180f, 1.05f);
        旋转循环(子环A, 180f, 1.05f);

        淡入淡出(获取渲染(外环), 0.06f, 0.7f);
    }

    private static void 配置梦魇领域样式(Transform 根)
    {
        var 外环 = 根.Find("Outer");
        var 核心 = 根.Find("Core");
        var 子环A = 根.Find("AccentA");

        缩放脉冲(外环, 0.9f, 1.08f, 0.85f);
        // The slowest loops in this set: Core takes 2.4 s per 90° turn and Outer pulses over 0.85
        // s.
        旋转循环(核心, 90f, 2.4f);
        上下漂浮(子环A, 0.05f, 0.9f);

        淡入淡出(获取渲染(外环), 0.06f, 0.8f);
    }

    private static void 缩放脉冲(Transform 节点, float 最小倍率, float 最大倍率, float 时长)
    {
        if (节点 == null) return;

        // The current scale is the base. Example: a base of 1 with 0.78..1.18 snaps to 0.78, then
        // swings to 1.18 and back forever. Calling this twice on one node would compound the base.
        Vector3 基础缩放 = 节点.localScale;
        节点.localScale = 基础缩放 * 最小倍率;
        节点.DOScale(基础缩放 * 最大倍率, 时长)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetLink(节点.gameObject);
    }

    private static void 旋转循环(Transform 节点, float 角度, float 时长)
    {
        if (节点 == null) return;

        // Each loop restarts from the node's starting rotation and turns to Z = 角度; negative
        // angles turn the other way. The tween is linked to the node, so it dies with it.
        节点.DOLocalRotate(new Vector3(0f, 0f, 角度), 时长, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear)
            .SetLoops(-1)
            .SetLink(节点.gameObject);
    }

    private static void 上下漂浮(Transform 节点, float 偏移, float 时长)
    {
        if (节点 == null) return;

        var 基础位置 = 节点.localPosition;
        // Endless yoyo between the current local Y and that Y plus the offset. A negative offset
        // moves down first.
        节点.DOLocalMoveY(基础位置.y + 偏移, 时长)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetLink(节点.gameObject);
    }

    private static void 淡入淡出(SpriteRenderer 渲染, float 最低透明, float 时长)
    {
        if (渲染 == null) return;

        // Fades from the current alpha (clamped into 0..1) down to the given floor and back,
        // forever.
        float 原始透明 = Mathf.Clamp01(渲染.color.a);
        float 低值 = Mathf.Clamp01(最低透明);
        渲染.color = new Color(渲染.color.r, 渲染.color.g, 渲染.color.b, 原始透明);
        渲染.DOFade(低值, 时长)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetLink(渲染.gameObject);
    }

    private static SpriteRenderer 获取渲染(Transform 节点)
    {
        return 节点 != null ? 节点.GetComponent<SpriteRenderer>() : null;
    }

    // ── 纯代码程序化精灵生成 ────────────────────────────────────────────────────
    private static Sprite _缓存圆形精灵;
    private static Sprite _缓存菱形精灵;
    private static Sprite _缓存星形精灵;

    public static Sprite 获取圆形精灵()
    {
        // Built once per session and reused. Unity's null check makes a destroyed sprite get
        // rebuilt.
        if (_缓存圆形精灵 != null) return _缓存圆形精灵;
        int 分辨率 = 32;
        var 纹理 = new Texture2D(分辨率, 分辨率, TextureFormat.RGBA32, false);
        纹理.filterMode = FilterMode.Bilinear;
        var 像素 = new Color[分辨率 * 分辨率];
        Vector2 中心 = new Vector2(分辨率 / 2f, 分辨率 / 2f);
        float 半径 = 分辨率 / 2f;
        for (int y = 0; y < 分辨率; y++)
        {
            for (int x = 0; x < 分辨率; x++)
            {
                float 距离比 = Vector2.Distance(new Vector2(x, y), 中心) / 半径;
                // Alpha falls off with the square of the distance from center: 1 at the center
                // pixel and 0 at the edge radius of 16 px and beyond, so the corners are
                // transparent.
                float alpha = Mathf.Clamp01(1f - 距离比 * 距离比);
                像素[y * 分辨率 + x] = new Color(1f, 1f, 1f, alpha);
            }
        }
        纹理.SetPixels(像素);
        纹理.Apply();
        // 32 pixels per unit over 32 px makes the sprite one world unit wide, with a centered
        // pivot.
        _缓存圆形精灵 = Sprite.Create(纹理, new Rect(0, 0, 分辨率, 分辨率),
            new Vector2(0.5f, 0.5f), 32f);
        return _缓存圆形精灵;
    }

    public static Sprite 获取菱形精灵()
    {
        if (_缓存菱形精灵 != null) return _缓存菱形精灵;
        int 分辨率 = 16;
        var 纹理 = new Texture2D(分辨率, 分辨率, TextureFormat.RGBA32, false);
        纹理.filterMode = FilterMode.Bilinear;
        var 像素 = new Color[分辨率 * 分辨率];
        Vector2 中心 = new Vector2(分辨率 / 2f, 分辨率 / 2f);
        for (int y = 0; y < 分辨率; y++)
        {
            for (int x = 0; x < 分辨率; x++)
            {
                float dx = Mathf.Abs(x - 中心.x) / 中心.x;
                float dy = Mathf.Abs(y - 中心.y) / 中心.y;
                // Diamond falloff uses the sum of X and Y distances, so alpha is 0 along the
                // diamond edges and outside them. 16 px at 16 pixels per unit is also one unit
                // wide.
                float 距离 = dx + dy;
                float alpha = Mathf.Clamp01(1f - 距离);
                像素[y * 分辨率 + x] = new Color(1f, 1f, 1f, alpha);
            }
        }
        纹理.SetPixels(像素);
        纹理.Apply();
        _缓存菱形精灵 = Sprite.Create(纹理, new Rect(0, 0, 分辨率, 分辨率),
            new Vector2(0.5f, 0.5f), 16f);
        return _缓存菱形精灵;
    }

    public static Sprite 获取星形精灵()
    {
        if (_缓存星形精灵 != null) return _缓存星形精灵;
        int 分辨率 = 32;
        var 纹理 = new Texture2D(分辨率, 分辨率, TextureFormat.RGBA32, false);
        纹理.filterMode = FilterMode.Bilinear;
        var 像素 = new Color[分辨率 * 分辨率];
        Vector2 中心 = new Vector2(分辨率 / 2f, 分辨率 / 2f);
        float 半径 = 分辨率 / 2f;
        for (int y = 0; y < 分辨率; y++)
        {
            for (int x = 0; x < 分辨率; x++)
            {
                // 十字臂
                float dx = Mathf.Abs(x - 中心.x) / 半径;
                float dy = Mathf.Abs(y - 中心.y) / 半径;
                // Each arm is narrow across (opaque only where the cross offset is under 1/3 of
                // the radius) and long along its axis. Example: pixel (16,0) has dx 0 and dy 1,
                // giving an arm value of 0.4 and a glow of 0.
                float 十字A = Mathf.Max(Mathf.Clamp01(1f - dx * 3f) * Mathf.Clamp01(1f - dy * 0.6f),
                                        Mathf.Clamp01(1f - dy * 3f) * Mathf.Clamp01(1f - dx * 0.6f));
                // 中心光晕
                float 距 = Vector2.Distance(new Vector2(x, y), 中心) / 半径;
                // The glow reaches 0 at two thirds of the radius. The sum with the arms is clamped
                // to 1.
                float 光晕 = Mathf.Clamp01(1f - 距 * 1.5f);
                float alpha = Mathf.Clamp01(十字A + 光晕);
                像素[y * 分辨率 + x] = new Color(1f, 1f, 1f, alpha);
            }
        }
        纹理.SetPixels(像素);
        纹理.Apply();
        _缓存星形精灵 = Sprite.Create(纹理, new Rect(0, 0, 分辨率, 分辨率),
            new Vector2(0.5f, 0.5f), 32f);
        return _缓存星形精灵;
    }

    /// <summary>
    /// 创建一个简化的 2D 粒子 GameObject（无 ParticleSystem，用动画驱动）
    /// </summary>
    public static GameObject 创建2D粒子(string 名称, Sprite 精灵, Color 颜色, float 缩放,
        Transform 父级, Vector3 局部位置, int 排序 = 10)
    {
        var go = new GameObject(名称);
        // worldPositionStays is false, so 局部位置 is taken relative to the parent.
        go.transform.SetParent(父级, false);
        go.transform.localPosition = 局部位置;
        // Scale is clamped to 0..0.16, and a 单粒子尺寸限制器 with the same bound is attached below. The
        // sorting order goes through 层级.限制战斗特效层级 rather than being used raw.
        go.transform.localScale = Vector3.one * 钳制单粒子尺寸(缩放);
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = 精灵;
        sr.color = 颜色;
        sr.sortingOrder = 层级.限制战斗特效层级(排序);
        go.AddComponent<单粒子尺寸限制器>().设置上限(单粒子最大尺寸);
        特效屏蔽工具.标记为特效根(go);
        return go;
    }
}
