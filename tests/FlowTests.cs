using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// The flow part's jobs: saving, the title, maps, recruiting, the team, class change, the shop,
/// quests, blessings, settings, game speed, quitting.
public class FlowTests : GameTest
{
    // ---- the scene the jobs need (there are no scenes here: the objects are built as the scene
    // would have them, each unset GameObject / Transform / text field pointing at a fresh object) ----

    private static void 填充(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object v = f.GetValue(c);
            if (v is UnityEngine.Object o ? o != null : v != null) continue;
            Type t = f.FieldType;
            // A scene never holds a null list, array or string: Unity serializes them empty.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                f.SetValue(c, Activator.CreateInstance(t));
            else if (t.IsArray)
                f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
            else if (t == typeof(string))
                f.SetValue(c, "");
            // The library's own widgets (Image, Slider, Button...) on a UI object of their own.
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly != typeof(GamePlay).Assembly && t != typeof(Transform))
                f.SetValue(c, UI物体(f.Name).AddComponent(t));
            else if (f.FieldType == typeof(GameObject))
                f.SetValue(c, UI物体(f.Name));
            else if (f.FieldType == typeof(Transform))
                f.SetValue(c, new GameObject(f.Name).transform);
        }
    }

    private static GameObject UI物体(string 名)
    {
        var go = new GameObject(名);
        go.AddComponent<RectTransform>();
        return go;
    }

    /// An inactive object with T on it, its fields filled, then woken (Awake runs on activation).
    private static T 造<T>(Action<T> 设置 = null) where T : Component
    {
        return 挂(UI物体(typeof(T).Name), 设置);
    }

    /// T put on a scene object of the hub, as the scene holds it there.
    private static T 挂<T>(GameObject go, Action<T> 设置 = null) where T : Component
    {
        go.SetActive(false);
        T c = go.AddComponent<T>();
        填充(c);
        设置?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// Each named field of c gets a fresh component of the field's type, built as 造 builds one.
    private static void 补(Component c, params string[] 字段)
    {
        foreach (string n in 字段)
        {
            FieldInfo f = c.GetType().GetField(n);
            MethodInfo m = typeof(FlowTests).GetMethod(nameof(造), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(f.FieldType);
            f.SetValue(c, m.Invoke(null, new object[] { null }));
        }
    }

    /// The hub (层级) and GamePlay, as the main scene holds them.
    private GamePlay 造游戏()
    {
        造<层级>();
        造<声音>();
        GamePlay gp = 造<GamePlay>();
        Engine.Exceptions.Clear();
        return gp;
    }

    private readonly System.Collections.Generic.List<string> 日志 = new System.Collections.Generic.List<string>();

    public FlowTests()
    {
        Application.logMessageReceived += (m, st, t) => { if (t != LogType.Log) 日志.Add(t + ": " + m); };
    }

    /// The hub, GamePlay and the save component with the references the scene gives it.
    private 存档 造存档场景()
    {
        GamePlay gp = 造游戏();
        层级 h = 层级.Instance;
        补(h, "角色框父级", "单独角色属性框");
        // The "entered" hint shows its text in the third child.
        for (int i = 0; i < 3; i++)
            UI物体("提示" + i).AddComponent<TextMeshProUGUI>().transform.SetParent(h.进入场景提示UI.transform);
        挂<战斗画面>(h.战斗画面);
        挂<招募>(h.招募UI);
        挂<标题画面>(h.标题画面);
        h.转职UI.SetActive(false);
        存档 s = 造<存档>(c =>
        {
            c.设置 = 挂<设置UI>(h.设置UI);
            c.角色父 = h.角色框父级;
            c.控件 = 造<控件>();
            c.拖拽场景 = 造<拖拽场景>();
            c.bb = 挂<背包管理>(h.背包);
            c.冒险ui = 挂<冒险UI>(h.冒险UI);
        });
        h.存档 = s;
        s.设置.存档 = s;
        存档.最近读档完成时间 = -999f; // a fresh start: nothing loaded yet
        gp.库存管理 = s.bb;
        补(gp, "刷怪", "掉率配置", "资源");
        补(s.设置, "监听", "透明", "切换");
        // The mood resource shows its value in the third child's text.
        gp.资源.情绪价值_材料 = 造<材料base>();
        for (int i = 0; i < 3; i++)
            new GameObject("格" + i).AddComponent<TextMeshProUGUI>().transform.SetParent(gp.资源.情绪价值_材料.transform);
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

    // ---- recruiting ----

    /// A recruit card of the market, its hero standing in it as 创建随机角色项 leaves one.
    private 创建角色预制体 造招募卡(string 名字, int 价格)
    {
        创建角色预制体 卡 = 造<创建角色预制体>(c => c.价格 = 价格);
        for (int i = 0; i < 10; i++)
            UI物体("子" + i).transform.SetParent(卡.transform);
        卡.transform.GetChild(9).gameObject.SetActive(false);
        卡.角色 = 造英雄(名字, 卡.transform.GetChild(1)).gameObject;
        return 卡;
    }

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
        Engine.Exceptions.Clear();

        卡.Click_购买角色();

        Assert.Equal(380, GamePlay.Instance.金币);
        Assert.Same(层级.Instance.玩家层, 卡.角色.transform.parent);
        Assert.Same(卡.角色.transform, 卡.角色.GetComponent<character>().技能表.parent);
        Assert.False(层级.Instance.招募UI.activeSelf);
    }

    [Fact]
    public void 招募_满员或金币不足不入队_第五人进待战区()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        GamePlay gp = GamePlay.Instance;
        gp.金币 = 50;
        创建角色预制体 贵 = 造招募卡("贵", 120);
        贵.Click_购买角色();
        Assert.Equal(50, gp.金币);
        Assert.NotSame(层级.Instance.玩家层, 贵.角色.transform.parent);

        gp.金币 = 10000;
        gp.冒险等级 = 4; // room for 3 + 4 / 2 = 5
        for (int i = 0; i < 5; i++)
            造招募卡("员" + i, 100).Click_购买角色();
        Assert.Equal(4, 层级.Instance.玩家层.childCount);
        Assert.Equal(1, 层级.Instance.待战区.childCount);
        创建角色预制体 第六 = 造招募卡("第六", 100);
        第六.Click_购买角色();
        Assert.Equal(9500, gp.金币);
        Assert.Equal(1, 层级.Instance.待战区.childCount);
    }

    // ---- the team ----

    private 队伍管理项 造队伍项(character 角色)
    {
        队伍管理项 项 = 造<队伍管理项>(c => { c.对应角色 = 角色; c.队伍管理 = 层级.Instance.队伍管理ui.GetComponent<队伍管理>(); });
        项.警告文本.AddComponent<TextMeshProUGUI>();
        return 项;
    }

    /// The team panel with its entry prefab.
    private void 造队伍面板()
    {
        挂<队伍管理>(层级.Instance.队伍管理ui, c => c.队伍管理项 = 造队伍项(null).gameObject);
    }

    [Fact]
    public void 队伍_待战英雄上场_上场英雄下场()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        造队伍面板();
        character 甲 = 造英雄("甲", 层级.Instance.玩家层);
        character 乙 = 造英雄("乙", 层级.Instance.待战区);
        乙.gameObject.SetActive(false);
        Engine.Step();
        Engine.Exceptions.Clear();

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
        for (int i = 0; i < 4; i++)
            造英雄("上" + i, 层级.Instance.玩家层);
        character 第五 = 造英雄("第五", 层级.Instance.待战区);
        Engine.Step();

        队伍管理项 项 = 造队伍项(第五);
        项.Click_上场();
        Assert.Same(层级.Instance.待战区, 第五.transform.parent);
        Assert.True(项.警告文本.activeSelf);

        for (int i = 0; i < 3; i++)
            造队伍项(层级.Instance.玩家层.GetChild(0).GetComponent<character>()).Click_上场();
        character 最后 = 层级.Instance.玩家层.GetChild(0).GetComponent<character>();
        造队伍项(最后).Click_上场();
        Assert.Same(层级.Instance.玩家层, 最后.transform.parent);
    }

    // ---- quests (the guide's task chain) ----

    [Fact]
    public void 任务_招募佣兵一步完成后推进并发简历()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        新手引导管理器 引导 = 造<新手引导管理器>();
        Engine.Step();
        引导.当前任务序号 = 10;
        GamePlay.Instance.金币 = 500;

        造招募卡("阿尔", 100).Click_购买角色();

        Assert.True(引导.当前任务序号 > 10);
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

        引导.击败Boss完成();
        Assert.Equal(1, 引导.当前任务序号);
        Assert.Equal(0, GamePlay.Instance.金币);

        引导.第一场战斗开始();
        Assert.Equal(2000, GamePlay.Instance.金币);
        引导.当前任务序号 = 1;
        引导.第一场战斗开始();
        Assert.Equal(2000, GamePlay.Instance.金币);
    }

    // ---- maps ----

    /// The map panel with one stage entry on it.
    private 关卡信息 造地图(战斗画面.场景 场景)
    {
        地图 图 = 挂<地图>(层级.Instance.地图UI, c => c.战斗 = 层级.Instance.战斗画面.GetComponent<战斗画面>());
        关卡信息 关卡 = 造<关卡信息>(c => { c.地图 = 图; c.场景 = 场景; });
        关卡.transform.SetParent(图.transform);
        Engine.Step();
        Engine.Exceptions.Clear();
        return 关卡;
    }

    [Fact]
    public void 地图_点关卡再进入游戏_战斗切到该场景()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        关卡信息 旧镇 = 造地图(战斗画面.场景.旧镇);
        战斗画面 战斗 = 层级.Instance.战斗画面.GetComponent<战斗画面>();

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
        旧镇.鼠标点击();

        旧镇.地图.Click难度3();
        Assert.Equal(1, 战斗.旧镇难度选择记录);
        旧镇.地图.Click难度2();
        Assert.Equal(2, 战斗.旧镇难度选择记录);
        旧镇.地图.Click_进入游戏();
        Assert.Equal(2, 战斗.当前场景难度);
    }

    // ---- class change ----

    /// One class option of the panel: 1 icon/description/name, 2 and 3 the two materials, 4 the button.
    private static Transform 造职业层级()
    {
        Transform 层 = UI物体("职业层级").transform;
        int[] 子数 = { 0, 3, 2, 2, 1 };
        for (int i = 0; i < 5; i++)
        {
            GameObject 格 = UI物体("格" + i);
            格.AddComponent<UnityEngine.UI.Image>();
            格.transform.SetParent(层);
            for (int j = 0; j < 子数[i]; j++)
            {
                GameObject 子 = UI物体("子" + j);
                if (i == 1 && j == 0) 子.AddComponent<UnityEngine.UI.Image>();
                else 子.AddComponent<TextMeshProUGUI>();
                子.transform.SetParent(格.transform);
            }
        }
        return 层;
    }

    private static GameObject 造材料(string 名字)
    {
        GameObject 材料 = new GameObject(名字);
        材料.AddComponent<Goodsbase>().物品名字 = 名字;
        return 材料;
    }

    /// The class-change panel opened on a level 30, quality 2 warrior.
    private 转职UI 造转职(character 阿尔, int 汉堡)
    {
        层级 h = 层级.Instance;
        阿尔.角色职业 = character.职业.战士;
        阿尔.品质 = 2;
        阿尔.level = 30;
        h.单独角色属性框.对应角色 = 阿尔;
        GamePlay.Instance.资源.狂战士_汉堡 = 汉堡;
        GamePlay.Instance.资源.狂战士_麻绳 = 200;
        角色表 表 = 造<角色表>();
        表.战士立绘表.Add(造英雄("战士立绘", null).gameObject);
        选择角色立绘 选立绘 = 造<选择角色立绘>(c => c.角色表 = 表);
        h.转职UI.SetActive(false);
        转职UI 转职 = 挂<转职UI>(h.转职UI, c =>
        {
            c.角色 = h.单独角色属性框;
            c.层 = h;
            c.控件 = h.存档.控件;
            c.选择立绘UI = 选立绘.gameObject;
            c.职业层级1 = 造职业层级();
            c.职业层级2 = 造职业层级();
            c.管理 = 造<升级材料管理>(m =>
            {
                m.狂战士 = new System.Collections.Generic.List<GameObject> { 造材料("汉堡"), 造材料("麻绳") };
                m.骑士 = new System.Collections.Generic.List<GameObject> { 造材料("圣水"), 造材料("曲奇") };
            });
            UI物体("文本").AddComponent<TextMeshProUGUI>().transform.SetParent(c.提示确认转职.transform);
        });
        选立绘.提示转职UI = 转职;
        Engine.Exceptions.Clear();
        return 转职;
    }

    [Fact]
    public void 转职_战士保持原形象转为狂战士并升一品()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        character 阿尔 = 造英雄("阿尔", 层级.Instance.玩家层);
        转职UI 转职 = 造转职(阿尔, 200);

        Assert.Equal(character.职业.狂战士, 转职.职业1);
        转职.Click_转职1();
        转职.Click_确认转职();
        转职.Click_保持原形象();

        Assert.Equal(character.职业.狂战士, 阿尔.角色职业);
        Assert.Equal(3, 阿尔.品质);
        Assert.Equal(30, 阿尔.level);
        Assert.Equal("阿尔", 阿尔.Cname);
    }

    [Fact]
    public void 转职_材料不够时不弹确认()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        character 阿尔 = 造英雄("阿尔", 层级.Instance.玩家层);
        转职UI 转职 = 造转职(阿尔, 159);

        Assert.False(转职.转职1材料够1);
        Assert.True(转职.转职1材料够2);
        转职.Click_转职1();
        Assert.False(转职.提示确认转职.activeSelf);
        Assert.Equal(character.职业.战士, 阿尔.角色职业);
    }

    // ---- settings ----

    [Fact]
    public void 设置_点屏蔽特效_自动存档写入_重启后仍生效()
    {
        存档 s = 造存档场景();
        进入战斗(s);
        s.设置.Click_屏蔽特效();
        Assert.True(设置UI.特效已屏蔽);

        // The buttons' own save call does nothing; the battle screen's autosave writes it.
        Assert.True(Engine.RunUntil(() => ES3.KeyExists("SaveS") && ES3.Load<系统存档类>("SaveS").屏蔽特效, 60 * 15));

        Engine.Reset();
        设置UI.特效已屏蔽 = false;
        s = 造存档场景();
        Assert.True(s.设置.屏蔽特效);
        Assert.True(设置UI.特效已屏蔽);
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
    public void 速度按钮_冒险等级不足100时不变()
    {
        GamePlay gp = 造游戏();
        gp.冒险等级 = 99;
        控件 k = 造<控件>();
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
        GamePlay gp = 造游戏();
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
    }
}
