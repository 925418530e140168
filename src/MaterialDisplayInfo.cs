using UnityEngine;

/// <summary>
/// What 锻造提示工具.获取材料显示信息 reads off a material item for its tooltip and reward icon.
/// </summary>
public class MaterialDisplayInfo
{
    public Sprite 图标;
    public int 品质;
    public string 品质文本;
    public string 基础名称;
    public string 完整名称;
    public string 描述;
    public MaterialType 材料类型;
}

/// <summary>
/// 无 when the item is neither an inlay material nor a forge material.
/// </summary>
public enum MaterialType
{
    无,
    镶嵌材料,
    锻造材料
}
