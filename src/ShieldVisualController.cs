/*
 * Shows a shield indicator on a character: a pulsing, slowly rotating ring sprite with a number
 * above it. It stays visible while the owner's true_护盾 is above zero. Update does nothing until
 * Init supplies an owner and builds the visual under that owner's transform. The ring texture is
 * generated once and shared by every instance, while each instance gets its own material.
 */
using TMPro;
using UnityEngine;

public class ShieldVisualController : MonoBehaviour
{
    private character _owner;
    private GameObject _visualObj;
    private SpriteRenderer _shieldSprite;
    private TextMeshPro _text;
    /// <summary>
    /// A value of -1 means no number has been shown yet, so the next positive shield value always
    /// rewrites the text.
    /// </summary>
    private long _lastShieldValue = -1;
    private float _pulseTime;
    private bool _active;

    private static readonly Color ShieldColor = new Color(0.3f, 0.8f, 1f, 0.6f);
    private const float BaseScale = 0.65f;
    private static Sprite _cachedShieldSprite;

    public void Init(character owner)
    {
        if (owner == null) return;
        // A repeated Init with the same owner does nothing. A new owner takes over the existing
        // visual by reparenting it, without building it again.
        if (_owner == owner && _visualObj != null) return;
        _owner = owner;
        if (_visualObj == null)
        {
            Build();
            return;
        }
        _visualObj.transform.SetParent(_owner.transform);
    }

    private void Build()
    {
        if (_owner != null)
        {
            // Removes any earlier "ShieldVisual" children of the owner before creating a new one,
            // so the owner keeps only one. The loop runs backwards while it destroys children.
            for (int i = _owner.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = _owner.transform.GetChild(i);
                if (child != null && child.name == "ShieldVisual")
                    Destroy(child.gameObject);
            }
        }

        _visualObj = new GameObject("ShieldVisual");
        _visualObj.transform.SetParent(_owner.transform);
        _visualObj.transform.localPosition = new Vector3(0f, 0.45f, 0f);
        _visualObj.transform.localScale = Vector3.one * BaseScale;

        BuildSprite();
        BuildText();

        _visualObj.SetActive(false);
    }

    private void BuildSprite()
    {
        if (_cachedShieldSprite == null)
            _cachedShieldSprite = GenerateSmoothRingSprite();

        GameObject ringObj = new GameObject("ShieldRing");
        ringObj.transform.SetParent(_visualObj.transform);
        ringObj.transform.localPosition = Vector3.zero;
        ringObj.transform.localScale = Vector3.one;

        _shieldSprite = ringObj.AddComponent<SpriteRenderer>();
        _shieldSprite.sprite = _cachedShieldSprite;
        _shieldSprite.color = ShieldColor;
        _shieldSprite.sortingOrder = 30;

        // Source alpha with a destination factor of One gives additive blending, so the ring
        // brightens whatever is behind it.
        Material mat = new Material(Shader.Find("Sprites/Default"));
        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One);
        _shieldSprite.sharedMaterial = mat;
    }

    /// <summary>
    /// Alpha falls off smoothly from the ring centre line as (1 − n²)², where n is the distance
    /// from that line divided by the half-width. With size 128 (radius 51.2, half-width 19.2), a
    /// pixel at distance 51.2 has alpha 1. At 60.8, n is 0.5 and alpha is 0.5625. At 19.2 or more
    /// from the line, alpha is 0.
    /// </summary>
    private static Sprite GenerateSmoothRingSprite()
    {
        int size = 128;
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;

        Vector2 center = new Vector2(size / 2f, size / 2f);
        float ringRadius = size * 0.40f;
        float ringHalfWidth = size * 0.15f;

        Color[] pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dist = Vector2.Distance(new Vector2(x, y), center);
                float dr = Mathf.Abs(dist - ringRadius);
                float t = 0f;
                if (dr < ringHalfWidth)
                {
                    float n = dr / ringHalfWidth;
                    t = Mathf.Pow(1f - n * n, 2f);
                }
                pixels[y * size + x] = new Color(1f, 1f, 1f, t);
            }
        }

        tex.SetPixels(pixels);
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
    }

    private void BuildText()
    {
        GameObject textObj = new GameObject("ShieldText");
        textObj.transform.SetParent(_visualObj.transform);
        textObj.transform.localPosition = new Vector3(0f, 0.7f, 0f);
        // The value is 1/0.65, the reciprocal of BaseScale, so it undoes the parent's base scale
        // on the text.
        textObj.transform.localScale = Vector3.one * 1.5384616f;
        _text = textObj.AddComponent<TextMeshPro>();
        _text.text = "";
        _text.fontSize = 2.2f;
        _text.alignment = TextAlignmentOptions.Center;
        _text.color = new Color(0.7f, 0.9f, 1f, 1f);
        _text.fontStyle = FontStyles.Bold;
        _text.sortingOrder = 32;
    }

    private void Update()
    {
        if (_owner == null || _visualObj == null) return;

        long currentShield = _owner.true_护盾;

        if (currentShield > 0)
        {
            if (!_active) Activate();

            // The text is reformatted only when the value changes, not every frame.
            if (currentShield != _lastShieldValue)
            {
                _text.text = character.格式化非负整数显示(currentShield);
                _lastShieldValue = currentShield;
            }

            _pulseTime += Time.deltaTime;
            // The scale swings by ±5% around BaseScale with a period of π seconds. The x scale
            // takes the owner's sign, so a mirrored owner keeps the visual oriented like itself.
            // Only the ring child rotates, at 15 degrees per second.
            float scale = BaseScale * (1f + Mathf.Sin(_pulseTime * 2f) * 0.05f);
            float facing = _owner.transform.localScale.x < 0 ? -1f : 1f;
            _visualObj.transform.localScale = new Vector3(scale * facing, scale, 1f);
            if (_shieldSprite != null)
            {
                _shieldSprite.transform.localRotation = Quaternion.Euler(0f, 0f, _pulseTime * 15f);
            }
        }
        else
        {
            if (_active) Deactivate();
        }
    }

    private void Activate()
    {
        _active = true;
        _visualObj.SetActive(true);
    }

    private void Deactivate()
    {
        _active = false;
        // Resets the sentinel so the number is written again the next time the shield appears.
        _lastShieldValue = -1;
        if (_text != null) _text.text = "";
        _visualObj.SetActive(false);
    }

    private void OnDisable()
    {
        if (_visualObj != null) Deactivate();
    }

    private void OnDestroy()
    {
        // The visual is a separate GameObject created by this component, so it is destroyed here
        // to avoid leaving it behind on the owner.
        if (_visualObj != null)
        {
            Destroy(_visualObj);
            _visualObj = null;
        }
        _shieldSprite = null;
        _text = null;
        _owner = null;
    }
}
