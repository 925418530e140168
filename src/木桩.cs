/*
 * Turns a Monster into a fixed training dummy: it never moves, never acts, cannot die and refills
 * its HP, while it records every hit reported through 记录伤害. Each hit is added to a running total,
 * a five-second bucket, per-skill-name tables and per-character tables. The per-character tables
 * are keyed by the character the hit is credited to: summons are credited to their player owner,
 * and live player-layer copies are matched by ID or by name. The query methods apply the same
 * normalization and sum every key that 是否同一统计角色 matches. Start calls 开始统计, which clears all
 * tables, and Update advances the timers while 正在统计 is set.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class 木桩 : Monster
{
    // 伤害统计
    public long 累计受到伤害 = 0;
    /// <summary>
    /// Grows only while 正在统计 is true; 获取DPS divides the running total by it.
    /// </summary>
    public float 战斗时间 = 0f;
    public bool 正在统计 = false;
    
    [Header("木桩设置")]
    public bool 无敌模式 = true; // 木桩是否无敌
    [Header("诊断日志")]
    public bool 启用剑宗伤害来源诊断 = false;
    /// <summary>
    /// Update clamps the interval again with Mathf.Max(1f, ...), so values below one second act as
    /// one second.
    /// </summary>
    [Min(1f)] public float 剑宗诊断日志间隔 = 5f;
    [Range(3, 12)] public int 剑宗诊断Top数量 = 6;
    
    // 伤害详细统计
    public Dictionary<string, long> 技能伤害记录 = new Dictionary<string, long>();
    public Dictionary<string, int> 技能命中次数 = new Dictionary<string, int>();
    /// <summary>
    /// Keys are the characters returned by 归一化统计角色, not necessarily the raw attacker, so one player
    /// can appear under several instance keys.
    /// </summary>
    private Dictionary<character, long> 角色伤害记录 = new Dictionary<character, long>();
    private Dictionary<character, Dictionary<string, long>> 角色技能伤害 = new Dictionary<character, Dictionary<string, long>>();
    private Dictionary<character, Dictionary<string, int>> 角色技能命中 = new Dictionary<character, Dictionary<string, int>>();
    /// <summary>
    /// Filled only when 记录伤害 receives a non-null 父技能引用, keyed by that skill instance.
    /// </summary>
    private Dictionary<character, Dictionary<SkillBase, long>> 角色技能引用伤害 = new Dictionary<character, Dictionary<SkillBase, long>>();
    private Dictionary<character, Dictionary<SkillBase, int>> 角色技能引用命中 = new Dictionary<character, Dictionary<SkillBase, int>>();
    /// <summary>
    /// One entry per completed five-second window; the window in progress is held in 当前五秒伤害 and is
    /// not listed.
    /// </summary>
    public List<long> 每五秒伤害记录 = new List<long>();
    
    // 统计面板
    public 伤害统计面板 统计面板;
    private long 当前五秒伤害 = 0;
    private float 五秒计时器 = 0f;
    private float 剑宗诊断计时器 = 0f;
    /// <summary>
    /// Keyed by 角色ID when positive, otherwise by instance ID; a periodic log is skipped when the
    /// stored total equals the current one.
    /// </summary>
    private readonly Dictionary<int, long> 剑宗诊断上次总伤害 = new Dictionary<int, long>();
    private readonly HashSet<int> 剑宗诊断已提示无伤害 = new HashSet<int>();
    private bool 剑宗诊断已提示未找到剑宗 = false;

    // 单例（方便其他脚本访问）
    public static 木桩 Instance { get; private set; }
    /// <summary>
    /// Captured in Start and enforced every LateUpdate.
    /// </summary>
    private Vector3 初始局部位置;
    private Quaternion 初始局部旋转;
    private Coroutine _受伤效果协程;
    private static bool 开启归属诊断;
    private SpriteRenderer[] 缓存精灵;
    /// <summary>
    /// Starts far in the past so the first hit always flashes.
    /// </summary>
    private float _下次允许受击闪烁时间 = -999f;
    /// <summary>
    /// Positive instance IDs mark characters already logged on their first hit; negated IDs mark
    /// characters already logged for a zero-damage query.
    /// </summary>
    private HashSet<int> _已诊断角色 = new HashSet<int>();

    /// <summary>
    /// 饱和求和，避免 long 静默回绕并把现场搞成负数。
    /// </summary>
    private static long 饱和相加(long current, long delta)
    {
        // Non-positive deltas are ignored, so a negative value never lowers a total.
        if (delta <= 0)
        {
            return current;
        }

        // Example: current = long.MaxValue - 5 and delta = 10 give remaining 5; 10 is not below 5,
        // so the result clamps to long.MaxValue instead of wrapping negative.
        long remaining = long.MaxValue - current;
        return delta < remaining ? current + delta : long.MaxValue;
    }

    private static int 饱和相加(int current, int delta)
    {
        if (delta <= 0)
        {
            return current;
        }

        // Same clamping for hit counts: int.MaxValue - 1 plus 1 yields int.MaxValue.
        int remaining = int.MaxValue - current;
        return delta < remaining ? current + delta : int.MaxValue;
    }

    private void Awake()
    {
        // The most recently awakened dummy owns the static reference; OnDestroy clears it only if
        // it still points here.
        Instance = this;
        强制恢复木桩身份();
    }

    public override void OnEnable()
    {
        // Identity is forced both before and after the base call, so any team, type or boss flags
        // the base class assigns are overwritten.
        强制恢复木桩身份();
        base.OnEnable();
        强制恢复木桩身份();
    }

    public override void Start()
    {
        强制恢复木桩身份();
        base.Start();
        强制恢复木桩身份();
        rb = GetComponent<Rigidbody2D>();
        设置 = 层级.Instance.设置UI.GetComponent<设置UI>();
        目标层 = 层级.Instance.玩家层;

        // 设置木桩属性
        Cname = I2.Loc.LocalizationManager.GetTranslation("木桩_演习场");
        if (string.IsNullOrEmpty(Cname))
        {
            Cname = "Training Dummy";
        }
        // HP is set very high, and Update refills it whenever it drops below half, so normal
        // damage cannot bring it to zero.
        true_maxHP = 999999999;
        true_hp = true_maxHP;
        maxhp = true_maxHP;
        hp = true_hp;

        // 木桩用于演习战斗表现，但禁用AI行为与技能执行。
        普攻 = null;
        战技 = null;
        终结技 = null;
        允许行为 = false;
        // The baseline pose is recorded after base.Start, and LateUpdate snaps back to it.
        初始局部位置 = transform.localPosition;
        初始局部旋转 = transform.localRotation;

        // 开始统计
        开始统计();
    }

    /// <summary>
    /// Runs from Awake, OnEnable and Start so the dummy stays an idle ordinary monster and is never
    /// flagged as a challenge or legendary boss.
    /// </summary>
    private void 强制恢复木桩身份()
    {
        角色队伍 = 队伍.怪物;
        类型 = 角色类型.怪物;
        状态 = 角色状态.闲置;
        是挑战BOSS = false;
        是传奇BOSS = false;
        传奇难度 = 0;
        传奇极境模式 = false;
        传奇极境档位 = 0;
    }

    public override void Update()
    {
        // 更新统计时间和每五秒伤害
        if (正在统计)
        {
            战斗时间 += Time.deltaTime;
            五秒计时器 += Time.deltaTime;
            剑宗诊断计时器 += Time.deltaTime;
            
            // 每五秒记录一次
            if (五秒计时器 >= 5f)
            {
                // The window closes on the first frame where the timer reaches 5 s. Resetting to 0
                // discards the overshoot, so each window runs slightly longer than 5 s.
                每五秒伤害记录.Add(当前五秒伤害);
                当前五秒伤害 = 0;
                五秒计时器 = 0f;
                if (统计面板 != null)
                {
                    统计面板.刷新每五秒伤害();
                }
            }

            // The diagnostic timer keeps running even when diagnostics are off, but it is reset
            // only when a log fires.
            if (启用剑宗伤害来源诊断 && 剑宗诊断计时器 >= Mathf.Max(1f, 剑宗诊断日志间隔))
            {
                剑宗诊断计时器 = 0f;
                输出剑宗伤害来源诊断(false);
            }
        }

        // 木桩无敌：血量低于一半时立即恢复
        if (true_hp < true_maxHP / 2)
        {
            // The displayed hp is refilled together with true_hp so the health bar matches.
            true_hp = true_maxHP;
            hp = maxhp;
        }
    }
    
    public override void FixedUpdate()
    {
        if (rb != null)
        {
            // Zeroing velocity every physics step cancels any knockback impulse.
            rb.linearVelocity = Vector2.zero;
        }
    }

    private void LateUpdate()
    {
        // Any drift beyond a squared distance of 0.000001 first kills DOTween tweens on the
        // transform, so a running tween cannot move the dummy again next frame.
        if ((transform.localPosition - 初始局部位置).sqrMagnitude > 0.000001f)
        {
            transform.DOKill();
            transform.localPosition = 初始局部位置;
        }
        if (transform.localRotation != 初始局部旋转)
        {
            transform.localRotation = 初始局部旋转;
        }
    }

    /// <summary>
    /// Both immunities are declared through base overrides, so forced movement and instant-kill or
    /// execution effects skip the dummy.
    /// </summary>
    public override bool 免疫强制位移 => true;
    public override bool 免疫秒杀与处决 => true;

    /// <summary>
    /// 记录伤害（技能系统会调用）
    /// </summary>
    public void 记录伤害(long 伤害值, string 技能名, bool 是暴击 = false, character 攻击者 = null, SkillBase 父技能引用 = null)
    {
        // Hits that arrive while statistics are stopped, for example after OnDestroy, are dropped
        // entirely.
        if (!正在统计) return;

        // The global and per-skill totals count every hit, but the per-character tables count only
        // hits whose attacker resolves to a non-null character.
        character 统计角色 = 归一化统计角色(攻击者);
        if (开启归属诊断 && 统计角色 != null)
        {
            int id = 统计角色.GetInstanceID();
            if (!_已诊断角色.Contains(id))
            {
                _已诊断角色.Add(id);
                Debug.Log($"[木桩归属诊断] 首次记录伤害→角色={统计角色.Cname} ID={统计角色.角色ID} InstID={id} 队伍={统计角色.角色队伍} 技能={技能名} 原攻击者={(攻击者!=null ? $"{攻击者.Cname}(Inst={攻击者.GetInstanceID()})" : "null")}");
            }
        }
        if (开启归属诊断 && 统计角色 == null && 攻击者 != null)
        {
            Debug.LogWarning($"[木桩归属诊断] 归一化后为null! 原攻击者={攻击者.Cname} ID={攻击者.角色ID} InstID={攻击者.GetInstanceID()} 队伍={攻击者.角色队伍}");
        }

        // 总伤害
        累计受到伤害 = 饱和相加(累计受到伤害, 伤害值);
        当前五秒伤害 = 饱和相加(当前五秒伤害, 伤害值);

        // 技能统计
        if (string.IsNullOrEmpty(技能名)) 技能名 = "???";

        // Missing or empty skill names were pooled under "???" just above, so every hit lands in
        // some skill bucket.
        if (技能伤害记录.ContainsKey(技能名))
        {
            技能伤害记录[技能名] = 饱和相加(技能伤害记录[技能名], 伤害值);
            技能命中次数[技能名] = 饱和相加(技能命中次数[技能名], 1);
        }
        else
        {
            技能伤害记录[技能名] = 伤害值;
            技能命中次数[技能名] = 1;
        }

        // 角色统计
        if (统计角色 != null)
        {
            // Nested tables are created lazily; a character that never hits has no entry, which
            // the query methods report as 0 or null.
            if (!角色伤害记录.ContainsKey(统计角色)) 角色伤害记录[统计角色] = 0;
            角色伤害记录[统计角色] = 饱和相加(角色伤害记录[统计角色], 伤害值);

            if (!角色技能伤害.ContainsKey(统计角色)) 角色技能伤害[统计角色] = new Dictionary<string, long>();
            if (!角色技能伤害[统计角色].ContainsKey(技能名)) 角色技能伤害[统计角色][技能名] = 0;
            角色技能伤害[统计角色][技能名] = 饱和相加(角色技能伤害[统计角色][技能名], 伤害值);

            if (!角色技能命中.ContainsKey(统计角色)) 角色技能命中[统计角色] = new Dictionary<string, int>();
            if (!角色技能命中[统计角色].ContainsKey(技能名)) 角色技能命中[统计角色][技能名] = 0;
            角色技能命中[统计角色][技能名] = 饱和相加(角色技能命中[统计角色][技能名], 1);

            // Skill-instance tables are updated only when a parent skill reference is supplied, so
            // their sums can be lower than the name-based ones.
            if (父技能引用 != null)
            {
                if (!角色技能引用伤害.ContainsKey(统计角色)) 角色技能引用伤害[统计角色] = new Dictionary<SkillBase, long>();
                if (!角色技能引用伤害[统计角色].ContainsKey(父技能引用)) 角色技能引用伤害[统计角色][父技能引用] = 0;
                角色技能引用伤害[统计角色][父技能引用] = 饱和相加(角色技能引用伤害[统计角色][父技能引用], 伤害值);

                if (!角色技能引用命中.ContainsKey(统计角色)) 角色技能引用命中[统计角色] = new Dictionary<SkillBase, int>();
                if (!角色技能引用命中[统计角色].ContainsKey(父技能引用)) 角色技能引用命中[统计角色][父技能引用] = 0;
                角色技能引用命中[统计角色][父技能引用] = 饱和相加(角色技能引用命中[统计角色][父技能引用], 1);
            }
        }
    }

    /// <summary>
    /// Maps an attacker to the character whose statistics should be credited; the query methods use
    /// it as well, so reads and writes resolve the same way.
    /// </summary>
    private character 归一化统计角色(character 原角色)
    {
        if (原角色 == null)
        {
            return null;
        }

        // Attackers not tied to the player team are returned unchanged.
        if (!需要归一化到玩家层(原角色))
        {
            return 原角色; // 敌人等，保留原实例
        }

        character 归属角色 = 原角色;

        // 召唤物：伤害记录到主人名下
        if (归属角色.角色队伍 != 队伍.玩家)
        {
            // Owner lookup tries the pet owner, then the Monster owner, then the summoning skill's
            // caster, and takes the first one on the player team.
            if (归属角色.宠物主人 != null && 归属角色.宠物主人.角色队伍 == 队伍.玩家)
            {
                归属角色 = 归属角色.宠物主人;
            }
            else if (归属角色 is Monster 怪物 && 怪物.主人 != null && 怪物.主人.角色队伍 == 队伍.玩家)
            {
                归属角色 = 怪物.主人;
            }
            else if (归属角色.召唤技能引用 != null && 归属角色.召唤技能引用.释放者 != null && 归属角色.召唤技能引用.释放者.角色队伍 == 队伍.玩家)
            {
                归属角色 = 归属角色.召唤技能引用.释放者;
            }
        }

        Transform 玩家层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
        // Without a populated player layer, the owner found so far is the answer.
        if (玩家层 == null || 玩家层.childCount <= 0)
        {
            return 归属角色;
        }

        character 同名同职业玩家 = null;
        character 同名玩家 = null;
        // A reference match or a positive-ID match returns immediately. Otherwise the first
        // candidate with the same name and class, and the first with the same name, are
        // remembered. For example, a summon whose owner is a stale copy named X resolves to the
        // live child named X of the same class.
        for (int i = 0; i < 玩家层.childCount; i++)
        {
            character 候选角色 = 玩家层.GetChild(i).GetComponent<character>();
            if (候选角色 == null)
            {
                continue;
            }

            if (候选角色 == 归属角色)
            {
                return 候选角色;
            }

            if (归属角色.角色ID > 0 && 候选角色.角色ID == 归属角色.角色ID)
            {
                return 候选角色;
            }

            if (同名同职业玩家 == null &&
                !string.IsNullOrEmpty(归属角色.Cname) &&
                候选角色.Cname == 归属角色.Cname &&
                候选角色.角色职业 == 归属角色.角色职业)
            {
                同名同职业玩家 = 候选角色;
            }

            if (同名玩家 == null &&
                !string.IsNullOrEmpty(归属角色.Cname) &&
                候选角色.Cname == 归属角色.Cname)
            {
                同名玩家 = 候选角色;
            }
        }

        // Preference falls from name plus class, to name alone, to the unmatched owner itself.
        return 同名同职业玩家 ?? 同名玩家 ?? 归属角色;
    }

    private bool 需要归一化到玩家层(character 角色)
    {
        if (角色 == null)
        {
            return false;
        }

        // 玩家本体
        if (角色.角色队伍 == 队伍.玩家)
        {
            return true;
        }

        // 玩家的宠物
        if (角色.宠物主人 != null && 角色.宠物主人.角色队伍 == 队伍.玩家)
        {
            return true;
        }

        // 玩家召唤的怪物
        if (角色 is Monster 怪物 && 怪物.主人 != null && 怪物.主人.角色队伍 == 队伍.玩家)
        {
            return true;
        }

        // 玩家召唤物
        if (角色.召唤技能引用 != null && 角色.召唤技能引用.释放者 != null && 角色.召唤技能引用.释放者.角色队伍 == 队伍.玩家)
        {
            return true;
        }

        return false;
    }

    private bool 是否同一统计角色(character 甲, character 乙)
    {
        if (甲 == null || 乙 == null)
        {
            return false;
        }

        if (甲 == 乙)
        {
            return true;
        }

        // 优先使用持久ID，避免场景重载后的临时实例导致统计查询失配
        if (甲.角色ID > 0 && 乙.角色ID > 0)
        {
            // When both IDs are positive they decide on their own, so two characters with equal
            // names but different IDs never merge.
            return 甲.角色ID == 乙.角色ID;
        }

        // The fallback requires both names to be non-empty and the classes to be equal.
        return !string.IsNullOrEmpty(甲.Cname) &&
               !string.IsNullOrEmpty(乙.Cname) &&
               甲.Cname == 乙.Cname &&
               甲.角色职业 == 乙.角色职业;
    }

    /// <summary>
    /// 开始统计
    /// </summary>
    public void 开始统计()
    {
        // Resets every counter and table, including the shared runtime statistics in 伤害统计工具 and
        // each player's 伤害统计 field, then refreshes the panel; 清空统计 calls this directly.
        正在统计 = true;
        战斗时间 = 0f;
        累计受到伤害 = 0;
        当前五秒伤害 = 0;
        五秒计时器 = 0f;
        剑宗诊断计时器 = 0f;

        技能伤害记录.Clear();
        技能命中次数.Clear();
        每五秒伤害记录.Clear();
        角色伤害记录.Clear();
        角色技能伤害.Clear();
        角色技能命中.Clear();
        角色技能引用伤害.Clear();
        角色技能引用命中.Clear();
        伤害统计工具.清空运行时统计();

        _已诊断角色.Clear();
        剑宗诊断上次总伤害.Clear();
        剑宗诊断已提示无伤害.Clear();
        剑宗诊断已提示未找到剑宗 = false;

        if (层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            foreach (Transform 玩家 in 层级.Instance.玩家层)
            {
                character 角色 = 玩家.GetComponent<character>();
                if (角色 != null) 角色.伤害统计 = 0;
            }
        }

        if (统计面板 != null)
        {
            统计面板.刷新伤害统计();
        }
    }

    /// <summary>
    /// 重置统计（供外部调用）
    /// </summary>
    public void 清空统计()
    {
        开始统计();
    }

    [ContextMenu("输出剑宗伤害来源诊断")]
    public void 手动输出剑宗伤害来源诊断()
    {
        输出剑宗伤害来源诊断(true);
    }

    /// <summary>
    /// 获取统计数据（当前DPS）
    /// </summary>
    public long 获取DPS()
    {
        if (战斗时间 <= 0) return 0;
        // Example: 1,200,000 damage over 4 s gives 300000; the cast truncates the float quotient
        // toward zero.
        return (long)(累计受到伤害 / 战斗时间);
    }

    /// <summary>
    /// For each 剑宗 character in the player layer, logs the summary from 伤害统计工具 when its runtime
    /// total is positive and differs from the last logged total; 强制输出 bypasses the unchanged check.
    /// </summary>
    private void 输出剑宗伤害来源诊断(bool 强制输出)
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return;
        }

        bool 找到剑宗 = false;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character 角色 = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
            if (角色 == null || 角色.角色职业 != character.职业.剑宗)
            {
                continue;
            }

            找到剑宗 = true;
            long 当前总伤害 = 伤害统计工具.获取运行时角色总伤害(角色);
            // 角色ID is preferred so the entry survives instance changes; otherwise the instance ID
            // is used.
            int 身份ID = 角色.角色ID > 0 ? 角色.角色ID : 角色.GetInstanceID();
            if (当前总伤害 <= 0)
            {
                if (强制输出 || !剑宗诊断已提示无伤害.Contains(身份ID))
                {
                    剑宗诊断已提示无伤害.Add(身份ID);
                }
                continue;
            }

            剑宗诊断已提示无伤害.Remove(身份ID);
            if (!强制输出 &&
                剑宗诊断上次总伤害.TryGetValue(身份ID, out long 历史总伤害) &&
                历史总伤害 == 当前总伤害)
            {
                continue;
            }

            剑宗诊断上次总伤害[身份ID] = 当前总伤害;
            string 摘要 = 伤害统计工具.构建角色伤害来源诊断摘要(角色, 战斗时间, 剑宗诊断Top数量);
            if (!string.IsNullOrEmpty(摘要))
            {
                Debug.Log(摘要);
            }
        }

        if (!找到剑宗)
        {
            if (强制输出 || !剑宗诊断已提示未找到剑宗)
            {
                剑宗诊断已提示未找到剑宗 = true;
            }
        }
        else
        {
            剑宗诊断已提示未找到剑宗 = false;
        }
    }

    /// <summary>
    /// 获取技能伤害占比
    /// </summary>
    public float 获取技能伤害占比(string 技能名)
    {
        // Returns a percentage: 250 out of a 1000 total yields 25. An unknown skill or a zero
        // total gives 0.
        if (累计受到伤害 <= 0 || !技能伤害记录.ContainsKey(技能名)) return 0;
        return (float)技能伤害记录[技能名] / 累计受到伤害 * 100f;
    }

    /// <summary>
    /// 获取角色总伤害
    /// </summary>
    public long 获取角色伤害(character 角色)
    {
        if (角色 == null) return 0;
        // Every stored key that matches the normalized character is summed, so stale and live
        // instances of one player combine into one figure.
        character 统计角色 = 归一化统计角色(角色);
        long 总和 = 0;
        int 空键数 = 0;
        foreach (var 项 in 角色伤害记录)
        {
            // Null keys are destroyed Unity objects; they are counted for the diagnostic and
            // skipped.
            if (项.Key == null) { 空键数++; continue; }
            if (是否同一统计角色(项.Key, 统计角色))
            {
                总和 = 饱和相加(总和, 项.Value);
            }
        }
        if (开启归属诊断 && 总和 == 0 && 战斗时间 > 3f && 角色 != null)
        {
            int id = 角色.GetInstanceID();
            // The negated instance ID keeps this once-per-character warning separate from the
            // first-hit log in the same set.
            if (!_已诊断角色.Contains(-id))
            {
                _已诊断角色.Add(-id);
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"[木桩归属诊断] 角色={角色.Cname} ID={角色.角色ID} InstID={id} 查询伤害=0! 字典共{角色伤害记录.Count}条 nullKey={空键数}");
                sb.AppendLine($"  目标角色={统计角色?.Cname ?? "null"} 目标InstID={统计角色?.GetInstanceID() ?? 0}");
                foreach (var 项 in 角色伤害记录)
                {
                    bool 已销毁 = 项.Key == null;
                    string 名=已销毁?"(null/destroyed)":项.Key.Cname;
                    int 身份ID=已销毁?0:项.Key.角色ID;
                    int 实例ID=已销毁?0:项.Key.GetInstanceID();
                    sb.AppendLine($"  Key: {名} ID={身份ID} InstID={实例ID} 伤害={项.Value}");
                }
                Debug.LogWarning(sb.ToString());
            }
        }
        return 总和;
    }

    public Dictionary<string, long> 获取角色技能伤害(character 角色)
    {
        if (角色 == null) return null;
        character 统计角色 = 归一化统计角色(角色);

        // Stays null when no key matches, so callers get null rather than an empty dictionary.
        Dictionary<string, long> 聚合 = null;
        foreach (var 项 in 角色技能伤害)
        {
            if (项.Key == null || 项.Value == null || !是否同一统计角色(项.Key, 统计角色)) continue;
            if (聚合 == null) 聚合 = new Dictionary<string, long>();

            foreach (var 技能项 in 项.Value)
            {
                if (聚合.ContainsKey(技能项.Key))
                {
                    // Merging here uses plain addition, unlike the saturating sums used when
                    // recording.
                    聚合[技能项.Key] += 技能项.Value;
                }
                else
                {
                    聚合[技能项.Key] = 技能项.Value;
                }
            }
        }

        return 聚合;
    }

    public int 获取角色技能命中(character 角色, string 技能名)
    {
        if (角色 == null || string.IsNullOrEmpty(技能名)) return 0;
        character 统计角色 = 归一化统计角色(角色);

        int 总和 = 0;
        foreach (var 项 in 角色技能命中)
        {
            if (项.Key == null || 项.Value == null || !是否同一统计角色(项.Key, 统计角色)) continue;
            if (项.Value.TryGetValue(技能名, out int 值))
            {
                总和 += 值;
            }
        }

        return 总和;
    }

    public Dictionary<SkillBase, long> 获取角色技能引用伤害(character 角色)
    {
        if (角色 == null) return null;
        character 统计角色 = 归一化统计角色(角色);

        Dictionary<SkillBase, long> 聚合 = null;
        foreach (var 项 in 角色技能引用伤害)
        {
            if (项.Key == null || 项.Value == null || !是否同一统计角色(项.Key, 统计角色)) continue;
            if (聚合 == null) 聚合 = new Dictionary<SkillBase, long>();

            foreach (var 技能项 in 项.Value)
            {
                // Destroyed skill instances are skipped.
                if (技能项.Key == null) continue;
                if (聚合.ContainsKey(技能项.Key))
                {
                    聚合[技能项.Key] += 技能项.Value;
                }
                else
                {
                    聚合[技能项.Key] = 技能项.Value;
                }
            }
        }

        return 聚合;
    }

    public int 获取角色技能引用命中(character 角色, SkillBase 技能引用)
    {
        if (角色 == null || 技能引用 == null) return 0;
        character 统计角色 = 归一化统计角色(角色);

        int 总和 = 0;
        foreach (var 项 in 角色技能引用命中)
        {
            if (项.Key == null || 项.Value == null || !是否同一统计角色(项.Key, 统计角色)) continue;
            if (项.Value.TryGetValue(技能引用, out int 值))
            {
                总和 += 值;
            }
        }

        return 总和;
    }

    public override void 开始死亡()
    {
        // Death is replaced by a full heal, so the base death flow never runs.
        true_hp = true_maxHP;
        hp = maxhp;
    }

    /// <summary>
    /// 覆盖受伤效果 - 防止 character.开始受伤()→受伤(2) 覆盖木桩自定义颜色
    /// </summary>
    public override void 开始受伤()
    {
        // Flashes are throttled to one per 0.08 s. A restarted coroutine replaces the running one,
        // and the newest run restores the materials.
        if (Time.time < _下次允许受击闪烁时间)
        {
            return;
        }
        _下次允许受击闪烁时间 = Time.time + 0.08f;
        if (_受伤效果协程 != null) { StopCoroutine(_受伤效果协程); }
        _受伤效果协程 = StartCoroutine(受伤效果());
    }

    // 木桩受伤效果：统一走共享材质，避免断开派生材质后无法复走受击流程
    private System.Collections.IEnumerator 受伤效果()
    {
        // Renderers are cached on the first hit; children added later are not picked up.
        if (缓存精灵 == null)
        {
            缓存精灵 = GetComponentsInChildren<SpriteRenderer>();
        }

        // 用共享受击材质
        Material 受击材质 = GamePlay.Instance.受击材质;
        // The game-wide hit material is assigned through sharedMaterial for 0.1 s, then the shared
        // normal material is assigned back.
        foreach (SpriteRenderer 精灵 in 缓存精灵)
        {
            if (精灵 != null) 精灵.sharedMaterial = 受击材质;
        }
        yield return new WaitForSeconds(0.1f);

        // 恢复共享普通材质
        Material 普通材质 = GamePlay.Instance.普通材质;
        foreach (SpriteRenderer 精灵 in 缓存精灵)
        {
            if (精灵 != null) 精灵.sharedMaterial = 普通材质;
        }
        _受伤效果协程=null;
    }

    public override void OnDestroy()
    {
        // Stopping statistics first turns any late 记录伤害 call into a no-op.
        正在统计 = false;
        _受伤效果协程 = null;
        if (Instance == this)
        {
            Instance = null;
        }
        base.OnDestroy();
    }
}
