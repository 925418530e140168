/*
 * Wraps words in colour tags using the quality-5 background colour from 锻造提示工具, or a fixed hex if
 * that call throws. Two regex passes tag runs ending in 界面 or 面板. A plain replace then tags each
 * fixed keyword. The static 启用 switch turns all of it off.
 */
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// 文本高亮工具：将指定词汇用品质5图片对应的颜色进行高亮显示
/// </summary>
public static class 文本高亮工具
{
    // 需要高亮的固定关键词
    private static readonly string[] 固定关键词 = new string[]
    {
        "冒险",
        "英雄公寓",
        "远征营帐",
        "佣兵",
        "幸运市集",
        "家园"
    };

    // 是否启用高亮（全局开关）
    public static bool 启用 = true;

    /// <summary>
    /// 获取品质5的颜色的十六进制表示（不带#）
    /// </summary>
    private static string 获取品质5颜色Hex()
    {
        try
        {
            Color c = 锻造提示工具.获取品质背景颜色(5);
            // ToHtmlStringRGB yields six hex digits with no alpha and no '#', which the tags below
            // prepend.
            return ColorUtility.ToHtmlStringRGB(c); // 例如 F5C24D
        }
        catch
        {
            return "F5C24D"; // 兜底：金色
        }
    }

    /// <summary>
    /// 应用高亮：输入Text的原始文本（可能包含TMP富文本），返回带颜色标记的文本
    /// 该方法会：
    /// 1. 高亮包含"界面/面板"的词汇（动态识别）
    /// 2. 高亮固定的关键词
    /// </summary>
    public static string 应用高亮(string 输入)
    {
        if (!启用)
        {
            // When disabled, the input is returned untouched, with null becoming empty.
            return 输入 ?? string.Empty;
        }

        if (string.IsNullOrEmpty(输入))
        {
            return string.Empty;
        }

        string hex = 获取品质5颜色Hex();
        string 文本 = 输入;

        // Each match takes the longest preceding run of CJK, Latin or digit characters, so in
        // "请打开背包界面" the whole "请打开背包界面" is coloured; tag text never matches because '<', '=' and
        // '#' are outside the class.
        try
        {
            // 使用正则匹配所有以"界面"或"面板"结尾的词汇（前接中文/英文/数字），并将它们添加颜色标记

            // 高亮包含"界面"的词汇
            文本 = Regex.Replace(文本, @"([\u4e00-\u9fa5A-Za-z0-9]+界面)", m => $"<color=#{hex}>{m.Value}</color>");

            // 高亮包含"面板"的词汇
            文本 = Regex.Replace(文本, @"([\u4e00-\u9fa5A-Za-z0-9]+面板)", m => $"<color=#{hex}>{m.Value}</color>");
        }
        catch { }

        // 高亮固定关键词
        foreach (var kw in 固定关键词)
        {
            try 
            { 
                // Replace is unbounded and runs on already tagged text, so "冒险界面" ends up with an
                // inner colour tag around 冒险 inside the outer one.
                文本 = 文本.Replace(kw, $"<color=#{hex}>{kw}</color>"); 
            }
            catch { }
        }

        return 文本;
    }
}
