/*
 * Builds the passive skill's description from its level: the chance is 5% plus level minus one,
 * and the gold stolen is 2 plus level minus one.
 */
using I2.Loc;

public class 偷窃升级:技能成长
{
    public override void 生成主描述()
    {
        string 概率 = LocalizationManager.GetTranslation("通用描述_概率");
        var 金币 = 2 + GetComponent<被动技能>().等级 - 1;
        string 偷取 = string.Format( LocalizationManager.GetTranslation("技能_偷取金币"),金币);

        GetComponent<被动技能>().主描述 = $"{概率}: {5+GetComponent<被动技能>().等级 - 1}%\n{偷取}";
    }
}
