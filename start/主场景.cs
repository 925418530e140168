using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// The main scene as Unity loads it (its scene file and prefabs are not here): the hub 层级 with each
/// panel's own script on the object the hub's field names, GamePlay and its warehouses, the save,
/// the sound, the EventSystem, and the prefabs the first game needs, blank (no art) and carrying
/// the values a prefab would set. Each unset GameObject / Transform / widget field points at a fresh
/// object, as the scene's references do; the game's own code does the rest.
public static partial class 主场景
{
    public const string 名称 = "main";

    /// Prefabs sit under an inactive holder, as assets that are not in the scene.
    static Transform 库;

    /// While the scene loads, the objects wait here: Unity wires every reference of a scene before
    /// any of its scripts wakes.
    static List<GameObject> 待激活;

    public static void 注册() { Engine.SceneBuilders[名称] = () => 建造(); }

    /// The hub, GamePlay, the sound and the settings panel: what every job of the battle needs.
    public static 层级 建枢纽()
    {
        待激活 = new List<GameObject>();
        层级 h = 枢纽(out _);
        唤醒();
        return h;
    }

    static void 唤醒()
    {
        List<GameObject> 列表 = 待激活;
        待激活 = null;
        foreach (GameObject go in 列表) go.SetActive(true);
    }

    static 层级 枢纽(out GamePlay gp)
    {
        库 = new GameObject("预制体库").transform;
        库.gameObject.SetActive(false);
        if (EventSystem.current == null) new GameObject("EventSystem").AddComponent<EventSystem>();
        造<声音>();
        层级 h = 造<层级>(x =>
        {
            x.角色表 = 造<角色表>();
            x.技能管理器 = 造<技能层级表>();
            x.特殊效果 = 造<特殊效果层>();
            x.buff层 = 造<buff层级>();
            // 待战区 and 复活区 sit two levels deep (character.获取层级 reads 待战区.parent.parent).
            x.待战区.SetParent(new GameObject("待战面板").transform);
            x.待战区.parent.SetParent(new GameObject("待战根").transform);
            x.复活区.SetParent(new GameObject("复活面板").transform);
            x.复活区.parent.SetParent(new GameObject("复活根").transform);
        });
        挂<设置UI>(h.设置UI);
        挂<战斗画面>(h.战斗画面);
        // GamePlay holds the nine warehouses as its first children.
        GameObject go = UI物体("GamePlay");
        for (int i = 1; i <= 9; i++)
            new GameObject("仓库" + i).transform.SetParent(go.transform);
        gp = 挂<GamePlay>(go, g =>
        {
            g.装备层 = new GameObject("装备层");
            g.装备层.AddComponent<装备层>();
            g.套装层 = new GameObject("套装层");
            g.套装层.AddComponent<套装层>();
            g.警告文字.AddComponent<TextMeshProUGUI>(); // the warning is a text
        });
        var 数字 = new GameObject("伤害数字");
        数字.transform.SetParent(gp.伤害数字层);
        数字.AddComponent<伤害数字>().文本 = 数字.AddComponent<TextMeshProUGUI>();
        数字.SetActive(false);
        return h;
    }

    /// The whole main scene: the hub, the title, the save and its panels, and the first game's prefabs.
    public static 存档 建造()
    {
        待激活 = new List<GameObject>();
        层级 h = 枢纽(out GamePlay gp);
        补(h, "角色框父级");
        // The "entered" hint shows its text in the third child.
        for (int i = 0; i < 3; i++)
            UI物体("提示" + i).AddComponent<TextMeshProUGUI>().transform.SetParent(h.进入场景提示UI.transform);
        补(gp, "刷怪", "掉率配置");
        挂<招募>(h.招募UI);
        // The map panel is the scene's "地图", where the drop tables are read.
        h.地图UI.name = "地图";
        挂<地图>(h.地图UI);
        // The classes the demo lets a hero keep: the five the title's second card draws from.
        gp.demo允许职业表.AddRange(new[] { character.职业.弓箭手, character.职业.法师, character.职业.战士, character.职业.牧师, character.职业.刺客 });
        挂<标题画面>(h.标题画面, t => { t.掉落管理 = gp.掉率配置; 语言选项(t); });
        h.转职UI.SetActive(false);
        存档 s = 造<存档>(c =>
        {
            c.设置 = h.设置UI.GetComponent<设置UI>();
            c.角色父 = h.角色框父级;
            c.控件 = 造<控件>();
            c.拖拽场景 = 造<拖拽场景>();
            c.bb = 挂<背包管理>(h.背包);
            c.新建存档模式选择面板 = 造<模式选择面板>(m =>
            {
                m.旧补偿面板 = 造<一次性补偿面板>();
                // Each mode button carries its hover effect.
                m.生存模式悬停效果 = m.生存模式按钮.gameObject.AddComponent<模式选择悬停效果>();
                m.休闲模式悬停效果 = m.休闲模式按钮.gameObject.AddComponent<模式选择悬停效果>();
            });
            c.冒险ui = 挂<冒险UI>(h.冒险UI, a =>
            {
                a.掉率配置 = gp.掉率配置;
                // Its stat rows: 1 the current value, 2 the next level's.
                for (int i = 0; i < 9; i++)
                {
                    Transform 行 = 子(a.属性容器.gameObject, "行" + i).transform;
                    for (int j = 0; j < 3; j++) 文本(行, "值" + j);
                }
            });
        });
        h.存档 = s;
        s.设置.存档 = s;
        // The panels that the hub's buttons open one at a time.
        s.控件.需要隐藏的UI.AddRange(new[] { h.冒险UI, h.资源UI, h.队伍管理ui, h.图鉴ui, h.商店UI, h.招募UI, h.地图UI, h.排行榜UI, h.设置UI });
        gp.库存管理 = s.bb;
        补(s.设置, "监听", "透明", "切换");
        // Each panel's own script on the object the hub's field names.
        挂<商店UI>(h.商店UI);
        // The team list's entry prefab, kept under the panel (it destroys entries that are not under it).
        挂<队伍管理>(h.队伍管理ui, t =>
        {
            队伍管理项 项 = 预制<队伍管理项>("队伍管理项");
            项.警告文本.AddComponent<TextMeshProUGUI>();
            项.transform.SetParent(t.transform, false);
            t.队伍管理项 = 项.gameObject;
        });
        // The forge with its seven gem sockets; a socket's upgrade opens the gem upgrade panel, kept
        // under the forge where the forge looks for it, its card areas and texts set (its own fields).
        挂<锻造台UI>(h.锻造UI, t =>
        {
            t.挖孔容器.SetParent(t.transform, false);
            for (int i = 1; i <= 7; i++) { int 索引 = i; 挂<镶嵌项>(子(t.挖孔容器.gameObject, "孔" + i), k => k.镶嵌索引 = 索引); }
            // Its material slots, and the report line a text.
            for (int i = 0; i < 3; i++) 挂<材料项>(子(t.锻造材料容器.gameObject, "材料项" + i));
            t.报告项.AddComponent<TextMeshProUGUI>();
        });
        // The sacrifice panel under the forge: its target slot and its offering slots, each with the
        // children a slot binds by name (its icon, 背景, 等级文本, 空白, 锁).
        挂<献祭装备面板UI>(子(h.锻造UI, "献祭装备面板"), p =>
        {
            void 格子(GameObject 父, string 名, 献祭装备格子.格子用途 用途)
            {
                GameObject go = 子(父, 名);
                子(go, "icon").AddComponent<Image>();
                子(go, "背景").AddComponent<Image>();
                文本(go.transform, "等级文本");
                子(go, "空白");
                子(go, "锁");
                go.AddComponent<献祭装备格子>().用途 = 用途;
            }
            格子(p.gameObject, "目标", 献祭装备格子.格子用途.目标装备);
            p.祭品容器.SetParent(p.transform, false);
            for (int i = 0; i < 3; i++) 格子(p.祭品容器.gameObject, "祭品" + i, 献祭装备格子.格子用途.祭品);
        });
        挂<升级宝石面板UI>(子(h.锻造UI, "升级宝石面板"), p =>
        {
            foreach (FieldInfo f in typeof(升级宝石面板UI).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                if (f.IsDefined(typeof(SerializeField)) && (f.FieldType == typeof(Transform) || f.FieldType == typeof(TextMeshProUGUI)))
                    f.SetValue(p, f.FieldType == typeof(Transform) ? 子(p.gameObject, f.Name).transform : 文本(p.transform, f.Name));
        });
        // The talent panel: its node container, and the graph runtime that spawns a node per graph
        // node from the node prefab (its icon, points and learn button); the manager holds the panel
        // and the node tooltip with its script, closed until a node is hovered.
        GameObject 节点容器 = 子(h.天赋UI, "天赋容器");
        h.天赋UI.AddComponent<TalentGraphRuntime>().nodePrefab = 预制<天赋项>("天赋节点", 项 => 项.学习按钮.AddComponent<Button>()).gameObject;
        造<天赋管理器>(m =>
        {
            m.天赋UI = 挂<天赋UI>(h.天赋UI, t => t.天赋容器 = 节点容器.transform);
            m.天赋提示框 = 造<天赋提示框>().transform;
            待激活.Remove(m.天赋提示框.gameObject);
        });
        // The codex, its grid, its search box in its filter row, and its tooltip (0 the title, 1 the
        // text) under it, closed until an entry is hovered.
        挂<图鉴UI>(h.图鉴ui, t =>
        {
            t.图鉴容器.gameObject.AddComponent<GridLayoutGroup>();
            t.筛选根.transform.SetParent(t.transform, false);
            t.筛选输入框.transform.SetParent(t.筛选根.transform, false);
            t.图鉴提示框.transform.SetParent(t.transform, false);
            文本(t.图鉴提示框.transform, "标题");
            文本(t.图鉴提示框.transform, "描述");
            t.图鉴提示框.SetActive(false);
        });
        造<图鉴管理器>();
        挂<家园UI>(h.家园UI);
        挂<任务UI>(h.任务UI);
        挂<转职UI>(h.转职UI);
        gp.资源 = 挂<资源UI>(h.资源UI, r =>
        {
            // Each resource's anchor: 0 its background, 1 its icon, 2 its count.
            foreach (FieldInfo f in typeof(资源UI).GetFields())
                if (f.FieldType == typeof(材料base))
                {
                    材料base 锚 = 造<材料base>();
                    子(锚.gameObject, "底");
                    子(锚.gameObject, "图标").AddComponent<Image>();
                    文本(锚.transform, "数量");
                    f.SetValue(r, 锚);
                }
        });
        预制体(h, gp);
        // The hero's panel: its equipment slots and stat boxes (where the scene holds no such
        // script elsewhere), its stat rows, its skill icon (0 icon, 1 name, 2 level, 3 the "can
        // upgrade" mark) and the icon of a skill not learnt yet.
        var 场景中 = new List<Component>(UnityEngine.Object.FindObjectsOfType<Component>(true));
        h.单独角色属性框 = 造<大角色属性框>(f =>
        {
            foreach (FieldInfo 字段 in f.GetType().GetFields())
                if (typeof(MonoBehaviour).IsAssignableFrom(字段.FieldType) && 字段.FieldType != typeof(character) && 字段.GetValue(f) == null
                    && !场景中.Exists(x => 字段.FieldType.IsInstanceOfType(x)))
                    字段.SetValue(f, 造(字段.FieldType));
            for (int i = 0; i < 20; i++) 文本(f.属性容器.transform, "行" + i);
            f.学习技能框.SetActive(false); // the learn-skill box is closed
            // Its equipment slots, each for its kind of gear.
            foreach (var (格, 类型) in new[] { (f.头, EquipBase.装备类型.头盔), (f.手, EquipBase.装备类型.手套), (f.上衣, EquipBase.装备类型.衣服), (f.下衣, EquipBase.装备类型.裤子),
                (f.脚, EquipBase.装备类型.鞋子), (f.饰品, EquipBase.装备类型.饰品), (f.武器, EquipBase.装备类型.武器), (f.副手, EquipBase.装备类型.副手) })
            { 格.位置 = 仓库格子.存放位置.属性栏; 格.装备类型 = 类型; }
            f.技能预制体 = 放入库(UI物体("技能图标"));
            f.技能预制体.AddComponent<技能图标UI>().职业图标 = h.新角色UI技能图标.GetComponent<技能图标UI>().职业图标;
            f.技能预制体.AddComponent<技能加点管理>();
            子(f.技能预制体, "图").AddComponent<Image>();
            文本(f.技能预制体.transform, "名");
            文本(f.技能预制体.transform, "级");
            子(f.技能预制体, "可升");
            f.学习预制体 = 放入库(UI物体("学习图标"));
            f.学习预制体.AddComponent<学习图标>();
            文本(f.学习预制体.transform, "解锁");
            子(f.学习预制体, "可学");
            子(f.学习预制体, "未到");
        });
        // The bag's cells (after the hero's panel, whose equipment slots are cells of their own), in
        // the bag with its search box.
        gp.库存管理.背包容器.SetParent(h.背包.transform, false);
        gp.库存管理.筛选输入框.transform.SetParent(h.背包.transform, false);
        for (int i = 0; i < 45; i++)
        {
            仓库格子 格 = 子(gp.库存管理.背包容器.gameObject, "格子" + i).AddComponent<仓库格子>();
            格.icon = 子(格.gameObject, "icon").AddComponent<Image>();
            格.背景 = 子(格.gameObject, "背景").AddComponent<Image>();
            格.空白 = 子(格.gameObject, "空白").AddComponent<Image>();
            格.数量 = 文本(格.transform, "数量");
        }
        // The table of item prefabs that the save reloads items from; the parts fill it.
        gp.物品管理 = s.物品管理 = 造<物品管理>();
        // Each part's pieces (start/主场景.<part>.cs).
        建装备(h, gp, s);
        建技能(h, gp, s);
        建流程(h, gp, s);
        建队伍(h, gp, s);
        建物品(h, gp, s);
        建锻造(h, gp, s);
        建首领(h, gp, s);
        建家园(h, gp, s);
        连线();
        // The scene opens on the title's first page; the panels are closed until a button opens them.
        foreach (FieldInfo f in typeof(层级).GetFields())
            if (f.FieldType == typeof(GameObject) && Array.IndexOf(开着的, f.Name) < 0 && f.GetValue(h) is GameObject 面板)
                待激活.Remove(面板);
        唤醒();
        return s;
    }

    /// A reference to a script of the game's that the scene left unset points at the one live
    /// component of that type, as the scene's references do.
    static void 连线()
    {
        var 场景中 = new List<Component>();
        foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>(true))
            if (!c.transform.IsChildOf(库)) 场景中.Add(c);
        foreach (Component c in 场景中)
        {
            if (c.GetType().Assembly != typeof(GamePlay).Assembly) continue;
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.Assembly != typeof(GamePlay).Assembly || (UnityEngine.Object)f.GetValue(c) != null) continue;
                List<Component> 候选 = 场景中.FindAll(x => f.FieldType.IsInstanceOfType(x));
                if (候选.Count == 1) f.SetValue(c, 候选[0]);
            }
        }
    }

    static partial void 建装备(层级 h, GamePlay gp, 存档 s);
    static partial void 建技能(层级 h, GamePlay gp, 存档 s);
    static partial void 建流程(层级 h, GamePlay gp, 存档 s);
    static partial void 建队伍(层级 h, GamePlay gp, 存档 s);
    static partial void 建物品(层级 h, GamePlay gp, 存档 s);
    static partial void 建锻造(层级 h, GamePlay gp, 存档 s);
    static partial void 建首领(层级 h, GamePlay gp, 存档 s);
    static partial void 建家园(层级 h, GamePlay gp, 存档 s);

    static readonly string[] 开着的 = { "标题画面", "标题第一页", "开始游戏按钮", "木牌锚点", "家园UI" };

    // ---- the prefabs the first game needs (blank: no art) ----

    static void 预制体(层级 h, GamePlay gp)
    {
        h.标题第二页新角色UI = 放入库(角色卡("新角色卡"));
        // The market's three recruit slots are cards of the same layout.
        招募 市场 = h.招募UI.GetComponent<招募>();
        市场.容器.SetParent(h.招募UI.transform, false);
        for (int i = 0; i < 3; i++) 角色卡("招募格" + i).transform.SetParent(市场.容器, false);
        // Its pages under the panel (the mercenaries, the lucky market, the draws' rewards, closed
        // until a draw, its cards in their container); the reward card a prefab: its icon, quality
        // colour, name and text.
        foreach (GameObject 页 in new[] { 市场.佣兵市场UI, 市场.幸运集市UI, 市场.奖励UI }) 页.transform.SetParent(h.招募UI.transform, false);
        市场.奖励UI.SetActive(false);
        市场.奖励容器.SetParent(市场.奖励UI.transform, false);
        填充(放入库(市场.奖励项).AddComponent<抽取奖励项>(), 市场.奖励项.transform);
        // The activity page, found by its names as the recruit binds it: per pool its ten and fifty
        // buttons and its odds text, its hint box (closed) with a text; its button beside the pages.
        GameObject 活动 = 子(h.招募UI, "活动面板");
        活动.SetActive(false);
        for (int i = 1; i <= 3; i++)
        {
            GameObject 池 = 子(活动, "活动池" + i);
            子(池, "活动池" + i + "十连").AddComponent<Button>();
            子(池, "活动池" + i + "五十连").AddComponent<Button>();
            文本(池.transform, "活动池" + i + "说明");
        }
        文本(子(活动, "提示框").transform, "提示文本").transform.parent.gameObject.SetActive(false);
        子(h.招募UI, "活动按钮").AddComponent<Button>();
        // The headhunter: its loading bar, then each hero box with its one card.
        挂<招募读条>(h.招募读条框);
        foreach (GameObject 框 in new[] { h.招募角色框, h.招募角色框2, h.招募角色框3 })
            挂<猎头招募>(框, l =>
            {
                l.容器.SetParent(框.transform, false);
                角色卡("猎头卡").transform.SetParent(l.容器, false);
            });
        GameObject 图标 = 放入库(UI物体("技能图标"));
        子(图标, "图").AddComponent<Image>();
        文本(图标.transform, "名");
        // A skill icon's class in the skill tooltip's class row: 0 its icon, 2 its name.
        GameObject 职业图标 = 放入库(UI物体("职业图标"));
        子(职业图标, "图").AddComponent<Image>();
        子(职业图标, "框");
        文本(职业图标.transform, "名");
        图标.AddComponent<技能图标UI>().职业图标 = 职业图标;
        h.新角色UI技能图标 = 图标;

        // Each class's skills of each kind, and a portrait (hero) per class with its basic attack.
        foreach (FieldInfo f in typeof(技能层级表).GetFields())
            if (f.FieldType == typeof(技能表) && Enum.TryParse(f.Name, out character.职业 职业))
                f.SetValue(h.技能管理器, 技能表(职业));
        foreach (FieldInfo f in typeof(角色表).GetFields())
            if (f.Name.EndsWith("立绘表") && Enum.TryParse(f.Name.Replace("立绘表", ""), out character.职业 职业))
                ((List<GameObject>)f.GetValue(h.角色表)).Add(角色(职业.ToString(), 职业, (SkillBase)h.技能管理器.获得技能表(职业, "普通攻击")[0].GetComponent<SkillBase>()));

        // The first map's monsters and boss (a warrior's plain basic attack), the spawn portal, and a
        // node per map under 场景层.
        SkillBase 怪普攻 = 普通技能(character.职业.战士, SkillBase.种类.普攻, 1).GetComponent<SkillBase>();
        GameObject 怪(string 名, int 数量)
        {
            GameObject go = 角色(名, character.职业.战士, 怪普攻, true);
            go.GetComponent<Monster>().数量 = 数量;
            return go;
        }
        gp.刷怪.精灵之森上.Add(怪("史莱姆", 2));
        gp.刷怪.精灵之森上.Add(怪("蘑菇", 2));
        gp.刷怪.精灵之森BOSS表.Add(怪("树王", 1));
        // Each other map of the map panel (旧镇 to 远古竞技场): a monster in its first wave table (its
        // 上 table, or its one table) and its boss, named by the map; 天神塔遗迹's and 远古竞技场's
        // monsters and 远古竞技场's boss are the bosses' part's (start/主场景.首领.cs).
        for (战斗画面.场景 图 = 战斗画面.场景.旧镇; 图 <= 战斗画面.场景.远古竞技场; 图++)
        {
            if (图 < 战斗画面.场景.天神塔遗迹) (表(gp.刷怪, 图 + "上") ?? 表(gp.刷怪, 图.ToString())).Add(怪(图 + "怪物", 2));
            if (图 < 战斗画面.场景.远古竞技场) 表(gp.刷怪, 图 + "BOSS表").Add(怪(图 + "首领", 1));
        }
        // The codex's entry, and the drop on the ground with a material per quality (the gear:
        // start/主场景.装备.cs).
        h.图鉴ui.GetComponent<图鉴UI>().图鉴预制体 = 预制<图鉴项>("图鉴项").gameObject;
        // The small hint (the forge's locked buttons) shows its text in its first child.
        文本(h.小提示框.transform, "文本");
        gp.掉率配置.掉落物预制体 = 预制<掉落物>("掉落物", d =>
        {
            for (int i = 0; i < 7; i++) d.材质表.Add(new Material(Shader.Find("UI/Default")));
        }).gameObject;
        gp.刷怪.传送门 = 放入库(new GameObject("传送门"));
        // Each map node's ground layer "1", a tilemap whose collider (a box) has its top at the floor line (-2.7).
        foreach (string 名 in Enum.GetNames(typeof(战斗画面.场景)))
        {
            GameObject 节点 = new GameObject(名), 地面 = new GameObject("1");
            节点.transform.SetParent(h.场景层);
            地面.transform.SetParent(节点.transform);
            地面.AddComponent<UnityEngine.Tilemaps.Tilemap>();
            BoxCollider2D 碰撞体 = 地面.AddComponent<BoxCollider2D>();
            碰撞体.size = new Vector2(40f, 10f);
            碰撞体.offset = new Vector2(0f, -7.7f);
        }

        // The "start adventure" button over the first hero, and the sleep mark beside it.
        GameObject 开始 = 放入库(UI物体("开始冒险"));
        开始.AddComponent<UI跟随角色>();
        开始冒险 按钮 = 开始.AddComponent<开始冒险>();
        按钮.睡眠效果 = new List<GameObject>();
        按钮.勾 = 子(开始, "勾");
        h.战斗画面.GetComponent<战斗画面>().开始冒险UI = 开始;
        h.特殊效果.睡觉特效 = 放入库(UI物体("睡觉特效"));
        h.特殊效果.睡觉特效.AddComponent<UI跟随角色>();
        放入库(h.进入场景提示UI);
        // The portrait frame of each hero in the party; its skill icons: 0 and 1 the icon, 2 the name.
        h.角色框父级.角色头像框预制体 = 预制<角色头像>("角色头像框", 框 =>
        {
            框.技能预制体 = 放入库(UI物体("头像技能"));
            子(框.技能预制体, "图").AddComponent<Image>();
            子(框.技能预制体, "框").AddComponent<Image>();
            文本(框.技能预制体.transform, "名");
            框.技能预制体.AddComponent<技能图标UI>().职业图标 = 职业图标;
            填充(框.技能预制体.AddComponent<同步技能进度UI>(), 框.技能预制体.transform);
        }).gameObject;
        // The coin pool with its coin and diamond.
        造<货币对象池管理器>(池 =>
        {
            池.金币预制体 = 预制<货币拾取>("金币").gameObject;
            池.钻石预制体 = 预制<货币拾取>("钻石", 钻 => 钻.物品种类 = 货币拾取.种类.钻石).gameObject;
        });
        // The shared tooltips under 通用UI.
        GameObject 通用 = UI物体("通用UI");
        // The skill tooltip: 0 the level and 1 the icon (each in its first child), 3 and 4 marks, 7 to
        // 11 the texts, 13 the classes (in its third child).
        GameObject 技能提示 = 子(通用, "技能提示");
        for (int i = 0; i < 14; i++) 文本(技能提示.transform, "格" + i);
        文本(技能提示.transform.GetChild(0), "级");
        子(技能提示.transform.GetChild(1).gameObject, "图").AddComponent<Image>();
        for (int i = 0; i < 3; i++) 子(技能提示.transform.GetChild(13).gameObject, "职业" + i);
        技能提示.SetActive(false);
        // The career tooltip: 1 the name (its icon in its first child), 2 the description, 4 and 5 the
        // two advanced careers' icons, 7 and 8 their names (each in its first child).
        GameObject 职业提示 = 子(通用, "职业提示框");
        for (int i = 0; i < 9; i++) 子(职业提示, "格" + i).AddComponent(i == 4 || i == 5 ? typeof(Image) : typeof(TextMeshProUGUI));
        子(职业提示.transform.GetChild(1).gameObject, "图").AddComponent<Image>();
        for (int i = 7; i < 9; i++) 文本(职业提示.transform.GetChild(i), "名");
        职业提示.SetActive(false);
        // The stat tooltip: 0 its title, 1 its body.
        GameObject 属性提示 = 子(通用, "属性容器提示框");
        文本(属性提示.transform, "标题");
        文本(属性提示.transform, "内容");
        属性提示.SetActive(false);
    }

    /// A hero card (the title's, the market's): 1 holds the hero, 2 its name, 3 its stats (1: the
    /// stat rows, 3 and 4: HP and MP), 4 the skill icons, 6 the button (0 its text, 1 the price,
    /// 2 the lock text), 7 the class, 8 its icon, 9 the lock, 10 the level.
    static GameObject 角色卡(string 名)
    {
        GameObject 卡 = UI物体(名);
        for (int i = 0; i < 11; i++) 子(卡, "子" + i);
        卡.transform.GetChild(2).gameObject.AddComponent<TextMeshProUGUI>();
        for (int i = 0; i < 5; i++) 文本(卡.transform.GetChild(3), "属性" + i);
        for (int i = 0; i < 20; i++) 文本(卡.transform.GetChild(3).GetChild(1), "行" + i);
        卡.transform.GetChild(6).gameObject.AddComponent<Image>();
        for (int i = 0; i < 3; i++) 文本(卡.transform.GetChild(6), "按钮文本" + i);
        卡.transform.GetChild(7).gameObject.AddComponent<TextMeshProUGUI>();
        卡.transform.GetChild(7).gameObject.AddComponent<职业文本>();
        卡.transform.GetChild(8).gameObject.AddComponent<Image>();
        卡.transform.GetChild(9).gameObject.SetActive(false);
        创建角色预制体 脚本 = 卡.AddComponent<创建角色预制体>();
        脚本.价格文本 = 卡.transform.GetChild(6).GetChild(1).GetComponent<TextMeshProUGUI>();
        脚本.等级 = 文本(卡.transform.GetChild(10), "等级");
        return 卡;
    }

    static readonly character.职业[] 法师型 = { character.职业.法师, character.职业.冰法师, character.职业.雷法师, character.职业.炼金术士,
        character.职业.发明家, character.职业.火焰术士, character.职业.牧师, character.职业.主教, character.职业.神眷者 };

    /// A class's skill table: three skills of each kind (the learn box offers three), the career's own
    /// (start/主场景.技能.cs) first, plain ones in the rest, each with its growth, the active ones
    /// with a bullet.
    static 技能表 技能表(character.职业 职业)
    {
        技能表 表 = 放入库(new GameObject(职业 + "技能表")).AddComponent<技能表>();
        填充(表);
        foreach (SkillBase.种类 种类 in new[] { SkillBase.种类.普攻, SkillBase.种类.战技, SkillBase.种类.终结技 })
        {
            List<GameObject> 列 = 种类 == SkillBase.种类.普攻 ? 表.普攻 : 种类 == SkillBase.种类.战技 ? 表.战技 : 表.终结技;
            列.AddRange(职业技能表(职业, 种类));
            for (int i = 1; 列.Count < 3; i++) 列.Add(普通技能(职业, 种类, i));
            // Each skill and passive names the career whose table holds it (the skill tooltip's class row).
            列.ForEach(技 => 技.GetComponent<SkillBase>().可用职业 = new List<character.职业> { 职业 });
        }
        职业被动.TryGetValue(职业, out string[] 被动名);
        for (int i = 1; i <= 3; i++)
        {
            string 名 = 被动名 != null && i <= 被动名.Length ? 被动名[i - 1] : 职业 + "_被动" + i;
            GameObject 被 = 放入库(new GameObject(名));
            被动技能 被动 = 被.AddComponent<被动技能>();
            被动.技能名字 = 名;
            被动.icon = 空白图();
            被动.可用职业 = new List<character.职业> { 职业 };
            技能成长 被动成长 = (技能成长)被.AddComponent(成长类(名));
            被动成长.被动 = 被动;
            // A growth class that writes the passive's main text keeps it (被动技能.生成描述).
            被动成长.类型 = 被动成长.GetType() == typeof(技能成长) ? 技能成长.升级类型.被动技能 : 技能成长.升级类型.特殊被动技能;
            表.被动技能.Add(被);
        }
        return 表;
    }

    /// A hero (or, with 怪物, a monster: a Monster or the boss script 类) as its prefab holds it: the
    /// look with its sorting group, the body, the collider and the basic attack.
    static GameObject 角色(string 名, character.职业 职业, SkillBase 普攻, bool 怪物 = false, Type 类 = null)
    {
        GameObject go = 放入库(new GameObject(名));
        GameObject 外观 = new GameObject("外观");
        外观.AddComponent<UnityEngine.Rendering.SortingGroup>().transform.SetParent(go.transform);
        // The SPUM look: its first child holds the body, the second a part the load hides.
        new GameObject("身体").transform.SetParent(外观.transform);
        new GameObject("阴影").transform.SetParent(外观.transform);
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<CapsuleCollider2D>().offset = new Vector2(0f, 0.5f); // the feet at the pivot
        character c = 怪物 ? (character)go.AddComponent(类 ?? typeof(Monster)) : go.AddComponent<character>();
        c.Cname = 名;
        c.角色职业 = 职业;
        c.类型 = 怪物 ? character.角色类型.怪物 : character.角色类型.玩家;
        c.角色队伍 = 怪物 ? character.队伍.怪物 : character.队伍.玩家;
        c.level = 1;
        c.普攻 = 普攻;
        return go;
    }

    /// A prefab with T on it, its references inside it.
    static T 预制<T>(string 名, Action<T> 设置 = null) where T : Component
    {
        T c = 放入库(UI物体(名)).AddComponent<T>();
        填充(c, c.transform);
        设置?.Invoke(c);
        return c;
    }

    /// Missing art: a blank sprite.
    static Sprite 空白图() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    /// An item prefab of the scene's item table (物品管理), under the name the code and the save use.
    static T 物品<T>(GamePlay gp, string 名, int 品质, Action<T> 设置 = null) where T : Goodsbase
    {
        T g = 放入库(new GameObject(名)).AddComponent<T>();
        g.物品名字 = 名;
        g.品质 = 品质;
        g.数量 = 1;
        g.图标 = 空白图();
        设置?.Invoke(g);
        gp.物品管理.物品表.Add(g);
        return g;
    }

    /// An item of the item table that is used up, all at once if the player likes (chests, books).
    static T 消耗品<T>(GamePlay gp, string 名, int 品质) where T : Goodsbase =>
        物品<T>(gp, 名, 品质, 件 => 件.允许使用物品 = 件.允许使用全部 = 件.是消耗品 = true);

    /// The list field of that name on a component (a map's monster or drop table).
    static List<GameObject> 表(object 对象, string 名) => (List<GameObject>)对象.GetType().GetField(名)?.GetValue(对象);

    /// A buff layer's damage-over-time prefab, named by its type, a tick each 间隔 seconds.
    static GameObject 持续伤害Buff(Buff.buff类型 类型, float 间隔) => 预制<Buff>(类型.ToString(), b =>
    {
        b.buff名 = 类型.ToString();
        b.类型 = 类型;
        b.形式 = Buff.生效形式.持续伤害;
        b.伤害间隔 = 间隔;
    }).gameObject;

    static GameObject 放入库(GameObject go)
    {
        go.transform.SetParent(库, false);
        return go;
    }

    static GameObject 子(GameObject 父, string 名)
    {
        GameObject go = UI物体(名);
        go.transform.SetParent(父.transform, false);
        return go;
    }

    static TextMeshProUGUI 文本(Transform 父, string 名) => 子(父.gameObject, 名).AddComponent<TextMeshProUGUI>();

    // ---- filling a component as the scene would ----

    static Component 造(Type t) => (Component)typeof(主场景).GetMethod(nameof(造)).MakeGenericMethod(t).Invoke(null, new object[] { null });

    /// Each named field of c gets a fresh component of the field's type, built as 造 builds one.
    public static void 补(Component c, params string[] 字段)
    {
        foreach (string n in 字段)
        {
            FieldInfo f = c.GetType().GetField(n);
            f.SetValue(c, 造(f.FieldType));
        }
    }

    /// Each unset public field of c points at a fresh object, as a scene's references do (in a
    /// prefab, an object under 父, so that each copy has its own).
    public static void 填充(Component c, Transform 父 = null)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object v = f.GetValue(c);
            if (v is UnityEngine.Object o ? o != null : v != null) continue;
            Type t = f.FieldType;
            // A scene never holds a null list, array or string: Unity serializes them empty.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                f.SetValue(c, Activator.CreateInstance(t));
            else if (t.IsArray)
                f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
            else if (t == typeof(string))
                f.SetValue(c, "");
            // And a [Serializable] class of the game's as a fresh instance.
            else if (t.IsClass && t.IsSerializable && t.Assembly == typeof(GamePlay).Assembly && t.GetConstructor(Type.EmptyTypes) != null)
                f.SetValue(c, Activator.CreateInstance(t));
            // The library's own widgets (Image, Slider, Button...) on a UI object of their own; a
            // control with its graphic (an Image), which the pointer's raycast meets.
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly != typeof(GamePlay).Assembly && t != typeof(Transform))
            {
                GameObject go = 在(UI物体(f.Name), 父);
                Component 件 = go.AddComponent(t);
                if (件 is Selectable 控件) 控件.targetGraphic = go.AddComponent<Image>();
                f.SetValue(c, 件);
            }
            else if (f.FieldType == typeof(GameObject))
                f.SetValue(c, 在(UI物体(f.Name), 父));
            else if (f.FieldType == typeof(Transform))
                f.SetValue(c, 在(new GameObject(f.Name), 父).transform);
        }
    }

    static GameObject 在(GameObject go, Transform 父)
    {
        if (父 != null) go.transform.SetParent(父, false);
        return go;
    }

    public static GameObject UI物体(string 名)
    {
        var go = new GameObject(名);
        go.AddComponent<RectTransform>();
        return go;
    }

    /// An inactive object with T on it, its fields filled, then woken (Awake runs on activation).
    public static T 造<T>(Action<T> 设置 = null) where T : Component
    {
        return 挂(UI物体(typeof(T).Name), 设置);
    }

    /// T put on a scene object of the hub, as the scene holds it there.
    public static T 挂<T>(GameObject go, Action<T> 设置 = null) where T : Component
    {
        go.SetActive(false);
        T c = go.AddComponent<T>();
        填充(c);
        设置?.Invoke(c);
        if (待激活 != null) 待激活.Add(go); else go.SetActive(true);
        return c;
    }
}
