/*
 * Puts a single localized string into the sibling skill's description.
 */
using UnityEngine;

public class 魔法剑_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase 技能 = GetComponent<SkillBase>();
        技能.主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_魔法剑描述");
    }
}
