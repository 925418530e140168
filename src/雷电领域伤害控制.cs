/*
 * Runs a circular damage area bound to one skill cast. Initialisation takes the caster and skill,
 * switches the child bullets to visuals only, and caches a damage template and its multipliers.
 * After that, Update ticks on a fixed interval within a time window, and each tick damages the
 * enemy characters inside the circle through this class's own pipeline: base roll, crit, bonuses,
 * armor and shields, accessory checks, HP loss, floaters and stats. A static dictionary keyed by
 * caster instance ID holds one registered area per caster. Registering a newer area stops the
 * older one's ticking, and recasting through 刷新并强化 adds layers that raise damage and radius.
 */
using System.Collections.Generic;
using UnityEngine;

public class 雷电领域伤害控制 : MonoBehaviour
{
    /// <summary>
    /// Child cap for the shared "__临时触发技能表" container; 控制领域临时技能数量 trims it before each new instance
    /// so the count stays within this cap.
    /// </summary>
    private const int 临时触发技能最大数量 = 48;

    private const int 序列帧播放次数 = 6;
    private const float 序列帧播放间隔 = 0.5f;
    /// <summary>
    /// Length of the tick window in seconds. 开始领域循环 and 刷新并强化 set the end time to now plus this
    /// value, and 刷新持续时间 passes the same value to 临时技能自动销毁.
    /// </summary>
    private const float 领域持续秒 = 3f;
    /// <summary>
    /// Spacing between damage ticks. Update runs at most one tick per frame, so below 20 frames per
    /// second the real tick rate follows the frame rate.
    /// </summary>
    private const float 单段跳伤间隔 = 0.05f;
    private const float 领域伤害倍率 = 1.0f;
    private const int 最大重复施法强化层数 = 3;
    private const int 最大额外子弹转化层数 = 6;
    private const float 每层伤害加成 = 0.18f;
    private const float 每层范围加成 = 0.10f;
    private const float 每层持续时间加成 = 0.12f;
    private const float 每层伤害间隔缩减 = 0.08f;

    public float 伤害间隔 = 0.05f;
    public float 固定领域半径 = 2.8f;

    /// <summary>
    /// Seconds last handed to 临时技能自动销毁; the initial 5 is overwritten with 领域持续秒 by every call to
    /// 刷新持续时间.
    /// </summary>
    public float 当前持续时间 { get; private set; } = 5f;
    public float 当前领域半径 => 领域半径;

    /// <summary>
    /// Reused overlap buffer, so a single tick sees at most 32 colliders. 结算领域伤害 nulls each slot
    /// after reading it, so no collider reference is kept between ticks.
    /// </summary>
    private readonly Collider2D[] 命中缓存 = new Collider2D[32];
    /// <summary>
    /// Instance IDs already hit in the current tick, so a character with several colliders, or the
    /// training dummy, takes only one hit per tick.
    /// </summary>
    private readonly HashSet<int> 本次命中目标 = new HashSet<int>();
    /// <summary>
    /// Shared by every instance: maps a caster's instance ID to that caster's current area. Entries
    /// can point at objects that are no longer active, and 查找已存在领域 removes those when it looks them
    /// up.
    /// </summary>
    private static readonly Dictionary<int, 雷电领域伤害控制> 释放者领域 = new Dictionary<int, 雷电领域伤害控制>();

    private 子弹Base 伤害模板;
    private character 释放者;
    private SkillBase 父技能引用;
    private float 领域半径 = 2f;
    private float 下次伤害时间;
    /// <summary>
    /// Percent-style multiplier read by 计算领域基础伤害, where 205 means 2.05 times the rolled damage. It
    /// equals 基础伤害倍率 scaled by the stack layers.
    /// </summary>
    private long 缓存伤害倍率;
    private long 基础伤害倍率;
    private bool 是魔法伤害;
    private 属性增伤 缓存属性增伤;
    private BuffSkill 缓存BuffSkill;
    private 击中效果 缓存击中效果;
    private int 当前重复施法强化层数;
    private int 当前额外子弹转化层数;
    private float 基础伤害间隔;
    private float 基础领域半径;
    private Coroutine 序列帧协程;
    /// <summary>
    /// Time at which ticking stops. Zero means the area is not ticking, and Update treats that as
    /// idle rather than expired.
    /// </summary>
    private float 跳伤结束时间;
    /// <summary>
    /// Key this instance was stored under, with 0 meaning not registered. It is kept apart from 释放者
    /// because OnDisable clears 释放者 before it calls 注销当前领域.
    /// </summary>
    private int 登记释放者编号;

    private static float 计算按技能等级成长增伤(float 基础增伤, SkillBase 技能)
    {
        // Example: a base of 1.4 at level 3 gives 1.4 × (1 + 0.05 × 2) = 1.54. Levels below 1
        // count as 1, and a base of zero or less, or a null skill, returns the base unchanged.
        if (基础增伤 <= 0f || 技能 == null) return 基础增伤;
        int 等级步数 = Mathf.Max(1, 技能.等级);
        return 基础增伤 * (1f + 0.05f * (等级步数 - 1));
    }

    /// <summary>
    /// Sets up the caster, child bullets, radius and cached multipliers but does not start ticking.
    /// 跳伤结束时间 keeps its current value (zero after OnDisable), so Update stays idle until 开始领域循环
    /// runs, which the two-argument overload does.
    /// </summary>
    public void 初始化(SkillBase 技能)
    {
        if (技能 == null) return;

        释放者 = 技能.释放者;
        父技能引用 = 技能;
        基础伤害间隔 = 单段跳伤间隔;
        伤害间隔 = 基础伤害间隔;
        // Must come before 缓存子弹战斗数值, because it assigns 伤害模板 and applies skill growth to the
        // bullets the cached multiplier is read from.
        同步子子弹数值(技能);

        float 场景缩放 = 1f;
        if (层级.Instance != null && 层级.Instance.设置UI != null)
        {
            设置UI 设置 = 层级.Instance.设置UI.GetComponent<设置UI>();
            if (设置 != null && 设置.场景缩放 > 0.01f)
            {
                场景缩放 = 设置.场景缩放;
            }
        }
        // The radius follows the scene scale but has a floor of 1.5; for example 2.8 × 0.5 = 1.4
        // becomes 1.5.
        基础领域半径 = Mathf.Max(1.5f, 固定领域半径 * 场景缩放);
        领域半径 = 基础领域半径;
        当前重复施法强化层数 = 0;
        当前额外子弹转化层数 = 0;
        缓存子弹战斗数值();
        是魔法伤害 = 技能.类型 == SkillBase.技能类型.魔法;
        // Child bullets stay visible but stop hitting on their own, so every hit goes through
        // 结算领域伤害.
        禁用旧碰撞命中();
        // Registering may stop the caster's previous area through 结束跳伤.
        登记当前领域();
        下次伤害时间 = Time.time;
        刷新持续时间(技能, false);
    }

    /// <summary>
    /// Clears all per-cast state so the next 初始化 starts from zero layers and no cached components.
    /// The registry entry is removed only if it still points at this instance.
    /// </summary>
    private void OnDisable()
    {
        伤害模板 = null;
        释放者 = null;
        父技能引用 = null;
        缓存属性增伤 = null;
        缓存BuffSkill = null;
        缓存击中效果 = null;
        当前重复施法强化层数 = 0;
        当前额外子弹转化层数 = 0;
        缓存伤害倍率 = 0L;
        基础伤害倍率 = 0L;
        下次伤害时间 = 0f;
        跳伤结束时间 = 0f;
        注销当前领域();
        停止序列帧循环();
        本次命中目标.Clear();
        for (int i = 0; i < 命中缓存.Length; i++)
        {
            命中缓存[i] = null;
        }
    }

    /// <summary>
    /// Full start: base initialisation, extra layers clamped to 0–6, damage and radius recomputed,
    /// lifetime restarted, then ticking and the animation loop begin.
    /// </summary>
    public void 初始化(SkillBase 技能, int 额外子弹转化层数)
    {
        初始化(技能);
        当前额外子弹转化层数 = Mathf.Clamp(额外子弹转化层数, 0, 最大额外子弹转化层数);
        应用强化结果();
        刷新持续时间(技能, false);
        开始领域循环();
    }

    /// <summary>
    /// Returns the caster's area only if it is still active and enabled and still bound to that
    /// same caster. Otherwise the entry is dropped and null is returned. A null caster returns null
    /// without touching the dictionary.
    /// </summary>
    public static 雷电领域伤害控制 查找已存在领域(character 施法者)
    {
        if (施法者 == null)
        {
            return null;
        }

        int 编号 = 施法者.GetInstanceID();
        if (释放者领域.TryGetValue(编号, out 雷电领域伤害控制 领域) &&
            领域 != null &&
            领域.isActiveAndEnabled &&
            领域.释放者 == 施法者)
        {
            return 领域;
        }
        释放者领域.Remove(编号);
        return null;
    }

    private void 登记当前领域()
    {
        if (释放者 == null) return;
        登记释放者编号 = 释放者.GetInstanceID();
        // If another live area is registered for this caster, it stops ticking and animating
        // before this one takes the slot; here it is neither unregistered nor handed back through
        // 关闭领域.
        if (释放者领域.TryGetValue(登记释放者编号, out 雷电领域伤害控制 旧领域) &&
            旧领域 != null &&
            旧领域 != this)
        {
            旧领域.结束跳伤();
        }
        释放者领域[登记释放者编号] = this;
    }

    private void 注销当前领域()
    {
        // A newer area may already own the key, so the entry is removed only when it is this
        // instance.
        if (登记释放者编号 != 0 &&
            释放者领域.TryGetValue(登记释放者编号, out 雷电领域伤害控制 当前领域) &&
            当前领域 == this)
        {
            释放者领域.Remove(登记释放者编号);
        }
        登记释放者编号 = 0;
    }

    private void 结束跳伤()
    {
        // A zero end time makes Update return without calling 关闭领域, and float.MaxValue stops the
        // next-tick check from ever passing.
        跳伤结束时间 = 0f;
        下次伤害时间 = float.MaxValue;
        停止序列帧循环();
    }

    public void 移动到(Vector3 目标位置)
    {
        transform.position = 目标位置;
    }

    /// <summary>
    /// Recast path. Skills parented under the temporary container are ignored. With no caster
    /// (never started, or already closed) it does a full start. Otherwise repeat layers grow by one
    /// up to 3, and extra layers take the larger of the old and new counts, not their sum, up to 6.
    /// The tick window then restarts at 3 seconds from now, while the animation loop keeps running
    /// as it was.
    /// </summary>
    public void 刷新并强化(SkillBase 技能, int 额外子弹转化层数)
    {
        if (技能 == null || 是临时触发技能(技能)) return;
        if (释放者 == null)
        {
            初始化(技能, 额外子弹转化层数);
            return;
        }
        父技能引用 = 技能;
        释放者 = 技能.释放者;
        当前重复施法强化层数 = Mathf.Clamp(当前重复施法强化层数 + 1, 0, 最大重复施法强化层数);
        当前额外子弹转化层数 = Mathf.Clamp(
            Mathf.Max(当前额外子弹转化层数, 额外子弹转化层数),
            0,
            最大额外子弹转化层数);
        应用强化结果();
        刷新持续时间(技能, true);
        跳伤结束时间 = Time.time + 领域持续秒;
    }

    private static bool 是临时触发技能(SkillBase 技能)
    {
        if (技能 == null || 技能.transform == null || 技能.transform.parent == null)
        {
            return false;
        }

        // 创建领域临时技能实例 places spawned skills under a container with this name; the check is an
        // ordinal match on the direct parent's name only.
        return string.Equals(技能.transform.parent.name, "__临时触发技能表", System.StringComparison.Ordinal);
    }

    private 子弹Base 获取伤害模板()
    {
        // 临时技能初始化较早，对象可能尚未 Active，不能用默认的“仅激活子物体”查找。
        子弹Base[] bullets = GetComponentsInChildren<子弹Base>(true);
        for (int i = 0; i < bullets.Length; i++)
        {
            if (bullets[i] != null)
            {
                return bullets[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Each child bullet gets the caster and skill. Skill growth is applied only to bullets whose
    /// 技能成长伤害已应用 flag is unset, and 伤害模板 is then refreshed from the same children.
    /// </summary>
    private void 同步子子弹数值(SkillBase 技能)
    {
        if (技能 == null) return;

        // 把技能数值同步给子子弹。
        子弹Base[] bullets = GetComponentsInChildren<子弹Base>(true);
        for (int i = 0; i < bullets.Length; i++)
        {
            子弹Base bullet = bullets[i];
            if (bullet == null) continue;
            bullet.释放人 = 技能.释放者;
            bullet.父技能 = 技能;
            if (!bullet.技能成长伤害已应用)
            {
                技能.应用技能成长到投射物(bullet);
            }
        }
        伤害模板 = 获取伤害模板();
    }

    /// <summary>
    /// Reads the multiplier and the hit-related components from the template. Fallback example:
    /// template multiplier 0, 技能成长.伤害倍率 20, skill level 4 gives 145 + 20 × 3 = 205. With no
    /// template everything is zeroed, so 计算领域基础伤害 returns 0 and no hit lands.
    /// </summary>
    private void 缓存子弹战斗数值()
    {
        if (伤害模板 == null)
        {
            伤害模板 = 获取伤害模板();
        }

        if (伤害模板 != null)
        {
            基础伤害倍率 = 伤害模板.伤害倍率;
            // 运行时创建的雷电领域可能没有预置倍率；根据技能当前等级兜底。
            if (基础伤害倍率 <= 0L && 父技能引用 != null)
            {
                技能成长 成长 = 父技能引用.GetComponent<技能成长>();
                基础伤害倍率 = 145L;
                if (成长 != null && 成长.伤害倍率 > 0L)
                    基础伤害倍率 += 成长.伤害倍率 * Mathf.Max(0, 父技能引用.等级 - 1);
            }
            缓存伤害倍率 = 基础伤害倍率;
            缓存属性增伤 = 伤害模板.GetComponent<属性增伤>();
            缓存BuffSkill = 伤害模板.GetComponent<BuffSkill>();
            缓存击中效果 = 伤害模板.GetComponent<击中效果>();
            return;
        }

        基础伤害倍率 = 0L;
        缓存伤害倍率 = 0L;
        缓存属性增伤 = null;
        缓存BuffSkill = null;
        缓存击中效果 = null;
    }

    /// <summary>
    /// Turns off each bullet script, its collider and its rigidbody simulation, then forces the
    /// object, sprite and animator on, so the bullets remain as visuals only.
    /// </summary>
    private void 禁用旧碰撞命中()
    {
        子弹Base[] bullets = GetComponentsInChildren<子弹Base>(true);
        for (int i = 0; i < bullets.Length; i++)
        {
            子弹Base bullet = bullets[i];
            if (bullet == null) continue;

            bullet.enabled = false;
            Collider2D col = bullet.GetComponent<Collider2D>();
            if (col != null)
            {
                col.enabled = false;
            }
            Rigidbody2D rb = bullet.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.simulated = false;
            }
            bullet.gameObject.SetActive(true);
            SpriteRenderer spriteRenderer = bullet.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = true;
            }
            Animator animator = bullet.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = true;
            }
        }
    }

    /// <summary>
    /// Example: 2 repeat layers plus 3 extra layers make 5, so damage is multiplied by 1.90 (145
    /// becomes 275.5 before conversion) and radius by 1.50. Radius layers are capped at 9. Values
    /// are recomputed from the bases each call, so repeated calls do not compound, and damage
    /// scales only when a positive base multiplier exists.
    /// </summary>
    private void 应用强化结果()
    {
        int 合计强化层数 = 当前重复施法强化层数 + 当前额外子弹转化层数;
        float 额外伤害加成 = 合计强化层数 * 每层伤害加成;
        int 半径层数 = Mathf.Min(合计强化层数, 9);
        float 额外半径加成 = 半径层数 * 每层范围加成;

        if (基础伤害倍率 > 0L)
        {
            缓存伤害倍率 = character.安全四舍五入到Long(基础伤害倍率 * (1f + 额外伤害加成));
        }

        领域半径 = 基础领域半径 * (1f + 额外半径加成);
        // 跳伤间隔保持不变，强化只提高每跳伤害与范围。
        伤害间隔 = 单段跳伤间隔;
    }

    /// <summary>
    /// Restarts the lifetime at 领域持续秒 on every call, adding 临时技能自动销毁 the first time.
    /// </summary>
    private void 刷新持续时间(SkillBase 技能, bool 追加强化时长)
    {
        if (技能 == null) return;

        临时技能自动销毁 自动销毁 = GetComponent<临时技能自动销毁>();
        if (自动销毁 == null)
        {
            自动销毁 = gameObject.AddComponent<临时技能自动销毁>();
        }

        当前持续时间 = 领域持续秒;
        自动销毁.初始化(当前持续时间);
    }

    /// <summary>
    /// Restarts the 3-second window with an immediate first tick. StartCoroutine cannot run on an
    /// inactive object, so in that case the animation loop is skipped while the ticking state is
    /// still set.
    /// </summary>
    private void 开始领域循环()
    {
        跳伤结束时间 = Time.time + 领域持续秒;
        下次伤害时间 = Time.time;
        停止序列帧循环();
        if (!isActiveAndEnabled) return;
        序列帧协程 = StartCoroutine(序列帧循环());
    }

    private void 停止序列帧循环()
    {
        if (序列帧协程 != null)
        {
            StopCoroutine(序列帧协程);
            序列帧协程 = null;
        }
    }

    private void Update()
    {
        // A null caster means the area was never started or has already closed, so nothing
        // happens.
        if (释放者 == null) return;
        // An expired window closes the area once. A zero end time (never started, or stopped by a
        // newer area) only idles.
        if (跳伤结束时间 <= 0f || Time.time >= 跳伤结束时间)
        {
            if (跳伤结束时间 > 0f)
            {
                关闭领域();
            }
            return;
        }
        if (Time.time < 下次伤害时间) return;

        // The next tick is scheduled from the current time, not from the previous target, so a
        // late frame pushes later ticks back instead of firing catch-up ticks.
        下次伤害时间 = Time.time + 单段跳伤间隔;
        结算领域伤害();
    }

    /// <summary>
    /// Order matters. Ticking stops and the registry entry is removed while 登记释放者编号 is still set.
    /// The caster is then cleared so Update idles even if the object stays active. Last, the object
    /// goes to 子弹对象池辅助.归还子弹.
    /// </summary>
    private void 关闭领域()
    {
        结束跳伤();
        注销当前领域();
        释放者 = null;
        父技能引用 = null;
        if (gameObject != null)
        {
            子弹对象池辅助.归还子弹(gameObject);
        }
    }

    /// <summary>
    /// Six plays 0.5 s apart, at 0, 0.5, … 2.5 s, with no wait after the last, so the final play
    /// starts inside the 3-second window.
    /// </summary>
    private System.Collections.IEnumerator 序列帧循环()
    {
        for (int i = 0; i < 序列帧播放次数; i++)
        {
            重播序列帧();
            if (i < 序列帧播放次数 - 1)
            {
                yield return new WaitForSeconds(序列帧播放间隔);
            }
        }

        序列帧协程 = null;
    }

    /// <summary>
    /// Play with normalised time 0 restarts the "闲置" state even if it is already playing, and
    /// Update(0f) applies the first frame at once.
    /// </summary>
    private void 重播序列帧()
    {
        // 每次循环都重新播放一次闲置动画。
        Animator[] animators = GetComponentsInChildren<Animator>(true);
        for (int i = 0; i < animators.Length; i++)
        {
            Animator animator = animators[i];
            if (animator == null) continue;
            animator.gameObject.SetActive(true);
            animator.enabled = true;
            animator.Play("闲置", 0, 0f);
            animator.Update(0f);
        }
    }

    /// <summary>
    /// Scans every layer within 领域半径. It skips colliders with no character on themselves or a
    /// parent, the caster, dead or zero-HP targets, the caster's team and repeats. While the dummy
    /// is recording, it is hit regardless of distance.
    /// </summary>
    private void 结算领域伤害()
    {
        int count = Physics2D.OverlapCircleNonAlloc(transform.position, 领域半径, 命中缓存, ~0);
        本次命中目标.Clear();
        for (int i = 0; i < count; i++)
        {
            Collider2D col = 命中缓存[i];
            命中缓存[i] = null;
            if (col == null) continue;
            character target = col.GetComponent<character>();
            if (target == null)
            {
                target = col.GetComponentInParent<character>();
            }

            if (target == null) continue;
            if (target == 释放者) continue;
            if (target.true_hp <= 0 || target.状态 == 角色状态.死亡) continue;
            if (target.角色队伍 == 释放者.角色队伍) continue;
            if (!本次命中目标.Add(target.GetInstanceID())) continue;

            造成领域伤害(target);
        }

        // 训练场木桩单独结算
        木桩 dummy = 木桩.Instance;
        if (dummy != null && dummy.正在统计)
        {
            if (本次命中目标.Add(dummy.GetInstanceID()))
                造成领域伤害(dummy);
        }
    }

    /// <summary>
    /// Pipeline for one hit, in order: pre-hit links, base roll, crit, final bonus, the 一刀必杀
    /// override, the boss multiplier, armor and shield (skipped for 木桩), accessory checks, HP loss,
    /// then post-hit links, floater and stats. Most steps end the hit early when they produce zero
    /// or less.
    /// </summary>
    private void 造成领域伤害(character 目标)
    {
        if (释放者 == null || 目标 == null) return;

        character 装备词条来源角色 = 目标.获取装备词条来源角色();
        // The target's equipment affix list is fetched once and passed to 处理领域最终受击 for its 不屈意志
        // and 应急护盾 checks.
        List<词条base> 受击者装备词条 = 装备词条来源角色 != null ? 装备词条来源角色.获取所有装备词条() : null;
        触发领域命中前联动(目标);

        double 基础伤害 = 计算领域基础伤害(目标);
        if (基础伤害 <= 0d) return;

        bool 是暴击 = false;
        基础伤害 = 计算领域暴击后伤害(目标, 基础伤害, out 是暴击);
        if (基础伤害 <= 0d) return;

        float 最终伤害倍率加成 = 计算领域最终伤害倍率加成(释放者, 目标, 是暴击);
        // A bonus of -0.99 or lower is ignored rather than applied; otherwise the factor never
        // drops below 0.01.
        if (最终伤害倍率加成 > -0.99f)
        {
            基础伤害 *= Mathf.Max(0.01f, 1f + 最终伤害倍率加成);
        }

        if (释放者.类型 == character.角色类型.玩家 && GamePlay.Instance != null && GamePlay.Instance.一刀必杀)
        {
            基础伤害 = 99999d;
        }

        传奇BOSS基类 bossTarget = 目标.GetComponent<传奇BOSS基类>();
        if (bossTarget != null)
        {
            // A boss multiplier of zero or less cancels the hit entirely, and a value within
            // 0.0001 of 1 is not applied.
            float 额外受击倍率 = bossTarget.获取额外受击伤害倍率(伤害模板, 释放者);
            if (额外受击倍率 <= 0f)
            {
                return;
            }

            if (Mathf.Abs(额外受击倍率 - 1f) > 0.0001f)
            {
                基础伤害 *= 额外受击倍率;
            }
        }

        long 最终伤害 = character.安全四舍五入到Long(基础伤害);
        if (目标 is 木桩)
        {
            最终伤害 = character.结算最终受击伤害(目标, 最终伤害, 释放者, true, true, false, true);
        }
        else
        {
            // Armor is applied to the rounded damage, then shields absorb. A hit that is fully
            // reduced or absorbed ends here with no floater or stats.
            long 防御后伤害 = character.计算护甲减伤后伤害(目标, character.安全四舍五入到Long(基础伤害), 150, -1, null);
            if (防御后伤害 <= 0) return;

            long 扣护盾后伤害 = character.应用护盾吸收(目标, 防御后伤害);
            if (扣护盾后伤害 <= 0) return;

            double 额外倍率 = 1d;
            if (饰品词条管理器.Instance != null)
            {
                额外倍率 *= 饰品词条管理器.Instance.检查大地之心(目标);
            }

            最终伤害 = character.安全四舍五入到Long(扣护盾后伤害 * 额外倍率);
            最终伤害 = character.结算最终受击伤害(目标, 最终伤害, 释放者, true, true, false, true);
        }

        if (最终伤害 < 0L)
        {
            最终伤害 = 0L;
        }

        int 护符恢复量 = 0;
        // A lethal hit that passes 检查守护者护符 is cut to leave 1 HP, for example HP 50 and damage 80
        // give 49. The returned heal is added after the hit lands and shown as a 治疗 floater.
        if (饰品词条管理器.Instance != null &&
            最终伤害 > 0L &&
            目标.true_hp > 0L &&
            最终伤害 >= 目标.true_hp &&
            饰品词条管理器.Instance.检查守护者护符(目标, character.安全四舍五入到Int(最终伤害), out 护符恢复量))
        {
            最终伤害 = System.Math.Max(0L, 目标.true_hp - 1L);
        }

        if (饰品词条管理器.Instance != null && 最终伤害 > 0L && 释放者 != null)
        {
            饰品词条管理器.Instance.检查寒冰护盾戒指(目标, 释放者);

            // A share from 检查荆棘腰带 is sent back to the caster through the caster's defense. For
            // example, 200 damage × 0.1 gives 20 before defense.
            float 荆棘倍率 = 饰品词条管理器.Instance.检查荆棘腰带(目标);
            if (荆棘倍率 > 0f)
            {
                long 荆棘伤害 = character.安全四舍五入到Long(最终伤害 * 荆棘倍率);
                if (荆棘伤害 > 0)
                {
                    long 实际荆棘伤害 = character.计算防御后伤害(释放者, 荆棘伤害, 目标, 150, -1, true, false);
                    if (实际荆棘伤害 > 0)
                    {
                        释放者.扣除生命值(实际荆棘伤害, 目标);
                    }
                }
            }
        }

        long 实际生效伤害 = 处理领域最终受击(目标, 最终伤害, 受击者装备词条);
        if (释放者 != null)
        {
            TalentEffectHelper.触发冰霜护甲反击(目标, 释放者);
        }
        if (护符恢复量 > 0 && 目标.true_hp > 0)
        {
            目标.true_hp = System.Math.Min(目标.true_hp + 护符恢复量, 目标.true_maxHP);
            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.发射飞字(目标.transform.position, 伤害数字.伤害类型.治疗, "+" + 护符恢复量);
            }
        }

        if (实际生效伤害 <= 0L) return;
        触发领域命中后联动(目标, character.安全四舍五入到Int(实际生效伤害), 是暴击);

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标.transform.position, 是暴击 ? 伤害数字.伤害类型.暴击 : 伤害数字.伤害类型.普通, 实际生效伤害.ToString());
        }

        // Falls back to "雷电领域" when no skill is bound.
        string 技能名 = 父技能引用 != null ? 父技能引用.技能名 : "雷电领域";
        伤害统计工具.记录伤害(
            释放者,
            目标,
            实际生效伤害,
            技能名,
            是暴击,
            父技能引用,
            0,
            null,
            character.职业.刺客,
            null,
            false
        );
    }

    /// <summary>
    /// Rolls an integer between the caster's minimum and maximum magic or physical damage and
    /// scales it by 缓存伤害倍率 / 100; a multiplier of 205 with a roll of 100 gives 205. A template
    /// 物理附加伤害倍率 adds a second physical roll. Then the flat attribute bonus is added and the pre-hit
    /// bonus is applied under the same -0.99 and 0.01 guard.
    /// </summary>
    private double 计算领域基础伤害(character 目标)
    {
        double 随机伤害;
        double 基础伤害;
        if (是魔法伤害)
        {
            double 魔法伤害 = character.安全随机整数包含上限(
                释放者.true_最小魔法伤害,
                释放者.true_最大魔法伤害);
            随机伤害 = 魔法伤害;
            基础伤害 = (缓存伤害倍率 / 100d) * 随机伤害;
        }
        else
        {
            double 物理伤害 = character.安全随机整数包含上限(
                释放者.true_最小物理伤害,
                释放者.true_最大物理伤害);
            随机伤害 = 物理伤害;
            基础伤害 = (缓存伤害倍率 / 100d) * 随机伤害;
        }

        if (伤害模板 != null && 伤害模板.物理附加伤害倍率 > 0L)
        {
            double 额外物理伤害 = character.安全随机整数包含上限(
                释放者.true_最小物理伤害,
                释放者.true_最大物理伤害);
            基础伤害 += (伤害模板.物理附加伤害倍率 / 100d) * 额外物理伤害;
        }

        if (基础伤害 <= 0d) return 0d;

        基础伤害 += 获取领域属性增伤();
        基础伤害 *= 领域伤害倍率;

        float 前置伤害倍率加成 = 计算领域前置伤害倍率加成(目标);
        if (前置伤害倍率加成 > -0.99f)
        {
            基础伤害 *= Mathf.Max(0.01f, 1f + 前置伤害倍率加成);
        }

        return 基础伤害;
    }

    /// <summary>
    /// Only player casters get this flat amount, which is the matching mastery stat times a
    /// coefficient. The coefficient defaults to 1.5 × 增加值 but is replaced by 获取最终属性增伤值 whenever a
    /// skill is bound.
    /// </summary>
    private double 获取领域属性增伤()
    {
        if (缓存属性增伤 == null || 释放者 == null || 释放者.类型 != character.角色类型.玩家)
            return 0d;

        float 增伤系数 = Mathf.Max(0f, 缓存属性增伤.增加值) * 1.5f;
        if (父技能引用 != null)
        {
            增伤系数 = 父技能引用.获取最终属性增伤值(缓存属性增伤.增加值);
        }
        switch (缓存属性增伤.属性类型)
        {
            case 属性增伤.类型.宠物掌握: return 释放者.true_宠物掌握 * 增伤系数;
            case 属性增伤.类型.毒掌握: return 释放者.true_毒掌握 * 增伤系数;
            case 属性增伤.类型.冰霜掌握: return 释放者.true_冰霜掌握 * 增伤系数;
            case 属性增伤.类型.雷电掌握: return 释放者.true_雷电掌握 * 增伤系数;
            case 属性增伤.类型.火焰掌握: return 释放者.true_火焰掌握 * 增伤系数;
            case 属性增伤.类型.神圣掌握: return 释放者.true_神圣掌握 * 增伤系数;
            case 属性增伤.类型.黑暗掌握: return 释放者.true_黑暗掌握 * 增伤系数;
            default: return 0d;
        }
    }

    /// <summary>
    /// Returns a sum of additive bonuses. Examples: a 传导 passive at level 2 adds 0.1 + 0.2 = 0.3, a
    /// 临时伤害倍率 of 1.5 adds 0.5, and a player 雷法师 casting 雷电领域 or 球状闪电 adds 1.4 scaled by skill
    /// level.
    /// </summary>
    private float 计算领域前置伤害倍率加成(character 目标)
    {
        if (释放者 == null) return 0f;

        float 额外增幅 = 0f;

        if (释放者.被动技能 != null &&
            !string.IsNullOrEmpty(释放者.被动技能.技能名字) &&
            释放者.被动技能.技能名字 == "传导")
        {
            额外增幅 += 0.1f + 释放者.被动技能.等级 * 0.1f;
        }

        if (父技能引用 != null && Mathf.Abs(父技能引用.临时伤害倍率 - 1f) > 0.0001f)
        {
            额外增幅 += 父技能引用.临时伤害倍率 - 1f;
        }

        额外增幅 += TalentEffectHelper.获取通用前置伤害加成(释放者, 父技能引用, 目标, 是魔法伤害);

        if (释放者.类型 == character.角色类型.玩家 &&
            释放者.角色职业 == character.职业.雷法师 &&
            父技能引用 != null)
        {
            if (父技能引用.技能名 == "雷电领域" || 父技能引用.技能名 == "球状闪电")
            {
                额外增幅 += 计算按技能等级成长增伤(1.4f, 父技能引用);
            }
        }

        return 额外增幅;
    }

    /// <summary>
    /// A pending 必定暴击次数 is used first, one per hit. Otherwise the crit chance, clamped to 0–1, is
    /// compared with Random.value. A non-crit returns the damage unchanged, and a crit tries
    /// 尝试触发月神祝福返蓝 and then multiplies by the multiplier built above.
    /// </summary>
    private double 计算领域暴击后伤害(character 目标, double 当前伤害, out bool 是暴击)
    {
        是暴击 = false;
        if (释放者 == null || 当前伤害 <= 0d) return 0d;

        float 额外暴击率 = 0f;
        float 文档装备暴击伤害加成 = TalentEffectHelper.获取神怒暴击伤害加成(释放者);

        if (父技能引用 != null && !string.IsNullOrEmpty(父技能引用.技能名))
        {
            额外暴击率 += TalentEffectHelper.获取技能暴击率加成(释放者, 父技能引用.技能名);
            文档装备暴击伤害加成 += TalentEffectHelper.获取技能暴击伤害加成(释放者, 父技能引用.技能名);
        }

        if (副手词条管理器.Instance != null && 目标 != null)
        {
            额外暴击率 -= 副手词条管理器.Instance.检查钢铁壁垒_暴击抵抗(目标);
        }

        额外暴击率 += TalentEffectHelper.获取心眼暴击率加成(释放者);
        额外暴击率 += TalentEffectHelper.获取光辉暴击率加成(释放者);
        if (是魔法伤害)
        {
            额外暴击率 += TalentEffectHelper.获取法术暴击率加成(释放者);
            文档装备暴击伤害加成 += TalentEffectHelper.获取法术暴击伤害加成(释放者);
        }

        if (角色是否冻结(目标))
        {
            额外暴击率 += TalentEffectHelper.获取冰心暴击加成(释放者);
        }

        if (目标 != null)
        {
            文档装备暴击伤害加成 += TalentEffectHelper.获取背刺爆伤加成(释放者, 目标);
        }

        float 基础暴击伤害倍率 = character.计算暴击倍率(释放者.true_暴击伤害, 0f, 0f);
        float 实际暴击概率100 = character.计算实际暴击概率(释放者.true_暴击概率, 额外暴击率);
        float 暴击率溢出加成 = character.计算暴击率溢出加成(实际暴击概率100, 4f);
        float 总暴击伤害倍率 = 基础暴击伤害倍率 + character.标准化暴击伤害加成(文档装备暴击伤害加成) + 暴击率溢出加成;
        总暴击伤害倍率 = character.计算爆抗后暴击倍率(目标, 总暴击伤害倍率);

        // ===== 必定暴击消耗 =====
        if (释放者.必定暴击次数 > 0)
        {
            是暴击 = true;
            释放者.必定暴击次数--;
        }
        else if (Mathf.Clamp01(实际暴击概率100) > Random.value)
        {
            是暴击 = true;
        }

        if (!是暴击) return 当前伤害;

        TalentEffectHelper.尝试触发月神祝福返蓝(释放者);

        return 当前伤害 * 总暴击伤害倍率;
    }

    /// <summary>最终伤害倍率加成（雷电领域与子弹共用）。</summary>
    internal static float 计算领域最终伤害倍率加成(character 释放者, character 目标, bool 是暴击)
    {
        // Returns an additive bonus, and only the 魔法护盾 clause applies to non-player casters. Mana
        // tiers with 100 max MP: at 85 MP it adds 0.3, at 60 it adds 0.2, at 35 it adds 0.1, and
        // below 30 it adds nothing.
        if (释放者 == null) return 0f;

        float 倍率加成 = 0f;
        if (释放者.魔法盾 &&
            释放者.战技 != null &&
            释放者.战技.技能名 == "魔法护盾")
        {
            倍率加成 += 计算按技能等级成长增伤(0.10f, 释放者.战技) +
                        释放者.战技.等级 * 0.02f;
        }

        if (释放者.类型 == character.角色类型.玩家)
        {
            // 角色处于高法力时提高
            if (释放者.true_maxMP > 0L)
            {
                if (释放者.true_mp >= 释放者.true_maxMP * 0.8f) 倍率加成 += 0.3f;
                else if (释放者.true_mp >= 释放者.true_maxMP * 0.5f) 倍率加成 += 0.2f;
                else if (释放者.true_mp >= 释放者.true_maxMP * 0.3f) 倍率加成 += 0.1f;
            }

            if (是暴击)
            {
                float 狂热倍率 = TalentEffectHelper.获取狂热加成(释放者, true);
                if (狂热倍率 > 0f) 倍率加成 += 狂热倍率;
            }

            float 战旗增伤 = TalentEffectHelper.获取战旗伤害加成(释放者);
            if (战旗增伤 > 0f) 倍率加成 += 战旗增伤;

            if (饰品词条管理器.Instance != null)
            {
                float 命运骰子倍率 = 饰品词条管理器.Instance.检查命运骰子(释放者);
                if (Mathf.Abs(命运骰子倍率 - 1f) > 0.0001f)
                {
                    倍率加成 += (命运骰子倍率 - 1f);
                }

                float 刺客印记倍率 = 饰品词条管理器.Instance.检查刺客印记(释放者, 目标);
                if (Mathf.Abs(刺客印记倍率 - 1f) > 0.0001f)
                {
                    倍率加成 += (刺客印记倍率 - 1f);
                }

                float 狂怒增伤 = 饰品词条管理器.Instance.检查狂怒之戒(释放者);
                if (狂怒增伤 > 0f) 倍率加成 += 狂怒增伤;

                float 虚空增伤 = 饰品词条管理器.Instance.检查虚空之眼(释放者, 目标);
                if (虚空增伤 > 0f) 倍率加成 += 虚空增伤;
            }

            if (目标 != null)
            {
                float 破甲增伤 = TalentEffectHelper.获取破甲增伤(目标);
                if (破甲增伤 > 0f) 倍率加成 += 破甲增伤;
            }

            if (TalentEffectHelper.是否杀伐激活(释放者)) 倍率加成 += 0.3f;
        }

        return 倍率加成;
    }

    private long 处理领域最终受击(character 目标, long 实际伤害, List<词条base> 受击者装备词条)
    {
        // Applies the hit to MP and HP, starts the death or hurt state, and returns the amount
        // charged after the survival checks. Magic-shield example: HP 100, MP 30 and a hit of 50
        // leave MP 0 and HP 80.
        if (目标 == null || 实际伤害 <= 0L) return 0L;

        if (目标.魔法盾)
        {
            // 魔法盾先扣法力，再扣生命。
            long combined_hp = 目标.true_hp + 目标.true_mp;
            // Under a magic shield, lethality is judged on HP plus MP. 尝试触发守护之心 leaves 1 point of
            // that pool, and 检查凤凰羽毛复活 cancels the hit.
            if (实际伤害 >= combined_hp)
            {
                if (目标.角色队伍 == character.队伍.玩家)
                {
                    if (TalentEffectHelper.尝试触发守护之心(目标))
                    {
                        long 残余生命 = combined_hp - 1L;
                        实际伤害 = 残余生命 <= 0 ? 0L : 残余生命;
                    }
                    else if (饰品词条管理器.Instance != null &&
                             饰品词条管理器.Instance.检查凤凰羽毛复活(目标))
                    {
                        实际伤害 = 0L;
                    }
                }
            }
            if (实际伤害 <= 0L) return 0L;

            long 扣减后MP = 目标.true_mp - 实际伤害;
            if (扣减后MP < 0L)
            {
                long 剩余生命 = 目标.true_hp + 扣减后MP;
                目标.true_hp = 剩余生命 <= 0 ? 0L : 剩余生命;
                目标.true_mp = 0L;
            }
            else
            {
                目标.true_mp = 扣减后MP;
            }
        }
        else
        {
            // Players whose 无敌到期时间 has not passed, and non-legendary monsters still under
            // 挑战BOSS出生保护, take zero damage.
            if (目标.角色队伍 == character.队伍.玩家 &&
                目标.无敌到期时间 > Time.time)
            {
                实际伤害 = 0L;
            }

            Monster monsterTarget = 目标 as Monster;
            if (monsterTarget != null &&
                !monsterTarget.是传奇BOSS &&
                目标.挑战BOSS出生保护到期时间 > Time.time)
            {
                实际伤害 = 0L;
            }

            if (实际伤害 >= 目标.true_hp && 目标.角色队伍 == character.队伍.玩家)
            {
                if (TalentEffectHelper.尝试触发守护之心(目标))
                {
                    实际伤害 = System.Math.Max(0L, 目标.true_hp - 1L);
                }
                else if (饰品词条管理器.Instance != null &&
                         饰品词条管理器.Instance.检查凤凰羽毛复活(目标))
                {
                    实际伤害 = 0L;
                }
            }

            if (实际伤害 >= 目标.true_hp &&
                目标.角色队伍 == character.队伍.玩家 &&
                目标.true_hp > 0 &&
                受击者装备词条 != null)
            {
                for (int i = 0; i < 受击者装备词条.Count; i++)
                {
                    词条base 词条 = 受击者装备词条[i];
                    if (词条 == null || 词条.词条名称 != "词条_不屈意志") continue;

                    // Only the first 不屈意志 affix counts. After its 180-second cooldown, 属性增伤百分比 is
                    // rolled as a 0–1 chance to leave 1 HP.
                    if (Time.time - 目标.不屈意志上次触发时间 >= 180f &&
                        UnityEngine.Random.value < 词条.属性增伤百分比)
                    {
                        目标.不屈意志上次触发时间 = Time.time;
                        实际伤害 = System.Math.Max(0L, 目标.true_hp - 1L);
                        AffixVFXHelper.播放不屈意志特效(目标.transform.position);
                    }
                    break;
                }
            }

            // If the hit would drop a player below 30% of max HP, the first 应急护盾 affix (60-second
            // cooldown) raises the shield to round(maxHP × percent), at least 1, and never lowers
            // a larger shield. For example, max HP 1000 and 0.2 give 200.
            if (目标.true_hp > 0 &&
                目标.true_hp - 实际伤害 < 目标.true_maxHP * 0.3f &&
                目标.角色队伍 == character.队伍.玩家 &&
                受击者装备词条 != null)
            {
                for (int i = 0; i < 受击者装备词条.Count; i++)
                {
                    词条base 词条 = 受击者装备词条[i];
                    if (词条 == null || 词条.词条名称 != "词条_应急护盾") continue;

                    if (Time.time - 目标.应急护盾上次触发时间 >= 60f)
                    {
                        目标.应急护盾上次触发时间 = Time.time;
                        long 护盾值 = System.Math.Max(1L,
                            (long)System.Math.Round(目标.true_maxHP * 词条.属性增伤百分比));
                        目标.true_护盾 = character.Clamp护盾(System.Math.Max(目标.true_护盾, 护盾值));
                        AffixVFXHelper.播放应急护盾特效(目标.transform.position);
                    }
                    break;
                }
            }

            if (实际伤害 <= 0L) return 0L;

            long 生命扣减后 = 目标.true_hp - 实际伤害;
            目标.true_hp = 生命扣减后 <= 0L ? 0L : 生命扣减后;
        }

        // HP is clamped at zero and the caster is recorded as 凶手 before the death starts.
        if (目标.true_hp <= 0L)
        {
            目标.true_hp = 0L;
            目标.凶手 = 释放者;
            目标.开始死亡();
        }
        else
        {
            目标.开始受伤();
        }

        return 实际伤害;
    }

    private void 触发领域命中前联动(character 目标)
    {
        // Refreshes template ownership first. For player or pet casters it fills BuffSkill's
        // target and source and rolls its buff; exceptions there are swallowed so the damage still
        // proceeds. It also sets 击中效果's target and marks 处决印 for 6 seconds.
        if (释放者 == null || 目标 == null || 伤害模板 == null)
        {
            return;
        }

        同步伤害模板归属();

        if (缓存BuffSkill != null)
        {
            if (释放者.类型 == character.角色类型.玩家 || 释放者.类型 == character.角色类型.宠物)
            {
                try
                {
                    缓存BuffSkill.目标角色 = 目标.gameObject;
                    缓存BuffSkill.释放角色 = 释放者.gameObject;
                    缓存BuffSkill.来源技能引用 = 父技能引用 != null && 父技能引用.归属技能引用 != null
                        ? 父技能引用.归属技能引用
                        : 父技能引用;
                    缓存BuffSkill.来源技能名 = 父技能引用 != null ? 父技能引用.技能名 : "雷电领域";
                    缓存BuffSkill.判断触发BUff();
                }
                catch (System.Exception)
                {
                }
            }
        }

        if (缓存击中效果 != null)
        {
            try
            {
                缓存击中效果.目标敌人 = 目标;
                缓存击中效果.释放者 = 释放者;
            }
            catch (System.Exception)
            {
            }
        }

        TalentEffectHelper.标记处决印(释放者, 目标, 6f);
    }

    private void 触发领域命中后联动(character 目标, int 实际生效伤害, bool 是暴击)
    {
        // Runs only for a hit that changed something: 击中效果.触发效果 gets the applied damage
        // (exceptions swallowed), then 尝试灵魂虹吸治疗 uses the same amount.
        if (释放者 == null || 目标 == null || 实际生效伤害 <= 0) return;

        if (缓存击中效果 != null)
        {
            try
            {
                缓存击中效果.目标敌人 = 目标;
                缓存击中效果.释放者 = 释放者;
                缓存击中效果.触发效果(实际生效伤害);
            }
            catch (System.Exception)
            {
            }
        }

        TalentEffectHelper.尝试灵魂虹吸治疗(释放者, 实际生效伤害);
    }

    private void 同步伤害模板归属()
    {
        // Copies the current caster and skill onto the template, since a recast can replace both.
        // 归属技能引用 prefers the skill's own owner reference when it has one.
        if (伤害模板 == null) return;

        伤害模板.父技能 = 父技能引用;
        伤害模板.释放人 = 释放者;
        伤害模板.归属技能引用 = 父技能引用 != null && 父技能引用.归属技能引用 != null
            ? 父技能引用.归属技能引用
            : 父技能引用;
        伤害模板.归属技能名 = 父技能引用 != null ? 父技能引用.技能名 : "雷电领域";
    }

    private void 尝试触发领域饰品技能(character 目标)
    {
        if (释放者 == null || 目标 == null || 释放者.类型 != character.角色类型.玩家) return;

        // Skills already running from the temporary container trigger no further accessory skills,
        // so one trigger cannot spawn a chain.
        if (父技能引用 != null && 父技能引用.transform != null)
        {
            Transform 临时父级 = 父技能引用.transform.parent;
            if (临时父级 != null && string.Equals(临时父级.name, "__临时触发技能表", System.StringComparison.Ordinal))
            {
                return;
            }
        }

        if (饰品词条管理器.Instance == null) return;

        if (饰品词条管理器.Instance.尝试触发雷霆手环(
                释放者,
                父技能引用,
                out 饰品词条_雷霆手环 雷霆手环))
        {
            SkillBase 临时技能 = 创建领域临时技能实例(释放者, 雷霆手环.触发技能Prefab, 父技能引用);
            if (临时技能 != null)
            {
                AffixVFXHelper.播放暴击风暴特效(目标.transform.position);
                if (雷霆手环.额外弹射次数 > 0)
                {
                    临时技能.子弹数量 = 雷霆手环.额外弹射次数;
                }
                临时技能.开始释放技能();
                安排领域临时技能自动清理(临时技能);
            }
        }

        if (饰品词条管理器.Instance.尝试触发龙牙项链技能(
                释放者,
                父技能引用,
                out 饰品词条_龙牙项链 龙牙项链))
        {
            SkillBase 临时技能 = 创建领域临时技能实例(释放者, 龙牙项链.触发技能Prefab, 父技能引用);
            if (临时技能 != null)
            {
                AffixVFXHelper.播放火焰增伤特效(目标.transform.position);
                临时技能.临时伤害倍率 = Mathf.Max(0.01f, 龙牙项链.属性增伤百分比);
                临时技能.开始释放技能();
                安排领域临时技能自动清理(临时技能);
            }
        }
    }

    private static SkillBase 创建领域临时技能实例(character 释放者, SkillBase 技能Prefab, SkillBase 来源技能)
    {
        // Trims the container, then instantiates the prefab under it. A copy without SkillBase is
        // destroyed and null is returned. Otherwise it copies the caster, the owner source and a
        // level of at least 1.
        if (释放者 == null || 技能Prefab == null) return null;

        Transform 临时技能表 = 获取或创建领域临时技能表();
        if (临时技能表 == null) return null;

        控制领域临时技能数量(临时技能表);
        GameObject 临时技能对象 = Object.Instantiate(技能Prefab.gameObject, 临时技能表);
        SkillBase 临时技能 = 临时技能对象 != null ? 临时技能对象.GetComponent<SkillBase>() : null;
        if (临时技能 == null)
        {
            if (临时技能对象 != null) Object.Destroy(临时技能对象);
            return null;
        }

        临时技能.释放者 = 释放者;
        临时技能.归属技能引用 = 获取领域饰品技能归属来源(来源技能);
        if (来源技能 != null)
        {
            临时技能.等级 = Mathf.Max(1, 来源技能.等级);
        }
        临时技能.CDkey = 临时技能.CDtime;

        return 临时技能;
    }

    private static void 安排领域临时技能自动清理(SkillBase 技能实例)
    {
        // Example: 等待释放子弹时间 0.2, three bullets at 子弹间隔 0.3 and no delay give 0.5 + 0.2 + 0.6 =
        // 1.3; adding 0.35 gives 1.65, which lies inside the 1.5–8 clamp. 终结技 skills add 2
        // seconds.
        if (技能实例 == null || 技能实例.gameObject == null) return;

        float 余量 = 0.5f;
        余量 += Mathf.Max(0f, 技能实例.等待释放子弹时间);
        余量 += Mathf.Max(0f, 技能实例.延迟子弹释放);
        余量 += Mathf.Max(0, 技能实例.获取实际子弹数量() - 1) * Mathf.Max(0f, 技能实例.子弹间隔);

        if (技能实例.技能种类 == SkillBase.种类.终结技)
        {
            余量 += 2f;
        }

        临时技能自动销毁 自动销毁 = 技能实例.GetComponent<临时技能自动销毁>();
        if (自动销毁 == null)
        {
            自动销毁 = 技能实例.gameObject.AddComponent<临时技能自动销毁>();
        }

        自动销毁.初始化(Mathf.Clamp(余量 + 0.35f, 1.5f, 8.0f));
    }

    private static Transform 获取或创建领域临时技能表()
    {
        // Looks for the container under 子弹层, then under GamePlay, then anywhere in the scene. A
        // container found elsewhere is moved under the preferred parent, and one is created only
        // when none exists.
        Transform 父级 = null;
        if (层级.Instance != null && 层级.Instance.子弹层 != null)
        {
            父级 = 层级.Instance.子弹层;
        }
        else if (GamePlay.Instance != null)
        {
            父级 = GamePlay.Instance.transform;
        }

        Transform 表 = null;
        if (父级 != null)
        {
            表 = 父级.Find("__临时触发技能表");
        }

        if (表 == null)
        {
            GameObject 旧对象 = GameObject.Find("__临时触发技能表");
            if (旧对象 != null)
            {
                表 = 旧对象.transform;
            }
        }
        if (表 != null)
        {
            if (父级 != null && 表.parent != 父级)
            {
                表.SetParent(父级, false);
            }
            return 表;
        }

        GameObject 表对象 = new GameObject("__临时触发技能表");
        if (父级 != null)
        {
            表对象.transform.SetParent(父级, false);
        }
        return 表对象.transform;
    }

    private static void 控制领域临时技能数量(Transform 临时技能表)
    {
        if (临时技能表 == null) return;

        // Destroy takes effect at frame end, so childCount stays the same during the loop and
        // GetChild(i) walks the oldest children in order. For example, 48 children give 48 − 48 +
        // 1 = 1 removal, making room for the new instance.
        int 超出数量 = Mathf.Max(0, 临时技能表.childCount - 临时触发技能最大数量 + 1);
        for (int i = 0; i < 超出数量; i++)
        {
            if (临时技能表.childCount <= 0) break;
            Transform 旧子物体 = 临时技能表.GetChild(i);
            if (旧子物体 != null)
            {
                Object.Destroy(旧子物体.gameObject);
            }
        }
    }

    private static SkillBase 获取领域饰品技能归属来源(SkillBase 来源技能)
    {
        // Returns the source skill's 归属技能引用 unless it is null or points back at the source, in
        // which case the source itself is returned.
        if (来源技能 == null) return null;

        if (来源技能.归属技能引用 != null && 来源技能.归属技能引用 != 来源技能)
        {
            return 来源技能.归属技能引用;
        }

        return 来源技能;
    }

    private static bool 角色是否冻结(character 角)
    {
        // A character counts as frozen when any child of its debuff transform carries a Buff named
        // "冻结"; 计算领域暴击后伤害 uses this to add 获取冰心暴击加成.
        if (角 == null || 角.debuff == null) return false;

        for (int i = 0; i < 角.debuff.childCount; i++)
        {
            Buff buff = 角.debuff.GetChild(i).GetComponent<Buff>();
            if (buff != null && buff.buff名 == "冻结")
            {
                return true;
            }
        }
        return false;
    }

    private static int 饱和转换伤害(float 伤害)
    {
        if (float.IsNaN(伤害) || float.IsInfinity(伤害) || 伤害 <= 0f)
        {
            return 0;
        }

        if (伤害 >= int.MaxValue)
        {
            return int.MaxValue;
        }

        return (int)伤害;
    }

    private void OnDrawGizmosSelected()
    {
        // Draws the current 领域半径, which includes the stack scaling, when the object is selected in
        // the editor.
        Gizmos.color = new Color(0.3f, 0.8f, 1f, 0.4f);
        Gizmos.DrawWireSphere(transform.position, 领域半径);
    }
}
