/*
 * Writes this skill's description into the sibling SkillBase. It combines the burn text, a
 * damage-rate line and a physical attack bonus of 5 + 5 × level.
 */
using UnityEngine;

public class 黑焰_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase 技能 = GetComponent<SkillBase>();
        // Starts at 115% and adds 25 per level above 1; levels 0 and 1 both give 115, and level 3
        // gives 165.
        int 伤害倍率 = 115 + Mathf.Max(0, 技能.等级 - 1) * 25;
        int 剑士攻击加成 = 5 + 5 * Mathf.Max(0, 技能.等级);
        string 攻击加成描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("技能_元素加成", true, 0, true, false, null, null, true),
            I2.Loc.LocalizationManager.GetTranslation("角色面板_物理攻击", true, 0, true, false, null, null, true),
            剑士攻击加成
        );
        GetComponent<SkillBase>().主描述 =
            I2.Loc.LocalizationManager.GetTranslation("技能_黑焰灼烧描述", true, 0, true, false, null, null, true) + "\n" +
            I2.Loc.LocalizationManager.GetTranslation("技能_伤害倍率", true, 0, true, false, null, null, true) + ":" + 伤害倍率 + "%  " +
            攻击加成描述;
    }
}
