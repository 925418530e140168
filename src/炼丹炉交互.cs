/*
 * Runs a clickable furnace sprite that, while its set has at least one piece and 炼丹师套装.当前允许炼丹炉()
 * allows it, snaps next to the first living player character, animates a cyan outline and glow
 * material, and fires on a click or auto-click once its cooldown expires. Each firing is a coin
 * flip: a healing pill is lobbed at one random living player, or fireballs are lobbed at up to 8
 * valid enemies. Both kinds of projectile use the same parabolic coroutine, which runs an arrival
 * callback only on contact and then plays a short hit burst. Fireball damage goes through a lazily
 * built, hidden 子弹Base carrier, with a direct defense-based fallback. Sprites and materials are
 * generated at runtime and cached in static fields shared by every furnace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 炼丹炉交互发射物：仙丹 = 绿光丹体；炼丹火球 = 橙红火焰
/// </summary>
public class 炼丹炉交互 : MonoBehaviour
{
    /// <summary>
    /// Source of cooldown, heal ratio, fireball multiplier and auto-click. It is replaced only by a
    /// non-null set with at least one piece, and Update overwrites it each frame from the owner's
    /// 炼丹师 set when that set is valid.
    /// </summary>
    private 炼丹师套装 套装;
    /// <summary>
    /// Slot index and slot count passed to 获取炉X to place this furnace's x; 设置归属 clamps them to at
    /// least 0 and at least 1.
    /// </summary>
    private int 摆放序号;
    private int 摆放总数 = 1;
    /// <summary>
    /// Time.time before which every trigger path is ignored; it is reset to 0 on enable, so the
    /// first click after enabling always fires.
    /// </summary>
    private float 下次可用时间;
    /// <summary>
    /// True while 回落缩放 runs; it stops the idle breathing scale and 设置基础缩放 from writing localScale
    /// mid-pulse, and keeps a second pulse coroutine from starting.
    /// </summary>
    private bool 正在脉冲;
    private Vector3 基础缩放 = Vector3.one * 0.8f;

    // 氛围：青色轮廓扫光材质
    private Material 氛围材质;
    private static readonly Color 青色 = new Color(0.18f, 0.98f, 0.88f, 1f);
    private static readonly Color 青辉 = new Color(0.12f, 0.85f, 0.92f, 1f);
    private static readonly Color 扫光色 = new Color(0.75f, 1f, 0.98f, 1f);
    /// <summary>
    /// Seconds left of the post-fire glow boost; 触发炼丹 sets it to 0.45 and 更新氛围动画 counts it down.
    /// </summary>
    private float 爆发剩余;

    /// <summary>
    /// Root scales of the pill and fireball bodies; they also scale the trail end width and,
    /// through Hierarchy particle scaling, the attached particles.
    /// </summary>
    private const float 弹体尺寸倍率 = 0.38f;
    private const float 火球尺寸倍率 = 0.62f;

    // 火球借用子弹伤害链结算
    private 子弹Base 火球伤害载体;
    private SkillBase 火球伪技能;

    /// <summary>
    /// Static caches shared by all furnaces, built on first use and never destroyed here.
    /// </summary>
    private static Sprite _硬圆Sprite;
    private static Sprite _柔光Sprite;
    private static Material _弹体加色材质;
    private static Material _粒子材质;

    public character 归属角色 { get; private set; }

    /// <summary>
    /// The cooldown is cleared and the current scale is kept as the base; a near-zero scale
    /// (sqrMagnitude under 0.01, e.g. 0.05 on each axis gives 0.0075) falls back to 0.8.
    /// </summary>
    private void OnEnable()
    {
        下次可用时间 = 0f;
        基础缩放 = transform.localScale;
        if (基础缩放.sqrMagnitude < 0.01f) 基础缩放 = Vector3.one * 0.8f;
        应用青色氛围材质();
        炼丹师套装.应用炼丹炉排序(transform);
    }

    private void OnDisable()
    {
        // Cleared so a re-enabled furnace does not resume with leftover burst glow.
        爆发剩余 = 0f;
    }

    private void OnDestroy()
    {
        // The outline material is a per-furnace instance made with new Material, so it is
        // destroyed along with the component.
        if (氛围材质 != null)
        {
            Destroy(氛围材质);
            氛围材质 = null;
        }
    }

    /// <summary>
    /// Near-zero scales are ignored. During a pulse only the field changes, and the running 回落缩放
    /// lerps toward and finishes on the new base because it reads 基础缩放 every frame.
    /// </summary>
    public void 设置基础缩放(Vector3 缩放)
    {
        if (缩放.sqrMagnitude < 0.01f) return;
        基础缩放 = 缩放;
        if (!正在脉冲) transform.localScale = 基础缩放;
    }

    public void 设置归属(character 角色, 炼丹师套装 新套装, int 序号, int 总数)
    {
        归属角色 = 角色;
        摆放序号 = Mathf.Max(0, 序号);
        摆放总数 = Mathf.Max(1, 总数);
        // An invalid set leaves the previous one in place instead of clearing it.
        if (新套装 != null && 新套装.套装件数 >= 1) 套装 = 新套装;
    }

    public void 同步套装(炼丹师套装 新套装)
    {
        if (新套装 != null && 新套装.套装件数 >= 1) 套装 = 新套装;
    }

    /// <summary>
    /// The glow animation runs before any early return, so the furnace keeps breathing even without
    /// a valid set. Positioning and triggering happen only when the set is valid and furnaces are
    /// allowed.
    /// </summary>
    private void Update()
    {
        更新氛围动画();
        // 用 归属角色 的套装兜底
        if (归属角色 != null && 归属角色.套装层 != null && 归属角色.套装层.炼丹师 != null && 归属角色.套装层.炼丹师.套装件数 >= 1)
            套装 = 归属角色.套装层.炼丹师;
        if (套装 == null || 套装.套装件数 < 1) return;
        if (!炼丹师套装.当前允许炼丹炉()) return;

        贴地到角色旁();

        // 触发炼丹 pushes 下次可用时间 forward, so if the auto trigger fires, the click check below fails in
        // the same frame whenever the cooldown is positive.
        if (套装.自动点击() && Time.time >= 下次可用时间) 触发炼丹();

        // A polled hit test against the furnace's Collider2D, separate from OnMouseDown; both
        // paths share the same cooldown.
        if (Input.GetMouseButtonDown(0) && Time.time >= 下次可用时间 && 鼠标点中炉子())
            触发炼丹();
    }

    /// <summary>
    /// This path checks only set validity and the cooldown, not 当前允许炼丹炉 or positioning.
    /// </summary>
    private void OnMouseDown()
    {
        if (套装 == null || 套装.套装件数 < 1) return;
        if (Time.time < 下次可用时间) return;
        触发炼丹();
    }

    /// <summary>
    /// Uses the first active, non-dead character under 玩家层, then stops. The furnace is reparented
    /// under the scene layer (or the pet layer) while keeping its world position. The character's
    /// position is converted into that parent's local space, x is replaced by the slot position,
    /// and y is raised by the furnace's floor offset. The furnace snaps only when it drifts more
    /// than 0.35 in y or 0.8 in x: a target y of 1.2 from 1.0 is left alone, while 1.5 snaps.
    /// </summary>
    private void 贴地到角色旁()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            Transform t = 层级.Instance.玩家层.GetChild(i);
            if (t == null || !t.gameObject.activeInHierarchy) continue;
            character 角色 = t.GetComponent<character>();
            if (角色 == null || 角色.状态 == 角色状态.死亡) continue;
            Transform 场景 = 层级.Instance.场景层 != null ? 层级.Instance.场景层 : 层级.Instance.宠物层;
            if (场景 != null && transform.parent != 场景) transform.SetParent(场景, true);
            float 缩放 = 炼丹师套装.获取场景缩放();
            Vector3 站位 = 场景 != null ? 场景.InverseTransformPoint(t.position) : t.position;
            站位.x = 炼丹师套装.获取炉X(缩放, 摆放序号, 摆放总数);
            站位.y += 炼丹师套装.获取炉底贴地抬高(transform);
            站位.z = 0f;
            Vector3 cur = transform.localPosition;
            if (Mathf.Abs(cur.y - 站位.y) > 0.35f || Mathf.Abs(cur.x - 站位.x) > 0.8f || Mathf.Abs(cur.z) > 0.01f)
                transform.localPosition = 站位;
            break;
        }
    }

    private bool 鼠标点中炉子()
    {
        // The camera from ScreenAdapter takes priority, with Camera.main as a fallback; with no
        // camera, the click never hits.
        Camera cam = null;
        if (ScreenAdapter.Instance != null && ScreenAdapter.Instance.主相机 != null)
            cam = ScreenAdapter.Instance.主相机;
        if (cam == null) cam = Camera.main;
        if (cam == null) return false;
        Vector3 w = cam.ScreenToWorldPoint(Input.mousePosition);
        Collider2D c = GetComponent<Collider2D>();
        return c != null && c.OverlapPoint(w);
    }

    private void 触发炼丹()
    {
        if (套装 == null || 套装.套装件数 < 1 || 层级.Instance == null) return;
        // The cooldown is set before spawning, so a spawn that finds no targets still consumes the
        // use.
        下次可用时间 = Time.time + 套装.获取冷却();
        // A 50/50 split between a pill and a fireball volley.
        if (UnityEngine.Random.value < 0.5f) 蹦出仙丹();
        else 喷射火球();
        爆发剩余 = 0.45f;
        if (!正在脉冲) StartCoroutine(回落缩放());
    }

    // ---------------- 氛围（All-in-One Outline + Shine） ----------------
    private void 应用青色氛围材质()
    {
        // The material is created once per furnace and re-tuned on each call. If the sprite
        // renderer or shader is missing, 氛围材质 stays null and 更新氛围动画 retries every frame.
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr == null) return;
        Shader shader = Shader.Find("AllIn1SpriteShader/AllIn1SpriteShader");
        if (shader == null) return;
        if (氛围材质 == null) 氛围材质 = new Material(shader);
        // 3000 is Unity's Transparent render queue.
        氛围材质.renderQueue = 3000;
        氛围材质.DisableKeyword("RECTSIZE_ON");
        氛围材质.EnableKeyword("OUTBASE_ON");
        氛围材质.EnableKeyword("GLOW_ON");
        氛围材质.EnableKeyword("SHINE_ON");
        氛围材质.DisableKeyword("INNEROUTLINE_ON");
        氛围材质.DisableKeyword("ALPHAOUTLINE_ON");
        氛围材质.DisableKeyword("HSV_ON");
        氛围材质.DisableKeyword("CONTRAST_ON");
        氛围材质.DisableKeyword("SHADOW_ON");

        氛围材质.SetFloat("_RectSize", 1f);
        氛围材质.SetColor("_OutlineColor", new Color(0.35f, 0.9f, 0.82f, 0.7f));
        氛围材质.SetFloat("_OutlineAlpha", 0.55f);
        氛围材质.SetFloat("_OutlineGlow", 2.2f);
        氛围材质.SetFloat("_OutlineWidth", 0.007f);
        氛围材质.SetFloat("_OutlinePixelWidth", 1f);
        氛围材质.SetColor("_GlowColor", new Color(0.25f, 0.75f, 0.72f, 0.55f));
        氛围材质.SetFloat("_Glow", 0.7f);
        氛围材质.SetFloat("_GlowGlobal", 1.02f);
        氛围材质.SetColor("_ShineColor", new Color(0.85f, 1f, 0.95f, 0.7f));
        氛围材质.SetFloat("_ShineLocation", 0.2f);
        氛围材质.SetFloat("_ShineRotate", 0.5f);
        氛围材质.SetFloat("_ShineWidth", 0.1f);
        氛围材质.SetFloat("_ShineGlow", 1.4f);
        // sharedMaterial assigns this instance directly, without Unity cloning another copy.
        sr.sharedMaterial = 氛围材质;
        炼丹师套装.应用炼丹炉排序(transform);
    }

    /// <summary>
    /// 呼吸 swings between 0 and 1 with a period of about 5.5 s, and the shine sweeps from 0 to 1.1
    /// every ~6.1 s. Glow idles between 0.45 and 1.0. After a firing it gains up to 1.4, fading
    /// linearly: 0.2 s after firing, 爆发剩余 is 0.25, so k ≈ 0.56 and about 0.78 is added.
    /// </summary>
    private void 更新氛围动画()
    {
        if (氛围材质 == null)
        {
            应用青色氛围材质();
            if (氛围材质 == null) return;
        }
        float t = Time.time;
        // The same sine as the idle scale below, so glow and size breathe together.
        float 呼吸 = 0.5f + 0.5f * Mathf.Sin(t * 1.15f);
        氛围材质.SetFloat("_ShineLocation", Mathf.Repeat(t * 0.18f, 1.1f));
        氛围材质.SetFloat("_Glow", 0.45f + 呼吸 * 0.55f);
        氛围材质.SetFloat("_OutlineGlow", 1.6f + 呼吸 * 1.2f);
        氛围材质.SetFloat("_OutlineWidth", 0.0055f + 呼吸 * 0.0035f);
        氛围材质.SetFloat("_ShineGlow", 1.1f + 呼吸 * 0.6f);
        if (爆发剩余 > 0f)
        {
            爆发剩余 -= Time.deltaTime;
            float k = Mathf.Clamp01(爆发剩余 / 0.45f);
            氛围材质.SetFloat("_Glow", 0.45f + 呼吸 * 0.55f + k * 1.4f);
        }
        // Idle scale wobble of ±2.5%, suspended while a pulse owns the scale.
        if (!正在脉冲 && 基础缩放.sqrMagnitude > 0.01f)
            transform.localScale = 基础缩放 * (1f + 0.025f * Mathf.Sin(t * 1.15f));
    }

    /// <summary>
    /// The scale jumps to 1.2× the base and lerps back over 0.25 s. The final assignment and flag
    /// reset hand the scale back to the idle breathing.
    /// </summary>
    private IEnumerator 回落缩放()
    {
        正在脉冲 = true;
        float t = 0f;
        Vector3 起 = 基础缩放 * 1.2f;
        transform.localScale = 起;
        while (t < 0.25f)
        {
            t += Time.deltaTime;
            transform.localScale = Vector3.Lerp(起, 基础缩放, t / 0.25f);
            yield return null;
        }
        transform.localScale = 基础缩放;
        正在脉冲 = false;
    }

    /// <summary>
    /// Candidates are every child of 玩家层 with a character that is not dead and has hp above 0; with
    /// none, no pill is launched.
    /// </summary>
    private void 蹦出仙丹()
    {
        if (层级.Instance.玩家层 == null) return;
        List<character> 候选 = new List<character>();
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character ch = 层级.Instance.玩家层.GetChild(i)?.GetComponent<character>();
            if (ch != null && ch.状态 != 角色状态.死亡 && ch.true_hp > 0) 候选.Add(ch);
        }
        if (候选.Count == 0) return;
        character dest = 候选[UnityEngine.Random.Range(0, 候选.Count)];
        // The heal amount is fixed at launch from max HP times the set's ratio, e.g. 5000 × 0.05 =
        // 250.
        long 恢复 = character.安全四舍五入到Long((double)dest.true_maxHP * 套装.获取仙丹恢复比例());
        Vector3 起 = transform.position + Vector3.up * (炼丹师套装.获取炉底贴地抬高(transform) + 0.02f);
        Vector3 终 = dest.transform.position + Vector3.up * 0.35f;
        character 丹目标 = dest;
        // The target is captured for the arrival callback. On arrival the heal applies only if the
        // target is still valid, and it is capped at max HP: at 4900/5000 hp, hp becomes 5000 but
        // the popup still shows +250.
        StartCoroutine(抛物线弹道(起, 终, true, 0f, 丹目标, () =>
        {
            if (!是有效战斗目标(丹目标)) return;
            丹目标.true_hp = Math.Min(丹目标.true_maxHP, 丹目标.true_hp + 恢复);
            if (GamePlay.Instance != null)
                GamePlay.Instance.发射飞字(丹目标.transform.position, 伤害数字.伤害类型.治疗, "+" + 恢复.ToString());
        }));
    }

    private void 喷射火球()
    {
        // The owner is the set's 释放人, falling back to a character found above the set. Without an
        // owner, no fireballs are fired.
        character owner = 套装 != null ? 套装.释放人 : null;
        if (owner == null && 套装 != null) owner = 套装.GetComponentInParent<character>();
        if (owner == null || 套装 == null) return;

        // Damage inputs are computed once per volley, so stat changes during flight do not affect
        // it.
        long 基准伤害 = character.安全四舍五入到Long((double)owner.true_火焰掌握 * 套装.获取火球倍率());
        double 平均魔攻 = character.获取安全平均值(owner.true_最大魔法伤害, owner.true_最小魔法伤害);
        Vector3 起 = transform.position + Vector3.up * (炼丹师套装.获取炉底贴地抬高(transform) + 0.02f);
        int 出发 = 0;
        if (层级.Instance != null && 层级.Instance.敌人层 != null)
        {
            // Enemies are taken in child order. Only valid targets count toward the cap of 8, and
            // each launch is delayed 0.06 s more than the last, so the 8th leaves 0.42 s after the
            // first.
            for (int i = 0; i < 层级.Instance.敌人层.childCount && 出发 < 8; i++)
            {
                Transform t = 层级.Instance.敌人层.GetChild(i);
                if (t == null) continue;
                character 敌 = t.GetComponent<character>();
                if (!是有效战斗目标(敌)) continue;
                出发++;
                Vector3 终 = 敌.transform.position + Vector3.up * 0.28f;
                const float 间隔 = 0.06f;
                // Per-iteration copies so each closure keeps its own enemy.
                character 目标敌 = 敌;
                character 攻击者 = owner;
                StartCoroutine(抛物线弹道(起, 终, false, (出发 - 1) * 间隔, 目标敌, () =>
                {
                    if (!是有效战斗目标(目标敌)) return;
                    以玩家子弹结算火球伤害(攻击者, 目标敌, 基准伤害, 平均魔攻);
                }));
            }
        }
    }

    /// <summary>火球伤害按「基准伤害×倍率%」走子弹结算；平均魔攻≤0 时直接扣防御后伤害</summary>
    private void 以玩家子弹结算火球伤害(character 攻击者, character 目标敌人, long 基准伤害, double 平均魔攻)
    {
        // Callers check target validity before calling; a null attacker or a base damage of 0 or
        // less does nothing.
        if (攻击者 == null || 基准伤害 <= 0) return;
        Vector3 显示位置 = 目标敌人.transform.position;

        if (平均魔攻 > 0)
        {
            // With positive average magic attack, the hit goes through the hidden bullet carrier
            // so it uses the bullet damage chain.
            子弹Base 弹 = 获取或创建火球伤害载体();
            if (弹 != null)
            {
                弹.释放人 = 攻击者;
                弹.父技能 = 火球伪技能;
                弹.穿透 = 101;
                // Base damage expressed as a percentage of average magic attack, minimum 1: base
                // 300 against an average of 200 gives 150.
                弹.伤害倍率 = Math.Max(1, character.安全四舍五入到Long(基准伤害 * 100.0 / 平均魔攻));
                弹.归属玩家 = 攻击者;
                弹.归属技能名 = "炼丹火球";
                弹.归属玩家角色ID = 攻击者.角色ID;
                弹.归属玩家名称 = 攻击者.Cname;
                弹.归属玩家职业 = 攻击者.角色职业;
                弹.transform.position = 显示位置;
                弹.造成伤害(目标敌人);
                return;
            }
        }

        // 兜底：直接扣除防御后伤害
        long 伤害 = character.计算防御后伤害跳过攻击者最终增伤(目标敌人, 基准伤害, 攻击者, 150f, -1f, false);
        if (伤害 <= 0) return;
        目标敌人.true_hp = Math.Max(0L, 目标敌人.true_hp - 伤害);
        if (GamePlay.Instance != null)
            GamePlay.Instance.发射飞字(显示位置, 伤害数字.伤害类型.红色, 伤害.ToString());
        if (目标敌人.true_hp <= 0)
        {
            目标敌人.凶手 = 攻击者;
            目标敌人.开始死亡();
        }
    }

    /// <summary>
    /// Created once, lazily. The shell is an inactive child of the furnace, so it is destroyed
    /// along with it.
    /// </summary>
    private 子弹Base 获取或创建火球伤害载体()
    {
        if (火球伤害载体 != null) return 火球伤害载体;
        GameObject 壳 = new GameObject("炼丹_火球伤害载体");
        壳.transform.SetParent(transform, false);
        壳.SetActive(false);
        火球伪技能 = 壳.AddComponent<SkillBase>();
        火球伪技能.技能名 = "炼丹火球";
        火球伪技能.类型 = SkillBase.技能类型.魔法;
        火球伪技能.等级 = 1;
        火球伤害载体 = 壳.AddComponent<子弹Base>();
        return 火球伤害载体;
    }

    /// <summary>
    /// A target is valid when it is non-null, active in the hierarchy, not dead, has hp above 0,
    /// and has not been returned to the monster pool.
    /// </summary>
    private static bool 是有效战斗目标(character c)
    {
        if (c == null) return false;
        if (!c.gameObject.activeInHierarchy) return false;
        if (c.状态 == 角色状态.死亡 || c.true_hp <= 0) return false;
        怪物池标记 池 = c.GetComponent<怪物池标记>();
        if (池 != null && 池.已归还) return false;
        return true;
    }

    private IEnumerator 抛物线弹道(Vector3 起点, Vector3 终点, bool 仙丹, float 延迟,
        character 跟踪目标, System.Action 到达)
    {
        // The target is checked again after the stagger delay, since it may have died in the
        // meantime.
        if (延迟 > 0f) yield return new WaitForSeconds(延迟);
        if (跟踪目标 != null && !是有效战斗目标(跟踪目标)) yield break;
        // With effects disabled, the arrival callback runs immediately, so the heal or damage
        // still lands with no projectile.
        if (设置UI.特效已屏蔽)
        {
            到达?.Invoke();
            yield break;
        }
        // With a tracked target, the caller's end point, including its upward offset, is replaced
        // by the target's current position.
        if (跟踪目标 != null) 终点 = 跟踪目标.transform.position;

        // A floor of 0.001 keeps the progress division finite when start and end coincide.
        float 总距离 = Mathf.Max(Vector3.Distance(起点, 终点), 0.001f);
        const float 速度 = 5.2f;
        // A safety timeout, e.g. distance 3 → 3/5.2 ≈ 0.58 s, clamped into 0.5–0.95, plus 1.2
        // gives ≈ 1.78 s. If it runs out without contact, the body is destroyed with no callback.
        float 时长上限 = Mathf.Clamp(总距离 / 速度, 0.5f, 0.95f) + 1.2f;
        // Arc height grows with distance: at distance 3, a pill peaks at 1.44 and a fireball at
        // 0.96.
        float 弧高 = 仙丹
            ? Mathf.Clamp(总距离 * 0.48f, 1.05f, 2.35f)
            : Mathf.Clamp(总距离 * 0.32f, 0.75f, 1.85f);

        GameObject go = 创建分层弹体(仙丹);
        go.transform.position = 起点;

        Vector3 上一帧 = 起点;
        float t = 0f;
        float 已飞 = 0f;
        bool 触碰 = false;
        while (go != null && t < 时长上限)
        {
            t += Time.deltaTime;
            if (跟踪目标 != null && 是有效战斗目标(跟踪目标))
                终点 = 跟踪目标.transform.position;

            // Progress is distance flown over the launch distance, not over the current distance,
            // so k reaches 1 after a fixed 总距离/5.2 seconds even if the target moves.
            已飞 += 速度 * Time.deltaTime;
            float k = Mathf.Clamp01(已飞 / 总距离);

            Vector3 平 = Vector3.Lerp(起点, 终点, k);
            // Contact is declared within 0.12 of the end point or at full progress.
            if (Vector3.Distance(平, 终点) <= 0.12f || k >= 1f)
            {
                go.transform.position = 终点;
                触碰 = true;
                break;
            }

            Vector3 当前 = 平;
            // 4k(1−k) is 0 at both ends and 1 at k = 0.5, so the full arc height is reached at
            // mid-flight.
            当前.y += 弧高 * 4f * k * (1f - k);

            Vector3 方向 = 当前 - 上一帧;
            go.transform.position = 当前;
            // The body rotates to face its frame-to-frame motion; tiny steps are skipped to avoid
            // noisy angles.
            if (方向.sqrMagnitude > 0.00001f)
            {
                float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
                go.transform.rotation = Quaternion.Euler(0f, 0f, 角度);
            }
            脉冲分层(go.transform, 仙丹, t);
            上一帧 = 当前;
            yield return null;
        }

        // On contact, the callback runs, a burst plays, and the body is hidden but kept for 0.22 s
        // so its trail and particles fade before destruction.
        if (go != null && 触碰)
        {
            go.transform.position = 终点;
            到达?.Invoke();
            播放命中爆发(go.transform.position, 仙丹);
            隐藏弹体本体(go);
            yield return new WaitForSeconds(0.22f);
        }
        if (go != null) Destroy(go);
    }

    // ---------------- 分层弹体（外光晕 + 实心弹体 + 亮芯） ----------------
    private GameObject 创建分层弹体(bool 仙丹)
    {
        // The body is parented under the bullet layer when there is one, otherwise under the
        // furnace's parent, keeping world position.
        GameObject 体 = new GameObject(仙丹 ? "炼丹_仙丹" : "炼丹_火球");
        Transform 父 = 层级.Instance != null && 层级.Instance.子弹层 != null
            ? 层级.Instance.子弹层 : transform.parent;
        if (父 != null) 体.transform.SetParent(父, true);

        体.transform.localScale = Vector3.one * (仙丹 ? 弹体尺寸倍率 : 火球尺寸倍率);
        体.transform.rotation = Quaternion.identity;

        // Layers stack from this base at +0 to +3, so the core draws over the halo.
        int 排序 = 层级.限制战斗特效层级(4);

        Sprite 硬圆 = 获取硬圆Sprite();
        Sprite 柔光 = 获取柔光Sprite();
        if (仙丹)
        {
            // 仙丹：外晕 → 外丹 → 内丹 → 芯
            添加精灵层(体.transform, "晕", 柔光, new Color(0.35f, 1f, 0.42f, 0.28f), 0.20f, 排序);
            添加精灵层(体.transform, "外丹", 硬圆, new Color(0.18f, 0.82f, 0.28f, 1f), 0.11f, 排序 + 1);
            添加精灵层(体.transform, "内丹", 硬圆, new Color(0.52f, 1f, 0.38f, 1f), 0.07f, 排序 + 2);
            添加精灵层(体.transform, "芯", 硬圆, new Color(0.88f, 1f, 0.72f, 1f), 0.03f, 排序 + 3, new Vector3(0.01f, 0.012f, 0f));
        }
        else
        {
            // 火球：外焰 → 中焰 → 内核 → 芯
            添加精灵层(体.transform, "外焰", 柔光, new Color(1f, 0.16f, 0.02f, 0.55f), 0.30f, 排序);
            添加精灵层(体.transform, "中焰", 硬圆, new Color(1f, 0.4f, 0.04f, 1f), 0.19f, 排序 + 1);
            添加精灵层(体.transform, "内核", 硬圆, new Color(1f, 0.72f, 0.12f, 1f), 0.12f, 排序 + 2);
            添加精灵层(体.transform, "芯", 硬圆, new Color(1f, 0.95f, 0.6f, 1f), 0.055f, 排序 + 3,
                new Vector3(0.008f, 0.010f, 0f));
        }

        添加拖尾(体, 仙丹, 排序);
        添加粒子层(体, 仙丹, true, 排序);
        添加粒子层(体, 仙丹, false, 排序);
        return 体;
    }

    /// <summary>
    /// Sizes are local, so they are multiplied again by the root scale set in 创建分层弹体.
    /// </summary>
    private static void 添加精灵层(Transform 父, string 名, Sprite 图, Color 色, float 尺寸, int 排序,
        Vector3 偏移 = default)
    {
        GameObject 层 = new GameObject(名);
        层.transform.SetParent(父, false);
        层.transform.localPosition = 偏移;
        层.transform.localScale = Vector3.one * 尺寸;
        SpriteRenderer sr = 层.AddComponent<SpriteRenderer>();
        sr.sprite = 图;
        sr.color = 色;
        sr.sortingOrder = 排序;
        sr.enabled = true;
    }

    private static void 添加拖尾(GameObject go, bool 仙丹, int 排序)
    {
        TrailRenderer tr = go.AddComponent<TrailRenderer>();
        tr.time = 仙丹 ? 0.20f : 0.16f;
        tr.startWidth = 仙丹 ? 0.0171f : 0.0527f;
        // For example, 0.004 × 0.38 ≈ 0.0015 for a pill and 0.004 × 0.62 ≈ 0.0025 for a fireball.
        tr.endWidth = 0.004f * (仙丹 ? 弹体尺寸倍率 : 火球尺寸倍率);
        tr.minVertexDistance = 0.02f;
        tr.numCapVertices = 4;
        tr.numCornerVertices = 2;
        tr.alignment = LineAlignment.View;
        tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        tr.receiveShadows = false;
        tr.sortingOrder = 排序;
        tr.emitting = true;
        Material 发光 = 获取弹体加色材质();
        if (发光 != null) tr.sharedMaterial = 发光;

        Gradient g = new Gradient();
        if (仙丹)
        {
            g.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(0.78f, 1f, 0.55f), 0f),
                    new GradientColorKey(new Color(0.28f, 0.92f, 0.32f), 0.4f),
                    new GradientColorKey(new Color(0.08f, 0.55f, 0.22f), 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0.92f, 0f),
                    new GradientAlphaKey(0.42f, 0.5f),
                    new GradientAlphaKey(0f, 1f)
                });
        }
        else
        {
            g.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color(1f, 0.95f, 0.5f), 0f),
                    new GradientColorKey(new Color(1f, 0.42f, 0.08f), 0.38f),
                    new GradientColorKey(new Color(0.45f, 0.04f, 0.02f), 1f)
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.50f, 0.45f),
                    new GradientAlphaKey(0f, 1f)
                });
        }
        tr.colorGradient = g;
        tr.Clear();
    }

    /// <summary>绑在弹体上：近核细粒子 + 外层游离粒子</summary>
    private static void 添加粒子层(GameObject go, bool 仙丹, bool 近核, int 排序)
    {
        // World simulation leaves particles behind as the body moves, and rateOverDistance adds
        // more at higher speed. The system is stopped and cleared right after creation so it
        // starts with Play only after configuration.
        GameObject 粒子体 = new GameObject(近核 ? "近核粒子" : "外层粒子");
        粒子体.transform.SetParent(go.transform, false);
        粒子体.transform.localPosition = Vector3.zero;

        ParticleSystem ps = 粒子体.AddComponent<ParticleSystem>();
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = ps.main;
        main.playOnAwake = false;
        main.loop = true;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
        main.maxParticles = 近核 ? 18 : 14;
        main.startLifetime = 近核 ? new ParticleSystem.MinMaxCurve(0.10f, 0.18f) : new ParticleSystem.MinMaxCurve(0.14f, 0.24f);
        main.startSpeed = 近核 ? new ParticleSystem.MinMaxCurve(0.04f, 0.12f) : new ParticleSystem.MinMaxCurve(0.06f, 0.16f);
        main.startSize = 近核 ? new ParticleSystem.MinMaxCurve(0.012f, 0.022f) : new ParticleSystem.MinMaxCurve(0.016f, 0.03f);
        main.gravityModifier = 仙丹 ? (近核 ? 0.02f : 0.08f) : (近核 ? 0.08f : 0.18f);
        main.startColor = 近核粒子色(仙丹, 近核);

        var em = ps.emission;
        em.rateOverTime = 近核 ? 8f : 5f;
        em.rateOverDistance = 近核 ? 10f : 6f;

        var sh = ps.shape;
        sh.enabled = true;
        sh.shapeType = ParticleSystemShapeType.Circle;
        sh.radius = 近核 ? 0.012f : 0.022f;
        sh.radiusThickness = 1f;

        var col = ps.colorOverLifetime;
        col.enabled = true;
        col.color = new ParticleSystem.MinMaxGradient(粒子生命渐变(仙丹, 近核));

        var size = ps.sizeOverLifetime;
        size.enabled = true;
        // Each particle shrinks from full size to 5% over its life.
        size.size = new ParticleSystem.MinMaxCurve(1f,
            AnimationCurve.EaseInOut(0f, 1f, 1f, 0.05f));

        var noise = ps.noise;
        noise.enabled = true;
        noise.strength = 近核 ? 0.06f : 0.10f;
        noise.frequency = 2.2f;
        noise.scrollSpeed = 0.35f;

        ParticleSystemRenderer r = 粒子体.GetComponent<ParticleSystemRenderer>();
        r.renderMode = ParticleSystemRenderMode.Billboard;
        r.sortingOrder = 排序;
        Material 粒子材质 = 获取粒子材质();
        if (粒子材质 != null) r.sharedMaterial = 粒子材质;

        ps.Play(true);
    }

    private static ParticleSystem.MinMaxGradient 近核粒子色(bool 仙丹, bool 近核)
    {
        // Start colors are picked randomly between each pair.
        if (仙丹)
            return 近核
                ? new ParticleSystem.MinMaxGradient(new Color(0.82f, 1f, 0.55f, 0.95f), new Color(0.32f, 0.95f, 0.28f, 0.85f))
                : new ParticleSystem.MinMaxGradient(new Color(0.28f, 0.92f, 0.35f, 0.75f), new Color(0.12f, 0.58f, 0.22f, 0.4f));
        return 近核
            ? new ParticleSystem.MinMaxGradient(new Color(1f, 0.95f, 0.55f, 1f), new Color(1f, 0.55f, 0.10f, 0.85f))
            : new ParticleSystem.MinMaxGradient(new Color(1f, 0.35f, 0.05f, 0.7f), new Color(0.45f, 0.06f, 0.02f, 0.35f));
    }

    private static Gradient 粒子生命渐变(bool 仙丹, bool 近核)
    {
        Gradient g = new Gradient();
        if (仙丹)
        {
            if (近核)
                g.SetKeys(
                    new[] { new GradientColorKey(new Color(0.88f, 1f, 0.65f), 0f), new GradientColorKey(new Color(0.22f, 0.85f, 0.28f), 1f) },
                    new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            else
                g.SetKeys(
                    new[] { new GradientColorKey(new Color(0.40f, 1f, 0.45f), 0f), new GradientColorKey(new Color(0.08f, 0.50f, 0.22f), 1f) },
                    new[] { new GradientAlphaKey(0.8f, 0f), new GradientAlphaKey(0f, 1f) });
        }
        else if (近核)
            g.SetKeys(
                new[] { new GradientColorKey(new Color(1f, 0.95f, 0.55f), 0f), new GradientColorKey(new Color(1f, 0.35f, 0.05f), 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        else
            g.SetKeys(
                new[] { new GradientColorKey(new Color(1f, 0.40f, 0.08f), 0f), new GradientColorKey(new Color(0.25f, 0.04f, 0.02f), 1f) },
                new[] { new GradientAlphaKey(0.75f, 0f), new GradientAlphaKey(0f, 1f) });
        return g;
    }

    /// <summary>
    /// Only the outer halo or flame pulses, by ±8% at 10 or 16 rad/s. The names and the base sizes
    /// 0.20 and 0.30 must match those used in 创建分层弹体.
    /// </summary>
    private static void 脉冲分层(Transform 根, bool 仙丹, float t)
    {
        float 呼吸 = 1f + 0.08f * Mathf.Sin(t * (仙丹 ? 10f : 16f));
        Transform 外 = 根.Find(仙丹 ? "晕" : "外焰");
        if (外 != null)
        {
            float 基础 = 仙丹 ? 0.20f : 0.30f;
            外.localScale = Vector3.one * (基础 * 呼吸);
        }
    }

    /// <summary>
    /// Rendering is turned off rather than destroyed. StopEmitting lets live particles and trail
    /// segments finish on their own.
    /// </summary>
    private static void 隐藏弹体本体(GameObject go)
    {
        foreach (SpriteRenderer sr in go.GetComponentsInChildren<SpriteRenderer>(true))
            sr.enabled = false;
        foreach (TrailRenderer tr in go.GetComponentsInChildren<TrailRenderer>(true))
            tr.emitting = false;
        foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }

    // ---------------- 命中爆发 ----------------
    private void 播放命中爆发(Vector3 位置, bool 仙丹)
    {
        // The burst object removes itself after 0.32 s, longer than the 0.10–0.14 s flash tweens.
        GameObject 环 = new GameObject(仙丹 ? "炼丹_丹爆" : "炼丹_火爆");
        Transform 父 = 层级.Instance != null && 层级.Instance.子弹层 != null
            ? 层级.Instance.子弹层 : transform.parent;
        if (父 != null) 环.transform.SetParent(父, true);
        环.transform.position = 位置;
        环.transform.localScale = Vector3.one;
        int 排序 = 层级.限制战斗特效层级(5);

        添加命中闪光(环.transform, 仙丹, 排序 + 1);
        添加命中火花(环, 仙丹, true, 排序);
        添加命中火花(环, 仙丹, false, 排序);

        Destroy(环, 0.32f);
    }

    private static void 添加命中闪光(Transform 父, bool 仙丹, int 排序)
    {
        GameObject 闪 = new GameObject("闪光");
        闪.transform.SetParent(父, false);
        闪.transform.localPosition = Vector3.zero;
        闪.transform.localScale = Vector3.one * 0.08f;
        SpriteRenderer sr = 闪.AddComponent<SpriteRenderer>();
        sr.sprite = 获取柔光Sprite();
        sr.color = 仙丹
            ? new Color(0.55f, 1f, 0.45f, 0.72f)
            : new Color(1f, 0.85f, 0.45f, 0.65f);
        sr.sortingOrder = 排序;
        // SetLink ties each tween to the flash object, so destroying the burst also kills its
        // tweens.
        闪.transform.DOScale(0.16f, 0.10f).SetEase(Ease.OutQuad).SetLink(闪);
        sr.DOFade(0f, 0.14f).SetEase(Ease.InQuad).SetLink(闪);
    }

    /// <summary>
    /// A one-shot with no continuous emission; the Emit count makes the burst: fine sparks 8 for a
    /// pill and 10 for a fireball, dust 6 and 8.
    /// </summary>
    private static void 添加命中火花(GameObject 父, bool 仙丹, bool 细火花, int 排序)
    {
        GameObject 火 = new GameObject(细火花 ? "细火花" : "微尘");
        火.transform.SetParent(父.transform, false);

        ParticleSystem ps = 火.AddComponent<ParticleSystem>();
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = ps.main;
        main.playOnAwake = false;
        main.loop = false;
        main.duration = 0.2f;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 细火花 ? 16 : 12;
        main.startLifetime = 细火花 ? new ParticleSystem.MinMaxCurve(0.08f, 0.16f) : new ParticleSystem.MinMaxCurve(0.12f, 0.22f);
        if (仙丹)
        {
            main.startSpeed = 细火花 ? new ParticleSystem.MinMaxCurve(0.18f, 0.42f) : new ParticleSystem.MinMaxCurve(0.06f, 0.16f);
            main.startSize = 细火花 ? new ParticleSystem.MinMaxCurve(0.010f, 0.018f) : new ParticleSystem.MinMaxCurve(0.014f, 0.026f);
            main.gravityModifier = 细火花 ? 0.05f : 0.12f;
            main.startColor = 细火花
                ? new ParticleSystem.MinMaxGradient(new Color(0.82f, 1f, 0.55f, 1f), new Color(0.28f, 0.95f, 0.32f, 0.85f))
                : new ParticleSystem.MinMaxGradient(new Color(0.45f, 1f, 0.40f, 0.70f), new Color(0.12f, 0.62f, 0.22f, 0.40f));
        }
        else
        {
            main.startSpeed = 细火花 ? new ParticleSystem.MinMaxCurve(0.18f, 0.42f) : new ParticleSystem.MinMaxCurve(0.06f, 0.16f);
            main.startSize = 细火花 ? new ParticleSystem.MinMaxCurve(0.010f, 0.018f) : new ParticleSystem.MinMaxCurve(0.014f, 0.026f);
            main.gravityModifier = 细火花 ? 0.12f : 0.22f;
            main.startColor = 细火花
                ? new ParticleSystem.MinMaxGradient(new Color(1f, 0.96f, 0.60f, 1f), new Color(1f, 0.45f, 0.08f, 0.9f))
                : new ParticleSystem.MinMaxGradient(new Color(1f, 0.55f, 0.12f, 0.55f), new Color(0.70f, 0.12f, 0.04f, 0.30f));
        }

        var em = ps.emission;
        em.rateOverTime = 0f;

        var sh = ps.shape;
        sh.enabled = true;
        sh.shapeType = ParticleSystemShapeType.Circle;
        sh.radius = 细火花 ? 0.012f : 0.018f;

        var col = ps.colorOverLifetime;
        col.enabled = true;
        Gradient g = new Gradient();
        g.SetKeys(
            new[]
            {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(仙丹 ? new Color(0.22f, 0.82f, 0.28f) : new Color(1f, 0.25f, 0.05f), 1f)
            },
            new[]
            {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(0f, 1f)
            });
        col.color = new ParticleSystem.MinMaxGradient(g);

        var size = ps.sizeOverLifetime;
        size.enabled = true;
        size.size = new ParticleSystem.MinMaxCurve(1f,
            AnimationCurve.EaseInOut(0f, 1f, 1f, 0.05f));

        ParticleSystemRenderer r = 火.GetComponent<ParticleSystemRenderer>();
        r.renderMode = ParticleSystemRenderMode.Billboard;
        r.sortingOrder = 排序;
        Material 粒子材质 = 获取粒子材质();
        if (粒子材质 != null) r.sharedMaterial = 粒子材质;

        ps.Emit(细火花 ? (仙丹 ? 8 : 10) : (仙丹 ? 6 : 8));
    }

    /// <summary>
    /// Falls back through shaders until one exists. It returns null if none does, and callers then
    /// keep their default material.
    /// </summary>
    private static Material 获取弹体加色材质()
    {
        if (_弹体加色材质 != null) return _弹体加色材质;
        Shader sh = Shader.Find("Legacy Shaders/Particles/Additive");
        if (sh == null) sh = Shader.Find("Particles/Additive");
        if (sh == null) sh = Shader.Find("Sprites/Default");
        if (sh == null) return null;
        _弹体加色材质 = new Material(sh);
        return _弹体加色材质;
    }

    /// <summary>
    /// Unlike the trail material, this one uses the soft glow texture, so each particle billboard
    /// is a feathered dot.
    /// </summary>
    private static Material 获取粒子材质()
    {
        if (_粒子材质 != null) return _粒子材质;
        Shader sh = Shader.Find("Legacy Shaders/Particles/Additive");
        if (sh == null) sh = Shader.Find("Particles/Additive");
        if (sh == null) sh = Shader.Find("Sprites/Default");
        if (sh == null) return null;
        _粒子材质 = new Material(sh);
        Sprite 柔 = 获取柔光Sprite();
        if (柔 != null && 柔.texture != null) _粒子材质.mainTexture = 柔.texture;
        return _粒子材质;
    }

    /// <summary>
    /// 48 px, fully opaque to 0.82 of the radius and fading out by 0.94.
    /// </summary>
    private static Sprite 获取硬圆Sprite()
    {
        if (_硬圆Sprite != null) return _硬圆Sprite;
        _硬圆Sprite = 生成圆Sprite(48, 0.82f, 0.94f, FilterMode.Bilinear);
        return _硬圆Sprite;
    }

    /// <summary>
    /// 64 px, opaque only to 0.12 of the radius and fading almost to the edge, giving a soft glow.
    /// </summary>
    private static Sprite 获取柔光Sprite()
    {
        if (_柔光Sprite != null) return _柔光Sprite;
        _柔光Sprite = 生成圆Sprite(64, 0.12f, 0.98f, FilterMode.Bilinear);
        return _柔光Sprite;
    }

    /// <summary>边缘羽化圆；实心半径=纯色芯，外半径=soft 晕扩散</summary>
    private static Sprite 生成圆Sprite(int size, float 实心半径, float 外半径, FilterMode 过滤)
    {
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.filterMode = 过滤;
        tex.wrapMode = TextureWrapMode.Clamp;
        float 圆心 = (size - 1) * 0.5f;
        float 半 = size * 0.5f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Distance is normalized by half the texture size, so 1.0 is the edge midpoint.
                float 距 = Vector2.Distance(new Vector2(x, y), new Vector2(圆心, 圆心)) / 半;
                float a;
                if (距 <= 实心半径) a = 1f;
                else if (距 >= 外半径) a = 0f;
                else
                {
                    // Quadratic falloff: for the soft sprite, a distance of 0.55 gives
                    // InverseLerp(0.12, 0.98, 0.55) = 0.5, so alpha is 0.25.
                    float 带 = 1f - Mathf.InverseLerp(实心半径, 外半径, 距);
                    a = 带 * 带;
                }
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        }
        tex.Apply();
        // At 48 pixels per unit, the hard circle is 1 world unit wide and the soft one about 1.33.
        return Sprite.Create(tex, new Rect(0, 0, size, size),
            new Vector2(0.5f, 0.5f), 48f);
    }
}
