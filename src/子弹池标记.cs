/*
 * Marks a pooled bullet with its source prefab and a wall-clock creation time. It also keeps
 * arrays of the object's own and child components, including inactive ones, so later code can read
 * them without searching again. Awake stamps the time and fills the caches if they are empty.
 * 设置原始预制体 sets the prefab, restamps the time and refreshes the caches. 重置标记 only restamps. The
 * arrays are snapshots, so components added or removed afterwards are not reflected until 刷新组件缓存
 * runs again.
 */
using System;
using UnityEngine;

/// <summary>
/// 子弹对象池标记组件
/// 标记子弹的原始出生信息，用于对象池回收和分析
/// </summary>
public class 子弹池标记 : MonoBehaviour
{
    [Header("对象池信息")]
    [SerializeField] private GameObject 原始预制体;  // 子弹的原始出生预制体
    [SerializeField] private bool 来自对象池 = true; // 是否来自对象池
    /// <summary>
    /// Unity does not serialize DateTime, so this value is not saved with the object and is set
    /// only by Awake and the setters.
    /// </summary>
    [SerializeField] private DateTime 创建时间;  // 对象池创建时间戳
    
    // ========== 缓存优化：缓存子弹的关键组件引用 ==========
    [NonSerialized] private ParticleSystem[] _粒子缓存;
    [NonSerialized] private TrailRenderer[] _拖尾缓存;
    [NonSerialized] private LineRenderer[] _线段缓存;
    [NonSerialized] private Buff[] _Buff缓存;
    [NonSerialized] private MonoBehaviour[] _行为缓存;
    [NonSerialized] private Transform[] _Transform缓存;
    [NonSerialized] private AudioSource[] _音频缓存;
    
    /// <summary>
    /// 获取原始预制体
    /// </summary>
    public GameObject 获取原始预制体()
    {
        return 原始预制体;
    }
    
    /// <summary>
    /// 获取创建时间
    /// </summary>
    public DateTime 获取创建时间()
    {
        return 创建时间;
    }
    
    /// <summary>
    /// 获取是否来自对象池
    /// </summary>
    public bool 是否来自对象池()
    {
        return 来自对象池;
    }
    
    /// <summary>
    /// 获取缓存的粒子系统数组
    /// </summary>
    public ParticleSystem[] 获取粒子缓存()
    {
        return _粒子缓存;
    }
    
    /// <summary>
    /// 获取缓存的拖尾渲染数组
    /// </summary>
    public TrailRenderer[] 获取拖尾缓存()
    {
        return _拖尾缓存;
    }
    
    /// <summary>
    /// 获取缓存的线段渲染数组
    /// </summary>
    public LineRenderer[] 获取线段缓存()
    {
        return _线段缓存;
    }
    
    /// <summary>
    /// 获取缓存的Buff数组
    /// </summary>
    public Buff[] 获取Buff缓存()
    {
        return _Buff缓存;
    }
    
    /// <summary>
    /// 获取缓存的MonoBehaviour数组
    /// </summary>
    public MonoBehaviour[] 获取行为缓存()
    {
        return _行为缓存;
    }
    
    /// <summary>
    /// 获取缓存的Transform数组
    /// </summary>
    public Transform[] 获取Transform缓存()
    {
        return _Transform缓存;
    }
    
    /// <summary>
    /// 获取缓存的音频源数组
    /// </summary>
    public AudioSource[] 获取音频缓存()
    {
        return _音频缓存;
    }
    
    /// <summary>
    /// 获取子弹的存活时间（秒）
    /// </summary>
    public float 获取存活时间()
    {
        // DateTime.Now measures real elapsed time, so Time.timeScale or pausing does not affect
        // the result. Example: stamped 2.5 s ago returns about 2.5.
        return (float)(DateTime.Now - 创建时间).TotalSeconds;
    }
    
    /// <summary>
    /// 设置原始预制体（用于创建时标记）
    /// </summary>
    public void 设置原始预制体(GameObject 预制体)
    {
        原始预制体 = 预制体;
        创建时间 = DateTime.Now;
        刷新组件缓存();
    }
    
    /// <summary>
    /// 重置标记（用于回收时保留引用）
    /// </summary>
    public void 重置标记()
    {
        // 重置创建时间，但保留原始预制体引用
        创建时间 = DateTime.Now;
    }
    
    /// <summary>
    /// 刷新组件缓存 - 重复创建与回收前住一次
    /// </summary>
    public void 刷新组件缓存()
    {
        // Passing true includes inactive children. Each array also includes components on this
        // object itself, so the MonoBehaviour array contains this marker.
        _粒子缓存 = GetComponentsInChildren<ParticleSystem>(true);
        _拖尾缓存 = GetComponentsInChildren<TrailRenderer>(true);
        _线段缓存 = GetComponentsInChildren<LineRenderer>(true);
        _Buff缓存 = GetComponentsInChildren<Buff>(true);
        _行为缓存 = GetComponentsInChildren<MonoBehaviour>(true);
        _Transform缓存 = GetComponentsInChildren<Transform>(true);
        _音频缓存 = GetComponentsInChildren<AudioSource>(true);
    }
    
    /// <summary>
    /// 在Awake时初始化创建时间
    /// </summary>
    void Awake()
    {
        创建时间 = DateTime.Now;
        
        // 确保缓存被刷新
        if (_Transform缓存 == null)
            刷新组件缓存();
    }
}
