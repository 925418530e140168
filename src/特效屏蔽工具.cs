using UnityEngine;

/// <summary>
/// 特效屏蔽工具：
/// - 标记为特效根：给特效的根物体挂上 特效根标记，特效屏蔽运行时同步器 据此整棵隐藏；
/// - 同步全部：设置UI 切换“屏蔽特效”后，交给同步器做一次全量同步（开启时屏蔽，关闭时恢复）。
/// </summary>
public static class 特效屏蔽工具
{
    private static 特效屏蔽运行时同步器 _同步器;

    public static void 标记为特效根(GameObject 根物体)
    {
        if (根物体 == null)
        {
            return;
        }

        特效根标记 标记 = 根物体.GetComponent<特效根标记>();
        if (标记 == null)
        {
            // The marker's Start handles the root once its children have been built.
            根物体.AddComponent<特效根标记>();
            return;
        }

        if (设置UI.特效已屏蔽)
        {
            获取同步器().处理根对象(根物体, true);
        }
    }

    public static void 同步全部()
    {
        获取同步器().请求全量同步();
    }

    internal static 特效屏蔽运行时同步器 获取同步器()
    {
        if (_同步器 != null)
        {
            return _同步器;
        }

        GameObject 宿主 = new GameObject("特效屏蔽运行时同步器");
        Object.DontDestroyOnLoad(宿主);
        _同步器 = 宿主.AddComponent<特效屏蔽运行时同步器>();
        return _同步器;
    }
}

/// <summary>
/// 特效根标记：挂在特效根物体上，整棵子树都算特效（角色本体及其直接子节点的精灵除外）。
/// 屏蔽特效开启时，标记后的根在 Start（子节点已建好）时即被屏蔽。
/// </summary>
public class 特效根标记 : MonoBehaviour
{
    private void Start()
    {
        if (设置UI.特效已屏蔽)
        {
            特效屏蔽工具.获取同步器().处理根对象(gameObject, true);
        }
    }
}
