using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// The items' pieces of the main scene: the item prefabs of the table that the save reloads items
/// from (a stack, gems, the forgetting scrolls, the skins, a transmog, the legendary chests), the
/// use-count popup, the item tooltip, the bag's use menu and its cells' selection frame, and the
/// confirm panels of the scrolls, skins and transmog.
public static partial class 主场景
{
    static partial void 建物品(层级 h, GamePlay gp, 存档 s)
    {
        物品<Goodsbase>(gp, "铁矿", 1, g => g.价值 = 10);
        // Gems of a few qualities, each name with its stat (its value follows its quality).
        物品<镶嵌材料>(gp, "红宝石", 1, g => g.核心 = 镶嵌材料.核心属性.物理伤害);
        物品<镶嵌材料>(gp, "蓝宝石", 3, g => g.核心 = 镶嵌材料.核心属性.魔法伤害);
        物品<镶嵌材料>(gp, "黄宝石", 7, g => g.核心 = 镶嵌材料.核心属性.防御);
        // The forgetting scrolls: A the basic attack, B the battle skill, C the finisher, D the passive.
        for (int i = 0; i < 4; i++)
        {
            int 序号 = i;
            物品<遗忘卷轴>(gp, "遗忘卷轴" + (char)('A' + i), 3, g => { g.遗忘序号 = 序号; g.价值 = 100; g.允许使用物品 = true; });
        }
        // A skin for each class the demo keeps, of quality 3 to 7, in the recruit's skin pool of its
        // quality; its portrait follows the class's default ones (默认最大值), where 立绘序号 points.
        招募 市场 = h.招募UI.GetComponent<招募>();
        for (int i = 0; i < gp.demo允许职业表.Count; i++)
        {
            character.职业 职业 = gp.demo允许职业表[i];
            var 立绘表 = (List<GameObject>)typeof(角色表).GetField(职业 + "立绘表").GetValue(h.角色表);
            typeof(角色表).GetField(职业 + "默认最大值").SetValue(h.角色表, 立绘表.Count);
            立绘表.Add(角色(职业 + "1", 职业, 立绘表[0].GetComponent<character>().普攻));
            皮肤base 皮肤 = 物品<皮肤base>(gp, "皮肤_" + 职业 + "1", 3 + i, k => { k.立绘序号 = 1; k.适配职业.Add(职业); k.允许使用物品 = true; });
            ((List<GameObject>)typeof(招募).GetField("皮肤池" + (3 + i)).GetValue(市场)).Add(皮肤.gameObject);
        }
        // A transmog for warriors: a look-only prefab laid over the hero; the transmog manager
        // lists it (the one the game starts before the scene, else the scene's).
        GameObject 外观 = 放入库(new GameObject("战争女神外观"));
        外观.AddComponent<SpriteRenderer>();
        幻化base 幻化 = 物品<幻化base>(gp, "幻化_战争女神", 5, x =>
        {
            x.幻化ID = x.物品名字;
            x.幻化预制体 = 外观;
            x.效果类型 = 幻化效果类型.战争女神;
            x.适配职业.Add(character.职业.战士);
            x.允许使用物品 = true;
        });
        (幻化管理器.Instance != null ? 幻化管理器.Instance : 造<幻化管理器>()).幻化物品列表.Add(幻化);
        // The legendary bosses' other chests (GamePlay's; the king's is in 主场景.首领.cs), of the
        // king's quality, items of the item table, which the save reloads them from: 污秽 (difficulty
        // 6) at the level its description names (400; its gear 400 to 500), 勇者 at the chest's own
        // default level (100).
        宝箱base 宝箱(string 名) => 消耗品<宝箱base>(gp, 名, 7);
        宝箱base 污秽 = 宝箱("污秽宝箱");
        污秽.等级 = 400;
        gp.污秽宝箱 = 污秽.gameObject;
        gp.勇者宝箱 = 宝箱("勇者宝箱").gameObject;
        // The use-count popup of the chests and experience books, closed until an item asks for a
        // count: 0 its text, 数量Slider (the count, its 标题 the count's text), the 是 and 否 buttons.
        GameObject 数量弹窗 = 子(h.gameObject, "确认使用物品数量UI");
        数量弹窗.SetActive(false);
        文本(数量弹窗.transform, "描述");
        文本(子(数量弹窗, "数量Slider").AddComponent<Slider>().transform, "标题");
        子(数量弹窗, "是").AddComponent<Button>();
        子(数量弹窗, "否").AddComponent<Button>();
        数量弹窗.AddComponent<确认使用物品数量UI>();
        // The item tooltip (gems, materials, a bag item), a UI object closed until an item is
        // hovered: 0 the icon, 1 the name, 2 the description, 3 the value (in its first child),
        // 4 the quality.
        GameObject 物品提示 = h.物品提示.gameObject;
        物品提示.SetActive(false);
        h.物品提示 = 物品提示.AddComponent<RectTransform>();
        子(物品提示, "图标").AddComponent<Image>();
        文本(h.物品提示, "名字");
        文本(h.物品提示, "描述");
        文本(子(物品提示, "价值").transform, "数值");
        文本(h.物品提示, "品质");

        // The bag's use menu, closed until a cell is clicked, with its buttons.
        GameObject 菜单 = s.bb.使用物品菜单;
        菜单.SetActive(false);
        使用菜单 m = 菜单.AddComponent<使用菜单>();
        m.背包管理 = s.bb;
        GameObject 按钮(string 名, UnityAction 点击)
        {
            GameObject go = 子(菜单, 名);
            go.AddComponent<Button>().onClick.AddListener(点击);
            return go;
        }
        m.锁定 = 按钮("锁定", m.点击锁定);
        m.取消锁定 = 按钮("取消锁定", m.点击取消锁定);
        m.使用物品 = 按钮("使用物品", s.bb.click_使用物品);
        m.拆分 = 按钮("拆分", m.点击拆分);
        // The bag's page bar in the bag (刷新解锁 shows its children as pages 1 to 9): each page an
        // Image and a button with its 点击容器 (its number, its price in gold, 10,000 more a page) and
        // the children it switches: 0 the lock, 1 the number, 2 the price, 3 the hover highlight.
        s.bb.解锁层.SetParent(h.背包.transform, false);
        for (int i = 1; i <= 9; i++)
        {
            GameObject 页 = 子(s.bb.解锁层.gameObject, "页" + i);
            页.AddComponent<Image>();
            点击容器 容器 = 页.AddComponent<点击容器>();
            容器.背包管理 = s.bb;
            容器.序号 = i;
            容器.金额 = (i - 1) * 10000;
            子(页, "锁");
            文本(页.transform, "数字");
            文本(页.transform, "价格").text = 容器.金额.ToString("N0");
            子(页, "高亮");
            页.AddComponent<Button>().onClick.AddListener(容器.clikc_this);
        }
        // The bag's drag ghost shows only while a piece is dragged.
        s.bb.拖拽替身.gameObject.SetActive(false);
        // Each bag cell's selection frame, shown on the cell clicked.
        foreach (Transform 格 in s.bb.背包容器)
        {
            GameObject 框 = 子(格.gameObject, "选中框");
            框.SetActive(false);
            格.GetComponent<仓库格子>().选中框 = 框;
        }
        // The gear tooltip (its name, stats, value and level) and in it the worn piece's to compare,
        // closed until a piece is hovered.
        装备提示框 提示框(GameObject go)
        {
            go.SetActive(false);
            装备提示框 t = go.AddComponent<装备提示框>();
            填充(t, go.transform);
            t.大角色框 = h.单独角色属性框;
            return t;
        }
        提示框(h.装备提示框).对比提示 = 提示框(子(h.装备提示框, "对比提示"));
        // The confirm panels, closed until an item is used: the skin and transmog one asks in its
        // first child; the scroll's shows 0 its text, 1 the refund (0 the gold mark, 1 the diamond).
        gp.确认使用物品.SetActive(false);
        文本(gp.确认使用物品.transform, "文本");
        gp.确认使用遗忘卷轴.SetActive(false);
        文本(gp.确认使用遗忘卷轴.transform, "描述");
        GameObject 返还 = 文本(gp.确认使用遗忘卷轴.transform, "返还").gameObject;
        子(返还, "金币");
        子(返还, "钻石");
        gp.确认使用遗忘卷轴.AddComponent<遗忘卷轴UI>();
    }
}
