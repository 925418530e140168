/*
 * Marks a pooled monster object: it records when the object was created, holds the prefab it came
 * from, can snapshot a character's current stats into its own fields, and can reset a character
 * back to the prefab's values. 设置原始预制体 has to be called before 恢复初始属性, because without a prefab
 * the reset does nothing. The reset reads the prefab's own character component, not the snapshot
 * fields that 保存初始属性 fills in.
 */
using UnityEngine;

/// <summary>
/// 怪物池标记组件 - 用于标记从对象池生成的怪物
/// </summary>
public class 怪物池标记 : MonoBehaviour
{
    [Header("对象池信息")]
    [Tooltip("标记此怪物是否来自对象池")]
    public bool 来自对象池 = true;
    
    /// <summary>
    /// Starts false, and nothing in this class ever changes it.
    /// </summary>
    [Tooltip("标记此怪物当前是否已归还到对象池（防止重复归还）")]
    [HideInInspector]
    public bool 已归还 = false;
    
    [Tooltip("怪物预制体引用")]
    public GameObject 原始预制体;
    
    /// <summary>
    /// Set once in Awake and read by 获取存活时间.
    /// </summary>
    [Tooltip("创建时间")]
    public float 创建时间;
    
    [Header("预制体初始属性")]
    [Tooltip("预制体的初始等级")]
    public int 初始等级;
    [Tooltip("预制体的初始血量")]
    public long 初始血量;
    [Tooltip("预制体的初始魔法值")]
    public long 初始魔法值;
    [Tooltip("预制体的初始最大血量")]
    public long 初始最大血量;
    [Tooltip("预制体的初始最大魔法值")]
    public long 初始最大魔法值;
    [Tooltip("预制体的初始最小物理伤害")]
    public long 初始最小物理伤害;
    [Tooltip("预制体的初始最大物理伤害")]
    public long 初始最大物理伤害;
    [Tooltip("预制体的初始最小魔法伤害")]
    public long 初始最小魔法伤害;
    [Tooltip("预制体的初始最大魔法伤害")]
    public long 初始最大魔法伤害;
    [Tooltip("预制体的初始防御")]
    public long 初始防御;
    [Tooltip("预制体的初始移动速度")]
    public float 初始移动速度;
    [Tooltip("预制体的初始暴击概率")]
    public float 初始暴击概率;
    [Tooltip("预制体的初始暴击伤害")]
    public float 初始暴击伤害;
    [Tooltip("预制体的初始闪避率")]
    public float 初始闪避率;
    [Tooltip("预制体的初始成长")]
    public float 初始成长;
    [Tooltip("预制体的初始类型")]
    public character.角色类型 初始类型;
    [Tooltip("预制体的初始缩放")]
    public float 初始缩放;
    
    [Header("特殊状态变量")]
    [Tooltip("预制体的初始血怒觉醒总加成")]
    public float 初始血怒觉醒总加成;
    [Tooltip("预制体的初始系统升级加成")]
    public float 初始系统升级加成;
    [Tooltip("预制体的初始五号化合物")]
    public int 初始五号化合物;
    [Tooltip("预制体的初始肾上腺素状态")]
    public bool 初始肾上腺素;
    [Tooltip("预制体的初始魔术师倒计时")]
    public float 初始魔术师倒计时;
    [Tooltip("预制体的初始魔术师套装数量")]
    public int 初始魔术师套装数量;
    [Tooltip("预制体的初始速度记录")]
    public float 初始速度记录;
    [Tooltip("预制体的初始朝向右")]
    public bool 初始朝向右;
    
    [Header("计时器变量")]
    [Tooltip("预制体的初始findCD")]
    public float 初始findCD;
    [Tooltip("预制体的初始技能选择计时器")]
    public float 初始技能选择计时器;
    [Tooltip("预制体的初始计时器")]
    public float 初始计时器;
    [Tooltip("预制体的初始魔法盾状态")]
    public bool 初始魔法盾;
    
    /// <summary>
    /// Awake runs only once for each object instance, so reusing the object from the pool does not
    /// refresh 创建时间.
    /// </summary>
    private void Awake()
    {
        // 记录创建时间
        创建时间 = Time.time;
    }
    
    /// <summary>
    /// 设置原始预制体
    /// </summary>
    public void 设置原始预制体(GameObject 预制体)
    {
        原始预制体 = 预制体;
    }
    
    /// <summary>
    /// 保存预制体的初始属性值
    /// </summary>
    public void 保存初始属性(character 怪物组件)
    {
        // With a null component every snapshot field keeps its earlier value, which is the field
        // default on a first call.
        if (怪物组件 != null)
        {
            // The snapshot leaves out regeneration, cooldown reduction, element mastery, reflect
            // and lifesteal, although 恢复初始属性 does reset those on the character.
            初始等级 = 怪物组件.level;
            初始血量 = 怪物组件.hp;
            初始魔法值 = 怪物组件.mp;
            初始最大血量 = 怪物组件.maxhp;
            初始最大魔法值 = 怪物组件.maxmp;
            初始最小物理伤害 = 怪物组件.最小物理伤害;
            初始最大物理伤害 = 怪物组件.最大物理伤害;
            初始最小魔法伤害 = 怪物组件.最小魔法伤害;
            初始最大魔法伤害 = 怪物组件.最大魔法伤害;
            初始防御 = 怪物组件.防御;
            初始移动速度 = 怪物组件.移动速度;
            初始暴击概率 = 怪物组件.暴击概率;
            初始暴击伤害 = 怪物组件.暴击伤害;
            初始闪避率 = 怪物组件.闪避率;
            初始成长 = 怪物组件.成长;
            初始类型 = 怪物组件.类型;
            初始缩放 = 怪物组件.缩放;
            初始血怒觉醒总加成 = 怪物组件.血怒觉醒总加成;
            初始系统升级加成 = 怪物组件.系统升级加成;
            初始五号化合物 = 怪物组件.五号化合物;
            初始肾上腺素 = 怪物组件.肾上腺素;
            初始魔术师倒计时 = 怪物组件.魔术师倒计时;
            初始魔术师套装数量 = 怪物组件.魔术师套装数量;
            初始速度记录 = 怪物组件.速度记录;
            初始朝向右 = 怪物组件.朝向右;
            初始findCD = 怪物组件.findCD;
            初始技能选择计时器 = 怪物组件.技能选择计时器;
            初始计时器 = 怪物组件.计时器;
            初始魔法盾 = 怪物组件.魔法盾;
        }
    }
    
    /// <summary>
    /// 恢复怪物到初始属性值
    /// </summary>
    public void 恢复初始属性(character 怪物组件)
    {
        // If either reference is missing, the character is left unchanged.
        if (怪物组件 == null || 原始预制体 == null)
        {
            return;
        }
        
        // 从预制体读取原始值，而不是使用保存的初始值
        character 预制体组件 = 原始预制体.GetComponent<character>();
        // A prefab with no character component also leaves the monster untouched.
        if (预制体组件 == null)
        {
            return;
        }
        
        // 在恢复之前，保存BOSS的类型，防止被覆盖
        character.角色类型 保存的类型 = 怪物组件.类型;
        bool 是BOSS = (保存的类型 == character.角色类型.BOSS);
        
        // 从预制体恢复基础属性（使用预制体的实际值，而不是保存的初始值）
        怪物组件.level = 预制体组件.level;
        怪物组件.hp = 预制体组件.hp;
        怪物组件.mp = 预制体组件.mp;
        怪物组件.maxhp = 预制体组件.maxhp;
        怪物组件.maxmp = 预制体组件.maxmp;
        怪物组件.最小物理伤害 = 预制体组件.最小物理伤害;
        怪物组件.最大物理伤害 = 预制体组件.最大物理伤害;
        怪物组件.最小魔法伤害 = 预制体组件.最小魔法伤害;
        怪物组件.最大魔法伤害 = 预制体组件.最大魔法伤害;
        怪物组件.防御 = 预制体组件.防御;
        怪物组件.移动速度 = 预制体组件.移动速度;
        怪物组件.暴击概率 = 预制体组件.暴击概率;
        怪物组件.暴击伤害 = 预制体组件.暴击伤害;
        怪物组件.闪避率 = 预制体组件.闪避率;
        怪物组件.hp回复 = 预制体组件.hp回复;
        怪物组件.mp回复 = 预制体组件.mp回复;
        怪物组件.冷却缩减 = 预制体组件.冷却缩减;
        怪物组件.成长 = 预制体组件.成长;
        怪物组件.类型 = 是BOSS ? 保存的类型 : 预制体组件.类型;
        怪物组件.缩放 = 预制体组件.缩放;
        // The true_ fields get the same prefab values as their displayed counterparts; true_hp
        // comes from the prefab's hp, not from maxhp.
        怪物组件.true_hp = 预制体组件.hp;
        怪物组件.true_mp = 预制体组件.mp;
        怪物组件.true_maxHP = 预制体组件.maxhp;
        怪物组件.true_maxMP = 预制体组件.maxmp;
        怪物组件.true_最小物理伤害 = 预制体组件.最小物理伤害;
        怪物组件.true_最大物理伤害 = 预制体组件.最大物理伤害;
        怪物组件.true_最小魔法伤害 = 预制体组件.最小魔法伤害;
        怪物组件.true_最大魔法伤害 = 预制体组件.最大魔法伤害;
        怪物组件.true_防御 = 预制体组件.防御;
        怪物组件.true_移动速度 = 预制体组件.移动速度;
        怪物组件.true_暴击概率 = 预制体组件.暴击概率;
        怪物组件.true_暴击伤害 = 预制体组件.暴击伤害;
        怪物组件.true_闪避率 = 预制体组件.闪避率;
        怪物组件.true_HP回复 = 预制体组件.hp回复;
        怪物组件.true_MP回复 = 预制体组件.mp回复;
        怪物组件.true_冷却缩减 = 预制体组件.冷却缩减;
        怪物组件.成长 = 预制体组件.成长;
        
        // 恢复元素掌握
        怪物组件.火焰掌握 = 预制体组件.火焰掌握;
        怪物组件.冰霜掌握 = 预制体组件.冰霜掌握;
        怪物组件.雷电掌握 = 预制体组件.雷电掌握;
        怪物组件.神圣掌握 = 预制体组件.神圣掌握;
        怪物组件.黑暗掌握 = 预制体组件.黑暗掌握;
        怪物组件.毒掌握 = 预制体组件.毒掌握;
        怪物组件.宠物掌握 = 预制体组件.宠物掌握;
        
        // 恢复元素掌握的true值
        怪物组件.true_火焰掌握 = 预制体组件.火焰掌握;
        怪物组件.true_冰霜掌握 = 预制体组件.冰霜掌握;
        怪物组件.true_雷电掌握 = 预制体组件.雷电掌握;
        怪物组件.true_神圣掌握 = 预制体组件.神圣掌握;
        怪物组件.true_黑暗掌握 = 预制体组件.黑暗掌握;
        怪物组件.true_毒掌握 = 预制体组件.毒掌握;
        怪物组件.true_宠物掌握 = 预制体组件.宠物掌握;
        
        // 恢复反弹伤害和吸血
        怪物组件.反弹伤害 = 预制体组件.反弹伤害;
        怪物组件.吸血 = 预制体组件.吸血;
        怪物组件.true_伤害反弹 = 预制体组件.反弹伤害;
        怪物组件.true_吸血 = 预制体组件.吸血;
        
        // 重置被动技能状态
        怪物组件.血怒觉醒总加成 = 0f;
        怪物组件.系统升级加成 = 0f;
        怪物组件.五号化合物 = 0;
        怪物组件.肾上腺素 = false;
        怪物组件.魔术师倒计时 = 0f;
        怪物组件.魔术师套装数量 = 0;
        
        // 重置其他状态
        怪物组件.速度记录 = 预制体组件.移动速度; // 使用预制体的移动速度
        怪物组件.朝向右 = 预制体组件.朝向右;
        
        // 重置计时器
        怪物组件.findCD = 0f;
        怪物组件.技能选择计时器 = 0f;
        怪物组件.计时器 = 0f;
        
        // 重置魔法盾状态
        怪物组件.魔法盾 = false;
        怪物组件.必定暴击次数 = 0;
        
        // 重置Rigidbody2D的质量（如果之前被修改过）
        Rigidbody2D rb = 怪物组件.GetComponent<Rigidbody2D>();
        // The body's mass is set to 1 whatever the prefab's Rigidbody2D holds. After this,
        // 刷新被动和装备属性 is called last, once every base and true_ value has been written.
        if (rb != null)
        {
            rb.mass = 1f; // 重置为默认值
        }
        
        // 刷新被动和装备属性
        怪物组件.刷新被动和装备属性();
    }
    
    /// <summary>
    /// 获取存活时间（秒）
    /// </summary>
    public float 获取存活时间()
    {
        // This gives the seconds since Awake. For example, created at 10.0 and queried at 25.5, it
        // returns 15.5, even if the object has been through the pool several times in between.
        return Time.time - 创建时间;
    }
}
