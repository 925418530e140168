/*
 * Builds the localized description texts for a set effect. The main text joins three translated
 * lines. The second line is formatted with the count 1 and a highlighted key name, and the third
 * with a duration of 20. The three-, four- and five-piece texts each show the translated chance
 * label followed by a fixed 5%, 10% or 15%.
 */
using UnityEngine;

public class 门之钥 : 套装效果
{
    public override void 主描述刷新()
    {
        string part1 = I2.Loc.LocalizationManager.GetTranslation("套装_门之钥描述1", true, 0, true, false, null, null, true);
        // The translated name is wrapped in a rich-text color tag so it stands out in the
        // sentence.
        string keyName = "<color=#EFC9FA>" + I2.Loc.LocalizationManager.GetTranslation("套装_门之钥描述3", true, 0, true, false, null, null, true) + "</color>";
        string part2 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_门之钥描述2", true, 0, true, false, null, null, true), 1, keyName);
        string part3 = string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数", true, 0, true, false, null, null, true), 20);
        this.主描述 = part1 + "\n" + part2 + "\n" + part3;
    }
    public override void 三件效果()
    {
        string chance = I2.Loc.LocalizationManager.GetTranslation("通用描述_概率", true, 0, true, false, null, null, true);
        this.三件描述 = chance + "：5%";
    }
    public override void 四件效果()
    {
        string chance = I2.Loc.LocalizationManager.GetTranslation("通用描述_概率", true, 0, true, false, null, null, true);
        this.四件描述 = chance + "：10%";
    }
    public override void 五件效果()
    {
        string chance = I2.Loc.LocalizationManager.GetTranslation("通用描述_概率", true, 0, true, false, null, null, true);
        this.五件描述 = chance + "：15%";
    }
}
