/*
 * Joins the 技能_终焉之怒 text to a physical-attack bonus line of 10 + 10 × level, so level 2 shows 30;
 * negative levels count as 0.
 */
using I2.Loc;
using UnityEngine;

public class 终焉_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase 技能 = base.GetComponent<SkillBase>();
        int num = 10 + 10 * Mathf.Max(0, 技能.等级);
        string str = string.Format(LocalizationManager.GetTranslation("技能_元素加成"), LocalizationManager.GetTranslation("角色面板_物理攻击"), num);
        base.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_终焉之怒") + "\n" + str;
    }
}
