/*
 * Holds one talent's settings and its allocated points as a Unity component, and prices its points
 * from 当前点数 and 环级. The two cost methods agree: the cumulative cost equals the sum of every
 * next-point cost from zero up to 当前点数.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;
using I2.Loc;
using UnityEngine.EventSystems;

public class 天赋 : MonoBehaviour
{
    public string 天赋名称; // 天赋名称
    public string 天赋描述; // 天赋描述
    public 天赋类型 类型; // 天赋类型  
    public int 等级要求; // 天赋学习所需的角色等级
    public int 要求天赋点数;  // 必须分配的天赋点数
    public int 加成整数值; // 天赋加成值
    public float 加成浮点值; // 天赋加成值
    public 天赋加成属性 额外加成属性; // 该天赋增加的额外属性
    public int 额外加成整数值; // 天赋加成值
    public float 额外加成浮点值; // 天赋加成值
    public int 当前点数; // 该天赋当前分配点数
    /// <summary>
    /// 天赋UI overwrites this default on each refresh with the graph node's maxRank, floored at 1.
    /// </summary>
    public int 最大点数 = 3; // 该天赋可分配的最大点数
    public int 环级; // 天赋树环数，越往外越大，消耗越高
    public Sprite 图标; // 天赋图标
    public 天赋加成属性 加成属性; // 该天赋增加的属性
    public 技能加成类型 技能类型; // 该天赋影响的技能属性
    public string 对应技能名;


    public string 标题本地化Key;

    public bool 是百分比;   // true 表示加成值为百分比乘数形式
    public bool 额外是百分比;

    public void 初始化属性天赋()
    {
       
    }

    /// <summary>
    /// 获取当前天赋下一次升级的消耗
    /// </summary>
    public int 获取下一次升级消耗()
    {
        // Any name containing "bounce_research" uses a separate linear price that ignores 环级.
        if (!string.IsNullOrEmpty(天赋名称) && 天赋名称.Contains("bounce_research"))
        {
            // Each point costs 20 more than the last, e.g. 当前点数 2 gives 30 + 40 = 70.
            return 30 + 当前点数 * 20;
        }
        // For example, 环级 1 and 当前点数 2 give 2 * 3 = 6.
        return (1 + 环级) * (当前点数 + 1);
    }

    /// <summary>
    /// 当前天赋已投入点数对应的【累计/总消耗】。
    /// </summary>
    public int 获取总累计消耗()
    {
        if (当前点数 <= 0) return 0;
        if (!string.IsNullOrEmpty(天赋名称) && 天赋名称.Contains("bounce_research")) // bounce_research
        {
            int x = 当前点数;
            // This is the closed form of 30 + 20k summed for k = 0..x-1, e.g. x = 3 gives 90 + 60
            // = 150 = 30 + 50 + 70.
            return 30 * x + 20 * x * (x - 1) / 2;
        }
        else
        {
            int x = 当前点数;
            // This is the closed form of (1 + 环级) * k summed for k = 1..x, e.g. 环级 1 and x = 3
            // give 2 * 6 = 12 = 2 + 4 + 6.
            return (1 + 环级) * x * (x + 1) / 2;
        }
    }

    public enum 天赋加成属性
    {
        无,
        物理伤害,
        魔法伤害,
        防御,
        移动速度,
        暴击概率,
        暴击伤害,
        闪避率,
        火焰掌握,
        冰霜掌握,
        神圣掌握,
        黑暗掌握,
        雷电掌握,
        毒掌握,
        宠物掌握,
        吸血,
        反弹伤害,
        hp,
        hp回复,
        mp,
        mp回复,
        冷却缩减,
        技能等级上限
    }

    public enum 天赋类型
    {
        属性加成, // 属性类天赋
        技能加成, // 技能类天赋
        其他      // 特殊天赋或其他
    }

    public enum 技能加成类型
    {
        无,
        伤害加成,
        存在时间,
        数量,
        消耗,
        穿透,
        特殊,
        冷却
    }
}
