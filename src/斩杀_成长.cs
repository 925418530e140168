/*
 * Looks up the localized 技能_斩杀描述 text and stores it unchanged as the owning skill's main
 * description.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//斩杀_成长
public class 斩杀_成长 : 技能成长
{
    public override void 生成主描述()
    {
        string 斩杀描述 = I2.Loc.LocalizationManager.GetTranslation("技能_斩杀描述");
        SkillBase skillBase = GetComponent<SkillBase>();
        skillBase.主描述 = 斩杀描述;
    }
}
