/*
 * Ties one talent entry's learn button to spending a point on the talent at a graph index.
 * UpdateInteractable shows the button only while that index is unlocked for the selected
 * character, the panel has enough points and the talent is below its max. ClickLearn re-checks
 * these conditions, raises the rank and writes it into the character's 天赋 list at the same index.
 * It then refreshes the panel, tooltip and stats, and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;





public class TalentNodeClick : MonoBehaviour
{
    public 天赋项 item;
    public int index;

    Button btn;

    public void Init(天赋项 i, int idx)
    {
        item = i;
        index = idx;
        btn = (item != null && item.学习按钮 != null) ? item.学习按钮.GetComponent<Button>() : null;
        if (btn != null)
        {
            // Clearing the listeners first means a repeated Init leaves a single handler, so one
            // click learns only once.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(ClickLearn);
            UpdateInteractable();
        }
    }

    void UpdateInteractable()
    {
        var panel = 天赋管理器.Instance != null ? 天赋管理器.Instance.天赋UI : null;
        var target = panel != null ? panel.当前角色 : null;

        bool unlocked = TalentGraphRuntime.IsIndexUnlocked(target != null ? target.天赋 : null, index);
        // With no talent attached, the cost is taken as 1.
        int cost = (item != null && item.对应天赋 != null) ? item.对应天赋.获取下一次升级消耗() : 1;
        bool hasPoint = panel != null && !(panel.剩余天赋点 < cost);
        bool isMax = item != null && item.对应天赋 != null && !(item.对应天赋.当前点数 < item.对应天赋.最大点数);

        if (btn != null) btn.interactable = (!isMax && unlocked && hasPoint);
        if (item != null && item.学习按钮 != null) item.学习按钮.SetActive(!isMax && unlocked && hasPoint);
    }

    void ClickLearn()
    {
        var panel = 天赋管理器.Instance != null ? 天赋管理器.Instance.天赋UI : null;
        var target = panel != null ? panel.当前角色 : null;
        if (item == null || target == null) return;
        if (target.角色队伍 != character.队伍.玩家) return;
        if (!TalentGraphRuntime.IsIndexUnlocked(target.天赋, index)) return;

        
        var runtime = panel.runtime != null ? panel.runtime : panel.GetComponent<TalentGraphRuntime>();
        if (runtime == null || runtime.graph == null || runtime.graph.nodes == null) return;
        if (index < 0 || index >= runtime.graph.nodes.Count) return;

        var nodeId = runtime.graph.nodes[index].id; 
        if (string.IsNullOrEmpty(nodeId)) return;
        // The talent is found through the container child named after the graph node id, not
        // through item.
        var container = panel.天赋容器 != null ? panel.天赋容器.Find(nodeId) : null;
        var 天赋项 = container != null ? container.GetComponent<global::天赋项>() : null;
        var 天赋 = 天赋项 != null ? 天赋项.对应天赋 : null;
        if (天赋 == null) return;
        // The graph's value overrides the stored max, and a node maxRank of 0 becomes 1.
        int maxRank = Mathf.Max(1, runtime.graph.nodes[index].maxRank);
        if (天赋.最大点数 != maxRank) 天赋.最大点数 = maxRank;

        if (天赋.当前点数 >= 天赋.最大点数) return;

        
        // Remaining points are recomputed and stored on the panel before they are compared with
        // the next cost.
        int rt = panel.计算实时剩余天赋点();
        panel.剩余天赋点 = rt;
        if (rt < 天赋.获取下一次升级消耗()) return;

        
        天赋.当前点数 = Mathf.Min(天赋.当前点数 + 1, 天赋.最大点数);

        
        if (target.天赋 == null) target.天赋 = new List<int>();
        while (target.天赋.Count <= index) target.天赋.Add(0);
        target.天赋[index] = 天赋.当前点数;

        
        panel.刷新(false);
        UpdateInteractable();

        
        var m = 天赋管理器.Instance;
        if (m != null && m.天赋提示框 != null && m.天赋提示框.gameObject.activeSelf)
        {
            var tip = m.天赋提示框.GetComponent<天赋提示框>();
            if (tip != null && 天赋 != null) tip.刷新显示(天赋);
        }

        // Failures while refreshing stats are swallowed, so the save below still runs.
        try
        {
            target.刷新被动和装备属性();
            if (层级.Instance != null && 层级.Instance.单独角色属性框 != null)
            {
                层级.Instance.单独角色属性框.刷新();
            }
        }
        catch { }

        
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }

        try { Steam成就管理器.请求立即评估成就(); } catch { }
    }
}
