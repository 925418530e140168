/*
 * Marks a currency object as created by a 货币对象池管理器 and records its currency type, so return calls
 * can route it to the right pool. The manager sets both right after instantiating the object.
 * 归还到对象池 then releases it through that manager by type, or destroys it when it is not pool-owned.
 */
using UnityEngine;
using I2.Loc;
using DG.Tweening;
using Random = UnityEngine.Random;

/// <summary>
/// 货币对象池标记组件 - 用于识别货币对象是否来自对象池
/// </summary>
public class 货币池标记 : MonoBehaviour
{
    public enum 货币类型
    {
        金币,
        钻石
    }
    
    [SerializeField] private bool 来自对象池 = false;
    [SerializeField] private 货币类型 当前货币类型;
    [SerializeField] private 货币对象池管理器 对象池管理器;
    
    /// <summary>
    /// 设置对象池管理器引用
    /// </summary>
    public void 设置对象池管理器(货币对象池管理器 管理器)
    {
        对象池管理器 = 管理器;
        // This is the only place the flag becomes true, so only objects set up by a manager count
        // as pooled.
        来自对象池 = true;
    }
    
    /// <summary>
    /// 设置货币类型
    /// </summary>
    public void 设置货币类型(货币类型 类型)
    {
        当前货币类型 = 类型;
    }
    
    /// <summary>
    /// 检查是否来自对象池
    /// </summary>
    public bool 是否来自对象池()
    {
        // A destroyed manager compares equal to null in Unity. An object that outlives its manager
        // therefore counts as not pooled and is destroyed on return.
        return 来自对象池 && 对象池管理器 != null;
    }
    
    /// <summary>
    /// 获取货币类型
    /// </summary>
    public 货币类型 获取货币类型()
    {
        return 当前货币类型;
    }
    
    /// <summary>
    /// 获取对象池管理器
    /// </summary>
    public 货币对象池管理器 获取对象池管理器()
    {
        return 对象池管理器;
    }
    
    /// <summary>
    /// 归还到对象池的便捷方法
    /// </summary>
    public void 归还到对象池()
    {
        // The manager's return methods check this marker again before they release the object.
        if (是否来自对象池())
        {
            switch (当前货币类型)
            {
                case 货币类型.金币:
                    对象池管理器.归还金币(gameObject);
                    break;
                case 货币类型.钻石:
                    对象池管理器.归还钻石(gameObject);
                    break;
            }
        }
        else
        {
            // 如果不是来自对象池，直接销毁
            Destroy(gameObject);
        }
    }
}
