/*
 * A static front end for spawning and disposing of equipment objects. It uses the 装备管理器 pool when
 * it can and falls back to plain Instantiate or Destroy otherwise. The manager is found lazily and
 * cached in one static field, which 重置管理器缓存 and 重置所有池 clear so that later calls fetch it again.
 * Creation first resolves the parent through 对象池父层路由.获取掉落父层. Disposal goes through 安全销毁装备, which
 * pools only objects that carry a pool marker and never returns to the pool an item whose parent
 * is a direct child of GamePlay. Failures are caught, logged or silenced, and give null, zero or a
 * message.
 */
using UnityEngine;

/// 装备对象池辅助类
/// 提供静态方法来简化装备的创建和归还过程
public static class 装备对象池辅助
{
    private static 装备管理器 管理器缓存;

    /// <summary>
    /// 从对象池创建装备
    /// 如果对象池没有可用装备，会自动实例化新装备
    /// </summary>
    /// <param name="装备预制体">装备预制体</param>
    /// <param name="位置">装备位置</param>
    /// <param name="旋转">装备旋转</param>
    /// <param name="父对象">父对象</param>
    /// <returns>装备实例</returns>
    public static GameObject 创建装备(GameObject 装备预制体, Vector3 位置, Quaternion 旋转, Transform 父对象 = null)
    {
        if (装备预制体 == null)
        {
            return null;
        }
        var 目标父对象 = 对象池父层路由.获取掉落父层(父对象);

        try
        {
            // The `!管理器缓存` test also catches a manager whose Unity object was destroyed while the
            // C# reference remains.
            if (管理器缓存 == null || !管理器缓存)
            {
                管理器缓存 = 装备管理器.获取实例();
            }

            if (管理器缓存 != null)
            {
                // A null result from the pool is not returned; it falls through to the Instantiate
                // path below.
                var 装备 = 管理器缓存.获取装备(装备预制体, 位置, 旋转, 目标父对象);
                if (装备 != null)
                {
                    return 装备;
                }
            }
        }
        catch (System.Exception e)
        {
            // Dropping the cache makes the next call look up the manager again.
            管理器缓存 = null;
            Debug.LogWarning($"[装备对象池辅助] 对象池创建异常，回退Instantiate: {e.Message}");
        }

        try
        {
            // Keeps the prefab's name, so there is no "(Clone)" suffix; the parent is set before
            // local position and rotation, so 位置 and 旋转 are relative to that parent when one
            // exists.
            var 兜底装备 = Object.Instantiate(装备预制体);
            兜底装备.name = 装备预制体.name;
            if (目标父对象 != null)
            {
                兜底装备.transform.SetParent(目标父对象);
            }
            兜底装备.transform.localPosition = 位置;
            兜底装备.transform.localRotation = 旋转;
            Debug.LogWarning($"[装备对象池辅助] 已通过Instantiate兜底创建: {装备预制体.name}");
            return 兜底装备;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[装备对象池辅助] Instantiate兜底也失败: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// 从对象池创建装备（简化版本，使用默认旋转）
    /// </summary>
    /// <param name="装备预制体">装备预制体</param>
    /// <param name="位置">装备位置</param>
    /// <param name="父对象">父对象</param>
    /// <returns>装备实例</returns>
    public static GameObject 创建装备(GameObject 装备预制体, Vector3 位置, Transform 父对象 = null)
    {
        return 创建装备(装备预制体, 位置, Quaternion.identity, 父对象);
    }

    /// <summary>
    /// 从对象池创建装备（最简化版本，使用默认位置和旋转）
    /// </summary>
    /// <param name="装备预制体">装备预制体</param>
    /// <param name="父对象">父对象</param>
    /// <returns>装备实例</returns>
    public static GameObject 创建装备(GameObject 装备预制体, Transform 父对象 = null)
    {
        return 创建装备(装备预制体, Vector3.zero, Quaternion.identity, 父对象);
    }

    /// <summary>
    /// 直接通过Instantiate创建装备（绕过对象池，纯手动管理模式）
    /// 适用于手动管理生命周期的场景
    /// </summary>
    /// <param name="装备预制体">装备预制体</param>
    /// <param name="位置">装备位置</param>
    /// <param name="旋转">装备旋转</param>
    /// <param name="父对象">父对象</param>
    /// <returns>装备实例</returns>
    public static GameObject 直接实例化装备(GameObject 装备预制体, Vector3 位置, Quaternion 旋转, Transform 父对象 = null)
    {
        // Follows the same placement rules as the fallback in 创建装备 but never touches the manager,
        // so the caller owns the object's lifetime.
        if (装备预制体 == null)
        {
            return null;
        }
        var 目标父对象 = 对象池父层路由.获取掉落父层(父对象);

        try
        {
            // 直接使用Instantiate创建装备
            var 装备 = Object.Instantiate(装备预制体);
            装备.name = 装备预制体.name;

            // 设置父对象
            if (目标父对象 != null)
            {
                装备.transform.SetParent(目标父对象);
            }

            // 设置位置和旋转
            装备.transform.localPosition = 位置;
            装备.transform.localRotation = 旋转;

            return 装备;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[装备对象池辅助] 直接实例化失败: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// 直接实例化装备（简化版本，使用默认旋转）
    /// </summary>
    /// <param name="装备预制体">装备预制体</param>
    /// <param name="位置">装备位置</param>
    /// <param name="父对象">父对象</param>
    /// <returns>装备实例</returns>
    public static GameObject 直接实例化装备(GameObject 装备预制体, Vector3 位置, Transform 父对象 = null)
    {
        return 直接实例化装备(装备预制体, 位置, Quaternion.identity, 父对象);
    }

    /// <summary>
    /// 直接实例化装备（最简化版本，使用默认位置和旋转）
    /// </summary>
    /// <param name="装备预制体">装备预制体</param>
    /// <param name="父对象">父对象</param>
    /// <returns>装备实例</returns>
    public static GameObject 直接实例化装备(GameObject 装备预制体, Transform 父对象 = null)
    {
        return 直接实例化装备(装备预制体, Vector3.zero, Quaternion.identity, 父对象);
    }

    /// <summary>
    /// 清空所有装备
    /// 将所有活跃的装备回收到对象池中
    /// 适用于场景切换、关卡结束等场景
    /// </summary>
    public static void 清空所有装备()
    {
        try
        {
            if (管理器缓存 == null)
            {
                管理器缓存 = 装备管理器.获取实例();
            }
            if (管理器缓存 != null)
            {
                // Exceptions are swallowed, so clearing is best effort.
                管理器缓存.清空所有装备();
            }
        }
        catch (System.Exception e)
        {
        }
    }

    /// <summary>
    /// 获取当前活跃装备数量（用于调试）
    /// </summary>
    public static int 获取活跃装备数量()
    {
        try
        {
            if (管理器缓存 == null)
            {
                管理器缓存 = 装备管理器.获取实例();
            }
            // Gives 0 when no manager is found or the lookup throws.
            return 管理器缓存?.获取活跃装备数量() ?? 0;
        }
        catch (System.Exception e)
        {
            return 0;
        }
    }

    /// <summary>
    /// 重置所有池（用于清理）
    /// </summary>
    public static void 重置所有池()
    {
        // Whether the reset succeeds or throws, the cache is cleared afterwards.
        try
        {
            if (管理器缓存 == null || !管理器缓存)
            {
                管理器缓存 = 装备管理器.获取实例();
            }
            管理器缓存?.重置所有池();
        }
        catch (System.Exception e)
        {
        }
        // 强制刷新缓存，确保后续状态读取来自最新实例
        管理器缓存 = null;
    }

    /// <summary>
    /// 立即重置管理器缓存（用于读档后让装备重新获取新管理器引用）
    /// </summary>
    public static void 重置管理器缓存()
    {
        管理器缓存 = null;
    }

    /// <summary>
    /// 获取对象池状态信息（用于调试）
    /// </summary>
    public static string 获取对象池状态()
    {
        try
        {
            if (管理器缓存 == null)
            {
                管理器缓存 = 装备管理器.获取实例();
            }
            return 管理器缓存?.获取对象池状态() ?? "装备管理器未找到";
        }
        catch (System.Exception e)
        {
            return $"获取状态时发生异常: {e.Message}";
        }
    }

    /// <summary>
    /// 检查装备是否来自对象池
    /// </summary>
    /// <param name="装备实例">装备实例</param>
    /// <returns>如果装备来自对象池返回true</returns>
    public static bool 检查是否来自对象池(GameObject 装备实例)
    {
        if (装备实例 == null)
        {
            return false;
        }

        // 检查是否有池标记
        var 池标记 = 装备实例.GetComponent<装备池标记>();
        // Needs both the 装备池标记 component and a true result from its 是否来自对象池.
        return 池标记 != null && 池标记.是否来自对象池();
    }

    /// <summary>
    /// 判断装备实例是否处于库存容器（GamePlay 下直接子层 Inventory）
    /// 这种实例持有玩家库存状态，绝不可被对象池回收复用或销毁
    /// </summary>
    public static bool 是库存物品(GameObject 装备实例)
    {
        if (装备实例 == null)
        {
            return false;
        }
        var 当前父对象 = 装备实例.transform.parent;
        if (当前父对象 == null || GamePlay.Instance == null)
        {
            return false;
        }
        // True only when the parent's parent is the GamePlay instance's transform, meaning the
        // item sits directly under a direct child of GamePlay; any other depth, or no GamePlay
        // instance, counts as not inventory.
        return 当前父对象.parent == GamePlay.Instance.transform;
    }

    /// <summary>
    /// 安全销毁装备
    /// </summary>
    /// <param name="装备实例">要销毁的装备</param>
    public static void 安全销毁装备(GameObject 装备实例)
    {
        if (装备实例 == null)
        {
            return;
        }

        // The marker and inventory checks run before pooling, so an inventory item is destroyed
        // here and never reaches the refusal in 归还装备.
        try
        {
            // 非对象池装备或库存物品：直接销毁，绝对不能进入对象池回收
            if (!检查是否来自对象池(装备实例) || 是库存物品(装备实例))
            {
                UnityEngine.Object.Destroy(装备实例);
                return;
            }
            // 没有父对象的装备：直接销毁原对象
            if (装备实例.transform.parent == null)
            {
                // Pooled objects with no parent are destroyed because 归还装备 would return without
                // doing anything.
                UnityEngine.Object.Destroy(装备实例);
                return;
            }
            // 对象池装备：尝试归还到池
            归还装备(装备实例);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[装备对象池辅助] 安全销毁装备失败，回退Destroy: {装备实例?.name}，异常={e.Message}");
            // 如果池化流程异常且装备尚未被回收，兜底销毁，避免悬挂对象
            if (装备实例 != null)
            {
                UnityEngine.Object.Destroy(装备实例);
            }
        }
    }

    /// <summary>
    /// 归还装备到对象池
    /// 交由装备管理器回收，找不到管理器时直接销毁
    /// </summary>
    /// <param name="装备实例">要归还的装备实例</param>
    public static void 归还装备(GameObject 装备实例)
    {
        try
        {
            if (装备实例 == null)
            {
                return;
            }

            var 当前父对象 = 装备实例.transform.parent;

            // 库存物品拒绝归还池化，避免把玩家库存装备回收复用
            if (是库存物品(装备实例))
            {
                // Logs the full stack so the caller that tried to recycle an inventory item can be
                // traced; the object is neither pooled nor destroyed.
                Debug.LogError($"[装备对象池辅助] 拒绝归还库存物品: {装备实例.name}，parent={当前父对象.name}。调用堆栈:\n{System.Environment.StackTrace}");
                return;
            }

            if (当前父对象 == null)
            {
                // A parentless object is left as is, neither pooled nor destroyed.
                return;
            }

            if (管理器缓存 == null)
            {
                管理器缓存 = 装备管理器.获取实例();
            }
            if (管理器缓存 != null)
            {
                管理器缓存.归还装备(装备实例);
            }
            else
            {
                // Without a manager the object cannot be pooled, so it is destroyed instead.
                UnityEngine.Object.Destroy(装备实例);
            }
        }
        catch (System.Exception e)
        {
            // Any exception while returning falls back to Destroy.
            if (装备实例 != null)
            {
                UnityEngine.Object.Destroy(装备实例);
            }
        }
    }
}
