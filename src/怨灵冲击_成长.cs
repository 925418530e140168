/*
 * Sets the sibling SkillBase's description to the fixed 技能_怨灵冲击描述 text.
 */
using I2.Loc;

public class 怨灵冲击_成长 : 技能成长
{
    public override void 生成主描述()
    {
        base.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_怨灵冲击描述");
    }
}
