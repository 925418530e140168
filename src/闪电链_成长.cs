/*
 * Sets the owning skill's main description to the localized 技能_闪电链描述 text.
 */
using I2.Loc;
using UnityEngine;

public class 闪电链_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_闪电链描述", true, 0, true, false, null, null, true);
    }
}
