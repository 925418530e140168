/*
 * Sets the SkillBase on the same object to its localized description text.
 */
using UnityEngine;

public class 气劲掌_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase 组件 = GetComponent<SkillBase>();
        组件.主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_气劲掌描述");
    }
}
