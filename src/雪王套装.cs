/*
 * Fills the set's localized descriptions by formatting translated templates with fixed numbers.
 * The main text gets 10, and one shared template serves the three-, four- and five-piece texts
 * with 15, 20 and 25.
 */
using UnityEngine;

public class 雪王套装 : 套装效果
{
    public override void 主描述刷新()
    {
        string text = string.Format(I2.Loc.LocalizationManager.GetTranslation("装备_雪王描述1", true, 0, true, false, null, null, true), 10);
        this.主描述 = text;
    }

    public override void 三件效果()
    {
        string text = string.Format(I2.Loc.LocalizationManager.GetTranslation("装备_雪王描述2", true, 0, true, false, null, null, true), 15);
        this.三件描述 = text;
    }

    public override void 四件效果()
    {
        string text = string.Format(I2.Loc.LocalizationManager.GetTranslation("装备_雪王描述2", true, 0, true, false, null, null, true), 20);
        this.四件描述 = text;
    }

    public override void 五件效果()
    {
        string text = string.Format(I2.Loc.LocalizationManager.GetTranslation("装备_雪王描述2", true, 0, true, false, null, null, true), 25);
        this.五件描述 = text;
    }
}
