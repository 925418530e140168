using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using 家园系统;

/// The home (家园系统): fields, buildings, breeding, fishing and the home save, built as the scene
/// would build them and driven through the frame loop.
public class HomeTests : GameTest
{
    private GamePlay 游戏;
    private 家园管理器 家园;
    private GameObject 预制体库;

    private static GameObject 界面(string 名称, Transform 父 = null)
    {
        GameObject go = new GameObject(名称, typeof(RectTransform));
        if (父 != null) go.transform.SetParent(父, false);
        return go;
    }

    /// The main game with its resource panel, the home panel with the references the scene sets,
    /// and the slot prefabs; then one frame runs Start.
    private 家园管理器 搭建家园(params 建筑配置[] 建筑)
    {
        GameObject 主游戏 = new GameObject("GamePlay");
        主游戏.SetActive(false);
        游戏 = 主游戏.AddComponent<GamePlay>();
        游戏.伤害统计面板 = new GameObject("伤害统计面板");
        GameObject 资源对象 = new GameObject("资源");
        资源对象.SetActive(false);
        游戏.资源 = 资源对象.AddComponent<资源UI>();
        主游戏.SetActive(true);
        游戏.enabled = false;
        游戏.冒险等级 = 100;
        Engine.Exceptions.Clear();

        new GameObject("EventSystem").AddComponent<EventSystem>();
        预制体库 = new GameObject("预制体库");
        预制体库.SetActive(false);

        GameObject 根 = 界面("家园根");
        GameObject 主体 = 界面("家园管理器", 根.transform);
        主体.SetActive(false);
        家园 = 主体.AddComponent<家园管理器>();
        家园.建筑容器 = 界面("建筑容器", 主体.transform).transform;
        家园.种田容器 = 界面("种田容器", 主体.transform).transform;
        家园.海洋容器 = 界面("海洋容器", 主体.transform).transform;
        家园.海洋背景 = 界面("海洋背景", 主体.transform).AddComponent<Image>();
        家园.海洋前景 = 界面("海洋前景", 主体.transform).AddComponent<Image>();
        家园.滚动视图 = 界面("滚动视图", 主体.transform).AddComponent<ScrollRect>();
        家园.资源面板 = 界面("资源面板", 主体.transform);
        家园.情绪文本 = 界面("情绪文本", 主体.transform).AddComponent<TextMeshProUGUI>();
        家园.家园币文本 = 界面("家园币文本", 主体.transform).AddComponent<TextMeshProUGUI>();
        家园.成熟数文本 = 界面("成熟数文本", 主体.transform).AddComponent<TextMeshProUGUI>();
        foreach (string 名称 in new[] { "兑换面板", "建筑选择面板", "建筑管理面板", "植物选择面板", "捕鱼天赋面板", "海域选择面板" })
        {
            GameObject 面板 = 界面(名称, 主体.transform);
            面板.SetActive(false);
            typeof(家园管理器).GetField(名称).SetValue(家园, 面板);
        }
        家园.建筑槽预制体 = 界面("建筑槽", 预制体库.transform);
        家园.建筑槽预制体.AddComponent<Image>();
        家园.建筑槽预制体.AddComponent<建筑槽>();
        家园.种植槽预制体 = 界面("种植槽", 预制体库.transform);
        家园.种植槽预制体.AddComponent<Image>();
        家园.种植槽预制体.AddComponent<种植槽>();
        家园.鱼预制体 = 界面("鱼", 预制体库.transform);
        家园.鱼预制体.AddComponent<Image>();
        家园.鱼预制体.AddComponent<鱼行为>();
        家园.海洋容器.gameObject.AddComponent<捕鱼管理器>();
        家园.建筑槽数量 = 3;
        家园.种植槽数量 = 3;
        家园.当前版本开放种植功能 = true;
        家园.当前版本开放养殖功能 = true;
        家园.海域配置列表.Add(new 海域配置 { ID = "sea01", 名称 = "浅海", 解锁冒险等级 = 1 });
        家园.植物配置列表.Add(new 植物配置 { 名称 = "牧草", 等级 = 1 });
        家园.植物配置列表.Add(new 植物配置 { 名称 = "小麦", 等级 = 2 });
        家园.建筑配置列表.AddRange(建筑);
        主体.SetActive(true);
        Engine.Step();
        return 家园;
    }

    private 种植槽[] 种植槽们() => 家园.种田容器.GetComponentsInChildren<种植槽>();

    private static void 点击(Component 目标) => EventSystem.current.Click(目标.gameObject);

    [Fact]
    public void 开垦种植长成后收获进家园背包()
    {
        搭建家园();
        Assert.Empty(Engine.Exceptions);
        种植槽 槽 = 种植槽们()[0];
        Assert.Equal(种植槽状态枚举.未开垦, 槽.当前状态);
        游戏.钻石 = 1000000;
        游戏.金币 = 1000000;

        点击(槽);
        Assert.Equal(种植槽状态枚举.空闲, 槽.当前状态);
        Assert.True(游戏.钻石 < 1000000);

        Assert.True(家园.尝试种植到槽位(槽, 1));
        Assert.Equal(种植槽状态枚举.生长中, 槽.当前状态);
        Assert.Equal(1000000 - 167, 游戏.金币);

        家园.粪便加速随机种植槽();
        Engine.Run(70);
        Assert.Equal(种植槽状态枚举.成熟, 槽.当前状态);

        Engine.Run(10);
        点击(槽);
        Assert.Equal(种植槽状态枚举.空闲, 槽.当前状态);
        Assert.True(家园.存档数据.背包数据.果实数量[(int)果实类型.牧草果] > 0);
        Assert.Equal(1, 家园.存档数据.熟练度);
        Assert.Empty(Engine.Exceptions);
    }

    private static 建筑配置 矿场() => new 建筑配置
    {
        ID = "Mine", 名称 = "矿场", 类型 = 建筑类型枚举.产出, 产出类型 = 建筑产出类型.金币,
        整数增益or产出 = 100, 升级_整数增益or产出 = 50, 产出间隔时间 = 1,
        修建金币 = 500, 修建木材数量 = 10, 升级金币 = 1000, 升级木材数量 = 20
    };

    private 建筑槽[] 建筑槽们() => 家园.建筑容器.GetComponentsInChildren<建筑槽>();

    [Fact]
    public void 开垦修建升级后入驻角色按间隔产出()
    {
        建筑配置 配置 = 矿场();
        搭建家园(配置);
        游戏.金币 = 100000;
        游戏.资源.树枝 = 100;
        建筑槽 槽 = 建筑槽们()[0];

        点击(槽);
        Assert.Equal(建筑状态枚举.未修建, 槽.当前状态);
        Assert.Equal(100000 - 2000, 游戏.金币);
        Engine.Run(10);
        点击(槽);
        Assert.True(家园.建筑选择面板.activeSelf);

        家园.修建建筑(槽, 配置);
        家园.升级建筑(槽);
        Assert.Equal(建筑状态枚举.已修建, 槽.当前状态);
        Assert.Equal(2, 槽.等级);
        Assert.Equal(100000 - 2000 - 500 - 1000, 游戏.金币);
        Assert.Equal(70, 游戏.资源.树枝);

        long 产出前 = 游戏.金币;
        Engine.Run(600);
        Assert.Equal(产出前, 游戏.金币);
        槽.入驻角色[0] = "1";
        Engine.RunUntil(() => 游戏.金币 > 产出前, 4000);
        Assert.Equal(产出前 + 150, 游戏.金币);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 家园存档写入后重新读出田地与建筑()
    {
        建筑配置 配置 = 矿场();
        搭建家园(配置);
        游戏.金币 = 100000;
        游戏.钻石 = 100000;
        游戏.资源.树枝 = 100;
        家园.尝试开垦建筑(建筑槽们()[1]);
        家园.修建建筑(建筑槽们()[1], 配置);
        家园.尝试开垦种植槽(种植槽们()[2]);
        家园.尝试种植到槽位(种植槽们()[2], 2);
        家园.存档数据.背包数据.果实数量[(int)果实类型.小麦果] = 7;

        家园.同步存档数据到内存();
        ES3File 文件 = new ES3File(true);
        家园.写入ES3File(文件);
        文件.Sync();

        Engine.Reset();
        搭建家园(配置);
        Assert.Equal(建筑状态枚举.未开垦, 建筑槽们()[0].当前状态);
        Assert.Equal(建筑状态枚举.已修建, 建筑槽们()[1].当前状态);
        Assert.Equal("Mine", 建筑槽们()[1].建筑ID);
        Assert.Equal(种植槽状态枚举.生长中, 种植槽们()[2].当前状态);
        Assert.Equal(2, 种植槽们()[2].植物等级);
        Assert.Equal(7, 家园.存档数据.背包数据.果实数量[(int)果实类型.小麦果]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 成年动物按间隔把产物放进家园背包()
    {
        搭建家园();
        Engine.Step();
        养殖管理器 养殖 = 家园.GetComponent<养殖管理器>();
        动物配置 配置 = 养殖.获取动物配置(动物类型.gui);
        double 现在 = 家园工具.当前时间戳();
        家园.存档数据.养殖数据.动物列表.Add(new 动物存档
        {
            唯一ID = "牛1", 类型 = 动物类型.gui, 阶段 = 动物阶段.成年, 出生时间戳 = 现在 - 90000,
            上次产物时间戳 = 现在 - 配置.成年产物间隔秒 - 5, 上次饥饿更新时间戳 = 现在,
            上次水消耗时间戳 = 现在, 上次心情更新时间戳 = 现在
        });
        int 产物 = (int)配置.产物类型;

        Engine.Run(3);
        Assert.Equal(配置.单次产物数量, 家园.存档数据.背包数据.动物产物数量[产物]);
        Engine.Run(60);
        Assert.Equal(配置.单次产物数量, 家园.存档数据.背包数据.动物产物数量[产物]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void 点鱼直到捕获换成家园币()
    {
        搭建家园();
        家园.显示家园();
        Engine.Run(120);
        捕鱼管理器 渔场 = 捕鱼管理器.Instance;
        Assert.NotNull(渔场);
        鱼行为[] 鱼群 = 家园.海洋容器.GetComponentsInChildren<鱼行为>();
        Assert.NotEmpty(鱼群);

        for (int i = 0; i < 200 && 家园.存档数据.捕鱼数据.总捕获数 == 0; i++)
        {
            鱼行为 鱼 = 家园.海洋容器.GetComponentsInChildren<鱼行为>().FirstOrDefault(x => !x.已死亡);
            if (鱼 != null) 点击(鱼);
            Engine.Run(10);
        }
        Assert.True(家园.存档数据.捕鱼数据.总捕获数 > 0);
        Assert.True(家园.存档数据.家园币 > 0);
        Assert.Empty(Engine.Exceptions);
    }
}
