/*
 * Sets the owning skill's main description to the localized 技能_裁决描述 text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//裁决_成长
public class 裁决_成长 : 技能成长
{
    public override void 生成主描述()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("技能_裁决描述");
        GetComponent<SkillBase>().主描述 = 描述;
    }
}
