/*
 * Sets the sibling SkillBase's main description to the localized zone text plus a localized
 * physical attack bonus line.
 */
using UnityEngine;
using I2.Loc;

public class 凋零_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase main = base.GetComponent<SkillBase>();
        // Level 2 gives 10 + 20 = 30; negative levels clamp to 0, giving 10.
        int elementBonus = 10 + (10 * Mathf.Max(0, main.等级));
        string extraLine =
            string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_元素加成"),
                I2.Loc.LocalizationManager.GetTranslation("角色面板_物理攻击"),
                elementBonus);
        base.GetComponent<SkillBase>().主描述 =
            I2.Loc.LocalizationManager.GetTranslation("技能_凋零领域描述") + "\n" +
            extraLine;
    }

}
