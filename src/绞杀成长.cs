/*
 * Sets the skill's description to one localized text, whatever its level.
 */
using I2.Loc;

public class 绞杀成长:技能成长
{
    public override void 生成主描述()
    {
        GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_绞杀描述");
    }
}
