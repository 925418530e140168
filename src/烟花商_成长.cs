/*
 * Formats 2 + the passive's level into its description, so level 3 shows 5.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Tilemaps;

public class 烟花商_成长 : 技能成长
{
	public override void 生成主描述()
	{
		int num = 2 + base.GetComponent<被动技能>().等级;
		base.GetComponent<被动技能>().主描述 = string.Format(LocalizationManager.GetTranslation("技能_烟花商描述", true, 0, true, false, null, null, true), num);
	}
}
