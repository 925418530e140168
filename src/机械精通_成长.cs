/*
 * Fills the passive skill's localized description template with a level-scaled percentage.
 */
using System;
using I2.Loc;
using UnityEngine;

/// <summary>
/// 「机械精通」技能成长数值。
/// 职责：维护等级与技能主描述文案更新。
/// </summary>
public class 机械精通_成长 : 技能成长
{
    /// <summary>
    /// 生成召唤物增伤描述（含当前等级）。
    /// </summary>
    public override void 生成主描述()
    {
        // Level 4 gives 20 + 4 × 10 = 60.
        int 总百分比 = 20 + GetComponent<被动技能>().等级 * 10;
        GetComponent<被动技能>().主描述 = String.Format(LocalizationManager.GetTranslation("技能_机械精通描述"), 总百分比);
    }
}
