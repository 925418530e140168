using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// Items: equipment rolled by quality and level, the inventory, equipping, sets, drops.
public partial class ItemsTests : GameTest
{
    /// Equipment as a prefab holds it: fields set before Awake takes the base snapshot.
    static EquipBase 新装备(EquipBase.装备类型 类型, int 品质, int 等级, Action<EquipBase> 预制 = null)
    {
        var go = new GameObject("装备");
        go.SetActive(false);
        var e = go.AddComponent<EquipBase>();
        e.类型 = 类型;
        e.品质 = 品质;
        e.等级 = 等级;
        预制?.Invoke(e);
        go.SetActive(true);
        return e;
    }

    /// The scene's bag, GamePlay with its warehouses and the hero's panel.
    static 背包管理 新背包() => 主场景.建造().bb;

    /// The bag's next cells taken by distinct items.
    static void 装满(背包管理 bag, int 件数)
    {
        for (int i = 0; i < 件数; i++) Assert.True(bag.尝试合并或存放物品(新物品("填" + i + "_" + Guid.NewGuid(), 1, 1).gameObject));
    }

    /// A slot as the scene wires it: icon, background and blank images.
    static 仓库格子 新格子(string 名字)
    {
        var 格 = new GameObject(名字).AddComponent<仓库格子>();
        格.icon = new GameObject("icon").AddComponent<UnityEngine.UI.Image>();
        格.背景 = new GameObject("背景").AddComponent<UnityEngine.UI.Image>();
        格.空白 = new GameObject("空白").AddComponent<UnityEngine.UI.Image>();
        foreach (var c in new Component[] { 格.icon, 格.背景, 格.空白 }) c.transform.SetParent(格.transform);
        return 格;
    }

    static Goodsbase 新物品(string 名字, int 品质, int 数量)
    {
        var g = new GameObject(名字).AddComponent<Goodsbase>();
        g.物品名字 = 名字;
        g.品质 = 品质;
        g.数量 = 数量;
        return g;
    }

    [Fact]
    public void 随机装备按品质与等级生成数值()
    {
        var e = 新装备(EquipBase.装备类型.头盔, 5, 30, x => { x.防御 = 10; x.hp = 50; });
        e.生成随机装备数值();
        Assert.True(e.防御 > 10 && e.hp > 50, $"防御={e.防御} hp={e.hp}");
        Assert.Equal(26, e.限制等级);
        Assert.True(e.价值 > 0);
    }

    [Fact]
    public void 重复生成不叠加且高品质更强()
    {
        // Growth of defence 10 at level 30: (10*F + 90) * mult * [0.85,1.15], F = 1 + 1.5 + sqrt(30)/15.
        double F = 1 + 30 / 20.0 + Math.Sqrt(30) / 15.0;
        var e = 新装备(EquipBase.装备类型.头盔, 1, 30, x => x.防御 = 10);
        for (int i = 0; i < 3; i++) e.生成随机装备数值(true);
        Assert.InRange(e.防御, 10 + (long)((10 * F + 90) * 1.0 * 0.85) - 1, 10 + (long)((10 * F + 90) * 1.0 * 1.15) + 1);
        var 红 = 新装备(EquipBase.装备类型.头盔, 6, 30, x => x.防御 = 10);
        红.生成随机装备数值(true);
        Assert.True(红.防御 > e.防御, $"品质6 {红.防御} 品质1 {e.防御}");
        Assert.Equal(1, EquipData.限制装备等级(0));
        Assert.Equal(EquipData.最大装备等级, EquipData.限制装备等级(9999));
    }

    [Fact]
    public void 背包收入物品并叠加同名同品质()
    {
        var bag = 新背包();
        var 甲 = 新物品("铁矿", 2, 3);
        Assert.True(bag.尝试合并或存放物品(甲.gameObject));
        var 乙 = 新物品("铁矿", 2, 4);
        Assert.True(bag.尝试合并或存放物品(乙.gameObject));
        Engine.Step();
        Assert.Equal(7, 甲.数量);
        Assert.True(乙 == null);
        var 丙 = 新物品("铁矿", 3, 1);
        Assert.True(bag.尝试合并或存放物品(丙.gameObject));
        Assert.Same(丙.gameObject, bag.获取真实仓库格子(1).获取对应物品(1));
        Assert.Equal(8, bag.获取物品数量("铁矿"));
    }

    [Fact]
    public void 整理背包按分类品质排序()
    {
        var bag = 新背包();
        var 武器 = 新装备(EquipBase.装备类型.武器, 6, 10);
        var 低头盔 = 新装备(EquipBase.装备类型.头盔, 2, 10);
        var 高头盔 = 新装备(EquipBase.装备类型.头盔, 5, 10);
        var 矿 = 新物品("铁矿", 1, 2);
        foreach (var go in new[] { 矿.gameObject, 武器.gameObject, 低头盔.gameObject, 高头盔.gameObject })
            Assert.True(bag.尝试合并或存放物品(go));
        bag.整理所有();
        var 顺序 = Enumerable.Range(0, 4).Select(i => bag.获取真实仓库格子(i).获取对应物品(1)).ToArray();
        Assert.Equal(new[] { 高头盔.gameObject, 低头盔.gameObject, 武器.gameObject, 矿.gameObject }, 顺序);
    }

    [Fact]
    public void 筛选武器只显示武器与副手()
    {
        var bag = 新背包();
        var 头盔 = 新装备(EquipBase.装备类型.头盔, 2, 10);
        var 副手 = 新装备(EquipBase.装备类型.副手, 2, 10);
        var 矿 = 新物品("铁矿", 1, 2);
        foreach (var go in new[] { 头盔.gameObject, 副手.gameObject, 矿.gameObject })
            Assert.True(bag.尝试合并或存放物品(go));
        bag.Click_筛选类型_武器();
        Assert.True(bag.筛选功能开启);
        var 第一格 = bag.获取真实仓库格子(0);
        Assert.True(第一格.正在显示筛选临时物品);
        Assert.Same(副手.gameObject, 第一格.筛选临时物品);
        Assert.True(bag.获取真实仓库格子(1).被筛选隐藏);
        bag.Click_开启筛选();
        Assert.False(bag.获取真实仓库格子(0).正在显示筛选临时物品);
        Assert.Same(头盔.gameObject, bag.获取真实仓库格子(0).获取对应物品(1));
    }

    [Fact]
    public void 一键出售只卖阈值内且未锁定的装备()
    {
        var bag = 新背包();
        var 低 = 新装备(EquipBase.装备类型.头盔, 2, 10);
        var 高 = 新装备(EquipBase.装备类型.头盔, 5, 10);
        var 锁 = 新装备(EquipBase.装备类型.鞋子, 1, 10);
        锁.锁定装备 = true;
        低.价值 = 123;
        foreach (var e in new[] { 低, 高, 锁 }) Assert.True(bag.尝试合并或存放物品(e.gameObject));
        bag.Click_蓝();
        long 金币 = GamePlay.Instance.金币;
        bag.Click_一键出售();
        Engine.Step();
        Assert.Equal(金币 + 123, GamePlay.Instance.金币);
        Assert.True(低 == null);
        Assert.False(高 == null);
        Assert.False(锁 == null);
        Assert.Equal(2, Enumerable.Range(0, 4).Count(i => bag.获取真实仓库格子(i).获取对应物品(1) != null));
    }

    [Fact]
    public void 出售条件按并且或者与等级上限组合()
    {
        var bag = 新背包();
        var 高级 = 新装备(EquipBase.装备类型.头盔, 2, 150);
        高级.价值 = 10;
        Assert.True(bag.尝试合并或存放物品(高级.gameObject));
        bag.Click_蓝();
        // Quality passes, level 150 is over the default limit of 100: "and" keeps it.
        Assert.False(bag.满足统一出售条件(高级.gameObject));
        bag.Click_设置出售条件_或者();
        Assert.True(bag.满足统一出售条件(高级.gameObject));
        bag.Click_设置出售条件_并且();
        bag.限制_加(); bag.限制_加(); bag.限制_加(); bag.限制_加(); bag.限制_加();
        Assert.Equal(150, bag.获取限制等级数值());
        Assert.True(bag.满足统一出售条件(高级.gameObject));
    }

    /// A hero shown in the scene's attribute panel, with its equipment mounts.
    static character 新属性框角色()
    {
        var 角色Go = new GameObject("角色");
        角色Go.SetActive(false);
        var 角色 = 角色Go.AddComponent<character>();
        角色.装备层 = new GameObject("装备层").AddComponent<装备层>();
        角色.装备层.transform.SetParent(角色Go.transform);
        foreach (var f in typeof(装备层).GetFields())
        {
            var t = new GameObject(f.Name).transform;
            t.SetParent(角色.装备层.transform);
            f.SetValue(角色.装备层, t);
        }
        层级.Instance.单独角色属性框.对应角色 = 角色;
        return 角色;
    }

    [Fact]
    public void 穿上装备改变英雄属性()
    {
        var bag = 新背包();
        var 角色 = 新属性框角色();
        角色.防御 = 5;
        角色.刷新被动和装备属性();
        var 盔 = 新装备(EquipBase.装备类型.头盔, 1, 1, x => x.防御 = 20);
        Assert.True(bag.尝试合并或存放物品(盔.gameObject));
        var 源 = bag.获取真实仓库格子(0);
        bag.直接上装备(层级.Instance.单独角色属性框.头, 源);
        Assert.Same(盔, 角色.头盔);
        Assert.Equal(25, 角色.true_防御);
        Assert.Same(角色.装备层.头盔, 盔.transform.parent);
        Assert.Null(源.获取对应物品(1));
        // Taking it off stores it again and the stat falls back.
        bag.卸装备(层级.Instance.单独角色属性框.头);
        Assert.Null(角色.头盔);
        Assert.Equal(5, 角色.true_防御);
        Assert.Same(盔.gameObject, 源.获取对应物品(1));
    }

    [Fact]
    public void 套装件数随穿戴统计并生效()
    {
        var bag = 新背包();
        var 角色 = 新属性框角色();
        var 套装 = new GameObject("套装层").AddComponent<套装层>();
        套装.transform.SetParent(角色.transform);
        套装.主人 = 角色;
        角色.套装层 = 套装;
        角色.最小物理伤害 = 10;
        角色.最大物理伤害 = 20;
        var 框 = 层级.Instance.单独角色属性框;
        var 件 = new[] { EquipBase.装备类型.头盔, EquipBase.装备类型.衣服, EquipBase.装备类型.裤子, EquipBase.装备类型.饰品 }
            .Select(t => 新装备(t, 1, 1, x => x.套装 = EquipBase.装备套装.猎魔人)).ToArray();
        foreach (var e in 件) Assert.True(bag.尝试合并或存放物品(e.gameObject));
        角色.true_mp = 1000;
        var 目标 = new[] { 框.头, 框.上衣, 框.下衣, 框.饰品 };
        for (int i = 0; i < 件.Length; i++) bag.直接上装备(目标[i], bag.获取真实仓库格子(i));
        // Accessories carry no set piece count; three armour pieces give the 3-piece tier.
        Assert.Equal(3, 套装.获取套装件数(EquipBase.装备套装.猎魔人));
        Assert.Equal(10 + 200, 角色.true_最小物理伤害);
        套装.统计套装();
        Assert.Equal(3, 套装.获取套装件数(EquipBase.装备套装.猎魔人));
        bag.卸装备(框.头);
        Assert.Equal(2, 套装.获取套装件数(EquipBase.装备套装.猎魔人));
        Assert.Equal(10 + 100, 角色.true_最小物理伤害);
    }

    static Sprite 图() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    /// A drop on the ground as 装备掉率配置 makes it from the scene's drop prefab.
    static 掉落物 新掉落物(GameObject 物品)
    {
        var 掉落 = UnityEngine.Object.Instantiate(GamePlay.Instance.掉率配置.掉落物预制体).GetComponent<掉落物>();
        掉落.装备 = 物品;
        掉落.初始化掉落物();
        return 掉落;
    }

    [Fact]
    public void 点击掉落物拾取入背包()
    {
        var bag = 新背包();
        var e = 新装备(EquipBase.装备类型.头盔, 4, 10, x => x.图标 = 图());
        var 掉落 = 新掉落物(e.gameObject);
        Assert.True(掉落.光柱.gameObject.activeSelf);
        掉落.Click_掉落物();
        Assert.True(掉落.已拾取);
        Assert.Same(e.gameObject, bag.获取真实仓库格子(0).获取对应物品(1));
        Assert.True(Engine.RunUntil(() => 掉落 == null, 200));
        Assert.False(e == null);
    }

    [Fact]
    public void 自动拾取按条件出售且背包满时留在地上()
    {
        var bag = 新背包();
        bag.自动拾取装备 = true;
        bag.自动出售装备 = true;
        bag.Click_绿();
        var 垃圾 = 新装备(EquipBase.装备类型.头盔, 1, 10, x => x.图标 = 图());
        垃圾.价值 = 7;
        long 金币 = GamePlay.Instance.金币;
        bag.自动拾取装备方法(新掉落物(垃圾.gameObject));
        Engine.Step();
        Assert.Equal(金币 + 7, GamePlay.Instance.金币);
        Assert.True(垃圾 == null);
        Assert.Null(bag.获取真实仓库格子(0).获取对应物品(1));
        var 好 = 新装备(EquipBase.装备类型.头盔, 5, 10, x => x.图标 = 图());
        var 好掉落 = 新掉落物(好.gameObject);
        bag.自动拾取装备方法(好掉落);
        Assert.Same(好.gameObject, bag.获取真实仓库格子(0).获取对应物品(1));
        装满(bag, 44);
        var 满 = 新装备(EquipBase.装备类型.鞋子, 5, 10, x => x.图标 = 图());
        var 满掉落 = 新掉落物(满.gameObject);
        满掉落.Click_掉落物();
        Assert.False(满掉落.已拾取);
        Assert.True(GamePlay.Instance.警告文字.activeSelf);
    }

    [Fact]
    public void 怪物掉落生成随机装备并自动拾取()
    {
        var bag = 新背包();
        bag.自动拾取装备 = true;
        var 配置 = GamePlay.Instance.掉率配置;
        配置.稀有 = 100;
        var 盔 = 新装备(EquipBase.装备类型.头盔, 1, 1, x => { x.图标 = 图(); x.防御 = 10; x.装备名字 = "铁盔"; });
        配置.当前掉落表.Add(盔.gameObject);
        GamePlay.掉落计数 = 0;

        配置.掉落物品(Vector3.zero, 0f, 1f);
        var 得 = bag.获取真实仓库格子(0).获取对应物品(1)?.GetComponent<EquipBase>();
        Assert.NotNull(得);
        Assert.NotSame(盔, 得);
        Assert.Equal("铁盔", 得.装备名字);
        Assert.Equal(3, 得.品质);
        Assert.Equal(1, 得.等级);
        Assert.True(得.防御 > 10 && 得.价值 > 0);
        // The 400th drop is always quality 7.
        GamePlay.掉落计数 = 399;
        配置.掉落物品(Vector3.zero, 0f, 1f);
        Assert.Equal(7, bag.获取真实仓库格子(1).获取对应物品(1).GetComponent<EquipBase>().品质);
        Assert.Equal(0, GamePlay.掉落计数);
        // With auto-sell on, a drop that meets the sell rules is sold where it falls.
        bag.自动出售装备 = true;
        bag.Click_粉();
        long 金币 = GamePlay.Instance.金币;
        int 掉落数 = 配置.transform.childCount;
        配置.掉落物品(Vector3.zero, 0f, 1f);
        Assert.True(GamePlay.Instance.金币 > 金币);
        Assert.Equal(掉落数, 配置.transform.childCount);
    }

    [Fact]
    public void 背包满时换页存放且无处可放时失败()
    {
        var bag = 新背包();
        var 仓2 = GamePlay.Instance.transform.GetChild(1);
        GamePlay.Instance.已解锁仓库 = 2;
        装满(bag, 44);
        var 甲 = 新物品("铁矿", 1, 1);
        var 乙 = 新物品("铜矿", 1, 1);
        var 丙 = 新物品("银矿", 1, 1);
        Assert.True(bag.尝试合并或存放物品(甲.gameObject));
        Assert.True(bag.尝试合并或存放物品(乙.gameObject));
        Assert.Same(乙.gameObject, bag.获取真实仓库格子(0).获取对应物品(2));
        Assert.Same(仓2, 乙.transform.parent);
        装满(bag, 44);
        Assert.False(bag.尝试合并或存放物品(丙.gameObject));
        // Stacking still works when every slot is taken.
        Assert.True(bag.尝试合并或存放物品(新物品("铜矿", 1, 4).gameObject));
        Assert.Equal(5, 乙.数量);
    }

    [Fact]
    public void 职业不符不能穿且背包满时卸不下()
    {
        var bag = 新背包();
        var 角色 = 新属性框角色();
        角色.角色职业 = character.职业.刺客;
        var 框 = 层级.Instance.单独角色属性框;
        var 法杖 = 新装备(EquipBase.装备类型.武器, 1, 1, x => x.限制职业.Add(character.职业.忍者));
        Assert.True(bag.尝试合并或存放物品(法杖.gameObject));
        bag.直接上装备(框.武器, bag.获取真实仓库格子(0));
        Assert.Null(角色.武器);
        Assert.Same(法杖.gameObject, bag.获取真实仓库格子(0).获取对应物品(1));

        法杖.限制职业.Add(character.职业.刺客);
        bag.直接上装备(框.武器, bag.获取真实仓库格子(0));
        Assert.Same(法杖, 角色.武器);
        装满(bag, 45);
        bag.卸装备(框.武器);
        Assert.Same(法杖, 角色.武器);
        Assert.Same(法杖.gameObject, 框.武器.装备物品);
    }

    [Fact]
    public void 资源掉落飞到资源栏后入账且扣减不为负()
    {
        var 控件 = 主场景.建造().控件;
        控件.click_资源();
        var 资源 = GamePlay.Instance.资源;
        var 文本 = 资源.树枝_材料.transform.GetChild(2).GetComponent<TMPro.TextMeshProUGUI>();
        var 配置 = GamePlay.Instance.掉率配置;

        配置.创建资源掉落物(资源UI.资源类型.树枝, Vector3.one, 图());
        Assert.Equal(0, 资源.树枝);
        Engine.Run(90);
        Assert.Equal(1, 资源.树枝);
        Assert.Equal("1", 文本.text);
        Assert.Empty(配置.GetComponentsInChildren<掉落物>(true));

        Assert.True(资源.判断是否有足够(1, 资源UI.资源类型.树枝));
        Assert.False(资源.判断是否有足够(2, 资源UI.资源类型.树枝));
        资源.扣减资源(5, 资源UI.资源类型.树枝);
        Assert.Equal(0, 资源.树枝);
    }

    [Fact]
    public void 鼠标移到背包装备上显示提示框与对比()
    {
        var bag = 新背包();
        var 角色 = 新属性框角色();
        var 框 = 层级.Instance.单独角色属性框;
        装备提示框 新提示框(string 名)
        {
            var go = new GameObject(名, typeof(RectTransform));
            go.SetActive(false);
            var t = go.AddComponent<装备提示框>();
            foreach (var f in new[] { "装备名", "基本属性", "价值文本", "等级文本" })
                typeof(装备提示框).GetField(f).SetValue(t, new GameObject(f, typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>());
            t.大角色框 = 框;
            return t;
        }
        var 提示 = 新提示框("装备提示框");
        提示.对比提示 = 新提示框("对比提示");
        层级.Instance.装备提示框 = 提示.gameObject;
        var 旧 = 新装备(EquipBase.装备类型.头盔, 2, 7, x => { x.防御 = 11; x.装备名字 = "旧盔"; });
        var 新 = 新装备(EquipBase.装备类型.头盔, 4, 12, x => { x.防御 = 37; x.装备名字 = "新盔"; x.价值 = 345; });
        Assert.True(bag.尝试合并或存放物品(旧.gameObject));
        bag.直接上装备(框.头, bag.获取真实仓库格子(0));
        Assert.True(bag.尝试合并或存放物品(新.gameObject));

        bag.获取真实仓库格子(0).鼠标进入();
        Assert.True(提示.gameObject.activeSelf);
        Assert.Same(新, 提示.对应装备);
        Assert.StartsWith("Lv.12/", 提示.等级文本.text);
        Assert.Contains("防御:37", 提示.基本属性.text);
        Assert.Equal("345", 提示.价值文本.text);
        // The worn helmet is shown beside it for comparison.
        Assert.True(提示.对比提示.gameObject.activeSelf);
        Assert.Same(旧, 提示.对比提示.对应装备);
        Assert.Contains("防御:11", 提示.对比提示.基本属性.text);
    }

    [Fact]
    public void 使用菜单拆分放进空格子且无空格时回退()
    {
        var bag = 新背包();
        var 矿 = 新物品("铁矿", 1, 7);
        Assert.True(bag.尝试合并或存放物品(矿.gameObject));
        var 菜单 = new GameObject("使用菜单").AddComponent<使用菜单>();
        菜单.背包管理 = bag;
        bag.使用选中格子 = bag.获取真实仓库格子(0);
        菜单.点击拆分();
        Assert.Equal(4, 矿.数量);
        Assert.Equal(3, bag.获取真实仓库格子(1).获取对应物品(1).GetComponent<Goodsbase>().数量);
        装满(bag, 43);
        // Every slot is taken now, so splitting the 4 is undone.
        菜单.点击拆分();
        Assert.Equal(4, 矿.数量);
        Assert.Equal(7, bag.获取物品数量("铁矿"));
    }
}
