/*
 * Sets the sibling SkillBase's main description to one fixed localized string, with no values
 * inserted.
 */
using UnityEngine;
using I2.Loc;

/// <summary>
/// 逐日箭技能成长类
/// </summary>
public class 逐日箭_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_逐日箭描述");
    }
}
