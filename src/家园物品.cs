/*
 * Defines a ScriptableObject asset for home storage items, with source and stacking settings and
 * default values fixed up when the asset is reset.
 */
using UnityEngine;

/// <summary>
/// 家园物品：录入家园仓库的物品类型。
/// 使用 `Create → 自建系统 → 家园物品` 创建。
/// </summary>
[CreateAssetMenu(menuName = "Create/自建系统/家园物品", fileName = "新_家园物品.asset")]
public class 家园物品 : Goodsbase
{
    [Header("家园信息")]
    public 家园产物来源类型 产物来源;
    public string 来源标识 = "";

    [Header("默认存入设置")]
    public int 默认堆叠数量 = 1;
    public int 最大堆叠数量 = 999;
    public bool 可用于喂养 = false;

    private void Reset()
    {
        // A default stack of 0 or less still gives a quantity of 1, and quality is kept within 1
        // to 10.
        数量 = Mathf.Max(1, 默认堆叠数量);
        品质 = Mathf.Clamp(品质, 1, 10);
        if (最大堆叠数量 < 1)
        {
            最大堆叠数量 = 1;
        }
        if (价值 < 0)
        {
            价值 = 0;
        }
    }
}
