/*
 * Serializable record of one placed building: slot, name and level, up to four resident character
 * IDs with legacy display names, a timer value, its state, and which expedition slot owns it.
 */
using System;
using UnityEngine;

/// <summary>
/// 建筑项存档类
/// </summary>
[Serializable]
public class 建筑项存档类
{
    public int 位置索引;
    public int 槽位ID;
    public string 建筑名称;
    public int 建筑等级 = 1;

    // 角色ID存档
    public int 入住角色ID1 = 0;
    public int 入住角色ID2 = 0;
    public int 入住角色ID3 = 0;
    public int 入住角色ID4 = 0;

    // 角色名称（用于显示，旧版兼容）
    public string 入住角色1 = "";
    public string 入住角色2 = "";
    public string 入住角色3 = "";
    public string 入住角色4 = "";

    // 计时数据
    public float cdkey;

    // 【核心】建筑状态枚举存档
    public 建筑项.建筑状态 状态;

    // 远征槽位序号（-1 表示建造在普通基地，>=0 表示属于某个远征槽位）
    public int 远征场景索引 = -1;
}
