/*
 * Subclasses of 技能成长 that fill a skill component's 主描述 from a localized template whenever 生成主描述 is
 * called. Two of them insert a number that grows with the 被动技能 level; the others set fixed
 * translated text on SkillBase.
 */
using UnityEngine;
using I2.Loc;

// 污染技能成长 - 描述动态更新
public class 污染_成长 : 技能成长
    {
    public override void 生成主描述()
        {
        // 数值随技能等级增加
        int 范围增加 = 4 + GetComponent<被动技能>().等级 * 3;
        
        // Level 2 gives 4 + 2 * 3 = 10, passed as the format argument.
        GetComponent<被动技能>().主描述 =string.Format(
            LocalizationManager.GetTranslation("技能_污染描述"),
            范围增加);
        }
    }
    
    // 癫狂技能成长
    public class 癫狂_技能成长 : 技能成长
        {
        public override void 生成主描述()
            {
            // 概率加成随技能等级增加
            int 概率加成=10+GetComponent<被动技能>().等级*3;

            // Level 2 gives 10 + 2 * 3 = 16, passed as the format argument.
            GetComponent<被动技能>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_癫狂描述"),
                概率加成);
            }
        }
    
    // 审判技能成长
    public class 审判_成长 : 技能成长
        {
        public override void 生成主描述()
            {
            GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_审判描述");
            }
        }
    
    // 引爆技能成长
    public class 引爆_成长 : 技能成长
        {
        public override void 生成主描述()
            {
            GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_引爆描述");
            }
        }
    
    // 锤击技能成长
    public class 锤击_成长 : 技能成长
        {
        public override void 生成主描述()
            {
            GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_敲击描述");
            }
        }
