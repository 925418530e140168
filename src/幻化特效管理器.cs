/*
 * Produces the visual effects for transmog skins, all built from the Unity scene plus DOTween.
 * Bullet effects hang a controller and a lifecycle-binding component on a container parented to
 * the bullet. Hit effects layer ring and flash calls from AffixVFXHelper with short-lived additive
 * circle sprites, which this class tweens and then destroys. The persistent character effects (war
 * goddess aura, stand-and-cast ring) live in two dictionaries keyed by instance ID. A third
 * dictionary of timestamps limits their refresh to one per 0.2 s for each character. 幻化特效代理
 * forwards instance calls to these static methods unchanged.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// 装备幻化特效管理器 主接口
/// </summary>
public static class 幻化特效管理器
{
    /// <summary>
    /// 为子弹对象应用火法师纯青火焰特效
    /// 隐藏原始子弹渲染器并附加火焰特效组件
    /// </summary>
    public static void 应用火法师特效(UnityEngine.GameObject 子弹对象, bool 是奥术球 = false)
    {
        // A null bullet returns before any renderer is hidden.
        if (子弹对象 == null) return;

        // 隐藏原始子弹渲染器
        SpriteRenderer[] renderers = 子弹对象.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (var renderer in renderers)
        {
            renderer.enabled = false;
        }

        // The container is placed at the bullet's position and parented to its transform, so it
        // moves with the bullet. If the helper returns null, no controller or binding is added.
        GameObject 特效对象 = AffixVFXHelper.创建统一特效容器("幻化_火法师特效", 子弹对象.transform.position, 子弹对象.transform);
        if (特效对象 == null) return;

        BOSS_VFX辅助.应用忽略父级缩放(特效对象.transform, UnityEngine.Vector3.one);
        var controller = 特效对象.AddComponent<幻化火法师特效控制>();
        controller.初始化(是奥术球);

        // The binding target is assigned after AddComponent, so any code in the component that
        // runs during AddComponent sees no target yet.
        var lifecycle = 特效对象.AddComponent<幻化特效生命周期绑定>();
        lifecycle.绑定目标 = 子弹对象;
    }

    /// <summary>
    /// 为森之妖精子弹应用紫色极光特效（奥术球/奥术飞弹）
    /// 通过附加奥术球特效组件实现
    /// </summary>
    public static void 应用森之妖精特效(GameObject 子弹对象, character 释放者)
    {
        if (子弹对象 == null) return;

        GameObject 特效对象 = AffixVFXHelper.创建统一特效容器("幻化_森之妖精特效", 子弹对象.transform.position, 子弹对象.transform);
        if (特效对象 == null) return;

        BOSS_VFX辅助.应用忽略父级缩放(特效对象.transform, UnityEngine.Vector3.one);
        var controller = 特效对象.AddComponent<幻化森之妖精特效控制>();
        controller.初始化(释放者);

        var lifecycle = 特效对象.AddComponent<幻化特效生命周期绑定>();
        lifecycle.绑定目标 = 子弹对象;
    }

    /// <summary>
    /// 魅魔术 - 击中怪物特效（暗紫色+粉色魅魔光）
    /// </summary>
    public static void 播放魅魔特效(Vector3 位置)
    {
        // Five layers are drawn in call order. In each ring call, the second colour has alpha 0,
        // and the final integer rises 18, 19, 20 across the three rings.
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(0.85f, 0.1f, 0.95f, 1f), new Color(0.5f, 0f, 0.8f, 0f), 0.06f, 1.1f, 0.45f, 18);

        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.4f, 0.75f, 0.9f), new Color(0.9f, 0.2f, 0.6f, 0f), 0.04f, 0.8f, 0.35f, 19);

        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.6f, 1f, 1f), 0.28f, 0.35f);

        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.42f, 0.86f, 0.9f), 0.22f, 0.52f);

        AffixVFXHelper.播放圆环扩散特效(位置, new Color(0.98f, 0.55f, 1f, 0.85f), new Color(0.72f, 0.12f, 0.95f, 0f), 0.03f, 1.6f, 0.62f, 20);
    }

    /// <summary>
    /// 白毛修女 - 击中怪物特效（金色+白色圣光）
    /// </summary>
    public static void 播放白毛修女特效(Vector3 位置)
    {
        // Same five-layer structure as the succubus effect, in gold and white tones. The outermost
        // ring (1.7) is drawn last with final integer 19.
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.97f, 0.8f, 1f), new Color(1f, 0.9f, 0.5f, 0f), 0.06f, 1.2f, 0.5f, 17);

        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 1f, 1f, 0.85f), new Color(1f, 1f, 1f, 0f), 0.04f, 0.9f, 0.38f, 18);

        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.98f, 0.7f, 1f), 0.35f, 0.45f);

        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.96f, 0.76f, 0.9f), 0.26f, 0.5f);

        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 1f, 0.9f, 0.65f), new Color(1f, 0.92f, 0.6f, 0f), 0.02f, 1.7f, 0.68f, 19);
    }

    /// <summary>
    /// 王之宝库 - 拾取特效（门位置随机取在落点上方）
    /// </summary>
    public static void 播放王之宝库特效(Vector3 位置)
    {
        // The door gets a random offset of ±0.06 sideways and 0.8–1.05 upward. For example, a drop
        // at (2, 0) places the door between x 1.94 and 2.06, y 0.8 and 1.05. Random here is
        // UnityEngine.Random, with inclusive float ranges.
        Vector3 门中心 = 位置 + new Vector3(Random.Range(-0.06f, 0.06f), Random.Range(0.8f, 1.05f), 0f);
        播放王之宝库特效(位置, 门中心);
    }

    /// <summary>
    /// 王之宝库 - 拾取特效
    /// 在门位置创建特效对象并交给王之宝库特效控制
    /// </summary>
    public static void 播放王之宝库特效(Vector3 落点, Vector3 门位置)
    {
        // No container helper, parent or lifecycle binding is used here. The object sits
        // unparented at the door, and nothing in this method destroys it.
        GameObject 特效 = new GameObject("幻化_王之宝库特效");
        特效.transform.position = 门位置;
        特效.transform.localScale = Vector3.one;
        var controller = 特效.AddComponent<幻化王之宝库特效控制>();
        controller.初始化(落点, 门位置);
    }

    /// <summary>
    /// 破绽 - 伤害特效（金色X形斩痕）
    /// </summary>
    public static void 播放破绽特效(Vector3 位置)
    {
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.82f, 0.26f, 0.9f), new Color(0.95f, 0.18f, 0.06f, 0f), 0.03f, 0.72f, 0.16f, 19);
        AffixVFXHelper.播放闪光核心特效(位置, new Color(1f, 0.96f, 0.75f, 0.95f), 0.14f, 0.14f);
        // Two stretched sprites at +45° and −45° form the X. Slash A starts at 0.5 × 0.05 and
        // tweens to 0.575 × 0.0125 over 0.14 s.
        创建拉伸精灵特效("幻化_破绽斩痕A", 位置, new Color(1f, 0.86f, 0.32f, 0.95f), 0.5f, 0.05f, 20, 45f, 0.14f, new Vector3(1.15f, 0.25f, 1f));
        创建拉伸精灵特效("幻化_破绽斩痕B", 位置, new Color(1f, 0.28f, 0.08f, 0.88f), 0.46f, 0.04f, 19, -45f, 0.16f, new Vector3(1.18f, 0.2f, 1f));
        生成环形光点(位置, new Color(1f, 0.62f, 0.14f, 0.92f), 5, 0.28f, 0.16f, 20);
    }

    /// <summary>
    /// 剧毒 - 伤害特效（毒绿雾爆 + 上涌毒滴）
    /// 层数会轻微放大毒雾并增加光点和毒滴
    /// </summary>
    public static void 播放剧毒之箭特效(Vector3 位置, int 层数)
    {
        // Stacks are clamped to 1–10, so 0 or negative counts behave like 1 and 25 behaves like
        // 10. With 4 stacks, the ring's fourth argument is 0.66 and the flash size is 0.14. That
        // gives 7 points at radius 0.30 and 4 drops. At 10 stacks the point count caps at 7 and
        // the drop count at 5, since 10/2 = 5 is capped to 3 by integer Min.
        int 有效层数 = Mathf.Clamp(层数, 1, 10);
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(0.35f, 1f, 0.46f, 0.72f), new Color(0.08f, 0.42f, 0.16f, 0f), 0.02f, 0.58f + 有效层数 * 0.02f, 0.22f, 18);
        AffixVFXHelper.播放闪光核心特效(位置, new Color(0.76f, 1f, 0.5f, 0.82f), 0.12f + 有效层数 * 0.005f, 0.18f);
        生成环形光点(位置, new Color(0.46f, 1f, 0.38f, 0.95f), 3 + Mathf.Min(有效层数, 4), 0.24f + 有效层数 * 0.015f, 0.26f, 19);
        生成上涌毒滴(位置, new Color(0.72f, 1f, 0.4f, 0.9f), 2 + Mathf.Min(有效层数 / 2, 3), 0.42f, 0.32f, 20);
    }

    /// <summary>
    /// 物理学 - 眩晕触发特效（冰蓝冲击）
    /// </summary>
    public static void 播放物理学特效(Vector3 受击者位置, Vector3 攻击者位置)
    {
        // This points from the victim toward the attacker. When the two positions nearly coincide
        // (squared length ≤ 0.0001), it falls back to +X, so Normalize never works on a zero
        // vector.
        Vector3 方向 = 攻击者位置 - 受击者位置;
        if (方向.sqrMagnitude <= 0.0001f)
        {
            方向 = Vector3.right;
        }
        方向.Normalize();
        // 侧向 is the direction rotated 90° counter-clockwise in the XY plane. An attacker to the
        // left gives 方向 (−1, 0) and 侧向 (0, −1).
        Vector3 侧向 = new Vector3(-方向.y, 方向.x, 0f);
        AffixVFXHelper.播放圆环扩散特效(受击者位置, new Color(0.75f, 0.96f, 1f, 0.82f), new Color(0.24f, 0.7f, 1f, 0f), 0.03f, 0.9f, 0.18f, 18);
        AffixVFXHelper.播放闪光核心特效(受击者位置, new Color(0.9f, 0.98f, 1f, 0.92f), 0.15f, 0.14f);
        创建定向冲击线("幻化_物理学冲击主线", 受击者位置 + 方向 * 0.05f, 方向, new Color(0.84f, 0.98f, 1f, 0.95f), 0.55f, 0.06f, 20, 0.16f);
        // The side lines start 0.06 to either side and lean 0.35 outward from the main axis.
        // 创建定向冲击线 normalizes the combined direction itself.
        创建定向冲击线("幻化_物理学冲击副线A", 受击者位置 + 侧向 * 0.06f, 方向 * 0.9f + 侧向 * 0.35f, new Color(0.46f, 0.88f, 1f, 0.72f), 0.36f, 0.035f, 19, 0.14f);
        创建定向冲击线("幻化_物理学冲击副线B", 受击者位置 - 侧向 * 0.06f, 方向 * 0.9f - 侧向 * 0.35f, new Color(0.46f, 0.88f, 1f, 0.72f), 0.36f, 0.035f, 19, 0.14f);
    }

    /// <summary>
    /// 刷新角色常驻幻化特效
    /// </summary>
    public static void 刷新角色常驻特效(character 角色)
    {
        if (角色 == null) return;

        // Throttling is per instance ID. The timestamp is written before checking whether any
        // effect applies, so characters without effects also gain an entry, and entries remain
        // until 清理刷新时间缓存 removes them.
        int 角色ID = 角色.GetInstanceID();
        float 当前时间 = Time.time;
        if (_常驻特效上次刷新时间.TryGetValue(角色ID, out float 上次刷新时间) && 当前时间 - 上次刷新时间 < 常驻特效刷新间隔)
        {
            return;
        }
        _常驻特效上次刷新时间[角色ID] = 当前时间;

        bool 启用战争女神 = 幻化效果辅助.检测幻化效果(角色, 幻化效果类型.战争女神);
        bool 启用站桩施法 = 幻化效果辅助.检测幻化效果(角色, 幻化效果类型.站桩施法);
        
        bool 存在战争女神特效 = _战争女神特效容器.ContainsKey(角色ID);
        bool 存在站桩施法特效 = _站桩施法特效容器.ContainsKey(角色ID);
        // Refresh is skipped only when neither effect is enabled and neither container exists. An
        // existing container still reaches the refresh methods, so turning an effect off destroys
        // it there.
        if (!(启用战争女神 || 启用站桩施法 || 存在战争女神特效 || 存在站桩施法特效))
        {
            return;
        }

        // Both refreshes run on every call that passes the gate, each deciding independently
        // whether to create, keep or destroy its own container.
        刷新战争女神特效(角色);
        刷新站桩施法特效(角色);
    }

    /// <summary>
    /// 播放战争女神玩具螺旋弹体的层数强化特效
    /// </summary>
    public static void 播放战争女神进阶特效(Vector3 位置, int 层数)
    {
        // Only the flash size and point count use the 1–5 clamp. The ring's fourth argument and
        // the point spread use the raw count, so 10 stacks gives 1.7 and 0.54, while the flash
        // stays at 0.305.
        float 闪光尺寸 = 0.18f + Mathf.Clamp(层数, 1, 5) * 0.025f;
        AffixVFXHelper.播放圆环扩散特效(位置, new Color(1f, 0.82f, 0.34f, 0.88f), new Color(0.92f, 0.18f, 0.08f, 0f), 0.03f, 0.9f + 层数 * 0.08f, 0.24f, 19);
        AffixVFXHelper.播放闪光核心特效(位置 + Vector3.up * 0.18f, new Color(1f, 0.94f, 0.76f, 0.95f), 闪光尺寸, 0.2f);
        生成环形光点(位置 + Vector3.up * 0.14f, new Color(1f, 0.64f, 0.2f, 0.92f), 4 + Mathf.Clamp(层数, 1, 5), 0.24f + 层数 * 0.03f, 0.24f, 20);
    }

    /// <summary>
    /// 刷新战争女神常驻光环与层数
    /// </summary>
    private static void 刷新战争女神特效(character 角色)
    {
        // An inactive, dead or missing character, or one whose effect is off, loses its container.
        // 销毁角色特效容器 is a no-op when no entry exists.
        if (角色 == null || 角色.gameObject == null || !角色.gameObject.activeInHierarchy || 角色.状态 == 角色状态.死亡 || !幻化效果辅助.检测幻化效果(角色, 幻化效果类型.战争女神))
        {
            销毁角色特效容器(_战争女神特效容器, 角色);
            return;
        }

        int 角色ID = 角色.GetInstanceID();
        GameObject 特效容器;
        // Unity's overloaded == treats a destroyed container as null, so a container destroyed
        // elsewhere is rebuilt here and the dictionary entry overwritten.
        if (!_战争女神特效容器.TryGetValue(角色ID, out 特效容器) || 特效容器 == null)
        {
            特效容器 = AffixVFXHelper.创建统一特效容器("幻化_战争女神特效", 角色.transform.position, 角色.transform, new Vector3(0f, 0f, 0f));
            if (特效容器 == null)
            {
                return;
            }

            BOSS_VFX辅助.应用忽略父级缩放(特效容器.transform, UnityEngine.Vector3.one);
            var 控制 = 特效容器.AddComponent<幻化战争女神特效控制>();
            控制.初始化(角色);
            特效容器.AddComponent<幻化特效生命周期绑定>().绑定目标 = 角色.gameObject;
            // The container is stored only after setup succeeds. A null container returns without
            // touching the dictionary, so the next refresh tries again.
            _战争女神特效容器[角色ID] = 特效容器;
        }

        // On every passing refresh, the current stack count is pushed to the controller, including
        // for containers reused from earlier calls.
        var 持续控制 = 特效容器.GetComponent<幻化战争女神特效控制>();
        if (持续控制 != null)
        {
            持续控制.更新层数(角色.战争女神层数);
        }
    }

    /// <summary>
    /// 刷新站桩施法常驻蓄力环
    /// </summary>
    private static void 刷新站桩施法特效(character 角色)
    {
        if (角色 == null || 角色.gameObject == null || !角色.gameObject.activeInHierarchy || 角色.状态 == 角色状态.死亡 || !幻化效果辅助.检测幻化效果(角色, 幻化效果类型.站桩施法))
        {
            销毁角色特效容器(_站桩施法特效容器, 角色);
            return;
        }

        int 角色ID = 角色.GetInstanceID();
        GameObject 特效容器;
        if (!_站桩施法特效容器.TryGetValue(角色ID, out 特效容器) || 特效容器 == null)
        {
            // Unlike the war goddess aura, this container has a null parent, so it stays anchored
            // in world space instead of moving with the character.
            特效容器 = AffixVFXHelper.创建统一特效容器("幻化_站桩施法特效", 角色.transform.position, null);
            if (特效容器 == null)
            {
                return;
            }

            BOSS_VFX辅助.应用忽略父级缩放(特效容器.transform, UnityEngine.Vector3.one);
            var 控制 = 特效容器.AddComponent<幻化站桩施法特效控制>();
            控制.初始化(角色);
            特效容器.AddComponent<幻化特效生命周期绑定>().绑定目标 = 角色.gameObject;
            _站桩施法特效容器[角色ID] = 特效容器;
        }
        else
        {
            // 跟随器会把子物体本地坐标重置到角色原点；站桩环必须保留世界锚点独立刷新。
            var 跟随器 = 特效容器.GetComponent<统一特效跟随器>();
            // This runs on each refresh of an existing container, so a follower that gets enabled
            // again is switched off within one refresh interval.
            if (跟随器 != null) 跟随器.enabled = false;

            var 控制 = 特效容器.GetComponent<幻化站桩施法特效控制>();
            // Transform.Find with a plain name checks direct children only. If any of the four
            // named parts is gone, the controller is initialised again to rebuild them.
            if (控制 != null && (特效容器.transform.Find("站桩施法_符文0") == null
                                   || 特效容器.transform.Find("站桩施法_内环") == null
                                   || 特效容器.transform.Find("站桩施法_外环") == null
                                   || 特效容器.transform.Find("站桩施法_核心") == null))
            {
                控制.初始化(角色);
            }
        }
    }

    /// <summary>
    /// 销毁指定角色在字典中的特效容器
    /// </summary>
    private static void 销毁角色特效容器(Dictionary<int, GameObject> 容器字典, character 角色)
    {
        // The key is removed even when the stored object was already destroyed, so stale IDs do
        // not block re-creation.
        if (角色 == null) return;
        int 角色ID = 角色.GetInstanceID();
        if (容器字典.TryGetValue(角色ID, out GameObject 特效容器))
        {
            if (特效容器 != null)
            {
                GameObject.Destroy(特效容器);
            }
            容器字典.Remove(角色ID);
        }
    }

    /// <summary>
    /// 清理刷新时间缓存，避免战斗中字典持续增长
    /// </summary>
    public static void 清理刷新时间缓存()
    {
        // Keys are gathered first because removing entries inside the foreach would throw
        // InvalidOperationException. Only entries older than 60 s go, and the container
        // dictionaries are left as they are.
        List<int> 待移除键 = new List<int>();
        foreach (KeyValuePair<int, float> pair in _常驻特效上次刷新时间)
        {
            if (Time.time - pair.Value > 60f)
            {
                待移除键.Add(pair.Key);
            }
        }

        for (int i = 0; i < 待移除键.Count; i++)
        {
            _常驻特效上次刷新时间.Remove(待移除键[i]);
        }
    }

    /// <summary>
    /// 创建拉伸形状的一次性特效
    /// </summary>
    private static void 创建拉伸精灵特效(string 名称, Vector3 位置, Color 颜色, float 长度, float 宽度, int 排序层级, float 旋转角度, float 持续时间, Vector3 目标缩放倍率)
    {
        // The sprite starts at 长度 × 宽度 and scales toward those sizes times the x and y of 目标缩放倍率.
        GameObject 对象 = 创建一次性精灵对象(名称, 位置, 颜色, new Vector3(长度, 宽度, 1f), 排序层级);
        if (对象 == null)
        {
            return;
        }

        对象.transform.rotation = Quaternion.Euler(0f, 0f, 旋转角度);
        SpriteRenderer 渲染器 = 对象.GetComponent<SpriteRenderer>();
        // SetLink ties the tween to the object, so destroying it kills the tween instead of
        // leaving it to animate a missing transform.
        DG.Tweening.TweenSettingsExtensions.SetLink(
            DG.Tweening.TweenSettingsExtensions.SetEase(
                DG.Tweening.ShortcutExtensions.DOScale(对象.transform, new Vector3(长度 * 目标缩放倍率.x, 宽度 * 目标缩放倍率.y, 1f), 持续时间),
                DG.Tweening.Ease.OutQuad
            ),
            对象
        );
        if (渲染器 != null)
        {
            DG.Tweening.TweenSettingsExtensions.SetLink(
                DG.Tweening.TweenSettingsExtensions.SetEase(
                    DG.Tweening.DOTweenModuleSprite.DOFade(渲染器, 0f, 持续时间),
                    DG.Tweening.Ease.OutQuad
                ),
                对象
            );
        }
        // Destruction is delayed 0.05 s beyond the tweens, so the fade reaches zero before the
        // object disappears.
        GameObject.Destroy(对象, 持续时间 + 0.05f);
    }

    /// <summary>
    /// 创建定向冲击线特效
    /// </summary>
    private static void 创建定向冲击线(string 名称, Vector3 起点, Vector3 方向, Color 颜色, float 长度, float 宽度, int 排序层级, float 持续时间)
    {
        Vector3 归一化方向 = 方向;
        // This repeats the zero-direction fallback, because callers pass unnormalised combinations
        // such as 方向 * 0.9 + 侧向 * 0.35.
        if (归一化方向.sqrMagnitude <= 0.0001f)
        {
            归一化方向 = Vector3.right;
        }
        归一化方向.Normalize();
        GameObject 对象 = 创建一次性精灵对象(名称, 起点, 颜色, new Vector3(长度, 宽度, 1f), 排序层级);
        if (对象 == null)
        {
            return;
        }

        // Assigning transform.right turns the sprite's local X axis, its length, along the
        // direction.
        对象.transform.right = 归一化方向;
        SpriteRenderer 渲染器 = 对象.GetComponent<SpriteRenderer>();
        // The line slides forward by 45% of its length while stretching to 1.15× length and
        // thinning to zero width. The 0.55 main line moves 0.2475 in 0.16 s.
        DG.Tweening.TweenSettingsExtensions.SetLink(
            DG.Tweening.TweenSettingsExtensions.SetEase(
                DG.Tweening.ShortcutExtensions.DOMove(对象.transform, 起点 + 归一化方向 * (长度 * 0.45f), 持续时间, false),
                DG.Tweening.Ease.OutQuad
            ),
            对象
        );
        DG.Tweening.TweenSettingsExtensions.SetLink(
            DG.Tweening.TweenSettingsExtensions.SetEase(
                DG.Tweening.ShortcutExtensions.DOScale(对象.transform, new Vector3(长度 * 1.15f, 0f, 1f), 持续时间),
                DG.Tweening.Ease.InQuad
            ),
            对象
        );
        if (渲染器 != null)
        {
            DG.Tweening.TweenSettingsExtensions.SetLink(
                DG.Tweening.TweenSettingsExtensions.SetEase(
                    DG.Tweening.DOTweenModuleSprite.DOFade(渲染器, 0f, 持续时间),
                    DG.Tweening.Ease.OutQuad
                ),
                对象
            );
        }
        GameObject.Destroy(对象, 持续时间 + 0.05f);
    }

    /// <summary>
    /// 在怪物身上生成环形光点
    /// </summary>
    private static void 生成环形光点(Vector3 位置, Color 颜色, int 数量, float 半径, float 持续时间, int 排序层级)
    {
        for (int i = 0; i < 数量; i++)
        {
            // Angles are spaced evenly and jittered by ±18°, so 5 points sit about 72° apart. A
            // count of 0 or less skips the loop, and Max keeps the division defined.
            float 角度 = (360f / Mathf.Max(1, 数量)) * i + UnityEngine.Random.Range(-18f, 18f);
            // Each point travels 45–100% of the radius, so the burst is not a perfect circle.
            float 距离 = 半径 * UnityEngine.Random.Range(0.45f, 1f);
            Vector3 偏移 = Quaternion.Euler(0f, 0f, 角度) * Vector3.right * 距离;
            // Every point starts at the centre with a random size of 0.045–0.08, then moves
            // outward while shrinking to zero.
            GameObject 光点 = 创建一次性精灵对象("幻化_光点", 位置, 颜色, Vector3.one * UnityEngine.Random.Range(0.045f, 0.08f), 排序层级);
            if (光点 == null)
            {
                continue;
            }

            SpriteRenderer 渲染器 = 光点.GetComponent<SpriteRenderer>();
            DG.Tweening.TweenSettingsExtensions.SetLink(
                DG.Tweening.TweenSettingsExtensions.SetEase(
                    DG.Tweening.ShortcutExtensions.DOMove(光点.transform, 位置 + 偏移, 持续时间, false),
                    DG.Tweening.Ease.OutQuad
                ),
                光点
            );
            DG.Tweening.TweenSettingsExtensions.SetLink(
                DG.Tweening.TweenSettingsExtensions.SetEase(
                    DG.Tweening.ShortcutExtensions.DOScale(光点.transform, Vector3.zero, 持续时间),
                    DG.Tweening.Ease.InQuad
                ),
                光点
            );
            if (渲染器 != null)
            {
                DG.Tweening.TweenSettingsExtensions.SetLink(
                    DG.Tweening.TweenSettingsExtensions.SetEase(
                        DG.Tweening.DOTweenModuleSprite.DOFade(渲染器, 0f, 持续时间),
                        DG.Tweening.Ease.OutQuad
                    ),
                    光点
                );
            }
            GameObject.Destroy(光点, 持续时间 + 0.05f);
        }
    }

    /// <summary>
    /// 生成毒雾上涌毒滴
    /// </summary>
    private static void 生成上涌毒滴(Vector3 位置, Color 颜色, int 数量, float 高度, float 持续时间, int 排序层级)
    {
        for (int i = 0; i < 数量; i++)
        {
            // Drops start within ±0.12 horizontally and ±0.03 vertically of the hit point.
            Vector3 起点 = 位置 + new Vector3(UnityEngine.Random.Range(-0.12f, 0.12f), UnityEngine.Random.Range(-0.03f, 0.03f), 0f);
            // Each drop rises 70–100% of 高度, drifting up to ±0.08 sideways. With 0.42 it climbs
            // between 0.294 and 0.42.
            Vector3 终点 = 起点 + new Vector3(UnityEngine.Random.Range(-0.08f, 0.08f), 高度 * UnityEngine.Random.Range(0.7f, 1f), 0f);
            GameObject 毒滴 = 创建一次性精灵对象("幻化_毒滴", 起点, 颜色, new Vector3(UnityEngine.Random.Range(0.035f, 0.07f), UnityEngine.Random.Range(0.05f, 0.09f), 1f), 排序层级);
            if (毒滴 == null)
            {
                continue;
            }

            SpriteRenderer 渲染器 = 毒滴.GetComponent<SpriteRenderer>();
            DG.Tweening.TweenSettingsExtensions.SetLink(
                DG.Tweening.TweenSettingsExtensions.SetEase(
                    DG.Tweening.ShortcutExtensions.DOMove(毒滴.transform, 终点, 持续时间, false),
                    DG.Tweening.Ease.OutQuad
                ),
                毒滴
            );
            // The drop shrinks to 0.01 instead of zero while fading out.
            DG.Tweening.TweenSettingsExtensions.SetLink(
                DG.Tweening.TweenSettingsExtensions.SetEase(
                    DG.Tweening.ShortcutExtensions.DOScale(毒滴.transform, new Vector3(0.01f, 0.01f, 1f), 持续时间),
                    DG.Tweening.Ease.InQuad
                ),
                毒滴
            );
            if (渲染器 != null)
            {
                DG.Tweening.TweenSettingsExtensions.SetLink(
                    DG.Tweening.TweenSettingsExtensions.SetEase(
                        DG.Tweening.DOTweenModuleSprite.DOFade(渲染器, 0f, 持续时间),
                        DG.Tweening.Ease.OutQuad
                    ),
                    毒滴
                );
            }
            GameObject.Destroy(毒滴, 持续时间 + 0.05f);
        }
    }

    /// <summary>
    /// 创建无需池化生命周期的帮助特效精灵对象
    /// </summary>
    private static GameObject 创建一次性精灵对象(string 名称, Vector3 位置, Color 颜色, Vector3 缩放, int 排序层级)
    {
        GameObject 对象 = new GameObject(名称);
        对象.transform.position = 位置;
        对象.transform.localScale = 缩放;
        var 渲染器 = 对象.AddComponent<SpriteRenderer>();
        // All one-shot sprites share the circle sprite from BOSS_VFX辅助. Their tint comes only from
        // the renderer colour.
        渲染器.sprite = BOSS_VFX辅助.获取圆形精灵();
        渲染器.color = 颜色;
        // The sorting layer is always "Default". Callers control stacking only through 排序层级.
        渲染器.sortingLayerName = "Default";
        渲染器.sortingOrder = 排序层级;
        Material 加色材质 = 获取一次性特效加色材质();
        if (加色材质 != null)
        {
            // sharedMaterial assigns the single cached material to every renderer. Without an
            // additive material, the renderer keeps its default one.
            渲染器.sharedMaterial = 加色材质;
        }
        return 对象;
    }

    /// <summary>
    /// 一次性特效统一使用加色光材质，找不到时退回默认精灵材质
    /// </summary>
    private static Material 获取一次性特效加色材质()
    {
        // The material is created once and cached. Unity's null check also catches a cached
        // material that has been destroyed, which leads to a new one being created.
        if (_一次性特效加色材质 != null)
        {
            return _一次性特效加色材质;
        }

        // The additive particle shader is tried first, then "Sprites/Default". If neither is
        // found, null is returned and nothing is cached, so the next call searches again.
        Shader 加色着色器 = Shader.Find("Legacy Shaders/Particles/Additive");
        if (加色着色器 == null)
        {
            加色着色器 = Shader.Find("Sprites/Default");
        }
        if (加色着色器 == null)
        {
            return null;
        }

        _一次性特效加色材质 = new Material(加色着色器);
        return _一次性特效加色材质;
    }

    /// <summary>
    /// 获取箭矢连线使用的默认精灵材质
    /// </summary>
    public static Material 获取箭矢连线材质()
    {
        // This cache is separate from the additive one and only ever uses "Sprites/Default", so
        // line renderers do not get the additive blend.
        if (_箭矢连线材质 != null)
        {
            return _箭矢连线材质;
        }

        Shader 线条着色器 = Shader.Find("Sprites/Default");
        if (线条着色器 == null)
        {
            return null;
        }

        _箭矢连线材质 = new Material(线条着色器);
        return _箭矢连线材质;
    }

    /// <summary>
    /// 战争女神常驻特效容器字典
    /// </summary>
    private static readonly Dictionary<int, GameObject> _战争女神特效容器 = new Dictionary<int, GameObject>();
    /// <summary>
    /// 站桩施法常驻特效容器字典
    /// </summary>
    private static readonly Dictionary<int, GameObject> _站桩施法特效容器 = new Dictionary<int, GameObject>();
    /// <summary>
    /// 常驻特效刷新时间字典
    /// </summary>
    private static readonly Dictionary<int, float> _常驻特效上次刷新时间 = new Dictionary<int, float>();

    /// <summary>
    /// 常驻特效刷新间隔（秒）
    /// </summary>
    private const float 常驻特效刷新间隔 = 0.2f;
    /// <summary>
    /// Both materials are created lazily by their getters and live for the rest of the session in
    /// these static fields.
    /// </summary>
    private static Material _一次性特效加色材质;
    private static Material _箭矢连线材质;

    /// <summary>
    /// 公共代理单例
    /// </summary>
    public static readonly 幻化特效代理 Instance = new 幻化特效代理();
}

/// <summary>
/// 幻化特效代理类
/// </summary>
public class 幻化特效代理
{
    /// <summary>
    /// 应用火法师特效
    /// </summary>
    public void 应用火法师特效(UnityEngine.GameObject 子弹对象, bool 是奥术球 = false)
    {
        // Each proxy method forwards its arguments unchanged to the static method of the same
        // name. It adds no state or checks.
        幻化特效管理器.应用火法师特效(子弹对象, 是奥术球);
    }

    /// <summary>
    /// 应用森之妖精特效
    /// </summary>
    public void 应用森之妖精特效(UnityEngine.GameObject 子弹对象, character 释放者)
    {
        幻化特效管理器.应用森之妖精特效(子弹对象, 释放者);
    }

    /// <summary>
    /// 魅魔术 - 击中怪物特效（暗紫色+粉色魅魔光）
    /// </summary>
    public void 播放魅魔特效(UnityEngine.Vector3 位置)
    {
        幻化特效管理器.播放魅魔特效(位置);
    }

    /// <summary>
    /// 播放白毛修女特效
    /// </summary>
    public void 播放白毛修女特效(UnityEngine.Vector3 位置)
    {
        幻化特效管理器.播放白毛修女特效(位置);
    }

    /// <summary>
    /// 播放破绽特效
    /// </summary>
    public void 播放破绽特效(UnityEngine.Vector3 位置)
    {
        幻化特效管理器.播放破绽特效(位置);
    }

    /// <summary>
    /// 播放战争女神层数强化特效
    /// </summary>
    public void 播放战争女神进阶特效(UnityEngine.Vector3 位置, int 层数)
    {
        幻化特效管理器.播放战争女神进阶特效(位置, 层数);
    }

    /// <summary>
    /// 播放剧毒之箭特效
    /// </summary>
    public void 播放剧毒之箭特效(UnityEngine.Vector3 位置, int 层数)
    {
        幻化特效管理器.播放剧毒之箭特效(位置, 层数);
    }

    /// <summary>
    /// 王之宝库 - 拾取特效
    /// </summary>
    public void 播放王之宝库特效(UnityEngine.Vector3 位置)
    {
        // The one-argument overload lets the manager choose the random door position above the
        // drop point.
        幻化特效管理器.播放王之宝库特效(位置);
    }

    /// <summary>
    /// 王之宝库 - 拾取特效（落点 + 门位置）
    /// </summary>
    public void 播放王之宝库特效(UnityEngine.Vector3 落点, UnityEngine.Vector3 门位置)
    {
        幻化特效管理器.播放王之宝库特效(落点, 门位置);
    }

    /// <summary>
    /// 播放物理学特效
    /// </summary>
    public void 播放物理学特效(UnityEngine.Vector3 受击者位置, UnityEngine.Vector3 攻击者位置)
    {
        幻化特效管理器.播放物理学特效(受击者位置, 攻击者位置);
    }
}
