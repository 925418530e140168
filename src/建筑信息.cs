/*
 * Drives the shared building info panel for two kinds of building. One is the scene-based 建筑项,
 * picked directly or by 家园UI's selected index; the other is a 家园系统.建筑槽 backed by a 建筑配置. 刷新建筑信息
 * and 刷新建筑信息_新版 fill the same labels, upgrade-cost lines, resident slots and expedition grid, and
 * they record which kind is active in 当前建筑槽 and the static 最近新版槽位. The upgrade, demolish and
 * deploy handlers read that state to choose their path. The character picker gathers characters
 * from the 玩家层, 复活区 and 待战区 layers, sorts them and shows them in pages of 14.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using I2.Loc;
using 家园系统;


/// <summary>
/// A single MonoBehaviour holds both the panel's display and its actions. A non-null 当前建筑槽 means
/// the panel is showing a 建筑槽; null means it falls back to the 建筑项 path.
/// </summary>
public class 建筑信息 : MonoBehaviour
{
    /// <summary>
    /// 最近打开的新版建筑槽（用于旧气泡新建筑系统共享面板）
    /// </summary>
    public static 家园系统.建筑槽 最近新版槽位;

    /// <summary>
    /// Inspector references from here on are used without null checks in most refresh paths, so
    /// leaving any unassigned throws when the panel refreshes.
    /// </summary>
    public Image 图标;
    public TextMeshProUGUI 名称;
    public TextMeshProUGUI 等级;
    public TextMeshProUGUI 建筑功能;
    public TextMeshProUGUI 入住条件;
    public TextMeshProUGUI 入住好处;
    public TextMeshProUGUI 晋级要求1;
    public TextMeshProUGUI 晋级要求2;
    public Transform 入住容器;
    public GameObject 选择角色ui;
    public Transform 选择角色容器;
    public 家园UI 家园UI;
    public Image 升级材料图标;
    public TextMeshProUGUI 升级材料名文本;
    public GameObject 入住_选择_角色项;
    public 入驻角色项 当前选择入驻角色项;
    public character 当前入驻角色项_角色;
    public int 当前选择角色索引;
    public GameObject 拆除_提示;
    public TextMeshProUGUI 返还金币文本;
    public 建筑项 当前选择建筑;
    public GameObject 选择远征UI;
    public GameObject 选择种植物UI;
    public Sprite 解锁远征材质;
    public Sprite 未解锁远征材质;
    public TextMeshProUGUI 当前页数文本;
    public GameObject 左按钮;
    public GameObject 右按钮;
    public Sprite 左灰色;
    public Sprite 右灰色;
    public Sprite 左正常;
    public Sprite 右正常;
    /// <summary>
    /// Zero-based page of the character picker. 刷新选择角色 clamps it into [0, 总页数-1], and the
    /// picker-closing and sort handlers reset it to 0.
    /// </summary>
    public int 当前页索引 = 0;
    private int 总页数 = 1;
    /// <summary>
    /// Page size for the picker. With 30 characters, CeilToInt(30/14f) gives 3 pages, and page
    /// index 2 shows list entries 28 and 29.
    /// </summary>
    private const int 每页角色数量 = 14;
    public GameObject 升级按钮;

    // ==================== 出征按钮 ====================
    [Header("出战按钮")]
    public UnityEngine.UI.Button 出战按钮;
    public UnityEngine.Sprite 出战按钮可用材质;
    public UnityEngine.Sprite 出战按钮禁用材质;
    /// <summary>
    /// Guards 自动绑定子面板按钮. OnEnable runs on every activation, and without this flag each activation
    /// would add another copy of the same onClick listeners.
    /// </summary>
    private bool _已绑定子面板按钮 = false;

    // 角色列表排序方式
    public enum 角色排序方式
    {
        品质,
        等级,
        职业
    }

    /// <summary>
    /// Read by the picker's sort comparator. Each sort button sets it and resets paging.
    /// </summary>
    [HideInInspector] public 角色排序方式 当前排序方式 = 角色排序方式.品质;

    // 排序按钮引用
    public UnityEngine.UI.Button 排序按钮_品质;
    public UnityEngine.UI.Button 排序按钮_等级;
    public UnityEngine.UI.Button 排序按钮_职业;
    public UnityEngine.Sprite 排序按钮选中;
    public UnityEngine.Sprite 排序按钮未选中;
    /// <summary>
    /// Set only by 刷新建筑信息_新版 and cleared by 刷新建筑信息 and the 建筑槽 demolish path. The action handlers
    /// restore it from 最近新版槽位 when it is null.
    /// </summary>
    [HideInInspector] public 建筑槽 当前建筑槽;
    public Transform 远征容器;

    /// <summary>
    /// Moves one page back only when a previous page exists, then rebuilds the picker so the new
    /// index is clamped and rendered.
    /// </summary>
    public void click_左()
    {
        if (当前页索引 > 0 && 总页数 > 1)
        {
            声音.Instance?.播放UI按钮();
            当前页索引--;
            刷新选择角色();
        }
    }

    public void click_右()
    {
        if (当前页索引 < 总页数 - 1 && 总页数 > 1)
        {
            声音.Instance?.播放UI按钮();
            当前页索引++;
            刷新选择角色();
        }
    }

    /// <summary>
    /// 按品质排序按钮点击
    /// </summary>
    public void click_排序_品质()
    {
        声音.Instance?.播放UI按钮();
        当前排序方式 = 角色排序方式.品质;
        当前页索引 = 0;
        刷新排序按钮状态();
        刷新选择角色();
    }

    /// <summary>
    /// 按等级排序按钮点击
    /// </summary>
    public void click_排序_等级()
    {
        声音.Instance?.播放UI按钮();
        当前排序方式 = 角色排序方式.等级;
        当前页索引 = 0;
        刷新排序按钮状态();
        刷新选择角色();
    }

    /// <summary>
    /// 按职业排序按钮点击
    /// </summary>
    public void click_排序_职业()
    {
        声音.Instance?.播放UI按钮();
        当前排序方式 = 角色排序方式.职业;
        当前页索引 = 0;
        刷新排序按钮状态();
        刷新选择角色();
    }

    /// <summary>
    /// 刷新排序按钮选中状态（高亮当前选中的排序方式）
    /// </summary>
    private void 刷新排序按钮状态()
    {
        // Both sprites must be assigned for highlighting. Each assigned button is expected to
        // carry an Image, because GetComponent<Image>() is dereferenced directly.
        if (排序按钮选中 == null || 排序按钮未选中 == null) return;

        if (排序按钮_品质 != null)
        {
            var img = 排序按钮_品质.GetComponent<Image>();
            img.sprite = 当前排序方式 == 角色排序方式.品质 ? 排序按钮选中 : 排序按钮未选中;
        }
        if (排序按钮_等级 != null)
        {
            var img = 排序按钮_等级.GetComponent<Image>();
            img.sprite = 当前排序方式 == 角色排序方式.等级 ? 排序按钮选中 : 排序按钮未选中;
        }
        if (排序按钮_职业 != null)
        {
            var img = 排序按钮_职业.GetComponent<Image>();
            img.sprite = 当前排序方式 == 角色排序方式.职业 ? 排序按钮选中 : 排序按钮未选中;
        }
    }

    // ==================== 本地化辅助方法 ====================

    /// <summary>
    /// 获取本地化字符串,失败返回空字符串
    /// </summary>
    private static string L(string key)
    {
        // A lookup counts as found only when it is non-empty and differs from the key itself. A
        // result equal to the key is treated as a miss, so callers never show a raw key.
        string result = I2.Loc.LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(result) && result != key)
            return result;
        return string.Empty;
    }

    /// <summary>
    /// 获取本地化字符串,失败返回 fallback
    /// </summary>
    private static string LOr(string key, string fallback)
    {
        string result = I2.Loc.LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(result) && result != key)
            return result;
        return fallback;
    }

    /// <summary>
    /// 尝试获取本地化字符串,失败返回 null
    /// </summary>
    private static string TOrNull(string key)
    {
        string result = I2.Loc.LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(result) && result != key)
            return result;
        return null;
    }

    /// <summary>
    /// 翻译优先: 先按原始值查翻译,再按"家园_"前缀查
    /// 返回 UI 面板显示文本
    /// </summary>
    private static string 文本或家园键(string raw)
    {
        // Blank or whitespace-only input yields an empty label rather than a lookup.
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

        // The trimmed value is tried first as its own key, then with the "家园_" prefix; for input "
        // X " that means "X" and then "家园_X". If neither translates, the result is empty, so
        // config values never reach the UI untranslated.
        string normalizedRaw = raw.Trim();

        // 先按原始值查找
        {
            string t = TOrNull(normalizedRaw);
            if (!string.IsNullOrEmpty(t)) return t;
        }

        // 再按"家园_"前缀查找
        {
            string t = TOrNull("家园_" + normalizedRaw);
            if (!string.IsNullOrEmpty(t)) return t;
        }

        // 查不到直接隐藏，避免把内部配置值漏到 UI 上
        return string.Empty;
    }

    /// <summary>
    /// 远征描述: 用场景枚举名构建本地化键
    /// </summary>
    private static string 远征描述键(战斗画面.场景 场景)
    {
        // The key is built from the enum name of 场景 and is fed to LOr, with 远征描述回退 as its
        // fallback.
        return $"家园新版_远征营帐_描述_{场景}";
    }

    /// <summary>
    /// 远征描述回退: 用地图本地化键 + 产出类型本地化名拼出可读句子
    /// </summary>
    private static string 远征描述回退(远征选择项 场景项, int 间隔分钟, int 产出值)
    {
        // The map name falls back to the raw enum name when no "地图_" translation exists. The
        // returned sentence already contains the interval, amount and output name, so it needs no
        // format arguments.
        string 场景名 = LOr("地图_" + 场景项.场景.ToString(), 场景项.场景.ToString());
        string 产出名 = 家园系统.家园本地化.产出类型名((家园系统.建筑产出类型)场景项.产出);
        return $"{场景名}：每{间隔分钟}分钟产出{产出值}{产出名}";
    }

    /// <summary>
    /// 升级材料: 用枚举名构建本地化键
    /// </summary>
    private static string 升级材料名(建筑项.升级材料类型 类型)
    {
        // Same hit rule as L: a missing "资源_" translation gives an empty material label.
        string key = "资源_" + 类型.ToString();
        string result = I2.Loc.LocalizationManager.GetTranslation(key);
        if (!string.IsNullOrEmpty(result) && result != key)
            return result;
        return string.Empty;
    }

    /// <summary>
    /// Resident-slot widgets cached from 入住容器's children in child order. Index 0 maps to the first
    /// resident, and 获取槽位序号 returns indices into this list.
    /// </summary>
    private readonly List<入驻角色项> 槽位列表 = new();
    public Color 远征高亮颜色 = new Color(1f, 0.9f, 0.5f, 1f);
    public Color 远征正常颜色 = Color.white;

    /// <summary>
    /// The order matters: the picker is closed and paging reset, the slot list is rebuilt from the
    /// current children, and then buttons are bound once.
    /// </summary>
    private void OnEnable()
    {
        关闭选择角色UI();
        初始化槽位列表();
        自动绑定子面板按钮();
    }

    /// <summary>
    /// The explicitly chosen 建筑项 wins. Otherwise the building is read from 家园UI's container by its
    /// selected index, and null is returned when the UI, the container or an in-range index is
    /// unavailable.
    /// </summary>
    private 建筑项 获取当前旧版建筑_安全()
    {
        if (当前选择建筑 != null)
        {
            return 当前选择建筑;
        }

        if (家园UI == null || 家园UI.建筑容器 == null)
        {
            return null;
        }

        // An index outside [0, childCount) means nothing is selected, so null is returned instead
        // of letting GetChild throw.
        int index = 家园UI.选择建筑索引;
        if (index < 0 || index >= 家园UI.建筑容器.childCount)
        {
            return null;
        }

        return 家园UI.建筑容器.GetChild(index).GetComponent<建筑项>();
    }

    /// <summary>
    /// 自动绑定子面板关闭和拆除提示按钮（按名称匹配）
    /// </summary>
    private void 自动绑定子面板按钮()
    {
        // The flag is set before binding, so a partial failure below still prevents a second
        // binding pass.
        if (_已绑定子面板按钮) return;
        _已绑定子面板按钮 = true;

        // 检测关闭按钮（支持 选择角色ui 引用被清空时的回退查找）
        Transform 选择角色根 = 选择角色ui != null ? 选择角色ui.transform : this.transform.Find("框/选择角色");
        // Close buttons under this 角色属性 node hide only that sub-panel; every other matching button
        // closes the whole picker.
        Transform 角色属性面板 = this.transform.Find("框/选择角色/角色列表/角色属性");
        if (选择角色根 != null)
        {
            // Passing true includes inactive buttons, so buttons on currently hidden sub-panels
            // are bound as well.
            UnityEngine.UI.Button[] buttons = 选择角色根.GetComponentsInChildren<UnityEngine.UI.Button>(true);
            foreach (UnityEngine.UI.Button btn in buttons)
            {
                if (btn == null) continue;
                string name = btn.name;
                // Matching is by substring of the GameObject name, and a button can match only one
                // of the two branches below.
                if (name.Contains("关闭") || name.Contains("返回") || name.Contains("取消"))
                {
                    // 区分：属性面板内的关闭只关闭属性面板，选择角色面板内的关闭关闭整个子面板
                    if (角色属性面板 != null && btn.transform.IsChildOf(角色属性面板))
                    {
                        btn.onClick.AddListener(() =>
                        {
                            if (角色属性面板 != null) 角色属性面板.gameObject.SetActive(false);
                        });
                    }
                    else
                    {
                        btn.onClick.AddListener(关闭选择角色UI);
                    }
                }
            }
        }

        // 检测拆除提示的确认/取消按钮
        if (拆除_提示 == null) return;

        // In the demolish prompt the cancel-style names are checked first. A button whose name
        // holds both a cancel word and a confirm word is therefore wired to 提示拆除_否.
        UnityEngine.UI.Button[] confirmButtons = 拆除_提示.GetComponentsInChildren<UnityEngine.UI.Button>(true);
        foreach (UnityEngine.UI.Button btn in confirmButtons)
        {
            if (btn == null) continue;
            string name = btn.name;
            // The early return above also skips deploy-button binding when 拆除_提示 is unassigned.
            if (name.Contains("否") || name.Contains("取消") || name.Contains("关闭"))
            {
                btn.onClick.AddListener(提示拆除_否);
            }
            else if (name.Contains("是") || name.Contains("确认"))
            {
                btn.onClick.AddListener(提示拆除_是);
            }
        }

        // 自动绑定出战按钮
        if (出战按钮 == null && 选择角色根 != null)
        {
            // The deploy button is looked up only when none was assigned, at the path "框/出战" under
            // the picker root.
            Transform 出战Tr = 选择角色根.Find("框/出战");
            if (出战Tr != null)
            {
                出战按钮 = 出战Tr.GetComponent<UnityEngine.UI.Button>();
            }
        }
        if (出战按钮 != null)
        {
            // Clearing existing listeners first leaves click_出战 as the only handler, even if one
            // was wired elsewhere.
            出战按钮.onClick.RemoveAllListeners();
            出战按钮.onClick.AddListener(click_出战);
        }
    }

    public void 关闭选择角色UI()
    {
        // Besides hiding the picker, the first child panel is tweened back to anchored Y 0 over
        // 0.2 seconds, and paging is reset to "1/1".
        if (选择角色ui != null) 选择角色ui.SetActive(false);

        Transform panel = transform.childCount > 0 ? transform.GetChild(0) : null;
        RectTransform rect = panel != null ? panel.GetComponent<RectTransform>() : null;
        if (rect != null)
        {
            rect.DOAnchorPosY(0, 0.2f);
        }

        // Resetting here means the next 刷新选择角色 starts on the first page.
        当前页索引 = 0;
        总页数 = 1;
        if (当前页数文本 != null)
        {
            当前页数文本.text = "1/1";
        }
    }
    private void 初始化槽位列表()
    {
        // The list is rebuilt from scratch, and children without an 入驻角色项 are skipped, so list
        // indices can differ from child indices.
        槽位列表.Clear();

        if (入住容器 == null)
            return;

        for (int i = 0; i < 入住容器.childCount; i++)
        {
            入驻角色项 项 = 入住容器.GetChild(i).GetComponent<入驻角色项>();
            if (项 != null)
            {
                槽位列表.Add(项);
            }
        }
    }

    public void 刷新建筑信息()
    {
        // Both sub-panels are hidden first; only the expedition grid is re-shown below, and only
        // for an expedition camp.
        选择远征UI.SetActive(false);
        选择种植物UI.SetActive(false);
        建筑项 当前建筑 = 获取当前旧版建筑_安全();
        if (当前建筑 == null)
        {
            Debug.LogWarning("[建筑信息] 刷新建筑信息失败：未找到旧版当前建筑");
            return;
        }
        // Clearing both 建筑槽 references routes the next upgrade, demolish or deploy click to the
        // 建筑项 path.
        当前建筑槽 = null;
        最近新版槽位 = null;

        // The panel icon copies the sprite from the building's own Image, which must exist.
        图标.sprite = 当前建筑.GetComponent<Image>().sprite;
        名称.text = 建筑项.本地化建筑名(当前建筑.建筑名称);
        等级.text = string.Format("Lv.{0}", 当前建筑.建筑等级);
        当前建筑.获取描述(当前建筑.建筑等级);
        // Level 7 is the cap, and click_升级 refuses at the same bound.
        if (当前建筑.建筑等级 >= 7)
        {
            升级按钮.SetActive(false);
        }
        else
        {
            升级按钮.SetActive(true);
        }

        // Condition and benefit texts go through 文本或家园键, so untranslated config values show as
        // blank.
        建筑功能.text = 家园本地化.建筑功能文本(当前建筑.建筑功能);
        入住条件.text = 文本或家园键(当前建筑.入住条件);
        入住好处.text = 文本或家园键(当前建筑.入住好处);

        // Material types outside the five listed keep whatever icon was shown before.
        switch (当前建筑.升级需求材料)
        {
            case 建筑项.升级材料类型.树枝: 升级材料图标.sprite = 家园UI.树枝图标; break;
            case 建筑项.升级材料类型.松木: 升级材料图标.sprite = 家园UI.松木图标; break;
            case 建筑项.升级材料类型.橡木: 升级材料图标.sprite = 家园UI.橡木图标; break;
            case 建筑项.升级材料类型.胡桃: 升级材料图标.sprite = 家园UI.胡桃图标; break;
            case 建筑项.升级材料类型.银木: 升级材料图标.sprite = 家园UI.银木图标; break;
        }

        if ((UnityEngine.Object)升级材料名文本 != (UnityEngine.Object)null)
        {
            升级材料名文本.text = 升级材料名(当前建筑.升级需求材料);
        }

        // Costs grow as level^1.9. At level 1 the multiplier is 1; at level 2 it is about 3.732,
        // so a base of 100 becomes RoundToInt(373.2) = 373.
        float 等级倍率 = Mathf.Pow(当前建筑.建筑等级, 1.9f);
        int 升级所需材料 = Mathf.RoundToInt(当前建筑.升级需求数量 * 等级倍率);
        int 升级所需金币 = Mathf.RoundToInt(当前建筑.升级金币数量 * 等级倍率);
        // 层级.Instance and its 资源UI must exist here; 获取当前资源数量 returns 0 if the component is
        // missing.
        资源UI 资源管理 = 层级.Instance.资源UI.GetComponent<资源UI>();
        int 当前资源 = 获取当前资源数量(当前建筑.升级需求材料, 资源管理);
        long 当前钻石 = 0L;
        if ((UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null)
        {
            // The diamond count is split into a units part and a billions part. For example, 500
            // and 2 combine to 2,000,000,500, computed as long.
            当前钻石 = GamePlay.Instance.钻石 + GamePlay.Instance.钻石十亿 * 1000000000L;
        }
        // Both flags only colour the requirement lines green or red; the actual spend check
        // happens again in click_升级.
        bool 资源足够 = 当前资源 >= 升级所需材料;
        bool 金币足够 = ((UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null) && GamePlay.Instance.检查钻石余额(升级所需金币);
        设置晋级要求文本(晋级要求1, 升级所需材料, 当前资源, 资源足够);
        设置晋级要求文本(晋级要求2, 升级所需金币, 当前钻石, 金币足够);

        // Resident slots and the deploy button are refreshed from the same building before the
        // expedition grid is drawn.
        刷新入住角色显示();
        刷新出战按钮状态_旧版(当前建筑);
        // Expedition camps are recognised by a substring of the building's name.
        if (当前建筑.建筑名称.Contains("远征营帐"))
        {
            选择远征UI.SetActive(true);

            // Expedition entries unlock by position. At level 3, children 0 to 2 are unlocked and
            // any later ones stay locked with the normal colour.
            for (int i = 0; i < 远征容器.childCount; i++)
            {
                远征选择项 项 = 远征容器.GetChild(i).GetComponent<远征选择项>();
                Image 图 = 远征容器.GetChild(i).GetComponent<Image>();

                // Each child must carry both a 远征选择项 and an Image.
                if (i > 当前建筑.建筑等级 - 1)
                {
                    项.解锁 = false;
                    图.sprite = 未解锁远征材质;
                    图.color = 远征正常颜色;
                }
                else
                {
                    项.解锁 = true;
                    图.sprite = 解锁远征材质;

                    // 判断是否是当前选择的远征地图
                    if (当前建筑.远征场景 != null && 当前建筑.远征场景.场景 == 项.场景)
                    {
                        // Only the unlocked entry whose scene matches the building's chosen 远征场景
                        // is tinted.
                        图.color = 远征高亮颜色;  // 高亮已选择
                    }
                    else
                    {
                        图.color = 远征正常颜色;  // 正常显示
                    }
                }
            }
        }
    }

    /// <summary>
    /// 刷新新版建筑信息面板 — 作为旧版系统共享面板对新版建筑的兼容入口
    /// </summary>
    public void 刷新建筑信息_新版(家园系统.建筑槽 slot)
    {
        // Records the slot in both the instance field and the static field before anything can
        // return, so the action handlers target this slot even when its config is missing.
        当前建筑槽 = slot;
        最近新版槽位 = slot;
        当前选择建筑 = null;
        // Without a config the panel keeps its previous contents.
        家园系统.建筑配置 cfg = slot.获取配置();
        // The sub-panels are not hidden on this early return.
        if (cfg == null) return;

        选择远征UI.SetActive(false);
        选择种植物UI.SetActive(false);

        // 图标
        if ((UnityEngine.Object)cfg.图标 != (UnityEngine.Object)null)
        {
            // The icon source is chosen in order: config icon, then the slot's 建筑图标 sprite, then
            // its 根图片 sprite. If none is set, the previous icon stays.
            图标.sprite = cfg.图标;
        }
        else if ((UnityEngine.Object)slot.建筑图标 != (UnityEngine.Object)null
            && (UnityEngine.Object)slot.建筑图标.sprite != (UnityEngine.Object)null)
        {
            图标.sprite = slot.建筑图标.sprite;
        }
        else if ((UnityEngine.Object)slot.根图片 != (UnityEngine.Object)null
            && (UnityEngine.Object)slot.根图片.sprite != (UnityEngine.Object)null)
        {
            图标.sprite = slot.根图片.sprite;
        }

        // 名称
        名称.text = 家园本地化.建筑名称(cfg);

        // 等级
        等级.text = string.Format("Lv.{0}", slot.等级);
        // The same level-7 cap as the 建筑项 path hides the upgrade button.
        升级按钮.SetActive((slot.等级 < 7));

        // 建筑功能: 优先用翻译资源,其次按类型回退
        if (!string.IsNullOrEmpty(cfg.建筑功能))
        {
            // A non-empty 建筑功能 is localised from the config. Otherwise a generic line is chosen by
            // building type, and other types get an empty label.
            建筑功能.text = 家园本地化.建筑功能(cfg);
        }
        else if (cfg.类型 == 建筑类型枚举.产出)
        {
            建筑功能.text = LOr("家园_补充增益", "补充增益");
        }
        else if (cfg.类型 == 建筑类型枚举.增益)
        {
            建筑功能.text = LOr("家园_一个增益设施", "一个增益设施");
        }
        else
        {
            建筑功能.text = "";
        }

        // 入住条件
        if (string.IsNullOrEmpty(cfg.入住条件) || cfg.入住条件 == "None")
        {
            // Both an empty value and the literal "None" display the localised "无".
            入住条件.text = LOr("家园_无", "无");
        }
        else
        {
            入住条件.text = 文本或家园键(cfg.入住条件);
        }

        // 入住好处: 覆盖全部建筑类型
        string 入住好处文本 = "";
        // A boost building with a positive integer value shows a flat bonus; otherwise it shows a
        // percentage from the float fields.
        if (cfg.类型 == 建筑类型枚举.增益)
        {
            string 属性名 = 家园本地化.增益属性名(cfg.增益属性);
            // Percentage example: base 0.1 plus 0.05 per level above 1, at level 3, gives (0.1 +
            // 0.1) × 100 = "+20%".
            if (cfg.整数增益or产出 <= 0)
            {
                入住好处文本 = $"{属性名}+{((cfg.浮点数增益 + (cfg.升级_浮点数增益 * (slot.等级 - 1))) * 100f).ToString("0")}%";
            }
            else
            {
                // Flat example: base 5 plus 2 per level above 1, at level 3, gives 5 + 2×2 = "+9".
                int 增益值 = cfg.整数增益or产出 + (cfg.升级_整数增益or产出 * (slot.等级 - 1));
                入住好处文本 = $"{属性名}+{增益值}";
            }
        }
        else if (cfg.类型 == 建筑类型枚举.产出)
        {
            // Expedition camps describe their chosen scene's output instead of the config's own
            // output fields.
            if (cfg.名称 != null && cfg.名称.Contains("远征营帐"))
            {
                // If no scene is chosen yet, the first 远征选择项 among the first 等级 children is used,
                // which are the entries this level unlocks.
                远征选择项 场景引用 = slot.远征场景;
                if (场景引用 == null && 远征容器 != null)
                {
                    for (int gi = 0; gi < 远征容器.childCount && gi < slot.等级; gi++)
                    {
                        远征选择项 候选 = 远征容器.GetChild(gi).GetComponent<远征选择项>();
                        if (候选 != null)
                        {
                            场景引用 = 候选;
                            break;
                        }
                    }
                }
                // Total output is the entry's base value plus its per-level value times (level -
                // 1).
                if ((UnityEngine.Object)场景引用 != (UnityEngine.Object)null)
                {
                    int 总产出 = 场景引用.产出值 + 场景引用.升级值 * (slot.等级 - 1);
                    string 产出名 = 家园本地化.产出类型名((家园系统.建筑产出类型)场景引用.产出);
                    // The interval is floored at 1 minute. A localised template receives
                    // {0}=interval, {1}=total and {2}=output name; the fallback sentence already
                    // has these values filled in.
                    string 场景描述 = LOr(远征描述键(场景引用.场景), 远征描述回退(场景引用, Mathf.Max(1, cfg.产出间隔时间), 总产出));
                    // 模板参数: {0}=间隔分钟 {1}=总产出 {2}=产出名
                    入住好处文本 = string.Format(场景描述, Mathf.Max(1, cfg.产出间隔时间), 总产出, 产出名);
                }
                else
                {
                    入住好处文本 = LOr("家园_远征副本获取不同的资源", "远征副本获取不同的资源");
                }
            }
            else
            {
                // Output example: base 10, +5 per level, at level 4 gives 10 + 15 = 25 per
                // interval.
                int 总产出 = cfg.整数增益or产出 + (cfg.升级_整数增益or产出 * (slot.等级 - 1));
                string 产出名 = 家园本地化.产出类型名(cfg.产出类型);
                入住好处文本 = string.Format(
                    LOr("家园_描述_产出数额", "每{0}分钟产出{1}{2}"),
                    Mathf.Max(1, cfg.产出间隔时间),
                    总产出,
                    产出名);
            }
        }
        // Any non-empty benefit is wrapped in the 入驻佣兵 template.
        入住好处.text = string.IsNullOrEmpty(入住好处文本)
            ? LOr("家园_无", "无")
            : string.Format(LOr("家园_描述_入驻佣兵", "入驻佣兵：{0}"), 入住好处文本);

        // === 升级材料 ===
        if ((UnityEngine.Object)家园UI != (UnityEngine.Object)null)
        {
            // Here the material is a string from the config. An unrecognised value keeps the
            // previous icon, and the block is skipped when 家园UI is unassigned.
            switch (cfg.修建木材类型)
            {
                case "树枝": 升级材料图标.sprite = 家园UI.树枝图标; break;
                case "松木": 升级材料图标.sprite = 家园UI.松木图标; break;
                case "橡木": 升级材料图标.sprite = 家园UI.橡木图标; break;
                case "胡桃": 升级材料图标.sprite = 家园UI.胡桃图标; break;
                case "银木": 升级材料图标.sprite = 家园UI.银木图标; break;
            }
        }
        if ((UnityEngine.Object)升级材料名文本 != (UnityEngine.Object)null)
        {
            // The material label falls back to the raw config string when no "资源_" translation
            // exists.
            升级材料名文本.text = LOr("资源_" + cfg.修建木材类型, cfg.修建木材类型);
        }

        // === 晋升要求 ===
        float 等级倍率 = Mathf.Pow(slot.等级, 1.9f);
        // Same level^1.9 cost curve as the 建筑项 path, using the config's wood and coin amounts.
        int 升级所需材料 = Mathf.RoundToInt(cfg.升级木材数量 * 等级倍率);
        int 升级所需金币 = Mathf.RoundToInt(cfg.升级金币 * 等级倍率);

        // Wood is read through 家园工具 by the config's type string, not from 资源UI.
        int 当前木材 = 家园工具.获取木材数量(cfg.修建木材类型);

        // The current diamond total is combined from the units and billions parts exactly as in
        // the 建筑项 path.
        long 当前钻石 = 0L;
        if ((UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null)
        {
            当前钻石 = GamePlay.Instance.钻石 + GamePlay.Instance.钻石十亿 * 1000000000L;
        }

        // The coin line is green only when GamePlay exists and confirms the balance.
        设置晋级要求文本(晋级要求1, 升级所需材料, 当前木材, 当前木材 >= 升级所需材料);
        设置晋级要求文本(晋级要求2, 升级所需金币, 当前钻石,
            ((UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null) && GamePlay.Instance.检查钻石余额(升级所需金币));

        // Resident slots and the deploy button are refreshed from the slot before the expedition
        // grid is drawn.
        刷新入住角色显示_新版(slot);
        刷新出战按钮状态_新版(slot);
        // Expedition camps are again recognised by a substring of the config name.
        if (cfg.名称 != null && cfg.名称.Contains("远征营帐"))
        {
            选择远征UI.SetActive(true);

            for (int i = 0; i < 远征容器.childCount; i++)
            {
                远征选择项 项 = 远征容器.GetChild(i).GetComponent<远征选择项>();
                Image 图 = 远征容器.GetChild(i).GetComponent<Image>();
                // Each entry is given a back-reference to this panel, which the 建筑项 path does not
                // set.
                项.建筑信息UI = this;

                // Unlocking follows the same rule as the 建筑项 path: indices up to 等级-1 are
                // unlocked.
                if (i > slot.等级 - 1)
                {
                    项.解锁 = false;
                    图.sprite = 未解锁远征材质;
                    图.color = 远征正常颜色;
                }
                else
                {
                    项.解锁 = true;
                    图.sprite = 解锁远征材质;
                    if (slot.远征场景 != null && slot.远征场景.场景 == 项.场景)
                    {
                        图.color = 远征高亮颜色;
                    }
                    else
                    {
                        图.color = 远征正常颜色;
                    }
                }
            }
        }
    }

    private void 刷新入住角色显示_新版(家园系统.建筑槽 slot)
    {
        // Resident IDs map to widgets by index. Widgets past the array's length, empty IDs and IDs
        // that resolve to no character are all hidden.
        for (int i = 0; i < 槽位列表.Count; i++)
        {
            var 项 = 槽位列表[i];
            if (slot.入驻角色 != null && i < slot.入驻角色.Length && !string.IsNullOrEmpty(slot.入驻角色[i]))
            {
                character 角色 = 查找角色(slot.入驻角色[i]);
                if ((UnityEngine.Object)角色 != (UnityEngine.Object)null)
                    项.显示角色(角色);
                else
                    项.隐藏角色();
            }
            else
            {
                项.隐藏角色();
            }
        }
    }

    /// <summary>
    /// 根据建筑槽的入驻人数更新出战按钮的可交互状态
    /// </summary>
    private void 刷新出战按钮状态_新版(家园系统.建筑槽 slot)
    {
        // The button stays clickable only while the slot reports at least one resident.
        if (出战按钮 == null) return;
        bool 有人入驻 = slot != null && slot.获取入驻人数() > 0;
        出战按钮.interactable = 有人入驻;
    }

    /// <summary>
    /// 根据旧版建筑的入住角色状态更新出战按钮的可交互状态
    /// </summary>
    private void 刷新出战按钮状态_旧版(建筑项 建筑)
    {
        // Any one of the four resident fields being set enables deployment.
        if (出战按钮 == null) return;
        bool 有人入驻 = 建筑 != null && (
            建筑.入住角色1 != null || 建筑.入住角色2 != null
            || 建筑.入住角色3 != null || 建筑.入住角色4 != null);
        出战按钮.interactable = 有人入驻;
    }

    /// <summary>
    /// 出战按钮点击 — 让当前建筑的入驻角色上场，其余角色撤回待战区
    /// </summary>
    public void click_出战()
    {
        // A disabled button blocks the click even when it is invoked directly.
        if (出战按钮 != null && !出战按钮.interactable)
        {
            return;
        }

        声音.Instance?.播放UI按钮();

        List<character> 入驻角色列表 = new List<character>();

        // The residents are gathered from the 建筑槽 when one is active, otherwise from the 建筑项. An
        // empty result stops before any character is moved.
        if (当前建筑槽 != null)
        {
            // ===== 新版建筑槽路径 =====
            if (当前建筑槽.入驻角色 == null)
            {
                return;
            }

            // IDs that no longer resolve to a character are skipped silently.
            for (int i = 0; i < 当前建筑槽.入驻角色.Length; i++)
            {
                if (!string.IsNullOrEmpty(当前建筑槽.入驻角色[i]))
                {
                    character 角色 = 查找角色(当前建筑槽.入驻角色[i]);
                    if (角色 != null)
                    {
                        入驻角色列表.Add(角色);
                    }
                }
            }
        }
        else
        {
            // ===== 旧版建筑路径（兼容） =====
            建筑项 当前建筑 = 获取当前旧版建筑_安全();
            if (当前建筑 == null)
            {
                return;
            }

            // The four resident fields are collected in order, skipping empty ones.
            if (当前建筑.入住角色1 != null) 入驻角色列表.Add(当前建筑.入住角色1);
            if (当前建筑.入住角色2 != null) 入驻角色列表.Add(当前建筑.入住角色2);
            if (当前建筑.入住角色3 != null) 入驻角色列表.Add(当前建筑.入住角色3);
            if (当前建筑.入住角色4 != null) 入驻角色列表.Add(当前建筑.入住角色4);
        }

        if (入驻角色列表.Count == 0)
        {
            return;
        }

        // Only the deployed and revived layers are scanned; characters already in 待战区 are left
        // there.
        List<character> 所有待出战角色 = new List<character>();

        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character 角色 = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
            if (角色 != null)
            {
                所有待出战角色.Add(角色);
            }
        }

        if (层级.Instance.复活区.childCount > 0)
        {
            for (int i = 0; i < 层级.Instance.复活区.childCount; i++)
            {
                character 角色 = 层级.Instance.复活区.GetChild(i).GetComponent<character>();
                if (角色 != null)
                {
                    所有待出战角色.Add(角色);
                }
            }
        }

        // Every non-resident is reset to idle and stripped of buffs. Its gravity is set to 0, it
        // is reparented to 待战区 and it is deactivated.
        for (int i = 0; i < 所有待出战角色.Count; i++)
        {
            character 角色 = 所有待出战角色[i];

            if (!入驻角色列表.Contains(角色))
            {
                角色.目标 = null;
                角色.状态 = 角色状态.闲置;
                角色.清空自身所有Buff();
                角色.允许行为 = false;
                角色.GetComponent<Rigidbody2D>().gravityScale = 0;
                角色.transform.SetParent(层级.Instance.待战区);
                角色.gameObject.SetActive(false);
            }
        }

        // Residents are moved to 玩家层 with gravity 1 and unit scale. They are placed at a random x
        // between -7 and 7 with y -4.
        for (int i = 0; i < 入驻角色列表.Count; i++)
        {
            character 角色 = 入驻角色列表[i];
            角色.transform.SetParent(层级.Instance.玩家层);
            角色.GetComponent<Rigidbody2D>().gravityScale = 1;
            角色.transform.localScale = Vector3.one;
            角色.gameObject.SetActive(true);
            角色.transform.localPosition = new Vector3(Random.Range(-7f, 7f), -4, 0);
            角色.状态 = 角色状态.闲置;

            // Skills are instantiated only when the skill container is missing or empty, and are
            // then refreshed in either case.
            if (角色.技能表 == null || 角色.技能表.childCount == 0)
            {
                角色.实例化技能();
            }
            角色.刷新技能();
            角色.刷新被动和装备属性();
            // Residents are allowed to act only while in battle mode; otherwise they stay in
            // whatever 允许行为 state they already had.
            if (GamePlay.Instance != null && GamePlay.Instance.战斗模式)
            {
                角色.允许行为 = true;
            }
        }

        // Team and portrait UIs are refreshed after the move, and the save is written last.
        if (层级.Instance.队伍管理ui != null)
        {
            层级.Instance.队伍管理ui.GetComponent<队伍管理>().刷新();
        }

        if (层级.Instance.角色框父级 != null)
        {
            层级.Instance.角色框父级.刷新容器();
        }

        家园管理器.Instance?.保存存档();
    }

    /// <summary>
    /// 按数字ID（或节点名称）在玩家层、复活区、待战区中查找角色
    /// </summary>
    private character 查找角色(string 角色ID字符串)
    {
        // A null or empty ID returns null, as does a missing 层级 instance; unassigned layers are
        // skipped.
        if (string.IsNullOrEmpty(角色ID字符串)) return null;

        // ★★★ 确保 层级.Instance 不为空 ★★★
        if (层级.Instance == null)
        {
            return null;
        }

        // 增加空引用检查 單獨檢查每個 Transform
        Transform[] containers = new Transform[]
        {
            层级.Instance.玩家层,     //已出战角色
            层级.Instance.复活区,     //已死亡角色
            层级.Instance.待战区      //已召回角色
        };

        // Matching by numeric ID runs across all three layers first; only then is the string tried
        // as a GameObject name. The first match wins, searching in layer order: 玩家层, 复活区, 待战区.
        foreach (Transform container in containers)
        {
            if (container == null) continue;

            for (int i = 0; i < container.childCount; i++)
            {
                character c = container.GetChild(i).GetComponent<character>();
                if (c != null && c.角色ID.ToString() == 角色ID字符串)
                {
                    return c;
                }
            }
        }

        // 数字ID 未匹配时，将传入的字符串当作节点名称再找一轮
        foreach (Transform container in containers)
        {
            if (container == null) continue;

            for (int i = 0; i < container.childCount; i++)
            {
                character c = container.GetChild(i).GetComponent<character>();
                if (c != null && c.name == 角色ID字符串)
                {
                    return c;
                }
            }
        }

        // Null when neither the ID pass nor the name pass finds the character.
        return null;
    }

    private void 刷新入住角色显示()
    {
        // Widgets are matched to resident fields by index 0–3. Widgets beyond the fourth always
        // stay hidden.
        建筑项 当前建筑 = 获取当前旧版建筑_安全();
        if (当前建筑 == null) return;

        for (int i = 0; i < 槽位列表.Count; i++)
        {
            入驻角色项 项 = 槽位列表[i];
            character 角色 = null;

            switch (i)
            {
                case 0: 角色 = 当前建筑.入住角色1; break;
                case 1: 角色 = 当前建筑.入住角色2; break;
                case 2: 角色 = 当前建筑.入住角色3; break;
                case 3: 角色 = 当前建筑.入住角色4; break;
            }

            if (角色 != null)
            {
                // Showing a resident also writes its 正在入驻 building and its 1-based slot number
                // back onto the character.
                角色.正在入驻 = 当前建筑;
                角色.入驻序号 = i + 1;
                项.显示角色(角色);
            }
            else
            {
                项.隐藏角色();
            }
        }
    }

    public int 获取槽位序号(入驻角色项 项)
    {
        // Returns -1 for a widget that is not in 槽位列表.
        return 槽位列表.IndexOf(项);
    }
    /// <summary>
    /// 检查角色是否在新版建筑槽中入驻
    /// </summary>
    private bool 是否在新版建筑槽入驻(character 角色)
    {
        // Scans every 建筑槽 from 家园管理器 and returns true on the first slot entry equal to this
        // character's ID.
        if (角色 == null || 家园管理器.Instance == null) return false;

        var 所有槽位 = 家园管理器.Instance.获取所有建筑槽();
        if (所有槽位 == null) return false;

        // The ID is compared as a string, because slot entries store IDs as strings.
        string 角色ID = 角色.角色ID.ToString();

        foreach (var 槽 in 所有槽位)
        {
            if (槽.入驻角色 != null)
            {
                // Empty entries are skipped; each non-empty one is checked first against the ID
                // and then against the name.
                for (int i = 0; i < 槽.入驻角色.Length; i++)
                {
                    if (!string.IsNullOrEmpty(槽.入驻角色[i]))
                    {
                        // 只接受 数字ID 匹配
                        if (槽.入驻角色[i] == 角色ID)
                        {
                            return true;
                        }

                        // ★旧数据迁移：把名字转成 数字ID ★
                        if (槽.入驻角色[i] == 角色.name)
                        {
                            // An entry that still holds the character's GameObject name is
                            // rewritten in place to its numeric ID. This check therefore modifies
                            // slot data as a side effect.
                            槽.入驻角色[i] = 角色ID;
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public void 刷新选择角色()
    {
        // The candidate list is built from 玩家层, 复活区 and 待战区, in that order.
        刷新排序按钮状态();

        List<character> 排序角色列表 = new List<character>();
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            character 角色 = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
            if (角色 != null) 排序角色列表.Add(角色);
        }
        if (层级.Instance.复活区.childCount > 0)
        {
            for (int i = 0; i < 层级.Instance.复活区.childCount; i++)
            {
                character 角色 = 层级.Instance.复活区.GetChild(i).GetComponent<character>();
                if (角色 != null) 排序角色列表.Add(角色);
            }
        }
        if (层级.Instance.待战区.childCount > 0)
        {
            for (int i = 0; i < 层级.Instance.待战区.childCount; i++)
            {
                character 角色 = 层级.Instance.待战区.GetChild(i).GetComponent<character>();
                if (角色 != null) 排序角色列表.Add(角色);
            }
        }

        // Sort order: unassigned characters first. Among assigned ones, those in the current 建筑槽
        // come first. Ties are then broken by the selected mode.
        排序角色列表.Sort((a, b) =>
        {
            // Null entries compare as equal.
            if (a == null || b == null) return 0;

            // 未入住角色排在已入住角色前面
            bool a已入住 = a.正在入驻 != null || 是否在新版建筑槽入驻(a);
            // A character counts as assigned if it has a 建筑项 or appears in any 建筑槽. The slot check
            // can rewrite legacy name entries during sorting.
            bool b已入住 = b.正在入驻 != null || 是否在新版建筑槽入驻(b);
            // Returning 1 when a is assigned places a after b.
            if (a已入住 != b已入住)
                return a已入住 ? 1 : -1;

            // 都已入住时，当前建筑中的角色优先
            if (a已入住 && 当前建筑槽 != null)
            {
                // Membership in the current slot is tested by the character's ID string.
                bool a在当前建筑 = 当前建筑槽.入驻角色 != null &&
                    System.Array.IndexOf(当前建筑槽.入驻角色, a.角色ID.ToString()) >= 0;
                bool b在当前建筑 = 当前建筑槽.入驻角色 != null &&
                    System.Array.IndexOf(当前建筑槽.入驻角色, b.角色ID.ToString()) >= 0;
                if (a在当前建筑 != b在当前建筑)
                    return a在当前建筑 ? -1 : 1;
            }

            // Quality mode sorts quality descending, then level descending. Level mode sorts level
            // descending, then quality descending. Class mode sorts by ascending enum value, then
            // quality descending.
            switch (当前排序方式)
            {
                case 角色排序方式.品质:
                    if (a.品质 != b.品质) return b.品质.CompareTo(a.品质);
                    return b.level.CompareTo(a.level);
                case 角色排序方式.等级:
                    if (a.level != b.level) return b.level.CompareTo(a.level);
                    return b.品质.CompareTo(a.品质);
                case 角色排序方式.职业:
                    int aClass = (int)a.角色职业;
                    int bClass = (int)b.角色职业;
                    if (aClass != bClass) return aClass.CompareTo(bClass);
                    return b.品质.CompareTo(a.品质);
            }
            return 0;
        });

        // Paging is recomputed after sorting and the index is clamped. This covers the list
        // shrinking while a later page was open.
        int 总数量 = 排序角色列表.Count;
        if (总数量 == 0)
        {
            总页数 = 1;
            当前页索引 = 0;
        }
        else
        {
            // For example, 15 characters gives CeilToInt(1.07) = 2 pages.
            总页数 = Mathf.CeilToInt(总数量 / (float)每页角色数量);
            if (总页数 < 1) 总页数 = 1;
            if (当前页索引 >= 总页数) 当前页索引 = 总页数 - 1;
            if (当前页索引 < 0) 当前页索引 = 0;
        }

        // Only children carrying an 入住选择角色项 are destroyed, so other children of the container
        // survive. Destroy is deferred, so the old items remain in the hierarchy until the frame
        // ends.
        if (选择角色容器.childCount > 0)
        {
            for (int i = 选择角色容器.childCount - 1; i >= 0; i--)
            {
                Transform 子物体 = 选择角色容器.GetChild(i);
                入住选择角色项 项 = 子物体.GetComponent<入住选择角色项>();
                if (项 != null)
                {
                    Destroy(子物体.gameObject);
                }
            }
        }

        if (总数量 > 0)
        {
            // Rows are sliced as [page×14, min(page×14 + 14, count)).
            int 起始索引 = 当前页索引 * 每页角色数量;
            int 结束索引 = 起始索引 + 每页角色数量;
            if (结束索引 > 总数量) 结束索引 = 总数量;

            for (int i = 起始索引; i < 结束索引; i++)
            {
                character c = 排序角色列表[i];
                // Each row is instantiated from the prefab and linked back to this panel and to
                // 家园UI.
                入住选择角色项 项 = Instantiate(入住_选择_角色项, 选择角色容器).GetComponent<入住选择角色项>();
                项.建筑信息UI = this;
                项.显示角色(c, this.家园UI);
            }
        }

        // An empty list still reads "1/1".
        int displayIndex = 总数量 == 0 ? 1 : 当前页索引 + 1;
        if (当前页数文本 != null)
        {
            当前页数文本.text = displayIndex.ToString() + "/" + 总页数.ToString();
        }
        更新分页按钮状态();
        // The container is shown only after its rows and paging controls are in place.
        选择角色容器.gameObject.SetActive(true);
    }

    public void click_拆除()
    {
        声音.Instance?.播放UI按钮();
        // If 当前建筑槽 was cleared, the static last-opened slot is restored here, so a 建筑槽 takes
        // precedence over the 建筑项 lookup.
        if (当前建筑槽 == null && 最近新版槽位 != null)
        {
            当前建筑槽 = 最近新版槽位;
        }

        if (当前建筑槽 != null)
        {
            拆除_提示.SetActive(true);
            // The refund shown is 1000 × level; at level 3 that is 3000. 提示拆除_是 grants the same
            // amount.
            返还金币文本.text = string.Format(LOr("家园_返还金币_格式", "返还金币：{0}"), 1000 * 当前建筑槽.等级);
            return;
        }

        // Without a 建筑槽, the panel falls back to the selected 建筑项, and logs a warning if there is
        // none.
        建筑项 当前建筑 = 获取当前旧版建筑_安全();
        if (当前建筑 == null)
        {
            Debug.LogWarning("[建筑信息] 点击拆除失败：未找到旧版当前建筑");
            return;
        }

        拆除_提示.SetActive(true);
        返还金币文本.text = string.Format(LOr("家园_返还金币_格式", "返还金币：{0}"), 1000 * 当前建筑.建筑等级);
    }

    public void click_升级()
    {
        声音.Instance?.播放UI按钮();
        // Same restore-then-route as click_拆除: a remembered 建筑槽 always goes to click_升级_新版.
        if (当前建筑槽 == null && 最近新版槽位 != null)
        {
            当前建筑槽 = 最近新版槽位;
        }

        if (当前建筑槽 != null)
        {
            click_升级_新版();
            return;
        }

        建筑项 当前建筑 = 获取当前旧版建筑_安全();
        if (当前建筑 == null)
        {
            Debug.LogWarning("[建筑信息] 点击升级失败：未找到旧版当前建筑");
            return;
        }

        // Level 7 is the cap; clicks at the cap do nothing.
        if (当前建筑.建筑等级 >= 7)
        {
            return;
        }

        // Costs are recomputed from the current level rather than taken from the displayed text.
        float 等级倍率 = Mathf.Pow(当前建筑.建筑等级, 1.9f);
        int 升级所需数量 = Mathf.RoundToInt(当前建筑.升级需求数量 * 等级倍率);
        int 升级所需金币 = Mathf.RoundToInt(当前建筑.升级金币数量 * 等级倍率);
        资源UI 资源管理 = 层级.Instance.资源UI.GetComponent<资源UI>();

        // Each case checks both the material and the diamond balance before spending. It then
        // deducts the material, deducts the diamonds and levels up the building; otherwise it
        // plays the error sound. Types outside the five cases do nothing.
        switch (当前建筑.升级需求材料)
        {
            case 建筑项.升级材料类型.树枝:
                // GamePlay.Instance is used here without a null check.
                if (资源管理.判断是否有足够(升级所需数量, 资源UI.资源类型.树枝) &&
                    GamePlay.Instance.检查钻石余额(升级所需金币))
                {
                    资源管理.扣减资源(升级所需数量, 资源UI.资源类型.树枝);
                    GamePlay.Instance.减少钻石(升级所需金币);
                    升级建筑(当前建筑);
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
            case 建筑项.升级材料类型.松木:
                if (资源管理.判断是否有足够(升级所需数量, 资源UI.资源类型.松木) &&
                    GamePlay.Instance.检查钻石余额(升级所需金币))
                {
                    资源管理.扣减资源(升级所需数量, 资源UI.资源类型.松木);
                    GamePlay.Instance.减少钻石(升级所需金币);
                    升级建筑(当前建筑);
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
            case 建筑项.升级材料类型.橡木:
                if (资源管理.判断是否有足够(升级所需数量, 资源UI.资源类型.橡木) &&
                    GamePlay.Instance.检查钻石余额(升级所需金币))
                {
                    资源管理.扣减资源(升级所需数量, 资源UI.资源类型.橡木);
                    GamePlay.Instance.减少钻石(升级所需金币);
                    升级建筑(当前建筑);
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
            case 建筑项.升级材料类型.胡桃:
                if (资源管理.判断是否有足够(升级所需数量, 资源UI.资源类型.胡桃) &&
                    GamePlay.Instance.检查钻石余额(升级所需金币))
                {
                    资源管理.扣减资源(升级所需数量, 资源UI.资源类型.胡桃);
                    GamePlay.Instance.减少钻石(升级所需金币);
                    升级建筑(当前建筑);
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
            case 建筑项.升级材料类型.银木:
                if (资源管理.判断是否有足够(升级所需数量, 资源UI.资源类型.银木) &&
                    GamePlay.Instance.检查钻石余额(升级所需金币))
                {
                    资源管理.扣减资源(升级所需数量, 资源UI.资源类型.银木);
                    GamePlay.Instance.减少钻石(升级所需金币);
                    升级建筑(当前建筑);
                    声音.Instance.播放SE(声音.Instance.金币音效);
                }
                else
                {
                    声音.Instance.播放SE(声音.Instance.错误UI);
                }
                break;
        }
    }

    private void click_升级_新版()
    {
        // Assumes 当前建筑槽 is set, which click_升级 guarantees before calling.
        建筑槽 slot = 当前建筑槽;
        建筑配置 cfg = slot.获取配置();
        if (cfg == null) return;
        // The same level-7 cap as the display.
        if (slot.等级 >= 7) return;

        // Level-2 example: cost = RoundToInt(base × 3.732).
        float 等级倍率 = Mathf.Pow(slot.等级, 1.9f);
        int 升级所需数量 = Mathf.RoundToInt(cfg.升级木材数量 * 等级倍率);
        int 升级所需金币 = Mathf.RoundToInt(cfg.升级金币 * 等级倍率);

        // Wood is checked first, then that GamePlay exists, then the diamond balance; any failure
        // plays the error sound.
        if (家园工具.获取木材数量(cfg.修建木材类型) >= 升级所需数量 &&
            (UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null &&
            GamePlay.Instance.检查钻石余额(升级所需金币))
        {
            // Both costs are spent before the level rises, so the refresh below shows the next
            // level's costs.
            家园工具.消耗木材(cfg.修建木材类型, 升级所需数量);
            GamePlay.Instance.减少钻石(升级所需金币);
            // The slot redraws and the save happens before the panel is refreshed from the new
            // level.
            slot.等级++;
            slot.刷新显示();
            if ((UnityEngine.Object)家园管理器.Instance != (UnityEngine.Object)null)
            {
                家园管理器.Instance.保存存档();
            }
            // Re-rendering also re-records the slot as current and as the last-opened one.
            刷新建筑信息_新版(slot);
            if ((UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null && (UnityEngine.Object)GamePlay.Instance.资源 != (UnityEngine.Object)null)
            {
                GamePlay.Instance.资源.刷新资源();
            }
            声音.Instance.播放SE(声音.Instance.金币音效);
        }
        else
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
        }
    }

    /// <summary>
    /// Raises the 建筑项 level and redraws its sprite. It refreshes this panel and then recalculates
    /// 家园UI's mood-value cap.
    /// </summary>
    private void 升级建筑(建筑项 建筑)
    {
        建筑.建筑等级++;
        建筑.显示材质();
        // The panel refresh clears both 建筑槽 references, so the panel stays on the 建筑项 path.
        刷新建筑信息();
        if ((UnityEngine.Object)this.家园UI != (UnityEngine.Object)null)
        {
            this.家园UI.计算情绪价值上限();
        }
        if ((UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null && (UnityEngine.Object)GamePlay.Instance.资源 != (UnityEngine.Object)null)
        {
            GamePlay.Instance.资源.刷新资源();
        }
    }

    public void 提示拆除_是()
    {
        声音.Instance?.播放UI按钮();
        if (当前建筑槽 == null && 最近新版槽位 != null)
        {
            当前建筑槽 = 最近新版槽位;
        }

        if (当前建筑槽 != null)
        {
            提示拆除_是_新版();
            return;
        }

        建筑项 当前建筑 = 获取当前旧版建筑_安全();
        if (当前建筑 == null)
        {
            Debug.LogWarning("[建筑信息] 拆除确认失败：未找到旧版当前建筑");
            拆除_提示.SetActive(false);
            return;
        }

        // The refund is 1000 × level, granted before the building is reset to level 1.
        int 金币返还 = 1000 * 当前建筑.建筑等级;
        GamePlay.Instance.增加金币(金币返还);
        GamePlay.Instance.刷新资源();

        // Each resident has its link to the building cleared and its slot number set to -1. The
        // building's field is nulled, which frees the character for reassignment.
        if (当前建筑.入住角色1 != null) { 当前建筑.入住角色1.正在入驻 = null; 当前建筑.入住角色1.入驻序号 = -1; 当前建筑.入住角色1 = null; }
        if (当前建筑.入住角色2 != null) { 当前建筑.入住角色2.正在入驻 = null; 当前建筑.入住角色2.入驻序号 = -1; 当前建筑.入住角色2 = null; }
        if (当前建筑.入住角色3 != null) { 当前建筑.入住角色3.正在入驻 = null; 当前建筑.入住角色3.入驻序号 = -1; 当前建筑.入住角色3 = null; }
        if (当前建筑.入住角色4 != null) { 当前建筑.入住角色4.正在入驻 = null; 当前建筑.入住角色4.入驻序号 = -1; 当前建筑.入住角色4 = null; }

        // The building goes back to unbuilt at level 1 and then redraws.
        当前建筑.状态 = 建筑项.建筑状态.未修建;
        当前建筑.建筑等级 = 1;
        当前建筑.显示未修建();

        // The attribute panel is hidden and the mood-value cap is recalculated without this
        // building.
        this.家园UI.建筑属性UI.SetActive(false);
        this.家园UI.计算情绪价值上限();

        if ((UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null && (UnityEngine.Object)GamePlay.Instance.资源 != (UnityEngine.Object)null)
        {
            GamePlay.Instance.资源.刷新资源();
        }

        拆除_提示.SetActive(false);
    }

    private void 提示拆除_是_新版()
    {
        // Assumes 当前建筑槽 is set, which 提示拆除_是 ensures.
        建筑槽 slot = 当前建筑槽;
        // Example: a level-4 slot returns 4000 coins.
        int 金币返还 = 1000 * slot.等级;
        GamePlay.Instance.增加金币(金币返还);
        GamePlay.Instance.刷新资源();

        List<character> 被影响角色 = new List<character>();
        // Every non-empty resident entry is cleared, even if its ID no longer resolves to a
        // character. Only characters that were found are unlinked and recorded for the stat
        // refresh.
        if (slot.入驻角色 != null)
        {
            for (int i = 0; i < slot.入驻角色.Length; i++)
            {
                if (!string.IsNullOrEmpty(slot.入驻角色[i]))
                {
                    character c = 查找角色(slot.入驻角色[i]);
                    if (c != null)
                    {
                        c.正在入驻 = null;
                        c.入驻序号 = -1;
                        被影响角色.Add(c);
                    }
                    slot.入驻角色[i] = null;
                }
            }
        }

        // The slot is reset to level 1, unbuilt and without a building ID, redrawn, and then
        // saved.
        slot.等级 = 1;
        slot.当前状态 = 建筑状态枚举.未修建;
        slot.建筑ID = null;
        slot.刷新显示();
        if ((UnityEngine.Object)家园管理器.Instance != (UnityEngine.Object)null)
        {
            家园管理器.Instance.保存存档();
        }
        // Building boosts are reapplied after the slot is emptied, and before the affected
        // characters recompute their stats.
        家园管理器.Instance?.应用建筑增益到资源();

        // 刷新角色属性，清除已拆除入驻位的残留Buff
        foreach (character c in 被影响角色)
        {
            // The list can hold destroyed objects, which Unity's null comparison skips.
            if (c == null) continue;
            // After recomputing stats, current HP and MP are clamped into [0, max]. For example,
            // HP 1200 with a new max of 1000 becomes 1000.
            c.刷新被动和装备属性();
            c.true_hp = System.Math.Max(0L, System.Math.Min(c.true_hp, c.true_maxHP));
            c.true_mp = System.Math.Max(0L, System.Math.Min(c.true_mp, c.true_maxMP));
        }

        // The building management panel is closed, since its slot no longer holds a building.
        if ((UnityEngine.Object)家园管理器.Instance != (UnityEngine.Object)null && (UnityEngine.Object)家园管理器.Instance.建筑管理面板 != (UnityEngine.Object)null)
        {
            家园管理器.Instance.建筑管理面板.SetActive(false);
        }
        if ((UnityEngine.Object)GamePlay.Instance != (UnityEngine.Object)null && (UnityEngine.Object)GamePlay.Instance.资源 != (UnityEngine.Object)null)
        {
            GamePlay.Instance.资源.刷新资源();
        }

        // The current slot is cleared, and the static slot is cleared only if it points at this
        // same slot, so another panel's record survives.
        当前建筑槽 = null;
        if ((UnityEngine.Object)最近新版槽位 == (UnityEngine.Object)slot)
        {
            最近新版槽位 = null;
        }
        拆除_提示.SetActive(false);
    }

    /// <summary>
    /// Only hides the prompt; nothing else changes.
    /// </summary>
    public void 提示拆除_否()
    {
        声音.Instance?.播放UI按钮();
        拆除_提示.SetActive(false);
    }

    /// <summary>
    /// Maps the material enum to 资源UI's counters. A null manager or an unlisted type gives 0.
    /// </summary>
    private int 获取当前资源数量(建筑项.升级材料类型 材料类型, 资源UI 资源管理)
    {
        if (资源管理 == null) return 0;

        switch (材料类型)
        {
            case 建筑项.升级材料类型.树枝: return 资源管理.树枝;
            case 建筑项.升级材料类型.松木: return 资源管理.松木;
            case 建筑项.升级材料类型.橡木: return 资源管理.橡木;
            case 建筑项.升级材料类型.胡桃: return 资源管理.胡桃;
            case 建筑项.升级材料类型.银木: return 资源管理.银木;
            default: return 0;
        }
    }

    /// <summary>
    /// An unassigned label is skipped.
    /// </summary>
    private void 设置晋级要求文本(TextMeshProUGUI 文本组件, long 需求数量, long 当前数量, bool 满足要求)
    {
        if (文本组件 == null) return;

        // Numbers use GamePlay's notation formatter when it exists and plain ToString otherwise.
        string 需求文本 = GamePlay.Instance != null
            ? GamePlay.Instance.获取符号法显示文本(需求数量)
            : 需求数量.ToString();
        string 当前文本 = GamePlay.Instance != null
            ? GamePlay.Instance.获取符号法显示文本(当前数量)
            : 当前数量.ToString();
        // The label reads as the required amount followed by the current amount in full-width
        // parentheses.
        文本组件.text = 需求文本 + "（" + 当前文本 + "）";

        // Green means the requirement is met, red means it is not.
        if (满足要求)
        {
            文本组件.color = Color.green;
        }
        else
        {
            文本组件.color = Color.red;
        }
    }

    /// <summary>
    /// Both buttons stay visible. Turning pages is controlled through sprites and the interactable
    /// flag instead of hiding the buttons.
    /// </summary>
    private void 更新分页按钮状态()
    {
        if (左按钮 == null || 右按钮 == null)
        {
            Debug.LogWarning("[建筑信息] 翻页按钮引用为空，无法更新按钮状态");
            return;
        }

        // If either button is unassigned, a warning is logged and nothing is updated.
        左按钮.SetActive(true);
        右按钮.SetActive(true);

        Image leftImage = 左按钮.GetComponent<Image>();
        Image rightImage = 右按钮.GetComponent<Image>();

        // These are the same conditions click_左 and click_右 check, so the visuals match what a
        // click would do.
        bool 可左翻 = 当前页索引 > 0 && 总页数 > 1;
        bool 可右翻 = 当前页索引 < 总页数 - 1 && 总页数 > 1;

        if (leftImage != null)
        {
            // A sprite is swapped only when the matching sprite is assigned; otherwise the image
            // keeps its current sprite.
            if (可左翻 && 左正常 != null) leftImage.sprite = 左正常;
            else if (!可左翻 && 左灰色 != null) leftImage.sprite = 左灰色;
        }
        if (rightImage != null)
        {
            if (可右翻 && 右正常 != null) rightImage.sprite = 右正常;
            else if (!可右翻 && 右灰色 != null) rightImage.sprite = 右灰色;
        }

        // Buttons without a Button component keep their sprite change but get no interactable
        // update.
        Button leftButton = 左按钮.GetComponent<Button>();
        Button rightButton = 右按钮.GetComponent<Button>();
        if (leftButton != null) leftButton.interactable = 可左翻;
        if (rightButton != null) rightButton.interactable = 可右翻;
    }
}
