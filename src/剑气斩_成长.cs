/*
 * Sets the owning skill's main description to the localized 技能_剑气斩描述 text, unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//剑气斩_成长
public class 剑气斩_成长 : 技能成长
{
    public override void 生成主描述()
    {
        string 剑气斩描述 = I2.Loc.LocalizationManager.GetTranslation("技能_剑气斩描述");
        GetComponent<SkillBase>().主描述 = 剑气斩描述;
    }
}
