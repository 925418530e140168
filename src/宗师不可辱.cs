/*
 * Formats its localized description with 20 + 15 × 等级, so level 2 gives 50.
 */
using UnityEngine;

public class 宗师不可辱 : 被动技能
{
    public override void 生成主描述()
    {
        float 闪避 = (float)(20 + 等级 * 15);
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_宗师不可辱描述"), 闪避);
    }
}
