/*
 * Sets the SkillBase 主描述 on this GameObject to an I2 Localization translation.
 */
using UnityEngine;

public class 巨剑术_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_巨剑术描述");
    }
}
