/*
 * xUnit tests that drive recruiting, team fielding, the guide's task chain, map selection, class
 * change and the recruit market's draws through the same button handlers the UI calls. Nearly
 * every test first builds a save scene with 造存档场景 and then calls 进入战斗, and most of the helpers
 * here need that setup in place. The helpers read and change shared singletons: GamePlay.Instance
 * for gold, diamonds and 资源 counts, and 层级.Instance for the layers and panels. The test checks
 * gold and resource counts, the parent a hero ends up under (玩家层, 待战区 or 复活区), and which panels
 * are active. Engine.Step and Engine.Run advance frames so work spread over frames can finish
 * before the asserts, and clearing Engine.Exceptions first means a later Assert.Empty only sees
 * errors raised by the action under test.
 */
using TMPro;
using UnityEngine;
using Xunit;

/// The flow part's jobs around the team: recruiting, fielding, the guide's quests, maps, class change.
public partial class FlowTests
{
    // ---- recruiting ----

    /// A copy of the market's recruit card, its hero standing in it as 创建随机角色项 leaves one.
    private 创建角色预制体 造招募卡(string 名字, int 价格)
    {
        // Copies the first card in the 招募 container rather than building one, so the new card
        // keeps every field and child that the purchase reads; the copy is not parented into the
        // container.
        创建角色预制体 卡 = UnityEngine.Object.Instantiate(层级.Instance.招募UI.GetComponent<招募>().容器.GetChild(0).GetComponent<创建角色预制体>());
        卡.价格 = 价格;
        // The hero goes under the card's second child, so it is not in 玩家层 until a purchase moves
        // it there.
        卡.角色 = 造英雄(名字, 卡.transform.GetChild(1)).gameObject;
        return 卡;
    }

    /// <summary>
    /// Builds a bare hero: a child named 外观 with a SortingGroup, plus a Rigidbody2D, a
    /// CapsuleCollider2D and a character whose Cname is the given name. The hero is placed under
    /// the given layer last, so the caller chooses whether it starts on the field, in 待战区 or in
    /// 复活区.
    /// </summary>
    private static character 造英雄(string 名字, Transform 层)
    {
        GameObject 英雄 = new GameObject(名字);
        new GameObject("外观").AddComponent<UnityEngine.Rendering.SortingGroup>().transform.SetParent(英雄.transform);
        英雄.AddComponent<Rigidbody2D>();
        英雄.AddComponent<CapsuleCollider2D>();
        character c = 英雄.AddComponent<character>();
        c.Cname = 名字;
        英雄.transform.SetParent(层);
        return c;
    }

    [Fact]
    public void 招募_买下英雄扣金币并入队()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay.Instance.金币 = 500;
        创建角色预制体 卡 = 造招募卡("阿尔", 120);
        // Empties the shared exception list so that errors logged while the scene was set up are
        // not counted against the purchase.
        Engine.Exceptions.Clear();

        卡.Click_购买角色();

        // 500 gold less the card's price of 120 leaves 380.
        Assert.Equal(380, GamePlay.Instance.金币);
        Assert.Same(层级.Instance.玩家层, 卡.角色.transform.parent);
        // The purchase must leave the hero's 技能表 as a direct child of the hero.
        Assert.Same(卡.角色.transform, 卡.角色.GetComponent<character>().技能表.parent);
        Assert.False(层级.Instance.招募UI.activeSelf);
    }

    [Fact]
    public void 招募_满员或金币不足不入队_第五人进待战区()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay gp = GamePlay.Instance;
        // With 50 gold the card priced 120 cannot be bought, so gold stays 50 and the hero stays
        // on the card.
        gp.金币 = 50;
        创建角色预制体 贵 = 造招募卡("贵", 120);
        贵.Click_购买角色();
        Assert.Equal(50, gp.金币);
        Assert.NotSame(层级.Instance.玩家层, 贵.角色.transform.parent);

        gp.金币 = 10000;
        gp.冒险等级 = 4; // room for 3 + 4 / 2 = 5
        // Five purchases at 100 gold each: the first four fill 玩家层 and the fifth goes to 待战区, as
        // the asserts below check.
        for (int i = 0; i < 5; i++)
            造招募卡("员" + i, 100).Click_购买角色();
        Assert.Equal(4, 层级.Instance.玩家层.childCount);
        Assert.Equal(1, 层级.Instance.待战区.childCount);
        创建角色预制体 第六 = 造招募卡("第六", 100);
        第六.Click_购买角色();
        // 10000 less five purchases at 100 is 9500. The sixth purchase is refused, so it takes no
        // gold and 待战区 still holds one hero.
        Assert.Equal(9500, gp.金币);
        Assert.Equal(1, 层级.Instance.待战区.childCount);
    }

    [Fact]
    public void 招募_简历招募扣五份简历_读条走完弹出角色框()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        层级 h = 层级.Instance;
        h.招募角色框.SetActive(false);
        h.招募读条框.SetActive(false);
        招募 招募 = h.招募UI.GetComponent<招募>();
        GamePlay.Instance.资源.简历 = 9;

        招募.点击简历招募();
        // A single 简历 recruit costs five, so 9 drops to 4 and the loading bar opens.
        Assert.Equal(4, GamePlay.Instance.资源.简历);
        Assert.True(h.招募读条框.activeSelf);
        // Runs at most 120 frames waiting for the hero box. The loading bar must be closed by the
        // time the box shows.
        Assert.True(Engine.RunUntil(() => h.招募角色框.activeSelf, 120));
        Assert.False(h.招募读条框.activeSelf);

        // Four résumés are not enough for another, nor for three at once: the hint says so.
        h.招募角色框.SetActive(false);
        招募.点击简历招募();
        Assert.Equal(4, GamePlay.Instance.资源.简历);
        Assert.True(招募.提示猎头没材料.activeSelf);
        招募.提示猎头没材料.SetActive(false);
        // A triple recruit with 4 résumés must not throw, must not spend any, and must set the
        // hint's text.
        招募.点击简历三连招募();
        Assert.Empty(Engine.Exceptions);
        Assert.Equal(4, GamePlay.Instance.资源.简历);
        Assert.Equal("Not enough résumés", 招募.提示猎头没材料.GetComponent<TextMeshProUGUI>().text);
    }

    // ---- the team ----

    private 队伍管理项 造队伍项(character 角色)
    {
        // Makes an entry by hand from the panel's own prefab and wires it to the hero and the
        // panel, without waiting for the panel to list its heroes.
        队伍管理 队伍 = 层级.Instance.队伍管理ui.GetComponent<队伍管理>();
        队伍管理项 项 = UnityEngine.Object.Instantiate(队伍.队伍管理项, 队伍.transform).GetComponent<队伍管理项>();
        项.对应角色 = 角色;
        项.队伍管理 = 队伍;
        return 项;
    }

    /// The team panel (the scene holds it with its entry prefab), opened.
    private void 造队伍面板()
    {
        层级.Instance.队伍管理ui.SetActive(true);
    }

    [Fact]
    public void 队伍_待战英雄上场_上场英雄下场()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        造队伍面板();
        character 甲 = 造英雄("甲", 层级.Instance.玩家层);
        character 乙 = 造英雄("乙", 层级.Instance.待战区);
        // A hero in 待战区 is expected to be inactive, so the test matches that before it steps a
        // frame.
        乙.gameObject.SetActive(false);
        Engine.Step();
        Engine.Exceptions.Clear();

        // 上场 on a waiting hero moves him to 玩家层 and activates him. On a fielded hero it sends him
        // to 待战区 and deactivates him.
        造队伍项(乙).Click_上场();
        Assert.Same(层级.Instance.玩家层, 乙.transform.parent);
        Assert.True(乙.gameObject.activeSelf);

        造队伍项(甲).Click_上场();
        Assert.Same(层级.Instance.待战区, 甲.transform.parent);
        Assert.False(甲.gameObject.activeSelf);
    }

    [Fact]
    public void 队伍_最多上场四人_至少留一人()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        造队伍面板();
        // Four heroes fill the field, so the fifth one's 上场 is refused and the entry shows its
        // warning text.
        for (int i = 0; i < 4; i++)
            造英雄("上" + i, 层级.Instance.玩家层);
        character 第五 = 造英雄("第五", 层级.Instance.待战区);
        Engine.Step();

        队伍管理项 项 = 造队伍项(第五);
        项.Click_上场();
        Assert.Same(层级.Instance.待战区, 第五.transform.parent);
        Assert.True(项.警告文本.activeSelf);

        // Each pass benches whoever is currently first in 玩家层, which leaves one hero on the field
        // after three passes. 上场 on that last hero must then keep him in 玩家层.
        for (int i = 0; i < 3; i++)
            造队伍项(层级.Instance.玩家层.GetChild(0).GetComponent<character>()).Click_上场();
        character 最后 = 层级.Instance.玩家层.GetChild(0).GetComponent<character>();
        造队伍项(最后).Click_上场();
        Assert.Same(层级.Instance.玩家层, 最后.transform.parent);
    }

    [Fact]
    public void 队伍_解雇英雄按等级品质得灵魂石()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        造英雄("甲", 层级.Instance.玩家层);
        character 乙 = 造英雄("乙", 层级.Instance.玩家层);
        乙.level = 10;
        乙.品质 = 3;
        造队伍面板();
        // One frame lets the opened panel build its entries before the test searches them for 乙.
        Engine.Step();
        Transform 容器 = 层级.Instance.队伍管理ui.GetComponent<队伍管理>().容器;
        // Finds the entry the panel made for 乙, not a hand-made one, so the later check can see it
        // leave the list.
        队伍管理项 项 = System.Array.Find(容器.GetComponentsInChildren<队伍管理项>(), x => x.对应角色 == 乙);

        项.Click_解雇();
        Transform 提示 = 层级.Instance.解雇提示框.transform;
        Assert.True(提示.gameObject.activeSelf);
        // The second child of the confirm box must carry the gain text, with a number in it.
        Assert.Matches(@"^Gain \d+ talent value$", 提示.GetChild(1).GetComponent<TextMeshProUGUI>().text);
        层级.Instance.Click_解雇角色();
        Engine.Step();

        // (100 + 10 × 10 × 1.8) × 2 for quality 3.
        Assert.Equal(560, GamePlay.Instance.资源.灵魂石);
        // Compares with == rather than Assert.Null, because a destroyed UnityEngine.Object
        // compares equal to null through Unity's overloaded operator while the C# reference is
        // still set.
        Assert.True(乙 == null);
        Assert.False(提示.gameObject.activeSelf);
        // The open list, refreshed at the end of that frame, drops his entry by the next.
        Engine.Step();
        // Uses ReferenceEquals so that Unity's overloaded == does not match the destroyed hero
        // against null.
        Assert.DoesNotContain(容器.GetComponentsInChildren<队伍管理项>(), x => ReferenceEquals(x.对应角色, 乙));
    }

    [Fact]
    public void 队伍_英雄都在待战区时打开面板列出他们()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        // The only hero sits inactive in 待战区, so opening the team panel with 玩家层 empty must
        // neither throw nor leave him out of the list.
        character 乙 = 造英雄("乙", 层级.Instance.待战区);
        乙.gameObject.SetActive(false);
        Engine.Step();
        Engine.Exceptions.Clear();

        s.控件.Click_队伍();
        Engine.Step();

        Assert.Empty(Engine.Exceptions);
        Transform 容器 = 层级.Instance.队伍管理ui.GetComponent<队伍管理>().容器;
        Assert.Contains(容器.GetComponentsInChildren<队伍管理项>(), x => x.对应角色 == 乙);
    }

    [Fact]
    public void 背包_英雄都在复活时也能打开()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        // The only hero is in 复活区, and the single-hero attribute box is closed before the bag is
        // opened.
        造英雄("乙", 层级.Instance.复活区);
        层级.Instance.单独角色属性框.gameObject.SetActive(false);
        Engine.Step();

        GamePlay.Instance.Click_打开背包();

        Assert.True(层级.Instance.背包.activeSelf);
    }

    // ---- quests (the guide's task chain) ----

    [Fact]
    public void 任务_招募佣兵一步完成后推进并发简历()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        新手引导管理器 引导 = 造<新手引导管理器>();
        Engine.Step();
        // Sets the guide straight to task 10, so the purchase below is the event that task is
        // waiting for.
        引导.当前任务序号 = 10;
        GamePlay.Instance.金币 = 500;

        造招募卡("阿尔", 100).Click_购买角色();

        Assert.True(引导.当前任务序号 > 10);
        // The 简历 count after the task advances is expected to be exactly 15.
        Assert.Equal(15, GamePlay.Instance.资源.简历);
    }

    [Fact]
    public void 任务_别的步骤的事件不推进_奖励只发一次()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        新手引导管理器 引导 = 造<新手引导管理器>();
        Engine.Step();
        引导.当前任务序号 = 1;

        // The boss event comes while task 1 is current, so it must neither advance the task nor
        // pay gold.
        引导.击败Boss完成();
        Assert.Equal(1, 引导.当前任务序号);
        Assert.Equal(0, GamePlay.Instance.金币);

        引导.第一场战斗开始();
        Assert.Equal(2000, GamePlay.Instance.金币);
        // Winding the task back to 1 and sending the same event again must not pay the 2000 gold a
        // second time.
        引导.当前任务序号 = 1;
        引导.第一场战斗开始();
        Assert.Equal(2000, GamePlay.Instance.金币);
    }

    [Fact]
    public void 任务_右键拖动任务面板移动它并推进移动窗口一步_左键拖动不算()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        新手引导管理器 引导 = 造<新手引导管理器>();
        Engine.Step();
        引导.当前任务序号 = 7;
        s.控件.Click_任务();
        RectTransform 面板 = 层级.Instance.任务UI.GetComponent<RectTransform>();
        Vector2 原位 = 面板.anchoredPosition;
        var 事件 = UnityEngine.EventSystems.EventSystem.current;

        // Drag with no button given is expected to use the left button, which must neither move
        // the panel nor advance task 7.
        事件.Drag(面板.gameObject, new Vector2(200, 0));
        Assert.Equal(原位, 面板.anchoredPosition);
        Assert.Equal(7, 引导.当前任务序号);

        事件.Drag(面板.gameObject, new Vector2(200, 0), UnityEngine.EventSystems.PointerEventData.InputButton.Right);
        // A right-button drag moves the panel by exactly the drag vector, 200 along x, and takes
        // task 7 to 8.
        Assert.Equal(原位 + new Vector2(200, 0), 面板.anchoredPosition);
        Assert.Equal(8, 引导.当前任务序号);
    }

    // ---- maps ----

    /// The map panel, open, and its node of that map.
    private static 关卡信息 造地图(战斗画面.场景 场景)
    {
        层级.Instance.地图UI.SetActive(true);
        // The map node is looked up by the child whose name matches the 场景 enum value's name.
        return 层级.Instance.地图UI.transform.Find(场景.ToString()).GetComponent<关卡信息>();
    }

    [Fact]
    public void 地图_点关卡再进入游戏_战斗切到该场景()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        关卡信息 旧镇 = 造地图(战斗画面.场景.旧镇);
        战斗画面 战斗 = 层级.Instance.战斗画面.GetComponent<战斗画面>();

        // Clicking the node only records the selection on the map. The battle switches scene only
        // after Click_进入游戏.
        旧镇.鼠标点击();
        Assert.Equal(战斗画面.场景.旧镇, 旧镇.地图.选择场景);
        旧镇.地图.Click_进入游戏();

        Assert.Equal(战斗画面.场景.旧镇, 战斗.当前场景);
        Assert.False(层级.Instance.地图UI.activeSelf);
    }

    [Fact]
    public void 地图_只能选已解锁的难度()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        关卡信息 旧镇 = 造地图(战斗画面.场景.旧镇);
        战斗画面 战斗 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        战斗.旧镇难度解锁 = 2;
        GamePlay.Instance.冒险等级 = 5;                     // 旧镇 opens: its buttons show
        旧镇.鼠标点击();
        var 事件 = UnityEngine.EventSystems.EventSystem.current;

        // Clicking the difficulty at index 2, which is above the unlock level of 2 set above, must
        // leave the record at 1 and show that button's lock mark.
        事件.Click(旧镇.地图.难度容器.GetChild(2).gameObject);
        Assert.Equal(1, 战斗.旧镇难度选择记录);
        Assert.True(旧镇.地图.难度容器.GetChild(2).GetChild(2).gameObject.activeSelf); // its lock mark
        事件.Click(旧镇.地图.难度容器.GetChild(1).gameObject);
        Assert.Equal(2, 战斗.旧镇难度选择记录);
        事件.Click(旧镇.地图.进入游戏);
        // Entering the game carries the recorded difficulty over to 战斗.当前场景难度.
        Assert.Equal(2, 战斗.当前场景难度);
    }

    [Fact]
    public void 地图_旧镇普通50层开女妖花园_简单50层不开()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        关卡信息 花园 = 造地图(战斗画面.场景.女妖花园);
        战斗画面 战斗 = 层级.Instance.战斗画面.GetComponent<战斗画面>();

        // The middle argument is the difficulty index: 0 here and 1 below, as the inline comments
        // name them. Floor 50 is reached in both cases, but only the second makes the node's enter
        // button show.
        战斗.安全设置最高层数(战斗画面.场景.旧镇, 0, 50);      // 简单
        花园.鼠标点击();
        Assert.False(花园.地图.进入游戏.activeSelf);
        战斗.安全设置最高层数(战斗画面.场景.旧镇, 1, 50);      // 普通
        花园.鼠标点击();
        Assert.True(花园.地图.进入游戏.activeSelf);
    }

    [Fact]
    public void 地图_看过精灵之森10层再点未解锁的旧镇_旧镇不记进度()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        战斗画面 战斗 = 层级.Instance.战斗画面.GetComponent<战斗画面>();
        // The current floor is set before any click, since each node click saves it for the scene
        // it was in.
        战斗.当前层数 = 10;                                  // in 精灵之森, saved at each click
        造地图(战斗画面.场景.精灵之森).鼠标点击();
        造地图(战斗画面.场景.旧镇).鼠标点击();             // locked: 冒险等级 below 5

        Assert.False(层级.Instance.地图UI.GetComponent<地图>().进入游戏.activeSelf);
        // The locked 旧镇 click must not take on floor 10, so its difficulty-0 record is expected to
        // stay at 1.
        Assert.Equal(1, 战斗.安全获取最高层数(战斗画面.场景.旧镇, 0));
    }

    // ---- class change ----

    /// The hero panel's class-change button, pressed for a level 50, quality 2 warrior, in the full
    /// version unless told otherwise.
    private 转职UI 打开转职(character 阿尔, int 汉堡, GamePlay.游戏版本 版本 = GamePlay.游戏版本.正式)
    {
        层级 h = 层级.Instance;
        // The version is set before the button is pressed, so the panel opens already showing that
        // version's options.
        GamePlay.Instance.版本 = 版本;
        阿尔.角色职业 = character.职业.战士;
        阿尔.品质 = 2;
        阿尔.level = 50;
        // 狂战士_汉堡 takes the caller's amount, while 狂战士_麻绳 is always 200. Passing 159 leaves the 汉堡
        // one short of the 160 the panel asks for.
        GamePlay.Instance.资源.狂战士_汉堡 = 汉堡;
        GamePlay.Instance.资源.狂战士_麻绳 = 200;
        h.单独角色属性框.对应角色 = 阿尔;
        Engine.Exceptions.Clear();
        h.单独角色属性框.Click_转职按钮();
        Assert.True(h.转职UI.activeSelf);
        return h.转职UI.GetComponent<转职UI>();
    }

    [Fact]
    public void 转职_战士保持原形象转为狂战士并升一品_扣除材料()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        character 阿尔 = 造英雄("阿尔", 层级.Instance.玩家层);
        阿尔.技能表 = new GameObject("技能表").transform;
        阿尔.技能表.SetParent(阿尔.transform);
        转职UI 转职 = 打开转职(阿尔, 200);

        Assert.Equal(character.职业.狂战士, 转职.职业1);
        // The change needs three steps in order: pick the first class, confirm, then choose to
        // keep the portrait. The class, quality 2 to 3, level 50 and name are all checked after
        // the third step.
        转职.Click_转职1();
        转职.Click_确认转职();
        转职.Click_保持原形象();
        Assert.Equal(character.职业.狂战士, 阿尔.角色职业);
        Assert.Equal(3, 阿尔.品质);
        Assert.Equal(50, 阿尔.level);
        Assert.Equal("阿尔", 阿尔.Cname);

        // Then a basic attack and a combat skill or passive of the new class; the materials go.
        选择角色立绘 选择 = 转职.选择立绘UI.GetComponent<选择角色立绘>();
        // The two picks take the first option in each of two skill steps. Only after them is the
        // 160 of each material taken, leaving 200 − 160 = 40.
        选择.选择技能(1);
        选择.选择技能(1);
        Assert.Equal(40, GamePlay.Instance.资源.狂战士_汉堡);
        Assert.Equal(40, GamePlay.Instance.资源.狂战士_麻绳);
        Assert.Equal("狂战士_普攻1", 阿尔.普攻.技能名);
    }

    [Fact]
    public void 转职_换立绘转为狂战士_名字不变()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        转职UI 转职 = 打开转职(造英雄("阿尔", 层级.Instance.玩家层), 200);
        转职.Click_转职1();
        转职.Click_确认转职();
        转职.Click_不保持原形象();
        选择角色立绘 选择 = 转职.选择立绘UI.GetComponent<选择角色立绘>();
        for (int i = 0; i < 3; i++) 选择.选择立绘1(); // the portrait, the basic attack, the combat skill
        Engine.Step();

        // The hero is read back from the attribute box, since a new portrait may put a different
        // character object there. The test then checks that it is a 狂战士 and keeps the name 阿尔.
        character 新 = 层级.Instance.单独角色属性框.对应角色;
        Assert.Equal(character.职业.狂战士, 新.角色职业);
        Assert.Equal("阿尔", 新.Cname);
    }

    [Fact]
    public void 转职_材料不够时不弹确认()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        character 阿尔 = 造英雄("阿尔", 层级.Instance.玩家层);
        转职UI 转职 = 打开转职(阿尔, 159);

        // 159 汉堡 falls short of 160, so the first check fails while the 200 麻绳 pass the second.
        // Clicking the class then neither opens the confirm box nor changes the class.
        Assert.False(转职.转职1材料够1);
        Assert.True(转职.转职1材料够2);
        Assert.Equal("159/160", 转职.职业层级1.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text);
        转职.Click_转职1();
        Assert.False(转职.提示确认转职.activeSelf);
        Assert.Equal(character.职业.战士, 阿尔.角色职业);
    }

    [Fact]
    public void 转职_试玩版锁住转职选项()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        转职UI 转职 = 打开转职(造英雄("阿尔", 层级.Instance.玩家层), 200, GamePlay.游戏版本.DEMO);

        Assert.Equal("Unlocks in the full version", 转职.职业层级1.Find("版本锁定提示").GetComponent<TextMeshProUGUI>().text);
        // Under the DEMO version the fifth child of the first class row is expected to be hidden,
        // and the lock hint's text is set.
        Assert.False(转职.职业层级1.GetChild(4).gameObject.activeSelf);
    }

    [Fact]
    public void 金手指_场景里有面板_非作弊版打不开()
    {
        // Only the save scene is built here, with no battle entered and no version set.
        造存档场景();
        GameObject 面板 = GamePlay.Instance.金手指;
        Assert.NotNull(面板.GetComponent<金手指>());

        GamePlay.Instance.Clikc_金手指();
        Assert.False(面板.activeSelf);
    }

    // ---- rolled recruits: the market's dice and the headhunter ----

    [Fact]
    public void 招募_骰子重掷的卡有价格职业技能_买下后英雄带普攻()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        // The full version is set before rolling, so the rolled cards can be checked against
        // classes and basic attacks.
        GamePlay.Instance.版本 = GamePlay.游戏版本.正式;
        招募 招募 = 层级.Instance.招募UI.GetComponent<招募>();
        GamePlay.Instance.金币 = 200;
        Engine.Exceptions.Clear();

        招募.Click_骰子();
        Engine.Step();

        // The roll is expected to take all 200 gold. Each card in the container then needs a price
        // of at least 100, a class label in its eighth child that matches its hero, and a basic
        // attack that is in that class's list and is the hero's own 普攻.
        Assert.Equal(0, GamePlay.Instance.金币);
        foreach (Transform 格 in 招募.容器)
        {
            创建角色预制体 卡 = 格.GetComponent<创建角色预制体>();
            character 英雄 = 卡.角色.GetComponent<character>();
            Assert.True(卡.价格 >= 100);
            Assert.Equal(英雄.角色职业, 格.GetChild(7).GetComponent<职业文本>().职业);
            Assert.Contains(卡.普攻, 层级.Instance.技能管理器.获得技能表(英雄.角色职业, "普通攻击"));
            Assert.Same(卡.普攻.GetComponent<SkillBase>(), 英雄.普攻);
        }
        Assert.Empty(Engine.Exceptions);
        创建角色预制体 第一张 = 招募.容器.GetChild(0).GetComponent<创建角色预制体>();
        character 买下 = 第一张.角色.GetComponent<character>();
        // Gold is set to exactly the card's price, so a successful purchase leaves 0.
        GamePlay.Instance.金币 = 第一张.价格;
        第一张.Click_购买角色();

        Assert.Equal(0, GamePlay.Instance.金币);
        Assert.Same(层级.Instance.玩家层, 买下.transform.parent);
        Assert.Same(买下.技能表, 买下.普攻.transform.parent);
        // The purchase re-rolls the market: the card holds a new hero with its skill.
        Assert.NotSame(买下.gameObject, 第一张.角色);
        Assert.Contains(第一张.普攻, 层级.Instance.技能管理器.获得技能表(第一张.角色.GetComponent<character>().角色职业, "普通攻击"));
    }

    [Fact]
    public void 招募_猎头招来的英雄有职业与普攻_要下后入队()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        层级 h = 层级.Instance;
        Engine.Exceptions.Clear();

        // Activating the box by hand, then stepping a frame, lets the headhunter fill its first
        // card and 新角色 without running the loading bar.
        h.招募角色框.SetActive(true); // as the headhunter's loading bar opens it
        Engine.Step();

        猎头招募 猎头 = h.招募角色框.GetComponent<猎头招募>();
        创建角色预制体 卡 = 猎头.容器.GetChild(0).GetComponent<创建角色预制体>();
        character 英雄 = 猎头.新角色.GetComponent<character>();
        Assert.Equal(英雄.角色职业, 卡.transform.GetChild(7).GetComponent<职业文本>().职业);
        Assert.Contains(卡.普攻, h.技能管理器.获得技能表(英雄.角色职业, "普通攻击"));
        Assert.Empty(Engine.Exceptions);

        // 要角色 moves the hero to 玩家层, keeps his basic attack under his 技能表, and closes the box.
        猎头.要角色();

        Assert.Same(h.玩家层, 英雄.transform.parent);
        Assert.Same(英雄.技能表, 英雄.普攻.transform.parent);
        Assert.False(h.招募角色框.activeSelf);
    }

    // ---- the lucky market's draws and the activity page ----

    [Fact]
    public void 招募_锻造十连进工具包_卡片有名领取收起_灵魂石不够不抽()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay.Instance.资源.灵魂石 = 9000;
        s.控件.Click_招募();
        招募 招募 = 层级.Instance.招募UI.GetComponent<招募>();
        Engine.Exceptions.Clear();

        招募.click_十连抽取锻造();
        Engine.Run(600); // the cards show one by one

        Assert.Equal(200, GamePlay.Instance.资源.灵魂石);
        int 件数 = 0;
        // Sums the 数量 of each stack instead of counting children, since one stack can hold several
        // tools.
        foreach (Transform 件 in GamePlay.Instance.锻造工具小包库存) 件数 += 件.GetComponent<Goodsbase>().数量;
        Assert.Equal(10, 件数);
        抽取奖励项[] 卡 = 招募.奖励容器.GetComponentsInChildren<抽取奖励项>();
        Assert.Equal(10, 卡.Length);
        Assert.All(卡, k => Assert.NotEqual("", k.奖励名.text));
        招募.click_领取();
        Assert.False(卡[0].gameObject.activeInHierarchy);
        招募.click_抽取锻造材料();
        Assert.Equal(200, GamePlay.Instance.资源.灵魂石);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 招募_活动页卡池十连扣钻石给皮肤_钻石不够不抽()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay.Instance.钻石 = 1000000;
        s.控件.Click_招募();
        招募 招募 = 层级.Instance.招募UI.GetComponent<招募>();
        Engine.Exceptions.Clear();

        招募.click_活动();
        Transform 活动页 = 层级.Instance.招募UI.transform.Find("活动面板");
        Assert.True(活动页.gameObject.activeSelf);
        Assert.False(招募.佣兵市场UI.activeSelf);
        活动页.Find("活动池1/活动池1十连").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.Run(600);

        // 1000000 down to 120000 means the ten-pull costs 880000. The second ten-pull, called
        // straight through click_活动池1十连, cannot be afforded and must leave the count as it is.
        Assert.Equal(120000, GamePlay.Instance.钻石);
        int 皮肤数 = 0;
        // Passing true to GetComponentsInChildren counts inactive skins too.
        foreach (皮肤base 皮肤 in GamePlay.Instance.安全获取仓库(1).GetComponentsInChildren<皮肤base>(true)) 皮肤数 += 皮肤.数量;
        Assert.Equal(10, 皮肤数);
        招募.click_活动池1十连();
        Assert.Equal(120000, GamePlay.Instance.钻石);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 招募_幸运集市页与十倍在下次存档后仍在()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        // A fresh 存档类 in 存档1 gives the recruit page and the 10× flag somewhere to be written
        // before the quit dialog saves again.
        s.存档1 = new 存档类(); // the slot in memory, which the recruit writes its page into
        造英雄("阿尔", 层级.Instance.玩家层); // a slot with a hero, which the title loads
        s.控件.Click_招募();
        招募 招募 = 层级.Instance.招募UI.GetComponent<招募>();
        招募.click_购买10倍();
        招募.click_幸运集市();
        s.控件.Click_退出(); // opening the quit dialog saves the slot again

        // After the engine reset, a new scene loads slot 0 and runs three frames before the
        // recruit panel opens. The lucky market page and the 10× tick must both come back.
        Engine.Reset();
        s = 造存档场景();
        s.Click_存档0();
        Engine.Run(3);
        s.控件.Click_招募();
        招募 = 层级.Instance.招募UI.GetComponent<招募>();
        Assert.True(招募.幸运集市UI.activeSelf);
        Assert.False(招募.佣兵市场UI.activeSelf);
        Assert.True(招募.幸运集市_购买10倍_勾.activeSelf);
    }

    [Fact]
    public void 招募_单抽皮肤背包满时不扣钻石()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay gp = GamePlay.Instance;
        gp.钻石 = 20000;
        // Keeps storing copies of 铁矿 until no free slot is left, renaming each copy with its index
        // so no two fillers share a name; every store must succeed.
        for (int i = 0; gp.库存管理.获取空闲仓库格子数量() > 0; i++)
        {
            Goodsbase 填 = UnityEngine.Object.Instantiate(gp.物品管理.物品表.Find(x => x.物品名字 == "铁矿")).GetComponent<Goodsbase>();
            填.物品名字 = "填" + i;
            Assert.True(gp.库存管理.尝试合并或存放物品(填.gameObject));
        }
        s.控件.Click_招募();
        招募 招募 = 层级.Instance.招募UI.GetComponent<招募>();

        招募.click_抽取皮肤();
        Engine.Step();

        // With the bag full, the skin draw must leave all 20000 diamonds.
        Assert.Equal(20000, gp.钻石);
    }

    [Fact]
    public void 招募_十倍开着单抽锻造_得十件扣一万灵魂石()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay.Instance.资源.灵魂石 = 10000;
        s.控件.Click_招募();
        招募 招募 = 层级.Instance.招募UI.GetComponent<招募>();
        // With 10× on, one forge draw costs the whole 10000 灵魂石 and yields ten tools in 锻造工具小包库存.
        招募.click_购买10倍();

        招募.click_抽取锻造材料();
        Engine.Run(600);

        Assert.Equal(0, GamePlay.Instance.资源.灵魂石);
        int 件数 = 0;
        foreach (Transform 件 in GamePlay.Instance.锻造工具小包库存) 件数 += 件.GetComponent<Goodsbase>().数量;
        Assert.Equal(10, 件数);
    }
}
