/*
 * Fills the passive skill's main description by formatting its localized template with 20 plus ten
 * per level.
 */
using UnityEngine;

public class 剑术大师_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int num = 20 + GetComponent<被动技能>().等级 * 10;
        GetComponent<被动技能>().主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_剑术大师描述", true, 0, true, false, null, null, true), num);
    }
}
