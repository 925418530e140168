/*
 * xUnit tests that build the game's scenes in code and drive its panels the way a player would:
 * EventSystem clicks, drags and scrolls, button handlers and Engine.Step/Run frames. Each test
 * then checks hero stats, save records or the rows a panel lists. Small helpers make a roster hero
 * with round base stats, open the talent panel for it, start a fresh codex manager, or place the
 * hero's record in a save slot. Tests that read 层级.Instance or GamePlay.Instance build the main
 * scene first. Frames are stepped wherever a panel fills itself over time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// The ui part's jobs: talent points spent change a hero's stats, the codex unlocks entries,
/// transmog applies a look.
public class UiTests : GameTest
{
    // ---- the scene (no scenes here: built as the main scene holds it) ----

    static character 造英雄(character.职业 职业, int 等级)
    {
        var go = new GameObject("英雄");
        go.SetActive(false); // in the roster, not on the field
        var c = go.AddComponent<character>();
        c.类型 = character.角色类型.玩家;
        c.角色队伍 = character.队伍.玩家;
        c.角色职业 = 职业;
        c.Cname = "英雄";
        c.level = 等级;
        // Round baselines: every stat the talent tests expect (1100, 1200, 125, 1020) is read
        // against these 1000 damage, 100 defense and 1000 hp.
        c.最小物理伤害 = c.最大物理伤害 = 1000;
        c.防御 = 100;
        c.maxhp = 1000;
        return c;
    }

    // ---- talents ----

    /// The talent panel of the start's main scene, opened for a hero from the hero's panel.
    static 天赋UI 打开天赋面板(character 角色)
    {
        主场景.建造();
        // The hero must be set on the attribute box before click_天赋, which opens the talent panel
        // for whichever hero that box holds.
        层级.Instance.单独角色属性框.对应角色 = 角色;
        层级.Instance.单独角色属性框.click_天赋();
        // One frame lets the newly opened panel set itself up before its fields are read.
        Engine.Step();
        return 层级.Instance.天赋UI.GetComponent<天赋UI>();
    }

    /// <summary>
    /// Looks up the node row by its id under 天赋容器 and returns its learn button. An id with no row
    /// makes Find return null, and the chained GetComponent then throws.
    /// </summary>
    static GameObject 学习按钮(天赋UI ui, string id) => ui.天赋容器.Find(id).GetComponent<天赋项>().学习按钮;

    [Fact]
    public void 天赋加点改变英雄属性()
    {
        character 英雄 = 造英雄(character.职业.战士, 10);
        天赋UI ui = 打开天赋面板(英雄);
        英雄.刷新被动和装备属性();
        Assert.Equal(100, 英雄.true_防御);
        // A level 10 hero starts with 10 talent points. Each of the two one-rank clicks below
        // spends one, leaving the 8 checked later.
        Assert.Equal(10, ui.剩余天赋点);

        EventSystem.current.Click(学习按钮(ui, "war_meditation"));
        EventSystem.current.Click(学习按钮(ui, "war_attack"));

        // The 天赋 list holds ranks in graph node order: index 0 is meditation and index 1 is
        // war_attack.
        Assert.Equal(new List<int> { 1, 1, 0, 0 }, 英雄.天赋.GetRange(0, 4));
        Assert.Equal(125, 英雄.true_防御);
        Assert.Equal(1100, 英雄.true_最大物理伤害);
        Assert.Equal(8, ui.剩余天赋点);
        // The clicks must also have run without any exception recorded by the engine.
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 未连通或点数不够的天赋不能加点()
    {
        // Level 4 gives 4 points: meditation takes 1 and two ranks of war_attack take 3.
        character 英雄 = 造英雄(character.职业.战士, 4);
        天赋UI ui = 打开天赋面板(英雄);
        // The learn handler itself refuses, whatever the button shows.
        void 点(string id) => 学习按钮(ui, id).GetComponent<Button>().onClick.Invoke();

        点("war_attack");                     // nothing learned yet: only meditation is open
        Assert.Equal(new List<int> { 0, 0, 0, 0 }, 英雄.天赋.GetRange(0, 4));
        点("war_meditation");
        点("war_far");                        // joined only to war_attack, which has no points
        Assert.Equal(new List<int> { 1, 0, 0, 0 }, 英雄.天赋.GetRange(0, 4));
        点("war_attack");
        点("war_attack");                     // rank 2 costs 3 in all: 1 + 3 = 4 = level
        Assert.Equal(new List<int> { 1, 2, 0, 0 }, 英雄.天赋.GetRange(0, 4));
        Assert.Equal(0, ui.剩余天赋点);
        点("war_far");                        // open now, but no point left
        Assert.Equal(new List<int> { 1, 2, 0, 0 }, 英雄.天赋.GetRange(0, 4));
        // Two ranks of war_attack give 1200, against 1100 for the single rank in the first test.
        Assert.Equal(1200, 英雄.true_最大物理伤害);
    }

    [Fact]
    public void 重置天赋花费钻石并清零_钻石不足不重置()
    {
        character 英雄 = 造英雄(character.职业.战士, 10);
        天赋UI ui = 打开天赋面板(英雄);
        ui.重置提示框 = new GameObject("重置提示框");
        EventSystem.current.Click(学习按钮(ui, "war_meditation"));
        EventSystem.current.Click(学习按钮(ui, "war_attack"));
        Assert.Equal(1100, 英雄.true_最大物理伤害);
        GamePlay gp = GamePlay.Instance;
        gp.钻石 = 1999;                                   // level 10 costs 2000
        // With 1999 diamonds the reset is refused. Ranks and diamonds stay as they were, and a
        // notice appears on the bullet layer (third child of its first child).
        ui.click_确定重置();
        Assert.Equal(new List<int> { 1, 1, 0, 0 }, 英雄.天赋.GetRange(0, 4));
        Assert.Equal(1999, gp.钻石);
        Assert.Equal("Not enough diamonds", 层级.Instance.子弹层.GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text);

        gp.钻石 = 2500;
        ui.click_确定重置();
        Assert.Equal(new List<int> { 0, 0, 0, 0 }, 英雄.天赋.GetRange(0, 4));
        // 2500 − 2000 = 500 diamonds left. All 10 points come back and both stats return to the
        // hero's base values.
        Assert.Equal(500, gp.钻石);
        Assert.Equal(10, ui.剩余天赋点);
        Assert.Equal(1000, 英雄.true_最大物理伤害);
        Assert.Equal(100, 英雄.true_防御);
    }

    [Fact]
    public void 特殊天赋按点数提高防御()
    {
        character 英雄 = 造英雄(character.职业.主教, 10);
        天赋UI ui = 打开天赋面板(英雄);
        // Meditation is learned first so the bulwark node is connected. A frame runs between
        // clicks.
        EventSystem.current.Click(学习按钮(ui, "bsp_meditation"));
        Engine.Step();
        EventSystem.current.Click(学习按钮(ui, "node_40_bsp_bulwark"));
        Engine.Step();
        EventSystem.current.Click(学习按钮(ui, "node_40_bsp_bulwark"));
        // For the bishop graph the bulwark node sits at index 4.
        Assert.Equal(new List<int> { 1, 0, 0, 0, 2 }, 英雄.天赋.GetRange(0, 5));
        Assert.Equal(175, 英雄.true_防御);                // (100 + 25) × (1 + 2 × 0.2)
    }

    [Fact]
    public void 代码读取的天赋节点从冥想连通后可学()
    {
        character 英雄 = 造英雄(character.职业.弓箭手, 10);
        天赋UI ui = 打开天赋面板(英雄);
        void 点(string id) => 学习按钮(ui, id).GetComponent<Button>().onClick.Invoke();
        // Steps a frame, then reads the rank through 天赋管理器 rather than from the panel.
        int 点数(string id) { Engine.Step(); return 天赋管理器.Instance.获取天赋点数(英雄, id); }

        点("arch_meditation");
        点("node_18_pet");                    // joined only to node_12_hp_core, which has no points
        Assert.Equal(0, 点数("node_18_pet"));
        点("node_12_hp_core");
        点("node_18_pet");
        Assert.Equal(1, 点数("node_12_hp_core"));
        Assert.Equal(1, 点数("node_18_pet"));
        // 1000 × 1.02 = 1020 for one rank.
        Assert.Equal(1020, 英雄.true_maxHP);            // hp_core: 2% a rank
    }

    [Fact]
    public void 亡者步三秒内触发两次_到期后移速回到原值()
    {
        主场景.建造();
        character 英雄 = 造英雄(character.职业.守墓人, 10);
        // Looks up where the plague-land node sits in the 守墓人 graph, so that rank can be placed at
        // the matching index of 天赋.
        int 序号 = TalentGraphRuntime.LoadGraphByCareer(character.职业.守墓人).nodes.FindIndex(n => n.id == "node_41_gk_plague_land");
        // A list of 序号 + 1 zeros with rank 3 only at the node's index: the hero holds that talent
        // and nothing else.
        英雄.天赋 = new List<int>(new int[序号 + 1]) { [序号] = 3 };
        英雄.gameObject.SetActive(true);
        Engine.Step();
        // The base move speed is set after the first frame, so the checks below compare against 2.
        英雄.true_移动速度 = 2f;

        TalentEffectHelper.触发亡者步(英雄);          // +18% for 3 s
        Engine.Run(60);
        TalentEffectHelper.触发亡者步(英雄);          // again within the 3 s
        Engine.Run(300);
        // After both triggers have run out, no part of either +18% remains. The check is to three
        // decimals.
        Assert.Equal(2f, 英雄.true_移动速度, 3);
    }

    // ---- the codex ----

    static 图鉴管理器 启动图鉴()
    {
        // Drops any manager left from an earlier scene before the new one is added.
        图鉴管理器.Instance = null;
        var m = new GameObject("图鉴管理器").AddComponent<图鉴管理器>();
        Engine.Step(); // Start loads the unlocks from the system save
        return m;
    }

    [Fact]
    public void 旧系统存档的图鉴迁移到主存档()
    {
        // The unlocks are written in the old layout: equipment by name, careers as int casts, both
        // into 系统存档.es3 rather than the default file.
        ES3.Save("图鉴_已解锁装备", new List<string> { "旧剑" }, new ES3Settings("系统存档.es3"));
        ES3.Save("图鉴_已解锁职业", new List<int> { (int)character.职业.法师 }, new ES3Settings("系统存档.es3"));
        图鉴管理器 图鉴 = 启动图鉴();
        Assert.True(图鉴.是否已解锁装备("旧剑"));
        Assert.True(图鉴.是否已解锁职业(character.职业.法师));
        Assert.True(ES3.KeyExists("图鉴_已解锁装备")); // saved again where the game now reads it
    }

    // ---- transmog ----

    /// The save system holding slot 1 with the hero's record (not woken: only its data is used).
    static 角色存档 存档中的英雄(character 英雄)
    {
        var 存档go = new GameObject("存档");
        // Inactive, so the 存档 component is never woken and only the data filled in below exists.
        存档go.SetActive(false);
        var 存档 = 存档go.AddComponent<存档>();
        存档.序号 = 0;
        存档.存档1 = new 存档类();
        // The record carries the hero's name, ID and career.
        var 记录 = new 角色存档 { Cname = 英雄.Cname, 角色ID = 英雄.角色ID, 角色职业 = 英雄.角色职业 };
        存档.存档1.玩家区 = new List<角色存档> { 记录 };
        // Without this record registered on 层级, transmog fails with the "找不到角色存档" reason checked
        // in the rejection test.
        层级.Instance.存档 = 存档;
        return 记录;
    }

    /// The scene's transmog for warriors (start/主场景.物品.cs), as the transmog manager lists it.
    static 幻化base 战争女神() => 幻化管理器.Instance.幻化物品列表.Find(x => x.幻化ID == "幻化_战争女神");

    [Fact]
    public void 幻化应用到英雄的存档和外观()
    {
        主场景.建造();
        character 英雄 = 造英雄(character.职业.战士, 10);
        // Set before 存档中的英雄 so the record copies ID 7.
        英雄.角色ID = 7;
        // A body child with a SpriteRenderer. Applying the look must hide it and add the __幻化外观层
        // child instead.
        var 原身 = new GameObject("身体");
        原身.AddComponent<SpriteRenderer>();
        原身.transform.SetParent(英雄.transform);
        角色存档 记录 = 存档中的英雄(英雄);

        Assert.True(幻化管理器.Instance.应用幻化(英雄, 战争女神()));

        Assert.True(记录.使用幻化);
        Assert.Equal("幻化_战争女神", 记录.当前幻化ID);
        Assert.True(英雄.使用幻化);
        Assert.False(原身.activeSelf);
        Assert.NotNull(英雄.transform.Find("__幻化外观层"));
    }

    [Fact]
    public void 幻化不适配职业或无存档时拒绝()
    {
        主场景.建造();
        character 英雄 = 造英雄(character.职业.法师, 10);
        // The first refusal happens before any save exists, so the reason is the missing record,
        // not the career.
        Assert.False(幻化管理器.Instance.可以应用幻化(英雄, 战争女神(), out string 原因));
        Assert.StartsWith("找不到角色存档", 原因);

        角色存档 记录 = 存档中的英雄(英雄);
        // With a record present the warrior look is still refused for a mage, and the record is
        // left unchanged.
        Assert.False(幻化管理器.Instance.应用幻化(英雄, 战争女神()));
        Assert.False(记录.使用幻化);
    }

    [Fact]
    public void 图鉴项悬停显示图鉴提示框_离开隐藏()
    {
        // Opening the codex through the controls sets 图鉴UI.instance, which the hover handlers use.
        主场景.建造().控件.Click_图鉴();
        var 项 = new GameObject("图鉴_剑").AddComponent<图鉴base>();
        项.鼠标进入();
        Assert.True(图鉴UI.instance.图鉴提示框.activeSelf);
        项.鼠标离开();
        Assert.False(图鉴UI.instance.图鉴提示框.activeSelf);
    }

    [Fact]
    public void 每个职业的天赋图从冥想节点连通()
    {
        foreach (character.职业 职业 in Enum.GetValues(typeof(character.职业)))
        {
            TalentGraph 图 = TalentGraphRuntime.LoadGraphByCareer(职业);
            Assert.Equal(职业, 图.career);
            var 已连 = new HashSet<string> { 图.nodes[0].id };
            Assert.EndsWith("_meditation", 图.nodes[0].id);
            // Edges are walked in list order. Each one must start at a node already reached, and
            // Add returns false on a node reached twice. So the edges form a tree rooted at
            // meditation, with each parent listed before its children.
            foreach (Edge e in 图.edges) Assert.True(已连.Contains(e.from) && 已连.Add(e.to), 图.name + ": " + e.to);
            // Every node of the graph must have been reached.
            Assert.Equal(图.nodes.Count, 已连.Count);
        }
    }

    [Fact]
    public void 保持原形象转职保留经验()
    {
        主场景.建造().设置标题态禁止进入战斗(false, "测试");
        Engine.Step();
        层级.Instance.标题画面.SetActive(false);
        层级.Instance.战斗画面.SetActive(true);
        character 阿尔 = 造英雄(character.职业.战士, 50);
        阿尔.品质 = 2;
        阿尔.exp = 1234;
        GamePlay.Instance.版本 = GamePlay.游戏版本.正式;
        // The release version plus 200 of both items meet the costs the class-change path checks.
        GamePlay.Instance.资源.狂战士_汉堡 = GamePlay.Instance.资源.狂战士_麻绳 = 200;
        层级.Instance.单独角色属性框.对应角色 = 阿尔;
        层级.Instance.单独角色属性框.Click_转职按钮();
        转职UI 转职 = 层级.Instance.转职UI.GetComponent<转职UI>();
        // The first class option for a warrior is 狂战士, as the assert below shows.
        转职.Click_转职1();
        转职.Click_确认转职();
        转职.Click_保持原形象();

        Assert.Equal(character.职业.狂战士, 阿尔.角色职业);
        Assert.Equal(1234, 阿尔.exp);
    }

    [Fact]
    public void 西文大数字按短标度显示()
    {
        I2.Loc.LocalizationManager.CurrentLanguage = "English";
        var 文本 = new GameObject("数").AddComponent<TextMeshProUGUI>();
        // 25,000,000,000,000,000 is 25 × 10^15, a short-scale quadrillion, shown as "25Qa".
        文本.gameObject.AddComponent<TextMeshPro符号法显示>().设置数值(25_000_000_000_000_000L);
        Assert.Equal("25Qa", 文本.text);                // without GamePlay: the component's own formatter
        主场景.建造();
        Assert.Equal("25Qa", GamePlay.Instance.获取符号法显示文本(25_000_000_000_000_000L));
    }

    // ---- the codex unlocked where the player gets things ----

    [Fact]
    public void 拾取装备解锁装备和套装图鉴_重启后读回()
    {
        主场景.建造();
        Engine.Step();
        // Instantiates a copy of the named helmet prefab, found through 装备管理 even when that object
        // is inactive.
        EquipBase 盔 = UnityEngine.Object.Instantiate(UnityEngine.Object.FindObjectOfType<装备管理>(true).头盔.Find(e => e.装备名字 == "纵火者头盔"));

        // Storing the helmet in the inventory is the pickup that unlocks its codex entry.
        Assert.True(GamePlay.Instance.库存管理.尝试合并或存放物品(盔.gameObject));
        Assert.True(图鉴管理器.Instance.是否已解锁装备("纵火者头盔"));

        Application.Quit(); // the writes queued until the quit
        Engine.Step();
        Engine.Reset(); // the next start
        主场景.建造();
        Engine.Step();
        Assert.True(图鉴管理器.Instance.是否已解锁装备("纵火者头盔"));
        Assert.True(图鉴管理器.Instance.是否已解锁套装("纵火者"));
        // Only what was picked up is unlocked: an untouched item stays locked after the restart.
        Assert.False(图鉴管理器.Instance.是否已解锁装备("木剑"));
    }

    [Fact]
    public void 锻造加词条解锁词条图鉴()
    {
        主场景.建造().控件.Click_锻造();
        图鉴管理器 图鉴 = 启动图鉴();
        var 台 = 层级.Instance.锻造UI.GetComponent<锻造台UI>();
        var 盔 = new GameObject("盔").AddComponent<EquipBase>();
        盔.类型 = EquipBase.装备类型.头盔;
        盔.标准化词条容器();
        台.置入指定装备(盔);
        // The material goes into the first slot and is parented under 临时材料容器, as the forge expects
        // for materials it holds.
        var 槽 = 台.锻造材料容器.GetChild(0).GetComponent<材料项>();
        槽.材料 = UnityEngine.Object.Instantiate(GamePlay.Instance.物品管理.物品表.Find(x => x.物品名字 == "锻造_极品光明石").gameObject, 台.临时材料容器).GetComponent<锻造材料base>();

        台.开始锻造();
        // Forging the empty helmet adds exactly one affix, and that affix's name must now be
        // unlocked.
        Assert.True(图鉴.是否已解锁词条(Assert.Single(盔.词条列表).词条名称));
    }

    [Fact]
    public void 图鉴套装页和词条页列出条目()
    {
        主场景.建造().控件.Click_图鉴();
        var ui = 层级.Instance.图鉴ui.GetComponent<图鉴UI>();
        List<string> 列出()
        {
            var 名 = new List<string>();
            // Each row's centred text is the entry name as the page shows it.
            foreach (Transform 项 in ui.图鉴容器) 名.Add(项.GetComponent<纯文字项>().居中文本.text);
            return 名;
        }
        ui.click_刷新套装图鉴();
        Assert.Contains("Arsonist Set", 列出());
        ui.click_刷新词条图鉴();
        // The affix rows are made a few a frame; each positive affix of the builder's pools is listed
        // by its name in the term table (the codex leaves out the negative ones and those of 诸神黄昏's
        // maps alone).
        int 行数;
        // Keeps stepping frames until a frame adds no rows, so the page is complete before it is
        // checked.
        do { 行数 = 列出().Count; Engine.Step(); } while (列出().Count > 行数);
        var 池 = GamePlay.Instance.掉率配置.词条池;
        foreach (GameObject 词条 in 池.获取全部词条预制体().Where(x => x.GetComponent<词条base>().正面词条 && !池.获取词条掉落场景(x).Any(外域管理.是诸神黄昏场景)))
            Assert.Contains(I2.Loc.LocalizationManager.GetTranslation(词条.GetComponent<词条base>().词条名称), 列出());
    }

    [Fact]
    public void 反复打开武器图鉴不累积运行时图鉴对象()
    {
        主场景.建造().控件.Click_图鉴();
        var ui = 层级.Instance.图鉴ui.GetComponent<图鉴UI>();
        int 运行时对象数()
        {
            for (int i = 0; i < 5; i++) Engine.Step();          // the entries are made a few a frame
            // The runtime cache under the codex UI holds one object per weapon entry that is
            // shown.
            return ui.transform.Find("运行时装备图鉴缓存").childCount;
        }
        ui.click_刷新武器图鉴();
        int 一页 = 运行时对象数();
        Assert.Equal(ui.图鉴容器.childCount, 一页);
        ui.click_刷新饰品图鉴();
        ui.click_刷新武器图鉴();
        ui.click_刷新武器图鉴();
        // Changing pages and reopening the weapon page twice leaves the cache at one page's worth,
        // not three.
        Assert.Equal(一页, 运行时对象数());
    }

    [Fact]
    public void 搜索隐藏的图鉴项换页复用后仍排进网格()
    {
        主场景.建造().控件.Click_图鉴();
        var ui = 层级.Instance.图鉴ui.GetComponent<图鉴UI>();
        void 等填充() { for (int i = 0; i < 5; i++) Engine.Step(); }
        等填充();                                               // the weapon page, the default
        // The filter text matches no entry, so every item on the weapon page is hidden before the
        // page changes.
        ui.筛选输入框.text = "zzzz";                             // matches none: every item hidden
        Engine.Step();
        ui.click_刷新饰品图鉴();
        等填充();
        Assert.NotEmpty(ui.图鉴容器.Cast<Transform>());
        foreach (Transform 项 in ui.图鉴容器)
            Assert.False(项.GetComponent<LayoutElement>()?.ignoreLayout ?? false, 项.name);
        ui.click_刷新套装图鉴();
        ui.筛选输入框.text = "zzzz";
        Engine.Step();
        ui.click_刷新词条图鉴();
        等填充();
        foreach (Transform 项 in ui.图鉴容器)
            Assert.False(项.GetComponent<LayoutElement>()?.ignoreLayout ?? false, 项.name);
    }

    [Fact]
    public void 捕鱼天赋节点上拖动平移天赋树_滚轮缩放()
    {
        主场景.建造();
        Engine.Step();
        家园系统.家园管理器 家园 = 家园系统.家园管理器.Instance;
        // The home's bottom-bar talent button opens the fishing talent panel.
        EventSystem.current.Click(家园.transform.Find("底部功能栏/天赋").gameObject);
        家园系统.天赋树UI 树 = 家园.捕鱼天赋面板.GetComponent<家园系统.天赋树UI>();
        RectTransform 内容 = 树.滚动视图.content;
        GameObject 节点 = 树.节点容器.Find("D00").gameObject;

        EventSystem.current.Drag(节点, new Vector2(100, 0));
        // Dragging on a node pans the content rather than being taken by the node: a 100 px
        // rightward drag moves the content right.
        Assert.True(内容.anchoredPosition.x > 0f);
        // The wheel turns over the node, panned away from the tree's origin: it stays under the cursor.
        RectTransform 框 = (RectTransform)节点.transform;
        // With a null camera the screen point is computed as for an overlay canvas.
        Vector2 光标 = RectTransformUtility.WorldToScreenPoint(null, 框.TransformPoint(框.rect.center));
        EventSystem.current.Scroll(节点, new Vector2(0, 1));
        // Scrolling up zooms in, and the node's centre must stay within 0.01 px of where it was on
        // screen.
        Assert.True(内容.localScale.x > 1f);
        Assert.True(Vector2.Distance(光标, RectTransformUtility.WorldToScreenPoint(null, 框.TransformPoint(框.rect.center))) < 0.01f);
    }

    // ---- the training dummy's damage panel ----

    [Fact]
    public void 没有普攻的英雄打木桩_伤害记在推断的普攻槽()
    {
        主场景.建造();
        Engine.Step();
        地图 图 = 层级.Instance.地图UI.GetComponent<地图>();
        // Opening the training ground puts the dummy in place, and five frames let it start
        // counting.
        图.点击演习场();
        Engine.Run(5);
        character 英雄 = 造英雄(character.职业.法师, 10);
        var 技能go = new GameObject("冰霜新星");
        技能go.SetActive(false);
        // The hero gets a combat skill but no basic attack, so the damage slot has to be inferred.
        英雄.战技 = 技能go.AddComponent<SkillBase>();
        英雄.战技.技能名 = "冰霜新星";
        英雄.战技.icon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        // 500 damage is recorded from "火球" before the hero is even in the party.
        木桩.Instance.记录伤害(500, "火球", false, 英雄);
        英雄.transform.SetParent(层级.Instance.玩家层);       // joins the party while the dummy counts

        Engine.Run(60);                                         // the panel adds his row at its next refresh
        var 项们 = 图.当前统计面板实例.GetComponentsInChildren<技能伤害项>();
        // One row for 火球 showing a single 500 hit.
        Assert.StartsWith("500 ×1", Assert.Single(项们, x => x.当前技能名 == "火球").伤害文本.text);
    }
}
