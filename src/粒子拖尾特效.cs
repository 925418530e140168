/*
 * Emits a burst of trailed dots from this object's position, limited to an emission arc and
 * coloured from 颜色列表. Each dot uses a soft circle sprite that is generated in code once and cached
 * statically. Each dot moves via 简单移动 and is destroyed after 粒子生命周期. The burst object is destroyed
 * after lifetime plus trail time.
 */
using UnityEngine;

public class 粒子拖尾特效 : MonoBehaviour
{
    [Header("粒子设置")]
    public int 粒子数量 = 30;
    public float 粒子速度最小 = 0.4f;
    public float 粒子速度最大 = 1f;
    public float 粒子生命周期 = 0.8f;
    public float 粒子大小 = 0.04f;
    public float 发射角度范围 = 360f;

    [Header("拖尾设置")]
    public float 拖尾时间 = 0.4f;
    public float 拖尾宽度 = 0.1f;

    public Color[] 颜色列表 = {
        new Color(1f, 0.2f, 0.8f),
        new Color(1f, 0.8f, 0.1f),
        new Color(0.2f, 1f, 1f)
    };

    [Header("拖尾渐变")]
    public Gradient 拖尾颜色渐变;

    /// <summary>
    /// Static caches: the sprite and the trail material are each built once and shared by every
    /// instance.
    /// </summary>
    private static Sprite _圆形精灵;
    private static Material _拖尾材质;

    void Start()
    {
        生成粒子();
        Destroy(gameObject, 粒子生命周期 + 拖尾时间);
    }

    void 生成粒子()
    {
        for (int i = 0; i < 粒子数量; i++)
        {
            // A full 360 degree arc needs no offset; a narrower arc is centred on angle 0 (the +X
            // axis). Example: 发射角度范围 90 gives offset -45, so angles span -45 to 45 degrees.
            float 偏移角度 = 发射角度范围 == 360f ? 0f : -发射角度范围 / 2f;
            float randomAngle = (Random.Range(0f, 发射角度范围) + 偏移角度) * Mathf.Deg2Rad;
            Vector2 直线方向 = new Vector2(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle));
            float speed = Random.Range(粒子速度最小, 粒子速度最大);

            GameObject 粒子 = new GameObject("Particle_" + i)
            {
                transform = { position = transform.position }
            };
            粒子.transform.SetParent(transform);

            var sr = 粒子.AddComponent<SpriteRenderer>();
            sr.sprite = 创建圆形精灵();
            // Random.Range excludes Length, so every index is reachable; an empty 颜色列表 throws
            // here.
            sr.color = 颜色列表[Random.Range(0, 颜色列表.Length)];
            sr.sortingOrder = 6;

            粒子.transform.localScale = Vector3.one * 粒子大小;

            var trail = 粒子.AddComponent<TrailRenderer>();
            trail.time = 拖尾时间;
            trail.startWidth = 拖尾宽度;
            trail.endWidth = 拖尾宽度 * 0.1f;
            trail.colorGradient = 拖尾颜色渐变;

            if (_拖尾材质 == null)
            {
                _拖尾材质 = new Material(Shader.Find("Sprites/Default"));
                _拖尾材质.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                _拖尾材质.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
            }
            trail.sharedMaterial = _拖尾材质;
            trail.sortingOrder = 5;

            trail.autodestruct = true;
            trail.minVertexDistance = 0.02f;

            var move = 粒子.AddComponent<简单移动>();
            move.速度 = 直线方向 * speed;
            move.生命周期 = 粒子生命周期;
        }
    }

    Sprite 创建圆形精灵()
    {
        if (_圆形精灵 != null) return _圆形精灵;

        // The texture is 32 by 32, and each pixel's alpha falls linearly from 1 at the centre to 0
        // at the radius.
        int 分辨率 = 32;
        Texture2D tex = new Texture2D(分辨率, 分辨率);
        Color[] colors = new Color[分辨率 * 分辨率];

        Vector2 center = new Vector2(分辨率 / 2f, 分辨率 / 2f);
        float radius = 分辨率 / 2f;

        for (int y = 0; y < 分辨率; y++)
        {
            for (int x = 0; x < 分辨率; x++)
            {
                float dist = Vector2.Distance(new Vector2(x, y), center);
                // Example: a pixel 8 units from the centre (16,16) gets alpha 1 - 8/16 = 0.5;
                // corner pixels farther than 16 clamp to 0.
                float alpha = Mathf.Clamp01(1f - dist / radius);
                colors[y * 分辨率 + x] = new Color(1, 1, 1, alpha);
            }
        }

        tex.SetPixels(colors);
        // Apply uploads the pixel array to the GPU; without it the sprite would not show the
        // gradient.
        tex.Apply();

        // A pivot of 0.5,0.5 centres the sprite on the dot's position.
        _圆形精灵 = Sprite.Create(tex, new Rect(0, 0, 分辨率, 分辨率), new Vector2(0.5f, 0.5f));
        return _圆形精灵;
    }
}

public class 简单移动 : MonoBehaviour
{
    public Vector2 速度;
    public float 生命周期;

    private float 计时器;

    void Update()
    {
        // Moves in world space at 速度 units per second and is destroyed once the accumulated time
        // reaches 生命周期.
        transform.position += (Vector3)速度 * Time.deltaTime;

        计时器 += Time.deltaTime;

        if (计时器 >= 生命周期)
        {
            Destroy(gameObject);
        }
    }
}
