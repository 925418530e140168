/*
 * Holds the object's world scale at 基础世界缩放 times 缩放倍率 per axis by dividing that target by the
 * parent's lossy scale and storing the result as local scale. The setters clamp inputs to at least
 * 0.0001 and apply at once. LateUpdate reapplies only when the parent scale or the target has
 * changed.
 */
using UnityEngine;

/// <summary>
/// 保持对象的世界缩放不受父物体缩放影响。
/// </summary>
public class 忽略父级缩放跟随器 : MonoBehaviour
{
    private Vector3 _上次父级缩放;
    private Vector3 _上次目标缩放;

    public Vector3 基础世界缩放 = Vector3.one;
    public Vector3 缩放倍率 = Vector3.one;

    public void 设置基础世界缩放(Vector3 缩放)
    {
        基础世界缩放 = new Vector3(
            Mathf.Max(0.0001f, Mathf.Abs(缩放.x)),
            Mathf.Max(0.0001f, Mathf.Abs(缩放.y)),
            Mathf.Max(0.0001f, Mathf.Abs(缩放.z)));
        _上次父级缩放 = Vector3.zero;
        应用缩放();
    }

    public void 设置缩放倍率(float 倍率)
    {
        var 安全倍率 = Mathf.Max(0.0001f, 倍率);
        缩放倍率 = new Vector3(安全倍率, 安全倍率, 安全倍率);
        _上次父级缩放 = Vector3.zero;
        应用缩放();
    }

    public void 设置缩放倍率(Vector3 倍率)
    {
        缩放倍率 = new Vector3(
            Mathf.Max(0.0001f, 倍率.x),
            Mathf.Max(0.0001f, 倍率.y),
            Mathf.Max(0.0001f, 倍率.z));
        _上次父级缩放 = Vector3.zero;
        应用缩放();
    }

    private void LateUpdate()
    {
        var 父级缩放 = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
        var 目标缩放 = new Vector3(
            基础世界缩放.x * 缩放倍率.x,
            基础世界缩放.y * 缩放倍率.y,
            基础世界缩放.z * 缩放倍率.z);
        // Comparing the target too means direct edits to the public fields are applied in the next
        // LateUpdate.
        if (父级缩放 == _上次父级缩放 && 目标缩放 == _上次目标缩放)
        {
            return;
        }

        _上次父级缩放 = 父级缩放;
        _上次目标缩放 = 目标缩放;
        应用缩放内部(父级缩放, 目标缩放);
    }

    private void 应用缩放()
    {
        var 父级缩放 = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
        var 目标缩放 = new Vector3(
            基础世界缩放.x * 缩放倍率.x,
            基础世界缩放.y * 缩放倍率.y,
            基础世界缩放.z * 缩放倍率.z);
        _上次父级缩放 = 父级缩放;
        _上次目标缩放 = 目标缩放;
        应用缩放内部(父级缩放, 目标缩放);
    }

    private void 应用缩放内部(Vector3 父级缩放, Vector3 目标缩放)
    {
        transform.localScale = new Vector3(
            计算本地缩放(目标缩放.x, 父级缩放.x),
            计算本地缩放(目标缩放.y, 父级缩放.y),
            计算本地缩放(目标缩放.z, 父级缩放.z));
    }

    private static float 计算本地缩放(float 目标世界缩放, float 父级缩放)
    {
        // A parent axis below 0.0001 in magnitude counts as 1 and signs are dropped, so target 2
        // under parent 4 or -4 gives 0.5. The result never drops below 0.0001.
        var 安全父级缩放 = Mathf.Abs(父级缩放) < 0.0001f ? 1f : Mathf.Abs(父级缩放);
        return Mathf.Max(0.0001f, 目标世界缩放 / 安全父级缩放);
    }
}
