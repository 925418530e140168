/*
 * Stores an asset-edited table that maps weapon names to lists of fixed affix prefabs. Both
 * lookups scan the table in order, match names exactly and stop at the first match, and return
 * null or false for an empty name or no match.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 传奇武器词条配置表 — 定义哪些武器属于传奇武器，以及它们的固定词条
/// </summary>
[CreateAssetMenu(fileName = "传奇武器词条配置", menuName = "配置/传奇武器词条配置")]
public class 传奇武器词条配置 : ScriptableObject
{
    [System.Serializable]
    public class 武器词条映射
    {
        public string 武器名称;
        public List<GameObject> 固定词条列表 = new List<GameObject>();
    }

    [Header("传奇武器专属词条配置")]
    public List<武器词条映射> 武器词条映射表 = new List<武器词条映射>();

    /// <summary>
    /// 根据武器名称获取专属固定词条列表
    /// </summary>
    public List<GameObject> 获取固定词条(string 武器名称)
    {
        if (string.IsNullOrEmpty(武器名称)) return null;

        foreach (var 映射 in 武器词条映射表)
        {
            if (映射.武器名称 == 武器名称)
            {
                return 映射.固定词条列表;
            }
        }

        return null;
    }

    /// <summary>
    /// 判断某个武器名是否为传奇武器（且有固定词条）
    /// </summary>
    public bool 是传奇武器(string 武器名称)
    {
        if (string.IsNullOrEmpty(武器名称)) return false;

        foreach (var 映射 in 武器词条映射表)
        {
            if (映射.武器名称 == 武器名称)
            {
                // Only the first entry with this name decides: a null or empty list gives false
                // even when a later duplicate has affixes.
                return 映射.固定词条列表 != null && 映射.固定词条列表.Count > 0;
            }
        }

        return false;
    }
}
