using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// The single skills: each cast through SkillBase.开始释放技能 as the character's loop calls it.
public class SkillsTests : GameTest
{
    private 层级 场景;
    private Transform 预制体库;

    private void 建场景()
    {
        场景 = new GameObject("层级").AddComponent<层级>();
        // The settings panel is closed (inactive): skills only read its scene scale.
        场景.设置UI = new GameObject("设置UI");
        场景.设置UI.SetActive(false);
        场景.设置UI.AddComponent<设置UI>();
        场景.子弹层 = new GameObject("子弹层").transform;
        场景.玩家层 = new GameObject("玩家层").transform;
        场景.敌人层 = new GameObject("敌人层").transform;
        // Prefabs sit under an inactive holder, as assets that are not in the scene.
        GameObject 库 = new GameObject("预制体库");
        库.SetActive(false);
        预制体库 = 库.transform;
    }

    private character 建角色(string 名, character.队伍 队伍, Vector3 位置)
    {
        GameObject go = new GameObject(名);
        go.transform.SetParent(队伍 == character.队伍.玩家 ? 场景.玩家层 : 场景.敌人层);
        go.transform.position = 位置;
        character 角色 = go.AddComponent<character>();
        // The character's own loop (movement, AI, gear) is the battle part's; here it holds the stats.
        角色.enabled = false;
        角色.角色队伍 = 队伍;
        角色.类型 = 队伍 == character.队伍.玩家 ? character.角色类型.玩家 : character.角色类型.怪物;
        角色.true_hp = 1000; 角色.true_maxHP = 1000;
        角色.true_mp = 500; 角色.true_maxMP = 500;
        角色.技能表 = new GameObject("技能表").transform;
        角色.技能表.SetParent(go.transform);
        角色.buff = new GameObject("buff").transform;
        角色.buff.SetParent(go.transform);
        return 角色;
    }

    private T 装技能<T>(character 角色, string 技能名) where T : SkillBase
    {
        GameObject go = new GameObject(技能名);
        go.transform.SetParent(角色.技能表);
        T 技能 = go.AddComponent<T>();
        技能.技能名 = 技能名;
        技能.等待释放子弹时间 = 0.1f;
        return 技能;
    }

    private GameObject 子弹预制体(string 名)
    {
        GameObject go = new GameObject(名);
        go.transform.SetParent(预制体库);
        go.AddComponent<子弹Base>().生命周期 = 10f;
        return go;
    }

    private List<子弹Base> 场上子弹()
    {
        List<子弹Base> 结果 = new List<子弹Base>();
        foreach (子弹Base b in Object.FindObjectsByType<子弹Base>(FindObjectsSortMode.None))
        {
            if (b.gameObject.activeInHierarchy) 结果.Add(b);
        }
        return 结果;
    }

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
        Engine.Step();

        火球.开始释放技能();
        Engine.Run(30);

        Assert.Empty(Engine.Exceptions);
        List<子弹Base> 子弹 = 场上子弹();
        Assert.Equal(2, 子弹.Count);
        Assert.All(子弹, b => Assert.Same(火球, b.父技能));
        Assert.True(火球.CDkey < 火球.CDtime);
    }
}
