using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// The flow part's jobs: saving, the title, maps, recruiting, the team, class change, the shop,
/// quests, blessings, settings, game speed, quitting.
public class FlowTests : GameTest
{
    // ---- the scene the jobs need (there are no scenes here: the objects are built as the scene
    // would have them, each unset GameObject / Transform / text field pointing at a fresh object) ----

    private static void 填充(Component c)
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
    private static T 造<T>(Action<T> 设置 = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        填充(c);
        设置?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// The hub (层级) and GamePlay, as the main scene holds them.
    private GamePlay 造游戏()
    {
        造<层级>();
        GamePlay gp = 造<GamePlay>();
        Engine.Exceptions.Clear();
        return gp;
    }

    // ---- game speed ----

    [Fact]
    public void 速度按钮_按一到三倍循环并改TimeScale()
    {
        GamePlay gp = 造游戏();
        gp.冒险等级 = 100;
        控件 k = 造<控件>();
        float 基础步长 = Time.fixedDeltaTime;

        k.Click_速度按钮();
        Assert.Equal(2f, Time.timeScale);
        Assert.Equal(基础步长 * 2f, Time.fixedDeltaTime, 5);
        float t0 = Time.time;
        Engine.Step();
        Assert.Equal(Engine.FrameStep * 2f, Time.time - t0, 4);

        k.Click_速度按钮();
        Assert.Equal(3f, Time.timeScale);
        k.Click_速度按钮();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(基础步长, Time.fixedDeltaTime, 5);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 速度按钮_冒险等级不足100时不变()
    {
        GamePlay gp = 造游戏();
        gp.冒险等级 = 99;
        控件 k = 造<控件>();
        k.Click_速度按钮();
        Assert.Equal(1f, Time.timeScale);
        gp.作弊版 = true;
        k.Click_速度按钮();
        Assert.Equal(2f, Time.timeScale);
    }

    // ---- shop ----

    private 商店商品格 造商品(Action<商店商品配置> 设置)
    {
        var cfg = ScriptableObject.CreateInstance<商店商品配置>();
        cfg.name = "测试商品";
        设置(cfg);
        商店商品格 格 = 造<商店商品格>();
        格.初始化(cfg, null);
        return 格;
    }

    [Fact]
    public void 商店_金币买钻石礼包扣金币加钻石()
    {
        GamePlay gp = 造游戏();
        gp.金币 = 1000;
        商店商品格 格 = 造商品(c => { c.是钻石礼包 = true; c.获得钻石数 = 50; c.金币价格 = 300; });

        格.click_购买();

        Assert.Equal(700, gp.金币);
        Assert.Equal(50, gp.钻石);
        Assert.Equal(gp.获取金币显示文本(), 层级.Instance.金币金额.text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 商店_余额不足与限购用尽时不成交()
    {
        GamePlay gp = 造游戏();
        gp.钻石 = 10;
        商店商品格 贵 = 造商品(c => { c.是钻石礼包 = true; c.获得钻石数 = 5; c.钻石价格 = 11; });
        贵.click_购买();
        Assert.Equal(10, gp.钻石);

        gp.金币 = 1000;
        商店商品格 限购 = 造商品(c => { c.是钻石礼包 = true; c.获得钻石数 = 1; c.金币价格 = 100; c.每日限购次数 = 2; });
        限购.click_购买();
        限购.click_购买();
        限购.click_购买();
        Assert.Equal(800, gp.金币);
        Assert.Equal(12, gp.钻石);
    }
}
