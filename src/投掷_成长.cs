/*
 * Fills the localized 技能_投掷描述 template with the owning skill's 子弹数量 and stores it as the main
 * description.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//投掷_成长
public class 投掷_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 连斩数量 = GetComponent<SkillBase>().子弹数量;
        string 投掷描述 = I2.Loc.LocalizationManager.GetTranslation("技能_投掷描述");
        GetComponent<SkillBase>().主描述 = string.Format(投掷描述, 连斩数量);
    }
}
