/*
 * Plays short procedural sprite effects for combat and affix events, and places prefab or
 * container effects on one shared layer. Each public 播放…特效 method combines fixed calls to a few
 * core primitives (ring, flash, ray, spiral, dot, shard). Every primitive first passes a per-type,
 * per-grid-cell cooldown, then takes pooled objects from 创建特效对象, which enforces live-object,
 * per-frame and shared-budget caps. Each object's SpriteRenderer is driven by a DOTween sequence
 * whose OnComplete hands the object back to 销毁特效对象 for reuse. The strength factor from 获取特效强度系数
 * scales counts, sizes and durations throughout.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// 词缀系统特效助手：统一管理词缀触发时的程序化特效生成。
/// </summary>
public static class AffixVFXHelper
{
    /// <summary>
    /// Every world scale of the core primitives is multiplied by this value, and 钳制单粒子尺寸 also uses
    /// it as the upper bound, so a ring with endScale 1.4 ends at 0.224 world units and no clamped
    /// size exceeds 0.16.
    /// </summary>
    private const float 尺寸倍率 = 0.16f; // 特效统一尺寸乘数（16%）
    /// <summary>
    /// 调整透明 multiplies every colour's alpha by this value, so an alpha of 1 is drawn at 0.5.
    /// </summary>
    private const float 透明倍率 = 0.5f; // 特效统一透明乘数（50%）
    /// <summary>
    /// This is the base cap on live pooled objects, scaled by strength in 允许创建特效: at strength 0 it
    /// is max(8, round(20*0.45)) = 9, and at strength 1 it is 20.
    /// </summary>
    private const int 最大存活特效对象数 = 20;
    /// <summary>
    /// This is the base cap on creations per frame: round(5*0.55) = 3 at strength 0, and 5 at
    /// strength 1.
    /// </summary>
    private const int 每帧最大创建数 = 5;
    /// <summary>
    /// This is the base cooldown in seconds for one type in one grid cell, scaled by strength:
    /// 0.08*1.15 = 0.092 at strength 0 and 0.08*0.85 = 0.068 at strength 1.
    /// </summary>
    private const float 同位置同类型特效最小间隔 = 0.08f;
    /// <summary>
    /// Positions are rounded to cells of this many world units before throttling, so two calls
    /// closer than this can still share one cooldown key.
    /// </summary>
    private const float 同位置特效网格尺寸 = 0.25f;
    /// <summary>
    /// 允许创建特效 increments this count. It is decremented only by 回收程序化特效预算 and by the failure path in
    /// 创建特效对象; pushing an object back into the pool in 销毁特效对象 leaves it unchanged.
    /// </summary>
    private static int _当前存活特效对象数 = 0;
    /// <summary>
    /// Holds the frame number of the latest creation check; when Time.frameCount differs, 允许创建特效
    /// resets 当前帧创建数 to zero.
    /// </summary>
    private static int _上次创建帧 = -1;
    private static int _当前帧创建数 = 0;
    /// <summary>
    /// Maps a throttle key from 计算同位同类节流键 to the Time.time at which that type may play again in
    /// that cell.
    /// </summary>
    private static readonly Dictionary<int, float> _同位同类特效冷却到期 = new Dictionary<int, float>();
    /// <summary>
    /// This is a reusable scratch list for expired keys, because a Dictionary cannot be changed
    /// while it is being enumerated.
    /// </summary>
    private static readonly List<int> _待移除特效节流键 = new List<int>(64);
    /// <summary>
    /// A value of -1 means no sweep has run yet, which makes the next call to 清理同位同类节流缓存 sweep at
    /// once.
    /// </summary>
    private static int _特效节流上次清理帧 = -1;
    /// <summary>
    /// Maps a pool key (the 程序化特效池节点 key, or the object name) to a stack of inactive objects that
    /// can be reused.
    /// </summary>
    private static readonly Dictionary<string, Stack<GameObject>> _程序化特效对象池 =
        new Dictionary<string, Stack<GameObject>>();
    
    // 缓存附加材质，避免重复Find
    private static Material _addMaterial;
    /// <summary>
    /// These three sprites are generated on first use by the 获取…Sprite getters and kept for the
    /// process lifetime.
    /// </summary>
    private static Sprite _圆形Sprite;
    private static Sprite _圆环Sprite;
    private static Sprite _光芒Sprite;

    /// <summary>
    /// Destroys every pooled object and empties the pool and throttle tables. The live and
    /// per-frame counters are left untouched, and so are the cached sprites and the material; the
    /// live count therefore keeps whatever value it had.
    /// </summary>
    public static void 清理静态缓存()
    {
        foreach (KeyValuePair<string, Stack<GameObject>> entry in _程序化特效对象池)
        {
            // A pool entry whose stack is null is skipped rather than dereferenced.
            if (entry.Value == null)
            {
                continue;
            }
            while (entry.Value.Count > 0)
            {
                GameObject go = entry.Value.Pop();
                // Unity's overloaded null check also catches objects that were already destroyed,
                // such as those lost in a scene unload, so Destroy is never called on them.
                if (go != null)
                {
                    Object.Destroy(go);
                }
            }
        }
        _程序化特效对象池.Clear();
        _同位同类特效冷却到期.Clear();
        _待移除特效节流键.Clear();
        // Setting this to -1 makes the next throttle check sweep immediately instead of waiting
        // out the 60-frame interval.
        _特效节流上次清理帧 = -1;
    }

    /// <summary>
    /// SubsystemRegistration runs before the first scene loads, so the counters start at zero even
    /// when static fields survive between play sessions. Only the counters are reset here; the pool
    /// and throttle dictionaries are emptied by 清理静态缓存.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void 重置程序化特效运行时状态()
    {
        _当前存活特效对象数 = 0;
        _上次创建帧 = -1;
        _当前帧创建数 = 0;
        _特效节流上次清理帧 = -1;
    }

    /// <summary>
    /// Limits a scale to the range [0, 尺寸倍率]: for example 0.2 becomes 0.16, and -0.1 becomes 0.
    /// </summary>
    private static float 钳制单粒子尺寸(float 尺寸)
    {
        return Mathf.Clamp(尺寸, 0f, 尺寸倍率);
    }

    /// <summary>
    /// All four fields are clamped because the one that takes effect depends on the curve's mode
    /// (constant, two constants, or a curve times its multiplier).
    /// </summary>
    private static ParticleSystem.MinMaxCurve 钳制单粒子尺寸曲线(ParticleSystem.MinMaxCurve 曲线)
    {
        曲线.constant = 钳制单粒子尺寸(曲线.constant);
        曲线.constantMin = 钳制单粒子尺寸(曲线.constantMin);
        曲线.constantMax = 钳制单粒子尺寸(曲线.constantMax);
        曲线.curveMultiplier = 钳制单粒子尺寸(曲线.curveMultiplier);
        return 曲线;
    }

    /// <summary>
    /// Callers pass the value as the t of Mathf.Lerp, and Mathf.Lerp clamps t to [0,1], so the
    /// scaling formulas stay within their two bounds whatever this returns.
    /// </summary>
    public static float 获取特效强度系数()
    {
        return BOSS_VFX辅助.获取共享特效强度系数();
    }

    /// <summary>
    /// When this returns true, 创建统一特效容器, 实例化到统一特效层 and 允许创建特效 all refuse, so no new effect object
    /// is made.
    /// </summary>
    private static bool 应屏蔽特效()
    {
        return 设置UI.特效已屏蔽;
    }

    /// <summary>
    /// The x and y positions are quantised to grid cells and z is ignored. For example (0.3, -0.1)
    /// gives cells (round(1.2), round(-0.4)) = (1, 0). The cell is then hashed together with the
    /// type string, and int overflow wraps because C# arithmetic is unchecked by default.
    /// </summary>
    private static int 计算同位同类节流键(string 类型键, Vector3 位置)
    {
        // Mathf.Max keeps the divisor away from zero if the grid constant is ever set to 0.
        float 网格 = Mathf.Max(0.01f, 同位置特效网格尺寸);
        int 网格X = Mathf.RoundToInt(位置.x / 网格);
        int 网格Y = Mathf.RoundToInt(位置.y / 网格);
        return ((527 + (类型键?.GetHashCode() ?? 0)) * 31 + 网格X) * 31 + 网格Y;
    }

    /// <summary>
    /// Runs at most once every 60 frames. It removes entries whose expiry has passed, and empties
    /// the whole table if more than 2048 entries are still live, so the dictionary cannot grow
    /// without bound.
    /// </summary>
    private static void 清理同位同类节流缓存()
    {
        int 当前帧 = Time.frameCount;
        if (_特效节流上次清理帧 >= 0 && 当前帧 - _特效节流上次清理帧 < 60)
        {
            return;
        }

        _特效节流上次清理帧 = 当前帧;
        if (_同位同类特效冷却到期.Count == 0)
        {
            return;
        }

        float 当前时间 = Time.time;
        _待移除特效节流键.Clear();
        foreach (KeyValuePair<int, float> 冷却项 in _同位同类特效冷却到期)
        {
            if (冷却项.Value <= 当前时间)
            {
                _待移除特效节流键.Add(冷却项.Key);
            }
        }

        for (int i = 0; i < _待移除特效节流键.Count; i++)
        {
            _同位同类特效冷却到期.Remove(_待移除特效节流键[i]);
        }

        if (_同位同类特效冷却到期.Count > 2048)
        {
            _同位同类特效冷却到期.Clear();
        }
    }

    /// <summary>
    /// Returns false while the key's cooldown is still running. Otherwise it records a new expiry
    /// and returns true. The expiry is recorded before any object is created, so a later refusal by
    /// 创建特效对象 still uses up the slot. Because the key joins the type string with the cell, two
    /// calls to the same primitive that land in one cell within the cooldown produce only the
    /// first.
    /// </summary>
    private static bool 允许同位同类特效(string 类型键, Vector3 位置)
    {
        清理同位同类节流缓存();

        int 节流键 = 计算同位同类节流键(类型键, 位置);
        float 当前时间 = Time.time;
        if (_同位同类特效冷却到期.TryGetValue(节流键, out float 冷却到期) && 当前时间 < 冷却到期)
        {
            return false;
        }

        float 特效强度 = 获取特效强度系数();
        float 冷却时间 = 同位置同类型特效最小间隔 * Mathf.Lerp(1.15f, 0.85f, 特效强度);
        // The 0.02-second floor keeps the cooldown from ever reaching zero.
        _同位同类特效冷却到期[节流键] = 当前时间 + Mathf.Max(0.02f, 冷却时间);
        return true;
    }

    #region 战斗节拍核心特效 Public Methods

    /// <summary>
    /// The combo effects below pass fixed colours, scales and durations to the primitives. Each
    /// ring's end colour has alpha 0, so the ring fades while it grows, and the final int is the
    /// requested sort order for that ring.
    /// </summary>
    public static void 播放暴击风暴特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(1f, 0.85f, 0.1f, 1f), new Color(1f, 0.5f, 0f, 0f), 0.08f, 1.4f, 0.4f, 18);
        播放圆环扩散特效(位置, new Color(1f, 1f, 0.8f, 0.7f), new Color(1f, 0.9f, 0.3f, 0f), 0.05f, 1.0f, 0.35f, 19);
        播放闪光核心特效(位置, new Color(1f, 1f, 0.7f, 1f), 0.28f, 0.35f);
        播放光芒放射特效(位置, new Color(1f, 0.9f, 0.3f, 1f), 8, 0.6f, 0.4f);
        播放碎片粒子特效(位置, new Color(1f, 0.85f, 0.2f, 1f), 6, 0.7f, 0.45f);
    }

    public static void 播放末日审判特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(1f, 0.08f, 0.08f, 1f), new Color(0.7f, 0f, 0f, 0f), 0.08f, 1.3f, 0.6f, 15);
        播放圆环扩散特效(位置, new Color(1f, 0.25f, 0.12f, 1f), new Color(0.9f, 0f, 0f, 0f), 0.06f, 1.2f, 0.48f, 16);
        播放圆环扩散特效(位置, new Color(1f, 0.5f, 0.1f, 1f), new Color(1f, 0.2f, 0f, 0f), 0.04f, 1.0f, 0.38f, 17);
        播放闪光核心特效(位置, new Color(1f, 0.4f, 0.15f, 1f), 0.45f, 0.45f);
        播放光芒放射特效(位置, new Color(1f, 0.3f, 0.12f, 1f), 8, 0.9f, 0.5f);
        播放碎片粒子特效(位置, new Color(1f, 0.25f, 0.18f, 1f), 8, 1.0f, 0.6f);
        播放螺旋光环特效(位置, new Color(1f, 0.18f, 0.12f, 1f), 0.15f, 1.0f, 0.55f);
    }

    public static void 播放连锁反应特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(1f, 0.45f, 0.1f, 1f), new Color(1f, 0.2f, 0f, 0f), 0.06f, 1.3f, 0.45f, 17);
        播放圆环扩散特效(位置, new Color(1f, 0.8f, 0.25f, 1f), new Color(1f, 0.45f, 0f, 0f), 0.04f, 1.0f, 0.38f, 18);
        播放闪光核心特效(位置, new Color(1f, 0.9f, 0.35f, 1f), 0.3f, 0.35f);
        播放光芒放射特效(位置, new Color(1f, 0.65f, 0.2f, 1f), 8, 0.6f, 0.4f);
        播放碎片粒子特效(位置, new Color(1f, 0.55f, 0.2f, 1f), 7, 0.85f, 0.5f);
    }

    public static void 播放灵魂裂变特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.65f, 0.1f, 1f, 1f), new Color(0.4f, 0f, 1f, 0f), 0.06f, 1.3f, 0.45f, 17);
        播放圆环扩散特效(位置, new Color(0.9f, 0.4f, 1f, 1f), new Color(0.55f, 0.12f, 1f, 0f), 0.04f, 1.0f, 0.38f, 18);
        播放闪光核心特效(位置, new Color(1f, 0.6f, 1f, 1f), 0.3f, 0.35f);
        播放碎片粒子特效(位置, new Color(0.8f, 0.3f, 1f, 1f), 6, 0.75f, 0.5f);
    }

    /// <summary>
    /// The green-tinted dots and flash are drawn at the same point with no throttle of their own,
    /// so repeated calls are limited only by the "Dot" and "Flash" cooldowns.
    /// </summary>
    public static void 播放急救本能特效(Vector3 位置)
    {
        播放上浮光点特效(位置, new Color(0.2f, 1f, 0.4f, 1f), 4, 0.7f);
        播放闪光核心特效(位置, new Color(0.3f, 1f, 0.5f, 0.9f), 0.35f, 0.5f);
    }

    /// <summary>
    /// An extra cooldown under its own type key runs before the primitives. A burst of calls at one
    /// spot within about 0.07–0.09 seconds therefore plays once, before the primitives' own keys
    /// are even checked.
    /// </summary>
    public static void 播放不屈意志特效(Vector3 位置)
    {
        if (!允许同位同类特效("不屈意志", 位置))
        {
            return;
        }

        播放圆环扩散特效(位置, new Color(1f, 0.92f, 0.45f, 0.7f), new Color(1f, 0.88f, 0.2f, 0f), 0.08f, 0.42f, 0.22f, 25);
        播放闪光核心特效(位置, new Color(1f, 0.98f, 0.75f, 0.75f), 0.12f, 0.18f);
    }

    public static void 播放应急护盾特效(Vector3 位置)
    {
        if (!允许同位同类特效("应急护盾", 位置))
        {
            return;
        }

        播放圆环扩散特效(位置, new Color(0.45f, 0.8f, 1f, 0.75f), new Color(0.4f, 0.55f, 1f, 0f), 0.07f, 0.36f, 0.2f, 24);
        播放闪光核心特效(位置, new Color(0.75f, 0.92f, 1f, 0.8f), 0.1f, 0.16f);
    }

    public static void 播放时间裂缝特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0f, 0.95f, 0.9f, 0.85f), new Color(0f, 0.7f, 1f, 0f), 0.1f, 1.1f, 0.55f, 20);
        播放上浮光点特效(位置, new Color(0.3f, 1f, 0.95f, 1f), 4, 0.7f);
    }

    public static void 播放灵魂收割特效(Vector3 位置)
    {
        播放上浮光点特效(位置, new Color(0.6f, 0f, 1f, 1f), 5, 0.6f);
        播放闪光核心特效(位置, new Color(0.75f, 0.1f, 1f, 0.9f), 0.3f, 0.4f);
    }

    public static void 播放命运齿轮叠层特效(Vector3 位置)
    {
        播放闪光核心特效(位置, new Color(0.9f, 0.85f, 1f, 1f), 0.2f, 0.25f);
    }

    public static void 播放命运之刃叠层特效(Vector3 位置)
    {
        播放碎片粒子特效(位置, new Color(1f, 0.3f, 0.05f, 1f), 4, 0.5f, 0.4f);
        播放闪光核心特效(位置, new Color(1f, 0.6f, 0.1f, 1f), 0.18f, 0.25f);
    }

    public static void 播放净化之光特效(Vector3 位置)
    {
        播放碎片粒子特效(位置, new Color(1f, 1f, 0.9f, 1f), 5, 0.5f, 0.6f);
        播放闪光核心特效(位置, new Color(1f, 1f, 0.8f, 1f), 0.35f, 0.4f);
    }

    public static void 播放死灵铠甲特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.2f, 0.9f, 0.3f, 0.8f), new Color(0.1f, 0.5f, 0.1f, 0f), 0.15f, 0.9f, 0.5f, 20);
    }

    /// <summary>
    /// Flashes mark both end points, and six smaller flashes sit at t = 1/7 … 6/7 along the
    /// segment. All of them share the "Flash" cooldown, so points that round to the same grid cell
    /// collapse into one.
    /// </summary>
    public static void 播放伪人偷取特效(Vector3 起点, Vector3 终点)
    {
        播放闪光核心特效(起点, new Color(0.75f, 0.1f, 1f, 0.9f), 0.22f, 0.28f);
        播放闪光核心特效(终点, new Color(0.9f, 0.2f, 0.3f, 0.95f), 0.28f, 0.32f);
        for (int i = 1; i <= 6; i++)
        {
            float t = i / 7f;
            播放闪光核心特效(Vector3.Lerp(起点, 终点, t), new Color(0.85f, 0.2f, 1f, 0.7f), 0.08f, 0.18f);
        }
    }

    /// <summary>
    /// Passes the same point as both start and end, so every flash of the two-point overload
    /// targets one cell.
    /// </summary>
    public static void 播放伪人偷取特效(Vector3 位置)
    {
        播放伪人偷取特效(位置, 位置);
    }

    public static void 播放披萨治疗特效(Vector3 位置)
    {
        播放上浮光点特效(位置, new Color(1f, 0.85f, 0.25f, 1f), 5, 0.6f);
        播放闪光核心特效(位置, new Color(1f, 0.95f, 0.55f, 0.95f), 0.3f, 0.35f);
    }

    public static void 播放替罪触发特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.8f, 0.3f, 1f, 1f), new Color(0.5f, 0.1f, 0.8f, 0f), 0.06f, 1.4f, 0.55f, 17);
        播放圆环扩散特效(位置, new Color(1f, 0.9f, 0.2f, 0.9f), new Color(1f, 0.6f, 0f, 0f), 0.04f, 1.0f, 0.4f, 18);
        播放闪光核心特效(位置, new Color(0.9f, 0.6f, 1f, 1f), 0.4f, 0.4f);
        播放光芒放射特效(位置, new Color(0.85f, 0.4f, 1f, 1f), 8, 0.65f, 0.45f);
        播放上浮光点特效(位置, new Color(0.8f, 0.5f, 1f, 1f), 6, 0.7f);
    }

    public static void 播放复活触发特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(1f, 0.98f, 0.7f, 1f), new Color(1f, 0.85f, 0.2f, 0f), 0.08f, 1.6f, 0.6f, 16);
        播放圆环扩散特效(位置, new Color(1f, 1f, 1f, 0.85f), new Color(0.9f, 0.9f, 1f, 0f), 0.06f, 1.2f, 0.45f, 17);
        播放闪光核心特效(位置, new Color(1f, 1f, 0.9f, 1f), 0.55f, 0.5f);
        播放光芒放射特效(位置, new Color(1f, 0.9f, 0.3f, 1f), 8, 0.7f, 0.55f);
        播放上浮光点特效(位置, new Color(1f, 0.95f, 0.5f, 1f), 10, 0.8f);
        播放碎片粒子特效(位置, new Color(1f, 0.9f, 0.3f, 1f), 8, 0.7f, 0.55f);
    }

    public static void 播放振金盾冲击特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.45f, 0.8f, 1f, 1f), new Color(0.2f, 0.5f, 1f, 0f), 0.06f, 1.3f, 0.35f, 16);
        播放圆环扩散特效(位置, new Color(0.75f, 0.98f, 1f, 1f), new Color(0.4f, 0.75f, 1f, 0f), 0.04f, 1.1f, 0.3f, 17);
        播放圆环扩散特效(位置, new Color(0.95f, 1f, 1f, 1f), new Color(0.75f, 0.98f, 1f, 0f), 0.02f, 0.8f, 0.25f, 18);
        播放闪光核心特效(位置, new Color(1f, 1f, 1f, 1f), 0.38f, 0.32f);
        播放光芒放射特效(位置, new Color(0.65f, 0.92f, 1f, 1f), 8, 0.75f, 0.35f);
        播放碎片粒子特效(位置, new Color(0.85f, 0.98f, 1f, 1f), 7, 1.0f, 0.45f);
    }

    public static void 播放兔子炸弹特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(1f, 0.5f, 0.18f, 1f), new Color(1f, 0.15f, 0.05f, 0f), 0.05f, 1.3f, 0.4f, 16);
        播放圆环扩散特效(位置, new Color(1f, 0.75f, 0.3f, 1f), new Color(1f, 0.4f, 0.12f, 0f), 0.03f, 1.0f, 0.33f, 17);
        播放圆环扩散特效(位置, new Color(1f, 0.92f, 0.55f, 1f), new Color(1f, 0.7f, 0.25f, 0f), 0.02f, 0.7f, 0.28f, 18);
        播放闪光核心特效(位置, new Color(1f, 0.88f, 0.5f, 1f), 0.35f, 0.32f);
        播放光芒放射特效(位置, new Color(1f, 0.6f, 0.25f, 1f), 7, 0.65f, 0.38f);
        播放碎片粒子特效(位置, new Color(1f, 0.55f, 0.2f, 1f), 7, 0.9f, 0.48f);
    }

    public static void 播放火焰增伤特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(1f, 0.45f, 0.1f, 0.95f), new Color(1f, 0.15f, 0f, 0f), 0.05f, 0.9f, 0.24f, 18);
        // The flash is lifted 0.12 units above the ring's centre, which puts it in a different
        // grid cell from the ring when the position sits near a cell boundary.
        播放闪光核心特效(位置 + Vector3.up * 0.12f, new Color(1f, 0.75f, 0.3f, 1f), 0.24f, 0.18f);
        播放上浮光点特效(位置, new Color(1f, 0.5f, 0.15f, 1f), 4, 0.5f);
    }

    public static void 播放冰霜增伤特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.6f, 0.9f, 1f, 0.95f), new Color(0.2f, 0.6f, 1f, 0f), 0.05f, 0.9f, 0.26f, 18);
        播放闪光核心特效(位置, new Color(0.85f, 0.97f, 1f, 1f), 0.22f, 0.2f);
        播放碎片粒子特效(位置, new Color(0.7f, 0.92f, 1f, 1f), 6, 0.5f, 0.3f);
    }

    public static void 播放雷电增伤特效(Vector3 位置)
    {
        播放雷袭特效(位置);
    }

    /// <summary>
    /// 播放雷电增伤特效 forwards here, so both names produce the same visual and share the same throttle
    /// keys.
    /// </summary>
    public static void 播放雷袭特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.78f, 0.92f, 1f, 0.95f), new Color(0.18f, 0.5f, 1f, 0f), 0.05f, 0.9f, 0.22f, 18);
        播放闪光核心特效(位置 + Vector3.up * 0.18f, new Color(0.96f, 0.98f, 1f, 1f), 0.24f, 0.16f);
        播放光芒放射特效(位置, new Color(0.5f, 0.8f, 1f, 1f), 8, 0.6f, 0.22f);
        播放碎片粒子特效(位置, new Color(0.7f, 0.9f, 1f, 1f), 7, 0.55f, 0.28f);
    }

    public static void 播放神圣增伤特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(1f, 0.95f, 0.6f, 0.95f), new Color(1f, 0.85f, 0.3f, 0f), 0.05f, 0.9f, 0.26f, 18);
        播放闪光核心特效(位置, new Color(1f, 1f, 0.85f, 1f), 0.24f, 0.2f);
        播放光芒放射特效(位置, new Color(1f, 0.9f, 0.45f, 1f), 6, 0.45f, 0.25f);
    }

    public static void 播放黑暗增伤特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.45f, 0.1f, 0.6f, 0.95f), new Color(0.2f, 0f, 0.35f, 0f), 0.05f, 0.9f, 0.28f, 18);
        播放闪光核心特效(位置, new Color(0.6f, 0.2f, 0.8f, 1f), 0.22f, 0.22f);
        播放碎片粒子特效(位置, new Color(0.4f, 0.05f, 0.55f, 1f), 6, 0.5f, 0.32f);
    }

    public static void 播放物理增伤特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.9f, 0.88f, 0.82f, 0.9f), new Color(0.6f, 0.58f, 0.55f, 0f), 0.05f, 0.8f, 0.22f, 18);
        播放碎片粒子特效(位置, new Color(0.95f, 0.92f, 0.85f, 1f), 6, 0.55f, 0.28f);
    }

    public static void 播放魔法增伤特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.4f, 0.6f, 1f, 0.95f), new Color(0.55f, 0.25f, 1f, 0f), 0.05f, 0.9f, 0.26f, 18);
        播放闪光核心特效(位置, new Color(0.7f, 0.75f, 1f, 1f), 0.22f, 0.2f);
        播放螺旋光环特效(位置, new Color(0.55f, 0.5f, 1f, 1f), 0.08f, 0.6f, 0.3f);
    }

    public static void 播放移速增伤特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.35f, 1f, 0.85f, 0.9f), new Color(0.1f, 0.8f, 0.6f, 0f), 0.05f, 0.8f, 0.22f, 18);
        播放碎片粒子特效(位置, new Color(0.5f, 1f, 0.9f, 1f), 5, 0.6f, 0.26f);
    }

    #endregion

    #region 词缀核心特效 Public Methods

    /// <summary>
    /// Draws one ring at the victim and one at the absorber, then seven flashes along the path at t
    /// = (i+1)/8. At t = 0.5, for example, the flash has alpha 0.95 - 0.25 = 0.7, size 0.1 and
    /// duration 0.27, so dots grow larger, fainter and longer toward the absorber before a final
    /// flash at the absorber.
    /// </summary>
    public static void 播放吸血触发特效(Vector3 受害者位置, Vector3 吸收者位置)
    {
        播放圆环扩散特效(受害者位置, new Color(0.9f, 0.1f, 0.1f, 1f), new Color(0.6f, 0f, 0f, 0f), 0.06f, 1.1f, 0.38f, 18);
        播放圆环扩散特效(吸收者位置, new Color(1f, 0.3f, 0.3f, 1f), new Color(0.8f, 0f, 0.1f, 0f), 0.1f, 0.6f, 0.45f, 19);

        const int 光点数量 = 7;
        for (int i = 0; i < 光点数量; i++)
        {
            float t = (i + 1f) / (光点数量 + 1f);
            Vector3 光点位置 = Vector3.Lerp(受害者位置, 吸收者位置, t);
            float 透明 = 0.95f - t * 0.5f;
            float 尺寸 = 0.08f + t * 0.04f;
            float 持续 = 0.22f + t * 0.1f;
            播放闪光核心特效(光点位置, new Color(0.95f, 0.15f, 0.2f, 透明), 尺寸, 持续);
        }

        播放闪光核心特效(吸收者位置, new Color(1f, 0.35f, 0.4f, 1f), 0.28f, 0.38f);
    }

    /// <summary>
    /// With a single position, both rings and every path flash land in one cell.
    /// </summary>
    public static void 播放吸血触发特效(Vector3 位置)
    {
        播放吸血触发特效(位置, 位置);
    }

    public static void 播放治疗触发特效(Vector3 位置, float 治疗量 = 0f)
    {
        播放圆环扩散特效(位置, new Color(0.15f, 1f, 0.35f, 1f), new Color(0.05f, 0.65f, 0.15f, 0f), 0.06f, 1.2f, 0.48f, 18);
        播放圆环扩散特效(位置, new Color(0.5f, 1f, 0.6f, 1f), new Color(0.2f, 0.85f, 0.35f, 0f), 0.04f, 0.7f, 0.38f, 19);
        播放闪光核心特效(位置, new Color(0.6f, 1f, 0.7f, 1f), 0.22f, 0.35f);
        播放光芒放射特效(位置, new Color(0.35f, 1f, 0.5f, 1f), 6, 0.4f, 0.45f);
        播放上浮光点特效(位置, new Color(0.3f, 1f, 0.5f, 1f), 6, 0.58f);
    }

    public static void 播放法力回复特效(Vector3 位置, float 回复量 = 0f)
    {
        播放圆环扩散特效(位置, new Color(0.15f, 0.55f, 1f, 1f), new Color(0.05f, 0.35f, 0.9f, 0f), 0.06f, 1.1f, 0.42f, 18);
        播放圆环扩散特效(位置, new Color(0.45f, 0.85f, 1f, 1f), new Color(0.2f, 0.6f, 1f, 0f), 0.04f, 0.65f, 0.35f, 19);
        播放闪光核心特效(位置, new Color(0.55f, 0.9f, 1f, 1f), 0.2f, 0.32f);
        播放光芒放射特效(位置, new Color(0.3f, 0.75f, 1f, 1f), 6, 0.35f, 0.4f);
        播放上浮光点特效(位置, new Color(0.3f, 0.7f, 1f, 1f), 5, 0.52f);
    }

    public static void 播放护盾激活特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.3f, 0.6f, 1f, 1f), new Color(0.1f, 0.35f, 0.9f, 0f), 0.4f, 0.9f, 0.55f, 18);
        播放圆环扩散特效(位置, new Color(0.5f, 0.85f, 1f, 0.9f), new Color(0.2f, 0.55f, 1f, 0f), 0.3f, 0.7f, 0.45f, 19);
        播放圆环扩散特效(位置, new Color(0.7f, 0.95f, 1f, 1f), new Color(0.5f, 0.85f, 1f, 0f), 0.15f, 0.5f, 0.35f, 20);
        播放闪光核心特效(位置, new Color(0.7f, 0.95f, 1f, 1f), 0.35f, 0.42f);
        播放光芒放射特效(位置, new Color(0.4f, 0.8f, 1f, 1f), 8, 0.5f, 0.45f);
    }

    public static void 播放减伤屏障特效(Vector3 位置)
    {
        if (!允许同位同类特效("减伤屏障", 位置))
        {
            return;
        }

        播放圆环扩散特效(位置, new Color(0.55f, 0.82f, 1f, 0.72f), new Color(0.35f, 0.62f, 1f, 0f), 0.07f, 0.34f, 0.24f, 22);
        播放闪光核心特效(位置, new Color(0.85f, 0.95f, 1f, 0.8f), 0.12f, 0.2f);
    }

    public static void 播放反伤尖刺特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(1f, 0.15f, 0.1f, 1f), new Color(0.8f, 0f, 0f, 0f), 0.08f, 1.2f, 0.42f, 19);
        播放圆环扩散特效(位置, new Color(1f, 0.4f, 0.3f, 1f), new Color(1f, 0.15f, 0.1f, 0f), 0.04f, 0.6f, 0.32f, 20);
        播放闪光核心特效(位置, new Color(1f, 0.45f, 0.4f, 1f), 0.28f, 0.35f);
        播放光芒放射特效(位置, new Color(1f, 0.3f, 0.2f, 1f), 8, 0.5f, 0.38f);
        播放碎片粒子特效(位置, new Color(1f, 0.3f, 0.2f, 1f), 8, 0.7f, 0.48f);
    }

    public static void 播放超级暴击特效(Vector3 位置)
    {
        if (!允许同位同类特效("超级暴击", 位置))
        {
            return;
        }

        播放圆环扩散特效(位置, new Color(1f, 0.72f, 0.15f, 0.95f), new Color(0.85f, 0.38f, 0.05f, 0f), 0.06f, 0.55f, 0.28f, 16);
        播放圆环扩散特效(位置, new Color(1f, 0.88f, 0.42f, 0.9f), new Color(0.9f, 0.55f, 0.15f, 0f), 0.04f, 0.4f, 0.22f, 17);
        播放闪光核心特效(位置, new Color(1f, 0.82f, 0.35f, 0.9f), 0.18f, 0.24f);
    }

    public static void 播放混乱特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.7f, 0.2f, 1f, 0.8f), new Color(0.5f, 0f, 1f, 0f), 0.1f, 1.1f, 0.5f, 20);
        播放上浮光点特效(位置, new Color(0.8f, 0.3f, 1f, 1f), 5, 0.6f);
        播放闪光核心特效(位置, new Color(0.9f, 0.5f, 1f, 1f), 0.25f, 0.3f);
    }

    public static void 播放冷却缩减特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.7f, 0.3f, 1f, 0.75f), new Color(0.5f, 0f, 1f, 0f), 0.1f, 1.1f, 0.5f, 19);
        播放上浮光点特效(位置, new Color(0.8f, 0.4f, 1f, 1f), 5, 0.55f);
    }

    public static void 播放召唤骷髅特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.2f, 0.8f, 0.3f, 0.85f), new Color(0.1f, 0.5f, 0.1f, 0f), 0.15f, 1.2f, 0.6f, 20);
        播放上浮光点特效(位置, new Color(0.3f, 1f, 0.4f, 1f), 6, 0.7f);
        播放闪光核心特效(位置, new Color(0.4f, 1f, 0.5f, 0.9f), 0.4f, 0.45f);
    }

    /// <summary>
    /// The boolean only selects the palette. The flash adds 0.2 to the main colour's green channel,
    /// so the wolf palette's 0.3 becomes 0.5 and the other palette's 0.5 becomes 0.7.
    /// </summary>
    public static void 播放形态变换特效(Vector3 位置, bool 化身狼人)
    {
        Color 主色 = 化身狼人 ? new Color(0.5f, 0.3f, 0.1f, 1f) : new Color(0.9f, 0.5f, 0.7f, 1f);
        Color 辅色 = 化身狼人 ? new Color(0.7f, 0.4f, 0.1f, 0f) : new Color(1f, 0.7f, 0.8f, 0f);

        播放圆环扩散特效(位置, 主色, 辅色, 0.1f, 1.3f, 0.55f, 22);
        播放碎片粒子特效(位置, 主色, 8, 0.9f, 0.6f);
        播放闪光核心特效(位置, new Color(主色.r, 主色.g + 0.2f, 主色.b, 1f), 0.4f, 0.4f);
    }

    /// <summary>
    /// Diamonds use a cyan tint and a 0.35 flash; the other resource uses gold and a 0.3 flash. The
    /// duration and dot count are the same for both.
    /// </summary>
    public static void 播放资源获取特效(Vector3 位置, bool 是钻石)
    {
        Color 色彩 = 是钻石 ? new Color(0.3f, 0.9f, 1f, 1f) : new Color(1f, 0.85f, 0.2f, 1f);
        float 闪光尺寸 = 是钻石 ? 0.35f : 0.3f;
        播放闪光核心特效(位置, 色彩, 闪光尺寸, 0.4f);
        播放上浮光点特效(位置, 色彩, 4, 0.5f);
    }

    public static void 播放攻速提升特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.25f, 1f, 0.45f, 0.9f), new Color(0.05f, 0.7f, 0.25f, 0f), 0.06f, 1.1f, 0.4f, 18);
        播放碎片粒子特效(位置, new Color(0.35f, 1f, 0.55f, 1f), 6, 0.6f, 0.45f);
    }

    public static void 播放吸血鬼套装激活特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.65f, 0f, 0f, 1f), new Color(0.4f, 0f, 0f, 0f), 0.35f, 0.85f, 0.65f, 17);
        播放圆环扩散特效(位置, new Color(0.9f, 0.08f, 0.08f, 1f), new Color(0.6f, 0f, 0f, 0f), 0.2f, 0.6f, 0.5f, 18);
        播放圆环扩散特效(位置, new Color(1f, 0.3f, 0.3f, 1f), new Color(0.9f, 0.1f, 0.1f, 0f), 0.1f, 0.4f, 0.4f, 19);
        播放闪光核心特效(位置, new Color(1f, 0.25f, 0.25f, 1f), 0.35f, 0.48f);
        播放光芒放射特效(位置, new Color(0.9f, 0.15f, 0.15f, 1f), 8, 0.55f, 0.5f);
        播放上浮光点特效(位置, new Color(0.9f, 0.1f, 0.15f, 1f), 7, 0.7f);
    }

    public static void 播放月亮套装激活特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.34f, 0.56f, 1f, 0.62f), new Color(0.14f, 0.30f, 0.85f, 0f), 0.2f, 0.62f, 0.82f, 17);
        播放圆环扩散特效(位置, new Color(0.6f, 0.86f, 1f, 0.58f), new Color(0.28f, 0.52f, 0.98f, 0f), 0.14f, 0.46f, 0.72f, 18);
        播放圆环扩散特效(位置, new Color(0.82f, 0.95f, 1f, 0.68f), new Color(0.62f, 0.84f, 1f, 0f), 0.07f, 0.28f, 0.58f, 19);
        播放闪光核心特效(位置, new Color(0.8f, 0.95f, 1f, 0.78f), 0.2f, 0.58f);
        播放光芒放射特效(位置, new Color(0.52f, 0.78f, 1f, 0.72f), 5, 0.3f, 0.62f);
        播放螺旋光环特效(位置, new Color(0.66f, 0.86f, 1f, 0.58f), 0.05f, 0.34f, 0.74f);
        播放上浮光点特效(位置, new Color(0.58f, 0.82f, 1f, 0.68f), 4, 0.95f);
    }

    public static void 播放愚者降智特效(Vector3 位置)
    {
        播放圆环扩散特效(位置, new Color(0.8f, 0.3f, 1f, 1f), new Color(0.5f, 0f, 1f, 0f), 0.15f, 1.3f, 0.6f, 16);
        播放圆环扩散特效(位置, new Color(0.95f, 0.5f, 1f, 1f), new Color(0.65f, 0.2f, 1f, 0f), 0.1f, 1.0f, 0.48f, 17);
        播放圆环扩散特效(位置, new Color(1f, 0.75f, 1f, 1f), new Color(0.88f, 0.4f, 1f, 0f), 0.06f, 0.6f, 0.4f, 18);
        播放闪光核心特效(位置, new Color(1f, 0.7f, 1f, 1f), 0.38f, 0.42f);
        播放光芒放射特效(位置, new Color(0.88f, 0.4f, 1f, 1f), 8, 0.65f, 0.52f);
        播放螺旋光环特效(位置, new Color(0.85f, 0.35f, 1f, 1f), 0.12f, 0.85f, 0.55f);
        播放碎片粒子特效(位置, new Color(0.85f, 0.4f, 1f, 1f), 7, 0.9f, 0.6f);
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Returns the 子弹层 transform of 层级.Instance, or null when either is missing; a null parent
    /// leaves objects at the scene root.
    /// </summary>
    private static Transform 获取特效层()
    {
        if (层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            return 层级.Instance.子弹层;
        }

        return null;
    }

    public static Transform 获取统一特效层()
    {
        return 获取特效层();
    }

    /// <summary>
    /// Returns null when effects are blocked. Otherwise the container is marked as an effect root
    /// and parented to the effect layer without keeping its local transform. With a follow target,
    /// a 统一特效跟随器 is added and the container is placed at target + offset at once, so it is already
    /// in place on its first rendered frame. Without a target, 世界位置 is used and 偏移 is ignored.
    /// </summary>
    public static GameObject 创建统一特效容器(
        string 名称,
        Vector3 世界位置,
        Transform 跟随目标 = null,
        Vector3? 偏移 = null)
    {
        if (应屏蔽特效())
        {
            return null;
        }

        GameObject 容器 = new GameObject(名称);
        特效屏蔽工具.标记为特效根(容器);
        Transform 特效层 = 获取特效层();
        if (特效层 != null)
        {
            容器.transform.SetParent(特效层, false);
        }

        Vector3 偏移值 = 偏移 ?? Vector3.zero;
        if (跟随目标 != null)
        {
            统一特效跟随器 跟随器 = 容器.AddComponent<统一特效跟随器>();
            跟随器.初始化(跟随目标, 偏移值);
            容器.transform.position = 跟随目标.position + 偏移值;
        }
        else
        {
            容器.transform.position = 世界位置;
        }

        return 容器;
    }

    /// <summary>
    /// Returns null when effects are blocked or the prefab is null. The instance is created
    /// directly under the effect layer at the given world pose and is trimmed by 优化粒子系统树 with
    /// default values. It gets a 粒子特效自动销毁 set to non-pooled with a 0.2-second extra delay, unless
    /// the prefab already carries one.
    /// </summary>
    public static GameObject 实例化到统一特效层(
        GameObject 预制体,
        Vector3 世界位置,
        Quaternion 旋转)
    {
        if (应屏蔽特效())
        {
            return null;
        }

        if (预制体 == null)
        {
            return null;
        }

        Transform 特效层 = 获取特效层();
        GameObject 实例 = Object.Instantiate(预制体, 世界位置, 旋转, 特效层);
        特效屏蔽工具.标记为特效根(实例);
        优化粒子系统树(实例, 0.72f, 32, 0.72f);
        if (实例.GetComponent<粒子特效自动销毁>() == null)
        {
            粒子特效自动销毁 自动销毁 = 实例.AddComponent<粒子特效自动销毁>();
            自动销毁.使用对象池 = false;
            自动销毁.额外延迟 = 0.2f;
        }
        return 实例;
    }

    /// <summary>
    /// Shrinks a prefab's particle systems in place, and more so at low strength. At strength 0 the
    /// size factor is 0.72*0.82 ≈ 0.59, the emission factor is 0.72*0.7 ≈ 0.50, and the particle
    /// cap is max(8, round(32*0.65)) = 21. Each call multiplies the root's localScale by 0.82
    /// again, so calling it twice on one object compounds the shrink.
    /// </summary>
    public static void 优化粒子系统树(
        GameObject 根对象,
        float 尺寸缩放 = 0.72f,
        int 最大粒子数 = 32,
        float 发射缩放 = 0.72f)
    {
        if (根对象 == null)
        {
            return;
        }

        float 特效强度 = 获取特效强度系数();
        尺寸缩放 *= Mathf.Lerp(0.82f, 1f, 特效强度);
        发射缩放 *= Mathf.Lerp(0.7f, 1f, 特效强度);
        最大粒子数 = Mathf.Max(8, Mathf.RoundToInt(最大粒子数 * Mathf.Lerp(0.65f, 1f, 特效强度)));

        根对象.transform.localScale *= 0.82f;
        // Passing true also collects particle systems on inactive children, so they are trimmed
        // before they are ever enabled.
        ParticleSystem[] 粒子系统们 = 根对象.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < 粒子系统们.Length; i++)
        {
            ParticleSystem 粒子系统 = 粒子系统们[i];
            if (粒子系统 == null)
            {
                continue;
            }

            ParticleSystem.MainModule 主模块 = 粒子系统.main;
            // A maxParticles of 0 or less is treated as unset and replaced by the cap; otherwise
            // the smaller of the two values wins.
            int 原始最大粒子数 = 主模块.maxParticles <= 0 ? 最大粒子数 : 主模块.maxParticles;
            主模块.maxParticles = Mathf.Min(原始最大粒子数, 最大粒子数);
            // The scaled start size is then clamped to at most 尺寸倍率, whatever the prefab's
            // authored size.
            主模块.startSize = 钳制单粒子尺寸曲线(缩放粒子曲线(主模块.startSize, 尺寸缩放));
            主模块.startSpeed = 缩放粒子曲线(主模块.startSpeed, 0.8f);
            主模块.startLifetime = 缩放粒子曲线(主模块.startLifetime, 0.85f);

            ParticleSystem.EmissionModule 发射 = 粒子系统.emission;
            if (发射.enabled)
            {
                发射.rateOverTimeMultiplier *= 发射缩放;
                发射.rateOverDistanceMultiplier *= 发射缩放;

                // Each burst is scaled and then clamped: the minimum to [0, 8] and the maximum to
                // [minimum, 10]. For example, a 30-particle burst at factor 0.5 rounds to 15 and
                // ends as min 8, max 10. SetBurst writes the copy back, because Burst is a struct.
                int 脉冲数量 = 发射.burstCount;
                for (int b = 0; b < 脉冲数量; b++)
                {
                    ParticleSystem.Burst 脉冲 = 发射.GetBurst(b);
                    short 最小数量 = (short)Mathf.Clamp(
                        Mathf.RoundToInt(脉冲.minCount * 发射缩放), 0, 8);
                    short 最大数量 = (short)Mathf.Clamp(
                        Mathf.RoundToInt(脉冲.maxCount * 发射缩放), 最小数量, 10);
                    脉冲.minCount = 最小数量;
                    脉冲.maxCount = 最大数量;
                    发射.SetBurst(b, 脉冲);
                }
            }

            ParticleSystem.ShapeModule 形状 = 粒子系统.shape;
            if (形状.enabled)
            {
                形状.radius *= 0.8f;
                形状.scale *= 0.82f;
                形状.length *= 0.85f;
            }

            ParticleSystem.VelocityOverLifetimeModule 速度 = 粒子系统.velocityOverLifetime;
            if (速度.enabled)
            {
                速度.xMultiplier *= 0.85f;
                速度.yMultiplier *= 0.85f;
                速度.zMultiplier *= 0.85f;
            }

            // Shadows and roll are turned off on every particle renderer found.
            ParticleSystemRenderer 渲染器 = 粒子系统.GetComponent<ParticleSystemRenderer>();
            if (渲染器 != null)
            {
                渲染器.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                渲染器.receiveShadows = false;
                渲染器.allowRoll = false;
            }
        }
    }

    /// <summary>
    /// All four fields are scaled so that the factor applies whichever curve mode is active. The
    /// struct is modified as a copy and then returned.
    /// </summary>
    private static ParticleSystem.MinMaxCurve 缩放粒子曲线(
        ParticleSystem.MinMaxCurve 曲线,
        float 倍率)
    {
        曲线.constant *= 倍率;
        曲线.constantMin *= 倍率;
        曲线.constantMax *= 倍率;
        曲线.curveMultiplier *= 倍率;
        return 曲线;
    }

    /// <summary>
    /// Builds the material lazily. If the shader is not found, it returns null, and callers then
    /// leave the renderer's material as 重置池化特效对象 set it.
    /// </summary>
    private static Material 获取附加材质()
    {
        // 懒加载并缓存，避免每次调用都Find
        if (_addMaterial == null)
        {
            Shader sprsLit = Shader.Find("Sprites/Default");
            if (sprsLit == null)
                sprsLit = Shader.Find("Sprites/Default");

            if (sprsLit != null)
            {
                _addMaterial = new Material(sprsLit);
            }
        }

        return _addMaterial;
    }

    /// <summary>
    /// Hands out a pooled object only after 允许创建特效 has counted it. The caller must set the sprite
    /// and enable the renderer, and must later pass the object to 销毁特效对象. When no object can be
    /// obtained, the counters and the shared budget taken by 允许创建特效 are given back before null is
    /// returned.
    /// </summary>
    public static GameObject 创建特效对象(string 名称)
    {
        if (!允许创建特效())
        {
            return null;
        }

        GameObject go = 获取或创建池化特效对象(名称);
        if (go == null)
        {
            _当前存活特效对象数 = Mathf.Max(0, _当前存活特效对象数 - 1);
            BOSS_VFX辅助.回收共享特效预算(1);
            return null;
        }
        Transform 层 = 获取特效层();
        // Reparenting with worldPositionStays false means the caller's later assignment to
        // transform.position sets the world position relative to the layer.
        go.transform.SetParent(层, false);
        go.SetActive(true);
        程序化特效池节点 节点 = go.GetComponent<程序化特效池节点>();
        if (节点 != null)
        {
            节点.标记激活();
        }
        return go;
    }

    /// <summary>
    /// Pops entries until it finds one that has not been destroyed, discarding destroyed ones along
    /// the way. An empty stack is registered for a new name so that later returns have somewhere to
    /// go. A newly made object starts with a disabled SpriteRenderer and a 程序化特效池节点 keyed by the
    /// name.
    /// </summary>
    private static GameObject 获取或创建池化特效对象(string 名称)
    {
        if (_程序化特效对象池.TryGetValue(名称, out Stack<GameObject> 同名池))
        {
            while (同名池.Count > 0)
            {
                GameObject 复用 = 同名池.Pop();
                if (复用 != null)
                {
                    重置池化特效对象(复用);
                    return 复用;
                }
            }
        }
        else
        {
            同名池 = new Stack<GameObject>();
            _程序化特效对象池[名称] = 同名池;
        }

        GameObject go = new GameObject(名称);
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        renderer.enabled = false;
        go.AddComponent<程序化特效池节点>().初始化(名称);
        return go;
    }

    /// <summary>
    /// Kills every tween targeting the object, its transform and its renderer without completing
    /// them, so their OnComplete callbacks do not run. It then restores the renderer and the local
    /// transform to neutral values, so no colour, sprite or scale carries over from the object's
    /// last use.
    /// </summary>
    private static void 重置池化特效对象(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        DOTween.Kill(go, false);
        DOTween.Kill(go.transform, false);
        SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            DOTween.Kill(renderer, false);
            renderer.enabled = false;
            renderer.color = Color.white;
            renderer.sprite = null;
            renderer.sharedMaterial = null;
            renderer.sortingOrder = 0;
        }
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The checks run in order: live cap, then per-frame cap, then the shared budget. The counters
    /// change only after all three pass, so a refusal leaves them as they were. At strength 0.5,
    /// for example, the live cap is round(14.5) = 14, because RoundToInt rounds halves to even, and
    /// the per-frame cap is round(3.875) = 4.
    /// </summary>
    private static bool 允许创建特效()
    {
        if (应屏蔽特效())
        {
            return false;
        }

        int 当前帧 = Time.frameCount;
        if (_上次创建帧 != 当前帧)
        {
            _上次创建帧 = 当前帧;
            _当前帧创建数 = 0;
        }

        float 特效强度 = 获取特效强度系数();
        int 动态最大特效数 = Mathf.Max(
            8,
            Mathf.RoundToInt(最大存活特效对象数 * Mathf.Lerp(0.45f, 1f, 特效强度)));
        int 动态每帧创建数 = Mathf.Max(1, Mathf.RoundToInt(每帧最大创建数 * Mathf.Lerp(0.55f, 1f, 特效强度)));

        if (_当前存活特效对象数 >= 动态最大特效数)
        {
            return false;
        }
        if (_当前帧创建数 >= 动态每帧创建数)
        {
            return false;
        }
        if (!BOSS_VFX辅助.尝试占用共享特效预算(1))
        {
            return false;
        }

        _当前帧创建数++;
        _当前存活特效对象数++;
        return true;
    }

    /// <summary>
    /// Ignores null or already inactive objects, so a second return of the same object is not
    /// pushed twice. An object returned here is reset, deactivated, parented to the effect layer
    /// and pushed under its node's pool key, falling back to its name.
    /// </summary>
    public static void 销毁特效对象(GameObject go)
    {
        if (go == null || !go.activeSelf)
        {
            return;
        }
        if (go != null)
        {
            重置池化特效对象(go);
            go.SetActive(false);
            go.transform.SetParent(获取特效层(), false);
            程序化特效池节点 节点 = go.GetComponent<程序化特效池节点>();
            string 池键 = 节点 != null ? 节点.池键 : go.name;
            if (!_程序化特效对象池.TryGetValue(池键, out Stack<GameObject> 同名池))
            {
                同名池 = new Stack<GameObject>();
                _程序化特效对象池[池键] = 同名池;
            }
            同名池.Push(go);
        }
    }

    /// <summary>
    /// Lowers the live count, never below zero, and gives one unit back to the shared budget.
    /// </summary>
    internal static void 回收程序化特效预算()
    {
        _当前存活特效对象数 = Mathf.Max(0, _当前存活特效对象数 - 1);
        BOSS_VFX辅助.回收共享特效预算(1);
    }

    #endregion

    #region Core Effects

    /// <summary>
    /// The ray count is capped by strength: 1 below 0.55, 2 below 0.8, otherwise 3. A request for 8
    /// rays therefore gives at most 3, spaced 120° apart. The ray sprite's pivot is at its bottom
    /// edge, so growing Y extends each ray outward from the position. The loop stops at the first
    /// refused object.
    /// </summary>
    public static void 播放光芒放射特效(Vector3 位置, Color color, int 射线数, float 长度, float 持续)
    {
        if (!允许同位同类特效("Ray", 位置))
        {
            return;
        }

        float 特效强度 = 获取特效强度系数();
        int 射线上限 = 特效强度 < 0.55f ? 1 : (特效强度 < 0.8f ? 2 : 3);
        int 实际射线数 = Mathf.Clamp(射线数, 1, 射线上限);
        float 实际长度 = 长度 * Mathf.Lerp(0.72f, 1f, 特效强度);
        float 实际持续 = Mathf.Max(0.12f, 持续 * Mathf.Lerp(0.72f, 1f, 特效强度));

        for (int i = 0; i < 实际射线数; i++)
        {
            float 角度 = (360f / 实际射线数) * i;
            GameObject go = 创建特效对象("_AffixVFX_Ray");
            if (go == null)
            {
                break;
            }
            go.transform.position = 位置;

            // 缩小光芒尺寸：宽度0.0032
            go.transform.localScale = new Vector3(钳制单粒子尺寸(0.0032f), 钳制单粒子尺寸(0.0032f), 尺寸倍率);
            go.transform.rotation = Quaternion.Euler(0f, 0f, 角度);
            SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
            renderer.sprite = 获取光芒Sprite();
            renderer.color = 调整透明(color);
            renderer.sortingOrder = 层级.限制战斗特效层级(16);
            renderer.enabled = true;

            Material 附加材质 = 获取附加材质();
            if (附加材质 != null)
            {
                renderer.sharedMaterial = 附加材质;
            }

            Sequence 序列 = DOTween.Sequence().SetLink(go);
            // The Y scale grows to the clamped length (0.6*0.16 = 0.096 at strength 1) over 60% of
            // the duration, while the width widens over the first 30%. The fade fills the
            // remaining 40%.
            序列.Append(go.transform.DOScaleY(钳制单粒子尺寸(实际长度 * 尺寸倍率), 实际持续 * 0.6f).SetEase(Ease.OutQuad));
            序列.Join(go.transform.DOScaleX(钳制单粒子尺寸(0.0096f), 实际持续 * 0.3f).SetEase(Ease.OutQuad));
            序列.Append(renderer.DOFade(0f, 实际持续 * 0.4f).SetEase(Ease.InQuad));
            序列.OnComplete(() => { 销毁特效对象(go); });
        }
    }

    /// <summary>
    /// The dot count is round(6*lerp(0.4, 1, strength)), clamped to [2, 6], so strength 0 gives 2.
    /// Each dot starts on the start radius at its angle and moves to the end radius 60° further on.
    /// Start times are staggered by i*(duration/count)*0.3; for example, 6 dots over 0.55 seconds
    /// start about 0.0275 seconds apart.
    /// </summary>
    private static void 播放螺旋光环特效(Vector3 位置, Color color, float 起始半径, float 终止半径, float 持续)
    {
        if (!允许同位同类特效("Spiral", 位置))
        {
            return;
        }

        float 特效强度 = 获取特效强度系数();
        int 光点数量 = Mathf.Clamp(Mathf.RoundToInt(6f * Mathf.Lerp(0.4f, 1f, 特效强度)), 2, 6);
        float 实际持续 = Mathf.Max(0.16f, 持续 * Mathf.Lerp(0.7f, 1f, 特效强度));
        float 实际起始半径 = 起始半径 * Mathf.Lerp(0.8f, 1f, 特效强度);
        float 实际终止半径 = 终止半径 * Mathf.Lerp(0.8f, 1f, 特效强度);
        for (int i = 0; i < 光点数量; i++)
        {
            float 角度 = (360f / 光点数量) * i;
            float 延迟 = i * (实际持续 / 光点数量) * 0.3f;

            GameObject go = 创建特效对象("_AffixVFX_Spiral");
            if (go == null)
            {
                break;
            }
            float 起始半径缩放 = 实际起始半径 * 尺寸倍率;
            Vector3 起始位置 = 位置 + new Vector3(
                Mathf.Cos(角度 * Mathf.Deg2Rad),
                Mathf.Sin(角度 * Mathf.Deg2Rad),
                0f) * 起始半径缩放;
            go.transform.position = 起始位置;

            go.transform.localScale = Vector3.one * 钳制单粒子尺寸(0.0064f);
            SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
            renderer.sprite = 获取光芒Sprite();
            renderer.color = 调整透明(new Color(color.r, color.g, color.b, 0.9f));
            renderer.sortingOrder = 层级.限制战斗特效层级(17);
            renderer.enabled = true;

            Material 附加材质 = 获取附加材质();
            if (附加材质 != null)
            {
                renderer.sharedMaterial = 附加材质;
            }

            float 终止半径缩放 = 实际终止半径 * 尺寸倍率;
            Vector3 终止位置 = 位置 + new Vector3(
                Mathf.Cos((角度 + 60f) * Mathf.Deg2Rad),
                Mathf.Sin((角度 + 60f) * Mathf.Deg2Rad),
                0f) * 终止半径缩放;

            Sequence 序列 = DOTween.Sequence().SetLink(go).SetDelay(延迟);
            序列.Append(go.transform.DOMove(终止位置, 实际持续).SetEase(Ease.OutCubic));
            序列.Join(go.transform.DOScale(钳制单粒子尺寸(0.0128f), 实际持续 * 0.5f));
            序列.Join(renderer.DOFade(0f, 实际持续).SetEase(Ease.InQuad));
            序列.OnComplete(() => { 销毁特效对象(go); });
        }
    }

    /// <summary>
    /// A flash sized at 18% of the radius marks the centre. A ring sprite then grows from half to
    /// the full clamped radius while it fades, with its alpha fixed at 0.45 before 调整透明 halves it
    /// again.
    /// </summary>
    private static void 播放脉冲光晕特效(Vector3 位置, Color 内层色, Color 外层色, float 最大半径, float 持续)
    {
        if (!允许同位同类特效("Halo", 位置))
        {
            return;
        }

        float 特效强度 = 获取特效强度系数();
        float 实际最大半径 = 最大半径 * Mathf.Lerp(0.8f, 1f, 特效强度);
        float 实际持续 = Mathf.Max(0.12f, 持续 * Mathf.Lerp(0.72f, 1f, 特效强度));
        播放闪光核心特效(位置, 内层色, 实际最大半径 * 0.18f, 实际持续 * 0.5f);

        GameObject go = 创建特效对象("_AffixVFX_Halo");
        if (go == null)
        {
            return;
        }
        go.transform.position = 位置;
        go.transform.localScale = Vector3.one * 钳制单粒子尺寸(实际最大半径 * 0.5f * 尺寸倍率);
        SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
        renderer.sprite = 获取圆环Sprite();
        renderer.color = 调整透明(new Color(外层色.r, 外层色.g, 外层色.b, 0.45f));
        renderer.sortingOrder = 层级.限制战斗特效层级(15);
        renderer.enabled = true;

        Material 附加材质 = 获取附加材质();
        if (附加材质 != null)
        {
            renderer.sharedMaterial = 附加材质;
        }

        Sequence 序列 = DOTween.Sequence().SetLink(go);
        序列.Append(go.transform.DOScale(钳制单粒子尺寸(实际最大半径 * 尺寸倍率), 实际持续).SetEase(Ease.OutCubic));
        序列.Join(renderer.DOFade(0f, 实际持续).SetEase(Ease.InQuad));
        序列.OnComplete(() => { 销毁特效对象(go); });
    }

    /// <summary>
    /// Unlike the other primitives, the start and end scales are not clamped. A ring from 0.08 to
    /// 1.4 grows from 0.0128 to 0.224 world units. Its colour tweens toward the end colour in
    /// parallel, and its duration at strength 0 becomes max(0.12, 0.72*duration).
    /// </summary>
    public static void 播放圆环扩散特效(Vector3 位置, Color startColor, Color endColor, float startScale, float endScale, float duration, int sortOrder = 20)
    {
        if (!允许同位同类特效("Ring", 位置))
        {
            return;
        }

        float 特效强度 = 获取特效强度系数();
        float 实际持续 = Mathf.Max(0.12f, duration * Mathf.Lerp(0.72f, 1f, 特效强度));

        GameObject go = 创建特效对象("_AffixVFX_Ring");
        if (go == null)
        {
            return;
        }
        go.transform.position = 位置;
        go.transform.localScale = Vector3.one * startScale * 尺寸倍率;
        SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
        renderer.sprite = 获取圆环Sprite();
        renderer.color = 调整透明(startColor);
        renderer.sortingOrder = 层级.限制战斗特效层级(sortOrder);
        renderer.enabled = true;

        Material 附加材质 = 获取附加材质();
        if (附加材质 != null)
        {
            renderer.sharedMaterial = 附加材质;
        }

        Sequence 序列 = DOTween.Sequence().SetLink(go);
        序列.Append(go.transform.DOScale(endScale * 尺寸倍率, 实际持续).SetEase(Ease.OutCubic));
        序列.Join(renderer.DOColor(调整透明(endColor), 实际持续).SetEase(Ease.InQuad));
        序列.OnComplete(() => { 销毁特效对象(go); });
    }

    /// <summary>
    /// The flash starts at zero scale, pops to its clamped size with an OutBack overshoot over 35%
    /// of the duration, then shrinks to zero while fading over the remaining 65%. It uses the
    /// bottom-pivot ray sprite, so it grows upward from the position; size 0.28 at strength 1 peaks
    /// at 0.0448.
    /// </summary>
    public static void 播放闪光核心特效(Vector3 位置, Color color, float size, float duration)
    {
        if (!允许同位同类特效("Flash", 位置))
        {
            return;
        }

        float 特效强度 = 获取特效强度系数();
        float 实际尺寸 = size * Mathf.Lerp(0.8f, 1f, 特效强度);
        float 实际持续 = Mathf.Max(0.12f, duration * Mathf.Lerp(0.72f, 1f, 特效强度));
        GameObject go = 创建特效对象("_AffixVFX_Flash");
        if (go == null)
        {
            return;
        }
        // The 0.01 offset along -z separates the flash from other effects at the same point in
        // depth.
        go.transform.position = 位置 + Vector3.back * 0.01f;
        go.transform.localScale = Vector3.zero;
        SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
        renderer.sprite = 获取光芒Sprite();
        renderer.color = 调整透明(color);
        renderer.sortingOrder = 层级.限制战斗特效层级(19);
        renderer.enabled = true;

        Material 附加材质 = 获取附加材质();
        if (附加材质 != null)
        {
            renderer.sharedMaterial = 附加材质;
        }

        Color endColor = new Color(color.r, color.g, color.b, 0f);

        Sequence 序列 = DOTween.Sequence().SetLink(go);
        序列.Append(go.transform.DOScale(钳制单粒子尺寸(实际尺寸 * 尺寸倍率), 实际持续 * 0.35f).SetEase(Ease.OutBack));
        序列.Append(go.transform.DOScale(0f, 实际持续 * 0.65f).SetEase(Ease.InQuad));
        序列.Join(renderer.DOColor(调整透明(endColor), 实际持续 * 0.65f).SetEase(Ease.InQuad));
        序列.OnComplete(() => { 销毁特效对象(go); });
    }

    public static void 播放上浮光点特效(Vector3 位置, Color color, int 数量, float 持续)
    {
        if (!允许同位同类特效("Dot", 位置))
        {
            return;
        }

        float 特效强度 = 获取特效强度系数();
        // Only one dot plays below strength 0.7, and two at most above it, whatever count is
        // requested.
        int 上限 = 特效强度 < 0.7f ? 1 : 2;
        int 实际数量 = Mathf.Clamp(数量, 1, 上限);
        float 实际持续 = Mathf.Max(0.12f, 持续 * Mathf.Lerp(0.72f, 1f, 特效强度));
        for (int i = 0; i < 实际数量; i++)
        {
            // 扇形散开
            float 扇形角度 = (360f / 实际数量) * i + UnityEngine.Random.Range(-15f, 15f);
            float 偏移距离 = UnityEngine.Random.Range(0.08f, 0.2f) * 尺寸倍率;
            // The horizontal offset follows cos of the fan angle plus a small random vertical
            // jitter. Each dot later rises by 0.22–0.45 of 尺寸倍率 from the height it was placed at.
            Vector3 偏移 = new Vector3(
                Mathf.Cos(扇形角度 * Mathf.Deg2Rad) * 偏移距离,
                UnityEngine.Random.Range(-0.08f, 0.08f) * 尺寸倍率,
                0f
            );

            GameObject go = 创建特效对象("_AffixVFX_Dot");
            if (go == null)
            {
                break;
            }
            float 延迟 = UnityEngine.Random.Range(0f, 0.12f) * Mathf.Lerp(0.7f, 1f, 特效强度);
            go.transform.position = 位置 + 偏移;
            float 点尺寸 = UnityEngine.Random.Range(0.035f, 0.065f) * 尺寸倍率;
            go.transform.localScale = Vector3.one * 钳制单粒子尺寸(点尺寸);
            SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
            renderer.sprite = 获取光芒Sprite();
            Color 初始色 = 调整透明(new Color(color.r, color.g, color.b, UnityEngine.Random.Range(0.8f, 1f)));
            renderer.color = 初始色;
            renderer.sortingOrder = 层级.限制战斗特效层级(18);
            renderer.enabled = true;

            Material 附加材质 = 获取附加材质();
            if (附加材质 != null)
            {
                renderer.sharedMaterial = 附加材质;
            }

            float 上浮高度 = UnityEngine.Random.Range(0.22f, 0.45f) * 尺寸倍率 * Mathf.Lerp(0.8f, 1f, 特效强度);
            Sequence 序列 = DOTween.Sequence().SetLink(go).SetDelay(延迟);
            序列.Append(go.transform.DOMoveY(go.transform.position.y + 上浮高度, 实际持续).SetEase(Ease.OutCubic));
            序列.Join(renderer.DOFade(0f, 实际持续).SetEase(Ease.InQuad));
            序列.OnComplete(() => { 销毁特效对象(go); });
        }
    }

    /// <summary>
    /// The shard count is capped like rays (1, 2 or 3 by strength). Each shard flies along its
    /// jittered direction to 60–100% of the scaled radius within half the duration, while it
    /// shrinks and fades over the full duration.
    /// </summary>
    public static void 播放碎片粒子特效(Vector3 位置, Color color, int 碎片数, float 半径, float 持续)
    {
        if (!允许同位同类特效("Shard", 位置))
        {
            return;
        }

        float 特效强度 = 获取特效强度系数();
        int 碎片上限 = 特效强度 < 0.55f ? 1 : (特效强度 < 0.8f ? 2 : 3);
        int 实际碎片数 = Mathf.Clamp(碎片数, 1, 碎片上限);
        float 实际半径 = 半径 * Mathf.Lerp(0.78f, 1f, 特效强度);
        float 实际持续 = Mathf.Max(0.12f, 持续 * Mathf.Lerp(0.72f, 1f, 特效强度));
        for (int i = 0; i < 实际碎片数; i++)
        {
            float 角度 = (360f / 实际碎片数) * i + UnityEngine.Random.Range(-20f, 20f);
            Vector3 方向 = new Vector3(Mathf.Cos(角度 * Mathf.Deg2Rad), Mathf.Sin(角度 * Mathf.Deg2Rad), 0f);

            GameObject go = 创建特效对象("_AffixVFX_Shard");
            if (go == null)
            {
                break;
            }
            float 延迟 = UnityEngine.Random.Range(0f, 0.04f) * Mathf.Lerp(0.7f, 1f, 特效强度);
            go.transform.position = 位置;
            // 碎片尺寸小，主要是散射效果
            float 碎片尺寸 = UnityEngine.Random.Range(0.03f, 0.055f) * 尺寸倍率;
            go.transform.localScale = Vector3.one * 钳制单粒子尺寸(碎片尺寸);
            SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
            renderer.sprite = 获取光芒Sprite();
            Color 色彩 = 调整透明(new Color(color.r, color.g, color.b, UnityEngine.Random.Range(0.85f, 1f)));
            renderer.color = 色彩;
            renderer.sortingOrder = 层级.限制战斗特效层级(19);
            renderer.enabled = true;

            Material 附加材质 = 获取附加材质();
            if (附加材质 != null)
            {
                renderer.sharedMaterial = 附加材质;
            }

            Vector3 目标位置 = 位置 + 方向 * (实际半径 * 尺寸倍率) * UnityEngine.Random.Range(0.6f, 1.0f);
            Sequence 序列 = DOTween.Sequence().SetLink(go).SetDelay(延迟);
            序列.Append(go.transform.DOMove(目标位置, 实际持续 * 0.5f).SetEase(Ease.OutQuad));
            序列.Join(go.transform.DOScale(0f, 实际持续).SetEase(Ease.InQuad));
            序列.Join(renderer.DOFade(0f, 实际持续).SetEase(Ease.InCubic));
            序列.OnComplete(() => { 销毁特效对象(go); });
        }
    }

    /// <summary>
    /// Builds a 32-pixel filled disc on first call. Because the sprite's pixels-per-unit equals its
    /// size, the disc is one world unit across.
    /// </summary>
    public static Sprite 获取圆形Sprite()
    {
        if (_圆形Sprite != null)
        {
            return _圆形Sprite;
        }

        _圆形Sprite = 生成圆形纹理Sprite(32, filled: true);
        return _圆形Sprite;
    }

    /// <summary>
    /// Builds a 64-pixel ring on first call. With ringWidth 0.06, the inner radius is 31.5*(1-0.12)
    /// = 27.72 pixels against an outer radius of 31.5.
    /// </summary>
    private static Sprite 获取圆环Sprite()
    {
        if (_圆环Sprite != null)
        {
            return _圆环Sprite;
        }

        _圆环Sprite = 生成圆形纹理Sprite(64, filled: false, ringWidth: 0.06f);
        return _圆环Sprite;
    }

    /// <summary>
    /// With these arguments the texture is 128 pixels square, and its pixels-per-unit of 128 keeps
    /// it one world unit tall.
    /// </summary>
    private static Sprite 获取光芒Sprite()
    {
        if (_光芒Sprite != null)
        {
            return _光芒Sprite;
        }

        // 基础尺寸32，使用4x超采样平滑边缘
        _光芒Sprite = 生成光芒纹理Sprite(32, 子像素抗锯齿: 4);
        return _光芒Sprite;
    }

    // index = y * size + x，x为横向列，y为纵向行
    private static Sprite 生成光芒纹理Sprite(int size, int 子像素抗锯齿 = 4)
    {
        // The texture is generated and used at size*子像素抗锯齿 pixels, relying on bilinear filtering
        // when scaled down on screen.
        int 临时尺寸 = size * 子像素抗锯齿;
        Texture2D lowTex = new Texture2D(临时尺寸, 临时尺寸, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear
        };

        Color[] colors = new Color[临时尺寸 * 临时尺寸];
        float center = 临时尺寸 * 0.5f;

        for (int y = 0; y < 临时尺寸; y++)
        {
            for (int x = 0; x < 临时尺寸; x++)
            {
                // The 0.5 shifts measurement to pixel centres. For a 128-pixel texture the centre
                // is 64 and pixel (64, 64) has distance 1, so alpha stays 1 until the distance
                // reaches 0.3*64 = 19.2, falls linearly to 0 at 64, and brightness drops from 1 to
                // 0.7 at that edge.
                float distX = Mathf.Abs(x - center + 0.5f);
                float distY = Mathf.Abs(y - center + 0.5f);
                float dist = distX + distY; // 曼哈顿距离成菱形
                float maxDist = center;

                // 菱形边缘平滑过渡
                float alpha = 1f - Mathf.Clamp01((dist - maxDist * 0.3f) / (maxDist * 0.7f));

                // 中心亮度更高
                float intensity = 1f - (dist / maxDist) * 0.3f;
                colors[y * 临时尺寸 + x] = new Color(intensity, intensity, intensity, alpha);
            }
        }

        lowTex.SetPixels(colors);
        lowTex.Apply();

        // The pivot (0.5, 0) is at the bottom centre, which is why rays and flashes grow away from
        // their anchor point instead of around it.
        return Sprite.Create(lowTex, new Rect(0, 0, 临时尺寸, 临时尺寸), new Vector2(0.5f, 0.0f), 临时尺寸);
    }

    /// <summary>
    /// Pixels farther than center-0.5 from the centre are clear, and the outer rim feathers over
    /// 1.2 pixels. For size 64, a pixel at distance 31 gets alpha 1-(31-30.3)/1.2 ≈ 0.42. For
    /// rings, the inner edge is feathered the same way and pixels inside innerRadius stay clear.
    /// </summary>
    private static Sprite 生成圆形纹理Sprite(int size, bool filled, float ringWidth = 0.2f)
    {
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear
        };

        Color[] colors = new Color[size * size];
        float center = size * 0.5f;
        float maxRadius = center - 0.5f;
        float innerRadius = filled ? 0f : maxRadius * (1f - (ringWidth * 2f));

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = x - center + 0.5f;
                float dy = y - center + 0.5f;
                float distance = Mathf.Sqrt((dx * dx) + (dy * dy));

                Color color = Color.clear;
                if (distance <= maxRadius)
                {
                    if (!filled && distance < innerRadius)
                    {
                        color = Color.clear;
                    }
                    else
                    {
                        float alpha = 1f;
                        float edgeBlend = 1.2f;
                        if (distance > maxRadius - edgeBlend)
                        {
                            alpha = 1f - ((distance - (maxRadius - edgeBlend)) / edgeBlend);
                        }
                        if (!filled && distance < innerRadius + edgeBlend)
                        {
                            alpha = Mathf.Min(alpha, (distance - innerRadius) / edgeBlend);
                        }
                        color = new Color(1f, 1f, 1f, Mathf.Clamp01(alpha));
                    }
                }

                colors[(y * size) + x] = color;
            }
        }

        tex.SetPixels(colors);
        tex.Apply();

        // A centred pivot and pixels-per-unit equal to size make the circle one world unit in
        // diameter, scaled about its centre.
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
    }

    /// <summary>
    /// Only alpha changes, and the result is kept in [0, 1]; an input alpha of 0.7 becomes 0.35.
    /// </summary>
    private static Color 调整透明(Color color)
    {
        return new Color(color.r, color.g, color.b, Mathf.Clamp01(color.a * 透明倍率));
    }

    #endregion
}
