/*
 * Runs one buff or debuff that sits as a child under a character's container, from creation to
 * recycling. Instances are pooled per prefab in a static stack. 获取或创建可合并Buff checks immunity and
 * reuses a matching child before it creates a new inactive instance. 初始化运行态 reads 触发角色 and 释放角色,
 * so they must be set before 池化激活 or Start. It resets per-use state and computes the remaining
 * time. Update ticks every 0.1 s and fires 触发效果 for damage over time, stopping and slowing. 结束并回收
 * restores the target and returns the object to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class Buff : MonoBehaviour
{
    /// <summary>
    /// When a prefab's stack already holds this many idle instances, further returned ones are
    /// destroyed.
    /// </summary>
    private const int 单预制体池上限 = 256;
    /// <summary>
    /// Static and keyed by the prefab asset, so the pool is shared by every Buff and survives until
    /// 清理对象池 empties it.
    /// </summary>
    private static readonly Dictionary<GameObject, Stack<GameObject>> Buff对象池 = new Dictionary<GameObject, Stack<GameObject>>();

    // ================== 内部枚举 ==================
    public enum buff形式
    {
        触发式,   // 会触发效果
        结束式,   // 会触发结束效果
        控制式,
        无效果,    // 不触发任何效果
    }
    public enum buff类型 { 燃烧, 眩晕, 中毒, 流血, 冻结, 寄生, 减速, 自定义 }
    public enum 生效形式 { 减速, 持续伤害, 停止行为, 特殊形态, 自定义 }
    // ================== Buff 数据 ==================
    public string buff名;                    // buff 的名字（如"燃烧"）
    public Buff.buff类型 类型;               // buff 类型
    public float 持续时间;                   // buff 总持续时间
    public float 剩余时间 ;                  // 当前剩余时间
    public Buff.生效形式 形式;      // buff 的生效形式
    public long 单次伤害;// 持续伤害

    public float 伤害间隔;       // 伤害触发的时间间隔
    /// <summary>
    /// Time gathered since the last 触发效果. It is reset at init and after each trigger.
    /// </summary>
    private float 间隔计数 = 0f; // 内部计时器
    public GameObject 形态预制体;  // 形态专用预制体
    public Sprite icon;
    [Range(1, 10)]
    public int 层数 = 1;
    /// <summary>
    /// 自定义速度倍率。
    /// 默认 -1 表示使用标准 0.5 减速。
    /// </summary>
    public float 自定义速度倍率 = -1f;
    public bool isDebuff = true; //是否为debuff
    public Buff.buff形式 触发方式; // buff 触发方式
    public character 触发角色; // 当前触发该 buff 的角色
    public character 释放角色; // buff 的来源角色
    public float 记录速度;
    [Header("伤害统计归属")]
    public string 归属技能名;
    public SkillBase 归属技能引用;
    public bool 来自冰墙;   // 冰墙造成的减速，受冰霜掌温词条附加系数
    /// <summary>
    /// Sum of equipment affix percentages, computed once per init and applied as (1 + value) to
    /// each damage tick.
    /// </summary>
    private float _缓存词条伤害倍率;
    private bool _已缓存词条 = false;
    private Monster _缓存怪物组件;
    private bool _已缓存怪物;
    /// <summary>
    /// Stops Start from initializing a second time after 池化激活 has already run. Cleanup clears it so
    /// a reused instance initializes again.
    /// </summary>
    private bool _已初始化运行态;
    /// <summary>
    /// Makes 执行结束清理 run once even when both 结束并回收 and OnDestroy reach it.
    /// </summary>
    private bool _已执行结束清理;
    /// <summary>
    /// Only instances made by 创建池化Buff carry this prefab key. 归还Buff destroys any other instance
    /// instead of pooling it.
    /// </summary>
    private GameObject _池原始预制体;
    private bool _来自池化创建;
    /// <summary>
    /// Real damage-over-time dealt during this use. It saturates at long.MaxValue and is handed to
    /// the caster's set when the buff ends.
    /// </summary>
    private long _欺诈者持续期间伤害 = 0L;

    private float 更新计时器 = 0f;
    private const float 更新间隔 = 0.1f; // 每 0.1 秒检查一次剩余时间

    // ================== 生命周期 ==================

    /// <summary>
    /// 清理 Buff 对象池（场景切换等大场景变换时调用）
    /// </summary>
    public static void 清理对象池()
    {
        // Pooled objects that Unity has already destroyed compare equal to null and are skipped.
        foreach (var kvp in Buff对象池)
        {
            if (kvp.Value == null) continue;
            while (kvp.Value.Count > 0)
            {
                var b = kvp.Value.Pop();
                if (b != null) Destroy(b);
            }
        }
        Buff对象池.Clear();
    }

    /// <summary>
    /// Returns a live pooled or new instance, parented, reset and inactive. Setting fields,
    /// activating it and initializing it are left to the caller.
    /// </summary>
    public static GameObject 创建池化Buff(GameObject buff预制体, Transform 父对象)
    {
        if (buff预制体 == null) return null;
        if (!Buff对象池.TryGetValue(buff预制体, out var 容器))
        {
            容器 = new Stack<GameObject>();
            Buff对象池[buff预制体] = 容器;
        }

        GameObject 实例 = null;
        // Destroyed objects left in the stack pop as null. The loop discards them until it finds a
        // live one or the stack is empty.
        while (容器.Count > 0 && 实例 == null)
        {
            实例 = 容器.Pop();
        }

        if (实例 == null)
        {
            实例 = Instantiate(buff预制体);
        }

        if (实例 == null) return null;

        // Reset transform
        实例.transform.SetParent(父对象,false);
        实例.transform.localPosition = Vector3.zero;
        实例.transform.localScale = buff预制体.transform.localScale; // Restore local scale (prefab might have been scaled down)
        // Kept inactive so no Update tick runs before the caller has configured it.
        实例.SetActive(false);

        var bf = 实例.GetComponent<Buff>();
        if (bf != null)
        {
            bf._池原始预制体 = buff预制体;
            bf._来自池化创建 = true;
        }

        return 实例;
    }

    public static void 归还Buff(GameObject buff实例)
    {
        if (buff实例 == null) return;
        var bf = buff实例.GetComponent<Buff>();
        // Anything not created through the pool, or missing its prefab key, is destroyed instead
        // of stacked.
        if (bf == null || !bf._来自池化创建 || bf._池原始预制体 == null)
        {
            Destroy(buff实例);
            return;
        }

        GameObject 预制体 = bf._池原始预制体;
        if (!Buff对象池.TryGetValue(预制体, out var 容器))
        {
            容器 = new Stack<GameObject>();
            Buff对象池[预制体] = 容器;
        }

        buff实例.SetActive(false);
        // Detached from the character so idle instances no longer appear in child scans such as
        // 检测容器 and 查找可合并Buff.
        buff实例.transform.SetParent(null);
        // With 256 idle instances already stacked, the 257th is destroyed.
        if (容器.Count >= 单预制体池上限)
        {
            Destroy(buff实例);
            return;
        }

        容器.Push(buff实例);
    }

    /// <summary>
    /// Scans only direct children in hierarchy order and returns the first whose type matches. When
    /// a caster is given, that caster must also match.
    /// </summary>
    public static Buff 查找首个同类型Buff(Transform 父对象, Buff.buff类型 类型, character 指定释放角色 = null)
    {
        if (父对象 == null) return null;

        for (int i = 0; i < 父对象.childCount; i++)
        {
            Transform 子物体 = 父对象.GetChild(i);
            if (子物体 == null) continue;

            var bf = 子物体.GetComponent<Buff>();
            if (bf == null || bf.类型 != 类型) continue;
            if (指定释放角色 != null && bf.释放角色 != 指定释放角色) continue;
            return bf;
        }

        return null;
    }

    public static Buff 查找可合并Buff(Transform 父对象, Buff 参考Buff)
    {
        if (父对象 == null || 参考Buff == null) return null;

        // Custom buffs share one type value, so they are matched by name. A custom buff with an
        // empty name never merges.
        bool 按类型判定 = 参考Buff.类型 != Buff.buff类型.自定义;
        for (int i = 0; i < 父对象.childCount; i++)
        {
            Transform 子物体 = 父对象.GetChild(i);
            if (子物体 == null) continue;

            var 现有Buff = 子物体.GetComponent<Buff>();
            if (现有Buff == null) continue;

            if (按类型判定)
            {
                if (现有Buff.类型 == 参考Buff.类型) return 现有Buff;
            }
            else if (!string.IsNullOrEmpty(参考Buff.buff名) && 现有Buff.buff名 == 参考Buff.buff名)
            {
                return 现有Buff;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when the target is immune, since no merge or creation happens. The out flag
    /// tells the caller whether the result was an existing child or a fresh inactive instance.
    /// Immunity is checked with no caster.
    /// </summary>
    public static Buff 获取或创建可合并Buff(GameObject buff预制体, Transform 父对象, out bool 已存在同类Buff)
    {
        已存在同类Buff = false;
        if (buff预制体 == null || 父对象 == null) return null;

        Buff 模板Buff = buff预制体.GetComponent<Buff>();
        if (模板Buff == null) return null;

        character 目标角色 = 父对象.GetComponentInParent<character>();
        if (目标角色 != null && 目标角色.应免疫该Buff(模板Buff, null)) return null;

        Buff 现有Buff = 查找可合并Buff(父对象, 模板Buff);
        if (现有Buff != null)
        {
            已存在同类Buff = true;
            return 现有Buff;
        }

        GameObject 新Buff = 创建池化Buff(buff预制体, 父对象);
        if (新Buff == null) return null;
        return 新Buff.GetComponent<Buff>();
    }

    void Start()
    {
        // Unity calls Start only once per object, so a reused pooled instance is initialized
        // through 池化激活 instead.
        if (!_已初始化运行态)
        {
            初始化运行态();
        }
    }

    public void 池化激活()
    {
        初始化运行态();
    }

    private void 初始化运行态()
    {
        _已初始化运行态 = true;
        _已执行结束清理 = false;
        更新计时器 = 0f;
        间隔计数 = 0f;
        _已缓存怪物 = false;
        _缓存怪物组件 = null;
        自定义速度倍率 = -1f;
        _欺诈者持续期间伤害 = 0L;
        // Duration example for a 4 s stun on a BOSS target with a 0.3 control reduction: halved to
        // 2, then 2 × 0.7 = 1.4 s.
        float 运行持续 = 持续时间;

        // 检查是否是传奇BOSS，如果是则缩小50% (1 -> 0.5)
        bool 是传奇Boss;
        Monster 目标怪物 = 触发角色 as Monster;
        是传奇Boss = 目标怪物 != null && 目标怪物.是传奇BOSS;

        // Scale is reset every init because a pooled instance may have been halved for an earlier
        // target.
        transform.localScale = 是传奇Boss ? Vector3.one * 0.5f : Vector3.one;

        if (是持续伤害Debuff())
        {
            // Burn, poison and bleed debuffs tick every 0.5 s whatever the prefab value.
            伤害间隔 = 0.5f;
        }

        缓存词条伤害倍率();

        // 🔥 生成时检查免疫 — 若触发角色免疫此 Buff，立即中止不进入运行态
        if (触发角色 != null && 触发角色.应免疫该Buff(this, 释放角色))
        {
            // The target is cleared first so cleanup skips restoring behavior and speed, end
            // effects and the set return on a target this buff never affected.
            触发角色 = null;
            结束并回收();
            return;
        }

        // The Pharaoh burn bonus is added before the BOSS halving, so the halving applies to it as
        // well.
        运行持续 += 获取太阳套燃烧持续时间加成();

        // 💀 BOSS时长减免：BOSS受到的减速/停止行为/眩晕/冻结 持续时间100%→50%
        if (触发角色 != null && isDebuff && 触发角色.类型 == character.角色类型.BOSS)
        {
            // This halving also covers slows. The control reduction below does not.
            bool 是控制型 = 类型 == Buff.buff类型.眩晕
                          || 类型 == Buff.buff类型.冻结
                          || 形式 == 生效形式.停止行为
                          || 形式 == 生效形式.减速;
            if (是控制型)
            {
                运行持续 *= 0.5f;
            }
        }

        if (触发角色 != null && 形式 == 生效形式.减速 && TalentEffectHelper.亡者步免疫减速(触发角色))
        {
            触发角色 = null;
            结束并回收();
            return;
        }

        if (触发角色 != null && isDebuff)
        {
            bool 是受控Buff = 类型 == buff类型.眩晕 || 类型 == buff类型.冻结 || 形式 == 生效形式.停止行为;
            if (是受控Buff)
            {
                float 受控时间减免 = TalentEffectHelper.获取受控时间减免(触发角色);
                if (受控时间减免 > 0f)
                {
                    // The multiplier never drops under 0.1. A 0.95 reduction turns 2 s into 0.2 s,
                    // not 0.1 s.
                    运行持续 *= Mathf.Max(0.1f, 1f - 受控时间减免);
                }
            }
        }

        剩余时间 = 运行持续;
    }

    private float 获取太阳套燃烧持续时间加成()
    {
        if (类型 != buff类型.燃烧) return 0f;

        法老套装 法老 = 获取法老套装();
        if (法老 == null) return 0f;

        float 时间加成 = 法老.获取燃烧时间加成();
        // A negative bonus counts as zero, so the duration is never shortened here.
        return 时间加成 <= 0f ? 0f : 时间加成;
    }

    private 法老套装 获取法老套装()
    {
        if (释放角色 == null || 释放角色.套装层 == null) return null;
        return 释放角色.套装层.法老;
    }

    private bool 是持续伤害Debuff()
    {
        return isDebuff && (类型 == buff类型.燃烧 || 类型 == buff类型.中毒 || 类型 == buff类型.流血);
    }

    private long 获取平均物理攻击(character 角色)
    {
        if (角色 == null) return 0L;
        // Mean of min and max, e.g. 80 and 121 give 100.5, rounded by 安全四舍五入到Long.
        return character.安全四舍五入到Long((角色.true_最小物理伤害 + 角色.true_最大物理伤害) * 0.5d);
    }

    private long 获取平均魔法攻击(character 角色)
    {
        if (角色 == null) return 0L;
        return character.安全四舍五入到Long((角色.true_最小魔法伤害 + 角色.true_最大魔法伤害) * 0.5d);
    }

    private long 获取持续伤害攻击补正()
    {
        if (释放角色 == null) return 0L;

        long 平均物理 = 获取平均物理攻击(释放角色);
        long 平均魔法 = 获取平均魔法攻击(释放角色);

        // Burn scales with magic and bleed with physical. Poison uses the mean of both: physical
        // 100 and magic 60 give 80.
        switch (类型)
        {
            case buff类型.燃烧:
                return 平均魔法;
            case buff类型.流血:
                return 平均物理;
            case buff类型.中毒:
                return character.安全四舍五入到Long((平均物理 + 平均魔法) * 0.5d);
            default:
                return 0L;
        }
    }

    private void 记录欺诈者持续伤害(long 实际伤害)
    {
        if (!isDebuff || 实际伤害 <= 0L || 释放角色 == null) return;
        // Saturating add, so the total stops at long.MaxValue instead of wrapping negative.
        _欺诈者持续期间伤害 = (_欺诈者持续期间伤害 > long.MaxValue - 实际伤害)
            ? long.MaxValue
            : _欺诈者持续期间伤害 + 实际伤害;
    }

    private static bool 是传奇或古神Boss(character 目标)
    {
        // A 木桩 is never treated as a boss, even when typed BOSS.
        if (目标 == null || 目标 is 木桩) return false;
        if (目标.类型 == character.角色类型.BOSS) return true;

        Monster 怪物 = 目标.GetComponent<Monster>();
        if (怪物 != null && 怪物.是传奇BOSS) return true;

        return 目标.GetComponent<传奇BOSS基类>() != null
            || 目标.GetComponent<古神BOSS基类>() != null;
    }

    private static long 限制Boss持续伤害单跳(character 目标, long 伤害)
    {
        if (伤害 <= 0L || !是传奇或古神Boss(目标)) return 伤害;

        long BOSS生命 = System.Math.Max(1L, 目标.获取有效最大生命());
        // The cap is 3% of effective max HP and at least 1. At 1,000,000 HP it is 30,000. At 10
        // HP, 0.3 rounds to 0 and is raised to 1.
        long 单次上限 = System.Math.Max(1L, character.安全四舍五入到Long(BOSS生命 * 0.03d));
        return System.Math.Min(伤害, 单次上限);
    }

    private static long 玩家层Buff伤害减免(character 目标, long 伤害)
    {
        if (伤害 <= 0L || 目标 == null) return 伤害;
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return 伤害;
        // Only targets whose direct parent is the player layer take 20% of the damage, e.g. 500
        // becomes 100.
        if (目标.transform.parent != 层级.Instance.玩家层) return 伤害;
        return character.安全四舍五入到Long(伤害 * 0.2d);
    }

    private void 尝试触发欺诈者返还()
    {
        if (!isDebuff || _欺诈者持续期间伤害 <= 0L || 释放角色 == null || 触发角色 == null) return;
        if (释放角色.套装层 == null || 释放角色.套装层.欺诈者 == null) return;

        // The stats name comes from 归属技能名, then the referenced skill's name, then the buff type.
        string 来源技能名 = !string.IsNullOrEmpty(归属技能名)
            ? 归属技能名
            : (归属技能引用 != null ? 归属技能引用.技能名 : 类型.ToString());
        释放角色.套装层.欺诈者.返还负面Buff伤害(触发角色, _欺诈者持续期间伤害, 来源技能名);
    }

    private void 缓存词条伤害倍率()
    {
        // Recomputed on every init because a pooled instance can come back with a different
        // caster.
        _缓存词条伤害倍率 = 0f;
        _已缓存词条 = true;

        character 词条来源角色 = 释放角色 != null ? 释放角色.获取装备词条来源角色() : null;

        if (词条来源角色 == null || !词条来源角色.按玩家面板结算) return;

        var 所有词条 = 词条来源角色.获取所有装备词条();
        if (所有词条.Count == 0) return;

        // Bleed affixes are summed only here. The switch below has no bleed case, so they are not
        // counted twice.
        if (类型 == buff类型.流血)
        {
            foreach (var 词条 in 所有词条)
            {
                if (词条.类型 == 词条base.词条类型.BUFF增伤 && 词条.目标BUFF == 词条base.BUFF增伤_BUFF.流血)
                {
                    _缓存词条伤害倍率 += 词条.属性增伤百分比;
                }
            }
        }

        foreach (var 词条 in 所有词条)
        {
            if (词条.类型 != 词条base.词条类型.BUFF增伤) continue;

            switch (词条.目标BUFF)
            {
                case 词条base.BUFF增伤_BUFF.燃烧:
                    if (类型 == buff类型.燃烧) _缓存词条伤害倍率 += 词条.属性增伤百分比;
                    break;
                case 词条base.BUFF增伤_BUFF.中毒:
                    if (类型 == buff类型.中毒) _缓存词条伤害倍率 += 词条.属性增伤百分比;
                    break;
                case 词条base.BUFF增伤_BUFF.眩晕:
                    if (类型 == buff类型.眩晕) _缓存词条伤害倍率 += 词条.属性增伤百分比;
                    break;
                case 词条base.BUFF增伤_BUFF.冻结:
                    if (类型 == buff类型.冻结) _缓存词条伤害倍率 += 词条.属性增伤百分比;
                    break;
            }
        }
    }
    // ================== 每帧更新 ==================
    private void Update()
    {
        更新计时器 += Time.deltaTime;
        if (更新计时器 < 更新间隔) return; // 没到更新间隔就不执行

        float 更新增量 = 更新计时器;
        更新计时器 = 0f; // 重置计时器
        // When this returns true, the rest of the tick is skipped, including the time decrement.
        if (新BUFF机制.尝试叠层爆发(this)) return;

        // The whole gathered span is used, so a 0.12 s gap removes 0.12 s, not 0.1.
        剩余时间 -= 更新增量; // 用整段时间扣掉剩余时间

        if (剩余时间 <= 0f)
        {
            结束并回收();
            return;
        }
        // 如果是触发式 Buff（会持续触发效果）
        if (触发方式 == buff形式.触发式 || 触发方式 == buff形式.控制式)
        {
            // Reset to zero instead of carrying the overshoot. With a 0.5 interval, 0.55 gathered
            // restarts at 0.
            间隔计数 += 更新增量;//累计整段时间
            if (间隔计数 >= 伤害间隔)
            {
                间隔计数 = 0f;
                触发效果();
            }
        }
    }
    private void 执行结束清理()
    {
        if (_已执行结束清理) return;
        _已执行结束清理 = true;

        // 🔥 Buff 移除时：恢复行为（无其他停止行为 Buff 时）与速度
        if (触发角色 != null)
        {
            // This object is still a child here. 检测容器 skips itself, so behavior is restored only
            // when no other stop-type buff remains.
            bool 需要恢复状态 = 是否停止行为Buff() && !存在其他停止行为Buff(触发角色);

            if (需要恢复状态)
            {
                触发角色.允许行为 = true;
            }

            if (形式 == 生效形式.减速)
            {
                触发角色.恢复速度();
            }

            if (需要恢复状态 && 触发角色._prefabs != null)
            {
                // 停止强制动画，回归底层逻辑
                触发角色._prefabs.PlayAnimation(PlayerState.IDLE, 0);
            }

            // End-type effects fire while 触发角色 is still set.
            if (触发方式 == buff形式.结束式)
            {
                触发效果();
            }

            尝试触发欺诈者返还();

            // 变形术移除时清理DLC词条特效
            if (归属技能名 == "词条_变形术")
            {
                DLC词条特效辅助.移除绵羊外观(触发角色);
            }

            // Clearing the target keeps later 触发效果 calls, or a second cleanup, from acting on it.
            触发角色 = null;
        }

        // 必须先停掉协程，再清空变量，防止协程在清空期间继续运行
        StopAllCoroutines();

        释放角色 = null;
        归属技能名 = null;
        归属技能引用 = null;
        // Cleared so the next pooled use initializes again through Start or 池化激活.
        _已初始化运行态 = false;

    }

    /// <summary>
    /// Cleanup always runs before the object is pooled or destroyed.
    /// </summary>
    public void 结束并回收()
    {
        执行结束清理();
        归还Buff(gameObject);
    }

    /// <summary>
    /// Covers destruction outside 结束并回收, such as 清理对象池. After an earlier cleanup the guard makes
    /// this a no-op.
    /// </summary>
    void OnDestroy()
    {
        执行结束清理();
    }
    private bool 是否停止行为Buff()
    {
        return 形式 == 生效形式.停止行为 || 类型 == buff类型.眩晕 || 类型 == buff类型.冻结;
    }

    private bool 存在其他停止行为Buff(character 角色)
    {
        if (角色 == null) return false;

        if (检测容器(角色.buff)) return true;
        if (检测容器(角色.debuff)) return true;

        return false;
    }

    private bool 检测容器(Transform 容器)
    {
        if (容器 == null) return false;

        for (int i = 0; i < 容器.childCount; i++)
        {
            var 子物体 = 容器.GetChild(i);
            if (子物体 == null) continue;
            if (子物体 == transform) continue; // 跳过自身

            var bf = 子物体.GetComponent<Buff>();
            if (bf != null && bf.是否停止行为Buff())
            {
                return true;
            }
        }

        return false;
    }

    // ================== 核心效果 ==================
    public virtual void 触发效果()
    {
        // Unity's bool conversion is false for a destroyed character as well as for null.
        if (触发角色)
        {
            character c = 触发角色;

            // ------------------------------------------------------------
            // 🔥【核心逻辑】BOSS 50% 血量防锁定
            // 如果触发者是 BOSS 且血量 <= 50%
            // 那么【眩晕 / 冻结 / 停止行为】这三种 Buff 无效
            // ------------------------------------------------------------
            if (!_已缓存怪物)
            {
                _缓存怪物组件 = 触发角色.GetComponent<Monster>();
                _已缓存怪物 = true;
            }

            // Integer halving: max HP 1001 gives a threshold of 500. Only BOSS-typed targets that
            // carry a Monster component are checked.
            if (_缓存怪物组件 != null && 触发角色.类型 == character.角色类型.BOSS && 触发角色.true_hp <= 触发角色.true_maxHP / 2)
            {
                if (形式 == 生效形式.停止行为 || 类型 == buff类型.冻结 || 类型 == buff类型.眩晕)
                {
                    // BOSS 50% 后免疫以上状态：直接回收此 buff
                    if (!_已执行结束清理) 结束并回收();
                    return;
                }
            }

            // A local copy, so the Pharaoh burn bonus is not added into the cached value on every
            // tick.
            float 词条伤害倍率 = _缓存词条伤害倍率;

            if (类型 == buff类型.燃烧)
            {
                法老套装 法老 = 获取法老套装();
                if (法老 != null)
                {
                    词条伤害倍率 += 法老.获取燃烧伤害加成();
                    法老.燃烧触发时(触发角色.transform.position);
                }
            }

            switch (形式)
            {
                case 生效形式.持续伤害:
                    {
                        if (释放角色 == null)
                        {
                            if (!_已执行结束清理) 结束并回收();
                            return;
                        }

                        long 攻击补正 = 0L;
                        switch (类型)
                        {
                            case buff类型.燃烧:
                                攻击补正 = character.安全四舍五入到Int(释放角色.true_火焰掌握); break;
                            case buff类型.中毒:
                                攻击补正 = character.安全四舍五入到Int(释放角色.true_毒掌握); break;
                            case buff类型.流血:
                                // Bleed adds 15% of the caster's own max HP on top of the attack
                                // average.
                                攻击补正 = character.安全四舍五入到Int(释放角色.true_maxHP * 0.15); break;
                        }
                        攻击补正 += 获取持续伤害攻击补正();

                        // Example: 单次伤害 100, correction 50, affix 0.2 → 150 × 1.2 = 180 before
                        // defense.
                        long 最终伤害 = character.安全四舍五入到Long((单次伤害 + 攻击补正) * (1f + 词条伤害倍率));

                        long 实际伤害;
                        if (类型 == buff类型.燃烧 && 东方神话效果辅助.燃烧是否真实伤害(释放角色))
                        {
                            实际伤害 = 最终伤害;
                        }
                        else
                        {
                            // 持续伤害 Buff 走防御公式，
                            // 跳过攻击者最终增伤（Buff 自带增伤）
                            实际伤害 = character.计算防御后伤害跳过攻击者最终增伤(
                                触发角色, 最终伤害, 释放角色,
                                防御k: 150f, 最低伤害比例: -1f,
                                伤害来源为远程攻击: false);
                        }

                        // Zero or negative damage after defense skips the caps, stats, HP change
                        // and floating text.
                        if (实际伤害 <= 0)
                        {
                            break;
                        }
                        // The boss cap applies before the player-layer reduction, and the recorded
                        // set damage is the reduced value.
                        实际伤害 = 限制Boss持续伤害单跳(触发角色, 实际伤害);
                        实际伤害 = 玩家层Buff伤害减免(触发角色, 实际伤害);
                        记录欺诈者持续伤害(实际伤害);

                        character 统计来源角色 = 释放角色;
                        string 统计技能名 = !string.IsNullOrEmpty(归属技能名)
                            ? 归属技能名
                            : (归属技能引用 != null ? 归属技能引用.技能名 : 类型.ToString());
                        SkillBase 伤害来源技能 = 归属技能引用;

                        // 宠物/幻化体DOT伤害统计：归到主人及技能，便于伤害统计显示
                        if (释放角色.类型 == character.角色类型.宠物)
                        {
                            if (释放角色.宠物主人 != null)
                            {
                                统计来源角色 = 释放角色.宠物主人;
                            }
                            else if (释放角色 is Monster 宠物怪物 && 宠物怪物.主人 != null)
                            {
                                统计来源角色 = 宠物怪物.主人;
                            }

                            if (伤害来源技能 == null && 释放角色.召唤技能引用 != null)
                            {
                                伤害来源技能 = 释放角色.召唤技能引用;
                                if (string.IsNullOrEmpty(归属技能名))
                                    统计技能名 = 释放角色.召唤技能引用.技能名;
                            }
                            else if (string.IsNullOrEmpty(归属技能名) && (释放角色 is Monster 兜底怪物) && !string.IsNullOrEmpty(兜底怪物.召唤技能名))
                            {
                                统计技能名 = 兜底怪物.召唤技能名;
                            }
                        }

                        伤害统计工具.记录伤害(
                            统计来源角色, 触发角色, 实际伤害,
                            统计技能名,//技能名
                            false,          //是否暴击
                            伤害来源技能,           //来源技能
                            0,             //归属玩家角色ID
                            null,         //归属玩家名称
                            character.职业.刺客,       //归属玩家职业
                            "Buff:" + 类型.ToString(),//诊断来源标签
                            false            //保留原始技能归属
                            );
                        剑宗伤害追踪器.记录Buff伤害(
                            统计来源角色,
                            触发角色,
                            统计技能名,
                            "Buff:" + 类型.ToString(),
                            最终伤害,
                            实际伤害);

                        // 应用伤害（允许致死）
                        long 新血量 = 触发角色.true_hp - 实际伤害;
                        // HP is clamped at 0 so the death check below sees a non-negative value.
                        触发角色.true_hp = 新血量 <= 0 ? 0 : 新血量;

                        // 显示飞行字
                        switch (类型)
                        {
                            case buff类型.燃烧:
                                GamePlay.Instance.发射飞字(触发角色.transform.position, 伤害数字.伤害类型.红色, 实际伤害.ToString());

                                break;
                            case buff类型.中毒:
                                GamePlay.Instance.发射飞字(触发角色.transform.position, 伤害数字.伤害类型.绿色, 实际伤害.ToString());
                                break;
                            case buff类型.流血:
                                GamePlay.Instance.发射飞字(触发角色.transform.position, 伤害数字.伤害类型.红色, 实际伤害.ToString());
                                break;
                        }

                        // 死亡判定：使用 character 自带的 开始死亡()
                        if (触发角色.true_hp <= 0)
                        {
                            // The killer is the stats source, so a pet's owner gets the kill.
                            触发角色.凶手 = 统计来源角色;
                            触发角色.开始死亡();

                        }
                        else
                        {

                            触发角色.开始受伤();
                        }
                        break;
                    }

                case 生效形式.停止行为:
                    // Reapplied on every trigger. Cleanup lifts it only when no other stop-type
                    // buff remains.
                    触发角色.允许行为 = false;

                    if (触发角色._prefabs != null)
                    {
                        触发角色._prefabs.PlayAnimation(PlayerState.IDLE, 0);
                    }
                    break;

                case 生效形式.减速:
                    {
                        // A negative custom multiplier means the standard half speed.
                        float 速度倍率 = 自定义速度倍率 >= 0f ? 自定义速度倍率 : 0.5f;

                        // 冰墙减速：冰霜掌温词条额外增加减速幅度
                        if (来自冰墙 && 释放角色 != null)
                        {
                            float 额外减速 = TalentEffectHelper.获取冰墙减速加成(释放角色);
                            if (额外减速 > 0f)
                            {
                                // Keeps the multiplier in 0.1–1. For example, 0.5 − 0.3 gives 0.2.
                                速度倍率 = Mathf.Clamp(速度倍率 - 额外减速, 0.1f, 1f);
                            }
                        }

                        // Taking the base from 速度记录 when it is above 0.05 keeps repeated ticks
                        // from compounding. Example: 4 × 0.5 = 2. The result never falls below
                        // 0.05.
                        触发角色.true_移动速度 = Mathf.Max(0.05f, (触发角色.速度记录 > 0.05f ? 触发角色.速度记录 : Mathf.Max(触发角色.true_移动速度, 触发角色.移动速度)) * 速度倍率);
                    }
                    break;
            }
        }
    }
}
