using System;
using System.Collections.Generic;
using UnityEngine;
using 职业 = character.职业;
using 种类 = SkillBase.种类;

/// The careers' own skills (the game's skill classes) and passives (the names its code compares), as
/// each career's skill table holds them; 技能表 (start/主场景.cs) fills the rest with plain ones.
public static partial class 主场景
{
    /// A career's skill of a kind: the game's class, and what its bullet (子弹) prefab carries: the
    /// components its code gets from it (none: a plain 子弹Base bullet; Monster: a summon).
    static (职业 职业, 种类 种类, Type 类, Type[] 子弹) 技(职业 z, 种类 k, Type 类, params Type[] 子弹) => (z, k, 类, 子弹);

    static readonly (职业 职业, 种类 种类, Type 类, Type[] 子弹)[] 职业技能 =
    {
        技(职业.战士, 种类.战技, typeof(冲锋), typeof(冲锋子弹)),
        技(职业.战士, 种类.战技, typeof(战吼_技能), typeof(失去BUFF降属性)),
        技(职业.战士, 种类.终结技, typeof(剑刃风暴_技能), typeof(剑刃风暴), typeof(子弹跟随)),
        技(职业.狂战士, 种类.战技, typeof(肾上腺素)),
        技(职业.狂战士, 种类.战技, typeof(血怒觉醒_技能)),
        技(职业.狂战士, 种类.终结技, typeof(战神降临_技能), typeof(战神_buff)),
        技(职业.骑士, 种类.战技, typeof(骑士侍从_技能), typeof(Monster)),
        技(职业.骑士, 种类.战技, typeof(神圣护甲_技能), typeof(失去BUFF降属性)),
        技(职业.骑士, 种类.终结技, typeof(裁决_技能)),
        技(职业.武僧, 种类.战技, typeof(太极拳_技能)),
        技(职业.武僧, 种类.战技, typeof(揽雀尾_技能)),
        技(职业.剑宗, 种类.战技, typeof(青莲剑步_技能)),
        技(职业.剑宗, 种类.终结技, typeof(剑圣十四斩)),
        技(职业.剑宗, 种类.终结技, typeof(巨剑术_技能)),
        技(职业.气宗, 种类.战技, typeof(云手_技能)),
        技(职业.气宗, 种类.终结技, typeof(太极领域_技能), typeof(子弹Base), typeof(太极领域_子弹)),

        技(职业.刺客, 种类.战技, typeof(影袭技能), typeof(影袭子弹)),
        技(职业.刺客, 种类.战技, typeof(淬毒), typeof(淬毒BUFF)),
        技(职业.刺客, 种类.战技, typeof(闪现), typeof(粒子特效自动销毁)),
        技(职业.刺客, 种类.终结技, typeof(盗贼之王), typeof(失去BUFF降属性)),
        技(职业.忍者, 种类.战技, typeof(烟雾斩)),
        技(职业.忍者, 种类.战技, typeof(千刀万刃_技能)),
        技(职业.忍者, 种类.终结技, typeof(影分身)),
        技(职业.暗影猎手, 种类.战技, typeof(猎魂标记_技能), typeof(猎魂标记_子弹)),
        技(职业.暗影猎手, 种类.战技, typeof(魔法吞噬_技能)),
        技(职业.暗影猎手, 种类.终结技, typeof(恶魔之刃_脚本)),

        技(职业.守墓人, 种类.战技, typeof(骷髅傀儡), typeof(Monster)),
        技(职业.守墓人, 种类.战技, typeof(白骨护甲_技能), typeof(Buff)),
        技(职业.守墓人, 种类.战技, typeof(骨盾卫士)),
        技(职业.死亡骑士, 种类.战技, typeof(死亡掌握)),
        技(职业.死亡骑士, 种类.战技, typeof(死亡之握)),
        技(职业.死灵法师, 种类.战技, typeof(灵魂抽取)),
        技(职业.死灵法师, 种类.战技, typeof(霜之高兴_技能)),
        技(职业.死灵法师, 种类.终结技, typeof(亡灵奴仆), typeof(Monster)),
        技(职业.死灵法师, 种类.终结技, typeof(天灾军团_技能), typeof(Monster)),
        技(职业.死灵法师, 种类.终结技, typeof(地狱火_技能)),

        技(职业.弓箭手, 种类.战技, typeof(箭矢雨_技能)),
        技(职业.猎人, 种类.战技, typeof(野猪_技能), typeof(Monster)),
        技(职业.猎人, 种类.战技, typeof(白狼_技能), typeof(Monster)),
        技(职业.猎人, 种类.战技, typeof(毒蛇_技能), typeof(Monster)),
        技(职业.猎人, 种类.终结技, typeof(狼群), typeof(Monster)),
        技(职业.猎人, 种类.终结技, typeof(熊猫战士), typeof(Monster)),
        技(职业.猎人, 种类.终结技, typeof(激活兽血_技能), typeof(失去BUFF降属性)),
        技(职业.精灵游侠, 种类.战技, typeof(月亮井_技能), typeof(子弹Base), typeof(月亮井)),
        技(职业.精灵游侠, 种类.战技, typeof(精灵王祝福), typeof(Buff)),

        技(职业.法师, 种类.战技, typeof(魔法护盾), typeof(Buff), typeof(子弹跟随)),
        技(职业.法师, 种类.终结技, typeof(魔法剑阵_技能)),
        技(职业.冰法师, 种类.战技, typeof(冰刃_技能)),
        技(职业.冰法师, 种类.战技, typeof(冰墙屏障_技能)),
        技(职业.冰法师, 种类.终结技, typeof(绝对零度_技能)),
        技(职业.雷法师, 种类.战技, typeof(闪电链_技能)),
        技(职业.雷法师, 种类.战技, typeof(雷霆铠甲_技能), typeof(失去BUFF降属性), typeof(子弹跟随)),
        技(职业.炼金术士, 种类.战技, typeof(五号化合物_技能)),
        技(职业.炼金术士, 种类.战技, typeof(定时炸弹)),
        技(职业.发明家, 种类.普攻, typeof(火箭筒技能), typeof(火箭弹子弹)),
        技(职业.发明家, 种类.战技, typeof(无人机_技能), typeof(Monster)),
        技(职业.发明家, 种类.战技, typeof(机械狗_技能), typeof(Monster)),
        技(职业.发明家, 种类.战技, typeof(系统升级_技能), typeof(系统升级消除)),
        技(职业.发明家, 种类.终结技, typeof(机械战士_技能), typeof(Monster)),
        技(职业.发明家, 种类.终结技, typeof(无人机群_技能), typeof(Monster)),
        技(职业.发明家, 种类.终结技, typeof(赤炎号_技能), typeof(Monster), typeof(赤焰号AI)),
        技(职业.火焰术士, 种类.普攻, typeof(火球术技能)),
        技(职业.火焰术士, 种类.战技, typeof(炽热护甲_技能), typeof(失去BUFF降属性)),
        技(职业.火焰术士, 种类.战技, typeof(恶魔试验_技能), typeof(Monster)),
        技(职业.火焰术士, 种类.终结技, typeof(炎魔降临_技能)),
        技(职业.火焰术士, 种类.终结技, typeof(凤凰_技能), typeof(Monster), typeof(凤凰AI)),

        技(职业.牧师, 种类.战技, typeof(治疗祷言_成长), typeof(子弹跟随), typeof(治疗祷言)),
        技(职业.牧师, 种类.战技, typeof(群体治愈_技能)),
        技(职业.牧师, 种类.战技, typeof(神圣屏障_技能)),
        技(职业.牧师, 种类.终结技, typeof(神圣禁锢_技能)),
        技(职业.主教, 种类.战技, typeof(圣杯_技能), typeof(圣杯单位)),
        技(职业.主教, 种类.终结技, typeof(大天使_技能), typeof(Monster)),
        技(职业.神眷者, 种类.战技, typeof(神之眼_技能)),
        技(职业.神眷者, 种类.战技, typeof(触手_技能)),
        技(职业.神眷者, 种类.战技, typeof(呓语_技能)),
        技(职业.神眷者, 种类.终结技, typeof(克总_技能), typeof(Monster)),
        技(职业.神眷者, 种类.终结技, typeof(血肉蘑菇_技能), typeof(Monster)),
        技(职业.神眷者, 种类.终结技, typeof(血月降临_技能)),
    };

    /// The skill names the code compares where they are not the class's name less its suffix.
    static readonly Dictionary<Type, string> 技能名表 = new Dictionary<Type, string>
    {
        { typeof(克总_技能), "克总降临" }, { typeof(恶魔试验_技能), "恶魔实验" }, { typeof(死亡掌握), "死神掌握" }, { typeof(恶魔之刃_脚本), "恶魔之刃" },
    };

    /// The other prefabs a skill's code gets a component from (its tentacles and eyes, their bullets).
    static readonly Dictionary<(Type, string), Type> 技能部件 = new Dictionary<(Type, string), Type>
    {
        { (typeof(神之眼_技能), "神眼"), typeof(寄生物) }, { (typeof(神之眼_技能), "眼球子弹预制体"), typeof(子弹Base) },
        { (typeof(触手_技能), "触手"), typeof(寄生物) }, { (typeof(触手_技能), "触手子弹预制体"), typeof(子弹Base) },
        { (typeof(血月降临_技能), "触手"), typeof(寄生物) }, { (typeof(血月降临_技能), "神眼"), typeof(寄生物) },
        { (typeof(血月降临_技能), "触手子弹预制体"), typeof(子弹Base) }, { (typeof(血月降临_技能), "眼球子弹预制体"), typeof(子弹Base) },
    };

    /// Each career's passives, under the names the code compares (被动技能.技能名字 == "...").
    static readonly Dictionary<职业, string[]> 职业被动 = new Dictionary<职业, string[]>
    {
        { 职业.战士, new[] { "连击" } },
        { 职业.狂战士, new[] { "献祭双腿", "献祭灵魂", "献祭眼睛" } },
        { 职业.剑宗, new[] { "安息" } },
        { 职业.刺客, new[] { "敛财" } },
        { 职业.忍者, new[] { "忍法雷袭", "分身精通" } },
        { 职业.守墓人, new[] { "防腐剂", "不眠" } },
        { 职业.死灵法师, new[] { "控尸术", "诈尸" } },
        { 职业.猎人, new[] { "忠诚特训", "战斗特训", "生存特训" } },
        { 职业.法师, new[] { "魔剑士" } },
        { 职业.冰法师, new[] { "冰霜亲和" } },
        { 职业.雷法师, new[] { "传导", "麻痹" } },
        { 职业.发明家, new[] { "机械精通", "修理工" } },
        { 职业.牧师, new[] { "热情" } },
        { 职业.神眷者, new[] { "污染", "癫狂" } },
    };

    static partial void 建技能(层级 h, GamePlay gp, 存档 s)
    {
        // 淬毒's poison (and the other poisons' hits), the buff layer's 中毒: damage over time, a tick each 0.5 s.
        h.buff层.中毒 = 持续伤害Buff(Buff.buff类型.中毒, 0.5f);
    }

    /// A career's own skills of a kind, each as its prefab holds it.
    static List<GameObject> 职业技能表(职业 z, 种类 k)
    {
        var 表 = new List<GameObject>();
        foreach (var e in 职业技能)
            if (e.职业 == z && e.种类 == k) 表.Add(游戏技能(z, k, e.类, e.子弹));
        return 表;
    }

    /// A skill of the game's: the class under the name its code compares, its growth as the plain
    /// ones have, and its bullet or summon.
    static GameObject 游戏技能(职业 z, 种类 k, Type 类, Type[] 子弹)
    {
        if (!技能名表.TryGetValue(类, out string 名)) 名 = 类.Name.Replace("_技能", "").Replace("_成长", "").Replace("技能", "");
        GameObject go = 放入库(new GameObject(名));
        SkillBase 技能 = (SkillBase)go.AddComponent(类);
        技能.技能名 = 名;
        设技能(技能, z, k);
        // A summon is a monster prefab (the look, body and a basic attack) with the pieces its code gets.
        if (Array.IndexOf(子弹, typeof(Monster)) >= 0)
        {
            技能.子弹 = 角色(名 + "_召唤物", z, (SkillBase)普通技能(z, 种类.普攻, 1).GetComponent<SkillBase>(), true);
            foreach (Type t in 子弹) if (t != typeof(Monster)) 技能.子弹.AddComponent(t);
        }
        else
        {
            技能.子弹 = 子弹.Length == 0 ? 子弹预制(名, k) : 部件(名 + "_子弹", k, 子弹);
            // Its bullet lasts while the skill holds it (a sword hovering, a seal on each enemy) and
            // its buff as long as a 寄生物's (10 s); one striking each enemy inside every 0.3 s over its
            // life pierces every strike, and 淬毒's buff on its caster poisons her hits without slowing her.
            if (技能.子弹.GetComponent<子弹Base>() is 子弹Base b)
            {
                b.生命周期 = 5f;
                if (b is 剑刃风暴 or 凋零领域 or 燃烧光环) b.穿透 = 999;
            }
            if (技能.子弹.GetComponent<Buff>() is Buff buff) buff.持续时间 = 10f;
            if (技能.子弹.GetComponent<淬毒BUFF>() is 淬毒BUFF 淬毒buff) 淬毒buff.形式 = Buff.生效形式.自定义;
        }
        foreach (var p in 技能部件)
            if (p.Key.Item1 == 类) 类.GetField(p.Key.Item2).SetValue(技能, 部件(名 + "_" + p.Key.Item2, k, p.Value));
        // Its other prefab fields (effects): blank objects.
        填充(技能, go.transform);
        加成长(go, 技能, 类 == typeof(骷髅傀儡) ? typeof(骷髅升级) : 成长类(名));
        return go;
    }

    /// A skill's or passive's growth: the game's class named after it (冲击波_成长, 连击成长, 敛财升级...),
    /// else the plain 技能成长.
    static Type 成长类(string 名)
    {
        foreach (string 尾 in new[] { "_成长", "成长", "升级", "_技能成长" })
            if (typeof(GamePlay).Assembly.GetType(名 + 尾) is Type t && typeof(技能成长).IsAssignableFrom(t)) return t;
        return typeof(技能成长);
    }

    /// A prefab of the skill's carrying those components (a scene never holds a null list).
    static GameObject 部件(string 名, 种类 k, params Type[] 组件)
    {
        GameObject go = 放入库(new GameObject(名));
        foreach (Type t in 组件)
        {
            Component c = go.AddComponent(t);
            设子弹(c as 子弹Base, k);
            foreach (var f in t.GetFields())
                if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null)
                    f.SetValue(c, Activator.CreateInstance(f.FieldType));
        }
        return go;
    }

    /// A plain skill of a kind, named <career>_<kind>N.
    static GameObject 普通技能(character.职业 职业, SkillBase.种类 种类, int i)
    {
        GameObject go = 放入库(new GameObject(职业 + "_" + 种类 + i));
        SkillBase 技能 = go.AddComponent<SkillBase>();
        技能.技能名 = go.name;
        设技能(技能, 职业, 种类);
        技能.子弹 = 子弹预制(技能.技能名, 种类);
        加成长(go, 技能, typeof(技能成长));
        return go;
    }

    static void 设技能(SkillBase 技能, character.职业 职业, SkillBase.种类 种类)
    {
        技能.技能种类 = 种类;
        技能.icon = 空白图();
        // The caster classes (character's 法师型) cast magic skills.
        if (Array.IndexOf(法师型, 职业) >= 0) 技能.类型 = SkillBase.技能类型.魔法;
        技能.CDtime = 种类 == SkillBase.种类.普攻 ? 1f : 种类 == SkillBase.种类.战技 ? 5f : 20f;
    }

    /// A plain melee bullet.
    static GameObject 子弹预制(string 名, SkillBase.种类 种类)
    {
        GameObject 弹 = 放入库(new GameObject(名 + "_子弹"));
        设子弹(弹.AddComponent<子弹Base>(), 种类);
        return 弹;
    }

    static void 设子弹(子弹Base 子弹, SkillBase.种类 种类)
    {
        if (子弹 == null) return;
        子弹.伤害倍率 = 种类 == SkillBase.种类.普攻 ? 100 : 300;
        子弹.穿透 = 1;
        子弹.生命周期 = 0.5f;
        子弹.形态 = 子弹Base.子弹形态.近战;
        子弹.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
    }

    /// A skill's growth: a level's damage, paid in gold but for the finishers.
    static void 加成长(GameObject go, SkillBase 技能, Type 类)
    {
        技能成长 成长 = (技能成长)go.AddComponent(类);
        成长.技能 = 技能;
        成长.类型 = 技能成长.升级类型.普通技能;
        成长.伤害倍率 = 10;
        成长.消耗金币 = 技能.技能种类 != SkillBase.种类.终结技;
    }
}
