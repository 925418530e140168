/*
 * Sets the owning skill's description to one localized string with no level values.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Tilemaps;

public class 信仰之矢_成长 : 技能成长
{
	public override void 生成主描述()
	{
		base.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("信仰之矢_主描述", true, 0, true, false, null, null, true);
	}
}
