/*
 * Gives a lantern sprite a warm, breathing glow. Start builds a child SpriteRenderer with a
 * generated radial soft sprite, and Update pulses its alpha every frame from two sine waves scaled
 * by 强度.
 */
using UnityEngine;

/// <summary>
/// 挂到 角色立绘/石灯笼/预制体体/石灯笼 上。
/// 在运行时创建一个暖色柔光发光体（程序生成的圆形柔光精灵），并做灯笼呼吸感闪烁。
/// </summary>
public class 石灯笼暖光 : MonoBehaviour
{
    [ColorUsage(false, false)]
    public Color 暖光色 = new Color(1.0f, 0.72f, 0.40f);
    [Range(0f, 1f)]
    public float 强度 = 0.5f;
    [Range(0f, 3f)]
    public float 闪烁速度 = 1.5f;

    private SpriteRenderer _光晕;
    private float _相位;

    void Start()
    {
        var go = new GameObject("暖光");
        go.transform.SetParent(transform, false);
        var ownSr = GetComponent<SpriteRenderer>();
        if (ownSr != null && ownSr.sprite != null)
            go.transform.localPosition = new Vector3(0f, ownSr.sprite.bounds.size.y * 0.15f, 0f);

        _光晕 = go.AddComponent<SpriteRenderer>();
        _光晕.sprite = 生成柔光精灵();
        _光晕.color = 暖光色;
        _光晕.sortingOrder = ownSr != null ? ownSr.sortingOrder + 1 : 1;
        _光晕.drawMode = SpriteDrawMode.Simple;
        _光晕.transform.localScale = Vector3.one * 0.175f;

        // A phase taken from the instance ID keeps several lanterns from pulsing in step.
        _相位 = (GetInstanceID() % 1000) / 1000f * Mathf.PI * 2f;
    }

    void Update()
    {
        if (_光晕 == null) return;
        // The main wave spans 0.5 to 1.0 and the faster ripple adds ±0.08, so with 强度 at 0.5 the
        // alpha stays between about 0.21 and 0.54.
        float 呼吸 = 0.75f + 0.25f * Mathf.Sin(Time.time * 闪烁速度 * Mathf.PI * 2f + _相位);
        呼吸 += 0.08f * Mathf.Sin(Time.time * 闪烁速度 * 3.7f + _相位 * 2f);
        var c = 暖光色;
        c.a = 强度 * 呼吸;
        _光晕.color = c;
    }

    private static Sprite 生成柔光精灵()
    {
        const int size = 64;
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            hideFlags = HideFlags.HideAndDontSave
        };
        float center = size * 0.5f;
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float dx = (x - center) / center;
                float dy = (y - center) / center;
                float d = Mathf.Sqrt(dx * dx + dy * dy);
                // Alpha falls from 1 at the centre to 0 at the edge and is squared for a softer
                // falloff; the corners clamp to 0.
                float a = Mathf.Clamp01(1f - d);
                a *= a;
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        tex.Apply();
        // At 32 pixels per unit the 64-pixel sprite is 2 units wide, or 0.35 after the 0.175
        // scale.
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 32f);
    }
}
