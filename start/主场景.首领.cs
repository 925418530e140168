using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// The bosses' and the outer domains' pieces of the main scene: the legendary bosses' window on the
/// map with its eight bosses, the outer domains' panel (外域) under the map with its entries, tables
/// and the old gods, its two sub-maps (东方大陆, 诸神黄昏), Eden's prompt, and Eden's manager with its
/// rewards and its windmill.
public static partial class 主场景
{
    static partial void 建首领(层级 h, GamePlay gp, 存档 s)
    {
        地图 图 = h.地图UI.GetComponent<地图>();
        // Monsters (two a wave) and bosses (one) are made as the first map's are, with its monsters'
        // basic attack.
        SkillBase 普攻 = gp.刷怪.精灵之森上[0].GetComponent<Monster>().普攻;
        GameObject 怪(string 名, int 数量 = 1, Type 类 = null)
        {
            GameObject go = 角色(名, character.职业.战士, 普攻, true, 类);
            go.GetComponent<Monster>().数量 = 数量;
            return go;
        }

        // The legendary bosses' window on the map (closed until 地图.点击传奇BOSS): the bosses it
        // offers, a card per boss from the entry prefab (its key cost in the select button), the
        // portal the boss comes through and the "too few keys" hint; the rest under the window.
        GameObject 窗口 = 图.传奇BOSSUI;
        窗口.transform.SetParent(图.transform, false);
        窗口.SetActive(false);
        传奇BOSSUI 传奇 = 窗口.AddComponent<传奇BOSSUI>();
        // The eight bosses, each with its own skills' effect prefabs (blank objects).
        GameObject 传奇怪(string 名, Type 类)
        {
            GameObject go = 怪(名, 1, 类);
            foreach (FieldInfo f in 类.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if (f.FieldType == typeof(GameObject)) f.SetValue(go.GetComponent(类), 放入库(new GameObject(名 + "_" + f.Name)));
            return go;
        }
        传奇.大肌霸龙 = 传奇怪("大肌霸龙", typeof(传奇BOSS_龙));
        传奇.悲伤小丑 = 传奇怪("悲伤小丑", typeof(传奇BOSS_小丑));
        // Their reward sets, as the base class's comment names them.
        传奇.大肌霸龙.GetComponent<传奇BOSS基类>().奖励套装名称Key = "SetName_圣龙宝藏";
        传奇.悲伤小丑.GetComponent<传奇BOSS基类>().奖励套装名称Key = "SetName_小丑的诡计";
        传奇.毒蛛王 = 传奇怪("毒蛛王", typeof(传奇BOSS_毒蛛王));
        传奇.医生 = 传奇怪("医生", typeof(传奇BOSS_医生));
        传奇.深红女爵 = 传奇怪("深红女爵", typeof(传奇BOSS_深红女爵));
        传奇.虚空之主 = 传奇怪("虚空之主", typeof(传奇BOSS_虚空之主));
        传奇.巫女 = 传奇怪("巫女", typeof(传奇BOSS_巫女));
        传奇.恐怖小鹿 = 传奇怪("恐怖小鹿", typeof(传奇BOSS_恐怖小鹿));
        传奇.Boss项目预制体 = 预制<Boss项目UI项>("Boss项目", p => 文本(p.选择按钮.transform, "钥匙")).gameObject;
        传奇.传送门 = gp.刷怪.传送门;
        传奇.提示数量不够 = 子(窗口, "提示数量不够");
        文本(传奇.提示数量不够.transform, "文本").text = "钥匙不足";
        填充(传奇, 窗口.transform);

        // The outer domains' panel, a child of the map named 外域 (the map wakes it and hides it;
        // its entry button, on the map, opens it): the domains' buttons, the tip, the entries that
        // the map's info card shows, the old gods' graveyard; the law's text on the battle screen.
        GameObject 面板 = 子(图.gameObject, "外域");
        面板.SetActive(false);
        外域管理 外域 = 面板.AddComponent<外域管理>();
        外域.外域按钮 = 子(图.gameObject, "外域按钮").AddComponent<Button>();
        外域.外域提示框 = 子(面板, "外域提示框");
        外域.外域提示文本 = 文本(外域.外域提示框.transform, "外域提示文本");
        Button 按钮(string 名) => 子(面板, 名).AddComponent<Button>();
        外域.返回地球按钮 = 按钮("返回地球按钮");
        外域.创世塔按钮 = 按钮("创世塔按钮");
        外域.法则神殿按钮 = 按钮("法则神殿按钮");
        外域.古神墓地按钮 = 按钮("古神墓地按钮");
        外域.伊甸园按钮 = 按钮("伊甸园按钮");
        外域.镜世界按钮 = 按钮("镜世界按钮");
        // An entry per domain (named apart from the map's own node of each map).
        关卡信息 关卡(GameObject 父, string 名, 战斗画面.场景 场景)
        {
            关卡信息 信息 = 子(父, 名 + "关卡信息").AddComponent<关卡信息>();
            信息.地图 = 图;
            信息.场景 = 场景;
            return 信息;
        }
        外域.创世塔关卡信息 = 关卡(面板, "创世塔", 战斗画面.场景.创世塔);
        外域.法则神殿关卡信息 = 关卡(面板, "法则神殿", 战斗画面.场景.规则神殿);
        外域.伊甸园关卡信息 = 关卡(面板, "伊甸园", 战斗画面.场景.伊甸园);
        外域.镜世界关卡信息 = 关卡(面板, "镜世界", 战斗画面.场景.镜世界);
        外域.法则描述文本 = 文本(h.战斗画面.transform, "法则描述文本");
        外域.法则描述文本.gameObject.SetActive(false);
        // The domains' monsters, and the tables they fall back to (the last maps' and their boss).
        外域.创世塔怪物.Add(怪("创世守卫", 2));
        外域.法则神殿怪物.Add(怪("法则守卫", 2));
        gp.刷怪.天神塔遗迹.Add(怪("遗迹守卫", 2));
        gp.刷怪.远古竞技场.Add(怪("角斗士", 2));
        gp.刷怪.远古竞技场BOSS表.Add(怪("竞技场之王"));
        // The graveyard: its difficulty buttons (each with its label), and a card per old god (its
        // card button and frame, portrait, name, text and challenge button) holding its boss.
        GameObject 墓地 = 外域.古神墓地BOSS界面 = 子(面板, "古神墓地BOSS界面");
        墓地.SetActive(false);
        外域.古神墓地关闭按钮 = 子(墓地, "关闭").AddComponent<Button>();
        for (int i = 0; i < 外域.古神难度按钮.Length; i++)
        {
            外域.古神难度按钮[i] = 子(墓地, "难度" + (i + 1)).AddComponent<Button>();
            文本(外域.古神难度按钮[i].transform, "难度名");
        }
        外域管理.古神BOSS项 古神(string 名, Type 类)
        {
            GameObject 项 = 子(墓地, 名);
            return new 外域管理.古神BOSS项
            {
                项 = 项,
                项按钮 = 项.AddComponent<Button>(),
                项目底图 = 项.AddComponent<Image>(),
                立绘 = 子(项, "立绘").AddComponent<Image>(),
                名称 = 文本(项.transform, "名称"),
                介绍 = 文本(项.transform, "介绍"),
                挑战按钮 = 子(项, "挑战").AddComponent<Button>(),
                Boss预制体 = 怪(名, 1, 类),
            };
        }
        外域.古神BOSS = new[] { 古神("犹格索托斯", typeof(古神BOSS_犹格索托斯)), 古神("莎布尼古拉丝", typeof(古神BOSS_莎布尼古拉丝)) };
        外域.传送门 = gp.刷怪.传送门;

        // The outer domains' two sub-maps, children of the map beside 外域 (closed until their
        // buttons on the map open them): each its own manager with its tip, and the buttons and
        // entries of its two areas, which ask for their DLC.
        外域管理 子地图(string 名, Func<外域管理, UnityEngine.Events.UnityAction> 打开)
        {
            GameObject 子面板 = 子(图.gameObject, 名);
            子面板.SetActive(false);
            外域管理 管理 = 子面板.AddComponent<外域管理>();
            管理.外域按钮 = 子(图.gameObject, 名 + "按钮").AddComponent<Button>();
            管理.外域按钮.onClick.AddListener(打开(管理));
            管理.外域提示框 = 子(子面板, "外域提示框");
            管理.外域提示文本 = 文本(管理.外域提示框.transform, "外域提示文本");
            return 管理;
        }
        外域管理 东方 = 子地图("东方大陆", m => m.Click_打开东方大陆);
        东方.南天门按钮 = 子(东方.gameObject, "南天门按钮").AddComponent<Button>();
        东方.花果山按钮 = 子(东方.gameObject, "花果山按钮").AddComponent<Button>();
        东方.南天门关卡信息 = 关卡(东方.gameObject, "南天门", 战斗画面.场景.南天门);
        东方.花果山关卡信息 = 关卡(东方.gameObject, "花果山", 战斗画面.场景.花果山);
        外域管理 黄昏 = 子地图("诸神黄昏", m => m.Click_打开诸神黄昏);
        黄昏.彩虹桥按钮 = 子(黄昏.gameObject, "彩虹桥按钮").AddComponent<Button>();
        黄昏.阿斯加德按钮 = 子(黄昏.gameObject, "阿斯加德按钮").AddComponent<Button>();
        黄昏.彩虹桥关卡信息 = 关卡(黄昏.gameObject, "彩虹桥", 战斗画面.场景.彩虹桥);
        黄昏.阿斯加德关卡信息 = 关卡(黄昏.gameObject, "阿斯加德", 战斗画面.场景.阿斯加德);

        // Eden's prompt under the map, which an unlocked Eden's node opens: its buttons 是 and 否,
        // found by name as it wakes, and its question; woken once, then hidden until asked.
        GameObject 伊甸提示 = UI物体("进入伊甸园提示框");
        子(伊甸提示, "是").AddComponent<Button>();
        子(伊甸提示, "否").AddComponent<Button>();
        文本(伊甸提示.transform, "文本").text = "进入伊甸园？";
        伊甸提示.AddComponent<进入伊甸园提示框>();
        伊甸提示.SetActive(false);
        伊甸提示.transform.SetParent(图.transform, false);

        // Eden: its manager with the experience books, and the king's chest (GamePlay's), each an
        // item of the item table, which the save reloads them from.
        造<伊甸园管理>(m =>
        {
            m.低级经验书预制体 = 消耗品<经验书>(gp, "低级经验书", 3).gameObject;
            m.中级经验书预制体 = 消耗品<经验书>(gp, "中级经验书", 4).gameObject;
            经验书 高级 = 消耗品<经验书>(gp, "高级经验书", 5);
            高级.最大提升等级数 = 30;
            m.高级经验书预制体 = 高级.gameObject;
        });
        宝箱base 宝箱 = 消耗品<宝箱base>(gp, "王者宝箱", 7);
        宝箱.等级 = 300;
        gp.王者宝箱 = 宝箱.gameObject;
        // Eden's windmill in its map node's first layer (伊甸园/0/风车), the rewards dropping beneath
        // it, and its bar, whose fill (进度条/进度条) grows toward the next chest.
        GameObject 风车 = 子(子(h.场景层.Find("伊甸园").gameObject, "0"), "风车");
        子(子(风车, "进度条"), "进度条").AddComponent<Image>();
    }
}
