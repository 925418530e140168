/*
 * Builds the description from localized main text and appends the localized growth line on a new
 * line when that line is not empty.
 */
using I2.Loc;
using UnityEngine;

public class 冰墙屏障_技能 : SkillBase
{
    private string 获取冰墙成长描述()
    {
        return 严格本地化("技能_冰墙屏障成长描述", string.Empty);
    }

    public override void 生成主描述()
    {
        主描述 = 严格本地化("技能_冰墙屏障描述", string.Empty);

        string 成长描述 = 获取冰墙成长描述();
        if (!string.IsNullOrEmpty(成长描述))
        {
            主描述 += "\n" + 成长描述;
        }
    }
}
