/*
 * Replaces the sibling skill's description with its localized text.
 */
using UnityEngine;

public class 啤酒桶_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase 技能 = GetComponent<SkillBase>();
        技能.主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_啤酒桶描述");
    }
}
