/*
 * Keeps the player's unlocked codex entries in six in-memory sets (equipment, skills, sets,
 * affixes, professions, forging materials) and persists them through Easy Save. Only the first
 * instance is kept in Instance, and Start loads the saved data. The unlock methods add a name and
 * save at once, but only when the name is new, and the query methods just read the sets. Loading
 * reads the default ES3 file, or migrates from 系统存档.es3 and writes the data back; every save
 * serializes all six sets as lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 图鉴数据管理器
/// 负责记录和管理玩家已解锁的图鉴条目
/// 数据持久化到系统存档 (ES3 文件)
/// </summary>
public class 图鉴管理器 : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance whose Awake runs; any later duplicate destroys its own GameObject.
    /// </summary>
    public static 图鉴管理器 Instance;

    // 已解锁的图鉴数据
    [Header("解锁记录（运行时）")]
    [Tooltip("已解锁的装备名称集合")]
    public HashSet<string> 已解锁装备 = new HashSet<string>();

    [Tooltip("已解锁的技能名称集合")]
    public HashSet<string> 已解锁技能 = new HashSet<string>();

    [Tooltip("已解锁的套装名称集合")]
    public HashSet<string> 已解锁套装 = new HashSet<string>();

    [Tooltip("已解锁的词条名称集合")]
    public HashSet<string> 已解锁词条 = new HashSet<string>();

    /// <summary>
    /// Stored on disk as the enum's int values and cast back on load, so renumbering or reordering
    /// 职业 members changes which professions an existing save refers to.
    /// </summary>
    [Tooltip("已解锁的职业集合")]
    public HashSet<character.职业> 已解锁职业 = new HashSet<character.职业>();

    [Tooltip("已解锁的锻造材料名称集合")]
    public HashSet<string> 已解锁锻造材料 = new HashSet<string>();

    [Header("调试信息")]
    [Tooltip("显示解锁统计")]
    public bool 显示调试信息 = false;
    // ==================== 初始化 ====================

    private void Awake() {
        // 单例初始化
        if ( Instance == null ) {
            Instance = this;
        } else if ( Instance != this ) {
            Destroy(gameObject);
            // Returning stops the duplicate from doing any further work in Awake.
            return;
        }
    }

    private void Start() {
        // Runs after Awake, so the singleton is settled before the saved lists replace the empty
        // initial sets.
        从系统存档加载();
    }

    // ==================== 解锁操作 ====================

    /// <summary>
    /// 解锁装备图鉴
    /// </summary>
    public void 解锁装备图鉴( string 装备名 ) {
        // Null or empty names are ignored and cause no save.
        if ( string.IsNullOrEmpty(装备名) ) return;

        // Only a name not yet present triggers a save, so repeat unlocks write nothing; each new
        // name rewrites all six sets.
        if ( !已解锁装备.Contains(装备名) ) {
            已解锁装备.Add(装备名);
            保存到系统存档();

            if ( 显示调试信息 )
                Debug.Log($"[图鉴] 解锁装备: {装备名}");
        }
    }

    /// <summary>
    /// 解锁技能图鉴
    /// </summary>
    public void 解锁技能图鉴( string 技能名 ) {
        if ( string.IsNullOrEmpty(技能名) ) return;

        if ( !已解锁技能.Contains(技能名) ) {
            已解锁技能.Add(技能名);
            保存到系统存档();

            if ( 显示调试信息 )
                Debug.Log($"[图鉴] 解锁技能: {技能名}");
        }
    }

    /// <summary>
    /// 解锁套装图鉴
    /// </summary>
    public void 解锁套装图鉴( string 套装名 ) {
        if ( string.IsNullOrEmpty(套装名) ) return;

        if ( !已解锁套装.Contains(套装名) ) {
            已解锁套装.Add(套装名);
            保存到系统存档();

            if ( 显示调试信息 )
                Debug.Log($"[图鉴] 解锁套装: {套装名}");
        }
    }

    /// <summary>
    /// 解锁词条图鉴
    /// </summary>
    public void 解锁词条图鉴( string 词条名 ) {
        if ( string.IsNullOrEmpty(词条名) ) return;

        if ( !已解锁词条.Contains(词条名) ) {
            已解锁词条.Add(词条名);
            保存到系统存档();

            if ( 显示调试信息 )
                Debug.Log($"[图鉴] 解锁词条: {词条名}");
        }
    }

    /// <summary>
    /// 解锁职业图鉴
    /// </summary>
    public void 解锁职业图鉴( character.职业 职业 ) {
        // No empty check applies to an enum parameter; any value, including an undefined cast, is
        // accepted and saved.
        if ( !已解锁职业.Contains(职业) ) {
            已解锁职业.Add(职业);
            保存到系统存档();

            if ( 显示调试信息 )
                Debug.Log($"[图鉴] 解锁职业: {职业}");
        }
    }

    /// <summary>
    /// 解锁锻造材料图鉴
    /// </summary>
    public void 解锁锻造材料图鉴( string 材料名 ) {
        if ( string.IsNullOrEmpty(材料名) ) return;

        if ( !已解锁锻造材料.Contains(材料名) ) {
            已解锁锻造材料.Add(材料名);
            保存到系统存档();

            if ( 显示调试信息 )
                Debug.Log($"[图鉴] 解锁锻造材料: {材料名}");
        }
    }

    // ==================== 查询接口 ====================

    /// <summary>
    /// 获取装备是否已解锁
    /// </summary>
    public bool 是否已解锁装备( string 装备名 ) {
        // An empty or null name reports locked without touching the set.
        return !string.IsNullOrEmpty(装备名) && 已解锁装备.Contains(装备名);
    }

    /// <summary>
    /// 获取技能是否已解锁
    /// </summary>
    public bool 是否已解锁技能( string 技能名 ) {
        return !string.IsNullOrEmpty(技能名) && 已解锁技能.Contains(技能名);
    }

    /// <summary>
    /// 获取套装是否已解锁
    /// </summary>
    public bool 是否已解锁套装( string 套装名 ) {
        return !string.IsNullOrEmpty(套装名) && 已解锁套装.Contains(套装名);
    }

    /// <summary>
    /// 获取词条是否已解锁
    /// </summary>
    public bool 是否已解锁词条( string 词条名 ) {
        return !string.IsNullOrEmpty(词条名) && 已解锁词条.Contains(词条名);
    }

    /// <summary>
    /// 获取职业是否已解锁
    /// </summary>
    public bool 是否已解锁职业( character.职业 职业 ) {
        return 已解锁职业.Contains(职业);
    }

    /// <summary>
    /// 获取锻造材料是否已解锁
    /// </summary>
    public bool 是否已解锁锻造材料( string 材料名 ) {
        return !string.IsNullOrEmpty(材料名) && 已解锁锻造材料.Contains(材料名);
    }

    /// <summary>
    /// 通用查询 - 根据类型和名称查询
    /// </summary>
    /// <param name="名称">词条名称、装备名称等</param>
    /// <param name="类型">图鉴类型</param>
    public bool 是否已解锁( string 名称, 图鉴base.图鉴类型 类型 ) {
        // 职业 has no case here, so it falls to default and returns false for any name; profession
        // state is read with 是否已解锁职业.
        switch ( 类型 ) {
            case 图鉴base.图鉴类型.装备:
                return 是否已解锁装备(名称);
            case 图鉴base.图鉴类型.套装:
                return 是否已解锁套装(名称);
            case 图鉴base.图鉴类型.词条:
                return 是否已解锁词条(名称);
            case 图鉴base.图鉴类型.技能:
                return 是否已解锁技能(名称);
            case 图鉴base.图鉴类型.锻造材料:
                return 是否已解锁锻造材料(名称);
            default:
                return false;
        }
    }

    // ==================== 存档操作 ====================

    /// <summary>
    /// 从系统存档加载
    /// 
    /// 加载优先级（简化存档系统）：
    /// 1. 优先读取系统存档的"图鉴_已解锁装备"等键（简化系统格式）
    /// 2. 如果简化系统不存在，从旧系统存档文件迁移
    /// 
    /// 关键逻辑：
    /// - 使用 ES3.KeyExists("键") 检测简化存档是否存在
    /// - 使用 ES3.KeyExists("键", "文件路径") 检测旧存档是否存在
    /// </summary>
    public void 从系统存档加载() {
        // Any exception from a key check or load is caught and logged as a warning. Sets already
        // replaced keep their new contents, and the rest keep what they held before.
        try {
            // 第一步：检查是否需要从旧存档迁移（简化存档不存在且旧存档存在）
            bool 简化存档存在 = false;

            // 这就是关键！没有 "系统存档.es3" 参数 = 使用简化系统
            if ( !ES3.KeyExists("图鉴_已解锁装备") && ES3.KeyExists("图鉴_已解锁装备", "系统存档.es3") ) {
                简化存档存在 = true;
            }

            // 第二步：根据存档情况加载
            if ( !简化存档存在 && ES3.KeyExists("图鉴_已解锁装备") ) {
                // 从简化系统加载
                var 装备 = ES3.Load<List<string>>("图鉴_已解锁装备");
                // Each set is rebuilt from the stored list, so duplicates collapse: a stored list
                // of "a", "a", "b" gives a set of 2. A key absent from the chosen file leaves that
                // set unchanged.
                已解锁装备 = new HashSet<string>(装备);
            } else if ( 简化存档存在 && ES3.KeyExists("图鉴_已解锁装备", "系统存档.es3") ) {
                // 从旧系统迁移
                var 装备 = ES3.Load<List<string>>("图鉴_已解锁装备", "系统存档.es3");
                已解锁装备 = new HashSet<string>(装备);
            }

            if ( !简化存档存在 && ES3.KeyExists("图鉴_已解锁技能") ) {
                var 技能 = ES3.Load<List<string>>("图鉴_已解锁技能");
                已解锁技能 = new HashSet<string>(技能);
            } else if ( 简化存档存在 && ES3.KeyExists("图鉴_已解锁技能", "系统存档.es3") ) {
                var 技能 = ES3.Load<List<string>>("图鉴_已解锁技能", "系统存档.es3");
                已解锁技能 = new HashSet<string>(技能);
            }

            if ( !简化存档存在 && ES3.KeyExists("图鉴_已解锁套装") ) {
                var 套装 = ES3.Load<List<string>>("图鉴_已解锁套装");
                已解锁套装 = new HashSet<string>(套装);
            } else if ( 简化存档存在 && ES3.KeyExists("图鉴_已解锁套装", "系统存档.es3") ) {
                var 套装 = ES3.Load<List<string>>("图鉴_已解锁套装", "系统存档.es3");
                已解锁套装 = new HashSet<string>(套装);
            }

            if ( !简化存档存在 && ES3.KeyExists("图鉴_已解锁词条") ) {
                var 词条 = ES3.Load<List<string>>("图鉴_已解锁词条");
                已解锁词条 = new HashSet<string>(词条);
            } else if ( 简化存档存在 && ES3.KeyExists("图鉴_已解锁词条", "系统存档.es3") ) {
                var 词条 = ES3.Load<List<string>>("图鉴_已解锁词条", "系统存档.es3");
                已解锁词条 = new HashSet<string>(词条);
            }

            if ( !简化存档存在 && ES3.KeyExists("图鉴_已解锁职业") ) {
                // Professions are stored as ints, and each one is cast back to 职业; for example, a
                // stored 2 becomes the member whose value is 2.
                var 职业List = ES3.Load<List<int>>("图鉴_已解锁职业");
                已解锁职业 = new HashSet<character.职业>(
                    职业List.Select(i => (character.职业)i)
                );
            } else if ( 简化存档存在 && ES3.KeyExists("图鉴_已解锁职业", "系统存档.es3") ) {
                var 职业List = ES3.Load<List<int>>("图鉴_已解锁职业", "系统存档.es3");
                已解锁职业 = new HashSet<character.职业>(
                    职业List.Select(i => (character.职业)i)
                );
            }

            if ( !简化存档存在 && ES3.KeyExists("图鉴_已解锁锻造材料") ) {
                var 材料 = ES3.Load<List<string>>("图鉴_已解锁锻造材料");
                已解锁锻造材料 = new HashSet<string>(材料);
            } else if ( 简化存档存在 && ES3.KeyExists("图鉴_已解锁锻造材料", "系统存档.es3") ) {
                var 材料 = ES3.Load<List<string>>("图鉴_已解锁锻造材料", "系统存档.es3");
                已解锁锻造材料 = new HashSet<string>(材料);
            }

            // 如果是从旧系统迁移的，保存到简化系统
            if ( 简化存档存在 ) {
                // After a migration, the loaded sets are written back through 保存到系统存档 using the
                // same six keys.
                保存到系统存档();
            }

            if ( 显示调试信息 )
                Debug.Log($"[图鉴] 加载完成 - 装备:{已解锁装备.Count} 技能:{已解锁技能.Count} 套装:{已解锁套装.Count} 词条:{已解锁词条.Count} 职业:{已解锁职业.Count} 材料:{已解锁锻造材料.Count}");
        } catch ( System.Exception ex ) {
            Debug.LogWarning($"[图鉴] 加载失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 保存到系统存档
    /// </summary>
    public void 保存到系统存档() {
        try {
            // The callback writes all six keys into whichever ES3File it receives. The sets become
            // lists so their types match what 从系统存档加载 reads back: List<string>, and List<int> for
            // professions.
            System.Action<ES3File> 保存操作 = (@file) => {
                @file.Save("图鉴_已解锁装备", 已解锁装备.ToList());
                @file.Save("图鉴_已解锁技能", 已解锁技能.ToList());
                @file.Save("图鉴_已解锁套装", 已解锁套装.ToList());
                @file.Save("图鉴_已解锁词条", 已解锁词条.ToList());
                @file.Save("图鉴_已解锁职业", 已解锁职业.Select(j => (int)j).ToList()); // 职业需要转换为 int
                @file.Save("图鉴_已解锁锻造材料", 已解锁锻造材料.ToList());
            };

            // When 层级.Instance and its 存档 both exist, the callback goes to 存档.排队保存; otherwise it
            // goes to 存档.安全写入存档. Any exception thrown synchronously by either is logged as an
            // error and not rethrown.
            if ( 层级.Instance != null && 层级.Instance.存档 != null ) {
                存档.排队保存(保存操作);
            } else {
                存档.安全写入存档(保存操作);
            }
        } catch ( System.Exception ex ) {
            Debug.LogError($"[图鉴] 保存失败: {ex.Message}");
        }
    }

    // ==================== 调试工具 ====================

    /// <summary>
    /// 获取解锁统计信息
    /// </summary>
    public string 获取解锁统计() {
        // Builds six labelled lines; the last one has no trailing newline.
        string stats = $"装备: {已解锁装备.Count}\n";
        stats += $"技能: {已解锁技能.Count}\n";
        stats += $"套装: {已解锁套装.Count}\n";
        stats += $"词条: {已解锁词条.Count}\n";
        stats += $"职业: {已解锁职业.Count}\n";
        stats += $"锻造材料: {已解锁锻造材料.Count}";
        return stats;
    }

    /// <summary>
    /// 清空所有解锁数据（调试用）
    /// </summary>
    [ContextMenu("清空所有图鉴解锁")]
    public void 清空所有解锁() {
        // The save that follows makes the emptied sets replace the stored ones too.
        已解锁装备.Clear();
        已解锁技能.Clear();
        已解锁套装.Clear();
        已解锁词条.Clear();
        已解锁职业.Clear();
        已解锁锻造材料.Clear();
        保存到系统存档();
        Debug.Log("[图鉴] 已清空所有解锁记录");
    }

    // ==================== 批量解锁所有图鉴 ====================

    /// <summary>
    /// 解锁所有图鉴数据（调试用）
    /// </summary>
    [ContextMenu("解锁所有图鉴")]
    public void 解锁所有图鉴() {
        // 使用枚举解锁所有职业
        foreach ( character.职业 职业 in System.Enum.GetValues(typeof(character.职业)) ) {
            // Only professions and equipment are filled here; skills, sets, affixes and materials
            // stay as they are. Direct Add calls skip the per-item save.
            已解锁职业.Add(职业);
        }

        // 解锁图鉴UI中的所有武器和饰品
        if ( 图鉴UI.instance != null ) {
            // 解锁所有武器
            foreach ( var 图鉴条目 in 图鉴UI.instance.武器表 ) {
                // Entries with no 对应物 or no EquipBase are skipped, and the tables are not read at
                // all when 图鉴UI.instance is null.
                if ( 图鉴条目?.对应物 != null ) {
                    var 装备 = 图鉴条目.对应物.GetComponent<EquipBase>();
                    if ( 装备 != null ) {
                        已解锁装备.Add(装备.装备名字);
                    }
                }
            }

            // 解锁所有饰品
            foreach ( var 图鉴条目 in 图鉴UI.instance.饰品表 ) {
                if ( 图鉴条目?.对应物 != null ) {
                    var 装备 = 图鉴条目.对应物.GetComponent<EquipBase>();
                    if ( 装备 != null ) {
                        已解锁装备.Add(装备.装备名字);
                    }
                }
            }
        }

        // One save covers all the additions above, since none of them saved on its own.
        保存到系统存档();
        Debug.Log("[图鉴] 已解锁所有图鉴");
    }
}
