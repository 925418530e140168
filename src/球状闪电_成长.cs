/*
 * Sets SkillBase.主描述 by formatting a localized template with SkillBase's 子弹数量 value.
 */
using I2.Loc;

public class 球状闪电_成长 : 技能成长
{
    #region 生成主描述
    public override void 生成主描述()
    {
        this.GetComponent<SkillBase>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_球状闪电描述",true,0,true,false,null,null,true),this.GetComponent<SkillBase>().子弹数量);
    }
    #endregion
}
