/*
 * Fills the set's base and 3/4/5-piece descriptions from one localized template, inserting 10, 25,
 * 35 and 45; this class computes no gameplay effect.
 */
using I2.Loc;
using UnityEngine;

public class 龙王套装 : 套装效果
{
    private const string 龙王套描述键 = "套装_龙王套描述_受伤减免";

    public override void 主描述刷新()
    {
        主描述 = string.Format(LocalizationManager.GetTranslation(龙王套描述键), 10);
    }

    public override void 三件效果()
    {
        三件描述 = string.Format(LocalizationManager.GetTranslation(龙王套描述键), 25);
    }

    public override void 四件效果()
    {
        四件描述 = string.Format(LocalizationManager.GetTranslation(龙王套描述键), 35);
    }

    public override void 五件效果()
    {
        五件描述 = string.Format(LocalizationManager.GetTranslation(龙王套描述键), 45);
    }
}
