/*
 * Drives the main bottom-bar buttons and the Escape key. Most click handlers toggle one page at a
 * time through 开关页面, which hides every other entry of 需要隐藏的UI and then closes the home view.
 * 尝试Esc关闭二级面板 checks open panels from modal dialogs outward to main pages, closes only the first
 * match, and returns true when it consumed the key. A speed button cycles the global time scale
 * through 1x, 2x and 3x using the nested static 游戏速度控制. That button is greyed out and
 * non-interactive until the adventure level reaches 100 or 作弊版 is set, and Update re-checks this
 * every quarter second of unscaled time.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 控件 : MonoBehaviour
{
    public 层级 层级;
    public SystemTray 托盘;
    public Transform 隐藏的控件;
    public List<GameObject> 需要隐藏的UI;
    public List<GameObject> 单纯隐藏的UI;
    public GameObject 速度按钮;
    /// <summary>
    /// Adventure level at which the speed button becomes usable; the check uses &gt;=, so level 100
    /// itself unlocks it.
    /// </summary>
    private const int 速度功能解锁冒险等级 = 100;
    /// <summary>
    /// Mirrors 游戏速度控制.当前倍率 after each 应用速度倍率 call and is shown on the button as, for example, "2X".
    /// </summary>
    private int 当前速度倍率 = 1;
    private Button _速度按钮组件;
    private Image _速度按钮图片;
    private TextMeshProUGUI _速度按钮文本;
    private 资料介绍提示框 _速度按钮提示;
    private Color _速度按钮原始颜色 = Color.white;
    /// <summary>
    /// Lets the original tint be captured only once, so a later re-cache cannot record the grey
    /// locked tint as the original colour.
    /// </summary>
    private bool _已缓存速度按钮原始颜色;
    /// <summary>
    /// Unscaled time of the next allowed refresh; unscaled time keeps the quarter-second interval
    /// fixed when timeScale is 2 or 3.
    /// </summary>
    private float _下次速度按钮刷新时间;
    private const float 速度按钮刷新间隔秒 = 0.25f;

    private void 隐藏引导指示()
    {
        // Any exception while locating the quest panel is swallowed, so a missing component does
        // not stop the calling button handler.
        try
        {
            任务UI 任务UI组件 = 层级.Instance?.任务UI != null ? 层级.Instance.任务UI.GetComponent<任务UI>() : null;
            任务UI组件?.隐藏当前引导指示();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Closes both forms of the home view, the 家园管理器 singleton if it is showing and the 家园UI
    /// component if shown; errors are swallowed.
    /// </summary>
    private void 关闭家园UI()
    {
        try
        {
            家园系统.家园管理器 园区管理器 = 家园系统.家园管理器.Instance;
            if (园区管理器 != null && 园区管理器.是否显示)
            {
                园区管理器.隐藏家园();
            }

            if (层级.Instance?.家园UI != null)
            {
                家园UI 家园UI组件 = 层级.Instance.家园UI.GetComponent<家园UI>();
                if (家园UI组件 != null && 家园UI组件.是否已显示)
                {
                    家园UI组件.隐藏家园(false);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Deactivates the backpack, the forge and every active entry of 需要隐藏的UI; errors are swallowed.
    /// </summary>
    private void 关闭其他UI()
    {
        try
        {
            if (层级.Instance?.背包 != null && 层级.Instance.背包.activeSelf)
            {
                层级.Instance.背包.SetActive(false);
            }

            if (层级.Instance?.锻造UI != null && 层级.Instance.锻造UI.activeSelf)
            {
                层级.Instance.锻造UI.SetActive(false);
            }

            if (需要隐藏的UI != null)
            {
                foreach (GameObject 界面 in 需要隐藏的UI)
                {
                    if (界面 != null && 界面.activeSelf)
                    {
                        界面.SetActive(false);
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Handles one Escape press by closing at most one layer. Returns true if the press was
    /// consumed, false when nothing matched or an exception occurred. Checks run from confirmation
    /// dialogs through sub-panels to main pages, so a child is always closed before its parent;
    /// moving a main-page check above its child's check would close the parent first.
    /// </summary>
    public bool 尝试Esc关闭二级面板()
    {
        try
        {
            层级 层级I = 层级.Instance;
            if (层级I == null)
            {
                return false;
            }

            设置UI 设置UI = 层级I.设置UI != null ? 层级I.设置UI.GetComponent<设置UI>() : null;
            // While the settings panel is capturing a boss key, Escape is reported as consumed and
            // nothing is closed.
            if (设置UI != null && 设置UI.正在捕获老板键)
            {
                return true;
            }

            if (关闭弹窗(层级I.退出UI))
            {
                return 播放关闭音效();
            }

            if (关闭弹窗(层级I.删除存档UI))
            {
                return 播放关闭音效();
            }

            if (关闭弹窗(层级I.解雇提示框))
            {
                return 播放关闭音效();
            }

            if (进入伊甸园提示框.Instance != null && 进入伊甸园提示框.Instance.gameObject.activeSelf)
            {
                进入伊甸园提示框.Instance.隐藏提示框();
                return 播放关闭音效();
            }

            if (层级I.单独角色属性框 != null && 层级I.单独角色属性框.学习技能框 != null && 层级I.单独角色属性框.学习技能框.activeSelf)
            {
                层级I.单独角色属性框.学习技能框.SetActive(false);
                return 播放关闭音效();
            }

            // With the talent panel open, a visible reset confirmation is closed first; otherwise
            // the whole panel closes, and this path returns true without the close sound.
            if (层级I.天赋UI != null && 层级I.天赋UI.activeSelf)
            {
                天赋UI 天赋界面 = 层级I.天赋UI.GetComponent<天赋UI>();
                if (天赋界面 != null && 天赋界面.重置提示框 != null && 天赋界面.重置提示框.activeSelf)
                {
                    天赋界面.重置提示框.SetActive(false);
                    return 播放关闭音效();
                }
                if (天赋界面 != null)
                {
                    天赋界面.关闭天赋UI();
                }
                else
                {
                    层级I.天赋UI.SetActive(false);
                }
                return true;
            }

            if (层级I.转职UI != null && 层级I.转职UI.activeSelf)
            {
                转职UI 转职界面 = 层级I.转职UI.GetComponent<转职UI>();
                if (转职界面 != null)
                {
                    // The class-change panel decides for itself what Escape closes, and its result
                    // is returned unchanged.
                    return 转职界面.尝试Esc关闭();
                }
                层级I.转职UI.SetActive(false);
                return 播放关闭音效();
            }

            // Only forge sub-panels are closed here, in the order sacrifice, gem upgrade, affix
            // picker; an open forge with none of them falls through to the backpack check below.
            if (层级I.锻造UI != null && 层级I.锻造UI.activeSelf)
            {
                锻造台UI 锻造界面 = 层级I.锻造UI.GetComponent<锻造台UI>();
                if (锻造界面 != null)
                {
                    献祭装备面板UI 献祭面板 = 锻造界面.获取献祭装备面板();
                    if (献祭面板 != null && 献祭面板.gameObject.activeSelf)
                    {
                        献祭面板.关闭面板();
                        return 播放关闭音效();
                    }
                    升级宝石面板UI 升级面板 = 锻造界面.获取升级宝石面板();
                    if (升级面板 != null && 升级面板.gameObject.activeSelf)
                    {
                        锻造界面.关闭升级宝石面板();
                        return 播放关闭音效();
                    }
                    if (锻造界面.指定词条UI != null && 锻造界面.指定词条UI.activeSelf)
                    {
                        锻造界面.click_关闭选词条();
                        return true;
                    }
                }
            }

            // The home view held by the manager singleton is checked before the 家园UI component; in
            // the latter, an open build sub-panel closes before the whole view.
            家园系统.家园管理器 家园管理器I = 家园系统.家园管理器.Instance;
            if (家园管理器I != null && 家园管理器I.是否显示)
            {
                家园管理器I.尝试Esc关闭();
                return 播放关闭音效();
            }

            if (层级I.家园UI != null)
            {
                家园UI 家园界面 = 层级I.家园UI.GetComponent<家园UI>();
                if (家园界面 != null && 家园界面.是否已显示)
                {
                    if (家园界面.修建UI != null && 家园界面.修建UI.activeSelf)
                    {
                        家园界面.修建UI.SetActive(false);
                        return 播放关闭音效();
                    }
                    家园界面.隐藏家园(false);
                    return 播放关闭音效();
                }
            }

            // Map order: level info, then the legendary boss panel, then the named region
            // sub-panels; only when none of these is open does the map itself close.
            if (层级I.地图UI != null && 层级I.地图UI.activeSelf)
            {
                地图 地图组件 = 层级I.地图UI.GetComponent<地图>();
                if (地图组件 != null)
                {
                    if (关闭弹窗(地图组件.关卡信息))
                    {
                        return 播放关闭音效();
                    }
                    if (关闭弹窗(地图组件.传奇BOSSUI))
                    {
                        return 播放关闭音效();
                    }
                    if (关闭地图子面板(地图组件))
                    {
                        return 播放关闭音效();
                    }
                }
                层级I.地图UI.SetActive(false);
                return 播放关闭音效();
            }

            // Backpack, forge and the single-character panel close together through
            // GamePlay.Click_关闭仓库 when GamePlay exists; that path returns true without the close
            // sound.
            if ((层级I.背包 != null && 层级I.背包.activeSelf) ||
                (层级I.锻造UI != null && 层级I.锻造UI.activeSelf) ||
                (层级I.单独角色属性框 != null && 层级I.单独角色属性框.gameObject.activeSelf))
            {
                if (GamePlay.Instance != null)
                {
                    GamePlay.Instance.Click_关闭仓库();
                }
                else
                {
                    关闭弹窗(层级I.背包);
                    关闭弹窗(层级I.锻造UI);
                    if (层级I.单独角色属性框 != null)
                    {
                        层级I.单独角色属性框.gameObject.SetActive(false);
                    }
                    return 播放关闭音效();
                }
                return true;
            }

            // Main pages are checked in this array order and only the first active one closes, so
            // with two open, a second Escape closes the other.
            GameObject[] 底部主界面列 = new GameObject[]
            {
                层级I.商店UI, 层级I.招募UI, 层级I.冒险UI, 层级I.排行榜UI, 层级I.资源UI, 层级I.队伍管理ui, 层级I.图鉴ui, 层级I.设置UI
            };
            foreach (GameObject 面板 in 底部主界面列)
            {
                if (关闭弹窗(面板))
                {
                    return 播放关闭音效();
                }
            }

            if (需要隐藏的UI != null)
            {
                foreach (GameObject 额外界面 in 需要隐藏的UI)
                {
                    // Skips home objects and the quest panel, which have their own branches.
                    if (额外界面 == null || !额外界面.activeSelf || 是家园对象(额外界面) || 额外界面 == 层级I.任务UI)
                    {
                        continue;
                    }
                    额外界面.SetActive(false);
                    return 播放关闭音效();
                }
            }

            if (层级I.任务UI != null && 层级I.任务UI.activeSelf)
            {
                任务UI 任务面板 = 层级I.任务UI.GetComponent<任务UI>();
                RectTransform 任务RT = 层级I.任务UI.GetComponent<RectTransform>();
                // Being active is not enough: the quest panel is closed only when its anchored x
                // position is above -2000.
                if (任务面板 != null && 任务RT != null && 任务RT.anchoredPosition.x > -2000f)
                {
                    任务面板.click_关闭();
                    return 播放关闭音效();
                }
            }

            if (GamePlay.Instance != null && GamePlay.Instance.伤害统计面板 != null && GamePlay.Instance.伤害统计面板.activeSelf)
            {
                GamePlay.Instance.伤害统计面板.SetActive(false);
                return 播放关闭音效();
            }

            if (关闭弹窗(层级I.更新公告))
            {
                return 播放关闭音效();
            }
        }
        catch
        {
        }

        // Reached when no branch matched or a lookup threw, telling the caller Escape was not
        // consumed.
        return false;
    }

    /// <summary>
    /// Deactivates the panel and returns true only if it existed and was active; null or hidden
    /// gives false, which lets callers chain checks.
    /// </summary>
    private static bool 关闭弹窗(GameObject 面板)
    {
        if (面板 == null || !面板.activeSelf)
        {
            return false;
        }
        面板.SetActive(false);
        return true;
    }

    /// <summary>
    /// Always returns true so a branch can play the click sound and report Escape as consumed in
    /// one return statement.
    /// </summary>
    private static bool 播放关闭音效()
    {
        声音.Instance?.播放UI按钮();
        return true;
    }

    /// <summary>
    /// A panel counts as home if it is 层级.家园UI, the manager's own GameObject, or the manager's
    /// direct parent.
    /// </summary>
    private static bool 是家园对象(GameObject ui)
    {
        if (ui == null)
        {
            return false;
        }

        if (层级.Instance != null && 层级.Instance.家园UI == ui)
        {
            return true;
        }

        家园系统.家园管理器 园区管理器 = 家园系统.家园管理器.Instance;
        if (园区管理器 == null)
        {
            return false;
        }

        if (ui == 园区管理器.gameObject)
        {
            return true;
        }

        if (园区管理器.transform.parent != null && ui == 园区管理器.transform.parent.gameObject)
        {
            return true;
        }

        return false;
    }

    private static bool 关闭地图子面板(地图 地图组件)
    {
        if (地图组件 == null)
        {
            return false;
        }

        // Children are looked up by name directly under the map; only the first active one in this
        // order is hidden.
        string[] 子面板名称 = { "外域", "东方大陆", "诸神黄昏", "阿斯加德" };
        for (int i = 0; i < 子面板名称.Length; i++)
        {
            Transform 子面板 = 地图组件.transform.Find(子面板名称[i]);
            if (子面板 != null && 子面板.gameObject.activeSelf)
            {
                子面板.gameObject.SetActive(false);
                return true;
            }
        }

        return false;
    }

    private void OnEnable()
    {
        刷新速度按钮状态();
    }

    private void Update()
    {
        // Polling picks up the unlock at most four times a second once the level or the cheat flag
        // changes.
        if (Time.unscaledTime < _下次速度按钮刷新时间)
        {
            return;
        }

        _下次速度按钮刷新时间 = Time.unscaledTime + 速度按钮刷新间隔秒;
        刷新速度按钮状态();
    }

    /// <summary>
    /// Fetches each speed-button component only while its cache is null, so it is cheap to call
    /// before every refresh or click.
    /// </summary>
    private void 缓存速度按钮组件()
    {
        if (速度按钮 == null)
        {
            return;
        }

        if (_速度按钮组件 == null)
        {
            _速度按钮组件 = 速度按钮.GetComponent<Button>();
            if (_速度按钮组件 != null)
            {
                // Removing before adding keeps a single click handler even if the Button reference
                // is re-cached.
                _速度按钮组件.onClick.RemoveListener(Click_速度按钮);
                _速度按钮组件.onClick.AddListener(Click_速度按钮);
            }
        }

        if (_速度按钮图片 == null)
        {
            _速度按钮图片 = 速度按钮.GetComponent<Image>();
            if (_速度按钮图片 != null && !_已缓存速度按钮原始颜色)
            {
                _速度按钮原始颜色 = _速度按钮图片.color;
                _已缓存速度按钮原始颜色 = true;
            }
        }

        if (_速度按钮文本 == null)
        {
            _速度按钮文本 = 速度按钮.GetComponentInChildren<TextMeshProUGUI>(true);
        }

        if (_速度按钮提示 == null)
        {
            _速度按钮提示 = 速度按钮.GetComponent<资料介绍提示框>();
            if (_速度按钮提示 != null)
            {
                // Sets the tooltip to show its unlock hint only while the button is unavailable.
                _速度按钮提示.提示名称 = "速度按钮_解锁提示";
                _速度按钮提示.仅不可用时显示 = true;
                _速度按钮提示.关联按钮 = 速度按钮;
            }
        }
    }

    /// <summary>
    /// Syncs the interactable flag, the tint and the label with the unlock state. When locked, the
    /// tint is grey 0.45 with the original alpha and the text is 0.85 grey.
    /// </summary>
    private void 刷新速度按钮状态()
    {
        if (速度按钮 == null)
        {
            return;
        }

        缓存速度按钮组件();
        bool 已解锁 = 速度功能已解锁();

        if (_速度按钮组件 != null)
        {
            _速度按钮组件.interactable = 已解锁;
        }
        if (_速度按钮图片 != null)
        {
            _速度按钮图片.color = 已解锁
                ? _速度按钮原始颜色
                : new Color(0.45f, 0.45f, 0.45f, _速度按钮原始颜色.a);
        }
        if (_速度按钮文本 != null)
        {
            _速度按钮文本.text = 当前速度倍率 + "X";
            _速度按钮文本.color = 已解锁 ? Color.white : new Color(0.85f, 0.85f, 0.85f, 1f);
        }
    }

    /// <summary>
    /// Reads the clamped factor back from 游戏速度控制, so passing 5 leaves 当前速度倍率 at 3.
    /// </summary>
    private void 应用速度倍率(int 倍率)
    {
        游戏速度控制.应用倍率(倍率);
        当前速度倍率 = 游戏速度控制.当前倍率;
        if (_速度按钮文本 != null)
        {
            _速度按钮文本.text = 当前速度倍率 + "X";
        }
    }

    public void Click_速度按钮()
    {
        缓存速度按钮组件();
        if (!速度功能已解锁())
        {
            return;
        }

        声音.Instance?.播放UI按钮();
        // Cycles 1 → 2 → 3 → 1; any value of 3 or more wraps to 1.
        int 下一档 = 当前速度倍率 >= 3 ? 1 : 当前速度倍率 + 1;
        应用速度倍率(下一档);
        刷新速度按钮状态();
    }

    private bool 速度功能已解锁()
    {
        if (GamePlay.Instance == null)
        {
            return false;
        }

        // Without a GamePlay instance the feature counts as locked.
        return GamePlay.Instance.作弊版 || GamePlay.Instance.冒险等级 >= 速度功能解锁冒险等级;
    }

    /// <summary>
    /// Static holder of the global speed factor. It captures the base physics step and maximum
    /// delta the first time a factor is applied, so scaling is always from the base and never
    /// compounds.
    /// </summary>
    public static class 游戏速度控制
    {
        /// <summary>
        /// -1 marks a value not yet captured; any value &lt;= 0 is taken from Time on the next
        /// 应用倍率.
        /// </summary>
        private static float _基础FixedDeltaTime = -1f;
        private static float _基础MaximumDeltaTime = -1f;
        private static int _当前倍率 = 1;

        public static int 当前倍率 => _当前倍率;

        /// <summary>
        /// Replaces the captured base physics step and reapplies the current factor; non-positive
        /// input is ignored.
        /// </summary>
        public static void 设置基础物理步长(float fixedDeltaTime)
        {
            if (fixedDeltaTime <= 0f)
            {
                return;
            }

            _基础FixedDeltaTime = fixedDeltaTime;
            应用倍率(_当前倍率);
        }

        public static void 应用倍率(int 倍率)
        {
            // Clamp keeps the factor within 1..3, so 0 becomes 1 and 4 becomes 3.
            _当前倍率 = Mathf.Clamp(倍率, 1, 3);
            if (_基础FixedDeltaTime <= 0f)
            {
                _基础FixedDeltaTime = Time.fixedDeltaTime;
            }
            if (_基础MaximumDeltaTime <= 0f)
            {
                _基础MaximumDeltaTime = Time.maximumDeltaTime;
            }

            Time.timeScale = _当前倍率;
            // The physics step grows with the factor. At 3x with a 0.02 base it becomes 0.06, so
            // physics still runs 50 steps per real second instead of 150.
            Time.fixedDeltaTime = _基础FixedDeltaTime * _当前倍率;
            // At least three base physics steps, for example 0.06 for a 0.02 base, or the captured
            // original if that is larger.
            Time.maximumDeltaTime = Mathf.Max(
                _基础MaximumDeltaTime,
                _基础FixedDeltaTime * 3f);
        }
    }

    public void Click_掉率()
    {
        // Ignored while 伊甸园按钮禁用提示.当前副本为伊甸园 reports true.
        if (伊甸园按钮禁用提示.当前副本为伊甸园())
        {
            return;
        }

        隐藏引导指示();
        声音.Instance.播放UI按钮();
        开关页面(层级.Instance.冒险UI);
    }
    /// <summary>
    /// Toggles one page. Every other list entry is deactivated, then gb flips, and opening it also
    /// plays Q弹UI on its transform. gb need not be in the list, but it and every entry must be
    /// non-null. The home view is closed in both cases.
    /// </summary>
    public void 开关页面(GameObject gb)
    {
        foreach (GameObject item in 需要隐藏的UI)
        {
            if (item != gb)
            {
                item.SetActive(false);
            }
        }
        if (gb.activeSelf)
        {
            gb.SetActive(false);
        }
        else
        {
            gb.SetActive(true);
            GamePlay.Instance.Q弹UI(gb.transform);
        }
        关闭家园UI();
    }
    public void click_资源()
    {
        隐藏引导指示();
        声音.Instance.播放UI按钮();
        开关页面(层级.Instance.资源UI);
        // The guide step is reported only when the click left the page open.
        if (层级.Instance.资源UI.activeSelf && 新手引导管理器.Instance != null)
        {
            新手引导管理器.Instance.打开资源面板完成();
        }
    }

    public void Click_队伍()
    {
        声音.Instance.播放UI按钮();
        开关页面(层级.Instance.队伍管理ui);

        if (层级.Instance != null && 层级.Instance.队伍管理ui != null && 层级.Instance.队伍管理ui.activeSelf)
        {
            try
            {
                // Tutorial callback errors are swallowed so they do not escape the click handler.
                新手引导管理器.Instance?.打开队伍管理完成();
            }
            catch
            {
            }
        }
    }
    public void Click_图鉴()
    {
        声音.Instance.播放UI按钮();
        开关页面(层级.Instance.图鉴ui);
        try
        {
            // Unlike the team page, this step is reported whether the click opened or closed the
            // page.
            新手引导管理器.Instance?.打开图鉴完成();
        }
        catch
        {
        }
    }
    public void Click_商店()
    {
        声音.Instance.播放SE(声音.Instance.整理音效);
        开关页面(层级.Instance.商店UI);
    }

    /// <summary>
    /// Toggles home using the manager singleton when it exists, or else the 家园UI component. Other
    /// panels are closed only when opening.
    /// </summary>
    public void Click_家园()
    {
        隐藏引导指示();
        声音.Instance.播放SE(声音.Instance.整理音效);

        家园系统.家园管理器 园区管理器 = 家园系统.家园管理器.Instance;
        if (园区管理器 == null)
        {
            园区管理器 = 家园系统.家园管理器.Instance;
        }
        if (园区管理器 != null)
        {
            bool 原先可见 = 园区管理器.是否显示;
            if (!原先可见)
            {
                关闭其他UI();
            }

            if (原先可见)
            {
                园区管理器.隐藏家园();
            }
            else
            {
                园区管理器.显示家园();
                try
                {
                    新手引导管理器.Instance?.打开家园界面完成();
                }
                catch
                {
                }
            }
            return;
        }

        GameObject 家园UI对象 = 层级.Instance != null ? 层级.Instance.家园UI : null;
        if (家园UI对象 == null)
        {
            return;
        }

        家园UI 兼容界面 = 家园UI对象.GetComponent<家园UI>();
        if (兼容界面 == null)
        {
            return;
        }

        if (!兼容界面.是否已显示)
        {
            关闭其他UI();
        }

        if (兼容界面.是否已显示)
        {
            兼容界面.隐藏家园(false);
        }
        else
        {
            兼容界面.显示家园();
        }
    }

    public void Click_任务()
    {
        声音.Instance.播放SE(声音.Instance.整理音效);

        GameObject 任务界面 = 层级.Instance != null ? 层级.Instance.任务UI : null;
        if (任务界面 == null)
        {
            return;
        }

        // Does not use 开关页面, so other main pages stay open; only home is closed, and 显示任务ui runs
        // even if the panel was already active.
        关闭家园UI();

        if (!任务界面.activeSelf)
        {
            任务界面.SetActive(true);
        }

        任务UI 任务UI脚本 = 任务界面.GetComponent<任务UI>();
        if (任务UI脚本 != null)
        {
            任务UI脚本.显示任务ui();
        }
    }

    public void Click_招募()
    {
        隐藏引导指示();
        声音.Instance.播放UI按钮();
        开关页面(层级.Instance.招募UI);
    }

    /// <summary>
    /// Activates the forge, opens the backpack, hides the single-character panel, switches to the
    /// small forge bag and refreshes the forge. No sound is played, and 层级 and GamePlay instances
    /// are required.
    /// </summary>
    public void Click_锻造()
    {
        隐藏引导指示();
        层级.Instance.锻造UI.SetActive(true);
        GamePlay.Instance.Click_打开背包();
        层级.Instance.单独角色属性框.gameObject.SetActive(false);
        GamePlay.Instance.库存管理.显示锻造小包();
        层级.Instance.锻造UI.GetComponent<锻造台UI>().刷新锻造台();
        关闭家园UI();
    }

    public void Click_藏品()
    {
        隐藏引导指示();
        声音.Instance.播放UI按钮();
        if (层级.Instance == null || GamePlay.Instance == null)
        {
            return;
        }
        // The backpack is opened only when hidden, then inventory switches to its collection page.
        if (!层级.Instance.背包.activeSelf)
        {
            GamePlay.Instance.Click_打开背包();
        }

        if (GamePlay.Instance.库存管理 != null)
        {
            GamePlay.Instance.库存管理.Click_进入藏品页();
        }
        关闭家园UI();
    }
    public void Click_地图()
    {
        声音.Instance.播放UI按钮();
        开关页面(层级.Instance.地图UI);
    }
    public void Click_排行榜()
    {
        声音.Instance.播放UI按钮();
        开关页面(层级.Instance.排行榜UI);
    }
    public void Click_设置()
    {
        声音.Instance.播放UI按钮();
        开关页面(层级.Instance.设置UI);
    }

    public void Click_隐藏()
    {
        声音.Instance.播放UI按钮();
        if (隐藏的控件.gameObject.activeSelf)
        {
            隐藏的控件.gameObject.SetActive(false);
        }
        else
        {
            隐藏的控件.gameObject.SetActive(true);
        }
    }

    public void Click_退出()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.退出UI.SetActive(true);
    }

    private Camera mainCamera;
    private float halfWidth;
    private float halfHeight;
    public float 偏移minY;
    public float 偏移maxY;
    public float 偏移minX;
    public float 偏移maxX;
    public 设置UI 设置;

    /// <summary>
    /// At startup the camera is cached and game speed is reset to 1x, overriding any factor left in
    /// the static controller.
    /// </summary>
    void Awake()
    {
        mainCamera = Camera.main;          // 缓存摄像机引用
        刷新相机边界();
        缓存速度按钮组件();
        应用速度倍率(1);
        刷新速度按钮状态();
    }

    /// <summary>
    /// Half extents of an orthographic camera: half height is orthographicSize and half width is
    /// that times aspect, so size 5 at 16:9 gives 5 by about 8.89. They stay unchanged if no main
    /// camera exists.
    /// </summary>
    public void 刷新相机边界()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
        if (mainCamera == null)
        {
            return;
        }

        halfHeight = mainCamera.orthographicSize;          // 计算相机半高
        halfWidth = halfHeight * mainCamera.aspect;        // 计算相机半宽
    }

}
