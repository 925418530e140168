/*
 * Sets this object's SkillBase main description to a localized translation.
 */
using UnityEngine;
using I2.Loc;


public class 雷电_成长 : 技能成长
{
    public override void 生成主描述()
    {
        // 使用本地化描述
        base.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_雷电领域描述", true, 0, true, false, null, null, true);
    }
}
