/*
 * Sets the passive's description to a localized text given a percentage of 15 per passive level,
 * e.g. 45 at level 3.
 */
using UnityEngine;
using DG.Tweening;


public class 防腐剂升级 : 技能成长
{
    public override void 生成主描述()
    {
        int 百分比 = 被动.等级 * 15;
        string description =
            string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_防腐剂描述", true, 0, true, false, null,
                null, true), 百分比);
        GetComponent<被动技能>().主描述 = description;
    }
}
