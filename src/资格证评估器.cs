/*
 * Checks whether the player meets a certificate tier's three hard requirements: adventure level,
 * the number of companions at or above a level threshold, and the unlocked difficulty of one
 * scene. A static requirement table keyed by tier feeds two paths. 评估 reads live game objects and
 * returns every threshold plus localized text, while 通过离线评估 reads a save snapshot and returns only
 * a bool. 获取评估进度文本 builds a multi-line progress string on top of 评估. Text lookups fall back to the
 * key or enum name when a translation comes back empty, and no state is kept between calls.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

/// <summary>
/// 评估「资格证」报名时，玩家/队伍是否达到三项硬指标：
///   1. 冒险等级
///   2. 达标等级的队友数量（玩家层/待战区/复活区 中队员等级 >= 阈值）
///   3. 场景难度解锁
/// 同时支持实时数据与离线存档快照两种判断方式。
/// </summary>
public class 资格证评估器
{
    /// <summary>单张证照的硬性要求</summary>
    public struct 条件
    {
        public int 需求冒险等级;
        /// <summary>
        /// Level each counted companion must reach; compared with &gt;= against character.level
        /// live or 角色存档.level offline.
        /// </summary>
        public int 需求队友突破等级;
        public int 需求达标队友数量;
        public 战斗画面.场景 需求场景;
        /// <summary>
        /// Difficulty index compared with &gt;=; 获取难度名 maps 1 to 难度_简单 up to 6.
        /// </summary>
        public int 需求场景难度;
    }

    /// <summary>一次评估的结果，所有阈值内置在内以便 UI 展示。</summary>
    public struct 评估结果
    {
        public bool 通过;
        public string 描述;            // 全部通过时返回通过文案；否则返回需求列表，UI 直接展示
        public int 当前冒险等级;
        public int 需求冒险等级;
        public int 队友达标等级阈值;
        /// <summary>
        /// Holds the count of companions meeting the threshold, not the total party size.
        /// </summary>
        public int 当前队伍人数;
        public int 需求队伍人数;
        public 战斗画面.场景 需求场景;
        public int 当前场景难度解锁;
        public int 需求场景难度;
    }

    /// <summary>
    /// Every listed tier raises all thresholds over the one before. A tier not in the table gets an
    /// all-1 fallback in 评估 but fails outright in 通过离线评估.
    /// </summary>
    private static readonly Dictionary<资格证等级, 条件> 需求表 = new Dictionary<资格证等级, 条件>
    {
        { 资格证等级.高级佣兵证, new 条件 { 需求冒险等级 = 20, 需求队友突破等级 = 40, 需求达标队友数量 = 4, 需求场景 = 战斗画面.场景.精灵之森, 需求场景难度 = 3 } },
        { 资格证等级.专家级佣兵证, new 条件 { 需求冒险等级 = 30, 需求队友突破等级 = 60, 需求达标队友数量 = 6, 需求场景 = 战斗画面.场景.旧镇, 需求场景难度 = 4 } },
        { 资格证等级.大师级佣兵证, new 条件 { 需求冒险等级 = 50, 需求队友突破等级 = 80, 需求达标队友数量 = 7, 需求场景 = 战斗画面.场景.女妖花园, 需求场景难度 = 5 } },
        { 资格证等级.王级佣兵证, new 条件 { 需求冒险等级 = 80, 需求队友突破等级 = 150, 需求达标队友数量 = 8, 需求场景 = 战斗画面.场景.黄昏庭院, 需求场景难度 = 5 } },
        { 资格证等级.帝级佣兵证, new 条件 { 需求冒险等级 = 100, 需求队友突破等级 = 300, 需求达标队友数量 = 10, 需求场景 = 战斗画面.场景.北涯雪山, 需求场景难度 = 6 } }
    };

    /// <summary>根据当前在线存档/实时数据评估一次报名的硬性条件。</summary>
    public static 评估结果 评估(资格证等级 等级)
    {
        // Without a GamePlay instance the level defaults to 1, which fails every listed tier since
        // all require at least 20.
        int 当前冒险等级 = GamePlay.Instance != null ? GamePlay.Instance.冒险等级 : 1;
        if (!需求表.TryGetValue(等级, out 条件 c))
        {
            // 默认空条件（理论不会走到，保护性代码）
            c = new 条件 { 需求冒险等级 = 1, 需求队友突破等级 = 1, 需求达标队友数量 = 1, 需求场景 = 战斗画面.场景.精灵之森, 需求场景难度 = 1 };
        }

        // The live count covers the player, waiting and revive areas.
        int 队友达标数 = 统计达标队友数量(c.需求队友突破等级);
        int 场景难度 = 获取场景难度解锁(c.需求场景);

        // Each check is inclusive: for 高级佣兵证 a level of 20 passes and 19 fails.
        bool 冒险通过 = 当前冒险等级 >= c.需求冒险等级;
        bool 队友通过 = 队友达标数 >= c.需求达标队友数量;
        bool 难度通过 = 场景难度 >= c.需求场景难度;
        bool 全通过 = 冒险通过 && 队友通过 && 难度通过;

        // On failure the text lists all three requirements, even those already met.
        string 描述 = 全通过
            ? 翻译或占位("任务_资格评估通过")
            : string.Format(
                "{0}≥{1}、{2}≥Lv.{3}{4}≥{5}、{6} {7} {8}",
                翻译或占位("通用_冒险等级"), c.需求冒险等级,
                翻译或占位("主UI_佣兵"), c.需求队友突破等级, 翻译或占位("通用描述_数量"), c.需求达标队友数量,
                获取场景名(c.需求场景), 翻译或占位("冒险_难度"), 获取难度名(c.需求场景难度));

        return new 评估结果
        {
            通过 = 全通过,
            描述 = 描述,
            当前冒险等级 = 当前冒险等级,
            需求冒险等级 = c.需求冒险等级,
            队友达标等级阈值 = c.需求队友突破等级,
            当前队伍人数 = 队友达标数,
            需求队伍人数 = c.需求达标队友数量,
            需求场景 = c.需求场景,
            当前场景难度解锁 = 场景难度,
            需求场景难度 = c.需求场景难度
        };
    }

    /// <summary>根据离线快照判断三项硬指标是否满足。不修改任何状态。</summary>
    public static bool 通过离线评估(资格证等级 等级, 存档类 存档快照)
    {
        // Unlike 评估, a null snapshot or a tier missing from the table just fails.
        if (存档快照 == null) return false;
        if (!需求表.TryGetValue(等级, out 条件 c)) return false;

        // A saved level of 0 or less is treated as 1.
        int 当前冒险等级 = Mathf.Max(1, 存档快照.冒险等级);
        // Only 玩家区 and 待战区 are counted here, with no revive area, so offline and live counts can
        // differ.
        int 队友达标数 = 统计达标队友数量_存档(存档快照, c.需求队友突破等级);
        int 场景难度 = 获取场景难度解锁_存档(存档快照, c.需求场景);

        return 当前冒险等级 >= c.需求冒险等级
            && 队友达标数 >= c.需求达标队友数量
            && 场景难度 >= c.需求场景难度;
    }

    /// <summary>生成评估进度文案（含完成状态）。</summary>
    public static string 获取评估进度文本(资格证等级 等级)
    {
        // Goes through 评估, so it reflects live state rather than a save.
        评估结果 结果 = 评估(等级);
        string 证书名 = 获取证书名文本(等级);

        string 状态 = 结果.通过 ? 翻译或占位("任务状态_已完成") : 翻译或占位("任务状态_进行中");
        string 冒险 = 翻译或占位("通用_冒险等级");
        string 队友 = 翻译或占位("主UI_佣兵");
        string 数量 = 翻译或占位("通用描述_数量");
        string 难度 = 翻译或占位("冒险_难度");
        string 场景名 = 获取场景名(结果.需求场景);
        // An unlock above 6 shows as 难度_普通 through the default branch.
        string 当前难度 = 获取难度名(结果.当前场景难度解锁);
        string 需求难度 = 获取难度名(结果.需求场景难度);

        return 证书名 + " " + 状态 + "\n" +
               string.Format("{0} {1}/{2}\n", 冒险, 结果.当前冒险等级, 结果.需求冒险等级) +
               string.Format("{0}≥Lv.{1} {2} {3}/{4}\n", 队友, 结果.队友达标等级阈值, 数量, 结果.当前队伍人数, 结果.需求队伍人数) +
               场景名 + " " + 难度 + " " + 当前难度 + "/" + 需求难度;
    }

    // ---------- 实时取值 helpers ----------

    private static int 统计达标队友数量(int 等级阈值)
    {
        int 计数 = 0;
        // An exception partway through the traversal is swallowed and the count gathered so far is
        // returned.
        try
        {
            Transform[] 区域列表 = new Transform[]
            {
                层级.Instance?.玩家层,
                层级.Instance?.待战区,
                层级.Instance?.复活区
            };
            for (int i = 0; i < 区域列表.Length; i++)
            {
                Transform 区域 = 区域列表[i];
                // With no 层级 instance all three entries are null, giving 0.
                if (区域 == null) continue;
                for (int j = 0; j < 区域.childCount; j++)
                {
                    // Children without a character component are ignored.
                    character c = 区域.GetChild(j).gameObject.GetComponent<character>();
                    if (c != null && c.level >= 等级阈值) 计数++;
                }
            }
        }
        catch { }
        return 计数;
    }

    private static int 统计达标队友数量_存档(存档类 存档快照, int 等级阈值)
    {
        int 计数 = 0;
        void 统计列表(List<角色存档> 列表)
        {
            if (列表 == null) return;
            for (int j = 0; j < 列表.Count; j++)
            {
                角色存档 角色 = 列表[j];
                if (角色 != null && 角色.level >= 等级阈值) 计数++;
            }
        }
        // Checked after defining the local counter; a null snapshot yields 0.
        if (存档快照 == null) return 计数;
        统计列表(存档快照.玩家区);
        统计列表(存档快照.待战区);
        return 计数;
    }

    private static int 获取场景难度解锁(战斗画面.场景 场景类型)
    {
        战斗画面 战斗画面 = 层级.Instance?.战斗画面?.GetComponent<战斗画面>();
        // Without a battle screen component the unlock falls back to 1.
        if (战斗画面 == null) return 1;
        int 历史 = 场景类型 switch
        {
            战斗画面.场景.精灵之森 => 战斗画面.精灵之森难度解锁,
            战斗画面.场景.旧镇 => 战斗画面.旧镇难度解锁,
            战斗画面.场景.女妖花园 => 战斗画面.女妖花园难度解锁,
            战斗画面.场景.黄昏庭院 => 战斗画面.黄昏庭院难度解锁,
            战斗画面.场景.血族古堡 => 战斗画面.血族古堡难度解锁,
            战斗画面.场景.北涯雪山 => 战斗画面.北涯雪山难度解锁,
            战斗画面.场景.荒蛮草原 => 战斗画面.荒蛮草原难度解锁,
            战斗画面.场景.永夜暗泽 => 战斗画面.永夜暗泽难度解锁,
            战斗画面.场景.闹鬼农场 => 战斗画面.闹鬼农场难度解锁,
            战斗画面.场景.绿洲镇 => 战斗画面.绿洲镇难度解锁,
            战斗画面.场景.孢子祖地 => 战斗画面.孢子祖地难度解锁,
            战斗画面.场景.天神塔遗迹 => 战斗画面.天神塔遗迹难度解锁,
            战斗画面.场景.远古竞技场 => 战斗画面.远古竞技场难度解锁,
            _ => 1
        };
        // The scene being played can raise the stored unlock: stored 3 while currently on
        // difficulty 4 gives 4.
        if (战斗画面.当前场景 == 场景类型)
        {
            历史 = Mathf.Max(历史, 战斗画面.当前场景难度);
        }
        return 历史;
    }

    private static int 获取场景难度解锁_存档(存档类 存档快照, 战斗画面.场景 场景类型)
    {
        if (存档快照 == null) return 1;
        // Each saved unlock is floored at 1, and unlisted scenes give 1.
        int 表 = 场景类型 switch
        {
            战斗画面.场景.精灵之森 => Mathf.Max(1, 存档快照.精灵之森难度解锁),
            战斗画面.场景.旧镇 => Mathf.Max(1, 存档快照.旧镇难度解锁),
            战斗画面.场景.女妖花园 => Mathf.Max(1, 存档快照.女妖花园难度解锁),
            战斗画面.场景.黄昏庭院 => Mathf.Max(1, 存档快照.黄昏庭院难度解锁),
            战斗画面.场景.血族古堡 => Mathf.Max(1, 存档快照.血族古堡难度解锁),
            战斗画面.场景.北涯雪山 => Mathf.Max(1, 存档快照.北涯雪山难度解锁),
            战斗画面.场景.荒蛮草原 => Mathf.Max(1, 存档快照.荒蛮草原难度解锁),
            战斗画面.场景.永夜暗泽 => Mathf.Max(1, 存档快照.永夜暗泽难度解锁),
            战斗画面.场景.闹鬼农场 => Mathf.Max(1, 存档快照.闹鬼农场难度解锁),
            战斗画面.场景.绿洲镇 => Mathf.Max(1, 存档快照.绿洲镇难度解锁),
            战斗画面.场景.孢子祖地 => Mathf.Max(1, 存档快照.孢子祖地难度解锁),
            战斗画面.场景.天神塔遗迹 => Mathf.Max(1, 存档快照.天神塔遗迹难度解锁),
            战斗画面.场景.远古竞技场 => Mathf.Max(1, 存档快照.远古竞技场难度解锁),
            _ => 1
        };
        // Same raise as the live version, using the snapshot's current scene and difficulty.
        if (存档快照.当前场景 == 场景类型)
        {
            表 = Mathf.Max(表, 存档快照.当前场景难度);
        }
        return 表;
    }

    private static string 获取场景名(战斗画面.场景 场景类型)
    {
        // The key is "地图_" plus the enum name; an empty translation shows the raw enum name.
        string key = "地图_" + 场景类型.ToString();
        string t = LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(t) ? 场景类型.ToString() : t;
    }

    private static string 获取难度名(int 难度索引)
    {
        // Indexes 5 and 6 share one key; 6 is told apart only by the "S" appended after
        // translation.
        string key = 难度索引 switch
        {
            1 => "难度_简单",
            2 => "难度_普通",
            3 => "难度_困难",
            4 => "难度_噩梦",
            5 => "难度_地狱",
            6 => "难度_地狱",
            _ => "难度_普通"
        };
        string t = LocalizationManager.GetTranslation(key);
        // A missing translation returns the bare key, so index 6 then gets no "S".
        if (string.IsNullOrEmpty(t)) return key;
        if (难度索引 == 6) t += "S";
        return t;
    }

    public static string 获取证书名文本(资格证等级 等级)
    {
        string key = 等级 switch
        {
            资格证等级.高级佣兵证 => "任务_高级佣兵证",
            资格证等级.专家级佣兵证 => "任务_专家级佣兵证",
            资格证等级.大师级佣兵证 => "任务_大师级佣兵证",
            资格证等级.王级佣兵证 => "任务_王级佣兵证",
            资格证等级.帝级佣兵证 => "任务_帝级佣兵证",
            _ => null
        };
        // Tiers without a mapped key show their enum name.
        if (string.IsNullOrEmpty(key)) return 等级.ToString();
        string t = LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(t) ? key : t;
    }

    /// <summary>占位：如果翻译缺失，回退到 key 本身。</summary>
    private static string 翻译或占位(string key)
    {
        // A null or empty key yields an empty string without a lookup.
        if (string.IsNullOrEmpty(key)) return "";
        string t = LocalizationManager.GetTranslation(key);
        return string.IsNullOrEmpty(t) ? key : t;
    }
}
