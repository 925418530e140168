/// <summary>
/// 家园物品 的出产来源：种植的果实或动物的产物。
/// </summary>
public enum 家园产物来源类型
{
    果实,
    动物产物
}
