/*
 * Formats the sibling SkillBase's current 子弹数量 into the localized 技能_三连箭描述 text.
 */
using UnityEngine;
using I2.Loc;

public class 射箭_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 子弹数量 = base.GetComponent<SkillBase>().子弹数量;
        base.GetComponent<SkillBase>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_三连箭描述"), 子弹数量);
    }
}
