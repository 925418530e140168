/*
 * Works out which equipment prefabs can drop for a dungeon map ID or a legendary boss. It draws on
 * the per-set inspector lists, a reflection scan of the public list fields on itself and on
 * 装备掉率配置, the 读档资源索引 Resources asset, and the Resources folder "装备/毒师". Awake finds 掉率管理, mirrors
 * the legacy fields, fills empty set lists from the reflection index, and then clears every cache.
 * Most lookups go through 获取指定套装预制体, which filters by EquipBase.套装 and falls back to unfiltered
 * candidates and then to the index. The caches keep only non-empty results, so an empty lookup is
 * worked out again on each call.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class 套装管理 : MonoBehaviour
{
    /// <summary>
    /// Holds filtered results from 获取指定套装预制体, stored only when the caller passed the very list
    /// field that belongs to that set.
    /// </summary>
    private readonly Dictionary<EquipBase.装备套装, List<GameObject>> _字段套装过滤缓存 = new Dictionary<EquipBase.装备套装, List<GameObject>>();
    /// <summary>
    /// Holds pools built by 构建传奇套装池 for one set; calls that pass several sets are never stored.
    /// </summary>
    private readonly Dictionary<EquipBase.装备套装, List<GameObject>> _传奇单套装缓存 = new Dictionary<EquipBase.装备套装, List<GameObject>>();
    /// <summary>
    /// The key is the whitelist names joined with "|", so two whitelists with the same names in the
    /// same order share one entry.
    /// </summary>
    private readonly Dictionary<string, List<GameObject>> _索引预制体缓存 = new Dictionary<string, List<GameObject>>();
    /// <summary>
    /// Holds, per set, the prefabs found in the 读档资源索引 asset for the DLC map IDs 19–22.
    /// </summary>
    private Dictionary<EquipBase.装备套装, List<GameObject>> _DLC套装缓存 = new Dictionary<EquipBase.装备套装, List<GameObject>>();
    /// <summary>
    /// The three whitelists hold exact GameObject.name values to match in the index. The first two
    /// are the shared weapon part of the DLC pools; the third is used only by 获取镜世界专属武器池.
    /// </summary>
    private static readonly string[] 东方DLC通用武器白名单 = new string[] { "三尖两刃刀", "九环锡杖", "拂尘" };
    private static readonly string[] 诸神DLC通用武器白名单 = new string[] { "胜利之剑", "永恒之枪", "镜之盾", "海姆达尔的号角" };
    private static readonly string[] 镜世界武器白名单 = new string[] { "大马士革刀", "显卡之锤", "牛排战斧", "章鱼权杖", "蘑菇法杖", "赛博之枪" };
    /// <summary>
    /// Its public List&lt;GameObject&gt; fields are also scanned by reflection in 构建套装索引. When it
    /// is left unassigned, Awake and 构建套装索引 look it up.
    /// </summary>
    public 装备掉率配置 掉率管理;
    public List<GameObject> 倒吊人套装;
    public List<GameObject> 纵火者套装;
    public List<GameObject> 蛮王套装;
    public List<GameObject> 门之钥套装;
    public List<GameObject> 魔术师套装;
    public List<GameObject> 酒仙套装;
    public List<GameObject> 执政官套装;
    public List<GameObject> 吸血鬼套装;
    public List<GameObject> 欺诈者套装;
    public List<GameObject> 月亮套装;
    public List<GameObject> 法老套装;     // 新增法老/太阳对应的法老装
    public List<GameObject> 愚者套装;     // 新增虚空之主对应的愚者装
    public List<GameObject> 恶魔套装;     // 新增神社巫女对应的恶魔装
    public List<GameObject> 猎魔人套装;
    public List<GameObject> 邪教徒套装;
    public List<GameObject> 圣骑士套装;
    public List<GameObject> 龙王套装;
    public List<GameObject> 雪王套装;
    public List<GameObject> 小丑套装;
    public List<GameObject> 星辰祭司套装;
    public List<GameObject> 农夫套装;
    public List<GameObject> 亡灵之主套装;
    public List<GameObject> 符卡套装;
    public List<GameObject> 血族亲王套装;
    public List<GameObject> 剑圣套装;
    public List<GameObject> 黑童话套装;
    public List<GameObject> 探险者套装;
    public List<GameObject> 黑山羊套装;   // 新增莎布尼古拉丝对应的黑山羊装
    public List<GameObject> 元素博士套装;
    public List<GameObject> 毒师套装;
    /// <summary>
    /// These four fields are mirrored by 同步历史字段 with 农夫套装, 符卡套装, 剑圣套装 and 黑童话套装 respectively.
    /// </summary>
    public List<GameObject> 生命之泉套装; // 历史兼容字段
    public List<GameObject> 机关大师套装; // 历史兼容字段
    public List<GameObject> 荒野猎魂者套装; // 历史兼容字段
    public List<GameObject> 虚空行者套装; // 历史兼容字段
    /// <summary>
    /// Null means not built yet; 清理运行时套装缓存 resets these three fields to null.
    /// </summary>
    private List<GameObject> _传奇BOSS通用套装池缓存;
    private List<GameObject> _毒师Resources缓存;
    private List<GameObject> _镜世界武器缓存;

    /// <summary>
    /// The order matters. The sync runs first so that a filled legacy field makes its main field
    /// non-empty before 自动补齐空套装配置 decides which lists to fill. Caches are cleared last so that
    /// nothing computed before the lists settled survives.
    /// </summary>
    void Awake()
    {
        if (掉率管理 == null)
        {
            // Searches in this order: this object and its ancestors (inactive included), then this
            // object, then the whole scene (inactive included).
            掉率管理 = GetComponentInParent<装备掉率配置>(true);

            if (掉率管理 == null)
            {
                掉率管理 = GetComponent<装备掉率配置>();
            }

            if (掉率管理 == null)
            {
                掉率管理 = FindObjectOfType<装备掉率配置>(true);
            }
        }

        同步历史字段();
        自动补齐空套装配置();
        清理运行时套装缓存();
    }

    /// <summary>
    /// Must run after any change to the set list fields, because every cache holds results derived
    /// from them or from the Resources index.
    /// </summary>
    private void 清理运行时套装缓存()
    {
        _字段套装过滤缓存.Clear();
        _传奇单套装缓存.Clear();
        _传奇BOSS通用套装池缓存 = null;
        _毒师Resources缓存 = null;
        _DLC套装缓存.Clear();
        _镜世界武器缓存 = null;
        _索引预制体缓存.Clear();
    }

    private void 同步历史字段()
    {
        // 农夫/生命之泉（铁匠副本旧命名兼容）
        同步双向列表(ref 农夫套装, ref 生命之泉套装);

        // 符卡/机关大师（前期工具书场景旧命名兼容）
        同步双向列表(ref 符卡套装, ref 机关大师套装);

        // 剑圣/荒野猎魂者（角斗场亡魂旧命名兼容）
        同步双向列表(ref 剑圣套装, ref 荒野猎魂者套装);

        // 黑童话/虚空行者（游荡诗人旧命名兼容）
        同步双向列表(ref 黑童话套装, ref 虚空行者套装);
    }

    /// <summary>
    /// Copies in at most one direction and only into an empty side. If 主字段 is null or empty and 旧字段
    /// has items, 主字段 gets a new copy; in the reverse case 旧字段 gets one. When both sides are filled
    /// or both are empty, nothing changes. Example: 农夫套装 empty and 生命之泉套装 holding 3 prefabs gives
    /// 农夫套装 a new 3-item list. Later edits to one list are not seen by the other.
    /// </summary>
    private static void 同步双向列表(ref List<GameObject> 主字段, ref List<GameObject> 旧字段)
    {
        bool 主有 = 主字段 != null && 主字段.Count > 0;
        bool 旧有 = 旧字段 != null && 旧字段.Count > 0;

        if (!主有 && 旧有)
        {
            主字段 = new List<GameObject>(旧字段);
            return;
        }

        if (主有 && !旧有)
        {
            旧字段 = new List<GameObject>(主字段);
        }
    }

    /// <summary>
    /// Maps IDs 7–13 to one set field each and returns that field's own list, unfiltered. It
    /// returns null when the field is null or empty, or when the ID is outside 7–13. 取优先 returns
    /// the first non-empty of its two arguments; every call here passes null as the second.
    /// </summary>
    public List<GameObject> 获取后续副本套装(int 地图ID)
    {
        List<GameObject> 取优先(List<GameObject> 主, List<GameObject> 备)
        {
            if (主 != null && 主.Count > 0) return 主;
            if (备 != null && 备.Count > 0) return 备;
            return null;
        }

        switch (地图ID)
        {
            case 7: return 取优先(星辰祭司套装, null);
            case 8: return 取优先(亡灵之主套装, null);
            case 9: return 取优先(农夫套装, null);
            case 10: return 取优先(执政官套装, null);
            case 11: return 取优先(血族亲王套装, null);
            case 12: return 取优先(邪教徒套装, null);
            case 13: return 取优先(黑童话套装, null);
            default: return null;
        }
    }

    /// <summary>
    /// IDs 1–15 filter their set's field through 获取指定套装预制体. ID 18 builds the 获取镜世界掉落池 pool. IDs
    /// 19–22 combine a DLC set with one exclusive weapon name and a shared whitelist. IDs 16, 17
    /// and any other value return null.
    /// </summary>
    public List<GameObject> 获取副本套装掉落(int 地图ID)
    {
        switch (地图ID)
        {
            case 1: return 获取指定套装预制体(EquipBase.装备套装.纵火者, 纵火者套装);
            case 2: return 获取指定套装预制体(EquipBase.装备套装.蛮王, 蛮王套装);
            case 3: return 获取指定套装预制体(EquipBase.装备套装.门之钥, 门之钥套装);
            case 4: return 获取指定套装预制体(EquipBase.装备套装.魔术师, 魔术师套装);
            case 5: return 获取指定套装预制体(EquipBase.装备套装.倒吊人, 倒吊人套装);
            case 6: return 获取指定套装预制体(EquipBase.装备套装.雪王, 雪王套装);
            case 7: return 获取指定套装预制体(EquipBase.装备套装.星辰祭司, 星辰祭司套装);
            case 8: return 获取指定套装预制体(EquipBase.装备套装.亡灵之主, 亡灵之主套装);
            case 9: return 获取指定套装预制体(EquipBase.装备套装.农夫, 农夫套装);
            case 10: return 获取指定套装预制体(EquipBase.装备套装.执政官, 执政官套装);
            case 11: return 获取指定套装预制体(EquipBase.装备套装.血族亲王, 血族亲王套装);
            case 12: return 获取指定套装预制体(EquipBase.装备套装.邪教徒, 邪教徒套装);
            case 13: return 获取指定套装预制体(EquipBase.装备套装.黑童话, 黑童话套装);
            case 14: return 获取指定套装预制体(EquipBase.装备套装.元素博士, 元素博士套装);
            case 15: return 获取指定套装预制体(EquipBase.装备套装.猎魔人, 猎魔人套装);
            case 18: return 获取镜世界掉落池();
            case 19: return 获取DLC副本掉落池(EquipBase.装备套装.炼丹师, new string[] { "玲珑塔" }, 东方DLC通用武器白名单);
            case 20: return 获取DLC副本掉落池(EquipBase.装备套装.大圣, new string[] { "如意金箍棒" }, 东方DLC通用武器白名单);
            case 21: return 获取DLC副本掉落池(EquipBase.装备套装.战神, new string[] { "心灵权杖" }, 诸神DLC通用武器白名单);
            case 22: return 获取DLC副本掉落池(EquipBase.装备套装.冰霜巨人, new string[] { "雷神之锤" }, 诸神DLC通用武器白名单);
            default: return null;
        }
    }

    /// <summary>
    /// Builds a new pool on each call, in this order: set pieces from the index, then the exclusive
    /// weapons, then the shared weapons. Null entries and prefabs already in the pool are skipped,
    /// using a linear List.Contains check. It returns null instead of an empty list when nothing is
    /// found.
    /// </summary>
    private List<GameObject> 获取DLC副本掉落池(
        EquipBase.装备套装 套装类型,
        string[] 专属武器白名单,
        string[] 通用武器白名单)
    {
        List<GameObject> 池 = new List<GameObject>();

        List<GameObject> DLC套装 = 获取DLC副本套装预制体(套装类型);
        if (DLC套装 != null)
        {
            池.AddRange(DLC套装);
        }

        List<GameObject> 专属武器 = 获取索引白名单预制体(专属武器白名单);
        if (专属武器 != null)
        {
            for (int i = 0; i < 专属武器.Count; i++)
            {
                if (专属武器[i] != null && !池.Contains(专属武器[i]))
                {
                    池.Add(专属武器[i]);
                }
            }
        }

        List<GameObject> 通用武器 = 获取索引白名单预制体(通用武器白名单);
        if (通用武器 != null)
        {
            for (int i = 0; i < 通用武器.Count; i++)
            {
                if (通用武器[i] != null && !池.Contains(通用武器[i]))
                {
                    池.Add(通用武器[i]);
                }
            }
        }

        return 池.Count > 0 ? 池 : null;
    }

    /// <summary>
    /// Keeps every index prefab that has an EquipBase and whose name equals any whitelist entry.
    /// The result follows index order, not whitelist order, and a prefab listed twice in the index
    /// is added once. A null or empty whitelist returns null at once.
    /// </summary>
    private List<GameObject> 获取索引白名单预制体(string[] 白名单)
    {
        if (白名单 == null || 白名单.Length == 0)
        {
            return null;
        }

        // Example: the 东方 whitelist gives the key "三尖两刃刀|九环锡杖|拂尘".
        string 缓存键 = string.Join("|", 白名单);
        if (_索引预制体缓存.TryGetValue(缓存键, out List<GameObject> 已缓存) && 已缓存 != null && 已缓存.Count > 0)
        {
            return 已缓存;
        }

        List<GameObject> 结果 = new List<GameObject>();

        // Resources.Load returns null when the asset is absent. That leaves 结果 empty, so nothing
        // is cached and the load is retried on the next call.
        读档资源索引资产 索引 = Resources.Load<读档资源索引资产>("读档资源索引");
        if (索引 != null && 索引.装备预制体列表 != null)
        {
            for (int i = 0; i < 索引.装备预制体列表.Count; i++)
            {
                GameObject 预制体 = 索引.装备预制体列表[i];
                if (预制体 == null || 预制体.GetComponent<EquipBase>() == null)
                {
                    continue;
                }

                for (int j = 0; j < 白名单.Length; j++)
                {
                    if (预制体.name == 白名单[j] && !结果.Contains(预制体))
                    {
                        结果.Add(预制体);
                        break;
                    }
                }
            }
        }

        // Only non-empty results are stored; a whitelist that matches nothing is scanned again on
        // every call.
        if (结果.Count > 0)
        {
            _索引预制体缓存[缓存键] = 结果;
        }

        return 结果.Count > 0 ? 结果 : null;
    }

    /// <summary>
    /// Places the 毒师 pieces first, then appends each whitelisted weapon not already present. It
    /// returns null only when both sources are empty.
    /// </summary>
    private List<GameObject> 获取镜世界掉落池()
    {
        List<GameObject> 池 = new List<GameObject>();

        List<GameObject> 毒师池 = 获取毒师套装预制体();
        if (毒师池 != null)
        {
            池.AddRange(毒师池);
        }

        List<GameObject> 武器池 = 获取镜世界专属武器池();
        if (武器池 != null)
        {
            for (int i = 0; i < 武器池.Count; i++)
            {
                if (!池.Contains(武器池[i]))
                {
                    池.Add(武器池[i]);
                }
            }
        }

        return 池.Count > 0 ? 池 : null;
    }

    /// <summary>
    /// First tries 毒师套装 filtered to set 毒师; this path does not use the field cache. Otherwise it
    /// loads everything under Resources "装备/毒师" and keeps the prefabs whose EquipBase.套装 is 毒师.
    /// </summary>
    private List<GameObject> 获取毒师套装预制体()
    {
        List<GameObject> 主池 = 过滤套装列表(EquipBase.装备套装.毒师, 毒师套装);
        if (主池 != null && 主池.Count > 0)
        {
            return 主池;
        }

        // The Resources cache is rebuilt whenever it is empty, so a folder with no matching
        // prefabs is loaded again on every call.
        if (_毒师Resources缓存 == null || _毒师Resources缓存.Count == 0)
        {
            _毒师Resources缓存 = new List<GameObject>();
            GameObject[] 加载列表 = Resources.LoadAll<GameObject>("装备/毒师");
            for (int i = 0; i < 加载列表.Length; i++)
            {
                EquipBase 装备 = 加载列表[i] != null ? 加载列表[i].GetComponent<EquipBase>() : null;
                if (装备 != null && 装备.套装 == EquipBase.装备套装.毒师)
                {
                    _毒师Resources缓存.Add(加载列表[i]);
                }
            }
        }

        return _毒师Resources缓存.Count > 0 ? _毒师Resources缓存 : null;
    }

    /// <summary>
    /// Unlike the whitelist path, this matches by EquipBase.套装 alone, so any prefab name qualifies.
    /// The result is cached per set only when non-empty.
    /// </summary>
    private List<GameObject> 获取DLC副本套装预制体(EquipBase.装备套装 套装类型)
    {
        if (_DLC套装缓存.TryGetValue(套装类型, out List<GameObject> 缓存) && 缓存 != null && 缓存.Count > 0)
        {
            return 缓存;
        }

        List<GameObject> 结果 = new List<GameObject>();

        读档资源索引资产 索引 = Resources.Load<读档资源索引资产>("读档资源索引");
        if (索引 != null && 索引.装备预制体列表 != null)
        {
            for (int i = 0; i < 索引.装备预制体列表.Count; i++)
            {
                GameObject 预制体 = 索引.装备预制体列表[i];
                if (预制体 == null)
                {
                    continue;
                }

                EquipBase 装备 = 预制体.GetComponent<EquipBase>();
                if (装备 != null && 装备.套装 == 套装类型)
                {
                    结果.Add(预制体);
                }
            }
        }

        if (结果.Count > 0)
        {
            _DLC套装缓存[套装类型] = 结果;
            return 结果;
        }

        return null;
    }

    /// <summary>
    /// Uses the same exact-name matching as 获取索引白名单预制体, but does not require an EquipBase. Because
    /// the count check sees an empty list as unbuilt, an empty result is scanned again on the next
    /// call.
    /// </summary>
    private List<GameObject> 获取镜世界专属武器池()
    {
        if (_镜世界武器缓存 != null && _镜世界武器缓存.Count > 0)
        {
            return _镜世界武器缓存;
        }

        // Assigned before the scan, so an empty result leaves an empty list here rather than null.
        _镜世界武器缓存 = new List<GameObject>();

        读档资源索引资产 索引 = Resources.Load<读档资源索引资产>("读档资源索引");
        if (索引 != null && 索引.装备预制体列表 != null)
        {
            for (int i = 0; i < 索引.装备预制体列表.Count; i++)
            {
                GameObject 预制体 = 索引.装备预制体列表[i];
                if (预制体 == null)
                {
                    continue;
                }

                string 名称 = 预制体.name;
                for (int j = 0; j < 镜世界武器白名单.Length; j++)
                {
                    if (名称 == 镜世界武器白名单[j] && !_镜世界武器缓存.Contains(预制体))
                    {
                        _镜世界武器缓存.Add(预制体);
                        break;
                    }
                }
            }
        }

        return _镜世界武器缓存.Count > 0 ? _镜世界武器缓存 : null;
    }

    /// <summary>
    /// Checks substrings in a fixed order and the first match wins. Example: a key containing both
    /// "龙王" and "小丑" yields the 龙王 set. A null or empty key, or one that matches nothing, falls
    /// through to the combined pool.
    /// </summary>
    public List<GameObject> 获取传奇BOSS专属套装掉落(string 奖励套装名称Key)
    {
        if (!string.IsNullOrEmpty(奖励套装名称Key))
        {
            if (奖励套装名称Key.Contains("龙王"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.龙王, 龙王套装);
            }
            else if (奖励套装名称Key.Contains("小丑"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.小丑, 小丑套装);
            }
            else if (奖励套装名称Key.Contains("酒仙"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.酒仙, 酒仙套装);
            }
            else if (奖励套装名称Key.Contains("符卡") || 奖励套装名称Key.Contains("机关大师"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.符卡, 符卡套装);
            }
            else if (奖励套装名称Key.Contains("剑圣") || 奖励套装名称Key.Contains("荒野猎魂者"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.剑圣, 剑圣套装);
            }
            else if (奖励套装名称Key.Contains("愚者"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.愚者, 愚者套装);
            }
            else if (奖励套装名称Key.Contains("法老") || 奖励套装名称Key.Contains("太阳"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.法老, 法老套装);
            }
            else if (奖励套装名称Key.Contains("欺诈者"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.欺诈者, 欺诈者套装);
            }
            else if (奖励套装名称Key.Contains("黑山羊"))
            {
                return 获取指定套装预制体(EquipBase.装备套装.黑山羊, 黑山羊套装);
            }
        }

        // Fallback：遍历整个传奇BOSS通用掉落池（与"传奇BOSS通用套装池"同步）
        return 获取传奇BOSS通用套装池();
    }

    /// <summary>
    /// The boss script's type takes precedence. The key is consulted only when the type has no
    /// mapping or its set resolves to nothing.
    /// </summary>
    public List<GameObject> 获取传奇BOSS专属套装掉落(传奇BOSS基类 Boss脚本, string 奖励套装名称Key)
    {
        List<GameObject> 顺序专属池 = 获取传奇BOSS顺序套装池(Boss脚本);
        if (顺序专属池 != null && 顺序专属池.Count > 0)
        {
            return 顺序专属池;
        }

        return 获取传奇BOSS专属套装掉落(奖励套装名称Key);
    }

    /// <summary>
    /// Concatenates the six fields in order. It skips null entries but keeps duplicates and does no
    /// set filtering. The result is stored even when empty, but an empty cache counts as unbuilt
    /// and is rebuilt on the next call.
    /// </summary>
    public List<GameObject> 获取传奇BOSS通用套装池()
    {
        if (_传奇BOSS通用套装池缓存 != null && _传奇BOSS通用套装池缓存.Count > 0)
        {
            return _传奇BOSS通用套装池缓存;
        }

        List<GameObject> 结果 = new List<GameObject>();
        System.Action<List<GameObject>> 合并 = (列表) =>
        {
            if (列表 == null || 列表.Count == 0)
            {
                return;
            }

            for (int i = 0; i < 列表.Count; i++)
            {
                GameObject item = 列表[i];
                if (item != null)
                {
                    结果.Add(item);
                }
            }
        };

        合并(龙王套装);
        合并(小丑套装);
        合并(酒仙套装);
        合并(符卡套装);
        合并(剑圣套装);
        合并(愚者套装);

        _传奇BOSS通用套装池缓存 = 结果;
        return _传奇BOSS通用套装池缓存;
    }

    /// <summary>
    /// Uses `is` checks, so a subclass of a listed boss type maps to the same set, and the first
    /// matching check wins. Null or an unlisted type returns null, which sends the caller to the
    /// key lookup.
    /// </summary>
    private List<GameObject> 获取传奇BOSS顺序套装池(传奇BOSS基类 Boss脚本)
    {
        if (Boss脚本 == null)
        {
            return null;
        }

        if (Boss脚本 is 传奇BOSS_龙)
        {
            return 构建传奇套装池(EquipBase.装备套装.龙王);
        }

        if (Boss脚本 is 传奇BOSS_小丑)
        {
            return 构建传奇套装池(EquipBase.装备套装.小丑);
        }

        if (Boss脚本 is 传奇BOSS_毒蛛王)
        {
            return 构建传奇套装池(EquipBase.装备套装.酒仙);
        }

        if (Boss脚本 is 传奇BOSS_医生)
        {
            return 构建传奇套装池(EquipBase.装备套装.符卡);
        }

        if (Boss脚本 is 传奇BOSS_深红女爵)
        {
            return 构建传奇套装池(EquipBase.装备套装.剑圣);
        }

        if (Boss脚本 is 传奇BOSS_虚空之主)
        {
            return 构建传奇套装池(EquipBase.装备套装.愚者);
        }

        if (Boss脚本 is 传奇BOSS_巫女)
        {
            return 构建传奇套装池(EquipBase.装备套装.恶魔);
        }

        if (Boss脚本 is 传奇BOSS_恐怖小鹿)
        {
            return 构建传奇套装池(EquipBase.装备套装.月亮);
        }

        if (Boss脚本 is 古神BOSS_奈亚拉托提普)
        {
            return 构建传奇套装池(EquipBase.装备套装.法老);
        }

        if (Boss脚本 is 古神BOSS_犹格索托斯)
        {
            return 构建传奇套装池(EquipBase.装备套装.欺诈者);
        }

        if (Boss脚本 is 古神BOSS_莎布尼古拉丝)
        {
            return 构建传奇套装池(EquipBase.装备套装.黑山羊);
        }

        return null;
    }

    /// <summary>
    /// Resolves each set through its field and 获取指定套装预制体 and appends the results in sequence order,
    /// skipping nulls. Example: 龙王 alone, with 龙王套装 holding 4 prefabs of set 龙王, gives a 4-item
    /// list cached under 龙王. A null or empty sequence, or a result with nothing in it, returns
    /// null.
    /// </summary>
    private List<GameObject> 构建传奇套装池(params EquipBase.装备套装[] 套装序列)
    {
        if (套装序列 == null || 套装序列.Length == 0)
        {
            return null;
        }

        if (套装序列.Length == 1 && _传奇单套装缓存.TryGetValue(套装序列[0], out List<GameObject> 缓存) && 缓存 != null && 缓存.Count > 0)
        {
            return 缓存;
        }

        List<GameObject> 结果 = new List<GameObject>();

        System.Action<EquipBase.装备套装> 合并套装 = (套装类型) =>
        {
            List<GameObject> 候选列表 = 获取套装字段列表(套装类型);
            List<GameObject> 套装候选 = 获取指定套装预制体(套装类型, 候选列表);
            if (套装候选 == null || 套装候选.Count == 0)
            {
                return;
            }

            for (int i = 0; i < 套装候选.Count; i++)
            {
                GameObject item = 套装候选[i];
                if (item != null)
                {
                    结果.Add(item);
                }
            }
        };

        for (int i = 0; i < 套装序列.Length; i++)
        {
            合并套装(套装序列[i]);
        }

        if (结果.Count == 0)
        {
            return null;
        }

        if (套装序列.Length == 1)
        {
            _传奇单套装缓存[套装序列[0]] = 结果;
        }

        return 结果;
    }

    /// <summary>
    /// Returns the set's own inspector list. Legacy fields are never returned, and any set not
    /// listed, such as the DLC sets, yields null.
    /// </summary>
    private List<GameObject> 获取套装字段列表(EquipBase.装备套装 套装类型)
    {
        switch (套装类型)
        {
            case EquipBase.装备套装.倒吊人: return 倒吊人套装;
            case EquipBase.装备套装.纵火者: return 纵火者套装;
            case EquipBase.装备套装.蛮王: return 蛮王套装;
            case EquipBase.装备套装.门之钥: return 门之钥套装;
            case EquipBase.装备套装.魔术师: return 魔术师套装;
            case EquipBase.装备套装.酒仙: return 酒仙套装;
            case EquipBase.装备套装.执政官: return 执政官套装;
            case EquipBase.装备套装.吸血鬼: return 吸血鬼套装;
            case EquipBase.装备套装.欺诈者: return 欺诈者套装;
            case EquipBase.装备套装.月亮: return 月亮套装;
            case EquipBase.装备套装.法老: return 法老套装;
            case EquipBase.装备套装.愚者: return 愚者套装;
            case EquipBase.装备套装.恶魔: return 恶魔套装;
            case EquipBase.装备套装.猎魔人: return 猎魔人套装;
            case EquipBase.装备套装.邪教徒: return 邪教徒套装;
            case EquipBase.装备套装.圣骑士: return 圣骑士套装;
            case EquipBase.装备套装.龙王: return 龙王套装;
            case EquipBase.装备套装.雪王: return 雪王套装;
            case EquipBase.装备套装.小丑: return 小丑套装;
            case EquipBase.装备套装.星辰祭司: return 星辰祭司套装;
            case EquipBase.装备套装.农夫: return 农夫套装;
            case EquipBase.装备套装.亡灵之主: return 亡灵之主套装;
            case EquipBase.装备套装.符卡: return 符卡套装;
            case EquipBase.装备套装.血族亲王: return 血族亲王套装;
            case EquipBase.装备套装.剑圣: return 剑圣套装;
            case EquipBase.装备套装.黑童话: return 黑童话套装;
            case EquipBase.装备套装.探险者: return 探险者套装;
            case EquipBase.装备套装.黑山羊: return 黑山羊套装;
            case EquipBase.装备套装.元素博士: return 元素博士套装;
            case EquipBase.装备套装.毒师: return 毒师套装;
            default: return null;
        }
    }

    /// <summary>
    /// Keeps every non-null entry that has an EquipBase, whatever its set. It serves as the
    /// fallback when set filtering finds nothing.
    /// </summary>
    private List<GameObject> 提取有效装备预制体(List<GameObject> 源列表)
    {
        if (源列表 == null || 源列表.Count == 0)
        {
            return null;
        }

        List<GameObject> 输出 = new List<GameObject>();
        for (int i = 0; i < 源列表.Count; i++)
        {
            GameObject item = 源列表[i];
            if (item == null || item.GetComponent<EquipBase>() == null)
            {
                continue;
            }

            输出.Add(item);
        }

        return 输出.Count > 0 ? 输出 : null;
    }

    /// <summary>
    /// Tries four sources in turn: the cache, the candidates filtered by set, all valid candidates
    /// (with a warning), and the reflection index. Caching needs 候选列表 to be the same instance as
    /// the set's field. Example: 龙王套装 holds 3 prefabs, 2 of set 龙王; this returns and caches the 2.
    /// If none match, all 3 are returned uncached.
    /// </summary>
    public List<GameObject> 获取指定套装预制体(EquipBase.装备套装 套装类型, List<GameObject> 候选列表)
    {
        List<GameObject> 目标套装字段 = 获取套装字段列表(套装类型);
        bool 可缓存 = 候选列表 != null && 目标套装字段 != null && ReferenceEquals(候选列表, 目标套装字段);
        if (可缓存 && _字段套装过滤缓存.TryGetValue(套装类型, out List<GameObject> 缓存) && 缓存 != null && 缓存.Count > 0)
        {
            return 缓存;
        }

        List<GameObject> 过滤结果 = 过滤套装列表(套装类型, 候选列表);
        if (过滤结果 != null && 过滤结果.Count > 0)
        {
            if (可缓存)
            {
                _字段套装过滤缓存[套装类型] = 过滤结果;
            }

            return 过滤结果;
        }

        // 关键兜底：套装不匹配时（例如旧字段/误填），回退为候选列表中的有效装备，避免“没掉落”
        List<GameObject> 字段兜底 = 提取有效装备预制体(候选列表);
        if (字段兜底 != null && 字段兜底.Count > 0)
        {
            Debug.LogWarning($"[套装管理] 套装过滤为空，已回退候选列表。目标套装={套装类型}, 候选数={字段兜底.Count}");
            return 字段兜底;
        }

        // The index is rebuilt by reflection over both objects every time this stage is reached;
        // it is not cached.
        Dictionary<EquipBase.装备套装, List<GameObject>> 索引 = 构建套装索引();
        if (索引 != null && 索引.TryGetValue(套装类型, out List<GameObject> 索引候选))
        {
            List<GameObject> 索引过滤 = 过滤套装列表(套装类型, 索引候选);
            if (索引过滤 != null && 索引过滤.Count > 0)
            {
                return 索引过滤;
            }

            List<GameObject> 索引兜底 = 提取有效装备预制体(索引候选);
            if (索引兜底 != null && 索引兜底.Count > 0)
            {
                Debug.LogWarning($"[套装管理] 套装索引过滤为空，已回退索引列表。目标套装={套装类型}, 索引数={索引兜底.Count}");
                return 索引兜底;
            }
        }
        return null;
    }

    /// <summary>
    /// Keeps the non-null entries whose EquipBase.套装 equals 期望套装, in source order and with
    /// duplicates kept. It returns null instead of an empty list.
    /// </summary>
    private List<GameObject> 过滤套装列表(EquipBase.装备套装 期望套装, List<GameObject> 源列表)
    {
        if (源列表 == null || 源列表.Count == 0)
        {
            return null;
        }

        List<GameObject> 输出 = new List<GameObject>();
        for (int i = 0; i < 源列表.Count; i++)
        {
            GameObject item = 源列表[i];
            if (item == null)
            {
                continue;
            }

            EquipBase 装备 = item.GetComponent<EquipBase>();
            if (装备 == null)
            {
                continue;
            }

            if (装备.套装 == 期望套装)
            {
                输出.Add(item);
            }
        }

        return 输出.Count > 0 ? 输出 : null;
    }

    /// <summary>
    /// Skips all filling when 掉率管理 is null. Otherwise each listed field that is null or empty gets
    /// a copy of the index list for its set, and fields that already hold items stay untouched.
    /// </summary>
    private void 自动补齐空套装配置()
    {
        if (掉率管理 == null)
        {
            return;
        }

        Dictionary<EquipBase.装备套装, List<GameObject>> 索引 = 构建套装索引();

        补齐列表(ref 倒吊人套装, EquipBase.装备套装.倒吊人, 索引);
        补齐列表(ref 纵火者套装, EquipBase.装备套装.纵火者, 索引);
        补齐列表(ref 蛮王套装, EquipBase.装备套装.蛮王, 索引);
        补齐列表(ref 门之钥套装, EquipBase.装备套装.门之钥, 索引);
        补齐列表(ref 魔术师套装, EquipBase.装备套装.魔术师, 索引);

        补齐列表(ref 酒仙套装, EquipBase.装备套装.酒仙, 索引);
        补齐列表(ref 执政官套装, EquipBase.装备套装.执政官, 索引);
        补齐列表(ref 吸血鬼套装, EquipBase.装备套装.吸血鬼, 索引);
        补齐列表(ref 欺诈者套装, EquipBase.装备套装.欺诈者, 索引);
        补齐列表(ref 月亮套装, EquipBase.装备套装.月亮, 索引);
        补齐列表(ref 法老套装, EquipBase.装备套装.法老, 索引);
        补齐列表(ref 愚者套装, EquipBase.装备套装.愚者, 索引);
        补齐列表(ref 恶魔套装, EquipBase.装备套装.恶魔, 索引);
        补齐列表(ref 猎魔人套装, EquipBase.装备套装.猎魔人, 索引);

        补齐列表(ref 邪教徒套装, EquipBase.装备套装.邪教徒, 索引);
        补齐列表(ref 圣骑士套装, EquipBase.装备套装.圣骑士, 索引);
        补齐列表(ref 龙王套装, EquipBase.装备套装.龙王, 索引);
        补齐列表(ref 雪王套装, EquipBase.装备套装.雪王, 索引);
        补齐列表(ref 小丑套装, EquipBase.装备套装.小丑, 索引);
        补齐列表(ref 星辰祭司套装, EquipBase.装备套装.星辰祭司, 索引);
        补齐列表(ref 农夫套装, EquipBase.装备套装.农夫, 索引);
        补齐列表(ref 亡灵之主套装, EquipBase.装备套装.亡灵之主, 索引);
        补齐列表(ref 符卡套装, EquipBase.装备套装.符卡, 索引);
        补齐列表(ref 血族亲王套装, EquipBase.装备套装.血族亲王, 索引);
        补齐列表(ref 剑圣套装, EquipBase.装备套装.剑圣, 索引);
        补齐列表(ref 黑童话套装, EquipBase.装备套装.黑童话, 索引);
        补齐列表(ref 探险者套装, EquipBase.装备套装.探险者, 索引);
        补齐列表(ref 黑山羊套装, EquipBase.装备套装.黑山羊, 索引);
        补齐列表(ref 毒师套装, EquipBase.装备套装.毒师, 索引);

        // Run because the fields just changed and the caches may hold results built from the old
        // lists.
        清理运行时套装缓存();
    }

    /// <summary>
    /// Uses one HashSet across both objects, so a prefab found in several lists is indexed once,
    /// under its own set. 掉率管理 is scanned first, so its entries come first. May also assign 掉率管理 as
    /// a side effect.
    /// </summary>
    private Dictionary<EquipBase.装备套装, List<GameObject>> 构建套装索引()
    {
        Dictionary<EquipBase.装备套装, List<GameObject>> 结果 = new Dictionary<EquipBase.装备套装, List<GameObject>>();
        HashSet<GameObject> 已收录 = new HashSet<GameObject>();

        if (掉率管理 == null)
        {
            掉率管理 = FindObjectOfType<装备掉率配置>(true);
        }

        if (掉率管理 != null)
        {
            扫描对象字段到索引(掉率管理, 结果, 已收录);
        }

        扫描对象字段到索引(this, 结果, 已收录);

        return 结果;
    }

    private void 扫描对象字段到索引(
        object 目标,
        Dictionary<EquipBase.装备套装, List<GameObject>> 结果,
        HashSet<GameObject> 已收录)
    {
        System.Type 类型 = 目标.GetType();
        // Only public instance fields are read. This object's private caches are skipped, so only
        // its set lists, legacy fields included, feed the index.
        FieldInfo[] 字段组 = 类型.GetFields(BindingFlags.Instance | BindingFlags.Public);

        for (int i = 0; i < 字段组.Length; i++)
        {
            FieldInfo 字段 = 字段组[i];
            // IsAssignableFrom accepts fields typed List<GameObject> or a subclass of it.
            if (!typeof(List<GameObject>).IsAssignableFrom(字段.FieldType))
            {
                continue;
            }

            List<GameObject> 列表 = 字段.GetValue(目标) as List<GameObject>;
            if (列表 == null)
            {
                continue;
            }

            for (int j = 0; j < 列表.Count; j++)
            {
                GameObject 预制体 = 列表[j];
                if (预制体 == null)
                {
                    continue;
                }

                // HashSet.Add returns false for a prefab already seen. This check runs before the
                // component check, so a repeated prefab is skipped even if it lacks EquipBase.
                if (!已收录.Add(预制体))
                {
                    continue;
                }

                EquipBase 装备 = 预制体.GetComponent<EquipBase>();
                // Prefabs marked 无套装 never enter the index.
                if (装备 == null || 装备.套装 == EquipBase.装备套装.无套装)
                {
                    continue;
                }

                if (!结果.TryGetValue(装备.套装, out List<GameObject> 套装列表))
                {
                    套装列表 = new List<GameObject>();
                    结果.Add(装备.套装, 套装列表);
                }

                套装列表.Add(预制体);
            }
        }
    }

    /// <summary>
    /// Only null or empty targets are filled; a set missing from the index leaves the target as it
    /// was. The target gets a new list, so it never shares an instance with the index.
    /// </summary>
    private void 补齐列表(
        ref List<GameObject> 目标列表,
        EquipBase.装备套装 套装类型,
        Dictionary<EquipBase.装备套装, List<GameObject>> 套装索引)
    {
        if (目标列表 != null && 目标列表.Count > 0)
        {
            return;
        }

        if (!套装索引.TryGetValue(套装类型, out List<GameObject> 来源))
        {
            return;
        }

        目标列表 = new List<GameObject>(来源);
    }
}
