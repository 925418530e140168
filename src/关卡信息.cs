/*
 * Drives one dungeon entry button on the map and the shared stage info panel it opens. Hovering
 * runs the full unlock check and swaps the button's material and lock overlay. Clicking saves the
 * game, opens 地图.关卡信息 and calls 刷新 with the scene's stored difficulty selection. 刷新 resolves the
 * effective scene and fills the shared 地图 fields: name, description, icon, unlock hint or enter
 * button, difficulty buttons, recorded floor and wave, and the drop-level text. It also rebuilds
 * the drop list inside an auto-configured scroll view. Unlock results are persisted per save slot
 * in ES3, and old PlayerPrefs entries are moved over on first access.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class 关卡信息 : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
{
    /// <summary>
    /// Full key is prefix + slot + "." + scene enum value. For example, slot 2 and scene value 3
    /// give "Map.PermanentlyUnlocked.2.3".
    /// </summary>
    private const string 副本永久解锁键前缀 = "Map.PermanentlyUnlocked.";
    // 旧镇没有独立定义主要解锁前置场景，仍保留冒险等级门槛。
    private const int 旧镇解锁冒险等级 = 5;
    /// <summary>
    /// Adventure-level requirement, used only as the last fallback in 当前场景是否解锁. That happens when
    /// the scene has no predecessor rule, meaning its enum value is zero or below.
    /// </summary>
    public int 要求等级;

    /// <summary>
    /// Shared panel controller. This component writes its 名称/描述 texts, 选择场景, 关卡类, 记录层 and 记录波次, and
    /// reads its containers and scrollbar.
    /// </summary>
    public 地图 地图;
    /// <summary>
    /// Serves both as a localization key and as a lookup key into 地图Key到场景, and takes precedence
    /// over the inspector 场景.
    /// </summary>
    public string 名称;
    /// <summary>
    /// When this value is itself a 地图Key到场景 key, it only identifies the scene and is not used as
    /// the description key.
    /// </summary>
    public string 描述;
    /// <summary>单个掉落展示项预制体；运行时会逐项实例化到奖励物容器。</summary>
    public GameObject 掉落展示项预制体;
    /// <summary>
    /// Left empty, this is filled on first refresh from an ancestor ScrollRect of 地图.奖励物容器, or by
    /// adding one to the container's parent.
    /// </summary>
    [Header("掉落面板滚动")]
    /// <summary>副本掉落滚动视图；未指定时按奖励物容器自动查找或创建。</summary>
    public ScrollRect 掉落滚动视图;
    /// <summary>可选：副本掉落滚动条（如果挂在容器外部或需强制指定）。</summary>
    public Scrollbar 掉落滚动条;

    /// <summary>
    /// Hover materials for the button's own Image: 未解锁 when locked, 已解锁 when unlocked, 默认 on exit
    /// and at Start.
    /// </summary>
    public Material 未解锁;
    public Material 已解锁;
    public Material 默认;

    /// <summary>
    /// When set, the entry is locked and ignores clicks unless GamePlay reports the formal version.
    /// </summary>
    public bool 正式版再解锁;

    /// <summary>
    /// Fallback scene, used only when 名称, 描述 and the GameObject name all fail to match a 地图Key到场景
    /// key.
    /// </summary>
    public 战斗画面.场景 场景;

    /// <summary>
    /// Sprite pair used by 刷新难度材质 only when any of the three shader materials below is unassigned.
    /// </summary>
    public Sprite 难度已解锁材质;
    public Sprite 难度未解锁材质;

    /// <summary>
    /// Each child is one difficulty button: child index i stands for difficulty i+1. Every child
    /// needs at least three children of its own, used as the unlocked, selected and locked markers.
    /// </summary>
    public Transform 难度容器;

    /// <summary>
    /// The shader path in 刷新难度材质 is taken only when all three of these materials are assigned.
    /// </summary>
    [Header("难度按钮Shader材质效果")]
    public Material 难度未解锁效果;
    public Material 难度已解锁效果;
    public Material 难度选中效果;


    /// <summary>
    /// Lookup from name keys to scenes, the inverse of 获取场景本地化名称Key. Note that the key "法则神殿" maps
    /// to 规则神殿. Adding a scene means updating both tables.
    /// </summary>
    private static readonly Dictionary<string, 战斗画面.场景> 地图Key到场景 = new Dictionary<string, 战斗画面.场景>
    {
        { "地图_精灵之森", 战斗画面.场景.精灵之森 },
        { "地图_旧镇", 战斗画面.场景.旧镇 },
        { "地图_女妖花园", 战斗画面.场景.女妖花园 },
        { "地图_黄昏庭院", 战斗画面.场景.黄昏庭院 },
        { "地图_血族古堡", 战斗画面.场景.血族古堡 },
        { "地图_北涯雪山", 战斗画面.场景.北涯雪山 },
        { "地图_荒蛮草原", 战斗画面.场景.荒蛮草原 },
        { "地图_永夜暗泽", 战斗画面.场景.永夜暗泽 },
        { "地图_闹鬼农场", 战斗画面.场景.闹鬼农场 },
        { "地图_绿洲镇", 战斗画面.场景.绿洲镇 },
        { "地图_孢子祖地", 战斗画面.场景.孢子祖地 },
        { "地图_天神塔遗迹", 战斗画面.场景.天神塔遗迹 },
        { "地图_远古竞技场", 战斗画面.场景.远古竞技场 },
        { "创世塔", 战斗画面.场景.创世塔 },
        { "法则神殿", 战斗画面.场景.规则神殿 },
        { "古神墓地", 战斗画面.场景.古神墓地 },
        { "伊甸园", 战斗画面.场景.伊甸园 },
        { "镜世界", 战斗画面.场景.镜世界 },
        { "南天门", 战斗画面.场景.南天门 },
        { "花果山", 战斗画面.场景.花果山 },
        { "彩虹桥", 战斗画面.场景.彩虹桥 },
        { "阿斯加德", 战斗画面.场景.阿斯加德 },
    };

    /// <summary>
    /// True when the flag is set and either no GamePlay instance exists or its version is not 正式,
    /// so a missing GamePlay counts as locked.
    /// </summary>
    private bool 是否版本锁定()
    {
        return 正式版再解锁 && (GamePlay.Instance == null || GamePlay.Instance.版本 != GamePlay.游戏版本.正式);
    }

    /// <summary>
    /// Tries 名称, then 描述, then the GameObject name as 地图Key到场景 keys, and the first hit wins. With
    /// no match it returns the inspector 场景.
    /// </summary>
    private 战斗画面.场景 获取有效场景()
    {
        战斗画面.场景 mapped;
        if (!string.IsNullOrEmpty(名称) && 地图Key到场景.TryGetValue(名称, out mapped))
        {
            return mapped;
        }

        if (!string.IsNullOrEmpty(描述) && 地图Key到场景.TryGetValue(描述, out mapped))
        {
            return mapped;
        }

        if (!string.IsNullOrEmpty(gameObject.name) && 地图Key到场景.TryGetValue(gameObject.name, out mapped))
        {
            return mapped;
        }

        return 场景;
    }

    public 战斗画面.场景 获取当前有效场景()
    {
        return 获取有效场景();
    }

    /// <summary>主要解锁前置副本：通关上一场景指定难度档，或其最高层数/当前记录层达到指定层。</summary>
    private bool 尝试获取前置副本解锁条件(
        战斗画面.场景 目标场景,
        out 战斗画面.场景 前置场景,
        out int 需求层数,
        out int 需求难度起始,
        out int 需求难度结束)
    {
        // Default out values, returned as-is with false for scenes whose enum value is zero or
        // below, which therefore have no predecessor.
        前置场景 = 战斗画面.场景.精灵之森;
        需求层数 = 0;
        需求难度起始 = 1;
        需求难度结束 = 1;
        if ((int)目标场景 <= 0)
        {
            return false;
        }

        // The predecessor is always the previous enum value.
        前置场景 = (战斗画面.场景)((int)目标场景 - 1);
        // Enum values 1 to 5 need floor 50 on one difficulty of the predecessor, with difficulty =
        // predecessor value + 1 clamped to 1..5. For example, target 3 gives predecessor 2 on
        // difficulty 3. Difficulties are 1-based here, and the caller converts them to 0-based
        // indices.
        if ((int)目标场景 <= 5)
        {
            需求层数 = 50;
            需求难度起始 = Mathf.Clamp((int)前置场景 + 1, 1, 5);
            需求难度结束 = 需求难度起始;
            return true;
        }

        // 之后的后续副本统一要求地狱通关
        需求层数 = 200;
        // For example, target 7 gives predecessor 6, floor 200, difficulties 5 through 6 (indices
        // 4 and 5).
        需求难度起始 = 5;
        需求难度结束 = 6;

        return true;
    }
    /// <summary>
    /// Maps a scene to its localization key. Any scene not listed falls back to the 精灵之森 key.
    /// </summary>
    private static string 获取场景本地化名称Key(战斗画面.场景 场景类型)
    {
        switch (场景类型)
        {
            case 战斗画面.场景.精灵之森:
                return "地图_精灵之森";
            case 战斗画面.场景.旧镇:
                return "地图_旧镇";
            case 战斗画面.场景.女妖花园:
                return "地图_女妖花园";
            case 战斗画面.场景.黄昏庭院:
                return "地图_黄昏庭院";
            case 战斗画面.场景.血族古堡:
                return "地图_血族古堡";
            case 战斗画面.场景.北涯雪山:
                return "地图_北涯雪山";
            case 战斗画面.场景.荒蛮草原:
                return "地图_荒蛮草原";
            case 战斗画面.场景.永夜暗泽:
                return "地图_永夜暗泽";
            case 战斗画面.场景.闹鬼农场:
                return "地图_闹鬼农场";
            case 战斗画面.场景.绿洲镇:
                return "地图_绿洲镇";
            case 战斗画面.场景.孢子祖地:
                return "地图_孢子祖地";
            case 战斗画面.场景.天神塔遗迹:
                return "地图_天神塔遗迹";
            case 战斗画面.场景.远古竞技场:
                return "地图_远古竞技场";
            case 战斗画面.场景.创世塔:
                return "创世塔";
            case 战斗画面.场景.规则神殿:
                return "法则神殿";
            case 战斗画面.场景.古神墓地:
                return "古神墓地";
            case 战斗画面.场景.伊甸园:
                return "伊甸园";
            case 战斗画面.场景.镜世界:
                return "镜世界";
            case 战斗画面.场景.南天门:
                return "南天门";
            case 战斗画面.场景.花果山:
                return "花果山";
            case 战斗画面.场景.彩虹桥:
                return "彩虹桥";
            case 战斗画面.场景.阿斯加德:
                return "阿斯加德";
            default:
                return "地图_精灵之森";
        }
    }

    /// <summary>
    /// Returns the I2 translation, or the key itself when the translation is empty, so a missing
    /// entry shows its raw key. An empty or null key gives an empty string.
    /// </summary>
    private static string 取翻译文本(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        var text = LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(text))
        {
            return text;
        }

        return key;
    }

    /// <summary>
    /// Uses 名称 when set; otherwise uses the scene's standard name key.
    /// </summary>
    private string 解析关卡名称Key(战斗画面.场景 当前场景)
    {
        if (!string.IsNullOrEmpty(名称))
        {
            return 名称;
        }

        return 获取场景本地化名称Key(当前场景);
    }

    /// <summary>
    /// Uses 描述 as a key only when it is not a scene-identifying map key. Otherwise it uses the
    /// scene's name key + "介绍", such as "地图_旧镇介绍".
    /// </summary>
    private string 解析关卡描述Key(战斗画面.场景 当前场景)
    {
        if (!string.IsNullOrEmpty(描述) && !地图Key到场景.ContainsKey(描述))
        {
            return 描述;
        }

        return 获取场景本地化名称Key(当前场景) + "介绍";
    }

    private string 获取场景显示名(战斗画面.场景 场景类型)
    {
        return 取翻译文本(获取场景本地化名称Key(场景类型));
    }

    /// <summary>
    /// Checks run in a fixed order: version lock, then 伊甸园, 镜世界, the two DLC groups and other 外域
    /// scenes, then the stored permanent flag, 旧镇, own progress, later-scene progress, the
    /// predecessor rule, and finally 要求等级. Most success paths store a permanent flag. The hint is
    /// meaningful only when the method returns false.
    /// </summary>
    private bool 当前场景是否解锁(战斗画面.场景 当前场景, out string 解锁提示文本, int 当前难度 = 1)
    {
        解锁提示文本 = string.Empty;

        // 正式版再解锁的副本在非正式版本中直接锁定，不解析其它解锁条件。
        if (是否版本锁定())
        {
            解锁提示文本 = LocalizationManager.GetTranslation("测试_解锁");
            return false;
        }

        // 伊甸园 needs adventure level 1000 and is persisted once reached.
        if (当前场景 == 战斗画面.场景.伊甸园)
        {
            var 伊甸园已解锁 = GamePlay.Instance != null && GamePlay.Instance.冒险等级 >= 1000;
            if (伊甸园已解锁)
            {
                记录永久解锁(当前场景);
                return 伊甸园已解锁;
            }

            解锁提示文本 = LocalizationManager.GetTranslation("通用_冒险等级") + ":" + 1000.ToString();
            return 伊甸园已解锁;
        }

        // Handled before the generic 外域 branch so that meeting the 外域 condition is also persisted
        // for this scene. The hint is set even when the scene turns out unlocked.
        if (当前场景 == 战斗画面.场景.镜世界)
        {
            解锁提示文本 = LocalizationManager.GetTranslation("外域解锁条件");
            var 镜世界已解锁 = 外域管理.满足外域开启条件();
            if (镜世界已解锁)
            {
                记录永久解锁(当前场景);
            }
            return 镜世界已解锁;
        }

        // DLC scenes depend only on DLC activation. The permanent flag is written but never
        // consulted for them, because these branches return before 是否永久解锁.
        if (外域管理.是东方神话场景(当前场景))
        {
            var 东方神话已激活 = 外域管理.东方神话DLC已激活();
            if (东方神话已激活)
            {
                记录永久解锁(当前场景);
                return true;
            }

            解锁提示文本 = LocalizationManager.GetTranslation("东方神话_DLC提示");
            return false;
        }

        if (外域管理.是诸神黄昏场景(当前场景))
        {
            var 诸神黄昏已激活 = 外域管理.诸神黄昏DLC已激活();
            if (诸神黄昏已激活)
            {
                记录永久解锁(当前场景);
                return true;
            }

            解锁提示文本 = LocalizationManager.GetTranslation("诸神黄昏_DLC提示");
            return false;
        }

        // Remaining 外域 scenes are re-evaluated on every call and never persisted.
        if (外域管理.是外域场景(当前场景))
        {
            解锁提示文本 = LocalizationManager.GetTranslation("外域解锁条件");
            return 外域管理.满足外域开启条件();
        }

        // The stored flag lets a scene stay open after its condition stops holding. It is checked
        // only after the special branches above.
        if (是否永久解锁(当前场景))
        {
            return true;
        }

        // May be null; the progress helpers treat a null 战斗画面 as having no records.
        var zb = 层级.Instance != null && 层级.Instance.战斗画面 != null
            ? 层级.Instance.战斗画面.GetComponent<战斗画面>()
            : null;

        // 旧镇 skips the predecessor rule: own or later-scene progress unlocks it, else adventure
        // level 旧镇解锁冒险等级.
        if (当前场景 == 战斗画面.场景.旧镇)
        {
            if (该场景存在历史进度(zb, 当前场景) || 存在后续副本已解锁或有进度(当前场景, zb))
            {
                记录永久解锁(当前场景);
                return true;
            }

            解锁提示文本 = LocalizationManager.GetTranslation("通用_冒险等级") + ":" + 旧镇解锁冒险等级.ToString();
            var 冒险等级满足旧镇 = GamePlay.Instance != null && GamePlay.Instance.冒险等级 >= 旧镇解锁冒险等级;
            if (冒险等级满足旧镇)
            {
                记录永久解锁(当前场景);
            }

            return 冒险等级满足旧镇;
        }

        // Any floor above 1 on any difficulty of this scene unlocks it, which keeps scenes open
        // after their records are reached another way.
        if (该场景存在历史进度(zb, 当前场景))
        {
            记录永久解锁(当前场景);
            return true;
        }

        // Progress in any later ordinary scene implies this one was passed, so it is unlocked too.
        if (存在后续副本已解锁或有进度(当前场景, zb))
        {
            记录永久解锁(当前场景);
            return true;
        }

        战斗画面.场景 前置场景;
        int 需求层数;
        int 需求难度起始;
        int 需求难度结束;
        if (尝试获取前置副本解锁条件(当前场景, out 前置场景, out 需求层数, out 需求难度起始, out 需求难度结束))
        {
            var combat = zb;
            // Without battle records, the predecessor rule cannot be evaluated, so the scene stays
            // locked with an empty hint.
            if (combat == null)
            {
                return false;
            }

            // Takes the highest of the record floor and best floor across the required indices.
            // For example, start 5 and end 6 scan indices 4 and 5, and floor 200 on either one
            // passes.
            var 最高记录层 = 0;
            for (var 难度索引 = 需求难度起始 - 1; 难度索引 < 需求难度结束; 难度索引++)
            {
                var 记录层 = combat.安全获取层数记录(前置场景, 难度索引);
                var 最高层 = combat.安全获取最高层数(前置场景, 难度索引);
                最高记录层 = Mathf.Max(最高记录层, Mathf.Max(记录层, 最高层));
            }

            var 前置场景名称 = 获取场景显示名(前置场景);
            var 需求层数文本 = string.Format(LocalizationManager.GetTranslation("主UI_第X层"), 需求层数);
            // A single difficulty prints one name; a range prints both names joined by "/", such
            // as the hell name followed by the hell name plus "S".
            var difficultyName = 需求难度起始 == 需求难度结束
                ? 获取难度显示名(需求难度起始)
                : 获取难度显示名(需求难度起始) + "/" + 获取难度显示名(需求难度结束);
            var 需求难度文本 = 前置场景名称 + " " + difficultyName;
            解锁提示文本 = string.Format(LocalizationManager.GetTranslation("难度_解锁提示"), 需求难度文本, 需求层数文本);

            var 满足前置副本层数 = 最高记录层 >= 需求层数;
            if (!满足前置副本层数 && 该场景存在历史进度(combat, 当前场景))
            {
                满足前置副本层数 = true;
            }

            if (满足前置副本层数)
            {
                记录永久解锁(当前场景);
            }

            return 满足前置副本层数;
        }

        // Reached only for scenes without a predecessor rule, which are gated by this component's
        // 要求等级.
        解锁提示文本 = LocalizationManager.GetTranslation("通用_冒险等级") + ":" + 要求等级.ToString();
        var 冒险等级满足 = GamePlay.Instance != null && GamePlay.Instance.冒险等级 >= 要求等级;
        if (冒险等级满足)
        {
            记录永久解锁(当前场景);
        }

        return 冒险等级满足;
    }

    /// <summary>
    /// Slot used in unlock keys. It is 0 when no save is loaded or its 序号 is not positive, so those
    /// cases share one key space.
    /// </summary>
    private static int 获取当前存档槽位()
    {
        if (层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.序号 > 0)
        {
            return 层级.Instance.存档.序号;
        }

        return 0;
    }

    private static string 获取永久解锁键(战斗画面.场景 场景类型)
    {
        var 槽位 = 获取当前存档槽位();
        return string.Format("{0}{1}.{2}", 副本永久解锁键前缀, 槽位, (int)场景类型);
    }

    /// <summary>
    /// Reads the ES3 flag first and swallows any exception. When ES3 has no key, a legacy
    /// PlayerPrefs value of 1 is copied into the save and then deleted. The method returns true
    /// even if either migration step fails.
    /// </summary>
    private static bool 是否永久解锁(战斗画面.场景 场景类型)
    {
        var key = 获取永久解锁键(场景类型);

        try
        {
            if (ES3.KeyExists(key))
            {
                return ES3.Load<bool>(key, false);
            }
        }
        catch
        {
        }

        // 兼容历史 PlayerPrefs 记录：首次访问自动迁移，避免解锁遗失
        if (PlayerPrefs.GetInt(key, 0) == 1)
        {
            try
            {
                存档.安全写入存档(file => file.Save<bool>(key, true));
            }
            catch
            {
            }

            try
            {
                PlayerPrefs.DeleteKey(key);
                PlayerPrefs.Save();
            }
            catch
            {
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// When ES3 already holds true, this only clears the legacy PlayerPrefs entry. Otherwise it
    /// writes true and then clears the legacy entry. Each step has its own try, so a failure in one
    /// does not skip the next.
    /// </summary>
    private static void 记录永久解锁(战斗画面.场景 场景类型)
    {
        var key = 获取永久解锁键(场景类型);

        try
        {
            if (ES3.KeyExists(key) && ES3.Load<bool>(key, false))
            {
                if (PlayerPrefs.GetInt(key, 0) == 1)
                {
                    PlayerPrefs.DeleteKey(key);
                    PlayerPrefs.Save();
                }
                return;
            }
        }
        catch
        {
        }

        try
        {
            存档.安全写入存档(file => file.Save<bool>(key, true));
        }
        catch
        {
        }

        try
        {
            if (PlayerPrefs.GetInt(key, 0) == 1)
            {
                PlayerPrefs.DeleteKey(key);
                PlayerPrefs.Save();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Scans difficulty indices 0 through 6, so unlocking does not depend on which difficulty is
    /// currently selected.
    /// </summary>
    private bool 该场景存在历史进度(战斗画面 zb, 战斗画面.场景 场景类型)
    {
        if (zb == null)
        {
            return false;
        }

        // 检查所有难度的历史进度，避免低难度/简单难度副本因切换难度按钮变灰。
        for (var 难度索引 = 0; 难度索引 <= 6; 难度索引++)
        {
            if (指定难度存在进度(zb, 场景类型, 难度索引))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Floor 1 is the starting value, so only a best or recorded floor above 1 counts as progress.
    /// </summary>
    private static bool 指定难度存在进度(战斗画面 zb, 战斗画面.场景 场景类型, int 难度索引)
    {
        if (zb == null || 难度索引 < 0)
        {
            return false;
        }

        var 最高层数 = zb.安全获取最高层数(场景类型, 难度索引);
        var 层数记录 = zb.安全获取层数记录(场景类型, 难度索引);
        return 最高层数 > 1 || 层数记录 > 1;
    }

    /// <summary>
    /// Walks later scenes by enum value up to 12. The first one already flagged, or with progress
    /// (which is then flagged), makes this scene count as unlocked.
    /// </summary>
    private bool 存在后续副本已解锁或有进度(战斗画面.场景 当前场景, 战斗画面 zb)
    {
        for (var 场景序号 = (int)当前场景 + 1; 场景序号 <= 12; 场景序号++)
        {
            var 目标场景 = (战斗画面.场景)场景序号;
            if (是否永久解锁(目标场景))
            {
                return true;
            }

            if (该场景存在历史进度(zb, 目标场景))
            {
                记录永久解锁(目标场景);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Selected difficulty, 1-based, for the ordinary scenes; any other scene gives 1.
    /// </summary>
    private int 获取场景当前选择难度(战斗画面 zb, 战斗画面.场景 当前场景)
    {
        switch (当前场景)
        {
            case 战斗画面.场景.精灵之森: return zb.精灵之森难度选择记录;
            case 战斗画面.场景.旧镇: return zb.旧镇难度选择记录;
            case 战斗画面.场景.女妖花园: return zb.女妖花园难度选择记录;
            case 战斗画面.场景.黄昏庭院: return zb.黄昏庭院难度选择记录;
            case 战斗画面.场景.血族古堡: return zb.血族古堡难度选择记录;
            case 战斗画面.场景.北涯雪山: return zb.北涯雪山难度选择记录;
            case 战斗画面.场景.荒蛮草原: return zb.荒蛮草原难度选择记录;
            case 战斗画面.场景.永夜暗泽: return zb.永夜暗泽难度选择记录;
            case 战斗画面.场景.闹鬼农场: return zb.闹鬼农场难度选择记录;
            case 战斗画面.场景.绿洲镇: return zb.绿洲镇难度选择记录;
            case 战斗画面.场景.孢子祖地: return zb.孢子祖地难度选择记录;
            case 战斗画面.场景.天神塔遗迹: return zb.天神塔遗迹难度选择记录;
            case 战斗画面.场景.远古竞技场: return zb.远古竞技场难度选择记录;
            default: return 1;
        }
    }

    /// <summary>
    /// Maps 1-based difficulty to a localized name. 5 and 6 share the hell key, and 6 gets an "S"
    /// suffix. Out-of-range values fall back to the 普通 name.
    /// </summary>
    private string 获取难度显示名(int 难度)
    {
        var 基础Key = "难度_普通";
        switch (难度)
        {
            case 1: 基础Key = "难度_简单"; break;
            case 2: 基础Key = "难度_普通"; break;
            case 3: 基础Key = "难度_困难"; break;
            case 4: 基础Key = "难度_噩梦"; break;
            case 5: 基础Key = "难度_地狱"; break;
            case 6: 基础Key = "难度_地狱"; break;
        }

        var 基础文本 = LocalizationManager.GetTranslation(基础Key);
        if (难度 == 6)
        {
            return 基础文本 + "S";
        }
        return 基础文本;
    }

    /// <summary>
    /// Builds "Lv.min-max". The minimum comes from difficulty 1, first wave, and the maximum from
    /// difficulty 6 with a large wave cap. Branch order matters: 外域普通 scenes are checked before the
    /// individual special scenes. Out values named ignoredLv are discarded.
    /// </summary>
    private string 获取地图总掉落等级文本(战斗画面.场景 当前场景)
    {
        int 最低等级;
        int 最高等级;
        int ignoredLv;

        // 外域使用自有怪物等级表，不读取掉率配置的等级范围。
        if (外域管理.是外域普通场景(当前场景))
        {
            外域管理.尝试计算外域怪物基础等级(当前场景, 1, 1, out 最低等级);
            外域管理.尝试计算外域怪物基础等级(当前场景, 6, 99999, out 最高等级);
            return string.Format("Lv.{0}-{1}", 最低等级, 最高等级);
        }

        if (当前场景 == 战斗画面.场景.古神墓地)
        {
            return 外域管理.获取古神墓地总掉落等级文本();
        }

        if (当前场景 == 战斗画面.场景.伊甸园)
        {
            // Fixed range for 伊甸园, which has no calculated levels.
            return "Lv.300-400";
        }

        if (当前场景 == 战斗画面.场景.镜世界)
        {
            外域管理.尝试计算镜世界掉落等级(1, 1, out 最低等级, out ignoredLv);
            外域管理.尝试计算镜世界掉落等级(6, 99999, out ignoredLv, out 最高等级);
            return string.Format("Lv.{0}-{1}", 最低等级, 最高等级);
        }

        if (外域管理.是东方神话场景(当前场景))
        {
            int 东方神话最低等级;
            int 东方神话最高等级;
            外域管理.尝试计算东方神话掉落等级(1, 1, out 东方神话最低等级, out ignoredLv);
            外域管理.尝试计算东方神话掉落等级(6, 99999, out ignoredLv, out 东方神话最高等级);
            // The minimum is raised to at least 1, and the maximum is raised to at least the
            // minimum.
            var displayMinimum = Mathf.Max(1, 东方神话最低等级);
            return string.Format("Lv.{0}-{1}", displayMinimum, Mathf.Max(displayMinimum, 东方神话最高等级));
        }

        // All other DLC scenes share one calculation with a wave cap of 8000.
        if (外域管理.是DLC场景(当前场景))
        {
            int rawMinimum;
            外域管理.尝试计算DLC掉落等级(1, 1, out rawMinimum, out ignoredLv);
            int rawMaximum;
            外域管理.尝试计算DLC掉落等级(6, 8000, out ignoredLv, out rawMaximum);
            return string.Format("Lv.{0}-{1}", rawMinimum, rawMaximum);
        }

        // Without a drop-rate configuration, the text falls back to "Lv.1-1".
        if (GamePlay.Instance == null || GamePlay.Instance.掉率配置 == null)
        {
            return "Lv.1-1";
        }

        GamePlay.Instance.掉率配置.查询掉落等级范围(当前场景, 1, 1, out 最低等级, out ignoredLv);
        GamePlay.Instance.掉率配置.查询掉落等级范围(当前场景, 6, 1, 10000, out ignoredLv, out 最高等级);

        // For example, a configured range of 0..0 becomes "Lv.1-1", and 12..8 becomes "Lv.12-12".
        var 场景最低等级 = Mathf.Max(1, 最低等级);
        var 场景最高等级 = Mathf.Max(场景最低等级, 最高等级);

        return string.Format("Lv.{0}-{1}", 场景最低等级, 场景最高等级);
    }
    /// <summary>鼠标指针进入按钮时触发：按解锁状态切换材质</summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        鼠标进入();
    }

    /// <summary>鼠标指针离开按钮时触发：恢复默认材质</summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        鼠标离开();
    }

    /// <summary>
    /// Click handling is in 鼠标点击 so it can also be triggered outside the event system.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        鼠标点击();
    }

    private void Start()
    {
        // Child 1 is the lock overlay that hovering shows for locked scenes. It starts hidden.
        if (transform.childCount > 1) transform.GetChild(1).gameObject.SetActive(false);

        // 确保副本图标默认可见：透明的图标恢复不透明，并在未设置尺寸时铺满父节点
        var image = GetComponent<Image>();
        if (image != null)
        {
            image.material = 默认;

            // Only a transparent icon that has a sprite is made opaque. It is stretched to fill
            // its parent only if it still has zero size and centered anchors.
            if (image.sprite != null && image.color.a <= 0f)
            {
                image.color = new Color(1f, 1f, 1f, 1f);

                var rt = transform as RectTransform;
                if (rt != null
                    && rt.sizeDelta == Vector2.zero
                    && rt.anchorMin == new Vector2(0.5f, 0.5f)
                    && rt.anchorMax == new Vector2(0.5f, 0.5f))
                {
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.sizeDelta = Vector2.zero;
                    rt.anchoredPosition = Vector2.zero;
                }
            }
        }
    }
    private void OnEnable()
    {
        // Child 2, when it carries a TextMeshProUGUI, shows the drop-level range each time the
        // button is enabled.
        if (transform.childCount > 2)
        {
            var tmp = transform.GetChild(2).GetComponent<TextMeshProUGUI>();
            if (tmp != null)
            {
                tmp.text = 获取地图总掉落等级文本(获取有效场景());
            }
        }
    }
    /// <summary>
    /// 难度 is a 0-based difficulty index: 鼠标点击 passes the stored 1-based selection minus 1. It is
    /// forwarded to the unlock check, 刷新难度材质 and the record lookups.
    /// </summary>
    public void 刷新(int 难度)
    {
        var 当前场景 = 获取有效场景();

        地图.名称.text = 取翻译文本(解析关卡名称Key(当前场景));
        地图.描述.text = 取翻译文本(解析关卡描述Key(当前场景));
        地图.选择场景 = 当前场景;

        // 仅显示当前地图对应图标
        foreach (Transform child in 地图.图标层)
        {
            // Hides every icon first so only the matching one stays visible.
            child.gameObject.SetActive(false);
        }

        // The icon child is looked up by the enum name. 规则神殿's icon node is named "法则神殿" instead.
        var 图标名称 = 当前场景.ToString();

        //规则神殿特殊处理
        if (当前场景 == 战斗画面.场景.规则神殿)
        {
            图标名称 = "法则神殿";
        }

        var 图标节点 = 地图.图标层.Find(图标名称);
        if (图标节点 != null)
        {
            图标节点.gameObject.SetActive(true);
        }

        gameObject.SetActive(true);

        // The drop list is rebuilt before the unlock check, so drops are shown for locked scenes
        // too.
        刷新奖励显示();


        string 解锁提示文本;
        var 当前难度解锁 = 当前场景是否解锁(当前场景, out 解锁提示文本, 难度);
        // 伊甸园 never shows difficulty buttons.
        var 显示难度面板 = 当前场景 != 战斗画面.场景.伊甸园;
        if (显示难度面板)
        {
            确保绑定共享难度容器();
        }
        // A locked scene shows the hint in place of the enter button and hides the difficulty
        // panel.
        if (!当前难度解锁)
        {
            地图.解锁提示.gameObject.SetActive(true);
            地图.解锁提示.text = 解锁提示文本;
            地图.进入游戏.gameObject.SetActive(false);
            隐藏共享难度面板();
        }
        else
        {
            地图.进入游戏.gameObject.SetActive(true);
            地图.解锁提示.gameObject.SetActive(false);

            if (显示难度面板 && 难度容器 != null)
            {
                显示共享难度面板();
                刷新难度材质(难度);
            }
            else
            {
                隐藏共享难度面板();
            }
        }

        var zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        // When 刷新难度材质 ran, it already loaded 记录层/记录波次 for this index. Otherwise they are loaded
        // here, with 伊甸园 fixed at floor 1, wave 1.
        if (!(当前难度解锁 && 显示难度面板 && 难度容器 != null))
        {
            地图.记录层 = 当前场景 == 战斗画面.场景.伊甸园 ? 1 : zb.安全获取层数记录(当前场景, 难度);
            地图.记录波次 = 当前场景 == 战斗画面.场景.伊甸园 ? 1 : zb.安全获取波次记录(当前场景, 难度);
        }
        var 外域普通场景 = 外域管理.是外域普通场景(当前场景);
        // 外域普通 scenes show the largest of 1, the recorded floor and the best floor, without
        // changing stored records.
        var 显示最高层数 = 外域普通场景
            ? Mathf.Max(new[] { 1, 地图.记录层, zb.安全获取最高层数(当前场景, 难度) })
            : zb.安全获取最高层数(当前场景, 难度);
        if (!外域普通场景)
        {
            // 如果当前难度没有最高层数记录，但有层数记录（说明完成过），则使用层数记录作为最高层数
            if (显示最高层数 <= 1 && 地图.记录层 > 1)
            {
                // For example, best floor 1 with recorded floor 35 shows 35 and writes 35 back as
                // the best floor.
                显示最高层数 = 地图.记录层;
                zb.尝试更新最高层数(当前场景, 难度, 地图.记录层);
            }
            else if (地图.记录层 > 显示最高层数)
            {
                // 记录层超过最高层数时回退到最高层数，并清空波次记录。
                地图.记录层 = 显示最高层数;
                // For example, recorded floor 40 with best floor 30 resets the record to 30 and
                // its wave to 0, both on screen and in 战斗画面.
                地图.记录波次 = 0;
                zb.安全设置层数记录(当前场景, 难度, 显示最高层数);
                zb.安全设置波次记录(当前场景, 难度, 0);
            }
        }
        地图.刷新新版进度(地图.记录层, 地图.记录波次, 显示最高层数);

        // 显示该地图总掉落怪物等级范围（全难度 + 全波次）
        var 地图总掉落等级文本 = 获取地图总掉落等级文本(当前场景);
        // Writes to this button's child 2. Only when that child lacks a TextMeshProUGUI does the
        // text go to the list node's child 2 instead.
        if (transform.childCount > 2)
        {
            var tmp = transform.GetChild(2).GetComponent<TextMeshProUGUI>();
            if (tmp != null)
                tmp.text = 地图总掉落等级文本;
            else if (地图 != null && 地图.关卡信息 != null && 地图.关卡信息 != gameObject)
            {
                // 兼容：副本图标挂在【副本按钮】根节点，而掉落Text留在关卡信息列表时同步写入
                var 列表副本节点 = 地图.关卡信息.GetComponent<关卡信息>();
                if (列表副本节点 != null && 列表副本节点.transform.childCount > 2)
                {
                    var tmpList = 列表副本节点.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
                    if (tmpList != null)
                        tmpList.text = 地图总掉落等级文本;
                }
            }
        }
    }

    /// <summary>
    /// Resolution order: own field, then 地图.难度容器, then the first child of the "难度" node under
    /// 地图.关卡信息 (or the node itself if it has no children). The result found this way is also stored
    /// back into 地图 when 地图 had none.
    /// </summary>
    private void 确保绑定共享难度容器()
    {
        if (难度容器 == null && 地图 != null)
        {
            难度容器 = 地图.难度容器;
        }

        if (难度容器 == null && 地图 != null && 地图.关卡信息 != null)
        {
            var 基础信息 = 地图.关卡信息.transform.Find("难度");
            if (基础信息 != null)
            {
                难度容器 = 基础信息.childCount > 0 ? 基础信息.GetChild(0) : 基础信息;
                if (地图.难度容器 == null)
                {
                    地图.难度容器 = 难度容器;
                }
            }
        }
    }

    /// <summary>
    /// Activates the "难度" node, the container and the container's parent, since any of them may
    /// have been hidden by an earlier refresh.
    /// </summary>
    private void 显示共享难度面板()
    {
        if (地图 != null && 地图.关卡信息 != null)
        {
            var 基础信息 = 地图.关卡信息.transform.Find("难度");
            if (基础信息 != null)
            {
                基础信息.gameObject.SetActive(true);
            }
        }

        if (难度容器 != null)
        {
            难度容器.gameObject.SetActive(true);
            if (难度容器.parent != null)
            {
                难度容器.parent.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Turning off the "难度" node hides the whole panel without changing each button's state.
    /// </summary>
    private void 隐藏共享难度面板()
    {
        if (地图 == null || 地图.关卡信息 == null)
        {
            return;
        }

        // 只隐藏共享“难度”面板（与“副本功能/副本掉落/难度容器”同级），不触碰难度图标Image自身
        var 基础信息 = 地图.关卡信息.transform.Find("难度");
        if (基础信息 != null)
        {
            基础信息.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears the container, then adds resource, equipment and item entries in that order, and
    /// finally refreshes the scroll view. Each entry is wrapped in its own try so one failing entry
    /// is logged and the rest still appear. Without a prefab, the cleared container stays empty.
    /// </summary>
    private void 刷新奖励显示()
    {
        if (地图 == null || 地图.奖励物容器 == null)
        {
            return;
        }

        清空奖励显示();

        if (掉落展示项预制体 == null)
        {
            Debug.LogWarning("[关卡信息] 未配置掉落展示项预制体：" + name);
            return;
        }

        var 资源管理 = 获取资源组件();
        var 当前场景 = 获取有效场景();
        // 伊甸园 shows no resource or equipment drops; its items come from 获取奖励物品显示列表 instead.
        var 掉落资源列表 = 当前场景 == 战斗画面.场景.伊甸园 ? null : 获取奖励资源显示列表(当前场景);
        var 掉落装备列表 = 当前场景 == 战斗画面.场景.伊甸园 ? null : 获取奖励装备显示列表(当前场景);
        if (掉落资源列表 != null)
        {
            for (var index = 0; index < 掉落资源列表.Count; index++)
            {
                try
                {
                    var 资源类型 = 掉落资源列表[index];
                    var 材料 = 资源管理 != null ? 资源管理.获取材料base(资源类型) : null;
                    var 资源图标 = 材料 != null && 资源管理 != null ? 资源管理.获取资源图标(材料) : null;
                    创建资源奖励显示节点(资源类型, 材料, 资源图标);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[关卡信息] 创建资源掉落展示节点失败: index={index}, error={ex.Message}");
                }
            }
        }

        if (掉落装备列表 != null)
        {
            for (var index = 0; index < 掉落装备列表.Count; index++)
            {
                try
                {
                    var 装备 = 掉落装备列表[index];
                    if (装备 == null)
                    {
                        continue;
                    }

                    创建装备奖励显示节点(装备);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[关卡信息] 创建装备掉落展示节点失败: index={index}, error={ex.Message}");
                }
            }
        }

        var 掉落物品列表 = 获取奖励物品显示列表(当前场景);
        if (掉落物品列表 != null)
        {
            for (var index = 0; index < 掉落物品列表.Count; index++)
            {
                try
                {
                    创建物品奖励显示节点(掉落物品列表[index]);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[关卡信息] 创建物品掉落展示节点失败: index={index}, error={ex.Message}");
                }
            }
        }

        刷新掉落滚动组件();
    }

    /// <summary>
    /// Starts from the scene's drop list from 掉落信息服务. It removes a resource only when its known
    /// drop scenes are non-empty and exclude this scene; a null or empty scene list keeps it. A
    /// null drop list becomes an empty list.
    /// </summary>
    private List<资源UI.资源类型> 获取奖励资源显示列表(战斗画面.场景 当前场景)
    {
        var 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        var 掉落列表 = 掉落信息服务.获取场景资源掉落列表(当前场景, 掉率配置);
        if (掉落列表 == null)
        {
            return new List<资源UI.资源类型>();
        }

        // 与关卡列表一致：仅显示在当前场景掉落的资源，避免外域信息面板误显示其它普通副本资源
        掉落列表.RemoveAll(类型 =>
        {
            var 场景列表 = 掉落信息服务.获取资源掉落场景(类型, 掉率配置);
            return 场景列表 != null && 场景列表.Count > 0 && !场景列表.Contains(当前场景);
        });

        return 掉落列表;
    }

    /// <summary>
    /// Same filter as for resources; null equipment entries are removed too.
    /// </summary>
    private List<EquipBase> 获取奖励装备显示列表(战斗画面.场景 当前场景)
    {
        var 掉率配置 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        var 掉落列表 = 掉落信息服务.获取场景装备掉落列表(当前场景, 掉率配置);
        if (掉落列表 == null)
        {
            return new List<EquipBase>();
        }

        // 与关卡列表一致：仅显示在当前场景掉落的装备，外域不误展示DLC装备
        掉落列表.RemoveAll(装备 =>
        {
            if (装备 == null)
            {
                return true;
            }

            var 场景列表 = 掉落信息服务.获取装备掉落场景(装备, 掉率配置);
            return 场景列表 != null && 场景列表.Count > 0 && !场景列表.Contains(当前场景);
        });

        return 掉落列表;
    }

    /// <summary>
    /// Returns null for every scene except 伊甸园. For 伊甸园 it returns the king chest followed by the
    /// three experience books loaded from Resources. Missing assets are skipped, and the HashSet
    /// stops the same prefab being listed twice.
    /// </summary>
    private static List<GameObject> 获取奖励物品显示列表(战斗画面.场景 当前场景)
    {
        if (当前场景 != 战斗画面.场景.伊甸园)
        {
            return null;
        }

        var 掉落物品列表 = new List<GameObject>();
        var 已加入物品 = new HashSet<GameObject>();

        var 王者宝箱 = GamePlay.Instance != null ? GamePlay.Instance.王者宝箱 : null;
        if (王者宝箱 != null && 已加入物品.Add(王者宝箱))
        {
            掉落物品列表.Add(王者宝箱);
        }

        string[] 经验书预制体名称 =
        {
            "物品_低级经验书",
            "物品_中级经验书",
            "物品_高级经验书",
        };

        for (var index = 0; index < 经验书预制体名称.Length; index++)
        {
            var 经验书预制体 = Resources.Load<GameObject>(经验书预制体名称[index]);
            if (经验书预制体 != null && 已加入物品.Add(经验书预制体))
            {
                掉落物品列表.Add(经验书预制体);
            }
        }

        return 掉落物品列表;
    }

    private void 清空奖励显示()
    {
        // Iterates from the last child down so indices stay valid while children are destroyed.
        for (var i = 地图.奖励物容器.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(地图.奖励物容器.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Prefers GamePlay's resource component, falling back to the one on 层级's resource UI object;
    /// returns null if neither exists.
    /// </summary>
    private static 资源UI 获取资源组件()
    {
        if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
        {
            return GamePlay.Instance.资源;
        }

        if (层级.Instance != null && 层级.Instance.资源UI != null)
        {
            return 层级.Instance.资源UI.GetComponent<资源UI>();
        }

        return null;
    }

    /// <summary>
    /// 材料 and 图标 may be null when no resource component is found; the node is still created.
    /// </summary>
    private void 创建资源奖励显示节点(资源UI.资源类型 资源类型, 材料base 材料, Sprite 图标)
    {
        var 节点 = 创建展示节点基底($"资源_{资源类型}", 图标);
        if (节点 == null) return;

        var 节点信息 = 节点.GetComponent<掉落展示项信息>();
        if (节点信息 == null)
        {
            节点信息 = 节点.AddComponent<掉落展示项信息>();
        }

        节点信息.初始化资源(资源类型, 材料, 图标);
    }

    private void 创建装备奖励显示节点(EquipBase 装备)
    {
        var 节点 = 创建展示节点基底(装备.name, 装备.图标);
        if (节点 == null) return;

        var 节点信息 = 节点.GetComponent<掉落展示项信息>();
        if (节点信息 == null)
        {
            节点信息 = 节点.AddComponent<掉落展示项信息>();
        }

        节点信息.初始化装备(装备, 装备.图标);
    }

    /// <summary>
    /// Prefabs without a Goodsbase component are skipped, since the node needs its icon and data.
    /// </summary>
    private void 创建物品奖励显示节点(GameObject 物品预制体)
    {
        var 物品组件 = 物品预制体 != null ? 物品预制体.GetComponent<Goodsbase>() : null;
        if (物品组件 == null)
        {
            return;
        }

        var 节点 = 创建展示节点基底(物品预制体.name, 物品组件.图标);
        if (节点 == null)
        {
            return;
        }

        var 节点信息 = 节点.GetComponent<掉落展示项信息>();
        if (节点信息 == null)
        {
            节点信息 = 节点.AddComponent<掉落展示项信息>();
        }

        节点信息.初始化物品(物品组件, 物品组件.图标);
    }

    /// <summary>
    /// Returns null when the prefab, 地图 or the container is missing. Otherwise it instantiates
    /// under 地图.奖励物容器 at scale 0.7 and size 65×90, falling back to the name "掉落展示项". A child named
    /// "icon", if present, receives the sprite with its aspect preserved.
    /// </summary>
    private GameObject 创建展示节点基底(string 节点名, Sprite 图标)
    {
        if (掉落展示项预制体 == null || 地图 == null || 地图.奖励物容器 == null)
        {
            return null;
        }

        var 节点 = GameObject.Instantiate(掉落展示项预制体, 地图.奖励物容器);
        节点.name = string.IsNullOrEmpty(节点名) ? "掉落展示项" : 节点名;

        var 节点Rect = 节点.GetComponent<RectTransform>();
        if (节点Rect != null)
        {
            节点Rect.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            节点Rect.sizeDelta = new Vector2(65f, 90f);
        }

        var 图标节点 = 节点.transform.Find("icon");
        if (图标节点 != null)
        {
            var 图标图像 = 图标节点.GetComponent<Image>();
            if (图标图像 != null)
            {
                图标图像.sprite = 图标;
                图标图像.preserveAspect = true;
            }
        }

        return 节点;
    }
    /// <summary>
    /// 刷新副本掉落Scroll。
    /// 结构要求：Scroll View -> Viewport -> Content -> 掉落展示项；Scrollbar 作为 ScrollRect 的兄弟节点。
    /// </summary>
    private void 刷新掉落滚动组件()
    {
        if (地图 == null || 地图.奖励物容器 == null)
        {
            return;
        }

        var 内容 = 地图.奖励物容器 as RectTransform;
        if (内容 == null)
        {
            return;
        }

        // Ensures the content has a layout group and a size fitter first, so its height grows with
        // the entries and can scroll.
        确保掉落容器组件(内容);

        if (掉落滚动视图 == null)
        {
            掉落滚动视图 = 查找匹配内容的滚动视图(内容);
        }

        if (掉落滚动视图 == null)
        {
            掉落滚动视图 = 尝试创建掉落滚动视图(内容);
        }

        if (掉落滚动视图 == null)
        {
            return;
        }

        // Without an assigned viewport, the ScrollRect's own transform serves as the viewport and
        // gets a mask.
        var 视口 = 掉落滚动视图.viewport != null ? 掉落滚动视图.viewport : 掉落滚动视图.transform as RectTransform;
        if (视口 != null)
        {
            掉落滚动视图.viewport = 视口;
            确保视口裁剪组件(视口);
        }

        if (掉落滚动视图.content != 内容)
        {
            掉落滚动视图.content = 内容;
        }

        if (掉落滚动视图.content == 内容 && 视口 != null)
        {
            掉落滚动视图.vertical = true;
            掉落滚动视图.horizontal = false;
            掉落滚动视图.movementType = ScrollRect.MovementType.Clamped;
            // When the viewport is the scroll view itself there is no separate area to expand, so
            // the scrollbar only auto-hides.
            掉落滚动视图.verticalScrollbarVisibility = 掉落滚动视图.transform == 视口
                ? ScrollRect.ScrollbarVisibility.AutoHide
                : ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
        }

        // Scrollbar lookup order: 地图.掉落面板滚动条, then the ScrollRect's own, then the first one found
        // under the ScrollRect's parent.
        if (掉落滚动条 == null)
        {
            if (地图 != null && 地图.掉落面板滚动条 != null)
            {
                掉落滚动条 = 地图.掉落面板滚动条;
            }
            else if (掉落滚动视图.verticalScrollbar != null)
            {
                掉落滚动条 = 掉落滚动视图.verticalScrollbar;
            }
            else
            {
                // 兼容：未上场编辑器绑定时，按「与 ScrollRect 同级」自动查找滚动条
                掉落滚动条 = 查找同容器滚动条(掉落滚动视图.transform);
            }
        }

        if (掉落滚动条 != null && 掉落滚动视图.verticalScrollbar != 掉落滚动条)
        {
            掉落滚动视图.verticalScrollbar = 掉落滚动条;
        }

        // Forces the layout to rebuild now, so the content height matches the new entries before
        // the scroll position is set.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(内容);
        if (掉落滚动视图.viewport != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(掉落滚动视图.viewport);
        }

        if (刷新后回到顶部)
        {
            // 1 is the top in ScrollRect's normalized vertical position.
            掉落滚动视图.verticalNormalizedPosition = 1f;
        }
    }

    /// <summary>
    /// Adds a top-left GridLayoutGroup (50×50 cells, 5 spacing) only when no LayoutGroup exists. A
    /// new ContentSizeFitter gets preferred height; an existing one has only an unconstrained
    /// vertical fit changed.
    /// </summary>
    private static void 确保掉落容器组件(RectTransform 内容)
    {
        if (内容 == null)
        {
            return;
        }

        if (内容.GetComponent<LayoutGroup>() == null)
        {
            var 布局追加 = 内容.gameObject.AddComponent<GridLayoutGroup>();
            布局追加.childAlignment = TextAnchor.UpperLeft;
            布局追加.cellSize = new Vector2(50f, 50f);
            布局追加.spacing = new Vector2(5f, 5f);
        }

        var 尺寸适配 = 内容.GetComponent<ContentSizeFitter>();
        var 尺寸适配新增 = false;
        if (尺寸适配 == null)
        {
            尺寸适配 = 内容.gameObject.AddComponent<ContentSizeFitter>();
            尺寸适配新增 = true;
        }

        if (尺寸适配新增)
        {
            尺寸适配.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            尺寸适配.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        else if (尺寸适配.verticalFit == ContentSizeFitter.FitMode.Unconstrained)
        {
            尺寸适配.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
    }

    /// <summary>
    /// Uses the content's parent as the viewport and adds a ScrollRect there if none exists.
    /// Returns null when the content has no RectTransform parent.
    /// </summary>
    private static ScrollRect 尝试创建掉落滚动视图(RectTransform 内容)
    {
        if (内容 == null)
        {
            return null;
        }

        var 视口 = 内容.parent as RectTransform;
        if (视口 == null)
        {
            return null;
        }

        var 滚动视图 = 视口.GetComponent<ScrollRect>();
        if (滚动视图 == null)
        {
            滚动视图 = 视口.gameObject.AddComponent<ScrollRect>();
        }

        return 滚动视图;
    }

    /// <summary>
    /// Adds a RectMask2D only when neither RectMask2D nor Mask is present, so existing clipping is
    /// kept.
    /// </summary>
    private static void 确保视口裁剪组件(RectTransform 视口)
    {
        if (视口 == null)
        {
            return;
        }

        if (视口.GetComponent<RectMask2D>() != null)
        {
            return;
        }

        if (视口.GetComponent<Mask>() != null)
        {
            return;
        }

        视口.gameObject.AddComponent<RectMask2D>();
    }

    /// <summary>
    /// Searches the content and its ancestors, inactive ones included. It prefers a ScrollRect
    /// whose content is already this container, and otherwise takes the first one returned.
    /// </summary>
    private static ScrollRect 查找匹配内容的滚动视图(RectTransform 内容)
    {
        if (内容 == null)
        {
            return null;
        }

        var 滚动视图集合 = 内容.GetComponentsInParent<ScrollRect>(true);
        for (var index = 0; index < 滚动视图集合.Length; index++)
        {
            var 滚动视图 = 滚动视图集合[index];
            if (滚动视图 != null && 滚动视图.content == 内容)
            {
                return 滚动视图;
            }
        }

        return 滚动视图集合.Length > 0 ? 滚动视图集合[0] : null;
    }

    /// <summary>
    /// Takes the first Scrollbar anywhere under the scroll node's parent, including inactive and
    /// nested ones, or under the node itself when it has no parent.
    /// </summary>
    private static Scrollbar 查找同容器滚动条(Transform 滚动节点)
    {
        if (滚动节点 == null)
        {
            return null;
        }

        var 父容器 = 滚动节点.parent != null ? 滚动节点.parent : 滚动节点;
        var 滚动条列表 = 父容器.GetComponentsInChildren<Scrollbar>(true);
        if (滚动条列表 == null || 滚动条列表.Length == 0)
        {
            return null;
        }

        return 滚动条列表[0];
    }

    /// <summary>
    /// Reads the highest unlocked difficulty and the 1-based selected difficulty for the scene, and
    /// loads the record floor and wave for the 0-based 难度 into 地图. Then it styles each button. For
    /// example, unlocked 3 and selected 2 make child 0 unlocked, child 1 selected, child 2 unlocked
    /// and the rest locked. Scenes not listed keep 1 and 1 and leave the 地图 records unchanged.
    /// </summary>
    public void 刷新难度材质(int 难度)
    {
        var 难度解锁 = 1;
        var 记录难度 = 1;
        var combat = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        var 当前场景 = 获取有效场景();
        switch (当前场景)
        {
            case 战斗画面.场景.精灵之森:
                难度解锁 = combat.精灵之森难度解锁;
                记录难度 = combat.精灵之森难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.精灵之森, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.精灵之森, 难度);
                break;
            case 战斗画面.场景.旧镇:
                难度解锁 = combat.旧镇难度解锁;
                记录难度 = combat.旧镇难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.旧镇, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.旧镇, 难度);
                break;
            case 战斗画面.场景.女妖花园:
                难度解锁 = combat.女妖花园难度解锁;
                记录难度 = combat.女妖花园难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.女妖花园, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.女妖花园, 难度);
                break;
            case 战斗画面.场景.黄昏庭院:
                难度解锁 = combat.黄昏庭院难度解锁;
                记录难度 = combat.黄昏庭院难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.黄昏庭院, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.黄昏庭院, 难度);
                break;
            case 战斗画面.场景.血族古堡:
                难度解锁 = combat.血族古堡难度解锁;
                记录难度 = combat.血族古堡难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.血族古堡, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.血族古堡, 难度);
                break;
            case 战斗画面.场景.北涯雪山:
                难度解锁 = combat.北涯雪山难度解锁;
                记录难度 = combat.北涯雪山难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.北涯雪山, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.北涯雪山, 难度);
                break;
            case 战斗画面.场景.荒蛮草原:
                难度解锁 = combat.荒蛮草原难度解锁;
                记录难度 = combat.荒蛮草原难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.荒蛮草原, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.荒蛮草原, 难度);
                break;
            case 战斗画面.场景.永夜暗泽:
                难度解锁 = combat.永夜暗泽难度解锁;
                记录难度 = combat.永夜暗泽难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.永夜暗泽, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.永夜暗泽, 难度);
                break;
            case 战斗画面.场景.闹鬼农场:
                难度解锁 = combat.闹鬼农场难度解锁;
                记录难度 = combat.闹鬼农场难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.闹鬼农场, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.闹鬼农场, 难度);
                break;
            case 战斗画面.场景.绿洲镇:
                难度解锁 = combat.绿洲镇难度解锁;
                记录难度 = combat.绿洲镇难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.绿洲镇, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.绿洲镇, 难度);
                break;
            case 战斗画面.场景.孢子祖地:
                难度解锁 = combat.孢子祖地难度解锁;
                记录难度 = combat.孢子祖地难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.孢子祖地, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.孢子祖地, 难度);
                break;
            case 战斗画面.场景.天神塔遗迹:
                难度解锁 = combat.天神塔遗迹难度解锁;
                记录难度 = combat.天神塔遗迹难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.天神塔遗迹, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.天神塔遗迹, 难度);
                break;
            case 战斗画面.场景.远古竞技场:
                难度解锁 = combat.远古竞技场难度解锁;
                记录难度 = combat.远古竞技场难度选择记录;
                地图.记录层 = combat.安全获取层数记录(战斗画面.场景.远古竞技场, 难度);
                地图.记录波次 = combat.安全获取波次记录(战斗画面.场景.远古竞技场, 难度);
                break;
            // 外域 and DLC scenes keep their selected difficulty in 外域管理 instead of 战斗画面.
            case 战斗画面.场景.创世塔:
                难度解锁 = combat.创世塔难度解锁;
                记录难度 = 外域管理.获取外域难度选择记录(当前场景);
                地图.记录层 = combat.安全获取层数记录(当前场景, 难度);
                地图.记录波次 = combat.安全获取波次记录(当前场景, 难度);
                break;
            case 战斗画面.场景.规则神殿:
                难度解锁 = combat.法则神殿难度解锁;
                记录难度 = 外域管理.获取外域难度选择记录(当前场景);
                地图.记录层 = combat.安全获取层数记录(当前场景, 难度);
                地图.记录波次 = combat.安全获取波次记录(当前场景, 难度);
                break;
            case 战斗画面.场景.古神墓地:
                难度解锁 = 外域管理.获取古神难度解锁(-1);
                记录难度 = 外域管理.获取外域难度选择记录(当前场景);
                地图.记录层 = combat.安全获取层数记录(当前场景, 难度);
                地图.记录波次 = combat.安全获取波次记录(当前场景, 难度);
                break;
            case 战斗画面.场景.镜世界:
                // 镜世界 always has at least its first difficulty unlocked.
                难度解锁 = Mathf.Max(1, combat.镜世界难度解锁);
                记录难度 = 外域管理.获取外域难度选择记录(当前场景);
                地图.记录层 = combat.安全获取层数记录(当前场景, 难度);
                地图.记录波次 = combat.安全获取波次记录(当前场景, 难度);
                break;
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                难度解锁 = 外域管理.获取DLC难度解锁(combat, 当前场景);
                记录难度 = 外域管理.获取外域难度选择记录(当前场景);
                地图.记录层 = combat.安全获取层数记录(当前场景, 难度);
                地图.记录波次 = combat.安全获取波次记录(当前场景, 难度);
                break;
            case 战斗画面.场景.伊甸园:
                难度解锁 = 1;
                记录难度 = 1;
                地图.记录层 = 1;
                地图.记录波次 = 1;
                break;
        }
        // The loop count is 0 when no container is bound, so the method then only updates the
        // records.
        for (var i = 0; i < (难度容器 != null ? 难度容器.childCount : 0); i++)
        {
            var 子物体 = 难度容器.GetChild(i);
            var 图标 = 子物体.GetComponent<Image>();
            var 已解锁 = i + 1 <= 难度解锁;
            var 已选择 = i + 1 == 记录难度;
            // Shader path: the sprite stays the unlocked sprite and the state is shown through the
            // material and markers. Selected turns on children 0 and 1, unlocked turns on child 0,
            // and locked turns on child 2. Selected wins even on a locked difficulty.
            if (难度未解锁效果 != null && 难度已解锁效果 != null && 难度选中效果 != null)
            {
                图标.sprite = 难度已解锁材质;
                子物体.GetChild(0).gameObject.SetActive(false);
                子物体.GetChild(1).gameObject.SetActive(false);
                子物体.GetChild(2).gameObject.SetActive(false);
                if (已选择)
                {
                    图标.material = 难度选中效果;
                    子物体.GetChild(0).gameObject.SetActive(true);
                    子物体.GetChild(1).gameObject.SetActive(true);
                }
                else if (已解锁)
                {
                    图标.material = 难度已解锁效果;
                    子物体.GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    图标.material = 难度未解锁效果;
                    子物体.GetChild(2).gameObject.SetActive(true);
                }
            }
            else
            {
                // Sprite path: locked or unlocked swaps the sprite and clears the material, and
                // child 1 is then turned on for the selected difficulty independently of lock
                // state.
                子物体.GetChild(1).gameObject.SetActive(false);

                if (已解锁)
                {
                    图标.sprite = 难度已解锁材质;
                    图标.material = null;
                    子物体.GetChild(0).gameObject.SetActive(true);
                    子物体.GetChild(2).gameObject.SetActive(false);
                }
                else
                {
                    图标.sprite = 难度未解锁材质;
                    图标.material = null;

                    子物体.GetChild(0).gameObject.SetActive(false);
                    子物体.GetChild(2).gameObject.SetActive(true);
                }
                if (已选择)
                {
                    子物体.GetChild(1).gameObject.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Runs the full unlock check on every hover, so a met condition can be persisted here too.
    /// Unlocked uses 已解锁 and hides the overlay; locked uses 未解锁 and shows it.
    /// </summary>
    public void 鼠标进入()
    {
        string 解锁提示文本;
        if (当前场景是否解锁(获取有效场景(), out 解锁提示文本))
        {
            var image = GetComponent<Image>();
            if (image != null) image.material = 已解锁;

            if (transform.childCount > 1) transform.GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            var image = GetComponent<Image>();
            if (image != null) image.material = 未解锁;

            if (transform.childCount > 1) transform.GetChild(1).gameObject.SetActive(true);
        }
    }
    public void 鼠标离开()
    {
        var image = GetComponent<Image>();
        if (image != null) image.material = 默认;

        if (transform.childCount > 1) transform.GetChild(1).gameObject.SetActive(false);
    }

    /// <summary>
    /// Saves first, then resolves the difficulty from its per-scene record and refreshes the shared
    /// panel.
    /// </summary>
    public void 鼠标点击()
    {
        // 版本锁定的入口直接忽略点击，不显示信息卡。
        if (是否版本锁定())
        {
            return;
        }

        层级.Instance.存档.保存游戏();

        var 当前场景 = 获取有效场景();

        string 解锁提示;
        // An unlocked 伊甸园 opens its entry prompt without the info panel. A locked one falls
        // through so the panel can show the level hint.
        if (当前场景 == 战斗画面.场景.伊甸园 && 当前场景是否解锁(当前场景, out 解锁提示))
        {
            地图.选择场景 = 当前场景;
            进入伊甸园提示框.Instance?.显示提示框();
            return;
        }

        地图.关卡信息.SetActive(true);
        // Tells the shared panel which entry it is showing.
        地图.关卡类 = this;

        // Stays 1 for any scene not listed below.
        var 难度 = 1;
        var combat = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        var 当前场景难度目标 = 获取有效场景();
        switch (当前场景难度目标)
        {
            case 战斗画面.场景.精灵之森: 难度 = combat.精灵之森难度选择记录; break;
            case 战斗画面.场景.旧镇: 难度 = combat.旧镇难度选择记录; break;
            case 战斗画面.场景.女妖花园: 难度 = combat.女妖花园难度选择记录; break;
            case 战斗画面.场景.黄昏庭院: 难度 = combat.黄昏庭院难度选择记录; break;
            case 战斗画面.场景.血族古堡: 难度 = combat.血族古堡难度选择记录; break;
            case 战斗画面.场景.北涯雪山: 难度 = combat.北涯雪山难度选择记录; break;
            case 战斗画面.场景.荒蛮草原: 难度 = combat.荒蛮草原难度选择记录; break;
            case 战斗画面.场景.永夜暗泽: 难度 = combat.永夜暗泽难度选择记录; break;
            case 战斗画面.场景.闹鬼农场: 难度 = combat.闹鬼农场难度选择记录; break;
            case 战斗画面.场景.绿洲镇: 难度 = combat.绿洲镇难度选择记录; break;
            case 战斗画面.场景.孢子祖地: 难度 = combat.孢子祖地难度选择记录; break;
            case 战斗画面.场景.天神塔遗迹: 难度 = combat.天神塔遗迹难度选择记录; break;
            case 战斗画面.场景.远古竞技场: 难度 = combat.远古竞技场难度选择记录; break;
            case 战斗画面.场景.规则神殿:
            case 战斗画面.场景.古神墓地:
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.伊甸园:
            case 战斗画面.场景.镜世界:
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                难度 = 外域管理.获取外域难度选择记录(当前场景难度目标);
                break;
        }

        // Converts the stored 1-based selection into the 0-based index that 刷新 expects.
        刷新(难度 - 1);
    }
    [Header("副本掉落配置")]
    public List<资源UI.资源类型> 奖励资源列表 = new List<资源UI.资源类型>();
    public List<EquipBase> 奖励装备列表 = new List<EquipBase>();

    /// <summary>刷新关卡信息后是否滚动奖励列表回到顶部（副本掉落列表展示）</summary>
    public bool 刷新后回到顶部 = true;
}
