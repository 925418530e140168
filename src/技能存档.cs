/*
 * Serializable snapshot of one skill: name, level and passive flag.
 */
using System;
using UnityEngine;

[Serializable]
public class 技能存档
{
    public string 技能名;
    public int 技能等级;
    public bool 是被动;
    public 技能存档() { }
}
