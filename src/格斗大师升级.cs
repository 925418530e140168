/*
 * Formats the description with 25 plus 5 per level of the same object's 被动技能, for example 40 at
 * level 3.
 */
using UnityEngine;

public class 格斗大师升级 : 技能成长
{
    public override void 生成主描述()
    {
        int 提升百分比 = 25 + GetComponent<被动技能>().等级 * 5;
        被动技能 技能 = GetComponent<被动技能>();
        技能.主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_格斗大师描述"), 提升百分比);
    }
}
