/*
 * Describes a fixed 30% movement-speed loss and a physical-attack gain of 8 per passive level, so
 * level 2 shows +16%.
 */
using I2.Loc;

public class 献祭双腿_技能成长 : 技能成长
{
    public override void 生成主描述()
    {
        float num = base.GetComponent<被动技能>().等级 * 8;
        string str = LocalizationManager.GetTranslation("角色面板_移动速度");
        string str2 = LocalizationManager.GetTranslation("角色面板_物理攻击");
        base.GetComponent<被动技能>().主描述 = string.Format("{0} -30%, {1} +{2}%", str, str2, num);
    }
}
