using UnityEngine;

/// <summary>
/// Physics2D零GC分配封装 - 统一使用NonAlloc系列方法
/// </summary>
public static class 碰撞检测优化
{
    // 共享碰撞体缓存（避免每次分配）
    private static Collider2D[] _碰撞缓存 = new Collider2D[64];
    private static RaycastHit2D[] _射线缓存 = new RaycastHit2D[32];

    /// <summary>
    /// 圆形碰撞检测（NonAlloc版本 - 零GC）
    /// 结果写入调用方提供的数组，不产生GC垃圾
    /// </summary>
    /// <param name="中心">检测中心点</param>
    /// <param name="半径">检测半径</param>
    /// <param name="过滤器">ContactFilter2D层级过滤</param>
    /// <param name="结果">返回检测到的碰撞体数组</param>
    /// <returns>检测到的碰撞体数量</returns>
    public static int 圆形检测NonAlloc(Vector2 中心, float 半径, ContactFilter2D 过滤器, Collider2D[] 结果)
    {
        // 带ContactFilter2D和结果数组的重载不会分配新数组
        return Physics2D.OverlapCircle(中心, 半径, 过滤器, 结果);
    }

    /// <summary>
    /// 带层级掩码的圆形碰撞检测（NonAlloc版本）
    /// </summary>
    /// <param name="中心">检测中心点</param>
    /// <param name="半径">检测半径</param>
    /// <param name="层级掩码">层级掩码</param>
    /// <param name="数量">返回检测到的碰撞体数量</param>
    /// <returns>碰撞体数组（共享缓存，仅前N个有效）</returns>
    public static Collider2D[] 圆形检测(Vector2 中心, float 半径, int 层级掩码, out int 数量)
    {
        数量 = Physics2D.OverlapCircleNonAlloc(中心, 半径, _碰撞缓存, 层级掩码);
        return _碰撞缓存;
    }

    /// <summary>
    /// 射线检测（NonAlloc版本 - 零GC）
    /// </summary>
    /// <param name="起点">射线起点</param>
    /// <param name="方向">射线方向</param>
    /// <param name="距离">检测距离</param>
    /// <param name="层级掩码">层级掩码</param>
    /// <param name="数量">返回检测到的击中数量</param>
    /// <returns>击中结果数组（共享缓存，仅前N个有效）</returns>
    public static RaycastHit2D[] 射线检测(Vector2 起点, Vector2 方向, float 距离, int 层级掩码, out int 数量)
    {
        数量 = Physics2D.RaycastNonAlloc(起点, 方向, _射线缓存, 距离, 层级掩码);
        return _射线缓存;
    }

    /// <summary>
    /// 扩容碰撞缓存（如果预估不足）
    /// </summary>
    public static void 扩容碰撞缓存(int 新大小)
    {
        if (新大小 > _碰撞缓存.Length)
        {
            _碰撞缓存 = new Collider2D[新大小];
        }
    }
}
