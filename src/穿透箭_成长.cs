/*
 * Sets the sibling SkillBase's description to the localized 技能_穿透箭描述 text.
 */
using UnityEngine;
using I2.Loc;

public class 穿透箭_成长 : 技能成长
{
    public override void 生成主描述()
    {
        base.GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_穿透箭描述");
    }
}
