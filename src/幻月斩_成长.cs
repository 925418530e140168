/*
 * Sets the sibling SkillBase's main description to one fixed localized text, ignoring level.
 */
using I2.Loc;
using UnityEngine;
public class 幻月斩_成长:技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_向前方劈砍");
    }
}
