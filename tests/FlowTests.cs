using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// The flow part's jobs: saving, a new game from the title, settings, quitting, blessings, game
/// speed, the shop (the team's jobs are in FlowTeamTests.cs), and the scene they share.
public partial class FlowTests : GameTest
{
    // ---- the scene the jobs need: the start's builder (start/主场景.cs) builds it as the main
    // scene holds it ----

    /// The hub (层级) and GamePlay, as the main scene holds them.
    private GamePlay 造游戏()
    {
        主场景.建枢纽();
        Engine.Exceptions.Clear();
        return GamePlay.Instance;
    }

    /// The main scene: the hub, GamePlay, the title and the save.
    private 存档 造存档场景()
    {
        存档 s = 主场景.建造();
        存档.最近读档完成时间 = -999f; // a fresh start: nothing loaded yet
        Engine.Step();
        Engine.Exceptions.Clear();
        return s;
    }

    /// In the game, as a load leaves it: the title closed, the battle screen up.
    private static void 进入战斗(存档 s)
    {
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
        药水.transform.SetParent(GamePlay.Instance.transform.GetChild(0));
        // Opening the quit dialog saves the slot and the shared settings at once.
        挂<退出UI>(层级.Instance.退出UI);
        Assert.True(ES3.KeyExists("Save0"));

        Engine.Reset();
        s = 造存档场景();
        Assert.True(s.设置.屏蔽特效);
        Assert.Equal(0, GamePlay.Instance.金币);
        s.Click_存档0();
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
        GamePlay.Instance.金币 = 999;
        h.标题画面.GetComponent<标题画面>().Click_开始游戏();
        Assert.True(h.存档容器.activeSelf);

        s.新建存档(0);
        Assert.True(h.标题第二页.activeSelf);
        // The first hero as the title's second page offers it.
        创建角色预制体 卡 = 造招募卡("阿尔", 0);
        卡.Click_创建角色();
        Engine.Step();

        Assert.Same(h.玩家层, 卡.角色.transform.parent);
        Assert.False(h.标题画面.activeSelf);
        Assert.True(h.战斗画面.activeSelf);
        Assert.Equal(战斗画面.场景.精灵之森, h.战斗画面.GetComponent<战斗画面>().当前场景);
        Assert.Equal(0, GamePlay.Instance.金币);
        挂<退出UI>(h.退出UI);
        Assert.Equal("阿尔", ES3.Load<存档类>("Save0").玩家区[0].Cname);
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
        s.设置.拖拽BGM音量();
        Assert.Equal(0.3f, 声音.Instance.BGM播放器.volume, 4);
        Assert.Equal(0.3f, s.系统存档.BGM音量, 4);
    }

    [Fact]
    public void 存档_转职界面开着时不写盘()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        层级.Instance.转职UI.SetActive(true);
        挂<退出UI>(层级.Instance.退出UI);
        Assert.False(ES3.KeyExists("Save0"));
    }

    [Fact]
    public void 存档_没有角色的槽不能读取()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay.Instance.金币 = 1234;
        挂<退出UI>(层级.Instance.退出UI);
        Assert.True(ES3.KeyExists("Save0"));

        Engine.Reset();
        s = 造存档场景();
        s.Click_存档0();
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
        图鉴管理器.Instance = null;
        new GameObject("图鉴管理器").AddComponent<图鉴管理器>();
        Engine.Step();
        EquipBase 剑 = new GameObject("剑").AddComponent<EquipBase>();
        剑.装备名字 = "旅者之剑";
        图鉴解锁触发器.触发装备解锁(剑.gameObject);
        Assert.False(ES3.KeyExists("图鉴_已解锁装备")); // queued for the next save

        // At the title no slot is saved on quitting, but the queued writes are.
        Application.Quit();
        Engine.Step();
        Assert.Contains("旅者之剑", ES3.Load<System.Collections.Generic.List<string>>("图鉴_已解锁装备"));
    }

    // ---- quitting ----

    [Fact]
    public void 退出游戏_按钮退出应用并在退出时存档()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        Engine.Run(70);
        GamePlay.Instance.金币 = 4321;
        退出UI 退出 = 挂<退出UI>(层级.Instance.退出UI);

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
            UI物体("新角色").transform.SetParent(格.GetChild(1));
        }
        退出UI 退出 = 挂<退出UI>(h.退出UI);
        Engine.Exceptions.Clear();

        退出.Click_返回标题();
        Engine.Step();

        Assert.False(h.战斗画面.activeSelf);
        Assert.True(h.标题画面.activeSelf);
        Assert.False(h.退出UI.activeSelf);
        Assert.Equal(0, 容器.GetChild(0).GetChild(1).childCount);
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
        Assert.Equal(15, gp.赐福数值);
        Assert.True(gp.自动续费赐福);
        Assert.Equal(1800f, gp.赐福剩余时间);

        gp.赐福剩余时间 = 0.001f;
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
        Engine.Step();
        Assert.Equal(GamePlay.全局赐福.无赐福, gp.赐福);
        Assert.False(gp.卡牌赐福.gameObject.activeSelf);
    }

    // ---- game speed ----

    [Fact]
    public void 速度按钮_按一到三倍循环并改TimeScale()
    {
        GamePlay gp = 造游戏();
        gp.冒险等级 = 100;
        控件 k = 造<控件>();
        float 基础步长 = Time.fixedDeltaTime;

        k.Click_速度按钮();
        Assert.Equal(2f, Time.timeScale);
        Assert.Equal(基础步长 * 2f, Time.fixedDeltaTime, 5);
        float t0 = Time.time;
        Engine.Step();
        Assert.Equal(Engine.FrameStep * 2f, Time.time - t0, 4);

        k.Click_速度按钮();
        Assert.Equal(3f, Time.timeScale);
        k.Click_速度按钮();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(基础步长, Time.fixedDeltaTime, 5);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 速度按钮_载入时回到一倍_冒险等级不足100时不变()
    {
        GamePlay gp = 造游戏();
        gp.冒险等级 = 99;
        控件.游戏速度控制.应用倍率(3);
        控件 k = 造<控件>();
        Assert.Equal(1f, Time.timeScale);
        k.Click_速度按钮();
        Assert.Equal(1f, Time.timeScale);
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
        商店商品格 格 = 造<商店商品格>();
        格.初始化(cfg, null);
        return 格;
    }

    [Fact]
    public void 商店_金币买钻石礼包扣金币加钻石()
    {
        GamePlay gp = 造游戏();
        gp.金币 = 1000;
        商店商品格 格 = 造商品(c => { c.是钻石礼包 = true; c.获得钻石数 = 50; c.金币价格 = 300; });

        格.click_购买();

        Assert.Equal(700, gp.金币);
        Assert.Equal(50, gp.钻石);
        Assert.Equal(gp.获取金币显示文本(), 层级.Instance.金币金额.text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 商店_余额不足与限购用尽时不成交()
    {
        造存档场景();
        GamePlay gp = GamePlay.Instance;
        gp.钻石 = 10;
        商店商品格 贵 = 造商品(c => { c.是钻石礼包 = true; c.获得钻石数 = 5; c.钻石价格 = 11; });
        贵.click_购买();
        Assert.Equal(10, gp.钻石);

        gp.金币 = 1000;
        商店商品格 限购 = 造商品(c => { c.是钻石礼包 = true; c.获得钻石数 = 1; c.金币价格 = 100; c.每日限购次数 = 2; });
        限购.click_购买();
        限购.click_购买();
        限购.click_购买();
        Assert.Equal(800, gp.金币);
        Assert.Equal(12, gp.钻石);

        // No free warehouse slot: the price comes back and the limit is not used up.
        GameObject 物品 = new GameObject("药水");
        物品.AddComponent<Goodsbase>();
        商店商品格 药水 = 造商品(c => { c.物品预制体 = 物品; c.金币价格 = 100; c.每日限购次数 = 1; });
        药水.click_购买();
        药水.click_购买();
        Assert.Equal(800, gp.金币);
    }
}
