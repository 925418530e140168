/*
 * Runs the legend-boss challenge window. The player picks one of eight bosses and either a
 * difficulty from 1 to 6 or an extreme tier from 1 to 10; the window shows the key cost and the
 * reward text, spawns the boss through a portal coroutine, scales its stats, and can repeat
 * challenges in an auto loop. Selection is kept in three places: instance fields for the open
 * window, static caches tied to the loaded save index, and the player save record, which OnEnable
 * reads and selection changes write back. Unlocks follow Boss项目顺序: a player clear at difficulty 6
 * unlocks the next boss, and clearing the last boss unlocks extreme mode. Spawning runs 刷BOSS,
 * then 传送门刷怪, then 挑战BOSS, guarded by a session counter that each cancel increments so that stale
 * coroutines exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using I2.Loc;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// OnEnable publishes the active window through the static Instance, and the static unlock and
/// clear-record methods use it to redraw the open UI after they change the save.
/// </summary>
public class 传奇BOSSUI : MonoBehaviour
{
    /// <summary>
    /// Used by 刷新BOSS项目列表: when no row prefab is assigned, the list is rebuilt only if the
    /// container already holds at least this many children.
    /// </summary>
    private const int BOSS项目总数 = 8;
    private const string 地狱宝箱本地化键 = "副本_王者宝箱";
    private const string 地狱S宝箱本地化键 = "副本_污秽宝箱";
    /// <summary>
    /// Sorting order forced onto the first child's SortingGroup of bosses from 毒蛛王 onward, and onto
    /// their sprite renderers that are still at order 0.
    /// </summary>
    private const int 传奇BOSS统一显示排序 = 12;
    /// <summary>
    /// Applied to every legend boss's final life, both in 挑战BOSS and in the stat templates, after
    /// the per-boss direct life multiplier.
    /// </summary>
    private const double 传奇BOSS全局生命系数 = 1.50;
    private const double 传奇BOSS全局伤害系数 = 1d;
    /// <summary>
    /// Fixed life values at difficulty 6 outside extreme mode; for the first three bosses they
    /// replace the computed life entirely instead of scaling it.
    /// </summary>
    private const long 地狱S_大肌霸龙固定生命 = 400000000L;
    private const long 地狱S_悲伤小丑固定生命 = 800000000L;
    private const long 地狱S_毒蛛王固定生命 = 1200000000L;
    /// <summary>
    /// Extra factor on the extreme life multiplier, so life grows more slowly than damage; e.g.
    /// tier index 2 gives damage ×3.1, life 1+(3.1−1)×0.3 = 1.63, and then ×0.70.
    /// </summary>
    private const float 极境生命再削弱系数 = 0.70f;
    private const string 最近选择难度键 = "LegendBoss.SelectedDifficulty";
    /// <summary>
    /// Prefix for per-boss keys built by 获取最近极境档位键 in the form prefix, dot, enum name.
    /// </summary>
    private const string 最近极境档位键 = "LegendBoss.LastExtremeLevel";
    private const string 极境按钮Shader名 = "UI/ExtremeGlowOutline";
    /// <summary>
    /// Extreme arithmetic: tier index = max(0, level−1500)/100 using integer division, so level
    /// 1725 gives index 2; the drop range in the reward text is capped at 3700.
    /// </summary>
    private const int 极境基础等级 = 1500;
    private const int 极境最高等级 = 3700;
    private const int 极境等级间隔 = 100;
    /// <summary>
    /// Declaration order matches Boss项目顺序 and the row order. The integer value is stored in the
    /// save as the last selected boss and is compared numerically by bossTypeIsAfterClown.
    /// </summary>
    public enum 传奇BOSS类型
    {
        大肌霸龙,
        悲伤小丑,
        毒蛛王,
        医生,
        深红女爵,
        虚空之主,
        巫女,
        恐怖小鹿
    }
    /// <summary>
    /// While true, the difficulty buttons are unhighlighted, 选择的难度 is 6, and the key cost is
    /// tier×1000.
    /// </summary>
    public bool 是极境模式 = false;
    public Transform 简单按钮,
        普通按钮,
        困难按钮,
        噩梦按钮,
        地狱按钮,
        地狱S按钮;
    public GameObject 大肌霸龙,
        悲伤小丑,
        毒蛛王,
        医生,
        深红女爵,
        虚空之主,
        巫女,
        恐怖小鹿;
    public 传奇BOSS类型 当前选择BOSS = 传奇BOSS类型.大肌霸龙;
    private 传奇BOSS类型 _极境最高可选缓存Boss;
    /// <summary>
    /// Describes the challenge most recently spawned. 挑战BOSS sets it and 清理场上传奇BOSS clears it;
    /// 校验极境通关记录上下文 checks a reported extreme clear against it.
    /// </summary>
    private static bool 传奇挑战上下文有效 = false;
    private static 传奇BOSS类型 传奇挑战上下文Boss = 传奇BOSS类型.大肌霸龙;
    private static bool 传奇挑战上下文极境 = false;
    private static int 传奇挑战上下文极境档位 = 1;
    /// <summary>
    /// These statics survive the window being disabled and re-enabled. 确保运行时缓存作用于当前存档 resets them
    /// all when the loaded save index differs from 运行时缓存存档序号.
    /// </summary>
    private static bool 运行时已缓存上次选择 = false;
    private static 传奇BOSS类型 运行时上次选择BOSS = 传奇BOSS类型.大肌霸龙;
    private static int 运行时上次选择难度 = 1;
    private static bool 运行时上次极境模式 = false;
    private static int 运行时上次极境档位 = 1;
    private static int 运行时缓存存档序号 = -1;
    /// <summary>
    /// Chosen extreme tier per boss. 读取极境档位存档 fills it lazily from the save, and only 持久化极境档位到存档
    /// copies it back; it is cleared when the save changes.
    /// </summary>
    private static readonly Dictionary<传奇BOSS类型, int> _极境档位内存 = new Dictionary<传奇BOSS类型, int>();
    /// <summary>
    /// Indexed by tier 1..10, with index 0 as padding; e.g. tier 3 maps to level 1950 and tier 10
    /// to 3500.
    /// </summary>
    private static readonly int[] 极境档位等级 = new int[]
    {
        0, 1500, 1725, 1950, 2175, 2400, 2625, 2850, 3075, 3300, 3500
    };
    /// <summary>
    /// Shown for a locked boss when no predecessor name can be resolved.
    /// </summary>
    private const string 未解锁奖励文案键 = "传奇BOSS_奖励_未解锁";
    /// <summary>
    /// Tried in order by 获取解锁文案; the first key with a real translation wins, else a literal word is
    /// used.
    /// </summary>
    private static readonly string[] 解锁文案候选键 = new string[]
    {
        "词_解锁",
        "测试_解锁"
    };
    /// <summary>
    /// Fixes both the unlock chain and the row order. Row i of Boss项目容器 is matched to entry i when
    /// the selection outline is drawn, and 获取安全可选BOSS walks this array backwards.
    /// </summary>
    private static readonly 传奇BOSS类型[] Boss项目顺序 = new 传奇BOSS类型[]
    {
        传奇BOSS类型.大肌霸龙,
        传奇BOSS类型.悲伤小丑,
        传奇BOSS类型.毒蛛王,
        传奇BOSS类型.医生,
        传奇BOSS类型.深红女爵,
        传奇BOSS类型.虚空之主,
        传奇BOSS类型.巫女,
        传奇BOSS类型.恐怖小鹿
    };
    [Header("BOSS项目列表")]
    public GameObject Boss项目预制体;
    public Transform Boss项目容器;
    public TextMeshProUGUI 奖励文本;
    [Tooltip("拖入描边效果材质，选中BOSS项目时图标使用此材质")]
    public Material 选中描边材质;
    public GameObject 传送门;
    /// <summary>
    /// Cost of the next challenge: 1, 2, 10, 20, 60 or 120 keys for difficulty 1–6, or tier×1000 in
    /// extreme mode; recomputed whenever the difficulty, tier or boss changes.
    /// </summary>
    public int 钥匙数量 = 0;
    /// <summary>
    /// Mirrors the last difficulty; 获取最近选择难度 falls back to it when no save is loaded.
    /// </summary>
    public static int 最近选择难度 = 1;
    public GameObject 提示数量不够;
    /// <summary>
    /// Toggled by the close checkbox. When true, the window is re-enabled after a challenge starts;
    /// otherwise the map UI, or failing that this window, is hidden.
    /// </summary>
    public bool 是否关闭窗口 = false;
    public GameObject 关闭_勾;
    //当前难度等级
    public int 选择的难度 = 1;
    //当前极境等级
    public int 极境等级 = 1500;
    //当前极境档位（1~10）
    public int 极境当前档位 = 1;

    /// <summary>
    /// Button i selects tier i+1; 初始化极境按钮 replaces each button's onClick.
    /// </summary>
    public Transform[] 极境档位按钮 = new Transform[10];
    private int _极境最高可选缓存 = -1;
    [Header("极境按钮效果")]
    public Color 极境解锁描边颜色 = new Color(0.20f, 0.90f, 1.00f, 1.00f);
    public Color 极境解锁发光颜色 = new Color(0.20f, 0.90f, 1.00f, 0.18f);
    public Color 极境解锁渐变A = new Color(0.15f, 0.95f, 0.80f, 0.25f);
    public Color 极境解锁渐变B = new Color(0.98f, 0.30f, 0.75f, 0.16f);
    public Color 极境解锁渐变C = new Color(1.00f, 0.90f, 0.30f, 0.12f);
    public float 极境解锁描边宽度 = 1.2f;
    public float 极境解锁发光强度 = 0.28f;
    public float 极境解锁流动速度 = 0.45f;
    public float 极境解锁扫描线强度 = 0.015f;
    public float 极境解锁火花强度 = 0.04f;
    public float 极境解锁色散强度 = 0.22f;
    public float 极境解锁覆盖强度 = 0.08f;
    [Tooltip("极境按钮悬停提示框，需包含两个子TextMeshProUGUI（名称/描述）")]
    public GameObject 极境提示框;
    public TextMeshProUGUI 自动挑战中文本;
    public bool 自动挑战中 = false;
    // 自动挑战相关
    private float 自动挑战检查计时器 = 0f;
    private const float 自动挑战检查间隔 = 2f; // 每2秒检查一次BOSS是否存活
    /// <summary>
    /// How long the current legend boss has been alive during the auto loop; at 600 seconds the
    /// boss is removed and respawned.
    /// </summary>
    private float 自动挑战BOSS超时计时器 = 0f;
    /// <summary>
    /// Handle, host and portal of the pending spawn. 取消挂起的传奇BOSS生成 stops and clears them, while
    /// 完成传奇BOSS生成 clears them only for the matching session.
    /// </summary>
    private Coroutine _传奇BOSS生成协程 = null;
    private MonoBehaviour _传奇BOSS生成协程宿主 = null;
    private GameObject _传奇BOSS生成传送门 = null;
    /// <summary>
    /// Incremented on every cancel. A spawn coroutine carries the value it started with and exits
    /// when the two no longer match.
    /// </summary>
    private int _传奇BOSS生成会话 = 0;
    /// <summary>
    /// Realtime start of the pending spawn, or −1 when none is pending; the auto driver compares it
    /// with 传奇BOSS生成超时秒数.
    /// </summary>
    private float _传奇BOSS生成开始时间 = -1f;
    /// <summary>
    /// Set at the end of OnEnable. Until then, selection changes only update the runtime cache;
    /// after it, they also write the save record and save the game.
    /// </summary>
    private bool _已初始化 = false;
    /// <summary>
    /// The auto driver treats a spawn still pending after 3 realtime seconds as stuck and retries.
    /// </summary>
    private const float 传奇BOSS生成超时秒数 = 3f;
    private const float 自动挑战BOSS超时秒数 = 600f;
    private Material _极境解锁材质 = null;
    private readonly Dictionary<Transform, Image> _极境按钮特效 = new Dictionary<Transform, Image>();
    private Vector3 自动挑战文本初始位置 = Vector3.zero;
    private bool 自动挑战文本位置已记录 = false;
    /// <summary>
    /// Copy of the font material made on first show, so that the colour animation leaves the shared
    /// text material untouched; OnDestroy destroys it.
    /// </summary>
    private Material 自动挑战文本动态材质 = null;
    /// <summary>
    /// Keeps the animation from advancing twice if the driver is called more than once in a frame.
    /// </summary>
    private int 自动挑战动效最近更新帧 = -1;
    /// <summary>
    /// While the text reference is missing, limits the child search to at most once every 0.5
    /// unscaled seconds.
    /// </summary>
    private float _下次自动挑战文本查找时间 = 0f;
    private bool _自动挑战文本缺失已告警 = false;
    private const float 自动挑战文本查找间隔 = 0.5f;
    private float 自动挑战动效时间 = 0f;
    /// <summary>
    /// When this is not assigned, 获取刷怪管理器 fills it lazily from GamePlay.Instance.刷怪.
    /// </summary>
    public 刷怪管理 刷怪;
    public static 传奇BOSSUI Instance { get; private set; }

    /// <summary>
    /// Returns an empty string, not the key, when the translation is missing or equals the key, so
    /// callers can detect a missing name; any value not listed uses the first boss's key.
    /// </summary>
    private static string 获取传奇BOSS本地化名(传奇BOSSUI.传奇BOSS类型 类型)
    {
        string 词条;
        switch (类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: 词条 = "传奇BOSS_悲伤小丑"; break;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: 词条 = "传奇BOSS_毒蛛王"; break;
            case 传奇BOSSUI.传奇BOSS类型.医生: 词条 = "传奇BOSS_医生"; break;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: 词条 = "传奇BOSS_深红女爵"; break;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: 词条 = "传奇BOSS_虚空之主"; break;
            case 传奇BOSSUI.传奇BOSS类型.巫女: 词条 = "传奇BOSS_巫女"; break;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: 词条 = "传奇BOSS_恐怖小鹿"; break;
            default: 词条 = "传奇BOSS_大肌霸龙"; break;
        }
        string 翻译 = LocalizationManager.GetTranslation(词条, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(翻译) && 翻译 != 词条)
            return 翻译;
        return string.Empty;
    }

    /// <summary>
    /// The placeholder key is translated directly. Any key with the legend prefix is ignored in
    /// favour of the boss type's own name, and other keys are translated as given. Every path
    /// returns empty when no real translation exists.
    /// </summary>
    private static string 获取Boss项目显示名称(string 名称词条, 传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        if (名称词条 == "通用_未解锁")
        {
            string 文案 = LocalizationManager.GetTranslation(名称词条, true, 0, true, false, null, null, true);
            if (!string.IsNullOrEmpty(文案) && 文案 != 名称词条)
                return 文案;
            return string.Empty;
        }
        if (!string.IsNullOrEmpty(名称词条) && 名称词条.StartsWith("传奇BOSS_"))
            return 获取传奇BOSS本地化名(boss类型);
        string 本地化 = LocalizationManager.GetTranslation(名称词条, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(本地化) && 本地化 != 名称词条)
            return 本地化;
        return string.Empty;
    }

    /// <summary>
    /// True for 毒蛛王 and every later type in enum order.
    /// </summary>
    private static bool 需要对齐后续传奇BOSS显示规格(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        return bossTypeIsAfterClown(boss类型);
    }

    private static bool bossTypeIsAfterClown(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        return (int)boss类型 >= (int)传奇BOSSUI.传奇BOSS类型.毒蛛王;
    }

    /// <summary>
    /// Raises the draw order of bosses from 毒蛛王 onward. The first child's SortingGroup is set to
    /// 12, and sprite renderers at order 0 (inactive ones included) are lifted to 12, while
    /// renderers with a non-zero order keep it.
    /// </summary>
    private static void 对齐后续传奇BOSS显示规格(GameObject monster, Monster bossComponent, 传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        if (!需要对齐后续传奇BOSS显示规格(boss类型) || monster == null || bossComponent == null)
            return;

        if (monster.transform.childCount > 0)
        {
            var group = monster.transform.GetChild(0).GetComponent<UnityEngine.Rendering.SortingGroup>();
            if (group != null)
                group.sortingOrder = 传奇BOSS统一显示排序;
        }

        foreach (var renderer in monster.GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (renderer == null)
                continue;
            if (renderer.sortingOrder == 0)
                renderer.sortingOrder = 传奇BOSS统一显示排序;
        }
    }

    /// <summary>
    /// −1 means no save is loaded; callers then keep the current cache.
    /// </summary>
    private static int 获取当前存档序号()
    {
        if (层级.Instance == null || 层级.Instance.存档 == null)
            return -1;
        return 层级.Instance.存档.序号;
    }

    /// <summary>
    /// Resets every static selection cache when the loaded save index changes, so a second save
    /// slot never inherits the first slot's boss or tier; it does nothing while no save is loaded.
    /// </summary>
    private static void 确保运行时缓存作用于当前存档()
    {
        int 当前存档序号 = 获取当前存档序号();
        if (当前存档序号 < 0)
            return;
        if (运行时缓存存档序号 == 当前存档序号)
            return;

        运行时缓存存档序号 = 当前存档序号;
        运行时已缓存上次选择 = false;
        运行时上次选择BOSS = 传奇BOSS类型.大肌霸龙;
        运行时上次选择难度 = 1;
        运行时上次极境模式 = false;
        运行时上次极境档位 = 1;
        _极境档位内存.Clear();
    }

    /// <summary>
    /// E.g. 毒蛛王 yields "LegendBoss.LastExtremeLevel.毒蛛王".
    /// </summary>
    private static string 获取最近极境档位键(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        return string.Format("{0}.{1}", 最近极境档位键, boss类型);
    }

    /// <summary>
    /// Each save access goes through the cache check first, so a read after a slot switch starts
    /// from reset caches.
    /// </summary>
    private static 存档类 获取当前传奇Boss存档()
    {
        确保运行时缓存作用于当前存档();
        if (层级.Instance == null || 层级.Instance.存档 == null)
            return null;
        return 层级.Instance.存档.获取当前玩家存档类();
    }

    /// <summary>
    /// False when there is no save or no reader, so locked is the default.
    /// </summary>
    private static bool 读取传奇Boss解锁(System.Func<存档类, bool> 读取函数)
    {
        存档类 当前存档 = 获取当前传奇Boss存档();
        if (当前存档 == null || 读取函数 == null)
            return false;
        return 读取函数(当前存档);
    }

    /// <summary>
    /// Returns early when the boss is already unlocked, so repeated clears neither rewrite the flag
    /// nor queue a save. After writing, it queues a save with an empty callback and swallows any
    /// exception, then redraws the open window's list and selection.
    /// </summary>
    private static void 写入传奇Boss解锁(string 名称, System.Action<存档类> 写入函数, System.Func<存档类, bool> 已解锁判断)
    {
        存档类 当前存档 = 获取当前传奇Boss存档();
        if (当前存档 == null || 写入函数 == null || 已解锁判断 == null)
            return;
        if (已解锁判断(当前存档))
            return;

        写入函数(当前存档);
        try
        {
            存档.排队保存(_ =>
            {
            });
        }
        catch { }

        if (Instance != null)
        {
            Instance.刷新BOSS项目列表();
            Instance.应用当前选择状态到界面(true);
        }
    }

    /// <summary>
    /// First credits the kill owner resolved from boss.凶手. If that owner is not on the player team,
    /// the first living player found in 玩家层 counts instead and becomes 玩家归属, so a boss with no
    /// player killer still counts as completed while any player is alive.
    /// </summary>
    public static bool 判定为玩家完成传奇挑战(Monster boss, out character 玩家归属)
    {
        玩家归属 = null;
        if (boss == null)
            return false;
        玩家归属 = SkillBase.查找玩家主人(boss.凶手);
        if (玩家归属 != null && 玩家归属.角色队伍 == character.队伍.玩家)
            return true;
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
            return false;
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            var child = 层级.Instance.玩家层.GetChild(i);
            var ch = child.GetComponent<character>();
            if (ch == null || ch.类型 != character.角色类型.玩家)
                continue;
            if (ch.状态 == 角色状态.死亡 || ch.true_hp <= 0)
                continue;
            玩家归属 = ch;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stricter than the method above: only a kill owner on the player team counts, with no
    /// fallback to living players.
    /// </summary>
    public static bool 判定为玩家击杀传奇挑战(Monster boss, out character 玩家归属)
    {
        玩家归属 = null;
        if (boss == null)
            return false;
        玩家归属 = SkillBase.查找玩家主人(boss.凶手);
        return 玩家归属 != null && 玩家归属.角色队伍 == character.队伍.玩家;
    }

    /// <summary>
    /// The tier is clamped to 1..10, e.g. 0 becomes 1 and 12 becomes 10; the context stays valid
    /// until 清除传奇挑战上下文 is called.
    /// </summary>
    public static void 标记传奇挑战上下文(传奇BOSSUI.传奇BOSS类型 boss类型, bool 是极境, int 极境档位)
    {
        传奇挑战上下文有效 = true;
        传奇挑战上下文Boss = boss类型;
        传奇挑战上下文极境 = 是极境;
        传奇挑战上下文极境档位 = Mathf.Clamp(极境档位, 1, 10);
    }

    /// <summary>
    /// Only the flag is cleared; the stored boss and tier remain but are ignored while the flag is
    /// false.
    /// </summary>
    public static void 清除传奇挑战上下文()
    {
        传奇挑战上下文有效 = false;
    }

    /// <summary>
    /// Accepts a reported extreme clear only when the active context is extreme, names the same
    /// boss, and holds the same tier after the same 1..10 clamp, and when the monster is flagged as
    /// a legend boss.
    /// </summary>
    public static bool 校验极境通关记录上下文(Monster boss, int 极境通关档位, 传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        if (!传奇挑战上下文有效)
            return false;
        if (!传奇挑战上下文极境)
            return false;
        if (传奇挑战上下文Boss != boss类型)
            return false;
        if (传奇挑战上下文极境档位 != Mathf.Clamp(极境通关档位, 1, 10))
            return false;
        if (boss == null || !boss.是传奇BOSS)
            return false;
        return true;
    }

    /// <summary>
    /// Best cleared extreme tier per boss; 0 when no save is loaded, and any unlisted type reads
    /// the first boss's field.
    /// </summary>
    private static int 获取极境最高通关档位(存档类 当前存档, 传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        if (当前存档 == null)
            return 0;

        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 当前存档.极境最高通关档位_悲伤小丑;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 当前存档.极境最高通关档位_毒蛛王;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 当前存档.极境最高通关档位_医生;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 当前存档.极境最高通关档位_深红女爵;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 当前存档.极境最高通关档位_虚空之主;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 当前存档.极境最高通关档位_巫女;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 当前存档.极境最高通关档位_恐怖小鹿;
            default: return 当前存档.极境最高通关档位_大肌霸龙;
        }
    }

    /// <summary>
    /// Write counterpart of 获取极境最高通关档位, using the same field mapping.
    /// </summary>
    private static void 设置极境最高通关档位(存档类 当前存档, 传奇BOSSUI.传奇BOSS类型 boss类型, int 档位)
    {
        if (当前存档 == null)
            return;

        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑:
                当前存档.极境最高通关档位_悲伤小丑 = 档位;
                break;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王:
                当前存档.极境最高通关档位_毒蛛王 = 档位;
                break;
            case 传奇BOSSUI.传奇BOSS类型.医生:
                当前存档.极境最高通关档位_医生 = 档位;
                break;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵:
                当前存档.极境最高通关档位_深红女爵 = 档位;
                break;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主:
                当前存档.极境最高通关档位_虚空之主 = 档位;
                break;
            case 传奇BOSSUI.传奇BOSS类型.巫女:
                当前存档.极境最高通关档位_巫女 = 档位;
                break;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿:
                当前存档.极境最高通关档位_恐怖小鹿 = 档位;
                break;
            default:
                当前存档.极境最高通关档位_大肌霸龙 = 档位;
                break;
        }
    }

    /// <summary>
    /// Copies the single legacy best tier, clamped to 0..10, onto the first boss, but only while
    /// every per-boss field is still 0, so once any boss has progress it never runs again; e.g.
    /// legacy 4 with all zeros sets 大肌霸龙 to 4.
    /// </summary>
    private static void 兼容迁移极境旧进度(存档类 当前存档)
    {
        if (当前存档 == null)
            return;

        int 旧档位 = Mathf.Clamp(当前存档.极境最高通关档位, 0, 10);
        if (旧档位 <= 0)
            return;

        bool 已有分BOSS进度 =
            当前存档.极境最高通关档位_大肌霸龙 > 0 ||
            当前存档.极境最高通关档位_悲伤小丑 > 0 ||
            当前存档.极境最高通关档位_毒蛛王 > 0 ||
            当前存档.极境最高通关档位_医生 > 0 ||
            当前存档.极境最高通关档位_深红女爵 > 0 ||
            当前存档.极境最高通关档位_虚空之主 > 0 ||
            当前存档.极境最高通关档位_巫女 > 0 ||
            当前存档.极境最高通关档位_恐怖小鹿 > 0;

        if (!已有分BOSS进度)
            当前存档.极境最高通关档位_大肌霸龙 = 旧档位;
    }

    /// <summary>
    /// Values outside 1..6 become 1, and the result is also written back into the static field.
    /// </summary>
    public static int 获取最近选择难度()
    {
        存档类 当前存档 = 获取当前传奇Boss存档();
        int 难度 = 当前存档 != null ? 当前存档.传奇BOSS_最近选择难度 : 最近选择难度;
        if (难度 < 1 || 难度 > 6)
            难度 = 1;
        最近选择难度 = 难度;
        return 最近选择难度;
    }

    /// <summary>
    /// The save stores the boss as an int; anything outside 0..7 maps to the first boss.
    /// </summary>
    public static 传奇BOSSUI.传奇BOSS类型 获取最近选择BOSS()
    {
        存档类 当前存档 = 获取当前传奇Boss存档();
        int boss索引 = (int)(当前存档 != null ? (传奇BOSSUI.传奇BOSS类型)当前存档.传奇BOSS_最近选择BOSS : 运行时上次选择BOSS);
        if (boss索引 < 0 || boss索引 >= Boss项目顺序.Length)
            boss索引 = 0;
        return (传奇BOSSUI.传奇BOSS类型)boss索引;
    }

    public static bool 获取最近选择极境模式()
    {
        存档类 当前存档 = 获取当前传奇Boss存档();
        return 当前存档 != null ? 当前存档.传奇BOSS_最近选择极境模式 : 运行时上次极境模式;
    }

    /// <summary>
    /// Finds the preferred boss in Boss项目顺序, then walks backwards and returns the first unlocked
    /// boss; e.g. preferring 医生 with only 悲伤小丑 unlocked yields 悲伤小丑. If no match is found it
    /// returns 大肌霸龙, which BOSS已解锁 reports as always unlocked.
    /// </summary>
    private static 传奇BOSSUI.传奇BOSS类型 获取安全可选BOSS(传奇BOSSUI.传奇BOSS类型 首选Boss)
    {
        for (int i = 0; i < Boss项目顺序.Length; i++)
        {
            if (Boss项目顺序[i] != 首选Boss)
                continue;

            for (int j = i; j >= 0; j--)
            {
                传奇BOSSUI.传奇BOSS类型 候选Boss = Boss项目顺序[j];
                if (BOSS已解锁(候选Boss))
                    return 候选Boss;
            }
            break;
        }

        return 传奇BOSS类型.大肌霸龙;
    }

    /// <summary>
    /// Restores the selection before drawing: the static runtime cache wins if it was set for this
    /// save in this session, otherwise the save record is used. _已初始化 is set only after restoring,
    /// so the restore itself does not trigger a save.
    /// </summary>
    private void OnEnable()
    {
        Instance = this;
        确保运行时缓存作用于当前存档();
        刷新关闭勾状态();
        // The Localize component is disabled so it cannot replace text set by code.
        if (奖励文本 != null)
        {
            Localize 奖励本地化 = 奖励文本.GetComponent<Localize>();
            if (奖励本地化 != null)
                奖励本地化.enabled = false;
        }
        // Extreme mode is restored only if it is still unlocked; the cached tier is clamped to
        // 1..10 but not to the boss's highest selectable tier.
        if (运行时已缓存上次选择)
        {
            当前选择BOSS = 获取安全可选BOSS(运行时上次选择BOSS);
            选择的难度 = Mathf.Clamp(运行时上次选择难度, 1, 6);
            是极境模式 = 运行时上次极境模式 && 极境模式已解锁();
            极境当前档位 = Mathf.Clamp(运行时上次极境档位, 1, 10);
            极境等级 = 极境档位等级[Mathf.Clamp(极境当前档位, 1, 10)];
            钥匙数量 = 是极境模式
                ? 极境当前档位 * 1000
                : 获取难度钥匙消耗(选择的难度);
        }
        else
        {
            // Restoring extreme needs the saved flag, a stored tier of at least 1, and extreme
            // unlocked; the tier is clamped to the highest selectable tier, e.g. stored 7 with
            // best clear 3 gives tier 4.
            int 最近难度 = 获取最近选择难度();
            bool 最近是极境 = 获取最近选择极境模式();
            当前选择BOSS = 获取安全可选BOSS(获取最近选择BOSS());
            int 最近极境档位 = 读取极境档位存档(当前选择BOSS);
            if (最近是极境 && 最近极境档位 >= 1 && 极境模式已解锁())
            {
                是极境模式 = true;
                极境当前档位 = Mathf.Clamp(最近极境档位, 1, 获取极境最高可选档位());
                极境等级 = 极境档位等级[极境当前档位];
                选择的难度 = 6;
                钥匙数量 = 极境当前档位 * 1000;
            }
            else
            {
                // The difficulty setters also highlight the button and set the cost; because _已初始化
                // is still false, they only update the runtime cache.
                switch (最近难度)
                {
                    case 2: 选择难度普通(); break;
                    case 3: 选择难度困难(); break;
                    case 4: 选择难度噩梦(); break;
                    case 5: 选择难度地狱(); break;
                    case 6: 选择难度地狱S(); break;
                    default: 选择难度简单(); break;
                }
                是极境模式 = false;
                极境等级 = 1500;
            }
        }
        _已初始化 = true;
        if (提示数量不够 != null)
            提示数量不够.SetActive(false);
        初始化极境按钮();
        刷新BOSS项目列表();
        应用当前选择状态到界面(true);
        设置自动挑战文本显示(自动挑战中);
        刷新奖励文本();
    }

    private void Update()
    {
    }
    private void OnDisable()
    {
        // Writes the selection to the caches and the save record, then saves the game whenever the
        // window closes.
        持久化最近选择状态(true);
    }

    private void OnDestroy()
    {
        // Cancelling stops the spawn coroutine on whichever host runs it and destroys its portal,
        // even when that host is another object.
        取消挂起的传奇BOSS生成();
        if (自动挑战文本动态材质 != null)
        {
            UnityEngine.Object.Destroy(自动挑战文本动态材质);
            自动挑战文本动态材质 = null;
        }
        if (_极境解锁材质 != null)
        {
            UnityEngine.Object.Destroy(_极境解锁材质);
            _极境解锁材质 = null;
        }
        if (Instance == this)
            Instance = null;
    }

    public void click_挑战关闭窗口()
    {
        是否关闭窗口 = !是否关闭窗口;
        刷新关闭勾状态();

    }

    private void 刷新关闭勾状态()
    {
        if (关闭_勾 != null)
            关闭_勾.SetActive(是否关闭窗口);
    }

    /// <summary>
    /// Any value outside 2..6 maps to the easy button.
    /// </summary>
    private Transform 获取难度对应按钮(int 难度)
    {
        switch (难度)
        {
            case 2: return 普通按钮;
            case 3: return 困难按钮;
            case 4: return 噩梦按钮;
            case 5: return 地狱按钮;
            case 6: return 地狱S按钮;
            default: return 简单按钮;
        }
    }

    /// <summary>
    /// Same costs as the 选择难度 methods pass in; the input is clamped, so 0 costs 1 and 9 costs 120.
    /// </summary>
    private int 获取难度钥匙消耗(int 难度)
    {
        switch (Mathf.Clamp(难度, 1, 6))
        {
            case 2: return 2;
            case 3: return 10;
            case 4: return 20;
            case 5: return 60;
            case 6: return 120;
            default: return 1;
        }
    }

    /// <summary>
    /// Copies the current selection into the statics and records the save index, so the next cache
    /// check does not wipe it.
    /// </summary>
    private void 缓存运行时选择状态()
    {
        确保运行时缓存作用于当前存档();
        运行时已缓存上次选择 = true;
        int 当前存档序号 = 获取当前存档序号();
        if (当前存档序号 >= 0)
            运行时缓存存档序号 = 当前存档序号;
        运行时上次选择BOSS = 当前选择BOSS;
        运行时上次选择难度 = Mathf.Clamp(选择的难度, 1, 6);
        运行时上次极境模式 = 是极境模式;
        运行时上次极境档位 = Mathf.Clamp(极境当前档位, 1, 10);
    }

    /// <summary>
    /// The runtime cache and the tier memo are written first, then the save record; with 请求保存 set,
    /// the whole game is also saved.
    /// </summary>
    private void 持久化最近选择状态(bool 请求保存)
    {
        最近选择难度 = Mathf.Clamp(选择的难度, 1, 6);
        缓存运行时选择状态();
        持久化极境档位到存档();
        存档类 当前存档 = 获取当前传奇Boss存档();
        if (当前存档 != null)
        {
            当前存档.传奇BOSS_最近选择难度 = 最近选择难度;
            当前存档.传奇BOSS_最近选择BOSS = (int)当前选择BOSS;
            当前存档.传奇BOSS_最近选择极境模式 = 是极境模式;
        }
        if (请求保存)
            层级.Instance?.存档?.保存游戏();
    }

    /// <summary>
    /// In normal mode, highlights only the chosen difficulty button and recomputes the cost; in
    /// extreme mode, reloads tier and cost for the current boss. 强制刷新极境 also redraws the tier
    /// buttons, and the canvas is rebuilt at once so layout follows the new text.
    /// </summary>
    private void 应用当前选择状态到界面(bool 强制刷新极境)
    {
        if (!是极境模式)
        {
            重置所有按钮();
            设置按钮高亮(获取难度对应按钮(选择的难度), true);
            钥匙数量 = 获取难度钥匙消耗(选择的难度);
        }
        else
        {
            同步当前选择Boss的极境配置();
        }

        if (强制刷新极境)
            刷新极境按钮状态();

        刷新BOSS项目钥匙文本();
        刷新所有项目选中描边();
        刷新奖励文本();

        Canvas.ForceUpdateCanvases();
    }

    // ================= 传奇BOSS解锁 =================
    public static bool 悲伤小丑已解锁() => 读取传奇Boss解锁(c => c.传奇BOSS_悲伤小丑已解锁);
    public static void 解锁悲伤小丑()
    {
        写入传奇Boss解锁("悲伤小丑",
            c => c.传奇BOSS_悲伤小丑已解锁 = true,
            c => c.传奇BOSS_悲伤小丑已解锁);
    }

    /// <summary>
    /// The first boss falls to the default branch and is always unlocked; every other type reads
    /// its own save flag and is false when no save is loaded.
    /// </summary>
    public static bool BOSS已解锁(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 读取传奇Boss解锁(c => c.传奇BOSS_悲伤小丑已解锁);
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 读取传奇Boss解锁(c => c.传奇BOSS_毒蛛王已解锁);
            case 传奇BOSSUI.传奇BOSS类型.医生: return 读取传奇Boss解锁(c => c.传奇BOSS_医生已解锁);
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 读取传奇Boss解锁(c => c.传奇BOSS_深红女爵已解锁);
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 读取传奇Boss解锁(c => c.传奇BOSS_虚空之主已解锁);
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 读取传奇Boss解锁(c => c.传奇BOSS_巫女已解锁);
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 读取传奇Boss解锁(c => c.传奇BOSS_恐怖小鹿已解锁);
            default: return true;
        }
    }

    public static bool 毒蛛王已解锁() => BOSS已解锁(传奇BOSSUI.传奇BOSS类型.毒蛛王);
    public static void 解锁毒蛛王()
    {
        写入传奇Boss解锁("毒蛛王",
            c => c.传奇BOSS_毒蛛王已解锁 = true,
            c => c.传奇BOSS_毒蛛王已解锁);
    }

    public static bool 医生已解锁() => BOSS已解锁(传奇BOSSUI.传奇BOSS类型.医生);
    public static void 解锁医生()
    {
        写入传奇Boss解锁("医生",
            c => c.传奇BOSS_医生已解锁 = true,
            c => c.传奇BOSS_医生已解锁);
    }

    public static bool 深红女爵已解锁() => BOSS已解锁(传奇BOSSUI.传奇BOSS类型.深红女爵);
    public static void 解锁深红女爵()
    {
        写入传奇Boss解锁("深红女爵",
            c => c.传奇BOSS_深红女爵已解锁 = true,
            c => c.传奇BOSS_深红女爵已解锁);
    }

    public static bool 虚空之主已解锁() => BOSS已解锁(传奇BOSSUI.传奇BOSS类型.虚空之主);
    public static void 解锁虚空之主()
    {
        写入传奇Boss解锁("虚空之主",
            c => c.传奇BOSS_虚空之主已解锁 = true,
            c => c.传奇BOSS_虚空之主已解锁);
    }

    public static bool 巫女已解锁() => BOSS已解锁(传奇BOSSUI.传奇BOSS类型.巫女);
    public static void 解锁巫女()
    {
        写入传奇Boss解锁("巫女",
            c => c.传奇BOSS_巫女已解锁 = true,
            c => c.传奇BOSS_巫女已解锁);
    }

    public static bool 恐怖小鹿已解锁() => BOSS已解锁(传奇BOSSUI.传奇BOSS类型.恐怖小鹿);
    public static void 解锁恐怖小鹿()
    {
        写入传奇Boss解锁("恐怖小鹿",
            c => c.传奇BOSS_恐怖小鹿已解锁 = true,
            c => c.传奇BOSS_恐怖小鹿已解锁);
    }

    /// <summary>
    /// Extreme mode shares the last boss's flag, so unlocking extreme and unlocking 恐怖小鹿 are the
    /// same write.
    /// </summary>
    public static bool 极境模式已解锁() => 恐怖小鹿已解锁();
    public static void 解锁极境模式()
    {
        解锁恐怖小鹿();
    }

    /// <summary>
    /// Only a difficulty-6 clear credited to the player advances the chain. Each boss class unlocks
    /// the next one in Boss项目顺序; the last boss calls 解锁极境模式, which writes the same flag and returns
    /// early when it is already set.
    /// </summary>
    public static void 尝试按顺序解锁下一个(Monster 已击败Boss, int 选择难度)
    {
        if (已击败Boss == null || 选择难度 < 6)
            return;
        if (!判定为玩家完成传奇挑战(已击败Boss, out var 玩家归属))
            return;

        if (是大肌霸龙实体(已击败Boss))
            解锁悲伤小丑();
        else if (已击败Boss is 传奇BOSS_小丑)
            解锁毒蛛王();
        else if (已击败Boss is 传奇BOSS_毒蛛王)
            解锁医生();
        else if (已击败Boss is 传奇BOSS_医生)
            解锁深红女爵();
        else if (已击败Boss is 传奇BOSS_深红女爵)
            解锁虚空之主();
        else if (已击败Boss is 传奇BOSS_虚空之主)
            解锁巫女();
        else if (已击败Boss is 传奇BOSS_巫女)
            解锁恐怖小鹿();
        else if (已击败Boss is 传奇BOSS_恐怖小鹿)
            解锁极境模式();
    }

    /// <summary>
    /// Identifies the first boss by exclusion: a 传奇BOSS_龙 instance is accepted, any other legend
    /// component rejects, then a name match on Cname or the GameObject name accepts. Otherwise any
    /// monster flagged 是传奇BOSS is accepted, so an unrecognised legend boss is treated as the first
    /// boss.
    /// </summary>
    private static bool 是大肌霸龙实体(Monster boss)
    {
        if (boss == null)
            return false;

        if (boss is 传奇BOSS_龙)
            return true;

        if (boss.GetComponent<传奇BOSS_小丑>() != null)
            return false;
        if (boss.GetComponent<传奇BOSS_毒蛛王>() != null)
            return false;
        if (boss.GetComponent<传奇BOSS_医生>() != null)
            return false;
        if (boss.GetComponent<传奇BOSS_深红女爵>() != null)
            return false;
        if (boss.GetComponent<传奇BOSS_虚空之主>() != null)
            return false;
        if (boss.GetComponent<传奇BOSS_巫女>() != null)
            return false;
        if (boss.GetComponent<传奇BOSS_恐怖小鹿>() != null)
            return false;

        string 名称 = boss.Cname ?? string.Empty;
        if (名称.Contains("大肌霸龙", System.StringComparison.OrdinalIgnoreCase))
            return true;
        if (名称.Contains("Legend", System.StringComparison.OrdinalIgnoreCase) &&
            名称.Contains("Dragon", System.StringComparison.OrdinalIgnoreCase))
            return true;

        string 资源名 = boss.gameObject != null ? boss.gameObject.name : string.Empty;
        if (!string.IsNullOrEmpty(资源名))
        {
            if (资源名.Contains("大肌霸龙", System.StringComparison.OrdinalIgnoreCase))
                return true;
            if (资源名.Contains("Dragon", System.StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return boss.是传奇BOSS;
    }

    /// <summary>
    /// Matches components on the monster's own GameObject only; null or no match gives 大肌霸龙.
    /// </summary>
    private static 传奇BOSSUI.传奇BOSS类型 获取BOSS类型(Monster boss)
    {
        if (boss == null)
            return 传奇BOSSUI.传奇BOSS类型.大肌霸龙;
        if (boss.GetComponent<传奇BOSS_小丑>() != null)
            return 传奇BOSSUI.传奇BOSS类型.悲伤小丑;
        if (boss.GetComponent<传奇BOSS_毒蛛王>() != null)
            return 传奇BOSSUI.传奇BOSS类型.毒蛛王;
        if (boss.GetComponent<传奇BOSS_医生>() != null)
            return 传奇BOSSUI.传奇BOSS类型.医生;
        if (boss.GetComponent<传奇BOSS_深红女爵>() != null)
            return 传奇BOSSUI.传奇BOSS类型.深红女爵;
        if (boss.GetComponent<传奇BOSS_虚空之主>() != null)
            return 传奇BOSSUI.传奇BOSS类型.虚空之主;
        if (boss.GetComponent<传奇BOSS_巫女>() != null)
            return 传奇BOSSUI.传奇BOSS类型.巫女;
        if (boss.GetComponent<传奇BOSS_恐怖小鹿>() != null)
            return 传奇BOSSUI.传奇BOSS类型.恐怖小鹿;
        return 传奇BOSSUI.传奇BOSS类型.大肌霸龙;
    }

    public static 传奇BOSSUI.传奇BOSS类型 获取BOSS类型_公开(Monster boss)
    {
        return 获取BOSS类型(boss);
    }

    /// <summary>
    /// Numeric strength per boss, rising from 1.00 to 18.85. 配置传奇机制强度 stores it on the boss, and
    /// 挑战BOSS reads it back, floored at 1, to scale stat increments.
    /// </summary>
    private static float 获取传奇强度阶梯(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 1.38f;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 2.53f;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 3.72f;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 5.59f;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 8.31f;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 12.48f;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 18.85f;
            default: return 1.00f;
        }
    }

    /// <summary>
    /// Per-boss multiplier stored as 机制伤害倍率; extreme mode raises it to at least the last boss's
    /// 11.12.
    /// </summary>
    private static float 获取传奇机制伤害阶梯(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 0.82f;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 1.53f;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 2.25f;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 3.32f;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 4.93f;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 7.31f;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 11.12f;
            default: return 1.00f;
        }
    }

    /// <summary>
    /// Per-boss multiplier stored as 机制频率倍率; extreme mode gives it only half of the sequence boost.
    /// </summary>
    private static float 获取传奇机制频率阶梯(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 1.13f;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 1.51f;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 1.85f;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 2.19f;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 2.70f;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 3.21f;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 3.72f;
            default: return 1.00f;
        }
    }

    /// <summary>
    /// Used only in extreme mode, from 1.00 up to 2.06; it scales the mechanism settings as well as
    /// final life and damage.
    /// </summary>
    private static float 获取极境序列强度倍率(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 1.10f;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 1.21f;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 1.34f;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 1.49f;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 1.66f;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 1.85f;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 2.06f;
            default: return 1.00f;
        }
    }

    /// <summary>
    /// Final life multiplier before difficulty softening; values below 1 shrink later bosses' life
    /// relative to the raw increment, e.g. 0.108 for 悲伤小丑.
    /// </summary>
    private static double 获取传奇直接生命倍率(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 0.108;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 0.117;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 0.126;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 0.135;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 0.150;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 0.252;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 0.501;
            default: return 1.00;
        }
    }

    private static double 获取传奇直接伤害倍率(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 1.52;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 2.13;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 3.14;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 4.76;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 7.19;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 10.72;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 16.09;
            default: return 1.00;
        }
    }

    private static double 获取传奇直接防御倍率(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 1.09;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 1.30;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 1.43;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 1.68;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 1.94;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 2.19;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 2.53;
            default: return 1.00;
        }
    }

    /// <summary>
    /// Only the first three bosses have a fixed difficulty-6 life; every other type returns false
    /// with 0.
    /// </summary>
    private static bool 尝试获取地狱S固定生命(传奇BOSSUI.传奇BOSS类型 boss类型, out long 固定生命)
    {
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.大肌霸龙:
                固定生命 = 地狱S_大肌霸龙固定生命;
                return true;
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑:
                固定生命 = 地狱S_悲伤小丑固定生命;
                return true;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王:
                固定生命 = 地狱S_毒蛛王固定生命;
                return true;
            default:
                固定生命 = 0L;
                return false;
        }
    }

    /// <summary>
    /// Base ladders and suppression settings are assigned per boss. Extreme mode multiplies them by
    /// the sequence factor and raises each to at least the last boss's value, and the difficulty
    /// corrections then go to 应用传奇难度修正. The fields set here are reassigned at the start of each
    /// call, not multiplied, so calling it twice per spawn gives the same values for them.
    /// </summary>
    private static void 配置传奇机制强度(传奇BOSS基类 传奇基类, 传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        if (传奇基类 == null)
            return;

        float 强度 = 获取传奇强度阶梯(boss类型);
        传奇基类.数值强度倍率 = 强度;
        传奇基类.机制伤害倍率 = 获取传奇机制伤害阶梯(boss类型);
        传奇基类.机制频率倍率 = 获取传奇机制频率阶梯(boss类型);

        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.大肌霸龙:
                传奇基类.压制层数上限 = 0;
                传奇基类.压制每层增伤 = 0f;
                传奇基类.压制持续秒数 = 12f;
                break;
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑:
                传奇基类.压制层数上限 = 0;
                传奇基类.压制每层增伤 = 0f;
                传奇基类.压制持续秒数 = 12f;
                break;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王:
                传奇基类.压制层数上限 = 8;
                传奇基类.压制每层增伤 = 0.15f;
                传奇基类.压制持续秒数 = 16f;
                break;
            case 传奇BOSSUI.传奇BOSS类型.医生:
                传奇基类.压制层数上限 = 10;
                传奇基类.压制每层增伤 = 0.18f;
                传奇基类.压制持续秒数 = 18f;
                break;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵:
                传奇基类.压制层数上限 = 12;
                传奇基类.压制每层增伤 = 0.20f;
                传奇基类.压制持续秒数 = 20f;
                break;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主:
                传奇基类.压制层数上限 = 15;
                传奇基类.压制每层增伤 = 0.24f;
                传奇基类.压制持续秒数 = 22f;
                break;
            case 传奇BOSSUI.传奇BOSS类型.巫女:
                传奇基类.压制层数上限 = 18;
                传奇基类.压制每层增伤 = 0.28f;
                传奇基类.压制持续秒数 = 24f;
                break;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿:
                传奇基类.压制层数上限 = 22;
                传奇基类.压制每层增伤 = 0.32f;
                传奇基类.压制持续秒数 = 26f;
                break;
        }

        // Only the mechanism-damage, frequency and suppression corrections are passed on at the
        // end.
        float 难度数值修正, 难度机制伤害修正, 难度机制频率修正, 难度压制修正;
        获取传奇难度修正系数(Mathf.Clamp(传奇基类.选择难度, 1, 6), out 难度数值修正, out 难度机制伤害修正, out 难度机制频率修正, out 难度压制修正);

        if (传奇基类.是极境模式)
        {
            // 频率加成从极境第一个档位（1500）开始，每档（100等级）递增25.5%
            float 极境频率加成 = 计算极境频率加成(传奇基类.极境等级);
            float 极境序列强度倍率 = 获取极境序列强度倍率(boss类型);

            传奇基类.数值强度倍率 *= 极境序列强度倍率;
            传奇基类.机制伤害倍率 *= 极境序列强度倍率;
            // Frequency gets half of the sequence boost, e.g. factor 2.06 gives Lerp(1, 2.06, 0.5)
            // = 1.53.
            传奇基类.机制频率倍率 *= Mathf.Lerp(1f, 极境序列强度倍率, 0.5f);
            传奇基类.压制每层增伤 *= 极境序列强度倍率;
            // The stack cap grows by 35% of the boost, rounded and never below its previous value;
            // e.g. 22 with factor 2.06 gives 22×1.371 = 30.16, rounded to 30.
            传奇基类.压制层数上限 = Mathf.Max(传奇基类.压制层数上限, Mathf.RoundToInt(传奇基类.压制层数上限 * Mathf.Lerp(1f, 极境序列强度倍率, 0.35f)));

            // Floors every setting at the last boss's normal values, so even an extreme 大肌霸龙 is at
            // least as strong in mechanics as 恐怖小鹿.
            传奇基类.数值强度倍率 = Mathf.Max(传奇基类.数值强度倍率, 获取传奇强度阶梯(传奇BOSSUI.传奇BOSS类型.恐怖小鹿));
            传奇基类.机制伤害倍率 = Mathf.Max(传奇基类.机制伤害倍率, 获取传奇机制伤害阶梯(传奇BOSSUI.传奇BOSS类型.恐怖小鹿));
            传奇基类.机制频率倍率 = Mathf.Max(传奇基类.机制频率倍率, 获取传奇机制频率阶梯(传奇BOSSUI.传奇BOSS类型.恐怖小鹿));
            传奇基类.压制层数上限 = Mathf.Max(传奇基类.压制层数上限, 22);
            传奇基类.压制每层增伤 = Mathf.Max(传奇基类.压制每层增伤, 0.32f);
            传奇基类.压制持续秒数 = Mathf.Max(传奇基类.压制持续秒数, 26f);

            // Only frequency gets the extreme tier boost; the damage and suppression corrections
            // stay at their difficulty-6 values.
            难度机制频率修正 *= 极境频率加成;
        }

        传奇基类.应用传奇难度修正(难度机制伤害修正, 难度机制频率修正, 难度压制修正);
    }

    // 以极境基础等级为基准，每档递增25.5%
    private static float 计算极境频率加成(int 极境等级)
    {
        int 档位索引 = Mathf.Max(0, 极境等级 - 极境基础等级) / 极境等级间隔;
        return 1f + 档位索引 * 0.255f;
    }

    // 难度修正系数：索引 0~5 对应 难度1~6（简单、普通、困难、噩梦、地狱、地狱S）
    private static void 获取传奇难度修正系数(int 选择难度, out float 数值修正, out float 机制伤害修正, out float 机制频率修正, out float 压制修正)
    {
        int 索引 = Mathf.Clamp(选择难度, 1, 6) - 1;
        float[] 数值修正表 = { 0.30f, 0.48f, 0.70f, 1.00f, 1.32f, 1.72f };
        float[] 机制伤害修正表 = { 0.35f, 0.55f, 0.78f, 1.00f, 1.18f, 1.38f };
        float[] 机制频率修正表 = { 0.72f, 0.84f, 0.94f, 1.00f, 1.10f, 1.22f };
        float[] 压制修正表 = { 0.42f, 0.62f, 0.82f, 1.00f, 1.18f, 1.36f };

        数值修正 = 数值修正表[索引];
        机制伤害修正 = 机制伤害修正表[索引];
        机制频率修正 = 机制频率修正表[索引];
        压制修正 = 压制修正表[索引];
    }

    /// <summary>
    /// Removes rows from the end down to 保留数量; Destroy takes effect at the end of the frame, so
    /// childCount does not change during the loop.
    /// </summary>
    private void 清理多余BOSS项目(int 保留数量)
    {
        if (Boss项目容器 == null)
            return;

        for (int i = Boss项目容器.childCount - 1; i >= 保留数量; i--)
        {
            GameObject.Destroy(Boss项目容器.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Rebuilds the eight rows in Boss项目顺序 order, reusing existing children by index and
    /// instantiating the rest, then trims any extras. With no prefab and fewer than eight children
    /// it returns without touching the list.
    /// </summary>
    public void 刷新BOSS项目列表()
    {
        if (Boss项目容器 == null)
            return;
        if (Boss项目预制体 == null && Boss项目容器.childCount < BOSS项目总数)
            return;

        int index = 0;
        
        // 龙项目总是显示
        创建龙项目(index++);
        
        // 小丑项目：解锁时显示BOSS，未解锁时显示占位符
        创建小丑项目(index++);
        
        // 其他传奇BOSS按顺序解锁显示
        创建通用BOSS项目(index++, 传奇BOSSUI.传奇BOSS类型.毒蛛王, "传奇BOSS_毒蛛王", 毒蛛王已解锁());
        创建通用BOSS项目(index++, 传奇BOSSUI.传奇BOSS类型.医生, "传奇BOSS_医生", 医生已解锁());
        创建通用BOSS项目(index++, 传奇BOSSUI.传奇BOSS类型.深红女爵, "传奇BOSS_深红女爵", 深红女爵已解锁());
        创建通用BOSS项目(index++, 传奇BOSSUI.传奇BOSS类型.虚空之主, "传奇BOSS_虚空之主", 虚空之主已解锁());
        创建通用BOSS项目(index++, 传奇BOSSUI.传奇BOSS类型.巫女, "传奇BOSS_巫女", 巫女已解锁());
        创建通用BOSS项目(index++, 传奇BOSSUI.传奇BOSS类型.恐怖小鹿, "传奇BOSS_恐怖小鹿", 恐怖小鹿已解锁());
        
        清理多余BOSS项目(index);
        刷新所有项目选中描边();
    }

    /// <summary>
    /// The first row is always unlocked, and its challenge button selects the boss and then
    /// challenges it at once.
    /// </summary>
    private void 创建龙项目(int index)
    {
        GameObject 项目 = 获取或创建BOSS项目(index);
        if (项目 == null)
            return;
        
        配置Boss项目(项目, "传奇BOSS_大肌霸龙", true, () =>
        {
            设置当前选择BOSS(传奇BOSS类型.大肌霸龙);
            挑战当前传奇BOSS();
        }, 传奇BOSS类型.大肌霸龙);
    }

    /// <summary>
    /// A locked 悲伤小丑 row shows the placeholder name and hides its challenge button, but keeps its
    /// boss type, so clicking the row still selects it and the selection falls back to an unlocked
    /// boss.
    /// </summary>
    private void 创建小丑项目(int index)
    {
        bool 小丑已解锁 = 悲伤小丑已解锁();
        GameObject 项目 = 获取或创建BOSS项目(index);
        if (项目 == null)
            return;
        
        配置Boss项目(项目, 小丑已解锁 ? "传奇BOSS_悲伤小丑" : "通用_未解锁", 小丑已解锁, () =>
        {
            设置当前选择BOSS(传奇BOSS类型.悲伤小丑);
            挑战当前传奇BOSS();
        }, 传奇BOSS类型.悲伤小丑);
    }

    /// <summary>
    /// Row with a hidden button and no callback; its boss type stays at the default 大肌霸龙.
    /// </summary>
    private void 创建正式版占位项目(int index)
    {
        GameObject 项目 = 获取或创建BOSS项目(index);
        if (项目 == null)
            return;
        
        配置Boss项目(项目, "测试_解锁", false, null);
    }

    /// <summary>
    /// Each call's lambda keeps that call's boss type, so every row selects its own boss.
    /// </summary>
    private void 创建通用BOSS项目(int index, 传奇BOSSUI.传奇BOSS类型 boss类型, string 名称词条, bool 已解锁)
    {
        GameObject 项目 = 获取或创建BOSS项目(index);
        if (项目 == null)
            return;

        string 页面名称词条 = 名称词条;
        传奇BOSSUI.传奇BOSS类型 页面捕获类型 = boss类型;
        配置Boss项目(项目, 页面名称词条, 已解锁, () =>
        {
            设置当前选择BOSS(页面捕获类型);
            挑战当前传奇BOSS();
        }, 页面捕获类型);
    }

    /// <summary>
    /// Returns the existing child at index, otherwise a new instance under the container, or null
    /// when neither is possible.
    /// </summary>
    private GameObject 获取或创建BOSS项目(int index)
    {
        if (Boss项目容器 == null)
            return null;

        if (index < Boss项目容器.childCount)
            return Boss项目容器.GetChild(index).gameObject;

        if (Boss项目预制体 == null)
            return null;

        return GameObject.Instantiate(Boss项目预制体, Boss项目容器);
    }

    /// <param name="显示选择按钮">为false时隐藏选择按钮并禁用点击（用于占位项目）</param>
    /// <param name="挑战回调">为null时不绑定选择按钮点击事件（用于占位项目）</param>
    private void 配置Boss项目(GameObject 项目, string 名称词条, bool 显示选择按钮, System.Action 挑战回调, 传奇BOSSUI.传奇BOSS类型 boss类型 = 传奇BOSSUI.传奇BOSS类型.大肌霸龙)
    {
        Boss项目UI项 项目组件 = 项目.GetComponent<Boss项目UI项>();
        if (项目组件 == null)
            return;
        项目组件.Boss类型 = boss类型;
        项目组件.确保项目按钮可点击();
        Image 底图 = 项目组件.项目底图 != null ? 项目组件.项目底图 : 项目.GetComponent<Image>();
        // Runs before 记录默认材质 below, so the row does not still carry the outline material at that
        // point.
        if (底图 != null && 选中描边材质 != null && 底图.material == 选中描边材质)
            底图.material = null;

        Localize 事迹名本地化 = 项目组件.名称.GetComponent<Localize>();
        string 显示名称 = 获取Boss项目显示名称(名称词条, boss类型);
        if (事迹名本地化 != null)
            事迹名本地化.enabled = false;
        项目组件.名称.text = 显示名称;
        项目组件.选择按钮.gameObject.SetActive(显示选择按钮);
        项目组件.选择按钮.onClick.RemoveAllListeners();
        if (显示选择按钮 && 挑战回调 != null)
            项目组件.选择按钮.onClick.AddListener(() => 挑战回调());
        if (项目组件.项目按钮 != null)
        {
            项目组件.项目按钮.onClick.RemoveAllListeners();
            传奇BOSSUI.传奇BOSS类型 页面捕获类型 = boss类型;
            项目组件.项目按钮.onClick.AddListener(() =>
            {
                if (声音.Instance != null)
                    声音.Instance.播放UI按钮();
                设置当前选择BOSS(页面捕获类型);
                刷新所有项目选中描边();
                刷新奖励文本();
            });
        }
        项目组件.记录默认材质();
        项目组件.设置选中描边(false, 选中描边材质);
        刷新单个项目钥匙文本(项目组件);
    }

    /// <summary>
    /// Row i is matched to Boss项目顺序[i], not to the row's stored Boss类型; rows beyond the eighth are
    /// skipped.
    /// </summary>
    private void 刷新所有项目选中描边()
    {
        if (Boss项目容器 == null)
            return;
        int 数量 = Mathf.Min(Boss项目容器.childCount, Boss项目顺序.Length);
        for (int i = 0; i < 数量; i++)
        {
            Boss项目UI项 项 = Boss项目容器.GetChild(i).GetComponent<Boss项目UI项>();
            if (项 == null)
                continue;
            项.设置选中描边(Boss项目顺序[i] == 当前选择BOSS, 选中描边材质);
        }
    }

    /// <summary>
    /// Returns the tier after the best clear, capped at 10; e.g. best clear 0 gives 1, and 9 or 10
    /// gives 10. The legacy migration runs first so old saves keep their progress.
    /// </summary>
    private int 获取极境最高可选档位(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        存档类 当前存档 = 获取当前传奇Boss存档();
        兼容迁移极境旧进度(当前存档);
        if (当前存档 == null)
            return 1;
        return Mathf.Min(获取极境最高通关档位(当前存档, boss类型) + 1, 10);
    }

    /// <summary>
    /// The stored tier is clamped to 1..highest selectable, e.g. stored 6 with highest 3 gives 3.
    /// </summary>
    private int 获取Boss极境当前档位(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        int 最高可选 = 获取极境最高可选档位(boss类型);
        return Mathf.Clamp(读取极境档位存档(boss类型), 1, Mathf.Max(1, 最高可选));
    }

    /// <summary>
    /// Checks the memo first, then reads the save field and caches it in the memo; without a save
    /// it returns 1 without caching.
    /// </summary>
    private static int 读取极境档位存档(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        确保运行时缓存作用于当前存档();
        if (_极境档位内存.TryGetValue(boss类型, out var memo))
            return memo;

        存档类 当前存档 = 获取当前传奇Boss存档();
        if (当前存档 == null)
            return 1;

        int 值;
        switch (boss类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.大肌霸龙: 值 = 当前存档.传奇BOSS_极境档位_大肌霸龙; break;
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: 值 = 当前存档.传奇BOSS_极境档位_悲伤小丑; break;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: 值 = 当前存档.传奇BOSS_极境档位_毒蛛王; break;
            case 传奇BOSSUI.传奇BOSS类型.医生: 值 = 当前存档.传奇BOSS_极境档位_医生; break;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: 值 = 当前存档.传奇BOSS_极境档位_深红女爵; break;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: 值 = 当前存档.传奇BOSS_极境档位_虚空之主; break;
            case 传奇BOSSUI.传奇BOSS类型.巫女: 值 = 当前存档.传奇BOSS_极境档位_巫女; break;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: 值 = 当前存档.传奇BOSS_极境档位_恐怖小鹿; break;
            default: 值 = 1; break;
        }
        _极境档位内存[boss类型] = 值;
        return 值;
    }

    /// <summary>
    /// Updates memory only; the save field changes later, in 持久化极境档位到存档.
    /// </summary>
    private static void 写入极境档位存档(传奇BOSSUI.传奇BOSS类型 boss类型, int 档位)
    {
        确保运行时缓存作用于当前存档();
        _极境档位内存[boss类型] = 档位;
    }

    /// <summary>
    /// Copies every memoised tier into its save field but does not save the game.
    /// </summary>
    private static void 持久化极境档位到存档()
    {
        确保运行时缓存作用于当前存档();
        存档类 当前存档 = 获取当前传奇Boss存档();
        if (当前存档 == null)
            return;

        foreach (var kvp in _极境档位内存)
        {
            switch (kvp.Key)
            {
                case 传奇BOSSUI.传奇BOSS类型.大肌霸龙: 当前存档.传奇BOSS_极境档位_大肌霸龙 = kvp.Value; break;
                case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: 当前存档.传奇BOSS_极境档位_悲伤小丑 = kvp.Value; break;
                case 传奇BOSSUI.传奇BOSS类型.毒蛛王: 当前存档.传奇BOSS_极境档位_毒蛛王 = kvp.Value; break;
                case 传奇BOSSUI.传奇BOSS类型.医生: 当前存档.传奇BOSS_极境档位_医生 = kvp.Value; break;
                case 传奇BOSSUI.传奇BOSS类型.深红女爵: 当前存档.传奇BOSS_极境档位_深红女爵 = kvp.Value; break;
                case 传奇BOSSUI.传奇BOSS类型.虚空之主: 当前存档.传奇BOSS_极境档位_虚空之主 = kvp.Value; break;
                case 传奇BOSSUI.传奇BOSS类型.巫女: 当前存档.传奇BOSS_极境档位_巫女 = kvp.Value; break;
                case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: 当前存档.传奇BOSS_极境档位_恐怖小鹿 = kvp.Value; break;
            }
        }
    }

    /// <summary>
    /// E.g. a current tier of 3 costs 3000 keys.
    /// </summary>
    private int 获取Boss极境钥匙数量(传奇BOSSUI.传奇BOSS类型 boss类型)
    {
        return 获取Boss极境当前档位(boss类型) * 1000;
    }

    /// <summary>
    /// Does nothing outside extreme mode. Otherwise it derives tier, level and cost from the
    /// current boss's stored tier, e.g. tier 4 gives level 2175 and cost 4000.
    /// </summary>
    private void 同步当前选择Boss的极境配置(bool 刷新极境界面 = false)
    {
        if (!是极境模式)
            return;

        极境当前档位 = 获取Boss极境当前档位(当前选择BOSS);
        极境等级 = 极境档位等级[极境当前档位];
        钥匙数量 = 极境当前档位 * 1000;

        if (刷新极境界面)
        {
            刷新极境按钮状态();
            刷新BOSS项目钥匙文本();
        }
    }

    /// <summary>
    /// In extreme mode each row shows its own boss's tier cost; otherwise all rows show the shared
    /// difficulty cost with an asterisk, e.g. "*60". The cost label is searched among the button's
    /// children, inactive ones included.
    /// </summary>
    private void 刷新单个项目钥匙文本(Boss项目UI项 项目组件)
    {
        if (项目组件 == null || 项目组件.选择按钮 == null)
            return;
        TextMeshProUGUI 项目钥匙文本 = 项目组件.选择按钮.GetComponentInChildren<TextMeshProUGUI>(true);
        if (项目钥匙文本 != null)
        {
            int 项目钥匙数量 = 是极境模式 ? 获取Boss极境钥匙数量(项目组件.Boss类型) : 钥匙数量;
            项目钥匙文本.text = "*" + 项目钥匙数量;
        }
    }

    private void 刷新BOSS项目钥匙文本()
    {
        if (Boss项目容器 == null)
            return;
        for (int i = 0; i < Boss项目容器.childCount; i++)
        {
            Boss项目UI项 项目组件 = Boss项目容器.GetChild(i).GetComponent<Boss项目UI项>();
            刷新单个项目钥匙文本(项目组件);
        }
    }

    /// <summary>
    /// Builds "set: lv.min~lv.max" from the prefab's reward key, or from the dragon set name when
    /// the prefab has no 传奇BOSS基类, with the range looked up by boss tag and difficulty. The last
    /// boss's set name is masked as "？？？". Difficulty 5 adds one chest of the first kind and
    /// difficulty 6 one of the second, using a literal name when no translation exists.
    /// </summary>
    private string 获取Boss奖励描述(GameObject boss预制体)
    {
        if (boss预制体 == null)
            return string.Empty;

        传奇BOSS基类 传奇基类 = boss预制体.GetComponent<传奇BOSS基类>() ?? boss预制体.GetComponentInChildren<传奇BOSS基类>(true);
        string 套装名;
        if (传奇基类 != null)
        {
            套装名 = LocalizationManager.GetTranslation(传奇基类.奖励套装名称Key, true, 0, true, false, null, null, true);
            if (string.IsNullOrEmpty(套装名) || 套装名 == 传奇基类.奖励套装名称Key)
                套装名 = 传奇基类.奖励套装名称Key;
        }
        else
        {
            套装名 = 获取龙王套装名();
        }

        if (当前选择BOSS == 传奇BOSSUI.传奇BOSS类型.恐怖小鹿 || boss预制体 == 恐怖小鹿)
            套装名 = "？？？";

        int 掉落等级下限, 掉落等级上限;
        传奇BOSS基类.查询掉落等级范围(获取BOSS标识(boss预制体), 选择的难度, out 掉落等级下限, out 掉落等级上限);
        string 奖励描述 = string.Format("{0}：lv.{1}~lv.{2}", 套装名, 掉落等级下限, 掉落等级上限);
        if (选择的难度 >= 5)
        {
            string 宝箱名 = LocalizationManager.GetTranslation(选择的难度 >= 6 ? 地狱S宝箱本地化键 : 地狱宝箱本地化键, true, 0, true, false, null, null, true);
            if (string.IsNullOrEmpty(宝箱名))
                宝箱名 = 选择的难度 >= 6 ? "污秽宝箱" : "王者宝箱";
            奖励描述 += "，" + 宝箱名 + " * 1";
        }
        return 奖励描述;
    }

    /// <summary>
    /// Replaces the requested boss with an unlocked one. In extreme mode it reloads that boss's
    /// tier and cost; otherwise it only updates 极境当前档位 for the tier buttons. It writes the save
    /// only after OnEnable has finished.
    /// </summary>
    private void 设置当前选择BOSS(传奇BOSS类型 boss类型)
    {
        当前选择BOSS = 获取安全可选BOSS(boss类型);
        _极境最高可选缓存 = -1;
        if (是极境模式)
        {
            同步当前选择Boss的极境配置(true);
        }
        else
        {
            极境当前档位 = 获取Boss极境当前档位(当前选择BOSS);
            刷新极境按钮状态();
        }
        刷新所有项目选中描边();
        刷新BOSS项目钥匙文本();
        刷新奖励文本();
        if (_已初始化)
            持久化最近选择状态(true);
        else
            缓存运行时选择状态();
    }

    /// <summary>
    /// Reactivates the text and disables its Localize on every call, so that component cannot
    /// overwrite the text set by code.
    /// </summary>
    private void 准备奖励文本显示()
    {
        if (奖励文本 == null)
            return;

        if (奖励文本.gameObject != null && !奖励文本.gameObject.activeSelf)
            奖励文本.gameObject.SetActive(true);

        奖励文本.enabled = true;
        Localize 奖励本地化 = 奖励文本.GetComponent<Localize>();
        if (奖励本地化 != null && 奖励本地化.enabled)
            奖励本地化.enabled = false;
    }

    /// <summary>
    /// Writes one of four texts: the extreme unlock condition, the extreme reward range, the
    /// locked-boss condition, or the normal reward. A missing prefab or an empty description leaves
    /// the previous text unchanged.
    /// </summary>
    private void 刷新奖励文本()
    {
        if (奖励文本 == null)
            return;

        准备奖励文本显示();

        if (是极境模式)
        {
            if (!极境模式已解锁())
            {
                string 极境未解锁条件 = LocalizationManager.GetTranslation("传奇BOSS_极境解锁条件", true, 0, true, false, null, null, true);
                if (string.IsNullOrEmpty(极境未解锁条件) || 极境未解锁条件 == "传奇BOSS_极境解锁条件")
                    奖励文本.text = "解锁：击败地狱S难度的恐怖小鹿";
                else
                    奖励文本.text = 极境未解锁条件;
                return;
            }

            GameObject 极境Boss预制体 = 获取BOSS预制体(当前选择BOSS);
            if (极境Boss预制体 == null)
                return;

            奖励文本.text = 获取极境奖励描述(极境Boss预制体);
            return;
        }

        GameObject boss预制体 = 获取BOSS预制体(当前选择BOSS);
        // The locked text names the predecessor boss and the difficulty word plus "S". A
        // translated template gets {0} = predecessor and, when it contains {1}, {1} = that suffix;
        // without a template the text is "name suffix".
        if (!当前BOSS已解锁())
        {
            string 前置名 = 获取前置BOSS本地化名(当前选择BOSS);
            string 解锁条件文案 = LocalizationManager.GetTranslation("传奇BOSS_解锁条件", true, 0, true, false, null, null, true);
            // 地狱本地化优先
            string 难度词 = LocalizationManager.GetTranslation("难度_地狱", true, 0, true, false, null, null, true);
            if (string.IsNullOrEmpty(难度词) || 难度词 == "难度_地狱")
                难度词 = "地狱";
            string 地狱后缀 = 难度词 + "S";
            if (string.IsNullOrEmpty(前置名))
            {
                // 无前置条件时只显示未解锁文案
                奖励文本.text = LocalizationManager.GetTranslation(未解锁奖励文案键, true, 0, true, false, null, null, true);
                return;
            }
            string 条件文本;
            if (!string.IsNullOrEmpty(解锁条件文案) && 解锁条件文案 != "传奇BOSS_解锁条件")
            {
                if (解锁条件文案.Contains("{1}"))
                    条件文本 = string.Format(解锁条件文案, 前置名, 地狱后缀);
                else
                    条件文本 = string.Format(解锁条件文案, 前置名);
            }
            else
            {
                条件文本 = 前置名 + " " + 地狱后缀;
            }
            奖励文本.text = 拼接解锁条件文案(条件文本);
            return;
        }

        if (boss预制体 == null)
            return;
        string 奖励描述 = 获取Boss奖励描述(boss预制体);
        if (string.IsNullOrWhiteSpace(奖励描述))
            return;
        奖励文本.text = 奖励描述;
    }

    /// <summary>
    /// Extreme drops run from the current level to 200 above it, capped at 3700; e.g. level 1500
    /// gives lv.1500~lv.1700 and level 3500 gives lv.3500~lv.3700.
    /// </summary>
    private string 获取极境奖励描述(GameObject boss预制体)
    {
        if (boss预制体 == null)
            return string.Empty;

        传奇BOSS基类 传奇基类 = boss预制体.GetComponent<传奇BOSS基类>() ?? boss预制体.GetComponentInChildren<传奇BOSS基类>(true);
        if (传奇基类 == null)
        {
            string 套装名 = 获取龙王套装名();
            int 掉落等级下限 = 极境等级;
            int 掉落等级上限 = Mathf.Min(极境最高等级, 极境等级 + 200);
            if (极境等级 >= 极境最高等级)
                掉落等级上限 = 极境最高等级;
            return string.Format("{0}：lv.{1}~lv.{2}", 套装名, 掉落等级下限, 掉落等级上限);
        }

        string 套装名2 = LocalizationManager.GetTranslation(传奇基类.奖励套装名称Key, true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(套装名2) || 套装名2 == 传奇基类.奖励套装名称Key)
            套装名2 = 传奇基类.奖励套装名称Key;

        if (当前选择BOSS == 传奇BOSSUI.传奇BOSS类型.恐怖小鹿 || boss预制体 == 恐怖小鹿)
            套装名2 = "？？？";

        int 最终掉落等级下限 = 极境等级;
        int 最终掉落等级上限 = Mathf.Min(极境最高等级, 极境等级 + 200);
        if (极境等级 >= 极境最高等级)
            最终掉落等级上限 = 极境最高等级;

        return string.Format("{0}：lv.{1}~lv.{2}", 套装名2, 最终掉落等级下限, 最终掉落等级上限);
    }

    /// <summary>
    /// Does not add the prefix twice: text already containing the unlock word is returned as is;
    /// other text gets the translated word and a full-width colon in front.
    /// </summary>
    private static string 拼接解锁条件文案(string 条件文本)
    {
        if (string.IsNullOrWhiteSpace(条件文本))
            return 获取解锁文案();
        if (条件文本.Contains("解锁"))
            return 条件文本;
        return 获取解锁文案() + "：" + 条件文本;
    }

    private static string 获取解锁文案()
    {
        for (int i = 0; i < 解锁文案候选键.Length; i++)
        {
            string key = 解锁文案候选键[i];
            string 文案 = LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
            if (!string.IsNullOrEmpty(文案) && 文案 != key)
                return 文案;
        }
        return "解锁";
    }

    /// <summary>
    /// Maps each boss to the one before it in the chain; the first boss has none and returns empty.
    /// </summary>
    private string 获取前置BOSS本地化名(传奇BOSSUI.传奇BOSS类型 类型)
    {
        switch (类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 获取传奇BOSS本地化名(传奇BOSSUI.传奇BOSS类型.大肌霸龙);
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 获取传奇BOSS本地化名(传奇BOSSUI.传奇BOSS类型.悲伤小丑);
            case 传奇BOSSUI.传奇BOSS类型.医生: return 获取传奇BOSS本地化名(传奇BOSSUI.传奇BOSS类型.毒蛛王);
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 获取传奇BOSS本地化名(传奇BOSSUI.传奇BOSS类型.医生);
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 获取传奇BOSS本地化名(传奇BOSSUI.传奇BOSS类型.深红女爵);
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 获取传奇BOSS本地化名(传奇BOSSUI.传奇BOSS类型.虚空之主);
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 获取传奇BOSS本地化名(传奇BOSSUI.传奇BOSS类型.巫女);
            default: return string.Empty;
        }
    }

    public void 选择挑战大肌霸龙()
    {
        if (声音.Instance != null)
            声音.Instance.播放UI按钮();
        设置当前选择BOSS(传奇BOSS类型.大肌霸龙);
    }

    public void 选择挑战悲伤小丑()
    {
        if (声音.Instance != null)
            声音.Instance.播放UI按钮();
        if (!悲伤小丑已解锁())
            return;
        设置当前选择BOSS(传奇BOSS类型.悲伤小丑);
    }

    /// <summary>
    /// Stops any running auto loop, refreshes tier and cost, and then starts one challenge with the
    /// button sound.
    /// </summary>
    public void 挑战当前传奇BOSS()
    {
        if (!当前BOSS已解锁())
            return;
        if (自动挑战中)
            停止自动挑战();

        同步当前选择Boss的极境配置(true);

        GameObject boss预制体 = 获取BOSS预制体(当前选择BOSS);
        if (!BOSS预制体可挑战(boss预制体))
            return;

        尝试挑战BOSS(boss预制体, true, false);
    }

    public void 挑战大肌霸龙()
    {
        设置当前选择BOSS(传奇BOSS类型.大肌霸龙);
        挑战当前传奇BOSS();
    }

    public void 挑战悲伤小丑()
    {
        if (!悲伤小丑已解锁())
            return;
        设置当前选择BOSS(传奇BOSS类型.悲伤小丑);
        挑战当前传奇BOSS();
    }

    // ================= 自动挑战功能 =================
    public void 开始自动挑战()
    {
        // A second press stops the loop. Starting requires an unlocked boss, a valid prefab, a
        // portal, a spawner, an enemy layer and enough keys; it then interrupts adventure auto
        // mode, cancels pending spawns and turns normal spawning off. No keys are spent here, only
        // when each boss actually spawns.
        if (自动挑战中)
        {
            UnityEngine.Debug.Log(string.Format("[传奇BOSS自动挑战] 开始自动挑战收到重复点击，改为停止: boss={0}", 当前选择BOSS));
            停止自动挑战();
            return;
        }

        if (!当前BOSS已解锁())
            return;

        同步当前选择Boss的极境配置(true);

        GameObject 当前BOSS预制体 = 获取BOSS预制体(当前选择BOSS);
        if (!BOSS预制体可挑战(当前BOSS预制体))
            return;

        if (传送门 == null || 获取刷怪管理器() == null || 层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            UnityEngine.Debug.LogError("[传奇BOSS自动挑战] 生成配置不完整，已拒绝接管刷怪。请检查传送门、刷怪管理和敌人层引用。");
            return;
        }

        if (GamePlay.Instance == null || GamePlay.Instance.资源 == null)
            return;
        if (!GamePlay.Instance.资源.判断是否有足够(钥匙数量, 资源UI.资源类型.遗迹钥匙))
        {
            if (提示数量不够 != null)
                提示数量不够.SetActive(true);
            return;
        }

        UnityEngine.Debug.Log(string.Format("[传奇BOSS自动挑战] 开始自动挑战: boss={0}, UIActive={1}, 文本引用={2}, 文本对象={3}", 当前选择BOSS, base.gameObject.activeInHierarchy, 自动挑战中文本 != null, 自动挑战中文本 != null ? 自动挑战中文本.gameObject.name : "null"));
        关闭冒险自动挑战();
        取消挂起的传奇BOSS生成();

        自动挑战中 = true;
        // Preloaded to the interval, so the first call of 自动挑战更新驱动 runs the spawn check at once.
        自动挑战检查计时器 = 自动挑战检查间隔;
        自动挑战BOSS超时计时器 = 0f;
        自动挑战动效时间 = 0f;
        设置自动挑战文本显示(true);

        // 让刷怪管理接管自动挑战，会尽快生成第一波 BOSS
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.战斗模式 = true;
            // Leaving 是BOSS战 false lets the driver enter its idle branch and spawn.
            GamePlay.Instance.是BOSS战 = false;
        }

        设置刷怪开关(false);
        应用挑战后窗口状态();
    }

    /// <summary>
    /// Waits one frame and then re-enables this window, overriding a deactivation made earlier in
    /// the same frame.
    /// </summary>
    private IEnumerator 延迟保持窗口开启()
    {
        yield return null;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Looping challenges leave the windows alone. Otherwise, when keep-open is ticked, the window
    /// is re-enabled next frame through 安全启动协程, which prefers GamePlay or 层级 as host over this
    /// window. Else the map UI is hidden if present, and failing that this window.
    /// </summary>
    private void 应用挑战后窗口状态(bool 来自循环挑战 = false)
    {
        if (来自循环挑战)
            return;

        if (是否关闭窗口)
        {
            安全启动协程(延迟保持窗口开启());
        }
        else if (层级.Instance != null && 层级.Instance.地图UI != null)
        {
            层级.Instance.地图UI.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Prefers GamePlay's adventure component and falls back to the 冒险UI component under 层级.
    /// </summary>
    private void 关闭冒险自动挑战()
    {
        if (GamePlay.Instance != null && GamePlay.Instance.冒险 != null)
        {
            GamePlay.Instance.冒险.中断自动冒险挑战状态(true);
            return;
        }

        if (层级.Instance == null || 层级.Instance.冒险UI == null)
            return;
        冒险UI 冒险界面 = 层级.Instance.冒险UI.GetComponent<冒险UI>();
        if (冒险界面 != null)
            冒险界面.中断自动冒险挑战状态(true);
    }

    public void 切换自动挑战()
    {
        if (自动挑战中)
            停止自动挑战();
        else
            开始自动挑战();
    }

    /// <summary>
    /// Always cancels pending spawns and resets the timers; if the loop was not running, it only
    /// hides the text. Otherwise battle mode stays on, the boss-fight flag is cleared only when no
    /// enemies remain, and normal spawning resumes only when no enemies remain and adventure auto
    /// mode is off.
    /// </summary>
    public void 停止自动挑战()
    {
        bool 之前自动挑战中 = 自动挑战中;
        自动挑战中 = false;
        取消挂起的传奇BOSS生成();
        自动挑战检查计时器 = 0f;
        自动挑战BOSS超时计时器 = 0f;
        if (!之前自动挑战中)
        {
            设置自动挑战文本显示(false);
            return;
        }

        bool 冒险自动挑战中 = GamePlay.Instance != null && GamePlay.Instance.冒险 != null && GamePlay.Instance.冒险.自动冒险中;
        bool 有普通怪 = 有存活敌人();

        // 如果场上还有怪，保持战斗模式让普通怪继续战斗
        if (GamePlay.Instance != null)
        {
            if (!有普通怪)
                GamePlay.Instance.是BOSS战 = false;
            GamePlay.Instance.战斗模式 = true;
        }

        // 恢复普通刷怪，但如果冒险自动挑战或普通怪还在场上，先保留当前节奏
        设置刷怪开关(!(有普通怪 || 冒险自动挑战中));

        设置自动挑战文本显示(false);
    }

    /// <summary>
    /// Used when 玩家层 is empty: removes legend bosses and turns normal waves back on, whatever
    /// enemies remain.
    /// </summary>
    private void 团灭停止自动挑战并恢复普通波次()
    {
        自动挑战中 = false;
        取消挂起的传奇BOSS生成();
        自动挑战检查计时器 = 0f;
        自动挑战BOSS超时计时器 = 0f;

        清理场上传奇BOSS();

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.是BOSS战 = false;
            GamePlay.Instance.战斗模式 = true;
        }

        设置刷怪开关(true);
        设置自动挑战文本显示(false);
    }

    /// <summary>
    /// Like 停止自动挑战, but afterwards it forces the boss flag off and normal spawning on
    /// unconditionally.
    /// </summary>
    private void 钥匙不足停止自动挑战并恢复普通波次()
    {
        停止自动挑战();

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.是BOSS战 = false;
            GamePlay.Instance.战斗模式 = true;
        }

        设置刷怪开关(true);
    }

    /// <summary>
    /// Delegates to GamePlay.关闭所有BOSS自动挑战 when GamePlay exists; only when GamePlay is absent does
    /// it stop this loop directly.
    /// </summary>
    public void 停止自动冒险并恢复普通战斗()
    {
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.关闭所有BOSS自动挑战();
            return;
        }

        停止自动挑战();
    }

    public void 中断自动冒险挑战状态(bool 清理当前挑战BOSS = true)
    {
        停止自动冒险并恢复普通战斗();
    }

    /// <summary>
    /// Runs before every spawn: reactivates each player child, builds skills when the skill root is
    /// empty or refreshes them otherwise, reapplies passives and equipment, and resets combat
    /// behaviour.
    /// </summary>
    private void 唤醒玩家队伍进入战斗()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
            return;

        if (GamePlay.Instance != null)
            GamePlay.Instance.战斗模式 = true;

        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            Transform playerTransform = 层级.Instance.玩家层.GetChild(i);
            if (playerTransform == null)
                continue;

            character ch = playerTransform.GetComponent<character>();
            if (ch == null)
                continue;
            if (!playerTransform.gameObject.activeSelf)
                playerTransform.gameObject.SetActive(true);
            if (ch.技能表 == null || ch.技能表.childCount == 0)
                ch.实例化技能();
            else
                ch.刷新技能();
            ch.刷新被动和装备属性();
            ch.重置战斗行为状态(true);
        }
    }

    /// <summary>
    /// Clears the challenge context, collects the legend bosses in a first pass, then marks each
    /// one settled and destroys it in a second pass.
    /// </summary>
    private void 清理场上传奇BOSS()
    {
        清除传奇挑战上下文();
        if (层级.Instance == null || 层级.Instance.敌人层 == null)
            return;

        List<GameObject> 待删除 = new List<GameObject>();
        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            Transform child = 层级.Instance.敌人层.GetChild(i);
            if (child == null)
                continue;

            Monster monster = child.GetComponent<Monster>();
            if (monster != null && monster.是传奇BOSS)
                待删除.Add(child.gameObject);
        }

        for (int i = 0; i < 待删除.Count; i++)
        {
            GameObject 目标 = 待删除[i];
            if (目标 == null)
                continue;

            character bossCharacter = 目标.GetComponent<character>();
            if (bossCharacter != null)
                bossCharacter.标记挑战BOSS结算完成();

            Destroy(目标);
        }
    }

    public void 场景刷新取消自动挑战()
    {
        if (!自动挑战中)
            return;

        停止自动挑战();
    }

    /// <summary>
    /// One tick of the auto loop. It animates the text, stops when a singleton is missing, handles
    /// a party wipe, and keeps normal spawns off. Stuck spawns are retried after 3 realtime seconds
    /// and bosses alive for 600 seconds are respawned; otherwise, every 2 seconds it spawns the
    /// next boss when none is alive and keys suffice. The timers add Time.deltaTime on each call,
    /// so they track game time only when it is called once per frame.
    /// </summary>
    public void 自动挑战更新驱动()
    {
        更新自动挑战文本动效();

        if (!自动挑战中)
            return;

        if (GamePlay.Instance == null || 层级.Instance == null)
        {
            停止自动挑战();
            return;
        }

        if (层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount == 0)
        {
            团灭停止自动挑战并恢复普通波次();
            return;
        }

        设置刷怪开关(false);

        // The spawn start uses realtime, so this stuck-spawn timeout advances even when the time
        // scale is 0.
        if (_传奇BOSS生成协程 != null && _传奇BOSS生成开始时间 >= 0 &&
            Time.realtimeSinceStartup - _传奇BOSS生成开始时间 >= 传奇BOSS生成超时秒数)
        {
            UnityEngine.Debug.LogWarning("[传奇BOSS自动挑战] BOSS生成超时，保持自动挑战并重试当前BOSS。");
            取消挂起的传奇BOSS生成();
            清理场上传奇BOSS();
            GamePlay.Instance.是BOSS战 = false;
            自动挑战检查计时器 = 自动挑战检查间隔;
            return;
        }

        // During a boss fight only the fight timeout runs; once no legend boss is alive, the flag
        // is cleared and later calls take the idle branch.
        if (GamePlay.Instance.是BOSS战)
        {
            if (有存活传奇BOSS())
            {
                自动挑战BOSS超时计时器 += Time.deltaTime;
                if (自动挑战BOSS超时计时器 >= 自动挑战BOSS超时秒数)
                {
                    UnityEngine.Debug.LogWarning("[传奇BOSS自动挑战] BOSS战斗超时，保持自动挑战并重试当前BOSS。");
                    自动挑战BOSS超时计时器 = 0f;
                    取消挂起的传奇BOSS生成();
                    清理场上传奇BOSS();
                    GamePlay.Instance.是BOSS战 = false;
                    自动挑战检查计时器 = 自动挑战检查间隔;
                    return;
                }
            }
            else
            {
                自动挑战BOSS超时计时器 = 0f;
                GamePlay.Instance.是BOSS战 = false;
            }
            return;
        }

        自动挑战BOSS超时计时器 = 0f;

        // The check timer must reach 2 seconds before each spawn attempt; it restarts from 0 after
        // every attempt.
        自动挑战检查计时器 += Time.deltaTime;
        if (自动挑战检查计时器 < 自动挑战检查间隔)
            return;
        自动挑战检查计时器 = 0f;

        if (有存活传奇BOSS())
            return;

        if (!当前BOSS已解锁())
        {
            停止自动挑战();
            return;
        }

        // Tier and cost are refreshed before the key check, so the check uses the current boss's
        // stored tier.
        同步当前选择Boss的极境配置();

        if (GamePlay.Instance.资源 == null || !GamePlay.Instance.资源.判断是否有足够(钥匙数量, 资源UI.资源类型.遗迹钥匙))
        {
            if (提示数量不够 != null)
                提示数量不够.SetActive(true);
            钥匙不足停止自动挑战并恢复普通波次();
            return;
        }

        GameObject boss预制体 = 获取BOSS预制体(当前选择BOSS);
        // When spawning fails, the loop stops only if keys are the cause; any other failure is
        // retried at the next 2-second check.
        if (!尝试挑战BOSS(boss预制体, false, true))
        {
            if (GamePlay.Instance.资源 == null || !GamePlay.Instance.资源.判断是否有足够(钥匙数量, 资源UI.资源类型.遗迹钥匙))
            {
                if (提示数量不够 != null)
                    提示数量不够.SetActive(true);
                钥匙不足停止自动挑战并恢复普通波次();
            }
        }
    }

    /// <summary>
    /// Shared by manual and looping challenges, and manual calls stop any loop. Keys are checked
    /// here but deducted only after the boss spawns, inside 传送门刷怪. Returns false when nothing was
    /// started.
    /// </summary>
    private bool 尝试挑战BOSS(GameObject boss, bool 播放按钮音效, bool 来自循环挑战)
    {
        if (播放按钮音效 && 声音.Instance != null)
            声音.Instance.播放UI按钮();

        同步当前选择Boss的极境配置();

        if (!来自循环挑战 && 自动挑战中)
            停止自动挑战();

        if (boss == null)
            return false;
        if (!BOSS预制体可挑战(boss))
            return false;

        if (GamePlay.Instance == null || GamePlay.Instance.资源 == null)
            return false;
        if (!GamePlay.Instance.资源.判断是否有足够(钥匙数量, 资源UI.资源类型.遗迹钥匙))
        {
            if (提示数量不够 != null)
                提示数量不够.SetActive(true);
            return false;
        }

        if (GamePlay.Instance != null && GamePlay.Instance.冒险 != null && GamePlay.Instance.冒险.自动冒险中)
            GamePlay.Instance.冒险.中断自动冒险挑战状态(true);

        int 钥匙消耗 = 钥匙数量;
        if (!刷BOSS(boss, 钥匙消耗))
            return false;

        if (提示数量不够 != null)
            提示数量不够.SetActive(false);
        if (!来自循环挑战)
        {
            自动挑战中 = false;
            设置自动挑战文本显示(false);
        }
        应用挑战后窗口状态(来自循环挑战);
        return true;
    }

    /// <summary>
    /// Wakes the players, cancels any earlier pending spawn, destroys every enemy in 敌人层, and
    /// places and records a portal at the spawner's position. If no active host can run the
    /// coroutine, the portal is cleaned up and false is returned.
    /// </summary>
    public bool 刷BOSS(GameObject boss, int 生成成功后钥匙消耗)
    {
        刷怪管理 刷怪管理器 = 获取刷怪管理器();
        if (boss == null || 传送门 == null || 刷怪管理器 == null || 层级.Instance == null || 层级.Instance.敌人层 == null)
            return false;
        if (!BOSS预制体可挑战(boss))
            return false;

        唤醒玩家队伍进入战斗();
        自动挑战BOSS超时计时器 = 0f;
        取消挂起的传奇BOSS生成();
        // Read after the cancel above has incremented the counter, so the new coroutine carries
        // the current session.
        int 本次生成会话 = _传奇BOSS生成会话;
        // Captured so the coroutine exits if the loop is stopped before it runs.
        bool 来自自动挑战 = 自动挑战中;

        // 清除上一波残留的敌人
        if (层级.Instance.敌人层.childCount > 0)
        {
            foreach (Transform chaild in 层级.Instance.敌人层)
            {
                GameObject.Destroy(chaild.gameObject);
            }
        }

        // 传送门位置由刷怪管理提供
        Vector3 生成位置 = 刷怪管理器.获取安全生成位置();
        // The portal is parented to 子弹层, not 敌人层, so the enemy sweep above and the legend-boss
        // cleanup leave it alone.
        GameObject 生成门 = GameObject.Instantiate(传送门, 层级.Instance.子弹层);
        生成门.transform.localPosition = 生成位置;
        _传奇BOSS生成传送门 = 生成门;
        _传奇BOSS生成开始时间 = Time.realtimeSinceStartup;

        Coroutine 协程 = 启动传奇BOSS生成协程(传送门刷怪(生成门, boss, true, 本次生成会话, 来自自动挑战, 生成成功后钥匙消耗));
        if (协程 == null)
        {
            取消挂起的传奇BOSS生成();
            return false;
        }
        _传奇BOSS生成协程 = 协程;
        return true;
    }

    /// <summary>
    /// Incrementing the session first invalidates a running coroutine even when it cannot be
    /// stopped here, for example when no host was recorded.
    /// </summary>
    private void 取消挂起的传奇BOSS生成()
    {
        _传奇BOSS生成会话++;
        if (_传奇BOSS生成协程 != null && _传奇BOSS生成协程宿主 != null)
            _传奇BOSS生成协程宿主.StopCoroutine(_传奇BOSS生成协程);
        if (_传奇BOSS生成传送门 != null)
            Destroy(_传奇BOSS生成传送门);

        _传奇BOSS生成协程 = null;
        _传奇BOSS生成协程宿主 = null;
        _传奇BOSS生成传送门 = null;
        _传奇BOSS生成开始时间 = -1f;
    }

    /// <summary>
    /// Runs the coroutine on the first active object among GamePlay, 层级 and this window, and
    /// records that host so a cancel can stop it there; an inactive window can still spawn while
    /// GamePlay is active.
    /// </summary>
    private Coroutine 启动传奇BOSS生成协程(IEnumerator 协程)
    {
        if (协程 == null)
            return null;

        // 优先使用仍处于激活状态的对象承载刷门协程。
        if (GamePlay.Instance != null && GamePlay.Instance.isActiveAndEnabled)
        {
            _传奇BOSS生成协程宿主 = GamePlay.Instance;
            return GamePlay.Instance.StartCoroutine(协程);
        }
        if (层级.Instance != null && 层级.Instance.isActiveAndEnabled)
        {
            _传奇BOSS生成协程宿主 = 层级.Instance;
            return 层级.Instance.StartCoroutine(协程);
        }
        if (isActiveAndEnabled)
        {
            _传奇BOSS生成协程宿主 = this;
            return StartCoroutine(协程);
        }

        _传奇BOSS生成协程宿主 = null;
        return null;
    }

    /// <summary>
    /// Caches GamePlay's spawner into 刷怪 on first use; returns null when neither exists.
    /// </summary>
    private 刷怪管理 获取刷怪管理器()
    {
        if (刷怪 != null)
            return 刷怪;
        if (GamePlay.Instance != null && GamePlay.Instance.刷怪 != null)
        {
            刷怪 = GamePlay.Instance.刷怪;
            return 刷怪;
        }
        return null;
    }

    /// <summary>
    /// Sets the flag on the resolved spawner and, when GamePlay's spawner is a different object, on
    /// that one as well.
    /// </summary>
    private void 设置刷怪开关(bool 开启)
    {
        刷怪管理 刷怪管理器 = 获取刷怪管理器();
        if (刷怪管理器 != null)
        {
            刷怪管理器.刷怪开关 = 开启;
            刷怪管理器.debug间隔 = 0f;     // 清零强制计时，让下一次 Update 立即触发刷怪
        }

        刷怪管理 冒险绑定刷怪 = GamePlay.Instance != null ? GamePlay.Instance.刷怪 : null;
        if (冒险绑定刷怪 != null && 冒险绑定刷怪 != 刷怪管理器)
        {
            冒险绑定刷怪.刷怪开关 = 开启;
            冒险绑定刷怪.debug间隔 = 0f;
        }
    }

    /// <summary>
    /// Same host order as 启动传奇BOSS生成协程, without recording the host.
    /// </summary>
    private Coroutine 安全启动协程(IEnumerator 协程)
    {
        if (协程 == null)
            return null;

        if (GamePlay.Instance != null && GamePlay.Instance.isActiveAndEnabled)
            return GamePlay.Instance.StartCoroutine(协程);
        if (层级.Instance != null && 层级.Instance.isActiveAndEnabled)
            return 层级.Instance.StartCoroutine(协程);
        if (isActiveAndEnabled)
            return StartCoroutine(协程);
        return null;
    }

    // 检查场上是否有存活的敌人
    private bool 有存活敌人()
    {
        if (层级.Instance == null || 层级.Instance.敌人层 == null)
            return false;

        // Inactive children and characters that are dead or at 0 true_hp are skipped; any other
        // character counts, not only legend bosses.
        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            Transform child = 层级.Instance.敌人层.GetChild(i);
            if (child == null || !child.gameObject.activeInHierarchy)
                continue;
            character ch = child.GetComponent<character>();
            if (ch == null || ch.状态 == 角色状态.死亡 || ch.true_hp <= 0)
                continue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same test as 有存活敌人, but only monsters flagged 是传奇BOSS count.
    /// </summary>
    private bool 有存活传奇BOSS()
    {
        if (层级.Instance == null || 层级.Instance.敌人层 == null)
            return false;

        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            Transform child = 层级.Instance.敌人层.GetChild(i);
            if (child == null || !child.gameObject.activeInHierarchy)
                continue;
            Monster monster = child.GetComponent<Monster>();
            if (monster == null || !monster.是传奇BOSS)
                continue;
            character ch = child.GetComponent<character>();
            if (ch == null || ch.状态 == 角色状态.死亡 || ch.true_hp <= 0)
                continue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// On the first call, records the text's resting position for the animation and for restoring
    /// it on hide. Showing moves the text to the last sibling and makes the material copy once;
    /// hiding restores the position and resets colour and face colour to white.
    /// </summary>
    private void 设置自动挑战文本显示(bool 显示)
    {
        if (!确保自动挑战文本引用())
            return;

        // 记录初始位置以便动效
        if (!自动挑战文本位置已记录)
        {
            自动挑战文本初始位置 = 自动挑战中文本.rectTransform.localPosition;
            自动挑战文本位置已记录 = true;
        }

        // 确保文本设置正确
        自动挑战中文本.enabled = true;
        自动挑战中文本.alpha = 1f;

        自动挑战中文本.gameObject.SetActive(显示);
        if (显示)
        {
            if (自动挑战中文本.transform.parent != null)
                自动挑战中文本.transform.SetAsLastSibling();
            // 为彩色效果创建文本材质副本（避免改动原材质）
            if (自动挑战文本动态材质 == null && 自动挑战中文本.fontSharedMaterial != null)
            {
                自动挑战文本动态材质 = new Material(自动挑战中文本.fontSharedMaterial);
                自动挑战中文本.fontSharedMaterial = 自动挑战文本动态材质;
            }
        }
        else
        {
            // 还原位置与颜色
            自动挑战中文本.rectTransform.localPosition = 自动挑战文本初始位置;
            自动挑战中文本.color = Color.white;
            if (自动挑战文本动态材质 != null && 自动挑战文本动态材质.HasProperty("_FaceColor"))
                自动挑战文本动态材质.SetColor("_FaceColor", Color.white);
        }
    }

    /// <summary>
    /// Bobs ±6 units at 2.6 rad/s and cycles hue once every 4 seconds, both on unscaled time; e.g.
    /// after 1 second the hue is 0.25 and the offset is sin(2.6)×6 ≈ 3.09. The outline colour sits
    /// 35% of the way from black to the face colour.
    /// </summary>
    private void 更新自动挑战文本动效()
    {
        if (!自动挑战中)
            return;
        if (!确保自动挑战文本引用())
            return;
        if (!自动挑战中文本.gameObject.activeInHierarchy)
            return;

        if (自动挑战动效最近更新帧 == Time.frameCount)
            return;
        自动挑战动效最近更新帧 = Time.frameCount;

        自动挑战动效时间 += Time.unscaledDeltaTime;
        float 上下 = Mathf.Sin(自动挑战动效时间 * 2.6f) * 6f;
        自动挑战中文本.rectTransform.localPosition = 自动挑战文本初始位置 + new Vector3(0, 上下, 0);

        Color 彩色 = Color.HSVToRGB(Mathf.Repeat(自动挑战动效时间 * 0.25f, 1f), 0.85f, 1f);
        自动挑战中文本.color = 彩色;
        if (自动挑战文本动态材质 != null)
        {
            if (自动挑战文本动态材质.HasProperty("_FaceColor"))
                自动挑战文本动态材质.SetColor("_FaceColor", 彩色);
            if (自动挑战文本动态材质.HasProperty("_OutlineColor"))
            {
                Color 描边色 = Color.Lerp(Color.black, 彩色, 0.35f);
                自动挑战文本动态材质.SetColor("_OutlineColor", 描边色);
            }
        }
    }

    /// <summary>
    /// Searches every child text, inactive ones included, first by object name and then by text
    /// content for the auto or loop words, and keeps the first match. A miss logs one warning and
    /// retries at most every 0.5 seconds.
    /// </summary>
    private bool 确保自动挑战文本引用()
    {
        if (自动挑战中文本 != null)
            return true;

        if (Time.unscaledTime < _下次自动挑战文本查找时间)
            return false;
        _下次自动挑战文本查找时间 = Time.unscaledTime + 自动挑战文本查找间隔;

        // 兜底命名查找
        TextMeshProUGUI[] 文本列表 = GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < 文本列表.Length; i++)
        {
            TextMeshProUGUI 候选 = 文本列表[i];
            if (候选 == null)
                continue;

            string 对象名 = 候选.name;
            if (!string.IsNullOrEmpty(对象名) &&
                (对象名.Contains("自动挑战") || 对象名.Contains("循环挑战")))
            {
                自动挑战中文本 = 候选;
                _自动挑战文本缺失已告警 = false;
                return true;
            }

            string 文本内容 = 候选.text;
            if (!string.IsNullOrEmpty(文本内容) &&
                (文本内容.Contains("自动挑战") || 文本内容.Contains("循环挑战")))
            {
                自动挑战中文本 = 候选;
                _自动挑战文本缺失已告警 = false;
                return true;
            }
        }

        if (!_自动挑战文本缺失已告警)
        {
            _自动挑战文本缺失已告警 = true;
            UnityEngine.Debug.LogWarning("[传奇BOSS自动挑战] 未找到自动挑战文本引用，已进入限频查找模式。");
        }
        return false;
    }

    // ================= 传送门与刷新 =================
    public IEnumerator 传送门刷怪(GameObject 门, GameObject 怪物, bool 是BOSS, int 生成会话, bool 来自自动挑战, int 生成成功后钥匙消耗)
    {
        // Yielding here moves the rest to a later frame, so a cancel issued in the same frame is
        // caught by the session check below.
        yield return new WaitForSeconds(0f);

        // Exits when the session was incremented, or when a looping spawn's loop has stopped since
        // launch, destroying its own portal; this path does not call 完成传奇BOSS生成.
        if (生成会话 != _传奇BOSS生成会话 || (来自自动挑战 && !自动挑战中))
        {
            if (门 != null)
                Destroy(门);
            yield break;
        }

        // 安全校验：传送门可能已被异常路径提前销毁，不能继续访问变形数据
        if (门 == null || 怪物 == null || 层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            完成传奇BOSS生成(生成会话);
            yield break;
        }

        // Keys are checked again at spawn time because they may have been spent since launch; on a
        // shortage the portal is removed, the warning shown, and a looping challenge stopped.
        if (生成成功后钥匙消耗 > 0)
        {
            if (GamePlay.Instance == null ||
                GamePlay.Instance.资源 == null ||
                !GamePlay.Instance.资源.判断是否有足够(生成成功后钥匙消耗, 资源UI.资源类型.遗迹钥匙))
            {
                if (门 != null)
                    Destroy(门);
                完成传奇BOSS生成(生成会话);
                if (提示数量不够 != null)
                    提示数量不够.SetActive(true);
                if (来自自动挑战)
                    钥匙不足停止自动挑战并恢复普通波次();
                yield break;
            }
        }

        // 实际生成怪物
        GameObject boss = GameObject.Instantiate(怪物, 层级.Instance.敌人层);
        boss.transform.localPosition = 门.transform.localPosition;
        character bossCharacter = boss.GetComponent<character>();
        if (bossCharacter != null)
        {
            float bossScale = Mathf.Max(0.01f, Mathf.Abs(bossCharacter.缩放));
            boss.transform.localScale = new Vector3(bossScale, bossScale, 1f);
        }
        boss.SetActive(true);
        Destroy(门);
        if (_传奇BOSS生成传送门 == 门)
            _传奇BOSS生成传送门 = null;

        传奇BOSS基类 传奇单例 = 获取BOSS组件<传奇BOSS基类>(boss);
        // Prefers the legend base component and falls back to any Monster on the object or its
        // children.
        Monster bossMonster = (传奇单例 != null ? 传奇单例 : 获取BOSS组件<Monster>(boss));
        传奇BOSS_小丑 小丑单例 = 获取BOSS组件<传奇BOSS_小丑>(boss);
        if (bossMonster == null)
        {
            UnityEngine.Debug.LogWarning("[传奇BOSSUI] 传送门刷怪失败：" + (怪物 != null ? 怪物.name : "null") + " 未找到Monster组件");
            if (boss != null)
                UnityEngine.Object.Destroy(boss);
            完成传奇BOSS生成(生成会话);
            yield break;
        }

        bool 是小丑BOSS = 小丑单例 != null;
        // The difficulty stored on the monster is at least 1, and the stored extreme tier is 0
        // outside extreme mode.
        int 当前传奇难度档位 = Mathf.Max(1, 选择的难度);
        if (是小丑BOSS)
        {
            小丑单例.配置小丑难度(选择的难度);
        }
        bossMonster.类型 = character.角色类型.BOSS;    // 强制设置为BOSS类型
        bossMonster.是传奇BOSS = true;                 // 先标记为传奇BOSS
        bossMonster.传奇难度 = 当前传奇难度档位;
        bossMonster.传奇极境模式 = 是极境模式;
        bossMonster.传奇极境档位 = 是极境模式 ? Mathf.Clamp(极境当前档位, 1, 10) : 0;
        bossMonster.重置传奇掉落结算标记();
        // The boss level is the highest player level plus 50, starting from 1; e.g. players at 80
        // and 120 give 170. Without 玩家层 it uses the adventure level plus 50, and without GamePlay
        // a flat 100.
        int bossLevel = 1;
        if (GamePlay.Instance != null)
        {
            if (层级.Instance?.玩家层 != null)
            {
                foreach (Transform playerTransform in 层级.Instance.玩家层)
                {
                    character player = playerTransform.GetComponent<character>();
                    if (player != null && player.level > bossLevel)
                        bossLevel = player.level;
                }
                bossMonster.level = bossLevel + 50;
            }
            else
            {
                bossMonster.level = GamePlay.Instance.冒险等级 + 50;
            }
        }
        else
        {
            bossMonster.level = 100;
        }

        // The legend component gets its difficulty and extreme settings before 配置传奇机制强度 runs, so
        // that method's extreme branch sees them.
        if (传奇单例 != null)
        {
            传奇单例.选择难度 = 选择的难度;
            传奇单例.是极境模式 = 是极境模式;
            传奇单例.极境等级 = 极境等级;
            传奇单例.极境档位 = 极境当前档位;
            传奇单例.应用极境运行时配置(true);
            配置传奇机制强度(传奇单例, 获取BOSS类型(bossMonster));
        }

        // 缓存传奇挑战基础属性 runs after skills and attributes are initialised and before 挑战BOSS, which
        // begins by calling 重置到传奇挑战基础属性.
        bossMonster.实例化技能();
        bossMonster.初始化属性();
        bossMonster.允许行为 = true;
        bossMonster.变成BOSS();
        bossMonster.缓存传奇挑战基础属性();
        // The display name follows the current selection, not the type detected from components.
        bossMonster.Cname = 获取传奇BOSS本地化名(当前选择BOSS);

        this.挑战BOSS(bossMonster);
        bossMonster.应用BOSS外观设置();
        对齐后续传奇BOSS显示规格(boss, bossMonster, 当前选择BOSS);

        // Keys are deducted only after the boss is fully set up, so every early exit above costs
        // nothing.
        完成传奇BOSS生成(生成会话);
        if (生成成功后钥匙消耗 > 0 &&
            GamePlay.Instance != null &&
            GamePlay.Instance.资源 != null)
        {
            GamePlay.Instance.资源.扣减资源(生成成功后钥匙消耗, 资源UI.资源类型.遗迹钥匙);
            GamePlay.Instance.资源.刷新资源();
        }
    }

    private void 完成传奇BOSS生成(int 生成会话)
    {
        if (生成会话 != _传奇BOSS生成会话)
            return;

        _传奇BOSS生成协程 = null;
        _传奇BOSS生成协程宿主 = null;
        _传奇BOSS生成传送门 = null;
        _传奇BOSS生成开始时间 = -1f;
    }

    /// <summary>
    /// Scales a spawned boss's final stats: resets to the cached base, adds difficulty-squared
    /// increments scaled by the strength ladder and numeric correction, and applies the softened
    /// per-boss direct multipliers and the global life factor. Extreme mode then applies tier
    /// multipliers with a floor at the last boss's difficulty-6 template; at difficulty 6 the first
    /// three bosses get fixed life. Life is written last through 设置扩展有效最大生命, and the challenge
    /// context and 是BOSS战 are set.
    /// </summary>
    public void 挑战BOSS(Monster boss)
    {
        if (boss == null)
            return;

        boss.重置到传奇挑战基础属性();
        boss.以当前生命上限重置扩展层();

        // Snapshot taken before any scaling; the extreme floor template below is built from these
        // values.
        long 基础有效最大生命 = Math.Max(1L, boss.获取有效最大生命());
        long 基础最大法力 = Math.Max(1L, boss.true_mp);
        long 基础最大物伤 = Math.Max(1L, boss.true_最大物理伤害);
        long 基础最小物伤 = Math.Max(1L, boss.true_最小物理伤害);
        long 基础最大魔伤 = Math.Max(1L, boss.true_最大魔法伤害);
        long 基础最小魔伤 = Math.Max(1L, boss.true_最小魔法伤害);
        long 基础防御 = Math.Max(1L, boss.true_防御);

        // Uses the monster's difficulty when set, else the window's choice; 修正难度 below instead
        // prefers the legend component's own difficulty.
        int 难度 = Mathf.Max(1, boss != null && boss.传奇难度 > 0 ? boss.传奇难度 : 选择的难度);
        // 标记本次传奇挑战上下文
        传奇BOSSUI.传奇BOSS类型 当前BOSS类型 = 获取BOSS类型(boss);
        标记传奇挑战上下文(
            当前BOSS类型,
            是极境模式,
            极境当前档位
        );
        传奇BOSSUI.传奇BOSS类型 强度阶梯类型 = 当前BOSS类型;
        float 极境序列强度倍率 = 是极境模式 ? 获取极境序列强度倍率(当前BOSS类型) : 1.00f;

        // 难度6及以上生命增幅翻倍
        float 大肌霸龙额外倍率 = 难度 >= 6 ? 2.00f : 1.00f;

        传奇BOSS基类 传奇基类 = boss.GetComponent<传奇BOSS基类>();
        int 修正难度 = Mathf.Clamp(传奇基类 != null ? 传奇基类.选择难度 : 选择的难度, 1, 6);
        float 难度数值修正, 难度机制伤害修正, 难度机制频率修正, 难度压制修正;
        获取传奇难度修正系数(
            修正难度,
            out 难度数值修正,
            out 难度机制伤害修正,
            out 难度机制频率修正,
            out 难度压制修正);
        if (传奇基类 != null)
            配置传奇机制强度(传奇基类, 强度阶梯类型);
        // With a legend component the ladder is its 数值强度倍率 as just set, floored at 1, which in
        // extreme mode already includes the sequence factor and the last-boss floor; otherwise the
        // raw ladder is used.
        float 数值强度阶梯 = 传奇基类 != null ? Mathf.Max(1f, 传奇基类.数值强度倍率) : 获取传奇强度阶梯(强度阶梯类型);

        // E.g. difficulty 6 with ladder 1.00: 10,000,000×36×2×1 = 720,000,000 life increment, and
        // the difficulty-6 correction 1.72 below gives 1,238,400,000.
        long 生命增幅 = (long)System.Math.Round(10000000.00 * 难度 * 难度 * 大肌霸龙额外倍率 * 数值强度阶梯);
        long 法力增幅 = (long)System.Math.Round(10000000.00 * 难度 * 数值强度阶梯);
        long 最大物伤增幅 = (long)System.Math.Round(6000.00 * 难度 * 难度 * 数值强度阶梯);
        long 最小物伤增幅 = (long)System.Math.Round(5000.00 * 难度 * 难度 * 数值强度阶梯);
        long 最大魔伤增幅 = (long)System.Math.Round(6000.00 * 难度 * 难度 * 数值强度阶梯);
        long 最小魔伤增幅 = (long)System.Math.Round(5000.00 * 难度 * 难度 * 数值强度阶梯);

        // Each increment times the float correction is evaluated in float, about 7 significant
        // digits, before the double cast and rounding.
        long 生命增量 = (long)System.Math.Round((double)(生命增幅 * 难度数值修正));
        long 法力增量 = (long)System.Math.Round((double)(法力增幅 * 难度数值修正));
        long 最大物伤增量 = (long)System.Math.Round((double)(最大物伤增幅 * 难度数值修正));
        long 最小物伤增量 = (long)System.Math.Round((double)(最小物伤增幅 * 难度数值修正));
        long 最大魔伤增量 = (long)System.Math.Round((double)(最大魔伤增幅 * 难度数值修正));
        long 最小魔伤增量 = (long)System.Math.Round((double)(最小魔伤增幅 * 难度数值修正));
        long 目标有效最大生命 = System.Math.Max(1L, boss.获取有效最大生命());
        // Life is held in this local and written only at the end, while mana and damage are
        // written to the boss right away.
        long 固定三级生命 = 安全累加并限制最小值(目标有效最大生命, 生命增量);

        boss.true_mp = 安全累加并限制最小值(System.Math.Max(1L, boss.true_mp), 法力增量);
        boss.true_maxMP = boss.true_mp;
        boss.true_最大物理伤害 = 安全累加并限制最小值(System.Math.Max(1L, boss.true_最大物理伤害), 最大物伤增量);
        boss.true_最小物理伤害 = 安全累加并限制最小值(System.Math.Max(1L, boss.true_最小物理伤害), 最小物伤增量);
        boss.true_最大魔法伤害 = 安全累加并限制最小值(System.Math.Max(1L, boss.true_最大魔法伤害), 最大魔伤增量);
        boss.true_最小魔法伤害 = 安全累加并限制最小值(System.Math.Max(1L, boss.true_最小魔法伤害), 最小魔伤增量);

        double 直接生命倍率 = 获取传奇直接生命倍率(强度阶梯类型);
        double 直接伤害倍率 = 获取传奇直接伤害倍率(强度阶梯类型);
        double 直接防御倍率 = 获取传奇直接防御倍率(强度阶梯类型);
        // At difficulty 4 the correction is 1.00 and the table value stands; at difficulty 6 it is
        // stretched by 1.72, e.g. 悲伤小丑 life 0.108 becomes 1−0.892×1.72, clamped to 0.05, and
        // damage 1.52 becomes 1.894.
        直接生命倍率 = 应用难度修正后的倍率(直接生命倍率, 难度数值修正);
        直接伤害倍率 = 应用难度修正后的倍率(直接伤害倍率, 难度数值修正);
        直接防御倍率 = 应用难度修正后的倍率(直接防御倍率, 难度数值修正);

        if (直接生命倍率 != 1.00)
            固定三级生命 = 安全倍率并限制最小值(固定三级生命, 直接生命倍率);
        固定三级生命 = 安全倍率并限制最小值(固定三级生命, 传奇BOSS全局生命系数);
        // Fallback when life has collapsed to 1: base plus increment, and at least 1,000,000.
        if (固定三级生命 <= 1L)
        {
            long 退化抗压底座 = 安全累加并限制最小值(目标有效最大生命, 生命增量);
            固定三级生命 = Math.Max(1000000L, 退化抗压底座);
        }

        if (直接伤害倍率 != 1.00)
        {
            boss.true_最大物理伤害 = 安全倍率并限制最小值(boss.true_最大物理伤害, 直接伤害倍率);
            boss.true_最小物理伤害 = 安全倍率并限制最小值(boss.true_最小物理伤害, 直接伤害倍率);
            boss.true_最大魔法伤害 = 安全倍率并限制最小值(boss.true_最大魔法伤害, 直接伤害倍率);
            boss.true_最小魔法伤害 = 安全倍率并限制最小值(boss.true_最小魔法伤害, 直接伤害倍率);
        }
        if (直接防御倍率 != 1.00)
        {
            boss.true_防御 = 安全倍率并限制最小值(Math.Max(1L, boss.true_防御), 直接防御倍率);
            // 防御 is kept equal to true_防御, with a floor of 1.
            boss.防御 = Math.Max(1L, boss.true_防御);
        }

        // 极境具体数值
        if (是极境模式)
        {
            // E.g. level 1725 (index 2): damage ×3.1 and life ×1.63×0.70, each also times the
            // sequence factor.
            float 极境等级倍率 = 计算极境难度倍率(极境等级);
            float 极境生命倍率 = 计算极境生命倍率(极境等级);
            float 总伤害倍率 = 极境等级倍率 * 极境序列强度倍率;
            float 总生命倍率 = 极境生命倍率 * 极境序列强度倍率 * 极境生命再削弱系数;

            固定三级生命 = 安全倍率并限制最小值(固定三级生命, 总生命倍率);
            boss.true_最大物理伤害 = 安全倍率并限制最小值(boss.true_最大物理伤害, 总伤害倍率);
            boss.true_最小物理伤害 = 安全倍率并限制最小值(boss.true_最小物理伤害, 总伤害倍率);
            boss.true_最大魔法伤害 = 安全倍率并限制最小值(boss.true_最大魔法伤害, 总伤害倍率);
            boss.true_最小魔法伤害 = 安全倍率并限制最小值(boss.true_最小魔法伤害, 总伤害倍率);
            boss.true_防御 = 安全倍率并限制最小值(Math.Max(1L, boss.true_防御), 总伤害倍率);
            boss.防御 = Math.Max(1L, boss.true_防御);

            // 极境数值不低于恐怖小鹿地狱S模板
            var 极境底座模板 = 计算传奇数值模板(基础有效最大生命, 基础最大法力, 基础最大物伤, 基础最小物伤, 基础最大魔伤, 基础最小魔伤, 基础防御, 传奇BOSSUI.传奇BOSS类型.恐怖小鹿, 6);
            固定三级生命 = Math.Max(固定三级生命, 极境底座模板.有效最大生命);
            boss.true_mp = Math.Max(boss.true_mp, 极境底座模板.最大法力);
            boss.true_maxMP = boss.true_mp;
            boss.true_最大物理伤害 = Math.Max(boss.true_最大物理伤害, 极境底座模板.最大物伤);
            boss.true_最小物理伤害 = Math.Max(boss.true_最小物理伤害, 极境底座模板.最小物伤);
            boss.true_最大魔法伤害 = Math.Max(boss.true_最大魔法伤害, 极境底座模板.最大魔伤);
            boss.true_最小魔法伤害 = Math.Max(boss.true_最小魔法伤害, 极境底座模板.最小魔伤);
            boss.true_防御 = Math.Max(boss.true_防御, 极境底座模板.防御);
            boss.防御 = Math.Max(1L, boss.true_防御);
        }

        // 地狱S固定生命（仅大肌霸龙/悲伤小丑/毒蛛王）
        long 扩肌地狱S固定生命;
        // Extreme mode never uses the fixed life; 修正难度 is the clamped component difficulty, or the
        // window's when the boss has no legend component.
        if (!是极境模式 && 修正难度 >= 6 && 尝试获取地狱S固定生命(当前BOSS类型, out 扩肌地狱S固定生命))
            固定三级生命 = 扩肌地狱S固定生命;

        boss.设置扩展有效最大生命(Math.Max(1L, 固定三级生命), true);
        boss.true_最大物理伤害 = Math.Max(1L, boss.true_最大物理伤害);
        boss.true_最小物理伤害 = Math.Max(1L, boss.true_最小物理伤害);
        boss.true_最大魔法伤害 = Math.Max(1L, boss.true_最大魔法伤害);
        boss.true_最小魔法伤害 = Math.Max(1L, boss.true_最小魔法伤害);
        // This is the boss-fight flag that the auto driver polls.
        GamePlay.Instance.是BOSS战 = true;
    }

    // ================= 传奇BOSS 难度强化系统 =================

    // 计算传奇BOSS数值模板
    private static 传奇BOSSUI.传奇数值模板 计算传奇数值模板(long 基础有效最大生命, long 基础最大法力, long 基础最大物伤, long 基础最小物伤, long 基础最大魔伤, long 基础最小魔伤, long 基础防御, 传奇BOSSUI.传奇BOSS类型 参考类型, int 难度)
    {
        // Repeats the non-extreme stat steps of 挑战BOSS for a reference boss and difficulty,
        // starting from the given base values, and returns each stat floored at 1; defence gets
        // only the direct multiplier.
        int 安全难度 = Mathf.Clamp(难度, 1, 6);
        float 数值修正, 机制伤害修正, 机制频率修正, 压制修正;
        获取传奇难度修正系数(安全难度, out 数值修正, out 机制伤害修正, out 机制频率修正, out 压制修正);

        float 数值强度阶梯 = 获取传奇强度阶梯(参考类型);
        float 大肌霸龙额外倍率 = 安全难度 >= 6 ? 2.00f : 1.00f;

        // Unlike 挑战BOSS, the correction is multiplied inside the double product before rounding.
        long 生命增量 = (long)System.Math.Round(10000000.00 * 安全难度 * 安全难度 * 大肌霸龙额外倍率 * 数值强度阶梯 * 数值修正);
        long 法力增量 = (long)System.Math.Round(10000000.00 * 安全难度 * 数值强度阶梯 * 数值修正);
        long 最大物伤增量 = (long)System.Math.Round(6000.00 * 安全难度 * 安全难度 * 数值强度阶梯 * 数值修正);
        long 最小物伤增量 = (long)System.Math.Round(5000.00 * 安全难度 * 安全难度 * 数值强度阶梯 * 数值修正);
        long 最大魔伤增量 = (long)System.Math.Round(6000.00 * 安全难度 * 安全难度 * 数值强度阶梯 * 数值修正);
        long 最小魔伤增量 = (long)System.Math.Round(5000.00 * 安全难度 * 安全难度 * 数值强度阶梯 * 数值修正);

        long 有效最大生命 = 安全累加并限制最小值(Math.Max(1L, 基础有效最大生命), 生命增量);
        long 最大法力 = 安全累加并限制最小值(Math.Max(1L, 基础最大法力), 法力增量);
        long 最大物伤 = 安全累加并限制最小值(Math.Max(1L, 基础最大物伤), 最大物伤增量);
        long 最小物伤 = 安全累加并限制最小值(Math.Max(1L, 基础最小物伤), 最小物伤增量);
        long 最大魔伤 = 安全累加并限制最小值(Math.Max(1L, 基础最大魔伤), 最大魔伤增量);
        long 最小魔伤 = 安全累加并限制最小值(Math.Max(1L, 基础最小魔伤), 最小魔伤增量);

        long 防御 = Math.Max(1L, 基础防御);
        double 直接生命倍率 = 应用难度修正后的倍率(获取传奇直接生命倍率(参考类型), 数值修正);
        double 直接伤害倍率 = 应用难度修正后的倍率(获取传奇直接伤害倍率(参考类型), 数值修正);
        double 直接防御倍率 = 应用难度修正后的倍率(获取传奇直接防御倍率(参考类型), 数值修正);

        if (直接生命倍率 != 1.00)
            有效最大生命 = 安全倍率并限制最小值(有效最大生命, 直接生命倍率);
        有效最大生命 = 安全倍率并限制最小值(有效最大生命, 传奇BOSS全局生命系数);
        if (直接伤害倍率 != 1.00)
        {
            最大物伤 = 安全倍率并限制最小值(最大物伤, 直接伤害倍率);
            最小物伤 = 安全倍率并限制最小值(最小物伤, 直接伤害倍率);
            最大魔伤 = 安全倍率并限制最小值(最大魔伤, 直接伤害倍率);
            最小魔伤 = 安全倍率并限制最小值(最小魔伤, 直接伤害倍率);
        }
        if (直接防御倍率 != 1.00)
            防御 = 安全倍率并限制最小值(防御, 直接防御倍率);

        return new 传奇BOSSUI.传奇数值模板
        {
            有效最大生命 = Math.Max(1L, 有效最大生命),
            最大法力 = Math.Max(1L, 最大法力),
            最大物伤 = Math.Max(1L, 最大物伤),
            最小物伤 = Math.Max(1L, 最小物伤),
            最大魔伤 = Math.Max(1L, 最大魔伤),
            最小魔伤 = Math.Max(1L, 最小魔伤),
            防御 = Math.Max(1L, 防御)
        };
    }

    // 古神BOSS极境数值计算
    public static 传奇BOSSUI.传奇数值模板 计算古神BOSS极境数值(long 基础有效最大生命, long 基础最大法力, long 基础最大物伤, long 基础最小物伤, long 基础最大魔伤, long 基础最小魔伤, long 基础防御, int 极境等级, int 难度档位索引, float 自定义强度阶梯 = 0f)
    {
        // Public extreme formula that always uses difficulty-6 corrections and 恐怖小鹿's direct
        // multipliers and sequence factor. The ladder is the caller's value when positive, else
        // 恐怖小鹿's, and flat increments replace the difficulty-squared ones.
        float 数值修正, 机制伤害修正, 机制频率修正, 压制修正;
        获取传奇难度修正系数(6, out 数值修正, out 机制伤害修正, out 机制频率修正, out 压制修正);

        // 统一使用地狱S(6)系数与恐怖小鹿强度阶梯
        float 数值强度阶梯 = 自定义强度阶梯 > 0f
            ? 自定义强度阶梯
            : 获取传奇强度阶梯(传奇BOSSUI.传奇BOSS类型.恐怖小鹿);
        float 极境序列强度倍率 = 获取极境序列强度倍率(传奇BOSSUI.传奇BOSS类型.恐怖小鹿);
        数值强度阶梯 *= 极境序列强度倍率;

        // E.g. with the default ladder 18.85×2.06 = 38.831, the life increment is
        // 720,000,000×38.831×1.72, about 48.09 billion.
        long 生命增幅 = (long)System.Math.Round(720000000.00 * 数值强度阶梯 * 数值修正);
        long 法力增幅 = (long)System.Math.Round(60000000.00 * 数值强度阶梯 * 数值修正);
        long 最大物伤增幅 = (long)System.Math.Round(216000.00 * 数值强度阶梯 * 数值修正);
        long 最小物伤增幅 = (long)System.Math.Round(180000.00 * 数值强度阶梯 * 数值修正);
        long 最大魔伤增幅 = (long)System.Math.Round(216000.00 * 数值强度阶梯 * 数值修正);
        long 最小魔伤增幅 = (long)System.Math.Round(180000.00 * 数值强度阶梯 * 数值修正);

        long 有效最大生命 = 安全累加并限制最小值(Math.Max(1L, 基础有效最大生命), 生命增幅);
        long 最大法力 = 安全累加并限制最小值(Math.Max(1L, 基础最大法力), 法力增幅);
        long 最大物伤 = 安全累加并限制最小值(Math.Max(1L, 基础最大物伤), 最大物伤增幅);
        long 最小物伤 = 安全累加并限制最小值(Math.Max(1L, 基础最小物伤), 最小物伤增幅);
        long 最大魔伤 = 安全累加并限制最小值(Math.Max(1L, 基础最大魔伤), 最大魔伤增幅);
        long 最小魔伤 = 安全累加并限制最小值(Math.Max(1L, 基础最小魔伤), 最小魔伤增幅);
        long 防御 = Math.Max(1L, 基础防御);

        double 直接生命倍率 = 应用难度修正后的倍率(获取传奇直接生命倍率(传奇BOSSUI.传奇BOSS类型.恐怖小鹿), 数值修正);
        double 直接伤害倍率 = 应用难度修正后的倍率(获取传奇直接伤害倍率(传奇BOSSUI.传奇BOSS类型.恐怖小鹿), 数值修正);
        double 直接防御倍率 = 应用难度修正后的倍率(获取传奇直接防御倍率(传奇BOSSUI.传奇BOSS类型.恐怖小鹿), 数值修正);

        if (直接生命倍率 != 1.00)
            有效最大生命 = 安全倍率并限制最小值(有效最大生命, 直接生命倍率);
        有效最大生命 = 安全倍率并限制最小值(有效最大生命, 传奇BOSS全局生命系数);
        if (直接伤害倍率 != 1.00)
        {
            最大物伤 = 安全倍率并限制最小值(最大物伤, 直接伤害倍率);
            最小物伤 = 安全倍率并限制最小值(最小物伤, 直接伤害倍率);
            最大魔伤 = 安全倍率并限制最小值(最大魔伤, 直接伤害倍率);
            最小魔伤 = 安全倍率并限制最小值(最小魔伤, 直接伤害倍率);
        }
        if (直接防御倍率 != 1.00)
            防御 = 安全倍率并限制最小值(防御, 直接防御倍率);

        float 极境难度倍率 = 计算极境难度倍率(极境等级);
        float 极境生命倍率 = 计算极境生命倍率(极境等级);

        float 总伤害倍率 = 极境难度倍率 * 极境序列强度倍率;
        float 总生命倍率 = 极境生命倍率 * 极境序列强度倍率 * 极境生命再削弱系数;

        有效最大生命 = 安全倍率并限制最小值(有效最大生命, 总生命倍率);
        最大物伤 = 安全倍率并限制最小值(最大物伤, 总伤害倍率);
        最小物伤 = 安全倍率并限制最小值(最小物伤, 总伤害倍率);
        最大魔伤 = 安全倍率并限制最小值(最大魔伤, 总伤害倍率);
        最小魔伤 = 安全倍率并限制最小值(最小魔伤, 总伤害倍率);
        防御 = 安全倍率并限制最小值(防御, 总伤害倍率);

        // 按难度档位再乘倍率（法力不参与）
        double[] 难度倍率表 = { 1.00, 2.00, 3.00, 5.00, 14.40 };
        double 逐难度倍率 = 难度倍率表[UnityEngine.Mathf.Clamp(难度档位索引, 0, 难度倍率表.Length - 1)];
        有效最大生命 = 安全倍率并限制最小值(有效最大生命, 逐难度倍率);
        最大物伤 = 安全倍率并限制最小值(最大物伤, 逐难度倍率);
        最小物伤 = 安全倍率并限制最小值(最小物伤, 逐难度倍率);
        最大魔伤 = 安全倍率并限制最小值(最大魔伤, 逐难度倍率);
        最小魔伤 = 安全倍率并限制最小值(最小魔伤, 逐难度倍率);
        防御 = 安全倍率并限制最小值(防御, 逐难度倍率);

        return new 传奇BOSSUI.传奇数值模板
        {
            有效最大生命 = Math.Max(1L, 有效最大生命),
            最大法力 = Math.Max(1L, 最大法力),
            最大物伤 = Math.Max(1L, 最大物伤),
            最小物伤 = Math.Max(1L, 最小物伤),
            最大魔伤 = Math.Max(1L, 最大魔伤),
            最小魔伤 = Math.Max(1L, 最小魔伤),
            防御 = Math.Max(1L, 防御)
        };
    }

    // 公式：1 + (倍率 - 1) * 系数
    private static double 应用难度修正后的倍率(double 基础倍率, float 数值修正)
    {
        // A non-finite base gives 1, a negative base or correction counts as 0, and the result is
        // floored at 0.05; e.g. base 0.108 with correction 0.30 gives 1−0.892×0.30 = 0.7324, and
        // with 1.72 gives 0.05.
        if (double.IsNaN(基础倍率) || double.IsInfinity(基础倍率))
            return 1.00;
        double 安全倍率 = Math.Max(0.00, 基础倍率);
        double 安全系数 = float.IsNaN(数值修正) || float.IsInfinity(数值修正) ? 1.00 : Math.Max(0.00, (double)数值修正);
        double 结果 = 1.00 + (安全倍率 - 1.00) * 安全系数;
        if (结果 < 0.05) 结果 = 0.05;
        return 结果;
    }

    private static int 安全倍率并限制最小值(int 当前值, double 倍率)
    {
        // The value is floored at 1 and the multiplier at 0 before rounding; the result is clamped
        // to between 1 and int.MaxValue−1024.
        const long 安全上限 = int.MaxValue - 1024L;
        long 结果 = (long)System.Math.Round(System.Math.Max(1.00, (double)当前值) * System.Math.Max(0.00, 倍率));
        if (结果 > 安全上限) 结果 = 安全上限;
        if (结果 < 1L) 结果 = 1L;
        return (int)结果;
    }

    private static long 安全累加并限制最小值(long 当前值, long 增量)
    {
        // Adds without overflow: a positive increment that would pass long.MaxValue−1024 stops
        // there, and a negative one that would go below 1 gives 1; a base of 0 counts as 1.
        long 基值 = Math.Max(1L, 当前值);
        long 结果;
        if (增量 > 0L && 基值 > long.MaxValue - 1024L - 增量)
            结果 = long.MaxValue - 1024L;
        else if (增量 < 0L && 基值 < 1L - 增量)
            结果 = 1L;
        else
            结果 = 基值 + 增量;
        if (结果 > long.MaxValue - 1024L)
            结果 = long.MaxValue - 1024L;
        if (结果 < 1L)
            结果 = 1L;
        return 结果;
    }

    private static long 安全倍率并限制最小值(long 当前值, double 倍率)
    {
        // A NaN or infinite multiplier counts as 1 and a negative one as 0; results at or above
        // long.MaxValue become long.MaxValue−1024, and results below 1 become 1. Doubles hold
        // integers exactly only up to 2^53, so larger products are rounded.
        double 安全倍率 = double.IsNaN(倍率) || double.IsInfinity(倍率) ? 1.00 : Math.Max(0.00, 倍率);
        double 原始 = Math.Round(Math.Max(1.00, (double)当前值) * 安全倍率);
        if (double.IsNaN(原始) || 原始 < 1d)
            return 1L;
        if (double.IsInfinity(原始) || 原始 >= long.MaxValue)
            return long.MaxValue - 1024L;
        long 结果 = (long)原始;
        if (结果 < 1L)
            结果 = 1L;
        return 结果;
    }

    // ================= BOSS选择 =================

    private void 设置难度并刷新(Transform 按钮, int 难度, int 消耗钥匙)
    {
        // Leaves extreme mode; the caller passes the cost rather than it coming from 获取难度钥匙消耗, and
        // the six callers pass the same values that method returns.
        重置所有按钮();
        设置按钮高亮(按钮, true);
        选择的难度 = 难度;
        钥匙数量 = 消耗钥匙;
        是极境模式 = false;
        刷新BOSS项目钥匙文本();
        刷新奖励文本();
        刷新极境面板显示();
        if (_已初始化)
            持久化最近选择状态(true);
        else
            缓存运行时选择状态();
    }

    /// <summary>
    /// Each button gets a fresh event that selects tier i+1; the local 档位 gives every lambda its
    /// own tier, because the for-loop variable i is shared by all iterations.
    /// </summary>
    private void 初始化极境按钮()
    {
        for (int i = 0; i < 极境档位按钮.Length; i++)
        {
            if (极境档位按钮[i] == null) continue;
            Button btn = 极境档位按钮[i].GetComponent<Button>();
            if (btn == null) continue;
            int 档位 = i + 1; // 档位1~10
            btn.onClick = new Button.ButtonClickedEvent();
            btn.onClick.AddListener(() => 选择极境挑战(档位));
        }
        刷新极境按钮状态();
    }

    /// <summary>
    /// Tier buttons are hidden until extreme mode is unlocked. A button is clickable when the
    /// current boss is unlocked and its tier is at most the highest selectable tier, and it is
    /// highlighted only for the active extreme tier. A tooltip component is added once per button,
    /// with its tier set at that time.
    /// </summary>
    private void 刷新极境按钮状态()
    {
        int 可选上限 = 获取极境最高可选档位();
        bool 已解锁极境 = 极境模式已解锁();
        bool BOSS可选 = 当前BOSS已解锁();
        UnityEngine.Debug.Log($"[刷新极境按钮] 最高可选={可选上限}, 已解锁极境={已解锁极境}, 当前BOSS解锁={BOSS可选}, gameObject激活={gameObject.activeInHierarchy}");
        确保极境解锁材质();
        for (int i = 0; i < 极境档位按钮.Length; i++)
        {
            if (极境档位按钮[i] == null) continue;
            极境档位按钮[i].gameObject.SetActive(已解锁极境);

            if (!已解锁极境)
                continue;

            int 档位 = i + 1;
            bool 可点击 = BOSS可选 && 档位 <= 可选上限;
            bool 选中 = BOSS可选 && 是极境模式 && 极境当前档位 == 档位;
            设置按钮高亮(极境档位按钮[i], 选中);
            Button btn = 极境档位按钮[i].GetComponent<Button>();
            if (btn != null)
                btn.interactable = 可点击;
            应用极境按钮材质(极境档位按钮[i], 可点击);
            极境按钮提示 提示 = 极境档位按钮[i].GetComponent<极境按钮提示>();
            if (提示 == null)
            {
                提示 = 极境档位按钮[i].gameObject.AddComponent<极境按钮提示>();
                提示.档位 = 档位;
            }
            提示.刷新按钮状态(可点击);
        }
    }

    private void 刷新极境面板显示()
    {
        刷新极境按钮状态();
        刷新BOSS项目钥匙文本();
        刷新所有项目选中描边();
    }

    /// <summary>
    /// Creates the shader material once and afterwards only updates its parameters; if the shader
    /// is not found, no material exists and the effect overlays stay hidden.
    /// </summary>
    private void 确保极境解锁材质()
    {
        if (_极境解锁材质 != null)
        {
            更新极境解锁材质参数();
            return;
        }

        Shader shader = Shader.Find(极境按钮Shader名);
        if (shader == null)
            return;

        _极境解锁材质 = new Material(shader);
        更新极境解锁材质参数();
    }

    private void 更新极境解锁材质参数()
    {
        if (_极境解锁材质 == null)
            return;

        Color 描边色 = 极境解锁描边颜色;
        描边色.a = Mathf.Min(描边色.a, 0.72f);
        Color 稀漾色 = 极境解锁发光颜色;
        稀漾色.a = Mathf.Min(稀漾色.a, 0.18f);
        Color 渐A = 极境解锁渐变A;
        Color 渐B = 极境解锁渐变B;
        Color 渐C = 极境解锁渐变C;
        渐A.a = Mathf.Min(渐A.a, 0.22f);
        渐B.a = Mathf.Min(渐B.a, 0.16f);
        渐C.a = Mathf.Min(渐C.a, 0.12f);

        _极境解锁材质.SetColor("_OutlineColor", 描边色);
        _极境解锁材质.SetFloat("_OutlineWidth", Mathf.Min(极境解锁描边宽度, 1.2f));
        _极境解锁材质.SetColor("_GlowColor", 稀漾色);
        _极境解锁材质.SetFloat("_GlowIntensity", Mathf.Min(极境解锁发光强度, 0.32f));
        _极境解锁材质.SetColor("_GradientA", 渐A);
        _极境解锁材质.SetColor("_GradientB", 渐B);
        _极境解锁材质.SetColor("_GradientC", 渐C);
        _极境解锁材质.SetFloat("_FlowSpeed", Mathf.Min(极境解锁流动速度, 0.5f));
        _极境解锁材质.SetFloat("_ScanlineIntensity", Mathf.Min(极境解锁扫描线强度, 0.020f));
        _极境解锁材质.SetFloat("_SparkleIntensity", Mathf.Min(极境解锁火花强度, 0.05f));
        _极境解锁材质.SetFloat("_ChromaticAberration", Mathf.Min(极境解锁色散强度, 0.25f));
        _极境解锁材质.SetFloat("_OverlayAlpha", Mathf.Min(极境解锁覆盖强度, 0.08f));
    }

    /// <summary>
    /// The overlay shows only when the button is clickable and the material exists; its alpha is
    /// 0.16 when lit and 0 otherwise.
    /// </summary>
    private void 应用极境按钮材质(Transform 按钮, bool 发光)
    {
        if (按钮 == null)
            return;

        Image 特效图像 = 获取或创建极境按钮特效(按钮);
        if (特效图像 == null)
            return;

        特效图像.gameObject.SetActive(发光 && _极境解锁材质 != null);
        if (特效图像.material != _极境解锁材质)
            特效图像.material = _极境解锁材质;
        特效图像.color = new Color(1f, 1f, 1f, 发光 ? 0.16f : 0f);
    }

    /// <summary>
    /// Reuses a cached or existing "ExtremeFX" child, or creates one. It is placed first so it
    /// draws behind its siblings, inset 4 units, excluded from raycasts, and given the main image's
    /// sprite settings; the button's texts are moved last so they draw on top.
    /// </summary>
    private Image 获取或创建极境按钮特效(Transform 按钮)
    {
        if (按钮 == null)
            return null;

        Image 已保存特效;
        if (_极境按钮特效.TryGetValue(按钮, out 已保存特效) && 已保存特效 != null)
            return 已保存特效;

        Transform 特效节点 = 按钮.Find("ExtremeFX");
        if (特效节点 == null)
        {
            GameObject 新节点 = new GameObject("ExtremeFX", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            特效节点 = 新节点.transform;
            特效节点.SetParent(按钮, false);
        }
        特效节点.SetAsFirstSibling();

        RectTransform 特效矩形 = 特效节点 as RectTransform;
        if (特效矩形 != null)
        {
            特效矩形.anchorMin = Vector2.zero;
            特效矩形.anchorMax = Vector2.one;
            特效矩形.offsetMin = new Vector2(4f, 4f);
            特效矩形.offsetMax = new Vector2(-4f, -4f);
        }

        Image 特效图像 = 特效节点.GetComponent<Image>();
        if (特效图像 != null)
        {
            特效图像.raycastTarget = false;
            特效图像.color = new Color(1f, 1f, 1f, 0.16f);

            Image 主图 = 查找极境按钮主图像(按钮, 特效节点);
            if (主图 != null)
            {
                特效图像.sprite = 主图.sprite;
                特效图像.type = 主图.type;
                特效图像.preserveAspect = 主图.preserveAspect;
                特效图像.pixelsPerUnitMultiplier = 主图.pixelsPerUnitMultiplier;
            }
        }

        TextMeshProUGUI[] 文字列表 = 按钮.GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < 文字列表.Length; i++)
        {
            if (文字列表[i] != null)
                文字列表[i].transform.SetAsLastSibling();
        }

        _极境按钮特效[按钮] = 特效图像;
        return 特效图像;
    }

    /// <summary>
    /// Tries the button's own Image first, then the first Image among its children other than the
    /// overlay; GetComponentsInChildren also includes the button itself.
    /// </summary>
    private Image 查找极境按钮主图像(Transform 按钮, Transform 排除)
    {
        if (按钮 == null)
            return null;

        Image 自身 = 按钮.GetComponent<Image>();
        if (自身 != null && 自身.transform != 排除)
            return 自身;

        Image[] 子图像 = 按钮.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < 子图像.Length; i++)
        {
            if (子图像[i] != null && 子图像[i].transform != 排除)
                return 子图像[i];
        }

        return null;
    }

    private void 刷新极境信息文本()
    {
        // 当前极境配置直接体现在奖励描述里；挑战按钮不再叠加额外文本。
    }

    /// <summary>
    /// 计算极境难度倍率（以极境基础等级起算，每档递增）
    /// </summary>
    private static float 计算极境难度倍率(int 等级)
    {
        // The base multiplier is 1 at index 0 and 2×index otherwise, and 70% of its excess over 1
        // is kept; e.g. index 1 gives 1.7 and index 3 gives 1+(6−1)×0.7 = 4.5.
        int 档位索引 = Mathf.Max(0, 等级 - 极境基础等级) / 极境等级间隔;
        float 基础伤害倍率;
        if (档位索引 == 0)
            基础伤害倍率 = 1.00f;
        else if (档位索引 == 1)
            基础伤害倍率 = 2.00f;
        else
            基础伤害倍率 = 2.00f + (档位索引 - 1) * 2.00f;
        return 1f + (基础伤害倍率 - 1f) * 0.70f;
    }

    private static float 计算极境生命倍率(int 等级)
    {
        // Keeps 30% of the damage multiplier's excess, e.g. 4.5 becomes 2.05; index 0 stays 1.
        float 数值倍率 = 计算极境难度倍率(等级);
        if (数值倍率 <= 1f)
            return 1f;
        return 1f + (数值倍率 - 1f) * 0.3f;
    }

    private int 获取极境最高可选档位()
    {
        return 获取极境最高可选档位(当前选择BOSS);
    }

    public int 获取极境最高可选档位_公开()
    {
        return 获取极境最高可选档位();
    }

    // ================= 自动挑战驱动API =================

    public static void 记录极境通关(int 通关档位)
    {
        // This overload credits the clear to the window's current boss, or to 大肌霸龙 when no window
        // exists.
        var 兼容BOSS = (传奇BOSSUI.传奇BOSS类型)
            (Instance != null ? (int)Instance.当前选择BOSS : (int)传奇BOSS类型.大肌霸龙);
        记录极境通关(通关档位, 兼容BOSS, "记录极境通关-默认来源");
    }

    /// <summary>
    /// Raises the per-boss best clear, with the tier clamped to 1..10, only when it exceeds the
    /// stored one. It then writes the tier memos, saves the game while ignoring exceptions, and
    /// refreshes the open window; an equal or lower clear changes nothing.
    /// </summary>
    public static void 记录极境通关(int 通关档位, 传奇BOSSUI.传奇BOSS类型 boss类型, string 来源)
    {
        存档类 当前存档 = 获取当前传奇Boss存档();
        兼容迁移极境旧进度(当前存档);
        if (当前存档 == null)
            return;

        int 档位值 = Mathf.Clamp(通关档位, 1, 10);
        int 原档位 = 获取极境最高通关档位(当前存档, boss类型);
        if (档位值 > 原档位)
        {
            设置极境最高通关档位(当前存档, boss类型, 档位值);
            持久化极境档位到存档();
            try { 层级.Instance?.存档?.保存游戏(); } catch { }

            if (Instance != null)
            {
                if (Instance.当前选择BOSS == boss类型)
                    Instance.同步当前选择Boss的极境配置();
                Instance.缓存运行时选择状态();
                Instance.刷新极境按钮状态();
                Instance.刷新BOSS项目钥匙文本();
                Instance.刷新奖励文本();
            }
        }
    }

    /// <summary>
    /// Rejects tiers outside 1..highest selectable and redraws the buttons. On success it switches
    /// to extreme mode at difficulty 6, stores the tier in memory, and derives level and cost from
    /// it.
    /// </summary>
    public void 选择极境挑战(int 档位)
    {
        if (声音.Instance != null)
            声音.Instance.播放UI按钮();
        if (!极境模式已解锁())
            return;
        if (!当前BOSS已解锁())
        {
            UnityEngine.Debug.LogWarning($"[极境] 当前选择的BOSS {当前选择BOSS} 尚未解锁，无法进行极境挑战");
            return;
        }
        int 可选上限 = 获取极境最高可选档位(当前选择BOSS);
        if (档位 < 1 || 档位 > 可选上限)
        {
            UnityEngine.Debug.LogWarning($"[极境] 档位{档位}超出{当前选择BOSS}最高可选{可选上限}，拒绝");
            刷新极境按钮状态();
            return;
        }
        重置所有按钮();
        是极境模式 = true;
        选择的难度 = 6;
        写入极境档位存档(当前选择BOSS, 档位);
        同步当前选择Boss的极境配置();
        刷新BOSS项目钥匙文本();
        刷新奖励文本();
        刷新极境按钮状态();
        if (_已初始化)
            持久化最近选择状态(true);
        else
            缓存运行时选择状态();
    }

    // 保留旧接口（极境按钮1），路由到新接口
    public void 选择极境挑战()
    {
        选择极境挑战(1);
    }

    public void 选择难度简单()
    {
        // Difficulty setters pass their cost: 1, 2, 10, 20, 60 and 120 keys for difficulties 1 to
        // 6.
        设置难度并刷新(简单按钮, 1, 1);
    }

    public void 选择难度普通()
    {
        设置难度并刷新(普通按钮, 2, 2);
    }

    public void 选择难度困难()
    {
        设置难度并刷新(困难按钮, 3, 10);
    }

    public void 选择难度噩梦()
    {
        设置难度并刷新(噩梦按钮, 4, 20);
    }

    public void 选择难度地狱()
    {
        设置难度并刷新(地狱按钮, 5, 60);
    }

    public void 选择难度地狱S()
    {
        设置难度并刷新(地狱S按钮, 6, 120);
    }

    public void 重置所有按钮()
    {
        设置按钮高亮(简单按钮, false);
        设置按钮高亮(普通按钮, false);
        设置按钮高亮(困难按钮, false);
        设置按钮高亮(噩梦按钮, false);
        设置按钮高亮(地狱按钮, false);
        设置按钮高亮(地狱S按钮, false);
    }

    private void 设置按钮高亮(Transform 按钮, bool 显示)
    {
        // The highlight is the button's second child (index 1); buttons with fewer than two
        // children are left alone.
        if (按钮 == null || 按钮.childCount <= 1)
            return;
        Transform 高亮 = 按钮.GetChild(1);
        if (高亮 != null)
            高亮.gameObject.SetActive(显示);
    }

    private GameObject 获取BOSS预制体(传奇BOSSUI.传奇BOSS类型 类型)
    {
        // Any value not listed returns the first boss's prefab.
        switch (类型)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 悲伤小丑;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 毒蛛王;
            case 传奇BOSSUI.传奇BOSS类型.医生: return 医生;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 深红女爵;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 虚空之主;
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 巫女;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 恐怖小鹿;
            default: return 大肌霸龙;
        }
    }

    private static T 获取BOSS组件<T>(GameObject boss预制体) where T : Component
    {
        // Looks on the object itself first, then on its children, inactive ones included.
        if (boss预制体 == null)
            return null;

        T component = boss预制体.GetComponent<T>();
        if (component != null)
            return component;

        return boss预制体.GetComponentInChildren<T>(true);
    }

    private bool BOSS预制体可挑战(GameObject boss预制体)
    {
        // Accepts a prefab holding either a Monster or a 传奇BOSS基类 on itself or a child; otherwise
        // it logs a warning and refuses.
        if (boss预制体 == null)
        {
            UnityEngine.Debug.LogWarning($"[传奇BOSSUI] 当前选择BOSS {当前选择BOSS} 未绑定预制体");
            return false;
        }

        Monster bossMonster = 获取BOSS组件<Monster>(boss预制体);
        传奇BOSS基类 传奇基类 = 获取BOSS组件<传奇BOSS基类>(boss预制体);
        if (bossMonster == null && 传奇基类 == null)
        {
            UnityEngine.Debug.LogWarning("[传奇BOSSUI] BOSS预制体 " + boss预制体.name + " 缺少 Monster/传奇BOSS基类 组件，已阻止挑战");
            return false;
        }

        return true;
    }

    private bool 当前BOSS已解锁()
    {
        // Same rule as BOSS已解锁, applied to the current selection.
        switch (当前选择BOSS)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑: return 悲伤小丑已解锁();
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王: return 毒蛛王已解锁();
            case 传奇BOSSUI.传奇BOSS类型.医生: return 医生已解锁();
            case 传奇BOSSUI.传奇BOSS类型.深红女爵: return 深红女爵已解锁();
            case 传奇BOSSUI.传奇BOSS类型.虚空之主: return 虚空之主已解锁();
            case 传奇BOSSUI.传奇BOSS类型.巫女: return 巫女已解锁();
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿: return 恐怖小鹿已解锁();
            default: return true;
        }
    }

    private static string 获取BOSS标识(GameObject boss预制体)
    {
        // Tag passed to 查询掉落等级范围, found by component on the prefab or its children; no match gives
        // the dragon tag. The prefab must not be null.
        if (boss预制体.GetComponent<传奇BOSS_小丑>() != null || boss预制体.GetComponentInChildren<传奇BOSS_小丑>(true) != null)
            return "小丑";
        if (boss预制体.GetComponent<传奇BOSS_毒蛛王>() != null || boss预制体.GetComponentInChildren<传奇BOSS_毒蛛王>(true) != null)
            return "毒蛛王";
        if (boss预制体.GetComponent<传奇BOSS_医生>() != null || boss预制体.GetComponentInChildren<传奇BOSS_医生>(true) != null)
            return "医生";
        if (boss预制体.GetComponent<传奇BOSS_深红女爵>() != null || boss预制体.GetComponentInChildren<传奇BOSS_深红女爵>(true) != null)
            return "深红女爵";
        if (boss预制体.GetComponent<传奇BOSS_虚空之主>() != null || boss预制体.GetComponentInChildren<传奇BOSS_虚空之主>(true) != null)
            return "虚空之主";
        if (boss预制体.GetComponent<传奇BOSS_巫女>() != null || boss预制体.GetComponentInChildren<传奇BOSS_巫女>(true) != null)
            return "巫女";
        if (boss预制体.GetComponent<传奇BOSS_恐怖小鹿>() != null || boss预制体.GetComponentInChildren<传奇BOSS_恐怖小鹿>(true) != null)
            return "恐怖小鹿";
        return "龙";
    }

    private static string 获取龙王套装名()
    {
        // A literal set name is used when no real translation exists.
        string 套装名 = LocalizationManager.GetTranslation("套装_龙王套装", true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(套装名) || 套装名 == "套装_龙王套装")
            套装名 = "龙王套装";
        return 套装名;
    }

    public void 测试(Monster boss)
    {
        // Sets life to a flat 1,000,000 and each damage value to 30×difficulty, and adds
        // 5,000,000×difficulty to mana.
        boss.true_hp = 1000000;
        boss.true_maxHP = boss.true_hp;
        boss.true_mp = boss.true_mp + 5000000 * 选择的难度;
        boss.true_maxMP = boss.true_mp;
        boss.true_最大物理伤害 = 30 * 选择的难度;
        boss.true_最小物理伤害 = 30 * 选择的难度;
        boss.true_最大魔法伤害 = 30 * 选择的难度;
        boss.true_最小魔法伤害 = 30 * 选择的难度;

    }

    /// <summary>
    /// Result type of the two template calculators, both of which floor every field at 1.
    /// </summary>
    public struct 传奇数值模板
    {
        public long 有效最大生命;
        public long 最大法力;
        public long 最大物伤;
        public long 最小物伤;
        public long 最大魔伤;
        public long 最小魔伤;
        public long 防御;
    }
}
