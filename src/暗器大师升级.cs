/*
 * Formats the passive's description with 25 plus 5 per level of 被动, for example 35 at level 2.
 */
using UnityEngine;

public class 暗器大师升级 : 技能成长
{
    public override void 生成主描述()
    {
        int 提升百分比 = 25 + 5 * 被动.等级;
        被动技能 技能 = GetComponent<被动技能>();
        技能.主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_暗器大师描述"), 提升百分比);
    }
}
