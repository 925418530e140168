namespace 家园系统
{
    /// <summary>
    /// 建筑功能类型
    /// </summary>
    public enum 建筑类型枚举 : byte
    {
        增益 = 0,
        产出 = 1,
        其他 = 2
    }

    /// <summary>
    /// 建筑增益属性
    /// </summary>
    public enum 增益属性枚举 : byte
    {
        无 = 0,
        宠物数量 = 1,
        魔法回复 = 2,
        生命回复 = 3,
        黑暗掌握 = 4,
        宠物掌握 = 5,
        物理攻击 = 6,
        魔法攻击 = 7,
        防御 = 8,
        移动速度 = 9,
        暴击概率 = 10,
        暴击伤害 = 11,
        闪避率 = 12,
        火焰掌握 = 13,
        冰霜掌握 = 14,
        神圣掌握 = 15,
        雷电掌握 = 16,
        毒掌握 = 17,
        吸血 = 18,
        反弹伤害 = 19,
        hp = 20,
        mp = 21,
        冷却缩减 = 22,
        情绪价值上限 = 23
    }

    /// <summary>
    /// 产出类型枚举
    /// </summary>
    public enum 家园产出类型 : byte
    {
        无,   // 未配置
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
        /// Same values as 建筑项.产出类型: 建筑槽 casts the old building's output to this enum by number.
        /// </summary>
        无 = 0,
        情绪价值 = 1,
        金币 = 2,
        钻石 = 3,
        废料 = 4,
        灵魂石 = 5,
        水 = 6,

        // 木材类型出产（与现有资源 树枝/松木/橡木/胡桃/银木 一一对应）
        树枝 = 7,
        松木 = 8,
        橡木 = 9,
        胡桃 = 10,
        银木 = 11,
        简历 = 12,
        遗迹钥匙 = 13,   // 遗迹挑战门票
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
        未开垦 = 0,
        未修建 = 1,
        已修建 = 2
    }

    /// <summary>
    /// 种植槽生长状态
    /// </summary>
    public enum 种植槽状态枚举 : byte
    {
        未开垦, // 未开垦（新存档的 0）
        空闲,   // 已开垦，未种植
        生长中, // 生长期
        成熟    // 可收获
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
    /// 果实类型（每种植物一种果实）
    /// </summary>
    public enum 果实类型 : byte
    {
        /// <summary>
        /// The order doubles as the index into 家园背包存档.果实数量 and 植物配置.对应果实索引.
        /// </summary>
        牧草果,
        小麦果,
        玉米果,
        萝卜果,
        卷心菜果,
        土豆果,
        芹菜果,
        西兰花果,
        西红柿果,
        草莓果,
        棉花果,
        好吃树果,
        辣土豆果,
        屁味果,
        臭味葱果,
        鼻涕菜果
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
        鸭蛋,
        猪蛋,
        羊毛,
        牛奶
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
