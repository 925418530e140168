/*
 * Makes an attached object that fires projectiles at the nearest enemy on a jittered timer until
 * its lifetime runs out. A static registry of enabled instances backs the counting helpers. Those
 * counts feed the capacity overloads, which clamp how many more may be spawned per host, per
 * owner, per owner and skill, or per owner and group. FixedUpdate counts down the lifetime and
 * advances the firing timer; when an automatic instance passes its randomized interval, 使用技能 picks
 * a target, spawns a pooled bullet and copies ownership and growth onto it. Fields are restored on
 * enable and cleared on disable so that pooled reuse starts clean.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class 寄生物 : MonoBehaviour
{
    /// <summary>
    /// Per-target cap used by the host, per-owner and per-owner-skill capacity overloads; the group
    /// overload takes its cap from the caller instead.
    /// </summary>
    public const int 单位最大附着数量 = 10;
    public const string 计数分组_神之眼 = "神之眼";
    public const string 计数分组_触手 = "触手";
    public const string 计数分组_血月降临 = "血月降临"; 
    private const long 神眷寄生物伤害倍率系数 = 3L;
    /// <summary>
    /// Inspector values captured in Awake so OnEnable can restore them on every reuse.
    /// </summary>
    private float _默认持续时间;
    private float _默认频率;
    /// <summary>
    /// Multiplies 频率 to jitter each firing interval; re-rolled in the range 0.88 to 1.16.
    /// </summary>
    private float _发射间隔随机系数 = 1f;
    /// <summary>
    /// Filled in OnEnable and emptied in OnDisable/OnDestroy, so counts only see enabled instances.
    /// </summary>
    private static readonly HashSet<寄生物> _活动寄生物 = new HashSet<寄生物>();
    /// <summary>
    /// Shared overlap buffer; hits beyond 64 are dropped, and it is filled and read within a single
    /// 使用技能 call.
    /// </summary>
    private static readonly Collider2D[] _寄生物索敌缓存 = new Collider2D[64];
    /// <summary>
    /// -1 marks "not computed" and is also the stored fallback, so a missing layer is looked up
    /// again on every call.
    /// </summary>
    private static int _寄生物索敌层Mask = -1;

    public float 持续时间 = 10f;
    public float 频率 = 2f;
    public float 计时器;
    public SkillBase 父技能;
    public character 主人;
    public character 计数主人;
    public string 计数分组;
    public bool 自动型;
    public Transform 子弹锚点;
    public GameObject 专属子弹;
    public int 技能等级 = 1;
    public long 每级伤害成长 = 10L;

    /// <summary>
    /// Builds the Monster layer bit; if that layer does not exist the result is -1, which as a
    /// layer mask selects every layer.
    /// </summary>
    private static int 获取寄生物索敌层Mask()
    {
        if (_寄生物索敌层Mask < 0)
        {
            int 索敌层Mask = 0;
            int 怪物层 = LayerMask.NameToLayer("Monster");
            if (怪物层 >= 0)
            {
                索敌层Mask |= 1 << 怪物层;
            }

            _寄生物索敌层Mask = 索敌层Mask == 0 ? -1 : 索敌层Mask;
        }

        return _寄生物索敌层Mask;
    }

    /// <summary>
    /// Monster-team owners target the Player layer and everyone else targets Monster; if that layer
    /// is missing, it falls back to the player layer object's layer and then to the cached static
    /// mask.
    /// </summary>
    private int 获取当前索敌层Mask()
    {
        bool 主人是怪物 = 主人 != null && 主人.角色队伍 == character.队伍.怪物;
        int 敌方层 = LayerMask.NameToLayer(主人是怪物 ? "Player" : "Monster");
        if (敌方层 >= 0)
        {
            return 1 << 敌方层;
        }

        if (主人是怪物 && 层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            return 1 << 层级.Instance.玩家层.gameObject.layer;
        }

        return 获取寄生物索敌层Mask();
    }

    public static int 获取附着数量(GameObject 宿主)
    {
        if (宿主 == null)
        {
            return 0;
        }

        // Includes inactive children and the host itself, so disabled instances still use up the
        // host's slots.
        return 宿主.GetComponentsInChildren<寄生物>(true).Length;
    }

    public static int 获取主人附着数量(character 主人)
    {
        if (主人 == null)
        {
            return 0;
        }

        int 数量 = 0;
        foreach (寄生物 寄生物实例 in _活动寄生物)
        {
            if (寄生物实例 != null && 寄生物实例.主人 == 主人)
            {
                数量++;
            }
        }

        return 数量;
    }

    public static int 获取主人技能附着数量(character 主人, SkillBase 技能)
    {
        if (主人 == null)
        {
            return 0;
        }

        int 数量 = 0;
        foreach (寄生物 寄生物实例 in _活动寄生物)
        {
            if (寄生物实例 != null && 寄生物实例.主人 == 主人 && 寄生物实例.父技能 == 技能)
            {
                数量++;
            }
        }

        return 数量;
    }

    /// <summary>
    /// An instance counts toward its 计数主人 when that is set, otherwise toward its 主人.
    /// </summary>
    public static int 获取主人分组附着数量(character 主人, string 分组)
    {
        if (主人 == null || string.IsNullOrEmpty(分组))
        {
            return 0;
        }

        int 数量 = 0;
        foreach (寄生物 寄生物实例 in _活动寄生物)
        {
            if (寄生物实例 == null)
            {
                continue;
            }

            character 计数实体 = 寄生物实例.计数主人 != null ? 寄生物实例.计数主人 : 寄生物实例.主人;
            if (计数实体 == 主人 && 寄生物实例.计数分组 == 分组)
            {
                数量++;
            }
        }

        return 数量;
    }

    /// <summary>
    /// Example: a host with 7 attached asking for 5 gets 10-7=3, so 3 is returned.
    /// </summary>
    public static int 获取可生成数量(GameObject 宿主, int 期望生成数量)
    {
        if (宿主 == null)
        {
            return 0;
        }

        int 当前数量 = 获取附着数量(宿主);
        int 可用容量 = Mathf.Max(0, 单位最大附着数量 - 当前数量);
        return Mathf.Clamp(期望生成数量, 0, 可用容量);
    }

    /// <summary>
    /// Takes the tighter of host and owner capacity; a null owner leaves only the host limit.
    /// </summary>
    public static int 获取可生成数量(GameObject 宿主, character 主人, int 期望生成数量)
    {
        if (宿主 == null)
        {
            return 0;
        }

        int 当前数量 = 获取附着数量(宿主);
        int 宿主可用容量 = Mathf.Max(0, 单位最大附着数量 - 当前数量);

        int 主人可用容量 = 单位最大附着数量;
        if (主人 != null)
        {
            int 当前主人数量 = 获取主人附着数量(主人);
            主人可用容量 = Mathf.Max(0, 单位最大附着数量 - 当前主人数量);
        }

        int 可用容量 = Mathf.Min(宿主可用容量, 主人可用容量);
        return Mathf.Clamp(期望生成数量, 0, 可用容量);
    }

    /// <summary>
    /// Only the owner-and-skill count limits this overload; the host is null-checked but its
    /// attachment count is not used.
    /// </summary>
    public static int 获取可生成数量(GameObject 宿主, character 主人, SkillBase 技能, int 期望生成数量)
    {
        if (宿主 == null)
        {
            return 0;
        }

        int 主人可用容量 = 单位最大附着数量;
        if (主人 != null && 技能 != null)
        {
            int 当前主人数量 = 获取主人技能附着数量(主人, 技能);
            主人可用容量 = Mathf.Max(0, 单位最大附着数量 - 当前主人数量);
        }

        return Mathf.Clamp(期望生成数量, 0, 主人可用容量);
    }

    /// <summary>
    /// A negative cap clamps to 0; with a null owner or empty group, the full cap is available.
    /// </summary>
    public static int 获取可生成数量(GameObject 宿主, character 主人, string 分组, int 分组上限, int 期望生成数量)
    {
        if (宿主 == null)
        {
            return 0;
        }

        int 可用容量 = Mathf.Max(0, 分组上限);
        if (主人 != null && !string.IsNullOrEmpty(分组))
        {
            int 当前数量 = 获取主人分组附着数量(主人, 分组);
            可用容量 = Mathf.Max(0, 分组上限 - 当前数量);
        }

        return Mathf.Clamp(期望生成数量, 0, 可用容量);
    }

    void Awake()
    {
        _默认持续时间 = 持续时间;
        _默认频率 = 频率;
    }
    /// <summary>
    /// Enable restores defaults and clears the timer, so a reused instance behaves like a fresh
    /// one.
    /// </summary>
    void OnEnable()
    {
        _活动寄生物.Add(this);
        持续时间 = _默认持续时间;
        频率 = _默认频率;
        计时器 = 0;
        重置发射随机系数();
    }

    /// <summary>
    /// Dropping references here prevents a pooled instance from keeping the previous owner, skill
    /// or bullet.
    /// </summary>
    void OnDisable()
    {
        _活动寄生物.Remove(this);
        父技能 = null;
        主人 = null;
        计数主人 = null;
        计数分组 = null;
        自动型 = false;
        技能等级 = 1;
        每级伤害成长 = 10L;
        专属子弹 = null;
    }

    private void 重置发射随机系数()
    {
        _发射间隔随机系数 = UnityEngine.Random.Range(0.88f, 1.16f);
    }

    void OnDestroy()
    {
        _活动寄生物.Remove(this);
    }

    /// <summary>
    /// Uses a fixed 0.02 step rather than Time.fixedDeltaTime, and lifetime only drains while the
    /// layer manager and its enemy layer exist.
    /// </summary>
    void FixedUpdate()
    {
        if (子弹锚点 == null)
        {
            子弹锚点 = transform;
        }

        if (层级.Instance != null && 层级.Instance.敌人层 != null)
        {
            持续时间 -= 0.02f;
        }

        if (持续时间 <= 0)
        {
            回收自身();
        }
        else
        {
            计时器 += 0.02f;
            // Without an owner the timer still grows, but nothing fires.
            if (!主人)
            {
                return;
            }

            character 归属角色 = 获取技能归属者();
            if (归属角色 != null && 归属角色.被动技能 && 归属角色.被动技能.GetComponent<癫狂_技能成长>())
            {
                // Passive growth bonus: at level 3 each step adds 0.02*(0.02+0.03)=0.001 extra.
                计时器 += 0.02f * (0.02f + 归属角色.被动技能.GetComponent<被动技能>().等级 * 0.01f);
            }

            // Example: 频率 2 and coefficient 1.1 fire once the timer passes 2.2.
            if (计时器 > 频率 * _发射间隔随机系数 && 自动型)
            {
                if (使用技能())
                {
                    计时器 = 0f;
                    重置发射随机系数();
                    return;
                }

                // If firing fails, the timer is pulled back to 0.5 below the threshold so the next
                // attempt waits about 0.5s; a threshold of 2.2 resets it to at most 1.7.
                float 补偿下限 = Mathf.Max(0f, 频率 * _发射间隔随机系数 - 0.5f);
                计时器 = Mathf.Min(计时器, 补偿下限);
            }
        }
    }

    private void 回收自身()
    {
        if (gameObject == null)
        {
            return;
        }

        // Pooled objects go back to the pool; anything without the marker is destroyed.
        if (GetComponent<子弹池标记>() != null)
        {
            子弹对象池辅助.归还子弹(gameObject);
            return;
        }

        Destroy(gameObject);
    }

    private void 同步子弹统计归属(子弹Base 子弹组件)
    {
        if (子弹组件 == null)
        {
            return;
        }

        character 归属玩家 = 获取技能归属者();
        子弹组件.归属玩家 = 归属玩家;
        // Credit goes to the parent skill, or else to the owner's summon skill.
        子弹组件.归属技能名 = 父技能 != null ? 父技能.技能名 : 归属玩家 != null && 归属玩家.召唤技能引用 != null ? 归属玩家.召唤技能引用.技能名 : null;
        子弹组件.归属技能引用 = 父技能 != null ? 父技能 : 归属玩家 != null ? 归属玩家.召唤技能引用 : null;
        if (归属玩家 != null)
        {
            子弹组件.归属玩家角色ID = 归属玩家.角色ID;
            子弹组件.归属玩家名称 = 归属玩家.Cname;
            子弹组件.归属玩家职业 = 归属玩家.角色职业;
        }
        else
        {
            // With no owner the statistics fields get neutral values before the signature is
            // synced.
            子弹组件.归属玩家角色ID = 0;
            子弹组件.归属玩家名称 = null;
            子弹组件.归属玩家职业 = character.职业.刺客;
        }
        子弹组件.同步统计归属签名();
    }

    /// <summary>
    /// Owner resolution in order: the skill's caster, the summon skill's caster, the pet owner, a
    /// Monster owner's 主人, and finally 主人 itself.
    /// </summary>
    private character 获取技能归属者()
    {
        if (父技能 != null && 父技能.释放者 != null)
        {
            return 父技能.释放者;
        }

        if (主人 != null && 主人.召唤技能引用 != null && 主人.召唤技能引用.释放者 != null)
        {
            return 主人.召唤技能引用.释放者;
        }

        if (主人 != null && 主人.宠物主人 != null)
        {
            return 主人.宠物主人;
        }

        var 怪物主人 = 主人 as Monster;
        if (怪物主人 != null && 怪物主人.主人 != null)
        {
            return 怪物主人.主人;
        }

        return 主人;
    }

    private character 获取投射物释放者()
    {
        return 获取技能归属者();
    }

    /// <summary>
    /// Peers share the counting entity, the group (or the parent skill when both groups are empty)
    /// and the dedicated bullet. They are ordered by instance ID, and each is spread evenly across
    /// one period. Example: 频率 2, three peers, index 0 gives offset 2*1/4=0.5, so the timer is
    /// 1.5±0.18, clamped to 0..1.98.
    /// </summary>
    public void 应用错开发射计时()
    {
        if (频率 <= 0f)
        {
            计时器 = 0f;
            return;
        }

        List<寄生物> 同类寄生物 = new List<寄生物>();
        foreach (寄生物 寄生物实例 in _活动寄生物)
        {
            if (寄生物实例 == null)
            {
                continue;
            }

            character 计数实体 = 寄生物实例.计数主人 != null ? 寄生物实例.计数主人 : 寄生物实例.主人;
            character 当前实体 = 计数主人 != null ? 计数主人 : 主人;
            if (计数实体 != 当前实体)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(计数分组) || !string.IsNullOrEmpty(寄生物实例.计数分组))
            {
                if (寄生物实例.计数分组 != 计数分组)
                {
                    continue;
                }
            }
            else if (寄生物实例.父技能 != 父技能)
            {
                continue;
            }

            if (寄生物实例.专属子弹 != 专属子弹)
            {
                continue;
            }

            同类寄生物.Add(寄生物实例);
        }

        // A lone instance gets a random head start of 35–75% of 频率, never below 0.1.
        if (同类寄生物.Count <= 1)
        {
            计时器 = Mathf.Max(频率 * UnityEngine.Random.Range(0.35f, 0.75f), 0.1f);
            重置发射随机系数();
            return;
        }

        同类寄生物.Sort(delegate (寄生物 a, 寄生物 b)
        {
            return a.GetInstanceID().CompareTo(b.GetInstanceID());
        });

        int 当前索引 = 同类寄生物.IndexOf(this);
        // Not found happens when this instance is not enabled, because only enabled instances are
        // registered.
        if (当前索引 < 0)
        {
            计时器 = Mathf.Max(频率 * UnityEngine.Random.Range(0.35f, 0.75f), 0.1f);
            重置发射随机系数();
            return;
        }

        float 基础偏移 = 频率 * (当前索引 + 1f) / (同类寄生物.Count + 1f);
        计时器 = Mathf.Clamp(
            频率 - 基础偏移 + UnityEngine.Random.Range(-0.18f, 0.18f),
            0f,
            Mathf.Max(频率 - 0.02f, 0f));
        重置发射随机系数();
    }

    /// <summary>
    /// Returns true only when a bullet was spawned; false makes FixedUpdate back off. Targets are
    /// searched within a 50-unit radius of the anchor.
    /// </summary>
    public virtual bool 使用技能()
    {
        Transform 目标 = null;
        float 距离 = float.MaxValue;
        if (层级.Instance != null && 子弹锚点 != null)
        {
            int 索敌层Mask = 获取当前索敌层Mask();
            int 命中数 = Physics2D.OverlapCircleNonAlloc(子弹锚点.position, 50f, _寄生物索敌缓存, 索敌层Mask);
            // Without an owner, NPC is treated as the own team, so NPCs are skipped.
            character.队伍 归属队伍 = 主人 != null ? 主人.角色队伍 : character.队伍.NPC;
            for (int i = 0; i < 命中数; i++)
            {
                Collider2D 碰撞体 = _寄生物索敌缓存[i];
                if (碰撞体 == null)
                {
                    continue;
                }

                character 候选角色 = 碰撞体.GetComponent<character>();
                if (候选角色 == null || 候选角色.状态 == 角色状态.死亡 || 候选角色.true_hp <= 0)
                {
                    continue;
                }

                if (候选角色 == 主人 || 候选角色.角色队伍 == 归属队伍)
                {
                    continue;
                }

                Transform 候选变换 = 候选角色.transform;
                if (候选变换 == null || !候选变换.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // 距离 holds a squared distance, so no square root is needed to find the nearest
                // target.
                float 距离平方 = (子弹锚点.position - 候选变换.position).sqrMagnitude;
                if (距离平方 >= 距离)
                {
                    continue;
                }

                距离 = 距离平方;
                目标 = 候选变换;
            }
        }
        if (目标 == null)
        {
            return false;
        }
        // A dedicated bullet overrides the parent skill's bullet.
        GameObject 使用子弹 = 专属子弹 != null ? 专属子弹 : 父技能 != null ? 父技能.子弹 : null;

        if (使用子弹 == null)
        {
            return false;
        }

        // Created at the owner's position, then moved to the anchor.
        GameObject Go = 子弹对象池辅助.创建子弹(使用子弹, 主人.transform.position, Quaternion.identity, 层级.Instance.子弹层);
        if (Go == null)
        {
            return false;
        }
        Go.transform.position = 子弹锚点.position;
        子弹Base 子弹组件 = Go.GetComponent<子弹Base>();
        character 释放人 = 获取技能归属者();
        if (子弹组件 != null)
        {
            子弹组件.释放人 = 释放人;
            子弹组件.父技能 = 父技能;

            同步子弹统计归属(子弹组件);

            if (父技能 != null)
            {
                父技能.应用技能成长到投射物(子弹组件);

                if (释放人 != null && 天赋管理器.Instance != null)
                {
                    天赋管理器.技能天赋加成 天赋加成 = 天赋管理器.Instance.计算技能天赋加成(释放人, 父技能.技能名);
                    子弹组件.应用技能天赋加成(天赋加成);
                }

                技能成长 技能成长组件 = 父技能.GetComponent<技能成长>();
                // Flat level growth applies only when there is no growth component or its
                // multiplier is not positive. Example: level 3 with growth 10 adds 20.
                if (技能成长组件 == null || 技能成长组件.伤害倍率 <= 0)
                {
                    if (父技能.等级 > 1)
                    {
                        子弹组件.伤害倍率 += 每级伤害成长 * (父技能.等级 - 1);
                    }
                }
            }

            // Laser and magic-ball bullets get ×5, or ×3 when the skill name equals the blood-moon
            // group name, with a floor of 1.
            if (Go.GetComponent<眼球激光控制>() != null || Go.GetComponent<魔丸初始化>() != null)
            {
                long 倍率系数 = 5L;
                if (父技能 != null && 父技能.技能名 == 计数分组_血月降临)
                {
                    倍率系数 = 3L;
                }

                子弹组件.伤害倍率 = Math.Max(1L, 子弹组件.伤害倍率 * 倍率系数);
            }

            if (Go.GetComponent<魔丸初始化>() != null)
            {
                // Magic balls always pierce at least once.
                if (子弹组件.穿透 <= 0)
                {
                    子弹组件.穿透 = 1;
                }
            }

            子弹组件.目标 = 目标 != null ? 目标.gameObject : null;
        }

        眼球激光控制 激光控制 = Go.GetComponent<眼球激光控制>();
        if (激光控制 != null)
        {
            Go.name = "神之眼激光";
            if (子弹组件 != null)
            {
                // The laser lives at least 1.2s and is bound to the anchor and target.
                子弹组件.生命周期 = Mathf.Max(子弹组件.生命周期, 1.2f);
            }

            激光控制.绑定链路(子弹锚点, 目标);
        }
        else
        {
            // Other bullets are rotated about the z axis to face the target.
            Vector3 方向 = (目标.position - 子弹锚点.position).normalized;
            float 角度 = Mathf.Atan2(方向.y, 方向.x) * Mathf.Rad2Deg;
            Go.transform.rotation = Quaternion.AngleAxis(角度, Vector3.forward);

            if (子弹组件 != null && Go.GetComponent<魔丸初始化>() != null)
            {
                Go.name = "触手魔丸";
                // The magic ball flies on a slow parabolic arc and lives at least 3s.
                子弹组件.形态 = 子弹Base.子弹形态.抛物线;
                子弹组件.子弹速度 = 0.23f;
                子弹组件.生命周期 = Mathf.Max(子弹组件.生命周期, 3f);
            }
        }

        character 大佬 = 获取技能归属者();
        if (子弹组件 != null && 大佬 != null && 大佬.被动技能 && 大佬.被动技能.GetComponent<污染_成长>())
        {
            BuffSkill buff命中器 = 子弹组件.获取或创建主Buff触发器();
            buff命中器.buff = 层级.Instance.buff层.中毒;
            // Poison chance is 0.04 plus 0.03 per passive level, capped at 0.8; level 5 gives
            // 0.19.
            buff命中器.触发概率 = Mathf.Min(0.04f + 大佬.被动技能.GetComponent<被动技能>().等级 * 0.03f, 0.8f);
            buff命中器.来源技能引用 = 父技能;
            buff命中器.来源技能名 = 父技能 != null ? 父技能.技能名 : null;
        }
        return true;
    }
}
