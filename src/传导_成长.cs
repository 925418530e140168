/*
 * Writes the passive skill's description from its level; level 3 fills in 40 and 3.
 */
using UnityEngine;
using I2.Loc;

public class 传导_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 传播 = 10 + GetComponent<被动技能>().等级 * 10;
        int 等级 = GetComponent<被动技能>().等级;
        GetComponent<被动技能>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_传导描述"), 传播, 等级);
    }
}
