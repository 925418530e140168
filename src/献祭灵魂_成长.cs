/*
 * Describes a magic-attack bonus of 8 per passive level, so level 3 shows +24%.
 */
using I2.Loc;

public class 献祭灵魂_成长 : 技能成长
{
    public override void 生成主描述()
    {
        float num = base.GetComponent<被动技能>().等级 * 8;
        string str = LocalizationManager.GetTranslation("角色面板_魔法攻击");
        base.GetComponent<被动技能>().主描述 = string.Format("{0} +{1}%", str, num);
    }
}
