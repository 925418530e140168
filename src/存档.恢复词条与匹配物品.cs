/*
 * Rebuilds save-loaded objects from saved records: equipment affixes, item and skin fields,
 * skills, and portrait prefabs. Each lookup tries a chain of sources in a fixed order: the
 * drop-rate affix pool, then the global load index, then per-list name caches, then the drop
 * tables. Most fall back to the saved values when no template is found. The name caches are lazy
 * dictionaries that ignore case. Each one stores a raw name, an object name and their 规范化存档键
 * forms, and the first entry for a key wins. The hierarchy-clearing helpers detach children before
 * destroying them, so matchers running in the same frame no longer see stale objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    ///   读档时按词条池、全局索引重建装备上的词条
    /// </summary>
    private void 恢复装备词条(EquipBase 装备组件, List<词条存档> 词条数据列表)
    {
        // A null equipment returns before anything is cleared. A null or empty record list still
        // wipes the existing affixes, because it returns only after the clear.
        if (装备组件 == null) return;

        //先清空已有词条
        装备组件.词条列表.Clear();
        // The container is normalized before the reverse loop walks its children. Walking
        // backwards keeps indices valid while children are detached.
        装备组件.标准化词条容器();
        for (int i = 装备组件.词条容器.childCount - 1; i >= 0; i--)
        {
            Transform child = 装备组件.词条容器.GetChild(i);
            // Only children carrying a 词条base are removed; other children of the container stay.
            if (child.GetComponent<词条base>() == null) continue;

            // Detaching first drops the child from childCount and from name lookups at once, since
            // Unity's Destroy only takes effect at the end of the frame.
            child.SetParent(null, false);
            child.gameObject.SetActive(false);
            Destroy(child.gameObject);
        }
        if (词条数据列表 == null || 词条数据列表.Count == 0) return;

        // When there is no affix pool, the global index is built once up front, and every affix
        // then resolves through _全局词条预制体缓存. The warning is logged only when the whole drop-rate
        // config is missing.
        var 掉率 = GamePlay.Instance != null ? GamePlay.Instance.掉率配置 : null;
        var 词条池 = 掉率 != null ? 掉率.词条池 : null;
        if (词条池 == null)
        {
            if (掉率 == null) Debug.LogWarning("[存档] 掉率配置为空，词条恢复将直接尝试全局读档索引/Resources 回退。");
            确保全局读档资源索引();
        }

        // The uniqueness set exists only when more than six records are saved. Smaller lists never
        // go through the unique-name check.
        HashSet<string> 本次已加载词条 = 词条数据列表.Count > 6 ? new HashSet<string>(StringComparer.Ordinal) : null;
        Dictionary<string, 词条存档> 去重词条表 = new Dictionary<string, 词条存档>(StringComparer.Ordinal);

        for (int i = 0; i < 词条数据列表.Count; i++)
        {
            var 词条数据 = 词条数据列表[i];
            if (词条数据 == null || string.IsNullOrEmpty(词条数据.词条名称)) continue;
            // Only names that 是不可自然获得词条 accepts are deduplicated; other names may appear several
            // times.
            if (!是不可自然获得词条(词条数据.词条名称)) continue;

            // This keeps the record with the highest 属性增伤百分比, and a tie keeps the earlier one.
            // Example: A(10), A(25), B gives the table A→A(25), and A(10) is skipped below.
            if (!去重词条表.TryGetValue(词条数据.词条名称, out var 旧数据) ||
                词条数据.属性增伤百分比 > 旧数据.属性增伤百分比)
            {
                去重词条表[词条数据.词条名称] = 词条数据;
            }
        }

        int 跳过数量 = 0;
        foreach (var 词条数据 in 词条数据列表)
        {
            if (词条数据 == null) continue;
            // Records are compared by reference. A deduplicated name is restored only from the
            // exact record the table kept, and every other record with that name is counted as
            // skipped.
            if (!string.IsNullOrEmpty(词条数据.词条名称)
                && 去重词条表.TryGetValue(词条数据.词条名称, out var 冲突数据)
                && !ReferenceEquals(冲突数据, 词条数据))
            {
                跳过数量++;
                continue;
            }
            // Add returns false on the second sighting of a unique name, so only the first
            // occurrence in list order is restored.
            if (本次已加载词条 != null && EquipBase.是唯一词条名称(词条数据.词条名称) && !本次已加载词条.Add(词条数据.词条名称))
            {
                跳过数量++;
                continue;
            }
            var 词条预制体 = 词条池 != null ? 词条池.查找词条预制体(词条数据.词条名称) : null;
            if (词条预制体 == null)
            {
                // Prefab lookup order: the affix pool, then the exact name in the global affix
                // cache, then its 规范化存档键 form.
                确保全局读档资源索引();
                if (!string.IsNullOrEmpty(词条数据.词条名称))
                {
                    _全局词条预制体缓存.TryGetValue(词条数据.词条名称, out 词条预制体);
                    if (词条预制体 == null)
                    {
                        string 规范化名字 = 规范化存档键(词条数据.词条名称);
                        if (!string.IsNullOrEmpty(规范化名字)) _全局词条预制体缓存.TryGetValue(规范化名字, out 词条预制体);
                    }
                }
            }
            GameObject 词条对象;

            // When no prefab exists, a bare object with only 词条base is built, so the saved numbers
            // still land on a component.
            if (词条预制体 == null)
            {
                Debug.LogWarning($"[存档] 词条预制体 '{词条数据.词条名称}' 未在词条池中找到，使用存档数据兜底重建。");
                词条对象 = new GameObject(词条数据.词条名称);
                词条对象.transform.SetParent(装备组件.词条容器);
                词条对象.transform.localPosition = Vector3.zero;
                词条对象.transform.localScale = Vector3.one;
                词条对象.AddComponent<词条base>();
            }
            else
            {
                //直接实例化词条预制体
                词条对象 = Instantiate(词条预制体, 装备组件.词条容器);
                词条对象.transform.localPosition = Vector3.zero;
                词条对象.transform.localScale = Vector3.one;
            }

            // A prefab without 词条base is destroyed immediately and never enters 词条列表.
            var 词条组件 = 词条对象.GetComponent<词条base>();
            if (词条组件 != null)
            {
                //设置父装备
                词条组件.父装备 = 装备组件;

                //应用存储的数值
                词条数据.应用到词条组件(词条组件);

                //存档没有可靠序列化类型对象，按已确认的词条名恢复战斗类型
                词条组件.应用存档后数值修正();

                //平等添加到词条列表，由读档后统一按通用增伤重算
                装备组件.词条列表.Add(词条组件);
            }
            else
            {
                DestroyImmediate(词条对象);
            }
        }

        // Records skipped as duplicates are only logged. They are dropped from the rebuilt
        // equipment, and nothing else is done with them.
        if (跳过数量 > 0)
        {
            Debug.LogWarning($"[存档] 装备词条自愈：装备「{装备组件.装备名字}」跳过 {跳过数量} 条重复词条（不可自然获得词条重复或超限唯一词条）。");
        }
    }

    /// <summary>
    ///   将存档中的物品属性同步到物品组件
    /// </summary>
    public void 同步物品属性(物品存档 存档数据, Goodsbase 物品组件)
    {
        if (存档数据 == null || 物品组件 == null) return;

        // Skins restore only count and lock from the save, then return early. Name, quality and
        // value come from the instantiated object.
        if (存档数据.是皮肤)
        {
            物品组件.数量 = 存档数据.numeber;
            物品组件.锁定装备 = 存档数据.锁定装备;
            var skin = 物品组件.GetComponent<皮肤base>();
            if (skin != null)
            {
                皮肤base 模板皮肤 = null;
                // The template is searched in the global index first, then by 装备名字 in 物品管理.物品表.
                // The global index lookup always returns null for records flagged 是装备.
                var 模板预制体 = 从全局索引匹配普通物品预制体(存档数据);
                if (模板预制体 != null) 模板皮肤 = 模板预制体.GetComponent<皮肤base>();
                if (模板皮肤 == null && 物品管理 != null && 物品管理.物品表 != null)
                {
                    var 旧模板 = 匹配找到物体(存档数据.装备名字, 物品管理.物品表);
                    if (旧模板 != null) 模板皮肤 = 旧模板.GetComponent<皮肤base>();
                }
                if (模板皮肤 != null)
                {
                    //读档必须补回预制体上配置的外观数据；旧存档字段缺失/为0时不能回退成“战士”默认皮肤
                    skin.立绘序号 = 模板皮肤.立绘序号;
                    skin.皮肤ID = 模板皮肤.皮肤ID;
                    skin.来源类型 = 模板皮肤.来源类型;
                    skin.独立皮肤预制体 = 模板皮肤.独立皮肤预制体;
                    skin.独立皮肤资源路径 = 模板皮肤.独立皮肤资源路径;
                    // New lists are built, so the restored skin never shares a list instance with
                    // its template prefab.
                    skin.适配职业 = 模板皮肤.适配职业 != null
                        ? new List<character.职业>(模板皮肤.适配职业)
                        : new List<character.职业>();
                    var 数字词典 = new List<皮肤base.职业立绘映射>();
                    if (模板皮肤.职业特定立绘序号 != null)
                    {
                        foreach (var 映射 in 模板皮肤.职业特定立绘序号)
                        {
                            // Null mappings are dropped, and each mapping that remains is copied
                            // into a new object.
                            if (映射 == null) continue;
                            数字词典.Add(new 皮肤base.职业立绘映射
                            {
                                职业 = 映射.职业,
                                立绘序号 = 映射.立绘序号
                            });
                        }
                    }
                    skin.职业特定立绘序号 = 数字词典;
                }
                else
                {
                    // With no template, only 立绘序号 comes from the save. 适配职业 is replaced only when
                    // the save has a list, and the other appearance fields keep their current
                    // values.
                    skin.立绘序号 = 存档数据.立绘序号;
                    if (存档数据.适配职业 != null)
                        skin.适配职业 = new List<character.职业>(存档数据.适配职业);
                }
            }
            return;
        }

        //装备数值保留 EquipBase 的种子/皮肤数据；只恢复名称、品质、数量和价值等明确属性
        物品组件.物品名字 = 存档数据.装备名字;
        物品组件.主描述 = 存档数据.装备主描述;
        物品组件.品质 = 存档数据.品质;
        物品组件.数量 = 存档数据.numeber;
        物品组件.价值 = 存档数据.priece;
        物品组件.锁定装备 = 存档数据.锁定装备;

        // Core lookup order: the recruit gem pool, then the item table, then the saved integer
        // cast to 镶嵌材料.核心属性. 根据品质匹配属性 runs once the core is settled.
        var 材料 = 物品组件.GetComponent<镶嵌材料>();
        if (材料 != null)
        {
            // 先把品质/基础属性恢复，然后尝试从存档恢复“核心”属性（优先在运行时的宝石池或预制体表中查找对应核心），
            // 若找不到再回退到存档中保存的核心属性值。
            材料.品质 = 存档数据.品质;

            // 先尝试在招募的宝石池中查找同名材料并复制其核心
            bool 已找到核心 = false;
            // Any exception during the pool scan is swallowed, and the scan counts as not found.
            try
            {
                var 招募实例 = UnityEngine.Object.FindFirstObjectByType<招募>();
                if (招募实例 != null && 招募实例.宝石池 != null)
                {
                    foreach (var p in 招募实例.宝石池)
                    {
                        if (p == null) continue;
                        var pg = p.GetComponent<Goodsbase>();
                        if (pg != null && pg.物品名字 == 材料.物品名字)
                        {
                            var pm = p.GetComponent<镶嵌材料>();
                            if (pm != null)
                            {
                                材料.核心 = pm.核心;
                                已找到核心 = true;
                            }
                            // The first name match ends the scan even when it has no 镶嵌材料. In that
                            // case the search moves on to the item table.
                            break;
                        }
                    }
                }
            }
            catch { }

            // 如果宝石池没找到，则在物品管理的预制体表中按名字匹配并复制其核心
            if (!已找到核心 && 物品管理 != null && 物品管理.物品表 != null)
            {
                var 匹配模板 = 匹配找到物体(材料.物品名字, 物品管理.物品表);
                if (匹配模板 != null)
                {
                    var 模板材料 = 匹配模板.GetComponent<镶嵌材料>();
                    if (模板材料 != null)
                    {
                        材料.核心 = 模板材料.核心;
                        已找到核心 = true;
                    }
                }
            }

            // 最后回退：按存档中的核心属性赋值
            if (!已找到核心)
            {
                材料.核心 = (镶嵌材料.核心属性)存档数据.核心属性;
            }

            材料.根据品质匹配属性();
        }
    }

    /// <summary>
    ///   匹配找到预制体物体 - 【缓存版】
    /// </summary>
    public GameObject 匹配找到装备(string 名, List<EquipBase> 层)
    {
        // 确保读档依赖引用 runs before the argument checks, so it is called even for empty names.
        确保读档依赖引用();
        if (string.IsNullOrEmpty(名) || 层 == null) return null;

        // 取出（或首次构建）该装备列表对应的名字->预制体 缓存
        if (!_装备预制体缓存.TryGetValue(层, out var 缓存) || 缓存 == null)
        {
            // This cache is keyed by the list instance, so each equipment list gets its own name
            // map, built on first use. Each equipment adds up to four keys: 装备名字, gameObject.name
            // and the 规范化存档键 form of each.
            缓存 = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
            foreach (var eq in 层)
            {
                if (eq == null || string.IsNullOrEmpty(eq.装备名字)) continue;
                if (!缓存.ContainsKey(eq.装备名字))
                    缓存[eq.装备名字] = eq.gameObject;

                string 规范化存档名 = 规范化存档键(eq.装备名字);
                if (!string.IsNullOrEmpty(规范化存档名) && !缓存.ContainsKey(规范化存档名))
                    缓存[规范化存档名] = eq.gameObject;

                if (eq.gameObject != null && !string.IsNullOrEmpty(eq.gameObject.name))
                {
                    if (!缓存.ContainsKey(eq.gameObject.name))
                        缓存[eq.gameObject.name] = eq.gameObject;
                    string 规范化物体名 = 规范化存档键(eq.gameObject.name);
                    if (!string.IsNullOrEmpty(规范化物体名) && !缓存.ContainsKey(规范化物体名))
                        缓存[规范化物体名] = eq.gameObject;
                }
            }
            _装备预制体缓存[层] = 缓存;
        }

        // Lookup order: the raw name, then its normalized key, then a linear scan. The scan finds
        // entries added to the list after the cache was built, and it writes any hit back under
        // both keys.
        缓存.TryGetValue(名, out var 结果);
        if (结果 == null)
        {
            string 规范化查询名 = 规范化存档键(名);
            if (!string.IsNullOrEmpty(规范化查询名)) 缓存.TryGetValue(规范化查询名, out 结果);
        }
        if (结果 == null)
        {
            string 规范化查询名 = 规范化存档键(名);
            // The scan compares raw names ignoring case, and otherwise compares normalized keys.
            // The first equipment that matches wins.
            for (int i = 0; i < 层.Count; i++)
            {
                var eq = 层[i];
                if (eq == null || eq.gameObject == null) continue;
                bool 匹配 = string.Equals(eq.装备名字, 名, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(eq.gameObject.name, 名, StringComparison.OrdinalIgnoreCase);
                if (!匹配 && !string.IsNullOrEmpty(规范化查询名))
                {
                    string 装备名 = 规范化存档键(eq.装备名字);
                    string 物体名 = 规范化存档键(eq.gameObject.name);
                    匹配 = 装备名 == 规范化查询名 || 物体名 == 规范化查询名;
                }
                if (!匹配) continue;
                结果 = eq.gameObject;
                if (!缓存.ContainsKey(名)) 缓存[名] = 结果;
                if (!string.IsNullOrEmpty(规范化查询名) && !缓存.ContainsKey(规范化查询名))
                    缓存[规范化查询名] = 结果;
                break;
            }
        }
        return 结果;
    }

    /// <summary>
    ///   匹配找到预制体物品实例 - 【缓存版】
    /// </summary>
    public GameObject 匹配找到物体(string 名, List<Goodsbase> 层)
    {
        // Unlike the equipment cache, this one is shared and built only once, from whichever list
        // the first call passes. A null list on that first call leaves an empty cache that later
        // calls reuse.
        确保读档依赖引用();
        if (string.IsNullOrEmpty(名)) return null;
        // 初始化懒加载缓存
        if (_物品预制体缓存 == null)
        {
            _物品预制体缓存 = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
            if (层 != null)
            {
                foreach (var obj in 层)
                {
                    if (obj == null || string.IsNullOrEmpty(obj.物品名字)) continue;
                    if (!_物品预制体缓存.ContainsKey(obj.物品名字))
                        _物品预制体缓存[obj.物品名字] = obj.gameObject;

                    string 规范化存档名 = 规范化存档键(obj.物品名字);
                    if (!string.IsNullOrEmpty(规范化存档名) && !_物品预制体缓存.ContainsKey(规范化存档名))
                        _物品预制体缓存[规范化存档名] = obj.gameObject;

                    if (obj.gameObject != null && !string.IsNullOrEmpty(obj.gameObject.name))
                    {
                        if (!_物品预制体缓存.ContainsKey(obj.gameObject.name))
                            _物品预制体缓存[obj.gameObject.name] = obj.gameObject;
                        string 规范化物体名 = 规范化存档键(obj.gameObject.name);
                        if (!string.IsNullOrEmpty(规范化物体名) && !_物品预制体缓存.ContainsKey(规范化物体名))
                            _物品预制体缓存[规范化物体名] = obj.gameObject;
                    }
                }
            }
        }

        _物品预制体缓存.TryGetValue(名, out var result);
        if (result == null)
        {
            string 规范化查询名 = 规范化存档键(名);
            if (!string.IsNullOrEmpty(规范化查询名)) _物品预制体缓存.TryGetValue(规范化查询名, out result);
        }

        // Later lists are used only in this linear fallback, which adds any hit to the shared
        // cache.
        if (result == null && 层 != null)
        {
            string 规范化查询名 = 规范化存档键(名);
            for (int i = 0; i < 层.Count; i++)
            {
                var obj = 层[i];
                if (obj == null || obj.gameObject == null) continue;
                bool 匹配 = string.Equals(obj.物品名字, 名, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(obj.gameObject.name, 名, StringComparison.OrdinalIgnoreCase);
                if (!匹配 && !string.IsNullOrEmpty(规范化查询名))
                {
                    string 物品名 = 规范化存档键(obj.物品名字);
                    string 物体名 = 规范化存档键(obj.gameObject.name);
                    匹配 = 物品名 == 规范化查询名 || 物体名 == 规范化查询名;
                }
                if (!匹配) continue;
                result = obj.gameObject;
                if (!_物品预制体缓存.ContainsKey(名)) _物品预制体缓存[名] = result;
                if (!string.IsNullOrEmpty(规范化查询名) && !_物品预制体缓存.ContainsKey(规范化查询名))
                    _物品预制体缓存[规范化查询名] = result;
                break;
            }
        }

        // The global index is ensured before the cache is checked again, because a miss here may
        // resolve once the index is built.
        if (result == null)
        {
            // 确保全局读档索引已建立后再查一次
            确保全局读档资源索引();

            _物品预制体缓存?.TryGetValue(名, out result);
            if (result == null)
            {
                string 规范化查询名 = 规范化存档键(名);
                if (!string.IsNullOrEmpty(规范化查询名)) _物品预制体缓存?.TryGetValue(规范化查询名, out result);
            }
        }

        if (result == null)
        {
            // The drop tables are the last resort; null is returned when none of the sources knows
            // the name.
            result = 在掉落表中查找物品(名);
        }

        return result;
    }

    /// <summary>
    ///   在掉落管理的5档物品掉落表中按名称精确查找预制体 - 兜底匹配
    /// </summary>
    private GameObject 在掉落表中查找物品(string 物品名)
    {
        // Cached hits return immediately. A miss falls through to a full rescan of the drop
        // tables, which fills in any keys the ContainsKey checks have not yet seen.
        if (string.IsNullOrEmpty(物品名)) return null;

        //先查掉落表缓存
        if (_掉落表物品缓存 != null && _掉落表物品缓存.TryGetValue(物品名, out var cached))
            return cached;
        if (_掉落表物品缓存 != null)
        {
            string 规范化查询名 = 规范化存档键(物品名);
            if (!string.IsNullOrEmpty(规范化查询名) && _掉落表物品缓存.TryGetValue(规范化查询名, out cached))
                return cached;
        }

        // Without a 掉落管理 reachable through the title screen, the method returns null and the cache
        // is left unchanged.
        var 掉落管理 = 层级.Instance?.标题画面?.GetComponent<标题画面>()?.掉落管理;
        if (掉落管理 == null) return null;

        // 用字典建立掉落表的名字 -> 预制体索引
        if (_掉落表物品缓存 == null)
        {
            _掉落表物品缓存 = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        }

        // The tables are scanned in this fixed order, so a name present in several tables resolves
        // to its entry in the earliest one.
        var 物品表列表 = new List<List<GameObject>>
        {
            掉落管理.优质物品掉落表,
            掉落管理.稀有物品掉落表,
            掉落管理.史诗物品掉落表,
            掉落管理.传说物品掉落表,
            掉落管理.神器物品掉落表,
        };

        foreach (var 表 in 物品表列表)
        {
            if (表 == null) continue;
            foreach (var prefab in 表)
            {
                if (prefab == null) continue;
                var goods = prefab.GetComponent<Goodsbase>();
                if (goods != null && !string.IsNullOrEmpty(goods.物品名字))
                {
                    //索引所有条目到缓存
                    if (!_掉落表物品缓存.ContainsKey(goods.物品名字))
                        _掉落表物品缓存[goods.物品名字] = prefab;
                    string 规范化物品名 = 规范化存档键(goods.物品名字);
                    if (!string.IsNullOrEmpty(规范化物品名) && !_掉落表物品缓存.ContainsKey(规范化物品名))
                        _掉落表物品缓存[规范化物品名] = prefab;
                    if (!string.IsNullOrEmpty(prefab.name))
                    {
                        if (!_掉落表物品缓存.ContainsKey(prefab.name))
                            _掉落表物品缓存[prefab.name] = prefab;
                        string 规范化预制体名 = 规范化存档键(prefab.name);
                        if (!string.IsNullOrEmpty(规范化预制体名) && !_掉落表物品缓存.ContainsKey(规范化预制体名))
                            _掉落表物品缓存[规范化预制体名] = prefab;
                    }

                    // During the scan, only an exact, case-sensitive name returns a result.
                    // Case-insensitive or normalized forms are looked up in the cache after the
                    // scan.
                    if (goods.物品名字 == 物品名)
                        return prefab;
                }
            }
        }
        // These cache checks after the scan resolve queries that differ from a stored name only by
        // case or by normalization.
        if (_掉落表物品缓存.TryGetValue(物品名, out cached)) return cached;
        string 规范化名 = 规范化存档键(物品名);
        if (!string.IsNullOrEmpty(规范化名) && _掉落表物品缓存.TryGetValue(规范化名, out cached)) return cached;
        return null;
    }

    /// <summary>
    ///   从“全局读档资源索引器”的缓存里按预制体名字/显示名字精确查找物品实例。
    ///
    /// 触发原因：
    ///   物品管理只查当前场景里“物品”父节点下的子对象；角色场景中的背包 UI 不在那里。
    ///   如果不补这个兜底查询，读档时匹配不到模板，createeqipment 会退化成 goods.item 的空占位，
    ///   最终保存出来只剩“某某1”，宝石/附魔这些实例字段全部丢掉。
    /// </summary>
    private GameObject 从全局索引匹配普通物品预制体(物品存档 w)
    {
        // Equipment records are excluded here. The saved prefab name is tried before 装备名字, both as
        // exact keys first.
        if (w == null || w.是装备) return null;
        确保全局读档资源索引();
        if (_物品预制体缓存 == null || _物品预制体缓存.Count == 0) return null;

        if (!string.IsNullOrEmpty(w.预制体名字) && _物品预制体缓存.TryGetValue(w.预制体名字, out var 预制体模板)) return 预制体模板;
        if (!string.IsNullOrEmpty(w.装备名字) && _物品预制体缓存.TryGetValue(w.装备名字, out var 装备名模板)) return 装备名模板;

        string 预制体键 = 规范化存档键(w.预制体名字);
        string 装备名键 = 规范化存档键(w.装备名字);

        // The normalized pass re-normalizes every cache key, and the first entry whose key equals
        // either saved key wins. Its cost grows with the cache size.
        foreach (var kv in _物品预制体缓存)
        {
            if (string.IsNullOrEmpty(kv.Key) || kv.Value == null) continue;
            string 键 = 规范化存档键(kv.Key);
            if (!string.IsNullOrEmpty(预制体键) && 键 == 预制体键) return kv.Value;
            if (!string.IsNullOrEmpty(装备名键) && 键 == 装备名键) return kv.Value;
        }
        return null;
    }

    /// <summary>
    ///   按技能名称创建技能实例（支持跨职业及跨类型搜索）
    /// </summary>
    public SkillBase 创建技能(技能存档 s, character.职业 z, string 类型, Transform tr)
    {
        // 层级.Instance must exist. A missing skill manager or an unknown name yields null, and
        // nothing is instantiated.
        var 预制体 = 层级.Instance.技能管理器 != null ? 层级.Instance.技能管理器.按名称获取技能预制体(z, 类型, s.技能名) : null;
        // The prefab is instantiated under tr. The caller gets null if the copy has no SkillBase.
        return 预制体 != null ? Instantiate(预制体.gameObject, tr).GetComponent<SkillBase>() : null;
    }

    /// <summary>
    ///   按名称创建被动技能实例（支持跨职业及跨类型搜索）
    /// </summary>
    public 被动技能 创建被动(技能存档 s, character.职业 z, string 类型, Transform tr)
    {
        // This works like 创建技能 but for passives, resolved through 按名称获取被动预制体.
        var 预制体 = 层级.Instance.技能管理器 != null ? 层级.Instance.技能管理器.按名称获取被动预制体(z, 类型, s.技能名) : null;
        return 预制体 != null ? Instantiate(预制体.gameObject, tr).GetComponent<被动技能>() : null;
    }

    public void 清理层级()
    {
        try
        {
            // Each area's children are destroyed; the area transforms themselves remain.
            if (层级.Instance == null)
            {
                return;
            }
            if (层级.Instance.玩家层 != null)
            {
                清理子级(层级.Instance.玩家层);
            }

            if (层级.Instance.复活区 != null)
            {
                清理子级(层级.Instance.复活区);
            }
            if (层级.Instance.待战区 != null)
            {
                清理子级(层级.Instance.待战区);
            }

            if (层级.Instance.宠物区 != null)
            {
                清理子级(层级.Instance.宠物区);
            }

            // 清掉 GamePlay.Instance 下残留的装备与物品，保留锻造工具小包/临时宝石/临时锻造材料库存
            if (GamePlay.Instance != null && GamePlay.Instance.transform != null)
            {
                // For each direct child of GamePlay, only that child's own children are cleared.
                // The three inventory transforms are skipped and keep their contents.
                for (int i = GamePlay.Instance.transform.childCount - 1; i >= 0; i--)
                {
                    var c = GamePlay.Instance.transform.GetChild(i);
                    if (c == null) continue;
                    if (c == GamePlay.Instance.锻造工具小包库存
                        || c == GamePlay.Instance.临时宝石库存
                        || c == GamePlay.Instance.临时锻造材料库存) continue;
                    清理子级(c);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// 立即脱离并销毁一个物体。
    /// 先脱离父级，避免同名旧对象在销毁生效前继续被读档匹配器找到。
    /// </summary>
    private static void 立即脱离并销毁(GameObject 对象)
    {
        if (对象 == null) return;

        // The variable holds the object's own transform. SetParent(null) detaches the object from
        // its parent, not the parent from anything.
        var 原父级 = 对象.transform;
        if (原父级 != null) 原父级.SetParent(null, false);
        对象.SetActive(false);
        UnityEngine.Object.Destroy(对象);
    }

    public void 清理子级(Transform 层)
    {
        try
        {
            if (层 == null)
            {
                return;
            }
            // 从后往前遍历可以避免下标偏移带来的“删一个、留一个”误差
            if (层.childCount > 0)
            {
                // Every child is destroyed whatever components it has, unlike the affix cleanup,
                // which filters by 词条base.
                for (int i = 层.childCount - 1; i >= 0; i--)
                {
                    var 子对象 = 层.GetChild(i);
                    if (子对象 != null && 子对象.gameObject != null)
                    {
                        立即脱离并销毁(子对象.gameObject);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public GameObject 获取立绘(character.职业 zy, int 立绘序号)
    {
        //获取预制体表
        List<GameObject> 立绘预制体表 = new List<GameObject>();
        // These are independent ifs, and several professions share one table. A profession not
        // listed keeps the empty list and returns null.
        if (zy == character.职业.刺客 || zy == character.职业.忍者 || zy == character.职业.暗影猎手) 立绘预制体表 = 层级.Instance.角色表.刺客立绘表;
        if (zy == character.职业.守墓人) 立绘预制体表 = 层级.Instance.角色表.守墓人立绘表;
        if (zy == character.职业.死灵法师) 立绘预制体表 = 层级.Instance.角色表.死灵法师立绘表;
        if (zy == character.职业.死亡骑士) 立绘预制体表 = 层级.Instance.角色表.死亡骑士立绘表;
        if (zy == character.职业.弓箭手 || zy == character.职业.猎人) 立绘预制体表 = 层级.Instance.角色表.弓箭手立绘表;
        if (zy == character.职业.精灵游侠) 立绘预制体表 = 层级.Instance.角色表.精灵游侠立绘表;
        if (zy == character.职业.战士 || zy == character.职业.狂战士) 立绘预制体表 = 层级.Instance.角色表.战士立绘表;
        if (zy == character.职业.骑士) 立绘预制体表 = 层级.Instance.角色表.骑士立绘表;
        if (zy == character.职业.武僧 || zy == character.职业.气宗) 立绘预制体表 = 层级.Instance.角色表.武僧立绘表;
        if (zy == character.职业.剑宗) 立绘预制体表 = 层级.Instance.角色表.剑宗立绘表;
        if (zy == character.职业.法师 || zy == character.职业.雷法师 || zy == character.职业.冰法师) 立绘预制体表 = 层级.Instance.角色表.法师立绘表;
        if (zy == character.职业.炼金术士 || zy == character.职业.发明家 || zy == character.职业.火焰术士) 立绘预制体表 = 层级.Instance.角色表.炼金术士立绘表;
        if (zy == character.职业.牧师 || zy == character.职业.主教 || zy == character.职业.神眷者) 立绘预制体表 = 层级.Instance.角色表.牧师立绘表;

        //如果列表为空，则直接跳出 - 防止非法的清空
        if (立绘预制体表 == null || 立绘预制体表.Count == 0) return null;

        //立绘序号 = -1 表示无外观
        if (立绘序号 == -1) return null;

        //如果序号溢出，则返回第一个
        if (立绘序号 < 0 || 立绘序号 >= 立绘预制体表.Count) return 立绘预制体表[0];

        //返回预制体
        return 立绘预制体表[立绘序号];
    }


    /// <summary>
    /// 取立绘预制体的可见角色子节点，避免把放在预制体下的飞剑/宠物/技能实例算进皮肤。
    /// 仅外观预制体仍返回自身。
    /// </summary>
    private Transform 获取可见立绘源(GameObject 立绘预制体)
    {
        if (立绘预制体 == null || 立绘预制体.transform == null) return null;
        // Prefabs that 是仅外观预制体 accepts are returned whole, without searching their children.
        if (幻化外观适配器.是仅外观预制体(立绘预制体)) return 立绘预制体.transform;

        Transform 后备 = null;
        // The first active child with any SpriteRenderer in its subtree wins; the true argument
        // counts inactive renderers too. Failing that, the first non-null child is returned, then
        // the prefab root.
        for (int i = 0; i < 立绘预制体.transform.childCount; i++)
        {
            var 子 = 立绘预制体.transform.GetChild(i);
            if (子 == null) continue;
            if (后备 == null) 后备 = 子;
            if (子.gameObject.activeSelf && 子.GetComponentsInChildren<SpriteRenderer>(true).Length > 0) return 子;
        }
        return 后备 != null ? 后备 : 立绘预制体.transform;
    }
}
