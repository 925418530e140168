/*
 * Fills the passive skill's description with a localized text given a bonus of 5 + 3 per passive
 * level, e.g. 11 at level 2.
 */
using UnityEngine;
using DG.Tweening;


public class 安息升级 : 技能成长
{
    public override void 生成主描述()
    {
        int 伤害增加 = 5 + 被动.等级 * 3;
        GetComponent<被动技能>().主描述 =
            string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_安息描述", true, 0, true, false, null, null,
                true), 伤害增加);
    }
}
