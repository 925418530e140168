/// <summary>
/// 家园掉落物 的种类。
/// </summary>
public enum 家园掉落物类型
{
    果实
}
