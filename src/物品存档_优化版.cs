using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 物品存档优化版 - 使用索引代替字典
/// </summary>
[Serializable]
public class 物品存档_优化版
{
    public string 配置ID;                 // 装备/物品名字
    public int 等级;                      // 装备等级
    public int 品质;                      // 品质等级
    public int 数量 = 1;                  // 物品数量（支持堆叠）
    public int 格子索引 = -1;             // 背包格子索引

    // 属性值 - 使用索引代替字符串字典
    // 索引对应关系：0=最小物理伤害, 1=最大物理伤害, 2=最小魔法伤害, 3=最大魔法伤害,
    // 4=防御, 5=移动速度, 6=暴击概率, 7=暴击伤害, 8=闪避率,
    // 9=火焰掌握, 10=冰霜掌握, 11=雷电掌握, 12=神圣掌握,
    // 13=黑暗掌握, 14=毒掌握, 15=宠物掌握, 16=吸血, 17=反弹伤害,
    // 18=hp, 19=hp回复, 20=mp, 21=mp回复, 22=冷却缩减
    public long[] 属性值;

    // 装备信息
    public int 装备类型;                  // 装备类型枚举值
    public int 装备套装;                  // 装备套装枚举值
    public int 武器类型;                  // 武器类型枚举值

    // 词条名列表
    public List<string> 词条ID列表;

    // 镶嵌宝石名（使用数组）
    public string[] 镶嵌宝石ID;

    // 布尔标志位（用位运算压缩）
    // bit 0: 锁定装备
    // bit 1: 是皮肤
    // bit 2-7: 开孔标志
    public byte 标志位 = 0;

    // 皮肤ID
    public int 皮肤ID;
    public int 立绘序号;

    /// <summary>
    /// 从原始物品存档转换为优化版
    /// </summary>
    public static 物品存档_优化版 从原始转换(物品存档 原始)
    {
        // A null record converts to null.
        if (原始 == null)
            return null;

        // 属性值 must keep the 23-entry index order listed above, which is not the field order of
        // 物品存档 (雷电 comes before 神圣). Float stats are stored ×100 and truncated by the int cast.
        // For example, 暴击概率 0.257 becomes 25 and reads back as 0.25.
        var 优化版 = new 物品存档_优化版
        {
            配置ID = 原始.装备名字,
            等级 = 原始.等级,
            品质 = 原始.品质,
            数量 = 原始.numeber
        };

        // 转换属性值
        优化版.属性值 = new long[]
        {
            原始.最小物理伤害,
            原始.最大物理伤害,
            原始.最小魔法伤害,
            原始.最大魔法伤害,
            原始.防御,
            (int)(原始.移动速度 * 100), // 转换为整数
            (int)(原始.暴击概率 * 100),
            (int)(原始.暴击伤害 * 100),
            (int)(原始.闪避率 * 100),
            原始.火焰掌握,
            原始.冰霜掌握,
            原始.雷电掌握,
            原始.神圣掌握,
            原始.黑暗掌握,
            原始.毒掌握,
            原始.宠物掌握,
            原始.吸血,
            原始.反弹伤害,
            原始.hp,
            原始.hp回复,
            原始.mp,
            原始.mp回复,
            (int)(原始.冷却缩减 * 100)
        };

        // 转换装备类型
        优化版.装备类型 = (int)原始.类型;
        // Enums are stored as raw ints, so renumbering an enum changes what old saves load as.
        优化版.装备套装 = (int)原始.套装;
        优化版.武器类型 = (int)原始.武器;

        // 转换词条（保存为名字列表）
        if (原始.词条列表 != null && 原始.词条列表.Count > 0)
        {
            // The list is only created when the item has affixes, otherwise it stays null. Null
            // affixes are skipped, and only each affix's name is kept, not its other fields.
            优化版.词条ID列表 = new List<string>();
            foreach (var 词条 in 原始.词条列表)
            {
                if (词条 != null)
                {
                    优化版.词条ID列表.Add(词条.词条名称);
                }
            }
        }

        // 转换镶嵌宝石
        优化版.镶嵌宝石ID = new string[]
        {
            原始.镶嵌1?.物品名字,
            原始.镶嵌2?.物品名字,
            原始.镶嵌3?.物品名字,
            原始.镶嵌4?.物品名字,
            原始.镶嵌5?.物品名字,
            原始.镶嵌6?.物品名字,
            原始.镶嵌7?.物品名字
        };

        // 转换布尔标志为位运算
        优化版.标志位 = 0;
        // Bit 0 is lock, bit 1 is skin, and bits 2–7 are 开孔1–6. This uses all eight bits of the
        // byte.
        if (原始.锁定装备) 优化版.标志位 |= (1 << 0);
        if (原始.是皮肤) 优化版.标志位 |= (1 << 1);
        if (原始.开孔1) 优化版.标志位 |= (1 << 2);
        if (原始.开孔2) 优化版.标志位 |= (1 << 3);
        if (原始.开孔3) 优化版.标志位 |= (1 << 4);
        if (原始.开孔4) 优化版.标志位 |= (1 << 5);
        if (原始.开孔5) 优化版.标志位 |= (1 << 6);
        if (原始.开孔6) 优化版.标志位 |= (1 << 7);

        // 皮肤ID与立绘序号均取自原始立绘序号
        优化版.皮肤ID = 原始.立绘序号;
        优化版.立绘序号 = 原始.立绘序号;

        // 转换格子索引
        优化版.格子索引 = 原始.格子索引;

        return 优化版;
    }

    /// <summary>
    /// 转换回原始格式
    /// </summary>
    public 物品存档 转换为原始()
    {
        // Fields the compact form does not hold come back as 物品存档 defaults.
        var 物品 = new 物品存档
        {
            装备名字 = 配置ID,
            等级 = 等级,
            品质 = 品质,
            numeber = 数量
        };

        // 从数组中读取属性值
        if (属性值 != null && 属性值.Length >= 23)
        {
            物品.最小物理伤害 = 属性值[0];
            物品.最大物理伤害 = 属性值[1];
            物品.最小魔法伤害 = 属性值[2];
            物品.最大魔法伤害 = 属性值[3];
            物品.防御 = 属性值[4];
            // Reverses the ×100 scaling, for example 125 becomes 1.25.
            物品.移动速度 = 属性值[5] / 100f;
            物品.暴击概率 = 属性值[6] / 100f;
            物品.暴击伤害 = 属性值[7] / 100f;
            物品.闪避率 = 属性值[8] / 100f;
            物品.火焰掌握 = 属性值[9];
            物品.冰霜掌握 = 属性值[10];
            物品.雷电掌握 = 属性值[11];
            物品.神圣掌握 = 属性值[12];
            物品.黑暗掌握 = 属性值[13];
            物品.毒掌握 = 属性值[14];
            物品.宠物掌握 = 属性值[15];
            物品.吸血 = 属性值[16];
            物品.反弹伤害 = 属性值[17];
            物品.hp = 属性值[18];
            物品.hp回复 = 属性值[19];
            物品.mp = 属性值[20];
            物品.mp回复 = 属性值[21];
            物品.冷却缩减 = 属性值[22] / 100f;
        }

        // 恢复装备类型
        物品.类型 = (EquipBase.装备类型)装备类型;
        物品.套装 = (EquipBase.装备套装)装备套装;
        物品.武器 = (EquipBase.武器类型)武器类型;

        // 恢复词条
        if (词条ID列表 != null && 词条ID列表.Count > 0)
        {
            物品.词条列表 = new List<词条存档>();
            foreach (var id in 词条ID列表)
            {
                var 词条 = new 词条存档 { 词条名称 = id };
                物品.词条列表.Add(词条);
            }
        }

        // 恢复镶嵌宝石
        if (镶嵌宝石ID != null && 镶嵌宝石ID.Length >= 7)
        {
            物品.镶嵌1 = 镶嵌宝石ID[0] != null ? 创建镶嵌存档(镶嵌宝石ID[0]) : null;
            物品.镶嵌2 = 镶嵌宝石ID[1] != null ? 创建镶嵌存档(镶嵌宝石ID[1]) : null;
            物品.镶嵌3 = 镶嵌宝石ID[2] != null ? 创建镶嵌存档(镶嵌宝石ID[2]) : null;
            物品.镶嵌4 = 镶嵌宝石ID[3] != null ? 创建镶嵌存档(镶嵌宝石ID[3]) : null;
            物品.镶嵌5 = 镶嵌宝石ID[4] != null ? 创建镶嵌存档(镶嵌宝石ID[4]) : null;
            物品.镶嵌6 = 镶嵌宝石ID[5] != null ? 创建镶嵌存档(镶嵌宝石ID[5]) : null;
            物品.镶嵌7 = 镶嵌宝石ID[6] != null ? 创建镶嵌存档(镶嵌宝石ID[6]) : null;
        }

        // 恢复布尔标志
        物品.锁定装备 = (标志位 & (1 << 0)) != 0;
        物品.是皮肤 = (标志位 & (1 << 1)) != 0;
        物品.开孔1 = (标志位 & (1 << 2)) != 0;
        物品.开孔2 = (标志位 & (1 << 3)) != 0;
        物品.开孔3 = (标志位 & (1 << 4)) != 0;
        物品.开孔4 = (标志位 & (1 << 5)) != 0;
        物品.开孔5 = (标志位 & (1 << 6)) != 0;
        物品.开孔6 = (标志位 & (1 << 7)) != 0;

        // 恢复立绘序号
        物品.立绘序号 = 立绘序号;

        // 恢复格子索引
        物品.格子索引 = 格子索引;

        return 物品;
    }

    // ==================== 转换辅助方法 ====================

    /// <summary>
    /// 创建镶嵌材料存档
    /// </summary>
    private static 镶嵌材料存档 创建镶嵌存档(string 名称)
    {
        return new 镶嵌材料存档
        {
            物品名字 = 名称
        };
    }
}
