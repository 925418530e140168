using System;
using System.Collections.Generic;
using System.Reflection;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The bosses part's jobs: Steam without a client, DLC ownership, legendary bosses.
public class BossesTests : GameTest
{
    const uint 支持者包 = 增强SteamDLC检测器.支持者包DLCAppId;

    public BossesTests()
    {
        SteamStandIn.Reset();
        SteamManager.Shutdown(); // its state is static: start each test with the API closed
    }

    // ---- Steam ----

    [Fact]
    public void 没有Steam客户端时初始化失败并退避重试()
    {
        Engine.Boot(); // [RuntimeInitializeOnLoadMethod] creates the SteamManager
        Engine.Exceptions.Clear(); // 禁用日志's Windows-only FreeConsole throws here
        int 尝试 = SteamManager.初始化尝试总次数;
        Engine.Run(60 * 4);                      // the first attempt waits 3 s
        Assert.Equal(尝试 + 1, SteamManager.初始化尝试总次数);
        Assert.False(SteamManager.Initialized);
        Assert.Equal("SteamAPI.Init失败", SteamManager.最近状态摘要);
        Engine.Run(60 * 4);                      // the next one waits 5 s
        Assert.Equal(尝试 + 1, SteamManager.初始化尝试总次数);
        Engine.Run(60 * 2);
        Assert.Equal(尝试 + 2, SteamManager.初始化尝试总次数);
        Assert.False(SteamManager.IsUsable());

        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 诊断菜单重置Steam会关闭并重新连接()
    {
        SteamStandIn.ClientRunning = true;
        Assert.True(SteamManager.ForceImmediateInitialize());
        var 状态 = 增强Steam状态管理器.确保实例();

        状态.重置Steam状态();
        Assert.False(SteamManager.Initialized);  // the API was closed
        Assert.Equal("Steam API已关闭", SteamManager.最近状态摘要);
        Engine.Run(60 * 3);
        Assert.True(SteamManager.Initialized);
        Assert.True(状态.获取Steam初始化状态());
    }

    [Fact]
    public void DLC未拥有时拒绝_拥有后通过()
    {
        var 检测 = 增强SteamDLC检测器.确保实例();
        var 皮肤 = new GameObject("幻化_支持者包_魅魔").AddComponent<幻化base>();
        皮肤.幻化ID = "幻化_支持者包_魅魔";
        皮肤.需要DLC = true;
        皮肤.DLC_AppID = 支持者包;
        Assert.False(检测.验证幻化可用(皮肤));   // no Steam client

        SteamStandIn.ClientRunning = true;
        SteamManager.ForceImmediateInitialize();
        检测.主动刷新DLC状态(支持者包);
        Assert.False(检测.验证幻化可用(皮肤));   // Steam runs, the DLC is not owned

        SteamStandIn.OwnedApps.Add(支持者包);    // bought
        检测.主动刷新DLC状态(支持者包);
        Assert.True(检测.验证幻化可用(皮肤));
    }

    [Fact]
    public void 确认过的DLC在没有Steam时凭本机缓存认定()
    {
        SteamStandIn.ClientRunning = true;
        SteamStandIn.OwnedApps.Add(支持者包);
        SteamManager.ForceImmediateInitialize();
        Assert.True(增强SteamDLC检测器.确保实例().宽松检测DLC是否已购买(支持者包));
        PlayerPrefs.Save();

        // Next start without a Steam client: the ownership confirmed on this machine counts,
        // another DLC does not.
        Engine.Reset();
        SteamStandIn.Reset();
        SteamManager.Shutdown();
        var 检测 = 增强SteamDLC检测器.确保实例();
        Assert.True(检测.宽松检测DLC是否已购买(支持者包));
        Assert.False(检测.宽松检测DLC是否已购买(4539660u));
    }

    // ---- legendary bosses ----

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

    /// The dragon in extreme mode, tier 1, as the anchor sets it up for a fight.
    static 传奇BOSS_龙 极境龙()
    {
        造<层级>(h => h.设置UI.AddComponent<设置UI>());
        var go = new GameObject("大肌霸龙");
        go.SetActive(false);
        var 龙 = go.AddComponent<传奇BOSS_龙>();
        龙.角色队伍 = character.队伍.怪物;
        龙.是极境模式 = true;
        龙.极境档位 = 1;
        龙.true_maxHP = 龙.maxhp = 1000000;
        龙.true_hp = 龙.hp = 1000000;
        龙.应用极境运行时配置();
        return 龙;
    }

    [Fact]
    public void 极境传奇BOSS倒下后复活一次()
    {
        传奇BOSS_龙 龙 = 极境龙();
        Assert.Equal(1, 龙.极境复活次数上限);

        龙.true_hp = 0;
        龙.开始死亡();
        Assert.Equal(245000, 龙.true_hp);           // tier 1 refills 24.5%
        Assert.Equal(245000, 龙.hp);
        Assert.NotEqual(角色状态.死亡, 龙.状态);

        龙.true_hp = 0;
        龙.开始死亡();                               // the single revive is spent
        Assert.Equal(0, 龙.true_hp);
        Assert.Equal(1, 龙._极境已复活次数);
    }

    [Fact]
    public void 非极境传奇BOSS不复活_仍有生命时不死()
    {
        传奇BOSS_龙 龙 = 极境龙();
        龙.开始死亡();                               // still at full HP: ignored
        Assert.Equal(1000000, 龙.true_hp);
        龙.是极境模式 = false;
        龙.应用极境运行时配置();
        龙.true_hp = 0;
        龙.开始死亡();
        Assert.Equal(0, 龙.true_hp);
        Assert.Equal(0, 龙._极境已复活次数);
        Assert.True(龙.免疫秒杀与处决);
    }
}
