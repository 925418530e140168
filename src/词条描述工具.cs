/*
 * Builds the encyclopedia preview text for a 词条base entry from localized templates and fills
 * numeric placeholders with single values or "min~max" ranges. 获取图鉴预览描述 is the main path. It tries
 * type-specific builders first, then a raw localized template found by 获取图鉴预览原始描述 and filled by
 * 格式化图鉴描述模板, then a per-type fallback, and it ends by collapsing doubled percent signs. Numbers
 * come from the optional 词条数值范围配置 entry when its 覆盖 flags are set, else from the entry's own
 * fields, else from 词条base.获取饰品与副手词条中位数值.
 */
using System;
using System.Text.RegularExpressions;
using I2.Loc;
using UnityEngine;

public static class 词条描述工具
{
	/// <summary>
	/// Suffixes appended to the entry name to form fallback localization keys, tried in array
	/// order: name X yields "X描述" and then "X特效".
	/// </summary>
	private static readonly string[] 描述后缀 = new string[2] { "描述", "特效" };

	/// <summary>
	/// Matches text made only of whitespace, braces, digits, x/X, arithmetic signs, parentheses,
	/// '.', ',' and half- or full-width percent. For example "{0}*x+5%" matches, so a description
	/// with no words is treated as a bare formula.
	/// </summary>
	private static readonly Regex 纯公式描述正则 = new Regex("^[\\s\\{\\}0-9xX+\\-*/().,%％]+$", RegexOptions.Compiled);

	/// <summary>
	/// Returns the first localized text that passes 是有效描述文本, trying the config's 游戏描述 key, then
	/// name+"描述", then name+"特效", then 词条.词条描述. The result is unformatted, so its placeholders are
	/// still present.
	/// </summary>
	public static string 获取图鉴预览原始描述(词条base 词条)
	{
		if (词条 == null)
		{
			return string.Empty;
		}
		if (词条.词条名称 == "词条_幸运星")
		{
			string 幸运星描述 = 获取候选描述(string.Empty, 词条);
			if (!string.IsNullOrWhiteSpace(幸运星描述))
			{
				return 幸运星描述;
			}
		}
		// 获取配置 may give null; 配置项 then stays null, the 游戏描述 key becomes null, and 获取候选描述 skips it
		// through its blank check.
		词条数值范围配置 配置 = 词条数值范围配置.获取配置();
		词条数值范围配置.词条范围项 配置项 = ((配置 != null) ? 配置.获取词条范围项(词条.词条名称) : null);
		string 描述 = 获取候选描述(配置项?.游戏描述, 词条);
		if (!string.IsNullOrWhiteSpace(描述))
		{
			return 描述;
		}
		for (int 后缀下标 = 0; 后缀下标 < 描述后缀.Length; 后缀下标++)
		{
			描述 = 获取候选描述(词条.词条名称 + 描述后缀[后缀下标], 词条);
			if (!string.IsNullOrWhiteSpace(描述))
			{
				return 描述;
			}
		}
		return 获取候选描述(词条.词条描述, 词条);
	}

	/// <summary>
	/// Produces the final display text: dedicated builders for 特殊效果 and 属性增伤, then the formatted
	/// raw template, then 生成图鉴兜底描述.
	/// </summary>
	public static string 获取图鉴预览描述(词条base 词条)
	{
		if (词条 == null)
		{
			return string.Empty;
		}
		词条数值范围配置 配置 = 词条数值范围配置.获取配置();
		词条数值范围配置.词条范围项 配置项 = ((配置 != null) ? 配置.获取词条范围项(词条.词条名称) : null);
		// For special effects the explicit template is tried first; 生成显式特殊效果预览描述 returns empty for
		// the nine names that have hand-built text, so those fall through to 生成特殊效果预览描述.
		if (词条.类型 == 词条base.词条类型.特殊效果)
		{
			string 显式专用描述 = 生成显式特殊效果预览描述(词条, 配置项);
			if (!string.IsNullOrWhiteSpace(显式专用描述))
			{
				return 清理重复百分号(显式专用描述);
			}
			string 兜底专用描述 = 生成特殊效果预览描述(词条, 配置项);
			if (!string.IsNullOrWhiteSpace(兜底专用描述))
			{
				return 清理重复百分号(兜底专用描述);
			}
		}
		if (词条.类型 == 词条base.词条类型.属性增伤)
		{
			string 属性增伤专用描述 = 生成属性增伤预览描述(词条, 配置项);
			if (!string.IsNullOrWhiteSpace(属性增伤专用描述))
			{
				return 清理重复百分号(属性增伤专用描述);
			}
		}
		string 原始描述 = 获取图鉴预览原始描述(词条);
		string 描述 = string.Empty;
		// A formula-only raw template is skipped, because filling it would leave a string of bare
		// numbers.
		if (!string.IsNullOrWhiteSpace(原始描述) && !是纯公式描述(原始描述))
		{
			描述 = 格式化图鉴描述模板(原始描述, 词条, 配置项);
		}
		if (string.IsNullOrWhiteSpace(描述))
		{
			描述 = 生成图鉴兜底描述(词条, 配置项);
		}
		// Every non-null return path runs this, since a template can put "%" after a placeholder
		// whose filled text already ends in "%".
		return 清理重复百分号(描述);
	}

	/// <summary>
	/// A blank key returns empty without a lookup; otherwise the translation is returned only if it
	/// passes the validity checks.
	/// </summary>
	private static string 获取候选描述(string 候选, 词条base 词条)
	{
		if (string.IsNullOrWhiteSpace(候选))
		{
			return string.Empty;
		}
		string 翻译 = LocalizationManager.GetTranslation(候选);
		if (是有效描述文本(翻译, 候选, 词条))
		{
			return 翻译;
		}
		return string.Empty;
	}

	/// <summary>
	/// Rejects blank text, text with a known placeholder marker, text equal to the entry's name,
	/// and a key returned unchanged.
	/// </summary>
	private static bool 是有效描述文本(string 文本, string 候选, 词条base 词条)
	{
		if (string.IsNullOrWhiteSpace(文本))
		{
			return false;
		}
		if (包含无效描述标记(文本))
		{
			return false;
		}
		if (看起来像名称(文本, 词条))
		{
			return false;
		}
		// Unchanged text is rejected only when the key looks like a key. A key without "_" and
		// without a 描述/特效 ending, such as literal text stored in 词条描述, is accepted as-is.
		if (文本 == 候选 && 看起来像未翻译键(候选))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses the translated name, or the raw name when the translation is blank or equals the key.
	/// It compares the trimmed text ordinally against both.
	/// </summary>
	private static bool 看起来像名称(string 文本, 词条base 词条)
	{
		if (词条 == null || string.IsNullOrWhiteSpace(文本))
		{
			return false;
		}
		string 名称翻译 = LocalizationManager.GetTranslation(词条.词条名称);
		if (string.IsNullOrWhiteSpace(名称翻译) || 名称翻译 == 词条.词条名称)
		{
			名称翻译 = 词条.词条名称;
		}
		string 清洗文本 = 文本.Trim();
		return string.Equals(清洗文本, 名称翻译.Trim(), StringComparison.Ordinal) || string.Equals(清洗文本, 词条.词条名称.Trim(), StringComparison.Ordinal);
	}

	private static bool 看起来像未翻译键(string 文本)
	{
		if (string.IsNullOrWhiteSpace(文本))
		{
			return false;
		}
		// Heuristic: an underscore or a 描述/特效 ending marks a string as a localization key, not
		// prose.
		return 文本.Contains("_", StringComparison.Ordinal) || 文本.EndsWith("描述", StringComparison.Ordinal) || 文本.EndsWith("特效", StringComparison.Ordinal);
	}

	private static bool 包含无效描述标记(string 文本)
	{
		if (string.IsNullOrWhiteSpace(文本))
		{
			return false;
		}
		// Fixed marker substrings mark text as placeholder content that must not be shown.
		return 文本.Contains("未找到描述", StringComparison.Ordinal) || 文本.Contains("待策划调整", StringComparison.Ordinal) || 文本.Contains("默认占位", StringComparison.Ordinal) || 文本.Contains("自动补齐默认覆盖参数", StringComparison.Ordinal);
	}

	private static string 格式化图鉴描述模板(string 模板, 词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		if (string.IsNullOrWhiteSpace(模板))
		{
			return string.Empty;
		}
		// Each {n} with an optional trailing % or ％ is replaced as a whole. With 属性增伤百分比 0.15 and
		// no override, "{0}%" becomes "15%", so the template's own sign is not doubled. With an
		// override range of (0.1, 0.2) it becomes "10~20%".
		string 结果 = Regex.Replace(模板, "\\{(\\d+)\\}([%％])?", delegate(Match m)
		{
			if (!int.TryParse(m.Groups[1].Value, out var 占位索引))
			{
				return m.Value;
			}
			bool 带百分号 = m.Groups[2].Success;
			string 文本 = 获取图鉴占位符文本(词条, 配置项, 占位索引, 带百分号);
			// A blank replacement keeps the original token, so the unresolved-placeholder check
			// below rejects the whole description.
			return string.IsNullOrWhiteSpace(文本) ? m.Value : 文本;
		});
		// Any leftover {0}–{4} or "{}", a formula-only result, or an "x*x" fragment makes the
		// result empty, so callers move on to their next fallback.
		if (包含未解析描述占位符(结果) || 是纯公式描述(结果) || 是明显不可读描述(结果))
		{
			return string.Empty;
		}
		return 结果;
	}

	private static string 获取图鉴占位符文本(词条base 词条, 词条数值范围配置.词条范围项 配置项, int 占位索引, bool 带百分号)
	{
		// For 额外获得 entries, 0 is the percentage, 1 and 4 are the resource text, and 2 and 3 are
		// the integer count. Any other index yields empty, which keeps the token.
		if (词条 != null && 词条.类型 == 词条base.词条类型.额外获得)
		{
			return 占位索引 switch
			{
				0 => 获取数值占位符文本(配置项?.覆盖属性增伤百分比 ?? false, 配置项?.属性增伤百分比范围 ?? default(Vector2), 获取图鉴预览属性增伤(词条, 配置项), 是整数: false, 带百分号), 
				1 => 获取图鉴预览上下文文本(词条), 
				2 => 获取数值占位符文本(配置项?.覆盖额外获得数量 ?? false, 配置项?.额外获得数量范围 ?? default(Vector2Int), 获取图鉴预览额外数量(词条, 配置项), 是整数: true, 带百分号), 
				3 => 获取数值占位符文本(配置项?.覆盖额外获得数量 ?? false, 配置项?.额外获得数量范围 ?? default(Vector2Int), 获取图鉴预览额外数量(词条, 配置项), 是整数: true, 带百分号), 
				4 => 获取图鉴预览上下文文本(词条), 
				_ => string.Empty, 
			};
		}
		// For other types, the meaning of index 0 depends on the entry name; null selects the
		// default 属性增伤 value.
		string 特殊效果零号字段 = ((词条 != null) ? 获取特殊词条零号字段(词条.词条名称) : null);
		string str = 占位索引 switch
		{
			0 => 特殊效果零号字段 switch
			{
				"自定义浮点一_整数" => 获取离散自定义浮点一范围文本(词条, 配置项, 带百分号), 
				"自定义浮点一_浮点" => 获取数值占位符文本(配置项?.覆盖自定义浮点一 ?? false, 配置项?.自定义浮点一范围 ?? default(Vector2), 获取图鉴预览自定义浮点一_强制中位值(词条), 是整数: false, 带百分号), 
				"额外获得数量" => 获取数值占位符文本(配置项?.覆盖额外获得数量 ?? false, 配置项?.额外获得数量范围 ?? default(Vector2Int), 获取图鉴预览额外数量(词条, 配置项), 是整数: true, 带百分号), 
				_ => 获取数值占位符文本(配置项?.覆盖属性增伤百分比 ?? false, 配置项?.属性增伤百分比范围 ?? default(Vector2), 获取图鉴预览属性增伤(词条, 配置项), 是整数: false, 带百分号), 
			}, 
			1 => 获取数值占位符文本(配置项?.覆盖自定义浮点一 ?? false, 配置项?.自定义浮点一范围 ?? default(Vector2), 获取图鉴预览自定义浮点一(词条, 配置项), 是整数: false, 带百分号), 
			2 => 获取数值占位符文本(配置项?.覆盖自定义浮点二 ?? false, 配置项?.自定义浮点二范围 ?? default(Vector2), 获取图鉴预览自定义浮点二(词条, 配置项), 是整数: false, 带百分号), 
			3 => 获取数值占位符文本(配置项?.覆盖额外获得数量 ?? false, 配置项?.额外获得数量范围 ?? default(Vector2Int), 获取图鉴预览额外数量(词条, 配置项), 是整数: true, 带百分号), 
			4 => 获取图鉴预览上下文文本(词条), 
			_ => string.Empty, 
		};
		return str;
	}

	/// <summary>
	/// The returned tags must match the case labels in 获取图鉴占位符文本 exactly, otherwise index 0 falls
	/// back to 属性增伤.
	/// </summary>
	private static string 获取特殊词条零号字段(string 词条名称)
	{
		string text;
		switch (词条名称)
		{
		case "饰品_贤者之石":
			text = "自定义浮点一_整数";
			break;
		case "饰品_永恒之戒":
			text = "自定义浮点一_整数";
			break;
		case "饰品_血月徽章":
			text = "自定义浮点一_浮点";
			break;
		case "副手_灵魂灯笼":
			text = "额外获得数量";
			break;
		default:
			text = null;
			break;
		}
		return text;
	}

	/// <summary>
	/// Ignores both the config and the entry's own field and reads only the median table by name.
	/// </summary>
	private static float 获取图鉴预览自定义浮点一_强制中位值(词条base 词条)
	{
		if (词条 == null)
		{
			return 0f;
		}
		词条base.获取饰品与副手词条中位数值(词条.词条名称, out var _, out var 自定义浮点一, out var _, out var _);
		return 自定义浮点一;
	}

	/// <summary>
	/// A config override range wins. Otherwise two names get fixed integer ranges and others show
	/// the rounded median. 饰品_永恒之戒 prints "2~7", or "2~7%" with a sign, because integers are not
	/// scaled by 100.
	/// </summary>
	private static string 获取离散自定义浮点一范围文本(词条base 词条, 词条数值范围配置.词条范围项 配置项, bool 带百分号)
	{
		if (配置项 != null && 配置项.覆盖自定义浮点一)
		{
			return 获取数值占位符文本(使用范围: true, 配置项.自定义浮点一范围, 0f, 是整数: true, 带百分号);
		}
		if (词条 == null)
		{
			return 获取数值占位符文本(使用范围: false, default(Vector2), 0f, 是整数: true, 带百分号);
		}
		string 词条名称 = 词条.词条名称;
		string text = 词条名称;
		if (!(text == "饰品_贤者之石"))
		{
			if (text == "饰品_永恒之戒")
			{
				return 格式化范围文本(2f, 7f, 是整数: true, 带百分号);
			}
			return 获取数值占位符文本(使用范围: false, default(Vector2), 获取图鉴预览自定义浮点一_强制中位值(词条), 是整数: true, 带百分号);
		}
		return 格式化范围文本(1f, 4f, 是整数: true, 带百分号);
	}

	/// <summary>
	/// A range prints as text; otherwise the single value prints raw, or scaled with "%" appended
	/// when the template had a percent sign.
	/// </summary>
	private static string 获取数值占位符文本(bool 使用范围, Vector2 范围, float 默认平均值, bool 是整数, bool 带百分号)
	{
		if (使用范围)
		{
			return 格式化范围文本(范围.x, 范围.y, 是整数, 带百分号);
		}
		return (!带百分号) ? 格式化描述参数原值(默认平均值, 是整数) : (格式化描述参数百分值(默认平均值, 是整数) + "%");
	}

	/// <summary>
	/// Equal formatted ends collapse into one value: (0.1, 0.2) with percent gives "10~20%", and
	/// (0.2, 0.2) gives "20%".
	/// </summary>
	private static string 格式化范围文本(float 最小值, float 最大值, bool 是整数, bool 带百分号)
	{
		if (带百分号)
		{
			string 最小值文本2 = 格式化描述参数百分值(最小值, 是整数);
			string 最大值文本2 = 格式化描述参数百分值(最大值, 是整数);
			if (!(最小值文本2 == 最大值文本2))
			{
				return 最小值文本2 + "~" + 最大值文本2 + "%";
			}
			return 最小值文本2 + "%";
		}
		string 最小值文本 = 格式化描述参数原值(最小值, 是整数);
		string 最大值文本 = 格式化描述参数原值(最大值, 是整数);
		if (!(最小值文本 == 最大值文本))
		{
			return 最小值文本 + "~" + 最大值文本;
		}
		return 最小值文本;
	}

	/// <summary>
	/// Fallback chosen by entry type; types not listed produce an empty string.
	/// </summary>
	private static string 生成图鉴兜底描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		if (词条 == null)
		{
			return string.Empty;
		}
		string result;
		switch (词条.类型)
		{
		case 词条base.词条类型.属性增伤:
			result = 生成属性增伤预览描述(词条, 配置项);
			break;
		case 词条base.词条类型.额外获得:
			result = 生成额外获得预览描述(词条, 配置项);
			break;
		case 词条base.词条类型.BUFF增伤:
			result = 生成Buff增伤预览描述(词条, 配置项);
			break;
		case 词条base.词条类型.吸血:
			result = 生成吸血预览描述(词条, 配置项);
			break;
		case 词条base.词条类型.特殊效果:
			result = 生成特殊效果预览描述(词条, 配置项);
			break;
		default:
			result = string.Empty;
			break;
		}
		return result;
	}

	private static string 生成属性增伤预览描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		float 增伤值 = 获取图鉴预览属性增伤(词条, 配置项);
		// 词条_圣光强化 uses its own template with the value scaled by 100. A missing translation, or
		// one equal to its key, yields empty instead of the generic text.
		if (词条.词条名称 == "词条_圣光强化")
		{
			string 圣光专用模板 = LocalizationManager.GetTranslation("词条_圣光强化描述");
			if (!string.IsNullOrEmpty(圣光专用模板) && !(圣光专用模板 == "词条_圣光强化描述"))
			{
				return string.Format(圣光专用模板, 格式化描述参数百分值(增伤值, 是整数: false));
			}
			return string.Empty;
		}
		string 属性名 = 获取附加伤害属性名(词条);
		string 百分比模板 = LocalizationManager.GetTranslation("武器词条_通用附加伤害");
		if (!string.IsNullOrEmpty(百分比模板) && !(百分比模板 == "武器词条_通用附加伤害") && !string.IsNullOrEmpty(属性名))
		{
			// With 带百分号 false the value prints unscaled, so 0.15 shows as "0.15" and an override
			// range (0.1, 0.2) shows as "0.1~0.2".
			return string.Format(百分比模板, 属性名, 获取数值占位符文本(配置项?.覆盖属性增伤百分比 ?? false, 配置项?.属性增伤百分比范围 ?? default(Vector2), 增伤值, 是整数: false, 带百分号: false));
		}
		return string.Empty;
	}

	private static string 生成额外获得预览描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		string 上下文 = 获取图鉴预览上下文文本(词条);
		string 模板 = LocalizationManager.GetTranslation("武器词条_获得金币描述");
		if (string.IsNullOrEmpty(模板) || 模板 == "武器词条_获得金币描述" || string.IsNullOrEmpty(上下文))
		{
			return string.Empty;
		}
		// Argument order is fixed: {0} is the percentage ×100, {1} is the resource name, and {2}
		// is the rounded count.
		return string.Format(模板, 格式化描述参数百分值(获取图鉴预览属性增伤(词条, 配置项), 是整数: false), 上下文, 格式化描述参数原值(获取图鉴预览额外数量(词条, 配置项), 是整数: true));
	}

	private static string 生成Buff增伤预览描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		string 上下文 = 获取图鉴预览上下文文本(词条);
		string 模板 = LocalizationManager.GetTranslation("武器词条_buff强化描述");
		if (string.IsNullOrEmpty(模板) || 模板 == "武器词条_buff强化描述" || string.IsNullOrEmpty(上下文))
		{
			return string.Empty;
		}
		// Here the 属性增伤 value is passed unscaled, unlike the 额外获得 builder.
		return string.Format(模板, 上下文, 格式化描述参数原值(获取图鉴预览属性增伤(词条, 配置项), 是整数: false));
	}

	private static string 生成吸血预览描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		string 模板 = LocalizationManager.GetTranslation("武器词条_通用吸血");
		string 属性名 = 本地化或键("角色面板_吸血");
		if (string.IsNullOrEmpty(模板) || 模板 == "武器词条_通用吸血" || string.IsNullOrEmpty(属性名))
		{
			return string.Empty;
		}
		// 自定义浮点一 of 0.2 gives "20", so the attribute text reads as the localized name, "*", then
		// 20.
		string 右值 = 格式化描述参数百分值(获取图鉴预览自定义浮点一(词条, 配置项), 是整数: false);
		string 属性文本 = 格式化乘算文本(属性名, 右值);
		return string.Format(模板, 格式化描述参数百分值(获取图鉴预览属性增伤(词条, 配置项), 是整数: false), 属性文本);
	}

	private static string 生成特殊效果预览描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		string 词条名称 = 词条.词条名称;
		string text = 词条名称;
		// The case names must stay identical to the list in 特殊效果已有专用图鉴描述, or an entry would get
		// both paths or neither.
		switch (text)
		{
		case "词条_勒索":
			return 生成资源获得预览描述(需要暴击: true, 词条, 配置项);
		case "词条_绩效奖金":
			return 生成资源获得预览描述(需要暴击: false, 词条, 配置项);
		case "词条_赔偿":
			return 生成资源损失预览描述(需要暴击: true, 词条, 配置项);
		case "词条_保护费":
			return 生成资源损失预览描述(需要暴击: false, 词条, 配置项);
		case "词条_溢出":
			return 生成生命回复预览描述(需要暴击: true, 词条, 配置项);
		case "词条_抗生素":
			return 生成生命回复预览描述(需要暴击: false, 词条, 配置项);
		case "词条_骨折":
			return 生成生命损失预览描述(需要暴击: true, 词条, 配置项);
		case "词条_惊吓":
			return 生成生命损失预览描述(需要暴击: false, 词条, 配置项);
		case "词条_兽王虐杀":
			return 生成兽王虐杀预览描述(词条, 配置项);
		default:
			{
				string 专用附加伤害 = 生成特殊效果通用附加伤害预览描述(词条, 配置项);
				if (!string.IsNullOrWhiteSpace(专用附加伤害))
				{
					return 专用附加伤害;
				}
				return string.Empty;
			}
		}
	}

	private static string 生成显式特殊效果预览描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		if (特殊效果已有专用图鉴描述(词条))
		{
			return string.Empty;
		}
		// Reuses the raw localized description as the template; names with custom argument layouts
		// get dedicated fillers below.
		string 模板 = 获取图鉴预览原始描述(词条);
		if (string.IsNullOrWhiteSpace(模板) || 是纯公式描述(模板))
		{
			return string.Empty;
		}
		if (词条.词条名称 == "武器词条_剑魂")
		{
			return 生成剑魂预览描述(模板, 词条, 配置项);
		}
		if (词条.词条名称 == "武器词条_血族祖先")
		{
			return 生成血族祖先预览描述(模板, 词条, 配置项);
		}
		if (词条.词条名称 == "词条_堕落圣杯")
		{
			return 生成堕落圣杯预览描述(模板, 词条, 配置项);
		}
		return 格式化图鉴描述模板(模板, 词条, 配置项);
	}

	private static bool 特殊效果已有专用图鉴描述(词条base 词条)
	{
		if (词条 == null)
		{
			return false;
		}
		string 词条名称 = 词条.词条名称;
		string text = 词条名称;
		// The same nine names handled by the switch in 生成特殊效果预览描述.
		if (!(text == "词条_勒索") && !(text == "词条_绩效奖金") && !(text == "词条_赔偿") && !(text == "词条_保护费") && !(text == "词条_溢出") && !(text == "词条_抗生素") && !(text == "词条_骨折") && !(text == "词条_惊吓") && !(text == "词条_兽王虐杀"))
		{
			return false;
		}
		return true;
	}

	private static string 生成剑魂预览描述(string 模板, 词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		if (string.IsNullOrWhiteSpace(模板))
		{
			return string.Empty;
		}
		// 属性增伤 of 0.3 gives "30%" for {0}; {1} becomes the physical attack name joined by "*" to
		// the 自定义浮点一 percentage.
		string 增伤占位 = 格式化描述参数百分值(获取图鉴预览属性增伤(词条, 配置项), 是整数: false) + "%";
		string 属性占位 = 格式化乘算文本(本地化或键("角色面板_物理攻击"), 格式化描述参数百分值(获取图鉴预览自定义浮点一(词条, 配置项), 是整数: false) + "%");
		return string.Format(模板, 增伤占位, 属性占位);
	}

	private static string 生成血族祖先预览描述(string 模板, 词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		if (string.IsNullOrWhiteSpace(模板))
		{
			return string.Empty;
		}
		string 吸血占位 = 格式化描述参数百分值(获取图鉴预览自定义浮点一(词条, 配置项), 是整数: false) + "%";
		// 吸血衰减率 has no median fallback, so without a config or an entry value it prints "0%".
		string 火属性放大占位 = 格式化描述参数百分值(获取图鉴预览吸血衰减率(词条, 配置项), 是整数: false) + "%";
		return string.Format(模板, 吸血占位, 火属性放大占位);
	}

	private static string 生成堕落圣杯预览描述(string 模板, 词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		if (string.IsNullOrWhiteSpace(模板))
		{
			return string.Empty;
		}
		string 属性名 = 本地化或键("角色面板_黑暗掌握");
		// 属性增伤 is multiplied by 12 and printed unscaled: 0.5 gives "6".
		float 黑暗掌握数值 = 获取图鉴预览属性增伤(词条, 配置项) * 12f;
		string 属性文本 = 格式化乘算文本(属性名, 格式化描述参数原值(黑暗掌握数值, 是整数: false));
		return string.Format(模板, 属性文本);
	}

	private static string 生成特殊效果通用附加伤害预览描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		if (词条 == null)
		{
			return string.Empty;
		}
		// Only names with the 武器词条_ prefix qualify; a non-positive value also yields empty so no
		// zero-damage line appears.
		if (!词条.词条名称.StartsWith("武器词条_", StringComparison.Ordinal))
		{
			return string.Empty;
		}
		string 模板 = LocalizationManager.GetTranslation("武器词条_通用附加伤害");
		if (string.IsNullOrWhiteSpace(模板) || 模板 == "武器词条_通用附加伤害")
		{
			return string.Empty;
		}
		string 属性名 = 获取附加伤害属性名(词条);
		if (string.IsNullOrWhiteSpace(属性名))
		{
			return string.Empty;
		}
		if (属性名.Contains("{0}", StringComparison.Ordinal) || 属性名.Contains("{1}", StringComparison.Ordinal) || 属性名.Contains("{2}", StringComparison.Ordinal) || 属性名.Contains("{3}", StringComparison.Ordinal) || 属性名.Contains("{4}", StringComparison.Ordinal))
		{
			return string.Empty;
		}
		float 模板值 = 获取图鉴预览属性增伤(词条, 配置项);
		if (模板值 <= 0f)
		{
			return string.Empty;
		}
		string 数值占位 = 格式化描述参数原值(模板值, 是整数: false);
		return string.Format(模板, 属性名, 数值占位);
	}

	/// <summary>
	/// Shares its source of resource text and count with 生成资源损失预览描述; only the template family
	/// differs.
	/// </summary>
	private static string 生成资源获得预览描述(bool 需要暴击, 词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		string 资源文本 = 获取图鉴预览上下文文本(词条);
		if (string.IsNullOrWhiteSpace(资源文本))
		{
			return string.Empty;
		}
		int 数量 = 获取图鉴预览额外数量(词条, 配置项);
		return 格式化资源获得描述(需要暴击, 数量, 资源文本);
	}

	private static string 生成资源损失预览描述(bool 需要暴击, 词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		string 资源文本 = 获取图鉴预览上下文文本(词条);
		if (string.IsNullOrWhiteSpace(资源文本))
		{
			return string.Empty;
		}
		int 数量 = 获取图鉴预览额外数量(词条, 配置项);
		return 格式化资源损失描述(需要暴击, 数量, 资源文本);
	}

	private static string 生成生命回复预览描述(bool 需要暴击, 词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		string 上下文 = 获取图鉴预览上下文文本(词条);
		if (string.IsNullOrWhiteSpace(上下文))
		{
			return string.Empty;
		}
		int 数量 = 获取图鉴预览额外数量(词条, 配置项);
		// The flag chooses the template. A null translation becomes "", which formats to an empty
		// result.
		string 模板 = LocalizationManager.GetTranslation(需要暴击 ? "词条_溢出描述" : "词条_抗生素描述") ?? string.Empty;
		return string.Format(模板, 数量, 上下文);
	}

	private static string 生成生命损失预览描述(bool 需要暴击, 词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		string 上下文 = 获取图鉴预览上下文文本(词条);
		if (string.IsNullOrWhiteSpace(上下文))
		{
			return string.Empty;
		}
		int 数量 = 获取图鉴预览额外数量(词条, 配置项);
		string 模板 = LocalizationManager.GetTranslation(需要暴击 ? "词条_骨折描述" : "词条_惊吓描述") ?? string.Empty;
		return string.Format(模板, 数量, 上下文);
	}

	private static string 格式化资源获得描述(bool 需要暴击, int 数量, string 资源名)
	{
		if (string.IsNullOrEmpty(资源名))
		{
			资源名 = string.Empty;
		}
		// Negative counts are clamped so the text never shows a negative amount.
		数量 = Mathf.Max(0, 数量);
		string 模板 = LocalizationManager.GetTranslation(需要暴击 ? "词条_资源获得_暴击描述" : "词条_资源获得_闪避描述") ?? string.Empty;
		return string.Format(模板, 数量, 资源名);
	}

	private static string 格式化资源损失描述(bool 需要暴击, int 数量, string 资源名)
	{
		if (string.IsNullOrEmpty(资源名))
		{
			资源名 = string.Empty;
		}
		数量 = Mathf.Max(0, 数量);
		string 模板 = LocalizationManager.GetTranslation(需要暴击 ? "词条_资源损失_暴击描述" : "词条_资源损失_闪避描述") ?? string.Empty;
		return string.Format(模板, 数量, 资源名);
	}

	private static string 生成兽王虐杀预览描述(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		float 增伤值 = 获取图鉴预览属性增伤(词条, 配置项);
		string 属性前缀 = 本地化或键("角色面板_宠物掌握");
		string 属性名 = 获取附加伤害属性名(词条);
		string 百分比模板 = LocalizationManager.GetTranslation("武器词条_通用附加伤害");
		if (string.IsNullOrEmpty(属性前缀) || string.IsNullOrEmpty(属性名) || string.IsNullOrEmpty(百分比模板) || 百分比模板 == "武器词条_通用附加伤害")
		{
			return string.Empty;
		}
		// 属性增伤 of 0.05 gives "5%" in the first part and FloorToInt(0.05*200) = 10 after the
		// attribute name, joined by "+".
		string 百分比描述 = string.Format(百分比模板, 属性前缀, 格式化描述参数百分值(增伤值, 是整数: false) + "%");
		string 属性文本 = 格式化乘算文本(属性名, Mathf.FloorToInt(增伤值 * 200f).ToString());
		return 百分比描述 + "+" + 属性文本;
	}

	private static string 获取附加伤害属性名(词条base 词条)
	{
		if (词条 == null)
		{
			return string.Empty;
		}
		string 属性Key;
		string 词条名称 = 词条.词条名称;
		string text = 词条名称;
		// Fixed keys for listed names; other names use the entry's own 属性关键词.
		属性Key = text switch
		{
			"武器词条_奎托斯之魂" => "角色面板_物理攻击", 
			"武器词条_梅林之魂" => "角色面板_魔法攻击", 
			"武器词条_太阳之魂" => "角色面板_火焰掌握", 
			"武器词条_雪女之魂" => "角色面板_冰霜掌握", 
			"武器词条_索尔之魂" => "角色面板_雷电掌握", 
			"武器词条_天使之魂" => "角色面板_神圣掌握", 
			"武器词条_堕天使之魂" => "角色面板_黑暗掌握", 
			"武器词条_神罚" => "角色面板_神圣掌握", 
			"武器词条_萨满祭司" => "角色面板_神圣掌握", 
			"武器词条_化学燃料" => "角色面板_火焰掌握", 
			"武器词条_长跑冠军" => "角色面板_移动速度", 
			_ => 词条.属性关键词, 
		};
		if (!string.IsNullOrWhiteSpace(属性Key))
		{
			// A key ending in 描述 or 特效 is a description key, not an attribute name, so it yields
			// empty.
			if (属性Key.EndsWith("描述", StringComparison.Ordinal) || 属性Key.EndsWith("特效", StringComparison.Ordinal))
			{
				return string.Empty;
			}
			string 属性名 = 本地化或键(属性Key);
			// A localized name holding format tokens would break the outer string.Format, so it is
			// rejected.
			if (属性名.Contains("{0}", StringComparison.Ordinal) || 属性名.Contains("{1}", StringComparison.Ordinal) || 属性名.Contains("{2}", StringComparison.Ordinal) || 属性名.Contains("{3}", StringComparison.Ordinal) || 属性名.Contains("{4}", StringComparison.Ordinal))
			{
				return string.Empty;
			}
			return 属性名;
		}
		// With no key, the 属性增伤 enum picks the attribute; unlisted values fall to physical attack.
		return (词条.属性增伤 switch
		{
			词条base.属性增伤_属性.火焰 => 本地化或键("角色面板_火焰掌握"), 
			词条base.属性增伤_属性.冰霜 => 本地化或键("角色面板_冰霜掌握"), 
			词条base.属性增伤_属性.雷电 => 本地化或键("角色面板_雷电掌握"), 
			词条base.属性增伤_属性.神圣 => 本地化或键("角色面板_神圣掌握"), 
			词条base.属性增伤_属性.黑暗 => 本地化或键("角色面板_黑暗掌握"), 
			词条base.属性增伤_属性.魔法 => 本地化或键("角色面板_魔法攻击"), 
			词条base.属性增伤_属性.移速 => 本地化或键("角色面板_移动速度"), 
			_ => 本地化或键("角色面板_物理攻击"), 
		});
	}

	private static string 获取图鉴预览上下文文本(词条base 词条)
	{
		if (词条 == null)
		{
			return string.Empty;
		}
		// Checks run in order: 额外获得 type first, then the six named health/mana entries and two
		// named resource entries, then 属性关键词, then the BUFF target.
		if (词条.类型 == 词条base.词条类型.额外获得)
		{
			return 本地化或键((词条.额外获得 == 词条base.额外获得_资源.钻石) ? "通用_钻石" : "通用_金币");
		}
		switch (词条.词条名称)
		{
		case "词条_溢出":
		case "词条_抗生素":
		case "词条_骨折":
		case "词条_赔偿":
		case "词条_惊吓":
		case "词条_保护费":
			return 本地化或键(词条.目标生命 ? "通用_生命值" : "通用_魔法值");
		case "词条_勒索":
		case "词条_绩效奖金":
			return 本地化或键((词条.额外获得 == 词条base.额外获得_资源.钻石) ? "通用_钻石" : "通用_金币");
		}
		if (!string.IsNullOrWhiteSpace(词条.属性关键词))
		{
			return 本地化或键(词条.属性关键词);
		}
		if (词条.类型 == 词条base.词条类型.BUFF增伤)
		{
			return 词条.目标BUFF switch
			{
				词条base.BUFF增伤_BUFF.燃烧 => 本地化或键("BUFF_燃烧"), 
				词条base.BUFF增伤_BUFF.冻结 => 本地化或键("BUFF_冻结"), 
				词条base.BUFF增伤_BUFF.流血 => 本地化或键("BUFF_流血"), 
				词条base.BUFF增伤_BUFF.眩晕 => 本地化或键("BUFF_眩晕"), 
				词条base.BUFF增伤_BUFF.中毒 => 本地化或键("BUFF_中毒"), 
				_ => string.Empty, 
			};
		}
		return string.Empty;
	}

	private static float 获取图鉴预览属性增伤(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		// The config midpoint is used when the override is set, else the entry's field. A result ≤
		// 0, including an override range of (0, 0), falls to the median table.
		float 配置值 = 获取图鉴预览浮点值(配置项?.覆盖属性增伤百分比 ?? false, 配置项?.属性增伤百分比范围 ?? default(Vector2), (词条 != null) ? 词条.属性增伤百分比 : 0f);
		if (配置值 > 0f)
		{
			return 配置值;
		}
		词条base.获取饰品与副手词条中位数值(词条?.词条名称, out var 属性增伤百分比, out var _, out var _, out var _);
		return 属性增伤百分比;
	}

	private static float 获取图鉴预览自定义浮点一(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		float 配置值 = 获取图鉴预览浮点值(配置项?.覆盖自定义浮点一 ?? false, 配置项?.自定义浮点一范围 ?? default(Vector2), (词条 != null) ? 词条.自定义浮点一 : 0f);
		if (配置值 > 0f)
		{
			return 配置值;
		}
		词条base.获取饰品与副手词条中位数值(词条?.词条名称, out var _, out var 自定义浮点一, out var _, out var _);
		return 自定义浮点一;
	}

	private static float 获取图鉴预览自定义浮点二(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		float 配置值 = 获取图鉴预览浮点值(配置项?.覆盖自定义浮点二 ?? false, 配置项?.自定义浮点二范围 ?? default(Vector2), (词条 != null) ? 词条.自定义浮点二 : 0f);
		if (配置值 > 0f)
		{
			return 配置值;
		}
		词条base.获取饰品与副手词条中位数值(词条?.词条名称, out var _, out var _, out var 自定义浮点二, out var _);
		return 自定义浮点二;
	}

	private static float 获取图鉴预览吸血衰减率(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		return 获取图鉴预览浮点值(配置项?.覆盖吸血衰减率 ?? false, 配置项?.吸血衰减率范围 ?? default(Vector2), (词条 != null) ? 词条.吸血衰减率 : 0f);
	}

	private static int 获取图鉴预览额外数量(词条base 词条, 词条数值范围配置.词条范围项 配置项)
	{
		if (配置项 != null && 配置项.覆盖额外获得数量)
		{
			// The midpoint is rounded with Mathf.RoundToInt, which rounds halves to even: a range
			// of (2, 7) gives 4.5 and then 4.
			return Mathf.RoundToInt((配置项.额外获得数量范围.x + 配置项.额外获得数量范围.y) * 0.5f);
		}
		if (词条 == null)
		{
			return 0;
		}
		// Negative stored counts count as unset and lead to the median lookup.
		int 配置值 = Mathf.Max(0, 词条.额外获得数量);
		if (配置值 > 0)
		{
			return 配置值;
		}
		词条base.获取饰品与副手词条中位数值(词条.词条名称, out var _, out var _, out var _, out var 额外获得数量);
		return 额外获得数量;
	}

	/// <summary>
	/// Returns the range midpoint, (0.1 + 0.3) * 0.5 = 0.2, only when the override is set.
	/// </summary>
	private static float 获取图鉴预览浮点值(bool 使用范围, Vector2 范围, float 默认值)
	{
		if (!使用范围)
		{
			return 默认值;
		}
		return (范围.x + 范围.y) * 0.5f;
	}

	/// <summary>
	/// Returns the key itself when its translation is blank or unchanged, so callers always get
	/// something printable for a non-blank key.
	/// </summary>
	private static string 本地化或键(string key)
	{
		if (string.IsNullOrWhiteSpace(key))
		{
			return string.Empty;
		}
		string 翻译 = LocalizationManager.GetTranslation(key);
		if (!string.IsNullOrWhiteSpace(翻译) && !(翻译 == key))
		{
			return 翻译;
		}
		return key;
	}

	/// <summary>
	/// Floats print with up to two decimals, so 1.256 gives "1.26" and 2 gives "2"; integers are
	/// rounded.
	/// </summary>
	private static string 格式化描述参数原值(float 数值, bool 是整数)
	{
		if (!是整数)
		{
			return 数值.ToString("0.##");
		}
		return Mathf.RoundToInt(数值).ToString();
	}

	/// <summary>
	/// Floats are treated as fractions and scaled, so 0.125 gives "12.5". Integers are only
	/// rounded, not scaled, so 3 gives "3".
	/// </summary>
	private static string 格式化描述参数百分值(float 数值, bool 是整数)
	{
		if (!是整数)
		{
			return (数值 * 100f).ToString("0.##");
		}
		return Mathf.RoundToInt(数值).ToString();
	}

	private static bool 包含未解析描述占位符(string 描述)
	{
		if (string.IsNullOrWhiteSpace(描述))
		{
			return false;
		}
		// Only indices 0–4 are checked, matching the indices 获取图鉴占位符文本 can fill.
		for (int 占位索引 = 0; 占位索引 <= 4; 占位索引++)
		{
			if (描述.Contains("{" + 占位索引 + "}", StringComparison.Ordinal) || 描述.Contains("{" + 占位索引 + "}%", StringComparison.Ordinal) || 描述.Contains("{" + 占位索引 + "}％", StringComparison.Ordinal))
			{
				return true;
			}
		}
		return 描述.Contains("{}", StringComparison.Ordinal);
	}

	private static bool 是纯公式描述(string 文本)
	{
		if (string.IsNullOrWhiteSpace(文本))
		{
			return false;
		}
		// Rich-text tags such as <color=...> are removed first so markup does not hide a
		// formula-only body.
		string 纯文本 = Regex.Replace(文本, "<[^>]*>", string.Empty).Trim();
		return 纯公式描述正则.IsMatch(纯文本);
	}

	private static bool 是明显不可读描述(string 文本)
	{
		if (string.IsNullOrWhiteSpace(文本))
		{
			// Unlike 是纯公式描述, blank input counts as unreadable here, so an empty filled template is
			// rejected.
			return true;
		}
		string 纯文本 = Regex.Replace(文本, "<[^>]*>", string.Empty).Trim();
		return 纯文本.Contains("x*x", StringComparison.OrdinalIgnoreCase) || 纯文本.Contains("{0}", StringComparison.Ordinal) || 纯文本.Contains("{1}", StringComparison.Ordinal) || 纯文本.Contains("{2}", StringComparison.Ordinal) || 纯文本.Contains("{3}", StringComparison.Ordinal) || 纯文本.Contains("{4}", StringComparison.Ordinal) || 纯文本.Contains("{}", StringComparison.Ordinal);
	}

	private static string 清理重复百分号(string 文本)
	{
		// A single Replace pass can leave pairs behind: "%%%" becomes "%%", so the loop repeats
		// until no pair remains.
		while (!string.IsNullOrEmpty(文本) && 文本.Contains("%%", StringComparison.Ordinal))
		{
			文本 = 文本.Replace("%%", "%");
		}
		return 文本;
	}

	/// <summary>
	/// Joins two parts with "*". When one part is blank the other is returned alone, so no dangling
	/// "*" appears.
	/// </summary>
	private static string 格式化乘算文本(string 左值, string 右值)
	{
		if (string.IsNullOrWhiteSpace(左值))
		{
			return string.IsNullOrWhiteSpace(右值) ? string.Empty : 右值;
		}
		if (string.IsNullOrWhiteSpace(右值))
		{
			return 左值;
		}
		return 左值 + "*" + 右值;
	}
}
