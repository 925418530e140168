// 装备的枚举与基础属性快照：EquipData、EquipBase 各部分与其它脚本以 EquipBase.装备类型 等名称引用。
public partial class EquipBase
{
    // 顺序同 EquipData 的属性字段。
    public enum 属性类型
    {
        /// <summary>
        /// 物理伤害 and 魔法伤害 each become a max/min pair in 基础属性快照, so the 21 members here map to 23
        /// snapshot fields.
        /// </summary>
        物理伤害,
        魔法伤害,
        防御,
        移动速度,
        暴击概率,
        暴击伤害,
        闪避率,
        火焰掌握,
        冰霜掌握,
        神圣掌握,
        黑暗掌握,
        雷电掌握,
        毒掌握,
        宠物掌握,
        吸血,
        反弹伤害,
        hp,
        hp回复,
        mp,
        mp回复,
        冷却缩减
    }

    /// <summary>
    /// Values run 0 to 7 in declaration order, so a default-initialized 装备类型 reads as 衣服.
    /// </summary>
    public enum 装备类型
    {
        衣服,
        裤子,
        头盔,
        武器,
        鞋子,
        手套,
        副手,
        饰品
    }

    public enum 武器类型
    {
        /// <summary>
        /// 无 is 0, so an unset 武器类型 means no weapon type.
        /// </summary>
        无,
        剑,
        斧,
        长柄,
        杖,
        弓
    }

    public enum 装备套装
    {
        /// <summary>
        /// 无套装 is 0 and is therefore what an unassigned suite field holds.
        /// </summary>
        无套装,
        纵火者,
        倒吊人,
        蛮王,
        魔术师,
        门之钥,
        雪王,
        龙王,
        小丑,
        星辰祭司,
        农夫,
        亡灵之主,
        符卡,
        血族亲王,
        剑圣,
        黑童话,
        酒仙,
        邪教徒,
        欺诈者,
        执政官,
        恶魔,
        法老,
        圣骑士,
        吸血鬼,
        月亮,
        愚者,
        猎魔人,
        探险者,
        黑山羊,
        元素博士,
        大圣,
        炼丹师,
        战神,
        冰霜巨人,
        毒师
    }

    /// <summary>
    /// 缓存基础属性快照 记下的预制体原始属性，供 属性是否为预制体固有 与 恢复到基础属性快照 使用。
    /// </summary>
    private struct 基础属性快照
    {
        public long 最大物理伤害;
        public long 最小物理伤害;
        public long 最大魔法伤害;
        public long 最小魔法伤害;
        public long 防御;
        /// <summary>
        /// 移动速度, the crit and dodge rates and 冷却缩减 are float; every other stat is long.
        /// </summary>
        public float 移动速度;
        public float 暴击概率;
        public float 暴击伤害;
        public float 闪避率;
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
    }
}
