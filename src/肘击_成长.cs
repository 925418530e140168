using UnityEngine;
using I2.Loc;

/// <summary>
/// 肘击技能成长类
/// </summary>
public class 肘击_成长 : 技能成长
{
    /// <summary>
    /// 生成主描述
    /// </summary>
    public override void 生成主描述()
    {
        // 不使用描述模板内的参数，直接使用配置表中的文本
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_肘击描述");
    }
}
