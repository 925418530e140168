/*
 * Builds the passive's description: a chance of 3 per level, bonus damage for chance past 100, a
 * 0.1-second interval line and a physical-plus-lightning damage formula.
 */
using DG.Tweening;
using UnityEngine;
public class 忍法雷袭:被动技能
{
	public GameObject 雷击;

    public override void 生成主描述()
    {
        int 完整计算 = 3*等级;
		string 前缀描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_忍法雷袭描述"), 完整计算);
		string 概率转伤害 = "";
        if (完整计算 > 100)
        {
            // Chance over 100 converts to bonus damage at double rate: level 40 gives 120, hence
            // 40.
            int 额外伤害比例 = (完整计算 - 100)*2;
            概率转伤害 = "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_高等级_概率转伤害"), 额外伤害比例);
        }
        string 每秒0_1s释放一次忍法 = "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("词条_秒数条件"), 0.1f);
        string 伤害值 = I2.Loc.LocalizationManager.GetTranslation("通用描述_伤害值");
        string 物理攻击 = I2.Loc.LocalizationManager.GetTranslation("角色面板_物理攻击");
		string 雷电掌握 = I2.Loc.LocalizationManager.GetTranslation("角色面板_雷电掌握");
		string 伤害公式 = "\n" + 伤害值 + ":" + 物理攻击 + "+<color=#F6C24E>" + 雷电掌握 + "</color>";
        主描述 = 前缀描述 + 概率转伤害 + 每秒0_1s释放一次忍法 + 伤害公式;
    }
}
