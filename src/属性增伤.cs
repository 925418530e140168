/*
 * Inspector data only: an element type and the amount it adds.
 */
using UnityEngine;

public class 属性增伤 : MonoBehaviour
{
    public enum 类型 { 神圣掌握, 黑暗掌握,火焰掌握,冰霜掌握,雷电掌握,毒掌握,宠物掌握 }
    public 类型 属性类型;
    public float 增加值 ;
    
}
