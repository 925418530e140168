/*
 * Moves a scene layer by right-mouse dragging, keeping it inside a rectangle built from the main
 * orthographic camera's view plus offsets multiplied by 设置.场景缩放. 拖拽 polls the mouse, so it has to
 * be called every frame. While the button is held and dragging is allowed, it moves 移动层 to the
 * mouse's world point plus the scaled 偏移. On release it calls 停止拖拽, which stores the clamped
 * position in 最后坐标, flags the current save slot as manually dragged and saves. 刷新坐标 later restores
 * the layer from 最后坐标.
 */
using UnityEngine;

public class 拖拽场景 : MonoBehaviour
{
    public Vector3 初始坐标;
    public Vector3 最后坐标;
    public Transform 移动层;
    /// <summary>
    /// This is a world-space offset added to the mouse point and multiplied by 设置.场景缩放.
    /// </summary>
    public Vector3 偏移;
    public float 偏移minY;
    public float 偏移maxY;
    public float 偏移minX;
    public float 偏移maxX;
    public 设置UI 设置;

    private Camera mainCamera;
    /// <summary>
    /// halfWidth and halfHeight are the half extents of the camera view in world units.
    /// </summary>
    private float halfWidth;
    private float halfHeight;
    private bool 正在拖拽;

    private void Awake()
    {
        mainCamera = Camera.main;
        刷新相机边界();
    }

    public void 刷新相机边界()
    {
        if (mainCamera == null)
            mainCamera = Camera.main;
        if (mainCamera == null)
            return;

        halfHeight = mainCamera.orthographicSize;
        // For example, an orthographicSize of 5 and an aspect of 16/9 give halfHeight 5 and
        // halfWidth ≈ 8.89.
        halfWidth = halfHeight * mainCamera.aspect;
    }

    // 鼠标右键拖拽；仅当 允许拖拽场景 为 true 时生效
    public void 拖拽()
    {
        刷新相机边界();

        const int 右键编号 = 1;
        if (设置.允许拖拽场景 && Input.GetMouseButton(右键编号))
        {
            正在拖拽 = true;
            if (mainCamera == null)
                mainCamera = Camera.main;
            if (mainCamera == null || 移动层 == null || 设置 == null)
                return;

            Vector3 鼠标屏幕 = Input.mousePosition;
            // The camera's distance from z = 0 is used as the depth, so the converted point lies
            // on the plane the layer is dragged in.
            float 相机到平面距离 = Mathf.Abs(mainCamera.transform.position.z);
            Vector3 鼠标世界点 = mainCamera.ScreenToWorldPoint(
                new Vector3(鼠标屏幕.x, 鼠标屏幕.y, 相机到平面距离));

            Vector3 目标 = new Vector3(鼠标世界点.x, 鼠标世界点.y, 0f)
                         + 偏移 * 设置.场景缩放;
            Vector3 本帧边界坐标 = 钳制坐标(目标);
            // Only x and y follow the mouse; the layer keeps its own z.
            移动层.position = new Vector3(
                本帧边界坐标.x,
                本帧边界坐标.y,
                移动层.position.z);
        }
        else if (正在拖拽 && !Input.GetMouseButton(右键编号))
        {
            // 右键松开：结束拖拽并写存档
            正在拖拽 = false;
            停止拖拽();
        }
    }

    public void 停止拖拽()
    {
        if (设置.允许拖拽场景)
        {
            // 立即保存最终坐标到 最后坐标 属性
            if (移动层 != null)
            {
                // The position is clamped again here because the camera or the scale may have
                // changed since the last drag frame.
                最后坐标 = 钳制坐标(移动层.position);
            }

            // 保存游戏，确保玩家手动拖拽后的坐标被持久化
            var 当前存档 = 层级.Instance?.存档;
            if (当前存档 != null)
            {
                Debug.Log($"[拖拽场景] 玩家停止拖拽，设置已手动拖拽场景标记，存档序号={当前存档.序号}");

                // Save index 0, 1 and 2 map to 存档1, 存档2 and 存档3. Any other index sets no flag, but
                // the game is still saved.
                switch (当前存档.序号)
                {
                    case 0:
                        if (当前存档.存档1 != null)
                        {
                            当前存档.存档1.已手动拖拽场景 = true;
                            Debug.Log("[拖拽场景] 存档1.已手动拖拽场景 = true");
                        }
                        break;
                    case 1:
                        if (当前存档.存档2 != null)
                        {
                            当前存档.存档2.已手动拖拽场景 = true;
                            Debug.Log("[拖拽场景] 存档2.已手动拖拽场景 = true");
                        }
                        break;
                    case 2:
                        if (当前存档.存档3 != null)
                        {
                            当前存档.存档3.已手动拖拽场景 = true;
                            Debug.Log("[拖拽场景] 存档3.已手动拖拽场景 = true");
                        }
                        break;
                }
                Debug.Log("[拖拽场景] 立即保存游戏");
                当前存档.保存游戏();
            }
        }
    }

    // 根据「最后坐标」刷新移动层（世界坐标，已钳制）
    public void 刷新坐标()
    {
        if (移动层 == null)
            return;
        // The stored value is clamped in place before it is applied. Unlike during a drag, the z
        // coordinate also comes from 最后坐标.
        最后坐标 = 钳制坐标(最后坐标);
        移动层.position = 最后坐标;
    }

    public Vector3 钳制坐标(Vector3 worldPos)
    {
        刷新相机边界();

        if (设置 == null)
            return worldPos;
        if (mainCamera == null)
            mainCamera = Camera.main;
        if (mainCamera == null)
            return worldPos;

        float 当前中心X = mainCamera.transform.position.x;
        float 当前中心Y = mainCamera.transform.position.y;
        // The scale is floored at 0.01, so a zero or negative scale cannot cancel or flip the
        // offsets.
        float 缩放系数 = Mathf.Max(设置.场景缩放, 0.01f);

        // For example, with the camera at x = 0, halfWidth 8.89, 偏移minX -2, 偏移maxX 2 and scale
        // 1.5, the allowed x range is [-11.89, 11.89].
        float 当前minX = 当前中心X - halfWidth + 偏移minX * 缩放系数;
        float 当前maxX = 当前中心X + halfWidth + 偏移maxX * 缩放系数;
        float 当前minY = 当前中心Y - halfHeight + 偏移minY * 缩放系数;
        float 当前maxY = 当前中心Y + halfHeight + 偏移maxY * 缩放系数;

        worldPos.x = Mathf.Clamp(worldPos.x, 当前minX, 当前maxX);
        worldPos.y = Mathf.Clamp(worldPos.y, 当前minY, 当前maxY);
        return worldPos;
    }
}
