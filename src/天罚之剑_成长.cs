/*
 * Looks up the localized 技能_天罚之剑描述 text and stores it unchanged as the owning skill's main
 * description.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//天罚之剑_成长
public class 天罚之剑_成长 : 技能成长
{
    public override void 生成主描述()
    {
        string 天罚之剑描述 = I2.Loc.LocalizationManager.GetTranslation("技能_天罚之剑描述");
        SkillBase skillBase = GetComponent<SkillBase>();
        skillBase.主描述 = 天罚之剑描述;
    }
}
