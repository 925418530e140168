/*
 * Holds global game state as a singleton: currency as a billions count plus remainder, the active
 * blessing and its countdown, a recruitment countdown and warehouse indices. Awake registers the
 * instance, loads or detects the language, then calls 初始化游戏 to reset the scene to its title state.
 * Update drives staggered timers for currency text, the countdown, dead-enemy removal, save-folder
 * pruning and blessing renewal. Applying a skin rebuilds the selected character from a new prefab
 * and copies its stats, equipment and skills across. Currency methods merge the two parts into a
 * long, change it and split it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using 家园系统;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class GamePlay : MonoBehaviour
{
    public 游戏版本 版本;

    public enum 游戏版本
    {
        DEMO,
        测试,
        正式
    }

    public bool 作弊版;

    public 刷怪管理 刷怪;
    public 装备掉率配置 掉率配置;

    public GameObject 锚点;
    public RectTransform 钻石锚点;
    public RectTransform 金币锚点;
    public GameObject 警告文字;
    public 资源UI 资源;

    public bool 战斗模式=false;
    public bool 是BOSS战 = false ;

    /// <summary>
    /// Gold below one billion. The full balance is 金币十亿 × 1,000,000,000 + 金币, and the add and
    /// subtract methods leave this part between 0 and 999,999,999.
    /// </summary>
    public long 金币=0;
    public long 钻石=0;
    
    // 货币显示部分
    public int 金币十亿 = 0;
    /// <summary>
    /// Billions count for diamonds, paired with 钻石 the same way 金币十亿 pairs with 金币; for example
    /// 钻石十亿 = 2 and 钻石 = 5 means 2,000,000,005.
    /// </summary>
    public int 钻石十亿 = 0;

    /// <summary>
    /// Powers of ten used by the currency split and the formatters: 千 10^3, 万 10^4, 百万 10^6, 千万
    /// 10^7, 亿 10^8, 十亿 10^9, 万亿 10^12, 千万亿 10^15, 亿亿 10^16, 百亿亿 10^18.
    /// </summary>
    private const int 千 = 1000;
    private const int 百万 = 1000000;
    private const int 十亿 = 1000000000;
    private const long 万亿 = 1000000000000L;
    private const long 千万亿 = 1000000000000000L;
    private const long 亿亿 = 10000000000000000L;
    private const long 百亿亿 = 1000000000000000000L;
    private const int 万 = 10000;
    private const int 千万 = 10000000;
    private const int 亿 = 100000000;
    /// <summary>
    /// Adventure level; the character level cap is five times this value, see 获取角色等级上限.
    /// </summary>
    public int 冒险等级=1;

    public GameObject 头顶触发器;
    public GameObject 套装层;
    public GameObject 装备层;
    public 背包管理 库存管理;
    /// <summary>
    /// Number of unlocked ordinary warehouses; 设置已解锁仓库 clamps it to 1–9 and 验证当前选择仓库 lowers
    /// anything above 9 to 9.
    /// </summary>
    public int 已解锁仓库=1;
    /// <summary>
    /// Index of the collection warehouse. With its default of 10 it sits outside the ordinary 1–9
    /// range, so the warehouse checks handle it separately and accept it regardless of 已解锁仓库.
    /// </summary>
    public static int 藏品仓库索引=10;
    public int 当前选择仓库=1;

    public int 记录天;
    /// <summary>
    /// Together with 当前时, 当前分 and 当前秒 this forms a countdown that 运转秒 lowers once per second; it
    /// starts at 0 days 2:00:00 and restarts there when it runs out.
    /// </summary>
    public int 当前天=0;
    public int 当前时=2;
    public int 当前分=0;
    public int 当前秒;
    /// <summary>
    /// Seconds accumulated since the last 运转秒 call. Update resets it to 0 once it reaches 1,
    /// discarding the fraction above 1, so ticks come at least one second apart.
    /// </summary>
    public float timekey;
    public static int 掉落计数=0;
    public bool 自动复活;

    public Material 普通材质;
    public Material 受击材质;
    public Material 中毒材质;
    public Material 燃烧材质;
    public Material 冻结材质;


    public Sprite 随机图标;
    public GameObject 血条;
    public buff层级 buff层;

    public 冒险UI 冒险;
    /// <summary>
    /// Set once 层级's 冒险UI exists and the lookup has been made, so Update calls GetComponent a
    /// single time; if that object lacks the component, no further attempt is made.
    /// </summary>
    private bool _冒险UI缓存已尝试;
    public 存档.语言 语言 = 存档.语言.简体中文;

    // 全局赐福
    public enum 全局赐福
    {
        无赐福,
        火之王赐福,
        冰之王赐福,
        夜之王赐福,
        自然之王赐福,
        战争之王赐福,
        骑士之王赐福,
        法师之王赐福,
        死亡之王赐福
    }

    public enum 赐福续费货币类型
    {
        无,
        金币,
        家园币
    }

    public 全局赐福 赐福 = 全局赐福.无赐福;
    /// <summary>
    /// Remaining blessing time in seconds. Update subtracts frame time while it is positive, and
    /// reaching zero or below triggers renewal or removal.
    /// </summary>
    public float 赐福剩余时间 = 0f;
    public TMPro.TextMeshProUGUI 卡牌倒计时文本; 
    public TMPro.TextMeshProUGUI 赐福描述; 
    public TMPro.TextMeshProUGUI 赐福名称; 
    public UnityEngine.UI.Image 卡牌赐福; 
    public GameObject 放大卡牌赐福;
    /// <summary>
    /// Strength value of the current blessing, kept so 恢复赐福UI can rebuild the description text
    /// after loading.
    /// </summary>
    public float 赐福数值 = 0f; 
    public int 赐福品质 = 0; 
    public Material 赐福材质; 


    // 添加成员变量 - 兔子层
    public Transform 兔子层;
    public GameObject 兔子预制体;

    public 升级材料管理 升级材料管理;
    public 物品管理 物品管理;
    public bool 一刀必杀 = false;


    public string 女名字符表;
    public string 男名字符表;
    public Transform 掉落装备层;
    public bool 自动续费赐福;
    public bool 自动晋级更高难度和新副本;

    [Header("赐福预制体表（用于存档恢复UI）")]
    public List<赐福base> 赐福预制体表;

    public List<character.职业> demo允许职业表;
    public GameObject 确认使用物品;
    public GameObject 确认使用遗忘卷轴;
    public 皮肤base 当前选择的皮肤;
    public 遗忘卷轴 当前选择的遗忘卷轴;
    public 幻化base 当前选择的幻化;
    public 传奇武器词条配置 传奇武器词条配置;
    public GameObject dpsUI;
    public GameObject 飞剑;
    public GameObject 万剑归宗飞剑;
    public GameObject 剑圣飞剑;
    public GameObject 勇者宝箱;
    public GameObject 王者宝箱;
    public GameObject 污秽宝箱;
    public GameObject 中毒buff;
    public Transform 锻造工具小包库存;
    public Transform 临时宝石库存;
    public Transform 临时锻造材料库存;
    public 锻造工具小包管理器 锻造工具小包管理器;

    /// <summary>
    /// Debounce delay for saving after forging inventory changes; each new change restarts the
    /// wait.
    /// </summary>
    [SerializeField] private float 锻造库存保存延迟 = 0.75f;

    private Coroutine 锻造库存保存协程;

    public bool 显示角色属性_打印日志;

    public bool 团灭后回退5层 = true;

    public List<GameObject> 隐藏的按钮;

    public enum 战斗风格类型
    {
        默认 = 0,
        左右出怪 = 1,
        左边出怪 = 2
    }

    public 战斗风格类型 战斗风格 = 战斗风格类型.默认;

    public GameObject 单独提示升级;
    public WindowsScreenSwitcher 切换;
    public GameObject 伤害统计面板;
    public 控件 控件;

    private float 删除敌人计时器;
    private float UI更新计时;
    /// <summary>
    /// UI text refresh period; 0.1 s means currency, level and blessing text are rewritten at most
    /// ten times per second.
    /// </summary>
    private const float UI更新间隔 = 0.1f;
    public float 删文件计时器;
    private float 货币检测计时器;
    private const float 货币检测间隔 = 1f;

    public GameObject 金手指;
    public Transform 伤害数字层;
    /// <summary>
    /// Time.time before which 尝试发射词条飞字 drops requests; starting at 0 lets the first request
    /// through.
    /// </summary>
    private float 下次词条飞字允许时间;
    private 设置UI _缓存设置UI;

    /// <summary>
    /// Per-frame caps for plain damage numbers: 8 at normal speed, 5 at double speed, and 3 at
    /// triple speed or faster, chosen in 获取当前普通伤害飞字上限.
    /// </summary>
    private const int 每帧普通伤害飞字上限 = 8;
    private const int 二倍速每帧普通伤害飞字上限 = 5;
    private const int 三倍速每帧普通伤害飞字上限 = 3;
    /// <summary>
    /// Frame number that the counter below belongs to; the initial -1 makes the first call on any
    /// frame start a fresh count.
    /// </summary>
    private int _普通伤害飞字帧 = -1;
    private int _普通伤害飞字数量;
    /// <summary>
    /// Where the next search for an inactive damage-number object starts, so successive searches
    /// walk the pool round-robin instead of rescanning from child 0.
    /// </summary>
    private int _伤害数字查找游标;

    /// <summary>
    /// Reused buffer of non-pooled dead units found by 清理死亡角色层; it is cleared at the start of each
    /// pass, and the Destroy calls run after the scan.
    /// </summary>
    private List<Transform> 待删除敌人列表 = new List<Transform>();

    /// <summary>
    /// Set in Awake; if several GamePlay components wake, the last one to do so wins.
    /// </summary>
    public static GamePlay Instance { get; private set; }

    /// <summary>
    /// 判断指定仓库索引是否为藏品仓库
    /// </summary>
    /// <param name="仓库索引">仓库索引</param>
    /// <returns>是否为藏品仓库</returns>
    public static bool 是藏品仓库(int 仓库索引)
    {
        // Only the current collection index matches; ordinary warehouses 1–9 do not.
        return 仓库索引 == 藏品仓库索引;
    }

    /// <summary>
    /// 获取当前角色等级上限
    /// 角色等级上限 = 冒险等级 × 5
    /// </summary>
    /// <returns>角色等级上限</returns>
    public int 获取角色等级上限()
    {
        // For example, adventure level 4 gives a cap of 20, so 角色可以升级 returns true for level 19
        // and false for 20.
        return 冒险等级 * 5;
    }

    /// <summary>
    /// 检查角色是否可以继续升级
    /// </summary>
    /// <param name="当前等级">角色当前等级</param>
    /// <returns>是否可以升级</returns>
    public bool 角色可以升级(int 当前等级)
    {
        return 当前等级 < 获取角色等级上限();
    }

    // 添加切换战斗风格的方法
    public void 设置战斗风格(int styleIndex)
    {
        // The integer comes straight from the button handlers below: 0 for 默认, 1 for 左右出怪 and 2
        // for 左边出怪, matching the enum's explicit values.
        战斗风格 = (战斗风格类型)styleIndex;

        // 切换战斗风格后触发新手任务完成
        try
        {
            // Guide errors are swallowed, so a failing tutorial hook cannot stop the save below.
            新手引导管理器.Instance?.切换战斗风格完成();
        }
        catch { }

        // 自动保存战斗风格到存档
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            // Saved immediately so the chosen style persists; skipped while the save system is not
            // available.
            层级.Instance.存档.保存游戏();
        }
    }

    public void 切换战斗风格_默认()
    {
        设置战斗风格(0);
    }

    public void 切换战斗风格_左右出怪()
    {
        设置战斗风格(1);
    }

    public void 切换战斗风格_左边出怪()
    {
        设置战斗风格(2);
    }

    public void 切换团灭回退()
    {
        // Flips the party-wipe rollback flag and saves it at once when a save object exists.
        团灭后回退5层 = !团灭后回退5层;
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }

    public void 关闭所有BOSS自动挑战()
    {
        //  关闭传奇BOSS自动挑战
        if (传奇BOSSUI.Instance != null)
        {
            // Stops the legendary boss auto-challenge first, then the adventure one. The cached 冒险
            // component is preferred, and the fallback looks it up from 层级's 冒险UI without storing
            // it.
            传奇BOSSUI.Instance.停止自动挑战();
        }
        
        //  使用缓存的冒险UI引用，避免冗余查询
        if (冒险 != null)
        {
            冒险.中断自动冒险挑战状态(true);
        }
        else if (层级.Instance != null && 层级.Instance.冒险UI != null)
        {
            var 冒险Component = 层级.Instance.冒险UI.GetComponent<冒险UI>();
            if (冒险Component != null)
            {
                冒险Component.中断自动冒险挑战状态(true);
            }
        }
    }

    // 语言判断：简体或繁体中文
    public bool 是否为中文语言()
    {
        return 语言 == 存档.语言.简体中文 || 语言 == 存档.语言.繁体中文;
    }

    public void 更新隐藏按钮显示状态()
    {
        if (隐藏的按钮 == null)
        {
            return;
        }

        // Buttons in this list are shown only while the language is Simplified or Traditional
        // Chinese and hidden otherwise; null entries are skipped.
        bool 应该显示 = 是否为中文语言();
        foreach (var btn in 隐藏的按钮)
        {
            if (btn != null)
            {
                btn.SetActive(应该显示);
            }
        }
    }

    // -----------------------------
    // 语言系统（存档 + 默认跟随系统 + I2 切换）
    // -----------------------------
    private static 存档.语言 检测系统语言()
    {
        // Reads Unity's system language first, using Unknown if that read throws, and maps the
        // supported languages directly; anything else continues to the culture-name check below.
        SystemLanguage lang;
        try
        {
            lang = Application.systemLanguage;
        }
        catch
        {
            lang = SystemLanguage.Unknown;
        }

        switch (lang)
        {
            case SystemLanguage.ChineseSimplified: return 存档.语言.简体中文;
            case SystemLanguage.ChineseTraditional: return 存档.语言.繁体中文;
            case SystemLanguage.Japanese: return 存档.语言.日语;
            case SystemLanguage.Korean: return 存档.语言.韩语;
            case SystemLanguage.English: return 存档.语言.英文;
            case SystemLanguage.Thai: return 存档.语言.泰语;
            case SystemLanguage.French: return 存档.语言.法语;
            case SystemLanguage.Spanish: return 存档.语言.西班牙语;
            case SystemLanguage.Portuguese: return 存档.语言.葡萄牙语;
            case SystemLanguage.German: return 存档.语言.德语;
            default:
                // 兜底：尝试用区域/Culture 再判断一次
                break;
        }

        // Second attempt from the .NET UI culture name, lowercased and matched by prefix. A
        // culture error is swallowed and leads to the Simplified Chinese default.
        try
        {
            var ci = System.Globalization.CultureInfo.InstalledUICulture ?? System.Globalization.CultureInfo.CurrentUICulture;
            var name = ci?.Name;
            if (!string.IsNullOrEmpty(name))
            {
                name = name.ToLowerInvariant();
                // Order matters: the script tags and the zh-tw, zh-hk and zh-mo regions are tested
                // before the bare zh prefix, so zh-HK becomes Traditional while zh-CN or zh-SG
                // fall through to Simplified.
                if (name.StartsWith("zh-hant")) return 存档.语言.繁体中文;
                if (name.StartsWith("zh-hans")) return 存档.语言.简体中文;
                if (name.StartsWith("zh-tw") || name.StartsWith("zh-hk") || name.StartsWith("zh-mo")) return 存档.语言.繁体中文;
                if (name.StartsWith("zh")) return 存档.语言.简体中文;
                if (name.StartsWith("ja")) return 存档.语言.日语;
                if (name.StartsWith("ko")) return 存档.语言.韩语;
                if (name.StartsWith("en")) return 存档.语言.英文;
                if (name.StartsWith("th")) return 存档.语言.泰语;
                if (name.StartsWith("fr")) return 存档.语言.法语;
                if (name.StartsWith("es")) return 存档.语言.西班牙语;
                if (name.StartsWith("pt")) return 存档.语言.葡萄牙语;
                if (name.StartsWith("de")) return 存档.语言.德语;
            }
        }
        catch { }

        // Used when neither source names a supported language.
        return 存档.语言.简体中文;
    }

    private static void 应用I2语言(存档.语言 lang)
    {
        // 统一联动到当前项目语言表（zh-CN / zh-Hant / 其他语言）
        switch (lang)
        {
            // Sets I2's current language by its language-source name; an enum value without a case
            // leaves the I2 language unchanged.
            case 存档.语言.简体中文:
                I2.Loc.LocalizationManager.CurrentLanguage = "Chinese (Simplified)";
                break;
            case 存档.语言.繁体中文:
                I2.Loc.LocalizationManager.CurrentLanguage = "Chinese (Traditional)";
                break;
            case 存档.语言.英文:
                I2.Loc.LocalizationManager.CurrentLanguage = "English";
                break;
            case 存档.语言.日语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Japanese";
                break;
            case 存档.语言.韩语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Korean";
                break;
            case 存档.语言.泰语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Thai";
                break;
            case 存档.语言.法语:
                I2.Loc.LocalizationManager.CurrentLanguage = "French";
                break;
            case 存档.语言.西班牙语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
                break;
            case 存档.语言.葡萄牙语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Portuguese";
                break;
            case 存档.语言.德语:
                I2.Loc.LocalizationManager.CurrentLanguage = "German";
                break;
        }
    }

    private void 初始化本地化语言_启动时()
    {
        // Decides the startup language. A saved 语言 key wins; a first launch follows the system and
        // writes that choice; and a key that fails to load is replaced by the system language. The
        // result goes to both the 语言 field and I2.
        存档.语言 lang = 存档.语言.简体中文;
        bool 已有语言存档 = false;
        try
        {
            已有语言存档 = ES3.KeyExists("语言");
        }
        catch
        {
            已有语言存档 = false;
        }

        if (!已有语言存档)
        {
            // 首次启动：跟随系统语言并写入存档
            lang = 检测系统语言();
            try
            {
                // Queued through 存档 rather than written here. A failure to queue is ignored, and
                // the language still applies for this session.
                存档.排队保存(f => f.Save<存档.语言>("语言", lang));
            }
            catch { }
        }
        else
        {
            try
            {
                // If the stored value exists but cannot be read, the catch below re-detects the
                // language and overwrites the key.
                lang = ES3.Load<存档.语言>("语言", 存档.语言.简体中文);
            }
            catch
            {
                // 存档读取失败：回退到系统语言并重新写入
                lang = 检测系统语言();
                try
                {
                    存档.排队保存(f => f.Save<存档.语言>("语言", lang));
                }
                catch { }
            }
        }

        // Both the field and I2 are set here, so currency formatting and translations agree on the
        // language.
        语言 = lang;
        应用I2语言(lang);
    }

    private void Awake()
    {
        // Registers the singleton before anything else, so code run from 初始化游戏 can reach
        // GamePlay.Instance.
        Instance = this;
        
        // 初始化DOTween容量，防止Tween数量超过上限
        if (DOTween.TotalActiveTweens() == 0)
        {
            // Capacity is raised only when no tweens are running yet, with room for 3000 tweeners
            // and 600 sequences.
            DOTween.SetTweensCapacity(3000, 600);
        }
        
        // 设置maximumDeltaTime，防止帧率骤降时delta触发碰撞穿透
        Time.maximumDeltaTime = 0.066f;
        
        // The language is applied before the name table is translated below, so that lookup reads
        // the chosen language.
        初始化本地化语言_启动时();

        女名字符表 = LocalizationManager.GetTranslation("女名表");
        // Creates an empty child holder when none is assigned. 初始化游戏 skips this child when it
        // clears GamePlay's children, so forging items kept here survive a return to the title.
        if (锻造工具小包库存 == null)
        {
            GameObject 锻造库存对象 = new GameObject("锻造工具小包库存");
            锻造库存对象.transform.SetParent(transform);
            锻造工具小包库存 = 锻造库存对象.transform;
        }
        if (锻造工具小包管理器 == null)
        {
            // Added at runtime when the scene does not supply one, so 重置锻造工具小包库存 has a manager to
            // call.
            锻造工具小包管理器 = gameObject.AddComponent<锻造工具小包管理器>();
        }
        // Runs last, after the language, the forging inventory and its manager are in place.
        初始化游戏();
    }


    public void click_dps图标()
    {
        声音.Instance.播放UI按钮();
        // Opens the DPS panel, then reports the guide step; guide errors are swallowed.
        dpsUI.SetActive(true);
        
        // 打开DPS面板后触发新手任务完成
        try
        {
            新手引导管理器.Instance?.打开DPS面板完成();
        }
        catch { }
    }

    public void 确认遗忘卷轴()
    {
        声音.Instance.播放UI按钮();
        // Nothing happens unless the attribute panel has a character. The scroll's refund is paid
        // in gold or diamonds before the chosen skill is removed.
        if (层级.Instance.单独角色属性框.对应角色 != null )
        {
            character 角色 = 层级.Instance.单独角色属性框.对应角色;

            // 全局货币统一接口：金币或钻石返还
            if (当前选择的遗忘卷轴.遗忘卷轴返还金币)
            {
                增加金币(当前选择的遗忘卷轴.遗忘卷轴返还数量);
            }
            else
            {
                增加钻石(当前选择的遗忘卷轴.遗忘卷轴返还数量);
            }
            // 遗忘序号 picks the slot to clear: 0 普攻, 1 战技, 2 终结技, 3 被动技能. Any other value removes
            // nothing, but the refund above has still been paid.
            switch (当前选择的遗忘卷轴.遗忘序号)
            {
                case 0:
                    if (角色.普攻 != null)
                    {
                        // Destroy takes effect at the end of the frame, so the skill is detached
                        // from 技能表 first; otherwise code reading 技能表's children in this frame
                        // would still find it.
                        if (角色.普攻.transform.parent == 角色.技能表)
                        {
                            角色.普攻.transform.SetParent(null);
                        }
                        Destroy(角色.普攻.gameObject);
                        角色.普攻 = null;
                    }
                    break;
                    
                case 1:
                    if (角色.战技 != null)
                    {
                        if (角色.战技.transform.parent == 角色.技能表)
                        {
                            角色.战技.transform.SetParent(null);
                        }
                        Destroy(角色.战技.gameObject);
                        角色.战技 = null;
                    }
                    break;
                    
                case 2:
                    if (角色.终结技 != null)
                    {
                        if (角色.终结技.transform.parent == 角色.技能表)
                        {
                            角色.终结技.transform.SetParent(null);
                        }
                        Destroy(角色.终结技.gameObject);
                        角色.终结技 = null;
                    }
                    break;
                    
                case 3:
                    
                    if (角色.被动技能 != null)
                    {
                        if (角色.被动技能.transform.parent == 角色.技能表)
                        {
                            角色.被动技能.transform.SetParent(null);
                        }
                        Destroy(角色.被动技能.gameObject);
                        角色.被动技能 = null;
                    }
                    break;
            }
            
            // The refresh waits 0.1 s, so the destroyed skill object is gone before the panels are
            // rebuilt.
            StartCoroutine(延迟刷新遗忘());
            
            if (当前选择的遗忘卷轴 != null)
            {
                string 物品名称 = 当前选择的遗忘卷轴.物品名字;
                // One scroll of the selected quality is consumed after the skill is removed; a
                // failed consumption is only logged.
                if (!库存管理.消耗物品(物品名称, 1, 当前选择的遗忘卷轴.品质, null))
                {
                    Debug.LogWarning($"[GamePlay] 遗忘卷轴消耗失败: {物品名称} x1");
                }
                当前选择的遗忘卷轴 = null;
            }
            
            确认使用遗忘卷轴.SetActive(false);
        }
    }


    public IEnumerator 延迟刷新遗忘()
    {
        // The delay lets the deferred Destroy complete; then currency text, portrait cards and the
        // attribute panel are rebuilt.
        yield return new WaitForSeconds(0.1f);



        刷新资源();
        层级.Instance.角色框父级.刷新容器();
        层级.Instance.单独角色属性框.刷新();
    }

    public void 取消遗忘卷轴()
    {
        声音.Instance.播放UI按钮();
        确认使用遗忘卷轴.SetActive(false);
    }

    public void 皮肤_是()
    {
        // 如果有选择的幻化，优先应用幻化
        if (当前选择的幻化 != null)
        {
            // A selected transmog takes precedence over a skin. It follows the order check,
            // consume, apply: 可以应用幻化 runs first, so a rejected transmog costs nothing, and the
            // item is consumed before 应用幻化 is called.
            if (层级.Instance.单独角色属性框 == null || 层级.Instance.单独角色属性框.对应角色 == null)
            {
                Debug.LogWarning("[GamePlay] 幻化确认：未选择角色");
                return;
            }

            string 角色名称 = 层级.Instance.单独角色属性框.对应角色.Cname;
            string 返回信息 = string.Empty;
            character 目标角色 = 层级.Instance.单独角色属性框.对应角色;

            // 先进行校验:若无法应用，就不要消耗物品
            if (幻化管理器.Instance == null || !幻化管理器.Instance.可以应用幻化(目标角色, 当前选择的幻化, out 返回信息))
            {
                Debug.LogWarning($"[GamePlay] 幻化确认失败: {返回信息}");
                声音.Instance.播放SE(声音.Instance.错误UI);
                return;
            }

            // 先消耗物品（校验通过后再消耗）
            if (!扣除皮肤物品(当前选择的幻化.物品名字, 1, 当前选择的幻化.品质))
            {
                Debug.LogWarning($"[GamePlay] 幻化消耗失败: {当前选择的幻化.物品名字}");
                声音.Instance.播放SE(声音.Instance.错误UI);
                return;
            }

            // 再应用幻化
            bool 应用成功 = 幻化管理器.Instance != null &&
                          幻化管理器.Instance.应用幻化(目标角色, 当前选择的幻化);

            // On success, both selections are cleared and the UI refresh is deferred by 0.1 s.
            if (应用成功)
            {
                声音.Instance.播放UI按钮();
                确认使用物品.SetActive(false);
                当前选择的幻化 = null;
                当前选择的皮肤 = null;
                StartCoroutine(延迟刷新());
                return;
            }

            Debug.LogWarning($"[GamePlay] 幻化应用失败: {当前选择的幻化.物品名字}");
            声音.Instance.播放SE(声音.Instance.错误UI);
            return;
        }

        // 处理皮肤
        if (当前选择的皮肤 == null)
        {
            Debug.LogWarning("[GamePlay] 皮肤_是：当前选择的皮肤为 null");
            return;
        }

        if (层级.Instance.单独角色属性框 == null || 层级.Instance.单独角色属性框.对应角色 == null)
        {
            Debug.LogWarning("[GamePlay] 皮肤_是：未选择角色");
            return;
        }

        // Skin path. The skin must suit the selected character's 角色职业; otherwise only the error
        // sound plays and nothing is consumed.
        if (当前选择的皮肤.适配指定职业(层级.Instance.单独角色属性框.对应角色.角色职业))
        {
            声音.Instance.播放UI按钮();
            int 立绘序号 = 层级.Instance.单独角色属性框.对应角色.立绘索引;

            // ✅ 1. 获取旧角色信息
            character 旧角色 = 层级.Instance.单独角色属性框.对应角色;
            // The skin decides which portrait prefab in the profession's list to use.
            int 新立绘索引 = 当前选择的皮肤.获取立绘序号(旧角色.角色职业);

            // 保存旧角色的所有属性
            Transform 旧父级 = 旧角色.transform.parent;
            Vector3 旧位置 = 旧角色.transform.localPosition;
            // NaN 位置保护
            if (float.IsNaN(旧位置.x) || float.IsNaN(旧位置.y) || float.IsNaN(旧位置.z) ||
                float.IsInfinity(旧位置.x) || float.IsInfinity(旧位置.y) || float.IsInfinity(旧位置.z))
            {
                // A NaN or infinite local position is replaced by the origin, so the new portrait
                // does not inherit an invalid position.
                旧位置 = Vector3.zero;
            }
            角色状态 旧状态 = 旧角色.状态;
            string 旧名字 = 旧角色.Cname;

            // ✅ 2. 生成新立绘，属性由后续代码从旧角色复制
            List<GameObject> 立绘表 = 获取角色立绘表(旧角色.角色职业);

            // Validated before any item is consumed. A profession with no mapped list yields an
            // empty list, so any index fails here and the skin stays in the inventory.
            if (立绘表 == null || 新立绘索引 < 0 || 新立绘索引 >= 立绘表.Count)
            {
                Debug.LogError("立绘索引超出范围");
                return;
            }

            // Consumption comes after validation and before instantiation, so a failed deduction
            // leaves the scene untouched.
            if (!扣除皮肤物品(当前选择的皮肤.物品名字, 1, 当前选择的皮肤.品质))
            {
                声音.Instance.播放SE(声音.Instance.错误UI);
                return;
            }

            // 实例化新角色
            GameObject 新立绘 = Instantiate(立绘表[新立绘索引]);
            // A prefab without a character component is destroyed at once; by this point the skin
            // item has already been deducted.
            character 新角色 = 新立绘.GetComponent<character>();
            if (新角色 == null)
            {
                Debug.LogError("新角色缺少character组件");
                Destroy(新立绘);
                return;
            }

            // ✅ 关键：将新角色标记为玩家创建
            新角色.标记为玩家角色();

            // The ID copy is wrapped, so a throwing setter does not abort the swap.
            try
            {
                新角色.角色ID = 旧角色.角色ID;
            }
            catch { }

            // ========== 开始继承 character 脚本的所有可序列化属性 ==========
            // 基础属性
            新角色.立绘索引 = 新立绘索引;
            // Identity fields are set before the full copy; 继承角色属性 repeats several of them.
            新角色.角色职业 = 旧角色.角色职业;
            新角色.Cname = 旧角色.Cname;
            新角色.level = 旧角色.level;
            新角色.已保留职业 = 旧角色.已保留职业;
            新角色.转生次数 = 旧角色.转生次数;
            新角色.角色锁定 = 旧角色.角色锁定;

            // 初始化技能表（每个全新立绘需要创建）
            GameObject 新技能表对象 = new GameObject("技能层");
            // Every fresh portrait gets its own empty 技能层 child, because 复制角色技能 only copies when
            // both characters have a 技能表.
            新角色.技能表 = 新技能表对象.transform;
            新技能表对象.transform.SetParent(新立绘.transform);

            // ✅ 3. 先将新立绘挂载到正确位置（复用旧角色的父对象和位置）
            新立绘.transform.SetParent(旧父级);
            // The new portrait takes the old one's parent and local position, with unit scale.
            新立绘.transform.localPosition = 旧位置;
            新立绘.transform.localScale = new Vector3(1, 1, 1); // 与预制体一致

            // 确保碰撞体状态正确
            CapsuleCollider2D 新立绘碰撞体 = 新立绘.GetComponent<CapsuleCollider2D>();
            // The collider is made solid; this relies on the prefab carrying a CapsuleCollider2D.
            新立绘碰撞体.isTrigger = false;

            // ✅ 4. 重新绑定装备层（必须，装备层是预制体的子对象，新立绘需要自己的引用）
            if (新角色.装备层 == null)
            {
                // 自动创建装备层子对象结构
                新角色.装备层 = Instantiate(this.装备层, 新角色.transform).GetComponent<装备层>();
            }

            // ✅ 5. 复制旧角色的所有属性（含装备与技能）
            继承角色属性(新角色, 旧角色);

            // ✅ 9. 状态恢复
            if (旧状态 != 角色状态.死亡)
            {
                // The old state carries over, except that a dead character comes back idle.
                新角色.状态 = 旧状态;
            }
            else
            {
                新角色.状态 = 角色状态.闲置;
            }

            // ✅ 10. 刷新重力设置（根据父对象）
            if (旧父级 == 层级.Instance.待战区 || 旧父级 == 层级.Instance.复活区)
            {
                // Characters parked in the waiting or revive area get no gravity; those in the
                // player layer or anywhere else get gravity 1.
                新立绘.GetComponent<Rigidbody2D>().gravityScale = 0;
            }
            else if (旧父级 == 层级.Instance.玩家层)
            {
                新立绘.GetComponent<Rigidbody2D>().gravityScale = 1;
            }
            else
            {
                新立绘.GetComponent<Rigidbody2D>().gravityScale = 1;
            }

            // ✅ 13. 确保新角色已选中
            层级.Instance.存档.更新角色立绘索引(旧名字, 新立绘索引);
            // The save entry is updated under the old name, which the copy kept unchanged. The
            // panel is pointed at the new character before the old object is destroyed.
            层级.Instance.单独角色属性框.对应角色 = 新角色;

            // ✅ 14. 销毁旧角色
            Destroy(旧角色.gameObject);

            // ✅ 15. 刷新UI

            StartCoroutine(延迟刷新());

            // ✅ 16. 清理临时状态
            确认使用物品.SetActive(false);
            // Closes the confirm dialog and clears 当前选择的皮肤. 当前选择的幻化 needs no clearing, because
            // this path only runs when it is already null.
            当前选择的皮肤 = null;
            层级.Instance.存档.允许存档 = true;
        }
        else
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
        }
    }

    public IEnumerator 延迟刷新()
    {
        // Runs 0.1 s later, so Destroy calls from the same frame have completed, then rebuilds the
        // portrait cards, the attribute panel and the inventory view.
        yield return new WaitForSeconds(0.1f);
        刷新头像();
        层级.Instance.单独角色属性框.刷新();
        层级.Instance.角色框父级.刷新容器();

        // The talent panel is refreshed only when it is open.
        if (层级.Instance.天赋UI != null && 层级.Instance.天赋UI.activeSelf)
        {
            var 天赋Component = 层级.Instance.天赋UI.GetComponent<天赋UI>();
            if (天赋Component != null)
            {
                天赋Component.刷新(false);
            }
        }

        库存管理.刷新UI显示();
    }

    public void 皮肤_否()
    {
        声音.Instance.播放UI按钮();
        确认使用物品.SetActive(false);
        当前选择的皮肤 = null;
        当前选择的幻化 = null;
    }

    // 获取当前角色对应的立绘表
    private List<GameObject> 获取角色立绘表(character.职业 职业)
    {
        // Starts as an empty list, so an unmapped profession returns an empty list rather than
        // null.
        List<GameObject> 立绘表 = new List<GameObject>();

        switch (职业)
        {
            case character.职业.刺客:
            case character.职业.忍者:
            case character.职业.暗影猎手:
                立绘表 = 层级.Instance.角色表.刺客立绘表;
                break;
            case character.职业.法师:
            case character.职业.冰法师:
            case character.职业.雷法师:
                立绘表 = 层级.Instance.角色表.法师立绘表;
                break;
            case character.职业.炼金术士:
            case character.职业.发明家:
            case character.职业.火焰术士:
                立绘表 = 层级.Instance.角色表.炼金术士立绘表;
                break;
            case character.职业.剑宗:
                立绘表 = 层级.Instance.角色表.剑宗立绘表;
                break;
            case character.职业.精灵游侠:
                立绘表 = 层级.Instance.角色表.精灵游侠立绘表;
                break;
            case character.职业.战士:
            case character.职业.狂战士:
                立绘表 = 层级.Instance.角色表.战士立绘表;
                break;
            case character.职业.弓箭手:
            case character.职业.猎人:
                立绘表 = 层级.Instance.角色表.弓箭手立绘表;
                break;
            case character.职业.骑士:
                立绘表 = 层级.Instance.角色表.骑士立绘表;
                break;
            case character.职业.武僧:
            case character.职业.气宗:
                立绘表 = 层级.Instance.角色表.武僧立绘表;
                break;
            case character.职业.牧师:
            case character.职业.主教:
            case character.职业.神眷者:
                立绘表 = 层级.Instance.角色表.牧师立绘表;
                break;
            case character.职业.死灵法师:
                立绘表 = 层级.Instance.角色表.死灵法师立绘表;
                break;
            case character.职业.死亡骑士:
                立绘表 = 层级.Instance.角色表.死亡骑士立绘表;
                break;
            case character.职业.守墓人:
                立绘表 = 层级.Instance.角色表.守墓人立绘表;
                break;
        }

        return 立绘表;
    }

    // 继承旧角色的所有属性到新角色
    private void 继承角色属性(character 目标角色, character 源角色)
    {
        // 基础伤害属性
        目标角色.最大物理伤害 = 源角色.最大物理伤害;
        // Copies the base stats. The true_ values follow in a second pass after talents, equipment
        // and skills have been copied.
        目标角色.最大魔法伤害 = 源角色.最大魔法伤害;
        目标角色.最小物理伤害 = 源角色.最小物理伤害;
        目标角色.最小魔法伤害 = 源角色.最小魔法伤害;
        目标角色.防御 = 源角色.防御;

        // 战斗相关属性
        目标角色.移动速度 = 源角色.移动速度;
        目标角色.暴击概率 = 源角色.暴击概率;
        目标角色.暴击伤害 = 源角色.暴击伤害;
        目标角色.闪避率 = 源角色.闪避率;
        目标角色.品质 = 源角色.品质;
        目标角色.已保留职业 = 源角色.已保留职业;
        目标角色.转生次数 = 源角色.转生次数;
        目标角色.角色锁定 = 源角色.角色锁定;

        // 元素掌握
        目标角色.火焰掌握 = 源角色.火焰掌握;
        目标角色.冰霜掌握 = 源角色.冰霜掌握;
        目标角色.雷电掌握 = 源角色.雷电掌握;
        目标角色.神圣掌握 = 源角色.神圣掌握;
        目标角色.黑暗掌握 = 源角色.黑暗掌握;
        目标角色.毒掌握 = 源角色.毒掌握;
        目标角色.宠物掌握 = 源角色.宠物掌握;
        目标角色.maxhp = 源角色.maxhp;
        目标角色.maxmp = 源角色.maxmp;
        目标角色.hp = 源角色.hp;
        目标角色.mp = 源角色.mp;

        // 额外属性
        目标角色.吸血 = 源角色.吸血;
        目标角色.反弹伤害 = 源角色.反弹伤害;
        目标角色.hp回复 = 源角色.hp回复;
        目标角色.mp回复 = 源角色.mp回复;
        目标角色.冷却缩减 = 源角色.冷却缩减;
        目标角色.true_冷却缩减 = 源角色.true_冷却缩减;

        // 成长和等级
        目标角色.成长 = 源角色.成长;
        目标角色.exp = 源角色.exp;
        目标角色.maxexp = 源角色.maxexp;
        目标角色.level = 源角色.level;
        目标角色.Cname = 源角色.Cname; // 角色名称
        目标角色.isboy = 源角色.isboy; // 是否男性
        // Core attributes are copied element by element into the target's own list, which is
        // emptied first.
        目标角色.核心属性.Clear();
        foreach (var 核心属性 in 源角色.核心属性)
        {
            目标角色.核心属性.Add(核心属性);
        }
        
        // 初始化天赋List（需要在强制职业匹配之前，避免NullReferenceException）
        if (源角色.天赋 != null && 源角色.天赋.Count > 0)
        {
            // When the source has talents, they replace the target's. When it has none, the target
            // keeps its own list, which is created empty if missing.
            if (目标角色.天赋 == null)
            {
                目标角色.天赋 = new List<int>();
            }
            
            目标角色.天赋.Clear();
            foreach (var item in 源角色.天赋)
            {
                目标角色.天赋.Add(item);
            }
        }
        else if (目标角色.天赋 == null)
        {
            目标角色.天赋 = new List<int>();
        }

        // Runs after core attributes and talents are copied, so it aligns those copies with the
        // profession.
        目标角色.职业匹配核心属性(); // 确保核心属性和天赋匹配职业
        // Both characters resync their slot references before copying, so 复制角色装备 reads up-to-date
        // fields and slot children.
        源角色.强制同步装备槽位引用();
        目标角色.强制同步装备槽位引用();
        复制角色装备(目标角色, 源角色); // 复制装备
        复制角色技能(目标角色, 源角色); // 复制技能
        // true_ stats are taken from the source after equipment and skills are in place, so the
        // new character starts with the old computed values.
        目标角色.true_最大物理伤害 = 源角色.true_最大物理伤害;
        目标角色.true_最大魔法伤害 = 源角色.true_最大魔法伤害;
        目标角色.true_最小物理伤害 = 源角色.true_最小物理伤害;
        目标角色.true_最小魔法伤害 = 源角色.true_最小魔法伤害;
        目标角色.true_防御 = 源角色.true_防御;

        目标角色.true_移动速度 = 源角色.true_移动速度;
        目标角色.true_暴击概率 = 源角色.true_暴击概率;
        目标角色.true_暴击伤害 = 源角色.true_暴击伤害;
        目标角色.true_闪避率 = 源角色.true_闪避率;

        // 元素掌握
        目标角色.true_火焰掌握 = 源角色.true_火焰掌握;
        目标角色.true_冰霜掌握 = 源角色.true_冰霜掌握;
        目标角色.true_雷电掌握 = 源角色.true_雷电掌握;
        目标角色.true_神圣掌握 = 源角色.true_神圣掌握;
        目标角色.true_黑暗掌握 = 源角色.true_黑暗掌握;
        目标角色.true_毒掌握 = 源角色.true_毒掌握;
        目标角色.true_宠物掌握 = 源角色.true_宠物掌握;

        // 额外属性
        目标角色.true_吸血 = 源角色.true_吸血;
        目标角色.true_伤害反弹 = 源角色.true_伤害反弹;

        // 生命值和法力值
        目标角色.true_maxHP = 源角色.true_maxHP;
        目标角色.true_maxMP = 源角色.true_maxMP;
        目标角色.true_HP回复 = 源角色.true_HP回复;
        目标角色.true_MP回复 = 源角色.true_MP回复;
        目标角色.true_冷却缩减 = 源角色.true_冷却缩减;

        // 护盾属性
        目标角色.true_护盾 = 源角色.true_护盾;
        目标角色.true_max护盾 = 源角色.true_max护盾;

        // 当前生命值和法力值设为最大值
        目标角色.true_hp = 目标角色.true_maxHP;
        // Current HP (set just above) and MP are set to the copied maximums rather than copied, so
        // the swapped character starts full.
        目标角色.true_mp = 目标角色.true_maxMP;
    }

    private EquipBase 获取角色真实装备(character 角色, EquipBase 引用装备, System.Func<装备层, Transform> 槽位选择器)
    {
        // Returns the field reference when it is set. Otherwise returns the first child of the
        // slot chosen by 槽位选择器, or null when the character, its 装备层, the selector or the slot is
        // missing or empty.
        if (引用装备 != null)
        {
            return 引用装备;
        }

        if (角色 == null || 角色.装备层 == null || 槽位选择器 == null)
        {
            return null;
        }

        Transform 槽位 = 槽位选择器(角色.装备层);
        if (槽位 == null || 槽位.childCount <= 0)
        {
            return null;
        }

        return 槽位.GetChild(0).GetComponent<EquipBase>();
    }

    private void 清空角色装备槽(Transform 槽位, ref EquipBase 引用)
    {
        if (槽位 == null)
        {
            return;
        }

        // Walks the children backwards and destroys each. Destroy is deferred, so the children
        // still count until the frame ends.
        for (int i = 槽位.childCount - 1; i >= 0; i--)
        {
            Destroy(槽位.GetChild(i).gameObject);
        }

        // The character's field for this slot is cleared through ref.
        引用 = null;
    }

    // 复制旧角色的装备层里的所有装备
    private void 复制角色装备(character 目标角色, character 源角色)
    {
        // Each missing piece is logged and stops the copy before any slot is touched.
        if(目标角色 == null)
        {
            Debug.LogError("[复制角色装备] 目标角色为空，无法复制装备");
            return;
        }
        if(源角色 == null)
        {
            Debug.LogError("[复制角色装备] 源角色为空，无法复制装备");
            return;
        }
        if(目标角色.装备层 == null)
        {
            Debug.LogError("[复制角色装备] 目标角色 " + 目标角色.Cname + " 的装备层为空，无法复制装备");
            return;
        }
        // All eight slot transforms must exist on the target, since each copied item is parented
        // directly under its slot.
        if(目标角色.装备层.武器 == null || 目标角色.装备层.头盔 == null || 目标角色.装备层.衣服 == null ||
           目标角色.装备层.裤子 == null || 目标角色.装备层.鞋子 == null || 目标角色.装备层.手套 == null ||
           目标角色.装备层.饰品 == null || 目标角色.装备层.副手 == null)
        {
            Debug.LogError("[复制角色装备] 目标角色 " + 目标角色.Cname + " 的装备槽不完整，无法复制装备");
            return;
        }

        // Target slots are emptied first, so default items from the new prefab do not sit beside
        // the copies.
        清空角色装备槽(目标角色.装备层.武器, ref 目标角色.武器);
        清空角色装备槽(目标角色.装备层.头盔, ref 目标角色.头盔);
        清空角色装备槽(目标角色.装备层.衣服, ref 目标角色.衣服);
        清空角色装备槽(目标角色.装备层.裤子, ref 目标角色.裤子);
        清空角色装备槽(目标角色.装备层.鞋子, ref 目标角色.鞋子);
        清空角色装备槽(目标角色.装备层.手套, ref 目标角色.手套);
        清空角色装备槽(目标角色.装备层.饰品, ref 目标角色.饰品);
        清空角色装备槽(目标角色.装备层.副手, ref 目标角色.副手);

        // 从源角色的装备层复制每个装备
        // 武器
        EquipBase 源武器 = 获取角色真实装备(源角色, 源角色.武器, x => x.武器);
        // Each of the eight slots repeats the same steps: find the source item, clone it under the
        // target slot, give the clone a 词条容器 child, rebuild its affix list, set the wearer and
        // store it in the matching field. An empty source slot leaves the target slot empty.
        if (源武器 != null)
        {
            GameObject 副本 = Instantiate(源武器.gameObject, 目标角色.装备层.武器);
            创建装备词条容器(副本);
            EquipBase 复制装备 = 副本.GetComponent<EquipBase>();
            // The affix list is rebuilt from the clone's own child components, and each affix's
            // 父装备 is set to the clone.
            重建装备词条列表(复制装备);
            if (复制装备 != null) 复制装备.穿戴者 = 目标角色;
            目标角色.武器 = 复制装备;
        }

        // 头盔
        EquipBase 源头盔 = 获取角色真实装备(源角色, 源角色.头盔, x => x.头盔);
        if (源头盔 != null)
        {
            GameObject 副本 = Instantiate(源头盔.gameObject, 目标角色.装备层.头盔);
            创建装备词条容器(副本);
            EquipBase 复制装备 = 副本.GetComponent<EquipBase>();
            重建装备词条列表(复制装备);
            if (复制装备 != null) 复制装备.穿戴者 = 目标角色;
            目标角色.头盔 = 复制装备;
        }

        // 衣服
        EquipBase 源衣服 = 获取角色真实装备(源角色, 源角色.衣服, x => x.衣服);
        if (源衣服 != null)
        {
            GameObject 副本 = Instantiate(源衣服.gameObject, 目标角色.装备层.衣服);
            创建装备词条容器(副本);
            EquipBase 复制装备 = 副本.GetComponent<EquipBase>();
            重建装备词条列表(复制装备);
            if (复制装备 != null) 复制装备.穿戴者 = 目标角色;
            目标角色.衣服 = 复制装备;
        }

        // 裤子
        EquipBase 源裤子 = 获取角色真实装备(源角色, 源角色.裤子, x => x.裤子);
        if (源裤子 != null)
        {
            GameObject 副本 = Instantiate(源裤子.gameObject, 目标角色.装备层.裤子);
            创建装备词条容器(副本);
            EquipBase 复制装备 = 副本.GetComponent<EquipBase>();
            重建装备词条列表(复制装备);
            if (复制装备 != null) 复制装备.穿戴者 = 目标角色;
            目标角色.裤子 = 复制装备;
        }

        // 鞋子
        EquipBase 源鞋子 = 获取角色真实装备(源角色, 源角色.鞋子, x => x.鞋子);
        if (源鞋子 != null)
        {
            GameObject 副本 = Instantiate(源鞋子.gameObject, 目标角色.装备层.鞋子);
            创建装备词条容器(副本);
            EquipBase 复制装备 = 副本.GetComponent<EquipBase>();
            重建装备词条列表(复制装备);
            if (复制装备 != null) 复制装备.穿戴者 = 目标角色;
            目标角色.鞋子 = 复制装备;
        }

        // 手套
        EquipBase 源手套 = 获取角色真实装备(源角色, 源角色.手套, x => x.手套);
        if (源手套 != null)
        {
            GameObject 副本 = Instantiate(源手套.gameObject, 目标角色.装备层.手套);
            创建装备词条容器(副本);
            EquipBase 复制装备 = 副本.GetComponent<EquipBase>();
            重建装备词条列表(复制装备);
            if (复制装备 != null) 复制装备.穿戴者 = 目标角色;
            目标角色.手套 = 复制装备;
        }

        // 饰品
        EquipBase 源饰品 = 获取角色真实装备(源角色, 源角色.饰品, x => x.饰品);
        if (源饰品 != null)
        {
            GameObject 副本 = Instantiate(源饰品.gameObject, 目标角色.装备层.饰品);
            创建装备词条容器(副本);
            EquipBase 复制装备 = 副本.GetComponent<EquipBase>();
            重建装备词条列表(复制装备);
            if (复制装备 != null) 复制装备.穿戴者 = 目标角色;
            目标角色.饰品 = 复制装备;
        }

        // 副手
        EquipBase 源副手 = 获取角色真实装备(源角色, 源角色.副手, x => x.副手);
        if (源副手 != null)
        {
            GameObject 副本 = Instantiate(源副手.gameObject, 目标角色.装备层.副手);
            创建装备词条容器(副本);
            EquipBase 复制装备 = 副本.GetComponent<EquipBase>();
            重建装备词条列表(复制装备);
            if (复制装备 != null) 复制装备.穿戴者 = 目标角色;
            目标角色.副手 = 复制装备;
        }
    }

    // 复制旧角色的技能表里的所有技能
    private void 复制角色技能(character 目标角色, character 源角色)
    {
        // 清空目标角色的技能表
        if (源角色.技能表 != null && 目标角色.技能表 != null)
        {
            // 清空现有技能
            for (int i = 目标角色.技能表.childCount - 1; i >= 0; i--)
            {
                // Existing skills under the target's 技能表 are destroyed before copying; a freshly
                // created 技能层 has nothing to remove.
                Destroy(目标角色.技能表.GetChild(i).gameObject);
            }

            // 复制源角色的技能
            for (int i = 0; i < 源角色.技能表.childCount; i++)
            {
                // 创建技能实例
                GameObject 技能实例 = Instantiate(
                    源角色.技能表.GetChild(i).gameObject,
                    目标角色.技能表
                );

                // Each source skill object is cloned under the target's 技能表, and its 释放者 is
                // pointed at the target; a clone without a SkillBase is kept as it is.
                if (技能实例 != null)
                {
                    // 获取技能组件
                    SkillBase 新技能 = 技能实例.GetComponent<SkillBase>();

                    // 设置新技能的释放者
                    if (新技能 != null)
                    {
                        新技能.释放者 = 目标角色;
                    }
                }
            }

            // 刷新技能状态
            目标角色.刷新技能();
        }
    }

    private bool 扣除皮肤物品(string 物品名称, int 扣除数量, int? 选择品质 = null)
    {
        int 实际扣除数量 = 扣除数量;
        // Passes the quality filter through to 消耗物品 and returns its result; the inventory view is
        // refreshed in both cases.
        bool 扣除成功 = 库存管理.消耗物品(物品名称, 实际扣除数量, 选择品质, null);

        if (!扣除成功)
        {
            Debug.LogWarning(string.Format(
                "[GamePlay] 皮肤消耗未完全完成: {0} x{1}",
                物品名称,
                实际扣除数量));
        }

        库存管理.刷新UI显示();
        return 扣除成功;
    }

    //创建兔子
    public 兔子 创建兔子()
    {
        // Spawns a rabbit under 兔子层 and returns its 兔子 component.
        GameObject 兔子实例 = Instantiate(兔子预制体, 兔子层);
        return 兔子实例.GetComponent<兔子>();
    }


    public void 获得赐福(赐福base cf, int 品质 = 0)
    {
        赐福 = cf.赐福;
        // 1800 seconds matches the 30 passed to the duration text below and the 30 × 60 used on
        // renewal in Update.
        赐福剩余时间 = 1800;
        赐福品质 = 品质;
        卡牌赐福.gameObject.SetActive(true);

        // Set card content
        赐福名称.text = LocalizationManager.GetTranslation("赐福_"+cf.赐福);
        // The name and description come from keys built from the enum name. The description
        // inserts the blessing's 数值 and appends the 30-minute duration line.
        赐福描述.text = string.Format(LocalizationManager.GetTranslation("赐福描述_"+cf.赐福), cf.数值)+string.Format(LocalizationManager.GetTranslation("通用_持续分钟"),30);
        赐福数值 = cf.数值;
        卡牌赐福.sprite = cf.背景图;
        // Both the small and the enlarged card copy the sprite and the material of the blessing
        // prefab's Image.
        卡牌赐福.GetComponent<Image>().material = cf.GetComponent<Image>().material;
        放大卡牌赐福.GetComponent<Image>().sprite = cf.背景图;
        放大卡牌赐福.GetComponent<Image>().material = cf.GetComponent<Image>().material;

        try
        {
            新手引导管理器.Instance?.购买赐福完成();
        }
        catch { }
    }

    public void 获得赐福(赐福base cf, int 品质, int 购买家园币价格)
    {
        // Grants the blessing, then stores the home-coin renewal price, clamped to zero or more,
        // without turning on auto-renewal.
        获得赐福(cf, 品质);
        try
        {
            var 当前存档 = 层级.Instance?.存档?.获取当前玩家存档类();
            if (当前存档 != null)
            {
                当前存档.赐福续费家园币价格 = Mathf.Max(0, 购买家园币价格);
            }
        }
        catch { }
    }

    public void 获得赐福(赐福base cf, int 品质, 赐福续费货币类型 续费货币类型, int 续费价格)
    {
        // Grants the blessing and turns on auto-renewal, then records the renewal currency and
        // price in the current save.
        获得赐福(cf, 品质);

        // ✅ 购买钻石赐福时，开启自动续费（金币/家园币都适用）
        自动续费赐福 = true;

        try
        {
            var 当前存档 = 层级.Instance?.存档?.获取当前玩家存档类();
            if (当前存档 != null)
            {
                当前存档.赐福续费货币 = 续费货币类型;
                当前存档.赐福续费价格 = Mathf.Max(0, 续费价格);
                // The home-coin price is kept only for home-coin renewals and set to 0 otherwise,
                // since Update picks the home-coin path whenever that price is above 0.
                当前存档.赐福续费家园币价格 = (续费货币类型 == 赐福续费货币类型.家园币)
                    ? Mathf.Max(0, 续费价格)
                    : 0;
            }
        }
        catch { }
    }

    public void 切换自动晋级更高难度和新副本()
    {
        // Flips the auto-advance flag and saves it at once when a save object exists.
        自动晋级更高难度和新副本 = !自动晋级更高难度和新副本;
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }

    public void 规范化赐福状态()
    {
        // Brings loaded blessing data into a consistent state. Negative time becomes 0, and a
        // missing or expired blessing clears type, time and quality and hides both cards.
        if (赐福剩余时间 < 0f)
        {
            赐福剩余时间 = 0f;
        }

        if (赐福 == 全局赐福.无赐福 || 赐福剩余时间 <= 0f)
        {
            赐福 = 全局赐福.无赐福;
            赐福剩余时间 = 0f;
            赐福品质 = 0;

            if (卡牌赐福 != null)
            {
                卡牌赐福.gameObject.SetActive(false);
            }
            if (放大卡牌赐福 != null)
            {
                放大卡牌赐福.SetActive(false);
            }
        }
    }

    public void 恢复赐福UI()
    {
        // Nothing is rebuilt without an active blessing or a prefab table; the remaining time is
        // left as loaded.
        if (赐福 == 全局赐福.无赐福 || 赐福剩余时间 <= 0)
        {
            return;
        }
        
        if (赐福预制体表 == null || 赐福预制体表.Count == 0)
        {
            return;
        }
        
        // 在预制体表中查找对应的赐福
        赐福base 目标赐福 = null;
        // The first prefab whose 赐福 matches wins.
        foreach (var cf in 赐福预制体表)
        {
            if (cf != null && cf.赐福 == 赐福)
            {
                目标赐福 = cf;
                break;
            }
        }
        
        if (目标赐福 == null)
        {
            Debug.LogWarning(string.Format("[赐福] 未找到赐福预制体: {0}", 赐福));
            return;
        }
        
        // 恢复卡牌赐福UI
        卡牌赐福.gameObject.SetActive(true);
        赐福名称.text = LocalizationManager.GetTranslation("赐福_"+赐福);
        // Uses the saved 赐福数值 rather than the prefab's 数值, so the restored text shows the value
        // granted at purchase.
        赐福描述.text = string.Format(LocalizationManager.GetTranslation("赐福描述_"+赐福), 赐福数值)+string.Format(LocalizationManager.GetTranslation("通用_持续分钟"),30);
        卡牌赐福.sprite = 目标赐福.背景图;
        卡牌赐福.GetComponent<Image>().material = 目标赐福.GetComponent<Image>().material;
        放大卡牌赐福.GetComponent<Image>().sprite = 目标赐福.背景图;
        放大卡牌赐福.GetComponent<Image>().material = 目标赐福.GetComponent<Image>().material;
    }

    public void 放大赐福()
    {
        // Showing the enlarged card hides the small tooltip, and Update keeps it hidden while the
        // card stays open.
        层级.Instance.小提示框.SetActive(false);
        放大卡牌赐福.SetActive(true);
    }

    public void 缩小赐福()
    {
        放大卡牌赐福.SetActive(false);
    }

    // Q弹动画效果，避免缩放冲突
    public void Q弹UI(Transform ui)
    {
        if (ui == null) return;// 弹跳状态检查，防止重复触发、
        if (UI动画状态字典.ContainsKey(ui) && UI动画状态字典[ui])
            return;
        // A transform whose flag is set is ignored, so the scale captured next is never a
        // mid-shake value. The 0.2 s shake, with strength 0.2, vibrato 10 and randomness 90,
        // restores that scale and clears the flag when it completes.
        UI动画状态字典[ui] = true;
        // 保存原始缩放值
        Vector3 originalScale = ui.localScale;

        // 弹跳动画结束后恢复状态
        ui.DOShakeScale(0.2f, 0.2f, 10, 90, true, ShakeRandomnessMode.Full)
            .onComplete += () =>
            {
                // 动画结束后立即恢复原始缩放
                ui.localScale = originalScale;
                // 重置弹跳状态
                if (UI动画状态字典.ContainsKey(ui))
                    UI动画状态字典[ui] = false;
            };
    }

    // 状态字典 - 用于跟踪弹跳状态，防止冲突
    private Dictionary<Transform, bool> UI动画状态字典 = new Dictionary<Transform, bool>();

    // 清理状态字典
    public void 清理UI动画状态字典()
    {
        // Keys are gathered first and removed afterwards, because a Dictionary cannot be modified
        // while it is being enumerated. Unity's overloaded == makes destroyed transforms compare
        // equal to null.
        List<Transform> keysToRemove = new List<Transform>();
        foreach (var kvp in UI动画状态字典)
        {
            if (kvp.Key == null)
            {
                keysToRemove.Add(kvp.Key);
            }
        }
        foreach (var key in keysToRemove)
        {
            UI动画状态字典.Remove(key);
        }
    }
    
    public void 显示提示框()
    {
        // The upgrade hint appears after 2 seconds, with a bounce.
        StartCoroutine(提示框());
    }

    public void 延迟置顶()
    {
        StartCoroutine(置顶顶());
    }
    public IEnumerator 置顶顶()
    {
        // Waits 0.04 s before asking the screen switcher to change the current display.
        yield return new WaitForSeconds(0.04f);
        切换.切换当前显示器();
    }
    public IEnumerator 提示框()
    {
        yield return new WaitForSeconds(2f);
        单独提示升级.SetActive(true);

        Q弹UI(单独提示升级.transform);
    }
    /// <summary>
    /// Returns the scene to its title state. It blocks entering battle, stops spawning, resets wave
    /// and floor to 1, clears battle layers and GamePlay's own children, switches panels to the
    /// title set, resets positions and flags, and sets physics layer collisions. Most steps have
    /// their own try/catch, so one failure is logged and the rest still run.
    /// </summary>
    public void 初始化游戏()
    {
        // 标题界面下禁止进入战斗
        try { 层级.Instance?.存档?.设置标题态禁止进入战斗(true, ""); } catch { }

        // 预清理：确保锻造工具小包库存完全干净（场景中可能有之前的锻造包）
        var 预清理计数 = 锻造工具小包库存 != null ? 锻造工具小包库存.childCount : 0;

        this.伤害统计面板.SetActive(false);

        // Falls back to searching the scene when the singleton is not set yet.
        var 当前层级 = 层级.Instance != null ? 层级.Instance : FindObjectOfType<层级>();
        if (当前层级 != null && 当前层级.存档 != null)
        {
            当前层级.存档.允许存档 = true;
        }
        try
        {
            声音.Instance.播放BGM(声音.Instance.随机音效(声音.Instance.标题音乐表));
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[GamePlay] 播放背景音乐失败: {e.Message}");
        }
        try
        {
            if (刷怪 != null)
            {
                // Spawning is switched off and the wave reset to 1 before the layers are cleared.
                刷怪.刷怪开关 = false;
                刷怪.当前波次 = 1;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[GamePlay] 刷怪系统初始化失败: {e.Message}");
        }
        try
        {
            var 战斗画面组件 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
            if (战斗画面组件 != null)
            {
                战斗画面组件.当前层数 = 1;
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[GamePlay] 战斗画面初始化失败: {e.Message}");
        }
        try
        {
            var 战斗画面组件 = 层级.Instance.战斗画面.GetComponent<战斗画面>();

            if (战斗画面组件 != null)
            {
                // Each layer is cleared through 战斗画面.清理层级, with its own error log.
                安全清理层级(战斗画面组件, 层级.Instance.敌人层, "敌人层");
                安全清理层级(战斗画面组件, 层级.Instance.子弹层, "子弹层");
                安全清理层级(战斗画面组件, 层级.Instance.飞字层, "飞字层");
                安全清理层级(战斗画面组件, 层级.Instance.兔子层, "兔子层");
                安全清理层级(战斗画面组件, 层级.Instance.玩家层, "玩家层");
                安全清理层级(战斗画面组件, 层级.Instance.待战区, "待战区");
                安全清理层级(战斗画面组件, 层级.Instance.复活区, "复活区");
                安全清理层级(战斗画面组件, 层级.Instance.掉落层, "掉落层");
                安全清理层级(战斗画面组件, 掉落装备层, "掉落装备层");
                // GamePlay's children are walked backwards, and the index is rechecked against the
                // current child count before each access.
                for (int i = transform.childCount - 1; i >= 0; i--)
                {
                    try
                    {
                        if (i < transform.childCount)
                        {
                            // The three persistent inventories are skipped, so their contents
                            // survive the return to the title.
                            Transform 子层级 = transform.GetChild(i);
                            // 保护 GamePlay 下的永久对象（如锻造工具小包库存）
                            if (子层级 == 锻造工具小包库存 || 子层级 == 临时宝石库存 || 子层级 == 临时锻造材料库存)
                                continue;
                            战斗画面组件.清理层级(子层级);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"[GamePlay] 清理子层级 {i} 失败: {e.Message}");
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[GamePlay] 层级清理失败: {e.Message}");
        }
        try
        {
            // Only the title set stays visible: the title screen, first page, update notes and
            // start button. The battle screen, second page and save list are hidden.
            安全设置UI状态(层级.Instance.战斗画面, false, "战斗画面");
            安全设置UI状态(层级.Instance.标题画面, true, "标题画面");
            安全设置UI状态(层级.Instance.标题第一页, true, "标题第一页");
            安全设置UI状态(层级.Instance.标题第二页, false, "标题第二页");
            安全设置UI状态(层级.Instance.存档容器, false, "存档容器"); // 存档容器：标题界面访问，初始隐藏
            安全设置UI状态(层级.Instance.更新公告, true, "更新公告"); // 更新公告：标题界面访问，保持显示
            安全设置UI状态(层级.Instance.开始游戏按钮, true, "开始游戏按钮"); // 开始游戏按钮：标题界面访问，保持显示
            清理标题态残留界面();


        }
        catch (Exception e)
        {
            Debug.LogError($"[GamePlay] UI状态设置失败: {e.Message}");
        }

        层级.Instance.设置UI.GetComponent<设置UI>().隐藏环境();

        卡牌赐福.gameObject.SetActive(false);
        // Reward claiming, auto-sell and auto-pickup flags are reset, and the panels go back to
        // fixed anchored positions and unit scale.
        层级.Instance.奖励领取 = false;
        层级.Instance.背包.GetComponent<背包管理>().自动出售装备 = false;
        层级.Instance.背包.GetComponent<背包管理>().自动拾取装备 = false;
        层级.Instance.单独角色属性框.GetComponent<RectTransform>().anchoredPosition = new Vector2(-266.0f, 40.0f);
        层级.Instance.冒险UI.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        层级.Instance.招募UI.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 45f);
        层级.Instance.地图UI.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 0f);
        层级.Instance.背包.GetComponent<RectTransform>().anchoredPosition = new Vector3(410f, 0f);
        层级.Instance.设置UI.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 0f);
        层级.Instance.队伍管理ui.GetComponent<RectTransform>().anchoredPosition = new Vector3(303f, 37.4f);
        层级.Instance.设置UI.GetComponent<设置UI>().单独升级.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 0f);
        金手指.SetActive(false);

        // Window topmost follows the system save's 始终置顶 setting.
        if (层级.Instance.设置UI.GetComponent<设置UI>().存档.系统存档.始终置顶)
        {
            层级.Instance.设置UI.GetComponent<设置UI>().透明.置顶();
        }
        else
        {
            层级.Instance.设置UI.GetComponent<设置UI>().透明.取消置顶();
        }
        
        try
        {
            刷新资源();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[GamePlay] 资源刷新失败: {e.Message}");
        }

        // 现有项目中玩家和怪物走的都是 Rigidbody2D + Collider2D（子弹池里也用了 Rigidbody2D），
        // 所以必须用物理层碰撞矩阵来彻底关闭“玩家-玩家”和“怪-怪”的物理接触。
        // 否则即使把 isTrigger 关掉，普通物理碰撞仍然会发生。
        try
        {
            // NameToLayer returns -1 for a missing layer, so each call runs only when its layers
            // exist. Player-player, monster-monster and player-monster pairs all stop colliding
            // physically.
            int 玩家层 = LayerMask.NameToLayer("Player");
            int 怪物层 = LayerMask.NameToLayer("Monster");

            if (玩家层 >= 0)
                Physics2D.IgnoreLayerCollision(玩家层, 玩家层, true);
            if (怪物层 >= 0)
                Physics2D.IgnoreLayerCollision(怪物层, 怪物层, true);

            // 玩家与怪物之间的物理碰撞同样关闭
            if (玩家层 >= 0 && 怪物层 >= 0)
                Physics2D.IgnoreLayerCollision(玩家层, 怪物层, true);
        }
        catch (Exception e)
        {
            Debug.LogError($"[GamePlay] 设置同队碰撞忽略失败: {e.Message}");
        }
    }

    // 重新开始游戏时调用，重置所有游戏数据到初始状态
    public void 重置游戏数据()
    {
        // Resets data for a new game: level 1, zero currency, one warehouse, floor and difficulty
        // 1, map unlock and selection records, outer-region progress, forging inventory, home,
        // resources and the blessing. The home and resource steps have their own try/catch; any
        // other failure aborts the remaining steps and is logged once.
        try
        {
            // 重置冒险等级
            冒险等级 = 1;

            // 重置货币
            金币 = 0;
            金币十亿 = 0;
            钻石 = 0;
            钻石十亿 = 0;

            // 重置仓库解锁数量到初始状态（藏品仓库也默认解锁）
            设置已解锁仓库(1);

            // 重置战斗数据
            var 战斗组件 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
            // Floor and scene difficulty go back to 1.
            战斗组件.当前层数 = 1;
            战斗组件.当前场景难度 = 1;

            // 重置所有地图的难度解锁和难度记录
            战斗组件.精灵之森难度解锁 = 1;
            战斗组件.旧镇难度解锁 = 1;
            战斗组件.女妖花园难度解锁 = 1;
            战斗组件.黄昏庭院难度解锁 = 1;
            战斗组件.血族古堡难度解锁 = 1;
            战斗组件.北涯雪山难度解锁 = 1;
            战斗组件.荒蛮草原难度解锁 = 1;
            战斗组件.永夜暗泽难度解锁 = 1;
            战斗组件.闹鬼农场难度解锁 = 1;
            战斗组件.绿洲镇难度解锁 = 1;
            战斗组件.孢子祖地难度解锁 = 1;
            战斗组件.天神塔遗迹难度解锁 = 1;
            战斗组件.远古竞技场难度解锁 = 1;
            战斗组件.创世塔难度解锁 = 1;
            战斗组件.法则神殿难度解锁 = 1;
            战斗组件.镜世界难度解锁 = 1;
            战斗组件.南天门难度解锁 = 1;
            战斗组件.花果山难度解锁 = 1;
            战斗组件.彩虹桥难度解锁 = 1;
            战斗组件.阿斯加德难度解锁 = 1;

            战斗组件.精灵之森难度选择记录 = 1;
            战斗组件.旧镇难度选择记录 = 1;
            战斗组件.女妖花园难度选择记录 = 1;
            战斗组件.黄昏庭院难度选择记录 = 1;
            战斗组件.血族古堡难度选择记录 = 1;
            战斗组件.北涯雪山难度选择记录 = 1;
            战斗组件.荒蛮草原难度选择记录 = 1;
            战斗组件.永夜暗泽难度选择记录 = 1;
            战斗组件.闹鬼农场难度选择记录 = 1;
            战斗组件.绿洲镇难度选择记录 = 1;
            战斗组件.孢子祖地难度选择记录 = 1;
            战斗组件.天神塔遗迹难度选择记录 = 1;
            战斗组件.远古竞技场难度选择记录 = 1;

            // Static outer-region progress is cleared separately from the per-map fields.
            外域管理.重置外域静态进度();

            // 重置独立地图系统
            if (战斗组件 != null)
            {
                战斗组件.重置全部地图进度();
            }

            // 重置锻造工具小包库存
            重置锻造工具小包库存();

            // 重置家园（清空家园数据，回到第一阶段）
            try
            {
                if (层级.Instance != null && 层级.Instance.家园UI != null)
                {
                    var 家园UI = 层级.Instance.家园UI.GetComponent<家园UI>();
                    if (家园UI != null)
                    {
                        家园UI.初始化家园();
                    }
                }
                // 重置家园管理器静态实例（关键！否则旧管理器缓存的阶段会覆盖新存档）
                if (家园管理器.Instance != null)
                {
                    if (层级.Instance?.存档 != null)
                    {
                        // The home manager is reset for the current save index, so a manager left
                        // from the previous save does not carry its stage over.
                        家园管理器.Instance.重置为新存档(层级.Instance.存档.序号);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[GamePlay] 重置家园数据失败: {e.Message}");
            }

            // 重置资源（全部归零）
            try
            {
                if (资源 != null)
                {
                    // 超级英勇者
                    资源.主教_圣水 = 0;
                    资源.主教_曲奇 = 0;
                    资源.冰法师_冰晶蝴蝶 = 0;
                    资源.冰法师_魔镜 = 0;
                    资源.狂战士_汉堡 = 0;
                    资源.狂战士_麻绳 = 0;
                    资源.忍者_艾草 = 0;
                    资源.忍者_铁甲将军 = 0;
                    资源.猎人_宠物摇铃 = 0;
                    资源.猎人_钓鱼竿 = 0;

                    // 通用资源
                    资源.改名卡 = 0;
                    资源.灵魂石 = 0;
                    资源.简历 = 0;
                    资源.遗迹钥匙 = 0;
                    资源.情绪价值 = 0;
                    // The cap and some starting materials are not zero: 情绪价值上限 200, 树枝 50, 胡桃 300.
                    // The pet count comes from the talent helper's base limit.
                    资源.情绪价值上限 = 200;
                    资源.树枝 = 50;
                    资源.松木 = 0;
                    资源.橡木 = 0;
                    资源.胡桃 = 300;
                    资源.银木 = 0;
                    资源.水 = 0;
                    资源.废料 = 0;
                    资源.宠物数量 = TalentEffectHelper.计算出战角色宠物基础上限();
                    // Refreshes the resource UI after all values are set.
                    资源.刷新资源();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[GamePlay] 重置资源数据失败: {e.Message}");
            }

            // 重置赐福（清空金币/家园币赐福）
            赐福 = 全局赐福.无赐福;
            赐福剩余时间 = 0f;
            赐福数值 = 0f;
            赐福品质 = 0;
            // Auto-renewal is switched off too, so Update will not try to renew for the new game.
            自动续费赐福 = false;
            if (卡牌赐福 != null)
            {
                卡牌赐福.gameObject.SetActive(false);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[GamePlay] 重置游戏数据失败: {e.Message}");
        }
    }

    /// <summary>
    /// 重置游戏时清理锻造工具小包库存，并将废料归零
    /// </summary>
    public void 重置锻造工具小包库存()
    {
        try
        {
            // The manager's 清理空引用 runs before the inventory objects are destroyed.
            if (this.锻造工具小包管理器 != null)
            {
                this.锻造工具小包管理器.清理空引用();
            }

            // 清理库存物品
            if (锻造工具小包库存 != null)
            {
                // Children are collected into a list before destruction.
                List<Transform> 待销毁列表 = new List<Transform>();
                foreach (Transform child in 锻造工具小包库存)
                {
                    if (child != null)
                    {
                        待销毁列表.Add(child);
                    }
                }

                foreach (var child in 待销毁列表)
                {
                    if (child != null)
                    {
                        UnityEngine.Object.Destroy(child.gameObject);
                    }
                }
            }



            锻造工具包 锻造UI = 层级.Instance.锻造UI?.GetComponent<锻造工具包>();
            if (Instance != null && Instance.资源 != null)
            {
                // Scrap is zeroed on the singleton, and the forging panel's text is updated to
                // match.
                Instance.资源.废料 = 0;
            }

            if (锻造UI != null && 锻造UI.废料文本 != null)
            {
                int 显示废料 = Instance != null && Instance.资源 != null ? Instance.资源.废料 : 0;
                锻造UI.废料文本.text = Instance != null ? Instance.获取符号法显示文本(显示废料) : 显示废料.ToString();
            }

            // Schedules the debounced save.
            标记锻造库存已变更();
        }
        catch (Exception e)
        {
            Debug.LogError($"[GamePlay] 重置锻造工具小包库存失败: {e.Message}");
        }
    }

    public void 标记锻造库存已变更()
    {
        // StartCoroutine cannot run on an inactive object, so changes made while GamePlay is
        // inactive schedule no save.
        if (this == null || !gameObject.activeInHierarchy)
        {
            return;
        }

        // Each call restarts the wait. With the 0.75 s delay, changes at 0 s and 0.5 s give one
        // save at 1.25 s.
        if (锻造库存保存协程 != null)
        {
            StopCoroutine(锻造库存保存协程);
        }

        锻造库存保存协程 = StartCoroutine(延迟保存锻造库存());
    }

    private IEnumerator 延迟保存锻造库存()
    {
        yield return new WaitForSeconds(锻造库存保存延迟);

        try
        {
            层级.Instance?.存档?.保存游戏();
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[GamePlay] 锻造库存保存失败: {e.Message}");
        }

        // The handle is cleared once this run has saved, so the next change simply starts a new
        // wait.
        锻造库存保存协程 = null;
    }

    /// <summary>
    /// 安全清理层级，避免清理已销毁的对象
    /// </summary>
    private void 安全清理层级(战斗画面 战斗画面组件, Transform 目标层级, string 层级名称)
    {
        try
        {
            // 检查GameObject是否存在，避免清理已销毁的对象
            if (目标层级 != null && 战斗画面组件 != null)
            {
                // Skips a destroyed or missing layer. An exception is logged with the layer's name
                // and does not stop the caller's remaining steps.
                战斗画面组件.清理层级(目标层级);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[GamePlay] 清理{层级名称}失败: {e.Message}");
        }
    }

    /// <summary>
    /// 安全设置UI状态，避免设置已销毁UI的状态
    /// </summary>
    private void 安全设置UI状态(GameObject ui对象, bool 状态, string ui名称)
    {
        try
        {
            if (ui对象 != null)
            {
                // Unity treats destroyed objects as null here, so a destroyed panel is skipped;
                // errors are logged with the panel's name.
                ui对象.SetActive(状态);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[GamePlay] 设置{ui名称}状态失败: {e.Message}");
        }
    }

    /// <summary>
    /// 回到标题界面时必须收尾的残留界面。
    /// 这些界面可能在游戏态被设置面板、存档界面或升级确认打开过。
    /// </summary>
    private void 清理标题态残留界面()
    {
        // Hides the gameplay panels and popups listed below that may remain open when returning to
        // the title, clears the attribute panel's selected character, and empties the portrait
        // card container.
        if (层级.Instance == null)
        {
            return;
        }

        安全设置UI状态(层级.Instance.设置UI, false, "设置UI");
        安全设置UI状态(层级.Instance.退出UI, false, "退出UI");
        安全设置UI状态(层级.Instance.背包, false, "背包");
        安全设置UI状态(层级.Instance.锻造UI, false, "锻造UI");
        安全设置UI状态(层级.Instance.招募UI, false, "招募UI");
        安全设置UI状态(层级.Instance.冒险UI, false, "冒险UI");
        安全设置UI状态(层级.Instance.地图UI, false, "地图UI");
        安全设置UI状态(层级.Instance.商店UI, false, "商店UI");
        安全设置UI状态(层级.Instance.排行榜UI, false, "排行榜UI");
        安全设置UI状态(层级.Instance.资源UI, false, "资源UI");
        安全设置UI状态(层级.Instance.天赋UI, false, "天赋UI");
        安全设置UI状态(层级.Instance.队伍管理ui, false, "队伍管理ui");
        安全设置UI状态(层级.Instance.图鉴ui, false, "图鉴ui");
        安全设置UI状态(层级.Instance.任务UI, false, "任务UI");
        安全设置UI状态(层级.Instance.转职UI, false, "转职UI");
        安全设置UI状态(层级.Instance.删除存档UI, false, "删除存档UI");
        安全设置UI状态(层级.Instance.招募读条框, false, "招募读条框");
        安全设置UI状态(层级.Instance.招募角色框, false, "招募角色框");
        安全设置UI状态(层级.Instance.招募角色框2, false, "招募角色框2");
        安全设置UI状态(层级.Instance.招募角色框3, false, "招募角色框3");
        安全设置UI状态(层级.Instance.装备提示框, false, "装备提示框");
        安全设置UI状态(层级.Instance.技能对比提示框, false, "技能对比提示框");
        安全设置UI状态(层级.Instance.解雇提示框, false, "解雇提示框");
        安全设置UI状态(层级.Instance.预解雇员工, false, "预解雇员工");
        安全设置UI状态(层级.Instance.小提示框, false, "小提示框");
        安全设置UI状态(层级.Instance.介绍提示框, false, "介绍提示框");
        安全设置UI状态(层级.Instance.资源提示框, false, "资源提示框");

        if (层级.Instance.单独角色属性框 != null)
        {
            安全设置UI状态(层级.Instance.单独角色属性框.gameObject, false, "单独角色属性框");
            层级.Instance.单独角色属性框.对应角色 = null;
        }

        if (层级.Instance.物品提示 != null)
        {
            安全设置UI状态(层级.Instance.物品提示.gameObject, false, "物品提示");
        }

        if (层级.Instance.角色框父级 != null)
        {
            层级.Instance.角色框父级.隐藏并清空();
        }
    }

//背包按钮
    public void Click_打开背包()
    {

        //打开背包的时候关闭所有其他的界面
        bool 默认隐藏角色属性 = 层级.Instance.单独角色属性框.gameObject.activeSelf;

        // Every entry in 控件.需要隐藏的UI except the character attribute panel is hidden first.
        foreach (GameObject ui in this.控件.需要隐藏的UI)
        {
            if (ui != 层级.Instance.单独角色属性框.gameObject)
            {
                ui.SetActive(false);
            }
        }

        // Acts as a toggle: when the bag is open, it closes together with the attribute panel.
        if (层级.Instance.背包.activeSelf)
        {
            层级.Instance.背包.SetActive(false);

            层级.Instance.单独角色属性框.gameObject.SetActive(false);

        }
        else
        {
            声音.Instance.播放SE(声音.Instance.整理音效);

            // The flag holds whether the attribute panel was showing when the click began. If it
            // was not, the panel opens with a bounce, and the first character in 玩家层 is selected
            // when there is one.
            if (!默认隐藏角色属性)
            {
                层级.Instance.单独角色属性框.gameObject.SetActive(true);
                Q弹UI(层级.Instance.单独角色属性框.transform);
                if (层级.Instance.玩家层.childCount > 0)
                    层级.Instance.单独角色属性框.对应角色 = 层级.Instance.玩家层.GetChild(0).GetComponent<character>();
            }
            // Either way, the panel ends up visible and refreshed before the bag opens.
            层级.Instance.单独角色属性框.gameObject.SetActive(true);

            层级.Instance.单独角色属性框.刷新();

            if (层级.Instance.天赋UI != null && 层级.Instance.天赋UI.activeSelf)
            {
                var 天赋Component = 层级.Instance.天赋UI.GetComponent<天赋UI>();
                if (天赋Component != null)
                {
                    天赋Component.刷新(false);
                }
            }

            层级.Instance.背包.SetActive(true);
            Q弹UI(层级.Instance.背包.transform);

            库存管理.刷新背包设置和筛选状态(false);
        }
    }
   

    // ==================== 货币操作方法 ====================

    public void 刷新资源()
    {
        // Writes both currency labels at once; Update also rewrites them every 0.1 s.
        层级.Instance.金币金额.text = this.获取金币显示文本();
        层级.Instance.钻石金额.text = this.获取钻石显示文本();
    }

    void Update()
    {
        // 1 更新通用计时器
        float dt = Time.deltaTime;
        // All timers add the same frame time. Awake caps Time.deltaTime at 0.066 s, so during a
        // long frame each timer advances by no more than that.
        timekey += dt;
        UI更新计时 += dt;
        删除敌人计时器 += dt;
        删文件计时器 += dt;
        货币检测计时器 += dt;

        // 2 赐福计时（避免每帧动态变化逻辑）
        if (赐福剩余时间 > 0)
        {
            // Counts down only while positive; the expiry handling further down checks it in the
            // same frame.
            赐福剩余时间 -= dt;
        }
        
        // 3 冒险UI缓存（避免每帧 FindObjectOfType）
        if (冒险 == null && !_冒险UI缓存已尝试 && 层级.Instance != null && 层级.Instance.冒险UI != null)
        {
            // The lookup happens at most once; see _冒险UI缓存已尝试.
            冒险 = 层级.Instance.冒险UI.GetComponent<冒险UI>();
            _冒险UI缓存已尝试 = true;
        }
        
        // 4 冒险界面的自动挑战更新驱动
        if (冒险 != null)
        {
            // Both auto-challenge drivers tick every frame from here.
            冒险.自动挑战更新驱动();
        }
        
        // 5 传奇BOSS界面的自动挑战更新驱动
        if (传奇BOSSUI.Instance != null)
        {
            传奇BOSSUI.Instance.自动挑战更新驱动();
        }




        // 5 监听快捷键
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape first tries to close a secondary panel; only when none was closed does it
            // toggle the settings panel.
            if (!(this.控件 != null && this.控件.尝试Esc关闭二级面板()))
            {
                if (层级.Instance != null && 层级.Instance.设置UI != null)
                {
                    层级.Instance.设置UI.SetActive(!层级.Instance.设置UI.activeSelf);
                }
            }
        }


        // 6 UI节流刷新：0.1秒刷新一次
        if (UI更新计时 >= UI更新间隔)
        {
            UI更新计时 = 0f;

            // 只刷新会改变的数值UI：金币、钻石、冒险等级
            层级.Instance.金币金额.text = this.获取金币显示文本();
            层级.Instance.钻石金额.text = this.获取钻石显示文本();
            层级.Instance.冒险等级.text = LocalizationManager.GetTranslation("通用_冒险等级") + this.冒险等级.ToString();

            // 赐福剩余显示：仅当有赐福时才刷新
            if (赐福剩余时间 > 0f)
            {
                // Example: 754.3 s left shows 12:34, with the seconds padded to two digits.
                int minutes = Mathf.FloorToInt(赐福剩余时间 / 60f);
                int seconds = Mathf.FloorToInt(赐福剩余时间 % 60f);
                卡牌倒计时文本.text = LocalizationManager.GetTranslation("雇佣_剩余时间") + "：" + minutes.ToString() + ":" + seconds.ToString("00");
            }
        }

        // 7 低频逻辑：运转秒 1s
        if (timekey >= 1f)
        {
            // One countdown tick per accumulated second.
            timekey = 0f;
            运转秒();
        }

        // 7.1 货币显示异常检测：1秒检测一次
        if (货币检测计时器 >= 货币检测间隔)
        {
            货币检测计时器 = 0f;
            检测并修正异常货币值();
        }

        // 8 敌人清理计时：4s
        if (删除敌人计时器 >= 4f)
        {
            // Dead-unit removal runs every 4 seconds.
            删除敌人计时器 = 0f;
            清理死亡敌人();
        }



        // 9 存档目录清理：200s
        if (删文件计时器 >= 200f)
        {
            // Save-folder pruning runs every 200 seconds.
            删文件计时器 = 0f;
            清理存档目录();
        }

        // 10 赐福到期：自动续费或清除
        if (赐福剩余时间 <= 0f && 赐福 != 全局赐福.无赐福)
        {
            // On expiry with auto-renewal on, the stored home-coin price decides the currency:
            // above 0 it charges home coins, otherwise gold priced by 赐福品质. Success restarts 30
            // minutes; failure, or auto-renewal being off, clears the blessing and hides both
            // cards.
            if (自动续费赐福)
            {
                bool 续费成功 = false;

                int 续费家园币价格 = 0;
                try
                {
                    var 当前存档 = 层级.Instance?.存档?.获取当前玩家存档类();
                    if (当前存档 != null)
                    {
                        // A missing save or a read error leaves the price at 0, which selects the
                        // gold path.
                        续费家园币价格 = Mathf.Max(0, 当前存档.赐福续费家园币价格);
                    }
                }
                catch { }

                // ✅ 支持：家园币赐福自动续费
                if (续费家园币价格 > 0)
                {
                    var 家园管理器实例 = 家园管理器.Instance;
                    if (家园管理器实例 != null && 家园管理器实例.消耗家园币(续费家园币价格))
                    {
                        续费成功 = true;
                    }
                }
                else
                {
                    // Gold renewal price by quality: 0 → 1000, 1 → 3000, 2 → 6000, 3 → 10000, and
                    // any other value → 1000.
                    int 续费价格 =
                        赐福品质 == 0 ? 1000 :
                        赐福品质 == 1 ? 3000 :
                        赐福品质 == 2 ? 6000 :
                        赐福品质 == 3 ? 10000 : 1000;

                    // The balance is checked before deducting, so a short balance skips renewal.
                    if (检查金币余额(续费价格))
                    {
                        减少金币(续费价格);
                        续费成功 = true;
                    }
                }

                if (续费成功)
                {
                    赐福剩余时间 = 30 * 60;
                }

                else
                {
                    放大卡牌赐福.gameObject.SetActive(false);
                    赐福 = 全局赐福.无赐福;
                    if (卡牌赐福.gameObject.activeSelf)
                    {
                        卡牌赐福.gameObject.SetActive(false);
                        放大卡牌赐福.gameObject.SetActive(false);
                    }


                }
            }
            else
            {
                放大卡牌赐福.gameObject.SetActive(false);
                赐福 = 全局赐福.无赐福;
                if (卡牌赐福.gameObject.activeSelf)
                {
                    卡牌赐福.gameObject.SetActive(false);
                    放大卡牌赐福.gameObject.SetActive(false);
                }
            }
            

        }

        // 11 放大卡牌赐福显示时隐藏小提示框
        if (放大卡牌赐福.activeSelf)
        {
            // While the enlarged card is open, the small tooltip is forced hidden every frame.
            层级.Instance.小提示框.SetActive(false);
        }
    }

    public void Clikc_金手指()
    {
        // The cheat panel toggles only in a build flagged 作弊版.
        if (作弊版)
        {
            金手指.SetActive(!金手指.activeSelf);
        }
    }

    //获取套装管理中所有装备列表的装备添加到背包
    public void 生成所有套装到背包()
    {
        // Returns at once when the drop config, its set manager or the inventory is missing.
        if (掉率配置 == null || 掉率配置.套装管理 == null || 库存管理 == null)
        {
            return;
        }

        var 套装管理 = 掉率配置.套装管理;
        // Reflection finds each public instance field of 套装管理 typed exactly List<GameObject>;
        // every non-null prefab in those lists is instantiated and offered to the inventory.
        var 字段列表 = 套装管理.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        foreach (var 字段 in 字段列表)
        {
            if (字段.FieldType != typeof(List<GameObject>))
            {
                continue;
            }

            if (!(字段.GetValue(套装管理) is List<GameObject> 装备列表) || 装备列表.Count == 0)
            {
                continue;
            }

            for (int i = 0; i < 装备列表.Count; i++)
            {
                var 装备预制体 = 装备列表[i];
                if (装备预制体 == null)
                {
                    continue;
                }

                var 装备实例 = Instantiate(装备预制体);
                // An instance that cannot be merged or stored is destroyed again.
                if (!库存管理.尝试合并或存放物品(装备实例))
                {
                    Destroy(装备实例);
                }
            }
        }
    }

    public void 运转秒()
    {
        // Decrements the countdown with borrowing; from 0 days 2:00:00 the next tick gives 0 days
        // 1:59:59.
        当前秒--;
        if (当前秒 < 0)
        {
            当前分--;
            当前秒 = 59;
        }
        if (当前分 < 0)
        {
            当前时--;
            当前分 = 59;
        }
        if (当前时 < 0)
        {
            当前天--;
            当前时 = 23;
        }
        // When every part has reached 0 or below, the countdown restarts at 2:00:00, the
        // recruitment refresh count is zeroed and its candidates are regenerated.
        if (当前时 <= 0 && 当前分 <= 0 && 当前秒 <= 0 && 当前天 <= 0)
        {
            当前天 = 0;
            当前时 = 2;
            当前分 = 0;
            当前秒 = 0;

            // 初始化招募系统数据
            try
            {
                var 招募组件 = 层级.Instance.招募UI?.GetComponent<招募>();
                if (招募组件 != null)
                {
                    招募组件.当前刷新次数 = 0;
                    招募组件.刷新初始角色();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[GamePlay] 初始化招募系统失败: {e.Message}");
            }
        }
    }

    public void 刷新头像()
    {
        层级.Instance.角色框父级.刷新容器();
    }
    public void 刷新背包()
    {
    }

    public void 刷新角色属性(Transform 角色属性UI)
    {
    }

    public void Click_关闭仓库()
    {
        // Closing the warehouse also hides the attribute panel and the forging panel.
        声音.Instance.播放UI按钮 ();
        层级.Instance.背包.SetActive(false);
        层级.Instance.单独角色属性框.gameObject.SetActive (false);
        层级.Instance.锻造UI.SetActive(false);
    }


    // ========== 安全仓库系统方法 ==========

    /// <summary>
    /// 检查仓库索引是否有效
    /// </summary>
    /// <param name="仓库索引">仓库索引</param>
    /// <returns>是否有效</returns>
    public bool 是否有效背包目标索引(int 仓库索引)
    {
        // 藏品仓库是特殊仓库，始终有效
        if (仓库索引 == 藏品仓库索引)
        {
            // The collection index is accepted without checking unlocks; ordinary indices must lie
            // between 1 and 已解锁仓库.
            return true;
        }

        // 普通仓库需要检查范围
        return 仓库索引 >= 1 && 仓库索引 <= 已解锁仓库;
    }

    /// <summary>
    /// 通过父对象查找仓库容器
    /// </summary>
    /// <param name="仓库索引">仓库索引</param>
    /// <returns>仓库容器Transform，如果未找到则返回null</returns>
    public Transform 查找仓库容器(int 仓库索引)
    {
        // 使用背包管理的容器作为所有格子的父对象
        if (库存管理 == null)
        {
            return null;
        }
        // All indices share the inventory's 背包容器.
        return 库存管理.背包容器;
    }

    /// <summary>
    /// 获取收藏页库存容器
    /// 优先使用背包管理配置的收藏页库存，并兼容少量旧场景命名。
    /// </summary>
    /// <returns>收藏页库存容器，如果未找到则返回null</returns>
    public Transform 获取收藏页库存容器()
    {
        // A configured collection container wins. Otherwise, direct children of GamePlay named
        // 收藏库存, 藏品库存 or 玩家藏品库存 are tried in that order, and the first hit is stored on 背包管理.
        if (库存管理 != null && 库存管理.收藏页库存 != null)
        {
            return 库存管理.收藏页库存;
        }

        // 兼容旧场景：按名称查找收藏库存，找到后缓存到背包管理
        Transform 查找结果 = null;
        if (transform != null)
        {
            查找结果 = transform.Find("收藏库存");
            if (查找结果 == null) 查找结果 = transform.Find("藏品库存");
            if (查找结果 == null) 查找结果 = transform.Find("玩家藏品库存");
        }

        if (库存管理 != null && 查找结果 != null)
        {
            库存管理.收藏页库存 = 查找结果;
        }

        return 查找结果;
    }

    /// <summary>
    /// 尝试发射词条飞字效果（第一次必然弹出，之后每隔3秒可以弹出一次）
    /// </summary>
    /// <param name="位置">飞字生成位置</param>
    /// <param name="伤害类型">飞字类型</param>
    /// <param name="伤害显示">显示的数值</param>
    public void 尝试发射词条飞字(Vector3 位置, 伤害数字.伤害类型 伤害类型, string 伤害显示)
    {
        // Throttled to one affix number per 3 seconds; the window advances only when the request
        // passes the empty-text, settings and time checks.
        if (!string.IsNullOrEmpty(伤害显示))
        {
            if (_缓存设置UI == null)
            {
                _缓存设置UI = 层级.Instance.设置UI.GetComponent<设置UI>();
            }
            if (_缓存设置UI == null) return;
            if (!_缓存设置UI.显示伤害数字) return;
            if (Time.time < 下次词条飞字允许时间) return;
            下次词条飞字允许时间 = Time.time + 3f;
            发射飞字(位置, 伤害类型, 伤害显示);
        }
    }


    public void 发射飞字(Vector3 位置, 伤害数字.伤害类型 伤害类型, string 伤害显示)
    {
        if (_缓存设置UI == null)
        {
            _缓存设置UI = 层级.Instance.设置UI.GetComponent<设置UI>();
        }

        // Nothing is shown when damage numbers are turned off in settings.
        if (_缓存设置UI.显示伤害数字)
        {
            // Plain numeric damage is limited per frame; other kinds bypass the cap.
            if (是普通伤害数字飞字(伤害类型, 伤害显示) && !允许本帧普通伤害飞字())
            {
                return;
            }

            string 数值文本 = 格式化伤害数值显示(伤害显示);
            
            // 使用游标循环查找未激活对象，一旦找到立刻break，避免全池遍历
            GameObject 数字池 = null;
            int 总数量 = 伤害数字层 != null ? 伤害数字层.childCount : 0;
            
            for (int i = 0; i < 总数量; i++)
            {
                // The search starts at the cursor and wraps. With 5 pooled objects and the cursor
                // at 3, indices 3, 4, 0, 1, 2 are tried, and picking 4 moves the cursor to 0.
                int 查找索引 = (_伤害数字查找游标 + i) % 总数量;
                var 候选对象 = 伤害数字层.GetChild(查找索引).gameObject;
                if (!候选对象.activeInHierarchy)
                {
                    数字池 = 候选对象;
                    _伤害数字查找游标 = (查找索引 + 1) % 总数量;
                    break;
                }
            }
            
            // 全部激活：复用旧对象而不是新建（不会导致内存膨胀）
            if (数字池 == null && 总数量 > 0)
            {
                // When every object is busy, the one at the cursor is restarted and the cursor
                // advances, so reuse cycles through the pool; with no children, nothing is shown.
                _伤害数字查找游标 %= 总数量;
                数字池 = 伤害数字层.GetChild(_伤害数字查找游标).gameObject;
                _伤害数字查找游标 = (_伤害数字查找游标 + 1) % 总数量;
            }
            
            if (数字池 != null)
            {
                数字池.SetActive(true);
                数字池.GetComponent<伤害数字>().发射伤害数字(伤害类型, 数值文本, 位置);
            }
        }
    }

    private bool 允许本帧普通伤害飞字()
    {
        // The counter restarts on the first call in a new frame. Past the cap, further plain
        // numbers in that frame are dropped; for example, at double speed the sixth is dropped.
        int 当前帧 = Time.frameCount;
        if (_普通伤害飞字帧 != 当前帧)
        {
            _普通伤害飞字帧 = 当前帧;
            _普通伤害飞字数量 = 0;
        }

        if (_普通伤害飞字数量 >= 获取当前普通伤害飞字上限())
        {
            return false;
        }

        _普通伤害飞字数量++;
        return true;
    }

    private static int 获取当前普通伤害飞字上限()
    {
        // Speed 3 or more allows 3 numbers per frame, exactly 2 allows 5, and anything lower
        // allows 8.
        int 当前倍率 = global::控件.游戏速度控制.当前倍率;
        if (当前倍率 >= 3)
        {
            return 三倍速每帧普通伤害飞字上限;
        }
        if (当前倍率 == 2)
        {
            return 二倍速每帧普通伤害飞字上限;
        }
        return 每帧普通伤害飞字上限;
    }

    private static bool 是普通伤害数字飞字(伤害数字.伤害类型 伤害类型, string 伤害显示)
    {
        switch (伤害类型)
        {
            // Only 普通, 暴击 and 红色 types whose text is made purely of digits, commas, dots and minus
            // signs count as plain; "!123" or text with unit letters is exempt from the cap.
            case 伤害数字.伤害类型.普通:
            case 伤害数字.伤害类型.暴击:
            case 伤害数字.伤害类型.红色:
                break;
            default:
                return false;
        }

        if (string.IsNullOrWhiteSpace(伤害显示)) return false;

        for (int i = 0; i < 伤害显示.Length; i++)
        {
            char c = 伤害显示[i];
            if ((c < '0' || c > '9') && c != ',' && c != '.' && c != '-')
            {
                return false;
            }
        }

        return true;
    }



    /// <summary>
    /// Fills the attribute panel's children by position, 0 to 19, so the child order in 容器 must
    /// match. Large numbers use the language-aware abbreviation, rates are multiplied by 100 and
    /// shown with two decimals, and speed drops trailing zeros, so 1.50 shows 1.5 and 2.00 shows 2.
    /// </summary>
    public void 显示角色属性(Transform 容器, character 角色属性)
    {
        ((TMP_Text)容器.GetChild(0).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_最小物理伤害) + "~" + 获取符号法显示文本(角色属性.true_最大物理伤害);
        ((TMP_Text)容器.GetChild(1).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_最小魔法伤害) + "~" + 获取符号法显示文本(角色属性.true_最大魔法伤害);
        ((TMP_Text)容器.GetChild(2).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_防御);
        ((TMP_Text)容器.GetChild(3).GetComponent<TextMeshProUGUI>()).text = (角色属性.true_暴击概率 * 100).ToString("F2") + "%";
        ((TMP_Text)容器.GetChild(4).GetComponent<TextMeshProUGUI>()).text = (角色属性.true_暴击伤害 * 100).ToString("F2") + "%";
        ((TMP_Text)容器.GetChild(5).GetComponent<TextMeshProUGUI>()).text = (角色属性.true_闪避率 * 100).ToString("F2") + "%";
        ((TMP_Text)容器.GetChild(6).GetComponent<TextMeshProUGUI>()).text = 角色属性.true_移动速度.ToString("F2").TrimEnd('0').TrimEnd('.');
        ((TMP_Text)容器.GetChild(7).GetComponent<TextMeshProUGUI>()).text = 角色属性.品质.ToString();
        ((TMP_Text)容器.GetChild(8).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_火焰掌握);
        ((TMP_Text)容器.GetChild(9).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_冰霜掌握);
        ((TMP_Text)容器.GetChild(10).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_雷电掌握);
        ((TMP_Text)容器.GetChild(11).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_毒掌握);
        ((TMP_Text)容器.GetChild(12).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_神圣掌握);
        ((TMP_Text)容器.GetChild(13).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_黑暗掌握);
        ((TMP_Text)容器.GetChild(14).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_宠物掌握);
        ((TMP_Text)容器.GetChild(15).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_吸血);
        ((TMP_Text)容器.GetChild(16).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_伤害反弹);
        ((TMP_Text)容器.GetChild(17).GetComponent<TextMeshProUGUI>()).text = (角色属性.true_原始冷却缩减 * 100).ToString("F2") + "%";
        ((TMP_Text)容器.GetChild(18).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_HP回复);
        ((TMP_Text)容器.GetChild(19).GetComponent<TextMeshProUGUI>()).text = 获取符号法显示文本(角色属性.true_MP回复);
    }

    private void 清理死亡敌人()
    {
        // Both the enemy and pet layers are scanned; a missing layer is skipped.
        清理死亡角色层(层级.Instance != null ? 层级.Instance.敌人层 : null);
        清理死亡角色层(层级.Instance != null ? 层级.Instance.宠物层 : null);
    }

    private void 清理死亡角色层(Transform 层)
    {
        if (层 == null || 层.childCount == 0)
        {
            return;
        }

        待删除敌人列表.Clear();

        for (int i = 0; i < 层.childCount; i++)
        {
            Transform 怪 = 层.GetChild(i);
            if (怪 == null)
            {
                continue;
            }

            character 怪角色 = 怪.GetComponent<character>();
            if (怪角色 == null || 怪角色.类型 == character.角色类型.玩家)
            {
                continue;
            }

            // A unit is removed on this pass if its HP is 0 or below but it has not entered the
            // dead state, or if more than 5 seconds have passed since it entered the dead state
            // with a recorded time. Player-type units are never touched here.
            bool 可立即清理 = 怪角色.true_hp <= 0 && 怪角色.状态 != 角色状态.死亡;
            bool 倒地超时 = 怪角色.状态 == 角色状态.死亡 &&
                            怪角色.死亡时间 > 0 &&
                            Time.time - 怪角色.死亡时间 > 5f;

            if (!(可立即清理 || 倒地超时))
            {
                continue;
            }

            // Pooled bullets and pooled monsters go back to their pools; anything else is queued
            // and destroyed after the scan.
            if (怪.GetComponent<子弹池标记>() != null)
            {
                子弹对象池辅助.归还子弹(怪.gameObject);
            }
            else if (怪.GetComponent<怪物池标记>() != null && 刷怪 != null)
            {
                刷怪.归还怪物(怪.gameObject);
            }
            else
            {
                待删除敌人列表.Add(怪);
            }
        }

        foreach (var 怪 in 待删除敌人列表)
        {
            if (怪 != null)
            {
                Destroy(怪.gameObject);
            }
        }
    }

    /// <summary>
    /// 验证当前选择仓库的合理性
    /// </summary>
    public void 验证当前选择仓库()
    {
        // 检查已解锁仓库数量范围（普通仓库1-9，藏品仓库为10）
        if (已解锁仓库 > 9)
        {
            // 已解锁仓库 above 9 is lowered to 9, with a warning.
            Debug.LogWarning(string.Format("已解锁仓库数量超出限制: {0} > {1}，已修正为{2}",
                已解锁仓库, 9, 9));
            已解锁仓库 = 9;
        }

        // 检查当前选择仓库
        bool 是藏品仓库 = 当前选择仓库 == 藏品仓库索引;

        if (当前选择仓库 < 1)
        {
            // The selection is corrected in order: below 1 becomes 1; an ordinary index above the
            // unlocked count becomes that count; an ordinary index above GamePlay's child count
            // becomes the smaller of the two counts. The collection index skips the last two
            // checks.
            Debug.LogWarning(string.Format("当前选择仓库值过小: {0}，已修正为1", 当前选择仓库));
            当前选择仓库 = 1;
        }
        else if (!是藏品仓库 && 当前选择仓库 > 已解锁仓库)
        {
            // 只有非藏品仓库才需要检查是否超出已解锁范围
            Debug.LogWarning(string.Format("当前选择仓库超出已解锁范围: {0} > {1}，已修正为{2}",
                当前选择仓库, 已解锁仓库, 已解锁仓库));
            当前选择仓库 = 已解锁仓库;
        }
        else if (!是藏品仓库 && transform != null && 当前选择仓库 > transform.childCount)
        {
            // 只有非藏品仓库才需要检查是否超出transform子对象数量
            Debug.LogWarning(string.Format("当前选择仓库超出实际仓库数量: {0} > {1}，已修正为{2}",
                当前选择仓库, transform.childCount, transform.childCount));
            当前选择仓库 = Mathf.Min(已解锁仓库, transform.childCount);
        }

        // 更新所有仓库的解锁状态
        if (库存管理 != null && 库存管理.背包容器 != null)
        {
            foreach (Transform childTransform in 库存管理.背包容器)
            {
                仓库格子 comp = childTransform.GetComponent<仓库格子>();
                if (comp != null)
                {
                    // Each slot gets capacity Max(已解锁仓库, 藏品仓库索引); with 已解锁仓库 capped at 9 and the
                    // default index 10, that is 10.
                    comp.设置仓库容量(Mathf.Max(已解锁仓库, 藏品仓库索引));
                }
            }
        }
    }

    /// <summary>
    /// 设置已解锁仓库数量
    /// </summary>
    /// <param name="数量">新的解锁数量</param>
    public void 设置已解锁仓库(int 数量)
    {
        // Clamps to 1–9, so 12 becomes 9 and 0 becomes 1, then revalidates the current selection.
        已解锁仓库 = Mathf.Clamp(数量, 1, 9);
        验证当前选择仓库();
    }

    /// <summary>
    /// 获取仓库Transform（带安全检查）
    /// </summary>
    /// <param name="仓库索引">仓库索引</param>
    /// <returns>仓库Transform或null</returns>
    public Transform 安全获取仓库(int 仓库索引)
    {
        // 藏品仓库特殊处理
        if (仓库索引 == 藏品仓库索引)
        {
            // The collection index goes to the collection container, logging an error when none is
            // found.
            var 收藏页仓库 = 获取收藏页库存容器();
            if (收藏页仓库 == null)
            {
                Debug.LogError("收藏页库存容器未配置，无法获取藏品仓库");
            }
            return 收藏页仓库;
        }

        // 增强索引验证（9个仓库：1-9）
        if (仓库索引 < 1 || 仓库索引 > 9 ||
            仓库索引 > 已解锁仓库 || transform == null ||
            仓库索引 > transform.childCount)
        {
            Debug.LogError(string.Format("无效的仓库索引: {0}，最大仓库数量: {1}，已解锁仓库: {2}，实际仓库数量: {3}",
                仓库索引, 9, 已解锁仓库, transform?.childCount ?? 0));
            return null;
        }

        // Ordinary warehouse n is GamePlay's child n − 1, so warehouse 3 is child 2; invalid
        // indices have been rejected above.
        return transform.GetChild(仓库索引 - 1);
    }

    private void 创建装备词条容器(GameObject 装备)
    {
        if (装备 == null)
        {
            return;
        }

        // 如果已有词条容器，跳过
        if (装备.transform.Find("词条容器") != null)
        {
            // An existing 词条容器 is left alone.
            return;
        }

        // The new container has zero local position, identity rotation and unit scale relative to
        // the equipment.
        GameObject 词条容器 = new GameObject("词条容器");
        词条容器.transform.SetParent(装备.transform);
        词条容器.transform.localPosition = Vector3.zero;
        词条容器.transform.localRotation = Quaternion.identity;
        词条容器.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// 基于复制后的词条容器重建词条列表，避免沿用预制体引用
    /// </summary>
    private void 重建装备词条列表(EquipBase 装备)
    {
        if (装备 == null)
        {
            return;
        }

        // The list is reused when present and emptied before rebuilding.
        if (装备.词条列表 == null)
        {
            装备.词条列表 = new List<词条base>();
        }
        else
        {
            装备.词条列表.Clear();
        }

        // Inactive children are included, so disabled affixes stay in the list.
        var 新词条列表 = 装备.GetComponentsInChildren<词条base>(true);
        if (新词条列表 == null || 新词条列表.Length == 0)
        {
            return;
        }

        foreach (var 词条 in 新词条列表)
        {
            if (词条 == null)
            {
                continue;
            }

            // Each affix is pointed at this item and added to its list.
            词条.父装备 = 装备;
            装备.词条列表.Add(词条);
        }
    }

    /// <summary>
    /// 销毁时清理引用
    /// </summary>
    private void OnDestroy()
    {
        // 清理大对象引用
        if (待删除敌人列表 != null)
        {
            // Releases the list and the spawner and drop-config references when GamePlay is
            // destroyed; Instance is left as it is.
            待删除敌人列表.Clear();
            待删除敌人列表 = null;
        }

        刷怪 = null;
        掉率配置 = null;
    }


    // ==================== 货币操作方法 ====================



    /// <summary>
    /// 安全增加金币
    /// </summary>
    /// <param name="数量">要增加的金币数量</param>
    public void 增加金币(int 数量)
    {
        // Negative amounts are rejected with an error, and 0 returns early.
        if (数量 < 0)
        {
            Debug.LogError(string.Format("尝试增加负数金币: {0}", 数量));
            return;
        }

        if (数量 == 0)
            return;

        // 整体计算，防止逐步相加时的溢出问题
        long 总金币数 = 金币十亿 * (long)十亿 + 金币 + 数量;

        // Example: with 金币十亿 1 and 金币 999,999,000, adding 5,000 gives a total of 2,000,004,000,
        // stored as 金币十亿 2 and 金币 4,000; totals under one billion stay entirely in 金币.
        if (总金币数 >= 十亿)
        {
            int 新十亿 = (int)(总金币数 / 十亿);
            int 新剩余金币 = (int)(总金币数 % 十亿);

            // 数值安全检查：十亿单位溢出保护
            if (新十亿 > int.MaxValue)
            {
                Debug.LogError("金币十亿单位即将溢出，停止增加");
                金币十亿 = int.MaxValue;
                金币 = 十亿 - 1;  // 保持剩余金币不溢出
                return;
            }

            金币十亿 = 新十亿;
            金币 = 新剩余金币;

            // 额外整数溢出保护
            if (金币十亿 < 0)
            {
                Debug.LogError("金币十亿单位发生溢出，重置为最大值");
                金币十亿 = int.MaxValue;
                金币 = 十亿 - 1;
            }
        }
        else
        {
            金币 = (int)总金币数;
        }

        // 增加最终数值校验
        if (金币 < 0 || 金币十亿 < 0)
        {
            // Any negative part is raised to 0 after logging.
            Debug.LogError(string.Format("增加金币后出现负数: 金币={0}, 金币十亿={1}", 金币, 金币十亿));
            金币 = Math.Max(0, 金币);
            金币十亿 = Mathf.Max(0, 金币十亿);
        }
    }

    /// <summary>
    /// 安全增加钻石
    /// </summary>
    /// <param name="数量">要增加的钻石数量</param>
    public void 增加钻石(int 数量)
    {
        if (数量 < 0)
        {
            Debug.LogError(string.Format("尝试增加负数钻石: {0}", 数量));
            return;
        }

        if (数量 == 0)
            return;

        // 整体计算，防止逐步相加时的溢出问题
        long 总钻石数 = 钻石十亿 * (long)十亿 + 钻石 + 数量;

        if (总钻石数 >= 十亿)
        {
            int 新十亿 = (int)(总钻石数 / 十亿);
            int 新剩余钻石 = (int)(总钻石数 % 十亿);

            // 数值安全检查：十亿单位溢出保护
            if (新十亿 > int.MaxValue)
            {
                Debug.LogError("钻石十亿单位即将溢出，停止增加");
                钻石十亿 = int.MaxValue;
                钻石 = 十亿 - 1;  // 保持剩余钻石不溢出
                return;
            }

            钻石十亿 = 新十亿;
            钻石 = 新剩余钻石;

            // 额外整数溢出保护
            if (钻石十亿 < 0)
            {
                Debug.LogError("钻石十亿单位发生溢出，重置为最大值");
                钻石十亿 = int.MaxValue;
                钻石 = 十亿 - 1;
            }
        }
        else
        {
            钻石 = (int)总钻石数;
        }

        // 增加最终数值校验
        if (钻石 < 0 || 钻石十亿 < 0)
        {
            Debug.LogError(string.Format("增加钻石后出现负数: 钻石={0}, 钻石十亿={1}", 钻石, 钻石十亿));
            钻石 = Math.Max(0, 钻石);
            钻石十亿 = Mathf.Max(0, 钻石十亿);
        }
    }

    /// <summary>
    /// 安全减少金币
    /// </summary>
    /// <param name="数量">要减少的金币数量</param>
    /// <returns>是否成功（余额不足时返回false）</returns>
    public bool 减少金币(int 数量)
    {
        // The int overload widens the amount and defers to the long version.
        return 减少金币((long)数量);
    }

    public bool 减少金币(long 数量)
    {
        if (数量 < 0)
        {
            Debug.LogError(string.Format("尝试减少负数金币: {0}", 数量));
            return false;
        }

        if (数量 == 0)
            return true;

        const long 十亿 = 1000000000L;
        // The parts are recombined into a long before comparing, so a cost larger than 金币 alone
        // can still be paid from the billions part.
        long 当前总额 = (long)金币十亿 * 十亿 + 金币;

        // An insufficient balance logs a warning and changes nothing.
        if (当前总额 < 数量)
        {
            Debug.LogWarning(string.Format("金币余额不足: 需要{0}, 当前总额{1}", 数量, 当前总额));
            return false;
        }

        // Example: a total of 2,000,004,000 minus 4,500 leaves 1,999,999,500, stored as 金币十亿 1 and
        // 金币 999,999,500; results below one billion set the billions part to 0.
        long 新总额 = 当前总额 - 数量;
        if (新总额 >= 十亿)
        {
            金币十亿 = (int)(新总额 / 十亿);
            金币 = (int)(新总额 % 十亿);
        }
        else
        {
            金币十亿 = 0;
            金币 = (int)新总额;
        }

        // 额外的数值校验，防止负数bug
        if (金币 < 0 || 金币十亿 < 0)
        {
            Debug.LogError(string.Format("减少金币后出现负数: 金币={0}, 金币十亿={1}", 金币, 金币十亿));
            金币 = Math.Max(0, 金币);
            金币十亿 = Mathf.Max(0, 金币十亿);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 安全减少钻石
    /// </summary>
    /// <param name="数量">要减少的钻石数量</param>
    /// <returns>是否成功（余额不足时返回false）</returns>
    public bool 减少钻石(int 数量)
    {
        return 减少钻石((long)数量);
    }

    public bool 减少钻石(long 数量)
    {
        if (数量 < 0)
        {
            Debug.LogError(string.Format("尝试减少负数钻石: {0}", 数量));
            return false;
        }

        if (数量 == 0)
            return true;

        const long 十亿 = 1000000000L;
        // Diamonds follow the same recombine, compare, subtract and split steps as gold.
        long 当前总额 = (long)钻石十亿 * 十亿 + 钻石;

        if (当前总额 < 数量)
        {
            Debug.LogWarning(string.Format("钻石余额不足: 需要{0}, 当前总额{1}", 数量, 当前总额));
            return false;
        }

        long 新总额 = 当前总额 - 数量;
        if (新总额 >= 十亿)
        {
            钻石十亿 = (int)(新总额 / 十亿);
            钻石 = (int)(新总额 % 十亿);
        }
        else
        {
            钻石十亿 = 0;
            钻石 = (int)新总额;
        }

        // 额外的数值校验，防止负数bug
        if (钻石 < 0 || 钻石十亿 < 0)
        {
            Debug.LogError(string.Format("减少钻石后出现负数: 钻石={0}, 钻石十亿={1}", 钻石, 钻石十亿));
            钻石 = Math.Max(0, 钻石);
            钻石十亿 = Mathf.Max(0, 钻石十亿);
            return false;
        }

        // 数值安全检查
        if (钻石 < 0 || 钻石十亿 < 0)
        {
            Debug.LogError(string.Format("货币操作后出现负数: 钻石={0}, 钻石十亿={1}", 钻石, 钻石十亿));
            钻石 = Math.Max(0, 钻石);
            钻石十亿 = Mathf.Max(0, 钻石十亿);
            return false;
        }

        return true;
    }

    /// <summary>
    /// 获取当前金币显示文本（使用缩写显示）
    /// </summary>
    /// <returns>格式化后的金币字符串</returns>
    public string 获取金币显示文本()
    {
        // The display text recombines both parts before abbreviating.
        long 总金币数 = 金币十亿 * (long)十亿 + 金币;
        return 格式化数值显示_缩写(总金币数);
    }

    /// <summary>
    /// 获取当前钻石显示文本（使用缩写显示）
    /// </summary>
    /// <returns>格式化后的钻石字符串</returns>
    public string 获取钻石显示文本()
    {
        long 总钻石数 = 钻石十亿 * (long)十亿 + 钻石;
        return 格式化数值显示_缩写(总钻石数);
    }

    /// <summary>
    /// 获取完整的金币数值（不缩写，用于悬浮提示）
    /// </summary>
    /// <returns>完整的金币数字字符串</returns>
    public string 获取金币完整数字()
    {
        long 总金币数 = 金币十亿 * (long)十亿 + 金币;
        return 格式化数值显示_完整(总金币数);
    }

    /// <summary>
    /// 获取完整的钻石数值（不缩写，用于悬浮提示）
    /// </summary>
    /// <returns>完整的钻石数字字符串</returns>
    public string 获取钻石完整数字()
    {
        long 总钻石数 = 钻石十亿 * (long)十亿 + 钻石;
        return 格式化数值显示_完整(总钻石数);
    }

    /// <summary>
    /// 完整数字格式：直接显示完整数字，使用千分位分隔符
    /// 例如：123,456,789 或 1,234,567,890,123
    /// </summary>
    private string 格式化数值显示_完整(long 数值)
    {
        // Groups digits with the current culture's separators and shows no decimals.
        return 数值.ToString("N0");
    }

    /// <summary>
    /// 格式化数值显示（缩写）
    /// 根据游戏语言选择不同的单位系统：
    /// - 简体中文/繁体中文：使用中文单位（万、千万、亿、兆、京）
    /// - 其他语言：使用国际单位（K、M、B、T、Qa、Qi）
    /// </summary>
    /// <param name="数值">要格式化的数值</param>
    /// <returns>格式化后的字符串</returns>
    private string 格式化数值显示_缩写(long 数值)
    {
        // 小于100万直接显示完整数字
        if (数值 < 百万)
        {
            // Values under one million are shown in full with separators, whatever the language.
            return 数值.ToString("N0");
        }

        // 根据语言选择格式化方式
        if (语言 == 存档.语言.简体中文)
        {
            // Simplified and Traditional Chinese use the 万/亿 scale; every other language uses
            // K/M/B/T.
            return 格式化数值显示_中文(数值);
        }
        else if (语言 == 存档.语言.繁体中文)
        {
            return 格式化数值显示_繁中(数值);
        }
        else
        {
            return 格式化数值显示_国际(数值);
        }
    }

    /// <summary>
    /// 中文缩写格式：万、千万、亿、兆、京
    /// </summary>
    private string 格式化数值显示_中文(long 数值)
    {
        // 京 = 亿亿 = 10^16
        if (数值 >= 亿亿)
        {
            // Values of 10^16 or more show 京, followed by whole 兆 when at least 10^12 remains; a
            // smaller, non-zero remainder becomes one decimal place of 京.
            long 京数 = 数值 / 亿亿;
            long 剩余 = 数值 % 亿亿;
            if (剩余 >= 万亿)
            {
                long 兆数 = 剩余 / 万亿;
                return string.Format("{0}京{1}兆", 京数, 兆数);
            }
            else if (剩余 > 0)
            {
                double 京小数 = (double)剩余 / 亿亿;
                return string.Format("{0:F1}京", 京数 + 京小数);
            }
            return string.Format("{0}京", 京数);
        }
        // 兆 = 万亿 = 10^12
        if (数值 >= 万亿)
        {
            // Example: 1,500,000,000,000 gives 兆 1 with 500,000,000,000 remaining, which is 5000
            // 亿, so the text is 1兆5000亿.
            long 兆数 = 数值 / 万亿;
            long 剩余 = 数值 % 万亿;
            if (剩余 >= 亿)
            {
                long 亿数 = 剩余 / 亿;
                return string.Format("{0}兆{1}亿", 兆数, 亿数);
            }
            else if (剩余 > 0)
            {
                double 兆小数 = (double)剩余 / 万亿;
                return string.Format("{0:F1}兆", 兆数 + 兆小数);
            }
            return string.Format("{0}兆", 兆数);
        }
        // 亿 = 10^8
        if (数值 >= 亿)
        {
            // Example: 123,456,789 gives 亿 1 with 23,456,789 left, which is 2345 万. Since that is
            // at least 1000 万, it is shown in 千万 as 1亿2千万.
            long 亿数 = 数值 / 亿;
            long 剩余 = 数值 % 亿;
            if (剩余 >= 万)
            {
                long 万数 = 剩余 / 万;
                if (万数 >= 千)
                {
                    long 千万数 = 万数 / 千;
                    return string.Format("{0}亿{1}千万", 亿数, 千万数);
                }
                return string.Format("{0}亿{1}万", 亿数, 万数);
            }
            else if (剩余 > 0)
            {
                double 亿小数 = (double)剩余 / 亿;
                return string.Format("{0:F1}亿", 亿数 + 亿小数);
            }
            return string.Format("{0}亿", 亿数);
        }
        // 千万级别：万值凑整时直接显示万，否则显示为X.X千万
        if (数值 >= 千万)
        {
            // Round ten-thousands are shown in 万, so 15,000,000 gives 1500万; otherwise one decimal
            // place of 千万 is shown, so 15,000,001 gives 1.5千万.
            if (数值 % 万 == 0)
            {
                long 万级 = 数值 / 万;
                return string.Format("{0}万", 万级);
            }
            double 千万值 = (double)数值 / 千万;
            return string.Format("{0:F1}千万", 千万值);
        }
        // 万级别
        if (数值 >= 万)
        {
            double 万值 = (double)数值 / 万;
            return string.Format("{0:F1}万", 万值);
        }
        return 数值.ToString("N0");
    }

    /// <summary>
    /// 繁体中文缩写格式：萬、千萬、億、兆、京
    /// </summary>
    private string 格式化数值显示_繁中(long 数值)
    {
        // 京 = 亿亿 = 10^16
        if (数值 >= 亿亿)
        {
            // Same thresholds and arithmetic as the Simplified formatter, with the Traditional
            // characters 億 and 萬 in the output.
            long 京数 = 数值 / 亿亿;
            long 剩余 = 数值 % 亿亿;
            if (剩余 >= 万亿)
            {
                long 兆数 = 剩余 / 万亿;
                return string.Format("{0}京{1}兆", 京数, 兆数);
            }
            else if (剩余 > 0)
            {
                double 京小数 = (double)剩余 / 亿亿;
                return string.Format("{0:F1}京", 京数 + 京小数);
            }
            return string.Format("{0}京", 京数);
        }
        // 兆 = 万亿 = 10^12
        if (数值 >= 万亿)
        {
            long 兆数 = 数值 / 万亿;
            long 剩余 = 数值 % 万亿;
            if (剩余 >= 亿)
            {
                long 億数 = 剩余 / 亿;
                return string.Format("{0}兆{1}億", 兆数, 億数);
            }
            else if (剩余 > 0)
            {
                double 兆小数 = (double)剩余 / 万亿;
                return string.Format("{0:F1}兆", 兆数 + 兆小数);
            }
            return string.Format("{0}兆", 兆数);
        }
        // 億 = 10^8
        if (数值 >= 亿)
        {
            long 億数 = 数值 / 亿;
            long 剩余 = 数值 % 亿;
            if (剩余 >= 万)
            {
                long 萬数 = 剩余 / 万;
                if (萬数 >= 千)
                {
                    long 千萬数 = 萬数 / 千;
                    return string.Format("{0}億{1}千萬", 億数, 千萬数);
                }
                return string.Format("{0}億{1}萬", 億数, 萬数);
            }
            else if (剩余 > 0)
            {
                double 億小数 = (double)剩余 / 亿;
                return string.Format("{0:F1}億", 億数 + 億小数);
            }
            return string.Format("{0}億", 億数);
        }
        // 千萬級別：萬值湊整時直接顯示萬，否則顯示為X.X千萬
        if (数值 >= 千万)
        {
            if (数值 % 万 == 0)
            {
                long 萬級 = 数值 / 万;
                return string.Format("{0}萬", 萬級);
            }
            double 千萬值 = (double)数值 / 千万;
            return string.Format("{0:F1}千萬", 千萬值);
        }
        // 萬級別
        if (数值 >= 万)
        {
            double 萬值 = (double)数值 / 万;
            return string.Format("{0:F1}萬", 萬值);
        }
        return 数值.ToString("N0");
    }

    /// <summary>
    /// 国际缩写格式：K、M、B、T、Qa、Qi
    /// </summary>
    private string 格式化数值显示_国际(long 数值)
    {
        // 10^18 (Qi)
        if (数值 >= 百亿亿)
        {
            // From 10^18 the text shows Qi, plus whole Qa when at least 10^15 remains.
            long qi = 数值 / 百亿亿;
            long 剩余 = 数值 % 百亿亿;
            if (剩余 >= 千万亿)
            {
                long qa = 剩余 / 千万亿;
                return string.Format("{0}Qi {1}Qa", qi, qa);
            }
            else if (剩余 > 0)
            {
                double qiValue = (double)剩余 / 百亿亿;
                return string.Format("{0:F1}Qi", qi + qiValue);
            }
            return string.Format("{0}Qi", qi);
        }
        // 10^15 (Qa)
        if (数值 >= 千万亿)
        {
            long qa = 数值 / 千万亿;
            long 剩余 = 数值 % 千万亿;
            if (剩余 >= 万亿)
            {
                long T = 剩余 / 万亿;
                return string.Format("{0}Qa {1}T", qa, T);
            }
            else if (剩余 > 0)
            {
                double qaValue = (double)剩余 / 千万亿;
                return string.Format("{0:F1}Qa", qa + qaValue);
            }
            return string.Format("{0}Qa", qa);
        }
        // 10^12 (T)
        if (数值 >= 万亿)
        {
            // Example: 3,400,000,000,000 gives T 3 with 400,000,000,000 left, which is 400 B, so
            // the text is 3T 400B.
            long T = 数值 / 万亿;
            long 剩余 = 数值 % 万亿;
            if (剩余 >= 十亿)
            {
                long B = 剩余 / 十亿;
                return string.Format("{0}T {1}B", T, B);
            }
            else if (剩余 > 0)
            {
                double Tv = (double)剩余 / 万亿;
                return string.Format("{0:F1}T", T + Tv);
            }
            return string.Format("{0}T", T);
        }
        // 10^9 (B)
        if (数值 >= 十亿)
        {
            // Example: 1,234,567,890 gives B 1 with 234,567,890 left, which is 234 M, so the text
            // is 1B 234M; a remainder under one million shows one decimal place of B instead.
            long B = 数值 / 十亿;
            long 剩余 = 数值 % 十亿;
            if (剩余 >= 百万)
            {
                long M = 剩余 / 百万;
                return string.Format("{0}B {1}M", B, M);
            }
            else if (剩余 > 0)
            {
                double Bv = (double)剩余 / 十亿;
                return string.Format("{0:F1}B", B + Bv);
            }
            return string.Format("{0}B", B);
        }
        // 10^6 (M)
        if (数值 >= 百万)
        {
            // Example: 2,500,000 shows 2.5M.
            double Mv = (double)数值 / 百万;
            return string.Format("{0:F1}M", Mv);
        }
        // 10^3 (K)
        if (数值 >= 千)
        {
            double Kv = (double)数值 / 千;
            return string.Format("{0:F1}K", Kv);
        }

        return 数值.ToString("N0");
    }

    /// <summary>
    /// 检查金币余额是否足够
    /// </summary>
    /// <param name="数量">需要的金币数量</param>
    /// <returns>余额是否足够</returns>
    public bool 检查金币余额(int 数量)
    {
        return 检查金币余额((long)数量);
    }

    public bool 检查金币余额(long 数量)
    {
        // A negative request returns false; otherwise the combined balance is compared, so a
        // request of 0 passes whenever the balance is not negative.
        if (数量 < 0)
            return false;

        long 总金币数 = 金币十亿 * (long)十亿 + 金币;
        return 总金币数 >= 数量;
    }

    /// <summary>
    /// 检查钻石余额是否足够
    /// </summary>
    /// <param name="数量">需要的钻石数量</param>
    /// <returns>余额是否足够</returns>
    public bool 检查钻石余额(int 数量)
    {
        return 检查钻石余额((long)数量);
    }

    public bool 检查钻石余额(long 数量)
    {
        if (数量 < 0)
            return false;

        long 总钻石数 = 钻石十亿 * (long)十亿 + 钻石;
        return 总钻石数 >= 数量;
    }

    // ==================== UI文字处理方法 ====================

    /// <summary>
    /// 通用伤害数值显示格式化方法
    /// 支持带前缀的数值字符串格式化（如 "!50000"）
    /// </summary>
    /// <param name="伤害显示">伤害显示字符串，可能包含 "!"、"+"、"-" 等前缀</param>
    /// <returns>格式化后的显示字符串</returns>
    public string 格式化伤害数值显示(string 伤害显示)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(伤害显示))
            return 伤害显示;

        // 检查是否以符号开头
        string 前缀 = "";
        string 数值部分 = 伤害显示;

        // One leading !, + or - is split off and re-attached after formatting, so in English
        // "!2500000" becomes "!2.5M" and "-500" stays "-500"; text that does not parse as a long
        // is returned as it came.
        if (伤害显示.StartsWith("!") || 伤害显示.StartsWith("+") || 伤害显示.StartsWith("-"))
        {
            前缀 = 伤害显示.Substring(0, 1);
            数值部分 = 伤害显示.Substring(1);
        }

        // 尝试解析数值
        if (long.TryParse(数值部分, out long 数值))
        {
            // 应用符号法格式化
            string 格式化数值 = 格式化数值显示_缩写(数值);
            return 前缀 + 格式化数值;
        }

        // 如果解析失败，返回原始字符串
        return 伤害显示;
    }

    /// <summary>
    /// 获取符号法显示文本（用于属性面板）
    /// 根据游戏语言自动使用中文或国际单位格式化
    /// </summary>
    /// <param name="数值">长整型数值</param>
    /// <returns>格式化后的字符串</returns>
    public string 获取符号法显示文本(long 数值)
    {
        // Both numeric overloads share the abbreviation, so attribute panels follow the same
        // language rules as currency.
        return this.格式化数值显示_缩写(数值);
    }

    /// <summary>
    /// 获取符号法显示文本（用于属性面板）
    /// 根据游戏语言自动使用中文或国际单位格式化
    /// </summary>
    /// <param name="数值">整型数值</param>
    /// <returns>格式化后的字符串</returns>
    public string 获取符号法显示文本(int 数值)
    {
        return this.格式化数值显示_缩写(数值);
    }

    /// <summary>
    /// 获取符号法显示文本（字符串版本）
    /// 尝试将字符串解析为数值后进行格式化
    /// </summary>
    /// <param name="数值字符串">字符串格式的数值</param>
    /// <returns>格式化后的字符串，解析失败时返回原始字符串</returns>
    public string 获取符号法显示文本(string 数值字符串)
    {
        // Null, empty and unparsable text, including decimals, come back unchanged; a long value
        // is abbreviated like the numeric overloads.
        if (string.IsNullOrEmpty(数值字符串))
            return 数值字符串;

        if (long.TryParse(数值字符串, out long 数值))
        {
            return 格式化数值显示_缩写(数值);
        }

        return 数值字符串;
    }

    /// <summary>
    /// 清理存档目录，删除存档文件夹中不是.es3格式的文件
    /// </summary>
    private void 清理存档目录()
    {
        try
        {
            // Scans only the top level of the persistent data folder; files in subfolders are not
            // touched.
            string 存档目录 = Application.persistentDataPath;

            if (!Directory.Exists(存档目录))
            {
                return;
            }

            string[] 所有文件 = Directory.GetFiles(存档目录);
            int 删除计数 = 0;

            foreach (string 文件路径 in 所有文件)
            {
                string 文件名 = Path.GetFileName(文件路径);
                // Extensions are compared in lowercase, so .ES3 is kept. Files with no extension
                // or any other extension are deleted one by one, and each failure is logged
                // separately.
                string 扩展名 = Path.GetExtension(文件路径).ToLower();

                // 只保留.es3格式的文件，删除其他所有文件
                if (扩展名 != ".es3")
                {
                    try
                    {
                        File.Delete(文件路径);
                        删除计数++;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"[清理存档目录] 删除文件失败: {文件名}, 错误: {e.Message}");
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[清理存档目录] 清理过程发生异常: {e.Message}");
        }
    }

    /// <summary>
    /// 检测并修正异常货币值
    /// 防止货币显示为负数的bug
    /// </summary>
    private void 检测并修正异常货币值()
    {
        // Runs once per second from Update and raises each negative currency part to 0
        // independently, logging each one and then a summary warning.
        bool 检测到异常 = false;

        // 检测金币显示值是否为负数（显示层）
        if (金币 < 0)
        {
            Debug.LogError($"[货币保护] 检测到负数金币: {金币}，已修正为0");
            金币 = 0;
            检测到异常 = true;
        }

        // 检测钻石显示值是否为负数（显示层）
        if (钻石 < 0)
        {
            Debug.LogError($"[货币保护] 检测到负数钻石: {钻石}，已修正为0");
            钻石 = 0;
            检测到异常 = true;
        }

        // 检测十亿单位是否为负数
        if (金币十亿 < 0)
        {
            Debug.LogError($"[货币保护] 检测到负数金币十亿: {金币十亿}，已修正为0");
            金币十亿 = 0;
            检测到异常 = true;
        }

        if (钻石十亿 < 0)
        {
            Debug.LogError($"[货币保护] 检测到负数钻石十亿: {钻石十亿}，已修正为0");
            钻石十亿 = 0;
            检测到异常 = true;
        }

        if (检测到异常)
        {
            Debug.LogWarning("[货币保护] 检测到货币负数bug，已自动修正为正整数，避免玩家损失");
        }
    }
}
