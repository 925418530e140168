/*
 * Sets the owning skill's main description to the localized 技能_刺剑描述 text, unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//刺剑_成长
public class 刺剑_成长 : 技能成长
{
    public override void 生成主描述()
    {
        string 刺剑描述 = I2.Loc.LocalizationManager.GetTranslation("技能_刺剑描述");
        GetComponent<SkillBase>().主描述 = 刺剑描述;
    }
}
