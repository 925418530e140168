/*
 * Sets the SkillBase main description to the same localized term the 劈砍 growth uses.
 */
using UnityEngine;


public class 毒刃_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 =
            I2.Loc.LocalizationManager.GetTranslation("技能_向前方劈砍", true, 0, true, false, null, null, true);
    }
}
