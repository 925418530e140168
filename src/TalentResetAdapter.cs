/*
 * When enabled, pads the 天赋 list of the character shown in the single-character stats panel with
 * zeros until it has one entry per graph node. Existing entries are kept, and a longer list is
 * left as it is.
 */
using System.Collections.Generic;
using UnityEngine;

public class TalentResetAdapter : MonoBehaviour
{
    TalentGraphRuntime _runtime;

    void OnEnable()
    {
        if (_runtime == null) _runtime = GetComponent<TalentGraphRuntime>();

        var panel = 层级.Instance != null ? 层级.Instance.单独角色属性框 : null;
        var target = panel != null ? panel.对应角色 : null;
        if (target == null) return;

        int count = 0;
        if (_runtime != null && _runtime.graph != null && _runtime.graph.nodes != null)
            count = _runtime.graph.nodes.Count;
        if (count <= 0) return;

        if (target.天赋 == null)
        {
            target.天赋 = new List<int>(count);
            for (int i = 0; i < count; i++) target.天赋.Add(0);
            return;
        }

        while (target.天赋.Count < count) target.天赋.Add(0);
    }
}
