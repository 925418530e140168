/*
 * Stores the localized text under key 技能_裂地猛击描述 unchanged as the owning skill's main description.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//碎骨重击_成长
public class 碎骨重击_成长 : 技能成长
{
    public override void 生成主描述()
    {
        string 碎骨重击描述 = I2.Loc.LocalizationManager.GetTranslation("技能_裂地猛击描述");
        SkillBase skillBase = GetComponent<SkillBase>();
        skillBase.主描述 = 碎骨重击描述;
    }
}
