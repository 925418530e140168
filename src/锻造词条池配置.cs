/*
 * Holds the forging affix configuration: per-material pool entries, element-to-affix-name
 * whitelists and a list of affix names barred from forging. 获取配置 loads one asset from Resources,
 * trying two paths, or creates an empty instance, and caches the result for all later calls.
 * 获取材料配置 finds entries by a normalized name through a dictionary built lazily from 材料配置列表.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "锻造词条池配置", menuName = "游戏配置/锻造词条池配置")]
public class 锻造词条池配置 : ScriptableObject
{
    public const string 默认资源路径 = "锻造词条池配置";

    [Serializable]
    public class 材料词条池项
    {
        public string 材料名字;
        public 锻造材料base.锻造材料类型 锻造类型;
        public bool 使用元素限定池;
        public bool 使用全局正面池;
        [TextArea]
        public string 备注;
        public List<词条base> 词条池 = new List<词条base>();
    }

    [Serializable]
    public class 元素词条映射
    {
        public 锻造材料base.锻造材料类型 元素类型;
        public List<string> 词条名称白名单 = new List<string>();
    }

    public List<材料词条池项> 材料配置列表 = new List<材料词条池项>();
    public List<元素词条映射> 元素词条映射表 = new List<元素词条映射>();
    public List<string> 本地禁锻造词条名列表 = new List<string>();

    private Dictionary<string, 材料词条池项> _材料映射 = new Dictionary<string, 材料词条池项>(StringComparer.Ordinal);
    /// <summary>
    /// Once set, this is returned for good; the asset is never reloaded.
    /// </summary>
    private static 锻造词条池配置 _缓存;

    public static 锻造词条池配置 获取配置()
    {
        if (_缓存 != null)
        {
            return _缓存;
        }

        _缓存 = Resources.Load<锻造词条池配置>(默认资源路径);
        if (_缓存 == null)
        {
            _缓存 = Resources.Load<锻造词条池配置>("配置/锻造词条池配置");
        }
        if (_缓存 == null)
        {
            // With neither resource present, an empty in-memory config is cached so callers still
            // get a non-null object.
            _缓存 = CreateInstance<锻造词条池配置>();
        }

        return _缓存;
    }

    public 材料词条池项 获取材料配置(string 材料名字)
    {
        if (string.IsNullOrWhiteSpace(材料名字))
        {
            return null;
        }

        // The map is rebuilt whenever its size differs from the list, which covers the first
        // lookup after the list is filled.
        if (_材料映射.Count != 材料配置列表.Count)
        {
            重建材料映射();
        }

        材料词条池项 item;
        // Lookups go through the same normalization as the stored keys, so any name ending in 磨刀石
        // finds the entry stored as 锻造_磨刀石.
        string key = 规范化材料名字(材料名字);
        _材料映射.TryGetValue(key, out item);
        return item;
    }

    public 元素词条映射 获取元素映射(锻造材料base.锻造材料类型 元素类型)
    {
        // The first non-null entry with a matching type wins.
        return 元素词条映射表.FirstOrDefault(i => i != null && i.元素类型 == 元素类型);
    }

    private void 重建材料映射()
    {
        _材料映射.Clear();
        for (int i = 0; i < 材料配置列表.Count; i++)
        {
            材料词条池项 item = 材料配置列表[i];
            if (item == null || string.IsNullOrWhiteSpace(item.材料名字))
            {
                continue;
            }

            string key = 规范化材料名字(item.材料名字);
            // When two entries normalize to the same key, the earlier one in the list is kept.
            if (!_材料映射.ContainsKey(key))
            {
                _材料映射[key] = item;
            }
        }
    }

    private static string 规范化材料名字(string 材料名字)
    {
        if (string.IsNullOrWhiteSpace(材料名字))
        {
            return string.Empty;
        }

        // Any name containing 清洁剂 maps to the empty key, for stored entries and lookups alike.
        if (材料名字.Contains("清洁剂", StringComparison.Ordinal))
        {
            return string.Empty;
        }

        // An exact match is returned unchanged before the suffix rules run.
        if (string.Equals(材料名字, "锻造_老虎机", StringComparison.Ordinal))
        {
            return "锻造_老虎机";
        }

        // The suffix rules fold every name ending in the given word into one shared key.
        if (材料名字.EndsWith("磨刀石", StringComparison.Ordinal))
        {
            return "锻造_磨刀石";
        }
        if (材料名字.EndsWith("魔法水晶", StringComparison.Ordinal))
        {
            return "锻造_魔法水晶";
        }
        if (材料名字.EndsWith("光明石", StringComparison.Ordinal))
        {
            return "锻造_光明石";
        }

        return 材料名字;
    }
    
}
