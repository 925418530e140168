/*
 * Shows a long value in a TextMeshProUGUI as a compact unit string. Start caches the text
 * component and can draw once. The 设置数值 overloads, and Update when 实时更新 is on, all lead into 更新显示,
 * which writes the text and records the value in 上次数值. 更新显示 uses GamePlay.Instance.获取符号法显示文本 and
 * falls back to the private 格式化数值显示 only when there is no GamePlay instance. The fallback picks
 * Simplified Chinese, Traditional Chinese or Western short-scale units from the I2 Localization
 * current language.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// TextMeshPro 符号法显示组件
/// 可以将 TextMeshProUGUI 组件显示为符号法格式（带单位）
/// 使用方法：
/// 1. 将此脚本附加到带有 TextMeshProUGUI 组件的游戏对象上
/// 2. 在 Inspector 中设置 数值 字段，或通过脚本设置
/// 3. 组件会自动监听变化并更新显示为符号法格式
/// </summary>
public class TextMeshPro符号法显示 : MonoBehaviour
{
    [Header("显示设置")]
    [Tooltip("原始数值，设置后自动转换为符号法显示")]
    public long 数值 = 0;
    
    [Tooltip("是否在Start时自动更新显示")]
    public bool 自动更新 = true;
    
    [Tooltip("是否实时监听数值变化")]
    public bool 实时更新 = false;
    
    private TextMeshProUGUI textComponent;
    /// <summary>
    /// Starts at -1, so the first check in Update sees a difference for any value other than -1.
    /// </summary>
    private long 上次数值 = -1;
    private float 更新计时器 = 0f;
    private const float 更新间隔 = 0.1f; // 每0.1秒检查一次（如果开启实时更新）
    
    void Start()
    {
        // 获取 TextMeshProUGUI 组件
        textComponent = GetComponent<TextMeshProUGUI>();
        
        // Without the component Start returns early, so 自动更新 has no effect and textComponent stays
        // null. 更新显示 retries the lookup later.
        if (textComponent == null)
        {
            Debug.LogError("[TextMeshPro符号法显示] 在 " + gameObject.name + " 上未找到 TextMeshProUGUI 组件！");
            return;
        }
        
        // 如果开启自动更新，立即显示
        if (自动更新)
        {
            更新显示();
        }
    }

    void Update()
    {
        // 如果开启实时更新，定期检查数值变化
        if (实时更新)
        {
            更新计时器 += Time.deltaTime;
            // The timer resets only when a redraw happens. While the value stays the same the
            // timer keeps growing, so the next change is drawn on the very next frame. The 0.1 s
            // interval only spaces out redraws of successive changes.
            if (更新计时器 >= 更新间隔 && 数值 != 上次数值)
            {
                更新计时器 = 0f;
                更新显示();
            }
        }
    }
    
    /// <summary>
    /// 设置数值并立即更新显示
    /// </summary>
    public void 设置数值(long 新数值)
    {
        数值 = 新数值;
        更新显示();
    }
    
    /// <summary>
    /// 设置数值并立即更新显示（支持 int 类型）
    /// </summary>
    public void 设置数值(int 新数值)
    {
        数值 = 新数值;
        更新显示();
    }
    
    /// <summary>
    /// 设置数值并立即更新显示（支持 float 类型）
    /// </summary>
    public void 设置数值(float 新数值)
    {
        // The cast truncates toward zero, so 2.9f becomes 2 and -2.9f becomes -2.
        数值 = (long)新数值;
        更新显示();
    }
    
    /// <summary>
    /// 更新显示文本
    /// </summary>
    public void 更新显示()
    {
        // If this runs before Start, the cached reference is still null, so the component is
        // looked up here.
        if (textComponent == null)
        {
            textComponent = GetComponent<TextMeshProUGUI>();
            if (textComponent == null)
            {
                Debug.LogError("[TextMeshPro符号法显示] 在 " + gameObject.name + " 上未找到 TextMeshProUGUI 组件！");
                return;
            }
        }
        
        // 使用 GamePlay 的方法获取符号法显示文本
        if (GamePlay.Instance != null)
        {
            textComponent.text = GamePlay.Instance.获取符号法显示文本(数值);
        }
        else
        {
            // 如果没有 GamePlay 实例，使用简单的格式化显示
            textComponent.text = 格式化数值显示(数值);
        }
        
        // Recorded after writing, so the polling in Update stops redrawing until 数值 changes again.
        上次数值 = 数值;
    }
    
    /// <summary>
    /// 简单的数值格式化显示
    /// </summary>
    private string 格式化数值显示(long 数值)
    {
        // Every negative value and everything below one million returns here, formatted with group
        // separators from the current culture, before any language check. For example, 999999
        // gives "999,999" under an English-style culture.
        if (数值 < 1000000)
        {
            return 数值.ToString("N0");
        }
        
        // A null current language becomes an empty string, which matches none of the checks below
        // and falls through to Western units.
        string 语言 = I2.Loc.LocalizationManager.CurrentLanguage ?? string.Empty;
        // Any language name containing "Chinese" counts as Simplified unless it also mentions
        // Traditional or 繁体. Because this test is checked first, a name that passes both tests
        // gets Simplified units.
        bool 是简体中文 = 语言.IndexOf("Chinese (Simplified)", System.StringComparison.OrdinalIgnoreCase) >= 0
                      || 语言.IndexOf("简体中文", System.StringComparison.OrdinalIgnoreCase) >= 0
                      || 语言.IndexOf("简体", System.StringComparison.OrdinalIgnoreCase) >= 0
                      || (语言.IndexOf("Chinese", System.StringComparison.OrdinalIgnoreCase) >= 0
                          && 语言.IndexOf("Traditional", System.StringComparison.OrdinalIgnoreCase) < 0
                          && 语言.IndexOf("繁体", System.StringComparison.OrdinalIgnoreCase) < 0);
        bool 是繁体中文 = 语言.IndexOf("Chinese (Traditional)", System.StringComparison.OrdinalIgnoreCase) >= 0
                       || 语言.IndexOf("繁体中文", System.StringComparison.OrdinalIgnoreCase) >= 0
                       || 语言.IndexOf("繁体", System.StringComparison.OrdinalIgnoreCase) >= 0;
        
        if (是简体中文)
        {
            // Units here step by factors of ten thousand: 万 10^4, 亿 10^8, 兆 10^12, 京 10^16. Each
            // tier shows the whole count of its unit, plus the whole count of the next lower unit
            // when the remainder holds at least one of it; otherwise it shows one decimal of its
            // own unit.
            if (数值 >= 10000000000000000) // 10^16
            {
                long 京 = 数值 / 10000000000000000;
                long 剩余 = 数值 % 10000000000000000;
                // For example, 23,500,000,000,000,000 is 2京 with a remainder of 3.5×10^15, which
                // is 3500 whole 兆, giving "2京3500兆". Any part below one 兆 is dropped.
                if (剩余 >= 1000000000000) // 万亿=10^12
                {
                    long 兆 = 剩余 / 1000000000000;
                    return $"{京}京{兆}兆";
                }
                else if (剩余 > 0)
                {
                    double 兆小数 = 剩余 / 10000000000000000.0; // 10^16
                    return $"{京 + 兆小数:F1}京";
                }
                else
                {
                    return $"{京}京";
                }
            }
            else if (数值 >= 1000000000000) // 万亿=10^12
            {
                long 兆 = 数值 / 1000000000000;
                long 剩余 = 数值 % 1000000000000;
                // For example, 1,230,000,000,000 is 1兆 with a remainder of 230,000,000,000, which
                // is 2300 whole 亿, giving "1兆2300亿".
                if (剩余 >= 100000000) // 亿=100,000,000
                {
                    long 单位 = 剩余 / 100000000;
                    return $"{兆}兆{单位}亿";
                }
                else if (剩余 > 0)
                {
                    double 兆小数 = 剩余 / 1000000000000.0; // 万亿=10^12
                    return $"{兆 + 兆小数:F1}兆";
                }
                else
                {
                    return $"{兆}兆";
                }
            }
            else if (数值 >= 100000000) // 亿=100,000,000
            {
                long 单位 = 数值 / 100000000;
                long 剩余 = 数值 % 100000000;
                // For example, 150,000,000 is 1亿 with a remainder of 50,000,000, which is 5000 万,
                // giving "1亿5000万".
                if (剩余 >= 10000) // 万
                {
                    long 万单位 = 剩余 / 10000;
                    return $"{单位}亿{万单位}万";
                }
                else if (剩余 > 0)
                {
                    double 单位小数 = 剩余 / 100000000.0; // 亿=100,000,000
                    return $"{单位 + 单位小数:F1}亿";
                }
                else
                {
                    return $"{单位}亿";
                }
            }
            else
            {
                // This branch covers 1,000,000 up to 99,999,999, since smaller values returned
                // earlier. For example, 1,234,567 / 10,000 = 123.4567, which F1 rounds to
                // "123.5万".
                double 万小数 = 数值 / 10000.0;
                return $"{万小数:F1}万";
            }
        }
        else if (是繁体中文)
        {
            // Uses the same thresholds and arithmetic as the Simplified branch. Only the 亿 and 万
            // glyphs change to 億 and 萬, while 京 and 兆 stay the same.
            if (数值 >= 10000000000000000) // 10^16
            {
                long 京 = 数值 / 10000000000000000;
                long 剩余 = 数值 % 10000000000000000;
                if (剩余 >= 1000000000000) // 万亿=10^12
                {
                    long 兆 = 剩余 / 1000000000000;
                    return $"{京}京{兆}兆";
                }
                else if (剩余 > 0)
                {
                    double 兆小数 = 剩余 / 10000000000000000.0; // 10^16
                    return $"{京 + 兆小数:F1}京";
                }
                else
                {
                    return $"{京}京";
                }
            }
            else if (数值 >= 1000000000000) // 万亿=10^12
            {
                long 兆 = 数值 / 1000000000000;
                long 剩余 = 数值 % 1000000000000;
                if (剩余 >= 100000000) // 亿=100,000,000
                {
                    long 单位 = 剩余 / 100000000;
                    return $"{兆}兆{单位}億";
                }
                else if (剩余 > 0)
                {
                    double 兆小数 = 剩余 / 1000000000000.0; // 万亿=10^12
                    return $"{兆 + 兆小数:F1}兆";
                }
                else
                {
                    return $"{兆}兆";
                }
            }
            else if (数值 >= 100000000) // 亿=100,000,000
            {
                long 单位 = 数值 / 100000000;
                long 剩余 = 数值 % 100000000;
                if (剩余 >= 10000) // 万
                {
                    long 万单位 = 剩余 / 10000;
                    return $"{单位}億{万单位}萬";
                }
                else if (剩余 > 0)
                {
                    double 单位小数 = 剩余 / 100000000.0; // 亿=100,000,000
                    return $"{单位 + 单位小数:F1}億";
                }
                else
                {
                    return $"{单位}億";
                }
            }
            else
            {
                double 万小数 = 数值 / 10000.0;
                return $"{万小数:F1}萬";
            }
        }
        else
        {
            // 西方短标度法
            if (数值 >= 1000000000000000000) // 10^18
            {
                // Here Qi counts units of 10^18 and Qa counts units of 10^15. For example,
                // 2.5×10^18 gives "2Qi 500Qa".
                long qi = 数值 / 1000000000000000000;
                // long.MaxValue is about 9.22×10^18, so qi is at most 9 here.
                long remainder = 数值 % 1000000000000000000;
                if (remainder >= 1000000000000000)
                {
                    long qa = remainder / 1000000000000000;
                    return $"{qi}Qi {qa}Qa";
                }
                else if (remainder > 0)
                {
                    double qiDecimal = remainder / 1000000000000000000.0;
                    return $"{qi + qiDecimal:F1}Qi";
                }
                else
                {
                    return $"{qi}Qi";
                }
            }
            else if (数值 >= 1000000000000000) // 10^15
            {
                long quadrillions = 数值 / 1000000000000000;
                long remainder = 数值 % 1000000000000000;
                if (remainder >= 1000000000000)
                {
                    long trillions = remainder / 1000000000000;
                    return $"{quadrillions}Qa {trillions}T";
                }
                else if (remainder > 0)
                {
                    double qaDecimal = remainder / 1000000000000000.0;
                    return $"{quadrillions + qaDecimal:F1}Qa";
                }
                else
                {
                    return $"{quadrillions}Qa";
                }
            }
            else if (数值 >= 1000000000000) // 10^12
            {
                // The Western tiers follow the Chinese pattern but step by a thousand. For
                // example, 1,234,000,000,000 is 1T with a remainder of 234,000,000,000, which
                // gives "1T 234B".
                long trillions = 数值 / 1000000000000;
                long remainder = 数值 % 1000000000000;
                if (remainder >= 1000000000)
                {
                    long billions = remainder / 1000000000;
                    return $"{trillions}T {billions}B";
                }
                else if (remainder > 0)
                {
                    double tDecimal = remainder / 1000000000000.0;
                    return $"{trillions + tDecimal:F1}T";
                }
                else
                {
                    return $"{trillions}T";
                }
            }
            else if (数值 >= 1000000000) // 10^9
            {
                long billions = 数值 / 1000000000;
                long remainder = 数值 % 1000000000;
                if (remainder >= 1000000)
                {
                    long millions = remainder / 1000000;
                    return $"{billions}B {millions}M";
                }
                else if (remainder > 0)
                {
                    double bDecimal = remainder / 1000000000.0;
                    return $"{billions + bDecimal:F1}B";
                }
                else
                {
                    return $"{billions}B";
                }
            }
            else if (数值 >= 1000000) // 10^6
            {
                // 1,500,000 gives "1.5M". F1 rounds, so 1,999,999 gives "2.0M".
                double mDecimal = 数值 / 1000000.0;
                return $"{mDecimal:F1}M";
            }
            else if (数值 >= 1000) // 10^3
            {
                double kDecimal = 数值 / 1000.0;
                return $"{kDecimal:F1}K";
            }
            else
            {
                return 数值.ToString("N0");
            }
        }
    }
    
    /// <summary>
    /// 在编辑器中属性变化时自动更新（需要进入播放模式才能看到效果）
    /// </summary>
    void OnValidate()
    {
        // textComponent is set only by Start or 更新显示, so Inspector edits made in edit mode, or
        // before Start has run, do not redraw.
        if (Application.isPlaying && textComponent != null)
        {
            更新显示();
        }
    }
}
