/// <summary>
/// 角色的行为状态（character.状态）；新角色从 闲置 开始。
/// </summary>
public enum 角色状态
{
    闲置,
    移动,
    攻击,
    受伤,
    死亡
}
