/*
 * Runs the outer-domain map panel: entry buttons, unlock checks, the Ancient God tomb boss picker,
 * and the per-dungeon rules that combat code asks for while a run is active. Clicking an entry
 * checks the unlock condition (adventure level and four qualified mercenaries, or DLC ownership),
 * sets the static 当前副本/当前法则 pair and opens a level-info panel or enters the scene directly. Spawn
 * lists, boss tables, level curves, drop ranges and rule multipliers are static helpers that read
 * 当前副本, the active 战斗画面 scene and floor, or the static difficulty records. Those records, the
 * per-boss tomb unlock array and the selected boss index are static, so they outlive any one
 * instance until 重置外域静态进度 clears them. The instance owns the runtime button materials and the
 * boss-card UI, reached from static code through 获取实例.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Steamworks;
using I2.Loc;

public class 外域管理 : MonoBehaviour
{
    [Header("入口")]
    public Button 外域按钮;
    public GameObject 外域提示框;
    public TextMeshProUGUI 外域提示文本;
    public Button 返回地球按钮;
    public Button 创世塔按钮;
    public Button 法则神殿按钮;
    public Button 古神墓地按钮;
    public Button 伊甸园按钮;
    public Button 镜世界按钮;
    [Header("东方神话DLC")]
    public Button 南天门按钮;
    public Button 花果山按钮;

    public 地图 地图UI;
    public 关卡信息 创世塔关卡信息;
    public 关卡信息 法则神殿关卡信息;
    public 关卡信息 伊甸园关卡信息;
    public 关卡信息 镜世界关卡信息;
    public 关卡信息 南天门关卡信息;
    public 关卡信息 花果山关卡信息;

    [Header("刷怪")]
    public List<GameObject> 创世塔怪物 = new List<GameObject>();
    public List<GameObject> 法则神殿怪物 = new List<GameObject>();
    public GameObject 李靖BOSS预制体;
    public GameObject 龙王BOSS预制体;
    [Tooltip("南天门专属武器（统一进副本标准掉落池：套装管理.获取副本套装掉落→掉率管理）")]
    public GameObject 玲珑塔预制体;
    [Tooltip("花果山专属武器（统一进副本标准掉落池）")]
    public GameObject 如意金箍棒预制体;
    [Header("东方神话DLC刷怪")]
    public List<GameObject> 南天门怪物 = new List<GameObject>();
    public List<GameObject> 花果山怪物 = new List<GameObject>();
    [Header("东方神话DLC稀有武器（两副本通用掉落）")]
    public GameObject 三尖两刃刀预制体;
    public GameObject 九环锡杖预制体;
    public GameObject 拂尘预制体;

    public Button 彩虹桥按钮;
    public Button 阿斯加德按钮;
    public 关卡信息 彩虹桥关卡信息;
    public 关卡信息 阿斯加德关卡信息;
    public GameObject 芬里尔BOSS预制体;
    public GameObject 耶梦加得BOSS预制体;

    [Header("诸神黄昏DLC")]
    public List<GameObject> 彩虹桥怪物 = new List<GameObject>();
    public List<GameObject> 阿斯加德怪物 = new List<GameObject>();
    public GameObject 心灵权杖预制体;
    public GameObject 雷神之锤预制体;
    [Header("诸神黄昏DLC稀有武器（两副本通用掉落）")]
    public GameObject 胜利之剑预制体;
    public GameObject 永恒之枪预制体;
    public GameObject 镜之盾预制体;
    public GameObject 海姆达尔的号角预制体;

    [Header("法则神殿UI")]
    public TextMeshProUGUI 法则描述文本;

    /// <summary>
    /// Adventure level needed for every outer-domain entry that goes through 满足外域开启条件; it is also
    /// the drop-level cap for Eastern Myth difficulties 1 to 4.
    /// </summary>
    public const int 外域开启冒险等级 = 3500;
    public const int 伊甸园开启冒险等级 = 1000;
    private const uint 诸神黄昏DLC_AppID = 12345;
    private const uint 东方神话DLC_AppID = 0;
    /// <summary>
    /// Fallback floor count that 获取DLC掉落满级层数 returns when a DLC difficulty has a non-positive
    /// per-floor growth.
    /// </summary>
    public const int DLC满级层数 = 8000;
    /// <summary>
    /// Eastern Myth drops use 70% of the DLC monster level, so a level-1000 monster drops level-700
    /// gear before the ±10 spread.
    /// </summary>
    private const float 东方神话掉落敌人比例 = 0.7f;
    /// <summary>
    /// Floors over which Eastern Myth difficulty 5 interpolates its drop level up to 外域满级; 79 is
    /// the same for difficulty 6.
    /// </summary>
    private const int 东方神话地狱掉落满级层 = 2400;
    private const int 东方神话地狱S掉落满级层 = 1400;
    /// <summary>
    /// Fixed monster and drop level of each tomb difficulty, indexed by difficulty minus one; its
    /// length (5) bounds every tomb difficulty clamp in this class.
    /// </summary>
    private static readonly int[] 古神极境等级 = { 3500, 3875, 4250, 4625, 5000 };
    /// <summary>
    /// Top level of the outer-domain curves; every curve below clamps or interpolates toward it.
    /// </summary>
    public static readonly int 外域满级 = 5000;
    /// <summary>
    /// Paired by index with 外域满级层数: difficulty N starts at 外域基础等级[N-1] on floor 1 and reaches 外域满级
    /// at floor 外域满级层数[N-1].
    /// </summary>
    private static readonly int[] 外域基础等级 = { 2000, 2200, 2400, 2600, 2800, 3000 };
    private static readonly int[] 外域满级层数 = { 8000, 7000, 6000, 5000, 4000, 3000 };
    /// <summary>
    /// DLC monster level is DLC难度1层等级[i] + (floor − 1) × DLC每层成长等级[i], with i = difficulty − 1, in
    /// 尝试计算DLC怪物等级.
    /// </summary>
    private static readonly int[] DLC难度1层等级 = { 100, 250, 1000, 2000, 3500, 5000 };
    private static readonly int[] DLC每层成长等级 = { 2, 2, 2, 3, 3, 3 };
    /// <summary>
    /// Localization keys for the tomb difficulty buttons, kept parallel to 古神极境等级 and 古神难度按钮.
    /// </summary>
    private static readonly string[] 古神难度名Key =
    {
        "古神难度_极境S", "古神难度_极境SS", "古神难度_极境SSS",
        "古神难度_极境SSS+", "古神难度_极境SSS++"
    };
    /// <summary>
    /// Last chosen difficulty per dungeon, stored 1-based. These are static, so they persist across
    /// scene reloads and instances until 重置外域静态进度.
    /// </summary>
    private static int 创世塔难度选择记录 = 1;
    private static int 法则神殿难度选择记录 = 1;
    private static int 古神墓地难度选择记录 = 1;
    private static int 镜世界难度选择记录 = 1;
    private static int 南天门难度选择记录 = 1;
    private static int 花果山难度选择记录 = 1;
    private static int 彩虹桥难度选择记录 = 1;
    private static int 阿斯加德难度选择记录 = 1;
    /// <summary>
    /// Highest unlocked tomb difficulty for each of the three bosses, 1-based, clamped to 1..5 by
    /// every setter.
    /// </summary>
    private static int[] 古神难度解锁值 = { 1, 1, 1 };
    /// <summary>
    /// Selected tomb boss; -1 means none. 获取古神墓地BOSS表 and 获取古神BOSS项 use it first and fall back to
    /// other bosses when it is invalid.
    /// </summary>
    private static int 当前古神Boss索引 = -1;
    /// <summary>
    /// Zero-based tomb difficulty index for this instance. 获取实例 resyncs it from 古神墓地难度选择记录 on every
    /// call.
    /// </summary>
    private int 当前古神难度索引;

    // 古神极境等级按钮特效
    private const string 古神难度按钮Shader名 = "UI/ExtremeGlowOutline";
    /// <summary>
    /// Runtime materials created by 确保古神难度材质 and owned by this instance; OnDestroy destroys them.
    /// </summary>
    private Material _古神难度解锁材质;
    private Material _古神难度选中材质;
    private Material _古神难度黑白材质;
    /// <summary>
    /// The colour and float fields below feed 更新古神难度材质参数, which caps each value with Mathf.Min
    /// before writing it to the shader.
    /// </summary>
    public Color 难度选中颜色 = new Color(1f, 0.74f, 0.22f, 1f);
    public Color 难度未选中颜色 = Color.white;
    public Color 难度锁定颜色 = new Color(0.4f, 0.4f, 0.4f, 1f);
    public Color 古神难度解锁描边颜色 = new Color(0.2f, 0.9f, 1f, 1f);
    public Color 古神难度解锁发光颜色 = new Color(0.2f, 0.9f, 1f, 0.18f);
    public float 古神难度解锁描边宽度 = 0.8f;
    public float 古神难度解锁发光强度 = 0.22f;
    public Color 古神难度解锁渐变A = new Color(0.1f, 0.6f, 1f, 1f);
    public Color 古神难度解锁渐变B = new Color(0.4f, 0.2f, 1f, 1f);
    public Color 古神难度解锁渐变C = new Color(0.1f, 0.8f, 0.6f, 1f);
    public float 古神难度解锁流动速度 = 0.15f;
    public float 古神难度解锁扫描线强度 = 0.02f;
    public float 古神难度解锁火花强度 = 0.05f;
    public float 古神难度解锁色散强度 = 0.25f;
    public float 古神难度解锁覆盖强度 = 0.08f;
    /// <summary>
    /// Set at the end of 绑定按钮; 地图激活时初始化外域 runs the Awake setup only while this is false.
    /// </summary>
    private bool 按钮已绑定;
    /// <summary>
    /// Caches the glow overlay Image per difficulty button, so each button gets its ExtremeFX child
    /// looked up or created once.
    /// </summary>
    private readonly Dictionary<Transform, Image> _古神难度按钮特效 = new Dictionary<Transform, Image>();

    [Header("古神墓地")]
    public GameObject 古神墓地BOSS界面;
    public Button[] 古神难度按钮 = new Button[5];
    public Button 古神墓地关闭按钮;
    public 古神BOSS项[] 古神BOSS = new 古神BOSS项[3];
    public Material 古神BOSS选中描边材质;
    public GameObject 传送门;
    /// <summary>
    /// Material each boss card background had before it was first outlined, restored when the card
    /// is deselected.
    /// </summary>
    private readonly Dictionary<Image, Material> _古神BOSS项默认材质 = new Dictionary<Image, Material>();

    public static 外域管理 Instance { get; private set; }

    /// <summary>
    /// Static and shared with combat code. The rule helpers below key off it, so every entry path
    /// must set it together with 当前法则.
    /// </summary>
    public static 外域副本 当前副本 { get; private set; } = 外域副本.无;

    public static 法则类型 当前法则 { get; private set; } = 法则类型.无;

    /// <summary>
    /// Instance is assigned before the setup calls because 选择古神难度 and others reach static state
    /// through it.
    /// </summary>
    void Awake()
    {
        Instance = this;
        自动补引用();
        绑定按钮();
        刷新静态文本();
        刷新古神BOSS项();
    }

    void Start()
    {
    }

    /// <summary>
    /// Re-registers Instance, because OnDestroy of another instance may have cleared it. Then it
    /// refreshes texts and cards, and asks the Steam DLC detector, if present, to refresh its
    /// state.
    /// </summary>
    void OnEnable()
    {
        Instance = this;
        隐藏提示();
        刷新静态文本();
        刷新古神BOSS项();
        增强SteamDLC检测器.Instance?.主动刷新DLC状态(东方神话DLC_AppID);
    }

    /// <summary>
    /// Clears the static dungeon and rule only when this instance is destroyed, so combat-side
    /// helpers stop applying outer-domain rules.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this) Instance = null;
        if (当前副本 != 外域副本.无)
        {
            当前副本 = 外域副本.无;
            当前法则 = 法则类型.无;
        }
        if (_古神难度解锁材质 != null) { UnityEngine.Object.Destroy(_古神难度解锁材质); _古神难度解锁材质 = null; }
        if (_古神难度选中材质 != null) { UnityEngine.Object.Destroy(_古神难度选中材质); _古神难度选中材质 = null; }
        if (_古神难度黑白材质 != null) { UnityEngine.Object.Destroy(_古神难度黑白材质); _古神难度黑白材质 = null; }
    }

    /// <summary>
    /// Returns the live manager. When Instance is null it searches Resources.FindObjectsOfTypeAll,
    /// which also returns inactive objects and prefab assets, and keeps the first one whose scene
    /// is valid, which skips assets.
    /// </summary>
    private static 外域管理 获取实例()
    {
        if (Instance == null)
        {
            外域管理[] objs = Resources.FindObjectsOfTypeAll<外域管理>();
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i] != null && objs[i].gameObject.scene.IsValid())
                {
                    Instance = objs[i];
                    break;
                }
            }
            Instance?.自动补引用();
        }
        if (Instance != null)
        {
            // Each lookup re-derives the instance difficulty index from the static record, clamped
            // to 0..4, so static callers see the last choice.
            Instance.当前古神难度索引 = Mathf.Clamp(古神墓地难度选择记录 - 1, 0, 古神极境等级.Length - 1);
        }
        return Instance;
    }

    public void 地图激活时隐藏外域()
    {
        隐藏外域界面();
    }

    /// <summary>
    /// Map activation path: when Awake has not bound the buttons yet (for example the object
    /// started inactive), it performs the same setup, then hides the panel.
    /// </summary>
    public void 地图激活时初始化外域()
    {
        if (!按钮已绑定)
        {
            Instance = this;
            自动补引用();
            绑定按钮();
            刷新静态文本();
            刷新古神BOSS项();
        }
        隐藏外域界面();
    }

    /// <summary>
    /// Brings the outer-domain panel to the front, closes sibling map panels, and hides the
    /// level-info panel and the tomb boss picker so the domain opens with nothing selected.
    /// </summary>
    public void Click_打开外域()
    {
        声音.Instance?.播放UI按钮();
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        打开地图子面板互斥("外域");
        刷新静态文本();
        if (地图UI != null && 地图UI.关卡信息 != null)
        {
            地图UI.关卡信息.SetActive(false);
            地图UI.关卡信息.transform.SetAsLastSibling();
        }
        if (古神墓地BOSS界面 != null)
        {
            古神墓地BOSS界面.SetActive(false);
        }
        隐藏提示();
    }

    public void Click_打开东方大陆()
    {
        声音.Instance?.播放UI按钮();
        打开地图子面板互斥("东方大陆");
    }

    public void Click_打开诸神黄昏()
    {
        声音.Instance?.播放UI按钮();
        打开地图子面板互斥("诸神黄昏");
    }

    /// <summary>
    /// Shows the named child of the map and hides the other known panels ("外域", "东方大陆", "诸神黄昏",
    /// "阿斯加德"). A name outside that list is still shown if found, but no other panel is hidden for
    /// it. Missing children are skipped silently.
    /// </summary>
    private void 打开地图子面板互斥(string 面板名)
    {
        自动补引用();
        if (地图UI == null || 地图UI.transform == null) return;
        string[] 子面板名 = { "外域", "东方大陆", "诸神黄昏", "阿斯加德" };
        for (int i = 0; i < 子面板名.Length; i++)
        {
            Transform t = 地图UI.transform.Find(子面板名[i]);
            if (t == null || 子面板名[i] == 面板名) continue;
            t.gameObject.SetActive(false);
        }
        Transform target = 地图UI.transform.Find(面板名);
        if (target == null) return;
        target.gameObject.SetActive(true);
        target.SetAsLastSibling();
        if (地图UI.关卡信息 != null)
        {
            地图UI.关卡信息.SetActive(false);
            地图UI.关卡信息.transform.SetAsLastSibling();
        }
        隐藏提示();
    }

    public void Click_返回地球()
    {
        声音.Instance?.播放UI按钮();
        隐藏外域界面();
    }

    /// <summary>
    /// Without the unlock condition it returns without any tip. Otherwise it sets the dungeon and
    /// clears the rule before opening the level info, because the rule helpers read these statics.
    /// </summary>
    public void Click_进入创世塔()
    {
        声音.Instance?.播放UI按钮();
        if (!满足外域开启条件())
        {
            return;
        }

        当前副本 = 外域副本.创世塔;
        当前法则 = 法则类型.无;
        打开普通关卡信息(创世塔关卡信息, 战斗画面.场景.创世塔);
    }

    public void Click_进入法则神殿()
    {
        声音.Instance?.播放UI按钮();
        if (!满足外域开启条件())
        {
            return;
        }

        当前副本 = 外域副本.法则神殿;
        // The rule is seeded with floor 1 (防御法则); 获取法则() later recomputes it from the live floor
        // during combat.
        当前法则 = 获取法则(1);
        更新法则描述文本();
        打开普通关卡信息(法则神殿关卡信息, 战斗画面.场景.规则神殿);
    }

    /// <summary>伊甸园解锁条件：冒险等级达到 1000（不需4人）</summary>
    public void Click_进入伊甸园()
    {
        声音.Instance?.播放UI按钮();
        if (!满足伊甸园开启条件())
        {
            显示副本提示("伊甸园解锁条件", 伊甸园按钮 != null ? 伊甸园按钮.transform as RectTransform : null);
            return;
        }

        当前副本 = 外域副本.伊甸园;
        当前法则 = 法则类型.无;
        打开普通关卡信息(伊甸园关卡信息, 战斗画面.场景.伊甸园);
    }

    public void Click_进入镜世界()
    {
        声音.Instance?.播放UI按钮();
        if (!满足外域开启条件())
        {
            return;
        }

        当前副本 = 外域副本.镜世界;
        当前法则 = 法则类型.无;
        打开普通关卡信息(镜世界关卡信息, 战斗画面.场景.镜世界);
    }

    /// <summary>
    /// DLC entries check ownership instead of adventure level and mercenaries; when locked they
    /// show a DLC tip below the clicked button.
    /// </summary>
    public void Click_进入南天门()
    {
        声音.Instance?.播放UI按钮();
        if (!东方神话DLC已激活())
        {
            显示东方神话DLC提示(南天门按钮 != null ? 南天门按钮.transform as RectTransform : null);
            return;
        }
        当前副本 = 外域副本.南天门;
        当前法则 = 法则类型.无;
        打开普通关卡信息(南天门关卡信息, 战斗画面.场景.南天门);
    }

    public void Click_进入花果山()
    {
        声音.Instance?.播放UI按钮();
        if (!东方神话DLC已激活())
        {
            显示东方神话DLC提示(花果山按钮 != null ? 花果山按钮.transform as RectTransform : null);
            return;
        }
        当前副本 = 外域副本.花果山;
        当前法则 = 法则类型.无;
        打开普通关卡信息(花果山关卡信息, 战斗画面.场景.花果山);
    }

    public void Click_进入彩虹桥()
    {
        声音.Instance?.播放UI按钮();
        if (!诸神黄昏DLC已激活())
        {
            显示诸神黄昏DLC提示(彩虹桥按钮 != null ? 彩虹桥按钮.transform as RectTransform : null);
            return;
        }
        当前副本 = 外域副本.彩虹桥;
        当前法则 = 法则类型.无;
        打开普通关卡信息(彩虹桥关卡信息, 战斗画面.场景.彩虹桥);
    }

    public void Click_进入阿斯加德()
    {
        声音.Instance?.播放UI按钮();
        if (!诸神黄昏DLC已激活())
        {
            显示诸神黄昏DLC提示(阿斯加德按钮 != null ? 阿斯加德按钮.transform as RectTransform : null);
            return;
        }
        当前副本 = 外域副本.阿斯加德;
        当前法则 = 法则类型.无;
        打开普通关卡信息(阿斯加德关卡信息, 战斗画面.场景.阿斯加德);
    }

    /// <summary>
    /// Uses the translated prompt, or a built-in Chinese message when the translation is empty or
    /// only echoes the key. It prefers the local tip box, positioned under the source button, and
    /// falls back to the global warning text of GamePlay.
    /// </summary>
    private void 显示诸神黄昏DLC提示(RectTransform 源按钮 = null)
    {
        string msg = LocalizationManager.GetTranslation("诸神黄昏_DLC提示", true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(msg) || msg == "诸神黄昏_DLC提示")
            msg = "需要激活诸神黄昏DLC";

        if (外域提示框 != null && 外域提示文本 != null)
        {
            外域提示文本.text = msg;
            外域提示框.transform.SetAsLastSibling();
            定位提示框到按钮下方(源按钮);
            外域提示框.SetActive(true);
            return;
        }

        if (GamePlay.Instance != null && GamePlay.Instance.警告文字 != null)
        {
            GamePlay.Instance.警告文字.SetActive(true);
            var txt = GamePlay.Instance.警告文字.GetComponent<TextMeshProUGUI>();
            if (txt != null) txt.text = msg;
        }
    }

    private void 显示东方神话DLC提示(RectTransform 源按钮 = null)
    {
        string msg = LocalizationManager.GetTranslation("东方神话_DLC提示", true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(msg) || msg == "东方神话_DLC提示")
            msg = "需要激活东方神话DLC";

        if (外域提示框 != null && 外域提示文本 != null)
        {
            外域提示文本.text = msg;
            外域提示框.transform.SetAsLastSibling();
            定位提示框到按钮下方(源按钮);
            外域提示框.SetActive(true);
            return;
        }

        if (GamePlay.Instance != null && GamePlay.Instance.警告文字 != null)
        {
            GamePlay.Instance.警告文字.SetActive(true);
            var txt = GamePlay.Instance.警告文字.GetComponent<TextMeshProUGUI>();
            if (txt != null) txt.text = msg;
        }
    }

    public static bool 满足伊甸园开启条件()
    {
        return GamePlay.Instance != null &&
               GamePlay.Instance.冒险等级 >= 伊甸园开启冒险等级;
    }

    /// <summary>
    /// Opens the boss picker instead of entering a scene. It ensures a valid boss index and
    /// reapplies the stored difficulty, which 选择古神难度 clamps to that boss's unlock, before the cards
    /// are redrawn.
    /// </summary>
    public void Click_打开古神墓地()
    {
        声音.Instance?.播放UI按钮();
        if (!满足外域开启条件())
        {
            return;
        }

        当前副本 = 外域副本.古神墓地;
        当前法则 = 法则类型.无;
        确保当前古神Boss索引有效();
        选择古神难度(古神墓地难度选择记录 - 1);
        刷新古神BOSS项();
        if (古神墓地BOSS界面 != null)
        {
            古神墓地BOSS界面.SetActive(true);
        }
        隐藏提示();
    }

    public void Click_关闭古神墓地()
    {
        声音.Instance?.播放UI按钮();
        if (古神墓地BOSS界面 != null)
        {
            古神墓地BOSS界面.SetActive(false);
        }
    }

    /// <summary>
    /// Clamps an out-of-range or locked index to the highest unlocked one: with 2 difficulties
    /// unlocked, index 4 becomes 1. It stores the 1-based record, then restyles every button.
    /// Locked buttons are greyscale, non-interactable and show "???"; unlocked ones are tinted
    /// selected or unselected and get the glow overlay.
    /// </summary>
    public void 选择古神难度(int 索引)
    {
        int 解锁等级 = 获取古神难度解锁();
        if (索引 < 0 || 索引 >= 古神极境等级.Length || 索引 >= 解锁等级)
        {
            索引 = Mathf.Clamp(解锁等级 - 1, 0, 古神极境等级.Length - 1);
        }

        当前古神难度索引 = 索引;
        古神墓地难度选择记录 = 当前古神难度索引 + 1;
        确保古神难度材质();

        for (int i = 0; i < 古神难度按钮.Length; i++)
        {
            Button btn = 古神难度按钮[i];
            if (btn == null) continue;
            bool unlocked = i < 解锁等级;
            bool selected = i == 当前古神难度索引;
            btn.interactable = unlocked;
            TextMeshProUGUI label = btn.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null && i < 古神难度名Key.Length)
            {
                label.text = unlocked ? 取翻译(古神难度名Key[i]) : "???";
            }
            Image btnImg = btn.GetComponent<Image>();
            if (!unlocked)
            {
                if (btnImg != null)
                {
                    // A locked button's tint is reset to white so the greyscale material alone
                    // sets its look.
                    btnImg.color = Color.white;
                    btnImg.material = _古神难度黑白材质;
                }
                应用古神难度按钮材质(btn.transform, false, false);
            }
            else
            {
                if (btnImg != null)
                {
                    btnImg.color = selected ? 难度选中颜色 : 难度未选中颜色;
                    // Unlocked buttons use the default UI material; the glow effect lives on the
                    // separate ExtremeFX child.
                    btnImg.material = null;
                }
                应用古神难度按钮材质(btn.transform, true, selected);
            }
        }
    }

    /// <summary>
    /// Creates each material lazily. When Shader.Find fails, the field stays null and creation is
    /// retried on the next call; users of the material then receive null. The unlocked and selected
    /// materials share one shader and differ only by the parameters set next.
    /// </summary>
    private void 确保古神难度材质()
    {
        if (_古神难度解锁材质 == null)
        {
            Shader sd = Shader.Find(古神难度按钮Shader名);
            if (sd != null)
            {
                _古神难度解锁材质 = new Material(sd);
            }
        }
        if (_古神难度选中材质 == null)
        {
            Shader sd = Shader.Find(古神难度按钮Shader名);
            if (sd != null)
            {
                _古神难度选中材质 = new Material(sd);
            }
        }
        if (_古神难度黑白材质 == null)
        {
            Shader sd = Shader.Find("AllIn1SpriteShader/AllIn1SpriteShaderUiMask");
            if (sd != null)
            {
                _古神难度黑白材质 = new Material(sd);
                // The greyscale material switches on the shader's greyscale keyword at full blend,
                // so locked buttons render fully desaturated.
                _古神难度黑白材质.EnableKeyword("GREYSCALE_ON");
                _古神难度黑白材质.SetFloat("_GreyscaleBlend", 1f);
            }
        }
        更新古神难度材质参数();
    }

    /// <summary>
    /// Writes the inspector values with hard caps. The selected material derives from the unlocked
    /// values with multipliers and gold colours: width 0.8 × 1.2 = 0.96 is under the 1.2 cap, and
    /// glow 0.22 × 1.5 = 0.33 is under the 0.5 cap.
    /// </summary>
    private void 更新古神难度材质参数()
    {
        if (_古神难度解锁材质 != null)
        {
            _古神难度解锁材质.SetColor("_OutlineColor", 古神难度解锁描边颜色);
            _古神难度解锁材质.SetFloat("_OutlineWidth", Mathf.Min(古神难度解锁描边宽度, 1.2f));
            _古神难度解锁材质.SetColor("_GlowColor", 古神难度解锁发光颜色);
            _古神难度解锁材质.SetFloat("_GlowIntensity", Mathf.Min(古神难度解锁发光强度, 0.32f));
            _古神难度解锁材质.SetColor("_GradientA", 古神难度解锁渐变A);
            _古神难度解锁材质.SetColor("_GradientB", 古神难度解锁渐变B);
            _古神难度解锁材质.SetColor("_GradientC", 古神难度解锁渐变C);
            _古神难度解锁材质.SetFloat("_FlowSpeed", Mathf.Min(古神难度解锁流动速度, 0.5f));
            _古神难度解锁材质.SetFloat("_ScanlineIntensity", Mathf.Min(古神难度解锁扫描线强度, 0.02f));
            _古神难度解锁材质.SetFloat("_SparkleIntensity", Mathf.Min(古神难度解锁火花强度, 0.05f));
            _古神难度解锁材质.SetFloat("_ChromaticAberration", Mathf.Min(古神难度解锁色散强度, 0.25f));
            _古神难度解锁材质.SetFloat("_OverlayAlpha", Mathf.Min(古神难度解锁覆盖强度, 0.08f));
        }
        if (_古神难度选中材质 != null)
        {
            _古神难度选中材质.SetColor("_OutlineColor", new Color(1f, 0.84f, 0f, 1f));
            _古神难度选中材质.SetFloat("_OutlineWidth", Mathf.Min(古神难度解锁描边宽度 * 1.2f, 1.2f));
            _古神难度选中材质.SetColor("_GlowColor", new Color(1f, 0.84f, 0f, 0.3f));
            _古神难度选中材质.SetFloat("_GlowIntensity", Mathf.Min(古神难度解锁发光强度 * 1.5f, 0.5f));
            _古神难度选中材质.SetColor("_GradientA", new Color(1f, 0.6f, 0.1f, 1f));
            _古神难度选中材质.SetColor("_GradientB", new Color(1f, 0.8f, 0.2f, 1f));
            _古神难度选中材质.SetColor("_GradientC", new Color(1f, 0.5f, 0f, 1f));
            _古神难度选中材质.SetFloat("_FlowSpeed", Mathf.Min(古神难度解锁流动速度 * 1.3f, 0.5f));
            _古神难度选中材质.SetFloat("_ScanlineIntensity", Mathf.Min(古神难度解锁扫描线强度, 0.02f));
            _古神难度选中材质.SetFloat("_SparkleIntensity", Mathf.Min(古神难度解锁火花强度 * 2f, 0.1f));
            _古神难度选中材质.SetFloat("_ChromaticAberration", Mathf.Min(古神难度解锁色散强度, 0.25f));
            _古神难度选中材质.SetFloat("_OverlayAlpha", Mathf.Min(古神难度解锁覆盖强度 * 1.5f, 0.15f));
        }
    }

    /// <summary>
    /// The overlay stays present but inactive on locked buttons. The material is reassigned only on
    /// change, and alpha 0.16 keeps the glow faint over the button sprite.
    /// </summary>
    private void 应用古神难度按钮材质(Transform 按钮, bool 发光, bool 是选中)
    {
        if (按钮 == null) return;
        Image fx = 获取或创建古神难度按钮特效(按钮);
        if (fx == null) return;
        fx.gameObject.SetActive(发光);
        Material mat = 是选中 ? _古神难度选中材质 : _古神难度解锁材质;
        if (fx.material != mat)
            fx.material = mat;
        fx.color = new Color(1f, 1f, 1f, 发光 ? 0.16f : 0f);
    }

    /// <summary>
    /// Reuses a cached or existing "ExtremeFX" child before creating one, so repeated refreshes
    /// never stack overlays. The overlay is stretched to the button with a 4-unit inset, copies the
    /// button's sprite settings and ignores raycasts so clicks still reach the button.
    /// </summary>
    private Image 获取或创建古神难度按钮特效(Transform 按钮)
    {
        if (按钮 == null) return null;
        if (_古神难度按钮特效.TryGetValue(按钮, out Image existing) && existing != null)
            return existing;

        Transform fxTr = 按钮.Find("ExtremeFX");
        if (fxTr == null)
        {
            GameObject fxObj = new GameObject("ExtremeFX",
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            fxTr = fxObj.transform;
            fxTr.SetParent(按钮, false);
        }
        // As first sibling the overlay draws behind the other children; the labels are then moved
        // last so text draws above the glow.
        fxTr.SetAsFirstSibling();
        RectTransform rect = fxTr as RectTransform;
        if (rect != null)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(4f, 4f);
            rect.offsetMax = new Vector2(-4f, -4f);
        }

        Image img = fxTr.GetComponent<Image>();
        if (img != null)
        {
            img.raycastTarget = false;
            img.color = new Color(1f, 1f, 1f, 0.16f);
            Image srcImg = 按钮.GetComponent<Image>();
            if (srcImg != null)
            {
                img.sprite = srcImg.sprite;
                img.type = srcImg.type;
                img.preserveAspect = srcImg.preserveAspect;
                img.pixelsPerUnitMultiplier = srcImg.pixelsPerUnitMultiplier;
            }
        }

        TextMeshProUGUI[] labels = 按钮.GetComponentsInChildren<TextMeshProUGUI>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            if (labels[i] != null)
                labels[i].transform.SetAsLastSibling();
        }

        _古神难度按钮特效[按钮] = img;
        return img;
    }

    /// <summary>
    /// The sound is played here, so 选择古神BOSS is called with 播放音效 false to avoid a second click
    /// sound. The picker is hidden, and the run starts at the current difficulty index plus one.
    /// </summary>
    public void 挑战古神BOSS(int 索引)
    {
        声音.Instance?.播放UI按钮();
        if (古神BOSS == null || 索引 < 0 || 索引 >= 古神BOSS.Length)
        {
            return;
        }

        古神BOSS项 item = 古神BOSS[索引];
        if (item == null || item.Boss预制体 == null)
        {
            Debug.LogWarning("[外域] 古神BOSS预制体未绑定，无法挑战。");
            return;
        }

        当前副本 = 外域副本.古神墓地;
        当前法则 = 法则类型.无;
        选择古神BOSS(索引, false);
        if (古神墓地BOSS界面 != null)
        {
            古神墓地BOSS界面.SetActive(false);
        }

        进入外域副本(外域副本.古神墓地, 战斗画面.场景.古神墓地, 当前古神难度索引 + 1);
    }

    /// <summary>
    /// The tip shows the raw key when no translation exists. The box is brought to the front only
    /// when it is a RectTransform with a parent.
    /// </summary>
    public void 显示副本提示(string key, RectTransform 源按钮 = null)
    {
        if (外域提示框 == null || 外域提示文本 == null)
        {
            return;
        }

        string translated = LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        外域提示文本.text = string.IsNullOrEmpty(translated) || translated == key ? key : translated;
        if (外域提示框.transform is RectTransform && 外域提示框.transform.parent != null)
        {
            外域提示框.transform.SetAsLastSibling();
        }
        定位提示框到按钮下方(源按钮);
        外域提示框.SetActive(true);
    }

    /// <summary>
    /// Places the tip's centre so its top sits 8 scaled units below the button's bottom, taking
    /// position as the centre of both rects. Button at y=100, height 40, tip height 60, scale 1:
    /// 100 − 20 − 8 − 30 = 42.
    /// </summary>
    private void 定位提示框到按钮下方(RectTransform 源按钮)
    {
        if (外域提示框 == null || 源按钮 == null) return;
        RectTransform tip = 外域提示框.transform as RectTransform;
        if (tip == null) return;

        Vector3 wp = 源按钮.position;
        float btnHalfH = 源按钮.rect.height * 0.5f * 源按钮.lossyScale.y;
        float tipHalfH = tip.rect.height * 0.5f * tip.lossyScale.y;
        float gap = 8f * tip.lossyScale.y;
        tip.position = new Vector3(wp.x, wp.y - btnHalfH - gap - tipHalfH, tip.position.z);
    }

    public void 隐藏提示()
    {
        if (外域提示框 != null)
        {
            外域提示框.SetActive(false);
        }
    }

    /// <summary>
    /// Prefers the scene of the live 战斗画面 and otherwise derives the scene from 当前副本, so the spawn
    /// list also fills before the combat screen exists.
    /// </summary>
    public bool 填充当前刷怪表(刷怪管理 刷怪, List<GameObject> 当前刷怪表, out int 场景序号)
    {
        战斗画面 zb = 层级.Instance != null && 层级.Instance.战斗画面 != null ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
        战斗画面.场景 当前场景 = zb != null ? zb.当前场景 : 根据当前副本获取场景();
        return 尝试填充外域刷怪表(刷怪, 当前场景, 当前刷怪表, out 场景序号);
    }

    public List<GameObject> 获取当前外域BOSS表(刷怪管理 刷怪)
    {
        战斗画面 zb = 层级.Instance != null && 层级.Instance.战斗画面 != null ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
        战斗画面.场景 当前场景 = zb != null ? zb.当前场景 : 根据当前副本获取场景();
        return 获取当前外域BOSS表(刷怪, 当前场景);
    }

    /// <summary>
    /// Fills 当前刷怪表 for an outer-domain scene and reports a scene number through 场景序号; it returns
    /// false for other scenes or null inputs. Each branch also resyncs 当前副本 through 根据场景设置当前副本.
    /// Since 添加外域刷怪表 stops at its first non-empty source, each argument list is a priority order,
    /// not a merge.
    /// </summary>
    public static bool 尝试填充外域刷怪表(刷怪管理 刷怪, 战斗画面.场景 场景, List<GameObject> 当前刷怪表, out int 场景序号)
    {
        场景序号 = 0;
        if (刷怪 == null || 当前刷怪表 == null)
        {
            return false;
        }

        if (场景 == 战斗画面.场景.创世塔)
        {
            场景序号 = 14;
            根据场景设置当前副本(场景);
            外域管理 mgr = 获取实例();
            添加外域刷怪表(当前刷怪表, mgr != null ? mgr.创世塔怪物 : null, 刷怪.远古竞技场, 刷怪.天神塔遗迹, 刷怪.总表);
            return true;
        }
        if (场景 == 战斗画面.场景.规则神殿)
        {
            场景序号 = 15;
            根据场景设置当前副本(场景);
            外域管理 mgr = 获取实例();
            添加外域刷怪表(当前刷怪表, mgr != null ? mgr.法则神殿怪物 : null, 刷怪.远古竞技场, 刷怪.天神塔遗迹, 刷怪.总表);
            return true;
        }
        if (场景 == 战斗画面.场景.古神墓地)
        {
            场景序号 = 16;
            根据场景设置当前副本(场景);
            // The tomb uses only the boss table (the selected boss or all bound bosses), then
            // legendary-arena bosses, then the master list, and succeeds only when something was
            // added.
            添加外域刷怪表(当前刷怪表, 获取古神墓地BOSS表(刷怪), 刷怪 != null ? 刷怪.远古竞技场BOSS表 : null, 刷怪 != null ? 刷怪.总表 : null);
            return 当前刷怪表.Count > 0;
        }
        if (场景 == 战斗画面.场景.南天门)
        {
            场景序号 = 19;
            根据场景设置当前副本(场景);
            外域管理 mgr = 获取实例();
            // DLC scenes use their own monster list when it has entries, and otherwise fall back
            // to the shared arena, ruins and master lists.
            if (mgr != null && mgr.南天门怪物 != null && mgr.南天门怪物.Count > 0)
            {
                添加外域刷怪表(当前刷怪表, mgr.南天门怪物, 刷怪.远古竞技场, 刷怪.总表);
            }
            else
            {
                添加外域刷怪表(当前刷怪表, null, 刷怪.远古竞技场, 刷怪.天神塔遗迹, 刷怪.总表);
            }
            // 玩家层有角色时，为第一个角色尝试创建炼丹炉
            if (层级.Instance != null && 层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount > 0)
            {
                炼丹师套装.尝试创建炼丹炉(层级.Instance.玩家层.GetChild(0).GetComponent<character>());
            }
            return true;
        }
        if (场景 == 战斗画面.场景.花果山)
        {
            场景序号 = 20;
            根据场景设置当前副本(场景);
            外域管理 mgr = 获取实例();
            if (mgr != null && mgr.花果山怪物 != null && mgr.花果山怪物.Count > 0)
            {
                添加外域刷怪表(当前刷怪表, mgr.花果山怪物, 刷怪.远古竞技场, 刷怪.总表);
            }
            else
            {
                添加外域刷怪表(当前刷怪表, null, 刷怪.远古竞技场, 刷怪.天神塔遗迹, 刷怪.总表);
            }
            return true;
        }
        if (场景 == 战斗画面.场景.彩虹桥)
        {
            场景序号 = 21;
            根据场景设置当前副本(场景);
            外域管理 mgr = 获取实例();
            if (mgr != null && mgr.彩虹桥怪物 != null && mgr.彩虹桥怪物.Count > 0)
                添加外域刷怪表(当前刷怪表, mgr.彩虹桥怪物, 刷怪.远古竞技场, 刷怪.总表);
            else
                添加外域刷怪表(当前刷怪表, null, 刷怪.远古竞技场, 刷怪.天神塔遗迹, 刷怪.总表);
            return true;
        }
        if (场景 == 战斗画面.场景.阿斯加德)
        {
            场景序号 = 22;
            根据场景设置当前副本(场景);
            外域管理 mgr = 获取实例();
            if (mgr != null && mgr.阿斯加德怪物 != null && mgr.阿斯加德怪物.Count > 0)
                添加外域刷怪表(当前刷怪表, mgr.阿斯加德怪物, 刷怪.远古竞技场, 刷怪.总表);
            else
                添加外域刷怪表(当前刷怪表, null, 刷怪.远古竞技场, 刷怪.天神塔遗迹, 刷怪.总表);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the boss list for a scene: the arena bosses for tower and temple, the tomb table for
    /// the tomb, and null for Eden, the mirror world and any other scene. Like the spawn fill, it
    /// resyncs 当前副本 first.
    /// </summary>
    public static List<GameObject> 获取当前外域BOSS表(刷怪管理 刷怪, 战斗画面.场景 场景)
    {
        if (场景 == 战斗画面.场景.创世塔)
        {
            根据场景设置当前副本(场景);
            return 刷怪 != null ? 刷怪.远古竞技场BOSS表 : null;
        }
        if (场景 == 战斗画面.场景.规则神殿)
        {
            根据场景设置当前副本(场景);
            return 刷怪 != null ? 刷怪.远古竞技场BOSS表 : null;
        }
        if (场景 == 战斗画面.场景.古神墓地)
        {
            根据场景设置当前副本(场景);
            return 获取古神墓地BOSS表(刷怪);
        }
        if (场景 == 战斗画面.场景.伊甸园)
        {
            根据场景设置当前副本(场景);
            return null;
        }
        if (场景 == 战斗画面.场景.镜世界)
        {
            根据场景设置当前副本(场景);
            return null;
        }
        return null;
    }

    /// <summary>
    /// Only tower and temple count as normal runs; 是外域敌人 and 应用外域怪物运行时规则 depend on this.
    /// </summary>
    public static bool 当前是外域普通副本()
    {
        return 当前副本 == 外域副本.创世塔 || 当前副本 == 外域副本.法则神殿;
    }

    public static bool 是外域独立挑战场景(战斗画面.场景 场景)
    {
        return 场景 == 战斗画面.场景.古神墓地;
    }

    public static bool 是外域普通场景(战斗画面.场景 场景)
    {
        return 场景 == 战斗画面.场景.创世塔 || 场景 == 战斗画面.场景.规则神殿;
    }

    public static bool 是伊甸园场景(战斗画面.场景 场景)
    {
        return 场景 == 战斗画面.场景.伊甸园;
    }

    public static bool 是镜世界场景(战斗画面.场景 场景)
    {
        return 场景 == 战斗画面.场景.镜世界;
    }

    public static bool 是东方神话场景(战斗画面.场景 场景)
    {
        return 场景 == 战斗画面.场景.南天门 || 场景 == 战斗画面.场景.花果山;
    }

    public static bool 是诸神黄昏场景(战斗画面.场景 场景)
    {
        return 场景 == 战斗画面.场景.彩虹桥 || 场景 == 战斗画面.场景.阿斯加德;
    }

    public static bool 是DLC场景(战斗画面.场景 场景)
    {
        return 是东方神话场景(场景) || 是诸神黄昏场景(场景);
    }

    /// <summary>
    /// Outside play mode it always returns true, so editor tools see DLC content as owned; in play
    /// mode it defers to the lenient purchase check of the Steam detector.
    /// </summary>
    public static bool 诸神黄昏DLC已激活()
    {
        if (!Application.isPlaying)
            return true;
        增强SteamDLC检测器 检测器 = 增强SteamDLC检测器.确保实例();
        return 检测器 != null && 检测器.宽松检测DLC是否已购买(东方神话DLC_AppID, "");
    }

    public static bool 东方神话DLC已激活()
    {
        if (!Application.isPlaying)
            return true;
        增强SteamDLC检测器 检测器 = 增强SteamDLC检测器.确保实例();
        return 检测器 != null && 检测器.宽松检测DLC是否已购买(东方神话DLC_AppID, "");
    }

    /// <summary>
    /// True for any scene this class manages: tower, temple, tomb, Eden, mirror world and the four
    /// DLC scenes.
    /// </summary>
    public static bool 是外域场景(战斗画面.场景 场景)
    {
        return 是外域普通场景(场景) || 场景 == 战斗画面.场景.古神墓地 || 场景 == 战斗画面.场景.伊甸园 || 场景 == 战斗画面.场景.镜世界 || 是东方神话场景(场景) || 是诸神黄昏场景(场景);
    }

    public static bool 是古神墓地场景(战斗画面.场景 场景)
    {
        return 场景 == 战斗画面.场景.古神墓地;
    }

    /// <summary>
    /// The live combat scene wins; 当前副本 is the fallback when no combat screen is found or it shows
    /// another scene.
    /// </summary>
    public static bool 当前是古神墓地场景()
    {
        战斗画面 zb = 层级.Instance?.战斗画面 != null ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
        if (zb != null && zb.当前场景 == 战斗画面.场景.古神墓地)
        {
            return true;
        }
        return 当前副本 == 外域副本.古神墓地;
    }

    /// <summary>
    /// Maps a combat scene back to the static dungeon and rule so they match what is actually
    /// loaded. The temple recomputes its rule from the live floor. Every case except the tomb
    /// resets the boss index; the tomb adopts the combat screen's boss index only when it is 0 or
    /// more, so a picker choice survives. Unknown scenes clear everything.
    /// </summary>
    public static void 根据场景设置当前副本(战斗画面.场景 场景)
    {
        switch (场景)
        {
            case 战斗画面.场景.创世塔:
                当前副本 = 外域副本.创世塔;
                当前法则 = 法则类型.无;
                当前古神Boss索引 = -1;
                break;
            case 战斗画面.场景.规则神殿:
                当前副本 = 外域副本.法则神殿;
                当前法则 = 获取法则();
                当前古神Boss索引 = -1;
                break;
            case 战斗画面.场景.古神墓地:
                当前副本 = 外域副本.古神墓地;
                当前法则 = 法则类型.无;
                { 战斗画面 _zb = 层级.Instance?.战斗画面 != null ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
                  if (_zb != null && _zb.古神墓地当前Boss索引 >= 0)
                  {
                      当前古神Boss索引 = _zb.古神墓地当前Boss索引;
                  }
                }
                break;
            case 战斗画面.场景.伊甸园:
                当前副本 = 外域副本.伊甸园;
                当前法则 = 法则类型.无;
                当前古神Boss索引 = -1;
                break;
            case 战斗画面.场景.镜世界:
                当前副本 = 外域副本.镜世界;
                当前法则 = 法则类型.无;
                当前古神Boss索引 = -1;
                break;
            case 战斗画面.场景.南天门:
                当前副本 = 外域副本.南天门;
                当前法则 = 法则类型.无;
                当前古神Boss索引 = -1;
                break;
            case 战斗画面.场景.花果山:
                当前副本 = 外域副本.花果山;
                当前法则 = 法则类型.无;
                当前古神Boss索引 = -1;
                break;
            case 战斗画面.场景.彩虹桥:
                当前副本 = 外域副本.彩虹桥;
                当前法则 = 法则类型.无;
                当前古神Boss索引 = -1;
                break;
            case 战斗画面.场景.阿斯加德:
                当前副本 = 外域副本.阿斯加德;
                当前法则 = 法则类型.无;
                当前古神Boss索引 = -1;
                break;
            default:
                当前副本 = 外域副本.无;
                当前法则 = 法则类型.无;
                当前古神Boss索引 = -1;
                break;
        }
        更新法则描述文本();
    }

    /// <summary>
    /// Reverse of 根据场景设置当前副本. With no dungeon it returns 精灵之森, which no outer-domain check matches,
    /// so callers fall through to their false or null result.
    /// </summary>
    private static 战斗画面.场景 根据当前副本获取场景()
    {
        switch (当前副本)
        {
            case 外域副本.创世塔:
                return 战斗画面.场景.创世塔;
            case 外域副本.法则神殿:
                return 战斗画面.场景.规则神殿;
            case 外域副本.古神墓地:
                return 战斗画面.场景.古神墓地;
            case 外域副本.伊甸园:
                return 战斗画面.场景.伊甸园;
            case 外域副本.镜世界:
                return 战斗画面.场景.镜世界;
            case 外域副本.南天门:
                return 战斗画面.场景.南天门;
            case 外域副本.花果山:
                return 战斗画面.场景.花果山;
            case 外域副本.彩虹桥:
                return 战斗画面.场景.彩虹桥;
            case 外域副本.阿斯加德:
                return 战斗画面.场景.阿斯加德;
            default:
                return 战斗画面.场景.精灵之森;
        }
    }

    /// <summary>
    /// Returns the stored 1-based difficulty, clamped to 1..6 (tomb 1..5). Eden has no record and,
    /// like any other scene, returns 1.
    /// </summary>
    public static int 获取外域难度选择记录(战斗画面.场景 场景)
    {
        if (场景 == 战斗画面.场景.创世塔)
        {
            return Mathf.Clamp(创世塔难度选择记录, 1, 6);
        }
        if (场景 == 战斗画面.场景.规则神殿)
        {
            return Mathf.Clamp(法则神殿难度选择记录, 1, 6);
        }
        if (场景 == 战斗画面.场景.古神墓地)
        {
            return Mathf.Clamp(古神墓地难度选择记录, 1, 古神极境等级.Length);
        }
        if (场景 == 战斗画面.场景.镜世界)
        {
            return Mathf.Clamp(镜世界难度选择记录, 1, 6);
        }
        if (场景 == 战斗画面.场景.南天门)
        {
            return Mathf.Clamp(南天门难度选择记录, 1, 6);
        }
        if (场景 == 战斗画面.场景.花果山)
        {
            return Mathf.Clamp(花果山难度选择记录, 1, 6);
        }
        if (场景 == 战斗画面.场景.彩虹桥)
        {
            return Mathf.Clamp(彩虹桥难度选择记录, 1, 6);
        }
        if (场景 == 战斗画面.场景.阿斯加德)
        {
            return Mathf.Clamp(阿斯加德难度选择记录, 1, 6);
        }
        return 1;
    }

    public static void 设置外域难度选择记录(战斗画面.场景 场景, int 难度)
    {
        if (场景 == 战斗画面.场景.创世塔)
        {
            创世塔难度选择记录 = Mathf.Clamp(难度, 1, 6);
            return;
        }
        if (场景 == 战斗画面.场景.规则神殿)
        {
            法则神殿难度选择记录 = Mathf.Clamp(难度, 1, 6);
            return;
        }
        // Setting the tomb difficulty also restyles the buttons on the live instance; 选择古神难度 may
        // lower the value again if that difficulty is still locked for the current boss.
        if (场景 == 战斗画面.场景.古神墓地)
        {
            古神墓地难度选择记录 = Mathf.Clamp(难度, 1, 古神极境等级.Length);
            外域管理 mgr = 获取实例();
            if (mgr != null)
            {
                mgr.选择古神难度(古神墓地难度选择记录 - 1);
            }
            return;
        }
        if (场景 == 战斗画面.场景.镜世界)
        {
            镜世界难度选择记录 = Mathf.Clamp(难度, 1, 6);
            return;
        }
        if (场景 == 战斗画面.场景.南天门)
        {
            南天门难度选择记录 = Mathf.Clamp(难度, 1, 6);
            return;
        }
        if (场景 == 战斗画面.场景.花果山)
        {
            花果山难度选择记录 = Mathf.Clamp(难度, 1, 6);
            return;
        }
        if (场景 == 战斗画面.场景.彩虹桥)
        {
            彩虹桥难度选择记录 = Mathf.Clamp(难度, 1, 6);
            return;
        }
        if (场景 == 战斗画面.场景.阿斯加德)
        {
            阿斯加德难度选择记录 = Mathf.Clamp(难度, 1, 6);
            return;
        }
    }

    /// <summary>
    /// DLC unlocks are stored on the combat screen, not here. They are clamped to 1..6, and the
    /// result is 1 without a screen.
    /// </summary>
    public static int 获取DLC难度解锁(战斗画面 zb, 战斗画面.场景 场景)
    {
        if (zb == null) return 1;
        int v;
        switch (场景)
        {
            case 战斗画面.场景.南天门: v = zb.南天门难度解锁; break;
            case 战斗画面.场景.花果山: v = zb.花果山难度解锁; break;
            case 战斗画面.场景.彩虹桥: v = zb.彩虹桥难度解锁; break;
            case 战斗画面.场景.阿斯加德: v = zb.阿斯加德难度解锁; break;
            default: v = 1; break;
        }
        return Mathf.Clamp(v, 1, 6);
    }

    public static void 设置DLC难度解锁(战斗画面 zb, 战斗画面.场景 场景, int 值)
    {
        if (zb == null) return;
        值 = Mathf.Clamp(值, 1, 6);
        switch (场景)
        {
            case 战斗画面.场景.南天门: zb.南天门难度解锁 = 值; return;
            case 战斗画面.场景.花果山: zb.花果山难度解锁 = 值; return;
            case 战斗画面.场景.彩虹桥: zb.彩虹桥难度解锁 = 值; return;
            case 战斗画面.场景.阿斯加德: zb.阿斯加德难度解锁 = 值; return;
        }
    }

    /// <summary>
    /// Unlocks the next DLC difficulty only while playing the highest unlocked one and reaching its
    /// floor threshold (30, 50, 70, 90, 110 for difficulties 1 to 5). Example: difficulty 2 at
    /// floor 50 with unlock 2 raises the unlock to 3; replaying difficulty 1 at floor 200 changes
    /// nothing.
    /// </summary>
    public static void 尝试按层数解锁DLC难度(战斗画面 zb, int 当前层数)
    {
        if (zb == null || !是DLC场景(zb.当前场景)) return;
        int cur = 获取DLC难度解锁(zb, zb.当前场景);
        int 目标 = cur;
        if (zb.当前场景难度 == 1 && 当前层数 >= 30 && cur < 2) 目标 = 2;
        else if (zb.当前场景难度 == 2 && 当前层数 >= 50 && cur < 3) 目标 = 3;
        else if (zb.当前场景难度 == 3 && 当前层数 >= 70 && cur < 4) 目标 = 4;
        else if (zb.当前场景难度 == 4 && 当前层数 >= 90 && cur < 5) 目标 = 5;
        else if (zb.当前场景难度 == 5 && 当前层数 >= 110 && cur < 6) 目标 = 6;
        if (目标 > cur)
        {
            设置DLC难度解锁(zb, zb.当前场景, 目标);
        }
    }

    /// <summary>
    /// A negative argument means the selected boss. An index that is still invalid falls back to
    /// boss 0, so a picker with no selection reports the first boss's unlock.
    /// </summary>
    public static int 获取古神难度解锁(int boss索引 = -1)
    {
        if (boss索引 < 0)
        {
            boss索引 = 当前古神Boss索引;
        }
        if (boss索引 < 0 || boss索引 >= 古神难度解锁值.Length)
        {
            boss索引 = 0;
        }
        return Mathf.Clamp(古神难度解锁值[boss索引], 1, 古神极境等级.Length);
    }

    public static int 获取当前古神Boss索引()
    {
        return 当前古神Boss索引;
    }

    public static void 设置当前古神Boss索引(int 索引)
    {
        当前古神Boss索引 = 索引;
    }

    public static void 设置古神难度解锁(int boss索引, int 值)
    {
        if (boss索引 < 0 || boss索引 >= 古神难度解锁值.Length)
        {
            return;
        }
        古神难度解锁值[boss索引] = Mathf.Clamp(值, 1, 古神极境等级.Length);
    }

    /// <summary>
    /// Copies only as many values as both arrays hold, clamping each; extra entries are ignored,
    /// and missing ones keep their old values.
    /// </summary>
    public static void 设置全部古神难度解锁(int[] 值数组)
    {
        if (值数组 == null)
        {
            return;
        }
        for (int i = 0; i < Mathf.Min(值数组.Length, 古神难度解锁值.Length); i++)
        {
            古神难度解锁值[i] = Mathf.Clamp(值数组[i], 1, 古神极境等级.Length);
        }
    }

    public static int[] 获取全部古神难度解锁()
    {
        // Returns a copy, so callers such as save code cannot change the unlock table through the
        // result.
        return (int[])古神难度解锁值.Clone();
    }

    /// <summary>
    /// Returns every static record to its initial state: difficulties 1, each boss at one unlocked
    /// difficulty, no boss selected, no dungeon or rule.
    /// </summary>
    public static void 重置外域静态进度()
    {
        创世塔难度选择记录 = 1;
        法则神殿难度选择记录 = 1;
        古神墓地难度选择记录 = 1;
        镜世界难度选择记录 = 1;
        南天门难度选择记录 = 1;
        花果山难度选择记录 = 1;
        彩虹桥难度选择记录 = 1;
        阿斯加德难度选择记录 = 1;
        古神难度解锁值 = new int[] { 1, 1, 1 };
        当前古神Boss索引 = -1;
        当前副本 = 外域副本.无;
        当前法则 = 法则类型.无;
        if (Instance != null)
        {
            Instance.当前古神难度索引 = 0;
        }
    }

    /// <summary>
    /// Raises a boss's unlock by one only when the fight used the highest unlocked difficulty. With
    /// 2 unlocked, winning on index 1 (difficulty 2) gives 3, while winning on index 0 leaves it at
    /// 2. Difficulty 5 is never exceeded.
    /// </summary>
    public static void 尝试解锁下一古神难度(int boss索引)
    {
        if (boss索引 < 0 || boss索引 >= 古神难度解锁值.Length)
        {
            return;
        }
        if (古神难度解锁值[boss索引] >= 古神极境等级.Length)
        {
            return;
        }
        外域管理 mgr = 获取实例();
        int 当前选择 = mgr != null ? mgr.当前古神难度索引 : (古神墓地难度选择记录 - 1);
        int 已解锁 = 古神难度解锁值[boss索引];
        if (当前选择 + 1 < 已解锁)
        {
            return;
        }
        古神难度解锁值[boss索引]++;
    }

    /// <summary>
    /// Only for tower and temple: a linear curve from the base level on floor 1 to 外域满级 at the full
    /// floor. Difficulty 6 at floor 1500: progress 1499/2999 ≈ 0.4998, level round(3000 + 2000 ×
    /// 0.4998) = 4000. Floors at or past the full floor return 5000 directly, which also avoids
    /// dividing by zero.
    /// </summary>
    public static bool 尝试计算外域怪物基础等级(战斗画面.场景 场景, int 难度, int 层数, out int 等级)
    {
        等级 = 1;
        if (!是外域普通场景(场景))
        {
            return false;
        }

        int index = Mathf.Clamp(难度, 1, 6) - 1;
        int 基础等级 = 外域基础等级[index];
        int 满级层数 = 外域满级层数[index];
        层数 = Mathf.Max(1, 层数);
        if (层数 >= 满级层数)
        {
            等级 = 外域满级;
            return true;
        }

        float progress = (层数 - 1) / (float)(满级层数 - 1);
        等级 = Mathf.RoundToInt(基础等级 + (外域满级 - 基础等级) * progress);
        等级 = Mathf.Clamp(等级, 基础等级, 外域满级);
        return true;
    }

    public static int 获取外域满级层数(int 难度)
    {
        int index = Mathf.Clamp(难度, 1, 6) - 1;
        return 外域满级层数[index];
    }

    /// <summary>
    /// Tries each scene family in turn and returns false with 1..1 when none match. Tower and
    /// temple give a single level from the curve, and the tomb gives the fixed level of its
    /// difficulty (difficulty 3 → 4250). The mirror world reuses the temple curve, the Eastern Myth
    /// scenes use their own scaled formula, and the remaining DLC scenes use the raw DLC curve.
    /// </summary>
    public static bool 获取外域掉落等级范围(战斗画面.场景 场景, int 难度, int 层数, out int 最低, out int 最高)
    {
        if (是外域普通场景(场景) && 尝试计算外域怪物基础等级(场景, 难度, 层数, out int 等级))
        {
            最低 = 等级;
            最高 = 等级;
            return true;
        }

        if (场景 == 战斗画面.场景.古神墓地)
        {
            int index = Mathf.Clamp(难度 - 1, 0, 古神极境等级.Length - 1);
            最低 = 古神极境等级[index];
            最高 = 古神极境等级[index];
            return true;
        }

        if (场景 == 战斗画面.场景.镜世界 && 尝试计算镜世界掉落等级(难度, 层数, out 最低, out 最高))
        {
            return true;
        }

        if (是东方神话场景(场景) && 尝试计算东方神话掉落等级(难度, 层数, out 最低, out 最高))
        {
            return true;
        }

        if (是DLC场景(场景) && 尝试计算DLC掉落等级(难度, 层数, out 最低, out 最高))
        {
            return true;
        }

        最低 = 1;
        最高 = 1;
        return false;
    }

    public static bool 尝试计算镜世界掉落等级(int 难度, int 层数, out int 最低, out int 最高)
    {
        最低 = 1;
        最高 = 1;
        if (!尝试计算外域怪物基础等级(战斗画面.场景.规则神殿, 难度, 层数, out int 等级))
        {
            return false;
        }

        最低 = 等级;
        最高 = 等级;
        return true;
    }

    /// <summary>
    /// 计算东方/诸神 DLC 副本怪物的等级：难度对应的 1 层等级，加上（层数 - 1）× 每层成长等级。
    /// </summary>
    public static bool 尝试计算DLC怪物等级(int 难度, int 层数, out int 等级)
    {
        等级 = 1;
        int index = Mathf.Clamp(难度, 1, 6) - 1;
        int base1 = DLC难度1层等级[index];
        int perLevel = DLC每层成长等级[index];
        层数 = Mathf.Max(1, 层数);
        等级 = base1 + (层数 - 1) * perLevel;
        return true;
    }

    /// <summary>
    /// 计算东方/诸神 DLC 副本掉落等级范围：按 DLC 怪物等级经 EquipData.限制装备等级 折算。
    /// </summary>
    public static bool 尝试计算DLC掉落等级(int 难度, int 层数, out int 最低, out int 最高)
    {
        最低 = 1;
        最高 = 1;
        if (!尝试计算DLC怪物等级(难度, 层数, out int 等级Raw))
        {
            return false;
        }
        // EquipData.限制装备等级 bounds the raw monster level to the equipment level range before it
        // becomes a single-value drop range.
        int 等级 = EquipData.限制装备等级(等级Raw);
        最低 = 等级;
        最高 = 等级;
        return true;
    }

    /// <summary>
    /// Floor at which the DLC curve reaches 外域满级: difficulty 3 needs round(1 + 4000 / 2) = 2001
    /// floors. Difficulty 6 already starts at 5000 and returns 1.
    /// </summary>
    public static int 获取DLC掉落满级层数(int 难度)
    {
        if (!尝试计算DLC怪物等级(难度, 1, out int 起始等级))
        {
            return 1;
        }
        if (起始等级 >= 外域满级)
        {
            return 1;
        }
        int index = Mathf.Clamp(难度, 1, 6) - 1;
        int 难度1层等级 = DLC难度1层等级[index];
        int 每层成长 = DLC每层成长等级[index];
        if (每层成长 <= 0)
        {
            return DLC满级层数;
        }
        float 所需层数 = 1f + (外域满级 - 难度1层等级) / (float)每层成长;
        return Mathf.Max(1, Mathf.RoundToInt(所需层数));
    }

    /// <summary>
    /// 计算东方神话副本掉落等级：敌人等级按 DLC 怪物等级 × 70% 折算；
    /// 难度5、6 从 1 层等级 × 70% 按掉落满级层数插值到外域满级。等级超过 20 时给出 ±10 的范围。
    /// </summary>
    public static bool 尝试计算东方神话掉落等级(int 难度, int 层数, out int 最低, out int 最高)
    {
        最低 = 1;
        最高 = 1;
        难度 = Mathf.Clamp(难度, 1, 6);
        层数 = Mathf.Max(1, 层数);

        int index = 难度 - 1;
        int 掉落封顶 = index >= 4 ? 外域满级 : 外域开启冒险等级;
        int 敌人等级;
        if (index >= 4)
        {
            int 难度1敌人等级 = Mathf.RoundToInt(DLC难度1层等级[index] * 东方神话掉落敌人比例);
            int 东方满级层数 = 获取东方神话掉落满级层数(难度);
            float 进度 = 东方满级层数 > 1
                ? Mathf.Clamp01((层数 - 1) / (float)(东方满级层数 - 1))
                : 1f;
            敌人等级 = Mathf.RoundToInt(Mathf.Lerp(难度1敌人等级, 掉落封顶, 进度));
        }
        else
        {
            if (!尝试计算DLC怪物等级(难度, 层数, out int 怪物等级))
            {
                return false;
            }
            敌人等级 = Mathf.RoundToInt(怪物等级 * 东方神话掉落敌人比例);
        }
        敌人等级 = Mathf.Clamp(敌人等级, 1, 掉落封顶);
        最低 = 敌人等级;
        最高 = 敌人等级;
        // Above level 20 the range widens by ±10. The top may exceed a 3500 cap by up to 10 but
        // never exceeds 5000: difficulty 2 at floor 51 gives 350 × 0.7 = 245, so the range is
        // 235..255.
        if (最低 > 20)
        {
            int 最大等级 = 掉落封顶 >= 外域满级
                ? 外域满级
                : 掉落封顶 + 10;
            最低 = Mathf.Max(1, 敌人等级 - 10);
            最高 = Mathf.Min(敌人等级 + 10, 最大等级);
        }
        return true;
    }

    /// <summary>
    /// Difficulties 1 to 4 need ceil((5000 − base) / growth) + 1 floors, so difficulty 4 gives 1 +
    /// ceil(3000 / 3) = 1001. Difficulty 5 returns 2400, and difficulty 6 and above return 1400.
    /// </summary>
    public static int 获取东方神话掉落满级层数(int 难度)
    {
        int index = Mathf.Clamp(难度, 1, 6) - 1;
        if (index >= 4) return 难度 < 6 ? 东方神话地狱掉落满级层 : 东方神话地狱S掉落满级层;
        int targetEnemyLevel = 外域满级;
        int base1 = DLC难度1层等级[index];
        int perLevel = DLC每层成长等级[index];
        if (perLevel <= 0 || base1 >= targetEnemyLevel) return 1;
        return 1 + Mathf.CeilToInt((targetEnemyLevel - base1) / (float)perLevel);
    }

    public static string 获取古神墓地总掉落等级文本()
    {
        int min = 古神极境等级[0];
        int max = 古神极境等级[古神极境等级.Length - 1];
        return string.Format("Lv.{0}-{1}", min, max);
    }

    private static int 获取当前古神墓地难度()
    {
        if (层级.Instance != null && 层级.Instance.战斗画面 != null)
        {
            战斗画面 zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
            if (zb != null && zb.当前场景 == 战斗画面.场景.古神墓地)
            {
                return Mathf.Clamp(zb.当前场景难度, 1, 古神极境等级.Length);
            }
        }

        return Mathf.Clamp(古神墓地难度选择记录, 1, 古神极境等级.Length);
    }

    public static int 获取古神墓地等级(int 难度)
    {
        int index = Mathf.Clamp(难度 - 1, 0, 古神极境等级.Length - 1);
        return 古神极境等级[index];
    }

    public static int 获取外域基础等级(int 难度)
    {
        int index = Mathf.Clamp(难度 - 1, 0, 外域基础等级.Length - 1);
        return 外域基础等级[index];
    }

    /// <summary>
    /// Experience is (base + (difficulty − 1) × 130 + floor(floor × 0.5)) × 4.8, with base 120 up
    /// to difficulty 3 and 40 above. Difficulty 1 at floor 10 gives (120 + 0 + 5) × 4.8 = 600;
    /// difficulty 4 at floor 10 gives (40 + 390 + 5) × 4.8 = 2088.
    /// </summary>
    public static int 获取外域经验(int 难度, int 层数)
    {
        难度 = Mathf.Max(1, 难度);
        int base1 = 120;
        if (难度 > 3) base1 = 40;
        return Mathf.RoundToInt((base1 + ((难度 - 1) * 10) * 13 + (int)(层数 * 0.5f)) * 4 * 1.2f);
    }

    /// <summary>
    /// Needs adventure level 3500 and at least four distinct player-team characters of level 2000
    /// or more across the field, standby and revive areas. The shared HashSet counts a character
    /// found under two roots only once.
    /// </summary>
    public static bool 满足外域开启条件()
    {
        if (GamePlay.Instance == null || GamePlay.Instance.冒险等级 < 外域开启冒险等级 || 层级.Instance == null)
        {
            return false;
        }

        HashSet<character> 已计数 = new HashSet<character>();
        统计满足等级佣兵(层级.Instance.玩家层, 已计数);
        统计满足等级佣兵(层级.Instance.待战区, 已计数);
        统计满足等级佣兵(层级.Instance.复活区, 已计数);
        return 已计数.Count >= 4;
    }

    /// <summary>
    /// Outer-domain scenes use fixed keys. Other scenes try "地图_" plus the enum name and finally
    /// show the raw enum name.
    /// </summary>
    public static string 获取当前场景显示名(战斗画面.场景 场景)
    {
        if (场景 == 战斗画面.场景.创世塔)
        {
            return 取翻译("创世塔");
        }
        if (场景 == 战斗画面.场景.规则神殿)
        {
            return 取翻译("法则神殿");
        }
        if (场景 == 战斗画面.场景.古神墓地)
        {
            return 取翻译("古神墓地");
        }
        if (场景 == 战斗画面.场景.伊甸园)
        {
            return 取翻译("伊甸园");
        }
        if (场景 == 战斗画面.场景.镜世界)
        {
            return 取翻译("镜世界");
        }
        if (场景 == 战斗画面.场景.南天门)
        {
            return 取翻译("南天门");
        }
        if (场景 == 战斗画面.场景.花果山)
        {
            return 取翻译("花果山");
        }
        if (场景 == 战斗画面.场景.彩虹桥)
        {
            return 取翻译("彩虹桥");
        }
        if (场景 == 战斗画面.场景.阿斯加德)
        {
            return 取翻译("阿斯加德");
        }
        string key = "地图_" + 场景.ToString();
        string translated = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(translated) && translated != key)
        {
            return translated;
        }
        return 场景.ToString();
    }

    /// <summary>
    /// Level bonus by floor: the tower gives 852 + 8 × floor (floor 10 → 932); the temple and
    /// Eastern Myth scenes give 872 + 5 × floor (floor 10 → 922). For the temple, this call also
    /// refreshes the current rule and its description.
    /// </summary>
    public static int 获取外域等级加成()
    {
        if (层级.Instance == null || 层级.Instance.战斗画面 == null || GamePlay.Instance == null)
        {
            return 0;
        }

        战斗画面 zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        if (zb == null)
        {
            return 0;
        }

        int 层数 = Mathf.Max(1, zb.当前层数);
        if (当前副本 == 外域副本.创世塔)
        {
            return 852 + 层数 * 8;
        }

        if (当前副本 == 外域副本.法则神殿)
        {
            当前法则 = 获取法则(层数);
            更新法则描述文本();
            return 872 + 层数 * 5;
        }

        if (是东方神话场景(zb.当前场景))
        {
            return 872 + 层数 * 5;
        }

        return 0;
    }

    /// <summary>
    /// Skips DLC scenes and non-normal runs. Under 时间法则 in the temple it adds 0.5 to a monster's
    /// cooldown reduction, capped at 0.95, so 0.3 becomes 0.8 and 0.6 becomes 0.95.
    /// </summary>
    public static void 应用外域怪物运行时规则(Monster 怪物)
    {
        if (怪物 == null)
        {
            return;
        }
        if (是东方神话场景(当前DLC场景()) || 是诸神黄昏场景(当前DLC场景()))
        {
            return;
        }

        if (!当前是外域普通副本())
        {
            return;
        }

        if (当前副本 == 外域副本.法则神殿)
        {
            当前法则 = 获取法则();
            if (当前法则 == 法则类型.时间法则)
            {
                怪物.true_冷却缩减 = Mathf.Clamp(怪物.true_冷却缩减 + 0.5f, 0f, 0.95f);
            }
        }
    }

    /// <summary>
    /// Returns the live combat scene, or 精灵之森 when no combat screen exists, which matches no DLC
    /// scene.
    /// </summary>
    private static 战斗画面.场景 当前DLC场景()
    {
        战斗画面 zb = 层级.Instance != null && 层级.Instance.战斗画面 != null ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
        if (zb != null)
        {
            return zb.当前场景;
        }
        return 战斗画面.场景.精灵之森;
    }

    /// <summary>
    /// Before configuring a tomb boss it resyncs 当前副本, so 配置古神BOSS reads tomb state. The boss entry
    /// is matched from the spawned object.
    /// </summary>
    public static void 应用古神墓地BOSS运行时规则(Monster boss)
    {
        if (boss == null || !当前是古神墓地场景())
        {
            return;
        }

        if (当前副本 != 外域副本.古神墓地)
        {
            根据场景设置当前副本(战斗画面.场景.古神墓地);
        }

        外域管理 mgr = 获取实例();
        if (mgr == null)
        {
            return;
        }

        mgr.配置古神BOSS(boss.gameObject, mgr.获取古神BOSS项(boss.gameObject));
    }

    public static bool 是古神墓地刷怪BOSS(Monster boss)
    {
        return boss != null && 当前是古神墓地场景() && boss.GetComponent<古神BOSS基类>() != null;
    }

    /// <summary>
    /// A valid selected boss with a prefab gives a one-entry table. Otherwise every bound prefab is
    /// returned, and the list is empty when none are bound or no manager exists.
    /// </summary>
    public static List<GameObject> 获取古神墓地BOSS表(刷怪管理 刷怪 = null)
    {
        List<GameObject> bossTable = new List<GameObject>();
        外域管理 mgr = 获取实例();
        if (mgr != null && mgr.古神BOSS != null)
        {
            int selectedIndex = 当前古神Boss索引;
            if (selectedIndex >= 0 && selectedIndex < mgr.古神BOSS.Length)
            {
                GameObject selectedPrefab = mgr.古神BOSS[selectedIndex] != null ? mgr.古神BOSS[selectedIndex].Boss预制体 : null;
                if (selectedPrefab != null)
                {
                    bossTable.Add(selectedPrefab);
                    return bossTable;
                }
            }

            for (int i = 0; i < mgr.古神BOSS.Length; i++)
            {
                GameObject prefab = mgr.古神BOSS[i] != null ? mgr.古神BOSS[i].Boss预制体 : null;
                if (prefab != null)
                {
                    bossTable.Add(prefab);
                }
            }
        }

        return bossTable;
    }

    /// <summary>
    /// Training dummies (木桩) are excluded. Crit immunity applies only to monster-team targets in
    /// the temple while 防御法则 is active on the current floor.
    /// </summary>
    public static bool 敌人免疫暴击伤害(character 伤害目标)
    {
        if (伤害目标 is 木桩) return false;
        return 当前副本 == 外域副本.法则神殿 && 获取法则() == 法则类型.防御法则 && 是外域敌人(伤害目标);
    }

    /// <summary>
    /// Under 空间法则 in the temple this returns true for every monster-team character; the method
    /// itself does no melee test.
    /// </summary>
    public static bool 近战敌人瞬移(character 怪物)
    {
        if (当前副本 != 外域副本.法则神殿 || 获取法则() != 法则类型.空间法则)
        {
            return false;
        }

        if (怪物 == null || 怪物.角色队伍 != character.队伍.怪物)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Damage to temple enemies under 物理法则 is ×0.2 for physical and ×1.8 for magic, and 魔法法则
    /// reverses the pair. Other rules, dungeons and training dummies stay at ×1.
    /// </summary>
    public static float 获取对敌伤害倍率(character 伤害目标, bool 是魔法伤害)
    {
        if (伤害目标 is 木桩) return 1f;
        if (当前副本 != 外域副本.法则神殿 || !是外域敌人(伤害目标))
        {
            return 1f;
        }

        switch (获取法则())
        {
            case 法则类型.物理法则:
                return 是魔法伤害 == false ? 0.2f : 1.8f;
            case 法则类型.魔法法则:
                return 是魔法伤害 == false ? 1.8f : 0.2f;
            default:
                return 1f;
        }
    }

    public static float 获取技能消耗倍率(character 释放者)
    {
        if (当前副本 == 外域副本.法则神殿 && 获取法则() == 法则类型.贪婪法则 && 释放者 != null && 释放者.角色队伍 == character.队伍.玩家)
        {
            return 3f;
        }
        return 1f;
    }

    public static float 获取怪物冷却速度倍率(character 释放者)
    {
        if (当前副本 == 外域副本.法则神殿 && 获取法则() == 法则类型.时间法则 && 释放者 != null && 释放者.角色队伍 == character.队伍.怪物)
        {
            return 2f;
        }
        return 1f;
    }

    /// <summary>
    /// Only positive healing on player-team targets is scaled: ×0.2 in the tomb (1000 → 200) and
    /// ×0.1 in the temple under 污染法则. Results are rounded by character.安全四舍五入到Long and never go
    /// below zero.
    /// </summary>
    public static long 调整治疗量(long 治疗量, character 目标)
    {
        if (治疗量 <= 0 || 目标 == null || 目标.角色队伍 != character.队伍.玩家)
        {
            return 治疗量;
        }

        if (当前是古神墓地场景())
        {
            治疗量 = System.Math.Max(0, character.安全四舍五入到Long(治疗量 * 0.2));
        }

        if (当前副本 == 外域副本.法则神殿 && 获取法则() == 法则类型.污染法则)
        {
            治疗量 = System.Math.Max(0, character.安全四舍五入到Long(治疗量 * 0.1));
        }
        return 治疗量;
    }

    /// <summary>
    /// Without a combat hierarchy it returns the stored rule; with one it uses the live floor, or
    /// floor 1 when the screen component is missing.
    /// </summary>
    public static 法则类型 获取法则()
    {
        if (层级.Instance == null || 层级.Instance.战斗画面 == null)
        {
            return 当前法则;
        }

        战斗画面 zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        return 获取法则(zb != null ? zb.当前层数 : 1);
    }

    /// <summary>
    /// Rules cycle every 7 floors through enum values 1..7: floor 1 → 防御法则, floor 3 → 时间法则, floor 7
    /// → 污染法则, floor 8 → 防御法则 again. This depends on the order of 法则类型.
    /// </summary>
    public static 法则类型 获取法则(int 层数)
    {
        层数 = Mathf.Max(1, 层数);
        int index = ((层数 - 1) % 7) + 1;
        return (法则类型)index;
    }

    /// <summary>
    /// Looks up the rule name plus "介绍" (for example 时间法则介绍) and hides the text object when the
    /// translation is empty. Outside the temple, or with no rule, it leaves the text as it was.
    /// </summary>
    public static void 更新法则描述文本()
    {
        if (Instance == null || Instance.法则描述文本 == null)
        {
            return;
        }

        if (当前副本 != 外域副本.法则神殿 || 当前法则 == 法则类型.无)
        {
            return;
        }

        string txt = I2.Loc.LocalizationManager.GetTranslation(当前法则.ToString() + "介绍", true, 0, true, false, null, null, true);
        Instance.法则描述文本.text = txt ?? "";
        Instance.法则描述文本.gameObject.SetActive(!string.IsNullOrEmpty(txt));
    }

    /// <summary>
    /// Sets the statics before touching the combat screen, so rule queries made during 进入场景 see the
    /// new dungeon. For the tomb, the clamped difficulty record and the selected boss index are
    /// copied onto the screen first, then the scene starts at floor 1 and the map UI is hidden.
    /// </summary>
    private void 进入外域副本(外域副本 副本, 战斗画面.场景 场景, int 难度)
    {
        当前副本 = 副本;
        当前法则 = 副本 == 外域副本.法则神殿 ? 获取法则(1) : 法则类型.无;
        更新法则描述文本();
        战斗画面 zb = 层级.Instance?.战斗画面 != null ? 层级.Instance.战斗画面.GetComponent<战斗画面>() : null;
        if (zb == null)
        {
            return;
        }

        zb.当前场景难度 = Mathf.Max(1, 难度);
        if (副本 == 外域副本.古神墓地)
        {
            设置外域难度选择记录(战斗画面.场景.古神墓地, 难度);
            zb.当前场景难度 = 古神墓地难度选择记录;
            zb.古神墓地当前Boss索引 = 当前古神Boss索引;
        }
        zb.进入场景(场景, 1, 1);
        gameObject.SetActive(false);
        if (地图UI == null)
        {
            地图UI = GetComponentInParent<地图>(true);
        }
        if (地图UI != null)
        {
            地图UI.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Points the map's shared level-info panel at this dungeon's info and scene, then refreshes it
    /// with the stored difficulty converted to a zero-based index.
    /// </summary>
    private void 打开普通关卡信息(关卡信息 info, 战斗画面.场景 场景)
    {
        if (地图UI == null)
        {
            地图UI = GetComponentInParent<地图>(true);
        }

        if (地图UI == null || info == null || 地图UI.关卡信息 == null)
        {
            Debug.LogWarning("[外域] 外域普通副本缺少关卡信息代理或地图引用。");
            return;
        }

        info.地图 = 地图UI;
        确保多难度关卡信息(info, 场景);
        地图UI.关卡信息.SetActive(true);
        地图UI.关卡信息.transform.SetAsLastSibling();
        地图UI.关卡类 = info;
        地图UI.选择场景 = 场景;
        隐藏提示();
        info.刷新(获取外域难度选择记录(场景) - 1);
    }

    /// <summary>
    /// For DLC scenes only: gives the info a difficulty container, taken from the map or from the
    /// first child of the info panel's "难度" node, and shows it. Missing difficulty materials and
    /// effects are copied from the tower's info, using a sibling "外域" manager when this one has
    /// none.
    /// </summary>
    private void 确保多难度关卡信息(关卡信息 info, 战斗画面.场景 场景)
    {
        if (info == null || !是DLC场景(场景))
        {
            return;
        }

        if (info.难度容器 == null && 地图UI != null)
        {
            info.难度容器 = 地图UI.难度容器;
            if (info.难度容器 == null && 地图UI.关卡信息 != null)
            {
                Transform 直接难度 = 地图UI.关卡信息.transform.Find("难度");
                if (直接难度 != null)
                {
                    info.难度容器 = 直接难度.childCount > 0 ? 直接难度.GetChild(0) : 直接难度;
                    if (地图UI.难度容器 == null)
                    {
                        地图UI.难度容器 = info.难度容器;
                    }
                }
            }
        }
        if (地图UI != null && 地图UI.关卡信息 != null)
        {
            Transform 直接难度 = 地图UI.关卡信息.transform.Find("难度");
            if (直接难度 != null)
            {
                直接难度.gameObject.SetActive(true);
            }
        }
        if (info.难度容器 != null)
        {
            info.难度容器.gameObject.SetActive(true);
        }

        关卡信息 源信息 = 创世塔关卡信息;
        if (源信息 == null && 地图UI != null)
        {
            Transform 外域Tr = 地图UI.transform.Find("外域");
            if (外域Tr != null)
            {
                外域管理 外域 = 外域Tr.GetComponent<外域管理>();
                if (外域 != null)
                {
                    源信息 = 外域.创世塔关卡信息;
                }
            }
        }
        if (源信息 == null || 源信息 == info)
        {
            return;
        }
        if (info.难度已解锁材质 == null)
        {
            info.难度已解锁材质 = 源信息.难度已解锁材质;
        }
        if (info.难度未解锁材质 == null)
        {
            info.难度未解锁材质 = 源信息.难度未解锁材质;
        }
        if (info.难度未解锁效果 == null)
        {
            info.难度未解锁效果 = 源信息.难度未解锁效果;
        }
        if (info.难度已解锁效果 == null)
        {
            info.难度已解锁效果 = 源信息.难度已解锁效果;
        }
        if (info.难度选中效果 == null)
        {
            info.难度选中效果 = 源信息.难度选中效果;
        }
    }

    /// <summary>
    /// Turns the spawned tomb boss into an extreme legendary BOSS at the fixed level of the current
    /// difficulty. Skills and attributes are built, and base stats cached, before the tomb template
    /// is computed from them. Afterwards damage is halved, defence ×1.5 and HP ×2 over the
    /// template: a template HP of 1,000,000 becomes 2,000,000, with HP and MP filled to their
    /// maximums.
    /// </summary>
    private void 配置古神BOSS(GameObject bossObj, 古神BOSS项 item)
    {
        Monster e = bossObj != null ? bossObj.GetComponent<Monster>() : null;
        if (e == null)
        {
            return;
        }

        传奇BOSS基类 传奇 = bossObj.GetComponent<传奇BOSS基类>();
        int 等级 = 古神极境等级[Mathf.Clamp(当前古神难度索引, 0, 古神极境等级.Length - 1)];
        e.类型 = character.角色类型.BOSS;
        e.角色队伍 = character.队伍.怪物;
        e.是挑战BOSS = false;
        e.是传奇BOSS = true;
        e.传奇难度 = 6;
        e.传奇极境模式 = true;
        e.传奇极境档位 = 10;
        e.level = 等级;
        e.重置传奇掉落结算标记();
        if (传奇 != null)
        {
            传奇.选择难度 = 6;
            传奇.是极境模式 = true;
            传奇.极境等级 = 等级;
            传奇.极境档位 = 10;
            传奇.数值强度倍率 = 1f;
            传奇.机制伤害倍率 = 1f;
            传奇.机制频率倍率 = 1f;
            传奇.极境复活次数上限 = 3;
            传奇.应用极境运行时配置(true);
            传奇.应用传奇难度修正(1.38f, 1.22f, 1.36f);
        }
        e.实例化技能();
        e.初始化属性();
        e.允许行为 = true;
        e.状态 = 角色状态.闲置;
        e.变成BOSS();
        e.缓存传奇挑战基础属性();

        古神BOSS基类 古神 = bossObj.GetComponent<古神BOSS基类>();
        if (古神 != null)
        {
            古神.重置古神运行时状态();
            古神.应用古神墓地运行时配置(当前古神难度索引);
        }
        // The display name comes from the tomb script when present, and otherwise from the
        // legendary type set on the card.
        e.Cname = 古神 != null ? 古神.获取显示名() : 获取传奇BOSS名(item.Boss类型);
        long baseHp = Math.Max(1L, e.获取有效最大生命());
        long baseMp = Math.Max(1L, e.true_mp);
        long basePhysMax = Math.Max(1L, e.true_最大物理伤害);
        long basePhysMin = Math.Max(1L, e.true_最小物理伤害);
        long baseMagicMax = Math.Max(1L, e.true_最大魔法伤害);
        long baseMagicMin = Math.Max(1L, e.true_最小魔法伤害);
        long baseDef = Math.Max(1L, e.true_防御);
        float 数值倍率 = 传奇 != null ? Mathf.Max(1f, 传奇.数值强度倍率) : 0f;
        传奇BOSSUI.传奇数值模板 模板 = 传奇BOSSUI.计算古神BOSS极境数值(
            baseHp, baseMp, basePhysMax, basePhysMin, baseMagicMax, baseMagicMin, baseDef, 等级, 当前古神难度索引, 数值倍率);
        e.true_mp = 模板.最大法力;
        e.true_maxMP = e.true_mp;
        e.true_最大物理伤害 = (long)(模板.最大物伤 * 0.5);
        e.true_最小物理伤害 = (long)(模板.最小物伤 * 0.5);
        e.true_最大魔法伤害 = (long)(模板.最大魔伤 * 0.5);
        e.true_最小魔法伤害 = (long)(模板.最小魔伤 * 0.5);
        e.true_防御 = (long)(模板.防御 * 1.5);
        e.防御 = e.true_防御;
        e.true_maxHP = (long)(模板.有效最大生命 * 2.0);
        e.true_hp = e.true_maxHP;
        e.true_maxMP = 模板.最大法力;
        e.true_mp = e.true_maxMP;
        e.应用BOSS外观设置();
        e.是挑战BOSS = false;
    }

    /// <summary>
    /// Matches the spawned object by reference or by name without "(Clone)". It then falls back to
    /// the selected boss and finally to the first card with a prefab, and returns null only when
    /// nothing is bound.
    /// </summary>
    private 古神BOSS项 获取古神BOSS项(GameObject bossObj)
    {
        if (bossObj == null || 古神BOSS == null)
        {
            return null;
        }

        string bossName = bossObj.name.Replace("(Clone)", string.Empty).Trim();
        for (int i = 0; i < 古神BOSS.Length; i++)
        {
            古神BOSS项 item = 古神BOSS[i];
            if (item == null || item.Boss预制体 == null)
            {
                continue;
            }

            if (item.Boss预制体 == bossObj || item.Boss预制体.name == bossName)
            {
                return item;
            }
        }

        int selectedIndex = 当前古神Boss索引;
        if (selectedIndex >= 0 && selectedIndex < 古神BOSS.Length)
        {
            return 古神BOSS[selectedIndex];
        }

        for (int i = 0; i < 古神BOSS.Length; i++)
        {
            if (古神BOSS[i]?.Boss预制体 != null)
            {
                return 古神BOSS[i];
            }
        }

        return null;
    }

    private void 自动补引用()
    {
        if (地图UI == null)
        {
            地图UI = GetComponentInParent<地图>(true);
        }
    }

    /// <summary>
    /// Wires every entry, close, difficulty and boss-card button, and attaches hover tips. Loop
    /// indices are copied into locals because a for-loop variable captured by a lambda is shared by
    /// all iterations.
    /// </summary>
    private void 绑定按钮()
    {
        绑定地图入口按钮();
        绑定Button(返回地球按钮, Click_返回地球);
        绑定Button(创世塔按钮, Click_进入创世塔);
        绑定Button(法则神殿按钮, Click_进入法则神殿);
        绑定Button(古神墓地按钮, Click_打开古神墓地);
        绑定Button(伊甸园按钮, Click_进入伊甸园);
        绑定Button(镜世界按钮, Click_进入镜世界);
        绑定Button(南天门按钮, Click_进入南天门);
        绑定Button(花果山按钮, Click_进入花果山);
        绑定Button(彩虹桥按钮, Click_进入彩虹桥);
        绑定Button(阿斯加德按钮, Click_进入阿斯加德);
        绑定Button(古神墓地关闭按钮, Click_关闭古神墓地);
        绑定悬停(创世塔按钮, "创世塔介绍", 外域副本.法则神殿);
        绑定悬停(法则神殿按钮, "法则神殿介绍", 外域副本.法则神殿);
        绑定悬停(古神墓地按钮, "古神墓地介绍", 外域副本.法则神殿);
        绑定悬停(伊甸园按钮, "伊甸园介绍", 外域副本.伊甸园);
        绑定悬停(镜世界按钮, "镜世界介绍", 外域副本.镜世界);
        绑定悬停(南天门按钮, "南天门介绍", 外域副本.南天门);
        绑定悬停(花果山按钮, "花果山介绍", 外域副本.花果山);
        绑定悬停(彩虹桥按钮, "彩虹桥介绍", 外域副本.彩虹桥);
        绑定悬停(阿斯加德按钮, "阿斯加德介绍", 外域副本.阿斯加德);
        for (int i = 0; i < 古神难度按钮.Length; i++)
        {
            int index = i;
            绑定Button(古神难度按钮[i], () => 选择古神难度(index));
        }

        for (int i = 0; i < 古神BOSS.Length; i++)
        {
            int index = i;
            if (古神BOSS[i] != null)
            {
                绑定古神BOSS项按钮(index);
                绑定Button(古神BOSS[i].挑战按钮, () => 挑战古神BOSS(index));
            }
        }

        按钮已绑定 = true;
    }

    /// <summary>
    /// After the button captions are set, the difficulty buttons are restyled from the stored tomb
    /// record.
    /// </summary>
    private void 刷新静态文本()
    {
        设置按钮文本(创世塔按钮, "");
        设置按钮文本(法则神殿按钮, "");
        设置按钮文本(古神墓地按钮, "");
        设置按钮文本(伊甸园按钮, "");
        设置按钮文本(镜世界按钮, "");
        设置按钮文本(南天门按钮, "");
        设置按钮文本(花果山按钮, "");
        设置按钮文本(彩虹桥按钮, "");
        设置按钮文本(阿斯加德按钮, "");
        设置按钮文本(返回地球按钮, "");
        选择古神难度(古神墓地难度选择记录 - 1);
    }

    private static void 设置按钮文本(Button button, string key)
    {
        if (button == null)
        {
            return;
        }
        TextMeshProUGUI txt = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (txt != null)
        {
            txt.text = 取翻译(key);
        }
    }

    /// <summary>
    /// Adds the hover component only when the button lacks one and points it at this manager with a
    /// description key and dungeon type.
    /// </summary>
    private void 绑定悬停(Button button, string key, 外域副本 副本 = 外域副本.法则神殿)
    {
        if (button == null)
        {
            return;
        }
        外域副本提示 hover = button.GetComponent<外域副本提示>();
        if (hover == null)
        {
            hover = button.gameObject.AddComponent<外域副本提示>();
        }
        hover.管理 = this;
        hover.描述Key = key;
        hover.副本类型 = 副本;
    }

    /// <summary>
    /// The same field serves several maps, told apart by GameObject name: 东方大陆按钮 and 诸神黄昏按钮 are
    /// redirected to their panels, the domain button opens this panel, and any other button loses
    /// the open-domain listener.
    /// </summary>
    private void 绑定地图入口按钮()
    {
        if (外域按钮 == null)
        {
            return;
        }

        string buttonName = 外域按钮.gameObject.name;
        if (buttonName == "东方大陆按钮")
        {
            外域按钮.onClick.RemoveListener(Click_打开外域);
            绑定Button(外域按钮, Click_打开东方大陆);
            return;
        }

        if (buttonName == "诸神黄昏按钮")
        {
            外域按钮.onClick.RemoveListener(Click_打开外域);
            绑定Button(外域按钮, Click_打开诸神黄昏);
            return;
        }

        if (gameObject.name == "外域" || buttonName == "外域按钮")
        {
            绑定Button(外域按钮, Click_打开外域);
            return;
        }

        外域按钮.onClick.RemoveListener(Click_打开外域);
    }

    private static void 绑定Button(Button button, UnityEngine.Events.UnityAction action)
    {
        if (button == null || action == null)
        {
            return;
        }

        // 已在 Inspector 中持久绑定同一方法时不再重复添加；否则先移除再添加，避免重复监听。
        if (存在持久监听(button, action.Target, action.Method.Name))
        {
            return;
        }

        button.onClick.RemoveListener(action);
        button.onClick.AddListener(action);
    }

    /// <summary>
    /// Compares by target object and method name only, so an inspector binding to the same method
    /// counts even when arguments differ.
    /// </summary>
    private static bool 存在持久监听(Button button, object target, string methodName)
    {
        if (button == null || target == null || string.IsNullOrEmpty(methodName))
        {
            return false;
        }

        for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
        {
            if (button.onClick.GetPersistentTarget(i) == target
                && button.onClick.GetPersistentMethodName(i) == methodName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Makes the selected index valid first, so exactly one card, or none, gets the outline while
    /// names, descriptions and portraits are refreshed.
    /// </summary>
    private void 刷新古神BOSS项()
    {
        if (古神BOSS == null)
        {
            return;
        }

        确保当前古神Boss索引有效();
        Debug.Log($"[古神BOSS] 刷新古神BOSS项: 当前古神Boss索引={当前古神Boss索引}, 数组长度={古神BOSS.Length}");

        for (int i = 0; i < 古神BOSS.Length; i++)
        {
            古神BOSS项 item = 古神BOSS[i];
            if (item == null)
            {
                continue;
            }

            if (item.名称 != null)
            {
                item.名称.text = 获取古神BOSS名(item);
            }
            if (item.介绍 != null)
            {
                item.介绍.text = 获取古神BOSS介绍(item);
            }
            if (item.立绘 != null)
            {
                item.立绘.sprite = 获取BossSprite(item.Boss预制体);
                item.立绘.enabled = item.立绘.sprite != null;
                item.立绘.preserveAspect = true;
            }
            刷新古神BOSS项选中描边(item, i == 当前古神Boss索引);
        }
    }

    /// <summary>
    /// Ignores indices without a prefab. A valid pick makes the tomb current and clamps the
    /// difficulty index to that boss's unlock (unlock 2 limits the index to 0..1). It restyles
    /// difficulties and cards, then clears the EventSystem selection.
    /// </summary>
    private void 选择古神BOSS(int 索引, bool 播放音效 = true)
    {
        var es = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
        Debug.Log($"[古神BOSS] 选择古神BOSS被调用: 索引={索引}, EventSystem当前选中={es?.name ?? "null"}(id={es?.GetInstanceID()}), 调用堆栈:\n{UnityEngine.StackTraceUtility.ExtractStackTrace()}");

        if (古神BOSS == null || 索引 < 0 || 索引 >= 古神BOSS.Length)
        {
            Debug.Log($"[古神BOSS] 选择失败: 数组为null或索引{索引}越界");
            return;
        }

        古神BOSS项 item = 古神BOSS[索引];
        if (item == null || item.Boss预制体 == null)
        {
            Debug.Log($"[古神BOSS] 选择失败: 古神BOSS[{索引}] item或Boss预制体为null");
            return;
        }

        if (播放音效)
        {
            声音.Instance?.播放UI按钮();
        }
        当前古神Boss索引 = 索引;
        当前副本 = 外域副本.古神墓地;
        当前法则 = 法则类型.无;
        int unlock = 获取古神难度解锁(索引);
        当前古神难度索引 = Mathf.Clamp(当前古神难度索引, 0, Mathf.Max(0, unlock - 1));
        古神墓地难度选择记录 = 当前古神难度索引 + 1;
        选择古神难度(当前古神难度索引);
        刷新古神BOSS项();
        if (UnityEngine.EventSystems.EventSystem.current != null)
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Keeps a valid selection; otherwise picks the first card with a prefab, or -1 when none has
    /// one.
    /// </summary>
    private void 确保当前古神Boss索引有效()
    {
        if (古神BOSS == null || 古神BOSS.Length == 0)
        {
            当前古神Boss索引 = -1;
            return;
        }

        if (当前古神Boss索引 >= 0 && 当前古神Boss索引 < 古神BOSS.Length
            && 古神BOSS[当前古神Boss索引] != null
            && 古神BOSS[当前古神Boss索引].Boss预制体 != null)
        {
            return;
        }

        for (int i = 0; i < 古神BOSS.Length; i++)
        {
            if (古神BOSS[i] != null && 古神BOSS[i].Boss预制体 != null)
            {
                当前古神Boss索引 = i;
                return;
            }
        }

        当前古神Boss索引 = -1;
    }

    /// <summary>
    /// Turns off every inspector (persistent) listener and removes runtime ones, so a card click
    /// runs only 选择古神BOSS for its own index.
    /// </summary>
    private void 绑定古神BOSS项按钮(int 索引)
    {
        if (古神BOSS == null || 索引 < 0 || 索引 >= 古神BOSS.Length)
        {
            Debug.Log($"[古神BOSS] 绑定按钮失败: 数组为null或索引{索引}越界");
            return;
        }

        Button btn = 获取古神BOSS项按钮(古神BOSS[索引]);
        if (btn == null)
        {
            Debug.Log($"[古神BOSS] 绑定按钮失败: 古神BOSS[{索引}].项按钮 为null，请在Inspector中拖入Button");
            return;
        }

        int persistentCount = btn.onClick.GetPersistentEventCount();
        if (persistentCount > 0)
        {
            Debug.Log($"[古神BOSS] 古神BOSS[{索引}].项按钮 存在{persistentCount}个persistent事件，已禁用");
        }
        for (int pi = 0; pi < persistentCount; pi++)
        {
            btn.onClick.SetPersistentListenerState(pi, UnityEngine.Events.UnityEventCallState.Off);
        }

        int index = 索引;
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() => 选择古神BOSS(index));
        Debug.Log($"[古神BOSS] 绑定按钮成功: 古神BOSS[{索引}].项按钮={btn.gameObject.name}, 路径={GetHierarchyPath(btn.transform)}, instanceID={btn.GetInstanceID()}");
    }

    /// <summary>
    /// Builds a slash-separated path from the root down to the transform, used only in log text.
    /// </summary>
    private static string GetHierarchyPath(Transform t)
    {
        string path = t.name;
        while (t.parent != null)
        {
            t = t.parent;
            path = t.name + "/" + path;
        }
        return path;
    }

    private Button 获取古神BOSS项按钮(古神BOSS项 item)
    {
        if (item == null)
        {
            return null;
        }

        // 只使用 Inspector 中指定的项按钮作为 BOSS 卡片的点击入口。
        return item.项按钮;
    }

    /// <summary>
    /// Selected cards get the outline material when one is available. Deselected cards get back the
    /// material recorded before their first outline, or null when none was recorded.
    /// </summary>
    private void 刷新古神BOSS项选中描边(古神BOSS项 item, bool 选中)
    {
        Image bg = 获取古神BOSS项底图(item);
        if (bg == null)
        {
            string itemName = (item != null && item.项 != null) ? item.项.name : "null";
            string bgName = (item != null && item.项目底图 != null) ? item.项目底图.gameObject.name : "null";
            Debug.Log($"[古神BOSS] 刷新描边: 项目底图为null! item.项={itemName}, item.项目底图={bgName}");
            return;
        }

        // 默认材质只在首次记录，取消选中时恢复。
        确保古神BOSS项默认材质已记录(bg);

        Material mat = 获取有效古神BOSS选中描边材质();
        Debug.Log($"[古神BOSS] 刷新描边: image={bg.gameObject.name}, 选中={选中}, mat描边={(mat != null ? mat.name : "null")}, 传奇BOSSUI.Instance={(传奇BOSSUI.Instance != null ? "存在" : "null")}");
        if (选中)
        {
            if (mat != null)
            {
                bg.material = mat;
            }
            else
            {
                Debug.Log("[古神BOSS] 描边材质为null! 古神BOSS选中描边材质和传奇BOSSUI.选中描边材质都未设置");
            }
            return;
        }

        bg.material = (_古神BOSS项默认材质.TryGetValue(bg, out Material defaultMat)) ? defaultMat : null;
    }

    /// <summary>
    /// Prefers the material assigned here and falls back to the legendary BOSS UI's selection
    /// material.
    /// </summary>
    private Material 获取有效古神BOSS选中描边材质()
    {
        if (古神BOSS选中描边材质 != null)
        {
            return 古神BOSS选中描边材质;
        }
        if (传奇BOSSUI.Instance != null)
        {
            return 传奇BOSSUI.Instance.选中描边材质;
        }
        return null;
    }

    private void 确保古神BOSS项默认材质已记录(Image image)
    {
        if (image == null || _古神BOSS项默认材质.ContainsKey(image))
        {
            return;
        }
        Material cur = image.material;
        Material descMat = 获取有效古神BOSS选中描边材质();
        // 若当前已是描边材质（异常残留），不能当作原始材质记录，退到 shared 默认。
        if (descMat != null && cur == descMat)
        {
            cur = null;
        }
        _古神BOSS项默认材质[image] = cur;
    }

    private Image 获取古神BOSS项底图(古神BOSS项 item)
    {
        return item != null ? item.项目底图 : null;
    }

    private void 隐藏外域界面()
    {
        隐藏提示();
        if (古神墓地BOSS界面 != null)
        {
            古神墓地BOSS界面.SetActive(false);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Appends only the first non-empty source and then stops; null and empty sources are skipped,
    /// so the later lists act as fallbacks.
    /// </summary>
    private static void 添加外域刷怪表(List<GameObject> target, params List<GameObject>[] sources)
    {
        foreach (List<GameObject> source in sources)
        {
            if (source == null || source.Count == 0)
            {
                continue;
            }
            target.AddRange(source);
            if (target.Count > 0)
            {
                return;
            }
        }
    }

    private static bool 是外域敌人(character 目标)
    {
        return 当前是外域普通副本() && 目标 != null && 目标.角色队伍 == character.队伍.怪物;
    }

    /// <summary>
    /// Includes inactive children, so benched or hidden mercenaries still count; only player-team
    /// characters of level 2000 or more are added.
    /// </summary>
    private static void 统计满足等级佣兵(Transform root, HashSet<character> 已计数)
    {
        if (root == null || 已计数 == null)
        {
            return;
        }

        character[] items = root.GetComponentsInChildren<character>(true);
        for (int i = 0; i < items.Length; i++)
        {
            character c = items[i];
            if (c == null)
            {
                continue;
            }
            if (c.角色队伍 != character.队伍.玩家)
            {
                continue;
            }
            if (c.level < 2000)
            {
                continue;
            }
            已计数.Add(c);
        }
    }

    /// <summary>
    /// Returns the key itself when the translation is empty or equals the key, so missing entries
    /// stay readable.
    /// </summary>
    private static string 取翻译(string key)
    {
        string translated = LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(translated) && translated != key)
        {
            return translated;
        }
        return key;
    }

    /// <summary>
    /// Unknown or unlisted types fall back to the 大肌霸龙 name key.
    /// </summary>
    private static string 获取传奇BOSS名(传奇BOSSUI.传奇BOSS类型 type)
    {
        string key;
        switch (type)
        {
            case 传奇BOSSUI.传奇BOSS类型.悲伤小丑:
                key = "传奇BOSS_悲伤小丑";
                break;
            case 传奇BOSSUI.传奇BOSS类型.毒蛛王:
                key = "传奇BOSS_毒蛛王";
                break;
            case 传奇BOSSUI.传奇BOSS类型.医生:
                key = "传奇BOSS_医生";
                break;
            case 传奇BOSSUI.传奇BOSS类型.深红女爵:
                key = "传奇BOSS_深红女爵";
                break;
            case 传奇BOSSUI.传奇BOSS类型.虚空之主:
                key = "传奇BOSS_虚空之主";
                break;
            case 传奇BOSSUI.传奇BOSS类型.巫女:
                key = "传奇BOSS_巫女";
                break;
            case 传奇BOSSUI.传奇BOSS类型.恐怖小鹿:
                key = "传奇BOSS_恐怖小鹿";
                break;
            default:
                key = "传奇BOSS_大肌霸龙";
                break;
        }
        return 取翻译(key);
    }

    private static string 获取古神BOSS名(古神BOSS项 item)
    {
        古神BOSS基类 脚本 = item?.Boss预制体 != null ? item.Boss预制体.GetComponent<古神BOSS基类>() : null;
        return 脚本 != null ? 脚本.获取显示名() : 获取传奇BOSS名(item != null ? item.Boss类型 : 传奇BOSSUI.传奇BOSS类型.深红女爵);
    }

    /// <summary>
    /// Order: the tomb script's own text, then the card's translated description key, then the
    /// generic extreme-challenge warning.
    /// </summary>
    private static string 获取古神BOSS介绍(古神BOSS项 item)
    {
        if (item == null)
        {
            return 取翻译("传奇BOSS_极境挑战警告");
        }
        古神BOSS基类 脚本 = item.Boss预制体 != null ? item.Boss预制体.GetComponent<古神BOSS基类>() : null;
        if (脚本 != null)
        {
            return 脚本.获取介绍文本(item.介绍Key);
        }
        string translated2 = LocalizationManager.GetTranslation(item.介绍Key, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(translated2) && translated2 != item.介绍Key)
        {
            return translated2;
        }
        return 取翻译("传奇BOSS_极境挑战警告");
    }

    /// <summary>
    /// Uses the sprite of the renderer with the highest sorting order, counting inactive children;
    /// on a tie the later renderer wins because of &gt;=.
    /// </summary>
    private static Sprite 获取BossSprite(GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }
        SpriteRenderer[] renderers = prefab.GetComponentsInChildren<SpriteRenderer>(true);
        Sprite best = null;
        int sortingOrder = int.MinValue;
        for (int i = 0; i < renderers.Length; i++)
        {
            SpriteRenderer r = renderers[i];
            if (r == null || r.sprite == null)
            {
                continue;
            }
            if (r.sortingOrder >= sortingOrder)
            {
                sortingOrder = r.sortingOrder;
                best = r.sprite;
            }
        }
        return best;
    }

    private static long SafeMultiply(long value, double multiplier)
    {
        if (multiplier <= 0d)
        {
            return 1;
        }

        double result = Math.Max(1d, Math.Max(1, value) * multiplier);
        if (double.IsNaN(result) || double.IsInfinity(result) || result >= long.MaxValue)
        {
            return long.MaxValue;
        }

        return Math.Max(1L, (long)Math.Round(result));
    }

    [Serializable]
    public class 古神BOSS项
    {
        public GameObject 项;
        public Button 项按钮;
        public Image 项目底图;
        public Image 立绘;
        public TextMeshProUGUI 名称;
        public TextMeshProUGUI 介绍;
        public Button 挑战按钮;
        public GameObject Boss预制体;
        public 传奇BOSSUI.传奇BOSS类型 Boss类型 = 传奇BOSSUI.传奇BOSS类型.深红女爵;
        public string 介绍Key = "传奇BOSS_极境挑战警告";
    }

    public enum 外域副本
    {
        无,
        创世塔,
        法则神殿,
        古神墓地,
        伊甸园,
        镜世界,
        南天门,
        花果山,
        彩虹桥,
        阿斯加德
    }

    /// <summary>
    /// 获取法则(int) casts 1..7 to this enum, so 无 must stay 0 and the seven rules must keep this
    /// order.
    /// </summary>
    public enum 法则类型
    {
        无,
        防御法则,
        空间法则,
        时间法则,
        物理法则,
        魔法法则,
        贪婪法则,
        污染法则
    }
}
