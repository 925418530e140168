/*
 * Holds one Transform per equipment slot, eight slots in all.
 */
using UnityEngine;
public class 装备层 : MonoBehaviour
 {
    public Transform 武器;
    public Transform 副手;
    public Transform 衣服;
    public Transform 裤子;
    public Transform 鞋子;
    public Transform 饰品;
    public Transform 手套;
    public Transform 头盔;
}
