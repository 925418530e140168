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
        // The affixes: the first map's pool holds the positive ones as general weapon affixes and
        // one negative.
        GameObject 词条(string 名, bool 正面)
        {
            词条base t = 放入库(new GameObject(名)).AddComponent<词条base>();
            t.词条名称 = 名;
            t.正面词条 = 正面;
            return t.gameObject;
        }
        var 池 = new 词条池配置.场景词条池 { 场景 = 战斗画面.场景.精灵之森 };
        foreach (string 名 in new[] { "词条_坚韧", "词条_铁壁", "词条_不屈意志", "词条_魔力泉源", "词条_生命涌泉", "词条_守护之力", "词条_幸运星" })
            池.通用武器词条列表.Add(词条(名, true));
        池.负面词条列表.Add(词条("词条_增加负面", false));
        gp.掉率配置.词条池 = ScriptableObject.CreateInstance<词条池配置>();
        gp.掉率配置.词条池.场景词条池列表.Add(池);

        // The forge materials, each kind the forge asks for; the adding ones draw from the pools of
        // the shipped config, the lock and the cleaner name an affix on the gear.
        void 材料(string 名, 锻造材料base.锻造材料类型 类型, int 品质, bool 指定词条 = false) =>
            物品<锻造材料base>(gp, 名, 品质, m =>
            {
                m.主描述 = 名 + "描述";
                m.锻造类型 = 类型;
                m.是否指定词条 = 指定词条;
                m.指定基础词条 = false;
            });
        材料("锻造_极品磨刀石", 锻造材料base.锻造材料类型.增加物理词条, 5);
        材料("锻造_极品魔法水晶", 锻造材料base.锻造材料类型.增加魔法词条, 5);
        材料("锻造_极品光明石", 锻造材料base.锻造材料类型.增加辅助词条, 5);
        材料("锻造_极品清洁剂", 锻造材料base.锻造材料类型.清除负面词条, 5);
        材料("锻造_锁定石", 锻造材料base.锻造材料类型.锁定词条, 6, true);
        材料("锻造_老虎机", 锻造材料base.锻造材料类型.全部重铸, 6);

        // The forge: the affix picker's row (0 its text), each slot's "chosen" tag (0 its text), and
        // the auto-forge's target: the whetstone's 坚韧, 铁壁 thrown back.
        锻造台UI 台 = h.锻造UI.GetComponent<锻造台UI>();
        台.指定词条项 = 预制<选择词条项>("指定词条项", x => 文本(x.transform, "文本")).gameObject;
        foreach (Transform 槽 in 台.锻造材料容器) 文本(槽.GetComponent<材料项>().指定.transform, "文本");
        锻造目标模板 目标 = h.锻造UI.AddComponent<锻造目标模板>();
        目标.必需词条.Add("词条_坚韧");
        目标.黑名单词条.Add("词条_铁壁");
        // The auto-forge's entry button on the forge (its Button comes with it), its background the
        // graphic that the forge greys below the unlock level; the forge finds it by its name.
        GameObject 自动锻造 = 子(h.锻造UI, "自动锻造按钮");
        自动锻造.AddComponent<自动锻造按钮入口>();
        自动锻造.GetComponent<Button>().targetGraphic = 自动锻造.AddComponent<Image>();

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
        // in a cell each, and the blessing draw with its blessings (0 name, 1 description, 2 the
        // hold fill) and its qualities.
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
            p.启用抽卡模式 = true;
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

        // The codex's text item (its centred, left and right texts), for the sets and affixes.
        h.图鉴ui.GetComponent<图鉴UI>().纯文本项预制体 = 预制<纯文字项>("纯文本项").gameObject;
    }
}
