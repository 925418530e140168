/*
 * Holds tunable optimisation values as an asset and exposes one shared instance through Instance.
 */
using UnityEngine;

/// <summary>
/// 性能优化配置 ScriptableObject
/// 用于存储可调节的性能优化参数
/// </summary>
[CreateAssetMenu(fileName = "性能优化配置", menuName = "优化/性能配置")]
public class 性能优化配置 : ScriptableObject
{
    // 单例实例
    private static 性能优化配置 _instance;
    
    /// <summary>
    /// On first access the asset is loaded from Resources under the name 性能优化配置. If no such asset
    /// exists, an in-memory instance with the field defaults below is created and cached instead,
    /// so later calls do not retry the load.
    /// </summary>
    public static 性能优化配置 Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<性能优化配置>("性能优化配置");
                if (_instance == null)
                {
                    _instance = ScriptableObject.CreateInstance<性能优化配置>();
                }
            }
            return _instance;
        }
    }
    
    [Header("Update优化")]
    [Tooltip("Update调用间隔（秒），0=每帧")]
    public float Update间隔 = 0.2f;
    
    [Header("碰撞检测优化")]
    [Tooltip("使用物理2D.OverlapCircleNonAlloc减少GC")]
    public bool 使用NonAlloc = true;
    
    [Tooltip("碰撞检测缓存大小")]
    public int 碰撞缓存大小 = 32;
    
    [Header("字符串优化")]
    [Tooltip("缓存常用字符串避免GC")]
    public bool 启用字符串缓存 = true;
    
    [Header("协程优化")]
    [Tooltip("使用WaitForSeconds缓存")]
    public bool 缓存WaitForSeconds = true;
    
    [Header("粒子优化")]
    [Tooltip("粒子系统最大数量")]
    public int 最大粒子系统数 = 20;
    
    [Tooltip("单个粒子系统最大粒子数")]
    public int 单系统最大粒子数 = 16;
    
    [Header("渲染优化")]
    [Tooltip("启用批处理")]
    public bool 启用批处理 = true;
    
    [Tooltip("启用GPU Instancing")]
    public bool 启用GPUInstancing = true;
}
