/*
 * Fills the item list 物品表 at runtime. A one-time pass adds the Goodsbase from each prefab in the
 * Resources index asset 读档资源索引. It then adds transmog items from Resources/物品/幻化 when the list
 * holds none.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using I2.Loc;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class 物品管理 : MonoBehaviour
{
    public List<Goodsbase> 物品表;
    /// <summary>
    /// Per instance: once set, later calls return at once, even if the index asset was missing on
    /// the first run.
    /// </summary>
    private bool _已运行时补全 = false;

    public void 运行时补全物品表()
    {
        if (_已运行时补全)
            return;

        读档资源索引资产 索引资产 = Resources.Load<读档资源索引资产>("读档资源索引");

        if (物品表 == null)
        {
            物品表 = new List<Goodsbase>();
        }

        int 新增数量 = 0;
        if (索引资产 != null && 索引资产.物品预制体列表 != null)
        {
            for (int i = 0; i < 索引资产.物品预制体列表.Count; i++)
            {
                var 预制体 = 索引资产.物品预制体列表[i];
                if (预制体 == null)
                    continue;

                var 物品脚本 = 预制体.GetComponent<Goodsbase>();
                if (物品脚本 == null)
                    continue;

                // Components already listed are skipped, so entries assigned in the inspector are
                // not added twice.
                if (!物品表.Contains(物品脚本))
                {
                    物品表.Add(物品脚本);
                    新增数量++;
                }
            }
        }

        _已运行时补全 = true;
        if (新增数量 > 0)
        {
            Debug.Log($"[物品管理] 运行时补全物品表完成，新增 {新增数量} 个物品预制体。");
        }

        补全Resources幻化物品();
    }

    private void 补全Resources幻化物品()
    {
        if (物品表 == null) 物品表 = new List<Goodsbase>();

        // 检查是否已有幻化物品
        for (int i = 0; i < 物品表.Count; i++)
        {
            // A single entry carrying 幻化base is enough to skip the Resources load entirely.
            if (物品表[i] != null && 物品表[i].GetComponent<幻化base>() != null) return;
        }

        // 尝试从Resources加载
        Goodsbase[] 幻化列表 = Resources.LoadAll<Goodsbase>("物品/幻化");
        if (幻化列表 == null || 幻化列表.Length == 0) return;

        int 新增 = 0;
        for (int j = 0; j < 幻化列表.Length; j++)
        {
            Goodsbase 物品 = 幻化列表[j];
            if (物品 == null) continue;
            if (!物品表.Contains(物品))
            {
                物品表.Add(物品);
                新增++;
            }
        }
        if (新增 > 0)
        {
            Debug.Log($"[物品管理] 已从 Resources/物品/幻化 补全 {新增} 个幻化物品。");
        }
    }
}
