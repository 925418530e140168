using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// The team's and the hero panel's pieces of the main scene: the headhunter's hint, the dismiss box,
/// the skill comparison tooltip, the learn-skill box, the class change, the rebirth, the rename box
/// and the cheat panel.
public static partial class 主场景
{
    static partial void 建队伍(层级 h, GamePlay gp, 存档 s)
    {
        // The headhunter's hint (résumés short, roster full) is a text on the recruit panel, closed.
        招募 市场 = h.招募UI.GetComponent<招募>();
        市场.提示猎头没材料.transform.SetParent(h.招募UI.transform, false);
        市场.提示猎头没材料.AddComponent<TextMeshProUGUI>();
        市场.提示猎头没材料.SetActive(false);
        // The dismiss box: 0 the description, 1 the soul stones it pays.
        文本(h.解雇提示框.transform, "描述");
        文本(h.解雇提示框.transform, "获得");
        h.解雇提示框.SetActive(false);
        // The skill comparison tooltip with its texts; the line spacing spreads the two descriptions.
        h.技能对比提示框.SetActive(false);
        技能对比提示 对比 = h.技能对比提示框.AddComponent<技能对比提示>();
        填充(对比, 对比.transform);
        对比.textComponent1 = 对比.原技能描述;
        对比.textComponent2 = 对比.升级后技能描述;
        // A skill icon previews the next level on a copy kept under the scene's 临时层 (found by name).
        new GameObject("临时层");
        大角色属性框 框 = h.单独角色属性框;
        // The learn-skill box (closed): three offered skills, each 0 its description and 1 its name.
        学习技能框 学习 = 框.学习技能框.AddComponent<学习技能框>();
        填充(学习, 学习.transform);
        学习.技能表 = h.技能管理器;
        选项(学习.技能层级1, 学习.技能层级2, 学习.技能层级3);
        // The class change: the classes that have one, the hub's panel, the "level too low" text.
        框.可转职职业表.AddRange(new[] { character.职业.战士, character.职业.法师, character.职业.牧师, character.职业.弓箭手,
            character.职业.武僧, character.职业.炼金术士, character.职业.刺客, character.职业.守墓人 });
        框.转职提示UI = h.转职UI;
        框.等级不够提示.AddComponent<TextMeshProUGUI>();
        框.等级不够提示.SetActive(false);
        转职UI 转职 = h.转职UI.GetComponent<转职UI>();
        // Each class option: 1 the icon, description and name, 2 and 3 the materials (count, name),
        // 4 the button with its label.
        foreach (Transform 层 in new[] { 转职.职业层级1, 转职.职业层级2 })
        {
            层.SetParent(转职.transform, false);
            for (int i = 0; i < 5; i++) 子(层.gameObject, "格" + i).AddComponent<Image>();
            子(层.GetChild(1).gameObject, "图标").AddComponent<Image>();
            文本(层.GetChild(1), "描述");
            文本(层.GetChild(1), "名称");
            for (int i = 2; i < 4; i++) { 文本(层.GetChild(i), "数量"); 文本(层.GetChild(i), "名称"); }
            文本(层.GetChild(4), "文本");
        }
        文本(转职.提示确认转职.transform, "文本");
        转职.提示转职.AddComponent<TextMeshProUGUI>();
        // The class-change materials, two for each class (blank items carrying the class they are
        // for): named as the resources count them (资源UI), or after the class where they count none.
        转职.管理 = 造<升级材料管理>(m =>
        {
            材料(m.狂战士, character.职业.狂战士, "汉堡", "麻绳");
            材料(m.主教, character.职业.主教, "圣水", "曲奇");
            材料(m.冰法师, character.职业.冰法师, "冰晶蝴蝶", "魔镜");
            材料(m.忍者, character.职业.忍者, "艾草", "铁甲将军");
            材料(m.猎人, character.职业.猎人, "宠物摇铃", "钓鱼竿");
            foreach (var (表, 职业) in new[] { (m.骑士, character.职业.骑士), (m.雷法师, character.职业.雷法师), (m.神眷者, character.职业.神眷者),
                (m.精灵游侠, character.职业.精灵游侠), (m.剑宗, character.职业.剑宗), (m.气宗, character.职业.气宗), (m.发明家, character.职业.发明家),
                (m.火焰术士, character.职业.火焰术士), (m.暗影猎手, character.职业.暗影猎手), (m.死亡骑士, character.职业.死亡骑士), (m.死灵法师, character.职业.死灵法师) })
                材料(表, 职业, 职业 + "材料1", 职业 + "材料2");
        });
        // The portrait and skill picker that the class change goes on to (closed).
        GameObject 立绘 = 子(h.转职UI, "选择立绘");
        立绘.SetActive(false);
        选择角色立绘 选择 = 立绘.AddComponent<选择角色立绘>();
        填充(选择, 立绘.transform);
        选择.角色表 = h.角色表;
        选择.技能表 = h.技能管理器;
        选择.提示转职UI = 转职;
        选择.背包 = s.bb;
        选项(选择.技能层级1, 选择.技能层级2, 选择.技能层级3);
        转职.选择立绘UI = 立绘;
        // The rebirth (转职UI in its rebirth mode): the hero panel's button, shown from the rebirth
        // level; the rebirth list under the class change, a class item each (its 图标, 职业名 and 选择
        // button), the confirm box in it with its text and buttons; the picker stays where it is.
        框.转生按钮.AddComponent<Button>();
        框.转生界面控制器 = 转职;
        框.转生界面UI = 转职.转生界面UI;
        转职.转生界面UI.transform.SetParent(转职.transform, false);
        转职.转生职业容器.SetParent(转职.转生界面UI.transform, false);
        转职.转生职业项预制体 = 放入库(UI物体("转生职业项"));
        子(转职.转生职业项预制体, "图标").AddComponent<Image>();
        文本(转职.转生职业项预制体.transform, "职业名");
        子(转职.转生职业项预制体, "选择").AddComponent<Button>();
        转职.提示确认转生.transform.SetParent(转职.转生界面UI.transform, false);
        foreach (Component 件 in new Component[] { 转职.确认转生文本, 转职.确认转生按钮, 转职.取消转生按钮 })
            件.transform.SetParent(转职.提示确认转生.transform, false);
        转职.转生立绘宿主UI = h.转职UI;
        // The rename box (closed), under the hero panel: the name's input field.
        改名框 改名 = 框.改名框.AddComponent<改名框>();
        改名.输入框 = 子(框.改名框, "改名输入框").AddComponent<TMP_InputField>();
        改名.角色框 = 框;
        框.改名框.transform.SetParent(框.transform, false);
        框.改名框.SetActive(false);
        // The cheat panel, closed: GamePlay opens it only in the cheat build (作弊版).
        金手指 金 = 挂<金手指>(gp.金手指, g => { g.材料管理 = 转职.管理; g.转职UI = 转职; g.资源ui = gp.资源; });
        待激活.Remove(金.gameObject);
    }

    /// A skill option of a picker: 0 its description, 1 its name.
    static void 选项(params Image[] 项)
    {
        foreach (Image 图 in 项)
        {
            文本(图.transform, "描述");
            文本(图.transform, "名称");
        }
    }

    /// A class's two class-change materials.
    static void 材料(List<GameObject> 表, character.职业 职业, params string[] 名字)
    {
        foreach (string 名 in 名字)
        {
            GameObject 物 = 放入库(new GameObject(名));
            物.AddComponent<Goodsbase>().物品名字 = 名;
            物.AddComponent<升级材料>().升级职业 = 职业;
            表.Add(物);
        }
    }
}
