/*
 * Sets an Image's sprite to match the current I2 Localization language, and sets it again on each
 * localize event while enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[RequireComponent(typeof(Image))]
public class LocalizedImage : MonoBehaviour
{
    [Header("各语言对应图片")]
    public Sprite 简体中文;
    public Sprite 繁体中文;
    public Sprite 英文;
    public Sprite 日语;
    public Sprite 韩语;

    private Image _image;

    void Awake()
    {
        _image = GetComponent<Image>();
    }

    void OnEnable()
    {
        // Applying right after subscribing picks up language changes made while this component was
        // disabled.
        LocalizationManager.OnLocalizeEvent += OnLanguageChanged;
        ApplyLocalization();
    }

    void OnDisable()
    {
        // Unsubscribing stops the static event from calling a disabled or destroyed component.
        LocalizationManager.OnLocalizeEvent -= OnLanguageChanged;
    }

    void OnLanguageChanged()
    {
        ApplyLocalization();
    }

    void ApplyLocalization()
    {
        if (_image == null) return;

        var sprite = GetSpriteForCurrentLanguage();
        // A language with no sprite assigned keeps the image already shown.
        if (sprite != null)
            _image.sprite = sprite;
    }

    Sprite GetSpriteForCurrentLanguage()
    {
        // The case labels must match I2 language names exactly, including the bracketed Chinese
        // variants.
        switch (LocalizationManager.CurrentLanguage)
        {
            case "Chinese (Simplified)": return 简体中文;
            case "Chinese (Traditional)": return 繁体中文;
            case "English": return 英文;
            case "Japanese": return 日语;
            case "Korean": return 韩语;
            default: return 英文; // 兜底
        }
    }
}
