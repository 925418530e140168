/*
 * Serializable records list the gold, diamonds, resources and items awarded for each tutorial
 * step, collected in a ScriptableObject asset whose 查找 looks up a step's entry.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 新手引导奖励配置（ScriptableObject）
/// 在 Assets > Create > 配置 > 新手引导奖励配置 中创建
/// </summary>
[System.Serializable]
public class 资源奖励项
{
    public string 资源字段名; // FactoryPlayerData 的字段名，如 "粗铁矿"
    public int 数量;
}

[System.Serializable]
public class 物品奖励项
{
    public string 物品名字;
    /// <summary>
    /// New entries default to one item of quality 1.
    /// </summary>
    public int 数量 = 1;
    public int 品质 = 1;
}

[System.Serializable]
public class 步骤奖励
{
    public 新手引导步骤 步骤;
    public int 金币;
    public int 钻石;
    public List<资源奖励项> 资源奖励 = new List<资源奖励项>();
    public List<物品奖励项> 物品奖励 = new List<物品奖励项>();
}

[CreateAssetMenu(fileName = "新手引导奖励配置", menuName = "配置/新手引导奖励配置")]
public class 新手引导奖励配置 : ScriptableObject
{
    public List<步骤奖励> 奖励列表 = new List<步骤奖励>();

    public 步骤奖励 查找(新手引导步骤 步骤)
    {
        // List.Find returns the first matching entry, or null when the step has none; later
        // entries for the same step are ignored.
        return 奖励列表.Find(r => r.步骤 == 步骤);
    }
}
