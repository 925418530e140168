/*
 * Builds the poison-coating description. It shows the chance percent, capped at 100, and adds an
 * extra-stacks line beyond that. Each surplus percent gives 0.02 stacks, matching the formula in
 * 淬毒.
 */
using I2.Loc;
using UnityEngine;

public class 淬毒成长 : 技能成长
{
    public override void 生成主描述()
    {
        float 概率百分比开始 = ((GetComponent<SkillBase>().等级 - 1) * 0.05f + 0.2f) * 100f;
        float 显示概率百分比 = Mathf.Min(概率百分比开始, 100f);

        string 描述= string.Format(
            LocalizationManager.GetTranslation("技能_淬毒描述"),
            (int)显示概率百分比
        );

        if (概率百分比开始 > 100f)
        {
            // At level 21 the raw value is 120%, so the text shows 100% and then 0.4 extra stacks.
            float 额外层数 = (概率百分比开始 - 100f) * 0.02f;
            描述 += "\n" + string.Format(
                LocalizationManager.GetTranslation("技能_高等级_概率转毒层"),
                额外层数.ToString("F1")
            );
        }

        GetComponent<SkillBase>().主描述 = 描述;
    }
}
