/*
 * Sets the passive skill's description to the extra damage dealt to frozen units, which is 10 plus
 * 5 per level percent.
 */
using DG.Tweening;
using UnityEngine;


public class 刨冰师_成长:技能成长
{
    public override void 生成主描述()
    {
        被动技能 self = GetComponent<被动技能>();
        int 额外增伤倍率 = 10 + self.等级 * 5;
        string key = I2.Loc.LocalizationManager.GetTranslation("技能_刨冰师描述", true, 0, true, false, null, (string)null, true);
        // An empty translation falls back to the built-in text. Level 2 gives 20% either way.
        if (string.IsNullOrEmpty(key))
        {
            self.主描述 = $"对冻结单位造成额外 {额外增伤倍率}% 伤害";
        }
        else
        {
            self.主描述 = string.Format(key, 额外增伤倍率);
        }
    }
}
