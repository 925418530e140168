/*
 * Looks up the localized 技能_旋风斧描述 text and stores it unchanged as the owning skill's main
 * description.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//旋风斧_成长
public class 旋风斧_成长 : 技能成长
{
    public override void 生成主描述()
    {
        string 旋风斧描述 = I2.Loc.LocalizationManager.GetTranslation("技能_旋风斧描述");
        SkillBase skillBase = GetComponent<SkillBase>();
        skillBase.主描述 = 旋风斧描述;
    }
}
