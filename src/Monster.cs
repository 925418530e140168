/*
 * Drives enemies, bosses and player summons built on character. It derives a level from the
 * current scene, difficulty and layer, or from the adventure level for challenge bosses. It turns
 * that level into HP, MP, damage and defence through a chain of scene, boss and challenge
 * multipliers, then copies the results into the true_ fields. Player summons inherit and boost
 * their master's stats in 应用宠物 and then join a static registry; summons weigh 4 if elite and 1
 * otherwise, and when the weighted total passes the talent-derived cap, members of the most
 * crowded groups are recycled. Skills are cloned from cached templates under a 技能表 child, and
 * Update batches regen, summon lifetime and special behaviour into 0.2-second steps.
 */
using System;
using UnityEngine; // import Unity Engine 功能
using System.Collections.Generic; // import 系统 Collections Generic 功能
using System.Collections; // import 系统 Collections 功能
using UnityEngine.UI; // import Unity Engine UI 功能
using DG.Tweening;

/// <summary>
/// 怪物类 - 继承角色基类
/// </summary>
public class Monster : character // 定义 Monster 类型
{
    /// <summary>
    /// Weight an elite summon counts against the shared summon cap; every other summon, and any
    /// character that is not a Monster, weighs 1 (see 获取宠物占位数).
    /// </summary>
    private const int 精英宠物占位数 = 4; // 定义常量
    /// <summary>
    /// Substrings matched against a summon's Cname or summoning skill name; a hit in either string
    /// makes the summon elite.
    /// </summary>
    private static readonly string[] 精英宠物名称关键字 = { "凤凰", "熊猫", "大天使", "克苏鲁", "克总", "天灾军团", "亡灵奴仆" };
    /// <summary>
    /// Shared by all Monster instances. Each registered entry stores its own slot in 玩家召唤物注册索引, so
    /// removal can move the last entry into the hole instead of shifting the whole list.
    /// </summary>
    private static readonly List<Monster> 玩家召唤物注册表 = new List<Monster>(128);

    /// <summary>
    /// Snapshot taken by 缓存传奇挑战基础属性 and written back by 重置到传奇挑战基础属性. The flag lets a reset take the
    /// snapshot on demand when none exists yet.
    /// </summary>
    [System.NonSerialized]
    private bool 已缓存传奇挑战基础属性; // 定义 已缓存传奇挑战基础属性
    [System.NonSerialized]
    private long 传奇基础有效最大生命; // 定义 传奇基础有效最大生命
    [System.NonSerialized]
    private long 传奇基础法力; // 定义 传奇基础法力
    [System.NonSerialized]
    private long 传奇基础最大法力; // 定义 传奇基础最大法力
    [System.NonSerialized]
    private long 传奇基础最大物伤; // 定义 传奇基础最大物伤
    [System.NonSerialized]
    private long 传奇基础最小物伤; // 定义 传奇基础最小物伤
    [System.NonSerialized]
    private long 传奇基础最大魔伤; // 定义 传奇基础最大魔伤
    [System.NonSerialized]
    private long 传奇基础最小魔伤; // 定义 传奇基础最小魔伤
    [System.NonSerialized]
    private long 传奇基础防御; // 定义 传奇基础防御

    /// <summary>
    /// Cleared on enable and on initialisation so that Update's 尝试自动完成宠物注册 runs 应用宠物 again for a
    /// pooled summon. Set at the start of 应用宠物.
    /// </summary>
    [System.NonSerialized]
    private bool 已完成宠物注册; // 定义 已完成宠物注册
    /// <summary>
    /// -1 means not registered. Otherwise it is expected to equal this object's position in the
    /// registry, but 注销玩家召唤物 falls back to IndexOf when the value is stale.
    /// </summary>
    [System.NonSerialized]
    private int 玩家召唤物注册索引 = -1; // 定义 玩家召唤物注册索引
    [System.NonSerialized]
    private bool 已加入玩家召唤物注册表; // 定义 已加入玩家召唤物注册表
    /// <summary>
    /// Keeps TalentEffectHelper.应用召唤物天赋 from running more than once per initialisation, so repeated
    /// 应用宠物 calls do not stack talent effects. Reset in 初始化属性.
    /// </summary>
    [System.NonSerialized]
    private bool 已应用召唤物天赋; // 定义 已应用召唤物天赋
    /// <summary>
    /// When true, 应用宠物 skips both the beast damage bonus and the low-stat fallback that overwrites
    /// the pet's damage and defence with values taken from the master.
    /// </summary>
    [System.NonSerialized]
    public bool 跳过宠物基础兜底修正; // 定义 跳过宠物基础兜底修正
    /// <summary>
    /// Skill objects that were referenced before being cloned under 技能表. 实例化技能 instantiates fresh
    /// copies from them, so these template objects are not bound to a caster.
    /// </summary>
    [System.NonSerialized]
    private GameObject 普攻模板预制体; // 定义 普攻模板预制体
    [System.NonSerialized]
    private GameObject 战技模板预制体; // 定义 战技模板预制体
    [System.NonSerialized]
    private GameObject 终结技模板预制体; // 定义 终结技模板预制体
    [System.NonSerialized]
    private GameObject 被动技能模板预制体; // 定义 被动技能模板预制体

    [Header("属性")] // 执行语句
    public int 数量; //怪物数量 // 定义 数量
    public int 掉落经验; //击杀怪物获得的经验值 // 定义 掉落经验
    /// <summary>
    /// Outland level bonus added to level in 计算关卡等级 and kept for experience; forced to 0 for
    /// adventure challenge bosses.
    /// </summary>
    [System.NonSerialized]
    public int 外域经验加成; // 定义 外域经验加成
    public bool 是精英怪; // 定义 是精英怪
    public character 主人; // 定义 主人
    public bool 是挑战BOSS; // 定义 是挑战BOSS
    public int 奖励钻石; // 定义 奖励钻石
    public bool 是传奇BOSS; // 定义 是传奇BOSS
    public int 传奇难度; // 定义 传奇难度
    [System.NonSerialized]
    public bool 传奇极境模式; // 定义 传奇极境模式
    [System.NonSerialized]
    public int 传奇极境档位; // 定义 传奇极境档位

    /// <summary>
    /// Seconds left for a summon. Update subtracts 1 each time the summon timer passes one second
    /// and starts death once the value is below 0. 回收召唤物 cuts it to at most 0.1.
    /// </summary>
    public float 生存时间 = 20f; //召唤物生存时间 // 定义 生存时间
    public int 挑战序号 = 1;
    public string 召唤技能名 = ""; // 记录是哪个技能召唤的该宠物
    /// <summary>
    /// Accumulates batched time for legendary bosses. When it exceeds 下次特殊行为时间, Update resets it
    /// and calls 传奇BOSS特殊行为.
    /// </summary>
    public float 特殊行为计时器 = 0f;
    protected float 下次特殊行为时间 = 2f;

    /// <summary>
    /// Global switch. When false, 检测并销毁过时宠物, 强制限制玩家召唤物数量 and 尝试为新同类宠物腾出首个位置 all return without
    /// recycling anything.
    /// </summary>
    [System.NonSerialized]
    public static bool 启用召唤物数量清理 = true;

    #region 怪物等级和属性计算相关变量
    // 参数化成长配置
    private const int 后期起始等级 = 300;
    /// <summary>
    /// Late-game growth used in 根据等级计算属性 once the level exceeds 后期起始等级 for non-challenge monsters.
    /// Each stat is scaled by 1 + A·((level − 300) / 100)^B.
    /// </summary>
    private const float HP增长系数A = 1.5f;
    private const float HP增长指数B = 1.3f;
    private const float 伤害增长系数A = 1.0f;
    private const float 伤害增长指数B = 1.15f;
    private const float 防御增长系数A = 1.2f;
    private const float 防御增长指数B = 1.2f;
    /// <summary>
    /// Final multiplier on every damage stat near the end of 根据等级计算属性. After it, each damage value
    /// is floored at 1.
    /// </summary>
    private const float 怪物全局伤害系数 = 0.8f;
    /// <summary>
    /// Novice protection in 精灵之森. Layers below 10 use the strong factor 0.13 and layers 10–19 the
    /// weak factor 0.65, but only while the adventure level is also below 20.
    /// </summary>
    private const float 新手保护_强系数 = 0.13f;
    private const float 新手保护_弱系数 = 0.65f;
    private const int 新手保护_冒险上限 = 20;
    
    // 怪物初始等级表 - 每层每难度的起始等级
    private static readonly int[,] 怪物初始等级表 = {
        // 难度1   2   3    4    5    6
        {  1,  20, 40, 60,  90, 140}, // 精灵之森 (0)
        { 20,  45, 70, 100, 140, 200}, // 旧镇 (1)
        { 45,  75, 110, 145, 185, 250}, // 女妖花园 (2)
        {150,190, 230, 270, 310, 400}, // 黄昏庭院 (3)
        {200,240, 280, 320, 380, 480}, // 血族古堡 (4)
        {250,290, 330, 390, 450, 560}, // 北涯雪山 (5)
        {300,340, 400, 460, 520, 640}, // 荒蛮草原 (6)
        {350,410, 470, 530, 590, 720}, // 永夜暗泽 (7)
        {400,460, 520, 600, 680, 820}, // 闹鬼农场 (8)
        {450,510, 590, 670, 750, 920}, // 绿洲镇 (9)
        {500,580, 660, 740, 820,1020}, // 孢子祖地 (10)
        {550,630, 710, 810, 910,1120}, // 天神塔遗迹 (11)
        {600,680, 780, 880,1000,1250}  // 远古竞技场 (12)
    };

    private static readonly float[] 地图每层成长系数 = { 1f, 1f, 1.05f, 1.05f, 1.1f, 1.1f, 1.15f, 1.15f, 1.2f, 1.2f, 1.25f, 1.25f, 1.3f };

    // 后期加速等级配置
    private const int 怪物等级加速起始层 = 5000;
    private const float 怪物等级后期基础斜率 = 1f;
    private const float 地图成长递增系数 = 0.1f;
    private const float 难度成长递增系数 = 0.1f;

    // 冒险挑战数值上限
    private const long 冒险挑战单层血量上限 = 9223372036854774783L;
    /// <summary>
    /// Ceiling on the value returned by 计算冒险挑战最终有效血量.
    /// </summary>
    private const long 冒险挑战最终有效血量上限 = 500000000000L;
    /// <summary>
    /// 获取冒险挑战有效等级 clamps adventure levels to 1..this value before any challenge formula uses them,
    /// so anchor extrapolation stops growing here.
    /// </summary>
    public const int 冒险挑战数值封顶等级 = 20000;
    
    #endregion

    /// <summary>
    /// Counts seconds toward the next one-second lifetime tick for summons; reset by 重置宠物生存计时.
    /// </summary>
    private float 宠物计时器;
    /// <summary>
    /// Gathers frame time so the body of Update only runs once the total reaches 0.2 s. The total
    /// is then passed on as that step's delta.
    /// </summary>
    private float Monster更新计时器;
    private const float Monster更新间隔 = 0.2f;

    /// <summary>
    /// 重新定义为虚方法，以便派生类可以覆盖
    /// </summary>
    public override void 初始化属性()
    {
        // Cleared before base initialisation so a reinitialised summon goes through registration
        // and receives talent effects again the next time 应用宠物 runs.
        已完成宠物注册 = false;
        已应用召唤物天赋 = false;

        // 调用基类实现，保持基本属性初始化逻辑
        base.初始化属性();
    }

    /// <summary>
    /// 移除对Awake方法的重写，使用基类的Awake方法
    /// </summary>
    public override void Start()
    {
        base.Start();
    }

    public void 缓存传奇挑战基础属性()
    {
        // Each snapshot value is floored at 1. Max MP falls back to current MP when true_maxMP is
        // not positive, so a restore never writes a zero maximum.
        传奇基础有效最大生命 = Math.Max(1L, 获取有效最大生命());
        传奇基础法力 = Math.Max(1L, true_mp);
        传奇基础最大法力 = Math.Max(1L, true_maxMP > 0 ? true_maxMP : true_mp);
        传奇基础最大物伤 = Math.Max(1L, true_最大物理伤害);
        传奇基础最小物伤 = Math.Max(1L, true_最小物理伤害);
        传奇基础最大魔伤 = Math.Max(1L, true_最大魔法伤害);
        传奇基础最小魔伤 = Math.Max(1L, true_最小魔法伤害);
        传奇基础防御 = Math.Max(1L, true_防御);
        已缓存传奇挑战基础属性 = true;
    }

    public void 重置到传奇挑战基础属性()
    {
        // A reset without a snapshot first captures the current stats, so the first reset leaves
        // the values as they were.
        if (!已缓存传奇挑战基础属性)
        {
            缓存传奇挑战基础属性();
        }

        // HP is restored through 设置扩展有效最大生命 rather than by a field write. Defence is written to
        // both 防御 and true_防御, while the other stats only touch their true_ fields.
        设置扩展有效最大生命(Math.Max(1L, 传奇基础有效最大生命), true);
        true_mp = 传奇基础法力;
        true_maxMP = 传奇基础最大法力;
        true_最大物理伤害 = 传奇基础最大物伤;
        true_最小物理伤害 = 传奇基础最小物伤;
        true_最大魔法伤害 = 传奇基础最大魔伤;
        true_最小魔法伤害 = 传奇基础最小魔伤;
        true_防御 = 传奇基础防御;
        防御 = 传奇基础防御;
    }
    
    /// <summary>
    /// 限制角色位置在屏幕范围内
    /// </summary>
    /// <param name="目标位置">目标位置</param>
    /// <returns>调整后的位置</returns>
    protected Vector3 限制位置范围(Vector3 目标位置)
    {
        // 默认屏幕边界
        float 地面缩放 = 设置?.场景缩放 ?? 1.0f;
        // The horizontal bounds and the top bound scale with the scene scale; the bottom bound
        // does not. With scale 1 the area is x in [−7, 7] and y in [−3, 2.7].
        float 默认左边界 = -7f * 地面缩放; // 假设最小X为-7 // 记录默认左边界
        float 默认右边界 = 7f * 地面缩放;  // 假设最大X为7 // 记录默认右边界
        float 默认底部边界 = -3f; // 假设最小Y为-3 // 记录默认底部边界
        float 默认顶部边界 = 2.7f * 地面缩放; // 假设最大Y为2.7 // 记录默认顶部边界

        // A position past a side edge is mirrored back by the overshoot instead of clamped. With
        // scale 1, x = 8 becomes 6 and x = −9 becomes −5. An overshoot wider than the whole area
        // is then clamped to the opposite edge.
        if (目标位置.x > 默认右边界) // 条件判断 (目标位置.x > 默认右边界)
        {
            // 右边界反射：让怪物向左反弹
            // 计算超出边界的距离，然后向左反射相同距离
            // 执行语句
            目标位置.x = 默认右边界 - (目标位置.x - 默认右边界); // 向左反射
            // 确保反射后的位置不会超出左边界
            目标位置.x = Mathf.Max(目标位置.x, 默认左边界); // 执行语句
        }
        else if (目标位置.x < 默认左边界) // 执行语句
        {
            // 左边界反射：让怪物向右反弹
            // 计算超出边界的距离，然后向右反射相同距离
            // 执行语句
            目标位置.x = 默认左边界 + (默认左边界 - 目标位置.x); // 向右反射
            // 确保反射后的位置不会超出右边界
            目标位置.x = Mathf.Min(目标位置.x, 默认右边界); // 执行语句
        }

        // The vertical position is only clamped, with no reflection.
        目标位置.y = Mathf.Clamp(目标位置.y, 默认底部边界, 默认顶部边界); // 设置 目标位置.y


        return 目标位置; // 返回结果
    }
    /// <summary>
    /// 计算关卡等级
    /// </summary>
    public void 计算关卡等级() // 函数声明：计算关卡等级
    {
        // The 层级 singleton's 战斗画面 object must carry a 战斗画面 component. Its scene, difficulty and
        // layer feed the level formula for every non-challenge monster.
        获取层级(); // 调用 获取层级
        战斗画面 a = 层级.Instance.战斗画面.GetComponent<战斗画面>(); // 定义 a

        // 冒险挑战BOSS：等级就是冒险等级，不走地图公式
        // 执行语句
        if (是挑战BOSS) // 条件判断 (是挑战BOSS)
        {
            // 执行语句
            level = 获取冒险挑战有效等级(GamePlay.Instance.冒险等级); // 设置 level
            // Challenge bosses take their level straight from the clamped adventure level and get
            // no outland experience bonus.
            外域经验加成 = 0; // 执行语句
        }
        else // 执行语句
        {
            // 获取怪物等级
            level = 计算怪物等级(a.当前场景, a.当前场景难度, a.当前层数); // 设置 level
            // 根据外域等级增加怪物等级
            int 外域等级加成 = 外域管理.获取外域等级加成(); // 定义 外域等级加成
            // The outland bonus is stored for experience and also added to the level, before any
            // scene multiplier.
            外域经验加成 = 外域等级加成; // 执行语句
            level += 外域等级加成; // 执行语句
            
            // 创世塔 / 规则神殿怪物等级×1.5（在应用其他加成后）
            if (a.当前场景 == 战斗画面.场景.创世塔 || a.当前场景 == 战斗画面.场景.规则神殿 || 外域管理.是东方神话场景(a.当前场景)) // 条件判断 (a.当前场景 == 战斗画面.场景.创世塔 )
            {
                // Applied after the outland bonus, so a level of 200 becomes 300. RoundToInt
                // brings the product back to an int.
                level = Mathf.RoundToInt(level * 1.5f); // 设置 level
            }
        }
    }

    /// <summary>
    /// 怪物专用实例化技能：使用模板预制体避免重复实例化
    /// </summary>
    public override void 实例化技能()
    {
        // Editor-only log, limited to characters whose name contains one of two substrings.
        if (Application.isEditor && (Cname.Contains("毒蛇") || Cname.Contains("大神弓")))
        {
            Debug.Log($"[实例化技能] 角色={Cname} | 召唤技能引用={(召唤技能引用!=null? 召唤技能引用.技能名: "null")}");
        }
        // 确保技能表存在
        // 执行语句
        缓存技能模板预制体();

        // Templates are cached before 技能表 exists on the first call. 是否为技能表内实例 returns false while
        // 技能表 is null, so every current skill reference becomes a template.
        if (技能表 == null) // 条件判断 (技能表 == null)
        {
            GameObject 技能表对象 = new GameObject("技能表"); // 定义 技能表对象
            技能表对象.transform.SetParent(transform); // 执行语句
            技能表 = 技能表对象.transform; // 执行语句
        }

        // When the clones already under 技能表 still fill every templated slot, they are rebound to
        // this caster and the method returns without destroying or cloning anything.
        if (尝试复用已实例化技能()) // 条件判断 (尝试复用已实例化技能())
        {
            允许行为 = (普攻 != null || 战技 != null || 终结技 != null);
            return; // 返回结果
        }

        // 清理旧的技能实例
        if (技能表.childCount > 0) // 条件判断 (技能表.childCount > 0)
        {
            // Each child is unbound before Destroy, which only takes effect at the end of the
            // frame. The old skills stop pointing at this caster or its summoning skill right
            // away.
            foreach (Transform 技能物体 in 技能表) // 循环 foreach (Transform 技能物体 in 技能表)
            {
                SkillBase 技能实例 = 技能物体.GetComponent<SkillBase>(); // 定义 技能实例
                if (技能实例 != null) // 条件判断 (技能实例 != null)
                {
                    技能实例.释放者 = null; // 执行语句
                    技能实例.归属技能引用 = null; // 执行语句
                    技能实例.子弹 = null; // 执行语句
                }

                Destroy(技能物体.gameObject); // 执行语句
            }
        }

        // 复用模板并实例化：普通攻击
        if (普攻模板预制体 != null) // 条件判断 (普攻模板预制体 != null)
        {
            // Each active slot is cloned from its template under 技能表 and bound. The caster is set
            // to this object, the owning skill is copied from 召唤技能引用 when present, and a cooldown
            // key above the cooldown time is reset to 0 so the skill can fire.
            GameObject 普攻物体 = GameObject.Instantiate(普攻模板预制体, 技能表); // 定义 普攻物体
            if (普攻物体 != null) // 条件判断 (普攻物体 != null)
            {
                普攻 = 普攻物体.GetComponent<SkillBase>(); // 执行语句
                if (普攻 != null) // 条件判断 (普攻 != null)
                {
                    普攻.释放者 = this; // 执行语句
                    if (召唤技能引用 != null) // 条件判断 (召唤技能引用 != null)
                    {
                        普攻.归属技能引用 = 召唤技能引用; // 执行语句
                        普攻.归属技能名 = 召唤技能引用.技能名; // 执行语句
                    }
                    // 确保CD可用
                    // 执行语句
                    if (普攻.CDkey > 普攻.CDtime) { 普攻.CDkey = 0f; } // 条件判断 (普攻.CDkey > 普攻.CDtime)
                }
            }
            else // 执行语句
            {
                普攻 = null; // 执行语句
            }
        }

        // 复用模板并实例化：战技
        if (战技模板预制体 != null) // 条件判断 (战技模板预制体 != null)
        {
            // Same cloning and binding as the basic attack, for the battle skill slot.
            GameObject 战技物体 = GameObject.Instantiate(战技模板预制体, 技能表); // 定义 战技物体
            if (战技物体 != null) // 条件判断 (战技物体 != null)
            {
                战技 = 战技物体.GetComponent<SkillBase>(); // 执行语句
                if (战技 != null) // 条件判断 (战技 != null)
                {
                    战技.释放者 = this; // 执行语句
                    if (召唤技能引用 != null) // 条件判断 (召唤技能引用 != null)
                    {
                        战技.归属技能引用 = 召唤技能引用; // 执行语句
                        战技.归属技能名 = 召唤技能引用.技能名; // 执行语句
                    }
                    if (战技.CDkey > 战技.CDtime) { 战技.CDkey = 0f; } // 条件判断 (战技.CDkey > 战技.CDtime)
                }
            }
            else // 执行语句
            {
                战技 = null; // 执行语句
            }
        }

        // 复用模板并实例化：终结技
        if (终结技模板预制体 != null) // 条件判断 (终结技模板预制体 != null)
        {
            // Same cloning and binding, for the finisher slot.
            GameObject 终结物体 = GameObject.Instantiate(终结技模板预制体, 技能表); // 定义 终结物体
            if (终结物体 != null) // 条件判断 (终结物体 != null)
            {
                终结技 = 终结物体.GetComponent<SkillBase>(); // 执行语句
                if (终结技 != null) // 条件判断 (终结技 != null)
                {
                    终结技.释放者 = this; // 执行语句
                    if (召唤技能引用 != null) // 条件判断 (召唤技能引用 != null)
                    {
                        终结技.归属技能引用 = 召唤技能引用; // 执行语句
                        终结技.归属技能名 = 召唤技能引用.技能名; // 执行语句
                    }
                    if (终结技.CDkey > 终结技.CDtime) { 终结技.CDkey = 0f; } // 条件判断 (终结技.CDkey > 终结技.CDtime)
                }
            }
            else // 执行语句
            {
                终结技 = null; // 执行语句
            }
        }

        // 复用模板并实例化：被动技能（可选）
        if (被动技能模板预制体 != null) // 条件判断 (被动技能模板预制体 != null)
        {
            // The passive clone is only looked up. No caster, owner or cooldown is assigned to it.
            GameObject 被动物体 = GameObject.Instantiate(被动技能模板预制体, 技能表); // 定义 被动物体
            if (被动物体 != null) // 条件判断 (被动物体 != null)
            {
                被动技能 = 被动物体.GetComponent<被动技能>(); // 执行语句
            }
            else // 执行语句
            {
                被动技能 = null; // 执行语句
            }
        }

        // 没有任何可用技能时再禁用行为
        if (普攻 == null && 战技 == null && 终结技 == null) // 条件判断 (普攻 == null )
        {
            // 传奇BOSS允许无基础技能（transform摆动由传奇BOSS基类驱动）
            // 执行语句
            if (GetComponent<传奇BOSS基类>() == null) // 条件判断 (GetComponent<传奇BOSS基类>() == null)
            {
                允许行为 = false; // 执行语句
            }
        }
        else // 执行语句
        {
            允许行为 = true; // 执行语句
        }
    }

    private void 缓存技能模板预制体()
    {
        // A skill becomes a template only when no template is cached yet and the skill is not
        // already a clone under 技能表. Once a template field is set, this method leaves it alone.
        if (普攻模板预制体 == null && 普攻 != null && !是否为技能表内实例(普攻.transform))
        {
            普攻模板预制体 = 普攻.gameObject;
        }
        if (战技模板预制体 == null && 战技 != null && !是否为技能表内实例(战技.transform))
        {
            战技模板预制体 = 战技.gameObject;
        }
        if (终结技模板预制体 == null && 终结技 != null && !是否为技能表内实例(终结技.transform))
        {
            终结技模板预制体 = 终结技.gameObject;
        }
        if (被动技能模板预制体 == null && 被动技能 != null && !是否为技能表内实例(被动技能.transform))
        {
            被动技能模板预制体 = 被动技能.gameObject;
        }
    }

    private bool 尝试复用已实例化技能()
    {
        // With no children there is nothing to reuse, which sends 实例化技能 down the clone path.
        if (技能表 == null || 技能表.childCount <= 0)
        {
            return false;
        }

        刷新技能();

        // A slot passes when it has no template, or when its current reference is a direct child
        // of 技能表. A single failing slot makes the whole reuse attempt fail.
        bool 普攻可复用 = 普攻模板预制体 == null || (普攻 != null && 是否为技能表内实例(普攻.transform));
        bool 战技可复用 = 战技模板预制体 == null || (战技 != null && 是否为技能表内实例(战技.transform));
        bool 终结技可复用 = 终结技模板预制体 == null || (终结技 != null && 是否为技能表内实例(终结技.transform));
        bool 被动技能可复用 = 被动技能模板预制体 == null || (被动技能 != null && 是否为技能表内实例(被动技能.transform));

        if (!(普攻可复用 && 战技可复用 && 终结技可复用 && 被动技能可复用))
        {
            return false;
        }

        if (普攻 != null)
        {
            绑定技能实例(普攻);
        }
        if (战技 != null)
        {
            绑定技能实例(战技);
        }
        if (终结技 != null)
        {
            绑定技能实例(终结技);
        }

        // Reuse succeeds when at least one slot, the passive included, is filled. The passive is
        // not rebound.
        return 普攻 != null || 战技 != null || 终结技 != null || 被动技能 != null;
    }

    private void 绑定技能实例(SkillBase 技能实例)
    {
        if (技能实例 == null)
        {
            return;
        }

        技能实例.释放者 = this;
        if (召唤技能引用 != null)
        {
            技能实例.归属技能引用 = 召唤技能引用;
            技能实例.归属技能名 = 召唤技能引用.技能名;
        }
        else
        {
            // Unlike the clone path, a missing summoning skill clears both owner fields, so a
            // reused clone does not keep an owner from an earlier life.
            技能实例.归属技能引用 = null;
            技能实例.归属技能名 = null;
        }

        if (技能实例.CDkey > 技能实例.CDtime)
        {
            技能实例.CDkey = 0f;
        }
    }

    private bool 是否为技能表内实例(Transform 技能实例)
    {
        // Only direct children count. A skill nested deeper under 技能表, or any skill while 技能表 is
        // null, is treated as a template.
        return 技能表 != null && 技能实例 != null && 技能实例.parent == 技能表;
    }
    
    /// <summary>
    /// 怪物使用共享预制体模型时，在生成后应用BOSS的外观设置
    /// </summary>
    public void 变成BOSS()
    {
        // Setting the type first also means OnEnable reapplies this appearance if the pooled
        // object is enabled again.
        类型 = 角色类型.BOSS;
        应用BOSS外观设置();
    }
    
    /// <summary>
    /// 应用BOSS的外观设置
    /// </summary>
    public void 应用BOSS外观设置()
    {
        // Without the GamePlay singleton nothing changes, not even the scale.
        if (GamePlay.Instance == null)
        {
            return;
        }

        // 统一BOSS外观：
        // 1) 永远只用一个标准尺寸（1.8）
        // 2) 不使用“按池怪物大小”的特殊缩放，避免同一天内不同BOSS出现尺寸差异
        if (!是传奇BOSS)
        {
            // Non-legendary bosses are scaled to 1.8 times their pool prefab's scale, or to 1.8
            // uniformly when no pool marker or prefab is found. Legendary bosses keep their scale
            // and 缩放 value.
            怪物池标记 怪物池标记 = GetComponent<怪物池标记>(); // 定义 怪物池标记
            if (怪物池标记 != null && 怪物池标记.原始预制体 != null) // 条件判断 (怪物池标记 != null && 怪物池标记.原...
            {
                // 以“原始预制体”的缩放为基础，统一放大
                Vector3 预制体缩放 = 怪物池标记.原始预制体.transform.localScale;
                transform.localScale = 预制体缩放 * 1.8f;
            }
            else
            {
                transform.localScale = Vector3.one * 1.8f;
            }
            缩放 = 1.8f;
        }

        // 设置位置到战斗场景中央下方，确保在血条和技能图标之间
        Vector3 页面位置 = new Vector3(transform.localPosition.x, -2.7f * (设置?.场景缩放 ?? 1.0f), 0); // 定义 页面位置
        页面位置 = 限制位置范围(页面位置); // 设置 页面位置
        transform.localPosition = 页面位置; // 执行语句

        if (GamePlay.Instance.血条 != null) // 条件判断 (GamePlay.Instance.血条 != null)
        {
            // Points the shared health bar at this boss and shows it.
            血条 定BOSS血条 = GamePlay.Instance.血条.GetComponent<血条>(); // 定义 定BOSS血条
            if (定BOSS血条 != null) // 条件判断 (定BOSS血条 != null)
            {
                定BOSS血条.角色 = this; // 执行语句
                定BOSS血条.gameObject.SetActive(true); // 调用 定BOSS血条.gameObject.SetActive
            }
        }

        // Marks the battle as a boss fight; MP regen is then raised to at least 50.
        GamePlay.Instance.是BOSS战 = true; // 执行语句
        // BOSS魔法回复至少为50
        mp回复 = Math.Max(mp回复, 50L); // 设置 mp回复
    }
    
    /// <summary>
    /// 当怪物被激活时，确保其所有必要组件都已初始化
    /// </summary>
    public override void OnEnable()
    {
        // Deregistering before base.OnEnable drops any registry entry left from an earlier life of
        // a pooled object. Registration happens again only through 应用宠物.
        注销玩家召唤物();

        base.OnEnable();

        // Resetting the flag lets Update's 尝试自动完成宠物注册 call 应用宠物 again for a reused summon.
        已完成宠物注册 = false;

        // 如果是BOSS类型，确保应用正确的外观设置
        if (类型 == 角色类型.BOSS)
        {
            应用BOSS外观设置();
        }
    }
    
    public override void OnDisable()
    {
        注销玩家召唤物();
        base.OnDisable();
    }

    private void 尝试注册玩家召唤物()
    {
        // Only player summons (see 是玩家召唤物) are added, and at most once. The index stored is the
        // slot that Add fills.
        if (已加入玩家召唤物注册表 || !是玩家召唤物(this))
        {
            return;
        }

        玩家召唤物注册索引 = 玩家召唤物注册表.Count;
        玩家召唤物注册表.Add(this);
        已加入玩家召唤物注册表 = true;
    }

    private void 注销玩家召唤物()
    {
        if (!已加入玩家召唤物注册表)
        {
            玩家召唤物注册索引 = -1;
            return;
        }

        int 索引 = 玩家召唤物注册索引;
        // The cached index is used only if it is in range and still points at this object;
        // otherwise a linear IndexOf finds it.
        if (索引 < 0 || 索引 >= 玩家召唤物注册表.Count || 玩家召唤物注册表[索引] != this)
        {
            索引 = 玩家召唤物注册表.IndexOf(this);
        }

        int 末位索引 = 玩家召唤物注册表.Count - 1;
        if (索引 >= 0 && 索引 <= 末位索引)
        {
            // Swap-remove: the last entry overwrites the vacated slot and the tail is removed, so
            // list order changes and the moved entry's stored index is updated. Removing index 1
            // from [A, B, C] leaves [A, C] with C's index set to 1.
            Monster 替换目标 = 玩家召唤物注册表[末位索引];
            玩家召唤物注册表[索引] = 替换目标;
            if (索引 != 末位索引 && 替换目标 != null)
            {
                替换目标.玩家召唤物注册索引 = 索引;
            }
            玩家召唤物注册表.RemoveAt(末位索引);
        }

        // Both fields are reset even when the object was not found in the list.
        已加入玩家召唤物注册表 = false;
        玩家召唤物注册索引 = -1;
    }

    private static bool 是有效玩家召唤物(Monster 宠物怪)
    {
        // A registry entry counts only while it is active and enabled, not dead, above 0 HP and
        // still a player summon. Every registry walk in this class filters with this check.
        return 宠物怪 != null &&
               宠物怪.isActiveAndEnabled &&
               宠物怪.状态 != 角色状态.死亡 &&
               宠物怪.true_hp > 0 &&
               是玩家召唤物(宠物怪);
    }

    private static void 清理无效玩家召唤物注册()
    {
        // Walking backwards means the entry moved in from the tail has already been checked and
        // kept, so the swap never skips an invalid entry.
        for (int i = 玩家召唤物注册表.Count - 1; i >= 0; i--)
        {
            Monster 注册怪物 = 玩家召唤物注册表[i];
            if (!是有效玩家召唤物(注册怪物))
            {
                if (注册怪物 != null)
                {
                    // Destroyed Unity objects compare equal to null, so only surviving objects get
                    // their flags cleared.
                    注册怪物.已加入玩家召唤物注册表 = false;
                    注册怪物.玩家召唤物注册索引 = -1;
                }

                int 末位索引 = 玩家召唤物注册表.Count - 1;
                Monster 替换目标 = 玩家召唤物注册表[末位索引];
                玩家召唤物注册表[i] = 替换目标;
                if (i != 末位索引 && 替换目标 != null)
                {
                    替换目标.玩家召唤物注册索引 = i;
                }
                玩家召唤物注册表.RemoveAt(末位索引);
            }
        }
    }

    private static void 收集未注册玩家召唤物(List<character> list)
    {
        // Adds living player summons that sit under 宠物层 but are not in the registry, such as
        // characters without a Monster component or monsters that never ran 应用宠物.
        if (list == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            return;
        }

        Transform 宠物层 = 层级.Instance.宠物层;
        for (int i = 0; i < 宠物层.childCount; i++)
        {
            Transform 宠物物体 = 宠物层.GetChild(i);
            if (宠物物体 == null)
            {
                continue;
            }

            character 角色 = 宠物物体.GetComponent<character>();
            if (角色 == null || 角色.状态 == 角色状态.死亡 || 角色.true_hp <= 0 || !是玩家召唤物(角色))
            {
                continue;
            }

            Monster 怪物 = 角色 as Monster;
            if (怪物 == null)
            {
                怪物 = 宠物物体.GetComponent<Monster>();
            }

            if (怪物 != null && 怪物.已加入玩家召唤物注册表)
            {
                continue;
            }

            list.Add(角色);
        }
    }

    private static int 获取未注册玩家召唤物总占位()
    {
        // Same scan as 收集未注册玩家召唤物, but it sums placeholder weights instead of collecting
        // characters. Returns 0 when the layer singleton or 宠物层 is missing.
        int 总占位 = 0;
        if (层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            return 总占位;
        }

        Transform 宠物层 = 层级.Instance.宠物层;
        for (int i = 0; i < 宠物层.childCount; i++)
        {
            Transform 宠物物体 = 宠物层.GetChild(i);
            if (宠物物体 == null)
            {
                continue;
            }

            character 角色 = 宠物物体.GetComponent<character>();
            if (角色 == null || 角色.状态 == 角色状态.死亡 || 角色.true_hp <= 0 || !是玩家召唤物(角色))
            {
                continue;
            }

            Monster 怪物 = 角色 as Monster;
            if (怪物 == null)
            {
                怪物 = 宠物物体.GetComponent<Monster>();
            }

            if (怪物 != null && 怪物.已加入玩家召唤物注册表)
            {
                continue;
            }

            总占位 += Monster.获取宠物占位数(角色);
        }

        return 总占位;
    }

    /// <summary>
    /// 检测并销毁过时的宠物（当宠物数量达到上限时）
    /// </summary>
    public void 检测并销毁过时宠物()
    {
        if (!启用召唤物数量清理) // 条件判断 (!启用召唤物数量清理)
        {
            return; // 返回结果
        }

        // Builds the list of valid registered summons followed by unregistered ones found under
        // 宠物层, weighs them and compares the total with the talent-based cap.
        List<character> 玩家召唤物列表 = new List<character>(); // 定义 玩家召唤物列表
        清理无效玩家召唤物注册();
        for (int 索引 = 0; 索引 < 玩家召唤物注册表.Count; 索引++)
        {
            Monster 宠物怪 = 玩家召唤物注册表[索引]; // 定义 宠物怪
            if (!是有效玩家召唤物(宠物怪))
            {
                continue;
            }

            玩家召唤物列表.Add(宠物怪); // 执行语句
        }

        // BOSS真实召唤物不一定会展开BOSS掉落列表；
        // 这里只对确实显式带召唤标记且未注册的对象做兜底统计，避免把BOSS本尊误算进宠物上限。
        收集未注册玩家召唤物(玩家召唤物列表);

        int 总数量 = 0; // 定义 总数量
        foreach (character 宠物 in 玩家召唤物列表) // 循环 foreach (GameObject 宠物 in...
        {
            总数量 += 获取宠物占位数(宠物); // 执行语句
        }

        // 获取最大宠物数量
        // 执行语句
        int 最大宠物数量 = 获取当前宠物总上限(); // 定义 最大宠物数量
        
        // 只有当前宠物数量真正超过当前总上限时，才清理最旧的宠物
        if (总数量 > 最大宠物数量) // 条件判断 (总数量 > 最大宠物数量)
        {
            // 按照生成时间排序，清理最旧的宠物（保留总占位不超过当前宠物总上限）
            int 超出数量 = 总数量 - 最大宠物数量; // 定义 超出数量
            // Recycles summons in list order, registry entries first, until the excess weight is
            // covered. Removing an elite can free more than needed: an excess of 1 met by a
            // weight-4 summon frees 4.
            foreach (character 宠物 in 玩家召唤物列表) // 循环 foreach (GameObject 宠物 in...
            {
                if (超出数量 <= 0) // 条件判断 (超出数量 <= 0)
                    return; // 返回结果
                回收召唤物(宠物); // 执行语句
                超出数量 -= 获取宠物占位数(宠物); // 执行语句
            }
        }
    }

    public static void 强制限制玩家召唤物数量()
    {
        if (!启用召唤物数量清理) // 条件判断 (!启用召唤物数量清理)
        {
            return; // 返回结果
        }
        // Unlike 检测并销毁过时宠物, this needs 宠物层 to exist. The cap is floored at 1, so a zero cap still
        // leaves one placeholder.
        if (层级.Instance == null || 层级.Instance.宠物层 == null) // 条件判断 (层级.Instance == null || 层级.Instance...)
        {
            return;
        }

        Transform 宠物层 = 层级.Instance.宠物层; // 定义 宠物层
        int 最大宠物数量 = Mathf.Max(1, 获取当前宠物总上限()); // 定义 最大宠物数量
        List<character> 玩家召唤物列表 = 收集玩家召唤物列表(宠物层); // 定义 玩家召唤物列表
        int 总占位 = 计算召唤物总占位(玩家召唤物列表); // 定义 总占位
        if (总占位 <= 最大宠物数量) // 条件判断 (总占位 <= 最大宠物数量)
        {
            return;
        }

        // Each pass rebuilds groups from the shrinking list, lets 选择需要回收的召唤物 pick one member,
        // subtracts its weight and recycles it. The loop stops early when no group or candidate
        // remains.
        while (总占位 > 最大宠物数量)
        {
            Dictionary<string, 召唤物分组信息> 分组表 = 构建召唤物分组表(玩家召唤物列表); // 定义 分组表
            if (分组表.Count <= 0) // 条件判断 (分组表.Count <= 0)
            {
                break;
            }

            character 回收目标 = 选择需要回收的召唤物(分组表, 总占位, 最大宠物数量); // 定义 回收目标
            if (回收目标 == null) // 条件判断 (回收目标 == null)
            {
                break;
            }

            总占位 -= 获取宠物占位数(回收目标); // 执行语句
            回收召唤物(回收目标); // 执行语句
            玩家召唤物列表.Remove(回收目标); // 执行语句
        }
    }

    private static List<character> 收集玩家召唤物列表(Transform 宠物层)
    {
        List<character> 玩家召唤物列表 = new List<character>(); // 定义 玩家召唤物列表
        // Prunes the registry first, so only valid entries are copied before unregistered summons
        // are appended.
        清理无效玩家召唤物注册();
        for (int 索引 = 0; 索引 < 玩家召唤物注册表.Count; 索引++)
        {
            Monster 宠物怪 = 玩家召唤物注册表[索引]; // 定义 宠物怪
            if (!是有效玩家召唤物(宠物怪))
            {
                continue; // 继续循环
            }

            玩家召唤物列表.Add(宠物怪); // 执行语句
        }

        // BOSS真实召唤物不一定会展开BOSS掉落列表；
        // 这里只对确实显式带召唤标记且未注册的对象做兜底统计，避免把BOSS本尊误算进宠物上限。
        收集未注册玩家召唤物(玩家召唤物列表);

        return 玩家召唤物列表; // 返回结果
    }

    private static int 计算召唤物总占位(List<character> 玩家召唤物列表)
    {
        int 总占位 = 0; // 定义 总占位
        for (int i = 0; i < 玩家召唤物列表.Count; i++) // 循环 for
        {
            总占位 += 获取宠物占位数(玩家召唤物列表[i]); // 执行语句
        }

        return 总占位; // 返回结果
    }

    private static Dictionary<string, 召唤物分组信息> 构建召唤物分组表(List<character> 玩家召唤物列表)
    {
        Dictionary<string, 召唤物分组信息> 分组表 = new Dictionary<string, 召唤物分组信息>(); // 定义 分组表
        if (玩家召唤物列表 == null) // 条件判断 (玩家召唤物列表 == null)
        {
            return 分组表; // 返回结果
        }

        for (int i = 0; i < 玩家召唤物列表.Count; i++) // 循环 for
        {
            character 角色 = 玩家召唤物列表[i]; // 定义 角色
            if (角色 == null) // 条件判断 (角色 == null)
            {
                continue;
            }

            // Members are bucketed by owner instance ID plus identity. Each group keeps its
            // members in list order and the sum of their weights.
            string 分组键 = 获取召唤物分组键(角色);
            召唤物分组信息 分组信息;
            if (!分组表.TryGetValue(分组键, out 分组信息))
            {
                分组信息 = new 召唤物分组信息(); // 定义 分组信息
                分组表.Add(分组键, 分组信息); // 执行语句
            }

            分组信息.成员列表.Add(角色); // 执行语句
            分组信息.总占位 += 获取宠物占位数(角色); // 执行语句
        }

        return 分组表; // 返回结果
    }

    private static string 获取召唤物分组键(character 角色)
    {
        if (角色 == null)
        {
            return string.Empty;
        }

        // The identity prefers Cname, then the summoning skill name, then the object name; the
        // owner is 主人 before 宠物主人. A character without a Monster component gets owner 0 and its
        // object name, giving keys such as "0:" followed by that name.
        Monster 怪物 = 角色 as Monster;
        if (怪物 == null)
        {
            怪物 = 角色.GetComponent<Monster>();
        }

        int 主人Id = 0;
        string 身份键 = 角色.name;
        if (怪物 != null)
        {
            if (怪物.主人 != null)
            {
                主人Id = 怪物.主人.GetInstanceID();
            }
            else if (怪物.宠物主人 != null)
            {
                主人Id = 怪物.宠物主人.GetInstanceID();
            }

            if (!string.IsNullOrEmpty(怪物.Cname))
            {
                身份键 = 怪物.Cname;
            }
            else if (!string.IsNullOrEmpty(怪物.召唤技能名))
            {
                身份键 = 怪物.召唤技能名;
            }
        }

        return 主人Id + ":" + 身份键;
    }

    private static int 获取分组总占位(List<character> 分组列表)
    {
        int 总占位 = 0;
        if (分组列表 == null)
        {
            return 总占位;
        }

        for (int i = 0; i < 分组列表.Count; i++)
        {
            总占位 += 获取宠物占位数(分组列表[i]);
        }

        return 总占位;
    }

    private static character 选择需要回收的召唤物(Dictionary<string, 召唤物分组信息> 分组表, int 当前数量, int 最大数量)
    {
        // Nothing is chosen unless the current weight exceeds the cap.
        if (分组表 == null || 分组表.Count <= 0 || 当前数量 <= 最大数量)
        {
            return null;
        }

        // With a cap of 10 and 3 groups, the average is 3.33 per group: a group of weight 4 is
        // above balance, one of weight 3 is not. The excess is floored at 1.
        int 需要释放的占位 = Mathf.Max(1, 当前数量 - 最大数量);
        float 平均每组占位 = (float)最大数量 / Mathf.Max(1, 分组表.Count);
        List<回收候选> 候选列表 = new List<回收候选>(); // 定义 候选列表

        foreach (KeyValuePair<string, 召唤物分组信息> 键值对 in 分组表)
        {
            召唤物分组信息 分组信息 = 键值对.Value; // 定义 分组信息
            if (分组信息 == null || 分组信息.成员列表 == null || 分组信息.成员列表.Count <= 0)
            {
                continue; // 继续循环
            }

            // Only the first member of each group is a candidate, so within a group the
            // earliest-listed summon is recycled first.
            character 代表目标 = 分组信息.成员列表[0]; // 定义 代表目标
            int 代表占位 = 获取宠物占位数(代表目标); // 定义 代表占位
            bool 高于均衡 = 分组信息.总占位 > 平均每组占位 + 0.01f; // 定义 高于均衡
            bool 可保留多样性 = 分组信息.组内数量 > 1; // 定义 可保留多样性
            // A candidate avoids over-deleting when its weight fits inside the excess. With an
            // excess of 2, a weight-1 summon qualifies and a weight-4 elite does not.
            bool 可避免超删 = 代表占位 <= 需要释放的占位; // 定义 可避免超删

            回收候选 候选 = new 回收候选(); // 定义 候选
            候选.目标角色 = 代表目标; // 执行语句
            候选.候选占位 = 代表占位; // 执行语句
            候选.分组总占位 = 分组信息.总占位; // 执行语句
            候选.高于均衡 = 高于均衡; // 执行语句
            候选.可保留多样性 = 可保留多样性; // 执行语句
        候选.不超删 = 可避免超删; // 执行语句
            候选列表.Add(候选); // 执行语句
        }

        if (候选列表.Count <= 0) // 条件判断 (候选列表.Count <= 0)
        {
            return null; // 返回结果
        }

        // Candidates that do not over-delete sort first, then those from groups with more than one
        // member, then groups above the average, then the lighter candidate, and finally the
        // heavier group. The first entry after sorting is returned.
        候选列表.Sort(delegate (回收候选 a, 回收候选 b)
        {
            int 归一比较 = b.不超删.CompareTo(a.不超删); // 定义 归一比较
            if (归一比较 != 0) // 条件判断 (归一比较 != 0)
            {
                return 归一比较; // 返回结果
            }

            归一比较 = b.可保留多样性.CompareTo(a.可保留多样性); // 赋值 归一比较
            if (归一比较 != 0)
            {
                return 归一比较;
            }

            归一比较 = b.高于均衡.CompareTo(a.高于均衡); // 赋值 归一比较
            if (归一比较 != 0)
            {
                return 归一比较;
            }

            归一比较 = a.候选占位.CompareTo(b.候选占位); // 赋值 归一比较
            if (归一比较 == 0)
            {
                return b.分组总占位.CompareTo(a.分组总占位);
            }

            return 归一比较;
        });

        return 候选列表[0].目标角色;
    }

    private static character 选择为新召唤物腾位的目标(Dictionary<string, 召唤物分组信息> 分组表, string 新召唤物分组键)
    {
        if (分组表 == null || 分组表.Count <= 0)
        {
            return null;
        }

        List<回收候选> 候选列表 = new List<回收候选>();
        foreach (KeyValuePair<string, 召唤物分组信息> 键值对 in 分组表)
        {
            // The group the new summon would join is skipped, so making room never evicts the
            // newcomer's own kind.
            if (键值对.Key == 新召唤物分组键)
            {
                continue;
            }

            召唤物分组信息 分组信息 = 键值对.Value;
            if (分组信息 == null || 分组信息.成员列表 == null || 分组信息.成员列表.Count <= 0)
            {
                continue;
            }

            character 代表目标 = 分组信息.成员列表[0];
            int 代表占位 = 获取宠物占位数(代表目标);
            回收候选 候选 = new 回收候选();
            候选.目标角色 = 代表目标;
            候选.候选占位 = 代表占位;
            候选.分组总占位 = 分组信息.总占位;
            // Balance and over-delete flags are set to true for every candidate, so only group
            // size, group weight and candidate weight decide the order.
            候选.高于均衡 = true;
            候选.可保留多样性 = 分组信息.组内数量 > 1;
            候选.不超删 = true;
            候选列表.Add(候选);
        }

        if (候选列表.Count <= 0)
        {
            return null;
        }

        // Prefers groups with several members, then the heaviest group, then the lighter
        // candidate.
        候选列表.Sort(delegate (回收候选 a, 回收候选 b)
        {
            int 比较结果 = b.可保留多样性.CompareTo(a.可保留多样性);
            if (比较结果 != 0)
            {
                return 比较结果;
            }

            比较结果 = b.分组总占位.CompareTo(a.分组总占位);
            if (比较结果 == 0)
            {
                return a.候选占位.CompareTo(b.候选占位);
            }

            return 比较结果;
        });

        return 候选列表[0].目标角色;
    }

    private static void 回收召唤物(character 目标)
    {
        if (目标 == null)
        {
            return;
        }

        Monster monster = 目标.GetComponent<Monster>();
        if (monster != null)
        {
            // For monsters the lifetime is cut to at most 0.1 and death starts if the monster is
            // still alive. Zeroing true_hp also makes 是有效玩家召唤物 reject it at once, so a recount
            // right after no longer includes it.
            monster.生存时间 = Mathf.Min(monster.生存时间, 0.1f);
            if (monster.状态 != 角色状态.死亡 && monster.true_hp > 0)
            {
                monster.true_hp = 0;
                monster.开始死亡();
            }
            return;
        }

        // A character without a Monster component is killed if alive, and its object is destroyed
        // 0.15 s later.
        if (目标.状态 != 角色状态.死亡)
        {
            目标.true_hp = 0;
            目标.开始死亡();
        }

        if (目标 != null)
        {
            Destroy(目标.gameObject, 0.15f);
        }
    }

    public static int 获取宠物占位数(character 角色)
    {
        // A null character, or one without a Monster component, weighs 1.
        if (角色 == null)
        {
            return 1;
        }

        Monster 怪物 = 角色 as Monster;
        if (怪物 == null)
        {
            怪物 = 角色.GetComponent<Monster>();
        }
        if (怪物 == null)
        {
            return 1;
        }

        return 获取宠物占位数(怪物.Cname, 怪物.召唤技能名);
    }

    public static int 获取宠物占位数(string 名称, string 召唤技能名 = null)
    {
        // A summon is elite when either its name or its summoning skill name contains one of the
        // keywords; both null or empty give weight 1.
        if (是精英宠物名称(名称) || 是精英宠物名称(召唤技能名))
        {
            return 精英宠物占位数;
        }

        return 1;
    }

    public static int 计算同类宠物允许目标数量(character 主人, string 名称, string 召唤技能名, int 期望目标数量)
    {
        // Gathers the current total weight and the count of this master's same-kind summons, then
        // clamps the desired count to what the cap allows. Returns 0 without a master or with a
        // non-positive cap.
        int 宠物上限 = 获取当前宠物总上限(); // 定义 宠物上限
        if (主人 == null || 宠物上限 <= 0)
        {
            return 0; // 返回结果
        }

        int 当前总占位 = 0; // 定义 当前总占位
        int 同类当前数量 = 0; // 定义 同类当前数量
        获取玩家召唤物统计(主人, 名称, 召唤技能名, out 当前总占位, out 同类当前数量); // 执行语句

        return 计算同类宠物允许目标数量(名称, 召唤技能名, 期望目标数量, 宠物上限, 当前总占位, 同类当前数量); // 返回结果
    }

    public static int 计算可新增同类宠物数量(character 主人, string 名称, string 召唤技能名, int 期望新增数量)
    {
        if (主人 == null || 期望新增数量 <= 0)
        {
            return 0; // 返回结果
        }

        int 当前总占位 = 0; // 定义 当前总占位
        int 同类当前数量 = 0; // 定义 同类当前数量
        获取玩家召唤物统计(主人, 名称, 召唤技能名, out 当前总占位, out 同类当前数量); // 执行语句

        // The target is the current same-kind count plus the requested extra, clamped by what the
        // cap leaves. The difference from the current count is how many may still be added.
        int 允许目标数量 = 计算同类宠物允许目标数量(名称, 召唤技能名, 同类当前数量 + 期望新增数量, 获取当前宠物总上限(), 当前总占位, 同类当前数量); // 定义 允许目标数量
        int 可新增数量 = Mathf.Max(0, 允许目标数量 - 同类当前数量); // 定义 可新增数量
        // Returns directly when room exists or when same-kind summons already exist. Only a kind
        // with no members at all may evict other groups to get a first slot.
        if (可新增数量 > 0 || 同类当前数量 > 0)
        {
            return 可新增数量; // 返回结果
        }

        // 新增召唤物具备“顶掉最多者”的资格：仅当当前完全没有同类成员时进入。
        if (尝试为新同类宠物腾出首个位置(主人, 名称, 召唤技能名))
        {
            // The counters are zeroed before the recount. Recycled summons now have 0 HP, so the
            // recount excludes them.
            当前总占位 = 0;
            同类当前数量 = 0;
            获取玩家召唤物统计(主人, 名称, 召唤技能名, out 当前总占位, out 同类当前数量);
            允许目标数量 = 计算同类宠物允许目标数量(名称, 召唤技能名, 同类当前数量 + 期望新增数量, 获取当前宠物总上限(), 当前总占位, 同类当前数量);
            return Mathf.Max(0, 允许目标数量 - 同类当前数量);
        }

        return 0;
    }

    private static int 计算同类宠物允许目标数量(string 名称, string 召唤技能名, int 期望目标数量, int 当前宠物总上限, int 当前总占位, int 同类当前数量)
    {
        if (当前宠物总上限 <= 0)
        {
            return 0; // 返回结果
        }

        // Weight outside this kind is the total minus this kind's members, and the kind may use
        // the rest of the cap. With cap 10, total 9 and one elite of this kind (weight 4): others
        // 5, available 5, allowed 5 / 4 = 1.
        int 单体占位 = 获取宠物占位数(名称, 召唤技能名); // 定义 单体占位
        int 其他同类总占位 = Mathf.Max(0, 当前总占位 - 同类当前数量 * 单体占位); // 定义 其他同类总占位
        int 同类可用总占位 = Mathf.Max(0, 当前宠物总上限 - 其他同类总占位); // 定义 同类可用总占位
        int 允许目标数量 = Mathf.Max(0, 同类可用总占位 / Mathf.Max(1, 单体占位)); // 定义 允许目标数量

        return Mathf.Clamp(期望目标数量, 0, 允许目标数量); // 返回结果
    }

    private static bool 尝试为新同类宠物腾出首个位置(character 主人, string 名称, string 召唤技能名)
    {
        if (!启用召唤物数量清理) // 条件判断 (!启用召唤物数量清理)
        {
            return false; // 返回结果
        }
        if (主人 == null || 层级.Instance == null || 层级.Instance.宠物层 == null)
        {
            return false; // 返回结果
        }

        int 总上限 = Mathf.Max(1, 获取当前宠物总上限()); // 定义 总上限
        // Gives up when a single new summon of this kind would exceed the cap on its own.
        int 需要新增占位 = Mathf.Max(1, 获取宠物占位数(名称, 召唤技能名)); // 定义 需要新增占位
        if (需要新增占位 > 总上限)
        {
            return false;
        }

        List<character> 玩家召唤物列表 = 收集玩家召唤物列表(层级.Instance.宠物层); // 定义 玩家召唤物列表
        if (玩家召唤物列表.Count <= 0)
        {
            return false; // 返回结果
        }

        string 新召唤物分组键 = 获取召唤物分组键(主人, 名称, 召唤技能名);
        int 当前总占位 = 计算召唤物总占位(玩家召唤物列表); // 定义 当前总占位
        // Only the overshoot is freed. With cap 10, current weight 10 and a new elite of weight 4,
        // 4 weight must go.
        int 需要腾出的占位 = Mathf.Max(0, 当前总占位 + 需要新增占位 - 总上限); // 定义 需要腾出的占位
        if (需要腾出的占位 <= 0)
        {
            return false;
        }

        bool 已挤掉成员 = false; // 定义 已挤掉成员
        while (需要腾出的占位 > 0 && 玩家召唤物列表.Count > 0)
        {
            Dictionary<string, 召唤物分组信息> 分组表 = 构建召唤物分组表(玩家召唤物列表); // 定义 分组表
            character 回收目标 = 选择为新召唤物腾位的目标(分组表, 新召唤物分组键); // 定义 回收目标
            if (回收目标 == null)
            {
                break;
            }

            需要腾出的占位 -= 获取宠物占位数(回收目标); // 执行语句
            回收召唤物(回收目标); // 执行语句
            玩家召唤物列表.Remove(回收目标); // 执行语句
            已挤掉成员 = true; // 赋值 已挤掉成员
        }

        // True whenever at least one summon was recycled, even if the full amount could not be
        // freed.
        return 已挤掉成员; // 返回结果
    }

    private static string 获取召唤物分组键(character 主人, string 名称, string 召唤技能名)
    {
        int 主人Id = 主人 != null ? 主人.GetInstanceID() : 0;
        // The name is preferred over the skill name, as the instance-based key prefers Cname, so a
        // new summon shares a key with existing summons of the same owner and Cname.
        string 身份键 = !string.IsNullOrEmpty(名称) ? 名称 : 召唤技能名;
        if (string.IsNullOrEmpty(身份键))
        {
            身份键 = string.Empty;
        }

        return 主人Id + ":" + 身份键;
    }

    private static int 获取当前宠物总上限()
    {
        return TalentEffectHelper.计算当前宠物总上限(); // 返回结果
    }

    public static bool 宠物数量已达上限()
    {
        int 当前总占位 = 0; // 定义 当前总占位

        // Sums valid registered summons and unregistered ones under 宠物层. Reaching the cap exactly
        // already counts as full.
        清理无效玩家召唤物注册();
        for (int i = 0; i < 玩家召唤物注册表.Count; i++) // 循环 for
        {
            Monster 宠物怪 = 玩家召唤物注册表[i]; // 定义 宠物怪
            if (!是有效玩家召唤物(宠物怪))
            {
                continue; // 继续循环
            }

            当前总占位 += 获取宠物占位数(宠物怪); // 执行语句
        }

        // BOSS召唤物没有走标准Monster初始化流程；
        // 为避免上限判断遗漏这些未注册对象，这里补一层带显式召唤标记且带Monster组件的兜底统计。
        当前总占位 += 获取未注册玩家召唤物总占位();

        // 执行语句
        return 当前总占位 >= 获取当前宠物总上限(); // 返回结果
    }

    public static int 获取当前召唤物总占用()
    {
        int 当前总占位 = 0; // 定义 当前总占位

        // Same total as 宠物数量已达上限, without the comparison against the cap.
        清理无效玩家召唤物注册();
        for (int i = 0; i < 玩家召唤物注册表.Count; i++)
        {
            Monster 宠物怪 = 玩家召唤物注册表[i]; // 定义 宠物怪
            if (!是有效玩家召唤物(宠物怪))
            {
                continue; // 继续循环
            }

            当前总占位 += 获取宠物占位数(宠物怪); // 执行语句
        }

        当前总占位 += 获取未注册玩家召唤物总占位();

        // 执行语句
        return 当前总占位; // 返回结果
    }
    /// <summary>
    /// 特殊行为
    /// </summary>
    protected virtual void 传奇BOSS特殊行为() // 执行语句
    {

    }

    private static void 获取玩家召唤物统计(
        character 主人,
        string 名称,
        string 召唤技能名,
        out int 当前总占位,
        out int 同类当前数量)
    {
        // The total weight covers every player summon regardless of owner. The same-kind count
        // only covers registered summons of this master that match by name or skill name, counted
        // one per summon rather than by weight.
        当前总占位 = 0; // 定义 当前总占位
        同类当前数量 = 0; // 定义 同类当前数量

        清理无效玩家召唤物注册();
        for (int i = 0; i < 玩家召唤物注册表.Count; i++)
        {
            Monster 宠物怪 = 玩家召唤物注册表[i]; // 定义 宠物怪
            if (!是有效玩家召唤物(宠物怪))
            {
                continue; // 继续循环
            }

            int 占位 = 获取宠物占位数(宠物怪); // 定义 占位
            当前总占位 += 占位; // 执行语句
            if (宠物怪.主人 != 主人 || !是同类宠物(宠物怪, 名称, 召唤技能名))
            {
                continue; // 继续循环
            }

            同类当前数量 += 1; // 执行语句
        }

        // 未进入 玩家召唤物注册表 的召唤物仍然占用宠物上限，这里补一层统计。
        当前总占位 += 获取未注册玩家召唤物总占位();
    }

    public static int 获取同类玩家召唤物数量(character 主人, string 名称, string 召唤技能名)
    {
        int 当前总占位 = 0; // 定义 当前总占位
        int 同类当前数量 = 0; // 定义 同类当前数量
        获取玩家召唤物统计(主人, 名称, 召唤技能名, out 当前总占位, out 同类当前数量); // 执行语句
        return 同类当前数量; // 返回结果
    }

    public static List<Monster> 获取同类玩家召唤物列表(character 主人, string 名称, string 召唤技能名, SkillBase 召唤技能引用 = null)
    {
        List<Monster> 召唤物列表 = new List<Monster>(); // 定义 召唤物列表

        清理无效玩家召唤物注册();
        for (int i = 0; i < 玩家召唤物注册表.Count; i++)
        {
            Monster 宠物怪 = 玩家召唤物注册表[i]; // 定义 宠物怪
            if (!是有效玩家召唤物(宠物怪) || 宠物怪.主人 != 主人)
            {
                continue; // 继续循环
            }

            // When a skill reference is given, an entry must also come from that skill object or
            // share the summoning skill name.
            if (召唤技能引用 != null && 宠物怪.召唤技能引用 != 召唤技能引用 && 宠物怪.召唤技能名 != 召唤技能名)
            {
                continue;
            }

            if (!是同类宠物(宠物怪, 名称, 召唤技能名))
            {
                continue; // 继续循环
            }

            召唤物列表.Add(宠物怪); // 执行语句
        }

        return 召唤物列表; // 返回结果
    }

    /// <summary>
    /// 判断宠物怪是否与指定名称或召唤技能名称相同
    /// </summary>
    /// <param name="宠物怪">要检查的宠物怪</param>
    /// <param name="名称">宠物名称</param>
    /// <param name="召唤技能名">召唤技能名称</param>
    /// <returns>是否相同</returns>
    private static bool 是同类宠物(Monster 宠物怪, 
        string 名称, 
        string 召唤技能名)
    {
        if (宠物怪 == null) // 条件判断 (宠物怪 == null)
        {
            return false; // 返回结果
        }

        // 检查Cname是否匹配
        bool 名称相同 = !String.IsNullOrEmpty(名称) && 宠物怪.Cname == 名称; // 定义 名称相同

        // 检查召唤技能名是否匹配
        bool 召唤技能名相同 = !String.IsNullOrEmpty(召唤技能名) && 
                         宠物怪.召唤技能名 == 召唤技能名;
        
        return 名称相同 || 召唤技能名相同; // 返回结果
    }

    private static bool 是精英宠物名称(string 名称)
    {
        if (string.IsNullOrEmpty(名称))
        {
            return false;
        }

        for (int i = 0; i < 精英宠物名称关键字.Length; i++)
        {
            if (名称.Contains(精英宠物名称关键字[i]))
            {
                return true;
            }
        }

        return false;
    }

    private static bool 是玩家召唤物(character 角色)
    {
        // Only 宠物-type characters qualify. After that, any one of these is enough: own team is
        // player, 宠物主人 on the player team, or, for a Monster, 主人 on the player team.
        if (角色 == null || 角色.类型 != 角色类型.宠物)
        {
            return false;
        }

        if (角色.角色队伍 == character.队伍.玩家)
        {
            return true;
        }

        if (角色.宠物主人 != null && 角色.宠物主人.角色队伍 == character.队伍.玩家)
        {
            return true;
        }

        Monster 怪物 = 角色.GetComponent<Monster>();
        if (怪物 != null)
        {
            if (怪物.角色队伍 == character.队伍.玩家)
            {
                return true;
            }

            if (怪物.主人 != null && 怪物.主人.角色队伍 == character.队伍.玩家)
            {
                return true;
            }

            if (怪物.宠物主人 != null && 怪物.宠物主人.角色队伍 == character.队伍.玩家)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Per-group bucket used by the eviction routines. 总占位 is summed as members are added by
    /// 构建召唤物分组表.
    /// </summary>
    private class 召唤物分组信息
    {
        public List<character> 成员列表 = new List<character>();
        public int 总占位;

        public int 组内数量
        {
            get
            {
                return 成员列表 == null ? 0 : 成员列表.Count;
            }
        }
    }

    /// <summary>
    /// Sort record for one eviction candidate. The two selection routines fill its flags
    /// differently.
    /// </summary>
    private struct 回收候选
    {
        public character 目标角色;
        public int 候选占位;
        public int 分组总占位;
        public bool 高于均衡;
        public bool 可保留多样性;
        public bool 不超删;
    }

    /// <summary>
    /// 赋予怪物数据
    /// </summary>
    public void 应用宠物()
    {
        // Marking registration done first keeps Update from calling this again.
        已完成宠物注册 = true;
        //阵营
        角色队伍 = (主人 != null && 主人.角色队伍 == 队伍.怪物) ? 队伍.怪物 : 队伍.玩家;
        类型 = 角色类型.宠物;
        等待唤醒 = false;
        if (状态 == 角色状态.死亡)
        {
            状态 = 角色状态.闲置;
        }
        if (层级.Instance != null)
        {
            // Targets are searched in the opposing side's layer: player layer for monster-side
            // summons, enemy layer otherwise.
            目标层 = 角色队伍 == 队伍.怪物 ? 层级.Instance.玩家层 : 层级.Instance.敌人层;
        }
        同步阵营标签和层级();

        
        if (主人 != null)
        {
            火焰掌握 = 主人.true_火焰掌握;
            冰霜掌握 = 主人.true_冰霜掌握;
            雷电掌握 = 主人.true_雷电掌握;
            神圣掌握 = 主人.true_神圣掌握;
            黑暗掌握 = 主人.true_黑暗掌握;
            毒掌握 = 主人.true_毒掌握;
            宠物掌握 = 主人.true_宠物掌握;
            吸血 = 主人.true_吸血;
            反弹伤害 = 主人.true_伤害反弹;
            hp回复 = 主人.true_HP回复;
            mp回复 = 主人.true_MP回复;
            // Move speed becomes at least 70% of the master's. A master speed of 5 gives a floor
            // of 3.5.
            true_移动速度 = 移动速度 = Mathf.Max(移动速度, 主人.移动速度 * 0.7f);


            true_火焰掌握 = 火焰掌握;
            true_冰霜掌握 = 冰霜掌握;
            true_雷电掌握 = 雷电掌握;
            true_神圣掌握 = 神圣掌握;
            true_黑暗掌握 = 黑暗掌握;
            true_毒掌握 = 毒掌握;
            true_宠物掌握 = 宠物掌握;
            true_吸血 = 吸血;
            true_伤害反弹 = 反弹伤害;
            true_HP回复 = hp回复;
            true_MP回复 = mp回复;

            // ==================== 宠物BUFF (兜底机制) ====================
            // 如果宠物的攻击力较低（例如从野怪切换而来），则获得基础保底加成
            float 宠物平均攻 = (float)character.获取安全平均值(true_最大物理伤害, true_最小物理伤害);
            float 宠物平均魔 = (float)character.获取安全平均值(true_最大魔法伤害, true_最小魔法伤害);
            float 主人平均攻 = (float)character.获取安全平均值(主人.true_最大物理伤害, 主人.true_最小物理伤害);
            float 主人平均魔 = (float)character.获取安全平均值(主人.true_最大魔法伤害, 主人.true_最小魔法伤害);

            // 1. 野兽特效 (伤害加成)
            if (!跳过宠物基础兜底修正 && 种族 == 角色种族.野兽)
            {
                // 野兽宠物：无条件获得主人平均伤害 80% 的额外伤害
                long 野兽额外攻 = character.安全四舍五入到Long(主人平均攻 * 0.8);
                // Beasts always gain 80% of the master's average damage on top of their own, in
                // both base and true_ fields. A master averaging 300 physical adds 240.
                true_最小物理伤害 = character.SafeAddInt(true_最小物理伤害, 野兽额外攻); true_最大物理伤害 = character.SafeAddInt(true_最大物理伤害, 野兽额外攻);
                最小物理伤害 = character.SafeAddInt(最小物理伤害, 野兽额外攻); 最大物理伤害 = character.SafeAddInt(最大物理伤害, 野兽额外攻);

                long 野兽额外魔 = character.安全四舍五入到Long(主人平均魔 * 0.8);
                true_最小魔法伤害 = character.SafeAddInt(true_最小魔法伤害, 野兽额外魔); true_最大魔法伤害 = character.SafeAddInt(true_最大魔法伤害, 野兽额外魔);
                最小魔法伤害 = character.SafeAddInt(最小魔法伤害, 野兽额外魔); 最大魔法伤害 = character.SafeAddInt(最大魔法伤害, 野兽额外魔);
            }
            // 2. 常规宠物兜底 (非机械种族且属性太低时)
            else if (!跳过宠物基础兜底修正 && 种族 != 角色种族.机械 && (宠物平均攻 < 主人平均攻 / 2f || 宠物平均魔 < 主人平均魔 / 2f || true_防御 < 主人.true_防御 / 2f))
            {
                // A non-mechanical, non-beast pet whose physical or magic average is below half
                // the master's, or whose defence is below half, is overwritten rather than topped
                // up. Both ends of each range become the master's average / 1.5 (300 gives 200),
                // and defence becomes half the master's.
                float b1 = 主人平均攻 / 1.5f;
                true_最小物理伤害 = character.安全四舍五入到Long(b1); true_最大物理伤害 = character.安全四舍五入到Long(b1);
                最小物理伤害 = character.安全四舍五入到Long(b1); 最大物理伤害 = character.安全四舍五入到Long(b1);

                float b2 = 主人平均魔 / 1.5f;
                true_最小魔法伤害 = character.安全四舍五入到Long(b2); true_最大魔法伤害 = character.安全四舍五入到Long(b2);
                最小魔法伤害 = character.安全四舍五入到Long(b2); 最大魔法伤害 = character.安全四舍五入到Long(b2);

                true_防御 = character.安全四舍五入到Long(主人.true_防御 / 2.0); 防御 = character.安全四舍五入到Long(主人.true_防御 / 2.0);
            }

            暴击概率 = 主人.true_暴击概率; 暴击伤害 = 主人.true_暴击伤害; 
            true_暴击概率 = 暴击概率; true_暴击伤害 = 暴击伤害;
            闪避率 = 主人.true_闪避率;
            // Cooldown reduction starts at 1.5 times the master's before talent additions.
            冷却缩减 = 主人.true_冷却缩减 * 1.5f;

            // 统一使用 天赋管理器.获取天赋浮点加成 计算（配置驱动效果）
            if (天赋管理器.Instance != null)
            {
                // 捕食者尖牙：冷却缩减（"召唤物冷却缩减"）
                float 尖牙冷却加成 = 天赋管理器.Instance.获取天赋浮点加成(主人, "node_42_hnt_fangs");
                if (尖牙冷却加成 > 0)
                {
                    冷却缩减 += 尖牙冷却加成;
                }

                // 捕食者尖牙：召唤物伤害整数百分比
                int 尖牙伤害百分比 = 天赋管理器.Instance.获取天赋整数加成(主人, "node_42_hnt_fangs");
                if (尖牙伤害百分比 > 0)
                {
                    float 尖牙伤害倍率 = 1f + (尖牙伤害百分比 / 100f);
                    true_最小物理伤害 = character.安全四舍五入到Long((double)true_最小物理伤害 * 尖牙伤害倍率);
                    true_最大物理伤害 = character.安全四舍五入到Long((double)true_最大物理伤害 * 尖牙伤害倍率);
                    true_最小魔法伤害 = character.安全四舍五入到Long((double)true_最小魔法伤害 * 尖牙伤害倍率);
                    true_最大魔法伤害 = character.安全四舍五入到Long((double)true_最大魔法伤害 * 尖牙伤害倍率);
                    最小物理伤害 = character.安全四舍五入到Long((double)最小物理伤害 * 尖牙伤害倍率);
                    最大物理伤害 = character.安全四舍五入到Long((double)最大物理伤害 * 尖牙伤害倍率);
                    最小魔法伤害 = character.安全四舍五入到Long((double)最小魔法伤害 * 尖牙伤害倍率);
                    最大魔法伤害 = character.安全四舍五入到Long((double)最大魔法伤害 * 尖牙伤害倍率);
                }
            }

            // ==================== 被动技能相关 ====================
            if (主人.被动技能 != null) // 条件判断 (主人.被动技能 != null)
            {
                // 防腐剂：亡灵宠物按被动等级获得额外攻击
                if (种族 == 角色种族.亡灵 && 主人.被动技能.技能名字 == "防腐剂") // 条件判断 (种族 == 角色种族.亡灵 && 主人...
                {
                    // 15% per level: level 2 multiplies true_ damage by 1.3. The base damage
                    // fields are left as they are.
                    float 加成倍率 = 主人.被动技能.等级 * 0.15f; // 定义 加成倍率
                    true_最小物理伤害 = character.安全四舍五入到Long(true_最小物理伤害 * (1d + 加成倍率));
                    true_最大物理伤害 = character.安全四舍五入到Long(true_最大物理伤害 * (1d + 加成倍率));
                    true_最小魔法伤害 = character.安全四舍五入到Long(true_最小魔法伤害 * (1d + 加成倍率));
                    true_最大魔法伤害 = character.安全四舍五入到Long(true_最大魔法伤害 * (1d + 加成倍率));
                }

                // 控尸术：强化召唤物的"暴击率和暴伤"
                if (主人.被动技能.技能名字 == "控尸术") // 条件判断 (主人.被动技能.技能名字 == "控尸术")
                {
                    // Level 2 adds 0.16 crit chance and 0.35 crit damage to both base and true_
                    // fields.
                    暴击概率 += (10 + 主人.被动技能.等级 * 3) / 100f;
                    暴击伤害 += (15 + 主人.被动技能.等级 * 10) / 100f;
                    true_暴击概率 += (10 + 主人.被动技能.等级 * 3) / 100f;
                    true_暴击伤害 += (15 + 主人.被动技能.等级 * 10) / 100f;
                }

                // 野兽被动
                // 忠诚特训：野兽宠物增加暴击率和暴击伤害
                if (种族 == 角色种族.野兽 && 主人.被动技能.技能名字 == "忠诚特训") // 条件判断 (种族 == 角色种族.野兽 && 主人.被...
                {
                    // Level 3 adds 0.15 crit chance and 0.45 crit damage for beasts.
                    float 暴击加成 = 主人.被动技能.等级 * 0.05f; // 定义 暴击加成
                    float 暴伤加成 = 主人.被动技能.等级 * 0.15f; // 定义 暴伤加成
                    暴击概率 += 暴击加成;
                    暴击伤害 += 暴伤加成;
                    true_暴击概率 += 暴击加成;
                    true_暴击伤害 += 暴伤加成;
                }

                if (种族 == 角色种族.野兽 && 主人.被动技能.技能名字 == "战斗特训")
                {
                    // Adds a flat 50 per level to every physical and magic damage field, base and
                    // true_.
                    int 伤害加成 = 主人.被动技能.等级 * 50; // 定义 伤害加成
                    最小物理伤害 = character.SafeAddInt(最小物理伤害, 伤害加成);
                    最大物理伤害 = character.SafeAddInt(最大物理伤害, 伤害加成);
                    true_最小物理伤害 = character.SafeAddInt(true_最小物理伤害, 伤害加成);
                    true_最大物理伤害 = character.SafeAddInt(true_最大物理伤害, 伤害加成);

                    最小魔法伤害 = character.SafeAddInt(最小魔法伤害, 伤害加成);
                    最大魔法伤害 = character.SafeAddInt(最大魔法伤害, 伤害加成);
                    true_最小魔法伤害 = character.SafeAddInt(true_最小魔法伤害, 伤害加成);
                    true_最大魔法伤害 = character.SafeAddInt(true_最大魔法伤害, 伤害加成);
                }

                if (种族 == 角色种族.野兽 && 主人.被动技能.技能名字 == "生存特训")
                {
                    // Adds 100 per level to hp, maxhp, true_hp and true_maxHP.
                    int 血量加成 = 主人.被动技能.等级 * 100; // 定义 血量加成
                    hp = character.SafeAddInt(hp, 血量加成);
                    maxhp = character.SafeAddInt(maxhp, 血量加成);
                    true_hp = character.SafeAddInt(true_hp, 血量加成);
                    true_maxHP = character.SafeAddInt(true_maxHP, 血量加成);
                }

                
                if (主人.被动技能.技能名字 == "机械精通")
                {
                    // The percent is 20 plus 10 per level, so level 3 gives ×1.5 on true_ damage.
                    // It applies to any race.
                    float 伤害倍率 = 20f + 主人.被动技能.等级 * 10f; // 定义 伤害倍率
                    伤害倍率 /= 100f;
                    true_最大物理伤害 = character.安全四舍五入到Long(true_最大物理伤害 * (1d + 伤害倍率));
                    true_最小物理伤害 = character.安全四舍五入到Long(true_最小物理伤害 * (1d + 伤害倍率));
                    true_最大魔法伤害 = character.安全四舍五入到Long(true_最大魔法伤害 * (1d + 伤害倍率));
                    true_最小魔法伤害 = character.安全四舍五入到Long(true_最小魔法伤害 * (1d + 伤害倍率));
                }

                if (主人.被动技能.技能名字 == "修理工")
                {
                    // Regen gains 2 plus the passive level on both base and true_ HP regen.
                    int 回复加成 = 2 + 主人.被动技能.等级;
                    hp回复 += 回复加成;
                    true_HP回复 += 回复加成;
                }

                if (主人.被动技能.技能名字 == "污染")
                {
                    true_毒掌握 = character.SafeAddInt(true_毒掌握, 10 + 主人.被动技能.等级 * 5);
                }

                if (主人.被动技能.技能名字 == "癫狂")
                {
                    // The multiplier is 1.1 plus 0.03 per level, so level 5 gives ×1.25 on true_
                    // damage.
                    float 伤害倍率 = 0.1f + 主人.被动技能.等级 * 0.03f; // 定义 伤害倍率
                    伤害倍率 += 1;
                    true_最小物理伤害 = character.安全四舍五入到Long((double)true_最小物理伤害 * 伤害倍率);
                    true_最大物理伤害 = character.安全四舍五入到Long((double)true_最大物理伤害 * 伤害倍率);
                    true_最小魔法伤害 = character.安全四舍五入到Long((double)true_最小魔法伤害 * 伤害倍率);
                    true_最大魔法伤害 = character.安全四舍五入到Long((double)true_最大魔法伤害 * 伤害倍率);
                }
            }

            // 副手词条：死灵之书 - 亡灵召唤物获得伤害和生命加成
            if (种族 == 角色种族.亡灵 && 副手词条管理器.Instance != null)
            {
                float 死灵加成 = 副手词条管理器.Instance.检查死灵之书(主人); // 定义 死灵加成
                if (死灵加成 > 0)
                {
                    // Max HP is scaled as well, but current HP is only clamped to the new maximum,
                    // so the bonus does not heal the pet.
                    float 加成倍率 = 1 + 死灵加成; // 定义 加成倍率
                    true_最小物理伤害 = character.安全四舍五入到Long((double)true_最小物理伤害 * 加成倍率);
                    true_最大物理伤害 = character.安全四舍五入到Long((double)true_最大物理伤害 * 加成倍率);
                    true_最小魔法伤害 = character.安全四舍五入到Long((double)true_最小魔法伤害 * 加成倍率);
                    true_最大魔法伤害 = character.安全四舍五入到Long((double)true_最大魔法伤害 * 加成倍率);
                    最小物理伤害 = character.安全四舍五入到Long((double)最小物理伤害 * 加成倍率);
                    最大物理伤害 = character.安全四舍五入到Long((double)最大物理伤害 * 加成倍率);
                    最小魔法伤害 = character.安全四舍五入到Long((double)最小魔法伤害 * 加成倍率);
                    最大魔法伤害 = character.安全四舍五入到Long((double)最大魔法伤害 * 加成倍率);

                    true_maxHP = character.安全四舍五入到Long((double)true_maxHP * 加成倍率);
                    true_hp = System.Math.Min(true_hp, true_maxHP);
                    maxhp = character.安全四舍五入到Long((double)maxhp * 加成倍率);
                    hp = System.Math.Min(hp, maxhp);
                }
            }

            // 亡灵死亡祝福：宠物伤害倍率加成
            if (种族 == 角色种族.亡灵)
            {
                // Only multipliers above 1 are applied.
                float 死亡祝福倍率 = 幻化效果辅助.获取死亡祝福伤害倍率(主人); // 定义 死亡祝福倍率
                if (死亡祝福倍率 > 1f)
                {
                    true_最小物理伤害 = character.安全四舍五入到Long((double)true_最小物理伤害 * 死亡祝福倍率);
                    true_最大物理伤害 = character.安全四舍五入到Long((double)true_最大物理伤害 * 死亡祝福倍率);
                    true_最小魔法伤害 = character.安全四舍五入到Long((double)true_最小魔法伤害 * 死亡祝福倍率);
                    true_最大魔法伤害 = character.安全四舍五入到Long((double)true_最大魔法伤害 * 死亡祝福倍率);
                    最小物理伤害 = character.安全四舍五入到Long((double)最小物理伤害 * 死亡祝福倍率);
                    最大物理伤害 = character.安全四舍五入到Long((double)最大物理伤害 * 死亡祝福倍率);
                    最小魔法伤害 = character.安全四舍五入到Long((double)最小魔法伤害 * 死亡祝福倍率);
                    最大魔法伤害 = character.安全四舍五入到Long((double)最大魔法伤害 * 死亡祝福倍率);
                }
            }

            // 副手词条：游侠徽记 - 野兽召唤物获得闪避率加成
            if (种族 == 角色种族.野兽 && 副手词条管理器.Instance != null)
            {
                float 游侠加成 = 副手词条管理器.Instance.检查游侠徽记_闪避(主人); // 定义 游侠加成
                if (游侠加成 > 0)
                {
                    闪避率 += 游侠加成;
                    true_闪避率 += 游侠加成;
                }
            }

            // Talent effects are applied once per initialisation, after every stat change above,
            // so they see the boosted values.
            if (!已应用召唤物天赋)
            {
                TalentEffectHelper.应用召唤物天赋(主人, this);
                已应用召唤物天赋 = true;
            }
        }

        // 执行语句
        // 确保技能存在（没有的话再实例化）
        if (普攻 == null && 战技 == null && 终结技 == null) // 条件判断 (普攻 == null && 战技 == null && 终结技 == null)
        {
            // Skills are instantiated only when every active slot is empty.
            实例化技能(); // 执行语句
        }
        允许行为 = true; // 执行语句
        查找目标(); // 执行语句
        
        // 获取待释放技能
        // 执行语句
        获取待释放技能(); // 执行语句

        // Registration comes after stats and skills, so the cap enforcement right after already
        // counts this summon. The mirror-world override runs last, so its values are final.
        尝试注册玩家召唤物();
        强制限制玩家召唤物数量();
        镜世界镜像.尝试覆盖镜像召唤物数值(this, 主人);
    }

    public void 重置宠物生存计时()
    {
        宠物计时器 = 0f;
    }

    private void 尝试自动完成宠物注册()
    {
        // Runs every frame until 应用宠物 has run. A summon without 主人 adopts 宠物主人; one with neither
        // keeps waiting.
        if (已完成宠物注册 || 类型 != 角色类型.宠物)
        {
            return;
        }

        if (主人 == null && 宠物主人 != null)
        {
            主人 = 宠物主人;
        }

        if (主人 == null)
        {
            return;
        }

        应用宠物();
    }
    
    /// <summary>
    /// 更新方法，每帧调用并更新怪物状态
    /// 也会更新怪物的冷却时间、技能等
    /// </summary>
    public override void Update()
    {
        base.Update();
        尝试自动完成宠物注册();

        // 3秒回血，各属性差异化更新频率
        // 设置固定的更新频率，不再动态调整
        Monster更新计时器 += Time.deltaTime;
        // 如果距离上次更新的时间小于设定的更新间隔，则直接返回（相当于跳过这一帧的更新）
        if (Monster更新计时器 < Monster更新间隔)
            return;
        
        // The accumulated time, not the last frame's delta, drives every timer below, so a gap of
        // 0.25 s counts in full.
        float deltaTime = Monster更新计时器; // 保存实际经过的时间
        Monster更新计时器 = 0f; // 重置计时器
        
        // 增加3秒计时器
        计时器 += deltaTime;
        // Every 3 s, MP and HP regen are added and capped at their maxima. Under the pollution
        // rule in the rule shrine, the plain HP gain is replaced by the result of 外域管理.调整治疗量.
        if (计时器 > 3)
        {
            计时器 = 0;
            // 执行回复逻辑
            true_mp += mp回复;
            true_hp += hp回复;
            if (当前是外域污染法则治疗())
            {
                true_hp -= hp回复;
                true_hp += 外域管理.调整治疗量(hp回复, this);
            }
            if (true_mp > true_maxMP)
                true_mp = true_maxMP;
            if (true_hp > true_maxHP)
                true_hp = true_maxHP;
        }
        宠物计时器 += deltaTime;
        // 减少召唤物的生命时间
        if (类型 == 角色类型.宠物 && !是传奇BOSS &&  宠物计时器 > 1)
        {
            // Lifetime drops by 1 per accumulated second, for non-legendary summons only. Death
            // starts once it is negative, so a value of 20 lasts about 21 ticks.
            生存时间--;
            宠物计时器 = 0f;
            if (生存时间 < 0f && 状态 != 角色状态.死亡)
            {
                开始死亡();
            }
        }
        
        
        特殊行为计时器 += deltaTime;
        
        // Only legendary bosses run the special behaviour hook, once the interval is passed.
        if (特殊行为计时器 > 下次特殊行为时间 && 是传奇BOSS)
        {
            特殊行为计时器 = 0f;
            传奇BOSS特殊行为();
        }

        // Idle, non-legendary monsters that are allowed to act hand skill selection to DLC敌人AI增强
        // with the batched delta.
        if (!是传奇BOSS && 状态 == 角色状态.闲置 && 允许行为)
        {
            DLC敌人AI增强.尝试驱动技能(this, deltaTime);
        }
    }

    public void 统一重算怪物属性(
        bool 需要重新计算关卡等级 = true,
        bool 需要重新初始化属性 = true,
        bool 需要根据等级计算属性 = true)
    {
        // The steps run in this order because initialisation resets base values and the stat
        // formula reads level. Any step can be skipped by its flag.
        if (需要重新计算关卡等级)
        {
            // 1. 基础等级计算
            计算关卡等级();
        }

        if (需要重新初始化属性)
        {
            // 2. 重置基础属性
            初始化属性();
        }

        if (需要根据等级计算属性)
        {
            // 3. 统一计算
            根据等级计算属性();
        }
    }
    
    public override void 根据等级计算属性()
    {
        // 获取当前地图信息
        战斗画面 a = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        // b is the scene's enum ordinal, c the difficulty and d the layer floored at 1. All three
        // feed the formulas below.
        int b = (int)a.当前场景;
        int c = a.当前场景难度;
        int d = Mathf.Max(1, a.当前层数);

        // 冒险挑战模式：等级永远由 冒险等级 唯一决定
        if (是挑战BOSS)
        {
            int 冒险等级 = 获取冒险挑战有效等级(GamePlay.Instance.冒险等级);

            // 根据冒险等级设置对应的难度和层数
            c = 冒险等级 / 5; // 难度随冒险等级增加
            d = 冒险等级 * 2; // 层数随冒险等级增加

            // 确保低冒险等级有合理的怪物
            if (冒险等级 < 5)
            {
                b = 1; c = 1; d = 1;
            }
            if (冒险等级 < 10 && 冒险等级 > 5)
            {
                b = 2; c = 3;
            }
            if (冒险等级 < 15 && 冒险等级 > 10)
            {
                b = 4; c = 5;
            }
            if (冒险等级 < 20 && 冒险等级 > 15)
            {
                b = 5; c = 6;
            }
            if (冒险等级 < 25 && 冒险等级 > 20)
            {
                b = 6; c = 7;
            }
            if (冒险等级 < 25 && 冒险等级 > 20)
            {
                b = 7; c = 8;
            }
            if (冒险等级 < 30 && 冒险等级 > 25)
            {
                b = 8; c = 9;
            }
            if (冒险等级 < 35 && 冒险等级 > 30)
            {
                b = 9; c = 10;
            }
            if (冒险等级 < 40 && 冒险等级 > 35)
            {
                b = 10; c = 11;
            }
            if (冒险等级 > 40)
            {
                b = 11; c = 12;
            }
            // From level 30 up, the range table is superseded by 获取冒险BOSS目标强度参数, and level is
            // recomputed for that reference map.
            if (冒险等级 >= 30)
            {
                战斗画面.场景 目标场景;
                int 目标难度;
                int 目标层数;
                获取冒险BOSS目标强度参数(冒险等级, out 目标场景, out 目标难度, out 目标层数);
                b = (int)目标场景;
                c = 目标难度;
                d = 目标层数;
                level = 计算参考怪物等级(目标场景, 目标难度, 目标层数);
            }
        }

        //自增血量(最终)
        long maxHp;
        // With level 35, b = 1, c = 2, d = 10: maxHp = 50 + 1750 + 1000 + 1000 = 3800 and hp =
        // 15200; maxMp = 2780; max physical = 10 + 35·32/4 = 290, min 145; defence = 175.
        maxHp = (long)(50d + level * 50d + b * 1000d * (c - 1) + d * 100d);
        hp = maxHp * 4L;
        //自增蓝量(最终)
        long maxMp;
        maxMp = (long)(30d + level * 50d + b * 500d * (c - 1) + d * 50d);
        mp = maxMp;
            //自增魔物理伤害(最终)
        long attack;
        attack = (long)(10d + (double)level * (c * b + d * 3) / 4d);
        最大物理伤害 = attack;
        最小物理伤害 = (long)(最大物理伤害 * 0.5f);

        //自增魔法伤害(最终)
        long magicAttack;
        // Same inputs give (10 + 70 + 30) / 4 = 27.5, truncated to 27, and a minimum of 13.
        magicAttack = (long)((10d + (double)level * c * b + d * 3d) / 4d);
        最大魔法伤害 = magicAttack;
        最小魔法伤害 = (long)(最大魔法伤害 * 0.5f);
        
        //自增防御(等级*5)
        防御 = level * 5;

        //设置暴击概率(平衡：降低怪物基础暴击率，避免难度过高)
        暴击概率 = 0f;

        暴击伤害 = 0.15f;

        maxhp = hp;
        maxmp = mp;

        // 新手保护：前20层（冒险等级20以下）怪物属性削弱
        if (a.当前场景 == 战斗画面.场景.精灵之森 && a.当前层数 < 新手保护_冒险上限 && GamePlay.Instance.冒险等级 < 新手保护_冒险上限)
        {
            // Novice protection scales damage by the factor, applying it twice as hard to the
            // minimums, sets defence to 0 and scales HP. At layer 5 a max physical of 290 becomes
            // about 38.
            float factor = a.当前层数 < 10 ? 新手保护_强系数 : 新手保护_弱系数;
            最大物理伤害 = Mathf.Max(0, character.安全四舍五入到Int((double)最大物理伤害 * factor));
            最小物理伤害 = Mathf.Max(0, character.安全四舍五入到Int((double)最小物理伤害 * factor * 0.5));
            最大魔法伤害 = Mathf.Max(0, character.安全四舍五入到Int((double)最大魔法伤害 * factor));
            最小魔法伤害 = Mathf.Max(0, character.安全四舍五入到Int((double)最小魔法伤害 * factor * 0.5));
            防御 = 0;
            maxhp = Math.Max(1L, character.安全四舍五入到Long((double)maxhp * factor));
            hp = maxhp;
        }

        // 大于300等级的后期加强
        if (level > 后期起始等级 && !是挑战BOSS)
        {
            // At level 400, 后期倍率 is 1, so HP and MP are multiplied by 2.5, damage by 2.0 and
            // defence by 2.2.
            float 后期倍率 = (level - 后期起始等级) / 100f;
            float hp强化系数 = 1f + HP增长系数A * Mathf.Pow(后期倍率, HP增长指数B);
            float 伤害强化系数 = 1f + 伤害增长系数A * Mathf.Pow(后期倍率, 伤害增长指数B);
            float 防御强化 = 1f + 防御增长系数A * Mathf.Pow(后期倍率, 防御增长指数B);

            hp = (long)(hp * hp强化系数);
            mp = (long)(mp * hp强化系数);
            maxhp = hp;
            maxmp = mp;
            最大物理伤害 = Math.Max(1L, (long)(最大物理伤害 * 伤害强化系数));
            最小物理伤害 = Math.Max(1L, (long)(最小物理伤害 * 伤害强化系数));
            最大魔法伤害 = Math.Max(1L, (long)(最大魔法伤害 * 伤害强化系数));
            最小魔法伤害 = Math.Max(1L, (long)(最小魔法伤害 * 伤害强化系数));
            防御 = (long)(防御 * 防御强化);
            
        }

        if (是挑战BOSS)
        {
            int 冒险等级 = 获取冒险挑战有效等级(GamePlay.Instance.冒险等级);

            // Challenge bosses below level 30 get HP, MP and damage multiplied per level band.
            // Level 12 multiplies HP by 8 and max damage by 4.
            if (冒险等级 < 30)
            {
                // 冒险等级5-30：按区段增强
                if (冒险等级 < 10 && 冒险等级 >= 5)
                {
                    hp *= 4L;
                    mp *= 4L;
                    maxhp = hp;
                    maxmp = mp;
                    最大物理伤害 = (long)(最大物理伤害 * 3f);
                    最小物理伤害 *= 2;
                    最大魔法伤害 = (long)(最大魔法伤害 * 3f);
                    最小魔法伤害 *= 2;
                }
                if (冒险等级 < 20 && 冒险等级 >= 10)
                {
                    hp *= 8L;
                    mp *= 8L;
                    maxhp = hp;
                    maxmp = mp;
                    最大物理伤害 = (long)(最大物理伤害 * 4f);
                    最小物理伤害 *= 3;
                    最大魔法伤害 = (long)(最大魔法伤害 * 4f);
                    最小魔法伤害 *= 3;
                }
                if (冒险等级 < 50 && 冒险等级 >= 20)
                {
                    hp *= 12L;
                    mp *= 12L;
                    maxhp = hp;
                    maxmp = mp;
                    最大物理伤害 = (long)(最大物理伤害 * 6f);
                    最小物理伤害 *= 5;
                    最大魔法伤害 = (long)(最大魔法伤害 * 6f);
                    最小魔法伤害 *= 5;
                }
                
                // 冒险等级50+：大幅增强
                if (冒险等级 >= 50)
                {
                    hp *= 20L;
                    mp *= 20L;
                    maxhp = hp;
                    maxmp = mp;
                    最大物理伤害 = (long)(最大物理伤害 * 10f);
                    最小物理伤害 *= 5;
                    最大魔法伤害 = (long)(最大魔法伤害 * 10f);
                    最小魔法伤害 *= 5;
                }
            }
            // 冒险等级为30+（包括30）：不增强，按公式计算的值已经足够挑战
        }

        //等级转换成真实属性(最终)
        角色队伍 = character.队伍.怪物;
        // The team is set to the monster side here; 应用宠物 chooses the team again for summons.
        gameObject.tag = "Monster"; // 怪物阵营使用 Monster tag，确保某些特殊怪物（如初生生物）不会将其他怪物误认为我方而会相互攻击
        //设置BOSS属性

        // 根据怪物类型设置属性
        if (类型 == 角色类型.BOSS)
        {
            // Boss额外加成（第50层及以下）
            if (a.当前层数 <= 50)
            {
                // Boss通用强化
                hp *= 2L;
                // Bosses on layers up to 50 double HP, MP and all damage.
                mp *= 2L;
                最大物理伤害 = 最大物理伤害 * 2;
                最小物理伤害 = 最小物理伤害 * 2;
                最大魔法伤害 = 最大魔法伤害 * 2;
                最小魔法伤害 = 最小魔法伤害 * 2;

                maxhp = hp;
                maxmp = mp;
            }
            else if (a.当前场景 == 战斗画面.场景.精灵之森 && a.当前层数 < 新手保护_冒险上限)
            {
                // 新手地图BOSS：适度增强生命
                hp *= 4L;  // 强化生命到4倍
                mp *= 4L;
                最大物理伤害 = 最大物理伤害 * 2;
                最小物理伤害 = 最小物理伤害 * 2;
                最大魔法伤害 = 最大魔法伤害 * 2;
                最小魔法伤害 = 最小魔法伤害 * 2;

                maxhp = hp;
                maxmp = mp;
            }
            else
            {
                // BOSS强化系数（第50层以上）
                hp *= 10L;
                // Bosses on other layers: HP and MP ×10, max damage ×5, min damage ×4, defence
                // ×1.5.
                mp *= 10L;
                最大物理伤害 = 最大物理伤害 * 5;
                最小物理伤害 = 最小物理伤害 * 4;
                最大魔法伤害 = 最大魔法伤害 * 5;
                最小魔法伤害 = 最小魔法伤害 * 4;
                防御 = (long)(防御 * 1.5f);

                maxhp = hp;
                maxmp = mp;
            }
        }

        // 冒险挑战等级1统一削弱怪物属性到三分之一。
        // 执行语句
        if (是挑战BOSS && GamePlay.Instance != null && 获取冒险挑战有效等级(GamePlay.Instance.冒险等级) == 1) // 条件判断 (挑战BOSS && GamePlay.Instance != null && 获取冒险挑战有效等级(GamePlay.Instance.冒险等级) == 1)
        {
            // At adventure level 1, challenge bosses are cut to a third. Each value is floored at
            // 1, except defence at 0 and crit damage at 0.1.
            hp = Math.Max(1L, Mathf.RoundToInt(hp / 3f)); // 设置 hp
            mp = Math.Max(1L, Mathf.RoundToInt(mp / 3f)); // 设置 mp
            maxhp = Math.Max(1L, Mathf.RoundToInt(maxhp / 3f)); // 设置 maxhp
            maxmp = Math.Max(1L, Mathf.RoundToInt(maxmp / 3f)); // 设置 maxmp

            最大物理伤害 = Math.Max(1L, character.安全四舍五入到Long(最大物理伤害 / 3.0)); // 设置 最大物理伤害
            最小物理伤害 = Math.Max(1L, character.安全四舍五入到Long(最小物理伤害 / 3.0)); // 设置 最小物理伤害
            最大魔法伤害 = Math.Max(1L, character.安全四舍五入到Long(最大魔法伤害 / 3.0)); // 设置 最大魔法伤害
            最小魔法伤害 = Math.Max(1L, character.安全四舍五入到Long(最小魔法伤害 / 3.0)); // 设置 最小魔法伤害
            防御 = Math.Max(0L, Mathf.RoundToInt(防御 / 3f)); // 设置 防御

            暴击概率 = Mathf.Max(0f, 暴击概率 / 3f); // 设置 暴击概率
            暴击伤害 = Mathf.Max(0.1f, 暴击伤害 / 3f); // 设置 暴击伤害
            闪避率 = Mathf.Max(0f, 闪避率 / 3f); // 设置 闪避率
        }

        // 难度6及以上：按场景序号叠乘10%增益
        // 公式：倍率 = 1.1^(局部层数)，局部层数 = 场景序号 - 5（最低为0）
        if (!是挑战BOSS && a.当前场景难度 >= 6)
        {
            int 实际场景 = (int)(是挑战BOSS ? 战斗画面.场景.远古竞技场 : a.当前场景);
            // Difficulty 6 and above, outside challenges, uses 1.1 raised to (scene ordinal − 5,
            // floored at 0). At ordinal 8 that is 1.331, so HP ×5.324, damage ×0.587 and defence
            // ×1.5.
            int 局部层数 = Mathf.Max(0, 实际场景 - 5);
            float 增益倍率 = Mathf.Pow(1.1f, 局部层数);
            float lifeMult = 4f * 增益倍率;
            float atkDefMult = 0.441f * 增益倍率;
            hp = (long)(hp * lifeMult);
            maxhp = (long)(maxhp * lifeMult);
            最大物理伤害 = Math.Max(1L, (long)(最大物理伤害 * atkDefMult));
            最小物理伤害 = Math.Max(1L, (long)(最小物理伤害 * atkDefMult));
            最大魔法伤害 = Math.Max(1L, (long)(最大魔法伤害 * atkDefMult));
            最小魔法伤害 = Math.Max(1L, (long)(最小魔法伤害 * atkDefMult));
            防御 = Math.Max(1L, (long)(防御 * 1.5f));
        }

        // 冒险挑战BOSS：生命由扩展生命层决定
        if (是挑战BOSS && GamePlay.Instance != null)
        {
            // Challenge bosses get their HP layer, damage, defence and MP from the anchor tables;
            // other monsters align the extended HP layer with maxhp.
            应用冒险挑战BOSS重设计属性();
        }
        else
        {
            // 普通怪物的扩展生命层保持为 1，ExtraMaxHp 会随 maxhp 自动对齐
            以当前生命上限重置扩展层();
        }
        // 统一削弱怪物伤害倍率为 0.8，并下限为 1
        最大物理伤害 = Math.Max(1L, character.安全四舍五入到Long(最大物理伤害 * (double)怪物全局伤害系数));
        // Every monster's damage is scaled by 0.8 after all other multipliers, with a floor of 1.
        // A max of 290 becomes 232.
        最小物理伤害 = Math.Max(1L, character.安全四舍五入到Long(最小物理伤害 * (double)怪物全局伤害系数));
        最大魔法伤害 = Math.Max(1L, character.安全四舍五入到Long(最大魔法伤害 * (double)怪物全局伤害系数));
        最小魔法伤害 = Math.Max(1L, character.安全四舍五入到Long(最小魔法伤害 * (double)怪物全局伤害系数));
        // 冒险挑战 BOSS：生命派生自扩展生命层
        if (是挑战BOSS && GamePlay.Instance != null)
        {
            // Challenge bosses take maxhp from the true_maxHP set by the HP layer and clamp hp
            // into it. Other monsters push hp and maxhp into the true_ fields.
            maxhp = Math.Max(1L, true_maxHP);
            hp = character.ClampLong(true_hp, 0L, maxhp);
        }
        else
        {
            true_hp = hp;
            true_maxHP = maxhp;
        }
        // The remaining true_ fields are copied from the freshly computed base values.
        true_mp = mp;
        true_maxMP = maxmp;

        true_最小物理伤害 = 最小物理伤害;
        true_最大物理伤害 = 最大物理伤害;
        true_最小魔法伤害 = 最小魔法伤害;
        true_最大魔法伤害 = 最大魔法伤害;
        true_防御 = 防御;
        true_移动速度 = 移动速度;
        true_暴击概率 = 暴击概率;
        true_暴击伤害 = 暴击伤害;
        true_闪避率 = 闪避率;
    }

    private void 获取冒险BOSS目标强度参数(int 冒险等级, out 战斗画面.场景 目标场景, out int 目标难度, out int 目标层数)
    {
        冒险等级 = 获取冒险挑战有效等级(冒险等级);

        // 冒险 30–50 :: 黄昏庭院 → 北涯雪山
        // 冒险 50–100 :: 北涯雪山 → 远古竞技场，难度 1–6
        // 冒险 100+    :: 远古竞技场难度6，按冒险等级换算层数
        if (冒险等级 < 50)
        {
            // Below level 50 the scene is interpolated between the ordinals of 黄昏庭院 and 北涯雪山 at
            // difficulty 1, layer 1. From 50 to 99 it moves between 北涯雪山 and 远古竞技场 with difficulty
            // 1–6. From 100 on it stays at 远古竞技场, difficulty 6, and only the layer grows.
            if (冒险等级 <= 30)
            {
                目标场景 = 战斗画面.场景.黄昏庭院;
            }
            else
            {
                float 区段梯度 = Mathf.InverseLerp(30f, 50f, 冒险等级);
                int 场景索引 = Mathf.RoundToInt(Mathf.Lerp((float)(int)战斗画面.场景.黄昏庭院, (float)(int)战斗画面.场景.北涯雪山, 区段梯度));
                目标场景 = (战斗画面.场景)场景索引;
            }
            目标难度 = 1;
            目标层数 = 1;
        }
        else if (冒险等级 < 100)
        {
            // At level 75 the gradient is 0.5, and difficulty Lerp(1, 6, 0.5) = 3.5 rounds to 4.
            float 区段梯度 = Mathf.InverseLerp(50f, 100f, 冒险等级);
            int 场景索引 = Mathf.RoundToInt(Mathf.Lerp((float)(int)战斗画面.场景.北涯雪山, (float)(int)战斗画面.场景.远古竞技场, 区段梯度));
            目标场景 = (战斗画面.场景)场景索引;
            目标难度 = Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(1f, 6f, 区段梯度)), 1, 6);
            目标层数 = 1;
        }
        else
        {
            目标场景 = 战斗画面.场景.远古竞技场;
            目标难度 = 6;
            目标层数 = 计算冒险等级对应地狱S层数(冒险等级);
        }
    }

    private int 计算冒险等级对应地狱S层数(int 冒险等级)
    {
        // 按冒险等级分段线性换算远古竞技场层数，500 级以后每级 +5 层
        if (冒险等级 <= 100)
        {
            // Piecewise linear by band. Level 120 lies 0.4 into 100–150, giving 1 + 99·0.4 = 40.6,
            // rounded to 41. Above 500 each level adds 5 layers, so 600 maps to 2000.
            return 1;
        }
        if (冒险等级 <= 150)
        {
            return Mathf.RoundToInt(Mathf.Lerp(1f, 100f, Mathf.InverseLerp(100f, 150f, 冒险等级)));
        }
        if (冒险等级 <= 200)
        {
            return Mathf.RoundToInt(Mathf.Lerp(100f, 250f, Mathf.InverseLerp(150f, 200f, 冒险等级)));
        }
        if (冒险等级 <= 后期起始等级)
        {
            return Mathf.RoundToInt(Mathf.Lerp(250f, 500f, Mathf.InverseLerp(200f, 300f, 冒险等级)));
        }
        if (冒险等级 <= 400)
        {
            return Mathf.RoundToInt(Mathf.Lerp(500f, 1000f, Mathf.InverseLerp(300f, 400f, 冒险等级)));
        }
        if (冒险等级 <= 500)
        {
            return Mathf.RoundToInt(Mathf.Lerp(1000f, 1500f, Mathf.InverseLerp(400f, 500f, 冒险等级)));
        }
        return 1500 + (冒险等级 - 500) * 5;
    }

    private int 计算参考怪物等级(战斗画面.场景 场景, int 难度, int 层数)
    {
        return 计算怪物等级(场景, 难度, 层数);
    }

    /// <summary>
    /// 按场景、难度和层数计算怪物等级；外域、古神墓地和DLC场景使用各自的等级规则。
    /// </summary>
    private int 计算怪物等级(战斗画面.场景 场景, int 难度, int 层数)
    {
        int 动态等级;
        // Outland normal scenes, the ancient-god graveyard and DLC scenes take their level from
        // 外域管理 first. The base/multiplier formula runs only when those do not apply, or when their
        // try call returns false.
        if (外域管理.是外域普通场景(场景) && 外域管理.尝试计算外域怪物基础等级(场景, 难度, 层数, out 动态等级)) // 条件判断 (外域管理.是外域普通场景(场景))
        {
            return 动态等级; // 返回结果
        }

        if (场景 == 战斗画面.场景.古神墓地)
        {
            return 外域管理.获取古神墓地等级(难度); // 返回结果
        }
        if (外域管理.是DLC场景(场景) && 外域管理.尝试计算DLC怪物等级(难度, 层数, out 动态等级))
        {
            return 动态等级; // 返回结果
        }

        int 基础等级;
        int 倍数;
        获取场景基础等级与倍数(场景, out 基础等级, out 倍数);

        int 实际难度 = Mathf.Max(1, 难度);
        int 实际层数 = Mathf.Max(1, 层数);
        // Any difficulty above 3 resets the base to 40 whatever the scene. With base 10,
        // multiplier 2, difficulty 2 and layer 10: 10 + 20 + 5 = 35; difficulty 4 gives 40 + 60 +
        // 5 = 105.
        if (实际难度 > 3)
        {
            基础等级 = 40;
        }

        int 等级 = 基础等级 + (int)((实际难度 - 1) * 10f * 倍数) + (int)(
                   实际层数 * 0.5f);
        return Mathf.Max(1, 等级);
    }

    private int 获取怪物初始等级(战斗画面.场景 场景, int 难度)
    {
        int 场景索引 = Mathf.Clamp((int)场景, 0, 怪物初始等级表.GetLength(0) - 1);
        int 难度索引 = Mathf.Clamp(难度, 1, 6) - 1;
        return 怪物初始等级表[场景索引, 难度索引]; // 返回结果
    }

    private long 计算怪物后期加速等级(战斗画面.场景 场景, int 难度, int 层数)
    {
        int 超出层数 = Mathf.Max(0, 层数 - 怪物等级加速起始层);
        if (超出层数 <= 0)
        {
            return 0L; // 返回结果
        }

        int 场景索引 = Mathf.Clamp((int)场景, 0, 怪物初始等级表.GetLength(0) - 1);
        int 难度索引 = Mathf.Clamp(难度, 1, 6) - 1;
        float 地图成长系数 = 1f + 场景索引 * 地图成长递增系数;
        float 难度成长系数 = 1f + 难度索引 * 难度成长递增系数;
        return Mathf.FloorToInt(超出层数 * 怪物等级后期基础斜率 * 地图成长系数 * 难度成长系数); // 返回结果
    }

    private void 应用冒险挑战BOSS重设计属性()
    {
        int 冒险等级 = 获取冒险挑战有效等级(GamePlay.Instance.冒险等级);
        // Level 35 trace: early factor 0.25, anchor damage 0.825, product 0.206 (above the 0.12
        // floor), halved to 0.103. The defence factor then sits at its 0.75 floor and the MP
        // factor at 0.55.
        float 前期强度系数 = 计算冒险挑战前期强度系数(冒险等级);

        long 目标有效血量 = 计算冒险挑战最终有效血量(冒险等级);
        double 伤害参数 = 计算冒险挑战伤害倍率(冒险等级);

        // 伤害倍率乘以前期强度系数（下限 0.12），再统一减半
        伤害参数 = Math.Max(0.12d, 伤害参数 * 前期强度系数);
        伤害参数 = 伤害参数 * 0.5d;
        if (double.IsNaN(伤害参数) || double.IsInfinity(伤害参数))
        {
            伤害参数 = float.MaxValue;
        }

        float 伤害调整比例 = 伤害参数 > float.MaxValue ? float.MaxValue : (float)伤害参数;

        float 暴击调整 = Mathf.Lerp(0.75f, 3.5f, Mathf.Clamp01((伤害调整比例 - 0.45f) / 5f));
        // Above level 300 the defence factor grows further. At level 400 it is multiplied by 1.35.
        if (冒险等级 > 后期起始等级)
        {
            float 后期因子 = (冒险等级 - 300f) / 100f;
            暴击调整 *= 1f + 0.35f * Mathf.Pow(后期因子, 伤害增长指数B);
        }

        // ── 冒险挑战BOSS专属血层（生命层）────────────────
        应用冒险挑战血层(目标有效血量);

        // ── 冒险挑战BOSS专属伤害/防御 ────
        long 基础最终最大物理伤害 = ClampToPositiveLong(Math.Max(1L, 最大物理伤害) * 伤害参数);
        long 基础最终最小物理伤害 = ClampToPositiveLong(Math.Max(1L, 最小物理伤害) * 伤害参数);
        long 基础最终最大魔法伤害 = ClampToPositiveLong(Math.Max(1L, 最大魔法伤害) * 伤害参数);
        long 基础最终最小魔法伤害 = ClampToPositiveLong(Math.Max(1L, 最小魔法伤害) * 伤害参数);

        最大物理伤害 = Math.Max(1L, 基础最终最大物理伤害);
        最小物理伤害 = Math.Max(1L, 基础最终最小物理伤害);
        最大魔法伤害 = Math.Max(1L, 基础最终最大魔法伤害);
        最小魔法伤害 = Math.Max(1L, 基础最终最小魔法伤害);

        // 暴击调整 is used only here, as the defence multiplier.
        防御 = Math.Max(1L, ClampToPositiveLong((double)Math.Max(1L, 防御) * 暴击调整));

        // 魔法值按伤害倍率缩放（下限 0.55）
        double 魔法因子 = Math.Max(0.55d, 0.9d * 伤害参数);
        mp = Math.Max(1L, ClampToPositiveLong(Math.Max(1L, mp) * 魔法因子));
        maxmp = mp;
    }

    private float 计算冒险挑战前期强度系数(int 冒险等级)
    {
        // 前期强度系数：70 级以下为 0.25，250 级起为 1，中间分段线性过渡
        int 实际等级 = Mathf.Max(1, 冒险等级);
        // Level 85 is halfway through 70–100, giving 0.325.
        if (实际等级 <= 70)
        {
            return 0.25f;
        }

        if (实际等级 <= 100)
        {
            return Mathf.Lerp(0.25f, 0.4f, (实际等级 - 70) / 30f);
        }

        if (实际等级 <= 150)
        {
            return Mathf.Lerp(0.4f, 0.65f, (实际等级 - 100) / 50f);
        }

        if (实际等级 <= 250)
        {
            return Mathf.Lerp(0.65f, 1f, (实际等级 - 150) / 100f);
        }

        return 1f;
    }

    private void 应用冒险挑战血层(long 目标有效血量)
    {
        // Non-positive targets become 1. After the call, max HP is read back from true_maxHP and
        // current HP is clamped into it.
        long 血量层级 = 目标有效血量 < 1L ? 1L : 目标有效血量;

        // 扩展层严格等于目标有效血量
        设置扩展有效最大生命(血量层级, true);
        maxhp = Math.Max(1L, true_maxHP);
        hp = character.ClampLong(true_hp, 0L, maxhp);
    }
    /// <summary>
    /// Clamps any adventure level to 1..冒险挑战数值封顶等级. Every challenge formula in this class goes
    /// through it.
    /// </summary>
    public static int 获取冒险挑战有效等级(int 冒险等级)
    {
        // 冒险等级限制在 1 到 冒险挑战数值封顶等级 之间
        return Mathf.Clamp(冒险等级, 1, 冒险挑战数值封顶等级);
    }

    public static long 计算冒险挑战最终有效血量(int 冒险等级)
    {
        // Level 20 trace: anchor 2,000,000 ÷ 15 = 133,333; ÷ 15 again (level ≤ 500) = 8,889; × 2/3
        // = 5,926. Level 1 gives 889.
        int 实际等级 = 获取冒险挑战有效等级(冒险等级);

        // 锚点血量除以下调倍率；500 级及以下再除以 15；最后整体 ×2/3
        double 原始血量 = 计算冒险挑战目标有效血量_原始(实际等级);
        double 锚点下调 = 获取冒险挑战生命下调倍率_静态(实际等级);
        double 最终 = 原始血量 / 锚点下调;
        if (实际等级 <= 500)
        {
            最终 /= 15.0;
        }
        最终 = 最终 * 2.0 / 3.0;
        long 最终有效血量 = ClampToPositiveLong(最终);
        if (最终有效血量 > 冒险挑战最终有效血量上限)
        {
            最终有效血量 = 冒险挑战最终有效血量上限;
        }

        return 最终有效血量;
    }

    // 硬编码锚点（等级→血量）
    private static readonly int[] 冒险挑战血量锚点等级 = { 1, 20, 50, 100, 150, 200, 250, 300, 400, 500 };
    /// <summary>
    /// HP values paired index for index with 冒险挑战血量锚点等级. Both arrays must keep the same length and
    /// ascending levels for the interpolation loop.
    /// </summary>
    private static readonly double[] 冒险挑战血量锚点数值 =
    {
        300000d,          // 1
        2000000d,         // 20
        8000000d,         // 50
        40000000d,        // 100
        150000000d,       // 150
        450000000d,       // 200
        1100000000d,      // 250
        2200000000d,      // 300
        4200000000d,      // 400
        7600000000d       // 500
    };

    // 硬编码锚点（等级→伤害倍率）
    private static readonly int[] 冒险挑战伤害锚点等级 = { 1, 20, 50, 100, 150, 200, 250, 300, 400, 500 };
    /// <summary>
    /// Damage multipliers paired index for index with 冒险挑战伤害锚点等级.
    /// </summary>
    private static readonly float[] 冒险挑战伤害锚点倍率 = { 0.45f, 0.65f, 1f, 1.25f, 1.4f, 1.6f, 2.1f, 2.6f, 4.25f, 6.5f };

    private static double 计算冒险挑战目标有效血量_原始(int 冒险等级)
    {
        int 实际等级 = 获取冒险挑战有效等级(冒险等级);
        int 锚点下界 = 冒险挑战血量锚点等级[0];
        double 锚点下界值 = 冒险挑战血量锚点数值[0];
        if (实际等级 <= 锚点下界)
        {
            return 锚点下界值;
        }

        for (int i = 0; i < 冒险挑战血量锚点等级.Length - 1; i++)
        {
            int 左端 = 冒险挑战血量锚点等级[i];
            int 右端 = 冒险挑战血量锚点等级[i + 1];
            double 左值 = 冒险挑战血量锚点数值[i];
            double 右值 = 冒险挑战血量锚点数值[i + 1];
            if (实际等级 <= 右端)
            {
                // Between anchors the value is interpolated in log space with a smoothstep weight.
                // Level 35 sits halfway between 20 and 50, so t = 0.5 yields the geometric mean
                // √(2e6·8e6) = 4,000,000.
                double t = (double)(实际等级 - 左端) / (double)(右端 - 左端);
                double 平滑 = Smooth01(t);
                return Math.Exp(Math.Log(左值) + (Math.Log(右值) - Math.Log(左值)) * 平滑);
            }
        }

        // 超过硬编码上限 500：每 100 级 ×1.1 复合
        int 上限 = 冒险挑战血量锚点等级[冒险挑战血量锚点等级.Length - 1];
        double 上限值 = 冒险挑战血量锚点数值[冒险挑战血量锚点数值.Length - 1];
        // Past level 500 the value grows by 10% per 100 levels, continuously. Level 600 gives
        // 8.36e9.
        double n = (实际等级 - 上限) / 100.0;
        double 结果 = 上限值 * Math.Pow(1.1, n);
        return 结果;
    }

    // 生命下调倍率
    private static double 获取冒险挑战生命下调倍率_静态(int 冒险等级)
    {
        // Divisor for the raw anchor HP. Combined with the extra ÷15 up to level 500, levels up to
        // 30 are divided by 225 in total.
        int 实际等级 = Mathf.Max(1, 冒险等级);
        if (实际等级 <= 30)
        {
            return 15d;
        }

        if (实际等级 <= 100)
        {
            return 10d;
        }

        if (实际等级 <= 200)
        {
            return 6d;
        }

        if (实际等级 <= 400)
        {
        return 3d;
        }

        if (实际等级 <= 500)
        {
        return 2d;
        }
        return 1d;
    }
    
    // 伤害调整
    private double 计算冒险挑战伤害倍率(int 冒险等级)
    {
        int 实际等级 = 获取冒险挑战有效等级(冒险等级);

        // 锚点下界
        if (实际等级 <= 冒险挑战伤害锚点等级[0])
        {
            return 冒险挑战伤害锚点倍率[0];
        }

        // 锚点之间平滑插值
        for (int i = 0; i < 冒险挑战伤害锚点等级.Length - 1; i++)
        {
            int 左端 = 冒险挑战伤害锚点等级[i];
            int 右端 = 冒险挑战伤害锚点等级[i + 1];
            float 左倍率 = 冒险挑战伤害锚点倍率[i];
            float 右倍率 = 冒险挑战伤害锚点倍率[i + 1];
            if (实际等级 <= 右端)
            {
                // Linear interpolation with a smoothstep weight: level 35 gives 0.65 + 0.35·0.5 =
                // 0.825.
                float 平滑进度 = Smooth01((float)(实际等级 - 左端) / (float)(右端 - 左端));
                return Mathf.Lerp(左倍率, 右倍率, 平滑进度);
            }
        }

        // 超过硬编码上限 500：每 100 级 ×1.75 复合
        int 上端 = 冒险挑战伤害锚点等级[冒险挑战伤害锚点等级.Length - 1];
        double 上端倍率 = 冒险挑战伤害锚点倍率[冒险挑战伤害锚点倍率.Length - 1];
        // Past level 500 the multiplier compounds by 75% per 100 levels: level 700 gives 6.5·1.75²
        // ≈ 19.9. Results beyond float range are capped at float.MaxValue.
        double n = (实际等级 - 上端) / 100.0;
        double 结果 = 上端倍率 * Math.Pow(1.75, n);
        // 只设置上限防止溢出
        if (double.IsNaN(结果) || double.IsInfinity(结果) || 结果 > float.MaxValue)
        {
            return float.MaxValue;
        }
        return 结果;
    }

    private static float Smooth01(float t)
    {
        // S 曲线（smoothstep）：起终点平缓、中段稍快
        float clamped = Mathf.Clamp01(t);
        // The input is clamped to [0, 1] first. t = 0.25 gives 0.15625 and t = 0.5 gives 0.5.
        return clamped * clamped * (3f - 2f * clamped);
    }

    private static double Smooth01(double t)
    {
        // Double overload used by the log-space HP interpolation.
        double clamped = t < 0d ? 0d : (t > 1d ? 1d : t);
        return clamped * clamped * (3d - 2d * clamped);
    }

    private static long ClampToPositiveLong(double value)
    {
        // NaN and anything below 1 map to 1; infinity and values beyond the long range map to
        // long.MaxValue; everything else is rounded.
        if (double.IsNaN(value))
        {
            return 1L;
        }

        if (double.IsInfinity(value))
        {
            return long.MaxValue;
        }

        if (value < 1d)
        {
            return 1L;
        }

        // 超出 long 范围时直接取最大值
        const double 血量上限 = 9.223372036854776E+18;
        if (value > 血量上限)
        {
            return long.MaxValue;
        }

        return (long)Math.Round(value);
    }

    private void 获取场景基础等级与倍数(战斗画面.场景 场景, out int 基础等级, out int 倍数)
    {
        // Scenes not listed in the switch keep base 1 and multiplier 1.
        基础等级 = 1;
        倍数 = 1;

        switch (场景)
        {
            case 战斗画面.场景.精灵之森:
                基础等级 = 1;
                倍数 = 1;
                break;
            case 战斗画面.场景.旧镇:
                基础等级 = 10;
                倍数 = 2;
                break;
            case 战斗画面.场景.女妖花园:
                基础等级 = 20;
                倍数 = 3;
                break;
            case 战斗画面.场景.黄昏庭院:
                基础等级 = 30;
                倍数 = 4;
                break;
            case 战斗画面.场景.血族古堡:
                基础等级 = 40;
                倍数 = 5;
                break;
            case 战斗画面.场景.北涯雪山:
                基础等级 = 50;
                倍数 = 6;
                break;
            case 战斗画面.场景.荒蛮草原:
                基础等级 = 60;
                倍数 = 7;
                break;
            case 战斗画面.场景.永夜暗泽:
                基础等级 = 70;
                倍数 = 8;
                break;
            case 战斗画面.场景.闹鬼农场:
                基础等级 = 80;
                倍数 = 9;
                break;
            case 战斗画面.场景.绿洲镇:
                基础等级 = 90;
                倍数 = 10;
                break;
            case 战斗画面.场景.孢子祖地:
                基础等级 = 100;
                倍数 = 11;
                break;
            case 战斗画面.场景.天神塔遗迹:
                基础等级 = 110;
                倍数 = 12;
                break;
            case 战斗画面.场景.远古竞技场:
                基础等级 = 120;
                倍数 = 13;
                break;
            case 战斗画面.场景.创世塔:
                基础等级 = 220;
                倍数 = 24;
                break;
            case 战斗画面.场景.规则神殿:
                基础等级 = 240;
                倍数 = 26;
                break;
            case 战斗画面.场景.古神墓地:
                基础等级 = 300;
                倍数 = 32;
                break;
        }
    }

    private bool 当前是外域污染法则治疗()
    {
        // True only in the rule-shrine instance under the pollution rule while HP regen is
        // positive.
        return 外域管理.当前副本 == 外域管理.外域副本.法则神殿
                && 外域管理.获取法则() == 外域管理.法则类型.污染法则
                && hp回复 > 0;
    }

    public override void OnDestroy()
    {
        // Tweens on this transform are killed without completing, before deregistration and base
        // cleanup.
        DG.Tweening.DOTween.Kill(transform, false);

        注销玩家召唤物();

        // 清理引用
        // 怪物引用Player作为主人（用于召唤物/宠物）
        base.OnDestroy();
        // 主人 is cleared only after base.OnDestroy has run.
        主人 = null;
    }

    private static int ClampToInt(long value)
    {
        if (value > int.MaxValue)
        {
            return int.MaxValue;
        }

        if (value < int.MinValue)
        {
            return int.MinValue;
        }

        return (int)value;
    }
}
