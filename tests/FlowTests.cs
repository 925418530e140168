/*
 * Tests for the main scene's flow: saving and reloading, a new game from the title, settings,
 * quitting, blessings, game speed, shop purchases and items used on a hero. Most tests build the
 * scene directly with 造存档场景 and call its handlers. The others run whole sessions of the start
 * program through 开局, feeding it input lines and matching the text it printed. A restart is
 * simulated by Engine.Reset followed by another build or session, so the second half of a test can
 * read back what the first half saved to the test's data folder.
 */
using System;
using System.Reflection;
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;

/// The flow part's jobs: saving, a new game from the title, settings, quitting, blessings, game
/// speed, the shop (the team's jobs are in FlowTeamTests.cs), and the scene they share.
public partial class FlowTests : GameTest
{
    // ---- the scene the jobs need: the start's builder (start/主场景.cs) builds it as the main
    // scene holds it ----

    /// The main scene: the hub, GamePlay, the title and the save.
    private 存档 造存档场景()
    {
        存档 s = 主场景.建造();
        存档.最近读档完成时间 = -999f; // a fresh start: nothing loaded yet
        // One step runs the new scene's startup. Exceptions raised by it are then dropped, so a
        // later check of Engine.Exceptions sees only what the test itself triggered.
        Engine.Step();
        Engine.Exceptions.Clear();
        return s;
    }

    /// In the game, as a load leaves it: the title closed, the battle screen up.
    private static void 进入战斗(存档 s)
    {
        // Lifts the title state that keeps battle from starting, then shows the battle screen in
        // place of the title. The return-to-title test checks that this state comes back.
        s.设置标题态禁止进入战斗(false, "测试");
        层级.Instance.标题画面.SetActive(false);
        层级.Instance.战斗画面.SetActive(true);
    }

    [Fact]
    public void 存档_写入后重启读回金币与设置()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay.Instance.金币 = 1234;
        GamePlay.Instance.冒险等级 = 7;
        s.设置.屏蔽特效 = true;
        character 阿尔 = 造<character>(c => { c.Cname = "阿尔"; c.level = 5; });
        阿尔.transform.SetParent(层级.Instance.玩家层);
        Goodsbase 药水 = new GameObject("药水").AddComponent<Goodsbase>();
        药水.物品名字 = "药水";
        药水.数量 = 3;
        // The potion goes under GamePlay's first child, which the reload below reads back as the
        // first entry of 玩家库存1, with its count kept as numeber.
        药水.transform.SetParent(GamePlay.Instance.transform.GetChild(0));
        // Opening the quit dialog saves the slot and the shared settings at once.
        s.控件.Click_退出();
        Assert.True(ES3.KeyExists("Save0"));

        // Reset acts as a restart: the saves stay in the data folder while the scene is built
        // anew.
        Engine.Reset();
        s = 造存档场景();
        // The shared settings come back as soon as the scene is built, but slot data waits for a
        // slot to be chosen, so gold is still 0 here.
        Assert.True(s.设置.屏蔽特效);
        Assert.Equal(0, GamePlay.Instance.金币);
        s.Click_存档0();
        // The load completes over the next frames, so three are run before the values are read.
        Engine.Run(3);
        Assert.Equal(1234, GamePlay.Instance.金币);
        Assert.Equal(7, GamePlay.Instance.冒险等级);
        Assert.Equal("阿尔", s.获取当前玩家存档类().玩家区[0].Cname);
        物品存档 读回药水 = s.获取当前玩家存档类().玩家库存1[0];
        Assert.Equal("药水", 读回药水.装备名字);
        Assert.Equal(3, 读回药水.numeber);
    }

    // ---- a new game from the title ----

    [Fact]
    public void 新游戏_标题开始选空槽建角进入精灵之森()
    {
        存档 s = 造存档场景();
        层级 h = 层级.Instance;
        // Gold is set before the new game so that the 0 asserted below shows the new slot starts
        // from nothing rather than keeping it.
        GamePlay.Instance.金币 = 999;
        h.标题画面.GetComponent<标题画面>().Click_开始游戏();
        Assert.True(h.存档容器.activeSelf);

        s.新建存档(0);
        Assert.True(h.标题第二页.activeSelf);
        // The first hero as the title's second page offers it.
        创建角色预制体 卡 = 造招募卡("阿尔", 0);
        卡.Click_创建角色();
        // One frame lets creating the hero finish: it ends up under the player layer, and the
        // title gives way to the battle screen in the 精灵之森 scene.
        Engine.Step();

        Assert.Same(h.玩家层, 卡.角色.transform.parent);
        Assert.False(h.标题画面.activeSelf);
        Assert.True(h.战斗画面.activeSelf);
        Assert.Equal(战斗画面.场景.精灵之森, h.战斗画面.GetComponent<战斗画面>().当前场景);
        Assert.Equal(0, GamePlay.Instance.金币);
        s.控件.Click_退出();
        // The name is read from the file that quitting wrote, not from the live hero.
        Assert.Equal("阿尔", ES3.Load<存档类>("Save0").玩家区[0].Cname);
    }

    // ---- jobs through the start (start/Program.cs), as the player types them ----

    private const string 新游戏 = "标题画面.Click_开始游戏\n存档.新建存档 0\n创建角色预制体#1.Click_创建角色\n";

    /// A session of the start on these input lines (a later one continues the save): what it printed.
    private static string 开局(string 行)
    {
        // The engine is reset at the start of a session rather than at its end, so after 开局
        // returns the test can still inspect GamePlay.Instance and the scene that session left.
        Engine.Reset();
        var 输出 = new System.IO.StringWriter();
        启动.运行(new System.IO.StringReader(行), 输出);
        return 输出.ToString();
    }

    [Fact]
    public void 存档卡_标题列出每个槽的等级与名字()
    {
        开局(新游戏);
        // The hero's name is read from the save, since the test cannot know it beforehand. The
        // second session only opens the title's save list.
        string 名字 = ES3.Load<存档类>("Save0").玩家区[0].Cname;

        string 屏幕 = 开局("标题画面.Click_开始游戏\n");
        Assert.Contains("等级: Lv.1", 屏幕);
        Assert.Contains("名称: " + 名字, 屏幕);
    }

    [Fact]
    public void 名字_英雄与挑战首领取自名表()
    {
        存档 s = 造存档场景();
        层级.Instance.标题画面.GetComponent<标题画面>().Click_开始游戏();
        s.新建存档(0);

        foreach (创建角色预制体 卡 in UnityEngine.Object.FindObjectsOfType<创建角色预制体>())
        {
            character 英雄 = 卡.角色.GetComponent<character>();
            // Each hero's name must be one of the comma-separated entries of the male or female
            // name table, picked by isboy.
            Assert.Contains(英雄.Cname, LocalizationManager.GetTranslation(英雄.isboy ? "男名表" : "女名表").Split(','));
        }
        冒险UI 冒险 = s.冒险ui;
        string[] 首领 = { 冒险.挑战1_名称, 冒险.挑战2_名称, 冒险.挑战3_名称, 冒险.挑战4_名称 };
        // The four challenge bosses must have four different names. Only the first is checked
        // against the enemy name table.
        Assert.Equal(4, new System.Collections.Generic.HashSet<string>(首领).Count);
        Assert.Contains(首领[0], LocalizationManager.GetTranslation("敌人名表").Split(','));
    }

    [Fact]
    public void 存档_启动时完好的主存档不被大得多的旧备份盖掉()
    {
        开局(新游戏);
        存档类 存 = ES3.Load<存档类>("Save0");
        // A backup file is written holding the same save with gold 1, padded with a
        // 200000-character entry so it is much bigger than the main save, which keeps gold 777.
        var 备份 = new ES3Settings("saveback.es3");
        存.金币 = 1;
        ES3.Save("Save0", 存, 备份);
        ES3.Save("填充", new string('x', 200000), 备份);
        存.金币 = 777;
        ES3.Save("Save0", 存);

        开局("标题画面.Click_开始游戏\n存档.Click_存档0\n");
        // Loading slot 0 gives 777, so the intact main save was used even though the backup is
        // larger.
        Assert.Equal(777, GamePlay.Instance.金币);
    }

    [Fact]
    public void 冒险挑战_打赢得钻石_四场全胜升级弹出提示()
    {
        开局(新游戏);
        存档类 存 = ES3.Load<存档类>("Save0");
        角色存档 英雄 = 存.玩家区[0];
        英雄.level = 30;
        英雄.hp = 英雄.maxhp = 5000;
        英雄.最小物理伤害 = 英雄.最小魔法伤害 = 200;
        英雄.最大物理伤害 = 英雄.最大魔法伤害 = 300;
        // With challenges 2 to 4 already won, winning challenge 1 in this session completes all
        // four.
        存.挑战2 = 存.挑战3 = 存.挑战4 = true;
        存.钻石 = 250;
        ES3.Save("Save0", 存);

        string 屏幕 = 开局("标题画面.Click_开始游戏\n存档.Click_存档0\n开始冒险.Click_开始冒险\n控件.Click_掉率\n冒险UI.Click_挑战1\nwait 20\n"
            + "控件.Click_掉率\n冒险UI.Click_点击升级\nwait 3\n");
        Assert.Equal(2, GamePlay.Instance.冒险等级);      // all four won: the first one fought here
        Assert.True(GamePlay.Instance.单独提示升级.activeSelf);
        Assert.Contains("等级上限: 10", 屏幕);             // the popup shows the new level's cap
    }

    [Fact]
    public void 旧镇_场景的怪物来战被打死_掉下旧镇的装备()
    {
        开局(新游戏);
        存档类 存 = ES3.Load<存档类>("Save0");
        存.冒险等级 = 5;                                   // 旧镇 opens at adventure level 5
        角色存档 英雄 = 存.玩家区[0];
        // Damage this high lets the hero kill 旧镇's monsters within the session's waits.
        英雄.最小物理伤害 = 英雄.最小魔法伤害 = 2000;
        英雄.最大物理伤害 = 英雄.最大魔法伤害 = 3000;
        ES3.Save("Save0", 存);

        // The level is chosen on the map panel: the map, 旧镇's level info, the enter button, then
        // the adventure's start.
        string 屏幕 = 开局("标题画面.Click_开始游戏\n存档.Click_存档0\n控件.Click_地图\n关卡信息@旧镇.鼠标点击\nclick 进入游戏\n"
            + "开始冒险.Click_开始冒险\nwait 20\n");
        刷怪管理 刷怪 = GamePlay.Instance.刷怪;
        Assert.Contains("关卡文本: EasyOld Town 2-1", 屏幕);
        Assert.NotEmpty(刷怪.当前刷怪表);
        Assert.Equal(刷怪.旧镇上, 刷怪.当前刷怪表);          // the scene's 旧镇 monsters
        Assert.Matches(@"经验数字: [1-9]\d*/|等级: [2-9]", 屏幕); // killed (or levelled up on the kill)
        Assert.Matches(@"波次文本: Wave [2-5]/5", 屏幕);
        // The first kill drops a weapon of 旧镇's drop pool, which holds its own table's gear, not
        // only the sword and staff that the pool of a map with no gear borrows.
        var 池 = GamePlay.Instance.掉率配置.当前掉落表.ConvertAll(x => x.GetComponent<EquipBase>());
        // The dropped piece is the first EquipBase under the drop layer, inactive ones included,
        // and its name must be in the pool.
        Assert.Contains(层级.Instance.掉落层.GetComponentInChildren<EquipBase>(true).装备名字, 池.ConvertAll(e => e.装备名字));
        Assert.Contains(池, e => e.类型 != EquipBase.装备类型.武器);
    }

    [Fact]
    public void 掉落等级_没开过地图_后面层的装备按地图的掉落表定级()
    {
        开局(新游戏);
        存档类 存 = ES3.Load<存档类>("Save0");
        // Floor 80 is set as the current floor, the forest's record and its highest floor.
        存.当前层数 = 存.精灵之森层数记录[0] = 存.精灵之森最高层数[0] = 80;
        // With auto pickup on, the drops are collected below from GamePlay's first child.
        存.自动拾取装备 = true;
        角色存档 英雄 = 存.玩家区[0];
        英雄.最小物理伤害 = 英雄.最小魔法伤害 = 英雄.最大物理伤害 = 英雄.最大魔法伤害 = 1000000;
        // Hit points this high keep the hero alive through the 120 waits.
        英雄.hp = 英雄.maxhp = 2000000000;
        ES3.Save("Save0", 存);

        // The map panel is never opened: the drops picked up read the table the scene holds in it.
        开局("标题画面.Click_开始游戏\n存档.Click_存档0\n开始冒险.Click_开始冒险\nwait 120\n");
        Assert.True(层级.Instance.地图UI.GetComponent<地图>().尝试查询掉落等级范围(战斗画面.场景.精灵之森, 1, 80, out int 最低, out int 最高));
        EquipBase[] 掉落 = GamePlay.Instance.transform.GetChild(0).GetComponentsInChildren<EquipBase>(true);
        Assert.NotEmpty(掉落);
        // The lower bound is raised to 2 when the table's lowest level is under it: a range of 1
        // to 40 is checked as 2 to 40.
        foreach (EquipBase 件 in 掉落) Assert.InRange(件.等级, Math.Max(2, 最低), 最高);
    }

    [Fact]
    public void 伤害统计_战后每个英雄一行可清空_木桩挨打面板关闭后恢复刷怪()
    {
        // The session opens the damage panel and fights, then opens the map's practice ground,
        // waits, and closes the stats panel.
        string 屏幕 = 开局(新游戏 + "开始冒险.Click_开始冒险\nGamePlay.click_dps图标\nwait 10\n"
            + "控件.Click_地图\n地图.点击演习场\nwait 10\n伤害统计面板.点击关闭\n");
        character 英雄 = 层级.Instance.玩家层.GetChild(0).GetComponent<character>();
        Assert.Contains("名字: " + 英雄.Cname, 屏幕);
        Assert.Matches(@"  伤害: [1-9]", 屏幕);
        Assert.Matches(@"DPS文本: [1-9][\d,]*/s", 屏幕);     // the dummy took hits
        // Closing the stats panel removes the dummy, hides that panel and turns spawning back on.
        Assert.Null(木桩.Instance);
        Assert.False(层级.Instance.地图UI.GetComponent<地图>().当前统计面板实例.activeSelf);
        Assert.True(GamePlay.Instance.刷怪.刷怪开关);

        DPS统计 统计 = GamePlay.Instance.dpsUI.GetComponent<DPS统计>();
        统计.Click_清空();
        // After clearing, the first hero row's third child reads "0".
        Assert.Equal("0", 统计.容器.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void DLC奖励_没有Steam时设置里的领取被拒()
    {
        // The claim is attempted from the settings, and 16 waits let the ownership check answer
        // before the button and save are inspected.
        开局(新游戏 + "控件.Click_设置\nDLC奖励领取按钮.点击领取\nwait 16\n");
        DLC奖励领取按钮 按钮 = 层级.Instance.设置UI.GetComponentInChildren<DLC奖励领取按钮>();
        Assert.True(按钮.gameObject.activeSelf);
        Assert.Contains("最终判定=False", 按钮.DLC诊断文本.text);   // the scene's detector answered: not owned
        Assert.False(ES3.Load<存档类>("Save0").已领取支持者包);
        // Neither the claim flag nor the DLC's compensation ID is written to the save.
        Assert.DoesNotContain("DLC奖励_" + 增强SteamDLC检测器.支持者包DLCAppId, ES3.Load<存档类>("Save0").补偿已领取ID);
    }

    [Fact]
    public void 模式选择_只在新存档出现_休闲模式发一次补偿()
    {
        存档 s = 造存档场景();
        模式选择面板 面板 = s.新建存档模式选择面板;
        // At the title, before any slot is made, the mode panel is hidden.
        Assert.False(面板.面板根.activeSelf);
        层级.Instance.标题画面.GetComponent<标题画面>().Click_开始游戏();
        s.新建存档(0);
        UnityEngine.Object.FindObjectsOfType<创建角色预制体>()[1].Click_创建角色();
        Engine.Run(60);                          // the first saves after the hero is made
        Assert.True(面板.面板根.activeSelf);

        面板.选择休闲模式();
        Assert.Equal(200000, GamePlay.Instance.金币);   // the bonus, above the floor both modes get
        Assert.Equal(200000, GamePlay.Instance.钻石);
        GamePlay.Instance.金币 = 5;
        // A second choice pays nothing: the gold set to 5 stays 5, and the panel closes.
        面板.选择休闲模式();
        Assert.Equal(5, GamePlay.Instance.金币);
        Assert.False(面板.面板根.activeSelf);
    }

    [Fact]
    public void 首领血条_树王出场显示名字与掉血()
    {
        开局(新游戏);
        // A hero of fixed damage: a strong draw killed the boss within one line, its bar seen once.
        存档类 存 = ES3.Load<存档类>("Save0");
        存.玩家区[0].最小物理伤害 = 存.玩家区[0].最小魔法伤害 = 25;
        存.玩家区[0].最大物理伤害 = 存.玩家区[0].最大魔法伤害 = 25;
        ES3.Save("Save0", 存);
        // 40 waits bring the boss on, then 80 single waits give the output many chances to show
        // the boss's bar.
        string 屏幕 = 开局("标题画面.Click_开始游戏\n存档.Click_存档0\n开始冒险.Click_开始冒险\nwait 40\n" + string.Concat(System.Linq.Enumerable.Repeat("wait 1\n", 80)));
        Assert.Matches(@"BOSS名字: \S", 屏幕);
        var 血 = System.Text.RegularExpressions.Regex.Matches(屏幕, @"BOSS生命: ([\d,]+)/");
        Assert.True(血.Count >= 2);
        // Commas are stripped before parsing, so "1,200" becomes 1200. The last HP shown must be
        // below the first.
        Assert.True(long.Parse(血[血.Count - 1].Groups[1].Value.Replace(",", "")) < long.Parse(血[0].Groups[1].Value.Replace(",", "")));
    }

    [Fact]
    public void 愿望单木牌_点一次得一千金币_重启后仍已领取()
    {
        // The first session clicks the wishlist button, then the plank that pays the thousand
        // gold.
        开局(新游戏 + "click 按钮\n奖励木牌.Click_点击木牌\n");
        Assert.Equal(1000, GamePlay.Instance.金币);

        // The second session loads the save, waits two, and tries the same button again.
        string 屏幕 = 开局("标题画面.Click_开始游戏\n存档.Click_存档0\nwait 2\nclick 按钮\n");
        Assert.Contains("? no live object 按钮", 屏幕);      // the loaded save's claim hides the button
        // Gold is still the thousand held in the first session's save.
        Assert.Equal(1000, GamePlay.Instance.金币);
    }

    // ---- settings ----

    [Fact]
    public void 设置_点屏蔽特效_立即存档_重启后仍生效()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        s.设置.Click_屏蔽特效();
        Assert.True(设置UI.特效已屏蔽);

        // The button's own save writes it at once, without waiting for the autosave.
        Assert.True(ES3.Load<系统存档类>("SaveS").屏蔽特效);

        Engine.Reset();
        // 设置UI.特效已屏蔽 is static and outlives Engine.Reset. Clearing it here means that seeing it
        // true below proves loading the settings set it again.
        设置UI.特效已屏蔽 = false;
        s = 造存档场景();
        Assert.True(s.设置.屏蔽特效);
        Assert.True(设置UI.特效已屏蔽);
    }

    [Fact]
    public void 声音_拖BGM音量条即时改播放器音量并记入系统存档()
    {
        存档 s = 造存档场景();
        s.设置.BGM音量控件.value = 0.3f;
        // The slider's value is set first and the drag handler is then called by hand. Both the
        // player's volume and the system save take 0.3, compared to four decimal places.
        s.设置.拖拽BGM音量();
        Assert.Equal(0.3f, 声音.Instance.BGM播放器.volume, 4);
        Assert.Equal(0.3f, s.系统存档.BGM音量, 4);
    }

    [Fact]
    public void 存档_转职界面开着时不写盘()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        // With the class-change screen open, the quit dialog's save is skipped and Save0 never
        // appears.
        层级.Instance.转职UI.SetActive(true);
        s.控件.Click_退出();
        Assert.False(ES3.KeyExists("Save0"));
    }

    [Fact]
    public void 存档_没有角色的槽不能读取()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay.Instance.金币 = 1234;
        // Slot 0 is written with gold but with no hero in the player layer.
        s.控件.Click_退出();
        Assert.True(ES3.KeyExists("Save0"));

        Engine.Reset();
        s = 造存档场景();
        s.Click_存档0();
        // Loading that slot is refused: gold stays 0 and the battle screen stays closed.
        Assert.Equal(0, GamePlay.Instance.金币);
        Assert.False(层级.Instance.战斗画面.activeSelf);
    }

    [Fact]
    public void 存档_读档后保护期内的保存请求不写盘()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        存档.最近读档完成时间 = Time.realtimeSinceStartup; // a load has just finished
        s.设置.Click_屏蔽特效();
        Assert.False(ES3.KeyExists("Save0"));
    }

    [Fact]
    public void 图鉴_有存档系统时解锁排队_退出时写盘()
    {
        造存档场景();
        EquipBase 剑 = new GameObject("剑").AddComponent<EquipBase>();
        剑.装备名字 = "旅者之剑";
        图鉴解锁触发器.触发装备解锁(剑.gameObject);
        Assert.False(ES3.KeyExists("图鉴_已解锁装备")); // queued for the next save

        // At the title no slot is saved on quitting, but the queued writes are.
        Application.Quit();
        // One frame lets the quit run, which writes the queued unlocks.
        Engine.Step();
        Assert.Contains("旅者之剑", ES3.Load<System.Collections.Generic.List<string>>("图鉴_已解锁装备"));
    }

    // ---- quitting ----

    [Fact]
    public void 退出游戏_按钮退出应用并在退出时存档()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        s.控件.Click_退出();                    // opening the dialog saves
        // Frames pass after the dialog's save and only then does gold change, so the 4321 read
        // back can only come from the save made on quitting.
        Engine.Run(70);
        GamePlay.Instance.金币 = 4321;
        退出UI 退出 = 层级.Instance.退出UI.GetComponent<退出UI>();

        退出.Click_退出游戏();
        Engine.Step();

        Assert.True(Engine.HasQuit);
        Assert.Equal(4321, ES3.Load<存档类>("Save0").金币);
    }

    [Fact]
    public void 返回标题_关掉战斗画面回到标题并重置()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        层级 h = 层级.Instance;
        // The recruit panel's container holds three slots, each with the recruit under its second child.
        Transform 容器 = UI物体("容器").transform;
        h.招募UI.GetComponent<招募>().容器 = 容器;
        for (int i = 0; i < 3; i++)
        {
            Transform 格 = UI物体("格" + i).transform;
            格.SetParent(容器);
            UI物体("头").transform.SetParent(格);
            UI物体("位").transform.SetParent(格);
            // Each slot's second child gets a recruit, which returning to the title must remove,
            // as the count below checks.
            UI物体("新角色").transform.SetParent(格.GetChild(1));
        }
        s.控件.Click_退出();
        退出UI 退出 = h.退出UI.GetComponent<退出UI>();
        Engine.Exceptions.Clear();

        退出.Click_返回标题();
        Engine.Step();

        Assert.False(h.战斗画面.activeSelf);
        Assert.True(h.标题画面.activeSelf);
        Assert.False(h.退出UI.activeSelf);
        Assert.Equal(0, 容器.GetChild(0).GetChild(1).childCount);
        // Back at the title, the lock on entering battle is set again.
        Assert.True(s.处于标题态禁止进入战斗(out _));
    }

    // ---- blessings ----

    private 商店商品格 造赐福商品(int 品质, int 金币价格)
    {
        GameObject 卡 = UI物体("火之王赐福");
        卡.AddComponent<UnityEngine.UI.Image>();
        赐福base 赐福 = 卡.AddComponent<赐福base>();
        赐福.赐福 = GamePlay.全局赐福.火之王赐福;
        赐福.数值 = 10;
        // 造商品 fills a blessing item of the given quality and gold price around a 火之王 card of value
        // 10.
        return 造商品(c => { c.是赐福商品 = true; c.赐福预制体 = 卡; c.赐福品质 = 品质; c.金币价格 = 金币价格; });
    }

    [Fact]
    public void 赐福_商店买下生效_到期自动续费扣金币()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay gp = GamePlay.Instance;
        gp.放大卡牌赐福.AddComponent<UnityEngine.UI.Image>();
        gp.金币 = 5000;

        造赐福商品(1, 1000).click_购买();

        Assert.Equal(4000, gp.金币);
        Assert.Equal(GamePlay.全局赐福.火之王赐福, gp.赐福);
        // A quality-1 card of value 10 gives 15 once bought, lasting 1800 with auto-renewal on.
        Assert.Equal(15, gp.赐福数值);
        Assert.True(gp.自动续费赐福);
        Assert.Equal(1800f, gp.赐福剩余时间);

        gp.赐福剩余时间 = 0.001f;
        // One step runs out the time: the blessing renews to 1800 and gold drops from 4000 to
        // 1000.
        Engine.Step();
        Assert.Equal(1800f, gp.赐福剩余时间);
        Assert.Equal(1000, gp.金币);
        Assert.Equal(GamePlay.全局赐福.火之王赐福, gp.赐福);
    }

    [Fact]
    public void 赐福_到期续费金币不足时清除()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay gp = GamePlay.Instance;
        gp.放大卡牌赐福.AddComponent<UnityEngine.UI.Image>();
        gp.金币 = 1000;
        造赐福商品(1, 1000).click_购买();
        Assert.Equal(0, gp.金币);

        gp.赐福剩余时间 = 0.001f;
        // With 0 gold the renewal fails, so the blessing is cleared and its card hidden.
        Engine.Step();
        Assert.Equal(GamePlay.全局赐福.无赐福, gp.赐福);
        Assert.False(gp.卡牌赐福.gameObject.activeSelf);
    }

    // ---- game speed ----

    [Fact]
    public void 速度按钮_按一到三倍循环并改TimeScale()
    {
        控件 k = 造存档场景().控件;
        // Adventure level 100 lets the speed button work, and the next test shows that 99 does
        // not.
        GamePlay.Instance.冒险等级 = 100;
        float 基础步长 = Time.fixedDeltaTime;

        k.Click_速度按钮();
        Assert.Equal(2f, Time.timeScale);
        Assert.Equal("2X", k.速度按钮.GetComponentInChildren<TextMeshProUGUI>().text);
        // The physics step scales with the speed: at 2x it is twice the base, and one engine step
        // advances game time by two frame steps.
        Assert.Equal(基础步长 * 2f, Time.fixedDeltaTime, 5);
        float t0 = Time.time;
        Engine.Step();
        Assert.Equal(Engine.FrameStep * 2f, Time.time - t0, 4);

        k.Click_速度按钮();
        Assert.Equal(3f, Time.timeScale);
        k.Click_速度按钮();
        // Three presses cycle 2x, 3x and back to 1x, which restores the base physics step.
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(基础步长, Time.fixedDeltaTime, 5);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 速度按钮_载入时回到一倍_冒险等级不足100时不变()
    {
        // Speed is set to 3x before the scene is built, and building brings it back to 1x.
        控件.游戏速度控制.应用倍率(3);
        控件 k = 造存档场景().控件;
        GamePlay gp = GamePlay.Instance;
        gp.冒险等级 = 99;
        Assert.Equal(1f, Time.timeScale);
        k.Click_速度按钮();
        Assert.Equal(1f, Time.timeScale);
        // 作弊版 lets the button work below level 100.
        gp.作弊版 = true;
        k.Click_速度按钮();
        Assert.Equal(2f, Time.timeScale);
    }

    // ---- shop ----

    private 商店商品格 造商品(Action<商店商品配置> 设置)
    {
        var cfg = ScriptableObject.CreateInstance<商店商品配置>();
        cfg.name = "测试商品";
        设置(cfg);
        商店商品格 格 = UnityEngine.Object.Instantiate(层级.Instance.商店UI.GetComponent<商店UI>().商品格预制体).GetComponent<商店商品格>();
        格.初始化(cfg, null);
        return 格;
    }

    [Fact]
    public void 商店_余额不足与限购用尽时不成交()
    {
        造存档场景();
        GamePlay gp = GamePlay.Instance;
        gp.钻石 = 10;
        // A price of 11 against 10 diamonds is refused and nothing is charged.
        商店商品格 贵 = 造商品(c => { c.是钻石礼包 = true; c.获得钻石数 = 5; c.钻石价格 = 11; });
        贵.click_购买();
        Assert.Equal(10, gp.钻石);

        gp.金币 = 1000;
        商店商品格 限购 = 造商品(c => { c.是钻石礼包 = true; c.获得钻石数 = 1; c.金币价格 = 100; c.每日限购次数 = 2; });
        限购.click_购买();
        限购.click_购买();
        // Only two of the three buys go through under a daily limit of 2: gold 1000 minus 2 x 100
        // is 800, and diamonds 10 plus 2 is 12.
        限购.click_购买();
        Assert.Equal(800, gp.金币);
        Assert.Equal(12, gp.钻石);

        // No free warehouse slot: the price comes back and the limit is not used up.
        GameObject 物品 = new GameObject("药水");
        物品.AddComponent<Goodsbase>();
        商店商品格 药水 = 造商品(c => { c.物品预制体 = 物品; c.金币价格 = 100; c.每日限购次数 = 1; });
        药水.click_购买();
        药水.click_购买();
        // Both tries return the price, leaving gold at 800.
        Assert.Equal(800, gp.金币);
    }

    // ---- items used on a hero ----

    [Fact]
    public void 皮肤_买过第二页仓库后换上用掉一件_立绘不在表里时不扣()
    {
        存档 s = 造存档场景();
        s.序号 = 0;
        // Slot 0 gets a fresh save so the hero's record can be added to its player list below.
        s.存档1 = new 存档类();
        GamePlay gp = GamePlay.Instance;
        gp.设置已解锁仓库(2);
        皮肤base 皮肤 = UnityEngine.Object.Instantiate(gp.物品管理.物品表.Find(x => x.物品名字 == "皮肤_牧师1")).GetComponent<皮肤base>();
        皮肤.数量 = 2;
        Assert.True(s.bb.尝试合并或存放物品(皮肤.gameObject));
        character 英雄 = UnityEngine.Object.Instantiate(层级.Instance.角色表.牧师立绘表[0], 层级.Instance.玩家层).GetComponent<character>();
        英雄.Cname = "阿光";
        英雄.装备层 = 英雄.gameObject.AddComponent<装备层>();
        // The record matches the hero by name, ID and priest class.
        s.存档1.玩家区.Add(new 角色存档 { Cname = "阿光", 角色ID = 英雄.角色ID, 角色职业 = character.职业.牧师 });
        层级.Instance.单独角色属性框.对应角色 = 英雄;
        s.bb.获取真实仓库格子(0).Click_this();
        // Selecting warehouse cell 0 and using it targets the hero in the attribute panel. Each
        // 皮肤_是 below then confirms the skin.
        s.bb.click_使用物品();

        // A portrait index of 99 is not in the priest table, so nothing is spent and the panel
        // still holds the same hero.
        皮肤.立绘序号 = 99;
        gp.皮肤_是();
        Assert.Equal(2, s.bb.获取物品数量("皮肤_牧师1"));
        Assert.Same(英雄, 层级.Instance.单独角色属性框.对应角色);

        皮肤.立绘序号 = 1;
        gp.皮肤_是();
        // Index 1 is in the table: the panel's hero takes portrait 1 and one of the two skins is
        // spent.
        Assert.Equal(1, 层级.Instance.单独角色属性框.对应角色.立绘索引);
        Assert.Equal(1, s.bb.获取物品数量("皮肤_牧师1"));
    }

    [Fact]
    public void 遗忘卷轴_买过第二页仓库后用掉卷轴()
    {
        存档 s = 造存档场景();
        GamePlay gp = GamePlay.Instance;
        gp.设置已解锁仓库(2);
        Assert.True(s.bb.尝试合并或存放物品(UnityEngine.Object.Instantiate(gp.物品管理.物品表.Find(x => x.物品名字 == "遗忘卷轴A")).gameObject));
        character 英雄 = 造英雄("阿尔", 层级.Instance.玩家层);
        英雄.普攻 = new GameObject("普攻").AddComponent<SkillBase>();
        // The hero gets a basic attack with a 技能成长 on it.
        英雄.普攻.gameObject.AddComponent<技能成长>();
        层级.Instance.单独角色属性框.对应角色 = 英雄;
        s.bb.获取真实仓库格子(0).Click_this();
        s.bb.click_使用物品();
        // A frame passes after using the scroll, before the forgetting is confirmed.
        Engine.Step();
        gp.确认遗忘卷轴();
        Assert.Null(英雄.普攻);
        // Confirming removes the basic attack and spends the only scroll.
        Assert.Equal(0, s.bb.获取物品数量("遗忘卷轴A"));
    }
}
