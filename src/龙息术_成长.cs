using System;
using I2.Loc;
using UnityEngine;

/// <summary>
/// 「龙息术」技能成长数值。
/// 职责：维护等级与技能主描述文案更新。
/// </summary>
public class 龙息术_成长 : 技能成长
{
    /// <summary>
    /// 生成龙息术主描述。
    /// </summary>
    public override void 生成主描述()
    {
        // No format arguments are passed, so the text must contain no {0}-style placeholders, or
        // Format throws.
        GetComponent<SkillBase>().主描述 = String.Format(LocalizationManager.GetTranslation("技能_龙息术描述"));
    }
}
