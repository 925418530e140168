/*
 * Checks an equipment against a forging target: every required affix name must have a qualifying
 * affix, and no blacklisted name may appear anywhere on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class 数值阈值条件
{
    public string 词条名称;
    public int 最低品质 = 1;
}

public class 锻造目标模板 : MonoBehaviour
{
    public List<string> 必需词条 = new List<string>();

    public List<string> 黑名单词条 = new List<string>();

    public List<数值阈值条件> 词条阈值 = new List<数值阈值条件>();

    public int 最大尝试次数 = 100;

    public int 连续无提升停机阈值 = 20;

    public int 最低词条品质 = 1;

    /// <summary>
    /// 正面、不在黑名单、品质不低于 最低词条品质 与该词条阈值的词条才算合格。
    /// </summary>
    public bool 词条合格(词条base 词条)
    {
        数值阈值条件 阈值 = 词条阈值.Find(x => x != null && x.词条名称 == 词条.词条名称);
        // The stricter threshold wins. A global minimum of 1 with an entry of 3 requires 3. An
        // entry below the global minimum cannot lower it.
        return 词条.正面词条 && !黑名单词条.Contains(词条.词条名称) && 词条.品质 >= Mathf.Max(最低词条品质, 阈值 != null ? 阈值.最低品质 : 1);
    }

    public int 已满足必需词条数(EquipBase 装备)
    {
        return 必需词条.FindAll(名 => 装备.词条列表.Exists(x => x != null && x.词条名称 == 名 && 词条合格(x))).Count;
    }

    public bool 是否达成(EquipBase 装备)
    {
        return 已满足必需词条数(装备) == 必需词条.Count && !装备.词条列表.Exists(x => x != null && 黑名单词条.Contains(x.词条名称));
    }
}
