using UnityEngine;

/// <summary>
/// 特效安全销毁 — 统一特效生命周期管理
/// 挂载在特效 Prefab 上，支持延迟设置销毁时间。
/// 防止出现 Destroy 后残留的情况。
/// </summary>
public class 特效安全销毁 : MonoBehaviour
{
    private bool _已调度;

    /// <summary>
    /// 设置销毁时间（如果之前没有调度过）
    /// </summary>
    public void 设置销毁时间(float 延迟秒)
    {
        // Only the first delay counts; later calls are ignored.
        if (_已调度) return;
        _已调度 = true;
        Destroy(gameObject, 延迟秒);
    }

    private void OnDisable()
    {
        // 特效禁用时也自动销毁（防止残留）
        if (gameObject != null)
        {
            // Disabling destroys at once, ignoring any pending delay.
            Destroy(gameObject);
        }
    }
}
