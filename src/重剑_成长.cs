/*
 * Writes this skill's description into the sibling SkillBase: the forward-slash text plus a
 * physical attack bonus of 5 + 5 × level, with negative levels counted as 0, so level 3 shows 20.
 */
using UnityEngine;

public class 重剑_成长 : 技能成长
{
    public override void 生成主描述()
    {
        SkillBase 技能 = GetComponent<SkillBase>();
        int 剑士攻击加成 = 5 + 5 * Mathf.Max(0, 技能.等级);
        string 攻击加成描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("技能_元素加成", true, 0, true, false, null, null, true),
            I2.Loc.LocalizationManager.GetTranslation("角色面板_物理攻击", true, 0, true, false, null, null, true),
            剑士攻击加成
        );
        技能.主描述 =
            I2.Loc.LocalizationManager.GetTranslation("技能_向前方劈砍", true, 0, true, false, null, null, true) + "\n" +
            攻击加成描述;
    }
}
