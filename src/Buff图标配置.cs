/*
 * Supplies buff icons from one ScriptableObject, loaded from Resources on first request and cached
 * in a static field. 查找图标 scans the entries by name first, then by type, and falls back to the
 * buff's own icon.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buff 图标全局配置：按 buff名 或 类型 查找图标。
/// 资产位：Resources/Buff图标配置.asset（菜单 配置/Buff图标配置 可新建）。
/// 未命中配置时回退 Buff.icon。
/// </summary>
[CreateAssetMenu(fileName = "Buff图标配置", menuName = "配置/Buff图标配置")]
public class Buff图标配置 : ScriptableObject
{
    private static Buff图标配置 _实例;

    public static Buff图标配置 获取配置()
    {
        // While the asset is missing, every call retries the load and returns null.
        if (_实例 == null)
        {
            _实例 = Resources.Load<Buff图标配置>("Buff图标配置");
        }
        return _实例;
    }

    /// <summary>
    /// 配置优先：按 buff名 命中 → 按 类型 命中 → 回退buff自带图标
    /// </summary>
    public Sprite 查找图标(Buff buff)
    {
        if (buff == null)
        {
            return null;
        }

        if (!string.IsNullOrEmpty(buff.buff名))
        {
            foreach (var 条目 in 条目表)
            {
                if (条目 != null && 条目.名称键 == buff.buff名 && 条目.图标 != null)
                {
                    return 条目.图标;
                }
            }
        }

        // The first entry in list order whose 类型 matches wins, even one with a 名称键 set; entries
        // without an icon are skipped in both passes.
        foreach (var 条目 in 条目表)
        {
            if (条目 != null && 条目.类型 == buff.类型 && 条目.图标 != null)
            {
                return 条目.图标;
            }
        }

        return buff.icon;
    }

    [Tooltip("全部Buff图标条目，运行时按 名称键→类型 顺序匹配")]
    public List<Buff图标条目> 条目表 = new List<Buff图标条目>();

    [System.Serializable]
    public class Buff图标条目
    {
        [Tooltip("按buff名匹配（优先）。如：猎魂标记、魔法盾；留空则不按名匹配")]
        public string 名称键;

        [Tooltip("按Buff类型匹配（buff名未命中时使用）")]
        public Buff.buff类型 类型;

        [Tooltip("对应的图标素材")]
        public Sprite 图标;
    }
}
