using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// The battle part's jobs: a bullet hits and deals damage (crit, dodge, armour), death, buffs,
/// waves of monsters and damage statistics.
public class BattleTests : GameTest
{
    // ---- the scene (no scenes here: built as the main scene holds it) ----

    protected readonly 层级 场景;
    protected readonly GamePlay 游戏;

    public BattleTests()
    {
        场景 = 主场景.建枢纽();
        场景.设置UI.GetComponent<设置UI>().显示伤害数字 = true;
        游戏 = GamePlay.Instance;
        伤害统计工具.清空运行时统计();
        Engine.Exceptions.Clear();
    }

    /// A prefab: active itself but kept under an inactive holder, so it runs nothing while its
    /// copies do.
    static GameObject 预制体(string 名)
    {
        var 库 = GameObject.Find("预制体库") ?? new GameObject("预制体库");
        库.SetActive(false);
        var go = new GameObject(名);
        go.transform.SetParent(库.transform);
        return go;
    }

    static character 英雄(long 攻击 = 100)
    {
        var go = new GameObject("英雄");
        var c = go.AddComponent<character>();
        c.类型 = character.角色类型.玩家;
        c.角色队伍 = character.队伍.玩家;
        c.Cname = "英雄";
        c.角色ID = 1;
        c.true_最小物理伤害 = 攻击;
        c.true_最大物理伤害 = 攻击;
        c.true_hp = c.true_maxHP = 1000;
        return c;
    }

    static Monster 怪物(long 血量 = 1000, long 防御 = 0)
    {
        var go = new GameObject("怪物");
        var m = go.AddComponent<Monster>();
        m.类型 = character.角色类型.怪物;
        m.角色队伍 = character.队伍.怪物;
        m.true_hp = m.true_maxHP = 血量;
        m.true_防御 = 防御;
        return m;
    }

    static 子弹Base 子弹(character 释放人, long 伤害倍率 = 100)
    {
        var go = new GameObject("子弹");
        var b = go.AddComponent<子弹Base>();
        b.释放人 = 释放人;
        b.伤害倍率 = 伤害倍率;
        b.穿透 = 1;
        b.形态 = 子弹Base.子弹形态.直接发射;
        return b;
    }

    [Fact]
    public void 子弹命中扣血并记入统计()
    {
        var 英雄 = BattleTests.英雄(100);
        var 怪 = 怪物(1000);
        var b = 子弹(英雄);
        Engine.Step();

        b.造成伤害(怪);
        Engine.Step();

        Assert.Equal(900, 怪.true_hp);
        var 数字 = 游戏.伤害数字层.GetChild(0).GetComponent<伤害数字>();
        Assert.True(数字.gameObject.activeSelf);
        Assert.Equal("100", 数字.文本.text);
        Engine.Run(70);                               // the number floats ~1 s, then goes back to the pool
        Assert.False(数字.gameObject.activeSelf);
        Assert.Equal(100, 英雄.伤害统计);
        Assert.Equal(100, 伤害统计工具.获取运行时角色总伤害(英雄));
        Assert.True(b == null, "the bullet is used up");
        Assert.Empty(Engine.Exceptions);
    }

    /// A monster takes at most one hit per 0.2 s: each shot waits that long first.
    static 子弹Base 射(character 释放人, character 目标)
    {
        Engine.Run(13);
        子弹Base b = 子弹(释放人);
        b.造成伤害(目标);
        return b;
    }

    [Fact]
    public void 暴击闪避护甲与受击间隔()
    {
        var 英雄 = BattleTests.英雄(100);
        英雄.true_暴击伤害 = 1f;          // x2, above the 1.5 floor
        英雄.必定暴击次数 = 1;
        var 怪 = 怪物(100000);

        射(英雄, 怪);
        Assert.Equal(100000 - 200, 怪.true_hp);
        Assert.Equal(0, 英雄.必定暴击次数);
        Assert.Equal(伤害数字.伤害类型.暴击, 游戏.伤害数字层.GetChild(0).GetComponent<伤害数字>().文字类型);
        子弹(英雄).造成伤害(怪);           // inside the 0.2 s window: nothing
        Assert.Equal(100000 - 200, 怪.true_hp);
        射(英雄, 怪);
        Assert.Equal(100000 - 300, 怪.true_hp);
        英雄.true_暴击概率 = 1.25f;                    // always a crit; the 0.25 overflow x4 adds 1 to x2
        射(英雄, 怪);
        Assert.Equal(100000 - 600, 怪.true_hp);
        英雄.true_暴击概率 = 0f;

        // defence 150 halves the hit (k = 150); a huge defence still lets 5% through
        怪.true_防御 = 150;
        射(英雄, 怪);
        Assert.Equal(100000 - 650, 怪.true_hp);
        怪.true_防御 = 1000000;
        射(英雄, 怪);
        Assert.Equal(100000 - 655, 怪.true_hp);

        // dodge above the 70% cap does not count: some hits still land, each whole, and a dodged
        // bullet is spent all the same
        怪.true_防御 = 0;
        怪.true_闪避率 = 5f;
        long 前 = 怪.true_hp;
        var 子弹们 = Enumerable.Range(0, 60).Select(_ => 射(英雄, 怪)).ToList();
        long 命中 = (前 - 怪.true_hp) / 100;
        Assert.Equal(0, (前 - 怪.true_hp) % 100);
        Assert.InRange(命中, 3, 40);
        Engine.Step();
        Assert.All(子弹们, b => Assert.True(b == null));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 新角色按品质掷出闪避率()
    {
        var c = new GameObject("新兵").AddComponent<character>();
        c.角色队伍 = character.队伍.玩家;
        c.品质 = 7;                                   // factor 2.8 keeps the 25-40% roll whole
        Engine.Step();

        c.初始化属性();
        Assert.InRange(c.闪避率, 0.25f, 0.40f);
    }

    [Fact]
    public void 击杀怪物_死亡后给经验并移除()
    {
        var 英雄 = BattleTests.英雄(500);
        英雄.transform.SetParent(场景.玩家层);
        英雄.maxexp = 1000;
        var 怪 = 怪物(300);
        怪.level = 10;
        怪.transform.SetParent(场景.敌人层);
        游戏.掉率配置 = new GameObject("掉率").AddComponent<装备掉率配置>();
        Engine.Step();

        子弹(英雄).造成伤害(怪);
        Assert.Equal(0, 怪.true_hp);
        Assert.Equal(角色状态.死亡, 怪.状态);
        Assert.Same(英雄, 怪.凶手);
        子弹(英雄).造成伤害(怪);            // the dead take no more hits

        Engine.RunUntil(() => 怪 == null, 300);
        Assert.True(怪 == null);
        Assert.Equal(10 * 4 * 5 / 2, 英雄.exp);   // solo: level x4 x2.5
        Assert.Empty(Engine.Exceptions);
    }

    static GameObject Buff预制体(string 名, Buff.buff类型 类型, Buff.生效形式 形式, Buff.buff形式 触发方式, float 持续 = 0f, long 单次伤害 = 0)
    {
        var go = new GameObject(名);
        go.SetActive(false);
        var b = go.AddComponent<Buff>();
        b.buff名 = 名;
        b.类型 = 类型;
        b.形式 = 形式;
        b.触发方式 = 触发方式;
        b.持续时间 = 持续;
        b.单次伤害 = 单次伤害;
        return go;
    }

    /// A bullet that carries a BuffSkill (as a skill's bullet prefab does).
    static 子弹Base 带Buff子弹(character 释放人, GameObject buff)
    {
        var go = new GameObject("毒箭");
        go.SetActive(false);
        var bs = go.AddComponent<BuffSkill>();
        bs.buff = buff;
        bs.触发概率 = 1f;
        var b = go.AddComponent<子弹Base>();
        b.释放人 = 释放人;
        b.伤害倍率 = 100;
        b.穿透 = 1;
        b.形态 = 子弹Base.子弹形态.直接发射;
        b.归属技能名 = "毒箭";
        go.SetActive(true);
        return b;
    }

    static Buff[] 身上Buff(character c) => c.debuff.GetComponentsInChildren<Buff>().Where(b => b.gameObject.activeSelf).ToArray();

    [Fact]
    public void 毒箭上毒_每半秒掉血十五秒后消失()
    {
        var 英雄 = BattleTests.英雄(100);
        var 怪 = 怪物(100000);
        var 毒 = Buff预制体("中毒", Buff.buff类型.中毒, Buff.生效形式.持续伤害, Buff.buff形式.触发式, 3f, 10);
        Engine.Step();

        带Buff子弹(英雄, 毒).造成伤害(怪);
        Assert.Equal(100000 - 100, 怪.true_hp);
        Buff 中毒 = Assert.Single(身上Buff(怪));
        Assert.Equal(15f, 中毒.剩余时间);            // damage over time always lasts 15 s

        Engine.Run(63);                               // ~1.05 s: two ticks of 10 + (100 + 0) / 2
        Assert.Equal(100000 - 100 - 2 * 60, 怪.true_hp);
        Assert.Equal(100 + 2 * 60, 伤害统计工具.获取运行时角色总伤害(英雄));

        Engine.Run(60 * 15);
        Assert.Empty(身上Buff(怪));
        Assert.InRange(100000 - 怪.true_hp, 100 + 28 * 60, 100 + 30 * 60);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void Buff规则_眩晕停手_减速减半_到期恢复_同类毒叠层()
    {
        var 英雄 = BattleTests.英雄(100);
        var 怪 = 怪物(100000);
        怪.移动速度 = 2f;
        var 晕 = Buff预制体("眩晕", Buff.buff类型.眩晕, Buff.生效形式.停止行为, Buff.buff形式.控制式, 1f);
        var 缓 = Buff预制体("减速", Buff.buff类型.减速, Buff.生效形式.减速, Buff.buff形式.触发式, 1f);
        var 毒 = Buff预制体("中毒", Buff.buff类型.中毒, Buff.生效形式.持续伤害, Buff.buff形式.触发式, 3f, 10);
        Engine.Run(60);                               // the monster wakes 0.8 s after Start
        Assert.True(怪.允许行为);

        var bs = 英雄.gameObject.AddComponent<BuffSkill>();
        bs.buff = 晕; bs.触发概率 = 1f; bs.目标角色 = 怪.gameObject; bs.释放角色 = 英雄.gameObject;
        bs.判断触发BUff();
        Engine.Run(12);
        Assert.False(怪.允许行为);
        Engine.Run(36);                               // 0.8 s of the 1 s stun
        Assert.False(怪.允许行为);
        Engine.Run(30);
        Assert.True(怪.允许行为);
        Assert.Empty(身上Buff(怪));

        // a slow halves the speed, and its end gives it back
        bs.buff = 缓;
        bs.判断触发BUff();
        Engine.Run(12);
        Assert.Equal(1f, 怪.true_移动速度);
        Engine.Run(60);
        Assert.Equal(2f, 怪.true_移动速度);

        // a second poison joins the first: one buff, two stacks, double damage, 30 s
        bs.buff = 毒;
        bs.判断触发BUff();
        bs.判断触发BUff();
        Buff 中毒 = Assert.Single(身上Buff(怪));
        Assert.Equal(2, 中毒.层数);
        Assert.Equal(20, 中毒.单次伤害);
        Assert.Equal(30f, 中毒.剩余时间);

        // a 0% chance never applies
        怪.true_hp = 怪.true_maxHP;
        Engine.Run(600);
        bs.buff = 晕; bs.触发概率 = 0f;
        bs.判断触发BUff();
        Assert.Single(身上Buff(怪));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 结束式伤害Buff在施放者离场后到期_只回池一次()
    {
        var 英雄 = BattleTests.英雄();
        var 甲 = 怪物(100000);
        var 乙 = 怪物(100000);
        var 爆 = Buff预制体("引爆", Buff.buff类型.自定义, Buff.生效形式.持续伤害, Buff.buff形式.结束式, 1f, 10);
        var bs = new GameObject("施法").AddComponent<BuffSkill>();
        bs.buff = 爆; bs.触发概率 = 1f; bs.目标角色 = 甲.gameObject; bs.释放角色 = 英雄.gameObject;
        Engine.Step();

        bs.判断触发BUff();
        Assert.Single(身上Buff(甲));
        UnityEngine.Object.Destroy(英雄.gameObject);   // the caster is gone when it ends
        Engine.Run(90);
        Assert.Empty(身上Buff(甲));

        // each target gets a buff of its own
        bs.释放角色 = BattleTests.英雄().gameObject;
        bs.判断触发BUff();
        bs.目标角色 = 乙.gameObject;
        bs.判断触发BUff();
        Assert.Single(身上Buff(甲));
        Assert.Single(身上Buff(乙));
        Assert.Empty(Engine.Exceptions);
    }

    /// The 精灵之森 map entered at floor 1 (its upper table holds a slime of 数量 2, its boss
    /// table a boss), a hero in the party, the spawner at the given wave.
    刷怪管理 进地图(int 波次, out 战斗画面 画面, out character 英雄)
    {
        GameObject 怪种(string 名)
        {
            var go = 预制体(名);
            var m = go.AddComponent<Monster>();
            m.类型 = character.角色类型.怪物;
            m.角色队伍 = character.队伍.怪物;
            m.数量 = 2;
            m.level = 1;
            return go;
        }
        画面 = 场景.战斗画面.GetComponent<战斗画面>();
        画面.当前场景 = 战斗画面.场景.精灵之森;
        画面.当前层数 = 1;
        游戏.掉率配置 = new GameObject("掉率").AddComponent<装备掉率配置>();
        var 刷 = 造<刷怪管理>(m => { m.精灵之森上.Add(怪种("史莱姆")); m.精灵之森BOSS表.Add(怪种("树王")); });
        刷.当前波次 = 波次;
        游戏.刷怪 = 刷;
        英雄 = BattleTests.英雄(1000000);
        英雄.transform.SetParent(场景.玩家层);
        场景.战斗画面.SetActive(true);                // the map was entered
        Engine.Step();
        Engine.Exceptions.Clear();
        return 刷;
    }

    [Fact]
    public void 刷怪_每波两队清场后进下一波()
    {
        var 刷 = 进地图(1, out var 画面, out var 英雄);

        画面.开始进入战斗();                          // the 开始冒险 button
        Engine.Run(60 * 3);
        Assert.True(游戏.战斗模式);
        Assert.Equal(5, 刷.总波次);                   // floor 1: 5 waves
        var 怪们 = 场景.敌人层.GetComponentsInChildren<Monster>().ToArray();
        Assert.Equal(4, 怪们.Length);                 // two groups of 数量 2
        Assert.All(怪们, m => Assert.True(m.true_hp > 0 && m.true_hp == m.true_maxHP));
        Assert.Equal(1, 刷.当前波次);

        英雄.true_最小物理伤害 = 英雄.true_最大物理伤害 = 1000000;   // waking recomputed the stats
        foreach (var m in 怪们)
            for (int i = 0; i < 30 && m.true_hp > 0; i++) 射(英雄, m);   // monsters may dodge
        Assert.All(怪们, m => Assert.Equal(0, m.true_hp));
        Assert.Equal(1, 刷.当前波次);
        Engine.Run(60 * 3);                           // the dead leave, then 1 s of an empty field
        Assert.Equal(2, 刷.当前波次);
        Engine.Run(60 * 3);
        Assert.Equal(4, 场景.敌人层.GetComponentsInChildren<Monster>().Count(m => m.状态 != 角色状态.死亡));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 英雄自动战斗_索敌施法子弹命中()
    {
        var 弹 = 预制体("挥砍");
        var 弹体 = 弹.AddComponent<子弹Base>();
        弹体.伤害倍率 = 100;
        弹体.穿透 = 1;
        弹体.生命周期 = 0.5f;
        弹体.形态 = 子弹Base.子弹形态.近战;
        弹.AddComponent<CircleCollider2D>().isTrigger = true;
        var 技能样 = 预制体("普攻");
        var 普攻 = 技能样.AddComponent<SkillBase>();
        普攻.技能名 = "普攻";
        普攻.技能种类 = SkillBase.种类.普攻;
        普攻.CDtime = 1f;
        普攻.子弹 = 弹;

        var 英雄 = BattleTests.英雄(100);
        英雄.gameObject.AddComponent<Rigidbody2D>();
        英雄.gameObject.AddComponent<CapsuleCollider2D>();
        英雄.普攻 = 普攻;
        英雄.transform.SetParent(场景.玩家层);
        var 怪 = 怪物(100000);
        怪.gameObject.AddComponent<Rigidbody2D>();
        怪.gameObject.AddComponent<CapsuleCollider2D>();
        怪.transform.SetParent(场景.敌人层);
        怪.transform.localPosition = new Vector3(0.1f, 0, 0);     // within melee reach (0.2)
        游戏.战斗模式 = true;
        英雄.实例化技能();
        Engine.Step();
        Engine.Exceptions.Clear();

        Engine.Run(60 * 5);
        Assert.Same(怪.gameObject, 英雄.目标);
        Assert.Equal(角色状态.攻击, 英雄.状态);
        long 掉血 = 100000 - 怪.true_hp;
        Assert.True(掉血 >= 300 && 掉血 % 100 == 0, 掉血.ToString());   // ~1 hit a second, 100 each
        Assert.Equal(掉血, 英雄.伤害统计);
        Assert.Equal(掉血, 伤害统计工具.获取运行时角色技能伤害(英雄)["普攻"]);   // the statistics by skill
        Assert.Equal(掉血 / 100, 伤害统计工具.获取运行时角色技能命中(英雄, "普攻"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 伤害统计_宠物的伤害记在主人名下()
    {
        var 英雄 = BattleTests.英雄(100);
        英雄.transform.SetParent(场景.玩家层);
        var 宠物 = 怪物();
        宠物.类型 = character.角色类型.宠物;
        宠物.角色队伍 = character.队伍.玩家;
        宠物.主人 = 英雄;
        宠物.true_最小物理伤害 = 宠物.true_最大物理伤害 = 40;
        宠物.transform.SetParent(场景.宠物层);
        var 怪 = 怪物(100000);
        怪.transform.SetParent(场景.敌人层);
        Engine.Step();
        Engine.Exceptions.Clear();

        射(英雄, 怪);
        射(宠物, 怪);
        long 总伤 = 100000 - 怪.true_hp;
        Assert.True(总伤 > 100);                       // the hero's 100 and the pet's share
        Assert.Equal(总伤, 英雄.伤害统计);
        Assert.Equal(0, 宠物.伤害统计);
        Assert.Equal(总伤, 伤害统计工具.获取运行时角色总伤害(英雄));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 怪物打英雄_一击至多两成血_阵亡进复活区()
    {
        var 英雄 = BattleTests.英雄();
        英雄.level = 1;
        英雄.transform.SetParent(场景.玩家层);
        var 队友 = BattleTests.英雄();
        队友.transform.SetParent(场景.玩家层);
        var 怪 = 怪物();
        怪.level = 1;
        怪.true_最小物理伤害 = 怪.true_最大物理伤害 = 100000;
        怪.transform.SetParent(场景.敌人层);
        Engine.Step();

        子弹(怪).造成伤害(英雄);
        Assert.Equal(800, 英雄.true_hp);             // a monster of about the same level: 20% of max HP
        子弹(怪).造成伤害(英雄);                      // inside the player's hit window
        Assert.Equal(800, 英雄.true_hp);

        for (int i = 0; i < 20 && 英雄.true_hp > 0; i++) { Engine.Run(30); 子弹(怪).造成伤害(英雄); }
        Assert.Equal(角色状态.死亡, 英雄.状态);
        Engine.Run(120);
        Assert.Same(场景.复活区, 英雄.transform.parent);
        Assert.False(英雄.gameObject.activeSelf);
        Assert.Same(场景.玩家层, 队友.transform.parent);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 阵亡英雄再次结算死亡_商业保险只赔一次()
    {
        var 英雄 = BattleTests.英雄();
        英雄.level = 10;
        英雄.transform.SetParent(场景.玩家层);
        var 保险 = new GameObject("词条").AddComponent<词条base>();
        保险.词条名称 = "词条_商业保险";
        保险.属性增伤百分比 = 10f;                    // level x10 gold
        英雄.饰品 = new GameObject("饰品").AddComponent<EquipBase>();
        英雄.饰品.词条列表.Add(保险);
        Engine.Step();
        long 前 = 游戏.金币;

        英雄.true_hp = 0;
        英雄.开始死亡();
        英雄.开始死亡();          // a boss's health check calls it again while he still lies in the player layer
        Assert.Equal(角色状态.死亡, 英雄.状态);
        Assert.Equal(前 + 100, 游戏.金币);
    }

    [Fact]
    public void 刷怪_最后一波只刷一只BOSS()
    {
        var 刷 = 进地图(5, out var 画面, out _);

        画面.开始进入战斗();
        Engine.Run(60 * 3);
        var 怪 = Assert.Single(场景.敌人层.GetComponentsInChildren<Monster>());
        Assert.Equal(character.角色类型.BOSS, 怪.类型);
        Assert.StartsWith("树王", 怪.name);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 子弹穿透_穿几个打几个_同一目标只打一次()
    {
        var 英雄 = BattleTests.英雄(100);
        英雄.transform.SetParent(场景.玩家层);
        var 怪们 = Enumerable.Range(0, 3).Select(i =>
        {
            var m = 怪物(1000);
            m.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic; // held in the air, where the bullet flies
            m.gameObject.AddComponent<CapsuleCollider2D>();
            m.transform.SetParent(场景.敌人层);
            m.transform.localPosition = new Vector3(i * 0.2f, 0, 0);
            return m;
        }).ToArray();
        Engine.Step();

        子弹Base 放(int 穿透)
        {
            var b = 子弹(英雄);
            b.穿透 = 穿透;
            b.生命周期 = 5f;
            b.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
            b.transform.SetParent(场景.子弹层);
            b.transform.localPosition = new Vector3(0.2f, 0, 0);
            return b;
        }

        var 长 = 放(5);                                // overlaps all three for 0.5 s
        Engine.Run(30);
        Assert.All(怪们, m => Assert.Equal(900, m.true_hp));
        Assert.Equal(2, 长.穿透);
        UnityEngine.Object.Destroy(长.gameObject);

        var 短 = 放(2);
        Engine.Run(30);
        Assert.Equal(2, 怪们.Count(m => m.true_hp == 800));
        Assert.True(短 == null);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 血怒觉醒buff消失后总加成只剩生效的()
    {
        var 英雄 = BattleTests.英雄();
        Engine.Step();
        血怒觉醒_buff 挂(float 值)
        {
            var go = new GameObject("血怒觉醒");
            go.transform.SetParent(英雄.buff);
            var b = go.AddComponent<血怒觉醒_buff>();
            b.提升数值 = 值; b.持续时间 = 100f; b.isDebuff = false; b.释放角色 = 英雄; b.触发角色 = 英雄;
            return b;
        }
        var 甲 = 挂(0.3f);
        挂(0.2f);
        Engine.Step();
        UnityEngine.Object.Destroy(甲.gameObject);
        Engine.Step();
        Assert.Equal(0.2f, 英雄.血怒觉醒总加成, 3);
    }
}
