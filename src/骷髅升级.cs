/*
 * Holds a skeleton summon's attack range and builds the owning skill's description from localized
 * terms. Two helpers return an empty string instead of failing when a term is missing or
 * formatting throws.
 */
using UnityEngine;
using I2.Loc;

// 骷髅升级类
public class 骷髅升级 : 技能成长
{
	/// <summary>
	/// Returns empty for an empty key, a key with no term data, an empty translation or any
	/// exception.
	/// </summary>
	private static string 本地化安全(string key)
	{
		if (string.IsNullOrEmpty(key)) return string.Empty;
		try
		{
			if (LocalizationManager.GetTermData(key) == null) return string.Empty;
			string v = LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
			return string.IsNullOrEmpty(v) ? string.Empty : v;
		}
		catch
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// If formatting throws, the unformatted text is returned instead of nothing.
	/// </summary>
	private static string 本地化格式安全(string key, params object[] args)
	{
		string s = 本地化安全(key);
		if (string.IsNullOrEmpty(s)) return string.Empty;
		try { return string.Format(s, args); }
		catch { return s; }
	}
	/// <summary>
	/// 骷髅傀儡 adds this range to each summoned skeleton's damage and shows it in its own description.
	/// </summary>
	public int 最低攻击;
	public int 最大攻击;
	public int 生命值;

	public override void 生成主描述()
	{
		int 技能个数 = GetComponent<SkillBase>().子弹数量;
		string 技能名 = 本地化安全("技能_骷髅傀儡");
		string 开头信息 = 本地化格式安全("技能_通用召唤", 技能个数, 技能名);
		string 伤害值文本 = 本地化安全("通用描述_伤害值");
		string 生命值文本 = 本地化安全("通用_生命值");
		string 黑暗掌握文本 = 本地化安全("角色面板_黑暗掌握");
		string 宠物掌握文本 = 本地化安全("角色面板_宠物掌握");
		string 物理攻击文本 = 本地化安全("角色面板_物理攻击");
		string 技能描述 = "\n<color=#00FF00>" + 生命值文本 + ": " + 黑暗掌握文本 + " x10</color>";
		技能描述 += "\n<color=#00FF00>" + 本地化格式安全("技能_召唤成长_基础范围升级提高", 物理攻击文本, 最低攻击, 最大攻击) + "</color>";
		技能描述 += "\n" + 伤害值文本 + ":<color=#EFC9FA>" + 黑暗掌握文本 + "</color>" + " + " + "<color=#ADF354>" + 宠物掌握文本 + "</color>";
		GetComponent<SkillBase>().主描述 = 开头信息 + 技能描述;
	}
}
