/*
 * Sets the owning skill's description to one localized string with no level values.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Tilemaps;

public class 硫酸瓶_成长 : 技能成长
{
	public override void 生成主描述()
	{
		base.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_硫酸瓶描述", true, 0, true, false, null, null, true);
	}
}
