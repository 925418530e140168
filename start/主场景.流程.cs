using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// The flow part's pieces of the main scene: the map panel's nodes and its training dummy with the
/// damage panel, the adventure's challenges and level-up popup, the save slot cards, the exit
/// dialog, the speed button's text, the DPS rows, the boss's health bar, the DLC claim button with
/// the DLC detector, the mode panel's leisure bonus and the wishlist sign.
public static partial class 主场景
{
    static partial void 建流程(层级 h, GamePlay gp, 存档 s)
    {
        // The map panel: a node per map, named by its scene; the info card under the panel, closed
        // until a node is clicked, with the shared difficulty buttons (0 unlocked, 1 selected,
        // 2 locked marks) in its "难度" row, each a Button, and its enter button (hidden while the
        // map is locked).
        地图 图 = h.地图UI.GetComponent<地图>();
        // The panel is closed at load, so its Awake waits for the first open; the scene file holds
        // the drop level table that Awake fills from the map's own code already.
        typeof(地图).GetMethod("应用正式掉落等级关键点内置配置", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(图, null);
        foreach (战斗画面.场景 场景 in Enum.GetValues(typeof(战斗画面.场景)))
        {
            关卡信息 节点 = 子(h.地图UI, 场景.ToString()).AddComponent<关卡信息>();
            节点.地图 = 图;
            节点.场景 = 场景;
        }
        图.关卡信息.transform.SetParent(h.地图UI.transform, false);
        图.关卡信息.SetActive(false);
        图.难度容器.SetParent(子(图.关卡信息, "难度").transform, false);
        UnityEngine.Events.UnityAction[] 难度点击 = { 图.Click难度1, 图.Click难度2, 图.Click难度3, 图.Click难度4, 图.Click难度5, 图.Click难度6 };
        for (int i = 1; i <= 6; i++)
        {
            GameObject 按钮 = 子(图.难度容器.gameObject, "难度" + i);
            按钮.AddComponent<Image>();
            按钮.AddComponent<Button>().onClick.AddListener(难度点击[i - 1]);
            for (int j = 0; j < 3; j++) 子(按钮, "标记" + j);
        }
        图.进入游戏.transform.SetParent(图.关卡信息.transform, false);
        图.进入游戏.AddComponent<Button>().onClick.AddListener(图.Click_进入游戏);

        // The training dummy (its look, body and collider) and its damage panel, a row per hero.
        GameObject 桩 = 放入库(new GameObject("木桩"));
        GameObject 外观 = new GameObject("外观");
        外观.AddComponent<UnityEngine.Rendering.SortingGroup>().transform.SetParent(桩.transform);
        new GameObject("身体").transform.SetParent(外观.transform);
        桩.AddComponent<Rigidbody2D>();
        桩.AddComponent<CapsuleCollider2D>();
        桩.AddComponent<木桩>().level = 1;
        图.木桩 = 桩;
        伤害统计面板 面板 = 图.当前统计面板实例.AddComponent<伤害统计面板>();
        面板.角色伤害统计项预制体 = 预制<角色伤害统计项>("角色伤害统计项").gameObject;
        面板.技能伤害项预制体 = 预制<技能伤害项>("技能伤害项").gameObject;
        填充(面板, 面板.transform);
        图.当前统计面板实例.SetActive(false);

        // The adventure: the challenge bosses, the four challenge items (each with its portrait
        // holder holding a placeholder the portrait replaces), and the level-up popup that
        // GamePlay shows.
        冒险UI 冒险 = s.冒险ui;
        SkillBase 普攻 = gp.刷怪.精灵之森BOSS表[0].GetComponent<character>().普攻;
        foreach (string 名 in new[] { "哥布林王", "骷髅骑士", "沼泽巨魔" })
            冒险.敌人立绘表.Add(角色(名, character.职业.战士, 普攻, true));
        冒险.挑战容器.SetParent(冒险.transform, false);
        for (int i = 0; i < 4; i++)
        {
            GameObject 项 = 子(冒险.挑战容器.gameObject, "挑战" + (i + 1));
            项.AddComponent<Image>();
            项.AddComponent<Button>();
            挑战BOSS 挑战 = 项.AddComponent<挑战BOSS>();
            填充(挑战, 项.transform);
            new GameObject("立绘").transform.SetParent(挑战.立绘容器);
        }
        填充(冒险.单独提示升级.AddComponent<单独升级提示>(), 冒险.单独提示升级.transform);
        冒险.单独提示升级.SetActive(false);
        gp.单独提示升级 = 冒险.单独提示升级;

        // The save slot cards: per slot, 0 the empty face, 1 the full face (1 the level, 2 the
        // name, 4 the portrait holder).
        s.存档容器 = h.存档容器.transform;
        for (int i = 0; i < 3; i++)
        {
            GameObject 卡 = 子(h.存档容器, "存档卡" + i);
            子(卡, "空");
            GameObject 满 = 子(卡, "满");
            子(满, "底");
            文本(满.transform, "等级");
            文本(满.transform, "名称");
            子(满, "框");
            子(满, "立绘");
        }

        // The quest panel in the hub's main canvas (the object of its canvas scaler), moved by a
        // right-button drag (its 拖拽UI).
        h.主画布缩放器.gameObject.AddComponent<Canvas>();
        h.任务UI.transform.SetParent(h.主画布缩放器.transform, false);
        h.任务UI.AddComponent<拖拽UI>();

        挂<退出UI>(h.退出UI);
        // The speed button: its Button and its text.
        s.控件.速度按钮.AddComponent<Button>();
        文本(s.控件.速度按钮.transform, "速度文本");
        // The hub's hover tooltips, in the hub's tooltip box (its text in its first child): the speed
        // button's hint while it is locked (控件 sets its term), the gold's and diamonds' full figures.
        文本(h.介绍提示框.transform, "文本");
        h.介绍提示框.SetActive(false);
        s.控件.速度按钮.AddComponent<资料介绍提示框>();
        h.金币金额.gameObject.AddComponent<货币提示框>();
        h.钻石金额.gameObject.AddComponent<货币提示框>().类型 = 货币提示框.货币类型.钻石;

        // The DPS panel, closed until its icon is clicked: a row per hero (0 name, 1 class,
        // 2 damage).
        DPS统计 统计 = gp.dpsUI.AddComponent<DPS统计>();
        统计.容器 = 子(gp.dpsUI, "容器").transform;
        for (int i = 0; i < 5; i++)
        {
            Transform 行 = 子(统计.容器.gameObject, "行" + i).transform;
            文本(行, "名字");
            文本(行, "职业");
            文本(行, "伤害");
        }
        gp.dpsUI.SetActive(false);

        // The boss's health bar, hidden until a boss comes (Monster shows it): its fill, its
        // health text and the boss's name.
        血条 条 = gp.血条.AddComponent<血条>();
        条.图片 = 子(gp.血条, "填充").AddComponent<Image>();
        条.生命数字 = 文本(gp.血条.transform, "BOSS生命");
        条.名字 = 文本(gp.血条.transform, "BOSS名字");
        gp.血条.SetActive(false);

        // The supporter pack's claim button, in the settings panel, with its status text.
        GameObject 领取 = 子(h.设置UI, "DLC奖励领取");
        领取.AddComponent<Image>();
        领取.AddComponent<Button>();
        DLC奖励领取按钮 领取按钮 = 领取.AddComponent<DLC奖励领取按钮>();
        领取按钮.DLCAppId = 增强SteamDLC检测器.支持者包DLCAppId;
        领取按钮.DLC诊断文本 = 文本(领取.transform, "DLC状态");
        // The DLC detector that the claim asks (its Awake sets Instance).
        造<增强SteamDLC检测器>();
        // The pack's gear in the drop config's DLC fields and the game's gear tables (blank).
        装备管理 装备表 = UnityEngine.Object.FindObjectOfType<装备管理>(true);
        foreach (var (名, 表) in new[] { ("探险者头盔", 装备表.头盔), ("探险者衣服", 装备表.衣服), ("探险者裤子", 装备表.裤子), ("探险者手套", 装备表.护手),
            ("探险者鞋子", 装备表.靴子), ("旅者之剑", 装备表.剑), ("命运骰子", 装备表.饰品) })
        {
            EquipBase 装备 = 放入库(new GameObject(名)).AddComponent<EquipBase>();
            装备.装备名字 = 名;
            if (名.StartsWith("探险者")) 装备.套装 = EquipBase.装备套装.探险者;
            表.Add(装备);
            typeof(装备掉率配置).GetField("DLC_" + 名).SetValue(gp.掉率配置, 装备.gameObject);
        }

        // The mode panel opens only for a new save (存档.新建存档 → 初始化并检查一次); leisure mode
        // grants its bonus once, before the floor of 100,000 gold and diamonds that both modes get.
        s.新建存档模式选择面板.面板根.SetActive(false);
        s.新建存档模式选择面板.旧补偿面板.补偿金币 = 200000;
        s.新建存档模式选择面板.旧补偿面板.补偿钻石 = 200000;

        // The wishlist sign on its anchor in the hub, on the battle screen (the claim is the loaded
        // save's, so the sign refreshes as a game opens): the sign, and its button, hidden once claimed.
        h.木牌锚点.transform.SetParent(h.战斗画面.transform, false);
        奖励木牌 木牌 = 挂<奖励木牌>(h.木牌锚点);
        木牌.木牌.transform.SetParent(h.木牌锚点.transform, false);
        木牌.按钮.transform.SetParent(木牌.木牌.transform, false);
        木牌.按钮.AddComponent<Button>().onClick.AddListener(木牌.Click_点击木牌);
    }
}
