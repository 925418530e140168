/*
 * Logs every loaded-scene GameObject that carries a missing script, on Start when enabled or from
 * the context menu. It scans all GameObjects Unity holds, including inactive ones. It skips those
 * outside loaded scenes and, optionally, inactive ones. A null entry from GetComponents marks a
 * missing script. Each one is logged with a hierarchy path, then a summary is printed with up to
 * 20 entries repeated.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 检测场景中所有GameObject的缺失脚本
/// 缺失脚本会导致性能问题和错误
/// </summary>
public class 缺失脚本检测器 : MonoBehaviour
{
    [Header("检测设置")]
    public bool 自动检测 = true;
    public bool 只检测激活对象 = false;

    private void Start()
    {
        if (自动检测)
        {
            检测所有缺失脚本();
        }
    }

    [ContextMenu("立即检测缺失脚本")]
    public void 检测所有缺失脚本()
    {
        Debug.Log("[缺失脚本检测] 开始检测场景中所有GameObject...");

        int 总对象数 = 0;
        int 缺失脚本对象数 = 0;
        List<string> 缺失列表 = new List<string>();

        // 查找场景中所有GameObject
        GameObject[] allObjects = Resources.FindObjectsOfTypeAll<GameObject>();

        foreach (GameObject obj in allObjects)
        {
            // 跳过场景外对象（预制体等）
            if (!obj.scene.isLoaded) continue;

            // 只检测激活对象
            if (只检测激活对象 && !obj.activeInHierarchy) continue;

            总对象数++;

            // 检查是否有缺失脚本
            var components = obj.GetComponents<Component>();
            foreach (var comp in components)
            {
                // The counter rises once per missing component, not once per object, so an object
                // with two missing scripts adds 2 to the reported object count.
                if (comp == null)
                {
                    缺失脚本对象数++;
                    string 路径 = 获取GameObject路径(obj);
                    string 缺失信息 = $"[缺失] 路径: {路径}";
                    缺失列表.Add(缺失信息);
                    Debug.LogWarning(缺失信息, obj);
                }
            }
        }

        Debug.Log($"[缺失脚本检测] 检测完成! 总对象数={总对象数} 缺失脚本对象={缺失脚本对象数}");

        if (缺失脚本对象数 > 0)
        {
            Debug.LogWarning($"[缺失脚本检测] 发现 {缺失脚本对象数} 个对象有缺失脚本，这可能导致性能问题或错误!");
            // Only the first 20 entries are repeated here; every entry was already logged
            // individually, with its object as context.
            for (int i = 0; i < Mathf.Min(20, 缺失列表.Count); i++)
            {
                Debug.LogWarning($"[缺失脚本检测] {i + 1}. {缺失列表[i]}");
            }
        }
        else
        {
            Debug.Log("[缺失脚本检测] 未发现缺失脚本，所有对象正常。");
        }
    }

    /// <summary>
    /// 获取GameObject的完整层级路径
    /// </summary>
    private string 获取GameObject路径(GameObject obj)
    {
        if (obj == null) return "(null)";

        string path = obj.name;
        Transform parent = obj.transform.parent;
        int depth = 0;
        // The walk stops after 10 ancestors, so deeper objects show a path that starts partway
        // down the hierarchy.
        while (parent != null && depth < 10)
        {
            path = parent.name + "/" + path;
            parent = parent.parent;
            depth++;
        }
        return path;
    }
}
