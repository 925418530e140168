using UnityEngine;

/// <summary>
/// 统一特效跟随器 — 让特效物体每帧紧紧跟随目标，彻底消除 Parent 挂载导致的位置 Bug。
/// 挂载在任何特效 Prefab 上使用。
/// </summary>
public class 统一特效跟随器 : MonoBehaviour
{
    private Transform _目标;
    private Vector3 _偏移;

    /// <summary>
    /// 初始化：设置跟随目标和偏移
    /// </summary>
    public void 初始化(Transform 目标, Vector3 偏移)
    {
        _目标 = 目标;
        _偏移 = 偏移;
    }

    /// <summary>
    /// LateUpdate runs after targets move in Update, so the effect sits on this frame's position
    /// instead of lagging one frame.
    /// </summary>
    private void LateUpdate()
    {
        // 目标已死亡或为 null → 自毁
        if (_目标 == null || (_目标.gameObject != null && !_目标.gameObject.activeInHierarchy))
        {
            Destroy(gameObject);
            return;
        }

        // 位置跟随
        transform.position = _目标.position + _偏移;
    }
}
