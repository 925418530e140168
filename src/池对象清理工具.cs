/*
 * Stops coroutines, tweens, particles, trails, lines and audio on a pooled GameObject and its
 * children. 强制清理 runs the six steps in a fixed order, and each step is public, can be called alone
 * and returns on null. Every step reads its components from the 子弹池标记 caches on the root when that
 * component exists, and otherwise uses GetComponentsInChildren with inactive children included.
 */
using UnityEngine;
using DG.Tweening;

public static class 池对象清理工具
{
    public static void 强制清理(GameObject 对象)
    {
        if (对象 == null) { return; }
        停止全部协程(对象);
        清理Tween(对象);
        清理粒子(对象);
        清理拖尾(对象);
        清理线段(对象);
        清理音频(对象);
    }

    public static void 停止全部协程(GameObject 对象)
    {
        if (对象 == null) { return; }
        子弹池标记 标记 = 对象.GetComponent<子弹池标记>();
        // Coroutines are stopped per script, and null entries such as destroyed components are
        // skipped.
        foreach (MonoBehaviour 脚本 in 标记 != null ? 标记.获取行为缓存() : 对象.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (脚本 == null) { continue; }
            脚本.StopAllCoroutines();
        }
    }

    public static void 清理Tween(GameObject 对象)
    {
        if (对象 == null) { return; }
        // Kill with complete set to false stops tweens without snapping them to their end values.
        // Tweens targeting the GameObject itself and those targeting each Transform are both
        // removed.
        DOTween.Kill(对象, false);
        子弹池标记 标记 = 对象.GetComponent<子弹池标记>();
        foreach (Transform 变换 in 标记 != null ? 标记.获取Transform缓存() : 对象.GetComponentsInChildren<Transform>(true))
        {
            if (变换 == null) { continue; }
            DOTween.Kill(变换, false);
        }
    }

    public static void 清理粒子(GameObject 对象)
    {
        if (对象 == null) { return; }
        子弹池标记 标记 = 对象.GetComponent<子弹池标记>();
        foreach (ParticleSystem 粒子 in 标记 != null ? 标记.获取粒子缓存() : 对象.GetComponentsInChildren<ParticleSystem>(true))
        {
            if (粒子 == null) { continue; }
            粒子.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            粒子.Clear(true);
        }
    }

    public static void 清理拖尾(GameObject 对象)
    {
        if (对象 == null) { return; }
        子弹池标记 标记 = 对象.GetComponent<子弹池标记>();
        foreach (TrailRenderer 拖尾 in 标记 != null ? 标记.获取拖尾缓存() : 对象.GetComponentsInChildren<TrailRenderer>(true))
        {
            if (拖尾 == null) { continue; }
            拖尾.Clear();
            // Emission is switched off after Clear, so the trail stays empty until emission is
            // turned back on.
            拖尾.emitting = false;
        }
    }

    public static void 清理线段(GameObject 对象)
    {
        if (对象 == null) { return; }
        子弹池标记 标记 = 对象.GetComponent<子弹池标记>();
        foreach (LineRenderer 线段 in 标记 != null ? 标记.获取线段缓存() : 对象.GetComponentsInChildren<LineRenderer>(true))
        {
            if (线段 == null) { continue; }
            线段.enabled = false;
        }
    }

    public static void 清理音频(GameObject 对象)
    {
        if (对象 == null) { return; }
        子弹池标记 标记 = 对象.GetComponent<子弹池标记>();
        foreach (AudioSource 音频 in 标记 != null ? 标记.获取音频缓存() : 对象.GetComponentsInChildren<AudioSource>(true))
        {
            if (音频 == null) { continue; }
            音频.Stop();
            音频.clip = null;
        }
    }
}
