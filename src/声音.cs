/*
 * Plays background music and sound effects through two AudioSources on one scene instance, with
 * static helpers that also work without it. Volumes are read fresh on each call: from
 * 层级.Instance.存档.系统存档 when that chain exists, else from 设置, else 0.5, always clamped to 0..1.
 * Global mute is AudioListener.pause. 播放BGM records its clip in 待播放BGM so 应用音量设置 can start it once
 * sound is allowed. World-position one-shots borrow AudioSources from a static queue under a
 * shared root object and return them after the clip has played.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Steamworks;

public class 声音 : MonoBehaviour
{
    public 设置UI 设置;
    public AudioSource BGM播放器;
    public AudioSource SE播放器;

    public List<AudioClip> 标题音乐表;
    public AudioClip 精灵之森;
    public AudioClip 旧镇;
    public AudioClip 女妖花园;
    public AudioClip 黄昏庭院;
    public AudioClip 血族古堡;
    public AudioClip 北涯雪山;
    public AudioClip 荒蛮草原;
    public AudioClip 永夜暗泽;
    public AudioClip 闹鬼农场;
    public AudioClip 绿洲镇;
    public AudioClip 孢子祖地;
    public AudioClip 天神塔遗迹;
    public AudioClip 远古竞技场;
    public AudioClip 按钮UI;
    public AudioClip 错误UI;
    public AudioClip 金币音效;
    public AudioClip 删除音效;
    public AudioClip 整理音效;
    public AudioClip 锻造音效;
    public AudioClip 拾取音效;
    public AudioClip 放置音效;
    public AudioClip 普通音效;
    public AudioClip SSR;
    [Header("家园音效")]
    public AudioClip 种植音效;
    public AudioClip 收获音效;
    public AudioClip 普通捕获音效;

    /// <summary>
    /// Last clip accepted by 播放BGM; a clip requested while muted or at zero volume is kept here and
    /// started later by 应用音量设置.
    /// </summary>
    private AudioClip 待播放BGM;
    private static Transform 临时音效池根节点;
    /// <summary>
    /// Static, so the pool outlives any one instance; queued entries can be destroyed Unity
    /// objects, so readers skip nulls.
    /// </summary>
    private static readonly Queue<AudioSource> 临时音效池 = new Queue<AudioSource>();

    public static 声音 Instance { get; private set; }

    void Awake()
    {
        // Whichever instance wakes last becomes Instance; the static helpers read 设置 and borrow
        // its coroutines through it.
        Instance = this;
    }

    void Start()
    {
        StartCoroutine(延迟读取音量());
    }

    IEnumerator 延迟读取音量()
    {
        yield return null; // 等一帧，确保层级.Instance已被初始化
        应用音量设置();
    }

    public void 应用音量设置()
    {
        float bgm音量 = 获取当前BGM音量();
        float se音量 = 获取当前音效音量();

        if (BGM播放器 != null)
        {
            // Volume is written even while muted or at zero, so a later call only has to handle
            // playback.
            BGM播放器.volume = bgm音量;

            // 如果没被禁音，且有BGM片段 → 继续播放
            if (!已全局静音() && bgm音量 > 0)
            {
                // With no pending clip, whatever clip the player already holds is resumed; a drop
                // to zero volume never stops music here, it just plays silently.
                if (待播放BGM != null)
                {
                    if (BGM播放器.clip != 待播放BGM)
                    {
                        BGM播放器.clip = 待播放BGM;
                    }

                    BGM播放器.loop = true;

                    if (!BGM播放器.isPlaying)
                    {
                        BGM播放器.Play();
                    }
                }
                else if (BGM播放器.clip != null && !BGM播放器.isPlaying)
                {
                    BGM播放器.loop = true;
                    BGM播放器.Play();
                }
            }
        }

        if (SE播放器 != null)
        {
            SE播放器.volume = se音量;
        }
    }

    public void 播放BGM(AudioClip 音乐)
    {
        if (BGM播放器 == null)
        {
            Debug.LogWarning("BGM播放器为空，无法播放背景音乐");
            return;
        }

        if (!BGM播放器.enabled)
        {
            Debug.LogWarning("BGM播放器被禁用，无法播放背景音乐");
            return;
        }

        if (音乐 == null)
        {
            Debug.LogWarning("音乐片段为空，无法播放背景音乐");
            return;
        }

        待播放BGM = 音乐;
        BGM播放器.clip = 音乐;
        BGM播放器.loop = true;

        float 当前BGM音量 = 获取当前BGM音量();

        // 如果已被禁音，则不立刻播放，等解除禁音后再播
        if (已全局静音() || 当前BGM音量 <= 0)
        {
            BGM播放器.volume = Mathf.Max(0f, 当前BGM音量);
            return;
        }

        BGM播放器.volume = 当前BGM音量;

        // Play runs only when the player is idle, so requesting the track that is already playing
        // does not restart it.
        if (!BGM播放器.isPlaying || BGM播放器.clip != 音乐)
        {
            BGM播放器.Play();
        }
    }

    public void 播放UI按钮()
    {
        播放SE(按钮UI);
    }

    public void 播放SE(AudioClip 音效)
    {
        if (SE播放器 == null)
        {
            Debug.LogWarning("SE播放器为空，无法播放音效");
            return;
        }

        if (!SE播放器.enabled)
        {
            Debug.LogWarning("SE播放器被禁用，无法播放音效");
            return;
        }

        if (音效 == null)
        {
            Debug.LogWarning("音效片段为空，无法播放音效");
            return;
        }

        float 当前音效音量 = 获取当前音效音量();
        // Unlike music, an effect requested while muted or at zero volume is dropped, not queued.
        if (已全局静音() || 当前音效音量 <= 0)
        {
            return;
        }

        // SE播放器 holds one clip, so Play cuts off any effect still sounding on it.
        SE播放器.clip = 音效;
        SE播放器.volume = 当前音效音量; // 双保险：播放前再次确保音量正确
        SE播放器.Play();
    }

    public static float 获取当前BGM音量()
    {
        if (层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.系统存档 != null)
        {
            // A saved value of 1.3 returns 1 and -0.2 returns 0.
            return Mathf.Clamp01(层级.Instance.存档.系统存档.BGM音量);
        }

        if (Instance != null && Instance.设置 != null)
        {
            return Mathf.Clamp01(Instance.设置.BGM音量);
        }

        return 0.5f;
    }

    public static float 获取当前音效音量()
    {
        if (层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.系统存档 != null)
        {
            return Mathf.Clamp01(层级.Instance.存档.系统存档.音效音量);
        }

        if (Instance != null && Instance.设置 != null)
        {
            return Mathf.Clamp01(Instance.设置.音效音量);
        }

        return 0.5f;
    }

    public static bool 已全局静音()
    {
        return AudioListener.pause;
    }

    public static void 设置全局静音(bool 静音)
    {
        AudioListener.pause = 静音;
    }

    public static bool 允许播放音效()
    {
        if (已全局静音())
        {
            return false;
        }

        // Without an Instance or SE播放器, only mute and volume decide.
        if (Instance != null && Instance.SE播放器 != null && !Instance.SE播放器.enabled)
        {
            return false;
        }

        return 获取当前音效音量() > 0f;
    }

    public static void 配置音效源(AudioSource 音源, bool 循环 = false)
    {
        if (音源 == null)
        {
            return;
        }

        音源.playOnAwake = false;
        音源.loop = 循环;
        音源.spatialBlend = 0f;
        // These sources stay subject to AudioListener.pause, so global mute silences pooled
        // effects too.
        音源.ignoreListenerPause = false;
    }

    public static void 播放音效源(AudioSource 音源, AudioClip 音效, float 音量倍率 = 1f, float 音高 = 1f)
    {
        if (音源 == null || 音效 == null || !音源.enabled)
        {
            return;
        }

        if (!允许播放音效())
        {
            return;
        }

        // Setting 0.8 with multiplier 1.5 gives 1.2, clamped to 1; a negative multiplier becomes 0
        // and the call returns.
        float 最终音量 = Mathf.Clamp01(获取当前音效音量() * Mathf.Max(0f, 音量倍率));
        if (最终音量 <= 0f)
        {
            return;
        }

        // PlayOneShot lets effects overlap on the same source; pitch 3 is clamped to 2 and 0.2 to
        // 0.5.
        配置音效源(音源);
        音源.pitch = Mathf.Clamp(音高, 0.5f, 2f);
        音源.volume = 最终音量;
        音源.PlayOneShot(音效);
    }

    public static void 播放世界音效(AudioClip 音效, Vector3 世界位置, float 音量倍率 = 1f, float 音高 = 1f)
    {
        if (音效 == null)
        {
            return;
        }

        if (!允许播放音效())
        {
            return;
        }

        float 最终音量 = Mathf.Clamp01(获取当前音效音量() * Mathf.Max(0f, 音量倍率));
        if (最终音量 <= 0f)
        {
            return;
        }

        AudioSource 临时音源 = 获取临时世界音效源();
        if (临时音源 == null)
        {
            return;
        }

        临时音源.transform.position = 世界位置;
        临时音源.pitch = Mathf.Clamp(音高, 0.5f, 2f);
        临时音源.volume = 最终音量;
        临时音源.gameObject.SetActive(true);
        临时音源.PlayOneShot(音效);

        // Playing time stretches as pitch falls: a 2s clip at pitch 0.5 gives 2/0.5 = 4, plus 0.1
        // = 4.1s; a 0.05s clip at pitch 1 gives max(0.1, 0.05) + 0.1 = 0.2s.
        float 回收延迟 = Mathf.Max(0.1f, 音效.length / Mathf.Max(0.01f, Mathf.Abs(临时音源.pitch))) + 0.1f;

        // Returning a source to the pool needs an active Instance to run the coroutine; otherwise
        // the source is destroyed after the delay.
        if (Instance != null && Instance.isActiveAndEnabled)
        {
            Instance.StartCoroutine(延迟回收临时音效(临时音源, 回收延迟));
        }
        else
        {
            Destroy(临时音源.gameObject, 回收延迟);
        }
    }

    private static AudioSource 获取临时世界音效源()
    {
        if (临时音效池根节点 == null)
        {
            GameObject 临时音池节点 = new GameObject("__临时音效池__");
            临时音效池根节点 = 临时音池节点.transform;
            // The root survives scene loads only if an Instance exists when it is created;
            // otherwise it and its pooled sources can be destroyed with the scene.
            if (Instance != null)
            {
                DontDestroyOnLoad(临时音池节点);
            }
        }

        while (临时音效池.Count > 0)
        {
            AudioSource 复用音源 = 临时音效池.Dequeue();
            if (复用音源 != null)
            {
                // Pooled sources come back inactive; the caller reactivates them before playing.
                复用音源.Stop();
                return 复用音源;
            }
        }

        GameObject 新建音效节点 = new GameObject("__临时音效__");
        新建音效节点.transform.SetParent(临时音效池根节点, false);
        AudioSource 新音源 = 新建音效节点.AddComponent<AudioSource>();
        配置音效源(新音源);
        return 新音源;
    }

    private static IEnumerator 延迟回收临时音效(AudioSource 音源, float 延迟)
    {
        yield return new WaitForSeconds(延迟);

        if (音源 == null)
        {
            yield break;
        }

        音源.Stop();
        音源.clip = null;
        音源.transform.SetParent(临时音效池根节点, false);
        音源.gameObject.SetActive(false);
        // Sources are deactivated and their clip cleared before queuing, so idle pool entries hold
        // nothing.
        临时音效池.Enqueue(音源);
    }

    public AudioClip 随机音效(List<AudioClip> 音效表)
    {
        // Random.Range with ints excludes the upper bound, giving 0..Count-1; an empty or null
        // list throws.
        return 音效表[Random.Range(0, 音效表.Count)];
    }
}
