using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// Items: the forge, gem upgrades, sacrifice and gem merging.
public partial class ItemsTests
{
    /// The scene's forge, opened from the hub, and its first material slot.
    static 锻造台UI 新锻造台(out 材料项 槽)
    {
        主场景.建造().控件.Click_锻造();
        var 台 = 层级.Instance.锻造UI.GetComponent<锻造台UI>();
        槽 = 台.锻造材料容器.GetChild(0).GetComponent<材料项>();
        return 台;
    }

    /// A copy of the item table's forge material, as the kit hands one to a slot.
    static 锻造材料base 材料(string 名) => UnityEngine.Object.Instantiate(GamePlay.Instance.物品管理.物品表.Find(x => x.物品名字 == 名).gameObject,
        层级.Instance.锻造UI.GetComponent<锻造台UI>().临时材料容器).GetComponent<锻造材料base>();

    /// The affix names of a forge material's pool in the shipped config.
    static string[] 材料词条池(string 名) => 锻造词条池配置.获取配置().获取材料配置(名).词条池.Select(x => x.词条名称).ToArray();

    /// The scene's forge kit beside the bag.
    static 锻造工具包 锻造工具包() => GamePlay.Instance.库存管理.锻造小包UI.GetComponent<锻造工具包>();

    [Fact]
    public void 锻造用材料给装备加词条()
    {
        var 台 = 新锻造台(out var 槽);
        var e = 新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图());
        e.标准化词条容器();
        台.置入指定装备(e);
        var 磨刀石 = 材料("锻造_极品磨刀石");
        槽.材料 = 磨刀石;
        台.开始锻造();
        Assert.Single(e.词条列表);
        // The whetstone's pool in the shipped config (its family name 锻造_磨刀石).
        Assert.Contains(e.词条列表[0].词条名称, 材料词条池("锻造_极品磨刀石"));
        Assert.Same(e, e.词条列表[0].父装备);
        Assert.Equal(3, e.词条列表[0].品质);
        Assert.Null(槽.材料);
        Engine.Step();
        Assert.True(磨刀石 == null);
        Assert.True(台.锻造警告.activeSelf);
        Assert.True(Engine.RunUntil(() => !台.锻造警告.activeSelf, 600));
        Assert.Equal(台.报告.Count, 台.报告容器.childCount);
    }

    [Fact]
    public void 不适配装备的材料拖进槽_退回小包并警告()
    {
        var 台 = 新锻造台(out var 槽);
        台.置入指定装备(新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图()));
        var 包 = 锻造工具包();
        var 石 = 材料("锻造_极品磨刀石");
        石.适配装备类型列表.Add(EquipBase.装备类型.武器);
        包.存放锻造材料(石.gameObject);
        包.刷新工具包();
        var 格 = 包.容器.GetComponentInChildren<宝石格子项>();
        格.开始拖拽();
        槽.鼠标进入();
        格.拖拽结束();
        Assert.Null(槽.材料);
        Assert.Contains(台.报告, x => x.Contains("Superb Whetstone"));
        Assert.Equal(1, GamePlay.Instance.锻造工具小包库存.GetComponentsInChildren<锻造材料base>(true).Sum(m => m.数量));
    }

    [Fact]
    public void 整理锻造小包合并同名材料_只显示合并后的一格()
    {
        新锻造台(out _);
        var 包 = 锻造工具包();
        // Two stacks of one material, as a save that holds them apart loads them.
        foreach (int n in new[] { 2, 3 })
        {
            var 石 = 材料("锻造_极品磨刀石");
            石.数量 = n;
            石.transform.SetParent(GamePlay.Instance.锻造工具小包库存);
        }
        包.click_整理锻造小包();
        var 格 = Assert.Single(包.容器.GetComponentsInChildren<宝石格子项>());
        Assert.Equal("5", 格.数量.text);
    }

    [Fact]
    public void 锻造满五词条退还材料且清洁剂清除负面()
    {
        var 台 = 新锻造台(out var 槽);
        台.自动锻造静默模式 = true;
        var e = 新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图());
        e.标准化词条容器();
        台.置入指定装备(e);
        for (int i = 0; i < 5; i++) { 槽.材料 = 材料("锻造_极品魔法水晶"); 台.开始锻造(); }
        Assert.Equal(5, e.词条列表.Count);
        var 留 = 材料("锻造_极品魔法水晶");
        槽.材料 = 留;
        台.开始锻造();
        Assert.Equal(5, e.词条列表.Count);
        Assert.Same(留, 槽.材料);

        // The drop config's negative affix.
        var 负 = UnityEngine.Object.Instantiate(GamePlay.Instance.掉率配置.获取词条池_负面()[0], e.词条容器).GetComponent<词条base>();
        e.词条列表[4] = 负;
        槽.材料 = 材料("锻造_极品清洁剂");
        台.开始锻造();
        Assert.Equal(4, e.词条列表.Count);
        Assert.DoesNotContain(负, e.词条列表);
        Assert.Null(槽.材料);
    }

    /// A copy of the item table's gem of that core, at the given quality.
    static 镶嵌材料 新宝石(int 品质, 镶嵌材料.核心属性 核心)
    {
        var 宝石 = UnityEngine.Object.Instantiate(GamePlay.Instance.物品管理.物品表.OfType<镶嵌材料>().First(g => g.核心 == 核心));
        宝石.品质 = 品质;
        宝石.根据品质匹配属性();
        return 宝石;
    }

    [Fact]
    public void 升级宝石抽中目标牌后品质提升()
    {
        var 台 = 新锻造台(out _);
        GamePlay.Instance.钻石 = 10000000;
        var 宝石 = 新宝石(7, 镶嵌材料.核心属性.物理伤害);
        var e = 新装备(EquipBase.装备类型.武器, 7, 10, x => { x.图标 = 图(); x.开孔1 = true; });
        e.镶嵌宝石1 = 宝石;
        台.置入指定装备(e);
        台.挖孔容器.GetChild(0).GetComponent<镶嵌项>().click_强化();
        var 面板 = 台.获取升级宝石面板();
        Assert.True(面板.gameObject.activeSelf);
        // The hundredfold mode draws every frame; one card from 52 must be the heart four.
        面板.click_切换100倍();
        面板.click_开始();
        Assert.True(Engine.RunUntil(() => 宝石.品质 == 8, 3000));
        // The shipped config's card prefab shows the winning draw.
        Assert.Equal("Hearts4", 面板.transform.Find("抽卡区").GetChild(0).GetChild(0).name);
        // Each draw costs one card at 5000 x 0.65, times 0.7: 2275 diamonds, hit or miss.
        long 花费 = 10000000 - GamePlay.Instance.钻石;
        Assert.True(花费 > 0 && 花费 % 2275 == 0, 花费.ToString());
        Engine.Run(10);
        Assert.Equal(10000000 - 花费, GamePlay.Instance.钻石);
        Assert.Equal(80 * 8, 宝石.物理伤害);
        Assert.Equal(80 * 8, e.镶嵌_物理伤害);
    }

    [Fact]
    public void 献祭装备吞掉祭品提升目标等级与属性()
    {
        var 台 = 新锻造台(out _);
        var bag = GamePlay.Instance.库存管理;
        GamePlay.Instance.冒险等级 = 500;
        var 面板 = 台.获取献祭装备面板();
        var 面板Go = 面板.gameObject;

        var 目标 = 新装备(EquipBase.装备类型.头盔, 3, 50, x => { x.图标 = 图(); x.防御 = 100; });
        台.置入指定装备(目标);
        台.click_打开献祭装备();
        Assert.True(面板Go.activeSelf);
        var 祭品 = new[] { 新装备(EquipBase.装备类型.衣服, 3, 50), 新装备(EquipBase.装备类型.鞋子, 4, 60), 新装备(EquipBase.装备类型.鞋子, 2, 80) };
        foreach (var e in 祭品) Assert.True(bag.尝试合并或存放物品(e.gameObject));
        Assert.True(面板.尝试放入拖拽装备(祭品[0].gameObject, bag.获取真实仓库格子(0)));
        Assert.True(面板.尝试放入拖拽装备(祭品[1].gameObject, bag.获取真实仓库格子(1)));
        // Lower quality than the target is refused.
        Assert.False(面板.尝试放入拖拽装备(祭品[2].gameObject, bag.获取真实仓库格子(2)));
        Assert.Null(bag.获取真实仓库格子(0).获取对应物品(1));
        Assert.Same(祭品[2].gameObject, bag.获取真实仓库格子(2).获取对应物品(1));

        面板.Click_献祭();
        Assert.True(面板.是否献祭进行中());
        Assert.True(Engine.RunUntil(() => !面板.是否献祭进行中(), 600));
        // Target level 50: bonus 0.2; quality 3 gives 5*0.2*3.5 = 3.5 -> 4, quality 4 at level 60
        // gives 5*0.2*5*(60/50)^0.3 = 5.28 -> 5.
        Assert.Equal(59, 目标.等级);
        Assert.True(目标.防御 > 100, 目标.防御.ToString());
        Assert.True(祭品[0] == null && 祭品[1] == null);
        Assert.False(祭品[2] == null);
    }

    [Fact]
    public void 献祭自动放入只取祭品格子放得下的_其余留在背包()
    {
        var 台 = 新锻造台(out _);
        var bag = GamePlay.Instance.库存管理;
        GamePlay.Instance.冒险等级 = 500;
        var 面板 = 台.获取献祭装备面板();
        台.置入指定装备(新装备(EquipBase.装备类型.头盔, 3, 50, x => x.图标 = 图()));
        台.click_打开献祭装备();
        for (int i = 0; i < 5; i++) Assert.True(bag.尝试合并或存放物品(新装备(EquipBase.装备类型.衣服, 3, 50).gameObject));
        面板.自动放入();
        // The scene's panel has three offering slots: the other two pieces stay in the bag.
        Assert.Equal(2, Enumerable.Range(0, 5).Count(i => bag.获取真实仓库格子(i).获取对应物品(1) != null));
    }

    [Fact]
    public void 自动合成把低品质宝石合到目标品质()
    {
        主场景.建造();
        var 包 = 锻造工具包();
        var 宝石 = 新宝石(1, 镶嵌材料.核心属性.防御);
        宝石.数量 = 300;
        包.存放锻造材料(宝石.gameObject);
        var 他 = 新宝石(1, 镶嵌材料.核心属性.魔法伤害);
        他.数量 = 5;
        包.存放锻造材料(他.gameObject);
        var 控制 = 包.GetComponent<自动合成控制器>();
        控制.打开自动合成面板();
        控制.目标品质 = 3;
        控制.目标核心 = 镶嵌材料.核心属性.防御;
        控制.五十倍速 = true;
        控制.开始自动合成();
        Assert.True(控制.自动合成中);
        Assert.True(Engine.RunUntil(() => !控制.自动合成中, 3000));
        var 库存 = GamePlay.Instance.锻造工具小包库存.GetComponentsInChildren<镶嵌材料>(true);
        var 防御宝石 = 库存.Where(g => g.核心 == 镶嵌材料.核心属性.防御 && g.数量 > 0).ToList();
        // It stops at the first gem of the target grade, with its stats matched to that grade.
        var 成品 = Assert.Single(防御宝石.Where(g => g.品质 == 3));
        Assert.Equal(1, 成品.数量);
        Assert.Equal(3 * 70, 成品.防御);
        Assert.True(控制.当前尝试次数 >= 4);
        // Other cores are left alone, and nothing waits on the merge slots.
        Assert.Equal(5, 库存.Single(g => g.核心 == 镶嵌材料.核心属性.魔法伤害).数量);
        Assert.Null(包.合成1.对应材料);
        Assert.Null(包.合成3.对应材料);
    }

    [Fact]
    public void 宝石强化品质不足或钻石不足时不扣钻()
    {
        var 台 = 新锻造台(out _);
        var 面板 = 台.获取升级宝石面板();
        var 面板Go = 面板.gameObject;
        var 低 = 新宝石(6, 镶嵌材料.核心属性.魔法伤害);
        var e = 新装备(EquipBase.装备类型.武器, 7, 10, x => { x.图标 = 图(); x.开孔1 = true; });
        e.镶嵌宝石1 = 低;
        台.置入指定装备(e);
        var 孔 = 台.挖孔容器.GetChild(0).GetComponent<镶嵌项>();
        孔.click_强化();
        Assert.False(面板Go.activeSelf);

        var 高 = 新宝石(7, 镶嵌材料.核心属性.魔法伤害);
        e.镶嵌宝石1 = 高;
        GamePlay.Instance.钻石 = 2000;
        孔.click_强化();
        面板.click_开始();
        Engine.Run(120);
        Assert.Equal(2000, GamePlay.Instance.钻石);
        Assert.Equal(7, 高.品质);
    }

    [Fact]
    public void 自动合成无该类宝石时不启动()
    {
        主场景.建造();
        var 包 = 锻造工具包();
        var 宝石 = 新宝石(1, 镶嵌材料.核心属性.魔法伤害);
        宝石.数量 = 2;
        包.存放锻造材料(宝石.gameObject);
        var 控制 = 包.GetComponent<自动合成控制器>();
        控制.打开自动合成面板();
        控制.目标核心 = 镶嵌材料.核心属性.防御;
        控制.开始自动合成();
        Assert.False(控制.自动合成中);
        // Two gems of the right core are not enough for one merge.
        控制.目标核心 = 镶嵌材料.核心属性.魔法伤害;
        控制.开始自动合成();
        Assert.True(Engine.RunUntil(() => !控制.自动合成中, 60));
        Assert.Equal(0, 控制.当前尝试次数);
        Assert.Equal(2, 宝石.数量);
    }

    [Fact]
    public void 献祭不超过佣兵等级两倍的上限()
    {
        var 台 = 新锻造台(out _);
        var bag = GamePlay.Instance.库存管理;
        GamePlay.Instance.冒险等级 = 500;
        var 佣兵Go = new GameObject("佣兵");
        佣兵Go.SetActive(false);
        佣兵Go.AddComponent<character>().level = 26;
        佣兵Go.transform.SetParent(层级.Instance.玩家层);
        var 面板 = 台.获取献祭装备面板();
        var 目标 = 新装备(EquipBase.装备类型.头盔, 3, 50, x => { x.图标 = 图(); x.防御 = 100; });
        台.置入指定装备(目标);
        台.click_打开献祭装备();
        var 祭品 = new[] { 新装备(EquipBase.装备类型.衣服, 7, 50), 新装备(EquipBase.装备类型.衣服, 7, 50) };
        foreach (var e in 祭品) Assert.True(bag.尝试合并或存放物品(e.gameObject));
        // Cap = 26 x 2 = 52: the first offering (+12) already reaches it, the second is refused.
        Assert.True(面板.尝试放入拖拽装备(祭品[0].gameObject, bag.获取真实仓库格子(0)));
        Assert.False(面板.尝试放入拖拽装备(祭品[1].gameObject, bag.获取真实仓库格子(1)));
        面板.Click_献祭();
        Assert.True(Engine.RunUntil(() => !面板.是否献祭进行中(), 600));
        Assert.Equal(52, 目标.等级);
        面板.Click_献祭();
        Assert.False(面板.是否献祭进行中());
    }

    [Fact]
    public void 锻造锁定的词条在全部重铸中保留()
    {
        var 台 = 新锻造台(out var 槽1);
        台.自动锻造静默模式 = true;
        var 槽2 = 台.锻造材料容器.GetChild(1).GetComponent<材料项>();
        var e = 新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图());
        e.标准化词条容器();
        台.置入指定装备(e);
        for (int i = 0; i < 2; i++) { 槽1.材料 = 材料("锻造_极品磨刀石"); 台.开始锻造(); }
        var 保 = e.词条列表[0];
        var 弃 = e.词条列表[1];
        // The lock names its affix in the forge's picker (a row per affix on the gear).
        槽1.材料 = 材料("锻造_锁定石");
        槽1.click_指定();
        台.指定词条容器.GetChild(0).GetComponent<选择词条项>().click_点击();
        槽2.材料 = 材料("锻造_老虎机");
        台.开始锻造();
        Assert.Contains(保, e.词条列表);
        Assert.DoesNotContain(弃, e.词条列表);
        Assert.InRange(e.词条列表.Count, 3, 5);
        // The slot machine rerolls from its own pool.
        Assert.All(e.词条列表.Where(t => t != 保), t => Assert.Contains(t.词条名称, 材料词条池("锻造_老虎机")));
        Assert.Null(槽1.材料);
        Assert.Null(槽2.材料);
    }

    [Fact]
    public void 献祭装备按钮未解锁_悬停显示小提示_离开隐藏()
    {
        var 台 = 新锻造台(out _);
        var 层 = 层级.Instance;
        台.鼠标进入献祭装备按钮();
        Assert.True(层.小提示框.activeSelf);
        台.鼠标离开献祭装备按钮();
        Assert.False(层.小提示框.activeSelf);
    }

    [Fact]
    public void 锻造工具包的自动合成按钮点击切换开关()
    {
        主场景.建造();
        var 包 = 锻造工具包();
        Assert.False(包.自动合成勾.activeSelf);
        UnityEngine.EventSystems.EventSystem.current.Click(包.自动合成按钮.gameObject);
        Assert.True(包.自动合成勾.activeSelf);
        // Each refresh binds again; one click still toggles once.
        UnityEngine.EventSystems.EventSystem.current.Click(包.自动合成按钮.gameObject);
        Assert.False(包.自动合成勾.activeSelf);
    }

    [Fact]
    public void 自动锻造按目标模板从工具小包连续锻造()
    {
        var 台 = 新锻造台(out var 槽);
        GamePlay.Instance.冒险等级 = 101;
        var e = 新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图());
        e.标准化词条容器();
        台.置入指定装备(e);
        var 器 = 台.获取自动锻造器();
        台.click_打开自动锻造();
        Assert.False(器.自动锻造中); // no material in a slot
        var 存货 = 材料("锻造_极品磨刀石");
        存货.数量 = 1000;
        锻造工具包().存放锻造材料(存货.gameObject);
        int 库存() => GamePlay.Instance.锻造工具小包库存.GetComponentsInChildren<锻造材料base>(true).Sum(m => m.数量);
        // The forge's target wants 坚韧 and throws 铁壁 back; with the whetstone's whole pool thrown
        // back it stops after three rounds without improvement, the last two from the kit.
        var 目标 = 台.GetComponent<锻造目标模板>();
        目标.黑名单词条.AddRange(材料词条池("锻造_极品磨刀石"));
        目标.连续无提升停机阈值 = 3;
        槽.材料 = 材料("锻造_极品磨刀石");
        台.click_打开自动锻造();
        Assert.True(Engine.RunUntil(() => !器.自动锻造中, 600));
        Assert.Empty(e.词条列表);
        Assert.Equal(998, 库存());
        // All but 坚韧 thrown back, many times in a row, until it comes.
        目标.黑名单词条.Remove("词条_坚韧");
        目标.连续无提升停机阈值 = 目标.最大尝试次数 = 1000;
        槽.材料 = 材料("锻造_极品磨刀石");
        台.click_打开自动锻造();
        Assert.True(Engine.RunUntil(() => !器.自动锻造中, 100000));
        Assert.Equal("词条_坚韧", Assert.Single(e.词条列表).词条名称);
        Assert.Null(槽.材料);
    }

    [Fact]
    public void 自动锻造按钮入口_冒险等级不到101拒绝_之后开始自动锻造()
    {
        var 台 = 新锻造台(out var 槽);
        var e = 新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图());
        e.标准化词条容器();
        台.置入指定装备(e);
        槽.材料 = 材料("锻造_极品磨刀石");
        // The scene's entry button on the forge, clicked as a player would.
        var 按钮 = 台.GetComponentInChildren<自动锻造按钮入口>().gameObject;
        GamePlay.Instance.冒险等级 = 100;
        UnityEngine.EventSystems.EventSystem.current.Click(按钮);
        Assert.True(层级.Instance.小提示框.activeSelf);
        Assert.NotNull(槽.材料);
        GamePlay.Instance.冒险等级 = 101;
        UnityEngine.EventSystems.EventSystem.current.Click(按钮);
        Assert.Null(槽.材料); // the first round forged with the slot's whetstone
    }

    [Fact]
    public void 合成台三颗宝石显示成功率_合成得高一品质宝石()
    {
        新锻造台(out _);
        var 包 = 锻造工具包();
        var 宝石 = 新宝石(1, 镶嵌材料.核心属性.防御);
        宝石.数量 = 3;
        包.存放锻造材料(宝石.gameObject);
        GamePlay.Instance.资源.废料 = 30; // quality 1's 70%, with the scrap's 30: sure
        // Each gem dragged from the kit's cell onto a merge slot.
        foreach (var 合成 in new[] { 包.合成1, 包.合成2, 包.合成3 })
        {
            var 格 = 包.容器.GetComponentInChildren<宝石格子项>();
            格.开始拖拽();
            合成.鼠标进入();
            格.拖拽结束();
        }
        Engine.Exceptions.Clear();
        Engine.Step();
        Assert.Empty(Engine.Exceptions);
        Assert.Equal("100%", 包.成功概率.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        包.click_合成();
        Assert.Contains(GamePlay.Instance.锻造工具小包库存.GetComponentsInChildren<镶嵌材料>(true), g => g.品质 == 2 && g.数量 == 1);
    }

    [Fact]
    public void 锻造小包里悬停磨刀石显示材料提示_悬停宝石显示宝石提示()
    {
        新锻造台(out _);
        var 包 = 锻造工具包();
        包.存放锻造材料(材料("锻造_极品磨刀石").gameObject);
        包.存放锻造材料(新宝石(1, 镶嵌材料.核心属性.防御).gameObject);
        var 格 = 包.容器.GetComponentsInChildren<宝石格子项>();
        var 提示 = 锻造材料提示框.instance;
        格.First(x => x.对应物品 is 锻造材料base).鼠标进入();
        Assert.True(提示.gameObject.activeSelf);
        Assert.Contains("Superb Whetstone", 提示.内容文本.text);
        格.First(x => x.对应物品 is 镶嵌材料).鼠标进入();
        Assert.False(提示.gameObject.activeSelf);
        Assert.True(层级.Instance.物品提示.gameObject.activeSelf);
    }

    // ---- the shop ----

    [Fact]
    public void 商店买下两件商品_金币不够的拒绝()
    {
        主场景.建造().控件.Click_商店();
        var 店 = 层级.Instance.商店UI.GetComponent<商店UI>();
        店.click_切换商品Tab();
        Engine.Step(); // the blessing tab's cells, in the same container, go at the frame's end
        GamePlay.Instance.金币 = 3000;
        var 格 = 店.商品容器.GetComponentsInChildren<商店商品格>();
        格[0].click_购买(); // 10 diamonds for 1000 gold
        格[1].click_购买(); // a whetstone for 1500, into the bag
        格[2].click_购买(); // a rename card for 100000: refused
        Assert.Equal(500, GamePlay.Instance.金币);
        Assert.Equal(10, GamePlay.Instance.钻石);
        Assert.Equal(0, GamePlay.Instance.资源.改名卡);
        Assert.Contains(GamePlay.Instance.安全获取仓库(1).GetComponentsInChildren<锻造材料base>(true), m => m.物品名字 == "锻造_极品磨刀石");
    }

    [Fact]
    public void 商店皮肤页买下皮肤进背包_钻石不够的拒绝()
    {
        主场景.建造().控件.Click_商店();
        var 店 = 层级.Instance.商店UI.GetComponent<商店UI>();
        店.click_切换皮肤Tab();
        var 格 = 店.皮肤容器.GetComponentsInChildren<商店商品格>();
        Assert.Equal(GamePlay.Instance.物品管理.物品表.Count(x => x is 皮肤base), 格.Length);
        GamePlay.Instance.钻石 = 格[0].配置.钻石价格 + 格[1].配置.钻石价格 - 1;
        格[0].click_购买();
        格[1].click_购买(); // one diamond short: refused
        Assert.Equal(格[1].配置.钻石价格 - 1, GamePlay.Instance.钻石);
        var 皮肤 = GamePlay.Instance.安全获取仓库(1).GetComponentsInChildren<皮肤base>(true);
        Assert.Equal(格[0].配置.物品预制体.GetComponent<皮肤base>().物品名字, Assert.Single(皮肤).物品名字);
    }

    [Fact]
    public void 商店赐福页直售_金币与家园币买下生效_传说赐福缺家园物品拒绝()
    {
        主场景.建造().控件.Click_商店(); // the shop opens on its blessing tab, which sells them
        Engine.Step(); // the home's manager starts with its save data
        var 格 = 层级.Instance.商店UI.GetComponent<商店UI>().商品容器.GetComponentsInChildren<商店商品格>();
        Assert.All(格, x => Assert.True(x.配置.是赐福商品));
        var 金币格 = 格.First(x => x.配置.金币价格 > 0);
        var 家园币格 = 格.First(x => x.配置.赐福家园币价格 > 0);
        var 传奇格 = 格.First(x => x.配置.传奇赐福家园物品需求.Count > 0);
        var 家园 = 家园系统.家园管理器.Instance;
        GamePlay.Instance.金币 = 金币格.配置.金币价格;
        家园.存档数据.家园币 = 家园币格.配置.赐福家园币价格;

        金币格.click_购买();
        Assert.Equal(0, GamePlay.Instance.金币);
        Assert.Equal(金币格.配置.赐福预制体.GetComponent<赐福base>().赐福, GamePlay.Instance.赐福);
        家园币格.click_购买();
        Assert.Equal(0, 家园.存档数据.家园币);
        Assert.Equal(家园币格.配置.赐福品质, GamePlay.Instance.赐福品质);
        传奇格.click_购买(); // no fruit in the home's bag: refused
        Assert.Equal(家园币格.配置.赐福品质, GamePlay.Instance.赐福品质);
        var 需求 = 传奇格.配置.传奇赐福家园物品需求[0];
        家园系统.家园背包管理器.Instance.添加果实(需求.果实类型, 需求.数量);
        传奇格.click_购买();
        Assert.Equal(3, GamePlay.Instance.赐福品质);
        Assert.Equal(0, 家园系统.家园背包管理器.Instance.获取果实数量(需求.果实类型));
    }

    [Fact]
    public void 赐福抽卡抽到赐福_免费抽卡冷却中不能再抽()
    {
        存档 s = 主场景.建造();
        var 面板 = 层级.Instance.商店UI.GetComponent<商店UI>().抽卡面板;
        面板.启用抽卡模式 = true; // the old draw, off by default
        s.控件.Click_商店(); // the shop opens on its blessing tab
        面板.click_免费抽卡();
        Assert.True(Engine.RunUntil(() => 面板.接受按钮.gameObject.activeSelf, 600));
        面板.click_接受赐福();
        Assert.NotEqual(GamePlay.全局赐福.无赐福, GamePlay.Instance.赐福);
        Assert.Equal(1800, GamePlay.Instance.赐福剩余时间, 0);
        Engine.Step(); // the draw's time is saved
        面板.click_免费抽卡();
        Engine.Run(60);
        Assert.False(面板.接受按钮.gameObject.activeSelf);
    }

    [Fact]
    public void 死亡之王赐福_怪物死时英雄回血()
    {
        主场景.建造();
        var 面板 = 层级.Instance.商店UI.GetComponent<商店UI>().抽卡面板;
        var 卡 = 面板.赐福表.Select(g => g.GetComponent<赐福base>()).Single(b => b.赐福 == GamePlay.全局赐福.死亡之王赐福);
        GamePlay.Instance.获得赐福(卡);
        var 英雄 = UnityEngine.Object.Instantiate(层级.Instance.角色表.战士立绘表[0], 层级.Instance.玩家层).GetComponent<character>();
        var 怪 = UnityEngine.Object.Instantiate(GamePlay.Instance.刷怪.精灵之森上[0], 层级.Instance.敌人层).GetComponent<character>();
        Engine.Step();
        英雄.true_maxHP = 1000;
        英雄.true_hp = 1;
        怪.true_hp = 0;
        怪.开始死亡();
        Assert.True(Engine.RunUntil(() => 英雄.true_hp > 1, 600));
        Assert.Equal(1 + 卡.数值, 英雄.true_hp);
    }
}
