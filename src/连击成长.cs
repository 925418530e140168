/*
 * Builds the 连击 description from 5 + 2 × level, capped at 100, and appends a second line with any
 * excess. Level 50 gives 105, shown as 100 plus a line with 5.
 */
using UnityEngine;

public class 连击成长 : 技能成长
{
    public override void 生成主描述()
    {
        int 当前等级效果 = 5 + 被动.等级 * 2;
        int 限制等级效果 = Mathf.Min(当前等级效果, 100);
        
        string 主描述文本 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_连击描述"), 限制等级效果);
        
        // 超过上限时添加高等级转化说明
        if (当前等级效果 > 100)
        {
            int 概率转化 = 当前等级效果 - 100;
            主描述文本 += "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_高等级_概率转额外连击"), 概率转化);
        }
        
        GetComponent<被动技能>().主描述 = 主描述文本;
    }
}
