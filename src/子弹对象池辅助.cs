/*
 * Wraps a single cached 子弹管理器 behind static calls, finding one in the scene or creating one on
 * first use. 创建子弹 resolves the parent through 对象池父层路由 and asks the manager for a pooled instance.
 * It falls back to Instantiate when none is returned or an exception is thrown. On every path it
 * sets scale from the character's 缩放, or from the prefab when there is no character, and reruns
 * 初始化属性 for non-player teams. The return, cleanup and count calls go to the same manager. 重置管理器缓存
 * drops the cached reference so the next call looks again.
 */
using UnityEngine;

public static class 子弹对象池辅助
{
    /// <summary>
    /// This static field outlives scenes. Unity's overloaded == treats a destroyed manager as null,
    /// so the check in 获取管理器 also replaces a destroyed one.
    /// </summary>
    private static 子弹管理器 _管理器实例;
    
    private static Transform 获取默认子弹父对象()
    {
        return 对象池父层路由.获取子弹父层(null);
    }
    
    private static 子弹管理器 获取管理器()
    {
        if (_管理器实例 == null)
        {
            // The scene is searched first. A new GameObject with the manager is created only when
            // none exists.
            _管理器实例 = Object.FindFirstObjectByType<子弹管理器>();
            if (_管理器实例 == null)
            {
                var managerObj = new GameObject("子弹管理器");
                _管理器实例 = managerObj.AddComponent<子弹管理器>();
            }
        }
        return _管理器实例;
    }
    
    /// <summary>
    /// 创建子弹（支持对象池）
    /// </summary>
    public static GameObject 创建子弹(GameObject 子弹预制体, Vector3 位置, Quaternion 旋转 = default, Transform 父对象 = null)
    {
        if (子弹预制体 == null)
            return null;
        
        // The parent is resolved before the try so that the catch block can reuse it.
        Transform 目标父对象 = 对象池父层路由.获取子弹父层(父对象);
        
        try
        {
            var 管理器 = 获取管理器();
            
            if (管理器 != null)
            {
                // 先尝试从对象池获取
                GameObject 子弹实例 = 管理器.获取子弹(子弹预制体, 位置, 目标父对象);
                
                if (子弹实例 != null)
                {
                    // 重置变换
                    if (旋转 != default(Quaternion))
                    {
                        子弹实例.transform.rotation = 旋转;
                    }

                    // 设置缩放（特别是对象池中的对象）
                    var 角色脚本 = 子弹实例.GetComponent<character>();
                    if (角色脚本 != null)
                    {
                        // The scale is uniform in X and Y from the character's 缩放, with Z kept at
                        // 1.
                        子弹实例.transform.localScale = new Vector3(角色脚本.缩放, 角色脚本.缩放, 1f);

                        // 如果是子弹队伍且来自对象池，重新初始化属性以确保生命值正确
                        if (角色脚本.角色队伍 != character.队伍.玩家)
                        {
                            // A reused instance from a non-player team gets its attributes set
                            // again, so stats left from its previous use are replaced.
                            角色脚本.初始化属性();
                        }
                    }
                    else
                    {
                        // 如果没有 character 组件，使用预制体的缩放
                        子弹实例.transform.localScale = 子弹预制体.transform.localScale;
                    }
                    
                    return 子弹实例;
                }
            }
            
            // 对象池不可用或创建失败，直接实例化
            var 新建子弹 = Object.Instantiate(子弹预制体, 目标父对象);
            新建子弹.transform.position = 位置;
            // Equals compares components exactly, so the all-zero default rotation becomes
            // identity instead of being applied.
            新建子弹.transform.localRotation = 旋转.Equals(default(Quaternion)) ? Quaternion.identity : 旋转;
            
            // 重置物理
            var rb = 新建子弹.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                // A fresh instance starts with no linear or angular motion.
                rb.linearVelocity = Vector2.zero;
                rb.angularVelocity = 0f;
            }
            
            // 初始化属性（如果是子弹队伍）
            var 新建角色脚本 = 新建子弹.GetComponent<character>();
            if (新建角色脚本 != null)
            {
                新建子弹.transform.localScale = new Vector3(新建角色脚本.缩放, 新建角色脚本.缩放, 1f);
                if (新建角色脚本.角色队伍 != character.队伍.玩家)
                {
                    新建角色脚本.初始化属性();
                }
            }
            else
            {
                // 如果没有 character 组件，使用预制体的缩放
                新建子弹.transform.localScale = 子弹预制体.transform.localScale;
            }
            return 新建子弹;
        }
        catch (System.Exception)
        {
            // 异常时回退到直接实例化
            var 新建子弹 = Object.Instantiate(子弹预制体, 目标父对象);
            新建子弹.transform.position = 位置;
            新建子弹.transform.localRotation = 旋转.Equals(default(Quaternion)) ? Quaternion.identity : 旋转;
            
            var rb = 新建子弹.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.linearVelocity = Vector2.zero;
                rb.angularVelocity = 0f;
            }
            
            // 初始化属性（如果是子弹队伍）
            var 新建角色脚本 = 新建子弹.GetComponent<character>();
            if (新建角色脚本 != null)
            {
                新建子弹.transform.localScale = new Vector3(新建角色脚本.缩放, 新建角色脚本.缩放, 1f);
                if (新建角色脚本.角色队伍 != character.队伍.玩家)
                {
                    新建角色脚本.初始化属性();
                }
            }
            else
            {
                // 如果没有 character 组件，使用预制体的缩放
                新建子弹.transform.localScale = 子弹预制体.transform.localScale;
            }
            return 新建子弹;
        }
    }
    
    /// <summary>
    /// 创建子弹（使用Transform父对象）
    /// </summary>
    public static GameObject 创建子弹(GameObject 子弹预制体, Vector3 位置, Transform 父对象)
    {
        // This overload always uses identity rotation.
        return 创建子弹(子弹预制体, 位置, Quaternion.identity, 父对象);
    }
    
    /// <summary>
    /// 归还子弹到对象池
    /// </summary>
    public static void 归还子弹(GameObject 子弹实例)
    {
        if (子弹实例 == null)
            return;
        
        var 管理器 = 获取管理器();
        if (管理器 != null)
        {
            管理器.归还子弹(子弹实例);
        }
        else
        {
            // 如果管理器不存在，直接销毁
            Object.Destroy(子弹实例);
        }
    }
    
    /// <summary>
    /// 批量清理特定释放者的子弹
    /// </summary>
    public static void 清理释放者子弹(character 释放者)
    {
        if (释放者 == null)
            return;
        
        var 管理器 = 获取管理器();
        if (管理器 != null)
        {
            // Passes the caster to the manager, which does the actual matching of bullets.
            管理器.清理释放者子弹(释放者);
        }
    }
    
    /// <summary>
    /// 清空所有子弹
    /// </summary>
    public static void 清空所有子弹()
    {
        var 管理器 = 获取管理器();
        if (管理器 != null)
        {
            管理器.清空所有子弹();
        }
    }
    
    /// <summary>
    /// 获取当前活跃子弹数量
    /// </summary>
    public static int 获取活跃子弹数量()
    {
        var 管理器 = 获取管理器();
        // A null manager yields a count of 0.
        return 管理器?.活跃子弹数量 ?? 0;
    }
    
    /// <summary>
    /// 重置管理器缓存
    /// </summary>
    public static void 重置管理器缓存()
    {
        // After this, the next call will search for or create the manager again.
        _管理器实例 = null;
    }
}
