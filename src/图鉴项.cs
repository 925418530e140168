using UnityEngine;

/// <summary>
/// 图鉴UI 列表里带图标的一项（装备、技能、锻造材料），由 图鉴UI 从对象池取出并填写。
/// </summary>
public class 图鉴项 : MonoBehaviour
{
}
