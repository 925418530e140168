/*
 * Orbits four small glowing circle sprites around this object on a flattened ellipse, widening the
 * orbit as the object moves faster, while a looping tween gently pulses the whole object's scale.
 * 初始化 creates the sprites and must run before Update, which reads the array it fills. Update also
 * spawns one drifting particle every 1.2–1.8 seconds through a coroutine that fades the particle
 * and then destroys it. OnDestroy kills the tweens on the transform.
 */
using DG.Tweening;
using UnityEngine;

public class 月亮套装光环控制 : MonoBehaviour
{
    private float _角度;
    /// <summary>
    /// Starting orbit radius. Update eases it toward a target between 0.05 and 0.08.
    /// </summary>
    private float _动态半径 = 0.07f;
    private GameObject[] _月牙球;
    /// <summary>
    /// Time.time at which the next particle spawns. The first one comes 0.8 s after 初始化.
    /// </summary>
    private float _下次粒子;

    /// <summary>
    /// Degrees per second. The value is negative, so the angle decreases and the orbit runs
    /// clockwise.
    /// </summary>
    private const float 旋转速度 = -14f;
    private static readonly Color _银蓝 = new Color(0.74f, 0.91f, 1f, 0.26f);
    private static readonly Color _月白 = new Color(0.94f, 0.98f, 1f, 0.18f);
    /// <summary>
    /// Position on the previous frame, used to estimate movement speed.
    /// </summary>
    private Vector3 _上帧位置;

    public void 初始化()
    {
        _月牙球 = new GameObject[4];
        for (int i = 0; i < _月牙球.Length; i++)
        {
            _月牙球[i] = new GameObject("月亮光球");
            _月牙球[i].transform.SetParent(transform, false);

            SpriteRenderer sr = _月牙球[i].AddComponent<SpriteRenderer>();
            sr.sprite = BOSS_VFX辅助.获取圆形精灵();
            // Even indices are the brighter, larger spheres (scale 0.008) and odd ones are dimmer
            // (0.006). Update repeats this rule when it applies the breathing scale.
            bool 亮 = (i % 2 == 0);
            sr.color = 亮 ? _银蓝 : _月白;
            sr.sortingOrder = 11;
            _月牙球[i].transform.localScale = Vector3.one * (亮 ? 0.008f : 0.006f);
        }

        // Seeding the previous position makes the first frame's speed zero instead of a jump from
        // the origin.
        _上帧位置 = transform.position;
        _下次粒子 = Time.time + 0.8f;
        // Resetting to 1 first makes the yoyo swing between 1 and 1.05. SetLink ties the tween to
        // this GameObject's lifetime.
        transform.localScale = Vector3.one;
        transform.DOScale(1.05f, 1.8f)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetLink(gameObject);
    }

    void Update()
    {
        // 根据移动速度平滑调整轨道半径
        float 移动速度 = (transform.position - _上帧位置).magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
        _上帧位置 = transform.position;
        // Speed is divided by at least 0.0001 s to avoid dividing by zero. At 1.4 units/s,
        // Clamp01(0.5) gives a target of 0.065. Any speed of 2.8 or more gives 0.08.
        float 目标半径 = Mathf.Lerp(0.05f, 0.08f, Mathf.Clamp01(移动速度 / 2.8f));
        // Exponential easing. At 60 fps each frame closes about 3.7% of the remaining gap.
        _动态半径 = Mathf.Lerp(_动态半径, 目标半径, Time.deltaTime * 2.2f);

        _角度 += 旋转速度 * Time.deltaTime;
        for (int i = 0; i < _月牙球.Length; i++)
        {
            if (_月牙球[i] == null) continue;
            // Spreads the spheres evenly, 90° apart for four.
            float 角 = (_角度 + 360f / _月牙球.Length * i) * Mathf.Deg2Rad;
            float 微上下 = Mathf.Sin(Time.time * 1.1f + i * 1.57f) * 0.003f;
            // Scaling y by 0.58 flattens the circle into an ellipse. Each sphere also bobs by
            // ±0.003, with its phase shifted 1.57 rad per index.
            _月牙球[i].transform.localPosition = new Vector3(
                Mathf.Cos(角) * _动态半径,
                Mathf.Sin(角) * _动态半径 * 0.58f + 微上下,
                0f);

            // Each sphere's size breathes by ±3% on its own phase.
            float 呼吸 = 1f + Mathf.Sin(Time.time * 1.6f + i) * 0.03f;
            _月牙球[i].transform.localScale = Vector3.one * ((i % 2 == 0 ? 0.008f : 0.006f) * 呼吸);
        }

        if (Time.time >= _下次粒子)
        {
            // The next spawn is rescheduled before the coroutine starts, so at most one particle
            // starts per frame.
            _下次粒子 = Time.time + UnityEngine.Random.Range(1.2f, 1.8f);
            StartCoroutine(月光粒子());
        }
    }

    private System.Collections.IEnumerator 月光粒子()
    {
        float 偏X = UnityEngine.Random.Range(-0.08f, 0.08f);
        Color c = Color.Lerp(_银蓝, _月白, UnityEngine.Random.value);
        // The particle is parented under this transform at a random horizontal offset, so it
        // follows the aura. A null result ends the coroutine.
        GameObject go = BOSS_VFX辅助.创建2D粒子("月光粒子", BOSS_VFX辅助.获取圆形精灵(), c, UnityEngine.Random.Range(0.0012f, 0.0028f), transform, new Vector3(偏X, 0f, 0f), 9);
        if (go == null) yield break;

        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        float 时长 = UnityEngine.Random.Range(0.7f, 1.15f);
        float t = 0f;
        float 速 = UnityEngine.Random.Range(0.04f, 0.09f);
        // The loop ends early if the particle was destroyed elsewhere.
        while (t < 时长 && go != null)
        {
            t += Time.deltaTime;
            float p = t / 时长;
            float 飘 = Mathf.Sin((Time.time + 偏X) * 3.6f) * 0.006f;
            go.transform.localPosition += (Vector3.up * 速 + Vector3.right * 飘) * Time.deltaTime;
            if (sr != null)
            {
                Color col = sr.color;
                // Alpha falls as 1−p². At the halfway point it is still 75% of its starting value.
                col.a = c.a * (1f - p * p);
                sr.color = col;
            }
            yield return null;
        }
        if (go != null) Destroy(go);
    }

    void OnDestroy()
    {
        // Stops the looping scale tween that targets this transform.
        DOTween.Kill(transform);
    }
}
