/*
 * Converts 物品存档 to and from Easy Save 3 data. Write stores each field as a named property. Read
 * builds a fresh instance and fills it by matching each stored property name against a switch,
 * skipping names it does not know. Because of this, property order does not matter, and properties
 * missing from a save leave the instance's defaults in place. Three fields fall back on bad data
 * instead of throwing: 适配职业 accepts older single-value layouts, 词条列表 becomes an empty list, and
 * 镶嵌1 to 镶嵌7 become null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ES3Types
{
/// <summary>
/// Preserve stops Unity's managed code stripping from removing this class.
/// </summary>
[UnityEngine.Scripting.Preserve]
public class ES3Type_物品存档 : ES3Type
{
    /// <summary>
    /// Set by the constructor, so it holds the most recently constructed serializer and stays null
    /// until one is built.
    /// </summary>
    public static ES3Type Instance = null;

    /// <summary>
    /// Passing typeof(物品存档) binds this serializer to that exact type.
    /// </summary>
    public ES3Type_物品存档() : base(typeof(物品存档))
    {
        Instance = this;
        // Marks the type as an object with named properties rather than a single primitive value.
        this.isPrimitive = false;
    }

    public override void Write(object obj, ES3Writer writer)
    {
        // The cast throws InvalidCastException if obj is not a 物品存档.
        物品存档 instance = (物品存档)obj;
            
        // Each key string here must match a case label in Read exactly. If a key is renamed on
        // only one side, the value falls into the default branch on load and is skipped, leaving
        // the field at its default.
        writer.WriteProperty("是装备", instance.是装备);
        writer.WriteProperty("装备名字", instance.装备名字);
        writer.WriteProperty("预制体名字", instance.预制体名字);
        writer.WriteProperty("装备主描述", instance.装备主描述);
        writer.WriteProperty("等级", instance.等级);
        writer.WriteProperty("品质", instance.品质);
        writer.WriteProperty("最大物理伤害", instance.最大物理伤害);
        writer.WriteProperty("最小物理伤害", instance.最小物理伤害);
        writer.WriteProperty("最大魔法伤害", instance.最大魔法伤害);
        writer.WriteProperty("最小魔法伤害", instance.最小魔法伤害);
        writer.WriteProperty("防御", instance.防御);
        writer.WriteProperty("移动速度", instance.移动速度);
        writer.WriteProperty("暴击概率", instance.暴击概率);
        writer.WriteProperty("暴击伤害", instance.暴击伤害);
        writer.WriteProperty("闪避率", instance.闪避率);
        writer.WriteProperty("成长", instance.成长);
        writer.WriteProperty("火焰掌握", instance.火焰掌握);
        writer.WriteProperty("冰霜掌握", instance.冰霜掌握);
        writer.WriteProperty("神圣掌握", instance.神圣掌握);
        writer.WriteProperty("黑暗掌握", instance.黑暗掌握);
        writer.WriteProperty("雷电掌握", instance.雷电掌握);
        writer.WriteProperty("毒掌握", instance.毒掌握);
        writer.WriteProperty("宠物掌握", instance.宠物掌握);
        writer.WriteProperty("吸血", instance.吸血);
        writer.WriteProperty("反弹伤害", instance.反弹伤害);
        writer.WriteProperty("hp", instance.hp);
        writer.WriteProperty("hp回复", instance.hp回复);
        writer.WriteProperty("mp", instance.mp);
        writer.WriteProperty("mp回复", instance.mp回复);
        writer.WriteProperty("冷却缩减", instance.冷却缩减);
        writer.WriteProperty("类型", instance.类型);
        writer.WriteProperty("套装", instance.套装);
        writer.WriteProperty("武器", instance.武器);
        // The keys "numeber" and "priece" must stay spelled as they are, because Read and existing
        // save data both use these exact strings.
        writer.WriteProperty("numeber", instance.numeber);
        writer.WriteProperty("priece", instance.priece);
        writer.WriteProperty("是皮肤", instance.是皮肤);
        writer.WriteProperty("适配职业", instance.适配职业);
        writer.WriteProperty("立绘序号", instance.立绘序号);
        // Lists and nested save types are written through Easy Save's own serializers for those
        // types.
        writer.WriteProperty("词条列表", instance.词条列表);
        writer.WriteProperty("锁定装备", instance.锁定装备);
        writer.WriteProperty("核心属性", instance.核心属性);
        writer.WriteProperty("镶嵌材料数据", instance.镶嵌材料数据);
        writer.WriteProperty("镶嵌1", instance.镶嵌1);
        writer.WriteProperty("镶嵌2", instance.镶嵌2);
        writer.WriteProperty("镶嵌3", instance.镶嵌3);
        writer.WriteProperty("镶嵌4", instance.镶嵌4);
        writer.WriteProperty("镶嵌5", instance.镶嵌5);
        writer.WriteProperty("镶嵌6", instance.镶嵌6);
        writer.WriteProperty("镶嵌7", instance.镶嵌7);
        writer.WriteProperty("开孔1", instance.开孔1);
        writer.WriteProperty("开孔2", instance.开孔2);
        writer.WriteProperty("开孔3", instance.开孔3);
        writer.WriteProperty("开孔4", instance.开孔4);
        writer.WriteProperty("开孔5", instance.开孔5);
        writer.WriteProperty("开孔6", instance.开孔6);
        writer.WriteProperty("开孔7", instance.开孔7);
        writer.WriteProperty("格子索引", instance.格子索引);
    }

    public override object Read<T>(ES3Reader reader)
    {
        // Starts from a new instance, so any property absent from the data keeps whatever value
        // the 物品存档 constructor or field initializers give it.
        物品存档 instance = new 物品存档();
        // Walks property names in the order they appear in the data; each case must consume
        // exactly one value so the reader stays aligned.
        foreach(string propertyName in reader.Properties)
        {
            switch(propertyName)
            {
                case "是装备":
                    // Every Read<T> type must match the type Write stored for that key. Without a
                    // guard, a mismatch throws out of Read and the whole item fails to load.
                    instance.是装备 = reader.Read<System.Boolean>();
                    break;
                case "装备名字":
                    instance.装备名字 = reader.Read<System.String>();
                    break;
                case "预制体名字":
                    instance.预制体名字 = reader.Read<System.String>();
                    break;
                case "装备主描述":
                    instance.装备主描述 = reader.Read<System.String>();
                    break;
                case "等级":
                    instance.等级 = reader.Read<System.Int32>();
                    break;
                case "品质":
                    instance.品质 = reader.Read<System.Int32>();
                    break;
                case "最大物理伤害":
                    instance.最大物理伤害 = reader.Read<System.Int32>();
                    break;
                case "最小物理伤害":
                    instance.最小物理伤害 = reader.Read<System.Int32>();
                    break;
                case "最大魔法伤害":
                    instance.最大魔法伤害 = reader.Read<System.Int32>();
                    break;
                case "最小魔法伤害":
                    instance.最小魔法伤害 = reader.Read<System.Int32>();
                    break;
                case "防御":
                    instance.防御 = reader.Read<System.Int32>();
                    break;
                case "移动速度":
                    instance.移动速度 = reader.Read<System.Single>();
                    break;
                case "暴击概率":
                    instance.暴击概率 = reader.Read<System.Single>();
                    break;
                case "暴击伤害":
                    instance.暴击伤害 = reader.Read<System.Single>();
                    break;
                case "闪避率":
                    instance.闪避率 = reader.Read<System.Single>();
                    break;
                case "成长":
                    instance.成长 = reader.Read<System.Single>();
                    break;
                case "火焰掌握":
                    instance.火焰掌握 = reader.Read<System.Int32>();
                    break;
                case "冰霜掌握":
                    instance.冰霜掌握 = reader.Read<System.Int32>();
                    break;
                case "神圣掌握":
                    instance.神圣掌握 = reader.Read<System.Int32>();
                    break;
                case "黑暗掌握":
                    instance.黑暗掌握 = reader.Read<System.Int32>();
                    break;
                case "雷电掌握":
                    instance.雷电掌握 = reader.Read<System.Int32>();
                    break;
                case "毒掌握":
                    instance.毒掌握 = reader.Read<System.Int32>();
                    break;
                case "宠物掌握":
                    instance.宠物掌握 = reader.Read<System.Int32>();
                    break;
                case "吸血":
                    instance.吸血 = reader.Read<System.Int32>();
                    break;
                case "反弹伤害":
                    instance.反弹伤害 = reader.Read<System.Int32>();
                    break;
                case "hp":
                    instance.hp = reader.Read<System.Int32>();
                    break;
                case "hp回复":
                    instance.hp回复 = reader.Read<System.Int32>();
                    break;
                case "mp":
                    instance.mp = reader.Read<System.Int32>();
                    break;
                case "mp回复":
                    instance.mp回复 = reader.Read<System.Int32>();
                    break;
                case "冷却缩减":
                    instance.冷却缩减 = reader.Read<System.Single>();
                    break;
                case "类型":
                    // The three enum-typed fields are read through Easy Save's enum handling,
                    // using the enums nested in EquipBase.
                    instance.类型 = reader.Read<EquipBase.装备类型>();
                    break;
                case "套装":
                    instance.套装 = reader.Read<EquipBase.装备套装>();
                    break;
                case "武器":
                    instance.武器 = reader.Read<EquipBase.武器类型>();
                    break;
                case "numeber":
                    instance.numeber = reader.Read<System.Int32>();
                    break;
                case "priece":
                    instance.priece = reader.Read<System.Int32>();
                    break;
                case "是皮肤":
                    instance.是皮肤 = reader.Read<System.Boolean>();
                    break;
                case "适配职业":
                    // The reads are tried in sequence. First comes a list of 职业. If that throws
                    // FormatException, an int ordinal is tried next, then a name string. If
                    // nothing parses, the field gets an empty list. For example, data holding the
                    // number 2 yields a one-element list containing (character.职业)2. Exceptions
                    // other than FormatException from the first read are not caught here.
                    try
                    {
                        List<character.职业> 适配职业列表 = reader.Read<List<character.职业>>();
                        // A null list is replaced with an empty one, so this field is never left
                        // null after this case runs.
                        instance.适配职业 = 适配职业列表 ?? new List<character.职业>();
                    }
                    catch (System.FormatException)
                    {
                        // 格式错误时按旧格式单个值读取
                        try
                        {
                            int 旧格式序数值 = reader.Read<int>();
                            // The cast does not check that the number is a defined 职业 member, so
                            // any int is accepted.
                            instance.适配职业 = new List<character.职业> { (character.职业)旧格式序数值 };
                        }
                        catch
                        {
                            try
                            {
                                string 旧格式名称值 = reader.Read<string>();
                                // Enum.TryParse matches member names case-sensitively and also
                                // accepts numeric strings. Empty or null text skips parsing and
                                // gives an empty list.
                                if (!string.IsNullOrEmpty(旧格式名称值) 
                                    && System.Enum.TryParse<character.职业>(旧格式名称值, out character.职业 解析后职业))
                                {
                                    instance.适配职业 = new List<character.职业> { 解析后职业 };
                                }
                                else
                                {
                                    instance.适配职业 = new List<character.职业>();
                                }
                            }
                            catch
                            {
                                instance.适配职业 = new List<character.职业>();
                            }
                        }
                    }
                    break;
                case "立绘序号":
                    instance.立绘序号 = reader.Read<System.Int32>();
                    break;
                case "词条列表":
                    // Any failure reading the entries is logged and replaced with an empty list,
                    // so one bad entry list does not abort loading the item.
                    try
                    {
                        List<词条存档> 读取词条列表 = reader.Read<List<词条存档>>();
                        instance.词条列表 = 读取词条列表 ?? new List<词条存档>();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"[ES3Type_物品存档] 读取词条列表失败，重置为空。错误: {e.Message}");
                        instance.词条列表 = new List<词条存档>();
                    }
                    break;
                case "锁定装备":
                    instance.锁定装备 = reader.Read<System.Boolean>();
                    break;
                case "核心属性":
                    instance.核心属性 = reader.Read<System.Int32>();
                    break;
                case "镶嵌材料数据":
                    // Unlike the numbered 镶嵌 slots, this read has no guard, so a failure here
                    // propagates out of Read.
                    instance.镶嵌材料数据 = reader.Read<镶嵌材料存档>();
                    break;
                case "镶嵌1":
                    // A slot that fails to read becomes null instead of aborting the load; the
                    // same pattern applies to slots 2 to 7.
                    try { instance.镶嵌1 = reader.Read<镶嵌材料存档>(); }
                    catch { instance.镶嵌1 = null; }
                    break;
                case "镶嵌2":
                    try { instance.镶嵌2 = reader.Read<镶嵌材料存档>(); }
                    catch { instance.镶嵌2 = null; }
                    break;
                case "镶嵌3":
                    try { instance.镶嵌3 = reader.Read<镶嵌材料存档>(); }
                    catch { instance.镶嵌3 = null; }
                    break;
                case "镶嵌4":
                    try { instance.镶嵌4 = reader.Read<镶嵌材料存档>(); }
                    catch { instance.镶嵌4 = null; }
                    break;
                case "镶嵌5":
                    try { instance.镶嵌5 = reader.Read<镶嵌材料存档>(); }
                    catch { instance.镶嵌5 = null; }
                    break;
                case "镶嵌6":
                    try { instance.镶嵌6 = reader.Read<镶嵌材料存档>(); }
                    catch { instance.镶嵌6 = null; }
                    break;
                case "镶嵌7":
                    try { instance.镶嵌7 = reader.Read<镶嵌材料存档>(); }
                    catch { instance.镶嵌7 = null; }
                    break;
                case "开孔1":
                    // The seven 开孔 flags are plain booleans with no fallback.
                    instance.开孔1 = reader.Read<System.Boolean>();
                    break;
                case "开孔2":
                    instance.开孔2 = reader.Read<System.Boolean>();
                    break;
                case "开孔3":
                    instance.开孔3 = reader.Read<System.Boolean>();
                    break;
                case "开孔4":
                    instance.开孔4 = reader.Read<System.Boolean>();
                    break;
                case "开孔5":
                    instance.开孔5 = reader.Read<System.Boolean>();
                    break;
                case "开孔6":
                    instance.开孔6 = reader.Read<System.Boolean>();
                    break;
                case "开孔7":
                    instance.开孔7 = reader.Read<System.Boolean>();
                    break;
                case "格子索引":
                    instance.格子索引 = reader.Read<System.Int32>();
                    break;
                default:
                    // Skip consumes the unknown property's value so the next iteration reads a
                    // property name rather than leftover data.
                    reader.Skip();
                    break;
            }
        }
            
        // Returns the populated instance as object; the generic T is not used to shape the result.
        return instance;
    }
}
}
