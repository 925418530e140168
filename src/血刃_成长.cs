/*
 * Sets the skill's description to a forward-slash text. Above level 1, a bonus of level times 5
 * percent is appended, and that bonus is also stored on a 技能成长 component.
 */
using I2.Loc;
using UnityEngine;




public class 血刃_成长:技能成长
{

    public override void 生成主描述()
    {
        int 升级倍率 = GetComponent<SkillBase>().等级 * 5;

        if (GetComponent<技能成长>() != null)
        {
            GetComponent<技能成长>().升级倍率 = 升级倍率;
        }


        string 劈砍中文 = LocalizationManager.GetTranslation("技能_向前方劈砍");
        // Level 3 appends (+15%). Level 1 shows the plain text, though 升级倍率 is still stored as 5.
        if (GetComponent<SkillBase>().等级 > 1)
        {
            GetComponent<SkillBase>().主描述 = $"{劈砍中文} (+{升级倍率}%)";
        }
        else
        {
            GetComponent<SkillBase>().主描述 = 劈砍中文;
        }

    }



}
