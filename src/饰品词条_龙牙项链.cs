/*
 * Adds one SkillBase field to 词条base, which is null until assigned.
 */
using UnityEngine;

public class 饰品词条_龙牙项链 : 词条base
{
    public SkillBase 触发技能Prefab;
}
