/*
 * Sets the sibling skill's description to its localized text.
 */
using UnityEngine;
using I2.Loc;

public class 霜冻新星_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_霜冻新星描述");
    }
}
