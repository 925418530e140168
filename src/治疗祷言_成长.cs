/*
 * Casts a healing prayer: after half a second it spawns the healing object under the bullet layer,
 * makes it follow the caster and writes the computed heal and a 7-second lifetime into its 治疗祷言
 * component, which then heals once per tick. The description shows the same 20 + 20 × level base
 * and the holy-mastery rate as a percentage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class 治疗祷言_成长 : SkillBase
{
    private const float 基础神圣掌握倍率 = 0.07f;

    void Start () {
		是治疗技能 = true;
	}

    private float 获取神圣掌握倍率()
    {
        // The extra value is derived from the 0.07 base rate; when it is 0, the description shows
        // 7.
        return 基础神圣掌握倍率 + 获取额外属性增伤值(基础神圣掌握倍率);
    }

    public override void 生成主描述(){
        int 回复值 = 20 + 等级 * 20;
        string 屬性名称 = "<color=#F6C24E>" + I2.Loc.LocalizationManager.GetTranslation("角色面板_神圣掌握") + "</color>";
        string 屬性加成 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_元素加成"), 屬性名称, Mathf.RoundToInt(获取神圣掌握倍率() * 100f).ToString());
        主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_治疗祷言描述"), 回复值) + "\n" + 屬性加成 + "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 7);
    }
    

    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.5f);
        GameObject 当前子弹 = 子弹对象池辅助.创建子弹(子弹, 层级.Instance.子弹层.transform.position, Quaternion.identity, 层级.Instance.子弹层);
        if (当前子弹 == null)
        {
            yield break;
        }
        当前子弹.GetComponent<子弹跟随>().目标 = 释放者.transform;
        float 神圣掌握倍率 = 获取神圣掌握倍率();
        // At level 1 with 100 holy mastery and a rate of 0.07: (40 + 7) × 1.7 = 79.9, which rounds
        // to 80; each later multiplier rounds again.
        int 基础治疗量 = Mathf.RoundToInt((20 + 等级 * 20 + (释放者.true_神圣掌握 * 神圣掌握倍率)) * 1.7f);
        int 修正后治疗量 = 基础治疗量;
        
        if (天赋管理器.Instance != null)
        {
            float 治疗加成 = 天赋管理器.Instance.获取天赋浮点加成(释放者, "node_41_priest_sanctuary");
            if(治疗加成 > 0)
            {
                修正后治疗量 = Mathf.RoundToInt(基础治疗量 * (1 + 治疗加成));
                Debug.Log($"[治疗专精天赋] 角色: {释放者.Cname}, 治疗专精加成: {治疗加成}, 原始治疗: {基础治疗量}, 最终治疗: {修正后治疗量}");
            }
        }

        // AllElements: 技能治疗量增加修正
        float 技能治疗修正 = TalentEffectHelper.获取技能治疗加成(释放者, "");
        if(技能治疗修正 > 0)
        {
            修正后治疗量 = Mathf.RoundToInt(修正后治疗量 * (1 + 技能治疗修正));
        }

        // 彩蛋羽毛：白毛修女
        if (幻化效果辅助.检测幻化效果(释放者, 幻化效果类型.白毛修女))
        {
            修正后治疗量 = Mathf.RoundToInt(修正后治疗量 * 幻化效果辅助.获取治疗倍率(释放者));
        }

        当前子弹.GetComponent<治疗祷言>().回复 = 修正后治疗量;
        释放者.治疗统计 += 修正后治疗量;
        当前子弹.GetComponent<治疗祷言>().持续时间 = 7;
    }
}
