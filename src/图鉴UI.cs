/*
 * Builds and filters an encyclopedia panel that lists weapons, accessories with off-hands,
 * equipment sets, affixes, skills, forging materials and gems, and professions in one grid
 * container. Each page handler stops any pending fill, recycles the container's children into two
 * object pools, sets up the search box, side filter and cell size, and marks its menu icon. It
 * then creates entries directly or, for equipment and affixes, 18 per frame. Equipment lists,
 * affix groups and the affix-to-scene and affix-to-origin indexes are built from several drop
 * tables, cached in fields, and dropped when those tables are refilled. Search and side selection
 * hide entries through LayoutElement.ignoreLayout and SetActive, and a scene selection also
 * reorders and greys affix rows.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class 图鉴UI : MonoBehaviour
{
    public GameObject 图鉴提示框;
    /// <summary>
    /// Assigned to the current page's menu icon by each page handler. 全部图标重置 first puts 无光 back on
    /// all seven icons, so only one icon carries this material at a time.
    /// </summary>
    public Material 菜单_发光;
    public Material 无光;
    public Material 图标_新;
    /// <summary>
    /// Greyed material for affix rows that fall back to an all-scenes origin under a scene filter.
    /// If it is left unassigned, 确保词条全图灰色材质 creates one on first use and stores it here.
    /// </summary>
    public Material 图标_灰色;
    /// <summary>
    /// Grid content that holds the visible entries. 回收图鉴容器子项 moves its children into the pools
    /// rather than destroying them, and its GridLayoutGroup and ContentSizeFitter are toggled and
    /// rebuilt after each fill or filter.
    /// </summary>
    public Transform 图鉴容器;

    public Image 武器_图标;
    public Image 饰品_图标;
    public Image 套装_图标;
    public Image 词条_图标;
    public Image 技能_图标;
    public Image 镶嵌材料_图标;
    public Image 职业_图标;

    public GameObject 图鉴预制体;
    /// <summary>
    /// Set in Awake. 后台预热图鉴数据流程 also fills it from 层级.Instance.图鉴ui when no panel has woken yet, so
    /// the static preload request can still find a panel.
    /// </summary>
    public static 图鉴UI instance;

    /// <summary>
    /// Inspector-assigned equipment entries. 获取完整装备图鉴对象表 reads them first, so when two prefabs
    /// share a name these win over scene tables and the other sources; the 必出 index build also
    /// scans them.
    /// </summary>
    public List<图鉴base> 武器表;
    public List<图鉴base> 饰品表;
    /// <summary>
    /// Inspector set entries. They are kept unless their set type is one of the two unopened sets,
    /// and their origin fields are overwritten from the drop map on every set-page build.
    /// </summary>
    public List<套装图鉴> 套装表;
    /// <summary>
    /// Hidden holder for set entries created at runtime for set types that 套装表 lacks. All of its
    /// children are destroyed at the start of each set-list build.
    /// </summary>
    private Transform 运行时套装图鉴缓存;
    /// <summary>
    /// Hidden holder for 图鉴base components made for equipment that has no inspector entry. Its
    /// children are destroyed by 清理运行时装备图鉴缓存.
    /// </summary>
    private Transform 运行时装备图鉴缓存;
    /// <summary>
    /// Source of the affix pools, the set and equipment managers, and drop data. Most lookups treat
    /// a null here as no data and return empty results.
    /// </summary>
    public 装备掉率配置 掉率管理;
    public 技能层级表 技能管理;
    public 招募 锻造材料管理;
    public GameObject 纯文本项预制体;
    /// <summary>
    /// Set to 1, the top, after every rebuild and filter. If unassigned it is taken from the scroll
    /// rect's vertical scrollbar; if assigned it is forced onto the scroll rect.
    /// </summary>
    public Scrollbar 滑条;

    [Tooltip("图鉴筛选根节点（平时隐藏）。留空则自动找子节点「筛选」。")]
    public GameObject 筛选根;
    [Tooltip("图鉴搜索输入框。留空则在筛选根下找「输入框」。")]
    public TMPro.TMP_InputField 筛选输入框;
    [Tooltip("侧边筛选根（技能=职业，词条=副本）。留空则自动找子节点「职业筛选框」。")]
    public GameObject 职业筛选根;
    /// <summary>
    /// Last search text seen. Update compares the input against it to catch changes that raised no
    /// event, and the listeners update it too, so one edit is not filtered twice.
    /// </summary>
    private string 上次搜索原文 = string.Empty;

    private ScrollRect 图鉴滚动视图;
    /// <summary>是否由搜索框过滤（装备/套装/词条页显示）</summary>
    private bool 当前页需要搜索;
    /// <summary>
    /// Side-filter mode of the current page. A scene selection only applies in 副本 mode and a
    /// profession selection only in 职业 mode.
    /// </summary>
    private 侧边筛选模式 当前侧边模式 = 侧边筛选模式.无;
    /// <summary>
    /// Mode the side buttons were last built for. Profession buttons are rebuilt only when this
    /// differs, while scene buttons are rebuilt every time.
    /// </summary>
    private 侧边筛选模式 侧边按钮内容模式 = 侧边筛选模式.无;
    /// <summary>
    /// At most one of these two holds a value: every place that sets one clears the other, and mode
    /// 无 clears both.
    /// </summary>
    private character.职业? 当前筛选职业;
    private 战斗画面.场景? 当前筛选场景;
    /// <summary>
    /// Inactive clone of the first button found in the side list. It is parented to the side root
    /// rather than to the list, so rebuilding the list never destroys it.
    /// </summary>
    private GameObject 侧边筛选按钮模板;
    private static readonly Color 侧边按钮默认色 = Color.white;
    /// <summary>
    /// Background tint for the side button whose name matches the active selection; every other
    /// button gets the white default.
    /// </summary>
    private static readonly Color 侧边按钮选中色 = new Color(0.36f, 0.62f, 0.96f, 1f);
    /// <summary>
    /// Strips any &lt;...&gt; tag so search text holds no rich-text markup. For example,
    /// "&lt;b&gt;火焰&lt;/b&gt; 1" becomes "火焰 1".
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex 富文本正则 =
        new System.Text.RegularExpressions.Regex("<[^>]*>", System.Text.RegularExpressions.RegexOptions.Compiled);
    /// <summary>
    /// Affix origin text keyed by trimmed affix name. Only non-empty results are stored, and the
    /// whole cache is dropped when the 必出 index or the source tables are rebuilt.
    /// </summary>
    private Dictionary<string, string> 词条产地缓存;
    /// <summary>
    /// Maps every key variant from 生成词条查找键 of an affix, equipment or prefab name to the origin
    /// fragments of equipment that spawns with that affix. Null means it has not been built yet.
    /// </summary>
    private Dictionary<string, List<string>> 词条必出出处索引;
    /// <summary>仅词条必出索引用：词条显示名 / key → 在装备上生成的对象（名称藏在 prefab 里，而不是掉落表名）</summary>
    private Dictionary<string, GameObject> 词条必出预制体索引;
    /// <summary>
    /// Affix name to the scenes whose pools list it. It is filled from scene pools and extended by
    /// 登记词条名到场景 with equipment drop scenes.
    /// </summary>
    private Dictionary<string, List<战斗画面.场景>> 词条场景名索引;
    /// <summary>
    /// Names found in the global affix lists; such affixes count as available in all scenes.
    /// </summary>
    private HashSet<string> 全局词条名集合;
    /// <summary>
    /// True only while 确保词条必出出处索引 runs, so 计算词条产地文本 does not start a nested build of the same
    /// index.
    /// </summary>
    private bool 正在构建词条必出索引;
    /// <summary>
    /// Drop index built once per 必出 index build and cleared in its finally. Each 登记装备表初始词条 call
    /// reuses it instead of querying drop scenes per item.
    /// </summary>
    private 掉落信息服务.装备掉落索引 本次词条必出装备掉落索引;
    /// <summary>
    /// Inactive text rows parked under 图鉴对象池根. 取出纯文字项 pops them from the end, and 回收图鉴容器子项 and the
    /// preload refill the pool.
    /// </summary>
    private readonly List<GameObject> 纯文字项池 = new List<GameObject>(256);
    /// <summary>
    /// Inactive icon entries, pooled the same way and handed out by 取出图鉴项.
    /// </summary>
    private readonly List<GameObject> 图鉴项池 = new List<GameObject>(256);
    /// <summary>
    /// Cached full weapon list. Once set, later weapon pages and the preload reuse it without
    /// rescanning.
    /// </summary>
    private List<GameObject> 缓存武器图鉴表;
    /// <summary>
    /// Cached list for the accessories-plus-off-hands query only; a query that excludes off-hands
    /// is never cached.
    /// </summary>
    private List<GameObject> 缓存饰品图鉴表;
    /// <summary>
    /// Cached affix groups. Set to null by 运行时补全图鉴数据源 after a refill and by each 必出 index build,
    /// since both change which affixes qualify.
    /// </summary>
    private Dictionary<词条池配置.词条分类, List<词条base>> 缓存词条图鉴分组;
    private Transform 图鉴对象池根;
    private Coroutine 默认页刷新协程;
    /// <summary>
    /// Handle of the running batched fill. The fill clears it on completion, and 取消图鉴填充 stops it
    /// before another page starts.
    /// </summary>
    private Coroutine 图鉴填充协程;
    private bool 图鉴数据预热完成;
    private bool 图鉴数据预热进行中;
    /// <summary>
    /// Static, so at most one background preload is scheduled across panels. It goes back to false
    /// only when no panel could be found, which lets a later request try again.
    /// </summary>
    private static bool 已安排后台预热;
    /// <summary>
    /// Entries created per frame in the batched fills. For 200 weapons the loop yields after items
    /// 18, 36 … 198, so the list appears over 12 frames.
    /// </summary>
    private const int 每帧创建图鉴项数量 = 18;
    /// <summary>
    /// Target pool sizes for the preload, which instantiates 8 objects per frame, so each pool of
    /// 72 is filled in 9 batches.
    /// </summary>
    private const int 预热纯文字项数量 = 72;
    private const int 预热图鉴项数量 = 72;
    /// <summary>
    /// Order number handed to each affix row as it is filled. The scene filter sorts by weight and
    /// then by this number, and the unfiltered view sorts by it alone to restore fill order.
    /// </summary>
    private int 词条图鉴填充序号;

    private const bool 启用图鉴运行时审计 = false;

    private void Awake()
    {
        instance = this;
        设置筛选搜索显示(false);
        // The side-button template is cloned while the side list still holds its designed buttons,
        // before any rebuild replaces them.
        确保侧边筛选按钮模板();
        设置侧边筛选显示(侧边筛选模式.无);
    }

    private void OnEnable()
    {
        确保图鉴滚动可用();
        // Stops a delayed refresh left from an earlier enable so that only one default refresh
        // runs.
        if (默认页刷新协程 != null)
        {
            StopCoroutine(默认页刷新协程);
        }

        默认页刷新协程 = StartCoroutine(延迟刷新默认武器图鉴());
    }

    private void OnDisable()
    {
        // Cancels both the delayed default refresh and any batched fill, and clears their handles.
        取消图鉴填充();
    }

    private void 取消延迟默认刷新()
    {
        if (默认页刷新协程 == null)
        {
            return;
        }

        StopCoroutine(默认页刷新协程);
        默认页刷新协程 = null;
    }

    /// <summary>
    /// Called first by every page handler, so a fill started for the previous page stops adding
    /// entries to a container that is about to be recycled.
    /// </summary>
    private void 取消图鉴填充()
    {
        取消延迟默认刷新();

        if (图鉴填充协程 == null)
        {
            return;
        }

        StopCoroutine(图鉴填充协程);
        图鉴填充协程 = null;
    }

    /// <summary>
    /// Turning the grid off during a batched fill avoids a grid relayout for every added child. The
    /// fills turn it back on and rebuild once at the end.
    /// </summary>
    private void 设置容器布局启用(bool 启用)
    {
        if (图鉴容器 == null)
        {
            return;
        }

        GridLayoutGroup 表格布局 = 图鉴容器.GetComponent<GridLayoutGroup>();
        if (表格布局 != null)
        {
            表格布局.enabled = 启用;
        }
    }

    /// <summary>
    /// 读档/打开游戏后后台预热图鉴数据与纯文本/图鉴项对象池。
    /// </summary>
    public System.Collections.IEnumerator 预热图鉴数据_分帧()
    {
        // Preloads data caches and pools one step per frame. It returns at once when a preload has
        // finished or is still running, so repeated requests do not duplicate the work.
        if (图鉴数据预热完成 || 图鉴数据预热进行中)
        {
            yield break;
        }

        // The finally below clears this flag when the sequence ends normally or an exception
        // leaves it, so a failed run can be retried.
        图鉴数据预热进行中 = true;
        try
        {
            // Two empty frames pass before any work, and each later step also yields one frame so
            // the building is spread out.
            yield return null;
            yield return null;

            // Refills the drop tables first. When that first refill happens the affix caches are
            // dropped, so the indexes below are built from the complete tables.
            运行时补全图鉴数据源();
            yield return null;

            // Each step runs only if its cache is still null, so data already built by an opened
            // page is reused.
            if (词条场景名索引 == null || 全局词条名集合 == null)
            {
                确保词条掉落索引();
            }

            yield return null;

            if (词条必出出处索引 == null)
            {
                确保词条必出出处索引();
            }

            yield return null;

            if (缓存词条图鉴分组 == null && 掉率管理 != null && 掉率管理.词条池 != null)
            {
                // Building the groups also builds both affix indexes if they are missing.
                获取完整词条图鉴分组(掉率管理.词条池);
            }

            yield return null;

            if (缓存武器图鉴表 == null)
            {
                获取完整装备图鉴对象表(true);
            }

            yield return null;

            if (缓存饰品图鉴表 == null)
            {
                // Uses the same arguments as the accessory page, so that page later hits this
                // cache.
                获取完整装备图鉴对象表(false, true);
            }

            yield return null;

            // Pool instances are made last, after all data caches, and only then is the preload
            // marked finished.
            yield return 预热图鉴对象池_分帧();
            确保侧边筛选按钮模板();
            图鉴数据预热完成 = true;
        }
        finally
        {
            图鉴数据预热进行中 = false;
        }
    }

    /// <summary>
    /// Fills both pools up to 72 inactive instances under the inactive pool root, yielding after
    /// every 8. Each loop stops early if its prefab is unassigned, and a pool already at 72 gets
    /// nothing.
    /// </summary>
    private System.Collections.IEnumerator 预热图鉴对象池_分帧()
    {
        确保图鉴对象池根();

        int 本帧 = 0;
        while (纯文字项池.Count < 预热纯文字项数量 && 纯文本项预制体 != null)
        {
            GameObject go = Object.Instantiate(纯文本项预制体, 图鉴对象池根);
            go.SetActive(false);
            纯文字项池.Add(go);
            if (++本帧 >= 8)
            {
                本帧 = 0;
                yield return null;
            }
        }

        本帧 = 0;
        while (图鉴项池.Count < 预热图鉴项数量 && 图鉴预制体 != null)
        {
            GameObject go = Object.Instantiate(图鉴预制体, 图鉴对象池根);
            go.SetActive(false);
            图鉴项池.Add(go);
            if (++本帧 >= 8)
            {
                本帧 = 0;
                yield return null;
            }
        }
    }

    /// <summary>
    /// 延迟片刻后在后台预热图鉴数据。
    /// 只预热副本词条/职业技能图鉴所依赖的数据，不会替换当前页面。
    /// </summary>
    public static void 请求后台预热图鉴数据()
    {
        // Does nothing if a preload was already scheduled or 层级.Instance is null. The flag is set
        // before the start, so a second call in the same frame is ignored.
        if (已安排后台预热 || 层级.Instance == null)
        {
            return;
        }

        已安排后台预热 = true;
        // As a static method it has no panel of its own, so the coroutine is hosted by
        // 层级.Instance.
        层级.Instance.StartCoroutine(后台预热图鉴数据流程());
    }

    private static System.Collections.IEnumerator 后台预热图鉴数据流程()
    {
        // Waits 0.35 seconds of unscaled time before looking for a panel, so the delay holds even
        // when the time scale is zero.
        yield return new WaitForSecondsRealtime(0.35f);

        图鉴UI 图鉴 = instance;
        // When no panel has run Awake yet, the panel is taken from 层级.Instance.图鉴ui and stored in
        // instance.
        if (图鉴 == null && 层级.Instance != null && 层级.Instance.图鉴ui != null)
        {
            图鉴 = 层级.Instance.图鉴ui.GetComponent<图鉴UI>();
            if (图鉴 != null)
            {
                instance = 图鉴;
            }
        }

        if (图鉴 == null)
        {
            // Resetting the flag lets a later request schedule the preload again once a panel
            // exists.
            已安排后台预热 = false;
            yield break;
        }

        yield return 图鉴.预热图鉴数据_分帧();
    }

    // 自动打开默认页后 InitUI 会在同一帧紧接着切页；
    // 若仍立刻刷新武器图鉴，会把旧页 content 清空/重建后又被 InitUI 整块盖掉，
    // 表现为拉条与列表错位、Scrollbar 沿用职业筛选布局。延一帧让 InitUI 先收尾。
    private IEnumerator 延迟刷新默认武器图鉴()
    {
        yield return null;
        // The handle is cleared before the checks, so a later cancel never tries to stop a
        // finished coroutine.
        默认页刷新协程 = null;
        // Skips the refresh if the panel was disabled during the one-frame wait.
        if (!isActiveAndEnabled)
        {
            yield break;
        }

        click_刷新武器图鉴();
    }

    private void Update()
    {
        // Polls only on pages with search enabled and while the input is active, catching text
        // changes that arrive without raising the input's events.
        if (!当前页需要搜索 || 筛选输入框 == null || !筛选输入框.isActiveAndEnabled)
        {
            return;
        }

        string 当前文本 = 筛选输入框.text ?? string.Empty;
        if (当前文本 == 上次搜索原文)
        {
            return;
        }
        上次搜索原文 = 当前文本;
        应用图鉴搜索(当前文本);
    }


    public void 全部图标重置()
    {
        武器_图标.material = 无光;
        饰品_图标.material = 无光;
        套装_图标.material = 无光;
        词条_图标.material = 无光;
        技能_图标.material = 无光;
        镶嵌材料_图标.material = 无光;
        职业_图标.material = 无光;
    }

    /// <summary>
    /// True selects 380×70 text-row cells for set and affix rows; false selects 150×150 icon cells
    /// for the other pages.
    /// </summary>
    public void 切换(bool 纯文本)
    {
        GridLayoutGroup g = 图鉴容器.GetComponent<GridLayoutGroup>();
        if (纯文本)
            g.cellSize = new Vector2(380, 70);
        else
            g.cellSize = new Vector2(150, 150);
    }

    /// <summary>
    /// Recycles every entry, scrolls back to the top and resets all menu icons. Each page handler
    /// calls it before filling.
    /// </summary>
    public void 清理图鉴表()
    {
        if (声音.Instance != null)
        {
            声音.Instance.播放UI按钮();
        }
        回收图鉴容器子项();
        确保图鉴滚动可用();
        if (滑条 != null)
            滑条.value = 1;
        if (图鉴滚动视图 != null)
            图鉴滚动视图.verticalNormalizedPosition = 1f;
        全部图标重置();
    }

    /// <summary>
    /// Finds or creates a child of this panel named 图鉴对象池. A newly created root is inactive, so
    /// anything parked under it stays hidden even before SetActive(false).
    /// </summary>
    private void 确保图鉴对象池根()
    {
        if (图鉴对象池根 != null)
        {
            return;
        }

        Transform existing = transform.Find("图鉴对象池");
        if (existing != null)
        {
            图鉴对象池根 = existing;
            return;
        }

        GameObject poolObject = new GameObject("图鉴对象池");
        poolObject.transform.SetParent(transform, false);
        poolObject.SetActive(false);
        图鉴对象池根 = poolObject.transform;
    }

    /// <summary>
    /// Walks the children backward because each SetParent removes one child from the container and
    /// would shift later indices in a forward loop.
    /// </summary>
    private void 回收图鉴容器子项()
    {
        if (图鉴容器 == null || 图鉴容器.childCount == 0)
        {
            return;
        }

        确保图鉴对象池根();

        for (int i = 图鉴容器.childCount - 1; i >= 0; i--)
        {
            Transform child = 图鉴容器.GetChild(i);
            if (child == null)
            {
                continue;
            }

            GameObject go = child.gameObject;
            child.SetParent(图鉴对象池根, false);
            go.SetActive(false);

            // Only objects carrying 纯文字项 or 图鉴项 are pooled. Anything else is destroyed, with
            // DestroyImmediate outside play mode, where Destroy cannot be used.
            if (go.GetComponent<纯文字项>() != null)
            {
                纯文字项池.Add(go);
            }
            else if (go.GetComponent<图鉴项>() != null)
            {
                图鉴项池.Add(go);
            }
            else if (Application.isPlaying)
            {
                Destroy(go);
            }
            else
            {
                DestroyImmediate(go);
            }
        }
    }

    /// <summary>
    /// Pops from the end of the pool, skipping entries that were destroyed while parked. A new row
    /// is instantiated from 纯文本项预制体 only when the pool runs dry.
    /// </summary>
    private 纯文字项 取出纯文字项()
    {
        while (纯文字项池.Count > 0)
        {
            GameObject go = 纯文字项池[纯文字项池.Count - 1];
            纯文字项池.RemoveAt(纯文字项池.Count - 1);
            if (go == null)
            {
                continue;
            }

            go.transform.SetParent(图鉴容器, false);
            设置图鉴项可见(go.transform, true);

            纯文字项 项 = go.GetComponent<纯文字项>();
            if (项 != null)
            {
                // Clears data from the previous use so a reused row carries no old target, search
                // text, origin or order into the new page. The material is reset because the scene
                // filter may have left it grey.
                项.对应物 = null;
                项.图鉴搜索文本 = null;
                项.图鉴产地文本 = null;
                项.图鉴完整产地文本 = null;
                项.图鉴列表序号 = 0;
                Image img = go.GetComponent<Image>();
                if (img != null)
                {
                    img.material = null;
                }
                return 项;
            }
        }

        GameObject go2 = Instantiate(纯文本项预制体, 图鉴容器);
        return go2.GetComponent<纯文字项>();
    }

    /// <summary>
    /// Same pooling as 取出纯文字项, for icon entries.
    /// </summary>
    private 图鉴项 取出图鉴项()
    {
        while (图鉴项池.Count > 0)
        {
            GameObject go = 图鉴项池[图鉴项池.Count - 1];
            图鉴项池.RemoveAt(图鉴项池.Count - 1);
            if (go == null)
            {
                continue;
            }

            go.transform.SetParent(图鉴容器, false);
            设置图鉴项可见(go.transform, true);

            图鉴项 项 = go.GetComponent<图鉴项>();
            if (项 != null)
            {
                // Resets fields other pages set: the skill page sets category and professions, and
                // the profession page sets 是职业项 and may hide the icon, so the icon is reactivated
                // and its sprite cleared here.
                项.对应图鉴 = null;
                项.对应物 = null;
                项.是职业项 = false;
                项.技能类别 = null;
                项.适配职业 = null;
                项.图鉴搜索文本 = null;
                if (项.问号 != null)
                {
                    项.问号.SetActive(false);
                }

                if (项.icon != null)
                {
                    项.icon.gameObject.SetActive(true);
                    项.icon.sprite = null;
                }

                return 项;
            }
        }

        GameObject newObj = Instantiate(图鉴预制体, 图鉴容器);
        return newObj.GetComponent<图鉴项>();
    }

    /// <summary>
    /// Creates one equipment entry per list item, 18 per frame, with the grid off. At the end
    /// 刷新容器布局 rebuilds once and reapplies any active search, then the fill handle is cleared.
    /// </summary>
    private IEnumerator 分帧创建装备图鉴(List<GameObject> 列表)
    {
        设置容器布局启用(false);
        int 本帧 = 0;

        if (列表 != null)
        {
            for (int i = 0; i < 列表.Count; i++)
            {
                创建装备图鉴项(列表[i]);
                if (++本帧 >= 每帧创建图鉴项数量)
                {
                    本帧 = 0;
                    yield return null;
                }
            }
        }

        设置容器布局启用(true);
        刷新容器布局();
        图鉴填充协程 = null;
    }

    /// <summary>
    /// Same batching for affix rows. An item without a 词条 is skipped but still counts toward the
    /// per-frame budget.
    /// </summary>
    private IEnumerator 分帧创建词条图鉴(List<待创建词条图鉴项> 列表)
    {
        设置容器布局启用(false);
        int 本帧 = 0;

        if (列表 != null)
        {
            for (int i = 0; i < 列表.Count; i++)
            {
                待创建词条图鉴项 项 = 列表[i];
                if (项.词条 != null)
                {
                    刷新武器词条项(项.词条, 项.左边文案, 项.边框颜色);
                }

                if (++本帧 >= 每帧创建图鉴项数量)
                {
                    本帧 = 0;
                    yield return null;
                }
            }
        }

        设置容器布局启用(true);
        刷新容器布局();
        图鉴填充协程 = null;
    }
    /// <summary>
    /// Public entry point that takes an inspector entry; that entry becomes the 对应图鉴 of the created
    /// item.
    /// </summary>
    public void 创建装备图鉴项(图鉴base item)
    {
        if (item == null)
        {
            return;
        }

        创建装备图鉴项(item.对应物, item);
    }

    /// <summary>
    /// Creates one icon entry for an equipment prefab, ignoring objects without EquipBase. When no
    /// source entry is given, a hidden runtime 图鉴base is made under 运行时装备图鉴缓存.
    /// </summary>
    private void 创建装备图鉴项(GameObject 装备对象, 图鉴base 来源图鉴 = null)
    {
        if (装备对象 == null)
        {
            return;
        }

        EquipBase 装备 = 装备对象.GetComponent<EquipBase>();
        if (装备 == null)
        {
            return;
        }

        图鉴base 运行时装备 = 来源图鉴 ?? 创建运行时装备图鉴项(装备对象);
        if (运行时装备 == null)
        {
            return;
        }

        图鉴项 图鉴项 = 取出图鉴项();
        if (图鉴项 != null && 图鉴项.gameObject.GetComponent<新功能.通用.ForwardScrollToParent>() == null)
        {
            图鉴项.gameObject.AddComponent<新功能.通用.ForwardScrollToParent>();
        }
        图鉴项.对应图鉴 = 运行时装备;
        图鉴项.对应物 = 装备对象;
        // Search text is built once per entry here, so later searches only compare lowercased
        // strings.
        图鉴项.图鉴搜索文本 = 构建装备搜索文本(装备);
        图鉴项.icon.sprite = 装备.图标;

        if (图鉴项.问号)
        {
            图鉴项.问号.SetActive(false);
        }
    }

    /// <summary>
    /// Icon lookup order is the object's SkillBase, then its 被动技能, then the same two components on
    /// its first child; the first non-null icon wins.
    /// </summary>
    public void 创建技能图鉴项(GameObject 技能对象, character.职业 职业, string 类别)
    {
        Sprite 技能图标 = null;
        var 技能组件 = 技能对象.GetComponent<SkillBase>();
        if (技能组件 != null)
        {
            技能图标 = 技能组件.icon;
        }
        if (技能图标 == null)
        {
            var 被动 = 技能对象.GetComponent<被动技能>();
            if (被动 != null)
            {
                技能图标 = 被动.icon;
            }
        }
        if (技能图标 == null && 技能对象.transform.childCount > 0)
        {
            Transform 第一个子项 = 技能对象.transform.GetChild(0);
            var 子技能 = 第一个子项.GetComponent<SkillBase>();
            if (子技能 != null)
            {
                技能图标 = 子技能.icon;
            }
            if (技能图标 == null)
            {
                var 子被动 = 第一个子项.GetComponent<被动技能>();
                if (子被动 != null)
                {
                    技能图标 = 子被动.icon;
                }
            }
        }

        图鉴项 图鉴项 = 取出图鉴项();
        if (图鉴项 != null && 图鉴项.gameObject.GetComponent<新功能.通用.ForwardScrollToParent>() == null)
        {
            图鉴项.gameObject.AddComponent<新功能.通用.ForwardScrollToParent>();
        }
        图鉴项.对应物 = 技能对象;
        图鉴项.对应职业 = 职业;
        图鉴项.技能类别 = 类别;

        if (技能图标 != null)
        {
            图鉴项.icon.sprite = 技能图标;
            if (图鉴项.问号)
            {
                图鉴项.问号.SetActive(false);
            }
        }
        else
        {
            // With no icon the question mark is shown and the icon image hidden; 取出图鉴项 re-enables
            // the icon on the next reuse.
            if (图鉴项.问号)
            {
                图鉴项.问号.SetActive(true);
            }
            图鉴项.icon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets 品质 to 7 on the passed object's 镶嵌材料 and Goodsbase and recomputes its attributes before
    /// the display info is read, so the entry reflects that quality.
    /// </summary>
    public void 创建锻造材料图鉴项(GameObject 材料对象)
    {
        镶嵌材料 材料 = 材料对象.GetComponent<镶嵌材料>();
        if (材料 != null)
        {
            Goodsbase 物品 = 材料对象.GetComponent<Goodsbase>();
            if (物品 != null) 物品.品质 = 7;
            材料.品质 = 7;
            材料.根据品质匹配属性();
        }

        MaterialDisplayInfo 显示信息 = 锻造提示工具.获取材料显示信息(材料对象);
        Sprite 材料图标 = 显示信息.图标;
        // Materials whose display info has no icon get no entry at all.
        if (材料图标 == null)
        {
            return;
        }

        图鉴项 图鉴项 = 取出图鉴项();
        if (图鉴项 != null && 图鉴项.gameObject.GetComponent<新功能.通用.ForwardScrollToParent>() == null)
        {
            图鉴项.gameObject.AddComponent<新功能.通用.ForwardScrollToParent>();
        }
        图鉴项.对应物 = 材料对象;

        图鉴项.icon.sprite = 材料图标;

        if (图鉴项.问号)
        {
            图鉴项.问号.SetActive(false);
        }
    }



    // 武器
    public void click_刷新武器图鉴()
    {
        // Page sequence: stop the pending fill, recycle entries, enable search, hide the side
        // list, use icon cells, mark this menu icon, then fill in batches.
        取消图鉴填充();
        清理图鉴表();
        设置筛选搜索显示(true);
        设置侧边筛选显示(侧边筛选模式.无);
        切换(false);

        武器_图标.material = 菜单_发光;


        // Returns the cached weapon list after the first build. The list holds prefabs; each
        // entry's 图鉴base is made when the entry is created.
        List<GameObject> 列表 = 获取完整装备图鉴对象表(true);

        审计装备图鉴本地化缺失(列表, "武器图鉴_Loc缺失");
        审计装备图鉴掉落真实性(列表, "武器图鉴_掉落缺失/模糊");
        图鉴填充协程 = StartCoroutine(分帧创建装备图鉴(列表));
    }

    // 饰品

    public void click_刷新饰品图鉴()
    {
        取消图鉴填充();
        清理图鉴表();
        设置筛选搜索显示(true);
        设置侧边筛选显示(侧边筛选模式.无);
        切换(false);


        饰品_图标.material = 菜单_发光;


        // false, true selects accessories plus off-hands, the only non-weapon combination that is
        // cached.
        List<GameObject> 列表 = 获取完整装备图鉴对象表(false, true);

        审计装备图鉴本地化缺失(列表, "饰品图鉴_Loc缺失");
        审计装备图鉴掉落真实性(列表, "饰品图鉴_掉落缺失/模糊");
        图鉴填充协程 = StartCoroutine(分帧创建装备图鉴(列表));
    }

    // 套装

    public void 创建套装图鉴项(套装图鉴 item)
    {
        // Builds a text row showing only the centered, translated set name. 对应物 points at the set
        // entry's GameObject, which may be a hidden runtime entry.
        纯文字项 g = 取出纯文字项();
        确保滚轮转发(g != null ? g.gameObject : null);
        g.对应物 = item.gameObject;

        if (g.居左文本 != null)
        {
            g.居左文本.gameObject.SetActive(false);
        }

        if (g.居右文本 != null)
        {
            g.居右文本.gameObject.SetActive(false);
        }

        if (g.居中文本 != null)
        {
            g.居中文本.gameObject.SetActive(true);
            g.居中文本.text = I2.Loc.LocalizationManager.GetTranslation(item.套装名, true, 0, true, false, null, null, true);
        }

        g.图鉴搜索文本 = 构建套装搜索文本(item);
    }

    public void click_刷新套装图鉴()
    {
        取消图鉴填充();
        清理图鉴表();
        设置筛选搜索显示(true);
        设置侧边筛选显示(侧边筛选模式.无);
        切换(true);
        // Refills drop tables before the set list so the source map reads complete data.
        运行时补全图鉴数据源();

        List<套装图鉴> 列表 = 获取完整套装图鉴表();
        // Set rows are created synchronously, not in batches.
        for (int i = 0; i < 列表.Count; i++)
        {
            套装图鉴 套装 = 列表[i];
            if (套装 == null)
            {
                continue;
            }

            创建套装图鉴项(套装);
        }

        套装_图标.material = 菜单_发光;
        审计套装图鉴本地化缺失(列表);
        审计套装图鉴掉落真实性(列表);
        刷新容器布局();
    }

    /// <summary>
    /// Merges inspector set entries with runtime entries for every other candidate set type,
    /// skipping the two unopened sets and set types already present, then sorts the result. Each
    /// call first destroys the runtime entries made by the previous call.
    /// </summary>
    private List<套装图鉴> 获取完整套装图鉴表()
    {
        清理运行时套装图鉴缓存();

        List<套装图鉴> 列表 = new List<套装图鉴>();
        HashSet<EquipBase.装备套装> 已收录 = new HashSet<EquipBase.装备套装>();
        Dictionary<EquipBase.装备套装, List<战斗画面.场景>> 来源映射 = 构建套装来源映射();

        if (套装表 != null)
        {
            for (int i = 0; i < 套装表.Count; i++)
            {
                套装图鉴 现有项 = 套装表[i];
                if (现有项 == null)
                {
                    continue;
                }

                EquipBase.装备套装 套装类型;
                // Inspector entries of unopened sets are dropped. Entries whose set type cannot be
                // parsed are still listed but cannot block a runtime entry for the same set.
                if (尝试解析套装类型(现有项, out 套装类型) && 是未开放套装(套装类型))
                {
                    continue;
                }

                应用套装产地覆盖(现有项, 来源映射);
                列表.Add(现有项);
                EquipBase.装备套装 已收录类型;
                if (尝试解析套装类型(现有项, out 已收录类型))
                {
                    已收录.Add(已收录类型);
                }
            }
        }

        List<EquipBase.装备套装> 候选套装 = 收集候选套装类型(来源映射);
        for (int i = 0; i < 候选套装.Count; i++)
        {
            EquipBase.装备套装 套装类型 = 候选套装[i];
            if (套装类型 == EquipBase.装备套装.无套装 || 是未开放套装(套装类型) || 已收录.Contains(套装类型))
            {
                continue;
            }

            套装图鉴 新套装 = 创建运行时套装图鉴项(套装类型, 来源映射);
            if (新套装 == null)
            {
                continue;
            }

            应用套装产地覆盖(新套装, 来源映射);
            列表.Add(新套装);
            已收录.Add(套装类型);
        }

        // Parseable sets come first, in enum order, followed by unparseable ones by name.
        列表.Sort(比较套装图鉴顺序);
        return 列表;
    }

    private void 应用套装产地覆盖(套装图鉴 item, Dictionary<EquipBase.装备套装, List<战斗画面.场景>> 套装来源映射)
    {
        if (item == null)
        {
            return;
        }

        // 套装图鉴走自定义出产地字符串，必须主动清空，避免无有效来源时吃到旧显示文本。
        // 特别是孢子/FE 等已迁移套装：预制体或旧脚本里残留的自定义来源不能再优先于
        // 掉落配置指向原场景词条池，否则图鉴会“能找到词条，但没有出处”。
        item.自定义出产地key = string.Empty;

        EquipBase.装备套装 套装类型;
        if (!尝试解析套装类型(item, out 套装类型) || 套装类型 == EquipBase.装备套装.无套装)
        {
            return;
        }

        List<战斗画面.场景> 场景列表;
        if (套装来源映射 == null || !套装来源映射.TryGetValue(套装类型, out 场景列表) || 场景列表 == null || 场景列表.Count == 0)
        {
            return;
        }

        // The scene list is copied so the item does not share the map's list, and 出产地 takes the
        // first source scene.
        item.出产地列表 = new List<战斗画面.场景>(场景列表);
        item.出产地 = 场景列表[0];
    }

    /// <summary>
    /// Both parseable: compared by enum integer. One parseable: that one sorts first (−1 or 1).
    /// Neither: ordinal compare of 套装名, with a null item treated as an empty name.
    /// </summary>
    private int 比较套装图鉴顺序(套装图鉴 a, 套装图鉴 b)
    {
        EquipBase.装备套装 套装A;
        EquipBase.装备套装 套装B;
        bool 可排序A = 尝试解析套装类型(a, out 套装A);
        bool 可排序B = 尝试解析套装类型(b, out 套装B);

        if (可排序A && 可排序B)
        {
            return ((int)套装A).CompareTo((int)套装B);
        }

        if (可排序A != 可排序B)
        {
            return 可排序A ? -1 : 1;
        }

        string 名称A = a != null ? a.套装名 : string.Empty;
        string 名称B = b != null ? b.套装名 : string.Empty;
        return string.Compare(名称A, 名称B, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds set type → source scenes in two passes. First come per-map set drops from
    /// 套装管理.获取副本套装掉落; then every public List&lt;GameObject&gt; field on 套装管理 is resolved through
    /// equipment drop scenes.
    /// </summary>
    private Dictionary<EquipBase.装备套装, List<战斗画面.场景>> 构建套装来源映射()
    {
        Dictionary<EquipBase.装备套装, List<战斗画面.场景>> 映射 = new Dictionary<EquipBase.装备套装, List<战斗画面.场景>>();
        套装管理 套装管理 = 掉率管理 != null ? 掉率管理.套装管理 : null;
        if (套装管理 == null)
        {
            return 映射;
        }

        int 场景数 = System.Enum.GetValues(typeof(战斗画面.场景)).Length;
        // Map IDs run from 1 up to the count of scene enum values, inclusive. An ID with no drops
        // or no matching scene is skipped.
        for (int 地图ID = 1; 地图ID <= 场景数; 地图ID++)
        {
            List<GameObject> 套装列表 = 套装管理.获取副本套装掉落(地图ID);
            战斗画面.场景 场景;
            if (套装列表 == null || 套装列表.Count <= 0 || !尝试从套装地图ID获取场景(地图ID, out 场景))
            {
                continue;
            }

            for (int i = 0; i < 套装列表.Count; i++)
            {
                EquipBase 装备 = 套装列表[i] != null ? 套装列表[i].GetComponent<EquipBase>() : null;
                if (装备 == null || 装备.套装 == 0)
                {
                    continue;
                }

                添加套装来源(映射, 装备.套装, 场景);
            }
        }

        // 兼容直接挂在套装管理里的非字典掉落池（如规则神殿）
        System.Reflection.FieldInfo[] 字段 = 套装管理.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        // Reflection picks up every public instance field of exact type List<GameObject>, so a new
        // pool field on 套装管理 is included without changes here.
        for (int f = 0; f < 字段.Length; f++)
        {
            if (字段[f].FieldType != typeof(List<GameObject>))
            {
                continue;
            }

            List<GameObject> 池 = 字段[f].GetValue(套装管理) as List<GameObject>;
            if (池 == null || 池.Count <= 0)
            {
                continue;
            }

            for (int i = 0; i < 池.Count; i++)
            {
                EquipBase 装备 = 池[i] != null ? 池[i].GetComponent<EquipBase>() : null;
                if (装备 == null || 装备.套装 == 0)
                {
                    continue;
                }

                // Scenes for these pool pieces come from 掉落信息服务.获取装备掉落场景, since the pool carries
                // no map ID.
                List<战斗画面.场景> 场景列表 = 掉落信息服务.获取装备掉落场景(装备, 掉率管理);
                if (场景列表 == null || 场景列表.Count <= 0)
                {
                    continue;
                }

                for (int s = 0; s < 场景列表.Count; s++)
                {
                    添加套装来源(映射, 装备.套装, 场景列表[s]);
                }
            }
        }

        return 映射;
    }

    /// <summary>
    /// Returns the first scene in enum order, skipping 诸神黄昏 scenes, whose 获取套装地图ID equals the ID.
    /// On no match it returns false with 精灵之森 in the out value, which the caller skips.
    /// </summary>
    private bool 尝试从套装地图ID获取场景(int 地图ID, out 战斗画面.场景 场景)
    {
        System.Array 场景值 = System.Enum.GetValues(typeof(战斗画面.场景));
        for (int i = 0; i < 场景值.Length; i++)
        {
            战斗画面.场景 当前 = (战斗画面.场景)场景值.GetValue(i);
            if (外域管理.是诸神黄昏场景(当前))
            {
                continue;
            }
            if (掉落信息服务.获取套装地图ID(当前) == 地图ID)
            {
                场景 = 当前;
                return true;
            }
        }

        场景 = 战斗画面.场景.精灵之森;
        return false;
    }

    /// <summary>
    /// Adds a scene to a set's list, creating the list on first use. Duplicates, 无套装 and 诸神黄昏
    /// scenes are ignored.
    /// </summary>
    private static void 添加套装来源(Dictionary<EquipBase.装备套装, List<战斗画面.场景>> 映射, EquipBase.装备套装 套装类型, 战斗画面.场景 场景)
    {
        if (套装类型 == EquipBase.装备套装.无套装)
        {
            return;
        }

        // 外域专属场景（诸神黄昏）不计入套装来源
        if (外域管理.是诸神黄昏场景(场景))
        {
            return;
        }

        List<战斗画面.场景> 场景列表;
        if (!映射.TryGetValue(套装类型, out 场景列表))
        {
            场景列表 = new List<战斗画面.场景>();
            映射.Add(套装类型, 场景列表);
        }

        if (!场景列表.Contains(场景))
        {
            场景列表.Add(场景);
        }
    }

    /// <summary>
    /// Union of the source map's keys and every set found in the reflected List&lt;GameObject&gt;
    /// pools of 套装管理; a set seen in a pool without any known scene still becomes a candidate.
    /// </summary>
    private List<EquipBase.装备套装> 收集候选套装类型(Dictionary<EquipBase.装备套装, List<战斗画面.场景>> 套装来源映射)
    {
        HashSet<EquipBase.装备套装> 集合 = new HashSet<EquipBase.装备套装>();

        if (套装来源映射 != null)
        {
            foreach (KeyValuePair<EquipBase.装备套装, List<战斗画面.场景>> 项 in 套装来源映射)
            {
                if (项.Key != EquipBase.装备套装.无套装)
                {
                    集合.Add(项.Key);
                }
            }
        }

        套装管理 套装管理 = 掉率管理 != null ? 掉率管理.套装管理 : null;
        if (套装管理 != null)
        {
            System.Reflection.FieldInfo[] 字段 = 套装管理.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            for (int f = 0; f < 字段.Length; f++)
            {
                if (字段[f].FieldType != typeof(List<GameObject>))
                {
                    continue;
                }

                List<GameObject> 池 = 字段[f].GetValue(套装管理) as List<GameObject>;
                if (池 == null || 池.Count <= 0)
                {
                    continue;
                }

                for (int i = 0; i < 池.Count; i++)
                {
                    EquipBase 装备 = 池[i] != null ? 池[i].GetComponent<EquipBase>() : null;
                    if (装备 == null || 装备.套装 == 0)
                    {
                        continue;
                    }

                    集合.Add(装备.套装);
                }
            }
        }

        // When neither source yields anything, every set enum value except 无套装 becomes a
        // candidate, so the page still lists sets without drop data.
        if (集合.Count == 0)
        {
            System.Array 枚举值 = System.Enum.GetValues(typeof(EquipBase.装备套装));
            for (int i = 0; i < 枚举值.Length; i++)
            {
                EquipBase.装备套装 枚举类型 = (EquipBase.装备套装)枚举值.GetValue(i);
                if (枚举类型 != EquipBase.装备套装.无套装)
                {
                    集合.Add(枚举类型);
                }
            }
        }

        List<EquipBase.装备套装> 排序列表 = new List<EquipBase.装备套装>(集合);
        // Sorted by enum integer so runtime entries are created in a stable order.
        排序列表.Sort((a, b) => ((int)a).CompareTo((int)b));
        return 排序列表;
    }

    /// <summary>
    /// Creates a hidden GameObject holding a new 套装图鉴 with the name key from 获取套装名称Key. 出产地 starts
    /// as the enum value −1 with an empty list and takes the map's scenes when the set has any.
    /// </summary>
    private 套装图鉴 创建运行时套装图鉴项(EquipBase.装备套装 套装类型, Dictionary<EquipBase.装备套装, List<战斗画面.场景>> 套装来源映射)
    {
        Transform 缓存父节点 = 获取或创建运行时套装图鉴缓存();
        if (缓存父节点 == null)
        {
            return null;
        }

        GameObject 套装对象 = new GameObject("图鉴_" + 套装类型.ToString());
        套装对象.hideFlags = HideFlags.HideInHierarchy;
        套装对象.transform.SetParent(缓存父节点, false);

        套装图鉴 套装项 = 套装对象.AddComponent<套装图鉴>();
        套装项.套装名 = 获取套装名称Key(套装类型);
        套装项.出产地 = (战斗画面.场景)(-1);
        套装项.出产地列表 = new List<战斗画面.场景>();

        List<战斗画面.场景> 场景列表;
        if (套装来源映射 != null && 套装来源映射.TryGetValue(套装类型, out 场景列表) && 场景列表 != null && 场景列表.Count > 0)
        {
            套装项.出产地 = 场景列表[0];
            套装项.出产地列表 = new List<战斗画面.场景>(场景列表);
        }

        return 套装项;
    }

    /// <summary>
    /// Lookup order is the cached field, then a child named 运行时套装图鉴缓存 found by transform.Find, then
    /// a new hidden child.
    /// </summary>
    private Transform 获取或创建运行时套装图鉴缓存()
    {
        if (运行时套装图鉴缓存 != null)
        {
            return 运行时套装图鉴缓存;
        }

        Transform 已存在 = transform.Find("运行时套装图鉴缓存");
        if (已存在 != null)
        {
            运行时套装图鉴缓存 = 已存在;
            return 运行时套装图鉴缓存;
        }

        GameObject 缓存对象 = new GameObject("运行时套装图鉴缓存");
        缓存对象.hideFlags = HideFlags.HideInHierarchy;
        缓存对象.transform.SetParent(transform, false);
        运行时套装图鉴缓存 = 缓存对象.transform;
        return 运行时套装图鉴缓存;
    }

    private void 清理运行时套装图鉴缓存()
    {
        Transform 缓存父节点 = 获取或创建运行时套装图鉴缓存();
        if (缓存父节点 == null)
        {
            return;
        }

        // Children are destroyed from the last one back; Destroy removes them only at the end of
        // the frame.
        for (int i = 缓存父节点.childCount - 1; i >= 0; i--)
        {
            Destroy(缓存父节点.GetChild(i).gameObject);
        }
    }

    private Transform 获取或创建运行时装备图鉴缓存()
    {
        if (运行时装备图鉴缓存 != null)
        {
            return 运行时装备图鉴缓存;
        }

        Transform 已存在 = transform.Find("运行时装备图鉴缓存");
        if (已存在 != null)
        {
            运行时装备图鉴缓存 = 已存在;
            return 运行时装备图鉴缓存;
        }

        GameObject 缓存对象 = new GameObject("运行时装备图鉴缓存");
        缓存对象.hideFlags = HideFlags.HideInHierarchy;
        缓存对象.transform.SetParent(transform, false);
        运行时装备图鉴缓存 = 缓存对象.transform;
        return 运行时装备图鉴缓存;
    }

    private void 清理运行时装备图鉴缓存()
    {
        Transform 缓存父节点 = 获取或创建运行时装备图鉴缓存();
        if (缓存父节点 == null)
        {
            return;
        }

        for (int i = 缓存父节点.childCount - 1; i >= 0; i--)
        {
            Destroy(缓存父节点.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Uses the set type on 对应套装 when it is set and not 无套装; otherwise it parses the name key,
    /// reporting false when neither yields a set.
    /// </summary>
    private bool 尝试解析套装类型(套装图鉴 item, out EquipBase.装备套装 套装类型)
    {
        套装类型 = EquipBase.装备套装.无套装;
        if (item == null)
        {
            return false;
        }


        if (item.对应套装 != null && item.对应套装.套装类型 != EquipBase.装备套装.无套装)
        {
            套装类型 = item.对应套装.套装类型;
            return true;
        }

        return 尝试从套装名key解析(item.套装名, out 套装类型);
    }

    /// <summary>
    /// Reverses 获取套装名称Key: drops a leading 套装_, then a trailing 套装 or else a trailing 套, maps old
    /// names through 归一化历史套装名 and parses the enum. For example, 套装_囚徒套装 → 囚徒 → 猎魔人, while 套装_毒师
    /// stays 毒师. A result of 无套装 counts as failure.
    /// </summary>
    private bool 尝试从套装名key解析(string 套装名key, out EquipBase.装备套装 套装类型)
    {
        套装类型 = EquipBase.装备套装.无套装;
        if (string.IsNullOrEmpty(套装名key))
        {
            return false;
        }

        string 名称 = 套装名key;
        if (名称.StartsWith("套装_", System.StringComparison.Ordinal))
        {
            名称 = 名称.Substring("套装_".Length);
        }
        if (名称.EndsWith("套装", System.StringComparison.Ordinal))
        {
            名称 = 名称.Substring(0, 名称.Length - 2);
        }
        else if (名称.EndsWith("套", System.StringComparison.Ordinal))
        {
            名称 = 名称.Substring(0, 名称.Length - 1);
        }

        名称 = 图鉴UI.归一化历史套装名(名称);

        if (!System.Enum.TryParse(名称, out 套装类型))
        {
            return false;
        }

        return 套装类型 != EquipBase.装备套装.无套装;
    }

    /// <summary>
    /// Most sets use 套装_&lt;enum name&gt;套装, but the listed cases have their own keys. For example,
    /// 猎魔人 gives 套装_囚徒套装, which 尝试从套装名key解析 maps back through the historical-name table.
    /// </summary>
    private static string 获取套装名称Key(EquipBase.装备套装 套装类型)
    {
        switch (套装类型)
        {
            case EquipBase.装备套装.小丑:
                return "套装_小丑套";
            case EquipBase.装备套装.猎魔人:
                return "套装_囚徒套装";
            case EquipBase.装备套装.法老:
                return "套装_太阳套装";
            case EquipBase.装备套装.毒师:
                return "套装_毒师";
            case EquipBase.装备套装.大圣:
                return "套装_大圣";
            case EquipBase.装备套装.炼丹师:
                return "套装_炼丹师";
            case EquipBase.装备套装.战神:
                return "套装_战神";
            case EquipBase.装备套装.冰霜巨人:
                return "套装_冰霜巨人";
            default:
                return "套装_" + 套装类型.ToString() + "套装";
        }
    }

    /// <summary>
    /// 兼容历史存档/旧图鉴命名：旧套装名在读取时迁移到新枚举名。
    /// </summary>
    public static string 归一化历史套装名(string 名称)
    {
        switch (名称)
        {
            case "机关大师": return "符卡";
            case "荒野猎魂者": return "剑圣";
            case "虚空行者": return "黑童话";
            case "生命之泉": return "农夫";
            case "囚徒": return "猎魔人";
            case "太阳": return "法老";
            default: return 名称;
        }
    }

    // 词条
    public void click_刷新词条图鉴()
    {
        // Affix page: text-row cells with search and a scene side list, filled 18 rows per frame.
        取消图鉴填充();
        清理图鉴表();
        设置筛选搜索显示(true);
        设置侧边筛选显示(侧边筛选模式.副本);
        切换(true);
        运行时补全图鉴数据源();
        // Restarts order numbers so the rows of this fill are numbered from 0.
        词条图鉴填充序号 = 0;

        词条_图标.material = 菜单_发光;
        词条池配置 词条池 = 掉率管理 != null ? 掉率管理.词条池 : null;
        // Without an affix pool config the page stays empty apart from a warning.
        if (词条池 == null)
        {
            Debug.LogWarning("[图鉴] 词条池配置为空，无法刷新词条图鉴");
            刷新容器布局();
            return;
        }

        // 词条图鉴会用场景词条池预算每个词条的可出源。
        // 必须先建索引，否则词条朝场景词条池反查会因为索引为空而全部识别失败。
        确保词条掉落索引();
        // 须先构建「必出预制体 → 出处」映射，供无场景池/名称索引时的查找词条预制体兜底
        确保词条必出出处索引();

        Dictionary<词条池配置.词条分类, List<词条base>> 词条分组 = 获取完整词条图鉴分组(词条池);

        List<待创建词条图鉴项> 列表 = new List<待创建词条图鉴项>(256);
        // Categories are queued in this fixed order, each with a label key used in search text and
        // a row color; a category missing from the groups adds nothing.
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.武器通用, "装备_武器", "#A0E2FF");
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.武器法杖, "武器_杖", "#a0ffb6ff");
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.武器剑, "武器_剑", "#fff4a0ff");
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.武器斧, "武器_斧", "#a9a0ffff");
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.武器长柄, "武器_长柄", "#a0ffe9ff");
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.武器弓, "武器_弓", "#9fd1ff");
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.饰品, "装备_饰品", "#ffa0d3ff");
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.副手, "装备_副手", "#d9a0ffff");
        收集词条图鉴分类列表(列表, 词条分组, 词条池配置.词条分类.负面, "图鉴_负面词条", "#c4c4c4ff");

        审计词条图鉴本地化缺失(词条池);
        // Rows are created in batches because each row also computes its origin and search text.
        图鉴填充协程 = StartCoroutine(分帧创建词条图鉴(列表));
    }

    /// <summary>
    /// Asks 掉率管理 to fill its source tables at runtime. Only the call that changes 已运行时补全原表 from
    /// false to true drops the affix indexes and caches, so they are rebuilt from the filled tables
    /// on next use.
    /// </summary>
    private void 运行时补全图鉴数据源()
    {
        if (掉率管理 == null)
        {
            return;
        }

        bool 之前已补 = 掉率管理.已运行时补全原表;
        掉率管理.运行时补全原始表();
        if (!之前已补 && 掉率管理.已运行时补全原表)
        {
            词条场景名索引 = null;
            全局词条名集合 = null;
            词条产地缓存 = null;
            词条必出出处索引 = null;
            词条必出预制体索引 = null;
            缓存词条图鉴分组 = null;
        }
    }

    /// <summary>
    /// Collects equipment prefabs for weapons, or for accessories with off-hands optional, from
    /// four sources in order: the inspector list, each non-诸神黄昏 scene's drop table, 装备管理's public
    /// List&lt;EquipBase&gt; fields, and the 读档资源索引 resource asset. The earliest prefab under a
    /// name wins; the result is sorted and cached for the two page queries.
    /// </summary>
    private List<GameObject> 获取完整装备图鉴对象表(bool 仅武器, bool 饰品包含副手 = false)
    {
        清理运行时装备图鉴缓存();

        if (仅武器 && 缓存武器图鉴表 != null)
        {
            return 缓存武器图鉴表;
        }

        if (!仅武器 && 饰品包含副手 && 缓存饰品图鉴表 != null)
        {
            return 缓存饰品图鉴表;
        }

        运行时补全图鉴数据源();

        List<GameObject> 结果 = new List<GameObject>();
        HashSet<string> 去重 = new HashSet<string>(System.StringComparer.Ordinal);
        掉落信息服务.装备掉落索引 掉落索引 = 掉落信息服务.构建装备掉落索引(掉率管理);

        void 尝试加入(GameObject 预制体)
        {
            if (预制体 == null)
            {
                return;
            }

            EquipBase 装备 = 预制体.GetComponent<EquipBase>();
            if (装备 == null)
            {
                return;
            }

            // Equipment obtainable only in 诸神黄昏 scenes, and every piece of an unopened set, is
            // left out.
            if (是仅诸神黄昏产出装备(装备, 掉落索引))
            {
                return;
            }

            bool 命中分类 = false;
            if (仅武器)
            {
                命中分类 = 装备.类型 == EquipBase.装备类型.武器;
            }
            else
            {
                bool 是饰品 = 装备.类型 == EquipBase.装备类型.饰品;
                bool 是副手 = 装备.类型 == EquipBase.装备类型.副手;
                命中分类 = 是饰品 || (饰品包含副手 && 是副手);
            }

            if (!命中分类)
            {
                return;
            }

            // The name key is 装备名字, or the prefab name when that is empty. An item with neither is
            // dropped, and a repeated key keeps the earlier prefab.
            string 名称 = !string.IsNullOrEmpty(装备.装备名字) ? 装备.装备名字 : 预制体.name;
            if (string.IsNullOrEmpty(名称) || !去重.Add(名称))
            {
                return;
            }

            结果.Add(预制体);
        }

        List<图鉴base> 旧表 = 仅武器 ? 武器表 : 饰品表;
        if (旧表 != null)
        {
            for (int i = 0; i < 旧表.Count; i++)
            {
                图鉴base item = 旧表[i];
                if (item == null)
                {
                    continue;
                }
                尝试加入(item.对应物);
            }
        }

        地图 地图管理 = 地图.获取掉落等级配置提供者();
        if (地图管理 != null)
        {
            System.Array 场景值 = System.Enum.GetValues(typeof(战斗画面.场景));
            for (int i = 0; i < 场景值.Length; i++)
            {
                战斗画面.场景 场景 = (战斗画面.场景)场景值.GetValue(i);
                if (外域管理.是诸神黄昏场景(场景))
                {
                    continue;
                }

                List<GameObject> 场景装备 = 地图管理.获取场景装备掉落表(场景);
                if (场景装备 == null)
                {
                    continue;
                }

                for (int j = 0; j < 场景装备.Count; j++)
                {
                    尝试加入(场景装备[j]);
                }
            }
        }

        装备管理 本地装备库 = 掉率管理 != null ? 掉率管理.装备管理 : null;
        if (本地装备库 != null)
        {
            System.Reflection.FieldInfo[] 字段 = 本地装备库.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            for (int i = 0; i < 字段.Length; i++)
            {
                if (字段[i].FieldType != typeof(List<EquipBase>))
                {
                    continue;
                }

                List<EquipBase> 装备表 = 字段[i].GetValue(本地装备库) as List<EquipBase>;
                if (装备表 == null)
                {
                    continue;
                }

                for (int j = 0; j < 装备表.Count; j++)
                {
                    EquipBase item = 装备表[j];
                    尝试加入(item != null ? item.gameObject : null);
                }
            }
        }

        // Prefabs from the Resources asset 读档资源索引 are scanned last, so they only add items no
        // earlier source named.
        读档资源索引资产 索引 = Resources.Load<读档资源索引资产>("读档资源索引");
        if (索引 != null && 索引.装备预制体列表 != null)
        {
            for (int i = 0; i < 索引.装备预制体列表.Count; i++)
            {
                尝试加入(索引.装备预制体列表[i]);
            }
        }

        // Ordinal sort on 装备名字, falling back to the object name only when EquipBase is missing.
        结果.Sort((a, b) =>
        {
            EquipBase 装备A = a != null ? a.GetComponent<EquipBase>() : null;
            EquipBase 装备B = b != null ? b.GetComponent<EquipBase>() : null;
            string 名称A = 装备A != null ? 装备A.装备名字 : (a != null ? a.name : string.Empty);
            string 名称B = 装备B != null ? 装备B.装备名字 : (b != null ? b.name : string.Empty);
            return string.Compare(名称A, 名称B, System.StringComparison.Ordinal);
        });

        if (仅武器)
        {
            缓存武器图鉴表 = 结果;
        }
        else if (饰品包含副手)
        {
            缓存饰品图鉴表 = 结果;
        }

        return 结果;
    }

    /// <summary>
    /// Creates a hidden 图鉴base of type 装备 under 运行时装备图鉴缓存 pointing at the prefab, named from 装备名字
    /// or the prefab name.
    /// </summary>
    private 图鉴base 创建运行时装备图鉴项(GameObject 装备对象)
    {
        if (装备对象 == null)
        {
            return null;
        }

        Transform 缓存父节点 = 获取或创建运行时装备图鉴缓存();
        if (缓存父节点 == null)
        {
            return null;
        }

        EquipBase 装备 = 装备对象.GetComponent<EquipBase>();
        string 名称 = 装备 != null && !string.IsNullOrEmpty(装备.装备名字) ? 装备.装备名字 : 装备对象.name;
        GameObject 图鉴对象 = new GameObject("图鉴_装备_" + 名称);
        图鉴对象.hideFlags = HideFlags.HideInHierarchy;
        图鉴对象.transform.SetParent(缓存父节点, false);

        图鉴base 图鉴 = 图鉴对象.AddComponent<图鉴base>();
        图鉴.类型 = 图鉴base.图鉴类型.装备;
        图鉴.对应物 = 装备对象;
        return 图鉴;
    }

    private void 审计装备图鉴本地化缺失(List<GameObject> 列表, string 标签)
    {
    }

    private void 审计套装图鉴本地化缺失(List<套装图鉴> 列表)
    {
    }

    private void 审计词条图鉴本地化缺失(词条池配置 配置)
    {
    }

    private void 审计装备图鉴掉落真实性(List<GameObject> 列表, string 标签)
    {
    }

    private void 审计套装图鉴掉落真实性(List<套装图鉴> 列表)
    {
    }

    private Dictionary<EquipBase.装备套装, HashSet<战斗画面.场景>> 构建套装场景映射集合()
    {
        Dictionary<EquipBase.装备套装, HashSet<战斗画面.场景>> 映射 =
            new Dictionary<EquipBase.装备套装, HashSet<战斗画面.场景>>();

        System.Array 全部场景 = System.Enum.GetValues(typeof(战斗画面.场景));
        for (int i = 0; i < 全部场景.Length; i++)
        {
            战斗画面.场景 场景 = (战斗画面.场景)全部场景.GetValue(i);
            List<EquipBase> 装备列表 = 掉落信息服务.获取场景装备掉落列表(场景, 掉率管理);
            if (装备列表 == null || 装备列表.Count <= 0)
            {
                continue;
            }

            for (int j = 0; j < 装备列表.Count; j++)
            {
                EquipBase 装备 = 装备列表[j];
                if (装备 == null || 装备.套装 == EquipBase.装备套装.无套装)
                {
                    continue;
                }

                HashSet<战斗画面.场景> 场景集合;
                if (!映射.TryGetValue(装备.套装, out 场景集合))
                {
                    场景集合 = new HashSet<战斗画面.场景>();
                    映射.Add(装备.套装, 场景集合);
                }

                场景集合.Add(场景);
            }
        }

        return 映射;
    }

    private void 添加词条图鉴分类(词条池配置 配置, 词条池配置.词条分类 分类, string 左边文案, string 颜色值)
    {
        List<GameObject> 预制体列表 = 配置.获取图鉴词条列表(分类);
        if (预制体列表 == null || 预制体列表.Count <= 0)
        {
            return;
        }

        Color 颜色 = ColorUtility.TryParseHtmlString(颜色值, out Color 解析颜色) ? 解析颜色 : Color.white;
        for (int i = 0; i < 预制体列表.Count; i++)
        {
            GameObject 预制体 = 预制体列表[i];
            if (预制体 == null)
            {
                continue;
            }

            词条base 词条 = 预制体.GetComponent<词条base>();
            if (词条 == null)
            {
                continue;
            }

            刷新武器词条项(词条, 左边文案, 颜色);
        }
    }

    private void 添加词条图鉴分类列表(Dictionary<词条池配置.词条分类, List<词条base>> 分组, 词条池配置.词条分类 分类, string 左边文案, string 颜色值)
    {
        List<待创建词条图鉴项> 列表 = new List<待创建词条图鉴项>();
        收集词条图鉴分类列表(列表, 分组, 分类, 左边文案, 颜色值);
        for (int i = 0; i < 列表.Count; i++)
        {
            刷新武器词条项(列表[i].词条, 列表[i].左边文案, 列表[i].边框颜色);
        }
    }

    /// <summary>
    /// Queues one pending row per non-null affix of the category, with its label and parsed color.
    /// An unparsable color string falls back to white, and a missing or empty category adds
    /// nothing.
    /// </summary>
    private void 收集词条图鉴分类列表(List<待创建词条图鉴项> 目标, Dictionary<词条池配置.词条分类, List<词条base>> 分组, 词条池配置.词条分类 分类, string 左边文案, string 颜色值)
    {
        if (目标 == null || 分组 == null || !分组.TryGetValue(分类, out List<词条base> 预制体列表) || 预制体列表 == null || 预制体列表.Count <= 0)
        {
            return;
        }

        Color 颜色 = ColorUtility.TryParseHtmlString(颜色值, out Color 解析颜色) ? 解析颜色 : Color.white;
        for (int i = 0; i < 预制体列表.Count; i++)
        {
            词条base 词条 = 预制体列表[i];
            if (词条 == null)
            {
                continue;
            }

            目标.Add(new 待创建词条图鉴项
            {
                词条 = 词条,
                左边文案 = 左边文案,
                边框颜色 = 颜色
            });
        }
    }

    /// <summary>
    /// Builds category → affix lists once and caches them. Fixed-category lists from the config go
    /// first, then all config prefabs and the older 掉率管理 list with inferred categories, then 必出
    /// affixes. The first sighting of a name decides its category, and each list is sorted by name.
    /// </summary>
    private Dictionary<词条池配置.词条分类, List<词条base>> 获取完整词条图鉴分组(词条池配置 配置)
    {
        if (缓存词条图鉴分组 != null)
        {
            return 缓存词条图鉴分组;
        }

        Dictionary<词条池配置.词条分类, List<词条base>> 分组 = 初始化词条分组字典();
        HashSet<string> 去重 = new HashSet<string>(System.StringComparer.Ordinal);
        // 诸神黄昏专属词条：只在诸神黄昏场景词条池出现、不在其它场景池或全局池出现的词条，图鉴不收录。
        HashSet<string> 诸神黄昏专属词条名 = 构建诸神黄昏专属词条名(配置);
        // Both indexes are ensured before 尝试加入 runs, because 词条有可获取途径 reads them for every
        // candidate.
        确保词条掉落索引();
        确保词条必出出处索引();

        // Filters a candidate in order: blank names, disabled affixes, 诸神黄昏-only affixes and
        // affixes with no obtainable route are dropped. A repeated name is dropped only after the
        // route check.
        void 尝试加入(GameObject 预制体, 词条池配置.词条分类? 指定分类 = null)
        {
            if (预制体 == null)
            {
                return;
            }

            词条base 词条 = 预制体.GetComponent<词条base>();
            if (词条 == null || string.IsNullOrWhiteSpace(词条.词条名称))
            {
                return;
            }
            if (词条池配置.是停用词条(词条.词条名称))
            {
                return;
            }
            if (诸神黄昏专属词条名 != null && 诸神黄昏专属词条名.Contains(词条.词条名称))
            {
                return;
            }
            if (!词条有可获取途径(词条.词条名称, 预制体))
            {
                return;
            }

            if (!去重.Add(词条.词条名称))
            {
                return;
            }

            // An explicit category comes from the config list being scanned; otherwise it is
            // inferred. 未知 falls back to 武器通用 for positive affixes and 负面 for the rest.
            词条池配置.词条分类 分类 = 指定分类 ?? 推断词条图鉴分类(词条, 预制体, 配置);
            if (分类 == 词条池配置.词条分类.未知)
            {
                分类 = 词条.正面词条 ? 词条池配置.词条分类.武器通用 : 词条池配置.词条分类.负面;
            }

            if (!分组.ContainsKey(分类))
            {
                分组[分类] = new List<词条base>();
            }

            分组[分类].Add(词条);
        }

        if (配置 != null)
        {
            System.Array 分类值 = System.Enum.GetValues(typeof(词条池配置.词条分类));
            for (int i = 0; i < 分类值.Length; i++)
            {
                词条池配置.词条分类 分类 = (词条池配置.词条分类)分类值.GetValue(i);
                if (分类 == 词条池配置.词条分类.未知)
                {
                    continue;
                }

                List<GameObject> 预制体列表 = 配置.获取图鉴词条列表(分类);
                if (预制体列表 == null)
                {
                    continue;
                }

                for (int j = 0; j < 预制体列表.Count; j++)
                {
                    尝试加入(预制体列表[j], 分类);
                }
            }

            List<GameObject> 场景词条 = 配置.获取全部词条预制体();
            if (场景词条 != null)
            {
                for (int i = 0; i < 场景词条.Count; i++)
                {
                    尝试加入(场景词条[i]);
                }
            }
        }

        List<GameObject> 旧词条表 = 掉率管理 != null ? 掉率管理.获取全部词条预制体() : null;
        if (旧词条表 != null)
        {
            for (int i = 0; i < 旧词条表.Count; i++)
            {
                尝试加入(旧词条表[i]);
            }
        }

        // 必出词条往往不在任何场景词条池里（锻造/首次荣耀掉落路径），
        // 但「词条及出处」第一栏作为模糊检索入口，必须从必出映射补齐全部词条。
        补入必出词条到图鉴分组(尝试加入);

        foreach (KeyValuePair<词条池配置.词条分类, List<词条base>> 分组项 in 分组)
        {
            分组项.Value.Sort((a, b) =>
            {
                string 名称A = a != null ? a.词条名称 : string.Empty;
                string 名称B = b != null ? b.词条名称 : string.Empty;
                return string.Compare(名称A, 名称B, System.StringComparison.Ordinal);
            });
        }

        缓存词条图鉴分组 = 分组;
        return 分组;
    }

    /// <summary>
    /// Collects names from 诸神黄昏 scene pools and, separately, from all other scene pools plus the
    /// global lists, then removes the second set from the first. A name found only in a 诸神黄昏 pool
    /// stays; one also in a global list is removed. Returns null when there are no scene pools,
    /// which disables the exclusion.
    /// </summary>
    private static HashSet<string> 构建诸神黄昏专属词条名(词条池配置 配置)
    {
        if (配置 == null || 配置.场景词条池列表 == null || 配置.场景词条池列表.Count <= 0)
        {
            return null;
        }

        HashSet<string> 诸神 = new HashSet<string>(System.StringComparer.Ordinal);
        HashSet<string> 非诸神 = new HashSet<string>(System.StringComparer.Ordinal);

        for (int i = 0; i < 配置.场景词条池列表.Count; i++)
        {
            词条池配置.场景词条池 池 = 配置.场景词条池列表[i];
            if (池 == null)
            {
                continue;
            }

            HashSet<string> 目标 = 外域管理.是诸神黄昏场景(池.场景) ? 诸神 : 非诸神;
            收集场景池词条名(池, 目标);
        }

        // 全局池属于所有场景公共词条（始终命中），不可能是「仅诸神」的专属词条
        收集列表词条名(配置.全局武器通用词条列表, 非诸神);
        收集列表词条名(配置.全局剑词条列表, 非诸神);
        收集列表词条名(配置.全局斧词条列表, 非诸神);
        收集列表词条名(配置.全局长柄词条列表, 非诸神);
        收集列表词条名(配置.全局法杖词条列表, 非诸神);
        收集列表词条名(配置.全局弓词条列表, 非诸神);
        收集列表词条名(配置.全局饰品词条列表, 非诸神);
        收集列表词条名(配置.全局副手词条列表, 非诸神);
        收集列表词条名(配置.全局负面词条列表, 非诸神);

        // 只在诸神出现、绝不在主线其它命中场景出现 → 才算「诸神专属」
        诸神.ExceptWith(非诸神);
        return 诸神;
    }

    /// <summary>
    /// Reads all nine category lists of one scene pool, including the negative list.
    /// </summary>
    private static void 收集场景池词条名(词条池配置.场景词条池 池, HashSet<string> 收集)
    {
        收集列表词条名(池.剑词条列表, 收集);
        收集列表词条名(池.斧词条列表, 收集);
        收集列表词条名(池.长柄词条列表, 收集);
        收集列表词条名(池.法杖词条列表, 收集);
        收集列表词条名(池.弓词条列表, 收集);
        收集列表词条名(池.通用武器词条列表, 收集);
        收集列表词条名(池.饰品词条列表, 收集);
        收集列表词条名(池.副手词条列表, 收集);
        收集列表词条名(池.负面词条列表, 收集);
    }

    /// <summary>
    /// Adds each non-blank 词条名称 untrimmed; entries without 词条base are ignored.
    /// </summary>
    private static void 收集列表词条名(List<GameObject> 列表, HashSet<string> 收集)
    {
        if (列表 == null)
        {
            return;
        }

        for (int i = 0; i < 列表.Count; i++)
        {
            GameObject go = 列表[i];
            if (go == null)
            {
                continue;
            }
            词条base 词条 = go.GetComponent<词条base>();
            if (词条 != null && !string.IsNullOrWhiteSpace(词条.词条名称))
            {
                收集.Add(词条.词条名称);
            }
        }
    }

    /// <summary>
    /// Two set types count as unopened. Their sets are left off the set page, and their equipment
    /// is excluded from the equipment lists and from 必出 registration.
    /// </summary>
    private static bool 是未开放套装(EquipBase.装备套装 套装类型)
    {
        return 套装类型 == EquipBase.装备套装.战神 || 套装类型 == EquipBase.装备套装.冰霜巨人;
    }

    /// <summary>
    /// 装备本体是否「只能在诸神黄昏」得到。
    /// 未开放套装直接算；否则看装备掉落索引，只要掉落场景全部是诸神黄昏就算。
    /// </summary>
    private static bool 是仅诸神黄昏产出装备(EquipBase 装备, 掉落信息服务.装备掉落索引 掉落索引)
    {
        // Equipment with no known drop scene yields false, so equipment without drop data is kept.
        if (装备 == null)
        {
            return false;
        }
        if (是未开放套装(装备.套装))
        {
            return true;
        }

        List<战斗画面.场景> 场景列表 = 掉落索引.获取装备掉落场景(装备);
        if (场景列表 == null || 场景列表.Count <= 0)
        {
            return false;
        }

        for (int i = 0; i < 场景列表.Count; i++)
        {
            if (!外域管理.是诸神黄昏场景(场景列表[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every category except 未知 gets an empty list up front, so 收集词条图鉴分类列表 finds each key even when
    /// a category ends up empty.
    /// </summary>
    private Dictionary<词条池配置.词条分类, List<词条base>> 初始化词条分组字典()
    {
        Dictionary<词条池配置.词条分类, List<词条base>> 分组 = new Dictionary<词条池配置.词条分类, List<词条base>>
        {
        };

        System.Array 分类值 = System.Enum.GetValues(typeof(词条池配置.词条分类));
        for (int i = 0; i < 分类值.Length; i++)
        {
            词条池配置.词条分类 分类 = (词条池配置.词条分类)分类值.GetValue(i);
            if (分类 == 词条池配置.词条分类.未知)
            {
                continue;
            }

            分组[分类] = new List<词条base>();
        }

        return 分组;
    }

    /// <summary>
    /// Order of evidence: the value-range config's pool for the name, then negativity, then the
    /// affix's current forging slot, then a 饰品_ or 副手_ name prefix. Everything else is 武器通用.
    /// </summary>
    private 词条池配置.词条分类 推断词条图鉴分类(词条base 词条, GameObject 预制体, 词条池配置 配置)
    {
        if (词条 == null)
        {
            return 词条池配置.词条分类.未知;
        }

        // A range entry whose pool maps to 未知 is ignored, and the later checks decide.
        词条数值范围配置 范围配置 = 词条数值范围配置.获取配置();
        词条数值范围配置.词条范围项 范围项 = 范围配置 != null ? 范围配置.获取词条范围项(词条.词条名称) : null;
        if (范围项 != null)
        {
            词条池配置.词条分类 按数值池分类 = 映射词条池枚举到图鉴分类(范围项.词条池);
            if (按数值池分类 != 词条池配置.词条分类.未知)
            {
                return 按数值池分类;
            }
        }

        if (!词条.正面词条)
        {
            return 词条池配置.词条分类.负面;
        }

        switch (词条.获取当前锻造部位())
        {
            case 词条base.锻造词条部位.饰品:
                return 词条池配置.词条分类.饰品;
            case 词条base.锻造词条部位.副手:
                return 词条池配置.词条分类.副手;
            case 词条base.锻造词条部位.武器:
                return 词条池配置.词条分类.武器通用;
            default:
                {
                    if (!string.IsNullOrEmpty(词条.词条名称))
                    {
                        if (词条.词条名称.StartsWith("饰品_", System.StringComparison.Ordinal))
                        {
                            return 词条池配置.词条分类.饰品;
                        }

                        if (词条.词条名称.StartsWith("副手_", System.StringComparison.Ordinal))
                        {
                            return 词条池配置.词条分类.副手;
                        }
                    }

                    return 词条池配置.词条分类.武器通用;
                }
        }
    }

    private 词条池配置.词条分类 映射词条池枚举到图鉴分类(词条数值范围配置.词条池枚举 词条池)
    {
        switch (词条池)
        {
            case 词条数值范围配置.词条池枚举.武器通用:
                return 词条池配置.词条分类.武器通用;
            case 词条数值范围配置.词条池枚举.武器剑:
                return 词条池配置.词条分类.武器剑;
            case 词条数值范围配置.词条池枚举.武器斧:
                return 词条池配置.词条分类.武器斧;
            case 词条数值范围配置.词条池枚举.武器长柄:
                return 词条池配置.词条分类.武器长柄;
            case 词条数值范围配置.词条池枚举.武器法杖:
                return 词条池配置.词条分类.武器法杖;
            case 词条数值范围配置.词条池枚举.武器弓:
                return 词条池配置.词条分类.武器弓;
            case 词条数值范围配置.词条池枚举.饰品:
                return 词条池配置.词条分类.饰品;
            case 词条数值范围配置.词条池枚举.副手:
                return 词条池配置.词条分类.副手;
            case 词条数值范围配置.词条池枚举.负面:
                return 词条池配置.词条分类.负面;
            default:
                return 词条池配置.词条分类.未知;
        }
    }

    /// <summary>
    /// Returns the translation of 装备_副手, or of 装备_护盾 when the first is empty.
    /// </summary>
    private string 获取副手翻译()
    {
        string 副手 = I2.Loc.LocalizationManager.GetTranslation(
            "装备_副手",
            true,
            0,
            true,
            false,
            null,
            null,
            true
        );

        // A result equal to the key itself counts as untranslated.
        if (string.IsNullOrEmpty(副手) || 副手 == "装备_副手")
        {
            return I2.Loc.LocalizationManager.GetTranslation(
                "装备_护盾",
                true,
                0,
                true,
                false,
                null,
                null,
                true
            );
        }

        return 副手;
    }

    /// <summary>
    /// Maps an affix's category from the pool config to a translated slot label. A null config or
    /// object, and any category without a case here such as 负面, yields 背包_装备.
    /// </summary>
    public string 获取词条部位文本(GameObject go)
    {
        词条池配置 词条池 = 掉率管理 != null ? 掉率管理.词条池 : null;
        if (词条池 == null || go == null)
        {
            return I2.Loc.LocalizationManager.GetTranslation(
                "背包_装备",
                true,
                0,
                true,
                false,
                null,
                null,
                true
            );
        }

        词条池配置.词条分类 分类 = 词条池.获取词条分类(go);
        switch (分类)
        {
            case 词条池配置.词条分类.饰品:
                return I2.Loc.LocalizationManager.GetTranslation(
                    "装备_饰品",
                    true,
                    0,
                    true,
                    false,
                    null,
                    null,
                    true
                );
            case 词条池配置.词条分类.副手:
                return 获取副手翻译();
            case 词条池配置.词条分类.武器剑:
                return I2.Loc.LocalizationManager.GetTranslation(
                    "武器_剑",
                    true,
                    0,
                    true,
                    false,
                    null,
                    null,
                    true
                );
            case 词条池配置.词条分类.武器法杖:
                return I2.Loc.LocalizationManager.GetTranslation(
                    "武器_杖",
                    true,
                    0,
                    true,
                    false,
                    null,
                    null,
                    true
                );
            case 词条池配置.词条分类.武器斧:
                return I2.Loc.LocalizationManager.GetTranslation(
                    "武器_斧",
                    true,
                    0,
                    true,
                    false,
                    null,
                    null,
                    true
                );
            case 词条池配置.词条分类.武器长柄:
                return I2.Loc.LocalizationManager.GetTranslation(
                    "武器_长柄",
                    true,
                    0,
                    true,
                    false,
                    null,
                    null,
                    true
                );
            case 词条池配置.词条分类.武器弓:
                return I2.Loc.LocalizationManager.GetTranslation(
                    "武器_弓",
                    true,
                    0,
                    true,
                    false,
                    null,
                    null,
                    true
                );
            case 词条池配置.词条分类.武器通用:
                return I2.Loc.LocalizationManager.GetTranslation(
                    "装备_武器",
                    true,
                    0,
                    true,
                    false,
                    null,
                    null,
                    true
                );
            default:
                return I2.Loc.LocalizationManager.GetTranslation(
                    "背包_装备",
                    true,
                    0,
                    true,
                    false,
                    null,
                    null,
                    true
                );
        }
    }

    /// <summary>
    /// The name key is the trimmed 词条名称, or else the object name. Cached text is returned as is;
    /// otherwise 计算词条产地文本 runs.
    /// </summary>
    public string 获取词条产地文本(GameObject go)
    {
        if (go == null)
        {
            return string.Empty;
        }

        词条base 词条 = go.GetComponent<词条base>();
        string 词条名 = 词条 != null && !string.IsNullOrWhiteSpace(词条.词条名称) ? 词条.词条名称.Trim() : go.name;
        if (string.IsNullOrEmpty(词条名))
        {
            return string.Empty;
        }

        if (词条产地缓存 != null && 词条产地缓存.TryGetValue(词条名, out string 缓存文本))
        {
            return 缓存文本;
        }

        string 产地文本 = 计算词条产地文本(go, 词条名);

        // 空文本不写入缓存，等索引补全后可重新计算
        if (string.IsNullOrEmpty(产地文本))
        {
            return 产地文本;
        }

        if (词条产地缓存 == null)
        {
            词条产地缓存 = new Dictionary<string, string>(System.StringComparer.Ordinal);
        }

        词条产地缓存[词条名] = 产地文本;
        return 产地文本;
    }

    /// <summary>
    /// Translation of 图鉴_所有副本, or the literal 所有副本 when it is missing or equal to the key; 产地是全图
    /// recognises either form.
    /// </summary>
    private string 获取所有副本文本()
    {
        string 文本 = I2.Loc.LocalizationManager.GetTranslation(
            "图鉴_所有副本",
            true,
            0,
            true,
            false,
            null,
            null,
            true
        );

        if (string.IsNullOrEmpty(文本) || 文本 == "图鉴_所有副本")
        {
            return "所有副本";
        }

        return 文本;
    }

    /// <summary>
    /// Builds both indexes from the affix pool config. Each scene pool's eight positive lists
    /// register their scene, and the eight positive global lists fill 全局词条名集合; negative lists are
    /// not registered. With no config both stay empty but non-null, so nothing is rebuilt until
    /// they are reset.
    /// </summary>
    private void 确保词条掉落索引()
    {
        if (词条场景名索引 != null && 全局词条名集合 != null)
        {
            return;
        }

        // Both are replaced together, since the early return above only needs both to be non-null.
        词条场景名索引 = new Dictionary<string, List<战斗画面.场景>>(System.StringComparer.Ordinal);
        全局词条名集合 = new HashSet<string>(System.StringComparer.Ordinal);

        词条池配置 词条池 = 掉率管理 != null ? 掉率管理.词条池 : null;
        if (词条池 == null)
        {
            return;
        }

        if (词条池.场景词条池列表 != null)
        {
            for (int i = 0; i < 词条池.场景词条池列表.Count; i++)
            {
                词条池配置.场景词条池 池 = 词条池.场景词条池列表[i];
                if (池 == null)
                {
                    continue;
                }

                登记词条列表场景(池.通用武器词条列表, 池.场景);
                登记词条列表场景(池.剑词条列表, 池.场景);
                登记词条列表场景(池.斧词条列表, 池.场景);
                登记词条列表场景(池.长柄词条列表, 池.场景);
                登记词条列表场景(池.法杖词条列表, 池.场景);
                登记词条列表场景(池.弓词条列表, 池.场景);
                登记词条列表场景(池.饰品词条列表, 池.场景);
                登记词条列表场景(池.副手词条列表, 池.场景);
            }
        }

        登记全局词条名(词条池.全局武器通用词条列表);
        登记全局词条名(词条池.全局剑词条列表);
        登记全局词条名(词条池.全局斧词条列表);
        登记全局词条名(词条池.全局长柄词条列表);
        登记全局词条名(词条池.全局法杖词条列表);
        登记全局词条名(词条池.全局弓词条列表);
        登记全局词条名(词条池.全局饰品词条列表);
        登记全局词条名(词条池.全局副手词条列表);
    }

    /// <summary>
    /// Adds the scene under each usable name in the list, without duplicate scenes.
    /// </summary>
    private void 登记词条列表场景(List<GameObject> 列表, 战斗画面.场景 场景)
    {
        if (列表 == null)
        {
            return;
        }

        for (int i = 0; i < 列表.Count; i++)
        {
            string 词条名 = 提取词条名(列表[i]);
            if (string.IsNullOrEmpty(词条名))
            {
                continue;
            }

            List<战斗画面.场景> 场景列表;
            if (!词条场景名索引.TryGetValue(词条名, out 场景列表))
            {
                场景列表 = new List<战斗画面.场景>();
                词条场景名索引[词条名] = 场景列表;
            }

            if (!场景列表.Contains(场景))
            {
                场景列表.Add(场景);
            }
        }
    }

    private void 登记全局词条名(List<GameObject> 列表)
    {
        if (列表 == null || 全局词条名集合 == null)
        {
            return;
        }

        for (int i = 0; i < 列表.Count; i++)
        {
            string 词条名 = 提取词条名(列表[i]);
            if (string.IsNullOrEmpty(词条名))
            {
                continue;
            }

            全局词条名集合.Add(词条名);
        }
    }

    /// <summary>
    /// Disabled affixes yield an empty name so callers skip them. Otherwise it returns the trimmed
    /// 词条名称, falling back to the trimmed object name.
    /// </summary>
    private static string 提取词条名(GameObject go)
    {
        if (go == null)
        {
            return string.Empty;
        }

        词条base 词条 = go.GetComponent<词条base>();
        if (词条 != null && 词条池配置.是停用词条(词条.词条名称))
        {
            return string.Empty;
        }

        if (词条 != null && !string.IsNullOrWhiteSpace(词条.词条名称))
        {
            return 词条.词条名称.Trim();
        }

        return go.name != null ? go.name.Trim() : string.Empty;
    }

    /// <summary>
    /// Tries the exact name first, then each variant key from 生成词条查找键. An empty list counts as a
    /// miss, so the next key is tried.
    /// </summary>
    private List<战斗画面.场景> 查找词条场景(string 词条名)
    {
        if (词条场景名索引 == null || string.IsNullOrEmpty(词条名))
        {
            return null;
        }

        List<战斗画面.场景> 场景列表;
        if (词条场景名索引.TryGetValue(词条名, out 场景列表) && 场景列表 != null && 场景列表.Count > 0)
        {
            return 场景列表;
        }

        string[] 查找键 = 生成词条查找键(词条名);
        for (int i = 0; i < 查找键.Length; i++)
        {
            if (string.IsNullOrEmpty(查找键[i]))
            {
                continue;
            }

            if (词条场景名索引.TryGetValue(查找键[i], out 场景列表) && 场景列表 != null && 场景列表.Count > 0)
            {
                return 场景列表;
            }
        }

        return null;
    }

    /// <summary>
    /// Same exact-then-variant lookup, against the global name set.
    /// </summary>
    private bool 是已登记全局词条(string 词条名)
    {
        if (全局词条名集合 == null || string.IsNullOrEmpty(词条名))
        {
            return false;
        }

        if (全局词条名集合.Contains(词条名))
        {
            return true;
        }

        string[] 查找键 = 生成词条查找键(词条名);
        for (int i = 0; i < 查找键.Length; i++)
        {
            if (!string.IsNullOrEmpty(查找键[i]) && 全局词条名集合.Contains(查找键[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Display name from 掉落信息服务, else 法则神殿 for 规则神殿, else the enum name.
    /// </summary>
    private static string 获取场景显示名保底(战斗画面.场景 场景)
    {
        string 显示名 = 掉落信息服务.获取场景显示名(场景);
        if (!string.IsNullOrEmpty(显示名))
        {
            return 显示名;
        }

        if (场景 == 战斗画面.场景.规则神殿)
        {
            return "法则神殿";
        }

        return 场景.ToString();
    }

    /// <summary>
    /// True if the name or a variant is a registered global name; otherwise the pool config is
    /// asked about the object.
    /// </summary>
    private bool 词条是否全局(string 词条名, GameObject go)
    {
        if (是已登记全局词条(词条名))
        {
            return true;
        }

        return go != null && 掉率管理 != null && 掉率管理.词条池 != null && 掉率管理.词条池.是全局词条(go);
    }

    /// <summary>
    /// True if the index lists the scene for the name or a variant, or if the pool config reports
    /// that scene for the object.
    /// </summary>
    private bool 词条是否属于场景(string 词条名, GameObject go, 战斗画面.场景 场景)
    {
        List<战斗画面.场景> 场景列表 = 查找词条场景(词条名);
        if (场景列表 != null && 场景列表.Contains(场景))
        {
            return true;
        }

        if (go != null && 掉率管理 != null && 掉率管理.词条池 != null)
        {
            List<战斗画面.场景> 查询场景 = 掉率管理.词条池.获取词条掉落场景(go);
            if (查询场景 != null && 查询场景.Contains(场景))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Joins the display names of non-诸神黄昏 scenes with the localized separator, split into
    /// fragments and deduplicated. An empty or null list gives an empty string.
    /// </summary>
    private string 生成词条场景产地文本(List<战斗画面.场景> 场景列表)
    {
        if (场景列表 == null || 场景列表.Count <= 0)
        {
            return string.Empty;
        }

        List<string> 出处列表 = new List<string>();
        HashSet<string> 去重 = new HashSet<string>(System.StringComparer.Ordinal);
        for (int i = 0; i < 场景列表.Count; i++)
        {
            // 诸神黄昏场景不写进词条产地文本
            if (外域管理.是诸神黄昏场景(场景列表[i]))
            {
                continue;
            }
            追加出处片段(出处列表, 去重, 获取场景显示名保底(场景列表[i]));
        }

        return 拼接出处(出处列表);
    }

    /// <summary>
    /// Origin precedence: scenes from the name index (or from the pool config when the index has
    /// none), then the all-scenes label for global affixes, then the 必出 origins. If all fail, the
    /// result is empty and is not cached. An affix listed in one scene's pool gets that scene's
    /// name even if it is also global.
    /// </summary>
    private string 计算词条产地文本(GameObject go, string 词条名)
    {
        确保词条掉落索引();

        // Skipped while the 必出 index is being built, so a call made during that build does not
        // start it again.
        if (!正在构建词条必出索引)
        {
            确保词条必出出处索引();
        }

        List<战斗画面.场景> 场景列表 = 查找词条场景(词条名);
        if (场景列表 == null || 场景列表.Count <= 0)
        {
            词条池配置 词条池 = 掉率管理 != null ? 掉率管理.词条池 : null;
            if (词条池 != null)
            {
                场景列表 = 词条池.获取词条掉落场景(go);
            }
        }

        string 场景文本 = 生成词条场景产地文本(场景列表);
        if (!string.IsNullOrEmpty(场景文本))
        {
            return 场景文本;
        }

        // 全局池词条显示「所有副本」
        if (词条是否全局(词条名, go))
        {
            return 获取所有副本文本();
        }

        // 必出词条往往没有出现在任何场景词条池里（如素锻词条、自动生成的武器*词条），
        // 统一靠「装备掉落 → 必出词条预制体」映射给出装备出处，避免误判成「所有副本」
        List<string> 必出出处 = 获取词条必出出处(词条名);
        if (必出出处 != null && 必出出处.Count > 0)
        {
            List<string> 出处列表 = new List<string>();
            HashSet<string> 去重 = new HashSet<string>(System.StringComparer.Ordinal);
            for (int i = 0; i < 必出出处.Count; i++)
            {
                追加出处片段(出处列表, 去重, 必出出处[i]);
            }

            if (出处列表.Count > 0)
            {
                return 拼接出处(出处列表);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// An affix counts as obtainable if any source knows it: 必出 origins, the scene index, the
    /// global set, or the pool config's global check or drop scenes. Blank names are never
    /// obtainable.
    /// </summary>
    private bool 词条有可获取途径(string 词条名, GameObject go)
    {
        if (string.IsNullOrWhiteSpace(词条名))
        {
            return false;
        }

        确保词条掉落索引();

        // This call builds the 必出 index when it is still null.
        if (获取词条必出出处(词条名) != null)
        {
            return true;
        }

        List<战斗画面.场景> 场景列表 = 查找词条场景(词条名);
        if (场景列表 != null && 场景列表.Count > 0)
        {
            return true;
        }

        if (是已登记全局词条(词条名))
        {
            return true;
        }

        词条池配置 词条池 = 掉率管理 != null ? 掉率管理.词条池 : null;
        if (词条池 != null)
        {
            if (词条池.是全局词条(go))
            {
                return true;
            }

            List<战斗画面.场景> 查询场景 = 词条池.获取词条掉落场景(go);
            if (查询场景 != null && 查询场景.Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Feeds 必出 affixes into the group builder's 尝试加入 with no fixed category, so they pass the same
    /// filters and dedup as pool affixes.
    /// </summary>
    private void 补入必出词条到图鉴分组(System.Action<GameObject, 词条池配置.词条分类?> 尝试加入)
    {
        if (尝试加入 == null)
        {
            return;
        }

        // 去重预制体，避免同一物体因多个键登记而重复
        HashSet<GameObject> 已收集 = new HashSet<GameObject>();

        // 第一层：直接使用构建索引时从装备掉落表抠出的词条物体
        词条池配置 配置 = 掉率管理 != null ? 掉率管理.词条池 : null;
        if (词条必出预制体索引 != null)
        {
            foreach (KeyValuePair<string, GameObject> 项 in 词条必出预制体索引)
            {
                GameObject go = 项.Value;
                if (go == null || !已收集.Add(go))
                {
                    continue;
                }

                尝试加入(go, null);
            }
        }

        // 兜底：index 里存的是掉落表显示名（如 武器词条_5）——在全词条表里二次反查
        if (词条必出出处索引 == null || 词条必出出处索引.Count <= 0)
        {
            return;
        }

        foreach (KeyValuePair<string, List<string>> 项 in 词条必出出处索引)
        {
            string 键 = 项.Key;
            if (string.IsNullOrWhiteSpace(键))
            {
                continue;
            }

            // 显示名键（含「词条」或饰品_/副手_前缀）
            if (!键.Contains("词条")
                && !键.StartsWith("饰品_", System.StringComparison.Ordinal)
                && !键.StartsWith("副手_", System.StringComparison.Ordinal))
            {
                continue;
            }

            GameObject 预制体 = null;
            if (词条必出预制体索引 != null)
            {
                词条必出预制体索引.TryGetValue(键, out 预制体);
            }

            if (预制体 == null && 配置 != null)
            {
                预制体 = 配置.查找词条预制体(键);
            }

            if (预制体 == null || !已收集.Add(预制体))
            {
                continue;
            }

            尝试加入(预制体, null);
        }
    }

    /// <summary>
    /// Joins fragments with the localized separator, or ", " when the term is missing; [A, B] gives
    /// "A, B".
    /// </summary>
    private static string 拼接出处(List<string> 出处)
    {
        if (出处 == null || 出处.Count <= 0)
        {
            return string.Empty;
        }

        string 分隔符 = I2.Loc.LocalizationManager.GetTranslation(
            "图鉴_分隔符_场景列表",
            true,
            0,
            true,
            false,
            null,
            null,
            true
        );

        if (string.IsNullOrEmpty(分隔符) || 分隔符 == "图鉴_分隔符_场景列表")
        {
            分隔符 = ", ";
        }

        return string.Join(分隔符, 出处);
    }

    /// <summary>
    /// Splits on half- and full-width commas, slash and the enumeration comma, trims, and appends
    /// only unseen fragments; "A/B, A" adds A and B once each.
    /// </summary>
    private static void 追加出处片段(List<string> 出处, HashSet<string> 去重, string 文本)
    {
        if (出处 == null || 去重 == null || string.IsNullOrWhiteSpace(文本))
        {
            return;
        }

        string[] 分段 = 文本.Split(new char[] { ',', '，', '/', '、' }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < 分段.Length; i++)
        {
            string 片段 = 分段[i].Trim();
            if (string.IsNullOrEmpty(片段))
            {
                continue;
            }

            if (去重.Add(片段))
            {
                出处.Add(片段);
            }
        }
    }

    /// <summary>
    /// Looks up the exact name, then its variant keys, in the 必出 index, building the index on
    /// demand. Returns null when no key has a non-empty list.
    /// </summary>
    private List<string> 获取词条必出出处(string 词条名)
    {
        if (string.IsNullOrWhiteSpace(词条名))
        {
            return null;
        }

        Dictionary<string, List<string>> 索引 = 确保词条必出出处索引();
        if (索引 == null)
        {
            return null;
        }

        List<string> 命中;
        if (索引.TryGetValue(词条名, out 命中) && 命中 != null && 命中.Count > 0)
        {
            return 命中;
        }

        string[] 查找键 = 生成词条查找键(词条名);
        for (int i = 0; i < 查找键.Length; i++)
        {
            if (索引.TryGetValue(查找键[i], out 命中) && 命中 != null && 命中.Count > 0)
            {
                return 命中;
            }
        }

        return null;
    }

    /// <summary>
    /// Key variants used to match names across tables. For 词条_火焰 they are itself, 火焰, 饰品_火焰, 副手_火焰,
    /// 词条_火焰, 武器词条_火焰, and a display name: the translation of 词条_火焰, else of 饰品_火焰, else 火焰. Keys
    /// can repeat, and callers tolerate that.
    /// </summary>
    private static string[] 生成词条查找键(string 词条名)
    {
        string 原始 = 词条名 != null ? 词条名.Trim() : string.Empty;
        string 去掉前缀 = 去掉词条前缀(原始);

        string 显示名 = I2.Loc.LocalizationManager.GetTranslation(原始, true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(显示名) || 显示名 == 原始)
        {
            显示名 = I2.Loc.LocalizationManager.GetTranslation("饰品_" + 去掉前缀, true, 0, true, false, null, null, true);
        }

        if (string.IsNullOrEmpty(显示名) || 显示名 == "饰品_" + 去掉前缀)
        {
            显示名 = 去掉前缀;
        }

        return new string[]
        {
            原始,
            去掉前缀,
            "饰品_" + 去掉前缀,
            "副手_" + 去掉前缀,
            "词条_" + 去掉前缀,
            "武器词条_" + 去掉前缀,
            显示名
        };
    }

    /// <summary>
    /// Builds the 必出 index and its prefab index from equipment initial affixes. Sources are the
    /// inspector lists, 装备管理, every non-诸神黄昏 scene's full drop list, five fixed prefabs from 外域管理,
    /// and any cached page lists. It also clears the affix groups and origin cache, which depend on
    /// it.
    /// </summary>
    private Dictionary<string, List<string>> 确保词条必出出处索引()
    {
        if (词条必出出处索引 != null)
        {
            return 词条必出出处索引;
        }

        // The flag and the shared drop index are reset in finally even if a registration throws.
        正在构建词条必出索引 = true;
        try
        {
            确保词条掉落索引();
            词条必出出处索引 = new Dictionary<string, List<string>>(System.StringComparer.Ordinal);
            词条必出预制体索引 = new Dictionary<string, GameObject>(System.StringComparer.Ordinal);
            缓存词条图鉴分组 = null;
            词条产地缓存 = null;

            // 构建本次的装备掉落索引，随后各装备表登记会复用它。
            本次词条必出装备掉落索引 = 掉落信息服务.构建装备掉落索引(掉率管理);

            // Registration order matters for the prefab index, where the first object registered
            // under a key stays. Origin lists instead accumulate entries from every source.
            登记图鉴base表初始词条(武器表);
            登记图鉴base表初始词条(饰品表);
            登记装备管理初始词条();
            登记各副本完整装备池初始词条();
            登记外域专属武器初始词条();

            if (缓存武器图鉴表 != null)
            {
                登记装备表初始词条(缓存武器图鉴表);
            }

            if (缓存饰品图鉴表 != null)
            {
                登记装备表初始词条(缓存饰品图鉴表);
            }
        }
        finally
        {
            本次词条必出装备掉落索引 = null;
            正在构建词条必出索引 = false;
        }

        return 词条必出出处索引;
    }

    /// <summary>
    /// Passes each scene as the fallback, so its affixes are registered under that scene even when
    /// the drop index finds none.
    /// </summary>
    private void 登记各副本完整装备池初始词条()
    {
        System.Array 场景枚举 = System.Enum.GetValues(typeof(战斗画面.场景));
        for (int i = 0; i < 场景枚举.Length; i++)
        {
            战斗画面.场景 场景 = (战斗画面.场景)场景枚举.GetValue(i);
            if (外域管理.是诸神黄昏场景(场景))
            {
                continue;
            }

            List<EquipBase> 装备列表 = 掉落信息服务.获取场景装备掉落列表(场景, 掉率管理);
            if (装备列表 == null || 装备列表.Count <= 0)
            {
                continue;
            }

            List<GameObject> 转换 = new List<GameObject>(装备列表.Count);
            for (int j = 0; j < 装备列表.Count; j++)
            {
                if (装备列表[j] != null)
                {
                    转换.Add(装备列表[j].gameObject);
                }
            }

            登记装备表初始词条(转换, 场景);
        }
    }

    /// <summary>
    /// Registers five prefabs from 外域管理.Instance, each with a fixed fallback scene; nothing happens
    /// if that instance is null.
    /// </summary>
    private void 登记外域专属武器初始词条()
    {
        外域管理 外域 = 外域管理.Instance;
        if (外域 == null)
        {
            return;
        }

        登记单件装备初始词条(外域.玲珑塔预制体, 战斗画面.场景.南天门);
        登记单件装备初始词条(外域.如意金箍棒预制体, 战斗画面.场景.花果山);
        登记单件装备初始词条(外域.三尖两刃刀预制体, 战斗画面.场景.南天门);
        登记单件装备初始词条(外域.九环锡杖预制体, 战斗画面.场景.南天门);
        登记单件装备初始词条(外域.拂尘预制体, 战斗画面.场景.花果山);
    }

    /// <summary>
    /// Wraps one prefab in a list so it goes through the same registration as the tables.
    /// </summary>
    private void 登记单件装备初始词条(GameObject 预制体, 战斗画面.场景? 保底场景 = null)
    {
        if (预制体 == null)
        {
            return;
        }

        List<GameObject> 单 = new List<GameObject> { 预制体 };
        登记装备表初始词条(单, 保底场景);
    }

    /// <summary>
    /// Converts inspector entries to their prefabs and registers them without a fallback scene.
    /// </summary>
    private void 登记图鉴base表初始词条(List<图鉴base> 表)
    {
        if (表 == null)
        {
            return;
        }

        List<GameObject> 转换 = new List<GameObject>();
        for (int i = 0; i < 表.Count; i++)
        {
            if (表[i] != null && 表[i].对应物 != null)
            {
                转换.Add(表[i].对应物);
            }
        }

        登记装备表初始词条(转换);
    }

    /// <summary>
    /// Collects every equipment with an 初始词条 from 装备管理's public List&lt;EquipBase&gt; fields, found
    /// by reflection.
    /// </summary>
    private void 登记装备管理初始词条()
    {
        装备管理 装备管理 = 掉率管理 != null ? 掉率管理.装备管理 : null;
        if (装备管理 == null)
        {
            return;
        }

        System.Reflection.FieldInfo[] 字段 = 装备管理.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        List<GameObject> 装备对象 = new List<GameObject>();

        for (int i = 0; i < 字段.Length; i++)
        {
            if (字段[i].FieldType != typeof(List<EquipBase>))
            {
                continue;
            }

            List<EquipBase> 装备列表 = 字段[i].GetValue(装备管理) as List<EquipBase>;
            if (装备列表 == null)
            {
                continue;
            }

            for (int j = 0; j < 装备列表.Count; j++)
            {
                EquipBase 装备 = 装备列表[j];
                if (装备 == null || 装备.初始词条 == null)
                {
                    continue;
                }

                装备对象.Add(装备.gameObject);
            }
        }

        登记装备表初始词条(装备对象);
    }

    /// <summary>
    /// For each equipment that has an initial affix and is not in an unopened set, records the
    /// affix under its drop scenes and the fallback scene. If origin text results, it also records
    /// the affix object and maps the affix, equipment and prefab names to that origin.
    /// </summary>
    private void 登记装备表初始词条(List<GameObject> 装备表, 战斗画面.场景? 保底场景 = null)
    {
        if (装备表 == null)
        {
            return;
        }

        for (int i = 0; i < 装备表.Count; i++)
        {
            GameObject 装备对象 = 装备表[i];
            if (装备对象 == null)
            {
                continue;
            }

            EquipBase 装备 = 装备对象.GetComponent<EquipBase>();
            if (装备 == null || 是未开放套装(装备.套装))
            {
                continue;
            }

            词条base 词条 = 装备.初始词条 != null ? 装备.初始词条.GetComponent<词条base>() : null;
            if (词条 == null || string.IsNullOrWhiteSpace(词条.词条名称))
            {
                continue;
            }

            // Uses the drop index built for this pass when present; otherwise 掉落信息服务 is asked
            // directly.
            List<战斗画面.场景> 场景列表 = 本次词条必出装备掉落索引 != null
                ? 本次词条必出装备掉落索引.获取装备掉落场景(装备)
                : 掉落信息服务.获取装备掉落场景(装备, 掉率管理);
            // 必出词条映射不得把诸神黄昏场景写进产地文本
            场景列表?.RemoveAll(外域管理.是诸神黄昏场景);
            if (场景列表 != null)
            {
                for (int j = 0; j < 场景列表.Count; j++)
                {
                    if (外域管理.是诸神黄昏场景(场景列表[j]))
                    {
                        continue;
                    }
                    登记词条名到场景(词条.词条名称, 场景列表[j]);
                }
            }

            // 某些共享武器词条（如「千斤坠」）会同时出现在规则神殿池和某个副本池。
            // 旧逻辑只会把词条对象登记成「可获得词条」，却不会反向建立
            // 「词条名 -> 场景」索引，图鉴页因此在搜索时能看到词条，
            // 但产地会退回「所有副本 / 准确出处缺失」。
            // 这里按最终装备掉落结果再补一次词条名到场景的映射，
            // 确保池子类词条的子项搜索能稳定绑定到正确场景。
            if (保底场景.HasValue && !外域管理.是诸神黄昏场景(保底场景.Value))
            {
                登记词条名到场景(词条.词条名称, 保底场景.Value);
            }

            // Origin text comes from the drop scenes. When it is blank, the fallback scene's
            // display name or enum name is used; without either, nothing further is registered for
            // this item.
            string 出处 = 掉落信息服务.生成装备掉落出处文本(装备, 场景列表, null);
            if (string.IsNullOrWhiteSpace(出处))
            {
                if (保底场景.HasValue)
                {
                    出处 = 掉落信息服务.获取场景显示名(保底场景.Value);
                    if (string.IsNullOrWhiteSpace(出处))
                    {
                        出处 = 保底场景.Value.ToString();
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(出处))
            {
                // 同步登记词条物体，供图鉴词条列表补齐全局池/场景池之外的必出词条
                GameObject 词条物体 = 装备.初始词条 != null ? 装备.初始词条 : 词条.gameObject;
                登记必出预制体(词条.词条名称, 词条物体);

                // Three key families point to the same origin, so a lookup by affix name,
                // equipment name or prefab name all hit.
                登记必出键(词条.词条名称, 出处);
                if (!string.IsNullOrWhiteSpace(装备.装备名字))
                {
                    登记必出键(装备.装备名字, 出处);
                }
                if (!string.IsNullOrWhiteSpace(装备对象.name))
                {
                    登记必出键(装备对象.name, 出处);
                }
            }
        }
    }

    /// <summary>
    /// Adds a scene under the trimmed name, creating the index if absent and skipping duplicate
    /// scenes.
    /// </summary>
    private void 登记词条名到场景(string 词条名, 战斗画面.场景 场景)
    {
        if (string.IsNullOrWhiteSpace(词条名))
        {
            return;
        }

        if (词条场景名索引 == null)
        {
            词条场景名索引 = new Dictionary<string, List<战斗画面.场景>>(System.StringComparer.Ordinal);
        }

        string 键 = 词条名.Trim();
        List<战斗画面.场景> 场景列表;
        if (!词条场景名索引.TryGetValue(键, out 场景列表))
        {
            场景列表 = new List<战斗画面.场景>();
            词条场景名索引[键] = 场景列表;
        }

        if (!场景列表.Contains(场景))
        {
            场景列表.Add(场景);
        }
    }

    /// <summary>
    /// Registers the object under every key variant, keeping whatever object a key already holds.
    /// </summary>
    private void 登记必出预制体(string 词条名, GameObject 词条物体)
    {
        if (string.IsNullOrWhiteSpace(词条名) || 词条物体 == null || 词条必出预制体索引 == null)
        {
            return;
        }

        string[] 查找键 = 生成词条查找键(词条名);
        for (int i = 0; i < 查找键.Length; i++)
        {
            string 键 = 查找键[i];
            if (string.IsNullOrWhiteSpace(键))
            {
                continue;
            }

            if (!词条必出预制体索引.ContainsKey(键))
            {
                词条必出预制体索引[键] = 词条物体;
            }
        }
    }

    /// <summary>
    /// Adds each origin fragment, split the same way as 追加出处片段, to the list of every key variant of
    /// the name, skipping fragments already present.
    /// </summary>
    private void 登记必出键(string 原始键, string 装备出处)
    {
        if (string.IsNullOrWhiteSpace(原始键) || string.IsNullOrWhiteSpace(装备出处) || 词条必出出处索引 == null)
        {
            return;
        }

        string[] 查找键 = 生成词条查找键(原始键);
        for (int i = 0; i < 查找键.Length; i++)
        {
            string 键 = 查找键[i];
            if (string.IsNullOrWhiteSpace(键))
            {
                continue;
            }

            List<string> 列表;
            if (!词条必出出处索引.TryGetValue(键, out 列表))
            {
                列表 = new List<string>();
                词条必出出处索引[键] = 列表;
            }

            string[] 分段 = 装备出处.Split(new char[] { ',', '，', '/', '、' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int j = 0; j < 分段.Length; j++)
            {
                string 片段 = 分段[j].Trim();
                if (string.IsNullOrEmpty(片段))
                {
                    continue;
                }

                if (!列表.Contains(片段))
                {
                    列表.Add(片段);
                }
            }
        }
    }

    /// <summary>
    /// Builds one affix text row. It holds the translated name with a 【唯一】 suffix for unique
    /// affixes and a background colored by category. It also stores the original colors for
    /// restoring after greying, the next order number, and the origin and search text.
    /// </summary>
    public void 刷新武器词条项(词条base 词条, string 左边文案, Color 边框颜色)
    {
        纯文字项 纯文本 = 取出纯文字项();
        确保滚轮转发(纯文本 != null ? 纯文本.gameObject : null);
        纯文本.对应物 = 词条.gameObject;

        // 词条图鉴只保留中间完整文本（词条名 + 可获得途径）
        if (纯文本.居中文本 != null)
        {
            纯文本.居中文本.gameObject.SetActive(true);
        }

        if (纯文本.居左文本 != null)
        {
            纯文本.居左文本.gameObject.SetActive(false);
        }

        if (纯文本.居右文本 != null)
        {
            纯文本.居右文本.gameObject.SetActive(false);
        }

        string 词条名 = 词条.词条名称;
        string 中间文本 = I2.Loc.LocalizationManager.GetTranslation(
            词条名,
            true,
            0,
            true,
            false,
            null,
            null,
            true
        );

        if (EquipBase.是唯一词条名称(词条名))
        {
            string 唯一词 = I2.Loc.LocalizationManager.GetTranslation("唯一", true, 0, true, false, null, null, true);
            if (string.IsNullOrWhiteSpace(唯一词))
            {
                唯一词 = "唯一";
            }

            中间文本 = 中间文本 + "【" + 唯一词 + "】";
        }

        if (纯文本.居中文本 != null)
        {
            纯文本.居中文本.text = 中间文本;
            // The text's starting color is saved so 设置词条项全图外观 can restore it after greying.
            纯文本.图鉴文本原色 = 纯文本.居中文本.color;
        }

        Image 图片 = 纯文本.GetComponent<Image>();
        if (图片 != null)
        {
            图片.material = null;
            图片.color = 边框颜色;
        }

        纯文本.图鉴边框原色 = 边框颜色;
        // Post-increment, so the first row of a fill gets 0.
        纯文本.图鉴列表序号 = 词条图鉴填充序号++;
        string 完整产地 = 获取词条产地文本(词条.gameObject);
        纯文本.图鉴完整产地文本 = 完整产地;
        // Both origin fields get the full text. The scene filter overwrites 图鉴产地文本, and 还原词条完整产地
        // copies the full text back.
        纯文本.图鉴产地文本 = 完整产地;
        纯文本.图鉴搜索文本 = 构建词条搜索文本(词条, 中间文本, 左边文案, 完整产地);
    }

    // 技能
    public void click_刷新技能图鉴()
    {
        // Lists each skill name once across all professions, collecting every profession that has
        // it for the profession filter. Search is off and the side list shows professions.
        取消图鉴填充();
        清理图鉴表();
        设置筛选搜索显示(false);
        设置侧边筛选显示(侧边筛选模式.职业);
        切换(false);
        技能_图标.material = 菜单_发光;

        // 聚合集合（按技能名聚合同一技能的多个职业）
        Dictionary<string, 技能聚合> 聚合表 = new Dictionary<string, 技能聚合>();

        var 枚举值 = System.Enum.GetValues(typeof(character.职业));
        foreach (character.职业 职业值 in 枚举值)
        {
            Dictionary<string, List<GameObject>> 完整技能表 = null;
            try
            {
                // A profession whose table lookup throws is skipped.
                完整技能表 = 技能管理.获得职业完整技能表(职业值);
            }
            catch { continue; }

            if (完整技能表 == null)
            {
                continue;
            }

            var 这个职业的普攻 = 完整技能表.ContainsKey("普通攻击") ? 完整技能表["普通攻击"] : null;
            var 这个职业的战技 = 完整技能表.ContainsKey("战技") ? 完整技能表["战技"] : null;
            var 这个职业的终结技 = 完整技能表.ContainsKey("终结技") ? 完整技能表["终结技"] : null;
            var 这个职业的被动 = 完整技能表.ContainsKey("被动技能") ? 完整技能表["被动技能"] : null;

            // Professions with no skills in any of the four lists are skipped.
            if ((这个职业的普攻 != null ? 这个职业的普攻.Count : 0)
                + (这个职业的战技 != null ? 这个职业的战技.Count : 0)
                + (这个职业的终结技 != null ? 这个职业的终结技.Count : 0)
                + (这个职业的被动 != null ? 这个职业的被动.Count : 0) == 0)
            {
                continue;
            }

            if (这个职业的普攻 != null && 这个职业的普攻.Count > 0)
            {
                foreach (GameObject 技能go in 这个职业的普攻)
                {
                    if (!技能go) continue;
                    SkillBase 技能组件当前 = 技能go.GetComponent<SkillBase>();
                    var 被动当前 = 技能go.GetComponent<被动技能>();
                    // Name precedence is SkillBase.技能名, then 被动技能.技能名字, then the object name; an
                    // empty name skips the skill.
                    string 名称 = 技能组件当前 != null ? 技能组件当前.技能名 :
                                  (被动当前 != null ? 被动当前.技能名字 : 技能go.name);
                    if (string.IsNullOrEmpty(名称)) continue;
                    // The first sighting fixes object, category and icon; later professions and
                    // lists only add their profession to 职业集.
                    if (!聚合表.ContainsKey(名称))
                    {
                        聚合表[名称] = new 技能聚合 {
                            对象 = 技能go,
                            类别 = "普通攻击",
                            图标 = 技能组件当前 != null ? 技能组件当前.icon : (被动当前 != null ? 被动当前.icon : null)
                        };
                    }
                    聚合表[名称].职业集.Add(职业值);
                }
            }

            if (这个职业的战技 != null && 这个职业的战技.Count > 0)
            {
                foreach (GameObject 技能go in 这个职业的战技)
                {
                    if (!技能go) continue;
                    SkillBase 技能组件当前 = 技能go.GetComponent<SkillBase>();
                    var 被动当前 = 技能go.GetComponent<被动技能>();
                    string 名称 = 技能组件当前 != null ? 技能组件当前.技能名 :
                                  (被动当前 != null ? 被动当前.技能名字 : 技能go.name);
                    if (string.IsNullOrEmpty(名称)) continue;
                    if (!聚合表.ContainsKey(名称))
                    {
                        聚合表[名称] = new 技能聚合 {
                            对象 = 技能go,
                            类别 = "战技",
                            图标 = 技能组件当前 != null ? 技能组件当前.icon : (被动当前 != null ? 被动当前.icon : null)
                        };
                    }
                    聚合表[名称].职业集.Add(职业值);
                }
            }

            if (这个职业的终结技 != null && 这个职业的终结技.Count > 0)
            {
                foreach (GameObject 技能go in 这个职业的终结技)
                {
                    if (!技能go) continue;
                    SkillBase 技能组件当前 = 技能go.GetComponent<SkillBase>();
                    var 被动当前 = 技能go.GetComponent<被动技能>();
                    string 名称 = 技能组件当前 != null ? 技能组件当前.技能名 :
                                  (被动当前 != null ? 被动当前.技能名字 : 技能go.name);
                    if (string.IsNullOrEmpty(名称)) continue;
                    if (!聚合表.ContainsKey(名称))
                    {
                        聚合表[名称] = new 技能聚合 {
                            对象 = 技能go,
                            类别 = "终结技",
                            图标 = 技能组件当前 != null ? 技能组件当前.icon : (被动当前 != null ? 被动当前.icon : null)
                        };
                    }
                    聚合表[名称].职业集.Add(职业值);
                }
            }

            if (这个职业的被动 != null && 这个职业的被动.Count > 0)
            {
                foreach (GameObject 技能go in 这个职业的被动)
                {
                    if (!技能go) continue;
                    SkillBase 技能组件当前 = 技能go.GetComponent<SkillBase>();
                    var 被动当前 = 技能go.GetComponent<被动技能>();
                    string 名称 = 技能组件当前 != null ? 技能组件当前.技能名 :
                                  (被动当前 != null ? 被动当前.技能名字 : 技能go.name);
                    if (string.IsNullOrEmpty(名称)) continue;
                    if (!聚合表.ContainsKey(名称))
                    {
                        聚合表[名称] = new 技能聚合 {
                            对象 = 技能go,
                            类别 = "被动",
                            图标 = 技能组件当前 != null ? 技能组件当前.icon : (被动当前 != null ? 被动当前.icon : null)
                        };
                    }
                    聚合表[名称].职业集.Add(职业值);
                }
            }
        }

        // 按聚合结果创建图鉴项
        foreach (KeyValuePair<string, 技能聚合> kv in 聚合表)
        {
            技能聚合 项 = kv.Value;
            Sprite 图标 = 项.图标;

            图鉴项 图鉴 = 取出图鉴项();
            if (图鉴 != null && 图鉴.gameObject.GetComponent<新功能.通用.ForwardScrollToParent>() == null)
            {
                图鉴.gameObject.AddComponent<新功能.通用.ForwardScrollToParent>();
            }
            图鉴.对应物 = 项.对象;
            图鉴.技能类别 = 项.类别;
            // The profession set is copied into the list that 匹配侧边筛选 reads.
            图鉴.适配职业 = new List<character.职业>(项.职业集);

            // A missing icon shows the question mark but leaves the icon image active.
            if (图标 != null)
            {
                图鉴.icon.sprite = 图标;
            }
            else if (图鉴.问号)
            {
                图鉴.问号.SetActive(true);
            }
        }

        审计技能图鉴本地化缺失(聚合表);
        刷新容器布局();
    }

    /// <summary>
    /// Lists forging materials, then gems, from 锻造材料管理, skipping null entries; each goes through
    /// 创建锻造材料图鉴项.
    /// </summary>
    public void click_刷新锻造材料图鉴()
    {
        取消图鉴填充();
        清理图鉴表();
        设置筛选搜索显示(false);
        设置侧边筛选显示(侧边筛选模式.无);
        切换(false);
        镶嵌材料_图标.material = 菜单_发光;

        if (锻造材料管理 == null)
        {
            return;
        }

        // 合并锻造材料和宝石列表
        List<GameObject> 合并列表 = new List<GameObject>();
        if (锻造材料管理.锻造材料池 != null)
        {
            合并列表.AddRange(锻造材料管理.锻造材料池);
        }
        if (锻造材料管理.宝石池 != null)
        {
            合并列表.AddRange(锻造材料管理.宝石池);
        }

        if (合并列表.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < 合并列表.Count; i++)
        {
            GameObject 材料对象 = 合并列表[i];
            if (材料对象 == null)
            {
                continue;
            }

            创建锻造材料图鉴项(材料对象);
        }

        刷新容器布局();
    }

    /// <summary>
    /// One entry per profession enum value, with the icon from 层级.Instance.获取图标 when that instance
    /// exists and the question mark otherwise.
    /// </summary>
    public void click_刷新职业图鉴()
    {
        取消图鉴填充();
        清理图鉴表();
        设置筛选搜索显示(false);
        设置侧边筛选显示(侧边筛选模式.无);
        切换(false);
        职业_图标.material = 菜单_发光;

        var 枚举值 = System.Enum.GetValues(typeof(character.职业));
        foreach (character.职业 职业 in 枚举值)
        {
            Sprite 图标 = 层级.Instance != null ? 层级.Instance.获取图标(职业) : null;
            图鉴项 图鉴 = 取出图鉴项();
            if (图鉴 != null && 图鉴.gameObject.GetComponent<新功能.通用.ForwardScrollToParent>() == null)
            {
                图鉴.gameObject.AddComponent<新功能.通用.ForwardScrollToParent>();
            }
            图鉴.对应职业 = 职业;
            图鉴.是职业项 = true;

            if (图标 != null)
            {
                图鉴.icon.sprite = 图标;
                if (图鉴.问号)
                {
                    图鉴.问号.SetActive(false);
                }
            }
            else
            {
                if (图鉴.问号)
                {
                    图鉴.问号.SetActive(true);
                }
                图鉴.icon.gameObject.SetActive(false);
            }
        }

        刷新容器布局();
    }

    /// <summary>
    /// Makes the container size itself to its rows so the scroll view can scroll, and rebuilds the
    /// layout immediately. It then toggles the grid, scrolls to the top and, unless told otherwise,
    /// reapplies active filters.
    /// </summary>
    private void 刷新容器布局(bool 应用筛选 = true)
    {
        if (图鉴容器 == null)
        {
            return;
        }

        确保图鉴滚动可用();

        ContentSizeFitter 自适应器 = 图鉴容器.GetComponent<ContentSizeFitter>();
        if (自适应器 == null)
        {
            自适应器 = 图鉴容器.gameObject.AddComponent<ContentSizeFitter>();
        }
        // PreferredSize makes the content height follow the rows.
        自适应器.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        LayoutRebuilder.ForceRebuildLayoutImmediate(图鉴容器.GetComponent<RectTransform>());

        GridLayoutGroup 网格布局 = 图鉴容器.GetComponent<GridLayoutGroup>();
        if (网格布局 != null)
        {
            // Disabling and re-enabling the grid forces it to reposition its children.
            网格布局.enabled = false;
            网格布局.enabled = true;
        }

        if (图鉴滚动视图 != null)
        {
            图鉴滚动视图.verticalNormalizedPosition = 1f;
        }
        if (滑条 != null)
        {
            滑条.value = 1f;
        }

        // 切换分类/异步重建后，旧筛选状态可能遗留成「全灰」或错位；有筛选约束时立刻重算一遍
        if (应用筛选 && 当前有筛选约束())
        {
            应用侧边与搜索筛选();
        }
    }

    /// <summary>
    /// True when a side selection is active for the current mode, or when the search page has
    /// non-blank input.
    /// </summary>
    private bool 当前有筛选约束()
    {
        if (当前侧边模式 == 侧边筛选模式.职业 && 当前筛选职业.HasValue)
        {
            return true;
        }
        if (当前侧边模式 == 侧边筛选模式.副本 && 当前筛选场景.HasValue)
        {
            return true;
        }
        if (当前页需要搜索 && 筛选输入框 != null && !string.IsNullOrWhiteSpace(筛选输入框.text))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Falls back to a child named 筛选, then its child 输入框, then any TMP_InputField under it,
    /// inactive ones included.
    /// </summary>
    private void 确保筛选引用()
    {
        if (筛选根 == null)
        {
            Transform 查找 = transform.Find("筛选");
            if (查找 != null)
            {
                筛选根 = 查找.gameObject;
            }
        }

        if (筛选输入框 == null && 筛选根 != null)
        {
            Transform 输入子项 = 筛选根.transform.Find("输入框");
            if (输入子项 != null)
            {
                筛选输入框 = 输入子项.GetComponent<TMPro.TMP_InputField>();
            }

            if (筛选输入框 == null)
            {
                筛选输入框 = 筛选根.GetComponentInChildren<TMPro.TMP_InputField>(true);
            }
        }
    }

    /// <summary>
    /// Removing each listener before adding it keeps repeated calls from stacking handlers. A child
    /// named icon on the input gets a Button that reapplies the current text.
    /// </summary>
    private void 绑定图鉴搜索()
    {
        确保筛选引用();
        if (筛选输入框 == null)
        {
            return;
        }

        筛选输入框.onValueChanged.RemoveListener(当搜索文本变化);
        筛选输入框.onValueChanged.AddListener(当搜索文本变化);
        筛选输入框.onEndEdit.RemoveListener(当搜索文本变化);
        筛选输入框.onEndEdit.AddListener(当搜索文本变化);
        筛选输入框.onSubmit.RemoveListener(当搜索文本变化);
        筛选输入框.onSubmit.AddListener(当搜索文本变化);

        Transform 搜索按钮Tf = 筛选输入框.transform.Find("icon");
        if (搜索按钮Tf != null)
        {
            Button 按钮 = 搜索按钮Tf.GetComponent<Button>();
            if (按钮 == null)
            {
                按钮 = 搜索按钮Tf.gameObject.AddComponent<Button>();
            }
            按钮.onClick.RemoveListener(点击搜索按钮);
            按钮.onClick.AddListener(点击搜索按钮);
        }
    }

    /// <summary>
    /// Stores the text so Update does not reapply it, then filters.
    /// </summary>
    private void 当搜索文本变化(string 新文本)
    {
        上次搜索原文 = 新文本 ?? string.Empty;
        应用图鉴搜索(上次搜索原文);
    }

    private void 点击搜索按钮()
    {
        if (筛选输入框 != null)
        {
            当搜索文本变化(筛选输入框.text);
        }
    }

    /// <summary>
    /// Shows or hides the search root, binds listeners when shown, and clears the text without
    /// firing change events.
    /// </summary>
    private void 设置筛选搜索显示(bool 需要搜索)
    {
        当前页需要搜索 = 需要搜索;
        确保筛选引用();

        if (筛选根 != null)
        {
            筛选根.SetActive(需要搜索);
            if (需要搜索)
            {
                // Moving it to the last sibling draws it above the panel's other children.
                筛选根.transform.SetAsLastSibling();
            }
        }

        if (需要搜索)
        {
            绑定图鉴搜索();
        }

        上次搜索原文 = string.Empty;
        if (筛选输入框 != null)
        {
            筛选输入框.SetTextWithoutNotify(string.Empty);
        }
    }

    private void 确保职业筛选引用()
    {
        if (职业筛选根 == null)
        {
            Transform 查找 = transform.Find("职业筛选框");
            if (查找 != null)
            {
                职业筛选根 = 查找.gameObject;
            }
        }
    }

    /// <summary>
    /// Buttons live under Scroll View/Viewport/Content of the side root, or else under the first
    /// VerticalLayoutGroup found below it.
    /// </summary>
    private Transform 获取侧边筛选按钮容器()
    {
        确保职业筛选引用();
        if (职业筛选根 == null)
        {
            return null;
        }

        Transform 查找 = 职业筛选根.transform.Find("Scroll View/Viewport/Content");
        if (查找 != null)
        {
            return 查找;
        }

        VerticalLayoutGroup 布局 = 职业筛选根.GetComponentInChildren<VerticalLayoutGroup>(true);
        return 布局 != null ? 布局.transform : null;
    }

    private void 确保侧边筛选按钮模板()
    {
        if (侧边筛选按钮模板 != null)
        {
            return;
        }

        确保职业筛选引用();
        Transform 容器 = 获取侧边筛选按钮容器();
        if (容器 == null || 容器.childCount <= 0 || 职业筛选根 == null)
        {
            return;
        }

        // 模板必须克隆侧边栏既有外观，避免技能/词条页出现单调的浅蓝按钮
        侧边筛选按钮模板 = Instantiate(容器.GetChild(0).gameObject, 职业筛选根.transform);
        侧边筛选按钮模板.name = "按钮模板";
        侧边筛选按钮模板.SetActive(false);
    }

    /// <summary>
    /// Stores the mode and clears the selection that does not belong to it. When the list is shown,
    /// it makes sure the buttons match the mode and tints the selected one.
    /// </summary>
    private void 设置侧边筛选显示(侧边筛选模式 模式)
    {
        当前侧边模式 = 模式;
        确保职业筛选引用();

        if (模式 == 侧边筛选模式.无)
        {
            当前筛选职业 = null;
            当前筛选场景 = null;
        }
        else if (模式 == 侧边筛选模式.职业)
        {
            当前筛选场景 = null;
        }
        else if (模式 == 侧边筛选模式.副本)
        {
            当前筛选职业 = null;
        }

        if (职业筛选根 != null)
        {
            bool 展示 = 模式 != 侧边筛选模式.无;
            职业筛选根.SetActive(展示);
            if (展示)
            {
                职业筛选根.transform.SetAsLastSibling();
                确保侧边筛选按钮(模式);
                刷新侧边筛选按钮外观();
            }
        }
    }

    /// <summary>
    /// Rebuilds when needed, then rebinds click handlers on every button.
    /// </summary>
    private void 确保侧边筛选按钮(侧边筛选模式 模式)
    {
        if (模式 == 侧边筛选模式.无)
        {
            return;
        }

        确保侧边筛选按钮模板();
        Transform 容器 = 获取侧边筛选按钮容器();
        if (容器 == null || 侧边筛选按钮模板 == null)
        {
            return;
        }

        // 副本侧边筛选每次都重建，只保留图鉴侧边栏允许显示的场景
        bool 需要重建 = 侧边按钮内容模式 != 模式
            || 模式 == 侧边筛选模式.副本;

        if (需要重建)
        {
            重建侧边筛选按钮(容器, 模式);
            侧边按钮内容模式 = 模式;
        }

        绑定侧边筛选按钮();
    }

    /// <summary>
    /// 侧边栏是否列出该场景（诸神黄昏场景不列出）
    /// </summary>
    private static bool 图鉴侧边栏显示该场景(战斗画面.场景 场景)
    {
        return !外域管理.是诸神黄昏场景(场景);
    }

    /// <summary>
    /// Removes all buttons, then adds 全部 followed by one button per profession or per scene allowed
    /// in the side list. Button names are enum names, so the click handler can parse them back.
    /// </summary>
    private void 重建侧边筛选按钮(Transform 容器, 侧边筛选模式 模式)
    {
        List<GameObject> 待删除 = new List<GameObject>();
        for (int i = 0; i < 容器.childCount; i++)
        {
            待删除.Add(容器.GetChild(i).gameObject);
        }

        // 先脱离父级再销毁，否则布局组会在 Destroy 所在帧用已标记销毁的子项重排版
        容器.DetachChildren();

        for (int i = 0; i < 待删除.Count; i++)
        {
            if (Application.isPlaying)
            {
                Destroy(待删除[i]);
            }
            else
            {
                DestroyImmediate(待删除[i]);
            }
        }

        创建侧边筛选按钮(容器, "全部", "全部");

        if (模式 == 侧边筛选模式.职业)
        {
            var 枚举值 = System.Enum.GetValues(typeof(character.职业));
            foreach (character.职业 职业值 in 枚举值)
            {
                string 名称 = 职业值.ToString();
                创建侧边筛选按钮(容器, 名称, "职业_" + 名称);
            }
        }
        else if (模式 == 侧边筛选模式.副本)
        {
            var 场景枚举值 = System.Enum.GetValues(typeof(战斗画面.场景));
            foreach (战斗画面.场景 场景值 in 场景枚举值)
            {
                if (!图鉴侧边栏显示该场景(场景值))
                {
                    continue;
                }

                string 场景名 = 场景值.ToString();
                string 回退名 = 掉落信息服务.获取场景显示名(场景值);
                创建侧边筛选按钮(容器, 场景名, 获取场景本地化词条(场景值), 回退名);
            }
        }

        RectTransform 矩形 = 容器 as RectTransform;
        if (矩形 != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(矩形);
        }
    }

    /// <summary>
    /// Returns the first term among 地图_&lt;scene&gt;, &lt;scene&gt; and, for 规则神殿, 法则神殿 that has a
    /// real translation. If none does, 地图_&lt;scene&gt; is returned anyway.
    /// </summary>
    private static string 获取场景本地化词条(战斗画面.场景 场景)
    {
        string 场景名 = 场景.ToString();
        // 依次尝试「地图_场景名」、场景名；规则神殿额外尝试「法则神殿」
        string[] 候选词条 = 场景名 == "规则神殿"
            ? new string[] { "地图_" + 场景名, 场景名, "法则神殿" }
            : new string[] { "地图_" + 场景名, 场景名 };
        for (int i = 0; i < 候选词条.Length; i++)
        {
            string 文本 = I2.Loc.LocalizationManager.GetTranslation(
                候选词条[i], true, 0, true, false, null, null, true);
            if (!string.IsNullOrEmpty(文本) && 文本 != 候选词条[i])
            {
                return 候选词条[i];
            }
        }

        return "地图_" + 场景名;
    }

    /// <summary>
    /// Instantiates a template copy with a fixed height of 30. The shown text is the fallback text
    /// if given, else the term's translation, else the button name.
    /// </summary>
    private void 创建侧边筛选按钮(Transform 容器, string 按钮名, string 本地化词条, string 回退文本 = null)
    {
        GameObject 按钮 = Instantiate(侧边筛选按钮模板, 容器);
        按钮.name = 按钮名;
        按钮.SetActive(true);

        LayoutElement 布局 = 按钮.GetComponent<LayoutElement>();
        if (布局 == null)
        {
            布局 = 按钮.AddComponent<LayoutElement>();
        }
        布局.preferredHeight = 30f;
        布局.minHeight = 30f;
        布局.flexibleWidth = 1f;

        // For scene buttons the fallback is 掉落信息服务's display name, so it takes precedence over the
        // term.
        string 显示名 = !string.IsNullOrEmpty(回退文本) ? 回退文本 : null;
        if (string.IsNullOrEmpty(显示名))
        {
            显示名 = I2.Loc.LocalizationManager.GetTranslation(
                本地化词条, true, 0, true, false, null, null, true);
        }

        if (string.IsNullOrEmpty(显示名) || 显示名 == 本地化词条)
        {
            显示名 = 按钮名;
        }

        // 模板上原本的 Term 会把文本又改写回 Loc_Text 目标，所以这里同步覆盖词条和显示文本
        I2.Loc.Localize 本地化 = 按钮.GetComponentInChildren<I2.Loc.Localize>(true);
        if (本地化 != null)
        {
            本地化.Term = 本地化词条;
            本地化.OnLocalize(true);
        }

        TMPro.TextMeshProUGUI 文本组件 = 按钮.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        if (文本组件 != null)
        {
            文本组件.text = 显示名;
        }
    }

    /// <summary>
    /// Gives every child button a single click handler. The name is copied to a local so each
    /// lambda keeps its own button's name.
    /// </summary>
    private void 绑定侧边筛选按钮()
    {
        Transform 容器 = 获取侧边筛选按钮容器();
        if (容器 == null)
        {
            return;
        }

        for (int i = 0; i < 容器.childCount; i++)
        {
            Transform 子项 = 容器.GetChild(i);
            if (子项 == null)
            {
                continue;
            }

            Button 按钮 = 子项.GetComponent<Button>();
            if (按钮 == null)
            {
                continue;
            }

            string 按钮名 = 子项.name;
            按钮.onClick.RemoveAllListeners();
            按钮.onClick.AddListener(() => 点击侧边筛选按钮(按钮名));
        }
    }

    /// <summary>
    /// 全部 or an empty name clears both selections. Otherwise the name is parsed as a profession or
    /// scene for the current mode, and a name that does not parse changes nothing.
    /// </summary>
    private void 点击侧边筛选按钮(string 按钮名)
    {
        if (当前侧边模式 == 侧边筛选模式.无)
        {
            return;
        }

        if (string.IsNullOrEmpty(按钮名) || 按钮名 == "全部")
        {
            当前筛选职业 = null;
            当前筛选场景 = null;
        }
        else if (当前侧边模式 == 侧边筛选模式.职业)
        {
            character.职业 值;
            if (!System.Enum.TryParse(按钮名, out 值))
            {
                return;
            }
            当前筛选职业 = 值;
            当前筛选场景 = null;
        }
        else if (当前侧边模式 == 侧边筛选模式.副本)
        {
            战斗画面.场景 值;
            if (!System.Enum.TryParse(按钮名, out 值))
            {
                return;
            }
            当前筛选场景 = 值;
            当前筛选职业 = null;
        }
        else
        {
            return;
        }

        if (声音.Instance != null)
        {
            声音.Instance.播放UI按钮();
        }

        刷新侧边筛选按钮外观();
        应用侧边与搜索筛选();
    }

    /// <summary>
    /// The selected name is 全部 unless a selection matches the current mode; buttons whose name
    /// equals it get the highlight color.
    /// </summary>
    private void 刷新侧边筛选按钮外观()
    {
        Transform 容器 = 获取侧边筛选按钮容器();
        if (容器 == null)
        {
            return;
        }

        string 选中名 = "全部";
        if (当前侧边模式 == 侧边筛选模式.职业 && 当前筛选职业.HasValue)
        {
            选中名 = 当前筛选职业.Value.ToString();
        }
        else if (当前侧边模式 == 侧边筛选模式.副本 && 当前筛选场景.HasValue)
        {
            选中名 = 当前筛选场景.Value.ToString();
        }

        for (int i = 0; i < 容器.childCount; i++)
        {
            Transform 子项 = 容器.GetChild(i);
            if (子项 == null)
            {
                continue;
            }

            Image 背景 = 子项.GetComponent<Image>();
            if (背景 == null)
            {
                continue;
            }

            背景.color = 子项.name == 选中名 ? 侧边按钮选中色 : 侧边按钮默认色;
        }
    }

    /// <summary>侧边栏（职业/副本）筛选：命中则 true（可与搜索叠加）</summary>
    private bool 匹配侧边筛选(Transform 项)
    {
        if (项 == null)
        {
            return false;
        }

        // In profession mode with a selection, only icon entries whose 适配职业 contains it stay;
        // entries without that list are hidden.
        if (当前侧边模式 == 侧边筛选模式.职业)
        {
            if (!当前筛选职业.HasValue)
            {
                return true;
            }

            图鉴项 图鉴 = 项.GetComponent<图鉴项>();
            if (图鉴 == null || 图鉴.适配职业 == null)
            {
                return false;
            }
            return 图鉴.适配职业.Contains(当前筛选职业.Value);
        }

        if (当前侧边模式 == 侧边筛选模式.副本)
        {
            if (!当前筛选场景.HasValue)
            {
                return true;
            }
            return 词条项匹配场景(项, 当前筛选场景.Value);
        }

        return true;
    }

    /// <summary>
    /// Returns the current origin text, computing it from 对应物 and storing it when empty.
    /// </summary>
    private string 获取词条项产地(纯文字项 文字项)
    {
        if (文字项 == null)
        {
            return string.Empty;
        }

        if (!string.IsNullOrEmpty(文字项.图鉴产地文本))
        {
            return 文字项.图鉴产地文本;
        }

        if (文字项.对应物 != null)
        {
            文字项.图鉴产地文本 = 获取词条产地文本(文字项.对应物);
        }

        return 文字项.图鉴产地文本 ?? string.Empty;
    }

    /// <summary>
    /// Checks for the translated all-scenes label when one exists, then for the literal 所有副本.
    /// </summary>
    private static bool 产地是全图(string 产地)
    {
        if (string.IsNullOrEmpty(产地))
        {
            return false;
        }

        string 全图标签 = I2.Loc.LocalizationManager.GetTranslation(
            "图鉴_所有副本",
            true,
            0,
            true,
            false,
            null,
            null,
            true
        );

        if (!string.IsNullOrEmpty(全图标签)
            && 全图标签 != "图鉴_所有副本"
            && 产地.IndexOf(全图标签, System.StringComparison.Ordinal) >= 0)
        {
            return true;
        }

        return 产地.IndexOf("所有副本", System.StringComparison.Ordinal) >= 0;
    }

    /// <summary>
    /// True if the origin text contains the scene's display name, its enum name, or 法则神殿 for 规则神殿,
    /// using plain substring checks.
    /// </summary>
    private static bool 产地匹配本场景(string 产地, 战斗画面.场景 场景)
    {
        if (string.IsNullOrEmpty(产地))
        {
            return false;
        }

        string 本场景名 = 掉落信息服务.获取场景显示名(场景);
        if (!string.IsNullOrEmpty(本场景名) && 产地.IndexOf(本场景名, System.StringComparison.Ordinal) >= 0)
        {
            return true;
        }

        string 枚举名 = 场景.ToString();
        if (产地.IndexOf(枚举名, System.StringComparison.Ordinal) >= 0)
        {
            return true;
        }

        if (枚举名 == "规则神殿" && 产地.IndexOf("法则神殿", System.StringComparison.Ordinal) >= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Affix name of the row's target, or the target's object name.
    /// </summary>
    private static string 提取项词条名(纯文字项 文字项)
    {
        if (文字项 == null || 文字项.对应物 == null)
        {
            return null;
        }

        词条base 词条 = 文字项.对应物.GetComponent<词条base>();
        if (词条 != null && !string.IsNullOrWhiteSpace(词条.词条名称))
        {
            return 词条.词条名称;
        }

        return 文字项.对应物.name;
    }

    /// <summary>
    /// 副本侧边筛选：
    /// 本场景只保留该场景词条 + 全图词条 + 「所有副本」显示名；其它场景掉落从结果中消失。
    /// </summary>
    private bool 词条项匹配场景(Transform 项, 战斗画面.场景 场景)
    {
        纯文字项 文字项 = 项.GetComponent<纯文字项>();
        if (文字项 == null)
        {
            return false;
        }

        string 词条名 = 提取项词条名(文字项);
        GameObject 对象引用 = 文字项.对应物;
        // Checks go from index data to text: scene membership, then global status, then substring
        // tests on the origin text.
        if (词条是否属于场景(词条名, 对象引用, 场景))
        {
            return true;
        }

        if (词条是否全局(词条名, 对象引用))
        {
            return true;
        }

        string 产地 = 获取词条项产地(文字项);
        return 产地匹配本场景(产地, 场景) || 产地是全图(产地);
    }

    /// <summary>
    /// Weight 0 marks affixes of the chosen scene, 1 marks global or all-scenes affixes, and 2
    /// marks the rest. 应用副本筛选排序与外观 hides weight 2 and greys weight 1.
    /// </summary>
    private int 获取词条副本筛选权重(纯文字项 项, 战斗画面.场景 场景)
    {
        string 词条名 = 提取项词条名(项);
        GameObject 对象引用 = 项 != null ? 项.对应物 : null;

        if (词条是否属于场景(词条名, 对象引用, 场景))
        {
            return 0;
        }

        string 产地 = 获取词条项产地(项);
        if (产地匹配本场景(产地, 场景))
        {
            return 0;
        }

        if (词条是否全局(词条名, 对象引用) || 产地是全图(产地))
        {
            return 1;
        }

        return 2;
    }

    /// <summary>
    /// Uses 图标_灰色 when assigned; otherwise builds a material from the first shader found and, when
    /// it has _GreyscaleBlend, turns on full greyscale. Returns null if neither shader is found.
    /// </summary>
    private Material 确保词条全图灰色材质()
    {
        if (图标_灰色 != null)
        {
            return 图标_灰色;
        }

        Shader 可用灰色着色器 = Shader.Find("AllIn1SpriteShader/AllIn1SpriteShaderUiMask");
        if (可用灰色着色器 == null)
        {
            可用灰色着色器 = Shader.Find("UI/Default");
        }

        if (可用灰色着色器 == null)
        {
            return null;
        }

        图标_灰色 = new Material(可用灰色着色器);
        if (图标_灰色.HasProperty("_GreyscaleBlend"))
        {
            图标_灰色.EnableKeyword("GREYSCALE_ON");
            图标_灰色.SetFloat("_GreyscaleBlend", 1f);
        }

        return 图标_灰色;
    }

    /// <summary>
    /// Grey mode puts the greyscale material on the background and dims the text to 75% of its
    /// average channel; white text (1, 1, 1) becomes 0.75 on each channel. Normal mode restores the
    /// saved colors and clears the material.
    /// </summary>
    private void 设置词条项全图外观(纯文字项 项, bool 全图)
    {
        if (项 == null)
        {
            return;
        }

        Image 背景 = 项.GetComponent<Image>();
        if (背景 != null)
        {
            背景.material = 全图 ? 确保词条全图灰色材质() : null;
            背景.color = 项.图鉴边框原色;
        }

        if (项.居中文本 != null)
        {
            if (全图)
            {
                Color 原色 = 项.图鉴文本原色;
                float 灰度 = (原色.r + 原色.g + 原色.b) / 3f;
                项.居中文本.color = new Color(灰度 * 0.75f, 灰度 * 0.75f, 灰度 * 0.75f, 原色.a);
            }
            else
            {
                项.居中文本.color = 项.图鉴文本原色;
            }
        }
    }

    /// <summary>
    /// Copies each row's full origin back into 图鉴产地文本 before a new filter pass, undoing the scene
    /// label set by a previous scene filter.
    /// </summary>
    private void 还原词条完整产地()
    {
        if (图鉴容器 == null)
        {
            return;
        }

        for (int i = 0; i < 图鉴容器.childCount; i++)
        {
            Transform 子项 = 图鉴容器.GetChild(i);
            if (子项 == null)
            {
                continue;
            }

            纯文字项 文字项 = 子项.GetComponent<纯文字项>();
            if (文字项 != null && !string.IsNullOrEmpty(文字项.图鉴完整产地文本))
            {
                文字项.图鉴产地文本 = 文字项.图鉴完整产地文本;
            }
        }
    }

    /// <summary>
    /// Sorts the active text rows. Under a scene filter, rows are ordered by weight and then order
    /// number, weight-2 rows are hidden, and kept rows get the scene or all-scenes label with
    /// matching looks. Otherwise rows return to fill order with their full origins and normal
    /// looks.
    /// </summary>
    private void 应用副本筛选排序与外观()
    {
        if (图鉴容器 == null)
        {
            return;
        }

        List<纯文字项> 可见项 = new List<纯文字项>();
        for (int i = 0; i < 图鉴容器.childCount; i++)
        {
            Transform 子项 = 图鉴容器.GetChild(i);
            if (子项 == null || !子项.gameObject.activeSelf)
            {
                continue;
            }

            纯文字项 文字项 = 子项.GetComponent<纯文字项>();
            if (文字项 != null)
            {
                可见项.Add(文字项);
            }
        }

        if (可见项.Count <= 0)
        {
            return;
        }

        bool 是副本侧边筛选 = 当前侧边模式 == 侧边筛选模式.副本 && 当前筛选场景.HasValue;
        if (是副本侧边筛选)
        {
            战斗画面.场景 场景 = 当前筛选场景.Value;
            string 本场景标签 = 获取场景显示名保底(场景);
            string 全图标签 = 获取所有副本文本();

            可见项.Sort((a, b) =>
            {
                int 权重A = 获取词条副本筛选权重(a, 场景);
                int 权重B = 获取词条副本筛选权重(b, 场景);
                if (权重A != 权重B)
                {
                    return 权重A.CompareTo(权重B);
                }

                return a.图鉴列表序号.CompareTo(b.图鉴列表序号);
            });

            int 下一个序号 = 0;
            for (int i = 0; i < 可见项.Count; i++)
            {
                纯文字项 当前项 = 可见项[i];
                int 权重 = 获取词条副本筛选权重(当前项, 场景);

                if (权重 > 1)
                {
                    当前项.gameObject.SetActive(false);
                    continue;
                }

                // Kept rows are moved to the front of the container in sorted order.
                当前项.transform.SetSiblingIndex(下一个序号++);
                if (权重 == 0)
                {
                    当前项.图鉴产地文本 = 本场景标签;
                    设置词条项全图外观(当前项, false);
                }
                else
                {
                    当前项.图鉴产地文本 = 全图标签;
                    设置词条项全图外观(当前项, true);
                }
            }
        }
        else
        {
            可见项.Sort((a, b) =>
            {
                return a.图鉴列表序号.CompareTo(b.图鉴列表序号);
            });

            for (int i = 0; i < 可见项.Count; i++)
            {
                纯文字项 当前项 = 可见项[i];
                当前项.transform.SetSiblingIndex(i);

                if (!string.IsNullOrEmpty(当前项.图鉴完整产地文本))
                {
                    当前项.图鉴产地文本 = 当前项.图鉴完整产地文本;
                }
                设置词条项全图外观(当前项, false);
            }
        }
    }

    /// <summary>
    /// With no side selection and no keywords every entry is shown. Otherwise an entry must match
    /// the side filter and, if keywords exist, the search. Rows are then sorted and styled, the
    /// layout is rebuilt and the view scrolls to the top.
    /// </summary>
    private void 应用侧边与搜索筛选(string 搜索原文 = null)
    {
        if (图鉴容器 == null)
        {
            return;
        }

        // On pages without search the text is ignored; a null argument means the input's current
        // text is read.
        if (!当前页需要搜索)
        {
            搜索原文 = string.Empty;
        }
        else if (搜索原文 == null)
        {
            搜索原文 = 筛选输入框 != null ? 筛选输入框.text : string.Empty;
        }

        List<string> 关键词列表 = 解析搜索关键词(搜索原文);

        还原词条完整产地();

        bool 无筛选约束 = (当前侧边模式 != 侧边筛选模式.职业 || !当前筛选职业.HasValue)
            && (当前侧边模式 != 侧边筛选模式.副本 || !当前筛选场景.HasValue)
            && 关键词列表.Count == 0;

        if (无筛选约束)
        {
            for (int i = 0; i < 图鉴容器.childCount; i++)
            {
                Transform 子项 = 图鉴容器.GetChild(i);
                if (子项 == null)
                {
                    continue;
                }

                设置图鉴项可见(子项, true);
            }
        }
        else
        {
            for (int i = 0; i < 图鉴容器.childCount; i++)
            {
                Transform 子项 = 图鉴容器.GetChild(i);
                if (子项 == null)
                {
                    continue;
                }

                bool 显示 = 匹配侧边筛选(子项);
                if (显示 && 关键词列表.Count > 0)
                {
                    显示 = 图鉴项匹配搜索(子项, 关键词列表);
                }

                设置图鉴项可见(子项, 显示);
            }
        }

        应用副本筛选排序与外观();
        确保图鉴滚动可用();

        RectTransform 容器矩形 = 图鉴容器 as RectTransform;
        if (容器矩形 != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(容器矩形);
        }

        // 隐藏/排序后强制网格重排，避免布局错位和「隐藏项仍占位」
        GridLayoutGroup 网格 = 图鉴容器.GetComponent<GridLayoutGroup>();
        if (网格 != null)
        {
            网格.enabled = false;
            网格.enabled = true;
        }

        if (图鉴滚动视图 != null)
        {
            图鉴滚动视图.verticalNormalizedPosition = 1f;
        }
        if (滑条 != null)
        {
            滑条.value = 1f;
        }
    }

    /// <summary>兼容旧调用（如筛选框按钮无参访问）</summary>
    public void Click_应用图鉴搜索()
    {
        点击搜索按钮();
    }

    /// <summary>兼容旧调用：按当前侧边选择 + 输入框重新筛选</summary>
    public void 应用图鉴搜索(string 原文 = null)
    {
        应用侧边与搜索筛选(原文);
    }

    /// <summary>
    /// Hiding sets ignoreLayout as well as deactivating, adding a LayoutElement if needed;
    /// SetActive is called only when the state changes.
    /// </summary>
    private static void 设置图鉴项可见(Transform 项, bool 显示)
    {
        if (项 == null)
        {
            return;
        }

        LayoutElement 布局 = 项.GetComponent<LayoutElement>();
        if (布局 == null)
        {
            布局 = 项.gameObject.AddComponent<LayoutElement>();
        }
        布局.ignoreLayout = !显示;

        if (项.gameObject.activeSelf != 显示)
        {
            项.gameObject.SetActive(显示);
        }
    }

    /// <summary>
    /// The whole trimmed, lowercased input is the first keyword, followed by its comma-separated
    /// pieces without duplicates or repeats of the whole string. For "火, 冰" the list is ["火, 冰",
    /// "火", "冰"].
    /// </summary>
    private static List<string> 解析搜索关键词(string 原文)
    {
        List<string> 列表 = new List<string>();
        if (string.IsNullOrWhiteSpace(原文))
        {
            return 列表;
        }

        // 整串作为第一个关键词（空格不拆词）
        string 全串 = 原文.Trim().ToLowerInvariant();
        if (!string.IsNullOrEmpty(全串))
        {
            列表.Add(全串);
        }

        // 按逗号/顿号拆分出其余关键词段
        string[] 通配片段 = 原文.Split(new char[] { ',', '，', '、' }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < 通配片段.Length; i++)
        {
            string 片段 = 通配片段[i].Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(片段))
            {
                continue;
            }

            // 与全串相同的单词条不重复占关键词位
            if (片段 == 全串)
            {
                continue;
            }

            if (!列表.Contains(片段))
            {
                列表.Add(片段);
            }
        }

        return 列表;
    }

    /// <summary>
    /// With one keyword the whole input must be a substring. With several, every keyword after the
    /// first (every piece) must appear, so "火, 冰" needs both 火 and 冰. Text comes from the row, then
    /// the icon entry, then the row's visible text lowercased, and an entry with none of these is
    /// hidden.
    /// </summary>
    private static bool 图鉴项匹配搜索(Transform 项, List<string> 关键词)
    {
        if (项 == null || 关键词 == null || 关键词.Count <= 0)
        {
            return true;
        }

        纯文字项 文字项 = 项.GetComponent<纯文字项>();
        图鉴项 图标项 = 项.GetComponent<图鉴项>();

        string 搜索串 = 文字项 != null ? 文字项.图鉴搜索文本 : null;
        if (string.IsNullOrEmpty(搜索串) && 图标项 != null)
        {
            搜索串 = 图标项.图鉴搜索文本;
        }

        if (string.IsNullOrEmpty(搜索串))
        {
            if (文字项 != null && 文字项.居中文本 != null)
            {
                搜索串 = 文字项.居中文本.text;
            }
            if (string.IsNullOrEmpty(搜索串))
            {
                return false;
            }
            搜索串 = 搜索串.ToLowerInvariant();
        }

        // 单段：子串全匹配；多段：每一段都须命中
        if (关键词.Count == 1)
        {
            return 搜索串.Contains(关键词[0]);
        }

        for (int i = 1; i < 关键词.Count; i++)
        {
            if (!搜索串.Contains(关键词[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds the term itself and every non-blank translation of it in all languages, so a search in
    /// any language matches.
    /// </summary>
    private static void 添加全部语言译文(System.Action<string> 添加, string 词条)
    {
        if (添加 == null || string.IsNullOrWhiteSpace(词条))
        {
            return;
        }

        添加(词条);
        I2.Loc.TermData 术语 = I2.Loc.LocalizationManager.GetTermData(词条);
        if (术语 == null || 术语.Languages == null)
        {
            return;
        }

        for (int i = 0; i < 术语.Languages.Length; i++)
        {
            string 文本 = 术语.GetTranslation(i, null, false);
            if (!string.IsNullOrWhiteSpace(文本))
            {
                添加(文本);
            }
        }
    }

    /// <summary>
    /// Adds the scene's enum name and all translations of 地图_&lt;name&gt; and &lt;name&gt;, plus
    /// 法则神殿 for 规则神殿.
    /// </summary>
    private static void 添加场景全部语言(System.Action<string> 添加, 战斗画面.场景 场景)
    {
        string 枚举名 = 场景.ToString();
        添加(枚举名);
        添加全部语言译文(添加, "地图_" + 枚举名);
        添加全部语言译文(添加, 枚举名);
        if (枚举名 == "规则神殿")
        {
            添加全部语言译文(添加, "法则神殿");
        }
    }

    /// <summary>
    /// Joins, space-separated: the display and raw names, translations of the name and its
    /// 武器_/饰品_/副手_/装备_ variants, and attribute descriptions. It adds labels for each attribute
    /// fixed on the prefab, the default affix description, drop origin and scenes in all languages,
    /// the boss drop name and the initial affix, then strips markup and lowercases.
    /// </summary>
    private string 构建装备搜索文本(EquipBase 装备)
    {
        if (装备 == null)
        {
            return string.Empty;
        }

        System.Text.StringBuilder 构建器 = new System.Text.StringBuilder(256);
        void 拼接(string 值)
        {
            if (string.IsNullOrWhiteSpace(值))
            {
                return;
            }

            构建器.Append(' ');
            构建器.Append(值.Trim());
        }

        string 装备显示名 = 掉落展示项信息.获取装备显示名(装备);
        拼接(装备显示名);
        拼接(装备.装备名字);
        拼接(装备.name);
        void 拼接装备译名(string 词条)
        {
            添加全部语言译文(拼接, 词条);

            if (string.IsNullOrEmpty(词条))
            {
                return;
            }

            // 配套候选名也参与搜索，方便按「审判之盾/副手_太阳的荣耀」等输入直达装备。
            string 武器候选 = "武器_" + 词条;
            添加全部语言译文(拼接, 武器候选);
            添加全部语言译文(拼接, "饰品_" + 词条);
            添加全部语言译文(拼接, "副手_" + 词条);
            添加全部语言译文(拼接, "装备_" + 词条);
        }

        拼接装备译名(装备.装备名字);

        拼接(掉落展示项信息.生成必出属性描述(装备));

        void 拼接必出属性项(EquipBase.属性类型 类型, string[] 词条或别名)
        {
            // Only attributes the prefab itself fixes add their labels, so searching 吸血 finds
            // equipment whose prefab carries that attribute.
            if (装备 == null || !装备.属性是否为预制体固有(类型) || 词条或别名 == null)
            {
                return;
            }

            for (int i = 0; i < 词条或别名.Length; i++)
            {
                添加全部语言译文(拼接, 词条或别名[i]);
            }
        }

        拼接必出属性项(EquipBase.属性类型.物理伤害, new string[] { "角色面板_物理攻击", "物理攻击", "物理伤害" });
        拼接必出属性项(EquipBase.属性类型.魔法伤害, new string[] { "角色面板_魔法攻击", "魔法攻击", "魔法伤害" });
        拼接必出属性项(EquipBase.属性类型.防御, new string[] { "角色面板_防御", "防御" });
        拼接必出属性项(EquipBase.属性类型.移动速度, new string[] { "角色面板_移动速度", "移动速度" });
        拼接必出属性项(EquipBase.属性类型.暴击概率, new string[] { "角色面板_暴击率", "暴击率", "暴击概率" });
        拼接必出属性项(EquipBase.属性类型.暴击伤害, new string[] { "角色面板_暴击伤害", "暴击伤害" });
        拼接必出属性项(EquipBase.属性类型.闪避率, new string[] { "角色面板_闪避率", "闪避率" });
        拼接必出属性项(EquipBase.属性类型.火焰掌握, new string[] { "角色面板_火焰掌握", "火焰掌握" });
        拼接必出属性项(EquipBase.属性类型.冰霜掌握, new string[] { "角色面板_冰霜掌握", "冰霜掌握" });
        拼接必出属性项(EquipBase.属性类型.神圣掌握, new string[] { "角色面板_神圣掌握", "神圣掌握" });
        拼接必出属性项(EquipBase.属性类型.黑暗掌握, new string[] { "角色面板_黑暗掌握", "黑暗掌握" });
        拼接必出属性项(EquipBase.属性类型.雷电掌握, new string[] { "角色面板_雷电掌握", "雷电掌握" });
        拼接必出属性项(EquipBase.属性类型.毒掌握, new string[] { "角色面板_毒掌握", "毒掌握" });
        拼接必出属性项(EquipBase.属性类型.宠物掌握, new string[] { "角色面板_宠物掌握", "宠物掌握" });
        拼接必出属性项(EquipBase.属性类型.吸血, new string[] { "角色面板_吸血", "吸血" });
        拼接必出属性项(EquipBase.属性类型.反弹伤害, new string[] { "角色面板_反弹伤害", "反弹伤害" });
        拼接必出属性项(EquipBase.属性类型.hp, new string[] { "通用_生命值", "生命值", "生命" });
        拼接必出属性项(EquipBase.属性类型.hp回复, new string[] { "通用描述_生命回复", "生命回复" });
        拼接必出属性项(EquipBase.属性类型.mp, new string[] { "通用_魔法值", "魔法值", "魔力" });
        拼接必出属性项(EquipBase.属性类型.mp回复, new string[] { "通用描述_魔法回复", "魔法回复" });
        拼接必出属性项(EquipBase.属性类型.冷却缩减, new string[] { "角色面板_冷却缩减", "冷却缩减" });

        拼接(掉落展示项信息.生成默认词条描述(装备));

        拼接(掉落信息服务.获取装备掉落出处文本(装备, null, null));

        List<战斗画面.场景> 场景列表 = 掉落信息服务.获取装备掉落场景(装备, null);
        if (场景列表 != null)
        {
            for (int i = 0; i < 场景列表.Count; i++)
            {
                添加场景全部语言(拼接, 场景列表[i]);
            }
        }

        添加全部语言译文(拼接, 掉落信息服务.获取BOSS掉落名称(装备));

        if (装备.初始词条 != null)
        {
            词条base 词条 = 装备.初始词条.GetComponent<词条base>();
            if (词条 != null)
            {
                添加全部语言译文(拼接, 词条.词条名称);
                添加全部语言译文(拼接, 去掉词条前缀(词条.词条名称));
            }
        }

        return 去除富文本(构建器.ToString()).ToLowerInvariant();
    }


    /// <summary>
    /// Set name in all languages, the historical-name form of the raw key, the origin text and
    /// every source scene in all languages, stripped of markup and lowercased.
    /// </summary>
    private string 构建套装搜索文本(套装图鉴 套装)
    {
        if (套装 == null)
        {
            return string.Empty;
        }

        System.Text.StringBuilder 构建器 = new System.Text.StringBuilder(192);
        void 拼接(string 值)
        {
            if (string.IsNullOrWhiteSpace(值))
            {
                return;
            }

            构建器.Append(' ');
            构建器.Append(值.Trim());
        }

        添加全部语言译文(拼接, 套装.套装名);
        拼接(图鉴UI.归一化历史套装名(套装.套装名));
        拼接(套装.获取产地显示文本());
        if (套装.出产地列表 != null && 套装.出产地列表.Count > 0)
        {
            for (int i = 0; i < 套装.出产地列表.Count; i++)
            {
                添加场景全部语言(拼接, 套装.出产地列表[i]);
            }
        }
        else
        {
            添加场景全部语言(拼接, 套装.出产地);
        }

        return 去除富文本(构建器.ToString()).ToLowerInvariant();
    }

    /// <summary>
    /// Displayed name; name, unprefixed name and description in all languages; 唯一 for unique
    /// affixes; origin text, computed if none is passed; and the category label in all languages.
    /// </summary>
    private string 构建词条搜索文本(词条base 词条, string 显示名, string 左边文案, string 产地文本 = null)
    {
        System.Text.StringBuilder 构建器 = new System.Text.StringBuilder(128);
        void 拼接(string 值)
        {
            if (string.IsNullOrWhiteSpace(值))
            {
                return;
            }

            构建器.Append(' ');
            构建器.Append(值.Trim());
        }

        拼接(显示名);
        if (词条 != null)
        {
            添加全部语言译文(拼接, 词条.词条名称);
            添加全部语言译文(拼接, 去掉词条前缀(词条.词条名称));
            添加全部语言译文(拼接, 词条.词条描述);
            if (EquipBase.是唯一词条名称(词条.词条名称))
            {
                添加全部语言译文(拼接, "唯一");
            }

            拼接(string.IsNullOrEmpty(产地文本) ? 获取词条产地文本(词条.gameObject) : 产地文本);
        }
        添加全部语言译文(拼接, 左边文案);

        return 去除富文本(构建器.ToString()).ToLowerInvariant();
    }

    /// <summary>
    /// Removes only the first matching prefix. 武器词条_ does not begin with 词条_, so its own list entry
    /// catches it.
    /// </summary>
    private static string 去掉词条前缀(string 名称)
    {
        if (string.IsNullOrEmpty(名称))
        {
            return 名称;
        }

        string[] 前缀列表 = new string[] { "词条_", "武器词条_", "饰品_", "副手_" };
        for (int i = 0; i < 前缀列表.Length; i++)
        {
            string 前缀 = 前缀列表[i];
            if (名称.StartsWith(前缀, System.StringComparison.Ordinal))
            {
                return 名称.Substring(前缀.Length);
            }
        }

        return 名称;
    }

    /// <summary>
    /// Returns an empty string for null or empty input, so callers can lowercase the result
    /// directly.
    /// </summary>
    private static string 去除富文本(string 文本)
    {
        if (string.IsNullOrEmpty(文本))
        {
            return string.Empty;
        }

        return 富文本正则.Replace(文本, string.Empty);
    }

    /// <summary>
    /// 图鉴列表滚动：挂载在 图鉴背景 上的完整 ScrollRect + 右侧 Scrollbar。
    /// 不可用时原先整页不能滑动，这里自动补齐。
    /// </summary>
    private void 确保图鉴滚动可用()
    {
        if (图鉴容器 == null)
        {
            return;
        }

        if (图鉴滚动视图 == null)
        {
            // Looks for the ScrollRect among the container's parents first, then among this
            // panel's children, inactive ones included.
            图鉴滚动视图 = 图鉴容器.GetComponentInParent<ScrollRect>(true);
        }

        if (图鉴滚动视图 == null)
        {
            图鉴滚动视图 = GetComponentInChildren<ScrollRect>(true);
        }

        if (图鉴滚动视图 == null)
        {
            return;
        }

        图鉴滚动视图.vertical = true;
        图鉴滚动视图.horizontal = false;
        图鉴滚动视图.movementType = ScrollRect.MovementType.Clamped;
        // Sensitivity is raised to at least 80 and never lowered.
        图鉴滚动视图.scrollSensitivity = Mathf.Max(图鉴滚动视图.scrollSensitivity, 80f);

        if (图鉴滚动视图.content == null)
        {
            图鉴滚动视图.content = 图鉴容器 as RectTransform;
        }

        if (滑条 != null && 图鉴滚动视图.verticalScrollbar != 滑条)
        {
            图鉴滚动视图.verticalScrollbar = 滑条;
        }
        else if (滑条 == null && 图鉴滚动视图.verticalScrollbar != null)
        {
            滑条 = 图鉴滚动视图.verticalScrollbar;
        }

        确保滚动命中区域(图鉴滚动视图);
        确保滚轮转发(图鉴滚动视图.gameObject);
        if (图鉴滚动视图.viewport != null)
        {
            确保滚轮转发(图鉴滚动视图.viewport.gameObject);
        }
        确保滚轮转发(图鉴容器.gameObject);
    }

    /// <summary>
    /// 滚轮命中检测需要 viewport（或自身）带可射线的 Graphic；用完全透明背景补齐。
    /// </summary>
    private static void 确保滚动命中区域(ScrollRect 滚动视图)
    {
        if (滚动视图 == null)
        {
            return;
        }

        RectTransform 命中区 = 滚动视图.viewport != null ? 滚动视图.viewport : 滚动视图.transform as RectTransform;
        if (命中区 == null)
        {
            return;
        }

        Image 背景 = 命中区.GetComponent<Image>();
        if (背景 == null)
        {
            背景 = 命中区.gameObject.AddComponent<Image>();
            // A fully transparent image is added only when the hit area has none; an existing
            // image is kept and just made a raycast target.
            背景.color = new Color(1f, 1f, 1f, 0f);
        }

        背景.raycastTarget = true;
    }

    private void 为图鉴子项补齐滚轮转发()
    {
        if (图鉴容器 == null)
        {
            return;
        }

        foreach (Transform 子项 in 图鉴容器)
        {
            确保滚轮转发(子项 != null ? 子项.gameObject : null);
            if (子项 == null)
            {
                continue;
            }

            Graphic[] 图形 = 子项.GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < 图形.Length; i++)
            {
                if (图形[i] != null)
                {
                    确保滚轮转发(图形[i].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Adds ForwardScrollToParent once; later calls leave the object as is.
    /// </summary>
    private static void 确保滚轮转发(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        if (go.GetComponent<新功能.通用.ForwardScrollToParent>() == null)
        {
            go.AddComponent<新功能.通用.ForwardScrollToParent>();
        }
    }

    private void 审计技能图鉴本地化缺失(Dictionary<string, 技能聚合> 聚合表)
    {
    }

    private string 获取技能描述异常原因(string 描述)
    {
        if (string.IsNullOrWhiteSpace(描述))
        {
            return "描述为空";
        }

        if (描述.Contains("技能_") || 描述.Contains("角色面板_") || 描述.Contains("通用_") || 描述.Contains("BUFF_") || 描述.Contains("职业_"))
        {
            return "描述残留未翻译Key";
        }

        for (int i = 0; i < 5; i++)
        {
            if (描述.Contains("{" + i + "}"))
            {
                return "描述残留格式占位符";
            }
        }

        if (描述.Contains("\n hp:") || 描述.Contains("\n mp:") || 描述.StartsWith("hp:") || 描述.StartsWith("mp:"))
        {
            return "描述残留硬编码hp/mp";
        }

        return string.Empty;
    }

    /// <summary>
    /// 无 hides the side list, 职业 filters icon entries by profession, and 副本 filters affix rows by
    /// scene.
    /// </summary>
    private enum 侧边筛选模式
    {
        无 = 0,
        职业 = 1,
        副本 = 2,
    }

    /// <summary>
    /// Row queued for batched affix creation: the affix, its category label key and its background
    /// color.
    /// </summary>
    private struct 待创建词条图鉴项
    {
        public 词条base 词条;
        public string 左边文案;
        public Color 边框颜色;
    }
}
