using System;
using System.Reflection;
using UnityEngine;

/// The gear: a piece in each list of the gear manager (装备管理, src/装备管理.cs), five pieces of each
/// set (EquipBase.装备套装), and the set layer that each hero copies (GamePlay.套装层, src/套装层.cs)
/// with each set's effect and the prefabs it spawns or looks up, blank where art would be.
public static partial class 主场景
{
    static partial void 建装备(层级 h, GamePlay gp, 存档 s)
    {
        // The gear in every map's drop tables (the drop config's 掉落表N, the battle screen's 掉落,
        // which shows gear in the demo) and the game's gear tables (the save reloads gear from them):
        // a weapon of each type with its type's damage (EquipBase's base damage), the first drop
        // picks one; a shield, an off-hand and an accessory with the defence their slot gives; the
        // first map's set (纵火者, 套装管理's map 1) in the five armour slots.
        Sprite 空图 = 空白图();
        EquipBase 装备(string 名, EquipBase.装备类型 类型, Action<EquipBase> 设置, bool 掉落 = true)
        {
            EquipBase e = 放入库(new GameObject(名)).AddComponent<EquipBase>();
            e.装备名字 = 名;
            e.类型 = 类型;
            e.品质 = 1;
            e.图标 = 空图;
            设置(e);
            for (战斗画面.场景 图 = 战斗画面.场景.精灵之森; 掉落 && 图 <= 战斗画面.场景.远古竞技场; 图++)
            {
                表(gp.掉率配置, 图 + "掉落表" + ((int)图 + 1)).Add(e.gameObject);
                表(h.战斗画面.GetComponent<战斗画面>(), 图 + "掉落").Add(e.gameObject);
            }
            return e;
        }
        EquipBase 武器(string 名, EquipBase.武器类型 种类, long 最小, long 最大) => 装备(名, EquipBase.装备类型.武器, e =>
        {
            e.武器 = 种类;
            e.最小物理伤害 = 最小;
            e.最大物理伤害 = 最大;
        });
        造<装备管理>(m =>
        {
            m.剑.Add(武器("木剑", EquipBase.武器类型.剑, 5, 8));
            m.斧.Add(武器("木斧", EquipBase.武器类型.斧, 5, 10));
            m.长柄.Add(武器("木矛", EquipBase.武器类型.长柄, 6, 12));
            m.法杖.Add(装备("木杖", EquipBase.装备类型.武器, e => { e.武器 = EquipBase.武器类型.杖; e.最小魔法伤害 = 5; e.最大魔法伤害 = 8; }));
            m.弓.Add(武器("木弓", EquipBase.武器类型.弓, 4, 8));
            // A shield is an off-hand with 盾 in its name (装备管理 files it under 盾 so).
            m.盾.Add(装备("木盾", EquipBase.装备类型.副手, e => e.防御 = 8));
            m.副手.Add(装备("旧魔典", EquipBase.装备类型.副手, e => e.防御 = 8));
            m.饰品.Add(装备("铜戒指", EquipBase.装备类型.饰品, e => e.防御 = 2));
            // Each set's pieces, named by set and slot (纵火者头盔); only the first map's set drops.
            // 探险者's are the supporter pack's (start/主场景.流程.cs).
            foreach (EquipBase.装备套装 套 in Enum.GetValues(typeof(EquipBase.装备套装)))
                if (套 != EquipBase.装备套装.无套装 && 套 != EquipBase.装备套装.探险者)
                    foreach (var (类型, 列表, 防御) in new[] { (EquipBase.装备类型.头盔, m.头盔, 5), (EquipBase.装备类型.衣服, m.衣服, 10),
                        (EquipBase.装备类型.裤子, m.裤子, 5), (EquipBase.装备类型.鞋子, m.靴子, 2), (EquipBase.装备类型.手套, m.护手, 2) })
                        列表.Add(装备(套.ToString() + 类型, 类型, e => { e.套装 = 套; e.防御 = 防御; }, 套 == EquipBase.装备套装.纵火者));
        });

        // The set layer, a prefab that each hero copies: a child per set named as its field, with
        // the set's effect (it acts on the hero two levels up).
        放入库(gp.套装层);
        套装层 层 = gp.套装层.GetComponent<套装层>();
        foreach (FieldInfo f in typeof(套装层).GetFields())
            if (typeof(套装效果).IsAssignableFrom(f.FieldType))
            {
                套装效果 效果 = (套装效果)new GameObject(f.Name).AddComponent(f.FieldType);
                效果.transform.SetParent(gp.套装层.transform, false);
                效果.套装类型 = (EquipBase.装备套装)Enum.Parse(typeof(EquipBase.装备套装), f.Name);
                f.SetValue(层, 效果);
            }
        // The bullets the sets fire (纵火者's fireworks, 符卡's barrage).
        GameObject 子弹(string 名)
        {
            GameObject 弹 = 放入库(new GameObject(名));
            子弹Base b = 弹.AddComponent<子弹Base>();
            b.伤害倍率 = 100;
            b.穿透 = 1;
            b.生命周期 = 2f;
            弹.AddComponent<CircleCollider2D>().isTrigger = true;
            return 弹;
        }
        层.纵火者.烟花子弹预制体 = 子弹("烟花子弹");
        层.符卡.符卡子弹预制体 = 子弹("符卡子弹");
        // 农夫's crop (its growth script shows its stages), 黑童话's two followers (a look and an
        // animator), 亡灵之主's skeleton (a monster that becomes the hero's pet).
        GameObject 植物 = 放入库(new GameObject("农夫植物"));
        植物.AddComponent<SpriteRenderer>();
        植物.AddComponent<农夫植物生长>();
        层.农夫.植物预制体 = 植物;
        GameObject 随从(string 名)
        {
            GameObject go = 放入库(new GameObject(名));
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            return go;
        }
        层.黑童话.小红帽预制体 = 随从("小红帽");
        层.黑童话.狼人预制体 = 随从("狼人");
        层.亡灵之主.小骷髅预制体 = 角色("小骷髅", character.职业.战士, h.技能管理器.获得技能表(character.职业.战士, "普通攻击")[0].GetComponent<SkillBase>(), true);
        // 蛮王's bleed, the buff layer's 流血: damage over time, a tick a second.
        h.buff层.流血 = 持续伤害Buff(Buff.buff类型.流血, 1f);
        // 魔术师's rabbit (GamePlay makes it in its 兔子层): its look, its coin text, its animator.
        gp.兔子预制体 = 预制<兔子>("兔子", r => r.gameObject.AddComponent<Animator>()).gameObject;
        // What sets load from Resources: 恶魔's and 邪教徒's particles (blank), 炼丹师's furnace.
        Engine.RegisterResource("SetVFX/套装_恶魔_状态特效", 放入库(new GameObject("套装_恶魔_状态特效")));
        Engine.RegisterResource("SetVFX/套装_邪教徒_法阵特效", 放入库(new GameObject("套装_邪教徒_法阵特效")));
        GameObject 炉 = 放入库(new GameObject("炼丹炉"));
        炉.AddComponent<SpriteRenderer>();
        炉.AddComponent<BoxCollider2D>();
        炉.AddComponent<炼丹炉交互>();
        Engine.RegisterResource("东方神话包/炼丹炉", 炉);
    }
}
