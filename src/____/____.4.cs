namespace 家园系统
{
    /// <summary>
    /// 建筑功能类型
    /// </summary>
    public enum 建筑类型枚举 : byte
    {
        金币产出,
        增幅建筑,
        资源筹集,// 提供金币等货币
        远征
    }

    /// <summary>
    /// 建筑增益属性
    /// </summary>
    public enum 增益属性枚举 : byte
    {
        健康,
        力量,
        防御,
        闪避,
        暴击,
        智力,
        集中,
        意志,
        心眼,
        领悟,
        成功率
    }

    /// <summary>
    /// 产出类型枚举
    /// </summary>
    public enum 家园产出类型 : byte
    {
        简历, // 简历
        金币, // 金币
        钻石, // 钻石
        灵魂石, // 灵魂石
        废料, // 废料
        水,   // 水
        情绪, // 情绪价值

        木材,  // 木材

        遗迹钥匙, // 遗迹挑战门票
    }

    /// <summary>
    /// 建筑产出类型（与家园产出类型独立，用于建筑配置）
    /// </summary>
    public enum 建筑产出类型 : byte
    {
        /// <summary>
        /// The order differs from 家园产出类型 (遗迹钥匙 is 6 here but 8 there), so a numeric cast between
        /// the two enums maps to the wrong resource.
        /// </summary>
        简历,
        金币,
        钻石,
        灵魂石,
        废料,
        水,
        遗迹钥匙,        // 遗迹挑战门票
        情绪价值,

        // 木材类型出产（与现有资源 树枝/松木/橡木/胡桃/银木 一一对应）
        树枝,
        松木,
        橡木,
        胡桃,
        银木,
    }

    /// <summary>
    /// 角色入驻槽状态
    /// </summary>
    public enum 角色入驻状态 : byte
    {
        工作中,
        产出中,
        角色空槽,
        远征中,
        已被回收
    }

    /// <summary>
    /// 建筑状态
    /// </summary>
    public enum 建筑状态枚举 : byte
    {
        /// <summary>
        /// Starts at 1, so a fresh 建筑存档 with 状态 0 matches no named state.
        /// </summary>
        等级1 = 1,
        等级2,
        等级3,
    }

    /// <summary>
    /// 种植槽生长状态
    /// </summary>
    public enum 种植槽状态枚举 : byte
    {
        /// <summary>
        /// Starts at 1, so a new 种植槽存档's 状态 of 0 matches none of these names.
        /// </summary>
        State1 = 1, // 未种植
        State2,     // 生长期
        State3,     // 成熟
        State4      // 废弃或死亡
    }

    /// <summary>
    /// 鱼类等级
    /// </summary>
    public enum 鱼类稀有度枚举 : byte
    {
        普通,
        稀有,
        史诗,
        传说,
        Boss
    }
    /// <summary>
    /// 果实类型（树枝/松木/橡木/胡桃/银木）
    /// </summary>
    public enum 果实类型 : byte
    {
        /// <summary>
        /// The order doubles as the index into 家园背包存档.果实数量 and 植物配置.对应果实索引.
        /// </summary>
        树枝,
        松木,
        橡木,
        胡桃,
        银木
    }

    /// <summary>
    /// 动物类型
    /// </summary>
    public enum 动物类型 : byte
    {
        muji,   // 产鸡蛋
        gui,    // 产牛奶
        val,    // 产鸭肉
        必敬    // 产羊毛
    }

    /// <summary>
    /// 动物产物类型（对应动物生成的产物）
    /// </summary>
    public enum 动物产物类型 : byte
    {
        /// <summary>
        /// The order doubles as the index into 家园背包存档.动物产物数量.
        /// </summary>
        鸡蛋,
        牛奶,
        鸭肉,
        羊毛
    }

    /// <summary>
    /// 动物阶段
    /// </summary>
    public enum 动物阶段 : byte
    {
        幼体,  // 刚抽取，产币效率较低
        成年   // 成长时间满后自动成年
    }
}
