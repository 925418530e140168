/*
 * Checks single skills, the skill panels and whole scripted runs by building characters, skills
 * and bullet prefabs by hand, casting through 开始释放技能 and stepping the engine frame by frame, with
 * 60 frames counted as a second. Most tests first call 建场景, which fills the shared fields 场景 and
 * 预制体库 that every helper parents its objects under, so no helper works before it. The UI tests
 * instead build the main scene through 面板上的英雄 and drive its panels by their click and hover
 * methods. The run tests go through 职业开局, which writes a save of level 20 heroes and replays typed
 * command lines through 学习行 while a callback samples state between lines. Almost every test ends
 * by asserting that Engine.Exceptions stayed empty.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// The single skills: each cast through SkillBase.开始释放技能 as the character's loop calls it.
public class SkillsTests : GameTest
{
    /// <summary>
    /// The hub's layers (玩家层, 敌人层, 子弹层, 宠物层) that the helpers and assertions parent to and look
    /// under; set by 建场景 or by hand in the dual-wield test, and null until then.
    /// </summary>
    private 层级 场景;
    /// <summary>
    /// Parent of every prefab a test builds; it is inactive, so objects under it get no OnEnable or
    /// Update, and 场上子弹 and the monster search skip them as not in play.
    /// </summary>
    private Transform 预制体库;

    /// <summary>
    /// Must run before the other helpers of a scene test, since 建角色 and the prefab helpers read 场景
    /// and 预制体库.
    /// </summary>
    private void 建场景()
    {
        场景 = 主场景.建枢纽();
        // The test's own prefabs sit under an inactive holder, as assets that are not in the scene.
        GameObject 库 = new GameObject("预制体库");
        库.SetActive(false);
        预制体库 = 库.transform;
        // Errors logged while the hub was built would otherwise fail the test's closing
        // Assert.Empty.
        Engine.Exceptions.Clear();
    }

    /// <summary>
    /// The team picks both the layer (玩家层 or 敌人层) and the type (玩家 or 怪物); 启用 defaults to false, so
    /// only the war cry tests let the character's own loop run.
    /// </summary>
    private character 建角色(string 名, character.队伍 队伍, Vector3 位置, bool 启用 = false)
    {
        GameObject go = new GameObject(名);
        go.transform.SetParent(队伍 == character.队伍.玩家 ? 场景.玩家层 : 场景.敌人层);
        go.transform.position = 位置;
        character 角色 = go.AddComponent<character>();
        // The character's own loop (movement, AI, gear) is the battle part's; here it holds the stats.
        角色.enabled = 启用;
        角色.角色队伍 = 队伍;
        角色.类型 = 队伍 == character.队伍.玩家 ? character.角色类型.玩家 : character.角色类型.怪物;
        // The chained assignment sets all four health values to 1000, so 1000 is the cap every
        // heal assertion is measured against.
        角色.hp = 角色.maxhp = 角色.true_hp = 角色.true_maxHP = 1000;
        角色.true_mp = 500; 角色.true_maxMP = 500;
        // Skills are parented under 技能表 by 装技能, and the buff tests count the children of buff to
        // see whether a recast stacked.
        角色.技能表 = new GameObject("技能表").transform;
        角色.技能表.SetParent(go.transform);
        角色.buff = new GameObject("buff").transform;
        角色.buff.SetParent(go.transform);
        return 角色;
    }

    /// <summary>
    /// Adds skill T on a new child of the character's 技能表 and returns it, uncast and with its
    /// defaults apart from the three fields set here.
    /// </summary>
    private T 装技能<T>(character 角色, string 技能名) where T : SkillBase
    {
        GameObject go = new GameObject(技能名);
        go.transform.SetParent(角色.技能表);
        T 技能 = go.AddComponent<T>();
        // As character.实例化技能 does for the skills it instantiates.
        技能.释放者 = 角色;
        技能.技能名 = 技能名;
        // The 0.1 s wind-up before a bullet leaves; the ice blade timing (0.1 + 0.2 s) counts it.
        技能.等待释放子弹时间 = 0.1f;
        return 技能;
    }

    /// <summary>
    /// A plain 子弹Base prefab whose 10 s life outlasts every run that counts it, so no bullet
    /// vanishes by age before it is counted.
    /// </summary>
    private GameObject 子弹预制体(string 名)
    {
        GameObject go = new GameObject(名);
        go.transform.SetParent(预制体库);
        子弹Base b = go.AddComponent<子弹Base>();
        b.生命周期 = 10f;
        b.穿透 = 1;
        return go;
    }

    /// <summary>
    /// Only objects active in the hierarchy count, which leaves out the prefabs under the inactive
    /// holder and bullets already put back in their pool.
    /// </summary>
    private List<子弹Base> 场上子弹()
    {
        List<子弹Base> 结果 = new List<子弹Base>();
        foreach (子弹Base b in Object.FindObjectsByType<子弹Base>(FindObjectsSortMode.None))
        {
            if (b.gameObject.activeInHierarchy) 结果.Add(b);
        }
        return 结果;
    }

    /// <summary>
    /// Casts with a target set and 子弹数量 2, then expects exactly two live bullets that each point
    /// back to the fireball as 父技能.
    /// </summary>
    [Fact]
    public void 火球术_施放时按子弹数量射出火球()
    {
        建场景();
        character 法师 = 建角色("法师", character.队伍.玩家, Vector3.zero);
        character 怪 = 建角色("怪", character.队伍.怪物, new Vector3(3, 0, 0));
        法师.目标 = 怪.gameObject;
        火球术技能 火球 = 装技能<火球术技能>(法师, "火球术");
        火球.子弹 = 子弹预制体("火球");
        火球.子弹数量 = 2;
        // One frame before casting so the freshly added components have had a frame to run.
        Engine.Step();

        火球.开始释放技能();
        // Half a second, well past the 0.1 s wind-up.
        Engine.Run(30);

        Assert.Empty(Engine.Exceptions);
        List<子弹Base> 子弹 = 场上子弹();
        Assert.Equal(2, 子弹.Count);
        Assert.All(子弹, b => Assert.Same(火球, b.父技能));
        // CDkey counts up toward CDtime (冷却就绪 waits for CDkey >= CDtime), so a value below CDtime
        // means the cast restarted the cooldown.
        Assert.True(火球.CDkey < 火球.CDtime);
    }

    /// <summary>
    /// Like 子弹预制体 but bare, carrying only the component types passed in, added in that order.
    /// </summary>
    private GameObject 预制体(string 名, params System.Type[] 组件)
    {
        GameObject go = new GameObject(名);
        go.transform.SetParent(预制体库);
        foreach (System.Type t in 组件) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// No target is set: the skill finds both monsters by itself and drops one bullet on each, 0.3
    /// above its feet.
    /// </summary>
    [Fact]
    public void 神圣禁锢_每个敌人身上落一道禁锢()
    {
        建场景();
        character 牧师 = 建角色("牧师", character.队伍.玩家, Vector3.zero);
        建角色("怪1", character.队伍.怪物, new Vector3(2, 0, 0));
        建角色("怪2", character.队伍.怪物, new Vector3(4, 1, 0));
        神圣禁锢_技能 禁锢 = 装技能<神圣禁锢_技能>(牧师, "神圣禁锢");
        禁锢.子弹 = 子弹预制体("禁锢");
        Engine.Step();

        禁锢.开始释放技能();
        Engine.Run(45);

        Assert.Empty(Engine.Exceptions);
        List<子弹Base> 子弹 = 场上子弹();
        Assert.Equal(2, 子弹.Count);
        // The monster at (2, 0) gets its bullet at (2, 0.3) and the one at (4, 1) at (4, 1.3).
        Assert.Contains(子弹, b => b.transform.position == new Vector3(2, 0.3f, 0));
        Assert.Contains(子弹, b => b.transform.position == new Vector3(4, 1.3f, 0));
    }

    /// <summary>
    /// At level 1 each heal is (50 + 50) × 1.7 = 170, cast on both party members.
    /// </summary>
    [Fact]
    public void 群体治愈_治疗全队且不超过生命上限()
    {
        建场景();
        character 牧师 = 建角色("牧师", character.队伍.玩家, Vector3.zero);
        character 战士 = 建角色("战士", character.队伍.玩家, new Vector3(1, 0, 0));
        牧师.true_hp = 990;
        战士.true_hp = 500;
        群体治愈_技能 治愈 = 装技能<群体治愈_技能>(牧师, "群体治愈");
        治愈.子弹 = 预制体("圣光");
        Engine.Step();

        治愈.开始释放技能();
        Engine.Run(45);

        Assert.Empty(Engine.Exceptions);
        // (50 + 等级×50) × 1.7 at level 1 without holy mastery.
        Assert.Equal(670, 战士.true_hp);
        // 990 + 170 stops at the 1000 cap.
        Assert.Equal(1000, 牧师.true_hp);
        // 340 = 2 × 170: the priest's statistics count both heals in full, though only 10 of hers
        // could land.
        Assert.Equal(340, 牧师.治疗统计);
    }

    /// <summary>
    /// The dead ally (hp 0, state 死亡) must stay at 0, the wounded one at 990 is topped to 1000 and
    /// the bishop stays at his cap; 420 frames cover the chalice's 6 s with a second to spare.
    /// </summary>
    [Fact]
    public void 圣杯_轮流治疗队友_不救死者不超过生命上限()
    {
        建场景();
        character 主教 = 建角色("主教", character.队伍.玩家, Vector3.zero);
        character 死者 = 建角色("死者", character.队伍.玩家, new Vector3(1, 0, 0));
        character 伤者 = 建角色("伤者", character.队伍.玩家, new Vector3(2, 0, 0));
        死者.true_hp = 0;
        死者.状态 = 角色状态.死亡;
        伤者.true_hp = 990;
        圣杯_技能 圣杯 = 装技能<圣杯_技能>(主教, "圣杯");
        圣杯.子弹 = 预制体("圣杯", typeof(圣杯单位));
        Engine.Step();

        圣杯.开始释放技能();
        Engine.Run(60 * 7);

        Assert.Empty(Engine.Exceptions);
        // Each 0.5 s of its 6 s the chalice heals the next of the three, 17 a time at level 1.
        Assert.True(主教.治疗统计 > 0);
        Assert.Equal(0, 死者.true_hp);
        Assert.Equal(1000, 伤者.true_hp);
        Assert.Equal(1000, 主教.true_hp);
    }

    /// <summary>
    /// The helmet carries an affix named 词条_智能圣杯, which switches the chalice to healing the ally
    /// with the least health; the wounded one at 990 is that ally.
    /// </summary>
    [Fact]
    public void 圣杯_智能圣杯_治疗血量最低的队友不超过生命上限()
    {
        建场景();
        character 主教 = 建角色("主教", character.队伍.玩家, Vector3.zero);
        character 伤者 = 建角色("伤者", character.队伍.玩家, new Vector3(1, 0, 0));
        伤者.true_hp = 990;
        主教.头盔 = 预制体("头盔", typeof(EquipBase)).GetComponent<EquipBase>();
        词条base 智能圣杯 = 预制体("词条_智能圣杯", typeof(词条base)).GetComponent<词条base>();
        智能圣杯.词条名称 = "词条_智能圣杯";
        主教.头盔.词条列表.Add(智能圣杯);
        圣杯_技能 圣杯 = 装技能<圣杯_技能>(主教, "圣杯");
        圣杯.子弹 = 预制体("圣杯", typeof(圣杯单位));
        Engine.Step();

        圣杯.开始释放技能();
        Engine.Run(60 * 2);

        Assert.Empty(Engine.Exceptions);
        Assert.Equal(1000, 伤者.true_hp);
    }

    /// <summary>
    /// Raising the max health to 2000 keeps the cap from hiding any heal; level 3 and 100 holy
    /// mastery feed the per-second amount.
    /// </summary>
    [Fact]
    public void 治疗祷言_每秒按等级回复随机队友持续七秒()
    {
        建场景();
        character 牧师 = 建角色("牧师", character.队伍.玩家, Vector3.zero);
        牧师.true_maxHP = 2000;
        牧师.true_hp = 100;
        牧师.true_神圣掌握 = 100;
        治疗祷言_成长 祷言 = 装技能<治疗祷言_成长>(牧师, "治疗祷言");
        祷言.等级 = 3;
        祷言.子弹 = 预制体("祷言", typeof(子弹跟随), typeof(治疗祷言));
        Engine.Step();

        祷言.开始释放技能();
        // 30 + 150 frames, three seconds from the cast, in which two heals fell.
        Engine.Run(30 + 150);

        Assert.Empty(Engine.Exceptions);
        // (20 + 3×20 + 100 × (0.07 + 3×0.07/5)) × 1.7 = 155 a second.
        Assert.Equal(100 + 2 * 155, 牧师.true_hp);
        Engine.Run(60 * 8);
        // A heal falls each time more than a second has passed, so six within the seven seconds.
        Assert.Equal(100 + 6 * 155, 牧师.true_hp);
        // After the seven seconds the prayer's bullet is gone from the scene, not merely paused.
        Assert.Null(Object.FindFirstObjectByType<治疗祷言>());
    }

    /// <summary>
    /// The warrior is enabled here, unlike most tests, so his own loop runs while the buff is on
    /// and after it ends.
    /// </summary>
    [Fact]
    public void 战吼_加攻加防到时失效()
    {
        建场景();
        character 战士 = 建角色("战士", character.队伍.玩家, Vector3.zero, true);
        战士.最小物理伤害 = 战士.最大物理伤害 = 1000;
        战士.防御 = 200;
        // Rebuilds the true_ values from the base stats just set, so true_最大物理伤害 starts at 1000
        // and true_防御 at 200.
        战士.刷新被动和装备属性();
        战吼_技能 战吼 = 装技能<战吼_技能>(战士, "战吼");
        战吼.子弹 = 预制体("战吼buff", typeof(失去BUFF降属性));
        Engine.Step();

        战吼.开始释放技能();
        Engine.Run(20);

        Assert.Empty(Engine.Exceptions);
        // +(15 + 13) % attack, and max(35 % defence, 100) at level 1.
        Assert.Equal(280, 战士.战吼攻击加成);
        Assert.Equal(100, 战士.战吼防御加成);
        Assert.Equal(1280, 战士.true_最大物理伤害);
        Assert.Equal(300, 战士.true_防御);

        // About four seconds more, past the buff's end: both bonuses are undone and the buff
        // object removed.
        Engine.Run(60 * 4);
        Assert.Equal(0, 战士.战吼攻击加成);
        Assert.Equal(1000, 战士.true_最大物理伤害);
        Assert.Equal(200, 战士.true_防御);
        Assert.Equal(0, 战士.buff.childCount);
    }

    /// <summary>
    /// A level 10 summon from a knight with 1000 max health, whose prefab carries a Monster holding
    /// a combat skill with a 3 s cooldown.
    /// </summary>
    [Fact]
    public void 骑士侍从_召唤继承主人生命的侍从()
    {
        建场景();
        character 骑士 = 建角色("骑士", character.队伍.玩家, Vector3.zero);
        骑士.true_最小物理伤害 = 骑士.true_最大物理伤害 = 100;
        骑士侍从_技能 召唤 = 装技能<骑士侍从_技能>(骑士, "骑士侍从");
        GameObject 侍从预制体 = 预制体("侍从");
        Monster 侍从原型 = 侍从预制体.AddComponent<Monster>();
        // The pet's own loop is the battle part's.
        侍从原型.enabled = false;
        SkillBase 盾击 = 预制体("盾击").AddComponent<SkillBase>();
        盾击.CDtime = 3f;
        侍从原型.战技 = 盾击;
        召唤.子弹 = 侍从预制体;
        召唤.等级 = 10;
        Engine.Step();

        召唤.开始释放技能();
        Engine.Run(45);

        Assert.Empty(Engine.Exceptions);
        Monster 侍从 = null;
        // The prototype sits under the inactive holder, so the only active Monster is the summoned
        // one.
        foreach (Monster m in Object.FindObjectsByType<Monster>(FindObjectsSortMode.None))
            if (m.gameObject.activeInHierarchy) 侍从 = m;
        Assert.NotNull(侍从);
        Assert.Same(骑士, 侍从.主人);
        Assert.Equal(character.角色类型.宠物, 侍从.类型);
        Assert.Same(场景.宠物层, 侍从.transform.parent);
        // 生命 = 主人最大生命 × (1.2 + 0.1 × 等级); 防御 × 20 of at least 1.
        Assert.Equal(2200, 侍从.true_maxHP);
        // Its skills cast three times as often, at ceil(0.15 × 等级).
        Assert.NotSame(盾击, 侍从.战技);
        // 3 s divided by three.
        Assert.Equal(1f, 侍从.战技.CDtime);
        // ceil(0.15 × 10) = ceil(1.5) = 2.
        Assert.Equal(2, 侍从.战技.等级);
        Assert.True(侍从.true_防御 >= 20 && 侍从.true_防御 % 20 == 0);
        Assert.True(侍从.允许行为);
    }

    /// <summary>
    /// Steps up to 600 frames (10 s) until the skill's cooldown is full, fails the test if it never
    /// is, then steps once more before the caller casts again.
    /// </summary>
    private void 冷却就绪(SkillBase 技能)
    {
        Assert.True(Engine.RunUntil(() => 技能.CDkey >= 技能.CDtime, 600));
        Engine.Step();
    }

    /// <summary>
    /// Five bounces are allowed, yet only two segments may appear: the dead monster is skipped and
    /// the one at 30 lies out of reach of the last jump.
    /// </summary>
    [Fact]
    public void 闪电链_由近及远弹射_超出距离即止_逐跳衰减()
    {
        建场景();
        character 法师 = 建角色("法师", character.队伍.玩家, Vector3.zero);
        character 远 = 建角色("远", character.队伍.怪物, new Vector3(9, 0, 0));
        character 近 = 建角色("近", character.队伍.怪物, new Vector3(3, 0, 0));
        建角色("出界", character.队伍.怪物, new Vector3(30, 0, 0));
        // Only true_hp is zeroed; nothing else marks this monster dead.
        近.true_hp = 0;
        character 次近 = 建角色("次近", character.队伍.怪物, new Vector3(4, 0, 0));
        闪电链_技能 闪电链 = 装技能<闪电链_技能>(法师, "闪电链");
        闪电链.子弹 = 子弹预制体("电弧");
        闪电链.子弹.GetComponent<子弹Base>().伤害倍率 = 100;
        闪电链.子弹数量 = 5;
        Engine.Step();

        闪电链.开始释放技能();
        List<子弹Base> 段 = new List<子弹Base>();
        List<long> 倍率 = new List<long>();
        List<float> 终点 = new List<float>();
        List<character> 归属 = new List<character>();
        // Records each segment on the first frame it shows up, so the lists keep the order the
        // chain jumped in.
        for (int f = 0; f < 90; f++)
        {
            Engine.Step();
            foreach (子弹Base b in 场上子弹())
            {
                if (段.Contains(b)) continue;
                段.Add(b);
                倍率.Add(b.伤害倍率);
                归属.Add(b.归属玩家);
                // Each segment sits midway between its two ends.
                终点.Add(b.transform.position.x * 2 - (终点.Count == 0 ? 0 : 终点[终点.Count - 1]));
            }
        }

        Assert.Empty(Engine.Exceptions);
        // The dead one is skipped; 次近 (4) then 远 (9, 5 away); 出界 is 21 past the last.
        Assert.Equal(new[] { 4f, 9f }, 终点.ConvertAll(x => Mathf.Round(x)).ToArray());
        // 1.8, then × 0.82 a jump.
        Assert.Equal(new long[] { 180, 147 }, 倍率.ToArray());
        // Every segment is credited to the caster, including the jumped ones.
        Assert.All(归属, c => Assert.Same(法师, c));
    }

    /// <summary>
    /// A level 1 holy armour: the recast while it holds must not add a second buff, and the
    /// reduction drops to zero once the first cast's time is up.
    /// </summary>
    [Fact]
    public void 神圣护甲_生效期间重放不叠加_到时减伤归零()
    {
        建场景();
        character 骑士 = 建角色("骑士", character.队伍.玩家, Vector3.zero);
        神圣护甲_技能 护甲 = 装技能<神圣护甲_技能>(骑士, "神圣护甲");
        护甲.等级 = 1;
        护甲.子弹 = 预制体("圣盾", typeof(失去BUFF降属性));
        Engine.Step();

        护甲.开始释放技能();
        Engine.Run(40);
        // The reduction is read as a fraction, 0.95, straight from the character field.
        Assert.Equal(0.95f, 骑士.神圣护甲减伤);
        Assert.Equal(1, 骑士.buff.childCount);

        冷却就绪(护甲);
        护甲.开始释放技能();
        Engine.Run(40);
        // Still one buff child after the recast, so the recast did not stack a second buff.
        Assert.Equal(1, 骑士.buff.childCount);

        // 4 + 等级 seconds from the first cast.
        Engine.Run(60 * 3);
        Assert.Equal(0f, 骑士.神圣护甲减伤);
        Assert.Equal(0, 骑士.buff.childCount);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Two casts, the second once the cooldown is ready; one buff object and a single 280 bonus
    /// show the old war cry was replaced, not added to.
    /// </summary>
    [Fact]
    public void 战吼_重放替换旧战吼不叠加()
    {
        建场景();
        character 战士 = 建角色("战士", character.队伍.玩家, Vector3.zero, true);
        战士.最小物理伤害 = 战士.最大物理伤害 = 1000;
        战士.刷新被动和装备属性();
        战吼_技能 战吼 = 装技能<战吼_技能>(战士, "战吼");
        战吼.子弹 = 预制体("战吼buff", typeof(失去BUFF降属性));
        Engine.Step();

        战吼.开始释放技能();
        Engine.Run(20);
        冷却就绪(战吼);
        战吼.开始释放技能();
        Engine.Run(20);

        Assert.Empty(Engine.Exceptions);
        Assert.Equal(1, 战士.buff.childCount);
        Assert.Equal(280, 战士.战吼攻击加成);
        // 1000 + 280, not 1000 + 2 × 280.
        Assert.Equal(1280, 战士.true_最大物理伤害);
    }

    /// <summary>
    /// Three cases: a pooled effect goes inactive when done, the pool hands the same object out
    /// again and it recycles once more, and an effect without the pool marker is destroyed.
    /// </summary>
    [Fact]
    public void 粒子特效自动销毁_池中特效放完回池_再取出仍会回收_场景特效放完销毁()
    {
        建场景();
        // A pooled effect prefab carries its pool marker.
        GameObject 特效 = 预制体("命中特效", typeof(子弹池标记), typeof(粒子特效自动销毁));
        特效.GetComponent<粒子特效自动销毁>().额外延迟 = 0.5f;
        Engine.Step();

        GameObject 第一次 = 子弹对象池辅助.创建子弹(特效, Vector3.zero, Quaternion.identity, 场景.子弹层);
        // 45 frames, 0.75 s, past the 0.5 s extra delay.
        Engine.Run(45);
        // Still alive but inactive: it went back to its pool rather than being destroyed.
        Assert.True(第一次 != null && !第一次.activeSelf);

        // The pool hands the same object back; its next enable arms the recycling again.
        GameObject 第二次 = 子弹对象池辅助.创建子弹(特效, Vector3.one, Quaternion.identity, 场景.子弹层);
        Assert.Same(第一次, 第二次);
        Assert.True(第二次.activeSelf);
        Engine.Run(45);
        Assert.True(第二次 != null && !第二次.activeSelf);

        GameObject 消失特效 = 预制体("消失特效", typeof(粒子特效自动销毁));
        消失特效.GetComponent<粒子特效自动销毁>().额外延迟 = 0.5f;
        // Instantiated straight into the scene, not through the pool helper, and without 子弹池标记.
        GameObject 场景特效 = Object.Instantiate(消失特效, 场景.子弹层);
        Engine.Run(25);
        // After 25 frames (about 0.42 s) the 0.5 s delay is not yet over.
        Assert.True(场景特效 != null);
        Engine.Run(20);
        // Destroyed by 45 frames; a destroyed UnityEngine.Object compares equal to null.
        Assert.True(场景特效 == null);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Each effect type in turn is built in the bullet layer and given three frames to show some of
    /// its renderers.
    /// </summary>
    [Fact]
    public void 雷击术特效_闪电未散时停用_闪电冲击波电弧都收回池里()
    {
        建场景();
        foreach (System.Type 类 in new[] { typeof(雷击术特效), typeof(电弧鞭笞特效), typeof(闪电链特效), typeof(球状闪电特效) })
        {
            GameObject 特效 = new GameObject(类.Name);
            特效.transform.SetParent(场景.子弹层);
            Component c = 特效.AddComponent(类);
            // The chain effect is given one target to draw toward; the bullet layer's transform
            // serves as that target.
            if (c is 闪电链特效 链) 链.目标列表 = new List<Transform> { 场景.子弹层 };
            Engine.Run(3);
            Assert.Contains(特效.GetComponentsInChildren<Renderer>(), r => r.enabled);

            // Disabled while its pieces still show, then enabled again: each piece went back to its pool.
            特效.SetActive(false);
            特效.SetActive(true);
            Engine.Step();
            Assert.DoesNotContain(特效.GetComponentsInChildren<Renderer>(), r => r.enabled);
        }
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Two Monster components built by hand with 50 and 10 mana, drained at level 3 by a caster
    /// with 100 attack.
    /// </summary>
    [Fact]
    public void 魔法吞噬_吸每个敌人的蓝_造成暗影伤害_蓝球飞回施法者()
    {
        建场景();
        character 术士 = 建角色("术士", character.队伍.玩家, Vector3.zero);
        术士.true_mp = 100;
        术士.true_最小物理伤害 = 术士.true_最大物理伤害 = 100;
        Monster[] 怪 = new Monster[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject go = new GameObject("怪" + i);
            go.transform.SetParent(场景.敌人层);
            go.transform.position = new Vector3(3 + i, 0, 0);
            怪[i] = go.AddComponent<Monster>();
            怪[i].enabled = false;
            怪[i].角色队伍 = character.队伍.怪物;
            怪[i].类型 = character.角色类型.怪物;
            怪[i].true_hp = 怪[i].true_maxHP = 1000;
        }
        怪[0].true_mp = 50;
        怪[1].true_mp = 10;
        魔法吞噬_技能 吞噬 = 装技能<魔法吞噬_技能>(术士, "魔法吞噬");
        吞噬.等级 = 3;
        吞噬.子弹 = 预制体("蓝球");
        Engine.Step();

        吞噬.开始释放技能();
        Engine.Run(40);
        // 8 + 5 × 等级 from each, never below zero.
        Assert.Equal(27, 怪[0].true_mp);
        // 10 − 23 stops at 0.
        Assert.Equal(0, 怪[1].true_mp);
        // 100 × 0.6 + 23 × 3 = 129, plus 5 % a level: 148.
        Assert.Equal(1000 - 148, 怪[0].true_hp);
        Assert.Equal(1000 - 148, 怪[1].true_hp);
        // The cast itself costs 3 + (等级 − 1) as a basic skill.
        Assert.Equal(95, 术士.true_mp);

        // Each orb gives back what it drained once its 1 s flight ends.
        Engine.Run(60);
        // 95 + 46: each orb returns the full 23, the one from the monster that had only 10
        // included.
        Assert.Equal(95 + 2 * 23, 术士.true_mp);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Two blades for two living monsters, one on each side; the dead one between them gets none,
    /// and no damage lands while the blades are still flying.
    /// </summary>
    [Fact]
    public void 冰刃_每把飞向一个活着的敌人_落地才伤害()
    {
        建场景();
        character 法师 = 建角色("法师", character.队伍.玩家, Vector3.zero);
        法师.true_最小物理伤害 = 法师.true_最大物理伤害 = 100;
        法师.true_最小魔法伤害 = 法师.true_最大魔法伤害 = 100;
        character 死怪 = 建角色("死怪", character.队伍.怪物, new Vector3(1, 0, 0));
        死怪.true_hp = 0;
        character 左 = 建角色("左", character.队伍.怪物, new Vector3(-3, 0, 0));
        character 右 = 建角色("右", character.队伍.怪物, new Vector3(3, 0, 0));
        冰刃_技能 冰刃 = 装技能<冰刃_技能>(法师, "冰刃");
        冰刃.子弹 = 子弹预制体("冰刃");
        冰刃.子弹.GetComponent<子弹Base>().伤害倍率 = 100;
        冰刃.子弹数量 = 2;
        Engine.Step();

        冰刃.开始释放技能();
        // Wind-up 0.1 + 0.2 s, then about 3.35 units at 3 a second.
        Engine.Run(60);
        Assert.Equal(2, 场上子弹().Count);
        // At 60 frames the blades are still in the air, so both monsters keep full health.
        Assert.Equal(1000, 左.true_hp);
        Assert.Equal(1000, 右.true_hp);

        Engine.Run(60);
        Assert.Empty(Engine.Exceptions);
        Assert.True(左.true_hp < 1000);
        Assert.True(右.true_hp < 1000);
        Assert.Equal(0, 死怪.true_hp);
        // Once they land the blades are gone from the field.
        Assert.Empty(场上子弹());
    }

    /// <summary>
    /// Blood rage and war cry both add attack; each must be computed from the base 1000 without the
    /// other's share, and each expiry must remove only its own share.
    /// </summary>
    [Fact]
    public void 血怒觉醒与战吼_各按不含对方的攻击加成_到时只撤自己()
    {
        建场景();
        character 战士 = 建角色("战士", character.队伍.玩家, Vector3.zero, true);
        战士.最小物理伤害 = 战士.最大物理伤害 = 1000;
        战士.刷新被动和装备属性();
        战吼_技能 战吼 = 装技能<战吼_技能>(战士, "战吼");
        战吼.子弹 = 预制体("战吼buff", typeof(失去BUFF降属性));
        血怒觉醒_技能 血怒 = 装技能<血怒觉醒_技能>(战士, "血怒觉醒");
        Engine.Step();

        // 血怒觉醒 has its own OnEnable, so it starts on cooldown.
        冷却就绪(血怒);

        战吼.开始释放技能();
        Engine.Run(20);
        血怒.开始释放技能();
        Engine.Run(40);
        // (20 + 15) % of 1000, not of 1280.
        Assert.Equal(350, 战士.血怒攻击加成);
        // 1000 base, 280 from the war cry, 350 from blood rage.
        Assert.Equal(1000 + 280 + 350, 战士.true_最大物理伤害);

        // The war cry ends first (3.05 s) and takes only its own part away.
        Assert.True(Engine.RunUntil(() => 战士.战吼攻击加成 == 0, 60 * 4));
        // The war cry's 280 removed and blood rage's 350 kept.
        Assert.Equal(1000 + 350, 战士.true_最大物理伤害);

        冷却就绪(战吼);
        战吼.开始释放技能();
        Engine.Run(20);
        // (15 + 13) % of 1000 again, not of 1350.
        Assert.Equal(280, 战士.战吼攻击加成);
        Assert.Equal(1000 + 280 + 350, 战士.true_最大物理伤害);

        // Blood rage ends in its turn, leaving the new war cry's 280 on 1000.
        Assert.True(Engine.RunUntil(() => 战士.血怒攻击加成 == 0, 60 * 4));
        Assert.Equal(1000 + 280, 战士.true_最大物理伤害);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Hovering over a skill icon shows the shared tooltip under 通用UI, and leaving hides it; an
    /// empty object stands as the icon's skill.
    /// </summary>
    [Fact]
    public void 技能图标悬停显示技能提示()
    {
        主场景.建造();
        GameObject 提示 = GameObject.Find("通用UI").transform.Find("技能提示").gameObject;
        var 图标 = new GameObject("图标").AddComponent<技能图标UI>();
        图标.对应技能 = new GameObject("空技能");
        Engine.Step();
        图标.鼠标进入();
        Assert.True(提示.activeSelf);
        图标.鼠标离开();
        Assert.False(提示.activeSelf);
    }

    /// A hero the start's headhunter brought (basic attack, combat skill, passive), its panel open.
    private character 面板上的英雄(int 等级)
    {
        主场景.建造().设置标题态禁止进入战斗(false, "测试");
        层级 h = 层级.Instance;
        h.标题画面.SetActive(false);
        h.战斗画面.SetActive(true);
        h.招募角色框.SetActive(true);
        // The recruit box needs a frame before 新角色 can be read.
        Engine.Step();
        猎头招募 猎头 = h.招募角色框.GetComponent<猎头招募>();
        character 英雄 = 猎头.新角色.GetComponent<character>();
        猎头.要角色();
        英雄.level = 等级;
        h.角色框父级.显示并刷新(); // as a loaded game shows the portraits
        // Three frames for the portraits to be laid out before the first one is clicked.
        Engine.Run(3);
        h.角色框父级.角色容器.GetComponentInChildren<角色头像>().Click_点击头像();
        // Whatever the main scene logged while being built is cleared, so each caller's
        // Assert.Empty only covers its own steps.
        Engine.Exceptions.Clear();
        return 英雄;
    }

    /// <summary>
    /// Hovering the first level-up icon fills the comparison tooltip with the basic attack's
    /// localised name and the next level; leaving closes it and leaves nothing behind in 临时层.
    /// </summary>
    [Fact]
    public void 技能加点图标悬停显示升级对比_移开收起()
    {
        character 英雄 = 面板上的英雄(1);
        技能加点管理 图标 = 层级.Instance.单独角色属性框.技能栏.GetComponentInChildren<技能加点管理>();
        技能对比提示 提示 = 层级.Instance.技能对比提示框.GetComponent<技能对比提示>();

        图标.鼠标进入();
        Assert.True(提示.gameObject.activeSelf);
        Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("技能_" + 英雄.普攻.技能名), 提示.技能名字.text);
        Assert.Equal("Next level： Lv.2", 提示.升级后技能等级.text);
        // A frame after leaving, the tooltip must be closed and its temporary children gone.
        图标.鼠标离开();
        Engine.Step();

        Assert.False(提示.gameObject.activeSelf);
        Assert.Equal(0, GameObject.Find("临时层").transform.childCount);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// At level 20 the ultimate's learn icon offers three different skills; picking the second
    /// learns it, unlocks it in the codex and closes the box.
    /// </summary>
    [Fact]
    public void 学习技能_二十级从三个终结技中学一个_图鉴解锁()
    {
        character 英雄 = 面板上的英雄(20);
        大角色属性框 面板 = 层级.Instance.单独角色属性框;
        学习技能框 框 = 面板.学习技能框.GetComponent<学习技能框>();

        System.Array.Find(面板.技能栏.GetComponentsInChildren<学习图标>(), x => x.技能类型 == "终结技").Click_学习技能();
        Assert.True(框.gameObject.activeSelf);
        var 名字 = new HashSet<string>();
        foreach (var 项 in new[] { 框.技能层级1, 框.技能层级2, 框.技能层级3 })
            名字.Add(项.transform.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Equal(3, 名字.Count);
        框.Click_项目2();
        Engine.Step();

        // The learnt ultimate must be one of the three names that were offered.
        Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("技能_" + 英雄.终结技.技能名), 名字);
        Assert.Contains(英雄.终结技.技能名, 图鉴管理器.Instance.已解锁技能);
        Assert.False(框.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// A level 10 hero with 1000 gold levels the basic attack by a left press and release on its
    /// icon.
    /// </summary>
    [Fact]
    public void 技能加点_点图标花金币升一级并缩短冷却()
    {
        character 英雄 = 面板上的英雄(10);
        英雄.普攻.GetComponent<技能成长>().冷却减少 = 0.1f;
        GamePlay.Instance.增加金币(1000);
        Engine.Step(); // the panel marks what the gold now pays for
        Transform 技能栏 = 层级.Instance.单独角色属性框.技能栏;
        技能加点管理 加点 = 技能栏.GetComponentInChildren<技能加点管理>();
        // The fourth child of the icon is active once the gold covers the next level.
        Assert.True(加点.transform.GetChild(3).gameObject.activeSelf);
        var 左键 = new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };

        加点.鼠标进入();
        加点.OnPointerDown(左键);
        加点.OnPointerUp(左键);
        Engine.Step();

        // Press and release together level the skill once, from 1 to 2.
        Assert.Equal(2, 英雄.普攻.等级);
        Assert.Equal(1000 - 50, GamePlay.Instance.金币); // 普攻 at level 1: 50 x 1^1.5
        Assert.Equal(0.9f, 英雄.普攻.CDtime, 4); // the builder's 1 s less 0.1
        // The icon is looked up again after the step; its third child shows the new level.
        Assert.Equal("2", 技能栏.GetComponentInChildren<技能加点管理>().transform.GetChild(2).GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Walks through each rule that can refuse a level-up, then one that passes, then the
    /// diamond-priced ultimate, then the cap.
    /// </summary>
    [Fact]
    public void 技能加点规则_等级需求_余额_钻石_上限_冷却下限()
    {
        character 英雄 = 面板上的英雄(20);
        大角色属性框 面板 = 层级.Instance.单独角色属性框;
        System.Array.Find(面板.技能栏.GetComponentsInChildren<学习图标>(), x => x.技能类型 == "终结技").Click_学习技能();
        // Learns the first offered ultimate while the hero is still level 20, so it has one to
        // level later.
        面板.学习技能框.GetComponent<学习技能框>().Click_项目1();
        Engine.Step();
        英雄.level = 3;
        英雄.普攻.等级 = 2; // needs character level 4
        英雄.普攻.CDtime = 0.55f;
        技能成长 成长 = 英雄.普攻.GetComponent<技能成长>();
        成长.冷却减少 = 0.1f;
        成长.最小冷却限制 = 0.5f;
        GamePlay 游戏 = GamePlay.Instance;
        游戏.增加金币(1000);

        // Hovers the skill's icon before clicking it, as a player's pointer would, then lets a
        // frame pass.
        void 点(SkillBase 技能)
        {
            技能加点管理 i = System.Array.Find(面板.技能栏.GetComponentsInChildren<技能加点管理>(), x => x.对应技能 == 技能.gameObject);
            i.鼠标进入();
            i.技能点击();
            Engine.Step();
        }

        // Character level 3 is below the 4 that skill level 2 needs: the level stays and no gold
        // is spent.
        点(英雄.普攻);
        Assert.Equal(2, 英雄.普攻.等级);
        Assert.Equal(1000, 游戏.金币);

        英雄.level = 10;
        游戏.减少金币(1000);
        // Level now suffices, but 50 × 2^1.5 ≈ 141.4 rounds down to 141, more than the 0 gold
        // left.
        点(英雄.普攻); // 141 gold needed, none left
        Assert.Equal(2, 英雄.普攻.等级);

        游戏.增加金币(1000);
        点(英雄.普攻);
        Assert.Equal(3, 英雄.普攻.等级);
        Assert.Equal(1000 - 141, 游戏.金币); // 50 x 2^1.5
        // 0.55 − 0.1 = 0.45, below 0.5, so the floor of 0.5 applies.
        Assert.Equal(0.5f, 英雄.普攻.CDtime, 4); // 0.55 - 0.1 stops at the 0.5 floor

        // The ultimate costs diamonds (25 x 1^2) and needs level 5.
        游戏.增加钻石(100);
        点(英雄.终结技);
        Assert.Equal(2, 英雄.终结技.等级);
        Assert.Equal(75, 游戏.钻石);
        // The gold is untouched by the ultimate's level-up.
        Assert.Equal(1000 - 141, 游戏.金币);

        // At the character's skill level cap nothing more is learnt, though level and gold would do.
        英雄.level = 10000;
        游戏.增加金币(1000000);
        Assert.True(英雄.技能等级上限 >= 10);
        英雄.普攻.等级 = 英雄.技能等级上限;
        点(英雄.普攻);
        Assert.Equal(英雄.技能等级上限, 英雄.普攻.等级);
        // Nothing was spent at the cap: the gold is still 859 plus the million just added.
        Assert.Equal(1000 - 141 + 1000000, 游戏.金币);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// A passive raises attack by its own stats and then scales the total by its level; levelling
    /// it for 100 gold must refresh the hero's stats.
    /// </summary>
    [Fact]
    public void 被动技能_加攻击并按等级放大_加点后刷新()
    {
        character 英雄 = 面板上的英雄(10);
        大角色属性框 面板 = 层级.Instance.单独角色属性框;
        // A hero without a passive learns the first one offered, so the test has a passive to work
        // on.
        if (英雄.被动技能 == null) // a better hero comes with its passive
        {
            System.Array.Find(面板.技能栏.GetComponentsInChildren<学习图标>(), x => x.技能类型 == "被动技能").Click_学习技能();
            面板.学习技能框.GetComponent<学习技能框>().Click_项目1();
            Engine.Step();
        }
        英雄.最小物理伤害 = 英雄.最大物理伤害 = 100;
        英雄.被动技能.最小物理伤害 = 英雄.被动技能.最大物理伤害 = 50;
        英雄.被动技能.GetComponent<技能成长>().升级倍率 = 10;
        英雄.被动技能.GetComponent<技能成长>().类型 = 技能成长.升级类型.被动技能; // a passive that grows by its stats (a named one's is 特殊)
        英雄.刷新被动和装备属性();
        // 150 × 1.015 = 152.25, kept as 152; level 1 gives 1.5 %.
        Assert.Equal(152, 英雄.true_最小物理伤害); // (100 + 50) x 1.015

        GamePlay.Instance.增加金币(1000);
        技能加点管理 加点 = System.Array.Find(面板.技能栏.GetComponentsInChildren<技能加点管理>(), i => i.对应技能 == 英雄.被动技能.gameObject);
        加点.鼠标进入();
        加点.技能点击();

        Assert.Equal(2, 英雄.被动技能.等级);
        Assert.Equal(1000 - 100, GamePlay.Instance.金币);
        // 160 × 1.03 = 164.8, rounded up to 165; level 2 gives 3 %.
        Assert.Equal(165, 英雄.true_最小物理伤害); // (100 + 60) x 1.03
        Assert.Empty(Engine.Exceptions);
    }

    // ---- the hero panel's rename and rebirth ----

    [Fact]
    public void 改名_没有改名卡不开_有卡改名用掉卡并存档()
    {
        character 英雄 = 面板上的英雄(1);
        大角色属性框 面板 = 层级.Instance.单独角色属性框;
        面板.Click_改名();
        Assert.False(面板.改名框.activeSelf);

        GamePlay.Instance.资源.改名卡 = 1;
        面板.Click_改名();
        改名框 框 = 面板.改名框.GetComponent<改名框>();
        框.输入框.text = "新名字";
        框.确定();
        Engine.Step();

        Assert.Equal("新名字", 英雄.Cname);
        Assert.Equal(0, GamePlay.Instance.资源.改名卡);
        Assert.False(框.gameObject.activeSelf);
        Assert.Contains(ES3.Load<存档类>("Save0").玩家区, x => x.Cname == "新名字");
    }

    /// <summary>
    /// A hero at 4999 cannot be reborn; at 5000 rebirth as a warrior replaces her with a level 1
    /// warrior one quality higher, keeping her name.
    /// </summary>
    [Fact]
    public void 转生_五千级重生为一级战士_品质升一_低一级不给转生()
    {
        character 英雄 = 面板上的英雄(4999);
        大角色属性框 面板 = 层级.Instance.单独角色属性框;
        转职UI 转职 = 层级.Instance.转职UI.GetComponent<转职UI>();
        面板.Click_转生按钮();
        Assert.False(面板.转生按钮.activeSelf);
        Assert.False(转职.gameObject.activeSelf);

        英雄.level = 5000;
        英雄.Cname = "阿尔"; // not in the name table, which a new draw takes from
        int 品质 = 英雄.品质;
        // The panel is refreshed so the rebirth button reflects level 5000 before it is clicked.
        面板.刷新();
        UnityEngine.EventSystems.EventSystem.current.Click(面板.转生按钮);
        Engine.Step();                                     // the list's first build is gone
        UnityEngine.EventSystems.EventSystem.current.Click(转职.转生职业容器.Find("转生职业项_战士/选择").gameObject);
        UnityEngine.EventSystems.EventSystem.current.Click(转职.确认转生按钮.gameObject);
        选择角色立绘 选择 = 转职.选择立绘UI.GetComponent<选择角色立绘>();
        // Three picks in the portrait box: portrait, basic attack, combat skill.
        for (int i = 0; i < 3; i++) 选择.选择立绘1(); // the portrait, the basic attack, the combat skill
        Engine.Step();

        character 新 = 面板.对应角色;
        // The old hero object is destroyed, so it compares equal to null, and the panel now holds
        // the new one.
        Assert.True(英雄 == null);
        Assert.Equal(character.职业.战士, 新.角色职业);
        Assert.Equal((1, 1, 品质 + 1), (新.level, 新.转生次数, 新.品质));
        Assert.Equal("阿尔", 新.Cname);
        Assert.Equal("战士_普攻1", 新.普攻.技能名);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// A level 1 thunder armour on 100 defence: a recast while it holds keeps the bonus single but
    /// restarts its time.
    /// </summary>
    [Fact]
    public void 雷霆铠甲_生效期间重放刷新加成与时长_到时撤回()
    {
        建场景();
        character 骑士 = 建角色("骑士", character.队伍.玩家, Vector3.zero);
        骑士.true_防御 = 100;
        雷霆铠甲_技能 铠甲 = 装技能<雷霆铠甲_技能>(骑士, "雷霆铠甲");
        铠甲.等级 = 1;
        铠甲.子弹 = 预制体("雷霆铠甲buff", typeof(失去BUFF降属性), typeof(子弹跟随));
        Engine.Step();

        铠甲.开始释放技能();
        Engine.Run(40);
        // 40 + 14 × 等级.
        Assert.Equal(154, 骑士.true_防御);

        冷却就绪(铠甲);
        铠甲.开始释放技能();
        Engine.Run(40);
        Assert.Equal(154, 骑士.true_防御);
        Assert.Equal(1, 骑士.buff.childCount);

        // Past the first cast's 16 s, still inside the recast's.
        Engine.Run(60 * 15);
        Assert.Equal(154, 骑士.true_防御);
        Engine.Run(60 * 2);
        // Two seconds more ends the recast's time: defence back to 100 and the buff gone.
        Assert.Equal(100, 骑士.true_防御);
        Assert.Equal(0, 骑士.buff.childCount);
        Assert.Empty(Engine.Exceptions);
    }

    // ---- each career's own skills, from its table in the builder, learnt and cast from the start ----

    /// Typed lines for the start; a line "学习 X" opens the first learn icon and clicks the item that
    /// shows skill X (the box offers its three in random order, as a player reads them).
    private sealed class 学习行 : System.IO.TextReader
    {
        /// <summary>
        /// The commands still to give, in order.
        /// </summary>
        private readonly Queue<string> 行;
        /// <summary>
        /// Called before every line handed out, the follow-up clicks included, so callers can
        /// sample the game between commands.
        /// </summary>
        private readonly System.Action 开始;
        /// <summary>
        /// The skill named by the last 学习 line, waiting for its box item to be found on the next
        /// read.
        /// </summary>
        private string 待选;
        public 学习行(System.Action 开始, params string[] 行) { this.开始 = 开始; this.行 = new Queue<string>(行); }

        public override string ReadLine()
        {
            开始?.Invoke();
            if (待选 != null)
            {
                学习技能框 框 = 层级.Instance.单独角色属性框.学习技能框.GetComponent<学习技能框>();
                var 项 = new[] { 框.技能层级1, 框.技能层级2, 框.技能层级3 };
                // Finds the box item whose second child shows the translated 技能_ name; items are
                // 1-based in the command.
                int i = System.Array.FindIndex(项, x => x.transform.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>().text == I2.Loc.LocalizationManager.GetTranslation("技能_" + 待选));
                待选 = null;
                return "学习技能框.Click_项目" + (i + 1);
            }
            if (行.Count == 0) return null;
            string l = 行.Dequeue();
            // Any line not starting with 学习 passes through unchanged.
            if (!l.StartsWith("学习 ")) return l;
            // Drops the 3-character prefix "学习 " and keeps the skill name.
            待选 = l.Substring(3);
            return "学习图标#0.Click_学习技能";
        }
    }

    /// A new game, then its save holds a level 20 hero of the career for each pair of skills (its
    /// career's first basic attack, nothing else learnt, low on health; 改 changes the rest); a second
    /// start continues it: each hero's portrait, then its pair learnt, then the battle. What the
    /// second start printed.
    private string 职业开局(character.职业 职业, (string 战技, string 终结技)[] 各人, System.Action 开始, System.Action<int, 角色存档> 改, params string[] 战斗)
    {
        启动.运行(new System.IO.StringReader("标题画面.Click_开始游戏\n存档.新建存档 0\n创建角色预制体#1.Click_创建角色\n"), new System.IO.StringWriter());
        // Resets the engine so the second start begins from a clean state.
        Engine.Reset();
        存档类 存档 = ES3.Load<存档类>("Save0");
        // The hero is turned into JSON once; each hero below is deserialised from it, so every
        // hero is a separate copy.
        string 样 = Newtonsoft.Json.JsonConvert.SerializeObject(存档.玩家区[0]);
        存档.玩家区.Clear();
        var 行 = new List<string> { "标题画面.Click_开始游戏", "存档.Click_存档0" };
        for (int i = 0; i < 各人.Length; i++)
        {
            角色存档 英雄 = Newtonsoft.Json.JsonConvert.DeserializeObject<角色存档>(样);
            // Name suffix and ID 100 + i keep the copies apart.
            英雄.Cname += i;
            英雄.角色ID = 100 + i;
            英雄.角色职业 = 英雄.立绘职业 = 职业;
            英雄.level = 20;
            英雄.普攻 = new 技能存档 { 技能名 = 职业 + "_普攻1", 技能等级 = 1 };
            // Clears the template's other skills so each hero learns only what the pairs list.
            英雄.战技 = 英雄.终结技 = 英雄.被动技能 = null;
            英雄.hp = 50;
            // 改 runs after the defaults, so what it sets wins.
            改?.Invoke(i, 英雄);
            存档.玩家区.Add(英雄);
            // Each hero's portrait click is followed by its learn lines, so the learn box opens on
            // that hero's panel.
            行.Add("角色头像#" + i + ".Click_点击头像");
            if (各人[i].战技 != null) 行.Add("学习 " + 各人[i].战技);
            if (各人[i].终结技 != null) 行.Add("学习 " + 各人[i].终结技);
        }
        // The edited save is written back before the second start loads it.
        ES3.Save("Save0", 存档);
        行.AddRange(战斗);
        var 输出 = new System.IO.StringWriter();
        启动.运行(new 学习行(开始, 行.ToArray()), 输出);
        return 输出.ToString();
    }

    /// What each hero's learnt skills were seen doing so far: "技能:伤害" (its damage recorded),
    /// ":增益" (its buff on the hero), ":治疗" (the hero healed), ":闪避" (the hero's dodge raised),
    /// ":落点" (its bullet on the field).
    private static void 记见效(HashSet<string> 见效)
    {
        if (层级.Instance == null) return;
        foreach (Transform t in 层级.Instance.玩家层)
        {
            character c = t.GetComponent<character>();
            if (c == null) continue;
            var 伤害 = 伤害统计工具.获取运行时角色技能伤害(c);
            // Only the combat skill and the ultimate are checked; the basic attack and passive are
            // not.
            foreach (SkillBase 技能 in new[] { c.战技, c.终结技 })
            {
                if (技能 == null) continue;
                string 名 = 技能.技能名;
                if (伤害 != null && 伤害.TryGetValue(名, out long 值) && 值 > 0) 见效.Add(名 + ":伤害");
                foreach (Transform b in c.buff) if (b.name.StartsWith(名)) 见效.Add(名 + ":增益");
                // Healing and dodge are read from the hero, not the skill, so every learnt skill
                // of a healed or dodging hero gets the mark.
                if (c.治疗统计 > 0) 见效.Add(名 + ":治疗");
                if (c.true_闪避率 > 0) 见效.Add(名 + ":闪避");
                // A bullet counts while active, its name starting with the skill name.
                foreach (Transform b in 层级.Instance.子弹层) if (b.name.StartsWith(名) && b.gameObject.activeSelf) 见效.Add(名 + ":落点");
            }
        }
    }

    /// <summary>
    /// One run per row of the table: every listed skill must be offered in the learn box and every
    /// listed effect seen at least once during the drill.
    /// </summary>
    [Fact]
    public void 职业技能_五个试玩职业的英雄从学习框学会本职业的技能_在演习场施放见效()
    {
        // Each row: the career, each hero's (combat skill, ultimate) pair, and the effect marks
        // that 记见效 must record.
        var 表 = new (character.职业 职业, (string, string)[] 各人, string[] 效果)[]
        {
            (character.职业.战士, new[] { ("冲锋", "剑刃风暴"), ("战吼", (string)null) }, new[] { "冲锋:伤害", "剑刃风暴:伤害", "战吼:增益" }),
            (character.职业.刺客, new[] { ("影袭", "盗贼之王"), ("淬毒", (string)null) }, new[] { "影袭:伤害", "盗贼之王:增益", "淬毒:增益" }),
            // Alone: its dodge lasts 3 s, and any stat refresh (刷新被动和装备属性) resets it.
            (character.职业.刺客, new[] { ("闪现", (string)null) }, new[] { "闪现:闪避" }),
            (character.职业.法师, new[] { ("魔法护盾", "魔法剑阵") }, new[] { "魔法护盾:增益", "魔法剑阵:伤害" }),
            (character.职业.牧师, new[] { ("治疗祷言", "神圣禁锢"), ("群体治愈", (string)null), ("神圣屏障", (string)null) },
                new[] { "治疗祷言:治疗", "神圣禁锢:落点", "神圣禁锢:伤害", "群体治愈:治疗", "神圣屏障:伤害" }),
            (character.职业.弓箭手, new[] { ("箭矢雨", (string)null) }, new[] { "箭矢雨:伤害" }),
        };
        var 战斗 = new List<string> { "控件.Click_地图", "地图.点击演习场" };
        // 150 waits of 0.1 s, fifteen seconds on the drill field.
        for (int i = 0; i < 150; i++) 战斗.Add("wait 0.1");
        foreach (var (职业, 各人, 效果) in 表)
        {
            var 见效 = new HashSet<string>();
            // 记见效 runs before each command, so effects are sampled every 0.1 s.
            string 屏幕 = 职业开局(职业, 各人, () => 记见效(见效), null, 战斗.ToArray());

            foreach (var (战技, 终结技) in 各人)
            {
                Assert.Contains("名称: " + I2.Loc.LocalizationManager.GetTranslation("技能_" + 战技), 屏幕);               // offered in the learn box
                if (终结技 != null) Assert.Contains("名称: " + I2.Loc.LocalizationManager.GetTranslation("技能_" + 终结技), 屏幕);
            }
            foreach (string 效 in 效果) Assert.Contains(效, 见效);
            // At least one damage row starting with a non-zero digit.
            Assert.Matches(@"伤害文本: [1-9][\d,]* ×", 屏幕);               // the dummy's skill rows
            // An output line starting with "  ! " fails the test, save the one
            // DllNotFoundException about kernel32 that the lookahead lets through.
            Assert.DoesNotMatch(@"  ! (?!DllNotFoundException: Unable to load shared library 'kernel32)", 屏幕);
        }
    }

    /// <summary>
    /// The hunter learns the boar and casts it on the drill field; the callback looks for a pet
    /// Monster whose 召唤技能名 is 野猪.
    /// </summary>
    [Fact]
    public void 职业技能_测试解开试玩锁_猎人从学习框学会本职业的野猪_召出野猪()
    {
        Monster 野猪 = null;
        void 看宠物()
        {
            // The test lifts the demo's class lock by its own call, as the class change's test does.
            GamePlay.Instance.版本 = GamePlay.游戏版本.正式;
            foreach (Monster m in 层级.Instance.宠物层.GetComponentsInChildren<Monster>())
                if (m.召唤技能名 == "野猪") 野猪 = m;
        }
        string 屏幕 = 职业开局(character.职业.猎人, new[] { ("野猪", (string)null) }, 看宠物, null,
            "控件.Click_地图", "地图.点击演习场", "wait 2", "wait 2", "wait 2", "wait 2", "wait 2", "wait 2");

        character 猎人 = 层级.Instance.玩家层.GetComponentInChildren<character>();
        Assert.Equal(character.职业.猎人, 猎人.角色职业);
        Assert.IsType<野猪_技能>(猎人.战技);
        Assert.NotNull(野猪);
        Assert.Same(猎人, 野猪.主人);
        Assert.DoesNotMatch(@"  ! (?!DllNotFoundException: Unable to load shared library 'kernel32)", 屏幕);
    }

    /// <summary>
    /// Two priests alike but for their passive from the save; the difference in cooldown reduction
    /// isolates 热情's share.
    /// </summary>
    [Fact]
    public void 被动技能_牧师被动表里的热情_读档后冷却缩减加百分之二十六()
    {
        string[] 被动 = { "热情", "牧师_被动2" };
        // The hero at index 0 gets 热情, the one at index 1 the other passive.
        string 屏幕 = 职业开局(character.职业.牧师, new[] { ((string)null, (string)null), (null, null) }, null,
            (i, 英雄) => 英雄.被动技能 = new 技能存档 { 技能名 = 被动[i], 技能等级 = 1, 是被动 = true }, "wait 1");

        character[] 英雄们 = 层级.Instance.玩家层.GetComponentsInChildren<character>();
        character 热情者 = System.Array.Find(英雄们, c => c.被动技能 != null && c.被动技能.技能名字 == "热情");
        character 对照 = System.Array.Find(英雄们, c => c.被动技能 != null && c.被动技能.技能名字 == "牧师_被动2");
        Assert.IsType<热情_成长>(热情者.被动技能.GetComponent<技能成长>());
        // (20 + 6 × 等级) % at level 1.
        Assert.Equal(0.26f, 热情者.true_冷却缩减 - 对照.true_冷却缩减, 3);
        Assert.DoesNotMatch(@"  ! (?!DllNotFoundException: Unable to load shared library 'kernel32)", 屏幕);
    }

    /// <summary>
    /// The ultimate is written straight into the save with no cooldown reduction, so within 15 s it
    /// is cast once and must still hit more than once.
    /// </summary>
    [Fact]
    public void 剑刃风暴_一次施放对木桩命中多次()
    {
        string 屏幕 = 职业开局(character.职业.战士, new[] { ((string)null, (string)null) }, null,
            (i, 英雄) => { 英雄.终结技 = new 技能存档 { 技能名 = "剑刃风暴", 技能等级 = 1 }; 英雄.冷却缩减 = 0; }, "控件.Click_地图", "地图.点击演习场", "wait 15");

        character 战士 = 层级.Instance.玩家层.GetComponentInChildren<character>();
        // Cast once in the 15 s (its cooldown is 20 s, none taken off): its storm strikes the dummy each 0.3 s of its 5 s.
        Assert.True(战士.终结技.CDkey < 战士.终结技.CDtime);
        Assert.True(伤害统计工具.获取运行时角色技能命中(战士, "剑刃风暴") > 1);
        Assert.DoesNotMatch(@"  ! (?!DllNotFoundException: Unable to load shared library 'kernel32)", 屏幕);
    }

    /// A monster standing in the field, its body and collider as the builder's monster prefab has them.
    private character 站桩怪(string 名, Vector3 位置)
    {
        character 怪 = 建角色(名, character.队伍.怪物, 位置);
        怪.gameObject.tag = "Monster";
        怪.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        怪.gameObject.AddComponent<CapsuleCollider2D>();
        return 怪;
    }

    /// <summary>
    /// Two monsters half a unit either side of the warrior, both inside the storm; each must take
    /// damage at the storm's pace, not just one of them.
    /// </summary>
    [Fact]
    public void 剑刃风暴_风暴里的每个敌人都每零点三秒挨一下()
    {
        建场景();
        character 战士 = 建角色("战士", character.队伍.玩家, Vector3.zero);
        战士.gameObject.tag = "Player";
        战士.true_最小物理伤害 = 战士.true_最大物理伤害 = 100;
        character 左 = 站桩怪("左", new Vector3(-0.5f, 0, 0));
        character 右 = 站桩怪("右", new Vector3(0.5f, 0, 0));
        剑刃风暴_技能 风暴 = 装技能<剑刃风暴_技能>(战士, "剑刃风暴");
        战士.终结技 = 风暴;
        风暴.子弹 = 预制体("剑刃风暴_子弹", typeof(剑刃风暴), typeof(子弹跟随));
        // A trigger circle gives the storm its area; 穿透 100 lets it hit both monsters again and
        // again.
        风暴.子弹.AddComponent<CircleCollider2D>().isTrigger = true;
        风暴.子弹.GetComponent<剑刃风暴>().生命周期 = 5f;
        风暴.子弹.GetComponent<剑刃风暴>().穿透 = 100;
        风暴.子弹.GetComponent<剑刃风暴>().伤害倍率 = 100;
        Engine.Step();

        风暴.开始释放技能();
        Engine.Run(60 * 3);

        Assert.Empty(Engine.Exceptions);
        // Damage taken, read off the 1000 each monster started with.
        long 左伤 = 1000 - 左.true_hp, 右伤 = 1000 - 右.true_hp;
        // About 3 s inside: some nine strikes each, not one side starved.
        Assert.True(左伤 >= 5 * 90 && 右伤 >= 5 * 90, $"左 {左伤}, 右 {右伤}");
    }

    /// <summary>
    /// The same two-sided check for the burning aura, cast through a plain SkillBase at the right
    /// monster in melee form.
    /// </summary>
    [Fact]
    public void 燃烧光环_光环里的每个敌人都每零点三秒挨一下()
    {
        建场景();
        character 猎手 = 建角色("猎手", character.队伍.玩家, Vector3.zero);
        猎手.gameObject.tag = "Player";
        猎手.true_最小物理伤害 = 猎手.true_最大物理伤害 = 100;
        character 左 = 站桩怪("左", new Vector3(-0.5f, 0, 0));
        character 右 = 站桩怪("右", new Vector3(0.5f, 0, 0));
        猎手.目标 = 右.gameObject;
        SkillBase 光环 = 装技能<SkillBase>(猎手, "燃烧光环");
        光环.子弹 = 预制体("燃烧光环_子弹", typeof(燃烧光环), typeof(CircleCollider2D));
        光环.子弹.GetComponent<CircleCollider2D>().isTrigger = true;
        燃烧光环 弹 = 光环.子弹.GetComponent<燃烧光环>();
        弹.生命周期 = 5f;
        弹.穿透 = 100;
        弹.伤害倍率 = 100;
        弹.形态 = 子弹Base.子弹形态.近战;
        Engine.Step();

        光环.开始释放技能();
        Engine.Run(60 * 3);

        Assert.Empty(Engine.Exceptions);
        long 左伤 = 1000 - 左.true_hp, 右伤 = 1000 - 右.true_hp;
        // Five strikes of 90 each as the floor, below the some nine expected, so neither side may
        // be left out.
        Assert.True(左伤 >= 5 * 90 && 右伤 >= 5 * 90, $"左 {左伤}, 右 {右伤}");
    }

    /// <summary>
    /// The first cast gets six seconds to play through; the sword of the recast, taken back from
    /// the pool, must be fully opaque.
    /// </summary>
    [Fact]
    public void 巨剑术_再次施放_池里取回的巨剑不再是淡出后的透明()
    {
        建场景();
        character 剑客 = 建角色("剑客", character.队伍.玩家, Vector3.zero);
        巨剑术_技能 巨剑术 = 装技能<巨剑术_技能>(剑客, "巨剑术");
        巨剑术.巨剑预制体 = 预制体("巨剑预制体", typeof(SpriteRenderer));
        // CDkey equal to CDtime makes the first cast ready at once.
        巨剑术.CDtime = 巨剑术.CDkey = 8f;
        Engine.Step();

        巨剑术.开始释放技能();
        Engine.Run(60 * 6);
        冷却就绪(巨剑术);
        巨剑术.开始释放技能();
        Engine.Run(60);

        Assert.Empty(Engine.Exceptions);
        // The sword is found by the name 巨剑 and by being active.
        SpriteRenderer 巨剑 = System.Array.Find(Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None), r => r.name == "巨剑" && r.gameObject.activeInHierarchy);
        Assert.NotNull(巨剑);
        Assert.Equal(1f, 巨剑.color.a);
    }

    /// <summary>
    /// Like the sword test, for the ground crack of the recast.
    /// </summary>
    [Fact]
    public void 巨剑术_再次施放_池里取回的地面龟裂不再是淡出后的透明()
    {
        建场景();
        character 剑客 = 建角色("剑客", character.队伍.玩家, Vector3.zero);
        巨剑术_技能 巨剑术 = 装技能<巨剑术_技能>(剑客, "巨剑术");
        巨剑术.地面龟裂预制体 = 预制体("地面龟裂", typeof(SpriteRenderer));
        巨剑术.CDtime = 巨剑术.CDkey = 8f;
        Engine.Step();

        巨剑术.开始释放技能();
        Engine.Run(60 * 6);
        冷却就绪(巨剑术);
        巨剑术.开始释放技能();

        // The crack of the second cast, just laid (it fades over its 1 s from the prefab's opacity).
        SpriteRenderer 龟裂 = null;
        // Polls frame by frame for the first active crack, so its alpha is read right after it
        // appears.
        Assert.True(Engine.RunUntil(() => (龟裂 = System.Array.Find(Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None),
            r => r.name.StartsWith("地面龟裂") && r.gameObject.activeInHierarchy)) != null, 60 * 6));
        Assert.Empty(Engine.Exceptions);
        Assert.True(龟裂.color.a > 0.9f, $"a {龟裂.color.a}");
    }

    /// <summary>
    /// Four swords give four connecting lines; after two casts there are still four lines and a
    /// single finish burst, so the second cast reused the pooled ones.
    /// </summary>
    [Fact]
    public void 剑圣十四斩增强_再次施放_连线与终结粒子从池里取回不再新建()
    {
        建场景();
        character 剑客 = 建角色("剑客", character.队伍.玩家, Vector3.zero);
        剑圣十四斩_增强 十四斩 = 装技能<剑圣十四斩_增强>(剑客, "剑圣十四斩");
        十四斩.子弹 = 子弹预制体("剑");
        十四斩.子弹数量 = 4;
        十四斩.CDtime = 十四斩.CDkey = 8f;
        Engine.Step();
        // Includes inactive objects, so pooled copies put away count as well.
        List<GameObject> 名为(string 名) => new List<Transform>(Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)).FindAll(t => t.name == 名).ConvertAll(t => t.gameObject);

        十四斩.开始释放技能();
        Engine.Run(60 * 6);
        冷却就绪(十四斩);
        十四斩.开始释放技能();
        Engine.Run(30);
        // A line between each two neighbouring swords, the first cast's back from the pool and showing.
        Assert.Equal(4, 名为("能量连线").Count);
        Assert.All(名为("能量连线"), g => Assert.True(g.activeSelf && g.GetComponent<LineRenderer>().enabled));
        Engine.Run(60 * 6);

        Assert.Empty(Engine.Exceptions);
        // Still four after the second cast has played out: no new lines were created.
        Assert.Equal(4, 名为("能量连线").Count);
        Assert.Single(名为("终结粒子爆发"));
    }

    /// A death knight with 死亡之握 (its effect prefabs blank, the aura's a sprite) and a monster in its reach.
    private 死亡之握 死亡之握场景(out character 骑士)
    {
        建场景();
        骑士 = 建角色("死亡骑士", character.队伍.玩家, Vector3.zero);
        GameObject go = new GameObject("怪");
        go.transform.SetParent(场景.敌人层);
        go.transform.position = new Vector3(3, 0, 0);
        Monster 怪 = go.AddComponent<Monster>();
        怪.enabled = false;
        怪.角色队伍 = character.队伍.怪物;
        怪.类型 = character.角色类型.怪物;
        怪.true_hp = 怪.true_maxHP = 1000;
        怪.允许行为 = true;
        死亡之握 握 = 装技能<死亡之握>(骑士, "死亡之握");
        握.锁链特效预制体 = 预制体("锁链");
        握.嘲讽特效预制体 = 预制体("嘲讽");
        握.防御光环预制体 = 预制体("防御光环", typeof(SpriteRenderer));
        握.CDtime = 握.CDkey = 8f;
        Engine.Step();
        return 握;
    }

    /// <summary>
    /// After the first cast's aura is gone and the skill is disabled and enabled, the recast's aura
    /// must be the skill's own, active and drawn under the knight.
    /// </summary>
    [Fact]
    public void 死亡之握_停用后再施放_光环预制体回自己的池_不被冲击波拿走()
    {
        死亡之握 握 = 死亡之握场景(out character 骑士);
        握.开始释放技能();
        // Its 6 s of reduction, then the aura shrinks away; the skill is disabled and enabled again.
        Engine.Run(60 * 7);
        // The disable and enable come between the two casts.
        握.gameObject.SetActive(false);
        握.gameObject.SetActive(true);
        冷却就绪(握);
        握.开始释放技能();
        Engine.Run(60);

        Assert.Empty(Engine.Exceptions);
        // The aura instance sits on the knight under the default clone name.
        Transform 光环 = 骑士.transform.Find("防御光环(Clone)");
        Assert.NotNull(光环);
        Assert.True(光环.gameObject.activeSelf && 光环.GetComponent<SpriteRenderer>().enabled);
    }

    /// <summary>
    /// On the recast, the shockwave sprites under the skill object must come back visible.
    /// </summary>
    [Fact]
    public void 死亡之握_再次施放_嘲讽冲击波从池里取回仍然可见()
    {
        死亡之握 握 = 死亡之握场景(out character 骑士);
        握.开始释放技能();
        Engine.Run(60 * 2);
        冷却就绪(握);
        握.开始释放技能();

        // The pool's shockwave, back over the knight as the monster is pulled in.
        Assert.True(Engine.RunUntil(() => 握.GetComponentsInChildren<SpriteRenderer>().Length > 0, 120));
        Assert.All(握.GetComponentsInChildren<SpriteRenderer>(), r => Assert.True(r.enabled));
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Two assassins with main and off-hand daggers each hit a monster of their own; the one with
    /// five points in the dual-wield node must deal 1.3 times the other's damage.
    /// </summary>
    [Fact]
    public void 刺客双持天赋_学了双持的刺客拿着主手副手_普攻伤害加成()
    {
        // The main scene (its talent manager reads the assassin's graph).
        主场景.建造();
        // The fields 建场景 would set are filled here by hand, so the helpers work in the main scene.
        场景 = 层级.Instance;
        预制体库 = new GameObject("预制体库").transform;
        预制体库.gameObject.SetActive(false);
        Engine.Step();
        Engine.Exceptions.Clear();
        // The talent list is indexed by node position in the assassin's graph, so the node's index
        // is looked up rather than fixed.
        int 序号 = TalentGraphRuntime.LoadGraphByCareer(character.职业.刺客).nodes.FindIndex(n => n.id == "node_36_assn_dual_wield");
        // Two dual-wielding assassins, each striking a monster of her own with a basic attack; one
        // has five points in node_36_assn_dual_wield (+30% at five), as her save holds them.
        (SkillBase 普攻, character 怪) 双持刺客(string 名, float x, int 点数)
        {
            character 刺客 = 建角色(名, character.队伍.玩家, new Vector3(x, 0, 0));
            刺客.角色职业 = character.职业.刺客;
            刺客.gameObject.tag = "Player";
            刺客.true_最小物理伤害 = 刺客.true_最大物理伤害 = 100;
            // A list of 序号 + 1 zeros with the points written at 序号 after construction.
            刺客.天赋 = new List<int>(new int[序号 + 1]) { [序号] = 点数 };
            刺客.武器 = 预制体(名 + "匕首", typeof(EquipBase)).GetComponent<EquipBase>();
            刺客.副手 = 预制体(名 + "副手匕首", typeof(EquipBase)).GetComponent<EquipBase>();
            // The monster stands half a unit in front of her; the two assassins are 20 apart, so
            // neither reaches the other's monster.
            character 怪 = 站桩怪(名 + "的怪", new Vector3(x + 0.5f, 0, 0));
            刺客.目标 = 怪.gameObject;
            SkillBase 普攻 = 装技能<SkillBase>(刺客, "刺客_普攻1");
            普攻.子弹 = 预制体(名 + "_普攻1_子弹", typeof(子弹Base), typeof(CircleCollider2D));
            普攻.子弹.GetComponent<CircleCollider2D>().isTrigger = true;
            子弹Base 弹 = 普攻.子弹.GetComponent<子弹Base>();
            弹.生命周期 = 1f;
            弹.穿透 = 1;
            弹.伤害倍率 = 100;
            弹.形态 = 子弹Base.子弹形态.近战;
            return (普攻, 怪);
        }
        var 学了 = 双持刺客("学了双持", 0f, 5);
        var 没学 = 双持刺客("没学双持", 20f, 0);
        Engine.Step();

        学了.普攻.开始释放技能();
        没学.普攻.开始释放技能();
        Engine.Run(60);

        Assert.Empty(Engine.Exceptions);
        long 没学伤 = 1000 - 没学.怪.true_hp;
        Assert.True(没学伤 > 0);
        // Integer arithmetic: the untrained damage × 13 / 10.
        Assert.Equal(没学伤 * 13 / 10, 1000 - 学了.怪.true_hp);
    }

    /// <summary>
    /// A level 17 淬毒 in the combat skill slot through fifteen seconds of adventure; its poison
    /// damage must be recorded under 淬毒.
    /// </summary>
    [Fact]
    public void 淬毒_刺客的淬毒让普攻给怪物上毒_毒伤记在淬毒下()
    {
        var 见效 = new HashSet<string>();
        var 战斗 = new List<string> { "开始冒险.Click_开始冒险" };
        for (int i = 0; i < 15; i++) 战斗.Add("wait 1");
        // 淬毒 from the save at level 17: each basic attack poisons (20% + 5% a level).
        string 屏幕 = 职业开局(character.职业.刺客, new[] { ((string)null, (string)null) }, () => 记见效(见效),
            (i, 英雄) => 英雄.战技 = new 技能存档 { 技能名 = "淬毒", 技能等级 = 17 }, 战斗.ToArray());

        Assert.Contains("淬毒:伤害", 见效);
        Assert.DoesNotMatch(@"  ! (?!DllNotFoundException: Unable to load shared library 'kernel32)", 屏幕);
    }

    /// <summary>
    /// While 淬毒's buff is on her, the assassin must move exactly as fast as her companion without
    /// it.
    /// </summary>
    [Fact]
    public void 淬毒_刺客带着淬毒的增益不减移速()
    {
        // Her move speed and her companion's (no 淬毒) while 淬毒's buff is on her.
        var 移速 = new List<(float 她, float 对照)>();
        void 看移速()
        {
            if (层级.Instance == null) return;
            character[] 英雄们 = 层级.Instance.玩家层.GetComponentsInChildren<character>();
            // The hero with a combat skill is the one with 淬毒; the other is the baseline.
            character 她 = System.Array.Find(英雄们, c => c.战技 != null), 对照 = System.Array.Find(英雄们, c => c.战技 == null);
            // Samples only while the buff object 淬毒_子弹 is on her.
            if (她 != null && 对照 != null && 她.buff.Find("淬毒_子弹") != null) 移速.Add((她.true_移动速度, 对照.true_移动速度));
        }
        var 战斗 = new List<string> { "控件.Click_地图", "地图.点击演习场" };
        for (int i = 0; i < 20; i++) 战斗.Add("wait 0.5");
        string 屏幕 = 职业开局(character.职业.刺客, new[] { ((string)null, (string)null), (null, null) }, 看移速,
            (i, 英雄) => 英雄.战技 = i == 0 ? new 技能存档 { 技能名 = "淬毒", 技能等级 = 1 } : null, 战斗.ToArray());

        // At least one sample was taken, so the buff was really applied.
        Assert.NotEmpty(移速);
        Assert.All(移速, v => Assert.Equal(v.对照, v.她));
        Assert.DoesNotMatch(@"  ! (?!DllNotFoundException: Unable to load shared library 'kernel32)", 屏幕);
    }
}
