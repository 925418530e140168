/*
 * Serializable snapshot of one character: identity, level and growth, combat stats, eight
 * equipment slots each holding a full 物品存档, four skill snapshots, class, rebirth count, portrait
 * and skin/transmog choices, ID, lock state and talent IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 角色存档类 - 保存完整角色属性、装备、技能、皮肤、天赋
/// </summary>
[Serializable]
public class 角色存档
{
    // ==================== 基础信息 ====================
    public string Cname;                     // 角色名字
    public bool isboy;                       // 性别
    public int 品质 = 1;                     // 品质
    public int level;                        // 等级
    public float 成长 = 1.0f;                // 成长系数，默认1.0

    // ==================== 角色战斗属性 ===================
    public long 最小物理伤害;
    public long 最小魔法伤害;
    public long 最大物理伤害;
    public long 最大魔法伤害;
    public long 防御;
    public float 移动速度;
    public float 暴击概率;
    public float 暴击伤害;
    public float 闪避率;
    public long 火焰掌握;
    public long 冰霜掌握;
    public long 雷电掌握;
    public long 神圣掌握;
    public long 黑暗掌握;
    public long 毒掌握;
    public long 宠物掌握;
    public long 反弹伤害;
    public long 吸血;
    public long hp;
    /// <summary>
    /// Current and maximum values are stored separately for hp, mp and exp, so a character can be
    /// saved below full.
    /// </summary>
    public long maxhp;
    public long mp;                          // 蓝量
    public long maxmp;                       // 最大蓝量
    public long exp;                         // 经验
    public long maxexp;                      // 升级所需经验
    public long hp回复;
    public long mp回复;
    /// <summary>
    /// Float stats are kept as-is here, unlike the ×100 integer packing of the compact item form.
    /// </summary>
    public float 冷却缩减;                   // 技能冷却缩减

    // ==================== 装备状态 ====================
    // 8个装备槽位，每个位置存一个物品
    public 物品存档 头盔;
    /// <summary>
    /// Slots use the full 物品存档 form, not the compact one, so every stat and affix of worn gear is
    /// saved.
    /// </summary>
    public 物品存档 手套;
    public 物品存档 衣服;
    public 物品存档 裤子;
    public 物品存档 鞋子;
    public 物品存档 武器;
    public 物品存档 副手;
    public 物品存档 饰品;

    // ==================== 技能系统状态 ====================
    // 角色技能快照（普攻/战技/终结技/被动）
    public 技能存档 普攻;
    /// <summary>
    /// Each skill slot keeps only name, level and passive flag.
    /// </summary>
    public 技能存档 战技;
    public 技能存档 终结技;
    public 技能存档 被动技能;

    // ==================== 职业 ====================
    public character.职业 角色职业;            // 角色职业
    public bool 已保留职业 = false;             // 是否已保留职业

    // ==================== 转生 ====================
    public int 转生次数;                     // 转生次数

    // ==================== 立绘索引 ====================
    public int 立绘索引;                     // 立绘索引
    /// <summary>
    /// Paired with 立绘职业已设置 because an unset enum field reads as its zero value; the flag tells the
    /// two cases apart.
    /// </summary>
    public character.职业 立绘职业;          // 立绘对应的职业
    public bool 立绘职业已设置 = false;       // 是否已设置立绘职业
    public bool 使用独立皮肤预制体;          // 是否使用独立皮肤预制体
    public bool 使用幻化 = false;
    public string 当前皮肤ID = "";
    public string 当前皮肤资源路径 = "";
    public string 当前幻化ID = "";
    public string 当前幻化资源路径 = "";

    // ==================== 角色ID ====================
    public int 角色ID = 0;

    // ==================== 角色锁定 ====================
    public bool 角色锁定 = false;             // 是否锁定

    // ==================== 天赋树状态 ====================
    // 保存天赋ID列表
    public List<int> 天赋 = new List<int>();
}
