/*
 * Sets the sibling SkillBase's main description to one fixed localized string, with no values
 * inserted.
 */
using UnityEngine;
using I2.Loc;

public class 月刃投掷_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_月刃描述");
    }
}
