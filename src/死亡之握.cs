/*
 * A casting skill that puts a defense aura on the caster, finds enemies in range, draws a chain to
 * each, pulls them in with a tween and taunts them, then starts a timed damage reduction with a
 * defense buff and a color pulse. 释放技能 starts every step, and coroutines drive the pull, chain
 * redraw, taunt refresh and reduction timer. Each effect comes from an assigned prefab or from a
 * fallback object built in code; both kinds are pooled and tracked in active lists so OnDisable
 * can return them. Material, sprite and gradients are built once in static fields and shared by
 * all instances. A version counter lets a recast take over a running reduction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 释放技能 is the entry point; 应用减伤 and 获取当前减伤百分比 report the reduction only while 减伤激活中 is true.
/// </summary>
public class 死亡之握 : SkillBase
{
    private const float 锁链线宽系数 = 0.16f;
    /// <summary>
    /// Final multiplier on both endpoint glow scales in 更新死亡锁链图形.
    /// </summary>
    private const float 锁链端点缩放系数 = 0.24f;
    /// <summary>
    /// The outer line and start glow draw at this order, the inner line at +1, and the energy line
    /// and end glow at +2.
    /// </summary>
    private const int 锁链排序基准 = 2;

    [Header("视觉效果")]
    public GameObject 锁链特效预制体;  // 从起点→终点的丝状特效
    public GameObject 嘲讽特效预制体;
    public GameObject 防御光环预制体;

    [Header("拉近参数")]
    public float 拉近距离 = 0.35f;
    /// <summary>
    /// Length of the pull tween, the wait before the taunt effect, and the base of both chain
    /// lifetimes.
    /// </summary>
    public float 拉近时间 = 0.5f;
    /// <summary>
    /// Radius for picking enemies; it also sets the shockwave's final scale and the distance ratio
    /// of the chain's wave amplitude.
    /// </summary>
    public float 拉近范围 = 10f;

    [Header("嘲讽参数")]
    public float 嘲讽持续时间 = 6f;
    public float 嘲讽威胁值倍率 = 10f;

    [Header("减伤参数")]
    public float 减伤百分比 = 0.4f;  // 40%
    public float 减伤持续时间 = 6f;
    public float 防御提升倍率 = 1.5f;
    public Color 锁链颜色 = new Color(0.5f, 0.1f, 0.1f);  // 深红色
    public Color 防御颜色 = new Color(0.8f, 0.6f, 0.2f);  // 金色

    /// <summary>
    /// Holds only enemies whose taunt succeeded; cleared when the taunt loop ends, on a recast and
    /// in OnDisable.
    /// </summary>
    private List<Monster> 被嘲讽敌人列表 = new List<Monster>();
    private GameObject 防御光环;
    private bool 减伤激活中;
    /// <summary>
    /// Raised by each run of 减伤效果; a run that wakes with an older value skips its cleanup.
    /// </summary>
    private int 减伤版本号;
    /// <summary>
    /// Kept so a recast can stop the running taunt loop before starting a new one.
    /// </summary>
    private UnityEngine.Coroutine 嘲讽协程引用;
    private Tween 减伤颜色动画;
    /// <summary>
    /// Captured only when a reduction starts from inactive, so a recast does not record the gold
    /// tint as the original.
    /// </summary>
    private Color 减伤前原始颜色 = Color.white;
    private bool 减伤前颜色已记录;
    private long 当前防御提升值;
    /// <summary>
    /// Buff component made by 应用防御Buff and destroyed by 移除防御Buff.
    /// </summary>
    private 失去BUFF降属性 当前防御Buff;
    /// <summary>
    /// Holds the three line renderers and two glow sprites of a code-built chain so a pooled object
    /// reuses them.
    /// </summary>
    private class 死亡锁链视觉缓存 : MonoBehaviour
    {
        public LineRenderer 外层线;
        public LineRenderer 内层线;
        public LineRenderer 能量线;
        public SpriteRenderer 起点光;
        public SpriteRenderer 终点光;
    }
    /// <summary>
    /// Static caches, built on first use and shared across every instance of the skill.
    /// </summary>
    private static Material 锁链共享材质;
    private static Sprite 锁链节点精灵缓存;
    private static Gradient 锁链外层渐变缓存;
    private static Gradient 锁链内层渐变缓存;
    private static Gradient 锁链能量渐变缓存;
    // 对象池
    private readonly Queue<GameObject> _锁链对象池 = new Queue<GameObject>();
    private readonly Queue<GameObject> _简单特效对象池 = new Queue<GameObject>();
    private readonly Dictionary<GameObject, Queue<GameObject>> _预制体特效对象池 = new Dictionary<GameObject, Queue<GameObject>>();
    private readonly Dictionary<GameObject, GameObject> _活跃预制体特效映射 = new Dictionary<GameObject, GameObject>();
    private readonly List<GameObject> _活跃简单特效 = new List<GameObject>();
    private readonly List<GameObject> _活跃预制体特效 = new List<GameObject>();
    /// <summary>
    /// Returns the existing component or adds one; gives null for a null object.
    /// </summary>
    private static T 获取或添加组件<T>(GameObject 对象) where T : Component
    {
        if (对象 == null)
        {
            return null;
        }

        T 组件 = 对象.GetComponent<T>();
        return 组件 != null ? 组件 : 对象.AddComponent<T>();
    }

    /// <summary>
    /// Built once from Sprites/Default with SrcAlpha/One blending, so overlapping lines add up in
    /// brightness. Returns null when the shader is missing, and 配置锁链线条 then leaves each line's
    /// material as it is.
    /// </summary>
    private static Material 获取锁链材质()
    {
        if (锁链共享材质 == null)
        {
            Shader 着色器 = Shader.Find("Sprites/Default");
            if (着色器 == null)
            {
                return null;
            }

            锁链共享材质 = new Material(着色器);
            锁链共享材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            锁链共享材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        }

        return 锁链共享材质;
    }

    /// <summary>
    /// Builds a 32×32 white dot whose alpha is (1−d)² with d the pixel's distance from the center
    /// (15.5, 15.5) divided by 16. A pixel 8 px out has d = 0.5 and alpha 0.25; the edge and
    /// corners reach 0. At 32 pixels per unit the sprite is one unit wide.
    /// </summary>
    private static Sprite 获取锁链节点精灵()
    {
        if (锁链节点精灵缓存 != null)
        {
            return 锁链节点精灵缓存;
        }

        const int 分辨率 = 32;
        Texture2D 纹理 = new Texture2D(分辨率, 分辨率, TextureFormat.ARGB32, false);
        Color[] 像素 = new Color[分辨率 * 分辨率];
        Vector2 中心 = new Vector2((分辨率 - 1) * 0.5f, (分辨率 - 1) * 0.5f);
        float 半径 = 分辨率 * 0.5f;

        for (int y = 0; y < 分辨率; y++)
        {
            for (int x = 0; x < 分辨率; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心) / 半径;
                float 衰减 = Mathf.Clamp01(1f - 距离);
                像素[y * 分辨率 + x] = new Color(1f, 1f, 1f, 衰减 * 衰减);
            }
        }

        纹理.SetPixels(像素);
        纹理.Apply();
        锁链节点精灵缓存 = Sprite.Create(纹理, new Rect(0f, 0f, 分辨率, 分辨率), new Vector2(0.5f, 0.5f), 分辨率);
        return 锁链节点精灵缓存;
    }

    /// <summary>
    /// Dark red at both ends, brighter at the middle; alpha rises from 0.2 at the ends to 0.9
    /// between 15% and 85%.
    /// </summary>
    private static Gradient 获取锁链外层渐变()
    {
        if (锁链外层渐变缓存 == null)
        {
            锁链外层渐变缓存 = new Gradient();
            锁链外层渐变缓存.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.18f, 0.02f, 0.02f), 0f),
                    new GradientColorKey(new Color(0.45f, 0.08f, 0.08f), 0.5f),
                    new GradientColorKey(new Color(0.18f, 0.02f, 0.02f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0.2f, 0f),
                    new GradientAlphaKey(0.9f, 0.15f),
                    new GradientAlphaKey(0.9f, 0.85f),
                    new GradientAlphaKey(0.2f, 1f)
                });
        }

        return 锁链外层渐变缓存;
    }

    /// <summary>
    /// Pale core that fades to zero alpha at both ends, so the chain tips stay dark.
    /// </summary>
    private static Gradient 获取锁链内层渐变()
    {
        if (锁链内层渐变缓存 == null)
        {
            锁链内层渐变缓存 = new Gradient();
            锁链内层渐变缓存.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.92f, 0.88f, 0.72f), 0f),
                    new GradientColorKey(new Color(1f, 0.96f, 0.82f), 0.5f),
                    new GradientColorKey(new Color(0.92f, 0.88f, 0.72f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.95f, 0.2f),
                    new GradientAlphaKey(0.95f, 0.8f),
                    new GradientAlphaKey(0f, 1f)
                });
        }

        return 锁链内层渐变缓存;
    }

    /// <summary>
    /// Red energy thread, opaque only between 25% and 75% of the chain's length.
    /// </summary>
    private static Gradient 获取锁链能量渐变()
    {
        if (锁链能量渐变缓存 == null)
        {
            锁链能量渐变缓存 = new Gradient();
            锁链能量渐变缓存.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.75f, 0.08f, 0.08f), 0f),
                    new GradientColorKey(new Color(1f, 0.52f, 0.4f), 0.5f),
                    new GradientColorKey(new Color(0.75f, 0.08f, 0.08f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.85f, 0.25f),
                    new GradientAlphaKey(0.85f, 0.75f),
                    new GradientAlphaKey(0f, 1f)
                });
        }

        return 锁链能量渐变缓存;
    }

    /// <summary>
    /// Durations are cut to whole seconds and the reduction becomes a whole percent, e.g. 0.4 gives
    /// 40, before the localized format is filled.
    /// </summary>
    public override void 生成主描述()
    {
        int 嘲讽秒数 = (int)嘲讽持续时间;
        int 减伤秒数 = (int)减伤持续时间;
        int 减伤百分比数值 = (int)(减伤百分比 * 100f);
        int 防御提升百分比数值 = 获取防御提升百分比();
        主描述 = 严格本地化格式("技能_死神掌握描述", string.Empty, 嘲讽秒数, 减伤百分比数值, 减伤秒数, 防御提升百分比数值);
    }

    /// <summary>
    /// Level 0 gives 30, level 1 gives 50, level 2 gives 70.
    /// </summary>
    private int 获取防御提升百分比()
    {
        return 30 + 等级 * 20;
    }

	    public override IEnumerator 释放技能()
		    {
		        // With no caster nothing happens, not even the aura or the reduction.
		        if (释放者 == null) yield break;
		
		        // On a recast during a taunt, the old loop is stopped and only taunts pointing at
		        // this caster are cleared, so taunts from other sources stay.
		        if (嘲讽协程引用 != null)
		        {
		            StopCoroutine(嘲讽协程引用);
		            foreach (Monster 被嘲讽怪物 in 被嘲讽敌人列表)
		            {
		                if (被嘲讽怪物 != null && 被嘲讽怪物.嘲讽来源 == 释放者.gameObject)
		                {
		                    被嘲讽怪物.嘲讽来源 = null;
		                }
		            }
		        }
		        被嘲讽敌人列表.Clear();

		        // 生成防御光环
		        生成防御光环();

        // 获取范围内所有敌人
        List<Monster> 范围内敌人 = 获取范围内敌人();

    // With no enemy in range there is no wait and no taunt effect, but the reduction below still
    // starts.
    if (范围内敌人.Count > 0)
		        {
		            foreach (Monster 敌人 in 范围内敌人)
		            {
	                if (敌人 == null || 敌人.gameObject == null) continue;
	                
	                // The chain and the pull both run as their own coroutines, so every enemy
	                // starts moving in the same frame.
	                生成锁链特效(敌人);
	                拉近敌人(敌人);
	                // A taunt is attempted on every enemy, but only successes are tracked for
	                // refresh and release.
	                if (敌人.尝试应用嘲讽(释放者, "", true))
	                {
	                    被嘲讽敌人列表.Add(敌人);
	                }
	            }
	
		            // Waits out the pull so the taunt marker and shockwave appear once the enemies
		            // arrive.
		            yield return new WaitForSeconds(拉近时间);

            生成嘲讽特效();
            嘲讽协程引用 = StartCoroutine(嘲讽效果循环());
        }

        // Runs on its own and outlives this method, which ends one frame later.
        StartCoroutine(减伤效果());

        yield return null;
    }

    /// <summary>
    /// Checks only direct children of the enemy layer. The range test is inclusive, and enemies not
    /// allowed to act or immune to forced movement are left out. A missing layer gives an empty
    /// list.
    /// </summary>
    List<Monster> 获取范围内敌人()
    {
        List<Monster> 结果 = new List<Monster>();

        Transform 敌人层 = 层级.Instance.敌人层;
        if (敌人层 == null)
        {
            return 结果;
        }

        foreach (Transform 子对象 in 敌人层)
        {
            if (子对象 == null)
            {
                continue;
            }

            float 距离 = Vector3.Distance(释放者.transform.position, 子对象.position);
            if (距离 <= 拉近范围)
            {
                Monster 敌人 = 子对象.GetComponent<Monster>();
                if (敌人 != null && 敌人.允许行为 && !敌人.免疫强制位移)
                {
                    结果.Add(敌人);
                }
            }
        }

        return 结果;
    }

    void 拉近敌人(Monster 敌人)
    {
        if (敌人 == null || 敌人.transform == null || 敌人.免疫强制位移)
        {
            return;
        }

        Vector3 当前方向 = 敌人.transform.position - 释放者.transform.position;
        float 当前距离 = 当前方向.magnitude;
        if (当前距离 <= 拉近距离)
        {
            return;
        }

        // Target is on the line from caster through enemy, 拉近距离 from the caster: caster at origin,
        // enemy at (5,0), distance 0.35 gives (0.35,0). The 0.001 floor guards the division.
        Vector3 方向 = 当前方向 / Mathf.Max(当前距离, 0.001f);
        Vector3 目标位置 = 释放者.transform.position + 方向 * 拉近距离;

        StartCoroutine(执行强制拉近敌人(敌人, 目标位置));
    }

    /// <summary>
    /// Saves the behavior flag and state, locks forced movement for the pull plus 0.08 s and turns
    /// behavior off. Velocity is zeroed every frame so the rigidbody does not fight the tween.
    /// SetLink kills the tween if the enemy is disabled.
    /// </summary>
    IEnumerator 执行强制拉近敌人(Monster 敌人, Vector3 目标位置)
    {
        if (敌人 == null || 敌人.transform == null)
        {
            yield break;
        }

        bool 原允许行为 = 敌人.允许行为;
        角色状态 原状态 = 敌人.状态;
        Transform 敌人Transform = 敌人.transform;
        敌人.施加强制位移锁定(拉近时间 + 0.08f);
        敌人.允许行为 = false;

        if (敌人.rb != null)
        {
            敌人.rb.linearVelocity = Vector2.zero;
        }

        Tween 拉拽Tween = 敌人Transform
            .DOMove(目标位置, 拉近时间)
            .SetEase(Ease.OutCubic)
            .SetLink(敌人.gameObject, LinkBehaviour.KillOnDisable);

        float 已过时间 = 0f;
        while (已过时间 < 拉近时间 && 敌人 != null && 敌人.gameObject != null && 敌人.gameObject.activeInHierarchy)
        {
            if (敌人.rb != null)
            {
                敌人.rb.linearVelocity = Vector2.zero;
            }

            已过时间 += Time.deltaTime;
            yield return null;
        }

        // Kill(false) stops the tween without completing it, so the next step snaps the position
        // to make the end point exact.
        if (拉拽Tween != null && 拉拽Tween.IsActive())
        {
            拉拽Tween.Kill(false);
        }

        // A destroyed or deactivated enemy is left without its saved flag or state restored.
        if (敌人 == null || 敌人.gameObject == null || !敌人.gameObject.activeInHierarchy)
        {
            yield break;
        }

        敌人.transform.position = 目标位置;
        if (敌人.rb != null)
        {
            敌人.rb.linearVelocity = Vector2.zero;
        }

        // Nothing is restored on a dead enemy. A hurt state set during the pull is kept, and a
        // saved death state becomes idle. The enemy then looks for a target if it may act.
        if (敌人.状态 != 角色状态.死亡)
        {
            敌人.允许行为 = 原允许行为;
            if (敌人.状态 != 角色状态.受伤)
            {
                敌人.状态 = 原状态 != 角色状态.死亡 ? 原状态 : 角色状态.闲置;
            }

            if (敌人.允许行为)
            {
                敌人.查找目标();
            }
        }
    }

    /// <summary>
    /// Reapplies the taunt every 0.3 s. Time is counted in fixed 0.3 steps rather than real elapsed
    /// time. Enemies not allowed to act are skipped but still released at the end.
    /// </summary>
    IEnumerator 嘲讽效果循环()
    {
        float 经过时间 = 0;
        while (经过时间 < 嘲讽持续时间)
        {
            // 持续强制燃烧敌人对释放者的注意力
            foreach (Monster 敌人 in 被嘲讽敌人列表)
            {
                if (敌人 != null && 敌人.允许行为)
                {
                    敌人.尝试应用嘲讽(释放者);
	                }
	            }

            经过时间 += 0.3f;
            yield return new WaitForSeconds(0.3f);
        }

        // 清除嘲讽
        foreach (Monster 敌人 in 被嘲讽敌人列表)
        {
            if (敌人 != null && 敌人.嘲讽来源 == 释放者.gameObject)
            {
                敌人.嘲讽来源 = null;
            }
        }
        被嘲讽敌人列表.Clear();
    }

    /// <summary>
    /// Raises the version, drops old buffs, applies a new defense boost and starts a color pulse.
    /// After 减伤持续时间 it undoes all of this only if no later cast has raised the version again.
    /// </summary>
    IEnumerator 减伤效果()
    {
        bool 是新增减伤 = !减伤激活中;
        int 当前版本 = ++减伤版本号;

        减伤激活中 = true;
        清理已有防御Buff();

        // Stats are refreshed before 计算当前防御提升值 reads true_防御.
        释放者?.刷新被动和装备属性();
        当前防御提升值 = 计算当前防御提升值();
        应用防御Buff(当前防御提升值);

        SpriteRenderer sr = 释放者.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            if (是新增减伤)
            {
                减伤前原始颜色 = sr.color;
                减伤前颜色已记录 = true;
            }

            if (减伤颜色动画 != null && 减伤颜色动画.IsActive())
            {
                减伤颜色动画.Kill(false);
            }

            // Each yoyo leg lasts 0.3 s, and the loop count is the duration over 0.6, truncated.
            减伤颜色动画 = sr.DOColor(防御颜色, 0.3f)
                .SetLoops((int)(减伤持续时间 / 0.6f), LoopType.Yoyo);
        }

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(释放者.transform.position + Vector3.up,
                伤害数字.伤害类型.治疗, $"减伤{(int)(减伤百分比 * 100)}%");
        }

        yield return new WaitForSeconds(减伤持续时间);

        // A newer cast now owns the buff, color and aura, so this run leaves them alone.
        if (当前版本 != 减伤版本号)
        {
            yield break;
        }

        移除防御Buff();
        当前防御提升值 = 0;

        if (sr != null)
        {
            if (减伤颜色动画 != null && 减伤颜色动画.IsActive())
            {
                减伤颜色动画.Kill(false);
                减伤颜色动画 = null;
            }
            // Restores the color saved at first activation, not the color at this cast.
            sr.color = 减伤前原始颜色;
            减伤前颜色已记录 = false;
        }

        减伤激活中 = false;

        if (防御光环 != null)
        {
	            // The closure reads the field when the shrink finishes, so it returns whichever
	            // aura is stored then.
	            防御光环.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
	            {
	                if (防御光环 != null)
	                {
	                    归还防御光环(防御光环);
	                    防御光环 = null;
	                }
	            });
	        }
	    }

    /// <summary>
    /// A prefab chain is placed at the enemy and returned after the pull plus 0.5 s. The fallback
    /// chain is pooled, built from line renderers and redrawn every frame by 更新锁链位置.
    /// </summary>
    void 生成锁链特效(Monster 敌人)
    {
        if (敌人 == null || 敌人.transform == null || 释放者 == null)
        {
            return;
        }

        Transform 父级 = 获取锁链特效父层();
        Vector3 目标位置 = 敌人.transform.position;

        if (锁链特效预制体 != null)
        {
            GameObject 锁链 = 获取预制体特效对象(锁链特效预制体, 目标位置, Quaternion.identity, 父级);
            同步对象层级到父层(锁链, 父级);
            安排归还预制体特效(锁链, 拉近时间 + 0.5f);
        }
        else
        {
            GameObject 临时锁链 = 获取简单特效对象(_锁链对象池, "");
            临时锁链.transform.SetParent(父级, false);
            临时锁链.transform.position = (目标位置 + 释放者.transform.position) / 2;
            配置死亡锁链视觉(临时锁链);
            同步对象层级到父层(临时锁链, 父级);

            StartCoroutine(更新锁链位置(临时锁链, 敌人));
        }
    }

    IEnumerator 更新锁链位置(GameObject 锁链对象, Monster 敌人)
    {
        if (锁链对象 == null)
        {
            yield break;
        }

        死亡锁链视觉缓存 缓存 = 获取或添加组件<死亡锁链视觉缓存>(锁链对象);
        if (缓存 == null)
        {
            yield break;
        }

        // At least 0.12 s, and 0.12 s longer than the pull so the chain is still visible on
        // arrival.
        float 总持续时间 = Mathf.Max(0.12f, 拉近时间 + 0.12f);
        float 经过时间 = 0f;
        // Stops early when the chain, caster or enemy is gone, then returns the chain either way.
        while (经过时间 < 总持续时间 &&
               锁链对象 != null &&
               释放者 != null &&
               敌人 != null &&
               敌人.transform != null)
        {
            float 时间进度 = Mathf.Clamp01(经过时间 / 总持续时间);
            // The chain runs from just above the enemy to a higher point on the caster.
            Vector3 起点 = 敌人.transform.position + Vector3.up * 0.22f;
            Vector3 终点 = 释放者.transform.position + Vector3.up * 0.38f;
            更新死亡锁链图形(缓存, 起点, 终点, 时间进度);

            经过时间 += Time.deltaTime;
            yield return null;
        }

        if (锁链对象 != null)
        {
	            归还简单特效对象(_锁链对象池, 锁链对象);
	        }
	    }

    /// <summary>
    /// A prefab marker is parented to the caster for the taunt duration. The fallback is a red
    /// sprite loaded from Resources, 1.5 above the caster. It grows to 0.5 and then punches forever
    /// until its return kills the transform tweens.
    /// </summary>
    void 生成嘲讽特效()
    {
        if (嘲讽特效预制体 != null)
        {
            GameObject 特效 = 获取预制体特效对象(嘲讽特效预制体, 释放者.transform.position, Quaternion.identity, 释放者.transform);
            特效.transform.SetParent(释放者.transform);
            安排归还预制体特效(特效, 嘲讽持续时间);
        }
        else
        {
            // 备用：创建感叹号
            GameObject 特效 = 获取简单特效对象(_简单特效对象池, "");
            特效.transform.SetParent(释放者.transform);
            特效.transform.localPosition = Vector3.up * 1.5f;

            SpriteRenderer 特效渲染器 = 获取或添加组件<SpriteRenderer>(特效);
            特效渲染器.sprite = Resources.Load<Sprite>("ExclamationMark");
            特效渲染器.color = Color.red;
            特效渲染器.sortingOrder = 20;
            特效渲染器.enabled = true;

            特效.transform.localScale = Vector3.zero;
	            特效.transform.DOScale(Vector3.one * 0.5f, 0.3f).SetEase(Ease.OutBack);
	            特效.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 5, 0.5f).SetLoops(-1);
	            StartCoroutine(延迟归还简单特效(_简单特效对象池, 特效, 嘲讽持续时间));
	        }

        // 生成嘲讽冲击波
        生成嘲讽冲击波();
    }

    /// <summary>
    /// Grows from zero to 2×拉近范围 (range 10 gives scale 20) while fading over 0.5 s, and is returned
    /// after 0.5 s.
    /// </summary>
    void 生成嘲讽冲击波()
    {
        GameObject 冲击波 = 获取简单特效对象(_简单特效对象池, "");
        冲击波.transform.position = 释放者.transform.position;

        SpriteRenderer sr = 获取或添加组件<SpriteRenderer>(冲击波);
        sr.sprite = Resources.Load<Sprite>("Circle");
        sr.color = new Color(1f, 0.2f, 0.2f, 0.5f);
        sr.sortingOrder = 10;
        sr.enabled = true;

        冲击波.transform.localScale = Vector3.zero;
	        冲击波.transform.DOScale(Vector3.one * 拉近范围 * 2, 0.5f).SetEase(Ease.OutQuad);
	        冲击波.GetComponent<SpriteRenderer>().DOFade(0, 0.5f);
	        StartCoroutine(延迟归还简单特效(_简单特效对象池, 冲击波, 0.5f));
	    }

    void 生成防御光环()
    {
        // 如果已有光环，先回收
        if (防御光环 != null)
        {
            归还防御光环(防御光环);
            防御光环 = null;
        }

        if (防御光环预制体 != null)
        {
            // A prefab aura gets no timed return; the end of the reduction or OnDisable returns
            // it.
            防御光环 = 获取预制体特效对象(防御光环预制体, 释放者.transform.position, Quaternion.identity, 释放者.transform);
            防御光环.transform.SetParent(释放者.transform);
            防御光环.transform.localPosition = Vector3.zero;
        }
        else
        {
            // 备用创建
            防御光环 = 获取简单特效对象(_简单特效对象池, "");
            防御光环.transform.SetParent(释放者.transform);
            防御光环.transform.localPosition = Vector3.zero;

            SpriteRenderer sr = 获取或添加组件<SpriteRenderer>(防御光环);
            sr.sprite = Resources.Load<Sprite>("Circle");
            sr.color = new Color(防御颜色.r, 防御颜色.g, 防御颜色.b, 0.4f);
            sr.sortingOrder = 5;
            sr.enabled = true;

            防御光环.transform.localScale = Vector3.one * 1.5f;
	            // The fallback aura pulses between scale 1.5 and 2 and spins a full turn every 2
	            // s, both looping until returned.
	            防御光环.transform.DOScale(Vector3.one * 2f, 1f).SetLoops(-1, LoopType.Yoyo);
	            防御光环.transform.DORotate(new Vector3(0, 0, 360), 2f, RotateMode.FastBeyond360)
	                .SetLoops(-1, LoopType.Restart)
	                .SetEase(Ease.Linear);
	        }
	    }

    public float 获取当前减伤百分比()
    {
        return 减伤激活中 ? 减伤百分比 : 0f;
    }

    private long 计算当前防御提升值()
    {
        if (释放者 == null)
        {
            return 0;
        }

        float 防御提升比例 = Mathf.Max(0f, 获取防御提升百分比() / 100f);
        // Boost is true_防御 times the level percent, rounded, and never below 1. Defense 200 at
        // level 1 (50%) gives 100; defense 0 gives 1.
        return Math.Max(1L, character.安全四舍五入到Long(释放者.true_防御 * 防御提升比例));
    }

    private void 应用防御Buff(long 防御提升值)
    {
        if (释放者 == null || 防御提升值 <= 0)
        {
            return;
        }

        // Clears again before creating, so direct calls also never stack two of these buffs.
        清理已有防御Buff();
        // Creates the caster's buff holder when it is missing.
        if (释放者.buff == null)
        {
            GameObject 父对象 = new GameObject("buff");
            父对象.transform.SetParent(释放者.transform, false);
            释放者.buff = 父对象.transform;
        }

        GameObject Buff对象 = new GameObject("死神掌握临时防御");
        Buff对象.transform.SetParent(释放者.buff, false);
        当前防御Buff = Buff对象.AddComponent<失去BUFF降属性>();
        当前防御Buff.目标 = 释放者;
        当前防御Buff.防御 = 防御提升值;
        当前防御Buff.倒计数 = 减伤持续时间;
        当前防御Buff.外部管理生命周期 = true;

        // The boost is also added straight to true_防御 with a saturating add, and the result is
        // floored at 0.
        释放者.true_防御 = Math.Max(0, 安全增加防御(释放者.true_防御, 防御提升值));
    }

    /// <summary>
    /// Zeroes the countdown and destroys the buff object, then calls 刷新被动和装备属性 on the target stored
    /// in the buff.
    /// </summary>
    private void 移除防御Buff()
    {
        if (当前防御Buff == null)
        {
            return;
        }

        character 目标 = 当前防御Buff.目标;
        当前防御Buff.倒计数 = 0f;
        if (当前防御Buff.gameObject != null)
        {
            UnityEngine.Object.Destroy(当前防御Buff.gameObject);
        }

        当前防御Buff = null;

        if (目标 == null)
        {
            return;
        }

        目标.刷新被动和装备属性();
    }

    /// <summary>
    /// Finds buffs by name under the caster's buff holder, going backwards, and zeroes each
    /// countdown before destroying it. The field is cleared first even when nothing is found.
    /// </summary>
    private void 清理已有防御Buff()
    {
        当前防御Buff = null;
        if (释放者 == null || 释放者.buff == null)
        {
            return;
        }

        for (int 索引 = 释放者.buff.childCount - 1; 索引 >= 0; 索引--)
        {
            Transform 子节点 = 释放者.buff.GetChild(索引);
            if (子节点 == null || !子节点.name.Contains("死神掌握临时防御"))
            {
                continue;
            }

            失去BUFF降属性 Buff = 子节点.GetComponent<失去BUFF降属性>();
            if (Buff != null)
            {
                Buff.倒计数 = 0f;
            }

            UnityEngine.Object.Destroy(子节点.gameObject);
        }
    }

    private Transform 获取锁链特效父层()
    {
        // Chains go under the bullet parent layer, which 同步对象层级到父层 then copies the Unity layer
        // from.
        return 对象池父层路由.获取子弹父层(null);
    }

    private void 同步对象层级到父层(GameObject 对象, Transform 父层)
    {
        if (对象 == null || 父层 == null)
        {
            return;
        }

        设置对象及子物体层级(对象.transform, 父层.gameObject.layer);
    }

    /// <summary>
    /// Recursively gives the root and all descendants the same layer.
    /// </summary>
    private void 设置对象及子物体层级(Transform 根节点, int 层级值)
    {
        if (根节点 == null)
        {
            return;
        }

        根节点.gameObject.layer = 层级值;
        for (int i = 0; i < 根节点.childCount; i++)
        {
            设置对象及子物体层级(根节点.GetChild(i), 层级值);
        }
    }

    /// <summary>
    /// The outer line sits on the root object and the other parts on named children, found or
    /// created. A pooled chain configured again reuses them. Widths narrow from outer to energy
    /// line.
    /// </summary>
    private void 配置死亡锁链视觉(GameObject 锁链对象)
    {
        if (锁链对象 == null)
        {
            return;
        }

        死亡锁链视觉缓存 缓存 = 获取或添加组件<死亡锁链视觉缓存>(锁链对象);
        Material 材质 = 获取锁链材质();

        if (缓存.外层线 == null)
        {
            缓存.外层线 = 获取或添加组件<LineRenderer>(锁链对象);
        }
        配置锁链线条(缓存.外层线, 材质, 锁链排序基准, 0.0544f, 0.032f, 获取锁链外层渐变());

        if (缓存.内层线 == null)
        {
            GameObject 内层节点 = 获取或创建子节点(锁链对象.transform, "内层锁链");
            缓存.内层线 = 获取或添加组件<LineRenderer>(内层节点);
        }
        配置锁链线条(缓存.内层线, 材质, 锁链排序基准 + 1, 0.0272f, 0.0128f, 获取锁链内层渐变());

        if (缓存.能量线 == null)
        {
            GameObject 能量节点 = 获取或创建子节点(锁链对象.transform, "能量丝");
            缓存.能量线 = 获取或添加组件<LineRenderer>(能量节点);
        }
        配置锁链线条(缓存.能量线, 材质, 锁链排序基准 + 2, 0.0128f, 0.0032f, 获取锁链能量渐变());

        if (缓存.起点光 == null)
        {
            GameObject 起点节点 = 获取或创建子节点(锁链对象.transform, "起点光");
            缓存.起点光 = 获取或添加组件<SpriteRenderer>(起点节点);
        }
        配置锁链节点(缓存.起点光, new Color(0.75f, 0.12f, 0.12f, 0.85f), 锁链排序基准);

        if (缓存.终点光 == null)
        {
            GameObject 终点节点 = 获取或创建子节点(锁链对象.transform, "终点光");
            缓存.终点光 = 获取或添加组件<SpriteRenderer>(终点节点);
        }
        配置锁链节点(缓存.终点光, new Color(1f, 0.88f, 0.68f, 0.95f), 锁链排序基准 + 2);
    }

    private static void 配置锁链线条(LineRenderer 线段, Material 材质, int sortingOrder, float 起始宽度, float 结束宽度, Gradient 渐变)
    {
        if (线段 == null)
        {
            return;
        }

        线段.enabled = true;
        线段.useWorldSpace = true;
        // Six points match the sampling loop in 更新死亡锁链图形, which reads this count from the outer
        // line.
        线段.positionCount = 6;
        线段.startWidth = 起始宽度;
        线段.endWidth = 结束宽度;
        线段.numCapVertices = 6;
        线段.numCornerVertices = 4;
        线段.alignment = LineAlignment.View;
        线段.textureMode = LineTextureMode.Stretch;
        线段.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        线段.receiveShadows = false;
        if (材质 != null)
        {
            线段.sharedMaterial = 材质;
        }
        if (渐变 != null)
        {
            线段.colorGradient = 渐变;
        }
        线段.sortingOrder = sortingOrder;
    }

    private static void 配置锁链节点(SpriteRenderer 节点, Color 颜色, int sortingOrder)
    {
        if (节点 == null)
        {
            return;
        }

        节点.enabled = true;
        节点.sprite = 获取锁链节点精灵();
        节点.color = 颜色;
        节点.sortingOrder = sortingOrder;
    }

    private static GameObject 获取或创建子节点(Transform 父节点, string 名称)
    {
        if (父节点 == null)
        {
            return null;
        }

        // Find looks only among direct children by name.
        Transform 子节点 = 父节点.Find(名称);
        if (子节点 == null)
        {
            GameObject 新节点 = new GameObject(名称);
            子节点 = 新节点.transform;
            子节点.SetParent(父节点, false);
        }
        return 子节点.gameObject;
    }

    /// <summary>
    /// Puts the root at the midpoint and offsets six points along the normal in the XY plane.
    /// Amplitude shrinks with progress and grows with distance: progress 0 at full range gives
    /// 0.34×1.25 = 0.425; progress 1 when close gives 0.09×0.75 = 0.0675.
    /// </summary>
    private void 更新死亡锁链图形(死亡锁链视觉缓存 缓存, Vector3 起点, Vector3 终点, float 时间进度)
    {
        if (缓存 == null || 缓存.外层线 == null || 缓存.内层线 == null || 缓存.能量线 == null)
        {
            return;
        }

        缓存.transform.position = (起点 + 终点) * 0.5f;

        Vector3 方向 = 终点 - 起点;
        float 距离 = Mathf.Max(0.01f, 方向.magnitude);
        Vector3 正向 = 方向 / 距离;
        Vector3 法线 = new Vector3(-正向.y, 正向.x, 0f);

        float 距离比例 = Mathf.Clamp01(距离 / Mathf.Max(拉近范围, 0.01f));
        float 振幅 = Mathf.Lerp(0.34f, 0.09f, 时间进度) * Mathf.Lerp(0.75f, 1.25f, 距离比例);
        float 基础宽度倍率 = Mathf.Lerp(1f, 0.55f, 时间进度);
        float 相位偏移 = Time.time * 11f;

        缓存.外层线.widthMultiplier = 基础宽度倍率;
        缓存.内层线.widthMultiplier = Mathf.Lerp(1f, 0.6f, 时间进度);
        缓存.能量线.widthMultiplier = Mathf.Lerp(1f, 0.35f, 时间进度);

        for (int i = 0; i < 缓存.外层线.positionCount; i++)
        {
            float t = (float)i / (float)(缓存.外层线.positionCount - 1);
            Vector3 基础点 = Vector3.Lerp(起点, 终点, t);
            // sin(tπ) is 0 at t = 0 and t = 1, so both ends stay on the endpoints and the middle
            // swings most.
            float 包络 = Mathf.Sin(t * Mathf.PI);

            float 外层偏移 = Mathf.Sin(相位偏移 + t * 5.5f) * 振幅 * 包络;
            float 内层偏移 = Mathf.Sin(相位偏移 * 1.6f - t * 12f) * 振幅 * 0.38f * 包络;
            float 能量偏移 = Mathf.Sin(相位偏移 * 2.1f + t * 14f) * 0.05f * 包络;

            Vector3 外层点 = 基础点 + 法线 * (外层偏移 + 内层偏移);
            Vector3 内层点 = 基础点 + 法线 * (外层偏移 * 0.55f + 内层偏移 * 0.2f);
            // Only the energy line is also shifted along the chain direction.
            Vector3 能量点 = 基础点 + 法线 * (外层偏移 * 0.22f) + 正向 * 能量偏移;

            缓存.外层线.SetPosition(i, 外层点);
            缓存.内层线.SetPosition(i, 内层点);
            缓存.能量线.SetPosition(i, 能量点);
        }

        if (缓存.起点光 != null)
        {
            float 起点脉冲 = 0.95f + Mathf.Sin(相位偏移 * 1.5f) * 0.12f;
            缓存.起点光.transform.position = 起点;
            // At progress 0 the start glow's scale is 0.2×0.24×pulse, and the pulse ranges from
            // 0.83 to 1.07.
            缓存.起点光.transform.localScale = Vector3.one * Mathf.Lerp(0.2f, 0.1f, 时间进度) * 锁链端点缩放系数 * 起点脉冲;
            Color 起点颜色 = 缓存.起点光.color;
            起点颜色.a = Mathf.Lerp(0.8f, 0.25f, 时间进度);
            缓存.起点光.color = 起点颜色;
        }

        if (缓存.终点光 != null)
        {
            float 终点脉冲 = 1.05f + Mathf.Sin(相位偏移 * 1.9f + 0.8f) * 0.15f;
            缓存.终点光.transform.position = 终点;
            缓存.终点光.transform.localScale = Vector3.one * Mathf.Lerp(0.28f, 0.16f, 时间进度) * 锁链端点缩放系数 * 终点脉冲;
            Color 终点颜色 = 缓存.终点光.color;
            终点颜色.a = Mathf.Lerp(0.95f, 0.35f, 时间进度);
            缓存.终点光.color = 终点颜色;
        }
    }

    /// <summary>
    /// Clamps at long.MaxValue instead of overflowing; only positive increments are checked.
    /// </summary>
    private static long 安全增加防御(long 当前防御, long 增量)
    {
        if (增量 > 0 && 当前防御 > long.MaxValue - 增量)
        {
            return long.MaxValue;
        }

        return 当前防御 + 增量;
    }

    /// <summary>
    /// Removes the truncated fraction and never returns less than 1. Damage 100 at 0.4 gives 60.
    /// Damage 1 loses nothing and shows no floating text. Damage 0 returns 1.
    /// </summary>
    public int 应用减伤(int 原始伤害)
    {
        if (!减伤激活中) return 原始伤害;

        int 减伤量 = (int)(原始伤害 * 减伤百分比);
        int 最终伤害 = Mathf.Max(1, 原始伤害 - 减伤量);

        if (GamePlay.Instance != null && 减伤量 > 0)
        {
            GamePlay.Instance.发射飞字(释放者.transform.position,
                伤害数字.伤害类型.闪避, $"-{减伤量}");
        }

        return 最终伤害;
    }

    /// <summary>
    /// Removes the buff, releases taunts, restores color and returns the aura, then stops every
    /// coroutine. Since pending delayed returns never run, the loops below return each still-active
    /// effect.
    /// </summary>
    void OnDisable()
    {
        移除防御Buff();
        当前防御提升值 = 0;

        foreach (Monster 敌人 in 被嘲讽敌人列表)
        {
            if (敌人 != null && 敌人.嘲讽来源 == 释放者.gameObject)
            {
                敌人.嘲讽来源 = null;
            }
        }
        被嘲讽敌人列表.Clear();

        减伤激活中 = false;
        if (减伤颜色动画 != null && 减伤颜色动画.IsActive())
        {
            减伤颜色动画.Kill(false);
            减伤颜色动画 = null;
        }
        if (减伤前颜色已记录 && 释放者 != null)
        {
            SpriteRenderer 精灵渲染器 = 释放者.GetComponent<SpriteRenderer>();
            if (精灵渲染器 != null)
            {
                精灵渲染器.color = 减伤前原始颜色;
            }
            减伤前颜色已记录 = false;
        }

        if (防御光环 != null)
        {
            归还防御光环(防御光环);
            防御光环 = null;
        }

        StopAllCoroutines();

        // Goes backwards because each return removes the object from the list. A LineRenderer on
        // the root marks a chain.
        for (int i = _活跃简单特效.Count - 1; i >= 0; i--)
        {
            GameObject 对象 = _活跃简单特效[i];
            if (对象 == null)
            {
                continue;
            }

            Queue<GameObject> 池 = 对象.GetComponent<LineRenderer>() != null ? _锁链对象池 : _简单特效对象池;
            归还简单特效对象(池, 对象);
        }

        for (int i = _活跃预制体特效.Count - 1; i >= 0; i--)
        {
            GameObject 对象 = _活跃预制体特效[i];
            if (对象 == null)
            {
                continue;
            }

            归还预制体特效对象(对象);
        }
    }

    // 详细步骤：在对象池中获取简单特效对象。
    GameObject 获取简单特效对象(Queue<GameObject> 池, string 名称)
    {
        // Destroyed pooled objects compare equal to null and are skipped. Position is not reset,
        // so callers set it.
        GameObject 对象 = null;
        while (池.Count > 0 && 对象 == null)
        {
            对象 = 池.Dequeue();
        }

        if (对象 == null)
        {
            对象 = new GameObject(名称);
        }

        对象.name = 名称;
        对象.transform.localScale = Vector3.one;
        对象.transform.rotation = Quaternion.identity;
        对象.SetActive(true);
        if (!_活跃简单特效.Contains(对象))
        {
            _活跃简单特效.Add(对象);
        }
        return 对象;
    }

    IEnumerator 延迟归还简单特效(Queue<GameObject> 池, GameObject 对象, float 延迟)
    {
        yield return new WaitForSeconds(Mathf.Max(0.01f, 延迟));
        归还简单特效对象(池, 对象);
    }

    // 详细步骤：将归还对象挂回池根节点，避免停用后长期挂在角色/特效层级下。
    void 尝试归位到对象池根节点(Transform 目标Transform)
    {
        // While this object is inactive in the hierarchy, as during OnDisable, returned objects
        // keep their current parent.
        if (目标Transform == null || !gameObject.activeInHierarchy || 目标Transform.parent == transform)
        {
            return;
        }

        目标Transform.SetParent(transform, false);
    }

    // 详细步骤：回收简单特效，不再使用时挂回池中等待复用。
    void 归还简单特效对象(Queue<GameObject> 池, GameObject 对象)
    {
        if (对象 == null) return;

        // Kills transform tweens and hides every renderer so a reused object shows nothing until
        // it is set up again.
        对象.transform.DOKill();
        foreach (LineRenderer 线段 in 对象.GetComponentsInChildren<LineRenderer>(true))
        {
            if (线段 != null) 线段.enabled = false;
        }
        foreach (SpriteRenderer 渲染器 in 对象.GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (渲染器 != null) 渲染器.enabled = false;
        }
        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        _活跃简单特效.Remove(对象);
        池.Enqueue(对象);
    }

    // 光环按来源回收：预制体实例回预制体池，备用对象回简单池。
    void 归还防御光环(GameObject 光环)
    {
        // Only prefab instances are in the map; anything else is a fallback aura.
        if (_活跃预制体特效映射.ContainsKey(光环))
        {
            归还预制体特效对象(光环);
        }
        else
        {
            归还简单特效对象(_简单特效对象池, 光环);
        }
    }

    // 详细步骤：在对象池中获取预制体特效对象。
    GameObject 获取预制体特效对象(GameObject 预制体, Vector3 位置, Quaternion 旋转, Transform 父级)
    {
        if (预制体 == null) return null;

        // Creates the prefab's queue on first use.
        if (!_预制体特效对象池.TryGetValue(预制体, out Queue<GameObject> 池))
        {
            池 = new Queue<GameObject>();
            _预制体特效对象池[预制体] = 池;
        }

        GameObject 对象 = null;
        while (池.Count > 0 && 对象 == null)
        {
            对象 = 池.Dequeue();
        }

        if (对象 == null)
        {
            // Instantiated with no parent; it is parented below.
            对象 = Instantiate(预制体);
        }

        对象.transform.SetParent(父级, false);
        对象.transform.position = 位置;
        对象.transform.rotation = 旋转;
        对象.transform.localScale = Vector3.one;
        对象.SetActive(true);
        // Recorded so the return can find this prefab's queue.
        _活跃预制体特效映射[对象] = 预制体;
        if (!_活跃预制体特效.Contains(对象))
        {
            _活跃预制体特效.Add(对象);
        }
        return 对象;
    }

    void 安排归还预制体特效(GameObject 对象, float 延迟)
    {
        if (对象 == null) return;
        StartCoroutine(延迟归还预制体特效(对象, 延迟));
    }

    IEnumerator 延迟归还预制体特效(GameObject 对象, float 延迟)
    {
        yield return new WaitForSeconds(Mathf.Max(0.01f, 延迟));
        归还预制体特效对象(对象);
    }

    // 详细步骤：回收预制体特效对象，等待下一次复用。
    void 归还预制体特效对象(GameObject 对象)
    {
        if (对象 == null) return;

        对象.transform.DOKill();
        // Clears particles and trails so a reused instance starts empty.
        foreach (ParticleSystem 粒子 in 对象.GetComponentsInChildren<ParticleSystem>(true))
        {
            粒子.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子.Clear(true);
        }
        foreach (TrailRenderer 拖尾 in 对象.GetComponentsInChildren<TrailRenderer>(true))
        {
            拖尾.emitting = false;
            拖尾.Clear();
        }
        对象.SetActive(false);
        尝试归位到对象池根节点(对象.transform);
        _活跃预制体特效.Remove(对象);

        // An object missing from the map is deactivated but not queued again.
        if (_活跃预制体特效映射.TryGetValue(对象, out GameObject 预制体))
        {
            _活跃预制体特效映射.Remove(对象);
            if (!_预制体特效对象池.TryGetValue(预制体, out Queue<GameObject> 池))
            {
                池 = new Queue<GameObject>();
                _预制体特效对象池[预制体] = 池;
            }
            池.Enqueue(对象);
        }
    }
}
