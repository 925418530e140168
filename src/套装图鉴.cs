using System;
using System.Collections.Generic;
using static 战斗画面;
using UnityEngine;

/// <summary>
/// 套装图鉴数据组件
/// 挂载在每个套装图鉴对象上，用于存储和显示该套装的属性信息
/// </summary>
public class 套装图鉴 : MonoBehaviour
{
    /// <summary>
    /// 套装出产地 - 战斗画面场景枚举
    /// </summary>
    public 场景 出产地;

    /// <summary>
    /// 套装脚本引用 - 用于显示动态属性
    /// </summary>
    public 套装效果 对应套装;

    /// <summary>
    /// 套装名称 - 对应图鉴项的名称
    /// </summary>
    public string 套装名;

    /// <summary>
    /// 多来源时用于图鉴展示的自定义出产地文本。
    /// 非空时优先于 <see cref="出产地列表"/> 与 <see cref="出产地"/>。
    /// </summary>
    public string 自定义出产地key;

    /// <summary>
    /// 多来源出产地列表。
    /// </summary>
    public List<场景> 出产地列表 = new List<场景>();

    /// <summary>
    /// 图鉴提示用的完整产地文本。
    /// </summary>
    public string 获取产地显示文本()
    {
        // A custom key wins over both enum sources. When the lookup is empty or returns the key
        // itself (no translation), the raw key is shown so the tooltip still has text.
        if (!string.IsNullOrEmpty(自定义出产地key))
        {
            string custom = I2.Loc.LocalizationManager.GetTranslation(
                自定义出产地key, true, 0, true, false, null, null, true);
            if (!string.IsNullOrEmpty(custom) && custom != 自定义出产地key)
                return custom;
            return 自定义出产地key;
        }
        if (出产地列表 != null && 出产地列表.Count > 0)
            return 掉落信息服务.生成场景列表文本(出产地列表);
        // A value outside the defined 场景 members yields an empty string, which callers treat as
        // having no origin.
        if (!Enum.IsDefined(typeof(场景), 出产地))
            return string.Empty;
        return 掉落信息服务.获取场景显示名(出产地);
    }
}
