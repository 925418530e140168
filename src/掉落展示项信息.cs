/*
 * Turns a drop reference (a resource material, a piece of equipment or a goods item) into tooltip
 * text and shows it in the shared tooltip panels owned by 层级.Instance. One of the 初始化 methods must
 * be called before hovering: each one sets 当前类型, stores the icon, and fills or clears the title
 * and description fields for each kind. On hover, OnPointerEnter copies the cached text into the
 * panel chosen by 当前类型; resource text is the exception and is built at hover time. OnPointerExit
 * hides all three panels. The public static builders assemble equipment text from core attributes,
 * default affixes, set effects and drop sources, looking keys up through I2 LocalizationManager.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

/// <summary>
/// 资源/装备/物品掉落展示项的悬浮提示控制器。
/// 这里不负责“真正掉什么”，只负责把传入的掉落参考转换为复用提示框的文案。
/// </summary>
public class 掉落展示项信息 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// 无 is the default value, so hovering before any 初始化 call matches no branch and shows nothing.
    /// </summary>
    private enum 掉落类型
    {
        无,
        资源,
        装备,
        物品
    }

    /// <summary>
    /// A single shared fallback set-effects container, created lazily by 获取掉落提示用套装层 when no
    /// character set layer can be used.
    /// </summary>
    private static 套装层 临时套装描述层;

    private 掉落类型 当前类型;
    private 资源UI.资源类型 资源类型;
    private 材料base 资源材料;
    private Sprite 显示图标;
    private EquipBase 装备;
    private Goodsbase 物品组件;
    private string 装备标题 = string.Empty;
    private string 装备描述 = string.Empty;
    private string 物品标题 = string.Empty;
    private string 物品描述 = string.Empty;

    /// <summary>
    /// Resource text is not cached here; 显示资源提示 rebuilds it from 资源材料 and 资源类型 on every hover.
    /// </summary>
    public void 初始化资源(资源UI.资源类型 类型, 材料base 材料, Sprite 图标)
    {
        当前类型 = 掉落类型.资源;
        资源类型 = 类型;
        资源材料 = 材料;
        显示图标 = 图标;
        装备 = null;
        装备标题 = string.Empty;
        装备描述 = string.Empty;
        物品组件 = null;
        物品标题 = string.Empty;
        物品描述 = string.Empty;
    }

    public void 初始化装备(EquipBase 装备引用, Sprite 图标)
    {
        当前类型 = 掉落类型.装备;
        装备 = 装备引用;
        // A passed icon wins, then the equipment's own icon, then null when both are missing.
        显示图标 = 图标 != null ? 图标 : (装备引用 != null ? 装备引用.图标 : null);
        资源材料 = null;
        装备标题 = 获取装备显示名(装备引用);
        装备描述 = 生成掉落装备描述(装备引用);
        // When the combined text is blank, it is rebuilt from only the core attributes and the
        // drop source, each in its own try block so that one failure still keeps the other part.
        if (string.IsNullOrWhiteSpace(装备描述))
        {
            装备描述 = 生成基础掉落装备描述(装备引用);
        }
        物品组件 = null;
        物品标题 = string.Empty;
        物品描述 = string.Empty;
    }

    public void 初始化物品(Goodsbase 物品, Sprite 图标)
    {
        当前类型 = 掉落类型.物品;
        物品组件 = 物品;
        显示图标 = 图标 != null ? 图标 : (物品 != null ? 物品.图标 : null);
        资源材料 = null;
        装备 = null;
        装备标题 = string.Empty;
        装备描述 = string.Empty;
        物品标题 = 获取物品显示名(物品);
        物品描述 = 生成物品描述(物品);
    }

    /// <summary>
    /// Dispatches on 当前类型. The event data is never read, which is why the legacy wrapper can pass
    /// null.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (当前类型 == 掉落类型.资源)
        {
            显示资源提示();
            return;
        }

        if (当前类型 == 掉落类型.装备)
        {
            显示装备提示();
            return;
        }

        if (当前类型 == 掉落类型.物品)
        {
            显示物品提示();
        }
    }

    /// <summary>
    /// Hides every tooltip panel, not only the one this item opened, because the type is not
    /// checked here.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (层级.Instance == null)
        {
            return;
        }

        if (层级.Instance.资源提示框 != null)
        {
            层级.Instance.资源提示框.SetActive(false);
        }

        if (层级.Instance.物品提示 != null)
        {
            层级.Instance.物品提示.gameObject.SetActive(false);
        }

        if (层级.Instance.装备提示框 != null)
        {
            层级.Instance.装备提示框.SetActive(false);
        }
    }

    private void 显示资源提示()
    {
        if (层级.Instance == null || 层级.Instance.资源提示框 == null)
        {
            return;
        }

        GameObject 提示框 = 层级.Instance.资源提示框;
        提示框.SetActive(true);
        string 名称 = 获取资源显示名(资源材料, 资源类型);
        string 描述 = 生成资源描述(资源材料, 资源类型);

        // In the resource panel, child 0 holds the name and child 1 the description; a missing
        // child or text component is skipped.
        TextMeshProUGUI 名称文本 = 提示框.transform.childCount > 0 ? 提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>() : null;
        TextMeshProUGUI 描述文本 = 提示框.transform.childCount > 1 ? 提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>() : null;

        if (名称文本 != null)
        {
            名称文本.text = 名称;
        }

        if (描述文本 != null)
        {
            描述文本.text = 描述;
        }
    }

    private void 显示装备提示()
    {
        if (层级.Instance == null || 层级.Instance.物品提示 == null)
        {
            return;
        }

        Transform 提示根节点 = 层级.Instance.物品提示;
        提示根节点.gameObject.SetActive(true);

        // Equipment reuses the item panel 物品提示, found by child index: 0 is the icon, 1 the name, 2
        // the description, then the first child of 3 and child 4 are extra lines. These extra
        // lines are cleared so that text left from a previous item does not show.
        UnityEngine.UI.Image 图标 = 提示根节点.childCount > 0 ? 提示根节点.GetChild(0).GetComponent<UnityEngine.UI.Image>() : null;
        if (图标 != null)
        {
            图标.sprite = 显示图标;
        }

        TextMeshProUGUI 名称文本 = 提示根节点.childCount > 1 ? 提示根节点.GetChild(1).GetComponent<TextMeshProUGUI>() : null;
        TextMeshProUGUI 描述文本 = 提示根节点.childCount > 2 ? 提示根节点.GetChild(2).GetComponent<TextMeshProUGUI>() : null;
        TextMeshProUGUI 词条主文本 = 提示根节点.childCount > 3 && 提示根节点.GetChild(3).childCount > 0
            ? 提示根节点.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>()
            : null;
        TextMeshProUGUI 词条备用文本 = 提示根节点.childCount > 4 ? 提示根节点.GetChild(4).GetComponent<TextMeshProUGUI>() : null;

        if (名称文本 != null)
        {
            名称文本.text = 装备标题;
        }

        if (描述文本 != null)
        {
            描述文本.text = 装备描述;
        }

        if (词条主文本 != null)
        {
            词条主文本.text = string.Empty;
        }

        if (词条备用文本 != null)
        {
            词条备用文本.text = string.Empty;
        }
    }

    /// <summary>
    /// Uses the same panel and child layout as 显示装备提示, filled with the goods title and description.
    /// </summary>
    private void 显示物品提示()
    {
        if (层级.Instance == null || 层级.Instance.物品提示 == null)
        {
            return;
        }

        Transform 提示根节点 = 层级.Instance.物品提示;
        提示根节点.gameObject.SetActive(true);

        UnityEngine.UI.Image 图标 = 提示根节点.childCount > 0 ? 提示根节点.GetChild(0).GetComponent<UnityEngine.UI.Image>() : null;
        if (图标 != null)
        {
            图标.sprite = 显示图标;
        }

        TextMeshProUGUI 名称文本 = 提示根节点.childCount > 1 ? 提示根节点.GetChild(1).GetComponent<TextMeshProUGUI>() : null;
        TextMeshProUGUI 描述文本 = 提示根节点.childCount > 2 ? 提示根节点.GetChild(2).GetComponent<TextMeshProUGUI>() : null;
        TextMeshProUGUI 副描述文本 = 提示根节点.childCount > 3 && 提示根节点.GetChild(3).childCount > 0
            ? 提示根节点.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>()
            : null;
        TextMeshProUGUI 统计文本 = 提示根节点.childCount > 4 ? 提示根节点.GetChild(4).GetComponent<TextMeshProUGUI>() : null;

        if (名称文本 != null)
        {
            名称文本.text = 物品标题;
        }

        if (描述文本 != null)
        {
            描述文本.text = 物品描述;
        }

        if (副描述文本 != null)
        {
            副描述文本.text = string.Empty;
        }

        if (统计文本 != null)
        {
            统计文本.text = string.Empty;
        }
    }

    private static string 获取物品显示名(Goodsbase 物品)
    {
        if (物品 == null)
        {
            return string.Empty;
        }

        // A translation is used only when it is non-empty and differs from the key. Otherwise the
        // GameObject name is shown with "(Clone)" removed, so an instantiated "Potion(Clone)"
        // shows as "Potion".
        string key = 物品.物品名字;
        if (!string.IsNullOrEmpty(key))
        {
            string 翻译 = LocalizationManager.GetTranslation(key);
            if (!string.IsNullOrEmpty(翻译) && 翻译 != key)
            {
                return 翻译;
            }
        }

        return 物品.name.Replace("(Clone)", string.Empty);
    }

    private static string 生成物品描述(Goodsbase 物品)
    {
        if (物品 == null)
        {
            return string.Empty;
        }

        // 宝箱直接复用 宝箱base 的统一文案入口。
        if (物品 is 宝箱base 宝箱)
        {
            return 宝箱.获取提示描述文本();
        }

        string key = 物品.主描述;
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string 翻译 = LocalizationManager.GetTranslation(key);
        // Unlike 本地化, an untranslated description key is shown as it is rather than blanked.
        return string.IsNullOrEmpty(翻译) || 翻译 == key ? key : 翻译;
    }

    /// <summary>
    /// 统一装备掉落提示文案：核心属性、默认词条、套装效果与掉落来源，按行拼接。
    /// </summary>
    public static string 生成掉落装备描述(EquipBase 装备引用)
    {
        if (装备引用 == null)
        {
            return string.Empty;
        }

        // Sections are joined with newlines in this order: core attributes, default affixes, set
        // effects, drop source. Empty sections are left out, so no blank lines appear. Any
        // exception is logged and only the core-attribute line is returned.
        try
        {
            List<string> 段落 = new List<string>(5);

            string 核心属性 = 生成必出属性描述(装备引用);
            if (!string.IsNullOrEmpty(核心属性))
            {
                段落.Add(核心属性);
            }

            string 默认词条 = 生成默认词条描述(装备引用);
            if (!string.IsNullOrEmpty(默认词条))
            {
                段落.Add(默认词条);
            }

            string 套装描述 = 获取掉落套装完整描述(装备引用);
            if (!string.IsNullOrEmpty(套装描述))
            {
                段落.Add(套装描述);
            }

            string 来源 = 生成掉落来源描述(装备引用);
            if (!string.IsNullOrEmpty(来源))
            {
                段落.Add(来源);
            }

            return string.Join("\n", 段落);
        }
        catch (Exception e)
        {
            Debug.LogError("[掉落展示项信息] 拼接掉落装备描述异常: " + e.Message);
            return 生成必出属性描述(装备引用);
        }
    }

    private static string 生成基础掉落装备描述(EquipBase 装备引用)
    {
        string 核心属性 = string.Empty;
        try
        {
            核心属性 = 生成必出属性描述(装备引用);
        }
        catch (Exception e)
        {
            Debug.LogError("[掉落展示项信息] 生成核心属性描述失败: " + e.Message);
        }

        try
        {
            string 副本描述 = 生成掉落来源描述(装备引用);
            if (!string.IsNullOrEmpty(副本描述))
            {
                // The drop source goes on a new line after the core attributes, or stands alone
                // when the core line is empty.
                核心属性 = string.IsNullOrEmpty(核心属性) ? 副本描述 : 核心属性 + "\n" + 副本描述;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("[掉落展示项信息] 生成装备掉落副本描述失败: " + e.Message);
        }

        return 核心属性;
    }

    /// <summary>
    /// A material's own name key wins. Otherwise the key is "资源_" followed by the enum member's
    /// name.
    /// </summary>
    public static string 获取资源显示名(材料base 材料, 资源UI.资源类型 类型)
    {
        if (材料 != null)
        {
            return 本地化(材料.材料名称);
        }

        return 本地化("资源_" + 类型.ToString());
    }

    public static string 生成资源描述(材料base 材料, 资源UI.资源类型 类型)
    {
        string 描述 = string.Empty;
        if (材料 != null)
        {
            // Job-change items put the localized job name into {0} of their description. With no
            // description key, the 转职道具_生成描述 template is used instead.
            if (材料.类型 == 材料base.材料类型.转职道具)
            {
                string 职业 = 本地化("职业_" + 材料.升级职业.ToString());
                描述 = string.Format(本地化(string.IsNullOrEmpty(材料.材料描述) ? "转职道具_生成描述" : 材料.材料描述), 职业);
            }
            else
            {
                描述 = 本地化(材料.材料描述);
            }
        }
        else
        {
            描述 = 本地化("资源_" + 类型.ToString());
        }

        // 资源掉落来源走统一的场景注册表。
        string 掉落来源 = 掉落信息服务.生成产出副本显示文本(
            掉落信息服务.获取资源掉落场景(类型, null),
            false);
        // The source line is appended after the description, or used alone when the description is
        // empty.
        if (!string.IsNullOrEmpty(掉落来源))
        {
            描述 = string.IsNullOrEmpty(描述) ? 掉落来源 : 描述 + "\n" + 掉落来源;
        }

        return 描述;
    }

    public static string 生成必出属性描述(EquipBase 装备引用)
    {
        // Each label falls back to a built-in default, and 空文本 falls back to 未知 if it is still
        // empty. With the defaults, a null equipment reference gives "核心属性:无".
        string 格式 = 本地化或默认("图鉴_核心属性", "核心属性:{0}");
        string 分隔符 = 本地化排版辅助.核心分隔符;
        string 空文本 = 本地化或默认("家园_无", "无");
        string 未知 = 本地化或默认("通用_未知", "未知");
        if (string.IsNullOrEmpty(空文本))
        {
            空文本 = 未知;
        }

        if (string.IsNullOrEmpty(格式) || string.IsNullOrEmpty(空文本))
        {
            return string.Empty;
        }

        if (装备引用 == null)
        {
            return string.Format(格式, 空文本);
        }

        // Only attributes the prefab marks as inherent are listed, in the fixed order below.
        // Untranslated keys give empty text and are skipped, and the HashSet keeps only one copy
        // of names that localize to the same text.
        List<string> 名称列表 = new List<string>(8);
        HashSet<string> 去重 = new HashSet<string>();
        void 添加名称(bool 固有, string 文本)
        {
            if (!固有 || string.IsNullOrEmpty(文本) || !去重.Add(文本))
            {
                return;
            }

            名称列表.Add(文本);
        }

        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.物理伤害), 本地化("角色面板_物理攻击"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.魔法伤害), 本地化("角色面板_魔法攻击"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.防御), 本地化("角色面板_防御"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.移动速度), 本地化("角色面板_移动速度"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.暴击概率), 本地化("角色面板_暴击率"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.暴击伤害), 本地化("角色面板_暴击伤害"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.闪避率), 本地化("角色面板_闪避率"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.火焰掌握), 本地化("角色面板_火焰掌握"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.冰霜掌握), 本地化("角色面板_冰霜掌握"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.神圣掌握), 本地化("角色面板_神圣掌握"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.黑暗掌握), 本地化("角色面板_黑暗掌握"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.雷电掌握), 本地化("角色面板_雷电掌握"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.毒掌握), 本地化("角色面板_毒掌握"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.宠物掌握), 本地化("角色面板_宠物掌握"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.吸血), 本地化("角色面板_吸血"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.反弹伤害), 本地化("角色面板_反弹伤害"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.hp), 本地化("通用_生命值"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.hp回复), 本地化("通用描述_生命回复"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.mp), 本地化("通用_魔法值"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.mp回复), 本地化("通用描述_魔法回复"));
        添加名称(装备引用.属性是否为预制体固有(EquipBase.属性类型.冷却缩减), 本地化("角色面板_冷却缩减"));

        // An equipment with no inherent attributes reads the same as a null reference, e.g.
        // "核心属性:无".
        if (名称列表.Count == 0)
        {
            return string.Format(格式, 空文本);
        }

        // For example, inherent physical attack and defence give the format filled with both
        // localized names, joined by 核心分隔符.
        return string.Format(格式, string.Join(分隔符, 名称列表));
    }

    public static string 获取装备显示名(EquipBase 装备引用)
    {
        if (装备引用 == null)
        {
            return string.Empty;
        }

        // Names are tried in this order: the localized display name, then 装备名字, then the
        // GameObject name when 装备名字 is blank.
        string 本地化名称 = EquipBase.获取本地化显示名称(装备引用);
        if (!string.IsNullOrWhiteSpace(本地化名称))
        {
            return 本地化名称;
        }

        if (string.IsNullOrWhiteSpace(装备引用.装备名字))
        {
            return 装备引用.name;
        }

        return 装备引用.装备名字;
    }

    public static string 生成默认词条描述(EquipBase 装备引用)
    {
        if (装备引用 == null)
        {
            return string.Empty;
        }

        // Produces one line per default affix that has a non-empty description, in collection
        // order.
        List<GameObject> 默认词条列表 = 收集默认词条预制体(装备引用);
        if (默认词条列表.Count == 0)
        {
            return string.Empty;
        }

        List<string> 结果 = new List<string>(默认词条列表.Count);
        for (int i = 0; i < 默认词条列表.Count; i++)
        {
            GameObject 词条预制体 = 默认词条列表[i];
            if (词条预制体 == null)
            {
                continue;
            }

            词条base 词条 = 词条预制体.GetComponent<词条base>();
            string 描述 = 获取默认词条静态描述(词条);
            if (!string.IsNullOrEmpty(描述))
            {
                结果.Add(描述);
            }
        }

        return string.Join("\n", 结果);
    }

    /// <summary>
    /// 收集“拿起装备后必定可见”的词条结构：初始词条、传奇武器固定词条组件和配置里的固定词条。
    /// 这里不附加词条实例，也不调用随机词条池。
    /// </summary>
    private static List<GameObject> 收集默认词条预制体(EquipBase 装备引用)
    {
        // Sources are added in this order: the initial affix, the fixed-affix component's list,
        // then the affixes configured for 装备名字. An affix that appears in more than one source is
        // kept only once.
        List<GameObject> 结果 = new List<GameObject>(4);
        HashSet<string> 已添加 = new HashSet<string>();
        添加默认词条预制体(结果, 已添加, 装备引用 != null ? 装备引用.初始词条 : null);

        if (装备引用 != null)
        {
            传奇武器固定词条 固定词条组件 = 装备引用.GetComponent<传奇武器固定词条>();
            if (固定词条组件 != null && 固定词条组件.固定词条列表 != null)
            {
                for (int i = 0; i < 固定词条组件.固定词条列表.Count; i++)
                {
                    添加默认词条预制体(结果, 已添加, 固定词条组件.固定词条列表[i]);
                }
            }

            // Configured fixed affixes are looked up by 装备名字, and only when GamePlay.Instance and
            // its configuration exist.
            传奇武器词条配置 传奇词条配置 = GamePlay.Instance != null
                ? GamePlay.Instance.传奇武器词条配置
                : null;
            List<GameObject> 配置固定词条列表 = 传奇词条配置 != null
                ? 传奇词条配置.获取固定词条(装备引用.装备名字)
                : null;
            if (配置固定词条列表 != null)
            {
                for (int i = 0; i < 配置固定词条列表.Count; i++)
                {
                    添加默认词条预制体(结果, 已添加, 配置固定词条列表[i]);
                }
            }
        }

        return 结果;
    }

    private static void 添加默认词条预制体(List<GameObject> 结果, HashSet<string> 已添加, GameObject 词条预制体)
    {
        if (词条预制体 == null)
        {
            return;
        }

        词条base 词条 = 词条预制体.GetComponent<词条base>();
        // The dedup key is 词条名称, or the prefab name when that is empty or the component is
        // missing; a prefab with neither is skipped.
        string 唯一名 = 词条 != null && !string.IsNullOrEmpty(词条.词条名称) ? 词条.词条名称 : 词条预制体.name;
        if (string.IsNullOrEmpty(唯一名) || !已添加.Add(唯一名))
        {
            return;
        }

        结果.Add(词条预制体);
    }

    private static string 获取默认词条静态描述(词条base 词条)
    {
        if (词条 == null)
        {
            return string.Empty;
        }

        // An untranslated name falls back to the raw key. The result is "[name]description",
        // "[name]" alone, or just the description when the name is blank; for example, name A with
        // description B gives "[A]B".
        string 名称 = 本地化或默认(词条.词条名称, 词条.词条名称);
        string 描述 = 词条描述工具.获取图鉴预览描述(词条);
        if (string.IsNullOrWhiteSpace(描述))
        {
            描述 = 本地化(词条.词条描述);
        }

        if (string.IsNullOrWhiteSpace(名称))
        {
            return 描述;
        }

        if (string.IsNullOrWhiteSpace(描述))
        {
            return "[" + 名称 + "]";
        }

        return "[" + 名称 + "]" + 描述;
    }

    private static string 清理多余空行(string 文本)
    {
        if (string.IsNullOrEmpty(文本))
        {
            return string.Empty;
        }

        // Turns CRLF and CR into LF, trims each line and drops blank ones, so " a\r\n\r\nb "
        // becomes "a\nb".
        string[] 行 = 文本
            .Replace("\r\n", "\n")
            .Replace("\r", "\n")
            .Split('\n');
        List<string> 结果 = new List<string>(行.Length);
        for (int i = 0; i < 行.Length; i++)
        {
            string 当前行 = 行[i].Trim();
            if (!string.IsNullOrEmpty(当前行))
            {
                结果.Add(当前行);
            }
        }

        return string.Join("\n", 结果);
    }

    /// <summary>
    /// 套装效果文本由 套装层.获取完整描述 拼装，这里只去掉空行；
    /// 本类只决定用哪一个套装层容器来承载（见 获取掉落提示用套装层）。
    /// </summary>
    private static string 获取掉落套装完整描述(EquipBase 装备引用)
    {
        // 装备套装.无套装 means no set, so there is no set text.
        if (装备引用 == null || 装备引用.套装 == EquipBase.装备套装.无套装)
        {
            return string.Empty;
        }

        套装层 承载容器 = 获取掉落提示用套装层();
        if (承载容器 == null)
        {
            return string.Empty;
        }

        return 清理多余空行(承载容器.获取完整描述(装备引用.套装));
    }

    /// <summary>
    /// 优先借用当前角色身上的套装层（层级→玩家层→character.套装层），
    /// 角色没有时按 GamePlay.套装层 预制体现场挂一个；都不可用时使用隐藏的临时套装层。
    /// </summary>
    public static 套装层 获取掉落提示用套装层()
    {
        // Only the first child of 玩家层 is checked. If that character has no set layer and GamePlay
        // has a prefab, one is instantiated under the character, owned by it and stored on it, so
        // later calls reuse it.
        if (层级.Instance != null && 层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount > 0)
        {
            character 角色 = 层级.Instance.玩家层.GetChild(0).GetComponent<character>();
            if (角色 != null)
            {
                if (角色.套装层 == null && GamePlay.Instance != null && GamePlay.Instance.套装层 != null)
                {
                    套装层 脚本 = Object.Instantiate(GamePlay.Instance.套装层, 角色.transform).GetComponent<套装层>();
                    if (脚本 != null)
                    {
                        脚本.主人 = 角色;
                        角色.套装层 = 脚本;
                    }
                }

                if (角色.套装层 != null)
                {
                    return 角色.套装层;
                }
            }
        }

        if (临时套装描述层 == null)
        {
            // HideAndDontSave keeps the fallback object hidden in the hierarchy and out of saved
            // scenes.
            GameObject 容器 = new GameObject("掉落描述_临时套装层");
            容器.hideFlags = HideFlags.HideAndDontSave;
            临时套装描述层 = 容器.AddComponent<套装层>();
        }

        return 临时套装描述层;
    }

    private static string 生成掉落来源描述(EquipBase 装备引用)
    {
        if (装备引用 == null)
        {
            return string.Empty;
        }

        return 掉落信息服务.生成产出副本显示文本(
            掉落信息服务.获取装备掉落场景(装备引用, null),
            false);
    }

    /// <summary>
    /// An empty result, or a translation equal to the key, becomes an empty string, which the
    /// callers above treat as "leave this part out".
    /// </summary>
    private static string 本地化(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string 翻译 = LocalizationManager.GetTranslation(key);
        return !string.IsNullOrEmpty(翻译) && !(翻译 == key) ? 翻译 : string.Empty;
    }

    private static string 本地化或默认(string key, string 默认值)
    {
        string 翻译 = 本地化(key);
        if (!string.IsNullOrEmpty(翻译))
        {
            return 翻译;
        }

        return 默认值;
    }
}
