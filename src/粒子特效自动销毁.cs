/*
 * Removes or pools a particle-effect object once its particle systems have finished. Each OnEnable
 * restarts one coroutine. The coroutine first waits the longest system duration plus start
 * lifetime plus any extra delay, then polls IsAlive at a fixed interval until no system is alive.
 * The particle list and that maximum are cached on first enable and reused across pool cycles.
 * Disabling stops the coroutine, so a deactivated instance never recycles itself.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 挂在 prefab 根节点：在所有子 ParticleSystem 完成后自动销毁或回池。
/// 适合命中特效、终结技特效、消失特效。
/// </summary>
/// <remarks>
/// 对象池兼容：池实例每次激活都会触发 OnEnable，
/// 因此每次 OnEnable 必须重建协程，否则复用后不再回收。
/// </remarks>
public class 粒子特效自动销毁 : MonoBehaviour
{
    [Tooltip("仅对象池实例生效")]
    public bool 仅对象池实例生效;

    [Tooltip("额外延迟销毁时间（秒）")]
    public float 额外延迟;

    [Tooltip("是否使用对象池")]
    public bool 使用对象池 = true;

    [Tooltip("启用自动回收逻辑")]
    public bool 启用自动回收 = true;

    [Tooltip("状态检测间隔（秒）")]
    public float 检测间隔 = 0.1f;

    private ParticleSystem[] particles;
    private float maxDuration;
    private Coroutine 回收协程;
    private 子弹池标记 池标记;
    private bool 已缓存粒子数据;

    private void OnEnable()
    {
        if (!启用自动回收) return;

        池标记 = GetComponentInParent<子弹池标记>();
        // Pool membership is read from the nearest marker on this object or an ancestor, and it is
        // re-read on every enable.
        bool 来自池 = 池标记 != null && 池标记.是否来自对象池();

        if (仅对象池实例生效 && !来自池)
            return;

        if (!已缓存粒子数据)
            缓存粒子数据();

        // 必须无条件启动：若只"首次启动"，第二次及以后的激活将永远没有回收逻辑。
        if (回收协程 != null)
            StopCoroutine(回收协程);

        回收协程 = StartCoroutine(等待并回收());
    }

    private void 缓存粒子数据()
    {
        particles = GetComponentsInChildren<ParticleSystem>(true);
        maxDuration = 0f;
        for (int i = 0; i < particles.Length; i++)
        {
            ParticleSystem ps = particles[i];
            if (ps == null) continue;
            // constantMax takes the upper bound of a ranged lifetime. For example, duration 1 with
            // lifetime 0.3–0.5 contributes 1.5 seconds.
            float duration = ps.main.duration + ps.main.startLifetime.constantMax;
            if (duration > maxDuration)
                maxDuration = duration;
        }
        已缓存粒子数据 = true;
    }

    private IEnumerator 等待并回收()
    {
        // Negative extra delays are clamped to zero, so 1.5 s of particles with a 0.2 s extra
        // delay waits 1.7 s before polling starts.
        float 首次等待 = maxDuration + Mathf.Max(0f, 额外延迟);
        float 已等待 = 0f;
        while (已等待 < 首次等待)
        {
            // Stops the coroutine as soon as the object is disabled, so it never recycles an
            // object that is already hidden.
            if (!isActiveAndEnabled) yield break;
            已等待 += Time.deltaTime;
            yield return null;
        }

        // The poll interval has a floor of 0.05 s, so a zero or negative setting cannot make it
        // check every frame.
        float interval = Mathf.Max(0.05f, 检测间隔);
        float 检测计时 = 0f;

        while (true)
        {
            if (!isActiveAndEnabled) yield break;

            检测计时 += Time.deltaTime;
            if (检测计时 >= interval)
            {
                检测计时 = 0f;
                if (!任意粒子仍存活())
                {
                    回收自己();
                    yield break;
                }
            }

            yield return null;
        }
    }

    private bool 任意粒子仍存活()
    {
        // An effect with no particle systems counts as finished at once, so it is recycled right
        // after the first wait.
        if (particles == null || particles.Length == 0)
            return false;

        for (int i = 0; i < particles.Length; i++)
        {
            ParticleSystem ps = particles[i];
            if (ps != null && ps.IsAlive(true))
                return true;
        }

        return false;
    }

    private void 回收自己()
    {
        bool 来自池 = 池标记 != null && 池标记.是否来自对象池();
        if (使用对象池 && 来自池)
        {
            // Returns the marker's object, which can be an ancestor, not necessarily this one.
            子弹对象池辅助.归还子弹(池标记.gameObject);
            return;
        }

        // 非池实例：仅在 仅对象池实例生效=false 时由此脚本销毁。
        if (仅对象池实例生效) return;

        Destroy(gameObject);
    }

    private void OnDisable()
    {
        if (回收协程 != null)
        {
            StopCoroutine(回收协程);
            回收协程 = null;
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        回收协程 = null;
        particles = null;
        池标记 = null;
    }
}
