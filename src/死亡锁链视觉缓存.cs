using UnityEngine;

// 死亡锁链视觉缓存
// 该脚本只是一个视觉缓存载体，只保存各视觉组件的引用
public sealed class 死亡锁链视觉缓存 : MonoBehaviour
{
    // 外层激光
    public LineRenderer 外层线;
    // 内层激光
    public LineRenderer 内层线;
    // 能量线
    public LineRenderer 能量线;

    // 两端发光
    public SpriteRenderer 起点光;
    /// <summary>
    /// Glow sprite at the far end of the chain, paired with 起点光 at the start.
    /// </summary>
    public SpriteRenderer 终点光;
}
