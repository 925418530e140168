using System;
using System.Collections.Generic;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The bosses part's jobs: Steam without a client, DLC ownership and the DLC reward, legendary
/// and old-god bosses, an outer-domain run, the mirror world, DLC monster skills.
public class BossesTests : GameTest, IDisposable
{
    const uint 支持者包 = 增强SteamDLC检测器.支持者包DLCAppId;

    public BossesTests()
    {
        SteamStandIn.Reset();
        SteamManager.Shutdown(); // its state is static: start each test with the API closed
        外域管理.重置外域静态进度(); // static too: start outside the outer domains, no old god beaten
        // The legendary window's last choice (boss, difficulty) is kept in statics for the session: none yet.
        typeof(传奇BOSSUI).GetField("运行时已缓存上次选择", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    /// Leaves no Steam client, no open API and no outer domain behind for the other tests.
    void IDisposable.Dispose()
    {
        SteamStandIn.Reset();
        SteamManager.Shutdown();
        外域管理.重置外域静态进度();
        Dispose();
    }

    // ---- Steam ----

    [Fact]
    public void 没有Steam客户端时初始化失败并退避重试()
    {
        Engine.Boot(); // [RuntimeInitializeOnLoadMethod] creates the SteamManager
        Engine.Exceptions.Clear(); // 禁用日志's Windows-only FreeConsole throws here
        int 尝试 = SteamManager.初始化尝试总次数;
        Engine.Run(60 * 4);                      // the first attempt waits 3 s
        Assert.Equal(尝试 + 1, SteamManager.初始化尝试总次数);
        Assert.False(SteamManager.Initialized);
        Assert.Equal("SteamAPI.Init失败", SteamManager.最近状态摘要);
        Engine.Run(60 * 4);                      // the next one waits 5 s
        Assert.Equal(尝试 + 1, SteamManager.初始化尝试总次数);
        Engine.Run(60 * 2);
        Assert.Equal(尝试 + 2, SteamManager.初始化尝试总次数);
        Assert.False(SteamManager.IsUsable());

        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 诊断菜单重置Steam会关闭并重新连接()
    {
        SteamStandIn.ClientRunning = true;
        Assert.True(SteamManager.ForceImmediateInitialize());
        var 状态 = 增强Steam状态管理器.确保实例();

        状态.重置Steam状态();
        Assert.False(SteamManager.Initialized);  // the API was closed
        Assert.Equal("Steam API已关闭", SteamManager.最近状态摘要);
        Engine.Run(60 * 3);
        Assert.True(SteamManager.Initialized);
        Assert.True(状态.获取Steam初始化状态());
        Assert.True(状态.是否处于健康状态());      // the manager's own state left 初始化中
    }

    [Fact]
    public void DLC未拥有时拒绝_拥有后通过()
    {
        var 检测 = 增强SteamDLC检测器.确保实例();
        var 皮肤 = new GameObject("幻化_支持者包_魅魔").AddComponent<幻化base>();
        皮肤.幻化ID = "幻化_支持者包_魅魔";
        皮肤.需要DLC = true;
        皮肤.DLC_AppID = 支持者包;
        Assert.False(检测.验证幻化可用(皮肤));   // no Steam client

        SteamStandIn.ClientRunning = true;
        SteamManager.ForceImmediateInitialize();
        检测.主动刷新DLC状态(支持者包);
        Assert.False(检测.验证幻化可用(皮肤));   // Steam runs, the DLC is not owned

        SteamStandIn.OwnedApps.Add(支持者包);    // bought
        检测.主动刷新DLC状态(支持者包);
        Assert.True(检测.验证幻化可用(皮肤));
    }

    [Fact]
    public void 确认过的DLC在没有Steam时凭本机缓存认定()
    {
        SteamStandIn.ClientRunning = true;
        SteamStandIn.OwnedApps.Add(支持者包);
        SteamManager.ForceImmediateInitialize();
        Assert.True(增强SteamDLC检测器.确保实例().宽松检测DLC是否已购买(支持者包));
        PlayerPrefs.Save();

        // Next start without a Steam client: the ownership confirmed on this machine counts,
        // another DLC does not.
        Engine.Reset();
        SteamStandIn.Reset();
        SteamManager.Shutdown();
        var 检测 = 增强SteamDLC检测器.确保实例();
        Assert.True(检测.宽松检测DLC是否已购买(支持者包));
        Assert.False(检测.宽松检测DLC是否已购买(4539660u));
    }

    // ---- legendary bosses ----

    /// The map's legendary boss window in the main scene (the bosses it offers are its prefabs).
    static 传奇BOSSUI 传奇窗口() => 层级.Instance.地图UI.GetComponent<地图>().传奇BOSSUI.GetComponent<传奇BOSSUI>();

    /// The scene's dragon in extreme mode, tier 1, as the anchor sets it up for a fight.
    static 传奇BOSS_龙 极境龙()
    {
        var go = UnityEngine.Object.Instantiate(传奇窗口().大肌霸龙);
        go.SetActive(false);
        var 龙 = go.GetComponent<传奇BOSS_龙>();
        龙.是极境模式 = true;
        龙.极境档位 = 1;
        龙.true_maxHP = 龙.maxhp = 1000000;
        龙.true_hp = 龙.hp = 1000000;
        龙.应用极境运行时配置();
        return 龙;
    }

    /// The main scene with its save system holding slot 1.
    static 存档类 存档槽()
    {
        存档 存档 = 主场景.建造();
        存档.序号 = 0;
        return 存档.存档1 = new 存档类();
    }

    static character 英雄()
    {
        var go = new GameObject("英雄");
        go.SetActive(false);
        var c = go.AddComponent<character>();
        c.类型 = character.角色类型.玩家;
        c.角色队伍 = character.队伍.玩家;
        c.true_hp = c.true_maxHP = 1000;
        return c;
    }

    [Fact]
    public void 极境大肌霸龙复活一次_再被击倒后解锁下一个BOSS_污秽宝箱入包()
    {
        存档类 存档 = 存档槽();
        传奇BOSS_龙 龙 = 极境龙();
        龙.类型 = character.角色类型.BOSS;
        龙.是传奇BOSS = true;
        龙.选择难度 = 6;
        龙.凶手 = 英雄();
        Assert.Equal(1, 龙.极境复活次数上限);

        龙.true_hp = 0;
        龙.开始死亡();
        Assert.Equal(245000, 龙.true_hp);           // tier 1 refills 24.5%
        Assert.Equal(245000, 龙.hp);
        Assert.NotEqual(角色状态.死亡, 龙.状态);
        Assert.False(存档.传奇BOSS_悲伤小丑已解锁);

        龙.true_hp = 0;
        龙.开始死亡();                               // the single revive is spent
        Assert.Equal(角色状态.死亡, 龙.状态);
        Assert.Equal(1, 龙._极境已复活次数);
        Assert.True(存档.传奇BOSS_悲伤小丑已解锁);
        Assert.True(传奇BOSSUI.悲伤小丑已解锁());
        Assert.Equal(1, GamePlay.Instance.库存管理.获取物品数量("污秽宝箱")); // difficulty 6's chest, in the bag
    }

    [Fact]
    public void 难度不足或玩家未胜时不解锁下一个BOSS()
    {
        存档类 存档 = 存档槽();
        var 小丑 = UnityEngine.Object.Instantiate(传奇窗口().悲伤小丑).GetComponent<传奇BOSS_小丑>();
        小丑.凶手 = 英雄();
        传奇BOSSUI.尝试按顺序解锁下一个(小丑, 5);  // below difficulty 6
        Assert.False(存档.传奇BOSS_毒蛛王已解锁);
        小丑.凶手 = null;                              // no player killed it, none alive
        传奇BOSSUI.尝试按顺序解锁下一个(小丑, 6);
        Assert.False(存档.传奇BOSS_毒蛛王已解锁);
        小丑.凶手 = 英雄();
        传奇BOSSUI.尝试按顺序解锁下一个(小丑, 6);
        Assert.True(存档.传奇BOSS_毒蛛王已解锁);     // clown -> spider king, one step only
        Assert.False(存档.传奇BOSS_医生已解锁);
    }

    [Fact]
    public void 小丑首次启用保留BOSS的尺寸()
    {
        主场景.建造();
        var 小丑 = UnityEngine.Object.Instantiate(传奇窗口().悲伤小丑, 层级.Instance.敌人层).GetComponent<传奇BOSS_小丑>();
        Engine.Step();                                 // enabled as a boss (size 1.8), then Start
        Assert.Equal(Vector3.one * 1.8f, 小丑.transform.localScale);
        小丑.gameObject.SetActive(false);
        小丑.gameObject.SetActive(true);
        Assert.Equal(Vector3.one * 1.8f, 小丑.transform.localScale);
    }

    [Fact]
    public void 非极境传奇BOSS不复活_仍有生命时不死()
    {
        主场景.建造();
        传奇BOSS_龙 龙 = 极境龙();
        龙.开始死亡();                               // still at full HP: ignored
        Assert.Equal(1000000, 龙.true_hp);
        龙.是极境模式 = false;
        龙.应用极境运行时配置();
        龙.true_hp = 0;
        龙.开始死亡();
        Assert.Equal(0, 龙.true_hp);
        Assert.Equal(0, 龙._极境已复活次数);
        Assert.True(龙.免疫秒杀与处决);
    }

    [Fact]
    public void 小丑之后的六个传奇BOSS从卡片开战_地狱S击败后解锁下一个()
    {
        存档类 玩家存档 = 存档槽();
        GamePlay gp = GamePlay.Instance;
        gp.冒险等级 = 60;
        gp.资源.遗迹钥匙 = 1000;
        玩家存档.传奇BOSS_悲伤小丑已解锁 = 玩家存档.传奇BOSS_毒蛛王已解锁 = true;
        character 佣兵 = 英雄();
        佣兵.transform.SetParent(层级.Instance.玩家层);
        Type[] 类 = { typeof(传奇BOSS_毒蛛王), typeof(传奇BOSS_医生), typeof(传奇BOSS_深红女爵), typeof(传奇BOSS_虚空之主), typeof(传奇BOSS_巫女), typeof(传奇BOSS_恐怖小鹿) };
        for (int i = 0; i < 类.Length; i++)
        {
            层级.Instance.存档.控件.Click_地图();
            层级.Instance.地图UI.GetComponent<地图>().点击传奇BOSS();
            传奇BOSSUI 窗口 = 传奇窗口();
            窗口.选择难度地狱S();
            Boss项目UI项 卡 = 窗口.Boss项目容器.GetChild(i + 2).GetComponent<Boss项目UI项>();
            if (i + 3 < 窗口.Boss项目容器.childCount)                // the next card is locked: no challenge button
                Assert.False(窗口.Boss项目容器.GetChild(i + 3).GetComponent<Boss项目UI项>().选择按钮.gameObject.activeSelf);
            UnityEngine.EventSystems.EventSystem.current.Click(卡.选择按钮.gameObject);
            Engine.Run(10);
            传奇BOSS基类 boss = Array.Find(层级.Instance.敌人层.GetComponentsInChildren<传奇BOSS基类>(), b => b.GetType() == 类[i]);
            Assert.True(boss != null && boss.是传奇BOSS, 类[i].Name + "\n" + string.Join("\n", Engine.Exceptions));
            Engine.Run(60 * 4);                                     // it uses its skills
            boss.凶手 = 佣兵;
            boss.true_hp = 0;
            boss.开始死亡();
            Engine.Run(60 * 3);
            Assert.True(i + 1 < 类.Length ? 传奇BOSSUI.BOSS已解锁((传奇BOSSUI.传奇BOSS类型)(i + 3)) : 传奇BOSSUI.极境模式已解锁());
        }
        Assert.Equal(6, gp.库存管理.获取物品数量("污秽宝箱"));
        Assert.DoesNotContain(Engine.Exceptions, e => e.StackTrace.Contains("传奇BOSS"));
    }

    /// A warrior in the party that neither falls nor fells the boss, keys, and the legendary window opened from the map.
    static 传奇BOSSUI 英雄开传奇窗口(out character 佣兵)
    {
        GamePlay.Instance.冒险等级 = 60;
        GamePlay.Instance.资源.遗迹钥匙 = 5;
        佣兵 = UnityEngine.Object.Instantiate(层级.Instance.角色表.战士立绘表[0], 层级.Instance.玩家层).GetComponent<character>();
        佣兵.最小物理伤害 = 佣兵.最大物理伤害 = 1;
        佣兵.maxhp = 佣兵.hp = 佣兵.true_maxHP = 佣兵.true_hp = 2000000000;
        层级.Instance.存档.控件.Click_地图();
        层级.Instance.地图UI.GetComponent<地图>().点击传奇BOSS();
        return 传奇窗口();
    }

    [Fact]
    public void 毒蛛王贴身攻击英雄时仍放出特殊技能()
    {
        存档类 玩家存档 = 存档槽();
        玩家存档.传奇BOSS_悲伤小丑已解锁 = 玩家存档.传奇BOSS_毒蛛王已解锁 = true;
        传奇BOSSUI 窗口 = 英雄开传奇窗口(out character 佣兵);
        窗口.选择难度简单();
        UnityEngine.EventSystems.EventSystem.current.Click(窗口.Boss项目容器.GetChild(2).GetComponent<Boss项目UI项>().选择按钮.gameObject);
        Engine.Run(10);
        传奇BOSS_毒蛛王 蛛王 = 层级.Instance.敌人层.GetComponentInChildren<传奇BOSS_毒蛛王>();
        佣兵.transform.position = 蛛王.transform.position;   // in its reach before its first special (2 s)

        // Attacking the hero without pause, it still uses its specials: their effects come.
        Assert.True(Engine.RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name.StartsWith("毒蛛王_") && t.name.EndsWith("(Clone)")), 60 * 10));
        Assert.Equal(角色状态.攻击, 蛛王.状态);
    }

    [Fact]
    public void 被传奇BOSS击飞的英雄落回地面()
    {
        存档槽();
        英雄开传奇窗口(out character 佣兵).挑战大肌霸龙();
        Engine.Run(10);
        传奇BOSS_龙 龙 = 层级.Instance.敌人层.GetComponentInChildren<传奇BOSS_龙>();   // its own first special comes at 2 s
        typeof(传奇BOSS基类).GetMethod("执行击飞效果", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(龙, null);
        Engine.Run(30);
        Assert.True(佣兵.transform.position.y > -2f);          // thrown up, then down to -4.27 at 0.8 s
        Engine.Run(20);
        // From then on it stands on the floor line, not sinking below it.
        Assert.False(Engine.RunUntil(() => Mathf.Abs(佣兵.transform.position.y + 2.7f) > 0.01f, 40));
    }

    // ---- the DLC reward ----

    /// The main scene with its save system (slot 1 loaded) and bag, and the claim button in the opened settings.
    static DLC奖励领取按钮 领奖场景(out 存档类 玩家存档, out 背包管理 背包)
    {
        玩家存档 = 存档槽();
        背包 = GamePlay.Instance.库存管理;
        // A hero in the party (the pack's 探险者 pieces are set pieces, whose description names the first as wearer).
        UnityEngine.Object.Instantiate(层级.Instance.角色表.战士立绘表[0], 层级.Instance.玩家层);
        增强SteamDLC检测器.确保实例();
        UnityEngine.Object.FindObjectOfType<控件>().Click_设置();
        var 按钮 = 层级.Instance.设置UI.GetComponentInChildren<DLC奖励领取按钮>();
        Engine.Step();
        Engine.Exceptions.Clear();
        return 按钮;
    }

    static int 背包物品数(背包管理 背包)
    {
        int n = 0;
        for (int i = 0; i < 背包.背包容器.childCount; i++) if (背包.获取真实仓库格子(i).获取对应物品(1) != null) n++;
        return n;
    }

    [Fact]
    public void DLC奖励未拥有时拒绝_拥有后发放一次()
    {
        DLC奖励领取按钮 按钮 = 领奖场景(out 存档类 玩家存档, out 背包管理 背包);
        UnityEngine.EventSystems.EventSystem.current.Click(按钮.gameObject);
        Engine.Run(60 * 16);                      // the button waits 15 s for the answer
        Assert.Equal(0, 背包物品数(背包));
        Assert.DoesNotContain("DLC奖励_" + 支持者包, 玩家存档.补偿已领取ID);
        Assert.True(按钮.GetComponent<Button>().interactable);

        SteamStandIn.ClientRunning = true;        // Steam runs and the user owns the pack
        SteamStandIn.OwnedApps.Add(支持者包);
        SteamManager.ForceImmediateInitialize();
        UnityEngine.EventSystems.EventSystem.current.Click(按钮.gameObject);
        Engine.Run(10);
        Assert.Equal(7, 背包物品数(背包));
        Assert.True(玩家存档.已领取支持者包);
        Assert.Contains("DLC奖励_" + 支持者包, 玩家存档.补偿已领取ID);
        Assert.False(按钮.gameObject.activeSelf);  // claimed: the button hides
    }

    [Fact]
    public void 极境龙血量降低进入狂暴阶段()
    {
        主场景.建造();
        传奇BOSS_龙 龙 = 极境龙();
        龙.移动速度 = 4f;
        龙.gameObject.SetActive(true);
        Engine.Run(3);
        float 原速 = 龙.true_移动速度;
        龙.true_hp = 600000;                           // 60%: phase 1
        Engine.Run(2);
        float 一阶段 = 龙.true_移动速度;
        龙.true_hp = 200000;                           // 20%: phase 2
        Engine.Run(2);
        Assert.True(原速 < 一阶段 && 一阶段 < 龙.true_移动速度);
        Assert.DoesNotContain(Engine.Exceptions, e => e.StackTrace.Contains("传奇BOSS基类.Update"));
    }

    [Fact]
    public void 传奇BOSS钥匙不足时拒绝_足够时开战并扣钥匙()
    {
        存档 存档 = 主场景.建造();
        GamePlay gp = GamePlay.Instance;
        gp.冒险等级 = 60;
        存档.控件.Click_地图();
        层级.Instance.地图UI.GetComponent<地图>().点击传奇BOSS();   // opens the window
        传奇BOSSUI 窗口 = 传奇窗口();
        Assert.True(窗口.isActiveAndEnabled);

        窗口.挑战大肌霸龙();                                    // no key
        Engine.Run(10);
        Assert.True(窗口.提示数量不够.activeSelf);
        Assert.Null(层级.Instance.敌人层.GetComponentInChildren<传奇BOSS_龙>());

        gp.资源.遗迹钥匙 = 5;
        窗口.挑战大肌霸龙();                                    // the easy difficulty costs one key
        Engine.Run(10);
        传奇BOSS_龙 龙 = 层级.Instance.敌人层.GetComponentInChildren<传奇BOSS_龙>();
        Assert.True(龙 != null && 龙.是传奇BOSS && gp.是BOSS战);
        Assert.Equal(4, gp.资源.遗迹钥匙);
    }

    // ---- the outer domains ----

    /// Four heroes at level 2000 (the outer domains ask for four), in the player layer.
    static character 四个佣兵()
    {
        character 佣兵 = null;
        for (int i = 0; i < 4; i++)
        {
            佣兵 = 英雄();
            佣兵.level = 2000;
            佣兵.套装层 = new GameObject("套装层").AddComponent<套装层>();
            佣兵.transform.SetParent(层级.Instance.玩家层);
        }
        return 佣兵;
    }

    /// The map opened and, from its 外域 button, the scene's outer domains panel.
    static 外域管理 打开外域(存档 存档)
    {
        存档.控件.Click_地图();
        外域管理 外域 = 层级.Instance.地图UI.GetComponentInChildren<外域管理>(true);
        UnityEngine.EventSystems.EventSystem.current.Click(外域.外域按钮.gameObject);
        Assert.True(外域.isActiveAndEnabled);
        return 外域;
    }

    [Fact]
    public void 外域法则神殿_条件不足拒绝_进入后按层数定法则刷本域怪物()
    {
        存档 存档 = 主场景.建造();
        GamePlay gp = GamePlay.Instance;
        地图 地图 = 层级.Instance.地图UI.GetComponent<地图>();
        四个佣兵();
        外域管理 外域 = 打开外域(存档);
        var zb = 层级.Instance.战斗画面.GetComponent<战斗画面>(); // the battle screen, not shown yet
        Engine.Exceptions.Clear();

        gp.冒险等级 = 3499;                                 // below the entry level
        UnityEngine.EventSystems.EventSystem.current.Click(外域.法则神殿按钮.gameObject);
        Assert.Equal(外域管理.外域副本.无, 外域管理.当前副本);

        gp.冒险等级 = 3500;
        UnityEngine.EventSystems.EventSystem.current.Click(外域.法则神殿按钮.gameObject);
        Assert.Equal(外域管理.外域副本.法则神殿, 外域管理.当前副本);
        Assert.Equal(战斗画面.场景.规则神殿, 地图.选择场景);
        Assert.StartsWith("Defence Law:", 外域.法则描述文本.text);  // floor 1's law

        // The battle starts on floor 3 of the temple: the spawner takes the temple's monsters.
        zb.当前场景 = 战斗画面.场景.规则神殿;
        zb.当前层数 = 3;
        var 刷怪 = gp.刷怪;
        刷怪.开始刷怪();
        Assert.Equal(外域.法则神殿怪物, 刷怪.当前刷怪表);
        Assert.Equal(外域管理.法则类型.时间法则, 外域管理.当前法则);
        Engine.Run(60 * 2);                                // portals open, then the wave arrives
        Assert.True(层级.Instance.敌人层.childCount > 0, string.Join("\n", Engine.Exceptions));
        Assert.StartsWith("法则守卫", 层级.Instance.敌人层.GetChild(0).name);
        Assert.StartsWith("Time Law:", 外域.法则描述文本.text);
    }

    [Fact]
    public void 外域法则神殿_防御法则下必定的暴击不暴击_物理法则下物理命中只剩五分之一()
    {
        存档 存档 = 主场景.建造();
        四个佣兵();
        GamePlay.Instance.冒险等级 = 3500;
        UnityEngine.EventSystems.EventSystem.current.Click(打开外域(存档).法则神殿按钮.gameObject); // floor 1: the Defence law
        层级.Instance.设置UI.GetComponent<设置UI>().显示伤害数字 = true;
        var zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        character 英雄 = BossesTests.英雄();
        英雄.true_最小物理伤害 = 英雄.true_最大物理伤害 = 100;
        英雄.true_暴击伤害 = 1f;
        英雄.true_暴击概率 = 1.25f;                    // always a crit: x2, and the 0.25 overflow x4 adds 1
        var 怪 = new GameObject("法则守卫").AddComponent<Monster>();
        怪.类型 = character.角色类型.怪物;
        怪.角色队伍 = character.队伍.怪物;
        怪.true_hp = 怪.true_maxHP = 100000;
        long 命中(int 层数)
        {
            zb.当前层数 = 层数;
            Engine.Run(13);                            // a monster takes one hit per 0.2 s
            long 前 = 怪.true_hp;
            var b = new GameObject("子弹").AddComponent<子弹Base>();
            b.释放人 = 英雄;
            b.伤害倍率 = 100;
            b.穿透 = 1;
            b.造成伤害(怪);
            return 前 - 怪.true_hp;
        }

        Assert.Equal(100, 命中(1));
        Assert.Equal(伤害数字.伤害类型.普通, GamePlay.Instance.伤害数字层.GetChild(0).GetComponent<伤害数字>().文字类型);
        Assert.Equal(300, 命中(2));                    // the Space law: the crit
        Assert.Equal(60, 命中(4));                     // the Physical law: a physical hit x0.2
    }

    // ---- old gods ----

    [Fact]
    public void 古神半血时古神之躯减伤一段时间后退去()
    {
        主场景.建造();
        var go = UnityEngine.Object.Instantiate(层级.Instance.地图UI.GetComponentInChildren<外域管理>(true).古神BOSS[0].Boss预制体);
        go.SetActive(false);
        var 古神 = go.GetComponent<古神BOSS_犹格索托斯>();
        古神.true_maxHP = 古神.maxhp = 1000000;
        古神.true_hp = 古神.hp = 1000000;
        go.SetActive(true);
        Engine.Run(3);
        float 原减伤 = 古神.极境全局减伤比例;

        古神.true_hp = 500000;                          // half health: phase 2
        Engine.Run(2);
        Assert.Equal(原减伤 + 0.3f, 古神.极境全局减伤比例, 3);
        Assert.True(古神.true_hp > 500000);              // and it heals

        古神.true_hp = 500000;
        Engine.Run(60 * 16);                             // the 15 s window ends
        Assert.Equal(原减伤, 古神.极境全局减伤比例, 3);

        character 佣兵 = 英雄();
        佣兵.transform.SetParent(层级.Instance.玩家层);
        佣兵.true_mp = 佣兵.true_maxMP = 500;
        古神.true_hp = 200000;                          // a quarter: phase 3
        Engine.Run(70);                                  // it drains 3% of the heroes' mana each second
        Assert.Equal(485, 佣兵.true_mp);
        Assert.DoesNotContain(Engine.Exceptions, e => e.StackTrace.Contains("古神BOSS基类.Update"));
    }

    [Fact]
    public void 古神被击杀后解锁下一难度()
    {
        存档 存档 = 主场景.建造();
        character 佣兵 = 四个佣兵();
        GamePlay.Instance.冒险等级 = 3500;
        外域管理 外域 = 打开外域(存档);
        外域.Click_打开古神墓地();
        TMPro.TextMeshProUGUI 第二难度 = 外域.古神难度按钮[1].GetComponentInChildren<TMPro.TextMeshProUGUI>();
        Assert.Equal("???", 第二难度.text);
        外域.挑战古神BOSS(0);                                   // the first old god, on the lowest difficulty
        层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景 = 战斗画面.场景.古神墓地; // the battle starts there
        GamePlay.Instance.刷怪.开始刷怪();
        Engine.Run(60);
        var 古神 = 层级.Instance.敌人层.GetComponentInChildren<古神BOSS_犹格索托斯>();
        Assert.NotNull(古神);

        古神.凶手 = 佣兵;
        for (int i = 0; i < 10 && 古神.状态 != 角色状态.死亡; i++) { 古神.true_hp = 0; 古神.开始死亡(); } // it revives first
        Engine.Run(60 * 3);
        Assert.Equal(2, 外域管理.获取古神难度解锁(0));
        外域.Click_打开古神墓地();
        Assert.Equal("Extreme SS", 第二难度.text);
    }

    // ---- Eden ----

    [Fact]
    public void 伊甸园_冒险等级不足拒绝_进入后风车进度条走满时掉落王者宝箱和经验书()
    {
        存档 存档 = 主场景.建造();
        GamePlay gp = GamePlay.Instance;
        外域管理 外域 = 打开外域(存档);
        gp.冒险等级 = 999;
        UnityEngine.EventSystems.EventSystem.current.Click(外域.伊甸园按钮.gameObject);
        Assert.Equal(外域管理.外域副本.无, 外域管理.当前副本);
        Assert.True(外域.外域提示框.activeSelf);                   // the entry condition is shown

        gp.冒险等级 = 1000;
        UnityEngine.EventSystems.EventSystem.current.Click(外域.伊甸园按钮.gameObject);
        Assert.Equal(战斗画面.场景.伊甸园, 层级.Instance.地图UI.GetComponent<地图>().选择场景);
        层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景 = 战斗画面.场景.伊甸园; // the battle starts there
        gp.战斗模式 = true;
        gp.刷怪.开始刷怪();
        // The windmill's bar fills toward the next chest, and starts again after it.
        Image 进度 = 层级.Instance.场景层.Find("伊甸园/0/风车/进度条/进度条").GetComponent<Image>();
        Engine.Run(60 * 30);
        Assert.InRange(进度.fillAmount, 0.4f, 0.6f);
        Engine.Run(60 * 31);
        Assert.InRange(进度.fillAmount, 0f, 0.1f);
        var 掉落 = new List<string>();
        foreach (Transform t in 层级.Instance.掉落层) 掉落.Add(t.name);
        Assert.Equal(4, 掉落.Count);                               // a chest and three books a minute
        Assert.Contains("王者宝箱(Clone)", 掉落);
        Assert.All(掉落, n => Assert.Matches("王者宝箱|经验书", n));
    }

    [Fact]
    public void 从启动点击外域按钮打开外域_新游戏进伊甸园被拒()
    {
        var 输出 = new System.IO.StringWriter();
        启动.运行(new System.IO.StringReader("标题画面.Click_开始游戏\n存档.新建存档 0\n创建角色预制体#1.Click_创建角色\n"
            + "控件.Click_地图\nclick 外域按钮\n外域管理.Click_进入伊甸园\n"), 输出);
        Assert.Contains("> 外域管理.Click_进入伊甸园\n  外域提示文本: Unlock: adventure level 1000", 输出.ToString().Replace("\r", ""));
    }

    [Fact]
    public void 从启动打开两个子地图_区域无DLC被拒()
    {
        var 输出 = new System.IO.StringWriter();
        启动.运行(new System.IO.StringReader("标题画面.Click_开始游戏\n存档.新建存档 0\n创建角色预制体#1.Click_创建角色\n"
            + "控件.Click_地图\nclick 东方大陆按钮\nclick 南天门按钮\nclick 诸神黄昏按钮\nclick 彩虹桥按钮\n"), 输出);
        string 屏幕 = 输出.ToString().Replace("\r", "");
        Assert.Contains("> click 南天门按钮\n  外域提示文本: Requires the Eastern Myths DLC", 屏幕);
        Assert.Contains("> click 彩虹桥按钮\n  外域提示文本: Requires the Ragnarok DLC", 屏幕);
    }

    [Fact]
    public void 解锁的伊甸园节点先询问_否关闭_是进入伊甸园()
    {
        存档槽();
        层级.Instance.存档.设置标题态禁止进入战斗(false, "测试");   // a game is loaded
        GamePlay.Instance.冒险等级 = 1000;
        层级.Instance.存档.控件.Click_地图();
        地图 地图 = 层级.Instance.地图UI.GetComponent<地图>();
        关卡信息 伊甸园 = 地图.transform.Find("伊甸园").GetComponent<关卡信息>();
        GameObject 提示 = 地图.transform.Find("进入伊甸园提示框").gameObject;
        Assert.False(提示.activeSelf);
        伊甸园.鼠标点击();
        Assert.True(提示.activeSelf);
        UnityEngine.EventSystems.EventSystem.current.Click(提示.transform.Find("否").gameObject);
        Assert.False(提示.activeSelf);
        伊甸园.鼠标点击();
        UnityEngine.EventSystems.EventSystem.current.Click(提示.transform.Find("是").gameObject);
        Assert.Equal(战斗画面.场景.伊甸园, 层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景);
        Assert.False(地图.gameObject.activeSelf);
    }

    // ---- the mirror world ----

    static 刷怪管理 镜世界战斗(int 波次, params string[] 佣兵名)
    {
        主场景.建造();
        foreach (string 名 in 佣兵名)
        {
            var 佣兵 = 英雄();
            佣兵.Cname = 名;
            佣兵.最小物理伤害 = 佣兵.最大物理伤害 = 100;
            佣兵.maxhp = 1000;
            佣兵.transform.SetParent(层级.Instance.玩家层);
        }
        var zb = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        zb.当前场景 = 战斗画面.场景.镜世界;
        zb.当前层数 = 1;
        var 刷怪 = GamePlay.Instance.刷怪;
        刷怪.当前波次 = 波次;
        Engine.Exceptions.Clear();
        刷怪.开始刷怪();
        Engine.Run(60);                                    // the portal opens for 0.8 s
        return 刷怪;
    }

    static List<character> 敌人()
    {
        var 结果 = new List<character>();
        foreach (Transform t in 层级.Instance.敌人层)
            if (t.GetComponent<character>() != null) 结果.Add(t.GetComponent<character>());
        return 结果;
    }

    [Fact]
    public void 镜世界每个上场佣兵生成一个敌方镜像()
    {
        镜世界战斗(1, "阿甲", "阿乙");
        List<character> 镜像 = 敌人();
        Assert.Equal(2, 镜像.Count);
        Assert.All(镜像, m => Assert.Equal(character.队伍.怪物, m.角色队伍));
        Assert.Equal(new[] { "阿甲", "阿乙" }, 镜像.ConvertAll(m => m.镜世界镜像标记.本体名称));
        Assert.All(镜像, m => Assert.Equal(m.true_maxHP, m.true_hp));
    }

    [Fact]
    public void 镜世界末波生成一个加强的镜像BOSS()
    {
        镜世界战斗(5, "阿甲");                              // floor 1: 5 waves, the last is the boss
        List<character> 镜像 = 敌人();
        Assert.Single(镜像);
        Assert.Equal(character.角色类型.BOSS, 镜像[0].类型);
        Assert.True(镜像[0].镜世界镜像标记.是BOSS镜像);
        Assert.Equal(2f, 镜像[0].镜世界镜像标记.数值增益倍率);
        Assert.True(GamePlay.Instance.是BOSS战);
    }

    // ---- DLC monster support skills ----

    [Fact]
    public void 天军犒赏为存活怪物回血()
    {
        主场景.建枢纽();
        character 怪(string 名, long hp)
        {
            var go = new GameObject(名);
            go.transform.SetParent(层级.Instance.敌人层);
            var m = go.AddComponent<Monster>();
            m.角色队伍 = character.队伍.怪物;
            m.true_maxHP = 1000;
            m.true_hp = hp;
            return m;
        }
        character 施法者 = 怪("施法者", 500), 伤员 = 怪("伤员", 950), 死者 = 怪("死者", 0);
        Engine.Step();
        施法者.true_hp = 500; 伤员.true_hp = 950; 死者.true_hp = 0;
        var 技能 = 施法者.gameObject.AddComponent<DLC天军犒赏>();
        技能.释放者 = 施法者;
        施法者.StartCoroutine(技能.释放技能());
        Engine.Run(30);                                   // 0.25 s before it lands
        Assert.Equal(620, 施法者.true_hp);                 // +12% of max
        Assert.Equal(1000, 伤员.true_hp);                  // capped at max
        Assert.Equal(0, 死者.true_hp);
    }

    [Fact]
    public void 诸神黄昏小怪蓄力时死去_熔岩爆裂不再伤到英雄()
    {
        主场景.建枢纽();
        层级.Instance.战斗画面.GetComponent<战斗画面>().当前场景 = 战斗画面.场景.彩虹桥;
        character 佣兵 = 英雄();
        佣兵.transform.SetParent(层级.Instance.玩家层);
        var 怪 = new GameObject("火巨人").AddComponent<Monster>();
        怪.transform.SetParent(层级.Instance.敌人层);
        怪.Cname = "火巨人";
        怪.角色队伍 = character.队伍.怪物;
        Engine.Step();
        怪.true_hp = 怪.true_maxHP = 1000;
        DLC敌人AI增强.尝试驱动技能(怪, 10f);            // its turn: the lava burst at its feet winds up 0.55 s
        怪.true_hp = 0;                                // and it dies meanwhile
        怪.状态 = 角色状态.死亡;
        Engine.Run(60);
        Assert.Equal(1000, 佣兵.true_hp);
    }
}
