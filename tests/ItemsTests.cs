/*
 * Exercises the item systems end to end: rolling equipment stats, storing and stacking in the bag,
 * sorting, filtering and selling, equipping and set bonuses, ground drops and pick-up, resources,
 * tooltips, consumables and a save round trip. Every test first builds the main scene through
 * 主场景.建造, because the helpers reach shared singletons such as GamePlay.Instance and 层级.Instance
 * and the scene's prefab tables. Objects come from small factories (新装备, 新物品, 取物品, 新掉落物, 新属性框角色,
 * 入队英雄) and are then driven through the public entry points the UI calls. Engine.Step or
 * Engine.Run advances frames wherever destruction, deferred work or timed effects must finish
 * before an assertion.
 */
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
        // The object is deactivated before AddComponent so the component's Awake does not run yet.
        // Unity calls it only on activation at the SetActive(true) below, after type, quality,
        // level and the 预制 callback have set fields, so the base snapshot sees those values.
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
        // Each filler gets a unique name from a fresh Guid, so no two stack and each takes its own
        // cell. The assert makes the test fail here if the bag runs out of room while filling.
        for (int i = 0; i < 件数; i++) Assert.True(bag.尝试合并或存放物品(新物品("填" + i + "_" + Guid.NewGuid(), 1, 1).gameObject));
    }

    /// A slot as the scene wires it: icon, background and blank images.
    static 仓库格子 新格子(string 名字)
    {
        var 格 = new GameObject(名字).AddComponent<仓库格子>();
        格.icon = new GameObject("icon").AddComponent<UnityEngine.UI.Image>();
        格.背景 = new GameObject("背景").AddComponent<UnityEngine.UI.Image>();
        格.空白 = new GameObject("空白").AddComponent<UnityEngine.UI.Image>();
        // Parents the three images under the slot so they move and are destroyed with it.
        foreach (var c in new Component[] { 格.icon, 格.背景, 格.空白 }) c.transform.SetParent(格.transform);
        return 格;
    }

    /// A copy of the scene's item prefab of that name (start/主场景.物品.cs), as drops and the save
    /// make them.
    static T 取物品<T>(string 名字, int 数量 = 1) where T : Goodsbase
    {
        // The name must match an entry of 物品表, and List.Find takes the first match. Instantiate
        // copies the prefab, so changing 数量 or other fields leaves the scene's table untouched.
        var g = UnityEngine.Object.Instantiate(GamePlay.Instance.物品管理.物品表.Find(x => x.物品名字 == 名字)).GetComponent<T>();
        g.数量 = 数量;
        return g;
    }

    /// The scene's stackable material under another name and quality.
    static Goodsbase 新物品(string 名字, int 品质, int 数量)
    {
        // Starts from the 铁矿 prefab, so the result behaves as that material and only its name and
        // quality change. Stacking (see the bag test) needs both name and quality to match.
        var g = 取物品<Goodsbase>("铁矿", 数量);
        g.物品名字 = 名字;
        g.品质 = 品质;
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
        // Worked band: F ≈ 2.865, so 10F + 90 ≈ 118.65. Times 0.85 truncates to 100 and times 1.15
        // to 136, which gives 109..147 once the base 10 and a one-point margin are added. Three
        // rolls with true must stay inside that band, which shows each roll starts from the base
        // snapshot and not from the previous result.
        Assert.InRange(e.防御, 10 + (long)((10 * F + 90) * 1.0 * 0.85) - 1, 10 + (long)((10 * F + 90) * 1.0 * 1.15) + 1);
        var 红 = 新装备(EquipBase.装备类型.头盔, 6, 30, x => x.防御 = 10);
        红.生成随机装备数值(true);
        Assert.True(红.防御 > e.防御, $"品质6 {红.防御} 品质1 {e.防御}");
        // 限制装备等级 clamps its input: 0 becomes 1 and 9999 becomes EquipData.最大装备等级.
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
        // Stepping a frame lets the merged 乙 be destroyed. The == null check below relies on
        // Unity's overloaded equality reporting a destroyed object as null. 甲 now holds 3 + 4 = 7.
        Engine.Step();
        Assert.Equal(7, 甲.数量);
        Assert.True(乙 == null);
        // Same name at quality 3 does not stack with the quality-2 pile, so it takes the next
        // cell, index 1 on page 1. 获取物品数量 sums across qualities: 7 + 1 = 8.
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
        // The items went in as 矿, 武器, 低头盔, 高头盔. The expected order after sorting puts the helmets
        // first, the quality-5 helmet ahead of the quality-2 one, then the weapon, with the
        // material last.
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
        // Filtering shows matches in a temporary overlay without moving items. Cell 0 displays the
        // 副手 as 筛选临时物品 while still holding the 头盔, and cell 1 is hidden. Toggling with Click_开启筛选
        // drops the overlay, and the real contents show again.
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
        // Click_蓝 sets the sell threshold. The quality-2 helmet is sold for its 价值 of 123, the
        // quality-5 one is above the threshold and the locked quality-1 boots are skipped. That
        // leaves 2 of the first 4 cells occupied. The Step lets the sold helmet be destroyed
        // before its null check.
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
        // Five increments raise the level limit from the default 100 to 150, 10 each. Level 150
        // then no longer exceeds the limit, so "and" passes as well.
        bag.限制_加(); bag.限制_加(); bag.限制_加(); bag.限制_加(); bag.限制_加();
        Assert.Equal(150, bag.获取限制等级数值());
        Assert.True(bag.满足统一出售条件(高级.gameObject));
    }

    /// A hero shown in the scene's attribute panel, with its equipment mounts.
    static character 新属性框角色()
    {
        // The hero's object is deactivated and never reactivated here, so its Awake, Start and
        // Update do not run. The tests call its methods directly.
        var 角色Go = new GameObject("角色");
        角色Go.SetActive(false);
        var 角色 = 角色Go.AddComponent<character>();
        角色.装备层 = new GameObject("装备层").AddComponent<装备层>();
        角色.装备层.transform.SetParent(角色Go.transform);
        // Every public field of 装备层 gets a new child Transform named after the field. This relies
        // on all such fields being Transforms, since SetValue throws on a type mismatch.
        foreach (var f in typeof(装备层).GetFields())
        {
            var t = new GameObject(f.Name).transform;
            t.SetParent(角色.装备层.transform);
            f.SetValue(角色.装备层, t);
        }
        // Assigning the panel's 对应角色 makes this hero the one that 直接上装备 and 卸装备 act on through the
        // panel's slots.
        层级.Instance.单独角色属性框.对应角色 = 角色;
        return 角色;
    }

    [Fact]
    public void 穿上装备改变英雄属性()
    {
        var bag = 新背包();
        var 角色 = 新属性框角色();
        角色.防御 = 5;
        // Refreshing first settles true_防御 at the base 5. The later 25 = 5 + 20, and the fall back
        // to 5, then isolate the helmet's share.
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
        // Dragged off the panel onto the bag's first page button, it is stored and no longer worn.
        bag.直接上装备(层级.Instance.单独角色属性框.头, 源);
        var 头 = 层级.Instance.单独角色属性框.头;
        GamePlay.Instance.Click_打开背包();
        // The drag is played as begin, hover over the first child of 解锁层 via 进入容器, then end. The
        // hover has to come between the two so a drop target is set at release.
        头.开始拖拽();
        bag.解锁层.GetChild(0).GetComponent<点击容器>().进入容器();
        头.结束拖拽();
        Assert.Same(盔.gameObject, 源.获取对应物品(1));
        Assert.Null(头.装备物品);
        Assert.Null(角色.头盔);
        Assert.Equal(5, 角色.true_防御);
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
        // Four pieces of the 猎魔人 set, one of them an accessory, each rolled at quality 1 and level
        // 1.
        var 件 = new[] { EquipBase.装备类型.头盔, EquipBase.装备类型.衣服, EquipBase.装备类型.裤子, EquipBase.装备类型.饰品 }
            .Select(t => 新装备(t, 1, 1, x => x.套装 = EquipBase.装备套装.猎魔人)).ToArray();
        foreach (var e in 件) Assert.True(bag.尝试合并或存放物品(e.gameObject));
        角色.true_mp = 1000;
        var 目标 = new[] { 框.头, 框.上衣, 框.下衣, 框.饰品 };
        for (int i = 0; i < 件.Length; i++) bag.直接上装备(目标[i], bag.获取真实仓库格子(i));
        // Accessories carry no set piece count; three armour pieces give the 3-piece tier.
        Assert.Equal(3, 套装.获取套装件数(EquipBase.装备套装.猎魔人));
        // The 3-piece tier adds 200 to minimum physical damage on a base of 10. After the helmet
        // comes off, 2 pieces add 100.
        Assert.Equal(10 + 200, 角色.true_最小物理伤害);
        // An explicit recount must still give 3, so recounting does not add to the earlier tally.
        套装.统计套装();
        Assert.Equal(3, 套装.获取套装件数(EquipBase.装备套装.猎魔人));
        bag.卸装备(框.头);
        Assert.Equal(2, 套装.获取套装件数(EquipBase.装备套装.猎魔人));
        Assert.Equal(10 + 100, 角色.true_最小物理伤害);
    }

    [Fact]
    public void 穿上场景的五件农夫套装_提示计五件_作物长成治疗英雄()
    {
        var 英雄 = 穿上场景的五件(EquipBase.装备套装.农夫, "阿农");
        Assert.Equal(5, 英雄.套装层.获取套装件数(EquipBase.装备套装.农夫));
        Assert.Contains("(5/5)", 英雄.套装层.获取完整描述(EquipBase.装备套装.农夫));
        // Within the planting interval the scene's crop grows at his feet; ripe, it heals him.
        英雄.maxhp = 1000;
        英雄.刷新被动和装备属性();
        英雄.true_hp = 1;
        var 农夫 = 英雄.套装层.农夫;
        // Each wait is bounded at 60 * 15 steps, and the assertion fails if the condition never
        // holds within that.
        Assert.True(Engine.RunUntil(() => 农夫.植物列表.Count > 0, 60 * 15));
        Assert.NotNull(农夫.植物列表[0].GetComponent<农夫植物生长>());
        Assert.True(Engine.RunUntil(() => 英雄.true_hp > 1, 60 * 15));
    }

    [Fact]
    public void 五件法老套装的燃烧真伤_再次点燃只留一个_额外燃烧时间后停止()
    {
        var 英雄 = 穿上场景的五件(EquipBase.装备套装.法老, "阿法");
        var 法老 = 英雄.套装层.法老;
        Assert.True(法老.是否造成真实伤害());
        英雄.火焰掌握 = 100;
        // An enemy burning twice: one controller, its true damage a tick a second.
        var 怪 = new GameObject("怪物") { layer = LayerMask.NameToLayer("敌人") };
        怪.transform.position = new Vector3(50f, 50f, 0f);
        怪.AddComponent<CircleCollider2D>();
        var 敌 = 怪.AddComponent<Monster>();
        敌.类型 = character.角色类型.怪物;
        敌.角色队伍 = character.队伍.怪物;
        敌.true_hp = 敌.true_maxHP = 100000;
        // One step lets the new Monster start before the first burn.
        Engine.Step();
        法老.燃烧触发时(怪.transform.position);
        Engine.Step();
        法老.燃烧触发时(怪.transform.position);
        // Two triggers a frame apart must leave a single 太阳燃烧特效控制, not one per trigger.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<太阳燃烧特效控制>());
        Assert.True(Engine.RunUntil(() => 敌.true_hp < 100000, 60 * 2));
        // The burn's 10 extra seconds past, it ends and the enemy loses no more.
        Engine.Run(60 * 11);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<太阳燃烧特效控制>());
        long 血 = 敌.true_hp;
        // Three more seconds with no change in hp confirm the damage ended with the controller.
        Engine.Run(60 * 3);
        Assert.Equal(血, 敌.true_hp);
    }

    /// A warrior in the main scene, wearing the scene's five pieces of one set.
    static character 穿上场景的五件(EquipBase.装备套装 套装, string 名)
    {
        存档 s = 主场景.建造();
        // Slot index 0 and a fresh 存档类 give 入队英雄 a 玩家区 list to append to.
        s.序号 = 0;
        s.存档1 = new 存档类();
        var bag = s.bb;
        var 英雄 = 入队英雄(s, 名, character.职业.战士);
        Engine.Step(); // the hero copies the scene's set layer
        // Passing true lets FindObjectOfType return the 装备管理 even when its object is inactive.
        装备管理 表 = UnityEngine.Object.FindObjectOfType<装备管理>(true);
        var 件 = new[] { 表.头盔, 表.衣服, 表.裤子, 表.靴子, 表.护手 }
            .Select(l => UnityEngine.Object.Instantiate(l.Find(e => e.套装 == 套装))).ToArray();
        foreach (var e in 件) Assert.True(bag.尝试合并或存放物品(e.gameObject));
        var 框 = 层级.Instance.单独角色属性框;
        var 目标 = new[] { 框.头, 框.上衣, 框.下衣, 框.脚, 框.手 };
        for (int i = 0; i < 件.Length; i++) bag.直接上装备(目标[i], bag.获取真实仓库格子(i));
        return 英雄;
    }

    static Sprite 图() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    /// A drop on the ground as 装备掉率配置 makes it from the scene's drop prefab.
    static 掉落物 新掉落物(GameObject 物品)
    {
        // The item is assigned to 装备 before 初始化掉落物 runs, so initialisation sees it.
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
        // Within 200 steps the picked-up drop destroys itself, while the equipment survives in the
        // bag.
        Assert.True(Engine.RunUntil(() => 掉落 == null, 200));
        Assert.False(e == null);
    }

    [Fact]
    public void 自动拾取按条件出售且背包满时留在地上()
    {
        var bag = 新背包();
        bag.自动拾取装备 = true;
        bag.自动出售装备 = true;
        // Click_绿 sets the auto-sell threshold. The quality-1 helmet qualifies and sells for 7
        // instead of going into cell 0. The quality-5 one does not qualify and is stored.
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
        // 44 fillers plus the stored helmet take all 45 cells of page 1, as the paging test shows.
        // Clicking the next drop then leaves it on the ground and shows the warning text.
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
        // Resetting the shared static counter keeps drops from earlier tests from pushing this one
        // onto the 400th-drop rule tested below.
        GamePlay.掉落计数 = 0;

        // With 稀有 at 100, the test expects a new copy (NotSame) of quality 3. It keeps the
        // prefab's name and level, and its rolled stats rise above the base 10 defence.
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
        // The 400th drop also resets the counter to 0.
        Assert.Equal(0, GamePlay.掉落计数);
        // With auto-sell on, a drop that meets the sell rules is sold where it falls.
        bag.自动出售装备 = true;
        bag.Click_粉();
        long 金币 = GamePlay.Instance.金币;
        // The child count is compared before and after: a drop sold where it falls adds no child
        // under 配置, while gold rises.
        int 掉落数 = 配置.transform.childCount;
        配置.掉落物品(Vector3.zero, 0f, 1f);
        Assert.True(GamePlay.Instance.金币 > 金币);
        Assert.Equal(掉落数, 配置.transform.childCount);
        // A weapon draws general affixes from the map's pool (quality 7 draws some).
        bag.自动出售装备 = false;
        配置.当前掉落表[0] = 配置.精灵之森掉落表1[0]; // the first map's sword
        GamePlay.掉落计数 = 399;
        配置.掉落物品(Vector3.zero, 0f, 1f);
        Assert.NotEmpty(bag.获取真实仓库格子(2).获取对应物品(1).GetComponent<EquipBase>().词条列表);
        // Its tooltip names it from the term table.
        bag.获取真实仓库格子(2).鼠标进入();
        Assert.Contains(">Wooden Sword<", 层级.Instance.装备提示框.GetComponent<装备提示框>().装备名.text);
    }

    [Fact]
    public void 地上装备超量自动出售_每件只卖一次()
    {
        新背包();
        var 配置 = GamePlay.Instance.掉率配置;
        配置.稀有 = 100;
        配置.当前掉落表.Add(新装备(EquipBase.装备类型.头盔, 1, 1, x => { x.图标 = 图(); x.防御 = 10; x.价值 = 5; }).gameObject);
        GamePlay.掉落计数 = 0;
        配置.掉落物品(Vector3.zero, 0f, 1f);
        // The one rolled helmet's value is read from the drop layer before anything is sold.
        int 价值 = 层级.Instance.掉落层.GetComponentsInChildren<EquipBase>().Single().价值;
        Assert.Equal(1, 配置.transform.childCount);
        // Past the second threshold the periodic check sells what lies below quality 5, host and all.
        配置.装备数量阈值2 = 0;
        long 金币 = GamePlay.Instance.金币;
        配置.检查自动出售();
        // One step lets the sold drop be destroyed. Gold must rise by exactly its value once, and
        // 配置 must end with no children.
        Engine.Step();
        Assert.True(价值 > 0);
        Assert.Equal(金币 + 价值, GamePlay.Instance.金币);
        Assert.Equal(0, 配置.transform.childCount);
    }

    [Fact]
    public void 背包满时换页存放且无处可放时失败()
    {
        var bag = 新背包();
        // Child 1 of GamePlay is the transform that page-2 items are parented to, as checked
        // below. 已解锁仓库 = 2 opens that page.
        var 仓2 = GamePlay.Instance.transform.GetChild(1);
        GamePlay.Instance.已解锁仓库 = 2;
        装满(bag, 44);
        var 甲 = 新物品("铁矿", 1, 1);
        var 乙 = 新物品("铜矿", 1, 1);
        var 丙 = 新物品("银矿", 1, 1);
        // After 44 fillers, 甲 takes the last cell of page 1, so 乙 goes to cell 0 of page 2. A
        // second 44 fillers fill page 2, and 丙 is refused.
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
    public void 背包满时拾取的掉落物_收藏页允许拾取才放进收藏页()
    {
        var bag = 新背包();
        // 45 fillers take every cell of page 1.
        装满(bag, 45);
        var 盔 = 新装备(EquipBase.装备类型.头盔, 4, 10, x => x.图标 = 图());
        var 掉落 = 新掉落物(盔.gameObject);
        掉落.Click_掉落物();
        Assert.False(掉落.已拾取);
        bag.Click_收藏页允许拾取();
        掉落.Click_掉落物();
        Assert.True(掉落.已拾取);
        // Once 收藏页允许拾取 is on, the drop lands in cell 0 of the page at GamePlay.藏品仓库索引.
        Assert.Same(盔.gameObject, bag.获取真实仓库格子(0).获取对应物品(GamePlay.藏品仓库索引));
    }

    [Fact]
    public void 职业不符不能穿且背包满时卸不下()
    {
        var bag = 新背包();
        var 角色 = 新属性框角色();
        角色.角色职业 = character.职业.刺客;
        var 框 = 层级.Instance.单独角色属性框;
        // A weapon restricted to 忍者 is refused for a 刺客: it stays in cell 0 and the weapon slot
        // stays empty. Adding 刺客 to 限制职业 then lets it be worn.
        var 法杖 = 新装备(EquipBase.装备类型.武器, 1, 1, x => x.限制职业.Add(character.职业.忍者));
        Assert.True(bag.尝试合并或存放物品(法杖.gameObject));
        bag.直接上装备(框.武器, bag.获取真实仓库格子(0));
        Assert.Null(角色.武器);
        Assert.Same(法杖.gameObject, bag.获取真实仓库格子(0).获取对应物品(1));

        法杖.限制职业.Add(character.职业.刺客);
        bag.直接上装备(框.武器, bag.获取真实仓库格子(0));
        Assert.Same(法杖, 角色.武器);
        // Equipping emptied cell 0, so 45 fillers fill page 1 again. 卸装备 then has nowhere to put
        // the weapon, which stays worn and in the panel's slot.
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
        // After 90 steps the resource drop has reached the bar and gone. That credits 1 树枝 and
        // updates the text on the bar entry's third child.
        Engine.Run(90);
        Assert.Equal(1, 资源.树枝);
        Assert.Equal("1", 文本.text);
        Assert.Empty(配置.GetComponentsInChildren<掉落物>(true));

        Assert.True(资源.判断是否有足够(1, 资源UI.资源类型.树枝));
        Assert.False(资源.判断是否有足够(2, 资源UI.资源类型.树枝));
        // Deducting 5 from 1 leaves 0, not a negative count.
        资源.扣减资源(5, 资源UI.资源类型.树枝);
        Assert.Equal(0, 资源.树枝);
    }

    [Fact]
    public void 鼠标移到背包装备上显示提示框与对比()
    {
        var bag = 新背包();
        var 角色 = 新属性框角色();
        var 框 = 层级.Instance.单独角色属性框;
        var 提示 = 层级.Instance.装备提示框.GetComponent<装备提示框>();
        var 旧 = 新装备(EquipBase.装备类型.头盔, 2, 7, x => { x.防御 = 11; x.装备名字 = "旧盔"; });
        var 新 = 新装备(EquipBase.装备类型.头盔, 4, 12, x => { x.防御 = 37; x.装备名字 = "新盔"; x.价值 = 345; });
        Assert.True(bag.尝试合并或存放物品(旧.gameObject));
        // The quality-2 helmet is worn first and leaves cell 0. The new helmet then fills cell 0,
        // and hovering it shows a comparison with the worn one.
        bag.直接上装备(框.头, bag.获取真实仓库格子(0));
        Assert.True(bag.尝试合并或存放物品(新.gameObject));

        bag.获取真实仓库格子(0).鼠标进入();
        Assert.True(提示.gameObject.activeSelf);
        Assert.Same(新, 提示.对应装备);
        Assert.StartsWith("Lv.12/", 提示.等级文本.text);
        Assert.Contains("Defense:37", 提示.基本属性.text);
        Assert.Equal("345", 提示.价值文本.text);
        // The worn helmet is shown beside it for comparison.
        Assert.True(提示.对比提示.gameObject.activeSelf);
        Assert.Same(旧, 提示.对比提示.对应装备);
        Assert.Contains("Defense:11", 提示.对比提示.基本属性.text);
    }

    [Fact]
    public void 点格子开使用菜单拆分_无空格时回退_Shift点击卖出一格()
    {
        var bag = 新背包();
        var 矿 = 取物品<Goodsbase>("铁矿", 7);
        Assert.True(bag.尝试合并或存放物品(矿.gameObject));
        bag.获取真实仓库格子(0).Click_this();
        Assert.True(bag.获取真实仓库格子(0).选中框.activeSelf);
        var 菜单 = bag.使用物品菜单.GetComponent<使用菜单>();
        Assert.True(菜单.gameObject.activeSelf);
        Assert.False(菜单.使用物品.activeSelf); // a material is not used
        // Splitting a stack of 7 keeps 4 in place and moves 3 to the next free cell, which here is
        // cell 1.
        菜单.点击拆分();
        Assert.Equal(4, 矿.数量);
        Assert.Equal(3, bag.获取真实仓库格子(1).获取对应物品(1).GetComponent<Goodsbase>().数量);
        // Shift-click sells the piece in a cell: its count at its price.
        long 金币 = GamePlay.Instance.金币;
        Engine.PressKey(KeyCode.LeftShift);
        bag.获取真实仓库格子(1).Click_this();
        Engine.ReleaseKey(KeyCode.LeftShift);
        // Shift-click sells all 3 pieces at 10 each, so gold rises by 30 and cell 1 empties.
        Assert.Equal(金币 + 3 * 10, GamePlay.Instance.金币);
        Assert.Null(bag.获取真实仓库格子(1).获取对应物品(1));
        装满(bag, 44);
        // Every slot is taken now, so splitting the 4 is undone.
        bag.获取真实仓库格子(0).Click_this();
        菜单.点击拆分();
        Assert.Equal(4, 矿.数量);
        Assert.Equal(4, bag.获取物品数量("铁矿"));
    }

    [Fact]
    public void 宝石从锻造小包拖进开了的孔_装备提示里有它的属性()
    {
        主场景.建造().控件.Click_锻造();
        var 台 = 层级.Instance.锻造UI.GetComponent<锻造台UI>();
        // 开孔2 opens the second socket. The gem is dropped on child 1 of 挖孔容器, so it lands in
        // 镶嵌宝石2.
        var 剑 = 新装备(EquipBase.装备类型.武器, 3, 1, x => { x.图标 = 图(); x.开孔2 = true; });
        台.置入指定装备(剑);
        var 包 = GamePlay.Instance.库存管理.锻造小包UI.GetComponent<锻造工具包>();
        包.存放锻造材料(取物品<镶嵌材料>("红宝石", 2).gameObject);
        包.刷新工具包();
        var 格 = 包.容器.GetChild(0).GetComponent<宝石格子项>();
        格.开始拖拽();
        台.挖孔容器.GetChild(1).GetComponent<镶嵌项>().鼠标进入();
        格.拖拽结束();
        Assert.Equal("红宝石", 剑.镶嵌宝石2.物品名字);
        // One red gem gives 80 physical attack and is taken from the stack of 2, leaving 1.
        Assert.Equal(80, 剑.镶嵌_物理伤害);
        Assert.Equal(1, 格.对应物品.数量);
        // Hovering the placed equipment opens the tooltip, whose basic attributes list the socket
        // bonus.
        台.鼠标进入置入();
        Assert.Contains("Socketed:Physical Attack+80", 层级.Instance.装备提示框.GetComponent<装备提示框>().基本属性.text);
    }

    [Fact]
    public void 遗忘卷轴忘掉普攻_返还一半升级花费并用掉卷轴()
    {
        var bag = 新背包();
        var 角色 = 新属性框角色();
        角色.普攻 = new GameObject("普攻").AddComponent<SkillBase>();
        角色.普攻.等级 = 5;
        角色.普攻.gameObject.AddComponent<技能成长>();
        var 卷轴 = 取物品<遗忘卷轴>("遗忘卷轴A");
        Assert.True(bag.尝试合并或存放物品(卷轴.gameObject));
        bag.获取真实仓库格子(0).Click_this();
        bag.click_使用物品();
        Assert.True(GamePlay.Instance.确认使用遗忘卷轴.activeSelf);
        Engine.Step(); // the panel works out the refund
        long 金币 = GamePlay.Instance.金币;
        // Worked refund: 50 + 141 + 260 + 400 = 851. Half is 425.5, which rounding to even takes
        // to 426.
        GamePlay.Instance.确认遗忘卷轴();
        // Half of the upgrades to level 5 (50, 141, 260 and 400 gold), rounded to even.
        Assert.Equal(金币 + 426, GamePlay.Instance.金币);
        Assert.Null(角色.普攻);
        Assert.False(GamePlay.Instance.确认使用遗忘卷轴.activeSelf);
        Assert.Equal(0, bag.获取物品数量("遗忘卷轴A"));
    }

    /// A hero of that class from the scene's portraits, in the save's slot and shown in the hero's
    /// panel.
    static character 入队英雄(存档 s, string 名, character.职业 职业)
    {
        // Only 刺客 uses the assassin portrait table; every other class, 战士 included, uses the
        // warrior table. The first portrait is taken.
        var 立绘表 = 职业 == character.职业.刺客 ? 层级.Instance.角色表.刺客立绘表 : 层级.Instance.角色表.战士立绘表;
        var 英雄 = UnityEngine.Object.Instantiate(立绘表[0], 层级.Instance.玩家层).GetComponent<character>();
        英雄.Cname = 名;
        英雄.装备层 = 英雄.gameObject.AddComponent<装备层>();
        // The save entry mirrors the hero's name, id and class. The skin test later reads 立绘索引
        // back from this list.
        s.存档1.玩家区.Add(new 角色存档 { Cname = 名, 角色ID = 英雄.角色ID, 角色职业 = 职业 });
        层级.Instance.单独角色属性框.对应角色 = 英雄;
        return 英雄;
    }

    [Fact]
    public void 皮肤只换给适配的职业_换上它的立绘()
    {
        存档 s = 主场景.建造();
        s.序号 = 0;
        s.存档1 = new 存档类();
        var bag = s.bb;
        Assert.True(bag.尝试合并或存放物品(取物品<皮肤base>("皮肤_刺客1", 2).gameObject));
        入队英雄(s, "阿武", character.职业.战士);
        bag.获取真实仓库格子(0).Click_this();
        bag.click_使用物品();
        Assert.True(GamePlay.Instance.确认使用物品.activeSelf);
        // Confirming while the warrior is shown is refused. After 阿影 is shown, the same confirm
        // replaces the hero object with a new one that keeps the name and takes portrait 1. It
        // updates save entry 1 and spends one skin.
        GamePlay.Instance.皮肤_是();
        // Refused: the panel stays, the skin too.
        Assert.True(GamePlay.Instance.确认使用物品.activeSelf);
        Assert.Equal(2, bag.获取物品数量("皮肤_刺客1"));

        var 阿影 = 入队英雄(s, "阿影", character.职业.刺客);
        GamePlay.Instance.皮肤_是();
        var 换后 = 层级.Instance.单独角色属性框.对应角色;
        Assert.NotSame(阿影, 换后);
        Assert.Equal("阿影", 换后.Cname);
        Assert.Equal(1, 换后.立绘索引);
        Assert.Equal(1, s.存档1.玩家区[1].立绘索引);
        Assert.Equal(1, bag.获取物品数量("皮肤_刺客1"));
        Assert.False(GamePlay.Instance.确认使用物品.activeSelf);
    }

    [Fact]
    public void 背包与锻造小包里各类物品存档后读回_之后照常存档()
    {
        存档 s = 主场景.建造();
        // The last-load time is pushed far into the past here, again after the rebuild and again
        // before the second save.
        存档.最近读档完成时间 = -999f;
        s.设置标题态禁止进入战斗(false, "测试");
        层级.Instance.标题画面.SetActive(false);
        层级.Instance.战斗画面.SetActive(true);
        var 英雄 = UnityEngine.Object.Instantiate(层级.Instance.角色表.战士立绘表[0], 层级.Instance.玩家层);
        var bag = s.bb;
        foreach (string 名 in new[] { "铁矿", "遗忘卷轴B", "皮肤_刺客1", "幻化_战争女神" })
            Assert.True(bag.尝试合并或存放物品(取物品<Goodsbase>(名, 3).gameObject));
        var 剑 = 新装备(EquipBase.装备类型.武器, 3, 1, x => { x.装备名字 = "木剑"; x.武器 = EquipBase.武器类型.剑; x.开孔1 = true; });
        // The sapphire is parented under the sword so it is stored and saved with it.
        剑.镶嵌宝石1 = 取物品<镶嵌材料>("蓝宝石");
        剑.镶嵌宝石1.transform.SetParent(剑.transform);
        Assert.True(bag.尝试合并或存放物品(剑.gameObject));
        var 黄 = 取物品<镶嵌材料>("黄宝石", 2);
        // Quality 8 is set so the reloaded 品质 can be checked along with the count and the core.
        黄.品质 = 8;
        bag.锻造小包UI.GetComponent<锻造工具包>().存放锻造材料(黄.gameObject);
        s.保存游戏();

        // Engine.Reset discards the scene. A new build, a step, Click_存档0 and 10 steps load slot 0
        // before the checks.
        Engine.Reset();
        s = 主场景.建造();
        存档.最近读档完成时间 = -999f;
        Engine.Step();
        s.Click_存档0();
        Engine.Run(10);
        bag = s.bb;
        // Cells 0..4 keep insertion order. Names come from 装备名字 for equipment and 物品名字 for
        // everything else.
        Assert.Equal(new[] { "铁矿", "遗忘卷轴B", "皮肤_刺客1", "幻化_战争女神", "木剑" },
            Enumerable.Range(0, 5).Select(i => bag.获取真实仓库格子(i).获取对应物品(1)).Select(g => g.GetComponent<EquipBase>()?.装备名字 ?? g.GetComponent<Goodsbase>().物品名字));
        Assert.Equal(3, bag.获取物品数量("幻化_战争女神"));
        Assert.Equal(1, bag.获取真实仓库格子(1).获取对应物品(1).GetComponent<遗忘卷轴>().遗忘序号);
        Assert.Equal(80 * 3, bag.获取真实仓库格子(4).获取对应物品(1).GetComponent<EquipBase>().镶嵌宝石1.魔法伤害);
        var 读回黄 = Assert.Single(GamePlay.Instance.锻造工具小包库存.GetComponentsInChildren<镶嵌材料>());
        Assert.Equal((8, 2, 镶嵌材料.核心属性.防御), (读回黄.品质, 读回黄.数量, 读回黄.核心));
        // Nothing failed to load, so the next save is written.
        GamePlay.Instance.金币 = 4321;
        存档.最近读档完成时间 = -999f;
        s.保存游戏();
        // The save is read straight back through ES3 under the key "Save0" to confirm that the
        // gold of 4321 was written.
        Assert.Equal(4321, ES3.Load<存档类>("Save0").金币);
    }

    [Fact]
    public void 饰品的类词条在战斗中生效()
    {
        主场景.建造();
        Engine.Boot(); // [RuntimeInitializeOnLoadMethod] creates the accessory affixes' manager
        // The builder's thorn belt, of its own class, on an accessory the hero wears.
        var 饰品 = 新装备(EquipBase.装备类型.饰品, 3, 10);
        // The container is standardised before the belt affix is instantiated into 词条容器. The affix
        // then gets its parent equipment and first stats, and is listed in 词条列表.
        饰品.标准化词条容器();
        var 词条 = UnityEngine.Object.Instantiate(GamePlay.Instance.掉率配置.获取词条池_饰品().Find(x => x.name == "饰品_荆棘腰带"), 饰品.词条容器)
            .GetComponent<饰品词条_荆棘腰带>();
        词条.父装备 = 饰品;
        词条.初次生产属性();
        饰品.词条列表.Add(词条);
        var 英雄 = new GameObject("英雄").AddComponent<character>();
        英雄.类型 = character.角色类型.玩家;
        英雄.角色队伍 = character.队伍.玩家;
        英雄.true_hp = 英雄.true_maxHP = 1000;
        英雄.饰品 = 饰品;
        var 怪 = new GameObject("怪物").AddComponent<Monster>();
        怪.类型 = character.角色类型.怪物;
        怪.角色队伍 = character.队伍.怪物;
        怪.true_hp = 怪.true_maxHP = 1000;
        怪.true_最小物理伤害 = 怪.true_最大物理伤害 = 100;
        // One step lets the new components start before the hit.
        Engine.Step();
        // A bullet fired by the monster, with multiplier 100 and one pierce, is applied directly
        // to the hero through 造成伤害.
        var 子弹 = new GameObject("子弹").AddComponent<子弹Base>();
        子弹.释放人 = 怪;
        子弹.伤害倍率 = 100;
        子弹.穿透 = 1;
        子弹.形态 = 子弹Base.子弹形态.直接发射;
        子弹.造成伤害(英雄);
        // The hit lands and the belt throws a share of it back at the monster.
        Assert.True(英雄.true_hp < 1000);
        Assert.True(怪.true_hp < 1000);
    }
}
