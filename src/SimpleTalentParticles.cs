/*
 * Plays a one-shot burst of UI particles. Awake builds a fixed pool of hidden child Image objects,
 * and 播放 gives each a random start state and shows it. Update then moves, spins, recolours and
 * fades every visible one until its lifetime runs out. _particles and _particleObjects are paired
 * by index, and once no particle is left alive the GameObject destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 简单的天赋激活粒子效果 - 适用于UI
/// 
/// 使用方法：
/// 1. 创建一个空GameObject作为粒子容器
/// 2. 挂载此脚本
/// 3. 调用 播放() 开始效果，所有粒子结束后自动销毁
/// </summary>
public class SimpleTalentParticles : MonoBehaviour
{
    /// <summary>
    /// Per-particle state: position and size are in the container's anchored UI units, rotation is
    /// in degrees and lifetime is in seconds.
    /// </summary>
    [System.Serializable]
    public class Particle
    {
        public Vector2 position;
        public Vector2 velocity;
        public float lifetime;
        public float maxLifetime;
        public Color color;
        public float size;
        public float rotation;
        public float rotationSpeed;
    }

    [Header("粒子配置")]
    public int 粒子数量 = 20;
    public float 粒子寿命 = 1f;
    public float 发射范围 = 50f;
    public float 速度最小 = 50f;
    public float 速度最大 = 150f;
    public float 大小最小 = 5f;
    public float 大小最大 = 15f;

    [Header("物理效果")]
    public bool 启用重力 = true;
    public float 重力强度 = 50f;
    /// <summary>
    /// Applied once per frame rather than per second, so 0.95 keeps 95% of the speed each frame.
    /// </summary>
    public float 空气阻力 = 0.95f;

    public Gradient 颜色渐变;
    public Sprite 粒子精灵;

    private Particle[] _particles;
    private GameObject[] _particleObjects;
    private RectTransform _rectTransform;
    private bool _isPlaying;

    void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        if (_rectTransform == null)
        {
            _rectTransform = gameObject.AddComponent<RectTransform>();
        }

        // 创建粒子对象
        _particles = new Particle[粒子数量];
        _particleObjects = new GameObject[粒子数量];

        for (int i = 0; i < 粒子数量; i++)
        {
            _particles[i] = new Particle();
            
            // 创建粒子UI对象
            GameObject particleObj = new GameObject($"Particle_{i}");
            particleObj.transform.SetParent(transform, false);
            
            RectTransform particleRect = particleObj.AddComponent<RectTransform>();
            // A centre anchor and pivot make anchoredPosition (0,0) the middle of the container,
            // which is where the burst spreads from.
            particleRect.anchorMin = new Vector2(0.5f, 0.5f);
            particleRect.anchorMax = new Vector2(0.5f, 0.5f);
            particleRect.pivot = new Vector2(0.5f, 0.5f);

            Image particleImage = particleObj.AddComponent<Image>();
            particleImage.sprite = 粒子精灵;
            particleImage.raycastTarget = false;

            _particleObjects[i] = particleObj;
            particleObj.SetActive(false);
        }
    }

    public void 播放()
    {
        if (_isPlaying) return;
        _isPlaying = true;

        for (int i = 0; i < 粒子数量; i++)
        {
            重置粒子(i);
            _particleObjects[i].SetActive(true);
        }
    }

    void 重置粒子(int index)
    {
        Particle p = _particles[index];

        // 随机发射方向
        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        // The start point and the direction share one angle, so particles fly outward: an angle of
        // 90° and a distance of 20 give position (0, 20) and velocity (0, speed).
        float distance = Random.Range(0f, 发射范围);
        p.position = new Vector2(
            Mathf.Cos(angle) * distance,
            Mathf.Sin(angle) * distance
        );

        // 随机速度
        float speed = Random.Range(速度最小, 速度最大);
        p.velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * speed;

        p.lifetime = 0f;
        // Each lifetime varies by ±20%, so with 粒子寿命 at 1 it falls between 0.8 and 1.2 seconds.
        p.maxLifetime = 粒子寿命 * Random.Range(0.8f, 1.2f);

        if (颜色渐变 != null)
        {
            p.color = 颜色渐变.Evaluate(0f);
        }
        else
        {
            p.color = Color.white;
        }

        p.size = Random.Range(大小最小, 大小最大);
        p.rotation = Random.Range(0f, 360f);
        p.rotationSpeed = Random.Range(-180f, 180f);
    }

    void Update()
    {
        if (!_isPlaying) return;

        bool hasActiveParticles = false;

        for (int i = 0; i < 粒子数量; i++)
        {
            Particle p = _particles[i];
            GameObject particleObj = _particleObjects[i];

            // Hidden objects are particles that have already expired, and they are not updated
            // again.
            if (!particleObj.activeSelf) continue;

            p.lifetime += Time.deltaTime;

            if (p.lifetime >= p.maxLifetime)
            {
                particleObj.SetActive(false);
                // A particle is hidden in the frame it expires, without a last draw, and does not
                // count as active.
                continue;
            }

            hasActiveParticles = true;

            // 更新物理
            if (启用重力)
            {
                // UI y points up, so this curves particles downward.
                p.velocity.y -= 重力强度 * Time.deltaTime;
            }

            p.velocity *= 空气阻力;
            p.position += p.velocity * Time.deltaTime;
            p.rotation += p.rotationSpeed * Time.deltaTime;

            // 更新颜色
            float t = p.lifetime / p.maxLifetime;
            if (颜色渐变 != null)
            {
                p.color = 颜色渐变.Evaluate(t);
            }
            // Fades on top of the gradient's alpha: at t = 0.5, a colour with alpha 1 is drawn at
            // 0.5.
            p.color.a *= (1f - t);

            // 应用到UI
            RectTransform particleRect = particleObj.GetComponent<RectTransform>();
            particleRect.anchoredPosition = p.position;
            particleRect.sizeDelta = new Vector2(p.size, p.size);
            particleRect.rotation = Quaternion.Euler(0, 0, p.rotation);

            Image particleImage = particleObj.GetComponent<Image>();
            particleImage.color = p.color;
        }

        // 如果所有粒子都死亡，销毁效果
        if (!hasActiveParticles)
        {
            _isPlaying = false;
            // Removes the container together with all particle children; with 粒子数量 at 0 this
            // happens on the first Update after 播放.
            Destroy(gameObject, 0.1f);
        }
    }
}
