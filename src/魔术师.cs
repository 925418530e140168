/*
 * Fills the set's localized descriptions. The main text joins four translated parts as
 * "part1，part2", a newline, then "part3，part4", with parts two to four each formatted with 1. The
 * three-, four- and five-piece texts reuse one upgrade template formatted with 3, 4 and 5.
 */
using UnityEngine;

public class 魔术师 : 套装效果
{
    public override void 主描述刷新()
    {
        string part1 = I2.Loc.LocalizationManager.GetTranslation("套装_魔术师描述1", true, 0, true, false, null, null, true);
        string part2 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_魔术师描述2", true, 0, true, false, null, null, true), 1);
        string part3 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_魔术师描述3", true, 0, true, false, null, null, true), 1);
        string part4 = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_魔术师描述4", true, 0, true, false, null, null, true), 1);
        this.主描述 = part1 + "，" + part2 + "\n" + part3 + "，" + part4;
    }

    public override void 三件效果()
    {
        string desc = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_魔术师升级_一", true, 0, true, false, null, null, true), 3);
        this.三件描述 = desc;
    }

    public override void 四件效果()
    {
        string desc = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_魔术师升级_一", true, 0, true, false, null, null, true), 4);
        this.四件描述 = desc;
    }

    public override void 五件效果()
    {
        string desc = string.Format(I2.Loc.LocalizationManager.GetTranslation("套装_魔术师升级_一", true, 0, true, false, null, null, true), 5);
        this.五件描述 = desc;
    }
}
