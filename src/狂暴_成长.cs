/*
 * Formats the passive skill's description with an attack bonus of 20 + 7 × level percent; level 10
 * gives 90.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//狂暴_成长
public class 狂暴_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 额外攻击趴 = 20 + GetComponent<被动技能>().等级 * 7;
        string 狂暴描述 = I2.Loc.LocalizationManager.GetTranslation("技能_狂暴描述");
        GetComponent<被动技能>().主描述 = string.Format(狂暴描述, 额外攻击趴);
    }
}
