using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SPUM 角色身上各部位的 SpriteRenderer 表，character 从这里收集要换色的精灵。
/// </summary>
public class SPUM_MatchingList : MonoBehaviour
{
    public List<MatchingElement> matchingTables = new List<MatchingElement>();
}

[System.Serializable]
public class MatchingElement
{
    public SpriteRenderer renderer;
}
