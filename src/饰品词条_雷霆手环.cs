/*
 * Adds two fields to 词条base: a SkillBase reference and an int count.
 */
using UnityEngine;

public class 饰品词条_雷霆手环 : 词条base
{
    public SkillBase 触发技能Prefab;
    /// <summary>
    /// Stays 3 unless something else assigns a value.
    /// </summary>
    public int 额外弹射次数=3;
}
