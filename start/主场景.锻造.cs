using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// The forge's pieces of the main scene: the affix prefabs (in the drop config's pool config,
/// where the forge, the drops, the save and the codex look them up), the forge materials in the
/// item table (their pools: Resources/锻造词条池配置.json), the forge's picker, kit and auto-forge
/// target, the materials' tooltip, the shop's goods and blessing draw, the codex's text item.
public static partial class 主场景
{
    static partial void 建锻造(层级 h, GamePlay gp, 存档 s)
    {
        // The affixes, a blank object each with its class's component (词条base where it has none),
        // of the type their text reads them by. The maps' pools: the first map's holds the seven
        // positive ones as general weapon affixes, 宠物协同 and one negative; the exclusive ones (the
        // drop config's 专属装备词条_禁入全局池, kept out of the global pool) stand in the pools of the
        // maps their code names: 镜世界's (its 镜世界词条辅助), 南天门's and 花果山's (东方神话),
        // 彩虹桥's and 阿斯加德's (诸神黄昏). The global lists hold the rest: by the weapon type the drop
        // config ties them to, else general (forged onto weapons alone where the gear's type check keeps
        // them to weapons: 武器词条_, the weapon types'); the accessory and off-hand classes (饰品_/副手_)
        // and the three that check keeps to accessories; the negative ones.
        GameObject 词条(string 名, bool 正面 = true, 词条base.词条类型 类型 = 词条base.词条类型.特殊效果, System.Type 类 = null,
            词条base.锻造词条部位 部位 = 词条base.锻造词条部位.通用)
        {
            词条base t = (词条base)放入库(new GameObject(名)).AddComponent(类 ?? typeof(词条base));
            t.词条名称 = 名;
            t.正面词条 = 正面;
            t.类型 = 类型;
            t.锻造部位 = 部位;
            return t.gameObject;
        }
        void 词条表(List<GameObject> 列表, string[] 名单, bool 正面 = true, 词条base.词条类型 类型 = 词条base.词条类型.特殊效果,
            System.Type 类 = null, 词条base.锻造词条部位 部位 = 词条base.锻造词条部位.通用)
        {
            foreach (string 名 in 名单) 列表.Add(词条(名, 正面, 类型, 类, 部位));
        }
        词条池配置 全局 = gp.掉率配置.词条池 = ScriptableObject.CreateInstance<词条池配置>();
        词条池配置.场景词条池 池(战斗画面.场景 场景)
        {
            var p = new 词条池配置.场景词条池 { 场景 = 场景 };
            全局.场景词条池列表.Add(p);
            return p;
        }
        var 精灵之森 = 池(战斗画面.场景.精灵之森);
        词条表(精灵之森.通用武器词条列表, new[] { "词条_坚韧", "词条_铁壁", "词条_不屈意志", "词条_魔力泉源", "词条_生命涌泉", "词条_守护之力", "词条_幸运星" });
        词条表(精灵之森.通用武器词条列表, new[] { "词条_宠物协同" }, 类: typeof(传奇专属词条));
        精灵之森.负面词条列表.Add(词条("词条_增加负面", false));
        词条表(池(战斗画面.场景.镜世界).通用武器词条列表, new[] { "词条_毒法师", "词条_七分熟", "词条_触手", "词条_充电", "词条_破刃", "词条_挖矿" },
            类: typeof(传奇专属词条));
        var 东方 = new List<GameObject>();
        词条表(东方, new[] { "词条_镇压", "词条_定乾坤", "词条_八九玄功", "词条_超度", "词条_吐纳" }, 类: typeof(传奇专属词条));
        池(战斗画面.场景.南天门).通用武器词条列表.AddRange(东方);
        池(战斗画面.场景.花果山).通用武器词条列表.AddRange(东方);
        var 诸神 = new List<GameObject>();
        词条表(诸神, new[] { "词条_神王", "词条_丰饶", "词条_盾反", "词条_震慑", "词条_变形术", "词条_雷神之锤" }, 类: typeof(传奇专属词条));
        池(战斗画面.场景.彩虹桥).通用武器词条列表.AddRange(诸神);
        池(战斗画面.场景.阿斯加德).通用武器词条列表.AddRange(诸神);
        词条表(全局.全局武器通用词条列表, new[] {
            "词条_溢出", "词条_抗生素", "词条_勒索", "词条_绩效奖金", "词条_金币磁铁", "词条_金牌", "词条_银牌", "词条_铜牌", "词条_魔法免疫", "词条_色诱之术", "词条_诈死", "词条_强力嘲讽",
            "词条_智能圣杯", "词条_克莱因杯", "词条_冰球", "词条_堕落圣杯", "词条_兽王虐杀", "词条_稳重", "词条_毒刺", "词条_狼人血统", "词条_执行者", "词条_征服者",
            "词条_嗜血狂热", "词条_满月之力", "词条_穿透之力", "词条_召唤增幅", "词条_熔炉之心", "词条_治疗增幅", "词条_吸收体质", "词条_充沛魔力", "词条_荆棘之甲",
            "词条_冷却加速", "词条_弱点猎手", "词条_元素亲和", "词条_破甲者", "词条_连击大师", "词条_暴击风暴", "词条_先手优势", "词条_末日审判", "词条_连锁反应",
            "词条_毒素扩散", "词条_双重打击", "词条_连锁冻结", "词条_闪避大师", "词条_生命之链", "词条_钻石探测", "词条_灵魂守卫", "词条_因果律", "词条_死灵铠甲",
            "词条_元素大师", "词条_命运齿轮", "词条_倔强", "词条_凝固", "词条_合金圣光", "词条_狂暴打击", "词条_余震", "词条_镜像反射", "词条_技能增幅", "词条_时间裂缝",
            "词条_灵魂收割", "词条_星辰引力", "词条_虹吸领域", "词条_血之契约", "词条_致命一击", "词条_赌徒之心", "词条_命运之刃", "词条_急救本能", "词条_灵魂虹吸", "词条_替罪",
            "词条_奉献", "词条_剑神", "词条_火焰剑", "词条_兔子炸弹", "词条_披萨", "词条_商业保险", "词条_伪人", "词条_复活吧我的爱人", "词条_抢经验", "词条_振金盾",
            "词条_元素抗性", "词条_冥想专注", "词条_净化之光", "词条_创世之力", "词条_同步打击", "词条_嘲讽光环", "词条_回春术", "词条_团队治愈", "词条_圣光强化",
            "词条_复苏之风", "词条_寒冰穿刺", "词条_应急护盾", "词条_影子步", "词条_战吼", "词条_战场机动", "词条_战斗冥想", "词条_末日倒计时", "词条_熔炉之主", "词条_疾风步",
            "词条_移速之风", "词条_能量转化", "词条_觉悟", "词条_防御强化", "词条_暗影侵蚀", "词条_嫁祸" });
        词条表(全局.全局武器通用词条列表, new[] {
            "武器词条_奎托斯之魂", "武器词条_梅林之魂", "武器词条_太阳之魂", "武器词条_索尔之魂", "武器词条_天使之魂", "武器词条_堕天使之魂", "武器词条_神罚", "武器词条_萨满祭司",
            "武器词条_化学燃料", "武器词条_长跑冠军" }, 类型: 词条base.词条类型.属性增伤, 部位: 词条base.锻造词条部位.武器);
        词条表(全局.全局武器通用词条列表, new[] {
            "武器词条_剑魂", "武器词条_追魂", "武器词条_献祭仪式", "武器词条_祷告仪式", "武器词条_左撇子", "武器词条_武器淬毒", "武器词条_血族祖先" },
            部位: 词条base.锻造词条部位.武器);
        全局.全局武器通用词条列表.Add(词条("词条_生命偷取", 类型: 词条base.词条类型.吸血));
        词条表(全局.全局剑词条列表, new[] {
            "词条_影分身之术", "词条_致命暗袭", "词条_亡者之握", "词条_灵魂裂变", "词条_血怒狂化", "词条_圣盾守护", "词条_万剑归宗", "词条_气海爆发" }, 部位: 词条base.锻造词条部位.武器);
        词条表(全局.全局法杖词条列表, new[] {
            "词条_球状闪电", "词条_雷霆链", "词条_元素炸弹", "词条_烈焰风暴", "词条_神圣裁决", "词条_天使之翼" }, 部位: 词条base.锻造词条部位.武器);
        词条表(全局.全局弓词条列表, new[] { "词条_穿甲弹", "词条_自然共鸣箭" }, 部位: 词条base.锻造词条部位.武器);
        词条表(全局.全局饰品词条列表, new[] { "词条_龟壳", "词条_皇帝的新装", "词条_奢侈品" }, 部位: 词条base.锻造词条部位.饰品);
        foreach (string 名 in new[] {
            "狂怒之戒", "龙牙项链", "血月徽章", "雷霆手环", "刺客印记", "守护者护符", "大地之心", "荆棘腰带", "寒冰护盾戒指", "不屈意志项链", "时光沙漏", "幸运四叶草",
            "贤者之石", "灵魂链接项链", "魔力之源戒指", "变形者面具", "凤凰羽毛", "虚空之眼", "命运骰子", "永恒之戒" })
            全局.全局饰品词条列表.Add(词条("饰品_" + 名, 类: typeof(词条base).Assembly.GetType("饰品词条_" + 名), 部位: 词条base.锻造词条部位.饰品));
        foreach (string 名 in new[] {
            "精灵箭袋", "猎人陷阱包", "游侠徽记", "奥术魔典", "冰霜法球", "雷霆符文书", "圣光圣经", "祝福香炉", "神谕水晶", "炼金药剂包", "机械臂", "火焰催化剂", "钢铁壁垒",
            "战争号角", "暗影苦无袋", "忍者烟雾弹", "金刚拳套", "气功卷轴", "死灵之书", "灵魂灯笼" })
            全局.全局副手词条列表.Add(词条("副手_" + 名, 类: typeof(词条base).Assembly.GetType("副手词条_" + 名), 部位: 词条base.锻造词条部位.副手));
        词条表(全局.全局负面词条列表, new[] { "词条_无力", "词条_缺钙", "词条_骨折", "词条_惊吓", "词条_赔偿", "词条_保护费" }, false);

        // The forge materials, each kind the forge asks for; the adding ones draw from the pools of
        // the shipped config, the lock and the cleaner name an affix on the gear.
        void 材料(string 名, 锻造材料base.锻造材料类型 类型, int 品质, bool 指定词条 = false, float 负面概率 = 0) =>
            物品<锻造材料base>(gp, 名, 品质, m =>
            {
                m.主描述 = 名 + "描述";
                m.锻造类型 = 类型;
                m.是否指定词条 = 指定词条;
                m.指定基础词条 = false;
                m.负面概率 = 负面概率;
            });
        材料("锻造_极品磨刀石", 锻造材料base.锻造材料类型.增加物理词条, 5);
        材料("锻造_极品魔法水晶", 锻造材料base.锻造材料类型.增加魔法词条, 5);
        材料("锻造_极品光明石", 锻造材料base.锻造材料类型.增加辅助词条, 5);
        材料("锻造_极品清洁剂", 锻造材料base.锻造材料类型.清除负面词条, 5);
        材料("锻造_锁定石", 锻造材料base.锻造材料类型.锁定词条, 6, true);
        材料("锻造_老虎机", 锻造材料base.锻造材料类型.全部重铸, 6);
        // The lower ones that the materials' texts name, each with its chance of a negative affix:
        // the poor cleaner (quality 1), the polluted stones below the 极品 ones, the good cleaner.
        材料("锻造_劣质清洁剂", 锻造材料base.锻造材料类型.清除负面词条, 1, 负面概率: 0.5f);
        材料("锻造_污染的磨刀石", 锻造材料base.锻造材料类型.增加物理词条, 3, 负面概率: 0.25f);
        材料("锻造_污染的魔法水晶", 锻造材料base.锻造材料类型.增加魔法词条, 3, 负面概率: 0.25f);
        材料("锻造_污染的光明石", 锻造材料base.锻造材料类型.增加辅助词条, 3, 负面概率: 0.25f);
        材料("锻造_优质清洁剂", 锻造材料base.锻造材料类型.清除负面词条, 4, 负面概率: 0.125f);
        // The recruit's forge draw picks from the item table's forge materials and its gems.
        招募 市场 = h.招募UI.GetComponent<招募>();
        foreach (Goodsbase g in gp.物品管理.物品表)
            (g is 锻造材料base ? 市场.锻造材料池 : g is 镶嵌材料 ? 市场.宝石池 : null)?.Add(g.gameObject);

        // The forge: the affix picker's row (0 its text), each slot's "chosen" tag (0 its text), and
        // the auto-forge's target: the whetstone's 坚韧, 铁壁 thrown back.
        锻造台UI 台 = h.锻造UI.GetComponent<锻造台UI>();
        台.指定词条项 = 预制<选择词条项>("指定词条项", x => 文本(x.transform, "文本")).gameObject;
        // The picker's rows sit in its container, in the picker, closed until a lock names an affix.
        台.指定词条容器.SetParent(台.指定词条UI.transform, false);
        台.指定词条UI.SetActive(false);
        foreach (Transform 槽 in 台.锻造材料容器) 文本(槽.GetComponent<材料项>().指定.transform, "文本");
        锻造目标模板 目标 = h.锻造UI.AddComponent<锻造目标模板>();
        目标.必需词条.Add("词条_坚韧");
        目标.黑名单词条.Add("词条_铁壁");
        // The auto-forge's entry button on the forge (its Button comes with it), its background the
        // graphic that the forge greys below the unlock level; the forge finds it by its name.
        GameObject 自动锻造 = 子(h.锻造UI, "自动锻造按钮");
        自动锻造.AddComponent<自动锻造按钮入口>();
        自动锻造.GetComponent<Button>().targetGraphic = 自动锻造.AddComponent<Image>();
        // The sacrifice's entry button on the forge, its background and text in it; its entry script
        // opens the sacrifice panel through the forge it sits under.
        台.献祭装备入口按钮.transform.SetParent(h.锻造UI.transform, false);
        台.献祭装备入口按钮背景.transform.SetParent(台.献祭装备入口按钮.transform, false);
        台.献祭装备入口按钮文本.transform.SetParent(台.献祭装备入口按钮.transform, false);
        台.献祭装备入口按钮.gameObject.AddComponent<献祭装备按钮入口>();

        // The forge kit beside the bag: its stock cells (icon, quality colour, count), the drag
        // image, the gem merge slots, the odds and the result labels (each a frame with its text)
        // and the gem auto-merge.
        挂<锻造工具包>(s.bb.锻造小包UI, k =>
        {
            k.容器.SetParent(k.transform, false);
            k.锻造格子预制体 = 预制<宝石格子项>("锻造格子").gameObject;
            k.拖拽图片.AddComponent<Image>();
            k.拖拽图片.SetActive(false);
            k.鼠标落点项 = k.当前拖拽物品 = k.出品物品 = null; // nothing dragged, hovered or made yet
            foreach (string 名 in new[] { "合成1", "合成2", "合成3", "出品项" })
                typeof(锻造工具包).GetField(名).SetValue(k, 挂<宝石合成台项>(子(k.gameObject, 名), x => x.是导出项 = 名 == "出品项"));
            foreach (Transform 标签 in new[] { k.成功概率, k.合成结果 }) 文本(子(标签.gameObject, "框").transform, "文本");
            k.gameObject.AddComponent<自动合成控制器>();
        });
        // The forge materials' tooltip on the hub, its text inside it; it hides itself at start,
        // until a kit material is hovered.
        挂<锻造材料提示框>(子(h.gameObject, "锻造材料提示框"), t => t.内容文本.transform.SetParent(t.transform, false));

        // The shop: its goods (a diamond pack, a whetstone, a rename card too dear for a first game)
        // in a cell each, and the blessing draw (off, as the code has it: the tab sells blessings)
        // with its blessings (0 name, 1 description, 2 the hold fill) and its qualities.
        商店UI 店 = h.商店UI.GetComponent<商店UI>();
        店.商品面板.transform.SetParent(店.transform, false);
        店.赐福面板.transform.SetParent(店.transform, false);
        店.商品容器 = 子(店.商品面板, "商品容器").transform;
        店.商品格预制体 = 预制<商店商品格>("商品格").gameObject;
        商店商品配置 商品(string 名, int 金币, System.Action<商店商品配置> 设置)
        {
            商店商品配置 c = ScriptableObject.CreateInstance<商店商品配置>();
            c.name = 名;
            c.显示名Key = 名;
            c.金币价格 = 金币;
            设置(c);
            return c;
        }
        店.商品列表.Add(商品("商店_钻石礼包", 1000, c => { c.是钻石礼包 = true; c.获得钻石数 = 10; }));
        店.商品列表.Add(商品("锻造_极品磨刀石", 1500, c => c.物品预制体 = gp.物品管理.物品表.Find(x => x.物品名字 == "锻造_极品磨刀石").gameObject));
        店.商品列表.Add(商品("改名卡", 100000, c => { c.是资源商品 = true; c.对应资源类型 = 资源UI.资源类型.改名卡; }));
        GameObject 赐福(GamePlay.全局赐福 种类, int 数值)
        {
            GameObject go = 放入库(UI物体(种类.ToString()));
            go.AddComponent<Image>();
            文本(go.transform, "名称");
            文本(go.transform, "描述");
            子(go, "进度").AddComponent<Image>();
            赐福base b = go.AddComponent<赐福base>();
            b.赐福 = 种类;
            b.数值 = 数值;
            b.背景图 = 空白图();
            return go;
        }
        挂<赐福抽卡面板>(店.赐福面板, p =>
        {
            p.赐福表.Add(赐福(GamePlay.全局赐福.火之王赐福, 10));
            p.赐福表.Add(赐福(GamePlay.全局赐福.冰之王赐福, 10));
            p.赐福表.Add(赐福(GamePlay.全局赐福.战争之王赐福, 15));
            p.赐福表.Add(赐福(GamePlay.全局赐福.夜之王赐福, 10));
            p.赐福表.Add(赐福(GamePlay.全局赐福.自然之王赐福, 10));
            p.赐福表.Add(赐福(GamePlay.全局赐福.骑士之王赐福, 10));
            p.赐福表.Add(赐福(GamePlay.全局赐福.法师之王赐福, 10));
            p.赐福表.Add(赐福(GamePlay.全局赐福.死亡之王赐福, 10));
            float[] 权重 = { 0.6f, 0.25f, 0.1f, 0.05f }, 倍率 = { 1f, 1.5f, 2f, 3f };
            for (int i = 0; i < 4; i++)
                p.品质列表.Add(new 赐福抽卡面板.品质配置 { 品质 = (赐福抽卡面板.卡牌品质)i, 权重 = 权重[i], 数值倍率 = 倍率[i] });
        });
        gp.放大卡牌赐福.AddComponent<Image>();
        // The blessing's name, text and time left sit on its card, hidden with it; a loaded save's
        // blessing shows its card from the blessing table.
        foreach (Component 文 in new Component[] { gp.赐福名称, gp.赐福描述, gp.卡牌倒计时文本 })
            文.transform.SetParent(gp.卡牌赐福.transform, false);
        gp.赐福预制体表.AddRange(店.赐福面板.GetComponent<赐福抽卡面板>().赐福表.ConvertAll(卡 => 卡.GetComponent<赐福base>()));

        // The blessing tab's direct sale: each blessing of the draw's table as goods, for gold
        // (普通), for home coins (精品) and, legendary (传说), for the home's fruit; the code names
        // them. Its auto-renew toggle and texts sit in the goods panel, which shows the sale.
        foreach (GameObject 卡 in 店.赐福面板.GetComponent<赐福抽卡面板>().赐福表)
            foreach (var (品质, 金币, 家园币, 果实) in new[] { (0, 1000, 0, 0), (2, 0, 6000, 0), (3, 0, 0, 10) })
                店.商品列表.Add(商品("赐福_" + 卡.name + "_" + 品质, 金币, c =>
                {
                    c.显示名Key = "";
                    c.是赐福商品 = true;
                    c.赐福预制体 = 卡;
                    c.赐福品质 = 品质;
                    c.赐福家园币价格 = 家园币;
                    if (果实 > 0) c.传奇赐福家园物品需求.Add(new 赐福家园物品需求 { 类型 = 赐福家园物品需求.物品类型.果实, 果实类型 = 家园系统.果实类型.牧草果, 数量 = 果实 });
                }));
        foreach (Component 续费 in new Component[] { 店.赐福直售_自动续费勾, 店.赐福直售_自动续费文本, 店.赐福直售_续费价格文本 })
            续费.transform.SetParent(店.商品面板.transform, false);

        // The skin tab: a cell for each skin of the item table, for diamonds by its quality.
        店.皮肤面板.transform.SetParent(店.transform, false);
        店.皮肤容器 = 子(店.皮肤面板, "皮肤容器").transform;
        填充(放入库(店.皮肤格预制体).AddComponent<商店商品格>(), 店.皮肤格预制体.transform);
        foreach (Goodsbase g in gp.物品管理.物品表)
            if (g is 皮肤base)
                店.皮肤列表.Add(商品(g.物品名字, 0, c => { c.物品预制体 = g.gameObject; c.钻石价格 = 10000 * g.品质; }));

        // The codex's text item (its centred, left and right texts), for the sets and affixes.
        h.图鉴ui.GetComponent<图鉴UI>().纯文本项预制体 = 预制<纯文字项>("纯文本项").gameObject;
    }
}
