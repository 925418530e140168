/*
 * Writes the translated 神罚之光 description into the sibling SkillBase component.
 */
using UnityEngine;
using I2.Loc;

public class 神罚之光_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_神罚之光描述");
    }
}
