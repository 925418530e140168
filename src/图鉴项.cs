using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 图鉴UI 列表里带图标的一项（装备、技能、锻造材料），由 图鉴UI 从对象池取出并填写。
/// </summary>
public class 图鉴项 : MonoBehaviour
{
    // 图标与未解锁时显示的问号
    public Image icon;
    public GameObject 问号;

    // 装备项的运行时图鉴
    [NonSerialized]
    public 图鉴base 对应图鉴;
    // 预设物（装备、技能、锻造材料）
    [NonSerialized]
    public GameObject 对应物;

    // 职业项：是职业项 为真时 对应职业 有效
    [NonSerialized]
    public bool 是职业项;
    [NonSerialized]
    public character.职业 对应职业;

    // 技能项的类别与可用职业，供职业筛选
    [NonSerialized]
    public string 技能类别;
    [NonSerialized]
    public List<character.职业> 适配职业;

    /// <summary>
    /// 预索引的搜索文本
    /// </summary>
    [NonSerialized]
    public string 图鉴搜索文本;
}
