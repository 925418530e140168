/*
 * Sorts equipment prefabs into per-category lists. 运行时补全装备表 runs once after a successful load: it
 * reads the prefab list from the 读档资源索引 asset and appends each prefab's EquipBase to the list
 * chosen by 获取目标列表, skipping nulls and entries already present. 获取副手总表 merges the shield and
 * off-hand lists into one list without duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class 装备管理 : MonoBehaviour
{
    public List<EquipBase> 剑;
    public List<EquipBase> 斧;
    public List<EquipBase> 长柄;
    public List<EquipBase> 法杖;
    public List<EquipBase> 弓;
    public List<EquipBase> 盾;
    public List<EquipBase> 副手;
    public List<EquipBase> 头盔;
    public List<EquipBase> 衣服;
    public List<EquipBase> 裤子;
    public List<EquipBase> 靴子;
    public List<EquipBase> 护手;
    public List<EquipBase> 饰品;

    private bool _已运行时补全;

    /// <summary>
    /// The done flag is set only after the index asset loads with a non-empty list. A missing or
    /// empty asset leaves it unset, so a later call tries again.
    /// </summary>
    public void 运行时补全装备表()
    {
        if (_已运行时补全)
        {
            return;
        }
        读档资源索引资产 资产 = Resources.Load<读档资源索引资产>("读档资源索引");
        if (资产 == null || 资产.装备预制体列表 == null || 资产.装备预制体列表.Count == 0)
        {
            return;
        }
        // Any list not assigned in the inspector is created here, before prefabs are added to it.
        确保列表已初始化();
        int 新增数量 = 0;
        for (int i = 0; i < 资产.装备预制体列表.Count; i++)
        {
            GameObject 预制体 = 资产.装备预制体列表[i];
            if (预制体 == null)
            {
                continue;
            }
            EquipBase 装备 = 预制体.GetComponent<EquipBase>();
            if (装备 == null)
            {
                continue;
            }
            List<EquipBase> 目标列表 = 获取目标列表(装备);
            if (目标列表 == null)
            {
                continue;
            }
            // Inspector-assigned entries stay in place, and a prefab already listed is not added
            // again.
            if (目标列表.Contains(装备))
            {
                continue;
            }
            目标列表.Add(装备);
            新增数量++;
        }
        _已运行时补全 = true;
    }

    private void 确保列表已初始化()
    {
        if (剑 == null) { 剑 = new List<EquipBase>(); }
        if (斧 == null) { 斧 = new List<EquipBase>(); }
        if (长柄 == null) { 长柄 = new List<EquipBase>(); }
        if (法杖 == null) { 法杖 = new List<EquipBase>(); }
        if (弓 == null) { 弓 = new List<EquipBase>(); }
        if (盾 == null) { 盾 = new List<EquipBase>(); }
        if (副手 == null) { 副手 = new List<EquipBase>(); }
        if (头盔 == null) { 头盔 = new List<EquipBase>(); }
        if (衣服 == null) { 衣服 = new List<EquipBase>(); }
        if (裤子 == null) { 裤子 = new List<EquipBase>(); }
        if (靴子 == null) { 靴子 = new List<EquipBase>(); }
        if (护手 == null) { 护手 = new List<EquipBase>(); }
        if (饰品 == null) { 饰品 = new List<EquipBase>(); }
    }

    /// <summary>
    /// Returns null for null equipment or an unhandled equipment type, and the caller then skips
    /// that prefab.
    /// </summary>
    private List<EquipBase> 获取目标列表(EquipBase 装备)
    {
        if (装备 == null)
        {
            return null;
        }
        switch (装备.类型)
        {
            case EquipBase.装备类型.武器:
                switch (装备.武器)
                {
                    case EquipBase.武器类型.剑: return 剑;
                    case EquipBase.武器类型.斧: return 斧;
                    case EquipBase.武器类型.长柄: return 长柄;
                    case EquipBase.武器类型.杖: return 法杖;
                    case EquipBase.武器类型.弓: return 弓;
                    // Weapon types without their own list are filed under 剑.
                    default: return 剑;
                }
            case EquipBase.装备类型.副手:
                // Off-hand items are split by their GameObject name: a name containing 盾 goes to
                // the shield list, and all others go to 副手.
                if (装备.gameObject.name.Contains("盾"))
                {
                    return 盾;
                }
                return 副手;
            case EquipBase.装备类型.头盔: return 头盔;
            case EquipBase.装备类型.衣服: return 衣服;
            case EquipBase.装备类型.裤子: return 裤子;
            case EquipBase.装备类型.鞋子: return 靴子;
            case EquipBase.装备类型.手套: return 护手;
            case EquipBase.装备类型.饰品: return 饰品;
            default: return null;
        }
    }

    /// <summary>
    /// Shields come first, then other off-hand items. Null entries are skipped, and an item listed
    /// in both is kept only at its first position.
    /// </summary>
    public List<EquipBase> 获取副手总表()
    {
        List<EquipBase> 结果 = new List<EquipBase>();
        HashSet<EquipBase> 去重 = new HashSet<EquipBase>();

        void 加入列表(List<EquipBase> 来源)
        {
            if (来源 == null)
            {
                return;
            }
            for (int i = 0; i < 来源.Count; i++)
            {
                EquipBase 装备 = 来源[i];
                if (装备 == null)
                {
                    continue;
                }
                if (去重.Add(装备))
                {
                    结果.Add(装备);
                }
            }
        }

        加入列表(盾);
        加入列表(副手);
        return 结果;
    }
}
