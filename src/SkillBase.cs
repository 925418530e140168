/*
 * Runs one character skill as a Unity component. Update moves the cooldown counter CDkey toward
 * CDtime. Once CDkey has reached CDtime, 开始释放技能 resets it, charges MP and fires equipment, affix
 * and talent hooks, then starts the 释放技能 coroutine, which spawns pooled projectile prefabs. Each
 * spawned 子弹Base is wired the same way: 初始化, ownership through 设置子弹归属, per-level growth from the
 * sibling 技能成长 component, and talent bonuses; summon skills instead build a Monster whose stats
 * come from the caster through 创建并初始化宠物. The cast path and the coroutine share 本次奥术涌动加成, which is
 * set while charging MP and consumed by the next spawn, and 待处理酒仙额外释放次数, which marks a queued
 * extra cast so 释放技能 skips its transform effects and 连击 roll. 生成描述 builds the localized tooltip
 * into 完整描述, and a set bonus flies a temporary sword along a DOTween path through nearby enemies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using static EquipBase;
using System.Text;


/// <summary>
/// Sits on a skill object under a character's skill table. OnEnable takes the grandparent's
/// character as 释放者 when none was assigned, and Update and every cast path return early while 释放者
/// is null.
/// </summary>
public class SkillBase : MonoBehaviour
{

    //技能描述用于补充动态数值,局部函数说明描述
    public enum 技能类型
    {
        /// <summary>
        /// Besides labelling the skill, 召唤 makes 无需目标距离判定 return true. 魔法 switches the set-bonus
        /// flying sword from physical to magic average damage.
        /// </summary>
        物理,
        魔法,
        召唤
    }

    /// <summary>
    /// 播放动画 maps each value to a SPUM attack animation index. In native animation mode the value is
    /// ignored and the generic attack trigger is used.
    /// </summary>
    public enum 攻击动画
    {
        普攻近战,
        技能近战,
        普攻射箭,
        技能射箭,
        普攻施法,
        技能施法
    }
    /// <summary>
    /// The ordinal matters: (int)技能种类 == 0, which is 普攻, selects the basic-attack MP formula. 战技
    /// and 终结技 set the type multiplier to 2 and 3 in both the real and the displayed cost.
    /// </summary>
    public enum 种类
    {
        普攻,
        战技,
        终结技
    }
    /// <summary>
    /// 近战 nudges each spawned bullet 0.1 scene units forward and mirrors it by a 180° Y rotation
    /// instead of using the computed Z angle. The other values only choose the range label in 生成描述.
    /// </summary>
    public enum 距离
    {
        近战,
        中近,
        中距离,
        远程,
        全屏
    }

    /// <summary>
    /// The underlying integer is the attack multiplier itself. 应用宠物基础属性 casts it to int when 使用倍率档
    /// is set, so 稀少 multiplies the inherited owner attack by 5.
    /// </summary>
    public enum 宠物倍率档
    {
        常规 = 3,
        稀少 = 5,
        精英终结技 = 20
    }

    /// <summary>
    /// Chooses the branch in 应用宠物基础属性 that decides how the owner's physical and magic attack ranges
    /// feed the pet's two damage ranges.
    /// </summary>
    public enum 宠物继承类型
    {
        机械双攻分离,
        双攻平均继承,
        物理继承,
        魔法继承
    }

    /// <summary>
    /// Flags so that several masteries can be combined. 计算附加掌握总值 adds the owner's value for every
    /// set bit; for example 黑暗掌握 | 火焰掌握 sums dark and fire mastery.
    /// </summary>
    [System.Flags]
    public enum 宠物附加掌握类型
    {
        无 = 0,
        宠物掌握 = 1,
        黑暗掌握 = 2,
        神圣掌握 = 4,
        火焰掌握 = 8
    }

    /// <summary>
    /// 属性类型技能通用计算：额外基础=等级*基础/5，显示/实际增伤=(基础+额外基础)*1.5f
    /// 对应计算公式：等级*基础/5*1.5f+基础*1.5f
    /// </summary>
    public const float 属性增伤伤害倍率 = 1.5f;
    //技能名
    public string 技能名;

    //CD
    public float CDkey;
    /// <summary>
    /// Accumulates Time.deltaTime between cooldown ticks. The whole accumulated value is applied as
    /// elapsed time when a tick fires, so no time is lost by ticking less often than every frame.
    /// </summary>
    private float 冷却更新计时器;
    /// <summary>
    /// The interval between cooldown updates, in seconds.
    /// </summary>
    private const float 冷却更新间隔 = 0.1f;
    /// <summary>
    /// Frame number of the most recent successful cast. It is readable from outside and only
    /// written inside 开始释放技能.
    /// </summary>
    public int 最近施法帧 { get; private set; } = -1;
    // disable cooldown reduction mechanism if true (used by 永动机)
    [System.NonSerialized]
    public bool 忽略冷却缩减;
    /// <summary>
    /// Set in 开始释放技能 when an arcane surge is consumed, which doubles that cast's MP cost. 释放技能 then
    /// adds 0.8 to the damage bonus ratio and clears the flag, so only one spawn benefits.
    /// </summary>
    private bool 本次奥术涌动加成 = false;
    /// <summary>
    /// Used twice: as the minimum seconds between two accepted casts, and as the player's cooldown
    /// tick interval in Update.
    /// </summary>
    private const float 最短施法间隔 = 0.05f;
    private const bool 开启MP调试日志 = false;
    //技能CD时间
    [Range(0.5f, 60)] public float CDtime = 2;

    //技能等级
    [Range(1, 10)] public int 等级 = 1;
    /// <summary>
    /// Base projectile count before talent, affix and off-hand additions. 获取实际子弹数量 never returns
    /// less than 1.
    /// </summary>
    [Range(1, 50)] public int 子弹数量 = 1;

    /// <summary>
    /// Together with 上次施法时间, this rejects a second 开始释放技能 in the same frame or within 最短施法间隔
    /// seconds. Only successful casts update the two values.
    /// </summary>
    private int 上次施法帧 = -1;
    private float 上次施法时间 = -999f;
    /// <summary>
    /// Incremented by 延迟酒仙连发释放技能 just before it starts 释放技能, and decremented on entry to 释放技能. A
    /// positive value therefore marks the coroutine run as the extra cast.
    /// </summary>
    private int 待处理酒仙额外释放次数;
    /// <summary>
    /// Orbiting sword bullets currently alive for 环绕剑. Dead entries are pruned before every
    /// redistribution, and new spawns stop at 15 live entries.
    /// </summary>
    private readonly List<子弹Base> _环绕剑活跃子弹 = new List<子弹Base>();

    //物理伤害倍率
    public long 物理附加伤害倍率;
    /// <summary>
    /// Switches behaviour in several places, not only labels: 召唤 skips the target distance check,
    /// and 魔法 makes the set-bonus flying sword average magic instead of physical damage.
    /// </summary>
    public 技能类型 类型;
    /// <summary>
    /// Drives the MP cost multiplier, the time-hourglass check for 终结技, and the pet basic-attack
    /// cooldown speed-up for 普攻.
    /// </summary>
    public 种类 技能种类;
    [TextArea(2, 10)]
    public string 主描述;
    /// <summary>
    /// Written by 生成描述, which sets it to the assembled base description at the end.
    /// </summary>
    public string 完整描述;
    /// <summary>
    /// Base MP cost for non-basic skills. 开始释放技能 adds the level term to it, while basic attacks
    /// ignore it and use 3 + (等级 - 1).
    /// </summary>
    public int 消耗;
    //子弹
    public GameObject 子弹;
    public Sprite icon;
    //释放这个技能的角色
    public character 释放者;

    /// <summary>
    /// Read only by 播放动画 and only in SPUM mode.
    /// </summary>
    public 攻击动画 释放动画;
    //释放距离
    public 距离 攻击距离;
    //【攻击子弹与技能范围】等待释放子弹时间
    public float 等待释放子弹时间 = 0.5f;

    /// <summary>
    /// When set and a target exists, only the first bullet of each volley (i == 0) is rotated
    /// toward the target; later bullets use facing plus 朝向角度 and 加角度.
    /// </summary>
    public bool 朝向目标;
    //开始释放的角度变化
    [Range(0, 360)]
    public int 朝向角度;
    //每个子弹增加的角度
    [Range(-45, 45)]
    public int 加角度;

    //子弹间隔时间
    [Range(0f, 1)]
    public float 子弹间隔;
    //偏移量
    public Vector2 子弹偏移;

    public float 临时伤害倍率 = 1f;
    //可用职业
    public List<character.职业> 可用职业;

    /// <summary>
    /// Copied to each spawned bullet's 允许释放技能计时 in 同步子级 and in the direct spawn path of 释放技能.
    /// </summary>
    public float 延迟子弹释放 = 0f;

    //释放音效
    public AudioClip 释放音效;
    //是否是治疗技能
    public bool 是治疗技能 = false;

    /// <summary>
    /// Skill names exempt from the target distance check, in addition to every summon skill and
    /// every skill with 是治疗技能 set.
    /// </summary>
    private static readonly HashSet<string> 无需目标距离技能名集合 = new HashSet<string>
    {
        "白骨护甲",
        "炽热护甲",
        "肾上腺素",
        "精灵王祝福",
        "神圣护甲",
        "魔法护盾",
        "雷霆铠甲",
        "战吼",
        "天军犒赏",
        "龙宫金钟",
        "神虹祝福",
        "烬火回春"
    };

    /// <summary>
    /// Skills whose bullets never get 强制木桩统计命中 while the training dummy is recording. Bullets under
    /// a 雷电领域伤害控制 are excluded separately.
    /// </summary>
    private static readonly HashSet<string> 跳过强制木桩统计技能名 = new HashSet<string>
    {
        "雷电领域",
        "火焰雨",
        "凋零领域",
        "剑刃风暴",
        "燃烧光环"
    };

    /// <summary>
    /// Multiplied by the scene scale and used as an absolute world Y, so 凋零领域 spawns at the same
    /// height whatever the caster's height.
    /// </summary>
    private const float 凋零领域固定Y = -2.7f;
    /// <summary>
    /// Scaled offset added to the anchor's Y for 雷电领域, both in the spawn loop and in 获取雷电领域生成坐标.
    /// </summary>
    private const float 雷电领域相对Y偏移 = -0.15f;

    /// <summary>
    /// Lazily filled by 获取释放者Monster and cleared in OnEnable, so a re-enabled skill looks the
    /// component up again.
    /// </summary>
    private Monster _缓存释放者Monster;
    private float _缓存额外冷却缩减;
    private int _缓存外神主人被动等级;
    private float _缓存机械系统升级加成;
    /// <summary>
    /// Next Time.time at which 刷新冷却修正缓存 may recompute. Setting it to -1 forces the next call to
    /// recompute.
    /// </summary>
    private float _下次冷却修正刷新时间 = -1f;
    private const float 冷却修正缓存间隔 = 0.25f;

    /// <summary>
    /// Removes dead or inactive blades, then spaces the rest evenly on a circle around the caster.
    /// With three live blades the step is 2π/3, so they sit at 0, about 2.09 and about 4.19
    /// radians. The position is anchor offset plus 0.2 in Y, multiplied by the scene scale.
    /// </summary>
    private void 重新分布环绕剑()
    {
        // Requires the settings UI because the scene scale is read from it; without it nothing is
        // moved or pruned.
        if (技能名 != "环绕剑" || 释放者 == null || 层级.Instance == null || 层级.Instance.设置UI == null)
        {
            return;
        }

        // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
        for (int i = _环绕剑活跃子弹.Count - 1; i >= 0; i--)
        {
            子弹Base 子弹 = _环绕剑活跃子弹[i];
            if (子弹 == null || 子弹.已销毁 || 子弹.gameObject == null || !子弹.gameObject.activeInHierarchy)
            {
                _环绕剑活跃子弹.RemoveAt(i);
            }
        }

        int 活跃数量 = _环绕剑活跃子弹.Count;
        if (活跃数量 <= 0)
        {
            return;
        }

        float 缩放 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
        float 角度步长 = Mathf.PI * 2f / 活跃数量;
        for (int i = 0; i < 活跃数量; i++)
        {
            子弹Base 子弹 = _环绕剑活跃子弹[i];
            if (子弹 == null || 子弹.已销毁)
            {
                continue;
            }

            // Writes the new start angle back to the bullet as well as placing it, so the bullet's
            // own orbit continues from the even spacing.
            float 角度 = 子弹.环绕初始角度 = 角度步长 * i;
            // Falls back to 0.8 when a bullet carries no usable radius, which matches the initial
            // ring radius used when 环绕剑 spawns.
            float 半径 = 子弹.环绕半径 > 0.01f ? 子弹.环绕半径 : 0.8f;
            Vector2 偏移 = new Vector2(Mathf.Cos(角度), Mathf.Sin(角度)) * 半径 + (Vector2)释放者.锚点偏移;
            偏移.y += 0.2f;
            子弹.transform.position = (Vector3)((Vector2)释放者.transform.position + 偏移 * 缩放);
        }
    }
    /// <summary>
    /// Returns the sibling 技能成长 component, or null when there is none, after making sure it has its
    /// layer references and points back at this skill. Each caller that reads growth values goes
    /// through here first.
    /// </summary>
    private 技能成长 获取并修复技能成长()
    {
        技能成长 成长 = GetComponent<技能成长>();
        if (成长 != null)
        {
            成长.确保层级引用();
            if (成长.技能 == null)
            {
                成长.技能 = this;
            }
        }
        return 成长;
    }
    
    private void OnEnable()
    {
        
        // A CDkey of 0 or less is treated as a full cooldown, so an enabled skill starts ready to
        // cast.
        if (CDkey <= 0f) CDkey = CDtime;

        // Guards every step of the parent chain before reading the grandparent's character.
        if (释放者 == null && transform.parent && transform.parent.parent
            && transform.parent.parent.GetComponent<character>())
        {
            释放者 = transform.parent.parent.GetComponent<character>();
        }
        // Clears the cached Monster and forces a cooldown-modifier refresh, because the caster may
        // have changed while the skill was disabled.
        _缓存释放者Monster = null;
        _下次冷却修正刷新时间 = -1f;
        获取并修复技能成长();
    }

    private Monster 获取释放者Monster()
    {
        if (_缓存释放者Monster == null && 释放者 != null)
        {
            _缓存释放者Monster = 释放者.GetComponent<Monster>();
        }
        return _缓存释放者Monster;
    }

    /// <summary>
    /// Tells whether the caster's art faces left at a positive X scale. SPUM art counts as
    /// left-facing, and so does any character whose 朝向右 is false. With no caster, left is assumed.
    /// </summary>
    private bool 释放者素材默认朝左()
    {
        if (释放者 == null)
        {
            return true;
        }
        return 释放者.模式 == character.动画模式.SPUM || !释放者.朝向右;
    }
    /// <summary>
    /// Derives the current facing from the sign of localScale.x relative to the art's default
    /// direction. For left-default art, a scale of +1 means facing left and -1 means facing right;
    /// for right-default art it is the other way round.
    /// </summary>
    private bool 释放者当前朝向左()
    {
        if (释放者 == null)
        {
            return false;
        }
        float localScaleX = 释放者.transform.localScale.x;
        // A scale of almost zero carries no sign, for example during a flip tween. In that case
        // the facing is taken from which side the target stands on, or from the art default when
        // there is no target.
        if (Mathf.Abs(localScaleX) <= 0.0001f)
        {
            if (释放者.目标 != null)
            {
                return 释放者.目标.transform.position.x < 释放者.transform.position.x;
            }
            return 释放者素材默认朝左();
        }
        if (释放者素材默认朝左())
        {
            return localScaleX > 0f;
        }
        return localScaleX < 0f;
    }
    /// <summary>
    /// Returns -1 for left and +1 for right. Callers multiply horizontal offsets by it so that
    /// spawn shifts follow the caster's facing.
    /// </summary>
    private float 获取释放者水平朝向符号()
    {
        return 释放者当前朝向左() ? -1f : 1f;
    }
    /// <summary>
    /// Recomputes, at most once every 0.25 seconds, the talent cooldown reduction, the outer-god
    /// owner passive level and the mechanical upgrade bonus that Update uses on every tick. With no
    /// caster, all three are zeroed immediately, without throttling.
    /// </summary>
    private void 刷新冷却修正缓存()
    {
        if (释放者 == null)
        {
            _缓存额外冷却缩减 = 0f;
            _缓存外神主人被动等级 = 0;
            _缓存机械系统升级加成 = 0f;
            return;
        }

        if (Time.time < _下次冷却修正刷新时间)
        {
            return;
        }

        // The next refresh time is set before any work is done, so the throttle holds even if a
        // helper below throws.
        _下次冷却修正刷新时间 = Time.time + 冷却修正缓存间隔;
        // When 天赋管理器.Instance is missing, the extra reduction stays 0 rather than keeping a stale
        // value.
        _缓存额外冷却缩减 = 0f;

        if (天赋管理器.Instance != null)
        {
            // Sums the per-skill talent ratio with several set-specific reductions. Update adds
            // this to the character's own reduction and clamps the total to 0 to 0.7.
            float 技能冷却缩减 = 天赋管理器.Instance.计算技能天赋加成(释放者, 技能名).冷却减少比例;
            技能冷却缩减 += TalentEffectHelper.获取速射冷却缩减(释放者);
            技能冷却缩减 += TalentEffectHelper.获取战吼怒涛冷却减免(释放者);
            技能冷却缩减 += TalentEffectHelper.获取快刀冷却减免(释放者);
            技能冷却缩减 += TalentEffectHelper.获取火舌冷却减免(释放者);
            技能冷却缩减 += TalentEffectHelper.获取技能冷却缩减加成(释放者, 技能名);
            _缓存额外冷却缩减 = 技能冷却缩减;
        }

        _缓存外神主人被动等级 = 0;
        _缓存机械系统升级加成 = 0f;
        Monster monster = 获取释放者Monster();
        // Only an 外神 caster owned by a master whose passive carries 癫狂_技能成长 gets a level here. A
        // non-zero level later replaces the normal cooldown progress entirely.
        if (释放者.种族 == character.角色种族.外神 && monster != null && monster.主人 && monster.主人.被动技能 && monster.主人.被动技能.GetComponent<癫狂_技能成长>())
        {
            _缓存外神主人被动等级 = monster.主人.被动技能.等级;
        }

        // The mechanical upgrade bonus is cached only for 机械 casters that are Monsters. A positive
        // value both replaces the progress and raises the speed cap in Update.
        if (释放者.种族 == character.角色种族.机械 && monster != null)
        {
            _缓存机械系统升级加成 = monster.系统升级加成;
        }
    }
    /// <summary>
    /// Overridden by concrete skills to fill 主描述. 生成描述 calls it after the growth component's own
    /// description pass.
    /// </summary>
    virtual public void 生成主描述()
    {
    }

    /// <summary>
    /// Lets a subclass change the reduced cooldown shown in the tooltip. The base version shows the
    /// reduced CDtime unchanged.
    /// </summary>
    protected virtual float 获取描述显示实际冷却时间(float 实际冷却时间)
    {
        return 实际冷却时间;
    }

    /// <summary>
    /// Extra value equals level times base divided by 5; negative level or base count as 0. For
    /// example, level 3 with base 0.1 gives 3 × 0.1 / 5 = 0.06.
    /// </summary>
    public virtual float 获取额外属性增伤值(float 基础增加值)
    {
        float 额外基础属性增伤值 = Mathf.Max(0, 等级) * Mathf.Max(0f, 基础增加值) / 5f;
        return 额外基础属性增伤值;
    }

    /// <summary>
    /// Adds the extra from 获取额外属性增伤值 to the base and scales the sum by 1.5. With level 3 and base
    /// 0.1, this is (0.1 + 0.06) × 1.5 = 0.24, shown as 24 by 格式化属性增伤描述.
    /// </summary>
    public virtual float 获取最终属性增伤值(float 基础增加值)
    {
        float 额外基础属性增伤值 = 获取额外属性增伤值(基础增加值);
        float 实际属性增伤值 = (Mathf.Max(0f, 基础增加值) + 额外基础属性增伤值) * 属性增伤伤害倍率;
        return 实际属性增伤值;
    }

    /// <summary>
    /// Base count plus the talent increase, plus, for 火焰雨 only, the floor of the largest 自定义浮点一
    /// among equipped 词条_烈焰风暴 affixes. A base of 1 with +1 from talent and an affix value of 2.7
    /// gives 1 + 1 + 2 = 4. The result is never below 1.
    /// </summary>
    public int 获取实际子弹数量()
    {
        int 数量 = 子弹数量;
        if (释放者 != null && 天赋管理器.Instance != null)
        {
            数量 += 天赋管理器.Instance.计算技能天赋加成(释放者, 技能名).增加子弹数量;
        }
        // 词条【飞弹】：增加召唤物（火焰雨）子弹数量
        if (技能名 == "火焰雨" && 释放者 != null)
        {
            float feidanPercent = 0f;
            List<词条base> affixList = 释放者.获取所有装备词条();
            if (affixList != null && affixList.Count > 0)
            {
                foreach (词条base a in affixList)
                {
                    if (a != null && a.词条名称 == "词条_烈焰风暴")
                    {
                        feidanPercent = Mathf.Max(feidanPercent, a.自定义浮点一);
                    }
                }
            }
            数量 += Mathf.FloorToInt(feidanPercent);
        }
        return Mathf.Max(1, 数量);
    }

    /// <summary>
    /// Fills the bullet's owner player, skill name and skill reference, used for damage
    /// attribution. The default is this skill and its caster, but summoned casters hand the credit
    /// to their master and summoning skill, checked in the order 宠物主人, then Monster.主人, then
    /// 召唤技能引用.释放者.
    /// </summary>
    protected void 设置子弹归属(子弹Base 子弹组件)
    {
        if (子弹组件 == null || 释放者 == null)
        {
            return;
        }

        子弹组件.归属玩家 = 释放者;
        子弹组件.归属技能名 = 技能名;
        子弹组件.归属技能引用 = this;

        if (释放者.宠物主人 != null)
        {
            子弹组件.归属玩家 = 释放者.宠物主人;
            if (释放者.召唤技能引用 != null)
            {
                子弹组件.归属技能名 = 释放者.召唤技能引用.技能名;
                子弹组件.归属技能引用 = 释放者.召唤技能引用;
            }
        }
        else
        {
            Monster monster = 释放者 as Monster;
            if (monster != null && monster.主人 != null)
            {
                子弹组件.归属玩家 = monster.主人;
                if (释放者.召唤技能引用 != null)
                {
                    子弹组件.归属技能名 = 释放者.召唤技能引用.技能名;
                    子弹组件.归属技能引用 = 释放者.召唤技能引用;
                }
                else if (归属技能引用 != null && 归属技能引用 != this)
                {
                    子弹组件.归属技能名 = 归属技能名;
                    子弹组件.归属技能引用 = 归属技能引用;
                }
                else if (!string.IsNullOrEmpty(monster.召唤技能名))
                {
                    子弹组件.归属技能名 = monster.召唤技能名;
                }
            }
            else if (释放者.召唤技能引用 != null && 释放者.召唤技能引用.释放者 != null)
            {
                子弹组件.归属玩家 = 释放者.召唤技能引用.释放者;
                if (!string.IsNullOrEmpty(释放者.召唤技能引用.技能名))
                {
                    子弹组件.归属技能名 = 释放者.召唤技能引用.技能名;
                }
            }
        }

        // The ID, name and class are copied by value so stats can still be attributed after the
        // owner object is gone. Without an owner they are reset, to keep a pooled bullet from
        // carrying its previous owner's data.
        if (子弹组件.归属玩家 != null)
        {
            子弹组件.归属玩家角色ID = 子弹组件.归属玩家.角色ID;
            子弹组件.归属玩家名称 = 子弹组件.归属玩家.Cname;
            子弹组件.归属玩家职业 = 子弹组件.归属玩家.角色职业;
        }
        else
        {
            子弹组件.归属玩家角色ID = 0;
            子弹组件.归属玩家名称 = null;
            子弹组件.归属玩家职业 = character.职业.刺客;
        }
    }

    /// <summary>
    /// Walks up at most one level of ownership in the same precedence as 设置子弹归属, returning the
    /// first player-team character found. When no link leads to a player, the character itself is
    /// returned, not null.
    /// </summary>
    public static character 查找玩家主人(character 角色)
    {
        if (角色 == null)
        {
            return null;
        }
        if (角色.角色队伍 == character.队伍.玩家)
        {
            return 角色;
        }
        if (角色.宠物主人 != null && 角色.宠物主人.角色队伍 == character.队伍.玩家)
        {
            return 角色.宠物主人;
        }
        Monster monster = 角色 as Monster;
        if (monster != null && monster.主人 != null && monster.主人.角色队伍 == character.队伍.玩家)
        {
            return monster.主人;
        }
        if (角色.召唤技能引用 != null && 角色.召唤技能引用.释放者 != null && 角色.召唤技能引用.释放者.角色队伍 == character.队伍.玩家)
        {
            return 角色.召唤技能引用.释放者;
        }
        return 角色;
    }

    /// <summary>
    /// Public entry that wires a spawned prefab's bullets with an all-default talent bonus, so only
    /// growth and ownership apply.
    /// </summary>
    public void 同步子级(Transform 技能子弹)
    {
        同步子级(技能子弹, default(天赋管理器.技能天赋加成));
    }
    /// <summary>
    /// Adds level growth from 技能成长 onto one bullet. The 技能成长伤害已应用 flag prevents double application
    /// when both 释放技能 and 同步子级 touch the same bullet; the flag is set only after all fields are
    /// added. At level 4 the effective level is 3, so a growth 伤害倍率 of 20 adds 60.
    /// </summary>
    protected void 应用技能成长到子弹(子弹Base 子弹组件)
    {
        if (子弹组件 == null)
        {
            return;
        }

        if (子弹组件.技能成长伤害已应用)
        {
            return;
        }

        技能成长 成长 = 获取并修复技能成长();
        if (成长 == null)
        {
            return;
        }

        // Lv1 是基础等级，不叠加成长值，只有 Lv2+ 才叠加
        int 有效等级 = Mathf.Max(0, 等级 - 1);
        // At level 1, or with 等级 at 0 or below, nothing is added. The flag also stays unset in
        // that case.
        if (有效等级 == 0)
        {
            return;
        }

        if (成长.伤害倍率 > 0)
        {
            子弹组件.伤害倍率 += 成长.伤害倍率 * 有效等级;
        }

        // 物理附加伤害倍率 comes from this skill's field, not from the growth component.
        if (物理附加伤害倍率 > 0)
        {
            子弹组件.物理附加伤害倍率 += 物理附加伤害倍率 * 有效等级;
        }

        if (成长.穿透 > 0)
        {
            子弹组件.穿透 += 成长.穿透 * 有效等级;
        }

        // 击退改为相加（增加击退距离）
        if (成长.击退 > 0)
        {
            子弹组件.击退 += 成长.击退 * 有效等级;
        }

        if (成长.buff概率 > 0f)
        {
            BuffSkill buff命中 = 子弹组件.GetComponent<BuffSkill>();
            if (buff命中 != null)
            {
                // Trigger chance grows by buff概率 per level but is capped at 1. For example, 0.3 +
                // 0.1 × 9 would give 1.2 and is clamped to 1.
                buff命中.触发概率 = Mathf.Min(buff命中.触发概率 + 成长.buff概率 * 有效等级, 1f);
            }
        }

        // 只在子弹上实际存在对应的 击中效果 组件时才叠加到 数值
        if (成长.吸血 > 0)
        {
            击中效果 效果 = 子弹组件.GetComponent<击中效果>();
            if (效果 != null)
            {
                效果.数值 += 成长.吸血 * 有效等级;
            }
        }

        if (成长.吸蓝 > 0)
        {
            击中效果 效果 = 子弹组件.GetComponent<击中效果>();
            if (效果 != null)
            {
                效果.数值 += 成长.吸蓝 * 有效等级;
            }
        }

        子弹组件.技能成长伤害已应用 = true;
    }

    public void 应用技能成长到投射物(子弹Base 子弹组件)
    {
        应用技能成长到子弹(子弹组件);
    }
    /// <summary>
    /// Players and mirror-world clones can own summons; any other character cannot.
    /// </summary>
    public static bool 可作为召唤主人(character 角色)
    {
        return 角色 != null && (角色.角色队伍 == character.队伍.玩家 || 角色.是镜世界镜像);
    }

    /// <summary>
    /// Enemy-team casters put summons under the enemy layer so they fight for that side; everyone
    /// else, or an enemy when that layer is missing, uses the pet layer. Returns null before the
    /// layer singleton exists.
    /// </summary>
    public static Transform 获取召唤物父层(character 释放者)
    {
        if (层级.Instance == null)
        {
            return null;
        }

        if (释放者 != null && 释放者.角色队伍 == character.队伍.怪物 && 层级.Instance.敌人层 != null)
        {
            return 层级.Instance.敌人层;
        }

        return 层级.Instance.宠物层;
    }

    protected Transform 获取召唤物父层()
    {
        return 获取召唤物父层(释放者);
    }

    /// <summary>
    /// Spawns a pooled pet prefab under the right parent layer and configures it. On any failure
    /// the instance is returned to the pool and null is returned. When the substitution helper asks
    /// for a replacement and can supply its prefab, that prefab is spawned instead, and the
    /// original prefab is passed on so the replacement can be set up from it.
    /// </summary>
    protected Monster 创建并初始化宠物(GameObject 宠物预制体, Vector3 召唤位置, 宠物生成配置 配置)
    {
        Transform 父层 = 获取召唤物父层();
        if (释放者 == null || 宠物预制体 == null || 配置 == null || 父层 == null)
        {
            return null;
        }

        GameObject 原宠物预制体 = 宠物预制体;
        bool 替换为哮天犬 = 东方神话效果辅助.应替换为哮天犬(释放者, 配置.名称);
        if (替换为哮天犬)
        {
            GameObject 哮天犬预制体 = 东方神话效果辅助.获取哮天犬预制体(释放者);
            if (哮天犬预制体 != null)
            {
                宠物预制体 = 哮天犬预制体;
            }
            else
            {
                // Without a replacement prefab the substitution is cancelled, so the original pet
                // is spawned and configured normally.
                替换为哮天犬 = false;
            }
        }

        GameObject 宠物实例 = 子弹对象池辅助.创建子弹(宠物预制体, 召唤位置, Quaternion.identity, 父层);
        if (宠物实例 == null)
        {
            return null;
        }

        Monster 宠物 = 宠物实例.GetComponent<Monster>();
        if (宠物 == null)
        {
            子弹对象池辅助.归还子弹(宠物实例);
            return null;
        }

        if (!配置宠物实例(宠物, 配置))
        {
            子弹对象池辅助.归还子弹(宠物实例);
            return null;
        }

        if (替换为哮天犬)
        {
            东方神话效果辅助.套用哮天犬替换(宠物, 原宠物预制体, 释放者);
        }
        else
        {
            // A pet that was not substituted can still receive the helper's damage bonus. A bonus
            // of 0.25 scales all four damage bounds by 1.25 with safe rounding to long.
            float 哮天犬伤害加成 = 东方神话效果辅助.获取哮天犬伤害加成(宠物);
            if (哮天犬伤害加成 > 0f)
            {
                宠物.true_最大物理伤害 = character.安全四舍五入到Long(宠物.true_最大物理伤害 * (1d + 哮天犬伤害加成));
                宠物.true_最小物理伤害 = character.安全四舍五入到Long(宠物.true_最小物理伤害 * (1d + 哮天犬伤害加成));
                宠物.true_最大魔法伤害 = character.安全四舍五入到Long(宠物.true_最大魔法伤害 * (1d + 哮天犬伤害加成));
                宠物.true_最小魔法伤害 = character.安全四舍五入到Long(宠物.true_最小魔法伤害 * (1d + 哮天犬伤害加成));
            }
        }

        return 宠物;
    }

    /// <summary>
    /// Turns a pooled Monster into this caster's pet. The order matters: scale, links and race come
    /// first, then 初始化属性 and 实例化技能, then the level is copied and 根据等级计算属性 runs, and only then does
    /// 应用宠物基础属性 overwrite HP and damage with the config formulas, so the level recalculation cannot
    /// undo them.
    /// </summary>
    protected bool 配置宠物实例(Monster 宠物, 宠物生成配置 配置)
    {
        if (宠物 == null || 配置 == null || 释放者 == null)
        {
            return false;
        }

        // Kills any tween left on the pooled instance from its previous life before the scale is
        // reset.
        DOTween.Kill(宠物.transform);

        // 使用预制体原始缩放值，避免被对象池状态污染
        子弹池标记 poolMarker = 宠物.GetComponent<子弹池标记>();
        // Pooled objects can come back with a changed scale, so the scale is read from the
        // original prefab when the pool marker can supply it.
        if (poolMarker != null && poolMarker.获取原始预制体() != null)
        {
            // 从原始预制体获取缩放值
            character 原始角色 = poolMarker.获取原始预制体().GetComponent<character>();
            if (原始角色 != null)
            {
                宠物.缩放 = 原始角色.缩放;
            }
        }
        // else: 保持预制体在 Inspector 中配置的缩放值，不重置
        宠物.transform.localScale = new Vector3(宠物.缩放, 宠物.缩放, 宠物.缩放);
        宠物.召唤技能名 = 技能名;
        宠物.召唤技能引用 = this;
        宠物.主人 = 释放者;
        宠物.宠物主人 = 释放者;
        宠物.类型 = character.角色类型.宠物;

        if (配置.种族.HasValue)
        {
            宠物.种族 = 配置.种族.Value;
        }

        // Set before 初始化属性 so the Monster's own base fallback adjustment is skipped for pets whose
        // stats are set here.
        宠物.跳过宠物基础兜底修正 = true;
        宠物.初始化属性();
        宠物.Cname = 配置.名称;
        宠物.实例化技能();
        宠物.level = 释放者.level;
        宠物.根据等级计算属性();

        if (配置.技能等级同步召唤技能等级)
        {
            同步宠物技能等级(宠物, 配置.技能等级同步倍率);
        }

        应用宠物基础属性(宠物, 配置);

        // A lifetime of 0 or less leaves the prefab's own lifetime and timer unchanged.
        if (配置.生存时间 > 0f)
        {
            宠物.生存时间 = 配置.生存时间;
            宠物.重置宠物生存计时();
        }

        if (配置.应用宠物系统)
        {
            宠物.应用宠物();
        }

        return true;
    }

    /// <summary>
    /// Sets every skill under the pet's skill table, inactive ones included, to the summon level
    /// times the ratio, rounded up, with a minimum of 1. At level 10 and ratio 0.15 that is
    /// ceil(1.5) = 2. A CDkey above the skill's CDtime is pulled back down to CDtime.
    /// </summary>
    protected void 同步宠物技能等级(Monster 宠物, float 倍率 = 0.15f)
    {
        if (宠物 == null || 宠物.技能表 == null)
        {
            return;
        }

        int 同步等级 = Mathf.Max(1, Mathf.CeilToInt(等级 * 倍率));
        SkillBase[] 技能列表 = 宠物.技能表.GetComponentsInChildren<SkillBase>(true);
        for (int i = 0; i < 技能列表.Length; i++)
        {
            SkillBase 技能 = 技能列表[i];
            if (技能 == null)
            {
                continue;
            }

            技能.等级 = 同步等级;
            if (技能.CDkey > 技能.CDtime)
            {
                技能.CDkey = 技能.CDtime;
            }
        }
    }

    /// <summary>
    /// Computes HP as either a share of the owner's max HP or base plus per-level growth, then adds
    /// pet mastery and extra mastery terms. It then sets damage according to the inheritance type.
    /// Example: base 100, growth 20 per level, level 5, owner pet mastery 50 with a factor of 2
    /// gives 100 + 100 + 100 = 300 HP.
    /// </summary>
    protected void 应用宠物基础属性(Monster 宠物, 宠物生成配置 配置)
    {
        if (宠物 == null || 配置 == null || 释放者 == null)
        {
            return;
        }

        float 当前等级 = Mathf.Max(0, 等级);
        // The rate tier only applies when 使用倍率档 is set; otherwise the multiplier is 1.
        double 档位倍率 = 配置.使用倍率档 ? (int)配置.倍率档 : 1.0;
        long 附加掌握值 = 计算附加掌握总值(释放者, 配置.附加掌握类型);

        double 生命值 = 配置.生命使用主人最大生命
            ? (double)释放者.true_maxHP * 配置.生命继承倍率
            : 配置.基础生命值 + 配置.每级生命成长 * 当前等级;
        生命值 += (double)释放者.true_宠物掌握 * 配置.宠物掌握生命系数;
        生命值 += (double)附加掌握值 * 配置.附加掌握生命系数;

        // All four HP fields are set to the same value, with a minimum of 1, before the life-steal
        // reduction helper adjusts the pet.
        宠物.hp = 宠物.maxhp = 宠物.true_hp = 宠物.true_maxHP = Math.Max(1L, character.安全四舍五入到Long(生命值));
        TalentEffectHelper.应用掠夺生机召唤物生命削减(宠物, 释放者);

        switch (配置.继承类型)
        {
            case 宠物继承类型.机械双攻分离:
                应用宠物双攻属性(宠物, 配置, 档位倍率, 附加掌握值, false, false, true);
                break;
            case 宠物继承类型.双攻平均继承:
                应用宠物平均双攻属性(宠物, 配置, 档位倍率, 附加掌握值);
                break;
            case 宠物继承类型.物理继承:
                应用宠物双攻属性(宠物, 配置, 档位倍率, 附加掌握值, true, false);
                break;
            case 宠物继承类型.魔法继承:
                应用宠物双攻属性(宠物, 配置, 档位倍率, 附加掌握值, false, true);
                break;
        }
    }

    /// <summary>
    /// Computes physical and magic ranges separately from the owner's matching stats, then
    /// optionally copies one to the other. For 取较高值同步, used by 机械双攻分离, both ranges take the higher
    /// of each bound. Each maximum is kept at or above its minimum, and each minimum at or above 1.
    /// </summary>
    private void 应用宠物双攻属性(
        Monster 宠物,
        宠物生成配置 配置,
        double 攻击档位倍率,
        long 附加掌握值,
        bool 物理同步到魔法,
        bool 魔法同步到物理,
        bool 取较高值同步 = false)
    {
        long 基础物理下限 = 计算宠物单项攻击(释放者.true_最小物理伤害, 配置, 攻击档位倍率, 配置.基础攻击下限, 配置.每级攻击下限成长, 附加掌握值);
        long 基础物理上限 = 计算宠物单项攻击(释放者.true_最大物理伤害, 配置, 攻击档位倍率, 配置.基础攻击上限, 配置.每级攻击上限成长, 附加掌握值);
        long 基础魔法下限 = 计算宠物单项攻击(释放者.true_最小魔法伤害, 配置, 攻击档位倍率, 配置.基础攻击下限, 配置.每级攻击下限成长, 附加掌握值);
        long 基础魔法上限 = 计算宠物单项攻击(释放者.true_最大魔法伤害, 配置, 攻击档位倍率, 配置.基础攻击上限, 配置.每级攻击上限成长, 附加掌握值);

        if (物理同步到魔法)
        {
            基础魔法下限 = 基础物理下限;
            基础魔法上限 = 基础物理上限;
        }

        if (魔法同步到物理)
        {
            基础物理下限 = 基础魔法下限;
            基础物理上限 = 基础魔法上限;
        }

        if (取较高值同步)
        {
            long 机械基础下限 = Math.Max(基础物理下限, 基础魔法下限);
            long 机械基础上限 = Math.Max(基础物理上限, 基础魔法上限);
            基础物理下限 = 机械基础下限;
            基础物理上限 = 机械基础上限;
            基础魔法下限 = 机械基础下限;
            基础魔法上限 = 机械基础上限;
        }

        宠物.true_最小物理伤害 = Math.Max(1L, 基础物理下限);
        宠物.true_最大物理伤害 = Math.Max(宠物.true_最小物理伤害, 基础物理上限);
        宠物.true_最小魔法伤害 = Math.Max(1L, 基础魔法下限);
        宠物.true_最大魔法伤害 = Math.Max(宠物.true_最小魔法伤害, 基础魔法上限);

        // The off-hand data bonus and then the config damage rate scale all four bounds in turn,
        // reapplying the min ≥ 1 and max ≥ min rules after each step.
        float 副手数据灌输加成 = 幻化效果辅助.获取数据灌输宠物伤害加成(释放者);
        if (副手数据灌输加成 > 0f)
        {
            宠物.true_最小物理伤害 = Math.Max(1L, character.安全四舍五入到Long(宠物.true_最小物理伤害 * (1f + 副手数据灌输加成)));
            宠物.true_最大物理伤害 = Math.Max(宠物.true_最小物理伤害, character.安全四舍五入到Long(宠物.true_最大物理伤害 * (1f + 副手数据灌输加成)));
            宠物.true_最小魔法伤害 = Math.Max(1L, character.安全四舍五入到Long(宠物.true_最小魔法伤害 * (1f + 副手数据灌输加成)));
            宠物.true_最大魔法伤害 = Math.Max(宠物.true_最小魔法伤害, character.安全四舍五入到Long(宠物.true_最大魔法伤害 * (1f + 副手数据灌输加成)));
        }

        // A rate of 0 or less, or one approximately equal to 1, is skipped, so the default config
        // leaves damage as inherited.
        if (配置.造成伤害倍率 > 0f && !Mathf.Approximately(配置.造成伤害倍率, 1f))
        {
            宠物.true_最小物理伤害 = Math.Max(1L, character.安全四舍五入到Long(宠物.true_最小物理伤害 * 配置.造成伤害倍率));
            宠物.true_最大物理伤害 = Math.Max(宠物.true_最小物理伤害, character.安全四舍五入到Long(宠物.true_最大物理伤害 * 配置.造成伤害倍率));
            宠物.true_最小魔法伤害 = Math.Max(1L, character.安全四舍五入到Long(宠物.true_最小魔法伤害 * 配置.造成伤害倍率));
            宠物.true_最大魔法伤害 = Math.Max(宠物.true_最小魔法伤害, character.安全四舍五入到Long(宠物.true_最大魔法伤害 * 配置.造成伤害倍率));
        }

        // The displayed damage fields are mirrored from the true_ fields last, after all scaling.
        宠物.最小物理伤害 = 宠物.true_最小物理伤害;
        宠物.最大物理伤害 = 宠物.true_最大物理伤害;
        宠物.最小魔法伤害 = 宠物.true_最小魔法伤害;
        宠物.最大魔法伤害 = 宠物.true_最大魔法伤害;
    }

    /// <summary>
    /// Averages the owner's physical and magic bounds first, then runs one attack calculation for
    /// each bound. Magic is always a copy of physical here. Owner minimums of 100 physical and 60
    /// magic give an inherited minimum base of 80.
    /// </summary>
    private void 应用宠物平均双攻属性(
        Monster 宠物,
        宠物生成配置 配置,
        double 攻击档位倍率,
        long 附加掌握值)
    {
        long 主人下限 = character.获取安全平均整数(释放者.true_最小物理伤害, 释放者.true_最小魔法伤害);
        long 主人上限 = character.获取安全平均整数(释放者.true_最大物理伤害, 释放者.true_最大魔法伤害);

        long 基础下限 = 计算宠物单项攻击(主人下限, 配置, 攻击档位倍率, 配置.基础攻击下限, 配置.每级攻击下限成长, 附加掌握值);
        long 基础上限 = 计算宠物单项攻击(主人上限, 配置, 攻击档位倍率, 配置.基础攻击上限, 配置.每级攻击上限成长, 附加掌握值);

        宠物.true_最小物理伤害 = Math.Max(1L, 基础下限);
        宠物.true_最大物理伤害 = Math.Max(宠物.true_最小物理伤害, 基础上限);
        宠物.true_最小魔法伤害 = 宠物.true_最小物理伤害;
        宠物.true_最大魔法伤害 = 宠物.true_最大物理伤害;

        float 副手数据灌输加成 = 幻化效果辅助.获取数据灌输宠物伤害加成(释放者);
        if (副手数据灌输加成 > 0f)
        {
            宠物.true_最小物理伤害 = Math.Max(1L, character.安全四舍五入到Long(宠物.true_最小物理伤害 * (1f + 副手数据灌输加成)));
            宠物.true_最大物理伤害 = Math.Max(宠物.true_最小物理伤害, character.安全四舍五入到Long(宠物.true_最大物理伤害 * (1f + 副手数据灌输加成)));
            宠物.true_最小魔法伤害 = 宠物.true_最小物理伤害;
            宠物.true_最大魔法伤害 = 宠物.true_最大物理伤害;
        }

        if (配置.造成伤害倍率 > 0f && !Mathf.Approximately(配置.造成伤害倍率, 1f))
        {
            宠物.true_最小物理伤害 = Math.Max(1L, character.安全四舍五入到Long(宠物.true_最小物理伤害 * 配置.造成伤害倍率));
            宠物.true_最大物理伤害 = Math.Max(宠物.true_最小物理伤害, character.安全四舍五入到Long(宠物.true_最大物理伤害 * 配置.造成伤害倍率));
            宠物.true_最小魔法伤害 = Math.Max(1L, character.安全四舍五入到Long(宠物.true_最小魔法伤害 * 配置.造成伤害倍率));
            宠物.true_最大魔法伤害 = Math.Max(宠物.true_最小魔法伤害, character.安全四舍五入到Long(宠物.true_最大魔法伤害 * 配置.造成伤害倍率));
        }

        宠物.最小物理伤害 = 宠物.true_最小物理伤害;
        宠物.最大物理伤害 = 宠物.true_最大物理伤害;
        宠物.最小魔法伤害 = 宠物.true_最小魔法伤害;
        宠物.最大魔法伤害 = 宠物.true_最大魔法伤害;
    }

    /// <summary>
    /// Attack equals owner value × inheritance rate × tier multiplier, plus base + growth × level,
    /// plus the mastery terms, rounded to long with a minimum of 1. Owner 200, rate 0.5, tier 3,
    /// base 10, growth 5 at level 4 gives 300 + 10 + 20 = 330 before mastery.
    /// </summary>
    private long 计算宠物单项攻击(
        long 主人攻击值,
        宠物生成配置 配置,
        double 攻击档位倍率,
        float 基础攻击,
        float 每级攻击成长,
        long 附加掌握值)
    {
        double 当前等级 = Mathf.Max(0, 等级);
        double 攻击值 = (double)主人攻击值 * 配置.攻击继承倍率 * 攻击档位倍率;
        攻击值 += 基础攻击 + 每级攻击成长 * 当前等级;
        攻击值 += (double)释放者.true_宠物掌握 * 配置.宠物掌握攻击系数;
        攻击值 += (double)附加掌握值 * 配置.附加掌握攻击系数;
        return Math.Max(1L, character.安全四舍五入到Long(攻击值));
    }

    /// <summary>
    /// Returns 0 for a null owner or for 无; otherwise it sums the owner's true_ mastery for each
    /// selected flag.
    /// </summary>
    protected long 计算附加掌握总值(character 主人, 宠物附加掌握类型 类型)
    {
        if (主人 == null || 类型 == 宠物附加掌握类型.无)
        {
            return 0L;
        }

        long 总值 = 0L;
        if ((类型 & 宠物附加掌握类型.宠物掌握) != 0)
        {
            总值 += 主人.true_宠物掌握;
        }
        if ((类型 & 宠物附加掌握类型.黑暗掌握) != 0)
        {
            总值 += 主人.true_黑暗掌握;
        }
        if ((类型 & 宠物附加掌握类型.神圣掌握) != 0)
        {
            总值 += 主人.true_神圣掌握;
        }
        if ((类型 & 宠物附加掌握类型.火焰掌握) != 0)
        {
            总值 += 主人.true_火焰掌握;
        }

        return 总值;
    }

    /// <summary>
    /// True for summons, healing skills and the self-buff names in the set; an empty or null name
    /// only passes through the first test.
    /// </summary>
    public bool 无需目标距离判定()
    {
        if (类型 == 技能类型.召唤 || 是治疗技能)
        {
            return true;
        }

        if (!string.IsNullOrEmpty(技能名) && 无需目标距离技能名集合.Contains(技能名))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Serializable per-summon settings read by 创建并初始化宠物 and the attribute methods. The defaults
    /// (rates 1, tier 常规 off, no extra mastery, pet system on) inherit the owner's stats without
    /// scaling.
    /// </summary>
    [System.Serializable]
    public sealed class 宠物生成配置
    {
        public string 名称;
        public character.角色种族? 种族;
        public 宠物继承类型 继承类型;
        public 宠物倍率档 倍率档 = 宠物倍率档.常规;
        public bool 使用倍率档;
        public bool 生命使用主人最大生命;
        public float 生命继承倍率 = 1f;
        public float 基础生命值;
        public float 每级生命成长;
        public float 攻击继承倍率 = 1f;
        public float 基础攻击下限;
        public float 基础攻击上限;
        public float 每级攻击下限成长;
        public float 每级攻击上限成长;
        public float 造成伤害倍率 = 1f;
        public float 宠物掌握生命系数;
        public float 宠物掌握攻击系数;
        public 宠物附加掌握类型 附加掌握类型 = 宠物附加掌握类型.无;
        public float 附加掌握生命系数;
        public float 附加掌握攻击系数;
        public float 生存时间;
        public bool 技能等级同步召唤技能等级;
        public bool 应用宠物系统 = true;
        /// <summary>
        /// Multiplied by the summon skill's level and rounded up in 同步宠物技能等级 when 技能等级同步召唤技能等级 is
        /// on.
        /// </summary>
        public float 技能等级同步倍率 = 0.15f;
    }

    /// <summary>
    /// Wires every 子弹Base in a spawned prefab tree. When the root has no 子弹Base of its own, a
    /// 组合子弹容器 is added or reused and initialised with all child bullets, except for 雷电领域
    /// containers, which manage their own children.
    /// </summary>
    private void 同步子级(Transform 技能子弹, 天赋管理器.技能天赋加成 技能加成)
    {
        if (技能子弹 == null)
        {
            return;
        }
        List<子弹Base> 全部子弹 = 获取全部子弹组件(技能子弹);
        bool 是雷电领域容器 = 技能子弹.GetComponent<雷电领域伤害控制>() != null
            || 技能子弹.GetComponentInParent<雷电领域伤害控制>() != null;
        if (!是雷电领域容器 && 技能子弹.GetComponent<子弹Base>() == null && 全部子弹.Count > 0)
        {
            组合子弹容器 容器 = 技能子弹.GetComponent<组合子弹容器>();
            if (容器 == null)
            {
                容器 = 技能子弹.gameObject.AddComponent<组合子弹容器>();
            }
            容器.初始化(技能子弹, 全部子弹);
        }
        for (int i = 0; i < 全部子弹.Count; i++)
        {
            子弹Base 子弹 = 全部子弹[i];
            if (子弹 == null)
            {
                continue;
            }
            子弹.释放人 = 释放者;
            子弹.父技能 = this; // 让子弹能访问技能成长的描述格式化方法
            设置子弹归属(子弹);
            子弹.允许释放技能计时 = 延迟子弹释放;
            // 初始化 runs before 重置池化成长数值, and that before the growth and talent steps, so values
            // from the bullet's previous pooled use are cleared before this cast's additions stack
            // on top.
            子弹.初始化(this, 释放者);
            子弹.重置池化成长数值();
            应用技能成长到子弹(子弹);
            子弹.应用技能天赋加成(技能加成);
            尝试强制木桩统计(子弹);
        }
    }

    /// <summary>
    /// Makes a player's bullet count a hit on the training dummy while it is recording. Area skills
    /// in the skip set and 雷电领域 children are left to register their own hits.
    /// </summary>
    private void 尝试强制木桩统计(子弹Base 子弹组件)
    {
        if (子弹组件 == null || !子弹组件.isActiveAndEnabled || 释放者 == null || 释放者.角色队伍 != character.队伍.玩家)
        {
            return;
        }

        if (!string.IsNullOrEmpty(技能名) && 跳过强制木桩统计技能名.Contains(技能名))
        {
            return;
        }

        if (子弹组件.GetComponentInParent<雷电领域伤害控制>() != null)
        {
            return;
        }

        木桩 木桩实例 = 木桩.Instance;
        if (木桩实例 == null || !木桩实例.正在统计)
        {
            return;
        }

        子弹组件.强制木桩统计命中();
    }

    /// <summary>
    /// Returns the root's 子弹Base first, then every descendant's, including inactive ones, without
    /// duplicates. GetComponentsInChildren also returns the root's own component, so it is skipped
    /// in the loop. An empty list means the prefab has no bullets.
    /// </summary>
    private List<子弹Base> 获取全部子弹组件(Transform 根节点)
    {
        List<子弹Base> 结果 = new List<子弹Base>();
        if (根节点 == null)
        {
            return 结果;
        }

        子弹Base 根组件 = 根节点.GetComponent<子弹Base>();
        if (根组件 != null)
        {
            结果.Add(根组件);
        }

        子弹Base[] 子组件 = 根节点.GetComponentsInChildren<子弹Base>(true);
        for (int i = 0; i < 子组件.Length; i++)
        {
            子弹Base 子 = 子组件[i];
            if (子 == null || 子.transform == 根节点 || 结果.Contains(子))
            {
                continue;
            }
            结果.Add(子);
        }

        return 结果;
    }

    /// <summary>
    /// The first entry is the root's 子弹Base when it has one, otherwise the first child found.
    /// </summary>
    private 子弹Base 获取首个子弹组件(GameObject 子弹对象)
    {
        if (子弹对象 == null)
        {
            return null;
        }

        List<子弹Base> 全部子弹 = 获取全部子弹组件(子弹对象.transform);
        if (全部子弹.Count <= 0)
        {
            return null;
        }

        return 全部子弹[0];
    }

    /// <summary>
    /// Collects the element-damage components to list in the tooltip, following each bullet's
    /// hit-effect and derived-bullet prefabs. The visited set stops endless recursion when prefabs
    /// reference each other.
    /// </summary>
    private List<属性增伤> 获取描述属性增伤组件列表(子弹Base 子弹组件)
    {
        List<属性增伤> 结果 = new List<属性增伤>();
        HashSet<GameObject> 已访问 = new HashSet<GameObject>();
        收集描述属性增伤组件(子弹组件, 结果, 已访问);
        return 结果;
    }

    private void 收集描述属性增伤组件(子弹Base 子弹组件, List<属性增伤> 结果, HashSet<GameObject> 已访问)
    {
        if (子弹组件 == null)
        {
            return;
        }

        收集描述属性增伤组件(子弹组件.gameObject, 结果, 已访问);
    }

    private void 收集描述属性增伤组件(GameObject 子弹对象, List<属性增伤> 结果, HashSet<GameObject> 已访问)
    {
        // A GameObject already in the visited set returns at once, so each prefab is scanned once
        // even when it is reached by several paths.
        if (子弹对象 == null || 结果 == null || 已访问 == null || 已访问.Contains(子弹对象))
        {
            return;
        }

        已访问.Add(子弹对象);

        属性增伤 根属性增伤 = 子弹对象.GetComponent<属性增伤>();
        if (根属性增伤 != null)
        {
            结果.Add(根属性增伤);
        }

        List<子弹Base> 全部子弹 = 获取全部子弹组件(子弹对象.transform);
        for (int i = 0; i < 全部子弹.Count; i++)
        {
            子弹Base 子弹 = 全部子弹[i];
            if (子弹 == null)
            {
                continue;
            }

            属性增伤 子属性增伤 = 子弹.GetComponent<属性增伤>();
            // The root's own component may reappear as a bullet in the list below, so Contains
            // keeps it from being added twice.
            if (子属性增伤 != null && !结果.Contains(子属性增伤))
            {
                结果.Add(子属性增伤);
            }

            if (子弹.击中效果 != null)
            {
                收集描述属性增伤组件(子弹.击中效果, 结果, 已访问);
            }

            if (子弹.衍生子弹 != null)
            {
                收集描述属性增伤组件(子弹.衍生子弹, 结果, 已访问);
            }
        }
    }

    /// <summary>
    /// Turns one element-damage component into a colored tooltip fragment. The percent value comes
    /// from 获取最终属性增伤值; base 0.1 at level 3 becomes 0.24, shown as 24. A type outside the switch
    /// leaves the name empty.
    /// </summary>
    private string 格式化属性增伤描述(属性增伤 component)
    {
        if (component == null)
        {
            return string.Empty;
        }

        int 增伤值 = Mathf.RoundToInt(获取最终属性增伤值(component.增加值) * 100f);
        string 名称 = "";
        switch (component.属性类型)
        {
            case 属性增伤.类型.宠物掌握:
                名称 = "  <color=#ADF354>" + 本地化("角色面板_宠物掌握") + "</color>";
                break;
            case 属性增伤.类型.毒掌握:
                名称 = "  <color=#ADF354>" + 本地化("角色面板_毒掌握") + "</color>";
                break;
            case 属性增伤.类型.冰霜掌握:
                名称 = "  <color=#A0E2FF>" + 本地化("角色面板_冰霜掌握") + "</color>";
                break;
            case 属性增伤.类型.雷电掌握:
                名称 = " <color=#F6C24E>" + 本地化("角色面板_雷电掌握") + "</color>";
                break;
            case 属性增伤.类型.火焰掌握:
                名称 = "  <color=#FF6266>" + 本地化("角色面板_火焰掌握") + "</color>";
                break;
            case 属性增伤.类型.神圣掌握:
                名称 = "  <color=#F6C24E>" + 本地化("角色面板_神圣掌握") + "</color>";
                break;
            case 属性增伤.类型.黑暗掌握:
                名称 = "  <color=#EFC9FA>" + 本地化("角色面板_黑暗掌握") + "</color>";
                break;
        }

        return string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_元素加成"), 名称, 增伤值);
    }

    protected virtual void 每帧技能被动更新()
    {
    }

    /// <summary>
    /// Advances CDkey toward CDtime at a throttled tick rate. Each tick converts the accumulated
    /// real time into cooldown progress through reductions, set effects and caps, then adds it and
    /// clamps at CDtime.
    /// </summary>
    private void Update()
    {
        if (释放者 == null)
        {
            return;
        }

        每帧技能被动更新();

        //CD逻辑
        if (CDkey < CDtime)
        {
            float 更新间隔 = 冷却更新间隔;
            // Players tick every 0.05 s, pets every 0.1 s and other characters every 0.15 s.
            更新间隔 = (int)释放者.类型 == (int)character.角色类型.玩家 ? 最短施法间隔 : (释放者.类型 == character.角色类型.宠物 ? 冷却更新间隔 : 0.15f);
            float 剩余冷却进度 = Mathf.Max(0f, CDtime - CDkey);
            // The interval shrinks near the end of the cooldown, to 0.03 s once 0.2 or less
            // remains and to 0.05 s once 0.5 or less remains, so readiness is not delayed by up to
            // a full coarse tick.
            if (剩余冷却进度 <= 0.2f)
            {
                更新间隔 = Mathf.Min(更新间隔, 0.03f);
            }
            else if (剩余冷却进度 <= 0.5f)
            {
                更新间隔 = Mathf.Min(更新间隔, 0.05f);
            }
            冷却更新计时器 += Time.deltaTime;
            if (冷却更新计时器 >= 更新间隔)
            {
                // Uses the whole accumulated time as elapsed progress, so a tick that fires late
                // still credits all the real time that passed.
                float 冷却消耗进度 = 冷却更新计时器;
                冷却更新计时器 = 0f;

                刷新冷却修正缓存();

                // With reductions ignored, the cooldown runs at plain real-time speed, and every
                // modifier below, including the caps and area multipliers, is skipped.
                if (忽略冷却缩减)
                {
                    CDkey += 冷却消耗进度;
                    if (CDkey >= CDtime)
                    {
                        CDkey = CDtime;
                    }
                    return;
                }

                if (释放者.类型 == character.角色类型.宠物 && 技能种类 == SkillBase.种类.普攻)
                {
                    // A smaller interval ratio speeds up pet basic attacks. The ratio is floored
                    // at 0.1, so the speed-up is at most 10x. Example: a ratio of 0.5
                    // turns 0.1s elapsed into 0.2s.
                    冷却消耗进度 *= 1f / Mathf.Max(0.1f, 大圣套装.获取分身攻击间隔倍率(释放者));
                }

                float 额外冷却缩减 = _缓存额外冷却缩减;
                // The total reduction is capped at 0.7, and progress is divided by (1 -
                // reduction). A 0.3 reduction turns 0.1 s into about 0.143 s, and the 0.7 cap
                // makes the fastest rate about 3.33×.
                float 总冷却缩减 = Mathf.Clamp(释放者.true_冷却缩减 + 额外冷却缩减, 0f, 0.7f);
                float 实际冷却进度 = 冷却消耗进度 / (1 - 总冷却缩减);

                if (释放者.肾上腺素)
                {
                    int 肾上腺素等级 = 获取肾上腺素等级();
                    // With adrenaline active, progress is at least elapsed × (1.35 + 0.05 ×
                    // level). At level 4 that is 1.55×, used only when it beats the reduction
                    // result.
                    float 肾上腺素保底进度 = 冷却消耗进度 * (1.35f + 肾上腺素等级 * 0.05f);
                    if (实际冷却进度 < 肾上腺素保底进度)
                    {
                        实际冷却进度 = 肾上腺素保底进度;
                    }
                }

                if (_缓存外神主人被动等级 > 0)
                {
                    // Replaces, rather than multiplies, the progress computed so far: elapsed ×
                    // (0.2 + 0.1 × level). A level of 3 gives 0.5× speed, and earlier reductions
                    // are discarded.
                    实际冷却进度 = 冷却消耗进度 * (0.2f + _缓存外神主人被动等级 * 0.1f);
                }

                if (_缓存机械系统升级加成 > 0f)
                {
                    // Also a replacement, elapsed × (1 + bonus), so when both are present it
                    // overrides the outer-god value above.
                    实际冷却进度 = 冷却消耗进度 * (1f + _缓存机械系统升级加成);
                }

                float 机械战士施法间隔降低 = TalentEffectHelper.获取机械战士施法间隔降低(释放者);
                if (机械战士施法间隔降低 > 0f)
                {
                    // Unlike the two replacements above, this one multiplies whatever progress has
                    // been computed so far.
                    实际冷却进度 *= 1f + 机械战士施法间隔降低;
                }

                if (副手词条管理器.Instance != null && 是机械召唤技能())
                {
                    float 机械辅助增益 = 副手词条管理器.Instance.检查机械臂(释放者);
                    if (机械辅助增益 > 0f)
                    {
                        // A positive mechanical-arm gain replaces the progress again with elapsed
                        // × (1 + gain), discarding the earlier steps, including the warrior
                        // multiplier.
                        实际冷却进度 = 冷却消耗进度 * (1f + 机械辅助增益);
                    }
                }

                // Pets, and Monsters that have a master, get triple cooldown speed before the cap.
                bool 是召唤物 = 释放者.类型 == character.角色类型.宠物;
                if (!是召唤物)
                {
                    Monster monster = 获取释放者Monster();
                    是召唤物 = monster != null && monster.主人 != null;
                }
                if (是召唤物)
                {
                    实际冷却进度 *= 3f;
                }

                // 冷却速度上限：基础 3 倍，机械加成可提高上限
                float 等级速度上限 = 3f;
                if (_缓存机械系统升级加成 > 0f)
                {
                    等级速度上限 *= 1f + _缓存机械系统升级加成;
                }
                if (机械战士施法间隔降低 > 0f)
                {
                    等级速度上限 *= 1f + 机械战士施法间隔降低;
                }

                // The cap is elapsed × 3, raised by (1 + mech bonus) and (1 + warrior reduction).
                // For an elapsed 0.1 s with no bonuses, progress is capped at 0.3 s. A summon
                // tripled from an already boosted value therefore usually hits this cap.
                if (实际冷却进度 >= 冷却消耗进度 * 等级速度上限)
                {
                    实际冷却进度 = 冷却消耗进度 * 等级速度上限;
                }

                // The area multiplier and the slowdown are applied after the cap, so they can push
                // progress above or below it.
                float 外域怪物冷却倍率 = 外域管理.获取怪物冷却速度倍率(释放者);
                实际冷却进度 *= 外域怪物冷却倍率;

                // 愚者降智：按延长倍率放慢冷却进度
                float 降智冷却延长 = 释放者.获取愚者降智冷却延长倍率();
                if (降智冷却延长 > 0f)
                {
                    // An extension of 0.5 divides progress by 1.5, so the cooldown takes 1.5 times
                    // as long.
                    实际冷却进度 = 实际冷却进度 / (1f + 降智冷却延长);
                }

                CDkey += 实际冷却进度;

                if (CDkey >= CDtime)
                {
                    CDkey = CDtime;
                }
            }
        }
        else
        {
            // Clamps any CDkey above CDtime, for example after CDtime was lowered, back to exactly
            // CDtime.
            CDkey = CDtime;
        }

    }
    /// <summary>
    /// Matches by ordinal substring on the skill name, or on the GameObject name when 技能名 is empty.
    /// Any name containing one of the four fragments counts, wherever it appears in the name.
    /// </summary>
    private bool 是机械召唤技能()
    {
        string 技能名 = !string.IsNullOrEmpty(this.技能名) ? this.技能名 : base.name;
        if (string.IsNullOrEmpty(技能名))
        {
            return false;
        }

        return 技能名.IndexOf("机械", StringComparison.Ordinal) >= 0
            || 技能名.IndexOf("无人机", StringComparison.Ordinal) >= 0
            || 技能名.IndexOf("赤焰号", StringComparison.Ordinal) >= 0
            || 技能名.IndexOf("赤炎号", StringComparison.Ordinal) >= 0;
    }

    /// <summary>
    /// Looks for the adrenaline skill first in the 战技 slot, then among the direct children of the
    /// skill table. Returns 0 when it is not found, and never a negative level.
    /// </summary>
    private int 获取肾上腺素等级()
    {
        if (释放者 == null)
        {
            return 0;
        }

        if (释放者.战技 != null && 释放者.战技.技能名 == "肾上腺素")
        {
            return Mathf.Max(0, 释放者.战技.等级);
        }

        if (释放者.技能表 == null)
        {
            return 0;
        }

        for (int i = 0; i < 释放者.技能表.childCount; i++)
        {
            Transform child = 释放者.技能表.GetChild(i);
            if (child == null)
            {
                continue;
            }

            SkillBase 技能 = child.GetComponent<SkillBase>();
            if (技能 != null && 技能.技能名 == "肾上腺素")
            {
                return Mathf.Max(0, 技能.等级);
            }
        }

        return 0;
    }

    /// <summary>
    /// For players only: when MP is below 5% of max and at least one water is stocked, it spends
    /// one water, refills MP to max, fires the potion talents and refreshes the resource display.
    /// It returns whether that happened. With max MP of 200, the refill triggers below 10 MP.
    /// </summary>
    protected bool 低MP尝试喝水回满()
    {
        if (释放者 == null)
        {
            return false;
        }

        if (释放者.类型 != character.角色类型.玩家)
        {
            return false;
        }

        if (释放者.true_maxMP <= 0)
        {
            return false;
        }

        if (释放者.true_mp >= (float)释放者.true_maxMP * 0.05f)
        {
            return false;
        }

        if (GamePlay.Instance == null || GamePlay.Instance.资源 == null)
        {
            return false;
        }

        if (GamePlay.Instance.资源.水 <= 0)
        {
            return false;
        }

        GamePlay.Instance.资源.水 = Mathf.Max(0, GamePlay.Instance.资源.水 - 1);
        释放者.true_mp = 释放者.true_maxMP;
        TalentEffectHelper.应用药水强化(释放者);
        TalentEffectHelper.触发炼金术S(释放者);

        GamePlay.Instance.资源.刷新资源();
        return true;
    }

    /// <summary>
    /// Entry point for casting. When the cooldown is full, it resets CDkey, runs the on-cast hooks,
    /// charges MP unless this is an extra cast, and starts the 释放技能 coroutine and the animation.
    /// When the cooldown is not full, only the facing update happens.
    /// </summary>
    public virtual void 开始释放技能()
    {
        获取并修复技能成长();
        // True only while an extra cast queued by 延迟酒仙连发释放技能 is still pending; such a cast skips
        // the MP charge and most set triggers below.
        bool 是酒仙额外释放 = 待处理酒仙额外释放次数 > 0;

        // 检查释放者是否有效
        if (释放者 == null)
        {
            Debug.LogError($"[{技能名}] 释放者为空，无法释放技能");
            return;
        }

        // Rejects a repeat in the same frame or within 0.05 s of the last successful cast, so
        // several callers in one frame produce one cast.
        if (Time.frameCount == 上次施法帧 || Time.time - 上次施法时间 < 最短施法间隔)
        {
            return;
        }
        if (释放者.目标 != null)
        {
            // The caster turns toward its target even when the skill turns out to be on cooldown.
            释放者.设置朝向(true);
        }

        //CD逻辑
        if (CDkey >= CDtime)
        {
            // The frame and time guards are updated only here, so failed attempts do not push the
            // next allowed cast back.
            上次施法帧 = Time.frameCount;
            上次施法时间 = Time.time;
            最近施法帧 = Time.frameCount;
            TalentEffectHelper.尝试触发青莲剑步无敌(释放者, 技能名);
            TalentEffectHelper.尝试触发文档灵魂护盾(释放者);
            TalentEffectHelper.尝试触发碎骨重击恢复(释放者, this);
            幻化效果辅助.尝试触发鲜血斩(释放者);
            // Restarts the cooldown before any hooks run; 精灵导引 and 过载 further down can set it back
            // to CDtime, making the skill ready again at once.
            CDkey = 0;
            if (释放者 != null && 释放者.类型 == character.角色类型.玩家)
            {
                释放者.尝试触发小丑套技能烟花();
            }
            bool 本次触发醉拳连发 = false;
            // —— 酒仙被动：成功释放技能时触发饮酒 ——
            if (释放者 != null && 释放者.类型 == character.角色类型.玩家 && 释放者.套装层 != null)
            {
                酒仙套装 酒仙 = 释放者.套装层.酒仙;
                if (酒仙 != null)
                {
                    本次触发醉拳连发 = 酒仙.尝试触发醉拳连发();
                    酒仙.使用技能时触发();
                }
                恶魔套装 恶魔 = 释放者.套装层.恶魔;
                if (恶魔 != null)
                {
                    恶魔.技能释放时触发();
                }
            }

            // Set triggers in this block only run for skills that have a projectile prefab.
            if (子弹)
            {
                // —— 纵火者套装：放技能时有概率放出烟花 ——
                int 纵火者件数 = (!是酒仙额外释放 && 释放者.套装层 != null) ? 释放者.套装层.获取套装件数(EquipBase.装备套装.纵火者) : 0;
                if (纵火者件数 > 0 && 释放者.类型 == character.角色类型.玩家)
                {
                    float 纵火放枪概率 = 0.05f;
                    int 纵火枪数 = 1;
                    if (纵火者件数 == 3)
                    {
                        纵火放枪概率 = 0.1f;
                        纵火枪数 = 2;
                    }
                    if (纵火者件数 == 4)
                    {
                        纵火放枪概率 = 0.15f;
                        纵火枪数 = 3;
                    }
                    if (纵火者件数 >= 5)
                    {
                        纵火放枪概率 = 0.2f;
                        纵火枪数 = 4;
                    }

                    if (纵火放枪概率 > UnityEngine.Random.value)
                    {
                        // Fireworks fan out sideways: facing left, successive X offsets are -0.02,
                        // -0.12, -0.22 and so on, and facing right they are +0.02, +0.12, +0.22,
                        // all times the scene scale.
                        float start偏移X = -0.02f;
                        float end偏移X = 0.02f;
                        for (int nh = 0; nh < 纵火枪数; nh++)
                        {
                            // The random height range here is 0.1, and so is the sideways step between fireworks
                            // below.
                            float y偏移 = UnityEngine.Random.Range(0f, 0.1f);
                            float 场景缩放 = 1f;
                            if (层级.Instance != null && 层级.Instance.设置UI != null)
                            {
                                设置UI 设置UI组件 = 层级.Instance.设置UI.GetComponent<设置UI>();
                                if (设置UI组件 != null) 场景缩放 = 设置UI组件.场景缩放;
                            }
                            Vector3 生成位置 = 释放者当前朝向左()
                                ? 释放者.transform.position + new Vector3(start偏移X * 场景缩放, y偏移 * 场景缩放, 0f)
                                : 释放者.transform.position + new Vector3(end偏移X * 场景缩放, y偏移 * 场景缩放, 0f);
                            GameObject fireworkObj = null;
                            if (释放者.套装层 != null && 释放者.套装层.纵火者 != null && 释放者.套装层.纵火者.烟花子弹预制体 != null)
                            {
                                fireworkObj = 子弹对象池辅助.创建子弹(释放者.套装层.纵火者.烟花子弹预制体, 生成位置, Quaternion.identity, 层级.Instance.子弹层);
                            }
                            if (释放者.被动技能 && 释放者.被动技能.GetComponent<烟花商_成长>())
                            {
                                // With the firework-merchant passive, each firework also drops 2
                                // plus the passive level in gold, whether or not the firework
                                // prefab could be spawned.
                                int 金币 = 2 + 释放者.被动技能.等级;
                                GamePlay.Instance.掉率配置.掉落金币(金币, 释放者.transform.position);
                            }
                            if (fireworkObj != null)
                            {
                                子弹Base fireworkSb = fireworkObj.GetComponent<子弹Base>();
                                if (fireworkSb != null)
                                {
                                    fireworkSb.释放人 = 释放者;
                                    fireworkSb.父技能 = this;
                                    设置子弹归属(fireworkSb);
                                }
                            }
                            start偏移X -= 0.1f;
                            end偏移X += 0.1f;
                        }
                    }
                }

                if (!是酒仙额外释放 && 释放者.套装层 != null && 释放者.套装层.符卡 != null && 释放者.类型 == character.角色类型.玩家 && 释放者.套装层.符卡.尝试触发弹幕())
                {
                    释放者.套装层.符卡.释放螺旋弹幕(this);
                }

                // 蛮王套装：概率向目标叠加流血
                int 蛮王件数 = 释放者.套装层 != null ? 释放者.套装层.获取套装件数(装备套装.蛮王) : 0;
                if (蛮王件数 > 0 && 释放者.类型 == character.角色类型.玩家)
                {
                    float 流血概率 = 0.05f;
                    int 流血叠加次数 = 5;
                    if (蛮王件数 == 3)
                    {
                        流血概率 = 0.1f;
                        流血叠加次数 = 6;
                    }
                    if (蛮王件数 == 4)
                    {
                        流血概率 = 0.15f;
                        流血叠加次数 = 7;
                    }
                    if (蛮王件数 == 5)
                    {
                        流血概率 = 0.2f;
                        流血叠加次数 = 8;
                    }

                    if (UnityEngine.Random.value < 流血概率 && 释放者.目标 && 释放者.类型 == character.角色类型.玩家 && GamePlay.Instance != null && GamePlay.Instance.buff层 != null)
                    {
                        GameObject buff = UnityEngine.Object.Instantiate(GamePlay.Instance.buff层.流血, 释放者.目标.GetComponent<character>().buff);
                        Buff 本体Buff = buff.GetComponent<Buff>();
                        character 目标角色 = 释放者.目标.GetComponent<character>();
                        本体Buff.释放角色 = 释放者;
                        本体Buff.触发角色 = 目标角色;
                        本体Buff.归属技能引用 = this;
                        本体Buff.归属技能名 = this.技能名;
                        float 基础持续 = 流血叠加次数;
                        // A debuff on a BOSS lasts half as long, so 6 stacks at 3 pieces become 3
                        // seconds.
                        if (目标角色 != null && 本体Buff.isDebuff && 目标角色.类型 == character.角色类型.BOSS)
                        {
                            基础持续 *= 0.5f;
                        }
                        本体Buff.持续时间 = 基础持续;
                        本体Buff.剩余时间 = 基础持续;
                        buff.transform.localPosition = new Vector3(0, 0.1f, 0);
                    }
                }

                // 词条【剑气】：施法时概率召唤剑气（物理伤害）
                if (!是酒仙额外释放 && 释放者.被动技能 != null && 释放者.类型 == character.角色类型.玩家 && 释放者.被动技能.GetComponent<剑气_被动>() && UnityEngine.Random.value <= 0.1f)
                {
                    // Reached on about 10% of casts, because 0.1 is the chance in the
                    // test above.
                    释放者.查找目标();
                    if (释放者.目标 != null)
                    {
                        释放者.被动技能.GetComponent<剑气_被动>().造成伤害(释放者.目标, 释放者.gameObject);
                    }
                }
            }

            // 火神终结技：施法时若带有炎魔降临 Buff 则尝试发射火球
            if (!是酒仙额外释放 && 释放者.终结技 != null && 释放者.类型 == character.角色类型.玩家)
            {
                炎魔降临_技能 火神技能 = 释放者.终结技.GetComponent<炎魔降临_技能>();
                if (火神技能 != null && 火神技能.可以尝试发射火球() && 释放者.buff != null && 释放者.buff.childCount > 0)
                {
                    bool 检测到炎魔Buff = false;
                    foreach (Transform buffChild in 释放者.buff)
                    {
                        if (buffChild == null) continue;
                        Buff buffComp = buffChild.GetComponent<Buff>();
                        if (buffComp == null) continue;
                        // The buff counts when its buff名 matches or when its object name contains
                        // 炎魔, so renamed clones are still found.
                        if (buffComp.buff名 == "炎魔降临" || buffChild.name.Contains("炎魔"))
                        {
                            检测到炎魔Buff = true;
                            break;
                        }
                    }
                    if (检测到炎魔Buff)
                    {
                        火神技能.开始发射火球();
                    }
                }
            }

            // Extra casts skip this whole block, so they pay no MP and fire none of the on-cast
            // talents, affixes or taunts.
            if (!是酒仙额外释放)
            {

            float 类型倍率 = 1f;
            if (技能种类 == 种类.战技) 类型倍率 = 2f;
            if (技能种类 == 种类.终结技) 类型倍率 = 3f;
            天赋管理器.技能天赋加成 技能天赋加成 = default(天赋管理器.技能天赋加成);
            if (释放者 != null && 天赋管理器.Instance != null)
            {
                技能天赋加成 = 天赋管理器.Instance.计算技能天赋加成(释放者, 技能名);
            }
            本次奥术涌动加成 = TalentEffectHelper.尝试消耗奥术涌动(释放者);
            float 法术节流 = TalentEffectHelper.获取法术节流加成(释放者);
            float 椭圆消耗倍率减免 = 0f;
            TalentEffectHelper.尝试应用气宗护盾(释放者);
            TalentEffectHelper.记录剑心施法(释放者, this);

            // Tried before the cost is deducted, so a player with very low MP can refill first and
            // then pay.
            低MP尝试喝水回满();

            // Basic attacks use 3 + (等级 - 1) as their whole cost base. Other kinds use 类型倍率 × 2 ×
            // (等级 - 1) as an addition to this.消耗. A level 3 战技 gets 2 × 2 × 2 = 8.
            float 技能倍率 = (int)技能种类 == 0 ? 3 + (等级 - 1) : 类型倍率 * 2 * (等级 - 1);

            float 消耗倍率X2 = 本次奥术涌动加成 ? 2f : 1f;
            // Reductions from talent and spell throttling are subtracted from 1 and clamped to 0
            // to 1 before the per-skill multiplier. Reductions of 0.2 and 0.1 leave 0.7 of the
            // cost.
            float 技能消耗 = Mathf.Clamp01(1f - 技能天赋加成.消耗减少比例 - 法术节流 - 椭圆消耗倍率减免) * TalentEffectHelper.获取文档技能消耗倍率(释放者, 技能名);

            int 消耗 = 0;
            if ((int)技能种类 == 0)
            {
                消耗 = Mathf.RoundToInt(技能倍率 * 技能消耗 * 消耗倍率X2);
            }
            else
            {
                // The local 消耗 shadows the field; this.消耗 is the configured base. A level 3 战技
                // with base 10 and no reductions costs 10 + 8 = 18, or 36 when an arcane surge
                // doubles it.
                消耗 = Mathf.RoundToInt((this.消耗 + 技能倍率) * 技能消耗 * 消耗倍率X2);
            }

            // 天枢域场最终整体调整：在所有消耗加成/折扣后统一缩放 MP 消耗
            消耗 = Mathf.RoundToInt(消耗 * 外域管理.获取技能消耗倍率(释放者));

            // 猎魔人词条【魔法消耗值提高X%】：释放者每次施法的魔法消耗占用额外 X%
            if (释放者 != null)
            {
                消耗 = character.安全四舍五入到Int(释放者.应用猎魔人魔法消耗加成(消耗));
            }

            // The ring check zeroes the cost last, after all multipliers, and only when the cost
            // is positive.
            if (消耗 > 0 && 饰品词条管理器.Instance != null && 饰品词条管理器.Instance.检查魔力之源戒指(释放者))
            {
                消耗 = 0;
            }

            // MP is deducted even when it goes below zero and then clamped to 0; this method does
            // not refuse a cast for lack of MP.
            释放者.true_mp -= 消耗;

            // 强制 MP 下限
            if (释放者.true_mp < 0)
            {
                释放者.true_mp = 0;
            }

            TalentEffectHelper.尝试文档终结技返蓝(释放者, this, 消耗);

            if (副手词条管理器.Instance != null)
            {
                副手词条管理器.Instance.检查气功卷轴(释放者);
            }

            // —— 月亮套装：施法回蓝 ——
            if (释放者.类型 == character.角色类型.玩家 && 释放者.套装层 != null && 释放者.套装层.月亮 != null && 释放者.套装层.月亮.套装件数 >= 1)
            {
                int 古神回蓝 = 释放者.套装层.月亮.结算施法回蓝(释放者);
                if (古神回蓝 > 0 && GamePlay.Instance != null)
                {
                    GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.回蓝, 古神回蓝.ToString());
                }
            }

            TalentEffectHelper.记录奥术涌动施法(释放者);

            // —— 玩家词条：施法时触发的特殊效果与额外获得 ——
            if (释放者.类型 == character.角色类型.玩家)
            {
                List<词条base> 玩家词条列表 = 释放者.获取所有装备词条();
                if (玩家词条列表.Count > 0)
                {
                    foreach (词条base 词条 in 玩家词条列表)
                    {
                        switch (词条.类型)
                        {
                            case 词条base.词条类型.特殊效果:
                                {
                                    switch (词条.词条名称)
                                    {
                                        case "武器词条_追魂":
                                            // 属性增伤百分比 serves as the trigger chance here. On
                                            // success the caster moves onto the target, raised 0.3
                                            // scene units.
                                            if (词条.属性增伤百分比 > UnityEngine.Random.value)
                                            {
                                                if (释放者.目标 != null && 释放者.目标.transform != null)
                                                {
                                                    Vector3 dzpos = new Vector3(0f, 0.3f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0f);
                                                    释放者.transform.position = 释放者.目标.transform.position + dzpos;
                                                }
                                            }
                                            break;
                                        case "武器词条_献祭仪式":
                                            // Runs only while the MP ratio is below the affix
                                            // threshold, and only when the HP price is less than
                                            // current HP. The caster then takes defense-adjusted
                                            // self damage, and MP is restored by max MP × 自定义浮点二,
                                            // capped at max.
                                            float 玩家当前魔力比例 = (float)释放者.true_mp / (float)释放者.true_maxMP;
                                            if (词条.属性增伤百分比 > 玩家当前魔力比例)
                                            {
                                                int 生命上限附加 = (int)(释放者.true_maxHP * 词条.自定义浮点一);
                                                if (生命上限附加 < 释放者.true_hp)
                                                {
                                                    int 实际扣除 = character.计算防御后伤害(释放者, 生命上限附加, 释放者, 150f, -1f, true);
                                                    if (实际扣除 > 0)
                                                    {
                                                        long 已吸收护盾量 = character.计算直接扣除生命实际伤害(释放者, 实际扣除);
                                                        释放者.扣除生命值(实际扣除, 释放者);
                                                        伤害统计工具.记录伤害(释放者, 释放者, 已吸收护盾量, 技能名, false, this);
                                                        GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.红色, 已吸收护盾量.ToString());
                                                        int 回蓝量 = (int)(释放者.true_maxMP * 词条.自定义浮点二);
                                                        释放者.true_mp += 回蓝量;
                                                        if (释放者.true_mp > 释放者.true_maxMP)
                                                        {
                                                            释放者.true_mp = 释放者.true_maxMP;
                                                        }
                                                        GamePlay.Instance.发射飞字(释放者.transform.position, 伤害数字.伤害类型.回蓝, 回蓝量.ToString());
                                                        AffixVFXHelper.播放法力回复特效(释放者.transform.position, 回蓝量);
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                }
                            case 词条base.词条类型.额外获得:
                                // 自定义浮点一 is the chance for the bonus drop; the amount dropped is
                                // 额外获得数量.
                                if (词条.自定义浮点一 > UnityEngine.Random.value)
                                {
                                    if (词条.额外获得 == 词条base.额外获得_资源.金币)
                                    {
                                        货币对象池辅助.掉落金币(词条.额外获得数量, 释放者.transform.position, GamePlay.Instance);
                                        AffixVFXHelper.播放资源获取特效(释放者.transform.position, false);
                                    }
                                    else if (词条.额外获得 == 词条base.额外获得_资源.钻石)
                                    {
                                        货币对象池辅助.掉落钻石(词条.额外获得数量, 释放者.transform.position, GamePlay.Instance);
                                        AffixVFXHelper.播放资源获取特效(释放者.transform.position, true);
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            尝试触发剑圣套装飞剑();
            TalentEffectHelper.尝试触发精灵结界(释放者);
            TalentEffectHelper.尝试触发战旗(释放者);
            TalentEffectHelper.触发诡步(释放者);
            TalentEffectHelper.触发火舌(释放者);
            TalentEffectHelper.触发禅定回蓝(释放者);
            TalentEffectHelper.尝试触发禅心(释放者);
            TalentEffectHelper.触发亡者步(释放者);
            TalentEffectHelper.触发神佑(释放者);
            if (技能种类 == 种类.终结技 && 饰品词条管理器.Instance != null)
            {
                饰品词条管理器.Instance.检查时光沙漏(释放者);
            }
            TalentEffectHelper.应用真气回路(释放者);
            TalentEffectHelper.尝试应用灵魂护盾(释放者);
            if (技能名 == "月刃投掷")
            {
                TalentEffectHelper.尝试应用月刃护盾(释放者);
            }
            // Both of these talents restore a full cooldown right after the CDkey reset above.
            if (TalentEffectHelper.检查精灵导引(释放者))
            {
                CDkey = CDtime;
            }
            if (释放者.角色职业 == character.职业.雷法师 && TalentEffectHelper.检查过载免冷却(释放者))
            {
                CDkey = CDtime;
            }
            TalentEffectHelper.检查终极协议(释放者);
            if (子弹 != null)
            {
                TalentEffectHelper.尝试触发终极射手(释放者);
            }
            if (技能名 == "战吼")
            {
                TalentEffectHelper.触发战吼怒涛(释放者);
            }
            TalentEffectHelper.尝试触发天启(释放者);
            TalentEffectHelper.应用灵魂献祭回复(释放者);
            TalentEffectHelper.检查灵魂回响(释放者);
            TalentEffectHelper.触发灵魂链接减伤(释放者);
            TalentEffectHelper.应用纯净减伤(释放者);
            TalentEffectHelper.触发圣光守护(释放者);
            TalentEffectHelper.触发格挡反击(释放者);
            TalentEffectHelper.检查禅心(释放者);
            TalentEffectHelper.尝试触发雷纹(释放者, this);
            TalentEffectHelper.尝试触发烈火步(释放者, this);
            // —— 施法时尝试触发嘲讽 ——
            if (!是酒仙额外释放 && 释放者 != null && 天赋管理器.Instance != null)
            {
                // Taunt checks use three times the caster's attack range.
                float 卡窗查询范围 = 释放者.获取攻击距离() * 3f;
                天赋管理器.Instance.尝试触发嘲讽(释放者, 技能名, 卡窗查询范围);
            }
            }

            // From here on everything runs for normal and extra casts alike.
            if (东方神话效果辅助.应同时施放纯阳剑(this))
            {
                StartCoroutine(东方神话效果辅助.播放纯阳剑演出(this));
            }

            // The spawn coroutine is started before the animation plays. A 醉拳 follow-up is started
            // separately and waits one frame before its own spawn.
            StartCoroutine(释放技能());
            幻化效果辅助.尝试触发王之宝库(this, 是酒仙额外释放);
            幻化效果辅助.尝试触发鲜血斩(释放者);
            镜世界词条辅助.尝试触发充电(释放者, this);
            if (本次触发醉拳连发)
            {
                StartCoroutine(延迟酒仙连发释放技能());
            }
            使用技能时行为();
            播放动画();
        }
    }

    /// <summary>
    /// Uses the key as its own fallback, so a missing term shows the key, or an empty string when
    /// the key is Chinese and the UI language is not.
    /// </summary>
    public string 本地化(string key)
    {
        return 本地化(key, key ?? string.Empty);
    }

    /// <summary>
    /// Returns the translation when the term exists and is non-empty. Otherwise it returns the
    /// fallback after 处理回退文本 filtering. Any exception from the localization manager is swallowed
    /// into the same fallback.
    /// </summary>
    public string 本地化(string key, string fallback)
    {
        if (string.IsNullOrEmpty(key))
        {
            return 处理回退文本(fallback, key);
        }

        try
        {
            if (I2.Loc.LocalizationManager.GetTermData(key) == null)
            {
                return 处理回退文本(fallback, key);
            }

            string 本地化文本 = I2.Loc.LocalizationManager.GetTranslation(key);
            return string.IsNullOrEmpty(本地化文本) ? 处理回退文本(fallback, key) : 本地化文本;
        }
        catch
        {
            return 处理回退文本(fallback, key);
        }
    }

    /// <summary>
    /// Prefers a built-in formula template, then the translation or fallback. If formatting throws,
    /// for example when the template has more placeholders than args, it retries with the filtered
    /// fallback and finally returns the unformatted template.
    /// </summary>
    protected string 本地化格式(string key, string fallbackFormat, params object[] args)
    {
        string 统一模板 = 获取内建公式模板(key);
        if (string.IsNullOrEmpty(统一模板))
        {
            统一模板 = 本地化(key, fallbackFormat);
        }

        try
        {
            return string.Format(统一模板, args);
        }
        catch
        {
            if (!string.IsNullOrEmpty(fallbackFormat))
            {
                try
                {
                    string 安全回退模板 = 处理回退文本(fallbackFormat, key);
                    return string.IsNullOrEmpty(安全回退模板) ? string.Empty : string.Format(安全回退模板, args);
                }
                catch
                {
                }
            }

            return 统一模板 ?? string.Empty;
        }
    }

    /// <summary>
    /// Returns an empty string instead of any fallback when the term is missing, empty or merely
    /// echoes the key. The fallback parameter is not read.
    /// </summary>
    protected string 严格本地化(string key, string fallback = "")
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        try
        {
            if (I2.Loc.LocalizationManager.GetTermData(key) == null)
            {
                return string.Empty;
            }

            string 文本 = I2.Loc.LocalizationManager.GetTranslation(key);
            return string.IsNullOrEmpty(文本) || 文本 == key ? string.Empty : 文本;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Same as 严格本地化 but formatted. An empty template yields an empty string, and a formatting
    /// failure returns the raw template.
    /// </summary>
    protected string 严格本地化格式(string key, string fallbackFormat, params object[] args)
    {
        string 统一模板 = 获取内建公式模板(key);
        if (string.IsNullOrEmpty(统一模板))
        {
            统一模板 = 严格本地化(key);
        }

        if (string.IsNullOrEmpty(统一模板))
        {
            return string.Empty;
        }

        try
        {
            return string.Format(统一模板, args);
        }
        catch
        {
            return 统一模板;
        }
    }

    /// <summary>
    /// A mastery or attribute key and its coefficient, describing one added term in a summon stat
    /// formula shown in tooltips.
    /// </summary>
    protected struct 召唤属性加成项
    {
        public string 属性Key;
        public float 系数;

        public 召唤属性加成项(string 属性Key, float 系数)
        {
            this.属性Key = 属性Key;
            this.系数 = 系数;
        }
    }

    protected 召唤属性加成项 召唤加成(string 属性Key, float 系数)
    {
        return new 召唤属性加成项(属性Key, 系数);
    }

    /// <summary>
    /// Builds a green tooltip line such as target: owner stat x80% + extra terms, with each key
    /// localized through 本地化 using itself as fallback.
    /// </summary>
    protected string 召唤继承属性描述(string 目标属性Key, string 主人属性Key, int 倍率百分比, params 召唤属性加成项[] 加成项)
    {
        string 主行 = 本地化(目标属性Key, 目标属性Key) + ": " + 本地化(主人属性Key, 主人属性Key) + " x" + 倍率百分比.ToString() + "%";
        string 附加行 = 格式化召唤属性加成(加成项);
        if (!string.IsNullOrEmpty(附加行))
        {
            主行 += " + " + 附加行;
        }
        return 召唤成长绿色行(主行);
    }

    /// <summary>
    /// Base-plus-growth variant of the summon stat line; numbers go through 格式化召唤数值, so 10.0 prints
    /// as 10.
    /// </summary>
    protected string 召唤基础属性描述(string 目标属性Key, float 基础值, float 每级成长, params 召唤属性加成项[] 加成项)
    {
        string 主行 = 本地化格式(
        "技能_召唤成长_基础每级",
            "{0} Base: {1}, +{2} per level",
            本地化(目标属性Key, 目标属性Key),
            格式化召唤数值(基础值),
            格式化召唤数值(每级成长));
        string 附加行 = 格式化召唤属性加成(加成项);
        if (!string.IsNullOrEmpty(附加行))
        {
            主行 += " + " + 附加行;
        }
        return 召唤成长绿色行(主行);
    }

    protected string 召唤基础范围属性描述(string 目标属性Key, float 基础最小值, float 基础最大值, float 每级最小成长, float 每级最大成长, params 召唤属性加成项[] 加成项)
    {
        string 主行 = 本地化格式(
        "技能_召唤成长_基础范围每级范围",
            "{0} Base: {1}-{2}, +{3}/+{4} per level",
            本地化(目标属性Key, 目标属性Key),
            格式化召唤数值(基础最小值),
            格式化召唤数值(基础最大值),
            格式化召唤数值(每级最小成长),
            格式化召唤数值(每级最大成长));
        string 附加行 = 格式化召唤属性加成(加成项);
        if (!string.IsNullOrEmpty(附加行))
        {
            主行 += " + " + 附加行;
        }
        return 召唤成长绿色行(主行);
    }

    /// <summary>
    /// Returns an empty string when no term survives filtering, so callers can append the result
    /// unconditionally.
    /// </summary>
    protected string 召唤追加属性描述(string 目标属性Key, params 召唤属性加成项[] 加成项)
    {
        string 附加行 = 格式化召唤属性加成(加成项);
        if (string.IsNullOrEmpty(附加行))
        {
            return string.Empty;
        }

        return 召唤成长绿色行(本地化(目标属性Key, 目标属性Key) + ": +" + 附加行);
    }

    /// <summary>
    /// Shows the averaged owner stats, matching the 双攻平均继承 calculation in 应用宠物平均双攻属性.
    /// </summary>
    protected string 召唤平均继承属性描述(string 目标属性Key, string 主人属性KeyA, string 主人属性KeyB, int 倍率百分比, params 召唤属性加成项[] 加成项)
    {
        string 主行 = 本地化(目标属性Key, 目标属性Key) + ": (" + 本地化(主人属性KeyA, 主人属性KeyA) + " + " + 本地化(主人属性KeyB, 主人属性KeyB) + ") / 2 x" + 倍率百分比.ToString() + "%";
        string 附加行 = 格式化召唤属性加成(加成项);
        if (!string.IsNullOrEmpty(附加行))
        {
            主行 += " + " + 附加行;
        }
        return 召唤成长绿色行(主行);
    }

    protected string 召唤伤害倍率描述(float 基础倍率百分比, float 每级倍率百分比, float 当前倍率百分比)
    {
        return 召唤成长绿色行(
        本地化格式(
            "技能_召唤成长_伤害倍率",
            "Base Damage Multiplier: {0}%, +{1}% per level, Current: {2}%",
            格式化召唤数值(基础倍率百分比),
            格式化召唤数值(每级倍率百分比),
            格式化召唤数值(当前倍率百分比)));
    }

    /// <summary>
    /// Starts with a newline so each line can be appended directly to a description.
    /// </summary>
    protected string 召唤成长绿色行(string text)
    {
        return "\n<color=#00FF00>" + text + "</color>";
    }

    /// <summary>
    /// Groups terms with approximately equal coefficients and skips terms with an empty key or a
    /// coefficient of 0 or less. For example, (A, 0.5), (B, 0.5) and (C, 1) give (A + B) x0.5 + C,
    /// since a coefficient of 1 prints no multiplier.
    /// </summary>
    private string 格式化召唤属性加成(params 召唤属性加成项[] 加成项)
    {
        if (加成项 == null || 加成项.Length == 0)
        {
            return string.Empty;
        }

        List<string> 公式项 = new List<string>();
        // Marks terms already folded into an earlier group so they are not listed twice.
        bool[] 已合并 = new bool[加成项.Length];
        for (int i = 0; i < 加成项.Length; i++)
        {
            if (已合并[i] || string.IsNullOrEmpty(加成项[i].属性Key) || 加成项[i].系数 <= 0f)
            {
                continue;
            }

            List<string> 同系数属性 = new List<string>();
            同系数属性.Add(本地化(加成项[i].属性Key, 加成项[i].属性Key));
            已合并[i] = true;

            for (int x = i + 1; x < 加成项.Length; x++)
            {
                if (已合并[x] || 加成项[x].属性Key == null)
                {
                    continue;
                }

                if (Mathf.Approximately(加成项[i].系数, 加成项[x].系数))
                {
                    同系数属性.Add(本地化(加成项[x].属性Key, 加成项[x].属性Key));
                    已合并[x] = true;
                }
            }

            string 属性和 = 同系数属性.Count > 1 ? "(" + string.Join(" + ", 同系数属性) + ")" : 同系数属性[0];
            if (Mathf.Approximately(加成项[i].系数, 1f))
            {
                公式项.Add(属性和);
            }
            else
            {
                公式项.Add(属性和 + " x" + 格式化召唤数值(加成项[i].系数));
            }
        }

        return string.Join(" + ", 公式项);
    }

    /// <summary>
    /// Whole numbers print without decimals; other values keep at most two, so 1.25 prints as 1.25
    /// and 0.333 as 0.33.
    /// </summary>
    private static string 格式化召唤数值(float value)
    {
        if (Mathf.Approximately(value, Mathf.Round(value)))
        {
            return Mathf.RoundToInt(value).ToString();
        }

        return value.ToString("0.##");
    }

    /// <summary>
    /// Formula templates that take priority over localization for these keys, so their layout is
    /// the same in every language.
    /// </summary>
    private static string 获取内建公式模板(string key)
    {
        switch (key)
        {
            case "技能_召唤成长_附加乘算":
                return "{0} +{1}*{2}";
            case "技能_召唤成长_附加值":
                return "{0} +{1}";
            case "技能_召唤成长_附加双值":
                return "{0} +{1}+{2}";
            case "技能_召唤成长_等式乘算":
                return "{0} = {1}*{2}";
            case "技能_召唤成长_伤害平均公式":
                return "{0} = ({1}+{2})/2*{3}% + {4}*{5}";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Chinese fallback text is allowed when the current language name contains Chinese or 中文, or
    /// starts with zh in any case.
    /// </summary>
    private bool 技能描述允许中文回退()
    {
        string 当前语言 = I2.Loc.LocalizationManager.CurrentLanguage ?? string.Empty;
        return 当前语言.Contains("Chinese")
            || 当前语言.Contains("中文")
            || 当前语言.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Non-empty fallback text is returned unless it contains CJK characters while the UI is not
    /// Chinese, in which case the result is empty. With no fallback, the key itself is returned
    /// under the same rule. In English, a missing key 技能_冷却 therefore yields an empty string.
    /// </summary>
    private string 处理回退文本(string fallback, string key)
    {
        if (!string.IsNullOrEmpty(fallback))
        {
            return 技能描述允许中文回退() || !包含中文字符(fallback)
                ? fallback
                : string.Empty;
        }

        return !技能描述允许中文回退() && 包含中文字符(key)
            ? string.Empty
            : (key ?? string.Empty);
    }

    private static bool 包含中文字符(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            // Checks only the CJK Unified Ideographs block from U+4E00 to U+9FFF; punctuation and
            // other CJK blocks do not count.
            if (c >= 0x4E00 && c <= 0x9FFF)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 将技能直接生成的坐标限制在当前主相机视口内（视口比例 0～1，四周保留边距）。
    /// </summary>
    protected Vector3 钳制技能生成坐标(Vector3 世界坐标, float 视口边距 = 0.02f)
    {
        // Without a main camera, or when the viewport projection is NaN or infinite, the position
        // is returned unchanged.
        Camera cam = Camera.main;
        if (cam == null)
        {
            return 世界坐标;
        }

        Vector3 视口 = cam.WorldToViewportPoint(世界坐标);
        if (float.IsNaN(视口.x) || float.IsNaN(视口.y) || float.IsInfinity(视口.x) || float.IsInfinity(视口.y))
        {
            return 世界坐标;
        }

        // With the default margin of 0.02, X and Y are clamped to 0.02 to 0.98 of the viewport,
        // keeping spawns just inside the screen edge.
        float e = Mathf.Clamp01(视口边距);
        视口.x = Mathf.Clamp(视口.x, e, 1f - e);
        视口.y = Mathf.Clamp(视口.y, e, 1f - e);
        float depth = Mathf.Abs(世界坐标.z - cam.transform.position.z);
        // Viewport-to-world conversion needs a depth in front of the near clip plane. A point too
        // close uses the camera's distance from z = 0, and failing that, near plane + 0.01.
        if (depth < cam.nearClipPlane + 0.01f)
        {
            depth = Mathf.Abs(cam.transform.position.z);
            if (depth < cam.nearClipPlane + 0.01f)
            {
                depth = cam.nearClipPlane + 0.01f;
            }
        }

        视口.z = depth;
        Vector3 结果 = cam.ViewportToWorldPoint(视口);
        // The original Z is restored, so clamping only moves the point in X and Y.
        结果.z = 世界坐标.z;
        return 结果;
    }

    /// <summary>
    /// Spawns a prefab at a clamped position under the bullet layer and wires its bullets like
    /// 同步子级, with fresh talent bonuses. Unlike 同步子级, it does not set 允许释放技能计时 or add a 组合子弹容器.
    /// Returns null when the pool cannot create the object.
    /// </summary>
    public GameObject 创建自由子弹(GameObject 子弹, Vector3 坐标)
    {
        坐标 = 钳制技能生成坐标(坐标);
        GameObject 技能子弹 = 子弹对象池辅助.创建子弹(子弹, 坐标, Unity.Mathematics.quaternion.identity, 层级.Instance.子弹层);
        if (技能子弹 != null)
        {
            List<子弹Base> 全部子弹 = 获取全部子弹组件(技能子弹.transform);
            天赋管理器.技能天赋加成 技能加成 = default(天赋管理器.技能天赋加成);
            if (释放者 != null && 天赋管理器.Instance != null)
            {
                技能加成 = 天赋管理器.Instance.计算技能天赋加成(释放者, 技能名);
            }
            for (int i = 0; i < 全部子弹.Count; i++)
            {
                子弹Base 子弹项 = 全部子弹[i];
                if (子弹项 == null)
                {
                    continue;
                }
                子弹项.释放人 = 释放者;
                子弹项.父技能 = this; // 让子弹能访问技能成长的描述格式化方法
                设置子弹归属(子弹项);
                子弹项.初始化(this, 释放者);
                子弹项.重置池化成长数值();
                应用技能成长到子弹(子弹项);
                子弹项.应用技能天赋加成(技能加成);
                尝试强制木桩统计(子弹项);
            }
        }
        return 技能子弹;
    }

    /// <summary>
    /// Accepts either a GameObject, using its first bullet, or a 子弹Base directly. It deals that
    /// bullet's damage to the target and returns whether it did; a dead target or any other object
    /// type returns false.
    /// </summary>
    protected bool DOTween触发伤害(object 子弹, character 目标)
    {
        if (子弹 == null || 目标 == null || 目标.true_hp <= 0)
        {
            return false;
        }

        子弹Base 全部子弹 = null;
        if (子弹 is GameObject)
        {
            全部子弹 = 获取首个子弹组件(子弹 as GameObject);
        }
        else if (子弹 is 子弹Base)
        {
            全部子弹 = 子弹 as 子弹Base;
        }

        if (全部子弹 != null)
        {
            全部子弹.造成伤害(目标);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds landing hit checks on every tween update and once more on completion, so a bullet moved
    /// by a tween still hits along its path. Both callbacks tolerate the object having been
    /// destroyed.
    /// </summary>
    protected void 配置DOTween子弹命中检测(Tween tween, GameObject 子弹对象)
    {
        if (tween == null || 子弹对象 == null)
        {
            return;
        }

        tween.OnUpdate(() =>
        {
            if (子弹对象 == null)
            {
                return;
            }
            子弹Base sb = 获取首个子弹组件(子弹对象);
            if (sb != null && !sb.已销毁)
            {
                sb.强制落点命中检测();
            }
        });
        tween.OnComplete(() =>
        {
            if (子弹对象 == null)
            {
                return;
            }
            子弹Base sb = 获取首个子弹组件(子弹对象);
            if (sb != null && !sb.已销毁)
            {
                sb.强制落点命中检测();
            }
        });
    }

    //生成技能描述（使用本地化）
    virtual public void 生成描述()
    {
        // The growth component builds its own description first, and then this skill's 生成主描述 runs,
        // so a subclass can read what growth prepared.
        技能成长 成长 = 获取并修复技能成长();
        if (成长 != null)
        {
            成长.获取层级();
            成长.生成主描述();
        }

        // 调用生成主描述，获取本体技能的主描述内容
        生成主描述();

        //获取主描述并拼接
        string 基础描述 = 主描述;
        //冷却时间
        string 冷却描述 = "\n" + 本地化("技能_冷却") + ":" + CDtime.ToString("F2");

        // Only the talent ratio and 获取技能冷却缩减加成 are added here; the throttled 刷新冷却修正缓存 used by
        // Update sums further reductions. The total is clamped to 0.7, and a CDtime of 4 with 0.25
        // reduction shows 3.00.
        if (释放者 != null)
        {
            float 实际冷却缩减 = 0f;
            if (天赋管理器.Instance != null)
            {
                实际冷却缩减 = 天赋管理器.Instance.计算技能天赋加成(释放者, 技能名).冷却减少比例;
                实际冷却缩减 += TalentEffectHelper.获取技能冷却缩减加成(释放者, 技能名);
            }
            float 总冷却缩减 = 忽略冷却缩减 ? 0f : Mathf.Clamp(释放者.true_冷却缩减 + 实际冷却缩减, 0f, 0.7f);
            if (总冷却缩减 > 0.001f)
            {
                float 最终冷却 = CDtime * (1f - 总冷却缩减);
                冷却描述 += " <color=#00BFFF>(" + 获取描述显示实际冷却时间(最终冷却).ToString("F2") + ")</color>";
            }
        }

        基础描述 += 冷却描述;

        天赋管理器.技能天赋加成 描述天赋加成 = default(天赋管理器.技能天赋加成);
        if (释放者 != null && 天赋管理器.Instance != null)
        {
            描述天赋加成 = 天赋管理器.Instance.计算技能天赋加成(释放者, 技能名);
        }
        技能成长 技能成长组件 = 成长;
        if (子弹 != null)
        {
            子弹Base 描述子弹 = 获取首个子弹组件(子弹);
            if (描述子弹 != null)
            {
                long 每级增伤 = 技能成长组件 != null ? 技能成长组件.伤害倍率 : 0;
                // A prefab multiplier of 100 with growth 20 at level 3 gives 140, and a talent
                // damage bonus of 0.1 then gives 154, truncated to long.
                long 最终倍率 = 描述子弹.伤害倍率 + 每级增伤 * (等级 - 1);
                最终倍率 = (long)(最终倍率 * (1f + 描述天赋加成.伤害加成比例));
                基础描述 += "\n" + 本地化("技能_伤害倍率") + ":" + 最终倍率.ToString() + "%";
                List<属性增伤> 描述属性增伤列表 = 获取描述属性增伤组件列表(描述子弹);
                foreach (属性增伤 component in 描述属性增伤列表)
                {
                    基础描述 += 格式化属性增伤描述(component);
                }

                int 固化穿透 = 描述子弹.穿透 + (技能成长组件 != null ? 技能成长组件.穿透 * (等级 - 1) : 0) + 描述天赋加成.穿透增加;
                // Penetration is shown only between 2 and 899; 1 is the default and larger values
                // are treated as unlimited.
                if (固化穿透 > 1 && 固化穿透 < 900)
                {
                    基础描述 += "\n" + 本地化("技能_穿透") + ":" + 固化穿透.ToString();
                }

                float 持续时间 = 描述子弹.生命周期 * (1f + 描述天赋加成.存在时间加成比例);
                // The threshold here is 1.5, so lifetimes of 1.5 or less are
                // not listed.
                if (持续时间 > 1.5f)
                {
                    基础描述 += "\n " + 本地化("技能_存在时间") + ":" + 持续时间.ToString("0.##");
                }

                if (描述子弹.形态 == 子弹Base.子弹形态.追踪敌人)
                {
                    基础描述 += "\n <color=#ADF354>" + 本地化("技能_自动追踪") + "</color>";
                }

                if (描述子弹.击退 > 0.3f)
                {
                    // Knockback adds the growth knockback once rather than per level.
                    基础描述 += "\n <color=#FF6266>" + 本地化("技能_击退") + ":" + (描述子弹.击退 + (技能成长组件 != null ? 技能成长组件.击退 : 0f)).ToString() + "</color>";
                }
                if (描述子弹.GetComponent<BuffSkill>())
                {
                    // Chance is the BuffSkill trigger chance plus one level of growth buff概率,
                    // shown as a truncated percent, so 0.25 shows as 25.
                    int 概率描述 = (int)((描述子弹.GetComponent<BuffSkill>().触发概率 + (技能成长组件 != null ? 技能成长组件.buff概率 : 0f)) * 100);
                    string buff名 = 本地化("BUFF_" + 描述子弹.GetComponent<BuffSkill>().buff.GetComponent<Buff>().buff名);
                    string 颜色标签 = "";
                    switch (描述子弹.GetComponent<BuffSkill>().buff.GetComponent<Buff>().类型)
                    {
                        case Buff.buff类型.中毒: 颜色标签 = "<color=#ADF354>" + buff名 + "</color>"; break;
                        case Buff.buff类型.燃烧: 颜色标签 = "<color=#FF6266>" + buff名 + "</color>"; break;
                        case Buff.buff类型.减速: 颜色标签 = "<color=#A0E2FF>" + buff名 + "</color>"; break;
                        case Buff.buff类型.冻结: 颜色标签 = "<color=#A0E2FF>" + buff名 + "</color>"; break;
                        case Buff.buff类型.流血: 颜色标签 = "<color=#FF6266>" + buff名 + "</color>"; break;
                        case Buff.buff类型.寄生: 颜色标签 = "<color=#EFC9FA>" + buff名 + "</color>"; break;
                        case Buff.buff类型.眩晕: 颜色标签 = "<color=#F6C24E>" + buff名 + "</color>"; break;
                        case Buff.buff类型.自定义: 颜色标签 = "<color=#FF00CF>" + buff名 + "</color>"; break;
                    }
                    基础描述 += "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_叠buff"), 概率描述, 颜色标签);
                }
                if (描述子弹.GetComponent<击中效果>())
                {
                    击中效果 eff = 描述子弹.GetComponent<击中效果>();
                    int 概率描述 = (int)(eff.触发概率 * 100);
                    int 数值描述 = (int)(eff.数值 * 100);
                    string 概率字符 = 概率描述.ToString() + "%";
                    string 数值字符 = 数值描述.ToString() + "%";
                    // Effect ordinal 0 is shown as life steal; every other effect uses the mana
                    // steal text.
                    if ((int)eff.效果 == 0)
                    {
                        数值描述 += 技能成长组件 != null ? 技能成长组件.吸血 : 0;
                        基础描述 += "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_吸血描述"), 概率字符, 数值字符);
                    }
                    else
                    {
                        基础描述 += "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_吸蓝描述"), 概率字符, 数值字符);
                    }
                }
                if (描述子弹.GetComponent<种族增伤>())
                {
                    string 种族名 = 本地化("种族_" + 描述子弹.GetComponent<种族增伤>().种族.ToString());
                    int 增伤数值 = 描述子弹.GetComponent<种族增伤>().具体增伤;
                    // A flat race bonus above 0 wins; otherwise the percent bonus is shown, so 0.3
                    // appears as 30.
                    if (描述子弹.GetComponent<种族增伤>().具体增伤 > 0)
                    {
                        基础描述 += "\n <color=#FF00CF> " + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_对种族伤害"), 种族名, 增伤数值) + "</color>";
                    }
                    else
                    {
                        增伤数值 = (int)(描述子弹.GetComponent<种族增伤>().增伤百分比 * 100);
                        基础描述 += "\n <color=#FF00CF> " + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_对种族伤害_百分比"), 种族名, 增伤数值) + "</color>";
                    }
                }
            }
        }

        // 子弹数量（含天赋增加）
        int 固化子弹数 = 子弹数量 + 描述天赋加成.增加子弹数量;
        if (固化子弹数 > 1 || 技能名 == "怨灵冲击")
        {
            基础描述 += "\n" + 本地化("技能_子弹数量") + ":" + 固化子弹数.ToString();
        }
        if (消耗 > 0 || (int)技能种类 == 0)
        {
            // 魔法消耗描述（引发计算：实际技能消耗 = Mathf.RoundToInt((int 消耗 + float 技能倍率) * float 技能消耗))
            float 描述类型倍率 = 1f;
            if (技能种类 == 种类.战技) 描述类型倍率 = 2f;
            if (技能种类 == 种类.终结技) 描述类型倍率 = 3f;
            // Basic attacks show 3 + (等级 - 1) scaled by the talent cost reduction; other kinds
            // show 消耗 + 类型倍率 × (等级 - 1). At level 1 the two formulas agree with the charged cost.
            int 最终需消耗MP = (int)技能种类 == 0 ? Mathf.RoundToInt((3f + (等级 - 1)) * (1f - 描述天赋加成.消耗减少比例)) : Mathf.RoundToInt((消耗 + 描述类型倍率 * (等级 - 1)) * (1f - 描述天赋加成.消耗减少比例));
            基础描述 += "\n" + 本地化("技能_魔法消耗") + ":" + 最终需消耗MP.ToString();
        }
        基础描述 = 优化召唤描述文本(基础描述);

        string 释放距离文本 = "";
        switch (攻击距离)
        {
            case 距离.近战: 释放距离文本 = "近战"; break;
            case 距离.中近: 释放距离文本 = "短距离"; break;
            case 距离.中距离: 释放距离文本 = "中距离"; break;
            case 距离.远程: 释放距离文本 = "远距离"; break;
            case 距离.全屏: 释放距离文本 = "全屏"; break;
        }

        完整描述 += "\n " + 本地化("技能_释放距离") + ":" + 本地化("技能_" + 释放距离文本);
        完整描述 = 基础描述;
    }

    /// <summary>
    /// Only for summon descriptions, it splits into lines, drops blank ones, and keeps the first of
    /// any lines whose tag-stripped, space-free, lower-cased text matches, treating full-width
    /// colon and parentheses as ASCII. Kept lines keep their tags but lose trailing spaces.
    /// </summary>
    private string 优化召唤描述文本(string 原描述)
    {
        if (string.IsNullOrEmpty(原描述))
        {
            return 原描述;
        }

        if (!是召唤描述(原描述))
        {
            return 原描述;
        }

        string[] 行列表 = 原描述.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
        List<string> 保留行 = new List<string>(行列表.Length);
        HashSet<string> 已保留行 = new HashSet<string>();

        for (int i = 0; i < 行列表.Length; i++)
        {
            string 原始行 = 行列表[i];
            if (string.IsNullOrWhiteSpace(原始行))
            {
                continue;
            }

            string 纯文本 = 去除富文本标签(原始行).Trim();
            if (string.IsNullOrEmpty(纯文本))
            {
                continue;
            }

            string 归一化 = 纯文本
                .Replace(" ", "")
                .Replace("：", ":")
                .Replace("（", "(")
                .Replace("）", ")")
                .ToLowerInvariant();

            if (!已保留行.Add(归一化))
            {
                continue;
            }

            保留行.Add(原始行.TrimEnd());
        }

        return string.Join("\n", 保留行);
    }

    /// <summary>
    /// Detects a summon description by the word summon in Chinese, English, Korean or Japanese
    /// anywhere in the text.
    /// </summary>
    private bool 是召唤描述(string 描述)
    {
        return 描述.Contains("召唤")
            || 描述.Contains("Summon")
            || 描述.Contains("소환")
            || 描述.Contains("召喚");
    }

    private bool 是重复召唤成长行(string 当前纯文本, List<string> 已保留行)
    {
        bool 属于生命 = 当前纯文本.Contains("生命") && 当前纯文本.Contains("+") && 当前纯文本.Contains("掌握");
        bool 属于物攻 = 当前纯文本.Contains("物理攻击") && 当前纯文本.Contains("+") && 当前纯文本.Contains("掌握");
        bool 属于法攻 = 当前纯文本.Contains("魔法攻击") && 当前纯文本.Contains("+") && 当前纯文本.Contains("掌握");

        if (!属于生命 && !属于物攻 && !属于法攻)
        {
            return false;
        }

        for (int i = 0; i < 已保留行.Count; i++)
        {
            string 已保留纯文本 = 去除富文本标签(已保留行[i]);

            if (属于生命 && 已保留纯文本.Contains("生命"))
            {
                if (已保留纯文本.Contains("=") || 已保留纯文本.Contains("基础"))
                {
                    return true;
                }
            }

            if (属于物攻 && 已保留纯文本.Contains("物理攻击"))
            {
                if (已保留纯文本.Contains("=") || 已保留纯文本.Contains("基础"))
                {
                    return true;
                }
            }

            if (属于法攻 && 已保留纯文本.Contains("魔法攻击"))
            {
                if (已保留纯文本.Contains("=") || 已保留纯文本.Contains("基础"))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Drops everything from each &lt; to the next &gt;. For example,
    /// &lt;color=#fff&gt;HP&lt;/color&gt; becomes HP. A &lt; with no closing &gt; drops the rest of
    /// the string.
    /// </summary>
    private string 去除富文本标签(string 文本)
    {
        if (string.IsNullOrEmpty(文本))
        {
            return string.Empty;
        }

        bool 在标签中 = false;
        StringBuilder 结果 = new StringBuilder(文本.Length);
        foreach (char 字符 in 文本)
        {
            if (字符 == '<')
            {
                在标签中 = true;
                continue;
            }

            if (字符 == '>' && 在标签中)
            {
                在标签中 = false;
                continue;
            }

            if (!在标签中)
            {
                结果.Append(字符);
            }
        }

        return 结果.ToString();
    }
    //播放动画任务
    virtual public void 播放动画()
    {

        if (!释放者)
        {
            return;
        }


        // SPUM characters play ATTACK with an index chosen by 释放动画: 0 melee, 1 skill melee, 2 bow,
        // 3 skill bow, 4 cast, 5 skill cast. All other characters use the native attack trigger.
        if (释放者.模式 == character.动画模式.SPUM && 释放者._prefabs != null)
        {
            // SPUM动画模式：根据释放动画类型播放
            switch (释放动画)
            {
                case 攻击动画.普攻近战:
                    释放者._prefabs.PlayAnimation(PlayerState.ATTACK, 0); // 攻击动作
                    break;
                case 攻击动画.普攻施法:
                    释放者._prefabs.PlayAnimation(PlayerState.ATTACK, 4); // 施法动作
                    break;
                case 攻击动画.普攻射箭:
                    释放者._prefabs.PlayAnimation(PlayerState.ATTACK, 2); // 射箭动作
                    break;
                case 攻击动画.技能近战:
                    释放者._prefabs.PlayAnimation(PlayerState.ATTACK, 1); // 技能攻击动作
                    break;
                case 攻击动画.技能施法:
                    释放者._prefabs.PlayAnimation(PlayerState.ATTACK, 5); // 技能施法动作
                    break;

                case 攻击动画.技能射箭:
                    释放者._prefabs.PlayAnimation(PlayerState.ATTACK, 3); // 技能射箭动作
                    break;


            }
        }
        else
        {
            // 原生动画模式：使用原有的动画触发逻辑
            释放者.触发原生动画("攻击");
        }
    }

    /// <summary>
    /// Plays the cast sound at the skill object's position; subclasses override this to add their
    /// own cast behaviour.
    /// </summary>
    virtual public void 使用技能时行为()
    {
        if (释放音效)
        {
            声音.播放世界音效(释放音效, transform.position);
        }
    }

    /// <summary>
    /// Waits one frame so the extra cast does not spawn in the same frame as the original. It gives
    /// up if the skill was destroyed or disabled, or the caster is dead. The counter is raised just
    /// before the coroutine that consumes it starts.
    /// </summary>
    private System.Collections.IEnumerator 延迟酒仙连发释放技能()
    {
        yield return null;

        if (this == null || !isActiveAndEnabled || 释放者 == null || 释放者.状态 == 角色状态.死亡 || 释放者.true_hp <= 0)
        {
            yield break;
        }

        待处理酒仙额外释放次数++;
        if (东方神话效果辅助.应同时施放纯阳剑(this))
        {
            StartCoroutine(东方神话效果辅助.播放纯阳剑演出(this));
        }
        StartCoroutine(释放技能());
    }

    /// <summary>
    /// One material shared by every skill instance, created on first use from the built-in
    /// Sprites/Default shader, and left null when that shader is missing.
    /// </summary>
    private static Material 剑系飞剑拖尾材质缓存;

    private static Material 获取剑系飞剑拖尾材质()
    {
        if (剑系飞剑拖尾材质缓存 == null)
        {
            Shader 着色器 = Shader.Find("Sprites/Default");
            if (着色器 != null)
            {
                剑系飞剑拖尾材质缓存 = new Material(着色器);
            }
        }

        return 剑系飞剑拖尾材质缓存;
    }

    /// <summary>
    /// Returns five points: start, a raised take-off point, a cruise point 45% toward the target
    /// lifted above both ends, a dive point 72% from cruise toward the target, and the target. All
    /// random ranges are multiplied by the scene scale, and the side sway narrows from 1.15× at
    /// cruise to 0.35× at the dive.
    /// </summary>
    private static Vector3[] 构建剑系飞剑曲线路径(
        Vector3 起始位置,
        Vector3 目标位置,
        float 场景缩放,
        float 升空高度最小,
        float 升空高度最大,
        float 巡航抬升最小,
        float 巡航抬升最大,
        float 俯冲抬升最小,
        float 俯冲抬升最大,
        float 横向摆动)
    {
        Vector3 起飞控制点 = 起始位置;
        起飞控制点.y += UnityEngine.Random.Range(升空高度最小, 升空高度最大) * 场景缩放;
        起飞控制点.x += UnityEngine.Random.Range(-横向摆动, 横向摆动) * 场景缩放;

        Vector3 巡航控制点 = Vector3.Lerp(起飞控制点, 目标位置, 0.45f);
        巡航控制点.y = Mathf.Max(起飞控制点.y, 目标位置.y) + UnityEngine.Random.Range(巡航抬升最小, 巡航抬升最大) * 场景缩放;
        巡航控制点.x += UnityEngine.Random.Range(-横向摆动 * 1.15f, 横向摆动 * 1.15f) * 场景缩放;

        Vector3 俯冲控制点 = Vector3.Lerp(巡航控制点, 目标位置, 0.72f);
        俯冲控制点.y += UnityEngine.Random.Range(俯冲抬升最小, 俯冲抬升最大) * 场景缩放;
        俯冲控制点.x += UnityEngine.Random.Range(-横向摆动 * 0.35f, 横向摆动 * 0.35f) * 场景缩放;

        return new Vector3[]
        {
            起始位置,
            起飞控制点,
            巡航控制点,
            俯冲控制点,
            目标位置
        };
    }

    /// <summary>
    /// Makes the sword a kinematic, gravity-free trigger so the tween, not physics, moves it. It
    /// enables every collider and sprite, and sets up a short tapered trail. Clear removes trail
    /// points left from the object's previous pooled life.
    /// </summary>
    private void 配置剑圣套装飞剑外观(GameObject 飞剑对象, Color 起始颜色, Color 结束颜色)
    {
        if (飞剑对象 == null)
        {
            return;
        }

        Rigidbody2D rb = 飞剑对象.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            rb.gravityScale = 0f;
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.simulated = true;
        }

        Collider2D[] colliders = 飞剑对象.GetComponentsInChildren<Collider2D>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] == null)
            {
                continue;
            }

            colliders[i].enabled = true;
            colliders[i].isTrigger = true;
        }

        SpriteRenderer[] renderers = 飞剑对象.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != null)
            {
                renderers[i].enabled = true;
            }
        }

        TrailRenderer 拖尾 = 飞剑对象.GetComponent<TrailRenderer>();
        if (拖尾 == null)
        {
            拖尾 = 飞剑对象.AddComponent<TrailRenderer>();
        }

        拖尾.time = 0.16f;
        拖尾.startWidth = 0.06f;
        拖尾.endWidth = 0.005f;
        拖尾.alignment = LineAlignment.TransformZ;
        拖尾.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        拖尾.receiveShadows = false;

        Material 拖尾材质 = 获取剑系飞剑拖尾材质();
        if (拖尾材质 != null)
        {
            拖尾.sharedMaterial = 拖尾材质;
        }

        拖尾.startColor = 起始颜色;
        拖尾.endColor = 结束颜色;
        拖尾.emitting = true;
        拖尾.Clear();
        子弹Base.统一飞剑渲染层级(飞剑对象);
    }

    /// <summary>
    /// When a player casts a skill whose name contains 剑 while the swordmaster set's shuttle is
    /// active, a sword deals 60% of the caster's average damage and flies a random curved path
    /// through nearby enemies. Hits are detected on every tween update.
    /// </summary>
    private void 尝试触发剑圣套装飞剑()
    {
        if (释放者 == null || 释放者.类型 != character.角色类型.玩家)
        {
            return;
        }

        if (string.IsNullOrEmpty(技能名) || !技能名.Contains("剑", StringComparison.Ordinal))
        {
            return;
        }

        if (释放者.套装层 == null || 释放者.套装层.剑圣 == null || !释放者.套装层.剑圣.是否启用穿梭() || GamePlay.Instance == null || 层级.Instance == null || 层级.Instance.设置UI == null)
        {
            return;
        }

        int 穿梭次数 = Mathf.Max(1, 释放者.套装层.剑圣.获取穿梭次数());
        // Targets the closest 穿梭 + 1 enemies, capped at 4; one shuttle therefore seeks two
        // enemies.
        int 目标数量 = Mathf.Clamp(穿梭次数 + 1, 1, 4);
        System.Collections.Generic.List<character> 附近敌人 =
            获取附近敌人列表(释放者, 目标数量);
        if (附近敌人.Count == 0)
        {
            return;
        }

        GameObject 飞剑预制体 = GamePlay.Instance.剑圣飞剑 != null
            ? GamePlay.Instance.剑圣飞剑
            : GamePlay.Instance.飞剑;
        if (飞剑预制体 == null)
        {
            return;
        }

        GameObject 临时飞剑 = 子弹对象池辅助.创建子弹(飞剑预制体, 释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
        if (临时飞剑 == null)
        {
            return;
        }
        bool 使用对象池回收 = true;
        bool 是临时飞剑 = false;

        特殊子弹base 特殊子弹组件 = 临时飞剑.GetComponent<特殊子弹base>();
        // A pooled sword without a 特殊子弹base is returned to the pool and replaced by a temporary
        // sword object, which is destroyed or recycled through its own helper instead of the pool.
        if (特殊子弹组件 == null)
        {
            子弹对象池辅助.归还子弹(临时飞剑);
            临时飞剑 = 子弹Base.创建临时飞剑对象(释放者, 飞剑预制体, "剑圣飞剑_临时", new Color(0.78f, 1f, 1f, 0.95f), new Color(0.30f, 0.72f, 1f, 0.05f));
            if (临时飞剑 == null)
            {
                return;
            }
            使用对象池回收 = false;
            是临时飞剑 = true;

            特殊子弹组件 = 临时飞剑.GetComponent<特殊子弹base>();
            if (特殊子弹组件 == null)
            {
                特殊子弹组件 = 临时飞剑.AddComponent<特殊子弹base>();
            }

            子弹Base 兼容子弹组件 = 临时飞剑.GetComponent<子弹Base>();
            if (兼容子弹组件 != null)
            {
                兼容子弹组件.已销毁 = true;
                兼容子弹组件.enabled = false;
                Destroy(兼容子弹组件);
            }
        }

        if (特殊子弹组件 == null)
        {
            if (使用对象池回收)
            {
                子弹对象池辅助.归还子弹(临时飞剑);
            }
            else
            {
                Destroy(临时飞剑);
            }
            return;
        }

        子弹Base 兼容子弹组件2 = 临时飞剑.GetComponent<子弹Base>();
        bool 回收前恢复子弹组件 = false;
        // A pooled sword's regular bullet component is disabled and marked destroyed for the
        // flight so only the special component deals damage. Both flags are restored before it
        // goes back to the pool.
        if (兼容子弹组件2 != null && 使用对象池回收)
        {
            回收前恢复子弹组件 = true;
            兼容子弹组件2.已销毁 = true;
            兼容子弹组件2.enabled = false;
        }

        特殊子弹组件.释放人 = 释放者;
        特殊子弹组件.技能名 = "剑圣飞剑";
        float 期望伤害 = (float)character.获取安全平均值(释放者.true_最大物理伤害, 释放者.true_最小物理伤害);
        if (类型 == 技能类型.魔法)
        {
            期望伤害 = (float)character.获取安全平均值(释放者.true_最大魔法伤害, 释放者.true_最小魔法伤害);
        }
        特殊子弹组件.伤害值 = Mathf.Max(1, character.安全四舍五入到Int(期望伤害 * 0.6f));
        配置剑圣套装飞剑外观(
            临时飞剑,
            new Color(0.78f, 1f, 1f, 0.95f),
            new Color(0.30f, 0.72f, 1f, 0.05f));
        特效屏蔽工具.标记为特效根(临时飞剑);

        float 场景缩放 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
        Vector3 当前位置 = 临时飞剑.transform.position;
        List<Vector3> 路径点 = new List<Vector3> { 当前位置 };

        // With one enemy, the sword shuttles between caster and target 穿梭 + 2 times, clamped to 2
        // to 6. Each trip adds an outward and a return curve of four points, landing near the
        // start each time.
        if (附近敌人.Count == 1)
        {
            Vector3 最近敌人位置 = 附近敌人[0].transform.position;
            int 额外目标数 = Mathf.Clamp(穿梭次数 + 2, 2, 6);
            Vector3 穿梭中心 = 当前位置;
            for (int i = 0; i < 额外目标数; i++)
            {
                Vector3 命中点 = 最近敌人位置 + new Vector3(UnityEngine.Random.Range(-0.12f, 0.12f), UnityEngine.Random.Range(-0.08f, 0.18f), 0f) * 场景缩放;
                Vector3[] 去程路径 = 构建剑系飞剑曲线路径(
                    穿梭中心,
                    命中点,
                    场景缩放,
                    升空高度最小: 0.84f,
                    升空高度最大: 1.20f,
                    巡航抬升最小: 0.28f,
                    巡航抬升最大: 0.62f,
                    俯冲抬升最小: 0.12f,
                    俯冲抬升最大: 0.26f,
                    横向摆动: 0.95f);
                路径点.Add(去程路径[1]);
                路径点.Add(去程路径[2]);
                路径点.Add(去程路径[3]);
                路径点.Add(去程路径[4]);

                Vector3 回落点 = 当前位置 + new Vector3(UnityEngine.Random.Range(-0.20f, 0.20f), UnityEngine.Random.Range(-0.08f, 0.22f), 0f) * 场景缩放;
                Vector3[] 回程路径 = 构建剑系飞剑曲线路径(
                    命中点,
                    回落点,
                    场景缩放,
                    升空高度最小: 0.72f,
                    升空高度最大: 1.08f,
                    巡航抬升最小: 0.22f,
                    巡航抬升最大: 0.48f,
                    俯冲抬升最小: 0.08f,
                    俯冲抬升最大: 0.20f,
                    横向摆动: 0.75f);
                路径点.Add(回程路径[1]);
                路径点.Add(回程路径[2]);
                路径点.Add(回程路径[3]);
                路径点.Add(回程路径[4]);
                穿梭中心 = 回落点;
            }
        }
        else
        {
            // With several enemies, the sword visits them from nearest to farthest, then flies
            // back down the list to the nearest, each leg adding four curve points.
            Vector3 上一个命中点 = 当前位置;
            for (int i = 0; i < 附近敌人.Count; i++)
            {
                Vector3 命中点 = 附近敌人[i].transform.position + new Vector3(UnityEngine.Random.Range(-0.14f, 0.14f), UnityEngine.Random.Range(-0.08f, 0.16f), 0f) * 场景缩放;
                Vector3[] 去程段路径 = 构建剑系飞剑曲线路径(
                    上一个命中点,
                    命中点,
                    场景缩放,
                    升空高度最小: 0.78f,
                    升空高度最大: 1.15f,
                    巡航抬升最小: 0.24f,
                    巡航抬升最大: 0.55f,
                    俯冲抬升最小: 0.10f,
                    俯冲抬升最大: 0.22f,
                    横向摆动: 0.9f);
                路径点.Add(去程段路径[1]);
                路径点.Add(去程段路径[2]);
                路径点.Add(去程段路径[3]);
                路径点.Add(去程段路径[4]);
                上一个命中点 = 命中点;
            }

            for (int i = 附近敌人.Count - 2; i >= 0; i--)
            {
                Vector3 命中点 = 附近敌人[i].transform.position + new Vector3(UnityEngine.Random.Range(-0.14f, 0.14f), UnityEngine.Random.Range(-0.08f, 0.16f), 0f) * 场景缩放;
                Vector3[] 回程段路径 = 构建剑系飞剑曲线路径(
                    上一个命中点,
                    命中点,
                    场景缩放,
                    升空高度最小: 0.72f,
                    升空高度最大: 1.05f,
                    巡航抬升最小: 0.22f,
                    巡航抬升最大: 0.48f,
                    俯冲抬升最小: 0.08f,
                    俯冲抬升最大: 0.20f,
                    横向摆动: 0.82f);
                路径点.Add(回程段路径[1]);
                路径点.Add(回程段路径[2]);
                路径点.Add(回程段路径[3]);
                路径点.Add(回程段路径[4]);
                上一个命中点 = 命中点;
            }
        }

        Vector3[] 飞行路径 = 路径点.ToArray();
        bool 已清理飞剑 = false;
        临时飞剑.transform.DOKill();
        if (飞行路径.Length > 1)
        {
            Vector3 首段方向 = (飞行路径[1] - 飞行路径[0]).normalized;
            if (首段方向.sqrMagnitude > 0.0001f)
            {
                float 初始角度 = Mathf.Atan2(首段方向.y, 首段方向.x) * Mathf.Rad2Deg;
                临时飞剑.transform.rotation = Quaternion.Euler(0f, 0f, 初始角度);
            }
        }

        // Duration is 0.25 s per path point, clamped to 0.8 to 2.5 s. Two enemies give 1 + 8 + 4 =
        // 13 points, which is 3.25 s before the clamp, so the flight takes 2.5 s.
        float 持续时间 = Mathf.Clamp(0.25f * 飞行路径.Length, 0.8f, 2.5f);
        Vector3 上一帧位置 = 临时飞剑.transform.position;

        // Runs once, guarded by 已清理飞剑, because DOTween also fires OnKill after a tween completes.
        // Only the OnComplete route does a final landing hit check, and the sword is then pooled,
        // recycled or destroyed according to how it was created.
        void 结算命中判定并清理(bool 结算落点命中)
        {
            if (已清理飞剑)
            {
                return;
            }
            已清理飞剑 = true;

            if (临时飞剑 == null)
            {
                return;
            }

            if (结算落点命中)
            {
                if (特殊子弹组件 != null)
                {
                    特殊子弹组件.强制落点命中检测();
                }
                else
                {
                    子弹Base 剑圣兼容子弹 = 获取首个子弹组件(临时飞剑);
                    if (剑圣兼容子弹 != null && !剑圣兼容子弹.已销毁)
                    {
                        剑圣兼容子弹.强制落点命中检测();
                    }
                }
            }

            if (使用对象池回收)
            {
                if (回收前恢复子弹组件 && 兼容子弹组件2 != null)
                {
                    兼容子弹组件2.已销毁 = false;
                    兼容子弹组件2.enabled = true;
                }
                子弹对象池辅助.归还子弹(临时飞剑);
            }
            else if (是临时飞剑)
            {
                子弹Base.回收临时飞剑对象(临时飞剑);
            }
            else
            {
                Destroy(临时飞剑);
            }
        }

        Tween 飞剑轨迹 = 临时飞剑.transform
            .DOPath(飞行路径, 持续时间, PathType.CatmullRom, PathMode.Full3D, 10)
            .SetEase(Ease.InOutQuad)
            .SetLink(临时飞剑)
            .OnComplete(() => 结算命中判定并清理(true))
            .OnKill(() => 结算命中判定并清理(false));

        // Points the sword along its actual frame-to-frame motion and checks hits every update. A
        // zero movement keeps the previous rotation.
        飞剑轨迹.OnUpdate(() =>
        {
            if (临时飞剑 == null)
            {
                return;
            }

            Vector3 飞剑位置 = 临时飞剑.transform.position;
            Vector3 速度方向 = (飞剑位置 - 上一帧位置).normalized;
            if (速度方向 != Vector3.zero)
            {
                float angle = Mathf.Atan2(速度方向.y, 速度方向.x) * Mathf.Rad2Deg;
                // 直接旋转整个GameObject
                临时飞剑.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            }

            if (特殊子弹组件 != null)
            {
                特殊子弹组件.强制落点命中检测();
            }
            else
            {
                子弹Base 剑圣兼容子弹 = 获取首个子弹组件(临时飞剑);
                if (剑圣兼容子弹 != null && !剑圣兼容子弹.已销毁)
                {
                    剑圣兼容子弹.强制落点命中检测();
                }
            }

            上一帧位置 = 飞剑位置;
        });

        // Pops the sword from 0.765 to about 0.97 of unit scale in 0.12 s, then settles to 0.9 for
        // the rest of the flight.
        Vector3 目标缩放 = Vector3.one * 0.9f;
        Vector3 起始缩放 = 目标缩放 * 0.85f;
        临时飞剑.transform.localScale = 起始缩放;

        临时飞剑.transform
            .DOScale(目标缩放 * 1.08f, 0.12f)
            .SetEase(Ease.OutQuad)
            .SetLink(临时飞剑)
            .OnComplete(() =>
            {
                if (临时飞剑 != null)
                {
                    临时飞剑.transform
                        .DOScale(目标缩放, Mathf.Max(0.12f, 持续时间 - 0.12f))
                        .SetEase(Ease.InOutSine)
                        .SetLink(临时飞剑);
                }
            });
    }

    /// <summary>
    /// Gathers living characters from the opposing layer, sorts them by squared distance from the
    /// caster's target (or from the caster when it has none), and returns at most 最大数量. Returns an
    /// empty list when the layers are missing.
    /// </summary>
    private List<character> 获取附近敌人列表(character 释放者, int 最大数量)
    {
        List<character> 结果 = new List<character>();
        if (释放者 == null || 层级.Instance == null)
        {
            return 结果;
        }

        Transform 敌方层 = 释放者.角色队伍 == character.队伍.玩家 ? 层级.Instance.敌人层 : 层级.Instance.玩家层;
        if (敌方层 == null)
        {
            return 结果;
        }

        Vector3 中心 = 释放者.目标 != null ? 释放者.目标.transform.position : 释放者.transform.position;
        List<(character 角色, float 距离平方)> 候选 = new List<(character 角色, float 距离平方)>();
        for (int i = 0; i < 敌方层.childCount; i++)
        {
            character 角色 = 敌方层.GetChild(i).GetComponent<character>();
            if (角色 == null || 角色.状态 == 角色状态.死亡 || 角色.true_hp <= 0)
            {
                continue;
            }

            float 距离平方 = (角色.transform.position - 中心).sqrMagnitude;
            候选.Add((角色, 距离平方));
        }

        候选.Sort((x, y) => x.距离平方.CompareTo(y.距离平方));

        int 数量 = Mathf.Min(最大数量, 候选.Count);
        for (int i = 0; i < 数量; i++)
        {
            结果.Add(候选[i].角色);
        }

        return 结果;
    }

    //技能释放行为
    virtual public System.Collections.IEnumerator 释放技能()
    {
        // Consumes one queued extra cast, so this run skips the transform effects and the 连击 roll.
        bool 是酒仙额外释放 = 待处理酒仙额外释放次数 > 0;
        if (是酒仙额外释放)
        {
            待处理酒仙额外释放次数--;
        }

        // —— 幻化词条检测（魅魔/白毛修女）：进入动作前时播特效 ——
        if (!是酒仙额外释放 && 释放者 != null && 释放者.类型 == character.角色类型.玩家)
        {
            if (幻化效果辅助.检测幻化效果(释放者, 幻化效果类型.魅魔))
            {
                幻化特效管理器.Instance.播放魅魔特效(释放者.transform.position);
            }
            if (幻化效果辅助.检测幻化效果(释放者, 幻化效果类型.白毛修女))
            {
                幻化特效管理器.Instance.播放白毛修女特效(释放者.transform.position);
            }
        }

        float 子弹释放等待时间 = 等待释放子弹时间;
        if (释放者 != null && 天赋管理器.Instance != null)
        {
            int 狙击加速点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_41_arch_snipe_stance");
            if (狙击加速点数 > 0)
            {
                // Each snipe-stance point cuts the spawn delay by 8% and each fast-cast point by
                // 6%, multiplicatively, each floored at 10%. Three snipe points turn 0.5 s into
                // 0.38 s.
                子弹释放等待时间 *= Mathf.Max(0.1f, 1f - 0.08f * 狙击加速点数);
            }
            int 法师速施点数 = 天赋管理器.Instance.获取天赋点数(释放者, "node_43_mage_fast_cast");
            if (法师速施点数 > 0)
            {
                子弹释放等待时间 *= Mathf.Max(0.1f, 1f - 0.06f * 法师速施点数);
            }
        }
        yield return new WaitForSeconds(子弹释放等待时间);

        天赋管理器.技能天赋加成 技能天赋加成 = default(天赋管理器.技能天赋加成);
        if (释放者 != null && 天赋管理器.Instance != null)
        {
            技能天赋加成 = 天赋管理器.Instance.计算技能天赋加成(释放者, 技能名);
        }
        // The arcane surge damage is added to this run's talent bonus only and the flag is
        // cleared, so later volleys of the same cast do not get it.
        if (本次奥术涌动加成)
        {
            技能天赋加成.伤害加成比例 += 0.8f;
            本次奥术涌动加成 = false;
        }
        TalentEffectHelper.尝试触发亡者庇护(释放者);

        // 检查是否有连击技能
        int 释放次数 = 1;
        if (!是酒仙额外释放 && 释放者.被动技能 && 释放者.类型 == character.角色类型.玩家 && 释放者.被动技能.技能名字 == "连击")
        {
            // Chance is 0.05 + 0.02 × passive level, so level 5 gives 15%. Every whole 1.0 above
            // becomes a guaranteed extra volley before the remainder is rolled.
            float 额外释放概率 = 0.05f + 0.02f * 释放者.被动技能.等级;
            while (额外释放概率 >= 1f)
            {
                释放次数++;
                额外释放概率 -= 1f;
            }
            if (UnityEngine.Random.value < 额外释放概率)
            {
                释放次数++;
            }
        }

        // Skills without a projectile prefab end here, after the wait and the 亡者庇护 trigger.
        if (!子弹)
        {
            yield break;
        }

        if (技能名 == "环绕剑")
        {
            bool 已有子弹被移除 = false;
            for (int i = _环绕剑活跃子弹.Count - 1; i >= 0; i--)
            {
                子弹Base 子弹 = _环绕剑活跃子弹[i];
                if (子弹 == null || 子弹.已销毁)
                {
                    _环绕剑活跃子弹.RemoveAt(i);
                    已有子弹被移除 = true;
                }
            }
            if (已有子弹被移除)
            {
                重新分布环绕剑();
            }

            // No more than 15 orbiting swords exist at once; further casts spawn nothing once that
            // count is reached.
            if (_环绕剑活跃子弹.Count >= 15)
            {
                yield break;
            }
        }
        bool 使用目标落点模式 = 需要目标落点();
        // 雷电领域 spawns or refreshes a single field instead of looping bullets, passing the computed
        // count on as extra refreshes; 连击 volleys do not apply to it.
        if (技能名 == "雷电领域" && 释放者 != null)
        {
            int 模式子弹数量 = 获取实际子弹数量();
            if (副手词条管理器.Instance != null)
            {
                模式子弹数量 += 副手词条管理器.Instance.获取精灵箭袋额外子弹数(释放者);
            }
            if (模式子弹数量 < 1)
            {
                模式子弹数量 = 1;
            }
            处理雷电领域释放(模式子弹数量, 技能天赋加成);
            yield break;
        }

        // Each volley recomputes the bullet count, spawns that many bullets with 子弹间隔 between
        // them, and waits 0.35 s after the volley.
        for (int t = 0; t < 释放次数; t++)
        {
        int 实际子弹数量 = 获取实际子弹数量();
        if (副手词条管理器.Instance != null)
        {
            实际子弹数量 += 副手词条管理器.Instance.获取精灵箭袋额外子弹数(释放者);
        }
        if (实际子弹数量 < 1)
        {
            实际子弹数量 = 1;
        }

        for (int i = 0; i < 实际子弹数量; i++)
        {
            Vector3 御雷偏移 = Vector3.zero;
            if (技能名 == "御雷苦无")
            {
                float 场景缩放 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
                御雷偏移 = new Vector3(获取释放者水平朝向符号() * 0.42f, 0f, 0f) * 场景缩放;
            }
            // Default spawn point: caster position plus (子弹偏移 + 0.1 in Y + the caster anchor)
            // times the scene scale, plus the 御雷苦无 shift of 0.42 scaled units toward the facing
            // side.
            Vector3 放置坐标 = 释放者.transform.position + (new Vector3(子弹偏移.x, 子弹偏移.y + 0.1f, 0) + 释放者.锚点偏移) * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放 + 御雷偏移;
            放置坐标 = 钳制技能生成坐标(放置坐标);

            if (技能名 == "环绕剑")
            {
                float 缩放 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
                // Places the new swords on a 0.8 × scale ring at 360 / count degrees apart.
                // 重新分布环绕剑 then respaces them by the live list once each sword is registered.
                float 半径 = 0.8f * 缩放;
                float 角度间隔 = 360f / 实际子弹数量;
                float 当前角度 = i * 角度间隔 * Mathf.Deg2Rad;
                Vector3 偏移位置 = new Vector3(Mathf.Cos(当前角度), Mathf.Sin(当前角度), 0f) * 半径;
                放置坐标 = 释放者.transform.position + 偏移位置;
                放置坐标 = 钳制技能生成坐标(放置坐标);
            }

            // Target-landing skills spawn at the target plus the scaled bullet offset, and 火焰雨 is
            // lifted a further 0.16 unscaled. Without a target, the default point is kept.
            if (使用目标落点模式 && 释放者.目标 != null)
            {
                float 场景缩放 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
                Vector3 目标世界坐标 = 释放者.目标.transform.position;
                float 额外Y偏移 = 技能名 == "火焰雨" ? 0.16f : 0f;
                放置坐标 = 目标世界坐标 + new Vector3(子弹偏移.x, 子弹偏移.y, 0) * 场景缩放 + new Vector3(0f, 额外Y偏移, 0f);
                放置坐标 = 钳制技能生成坐标(放置坐标);
            }

            // 技能位置调整（凋零领域/雷电领域生成在释放者位置）
            if (技能名 == "凋零领域" || 技能名 == "雷电领域")
            {
                if (释放者 != null)
                {
                    float 缩放 = 1f;
                    if (层级.Instance != null && 层级.Instance.设置UI != null)
                    {
                        设置UI 设置UI组件 = 层级.Instance.设置UI.GetComponent<设置UI>();
                        if (设置UI组件 != null) 缩放 = 设置UI组件.场景缩放;
                    }
                    Vector3 位置 = 释放者.transform.position;
                    if (技能名 == "雷电领域")
                    {
                        位置.y += 雷电领域相对Y偏移 * 缩放;
                    }
                    else
                    {
                        位置.y = 凋零领域固定Y * 缩放;
                    }
                    放置坐标 = 钳制技能生成坐标(位置);
                }
            }

            Quaternion 旋转 = Quaternion.identity;
            // Only the first bullet spawns already rotated toward the target; the final rotation
            // for every bullet is set further down.
            if (朝向目标 && 释放者.目标 != null && i == 0)
            {
                Vector2 方向目标 = 释放者.目标.transform.position - 释放者.transform.position;
                旋转 = Quaternion.AngleAxis(Mathf.Atan2(方向目标.y, 方向目标.x) * Mathf.Rad2Deg, Vector3.forward);
            }

            GameObject 子弹实例 = 子弹对象池辅助.创建子弹(子弹, 放置坐标, 旋转, 层级.Instance.子弹层);
            子弹Base 子弹Sb = null;

            // 判断生成的子弹对象类型
            if (子弹实例 != null)
            {
                子弹Sb = 子弹实例.GetComponent<子弹Base>();
                // A root 子弹Base is wired directly, including the player pierce talent. Prefabs
                // without one are passed to 同步子级, which wires their children but does not add that
                // pierce bonus.
                if (子弹Sb)
                {
                    子弹Sb.初始化(this, 释放者);
                    应用技能成长到子弹(子弹Sb);
                    设置子弹归属(子弹Sb);
                    子弹Sb.允许释放技能计时 = 延迟子弹释放;
                    子弹Sb.应用技能天赋加成(技能天赋加成);

                    // 天赋：技能穿透加成
                    if (释放者 != null && 释放者.类型 == character.角色类型.玩家)
                    {
                        int 技能穿透加成 = TalentEffectHelper.获取技能穿透加成(释放者, 技能名);
                        if (技能穿透加成 > 0)
                        {
                            子弹Sb.穿透 += 技能穿透加成;
                        }
                    }

                    尝试强制木桩统计(子弹Sb);
                }
                else
                {
                    //把这个技能赋予技能子弹
                    同步子级(子弹实例.transform, 技能天赋加成);


                }

                // 环绕剑：登记并重新分布
                if (技能名 == "环绕剑" && 子弹Sb != null)
                {
                    _环绕剑活跃子弹.Add(子弹Sb);
                    重新分布环绕剑();
                }
            }
            else
            {
                // A failed spawn is logged and skipped without waiting 子弹间隔, so the next bullet
                // follows immediately.
                Debug.LogError($"[技能系统] 创建子弹失败: {子弹?.name ?? "未知子弹"}");
                continue;
            }

            // 近战技能特殊处理
            if (攻击距离 == 距离.近战 && 子弹Sb != null)
            {
                float 缩放 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
                float 子弹方向 = 获取释放者水平朝向符号();
                float 偏移距离 = 0.1f * 缩放;
                子弹实例.transform.position += new Vector3(子弹方向 * 偏移距离, 0f, 0f);
                子弹实例.transform.position = 钳制技能生成坐标(子弹实例.transform.position);
            }

            int 朝向角度值;
            // Facing right, the angle is 朝向角度 + i × 加角度; facing left, 180 is added. With 朝向角度 0
            // and 加角度 10, the third bullet gets 20° facing right and 200° facing left.
            if (朝向目标 && 释放者.目标 != null && i == 0)
            {
                Vector3 目标方向 = 释放者.目标.transform.position - 释放者.transform.position;
                朝向角度值 = (int)(Mathf.Atan2(目标方向.y, 目标方向.x) * Mathf.Rad2Deg + 朝向角度 + i * 加角度);
            }
            else
            {
                朝向角度值 = 释放者当前朝向左()
                    ? 180 + 朝向角度 + i * 加角度
                    : 朝向角度 + i * 加角度;
            }

            // Melee bullets are mirrored by a Y rotation instead of taking the Z angle, and
            // target-landing bullets stay unrotated, so the computed angle only matters for the
            // remaining cases.
            if (攻击距离 == 距离.近战)
            {
                if (释放者当前朝向左())
                {
                    子弹实例.transform.rotation = Quaternion.Euler(0, 180, 0);
                }
                else
                {
                    子弹实例.transform.rotation = Quaternion.identity;
                }
            }
            else
            {
                if (使用目标落点模式)
                {
                    子弹实例.transform.rotation = Quaternion.identity;
                }
                else
                {
                    子弹实例.transform.rotation = Quaternion.AngleAxis(朝向角度值, Vector3.forward);
                }
            }

            yield return new UnityEngine.WaitForSeconds(子弹间隔);
        }
        yield return new WaitForSeconds(0.35f);
        }
    }


    /// <summary>
    /// Moves and strengthens an existing field for this caster instead of stacking a new one, or
    /// else spawns and initialises a new field. The count is passed as extra refreshes, count - 1,
    /// so 3 bullets give 2.
    /// </summary>
    private void 处理雷电领域释放(int 实际子弹数量, 天赋管理器.技能天赋加成 技能天赋加成)
    {
        // A skill parented under the temporary trigger table never creates or refreshes a field.
        if (transform != null && transform.parent != null && string.Equals(transform.parent.name, "__临时触发技能表", StringComparison.Ordinal))
        {
            return;
        }
        Vector3 生成坐标 = 获取雷电领域生成坐标();
        int 额外刷新数 = Mathf.Max(0, 实际子弹数量 - 1);
        雷电领域伤害控制 已存在领域 = 雷电领域伤害控制.查找已存在领域(释放者);
        if (已存在领域 != null)
        {
            已存在领域.移动到(生成坐标);
            已存在领域.刷新并强化(this, 额外刷新数);
            return;
        }

        GameObject 子弹实例 = 子弹对象池辅助.创建子弹(子弹, 生成坐标, Quaternion.identity, 层级.Instance.子弹层);
        if (子弹实例 == null)
        {
            Debug.LogError($"[技能系统] 创建雷电领域失败: {子弹?.name ?? "未知子弹"}");
            return;
        }

        同步子级(子弹实例.transform, 技能天赋加成);

        雷电领域伤害控制 领域控制 = 子弹实例.GetComponent<雷电领域伤害控制>();
        if (领域控制 == null)
        {
            // The controller may sit on a child of the spawned prefab, including an inactive one.
            领域控制 = 子弹实例.GetComponentInChildren<雷电领域伤害控制>(true);
        }
        if (领域控制 != null)
        {
            领域控制.移动到(生成坐标);
            领域控制.初始化(this, 额外刷新数);
        }
    }

    /// <summary>
    /// Anchors the field on a living target, otherwise on the training dummy while it records,
    /// otherwise on the caster, and falls back to the world origin. The scaled Y offset is then
    /// added and the point clamped into view.
    /// </summary>
    private Vector3 获取雷电领域生成坐标()
    {
        float 场景缩放 = 1f;
        if (层级.Instance != null && 层级.Instance.设置UI != null)
        {
            设置UI 设置UI组件 = 层级.Instance.设置UI.GetComponent<设置UI>();
            if (设置UI组件 != null) 场景缩放 = 设置UI组件.场景缩放;
        }

        Transform 锚点 = null;
        character 目标角色 = 释放者 != null && 释放者.目标 != null ? 释放者.目标.GetComponent<character>() : null;
        if (目标角色 != null && 目标角色.true_hp > 0)
        {
            锚点 = 释放者.目标.transform;
        }
        else if (木桩.Instance != null && 木桩.Instance.正在统计)
        {
            锚点 = 木桩.Instance.transform;
        }
        else if (释放者 != null)
        {
            锚点 = 释放者.transform;
        }

        Vector3 位置 = 锚点 != null ? 锚点.position : Vector3.zero;
        位置.y += 雷电领域相对Y偏移 * 场景缩放;
        return 钳制技能生成坐标(位置);
    }

    /// <summary>
    /// These skills place bullets at the target instead of the caster and leave them unrotated; 火焰雨
    /// matches as a substring so its variants qualify too.
    /// </summary>
    private bool 需要目标落点()
    {
        if (string.IsNullOrEmpty(技能名))
        {
            return false;
        }

        return 技能名 == "雷击" ||
               技能名 == "电弧鞭笞" ||
               技能名 == "幻影箭阵" ||
               技能名 == "雷电领域" ||
               技能名.Contains("火焰雨");
    }

    /// <summary>
    /// Stops pending spawn coroutines and kills tweens on this transform so nothing runs against a
    /// destroyed skill. References are cleared so bullets and the caster are not kept alive through
    /// this component.
    /// </summary>
    private void OnDestroy()
    {
        base.StopAllCoroutines();

        释放者 = null;
        归属技能引用 = null;
        子弹 = null;
        DOTween.Kill(base.transform);
    }

    /// <summary>
    /// Credit target for bullets fired by a master-owned Monster without 召唤技能引用; 设置子弹归属 uses them
    /// only when 归属技能引用 points at a skill other than this one.
    /// </summary>
    public string 归属技能名;
    public SkillBase 归属技能引用;

}
