/*
 * Holds a passive skill's flat stat bonuses and builds its localized tooltip text. 生成描述 first lets
 * subclasses fill 主描述 through the virtual 生成主描述. If a 技能成长 component is attached, it then has that
 * component refresh and rebuild its own description, and clears 主描述 unless the type is 特殊被动技能.
 * Finally it appends one localized line for each positive stat and stores the result in 完整描述.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class 被动技能:MonoBehaviour
{
    public 被动技能()
    {
    }

    public string 本地化(string key)
    {
        // Every stat label in 生成描述 goes through this lookup in I2 Localization's
        // LocalizationManager.
        return LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
    }

    private static string 格式化数值(float 数值)
    {
        // Two decimal places, so 3 becomes "3.00"; long stats such as the mastery values are
        // converted to float when passed in.
        return 数值.ToString("F2");
    }

    private static string 格式化百分比(float 数值)
    {
        // Expects a fraction: 0.15 becomes "15.00%".
        return (数值 * 100f).ToString("F2") + "%";
    }

    /// <summary>
    /// The range limits only the Inspector slider; code can still assign other values.
    /// </summary>
    [RangeAttribute(1f, 10f)]
    public int 等级 = 1;

    //技能描述中的内容 会自动生成 不用手动设置
    //不过可以在主描述中进行一些定制化的描述
    public string 技能名字;

    public Sprite icon;

    [TextAreaAttribute(2, 3)]
    public string 主描述;

    public string 完整描述;

    public List<character.职业> 可用职业;

    public long 最大物理伤害;

    public long 最小物理伤害;

    public long 最大魔法伤害;

    public long 最小魔法伤害;

    public long 防御;

    public float 移动速度;

    public float 暴击概率;

    public float 暴击伤害;

    public long 火焰掌握;

    public long 冰霜掌握;

    public long 雷电掌握;

    public long 神圣掌握;

    public long 黑暗掌握;

    public long 宠物掌握;

    public long 毒掌握;

    /// <summary>
    /// 闪避率, 暴击概率, 暴击伤害 and 冷却缩减 are fractions shown as percentages, while 吸血 and 反弹伤害 are printed
    /// as plain numbers.
    /// </summary>
    [RangeAttribute(0f, 1f)]
    public float 闪避率;

    [RangeAttribute(0f, 100f)]
    public long 吸血;

    [RangeAttribute(0f, 100f)]
    public long 反弹伤害;

    public float 成长;

    public long hp;

    public long mp;

    public long hp回复;

    public long mp回复;

    public float 冷却缩减;


    //对于一些特殊的技能 不使用成长带来影响只能使用这个了
    public virtual void 生成主描述()
    {
    }

    public virtual void 生成描述()
    {
        生成主描述();

        var 技能成长组件 = GetComponent<技能成长>();
        if (技能成长组件 != null)
        {
            技能成长组件.获取层级();
            技能成长组件.生成主描述();
            if (技能成长组件.类型 != 技能成长.升级类型.特殊被动技能)
            {
                // For any other growth type, the text from 生成主描述 is dropped and the stat lines
                // start from an empty string.
                主描述 = "";
            }
        }

        var str = 主描述;

        // A stat appears only when it is positive, so zero or negative bonuses add no line; damage
        // ranges print as min~max.
        if (最大物理伤害 > 0 || 最小物理伤害 > 0)
        {
            str += "\n" + 本地化("角色面板_物理攻击") + ":" + 最小物理伤害.ToString() + "~" + 最大物理伤害.ToString();
        }

        if (最大魔法伤害 > 0 || 最小魔法伤害 > 0)
        {
            str += "\n" + 本地化("角色面板_魔法攻击") + ":" + 最小魔法伤害.ToString() + "~" + 最大魔法伤害.ToString();
        }

        if (防御 > 0)
        {
            str += "\n" + 本地化("角色面板_防御") + ":" + 防御.ToString();
        }

        if (移动速度 > 0)
        {
            str += "\n " + 本地化("角色面板_移动速度") + ":" + 格式化数值(移动速度);
        }

        if (暴击概率 > 0)
        {
            str += "\n " + 本地化("角色面板_暴击率") + ":" + 格式化百分比(暴击概率);
        }

        if (暴击伤害 > 0)
        {
            str += "\n " + 本地化("角色面板_暴击伤害") + ":" + 格式化百分比(暴击伤害);
        }

        if (神圣掌握 > 0)
        {
            str += "\n <color=" + "#F6C24E" + ">" + 本地化("角色面板_神圣掌握") + ":" + 格式化数值(神圣掌握) + "</color>";
        }


        if (黑暗掌握 > 0)
        {
            str += "\n <color=" + "#EFC9FA" + ">" + 本地化("角色面板_黑暗掌握") + ":" + 格式化数值(黑暗掌握) + "</color>";
        }

        if (火焰掌握 > 0)
        {
            str += "\n <color=" + "#FF6266" + ">" + 本地化("角色面板_火焰掌握") + ":" + 格式化数值(火焰掌握) + "</color>";
        }

        if (冰霜掌握 > 0)
        {
            str += "\n <color=" + "#A0E2FF" + ">" + 本地化("角色面板_冰霜掌握") + ":" + 格式化数值(冰霜掌握) + "</color>";
        }

        if (雷电掌握 > 0)
        {
            str += "\n <color=" + "#F6C24E" + ">" + 本地化("角色面板_雷电掌握") + ":" + 格式化数值(雷电掌握) + "</color>";
        }

        if (宠物掌握 > 0)
        {
            str += "\n <color=" + "#FF00CF" + ">" + 本地化("角色面板_宠物掌握") + ":" + 格式化数值(宠物掌握) + "</color>";
        }

        if (毒掌握 > 0)
        {
            str += "\n <color=" + "#ADF354" + ">" + 本地化("角色面板_毒掌握") + ":" + 格式化数值(毒掌握) + "</color>";
        }

        if (闪避率 > 0)
        {
            str += "\n " + 本地化("角色面板_闪避率") + ":" + 格式化百分比(闪避率);
        }

        if (吸血 > 0)
        {
            str += "\n <color=" + "#FF6266" + ">" + 本地化("角色面板_吸血") + ":" + 格式化数值(吸血) + "</color>";
        }

        if (反弹伤害 > 0)
        {
            str += "\n  <color=" + "#FF6266" + ">" + 本地化("角色面板_反弹伤害") + ":" + 格式化数值(反弹伤害) + "</color>";
        }

        if (成长 > 0)
        {
            str += "\n <color=" + "#F6C24E" + ">" + 本地化("角色面板_成长") + ":" + 格式化数值(成长) + "</color>";
        }


        if (hp > 0)
        {
            str += "\n " + 本地化("通用_生命值") + ":" + hp.ToString();
        }

        if (mp > 0)
        {
            str += "\n " + 本地化("通用_魔法值") + ":" + mp.ToString();
        }


        if (hp回复 > 0)
        {
            str += "\n " + 本地化("通用描述_生命回复") + ":" + hp回复.ToString();
        }

        if (mp回复 > 0)
        {
            str += "\n " + 本地化("通用描述_魔法回复") + ":" + mp回复.ToString();
        }

        if (冷却缩减 > 0)
        {
            str += "\n <color=" + "#A0E2FF" + ">" + 本地化("角色面板_冷却缩减") + ":" + 格式化百分比(冷却缩减) + "</color>";
        }

        // Only 完整描述 is rewritten; 主描述 stays empty if it was cleared above.
        完整描述 = str;
    }
}
