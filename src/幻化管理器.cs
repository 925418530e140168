/*
 * A persistent singleton that caches 幻化base items by 幻化ID, and applies or removes them both on
 * save records and on live scene characters. It is created before the first scene loads. The cache
 * is rebuilt on Awake and on every scene load, and while the cache stays empty a coroutine polls
 * every 0.5 s. Applying a skin validates it, writes the save record, overlays the appearance on
 * matching scene characters, syncs their fields and saves the game. Removing a skin clears the
 * record and restores the traditional look. Targets are matched by 角色ID where possible, and
 * ambiguous names are refused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class 幻化管理器 : MonoBehaviour
{
    public static 幻化管理器 Instance { get; private set; }

    [Tooltip("幻化物品列表，留空则自动从Resources加载")]
    public List<幻化base> 幻化物品列表 = new List<幻化base>();
    /// <summary>
    /// Keyed by 幻化ID. The entries are unique because 添加幻化到列表 rejects repeated IDs.
    /// </summary>
    private Dictionary<string, 幻化base> 幻化缓存 = new Dictionary<string, 幻化base>();
    /// <summary>
    /// Prevents a second polling coroutine while one is already running.
    /// </summary>
    private bool 正在等待重建;
    /// <summary>
    /// Set on the first rebuild that collects nothing. It only limits the related log message to
    /// once.
    /// </summary>
    private bool _已执行Resources回退扫描;

    /// <summary>
    /// 场景加载前自动确保幻化管理器已常驻。
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void 启动时自动创建()
    {
        确保实例();
    }

    private static 幻化管理器 确保实例()
    {
        if (Instance != null)
        {
            return Instance;
        }
        // An existing instance, even an inactive one, is reused before a new object is created.
        Instance = FindFirstObjectByType<幻化管理器>(FindObjectsInactive.Include);
        if (Instance != null)
        {
            return Instance;
        }
        GameObject 管理器对象 = new GameObject("幻化管理器");
        DontDestroyOnLoad(管理器对象);
        Instance = 管理器对象.AddComponent<幻化管理器>();
        return Instance;
    }

    private void Awake()
    {
        // A second copy destroys its entire GameObject, so the first-registered instance stays.
        if (Instance != null && Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        // When nothing can be collected yet, for example before GamePlay exists, polling starts
        // instead.
        if (!尝试重建幻化缓存(false))
        {
            启动延迟重建();
        }
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += 场景加载后重建幻化缓存;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= 场景加载后重建幻化缓存;
    }

    private void Start()
    {
        // Retries polling if the cache is still empty by the time Start runs.
        if (幻化缓存.Count == 0)
        {
            启动延迟重建();
        }
    }

    private bool 尝试重建幻化缓存(bool 输出日志)
    {
        List<幻化base> 新列表 = new List<幻化base>();
        // Entries already in the list are added first, so on a repeated ID they win over entries
        // from the item table.
        if (幻化物品列表 != null && 幻化物品列表.Count > 0)
        {
            for (int 物品序号 = 0; 物品序号 < 幻化物品列表.Count; 物品序号++)
            {
                添加幻化到列表(新列表, 幻化物品列表[物品序号]);
            }
        }
        // 与黑市、宝箱界面共用物品管理的幻化物品池，避免页面表和实例化物品池各报一遍
        List<Goodsbase> 当前物品列表 = GamePlay.Instance != null && GamePlay.Instance.物品管理 != null ? GamePlay.Instance.物品管理.物品表 : null;
        if (当前物品列表 != null && 当前物品列表.Count > 0)
        {
            int 匹配数 = 0;
            for (int 物品序号 = 0; 物品序号 < 当前物品列表.Count; 物品序号++)
            {
                Goodsbase 物品 = 当前物品列表[物品序号];
                if (物品 == null)
                {
                    continue;
                }
                // Only items carrying a 幻化base component count toward the pool.
                幻化base 幻化 = 物品.GetComponent<幻化base>();
                if (幻化 != null && 添加幻化到列表(新列表, 幻化))
                {
                    匹配数++;
                }
            }
            if (输出日志)
            {
                Debug.Log("[幻化] 从物品管理表收集到 " + 匹配数 + " 个幻化物品，物品表总数 " + 当前物品列表.Count);
            }
        }
        else if (输出日志)
        {
            string 原因 = GamePlay.Instance == null ? "GamePlay 未就绪" : GamePlay.Instance.物品管理 == null ? "物品管理未就绪" : "物品表为空";
            Debug.Log("[幻化] 当前无法从物品管理表收集幻化：" + 原因);
        }
        // Resources.LoadAll 扫描整个游戏资源开销巨大，已跳过，仅记录一次
        if (新列表.Count == 0 && !_已执行Resources回退扫描)
        {
            _已执行Resources回退扫描 = true;
            if (输出日志)
            {
                Debug.Log("[幻化] 物品表暂无幻化，已跳过 Resources.LoadAll 全量扫描");
            }
        }
        // The merged list replaces the field, so the next rebuild starts from it. Items collected
        // once stay in the pool even if they later leave the item table.
        幻化物品列表 = 新列表;
        幻化缓存.Clear();
        for (int 物品序号 = 0; 物品序号 < 幻化物品列表.Count; 物品序号++)
        {
            幻化base 当前幻化 = 幻化物品列表[物品序号];
            if (当前幻化 == null || string.IsNullOrEmpty(当前幻化.幻化ID))
            {
                continue;
            }
            幻化缓存[当前幻化.幻化ID] = 当前幻化;
        }
        if (输出日志)
        {
            Debug.Log($"[幻化] 初始化完成，共 {幻化缓存.Count} 个幻化物品");
        }
        // True only when at least one item with a non-empty ID was cached.
        return 幻化缓存.Count > 0;
    }

    private bool 添加幻化到列表(List<幻化base> 列表, 幻化base 幻化)
    {
        // Returns false for a null list, a null item, an empty ID or an ID already present. The
        // duplicate check is a linear scan of the list.
        if (列表 == null || 幻化 == null || string.IsNullOrEmpty(幻化.幻化ID))
        {
            return false;
        }
        for (int 序号 = 0; 序号 < 列表.Count; 序号++)
        {
            if (列表[序号] != null && 列表[序号].幻化ID == 幻化.幻化ID)
            {
                return false;
            }
        }
        列表.Add(幻化);
        return true;
    }

    private void 场景加载后重建幻化缓存(Scene 场景, LoadSceneMode 模式)
    {
        if (!尝试重建幻化缓存(false))
        {
            启动延迟重建();
        }
    }

    private void 启动延迟重建()
    {
        // Does nothing while a poll is already pending or while this component is not active and
        // enabled.
        if (正在等待重建 || !isActiveAndEnabled)
        {
            return;
        }
        StartCoroutine(等待并重建幻化缓存());
    }

    private IEnumerator 等待并重建幻化缓存()
    {
        正在等待重建 = true;
        float 已等待时间 = 0f;
        const float 最大等待时间 = 15f;
        const float 检查间隔 = 0.5f;
        while (已等待时间 < 最大等待时间)
        {
            // 读档后的保护期内挪后重建
            if (存档.处于读档后性能保护期(20f))
            {
                yield return null;
                continue;
            }
            if (尝试重建幻化缓存(false) && 幻化缓存.Count > 0)
            {
                正在等待重建 = false;
                yield break;
            }
            已等待时间 += 检查间隔;
            yield return new WaitForSeconds(检查间隔);
        }
        // The flag is cleared so that a later scene load or Start can trigger polling again.
        Debug.LogWarning("[幻化] 延迟重建失败：15 秒内仍未收集到任何幻化物品");
        正在等待重建 = false;
    }

    public bool 可以应用幻化(character 角色实例, 幻化base 幻化, out string 失败原因)
    {
        角色存档 _;
        return 可以应用幻化内部(角色实例, 角色实例 != null ? 角色实例.Cname : string.Empty, 幻化, out 失败原因, out _);
    }

    public bool 可以应用幻化(string 角色名称, 幻化base 幻化, out string 失败原因)
    {
        角色存档 _;
        return 可以应用幻化内部(null, 角色名称, 幻化, out 失败原因, out _);
    }

    private bool 可以应用幻化内部(character 角色实例, string 角色名称, 幻化base 幻化, out string 失败原因, out 角色存档 目标角色存档)
    {
        失败原因 = string.Empty;
        目标角色存档 = null;
        if (幻化 == null)
        {
            失败原因 = "幻化为空";
            Debug.LogWarning("[幻化] 幻化为空，无法应用");
            return false;
        }
        // An empty cache is rebuilt here with logging enabled, before the lookup.
        if (幻化缓存.Count == 0)
        {
            尝试重建幻化缓存(true);
        }
        // An instance is matched by 角色ID first, then by name; a name shared by several records
        // fails here.
        if (!尝试查找目标角色存档(角色实例, 角色名称, out 目标角色存档))
        {
            失败原因 = "找不到角色存档: " + 角色名称;
            Debug.LogWarning("[幻化] " + 失败原因);
            return false;
        }
        // 适配职业为空 = 幻化作用于所有职业，不限制
        if (幻化.适配职业.Count > 0 && !幻化.适配职业.Contains(目标角色存档.角色职业))
        {
            失败原因 = $"幻化不适配当前职业: {目标角色存档.角色职业}";
            Debug.LogWarning("[幻化] " + 失败原因);
            return false;
        }
        // The prefab is fetched here only to prove it exists; 应用幻化内部 fetches it again.
        if (幻化.获取幻化预制体() == null)
        {
            失败原因 = "无法获取幻化预制体: " + 幻化.幻化ID;
            Debug.LogWarning("[幻化] " + 失败原因);
            return false;
        }
        return true;
    }

    public bool 应用幻化(character 角色实例, 幻化base 幻化)
    {
        return 应用幻化内部(角色实例, 角色实例 != null ? 角色实例.Cname : string.Empty, 幻化);
    }

    public bool 应用幻化(string 角色名称, 幻化base 幻化)
    {
        return 应用幻化内部(null, 角色名称, 幻化);
    }

    private bool 应用幻化内部(character 角色实例, string 角色名称, 幻化base 幻化)
    {
        if (!可以应用幻化内部(角色实例, 角色名称, 幻化, out string 失败原因, out 角色存档 角色存档))
        {
            return false;
        }
        GameObject 幻化预制体 = 幻化.获取幻化预制体();
        // The save record is changed before the scene objects, and the game is saved at the end of
        // the method.
        角色存档.使用幻化 = true;
        角色存档.当前幻化ID = 幻化.幻化ID;
        角色存档.当前幻化资源路径 = 幻化.幻化资源路径;
        string 目标名称 = 角色实例 != null
            ? $"{角色实例.Cname}(ID={角色实例.角色ID})"
            : 角色名称;
        Debug.Log($"[幻化] 应用幻化成功: 角色={目标名称}, 幻化ID={幻化.幻化ID}");
        if (GamePlay.Instance != null)
        {
            // 同名角色分别替换，避免多个同名角色只有一个实时生效
            替换场景中的角色(角色实例, 角色名称, 幻化预制体);
            // The fields are synced on the same targets that 替换场景中的角色 matched, even when the
            // appearance overlay was skipped.
            同步场景角色幻化字段(角色实例, 角色名称, true, 幻化.幻化ID, 幻化.幻化资源路径);
        }
        // Saves only when both 层级.Instance and its 存档 are available.
        层级.Instance?.存档?.保存游戏();
        return true;
    }

    public bool 移除幻化(string 角色名称)
    {
        // Lookup is by name only, so a name shared by several records gives no record and this
        // method returns false.
        尝试查找目标角色存档(null, 角色名称, out 角色存档 角色存档);
        if (角色存档 == null)
        {
            Debug.LogWarning("[幻化] 找不到角色存档: " + 角色名称);
            return false;
        }
        if (!角色存档.使用幻化)
        {
            Debug.Log("[幻化] 角色未使用幻化: " + 角色名称);
            // Counts as success when there is nothing to remove.
            return true;
        }
        角色存档.使用幻化 = false;
        角色存档.当前幻化ID = "";
        角色存档.当前幻化资源路径 = "";
        Debug.Log($"[幻化] 移除幻化成功: 角色={角色名称}, 恢复立绘索引={角色存档.立绘索引}");
        if (GamePlay.Instance != null)
        {
            // The traditional skin is restored before the fields are cleared and the stats
            // refreshed.
            恢复角色传统皮肤(角色名称, 角色存档);
            同步场景角色幻化字段(null, 角色名称, false, string.Empty, string.Empty);
        }
        层级.Instance?.存档?.保存游戏();
        return true;
    }

    public bool 验证并修正角色幻化(string 角色名称)
    {
        尝试查找目标角色存档(null, 角色名称, out 角色存档 角色存档);
        if (角色存档 == null)
        {
            return true;
        }
        if (!角色存档.使用幻化)
        {
            return true;
        }
        幻化base 幻化 = 查找幻化物品(角色存档.当前幻化ID);
        // Removes the skin only when the cache has content. An unloaded cache cannot strip saved
        // skins that are merely unknown yet.
        if (幻化 == null && 幻化缓存.Count > 0)
        {
            Debug.LogWarning("[幻化] 找不到幻化物品: " + 角色存档.当前幻化ID + "，移除幻化");
            移除幻化(角色名称);
            // Returns false only when the skin was removed.
            return false;
        }
        return true;
    }

    public void 验证所有角色幻化()
    {
        存档类 当前存档 = 层级.Instance?.存档?.获取当前玩家存档类();
        if (当前存档 == null)
        {
            return;
        }
        if (当前存档.玩家区 != null)
        {
            // Each record is re-resolved by its Cname. Records whose names are ambiguous are not
            // found and are left unchanged.
            foreach (角色存档 角色存档 in 当前存档.玩家区)
            {
                if (角色存档 != null)
                {
                    验证并修正角色幻化(角色存档.Cname);
                }
            }
        }
        if (当前存档.待战区 == null)
        {
            return;
        }
        foreach (角色存档 角色存档2 in 当前存档.待战区)
        {
            if (角色存档2 != null)
            {
                验证并修正角色幻化(角色存档2.Cname);
            }
        }
    }

    public GameObject 获取角色外观预制体(角色存档 角色存档)
    {
        if (角色存档 == null)
        {
            return null;
        }
        if (角色存档.使用幻化 && !string.IsNullOrEmpty(角色存档.当前幻化资源路径))
        {
            // Loads from the stored Resources path. If that fails, it falls through to the 存档's
            // traditional appearance lookup.
            GameObject 幻化预制体 = Resources.Load<GameObject>(角色存档.当前幻化资源路径);
            if (幻化预制体 != null)
            {
                Debug.Log("[幻化] 使用幻化预制体: " + 角色存档.当前幻化资源路径);
                return 幻化预制体;
            }
            Debug.LogWarning("[幻化] 无法加载幻化预制体: " + 角色存档.当前幻化资源路径 + "，回退到传统皮肤");
        }
        return 层级.Instance.存档.获取角色外观预制体(角色存档);
    }

    public 幻化base 查找幻化(string 幻化ID)
    {
        return 查找幻化物品(幻化ID);
    }

    private 幻化base 查找幻化物品(string 幻化ID)
    {
        if (string.IsNullOrEmpty(幻化ID))
        {
            return null;
        }
        if (幻化缓存.Count == 0)
        {
            尝试重建幻化缓存(true);
        }
        if (幻化缓存.TryGetValue(幻化ID, out 幻化base 幻化))
        {
            return 幻化;
        }
        Debug.LogWarning("[幻化] 找不到幻化物品: " + 幻化ID);
        return null;
    }

    private bool 尝试查找目标角色存档(character 角色实例, string 角色名称, out 角色存档 目标角色存档)
    {
        目标角色存档 = null;
        存档 当前存档 = 层级.Instance?.存档;
        if (当前存档 == null)
        {
            return false;
        }
        // A character whose ID is not found in 玩家区 or 待战区 falls through to the name search.
        if (角色实例 != null && 角色实例.角色ID > 0)
        {
            存档类 玩家存档 = 当前存档.获取当前玩家存档类();
            if (玩家存档 != null)
            {
                目标角色存档 = 在列表中按角色ID查找(玩家存档.玩家区, 角色实例.角色ID)
                    ?? 在列表中按角色ID查找(玩家存档.待战区, 角色实例.角色ID);
                if (目标角色存档 != null)
                {
                    return true;
                }
            }
        }
        if (!string.IsNullOrEmpty(角色名称))
        {
            存档类 玩家存档 = 当前存档.获取当前玩家存档类();
            int 同名数 = (玩家存档 != null ? 在列表中按名字计数(玩家存档.玩家区, 角色名称) : 0)
                       + (玩家存档 != null ? 在列表中按名字计数(玩家存档.待战区, 角色名称) : 0)
                       + 在列表中按名字计数(玩家存档 != null ? 玩家存档.招募区 : null, 角色名称);
            if (同名数 > 1)
            {
                Debug.LogWarning($"[幻化] 按名字'{角色名称}'找到 {同名数} 个角色存档，歧义！请调用方传入 character 实例走 ID 匹配。");
                return false;
            }
            目标角色存档 = 当前存档.获取角色存档(角色名称);
            if (目标角色存档 != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>按字段 .Cname 精确匹配计数</summary>
    private int 在列表中按名字计数(List<角色存档> 列表, string 名字)
    {
        if (列表 == null || string.IsNullOrEmpty(名字))
        {
            return 0;
        }
        int 计数 = 0;
        for (int 序号 = 0; 序号 < 列表.Count; 序号++)
        {
            角色存档 当前 = 列表[序号];
            if (当前 != null && 当前.Cname == 名字)
            {
                计数++;
            }
        }
        return 计数;
    }

    private 角色存档 在列表中按角色ID查找(List<角色存档> 列表, int 角色ID)
    {
        if (列表 == null || 角色ID <= 0)
        {
            return null;
        }
        for (int 序号 = 0; 序号 < 列表.Count; 序号++)
        {
            角色存档 当前 = 列表[序号];
            if (当前 != null && 当前.角色ID == 角色ID)
            {
                return 当前;
            }
        }
        return null;
    }

    private bool 场景角色匹配目标(character 候选, character 角色实例, int 目标存档ID, string 角色名称)
    {
        // Matching priority: the instance's ID, then the resolved save ID, then the plain name. In
        // both ID modes, a candidate whose 角色ID is not positive never matches.
        if (候选 == null)
        {
            return false;
        }
        if (角色实例 != null && 角色实例.角色ID > 0)
        {
            return 候选.角色ID > 0 && 候选.角色ID == 角色实例.角色ID;
        }
        if (目标存档ID > 0)
        {
            return 候选.角色ID > 0 && 候选.角色ID == 目标存档ID;
        }
        return !string.IsNullOrEmpty(角色名称) && 候选.Cname == 角色名称;
    }

    private bool 解析目标存档ID(character 角色实例, string 角色名称, out int 目标存档ID)
    {
        目标存档ID = 0;
        // If the record is found but its 角色ID is 0, this still returns true with ID 0. Scene
        // matching then falls back to the name.
        if (角色实例 != null && 角色实例.角色ID > 0)
        {
            目标存档ID = 角色实例.角色ID;
            return true;
        }
        if (string.IsNullOrEmpty(角色名称))
        {
            return false;
        }
        if (尝试查找目标角色存档(null, 角色名称, out 角色存档 目标角色存档) && 目标角色存档 != null)
        {
            目标存档ID = 目标角色存档.角色ID;
            return true;
        }
        return false;
    }

    private void 替换场景中的角色(character 角色实例, string 角色名称, GameObject 新预制体)
    {
        if (新预制体 == null || (角色实例 == null && string.IsNullOrEmpty(角色名称)))
        {
            return;
        }
        int 目标存档ID = 0;
        // With an instance supplied, ID resolution is skipped and matching uses the instance
        // itself.
        if (角色实例 == null && !解析目标存档ID(null, 角色名称, out 目标存档ID))
        {
            return;
        }
        character[] 场景角色列表 = FindObjectsByType<character>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        bool 已替换 = false;
        for (int 序号 = 0; 序号 < 场景角色列表.Length; 序号++)
        {
            character 候选 = 场景角色列表[序号];
            if (!场景角色匹配目标(候选, 角色实例, 目标存档ID, 角色名称))
            {
                continue;
            }
            // Only appearance-only prefabs are applied at runtime. Each matched candidate with a
            // full character prefab only produces a warning.
            if (幻化外观适配器.是仅外观预制体(新预制体))
            {
                if (幻化外观适配器.应用仅外观(候选, 新预制体))
                {
                    候选.使用幻化 = true;
                    已替换 = true;
                }
                continue;
            }
            // 完整角色预制体不在运行时重建，等待下次读档生效
            Debug.LogWarning("[幻化] 角色 " + 角色名称 + " 的幻化预制体包含完整角色组件，当前仅支持运行时覆盖外观层，已等待下次读档生效");
        }
        if (已替换)
        {
            Debug.Log("[幻化] 已将幻化外观应用到场景角色: " + 角色名称);
        }
    }

    private void 恢复角色传统皮肤(string 角色名称, 角色存档 角色存档)
    {
        if (string.IsNullOrEmpty(角色名称) || 角色存档 == null)
        {
            return;
        }
        character[] 场景角色列表 = FindObjectsByType<character>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        // 无 ID 的歧义场景拒绝整体恢复，避免同名角色一起被恢复
        int 同名数 = 0;
        for (int 序号 = 0; 序号 < 场景角色列表.Length; 序号++)
        {
            if (场景角色列表[序号] != null && 场景角色列表[序号].Cname == 角色名称)
            {
                同名数++;
            }
        }
        // Aborts only when the record has no valid ID and more than one scene character shares the
        // name.
        if (角色存档.角色ID <= 0 && 同名数 > 1)
        {
            Debug.LogWarning($"[幻化] 卸下幻化：存档无有效 角色ID 且场景里存在 {同名数} 个同名'{角色名称}'，为避免误伤全部同名佣兵已中止。请调用方传入 character 实例走 ID 匹配。");
            return;
        }
        for (int 序号 = 0; 序号 < 场景角色列表.Length; 序号++)
        {
            character 角色 = 场景角色列表[序号];
            if (角色 == null || 角色.Cname != 角色名称)
            {
                continue;
            }
            // 传入存档 角色ID>0 时按 ID 精确过滤；0 且唯一（上面已校验）时才允许泛名恢复
            if (角色存档.角色ID > 0 && 角色.角色ID > 0 && 角色.角色ID != 角色存档.角色ID)
            {
                continue;
            }
            Transform 外观层 = 角色.transform.Find("__幻化外观层");
            if (外观层 != null)
            {
                Destroy(外观层.gameObject);
            }
            // Destroy takes effect at the end of the frame, so the overlay is still a child here,
            // hence the name check. Shell children holding sprites or SPUM_Prefabs are
            // reactivated; equipment and set layers are skipped.
            for (int 子序号 = 0; 子序号 < 角色.transform.childCount; 子序号++)
            {
                Transform 子节点 = 角色.transform.GetChild(子序号);
                if (子节点 == null || 子节点.name == "__幻化外观层" || 子节点.GetComponent<装备层>() != null || 子节点.GetComponent<套装层>() != null)
                {
                    continue;
                }
                if (子节点.GetComponentInChildren<SpriteRenderer>(true) != null || 子节点.GetComponent<SPUM_Prefabs>() != null)
                {
                    子节点.gameObject.SetActive(true);
                }
                Animator 外壳动画 = 子节点.GetComponent<Animator>();
                if (外壳动画 != null)
                {
                    外壳动画.enabled = true;
                }
            }
            SpriteRenderer 主体表现 = 角色.GetComponent<SpriteRenderer>();
            if (主体表现 != null)
            {
                主体表现.enabled = true;
            }
            Animator 动画机 = 角色.GetComponent<Animator>();
            if (动画机 != null)
            {
                动画机.enabled = true;
            }
            角色.使用幻化 = false;
            角色.当前幻化ID = string.Empty;
            角色.当前幻化资源路径 = string.Empty;
        }
        // 立绘职业 takes precedence over 角色职业 when it has been set.
        character.职业 传统职业 = 角色存档.立绘职业已设置 ? 角色存档.立绘职业 : 角色存档.角色职业;
        GameObject 传统预制体 = 层级.Instance.存档.获取角色外观预制体(传统职业, 角色存档.立绘索引, false, "");
        if (传统预制体 != null)
        {
            // Re-applied through the same replace path, so the appearance only changes if the
            // traditional prefab is appearance-only.
            替换场景中的角色(null, 角色名称, 传统预制体);
        }
    }

    private void 同步场景角色幻化字段(character 角色实例, string 角色名称, bool 使用幻化, string 幻化ID, string 幻化资源路径)
    {
        if (角色实例 == null && string.IsNullOrEmpty(角色名称))
        {
            return;
        }
        int 目标存档ID = 0;
        if (角色实例 == null && !解析目标存档ID(null, 角色名称, out 目标存档ID))
        {
            return;
        }
        character[] 场景角色列表 = FindObjectsByType<character>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int 序号 = 0; 序号 < 场景角色列表.Length; 序号++)
        {
            character 角色 = 场景角色列表[序号];
            if (!场景角色匹配目标(角色, 角色实例, 目标存档ID, 角色名称))
            {
                continue;
            }
            角色.使用幻化 = 使用幻化;
            // When the skin is off, the ID and path are cleared; when it is on, null values become
            // empty strings.
            角色.当前幻化ID = 使用幻化 ? (幻化ID ?? string.Empty) : string.Empty;
            角色.当前幻化资源路径 = 使用幻化 ? (幻化资源路径 ?? string.Empty) : string.Empty;
            // Stats are recomputed for every matched character after its fields change.
            角色.刷新被动和装备属性();
        }
    }
}
