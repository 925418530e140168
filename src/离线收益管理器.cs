/*
 * Keeps one live instance, destroying any later duplicate, and writes the current UTC Unix time
 * into the current save only when the hierarchy, its save service and a current player save all
 * exist.
 */
using UnityEngine;

/// <summary>
/// 离线收益管理器：在退出应用前把当前时间（Unix 秒）记入当前存档的 离线收益上次时间戳，
/// 随后 存档.OnApplicationQuit 的保存把它写进存档文件。
/// </summary>
public class 离线收益管理器 : MonoBehaviour
{
    public static 离线收益管理器 Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            // Only the instance that owns the slot clears it.
            Instance = null;
        }
    }

    public void 排队离线时间戳()
    {
        存档类 当前存档 = 层级.Instance != null && 层级.Instance.存档 != null ? 层级.Instance.存档.获取当前玩家存档类() : null;
        if (当前存档 == null)
        {
            return;
        }

        当前存档.离线收益上次时间戳 = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
