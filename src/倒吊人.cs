/*
 * Builds the 倒吊人 set descriptions, showing each tier's damage value as a percentage of dark
 * mastery: 25% at base, then 50%, 75% and 100% at three, four and five pieces.
 */
using UnityEngine;

public class 倒吊人 : 套装效果
{
    public override void 主描述刷新()
    {
        主描述 = "【" + I2.Loc.LocalizationManager.GetTranslation("套装_倒吊人套装") + "】"+I2.Loc.LocalizationManager.GetTranslation("套装_倒吊人描述")+"\n"
            +"" + I2.Loc.LocalizationManager.GetTranslation("通用描述_伤害值") + "：<color=#EFC9FA>" + I2.Loc.LocalizationManager.GetTranslation("角色面板_黑暗掌握") + "</color> * 25%";
    }
    public override void 三件效果()
    {
        三件描述 = "" + I2.Loc.LocalizationManager.GetTranslation("通用描述_伤害值") + "：<color=#EFC9FA>" + I2.Loc.LocalizationManager.GetTranslation("角色面板_黑暗掌握") + "</color> * 50%";
    }
    public override void 四件效果()
    {
        四件描述 = "" + I2.Loc.LocalizationManager.GetTranslation("通用描述_伤害值") + "：<color=#EFC9FA>" + I2.Loc.LocalizationManager.GetTranslation("角色面板_黑暗掌握") + "</color> * 75%";
    }
    public override void 五件效果()
    {
        五件描述 = "" + I2.Loc.LocalizationManager.GetTranslation("通用描述_伤害值") + "：<color=#EFC9FA>" + I2.Loc.LocalizationManager.GetTranslation("角色面板_黑暗掌握") + "</color> * 100%"; ;
    }

}
