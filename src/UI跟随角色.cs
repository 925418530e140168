using UnityEngine;

/// <summary>
/// 控制UI元素是否始终站在角色身上
/// </summary>
public class UI跟随角色 : MonoBehaviour
{
    [Tooltip("要跟随的目标（通常是角色）")]
    public Transform 目标对象;

    [Tooltip("目标对象在世界空间中的偏移坐标")]
    public Vector3 偏移坐标 = new Vector3(0, 0, 0);

    [Tooltip("是否使用屏幕坐标（仅用于Canvas Screen Space模式，Camera模式请关闭）")]
    public bool 是屏幕坐标 = false;

    private float 更新计时器 = 0f;
    private const float 更新间隔 = 0.02f;
    private Vector3 上次位置 = Vector3.zero;
    private Camera _缓存相机;

    private void Update()
    {
        // The implicit bool check also catches a target that has been destroyed.
        if (!目标对象) return;
        
        更新计时器 += Time.deltaTime;
        // Resetting to zero drops the overshoot, so this runs at most once per 0.02 seconds.
        if (更新计时器 < 更新间隔) return;
        更新计时器 = 0f;

        Vector3 目标世界位置 = 目标对象.position + 偏移坐标;

        // In world mode, moves under 0.01 world units are skipped, and 上次位置 is only updated once a move passes
        // that threshold. Screen mode always recomputes, since the camera may move on its own.
        if (!是屏幕坐标 && Vector3.Distance(目标世界位置, 上次位置) < 0.01f) return;
        上次位置 = 目标世界位置;

        if (是屏幕坐标)
        {
            // Camera.main is fetched again whenever the cached camera is null or destroyed.
            if (_缓存相机 == null) _缓存相机 = Camera.main;
            Camera 相机 = _缓存相机;
            if (相机 == null) return;

            Vector3 屏幕位置 = 相机.WorldToScreenPoint(目标世界位置);

            if (float.IsNaN(屏幕位置.x) || float.IsNaN(屏幕位置.y) || float.IsNaN(屏幕位置.z)
                || float.IsInfinity(屏幕位置.x) || float.IsInfinity(屏幕位置.y) || float.IsInfinity(屏幕位置.z))
            {
                return;
            }

            // The depth is zeroed so the element keeps a flat position on the canvas.
            屏幕位置.z = 0;
            transform.position = 屏幕位置;
        }
        else
        {
            if (float.IsNaN(目标世界位置.x) || float.IsNaN(目标世界位置.y) || float.IsNaN(目标世界位置.z)
                || float.IsInfinity(目标世界位置.x) || float.IsInfinity(目标世界位置.y) || float.IsInfinity(目标世界位置.z))
            {
                return;
            }

            transform.position = 目标世界位置;
        }
    }
}
