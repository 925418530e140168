/*
 * Holds an item's name, descriptions, count, value and quality as component fields.
 */
using UnityEngine;

public class GoodData : MonoBehaviour
{
    public string 物品名字;
    public string 主描述;
    public string 完整描述;
    public int 数量;
    public int 价值;
    public int 品质;
}
