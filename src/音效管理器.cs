/*
 * Keeps a fixed pool of child AudioSources on a singleton that survives scene loads, and plays
 * each clip through a free source. Every play records an end time of the current time plus the
 * clip length. Every 0.1 seconds, Update stops any source past its end time, clears its clip and
 * frees it. When every source is busy, the clip is dropped with a warning and the pool does not
 * grow.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 音效管理器 - 支持音效源对象池，优化音效播放性能
/// </summary>
public class 音效管理器 : MonoBehaviour
{
    public static 音效管理器 Instance { get; private set; }

    [Header("对象池配置")]
    [Tooltip("音效源对象池大小")]
    public int 对象池大小 = 20;

    // 音效源对象池
    private List<AudioSource> audioSourcePool = new List<AudioSource>();
    private Dictionary<AudioSource, float> activeAudioSources = new Dictionary<AudioSource, float>(); // 记录每个音源的结束时间
    private readonly List<AudioSource> keysToRemove = new List<AudioSource>(32); // 复用列表，避免创建新集合

    private float 更新计时器 = 0f;
    private const float 更新间隔 = 0.1f; // 每0.1秒更新一次

    private void Awake()
    {
        // The first instance wins and survives scene loads; any later copy destroys its own
        // object, so its pool is never built.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            初始化音效池();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 初始化音效源对象池
    /// </summary>
    private void 初始化音效池()
    {
        // The pool size is read only here, so changing 对象池大小 after Awake has no effect.
        for (int i = 0; i < 对象池大小; i++)
        {
            GameObject 音源对象 = new GameObject($"AudioSource_{i}");
            音源对象.transform.SetParent(transform);
            AudioSource 音源 = 音源对象.AddComponent<AudioSource>();
            音源.playOnAwake = false;
            audioSourcePool.Add(音源);
        }
    }

    private void Update()
    {
        // 从对象池中移除已经播放完的音效（每0.1秒更新一次，避免每帧都检查）
        // 优化：复用列表和限制更新频率
        // 使用计时器控制更新频率
        更新计时器 += Time.deltaTime;
        if (更新计时器 < 更新间隔)
            return;

        更新计时器 = 0f;

        // 快速路径：如果没有活跃音效，直接返回
        if (activeAudioSources.Count == 0)
            return;

        // 清空复用列表（避免创建新集合）
        keysToRemove.Clear();

        // 检查已播放完成的音效
        foreach (var kvp in activeAudioSources)
        {
            // Because checks run every 0.1 seconds, a source can stay reserved for up to about 0.1
            // seconds after its clip ends.
            if (Time.time >= kvp.Value) // 当前时间大于结束时间
            {
                AudioSource 音源 = kvp.Key;
                音源.Stop();
                音源.clip = null; // 释放音效片段引用，防止内存泄露
                keysToRemove.Add(音源);
            }
        }

        // 移除已完成的音效
        foreach (var key in keysToRemove)
        {
            activeAudioSources.Remove(key);
        }
    }

    /// <summary>
    /// 播放音效（使用对象池）
    /// </summary>
    public void 播放音效(AudioClip clip, Vector3 position, float volume = 1f)
    {
        if (clip == null) return;

        // 获取可用的音效源
        AudioSource 可用音源 = 获取可用音效源();

        if (可用音源 != null)
        {
            可用音源.transform.position = position;
            // A blend of 1 makes the source fully 3D, so its distance from the listener affects
            // loudness; the 2D variant sets 0 and leaves the position as it was.
            可用音源.spatialBlend = 1f;
            可用音源.clip = clip;
            可用音源.volume = volume;
            可用音源.Play();

            // 记录此次播放的结束时间
            activeAudioSources[可用音源] = Time.time + clip.length;
        }
        else
        {
            Debug.LogWarning("[音效管理器] 音效源对象池已满，无法播放音效");
        }
    }

    /// <summary>
    /// 播放2D音效（不受位置影响）
    /// </summary>
    public void 播放音效2D(AudioClip clip, float volume = 1f)
    {
        if (clip == null) return;

        AudioSource 可用音源 = 获取可用音效源();

        if (可用音源 != null)
        {
            可用音源.spatialBlend = 0f;
            可用音源.clip = clip;
            可用音源.volume = volume;
            可用音源.Play();

            // 记录此次播放的结束时间
            activeAudioSources[可用音源] = Time.time + clip.length;
        }
        else
        {
            Debug.LogWarning("[音效管理器] 音效源对象池已满，无法播放音效");
        }
    }

    /// <summary>
    /// 从对象池中获取一个可用的音效源
    /// </summary>
    private AudioSource 获取可用音效源()
    {
        // 优先查找空闲的（无活跃状态记录的）音源
        foreach (var 音源 in audioSourcePool)
        {
            // A source is free only when it is not playing and has no entry; one that stopped
            // early stays unavailable until Update removes its entry.
            if (!音源.isPlaying && !activeAudioSources.ContainsKey(音源))
            {
                return 音源;
            }
        }

        // 所有音源都已用完，返回 null 表示池满
        return null;
    }

    /// <summary>
    /// 停止所有正在播放的音效
    /// </summary>
    public void 停止所有音效()
    {
        foreach (var 音源 in audioSourcePool)
        {
            音源.Stop();
            音源.clip = null; // 释放音效片段引用
        }
        // Clearing the table after stopping every source makes all of them available again at
        // once.
        activeAudioSources.Clear();
    }

    private void OnDestroy()
    {
        // 清理所有音效源
        停止所有音效();
    }
}
