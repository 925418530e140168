using UnityEngine;
using UnityEngine.UI;
using 家园系统;

/// The home (家园系统): the manager under the hub's home panel, which it keeps open and moves on and
/// off screen; on the manager's object the home's bag and the breeding, its scroll view holding the
/// building slots, the fields, the breeding ground and the sea with the fishing; the panels with
/// their scripts, the slot and fish prefabs and the scene's configs (the plants come from the
/// config asset, `Resources/家园配置.json`).
public static partial class 主场景
{
    static partial void 建家园(层级 h, GamePlay gp, 存档 s)
    {
        // The panel rests off screen: where the scene left it is the manager's hidden place.
        h.家园UI.GetComponent<RectTransform>().anchoredPosition = new Vector2(-4000f, 0f);
        GameObject 主体 = 子(h.家园UI, "家园管理器");
        家园管理器 m = 主体.AddComponent<家园管理器>();
        ScrollRect 滚动 = 主体.AddComponent<ScrollRect>();
        滚动.viewport = 子(主体, "Viewport").GetComponent<RectTransform>();
        滚动.content = 子(滚动.viewport.gameObject, "Content").GetComponent<RectTransform>();
        GameObject 内容 = 滚动.content.gameObject;
        m.滚动视图 = 滚动;
        m.建筑容器 = 子(内容, "建筑容器").transform;
        m.种田容器 = 子(内容, "种田容器").transform;
        m.海洋容器 = 区域(内容, "海洋容器");
        m.海洋容器.gameObject.AddComponent<捕鱼管理器>();
        // The breeding ground, where the breeding finds its parts by name: the animals' range, the
        // fed fruits' layer, the seller's buy button, the pen's size and its enlarge button.
        GameObject 养殖 = 子(内容, "养殖范围");
        m.养殖容器 = 养殖.transform;
        区域(养殖, "行动范围");
        子(养殖, "果实投喂层");
        // The animals' products in the item table, under the names the breeding gives their prefabs,
        // each named by its term, which the home's bag shows.
        foreach (string 产物 in new[] { "鸡蛋", "鸭蛋", "猪蛋", "羊毛", "牛奶" })
            物品<家园物品>(gp, 产物, 1, g => g.物品名字 = "家园_产物_" + 产物);
        按钮(子(养殖, "购买NPC"), "购买按钮");
        文本(养殖.transform, "容量文本");
        文本(按钮(养殖, "扩容按钮").transform, "扩容费用文本");
        // The draw: three offers, each its name, its description and its buy button with its label;
        // the refresh button with its label and its cost (the last text).
        GameObject 抽动物 = 子(主体, "抽动物");
        for (int i = 0; i < 3; i++)
        {
            GameObject 项 = 子(抽动物, "抽取项" + i);
            文本(项.transform, "名称");
            文本(项.transform, "动物描述");
            带字按钮(项, "购买");
        }
        文本(带字按钮(抽动物, "刷新").transform, "费用");
        抽动物.SetActive(false);
        // An animal's info box (a right click on it): its name, quality, description, portrait
        // holder, sell and close buttons; inside it the sale's confirmation with its title, text
        // and buttons.
        GameObject 属性框 = 子(主体, "动物属性框");
        foreach (string 名 in new[] { "名称", "品质", "动物描述" }) 文本(属性框.transform, 名);
        子(属性框, "立绘容器");
        GameObject 出售确认 = 子(属性框, "出售确认面板");
        foreach (string 名 in new[] { "标题", "描述" }) 文本(出售确认.transform, 名);
        带字按钮(属性框, "出售");
        带字按钮(属性框, "取消");
        带字按钮(出售确认, "确认");
        带字按钮(出售确认, "取消");
        属性框.SetActive(false);
        // The fields' tooltip: its script binds it to the fields as it wakes, then hides it.
        种植槽Tooltip初始化器 田提示 = 子(主体, "种植槽Tooltip").AddComponent<种植槽Tooltip初始化器>();
        田提示.图标节点 = 子(田提示.gameObject, "图标").AddComponent<Image>();
        田提示.名称节点 = 文本(田提示.transform, "名称");
        田提示.状态节点 = 文本(田提示.transform, "状态");
        田提示.产出节点 = 文本(田提示.transform, "产出");
        田提示.家园币节点 = 文本(田提示.transform, "家园币");

        m.建筑槽预制体 = 预制<建筑槽>("建筑槽").gameObject;
        m.种植槽预制体 = 预制<种植槽>("种植槽").gameObject;
        m.鱼预制体 = 预制<鱼行为>("鱼").gameObject;
        // A building or plant card: its button, icon, name and description.
        GameObject 卡片(string 名)
        {
            GameObject 卡 = 预制<Button>(名).gameObject;
            卡.AddComponent<Image>();
            子(卡, "图标").AddComponent<Image>();
            文本(卡.transform, "名称");
            文本(卡.transform, "内容");
            return 卡;
        }
        m.建筑选择面板 = 面板<建筑选择UI>(主体, "建筑选择面板", 选 => 选.建筑项模板 = 卡片("建筑项"));
        m.植物选择面板 = 面板<植物选择UI>(主体, "植物选择面板", 选 => 选.植物项模板 = 卡片("植物项"));
        m.建筑管理面板 = 面板<建筑信息>(主体, "建筑管理面板", 建筑信息面板);
        m.兑换面板 = 面板<兑换面板UI>(主体, "兑换面板");
        // The old version's compensation: its title, text, amount and claim button under 主体.
        m.旧版补偿面板 = 面板<旧版补偿UI>(主体, "旧版补偿面板", 补 =>
        {
            GameObject 框 = 子(补.gameObject, "主体");
            文本(框.transform, "标题");
            文本(框.transform, "说明");
            补.补偿数额文本 = 文本(框.transform, "补偿数额");
            补.领取按钮 = 带字按钮(框, "领取补偿按钮");
        });
        家园面板(m, 主体);
        // Each other unset reference of the manager: an object under it.
        填充(m, 主体.transform);
        m.捕鱼天赋面板.SetActive(false);
        m.海域选择面板.SetActive(false);
        m.一键铲除确认弹窗.SetActive(false);
        m.当前版本开放种植功能 = true;
        m.当前版本开放养殖功能 = true;
        // The code's six seas (家园本地化.海域名称: sea01..sea06), each opening at the levels the code
        // keeps them to (规范化海域解锁等级: 50 the second, 10 more each after), its fish better.
        string[] 海域 = { "初始海域", "清溪海域", "深蓝海域", "风暴海域", "极寒海域", "深渊海域" };
        for (int i = 0; i < 海域.Length; i++)
            m.海域配置列表.Add(new 海域配置 { ID = "sea0" + (i + 1), 名称 = 海域[i], 解锁冒险等级 = i == 0 ? 1 : 40 + 10 * i, 鱼类品质系数 = i + 1 });
        // The buildings the code names (家园本地化.英文建筑名映射: the English ID, the Chinese name): an
        // output building pays each minute with a resident (the tent: its chosen expedition's, with
        // none chosen the first's, 精灵之森's gold), a buff building raises its residents' stat (the
        // hut the pets, the shack the 情绪价值 cap); 英雄公寓 has no function, 魅魔会所 makes 情绪价值.
        foreach (var (ID, 名称, 增益, 产出, 值) in new[]
        {
            ("Cactus", "仙人掌", 增益属性枚举.生命回复, 建筑产出类型.无, 0),
            ("ADV's Guild", "冒险者公会", 增益属性枚举.无, 建筑产出类型.简历, 2),
            ("Ice Tree", "冰之树", 增益属性枚举.冰霜掌握, 建筑产出类型.无, 0),
            ("Icicle", "冰锥", 增益属性枚举.暴击概率, 建筑产出类型.无, 0),
            ("Assassin Statue", "刺客之王像", 增益属性枚举.暴击伤害, 建筑产出类型.无, 0),
            ("Blackstone", "黑石", 增益属性枚举.防御, 建筑产出类型.无, 0),
            ("Demon Statue", "恶魔像", 增益属性枚举.黑暗掌握, 建筑产出类型.无, 0),
            ("Food Stall", "美食摊", 增益属性枚举.无, 建筑产出类型.金币, 100),
            ("Phoenix Tree", "凤凰树", 增益属性枚举.火焰掌握, 建筑产出类型.无, 0),
            ("Well", "水井", 增益属性枚举.无, 建筑产出类型.水, 10),
            ("Goddess Statue", "女神像", 增益属性枚举.神圣掌握, 建筑产出类型.无, 0),
            ("Soulstone", "大灵魂石", 增益属性枚举.无, 建筑产出类型.灵魂石, 100),
            ("Lava", "熔岩", 增益属性枚举.火焰掌握, 建筑产出类型.无, 0),
            ("Love Shack", "爱心小屋", 增益属性枚举.情绪价值上限, 建筑产出类型.无, 0),
            ("Minotaur Statue", "牛头人像", 增益属性枚举.物理攻击, 建筑产出类型.无, 0),
            ("Beast Hut", "驯兽小屋", 增益属性枚举.宠物数量, 建筑产出类型.无, 2),
            ("Farm", "农田", 增益属性枚举.无, 建筑产出类型.树枝, 10),
            ("Magic Tree", "魔法树", 增益属性枚举.魔法攻击, 建筑产出类型.无, 0),
            ("Hero's Apt", "英雄公寓", 增益属性枚举.无, 建筑产出类型.无, 0),
            ("Expedition Tent", "远征营帐", 增益属性枚举.无, 建筑产出类型.金币, 200),
            ("Forge", "锻造炉", 增益属性枚举.无, 建筑产出类型.废料, 10),
            ("Windrock", "风岩", 增益属性枚举.移动速度, 建筑产出类型.无, 0),
            ("Fish Pond", "鱼塘", 增益属性枚举.无, 建筑产出类型.金币, 100),
            ("Succubus Club", "魅魔会所", 增益属性枚举.无, 建筑产出类型.情绪价值, 2),
            ("Lonely Snowman", "孤独雪人", 增益属性枚举.冰霜掌握, 建筑产出类型.无, 0)
        })
        {
            bool 产出类 = 产出 != 建筑产出类型.无;
            m.建筑配置列表.Add(new 建筑配置
            {
                ID = ID, 名称 = 名称, 类型 = 产出类 ? 建筑类型枚举.产出 : 增益 != 增益属性枚举.无 ? 建筑类型枚举.增益 : 建筑类型枚举.其他,
                产出类型 = 产出, 增益属性 = 增益, 整数增益or产出 = 值, 升级_整数增益or产出 = 值 / 2, 产出间隔时间 = 产出类 ? 1 : 0,
                修建金币 = 产出类 ? 500 : 800, 修建木材数量 = 产出类 ? 10 : 20, 升级金币 = 产出类 ? 1000 : 1600, 升级木材数量 = 产出类 ? 20 : 40
            });
        }

        // The home's toasts: a template with its text, shown in its container.
        家园提示 提示 = 子(主体, "家园提示").AddComponent<家园提示>();
        提示.提示容器 = 提示.transform;
        提示.提示项模板 = 预制<Image>("提示项").gameObject;
        文本(提示.提示项模板.transform, "提示");
        // The bottom bar: talents, harvest all, exchange, seas, the bag.
        GameObject 底栏 = 子(主体, "底部功能栏");
        foreach (string 名 in new[] { "天赋", "一键收获", "兑换", "海域", "仓库" }) 子(底栏, 名).AddComponent<Button>();
        底栏.AddComponent<底部功能栏>();
        // The home's bag: its panel with the cells' content and its selling area.
        家园背包管理器 包 = 主体.AddComponent<家园背包管理器>();
        包.背包面板 = 子(主体, "家园背包");
        包.背包内容容器 = 子(包.背包面板, "Content").transform;
        包.出售操作区 = 子(包.背包面板, "出售操作区");
        包.家园物品项预制体 = 预制<Image>("家园物品项").gameObject;
        填充(包, 包.出售操作区.transform);
        主体.AddComponent<养殖管理器>();

        // Feeding: the fed fruits' layer covers the animals' range, so a fruit lands where the
        // pointer clicks in it; the bottom bar sits below the range, so a click on its buttons
        // (the bag's, which chooses the fruit) puts none there.
        ((RectTransform)养殖.transform.Find("果实投喂层")).sizeDelta = ((RectTransform)养殖.transform.Find("行动范围")).sizeDelta;
        底栏.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -300f);
        // The bag's panel, the breeding ground (the seller's and the enlarge buttons), the draw, the
        // animal's box and the shovel-all popup are each a canvas of its own, whose raycaster the
        // home asks, so that a click on their buttons puts no fruit there; the bag sits in the
        // range's lower part, below the feeding.
        foreach (GameObject 画布 in new[] { 包.背包面板, 养殖, 抽动物, 属性框, m.一键铲除确认弹窗 })
        {
            画布.AddComponent<Canvas>();
            画布.AddComponent<GraphicRaycaster>();
        }
        包.背包面板.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -150f);
        // The seller and the enlarge button stand in the range's upper corners, clear of the feeding.
        ((RectTransform)养殖.transform.Find("购买NPC")).anchoredPosition = new Vector2(-500f, 150f);
        ((RectTransform)养殖.transform.Find("扩容按钮")).anchoredPosition = new Vector2(500f, 150f);
    }

    /// The building panel (建筑信息): its first child the frame that slides up while the heroes are
    /// listed; the four resident slots (入驻角色项: the hero's face or the empty one, a portrait holder,
    /// name, level and class) under 入住容器; the hero row prefab (入住选择角色项) that fills the list;
    /// under the expedition panel the tent's expeditions (远征选择项 with its image, its label the
    /// first child), unlocked one a level: a map, what it brings each round, and what a level adds.
    static void 建筑信息面板(建筑信息 信息)
    {
        子(信息.gameObject, "框");
        信息.入住容器 = 子(信息.gameObject, "入住容器").transform;
        for (int i = 0; i < 4; i++)
        {
            入驻角色项 项 = 子(信息.入住容器.gameObject, "入驻" + i).AddComponent<入驻角色项>();
            填充(项, 项.transform);
            项.建筑信息UI = 信息;
        }
        信息.入住_选择_角色项 = 预制<入住选择角色项>("入住选择角色项").gameObject;
        信息.选择远征UI = 子(信息.gameObject, "选择远征");
        信息.远征容器 = 子(信息.选择远征UI, "远征容器").transform;
        foreach (var (场景, 产出, 值, 升级) in new[] { (战斗画面.场景.精灵之森, 建筑项.产出类型.金币, 200, 100),
            (战斗画面.场景.旧镇, 建筑项.产出类型.钻石, 5, 2), (战斗画面.场景.女妖花园, 建筑项.产出类型.树枝, 10, 5) })
        {
            GameObject go = 子(信息.远征容器.gameObject, 场景.ToString());
            go.AddComponent<Image>();
            文本(go.transform, "名称");
            远征选择项 项 = go.AddComponent<远征选择项>();
            项.场景 = 场景;
            项.产出 = 产出;
            项.产出值 = 值;
            项.升级值 = 升级;
        }
    }

    /// The bottom bar's panels: the fishing talent tree (天赋树UI; under Scroll/Viewport/Content, as
    /// its prefab holds them, its nodes, named by their ids, from one blank node prefab: an image
    /// with its name); the sea choice (海域选择UI; its list under 卡片滚动区/Viewport, where the code
    /// looks, a card a sea from the card prefab with its name, quality and unlock texts); the
    /// shovel-all popup with its two buttons.
    static void 家园面板(家园管理器 m, GameObject 主体)
    {
        GameObject 节点 = 预制<Image>("捕鱼天赋节点").gameObject;
        文本(节点.transform, "名称");
        m.捕鱼天赋面板 = 面板<天赋树UI>(主体, "捕鱼天赋面板", t =>
        {
            t.小型节点预制体 = t.显著节点预制体 = t.基石节点预制体 = 节点;
            GameObject 滚动 = 子(t.gameObject, "Scroll"), 内容 = 子(子(滚动, "Viewport"), "Content");
            t.滚动视图 = 滚动.AddComponent<ScrollRect>();
            t.滚动视图.content = 内容.GetComponent<RectTransform>();
            t.节点容器 = 子(内容, "节点容器").GetComponent<RectTransform>();
            t.连线容器 = 子(内容, "连线容器").GetComponent<RectTransform>();
        });
        m.海域选择面板 = 面板<海域选择UI>(主体, "海域选择面板", 选 =>
        {
            选.海域列表容器 = 子(子(子(选.gameObject, "卡片滚动区"), "Viewport"), "海域列表容器").transform;
            GameObject 卡 = 预制<Button>("海域项").gameObject;
            卡.AddComponent<Image>();
            foreach (string 名 in new[] { "名称", "品质文本", "解锁文本" }) 文本(卡.transform, 名);
            选.海域项模板 = 选.海域项模板预制体 = 卡;
        });
        m.一键铲除确认弹窗 = 子(主体, "一键铲除确认弹窗");
        按钮(m.一键铲除确认弹窗, "确认铲除").onClick.AddListener(m.一键铲除_确认);
        按钮(m.一键铲除确认弹窗, "取消铲除").onClick.AddListener(m.一键铲除_取消);
    }

    /// A button with its graphic (an Image, its targetGraphic), which the pointer's raycast meets.
    static Button 按钮(GameObject 父, string 名)
    {
        Button b = 子(父, 名).AddComponent<Button>();
        b.targetGraphic = b.gameObject.AddComponent<Image>();
        return b;
    }

    /// A button with its label.
    static Button 带字按钮(GameObject 父, string 名)
    {
        Button b = 按钮(父, 名);
        文本(b.transform, "文本");
        return b;
    }

    /// A sized area (the sea, the animals' range), where things are placed at random.
    static Transform 区域(GameObject 父, string 名)
    {
        RectTransform rt = 子(父, 名).GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(1200f, 400f);
        return rt;
    }

    /// A closed panel of the home carrying its script, its references under it.
    static GameObject 面板<T>(GameObject 父, string 名, System.Action<T> 设置 = null) where T : Component
    {
        GameObject go = 子(父, 名);
        T c = go.AddComponent<T>();
        设置?.Invoke(c);
        填充(c, go.transform);
        go.SetActive(false);
        return go;
    }
}
