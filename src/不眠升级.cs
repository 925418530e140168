/*
 * Writes 20 + 5 × 被动's level into the localized 技能_诈尸描述 text as the 被动技能 description.
 */
using UnityEngine;
using I2.Loc;

public class 不眠升级 : 技能成长
{
    public override void 生成主描述()
    {
        float num = 20 + 被动.等级 * 5;
        base.GetComponent<被动技能>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_诈尸描述"), num);
    }
}
