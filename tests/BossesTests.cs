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
}
