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

    static 词条base 新词条预制体(string 名字, bool 正面 = true)
    {
        var go = new GameObject(名字);
        go.SetActive(false);
        var 词条 = go.AddComponent<词条base>();
        词条.词条名称 = 名字;
        词条.正面词条 = 正面;
        return 词条;
    }

    static 锻造材料base 新锻造材料(锻造材料base.锻造材料类型 类型, params 词条base[] 专属)
    {
        var 材料 = new GameObject("材料").AddComponent<锻造材料base>();
        材料.物品名字 = "测试材料";
        材料.锻造类型 = 类型;
        材料.专属词条池.AddRange(专属);
        return 材料;
    }

    [Fact]
    public void 锻造用材料给装备加词条()
    {
        var 台 = 新锻造台(out var 槽);
        var e = 新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图());
        e.标准化词条容器();
        台.置入指定装备(e);
        var 材料 = 新锻造材料(锻造材料base.锻造材料类型.增加物理词条, 新词条预制体("词条_测试甲"));
        槽.材料 = 材料;
        台.开始锻造();
        Assert.Single(e.词条列表);
        Assert.Equal("词条_测试甲", e.词条列表[0].词条名称);
        Assert.Same(e, e.词条列表[0].父装备);
        Assert.Equal(3, e.词条列表[0].品质);
        Assert.Null(槽.材料);
        Engine.Step();
        Assert.True(材料 == null);
        Assert.True(台.锻造警告.activeSelf);
        Assert.True(Engine.RunUntil(() => !台.锻造警告.activeSelf, 600));
        Assert.Equal(台.报告.Count, 台.报告容器.childCount);
    }

    [Fact]
    public void 锻造满五词条退还材料且清洁剂清除负面()
    {
        var 台 = 新锻造台(out var 槽);
        台.自动锻造静默模式 = true;
        var e = 新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图());
        e.标准化词条容器();
        台.置入指定装备(e);
        var 甲 = 新词条预制体("词条_测试甲");
        for (int i = 0; i < 5; i++) { 槽.材料 = 新锻造材料(锻造材料base.锻造材料类型.增加物理词条, 甲); 台.开始锻造(); }
        Assert.Equal(5, e.词条列表.Count);
        var 留 = 新锻造材料(锻造材料base.锻造材料类型.增加物理词条, 甲);
        槽.材料 = 留;
        台.开始锻造();
        Assert.Equal(5, e.词条列表.Count);
        Assert.Same(留, 槽.材料);
        // An empty pool also gives the material back.
        槽.材料 = 新锻造材料(锻造材料base.锻造材料类型.增加魔法词条);
        台.开始锻造();
        Assert.NotNull(槽.材料);

        var 负 = UnityEngine.Object.Instantiate(新词条预制体("词条_测试负", false).gameObject, e.词条容器).GetComponent<词条base>();
        e.词条列表[4] = 负;
        槽.材料 = 新锻造材料(锻造材料base.锻造材料类型.清除负面词条);
        台.开始锻造();
        Assert.Equal(4, e.词条列表.Count);
        Assert.DoesNotContain(负, e.词条列表);
        Assert.Null(槽.材料);
    }

    static 镶嵌材料 新宝石(int 品质, 镶嵌材料.核心属性 核心)
    {
        var go = new GameObject("宝石");
        go.SetActive(false);
        var 宝石 = go.AddComponent<镶嵌材料>();
        宝石.物品名字 = "宝石";
        宝石.品质 = 品质;
        宝石.核心 = 核心;
        go.SetActive(true);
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
        Assert.Equal("红桃4", 面板.transform.Find("抽卡区").GetChild(0).GetChild(0).name);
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

    static 宝石合成台项 新合成台项(string 名字, 锻造工具包 包, Transform 父)
    {
        var 项 = new GameObject(名字).AddComponent<宝石合成台项>();
        项.锻造工具包 = 包;
        项.transform.SetParent(父);
        return 项;
    }

    /// The forging kit as its scene wires it: three merge slots, the output slot, the result
    /// label and a cell prefab for the stock grid.
    static 锻造工具包 新锻造工具包()
    {
        var go = new GameObject("锻造工具包", typeof(RectTransform));
        go.SetActive(false);
        var 包 = go.AddComponent<锻造工具包>();
        包.容器 = new GameObject("容器").transform;
        包.容器.SetParent(go.transform);
        包.临时合成容器 = new GameObject("临时合成容器").transform;
        包.临时合成容器.SetParent(go.transform);
        var 格 = new GameObject("锻造格子");
        格.SetActive(false);
        var 项 = 格.AddComponent<宝石格子项>();
        项.图标 = 新格子("a").icon; 项.背景颜色 = 新格子("b").icon;
        项.数量 = new GameObject("数量").AddComponent<TMPro.TextMeshProUGUI>();
        包.锻造格子预制体 = 格;
        包.合成1 = 新合成台项("合成1", 包, go.transform);
        包.合成2 = 新合成台项("合成2", 包, go.transform);
        包.合成3 = 新合成台项("合成3", 包, go.transform);
        包.出品项 = 新合成台项("出品", 包, go.transform);
        包.出品项.是导出项 = true;
        包.成功概率 = new GameObject("成功概率").transform;
        包.合成结果 = new GameObject("合成结果").transform;
        var 中 = new GameObject("框").transform;
        中.SetParent(包.合成结果);
        new GameObject("文本").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(中);
        go.SetActive(true);
        return 包;
    }

    [Fact]
    public void 自动合成把低品质宝石合到目标品质()
    {
        主场景.建枢纽();
        var 包 = 新锻造工具包();
        var 宝石 = 新宝石(1, 镶嵌材料.核心属性.防御);
        宝石.数量 = 300;
        包.存放锻造材料(宝石.gameObject);
        var 他 = 新宝石(1, 镶嵌材料.核心属性.hp);
        他.数量 = 5;
        包.存放锻造材料(他.gameObject);
        var 控制 = 包.gameObject.AddComponent<自动合成控制器>();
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
        Assert.Equal(5, 库存.Single(g => g.核心 == 镶嵌材料.核心属性.hp).数量);
        Assert.Null(包.合成1.对应材料);
        Assert.Null(包.合成3.对应材料);
    }

    [Fact]
    public void 宝石强化品质不足或钻石不足时不扣钻()
    {
        var 台 = 新锻造台(out _);
        var 面板 = 台.获取升级宝石面板();
        var 面板Go = 面板.gameObject;
        var 低 = 新宝石(6, 镶嵌材料.核心属性.hp);
        var e = 新装备(EquipBase.装备类型.武器, 7, 10, x => { x.图标 = 图(); x.开孔1 = true; });
        e.镶嵌宝石1 = 低;
        台.置入指定装备(e);
        var 孔 = 台.挖孔容器.GetChild(0).GetComponent<镶嵌项>();
        孔.click_强化();
        Assert.False(面板Go.activeSelf);

        var 高 = 新宝石(7, 镶嵌材料.核心属性.hp);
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
        主场景.建枢纽();
        var 包 = 新锻造工具包();
        var 宝石 = 新宝石(1, 镶嵌材料.核心属性.hp);
        宝石.数量 = 2;
        包.存放锻造材料(宝石.gameObject);
        var 控制 = 包.gameObject.AddComponent<自动合成控制器>();
        控制.打开自动合成面板();
        控制.目标核心 = 镶嵌材料.核心属性.防御;
        控制.开始自动合成();
        Assert.False(控制.自动合成中);
        // Two gems of the right core are not enough for one merge.
        控制.目标核心 = 镶嵌材料.核心属性.hp;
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
        var 甲 = 新词条预制体("词条_测试甲");
        var 乙 = 新词条预制体("词条_测试乙");
        for (int i = 0; i < 2; i++) { 槽1.材料 = 新锻造材料(锻造材料base.锻造材料类型.增加物理词条, 甲); 台.开始锻造(); }
        var 保 = e.词条列表[0];
        var 弃 = e.词条列表[1];
        槽1.材料 = 新锻造材料(锻造材料base.锻造材料类型.锁定词条);
        槽1.特殊词条引用 = 保;
        槽2.材料 = 新锻造材料(锻造材料base.锻造材料类型.全部重铸, 乙);
        台.开始锻造();
        Assert.Contains(保, e.词条列表);
        Assert.DoesNotContain(弃, e.词条列表);
        Assert.InRange(e.词条列表.Count, 3, 5);
        Assert.All(e.词条列表.Where(t => t != 保), t => Assert.Equal("词条_测试乙", t.词条名称));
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
        主场景.建枢纽();
        var 包 = 新锻造工具包();
        var 按钮go = new GameObject("自动合成", typeof(RectTransform));
        按钮go.AddComponent<UnityEngine.UI.Image>();
        按钮go.AddComponent<UnityEngine.UI.Button>();
        按钮go.transform.SetParent(包.transform);
        var 勾 = new GameObject("勾");
        勾.transform.SetParent(按钮go.transform);
        包.gameObject.SetActive(false);
        包.gameObject.SetActive(true);            // OnEnable finds the button by its path and binds it
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        Engine.Step();
        Assert.False(勾.activeSelf);
        UnityEngine.EventSystems.EventSystem.current.Click(按钮go);
        Assert.True(勾.activeSelf);
        // Each refresh binds again; one click still toggles once.
        UnityEngine.EventSystems.EventSystem.current.Click(按钮go);
        Assert.False(勾.activeSelf);
    }

    [Fact]
    public void 自动锻造按目标模板从工具小包连续锻造()
    {
        var 台 = 新锻造台(out var 槽);
        var 包 = 新锻造工具包();
        GamePlay.Instance.冒险等级 = 101;
        var e = 新装备(EquipBase.装备类型.头盔, 3, 10, x => x.图标 = 图());
        e.标准化词条容器();
        台.置入指定装备(e);
        var 器 = 台.获取自动锻造器();
        台.click_打开自动锻造();
        Assert.False(器.自动锻造中);
        var 目标 = 台.gameObject.AddComponent<锻造目标模板>();
        目标.必需词条.Add("词条_测试甲");
        目标.黑名单词条.Add("词条_测试乙");
        目标.连续无提升停机阈值 = 3;
        var 存货 = 新锻造材料(锻造材料base.锻造材料类型.增加物理词条);
        存货.数量 = 200;
        包.存放锻造材料(存货.gameObject);
        int 库存() => GamePlay.Instance.锻造工具小包库存.GetComponentsInChildren<锻造材料base>(true).Sum(m => m.数量);
        var 乙 = 新词条预制体("词条_测试乙");
        // Only the blacklisted entry can come: three rounds without improvement, the last two from the kit.
        槽.材料 = 新锻造材料(锻造材料base.锻造材料类型.增加物理词条, 乙);
        台.click_打开自动锻造();
        Assert.True(Engine.RunUntil(() => !器.自动锻造中, 600));
        Assert.Empty(e.词条列表);
        Assert.Equal(198, 库存());
        目标.连续无提升停机阈值 = 100;
        槽.材料 = 新锻造材料(锻造材料base.锻造材料类型.增加物理词条, 乙, 新词条预制体("词条_测试甲"));
        台.click_打开自动锻造();
        Assert.True(Engine.RunUntil(() => !器.自动锻造中, 6000));
        Assert.Equal("词条_测试甲", Assert.Single(e.词条列表).词条名称);
        Assert.Null(槽.材料);
    }
}
