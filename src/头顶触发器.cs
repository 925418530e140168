/*
 * Only holds a 设置UI reference; the component has no logic of its own.
 */
using UnityEngine;

public class 头顶触发器 : MonoBehaviour
{
    public 设置UI 设置;
}
