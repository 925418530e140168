/*
 * Casts a chain lightning attack. After a 0.5 s wind-up it starts one or more chains spaced by
 * four hop delays, with extra casts coming from the 连击 passive. Each chain repeatedly picks the
 * nearest living enemy not yet hit and spawns a pooled bullet stretched between the previous point
 * and that enemy. It hides the bullet's own sprites and animators and draws a flickering jagged
 * line instead. The damage multiplier shrinks with each hop down to a floor, and the chain stops
 * when hops run out or no enemy is left in range.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class 闪电链_技能 : SkillBase
{
    [Header("闪电链参数")]
    public float 闪电链持续时间 = 0.2f;
    /// <summary>
    /// Wait between hops; four times this value also spaces the repeated casts.
    /// </summary>
    public float 每次弹射延迟 = 0.08f;
    public float 最大弹射距离 = 6.5f;

    /// <summary>
    /// Hop n gets 首跳伤害倍率 × 每跳衰减系数^n, never below 最低伤害倍率.
    /// </summary>
    public float 首跳伤害倍率 = 1.8f;
    public float 每跳衰减系数 = 0.82f;
    public float 最低伤害倍率 = 0.45f;

    public override void 生成主描述()
    {
        主描述 = LocalizationManager.GetTranslation("技能_闪电链描述", true, 0, true, false, null, null, true);
    }

    public override IEnumerator 释放技能()
    {
        yield return 协程优化工具.等待(0.5f);

        int 释放次数 = 1;
        if (释放者.被动技能?.技能名字 == "连击")
        {
            // Level 3 gives 0.11, an 11% chance of a second cast. Level 48 gives 1.01, so the loop
            // adds one guaranteed cast and leaves a 1% chance of one more.
            float 百分之 = 0.05f + 0.02f * 释放者.被动技能.等级;
            while (百分之 >= 1f)
            {
                释放次数++;
                百分之 -= 1f;
            }

            if (UnityEngine.Random.value < 百分之)
            {
                释放次数++;
            }
        }

        // With the default 0.08 s delay, casts start 0.32 s apart; the chains run at the same
        // time, each in its own coroutine.
        float 单次播放时间 = Mathf.Max(0.01f, 每次弹射延迟 * 4f);
        WaitForSeconds 连发等待 = 协程优化工具.等待(单次播放时间);
        for (int i = 0; i < 释放次数; i++)
        {
            StartCoroutine(执行闪电链());
            yield return 连发等待;
        }
    }

    private IEnumerator 执行闪电链()
    {
        天赋管理器.技能天赋加成 技能加成 = default;
        if (释放者 != null && 天赋管理器.Instance != null)
        {
            技能加成 = 天赋管理器.Instance.计算技能天赋加成(释放者, 技能名);
        }

        // At least one hop, from bullet count plus the talent bonus; the 传导 passive then adds its
        // level on top.
        int 传递次数 = Mathf.Max(1, 子弹数量 + 技能加成.增加子弹数量);
        if (释放者.被动技能?.技能名字 == "传导")
        {
            传递次数 += 释放者.被动技能.等级;
        }

        // Holds only the targets hit by this chain; separate casts keep separate sets and can hit
        // the same enemies.
        HashSet<GameObject> 已攻击目标 = new HashSet<GameObject>();
        WaitForSeconds 跳跃等待 = 协程优化工具.等待(Mathf.Max(0.01f, 每次弹射延迟));
        Vector3 起点 = 释放者.transform.position;
        // The first target ignores 最大弹射距离, so the chain always reaches the nearest enemy anywhere;
        // later hops are limited to that range, 6.5 units by default.
        GameObject 目标 = 获取下一个目标(起点, 已攻击目标, 最大弹射距离, true);

        // When bullet creation returns null, the hop is still counted, and with no wait and no new
        // target the next pass tries the same enemy again.
        for (int 跳数 = 0; 跳数 < 传递次数 && 目标 != null; 跳数++)
        {
            已攻击目标.Add(目标);

            GameObject lightningEffect = 子弹对象池辅助.创建子弹(子弹, 释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
            if (lightningEffect != null)
            {
                // Aims 0.08 units above the enemy's pivot; this offset point also becomes the
                // start of the next hop.
                Vector3 目标位置 = 目标.transform.position + new Vector3(0f, 0.08f, 0f);
                float 距离 = Vector3.Distance(起点, 目标位置);
                // A near-zero distance ends the whole chain, not just this hop, and leaves the
                // bullet just created as it is.
                if (距离 <= 0.01f)
                {
                    yield break;
                }

                Vector3 方向 = (目标位置 - 起点).normalized;
                float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
                lightningEffect.transform.position = (起点 + 目标位置) * 0.5f;
                lightningEffect.transform.rotation = Quaternion.Euler(0f, 0f, 角度);
                // The bullet is centered between the two points, rotated along the hop and
                // stretched on X by distance / 1.4, clamped to 0.16–3.2. A 2.8 unit hop gives 2.0,
                // and a 7 unit hop caps at 3.2.
                lightningEffect.transform.localScale = new Vector3(Mathf.Clamp(距离 / 1.4f, 0.16f, 3.2f), 0.82f, 1f);

                隐藏原始子弹视觉(lightningEffect);
                播放闪电链视觉(lightningEffect, 起点, 目标位置);

                子弹Base 脚本 = lightningEffect.GetComponent<子弹Base>();
                if (脚本 != null)
                {
                    // Initialization and the growth and talent hooks run first, so the
                    // hop-specific values set below override them.
                    脚本.初始化(this, 释放者);
                    应用技能成长到子弹(脚本);
                    设置子弹归属(脚本);
                    脚本.应用技能天赋加成(技能加成);
                    if (释放者 != null && 释放者.类型 == character.角色类型.玩家)
                    {
                        int 穿透加成 = TalentEffectHelper.获取技能穿透加成(释放者, 技能名);
                        if (穿透加成 > 0) 脚本.穿透 += 穿透加成;
                    }

                    // With the defaults the multiplier is 1.8, 1.476, about 1.21, about 0.99 and
                    // so on. From hop 7 (1.8 × 0.82^7 ≈ 0.449) it sits on the 0.45 floor. The
                    // result is truncated to a whole number of at least 1, so a base of 100 at hop
                    // 1 becomes 147.
                    float 伤害倍率 = Mathf.Max(最低伤害倍率, 首跳伤害倍率 * Mathf.Pow(每跳衰减系数, 跳数));
                    脚本.伤害倍率 = (long)Mathf.Max(1f, 脚本.伤害倍率 * 伤害倍率);
                    脚本.生命周期 = Mathf.Min(0.22f, 脚本.生命周期);
                    脚本.穿透 = Mathf.Max(1, 脚本.穿透);
                }

                yield return 跳跃等待;
                起点 = 目标位置;
                目标 = 获取下一个目标(起点, 已攻击目标, 最大弹射距离, false);
            }
        }
    }

    /// <summary>
    /// Public entry that copies the list into a set and always applies the 最大弹射距离 limit; a null or
    /// empty list means no exclusions.
    /// </summary>
    public GameObject 获取下一个目标(Vector3 当前位置, List<GameObject> 已攻击目标)
    {
        HashSet<GameObject> 已攻击集合 = null;
        if (已攻击目标 != null && 已攻击目标.Count > 0)
        {
            已攻击集合 = new HashSet<GameObject>(已攻击目标);
        }

        return 获取下一个目标(当前位置, 已攻击集合, 最大弹射距离, false);
    }

    /// <summary>
    /// Scans direct children of the enemy layer and skips inactive objects, already-hit ones and
    /// those without a living character. It keeps the one with the smallest squared distance; on a
    /// tie the first child found wins, and it returns null when nothing qualifies.
    /// </summary>
    private GameObject 获取下一个目标(Vector3 当前位置, HashSet<GameObject> 已攻击目标, float 最大距离, bool 忽略距离限制)
    {
        Transform 敌人父物体 = 层级.Instance.敌人层;
        if (敌人父物体 == null || 敌人父物体.childCount == 0) return null;

        GameObject 最近目标 = null;
        float 最短距离 = float.MaxValue;
        float 最大距离平方 = 最大距离 * 最大距离;

        foreach (Transform 敌人 in 敌人父物体)
        {
            GameObject 对象 = 敌人.gameObject;
            if (!对象.activeSelf) continue;
            if (已攻击目标 != null && 已攻击目标.Contains(对象)) continue;

            character 敌人角色 = 敌人.GetComponent<character>();
            if (敌人角色 == null || 敌人角色.true_hp <= 0 || 敌人角色.状态 == 角色状态.死亡) continue;

            // Squared distances avoid a square root, and the limit is squared to match: 6.5
            // becomes 42.25.
            float 距离 = (敌人.position - 当前位置).sqrMagnitude;
            if (!忽略距离限制 && 距离 > 最大距离平方) continue;
            if (距离 < 最短距离)
            {
                最短距离 = 距离;
                最近目标 = 对象;
            }
        }

        return 最近目标;
    }

    private static void 隐藏原始子弹视觉(GameObject lightningEffect)
    {
        if (lightningEffect == null)
        {
            return;
        }

        // Includes inactive children, so none of the pooled bullet's own look shows and only the
        // line from 播放闪电链视觉 is visible; other components on the bullet are not touched.
        SpriteRenderer[] 渲染器 = lightningEffect.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < 渲染器.Length; i++)
        {
            if (渲染器[i] != null)
            {
                渲染器[i].enabled = false;
            }
        }

        Animator[] 动画器 = lightningEffect.GetComponentsInChildren<Animator>(true);
        for (int i = 0; i < 动画器.Length; i++)
        {
            if (动画器[i] != null)
            {
                动画器[i].enabled = false;
            }
        }
    }

    private void 播放闪电链视觉(GameObject lightningEffect, Vector3 起点, Vector3 终点)
    {
        // A new child is created for every hop and destroyed by the flicker coroutine rather than
        // pooled.
        GameObject 视觉对象 = new GameObject("闪电链段视觉");
        视觉对象.transform.SetParent(lightningEffect.transform, false);
        视觉对象.transform.position = Vector3.zero;
        视觉对象.transform.rotation = Quaternion.identity;
        视觉对象.transform.localScale = Vector3.one;

        LineRenderer 线段 = 视觉对象.AddComponent<LineRenderer>();
        线段.positionCount = 9;
        // World-space points keep the line unaffected by the stretch and rotation applied to the
        // bullet.
        线段.useWorldSpace = true;
        线段.startWidth = 0.12f;
        线段.endWidth = 0.04f;
        线段.sortingOrder = 10;

        Material 材质 = 获取闪电链材质();
        if (材质 != null)
        {
            线段.sharedMaterial = 材质;
        }

        线段.colorGradient = 获取闪电链渐变();

        Vector3 方向 = (终点 - 起点).normalized;
        Vector3 垂直方向 = new Vector3(-方向.y, 方向.x, 0f);
        for (int i = 0; i < 线段.positionCount; i++)
        {
            float 进度 = i / (float)(线段.positionCount - 1);
            Vector3 点 = Vector3.Lerp(起点, 终点, 进度);
            // The end points stay exact, and the seven inner points shift up to 0.18 units
            // sideways.
            float 偏移 = (i == 0 || i == 线段.positionCount - 1) ? 0f : UnityEngine.Random.Range(-0.18f, 0.18f);
            线段.SetPosition(i, 点 + 垂直方向 * 偏移);
        }

        // The coroutine runs on this skill rather than on the bullet, and it checks each step
        // whether the line has been destroyed.
        StartCoroutine(闪电链视觉闪烁(线段, 视觉对象));
    }

    private System.Collections.IEnumerator 闪电链视觉闪烁(LineRenderer 线段, GameObject 视觉对象)
    {
        float 计时 = 0f;
        // The default 0.2 s gives five steps of a fixed 0.04, each showing the line with about 78%
        // probability.
        float 持续时间 = Mathf.Max(0.08f, 闪电链持续时间);
        while (计时 < 持续时间 && 线段 != null)
        {
            线段.enabled = UnityEngine.Random.value > 0.22f;
            计时 += 0.04f;
            yield return 闪电链闪烁等待;
        }

        if (视觉对象 != null)
        {
            Destroy(视觉对象);
        }
    }

    private static readonly WaitForSeconds 闪电链闪烁等待 = 协程优化工具.等待(0.04f);

    private static Material 闪电链共享材质;

    /// <summary>
    /// Built on first call and shared by every instance; returns null without caching when the
    /// shader is missing, so the lookup runs again next call.
    /// </summary>
    private static Material 获取闪电链材质()
    {
        if (闪电链共享材质 == null)
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                return null;
            }

            闪电链共享材质 = new Material(shader)
            {
                hideFlags = HideFlags.None
            };
            闪电链共享材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            闪电链共享材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        }

        return 闪电链共享材质;
    }

    private static Gradient 闪电链渐变缓存;

    /// <summary>
    /// Built once with fixed colors, independent of any instance field: blue ends, a pale yellow
    /// center, opaque until 45% and fading out toward the target end.
    /// </summary>
    private static Gradient 获取闪电链渐变()
    {
        if (闪电链渐变缓存 != null)
        {
            return 闪电链渐变缓存;
        }

        闪电链渐变缓存 = new Gradient();
        闪电链渐变缓存.SetKeys(
            new GradientColorKey[]
            {
                new GradientColorKey(new Color(0.45f, 0.85f, 1f, 1f), 0f),
                new GradientColorKey(new Color(1f, 1f, 0.85f, 1f), 0.5f),
                new GradientColorKey(new Color(0.45f, 0.85f, 1f, 1f), 1f)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(1f, 0.45f),
                new GradientAlphaKey(0f, 1f)
            }
        );

        return 闪电链渐变缓存;
    }
}
