/*
 * Tests for the home system: fields, buildings, breeding, fishing, the bag, exchange and the home
 * save. 搭建家园 builds the main scene only when no hub exists, caches GamePlay and the home manager
 * in fields, sets slot counts and runs one frame so Start builds the slots. Clicks go through
 * EventSystem.current, and time passes through Engine frames, which is why many asserts are given
 * as frame counts. Save tests write through ES3 keys of the form 家园存档_新版_ followed by the save
 * index, and Engine.Reset followed by a rebuild is what reads them back. Tests that seed ES3 or
 * set the save index do so before calling 搭建家园.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using 家园系统;

/// The home (家园系统): fields, buildings, breeding, fishing and the home save, built as the scene
/// would build them and driven through the frame loop.
public class HomeTests : GameTest
{
    /// <summary>
    /// Set by the build helpers; after Engine.Reset they point at destroyed objects until the scene
    /// is built again.
    /// </summary>
    private GamePlay 游戏;
    private 家园管理器 家园;

    /// <summary>
    /// A UI object with a RectTransform, attached to the parent, if one is given, without keeping
    /// its world position.
    /// </summary>
    private static GameObject 界面(string 名称, Transform 父 = null)
    {
        GameObject go = new GameObject(名称, typeof(RectTransform));
        if (父 != null) go.transform.SetParent(父, false);
        return go;
    }

    private 层级 枢纽;

    /// The start's main scene: the hub (层级) with its currency labels and the main game with its
    /// resource panel.
    private void 搭建主游戏()
    {
        // Builds the main scene, after which the hub and GamePlay singletons exist.
        主场景.建造();
        枢纽 = 层级.Instance;
        游戏 = GamePlay.Instance;
        // GamePlay is disabled, so its own frame updates do not run during home tests.
        游戏.enabled = false;
        // Level 100 clears the level gates that tests lower on purpose, such as 30 for fields and
        // 50 for the second sea.
        游戏.冒险等级 = 100;
        Engine.Exceptions.Clear();
    }

    /// The start's home: the manager under the hub's home panel with its parts, slot prefabs and
    /// configs, four building slots and six fields (the scene's 33 and 45 slow the long runs of
    /// frames down); then one frame runs Start.
    private 家园管理器 搭建家园()
    {
        // The main game is built only when no hub exists, so a test can build it first and set the
        // save index before the home loads.
        if (层级.Instance == null) 搭建主游戏();
        家园 = 家园管理器.Instance;
        // The counts must be set before the Step, because the slots are built in that first frame.
        家园.建筑槽数量 = 4;
        家园.种植槽数量 = 6;
        Engine.Step();
        return 家园;
    }

    /// <summary>
    /// Fields in container order; index 0 is the first built.
    /// </summary>
    private 种植槽[] 种植槽们() => 家园.种田容器.GetComponentsInChildren<种植槽>();

    private static void 点击(Component 目标) => EventSystem.current.Click(目标.gameObject);

    [Fact]
    public void 开垦种植长成后收获进家园背包()
    {
        搭建家园();
        Assert.Empty(Engine.Exceptions);
        种植槽 槽 = 种植槽们()[0];
        Assert.Equal(种植槽状态枚举.未开垦, 槽.当前状态);
        游戏.钻石 = 1000000;
        游戏.金币 = 1000000;

        // The first click on an unreclaimed field reclaims it for diamonds and leaves it idle.
        点击(槽);
        Assert.Equal(种植槽状态枚举.空闲, 槽.当前状态);
        Assert.True(游戏.钻石 < 1000000);

        Engine.Run(10);
        点击(槽);
        // Picks the first plant entry, the one whose button name starts with 植物项.
        点击(家园.植物选择面板.GetComponentsInChildren<Button>().First(x => x.name.StartsWith("植物项")));
        点击(家园.植物选择面板.GetComponent<植物选择UI>().种植按钮);
        Assert.Equal(种植槽状态枚举.生长中, 槽.当前状态);
        // Planting that plant costs 167 gold.
        Assert.Equal(1000000 - 167, 游戏.金币);

        家园.粪便加速随机种植槽();
        Engine.Run(70);
        Assert.Equal(种植槽状态枚举.成熟, 槽.当前状态);

        Engine.Run(10);
        点击(槽);
        Assert.Equal(种植槽状态枚举.空闲, 槽.当前状态);
        // The harvest yields between 75 and 125 牧草果, 1 proficiency and 1 home coin.
        Assert.InRange(家园.存档数据.背包数据.果实数量[(int)果实类型.牧草果], 75, 125);
        Assert.Equal(1, 家园.存档数据.熟练度);
        Assert.Equal(1, 家园.存档数据.家园币);
        Assert.Empty(Engine.Exceptions);
    }

    /// The scene's food stall: 100 gold a minute (+50 a level), 500 gold and 10 wood to build.
    private 建筑配置 美食摊() => 家园.获取建筑配置("Food Stall");

    private 建筑槽[] 建筑槽们() => 家园.建筑容器.GetComponentsInChildren<建筑槽>();

    [Fact]
    public void 开垦修建升级后入驻角色按间隔产出()
    {
        搭建家园();
        建筑配置 配置 = 美食摊();
        游戏.金币 = 100000;
        游戏.资源.树枝 = 100;
        建筑槽 槽 = 建筑槽们()[0];

        // The first click reclaims the building slot for 2000 gold, leaving it unbuilt.
        点击(槽);
        Assert.Equal(建筑状态枚举.未修建, 槽.当前状态);
        Assert.Equal(100000 - 2000, 游戏.金币);
        Engine.Run(10);
        点击(槽);
        建筑选择UI 选 = 家园.建筑选择面板.GetComponent<建筑选择UI>();
        // The expedition tent's card: its name and the first expedition's 200 gold a minute.
        string 营帐卡 = 选.产出建筑容器.GetChild(5).Find("内容").GetComponent<TMP_Text>().text;
        Assert.Contains("<b>Expedition Tent</b>", 营帐卡);
        Assert.Contains("200", 营帐卡);
        // Chooses the second production building and confirms, which closes the selection panel.
        点击(选.产出建筑容器.GetChild(1));
        点击(选.确认按钮);
        Assert.False(家园.建筑选择面板.activeSelf);
        家园.升级建筑(槽);
        Assert.Equal(建筑状态枚举.已修建, 槽.当前状态);
        Assert.Equal(2, 槽.等级);
        // 2000 for reclaiming, 500 for the food stall and 1000 for the upgrade to level 2.
        Assert.Equal(100000 - 2000 - 500 - 1000, 游戏.金币);
        // 100 − 10 to build − 20 to upgrade = 70 wood.
        Assert.Equal(70, 游戏.资源.树枝);

        long 产出前 = 游戏.金币;
        // 600 frames without a resident yield nothing.
        Engine.Run(600);
        Assert.Equal(产出前, 游戏.金币);
        槽.入驻角色[0] = "1";
        Engine.RunUntil(() => 游戏.金币 > 产出前, 4000);
        // At level 2 the stall pays 100 + 50 = 150.
        Assert.Equal(产出前 + 150, 游戏.金币);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 引导第十三步修好英雄公寓后推进()
    {
        搭建家园();
        新手引导管理器 引导 = new GameObject("新手引导管理器").AddComponent<新手引导管理器>();
        Engine.Step();
        // Step 13 completes when the hero apartment, the first special building, is built, moving
        // to 14.
        引导.当前任务序号 = 13;
        游戏.金币 = 100000;
        游戏.资源.树枝 = 100;
        建筑槽 槽 = 建筑槽们()[0];
        点击(槽);
        Engine.Run(10);
        点击(槽);
        建筑选择UI 选 = 家园.建筑选择面板.GetComponent<建筑选择UI>();
        点击(选.特殊建筑容器.GetChild(0));
        点击(选.确认按钮);

        Assert.Equal("英雄公寓", 槽.获取配置().名称);
        Assert.Equal(14, 引导.当前任务序号);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 英雄经建筑面板入驻美食摊每分钟产金币_卸下后停产()
    {
        搭建家园();
        游戏.金币 = 100000;
        游戏.资源.树枝 = 100;
        // A warrior from the portrait table placed on the field layer becomes the one hero the
        // residency picker offers.
        character 英雄 = Object.Instantiate(枢纽.角色表.战士立绘表[0], 枢纽.玩家层).GetComponent<character>();
        建筑槽 槽 = 建筑槽们()[0];
        家园.尝试开垦建筑(槽);
        家园.修建建筑(槽, 美食摊());
        Engine.Run(10);

        点击(槽);
        建筑信息 信息 = 家园.建筑管理面板.GetComponent<建筑信息>();
        入驻角色项 位 = 信息.入住容器.GetChild(0).GetComponent<入驻角色项>();
        位.打开选择角色();
        信息.选择角色容器.GetComponentInChildren<入住选择角色项>().点击入驻();
        Assert.Same(英雄, 位.角色);
        long 入驻时 = 游戏.金币;
        Engine.RunUntil(() => 游戏.金币 > 入驻时, 4000);
        // At level 1 the first payout is 100.
        Assert.Equal(入驻时 + 100, 游戏.金币);

        位.点击卸下佣兵();
        // Removing the resident clears the slot, and 4200 more frames pay nothing.
        Assert.Null(槽.入驻角色[0]);
        Engine.Run(60 * 70);
        Assert.Equal(入驻时 + 100, 游戏.金币);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 家园存档写入后重新读出田地与建筑()
    {
        搭建家园();
        建筑配置 配置 = 美食摊();
        游戏.金币 = 100000;
        游戏.钻石 = 100000;
        游戏.资源.树枝 = 100;
        家园.尝试开垦建筑(建筑槽们()[1]);
        家园.修建建筑(建筑槽们()[1], 配置);
        家园.尝试开垦种植槽(种植槽们()[2]);
        家园.尝试种植到槽位(种植槽们()[2], 2);
        家园.存档数据.背包数据.果实数量[(int)果实类型.小麦果] = 7;

        // The save data is synced to memory, written into an ES3File and synced, so the Reset and
        // rebuild load it back from storage.
        家园.同步存档数据到内存();
        ES3File 文件 = new ES3File(true);
        家园.写入ES3File(文件);
        文件.Sync();

        Engine.Reset();
        搭建家园();
        // The slot that was never touched stays unreclaimed.
        Assert.Equal(建筑状态枚举.未开垦, 建筑槽们()[0].当前状态);
        Assert.Equal(建筑状态枚举.已修建, 建筑槽们()[1].当前状态);
        Assert.Equal("Food Stall", 建筑槽们()[1].建筑ID);
        Assert.Equal(种植槽状态枚举.生长中, 种植槽们()[2].当前状态);
        // The field restores as growing at plant level 2, as planted.
        Assert.Equal(2, 种植槽们()[2].植物等级);
        Assert.Equal(7, 家园.存档数据.背包数据.果实数量[(int)果实类型.小麦果]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 成年动物按间隔把产物放进家园背包()
    {
        搭建家园();
        Engine.Step();
        养殖管理器 养殖 = 家园.GetComponent<养殖管理器>();
        动物配置 配置 = 养殖.获取动物配置(动物类型.gui);
        double 现在 = 家园工具.当前时间戳();
        // An adult cow whose last product was one interval plus 5 seconds ago; its hunger, water
        // and mood timestamps are now, so nothing else changes.
        家园.存档数据.养殖数据.动物列表.Add(new 动物存档
        {
            唯一ID = "牛1", 类型 = 动物类型.gui, 阶段 = 动物阶段.成年, 出生时间戳 = 现在 - 90000,
            上次产物时间戳 = 现在 - 配置.成年产物间隔秒 - 5, 上次饥饿更新时间戳 = 现在,
            上次水消耗时间戳 = 现在, 上次心情更新时间戳 = 现在
        });
        int 产物 = (int)配置.产物类型;

        Engine.Run(3);
        // One batch arrives within three frames, and no second one in the next 60.
        Assert.Equal(配置.单次产物数量, 家园.存档数据.背包数据.动物产物数量[产物]);
        Engine.Run(60);
        Assert.Equal(配置.单次产物数量, 家园.存档数据.背包数据.动物产物数量[产物]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 点鱼直到捕获换成家园币()
    {
        搭建家园();
        家园.显示家园();
        // 120 frames let the sea spawn its fish.
        Engine.Run(120);
        捕鱼管理器 渔场 = 捕鱼管理器.Instance;
        Assert.NotNull(渔场);
        鱼行为[] 鱼群 = 家园.海洋容器.GetComponentsInChildren<鱼行为>();
        Assert.NotEmpty(鱼群);

        // Up to 200 rounds, each clicking the first live fish and running 10 frames, until one is
        // caught.
        for (int i = 0; i < 200 && 家园.存档数据.捕鱼数据.总捕获数 == 0; i++)
        {
            鱼行为 鱼 = 家园.海洋容器.GetComponentsInChildren<鱼行为>().FirstOrDefault(x => !x.已死亡);
            if (鱼 != null) 点击(鱼);
            Engine.Run(10);
        }
        Assert.True(家园.存档数据.捕鱼数据.总捕获数 > 0);
        Assert.True(家园.存档数据.家园币 > 0);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 点击后电击打死同一条鱼只捕获一次()
    {
        搭建家园();
        foreach (鱼类配置 鱼种 in 家园.鱼类配置列表) 鱼种.生命值 = 16;   // a click's 15 leaves one
        家园.显示家园();
        Engine.Run(120);
        家园.存档数据.家园币 = 1000000;
        Assert.True(捕鱼管理器.Instance.解锁天赋("W00"));          // the shock: 1 to the fish near a hit

        鱼行为 鱼 = 家园.海洋容器.GetComponentsInChildren<鱼行为>().Last(x => !x.已死亡);   // spawned after: 16 points
        点击(鱼);
        Assert.True(鱼.已死亡);
        // The catch count equals the number of dead fish, so a fish killed by the click and also
        // hit by the shock is counted once.
        Assert.Equal(家园.海洋容器.GetComponentsInChildren<鱼行为>().Count(x => x.已死亡), 家园.存档数据.捕鱼数据.总捕获数);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 种植未解锁或钱不够时不开垦不种植()
    {
        搭建家园();
        种植槽[] 槽 = 种植槽们();
        游戏.钻石 = 1000000;
        游戏.冒险等级 = 29;
        // Below level 30 the click neither reclaims nor spends diamonds; at level 30 with only 10
        // diamonds it is refused too.
        点击(槽[0]);
        Assert.Equal(种植槽状态枚举.未开垦, 槽[0].当前状态);
        Assert.Equal(1000000, 游戏.钻石);

        游戏.冒险等级 = 30;
        游戏.钻石 = 10;
        点击(槽[0]);
        Assert.Equal(种植槽状态枚举.未开垦, 槽[0].当前状态);
        Assert.Equal(10, 游戏.钻石);

        游戏.钻石 = 100000000;
        foreach (种植槽 每个 in 槽) 家园.尝试开垦种植槽(每个);
        // With no gold given in this test, planting fails and the field stays idle.
        Assert.False(家园.尝试种植到槽位(槽[0], 1));
        Assert.Equal(种植槽状态枚举.空闲, 槽[0].当前状态);

        // 434 gold: two plantings cost 334, and the 100 left is below 167, so the third field
        // stays idle.
        游戏.金币 = 167 * 2 + 100;
        Assert.Equal(2, 家园.尝试种植全部空格(1));
        // Only the first two fields grow, and exactly 100 gold remains.
        Assert.Equal(new[] { 种植槽状态枚举.生长中, 种植槽状态枚举.生长中, 种植槽状态枚举.空闲 }, 槽.Take(3).Select(x => x.当前状态));
        Assert.Equal(100, 游戏.金币);
    }

    [Fact]
    public void 浇水加快生长且每株每三十秒耗一滴水()
    {
        搭建家园();
        种植槽[] 槽 = 种植槽们();
        游戏.钻石 = 100000000;
        游戏.金币 = 1000000;
        foreach (种植槽 每个 in 槽) 家园.尝试开垦种植槽(每个);

        家园.尝试种植到槽位(槽[0], 1);
        // The same boost and 70 frames reach stage 1 without water, but stage 2 once water is
        // available.
        槽[0].加速生长(235);
        Engine.Run(70);
        Assert.Equal(1, 槽[0].当前阶段);

        游戏.资源.水 = 100;
        家园.尝试种植到槽位(槽[1], 1);
        槽[1].加速生长(235);
        Engine.Run(70);
        Assert.Equal(2, 槽[1].当前阶段);

        Engine.Run(60 * 30);
        // Two growing fields, each using one drop per thirty seconds: 100 → 98.
        Assert.Equal(98, 游戏.资源.水);
        Assert.Equal(种植槽状态枚举.生长中, 槽[1].当前状态);
    }

    [Fact]
    public void 木材不够退还金币_拆除返还一半修建费为金币()
    {
        搭建家园();
        建筑配置 配置 = 美食摊();
        // A build cost of 5001 makes the demolition refund 2500, half rounded down.
        配置.修建金币 = 5001;
        建筑槽 槽 = 建筑槽们()[0];
        游戏.金币 = 100000;
        家园.尝试开垦建筑(槽);
        long 开垦后 = 游戏.金币;

        // With 9 wood, below the 10 needed, the gold is returned, the wood untouched and the "Not
        // enough wood" hint appears within 600 frames.
        游戏.资源.树枝 = 9;
        家园.修建建筑(槽, 配置);
        Assert.Equal(建筑状态枚举.未修建, 槽.当前状态);
        Assert.Equal(开垦后, 游戏.金币);
        Assert.Equal(9, 游戏.资源.树枝);
        Assert.True(Engine.RunUntil(() => 家园提示.Instance.提示容器.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "Not enough wood"), 600));

        游戏.资源.树枝 = 10;
        家园.修建建筑(槽, 配置);
        Assert.Equal(开垦后 - 5001, 游戏.金币);
        家园.拆除建筑(槽);
        Assert.Equal(建筑状态枚举.未修建, 槽.当前状态);
        // Demolition pays gold only, no home coins.
        Assert.Equal(0, 家园.存档数据.家园币);
        Assert.Equal(开垦后 - 5001 + 2500, 游戏.金币);
    }

    [Fact]
    public void 多人入驻缩短间隔_情绪每点加速三十秒()
    {
        搭建家园();
        建筑配置 配置 = 美食摊();
        家园.显示家园();
        游戏.金币 = 100000;
        游戏.资源.树枝 = 100;
        建筑槽[] 槽 = 建筑槽们();
        家园.尝试开垦建筑(槽[0]);
        家园.修建建筑(槽[0], 配置);
        // Two residents, in positions 0 and 2.
        槽[0].入驻角色[0] = "1";
        槽[0].入驻角色[2] = "2";
        long 起始 = 游戏.金币;

        // 3180 frames pay nothing and 120 more bring the first 100, sooner than the
        // single-resident cases above waited.
        Engine.Run(60 * 53);
        Assert.Equal(起始, 游戏.金币);
        Engine.Run(60 * 2);
        Assert.Equal(起始 + 100, 游戏.金币);

        // One mood point is used up on the next payout and brings it forward, so it lands with
        // Time.time between 60 and 85.
        游戏.资源.情绪价值 = 1;
        Engine.RunUntil(() => 游戏.金币 > 起始 + 100, 60 * 60);
        Assert.Equal(0, 游戏.资源.情绪价值);
        Assert.InRange(Time.time, 60f, 85f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 增益建筑只加成入驻角色_旧名称引用换成ID()
    {
        搭建家园();
        建筑配置 配置 = 家园.获取建筑配置("Minotaur Statue");
        游戏.金币 = 100000;
        游戏.资源.树枝 = 100;
        建筑槽 槽 = 建筑槽们()[0];
        家园.尝试开垦建筑(槽);
        家园.修建建筑(槽, 配置);
        家园.升级建筑(槽);

        GameObject 角色库 = new GameObject("角色库");
        角色库.SetActive(false);
        // Both characters sit under an inactive root, so they never become active during the test.
        character 入驻者 = 界面("阿尔", 角色库.transform).AddComponent<character>();
        character 旁人 = 界面("贝拉", 角色库.transform).AddComponent<character>();
        入驻者.角色ID = 7;
        旁人.角色ID = 8;
        入驻者.true_最大物理伤害 = 旁人.true_最大物理伤害 = 200;
        // The residency is stored by the old name; applying the boost rewrites it to the id "7".
        槽.入驻角色[1] = "阿尔";

        家园.应用角色建筑加成(入驻者);
        家园.应用角色建筑加成(旁人);
        // Only the resident gains: 200 → 220, while the other stays at 200.
        Assert.Equal(220, 入驻者.true_最大物理伤害);
        Assert.Equal(200, 旁人.true_最大物理伤害);
        Assert.Equal("7", 槽.入驻角色[1]);
    }

    [Fact]
    public void 饥饿动物不产出_久别后每帧最多结算六轮()
    {
        搭建家园();
        Engine.Step();
        动物配置 配置 = 家园.GetComponent<养殖管理器>().获取动物配置(动物类型.gui);
        double 现在 = 家园工具.当前时间戳();
        // A cow at hunger 30 whose last product was eight intervals plus 5 seconds ago.
        动物存档 牛 = new 动物存档
        {
            唯一ID = "牛1", 类型 = 动物类型.gui, 阶段 = 动物阶段.成年, 出生时间戳 = 现在 - 90000, 饥饿值 = 30f,
            上次产物时间戳 = 现在 - 配置.成年产物间隔秒 * 8 - 5, 上次饥饿更新时间戳 = 现在,
            上次水消耗时间戳 = 现在, 上次心情更新时间戳 = 现在
        };
        家园.存档数据.养殖数据.动物列表.Add(牛);
        int 产物 = (int)配置.产物类型;

        Engine.Run(3);
        // While hungry it yields nothing, even with eight intervals due.
        Assert.Equal(0, 家园.存档数据.背包数据.动物产物数量[产物]);
        牛.饥饿值 = 100f;
        Engine.Step();
        // After it is fed to 100, one frame settles at most six rounds and the next frame the
        // remaining two, for eight in all.
        Assert.Equal(配置.单次产物数量 * 6, 家园.存档数据.背包数据.动物产物数量[产物]);
        Engine.Step();
        Assert.Equal(配置.单次产物数量 * 8, 家园.存档数据.背包数据.动物产物数量[产物]);
    }

    [Fact]
    public void 捕鱼天赋要前置与家园币_退回半价且不可拆前置()
    {
        搭建家园();
        Engine.Step();
        捕鱼管理器 渔场 = 捕鱼管理器.Instance;
        // The first talent with exactly one prerequisite, together with that prerequisite.
        捕鱼天赋配置 后继 = 家园.天赋配置列表.First(x => x.前置天赋 != null && x.前置天赋.Length == 1);
        string 前置 = 后继.前置天赋[0];
        int 价格 = 渔场.获取天赋学习费用(前置);

        家园.存档数据.家园币 = 价格 - 1;
        // One coin short is refused, and the successor is refused before its prerequisite is
        // learned.
        Assert.False(渔场.解锁天赋(前置));
        家园.存档数据.家园币 = 1000000;
        Assert.False(渔场.解锁天赋(后继.ID));
        Assert.True(渔场.解锁天赋(前置));
        Assert.Equal(1000000 - 价格, 家园.存档数据.家园币);
        Assert.True(渔场.解锁天赋(后继.ID));

        // The prerequisite cannot be refunded while its successor is held.
        Assert.False(渔场.退回天赋(前置));
        long 退回前 = 家园.存档数据.家园币;
        Assert.True(渔场.退回天赋(后继.ID));
        // A refund returns half the price, at least 1.
        Assert.Equal(退回前 + System.Math.Max(1, 后继.价格 / 2), 家园.存档数据.家园币);
        Assert.True(渔场.退回天赋(前置));
        Assert.Equal(0, 渔场.获取天赋等级(前置));
    }

    [Fact]
    public void 读档并入旧家园点_旧种植等级换新档_残缺的槽回到空闲()
    {
        // An old save: 10 home coins, 500 home points and 200 fishing coins, merged on load into
        // 710 home coins, with the other two zeroed.
        家园存档数据 旧档 = new 家园存档数据 { 家园币 = 10, 家园点 = 500 };
        旧档.捕鱼数据.家园币 = 200;
        // Field 0 growing at old level 6 loads as level 3, corn; field 1, mature with level 0,
        // loads as idle; field 2 is absent and stays unreclaimed.
        旧档.种植槽列表.Add(new 种植槽存档 { 槽位索引 = 0, 状态 = 种植槽状态枚举.生长中, 植物等级 = 6, 阶段开始时间戳 = 家园工具.当前时间戳() });
        旧档.种植槽列表.Add(new 种植槽存档 { 槽位索引 = 1, 状态 = 种植槽状态枚举.成熟, 植物等级 = 0 });
        ES3.Save("家园存档_新版_0", 旧档);

        搭建家园();
        Assert.Equal(710, 家园.存档数据.家园币);
        Assert.Equal(0, 家园.存档数据.家园点);
        Assert.Equal(0, 家园.存档数据.捕鱼数据.家园币);
        种植槽[] 槽 = 种植槽们();
        Assert.Equal(3, 槽[0].植物等级);
        Assert.Equal("玉米", 槽[0].获取配置().名称);
        Assert.Equal(种植槽状态枚举.空闲, 槽[1].当前状态);
        Assert.Equal(种植槽状态枚举.未开垦, 槽[2].当前状态);
    }

    [Fact]
    public void 删除标记清空家园_读不出的存档不被覆盖()
    {
        // Slot 1's deletion flag makes the load start empty and removes its home key.
        ES3.Save("家园存档_新版_1", new 家园存档数据 { 家园币 = 99 });
        ES3.Save("DeletedSave1", true);
        搭建主游戏();
        枢纽.存档.序号 = 1;
        搭建家园();
        Assert.Equal(0, 家园.存档数据.家园币);
        Assert.False(ES3.KeyExists("家园存档_新版_1"));

        Engine.Reset();
        ES3.Save("DeletedSave1", false);
        // A value that cannot be read as home data is kept: writing the home save leaves it as it
        // was.
        ES3.Save("家园存档_新版_1", "坏数据");
        搭建主游戏();
        枢纽.存档.序号 = 1;
        搭建家园();
        家园.存档数据.家园币 = 5;
        ES3File 文件 = new ES3File(true);
        家园.写入ES3File(文件);
        文件.Sync();
        Assert.Equal("坏数据", ES3.Load<string>("家园存档_新版_1"));
    }

    [Fact]
    public void 家园背包出售选中一组换钻石_售完移到下一组()
    {
        搭建家园();
        Engine.Step();
        家园背包管理器 背包 = 家园背包管理器.Instance;
        家园.存档数据.背包数据.果实数量[(int)果实类型.小麦果] = 40;
        家园.存档数据.背包数据.动物产物数量[1] = 3;
        背包.打开背包();
        背包.设置选中索引((int)果实类型.小麦果);
        int 单价 = 背包.获取果实出售单价(果实类型.小麦果);
        Assert.True(单价 > 0);

        // Selling the selected wheat stack pays 40 × its price in diamonds and leaves the animal
        // products alone.
        Assert.Equal(单价 * 40, 背包.出售当前选中整组物品());
        Assert.Equal(单价 * 40, 游戏.钻石);
        Assert.Equal(0, 家园.存档数据.背包数据.果实数量[(int)果实类型.小麦果]);
        Assert.Equal(3, 家园.存档数据.背包数据.动物产物数量[1]);
        // The selection moves to the next stack, the animal product at index 1; with nothing left,
        // a sale returns 0.
        Assert.Equal(背包.获取动物产物出售单价((动物产物类型)1) * 3, 背包.出售当前选中整组物品());
        Assert.Equal(0, 家园.存档数据.背包数据.动物产物数量[1]);
        Assert.Equal(0, 背包.出售当前选中整组物品());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 抽取面板用简历买下幼崽_长大成年_每小时喝五滴水_钻石扩容动物栏()
    {
        搭建家园();
        GameObject 抽动物 = 家园.transform.Find("抽动物").gameObject;
        家园.显示家园();
        Engine.Step();
        养殖管理器 养殖 = 养殖管理器.Instance;
        游戏.资源.简历 = 100000;

        点击(养殖.购买入口按钮);
        Assert.True(抽动物.activeSelf);
        // Buying from the second draw item closes the panel and adds one young animal for résumés.
        点击(抽动物.transform.GetChild(1).Find("购买"));
        Assert.False(抽动物.activeSelf);
        动物存档 幼崽 = Assert.Single(家园.存档数据.养殖数据.动物列表);
        Assert.Equal(动物阶段.幼体, 幼崽.阶段);
        Assert.True(游戏.资源.简历 < 100000);

        // Backdating its birth by the growth time makes it an adult on the next frame.
        幼崽.出生时间戳 -= 养殖.获取动物配置(幼崽.类型).成长时间秒;
        Engine.Step();
        Assert.Equal(动物阶段.成年, 幼崽.阶段);

        游戏.资源.水 = 10;
        幼崽.上次水消耗时间戳 -= 400;
        Engine.Run(70);
        Assert.Equal(10, 游戏.资源.水);                    // 400 s: about half a drop
        // Now 800 seconds have passed: at five drops an hour, one drop per 720 seconds, so 10 → 9.
        幼崽.上次水消耗时间戳 -= 400;
        Engine.Run(70);
        Assert.Equal(9, 游戏.资源.水);

        // Expansion costs 20000 diamonds and raises capacity to 6; a second try with 10000 left is
        // refused.
        游戏.钻石 = 30000;
        点击(养殖.扩容按钮);
        Assert.Equal(6, 家园.存档数据.养殖数据.动物栏容量);
        Assert.Equal(10000, 游戏.钻石);
        点击(养殖.扩容按钮);
        Assert.Equal(6, 家园.存档数据.养殖数据.动物栏容量);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 抽取面板开着时动物栏满了_购买不花简历()
    {
        搭建家园();
        家园.显示家园();
        Engine.Step();
        游戏.资源.简历 = 100000;
        点击(养殖管理器.Instance.购买入口按钮);
        养殖区存档 养殖 = 家园.存档数据.养殖数据;
        for (int i = 0; i < 养殖.动物栏容量; i++)                 // bred meanwhile
            养殖.动物列表.Add(new 动物存档 { 唯一ID = "仔" + i, 类型 = 动物类型.gui, 阶段 = 动物阶段.幼体, 出生时间戳 = 家园工具.当前时间戳() });

        // The pen filled after the panel opened, so buying adds nothing and spends no résumés.
        点击(家园.transform.Find("抽动物").GetChild(0).Find("购买"));
        Assert.Equal(养殖.动物栏容量, 养殖.动物列表.Count);
        Assert.Equal(100000, 游戏.资源.简历);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 离线最多按八小时计饿_耐饿减半_饿过半吃地上果实_不补产物()
    {
        double 现在 = 家园工具.当前时间戳();
        double 很久以前 = 现在 - 36000;
        // Ten hours offline. The two flags are already set, so the load does not reorder plant
        // levels.
        家园存档数据 档 = new 家园存档数据 { 上次离线时间戳 = 很久以前, 种植等级已按收益重排 = true, 种植等级已将好吃树置于末档 = true };
        foreach (string 词条 in new[] { "trait_normal", "trait_resilient" })
        {
            档.养殖数据.动物列表.Add(new 动物存档
            {
                唯一ID = 词条, 类型 = 动物类型.gui, 阶段 = 动物阶段.成年, 词条 = 词条, 出生时间戳 = 很久以前 - 90000,
                心情值 = 10f, 上次产物时间戳 = 很久以前, 上次饥饿更新时间戳 = 很久以前, 上次水消耗时间戳 = 很久以前, 上次心情更新时间戳 = 很久以前
            });
        }
        // Three fruits lie on the ground.
        for (int i = 0; i < 3; i++) 档.养殖数据.投喂果实列表.Add(new 投喂果实存档 { 唯一ID = "果" + i, 果实索引 = 0 });
        ES3.Save("家园存档_新版_0", 档);

        搭建家园();
        动物存档 普通 = 家园.存档数据.养殖数据.动物列表[0];
        动物存档 耐饿 = 家园.存档数据.养殖数据.动物列表[1];
        // The normal cow ends at 4 + 75 and the resilient one at 100 − 48, its mood ends between
        // 40 and 41, and the ground fruit is gone.
        Assert.Equal(4f + 75f, 普通.饥饿值, 2);
        Assert.Equal(100f - 48f, 耐饿.饥饿值, 2);
        Assert.InRange(普通.心情值, 40f, 41f);
        Assert.Empty(家园.存档数据.养殖数据.投喂果实列表);

        Engine.Run(3);
        // No products are paid for the time away.
        Assert.All(家园.存档数据.背包数据.动物产物数量, n => Assert.Equal(0, n));
    }

    [Fact]
    public void 建筑信息面板_钻石木材升级_拆除按等级返还金币()
    {
        搭建家园();
        建筑配置 配置 = 美食摊();
        建筑信息 信息 = 家园.建筑管理面板.GetComponent<建筑信息>();
        游戏.金币 = 100000;
        游戏.钻石 = 5000;
        游戏.资源.树枝 = 100;
        建筑槽 槽 = 建筑槽们()[0];
        家园.尝试开垦建筑(槽);
        家园.修建建筑(槽, 配置);
        Engine.Run(10);

        点击(槽);
        Assert.True(家园.建筑管理面板.activeSelf);
        Assert.Same(槽, 信息.当前建筑槽);
        // The panel's upgrade costs 1000 diamonds and 30 wood and shows Lv.2; a second press
        // changes nothing.
        信息.click_升级();
        Assert.Equal(2, 槽.等级);
        Assert.Equal(4000, 游戏.钻石);
        Assert.Equal(70, 游戏.资源.树枝);
        Assert.Equal("Lv.2", 信息.等级.text);

        信息.click_升级();
        Assert.Equal(2, 槽.等级);
        Assert.Equal(4000, 游戏.钻石);

        槽.入驻角色[0] = "1";
        long 拆前金币 = 游戏.金币;
        信息.click_拆除();
        Assert.True(信息.拆除_提示.activeSelf);
        信息.提示拆除_是();
        // Demolishing at level 2 returns 2000 gold, clears the resident and closes the panel.
        Assert.Equal(拆前金币 + 2000, 游戏.金币);
        Assert.Equal(建筑状态枚举.未修建, 槽.当前状态);
        Assert.Null(槽.入驻角色[0]);
        Assert.False(家园.建筑管理面板.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 兑换面板一百家园币换六钻石_不足一百不换()
    {
        搭建家园();
        兑换面板UI 兑换 = 家园.兑换面板.GetComponent<兑换面板UI>();
        家园.存档数据.家园币 = 1050;
        家园.兑换面板.SetActive(true);

        点击(兑换.Tab_家园币转钻石);
        // Max takes the largest multiple of 100 in 1050, that is 1000, worth 60 diamonds, and
        // leaves 50.
        点击(兑换.快捷_最大);
        // Spaces are stripped before comparing the shown amount.
        Assert.Equal("1,000", 兑换.消耗数量文本.text.Replace(" ", ""));
        点击(兑换.兑换按钮);
        Assert.Equal(60, 游戏.钻石);
        Assert.Equal(50, 家园.存档数据.家园币);

        // With 50 coins, below 100, the diamond exchange is refused.
        点击(兑换.兑换按钮);
        Assert.Equal(60, 游戏.钻石);
        Assert.Equal(50, 家园.存档数据.家园币);

        点击(兑换.Tab_家园币转金币);
        点击(兑换.快捷_最大);
        // The gold tab converts the remaining 50 coins one to one.
        点击(兑换.兑换按钮);
        Assert.Equal(50, 游戏.金币);
        Assert.Equal(0, 家园.存档数据.家园币);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 第二片海域到五十级才能切换_切换后重新放鱼()
    {
        搭建家园();
        家园.显示家园();
        Engine.Run(120);
        游戏.冒险等级 = 49;
        // Below level 50 the sea stays sea01; at 50 it switches, and the fish respawned within 300
        // frames have quality factor 2.
        家园.切换海域("sea02");
        Assert.Equal("sea01", 家园.存档数据.捕鱼数据.当前海域);

        游戏.冒险等级 = 50;
        家园.切换海域("sea02");
        Assert.Equal("sea02", 家园.存档数据.捕鱼数据.当前海域);
        Engine.Run(300);
        鱼行为[] 鱼群 = 家园.海洋容器.GetComponentsInChildren<鱼行为>();
        Assert.NotEmpty(鱼群);
        Assert.All(鱼群, 鱼 => Assert.Equal(2f, 鱼.品质系数));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 底栏面板_深海五十级才可选_天赋节点学习_一键铲除经弹窗确认()
    {
        搭建家园();
        Transform 底栏 = 家园.transform.Find("底部功能栏");
        // Finds a panel's button by its exact name.
        Button 项(GameObject 面板, string 名) => 面板.GetComponentsInChildren<Button>().First(x => x.name == 名);
        游戏.冒险等级 = 49;
        点击(底栏.Find("海域"));
        点击(项(家园.海域选择面板, "海域项_sea02"));
        Assert.Equal("sea01", 家园.存档数据.捕鱼数据.当前海域);
        游戏.冒险等级 = 50;
        点击(底栏.Find("海域"));
        点击(底栏.Find("海域"));
        点击(项(家园.海域选择面板, "海域项_sea02"));
        Assert.Equal("sea02", 家园.存档数据.捕鱼数据.当前海域);

        捕鱼管理器 渔场 = 捕鱼管理器.Instance;
        int 价格 = 渔场.获取天赋学习费用("D00");
        家园.存档数据.家园币 = 价格 - 1;
        点击(底栏.Find("天赋"));
        // One coin short leaves D00 at level 0; the exact price learns it and leaves 0 coins.
        点击(项(家园.捕鱼天赋面板, "D00"));
        Assert.Equal(0, 渔场.获取天赋等级("D00"));
        家园.存档数据.家园币 = 价格;
        点击(项(家园.捕鱼天赋面板, "D00"));
        Assert.Equal(1, 渔场.获取天赋等级("D00"));
        Assert.Equal(0, 家园.存档数据.家园币);

        游戏.钻石 = 100000;
        游戏.金币 = 100000;
        种植槽 槽 = 种植槽们()[0];
        家园.尝试开垦种植槽(槽);
        家园.尝试种植到槽位(槽, 1);
        // 一键铲除 opens a confirmation, and confirming clears the growing field to idle and closes
        // the popup.
        家园.一键铲除();
        点击(家园.一键铲除确认弹窗.transform.Find("确认铲除"));
        Assert.Equal(种植槽状态枚举.空闲, 槽.当前状态);
        Assert.False(家园.一键铲除确认弹窗.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 宠物建筑入驻后资源宠物上限加上建筑增益()
    {
        搭建家园();
        建筑配置 配置 = 家园.获取建筑配置("Beast Hut");
        游戏.金币 = 100000;
        游戏.资源.树枝 = 100;
        建筑槽 槽 = 建筑槽们()[0];
        家园.尝试开垦建筑(槽);
        家园.修建建筑(槽, 配置);
        槽.入驻角色[0] = "1";
        // With a resident, the beast hut raises the pet count to 12 and the mood cap to 200.
        家园.应用建筑增益到资源();
        Assert.Equal(12, 游戏.资源.宠物数量);
        Assert.Equal(200, 游戏.资源.情绪价值上限);
    }

    [Fact]
    public void 中文下修建缺金币的提示说出缺什么()
    {
        搭建家园();
        标题画面 标题 = Object.FindObjectOfType<标题画面>(true);
        标题.本地化.value = 0;                               // 简体中文, as the title's dropdown offers it
        标题.Click_选择语言();
        建筑槽 槽 = 建筑槽们()[0];
        游戏.金币 = 2000;
        // Reclaiming spends all 2000 gold, so the build fails for lack of gold and the Chinese
        // hint appears.
        家园.尝试开垦建筑(槽);
        家园.修建建筑(槽, 美食摊());

        Assert.True(Engine.RunUntil(() => 家园提示.Instance.提示容器.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "金币不足"), 600));
        Assert.Equal(建筑状态枚举.未修建, 槽.当前状态);
    }

    [Fact]
    public void 抽取面板刷新换三只_右键动物打开属性框_确认后出售()
    {
        搭建家园();
        家园.显示家园();
        Engine.Step();
        Transform 抽动物 = 家园.transform.Find("抽动物");
        游戏.资源.简历 = 100;
        点击(养殖管理器.Instance.购买入口按钮);
        // The second line of the first item's description begins with the cost.
        Assert.StartsWith("Cost: ", 抽动物.Find("抽取项0/动物描述").GetComponent<TMP_Text>().text.Split('\n')[1]);
        Assert.Equal("Buy", 抽动物.Find("抽取项0/购买").GetComponentInChildren<TMP_Text>().text);

        点击(抽动物.Find("刷新"));
        // A refresh costs 18 résumés.
        Assert.Equal(100 - 18, 游戏.资源.简历);
        点击(抽动物.Find("抽取项0/购买"));
        动物存档 动物 = Assert.Single(家园.存档数据.养殖数据.动物列表);
        long 钻石 = 游戏.钻石;

        // A right click on the animal opens its attribute box; selling with confirmation removes
        // it, pays diamonds and closes the box.
        EventSystem.current.Click(家园.GetComponentInChildren<动物行为>().gameObject, PointerEventData.InputButton.Right);
        Transform 属性框 = 家园.transform.Find("动物属性框");
        Assert.True(属性框.gameObject.activeSelf);
        Assert.NotEmpty(属性框.Find("名称").GetComponent<TMP_Text>().text);
        点击(属性框.Find("出售"));
        点击(属性框.Find("出售确认面板/确认"));
        Assert.Empty(家园.存档数据.养殖数据.动物列表);
        Assert.True(游戏.钻石 > 钻石);
        Assert.False(属性框.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 指针移到生长中的田显示提示_未开垦的不显示()
    {
        搭建家园();
        游戏.钻石 = 100000;
        游戏.金币 = 100000;
        种植槽[] 槽 = 种植槽们();
        家园.尝试开垦种植槽(槽[0]);
        家园.尝试种植到槽位(槽[0], 1);
        GameObject 提示 = 家园.transform.Find("种植槽Tooltip").gameObject;
        // The tooltip shows over a growing field and hides over an unreclaimed one.
        Assert.False(提示.activeSelf);

        EventSystem.current.Hover(槽[0].gameObject);
        Assert.True(提示.activeSelf);
        Assert.NotEmpty(提示.transform.Find("名称").GetComponent<TMP_Text>().text);
        Assert.StartsWith("Growing", 提示.transform.Find("状态").GetComponent<TMP_Text>().text);
        EventSystem.current.Hover(槽[1].gameObject);
        Assert.False(提示.activeSelf);

        槽[0].获取配置().生长阶段图 = new Sprite[3];          // a plant drawn in three stages
        槽[0].加速生长(100000);
        // With three stage images set and a large boost, the field matures and still shows the
        // tooltip.
        Assert.True(Engine.RunUntil(() => 槽[0].当前状态 == 种植槽状态枚举.成熟, 120));
        EventSystem.current.Hover(槽[0].gameObject);
        Assert.True(提示.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 选中果实点在动物范围里放下_饿了的动物吃掉_范围外不放()
    {
        搭建家园();
        家园.显示家园();
        Engine.Step();
        游戏.资源.简历 = 100000;
        点击(养殖管理器.Instance.购买入口按钮);
        点击(家园.transform.Find("抽动物").GetChild(0).Find("购买"));
        动物存档 动物 = Assert.Single(家园.存档数据.养殖数据.动物列表);
        养殖区存档 养殖 = 家园.存档数据.养殖数据;
        家园.存档数据.背包数据.果实数量[(int)果实类型.牧草果] = 1;
        点击(家园.transform.Find("底部功能栏/仓库"));            // the bag opens with the fruit chosen
        Engine.Step();

        // A left click at a screen point; the animals' range spans -600..600 x -200..200 there.
        void 点(float x, float y)
        {
            // Press, hold two frames, release, then one frame so the release is handled.
            Engine.SetMousePosition(new Vector3(x, y, 0f));
            Engine.PressKey(KeyCode.Mouse0);
            Engine.Run(2);
            Engine.ReleaseKey(KeyCode.Mouse0);
            Engine.Step();
        }
        // A click at (960, 540) places no fruit.
        点(960f, 540f);
        Assert.Empty(养殖.投喂果实列表);
        float 动物X = 家园.GetComponentInChildren<动物行为>().GetComponent<RectTransform>().anchoredPosition.x;
        float x = 动物X > 0f ? 动物X - 400f : 动物X + 400f;        // clear of the animal
        点(x, 0f);
        投喂果实存档 果实 = Assert.Single(养殖.投喂果实列表);
        // The fruit lands at the clicked x, and the bag's only 牧草果 is used.
        Assert.Equal(x, 果实.位置X);
        Assert.Equal(0, 家园.存档数据.背包数据.果实数量[(int)果实类型.牧草果]);

        动物.饥饿值 = 50f;
        // At hunger 50 the animal eats the fruit within 1200 frames, leaving one manure and
        // raising its hunger value.
        Assert.True(Engine.RunUntil(() => 养殖.投喂果实列表.Count == 0, 1200));
        Assert.Equal(1, 家园.存档数据.背包数据.粪便数量);
        Assert.True(动物.饥饿值 > 50f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 选中果实时点范围里的家园按钮不放果实()
    {
        搭建家园();
        家园.显示家园();
        Engine.Step();
        家园.存档数据.背包数据.果实数量[(int)果实类型.牧草果] = 2;
        点击(家园.transform.Find("底部功能栏/仓库"));            // the bag opens with the fruit chosen
        Engine.Step();

        点击(家园背包管理器.Instance.出售当前按钮);               // sells one, in the animals' range
        Engine.Run(2);
        // The button sells one of the two fruits, and no fruit is placed even though the click
        // lies in the animals' range.
        Assert.Equal(1, 家园.存档数据.背包数据.果实数量[(int)果实类型.牧草果]);
        Assert.Empty(家园.存档数据.养殖数据.投喂果实列表);
        Assert.Empty(Engine.Exceptions);
    }
}
