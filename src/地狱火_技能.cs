/*
 * Sets the skill's description to the localized 技能_地狱火描述 text, with no values formatted in.
 */
using I2.Loc;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 地狱火技能
/// </summary>
public class 地狱火_技能 : SkillBase
{
    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_地狱火描述");
    }
}
