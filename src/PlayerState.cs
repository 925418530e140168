/// <summary>
/// SPUM 角色的动画状态；SPUM_Prefabs.PlayAnimation 按它选动画，名称同 Animator 里的状态名。
/// </summary>
public enum PlayerState
{
    IDLE,
    MOVE,
    ATTACK,
    DEATH
}
