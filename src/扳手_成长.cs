/*
 * Computes 5 + 3 × level, e.g. 20 at level 5. It stores the value as 升级倍率 on the 技能成长 component
 * and formats it into the description.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Tilemaps;

public class 扳手_成长 : 技能成长
{
	public override void 生成主描述()
	{
		int num = 5 + base.GetComponent<SkillBase>().等级 * 3;
		if (base.GetComponent<技能成长>() != null)
		{
			base.GetComponent<技能成长>().升级倍率 = (float)num;
		}
		base.GetComponent<SkillBase>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_敲击描述", true, 0, true, false, null, null, true), num);
	}
}
