/*
 * ScriptableObject asset with three prefab lists (equipment, items, word entries) that are filled
 * in by hand in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 读档资源索引资产
/// 在编辑器中手动配置装备/物品/词条预制体列表。
/// </summary>
[CreateAssetMenu(fileName = "读档资源索引", menuName = "存档/读档资源索引")]
public class 读档资源索引资产 : ScriptableObject
{
    public List<GameObject> 装备预制体列表 = new List<GameObject>();
    public List<GameObject> 物品预制体列表 = new List<GameObject>();
    public List<GameObject> 词条预制体列表 = new List<GameObject>();
}
