using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Forging material whose effect is chosen by 锻造类型, with an optional own pool, a fixed affix and an
/// equipment-type filter.
/// </summary>
public class 锻造材料base : Goodsbase
{
    #region 枚举类型

    /// <summary>
    /// Unity stores enum fields by number, and 自定义 is pinned at 0. Append new kinds at the end so
    /// saved numbers keep their meaning.
    /// </summary>
    public enum 锻造材料类型
    {
        自定义=0,
        清除负面词条,     // 清除指定词条 - 可以重抽
        增加物理词条,     // 增加物理词条 - 必出一条指定词条
        增加魔法词条,     // 增加魔法词条 - 必出一条指定词条
        增加辅助词条,     // 增加辅助词条 - 必出一条指定词条
        随机数值,         // 有50%的概率重新roll词条数值
        随机词条,         // 保留原词条数量，但重新从专属池随机选择
        全部重铸,         // 保留词条数量，但词条名字和数值重新ROLL
        额外附加,         // 词条数量+1，名字和数值全部ROLL（从专属池抽取）
        安全随机数值,     // 保留数值，但和专用的随机词条重构
        锁定词条,         // 指定词条一定出现在升级后的部位上
        元素限定_火,      // 指定词条定义为火焰的词条
        元素限定_冰,      // 指定词条定义为冰霜的词条
        元素限定_雷,      // 指定词条定义为雷电的词条
        元素限定_暗,      // 指定词条定义为黑暗的词条
        元素限定_圣,      // 指定词条定义为神圣的词条
        词条转移,         // 词条转移 - 将装备上已有的指定词条转移给新装备
        品质提升,         // 品质提升 - 保留所有词条和数量，只提升首领装备的品质
        负面转化,         // 负面转化 - 将正面词条值转化为负面词条
        单条替换,         // 单条替换 - 选择一条词条，两种模式：覆盖（正反都随机）/仅反转（负面替换/正面保留），8条后强制负面替换正面直到没有正面
        镜像记录,         // 镜像记录 - 将装备的词条形态整形作为负面路线
    }

    #endregion

    #region 字段

    /// <summary>
    /// 此锻造材料专属的词条池列表
    /// 当此列表为空时，使用默认池
    /// 当此列表有内容时，使用此列表作为专属池
    /// </summary>
    [Header("词条池配置")]
    [Tooltip("此材料专属的词条池，为空则使用默认池。适用于随机词条、额外附加、负面转化、单条替换等材料类型")]
    public List<词条base> 专属词条池 = new List<词条base>();

    public bool 是否指定词条 = false;

    public 词条base 指定词条;

    public float 负面概率;

    public bool 指定基础词条 = true;

    public 锻造材料类型 锻造类型;

    [Header("装备类型适配")]
    [Tooltip("此锻造材料适配的装备类型列表，为空表示适配所有类型")]
    public List<EquipBase.装备类型> 适配装备类型列表 = new List<EquipBase.装备类型>();

    /// <summary>
    /// 检查此锻造材料是否适配指定装备类型
    /// </summary>
    /// <param name="装备">要检查的装备</param>
    /// <returns>如果装备类型在适配列表中，或适配列表为空则返回true</returns>
    public bool 是否适配装备(EquipBase 装备)
    {
        // A null item never fits, even when the type list is empty.
        if (装备 == null) return false;
        
        // 如果适配列表为空，则适配所有装备类型
        if (适配装备类型列表 == null || 适配装备类型列表.Count == 0)
        {
            return true;
        }
        
        // 检查装备类型是否在适配列表中
        return 适配装备类型列表.Contains(装备.类型);
    }

    #endregion
}
