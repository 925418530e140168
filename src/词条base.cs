/*
 * Holds one affix's tunable values and rolls them once through 初次生产属性. A static config cache is
 * shared by all instances and loaded lazily; it can override the forging slot and feed values into
 * each affix. Rolling runs in this order: clamp 品质, apply the pre-config and then the value
 * config, roll values keyed by name, run the correction passes, replace NaN or infinite values,
 * apply the accessory and off-hand rolls, fill any non-positive value with a small random default,
 * then correct again. 应用存档后数值修正 reruns only the correction passes on loaded data. Every
 * name-specific branch matches 词条名称 exactly, as a string.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class 词条base : MonoBehaviour
{
    [Header("锻造部位")]
    [Tooltip("默认部位为通用；可在词条数值范围配置中按词条名覆盖")]
    public 锻造词条部位 锻造部位 = 锻造词条部位.通用;
    /// <summary>
    /// Shared by every instance and filled by 确保词条配置已加载 on first use. If loading yields null, each
    /// later call tries again, and code that finds it null skips the config step.
    /// </summary>
    private static 词条数值范围配置 _词条数值范围配置;

    /// <summary>
    /// Inclusive count bounds for 词条_勒索 and 词条_绩效奖金. Both the initial roll and the later
    /// normalization use them, so the two stay in step.
    /// </summary>
    private const int 资源获取词条最小数量 = 10;
    private const int 资源获取词条最大数量 = 25;
    /// <summary>
    /// Inclusive count bounds for 词条_赔偿 and 词条_保护费, used the same way as the pair above.
    /// </summary>
    private const int 资源损失词条最小数量 = 8;
    private const int 资源损失词条最大数量 = 18;

    /// <summary>
    /// 通用 is both the field default and the fallback; 是否适配装备类型 accepts it on every equipment type.
    /// </summary>
    public enum 锻造词条部位
    {
        通用,
        副手,
        武器,
        饰品
    }

    //魂魄属性
    public enum 属性增伤_属性
    {
        火焰,
        冰霜,
        雷电,
        神圣,
        黑暗,
        物理,
        魔法,
        移速
    }

    public enum 额外获得_资源
    {
        钻石,
        金币
    }
    
    public enum 词条类型
    {
        属性增伤,
        吸血,
        特殊效果,
        额外获得,
        BUFF增伤
    }

    // BUFF增伤词条可选的 BUFF 类型枚举。
    public enum BUFF增伤_BUFF
    {
        燃烧,
        眩晕,
        冻结,
        流血,
        中毒,
    }

    public string 词条名称;
    public string 词条描述;
    public 词条类型 类型;
    public 属性增伤_属性 属性增伤;
    /// <summary>
    /// 初次生产属性 replaces any value still at or below 0 after all passes with a roll in 0.03 to 0.06.
    /// </summary>
    public float 属性增伤百分比 = 0.05f;
    public string 属性关键词;
    /// <summary>
    /// The exact default 0.02 works as an "unset" marker: 补全吸血词条随机参数 rerolls a 吸血 affix whose value
    /// is approximately 0.02, unless the config overrides it.
    /// </summary>
    public float 吸血衰减率 = 0.02f;
    //正面词条为true，负面词条为false
    public bool 正面词条 = true;
    /// <summary>
    /// As with 吸血衰减率, the default 0.05 is treated as unset for 吸血 affixes and rerolled.
    /// </summary>
    public float 自定义浮点一 = 0.05f;
    public float 自定义浮点二 = 0.05f;
    public 额外获得_资源 额外获得;
    public int 额外获得数量 = 1;
    // BUFF类型
    public BUFF增伤_BUFF 目标BUFF;

    //目标生命
    //0 = 自己
    //1 = 敌人
    public bool 目标生命 = true;
    /// <summary>
    /// Among the shown rolls, only 武器词条_剑魂 sets this, with a coin flip.
    /// </summary>
    public bool 自定义布尔 = true;
    
    /// <summary>
    /// Always clamped to 1..7 when rolled.
    /// </summary>
    public int 品质;
    // 唯一词条不允许再分配给其他装备，隐藏词条一定为唯一词条。
    public bool 唯一词条;
    [HideInInspector]
    public bool 是否必带;

	[HideInInspector]
    public bool 是否随机;

    [Header("披萨词条 - 披萨图片")]
    [Tooltip("披萨词条：拖拽一张披萨Sprite，运行时自动创建道具GameObject并挂载所需组件")]
    public Sprite 披萨图片;

    //词条稀有度
    public int 稀有度 = 1;

    public EquipBase 父装备;

    /// <summary>
    /// The config entry for this name wins over the inspector field 锻造部位, so the result can differ
    /// from that field.
    /// </summary>
    public 锻造词条部位 获取当前锻造部位()
    {
        return 获取锻造部位(this);
    }

    /// <summary>
    /// A null equipment counts as compatible, so callers without a target are never refused.
    /// </summary>
    public bool 是否可用于锻造装备(EquipBase 装备)
    {
        if (装备 == null)
        {
            return true;
        }

        return 是否适配装备类型(获取当前锻造部位(), 装备.类型);
    }

    /// <summary>
    /// Only the three specific slots restrict anything; 通用 and any unlisted value match every
    /// equipment type.
    /// </summary>
    public static bool 是否适配装备类型(锻造词条部位 部位, EquipBase.装备类型 装备类型)
    {
        switch (部位)
        {
            case 锻造词条部位.武器:
                return 装备类型 == EquipBase.装备类型.武器;
            case 锻造词条部位.副手:
                return 装备类型 == EquipBase.装备类型.副手;
            case 锻造词条部位.饰品:
                return 装备类型 == EquipBase.装备类型.饰品;
            default:
                return true;
        }
    }

    /// <summary>
    /// Returns an empty key for 通用 or any unlisted value.
    /// </summary>
    public static string 获取锻造部位本地化键(锻造词条部位 部位)
    {
        switch (部位)
        {
            case 锻造词条部位.武器:
                return "装备_武器";
            case 锻造词条部位.副手:
                return "装备_副手";
            case 锻造词条部位.饰品:
                return "装备_饰品";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// A null affix resolves to 通用 without touching the config.
    /// </summary>
    public static 锻造词条部位 获取锻造部位(词条base 词条)
    {
        if (词条 == null)
        {
            return 锻造词条部位.通用;
        }

        return 获取锻造部位(词条.词条名称, 词条.锻造部位);
    }

    /// <summary>
    /// A blank or whitespace name skips loading the config and returns 默认部位. Otherwise the config
    /// entry's slot wins when one exists; for example, an unlisted name keeps 默认部位.
    /// </summary>
    public static 锻造词条部位 获取锻造部位(string 词条名称, 锻造词条部位 默认部位 = 锻造词条部位.通用)
    {
        if (!string.IsNullOrWhiteSpace(词条名称))
        {
            确保词条配置已加载();
            词条数值范围配置.词条范围项 项 = _词条数值范围配置 != null ? _词条数值范围配置.获取词条范围项(词条名称) : null;
            if (项 != null)
            {
                return 项.锻造部位;
            }
        }

        return 默认部位;
    }

    //初次生成属性
    public virtual void 初次生产属性()
    {
        // Quality follows the parent equipment when there is one; a parent 品质 of 9 becomes 7. A
        // standalone value of 0 or below becomes 1.
        if (父装备 != null)
        {
            品质 = Mathf.Clamp(父装备.品质, 1, 7);
        }
        else
        {
            品质 = Mathf.Clamp(品质 <= 0 ? 1 : 品质, 1, 7);
        }
        // Both config steps run before the name switch, so for the names listed below the rolls
        // override whatever the config set.
        读取并应用前置配置();
        读取并应用数值配置();
        switch (词条名称)
        {
            case "词条_金牌":
                类型 = 词条类型.特殊效果;
                // The three medals roll adjacent bands: 1.15–1.35, 1.35–1.6 and 1.6–2.
                自定义浮点一 = Random.Range(1.6f, 2f);
                break;
            case "词条_银牌":
                类型 = 词条类型.特殊效果;
                自定义浮点一 = Random.Range(1.35f, 1.6f);
                break;
            case "词条_铜牌":
                类型 = 词条类型.特殊效果;
                自定义浮点一 = Random.Range(1.15f, 1.35f);
                break;
            case "词条_增加负面":
                类型 = 词条类型.特殊效果;
                属性增伤百分比 = Random.Range(0.2f, 0.45f);
                正面词条 = false;
                break;


            case "武器词条_剑魂":
                自定义布尔 = Random.value > 0.5f;
                break;
            case "武器词条_武器淬毒":
                类型 = 词条类型.特殊效果;
                属性增伤百分比 = Random.Range(0.12f, 0.25f);
                break;
            case "词条_挖矿":
                类型 = 词条类型.特殊效果;
                // Rounded to a whole number from 15 to 30, the same range that 修正离散词条参数 accepts
                // without resetting.
                自定义浮点一 = Mathf.Round(Random.Range(15f, 30f));
                break;
            case "词条_触手":
                类型 = 词条类型.特殊效果;
                自定义浮点一 = Random.Range(0.1f, 0.3f);
                break;

            // The count is scaled by the parent's level, at least 1, or by 10 with no parent.
            // Negative counts become 0 first. Example: a count of 2 at level 4 gives 8. Each call
            // multiplies again.
            case "词条_溢出":
                if (父装备 != null)
                {
                    额外获得数量 = Mathf.Max(0, 额外获得数量) * Mathf.Max(1, 父装备.等级);
                }
                else
                {
                    额外获得数量 = Mathf.Max(0, 额外获得数量) * 10;
                }
                目标生命 = Random.value <= 0.5f;
                break;
            case "词条_抗生素":
            case "词条_骨折":
            case "词条_惊吓":
                if (父装备 != null)
                {
                    额外获得数量 = Mathf.Max(0, 额外获得数量) * Mathf.Max(1, 父装备.等级);
                }
                else
                {
                    额外获得数量 = Mathf.Max(0, 额外获得数量) * 10;
                }
                目标生命 = Random.value <= 0.5f;
                break;
            case "词条_勒索":
            case "词条_绩效奖金":
                // Random.value above 0.7 picks 钻石, so roughly 30% of rolls give diamonds and the
                // rest give gold.
                额外获得 = Random.value > 0.7f ? 额外获得_资源.钻石 : 额外获得_资源.金币;
                // Gives 10..25 inclusive for these two names.
                额外获得数量 = 生成资源词条数量();
                break;

            case "词条_赔偿":
            case "词条_保护费":
                目标生命 = Random.value <= 0.5f;
                // Gives 8..18 inclusive for 赔偿 and 保护费.
                额外获得数量 = 生成资源词条数量();
                break;
        }

        // A fallback used only when neither config nor roll gave 萨满祭司 a positive percentage.
        if (词条名称 == "武器词条_萨满祭司" && 属性增伤百分比 <= 0f)
        {
            属性增伤百分比 = Random.Range(0.03f, 0.06f);
        }

        // 须在读取数值配置之后应用，否则会被 0.05 默认值覆盖导致显示成 50%
        应用魂魄增伤词条范围();
        // The first correction pass. A second one at the end is needed because the accessory and
        // off-hand rolls below can produce values these passes would round.
        修正整数展示词条数值();
        修正离散词条参数();

        // Cleared here because a NaN fails every comparison: it would slip past the "<= 0f"
        // fill-ins below and reach the UI.
        if (float.IsNaN(属性增伤百分比) || float.IsInfinity(属性增伤百分比)) 属性增伤百分比 = 0f;
        if (float.IsNaN(吸血衰减率) || float.IsInfinity(吸血衰减率)) 吸血衰减率 = 0f;
        if (float.IsNaN(自定义浮点一) || float.IsInfinity(自定义浮点一)) 自定义浮点一 = 0f;
        if (float.IsNaN(自定义浮点二) || float.IsInfinity(自定义浮点二)) 自定义浮点二 = 0f;

        // Runs after the config and the name switch, so these fixed rolls take precedence for
        // accessory and off-hand names. The returned flag is not used here.
        尝试应用饰品与副手词条数值();
        // Runs before the generic fill-ins, so 吸血 affixes get their own ranges first.
        补全吸血词条随机参数();

        // Even fields an affix never reads end up positive, with a value in 0.03 to 0.06.
        if (属性增伤百分比 <= 0f)
        {
            属性增伤百分比 = Random.Range(0.03f, 0.06f);
        }

        if (自定义浮点一 <= 0f)
        {
            自定义浮点一 = Random.Range(0.03f, 0.06f);
        }

        if (自定义浮点二 <= 0f)
        {
            自定义浮点二 = Random.Range(0.03f, 0.06f);
        }

        if (额外获得数量 < 0)
        {
            额外获得数量 = 0;
        }

        // Example: 饰品_贤者之石 rolled 2.7 above becomes 3 here; without this pass it would stay
        // fractional.
        修正整数展示词条数值();
        修正离散词条参数();
   

        
    }

    /// <summary>
    /// Returns true when the name matched and values were set. Fixed values are written as
    /// constants, and float Random.Range includes both ends.
    /// </summary>
    private bool 尝试应用饰品与副手词条数值()
    {

        switch (词条名称)
        {
            // 饰品
            case "饰品_狂怒之戒":
                属性增伤百分比 = Random.Range(0.15f, 0.25f);
                return true;
            case "饰品_龙牙项链":
                属性增伤百分比 = Random.Range(1.6f, 2.4f);
                return true;
            case "饰品_血月徽章":
                自定义浮点一 = Random.Range(2f, 4.1f);
                return true;
            case "饰品_雷霆手环":
                属性增伤百分比 = Random.Range(0.1f, 0.15f);
                return true;
            case "饰品_刺客印记":
                属性增伤百分比 = Random.Range(1.8f, 2.2f);
                return true;
            case "饰品_守护者护符":
                属性增伤百分比 = Random.Range(0.15f, 0.25f);
                return true;
            case "饰品_大地之心":
                属性增伤百分比 = Random.Range(0.1f, 0.18f);
                return true;
            case "饰品_荆棘腰带":
                属性增伤百分比 = Random.Range(0.22f, 0.35f);
                return true;
            case "饰品_寒冰护盾戒指":
                属性增伤百分比 = Random.Range(0.12f, 0.18f);
                return true;
            case "饰品_不屈意志项链":
                自定义浮点一 = 1f;
                return true;
            case "饰品_时光沙漏":
                自定义浮点一 = 0.5f;
                return true;
            case "饰品_幸运四叶草":
                属性增伤百分比 = Random.Range(0.1f, 0.2f);
                return true;
            case "饰品_贤者之石":
                自定义浮点一 = Random.Range(1f, 4f);
                return true;
            case "饰品_灵魂链接项链":
                属性增伤百分比 = Random.Range(0.15f, 0.25f);
                return true;
            case "饰品_魔力之源戒指":
                属性增伤百分比 = Random.Range(0.08f, 0.15f);
                return true;
            case "饰品_变形者面具":
                属性增伤百分比 = Random.Range(0.08f, 0.16f);
                return true;
            case "饰品_凤凰羽毛":
                属性增伤百分比 = 0.5f;
                return true;
            case "饰品_虚空之眼":
                属性增伤百分比 = Random.Range(0.12f, 0.2f);
                return true;
            case "饰品_命运骰子":
                自定义浮点一 = 0.5f;
                自定义浮点二 = 2f;
                return true;
            case "饰品_永恒之戒":
                自定义浮点一 = Random.Range(2f, 7f);
                return true;

            // 副手
            case "副手_精灵箭袋":
                自定义浮点一 = 5f;
                自定义浮点二 = 3f;
                return true;
            case "副手_猎人陷阱包":
                属性增伤百分比 = Random.Range(0.18f, 0.3f);
                return true;
            case "副手_游侠徽记":
                属性增伤百分比 = Random.Range(0.15f, 0.28f);
                return true;
            case "副手_奥术魔典":
                属性增伤百分比 = Random.Range(0.12f, 0.24f);
                return true;
            case "副手_冰霜法球":
                属性增伤百分比 = Random.Range(0.22f, 0.38f);
                return true;
            case "副手_雷霆符文书":
                属性增伤百分比 = Random.Range(0.12f, 0.22f);
                return true;
            case "副手_圣光圣经":
                属性增伤百分比 = 0.1f;
                return true;
            case "副手_祝福香炉":
                属性增伤百分比 = 0.01f;
                return true;
            case "副手_神谕水晶":
                属性增伤百分比 = 0.5f;
                return true;
            case "副手_炼金药剂包":
                属性增伤百分比 = 2f;
                return true;
            case "副手_机械臂":
                属性增伤百分比 = Random.Range(0.18f, 0.35f);
                return true;
            case "副手_火焰催化剂":
                属性增伤百分比 = 0.5f;
                return true;
            case "副手_钢铁壁垒":
                属性增伤百分比 = Random.Range(0.12f, 0.25f);
                return true;
            case "副手_战争号角":
                属性增伤百分比 = 0.15f;
                自定义浮点一 = 5f;
                return true;
            case "副手_暗影苦无袋":
                自定义浮点一 = 1f;
                return true;
            case "副手_忍者烟雾弹":
                属性增伤百分比 = 0.6f;
                自定义浮点一 = 3f;
                return true;
            case "副手_金刚拳套":
                属性增伤百分比 = Random.Range(0.04f, 0.07f);
                return true;
            case "副手_气功卷轴":
                属性增伤百分比 = Random.Range(0.15f, 0.25f);
                自定义浮点一 = 2f;
                return true;
            case "副手_死灵之书":
                属性增伤百分比 = Random.Range(0.25f, 0.4f);
                return true;
            case "副手_灵魂灯笼":
                // The int overload of Random.Range excludes the upper bound, so this gives 1, 2 or
                // 3, matching the clamp in 修正离散词条参数.
                额外获得数量 = Random.Range(1, 4);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Static and instance-free. It returns the midpoint of each range that 尝试应用饰品与副手词条数值 rolls,
    /// and fixed values unchanged. Example: 荆棘腰带 rolls 0.22–0.35 and reports 0.285; 灵魂灯笼 rolls 1..3
    /// and reports 2. Unknown names leave every output at 0.
    /// </summary>
    public static void 获取饰品与副手词条中位数值(
        string 词条名称,
        out float 属性增伤百分比,
        out float 自定义浮点一,
        out float 自定义浮点二,
        out int 额外获得数量)
    {
        属性增伤百分比 = 0f;
        自定义浮点一 = 0f;
        自定义浮点二 = 0f;
        额外获得数量 = 0;

        switch (词条名称)
        {
            // 饰品
            case "饰品_狂怒之戒":
                属性增伤百分比 = 0.2f;
                break;
            case "饰品_龙牙项链":
                属性增伤百分比 = 2f;
                break;
            case "饰品_血月徽章":
                自定义浮点一 = 3f;
                break;
            case "饰品_雷霆手环":
                属性增伤百分比 = 0.125f;
                break;
            case "饰品_刺客印记":
                属性增伤百分比 = 2f;
                break;
            case "饰品_守护者护符":
                属性增伤百分比 = 0.2f;
                break;
            case "饰品_大地之心":
                属性增伤百分比 = 0.14f;
                break;
            case "饰品_荆棘腰带":
                属性增伤百分比 = 0.285f;
                break;
            case "饰品_寒冰护盾戒指":
                属性增伤百分比 = 0.15f;
                break;
            case "饰品_不屈意志项链":
                自定义浮点一 = 1f;
                break;
            case "饰品_时光沙漏":
                自定义浮点一 = 0.5f;
                break;
            case "饰品_幸运四叶草":
                属性增伤百分比 = 0.15f;
                break;
            case "饰品_贤者之石":
                自定义浮点一 = 2.5f;
                break;
            case "饰品_灵魂链接项链":
                属性增伤百分比 = 0.2f;
                break;
            case "饰品_魔力之源戒指":
                属性增伤百分比 = 0.115f;
                break;
            case "饰品_变形者面具":
                属性增伤百分比 = 0.12f;
                break;
            case "饰品_凤凰羽毛":
                属性增伤百分比 = 0.5f;
                break;
            case "饰品_虚空之眼":
                属性增伤百分比 = 0.16f;
                break;
            case "饰品_命运骰子":
                自定义浮点一 = 0.5f;
                自定义浮点二 = 2f;
                break;
            case "饰品_永恒之戒":
                自定义浮点一 = 4.5f;
                break;

            // 副手
            case "副手_精灵箭袋":
                自定义浮点一 = 5f;
                自定义浮点二 = 3f;
                break;
            case "副手_猎人陷阱包":
                属性增伤百分比 = 0.24f;
                break;
            case "副手_游侠徽记":
                属性增伤百分比 = 0.215f;
                break;
            case "副手_奥术魔典":
                属性增伤百分比 = 0.18f;
                break;
            case "副手_冰霜法球":
                属性增伤百分比 = 0.3f;
                break;
            case "副手_雷霆符文书":
                属性增伤百分比 = 0.17f;
                break;
            case "副手_圣光圣经":
                属性增伤百分比 = 0.1f;
                break;
            case "副手_祝福香炉":
                属性增伤百分比 = 0.01f;
                break;
            case "副手_神谕水晶":
                属性增伤百分比 = 0.5f;
                break;
            case "副手_炼金药剂包":
                属性增伤百分比 = 2f;
                break;
            case "副手_机械臂":
                属性增伤百分比 = 0.265f;
                break;
            case "副手_火焰催化剂":
                属性增伤百分比 = 0.5f;
                break;
            case "副手_钢铁壁垒":
                属性增伤百分比 = 0.185f;
                break;
            case "副手_战争号角":
                属性增伤百分比 = 0.15f;
                自定义浮点一 = 5f;
                break;
            case "副手_暗影苦无袋":
                自定义浮点一 = 1f;
                break;
            case "副手_忍者烟雾弹":
                属性增伤百分比 = 0.6f;
                自定义浮点一 = 3f;
                break;
            case "副手_金刚拳套":
                属性增伤百分比 = 0.055f;
                break;
            case "副手_气功卷轴":
                属性增伤百分比 = 0.2f;
                自定义浮点一 = 2f;
                break;
            case "副手_死灵之书":
                属性增伤百分比 = 0.325f;
                break;
            case "副手_灵魂灯笼":
                额外获得数量 = 2;
                break;
        }
    }


    /// <summary>
    /// Rolls percentages, and for two names also 自定义浮点一, for four weapon affix names. It returns
    /// false for every other name.
    /// </summary>
    private bool 尝试应用武器补充词条数值()
    {
        switch (词条名称)
        {
            case "词条_坚韧":
                属性增伤百分比 = Random.Range(0.08f, 0.2f);
                return true;
            case "词条_弱点猎手":
                属性增伤百分比 = Random.Range(0.1f, 0.3f);
                return true;
            case "词条_影分身之术":
                属性增伤百分比 = Random.Range(0.15f, 0.3f);
                自定义浮点一 = Random.Range(0.5f, 1.2f);
                return true;
            case "词条_致命暗袭":
                属性增伤百分比 = Random.Range(0.2f, 0.6f);
                自定义浮点一 = 0f;
                return true;
        }

        return false;
    }

    /// <summary>
    /// A null result is kept as null, so the next call tries the load again.
    /// </summary>
    private static void 确保词条配置已加载()
    {
        if (_词条数值范围配置 != null)
        {
            return;
        }

        _词条数值范围配置 = 词条数值范围配置.获取配置();

    }

    /// <summary>
    /// Applies only to the 吸血 type, and 词条_虹吸领域 is left exactly as configured. Each field is
    /// rerolled only when the config does not override it and the current value looks unset.
    /// </summary>
    private void 补全吸血词条随机参数()
    {
        if (类型 != 词条类型.吸血)
        {
            return;
        }


        if (词条名称 == "词条_虹吸领域")
        {

            return;
        }
        确保词条配置已加载();
        词条数值范围配置.词条范围项 项 = _词条数值范围配置 != null ? _词条数值范围配置.获取词条范围项(词条名称) : null;
        bool 已配置吸血衰减率 = 项 != null && 项.覆盖吸血衰减率;
        bool 已配置自定义浮点一 = 项 != null && 项.覆盖自定义浮点一;

        // Example: a value of 0.02 with no override becomes a roll in 0.01 to 0.05, while an
        // explicit 0.04 stays.
        if (!已配置吸血衰减率 && (吸血衰减率 <= 0f || Mathf.Approximately(吸血衰减率, 0.02f)))
        {
            吸血衰减率 = Random.Range(0.01f, 0.05f);
        }

        if (已配置自定义浮点一)
        {
            return;
        }

        // Fixed at 1 for 生命偷取 only when the config does not override 自定义浮点一; the check above
        // returns first.
        if (词条名称 == "词条_生命偷取")
        {
            自定义浮点一 = 1f;
            return;
        }

        if (自定义浮点一 <= 0f || Mathf.Approximately(自定义浮点一, 0.05f))
        {
            自定义浮点一 = Random.Range(0.03f, 0.06f);
        }
    }
    private void 读取并应用数值配置()
    {
        确保词条配置已加载();

        if (_词条数值范围配置 != null)
        {
            _词条数值范围配置.应用到词条(this);
        }
    }

    private void 读取并应用前置配置()
    {
        确保词条配置已加载();

        if (_词条数值范围配置 != null)
        {
            _词条数值范围配置.应用前置配置(this);
        }
    }

    /// <summary>
    /// Returns an integer anywhere between the two bounds, both included, and in either argument
    /// order: (10, 25) calls Random.Range(10, 26), because the int overload excludes its upper
    /// bound.
    /// </summary>
    private static int 随机整数范围(int 最小值, int 最大值)
    {
        return Random.Range(Mathf.Min(最小值, 最大值), Mathf.Max(最小值, 最大值) + 1);
    }

    private static bool 是资源获取词条(string 名称)
    {
        return 名称 == "词条_勒索" || 名称 == "词条_绩效奖金";
    }

    private static bool 是资源损失词条(string 名称)
    {
        return 名称 == "词条_赔偿" || 名称 == "词条_保护费";
    }

    /// <summary>
    /// Clamps counts for the resource-gain and resource-loss names into their bounds and leaves
    /// other names unchanged. Example: 勒索 with 3 becomes 10 and with 30 becomes 25.
    /// </summary>
    private static int 归一化资源词条数量(string 名称, int 当前数量)
    {
        if (是资源获取词条(名称))
        {
            return Mathf.Clamp(Mathf.Max(当前数量, 资源获取词条最小数量), 资源获取词条最小数量, 资源获取词条最大数量);
        }

        if (是资源损失词条(名称))
        {
            return Mathf.Clamp(Mathf.Max(当前数量, 资源损失词条最小数量), 资源损失词条最小数量, 资源损失词条最大数量);
        }

        return 当前数量;
    }

    private int 生成资源词条数量()
    {
        if (是资源获取词条(词条名称))
        {
            return 随机整数范围(资源获取词条最小数量, 资源获取词条最大数量);
        }

        if (是资源损失词条(词条名称))
        {
            return 随机整数范围(资源损失词条最小数量, 资源损失词条最大数量);
        }

        // Names outside both groups keep their count, raised to at least 1.
        return Mathf.Max(1, 额外获得数量);
    }

    /// <summary>
    /// 仅供装备存档补算调用，修正旧存档中已经错误落盘的展示词条数值。
    /// </summary>
    public void 应用存档后数值修正()
    {
        修正整数展示词条数值();
        修正离散词条参数();
    }

    //确保UI能显示正确数值的词条
    private void 修正整数展示词条数值()
    {
        // A value below 1 first gets the value config applied again; if it is still below 1, it is
        // read as a fraction and scaled, so 0.03 becomes 3.
        if (词条名称 == "饰品_永恒之戒" || 词条名称 == "饰品_贤者之石")
        {
            if (自定义浮点一 < 1f)
            {
                读取并应用数值配置();
                if (自定义浮点一 < 1f)
                {
                    自定义浮点一 = 归一化离散参数值(自定义浮点一, 1f);
                }
            }
        }

        // A non-positive lantern count also retries the config first and then falls back to 1.
        if (词条名称 == "副手_灵魂灯笼" && 额外获得数量 <= 0)
        {
            读取并应用数值配置();
            if (额外获得数量 <= 0)
            {
                额外获得数量 = 1;
            }
        }
    }

    /// <summary>
    /// Sets the type for some names and forces their parameters into display-ready whole numbers,
    /// fixed constants or ranges. It runs with no config lookup, so these rules hold whatever the
    /// config supplied.
    /// </summary>
    private void 修正离散词条参数()
    {
        switch (词条名称)
        {
            case "词条_超度":
            case "词条_吐纳":
                类型 = 词条类型.特殊效果;
                break;
            case "词条_挖矿":
                类型 = 词条类型.特殊效果;
                // Outside 15..30 resets to the midpoint 22.5, which is not a whole number.
                if (自定义浮点一 < 15f || 自定义浮点一 > 30f)
                {
                    自定义浮点一 = 22.5f;
                }
                break;
            case "词条_触手":
                类型 = 词条类型.特殊效果;
                // Outside 0.1..0.3 resets to the midpoint 0.2.
                if (自定义浮点一 < 0.1f || 自定义浮点一 > 0.3f)
                {
                    自定义浮点一 = 0.2f;
                }
                break;
            case "饰品_不屈意志项链":
                自定义浮点一 = 1f;
                break;
            case "饰品_贤者之石":
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 1f);
                break;
            case "饰品_永恒之戒":
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 1f);
                break;
            case "饰品_时光沙漏":
                自定义浮点一 = 0.5f;
                break;
            case "副手_精灵箭袋":
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 5f);
                自定义浮点二 = 归一化离散参数值(自定义浮点二, 3f);
                break;
            case "副手_战争号角":
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 5f);
                break;
            case "副手_暗影苦无袋":
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 1f);
                break;
            case "副手_忍者烟雾弹":
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 3f);
                break;
            case "副手_气功卷轴":
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 2f);
                break;
            case "副手_灵魂灯笼":
                额外获得数量 = Mathf.Clamp(额外获得数量, 1, 3);
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 1f);
                break;
            case "词条_烈焰风暴":
                自定义浮点一 = 归一化离散参数值(自定义浮点一, 1f);
                break;
            case "词条_商业保险":
                // Rounded to a whole number and clamped to 20..100. A fraction such as 0.35 rounds
                // to 0 and becomes 20.
                属性增伤百分比 = Mathf.Clamp(Mathf.Round(属性增伤百分比), 20f, 100f);
                break;
            case "词条_兔子炸弹":
                // As above, clamped to 10..40.
                属性增伤百分比 = Mathf.Clamp(Mathf.Round(属性增伤百分比), 10f, 40f);
                break;
            case "词条_勒索":
            case "词条_绩效奖金":
            case "词条_赔偿":
            case "词条_保护费":
                额外获得数量 = 归一化资源词条数量(词条名称, 额外获得数量);
                break;

            case "词条_振金盾":
                自定义浮点一 = 10f;
                break;
        }
    }

    /// <summary>
    /// Values in (0, 1) are read as fractions and scaled by 100: 0.5 becomes 50, and 0.004 rounds
    /// to 0 and is lifted to 1. Values of 1 or more are rounded, so 2.6 becomes 3. Zero, negatives
    /// and NaN fall through to 默认值.
    /// </summary>
    private static float 归一化离散参数值(float 当前值, float 默认值)
    {
        if (当前值 > 0f && 当前值 < 1f)
        {
            return Mathf.Max(1f, Mathf.Round(当前值 * 100f));
        }

        if (当前值 > 0f)
        {
            return Mathf.Max(1f, Mathf.Round(当前值));
        }

        return 默认值;
    }

    /// <summary>
    /// Reads the cache without loading it, so it depends on an earlier config step having filled
    /// it. With a percentage override from the config it changes nothing; otherwise it only clears
    /// a NaN or infinite percentage.
    /// </summary>
    private void 应用魂魄增伤词条范围()
    {
        if (!是否魂魄增伤词条()) 
        {
            return;
        }

        if (_词条数值范围配置 != null)
        {
            词条数值范围配置.词条范围项 项 = _词条数值范围配置.获取词条范围项(词条名称);
            if (项 != null && 项.覆盖属性增伤百分比) 
            {
                return;
            }
        }

        if (float.IsNaN(属性增伤百分比) || float.IsInfinity(属性增伤百分比))
        {
            属性增伤百分比 = 0f;
        }
    }

    /// <summary>
    /// Seven exact names count as soul affixes; every other name, including null, returns false.
    /// </summary>
    private bool 是否魂魄增伤词条()
    {
        switch (词条名称)
        {
            case "武器词条_奎托斯之魂":
            case "武器词条_梅林之魂":
            case "武器词条_太阳之魂":
            case "武器词条_堕天使之魂":
            case "武器词条_雪女之魂":
            case "武器词条_索尔之魂":
            case "武器词条_天使之魂":
                return true;
            default:
                return false;
        }
    }
}
