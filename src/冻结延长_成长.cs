/*
 * Writes the passive's description with 10 plus 10 per level, for example 30 at level 2.
 */
using UnityEngine;
using I2.Loc;

public class 冻结延长_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 冰霜延长 = 10 + GetComponent<被动技能>().等级 * 10;
        GetComponent<被动技能>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_冰霜亲和描述"), 冰霜延长);
    }
}
