using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable so entries of 词条阈值 can be edited as a list in the inspector.
/// </summary>
[Serializable]
public class 数值阈值条件
{
    public string 词条名称;
    public int 最低品质 = 1;
}

public class 锻造目标模板 : MonoBehaviour
{
    public List<string> 必需词条 = new List<string>();

    public List<string> 黑名单词条 = new List<string>();

    public List<数值阈值条件> 词条阈值 = new List<数值阈值条件>();

    public int 最大尝试次数 = 100;

    public int 连续无提升停机阈值 = 20;

    public int 最低词条品质 = 1;
}
