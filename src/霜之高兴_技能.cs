/*
 * Sets the skill's description to the localized 技能_霜之高兴描述 text, with no values formatted in.
 */
using I2.Loc;
using UnityEngine;

/// <summary>
/// 霜之高兴 - 冰环技能
/// </summary>
public class 霜之高兴_技能 : SkillBase
{
    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_霜之高兴描述");
    }
}
