/// <summary>
/// Kind of a talent graph node (TalentNode.type).
/// </summary>
public enum TalentNodeType
{
    Attribute,
    Skill,
    Keystone
}

public enum TalentRarity
{
    Normal,
    Rare,
    Legendary
}

/// <summary>
/// The stat a StatMod changes; None when a node changes nothing.
/// </summary>
public enum StatType
{
    None,
    Hp,
    Mp,
    HpRegen,
    MpRegen,
    MoveSpeed,
    Defense,
    PhysicalDamage,
    MagicDamage,
    CritChance,
    CritDamage,
    Dodge,
    Fire,
    Ice,
    Holy,
    Dark,
    Lightning,
    Poison,
    Pet,
    Lifesteal,
    Thorns,
    SkillLevelCap,
    CooldownReduction,
    ProjectileCount,
    SkillDamage,
    SkillCost,
    Special
}

/// <summary>
/// Whether StatMod.value is a flat amount or a percent (15 = 15%).
/// </summary>
public enum ModScale
{
    Flat,
    Percent
}
