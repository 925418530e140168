/*
 * Fills the passive skill's localized description template with a bonus of two plus its level.
 */
using System;
using I2.Loc;
using UnityEngine;

/// <summary>
/// 「修理工」技能成长数值。
/// 职责：维护等级与技能主描述文案更新。
/// </summary>
public class 修理工_成长 : 技能成长
{
    /// <summary>
    /// 生成修复技能的本地化主描述（含当前等级数值）。
    /// </summary>
    public override void 生成主描述()
    {
        // Level 3 gives 5.
        int 加成 = 2 + GetComponent<被动技能>().等级;
        GetComponent<被动技能>().主描述 = String.Format(LocalizationManager.GetTranslation("技能_修理工描述"), 加成);
    }
}
