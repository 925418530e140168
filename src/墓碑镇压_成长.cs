/*
 * Sets the main description of the SkillBase on this object to one fixed localized term.
 */
using UnityEngine;


public class 墓碑镇压_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 =
            I2.Loc.LocalizationManager.GetTranslation("技能_墓碑镇压描述", true, 0, true, false, null, null, true);
    }
}
