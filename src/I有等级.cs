/// <summary>
/// 带等级的物品（如 宝箱base）。
/// </summary>
public interface I有等级
{
    int 等级 { get; }
}
