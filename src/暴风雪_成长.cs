/*
 * Writes a fixed localized description into the sibling SkillBase.
 */
using UnityEngine;
using I2.Loc;

public class 暴风雪_成长 : 技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_暴风雪描述");
    }
}
