/*
 * Resolves display text for home-area buildings, plants, seas, fishing talents, shop tabs, buff
 * attributes and resources through I2.Loc. Every lookup funnels into 取严格, which reads the current
 * language only and then retries with the legacy key made by 兼容单CSV键. The public 取 and 格式
 * wrappers, and the per-domain methods, walk ordered chains of candidate keys and stop at the
 * first non-empty text. When every key misses, they fall back to config names, enum names or
 * built-in Chinese and English literals. Missing keys are logged at most once each, through the
 * shared 已上报缺失键 set. Talent descriptions are generated from ID and level first, and only then
 * looked up by key or parsed out of the config description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using I2.Loc;

namespace 家园系统
{
    /// <summary>
    /// All members are static and no translation is cached: each call reads I2.Loc again, so
    /// results follow a language switch immediately. 已上报缺失键 is the only state that persists between
    /// calls.
    /// </summary>
    public static class 家园本地化
    {
        /// <summary>
        /// Keys that have already produced a warning; compared Ordinal, so keys differing only in
        /// case are reported separately. Nothing in this class removes entries, so each key warns
        /// at most once per run.
        /// </summary>
        private static readonly HashSet<string> 已上报缺失键 = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// English building names mapped to Chinese. OrdinalIgnoreCase lets "well" match "Well",
        /// but it does not unify apostrophes, hence the two Hero's Apt entries with the ASCII and
        /// the typographic quote. Read only by 中文建筑名回退 after 规范化建筑英文名 has stripped a trailing "
        /// Output".
        /// </summary>
        private static readonly Dictionary<string, string> 英文建筑名映射 = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Cactus", "仙人掌" },
            { "ADV's Guild", "冒险者公会" },
            { "Ice Tree", "冰之树" },
            { "Icicle", "冰锥" },
            { "Assassin Statue", "刺客之王像" },
            { "Blackstone", "黑石" },
            { "Demon Statue", "恶魔像" },
            { "Food Stall", "美食摊" },
            { "Phoenix Tree", "凤凰树" },
            { "Well", "水井" },
            { "Goddess Statue", "女神像" },
            { "Soulstone", "大灵魂石" },
            { "Lava", "熔岩" },
            { "Love Shack", "爱心小屋" },
            { "Minotaur Statue", "牛头人像" },
            { "Beast Hut", "驯兽小屋" },
            { "Farm", "农田" },
            { "Magic Tree", "魔法树" },
            { "Hero's Apt", "英雄公寓" },
            { "Hero’s Apt", "英雄公寓" },
            { "Expedition Tent", "远征营帐" },
            { "Forge", "锻造炉" },
            { "Windrock", "风岩" },
            { "Fish Pond", "鱼塘" },
            { "Succubus Club", "魅魔会所" },
            { "Lonely Snowman", "孤独雪人" }
        };
        /// <summary>
        /// Scanned in order by 天赋描述 with StartsWith, and the first matching prefix whose template
        /// resolves wins. Longer prefixes must therefore precede shorter ones that begin the same
        /// way: "金币x" before "金币", "连锁数" before "连锁", "稀有鱼" before "稀有". "秒杀" and "暴击率" share one
        /// key, so either wording in a description yields the same template.
        /// </summary>
        private static readonly (string prefix, string key, string fallback)[] 天赋描述映射 = new[]
        {
            ("自动间隔",      "家园新版_天赋描述_自动间隔",      "自动间隔{0}"),
            ("自动数量",      "家园新版_天赋描述_自动数量",      "自动数量{0}"),
            ("穿透",           "家园新版_天赋描述_穿透",           "穿透{0}"),
            ("伤害",           "家园新版_天赋描述_伤害",           "伤害{0}"),
            ("秒杀",           "家园新版_天赋描述_秒杀",           "暴击率{0}"),
            ("暴击率",         "家园新版_天赋描述_秒杀",           "暴击率{0}"),
            ("金币x",          "家园新版_天赋描述_金币倍率",       "金币x{0}"),
            ("金币",           "家园新版_天赋描述_金币加成",       "金币{0}"),
            ("连锁数",         "家园新版_天赋描述_连锁数",         "连锁数{0}"),
            ("稀有鱼",         "家园新版_天赋描述_稀有鱼",         "稀有鱼{0}"),
            ("传说鱼",         "家园新版_天赋描述_传说鱼",         "传说鱼{0}"),
            ("Boss鱼",         "家园新版_天赋描述_Boss鱼",         "Boss鱼{0}"),
            ("最大鱼数",       "家园新版_天赋描述_最大鱼数",       "最大鱼数{0}"),
            ("连击加成",       "家园新版_天赋描述_连击加成",       "连击加成{0}"),
            ("连击超时",       "家园新版_天赋描述_连击超时",       "连击超时{0}"),
            ("点击范围",       "家园新版_天赋描述_点击范围",       "点击范围{0}"),
            ("减速效果",       "家园新版_天赋描述_减速效果",       "减速效果{0}"),
            ("电击范围",       "家园新版_天赋描述_电击范围",       "电击范围{0}"),
            ("陷阱间隔",       "家园新版_天赋描述_陷阱间隔",       "陷阱间隔{0}"),
            ("闪电风暴间隔",   "家园新版_天赋描述_闪电风暴间隔",   "闪电风暴间隔{0}"),
            ("双击",           "家园新版_天赋描述_双击",           "双击{0}"),
            ("稀有",           "家园新版_天赋描述_稀有",           "稀有{0}"),
            ("三倍",           "家园新版_天赋描述_三倍",           "三倍{0}"),
            ("鱼数",           "家园新版_天赋描述_鱼数",           "鱼数{0}"),
            ("范围",           "家园新版_天赋描述_范围",           "范围{0}"),
            ("连锁",           "家园新版_天赋描述_连锁",           "连锁{0}"),
            ("副瞄准",         "家园新版_天赋描述_副瞄准",         "副瞄准{0}"),
        };

        /// <summary>
        /// Single sink for missing-key warnings; null or empty keys are ignored rather than logged.
        /// </summary>
        private static void 上报缺失(string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            // HashSet.Add returns false for a key already present, which is what suppresses repeat
            // warnings.
            if (!已上报缺失键.Add(key)) return;
            Debug.LogWarning($"[家园本地化] 缺失Key: {key}");
        }

        /// <summary>
        /// Decides which fallback text a caller should show. The game's own answer is preferred;
        /// otherwise I2's current language name is checked for "Chinese", ignoring case. For
        /// example, "Chinese (Simplified)" gives true, and an empty language name gives false.
        /// </summary>
        private static bool 当前是中文语言()
        {
            try
            {
                // Any exception from the instance or its method is swallowed, so the I2 check
                // below still runs.
                if (GamePlay.Instance != null)
                    return GamePlay.Instance.是否为中文语言();
            }
            catch
            {
            }

            string lang = LocalizationManager.CurrentLanguage;
            if (!string.IsNullOrEmpty(lang))
                return lang.IndexOf("Chinese", StringComparison.OrdinalIgnoreCase) >= 0;
            return false;
        }

        // 严格取值：只取当前语言，不做跨语言兜底
        private static string 尝试取翻译(string key)
        {
            // Reads the current language only, with no cross-language fallback. Null keys
            // short-circuit before reaching I2.
            if (string.IsNullOrEmpty(key)) return null;
            string v = LocalizationManager.GetTranslation(key, true, 0, true);
            // I2 may hand back an empty string or the term itself when no translation exists; both
            // are turned into null so callers can chain with ?? and IsNullOrEmpty.
            if (string.IsNullOrEmpty(v) || v == key)
                return null;
            return v;
        }

        /// <summary>
        /// True as soon as any char falls in the CJK Unified Ideographs block U+4E00–U+9FFF.
        /// Ideographs in extension blocks (surrogate pairs) and CJK punctuation do not count.
        /// </summary>
        private static bool 包含中文字符(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c >= 0x4E00 && c <= 0x9FFF) return true;
            }
            return false;
        }

        // 指定 English 目标取英文翻译
        private static string 英文翻译(string key)
        {
            // Asks I2 for the English text by passing "English" as the override language.
            if (string.IsNullOrEmpty(key)) return null;
            string v = LocalizationManager.GetTranslation(key, false, 0, true, false, null, "English");
            if (string.IsNullOrEmpty(v) || v == key)
                return null;

            // 再尝试旧单 CSV 的英文键（仅严格指向 English 目标）
            string oldKey = 兼容单CSV键(key);
            // Once the new key has English text, the legacy key is also tried, and its English
            // text, if any, is returned in place of the new key's.
            if (!string.Equals(oldKey, key, StringComparison.Ordinal))
            {
                string v2 = LocalizationManager.GetTranslation(oldKey, false, 0, true, false, null, "English");
                if (!string.IsNullOrEmpty(v2) && v2 != oldKey)
                    return v2;
            }

            return v;
        }

        /// <summary>
        /// Guards string.Format. A template whose placeholders don't fit the arguments comes back
        /// unformatted instead of throwing: "伤害{1}" with one argument returns "伤害{1}" as is.
        /// </summary>
        private static string 格式化模板(string format, params object[] args)
        {
            try
            {
                return string.Format(format, args);
            }
            catch
            {
                return format;
            }
        }

        /// <summary>
        /// Keyed template first, formatted with args. Otherwise the miss is logged and the Chinese
        /// or English fallback template is chosen by the current language.
        /// </summary>
        private static string 本地化模板格式(string key, string 中文Fallback, string 英文Fallback, params object[] args)
        {
            // 模板优先用 key 取严格翻译
            string fromKey = 取严格(key);
            if (!string.IsNullOrEmpty(fromKey))
                return 格式化模板(fromKey, args);

            // 找不到才走 fallback
            上报缺失(key);

            // Each empty fallback is replaced by the other one: an English UI given an empty
            // 英文Fallback uses 中文Fallback. Empty is returned only when both are empty.
            string fmt = 当前是中文语言() ? 中文Fallback : 英文Fallback;
            if (string.IsNullOrEmpty(fmt)) fmt = 中文Fallback;
            if (string.IsNullOrEmpty(fmt)) fmt = 英文Fallback;

            if (!string.IsNullOrEmpty(fmt))
                return 格式化模板(fmt, args);

            return string.Empty;
        }

        /// <summary>
        /// Strict lookup shared by every public method. The current-language term is tried first,
        /// then the legacy form of the key: "家园新版_兑换_Tab格式" is retried as "家园_兑换_Tab格式". Keys
        /// without the new prefix get only one attempt. Returns null on a miss and does not log it.
        /// </summary>
        private static string 取严格(string key)
        {
            string cur = 尝试取翻译(key);
            if (!string.IsNullOrEmpty(cur))
                return cur;

            string oldKey = 兼容单CSV键(key);
            if (!string.Equals(oldKey, key, StringComparison.Ordinal))
            {
                cur = 尝试取翻译(oldKey);
                if (!string.IsNullOrEmpty(cur))
                    return cur;
            }
            return null;
        }

        /// <summary>
        /// Like 本地化模板格式 but with no fallback text: a missing key is logged and yields an empty
        /// string, which callers treat as "try the next option".
        /// </summary>
        private static string 本地化模板格式严格(string key, params object[] args)
        {
            string fmt = 取严格(key);
            if (!string.IsNullOrEmpty(fmt))
                return 格式化模板(fmt, args);

            上报缺失(key);
            return string.Empty;
        }

        // 规范化原始英文名（例如 "Well Output" -> "Well"）
        private static string 规范化建筑英文名(string raw)
        {
            // Null or whitespace input is returned unchanged, so callers may get null back.
            if (string.IsNullOrWhiteSpace(raw)) return raw;
            string s = raw.Trim();

            // 去掉后缀：Output
            if (s.EndsWith(" Output", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(0, s.Length - " Output".Length).Trim();

            // "  Well Output " becomes "Well"; the suffix test ignores case, and inner spacing is
            // kept.
            return s;
        }

        /// <summary>
        /// Maps through the normalised name but returns the raw input when unmapped. "Farm Output"
        /// gives "农田", while "Mill Output" comes back as "Mill Output".
        /// </summary>
        private static string 中文建筑名回退(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return raw;
            string normalized = 规范化建筑英文名(raw);
            if (英文建筑名映射.TryGetValue(normalized, out string zh))
                return zh;
            return raw;
        }

        // 兼容运行时对外展示兜底
        public static string 建筑名称英转中(string 原始名称)
        {
            // Public entry to the same English-to-Chinese building-name fallback that 建筑名称 uses
            // for Chinese UIs.
            return 中文建筑名回退(原始名称);
        }

        /// <summary>
        /// Rewrites the "家园新版_" prefix to "家园_", case-sensitively. Any other key, including ones
        /// already starting with "家园_", is returned as is, which makes 取严格 skip its second attempt.
        /// </summary>
        private static string 兼容单CSV键(string key)
        {
            if (string.IsNullOrEmpty(key)) return key;
            const string newPrefix = "家园新版_";
            if (key.StartsWith(newPrefix, StringComparison.Ordinal))
                return "家园_" + key.Substring(newPrefix.Length);
            return key;
        }

        // 统一从 I2.Loc 读取，读不到用 fallback
        public static string 取(string key, string fallback)
        {
            // Never returns null. Unlike 格式, a miss here is not logged, so chains of optional keys
            // stay silent until the caller decides to report.
            return 取严格(key) ?? fallback ?? string.Empty;
        }

        public static string 取(string key)
        {
            return 取严格(key) ?? string.Empty;
        }

        public static string 格式(string key, string fallback, params object[] args)
        {
            // A miss is logged, and the fallback template, if any, is formatted with the same
            // args.
            string fmt = 取严格(key);
            if (string.IsNullOrEmpty(fmt))
            {
                上报缺失(key);
                if (!string.IsNullOrEmpty(fallback))
                    return 格式化模板(fallback, args);
                return string.Empty;
            }
            try
            {
                // The formatting failure path mirrors 格式化模板: the raw template is returned rather
                // than throwing.
                return string.Format(fmt, args);
            }
            catch
            {
                return fmt;
            }
        }

        public static string 格式(string key, params object[] args)
        {
            // Same as the overload above but with no fallback: a miss gives an empty string after
            // logging.
            string fmt = 取严格(key);
            if (string.IsNullOrEmpty(fmt))
            {
                上报缺失(key);
                return string.Empty;
            }
            try
            {
                return string.Format(fmt, args);
            }
            catch
            {
                return fmt;
            }
        }

        // --- 静态键片段 ---

        private static string 键片段(string raw)
        {
            // Null or blank input becomes "Unknown", so generated keys stay well-formed, e.g.
            // "家园新版_建筑名称_Unknown".
            if (string.IsNullOrWhiteSpace(raw)) return "Unknown";
            var sb = new StringBuilder(raw.Trim().Length);
            foreach (char c in raw.Trim())
            {
                // char.IsLetterOrDigit accepts CJK characters, so Chinese names survive; spaces
                // and punctuation become '_'. "Hero's Apt" gives "Hero_s_Apt".
                if (char.IsLetterOrDigit(c) || c == '_' || c == '-')
                    sb.Append(c);
                else
                    sb.Append('_');
            }
            return sb.ToString();
        }

        // --- 建筑 ---

        public static string 建筑名称(建筑配置 cfg)
        {
            // The ID is sanitised for the second key, but 名称 is inserted into the first key
            // unsanitised.
            if (cfg == null) return string.Empty;
            string 键 = 键片段(cfg.ID);

            // 首选：中文名称作为Key
            string frKey = $"家园_{cfg.名称}";
            // "家园_"-prefixed keys get no legacy retry in 取严格, so this is a single lookup.
            string 翻译 = 取(frKey, null);
            if (!string.IsNullOrEmpty(翻译))
                return 翻译;

            // 回退：带 ID 的键名
            string 中文回退 = 当前是中文语言() ? 中文建筑名回退(cfg.名称) : cfg.名称;
            // The ID key is also retried as "家园_建筑名称_{ID}". On a miss, Chinese UIs get the mapped
            // Chinese name, and other languages get the config name as stored.
            return 取($"家园新版_建筑名称_{键}", 中文回退);
        }

        public static string 建筑功能文本(string raw)
        {
            // Blank input yields empty text, and nothing is logged anywhere in this method.
            if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

            string trimmed = raw.Trim();
            string directKey = $"家园_{trimmed}";
            string 翻译 = 取(directKey, null);
            if (!string.IsNullOrEmpty(翻译))
                return 翻译;

            // 处理带 "+" 后缀的功能文本（如 "Succubus Club + 50%"）：尝试拆分翻译基础部分
            int plusIdx = trimmed.IndexOf('+');
            // Splits at the first '+', which must not be the first char. "Succubus Club + 50%"
            // gives base "Succubus Club" and suffix "+ 50%", and the result is the translated
            // base, a space, then "+ 50%".
            if (plusIdx > 0)
            {
                string baseName = trimmed.Substring(0, plusIdx).Trim();
                string suffix = trimmed.Substring(plusIdx).Trim();
                string baseKey = $"家园_{baseName}";
                string baseFr = 取(baseKey, null);
                if (!string.IsNullOrEmpty(baseFr))
                    return baseFr + " " + suffix;
            }

            // The untranslated raw text is not returned, so callers see empty and can choose their
            // own fallback.
            return string.Empty;
        }

        public static string 建筑功能(建筑配置 cfg)
        {
            if (cfg == null) return string.Empty;
            // Tried in order: ID-based key, sanitised-name key, then the config's free-text
            // function through 建筑功能文本.
            string key = 键片段(cfg.ID);
            string 翻译 = 取($"家园新版_建筑功能_{key}", null);
            if (!string.IsNullOrEmpty(翻译))
                return 翻译;

            // 再试中文名称的 键名
            string nameKey = 键片段(cfg.名称);
            翻译 = 取($"家园新版_建筑功能_{nameKey}", null);
            if (!string.IsNullOrEmpty(翻译))
                return 翻译;

            翻译 = 建筑功能文本(cfg.建筑功能);
            if (!string.IsNullOrEmpty(翻译))
                return 翻译;

            return string.Empty;
        }

        // --- 植物 ---

        public static string 植物名称(植物配置 cfg)
        {
            // Key order: "家园_{名称}", "家园新版_植物名称_{名称}", and then, for non-Chinese UIs only, a level
            // key. 名称 goes into keys unsanitised.
            if (cfg == null) return string.Empty;

            // 首选：中文名称作为键
            string frKey = $"家园_{cfg.名称}";
            string 翻译 = 取(frKey, null);
            if (!string.IsNullOrEmpty(翻译)) return 翻译;

            // 新键格式兜底
            翻译 = 取($"家园新版_植物名称_{cfg.名称}", null);
            if (!string.IsNullOrEmpty(翻译)) return 翻译;

            // A Chinese UI shows the config name before any level-based key is tried, since the
            // config name is already Chinese text.
            if (当前是中文语言() && !string.IsNullOrEmpty(cfg.名称)) return cfg.名称;

            // 按显示等级查询回退
            int displayLv = 家园管理器.获取植物显示等级(cfg);
            // The level comes from 家园管理器.获取植物显示等级; for example, level 3 gives key "家园新版_植物名称_Lv3".
            翻译 = 取($"家园新版_植物名称_Lv{displayLv}", null);
            if (!string.IsNullOrEmpty(翻译)) return 翻译;

            return cfg.名称;
        }

        // --- 海域 ---

        public static string 海域名称(海域配置 cfg)
        {
            if (cfg == null) return string.Empty;
            string 键 = 键片段(cfg.ID);
            // Whatever 家园管理器.标准化海域ID returns is tried as a second ID key, and it is also parsed
            // below for a "seaN" number.
            string 标准ID = 家园管理器.标准化海域ID(cfg.ID);

            string 翻译 = 取($"家园新版_海域名称_{键}", null);
            if (!string.IsNullOrEmpty(翻译)) return 翻译;

            if (!string.IsNullOrEmpty(标准ID))
            {
                翻译 = 取($"家园新版_海域名称_{标准ID}", null);
                if (!string.IsNullOrEmpty(翻译)) return 翻译;
            }

            // 海域显示名按 seaN 尝试家园中文键
            if (!string.IsNullOrEmpty(标准ID) && 标准ID.StartsWith("sea", StringComparison.Ordinal) && int.TryParse(标准ID.Substring(3), out int seaNum))
            {
                // The array index is one-based by sea number: "sea3" gives index 2 and key
                // "家园_深蓝海域".
                string[] seaKeys = new[] { "初始海域", "清溪海域", "深蓝海域", "风暴海域", "极寒海域", "深渊海域" };
                // Numbers outside 1..6, such as sea0 or sea7, and IDs whose digits fail to parse
                // all skip this step.
                if (seaNum >= 1 && seaNum <= seaKeys.Length)
                {
                    string fromSeaKey = 取($"家园_{seaKeys[seaNum - 1]}", null);
                    if (!string.IsNullOrEmpty(fromSeaKey)) return fromSeaKey;
                }
            }

            // 回退：尝试用海域中文名称作为键
            string fromName = 取($"家园_{cfg.名称}", null);
            if (!string.IsNullOrEmpty(fromName)) return fromName;

            // Strips the two-character "海域" suffix: "深蓝海域" is tried as "家园_深蓝".
            if (!string.IsNullOrEmpty(cfg.名称) && cfg.名称.EndsWith("海域", StringComparison.Ordinal))
            {
                string baseName = cfg.名称.Substring(0, cfg.名称.Length - 2);
                fromName = 取($"家园_{baseName}", null);
                if (!string.IsNullOrEmpty(fromName)) return fromName;
            }

            // A map-section key built from the sea name is tried next, before the sanitised alias
            // key.
            string fromTranslation = 取($"地图_{cfg.名称}", null);
            if (!string.IsNullOrEmpty(fromTranslation)) return fromTranslation;

            string alias = 取($"家园新版_海域名称_{键片段(cfg.名称)}", null);
            if (!string.IsNullOrEmpty(alias)) return alias;

            // Repeats the first ID key, now with 名称 as fallback. On a miss the result is the
            // config name, or empty when that is null.
            return 取($"家园新版_海域名称_{键}", cfg.名称);
        }

        // --- 天赋 ---

        public static string 天赋名称(捕鱼天赋配置 cfg)
        {
            // Formats the tier template with a Roman numeral. A missing template logs and returns
            // empty.
            string 名称模板(string key, string rank)
            {
                return 本地化模板格式严格(key, rank);
            }

            if (cfg == null) return string.Empty;
            string 键 = 键片段(cfg.ID);
            // Upper-casing lets "g02" and "G02" hit the same case below.
            string 大写键 = 键.ToUpperInvariant();

            // 按分支等级编号取名
            switch (大写键)
            {
                // Tiered IDs return directly from the switch, so a missing tier template yields an
                // empty name without trying the ID keys or the config name below.
                case "D04": return 名称模板("家园新版_天赋名称_致命", "I");
                case "D05": return 名称模板("家园新版_天赋名称_致命", "II");
                case "D07": return 名称模板("家园新版_天赋名称_致命", "III");
                case "G01": return 名称模板("家园新版_天赋名称_财运", "I");
                case "G02": return 名称模板("家园新版_天赋名称_财运", "II");
                case "G04": return 名称模板("家园新版_天赋名称_财运", "III");
                case "A01": return 名称模板("家园新版_天赋名称_加速", "I");
                case "A02": return 名称模板("家园新版_天赋名称_加速", "II");
                case "A04": return 名称模板("家园新版_天赋名称_加速", "III");
                case "R01": return 名称模板("家园新版_天赋名称_吸引", "I");
                case "R02": return 名称模板("家园新版_天赋名称_吸引", "II");
                case "R04": return 名称模板("家园新版_天赋名称_吸引", "III");
                case "S01": return 名称模板("家园新版_天赋名称_连击", "I");
                case "S02": return 名称模板("家园新版_天赋名称_连击", "II");
                case "S04": return 名称模板("家园新版_天赋名称_范围", "I");
                case "S05": return 名称模板("家园新版_天赋名称_范围", "II");
            }

            // 再常规查找
            string 天赋名键 = $"家园新版_天赋名称_{大写键}";
            // The upper-case key is tried first, then the ID exactly as configured; the two differ
            // only when the ID has lower-case letters.
            string 翻译 = 取严格(天赋名键);
            if (!string.IsNullOrEmpty(翻译)) return 翻译;

            // 配置中原始ID键兜底
            翻译 = 取严格($"家园新版_天赋名称_{键}");
            if (!string.IsNullOrEmpty(翻译)) return 翻译;

            // 缺键上报
            上报缺失(天赋名键);

            // fallback原始名称
            if (!string.IsNullOrEmpty(cfg.名称)) return cfg.名称;
            // The upper-case key is the one reported as missing, even though both forms were
            // tried.
            return string.Empty;
        }

        public static string 建筑类型短名(建筑类型枚举 类型)
        {
            // Any value other than 增益 or 产出, including future enum members, shows as 特殊.
            switch (类型)
            {
                case 建筑类型枚举.增益: return 取("词_增益", "增益");
                case 建筑类型枚举.产出: return 取("词_产出", "产出");
                default: return 取("词_特殊", "特殊");
            }
        }

        /// <summary>
        /// English phrasing for each talent-description key; unknown keys give null.
        /// </summary>
        private static string 天赋英文Fallback(string key, string valuePart)
        {
            switch (key)
            {
                case "家园新版_天赋描述_自动间隔": return $"Auto interval {valuePart}";
                case "家园新版_天赋描述_自动数量": return $"Auto count {valuePart}";
                case "家园新版_天赋描述_穿透": return $"Pierce {valuePart}";
                case "家园新版_天赋描述_伤害": return $"Damage {valuePart}";
                case "家园新版_天赋描述_秒杀": return $"Crit Rate {valuePart}";
                case "家园新版_天赋描述_金币倍率": return $"Gold x{valuePart}";
                case "家园新版_天赋描述_金币加成": return $"Gold {valuePart}";
                case "家园新版_天赋描述_家园币倍率": return $"Home coin multiplier {valuePart}";
                case "家园新版_天赋描述_家园币加成": return $"Home coin {valuePart}";
                case "家园新版_天赋描述_连锁数": return $"Chain count {valuePart}";
                case "家园新版_天赋描述_稀有鱼": return $"Rare fish {valuePart}";
                case "家园新版_天赋描述_传说鱼": return $"Legendary fish {valuePart}";
                case "家园新版_天赋描述_Boss鱼": return $"Boss fish {valuePart}";
                case "家园新版_天赋描述_最大鱼数": return $"Max fish {valuePart}";
                case "家园新版_天赋描述_连击加成": return $"Combo bonus {valuePart}";
                case "家园新版_天赋描述_连击超时": return $"Combo timeout {valuePart}";
                case "家园新版_天赋描述_点击范围": return $"Tap range {valuePart}";
                case "家园新版_天赋描述_减速效果": return $"Slow effect {valuePart}";
                case "家园新版_天赋描述_电击范围": return $"Shock range {valuePart}";
                case "家园新版_天赋描述_陷阱间隔": return $"Trap interval {valuePart}";
                case "家园新版_天赋描述_闪电风暴间隔": return $"Storm interval {valuePart}";
                case "家园新版_天赋描述_双击": return $"Double hit {valuePart}";
                case "家园新版_天赋描述_稀有": return $"Rare chance {valuePart}";
                case "家园新版_天赋描述_三倍": return $"Triple chance {valuePart}";
                case "家园新版_天赋描述_鱼数": return $"Fish count {valuePart}";
                case "家园新版_天赋描述_范围": return $"Range {valuePart}";
                case "家园新版_天赋描述_连锁": return $"Chain {valuePart}";
                case "家园新版_天赋描述_副瞄准": return $"Sub-target {valuePart}";
                default: return null;
            }
        }

        private static string 天赋描述格式(string key, string 中文Fallback, string valuePart)
        {
            // Formats valuePart into the strict template for key, in its new or legacy form. A
            // miss logs and returns empty, which lets 天赋描述 move on to its next option.
            return 本地化模板格式严格(key, valuePart);
        }

        public static string 天赋描述(捕鱼天赋配置 cfg, int 当前等级 = 0)
        {
            // Order: level-generated text, then an upper-case ID key, then the raw ID key, then a
            // prefix-parsed template, and last the config description itself.
            if (cfg == null) return string.Empty;
            string 键 = 键片段(cfg.ID);
            string 大写键 = 键.ToUpperInvariant();

            // 原始中文描述兜底
            string 中文原描述 = cfg.描述;

            // 优先使用按等级动态生成的描述
            string dynamicDesc = 生成天赋动态描述(cfg.ID, 当前等级);
            // Null from the generator means the ID has no formula or the ID is too short. Empty
            // means the template key is missing. Either way the keyed lookups below run.
            if (!string.IsNullOrEmpty(dynamicDesc)) return dynamicDesc;

            // 按天赋ID的专用描述键
            string specificKey = $"家园新版_天赋描述_{大写键}";
            string 翻译 = 取严格(specificKey);
            if (!string.IsNullOrEmpty(翻译)) return 翻译;

            // 原始ID精确匹配
            翻译 = 取严格($"家园新版_天赋描述_{键}");
            if (!string.IsNullOrEmpty(翻译)) return 翻译;

            // 解析原描述，按效果模板格式循环
            if (!string.IsNullOrEmpty(中文原描述))
            {
                // Worked case: description "伤害+2" at level 3 matches prefix "伤害". The remainder
                // "+2" is scaled to "+6" and formatted with key "家园新版_天赋描述_伤害". A matching prefix
                // whose template is missing moves on to later prefixes.
                foreach (var (prefix, key, fallback) in 天赋描述映射)
                {
                    if (中文原描述.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        string valuePart = 提取数值部分(中文原描述.Substring(prefix.Length));
                        // Levels 0 and 1 show the base value unscaled.
                        if (当前等级 > 1 && !string.IsNullOrEmpty(valuePart))
                            valuePart = 缩放数值文本(valuePart, 当前等级);
                        string apply = 天赋描述格式(key, fallback, valuePart);
                        if (!string.IsNullOrEmpty(apply)) return apply;
                    }
                }
            }

            // 缺翻译上报
            上报缺失(specificKey);
            // The ID key is logged before the untranslated config description is returned.
            if (!string.IsNullOrEmpty(中文原描述)) return 中文原描述;
            return string.Empty;
        }

        /// <summary>
        /// 基于天赋ID+等级生成天赋描述
        /// </summary>
        private static string 生成天赋动态描述(string id, int lv)
        {
            // lv 至少为 1
            int L = System.Math.Max(1, lv);

            // Thin wrapper so each case reads as key, fallback, value. Only the key and value
            // reach the template.
            string 描述(string key, string fallback, string val)
            {
                return 天赋描述格式(key, fallback, val);
            }
            // Clamps to at least 1 and drops the decimals of whole values. For D01, level 2 gives
            // 0.44 and then "+1"; level 5 gives 1.1 and then "+1.1".
            string 至少1(float v) { float m = v < 1f ? 1f : v; return "+" + (m % 1f == 0f ? ((int)m).ToString() : m.ToString("0.##")); }
            // Level 0, the default, is raised to 1 before use, so unlevelled callers see level-1
            // values. IDs shorter than two chars yield null. Case labels match exactly, so "d00"
            // falls to default, unlike the upper-cased lookup in 天赋名称.
            if (string.IsNullOrEmpty(id) || id.Length < 2) return null;

            switch (id)
            {
                // --- D 分支 ---
                case "D00": return 描述("家园新版_天赋描述_伤害", "伤害{0}", 至少1(0.2f * L));
                case "D01": return 描述("家园新版_天赋描述_伤害", "伤害{0}", 至少1(0.22f * L));
                case "D02": return 描述("家园新版_天赋描述_伤害", "伤害{0}", 至少1(0.28f * L));
                case "D03": return 描述("家园新版_天赋描述_穿透", "穿透{0}", 至少1(0.12f * L));
                // The :0.# format keeps one decimal: D04 at level 3 gives 0.9 and then "+0.9%".
                case "D04": return 描述("家园新版_天赋描述_秒杀", "暴击率{0}", $"+{0.3f * L:0.#}%");
                case "D05": return 描述("家园新版_天赋描述_秒杀", "暴击率{0}", $"+{0.4f * L:0.#}%");
                case "D06": return 描述("家园新版_天赋描述_穿透", "穿透{0}", 至少1(0.16f * L));
                case "D07": return 描述("家园新版_天赋描述_秒杀", "暴击率{0}", $"+{0.6f * L:0.#}%");
                // Damage is fixed at "+1" through 至少1(0f), and the crit part grows by one percent
                // per level; the two parts are joined by a space.
                case "D08": return 描述("家园新版_天赋描述_伤害", "伤害{0}", 至少1(0f)) + " " + 描述("家园新版_天赋描述_秒杀", "暴击率{0}", $"+{L}%");

                // --- E 分支 ---
                case "E00": return 描述("家园新版_天赋描述_伤害", "伤害{0}", 至少1(0.18f * L));
                case "E01": return 描述("家园新版_天赋描述_伤害", "伤害{0}", 至少1(0.25f * L));
                case "E02": return 描述("家园新版_天赋描述_伤害", "伤害{0}", 至少1(0.32f * L));
                case "E03": return 描述("家园新版_天赋描述_双击", "双击{0}", $"+{1f * L:0.#}%");
                case "E04": return 描述("家园新版_天赋描述_双击", "双击{0}", $"+{1f * L:0.#}%");
                case "E05": return 描述("家园新版_天赋描述_双击", "双击{0}", $"+{1f * L:0.#}%");
                case "E06": return 描述("家园新版_天赋描述_穿透", "穿透{0}", 至少1(0.15f * L));
                case "E07": return 描述("家园新版_天赋描述_穿透", "穿透{0}", 至少1(0.2f * L));
                case "E08": return 描述("家园新版_天赋描述_秒杀", "暴击率{0}", $"+{0.5f * L:0.#}%");
                case "E09": return 描述("家园新版_天赋描述_秒杀", "暴击率{0}", $"+{0.5f * L:0.#}%");

                // --- G 分支 ---
                case "G00": return 描述("家园新版_天赋描述_金币加成", "金币{0}", $"+{1.5f * L:0.#}%");
                case "G01": return 描述("家园新版_天赋描述_金币加成", "金币{0}", $"+{2.5f * L:0.#}%");
                case "G02": return 描述("家园新版_天赋描述_金币加成", "金币{0}", $"+{3.5f * L:0.#}%");
                case "G04": return 描述("家园新版_天赋描述_三倍", "三倍{0}", $"+{0.8f * L:0.#}%");
                case "G05": return 描述("家园新版_天赋描述_稀有", "稀有{0}", $"+{2.5f * L:0.#}%");
                case "G06": return 描述("家园新版_天赋描述_稀有", "稀有{0}", $"+{2 * L}%");
                case "G07": return 描述("家园新版_天赋描述_稀有", "稀有{0}", $"+{1.5f * L:0.#}%");
                case "G08": return 描述("家园新版_天赋描述_鱼数", "鱼数{0}", $"+{0.6f * L:0.#}");

                // --- A 分支（自动捕鱼）---
                case "A00":
                {
                    // Uses its own key as a prefix, defaults to Chinese text when missing, and
                    // appends a fixed interval that ignores level.
                    string AC = 取严格("家园新版_天赋描述_A00");
                    if (string.IsNullOrEmpty(AC)) AC = "解锁自动捕鱼";
                    return AC + " " + 描述("家园新版_天赋描述_自动间隔", "自动间隔{0}", "-0.3s");
                }
                // The :0.## format keeps two decimals: level 3 gives 0.75 and then "-0.75s".
                case "A01": return 描述("家园新版_天赋描述_自动间隔", "自动间隔{0}", $"-{0.25f * L:0.##}s");
                case "A02": return 描述("家园新版_天赋描述_自动间隔", "自动间隔{0}", $"-{0.3f * L:0.#}s");
                case "A03": return 描述("家园新版_天赋描述_自动数量", "自动数量{0}", $"+{0.35f * L:0.##}");
                case "A04": return 描述("家园新版_天赋描述_自动数量", "自动数量{0}", $"+{0.35f * L:0.##}");
                case "A05": return 描述("家园新版_天赋描述_自动间隔", "自动间隔{0}", $"-{0.25f * L:0.##}s");
                case "A06": return 描述("家园新版_天赋描述_自动间隔", "自动间隔{0}", $"-{0.2f * L:0.#}s");
                // Both values are fixed and do not depend on level.
                case "A07": return 描述("家园新版_天赋描述_自动间隔", "自动间隔{0}", "-0.5s") + " " + 描述("家园新版_天赋描述_自动数量", "自动数量{0}", "+0.4");

                // --- R 分支 ---
                case "R00": return 描述("家园新版_天赋描述_范围", "范围{0}", $"+{L}");
                case "R01": return 描述("家园新版_天赋描述_范围", "范围{0}", $"+{L}");
                case "R02": return 描述("家园新版_天赋描述_范围", "范围{0}", $"+{2 * L}");
                case "R03": return 描述("家园新版_天赋描述_最大鱼数", "最大鱼数{0}", $"+{0.25f * L:0.##}");
                case "R04": return 描述("家园新版_天赋描述_范围", "范围{0}", $"+{2 * L}");
                case "R05": return 描述("家园新版_天赋描述_最大鱼数", "最大鱼数{0}", $"+{0.3f * L:0.#}");
                case "R06": return 描述("家园新版_天赋描述_范围", "范围{0}", $"+{2 * L}");
                case "R07": return 描述("家园新版_天赋描述_范围", "范围{0}", $"+{3 * L}");
                // Range grows by 10 per level and fish count by 1, e.g. level 2 gives "+20" and
                // "+2".
                case "R08": return 描述("家园新版_天赋描述_范围", "范围{0}", $"+{10 * L}") + " " + 描述("家园新版_天赋描述_鱼数", "鱼数{0}", $"+{L}");

                // --- S 分支 ---
                case "S00": return 描述("家园新版_天赋描述_连击超时", "连击超时{0}", $"+{0.15f * L:0.##}s");
                case "S01": return 描述("家园新版_天赋描述_连击加成", "连击加成{0}", $"+{1.5f * L:0.#}%");
                case "S02": return 描述("家园新版_天赋描述_连击加成", "连击加成{0}", $"+{2 * L}%");
                case "S03": return 描述("家园新版_天赋描述_连击加成", "连击加成{0}", $"+{2 * L}%");
                case "S04": return 描述("家园新版_天赋描述_点击范围", "点击范围{0}", $"+{2 * L}");
                case "S05": return 描述("家园新版_天赋描述_点击范围", "点击范围{0}", $"+{2 * L}");

                // --- L / M / W 分支 ---
                case "L00": return 描述("家园新版_天赋描述_连锁数", "连锁数{0}", $"+{0.2f * L:0.#}");
                case "L01": return 描述("家园新版_天赋描述_连锁数", "连锁数{0}", $"+{0.2f * L:0.#}");
                case "L05": return 描述("家园新版_天赋描述_闪电风暴间隔", "闪电风暴间隔{0}", $"-{0.7f * L:0.#}s");
                case "M01": return 描述("家园新版_天赋描述_减速效果", "减速效果{0}", $"+{2 * L}%");
                case "W01": return 描述("家园新版_天赋描述_电击范围", "电击范围{0}", $"+{5 * L}%");
                case "W05": return 描述("家园新版_天赋描述_陷阱间隔", "陷阱间隔{0}", $"-{0.8f * L:0.#}s");

                case "W06":
                {
                    string Wfmt = 取严格("家园新版_天赋描述_W06");
                    // A key template without a "{0}" placeholder is replaced by a language-chosen
                    // literal, so the count below is always shown.
                    if (string.IsNullOrEmpty(Wfmt) || Wfmt.IndexOf("{0}", StringComparison.Ordinal) < 0)
                        Wfmt = 当前是中文语言() ? "陷阱数量{0}" : "Trap count {0}";
                    // The count argument is the constant "1" at every level.
                    return 格式化模板(Wfmt, "1");
                }

                // IDs without a formula return null so 天赋描述 can try keyed and parsed descriptions.
                default: return null;
            }
        }

        private static string 缩放数值文本(string numPart, int lv)
        {
            // Scales only the leading signed number and keeps the rest. "+2.5%" at level 3 gives
            // prefix "+", number "2.5", suffix "%", and then "+7.5%".
            if (string.IsNullOrEmpty(numPart) || lv <= 1) return numPart;
            // 解析开头的 +/- 符号与数字，其余作为后缀保留
            int sign = 0;
            string prefix = "";
            if (numPart[0] == '+' || numPart[0] == '-')
            {
                prefix = numPart[0].ToString();
                sign = 1;
            }
            int idx = sign;
            while (idx < numPart.Length && (char.IsDigit(numPart[idx]) || numPart[idx] == '.'))
                idx++;
            string suffix = idx < numPart.Length ? numPart.Substring(idx) : "";
            string numStr = numPart.Substring(sign, idx - sign);
            // Text with no leading digits, such as "x1.5" or "%", parses nothing and is returned
            // unchanged.
            if (!float.TryParse(numStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float num)) return numPart;
            float scaled = num * lv;
            // Integer inputs stay integers: "+2%" at level 3 gives "+6%". Decimal inputs keep up
            // to two places in invariant culture.
            string scaledStr = numStr.Contains('.') ? scaled.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : ((int)System.Math.Round(scaled)).ToString();
            return prefix + scaledStr + suffix;
        }

        /// <summary>
        /// Keeps digits, signs, '.', '%', spaces and ASCII letters, and drops everything else such
        /// as Chinese characters or full-width brackets. "+20%（上限）" gives "+20%". If nothing is
        /// kept, the raw text is returned.
        /// </summary>
        private static string 提取数值部分(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            var sb = new System.Text.StringBuilder(raw.Length);
            foreach (char c in raw)
            {
                if (char.IsDigit(c) || c == '+' || c == '-' || c == '.' || c == '%' || c == ' ' || c == 's'
                    || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == 'x')
                {
                    sb.Append(c);
                }
            }
            return sb.Length > 0 ? sb.ToString() : raw;
        }

        // --- 文本清理 ---

        public static string 移除Emoji(string text)
        {
            // Drops four decorative BMP symbols and every valid surrogate pair, which covers code
            // points above U+FFFF where most emoji live. Lone surrogates and other BMP symbols are
            // kept, and the result is trimmed.
            if (string.IsNullOrEmpty(text)) return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '✦' || c == '★' || c == '◆' || c == '⚡') continue;
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    i++;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        // --- 商店 ---

        public static string 兑换Tab文本(string 消耗key, string 消耗fallback, string 产出key, string 产出fallback)
        {
            // Each currency name resolves on its own key with its own fallback before going into
            // the tab template as {0} (cost) and {1} (product).
            string 消耗名 = 取(消耗key, 消耗fallback);
            string 产出名 = 取(产出key, 产出fallback);
            return 本地化模板格式("家园新版_兑换_Tab格式", "{0} 可换 {1}", "{0} for {1}", 消耗名, 产出名);
        }

        public static string 兑换汇率文本(long 消耗量, string 消耗名, long 产出量, string 产出名, string 倍率)
        {
            // "#,0" inserts group separators in the current culture, e.g. 12000 gives "12,000"
            // under English. A keyed template that uses a placeholder above {4} fails to format
            // and is shown raw.
            return 本地化模板格式("家园新版_兑换_汇率格式",
                "{0:#,0} {1} 可换 {2:#,0} {3}  倍率 {4}",
                "{0:#,0} {1} for {2:#,0} {3}  Rate {4}",
                消耗量, 消耗名, 产出量, 产出名, 倍率);
        }

        // --- 增益属性 ---

        public static string 增益属性名(增益属性枚举 属性)
        {
            // Most attributes reuse existing keys from the character panel and the general
            // sections. Unlisted members try "家园新版_增益属性_{member name}" and show the member name on
            // a miss.
            switch (属性)
            {
                case 增益属性枚举.宠物数量: return 取("属性_宠物数量", "宠物数量");
                case 增益属性枚举.魔法回复: return 取("通用描述_魔法回复", "魔法回复");
                case 增益属性枚举.物理攻击: return 取("角色面板_物理攻击", "物理攻击");
                case 增益属性枚举.魔法攻击: return 取("角色面板_魔法攻击", "魔法攻击");
                case 增益属性枚举.防御: return 取("角色面板_防御", "防御");
                case 增益属性枚举.移动速度: return 取("角色面板_移动速度", "移动速度");
                case 增益属性枚举.暴击概率: return 取("角色面板_暴击率", "暴击率");
                case 增益属性枚举.暴击伤害: return 取("角色面板_暴击伤害", "暴击伤害");
                case 增益属性枚举.生命回复: return 取("通用描述_生命回复", "生命回复");
                case 增益属性枚举.宠物掌握: return 取("角色面板_宠物掌握", "宠物掌握");
                case 增益属性枚举.情绪价值上限: return 取("角色面板_情绪价值上限", "情绪价值上限");
                case 增益属性枚举.火焰掌握: return 取("角色面板_火焰掌握", "火焰掌握");
                case 增益属性枚举.冰霜掌握: return 取("角色面板_冰霜掌握", "冰霜掌握");
                case 增益属性枚举.黑暗掌握: return 取("角色面板_黑暗掌握", "黑暗掌握");
                case 增益属性枚举.神圣掌握: return 取("角色面板_神圣掌握", "神圣掌握");
                default: return 取($"家园新版_增益属性_{属性}", 属性.ToString());
            }
        }

        // --- 木材 ---

        public static string 木材名(string 木材类型)
        {
            // The five listed wood types reuse resource keys, so they match the wood entries in
            // 建筑产出类型. Other strings are sanitised into a key, and a null type ends up as the empty
            // string.
            if (木材类型 == "树枝") return 取("资源_树枝", "树枝");
            if (木材类型 == "松木") return 取("资源_松木", "松木");
            if (木材类型 == "橡木") return 取("资源_橡木", "橡木");
            if (木材类型 == "胡桃") return 取("资源_胡桃", "胡桃");
            if (木材类型 == "银木") return 取("资源_银木", "银木");
            return 取($"家园新版_木材_{键片段(木材类型)}", 木材类型);
        }

        // --- 果实 ---

        public static string 果实名称(果实类型 类型)
        {
            // With no 家园管理器 instance, or no plant for the fruit's integer value, the plant-based
            // keys are skipped.
            植物配置 植物 = 家园管理器.Instance?.获取果实对应植物配置((int)类型);
            if (植物 != null)
            {
                string 翻译 = 取($"家园_{植物.名称}", null);
                if (!string.IsNullOrEmpty(翻译)) return 翻译;
                翻译 = 取($"家园新版_植物名称_{植物.名称}", null);
                if (!string.IsNullOrEmpty(翻译)) return 翻译;
                // Same order as 植物名称, except that a non-Chinese miss does not return the config
                // name and falls through to the enum name instead.
                if (当前是中文语言() && !string.IsNullOrEmpty(植物.名称)) return 植物.名称;
                int displayLv = 家园管理器.获取植物显示等级(植物);
                翻译 = 取($"家园新版_植物名称_Lv{displayLv}", null);
                if (!string.IsNullOrEmpty(翻译)) return 翻译;
            }

            string 原始名 = 类型.ToString();
            // A name ending in "果" is first tried without that final character, e.g. "X果" tries
            // "家园_X" and then "家园_X果". A total miss gives an empty string.
            if (原始名.EndsWith("果", StringComparison.Ordinal))
            {
                string 底名 = 原始名.Substring(0, 原始名.Length - 1);
                string 翻译 = 取($"家园_{底名}", null);
                if (!string.IsNullOrEmpty(翻译)) return 翻译;
            }
            return 取($"家园_{原始名}", string.Empty);
        }

        // --- 产出类型 ---

        public static string 产出类型名(家园产出类型 类型)
        {
            // The listed outputs share keys with other systems; unlisted members use a
            // "家园新版_产出类型_" key and show the member name on a miss.
            switch (类型)
            {
                case 家园产出类型.金币: return 取("通用_金币", "金币");
                case 家园产出类型.钻石: return 取("通用_钻石", "钻石");
                case 家园产出类型.灵魂石: return 取("材料_灵魂石", "灵魂石");
                case 家园产出类型.遗迹钥匙: return 取("材料_遗迹钥匙", "遗迹钥匙");
                case 家园产出类型.简历: return 取("物品_佣兵简历", "简历");
                default: return 取($"家园新版_产出类型_{类型}", 类型.ToString());
            }
        }

        public static string 产出类型名(建筑产出类型 类型)
        {
            // Overload for building outputs. The wood entries use the same resource keys as 木材名,
            // so both show identical text.
            switch (类型)
            {
                case 建筑产出类型.无: return 取("家园_无", "无");
                case 建筑产出类型.金币: return 取("通用_金币", "金币");
                case 建筑产出类型.钻石: return 取("通用_钻石", "钻石");
                case 建筑产出类型.灵魂石: return 取("材料_灵魂石", "灵魂石");
                case 建筑产出类型.遗迹钥匙: return 取("材料_遗迹钥匙", "遗迹钥匙");
                case 建筑产出类型.简历: return 取("物品_佣兵简历", "简历");
                case 建筑产出类型.水: return 取("资源_水", "水");
                case 建筑产出类型.树枝: return 取("资源_树枝", "树枝");
                case 建筑产出类型.松木: return 取("资源_松木", "松木");
                case 建筑产出类型.橡木: return 取("资源_橡木", "橡木");
                case 建筑产出类型.胡桃: return 取("资源_胡桃", "胡桃");
                case 建筑产出类型.银木: return 取("资源_银木", "银木");
                case 建筑产出类型.废料: return 取("资源_废料", "废料");
                case 建筑产出类型.情绪价值: return 取("资源_情绪价值", "情绪价值");
                default: return 取($"家园新版_产出类型_{类型}", 类型.ToString());
            }
        }
    }
}
