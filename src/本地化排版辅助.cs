/*
 * Returns separator strings for UI text: full-width for Chinese or Japanese I2 languages,
 * half-width with a trailing space otherwise.
 */
using I2.Loc;

/// <summary>
/// 统一提供跟随 I2 当前语言切换的排版标点，避免界面拼接时把英文逗号和中文冒号混在一起。
/// </summary>
public static class 本地化排版辅助
{
    public static string 键值分隔符
    {
        get { return 使用中日韩全角标点() ? "：" : ": "; }
    }

    public static string 列表分隔符
    {
        get { return 使用中日韩全角标点() ? "、" : ", "; }
    }

    public static string 属性列表分隔符
    {
        get { return 使用中日韩全角标点() ? "；" : "; "; }
    }

    public static string 核心分隔符
    {
        get { return " / "; }
    }

    private static bool 使用中日韩全角标点()
    {
        // A null language counts as empty and gets half-width punctuation; the prefix match
        // ignores case.
        string 当前语言 = LocalizationManager.CurrentLanguage ?? string.Empty;
        return 当前语言.StartsWith("Chinese", System.StringComparison.OrdinalIgnoreCase) ||
               当前语言.StartsWith("Japanese", System.StringComparison.OrdinalIgnoreCase);
    }
}
