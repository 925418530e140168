/*
 * Fills the passive description with 5 + 5 per level, for example 15 at level 2.
 */
using UnityEngine;
using I2.Loc;

public class 麻痹_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 加成 = 5 + GetComponent<被动技能>().等级 * 5;
        GetComponent<被动技能>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_麻痹描述"), 加成);
    }
}
