using UnityEngine;

/// <summary>
/// 让「作为子弹的召唤体」挂到 FirePoint 时仍贴在角色身上，而不是钉在生成时的世界坐标。
/// 角色移动用 Transform.DOMove（不经过 Rigidbody2D），须落在 Update 里才能跟上。
/// </summary>
public class 跟随目标_子弹 : MonoBehaviour
{
    public GameObject 目标;
    public Vector3 偏移;

    void Update()
    {
        // With no target, the object stays where it last was. The offset is in world space.
        if (目标 != null)
            transform.position = 目标.transform.position + 偏移;
    }
}
