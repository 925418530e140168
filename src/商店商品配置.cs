/*
 * Holds the data for one shop item as an asset that is created from Unity's asset menu. It stores
 * the prefab, icon, localization keys, DLC gating, gold and diamond prices, the daily limit, the
 * unlock level, and flags for resource, diamond-pack, supporter-gear and blessing items. The
 * serializable requirement class names one home fruit or animal product and its amount.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 赐福购买家园物品需求。
/// </summary>
[System.Serializable]
public class 赐福家园物品需求
{
    public enum 物品类型
    {
        果实,
        动物产物
    }

    /// <summary>
    /// 类型 tells whether 果实类型 or 动物产物类型 names the required item.
    /// </summary>
    public 物品类型 类型;
    public 家园系统.果实类型 果实类型;
    public 家园系统.动物产物类型 动物产物类型;
    /// <summary>
    /// The Inspector keeps this at one or more, so a requirement never asks for zero items.
    /// </summary>
    [Min(1)] public int 数量 = 1;
}

[CreateAssetMenu(fileName = "商店商品配置", menuName = "游戏配置/商店商品", order = 1)]
public class 商店商品配置 : ScriptableObject
{
    [Header("物品")]
    public GameObject 物品预制体;
    public Sprite 图标;

    [Header("本地化Key（使用CSV中已有的key）")]
    public string 显示名Key;
    [Tooltip("可选：填写后会直接拼接到商品名称后面")]
    public string 扩展;       // 直接拼接到品名后面
    public string 描述Key;

    [Header("DLC限制（未拥有则不创建商品）")]
    public bool 是否是DLC商品;
    [Tooltip("DLC AppID（文本），例如 YOUR_DLC_APP_ID")]
    public string DLC_ID文本;

    [Header("价格（0=该货币不可购买）")]
    public int 金币价格;
    public int 钻石价格;

    [Header("限购（0=无限）")]
    public int 每日限购次数;

    [Header("解锁条件（0=始终解锁）")]
    public int 解锁冒险等级;

    [Header("资源商品（直接增加资源，无需背包）")]
    public bool 是资源商品;
    public 资源UI.资源类型 对应资源类型;

    [Header("钻石礼包（金币购买获得钻石）")]
    public bool 是钻石礼包;
    public int 获得钻石数;

    [Header("特殊商品")]
    public bool 是支持者包装备商品;

    [Header("赐福商品（直接购买并立即生效）")]
    public bool 是赐福商品;
    public GameObject 赐福预制体;
    /// <summary>
    /// The Inspector limits quality to 0 through 3.
    /// </summary>
    [Range(0, 3)] public int 赐福品质;
    [Header("赐福兑换（仅赐福商品生效）")]
    [Min(0)] public int 赐福家园币价格;

    [Header("数量")]
    public int 购买数量 = 1;
    /// <summary>
    /// The list starts empty, so a newly created asset has a list instead of null.
    /// </summary>
    public List<赐福家园物品需求> 传奇赐福家园物品需求 = new();
}
