using TMPro;

public static partial class 主场景
{
    /// The title's language dropdowns list the languages that 标题画面 maps, in its order.
    static void 语言选项(标题画面 t)
    {
        foreach (TMP_Dropdown d in new[] { t.本地化, t.语言选择 })
            foreach (string 语言 in new[] { "简体中文", "繁体中文", "English", "日本語", "한국어", "ไทย", "Français", "Español", "Português", "Deutsch" })
                d.options.Add(new TMP_Dropdown.OptionData { text = 语言 });
    }
}
