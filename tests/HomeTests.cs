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
    private 家园管理器 搭建家园(int 冒险等级 = 100)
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
        游戏.冒险等级 = 冒险等级;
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
        家园.建筑槽数量 = 3;
        家园.种植槽数量 = 3;
        家园.当前版本开放种植功能 = true;
        家园.当前版本开放养殖功能 = true;
        家园.植物配置列表.Add(new 植物配置 { 名称 = "牧草", 等级 = 1 });
        家园.植物配置列表.Add(new 植物配置 { 名称 = "小麦", 等级 = 2 });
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
}
