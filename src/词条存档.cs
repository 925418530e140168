/*
 * Serializable copy of one affix's settings. It can be built from a 词条base component, written back
 * onto one with 应用到词条组件, or created with fixed defaults. Both copy methods mirror the same field
 * list.
 */
using UnityEngine;
using System;

/// <summary>
/// 词条存档类
/// </summary>
[Serializable]
public class 词条存档
{
    public string 词条名称;
    public string 词条描述;
    public 词条base.词条类型 类型;
    public int 品质;
    public 词条base.属性增伤_属性 属性增伤;
    public float 属性增伤百分比;
    public string 属性关键词;
    public float 吸血衰减率;
    public 词条base.BUFF增伤_BUFF 目标BUFF;
    public 词条base.额外获得_资源 额外获得;
    public int 额外获得数量;
    public float 自定义浮点一;
    public float 自定义浮点二;
    public bool 正面词条;
    public bool 目标生命;
    public bool 自定义布尔;
    public int 稀有度; // 词条稀有度

    /// <summary>
    /// Fixed starting values: damage-bonus type with fire, burn as target buff, gold as bonus
    /// resource, all flags true, quality and rarity 1.
    /// </summary>
    public 词条存档()
    {
        词条名称 = "";
        词条描述 = "";
        类型 = 词条base.词条类型.属性增伤;
        品质 = 1;
        属性增伤 = 词条base.属性增伤_属性.火焰;
        属性增伤百分比 = 0f;
        属性关键词 = "";
        吸血衰减率 = 0f;
        目标BUFF = 词条base.BUFF增伤_BUFF.燃烧;
        额外获得 = 词条base.额外获得_资源.金币;
        额外获得数量 = 0;
        自定义浮点一 = 0f;
        自定义浮点二 = 0f;
        正面词条 = true;
        目标生命 = true;
        自定义布尔 = true;
        稀有度 = 1;
    }

    public 词条存档(词条base 词条组件)
    {
        // On null this constructor does not run the parameterless one, so fields keep language
        // defaults (null strings, zeros, false, zero enum values) despite the log text.
        if (词条组件 == null)
        {
            Debug.LogError("[词条存档] 词条组件为空，使用默认值");
            return;
        }

        this.词条名称 = 词条组件.词条名称;
        this.词条描述 = 词条组件.词条描述;
        this.类型 = 词条组件.类型;
        this.品质 = 词条组件.品质;
        this.属性增伤 = 词条组件.属性增伤;
        this.属性增伤百分比 = 词条组件.属性增伤百分比;
        this.属性关键词 = 词条组件.属性关键词;
        this.吸血衰减率 = 词条组件.吸血衰减率;
        this.目标BUFF = 词条组件.目标BUFF;
        this.额外获得 = 词条组件.额外获得;
        this.额外获得数量 = 词条组件.额外获得数量;
        this.自定义浮点一 = 词条组件.自定义浮点一;
        this.自定义浮点二 = 词条组件.自定义浮点二;
        this.正面词条 = 词条组件.正面词条;
        this.目标生命 = 词条组件.目标生命;
        this.自定义布尔 = 词条组件.自定义布尔;
        this.稀有度 = 词条组件.稀有度;
    }

    /// <summary>
    /// Field-for-field inverse of the component constructor; a field added to one must be added to
    /// the other and to the class, or it is lost on a round trip.
    /// </summary>
    public void 应用到词条组件(词条base 词条组件)
    {
        if (词条组件 == null)
        {
            Debug.LogError("[词条存档] 目标词条组件为空，无法应用数据");
            return;
        }

        词条组件.词条名称 = this.词条名称;
        词条组件.词条描述 = this.词条描述;
        词条组件.类型 = this.类型;
        词条组件.品质 = this.品质;
        词条组件.属性增伤 = this.属性增伤;
        词条组件.属性增伤百分比 = this.属性增伤百分比;
        词条组件.属性关键词 = this.属性关键词;
        词条组件.吸血衰减率 = this.吸血衰减率;
        词条组件.目标BUFF = this.目标BUFF;
        词条组件.额外获得 = this.额外获得;
        词条组件.额外获得数量 = this.额外获得数量;
        词条组件.自定义浮点一 = this.自定义浮点一;
        词条组件.自定义浮点二 = this.自定义浮点二;
        词条组件.正面词条 = this.正面词条;
        词条组件.目标生命 = this.目标生命;
        词条组件.自定义布尔 = this.自定义布尔;
        词条组件.稀有度 = this.稀有度;
    }
}
