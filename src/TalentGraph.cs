using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 职业专属天赋图
/// 一张图对应一个职业，包含节点与边
/// </summary>
[CreateAssetMenu(fileName = "TalentGraph", menuName = "Talents/Graph")]
public class TalentGraph : ScriptableObject
{
    public character.职业 career;           // 指定职业，graph 与职业绑定
    public float unit = 64f;                // 图面格距
    public List<TalentNode> nodes = new List<TalentNode>();  // 节点
    /// <summary>
    /// Edges match nodes by ID string, so renaming a node ID detaches its edges.
    /// </summary>
    public List<Edge> edges = new List<Edge>();              // 边: from/to 引用节点 ID
}

[System.Serializable]
public class Edge
{
    public string from;         // 起点节点 ID
    public string to;           // 终点节点 ID
    public bool oneWay;         // 是否单向
}
