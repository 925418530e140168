/*
 * Shows one character's damage summary from a 木桩 object: the portrait, total damage, DPS, elapsed
 * time, and one row per skill slot for the 普攻, 战技 and 终结技 names. 初始化 binds the character, 木桩 and
 * row prefab, rebuilds the slot rows, clones the portrait, and then calls 刷新显示. Each 刷新显示 chooses
 * a total, then 刷新技能列表 merges per-skill damage into slot names. It merges by SkillBase reference
 * first, then fills any shortfall from string-keyed records. The slot order, icon and row caches
 * are built only by 重建技能项; the display damage and hit caches are rebuilt on every refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// 角色伤害统计项 - UI组件，显示单个角色的伤害统计信息
/// </summary>
public class 角色伤害统计项 : MonoBehaviour
{
    [Header("UI引用")]
    public Transform 立绘容器;
    public TextMeshProUGUI 角色名文本;
    public TextMeshProUGUI 伤害文本;
    public TextMeshProUGUI DPS文本;
    public TextMeshProUGUI 时间文本;
    public Transform 技能容器;
    
    [Header("预制体")]
    public GameObject 技能伤害项预制体;
    
    /// <summary>
    /// Set only by 初始化; 刷新显示 does nothing while either of these is null.
    /// </summary>
    private character 绑定角色;
    private 木桩 当前木桩;

    /// <summary>
    /// Adds a non-negative delta and clamps at long.MaxValue; a zero or negative delta is ignored,
    /// so totals never decrease. Example: current = long.MaxValue - 5 and delta = 10 gives
    /// remaining 5, so the result is long.MaxValue.
    /// </summary>
    private static long 饱和相加(long current, long delta)
    {
        if (delta <= 0) return current;
        long remaining = long.MaxValue - current;
        return delta >= remaining ? long.MaxValue : current + delta;
    }

    /// <summary>
    /// Same clamping for int, used for hit counts.
    /// </summary>
    private static int 饱和相加(int current, int delta)
    {
        if (delta <= 0) return current;
        int remaining = int.MaxValue - current;
        return delta >= remaining ? int.MaxValue : current + delta;
    }
    
    public character 获取绑定角色()
    {
        return 绑定角色;
    }

    public void 初始化(character 角色, 木桩 木桩引用, GameObject 技能项预制体)
    {
        绑定角色 = 角色;
        当前木桩 = 木桩引用;
        // All three fields are assigned before 重建技能项, because that method reads them.
        技能伤害项预制体 = 技能项预制体;

        // Runs before the null check, so binding a null character still clears the previous rows
        // and slot caches.
        重建技能项();

        if (角色 == null)
        {
            return;
        }

        // 显示角色名
        if (角色名文本 != null)
        {
            角色名文本.text = 角色.Cname;
        }
        
        // 创建角色立绘
        if (立绘容器 != null && 角色.transform.childCount > 0)
        {
            // Removes earlier clones before a new one is added under the same container.
            foreach (Transform child in 立绘容器)
            {
                Destroy(child.gameObject);
            }

            // Resets the character to the 普通 colour before cloning, so the clone is taken from
            // that state.
            角色.改变颜色(character.角色颜色.普通);

            Transform 原始立绘Transform;
            if (角色.使用幻化)
            {
                // With 使用幻化, a child named "__幻化外观层" is preferred, and child 0 is the fallback.
                原始立绘Transform = 角色.transform.Find("__幻化外观层");
                if (原始立绘Transform == null)
                {
                    原始立绘Transform = 角色.transform.GetChild(0);
                }
            }
            else
            {
                原始立绘Transform = 角色.transform.GetChild(0);
            }

            // 克隆角色立绘
            GameObject 立绘实例;
            GameObject 幻化缩放容器 = null;
            Transform 克隆父级 = 立绘容器;
            if (角色.使用幻化)
            {
                幻化缩放容器 = 幻化UI立绘工具.创建立绘容器(立绘容器, "");
                克隆父级 = 幻化缩放容器.transform;
            }
            立绘实例 = Instantiate(原始立绘Transform.gameObject, 克隆父级);
            
            UI立绘特效清理工具.处理为UI立绘(立绘实例, false);

            if (角色.使用幻化)
            {
                float 缩放倍率 = 1f;
                Vector3 偏移 = Vector3.zero;
                Vector3 伤害项偏移 = Vector3.zero;
                // The offset component is looked up on the source first, then on the clone, and
                // last in 幻化UI立绘工具 config; the scale factor is floored at 0.01.
                幻化皮肤偏移 偏移脚本 = 原始立绘Transform.GetComponent<幻化皮肤偏移>();
                if (偏移脚本 == null)
                {
                    偏移脚本 = 立绘实例.GetComponent<幻化皮肤偏移>();
                }

                if (偏移脚本 != null)
                {
                    缩放倍率 = Mathf.Max(0.01f, 偏移脚本.UI立绘缩放);
                    偏移 = 偏移脚本.UI立绘偏移;
                    伤害项偏移 = 偏移脚本.伤害项偏移;
                }
                else
                {
                    幻化UI立绘工具.尝试获取配置(角色, out 缩放倍率, out 偏移);
                }
                // Example: source scale (1,1,1) with factor 1 gives 30 per axis from 计算UI立绘缩放, ×2
                // = 60. An offset of (0.5,0,0) with zero 伤害项偏移 puts the container at
                // (15,-14,-100), because x and y are ×30 and z is added as is.
                幻化缩放容器.transform.localScale = 计算UI立绘缩放(原始立绘Transform.localScale, 30f) * 2f * 缩放倍率;
                幻化缩放容器.transform.localPosition = new Vector3(0f, -14f, -100f) + new Vector3(偏移.x * 30f, 偏移.y * 30f, 偏移.z) + 伤害项偏移;
                立绘实例.transform.localScale = Vector3.one;
                立绘实例.transform.localPosition = Vector3.zero;
            }
            else
            {
                // Without 幻化 the source scale is ×100 at a fixed position; e.g. (0.5,0.5,1)
                // becomes (50,50,100).
                立绘实例.transform.localScale = 计算UI立绘缩放(原始立绘Transform.localScale, 100f);
                立绘实例.transform.localPosition = new Vector3(0, -50, -100);
            }
            
            // 设置立绘的排序组件，确保在最前面显示
            var sortingGroup =
                立绘实例.GetComponent<UnityEngine.Rendering.SortingGroup>();
            // An existing SortingGroup on the clone is reused, not duplicated.
            if (sortingGroup == null)
            {
                sortingGroup =
                    立绘实例.AddComponent<UnityEngine.Rendering.SortingGroup>();
            }
            sortingGroup.sortingOrder = 2000; // 设置为更高的值确保在最前面
        }
        else
        {
            Debug.LogWarning($"[角色统计项] 无法创建立绘: 容器={立绘容器 != null} 角色={角色 != null} 子物体数={(角色 != null ? 角色.transform.childCount : 0)}");
        }
        
        刷新显示();
    }
    
    public void 刷新显示()
    {
        if (绑定角色 == null || 当前木桩 == null) return;
        
        // 获取角色数据
        long 伤害 = 当前木桩.获取角色伤害(绑定角色);
        long 战斗伤害 = 伤害统计工具.获取运行时角色总伤害(绑定角色);
        long 显示总伤 = (伤害 > 0) ? 伤害 : 战斗伤害;
        if (显示总伤 <= 0)
        {
            显示总伤 = 绑定角色.伤害统计;
        }
        // Truncates toward zero; 1000 damage over 3.0 s gives 333. A non-positive 战斗时间 gives 0.
        long DPS = 当前木桩.战斗时间 > 0 ? (long)(显示总伤 / 当前木桩.战斗时间) : 0L;
        
        // 更新伤害显示
        if (伤害文本 != null)
        {
            伤害文本.text = 格式化数字(显示总伤);
        }
        
        // 更新DPS显示
        if (DPS文本 != null)
        {
            DPS文本.text = 格式化数字(DPS) + "/s";
        }
        
        // 更新时间显示
        if (时间文本 != null)
        {
            // Both parts are truncated; 125.7 s shows 02:05.
            int minutes = (int)(当前木桩.战斗时间 / 60f);
            int seconds = (int)(当前木桩.战斗时间 % 60f);
            时间文本.text = $"{minutes:00}:{seconds:00}";
        }
        
        // 确保技能项已创建
        if (技能项缓存.Count == 0)
        {
            重建技能项();
        }
        
        // 正常刷新技能列表
        刷新技能列表(显示总伤);
    }
    
    
    // 刷新技能列表
    private void 刷新技能列表(long 角色总伤害)
    {
        if (当前木桩 == null || 技能容器 == null) return;
        
        Dictionary<SkillBase, long> 技能引用伤害 = 当前木桩.获取角色技能引用伤害(绑定角色);
        
        // 用于汇总显示的临时字典
        显示伤害缓存.Clear();
        显示命中缓存.Clear();
        
        // 缓存主技能名（避免多次访问）
        SkillBase 当前普攻 = 绑定角色.普攻;
        SkillBase 当前战技 = 绑定角色.战技;
        SkillBase 当前终结技 = 绑定角色.终结技;
        
        // Without a 普攻, the slot name inferred by 重建技能项 is used instead.
        string 普攻名 = 当前普攻 != null ? 当前普攻.技能名 : 推断普攻名;
        string 战技名 = 当前战技 != null ? 当前战技.技能名 : null;
        string 终结技名 = 当前终结技 != null ? 当前终结技.技能名 : null;
        
        if (技能引用伤害 != null)
        {
            // 优先按技能引用直接归并，已加载角色会优先落到三槽。
            foreach (KeyValuePair<SkillBase, long> kvp in 技能引用伤害)
            {
                SkillBase skill = kvp.Key;
                long damage = kvp.Value;

                if (skill == null || damage <= 0) continue;

                int hits = 当前木桩.获取角色技能引用命中(绑定角色, skill);
                string finalName;

                // Reference identity is checked before names, so a slot skill counts under its own
                // slot even when several skills share a name.
                if (skill == 当前普攻)
                {
                    finalName = 普攻名;
                }
                else if (skill == 当前战技)
                {
                    finalName = 战技名;
                }
                else if (skill == 当前终结技)
                {
                    finalName = 终结技名;
                }
                else
                {
                    string 原始技能名 = skill != null ? skill.技能名 : null;
                    if (原始技能名 == 普攻名)
                    {
                        finalName = 普攻名;
                    }
                    else if (原始技能名 == 战技名)
                    {
                        finalName = 战技名;
                    }
                    else if (原始技能名 == 终结技名)
                    {
                        finalName = 终结技名;
                    }
                    else
                    {
                        // A skill that matches no slot by reference or name is counted under the
                        // first non-empty slot name, in the order 普攻, 战技, 终结技. Example: a skill
                        // "X" on a character whose 普攻 is "A" counts under "A".
                        finalName = !string.IsNullOrEmpty(普攻名)
                            ? 普攻名
                            : (!string.IsNullOrEmpty(战技名) ? 战技名 : 终结技名);
                    }
                }

                // When all three slot names are empty there is nowhere to put the damage, so it is
                // dropped.
                if (string.IsNullOrEmpty(finalName))
                {
                    continue;
                }

                AddStat(显示伤害缓存, finalName, damage);
                AddStat(显示命中缓存, finalName, hits);
            }
        }

        // 兼容其他模块仍使用纯字符串技能名写入缓存的情况（例如剑宗子技能）。
        if (角色总伤害 > 0)
        {
            long 已匹配伤害 = 0;
            foreach (KeyValuePair<string, long> 技能伤害 in 显示伤害缓存)
            {
                已匹配伤害 += 技能伤害.Value;
            }

            // The shortfall is topped up first from the 木桩 string records without a runtime hit
            // fallback, then from the 伤害统计工具 records with one. Example: total 1000 with 700
            // already matched leaves 300 to fill.
            long 剩余差额 = 角色总伤害 - 已匹配伤害;
            if (剩余差额 > 0)
            {
                剩余差额 = 补录字符串技能记录(当前木桩.获取角色技能伤害(绑定角色), 剩余差额, 普攻名, 战技名, 终结技名, false);
                if (剩余差额 > 0)
                {
                    剩余差额 = 补录字符串技能记录(伤害统计工具.获取运行时角色技能伤害(绑定角色), 剩余差额, 普攻名, 战技名, 终结技名, true);
                }
            }
        }
        
        // 更新UI（按固定顺序：普攻、战技、终结技）
        for (int i = 0; i < 预设技能顺序.Count; i++)
        {
            string 技能名 = 预设技能顺序[i];
            if (技能项缓存.TryGetValue(技能名, out 技能伤害项 技能项) && 技能项 != null)
            {
                long damage = 显示伤害缓存.ContainsKey(技能名) ? 显示伤害缓存[技能名] : 0L;
                int hits = 显示命中缓存.ContainsKey(技能名) ? 显示命中缓存[技能名] : 0;
                float percent = 角色总伤害 > 0 ? (float)damage / 角色总伤害 * 100f : 0f;

                Sprite icon = 预设技能图标缓存.ContainsKey(技能名) ? 预设技能图标缓存[技能名] : 获取默认图标();

                if (icon != null)
                {
                    技能项.gameObject.SetActive(true);
                    // 确保按普攻->战技->终结技的顺序显示
                    技能项.transform.SetSiblingIndex(i);
                    技能项.刷新显示(icon, damage, percent, hits, 技能名);
                }
            }
        }
    }

    /// <summary>
    /// Missing keys start at 0, and the add saturates, so negative values leave the entry
    /// unchanged.
    /// </summary>
    private void AddStat(Dictionary<string, long> dict, string key, long val)
    {
        if (!dict.ContainsKey(key)) dict[key] = 0L;
        dict[key] = 饱和相加(dict[key], val);
    }

    private void AddStat(Dictionary<string, int> dict, string key, int val)
    {
        if (!dict.ContainsKey(key)) dict[key] = 0;
        dict[key] = 饱和相加(dict[key], val);
    }

    /// <summary>
    /// Maps each string record to a slot. The amount already shown for that slot is subtracted
    /// first, and then at most the remaining shortfall is added. Returns the shortfall still left.
    /// Example: the slot shows 400 and the record is 600, leaving 200 to add; with a shortfall of
    /// 150 it adds 150, returns 0 and stops.
    /// </summary>
    private long 补录字符串技能记录(Dictionary<string, long> 来源记录, long 剩余差额, string 普攻名, string 战技名, string 终结技名, bool 使用运行时命中兜底)
    {
        if (来源记录 == null || 剩余差额 <= 0)
        {
            return 剩余差额;
        }

        // A snapshot taken before this call adds anything. Each shown amount is deducted only once
        // across records for the same slot, and amounts added in this call are never deducted
        // again.
        Dictionary<string, long> 来源余量 = new Dictionary<string, long>(显示伤害缓存);
        foreach (KeyValuePair<string, long> kvp in 来源记录)
        {
            string 原始技能名 = kvp.Key;
            long 总伤害 = kvp.Value;
            if (string.IsNullOrEmpty(原始技能名) || 总伤害 <= 0)
            {
                continue;
            }

            string 归并技能名 = 获取归并后的技能槽名(原始技能名, 普攻名, 战技名, 终结技名);
            if (string.IsNullOrEmpty(归并技能名))
            {
                continue;
            }

            long 可补录伤害 = 总伤害;
            if (来源余量.TryGetValue(归并技能名, out long 已显示伤害) && 已显示伤害 > 0)
            {
                long 可扣除伤害 = Math.Min(可补录伤害, 已显示伤害);
                可补录伤害 -= 可扣除伤害;
                来源余量[归并技能名] = 已显示伤害 - 可扣除伤害;
            }

            long 实际补录伤害 = Math.Min(可补录伤害, 剩余差额);
            if (实际补录伤害 <= 0)
            {
                continue;
            }

            AddStat(显示伤害缓存, 归并技能名, 实际补录伤害);

            // Hits are added only when positive. They are added in full even when only part of the
            // record's damage was added.
            int 命中次数 = 当前木桩.获取角色技能命中(绑定角色, 原始技能名);
            if (命中次数 <= 0 && 使用运行时命中兜底)
            {
                命中次数 = 伤害统计工具.获取运行时角色技能命中(绑定角色, 原始技能名);
            }
            if (命中次数 > 0)
            {
                AddStat(显示命中缓存, 归并技能名, 命中次数);
            }

            剩余差额 -= 实际补录伤害;
            if (剩余差额 <= 0)
            {
                break;
            }
        }

        return 剩余差额;
    }
    
    // 获取归并后的技能名（同类技能归并到主技能名下）
    private string 获取归并后的技能槽名(string 原始技能名, string 普攻名, string 战技名, string 终结技名)
    {
        if (原始技能名 == 普攻名)
        {
            return 普攻名;
        }
        if (原始技能名 == 战技名)
        {
            return 战技名;
        }
        if (原始技能名 == 终结技名)
        {
            return 终结技名;
        }

        // 进一步尝试通过变体字符串前缀进行归并，作为兜底
        string 尝试归并 = 尝试归并技能变体(原始技能名);
        if (尝试归并 != 原始技能名)
        {
            return 尝试归并;
        }

        return null;
    }

    /// <summary>
    /// NaN, infinite, or all-near-zero scales become a uniform base factor. Otherwise each axis
    /// keeps its sign, and its magnitude is floored at 0.0001. Mathf.Sign(0) is 1, so (0,2,1) with
    /// base 100 gives (0.01,200,100).
    /// </summary>
    private static Vector3 计算UI立绘缩放(Vector3 源缩放, float 基准倍率)
    {
        if (
            float.IsNaN(源缩放.x) ||
            float.IsNaN(源缩放.y) ||
            float.IsNaN(源缩放.z) ||
            float.IsInfinity(源缩放.x) ||
            float.IsInfinity(源缩放.y) ||
            float.IsInfinity(源缩放.z) ||
            (
                Mathf.Abs(源缩放.x) < 0.0001f &&
                Mathf.Abs(源缩放.y) < 0.0001f &&
                Mathf.Abs(源缩放.z) < 0.0001f
            )
        )
        {
            return Vector3.one * 基准倍率;
        }

        return new Vector3(
            Mathf.Sign(源缩放.x) * Mathf.Max(0.0001f, Mathf.Abs(源缩放.x)) * 基准倍率,
            Mathf.Sign(源缩放.y) * Mathf.Max(0.0001f, Mathf.Abs(源缩放.y)) * 基准倍率,
            Mathf.Sign(源缩放.z) * Mathf.Max(0.0001f, Mathf.Abs(源缩放.z)) * 基准倍率
        );
    }
    
    // 尝试将技能变体名归并到主技能名
    private string 尝试归并技能变体(string 原始技能名)
    {
        if (string.IsNullOrEmpty(原始技能名) || 绑定角色 == null)
        {
            return 原始技能名;
        }

        string 归并基名 = 规范化技能名用于归并(原始技能名);
        
        // 收集当前角色的所有主技能名
        List<string> 主技能名列表 = new List<string>();
        if (绑定角色.普攻 != null && !string.IsNullOrEmpty(绑定角色.普攻.技能名))
        {
            主技能名列表.Add(绑定角色.普攻.技能名);
        }
        if (绑定角色.战技 != null && !string.IsNullOrEmpty(绑定角色.战技.技能名))
        {
            主技能名列表.Add(绑定角色.战技.技能名);
        }
        if (绑定角色.终结技 != null && !string.IsNullOrEmpty(绑定角色.终结技.技能名))
        {
            主技能名列表.Add(绑定角色.终结技.技能名);
        }
        
        // 检查原始技能名是否是某个主技能名的变体
        foreach (string 主技能名 in 主技能名列表)
        {
            string 主技能归并基名 = 规范化技能名用于归并(主技能名);
            if (归并基名 == 主技能归并基名)
            {
                return 主技能名;
            }

            // 如果原始技能名以主技能名开头，也认为是变体
            if (归并基名.StartsWith(主技能归并基名) && 归并基名 != 主技能归并基名)
            {
                return 主技能名;
            }

            // 别名兼容：例如“青莲剑歌”和“青莲剑步(首击)”都归并到同一槽位
            if (是剑宗技能别名(归并基名, 主技能归并基名))
            {
                return 主技能名;
            }

            // 逻辑兼容：例如 "普攻_分身_炸裂" 也是普攻的变体
            // 通常系统名会有格式： 主名_变体_行为
            if (归并基名.Contains("_"))
            {
                string[] 部分 = 归并基名.Split('_');
                if (部分[0] == 主技能归并基名)
                {
                    return 主技能名;
                }
            }
        }

        return 原始技能名;
    }

    // 规范化技能名，用于归并
    private string 规范化技能名用于归并(string 技能名)
    {
        if (string.IsNullOrEmpty(技能名))
        {
            return 技能名;
        }

        // Trims, unifies the 手里剑 variants, removes "(弹射)" and "(分裂)" with ASCII parentheses, and
        // strips a trailing three-character "_子弹"; e.g. "飞刀_子弹" becomes "飞刀".
        string 规范化 = 技能名.Trim();
        // 兼容繁简体 / 异体字（手里剑 vs 手裏劍 vs 手裏剑）
        规范化 = 规范化.Replace("手裏剑", "手里剑").Replace("手裏劍", "手里剑");
        规范化 = 规范化.Replace("(弹射)", "").Replace("(分裂)", "");

        // 如果是以“_子弹”结尾，也考虑归并
        if (规范化.EndsWith("_子弹")) 规范化 = 规范化.Substring(0, 规范化.Length - 3);

        return 规范化;
    }

    // 判断是否剑宗技能别名
    private bool 是剑宗技能别名(string 原始名, string 主技能名)
    {
        if (string.IsNullOrEmpty(原始名) || string.IsNullOrEmpty(主技能名))
        {
            return false;
        }

        if (主技能名.Contains("青莲剑步"))
        {
            if (原始名.Contains("剑步") || 原始名.Contains("青莲"))
            {
                return true;
            }
        }

                if (主技能名.Contains("剑圣十四斩"))
        {
            if (原始名.Contains("剑圣飞剑") || 原始名.Contains("十四斩"))
            {
                return true;
            }
        }

        if (主技能名.Contains("巨剑术"))
        {
            if (原始名.Contains("巨剑") ||
                原始名.Contains("斩击波") ||
                原始名.Contains("冲击波") ||
                原始名.Contains("fj_031"))
            {
                return true;
            }
        }

return false;
    }
    
    // 获取技能图标（从技能对象中查找）
    private Sprite 获取技能图标(string 技能名)
    {
        if (绑定角色 == null || string.IsNullOrEmpty(技能名))
        {
            return null;
        }
        
        // 优先检查绑定技能（普攻、战技、终结技）
        if (绑定角色.普攻 != null && 绑定角色.普攻.技能名 == 技能名)
        {
            if (绑定角色.普攻.icon != null)
            {
                return 绑定角色.普攻.icon;
            }
        }
        
        if (绑定角色.战技 != null && 绑定角色.战技.技能名 == 技能名)
        {
            if (绑定角色.战技.icon != null)
            {
                return 绑定角色.战技.icon;
            }
        }
        
        if (绑定角色.终结技 != null && 绑定角色.终结技.技能名 == 技能名)
        {
            if (绑定角色.终结技.icon != null)
            {
                return 绑定角色.终结技.icon;
            }
        }
        
        // 查找角色上的所有技能组件
        SkillBase[] 所有技能 = 绑定角色.GetComponentsInChildren<SkillBase>(true);
        foreach (var skill in 所有技能)
        {
            if (skill != null && skill.技能名 == 技能名)
            {
                if (skill.icon != null)
                {
                    return skill.icon;
                }
            }
        }
        
        // 特殊处理召唤物伤害
        if (技能名 == "额外伤害")
        {
            if (绑定角色.普攻 != null && 绑定角色.普攻.icon != null)
            {
                return 绑定角色.普攻.icon;
            }
            if (绑定角色.战技 != null && 绑定角色.战技.icon != null)
            {
                return 绑定角色.战技.icon;
            }
            if (绑定角色.终结技 != null && 绑定角色.终结技.icon != null)
            {
                return 绑定角色.终结技.icon;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Registration is de-duplicated by name, so slots sharing a name produce one row. A null icon
    /// falls back to the default icon, which may itself be null.
    /// </summary>
    private void 注册技能槽(string 技能名, Sprite 图标)
    {
        if (string.IsNullOrEmpty(技能名))
        {
            return;
        }

        if (预设技能图标缓存.ContainsKey(技能名))
        {
            return;
        }

        Sprite 使用图标 = 图标 != null ? 图标 : 获取默认图标();
        预设技能图标缓存[技能名] = 使用图标;
        预设技能顺序.Add(技能名);
    }

    private void 重建技能项()
    {
        // Everything is cleared before the reference checks, so missing references leave an empty,
        // consistent state.
        强制销毁技能项();
        预设技能图标缓存.Clear();
        预设技能顺序.Clear();
        推断普攻名 = null;

        if (绑定角色 == null || 技能容器 == null || 技能伤害项预制体 == null)
        {
            return;
        }

        string 普攻名 = 绑定角色.普攻 != null ? 绑定角色.普攻.技能名 : null;
        string 战技名 = 绑定角色.战技 != null ? 绑定角色.战技.技能名 : null;
        string 终结技名 = 绑定角色.终结技 != null ? 绑定角色.终结技.技能名 : null;

        if (当前木桩 != null)
        {
            Dictionary<string, long> 已记录技能伤害 = 当前木桩.获取角色技能伤害(绑定角色);
            if (已记录技能伤害 != null && 已记录技能伤害.Count > 0)
            {
                List<string> 已记录技能名列表 = new List<string>(已记录技能伤害.Keys);
                // Without a 普攻, the first recorded name in dictionary enumeration order becomes
                // the inferred slot, unless it equals the 战技 or 终结技 name or contains 分身, 狼, 蛇 or
                // 中毒.
                if (string.IsNullOrEmpty(普攻名))
                {
                    foreach (string 技能名 in 已记录技能名列表)
                    {
                        if (
                            !string.IsNullOrEmpty(技能名) &&
                            技能名 != 战技名 &&
                            技能名 != 终结技名 &&
                            !技能名.Contains("分身") &&
                            !技能名.Contains("狼") &&
                            !技能名.Contains("蛇") &&
                            !技能名.Contains("中毒")
                        )
                        {
                            普攻名 = 技能名;
                            推断普攻名 = 技能名;
                            break;
                        }
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(普攻名))
        {
            注册技能槽(
                普攻名,
                绑定角色.普攻 != null ? 绑定角色.普攻.icon : null
            );
        }
        if (!string.IsNullOrEmpty(战技名))
        {
            注册技能槽(
                战技名,
                绑定角色.战技 != null ? 绑定角色.战技.icon : null
            );
        }
        if (!string.IsNullOrEmpty(终结技名))
        {
            注册技能槽(
                终结技名,
                绑定角色.终结技 != null ? 绑定角色.终结技.icon : null
            );
        }

        // Instances without a 技能伤害项 are not cached, but as children of 技能容器 they are still removed
        // by 强制销毁技能项.
        foreach (string 技能名 in 预设技能顺序)
        {
            GameObject 技能项 = Instantiate(技能伤害项预制体, 技能容器);
            技能伤害项 统计项 = 技能项.GetComponent<技能伤害项>();
            if (统计项 == null)
            {
                continue;
            }

            技能项缓存[技能名] = 统计项;
            技能项.SetActive(true);
            统计项.刷新显示(预设技能图标缓存[技能名], 0, 0f, 0, 技能名);
        }
    }

    /// <summary>
    /// Returns the first non-null slot icon in the order 普攻, 战技, 终结技, or null.
    /// </summary>
    private Sprite 获取默认图标()
    {
        if (绑定角色 != null)
        {
            if (绑定角色.普攻 != null && 绑定角色.普攻.icon != null)
            {
                return 绑定角色.普攻.icon;
            }
            if (绑定角色.战技 != null && 绑定角色.战技.icon != null)
            {
                return 绑定角色.战技.icon;
            }
            if (绑定角色.终结技 != null && 绑定角色.终结技.icon != null)
            {
                return 绑定角色.终结技.icon;
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys cached rows, then every remaining child of the container, which also covers
    /// uncached instances.
    /// </summary>
    private void 强制销毁技能项()
    {
        foreach (技能伤害项 统计项 in 技能项缓存.Values)
        {
            if (统计项 != null)
            {
                Destroy(统计项.gameObject);
            }
        }
        技能项缓存.Clear();

        if (技能容器 != null)
        {
            for (int i = 技能容器.childCount - 1; i >= 0; i--)
            {
                Destroy(技能容器.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Resets the registered rows to zero without destroying them or touching the caches.
    /// </summary>
    public void 清空技能项()
    {
        foreach (string 技能名 in 预设技能顺序)
        {
            if (技能项缓存.TryGetValue(技能名, out 技能伤害项 技能项) && 技能项 != null)
            {
                Sprite 图标 = 预设技能图标缓存.ContainsKey(技能名) ? 预设技能图标缓存[技能名] : 获取默认图标();
                if (图标 != null)
                {
                    技能项.gameObject.SetActive(true);
                    技能项.刷新显示(图标, 0, 0f, 0, 技能名);
                }
            }
        }
    }
    
    // 格式化数字显示（使用符号法计数格式）
    public static string 格式化数字(long 数值)
    {
        if (GamePlay.Instance != null)
        {
            return GamePlay.Instance.获取符号法显示文本(数值);
        }

        // 回退逻辑
        if (数值 < 1000)
        {
            return 数值.ToString();
        }
        else if (数值 < 1000000)
        {
            return $"{数值 / 1000f:F1}K";
        }
        else if (数值 < 1000000000)
        {
            return $"{数值 / 1000000f:F2}M";
        }
        else
        {
            return $"{数值 / 1000000000f:F2}B";
        }
    }
    
    private void OnDestroy()
    {
        强制销毁技能项();
    }
    
    // 保存缓存字段
    private Dictionary<string, 技能伤害项> 技能项缓存 = new Dictionary<string, 技能伤害项>();
    private Dictionary<string, long> 显示伤害缓存 = new Dictionary<string, long>();
    private Dictionary<string, int> 显示命中缓存 = new Dictionary<string, int>();
    /// <summary>
    /// Together with 预设技能顺序, this defines the slots. The list order is the display order, and each
    /// name in the list has an icon entry.
    /// </summary>
    private Dictionary<string, Sprite> 预设技能图标缓存 = new Dictionary<string, Sprite>();
    private List<string> 预设技能顺序 = new List<string>();
    // 没有普攻时，重建从已记录伤害推断出的普攻槽名
    private string 推断普攻名;
}
