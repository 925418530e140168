/*
 * Assigns a fixed localized description to the skill on this object.
 */
using UnityEngine;

public class 奥术冲击_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase 技能 = GetComponent<SkillBase>();
        技能.主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_奥术冲击描述");
    }
}
