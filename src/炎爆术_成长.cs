using I2.Loc;
using UnityEngine;

/// <summary>
/// 「炎爆术」技能成长数值。
/// 职责：维护等级与技能主描述文案更新。
/// </summary>
public class 炎爆术_成长 : 技能成长
{
    /// <summary>
    /// 生成炎爆术主描述。
    /// </summary>
    public override void 生成主描述()
    {
        // The text takes no values, so level does not change it.
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_炎爆术描述");
    }
}
