using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// The battle part's jobs: a bullet hits and deals damage (crit, dodge, armour), death, buffs,
/// waves of monsters, skill growth and damage statistics.
public class BattleTests : GameTest
{
    // ---- the scene (no scenes here: built as the main scene holds it) ----

    static void 填充(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
            if (f.FieldType == typeof(GameObject))
                f.SetValue(c, new GameObject(f.Name));
            else if (f.FieldType == typeof(Transform))
                f.SetValue(c, new GameObject(f.Name).transform);
            else if (f.FieldType == typeof(TextMeshProUGUI))
                f.SetValue(c, new GameObject(f.Name).AddComponent<TextMeshProUGUI>());
        }
    }

    /// An inactive object with T on it, its fields filled, then woken (Awake runs on activation).
    static T 造<T>(Action<T> 设置 = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        填充(c);
        设置?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    protected readonly 层级 场景;
    protected readonly GamePlay 游戏;

    public BattleTests()
    {
        场景 = 造<层级>(h => h.设置UI.AddComponent<设置UI>().显示伤害数字 = true);
        游戏 = 造<GamePlay>(g =>
        {
            g.装备层 = new GameObject("装备层");
            g.装备层.AddComponent<装备层>();
            g.套装层 = new GameObject("套装层");
            g.套装层.AddComponent<套装层>();
        });
        var 数字 = new GameObject("伤害数字");
        数字.transform.SetParent(游戏.伤害数字层);
        数字.AddComponent<伤害数字>().文本 = 数字.AddComponent<TextMeshProUGUI>();
        数字.SetActive(false);
        伤害统计工具.清空运行时统计();
        Engine.Exceptions.Clear();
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
        Assert.Equal(100, 英雄.伤害统计);
        Assert.Equal(100, 伤害统计工具.获取运行时角色总伤害(英雄));
        Assert.True(b == null, "the bullet is used up");
        Assert.Empty(Engine.Exceptions);
    }
}
