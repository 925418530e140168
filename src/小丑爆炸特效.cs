/*
 * Spawns a burst of small coloured dots at this object's position on Start. Each dot gets a
 * sprite, a trail and a 粒子移动 that moves it in a straight line at a random speed and destroys it
 * after 粒子生命周期. The burst object itself is destroyed after lifetime plus trail time, so the last
 * trails have time to fade.
 */
using UnityEngine;

/// <summary>
/// 小丑技能中使用的粒子特效
/// </summary>
public class 小丑爆炸特效 : MonoBehaviour
{
    [Header("粒子设置")]
    public int 粒子数量 = 40;
    public float 粒子速度最小 = 0.5f;
    public float 粒子速度最大 = 1.2f;
    public float 粒子生命周期 = 1f;
    public float 粒子大小 = 0.04f;

    [Header("拖尾设置")]
    public float 拖尾时间 = 0.5f;
    public float 拖尾宽度 = 0.12f;

    public Gradient 拖尾颜色;

    [Header("预制体")]
    public GameObject 拖尾粒子预制体;

    /// <summary>
    /// Static, so every burst shares one trail material, created on first use.
    /// </summary>
    private static Material _拖尾材质;

    void Start()
    {
        生成爆炸粒子();
        Destroy(gameObject, 粒子生命周期 + 拖尾时间);
    }

    void 生成爆炸粒子()
    {
        for (int i = 0; i < 粒子数量; i++)
        {
            // The angle is drawn in degrees over a full circle and converted to radians for
            // Cos/Sin, giving a unit direction.
            float randomAngle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            Vector2 直线方向 = new Vector2(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle));
            float speed = Random.Range(粒子速度最小, 粒子速度最大);

            GameObject 粒子 = new GameObject("粒子_" + i)
            {
                transform = { position = transform.position }
            };
            // Parented to the burst, so destroying the burst also removes any dots still alive.
            粒子.transform.SetParent(transform);

            var sr = 粒子.AddComponent<SpriteRenderer>();
            sr.sprite = Resources.Load<Sprite>("Circle");
            sr.color = GetRandomColor();
            // Order 6 draws the dot above its own trail at order 5.
            sr.sortingOrder = 6;

            粒子.transform.localScale = Vector3.one * 粒子大小;

            var trail = 粒子.AddComponent<TrailRenderer>();
            trail.time = 拖尾时间;
            trail.startWidth = 拖尾宽度;
            trail.endWidth = 拖尾宽度 * 0.1f;
            trail.colorGradient = 拖尾颜色;

            if (_拖尾材质 == null)
            {
                _拖尾材质 = new Material(Shader.Find("Sprites/Default"));
                _拖尾材质.SetFloat("_Mode", 3);
                _拖尾材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                _拖尾材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
                _拖尾材质.EnableKeyword("_ALPHABLEND_ON");
            }
            trail.sharedMaterial = _拖尾材质;
            trail.sortingOrder = 5;

            trail.autodestruct = true;
            trail.minVertexDistance = 0.02f;

            var move = 粒子.AddComponent<粒子移动>();
            move.速度 = 直线方向 * speed;
            move.生命周期 = 粒子生命周期;
        }
    }

    Color GetRandomColor()
    {
        Color[] colors = {
            new Color(1f, 0.2f, 0.8f),
            new Color(1f, 0.8f, 0.1f),
            new Color(0.2f, 1f, 1f),
            new Color(1f, 0.1f, 0.9f)
        };
        // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to 3.
        return colors[Random.Range(0, colors.Length)];
    }
}

/// <summary>
/// 粒子匀速直线运动组件
/// </summary>
public class 粒子移动 : MonoBehaviour
{
    public Vector2 速度;
    public float 生命周期;

    private float 计时器;

    void Update()
    {
        // Position advances by velocity times frame time, so speed is in units per second
        // regardless of frame rate.
        transform.position += (Vector3)速度 * Time.deltaTime;

        计时器 += Time.deltaTime;

        // Example: with 生命周期 1, the dot is destroyed on the first frame where the accumulated time
        // reaches one second.
        if (计时器 >= 生命周期)
        {
            Destroy(gameObject);
        }
    }
}
