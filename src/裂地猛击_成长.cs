/*
 * Sets the owning skill's main description to its localized description text.
 */
using I2.Loc;
using UnityEngine;

public class 裂地猛击_成长: 技能成长
{
	public override void 生成主描述()
	{
		this.GetComponent<SkillBase>().主描述 = LocalizationManager.GetTranslation("技能_裂地猛击描述", true, 0, true, false, null, null, true);
	}
}
