/*
 * Plain holder pairing a GameObject with a category string, an icon sprite and an initially empty
 * set of professions.
 */
using System.Collections.Generic;
using UnityEngine;

internal class 技能聚合
{
    public GameObject 对象;
    public string 类别;
    public Sprite 图标;
    public HashSet<character.职业> 职业集 = new HashSet<character.职业>();
}
