/*
 * Each class overrides 生成主描述 to write a localized description into the 主描述 of a sibling component
 * on the same object. The passive classes (奥术亲和升级, 魔法学徒升级, 魔剑士升级) format a number derived from
 * 被动.等级 into their translated template. Most skill classes copy a fixed translated text, and
 * 奥术球_成长 formats in its current 子弹数量.
 */
using I2.Loc;
using UnityEngine;

public class 奥术亲和升级 : 技能成长
{
	public override void 生成主描述()
	{
		// Bonus grows 3 per level from 15. For example, level 30 gives 105, which is shown as 100,
		// and the 5 over the cap becomes 10 on a second line.
		int 每级增幅 = 15 + 被动.等级 * 3;
		int 增益上限 = 100;
		int 当前增益 = Mathf.Min(每级增幅, 增益上限);
		string desc = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_奥术亲和描述"), 当前增益);
		// At or below the cap, only the single formatted line is written.
		if (每级增幅 > 增益上限)
		{
			int 换算后额外 = (每级增幅 - 增益上限) * 2;
			desc = desc + "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_高等级_概率转爆伤"), 换算后额外);
		}
		GetComponent<被动技能>().主描述 = desc;
	}
}

public class 魔法学徒升级 : 技能成长
{
	public override void 生成主描述()
	{
		被动技能 component = GetComponent<被动技能>();
		int val = 15 + 被动.等级 * 3;
		component.主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_魔法学徒描述"), val);
	}
}

public class 魔剑士升级 : 技能成长
{
	public override void 生成主描述()
	{
		被动技能 component = GetComponent<被动技能>();
		// Five per level with no base or cap, so level 0 shows 0.
		int val = 被动.等级 * 5;
		component.主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_魔剑士描述"), val);
	}
}

public class 杖击_成长 : 技能成长
{
	public override void 生成主描述()
	{
		GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_杖击描述");
	}
}

public class 奥术飞弹_成长 : 技能成长
{
	public override void 生成主描述()
	{
		GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_奥术飞弹描述");
	}
}

public class 火球_成长 : 技能成长
{
	public override void 生成主描述()
	{
		GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_火球术描述");
	}
}

public class 电弧_成长 : 技能成长
{
	public override void 生成主描述()
	{
		GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_电弧鞭笞描述");
	}
}

public class 大魔法剑_成长 : 技能成长
{
	public override void 生成主描述()
	{
		GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_大魔法剑描述");
	}
}

public class 奥术球_成长 : 技能成长
{
	public override void 生成主描述()
	{
		// The bullet count is read when the description is built, so it reflects whatever 子弹数量
		// holds at that moment.
		GetComponent<SkillBase>().主描述 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_奥术球环绕描述"), GetComponent<SkillBase>().子弹数量);
	}
}
