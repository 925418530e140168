/*
 * Fills the 技能_环绕剑描述 template with this component's own 子弹数量, not the SkillBase's, and stores the
 * result.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

//环绕剑_成长
public class 环绕剑_成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 环绕剑数量 = 子弹数量;
        string format = LocalizationManager.GetTranslation("技能_环绕剑描述");
        base.GetComponent<SkillBase>().主描述 = string.Format(format, 环绕剑数量);
    }
}
