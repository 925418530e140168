/*
 * Fills a tooltip for one talent node with a colored title, a localized description, a points
 * counter and the next upgrade cost. 刷新显示 is the entry point. It picks a branch by talent type and
 * resolves the title through cascades of I2 Localization lookups. It builds the description from a
 * text or key template in 天赋描述, or from the talent's stored bonus values when that field is blank.
 * Templates go through three steps: raw Chinese words become {词_…} tokens, tokens are resolved
 * repeatedly against the current language, and FormatValueForTemplate fills placeholders with
 * values scaled by the point count. Update polls the shown talent every 0.1 s of unscaled time and
 * redraws it when its points change; OnDisable clears that tracking, and the static tables and
 * caches are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using I2.Loc;
using UnityEngine;
using TMPro;
/// <summary>
/// MonoBehaviour on the tooltip object whose four TextMeshProUGUI fields are assigned in the scene;
/// 刷新显示 draws nothing unless 标题 and 描述 are set.
/// </summary>
public class 天赋提示框 : MonoBehaviour
{
	public TextMeshProUGUI 标题;

	public TextMeshProUGUI 描述;

	public TextMeshProUGUI 已点文本;

	public TextMeshProUGUI 消耗文本;

	/// <summary>
	/// Lazily filled cache of compound-description clauses keyed by description key. It is static,
	/// so the resource is parsed once for all tooltips, and it stays an empty dictionary when the
	/// resource is absent.
	/// </summary>
	private static Dictionary<string, string[]> compoundMap;

	/// <summary>
	/// 天赋名称 of the talent last drawn; null or empty means Update has nothing to poll.
	/// </summary>
	private string _当前展示天赋Id;

	/// <summary>
	/// 当前点数 at the time of the last draw; Update redraws when the live value differs.
	/// </summary>
	private int _当前展示天赋点数;

	/// <summary>
	/// Unscaled time before which Update skips its poll, limiting lookups to one per 0.1 s.
	/// </summary>
	private float _下次自动刷新时间;

	/// <summary>
	/// Keys of the form 'nodeId|stage' already reported by LogMissingTalentNameOnce. The set is
	/// shared by all instances and never cleared, so each missing title is logged once per stage.
	/// </summary>
	private static readonly HashSet<string> 已记录缺失标题 = new HashSet<string>();

	/// <summary>
	/// Same once-only bookkeeping for LogMissingTalentDescOnce.
	/// </summary>
	private static readonly HashSet<string> 已记录缺失描述 = new HashSet<string>();

	/// <summary>
	/// Last-resort texts for tokens that have no translation. Each array is indexed by
	/// GetCurrentLanguageFallbackIndex: 0 simplified Chinese, 1 English, 2 Japanese, 3 Korean, 4
	/// traditional Chinese.
	/// </summary>
	private static readonly Dictionary<string, string[]> TokenFallbacks = new Dictionary<string, string[]>
	{
		{ "词条_溢出", new string[5] { "溢出", "Overflow", "オーバーヒール", "초과", "溢出" } },
		{ "词_护盾", new string[5] { "护盾", "Shield", "シールド", "보호막", "護盾" } }
	};

	/// <summary>
	/// Maps an effect word to the localization key that TranslateEffectWord looks up. The word is
	/// either the text after '·' in a skill title or the word chosen from 技能类型.
	/// </summary>
	private static readonly Dictionary<string, string> EffectNameToKeyMap = new Dictionary<string, string>
	{
		{ "伤害", "词_伤害" },
		{ "持续", "词_持续" },
		{ "数量", "通用描述_数量" },
		{ "消耗", "词_消耗" },
		{ "节能", "词_节能" },
		{ "穿透", "技能_穿透" },
		{ "冷却", "技能_冷却" },
		{ "击退", "技能_击退" },
		{ "减速", "BUFF_减速" },
		{ "吸血", "词_吸血" },
		{ "回蓝", "词_回蓝" },
		{ "削甲", "词_削甲" },
		{ "治疗", "词_治疗" },
		{ "护盾", "装备_护盾" },
		{ "移速", "词_移速" },
		{ "暴击率", "角色面板_暴击率" },
		{ "暴击伤害", "角色面板_暴击伤害" },
		{ "范围", "词_范围" },
		{ "概率", "通用描述_概率" }
	};

	/// <summary>
	/// Maps talent and skill display names, including traditional-character variants, to
	/// localization keys. It is consulted when a title key has no translation of its own, by
	/// TryTranslateLabelKey, and for unresolved {技能_…} tokens.
	/// </summary>
	private static readonly Dictionary<string, string> ChineseNameToKeyMap = new Dictionary<string, string>
	{
		{ "太极拳", "天赋_node_36_monk_fist_wind" },
		{ "太極拳", "天赋_node_36_monk_fist_wind" },
		{ "气宗", "职业_气宗" },
		{ "氣宗", "职业_气宗" },
		{ "禅定", "天赋_node_38_monk_meditation" },
		{ "震地", "天赋_node_40_monk_stomp" },
		{ "铁掌", "天赋_node_41_monk_iron_palm" },
		{ "鐵掌", "天赋_node_41_monk_iron_palm" },
		{ "身体修练", "天赋_node_42_monk_body_train" },
		{ "身體修煉", "天赋_node_42_monk_body_train" },
		{ "心眼", "天赋_node_43_monk_mind_eye" },
		{ "旋风斧", "技能_旋风斧" },
		{ "战吼", "技能_战吼" },
		{ "击退", "技能_击退" },
		{ "反击", "技能_反击" },
		{ "气盾", "天赋_node_36_qi_shield" },
		{ "脉冲", "天赋_node_41_necro_death_pulse" },
		{ "拳风", "天赋_node_36_monk_fist_wind" },
		{ "爆瓶", "天赋_node_36_alch_bottle_blast" },
		{ "腐蛀", "天赋_node_37_alch_acid" },
		{ "药剂强化", "天赋_node_38_alch_potion_boost" },
		{ "藥劑強化", "天赋_node_38_alch_potion_boost" },
		{ "燃烧剂", "天赋_node_39_alch_burn_agent" },
		{ "爆裂箭", "天赋_node_39_arch_explosive_arrow" },
		{ "爆裂筐", "天赋_node_39_arch_explosive_arrow" },
		{ "绞杀追踪", "天赋_node_38_assn_shuriken_track" },
		{ "血刃连击", "天赋_node_39_assn_shuriken_rapid" },
		{ "手里剑追踪", "天赋_node_38_assn_shuriken_track" },
		{ "手里剑连发", "天赋_node_39_assn_shuriken_rapid" },
		{ "暗影箭", "天赋_node_35_sh_shadow_arrow" },
		{ "影链", "天赋_node_39_sh_shadow_chain" },
		{ "影鏈", "天赋_node_39_sh_shadow_chain" },
		{ "震荡", "天赋_node_39_qi_shockwave" },
		{ "震盪", "天赋_node_39_qi_shockwave" },
		{ "气旋", "天赋_node_40_qi_vortex" },
		{ "氣旋", "天赋_node_40_qi_vortex" },
		{ "剑阵", "天赋_node_43_swd_array" },
		{ "劍陣", "天赋_node_43_swd_array" },
		{ "庇护", "天赋_node_41_priest_sanctuary" },
		{ "庇護", "天赋_node_41_priest_sanctuary" },
		{ "战神", "技能_战神降临" },
		{ "戰神", "技能_戰神降臨" }
	};

	/// <summary>
	/// Keyed by the attribute suffix of a node id (see ExtractAttrSuffixFromNodeId); element 0 is
	/// the I2 key that TryGetCommonAttrName translates.
	/// </summary>
	private static readonly Dictionary<string, string[]> CommonAttrLocMap = new Dictionary<string, string[]>
	{
		{ "armor_pen", new string[2] { "穿甲", "Armor Pen." } },
		{ "block", new string[2] { "格挡", "Block" } },
		{ "skill_cap", new string[2] { "天赋_学识", "Skill Level Cap" } },
		{ "hp_core", new string[2] { "通用_生命值", "HP" } },
		{ "def_core", new string[2] { "角色面板_防御", "Defense" } },
		{ "phys_core", new string[2] { "角色面板_物理攻击", "Physical Attack" } },
		{ "mag_core", new string[2] { "角色面板_魔法攻击", "Magic Attack" } },
		{ "crit_chance", new string[2] { "角色面板_暴击率", "Critical Rate" } },
		{ "crit_dmg", new string[2] { "角色面板_暴击伤害", "Critical Damage" } },
		{ "move", new string[2] { "角色面板_移动速度", "Movement Speed" } },
		{ "dodge", new string[2] { "角色面板_闪避率", "Dodge Rate" } },
		{ "hp_regen", new string[2] { "通用描述_生命回复", "HP Regen" } },
		{ "mp_regen", new string[2] { "通用描述_魔法回复", "MP Regen" } },
		{ "fire_mastery", new string[2] { "角色面板_火焰掌握", "Fire Mastery" } },
		{ "ice_mastery", new string[2] { "角色面板_冰霜掌握", "Ice Mastery" } },
		{ "light_mastery", new string[2] { "角色面板_雷电掌握", "Lightning Mastery" } },
		{ "holy_mastery", new string[2] { "角色面板_神圣掌握", "Holy Mastery" } },
		{ "dark_mastery", new string[2] { "角色面板_黑暗掌握", "Dark Mastery" } },
		{ "poison_mastery", new string[2] { "角色面板_毒掌握", "Poison Mastery" } },
		{ "pet_mastery", new string[2] { "角色面板_宠物掌握", "Pet Mastery" } },
		{ "lifesteal", new string[2] { "角色面板_吸血", "Lifesteal" } },
		{ "thorns", new string[2] { "角色面板_反弹伤害", "Thorns" } },
		{ "cdr", new string[2] { "角色面板_冷却缩减", "Cooldown Reduction" } },
		{ "atk_speed", new string[2] { "攻击速度", "Attack Speed" } }
	};

	/// <summary>
	/// Its keys decide IsCommonAttrNode: a node whose id suffix appears here is drawn as an
	/// attribute bonus whatever its declared type.
	/// </summary>
	private static readonly Dictionary<string, string> CommonAttrNameMap = new Dictionary<string, string>
	{
		{ "armor_pen", "Armor Penetration" },
		{ "block", "Block" },
		{ "skill_cap", "Skill Level Cap" },
		{ "hp_core", "HP" },
		{ "def_core", "Defense" },
		{ "phys_core", "Physical Attack" },
		{ "mag_core", "Magic Attack" },
		{ "crit_chance", "Critical Rate" },
		{ "crit_dmg", "Critical Damage" },
		{ "move", "Movement Speed" },
		{ "dodge", "Dodge Rate" },
		{ "hp_regen", "HP Regen" },
		{ "mp_regen", "MP Regen" },
		{ "fire_mastery", "Fire Mastery" },
		{ "ice_mastery", "Ice Mastery" },
		{ "light_mastery", "Lightning Mastery" },
		{ "holy_mastery", "Holy Mastery" },
		{ "dark_mastery", "Dark Mastery" },
		{ "poison_mastery", "Poison Mastery" },
		{ "pet_mastery", "Pet Mastery" },
		{ "lifesteal", "Lifesteal" },
		{ "thorns", "Thorns" },
		{ "cdr", "Cooldown Reduction" },
		{ "atk_speed", "Attack Speed" }
	};

	/// <summary>
	/// Pairs of raw Chinese word and token name used by TokenizeRawChinese, which turns each word
	/// into {词_name}. Longer words come before the shorter words they contain, so 暴击伤害 is captured
	/// whole before 伤害 could match inside it. Several words share one token, such as 吸收量 and 吸收,
	/// which both become 护盾.
	/// </summary>
	private static readonly string[][] _wordTokenMap = new string[46][]
	{
		new string[2] { "暴击伤害", "暴击伤害" },
		new string[2] { "击退距离", "击退" },
		new string[2] { "移动速度", "移速" },
		new string[2] { "治疗量", "治疗" },
		new string[2] { "吸收量", "护盾" },
		new string[2] { "物理伤害", "物理伤害" },
		new string[2] { "魔法伤害", "魔法伤害" },
		new string[2] { "物理攻击", "物理攻击" },
		new string[2] { "魔法攻击", "魔法攻击" },
		new string[2] { "火焰伤害", "火焰伤害" },
		new string[2] { "冰霜伤害", "冰霜伤害" },
		new string[2] { "雷电伤害", "雷电伤害" },
		new string[2] { "神圣伤害", "神圣伤害" },
		new string[2] { "黑暗伤害", "黑暗伤害" },
		new string[2] { "毒素伤害", "毒素伤害" },
		new string[2] { "暴击率", "暴击率" },
		new string[2] { "移速", "移速" },
		new string[2] { "冷却", "冷却" },
		new string[2] { "穿透", "穿透" },
		new string[2] { "护盾", "护盾" },
		new string[2] { "概率", "概率" },
		new string[2] { "范围", "范围" },
		new string[2] { "持续", "持续" },
		new string[2] { "回复", "回复" },
		new string[2] { "伤害", "伤害" },
		new string[2] { "生命", "生命" },
		new string[2] { "减少", "减少" },
		new string[2] { "增加", "增加" },
		new string[2] { "治疗", "治疗" },
		new string[2] { "吸收", "护盾" },
		new string[2] { "吸血", "吸血" },
		new string[2] { "削甲", "削甲" },
		new string[2] { "减速", "减速" },
		new string[2] { "反弹", "反弹" },
		new string[2] { "反伤", "反弹" },
		new string[2] { "击退", "击退" },
		new string[2] { "物理", "物理" },
		new string[2] { "魔法", "魔法" },
		new string[2] { "火焰", "火焰" },
		new string[2] { "冰霜", "冰霜" },
		new string[2] { "雷电", "雷电" },
		new string[2] { "神圣", "神圣" },
		new string[2] { "黑暗", "黑暗" },
		new string[2] { "毒素", "毒素" },
		new string[2] { "防御", "防御" },
		new string[2] { "攻击", "攻击" }
	};

	private void OnDisable()
	{
		// Forget the tracked talent so Update stays idle until 刷新显示 is called again after the
		// object is re-enabled.
		_当前展示天赋Id = null;
		_当前展示天赋点数 = 0;
		_下次自动刷新时间 = 0f;
	}

	private void Update()
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (string.IsNullOrEmpty(_当前展示天赋Id))
		{
			return;
		}
		// Time.unscaledTime keeps the poll running while the game is paused with timeScale 0.
		if (Time.unscaledTime < _下次自动刷新时间)
		{
			return;
		}
		_下次自动刷新时间 = Time.unscaledTime + 0.1f;
		character character = 获取当前角色();
		if (character == null)
		{
			return;
		}
		// Look up the live talent for the current character and redraw only when its point count
		// changed, so the text isn't rebuilt on every poll.
		天赋 天赋 = 查找天赋(character, _当前展示天赋Id);
		if (天赋 != null && 天赋.当前点数 != _当前展示天赋点数)
		{
			刷新显示(天赋);
		}
	}

	/// <summary>
	/// Renders one talent into the four text fields and records it for Update polling. Does nothing
	/// when the talent, 标题 or 描述 is null.
	/// </summary>
	public void 刷新显示(天赋 对应天赋)
	{
		if (对应天赋 == null || 标题 == null || 描述 == null)
		{
			return;
		}
		// Values are scaled by at least one point, so an unlearned talent previews its first rank;
		// 0 points gives 1, 3 points gives 3.
		int num = Mathf.Max(1, 对应天赋.当前点数);
		_当前展示天赋Id = 对应天赋.天赋名称;
		_当前展示天赋点数 = 对应天赋.当前点数;
		// Nodes whose id ends in a known common-attribute suffix are forced into the attribute
		// branch regardless of 类型.
		天赋.天赋类型 天赋类型 = (IsCommonAttrNode(对应天赋) ? 天赋.天赋类型.属性加成 : 对应天赋.类型);
		switch (天赋类型)
		{
		case 天赋.天赋类型.技能加成:
		{
			// Rank letter and title color both come from 要求天赋点数; for example 3 gives 'B' in color
			// A0E2FF.
			string text = 获取等级字母(对应天赋.要求天赋点数);
			string text2 = 获取等级颜色Hex(对应天赋.要求天赋点数);
			string text3 = BuildSkillEffectTitle(对应天赋);
			if (string.IsNullOrWhiteSpace(text3))
			{
				LogMissingTalentNameOnce(对应天赋, "技能加成", "skillEffectTitle为空");
			}
			string text4 = text3 + " " + text;
			标题.text = "<color=#" + text2 + ">" + text4 + "</color>";
			// Bounce research derives its second value instead of reading stored fields. Points
			// are clamped to 1..3, the factor is 0.2 plus 0.15 per extra point, and {1} gets 100
			// minus that factor as a whole percent, capped to 0..95. For example 2 points gives
			// 0.35 and so 65, and 3 points gives 0.5 and so 50. {0} is always '1'.
			if (!string.IsNullOrEmpty(对应天赋.天赋名称) && 对应天赋.天赋名称.Contains("node_34_common_bounce_research"))
			{
				int num2 = Mathf.Clamp(对应天赋.当前点数, 1, 3);
				float num3 = Mathf.Clamp(0.2f + (float)(num2 - 1) * 0.15f, 0.05f, 1f);
				int val = Mathf.Clamp(100 - Mathf.RoundToInt(num3 * 100f), 0, 95);
				string text5 = ResolveTalentDescKey(对应天赋);
				string text6 = GetI2OrEnglishOrKey(text5);
				text6 = ResolveWordTokens(text6);
				// string.Format throws on stray braces in a translated template; the catch falls
				// back to literal replacement of only {0} and {1}.
				try
				{
					描述.text = string.Format(text6, "1", val.ToString());
				}
				catch
				{
					描述.text = text6.Replace("{0}", "1").Replace("{1}", val.ToString());
				}
				// CleanChineseForCJK only rewrites Han runs when the language is Korean.
				if (IsCJKLanguage() && HasRawChineseChars(描述.text))
				{
					描述.text = CleanChineseForCJK(描述.text);
				}
			}
			else
			{
				描述.text = GetRequiredLocalizedTalentDesc(对应天赋, num);
			}
			break;
		}
		case 天赋.天赋类型.属性加成:
		{
			// Meditation nodes take their title from the 技能_冥想 term instead of the attribute name.
			bool flag = 对应天赋.天赋名称 != null && 对应天赋.天赋名称.Contains("_meditation");
			string text7 = ResolveBestAttributeDisplayName(对应天赋);
			string text8 = 获取等级字母(对应天赋.要求天赋点数);
			string text9 = 获取等级颜色Hex(对应天赋.要求天赋点数);
			string arg = (flag ? GetI2OrEnglishOrKey("技能_冥想") : text7);
			if (string.IsNullOrWhiteSpace(arg))
			{
				LogMissingTalentNameOnce(对应天赋, "属性加成", "标题名为空");
			}
			string text10 = arg + " " + text8;
			标题.text = "<color=#" + text9 + ">" + text10 + "</color>";
			if (对应天赋.额外加成属性 != 天赋.天赋加成属性.无)
			{
				描述.text = GetRequiredLocalizedTalentDesc(对应天赋, num);
			}
			else if (是学识天赋(对应天赋))
			{
				// 学识 nodes get an extra gold line showing the character's current skill level cap,
				// computed live by 计算技能等级上限即时值.
				string text11 = GetRequiredLocalizedTalentDesc(对应天赋, num);
				天赋UI 天赋UI = ((天赋管理器.Instance != null) ? 天赋管理器.Instance.天赋UI : null);
				character character = ((天赋UI != null) ? 天赋UI.当前角色 : null);
				if (character != null)
				{
					// Rebirth bonus is 100 per rebirth, counting at most two; 转生次数 3 gives 200.
					int num4 = Mathf.Clamp(character.转生次数, 0, 2) * 100;
					int num5 = 计算技能等级上限即时值(character);
					string text12 = LocalizationManager.GetTranslation("冒险_等级上限");
					// A missing translation falls back to the English entry of the same term; if
					// that also misses, the extra line is skipped.
					if (string.IsNullOrEmpty(text12) || text12 == "冒险_等级上限")
					{
						text12 = LocalizationManager.GetTranslation("冒险_等级上限", false, 0, true, false, null, "English");
					}
					if (!string.IsNullOrEmpty(text12) && text12 != "冒险_等级上限")
					{
						string text13 = text12 + ": " + num5;
						if (num4 > 0)
						{
							string text14 = LocalizationManager.GetTranslation("转生");
							// Without a translation, the raw term itself is shown as the suffix.
							if (string.IsNullOrEmpty(text14) || text14 == "转生")
							{
								text14 = "转生";
							}
							text13 = text13 + " <color=#ADF354>(+" + num4 + text14 + ")</color>";
						}
						text11 = text11 + "\n<size=80%><color=#FFD700>" + text13 + "</color></size>";
					}
				}
				描述.text = text11;
			}
			else if (对应天赋.加成属性 == 天赋.天赋加成属性.无)
			{
				描述.text = GetRequiredLocalizedTalentDesc(对应天赋, num);
			}
			else
			{
				描述.text = GetRequiredLocalizedTalentDesc(对应天赋, num);
			}
			break;
		}
		case 天赋.天赋类型.其他:
		{
			// ResolveTalentNameKey can return either a key or already-translated text. A value
			// with no underscore is used as text, and anything else is strictly translated.
			string text15 = ResolveTalentNameKey(对应天赋);
			string text17;
			// A '__ENG__' prefix marks literal text: its 7 characters are stripped and the rest is
			// shown untranslated.
			if (!string.IsNullOrEmpty(text15) && text15.StartsWith("__ENG__"))
			{
				text17 = text15.Substring(7);
			}
			else
			{
				string text16 = ((!string.IsNullOrEmpty(text15) && !text15.Contains("_")) ? text15 : TryTranslateTermStrict(text15));
				// Second try with the node-id key 天赋_<id> before logging the title as missing.
				if (string.IsNullOrEmpty(text16) && !string.IsNullOrEmpty(对应天赋.天赋名称))
				{
					text16 = TryTranslateTermStrict("天赋_" + 对应天赋.天赋名称);
				}
				if (string.IsNullOrEmpty(text16))
				{
					Debug.LogError("[天赋提示框] 标题本地化缺失: nodeId=" + 对应天赋.天赋名称 + ", titleLocKey=" + 对应天赋.标题本地化Key + ", resolved=" + text15);
				}
				text17 = text16;
			}
			// In a non-CJK language, a title that still holds Han characters is replaced by the
			// common-attribute name. Failing that it becomes SanitizeChineseText of the id, which
			// is empty unless a Han-free translation exists.
			if (!IsCJKLanguage() && HasRawChineseChars(text17))
			{
				text17 = TryGetCommonAttrName(对应天赋) ?? SanitizeChineseText(对应天赋.天赋名称);
			}
			string text18 = 获取等级字母(对应天赋.要求天赋点数);
			string text19 = 获取等级颜色Hex(对应天赋.要求天赋点数);
			if (string.IsNullOrWhiteSpace(text17))
			{
				LogMissingTalentNameOnce(对应天赋, "其他", "resolved=" + text15);
			}
			标题.text = "<color=#" + text19 + ">" + text17 + " " + text18 + "</color>";
			描述.text = GetRequiredLocalizedTalentDesc(对应天赋, num);
			break;
		}
		}
		// Shared post-processing for every branch. It strips per-level wording and extra spacing,
		// runs the Korean Han cleanup, and in non-CJK languages blanks any description that still
		// contains Han characters.
		if (描述 != null && !string.IsNullOrEmpty(描述.text))
		{
			描述.text = CleanupTalentDescText(描述.text);
			if (!IsJapaneseLanguage())
			{
				描述.text = CleanChineseForCJK(描述.text);
			}
			if (!IsCJKLanguage() && HasRawChineseChars(描述.text))
			{
				描述.text = string.Empty;
			}
		}
		// An empty result is logged once per node, and the tooltip then shows an empty
		// description.
		if (描述 != null && string.IsNullOrWhiteSpace(描述.text))
		{
			LogMissingTalentDescOnce(对应天赋, "刷新显示结束", "描述文本为空");
		}
		// Counter such as '2/5'; the cost text is whatever 获取下一次升级消耗 returns.
		已点文本.text = 对应天赋.当前点数.ToString() + "/" + 对应天赋.最大点数;
		消耗文本.text = 对应天赋.获取下一次升级消耗().ToString();
	}

	/// <summary>
	/// Prefers the character open in the talent UI, else the one in the single-character attribute
	/// panel; returns null when neither exists.
	/// </summary>
	private character 获取当前角色()
	{
		天赋UI 天赋UI = ((天赋管理器.Instance != null) ? 天赋管理器.Instance.天赋UI : null);
		if (天赋UI != null && 天赋UI.当前角色 != null)
		{
			return 天赋UI.当前角色;
		}
		if (层级.Instance != null && 层级.Instance.单独角色属性框 != null)
		{
			return 层级.Instance.单独角色属性框.对应角色;
		}
		return null;
	}

	/// <summary>
	/// Finds the live 天赋 by id. It first looks for a child named after the id under 天赋容器, then
	/// searches the class's final talent list by 天赋名称. Returns null if the manager is absent or
	/// nothing matches.
	/// </summary>
	private 天赋 查找天赋(character 角色, string 天赋Id)
	{
		if (角色 == null || string.IsNullOrEmpty(天赋Id))
		{
			return null;
		}
		天赋管理器 instance = 天赋管理器.Instance;
		if (instance == null)
		{
			return null;
		}
		天赋UI 天赋UI = instance.天赋UI;
		if (天赋UI != null && 天赋UI.天赋容器 != null)
		{
			// Transform.Find matches child names, so this path finds a talent only if its object
			// is named after its id.
			Transform transform = 天赋UI.天赋容器.Find(天赋Id);
			if (transform != null)
			{
				天赋 component = transform.GetComponent<天赋>();
				if (component != null)
				{
					return component;
				}
			}
		}
		List<天赋> list = instance.获取职业最终天赋(角色.角色职业);
		if (list == null)
		{
			return null;
		}
		for (int i = 0; i < list.Count; i++)
		{
			天赋 天赋 = list[i];
			if (天赋 != null && 天赋.天赋名称 == 天赋Id)
			{
				return 天赋;
			}
		}
		return null;
	}

	/// <summary>
	/// True for names containing common_elemental_pulse; such talents get fixed formula values from
	/// FillElementalPulseValues.
	/// </summary>
	private static bool IsElementalPulseTalent(天赋 t)
	{
		if (t == null || string.IsNullOrEmpty(t.天赋名称))
		{
			return false;
		}
		return t.天赋名称 == "node_30_common_elemental_pulse" || t.天赋名称.Contains("common_elemental_pulse");
	}

	/// <summary>
	/// Fills three placeholders from the rank: {0} = 15 + rank, {1} = 4 × rank and {2} = 3.5 − 0.1
	/// × rank, each with at most one decimal. Rank 3 gives 18, 12 and 3.2. It uses Replace rather
	/// than string.Format, so other braces are left alone.
	/// </summary>
	private static string FillElementalPulseValues(string template, int rank)
	{
		if (string.IsNullOrEmpty(template))
		{
			return template;
		}
		float num = 15f + (float)rank;
		float num2 = 4f * (float)rank;
		float num3 = 3.5f - 0.1f * (float)rank;
		return template.Replace("{0}", num.ToString("0.#")).Replace("{1}", num2.ToString("0.#")).Replace("{2}", num3.ToString("0.#"));
	}

	/// <summary>
	/// Identifies a skill-cap node by its bonus attribute or by marker substrings in its id, title
	/// key or description; null fields count as empty.
	/// </summary>
	private bool 是学识天赋(天赋 t)
	{
		if (t == null)
		{
			return false;
		}
		if (t.加成属性 == 天赋.天赋加成属性.技能等级上限)
		{
			return true;
		}
		string text = t.天赋名称 ?? string.Empty;
		string text2 = t.标题本地化Key ?? string.Empty;
		string text3 = t.天赋描述 ?? string.Empty;
		if (text.Contains("skill_cap") || text.Contains("学识") || text.Contains("knowledge"))
		{
			return true;
		}
		if (text2 == "天赋_学识" || text2.Contains("学识") || text2.Contains("knowledge"))
		{
			return true;
		}
		if (text3 == "天赋_学识描述" || text3.Contains("学识描述") || text3.Contains("skill_cap"))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Skill level cap is 10 × 品质, plus 100 per rebirth (at most two), plus 加成整数值 × points for
	/// every learned 技能等级上限 attribute talent. Points come from 角色.天赋 at the same index as the
	/// talent in the class list, clamped to 0..最大点数, and a missing entry counts as 0. Example: 品质
	/// 3, one rebirth and one such talent worth 5 with 2 points give 30 + 100 + 10 = 140.
	/// </summary>
	private int 计算技能等级上限即时值(character 角色)
	{
		if (角色 == null)
		{
			return 0;
		}
		int num = 10 * 角色.品质 + Mathf.Clamp(角色.转生次数, 0, 2) * 100;
		天赋管理器 instance = 天赋管理器.Instance;
		if (instance == null)
		{
			return num;
		}
		List<天赋> list = instance.获取职业最终天赋(角色.角色职业);
		if (list == null || list.Count == 0)
		{
			return num;
		}
		List<int> 天赋2 = 角色.天赋;
		for (int i = 0; i < list.Count; i++)
		{
			天赋 天赋3 = list[i];
			if (天赋3 != null && 天赋3.类型 == 天赋.天赋类型.属性加成 && 天赋3.加成属性 == 天赋.天赋加成属性.技能等级上限)
			{
				int num2 = ((天赋2 != null && i < 天赋2.Count) ? Mathf.Clamp(天赋2[i], 0, 天赋3.最大点数) : 0);
				if (num2 > 0)
				{
					num += 天赋3.加成整数值 * num2;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Builds a description from the compound map. Each non-empty clause stored for the key gets
	/// its {0}/{1} filled and its tokens resolved, and the clauses are joined with a full-width
	/// comma. Returns null when the key is blank, unmapped or has no clauses.
	/// </summary>
	private string TryBuildCompoundDesc(string key, 天赋 t, int 倍率)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		if (compoundMap == null)
		{
			LoadCompoundMap();
		}
		if (compoundMap == null || !compoundMap.TryGetValue(key, out var value) || value == null)
		{
			return null;
		}
		List<string> list = new List<string>();
		string[] array = value;
		foreach (string text in array)
		{
			if (!string.IsNullOrEmpty(text))
			{
				list.Add(ApplyValueToClause(text, t, 倍率));
			}
		}
		if (list.Count <= 0)
		{
			return null;
		}
		return string.Join("，", list);
	}

	/// <summary>
	/// Treats empty text and a fixed set of English placeholder sentences as no description, so
	/// GetRequiredLocalizedTalentDesc reports them as missing.
	/// </summary>
	private bool IsGenericEnglishFallback(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return true;
		}
		return text == "No description" || text == "Special talent effect" || text == "See effect in-game" || text == "Keystone talent - see in-game for details" || text == "Unnamed Talent" || text == "Unknown";
	}

	/// <summary>
	/// Generates a description from stored values when 天赋描述 is blank. Attribute talents give one
	/// 'name +value' line, two joined lines when an extra attribute is set, or
	/// TryGenerateCommonAttrDesc when no attribute is set. Skill talents give 'skill label±value
	/// unit' based on 技能类型; other types return empty.
	/// </summary>
	private string BuildGenericLocalizedFallback(天赋 t, int 倍率)
	{
		if (t == null)
		{
			return "";
		}
		if (t.类型 == 天赋.天赋类型.属性加成)
		{
			if (t.额外加成属性 != 天赋.天赋加成属性.无)
			{
				string text = BuildAttributeValueLine(ResolveBestAttributeDisplayName(t), t.加成属性, t.加成整数值, t.加成浮点值, 倍率, t.是百分比);
				string text2 = BuildAttributeValueLine(ResolveAttributeName(t, t.额外加成属性), t.额外加成属性, t.额外加成整数值, t.额外加成浮点值, 倍率, t.额外是百分比);
				return JoinLocalizedClauses(text, text2);
			}
			if (t.加成属性 == 天赋.天赋加成属性.无)
			{
				return TryGenerateCommonAttrDesc(t, 倍率) ?? ResolveBestAttributeDisplayName(t) ?? "";
			}
			return BuildAttributeValueLine(ResolveBestAttributeDisplayName(t), t.加成属性, t.加成整数值, t.加成浮点值, 倍率, t.是百分比);
		}
		if (t.类型 == 天赋.天赋类型.技能加成)
		{
			string text3 = ResolveSkillBaseName(t);
			string text4 = "";
			// Each skill-bonus kind picks a label key, a sign template and a unit. The template
			// carries an explicit sign, so FormatValueForTemplate returns the bare magnitude and
			// the sign is prepended here.
			string text5 = "+{0}";
			string text6 = "";
			switch (t.技能类型)
			{
			case 天赋.技能加成类型.伤害加成:
				text4 = "词_伤害";
				text5 = "+{0}";
				text6 = "%";
				break;
			case 天赋.技能加成类型.存在时间:
				text4 = "词_持续";
				text5 = "+{0}";
				text6 = "s";
				break;
			case 天赋.技能加成类型.数量:
				text4 = "通用描述_数量";
				text5 = "+{0}";
				break;
			case 天赋.技能加成类型.消耗:
				text4 = "词_消耗";
				text5 = "-{0}";
				text6 = "%";
				break;
			case 天赋.技能加成类型.穿透:
				text4 = "技能_穿透";
				text5 = "+{0}";
				break;
			case 天赋.技能加成类型.冷却:
				text4 = "技能_冷却";
				text5 = "-{0}";
				text6 = "%";
				break;
			// 特殊 has no label: just the skill name and +value, with '%' when the value is stored
			// as a percentage; empty when the skill name can't be resolved.
			case 天赋.技能加成类型.特殊:
				if (!string.IsNullOrEmpty(text3))
				{
					string text8 = FormatValueForTemplate("+{0}", t, 倍率, 0);
					string text9 = "+" + text8;
					if (t.是百分比)
					{
						text9 += "%";
					}
					return text3 + " " + text9;
				}
				return "";
			}
			string text7 = "";
			if (!string.IsNullOrEmpty(text4))
			{
				text7 = LocalizationManager.GetTranslation(text4);
				// An untranslated label shows its key rather than nothing.
				if (string.IsNullOrEmpty(text7) || text7 == text4)
				{
					text7 = text4;
				}
			}
			// Example: 冷却 with 加成浮点值 0.1, 是百分比 set and 倍率 2 gives the value 20, so the line reads
			// '<skill> <label>-20%'.
			string text10 = FormatValueForTemplate(text5, t, 倍率, 0);
			string arg = (text5.StartsWith("-") ? "-" : "+") + text10 + text6;
			if (!string.IsNullOrEmpty(text3) && !string.IsNullOrEmpty(text7))
			{
				return text3 + " " + text7 + arg;
			}
			if (!string.IsNullOrEmpty(text3))
			{
				return text3 + " " + arg;
			}
		}
		return "";
	}

	/// <summary>
	/// Picks the description source: a blank 天赋描述 means generated from values, anything else is
	/// treated as an explicit key or template. Either path logs once and returns empty on failure,
	/// and the generic English placeholders also count as failure.
	/// </summary>
	private string GetRequiredLocalizedTalentDesc(天赋 t, int 倍率)
	{
		if (t == null)
		{
			return string.Empty;
		}
		if (IsGeneratedTalentDescSource(t))
		{
			string text = BuildGeneratedTalentDesc(t, 倍率);
			if (!string.IsNullOrWhiteSpace(text))
			{
				return text;
			}
			LogMissingTalentDescOnce(t, "拼接描述", "无法生成描述");
			return string.Empty;
		}
		string text2 = BuildExplicitTalentDesc(t, 倍率);
		if (!string.IsNullOrWhiteSpace(text2) && !IsGenericEnglishFallback(text2))
		{
			return text2;
		}
		LogMissingTalentDescOnce(t, "CSV描述", "显式描述未命中");
		return string.Empty;
	}

	/// <summary>
	/// Joins name and value with a space, or returns only one if the other is blank. A blank name
	/// is first replaced by the attribute's generic name.
	/// </summary>
	private string BuildAttributeValueLine(string attrName, 天赋.天赋加成属性 attr, int intVal, float floatVal, int 倍率, bool isPercentStored)
	{
		string text = attrName;
		if (string.IsNullOrWhiteSpace(text))
		{
			text = ResolveAttributeName(null, attr);
		}
		string text2 = FormatAttrValue(attr, intVal, floatVal, 倍率, isPercentStored);
		if (string.IsNullOrWhiteSpace(text))
		{
			return text2;
		}
		if (string.IsNullOrWhiteSpace(text2))
		{
			return text;
		}
		return text + " " + text2;
	}

	/// <summary>
	/// Name for an attribute: its localized panel name, unless that lookup only echoed
	/// '角色面板_&lt;enum&gt;', in which case the node's common-attribute name is used. For 无 it is the
	/// node's best display name, and null when nothing resolves.
	/// </summary>
	private string ResolveAttributeName(天赋 t, 天赋.天赋加成属性 attr)
	{
		if (attr != 天赋.天赋加成属性.无)
		{
			string text = GetAttrName(attr);
			if (!string.IsNullOrEmpty(text) && !(text == "角色面板_" + attr.ToString()))
			{
				return text;
			}
			if (t != null)
			{
				string text2 = TryGetCommonAttrName(t);
				if (!string.IsNullOrEmpty(text2))
				{
					return text2;
				}
			}
			return null;
		}
		if (t != null)
		{
			return ResolveBestAttributeDisplayName(t);
		}
		return null;
	}

	/// <summary>
	/// Empty sides drop out; two clauses are joined by a full-width comma, or by 、 in Japanese.
	/// </summary>
	private string JoinLocalizedClauses(string first, string second)
	{
		if (string.IsNullOrWhiteSpace(first))
		{
			return second ?? "";
		}
		if (string.IsNullOrWhiteSpace(second))
		{
			return first;
		}
		if (!IsJapaneseLanguage())
		{
			return first + "，" + second;
		}
		return first + "、" + second;
	}

	/// <summary>
	/// Fills both placeholders of one clause, then resolves its tokens; a null talent leaves the
	/// clause unchanged.
	/// </summary>
	private string ApplyValueToClause(string clause, 天赋 t, int 倍率)
	{
		if (t == null)
		{
			return clause;
		}
		string text = FormatValueForTemplate(clause, t, 倍率, 0);
		string text2 = FormatValueForTemplate(clause, t, 倍率, 1);
		string input = clause.Replace("{0}", text).Replace("{1}", text2);
		return ResolveWordTokens(input);
	}

	/// <summary>
	/// Produces the text for placeholder 0 or 1 of a template. Special nodes and descriptions that
	/// already contain numbers are handled first. Otherwise the value comes from the stored fields,
	/// scaled by 倍率 and converted to a percentage where needed. It gets a sign only when the
	/// template doesn't supply one.
	/// </summary>
	private string FormatValueForTemplate(string template, 天赋 t, int 倍率, int placeholderIndex)
	{
		if (t == null)
		{
			return "0";
		}
		// Life link: {1} is fixed at 5, and {0} is the stored value times 倍率, with a percentage
		// fraction in (0, 1] first scaled to a whole percent. Example: 0.02 with 是百分比 and 倍率 3
		// gives '6'.
		if (t.天赋名称 == "node_29_common_life_link" && placeholderIndex == 1)
		{
			return "5";
		}
		if (t.天赋名称 == "node_29_common_life_link" && placeholderIndex == 0)
		{
			float num = ((t.加成浮点值 != 0f) ? t.加成浮点值 : ((float)t.加成整数值));
			if (t.是百分比 && num > 0f && num <= 1f)
			{
				num *= 100f;
			}
			float num2 = num * (float)倍率;
			return num2.ToString("0.##");
		}
		// A literal description (not a 天赋_ key) supplies its own numbers. When both stored values
		// are zero every number is a candidate; otherwise numbers already written in the template
		// are skipped. The candidate at placeholderIndex is returned as written, or multiplied by
		// 倍率 when the text after it mentions a per-point or per-level rate. Example: '伤害+8/点' with
		// 倍率 3 gives '24'.
		if (!string.IsNullOrEmpty(t.天赋描述) && !t.天赋描述.StartsWith("天赋_"))
		{
			MatchCollection matchCollection = Regex.Matches(t.天赋描述, "\\d+(\\.\\d+)?");
			if (matchCollection.Count > 0)
			{
				bool flag = t.加成整数值 == 0 && t.加成浮点值 == 0f;
				List<string> list = new List<string>();
				foreach (Match item in matchCollection)
				{
					string text = item.Value;
					if (flag || (!template.Contains(text) && !template.Contains(text + " ") && !template.Contains(" " + text)))
					{
						list.Add(text);
					}
				}
				if (list.Count > placeholderIndex)
				{
					string text2 = list[placeholderIndex];
					// IndexOf finds the first occurrence, so a repeated number reads its trailing
					// text from where it first appears.
					int num3 = t.天赋描述.IndexOf(text2);
					string text3 = t.天赋描述.Substring(num3 + text2.Length);
					if (!text3.Contains("/点") && !text3.Contains("每级"))
					{
						return text2;
					}
					if (float.TryParse(text2, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
					{
						return (result * (float)倍率).ToString("0.##");
					}
				}
			}
		}
		// flag2 means a sign sits right before this placeholder, and flag3 means some other number
		// or placeholder is signed. flag4 means there is no sign anywhere and no direction verb,
		// outside Korean and Japanese, so a '+' will be added.
		bool flag2 = TemplateHasExplicitSign(template, placeholderIndex);
		bool flag3 = !flag2 && TemplateContainsAnyExplicitSign(template);
		bool flag4 = !(IsKoreanLanguage() || IsJapaneseLanguage()) && !flag2 && !flag3 && TemplateIsSignAmbiguous(template);
		// For {1}, the extra bonus is used if either of its values is set; otherwise {1} repeats
		// the base value without 倍率 scaling.
		bool num4 = placeholderIndex == 1 && (t.额外加成浮点值 != 0f || t.额外加成整数值 != 0);
		bool flag5 = placeholderIndex == 1 && !num4;
		bool result2 = t.是百分比 || (template != null && template.Contains("%"));
		float num5;
		if (num4)
		{
			num5 = ((t.额外加成浮点值 != 0f) ? (t.额外加成浮点值 * (float)倍率) : ((t.额外加成整数值 != 0) ? ((float)t.额外加成整数值 / 100f * (float)倍率) : 0f));
			result2 = t.额外是百分比 || result2;
		}
		else if (flag5)
		{
			num5 = ((t.加成浮点值 != 0f) ? t.加成浮点值 : ((t.加成整数值 > 0) ? ((float)t.加成整数值 / 100f) : ((float)t.加成整数值)));
		}
		else
		{
			// A positive integer is divided by 100 so the percent path can multiply it back. For
			// example 5 with 倍率 2 gives 0.1, shown as '10' on the percent path.
			num5 = ((t.加成浮点值 != 0f) ? (t.加成浮点值 * (float)倍率) : ((t.加成整数值 > 0) ? ((float)t.加成整数值 / 100f * (float)倍率) : ((float)(t.加成整数值 * 倍率))));
		}
		string text4;
		// Count bonuses are whole numbers of at least 1 with the sign dropped; 加成整数值 1 with 倍率 3
		// gives '3'.
		if (t.类型 == 天赋.天赋类型.技能加成 && t.技能类型 == 天赋.技能加成类型.数量)
		{
			int num6;
			if (num4)
			{
				num6 = ((t.额外加成整数值 != 0) ? Mathf.Abs(t.额外加成整数值 * 倍率) : Mathf.Abs(Mathf.RoundToInt(t.额外加成浮点值 * (float)倍率)));
			}
			else if (flag5)
			{
				num6 = ((t.加成整数值 != 0) ? Mathf.Abs(t.加成整数值) : Mathf.Abs(Mathf.RoundToInt(t.加成浮点值)));
			}
			else
			{
				num6 = ((t.加成整数值 != 0) ? Mathf.Abs(t.加成整数值 * 倍率) : Mathf.Abs(Mathf.RoundToInt(t.加成浮点值 * (float)倍率)));
			}
			num6 = Mathf.Max(1, num6);
			text4 = num6.ToString();
		}
		else if (num4 ? (t.额外加成浮点值 != 0f) : (t.加成浮点值 != 0f))
		{
			float num7 = (result2 ? Mathf.Abs(num5 * 100f) : Mathf.Abs(num5));
			text4 = ((num7 < 1f && num7 > 0f) ? num7.ToString("0.##") : num7.ToString("0.#"));
		}
		else
		{
			// Integer values: positive percentages go through num5 × 100, which gives the value ×
			// 倍率 again. Otherwise it is the plain integer times 倍率, or the unscaled integer for a
			// fallback {1}.
			int num8 = (num4 ? t.额外加成整数值 : t.加成整数值);
			if (result2 && num8 > 0)
			{
				float num7 = Mathf.Abs(num5 * 100f);
				text4 = ((num7 < 1f && num7 > 0f) ? num7.ToString("0.##") : num7.ToString("0.#"));
			}
			else
			{
				text4 = ((!flag5) ? Mathf.Abs(num8 * 倍率) : Mathf.Abs(num8)).ToString();
			}
		}
		// Sign rules: none if the template already has one, '-' for negative values, '+' only in
		// the ambiguous case, otherwise bare.
		if (flag2)
		{
			return text4;
		}
		if (num5 < 0f)
		{
			return "-" + text4;
		}
		if (flag4)
		{
			return "+" + text4;
		}
		return text4;
	}

	/// <summary>
	/// True when + or − (ASCII or full-width), optionally followed by one space, immediately
	/// precedes this placeholder.
	/// </summary>
	private bool TemplateHasExplicitSign(string template, int placeholderIndex)
	{
		if (string.IsNullOrEmpty(template))
		{
			return false;
		}
		string text = ((placeholderIndex == 1) ? "{1}" : "{0}");
		return template.Contains("+" + text) || template.Contains("-" + text) || template.Contains("+ " + text) || template.Contains("- " + text) || template.Contains("＋" + text) || template.Contains("－" + text) || template.Contains("＋ " + text) || template.Contains("－ " + text);
	}

	/// <summary>
	/// True when any sign precedes a digit or {0}/{1}, possibly with whitespace between. It stops a
	/// '+' from being added to one number while another is already signed.
	/// </summary>
	private bool TemplateContainsAnyExplicitSign(string template)
	{
		if (string.IsNullOrEmpty(template))
		{
			return false;
		}
		return Regex.IsMatch(template, "[\\+\\-\\uFF0B\\uFF0D]\\s*(\\d|\\{[01]\\})");
	}

	/// <summary>
	/// A template containing any of these direction verbs already states the direction, so it is
	/// not ambiguous and no '+' is added.
	/// </summary>
	private bool TemplateIsSignAmbiguous(string template)
	{
		if (string.IsNullOrEmpty(template))
		{
			return false;
		}
		foreach (string item in new string[17]
		{
			"增加", "减少", "降低", "提升", "提高", "缩短", "延长", "获得", "回复", "返还",
			"吸收", "免疫", "清除", "重置", "叠加", "转化", "刷新"
		})
		{
			if (template.Contains(item))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns a title key by trying, in order: the title key; 天赋_&lt;id&gt;; the title key with
	/// 技能_, 天赋_ or 职业_ prefixes; a nearby node number via TryFuzzyNodeKeyLookup; the
	/// ChineseNameToKeyMap entry for the title key; and a skill named in the description. Each of
	/// these must pass HasTranslation. The last step returns the translated common-attribute name,
	/// which is text rather than a key. Null if all fail.
	/// </summary>
	private string ResolveTalentNameKey(天赋 t)
	{
		if (t == null)
		{
			return null;
		}
		if (!string.IsNullOrEmpty(t.标题本地化Key) && HasTranslation(t.标题本地化Key))
		{
			return t.标题本地化Key;
		}
		if (!string.IsNullOrEmpty(t.天赋名称))
		{
			string text = "天赋_" + t.天赋名称;
			if (HasTranslation(text))
			{
				return text;
			}
		}
		if (!string.IsNullOrEmpty(t.标题本地化Key))
		{
			if ((t.标题本地化Key.StartsWith("天赋_") || t.标题本地化Key.StartsWith("技能_")) && HasTranslation(t.标题本地化Key))
			{
				return t.标题本地化Key;
			}
			string text2 = "技能_" + t.标题本地化Key;
			if (HasTranslation(text2))
			{
				return text2;
			}
			string text3 = "天赋_" + t.标题本地化Key;
			if (HasTranslation(text3))
			{
				return text3;
			}
			string text4 = "职业_" + t.标题本地化Key;
			if (HasTranslation(text4))
			{
				return text4;
			}
		}
		if (!string.IsNullOrEmpty(t.天赋名称))
		{
			string text5 = TryFuzzyNodeKeyLookup(t.天赋名称, "");
			if (!string.IsNullOrEmpty(text5))
			{
				return text5;
			}
		}
		if (!string.IsNullOrEmpty(t.标题本地化Key) && ChineseNameToKeyMap.TryGetValue(t.标题本地化Key, out var value) && HasTranslation(value))
		{
			return value;
		}
		string text6 = TryExtractSkillNameFromDesc(t);
		if (!string.IsNullOrEmpty(text6))
		{
			return text6;
		}
		string text7 = TryGetCommonAttrName(t);
		if (!string.IsNullOrEmpty(text7))
		{
			return text7;
		}
		return null;
	}

	/// <summary>
	/// Translated skill name from 技能_&lt;对应技能名&gt;, else the translated title key, trimmed. Empty
	/// when the talent names no skill or neither translates.
	/// </summary>
	private string ResolveSkillBaseName(天赋 t)
	{
		if (t == null || string.IsNullOrEmpty(t.对应技能名))
		{
			return "";
		}
		string text = "技能_" + t.对应技能名;
		string translation = LocalizationManager.GetTranslation(text);
		if (!string.IsNullOrEmpty(translation) && translation != text)
		{
			return translation.Trim();
		}
		if (!string.IsNullOrEmpty(t.标题本地化Key))
		{
			string translation2 = LocalizationManager.GetTranslation(t.标题本地化Key);
			if (!string.IsNullOrEmpty(translation2) && translation2 != t.标题本地化Key)
			{
				return translation2.Trim();
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Follows the same cascade as ResolveTalentNameKey but returns translated text and adds 技能_
	/// and 天赋_ keys built from 对应技能名. As a last step it accepts the title key's translation only if
	/// that has no Han characters.
	/// </summary>
	private string ResolveSkillTalentName(天赋 t)
	{
		if (t == null)
		{
			return "";
		}
		string text = t.天赋名称;
		string text2 = t.标题本地化Key;
		string text3 = t.对应技能名;
		if (!string.IsNullOrEmpty(text2) && HasTranslation(text2))
		{
			return LocalizationManager.GetTranslation(text2);
		}
		if (!string.IsNullOrEmpty(text))
		{
			string text4 = "天赋_" + text;
			if (HasTranslation(text4))
			{
				return LocalizationManager.GetTranslation(text4);
			}
		}
		if (!string.IsNullOrEmpty(text2))
		{
			string text5 = "技能_" + text2;
			if (HasTranslation(text5))
			{
				return LocalizationManager.GetTranslation(text5);
			}
			string text6 = "天赋_" + text2;
			if (HasTranslation(text6))
			{
				return LocalizationManager.GetTranslation(text6);
			}
			string text7 = "职业_" + text2;
			if (HasTranslation(text7))
			{
				return LocalizationManager.GetTranslation(text7);
			}
		}
		if (!string.IsNullOrEmpty(text3))
		{
			string text8 = "技能_" + text3;
			if (HasTranslation(text8))
			{
				return LocalizationManager.GetTranslation(text8);
			}
			string text9 = "天赋_" + text3;
			if (HasTranslation(text9))
			{
				return LocalizationManager.GetTranslation(text9);
			}
		}
		if (!string.IsNullOrEmpty(text))
		{
			string text10 = TryFuzzyNodeKeyLookup(text, "");
			if (!string.IsNullOrEmpty(text10))
			{
				return LocalizationManager.GetTranslation(text10);
			}
		}
		string text11 = TryExtractSkillNameFromDesc(t);
		if (!string.IsNullOrEmpty(text11))
		{
			if (text11.StartsWith("__ENG__"))
			{
				return text11.Substring(7);
			}
			string translation = LocalizationManager.GetTranslation(text11);
			if (!string.IsNullOrEmpty(translation) && translation != text11)
			{
				return translation;
			}
		}
		if (!string.IsNullOrEmpty(text2) && ChineseNameToKeyMap.TryGetValue(text2, out var value))
		{
			string translation2 = LocalizationManager.GetTranslation(value);
			if (!string.IsNullOrEmpty(translation2) && translation2 != value)
			{
				return translation2;
			}
		}
		if (!string.IsNullOrEmpty(text2))
		{
			string translation3 = LocalizationManager.GetTranslation(text2);
			if (!string.IsNullOrEmpty(translation3) && translation3 != text2 && !HasRawChineseChars(translation3))
			{
				return translation3;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Title for a skill-bonus talent, shaped 'skill·effect'. Without 对应技能名 it is the strict
	/// translation of the title key. Otherwise the effect word is the text after '·' in the
	/// translated title (or raw key), or one derived from 技能类型. It then tries a dedicated key
	/// 天赋_&lt;skill&gt;_&lt;effect&gt;, then the translated skill name plus the translated effect
	/// word, then ResolveSkillBaseName.
	/// </summary>
	private string BuildSkillEffectTitle(天赋 t)
	{
		if (t == null)
		{
			return "";
		}
		if (string.IsNullOrEmpty(t.对应技能名))
		{
			if (!string.IsNullOrEmpty(t.标题本地化Key))
			{
				string text = TryTranslateTermStrict(t.标题本地化Key);
				if (!string.IsNullOrEmpty(text))
				{
					return text;
				}
			}
			return string.Empty;
		}
		string text2 = "";
		if (!string.IsNullOrEmpty(t.对应技能名))
		{
			text2 = "技能_" + t.对应技能名;
		}
		else if (!string.IsNullOrEmpty(t.标题本地化Key))
		{
			string text3 = LocalizationManager.GetTranslation(t.标题本地化Key);
			if (string.IsNullOrEmpty(text3) || text3 == t.标题本地化Key)
			{
				text3 = t.标题本地化Key;
			}
			int num = text3.IndexOf('·');
			if (num > 0)
			{
				string text4 = text3.Substring(0, num);
				text2 = "技能_" + text4;
			}
		}
		string text5 = "";
		if (!string.IsNullOrEmpty(t.标题本地化Key))
		{
			string text6 = LocalizationManager.GetTranslation(t.标题本地化Key);
			if (string.IsNullOrEmpty(text6) || text6 == t.标题本地化Key)
			{
				text6 = t.标题本地化Key;
			}
			// The '·' must be neither first nor last; 'A·B' yields the effect 'B', while 'A·'
			// yields none.
			int num2 = text6.IndexOf('·');
			if (num2 > 0 && num2 < text6.Length - 1)
			{
				text5 = text6.Substring(num2 + 1);
			}
		}
		if (string.IsNullOrEmpty(text5))
		{
			// These words are keys of EffectNameToKeyMap; 特殊 has no effect word, so its title
			// becomes the bare skill name.
			switch (t.技能类型)
			{
			case 天赋.技能加成类型.伤害加成:
				text5 = "伤害";
				break;
			case 天赋.技能加成类型.存在时间:
				text5 = "持续";
				break;
			case 天赋.技能加成类型.数量:
				text5 = "数量";
				break;
			case 天赋.技能加成类型.消耗:
				text5 = "节能";
				break;
			case 天赋.技能加成类型.穿透:
				text5 = "穿透";
				break;
			case 天赋.技能加成类型.冷却:
				text5 = "冷却";
				break;
			case 天赋.技能加成类型.特殊:
				text5 = "";
				break;
			default:
				text5 = "";
				break;
			}
		}
		if (!string.IsNullOrEmpty(text2))
		{
			// For skill X with effect 伤害, the key 天赋_X_伤害 is tried first.
			string text7 = ((!string.IsNullOrEmpty(text5)) ? ("天赋_" + t.对应技能名 + "_" + text5) : "");
			if (!string.IsNullOrEmpty(text7) && HasTranslation(text7))
			{
				string translation = LocalizationManager.GetTranslation(text7);
				if (!string.IsNullOrEmpty(translation) && translation != text7)
				{
					return translation;
				}
			}
			string text8 = "";
			if (!string.IsNullOrEmpty(text5))
			{
				text8 = TranslateEffectWord(text5);
			}
			string translation2 = LocalizationManager.GetTranslation(text2);
			if (!string.IsNullOrEmpty(translation2) && translation2 != text2)
			{
				if (!string.IsNullOrEmpty(text8))
				{
					return translation2 + "·" + text8;
				}
				return translation2;
			}
			string translation3 = ResolveSkillBaseName(t);
			if (!string.IsNullOrEmpty(translation3))
			{
				if (!string.IsNullOrEmpty(text8))
				{
					return translation3 + "·" + text8;
				}
				return translation3;
			}
			return string.Empty;
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns the translation of the mapped key. It returns empty, not the input, when the word is
	/// unmapped or untranslated, so the caller then leaves out the effect part.
	/// </summary>
	private string TranslateEffectWord(string effectName)
	{
		if (string.IsNullOrEmpty(effectName))
		{
			return effectName;
		}
		if (EffectNameToKeyMap.TryGetValue(effectName, out var value))
		{
			string translation = LocalizationManager.GetTranslation(value);
			if (!string.IsNullOrEmpty(translation) && translation != value)
			{
				return translation;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// True when the node id's attribute suffix is a key of CommonAttrNameMap.
	/// </summary>
	private bool IsCommonAttrNode(天赋 t)
	{
		if (t == null || string.IsNullOrEmpty(t.天赋名称))
		{
			return false;
		}
		string key = ExtractAttrSuffixFromNodeId(t.天赋名称);
		if (string.IsNullOrEmpty(key))
		{
			return false;
		}
		return CommonAttrNameMap.ContainsKey(key);
	}

	/// <summary>
	/// Returns every segment after the first numeric one, joined with '_'; segment 0 is never
	/// examined, so 'node_12_hp_core' gives 'hp_core'. Null with fewer than three segments or
	/// nothing after the number.
	/// </summary>
	private string ExtractAttrSuffixFromNodeId(string nodeId)
	{
		if (string.IsNullOrEmpty(nodeId))
		{
			return null;
		}
		string[] array = nodeId.Split('_', StringSplitOptions.None);
		if (array.Length < 3)
		{
			return null;
		}
		List<string> list = new List<string>();
		bool flag = false;
		for (int i = 1; i < array.Length; i++)
		{
			if (!flag && int.TryParse(array[i], out var _))
			{
				flag = true;
			}
			else if (flag)
			{
				list.Add(array[i]);
			}
		}
		if (list.Count <= 0)
		{
			return null;
		}
		return string.Join("_", list);
	}

	/// <summary>
	/// Translated common-attribute name for the node: its id suffix is looked up in
	/// CommonAttrLocMap and element 0 is translated, even if the translation equals the key. Null
	/// otherwise.
	/// </summary>
	private string TryGetCommonAttrName(天赋 t)
	{
		if (t == null)
		{
			return null;
		}
		string text = t.天赋名称;
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		string text2 = ExtractAttrSuffixFromNodeId(text);
		if (string.IsNullOrEmpty(text2))
		{
			return null;
		}
		if (CommonAttrLocMap.TryGetValue(text2, out var value))
		{
			string text3 = value[0];
			string text4 = TryGetI2TranslationAllowSameKey(text3);
			if (!string.IsNullOrEmpty(text4))
			{
				return text4;
			}
			return null;
		}
		CommonAttrNameMap.TryGetValue(text2, out var _);
		return null;
	}

	/// <summary>
	/// Attribute name by priority: the common-attribute name, then the panel name of 加成属性 (rejected
	/// when it only echoes '角色面板_&lt;enum&gt;'), then the title key as a label. Null if none works.
	/// </summary>
	private string ResolveAttributeDisplayName(天赋 t)
	{
		if (t == null)
		{
			return null;
		}
		string text = TryGetCommonAttrName(t);
		if (!string.IsNullOrEmpty(text))
		{
			return text;
		}
		if (t.加成属性 != 天赋.天赋加成属性.无)
		{
			string attrName = GetAttrName(t.加成属性);
			if (!string.IsNullOrEmpty(attrName) && attrName != "角色面板_" + t.加成属性)
			{
				return attrName;
			}
		}
		if (!string.IsNullOrEmpty(t.标题本地化Key))
		{
			string text2 = TryTranslateLabelKey(t.标题本地化Key);
			if (!string.IsNullOrEmpty(text2))
			{
				return text2;
			}
		}
		return null;
	}

	/// <summary>
	/// Outside CJK languages, a name containing Han characters yields to the common-attribute name
	/// if one exists; otherwise the first result is kept either way. In CJK languages
	/// ContainsChinese is always false, so the first non-blank result wins.
	/// </summary>
	private string ResolveBestAttributeDisplayName(天赋 t)
	{
		string text = ResolveAttributeDisplayName(t);
		if (!string.IsNullOrWhiteSpace(text) && !ContainsChinese(text))
		{
			return text;
		}
		string text2 = TryGetCommonAttrName(t);
		if (!string.IsNullOrWhiteSpace(text2))
		{
			return text2;
		}
		return text;
	}

	/// <summary>
	/// Translates the raw key, else the key that ChineseNameToKeyMap gives for it; null if both
	/// miss.
	/// </summary>
	private string TryTranslateLabelKey(string rawOrKey)
	{
		if (string.IsNullOrEmpty(rawOrKey))
		{
			return null;
		}
		string text = TryGetI2TranslationAllowSameKey(rawOrKey);
		if (!string.IsNullOrEmpty(text))
		{
			return text;
		}
		if (ChineseNameToKeyMap.TryGetValue(rawOrKey, out var value))
		{
			string text2 = TryGetI2TranslationAllowSameKey(value);
			if (!string.IsNullOrEmpty(text2))
			{
				return text2;
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike HasTranslation, this accepts a translation identical to the key and applies no Han
	/// filter.
	/// </summary>
	private string TryGetI2TranslationAllowSameKey(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}
		if (LocalizationManager.TryGetTranslation(key, out var Translation, FixForRTL: false) && !string.IsNullOrEmpty(Translation))
		{
			return Translation;
		}
		return null;
	}

	/// <summary>
	/// Finds a skill key in the description: first an explicit {技能_X} token, then the first listed
	/// skill name that the description starts with or contains as {name}. Returns 技能_&lt;name&gt;
	/// only if it translates, and null otherwise.
	/// </summary>
	private string TryExtractSkillNameFromDesc(天赋 t)
	{
		if (t == null || string.IsNullOrEmpty(t.天赋描述))
		{
			return null;
		}
		Match match = Regex.Match(t.天赋描述, "\\{技能_([^}]+)\\}");
		if (match.Success)
		{
			string text = match.Groups[1].Value;
			string text2 = "技能_" + text;
			if (HasTranslation(text2))
			{
				return text2;
			}
		}
		string[] array = new string[66]
		{
			"真气", "真氣", "拳风", "拳風", "暗影箭", "暗影筐", "连射", "連射", "投掷", "投擲",
			"召唤", "召喚", "炼金", "煉金", "手里剑", "手裏剑", "毒刃", "背刺", "烟雾弹", "分身",
			"影链", "剑气", "劍氣", "斩击", "斬擊", "金钟罩", "金鐘罩", "月光", "狂暴", "冰刃",
			"火雨", "圣光弹", "聖光彈", "圣杯", "聖杯", "治疗", "治療", "祈祷", "天使", "寒冰刺",
			"绝对零度", "絕對零度", "死亡弹幕", "魔法箭", "魔法筐", "爆瓶", "终结技", "終結技", "战技", "戰技",
			"连击", "連擊", "查克拉", "分身术", "猫步", "双持", "雙持", "身法", "影击", "幻象",
			"元素弹", "魔剑", "魔劍", "屠杀", "血池", "欺凌"
		};
		foreach (string text3 in array)
		{
			if (t.天赋描述.StartsWith(text3) || t.天赋描述.Contains("{" + text3 + "}"))
			{
				string text4 = "技能_" + text3;
				if (HasTranslation(text4))
				{
					return text4;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Builds 'name +value' for a common attribute. A positive float is multiplied by 倍率, and then
	/// by 100 when it is a percentage; a non-percent float below 1 is also treated as a fraction
	/// and shown as a percentage. Failing that it uses a positive integer × 倍率, or the first number
	/// in the description × 倍率, marked as a percentage if the description has '%'. Example: float
	/// 0.05 not flagged, 倍率 2, gives '+10%'. With no positive value it returns just the name.
	/// </summary>
	private string TryGenerateCommonAttrDesc(天赋 t, int 倍率)
	{
		if (t == null)
		{
			return null;
		}
		string text = ResolveBestAttributeDisplayName(t);
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		float num = 0f;
		bool flag = t.是百分比;
		if (t.加成浮点值 > 0f)
		{
			num = t.加成浮点值 * (float)倍率;
			if (flag)
			{
				num *= 100f;
			}
			else if (t.加成浮点值 < 1f)
			{
				num *= 100f;
				flag = true;
			}
		}
		else if (t.加成整数值 > 0)
		{
			num = (float)t.加成整数值 * (float)倍率;
		}
		else if (!string.IsNullOrEmpty(t.天赋描述))
		{
			Match match = Regex.Match(t.天赋描述, "(\\d+(\\.\\d+)?)\\s*%?");
			if (match.Success)
			{
				float.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
				num *= (float)倍率;
				flag = t.天赋描述.Contains("%");
			}
		}
		if (num > 0f)
		{
			string arg = (flag ? $"+{num:0.##}%" : $"+{num:0.##}");
			return text + " " + arg;
		}
		return text;
	}

	/// <summary>
	/// Prefixed keys are returned only if a raw translation exists; any other text is returned
	/// unchanged because it serves directly as a template.
	/// </summary>
	private string ResolveTalentDescKey(天赋 t)
	{
		if (t == null)
		{
			return null;
		}
		if (string.IsNullOrWhiteSpace(t.天赋描述))
		{
			return null;
		}
		if (t.天赋描述.StartsWith("天赋_") || t.天赋描述.StartsWith("技能_"))
		{
			if (!HasRawTranslation(t.天赋描述))
			{
				return null;
			}
			return t.天赋描述;
		}
		return t.天赋描述;
	}

	/// <summary>
	/// For a non-null talent this is the complement of IsGeneratedTalentDescSource: non-blank 天赋描述
	/// means explicit, blank means generated, and both are false for null.
	/// </summary>
	private bool IsExplicitTalentDescSource(天赋 t)
	{
		if (t != null)
		{
			return !string.IsNullOrWhiteSpace(t.天赋描述);
		}
		return false;
	}

	private bool IsGeneratedTalentDescSource(天赋 t)
	{
		if (t != null)
		{
			return string.IsNullOrWhiteSpace(t.天赋描述);
		}
		return false;
	}

	private string ResolveExplicitTalentDescKey(天赋 t)
	{
		if (!IsExplicitTalentDescSource(t))
		{
			return null;
		}
		return ResolveTalentDescKey(t);
	}

	private string BuildGeneratedTalentDesc(天赋 t, int 倍率)
	{
		if (!IsGeneratedTalentDescSource(t))
		{
			return string.Empty;
		}
		return BuildGenericLocalizedFallback(t, 倍率);
	}

	private string BuildExplicitTalentDesc(天赋 t, int 倍率)
	{
		if (!IsExplicitTalentDescSource(t))
		{
			return string.Empty;
		}
		string text = ResolveExplicitTalentDescKey(t);
		if (string.IsNullOrEmpty(text))
		{
			return string.Empty;
		}
		return FormatLocalizedTalentDesc(text, t, 倍率);
	}

	/// <summary>
	/// Turns a key or raw template into the final description. Text that has placeholders or isn't
	/// a 天赋_/技能_ key is used directly; otherwise it is translated, and an echo of the key counts as
	/// missing. Raw Chinese is then tokenized, tokens are resolved and {0}/{1} filled, except that
	/// elemental pulse talents use their fixed formulas.
	/// </summary>
	private string FormatLocalizedTalentDesc(string descKey, 天赋 t, int 倍率)
	{
		string raw = null;
		if (!string.IsNullOrEmpty(descKey))
		{
			if (descKey.Contains("{0}") || descKey.Contains("{1}") || (!descKey.StartsWith("天赋_") && !descKey.StartsWith("技能_")))
			{
				raw = descKey;
			}
		}
		if (string.IsNullOrEmpty(raw) && !string.IsNullOrEmpty(descKey))
		{
			raw = LocalizationManager.GetTranslation(descKey);
			if (raw == descKey)
			{
				raw = null;
			}
		}
		if (string.IsNullOrEmpty(raw))
		{
			return string.Empty;
		}
		string input = ResolveWordTokens(PrepareTemplateForLocalization(raw));
		if (IsElementalPulseTalent(t))
		{
			return FillElementalPulseValues(input, 倍率);
		}
		if (input.Contains("{0}") || input.Contains("{1}"))
		{
			string arg = FormatValueForTemplate(input, t, 倍率, 0);
			string arg2 = FormatValueForTemplate(input, t, 倍率, 1);
			// string.Format throws on braces other than {0}/{1}, such as a leftover {2}; the catch
			// replaces only those two.
			try
			{
				input = string.Format(input, arg, arg2);
			}
			catch
			{
				input = input.Replace("{0}", arg).Replace("{1}", arg2);
			}
		}
		// Leftover Han characters are kept as they are, except that CleanChineseForCJK rewrites
		// them for Korean.
		if (!HasRawChineseChars(input))
		{
			return input;
		}
		if (IsJapaneseLanguage())
		{
			return input;
		}
		if (IsCJKLanguage())
		{
			return CleanChineseForCJK(input);
		}
		return input;
	}

	/// <summary>
	/// A translation must exist and differ from the key. Outside Chinese and Japanese it must also
	/// contain no Han characters, so Korean and other languages reject untranslated Chinese
	/// entries.
	/// </summary>
	private bool HasTranslation(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return false;
		}
		string translation = LocalizationManager.GetTranslation(key);
		if (string.IsNullOrEmpty(translation) || translation == key)
		{
			return false;
		}
		if (!IsChineseLanguage() && !IsJapaneseLanguage() && HasRawChineseChars(translation))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Existence check without the Han filter.
	/// </summary>
	private bool HasRawTranslation(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return false;
		}
		if (LocalizationManager.TryGetTranslation(key, out var Translation, FixForRTL: false) && !string.IsNullOrEmpty(Translation))
		{
			return Translation != key;
		}
		return false;
	}

	/// <summary>
	/// Tries ids with the number shifted by ±1 up to ±5, nearest first and the higher number first
	/// at each distance, so node_36_x tries 37, 35, 38, 34 … 41, 31. Returns the first
	/// 天赋_node_&lt;n&gt;_&lt;rest&gt; key that translates.
	/// </summary>
	private string TryFuzzyNodeKeyLookup(string nodeId, string suffix)
	{
		if (string.IsNullOrEmpty(nodeId))
		{
			return null;
		}
		Match match = Regex.Match(nodeId, "^node_(\\d+)_(.+)$");
		if (!match.Success)
		{
			return null;
		}
		int num = int.Parse(match.Groups[1].Value);
		string value = match.Groups[2].Value;
		string text = (string.IsNullOrEmpty(suffix) ? "" : suffix);
		for (int i = 1; i <= 5; i++)
		{
			string text2 = "天赋_node_" + (num + i) + "_" + value + text;
			if (HasTranslation(text2))
			{
				return text2;
			}
			string text3 = "天赋_node_" + (num - i) + "_" + value + text;
			if (HasTranslation(text3))
			{
				return text3;
			}
		}
		return null;
	}

	/// <summary>
	/// Same prepare, resolve and fill sequence as FormatLocalizedTalentDesc for any template,
	/// without the elemental-pulse case or Han handling.
	/// </summary>
	private string FormatLocalizedTemplate(string template, 天赋 t, int 倍率)
	{
		if (string.IsNullOrEmpty(template))
		{
			return template;
		}
		string input = ResolveWordTokens(PrepareTemplateForLocalization(template));
		if (input.Contains("{0}") || input.Contains("{1}"))
		{
			string arg = FormatValueForTemplate(input, t, 倍率, 0);
			string arg2 = FormatValueForTemplate(input, t, 倍率, 1);
			try
			{
				return string.Format(input, arg, arg2);
			}
			catch
			{
				return input.Replace("{0}", arg).Replace("{1}", arg2);
			}
		}
		return input;
	}

	/// <summary>
	/// Parses the Resources text asset talent_desc_compound_map as CSV: the first line is a header,
	/// column 0 is the key and the other columns are clauses. The dictionary is created before
	/// loading, so a missing asset leaves an empty map that is not loaded again.
	/// </summary>
	private void LoadCompoundMap()
	{
		if (compoundMap != null)
		{
			return;
		}
		compoundMap = new Dictionary<string, string[]>();
		TextAsset textAsset = Resources.Load<TextAsset>("talent_desc_compound_map");
		if (textAsset == null)
		{
			return;
		}
		// Splitting on both \n and \r with RemoveEmptyEntries handles CRLF files; blank lines
		// vanish, so the header must be the first non-empty line.
		string[] array = textAsset.text.Split(new char[2] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		bool flag = true;
		string[] array2 = array;
		foreach (string text in array2)
		{
			if (flag)
			{
				flag = false;
				continue;
			}
			// Fields are split on every comma and only outer quotes are trimmed, so a clause can't
			// contain a comma.
			string[] array3 = text.Split(',');
			if (array3.Length < 2)
			{
				continue;
			}
			string text2 = array3[0].Trim().Trim('"');
			if (string.IsNullOrEmpty(text2))
			{
				continue;
			}
			List<string> list = new List<string>();
			for (int j = 1; j < array3.Length; j++)
			{
				string text3 = array3[j].Trim().Trim('"');
				if (!string.IsNullOrEmpty(text3))
				{
					list.Add(text3);
				}
			}
			// A duplicate key keeps its first row.
			if (!compoundMap.ContainsKey(text2))
			{
				compoundMap.Add(text2, list.ToArray());
			}
		}
	}

	/// <summary>
	/// Applies ResolveTokensOnce until the text stops changing, since a translation may itself
	/// contain tokens; at most 20 passes, which also bounds tokens that resolve to each other.
	/// </summary>
	private string ResolveWordTokens(string input)
	{
		if (string.IsNullOrEmpty(input))
		{
			return input;
		}
		string text = input;
		int num = 0;
		while (num++ < 20)
		{
			string text2 = ResolveTokensOnce(text);
			if (text2 == text)
			{
				break;
			}
			text = text2;
		}
		return text;
	}

	/// <summary>
	/// A template that already uses tokens only gets a space between adjacent tokens; raw Chinese
	/// text is tokenized; anything else is unchanged.
	/// </summary>
	private string PrepareTemplateForLocalization(string template)
	{
		if (string.IsNullOrEmpty(template))
		{
			return template;
		}
		if (template.Contains("{技能_") || template.Contains("{词_") || template.Contains("{通用_") || template.Contains("{角色面板_") || template.Contains("{词条_"))
		{
			template = template.Replace("}{", "} {");
			return template;
		}
		if (HasRawChineseChars(template))
		{
			return TokenizeRawChinese(template);
		}
		return template;
	}

	/// <summary>
	/// One pass of token resolution. It first rewrites traditional and Japanese token spellings and
	/// traditional characters into the simplified forms used as keys. Then it replaces each {name}
	/// with its translation. Placeholders starting with a digit and empty braces are kept, and an
	/// unclosed '{' is copied.
	/// </summary>
	private string ResolveTokensOnce(string input)
	{
		if (string.IsNullOrEmpty(input))
		{
			return input;
		}
		input = input.Replace("{詞_", "{词_").Replace("{詞條_", "{词条_")
			.Replace("{詞条_", "{词条_");
		input = input.Replace("{ダメージ}", "{词_伤害}").Replace("{詞_クリティカル率}", "{词_暴击率}")
			.Replace("{クリティカル率}", "{词_暴击率}");
		input = input.Replace("{技能_投擲}", "{技能_投掷}").Replace("{技能_召喚}", "{技能_召唤}")
			.Replace("{技能_戰吼}", "{技能_战吼}")
			.Replace("{技能_手裏劍}", "{技能_手里剑}");
		// These replacements apply to the whole text, not only to tokens.
		input = input.Replace("傷害", "伤害").Replace("持續", "持续").Replace("冷卻", "冷却").Replace("範圍", "范围")
			.Replace("暴擊率", "暴击率")
			.Replace("護盾", "护盾")
			.Replace("機率", "概率")
			.Replace("穿透", "穿透")
			.Replace("移速", "移速")
			.Replace("生命", "生命")
			.Replace("投擲", "投掷")
			.Replace("召喚", "召唤")
			.Replace("戰吼", "战吼")
			.Replace("手裏劍", "手里剑")
			.Replace("數量", "数量")
			.Replace("攻擊", "攻击")
			.Replace("防禦", "防御")
			.Replace("減少", "减少")
			.Replace("溢出", "溢出")
			.Replace("戰", "战")
			.Replace("氣", "气")
			.Replace("劍", "剑")
			.Replace("陣", "阵")
			.Replace("風", "风")
			.Replace("擊", "击")
			.Replace("衝", "冲")
			.Replace("盪", "荡")
			.Replace("脈", "脉")
			.Replace("護", "护")
			.Replace("體", "体")
			.Replace("癒", "愈")
			.Replace("煉", "炼")
			.Replace("藥", "药")
			.Replace("劑", "剂");
		// Tracks whether any token was replaced; if none was, the normalized text is returned.
		bool flag = false;
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(input.Length);
		for (int i = 0; i < input.Length; i++)
		{
			char c = input[i];
			if (c != '{')
			{
				stringBuilder.Append(c);
				continue;
			}
			int num = input.IndexOf('}', i + 1);
			if (num < 0)
			{
				stringBuilder.Append(c);
				continue;
			}
			string text = input.Substring(i + 1, num - i - 1);
			if (string.IsNullOrEmpty(text) || char.IsDigit(text[0]))
			{
				stringBuilder.Append(input, i, num - i + 1);
				i = num;
				continue;
			}
			string text2;
			// A 词_ token is translated directly, else the same word is tried under 角色面板_, 通用_ and
			// 通用描述_, else ResolveMissingTokenFallback is used.
			if (text.StartsWith("词_"))
			{
				text2 = LocalizationManager.GetTranslation(text);
				if (string.IsNullOrEmpty(text2) || text2 == text)
				{
					string text3 = text.Substring(2);
					string[] array = new string[3] { "角色面板_", "通用_", "通用描述_" };
					foreach (string text4 in array)
					{
						string text5 = text4 + text3;
						string translation = LocalizationManager.GetTranslation(text5);
						if (!string.IsNullOrEmpty(translation) && translation != text5)
						{
							text2 = translation;
							break;
						}
					}
				}
				if (string.IsNullOrEmpty(text2) || text2 == text)
				{
					text2 = ResolveMissingTokenFallback(text);
				}
			}
			else
			{
				text2 = LocalizationManager.GetTranslation(text);
				// When another token misses: a 技能_ name is retried through ChineseNameToKeyMap,
				// and 通用描述_, 通用_ and 角色面板_ tokens vanish. Everything else goes to the fallback
				// table, so an unresolved token becomes empty text unless the fallback supplies
				// some.
				if (string.IsNullOrEmpty(text2) || !(text2 != text))
				{
					if (text.StartsWith("技能_"))
					{
						string key = text.Substring(3);
						if (ChineseNameToKeyMap.TryGetValue(key, out var value))
						{
							text2 = LocalizationManager.GetTranslation(value);
							if (string.IsNullOrEmpty(text2) || text2 == value)
							{
								text2 = string.Empty;
							}
						}
						else
						{
							text2 = string.Empty;
						}
					}
					else if (text.StartsWith("通用描述_"))
					{
						text2 = string.Empty;
					}
					else if (text.StartsWith("通用_"))
					{
						text2 = string.Empty;
					}
					else if (text.StartsWith("角色面板_"))
					{
						text2 = string.Empty;
					}
					else
					{
						text2 = ((!text.StartsWith("词条_")) ? ResolveMissingTokenFallback(text) : ResolveMissingTokenFallback(text));
					}
				}
			}
			stringBuilder.Append(text2);
			flag = true;
			i = num;
		}
		if (!flag)
		{
			return input;
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Returns the TokenFallbacks text for the current language, else the English column, else
	/// column 0. Without a table entry, a Chinese language gets the token minus its prefix ('词条_X'
	/// gives 'X'), and other languages get empty.
	/// </summary>
	private string ResolveMissingTokenFallback(string token)
	{
		if (string.IsNullOrEmpty(token))
		{
			return string.Empty;
		}
		if (TokenFallbacks.TryGetValue(token, out var value) && value != null && value.Length != 0)
		{
			int currentLanguageFallbackIndex = GetCurrentLanguageFallbackIndex();
			if (currentLanguageFallbackIndex >= 0 && currentLanguageFallbackIndex < value.Length && !string.IsNullOrEmpty(value[currentLanguageFallbackIndex]))
			{
				return value[currentLanguageFallbackIndex];
			}
			if (value.Length > 1 && !string.IsNullOrEmpty(value[1]))
			{
				return value[1];
			}
			return value[0] ?? string.Empty;
		}
		if (IsChineseLanguage())
		{
			if (token.StartsWith("词条_"))
			{
				return token.Substring(3);
			}
			if (token.StartsWith("词_"))
			{
				return token.Substring(2);
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Column index for TokenFallbacks. Traditional Chinese is tested before generic Chinese
	/// because a name like 'Chinese (Traditional)' matches both. Unknown or empty names use English
	/// (1).
	/// </summary>
	private int GetCurrentLanguageFallbackIndex()
	{
		string currentLanguage = LocalizationManager.CurrentLanguage;
		if (string.IsNullOrEmpty(currentLanguage))
		{
			return 1;
		}
		if (currentLanguage.Contains("Korean") || currentLanguage.Contains("한국어") || currentLanguage == "ko")
		{
			return 3;
		}
		if (currentLanguage.Contains("Japanese") || currentLanguage.Contains("日本語") || currentLanguage == "ja")
		{
			return 2;
		}
		if (currentLanguage.Contains("繁體") || currentLanguage.Contains("Traditional") || currentLanguage == "zh-TW")
		{
			return 4;
		}
		if (currentLanguage.Contains("Chinese") || currentLanguage.Contains("中文") || currentLanguage.Contains("简体") || currentLanguage == "zh")
		{
			return 0;
		}
		return 1;
	}

	/// <summary>
	/// Language tests match substrings of I2's current language name or exact short codes.
	/// </summary>
	private bool IsCJKLanguage()
	{
		string currentLanguage = LocalizationManager.CurrentLanguage;
		if (string.IsNullOrEmpty(currentLanguage))
		{
			return false;
		}
		return currentLanguage.Contains("Chinese") || currentLanguage.Contains("Japanese") || currentLanguage.Contains("Korean") || currentLanguage.Contains("中文") || currentLanguage.Contains("日本語") || currentLanguage.Contains("한국어") || currentLanguage.Contains("简体") || currentLanguage.Contains("繁體") || currentLanguage == "zh" || currentLanguage == "ja" || currentLanguage == "ko";
	}

	private bool IsChineseLanguage()
	{
		string currentLanguage = LocalizationManager.CurrentLanguage;
		if (string.IsNullOrEmpty(currentLanguage))
		{
			return false;
		}
		return currentLanguage.Contains("Chinese") || currentLanguage.Contains("中文") || currentLanguage.Contains("简体") || currentLanguage.Contains("繁體") || currentLanguage == "zh";
	}

	private bool IsJapaneseLanguage()
	{
		string currentLanguage = LocalizationManager.CurrentLanguage;
		if (string.IsNullOrEmpty(currentLanguage))
		{
			return false;
		}
		return currentLanguage.Contains("Japanese") || currentLanguage.Contains("日本語") || currentLanguage == "ja";
	}

	private bool IsKoreanLanguage()
	{
		string currentLanguage = LocalizationManager.CurrentLanguage;
		if (string.IsNullOrEmpty(currentLanguage))
		{
			return false;
		}
		return currentLanguage.Contains("Korean") || currentLanguage.Contains("한국어") || currentLanguage == "ko";
	}

	/// <summary>
	/// True for any character in the hiragana or katakana blocks.
	/// </summary>
	private bool HasKana(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		foreach (char c in text)
		{
			if ((c >= '\u3040' && c <= '\u309f') || (c >= '\u30a0' && c <= '\u30ff'))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True for any character in the Hangul syllables block.
	/// </summary>
	private bool HasHangul(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		foreach (char c in text)
		{
			if (c >= '\uac00' && c <= '\ud7af')
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Translation of the key, or empty when it is missing or only echoes the key.
	/// </summary>
	private string GetI2OrEnglishOrKey(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return "";
		}
		string translation = LocalizationManager.GetTranslation(key);
		if (!string.IsNullOrEmpty(translation) && translation != key)
		{
			return translation;
		}
		return "";
	}

	/// <summary>
	/// Returns the translation of the key, or empty when it is missing or echoes the key.
	/// </summary>
	private string TranslationOrRaw(string key, string raw)
	{
		if (string.IsNullOrEmpty(key))
		{
			return "";
		}
		string translation = LocalizationManager.GetTranslation(key);
		if (!string.IsNullOrEmpty(translation) && translation != key)
		{
			return translation;
		}
		return "";
	}

	/// <summary>
	/// Trims the key and accepts any non-empty translation, even one equal to the key; empty
	/// otherwise.
	/// </summary>
	private string TryTranslateTermStrict(string key)
	{
		if (string.IsNullOrWhiteSpace(key))
		{
			return "";
		}
		key = key.Trim();
		if (LocalizationManager.TryGetTranslation(key, out var Translation, FixForRTL: false) && !string.IsNullOrEmpty(Translation))
		{
			return Translation;
		}
		return "";
	}

	/// <summary>
	/// Logs an error once per node id and stage; a null talent is ignored.
	/// </summary>
	private void LogMissingTalentNameOnce(天赋 t, string stage, string reason)
	{
		if (t != null)
		{
			string text = (string.IsNullOrEmpty(t.天赋名称) ? "(null)" : t.天赋名称);
			string item = text + "|" + stage;
			if (!已记录缺失标题.Contains(item))
			{
				已记录缺失标题.Add(item);
				Debug.LogError($"[天赋提示框] 天赋名称缺失: nodeId={text}, titleLocKey={t.标题本地化Key}, skillName={t.对应技能名}, type={t.类型}, stage={stage}, reason={reason}");
			}
		}
	}

	private void LogMissingTalentDescOnce(天赋 t, string stage, string reason)
	{
		if (t != null)
		{
			string text = (string.IsNullOrEmpty(t.天赋名称) ? "(null)" : t.天赋名称);
			string item = text + "|" + stage;
			if (!已记录缺失描述.Contains(item))
			{
				已记录缺失描述.Add(item);
				Debug.LogError($"[天赋提示框] 天赋描述缺失: nodeId={text}, titleLocKey={t.标题本地化Key}, descLocKey={t.天赋描述}, skillName={t.对应技能名}, type={t.类型}, lang={LocalizationManager.CurrentLanguage}, stage={stage}, reason={reason}");
			}
		}
	}

	/// <summary>
	/// Returns the text unchanged when it has no Han characters, which is always the case in CJK
	/// languages. Otherwise it returns the first Han-free translation of the text as a key or under
	/// 天赋_, 技能_, 通用_ or 词_, with tokens resolved. Empty if none.
	/// </summary>
	private string GetBestTranslation(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return "";
		}
		if (!ContainsChinese(text))
		{
			return text;
		}
		if (text.StartsWith("天赋_") || text.StartsWith("技能_"))
		{
			string translation = LocalizationManager.GetTranslation(text);
			if (!string.IsNullOrEmpty(translation) && translation != text && !ContainsChinese(translation))
			{
				return ResolveWordTokens(translation);
			}
		}
		string[] array = new string[4] { "天赋_", "技能_", "通用_", "词_" };
		foreach (string text2 in array)
		{
			string text3 = text2 + text;
			string translation2 = LocalizationManager.GetTranslation(text3);
			if (!string.IsNullOrEmpty(translation2) && translation2 != text3 && !ContainsChinese(translation2))
			{
				return ResolveWordTokens(translation2);
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Replaces each run of Han characters by TryLocalizeChinese, which yields empty on a miss. It
	/// acts only when the language is CJK but neither Chinese nor Japanese, which leaves the Korean
	/// names.
	/// </summary>
	private string CleanChineseForCJK(string text)
	{
		if (string.IsNullOrEmpty(text) || !IsCJKLanguage() || IsChineseLanguage() || IsJapaneseLanguage())
		{
			return text;
		}
		if (!HasRawChineseChars(text))
		{
			return text;
		}
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length)
		{
			char c = text[i];
			if ((c >= '一' && c <= '鿿') || (c >= '㐀' && c <= '䶿'))
			{
				int startIndex = i;
				// A run may extend over '·' and '・', so 'A·B' is looked up as one term.
				for (; i < text.Length && ((text[i] >= '一' && text[i] <= '鿿') || (text[i] >= '㐀' && text[i] <= '䶿') || text[i] == '·' || text[i] == '・'); i++)
				{
				}
				string chinese = text.Substring(startIndex, i - startIndex);
				stringBuilder.Append(TryLocalizeChinese(chinese));
			}
			else
			{
				stringBuilder.Append(c);
				i++;
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Looks the run up under seven prefixes, with the bare text second. In non-Chinese CJK
	/// languages any translation is taken; otherwise only a Han-free one. Empty if none.
	/// </summary>
	private string TryLocalizeChinese(string chinese)
	{
		if (string.IsNullOrEmpty(chinese))
		{
			return chinese;
		}
		bool flag = IsCJKLanguage() && !IsChineseLanguage();
		string[] array = new string[7] { "技能_", "", "词_", "天赋_", "角色面板_", "通用_", "通用描述_" };
		foreach (string text in array)
		{
			string text2 = text + chinese;
			string translation = LocalizationManager.GetTranslation(text2);
			if (!string.IsNullOrEmpty(translation) && translation != text2)
			{
				if (flag)
				{
					return translation;
				}
				if (!HasRawChineseChars(translation))
				{
					return translation;
				}
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Always false in CJK languages; HasRawChineseChars is the check that ignores the language.
	/// </summary>
	private bool ContainsChinese(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		if (IsCJKLanguage())
		{
			return false;
		}
		foreach (char c in text)
		{
			if (c >= '一' && c <= '鿿')
			{
				return true;
			}
			if (c >= '㐀' && c <= '䶿')
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True for any character in the CJK Unified Ideographs or Extension A blocks.
	/// </summary>
	private bool HasRawChineseChars(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		foreach (char c in text)
		{
			if (c >= '一' && c <= '鿿')
			{
				return true;
			}
			if (c >= '㐀' && c <= '䶿')
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Keeps Han-free text, and all text in CJK languages. Otherwise only a Han-free translation of
	/// a 天赋_/技能_ key survives, else the result is empty.
	/// </summary>
	private string SanitizeChineseText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		if (!ContainsChinese(text))
		{
			return text;
		}
		if (text.StartsWith("天赋_") || text.StartsWith("技能_"))
		{
			string translation = LocalizationManager.GetTranslation(text);
			if (!string.IsNullOrEmpty(translation) && translation != text && !ContainsChinese(translation))
			{
				return ResolveWordTokens(translation);
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Expands '，间+' to '，持续时间+', swaps 分身伤害 for 技能伤害 and drops 每级 wording. It then collapses runs
	/// of two or more spaces or tabs into one space while keeping newlines, merges doubled
	/// full-width commas and trims.
	/// </summary>
	private string CleanupTalentDescText(string input)
	{
		if (string.IsNullOrEmpty(input))
		{
			return input;
		}
		string text = input.Replace("，间+", "，持续时间+").Replace(",间+", "，持续时间+").Replace("分身伤害", "技能伤害")
			.Replace("（每级）", "")
			.Replace("(每级)", "")
			.Replace("（每级", "（")
			.Replace("每级）", "）")
			.Replace("每级", "");
		text = Regex.Replace(text, "[^\\S\\r\\n]{2,}", " ");
		text = text.Replace("，，", "，");
		return text.Trim();
	}

	/// <summary>
	/// Turns raw Chinese into token form. Traditional spellings are first mapped to simplified
	/// ones, then every _wordTokenMap word becomes {词_token}. Finally full-width punctuation
	/// becomes ASCII, and per-point markers become '/Pt'.
	/// </summary>
	private string TokenizeRawChinese(string raw)
	{
		if (string.IsNullOrEmpty(raw))
		{
			return raw;
		}
		string text = raw;
		text = text.Replace("傷害", "伤害").Replace("持續", "持续").Replace("冷卻", "冷却").Replace("範圍", "范围")
			.Replace("暴擊率", "暴击率")
			.Replace("暴擊傷害", "暴击伤害")
			.Replace("護盾", "护盾")
			.Replace("機率", "概率")
			.Replace("減少", "减少")
			.Replace("數量", "数量")
			.Replace("體力", "体力");
		for (int i = 0; i < _wordTokenMap.Length; i++)
		{
			text = text.Replace(_wordTokenMap[i][0], "\uFFF0" + i + "\uFFF1");
		}
		for (int j = 0; j < _wordTokenMap.Length; j++)
		{
			text = text.Replace("\uFFF0" + j + "\uFFF1", "{词_" + _wordTokenMap[j][1] + "}");
		}
		text = text.Replace("，", ", ").Replace("。", ".").Replace("（", "(")
			.Replace("）", ")");
		text = text.Replace("/点", "/Pt").Replace("每点", "/Pt");
		return text;
	}

	/// <summary>
	/// Panel name for an attribute. Unlisted values use the key 角色面板_&lt;enum name&gt;, which
	/// callers treat as missing when the lookup only echoes it.
	/// </summary>
	private string GetAttrName(天赋.天赋加成属性 attr)
	{
		switch (attr)
		{
		case 天赋.天赋加成属性.hp:
			return LocalizationManager.GetTranslation("通用_生命值");
		case 天赋.天赋加成属性.hp回复:
			return LocalizationManager.GetTranslation("通用描述_生命回复");
		case 天赋.天赋加成属性.mp:
			return LocalizationManager.GetTranslation("通用_魔法值");
		case 天赋.天赋加成属性.mp回复:
			return LocalizationManager.GetTranslation("通用描述_魔法回复");
		case 天赋.天赋加成属性.技能等级上限:
			return LocalizationManager.GetTranslation("天赋_学识");
		case 天赋.天赋加成属性.移动速度:
			return LocalizationManager.GetTranslation("角色面板_移动速度");
		case 天赋.天赋加成属性.吸血:
			return LocalizationManager.GetTranslation("角色面板_吸血");
		case 天赋.天赋加成属性.魔法伤害:
			return LocalizationManager.GetTranslation("角色面板_魔法攻击");
		case 天赋.天赋加成属性.物理伤害:
			return LocalizationManager.GetTranslation("角色面板_物理攻击");
		case 天赋.天赋加成属性.暴击概率:
			return LocalizationManager.GetTranslation("角色面板_暴击率");
		default:
			return LocalizationManager.GetTranslation("角色面板_" + attr.ToString());
		}
	}

	/// <summary>
	/// A float value takes priority over an integer: float × 倍率, then ×100 and '%' when stored as a
	/// percentage. Cooldown reduction always shows its magnitude, and '+' is added unless the value
	/// is negative, which keeps its own '-'. Examples: 0.05 as a percentage with 倍率 2 gives '+10%',
	/// and int 3 with 倍率 2 gives '+6'; the integer path never adds '%'.
	/// </summary>
	private string FormatAttrValue(天赋.天赋加成属性 attr, int intVal, float floatVal, int 倍率, bool isPercentStored)
	{
		bool flag = attr == 天赋.天赋加成属性.冷却缩减;
		if (floatVal != 0f)
		{
			float num = floatVal * (float)倍率;
			if (isPercentStored)
			{
				num *= 100f;
			}
			if (flag)
			{
				num = Mathf.Abs(num);
			}
			return ((num < 0f) ? "" : "+") + num.ToString("0.##") + (isPercentStored ? "%" : "");
		}
		int num2 = intVal * 倍率;
		if (flag)
		{
			num2 = Mathf.Abs(num2);
		}
		return ((num2 < 0) ? "" : "+") + num2;
	}

	/// <summary>
	/// Rank letter from required points; anything outside 1..6, including 0, is 'SR'.
	/// </summary>
	private string 获取等级字母(int 要求点数)
	{
		return 要求点数 switch
		{
			1 => "E", 
			2 => "C", 
			3 => "B", 
			4 => "A", 
			5 => "S", 
			6 => "SS", 
			_ => "SR", 
		};
	}

	/// <summary>
	/// Title color hex for the same ranks, used inside a TMP color tag; values outside 1..6 get
	/// FF00CF.
	/// </summary>
	private string 获取等级颜色Hex(int 要求点数)
	{
		return 要求点数 switch
		{
			1 => "FFFFFF", 
			2 => "ADF354", 
			3 => "A0E2FF", 
			4 => "EEC9F9", 
			5 => "F5C24D", 
			6 => "FF6266", 
			_ => "FF00CF", 
		};
	}
}
