/*
 * Manages the map panel and also serves as the shared source of per-scene drop pools and
 * drop-level ranges. Drop levels come from a built-in keypoint table that Awake parses into layer
 * segments for each scene and difficulty. A query builds a sorted segment list, picks the segment
 * that holds the layer, interpolates linearly inside it, and widens the result by 10 each way
 * above level 20. Scene drop pools are filled lazily by merging a legacy 装备掉率配置 object and
 * hand-entered 关卡信息 rewards into 场景掉落配置表, and dictionary indexes are rebuilt after each change. A
 * static cache holds one provider instance, and when the cached one has no data the 地图 object in
 * the loaded main scene is looked up. The rest drives the map UI: difficulty and layer selection,
 * battle-style toggles, the training dummy, Eden button disabling and automatic promotion to a
 * higher difficulty.
 */
using System;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI; // 添加UI命名空间
using TMPro; // 添加TextMeshPro命名空间
using I2.Loc; // 添加I2本地化命名空间

// 地图类 - 负责地图显示与点击选择
public class 地图 : MonoBehaviour
{
    [Tooltip("开启表驱动但未命中配置时，是否回退旧公式。建议关闭，避免普通地图存在两套掉落规则。")]
    public bool 表驱动缺失时回退旧公式 = false;

    /// <summary>
    /// Shared provider returned by 获取掉落等级配置提供者. Awake fills it when empty, and OnDestroy clears it
    /// only if it points at the destroyed instance. The import and merge paths claim it only when
    /// it is null or already this instance.
    /// </summary>
    private static 地图 _掉落等级配置提供者缓存;

    /// <summary>
    /// 掉落等级配置、场景掉落配置只允许来自“主场景 main”里的「地图」配置对象。
    /// 避免局内临时/残留的「地图」对象导致掉落等级与管理器不一致。
    /// </summary>
    private static bool 配置对象有效(地图 候选)
    {
        // Calling the initializer first lets a candidate whose scene table is still empty try the
        // legacy merge before it is judged. A candidate passes when either the scene table or the
        // level table has at least one entry.
        if (候选 == null) return false;
        候选.确保场景掉落真源已初始化();
        var 有场景配置 = 候选.场景掉落配置表 != null && 候选.场景掉落配置表.Count > 0;
        var 有等级配置 = 候选.掉落等级表 != null && 候选.掉落等级表.Count > 0;
        return 有场景配置 || 有等级配置;
    }

    /// <summary>仅返回主场景中名为「地图」的 GameObject 上的配置（场景 main内取正式配置）；main未加载或未配齐场景掉落时返回 null</summary>
    private static 地图 从主场景获取掉落配置提供者()
    {
        // Requires the scene named main to be both valid and loaded; otherwise an error is logged
        // and null is returned.
        var 主场景 = UnityEngine.SceneManagement.SceneManager.GetSceneByName(掉落配置主场景名);
        if (!主场景.IsValid() || !主场景.isLoaded)
        {
            Debug.LogError("[地图] 掉落等级配置只允许来自主场景，但未找到已加载场景：" + 掉落配置主场景名);
            return null;
        }

        var roots = 主场景.GetRootGameObjects();
        foreach (var root in roots)
        {
            if (root == null) continue;
            // Passing true includes inactive objects, so a map panel that is currently hidden is
            // still found.
            var 地图对象列表 = root.GetComponentsInChildren<地图>(true);
            foreach (var 候选 in 地图对象列表)
            {
                if (候选 == null) continue;
                if (候选.gameObject.name != 掉落配置对象名) continue;

                // A matching but invalid object ends the search with null rather than falling
                // through to later matches.
                if (!配置对象有效(候选))
                {
                    Debug.LogError("[地图] 主场景中的掉落配置对象缺少有效配置：" + 掉落配置对象名);
                    return null;
                }

                return 候选;
            }
        }

        Debug.LogError("[地图] 主场景中未找到掉落配置对象：" + 掉落配置对象名);
        return null;
    }

    /// <summary>动态加载的战斗场景中找不到 地图（在 main 中）时的备用源（掉落等级与场景掉落表）。仅需缓存一份，严禁重复生成。</summary>
    public static 地图 获取掉落等级配置提供者()
    {
        // The cache is reused only while it still holds data. A destroyed instance compares equal
        // to null in Unity, so 配置对象有效 rejects it and the main scene is searched again. A null
        // search result is stored as well, so the next call searches once more.
        if (配置对象有效(_掉落等级配置提供者缓存))
        {
            return _掉落等级配置提供者缓存;
        }

        _掉落等级配置提供者缓存 = 从主场景获取掉落配置提供者();
        return _掉落等级配置提供者缓存;
    }

    /// <summary>
    /// 统一入口：按场景获取地图掉落配置提供者。
    /// 返回主场景 main 中的 地图 配置实例。
    /// </summary>
    public static 地图 获取场景掉落配置提供者(战斗画面.场景 场景)
    {
        // The result is the shared provider from 获取掉落等级配置提供者, or null when none can be found, so
        // callers must check for null.
        var 掉落配置提供者 = 获取掉落等级配置提供者();
        if (掉落配置提供者 != null
            && 掉落配置提供者.尝试获取场景掉落配置(场景, out var 配置)
            && 配置 != null)
        {
            return 掉落配置提供者;
        }

        return 掉落配置提供者;
    }

    /// <summary>
    /// 按场景查询掉落配置（忽略难度）。
    /// </summary>
    public bool 尝试获取场景掉落配置(战斗画面.场景 场景, out 场景掉落配置 配置)
    {
        // Lookups go through the dictionary index, which is rebuilt on demand. The out value is
        // null when the scene has no entry.
        确保场景掉落索引();
        return _场景掉落索引缓存.TryGetValue(场景, out 配置) && 配置 != null;
    }
    /// <summary>
    /// 按场景获取基础装备掉落池（忽略难度）。
    /// </summary>
    public List<GameObject> 获取场景装备掉落表(战斗画面.场景 场景)
    {
        if (尝试获取场景掉落配置(场景, out var 配置))
        {
            // An empty pool is reported as null, so callers treat an absent configuration and an
            // empty one the same way.
            return (配置.装备掉落表 != null && 配置.装备掉落表.Count > 0) ? 配置.装备掉落表 : null;
        }
        return null;
    }

    /// <summary>掉落表中缺少剑或法杖时，从已配置的场景掉落中各补一把。</summary>
    public void 补齐副本剑与法杖(战斗画面.场景 场景, List<GameObject> 掉落表)
    {
        // The list is modified in place. A weapon is added only when no entry of that weapon type
        // exists yet.
        if (掉落表 == null) return;

        // Scenes without a keyword get null, which makes the search fall back to the first weapon
        // of the right type that it meets.
        补齐一种武器(掉落表, EquipBase.武器类型.剑, 保底剑关键字(场景));
        补齐一种武器(掉落表, EquipBase.武器类型.杖, 保底法杖关键字(场景));
    }

    private static string 保底剑关键字(战斗画面.场景 场景)
    {
        // Returns a name fragment to prefer for the sword. Only the listed scenes have one.
        switch (场景)
        {
            case 战斗画面.场景.绿洲镇:
            case 战斗画面.场景.孢子祖地:
                return "永恒誓约";
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
                return "圣剑";
            default:
                return null;
        }
    }

    private static string 保底法杖关键字(战斗画面.场景 场景)
    {
        switch (场景)
        {
            case 战斗画面.场景.孢子祖地:
                return "森林赐福";
            case 战斗画面.场景.远古竞技场:
                return "奥术魔杖";
            case 战斗画面.场景.规则神殿:
                return "魔法仙女棒";
            default:
                return null;
        }
    }

    private void 补齐一种武器(List<GameObject> 掉落表, EquipBase.武器类型 武器, string 名称关键字)
    {
        if (掉落表含武器(掉落表, 武器)) return;

        var 补齐武器 = 查找已配置武器预制体(名称关键字, 武器);
        // The Contains check keeps the same prefab from being added twice.
        if (补齐武器 != null && !掉落表.Contains(补齐武器))
        {
            掉落表.Add(补齐武器);
        }
    }

    private static bool 掉落表含武器(List<GameObject> 掉落表, EquipBase.武器类型 武器)
    {
        // Entries that are null or lack EquipBase are skipped. Only an item of type 武器 whose
        // weapon type matches counts.
        for (var i = 0; i < 掉落表.Count; i++)
        {
            var 装备 = 掉落表[i] != null ? 掉落表[i].GetComponent<EquipBase>() : null;
            if (装备 != null && 装备.类型 == EquipBase.装备类型.武器 && 装备.武器 == 武器) return true;
        }
        return false;
    }

    private GameObject 查找已配置武器预制体(string 名称关键字, EquipBase.武器类型 武器)
    {
        if (场景掉落配置表 == null)
        {
            return null;
        }

        GameObject 兜底 = null;
        // Scans the scene configs from last to first. The first weapon of the right type that it
        // meets becomes the fallback, and the first one whose prefab name contains the keyword is
        // returned at once. Example: with keyword 圣剑 and no sword name containing it, the result
        // is the first sword in the last config that has any sword.
        for (var i = 场景掉落配置表.Count - 1; i >= 0; i--)
        {
            var 配置 = 场景掉落配置表[i];
            if (配置 == null || 配置.装备掉落表 == null) continue;

            for (var j = 0; j < 配置.装备掉落表.Count; j++)
            {
                var 已配置 = 配置.装备掉落表[j];
                var 装备 = 已配置 != null ? 已配置.GetComponent<EquipBase>() : null;
                if (装备 == null || 装备.类型 != EquipBase.装备类型.武器 || 装备.武器 != 武器) continue;

                if (兜底 == null) 兜底 = 已配置;
                if (!string.IsNullOrEmpty(名称关键字) && 已配置.name.Contains(名称关键字)) return 已配置;
            }
        }

        return 兜底;
    }

    /// <summary>
    /// 按场景查询资源掉落池（忽略难度）。
    /// </summary>
    public List<资源UI.资源类型> 获取场景资源掉落表(战斗画面.场景 场景)
    {
        if (尝试获取场景掉落配置(场景, out var 配置))
        {
            // Same rule as the equipment pool: an empty list counts as missing.
            return (配置.资源掉落表 != null && 配置.资源掉落表.Count > 0) ? 配置.资源掉落表 : null;
        }
        return null;
    }

    /// <summary>
    /// 场景是否允许套装掉落。
    /// </summary>
    public bool 场景是否包含套装掉落(战斗画面.场景 场景)
    {
        // A scene with no config allows set drops. When a config exists, its 包含套装掉落 flag decides.
        return !尝试获取场景掉落配置(场景, out var 配置) || 配置.包含套装掉落;
    }

    /// <summary>
    /// Index from scene to config over 场景掉落配置表. A later entry for the same scene overwrites an
    /// earlier one.
    /// </summary>
    private readonly Dictionary<战斗画面.场景, 场景掉落配置> _场景掉落索引缓存 = new();

    /// <summary>
    /// Clears the index and marks it unbuilt, so the next query rebuilds it from the current table.
    /// </summary>
    private void 失效场景掉落索引()
    {
        _场景掉落索引缓存.Clear();
        _场景掉落索引已构建 = false;
    }

    private bool _场景掉落索引已构建;

    private void 确保场景掉落索引()
    {
        // Skips the rebuild when the index is already built and the table is either empty or has
        // as many entries as the index. Any size change, such as scenes added by the merge, forces
        // a rebuild.
        if (_场景掉落索引已构建 && (场景掉落配置表 == null || 场景掉落配置表.Count == 0 || _场景掉落索引缓存.Count == (场景掉落配置表 != null ? 场景掉落配置表.Count : 0)))
        {
            return;
        }
        _场景掉落索引缓存.Clear();
        if (场景掉落配置表 != null)
        {
            for (var i = 0; i < 场景掉落配置表.Count; i++)
            {
                var 配置 = 场景掉落配置表[i];
                if (配置 != null)
                {
                    _场景掉落索引缓存[配置.场景] = 配置;
                }
            }
        }
        _场景掉落索引已构建 = true;
    }

    /// <summary>
    /// 按指定“场景+难度+层数”查询掉落等级范围。
    /// 仅查询表中配置段，不允许回退任何旧掉落公式。
    /// </summary>
    public bool 尝试查询掉落等级范围(战斗画面.场景 场景, int 难度, int 层数, out int 最低, out int 最高)
    {
        // The out values default to 1, so callers still get a usable level when false is returned.
        最低 = 1;
        最高 = 1;
        if (掉落等级表 == null || 掉落等级表.Count == 0) return false;

        确保掉落等级索引();
        var key = 生成掉落等级Key(场景, 难度);
        // A missing table, a missing key or an empty segment list all return false, and no other
        // formula is tried.
        if (!_掉落等级索引缓存.TryGetValue(key, out var 配置) || 配置 == null || 配置.层段表 == null || 配置.层段表.Count == 0) return false;

        // Layers below 1 are treated as layer 1.
        层数 = Mathf.Max(1, 层数);
        var 段列表 = 构建有效掉落等级层段(配置);
        if (段列表.Count == 0) return false;
        var 当前段 = 查询掉落等级层段(段列表, 层数);
        // Both bounds start at the single interpolated level, and 应用掉落等级波动 then spreads them.
        // Example with the built-in 精灵之森 difficulty-1 data at layer 1500: the segment 1001–2000
        // runs from 300 to 600, and (1500−1001)/999 ≈ 0.4995 gives 449.85. That rounds to 450,
        // which is widened to 440–460.
        最高 = 最低 = 计算层段线性等级(当前段.起始层, 当前段.结束层, 当前段.起始等级, 当前段.结束等级, 层数);

        应用掉落等级波动(ref 最低, ref 最高);

        return true;
    }

    /// <summary>
    /// 按指定“场景+难度+层数”查询怪物等级范围（当前不提供，始终返回 false）。
    /// </summary>
    public bool 尝试查询怪物等级范围(战斗画面.场景 场景, int 难度, int 层数, out int 最低, out int 最高)
    {
        最低 = 1;
        最高 = 1;
        return false;
    }

    /// <summary>
    /// 查询某个副本-难度 的掉落等级显示范围（从第一层到最后一层）。
    /// 说明：实际掉落等级始终按“当前层数”动态计算；这里的范围主要用于界面提示。
    /// </summary>
    public bool 尝试查询掉落等级展示范围(战斗画面.场景 场景, int 难度, out int 最低, out int 最高)
    {
        // Same query with the top layer discarded.
        return 尝试查询掉落等级展示范围(场景, 难度, out 最低, out 最高, out _);
    }

    public bool 尝试查询掉落等级展示范围(战斗画面.场景 场景, int 难度, out int 最低, out int 最高, out int 最高层)
    {
        最低 = 1;
        最高 = 1;
        最高层 = 1;
        if (掉落等级表 == null || 掉落等级表.Count == 0) return false;

        确保掉落等级索引();
        var key = 生成掉落等级Key(场景, 难度);
        if (!_掉落等级索引缓存.TryGetValue(key, out var 配置) || 配置 == null || 配置.层段表 == null || 配置.层段表.Count == 0) return false;

        var 段列表 = 构建有效掉落等级层段(配置);
        if (段列表.Count == 0) return false;
        var 末段 = 段列表[段列表.Count - 1];
        // The top layer shown is the end of the last segment, including any segment appended by
        // 追加满级层段.
        最高层 = Mathf.Max(1, 末段.结束层);

        var 首段 = 查询掉落等级层段(段列表, 1);
        // The lowest value comes from layer 1 and the highest from the top layer, each widened
        // like a real drop, and 最高 is kept at least 最低. Example with built-in 精灵之森 difficulty 1:
        // layer 1 gives 1, which is not widened because it is ≤20. Layer 8000 gives 3500, widened
        // to 3490–3510, so the range is 1–3510 with top layer 8000.
        var 首层库存Min = 计算层段线性等级(首段.起始层, 首段.结束层, 首段.起始等级, 首段.结束等级, 1);
        var 尾层库存Min = 计算层段线性等级(末段.起始层, 末段.结束层, 末段.起始等级, 末段.结束等级, 最高层);
        var 首层最低 = 首层库存Min;
        var 首层最高 = 首层库存Min;
        应用掉落等级波动(ref 首层最低, ref 首层最高);
        var 尾层最低 = 尾层库存Min;
        var 尾层最高 = 尾层库存Min;
        应用掉落等级波动(ref 尾层最低, ref 尾层最高);
        最低 = 首层最低;
        最高 = Mathf.Max(最低, 尾层最高);

        return true;
    }

    private static int 生成掉落等级Key(战斗画面.场景 场景, int 难度)
    {
        // Packs scene and difficulty into one int: the scene value × 10 plus the difficulty
        // clamped to 1–6. For example, a scene whose enum value is 3 at difficulty 7 gives 36.
        // Because the difficulty part stays below 10, different scenes never share a key.
        return ((int)场景) * 10 + Mathf.Clamp(难度, 1, 6);
    }

    /// <summary>将配置层段转为可排序、可用于查询的有效范围</summary>
    private static List<(int 起始层, int 结束层, int 起始等级, int 结束等级)> 构建有效掉落等级层段(地图难度掉落等级配置 配置)
    {
        // Returns an empty list for a missing config, which callers treat as having no data.
        var 段列表 = new List<(int 起始层, int 结束层, int 起始等级, int 结束等级)>();
        if (配置 == null || 配置.层段表 == null || 配置.层段表.Count == 0)
        {
            return 段列表;
        }

        for (var i = 0; i < 配置.层段表.Count; i++)
        {
            var 层段 = 配置.层段表[i];
            if (层段 == null)
            {
                continue;
            }

            // Normalization guarantees start ≥ 1, end ≥ start, and a low level ≤ high level with
            // both ≥ 1. The pair is then used as the start and end levels of the segment's
            // interpolation.
            规范化层段(层段, out var 起始层, out var 结束层, out var 最低等级, out var 最高等级);

            段列表.Add((起始层, 结束层, 最低等级, 最高等级));
        }

        段列表.Sort((a, b) =>
        {
            var 起始比较 = a.起始层.CompareTo(b.起始层);
            return 起始比较 != 0 ? 起始比较 : a.结束层.CompareTo(b.结束层);
        });
        // Appended after sorting so that the extra segment stays last.
        追加满级层段(配置, 段列表);
        return 段列表;
    }

    private static void 追加满级层段(地图难度掉落等级配置 配置, List<(int 起始层, int 结束层, int 起始等级, int 结束等级)> 段列表)
    {
        if (配置 == null || 段列表 == null || 段列表.Count == 0)
        {
            return;
        }

        var 末段 = 段列表[段列表.Count - 1];
        // If the last segment already reaches 参考掉落封顶 (3500), nothing is added. The built-in
        // table's final rows reach 3500, so this step matters only for tables that stop lower.
        if (末段.结束等级 >= 参考掉落封顶)
        {
            return;
        }

        // The new segment starts right after the last one and climbs from its end level to 3500.
        // Its end layer is the target from 获取满级目标层, but never earlier than its start.
        var 起始层 = 末段.结束层 + 1;
        var 经验建议结束层 = 获取满级目标层(配置);
        var 结束层 = Mathf.Max(起始层, 经验建议结束层);
        段列表.Add((起始层, 结束层, 末段.结束等级, 参考掉落封顶));
    }

    private static int 获取满级目标层(地图难度掉落等级配置 配置)
    {
        var 总难度数 = 12;
        // Blends the scene's enum value divided by 12 (weight 0.65) with the difficulty mapped
        // from 1–6 onto 0–1 (weight 0.35), clamps that to 0–1, and maps it from 9000 down to 6000
        // layers. Example: scene value 6 at difficulty 6 gives 0.65×0.5 + 0.35×1 = 0.675, so 9000
        // − 0.675×3000 = 6975.
        var 场景序号 = 总难度数 > 0 ? ((int)配置.场景) / (float)总难度数 : 0f;
        var 难度归一化 = (Mathf.Clamp(配置.难度, 1, 6) - 1) / 5f;
        var 跨度归一化 = Mathf.Clamp01(0.65f * 场景序号 + 0.35f * 难度归一化);
        return Mathf.RoundToInt(Mathf.Lerp(9000f, 6000f, 跨度归一化));
    }

    /// <summary>查询层数所在的层段；未覆盖的层取最近的前一段</summary>
    private static (int 起始层, int 结束层, int 起始等级, int 结束等级) 查询掉落等级层段(List<(int 起始层, int 结束层, int 起始等级, int 结束等级)> 层段列表, int 层数)
    {
        // Requires a non-empty list. Layers at or below the first start use the first segment.
        var 首段 = 层段列表[0];
        if (层数 <= 首段.起始层)
        {
            return 首段;
        }

        // Walks the sorted segments. A layer inside a segment returns that segment, and a layer in
        // a gap returns the segment before the gap. A layer past every segment returns the last
        // one, where the level clamps to its end level.
        for (var i = 0; i < 层段列表.Count; i++)
        {
            var 当前段 = 层段列表[i];
            if (层数 < 当前段.起始层)
            {
                return 首段;
            }

            首段 = 当前段;
            if (层数 <= 当前段.结束层)
            {
                return 当前段;
            }
        }

        return 首段;
    }

    /// <summary>按层段执行“线性成长”</summary>
    private static int 计算层段线性等级(int 起始层, int 结束层, int 起始等级, int 结束等级, int 当前层数)
    {
        // Clamping makes layers outside the segment take its end-point levels. A one-layer segment
        // returns its end level directly, which also avoids a division by zero.
        当前层数 = Mathf.Clamp(当前层数, 起始层, 结束层);
        if (结束层 <= 起始层)
        {
            return Mathf.Max(1, 结束等级);
        }

        var 归一化 = (当前层数 - 起始层) / (float)(结束层 - 起始层);
        // Interpolates, rounds to the nearest whole level and floors the result at 1. Example: a
        // segment 1–1000 rising from 1 to 300 gives, at layer 500, 1 + 499/999 × 299 ≈ 150.35, so
        // 150.
        var 插值 = Mathf.Lerp(起始等级, 结束等级, Mathf.Clamp01(归一化));
        return Mathf.Max(1, Mathf.RoundToInt(插值));
    }

    private static int 计算怪物等级(战斗画面.场景 场景, List<(int 起始层, int 结束层, int 起始等级, int 结束等级)> 层段列表, int 当前层数)
    {
        if (层段列表 == null || 层段列表.Count == 0) return 1;

        var 当前段 = 查询掉落等级层段(层段列表, 当前层数);
        if (当前层数 <= 当前段.结束层)
        {
            return 计算层段线性等级(当前段.起始层, 当前段.结束层, 当前段.起始等级, 当前段.结束等级, 当前层数);
        }

        var 末段 = 层段列表[层段列表.Count - 1];
        return 计算统一后期怪物等级(场景, 末段.结束层, 当前层数, 末段.结束等级);
    }

    private static int 计算统一后期怪物等级(战斗画面.场景 场景, int 封顶层, int 当前层数, int 封顶等级)
    {
        var 成长起点层 = Mathf.Max(Mathf.Max(1, 封顶层), 5000);
        var 超额层 = Mathf.Max(0, 当前层数 - 成长起点层);
        if (超额层 <= 0)
        {
            return Mathf.Max(1, 封顶等级);
        }

        var 场景序号 = Mathf.Clamp((int)场景, 0, 12);
        var 场景系数 = Mathf.Max(1f, 场景序号 + 1f);
        var 成长后等级 = Mathf.RoundToInt(参考掉落封顶 + 超额层 * 0.08f * 场景系数);
        return Mathf.Max(封顶等级, 成长后等级);
    }

    /// <summary>
    /// Per-scene drop pools. At runtime the legacy merge fills any scene that is missing or empty,
    /// and queries read them through the scene index.
    /// </summary>
    [Header("场景掉落配置（统一接口）")]
    [Tooltip("按场景配置基础装备/资源掉落池。")]
    public List<场景掉落配置> 场景掉落配置表 = new List<场景掉落配置>();

    [Header("掉落等级配置（表驱动）")]
    [Tooltip("开启后，掉落等级按下面的地图+难度+层段表计算。")]
    public bool 启用掉落等级表驱动 = true;
    /// <summary>
    /// Layer segments for each scene and difficulty. Awake replaces whatever the inspector holds
    /// with the parsed built-in table.
    /// </summary>
    public List<地图难度掉落等级配置> 掉落等级表 = new List<地图难度掉落等级配置>();

    [Serializable]
    public class 掉落等级层段
    {
        /// <summary>
        /// Hidden in the inspector because the importers derive it from the previous segment's end.
        /// 规范化层段 lifts it to at least 1.
        /// </summary>
        [HideInInspector]
        [Min(1)]
        public int 起始层 = 1;

        [Min(1)]
        [Tooltip("层段结束层（包含）。系统按起始层到结束层在线性成长；超过最后层段后沿用最后层段终点。")]
        public int 结束层 = 1;

        /// <summary>
        /// 最低等级 and 最高等级 act as the levels at the segment's start and end. 规范化层段 orders them if
        /// they are entered reversed.
        /// </summary>
        [Min(1)]
        public int 最低等级 = 1;

        [Min(1)]
        public int 最高等级 = 1;
    }

    [Serializable]
    public class 地图难度掉落等级配置
    {
        public 战斗画面.场景 场景;
        /// <summary>
        /// Keys clamp the difficulty to 1–6, which matches this range.
        /// </summary>
        [Range(1, 6)]
        public int 难度 = 1;
        public List<掉落等级层段> 层段表 = new List<掉落等级层段>();
    }
    [Serializable]
    public class 场景掉落配置
    {
        /// <summary>
        /// When several entries name the same scene, the later one wins in the indexes.
        /// </summary>
        public 战斗画面.场景 场景;
        [Tooltip("该场景基础装备掉落池（不含关卡手填奖励）。")]
        public List<GameObject> 装备掉落表 = new List<GameObject>();
        [Tooltip("该场景基础资源掉落池（不含关卡手填奖励）。")]
        public List<资源UI.资源类型> 资源掉落表 = new List<资源UI.资源类型>();
        [Tooltip("是否额外合并套装管理里的副本套装掉落。")]
        public bool 包含套装掉落 = true;
    }

    /// <summary>
    /// Maps a key from 生成掉落等级Key to its config. A later config with the same key replaces an
    /// earlier one.
    /// </summary>
    private readonly Dictionary<int, 地图难度掉落等级配置> _掉落等级索引缓存 = new();
    private bool _已应用正式掉落等级关键点配置 = false;

    private void 失效掉落等级索引()
    {
        _掉落等级索引缓存.Clear();
        _掉落等级索引已构建 = false;
    }

    private bool _掉落等级索引已构建;

    private void 确保掉落等级索引()
    {
        // Unlike the scene index, this index is rebuilt only after an explicit invalidation, so
        // code that edits 掉落等级表 must call 失效掉落等级索引. Callers check that the table is non-null
        // before calling.
        if (_掉落等级索引已构建)
        {
            return;
        }
        _掉落等级索引缓存.Clear();
        for (var i = 0; i < 掉落等级表.Count; i++)
        {
            var 配置 = 掉落等级表[i];
            if (配置 == null)
            {
                continue;
            }
            var key = 生成掉落等级Key(配置.场景, 配置.难度);
            _掉落等级索引缓存[key] = 配置;
        }
        _掉落等级索引已构建 = true;
    }

    /// <summary>
    /// 等级超过20时，将范围向下、向上各扩展10级。
    /// </summary>
    private static void 应用掉落等级波动(ref int 最低, ref int 最高)
    {
        // A bound above 20 widens both bounds: 25–25 becomes 15–35 and 12–30 becomes 2–40, while
        // 20–20 is left alone. The low bound is kept at least 1 and the high bound at least the
        // low one.
        if (最低 > 20 || 最高 > 20)
        {
            最低 = Mathf.Max(1, 最低 - 10);
            最高 = Mathf.Max(最低, 最高 + 10);
        }
    }

    private static void 规范化层段(掉落等级层段 层段, out int 起始层, out int 结束层, out int 最低等级, out int 最高等级)
    {
        起始层 = Mathf.Max(1, 层段.起始层);
        结束层 = Mathf.Max(起始层, 层段.结束层);
        // Example: a segment entered with levels 300 then 100 yields 100–300.
        最低等级 = Mathf.Max(1, Mathf.Min(层段.最低等级, 层段.最高等级));
        最高等级 = Mathf.Max(最低等级, Mathf.Max(层段.最低等级, 层段.最高等级));
    }

    #region 战斗风格设置

    [Header("战斗风格设置")]
    public Sprite 战斗风格_选中;
    public Sprite 战斗风格_未选中;
    public Image 默认出怪按钮;
    public Image 左右出怪按钮;
    public Image 左边出怪按钮;

    [Header("团灭回退设置")]
    public GameObject 团灭回退5层_勾;
    public GameObject 自动晋级更高难度和新副本_勾;

    [Header("伊甸园战斗禁用")]
    [Tooltip("当前副本为伊甸园时，传奇BOSS/演习场/冒险挑战按钮置灰（黑白材质）且不可点击。留空则自动取关卡信息节点上的难度未解锁黑白材质。")]
    public Material 伊甸园按钮黑白材质;
    [Tooltip("伊甸园禁用按钮的悬停提示框（通用UI/不能战斗提示框，自带鼠标跟随与自动隐藏），悬停时在其 Text (TMP) 子节点显示提示文本。")]
    public GameObject 不能战斗提示框;
    private Button _传奇BOSS按钮缓存;
    private Button _演习场按钮缓存;
    private Button _冒险按钮缓存;
    private Material _伊甸园黑白材质缓存;
    private bool _伊甸园黑白材质已查找;

    /// <summary>
    /// 当前可见/生效的副本是否为伊甸园（玩家/队员禁止战斗）。
    /// </summary>
    private static bool 当前副本为伊甸园()
    {
        // Returns false when the hierarchy or the battle screen is missing, so the buttons stay
        // enabled in that case.
        if (层级.Instance == null || 层级.Instance.战斗画面 == null) return false;
        var zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        return zb != null && 外域管理.是伊甸园场景(zb.当前场景);
    }

    public Material 获取公开伊甸园黑白材质()
    {
        return 获取伊甸园黑白材质();
    }

    private Material 获取伊甸园黑白材质()
    {
        // A material set in the inspector wins. Otherwise the first 关卡信息 child with a 难度未解锁效果 is
        // used. The search runs only once: the flag is set before searching, so a null result is
        // cached too.
        if (伊甸园按钮黑白材质 != null) return 伊甸园按钮黑白材质;
        if (!_伊甸园黑白材质已查找)
        {
            _伊甸园黑白材质已查找 = true;
            var 关卡列表 = GetComponentsInChildren<关卡信息>(true);
            foreach (var 关卡 in 关卡列表)
            {
                if (关卡 == null) continue;
                if (关卡.难度未解锁效果 != null)
                {
                    _伊甸园黑白材质缓存 = 关卡.难度未解锁效果;
                    break;
                }
            }
        }
        return _伊甸园黑白材质缓存;
    }

    private Button 获取伊甸园受控按钮(string 子节点名)
    {
        if (string.IsNullOrEmpty(子节点名)) return null;
        // The three known buttons are cached after the first successful Find, and a null or
        // destroyed cache is looked up again. Other names are found on each call. Find with a
        // plain name searches only direct children.
        if (子节点名 == "传奇BOSS")
        {
            if (_传奇BOSS按钮缓存 == null)
            {
                var t = transform.Find(子节点名);
                _传奇BOSS按钮缓存 = t != null ? t.GetComponent<Button>() : null;
            }
            return _传奇BOSS按钮缓存;
        }
        if (子节点名 == "演习场")
        {
            if (_演习场按钮缓存 == null)
            {
                var t = transform.Find(子节点名);
                _演习场按钮缓存 = t != null ? t.GetComponent<Button>() : null;
            }
            return _演习场按钮缓存;
        }
        if (子节点名 == "冒险")
        {
            if (_冒险按钮缓存 == null)
            {
                var t = transform.Find(子节点名);
                _冒险按钮缓存 = t != null ? t.GetComponent<Button>() : null;
            }
            return _冒险按钮缓存;
        }
        var p = transform.Find(子节点名);
        return p != null ? p.GetComponent<Button>() : null;
    }

    private void 设置伊甸园禁用状态(Button button, bool 禁用)
    {
        // Delegates to 伊甸园按钮禁用提示 with the shared greyscale material and the hover tooltip box.
        伊甸园按钮禁用提示.设置按钮禁用(button, 禁用, 获取伊甸园黑白材质(), 不能战斗提示框);
    }

    /// <summary>
    /// 地图激活 / 选择场景等时机调用，刷新三个战斗按钮的交互与黑白材质。
    /// </summary>
    public void 刷新伊甸园按钮状态()
    {
        // Every controlled button gets the same state, including the main-screen adventure button
        // and the adventure challenge panel. Inside Eden, an open adventure panel is also closed.
        var 伊甸中 = 当前副本为伊甸园();
        var 黑白 = 获取伊甸园黑白材质();
        设置伊甸园禁用状态(获取伊甸园受控按钮("传奇BOSS"), 伊甸中);
        设置伊甸园禁用状态(获取伊甸园受控按钮("演习场"), 伊甸中);
        设置伊甸园禁用状态(获取伊甸园受控按钮("冒险"), 伊甸中);
        伊甸园按钮禁用提示.应用主界面冒险按钮(伊甸中, 黑白, 不能战斗提示框);

        if (层级.Instance != null && 层级.Instance.冒险UI != null)
        {
            层级.Instance.冒险UI.GetComponent<冒险UI>()?.刷新伊甸园挑战禁用(伊甸中, 黑白, 不能战斗提示框);
            if (伊甸中 && 层级.Instance.冒险UI.activeSelf) 层级.Instance.冒险UI.SetActive(false);
        }
    }

    #endregion

    #region 演习场功能

    public GameObject 木桩;
    private GameObject 当前木桩实例; // 记录当前生成的木桩实例
    public GameObject 当前统计面板实例; // 伤害统计面板实例

    // 当我们点击 传奇BOSS
    public void 点击传奇BOSS()
    {
        // Does nothing inside Eden, matching the disabled button.
        if (当前副本为伊甸园()) return;
        声音.Instance.播放UI按钮();
        // The legendary boss panel opens only at adventure level 50 or more; otherwise the warning
        // shows.
        if (GamePlay.Instance.冒险等级 >= 50)
        {
            this.传奇BOSSUI.SetActive(true);
        }
        else
        {
            传奇boss警告.SetActive(true);
        }
    }

    // 演习场按钮点击
    public void 点击演习场()
    {
        // Leaves at once inside Eden. The coroutine runs on GamePlay.Instance because this panel
        // deactivates itself first, and Unity stops coroutines on inactive objects.
        if (当前副本为伊甸园()) return;
        声音.Instance.播放UI按钮();
        // 直接关闭地图面板
        gameObject.SetActive(false);
        // 协程：清空敌人 -> 生成木桩 -> 打开面板
        GamePlay.Instance.StartCoroutine(生成木桩());
    }

    private System.Collections.IEnumerator 生成木桩()
    {
        // Spawning is switched off before the layer is cleared, so no new monsters arrive while
        // the dummy is set up. 关闭演习场 turns it back on.
        GamePlay.Instance.刷怪.刷怪开关 = false;
        GamePlay.Instance.刷怪.清空所有怪物();
        foreach (Transform enemy in 层级.Instance.敌人层) Destroy(enemy.gameObject);
        // Waits two frames so that the Destroy calls, which Unity carries out at the end of the
        // frame, have taken effect before the dummy joins the same layer.
        yield return null; yield return null;
        当前木桩实例 = Instantiate(this.木桩, 层级.Instance.敌人层);
        // A negative x scale mirrors the dummy horizontally.
        当前木桩实例.transform.localScale = new Vector3(-3, 3, 3);
        当前木桩实例.transform.localPosition = new Vector3(0, -3, 0);
        当前木桩实例.tag = "Monster";
        当前木桩实例.name = "木桩_演习场";
        var 木桩组件 = 当前木桩实例.GetComponent<木桩>();
        // Requires a 木桩 component on the prefab. Its statistics are started before the panel is
        // linked to it.
        木桩组件.开始统计();
        隐藏Boss血条();
        GamePlay.Instance.是BOSS战 = false;
        GamePlay.Instance.战斗模式 = true;
        唤醒玩家演习状态();
        打开伤害统计面板(木桩组件);
    }

    /// <summary>演习期间玩家始终参战（无视波次/刷怪计时），避免落后玩家无法对木桩造伤。</summary>
    private void 唤醒玩家演习状态()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null) return;
        // Every child of the player layer has 等待唤醒 cleared. Those that are not dead, or are marked
        // dead but still have true_hp above 0, are set idle and allowed to act.
        for (var i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            var 角色 = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
            if (角色 == null) continue;
            角色.等待唤醒 = false;
            if (角色.状态 != 角色状态.死亡 || 角色.true_hp > 0)
            {
                角色.状态 = 角色状态.闲置;
                角色.允许行为 = true;
            }
        }
    }

    private void 隐藏Boss血条()
    {
        if (GamePlay.Instance == null || GamePlay.Instance.血条 == null) return;
        var 血条组件 = GamePlay.Instance.血条.GetComponent<血条>();
        if (血条组件 != null) 血条组件.角色 = null;
        GamePlay.Instance.血条.SetActive(false);
    }

    private void 打开伤害统计面板(木桩 木桩组件)
    {
        // 当前统计面板实例 must be assigned in the inspector. The panel is tied to the new dummy only when
        // both components exist. Tutorial errors are swallowed so that they never block the panel.
        当前统计面板实例.SetActive(true);
        var 统计组件 = 当前统计面板实例.GetComponent<伤害统计面板>();
        if (统计组件 != null && 木桩组件 != null) 统计组件.设置木桩(木桩组件);
        try { 新手引导管理器.Instance?.打开DPS面板完成(); } catch { }
    }

    public void 关闭演习场()
    {
        // Reverses 生成木桩: it removes the dummy, hides the stats panel and the boss bar, and resumes
        // spawning. Each step is skipped when its object is missing.
        if (当前木桩实例 != null)
        {
            Destroy(当前木桩实例);
            当前木桩实例 = null;
        }
        if (当前统计面板实例 != null) 当前统计面板实例.SetActive(false);

        if (GamePlay.Instance != null && GamePlay.Instance.血条 != null)
        {
            隐藏Boss血条();
            GamePlay.Instance.是BOSS战 = false;
        }
        if (GamePlay.Instance != null && GamePlay.Instance.刷怪 != null) GamePlay.Instance.刷怪.刷怪开关 = true;
    }

    #endregion

    #region 关卡信息界面
    public GameObject 关卡信息;
    public Transform 图标层;
    public TextMeshProUGUI 名称;
    public TextMeshProUGUI 描述;
    public Transform 奖励物容器;
    public Scrollbar 掉落面板滚动条;
    public TextMeshProUGUI 解锁提示;
    public GameObject 进入游戏;
    public 战斗画面.场景 选择场景;
    public 战斗画面 战斗;
    public Transform 难度容器;
    public 关卡信息 关卡类;
    public GameObject 进入下一层_勾;
    public GameObject 传奇BOSSUI;
    public GameObject 传奇boss警告;
    #endregion

    private void Awake()
    {
        // The order matters. Indexes are invalidated first, then the scene pools are merged, then
        // the built-in keypoint table replaces 掉落等级表. Only after that does this instance claim the
        // shared cache, and only if the cache is still empty.
        失效场景掉落索引();
        失效掉落等级索引();
        确保场景掉落真源已初始化();
        应用正式掉落等级关键点内置配置();

        if (_掉落等级配置提供者缓存 == null)
            _掉落等级配置提供者缓存 = this;
    }

    void OnDestroy()
    {
        // Clears the static cache only when it points at this instance, leaving another provider
        // in place.
        if (_掉落等级配置提供者缓存 == this)
            _掉落等级配置提供者缓存 = null;
    }

    private void 确保正式掉落等级关键点配置已应用()
    {
        if (_已应用正式掉落等级关键点配置) return;
        掉落等级表 ??= new List<地图难度掉落等级配置>();
        _已应用正式掉落等级关键点配置 = true;
    }

    private bool _已初始化场景掉落真源 = false;
    private bool _正在合并场景掉落真源 = false;

    private void 确保场景掉落真源已初始化()
    {
        // Guards against reentry while a merge runs. After initialization a non-empty table skips
        // all work, while an empty table retries the merge on each call.
        if (_正在合并场景掉落真源) return;
        if (_已初始化场景掉落真源 && 场景掉落配置表 != null && 场景掉落配置表.Count > 0)
        {
            return;
        }

        // The finally block clears the reentry flag even if the merge throws. In that case
        // 已初始化场景掉落真源 stays false.
        _正在合并场景掉落真源 = true;
        try
        {
            合并旧掉率管理到场景掉落配置表();
        }
        finally
        {
            _正在合并场景掉落真源 = false;
        }

        _已初始化场景掉落真源 = true;
    }

    private void 合并旧掉率管理到场景掉落配置表()
    {
        场景掉落配置表 ??= new List<场景掉落配置>();

        // Without a legacy 装备掉率配置 in any loaded scene, the table stays as it is and only the index
        // is reset.
        var 掉率 = UnityEngine.Object.FindFirstObjectByType<装备掉率配置>();
        if (掉率 == null)
        {
            失效场景掉落索引();
            return;
        }

        var 已变更 = false;
        var 索引 = new Dictionary<战斗画面.场景, 场景掉落配置>();
        // Indexes the existing entries and gives them non-null lists. A repeated scene keeps its
        // later entry.
        for (var i = 0; i < 场景掉落配置表.Count; i++)
        {
            var 配置 = 场景掉落配置表[i];
            if (配置 == null) continue;
            配置.装备掉落表 ??= new List<GameObject>();
            配置.资源掉落表 ??= new List<资源UI.资源类型>();
            索引[配置.场景] = 配置;
        }

        // Every value of the scene enum gets an entry. Newly created entries default to allowing
        // set drops.
        var 全部场景 = (战斗画面.场景[])Enum.GetValues(typeof(战斗画面.场景));
        for (var i = 0; i < 全部场景.Length; i++)
        {
            var 场景 = 全部场景[i];
            if (!索引.TryGetValue(场景, out var 配置) || 配置 == null)
            {
                配置 = new 场景掉落配置
                {
                    场景 = 场景,
                    装备掉落表 = new List<GameObject>(),
                    资源掉落表 = new List<资源UI.资源类型>(),
                    包含套装掉落 = true
                };
                场景掉落配置表.Add(配置);
                索引[场景] = 配置;
                已变更 = true;
            }

            if (配置.装备掉落表 == null)
            {
                配置.装备掉落表 = new List<GameObject>();
                已变更 = true;
            }
            if (配置.资源掉落表 == null)
            {
                配置.资源掉落表 = new List<资源UI.资源类型>();
                已变更 = true;
            }

            // Only empty pools are filled from the legacy object, so pools that were filled by
            // hand are kept. The legacy helpers return copies, so later merges never write into
            // the legacy lists. A scene without a legacy pool receives an empty list but still
            // counts as changed.
            if (配置.装备掉落表.Count == 0)
            {
                配置.装备掉落表.AddRange(获取旧场景装备掉落(掉率, 场景));
                已变更 = true;
            }
            if (配置.资源掉落表.Count == 0)
            {
                配置.资源掉落表.AddRange(获取旧场景资源掉落(掉率, 场景));
                已变更 = true;
            }
        }

        // Hand-entered 关卡信息 rewards are added after the legacy pools.
        已变更 |= 合并关卡信息手填掉落(索引);
        if (!已变更)
        {
            失效场景掉落索引();
            return;
        }

        // The index is reset on both paths, so the next query reflects the merged table. Only an
        // actual change lets this instance claim an empty or self-owned cache.
        失效场景掉落索引();
        if (_掉落等级配置提供者缓存 == null || _掉落等级配置提供者缓存 == this)
        {
            _掉落等级配置提供者缓存 = this;
        }
        Debug.Log("[地图] 已将旧掉率管理的场景掉落合并到 场景掉落配置表，当前共 " + 场景掉落配置表.Count + " 个场景配置。");
    }

    /// <summary>
    /// 将关卡信息.奖励装备列表 / 关卡信息.奖励资源列表 合并进 场景掉落配置表，
    /// 使“关卡信息手填奖励”与“场景掉落（自动生成）”统一走同一份配置主表。
    /// </summary>
    private static bool 合并关卡信息手填掉落(Dictionary<战斗画面.场景, 场景掉落配置> 索引)
    {
        if (索引 == null || 索引.Count == 0) return false;

        var 已变更 = false;
        // Searches the loaded scenes including inactive objects, so hidden level panels are still
        // found.
        var 关卡列表 = UnityEngine.Object.FindObjectsByType<关卡信息>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None);
        if (关卡列表 == null || 关卡列表.Length == 0) return false;

        for (var i = 0; i < 关卡列表.Length; i++)
        {
            var 关卡 = 关卡列表[i];
            if (关卡 == null) continue;

            var 场景 = 获取关卡信息有效场景(关卡);
            // A level whose scene has no entry in the index is skipped.
            if (!索引.TryGetValue(场景, out var 目标配置) || 目标配置 == null) continue;

            目标配置.装备掉落表 ??= new List<GameObject>();
            目标配置.资源掉落表 ??= new List<资源UI.资源类型>();

            if (关卡.奖励装备列表 != null)
            {
                for (var j = 0; j < 关卡.奖励装备列表.Count; j++)
                {
                    var 装备 = 关卡.奖励装备列表[j];
                    var 装备GO = 装备 != null ? 装备.gameObject : null;
                    if (装备GO == null) continue;
                    if (目标配置.装备掉落表.Contains(装备GO)) continue;

                    // An item is added only if 掉落信息服务 returns no scene list, an empty list, or a
                    // list that contains this scene. Duplicates and null equipment entries are
                    // skipped.
                    var 适用场景 = 掉落信息服务.获取装备掉落场景(装备);
                    if (适用场景 != null && 适用场景.Count > 0 && !适用场景.Contains(场景))
                    {
                        continue;
                    }

                    目标配置.装备掉落表.Add(装备GO);
                    已变更 = true;
                }
            }

            if (关卡.奖励资源列表 != null)
            {
                for (var j = 0; j < 关卡.奖励资源列表.Count; j++)
                {
                    var 资源 = 关卡.奖励资源列表[j];
                    if (目标配置.资源掉落表.Contains(资源)) continue;

                    var 适用场景 = 掉落信息服务.获取资源掉落场景(资源);
                    if (适用场景 != null && 适用场景.Count > 0 && !适用场景.Contains(场景))
                    {
                        continue;
                    }

                    目标配置.资源掉落表.Add(资源);
                    已变更 = true;
                }
            }
        }

        if (已变更)
        {
            Debug.Log("[地图] 已将关卡信息手填奖励合并到 场景掉落配置表。");
        }

        return 已变更;
    }

    private static 战斗画面.场景 获取关卡信息有效场景(关卡信息 配置)
    {
        if (配置 == null) return 战斗画面.场景.精灵之森;

        // Tries the level's 名称, then its 描述, then its GameObject name against the key table, and
        // falls back to the level's own 场景 field. A null level maps to 精灵之森.
        if (!string.IsNullOrEmpty(配置.名称) && 关卡信息地图Key到场景.TryGetValue(配置.名称, out var byName))
        {
            return byName;
        }

        if (!string.IsNullOrEmpty(配置.描述) && 关卡信息地图Key到场景.TryGetValue(配置.描述, out var byDesc))
        {
            return byDesc;
        }

        if (配置.gameObject != null && !string.IsNullOrEmpty(配置.gameObject.name)
            && 关卡信息地图Key到场景.TryGetValue(配置.gameObject.name, out var byGo))
        {
            return byGo;
        }

        return 配置.场景;
    }

    /// <summary>
    /// Name-to-scene table for 获取关卡信息有效场景. The key 法则神殿 maps to 规则神殿.
    /// </summary>
    private static readonly Dictionary<string, 战斗画面.场景> 关卡信息地图Key到场景 = new()
    {
        ["地图_精灵之森"] = 战斗画面.场景.精灵之森,
        ["地图_旧镇"] = 战斗画面.场景.旧镇,
        ["地图_女妖花园"] = 战斗画面.场景.女妖花园,
        ["地图_黄昏庭院"] = 战斗画面.场景.黄昏庭院,
        ["地图_血族古堡"] = 战斗画面.场景.血族古堡,
        ["地图_北涯雪山"] = 战斗画面.场景.北涯雪山,
        ["地图_荒蛮草原"] = 战斗画面.场景.荒蛮草原,
        ["地图_永夜暗泽"] = 战斗画面.场景.永夜暗泽,
        ["地图_闹鬼农场"] = 战斗画面.场景.闹鬼农场,
        ["地图_绿洲镇"] = 战斗画面.场景.绿洲镇,
        ["地图_孢子祖地"] = 战斗画面.场景.孢子祖地,
        ["地图_天神塔遗迹"] = 战斗画面.场景.天神塔遗迹,
        ["地图_远古竞技场"] = 战斗画面.场景.远古竞技场,
        ["伊甸园"] = 战斗画面.场景.伊甸园,
        ["镜世界"] = 战斗画面.场景.镜世界,
        ["创世塔"] = 战斗画面.场景.创世塔,
        ["法则神殿"] = 战斗画面.场景.规则神殿,
        ["古神墓地"] = 战斗画面.场景.古神墓地,
        ["南天门"] = 战斗画面.场景.南天门,
        ["花果山"] = 战斗画面.场景.花果山,
        ["彩虹桥"] = 战斗画面.场景.彩虹桥,
        ["阿斯加德"] = 战斗画面.场景.阿斯加德,
    };

    /// <summary>
    /// Only a loaded scene with exactly this name, holding an object with exactly the 地图 name, can
    /// serve as the drop provider.
    /// </summary>
    private const string 掉落配置主场景名 = "main";
    private const string 掉落配置对象名 = "地图";
    private const string 正式掉落等级关键点CSV文件名 = "掉落等级关键点_锚点方案.csv";

    // 内置掉落等级关键点表。列：场景, 难度编号, 结束层, 最低等级, 最高等级
    private const string 正式掉落等级关键点内置CSV =
        "场景,难度编号,结束层,最低等级,最高等级\n" +
        "精灵之森,1,1,1,1\n" +
        "精灵之森,1,1000,300,300\n" +
        "精灵之森,1,2000,600,600\n" +
        "精灵之森,1,8000,3500,3500\n" +
        "精灵之森,2,1,30,30\n" +
        "精灵之森,2,1000,349,349\n" +
        "精灵之森,2,2000,684,684\n" +
        "精灵之森,2,7790,3500,3500\n" +
        "精灵之森,3,1,50,50\n" +
        "精灵之森,3,1000,398,398\n" +
        "精灵之森,3,2000,768,768\n" +
        "精灵之森,3,7580,3500,3500\n" +
        "精灵之森,4,1,70,70\n" +
        "精灵之森,4,1000,447,447\n" +
        "精灵之森,4,2000,852,852\n" +
        "精灵之森,4,7370,3500,3500\n" +
        "精灵之森,5,1,90,90\n" +
        "精灵之森,5,1000,496,496\n" +
        "精灵之森,5,2000,936,936\n" +
        "精灵之森,5,7160,3500,3500\n" +
        "精灵之森,6,1,110,110\n" +
        "精灵之森,6,1000,545,545\n" +
        "精灵之森,6,2000,1020,1020\n" +
        "精灵之森,6,6950,3500,3500\n" +
        "旧镇,1,1,30,30\n" +
        "旧镇,1,1000,338,338\n" +
        "旧镇,1,2000,665,665\n" +
        "旧镇,1,7838,3500,3500\n" +
        "旧镇,2,1,50,50\n" +
        "旧镇,2,1000,387,387\n" +
        "旧镇,2,2000,749,749\n" +
        "旧镇,2,7628,3500,3500\n" +
        "旧镇,3,1,70,70\n" +
        "旧镇,3,1000,436,436\n" +
        "旧镇,3,2000,833,833\n" +
        "旧镇,3,7418,3500,3500\n" +
        "旧镇,4,1,90,90\n" +
        "旧镇,4,1000,485,485\n" +
        "旧镇,4,2000,917,917\n" +
        "旧镇,4,7208,3500,3500\n" +
        "旧镇,5,1,110,110\n" +
        "旧镇,5,1000,534,534\n" +
        "旧镇,5,2000,1001,1001\n" +
        "旧镇,5,6998,3500,3500\n" +
        "旧镇,6,1,130,130\n" +
        "旧镇,6,1000,583,583\n" +
        "旧镇,6,2000,1085,1085\n" +
        "旧镇,6,6788,3500,3500\n" +
        "女妖花园,1,1,50,50\n" +
        "女妖花园,1,1000,376,376\n" +
        "女妖花园,1,2000,730,730\n" +
        "女妖花园,1,7675,3500,3500\n" +
        "女妖花园,2,1,70,70\n" +
        "女妖花园,2,1000,425,425\n" +
        "女妖花园,2,2000,814,814\n" +
        "女妖花园,2,7465,3500,3500\n" +
        "女妖花园,3,1,90,90\n" +
        "女妖花园,3,1000,474,474\n" +
        "女妖花园,3,2000,898,898\n" +
        "女妖花园,3,7255,3500,3500\n" +
        "女妖花园,4,1,110,110\n" +
        "女妖花园,4,1000,523,523\n" +
        "女妖花园,4,2000,982,982\n" +
        "女妖花园,4,7045,3500,3500\n" +
        "女妖花园,5,1,130,130\n" +
        "女妖花园,5,1000,572,572\n" +
        "女妖花园,5,2000,1066,1066\n" +
        "女妖花园,5,6835,3500,3500\n" +
        "女妖花园,6,1,150,150\n" +
        "女妖花园,6,1000,621,621\n" +
        "女妖花园,6,2000,1150,1150\n" +
        "女妖花园,6,6625,3500,3500\n" +
        "黄昏庭院,1,1,70,70\n" +
        "黄昏庭院,1,1000,414,414\n" +
        "黄昏庭院,1,2000,795,795\n" +
        "黄昏庭院,1,7513,3500,3500\n" +
        "黄昏庭院,2,1,90,90\n" +
        "黄昏庭院,2,1000,463,463\n" +
        "黄昏庭院,2,2000,879,879\n" +
        "黄昏庭院,2,7303,3500,3500\n" +
        "黄昏庭院,3,1,110,110\n" +
        "黄昏庭院,3,1000,512,512\n" +
        "黄昏庭院,3,2000,963,963\n" +
        "黄昏庭院,3,7093,3500,3500\n" +
        "黄昏庭院,4,1,130,130\n" +
        "黄昏庭院,4,1000,561,561\n" +
        "黄昏庭院,4,2000,1047,1047\n" +
        "黄昏庭院,4,6883,3500,3500\n" +
        "黄昏庭院,5,1,150,150\n" +
        "黄昏庭院,5,1000,610,610\n" +
        "黄昏庭院,5,2000,1131,1131\n" +
        "黄昏庭院,5,6673,3500,3500\n" +
        "黄昏庭院,6,1,170,170\n" +
        "黄昏庭院,6,1000,659,659\n" +
        "黄昏庭院,6,2000,1215,1215\n" +
        "黄昏庭院,6,6463,3500,3500\n" +
        "血族古堡,1,1,90,90\n" +
        "血族古堡,1,1000,452,452\n" +
        "血族古堡,1,2000,860,860\n" +
        "血族古堡,1,7350,3500,3500\n" +
        "血族古堡,2,1,110,110\n" +
        "血族古堡,2,1000,501,501\n" +
        "血族古堡,2,2000,944,944\n" +
        "血族古堡,2,7140,3500,3500\n" +
        "血族古堡,3,1,130,130\n" +
        "血族古堡,3,1000,550,550\n" +
        "血族古堡,3,2000,1028,1028\n" +
        "血族古堡,3,6930,3500,3500\n" +
        "血族古堡,4,1,150,150\n" +
        "血族古堡,4,1000,599,599\n" +
        "血族古堡,4,2000,1112,1112\n" +
        "血族古堡,4,6720,3500,3500\n" +
        "血族古堡,5,1,190,190\n" +
        "血族古堡,5,1000,648,648\n" +
        "血族古堡,5,2000,1196,1196\n" +
        "血族古堡,5,6510,3500,3500\n" +
        "血族古堡,6,1,210,210\n" +
        "血族古堡,6,1000,697,697\n" +
        "血族古堡,6,2000,1280,1280\n" +
        "血族古堡,6,6300,3500,3500\n" +
        "北涯雪山,1,1,110,110\n" +
        "北涯雪山,1,1000,490,490\n" +
        "北涯雪山,1,2000,925,925\n" +
        "北涯雪山,1,7188,3500,3500\n" +
        "北涯雪山,2,1,130,130\n" +
        "北涯雪山,2,1000,539,539\n" +
        "北涯雪山,2,2000,1009,1009\n" +
        "北涯雪山,2,6978,3500,3500\n" +
        "北涯雪山,3,1,150,150\n" +
        "北涯雪山,3,1000,588,588\n" +
        "北涯雪山,3,2000,1093,1093\n" +
        "北涯雪山,3,6768,3500,3500\n" +
        "北涯雪山,4,1,190,190\n" +
        "北涯雪山,4,1000,637,637\n" +
        "北涯雪山,4,2000,1177,1177\n" +
        "北涯雪山,4,6558,3500,3500\n" +
        "北涯雪山,5,1,210,210\n" +
        "北涯雪山,5,1000,686,686\n" +
        "北涯雪山,5,2000,1261,1261\n" +
        "北涯雪山,5,6348,3500,3500\n" +
        "北涯雪山,6,1,220,220\n" +
        "北涯雪山,6,1000,735,735\n" +
        "北涯雪山,6,2000,1345,1345\n" +
        "北涯雪山,6,6138,3500,3500\n" +
        "荒蛮草原,1,1,130,130\n" +
        "荒蛮草原,1,1000,528,528\n" +
        "荒蛮草原,1,2000,990,990\n" +
        "荒蛮草原,1,7025,3500,3500\n" +
        "荒蛮草原,2,1,150,150\n" +
        "荒蛮草原,2,1000,577,577\n" +
        "荒蛮草原,2,2000,1074,1074\n" +
        "荒蛮草原,2,6815,3500,3500\n" +
        "荒蛮草原,3,1,190,190\n" +
        "荒蛮草原,3,1000,626,626\n" +
        "荒蛮草原,3,2000,1158,1158\n" +
        "荒蛮草原,3,6605,3500,3500\n" +
        "荒蛮草原,4,1,210,210\n" +
        "荒蛮草原,4,1000,675,675\n" +
        "荒蛮草原,4,2000,1242,1242\n" +
        "荒蛮草原,4,6395,3500,3500\n" +
        "荒蛮草原,5,1,220,220\n" +
        "荒蛮草原,5,1000,724,724\n" +
        "荒蛮草原,5,2000,1326,1326\n" +
        "荒蛮草原,5,6185,3500,3500\n" +
        "荒蛮草原,6,1,240,240\n" +
        "荒蛮草原,6,1000,773,773\n" +
        "荒蛮草原,6,2000,1410,1410\n" +
        "荒蛮草原,6,5975,3500,3500\n" +
        "永夜暗泽,1,1,150,150\n" +
        "永夜暗泽,1,1000,565,565\n" +
        "永夜暗泽,1,2000,1055,1055\n" +
        "永夜暗泽,1,6863,3500,3500\n" +
        "永夜暗泽,2,1,190,190\n" +
        "永夜暗泽,2,1000,614,614\n" +
        "永夜暗泽,2,2000,1139,1139\n" +
        "永夜暗泽,2,6653,3500,3500\n" +
        "永夜暗泽,3,1,210,210\n" +
        "永夜暗泽,3,1000,663,663\n" +
        "永夜暗泽,3,2000,1223,1223\n" +
        "永夜暗泽,3,6443,3500,3500\n" +
        "永夜暗泽,4,1,220,220\n" +
        "永夜暗泽,4,1000,712,712\n" +
        "永夜暗泽,4,2000,1307,1307\n" +
        "永夜暗泽,4,6233,3500,3500\n" +
        "永夜暗泽,5,1,240,240\n" +
        "永夜暗泽,5,1000,761,761\n" +
        "永夜暗泽,5,2000,1391,1391\n" +
        "永夜暗泽,5,6023,3500,3500\n" +
        "永夜暗泽,6,1,260,260\n" +
        "永夜暗泽,6,1000,810,810\n" +
        "永夜暗泽,6,2000,1475,1475\n" +
        "永夜暗泽,6,5813,3500,3500\n" +
        "闹鬼农场,1,1,190,190\n" +
        "闹鬼农场,1,1000,603,603\n" +
        "闹鬼农场,1,2000,1120,1120\n" +
        "闹鬼农场,1,6700,3500,3500\n" +
        "闹鬼农场,2,1,210,210\n" +
        "闹鬼农场,2,1000,652,652\n" +
        "闹鬼农场,2,2000,1204,1204\n" +
        "闹鬼农场,2,6490,3500,3500\n" +
        "闹鬼农场,3,1,220,220\n" +
        "闹鬼农场,3,1000,701,701\n" +
        "闹鬼农场,3,2000,1288,1288\n" +
        "闹鬼农场,3,6280,3500,3500\n" +
        "闹鬼农场,4,1,240,240\n" +
        "闹鬼农场,4,1000,750,750\n" +
        "闹鬼农场,4,2000,1372,1372\n" +
        "闹鬼农场,4,6070,3500,3500\n" +
        "闹鬼农场,5,1,260,260\n" +
        "闹鬼农场,5,1000,799,799\n" +
        "闹鬼农场,5,2000,1456,1456\n" +
        "闹鬼农场,5,5860,3500,3500\n" +
        "闹鬼农场,6,1,280,280\n" +
        "闹鬼农场,6,1000,848,848\n" +
        "闹鬼农场,6,2000,1540,1540\n" +
        "闹鬼农场,6,5650,3500,3500\n" +
        "绿洲镇,1,1,190,190\n" +
        "绿洲镇,1,1000,641,641\n" +
        "绿洲镇,1,2000,1185,1185\n" +
        "绿洲镇,1,6538,3500,3500\n" +
        "绿洲镇,2,1,210,210\n" +
        "绿洲镇,2,1000,690,690\n" +
        "绿洲镇,2,2000,1269,1269\n" +
        "绿洲镇,2,6328,3500,3500\n" +
        "绿洲镇,3,1,220,220\n" +
        "绿洲镇,3,1000,739,739\n" +
        "绿洲镇,3,2000,1353,1353\n" +
        "绿洲镇,3,6118,3500,3500\n" +
        "绿洲镇,4,1,240,240\n" +
        "绿洲镇,4,1000,788,788\n" +
        "绿洲镇,4,2000,1437,1437\n" +
        "绿洲镇,4,5908,3500,3500\n" +
        "绿洲镇,5,1,260,260\n" +
        "绿洲镇,5,1000,837,837\n" +
        "绿洲镇,5,2000,1521,1521\n" +
        "绿洲镇,5,5698,3500,3500\n" +
        "绿洲镇,6,1,280,280\n" +
        "绿洲镇,6,1000,886,886\n" +
        "绿洲镇,6,2000,1605,1605\n" +
        "绿洲镇,6,5488,3500,3500\n" +
        "孢子祖地,1,1,210,210\n" +
        "孢子祖地,1,1000,679,679\n" +
        "孢子祖地,1,2000,1250,1250\n" +
        "孢子祖地,1,6375,3500,3500\n" +
        "孢子祖地,2,1,220,220\n" +
        "孢子祖地,2,1000,728,728\n" +
        "孢子祖地,2,2000,1334,1334\n" +
        "孢子祖地,2,6165,3500,3500\n" +
        "孢子祖地,3,1,240,240\n" +
        "孢子祖地,3,1000,777,777\n" +
        "孢子祖地,3,2000,1418,1418\n" +
        "孢子祖地,3,5955,3500,3500\n" +
        "孢子祖地,4,1,260,260\n" +
        "孢子祖地,4,1000,826,826\n" +
        "孢子祖地,4,2000,1502,1502\n" +
        "孢子祖地,4,5745,3500,3500\n" +
        "孢子祖地,5,1,280,280\n" +
        "孢子祖地,5,1000,875,875\n" +
        "孢子祖地,5,2000,1586,1586\n" +
        "孢子祖地,5,5535,3500,3500\n" +
        "孢子祖地,6,1,300,300\n" +
        "孢子祖地,6,1000,924,924\n" +
        "孢子祖地,6,2000,1670,1670\n" +
        "孢子祖地,6,5325,3500,3500\n" +
        "天神塔遗迹,1,1,220,220\n" +
        "天神塔遗迹,1,1000,717,717\n" +
        "天神塔遗迹,1,2000,1315,1315\n" +
        "天神塔遗迹,1,6213,3500,3500\n" +
        "天神塔遗迹,2,1,240,240\n" +
        "天神塔遗迹,2,1000,766,766\n" +
        "天神塔遗迹,2,2000,1399,1399\n" +
        "天神塔遗迹,2,6003,3500,3500\n" +
        "天神塔遗迹,3,1,260,260\n" +
        "天神塔遗迹,3,1000,815,815\n" +
        "天神塔遗迹,3,2000,1483,1483\n" +
        "天神塔遗迹,3,5793,3500,3500\n" +
        "天神塔遗迹,4,1,280,280\n" +
        "天神塔遗迹,4,1000,864,864\n" +
        "天神塔遗迹,4,2000,1567,1567\n" +
        "天神塔遗迹,4,5583,3500,3500\n" +
        "天神塔遗迹,5,1,300,300\n" +
        "天神塔遗迹,5,1000,913,913\n" +
        "天神塔遗迹,5,2000,1651,1651\n" +
        "天神塔遗迹,5,5373,3500,3500\n" +
        "天神塔遗迹,6,1,320,320\n" +
        "天神塔遗迹,6,1000,962,962\n" +
        "天神塔遗迹,6,2000,1735,1735\n" +
        "天神塔遗迹,6,5163,3500,3500\n" +
        "远古竞技场,1,1,240,240\n" +
        "远古竞技场,1,1000,755,755\n" +
        "远古竞技场,1,2000,1380,1380\n" +
        "远古竞技场,1,6050,3500,3500\n" +
        "远古竞技场,2,1,260,260\n" +
        "远古竞技场,2,1000,804,804\n" +
        "远古竞技场,2,2000,1464,1464\n" +
        "远古竞技场,2,5840,3500,3500\n" +
        "远古竞技场,3,1,280,280\n" +
        "远古竞技场,3,1000,853,853\n" +
        "远古竞技场,3,2000,1548,1548\n" +
        "远古竞技场,3,5630,3500,3500\n" +
        "远古竞技场,4,1,300,300\n" +
        "远古竞技场,4,1000,902,902\n" +
        "远古竞技场,4,2000,1632,1632\n" +
        "远古竞技场,4,5420,3500,3500\n" +
        "远古竞技场,5,1,320,320\n" +
        "远古竞技场,5,1000,951,951\n" +
        "远古竞技场,5,2000,1716,1716\n" +
        "远古竞技场,5,5210,3500,3500\n" +
        "远古竞技场,6,1,350,350\n" +
        "远古竞技场,6,1000,1000,1000\n" +
        "远古竞技场,6,2000,1800,1800\n" +
        "远古竞技场,6,5000,3500,3500";

    /// <summary>正式怪物等级封顶，参考掉落等级也使用该封顶。</summary>
    public const int 参考掉落封顶 = 3500;

    [ContextMenu("从掉落等级汇总CSV导入掉落等级配置")]
    private void 从掉落等级汇总CSV导入掉落等级配置()
    {
        // Editor context-menu import from a summary CSV in the folder above Assets. A missing file
        // or a file with only a header just logs a warning.
        var csv绝对路径 = System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, "..", "掉落等级区间_汇总每100层.csv"));
        if (!System.IO.File.Exists(csv绝对路径))
        {
            Debug.LogWarning("[地图] 未找到掉落等级汇总CSV：" + csv绝对路径);
            return;
        }

        var 行 = System.IO.File.ReadAllLines(csv绝对路径);
        if (行 == null || 行.Length <= 1)
        {
            Debug.LogWarning("[地图] 掉落等级汇总CSV为空：" + csv绝对路径);
            return;
        }

        // 标准100层节点
        var 标准节点 = new[] { 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000, 10000 };
        // 难度区间跨度（对应 5, 10, 15, 20, 25, 30）
        var 区间跨度 = new[] { 5, 10, 15, 20, 25, 30 };

        // Each data row needs at least 7 columns: column 0 is the scene name, column 2 the
        // difficulty, column 4 a low-high pair for the first node, and columns from 5 onward the
        // levels at the standard nodes. Rows that fail any parse are skipped.
        var 结果 = new List<地图难度掉落等级配置>();
        for (var i = 1; i < 行.Length; i++)
        {
            var 文本 = 行[i];
            if (string.IsNullOrWhiteSpace(文本)) continue;
            var 列 = 文本.Split(',');
            if (列.Length < 7) continue;
            if (!Enum.TryParse<战斗画面.场景>(列[0].Trim(), out var 场景)) continue;
            if (!int.TryParse(列[2], out var 难度)) continue;
            难度 = Mathf.Clamp(难度, 1, 6);

            var 区间单件 = 列[4].Split('-');
            if (区间单件.Length != 2) continue;
            if (!int.TryParse(区间单件[0], out var 首层最低)) continue;
            if (!int.TryParse(区间单件[1], out var 首层最高)) continue;

            var 配置 = new 地图难度掉落等级配置
            {
                场景 = 场景,
                难度 = 难度,
                层段表 = new List<掉落等级层段>()
            };

            var 上一节点 = 1;
            for (var j = 0; j < 标准节点.Length; j++)
            {
                var 当前层 = 标准节点[j];
                var 列索引 = 5 + j;
                if (列索引 >= 列.Length) break;
                // An unparsable cell skips that node without moving 上一节点, so the next segment
                // starts where the skipped one would have.
                if (!int.TryParse(列[列索引], out var 上限纯等级)) continue;

                // After the first node, a segment's low level is the node's level minus the
                // difficulty's span. Example: difficulty 3 uses span 15, so a level of 500 at node
                // 200 gives the segment 101–200 with levels 485–500.
                var 跨度 = 区间跨度[难度 - 1];
                var 区间最低 = Mathf.Max(1, 上限纯等级 - 跨度);
                var 区间最高 = 上限纯等级;

                // The first node uses the pair from column 4 instead.
                if (j == 0)
                {
                    区间最低 = Mathf.Max(1, 首层最低);
                    区间最高 = Mathf.Max(区间最低, 首层最高);
                }

                配置.层段表.Add(new 掉落等级层段
                {
                    起始层 = 上一节点,
                    结束层 = 当前层,
                    最低等级 = 区间最低,
                    最高等级 = Mathf.Max(区间最低, 区间最高)
                });
                上一节点 = 当前层 + 1;
            }

            结果.Add(配置);
        }

        // Replaces the whole table and invalidates the index so that queries see the import.
        掉落等级表 = 结果;
        失效掉落等级索引();
        if (_掉落等级配置提供者缓存 == null || _掉落等级配置提供者缓存 == this)
            _掉落等级配置提供者缓存 = this;
        Debug.Log("[地图] 已从掉落等级汇总CSV导入掉落等级配置，共 " + 掉落等级表.Count + " 条地图难度配置。");
    }

    [ContextMenu("从掉落等级关键点CSV导入（线性成长）")]
    private void 从掉落等级关键点CSV导入()
    {
        从掉落等级关键点CSV导入(获取正式掉落等级关键点CSV绝对路径());
    }

    private static string 获取正式掉落等级关键点CSV绝对路径()
    {
        return System.IO.Path.GetFullPath(System.IO.Path.Combine(UnityEngine.Application.dataPath, "..", 正式掉落等级关键点CSV文件名));
    }

    private void 从掉落等级关键点CSV导入(string csv绝对路径)
    {
        if (!System.IO.File.Exists(csv绝对路径))
        {
            Debug.LogWarning("[地图] 未找到掉落等级关键点CSV：" + csv绝对路径);
            return;
        }

        var 行列表 = System.IO.File.ReadAllLines(csv绝对路径);
        if (行列表 == null || 行列表.Length <= 1)
        {
            Debug.LogWarning("[地图] 掉落等级关键点CSV为空：" + csv绝对路径);
            return;
        }

        从掉落等级关键点行列表导入(行列表, System.IO.Path.GetFileName(csv绝对路径));
    }

    private void 应用正式掉落等级关键点内置配置()
    {
        // Strips carriage returns before splitting, so both line-ending styles parse the same way.
        var 行列表 = 正式掉落等级关键点内置CSV.Replace("\r", string.Empty).Split('\n');
        从掉落等级关键点行列表导入(行列表, "");
    }

    private void 从掉落等级关键点行列表导入(string[] 行列表, string 来源说明)
    {
        var 结果 = new List<地图难度掉落等级配置>();
        var 索引 = new Dictionary<int, 地图难度掉落等级配置>();
        var 收集 = new Dictionary<int, List<(int 结束层, int 最低等级, int 最高等级)>>();

        // Row 0 is the header. Each row needs five columns: scene name, difficulty (clamped to
        // 1–6), end layer, and two levels that are ordered and floored at 1. Rows that fail to
        // parse are dropped.
        for (var i = 1; i < 行列表.Length; i++)
        {
            var 文本 = 行列表[i];
            if (string.IsNullOrWhiteSpace(文本)) continue;
            var 列 = 文本.Split(',');
            if (列.Length < 5) continue;
            if (!Enum.TryParse<战斗画面.场景>(列[0].Trim(), out var 场景)) continue;
            if (!int.TryParse(列[1], out var 难度编号)) continue;
            难度编号 = Mathf.Clamp(难度编号, 1, 6);
            if (!int.TryParse(列[2], out var 结束层)) continue;
            if (!int.TryParse(列[3], out var 最低) || !int.TryParse(列[4], out var 最高)) continue;

            var key = 生成掉落等级Key(场景, 难度编号);
            // Rows for the same scene and difficulty share one config, which is created the first
            // time it is seen and kept in first-seen order.
            if (!索引.TryGetValue(key, out var 配置))
            {
                配置 = new 地图难度掉落等级配置
                {
                    场景 = 场景,
                    难度 = 难度编号,
                    层段表 = new List<掉落等级层段>()
                };
                索引[key] = 配置;
                结果.Add(配置);
            }

            if (!收集.TryGetValue(key, out var 段列表))
            {
                段列表 = new List<(int 结束层, int 最低等级, int 最高等级)>();
                收集[key] = 段列表;
            }

            段列表.Add((Mathf.Max(1, 结束层), Mathf.Max(1, Mathf.Min(最低, 最高)), Mathf.Max(1, Mathf.Max(最低, 最高))));
        }

        foreach (var 项 in 索引)
        {
            var key = 项.Key;
            var 配置 = 项.Value;
            if (!收集.TryGetValue(key, out var 段列表) || 段列表 == null || 段列表.Count == 0)
            {
                continue;
            }

            // Keypoints sorted by end layer become consecutive segments. The first runs from layer
            // 1 to its end with its own levels. Each later one starts after the previous end and
            // rises from the previous high level to its own high, so the low level of later rows
            // is not used. Example for built-in 精灵之森 difficulty 1: 1–1 at 1, 2–1000 from 1 to 300,
            // 1001–2000 from 300 to 600, and 2001–8000 from 600 to 3500.
            段列表.Sort((a, b) => a.结束层.CompareTo(b.结束层));
            配置.层段表.Clear();

            var 起点 = 1;
            var 上一最高 = 段列表[0].最高等级;
            for (var i = 0; i < 段列表.Count; i++)
            {
                var 当前 = 段列表[i];
                if (i == 0)
                {
                    配置.层段表.Add(new 掉落等级层段
                    {
                        起始层 = 1,
                        结束层 = 当前.结束层,
                        最低等级 = 当前.最低等级,
                        最高等级 = 当前.最高等级
                    });
                    起点 = 当前.结束层;
                    上一最高 = 当前.最高等级;
                    continue;
                }

                配置.层段表.Add(new 掉落等级层段
                {
                    起始层 = 起点 + 1,
                    结束层 = Mathf.Max(起点 + 1, 当前.结束层),
                    最低等级 = 上一最高,
                    最高等级 = 当前.最高等级
                });
                起点 = 当前.结束层;
                上一最高 = 当前.最高等级;
            }

        }

        // Replaces the table, invalidates the index and marks the built-in data as applied.
        掉落等级表 = 结果;
        失效掉落等级索引();
        if (_掉落等级配置提供者缓存 == null || _掉落等级配置提供者缓存 == this)
            _掉落等级配置提供者缓存 = this;
        _已应用正式掉落等级关键点配置 = true;
    }

    [ContextMenu("从掉率管理导入场景掉落配置")]
    private void 从掉率管理导入场景掉落配置()
    {
        // Clearing the flag forces the merge to run even when the table already has entries.
        _已初始化场景掉落真源 = false;
        确保场景掉落真源已初始化();
    }

    private static List<GameObject> 获取旧场景装备掉落(装备掉率配置 掉率, 战斗画面.场景 场景)
    {
        if (掉率 == null) return new List<GameObject>();
        var list = 场景 switch
        {
            战斗画面.场景.精灵之森 => 掉率.精灵之森掉落表1,
            战斗画面.场景.旧镇 => 掉率.旧镇掉落表2,
            战斗画面.场景.女妖花园 => 掉率.女妖花园掉落表3,
            战斗画面.场景.黄昏庭院 => 掉率.黄昏庭院掉落表4,
            战斗画面.场景.血族古堡 => 掉率.血族古堡掉落表5,
            战斗画面.场景.北涯雪山 => 掉率.北涯雪山掉落表6,
            战斗画面.场景.荒蛮草原 => 掉率.荒蛮草原掉落表7,
            战斗画面.场景.永夜暗泽 => 掉率.永夜暗泽掉落表8,
            战斗画面.场景.闹鬼农场 => 掉率.闹鬼农场掉落表9,
            战斗画面.场景.绿洲镇 => 掉率.绿洲镇掉落表10,
            战斗画面.场景.孢子祖地 => 掉率.孢子祖地掉落表11,
            战斗画面.场景.天神塔遗迹 => 掉率.天神塔遗迹掉落表12,
            战斗画面.场景.远古竞技场 => 掉率.远古竞技场掉落表13,
            _ => null
        };
        // Returns a copy, or an empty list for scenes without a legacy pool, so callers can append
        // freely.
        return list != null ? new List<GameObject>(list) : new List<GameObject>();
    }

    private static List<资源UI.资源类型> 获取旧场景资源掉落(装备掉率配置 掉率, 战斗画面.场景 场景)
    {
        if (掉率 == null) return new List<资源UI.资源类型>();
        var list = 场景 switch
        {
            战斗画面.场景.精灵之森 => 掉率.精灵之森掉落资源,
            战斗画面.场景.旧镇 => 掉率.旧镇掉落资源,
            战斗画面.场景.女妖花园 => 掉率.女妖花园掉落资源,
            战斗画面.场景.黄昏庭院 => 掉率.黄昏庭院掉落资源,
            战斗画面.场景.血族古堡 => 掉率.血族古堡掉落资源,
            战斗画面.场景.北涯雪山 => 掉率.北涯雪山掉落资源,
            战斗画面.场景.荒蛮草原 => 掉率.荒蛮草原掉落资源,
            战斗画面.场景.永夜暗泽 => 掉率.永夜暗泽掉落资源,
            战斗画面.场景.闹鬼农场 => 掉率.闹鬼农场掉落资源,
            战斗画面.场景.绿洲镇 => 掉率.绿洲镇掉落资源,
            战斗画面.场景.孢子祖地 => 掉率.孢子祖地掉落资源,
            战斗画面.场景.天神塔遗迹 => 掉率.天神塔遗迹掉落资源,
            战斗画面.场景.远古竞技场 => 掉率.远古竞技场掉落资源,
            _ => null
        };
        return list != null ? new List<资源UI.资源类型>(list) : new List<资源UI.资源类型>();
    }

    void OnEnable()
    {
        // 每次打开地图界面，然后判断副本的难度解锁
        var zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        // Runs automatic difficulty unlocking each time the map opens, before the UI refreshes
        // below read the unlock values.
        副本难度自动解锁.应用自动解锁(zb);

        // 关闭关卡信息界面
        if (this.关卡信息 != null) this.关卡信息.SetActive(false);

        // 启用地图上的外域管理（切场景后重新挂载时）
        var 外域管理器 = GetComponentInChildren<外域管理>(true);
        // Lets the 外域管理 child reinitialize each time the map is enabled.
        外域管理器?.地图激活时初始化外域();

        // 关闭传奇BOSS警告
        传奇boss警告.SetActive(false);

        // 自动进入下一层勾选框
        if (zb.自动进入下一层)
        {
            // The checkbox mirrors 战斗画面.自动进入下一层.
            进入下一层_勾.SetActive(true);
        }
        else
        {
            进入下一层_勾.SetActive(false);
        }

        // The UI refreshes run last so that they reflect the unlock pass above.
        刷新战斗风格UI();
        刷新团灭回退UI();
        刷新自动晋级更高难度和新副本UI();
        刷新伊甸园按钮状态();
    }
    void OnDisable()
    {
        // Closing the map also closes its sub-panels, so none are left open when the map
        // reappears.
        if (this.关卡信息 != null && this.关卡信息.activeSelf) this.关卡信息.SetActive(false);
        if (this.传奇BOSSUI != null && this.传奇BOSSUI.activeSelf) this.传奇BOSSUI.SetActive(false);
        if (传奇boss警告 != null && 传奇boss警告.activeSelf) 传奇boss警告.SetActive(false);
    }

    /// <summary>
    /// 战斗风格_1：默认出怪 设置
    /// </summary>
    public void Click_战斗风格_默认()
    {
        声音.Instance.播放UI按钮();
        // Each style button switches GamePlay's style, repaints all three buttons from it, and
        // reports tutorial progress. Tutorial errors are swallowed.
        GamePlay.Instance.切换战斗风格_默认();
        刷新战斗风格UI();
        try { 新手引导管理器.Instance?.切换战斗风格完成(); } catch { }
    }

    /// <summary>
    /// 战斗风格_3：左右出怪 设置
    /// </summary>
    public void Click_战斗风格_左右出怪()
    {
        声音.Instance.播放UI按钮();
        GamePlay.Instance.切换战斗风格_左右出怪();
        刷新战斗风格UI();
        try { 新手引导管理器.Instance?.切换战斗风格完成(); } catch { }
    }
    public void Click_战斗风格_左边出怪()
    {
        声音.Instance.播放UI按钮();
        GamePlay.Instance.切换战斗风格_左边出怪();
        刷新战斗风格UI();
        try { 新手引导管理器.Instance?.切换战斗风格完成(); } catch { }
    }
    /// <summary>
    /// Toggles GamePlay's retreat-after-wipe setting and syncs its checkbox.
    /// </summary>
    public void Click_团灭回退5层()
    {
        声音.Instance.播放UI按钮();
        GamePlay.Instance.切换团灭回退();
        刷新团灭回退UI();
    }
    private void 刷新团灭回退UI()
    {
        if (团灭回退5层_勾 == null)
            return;
        团灭回退5层_勾.SetActive(GamePlay.Instance.团灭后回退5层);
    }
    private void 刷新自动晋级更高难度和新副本UI()
    {
        if (自动晋级更高难度和新副本_勾 == null || GamePlay.Instance == null)
            return;
        自动晋级更高难度和新副本_勾.SetActive(GamePlay.Instance.自动晋级更高难度和新副本);
    }

    /// <summary>
    /// 刷新 战斗风格 UI
    /// </summary>
    private void 刷新战斗风格UI()
    {
        if (默认出怪按钮 == null || 左右出怪按钮 == null || 左边出怪按钮 == null) return;
        // Only the button that matches GamePlay.Instance.战斗风格 gets the selected sprite. All three
        // buttons must be assigned, or nothing changes.
        默认出怪按钮.sprite = GamePlay.Instance.战斗风格 == GamePlay.战斗风格类型.默认 ? 战斗风格_选中 : 战斗风格_未选中;
        左右出怪按钮.sprite = GamePlay.Instance.战斗风格 == GamePlay.战斗风格类型.左右出怪 ? 战斗风格_选中 : 战斗风格_未选中;
        左边出怪按钮.sprite = GamePlay.Instance.战斗风格 == GamePlay.战斗风格类型.左边出怪 ? 战斗风格_选中 : 战斗风格_未选中;
    }

    /// <summary>
    /// 自动进入下一层 设置
    /// </summary>
    public void click_自动进入下一层()
    {
        声音.Instance.播放UI按钮();
        var zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        // The toggle is saved immediately.
        zb.自动进入下一层 = !zb.自动进入下一层;
        if (zb.自动进入下一层)
        {
            进入下一层_勾.SetActive(true);
        }
        else
        {
            进入下一层_勾.SetActive(false);
        }
        层级.Instance.存档.保存游戏();
    }

    public void Click_自动晋级更高难度和新副本()
    {
        声音.Instance.播放UI按钮();
        GamePlay.Instance.切换自动晋级更高难度和新副本();
        刷新自动晋级更高难度和新副本UI();
    }

    private static int 获取场景难度解锁(战斗画面 zb, 战斗画面.场景 场景类型)
    {
        switch (场景类型)
        {
            // Unlocked difficulty for each scene. 镜世界 never reports below 1, and 伊甸园 and unlisted
            // scenes always report 1.
            case 战斗画面.场景.精灵之森: return zb.精灵之森难度解锁;
            case 战斗画面.场景.旧镇: return zb.旧镇难度解锁;
            case 战斗画面.场景.女妖花园: return zb.女妖花园难度解锁;
            case 战斗画面.场景.黄昏庭院: return zb.黄昏庭院难度解锁;
            case 战斗画面.场景.血族古堡: return zb.血族古堡难度解锁;
            case 战斗画面.场景.北涯雪山: return zb.北涯雪山难度解锁;
            case 战斗画面.场景.荒蛮草原: return zb.荒蛮草原难度解锁;
            case 战斗画面.场景.永夜暗泽: return zb.永夜暗泽难度解锁;
            case 战斗画面.场景.闹鬼农场: return zb.闹鬼农场难度解锁;
            case 战斗画面.场景.绿洲镇: return zb.绿洲镇难度解锁;
            case 战斗画面.场景.孢子祖地: return zb.孢子祖地难度解锁;
            case 战斗画面.场景.天神塔遗迹: return zb.天神塔遗迹难度解锁;
            case 战斗画面.场景.远古竞技场: return zb.远古竞技场难度解锁;
            case 战斗画面.场景.创世塔: return zb.创世塔难度解锁;
            case 战斗画面.场景.规则神殿: return zb.法则神殿难度解锁;
            case 战斗画面.场景.古神墓地: return 外域管理.获取古神难度解锁(-1);
            case 战斗画面.场景.镜世界: return Mathf.Max(1, zb.镜世界难度解锁);
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                return 外域管理.获取DLC难度解锁(zb, 场景类型);
            case 战斗画面.场景.伊甸园: return 1;
            default: return 1;
        }
    }

    private static void 设置场景难度选择记录(战斗画面 zb, 战斗画面.场景 场景类型, int 难度)
    {
        switch (场景类型)
        {
            // The thirteen scenes listed first store their choice on 战斗画面; the rest go through
            // 外域管理.
            case 战斗画面.场景.精灵之森: zb.精灵之森难度选择记录 = 难度; break;
            case 战斗画面.场景.旧镇: zb.旧镇难度选择记录 = 难度; break;
            case 战斗画面.场景.女妖花园: zb.女妖花园难度选择记录 = 难度; break;
            case 战斗画面.场景.黄昏庭院: zb.黄昏庭院难度选择记录 = 难度; break;
            case 战斗画面.场景.血族古堡: zb.血族古堡难度选择记录 = 难度; break;
            case 战斗画面.场景.北涯雪山: zb.北涯雪山难度选择记录 = 难度; break;
            case 战斗画面.场景.荒蛮草原: zb.荒蛮草原难度选择记录 = 难度; break;
            case 战斗画面.场景.永夜暗泽: zb.永夜暗泽难度选择记录 = 难度; break;
            case 战斗画面.场景.闹鬼农场: zb.闹鬼农场难度选择记录 = 难度; break;
            case 战斗画面.场景.绿洲镇: zb.绿洲镇难度选择记录 = 难度; break;
            case 战斗画面.场景.孢子祖地: zb.孢子祖地难度选择记录 = 难度; break;
            case 战斗画面.场景.天神塔遗迹: zb.天神塔遗迹难度选择记录 = 难度; break;
            case 战斗画面.场景.远古竞技场: zb.远古竞技场难度选择记录 = 难度; break;
            case 战斗画面.场景.规则神殿:
            case 战斗画面.场景.古神墓地:
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.伊甸园:
            case 战斗画面.场景.镜世界:
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                外域管理.设置外域难度选择记录(场景类型, 难度);
                break;
        }
    }

    private static int 获取下一难度解锁层数(int 当前难度)
    {
        switch (当前难度)
        {
            // The layer a difficulty must reach before moving on: 30 at difficulty 1, rising to
            // 110 at difficulty 5. Difficulty 6 gets int.MaxValue, so it never advances.
            case 1: return 30;
            case 2: return 50;
            case 3: return 70;
            case 4: return 90;
            case 5: return 110;
            default: return int.MaxValue;
        }
    }

    /// <summary>
    /// 团灭回退完成后自动切换到下一更高难度（层1）并进入。
    /// </summary>
    public static bool 尝试自动晋级更高难度和新副本(战斗画面 zb)
    {
        if (zb == null || GamePlay.Instance == null || !GamePlay.Instance.自动晋级更高难度和新副本)
            return false;

        var 当前场景 = zb.当前场景;
        var 当前难度 = Mathf.Clamp(zb.当前场景难度, 1, 6);
        var 当前层 = Mathf.Max(1, zb.当前层数);
        var 下一难度 = 当前难度 + 1;
        var 下一难度解锁层 = 获取下一难度解锁层数(当前难度);
        var 当前难度解锁 = 获取场景难度解锁(zb, 当前场景);

        // Needs a difficulty below 6, enough layers and the next difficulty unlocked. Example:
        // difficulty 2 at layer 55 with difficulty 3 unlocked moves to difficulty 3, enters layer
        // 1 wave 1 and saves. At layer 45 the call returns false.
        if (当前难度 < 6 && 当前层 >= 下一难度解锁层 && 当前难度解锁 >= 下一难度)
        {
            设置场景难度选择记录(zb, 当前场景, 下一难度);
            zb.当前场景难度 = 下一难度;
            zb.进入场景(当前场景, 1, 1);
            层级.Instance?.存档?.保存游戏();
            return true;
        }

        return false;
    }

    /// <summary>
    /// 进入游戏 设置
    /// </summary>
    public void Click_进入游戏()
    {
        声音.Instance.播放UI按钮();
        switch (选择场景)
        {
            case 战斗画面.场景.精灵之森:
                // Sets the current difficulty from the selected scene's stored choice before
                // entering.
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().精灵之森难度选择记录;
                break;
            case 战斗画面.场景.旧镇:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().旧镇难度选择记录;
                break;
            case 战斗画面.场景.女妖花园:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().女妖花园难度选择记录;
                break;
            case 战斗画面.场景.黄昏庭院:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().黄昏庭院难度选择记录;
                break;
            case 战斗画面.场景.血族古堡:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().血族古堡难度选择记录;
                break;
            case 战斗画面.场景.北涯雪山:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().北涯雪山难度选择记录;
                break;
            case 战斗画面.场景.荒蛮草原:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().荒蛮草原难度选择记录;
                break;
            case 战斗画面.场景.永夜暗泽:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().永夜暗泽难度选择记录;
                break;
            case 战斗画面.场景.闹鬼农场:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().闹鬼农场难度选择记录;
                break;
            case 战斗画面.场景.绿洲镇:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().绿洲镇难度选择记录;
                break;
            case 战斗画面.场景.孢子祖地:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().孢子祖地难度选择记录;
                break;
            case 战斗画面.场景.天神塔遗迹:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().天神塔遗迹难度选择记录;
                break;
            case 战斗画面.场景.远古竞技场:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 层级.Instance.战斗画面.GetComponent<战斗画面>().远古竞技场难度选择记录;
                break;
            case 战斗画面.场景.规则神殿:
            case 战斗画面.场景.古神墓地:
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.伊甸园:
            case 战斗画面.场景.镜世界:
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景难度 = 外域管理.获取外域难度选择记录(选择场景);
                break;
        }

        // The current 外域 instance is set before entering. The scene then starts at the layer and
        // wave chosen with the slider, 记录层 and 记录波次.
        外域管理.根据场景设置当前副本(选择场景);
        战斗.进入场景(选择场景, 记录层, 记录波次);
        try { 新手引导管理器.Instance?.切换场景完成(); } catch { }

        // 关闭关卡界面
        this.关卡信息.SetActive(false);

        // 关闭地图UI
        this.gameObject.SetActive(false);
    }


    /// 难度选择
    public void Click难度1() { 点击难度项目(1); }
    public void Click难度2() { 点击难度项目(2); }
    public void Click难度3() { 点击难度项目(3); }
    public void Click难度4() { 点击难度项目(4); }
    public void Click难度5() { 点击难度项目(5); }
    public void Click难度6() { 点击难度项目(6); }
    public void 点击难度项目(int 点击序号)
    {
        声音.Instance.播放UI按钮();
        // Does nothing without a 关卡类.
        if (关卡类 == null) return;

        var zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        // 关键：用“当前有效场景”判断解锁（外域场景当前场景通常还是精灵之森）
        var 场景类型 = 关卡类.获取当前有效场景();
        var 该副本解锁种值 = 获取场景难度解锁(zb, 场景类型);
        // Clicks above the unlocked difficulty are ignored, so the stored choice never exceeds the
        // unlock.
        if (点击序号 > 该副本解锁种值) return;

        // 根据当前选择的副本，更新对应的难度选择记录
        switch (场景类型)
        {
            case 战斗画面.场景.精灵之森:
                zb.精灵之森难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.旧镇:
                zb.旧镇难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.女妖花园:
                zb.女妖花园难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.黄昏庭院:
                zb.黄昏庭院难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.血族古堡:
                zb.血族古堡难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.北涯雪山:
                zb.北涯雪山难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.荒蛮草原:
                zb.荒蛮草原难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.永夜暗泽:
                zb.永夜暗泽难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.闹鬼农场:
                zb.闹鬼农场难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.绿洲镇:
                zb.绿洲镇难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.孢子祖地:
                zb.孢子祖地难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.天神塔遗迹:
                zb.天神塔遗迹难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.远古竞技场:
                zb.远古竞技场难度选择记录 = 点击序号;
                break;
            case 战斗画面.场景.规则神殿:
            case 战斗画面.场景.古神墓地:
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.伊甸园:
            case 战斗画面.场景.镜世界:
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                外域管理.设置外域难度选择记录(场景类型, 点击序号);
                break;
        }

        // 更新关卡信息的难度显示
        关卡类.刷新(点击序号 - 1); // 因为索引是从0开始，所以需要减1
    }

    #region 新版地图UI组件引用

    // 新版UI组件
    public Slider 进度Slider;              // 层数选择滑块（0~1 归一化值，对应 1~可选最高层）
    public TextMeshProUGUI 新版当前进度文本; // 保留字段兼容已挂载预制体引用，当前界面不再显示层数文本
    public TextMeshProUGUI 新版波次文本;   // 显示 XXX层 X波 的组合文本（但界面一般显示为 x层 x波）
    public TextMeshProUGUI 新版最大记录进度文本; // 显示解锁的最高层（如：1500层）
    public TextMeshProUGUI 新版第一层文本;  // 显示第1层

    // 内部状态
    private bool _正在初始化Slider = false;
    /// <summary>
    /// The layer and wave used by Click_进入游戏, written by the slider callback.
    /// </summary>
    public int 记录层 = 1;
    public int 记录波次 = 1;

    // 玩家真实进度（用于判断是否重置波次）
    private int _原始进度层 = 1;
    private int _原始进度波次 = 1;

    // 当前可选最高层（由副本难度解锁层数决定）
    private int _当前可选最高层 = 1;

    /// <summary>
    /// 刷新新版进度显示
    /// </summary>
    public void 刷新新版进度(int 当前层, int 当前波次, int 最高层)
    {
        // Stores the real progress so the slider can tell when the player returns to it. The top
        // layer is floored at 1.
        _原始进度层 = 当前层;
        _原始进度波次 = 当前波次;
        _当前可选最高层 = Mathf.Max(最高层, 1);

        更新波次信息文本(当前层, 当前波次);

        // 更新最大记录文本
        if (新版最大记录进度文本 != null)
        {
            新版最大记录进度文本.text = string.Format(LocalizationManager.GetTranslation("主UI_第X层"), 最高层);
        }

        // 更新第一层文本（静态）
        if (新版第一层文本 != null)
        {
            新版第一层文本.text = string.Format(LocalizationManager.GetTranslation("主UI_第X层"), 1);
        }

        // 初始化Slider（0~1 归一化值）
        if (进度Slider != null)
        {
            // Removing the listener before adding it keeps exactly one listener, however often
            // this runs.
            进度Slider.onValueChanged.RemoveListener(OnSlider进度变化);
            进度Slider.onValueChanged.AddListener(OnSlider进度变化);

            // Setting Slider.value fires onValueChanged. The flag makes the callback ignore this
            // programmatic change, so 记录层 and 记录波次 keep their values.
            _正在初始化Slider = true;
            进度Slider.minValue = 0f;
            进度Slider.maxValue = 1f;
            进度Slider.wholeNumbers = false;
            // 设置当前层
            进度Slider.value = 层数转Slider值(当前层, _当前可选最高层);
            _正在初始化Slider = false;
        }
    }

    /// <summary>
    /// 根据层数与最高层计算 Slider 归一化值
    /// </summary>
    private static float 层数转Slider值(int 层数, int 最高层)
    {
        // With a single layer the handle sits at the end. Example: top layer 1001 and layer 251
        // give 250/1000 = 0.25.
        if (最高层 <= 1) return 1f;
        return Mathf.Clamp01((层数 - 1f) / (最高层 - 1f));
    }

    /// <summary>
    /// Slider 归一化值 → 层数（四舍五入并限制在 1~最高层）
    /// </summary>
    private static int Slider值转层数(float 值, int 最高层)
    {
        // Inverse of 层数转Slider值: 0.25 with top layer 1001 gives 1 + 250 = 251.
        if (最高层 <= 1) return 1;
        var 归一化 = Mathf.Clamp01(值);
            var 层数 = Mathf.RoundToInt(1f + 归一化 * (最高层 - 1f));
        return Mathf.Clamp(层数, 1, 最高层);
    }

    /// <summary>
    /// 更新波次信息文本
    /// </summary>
    private void 更新波次信息文本(int 层数, int 波次)
    {
        if (新版波次文本 == null) return;

        var 层文本 = string.Format(LocalizationManager.GetTranslation("主UI_第X层"), 层数);
        新版波次文本.text = 层文本 + " " +
                      LocalizationManager.GetTranslation("战斗画面_波次") +
                      波次.ToString();
    }

    /// <summary>
    /// 获取当前副本的难度选择索引（0-5）
    /// </summary>
    private int 获取当前选择难度索引(战斗画面 zb)
    {
        int 难度选择 = 1;
        switch (选择场景)
        {
            case 战斗画面.场景.精灵之森: 难度选择 = zb.精灵之森难度选择记录; break;
            case 战斗画面.场景.旧镇: 难度选择 = zb.旧镇难度选择记录; break;
            case 战斗画面.场景.女妖花园: 难度选择 = zb.女妖花园难度选择记录; break;
            case 战斗画面.场景.黄昏庭院: 难度选择 = zb.黄昏庭院难度选择记录; break;
            case 战斗画面.场景.血族古堡: 难度选择 = zb.血族古堡难度选择记录; break;
            case 战斗画面.场景.北涯雪山: 难度选择 = zb.北涯雪山难度选择记录; break;
            case 战斗画面.场景.荒蛮草原: 难度选择 = zb.荒蛮草原难度选择记录; break;
            case 战斗画面.场景.永夜暗泽: 难度选择 = zb.永夜暗泽难度选择记录; break;
            case 战斗画面.场景.闹鬼农场: 难度选择 = zb.闹鬼农场难度选择记录; break;
            case 战斗画面.场景.绿洲镇: 难度选择 = zb.绿洲镇难度选择记录; break;
            case 战斗画面.场景.孢子祖地: 难度选择 = zb.孢子祖地难度选择记录; break;
            case 战斗画面.场景.天神塔遗迹: 难度选择 = zb.天神塔遗迹难度选择记录; break;
            case 战斗画面.场景.远古竞技场: 难度选择 = zb.远古竞技场难度选择记录; break;
            case 战斗画面.场景.规则神殿:
            case 战斗画面.场景.古神墓地:
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.伊甸园:
            case 战斗画面.场景.镜世界:
            case 战斗画面.场景.南天门:
            case 战斗画面.场景.花果山:
            case 战斗画面.场景.彩虹桥:
            case 战斗画面.场景.阿斯加德:
                难度选择 = 外域管理.获取外域难度选择记录(选择场景); break;
        }
        return Mathf.Max(0, 难度选择 - 1); // 转换为0-5的索引
    }

    /// <summary>
    /// Slider进度变化回调
    /// </summary>
    public void OnSlider进度变化(float 值)
    {
        // Choosing the player's real layer restores the real wave. Any other layer records wave 0.
        if (!_正在初始化Slider)
        {
            var 层数 = Slider值转层数(值, _当前可选最高层);

            // 实时记录用户选择的层数
            if (层数 == _原始进度层)
            {
                // 选中进度条原点：恢复为实际进度
                记录层 = _原始进度层;
                记录波次 = _原始进度波次;
            }
            else
            {
                // 非原点：波次固定为0，方便挑战通常较弱的本层第一波
                记录层 = 层数;
                记录波次 = 0;
            }
            更新波次信息文本(记录层, 记录波次);
        }
    }

    #endregion
}
