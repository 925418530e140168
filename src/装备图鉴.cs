using UnityEngine;

/// <summary>
/// 装备图鉴：继承 图鉴base 全部功能，增加装备类型、核心属性与出产地三个维度。
/// </summary>
public class 装备图鉴 : 图鉴base
{
    /// <summary>装备类型（七种）。</summary>
    public enum 装备_类型
    {
        /// <summary>
        /// Reordering these entries changes the stored value of existing equipment.
        /// </summary>
        剑,     // 剑
        长柄,   // 长柄
        弓,     // 弓
        法杖,   // 法杖
        斧,     // 斧
        副手,   // 副手
        饰品,   // 饰品
    }

    /// <summary>核心属性（二十二项，i ∈[0,21]）。</summary>
    public enum 核心
    {
        /// <summary>
        /// Numbers follow declaration order, so each i is the stored value; Unity saves enum fields
        /// as integers, so add new entries only at the end.
        /// </summary>
        无,         // 无 (i=0)
        物理伤害,   // 物伤 (i=1)
        魔法伤害,   // 魔伤 (i=2)
        防御,       // 防御 (i=3)
        移动速度,   // 移速 (i=4)
        暴击概率,   // 暴击率 (i=5)
        暴击伤害,   // 暴伤 (i=6)
        闪避率,     // 闪避 (i=7)
        火焰掌握,   // 火掌 (i=8)
        冰霜掌握,   // 冰掌 (i=9)
        神圣掌握,   // 圣掌 (i=10)
        黑暗掌握,   // 暗掌 (i=11)
        雷电掌握,   // 雷掌 (i=12)
        毒掌握,     // 毒掌 (i=13)
        宠物掌握,   // 宠掌 (i=14)
        吸血,       // 吸血 (i=15)
        反弹伤害,   // 反伤 (i=16)
        hp,         // hp (i=17)
        hp回复,     // hp回 (i=18)
        mp,         // mp (i=19)
        mp回复,     // mp回 (i=20)
        冷却缩减,   // 冷却缩短 (i=21)
    }

    public 装备_类型 装备类型;   // 装备类型
    public 核心 核心属性;        // 核心属性

    public 战斗画面.场景 出产地; // 装备出产地
}
