/*
 * Serializable full record of one bag or equipment item: stats, elemental values, equipment kind,
 * affixes, skin data, lock state, seven socket slots with their opened flags, and bag position.
 * 物品存档_优化版 converts it to and from a compact form that keeps only part of these fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 原始物品存档类 - 保留完整属性（用于物品管理/背包）
/// </summary>
[Serializable]
public class 物品存档
{
    // ==================== 基础字段 ====================
    public bool 是装备;
    public string 预制体名字 = "";
    public string 装备名字;
    public string 装备主描述;
    public int 品质;
    public int 等级 = 1;
    /// <summary>
    /// Copied both ways as the compact form's 数量.
    /// </summary>
    public int numeber = 1;

    // ==================== 属性值 ====================
    public long 最大物理伤害;
    public long 最小物理伤害;
    public long 最大魔法伤害;
    public long 最小魔法伤害;
    public long 防御;
    /// <summary>
    /// In the compact form this and the other float stats are multiplied by 100 and truncated to an
    /// integer, so 0.155 comes back as 0.15.
    /// </summary>
    public float 移动速度;
    public float 暴击概率;
    public float 暴击伤害;
    public float 闪避率;
    public float 成长;

    // ==================== 元素掌握 ====================
    public long 火焰掌握;
    public long 冰霜掌握;
    public long 神圣掌握;
    public long 黑暗掌握;
    public long 雷电掌握;
    public long 毒掌握;
    public long 宠物掌握;
    public long 吸血;
    public long 反弹伤害;
    public long hp;
    public long hp回复;
    public long mp;
    public long mp回复;
    public float 冷却缩减;

    // ==================== 装备类型信息 ====================
    public EquipBase.装备类型 类型;
    public EquipBase.装备套装 套装;
    public EquipBase.武器类型 武器;
    public List<character.职业> 适配职业 = new List<character.职业>();
    public int priece;

    // ==================== 词条系统 ====================
    public List<词条存档> 词条列表 = new List<词条存档>();

    // ==================== 皮肤扩展 ====================
    public bool 是皮肤;
    public int 立绘序号;
    /// <summary>
    /// The compact form does not store this string; its 皮肤ID is filled from 立绘序号 instead.
    /// </summary>
    public string 皮肤ID = "";
    public int 皮肤来源类型;
    public string 独立皮肤资源路径 = "";

    // ==================== 锁定与核心属性 ====================
    public bool 锁定装备;
    public int 核心属性;

    // ==================== 镶嵌系统 ====================
    public 镶嵌材料存档 镶嵌材料数据;
    /// <summary>
    /// Only 镶嵌1–7 go into the compact form, each reduced to its name. 镶嵌材料数据 is not carried over.
    /// </summary>
    public 镶嵌材料存档 镶嵌1;
    public 镶嵌材料存档 镶嵌2;
    public 镶嵌材料存档 镶嵌3;
    public 镶嵌材料存档 镶嵌4;
    public 镶嵌材料存档 镶嵌5;
    public 镶嵌材料存档 镶嵌6;
    public 镶嵌材料存档 镶嵌7;
    public bool 开孔1, 开孔2, 开孔3, 开孔4, 开孔5, 开孔6, 开孔7;

    // ==================== 背包格子位置 ====================
    /// <summary>
    /// 背包中的格子索引，用于保存和恢复时保持顺序
    /// -1 表示无固定位置
    /// </summary>
    public int 格子索引 = -1;
}
