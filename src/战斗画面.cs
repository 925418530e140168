/*
 * Runs the battle screen: it keeps per-scene progress, enters a scene and tears it back down.
 * Progress is stored as lists of floor, wave and highest-floor values, one set per scene, indexed
 * by difficulty 0 to 5, and the 安全 accessors pad a list with 1s before reading or writing it. 进入场景
 * resets the party, clears the layers, shows the scene node whose name matches the enum and starts
 * 空降场景, which plays music, restores the layout, waits a frame and then calls 空降队友 to drop the
 * party in. 开始进入战斗 later wakes the characters across several frames and starts spawning. Both
 * coroutine handles live in fields so that 取消进入场景流程 can stop them, and a title-state guard on the
 * entry points cancels the whole flow while a new save is being created.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour that holds every scene's progress lists, so the records are kept as long as this
/// component exists. The entry and teardown routines all act on the shared layer transforms of
/// 层级.Instance.
/// </summary>
public class 战斗画面 : MonoBehaviour
{
    /// <summary>
    /// Inspector reference used by the cancel and cleanup routines, which null-check it. The
    /// scene-entry path reads the static 层级.Instance instead.
    /// </summary>
    public 层级 层级;
    public GameObject 开始冒险UI;
    /// <summary>
    /// Written both by 进入场景 and 空降队友, and read by 显示进入场景UI to build the floor text.
    /// </summary>
    public int 当前层数 = 1;
    public int 当前场景难度 = 1;
    public enum 状态
    {
        全体战斗,
        全体休息,
        暂停对话
    };
    public 状态 游戏状态;
    /// <summary>
    /// Each member's ToString() name must equal the name of a child node under 场景层, because 进入场景
    /// finds the scene to show by comparing those names. Renaming a member without renaming its
    /// node means no scene is found.
    /// </summary>
    public enum 场景
    {
        精灵之森,
        旧镇,
        女妖花园,
        黄昏庭院,
        血族古堡,
        北涯雪山,
        荒蛮草原,
        永夜暗泽,
        闹鬼农场,
        绿洲镇,
        孢子祖地,
        天神塔遗迹,
        远古竞技场,
        规则神殿,
        古神墓地,
        创世塔,
        伊甸园,
        镜世界,
        南天门,
        花果山,
        彩虹桥,
        阿斯加德
    };

    //可以在Unity端设置场景
    public 场景 当前场景;

    public Transform 当前场景层;

    /// <summary>
    /// The per-scene drop tables. In builds whose 版本 is not 正式, Start replaces their contents with
    /// entries from DEMO掉率表.
    /// </summary>
    public List<GameObject> 精灵之森掉落;
    public List<GameObject> 旧镇掉落;
    public List<GameObject> 女妖花园掉落;
    public List<GameObject> 黄昏庭院掉落;
    public List<GameObject> 血族古堡掉落;
    public List<GameObject> 北涯雪山掉落;
    public List<GameObject> 荒蛮草原掉落;
    public List<GameObject> 永夜暗泽掉落;
    public List<GameObject> 闹鬼农场掉落;
    public List<GameObject> 绿洲镇掉落;
    public List<GameObject> 孢子祖地掉落;
    public List<GameObject> 天神塔遗迹掉落;
    public List<GameObject> 远古竞技场掉落;

    public TextMeshProUGUI 场景文本;

    /// <summary>
    /// Must hold at least 10 entries, because Start reads indices up to 9.
    /// </summary>
    public List<GameObject> DEMO掉率表;

    public int 古神墓地当前Boss索引 = 0; // 0=迦不罗, 1=布鲁图, 2=甘菊, 3=忍冬, 4=萤雪, 5=金丝桃, 6=吊兰, 7=枸杞, 8=角豆, 9=月桂

    public 装备掉率配置 掉落管理;

    public Transform 主UI;

    /// <summary>
    /// Handles of the running drop-in and battle-start coroutines. Restarting a flow stops the old
    /// one first, and each coroutine sets its own handle to null when it finishes.
    /// </summary>
    private Coroutine _空降场景协程;
    private Coroutine _开始进入战斗协程;

    /// <summary>
    /// Fills the progress lists first, then starts the codex prewarm and, outside the 正式 version,
    /// rebuilds the drop tables.
    /// </summary>
    void Start()
    {
        //初始化
        初始化记录数组();
        // The empty catch keeps a failing prewarm from aborting the rest of Start.
        try { 图鉴UI.请求后台预热图鉴数据(); } catch { }

        //演示版测试：这里设置每个地图的掉落表
        //Demo可以正常显示怪掉落的装备
        if (GamePlay.Instance.版本 != GamePlay.游戏版本.正式)
        {
            // A count of 9 or less means there are fewer than 10 entries, so index 9 would be out
            // of range. In that case the demo setup is skipped and the inspector drop tables are
            // kept as they are.
            if (DEMO掉率表 == null || DEMO掉率表.Count <= 9)
            {
                Debug.LogWarning("[战斗画面] DEMO掉率表未正确配置（需要至少10个条目），已跳过DEMO掉落初始化。");
            }
            else
            {
                // Each table is cleared, or created if null, so that it afterwards holds only the
                // demo entries added below.
                if (精灵之森掉落 != null) 精灵之森掉落.Clear(); else 精灵之森掉落 = new List<GameObject>();
                if (旧镇掉落 != null) 旧镇掉落.Clear(); else 旧镇掉落 = new List<GameObject>();
                if (女妖花园掉落 != null) 女妖花园掉落.Clear(); else 女妖花园掉落 = new List<GameObject>();
                if (黄昏庭院掉落 != null) 黄昏庭院掉落.Clear(); else 黄昏庭院掉落 = new List<GameObject>();
                if (血族古堡掉落 != null) 血族古堡掉落.Clear(); else 血族古堡掉落 = new List<GameObject>();
                if (北涯雪山掉落 != null) 北涯雪山掉落.Clear(); else 北涯雪山掉落 = new List<GameObject>();
                if (荒蛮草原掉落 != null) 荒蛮草原掉落.Clear(); else 荒蛮草原掉落 = new List<GameObject>();
                if (永夜暗泽掉落 != null) 永夜暗泽掉落.Clear(); else 永夜暗泽掉落 = new List<GameObject>();
                if (闹鬼农场掉落 != null) 闹鬼农场掉落.Clear(); else 闹鬼农场掉落 = new List<GameObject>();
                if (绿洲镇掉落 != null) 绿洲镇掉落.Clear(); else 绿洲镇掉落 = new List<GameObject>();
                if (孢子祖地掉落 != null) 孢子祖地掉落.Clear(); else 孢子祖地掉落 = new List<GameObject>();
                if (天神塔遗迹掉落 != null) 天神塔遗迹掉落.Clear(); else 天神塔遗迹掉落 = new List<GameObject>();
                if (远古竞技场掉落 != null) 远古竞技场掉落.Clear(); else 远古竞技场掉落 = new List<GameObject>();

                // Entries 0 to 5 go to the first five scenes, and 黄昏庭院 receives both 3 and 4.
                精灵之森掉落.Add(DEMO掉率表[0]);
                旧镇掉落.Add(DEMO掉率表[1]);
                女妖花园掉落.Add(DEMO掉率表[2]);
                黄昏庭院掉落.Add(DEMO掉率表[3]);
                黄昏庭院掉落.Add(DEMO掉率表[4]);
                血族古堡掉落.Add(DEMO掉率表[5]);

                // Entries 7 and 8 go to two scenes, and entry 9 is then appended to all thirteen
                // drop tables. 精灵之森, for example, ends up holding entries 0, 7 and 9.
                精灵之森掉落.Add(DEMO掉率表[7]);
                旧镇掉落.Add(DEMO掉率表[8]);
                女妖花园掉落.Add(DEMO掉率表[9]);
                黄昏庭院掉落.Add(DEMO掉率表[9]);
                旧镇掉落.Add(DEMO掉率表[9]);
                血族古堡掉落.Add(DEMO掉率表[9]);
                精灵之森掉落.Add(DEMO掉率表[9]);
                北涯雪山掉落.Add(DEMO掉率表[9]);
                荒蛮草原掉落.Add(DEMO掉率表[9]);
                永夜暗泽掉落.Add(DEMO掉率表[9]);
                闹鬼农场掉落.Add(DEMO掉率表[9]);
                绿洲镇掉落.Add(DEMO掉率表[9]);
                孢子祖地掉落.Add(DEMO掉率表[9]);
                天神塔遗迹掉落.Add(DEMO掉率表[9]);
                远古竞技场掉落.Add(DEMO掉率表[9]);
            }
        }
    }

    /// <summary>
    /// Each of the six passes appends one 1 to every floor, wave and highest-floor list, so each
    /// list holds six entries for difficulty indices 0 to 5. It appends rather than replaces, so a
    /// second call would leave every list with 12 entries.
    /// </summary>
    private void 初始化记录数组()
    {
        for (int i = 0; i < 6; i++)
        {
            精灵之森层数记录.Add(1);
            精灵之森波次记录.Add(1);
            旧镇层数记录.Add(1);
            旧镇波次记录.Add(1);
            女妖花园层数记录.Add(1);
            女妖花园波次记录.Add(1);
            黄昏庭院层数记录.Add(1);
            黄昏庭院波次记录.Add(1);
            血族古堡层数记录.Add(1);
            血族古堡波次记录.Add(1);
            北涯雪山层数记录.Add(1);
            北涯雪山波次记录.Add(1);
            荒蛮草原层数记录.Add(1);
            荒蛮草原波次记录.Add(1);
            永夜暗泽层数记录.Add(1);
            永夜暗泽波次记录.Add(1);
            闹鬼农场层数记录.Add(1);
            闹鬼农场波次记录.Add(1);
            绿洲镇层数记录.Add(1);
            绿洲镇波次记录.Add(1);
            孢子祖地层数记录.Add(1);
            孢子祖地波次记录.Add(1);
            天神塔遗迹层数记录.Add(1);
            天神塔遗迹波次记录.Add(1);
            远古竞技场层数记录.Add(1);
            远古竞技场波次记录.Add(1);
            创世塔层数记录.Add(1);
            创世塔波次记录.Add(1);
            规则神殿层数记录.Add(1);
            规则神殿波次记录.Add(1);
            古神墓地层数记录.Add(1);
            古神墓地波次记录.Add(1);
            伊甸园层数记录.Add(1);
            伊甸园波次记录.Add(1);
            镜世界层数记录.Add(1);
            镜世界波次记录.Add(1);
            南天门层数记录.Add(1);
            南天门波次记录.Add(1);
            花果山层数记录.Add(1);
            花果山波次记录.Add(1);
            彩虹桥层数记录.Add(1);
            彩虹桥波次记录.Add(1);
            阿斯加德层数记录.Add(1);
            阿斯加德波次记录.Add(1);

            // 初始化最高层数列表
            精灵之森最高层数.Add(1);
            旧镇最高层数.Add(1);
            女妖花园最高层数.Add(1);
            黄昏庭院最高层数.Add(1);
            血族古堡最高层数.Add(1);
            北涯雪山最高层数.Add(1);
            荒蛮草原最高层数.Add(1);
            永夜暗泽最高层数.Add(1);
            闹鬼农场最高层数.Add(1);
            绿洲镇最高层数.Add(1);
            孢子祖地最高层数.Add(1);
            天神塔遗迹最高层数.Add(1);
            远古竞技场最高层数.Add(1);
            创世塔最高层数.Add(1);
            规则神殿最高层数.Add(1);
            古神墓地最高层数.Add(1);
            伊甸园最高层数.Add(1);
            镜世界最高层数.Add(1);
            南天门最高层数.Add(1);
            花果山最高层数.Add(1);
            彩虹桥最高层数.Add(1);
            阿斯加德最高层数.Add(1);
        }
    }

    /// <summary>
    /// Unlike 初始化记录数组, this clears each list first, so every list ends with exactly six 1s whatever
    /// it held before.
    /// </summary>
    public void 重置全部地图进度()
    {
        void 重置列表(List<int> 列表)
        {
            列表.Clear();
            for (int i = 0; i < 6; i++)
            {
                列表.Add(1);
            }
        }

        void 重置双列表(List<int> a, List<int> b)
        {
            重置列表(a);
            重置列表(b);
        }

        重置双列表(精灵之森层数记录, 精灵之森波次记录);
        重置双列表(旧镇层数记录, 旧镇波次记录);
        重置双列表(女妖花园层数记录, 女妖花园波次记录);
        重置双列表(黄昏庭院层数记录, 黄昏庭院波次记录);
        重置双列表(血族古堡层数记录, 血族古堡波次记录);
        重置双列表(北涯雪山层数记录, 北涯雪山波次记录);
        重置双列表(荒蛮草原层数记录, 荒蛮草原波次记录);
        重置双列表(永夜暗泽层数记录, 永夜暗泽波次记录);
        重置双列表(闹鬼农场层数记录, 闹鬼农场波次记录);
        重置双列表(绿洲镇层数记录, 绿洲镇波次记录);
        重置双列表(孢子祖地层数记录, 孢子祖地波次记录);
        重置双列表(天神塔遗迹层数记录, 天神塔遗迹波次记录);
        重置双列表(远古竞技场层数记录, 远古竞技场波次记录);
        重置双列表(创世塔层数记录, 创世塔波次记录);
        重置双列表(规则神殿层数记录, 规则神殿波次记录);
        重置双列表(古神墓地层数记录, 古神墓地波次记录);
        重置双列表(伊甸园层数记录, 伊甸园波次记录);
        重置双列表(镜世界层数记录, 镜世界波次记录);
        重置双列表(南天门层数记录, 南天门波次记录);
        重置双列表(花果山层数记录, 花果山波次记录);
        重置双列表(彩虹桥层数记录, 彩虹桥波次记录);
        重置双列表(阿斯加德层数记录, 阿斯加德波次记录);

        重置列表(精灵之森最高层数);
        重置列表(旧镇最高层数);
        重置列表(女妖花园最高层数);
        重置列表(黄昏庭院最高层数);
        重置列表(血族古堡最高层数);
        重置列表(北涯雪山最高层数);
        重置列表(荒蛮草原最高层数);
        重置列表(永夜暗泽最高层数);
        重置列表(闹鬼农场最高层数);
        重置列表(绿洲镇最高层数);
        重置列表(孢子祖地最高层数);
        重置列表(天神塔遗迹最高层数);
        重置列表(远古竞技场最高层数);
        重置列表(创世塔最高层数);
        重置列表(规则神殿最高层数);
        重置列表(古神墓地最高层数);
        重置列表(伊甸园最高层数);
        重置列表(镜世界最高层数);
        重置列表(南天门最高层数);
        重置列表(花果山最高层数);
        重置列表(彩虹桥最高层数);
        重置列表(阿斯加德最高层数);
    }

    /// <summary>
    /// Picks the scene's floor list, pads it with 1s up to the requested index and returns the
    /// stored value. For example, with six entries and index 7, two 1s are appended and 1 is
    /// returned. A value outside the enum returns 1 and touches nothing. A negative index is not
    /// padded and the indexer throws, so callers must pass a value of 0 or more.
    /// </summary>
    public int 安全获取层数记录(场景 场景类型, int 难度索引)
    {
        List<int> 列表 = null;
        switch (场景类型)
        {
            case 场景.精灵之森: 列表 = 精灵之森层数记录; break;
            case 场景.旧镇: 列表 = 旧镇层数记录; break;
            case 场景.女妖花园: 列表 = 女妖花园层数记录; break;
            case 场景.黄昏庭院: 列表 = 黄昏庭院层数记录; break;
            case 场景.血族古堡: 列表 = 血族古堡层数记录; break;
            case 场景.北涯雪山: 列表 = 北涯雪山层数记录; break;
            case 场景.荒蛮草原: 列表 = 荒蛮草原层数记录; break;
            case 场景.永夜暗泽: 列表 = 永夜暗泽层数记录; break;
            case 场景.闹鬼农场: 列表 = 闹鬼农场层数记录; break;
            case 场景.绿洲镇: 列表 = 绿洲镇层数记录; break;
            case 场景.孢子祖地: 列表 = 孢子祖地层数记录; break;
            case 场景.天神塔遗迹: 列表 = 天神塔遗迹层数记录; break;
            case 场景.远古竞技场: 列表 = 远古竞技场层数记录; break;
            case 场景.创世塔: 列表 = 创世塔层数记录; break;
            case 场景.规则神殿: 列表 = 规则神殿层数记录; break;
            case 场景.古神墓地: 列表 = 古神墓地层数记录; break;
            case 场景.伊甸园: 列表 = 伊甸园层数记录; break;
            case 场景.镜世界: 列表 = 镜世界层数记录; break;
            case 场景.南天门: 列表 = 南天门层数记录; break;
            case 场景.花果山: 列表 = 花果山层数记录; break;
            case 场景.彩虹桥: 列表 = 彩虹桥层数记录; break;
            case 场景.阿斯加德: 列表 = 阿斯加德层数记录; break;
        }
        if (列表 == null) return 1;
        while (列表.Count <= 难度索引) 列表.Add(1);
        return 列表[难度索引];
    }

    /// <summary>
    /// Same lookup and padding as the getter, then an unconditional write. Unlike 安全设置最高层数, it
    /// sends no tutorial notification.
    /// </summary>
    public void 安全设置层数记录(场景 场景类型, int 难度索引, int 值)
    {
        List<int> 列表 = null;
        switch (场景类型)
        {
            case 场景.精灵之森: 列表 = 精灵之森层数记录; break;
            case 场景.旧镇: 列表 = 旧镇层数记录; break;
            case 场景.女妖花园: 列表 = 女妖花园层数记录; break;
            case 场景.黄昏庭院: 列表 = 黄昏庭院层数记录; break;
            case 场景.血族古堡: 列表 = 血族古堡层数记录; break;
            case 场景.北涯雪山: 列表 = 北涯雪山层数记录; break;
            case 场景.荒蛮草原: 列表 = 荒蛮草原层数记录; break;
            case 场景.永夜暗泽: 列表 = 永夜暗泽层数记录; break;
            case 场景.闹鬼农场: 列表 = 闹鬼农场层数记录; break;
            case 场景.绿洲镇: 列表 = 绿洲镇层数记录; break;
            case 场景.孢子祖地: 列表 = 孢子祖地层数记录; break;
            case 场景.天神塔遗迹: 列表 = 天神塔遗迹层数记录; break;
            case 场景.远古竞技场: 列表 = 远古竞技场层数记录; break;
            case 场景.创世塔: 列表 = 创世塔层数记录; break;
            case 场景.规则神殿: 列表 = 规则神殿层数记录; break;
            case 场景.古神墓地: 列表 = 古神墓地层数记录; break;
            case 场景.伊甸园: 列表 = 伊甸园层数记录; break;
            case 场景.镜世界: 列表 = 镜世界层数记录; break;
            case 场景.南天门: 列表 = 南天门层数记录; break;
            case 场景.花果山: 列表 = 花果山层数记录; break;
            case 场景.彩虹桥: 列表 = 彩虹桥层数记录; break;
            case 场景.阿斯加德: 列表 = 阿斯加德层数记录; break;
        }
        if (列表 == null) return;
        while (列表.Count <= 难度索引) 列表.Add(1);
        列表[难度索引] = 值;
    }

    /// <summary>
    /// Wave counterpart of 安全设置层数记录, with the same padding and write rules.
    /// </summary>
    public void 安全设置波次记录(场景 场景类型, int 难度索引, int 值)
    {
        List<int> 列表 = null;
        switch (场景类型)
        {
            case 场景.精灵之森: 列表 = 精灵之森波次记录; break;
            case 场景.旧镇: 列表 = 旧镇波次记录; break;
            case 场景.女妖花园: 列表 = 女妖花园波次记录; break;
            case 场景.黄昏庭院: 列表 = 黄昏庭院波次记录; break;
            case 场景.血族古堡: 列表 = 血族古堡波次记录; break;
            case 场景.北涯雪山: 列表 = 北涯雪山波次记录; break;
            case 场景.荒蛮草原: 列表 = 荒蛮草原波次记录; break;
            case 场景.永夜暗泽: 列表 = 永夜暗泽波次记录; break;
            case 场景.闹鬼农场: 列表 = 闹鬼农场波次记录; break;
            case 场景.绿洲镇: 列表 = 绿洲镇波次记录; break;
            case 场景.孢子祖地: 列表 = 孢子祖地波次记录; break;
            case 场景.天神塔遗迹: 列表 = 天神塔遗迹波次记录; break;
            case 场景.远古竞技场: 列表 = 远古竞技场波次记录; break;
            case 场景.创世塔: 列表 = 创世塔波次记录; break;
            case 场景.规则神殿: 列表 = 规则神殿波次记录; break;
            case 场景.古神墓地: 列表 = 古神墓地波次记录; break;
            case 场景.伊甸园: 列表 = 伊甸园波次记录; break;
            case 场景.镜世界: 列表 = 镜世界波次记录; break;
            case 场景.南天门: 列表 = 南天门波次记录; break;
            case 场景.花果山: 列表 = 花果山波次记录; break;
            case 场景.彩虹桥: 列表 = 彩虹桥波次记录; break;
            case 场景.阿斯加德: 列表 = 阿斯加德波次记录; break;
        }
        if (列表 == null) return;
        while (列表.Count <= 难度索引) 列表.Add(1);
        列表[难度索引] = 值;
    }

    /// <summary>
    /// Each help button plays the UI click sound and then opens its guide page in the system
    /// browser through Application.OpenURL.
    /// </summary>
    public void Click_佣兵面板介绍() { 声音.Instance.播放UI按钮(); Application.OpenURL("https://www.gamersky.com/handbook/202508/2003426.shtml"); }
    public void Click_赐福介绍() { 声音.Instance.播放UI按钮(); Application.OpenURL("https://www.gamersky.com/handbook/202508/2003528.shtml"); }
    public void Click_仓库界面介绍() { 声音.Instance.播放UI按钮(); Application.OpenURL("https://www.gamersky.com/handbook/202508/2003578.shtml"); }
    public void Click_招募介绍() { 声音.Instance.播放UI按钮(); Application.OpenURL("https://www.gamersky.com/handbook/202508/2003598.shtml"); }
    public void Click_副本介绍() { 声音.Instance.播放UI按钮(); Application.OpenURL("https://www.gamersky.com/handbook/202508/2003537.shtml"); }
    public void Click_转职介绍() { 声音.Instance.播放UI按钮(); Application.OpenURL("https://www.gamersky.com/handbook/202508/2003735.shtml"); }
    public void Click_冒险等级介绍() { 声音.Instance.播放UI按钮(); Application.OpenURL("https://www.gamersky.com/handbook/202508/2003520.shtml"); }

    // 获取场景的最高层数列表
    private List<int> 获取最高层数列表(场景 场景类型)
    {
        // Returns the stored field itself, not a copy, so the callers below change the saved
        // record directly. It returns null for any value with no case.
        switch (场景类型)
        {
            case 场景.精灵之森: return 精灵之森最高层数;
            case 场景.旧镇: return 旧镇最高层数;
            case 场景.女妖花园: return 女妖花园最高层数;
            case 场景.黄昏庭院: return 黄昏庭院最高层数;
            case 场景.血族古堡: return 血族古堡最高层数;
            case 场景.北涯雪山: return 北涯雪山最高层数;
            case 场景.荒蛮草原: return 荒蛮草原最高层数;
            case 场景.永夜暗泽: return 永夜暗泽最高层数;
            case 场景.闹鬼农场: return 闹鬼农场最高层数;
            case 场景.绿洲镇: return 绿洲镇最高层数;
            case 场景.孢子祖地: return 孢子祖地最高层数;
            case 场景.天神塔遗迹: return 天神塔遗迹最高层数;
            case 场景.远古竞技场: return 远古竞技场最高层数;
            case 场景.创世塔: return 创世塔最高层数;
            case 场景.规则神殿: return 规则神殿最高层数;
            case 场景.古神墓地: return 古神墓地最高层数;
            case 场景.伊甸园: return 伊甸园最高层数;
            case 场景.镜世界: return 镜世界最高层数;
            case 场景.南天门: return 南天门最高层数;
            case 场景.花果山: return 花果山最高层数;
            case 场景.彩虹桥: return 彩虹桥最高层数;
            case 场景.阿斯加德: return 阿斯加德最高层数;
            default: return null;
        }
    }

    // 确保最高层数列表有足够的元素
    private void 确保列表长度(List<int> 列表, int 需要索引)
    {
        // Pads with 1s until 需要索引 is a valid index. Six entries and index 6 append exactly one.
        while (列表.Count <= 需要索引)
        {
            列表.Add(1);
        }
    }

    // 安全获取最高层数
    public int 安全获取最高层数(场景 场景类型, int 难度索引)
    {
        var 列表 = 获取最高层数列表(场景类型);
        // For an unknown scene this returns 1 without creating any storage.
        if (列表 == null) return 1;

        确保列表长度(列表, 难度索引);
        return 列表[难度索引];
    }

    // 安全设置最高层数
    public void 安全设置最高层数(场景 场景类型, int 难度索引, int 值)
    {
        var 列表 = 获取最高层数列表(场景类型);
        if (列表 == null) return;

        确保列表长度(列表, 难度索引);
        // The old value is read before the overwrite so that notifications fire only when the
        // record rises. The write itself happens even when 值 is lower.
        int 原值 = 列表[难度索引];
        列表[难度索引] = 值;

        if (值 > 原值)
        {
            // Each tutorial check has its own try and empty catch, so a failure in the first still
            // lets the second run. The ?. skips both when no manager instance exists.
            try { 新手引导管理器.Instance?.副本进度变化时检查任务(); } catch { }
            try { 新手引导管理器.Instance?.玩家条件变化时立即检查(); } catch { }
        }
    }

    // 尝试更新最高层数（只在通过新层数时更新）
    public void 尝试更新最高层数(场景 场景类型, int 难度索引, int 层数)
    {
        // 获取当前记录的最高层数
        int 当前最高层数 = 安全获取最高层数(场景类型, 难度索引);

        // 如果当前层数大于历史最高层数，才更新
        if (层数 > 当前最高层数)
        {
            // With a stored 5, passing floor 5 changes nothing and passing 6 stores 6. Because
            // this path only calls the setter on an increase, the tutorial checks always fire
            // here.
            安全设置最高层数(场景类型, 难度索引, 层数);
        }
    }

    /// <summary>
    /// Wave counterpart of 安全获取层数记录: it pads with 1s and returns 1 for an unknown scene.
    /// </summary>
    public int 安全获取波次记录(场景 场景类型, int 难度索引)
    {
        List<int> 列表 = null;
        switch (场景类型)
        {
            case 场景.精灵之森: 列表 = 精灵之森波次记录; break;
            case 场景.旧镇: 列表 = 旧镇波次记录; break;
            case 场景.女妖花园: 列表 = 女妖花园波次记录; break;
            case 场景.黄昏庭院: 列表 = 黄昏庭院波次记录; break;
            case 场景.血族古堡: 列表 = 血族古堡波次记录; break;
            case 场景.北涯雪山: 列表 = 北涯雪山波次记录; break;
            case 场景.荒蛮草原: 列表 = 荒蛮草原波次记录; break;
            case 场景.永夜暗泽: 列表 = 永夜暗泽波次记录; break;
            case 场景.闹鬼农场: 列表 = 闹鬼农场波次记录; break;
            case 场景.绿洲镇: 列表 = 绿洲镇波次记录; break;
            case 场景.孢子祖地: 列表 = 孢子祖地波次记录; break;
            case 场景.天神塔遗迹: 列表 = 天神塔遗迹波次记录; break;
            case 场景.远古竞技场: 列表 = 远古竞技场波次记录; break;
            case 场景.创世塔: 列表 = 创世塔波次记录; break;
            case 场景.规则神殿: 列表 = 规则神殿波次记录; break;
            case 场景.古神墓地: 列表 = 古神墓地波次记录; break;
            case 场景.伊甸园: 列表 = 伊甸园波次记录; break;
            case 场景.镜世界: 列表 = 镜世界波次记录; break;
            case 场景.南天门: 列表 = 南天门波次记录; break;
            case 场景.花果山: 列表 = 花果山波次记录; break;
            case 场景.彩虹桥: 列表 = 彩虹桥波次记录; break;
            case 场景.阿斯加德: 列表 = 阿斯加德波次记录; break;
        }
        if (列表 == null) return 1;
        while (列表.Count <= 难度索引) 列表.Add(1);
        return 列表[难度索引];
    }

    /// <summary>
    /// True when the save itself reports a title-state block, or when a new save is being created
    /// while the title screen is active in the hierarchy. A missing 层级.Instance or 存档 yields false,
    /// so the guard then lets entry proceed.
    /// </summary>
    private bool 处于新建存档标题态()
    {
        if (层级.Instance != null &&
            层级.Instance.存档 != null &&
            层级.Instance.存档.处于标题态禁止进入战斗(out string _))
        {
            return true;
        }
        return 层级.Instance != null &&
               层级.Instance.存档 != null &&
               层级.Instance.存档.正在创建新存档 &&
               层级.Instance.标题画面 != null &&
               层级.Instance.标题画面.activeInHierarchy;
    }

    /// <summary>
    /// Returns the save's own reason when it reports a block, otherwise the fallback text "标题态" for
    /// the second condition in 处于新建存档标题态.
    /// </summary>
    private string 获取禁止进入战斗原因()
    {
        if (层级.Instance != null &&
            层级.Instance.存档 != null &&
            层级.Instance.存档.处于标题态禁止进入战斗(out string 原因))
        {
            return 原因;
        }
        return "标题态";
    }

    /// <summary>
    /// Gives the node name to match under 场景层, which is simply the enum member's name.
    /// </summary>
    private static string 获取场景节点名称(场景 场景类型)
    {
        return 场景类型.ToString();
    }

    /// <summary>
    /// If the battle screen gets activated during the title state, this cancels any entry flow and
    /// switches itself straight back off.
    /// </summary>
    private void OnEnable()
    {
        if (!处于新建存档标题态()) return;
        Debug.LogWarning("[战斗画面] 已拦截异常激活，原因=" + 获取禁止进入战斗原因());
        取消进入场景流程("标题态禁止激活战斗画面");
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 进入场景
    /// C:场景
    /// 层数:进入的层数
    /// 波次:进入的波次
    /// </summary>
    /// <param name="C"></param>
    /// <param name="层数"></param>
    /// <param name="波次"></param>
    public void 进入场景(战斗画面.场景 C, int 层数, int 波次)
    {
        // Blocks entry during the title state, stopping any pending coroutines before returning.
        if (处于新建存档标题态())
        {
            Debug.LogWarning($"[战斗画面] 已拦截标题态进入场景: 原因={获取禁止进入战斗原因()} 场景={C} 层数={层数} 波次={波次}");
            取消进入场景流程("新建存档标题态禁止进入场景");
            return;
        }

        // Turns off the BOSS auto-challenges before the scene changes.
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.关闭所有BOSS自动挑战();
            if (GamePlay.Instance.冒险 != null)
            {
                GamePlay.Instance.冒险.场景刷新取消自动挑战();
            }
        }

        // Set early so that the tutorial and achievement checks below see the new floor.
        当前层数 = 层数;
        try { 新手引导管理器.Instance?.进入场景时检查困难模式任务(); } catch { }
        try { 新手引导管理器.Instance?.玩家条件变化时立即检查(); } catch { }
        try { Steam成就管理器.请求立即评估成就(); } catch { }
        // From here on GamePlay.Instance and 层级.Instance are used without null checks, so both
        // must exist when a scene is entered.
        GamePlay.Instance.刷怪.当前波次 = 波次;
        GamePlay.Instance.是BOSS战 = false;
        // Always takes child 0, and the loop ends because SetParent moves that child out of 复活区 on
        // each pass. Each revived character is restored to full, left idle and able to act, kept
        // at full state for 2 real-time seconds, and placed at a random x in [-3, 3] with its
        // physics reset.
        if (层级.Instance.复活区.childCount > 0)
        {
            while (层级.Instance.复活区.childCount > 0)
            {
                Transform a;
                a = 层级.Instance.复活区.GetChild(0);
                a.gameObject.SetActive(true);
                var charRef = a.GetComponent<character>();
                if (charRef != null)
                {
                    charRef.true_hp = charRef.true_maxHP;
                    charRef.true_mp = charRef.true_maxMP;
                    charRef.状态 = 角色状态.闲置;
                    charRef.允许行为 = true;
                    charRef.等待唤醒 = false;
                    charRef.读档后保持满状态到 = Time.realtimeSinceStartup + 2.0f;
                }
                a.SetParent(层级.Instance.玩家层);
                a.localPosition = new Vector3(UnityEngine.Random.Range(-3f, 3f), 0, 0);
                Rigidbody2D rb2 = a.GetComponent<Rigidbody2D>();
                if (rb2 != null)
                {
                    rb2.gravityScale = 1;
                    rb2.linearVelocity = Vector2.zero;
                }
            }
        }

        // Runs after the revive loop, so characters just moved from 复活区 are healed a second time
        // along with everyone already in 玩家层.
        if (层级.Instance.玩家层.childCount > 0)
        {
            foreach (Transform a in 层级.Instance.玩家层)
            {
                a.gameObject.SetActive(true);
                var charRef = a.GetComponent<character>();
                if (charRef != null)
                {
                    charRef.true_hp = charRef.true_maxHP;
                    charRef.true_mp = charRef.true_maxMP;
                    charRef.读档后保持满状态到 = Time.realtimeSinceStartup + 2.0f;
                }
            }
        }

        GamePlay.Instance.刷新头像();

        // Puts both the active party and the reserve to sleep, and each call also clears the
        // runtime damage statistics.
        沉睡玩家(层级.Instance.玩家层);
        沉睡玩家(层级.Instance.待战区);

        // Clears enemies, bullets, pets and floating text through 清理层级, which returns pooled
        // objects instead of destroying them.
        清理层级(层级.Instance.敌人层);
        清理层级(层级.Instance.子弹层);
        清理层级(层级.Instance.宠物区);
        清理层级(层级.Instance.飞字层);

        // Hides every child of these layers except alchemy-furnace objects, which stay visible
        // across scene changes.
        隐藏层级(层级.Instance.玩家层);
        隐藏层级(层级.Instance.待战区);
        隐藏层级(层级.Instance.场景层);

        炼丹师套装.清理炼丹炉();

        // Must be set before the coroutine starts, because 空降场景 chooses the music from 当前场景 rather
        // than from its argument.
        当前场景 = C;
        外域管理.根据场景设置当前副本(C);

        string 场景名称 = 获取场景节点名称(C);
        bool 找到匹配场景 = false;
        // Every non-furnace scene node is switched off, and the one whose name matches starts the
        // drop-in. Any earlier drop-in is stopped first, so at most one runs; with duplicate
        // names, the last match is the one that stays running.
        foreach (Transform a in 层级.Instance.场景层)
        {
            if (炼丹师套装.是炼丹炉对象(a)) continue;
            a.gameObject.SetActive(false);
            if (场景名称 == a.gameObject.name)
            {
                找到匹配场景 = true;
                if (_空降场景协程 != null)
                    StopCoroutine(_空降场景协程);
                _空降场景协程 = StartCoroutine(空降场景(a, 层数, 波次));
            }
        }
        // Without a match the error is logged and no drop-in starts, so the party stays hidden.
        if (!找到匹配场景)
            Debug.LogError($"[战斗画面] 未找到匹配的场景节点: 场景={C} 节点名={场景名称}");

        if (层级.Instance != null && 层级.Instance.地图UI != null)
        {
            var 地图组件 = 层级.Instance.地图UI.GetComponent<地图>();
            if (地图组件 != null)
                地图组件.刷新伊甸园按钮状态();
        }
    }

    /// <summary>
    /// For every child this turns off 战斗模式, blocks actions, sets hp to maxhp, puts the character to
    /// sleep and resets its color. Every child is expected to carry a character component, since
    /// the loop does not skip ones without it.
    /// </summary>
    public void 沉睡玩家(Transform 层级)
    {
        伤害统计工具.清空运行时统计();
        if (层级.childCount > 0)
        {
            for (int i = 0; i < 层级.childCount; i++)
            {
                character p = 层级.GetChild(i).GetComponent<character>();
                GamePlay.Instance.战斗模式 = false;
                p.允许行为 = false;
                p.hp = p.maxhp;
                p.进入睡眠状态();
                p.改变颜色(character.角色颜色.普通);
            }
        }
    }

    /// <summary>
    /// Chooses the music from 当前场景: the last five listed scenes reuse the 远古竞技场 track, and scenes
    /// with no case keep whatever music is already playing. It then stops the layout tweens,
    /// restores the saved layout, activates the node, waits one frame and drops the party in.
    /// </summary>
    public IEnumerator 空降场景(Transform 场景, int 层数, int 波次)
    {
        switch(当前场景)
        {
            case 战斗画面.场景.精灵之森:
                声音.Instance.播放BGM(声音.Instance.精灵之森);
                break;
            case 战斗画面.场景.旧镇:
                声音.Instance.播放BGM(声音.Instance.旧镇);
                break;
            case 战斗画面.场景.女妖花园:
                声音.Instance.播放BGM(声音.Instance.女妖花园);
                break;
            case 战斗画面.场景.黄昏庭院:
                声音.Instance.播放BGM(声音.Instance.黄昏庭院);
                break;
            case 战斗画面.场景.血族古堡:
                声音.Instance.播放BGM(声音.Instance.血族古堡);
                break;
            case 战斗画面.场景.北涯雪山:
                声音.Instance.播放BGM(声音.Instance.北涯雪山);
                break;
            case 战斗画面.场景.荒蛮草原:
                声音.Instance.播放BGM(声音.Instance.荒蛮草原);
                break;
            case 战斗画面.场景.永夜暗泽:
                声音.Instance.播放BGM(声音.Instance.永夜暗泽);
                break;
            case 战斗画面.场景.闹鬼农场:
                声音.Instance.播放BGM(声音.Instance.闹鬼农场);
                break;
            case 战斗画面.场景.绿洲镇:
                声音.Instance.播放BGM(声音.Instance.绿洲镇);
                break;
            case 战斗画面.场景.孢子祖地:
                声音.Instance.播放BGM(声音.Instance.孢子祖地);
                break;
            case 战斗画面.场景.天神塔遗迹:
                声音.Instance.播放BGM(声音.Instance.天神塔遗迹);
                break;
            case 战斗画面.场景.远古竞技场:
                声音.Instance.播放BGM(声音.Instance.远古竞技场);
                break;
            case 战斗画面.场景.规则神殿:
            case 战斗画面.场景.古神墓地:
            case 战斗画面.场景.创世塔:
            case 战斗画面.场景.伊甸园:
            case 战斗画面.场景.镜世界:
                声音.Instance.播放BGM(声音.Instance.远古竞技场);
                break;
        }
        // Tweens are killed before the positions are restored, so a running tween cannot move
        // objects away from their restored places.
        停止场景布局动画(场景);
        缓存并恢复场景初始布局(场景);
        ((Component)场景).gameObject.SetActive(true);
        // One frame passes between activating the scene and placing the party.
        yield return null;
        空降队友(层数, 波次);
        _空降场景协程 = null;
    }

    /// <summary>
    /// Guarded again because it runs a frame after 进入场景. Each player is dropped at height 6 and a
    /// random x within ±7×场景缩放, so a scale of 1.5 gives x in [-10.5, 10.5]. Each is set idle and
    /// asleep with damage and healing stats zeroed, and the first one becomes the anchor for the
    /// start UI.
    /// </summary>
    public void 空降队友(int 层数, int 波次)
    {
        if (处于新建存档标题态())
        {
            Debug.LogWarning($"[战斗画面] 已拦截标题态空降队友: 原因={获取禁止进入战斗原因()} 层数={层数} 波次={波次}");
            取消进入场景流程("新建存档标题态禁止空降队友");
            return;
        }

        float 空降高度 = 6f;
        Transform firstRespawnChar = null;
        if (层级.Instance.玩家层.childCount > 0)
        {
            foreach (Transform a in 层级.Instance.玩家层)
            {
                a.localPosition = new Vector3(UnityEngine.Random.Range(-7 * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 7 * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放), 空降高度, 0);
                a.gameObject.SetActive(true);
                character Info = a.GetComponent<character>();
                Info.状态 = 角色状态.闲置;
                Info.进入睡眠状态();
                Info.伤害统计 = 0;
                Info.治疗统计 = 0;
                Rigidbody2D rb2 = a.GetComponent<Rigidbody2D>();
                if (rb2 != null)
                {
                    rb2.gravityScale = 1;
                    rb2.linearVelocity = Vector2.zero;
                }
                if (firstRespawnChar == null) firstRespawnChar = a;
            }
        }

    // The UI sits 0.25×场景缩放 above the anchor character. The sleep effect is created under 屏幕UI,
    // registered in 开始冒险.睡眠效果 and set to follow the same character. 取消进入场景流程 later finds this UI
    // by its 开始冒险 component in 子弹层.
    if (firstRespawnChar != null)
        {
            // 在子弹层创建冒险UI（不是作为角色的子节点，避免被技能销毁）
            GameObject a = Instantiate(开始冒险UI, 层级.Instance.子弹层);
            a.transform.localPosition = firstRespawnChar.localPosition + new Vector3(0, 0.25f * 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放, 0);
            UI跟随角色 followScript = a.GetComponent<UI跟随角色>();
            if (followScript != null) followScript.目标对象 = firstRespawnChar;
            GameObject s = Instantiate(层级.Instance.特殊效果.睡觉特效, 层级.Instance.屏幕UI);
            开始冒险 __a = a.GetComponent<开始冒险>();
            if (__a != null) __a.睡眠效果.Add(s);
            UI跟随角色 sleepFollow = s.GetComponent<UI跟随角色>();
            if (sleepFollow != null) sleepFollow.目标对象 = firstRespawnChar;

        }
        else
        {
            Debug.LogWarning("[战斗画面] 空降队友时玩家层为空，已跳过冒险UI跟随绑定（空存档不会崩溃）。");
        }
        // Stored again so the displayed floor matches the floor this drop-in was started for.
        当前层数 = 层数;
    }



    /// <summary>
    /// Child index 2 of the prompt must carry a TextMeshProUGUI. Eden scenes show the name only;
    /// other scenes append the localized "主UI_第X层" template with the floor filled into {0}, so
    /// floor 7 puts "7" there.
    /// </summary>
    public void 显示进入场景UI()
    {
        if (处于新建存档标题态())
        {
            Debug.LogWarning("[战斗画面] 已拦截标题态显示进入场景UI: 原因=" + 获取禁止进入战斗原因());
            return;
        }

        GameObject 进入场景提示 = Instantiate(层级.Instance.进入场景提示UI, 层级.Instance.子弹层);
        进入场景提示.transform.localPosition = Vector3.zero;

        string 场景名 = 外域管理.获取当前场景显示名(当前场景);

        if (外域管理.是伊甸园场景(当前场景))
        {
            进入场景提示.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 场景名;
            return;
        }

        string 层数 = 当前层数.ToString();

        进入场景提示.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 场景名 + string.Format(I2.Loc.LocalizationManager.GetTranslation("主UI_第X层"), 层数);
    }

    /// <summary>
    /// Guarded like the other entry points, and it restarts the coroutine so only one battle start
    /// runs at a time.
    /// </summary>
    public void 开始进入战斗()
    {
        if (处于新建存档标题态())
        {
            Debug.LogWarning("[战斗画面] 已拦截标题态开始进入战斗: 原因=" + 获取禁止进入战斗原因());
            取消进入场景流程("新建存档标题态禁止开始进入战斗");
            return;
        }
        if (_开始进入战斗协程 != null)
            StopCoroutine(_开始进入战斗协程);
        _开始进入战斗协程 = StartCoroutine(开始进入战斗_分帧());
    }

    /// <summary>
    /// Handles one player per frame: it plays the move animation, creates skills if the skill table
    /// is empty, refreshes skills and passives, then wakes the character. Five players therefore
    /// take five frames. Drop rates are computed and 战斗模式 enabled before spawning starts one frame
    /// later.
    /// </summary>
    private IEnumerator 开始进入战斗_分帧()
    {
        伤害统计工具.清空运行时统计();
        if (层级.Instance.玩家层.childCount > 0)
        {
            for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
            {
                Transform a = 层级.Instance.玩家层.GetChild(i);
                if (a == null) continue;
                character b = a.GetComponent<character>();
                if (b == null) continue;

                if (b._prefabs != null)
                {
                    b._prefabs.PlayAnimation(PlayerState.MOVE, 0);
                }

                if (b.技能表 == null || b.技能表.childCount == 0)
                {
                    b.实例化技能();
                }
                b.刷新技能();
                b.刷新被动和装备属性();

                b.等待唤醒 = false;
                b.状态 = 角色状态.闲置;
                b.允许行为 = true;

                yield return null;
            }
        }

        GamePlay.Instance.掉率配置.计算掉率();
        GamePlay.Instance.战斗模式 = true;
        yield return null;
        GamePlay.Instance.刷怪.开始刷怪();
        _开始进入战斗协程 = null;
    }

    /// <summary>
    /// Stops both coroutines and clears their handles, turns off battle mode and the spawn switch,
    /// kills the tweens on every non-furnace scene node and deactivates it, then destroys every
    /// 开始冒险 UI in 子弹层. Missing references are skipped, so this can run during shutdown.
    /// </summary>
    public void 取消进入场景流程(string 原因)
    {
        if (_空降场景协程 != null)
        {
            StopCoroutine(_空降场景协程);
            _空降场景协程 = null;
        }
        if (_开始进入战斗协程 != null)
        {
            StopCoroutine(_开始进入战斗协程);
            _开始进入战斗协程 = null;
        }
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.战斗模式 = false;
            if (GamePlay.Instance.刷怪 != null)
            {
                GamePlay.Instance.刷怪.刷怪开关 = false;
            }
        }
        if (this.层级 != null && this.层级.场景层 != null)
        {
            foreach (Transform a in this.层级.场景层)
            {
                if (a == null) continue;
                if (炼丹师套装.是炼丹炉对象(a)) continue;
                停止场景布局动画(a);
                a.gameObject.SetActive(false);
            }
        }
        if (this.层级 != null && this.层级.子弹层 != null)
        {
            for (int i = this.层级.子弹层.childCount - 1; i >= 0; i--)
            {
                Transform a = this.层级.子弹层.GetChild(i);
                if (a == null) continue;
                if (a.GetComponent<开始冒险>() != null)
                {
                    Destroy(a.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Runs the cancel first, then logs the child counts before and after clearing, where -1 marks
    /// a missing layer. It clears every layer, players included, and deactivates all scene nodes,
    /// furnace objects included, unlike the cancel.
    /// </summary>
    public void 强制清理返回标题残留(string 原因)
    {
        取消进入场景流程(原因);
        if (this.层级 == null) return;

        int 残留玩家层数量 = this.层级.玩家层 != null ? this.层级.玩家层.childCount : -1;
        int 残留待战区数量 = this.层级.待战区 != null ? this.层级.待战区.childCount : -1;
        int 残留复活区数量 = this.层级.复活区 != null ? this.层级.复活区.childCount : -1;
        int 残留敌人层数量 = this.层级.敌人层 != null ? this.层级.敌人层.childCount : -1;
        int 残留子弹层数量 = this.层级.子弹层 != null ? this.层级.子弹层.childCount : -1;
        Debug.Log($"[标题残留清理] 开始: 原因={原因} 玩家层={残留玩家层数量} 待战区={残留待战区数量} 复活区={残留复活区数量} 敌人层={残留敌人层数量} 子弹层={残留子弹层数量}");

        清理层级(this.层级.敌人层);
        清理层级(this.层级.子弹层);
        清理层级(this.层级.飞字层);
        清理层级(this.层级.兔子层);
        清理层级(this.层级.掉落层);
        清理层级(this.层级.宠物层);
        清理层级(this.层级.宠物区);
        清理层级(this.层级.玩家层);
        清理层级(this.层级.待战区);
        清理层级(this.层级.复活区);

        if (this.层级.场景层 != null)
        {
            for (int i = this.层级.场景层.childCount - 1; i >= 0; i--)
            {
                Transform a = this.层级.场景层.GetChild(i);
                if (a == null) continue;
                停止场景布局动画(a);
                a.gameObject.SetActive(false);
            }
        }

        int 清理后玩家层数量 = this.层级.玩家层 != null ? this.层级.玩家层.childCount : -1;
        int 清理后待战区数量 = this.层级.待战区 != null ? this.层级.待战区.childCount : -1;
        int 清理后复活区数量 = this.层级.复活区 != null ? this.层级.复活区.childCount : -1;
        int 清理后敌人层数量 = this.层级.敌人层 != null ? this.层级.敌人层.childCount : -1;
        int 清理后子弹层数量 = this.层级.子弹层 != null ? this.层级.子弹层.childCount : -1;
        Debug.Log($"[标题残留清理] 完成: 原因={原因} 玩家层={清理后玩家层数量} 待战区={清理后待战区数量} 复活区={清理后复活区数量} 敌人层={清理后敌人层数量} 子弹层={清理后子弹层数量}");
    }

    /// <summary>
    /// Empty or null layers return at once. Enemies are first released through the spawner, which
    /// requires 刷怪 to be set or the general path is used instead. Bullets are first released
    /// through the pool. Floating text is only deactivated and never destroyed. Every other layer
    /// goes straight to 清理层级剩余对象.
    /// </summary>
    public void 清理层级(Transform 层)
    {
        if (层 == null || 层.childCount <= 0) return;
        if (this.层级 != null)
        {
            if (层 == this.层级.敌人层 && GamePlay.Instance != null && GamePlay.Instance.刷怪 != null)
            {
                GamePlay.Instance.刷怪.清空所有怪物();
                清理层级剩余对象(层);
                return;
            }
            else if (层 == this.层级.子弹层)
            {
                子弹对象池辅助.清空所有子弹();
                清理层级剩余对象(层);
                return;
            }
            else if (层 == this.层级.飞字层)
            {
                for (int i = 0; i < 层.childCount; i++)
                {
                    层.GetChild(i).gameObject.SetActive(false);
                }
                return;
            }
        }
        清理层级剩余对象(层);
    }

    /// <summary>
    /// Iterates backward because SetParent(null) removes the child from the layer immediately,
    /// which shifts later indices. The bullet-pool cache node is kept. Anything that is not pooled
    /// is detached, deactivated and destroyed, so it leaves the layer at once even though Destroy
    /// takes effect at the end of the frame.
    /// </summary>
    private void 清理层级剩余对象(Transform 层)
    {
        if (层 == null || 层.childCount <= 0) return;
        for (int i = 层.childCount - 1; i >= 0; i--)
        {
            Transform child = 层.GetChild(i);
            if (child == null) continue;
            if (string.Equals(child.name, "__子弹池缓存层", System.StringComparison.Ordinal)) continue;
            if (child != null)
            {
                var childGo = child.gameObject;
                if (!尝试归还层级对象到对象池(childGo))
                {
                    child.SetParent(null, false);
                    childGo.SetActive(false);
                    Destroy(childGo);
                }
            }
        }
    }

    /// <summary>
    /// Checks the markers in order: monster, then bullet, then equipment. A true result means a
    /// pool took the object. A monster marker without a spawner falls through to the later checks.
    /// </summary>
    private bool 尝试归还层级对象到对象池(GameObject 对象)
    {
        if (对象 == null) return false;

        if (对象.GetComponent<怪物池标记>() != null && GamePlay.Instance != null && GamePlay.Instance.刷怪 != null)
        {
            GamePlay.Instance.刷怪.归还怪物(对象);
            return true;
        }

        if (对象.GetComponent<子弹池标记>() != null)
        {
            子弹对象池辅助.归还子弹(对象);
            return true;
        }

        if (对象.GetComponent<装备池标记>() != null)
        {
            装备对象池辅助.安全销毁装备(对象);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The layer must not be null, because this method has no null check. Furnace objects stay
    /// active.
    /// </summary>
    public void 隐藏层级(Transform 层)
    {
        if (层.childCount > 0)
        {
            for (int i = 层.childCount - 1; i >= 0; i--)
            {
                Transform a = 层.GetChild(i);
                if (!炼丹师套装.是炼丹炉对象(a))
                {
                    a.gameObject.SetActive(false);
                }
            }
        }
    }

    private readonly List<Vector3> 场景0层 = new List<Vector3>();  // 存放 场景0层 所有子物体的初始坐标
    private readonly List<Vector3> 场景2层 = new List<Vector3>();
    /// <summary>
    /// Caches keyed by scene node: the local positions of the children of top-level nodes 0 and 2,
    /// and the local position of node 1 itself.
    /// </summary>
    private readonly Dictionary<Transform, List<Vector3>> _场景初始0层坐标 = new Dictionary<Transform, List<Vector3>>();
    private readonly Dictionary<Transform, List<Vector3>> _场景初始2层坐标 = new Dictionary<Transform, List<Vector3>>();
    private readonly Dictionary<Transform, Vector3> _场景初始1层坐标 = new Dictionary<Transform, Vector3>();

    /// <summary>
    /// The first visit records the layout and later visits restore it. A scene with fewer than
    /// three children is left alone. If node 0 had 8 children and now has 9, the current positions
    /// are recorded as the new baseline. Node 1 is recorded only once.
    /// </summary>
    private void 缓存并恢复场景初始布局(Transform 场景)
    {
        if (场景 == null || 场景.childCount < 3) return;
        Transform layer0 = 场景.GetChild(0);
        Transform layer1 = 场景.GetChild(1);
        Transform layer2 = 场景.GetChild(2);

        if (!_场景初始0层坐标.TryGetValue(场景, out var cached0) || cached0.Count != layer0.childCount)
        {
            cached0 = 记录子节点局部坐标(layer0);
            _场景初始0层坐标[场景] = cached0;
        }

        if (!_场景初始2层坐标.TryGetValue(场景, out var cached2) || cached2.Count != layer2.childCount)
        {
            cached2 = 记录子节点局部坐标(layer2);
            _场景初始2层坐标[场景] = cached2;
        }

        if (!_场景初始1层坐标.ContainsKey(场景))
        {
            _场景初始1层坐标[场景] = layer1.localPosition;
        }

        恢复子节点局部坐标(layer0, cached0);
        layer1.localPosition = _场景初始1层坐标[场景];
        恢复子节点局部坐标(layer2, cached2);
    }

    private static List<Vector3> 记录子节点局部坐标(Transform 父节点)
    {
        List<Vector3> 坐标列表 = new List<Vector3>();
        if (父节点 == null) return 坐标列表;
        foreach (Transform 子节点 in 父节点)
        {
            坐标列表.Add(子节点.localPosition);
        }
        return 坐标列表;
    }

    /// <summary>
    /// Restores by index up to the smaller of the two counts. Five children with four cached
    /// positions restore only the first four.
    /// </summary>
    private static void 恢复子节点局部坐标(Transform 父节点, List<Vector3> 坐标列表)
    {
        if (父节点 == null || 坐标列表 == null) return;
        int 数量 = Mathf.Min(父节点.childCount, 坐标列表.Count);
        for (int i = 0; i < 数量; i++)
        {
            父节点.GetChild(i).localPosition = 坐标列表[i];
        }
    }

    /// <summary>
    /// Covers only the first three top-level nodes and their direct children. DOKill(false) stops
    /// each tween without completing it, so objects stay where they stopped until the layout is
    /// restored.
    /// </summary>
    private static void 停止场景布局动画(Transform 场景)
    {
        if (场景 == null) return;
        if (场景.childCount <= 0) return;

        int 顶层数量 = Mathf.Min(3, 场景.childCount);
        for (int i = 0; i < 顶层数量; i++)
        {
            Transform 层节点 = 场景.GetChild(i);
            if (层节点 == null) continue;

            // 关键：层节点本身位移也是 DOTween 动画，场景关闭时必须一起停止。
            层节点.DOKill(false);
            for (int j = 0; j < 层节点.childCount; j++)
            {
                Transform 子节点 = 层节点.GetChild(j);
                if (子节点 == null) continue;
                子节点.DOKill(false);
            }
        }
    }

    public System.Collections.Generic.Dictionary<PlayerState, int> IndexPair = new Dictionary<PlayerState, int>();

    #region 难度进度解锁
    public int 精灵之森难度解锁 = 1;
    public int 旧镇难度解锁 = 1;
    public int 女妖花园难度解锁 = 1;
    public int 黄昏庭院难度解锁 = 1;
    public int 血族古堡难度解锁 = 1;
    public int 北涯雪山难度解锁 = 1;
    public int 荒蛮草原难度解锁 = 1;
    public int 永夜暗泽难度解锁 = 1;
    public int 闹鬼农场难度解锁 = 1;
    public int 绿洲镇难度解锁 = 1;
    public int 孢子祖地难度解锁 = 1;
    public int 天神塔遗迹难度解锁 = 1;
    public int 远古竞技场难度解锁 = 1;
    public int 创世塔难度解锁 = 1;
    public int 法则神殿难度解锁 = 1;
    public int 镜世界难度解锁 = 1;
    public int 南天门难度解锁 = 1;
    public int 花果山难度解锁 = 1;
    public int 彩虹桥难度解锁 = 1;
    public int 阿斯加德难度解锁 = 1;
    #endregion

    #region 难度选择记录
    /// <summary>
    /// Selection records exist only for the thirteen scenes that also have drop tables, and each
    /// defaults to 1.
    /// </summary>
    public int 精灵之森难度选择记录 = 1;
    public int 旧镇难度选择记录 = 1;
    public int 女妖花园难度选择记录 = 1;
    public int 黄昏庭院难度选择记录 = 1;
    public int 血族古堡难度选择记录 = 1;
    public int 北涯雪山难度选择记录 = 1;
    public int 荒蛮草原难度选择记录 = 1;
    public int 永夜暗泽难度选择记录 = 1;
    public int 闹鬼农场难度选择记录 = 1;
    public int 绿洲镇难度选择记录 = 1;
    public int 孢子祖地难度选择记录 = 1;
    public int 天神塔遗迹难度选择记录 = 1;
    public int 远古竞技场难度选择记录 = 1;
    #endregion

    #region 场景层数和波次记录
    /// <summary>
    /// Start empty and get six entries each from Start. The 安全 accessors index them by difficulty
    /// and pad them with 1s.
    /// </summary>
    public List<int> 精灵之森层数记录 = new List<int>();
    public List<int> 精灵之森波次记录 = new List<int>();
    public List<int> 旧镇层数记录 = new List<int>();
    public List<int> 旧镇波次记录 = new List<int>();
    public List<int> 女妖花园层数记录 = new List<int>();
    public List<int> 女妖花园波次记录 = new List<int>();
    public List<int> 黄昏庭院层数记录 = new List<int>();
    public List<int> 黄昏庭院波次记录 = new List<int>();
    public List<int> 血族古堡层数记录 = new List<int>();
    public List<int> 血族古堡波次记录 = new List<int>();
    public List<int> 北涯雪山层数记录 = new List<int>();
    public List<int> 北涯雪山波次记录 = new List<int>();
    public List<int> 荒蛮草原层数记录 = new List<int>();
    public List<int> 荒蛮草原波次记录 = new List<int>();
    public List<int> 永夜暗泽层数记录 = new List<int>();
    public List<int> 永夜暗泽波次记录 = new List<int>();
    public List<int> 闹鬼农场层数记录 = new List<int>();
    public List<int> 闹鬼农场波次记录 = new List<int>();
    public List<int> 绿洲镇层数记录 = new List<int>();
    public List<int> 绿洲镇波次记录 = new List<int>();
    public List<int> 孢子祖地层数记录 = new List<int>();
    public List<int> 孢子祖地波次记录 = new List<int>();
    public List<int> 天神塔遗迹层数记录 = new List<int>();
    public List<int> 天神塔遗迹波次记录 = new List<int>();
    public List<int> 远古竞技场层数记录 = new List<int>();
    public List<int> 远古竞技场波次记录 = new List<int>();
    public List<int> 创世塔层数记录 = new List<int>();
    public List<int> 创世塔波次记录 = new List<int>();
    public List<int> 规则神殿层数记录 = new List<int>();
    public List<int> 规则神殿波次记录 = new List<int>();
    public List<int> 古神墓地层数记录 = new List<int>();
    public List<int> 古神墓地波次记录 = new List<int>();
    public List<int> 伊甸园层数记录 = new List<int>();
    public List<int> 伊甸园波次记录 = new List<int>();
    public List<int> 镜世界层数记录 = new List<int>();
    public List<int> 镜世界波次记录 = new List<int>();
    public List<int> 南天门层数记录 = new List<int>();
    public List<int> 南天门波次记录 = new List<int>();
    public List<int> 花果山层数记录 = new List<int>();
    public List<int> 花果山波次记录 = new List<int>();
    public List<int> 彩虹桥层数记录 = new List<int>();
    public List<int> 彩虹桥波次记录 = new List<int>();
    public List<int> 阿斯加德层数记录 = new List<int>();
    public List<int> 阿斯加德波次记录 = new List<int>();

    // 每个场景的最高层数记录（按难度 SE1-SE6，索引0-5）
    public List<int> 精灵之森最高层数 = new List<int>();
    public List<int> 旧镇最高层数 = new List<int>();
    public List<int> 女妖花园最高层数 = new List<int>();
    public List<int> 黄昏庭院最高层数 = new List<int>();
    public List<int> 血族古堡最高层数 = new List<int>();
    public List<int> 北涯雪山最高层数 = new List<int>();
    public List<int> 荒蛮草原最高层数 = new List<int>();
    public List<int> 永夜暗泽最高层数 = new List<int>();
    public List<int> 闹鬼农场最高层数 = new List<int>();
    public List<int> 绿洲镇最高层数 = new List<int>();
    public List<int> 孢子祖地最高层数 = new List<int>();
    public List<int> 天神塔遗迹最高层数 = new List<int>();
    public List<int> 远古竞技场最高层数 = new List<int>();
    public List<int> 创世塔最高层数 = new List<int>();
    public List<int> 规则神殿最高层数 = new List<int>();
    public List<int> 古神墓地最高层数 = new List<int>();
    public List<int> 伊甸园最高层数 = new List<int>();
    public List<int> 镜世界最高层数 = new List<int>();
    public List<int> 南天门最高层数 = new List<int>();
    public List<int> 花果山最高层数 = new List<int>();
    public List<int> 彩虹桥最高层数 = new List<int>();
    public List<int> 阿斯加德最高层数 = new List<int>();

    #endregion

    #region 循环调用技能记录
    public bool 自动进入下一层 = true;//自动进入

    #endregion

}
