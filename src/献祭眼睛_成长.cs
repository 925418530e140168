/*
 * Describes a crit-damage bonus of 45 per passive level, so level 2 shows +90%.
 */
using I2.Loc;

public class 献祭眼睛_成长 : 技能成长
{
    public override void 生成主描述()
    {
        float num = base.GetComponent<被动技能>().等级 * 45;
        string str = LocalizationManager.GetTranslation("角色面板_暴击伤害");
        base.GetComponent<被动技能>().主描述 = string.Format("{0} +{1}%", str, num);
    }
}
