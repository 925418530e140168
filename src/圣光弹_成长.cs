/*
 * Two growth components, each writing one fixed localized string into the sibling SkillBase's main
 * description.
 */
using I2.Loc;
using UnityEngine;


public class 圣光弹_成长 : 技能成长
{
    public override void 生成主描述()
    {
        this.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_圣光弹描述");
    }
}

public class 神圣杖击_成长 : 技能成长
{
    public override void 生成主描述()
    {
        this.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_杖击描述");
    }
}
