/*
 * Formats two level-scaled values, 10 + 3 × level and 15 + 10 × level, into the passive's
 * description.
 */
using UnityEngine;
using I2.Loc;

public class 死亡气息成长 : 技能成长
{
    public override void 生成主描述()
    {
        int num = 10 + 被动.等级 * 3;
        int num2 = 15 + 被动.等级 * 10;
        base.GetComponent<被动技能>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_控尸术描述"), num, num2);
    }
}
