/*
 * Drives the talent tree panel for the character shown in the attribute panel. 刷新 has
 * TalentGraphRuntime build the node graph and sizes the character's 天赋 list so that entry i holds
 * the points for graph node i. It then sets remaining points to the character's level minus the
 * cumulative tier-based cost, and copies rank, tier and points into each node's 天赋项. Last, it
 * updates node interactability and edges. A reset is a three-step flow: click_重置天赋 opens the
 * confirm box, click_确定重置 runs 重置天赋, and that charges diamonds, zeroes every point, refreshes and
 * saves.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 天赋UI : MonoBehaviour
{
    public Transform 天赋容器; // “天赋树容器”，用于查找已有的GraphNode节点

    public GameObject 提示天赋;

    public GameObject 重置提示框;

    public Material 灰色材质;


    // 当前角色
    public character 当前角色;

    // 剩余天赋点
    public int 剩余天赋点;
    public int 重置消耗钻石数;

    public TextMeshProUGUI 剩余天赋点文本;
    public TextMeshProUGUI 重置消耗钻石数文本;

    // ==== NodeCanvas（NodeGraph）改造：运行时构建器 ====
    [Header("Graph Runtime")]
    public TalentGraphRuntime runtime;

    // 记录上一次构建时的角色。切角色时角色变了 → 触发重建；
    // 同一角色在开/关UI间保持同一节点实例。
    private character _lastBuiltRole = null;

    /// <summary>
    /// If the container is not assigned in the Inspector, it is first looked up by its child name,
    /// then by the scroll-view path. The runtime is taken from the same GameObject.
    /// </summary>
    private void Awake()
    {
        // 如果未在Inspector赋值，尝试自动查找“天赋容器”
        if (天赋容器 == null)
        {
            var t = transform.Find("天赋容器");
            if (t == null)
            {
                t = transform.Find("Scroll View/Viewport/Content/NodeCanvas");
            }
            if (t != null) 天赋容器 = t;
        }

        // 自动绑定 TalentGraphRuntime
        if (runtime == null)
        {
            runtime = GetComponent<TalentGraphRuntime>();
        }
    }

    private void OnEnable()
    {
       
        // Every enable passes forceBuild true, so each time the panel opens the graph is rebuilt,
        // whichever character is shown.
        刷新(true);
    }
    public void 鼠标进入天赋()
    {
        if (提示天赋 != null)
        {
            提示天赋.SetActive(true);
        }
    }
    public void 鼠标离开天赋()
    {
        if (提示天赋 != null)
        {
            提示天赋.SetActive(false);
        }
    }

    public void 刷新(bool forceBuild = false)
    {
        背包管理.调试标记背包阶段开始("天赋UI.刷新");
        System.Diagnostics.Stopwatch swRefresh = null;
        if (背包管理.调试_背包打开追踪中) swRefresh = System.Diagnostics.Stopwatch.StartNew();
        // 获取当前角色
        当前角色 = (层级.Instance != null && 层级.Instance.单独角色属性框 != null)
                  ? 层级.Instance.单独角色属性框.对应角色
                  : null;
        // With no character selected nothing is rebuilt or recounted, and the cached values stay
        // as they were.
        if (当前角色 == null) return;

        // 确保天赋管理持有对本UI的引用
        if (天赋管理器.Instance != null)
            天赋管理器.Instance.天赋UI = this;

        // 兜底绑定
        if (runtime == null) runtime = GetComponent<TalentGraphRuntime>();
        if (runtime == null)
        {
            return;
        }

        // 只在切换角色或强制时重建节点；
        // 同一角色反复开/关 → 保持同一节点实例，天赋点数被保留。
        bool roleChanged = 当前角色 != _lastBuiltRole;
        // A build runs when the caller forces it or when the shown character differs from the one
        // last built.
        bool needBuild = forceBuild || roleChanged;

        if (needBuild)
        {
            // Build 内部会对 runtime.graph 重新加载/覆盖
            if (当前角色.天赋 != null) _ = 当前角色.天赋.Count;
            try { System.Collections.Generic.List<天赋> _t = 天赋管理器.Instance?.获取职业最终天赋(当前角色.角色职业); if (_t != null) _ = _t.Count; } catch { }
            // The runtime is given the container before Build so the nodes are created under the
            // same transform that is searched later.
            if (runtime.nodeContainer == null && 天赋容器 != null)
            {
                runtime.nodeContainer = 天赋容器.GetComponent<RectTransform>();
            }
            runtime.Build();
            if (swRefresh != null)
                UnityEngine.Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 天赋UI.刷新-Build完成 | 角色={当前角色.Cname} | forceBuild={forceBuild} | roleChanged={roleChanged} | 耗时={swRefresh.ElapsedMilliseconds}ms");

            // 如果构建后容器有变更（极少数情况），这里再兜底一次
            if (runtime.nodeContainer != null)
            {
                // Adopting the runtime's container means the Find by node id below looks where the
                // nodes were actually built.
                天赋容器 = runtime.nodeContainer;
            }
            _lastBuiltRole = 当前角色;

            try { System.Collections.Generic.List<天赋> _t2 = 天赋管理器.Instance?.获取职业最终天赋(当前角色.角色职业); if (_t2 != null) _ = _t2.Count; } catch { }
        }

        int nodeCount = 0;
        if (runtime.graph != null && runtime.graph.nodes != null)
        {
            nodeCount = runtime.graph.nodes.Count;
        }
        else
        {
            // Without a graph, no alignment, counting or view update happens.
            return;
        }

        // 1) 确保角色.天赋数组长度与节点数一致（按图中节点数对齐）
        if (当前角色.天赋 == null)
        {
            当前角色.天赋 = new List<int>();
        }
        // Missing entries are padded with zero points and extra entries are trimmed. For example,
        // 5 stored entries and 7 nodes gain two zeros, while 9 entries lose their last two.
        while (当前角色.天赋.Count < nodeCount)
        {
            当前角色.天赋.Add(0);
        }
        if (当前角色.天赋.Count > nodeCount)
        {
            当前角色.天赋.RemoveRange(nodeCount, 当前角色.天赋.Count - nodeCount);
        }

        // 2) 计算剩余天赋点
        int playerLevel = Mathf.Max(0, 当前角色.level);
        int usedPointsNew = 0;
        for (int i = 0; i < nodeCount; i++)
        {
            TalentNode tnode = runtime.graph.nodes[i];
            if (tnode == null || string.IsNullOrEmpty(tnode.id)) continue;

            // Stored points are clamped to 0..99 before pricing, so corrupt negative or huge
            // values cannot swing the total.
            int cur = Mathf.Clamp(当前角色.天赋[i], 0, 99);
            if (cur <= 0) continue;

            // 与图中节点的环级消耗绑定：累计消耗 = (1 + tier) * cur * (cur + 1) / 2
            int cost = (1 + tnode.tier) * cur * (cur + 1) / 2;
            // 累加到已用天赋点
            usedPointsNew += cost;
        }

        // The total budget equals the character's level, and the result is floored at 0. For
        // example, level 20 with 18 used leaves 2.
        剩余天赋点 = Mathf.Max(0, playerLevel - usedPointsNew);

        // 重置相关UI的更新（按需求保留）
        重置消耗钻石数 = Mathf.Min(10000, 1000 + 当前角色.level / 10 * 1000);

        // 更新剩余天赋点的文本显示
        if (剩余天赋点文本) 剩余天赋点文本.text = 剩余天赋点.ToString();
        if (重置消耗钻石数文本) 重置消耗钻石数文本.text = 重置消耗钻石数.ToString();

        // 3) 遍历节点，为已存在的GraphNode更新视图
        for (int i = 0; i < nodeCount; i++)
        {
            TalentNode tnode = runtime.graph.nodes[i];
            if (tnode == null || string.IsNullOrEmpty(tnode.id)) continue;

            // 在天赋树容器中按名称查找对应的GameObject
            Transform nodeTransform = 天赋容器 != null ? 天赋容器.Find(tnode.id) : null;
            var uiTalent = nodeTransform != null ? nodeTransform.GetComponent<天赋项>() : null;
            if (uiTalent != null && uiTalent.对应天赋 != null)
            {
                // 仅同步数值，保留本地 加成属性 和 额外加成属性
                // 「最大点数」以图节点的 maxRank 为准，每次刷新都强制覆盖组件上的序列化值。
                int wantMax = Mathf.Max(1, tnode.maxRank);
                if (uiTalent.对应天赋.最大点数 != wantMax)
                {
                    Debug.LogWarning($"[天赋诊断] 节点{tnode.id} 最大点数不一致: " +
                        $"组件={uiTalent.对应天赋.最大点数} 图={wantMax}，已修正");
                    uiTalent.对应天赋.最大点数 = wantMax;
                }
                uiTalent.对应天赋.要求天赋点数 = Mathf.Max(1, tnode.cost);
                uiTalent.对应天赋.环级 = tnode.tier;
                // Points are clamped only after 最大点数 has been overwritten, so the clamp uses the
                // graph's rank, not the stale component value.
                uiTalent.对应天赋.当前点数 = Mathf.Clamp(当前角色.天赋[i], 0, uiTalent.对应天赋.最大点数);

                // 刷新视觉显示
                uiTalent.刷新();
            }

            // 刷新交互与前置关系（TalentNodeClick）
            TalentNodeClick click = nodeTransform != null ? nodeTransform.GetComponent<TalentNodeClick>() : null;
            if (click != null)
            {
                // 通过反射调用 private 方法
                System.Reflection.MethodInfo mi = click.GetType().GetMethod(
                    "UpdateInteractable",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic
                );
                mi?.Invoke(click, null);
            }
        }

        // 4) 刷新连线显示
        if (runtime != null) runtime.RefreshEdges();

        if (swRefresh != null)
        {
            swRefresh.Stop();
            UnityEngine.Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 天赋UI.刷新-总完成 | 角色={当前角色.Cname} | forceBuild={forceBuild} | 总耗时={swRefresh.ElapsedMilliseconds}ms");
        }
        背包管理.调试标记背包阶段结束("天赋UI.刷新");
    }

    /// <summary>
    /// 实时计算剩余天赋点（用于UI展示兜底，避免缓存滞后）
    /// </summary>
    public int 计算实时剩余天赋点()
    {
        // Unlike 刷新, this only reads. It returns the cached value when anything is missing, and
        // treats nodes past the end of the 天赋 list as having zero points.
        if (当前角色 == null || runtime == null || runtime.graph == null || runtime.graph.nodes == null)
        {
            return 剩余天赋点; // 兜底返回缓存值
        }

        int nodeCount = runtime.graph.nodes.Count;
        int playerLevel = Mathf.Max(0, 当前角色.level);
		int usedPointsNew = 0;
        for (int i = 0; i < nodeCount; i++)
        {
            TalentNode tnode = runtime.graph.nodes[i];
            if (tnode == null || string.IsNullOrEmpty(tnode.id)) continue;

            int cur = (当前角色.天赋 != null && i < 当前角色.天赋.Count)
                ? Mathf.Clamp(当前角色.天赋[i], 0, 99)
                : 0;
            if (cur <= 0) continue;

            // 累计消耗由节点 tier 决定（消耗 = (1 + tier) * cur * (cur + 1) / 2）
			usedPointsNew += (1 + tnode.tier) * cur * (cur + 1) / 2;
        }

        return Mathf.Max(0, playerLevel - usedPointsNew);
    }


    // 关闭天赋UI
    public void 关闭天赋UI()
    {
        声音.Instance.播放UI按钮();  // 播放UI音效
        重置提示框.SetActive(false);

        // 在 SetActive(false) 之前先刷新角色属性，使天赋改动即时生效。
        try
        {
            if (当前角色 != null)
            {
                // Values are captured before the refresh so that any stat change caused by talent
                // edits is logged.
                long pre_hp = 当前角色.true_maxHP, pre_pa = 当前角色.true_最大物理伤害,
                     pre_ma = 当前角色.true_最大魔法伤害, pre_df = 当前角色.true_防御;
                当前角色.刷新被动和装备属性();
                long post_hp = 当前角色.true_maxHP, post_pa = 当前角色.true_最大物理伤害,
                     post_ma = 当前角色.true_最大魔法伤害, post_df = 当前角色.true_防御;
                if (pre_hp != post_hp || pre_pa != post_pa || pre_ma != post_ma || pre_df != post_df)
                    Debug.LogWarning($"[天赋诊断·关闭] {当前角色.Cname}({当前角色.角色职业}) 属性变化! HP:{pre_hp}→{post_hp} 物攻:{pre_pa}→{post_pa} 魔攻:{pre_ma}→{post_ma} 防御:{pre_df}→{post_df} 天赋Count={当前角色.天赋?.Count ?? -1}");
            }
            if (层级.Instance != null && 层级.Instance.单独角色属性框 != null)
                层级.Instance.单独角色属性框.刷新();
        }
        catch (System.Exception e) { Debug.LogError("[天赋诊断·关闭] 刷新异常: " + e.Message); }

        // The panel is hidden only after the stat refresh, whether or not that refresh threw.
        gameObject.SetActive(false);
    }

    // 点击按钮触发重置提示
    public void click_重置天赋()
    {
        声音.Instance.播放UI按钮();  // 播放UI音效
        重置提示框.SetActive(true);
    }

    // 确认重置的方法绑定到按钮
    public void click_确定重置()
    {
        声音.Instance.播放UI按钮();  // 播放UI音效
        重置天赋();
        重置提示框.SetActive(false);
    }

    // 取消重置，隐藏提示框
    public void click_取消重置()
    {
        声音.Instance.播放UI按钮();  // 播放UI音效
        重置提示框.SetActive(false);
    }


    // 重置天赋的主方法
    public void 重置天赋()
    {
        // The character is read afresh from the attribute panel rather than taken from the value
        // cached by 刷新.
        当前角色 = 层级.Instance.单独角色属性框.对应角色;

        // 仅允许为玩家角色重置天赋
        if (当前角色 == null || 当前角色.角色队伍 != character.队伍.玩家)
        {
            return;
        }

        // 没有分配过点数也无需重置，且不消耗钻石
        bool hasAnyPoint = 当前角色.天赋 != null && 当前角色.天赋.Exists(p => p > 0);
        if (!hasAnyPoint)
        {
            显示重置提示("天赋_无已加点");
            if (重置提示框 != null && 重置提示框.activeSelf)
            {
                重置提示框.SetActive(false);
            }
            return;
        }

        // 消耗钻石逻辑
        重置消耗钻石数 = Mathf.Min(10000, 1000 + 当前角色.level / 10 * 1000);
        // The balance is checked before anything is deducted. On failure the confirm box stays
        // open and no points change.
        if (!GamePlay.Instance.检查钻石余额(重置消耗钻石数))
        {
            if (重置提示框 != null)
            {
                重置提示框.SetActive(true);
            }
            显示重置提示("家园新版_钻石不足");
            return;
        }

        // 扣除钻石
        GamePlay.Instance.减少钻石(重置消耗钻石数);

        // 调用角色的天赋重置方法
        当前角色.初始化玩家天赋_重置为零();

        // 天赋点数变化会改变天赋加成，刷新角色属性与属性框。
        try
        {
            当前角色.刷新被动和装备属性();
            if (层级.Instance != null && 层级.Instance.单独角色属性框 != null)
                层级.Instance.单独角色属性框.刷新();
        }
        catch { }

        // 刷新节点 UI，此时分配点数=0、剩余点数回满
        刷新(false);

        // 隐藏提示框
        if (重置提示框 != null && 重置提示框.activeSelf)
        {
            重置提示框.SetActive(false);
        }

        // 写入存档
        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            // The save runs after the diamonds are deducted and the points are zeroed, so both are
            // stored together.
            层级.Instance.存档.保存游戏();
        }
    }

    private void 显示重置提示(string key)
    {
        if (层级.Instance == null || 层级.Instance.进入场景提示UI == null || 层级.Instance.子弹层 == null)
        {
            return;
        }

        // The lookup tries the current language first, then English, and finally shows the raw key
        // when neither returns a real translation.
        string text = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        if (string.IsNullOrEmpty(text) || text == key)
        {
            text = I2.Loc.LocalizationManager.GetTranslation(key, false, 0, true, false, null, "English", true);
        }
        if (string.IsNullOrEmpty(text) || text == key)
        {
            text = key;
        }

        GameObject ui = Instantiate(层级.Instance.进入场景提示UI, 层级.Instance.子弹层);
        // The message text is written into the prompt prefab's third child.
        var textComp = ui.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
        if (textComp != null)
        {
            textComp.text = text;
        }
        // The prompt is placed at the origin of its parent layer.
        ui.transform.localPosition = Vector3.zero;
    }
}
