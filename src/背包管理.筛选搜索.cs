/*
 * Runs the bag's filter and search. It binds the collection-page button and hover triggers, and it
 * resets or clears the filter state. It splits the input text into lowercase terms and matches
 * each item first by category and then by a search text. That text is built from names,
 * translations of localization terms in every language, and reflected component fields. The filter
 * flags, current category and input box are shared across these methods. It also caches the real
 * storage slots and maps display indices onto them, followed by temporary extension slots that are
 * cloned from the first real slot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;




public partial class 背包管理 : MonoBehaviour

{

    private void 绑定收藏页按钮事件()
    {
        // The container is fetched only while the field is still null, so repeated calls keep the
        // first one found.
        if (收藏页库存 == null && GamePlay.Instance != null)
        {
            收藏页库存 = GamePlay.Instance.获取收藏页库存容器();
        }

        Transform 收藏页根 = transform != null ? transform.Find("收藏页") : null;
        // Without a "收藏页" child, no button, container or trigger is touched.
        if (收藏页根 == null)
        {
            return;
        }

        绑定筛选按钮(收藏页根, Click_进入藏品页);

        // The 点击容器 is created on demand and configured as an unlocked collection button that
        // carries the collection-warehouse index.
        点击容器 容器 = 收藏页根.GetComponent<点击容器>();
        if (容器 == null)
        {
            容器 = 收藏页根.gameObject.AddComponent<点击容器>();
        }

        容器.背包管理 = this;
        容器.序号 = GamePlay.藏品仓库索引;
        容器.解锁 = true;
        容器.作为藏品按钮 = true;

        EventTrigger 事件触发器 = 收藏页根.GetComponent<EventTrigger>();
        if (事件触发器 == null)
        {
            事件触发器 = 收藏页根.gameObject.AddComponent<EventTrigger>();
        }
        // Going through the replace helper means a second call still leaves one PointerEnter and
        // one PointerExit entry, not duplicates.
        替换事件触发器(事件触发器, EventTriggerType.PointerEnter, _ => 容器.进入容器());
        替换事件触发器(事件触发器, EventTriggerType.PointerExit, _ => 容器.退出容器());
    }

    /// <summary>
    /// Every existing entry of the given event type is removed before one fresh entry is added, so
    /// the type ends up carrying only the passed callback.
    /// </summary>
    private void 替换事件触发器(EventTrigger 事件触发器, EventTriggerType 类型, UnityEngine.Events.UnityAction<BaseEventData> 动作)
    {
        if (事件触发器 == null || 动作 == null)
        {
            return;
        }

        // Iterating backwards keeps RemoveAt from shifting entries not yet visited; for [Enter,
        // Exit, Enter] with type Enter, index 2 and then index 0 go, leaving [Exit].
        for (int i = 事件触发器.triggers.Count - 1; i >= 0; i--)
        {
            if (事件触发器.triggers[i].eventID == 类型)
            {
                事件触发器.triggers.RemoveAt(i);
            }
        }

        EventTrigger.Entry 条目 = new EventTrigger.Entry
        {
            eventID = 类型
        };
        条目.callback.AddListener(动作);
        事件触发器.triggers.Add(条目);
    }

    private void 绑定筛选按钮(Transform 节点, UnityEngine.Events.UnityAction 动作)
    {
        if (节点 == null || 动作 == null)
        {
            return;
        }

        Button 按钮 = 节点.GetComponent<Button>();
        if (按钮 == null)
        {
            return;
        }

        // Removing the same delegate first means binding the same method twice still leaves a
        // single listener.
        按钮.onClick.RemoveListener(动作);
        按钮.onClick.AddListener(动作);
    }

    private void 在读档恢复时清空筛选输入()
    {
        if (筛选输入框 == null)
        {
            return;
        }

        // Acts only inside the post-load protection window queried from 存档 with an argument of 8.
        // The text and the flags reset without any display refresh.
        if (存档.处于读档后性能保护期(8f))
        {
            // SetTextWithoutNotify empties the box without firing its change callbacks.
            筛选输入框.SetTextWithoutNotify(string.Empty);
            筛选功能开启 = false;
            筛选范围全部仓库 = false;
            当前筛选分类 = 筛选分类.全部;
        }
    }

    private void 清空筛选输入框显示()
    {
        if (筛选输入框 == null)
        {
            return;
        }

        筛选输入框.SetTextWithoutNotify(string.Empty);
    }

    /// <summary>
    /// Passing false only changes state, leaving the button visuals and the UI to be refreshed by
    /// the caller.
    /// </summary>
    public void 重置筛选为默认状态(bool 刷新显示 = true)
    {
        当前筛选分类 = 筛选分类.全部;
        筛选功能开启 = false;
        筛选范围全部仓库 = false;
        清空筛选输入框显示();
        if (刷新显示)
        {
            刷新筛选按钮显示();
            刷新UI显示();
        }
    }

    /// <summary>
    /// Edits are ignored while filtering is off and the box yields no terms. Any non-empty term
    /// list turns filtering on, but clearing the text does not turn it off. For example, typing "剑"
    /// switches it on, and deleting back to empty keeps it on and refreshes with no text terms.
    /// </summary>
    private void On筛选输入变化(string _)
    {
        bool 有文本筛选 = 获取筛选词条列表().Count > 0;
        if (!筛选功能开启 && !有文本筛选)
        {
            return;
        }

        if (有文本筛选)
        {
            筛选功能开启 = true;
        }
        刷新筛选显示(false);
        刷新筛选按钮显示();
    }

    private void 刷新筛选按钮显示()
    {
        // The "筛选" child is looked up once and then cached in 筛选根.
        if (筛选根 == null && transform != null)
        {
            筛选根 = transform.Find("筛选");
        }
        if (筛选根 == null)
        {
            return;
        }

        // When filtering is off, both scope checkmarks and the enable checkmark are hidden; when
        // it is on, exactly one of the two scope marks shows.
        设置开关显示(筛选根.Find("筛选当前"), 筛选功能开启 && !筛选范围全部仓库);
        设置开关显示(筛选根.Find("筛选全部"), 筛选功能开启 && 筛选范围全部仓库);
        设置开关显示(筛选根.Find("开启筛选"), 筛选功能开启);
        // The type button matching 当前筛选分类 turns white and the others are dimmed.
        设置类型高亮(筛选根.Find("类型/全部"), 当前筛选分类 == 筛选分类.全部);
        设置类型高亮(筛选根.Find("类型/装备"), 当前筛选分类 == 筛选分类.装备);
        设置类型高亮(筛选根.Find("类型/武器"), 当前筛选分类 == 筛选分类.武器);
        设置类型高亮(筛选根.Find("类型/饰品"), 当前筛选分类 == 筛选分类.饰品);
        设置类型高亮(筛选根.Find("类型/皮肤"), 当前筛选分类 == 筛选分类.皮肤);
        设置类型高亮(筛选根.Find("类型/其他"), 当前筛选分类 == 筛选分类.其他);
    }

    private void 设置开关显示(Transform 节点, bool 选中)
    {
        if (节点 == null)
        {
            return;
        }

        // Expects the path 节点/开关/勾; if any level is missing, nothing changes.
        Transform 开关 = 节点.Find("开关");
        if (开关 == null)
        {
            return;
        }

        Transform 勾 = 开关.Find("勾");
        if (勾 != null)
        {
            勾.gameObject.SetActive(选中);
        }
    }

    private void 设置类型高亮(Transform 节点, bool 选中)
    {
        if (节点 == null)
        {
            return;
        }

        Image 图片 = 节点.GetComponent<Image>();
        if (图片 != null)
        {
            // Unselected types get 55% grey at full alpha.
            图片.color = 选中 ? Color.white : new Color(0.55f, 0.55f, 0.55f, 1f);
        }
    }

    private static bool 路径包含节点(Transform 节点, string 名称)
    {
        // The walk starts at the node itself and climbs through its parents, returning true on the
        // first exact name match.
        Transform 当前 = 节点;
        while (当前 != null)
        {
            if (当前.name == 名称)
            {
                return true;
            }
            当前 = 当前.parent;
        }

        return false;
    }

    private static string 规范化筛选文本(string 文本)
    {
        // Trims and lowercases with the invariant culture, so matching ignores case whatever the
        // locale; null or empty input gives "".
        return string.IsNullOrEmpty(文本) ? string.Empty : 文本.Trim().ToLowerInvariant();
    }

    private List<string> 获取筛选词条列表()
    {
        if (筛选输入框 == null || string.IsNullOrWhiteSpace(筛选输入框.text))
        {
            return new List<string>();
        }

        // Splits on both ASCII and full-width commas, then normalizes and drops blanks and
        // duplicates; for example " Sword，剑, sword ," becomes ["sword", "剑"].
        return 筛选输入框.text
            .Split(new[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(x => 规范化筛选文本(x))
            .Where(x => !string.IsNullOrEmpty(x))
            .Distinct()
            .ToList();
    }

    private IEnumerable<int> 获取筛选仓库索引列表()
    {
        if (GamePlay.Instance == null)
        {
            yield break;
        }

        // In all-warehouse scope this yields 1..已解锁仓库 and then the collection index if a
        // collection container exists. Unlike 枚举有效仓库索引 it applies no minimum, so an unlocked count
        // of 0 yields only the collection index.
        if (筛选范围全部仓库)
        {
            for (int i = 1; i <= GamePlay.Instance.已解锁仓库; i++)
            {
                yield return i;
            }
            if (GamePlay.Instance.获取收藏页库存容器() != null)
            {
                yield return GamePlay.藏品仓库索引;
            }
        }
        else
        {
            yield return GamePlay.Instance.当前选择仓库;
        }
    }

    private IEnumerable<int> 枚举有效仓库索引(bool 包含收藏页 = true)
    {
        if (GamePlay.Instance == null)
        {
            yield break;
        }

        // Clamping to at least 1 means warehouse 1 is always yielded; with an unlocked count of 0
        // the output is 1 and then, when allowed and present, the collection index.
        int 已解锁仓库数 = Mathf.Max(1, GamePlay.Instance.已解锁仓库);
        for (int i = 1; i <= 已解锁仓库数; i++)
        {
            yield return i;
        }
        if (包含收藏页 && GamePlay.Instance.获取收藏页库存容器() != null)
        {
            yield return GamePlay.藏品仓库索引;
        }
    }

    private bool 匹配筛选分类(GameObject 物品)
    {
        if (物品 == null)
        {
            return false;
        }

        EquipBase 装备 = 物品.GetComponent<EquipBase>();
        Goodsbase 物品数据 = 物品.GetComponent<Goodsbase>();

        // 装备 means any EquipBase except 武器, 副手 and 饰品, while 武器 also covers 副手. 皮肤 includes 幻化
        // items, and 其他 is a Goodsbase with no EquipBase, 皮肤base or 幻化base. An object lacking both
        // EquipBase and Goodsbase matches only 全部.
        switch (当前筛选分类)
        {
            case 筛选分类.全部:
                return true;
            case 筛选分类.装备:
                return 装备 != null &&
                       装备.类型 != EquipBase.装备类型.武器 &&
                       装备.类型 != EquipBase.装备类型.副手 &&
                       装备.类型 != EquipBase.装备类型.饰品;
            case 筛选分类.武器:
                return 装备 != null && (装备.类型 == EquipBase.装备类型.武器 || 装备.类型 == EquipBase.装备类型.副手);
            case 筛选分类.饰品:
                return 装备 != null && 装备.类型 == EquipBase.装备类型.饰品;
            case 筛选分类.皮肤:
                return 物品数据 != null && (物品数据.GetComponent<皮肤base>() != null || 物品数据.GetComponent<幻化base>() != null);
            case 筛选分类.其他:
                return 物品数据 != null &&
                       装备 == null &&
                       物品数据.GetComponent<皮肤base>() == null &&
                       物品数据.GetComponent<幻化base>() == null;
            default:
                return false;
        }
    }

    /// <summary>
    /// Collects pieces through 添加, which skips null or blank text, and 添加本地化候选, which adds every
    /// language's translation of a term. It then joins them with spaces and lowercases the result,
    /// so 匹配筛选搜索 can compare terms as case-insensitive substrings.
    /// </summary>
    private string 构建筛选搜索文本(GameObject 物品)
    {
        if (物品 == null)
        {
            return string.Empty;
        }

        List<string> 文本列表 = new List<string>(32);
        void 添加(string 文本)
        {
            if (string.IsNullOrWhiteSpace(文本))
            {
                return;
            }
            文本列表.Add(文本);
        }
        void 添加本地化候选(string 词条)
        {
            添加全部语言译文(添加, 词条);
        }

        添加(物品.name);

        EquipBase 装备 = 物品.GetComponent<EquipBase>();
        if (装备 != null)
        {
            // Regenerating the descriptions writes new text onto the equipment, so affix and gem
            // text exist before they are read below.
            if (需要刷新装备搜索描述(装备))
            {
                装备.生成描述(false);
            }
            添加本地化候选(装备.装备名字);
            if (!string.IsNullOrEmpty(装备.装备名字))
            {
                string 装备名字 = 装备.装备名字;
                // Each category-prefixed form of the name is looked up as a term, so the
                // translation is found under whichever prefixed term exists.
                添加本地化候选("武器_" + 装备名字);
                添加本地化候选("饰品_" + 装备名字);
                添加本地化候选("副手_" + 装备名字);
                添加本地化候选("装备_" + 装备名字);
            }
            添加(装备.完整描述);
            添加(装备.装备主描述);
            添加(装备.类型.ToString());
            添加(装备.武器.ToString());
            添加(装备.武器词条表);
            添加(装备.宝石描述表);
            添加(装备.职业限制);
            添加固有核心搜索文本(装备, 添加, 添加本地化候选);
            if (装备.词条列表 != null)
            {
                foreach (词条base 词条 in 装备.词条列表)
                {
                    if (词条 == null)
                    {
                        continue;
                    }
                    添加本地化候选(词条.词条名称);
                }
            }

            // Equipment returns here and skips the reflection pass over all components.
            return string.Join(" ", 文本列表).ToLowerInvariant();
        }

        Goodsbase 物品数据 = 物品.GetComponent<Goodsbase>();

        if (物品数据 != null)
        {
            添加本地化候选(物品数据.物品名字);
            添加本地化候选(物品数据.主描述);
            添加本地化候选(物品数据.完整描述);
            添加(物品数据.数量.ToString());
            添加(物品数据.价值.ToString());
            添加(物品数据.GetType().Name);
            // Goodsbase is scanned here and again by the component loop, so its fields appear
            // twice; duplicates do not change substring matching.
            添加组件可搜索字段(物品数据, 添加, 添加本地化候选);
            if (物品数据.GetComponent<升级材料>() != null)
            {
                添加("转职材料");
                添加本地化候选("转职材料");
            }
            皮肤base 皮肤 = 物品数据.GetComponent<皮肤base>();
            if (皮肤 != null)
            {
                添加("皮肤");
                添加本地化候选("皮肤");
                添加适配职业搜索文本(皮肤.适配职业, 添加, 添加本地化候选);
            }
            幻化base 幻化 = 物品数据.GetComponent<幻化base>();
            if (幻化 != null)
            {
                添加("幻化");
                添加本地化候选("幻化");
                添加适配职业搜索文本(幻化.适配职业, 添加, 添加本地化候选);
            }
        }
        // Runs for every non-equipment object, even one without Goodsbase, adding each component's
        // type name and searchable fields.
        foreach (Component 组件 in 物品.GetComponents<Component>())
        {
            添加组件可搜索字段(组件, 添加, 添加本地化候选);
        }

        return string.Join(" ", 文本列表).ToLowerInvariant();
    }

    /// <summary>
    /// When I2 has term data, every language's non-blank translation is added. Otherwise the single
    /// GetTranslation result is passed to 添加, which drops it if blank.
    /// </summary>
    private static void 添加全部语言译文(Action<string> 添加, string 词条)
    {
        if (添加 == null || string.IsNullOrWhiteSpace(词条))
        {
            return;
        }

        I2.Loc.TermData 词条数据 = I2.Loc.LocalizationManager.GetTermData(词条);
        if (词条数据 == null || 词条数据.Languages == null)
        {
            添加(I2.Loc.LocalizationManager.GetTranslation(词条));
            return;
        }

        for (int i = 0; i < 词条数据.Languages.Length; i++)
        {
            string 译文 = 词条数据.GetTranslation(i);
            if (!string.IsNullOrWhiteSpace(译文))
            {
                添加(译文);
            }
        }
    }

    /// <summary>
    /// For each core stat that the equipment holds as a prefab-inherent attribute, this adds
    /// translations of its panel and plain-name terms, so searching for a stat name finds items
    /// whose base stats include it.
    /// </summary>
    private static void 添加固有核心搜索文本(EquipBase 装备, Action<string> 添加, Action<string> 添加本地化候选)
    {
        void 添加核心(EquipBase.属性类型 类型, string[] 词条)
        {
            if (!装备.属性是否为预制体固有(类型) || 词条 == null)
            {
                return;
            }
            for (int i = 0; i < 词条.Length; i++)
            {
                添加本地化候选(词条[i]);
            }
        }

        if (装备 == null || 添加 == null || 添加本地化候选 == null)
        {
            return;
        }

        添加核心(EquipBase.属性类型.物理伤害, new[] { "角色面板_物理攻击", "物理攻击", "物理伤害" });
        添加核心(EquipBase.属性类型.魔法伤害, new[] { "角色面板_魔法攻击", "魔法攻击", "魔法伤害" });
        添加核心(EquipBase.属性类型.防御, new[] { "角色面板_防御", "防御" });
        添加核心(EquipBase.属性类型.移动速度, new[] { "角色面板_移动速度", "移动速度" });
        添加核心(EquipBase.属性类型.暴击概率, new[] { "角色面板_暴击率", "暴击率", "暴击概率" });
        添加核心(EquipBase.属性类型.暴击伤害, new[] { "角色面板_暴击伤害", "暴击伤害" });
        添加核心(EquipBase.属性类型.闪避率, new[] { "角色面板_闪避率", "闪避率" });
        添加核心(EquipBase.属性类型.火焰掌握, new[] { "角色面板_火焰掌握", "火焰掌握" });
        添加核心(EquipBase.属性类型.冰霜掌握, new[] { "角色面板_冰霜掌握", "冰霜掌握" });
        添加核心(EquipBase.属性类型.神圣掌握, new[] { "角色面板_神圣掌握", "神圣掌握" });
        添加核心(EquipBase.属性类型.黑暗掌握, new[] { "角色面板_黑暗掌握", "黑暗掌握" });
        添加核心(EquipBase.属性类型.雷电掌握, new[] { "角色面板_雷电掌握", "雷电掌握" });
        添加核心(EquipBase.属性类型.毒掌握, new[] { "角色面板_毒掌握", "毒掌握" });
        添加核心(EquipBase.属性类型.宠物掌握, new[] { "角色面板_宠物掌握", "宠物掌握" });
        添加核心(EquipBase.属性类型.吸血, new[] { "角色面板_吸血", "吸血" });
        添加核心(EquipBase.属性类型.反弹伤害, new[] { "角色面板_反弹伤害", "反弹伤害" });
        添加核心(EquipBase.属性类型.hp, new[] { "通用_生命值", "生命值", "生命" });
        添加核心(EquipBase.属性类型.hp回复, new[] { "通用描述_生命回复", "生命回复" });
        添加核心(EquipBase.属性类型.mp, new[] { "通用_魔法值", "魔法值", "魔力" });
        添加核心(EquipBase.属性类型.mp回复, new[] { "通用描述_魔法回复", "魔法回复" });
        添加核心(EquipBase.属性类型.冷却缩减, new[] { "角色面板_冷却缩减", "冷却缩减" });
    }

    /// <summary>
    /// Descriptions count as stale when the full description is blank, or when affixes exist but
    /// the weapon affix table is blank. They also count as stale when the gem text is blank while
    /// any of the seven gem slots is filled. Non-blank gem text returns false before the slots are
    /// checked.
    /// </summary>
    private static bool 需要刷新装备搜索描述(EquipBase 装备)
    {
        if (装备 == null)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(装备.完整描述))
        {
            return true;
        }
        if (装备.词条列表 != null && 装备.词条列表.Count > 0 && string.IsNullOrWhiteSpace(装备.武器词条表))
        {
            return true;
        }
        if (!string.IsNullOrWhiteSpace(装备.宝石描述表))
        {
            return false;
        }
        // Example: the full description is set, there are no affixes, slot 3 holds a gem and the
        // gem text is empty, so the result is true.
        return 装备.镶嵌宝石1 != null ||
               装备.镶嵌宝石2 != null ||
               装备.镶嵌宝石3 != null ||
               装备.镶嵌宝石4 != null ||
               装备.镶嵌宝石5 != null ||
               装备.镶嵌宝石6 != null ||
               装备.镶嵌宝石7 != null;
    }

    private static void 添加适配职业搜索文本(System.Collections.Generic.List<character.职业> 职业列表, Action<string> 添加, Action<string> 添加本地化候选)
    {
        if (添加 == null)
        {
            return;
        }
        // A null or empty list means the item suits every job. It adds the generic words, the
        // 职业_通用 term, and the name and 职业_ term of every enum value.
        if (职业列表 == null || 职业列表.Count == 0)
        {
            添加("通用");
            添加("全职业");
            if (添加本地化候选 != null)
            {
                添加本地化候选("职业_通用");
            }
            foreach (object 值 in Enum.GetValues(typeof(character.职业)))
            {
                添加单个职业搜索文本((character.职业)值, 添加, 添加本地化候选);
            }
            return;
        }
        for (int i = 0; i < 职业列表.Count; i++)
        {
            添加单个职业搜索文本(职业列表[i], 添加, 添加本地化候选);
        }
    }

    private static void 添加单个职业搜索文本(character.职业 职业, Action<string> 添加, Action<string> 添加本地化候选)
    {
        // Adds both the raw enum name and the translations of the "职业_" + name term.
        string 职业名 = 职业.ToString();
        if (添加 != null)
        {
            添加(职业名);
        }
        if (添加本地化候选 != null)
        {
            添加本地化候选("职业_" + 职业名);
        }
    }

    /// <summary>
    /// Adds the component's type name and then reads public and non-public instance fields of
    /// string, enum, int, long, float or double type. The filtered FieldInfo array is cached per
    /// type in 筛选搜索字段缓存, so the reflection filtering runs once per type.
    /// </summary>
    private static void 添加组件可搜索字段(Component 组件, Action<string> 添加, Action<string> 添加本地化候选)
    {
        if (组件 == null || 添加 == null || 添加本地化候选 == null)
        {
            return;
        }

        Type 类型 = 组件.GetType();
        添加(类型.Name);

        if (!筛选搜索字段缓存.TryGetValue(类型, out System.Reflection.FieldInfo[] 字段列表))
        {
            字段列表 = 类型
                .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(字段 =>
                    字段.FieldType == typeof(string) ||
                    字段.FieldType.IsEnum ||
                    字段.FieldType == typeof(int) ||
                    字段.FieldType == typeof(float) ||
                    字段.FieldType == typeof(double) ||
                    字段.FieldType == typeof(long))
                .ToArray();
            筛选搜索字段缓存[类型] = 字段列表;
        }

        foreach (System.Reflection.FieldInfo 字段 in 字段列表)
        {
            if (字段 == null)
            {
                continue;
            }

            Type 字段类型 = 字段.FieldType;
            if (字段类型 == typeof(string))
            {
                // String fields are treated as localization terms, so their translations are what
                // gets added.
                string 值 = 字段.GetValue(组件) as string;
                添加本地化候选(值);
                continue;
            }

            if (字段类型.IsEnum)
            {
                object 枚举值 = 字段.GetValue(组件);
                if (枚举值 != null)
                {
                    添加(枚举值.ToString());
                }
                continue;
            }

            // Numbers add only the field's name, and only when the absolute value exceeds 0.0001;
            // a field 攻击 = 5 makes "攻击" searchable, while a zero field adds nothing.
            if (字段类型 == typeof(int) || 字段类型 == typeof(float) || 字段类型 == typeof(double) || 字段类型 == typeof(long))
            {
                object 数值 = 字段.GetValue(组件);
                if (数值 != null)
                {
                    double 数值文本 = Convert.ToDouble(数值);
                    if (Math.Abs(数值文本) > 0.0001)
                    {
                        添加(字段.Name);
                    }
                }
            }
        }
    }

    private bool 匹配筛选搜索(GameObject 物品)
    {
        // With no terms, every item passes. Otherwise the search text is rebuilt on each call and
        // every term must appear in it, so ["火焰", "剑"] requires both.
        List<string> 词条列表 = 获取筛选词条列表();
        if (词条列表.Count == 0)
        {
            return true;
        }

        string 搜索文本 = 构建筛选搜索文本(物品);
        if (string.IsNullOrEmpty(搜索文本))
        {
            return false;
        }

        foreach (string 词条 in 词条列表)
        {
            if (!搜索文本.Contains(词条))
            {
                return false;
            }
        }

        return true;
    }

    private bool 匹配筛选条件(GameObject 物品)
    {
        // && short-circuits, so the search text is built only for items already in the selected
        // category.
        return 匹配筛选分类(物品) && 匹配筛选搜索(物品);
    }

    /// <summary>
    /// Real slots are the children of 背包容器 that carry a 仓库格子 without the temporary-extension flag,
    /// kept in sibling order.
    /// </summary>
    public int 获取真实仓库格子数量()
    {
        if (背包容器 == null)
        {
            return 0;
        }

        确保真实仓库格子缓存();
        return 真实仓库格子缓存.Count;
    }

    private bool 是筛选临时扩展格子(Transform 目标)
    {
        if (目标 == null)
        {
            return false;
        }

        仓库格子 格子 = 目标.GetComponent<仓库格子>();
        return 格子 != null && 格子.是筛选临时扩展格子;
    }

    private void 确保真实仓库格子缓存()
    {
        // Once built, the cache is not rescanned while the flag stays true, so slots added later
        // are not picked up. With no container the flag stays false, and a later call retries the
        // scan.
        if (真实仓库格子缓存已初始化)
        {
            return;
        }

        真实仓库格子缓存.Clear();
        if (背包容器 == null)
        {
            return;
        }

        foreach (Transform 背包格子 in 背包容器)
        {
            if (背包格子 == null)
            {
                continue;
            }

            仓库格子 格子 = 背包格子.GetComponent<仓库格子>();
            if (格子 == null || 格子.是筛选临时扩展格子)
            {
                continue;
            }

            真实仓库格子缓存.Add(格子);
        }

        真实仓库格子缓存已初始化 = true;
    }

    public 仓库格子 获取真实仓库格子(int 真实索引)
    {
        if (背包容器 == null || 真实索引 < 0)
        {
            return null;
        }

        确保真实仓库格子缓存();
        if (真实索引 >= 真实仓库格子缓存.Count)
        {
            return null;
        }

        return 真实仓库格子缓存[真实索引];
    }

    public System.Collections.Generic.IEnumerable<仓库格子> 枚举真实仓库格子()
    {
        if (背包容器 == null)
        {
            yield break;
        }

        确保真实仓库格子缓存();
        // Skips entries that were destroyed after caching, since those compare equal to null in
        // Unity.
        foreach (仓库格子 格子 in 真实仓库格子缓存)
        {
            if (格子 != null)
            {
                yield return 格子;
            }
        }
    }

    public int 获取真实仓库格子索引(仓库格子 目标格子)
    {
        if (目标格子 == null || 背包容器 == null)
        {
            return -1;
        }

        确保真实仓库格子缓存();
        // Returns -1 both for unknown slots and for temporary extension slots, which never enter
        // the cache.
        return 真实仓库格子缓存.IndexOf(目标格子);
    }

    private 仓库格子 获取筛选显示格子(int 显示索引, int 真实格子数量)
    {
        if (背包容器 == null || 显示索引 < 0)
        {
            return null;
        }

        // Display indices below the real count map to real slots, and higher ones map into the
        // extension list; with 40 real slots, display index 43 gives extension index 3.
        if (显示索引 < 真实格子数量)
        {
            return 获取真实仓库格子(显示索引);
        }

        int 扩展索引 = 显示索引 - 真实格子数量;
        if (扩展索引 < 0 || 扩展索引 >= 筛选临时扩展格子列表.Count)
        {
            return null;
        }

        GameObject 扩展格子对象 = 筛选临时扩展格子列表[扩展索引];
        if (扩展格子对象 != null)
        {
            // The extension slot is reactivated and made fully visible and clickable each time it
            // is handed out.
            扩展格子对象.SetActive(true);
            CanvasGroup 扩展显示 = 扩展格子对象.GetComponent<CanvasGroup>();
            if (扩展显示 != null)
            {
                扩展显示.alpha = 1f;
                扩展显示.interactable = true;
                扩展显示.blocksRaycasts = true;
            }
        }

        return 扩展格子对象 != null ? 扩展格子对象.GetComponent<仓库格子>() : null;
    }

    private void 清理无效筛选临时扩展格子引用()
    {
        // Walks backwards so removing destroyed entries does not skip any.
        for (int i = 筛选临时扩展格子列表.Count - 1; i >= 0; i--)
        {
            if (筛选临时扩展格子列表[i] == null)
            {
                筛选临时扩展格子列表.RemoveAt(i);
            }
        }
    }

    private 仓库格子 获取筛选临时扩展格子模板()
    {
        if (背包容器 == null)
        {
            return null;
        }
        if (获取真实仓库格子数量() <= 0)
        {
            return null;
        }
        // The first real slot serves as the clone template; with no real slots there is no
        // template.
        return 获取真实仓库格子(0);
    }

    private void 确保筛选临时扩展格子数量(int 需要数量)
    {
        if (需要数量 <= 0)
        {
            return;
        }

        仓库格子 模板 = 获取筛选临时扩展格子模板();
        if (模板 == null)
        {
            return;
        }

        // The list only grows and never shrinks. Each clone is placed last under 背包容器, named with
        // a 1-based ordinal and flagged as an extension, which keeps it out of the real-slot
        // cache. It is then emptied, since cloning copies whatever the template slot held.
        while (筛选临时扩展格子列表.Count < 需要数量)
        {
            GameObject 新对象 = UnityEngine.Object.Instantiate(模板.gameObject, 背包容器);
            新对象.name = string.Format("筛选临时扩展格子_{0}", 筛选临时扩展格子列表.Count + 1);
            新对象.transform.SetAsLastSibling();

            仓库格子 新格子 = 新对象.GetComponent<仓库格子>();
            if (新格子 != null)
            {
                新格子.是筛选临时扩展格子 = true;
                新格子.装备物品 = null;
                新格子.绝对清空格子();
            }

            CanvasGroup 显示 = 新对象.GetComponent<CanvasGroup>();
            if (显示 == null)
            {
                显示 = 新对象.AddComponent<CanvasGroup>();
            }
            显示.alpha = 1f;
            显示.interactable = true;
            显示.blocksRaycasts = true;
            新对象.SetActive(true);
            筛选临时扩展格子列表.Add(新对象);
        }
    }

    private float 获取背包滚动偏移()
    {
        RectTransform 内容 = 背包容器 as RectTransform;
        ScrollRect 滚动 = 内容 != null ? 内容.GetComponentInParent<ScrollRect>(true) : null;
        // Falls back to the ScrollRect's own transform when no viewport is assigned; inactive
        // parents are included in the search.
        RectTransform 视口 = 滚动 != null ? (滚动.viewport != null ? 滚动.viewport : 滚动.transform as RectTransform) : null;
        if (内容 == null || 视口 == null)
        {
            return 0f;
        }

        // Both edges are compared in viewport space; if the content top sits at y = 350 while the
        // viewport top is 200, the offset is 150, and values below zero clamp to 0.
        Vector3 内容顶部 = 视口.InverseTransformPoint(内容.TransformPoint(new Vector3(0f, 内容.rect.yMax, 0f)));
        return Mathf.Max(0f, 内容顶部.y - 视口.rect.yMax);
    }
}
