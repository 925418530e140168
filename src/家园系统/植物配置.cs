using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace 家园系统
{
    /// <summary>
    /// 植物配置，用于种植系统的植物等级数据。
    /// 在 Unity Inspector 中填写。
    /// </summary>
    [Serializable]
    public class 植物配置
    {
        /// <summary>自动解锁等级（冒险等级）</summary>
        public int 等级;

        /// <summary>植物中文名</summary>
        public string 名称;

        /// <summary>植物图标</summary>
        public Sprite 图标;

        /// <summary>解锁所需家园熟练度</summary>
        public int 解锁熟练度;

        /// <summary>种下时消耗的金币</summary>
        public int 种植费用金币;

        /// <summary>每阶段持续秒数</summary>
        public float 每阶段秒数;

        /// <summary>总生长时间（秒，5个阶段总和）</summary>
        public float 总生长时间 => 每阶段秒数 * 5f;

        /// <summary>产出类型</summary>
        public 家园产出类型 产出类型;

        /// <summary>最小产出数量（向后兼容字段）</summary>
        public int 最小产出数量 = 3;

        /// <summary>最大产出数量（向后兼容字段）</summary>
        public int 最大产出数量 = 5;

        /// <summary>收获时实际发放数量：产出数量&gt;0时用它，否则按最小/最大产出数量随机</summary>
        public int 产出数量;

        /// <summary>固定产出的家园币数值（收获时实际发放的货币数量）</summary>
        [FormerlySerializedAs("家园点")] public int 家园币;

        /// <summary>关联果实配置索引（果实类型枚举中的下标）</summary>
        public int 对应果实索引 = -1;

        /// <summary>熟练度奖励</summary>
        public int 熟练度奖励;

        /// <summary>每次收获产出的情绪价值</summary>
        public int 情绪产出;

        /// <summary>生长阶段图片（5张）</summary>
        public Sprite[] 生长阶段图 = new Sprite[5];
    }

    /// <summary>
    /// 鱼类配置，用于渔场捕鱼的鱼类数据。
    /// 在 Inspector 里逐条编辑即可。
    /// </summary>
    [Serializable]
    public class 鱼类配置
    {
        /// <summary>唯一ID，如 "shark_01"</summary>
        public string ID;

        /// <summary>鱼的名称</summary>
        public string 名称;

        /// <summary>鱼的图标</summary>
        public Sprite 图标;


        /// <summary>鱼价值</summary>
        public int 价值;

        /// <summary>家园币</summary>
        [FormerlySerializedAs("家园点")]
        public int 家园币;

        /// <summary>稀有度</summary>
        public 鱼类稀有度枚举 稀有度;

        /// <summary>所属海域</summary>
        public string 海域;

        /// <summary>生命值</summary>
        public int 生命值 = 1;

        /// <summary>速度</summary>
        public float 速度 = 1f;

        /// <summary>品质系数</summary>
        public float 品质系数 = 1f;

        // 默认家园币数量（普通=1，稀有=2，史诗=5，传说=10，Boss=50）
        public int 默认家园币 => 稀有度 switch
        {
            鱼类稀有度枚举.普通 => 1,
            鱼类稀有度枚举.稀有 => 2,
            鱼类稀有度枚举.史诗 => 5,
            鱼类稀有度枚举.传说 => 10,
            鱼类稀有度枚举.Boss => 50,
            _ => 1
        };
    }

    /// <summary>
    /// 捕鱼天赋配置
    /// </summary>
    [Serializable]
    public class 捕鱼天赋配置
    {
        // ── 基础信息 ──
        /// <summary>唯一ID，如 "attackUp"</summary>
        public string ID;

        /// <summary>天赋名称（UI显示）</summary>
        public string 名称;

        /// <summary>天赋描述</summary>
        public string 描述;

        /// <summary>前置天赋ID列表（需先解锁这些天赋）</summary>
        public string[] 前置天赋;

        /// <summary>解锁价格</summary>
        public int 价格;

        // ── 效果字段 ──
        /// <summary>效果类型标识</summary>
        public string 效果类型;

        /// <summary>效果数值（百分比类天赋填如 0.1 表示10%）</summary>
        public float 效果值;

        // ── 天赋树布局 ──
        /// <summary>天赋节点在天赋树中的位置</summary>
        public Vector2 节点位置;

        /// <summary>天赋节点类型</summary>
        public 天赋节点类型 节点类型;
    }

    /// <summary>
    /// 兑换商品配置，用于家园兑换系统的商品数据。
    /// 在 Unity Inspector 中填写。
    /// </summary>
    [Serializable]
    public class 兑换商品配置
    {
        /// <summary>唯一ID，如 "ex_wood_01"</summary>
        public string ID;

        /// <summary>商品显示名称</summary>
        public string 名称;

        /// <summary>商品图标</summary>
        public Sprite 图标;

        /// <summary>
        /// 消耗类型：
        ///   "木材" — 扣除木材资源
        ///   "金币" — 扣除游戏金币
        /// </summary>
        public 兑换消耗类型 消耗类型;

        /// <summary>消耗数量</summary>
        public int 消耗数量;

        /// <summary>兑换得到的产出类型</summary>
        public 家园产出类型 产出类型;

        /// <summary>产出数量</summary>
        public int 产出数量;

        /// <summary>每日兑换次数上限</summary>
        public int 每日限购;

        /// <summary>商品描述</summary>
        public string 描述;
    }

    /// <summary>
    /// 海域配置，用于钓鱼场景的海域数据定义。
    /// 在 Unity Inspector 中填写。
    /// </summary>
    [Serializable]
    public class 海域配置
    {
        // ── 基础信息 ──
        /// <summary>唯一ID，如 "sea01"</summary>
        public string ID;

        /// <summary>海域显示名</summary>
        public string 名称;

        /// <summary>需要冒险等级达到此值才解锁</summary>
        public int 解锁冒险等级;

        // ── 视觉配色 · 背景 ──
        /// <summary>背景整体主色</summary>
        public Color 背景主色;

        /// <summary>背景深色</summary>
        public Color 背景深色;

        /// <summary>背景浅色</summary>
        public Color 背景浅色;

        // ── 视觉配色 · UI 前景 ──
        /// <summary>UI 元素主色</summary>
        public Color 前景主色;

        /// <summary>UI 元素深色</summary>
        public Color 前景深色;

        // ── 描述 ──
        /// <summary>海域简介文字</summary>
        public string 描述;

        // ── 特殊倍率 ──
        /// <summary>鱼类品质系数（1.0=正常）</summary>
        public float 鱼类品质系数 = 1f;

        /// <summary>
        /// 各稀有度（普通/稀有/史诗/传说/Boss）的掉落权重
        /// </summary>
        public float[] 稀有度权重 = new float[] { 100, 30, 10, 3, 0.5f };
    }

    /// <summary>
    /// 果实配置，在 Unity Inspector 中填写。
    /// </summary>
    [Serializable]
    public class 果实配置
    {
        /// <summary>果实类型（枚举，每种植物一种果实）</summary>
        public 果实类型 类型;

        /// <summary>果实显示名称</summary>
        public string 名称;

        /// <summary>果实图标</summary>
        public Sprite 图标;

        /// <summary>营养值</summary>
        public int 营养值;

        /// <summary>喂鱼加速秒数</summary>
        public int 喂鱼加速秒;

        /// <summary>售卖价格</summary>
        public int 售卖价格;
    }

    /// <summary>
    /// 动物配置，用于养殖区的动物种类数据。
    /// 在 Unity Inspector 中填写。
    /// </summary>
    [Serializable]
    public class 动物配置
    {
        /// <summary>动物类型（枚举）</summary>
        public 动物类型 类型;

        /// <summary>动物中文名</summary>
        public string 名称;

        /// <summary>该动物产出的动物产物类型</summary>
        public 动物产物类型 产物类型;

        /// <summary>抽取费用</summary>
        public int 抽取费用;

        /// <summary>抽取简历费用</summary>
        public int 抽取简历费用 = 6;

        /// <summary>出售返还系数（抽取费用的百分比，0~1）</summary>
        public float 出售返还系数 = 0.65f;

        /// <summary>基础出售价格</summary>
        public int 基础出售价格;

        /// <summary>基础产币速度</summary>
        public int 基础产币速度;

        /// <summary>每分钟饥饿值下降</summary>
        public float 每分钟饥饿下降 = 1f;
        /// <summary>每小时水消耗</summary>
        public float 每小时水消耗 = 5f;

        /// <summary>成年时间（秒，7200=2小时）</summary>
        public float 成长时间秒 = 7200f;

        /// <summary>幼体产币系数（0~1）</summary>
        public float 幼体产币系数 = 0.35f;

        /// <summary>满效率产币所需饱腹阈值</summary>
        public float 满效率饱腹阈值 = 70f;
        /// <summary>低饱腹时的最低产币效率</summary>
        public float 低饱腹最低产币效率 = 0.2f;

        /// <summary>成年后出产物间隔（秒）</summary>
        public float 成年产物间隔秒 = 1800f;

        /// <summary>单次出产物数量</summary>
        public int 单次产物数量 = 1;

        /// <summary>出产物所需最低饱腹</summary>
        public float 产物所需最低饱腹 = 55f;

        /// <summary>产币上限（积攒上限）</summary>
        public int 产币上限;

        /// <summary>幼体预制体</summary>
        public GameObject 幼体预制体;

        /// <summary>成年预制体</summary>
        public GameObject 成年预制体;

        /// <summary>幼体图标</summary>
        public Sprite 幼体图标;
        /// <summary>成年体图标</summary>
        public Sprite 成年体图标;
    }

    /// <summary>
    /// Stored as a byte in serialized config. Members are saved by position, so add new ones only
    /// at the end.
    /// </summary>
    public enum 兑换消耗类型 : byte
    {
        木材,  // 使用木材资源
        金币   // 使用金币
    }

    /// <summary>
    /// 动物产物配置，用于养殖区生成的产物。
    /// </summary>
    [Serializable]
    public class 动物产物配置
    {
        /// <summary>产物类型（枚举）</summary>
        public 动物产物类型 类型;

        /// <summary>产物中文名</summary>
        public string 名称;

        /// <summary>产物文字描述</summary>
        public string 描述;

        /// <summary>产物图标</summary>
        public Sprite 图标;

        /// <summary>基础售卖价格（品质1时的基础售价）</summary>
        public int 基础售卖价格;

        /// <summary>品质每+1级额外加成售卖价格</summary>
        public int 品质价格增幅;

        /// <summary>产物预制体</summary>
        public GameObject 产物预制体;
    }
}
