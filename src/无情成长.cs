/*
 * Fills the passive's description with a kill energy value of 15 + 6 per level, e.g. 27 at level
 * 2.
 */
using UnityEngine;

public class 无情成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 击杀回能量 = 15 + 被动.等级 * 6;
        GetComponent<被动技能>().主描述 =
            string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_无情描述", true, 0, true, false, null, null,
                true), 击杀回能量);
    }
}
