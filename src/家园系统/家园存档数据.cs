using System;
using System.Collections.Generic;
using UnityEngine;


namespace 家园系统
{
    /// <summary>
    /// 家园存档总数据
    /// </summary>
    [Serializable]
    public class 家园存档数据
    {
        // ===== 通用 =====
        /// <summary>家园币（旧版兼容字段）</summary>
        public long 家园币;
        /// <summary>累计家园币（旧版兼容字段）</summary>
        public long 累计家园币;
        /// <summary>家园点（当前货币）</summary>
        public long 家园点;
        /// <summary>累计家园点（历史累计）</summary>
        public long 累计家园点;
        /// <summary>上次离线时间（UTC Unix 时间戳）</summary>
        public double 上次离线时间戳;
        /// <summary>是否已领取老存档建筑补偿（防止重复领取）</summary>
        public bool 已领取旧版补偿;
        /// <summary>旧版建筑存档数量（用于一次性补偿计算）</summary>
        public int 旧版补偿建筑数;
        /// <summary>旧版建筑等级总和（用于一次性补偿计算）</summary>
        public int 旧版补偿总建筑等级;

        // ===== 植物种植 =====
        /// <summary>情绪价值</summary>
        public float 情绪值 = 200f;
        /// <summary>情绪价值上限</summary>
        public float 情绪上限 = 200f;
        /// <summary>家园熟练度</summary>
        public int 熟练度;
        /// <summary>建筑列表</summary>
        public List<建筑存档> 建筑列表 = new List<建筑存档>();
        /// <summary>种植槽列表</summary>
        public List<种植槽存档> 种植槽列表 = new List<种植槽存档>();
        /// <summary>解锁的最高植物等级</summary>
        public int 解锁植物等级 = 1;
        /// <summary>老版植物等级排序修复标记</summary>
        public bool 种植等级已按收益重排;
        /// <summary>老版好吃树等级修复标记</summary>
        public bool 种植等级已将好吃树置于末档;

        // ===== 捕鱼 =====
        /// <summary>捕鱼存档数据</summary>
        public 捕鱼存档 捕鱼数据 = new 捕鱼存档();

        // ===== 兑换系统 =====
        /// <summary>每日兑换次数，商品ID→当日已兑换次数</summary>
        public Dictionary<string, int> 每日兑换次数 = new Dictionary<string, int>();
        /// <summary>兑换重置日期，为空表示从未兑换</summary>
        public string 兑换重置日期 = "";
        /// <summary>新手引导已完成。默认未完成。</summary>
        public bool 已完成新手引导;

        // ===== 背包系统（果实/粪便/动物产物） =====
        /// <summary>背包数据</summary>
        public 家园背包存档 背包数据 = new 家园背包存档();

        // ===== 养殖区 =====
        /// <summary>养殖区存档数据</summary>
        public 养殖区存档 养殖数据 = new 养殖区存档();

        // ===== 渔场临时加速效果 =====
        /// <summary>渔场临时加速效果存档</summary>
        public 渔场加速数据 渔场加速 = new 渔场加速数据();
    }

    /// <summary>
    /// 建筑存档条目
    /// </summary>
    [Serializable]
    public class 建筑存档
    {
        /// <summary>在 建筑列表 中的下标</summary>
        public int 槽位索引;
        /// <summary>对应建筑配置的 ID</summary>
        public string 建筑ID;
        /// <summary>建筑当前状态</summary>
        public 建筑状态枚举 状态;
        /// <summary>上次产出的 UTC Unix 时间戳</summary>
        public double 上次产出时间戳;
        /// <summary>当前产出计时（秒）</summary>
        public float 产出计时;
        /// <summary>建筑当前等级（1起，默认1）</summary>
        public int 等级 = 1;
        /// <summary>入驻角色槽位（共4个）</summary>
        public string[] 入驻角色 = new string[] { null, null, null, null };
        /// <summary>远征建筑：当前驻守的场景下标（-1=无驻守）</summary>
        public int 远征场景索引 = -1;
    }

    /// <summary>
    /// 种植槽存档条目
    /// </summary>
    [Serializable]
    public class 种植槽存档
    {
        /// <summary>在 种植槽列表 中的下标</summary>
        public int 槽位索引;
        /// <summary>当前生长状态</summary>
        public 种植槽状态枚举 状态;
        /// <summary>种植的植物等级（参考植物配置）</summary>
        public int 植物等级;
        /// <summary>当前生长阶段下标</summary>
        public int 当前阶段;
        /// <summary>种植时间戳（UTC 秒）</summary>
        public double 种植时间戳;
        /// <summary>进入当前阶段的时间戳</summary>
        public double 阶段开始时间戳;
    }

    /// <summary>
    /// 捕鱼存档数据
    /// </summary>
    [Serializable]
    public class 捕鱼存档
    {
        /// <summary>捕鱼专属货币——家园币</summary>
        public long 家园币;

        /// <summary>历史总捕获数</summary>
        public int 总捕获数;

        /// <summary>历史最高连击</summary>
        public int 最高连击;

        /// <summary>已解锁的天赋ID列表</summary>
        public List<string> 已解锁天赋 = new List<string>();

        /// <summary>天赋等级表：天赋ID → 等级，0=未解锁</summary>
        public Dictionary<string, int> 天赋等级表 = new Dictionary<string, int>();

        /// <summary>当前海域ID</summary>
        public string 当前海域 = "sea01";
    }

    /// <summary>
    /// 建筑配置，在 Unity Inspector 中填写
    /// </summary>
    [Serializable]
    public class 建筑配置
    {
        /// <summary>ID</summary>
        public string ID;
        /// <summary>建筑名称</summary>
        public string 名称;
        /// <summary>建筑图标</summary>
        public Sprite 图标;
        /// <summary>建筑类型</summary>
        public 建筑类型枚举 类型;
        /// <summary>建筑产出类型</summary>
        public 建筑产出类型 产出类型;
        /// <summary>建筑增益属性</summary>
        public 增益属性枚举 增益属性;
        /// <summary>主属性增益值 + 产出数量（整数）</summary>
        public int 整数增益or产出;
        /// <summary>成功率增益加成（0~1）</summary>
        public float 浮点数增益;
        /// <summary>升级后 主属性增益加成</summary>
        public int 升级_整数增益or产出;
        /// <summary>升级后 成功率增益加成（0~1）</summary>
        public float 升级_浮点数增益;
        /// <summary>自动产出间隔</summary>
        public int 产出间隔时间;
        /// <summary>修建材料类型：树枝/松木/橡木/胡桃/银木</summary>
        public string 修建木材类型 = "树枝";
        /// <summary>修建需要的木材数量</summary>
        public int 修建木材数量;
        /// <summary>修建需要的金币</summary>
        public int 修建金币;
        /// <summary>升级需要的木材数量</summary>
        public int 升级木材数量;
        /// <summary>升级需要的金币</summary>
        public int 升级金币;
        /// <summary>建筑功能说明</summary>
        public string 建筑功能;
        /// <summary>角色入驻条件说明</summary>
        public string 入住条件;
        /// <summary>入住好处说明</summary>
        public string 入住好处;
        /// <summary>最大入驻角色数量（默认4，可配置）</summary>
        public int 最大入驻 = 4;
    }

    /// <summary>
    /// 家园背包存档（果实计数、动物产物计数、粪便计数）
    /// </summary>
    [Serializable]
    public class 家园背包存档
    {
        /// <summary>果实数量列表（按枚举索引）</summary>
        public int[] 果实数量 = new int[System.Enum.GetValues(typeof(果实类型)).Length];

        /// <summary>动物产物数量列表（按枚举索引）</summary>
        public int[] 动物产物数量 = new int[System.Enum.GetValues(typeof(动物产物类型)).Length];

        /// <summary>粪便数量</summary>
        public int 粪便数量;
    }

    /// <summary>
    /// 单只动物存档
    /// </summary>
    [Serializable]
    public class 动物存档
    {
        /// <summary>动物唯一ID</summary>
        public string 唯一ID;

        /// <summary>动物类型</summary>
        public 动物类型 类型;

        /// <summary>阶段</summary>
        public 动物阶段 阶段;

        /// <summary>饥饿值（默认100）</summary>
        public float 饥饿值 = 100f;

        /// <summary>出生时间戳（UTC秒）</summary>
        public double 出生时间戳;

        /// <summary>品质等级（默认1）</summary>
        public int 品质 = 1;

        /// <summary>品质词条</summary>
        public string 词条 = "";

        /// <summary>上次收取时间戳（UTC秒）</summary>
        public double 上次收取时间戳;

        /// <summary>上次产物出产时间戳（UTC秒）</summary>
        public double 上次产物时间戳;

        /// <summary>上次饥饿更新时间戳（UTC秒）</summary>
        public double 上次饥饿更新时间戳;

        /// <summary>上次水消耗时间戳（UTC秒）</summary>
        public double 上次水消耗时间戳;

        /// <summary>当前未收取的积攒金币数量</summary>
        public int 当前积攒金币;

        /// <summary>养殖区位置X</summary>
        public float 位置X;
        /// <summary>养殖区位置Y</summary>
        public float 位置Y;

        /// <summary>心情值（默认100）</summary>
        public float 心情值 = 100f;

        /// <summary>上次心情更新时间戳（UTC秒）</summary>
        public double 上次心情更新时间戳;
    }


    /// <summary>
    /// 投喂果实存档
    /// </summary>
    [Serializable]
    public class 投喂果实存档
    {
        /// <summary>投喂果实唯一ID</summary>
        public string 唯一ID;

        /// <summary>果实类型索引</summary>
        public int 果实索引;

        /// <summary>位置X</summary>
        public float 位置X;
        /// <summary>位置Y</summary>
        public float 位置Y;
    }

    /// <summary>
    /// 养殖区存档
    /// </summary>
    [Serializable]
    public class 养殖区存档
    {
        /// <summary>动物列表</summary>
        public List<动物存档> 动物列表 = new List<动物存档>();

        /// <summary>投喂果实列表</summary>
        public List<投喂果实存档> 投喂果实列表 = new List<投喂果实存档>();

        /// <summary>当前养殖区容量</summary>
        public int 动物栏容量 = 5;

        /// <summary>是否显示金币</summary>
        public bool 显示金币 = true;

        /// <summary>已扩容次数</summary>
        public int 已扩容次数 = 0;
    }

    /// <summary>
    /// 渔场临时加速效果存档
    /// </summary>
    [Serializable]
    public class 渔场加速数据
    {
        /// <summary>效果到期的 UTC 时间戳（秒）；0表示无加速。</summary>
        public double 加速结束时间戳;

        /// <summary>额外每批产鱼数量。</summary>
        public int 额外产鱼数量;

        /// <summary>当前产鱼速度倍率；例如1.5表示比平时快50%。</summary>
        public float 产鱼速度倍率 = 1f;
    }
}
