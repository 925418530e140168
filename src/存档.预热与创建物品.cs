/*
 * Builds name-keyed prefab caches and equipment object pools in coroutines that spread the work
 * over frames, and rebuilds single items from save records. Both warm-up coroutines wait while a
 * load is running or inside the three-second post-load window, and most stages cut their batches
 * at about 6 ms of real time. 创建单个物品 sends a record down the equipment path or the plain-item
 * path, instantiates the prefab found, copies the saved fields, and re-attaches up to seven socket
 * materials. While a load is under way it also counts attempts, successes and failures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class 存档 : MonoBehaviour
{
    /// <summary>
    /// Warms the caches in a fixed order: equipment table lookups, the item prefab map, the
    /// drop-table map, and then the skill cache. The done flag is set only after every stage has
    /// run.
    /// </summary>
    private System.Collections.IEnumerator 预热读档缓存_分帧()
    {
        // A finished warm-up only clears the coroutine handle, so starting this coroutine again
        // does no further work.
        if (_读档缓存已预热)
        {
            _读档缓存预热协程 = null;
            yield break;
        }

        yield return null;
        // After one frame, the start is pushed back by a random delay between 0.1 and 0.5 seconds.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.5f));

        if (this.装备管理 != null)
        {
            // These are the same thirteen tables, in the same order, that 收集全部装备预制体 walks.
            List<EquipBase>[] 装备表列表 =
            {
                this.装备管理.剑,
                this.装备管理.斧,
                this.装备管理.长柄,
                this.装备管理.法杖,
                this.装备管理.弓,
                this.装备管理.盾,
                this.装备管理.副手,
                this.装备管理.头盔,
                this.装备管理.衣服,
                this.装备管理.裤子,
                this.装备管理.靴子,
                this.装备管理.护手,
                this.装备管理.饰品
            };

            float 装备预热批处理起点 = Time.realtimeSinceStartup;
            for (int i = 0; i < 装备表列表.Length; i++)
            {
                // After each wait the batch start is reset, so the frames spent waiting are not
                // charged to the 6 ms budget.
                while (_读档阶段中 || 处于读档后性能保护期(3f))
                {
                    yield return null;
                    装备预热批处理起点 = Time.realtimeSinceStartup;
                }

                List<EquipBase> 装备表 = 装备表列表[i];
                if (装备表 != null)
                {
                    // The lookup uses a placeholder name and its result is discarded. Each
                    // non-null table is passed once.
                    匹配找到装备("__prewarm__", 装备表);
                }

                // The budget is checked after each whole table. For example, if 7 ms have passed
                // since the batch began, the coroutine yields and starts a new batch. A single
                // slow table can still run past 6 ms.
                if ((Time.realtimeSinceStartup - 装备预热批处理起点) * 1000f >= 6f)
                {
                    yield return null;
                    装备预热批处理起点 = Time.realtimeSinceStartup;
                }
            }
        }

        // The dictionary is assigned before it is filled, so any later run skips this stage from
        // this point on.
        if (_物品预制体缓存 == null)
        {
            _物品预制体缓存 = new Dictionary<string, GameObject>();
            // A missing item manager is treated the same as having no table.
            List<Goodsbase> 物品数据表 = this.物品管理 != null ? this.物品管理.物品表 : null;
            if (物品数据表 != null)
            {
                float 物品预热批处理起点 = Time.realtimeSinceStartup;
                for (int i = 0; i < 物品数据表.Count; i++)
                {
                    while (_读档阶段中 || 处于读档后性能保护期(3f))
                    {
                        yield return null;
                        物品预热批处理起点 = Time.realtimeSinceStartup;
                    }

                    Goodsbase itemData = 物品数据表[i];
                    // Null entries and entries with empty names are skipped and never reach the
                    // cache.
                    if (itemData == null || string.IsNullOrEmpty(itemData.物品名字))
                    {
                        continue;
                    }

                    GameObject itemPrefab = itemData.gameObject;
                    // The first entry with a given name wins. Later duplicates keep the prefab
                    // stored earlier.
                    if (!_物品预制体缓存.ContainsKey(itemData.物品名字))
                    {
                        _物品预制体缓存[itemData.物品名字] = itemPrefab;
                    }

                    // Time is checked only on every 64th index (i = 63, 127, and so on), and the
                    // coroutine yields only if 6 ms have also passed. Up to 64 entries can
                    // therefore run between checks.
                    if ((i + 1) % 64 == 0 && (Time.realtimeSinceStartup - 物品预热批处理起点) * 1000f >= 6f)
                    {
                        yield return null;
                        物品预热批处理起点 = Time.realtimeSinceStartup;
                    }
                }
            }
        }

        if (_掉落表物品缓存 == null)
        {
            _掉落表物品缓存 = new Dictionary<string, GameObject>();
            // If any link in this chain is missing, 掉落管理 is null and the cache stays empty but
            // non-null.
            标题画面 标题管理 = 层级.Instance?.标题画面?.GetComponent<标题画面>();
            装备掉率配置 掉落管理 = 标题管理?.掉落管理;
            if (掉落管理 != null)
            {
                // The five tables are listed in rising quality. Because of the ContainsKey test
                // below, a name found in both 优质 and 稀有 maps to the 优质 prefab.
                List<List<GameObject>> 所有掉落表 = new List<List<GameObject>>
                {
                    掉落管理.优质物品掉落表,
                    掉落管理.稀有物品掉落表,
                    掉落管理.史诗物品掉落表,
                    掉落管理.传说物品掉落表,
                    掉落管理.神器物品掉落表
                };

                for (int t = 0; t < 所有掉落表.Count; t++)
                {
                    // This stage keeps no batch timer, so the wait only delays the work.
                    while (_读档阶段中 || 处于读档后性能保护期(3f))
                    {
                        yield return null;
                    }

                    List<GameObject> 当前掉落表 = 所有掉落表[t];
                    if (当前掉落表 != null)
                    {
                        for (int k = 0; k < 当前掉落表.Count; k++)
                        {
                            GameObject 掉落预制体 = 当前掉落表[k];
                            Goodsbase 掉落物品 = 掉落预制体 != null ? 掉落预制体.GetComponent<Goodsbase>() : null;
                            if (掉落物品 == null || string.IsNullOrEmpty(掉落物品.物品名字) || _掉落表物品缓存.ContainsKey(掉落物品.物品名字))
                            {
                                continue;
                            }

                            _掉落表物品缓存[掉落物品.物品名字] = 掉落预制体;
                        }
                    }

                    // The coroutine yields after every table whatever time has passed, so this
                    // stage takes at least five frames.
                    yield return null;
                }
            }
        }
        if (技能层级 != null)
        {
            while (_读档阶段中 || 处于读档后性能保护期(3f))
            {
                yield return null;
            }
            // Unity runs the nested enumerator to completion before this coroutine resumes.
            yield return 技能层级.预热缓存_分帧();
        }
        _读档缓存已预热 = true;
        _读档缓存预热协程 = null;
    }

    /// <summary>
    /// Calls 轻量预热池 on the shared equipment pool manager once for each distinct equipment prefab,
    /// using the same wait rules and 6 ms batches as the cache warm-up.
    /// </summary>
    private System.Collections.IEnumerator 启动期预热对象池与实例_分帧()
    {
        if (_启动期对象池已预热)
        {
            _启动期对象池预热协程 = null;
            yield break;
        }

        yield return null;

        // 避免在真正读档窗口中进行对象池预热，防止正式创建与预热抢同一资源。
        装备管理器 装备池管理器 = 装备管理器.获取实例();
        if (装备池管理器 != null)
        {
            // The list is already free of duplicates, so each prefab is warmed only once.
            List<GameObject> 装备预制体列表 = 收集全部装备预制体();
            float 装备池预热批处理起点 = Time.realtimeSinceStartup;
            for (int i = 0; i < 装备预制体列表.Count; i++)
            {
                while (_读档阶段中 || 处于读档后性能保护期(3f))
                {
                    yield return null;
                    装备池预热批处理起点 = Time.realtimeSinceStartup;
                }

                装备池管理器.轻量预热池(装备预制体列表[i]);

                // 预热过程本身会轻微抢占主线程，统一做分帧让出，减少游戏启动后的瞬时卡顿。
                if ((Time.realtimeSinceStartup - 装备池预热批处理起点) * 1000f >= 6f)
                {
                    yield return null;
                    装备池预热批处理起点 = Time.realtimeSinceStartup;
                }
            }
        }

        // The flag is set even when no pool manager exists, so warm-up is not tried again in that
        // case.
        _启动期对象池已预热 = true;
        _启动期对象池预热协程 = null;
    }

    /// <summary>
    /// Returns the distinct equipment GameObjects from all thirteen tables, in order of first
    /// appearance. A missing manager gives an empty list.
    /// </summary>
    private List<GameObject> 收集全部装备预制体()
    {
        List<GameObject> 装备预制体列表 = new List<GameObject>();
        HashSet<GameObject> 已收集预制体 = new HashSet<GameObject>();
        if (this.装备管理 == null)
        {
            return 装备预制体列表;
        }

        List<EquipBase>[] 装备表列表 =
        {
            this.装备管理.剑,
            this.装备管理.斧,
            this.装备管理.长柄,
            this.装备管理.法杖,
            this.装备管理.弓,
            this.装备管理.盾,
            this.装备管理.副手,
            this.装备管理.头盔,
            this.装备管理.衣服,
            this.装备管理.裤子,
            this.装备管理.靴子,
            this.装备管理.护手,
            this.装备管理.饰品
        };

        for (int tableIndex = 0; tableIndex < 装备表列表.Length; tableIndex++)
        {
            List<EquipBase> 装备表 = 装备表列表[tableIndex];
            if (装备表 == null)
            {
                continue;
            }

            for (int i = 0; i < 装备表.Count; i++)
            {
                EquipBase 装备数据 = 装备表[i];
                if (装备数据 == null)
                {
                    continue;
                }

                GameObject 装备预制体 = 装备数据.gameObject;
                // HashSet.Add returns false for a prefab already seen, which drops a duplicate
                // shared between tables.
                if (装备预制体 == null || !已收集预制体.Add(装备预制体))
                {
                    continue;
                }

                装备预制体列表.Add(装备预制体);
            }
        }

        return 装备预制体列表;
    }

    /// <summary>
    /// Returns the new instance under 层, or null when the record is null, no prefab is found, or
    /// instantiation fails. Equipment and plain items both go through 装备对象池辅助.直接实例化装备.
    /// </summary>
    public GameObject 创建单个物品(物品存档 w, Transform 层)
    {
        // Dependencies are resolved before 推断仓库索引 and the lookups use them.
        确保读档依赖引用();
        int 当前仓库索引 = 推断仓库索引(层);
        // The name is kept for logging and for the finally check. It is empty for a null record.
        string 当前物品名 = w != null ? w.装备名字 : string.Empty;
        记录背包打开关联日志("创建单个物品", w != null && w.是装备 ? "创建装备" : "创建普通物品", 当前仓库索引, 最近性能物品计数, 当前物品名);
        标记性能阶段("创建单个物品", w != null && w.是装备 ? "创建装备" : "创建普通物品", 当前仓库索引, 最近性能物品计数, 当前物品名);
        System.Diagnostics.Stopwatch 总耗时计时 = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            if (w == null)
            {
                // A load counts as under way if the flag is set or any warehouse is still pending.
                if (_读档阶段中 || _读档中仓库.Count > 0)
                {
                    _本次读档物品创建失败数++;
                    _本次读档疑似物品丢失 = true;
                }

                Debug.LogError("[存档] 创建单个物品收到空存档对象，已跳过。");
                return null;
            }

            // Attempts are counted only after the null check. A null record is counted as a
            // failure but not as an attempt.
            if (_读档阶段中 || _读档中仓库.Count > 0)
            {
                _本次读档物品创建尝试数++;
            }

            GameObject 预制体 = null;
            GameObject 新实例 = null;
            if (w.是装备)
            {
                System.Diagnostics.Stopwatch 查找装备计时 = System.Diagnostics.Stopwatch.StartNew();
                预制体 = 查找装备预制体(w);
                记录创建物品阶段耗时(当前物品名, 当前仓库索引, "查找装备预制体", 查找装备计时.ElapsedMilliseconds);
                if (预制体 != null)
                {
                    System.Diagnostics.Stopwatch 实例化本体计时 = System.Diagnostics.Stopwatch.StartNew();
                    新实例 = 装备对象池辅助.直接实例化装备(预制体, Vector3.zero, 层);
                    记录创建物品阶段耗时(当前物品名, 当前仓库索引, "实例化装备本体", 实例化本体计时.ElapsedMilliseconds);
                    if (新实例 != null)
                    {
                        EquipBase 装备数据 = 新实例.GetComponent<EquipBase>();
                        if (装备数据 != null)
                        {
                            System.Diagnostics.Stopwatch 同步属性计时 = System.Diagnostics.Stopwatch.StartNew();
                            // Base fields and affixes are copied before the sockets are filled, so
                            // the socket flags 开孔1–7 are set when the materials are attached.
                            同步装备属性(w, 装备数据);
                            记录创建物品阶段耗时(当前物品名, 当前仓库索引, "同步装备属性(含词条恢复)", 同步属性计时.ElapsedMilliseconds);
                        
                            if (装备数据.transform != null)
                            {
                                System.Diagnostics.Stopwatch 镶嵌恢复计时 = System.Diagnostics.Stopwatch.StartNew();
                                // Each of the seven slots is restored on its own. A null
                                // sub-record or a failed restore leaves that slot null.
                                装备数据.镶嵌宝石1 = 创建并挂载镶嵌材料(w.镶嵌1, 装备数据.transform);
                                装备数据.镶嵌宝石2 = 创建并挂载镶嵌材料(w.镶嵌2, 装备数据.transform);
                                装备数据.镶嵌宝石3 = 创建并挂载镶嵌材料(w.镶嵌3, 装备数据.transform);
                                装备数据.镶嵌宝石4 = 创建并挂载镶嵌材料(w.镶嵌4, 装备数据.transform);
                                装备数据.镶嵌宝石5 = 创建并挂载镶嵌材料(w.镶嵌5, 装备数据.transform);
                                装备数据.镶嵌宝石6 = 创建并挂载镶嵌材料(w.镶嵌6, 装备数据.transform);
                                装备数据.镶嵌宝石7 = 创建并挂载镶嵌材料(w.镶嵌7, 装备数据.transform);
                                记录创建物品阶段耗时(当前物品名, 当前仓库索引, "恢复镶嵌材料", 镶嵌恢复计时.ElapsedMilliseconds);

                                // The socket properties are refreshed only when at least one
                                // material was attached.
                                bool 有镶嵌宝石 = false;
                                if (装备数据.镶嵌宝石1 != null || 装备数据.镶嵌宝石2 != null || 
                                    装备数据.镶嵌宝石3 != null || 装备数据.镶嵌宝石4 != null ||
                                    装备数据.镶嵌宝石5 != null || 装备数据.镶嵌宝石6 != null ||
                                    装备数据.镶嵌宝石7 != null)
                                {
                                    有镶嵌宝石 = true;
                                }

                                if (有镶嵌宝石)
                                {
                                    // A failed refresh is only logged, and the equipment is still
                                    // returned.
                                    try
                                    {
                                        System.Diagnostics.Stopwatch 刷新镶嵌属性计时 = System.Diagnostics.Stopwatch.StartNew();
                                        装备数据.标记镶嵌属性需要更新();
                                        装备数据.刷新镶嵌属性();
                                        记录创建物品阶段耗时(当前物品名, 当前仓库索引, "刷新镶嵌属性", 刷新镶嵌属性计时.ElapsedMilliseconds);
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.LogError("刷新装备 " + 装备数据.装备名字 + " 镶嵌属性时出错: " + e.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Plain items are tried by saved item name, then by saved prefab name, and then
                // through the global index.
                List<Goodsbase> 物品表 = this.物品管理 != null ? this.物品管理.物品表 : null;
                System.Diagnostics.Stopwatch 查找物品计时 = System.Diagnostics.Stopwatch.StartNew();
                预制体 = 匹配找到物体(w.装备名字, 物品表);
                if (预制体 == null && !string.IsNullOrEmpty(w.预制体名字))
                {
                    预制体 = 匹配找到物体(w.预制体名字, 物品表);
                }

                if (预制体 == null)
                {
                    预制体 = 从全局索引匹配普通物品预制体(w);
                }
                记录创建物品阶段耗时(当前物品名, 当前仓库索引, "查找普通物品预制体", 查找物品计时.ElapsedMilliseconds);

                if (预制体 != null)
                {
                    System.Diagnostics.Stopwatch 实例化本体计时 = System.Diagnostics.Stopwatch.StartNew();
                    新实例 = 装备对象池辅助.直接实例化装备(预制体, Vector3.zero, 层);
                    记录创建物品阶段耗时(当前物品名, 当前仓库索引, "实例化普通物品本体", 实例化本体计时.ElapsedMilliseconds);
                    if (新实例 != null)
                    {
                        Goodsbase 普通物品数据 = 新实例.GetComponent<Goodsbase>();
                        if (普通物品数据 != null)
                        {
                            System.Diagnostics.Stopwatch 同步物品计时 = System.Diagnostics.Stopwatch.StartNew();
                            同步物品属性(w, 普通物品数据);
                            记录创建物品阶段耗时(当前物品名, 当前仓库索引, "同步普通物品属性", 同步物品计时.ElapsedMilliseconds);
                        }
                    }
                }
            }

            // Success and failure are tallied only while loading. Any null instance marks the load
            // as possibly having lost items.
            if (_读档阶段中 || _读档中仓库.Count > 0)
            {
                if (新实例 != null)
                {
                    _本次读档物品创建成功数++;
                }
                else
                {
                    _本次读档物品创建失败数++;
                    _本次读档疑似物品丢失 = true;
                    Debug.LogError(string.Format("[存档] 读档创建物品失败: 名称={0}, 预制体={1}, 格子={2}, 是装备={3}, 类型={4}", w != null ? w.装备名字 : null, w != null ? w.预制体名字 : null, w != null ? (int?)w.格子索引 : null, w != null && w.是装备, w != null ? w.类型.ToString() : "null"));
                }
            }

            记录创建物品阶段耗时(当前物品名, 当前仓库索引, "创建单个物品总计", 总耗时计时.ElapsedMilliseconds);
            return 新实例;
        }
        finally
        {
            // The stage resets to idle only if it still names this item and warehouse. If a
            // different stage was marked during the call, it is left in place.
            if (最近性能阶段 == "创建单个物品" && 最近性能物品名 == 当前物品名 && 最近性能仓库索引 == 当前仓库索引)
            {
                标记性能阶段("空闲", "等待下一阶段");
            }
        }
    }

    /// <summary>
    /// Builds a key from type, weapon kind, item name and prefab name. For example, type 2, weapon
    /// 0, name "A" and an empty prefab name give "2|0|A|_". A null record gives an empty key, which
    /// turns caching off.
    /// </summary>
    private string 构建装备读档缓存键(物品存档 w)
    {
        if (w == null)
        {
            return string.Empty;
        }

        // Empty fields become "_" so every key keeps four parts.
        string 预制体名使用值 = string.IsNullOrEmpty(w.预制体名字) ? "_" : w.预制体名字;
        string 装备名使用值 = string.IsNullOrEmpty(w.装备名字) ? "_" : w.装备名字;
        return string.Format("{0}|{1}|{2}|{3}", (int)w.类型, (int)w.武器, 装备名使用值, 预制体名使用值);
    }

    /// <summary>
    /// The cache is tried first, then the tables picked by type, then broader fallback tables, then
    /// Resources, and last the global index.
    /// </summary>
    private GameObject 查找装备预制体(物品存档 w)
    {
        确保读档依赖引用();
        if (w == null)
        {
            return null;
        }

        string 缓存键 = 构建装备读档缓存键(w);
        // A cached prefab that Unity has destroyed compares equal to null, so it is looked up
        // again.
        if (!string.IsNullOrEmpty(缓存键) && _装备读档预制体缓存.TryGetValue(缓存键, out GameObject 缓存预制体) && 缓存预制体 != null)
        {
            return 缓存预制体;
        }

        GameObject 预制体 = null;

        // A weapon is searched first in the table for its kind, then in all five weapon tables,
        // and finally in 盾 and 副手.
        if (w.类型 == EquipBase.装备类型.武器)
        {
            // A weapon kind without a case here goes straight to the broad search below.
            switch (w.武器)
            {
                case EquipBase.武器类型.剑:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.剑);
                    break;
                case EquipBase.武器类型.斧:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.斧);
                    break;
                case EquipBase.武器类型.杖:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.法杖);
                    break;
                case EquipBase.武器类型.弓:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.弓);
                    break;
                case EquipBase.武器类型.长柄:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.长柄);
                    break;
            }

            if (预制体 == null)
            {
                预制体 = 在候选装备表中查找装备(w, this.装备管理.剑)
                    ?? 在候选装备表中查找装备(w, this.装备管理.斧)
                    ?? 在候选装备表中查找装备(w, this.装备管理.法杖)
                    ?? 在候选装备表中查找装备(w, this.装备管理.弓)
                    ?? 在候选装备表中查找装备(w, this.装备管理.长柄);
            }

            if (预制体 == null)
            {
                预制体 = 在候选装备表中查找装备(w, this.装备管理.盾)
                    ?? 在候选装备表中查找装备(w, this.装备管理.副手);
            }
        }
        else
        {
            switch (w.类型)
            {
                case EquipBase.装备类型.头盔:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.头盔);
                    break;
                case EquipBase.装备类型.手套:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.护手);
                    break;
                case EquipBase.装备类型.衣服:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.衣服);
                    break;
                case EquipBase.装备类型.裤子:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.裤子);
                    break;
                case EquipBase.装备类型.鞋子:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.靴子);
                    break;
                case EquipBase.装备类型.副手:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.盾)
                        ?? 在候选装备表中查找装备(w, this.装备管理.副手);
                    break;
                case EquipBase.装备类型.饰品:
                    预制体 = 在候选装备表中查找装备(w, this.装备管理.饰品);
                    break;
            }

            if (预制体 == null && w.类型 == EquipBase.装备类型.副手)
            {
                预制体 = 在候选装备表中查找装备(w, this.装备管理.盾)
                        ?? 在候选装备表中查找装备(w, this.装备管理.副手);
            }
        }

        // Hits from the tables are cached under the record's key.
        if (预制体 != null && !string.IsNullOrEmpty(缓存键))
        {
            _装备读档预制体缓存[缓存键] = 预制体;
        }

        // 如果从装备表没有找到，尝试直接从Resources加载
        if (预制体 == null)
        {
            if (!string.IsNullOrEmpty(w.预制体名字))
            {
                // The saved prefab name is used directly as the Resources path.
                预制体 = Resources.Load<GameObject>(w.预制体名字);
            }
            if (预制体 == null)
            {
                // The global index is the last resort, and a hit is logged as a warning.
                预制体 = 从全局索引匹配装备预制体(w);
                if (预制体 != null && !string.IsNullOrEmpty(缓存键))
                {
                    _装备读档预制体缓存[缓存键] = 预制体;
                    Debug.LogWarning($"[存档] 装备 '{w.装备名字}' 未在常规装备表中命中，已从全局读档索引恢复匹配到 '{预制体.name}'。");
                }
            }
            // A prefab loaded from Resources is cached here too.
            if (预制体 != null && !string.IsNullOrEmpty(缓存键))
            {
                _装备读档预制体缓存[缓存键] = 预制体;
            }
        }

        return 预制体;
    }

    /// <summary>
    /// An exact ordinal match on the GameObject name is tried first, and only then a match by item
    /// name. A null record or table gives null.
    /// </summary>
    private GameObject 在候选装备表中查找装备(物品存档 w, List<EquipBase> 装备表)
    {
        if (w == null || 装备表 == null)
        {
            return null;
        }

        if (!string.IsNullOrEmpty(w.预制体名字))
        {
            for (int 索引 = 0; 索引 < 装备表.Count; 索引++)
            {
                EquipBase 装备模板 = 装备表[索引];
                if (装备模板 == null || 装备模板.gameObject == null)
                {
                    continue;
                }

                if (string.Equals(装备模板.gameObject.name, w.预制体名字, StringComparison.Ordinal))
                {
                    return 装备模板.gameObject;
                }
            }
        }

        return 匹配找到装备(w.装备名字, 装备表);
    }

    /// <summary>
    /// Trims the name, removes a trailing "(Clone)" and lowercases it. For example, "  Gem(Clone) "
    /// becomes "gem". Null or whitespace gives an empty string.
    /// </summary>
    private static string 规范化存档键(string 名)
    {
        if (string.IsNullOrWhiteSpace(名))
        {
            return string.Empty;
        }

        string 文本 = 名.Trim();
        const string 克隆后缀 = "(Clone)";
        if (文本.EndsWith(克隆后缀, StringComparison.Ordinal))
        {
            文本 = 文本.Substring(0, 文本.Length - 克隆后缀.Length).Trim();
        }

        return 文本.ToLowerInvariant();
    }
    
    /// <summary>
    /// Returns the attached material component or null. Once a gem has been instantiated, each
    /// failure below destroys the instance before returning null.
    /// </summary>
    private 镶嵌材料 创建并挂载镶嵌材料(镶嵌材料存档 子存档, Transform 装备Transform)
    {
        if (子存档 == null || 装备Transform == null)
        {
            return null;
        }
        
        try
        {
            // 从物品管理中查找对应的宝石/符文物品
            GameObject 宝石模板 = 匹配找到物体(子存档.物品名字, this.物品管理.物品表);
            if (宝石模板 == null)
            {
                return null;
            }
            
            // 实例化宝石
            GameObject 宝石实例 = UnityEngine.Object.Instantiate(宝石模板);
            if (宝石实例 == null)
            {
                return null;
            }
            
            // 挂载到装备下（作为子物体）
            try
            {
                // SetParent keeps world placement by default, so local position and scale are
                // reset afterwards.
                宝石实例.transform.SetParent(装备Transform);
                宝石实例.transform.localPosition = Vector3.zero;
                宝石实例.transform.localScale = Vector3.one;
            }
            catch (Exception)
            {
                UnityEngine.Object.Destroy(宝石实例);
                return null;
            }
            
            // 获取镶嵌材料组件
            镶嵌材料 镶嵌组件 = 宝石实例.GetComponent<镶嵌材料>();
            if (镶嵌组件 == null)
            {
                UnityEngine.Object.Destroy(宝石实例);
                return null;
            }
            
            // 应用存档属性
            try
            {
                子存档.应用到组件(镶嵌组件);
            }
            catch (Exception)
            {
                UnityEngine.Object.Destroy(宝石实例);
                return null;
            }
            
            // 从招募品模板复制核心标记
            try
            {
                // The core flag is copied from the first recruit-pool template whose item name
                // matches. The loop stops at that match even if the template has no 镶嵌材料.
                if (层级.Instance != null && 层级.Instance.招募UI != null)
                {
                    招募 招募管理 = 层级.Instance.招募UI.GetComponent<招募>();
                    if (招募管理 != null && 招募管理.宝石池 != null)
                    {
                        // 通过物品名字查找对应的招募品模板
                        foreach (GameObject 招募品 in 招募管理.宝石池)
                        {
                            if (招募品 == null)
                                continue;
                            
                            Goodsbase 招募品物品信息 = 招募品.GetComponent<Goodsbase>();
                            if (招募品物品信息 != null && 招募品物品信息.物品名字 == 镶嵌组件.物品名字)
                            {
                                镶嵌材料 模板镶嵌 = 招募品.GetComponent<镶嵌材料>();
                                if (模板镶嵌 != null)
                                {
                                    // 复制核心标记
                                    镶嵌组件.核心 = 模板镶嵌.核心;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 找不到模板或发生错误时忽略，不影响镶嵌本身正常挂载
            }
            
            // 根据品质匹配属性
            try
            {
                // Errors here are ignored, and the component is still returned.
                镶嵌组件.根据品质匹配属性();
            }
            catch (Exception)
            {
            }
            
            return 镶嵌组件;
        }
        catch (Exception e)
        {
            Debug.LogError("创建并挂载镶嵌材料时发生未预期错误: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Copies the saved fields onto the equipment. Neither argument is checked for null.
    /// </summary>
    public void 同步装备属性(物品存档 cd, EquipBase eb)
    {
        eb.装备名字 = cd.装备名字;
        eb.装备主描述 = cd.装备主描述;

        // The saved level is passed through EquipData.限制装备等级 and not copied raw.
        eb.等级 = EquipData.限制装备等级(cd.等级);
        eb.品质 = cd.品质;
        eb.最大物理伤害 = cd.最大物理伤害;
        eb.最小物理伤害 = cd.最小物理伤害;
        eb.最大魔法伤害 = cd.最大魔法伤害;
        eb.最小魔法伤害 = cd.最小魔法伤害;
        eb.防御 = cd.防御;
        eb.移动速度 = cd.移动速度;
        eb.暴击概率 = cd.暴击概率;
        // Crit damage is capped at 2.2. A saved 3.0 becomes 2.2, and 1.5 stays 1.5.
        eb.暴击伤害 = Mathf.Min(cd.暴击伤害, 2.2f);
        eb.闪避率 = cd.闪避率;
        eb.成长 = cd.成长;
        eb.火焰掌握 = cd.火焰掌握;
        eb.冰霜掌握 = cd.冰霜掌握;
        eb.神圣掌握 = cd.神圣掌握;
        eb.黑暗掌握 = cd.黑暗掌握;
        eb.雷电掌握 = cd.雷电掌握;
        eb.毒掌握 = cd.毒掌握;
        eb.宠物掌握 = cd.宠物掌握;
        eb.吸血 = cd.吸血;
        eb.反弹伤害 = cd.反弹伤害;
        eb.hp = cd.hp;
        eb.hp回复 = cd.hp回复;
        eb.mp = cd.mp;
        eb.mp回复 = cd.mp回复;
        eb.冷却缩减 = cd.冷却缩减;
        eb.类型 = cd.类型;
        eb.套装 = cd.套装;
        eb.武器 = cd.武器;
        // The value comes from the record's priece field.
        eb.价值 = cd.priece;
        eb.锁定装备 = cd.锁定装备;

        eb.开孔1 = cd.开孔1;
        eb.开孔2 = cd.开孔2;
        eb.开孔3 = cd.开孔3;
        eb.开孔4 = cd.开孔4;
        eb.开孔5 = cd.开孔5;
        eb.开孔6 = cd.开孔6;
        eb.开孔7 = cd.开孔7;

        // Affixes are restored last, after every base field has been set.
        恢复装备词条(eb, cd.词条列表);
    }

    /// <summary>
    /// 判断词条名是否不在当前词条池可获得的词条中。
    /// </summary>
    private static bool 是不可自然获得词条(string 词条名称)
    {
        // Blank names count as obtainable and return false.
        if (string.IsNullOrWhiteSpace(词条名称))
        {
            return false;
        }
        // Without a drop config or affix pool, every name counts as obtainable.
        词条池配置 池 = GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null ? GamePlay.Instance.掉率配置.词条池 : null;
        if (池 == null)
        {
            return false;
        }
        // Only the pool reference and the combined count of these two lists are compared to decide
        // whether to rebuild the name set.
        int 计数 = (池.全局武器通用词条列表 != null ? 池.全局武器通用词条列表.Count : 0) + (池.全局负面词条列表 != null ? 池.全局负面词条列表.Count : 0);
        if (!ReferenceEquals(_可获得判定池来源, 池) || 计数 != _可获得判定池计数)
        {
            _可获得判定池来源 = 池;
            _可获得判定池计数 = 计数;
            // The set holds the ordinal names of every affix prefab in the pool that has a
            // non-empty 词条名称.
            HashSet<string> 集合 = new HashSet<string>(StringComparer.Ordinal);
            List<GameObject> 全部 = 池.获取全部词条预制体();
            if (全部 != null)
            {
                for (int i = 0; i < 全部.Count; i++)
                {
                    GameObject 预制体 = 全部[i];
                    if (预制体 == null)
                    {
                        continue;
                    }
                    词条base 组件 = 预制体.GetComponent<词条base>();
                    if (组件 != null && !string.IsNullOrEmpty(组件.词条名称))
                    {
                        集合.Add(组件.词条名称);
                    }
                }
            }
            _可获得词条名缓存 = 集合;
        }
        // Returns true when the name is absent from the set of obtainable names.
        return !_可获得词条名缓存.Contains(词条名称);
    }
}
