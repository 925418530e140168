/*
 * Sets the sibling SkillBase's description to the localized 技能_敲击描述 text.
 */
using UnityEngine;
using I2.Loc;

public class 敲击_成长 : 技能成长
{
    public override void 生成主描述()
    {
        string str = LocalizationManager.GetTranslation("技能_敲击描述");
        base.GetComponent<SkillBase>().主描述 = str;
    }
}
