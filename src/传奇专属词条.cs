using UnityEngine;

/// <summary>
/// 传奇专属词条基类 — 继承词条base，增加武器绑定字段
/// </summary>
public class 传奇专属词条 : 词条base
{
    /// <summary>
    /// 此词条专属于哪个传奇武器（用于自动绑定和显示）
    /// </summary>
    [Header("专属词条配置")]
    [Tooltip("此词条专属于哪个传奇武器")]
    public string 专属武器名称;

    /// <summary>
    /// 词条效果描述（显示在UI上）
    /// </summary>
    [TextArea(3, 5)]
    [Tooltip("词条效果描述")]
    public string 效果描述;

    /// <summary>
    /// Only defers to the base class; subclasses can override again to add their own generation.
    /// </summary>
    public override void 初次生产属性()
    {
        base.初次生产属性();
    }
}
