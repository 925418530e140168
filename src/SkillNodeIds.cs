/// <summary>
/// 技能特殊天赋的技能名：天赋管理器.获取技能特殊浮点加成 按它与天赋的 对应技能名 逐字比对。
/// </summary>
public static class SkillNodeIds
{
    /// <summary>
    /// Each value equals its constant name, and a talent matches only when its 对应技能名 is exactly
    /// this string.
    /// </summary>
    public const string 涂抹 = "涂抹";
    public const string 亡灵奴仆 = "亡灵奴仆";
    public const string 血肉蘑菇 = "血肉蘑菇";
    public const string 毒蛇 = "毒蛇";
    public const string 白狼 = "白狼";
    public const string 熊猫战士 = "熊猫战士";
    public const string 机械战士 = "机械战士";
    public const string 侍从召唤 = "侍从召唤";
    public const string 地狱火 = "地狱火";
    public const string 凤凰 = "凤凰";
    public const string 大天使之杖_加成_持续时间 = "大天使之杖_加成_持续时间";
    public const string 精灵王祝福_加成_持续时间 = "精灵王祝福_加成_持续时间";
    public const string 太极领域_加成_持续时间 = "太极领域_加成_持续时间";
    /// <summary>
    /// 血刃, 死神镰刀 and 灵魂抽取 equal the skill names TalentEffectHelper checks for lifesteal, while
    /// 死神掌握_强化 and 血月降临_强化 carry a suffix beyond those skill names.
    /// </summary>
    public const string 血刃 = "血刃";
    public const string 死神掌握_强化 = "死神掌握_强化";
    public const string 血月降临_强化 = "血月降临_强化";
    public const string 死神镰刀 = "死神镰刀";
    public const string 灵魂抽取 = "灵魂抽取";
    public const string 魔法吞噬 = "魔法吞噬";
    public const string 魔法护盾 = "魔法护盾";
    public const string 冰刃 = "冰刃";
    public const string 闪电链前置_加成_回蓝百分比 = "闪电链前置_加成_回蓝百分比";
    public const string 野猪 = "野猪";
    public const string 霜冻新星_减速 = "霜冻新星_减速";
    public const string 疯魔棍_伤害_减速 = "疯魔棍_伤害_减速";
    public const string 黑焰灼烧_减速 = "黑焰灼烧_减速";
    public const string 冰墙_减速 = "冰墙_减速";
    public const string 炼金减速 = "炼金减速";
    /// <summary>
    /// Four 削甲 entries sit together with the 减速 entries above them, each naming its skill inside
    /// the string.
    /// </summary>
    public const string 冲击波削甲 = "冲击波削甲";
    public const string 肾上腺素削甲 = "肾上腺素削甲";
    public const string 崩拳削甲 = "崩拳削甲";
    public const string 硫酸瓶削甲 = "硫酸瓶削甲";
    public const string 踢飞_加成_击退 = "踢飞_加成_击退";
    public const string 气劲掌_加成_击退 = "气劲掌_加成_击退";
    public const string 绝对零度_加成_伤害 = "绝对零度_加成_伤害";
    public const string 神罚之光_加成_击退 = "神罚之光_加成_击退";
}
