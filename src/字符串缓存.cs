/*
 * Static helpers that cache int-to-string conversions and concatenate values through one shared
 * StringBuilder that is cleared on each call.
 */
using System.Text;
using System.Collections.Generic;

/// <summary>
/// 字符串工具类 - 字符串缓存和优化
/// </summary>
public static class 字符串缓存
{
    private static readonly Dictionary<int, string> _数字缓存 = new Dictionary<int, string>();
    private static readonly StringBuilder _sb = new StringBuilder(256);
    
    /// <summary>
    /// 获取缓存的数字字符串
    /// </summary>
    public static string 获取数字(int 数字)
    {
        if (!_数字缓存.TryGetValue(数字, out string 结果))
        {
            结果 = 数字.ToString();
            // The cache stops growing at 1000 entries; later numbers are still converted, just not
            // stored.
            if (_数字缓存.Count < 1000) // 限制缓存大小
                _数字缓存[数字] = 结果;
        }
        return 结果;
    }
    
    /// <summary>
    /// 快速字符串拼接
    /// </summary>
    public static string 拼接(params object[] 参数)
    {
        _sb.Clear();
        foreach (object 参数项 in 参数)
            _sb.Append(参数项);
        return _sb.ToString();
    }
    
    /// <summary>
    /// 清空缓存（调用时机：场景切换、内存紧张时）
    /// </summary>
    public static void 清空缓存()
    {
        _数字缓存.Clear();
    }
}
