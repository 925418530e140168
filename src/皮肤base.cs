/*
 * Skin item that either points at an index in the shared portrait list or carries its own prefab,
 * held directly or loaded by a Resources path. Per-class overrides and an allowed-class list
 * decide which portrait applies to which character. 使用物品 only opens the confirm dialog and records
 * this skin as the pending choice.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// 皮肤物品 - 支持传统立绘皮肤和独立预制体皮肤
/// </summary>
public class 皮肤base : Goodsbase
{
    public int 立绘序号;
    public string 皮肤ID;
    public 皮肤base.皮肤来源类型 来源类型 = 皮肤base.皮肤来源类型.传统立绘;
    public GameObject 独立皮肤预制体;
    public string 独立皮肤资源路径;

    public List<character.职业> 适配职业 = new List<character.职业>();
    public List<职业立绘映射> 职业特定立绘序号 = new List<职业立绘映射>();

    [System.Serializable]
    public class 职业立绘映射
    {
        public character.职业 职业;
        public int 立绘序号;
    }

    /// <summary>
    /// 判断是否使用独立预制体皮肤
    /// </summary>
    public bool 使用独立皮肤预制体()
    {
        // Counts as a prefab skin only when the type says so and a prefab or a path is actually
        // set.
        return 来源类型 == 皮肤来源类型.独立预制体 && (独立皮肤预制体 != null || !string.IsNullOrEmpty(独立皮肤资源路径));
    }

    /// <summary>
    /// 获取立绘序号，支持职业特定覆盖
    /// </summary>
    /// <param name="职业">角色职业</param>
    /// <returns>立绘序号，如果没有找到职业特定配置则返回默认立绘序号</returns>
    public int 获取立绘序号(character.职业 职业)
    {
        // The first mapping for the class wins; with no match or a null list, the default 立绘序号 is
        // returned.
        if (职业特定立绘序号 != null)
        {
            foreach (var 映射 in 职业特定立绘序号)
            {
                if (映射.职业 == 职业)
                {
                    return 映射.立绘序号;
                }
            }
        }
        return 立绘序号;
    }

    /// <summary>
    /// 判断皮肤是否适配指定职业
    /// </summary>
    /// <param name="职业">角色职业</param>
    /// <returns>是否适配该职业</returns>
    public bool 适配指定职业(character.职业 职业)
    {
        // 如果没有设置适配职业列表，默认适配所有职业
        if (适配职业 == null || 适配职业.Count == 0)
        {
            return true;
        }

        return 适配职业.Contains(职业);
    }

    /// <summary>
    /// 获取角色预制体（仅独立预制体类型有效）
    /// </summary>
    /// <returns>角色预制体，如果不是独立预制体类型或资源不存在则返回null</returns>
    public GameObject 获取角色预制体()
    {
        // Traditional skins always return null. A set prefab reference takes precedence over the
        // path, and a path that Resources cannot find also yields null.
        if (来源类型 != 皮肤来源类型.独立预制体)
        {
            return null;
        }

        // 优先使用直接引用的预制体
        if (独立皮肤预制体 != null)
        {
            return 独立皮肤预制体;
        }

        // 从Resources加载
        if (!string.IsNullOrEmpty(独立皮肤资源路径))
        {
            return Resources.Load<GameObject>(独立皮肤资源路径);
        }

        return null;
    }

    public override void 使用物品()
    {
        GamePlay.Instance.确认使用物品.SetActive(true);
        // Clearing 当前选择的幻化 leaves this skin as the only pending selection when the player
        // confirms.
        GamePlay.Instance.当前选择的幻化 = null;
        GamePlay.Instance.当前选择的皮肤 = this;
        (GamePlay.Instance.确认使用物品.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>()).text = LocalizationManager.GetTranslation("皮肤_使用皮肤");
    }


    /// <summary>
    /// 皮肤来源类型枚举
    /// </summary>
    public enum 皮肤来源类型
    {
        传统立绘,    // 使用GamePlay.角色立绘列表中的预制体
        独立预制体   // 使用自己的预制体（如光灵法师等功能性角色）
    }
}
