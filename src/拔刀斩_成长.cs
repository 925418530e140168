/// <summary>
/// Replaces the sibling SkillBase's main description with a fixed localized text, whatever the
/// level.
/// </summary>
public class 拔刀斩_成长:技能成长
{
    public override void 生成主描述()
    {
		GetComponent<SkillBase>().主描述= I2.Loc.LocalizationManager.GetTranslation("技能_拔刀斩描述");
    }
}
