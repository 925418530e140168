/*
 * Serializable equipment type extending EquipBase with a name, a description, type enums, base
 * stats, and lists of affixes and set effects. 创建测试装备 builds a random piece whose quality is
 * clamped to 1–7, scales most stats by quality, and adds one random affix per quality point up to
 * four. 获取装备评分 turns stats, quality, level and affix count into one score. 获取品质颜色 maps quality to
 * a display colour.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class 装备 : EquipBase
{
    #region 基本信息
    [Header("基本信息")]
    public string 名称;
    public string 描述;
    #endregion


    // 装备类型枚举
    public enum 装备类型枚举
    {
        武器,
        头盔,
        胸甲,
        腿甲,
        靴子,
        手套,
        项链,
        戒指,
        护符
    }

    // 武器类型枚举
    public enum 武器类型枚举
    {
        剑,
        斧,
        锤,
        弓,
        法杖,
        匕首,
        长枪,
        盾牌
    }

    #region 装备属性
    [Header("装备类型")]
    public 装备类型枚举 装备类型;
    public 武器类型枚举 武器类型;
    #endregion

    #region 基础属性
    [Header("基础属性")]
    public int 攻击力;
    public int 防御力;
    public int 生命值;
    public int 魔法值;
    public float 暴击率;
    public float 暴击伤害;
    public float 攻击速度;
    public float 移动速度;
    #endregion

    #region 特殊属性
    [Header("特殊属性")]
    public List<装备词条> 词条列表 = new List<装备词条>();
    public List<装备套装效果> 套装效果 = new List<装备套装效果>();
    #endregion

    // 构造函数
    public 装备()
    {
        名称 = "未知装备";
        // 品质 and 等级 are inherited from EquipBase.
        品质 = 1;
        等级 = 1;
        装备类型 = 装备类型枚举.武器;
        武器类型 = 武器类型枚举.剑;
        描述 = "一件普通的装备";
        词条列表 = new List<装备词条>();
        套装效果 = new List<装备套装效果>();
    }

    // 创建测试装备的方法
    public static 装备 创建测试装备(int 品质等级, 装备类型枚举 装备类型 = 装备类型枚举.武器)
    {
        装备 新装备 = new 装备();
        // Clamping to 1–7 keeps 品质 − 1 a valid index into the two 7-entry name arrays below.
        新装备.品质 = Mathf.Clamp(品质等级, 1, 7);
        新装备.装备类型 = 装备类型;
        // Unity's integer Random.Range excludes its maximum, so the level is 1 to 99.
        新装备.等级 = Random.Range(1, 100);

        // 根据品质等级设置基础属性
        string[] 品质名称 = { "普通", "优质", "稀有", "超凡", "史诗", "传说", "神器" };
        string[] 颜色 = { "", "精良的", "稀有的", "超凡的", "史诗的", "传说的", "神器" };

        新装备.名称 = 颜色[新装备.品质 - 1] + 获取装备类型名称(装备类型);
        新装备.描述 = $"一件{品质名称[新装备.品质 - 1]}品质的{获取装备类型名称(装备类型)}";

        // 根据品质等级设置属性值
        float 品质倍数 = 1f + (新装备.品质 - 1) * 0.5f;

        // The multiplier is 1 + (quality − 1) × 0.5; at quality 3 it is 2.0, so attack, rolled as
        // an integer from 10 to 49, becomes 20 to 98 after rounding.
        新装备.攻击力 = Mathf.RoundToInt(Random.Range(10, 50) * 品质倍数);
        新装备.防御力 = Mathf.RoundToInt(Random.Range(5, 25) * 品质倍数);
        新装备.生命值 = Mathf.RoundToInt(Random.Range(50, 200) * 品质倍数);
        新装备.魔法值 = Mathf.RoundToInt(Random.Range(20, 100) * 品质倍数);
        // The float ranges include both ends, and crit stats are scaled without a cap: at quality
        // 7 the multiplier is 4, giving a crit rate of 0.2 to 0.6. Attack and move speed are not
        // scaled.
        新装备.暴击率 = Random.Range(0.05f, 0.15f) * 品质倍数;
        新装备.暴击伤害 = Random.Range(1.2f, 2f) * 品质倍数;
        新装备.攻击速度 = Random.Range(0.8f, 1.5f);
        新装备.移动速度 = Random.Range(0.9f, 1.2f);

        // 添加随机词条
        int 词条数量 = Mathf.Min(新装备.品质, 4);
        // The affix count is min(quality, 4): quality 2 gets 2 affixes and quality 5 or higher
        // gets 4.
        for (int i = 0; i < 词条数量; i++)
        {
            新装备.词条列表.Add(创建随机词条());
        }

        return 新装备;
    }

    // 获取装备类型名称
    private static string 获取装备类型名称(装备类型枚举 类型)
    {
        switch (类型)
        {
            case 装备类型枚举.武器: return "武器";
            case 装备类型枚举.头盔: return "头盔";
            case 装备类型枚举.胸甲: return "胸甲";
            case 装备类型枚举.腿甲: return "腿甲";
            case 装备类型枚举.靴子: return "靴子";
            case 装备类型枚举.手套: return "手套";
            case 装备类型枚举.项链: return "项链";
            case 装备类型枚举.戒指: return "戒指";
            case 装备类型枚举.护符: return "护符";
            default: return "未知";
        }
    }

    // 创建随机词条
    private static 装备词条 创建随机词条()
    {
        装备词条 词条 = new 装备词条();
        var 词条类型数组 = System.Enum.GetValues(typeof(装备词条.词条类型枚举));
        // Picks uniformly among all eleven enum values, but only four have cases; the rest get the
        // default name and description with 词条数值 left at 0.
        词条.词条类型 = (装备词条.词条类型枚举)词条类型数组.GetValue(Random.Range(0, 词条类型数组.Length));
        switch (词条.词条类型)
        {
            case 装备词条.词条类型枚举.攻击力:
                词条.词条名称 = "攻击力";
                词条.词条数值 = Random.Range(5, 20);
                词条.词条描述 = $"攻击力 +{词条.词条数值}";
                break;
            case 装备词条.词条类型枚举.防御力:
                词条.词条名称 = "防御力";
                词条.词条数值 = Random.Range(3, 15);
                词条.词条描述 = $"防御力 +{词条.词条数值}";
                break;
            case 装备词条.词条类型枚举.生命值:
                词条.词条名称 = "生命值";
                词条.词条数值 = Random.Range(20, 100);
                词条.词条描述 = $"生命值 +{词条.词条数值}";
                break;
            case 装备词条.词条类型枚举.暴击率:
                词条.词条名称 = "暴击率";
                词条.词条数值 = Random.Range(0.02f, 0.08f);
                // The P1 format shows the fraction as a percent, e.g. 0.05 becomes 5.0%.
                词条.词条描述 = $"暴击率 +{词条.词条数值:P1}";
                break;
            default:
                词条.词条名称 = "未知词条";
                词条.词条描述 = "未知效果";
                break;
        }
        return 词条;
    }

    // 计算装备评分
    public float 获取装备评分()
    {
        // Example: attack 30, defense 10, HP 100 and MP 50 give 55, plus quality 3 (30), level 10
        // (20) and 2 affixes (10), for 115.
        float 基础属性总和 = 攻击力 + 防御力 + 生命值 * 0.1f + 魔法值 * 0.1f;
        float 品质加成 = 品质 * 10f;
        float 等级加成 = 等级 * 2f;
        float 词条加成 = 词条列表.Count * 5f;
        return 基础属性总和 + 品质加成 + 等级加成 + 词条加成;
    }


    // 获取颜色
    public Color 获取品质颜色()
    {
        Color[] 品质颜色 = {
            new Color(0.7f, 0.7f, 0.7f), // 灰色 - 普通
            new Color(0.68f, 0.95f, 0.33f), // 绿色 - 优质
            new Color(0.63f, 0.88f, 1f), // 蓝色 - 稀有
            new Color(0.94f, 0.78f, 0.98f), // 紫色 - 超凡
            new Color(0.96f, 0.76f, 0.3f), // 金色 - 史诗
            new Color(1f, 0.38f, 0.4f), // 红色 - 传说
            new Color(1f, 0.0f, 0.8f) // 品红 - 神器
        };

        // The clamp maps quality 0 or below to grey and anything above 7 to magenta.
        int 索引 = Mathf.Clamp(品质 - 1, 0, 品质颜色.Length - 1);
        return 品质颜色[索引];
    }

    // 装备词条类
    [System.Serializable]
    public class 装备词条
    {
        public string 词条名称;
        public string 词条描述;
        public 词条类型枚举 词条类型;
        public float 词条数值;

        // 词条类型
        public enum 词条类型枚举
        {
            攻击力,
            防御力,
            生命值,
            魔法值,
            暴击率,
            暴击伤害,
            攻击速度,
            移动速度,
            经验加成,
            金币加成,
            特殊效果
        }
    }

    // 装备套装效果类
    [System.Serializable]
    public class 装备套装效果
    {
        public string 套装名称;
        public int 需要件数;
        public string 效果描述;
        public bool 已激活;
    }
}
