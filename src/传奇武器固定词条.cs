/*
 * Holds the prefabs an item must always get and, when called, instantiates each one under the
 * item's container, linking each copy that has a 词条base component to the item. Null prefabs are
 * skipped, and an exception on one prefab is logged without stopping the rest.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 传奇武器固定词条管理器 - 挂载在传奇武器预制体上
/// 用于定义该传奇武器必定拥有的专属词条
/// </summary>
public class 传奇武器固定词条 : MonoBehaviour
{
    [Header("固定词条配置")]
    [Tooltip("此传奇武器的固定专属词条预制体列表")]
    public List<GameObject> 固定词条列表 = new List<GameObject>();
    
    [Header("说明")]
    [TextArea(3, 5)]
    public string 配置说明 = "将此传奇武器的专属词条预制体拖入列表中。\n" +
                            "装备生成时会自动添加这些固定词条。\n" +
                            "例如：永恒之剑 → 神圣裁决词条";

    /// <summary>
    /// 应用固定词条到装备 - 新生成时调用
    /// </summary>
    public void 应用固定词条到装备(EquipBase 装备)
    {
        if (装备 == null || 固定词条列表 == null || 固定词条列表.Count == 0)
            return;

        foreach (var 词条预制体 in 固定词条列表)
        {
            if (词条预制体 == null) continue;
            
            try
            {
                // 生成词条对象
                GameObject 词条对象 = Object.Instantiate(词条预制体);
                词条对象.transform.SetParent(装备.词条容器);
                // Local position and scale are reset after parenting, so each copy sits at the
                // container origin at unit scale.
                词条对象.transform.localPosition = Vector3.zero;
                词条对象.transform.localScale = Vector3.one;

                // A copy without 词条base stays under the container but is never added to 词条列表.
                词条base 词条组件 = 词条对象.GetComponent<词条base>();
                if (词条组件 != null)
                {
                    词条组件.父装备 = 装备;
                    装备.词条列表.Add(词条组件);
                    // 同步词条属性
                    词条组件.初次生产属性();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[传奇武器固定词条] 添加词条失败: {e.Message}");
            }
        }
    }
}
