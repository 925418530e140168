/*
 * Formats 35 + 5 × level into the description, e.g. 50 at level 3, and appends a fixed 5-second
 * duration line.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Tilemaps;

public class 肾上腺素升级 : 技能成长
{
	public override void 生成主描述()
	{
		int num = 35 + 技能.等级 * 5;
		base.GetComponent<SkillBase>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_肾上腺素描述", true, 0, true, false, null, null, true), num) + "\n" + string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数", true, 0, true, false, null, null, true), 5);
	}
}
