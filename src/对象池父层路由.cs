/*
 * The two methods differ only in the fallback layer, and they return that layer as 层级 holds it,
 * null included.
 */
using UnityEngine;

/// <summary>
/// 对象池取出或归还的物体挂在哪一层：调用方给了父对象就用它，否则子弹、特效挂到 层级 的子弹层，
/// 掉落的装备挂到掉落层；场景里没有 层级 时返回 null，物体留在场景根上。
/// </summary>
public static class 对象池父层路由
{
    public static Transform 获取子弹父层(Transform 父对象 = null)
    {
        if (父对象 != null)
        {
            return 父对象;
        }
        return 层级.Instance != null ? 层级.Instance.子弹层 : null;
    }

    public static Transform 获取掉落父层(Transform 父对象 = null)
    {
        if (父对象 != null)
        {
            return 父对象;
        }
        return 层级.Instance != null ? 层级.Instance.掉落层 : null;
    }
}
