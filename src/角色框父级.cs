/*
 * Hosts the draggable party panel, building one 角色头像 per character under 玩家层 and then 复活区, one per
 * frame in a coroutine. 同步现有头像引用 keeps the existing portraits when their count still matches,
 * reordering them and relinking each character to its portrait, and falls back to a full rebuild
 * otherwise. Right-mouse dragging moves the panel within the orthographic camera's view, padded by
 * the offset fields, and the saved local position can be restored later. Hiding stops any running
 * rebuild and destroys the portraits; showing reactivates the panel before rebuilding, because a
 * coroutine can't start on an inactive object.
 */
using System.Collections;
using UnityEngine;

public class 角色框父级 : MonoBehaviour
{
    public Transform 角色容器;
    public GameObject 角色头像框预制体;
    // 记录偏移量, 防止鼠标点击位置与UI中心不一致
    public Vector3 拖拽偏移;
    public Vector3 角色框父级坐标;

    private Camera mainCamera;
    /// <summary>
    /// Half extents of the orthographic view in world units, used as drag bounds.
    /// </summary>
    private float halfWidth;
    private float halfHeight;
    /// <summary>
    /// Added to the view bounds in 拖拽中, so negative minimums and positive maximums let the panel go
    /// past the screen edge.
    /// </summary>
    public float 偏移minY = 0f;
    public float 偏移maxY = 0f;
    public float 偏移minX = 0f;
    public float 偏移maxX = 0f;
    public 设置UI 设置;
    public GameObject 蓝提示;
    /// <summary>
    /// Kept so a new rebuild stops the one already running and two rebuilds never fill the
    /// container at once.
    /// </summary>
    Coroutine _刷新协程;
    public void 鼠标进入蓝()
    {
        蓝提示.SetActive(true);
    }
    public void 鼠标离开蓝()
    {
        蓝提示.SetActive(false);
    }
    void Update()
    {
        if (transform.position.z != 0)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
        }
    }

    private void Awake()
    {
        mainCamera = Camera.main;
        刷新相机边界();
    }

    /// <summary>
    /// For example, orthographicSize 5 and aspect 16/9 give halfHeight 5 and halfWidth about 8.89.
    /// </summary>
    public void 刷新相机边界()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
        if (mainCamera == null)
        {
            return;
        }

        halfHeight = mainCamera.orthographicSize;
        halfWidth = halfHeight * mainCamera.aspect;
    }
    public void 刷新容器()
    {
        // StartCoroutine can't run on an inactive object, so a rebuild is skipped while the panel
        // is hidden.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (_刷新协程 != null)
        {
            StopCoroutine(_刷新协程);
        }

        _刷新协程 = StartCoroutine(分帧刷新容器());
    }

    IEnumerator 分帧刷新容器()
    {
        // 先清空容器中的所有子物体
        if (角色容器.childCount > 0)
        {
            for (int i = 0; i < 角色容器.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so childCount stays fixed and this
                // forward loop reaches every child.
                Destroy(角色容器.GetChild(i).gameObject);
            }
        }

        // Waiting one frame lets the old portraits go before new ones are added, so childCount
        // counts only new portraits.
        yield return null;

        //实例化角色框预制体
        foreach (Transform child in 层级.Instance.玩家层)
        {
            // Each child of 玩家层 and 复活区 must have a character component; live characters come
            // first, the order 同步现有头像引用 expects.
            GameObject 角色头像框 = Instantiate(角色头像框预制体, 角色容器);
            角色头像框.GetComponent<角色头像>().角色 = child.GetComponent<character>();
            child.GetComponent<character>().对应角色头像UI
             = 角色头像框.GetComponent<角色头像>();
            角色头像框.GetComponent<角色头像>().初始化();
            yield return null;
        }

        foreach (Transform child in 层级.Instance.复活区)
        {
            GameObject 角色头像框 = Instantiate(角色头像框预制体, 角色容器);
            角色头像框.GetComponent<角色头像>().角色 = child.GetComponent<character>();
            child.GetComponent<character>().对应角色头像UI
             = 角色头像框.GetComponent<角色头像>();
            角色头像框.GetComponent<角色头像>().初始化();
            yield return null;
        }

        _刷新协程 = null;
    }

    /// <summary>
    /// Lists characters in the same order as the rebuild; on a count mismatch or a character with
    /// no portrait it rebuilds, otherwise it moves portraits into place and relinks both
    /// directions.
    /// </summary>
    public void 同步现有头像引用()
    {
        if (角色容器 == null)
        {
            return;
        }

        System.Collections.Generic.List<character> 当前角色列表
         = new System.Collections.Generic.List<character>();

        if (层级.Instance != null)
        {
            if (层级.Instance.玩家层 != null)
            {
                foreach (Transform child in 层级.Instance.玩家层)
                {
                    character 角色 = child != null ? child.GetComponent<character>() : null;
                    if (角色 != null)
                    {
                        当前角色列表.Add(角色);
                    }
                }
            }

            if (层级.Instance.复活区 != null)
            {
                foreach (Transform child in 层级.Instance.复活区)
                {
                    character 角色 = child != null ? child.GetComponent<character>() : null;
                    if (角色 != null)
                    {
                        当前角色列表.Add(角色);
                    }
                }
            }
        }

        // During a running rebuild the count lags behind, so a call at that time restarts the
        // rebuild.
        if (角色容器.childCount != 当前角色列表.Count)
        {
            刷新容器();
            return;
        }

        bool 需要重排 = false;
        for (int i = 0; i < 当前角色列表.Count; i++)
        {
            角色头像 头像 = 角色容器.GetChild(i).GetComponent<角色头像>();
            character 期望角色 = 当前角色列表[i];
            if (头像 == null || 期望角色 == null || 头像.角色 != 期望角色)
            {
                需要重排 = true;
                break;
            }
        }

        if (需要重排)
        {
            // For example, list [A, B] with portraits [B, A]: at i = 0, A is found at j = 1 and
            // moved to 0, giving [A, B], and i = 1 then matches.
            for (int i = 0; i < 当前角色列表.Count; i++)
            {
                character 期望角色 = 当前角色列表[i];
                bool 命中 = false;

                for (int j = i; j < 角色容器.childCount; j++)
                {
                    角色头像 头像 = 角色容器.GetChild(j).GetComponent<角色头像>();
                    if (头像 == null || 头像.角色 != 期望角色)
                    {
                        continue;
                    }

                    if (j != i)
                    {
                        头像.transform.SetSiblingIndex(i);
                    }

                    命中 = true;
                    break;
                }

                if (!命中)
                {
                    刷新容器();
                    return;
                }
            }
        }

        for (int i = 0; i < 当前角色列表.Count; i++)
        {
            角色头像 头像 = 角色容器.GetChild(i).GetComponent<角色头像>();
            character 角色 = 当前角色列表[i];
            头像.角色 = 角色;
            角色.对应角色头像UI = 头像;
        }
    }
    public void 拖拽中()
    {

        // Bounds are recomputed on every drag call, so a changed camera size or aspect takes
        // effect at once.
        刷新相机边界();
        // 不使用Input.touchCount，因为我们是PC端

        // 检查鼠标右键是否按下
        if (Input.GetMouseButton(1))
        {
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
            }
            if (mainCamera == null)
            {
                return;
            }

            // 获取鼠标在屏幕上的位置
            Vector3 mouseScreenPosition = Input.mousePosition;
            Vector3 mouseWorldPosition = mainCamera.ScreenToWorldPoint(mouseScreenPosition);

            // 设置角色框吸附到鼠标位置
            Vector3 newPosition = new Vector3(mouseWorldPosition.x, mouseWorldPosition.y, 0f) + 拖拽偏移;

            // 限制角色框的位置在边界内
            float clampedX = Mathf.Clamp(newPosition.x, -halfWidth + 偏移minX, halfWidth + 偏移maxX);
            // With halfWidth 8.89, 偏移minX -1 and 偏移maxX 1, x is kept within -9.89 to 9.89.
            float clampedY = Mathf.Clamp(newPosition.y, -halfHeight + 偏移minY, halfHeight + 偏移maxY);

            // 更新角色框的位置
            GetComponent<RectTransform>().position = new Vector3(clampedX, clampedY, 0f);
        }


    }
    public void 拖拽结束()
    {
        // Stores the local position that 刷新坐标 restores.
        角色框父级坐标 = GetComponent<RectTransform>().localPosition;
    }
    public void 刷新坐标()
    {
        //用角色框父级坐标设置当前UI的坐标
        GetComponent<RectTransform>().localPosition = 角色框父级坐标;
    }
    public void Click_打开容器()
    {
        if (角色容器.gameObject.activeSelf)
        {
            角色容器.gameObject.SetActive(false);
        }
        else
        {
            角色容器.gameObject.SetActive(true);
        }
    }

    public void 隐藏并清空()
    {
        // Stopping the rebuild first keeps it from adding portraits after the container is
        // cleared.
        if (_刷新协程 != null)
        {
            StopCoroutine(_刷新协程);
            _刷新协程 = null;
        }

        if (角色容器 != null)
        {
            for (int i = 角色容器.childCount - 1; i >= 0; i--)
            {
                Transform child = 角色容器.GetChild(i);
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }

            角色容器.gameObject.SetActive(false);
        }

        gameObject.SetActive(false);
    }

    public void 显示并刷新()
    {
        // Activation comes first because 刷新容器 returns early while inactive in the hierarchy.
        gameObject.SetActive(true);
        if (角色容器 != null)
        {
            角色容器.gameObject.SetActive(true);
        }

        刷新容器();
    }
}
