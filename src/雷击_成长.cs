/*
 * Sets SkillBase.主描述 to a localized string with no values formatted in.
 */
using I2.Loc;

public class 雷击_成长 : 技能成长
{
    #region 生成主描述
    public override void 生成主描述()
    {
        this.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_雷击描述",true,0,true,false,null,null,true);
    }
    #endregion
}
