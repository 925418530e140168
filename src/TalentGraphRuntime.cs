/*
 * Lays out a talent graph as UI nodes inside a masked pan-and-zoom view, draws lines between them,
 * and publishes the built graph in static fields so unlock checks can run from anywhere.
 * TryResolveContainers runs on enable and again at the start of Build to find or create the mask,
 * content and edge-layer transforms. Build then chooses a graph from the current character's
 * career, spawns one prefab per valid node, fills its `天赋` component from the node data, and fills
 * ActiveGraph, ActiveEdges, ActiveIndex and ActiveAdj. RefreshEdges redraws lines from what the
 * last Build cached, so Build must run first. IsIndexUnlocked reads only those static fields plus
 * a point list passed in by the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The object hierarchy it works with is maskContainer (clips, takes pointer input, carries
/// PanZoomView), then a stretched Content child used as nodeContainer, then an EdgeLayer kept as
/// Content's first child with the spawned node objects after it.
/// </summary>
public class TalentGraphRuntime : MonoBehaviour
{
    /// <summary>
    /// Set by Build to the graph it last laid out. It is static, so every instance shares it and
    /// the most recent Build wins. IsIndexUnlocked treats null here as everything being unlocked.
    /// </summary>
    public static TalentGraph ActiveGraph;
    [Header("Graph Source")]
    public TalentGraph graph;
    /// <summary>
    /// When true, Build ignores whatever graph is assigned and loads the asset for the current
    /// character's career. It returns without building if there is no character or no asset for
    /// that career.
    /// </summary>
    public bool autoLoadByCareer = true;
    [Header("UI Targets")]
    public RectTransform nodeContainer;
    public GameObject nodePrefab;
    public Transform edgeLayer;
    public RectTransform maskContainer;
    [Header("Edge Render")]
    public GameObject linePrefab;
    /// <summary>
    /// Build resets lineColor, lineColorActive and lineThickness to these same literals on every
    /// run, so inspector edits to them do not survive a Build.
    /// </summary>
    public Color lineColor = new Color(0f, 0f, 0f, 0.7f);
    public Color lineColorActive = new Color(1f, 0.78f, 0.2f, 0.9f);
    public float lineThickness = 10f;
    [Header("Visual Effects")]
    public Material glowLineMaterial;
    public Material glowNodeMaterial;
    public bool enableGlowEffect = true;
    public bool enableAnimations = true;

    /// <summary>
    /// Maps node id to the GameObject spawned for it in the current build. RenderEdges looks up
    /// both ends of each edge here. With duplicate ids both objects are spawned, but only the later
    /// one is kept here.
    /// </summary>
    private readonly Dictionary<string, GameObject> _idToObj = new Dictionary<string, GameObject>();
    private readonly List<GameObject> _edgePool = new List<GameObject>();
    /// <summary>
    /// Edges of the last built graph whose from and to ids both name a valid node.
    /// </summary>
    public static List<Edge> ActiveEdges = new List<Edge>();
    /// <summary>
    /// Node id to that node's position in graph.nodes, not in the filtered list. Null or id-less
    /// entries therefore leave gaps in the numbering.
    /// </summary>
    public static Dictionary<string, int> ActiveIndex = new Dictionary<string, int>();
    /// <summary>
    /// Adjacency keyed by the same graph.nodes positions as ActiveIndex. A two-way edge is listed
    /// under both ends; a oneWay edge only under its from node.
    /// </summary>
    public static Dictionary<int, List<int>> ActiveAdj = new Dictionary<int, List<int>>();
    /// <summary>
    /// Position in graph.nodes of the first node whose id contains "_meditation", or -1 if there is
    /// none. When nothing is learned, IsIndexUnlocked opens only this node.
    /// </summary>
    public static int ActiveMeditationIndex = -1;
    /// <summary>
    /// Inputs RefreshEdges passes back into RenderEdges. They are set at the end of each successful
    /// Build; the 64 default matches Build's fallback unit.
    /// </summary>
    private List<TalentNode> _validNodesCache = new List<TalentNode>();
    private float _unitCache = 64f;

    void OnEnable()
    {
        // Resolving here means the mask, clipping and PanZoomView setup exist before the first
        // Build.
        TryResolveContainers();
    }

    /// <summary>
    /// Can be called repeatedly: each step looks for an existing object or component before
    /// creating one. It only adds or re-parents objects and never destroys any.
    /// </summary>
    private void TryResolveContainers()
    {
        if (maskContainer == null)
        {
            // A direct child with this exact name is tried first, then the scroll-view path below;
            // the first one found becomes the mask.
            Transform t = transform.Find("天赋容器");
            if (t != null)
            {
                maskContainer = t.GetComponent<RectTransform>();
                if (maskContainer == null) { maskContainer = t.gameObject.AddComponent<RectTransform>(); }
            }
        }
        if (maskContainer == null)
        {
            Transform t = transform.Find("Scroll View/Viewport/Content/NodeCanvas");
            if (t != null)
            {
                maskContainer = t.GetComponent<RectTransform>();
                if (maskContainer == null) { maskContainer = t.gameObject.AddComponent<RectTransform>(); }
            }
        }

        if (maskContainer != null)
        {
            // Content is created stretched over the mask with zero offsets, so it starts exactly
            // the size of the visible area.
            Transform contentT = maskContainer.Find("Content");
            if (contentT == null)
            {
                var go = new GameObject("Content");
                var rt = go.AddComponent<RectTransform>();
                rt.SetParent(maskContainer, false);
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
                contentT = rt;
            }
            RectTransform contentRt = contentT.GetComponent<RectTransform>();
            if (contentRt == null) { contentRt = contentT.gameObject.AddComponent<RectTransform>(); }
            // nodeContainer is replaced by Content unless it is already assigned, is not the mask
            // itself, and sits directly under Content.
            if (nodeContainer == null || nodeContainer == maskContainer || nodeContainer.parent != contentRt) { nodeContainer = contentRt; }
            // Stretching with a centred pivot and zero size delta makes node anchoredPositions
            // measure from the mask's centre. Build's centring offset relies on this.
            nodeContainer.anchorMin = Vector2.zero;
            nodeContainer.anchorMax = Vector2.one;
            nodeContainer.pivot = new Vector2(0.5f, 0.5f);
            nodeContainer.anchoredPosition = Vector2.zero;
            nodeContainer.sizeDelta = Vector2.zero;

            // Walks backward because each SetParent removes a child from maskContainer and shifts
            // the indices after it. Everything else under the mask moves into the node container,
            // so it pans and zooms with the nodes.
            for (int i = maskContainer.childCount - 1; i >= 0; i--)
            {
                var child = maskContainer.GetChild(i);
                if (child == nodeContainer) continue;
                child.SetParent(nodeContainer, false);
            }
        }

        if (edgeLayer == null && nodeContainer != null)
        {
            // An existing child named EdgeLayer is reused, so repeated calls do not stack extra
            // line layers.
            Transform existingEdge = nodeContainer.Find("EdgeLayer");
            if (existingEdge != null) { edgeLayer = existingEdge; }
            else
            {
                var lineLayerGo = new GameObject("EdgeLayer");
                var rt = lineLayerGo.AddComponent<RectTransform>();
                rt.SetParent(nodeContainer, false);
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
                edgeLayer = rt;
            }
        }

        if (edgeLayer != null)
        {
            // Only a RectTransform edge layer is re-stretched; a plain Transform is used as found.
            var lineRt = edgeLayer as RectTransform;
            if (lineRt != null)
            {
                lineRt.anchorMin = Vector2.zero;
                lineRt.anchorMax = Vector2.one;
                lineRt.offsetMin = Vector2.zero;
                lineRt.offsetMax = Vector2.zero;
                lineRt.localScale = Vector3.one;
                lineRt.anchoredPosition = Vector2.zero;
            }
            // UI elements earlier in sibling order draw first, so keeping the edge layer first
            // puts every line behind the nodes.
            edgeLayer.SetAsFirstSibling();
        }

        if (nodePrefab == null && 天赋管理器.Instance != null)
        {
            // Falls back to the manager's `天赋项` prefab; Build returns early if no prefab is found
            // by either route.
            nodePrefab = 天赋管理器.Instance.天赋项;
        }

        ScrollRect sr = GetComponentInChildren<ScrollRect>();
        // Any ScrollRect under this object and any GridLayoutGroup on the mask are turned off.
        // Content position is then set only by Build and PanZoomView, and node positions only by
        // Build.
        if (sr != null) { sr.enabled = false; }

        if (maskContainer != null)
        {
            var grid = maskContainer.GetComponent<GridLayoutGroup>();
            if (grid != null) { grid.enabled = false; }
            var maskImg = maskContainer.GetComponent<Image>();
            // A fully transparent Image with raycastTarget on makes the whole mask rectangle
            // receive pointer events, even between nodes. RectMask2D clips nodes and lines to that
            // rectangle.
            if (maskImg == null) { maskImg = maskContainer.gameObject.AddComponent<Image>(); }
            maskImg.color = new Color(0f, 0f, 0f, 0f);
            maskImg.raycastTarget = true;
            if (maskContainer.GetComponent<RectMask2D>() == null) { maskContainer.gameObject.AddComponent<RectMask2D>(); }
        }

        if (maskContainer != null)
        {
            // PanZoomView on the mask moves nodeContainer. A PanZoomView left on the node
            // container itself is disabled, so only one component drives it.
            var mapView = maskContainer.GetComponent<PanZoomView>();
            if (mapView == null) { mapView = maskContainer.gameObject.AddComponent<PanZoomView>(); }
            mapView.target = nodeContainer;
        }

        if (nodeContainer != null && nodeContainer != maskContainer)
        {
            var oldView = nodeContainer.GetComponent<PanZoomView>();
            if (oldView != null) { oldView.enabled = false; }
        }
        // With no prefab assigned, a plain Image strip is built at runtime: 100 units long,
        // lineThickness high, not a raycast target. RenderEdges resizes each copy to its edge.
        if (linePrefab == null)
        {
            var lineGo = new GameObject("LinePrefab");
            var rt = lineGo.AddComponent<RectTransform>();
            var img = lineGo.AddComponent<Image>();
            img.color = lineColor;
            img.raycastTarget = false;
            rt.sizeDelta = new Vector2(100f, lineThickness);
            linePrefab = lineGo;
        }
    }

    /// <summary>
    /// Rebuilds the whole tree: chooses a graph, destroys old node objects, spawns and centres new
    /// ones, fills their talent data, publishes the static lookup tables, then starts VFX and the
    /// appear animation. It does not draw edges; call RefreshEdges afterwards.
    /// </summary>
    public void Build()
    {
        TryResolveContainers();

        lineColor = new Color(0f, 0f, 0f, 0.7f);
        lineColorActive = new Color(1f, 0.78f, 0.2f, 0.9f);
        lineThickness = 10f;

        天赋UI ui = 天赋管理器.Instance != null ? 天赋管理器.Instance.天赋UI : null;
        character curChar = ui != null ? ui.当前角色 : null;
        // In auto mode a missing character or missing career asset clears graph and returns. The
        // statics from any previous Build are left as they were.
        if (autoLoadByCareer)
        {
            if (curChar == null) { graph = null; return; }
            TalentGraph autoGraph = LoadGraphByCareer(curChar.角色职业);
            if (autoGraph != null) { graph = autoGraph; }
            else { graph = null; return; }
        }

        // Even with auto mode off, an assigned graph whose career differs from the current
        // character's is swapped for that career's asset, or cleared if there is none.
        if (curChar != null && graph != null && graph.career != curChar.角色职业)
        {
            TalentGraph wantGraph = LoadGraphByCareer(curChar.角色职业);
            if (wantGraph != null) { graph = wantGraph; }
            else { graph = null; return; }
        }

        // An empty or missing graph gets one more try from the career asset before Build gives up.
        if (graph == null || graph.nodes == null || graph.nodes.Count == 0)
        {
            if (curChar != null)
            {
                var fallback = LoadGraphByCareer(curChar.角色职业);
                if (fallback != null)
                {
                    graph = fallback;
                }
            }
        }

        if (graph == null || graph.nodes == null || graph.nodes.Count == 0) { return; }
        // Returning here also skips updating the statics, so IsIndexUnlocked keeps using the
        // previous build's graph.
        if (graph == null || nodeContainer == null || nodePrefab == null) { return; }

        // validNodes drops null and id-less entries, while orderIndex keeps each survivor's
        // original position. For nodes [A, null, B], A maps to 0 and B to 2. This numbering keys
        // ActiveIndex, ActiveAdj, the click handlers and the list sent to the manager.
        List<TalentNode> validNodes = new List<TalentNode>();
        Dictionary<string, int> orderIndex = new Dictionary<string, int>();
        for (int i = 0; i < graph.nodes.Count; i++)
        {
            var n = graph.nodes[i];
            if (n == null || string.IsNullOrEmpty(n.id)) continue;
            validNodes.Add(n);
            orderIndex[n.id] = i;
        }

        if (nodeContainer != null)
        {
            // Destroys every child except the edge layer. DestroyImmediate removes them within
            // this call, so the later childCount and Find results already exclude them. Old lines
            // inside EdgeLayer stay until RenderEdges clears them.
            for (int i = nodeContainer.childCount - 1; i >= 0; i--)
            {
                var child = nodeContainer.GetChild(i);
                if (edgeLayer != null && child == edgeLayer) continue;
                if (child.name == "EdgeLayer") continue;
                UnityEngine.Object.DestroyImmediate(child.gameObject);
            }

            // Recreates the edge layer if the earlier resolution left none, or left one that is
            // not directly under the node container.
            if (edgeLayer == null || edgeLayer.parent != nodeContainer)
            {
                var EdgeLayerGo = new GameObject("EdgeLayer");
                var rt = EdgeLayerGo.AddComponent<RectTransform>();
                rt.SetParent(nodeContainer, false);
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
                edgeLayer = rt;
            }
            edgeLayer.SetAsFirstSibling();
        }

        _idToObj.Clear();
        // A unit of zero or less falls back to 64 layout units per graph coordinate step.
        float unit = graph.unit <= 0 ? 64f : graph.unit;
        Vector2 minC = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 maxC = new Vector2(float.MinValue, float.MinValue);

        var spawned = new List<(TalentNode node, GameObject go, Vector2 pos)>();
        var skippedNodes = new List<string>();
        // The first pass spawns objects and collects each position and the bounding box. Placement
        // waits for the second pass because the centring offset needs the full bounds.
        foreach (var node in validNodes)
        {
            if (node == null || string.IsNullOrEmpty(node.id)) continue;
            GameObject go = Instantiate(nodePrefab, nodeContainer);
            go.name = node.id;
            // Prefab instances are forced active, so a prefab saved inactive still shows.
            if (!go.activeSelf) { go.SetActive(true); }
            Vector2 anchor = node.coord * unit;
            minC = Vector2.Min(minC, anchor);
            maxC = Vector2.Max(maxC, anchor);
            spawned.Add((node, go, anchor));
        }

        // The bounding-box centre is subtracted from every node so the graph is centred on the
        // container. With unit 64 and coords (0,0) and (2,-1), anchors are (0,0) and (128,-64),
        // the offset is (64,-32), and the nodes land at (-64,32) and (64,-32).
        Vector2 offset = (minC + maxC) * 0.5f;
        foreach (var tup in spawned)
        {
            var node = tup.node;
            var go = tup.go;
            Vector2 anchored = tup.pos - offset;
            var rt = go.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = anchored;
            }

            {
                // Each node gets a LineAnchor. If it has no anchor yet, a child named "Anchor" is
                // used; GetNodeAnchorLocal then offsets line endpoints by that child's position.
                var anchor = go.GetComponent<LineAnchor>();
                if (anchor == null) { anchor = go.AddComponent<LineAnchor>(); }
                if (anchor.anchor == null)
                {
                    var child = go.transform.Find("Anchor");
                    if (child != null) { anchor.anchor = child.GetComponent<RectTransform>(); }
                }
            }

            // Only prefabs carrying `天赋项` get talent data, a click handler and a refresh. Any
            // other prefab is only positioned and registered in _idToObj.
            var talentItem = go.GetComponent<天赋项>();
            if (talentItem != null)
            {
                天赋 标准天赋 = go.GetComponent<天赋>();
                if (标准天赋 == null) { 标准天赋 = go.AddComponent<天赋>(); }

                标准天赋.天赋名称 = node.id;
                // Points always start at 0 here; saved points reach these objects through the
                // manager call after the loop.
                标准天赋.当前点数 = 0;
                // maxRank and cost are raised to at least 1, so a node authored with 0 for either
                // becomes 1.
                标准天赋.最大点数 = Mathf.Max(1, node.maxRank);
                标准天赋.要求天赋点数 = Mathf.Max(1, node.cost);
                标准天赋.环级 = node.tier;
                标准天赋.等级要求 = 0;
                标准天赋.对应技能名 = node.skillName;
                // A Skill node without skillName uses its title key as the skill name, which is
                // also the second name tried in the icon search below.
                if (string.IsNullOrEmpty(标准天赋.对应技能名) && node.type == TalentNodeType.Skill)
                {
                    标准天赋.对应技能名 = node.titleLocKey;
                }
                标准天赋.标题本地化Key = node.titleLocKey;
                标准天赋.天赋描述 = node.descLocKey;

                // Icon fallback order: the node's own icon, the icon for its first mod's stat, for
                // Skill nodes a skill whose name matches skillName or titleLocKey, then
                // "TalentIcons/magic_damage". Only when all of these fail is the node recorded in
                // skippedNodes.
                if (node.icon != null)
                {
                    标准天赋.图标 = node.icon;
                }
                else
                {
                    Sprite statIcon = 获取属性图标(node.mods != null && node.mods.Length > 0 ? node.mods[0].stat : StatType.None);
                    if (statIcon != null)
                    {
                        标准天赋.图标 = statIcon;
                    }
                    else
                    {
                        Sprite skillIcon = null;
                        if (node.type == TalentNodeType.Skill
                            && 层级.Instance != null && 层级.Instance.技能管理器 != null)
                        {
                            string[] nameCandidates = new string[] { node.skillName, node.titleLocKey };
                            foreach (var candidate in nameCandidates)
                            {
                                if (string.IsNullOrEmpty(candidate)) continue;
                                skillIcon = 查找技能图标(层级.Instance.技能管理器, candidate);
                                if (skillIcon != null) break;
                            }
                        }
                        if (skillIcon != null)
                        {
                            标准天赋.图标 = skillIcon;
                        }
                        else
                        {
                            Sprite fallbackIcon = Resources.Load<Sprite>("TalentIcons/magic_damage");
                            if (fallbackIcon != null)
                                标准天赋.图标 = fallbackIcon;
                            else
                                skippedNodes.Add(graph.name + ":" + node.id + " 缺少icon且所有兜底失败");
                        }
                    }
                }
                // Skill nodes become `技能加成` and every other type, Keystone included, becomes
                // `属性加成`. MapStatModToTalent below can set 类型 again from the first mod.
                标准天赋.类型 = node.type == TalentNodeType.Attribute ? 天赋.天赋类型.属性加成 : (node.type == TalentNodeType.Skill ? 天赋.天赋类型.技能加成 : 天赋.天赋类型.属性加成);

                // The first mod fills the main bonus fields and the second fills the 额外 fields. A
                // third mod onward is not read. A node without mods keeps its defaults and is
                // noted in skippedNodes.
                if (node.mods != null && node.mods.Length > 0)
                {
                    MapStatModToTalent(node.mods[0], 标准天赋);
                    if (node.mods.Length > 1)
                    {
                        MapStatModToTalentExtra(node.mods[1], 标准天赋);
                    }
                }
                else
                {
                    skippedNodes.Add(graph.name + ":" + node.id + " 缺少 mods");
                }

                talentItem.对应天赋 = 标准天赋;

                var clickComp = go.GetComponent<TalentNodeClick>();
                if (clickComp == null) { clickComp = go.AddComponent<TalentNodeClick>(); }
                // Every valid node was put in orderIndex together with validNodes, so this lookup
                // succeeds and idx is the graph.nodes position, the same key used in ActiveIndex
                // and ActiveAdj.
                int idx = orderIndex.TryGetValue(node.id, out int oi) ? oi : _idToObj.Count;
                clickComp.Init(talentItem, idx);

                // The learn button starts hidden. 刷新 is wrapped so that an exception on one node
                // is logged and the remaining nodes are still built.
                if (talentItem.学习按钮 != null) { talentItem.学习按钮.SetActive(false); }
                try { talentItem.刷新(); }
                catch (Exception ex) { Debug.LogError($"[天赋Build] 节点{node.id}刷新异常: {ex.Message}"); }
            }

            _idToObj[node.id] = go;
        }

        if (nodeContainer != null)
        {
            // Resets any zoom left from before. It also shifts the container down by 0.8 of the
            // top half-height: if maxC.y is 0 and offset.y is -32, tiledH is 32 and the y position
            // becomes -25.6.
            nodeContainer.localScale = Vector3.one;
            float tiledH = maxC.y - offset.y;
            nodeContainer.anchoredPosition = new Vector2(0f, -tiledH * 0.8f);
        }

        ActiveGraph = graph;
        // The statics are published only after every node object exists, so the tables always
        // describe what is on screen.
        ActiveEdges = BuildFilteredEdges(graph.edges, validNodes);
        ActiveMeditationIndex = FindMeditationIndex(graph);
        ActiveIndex.Clear();
        ActiveAdj.Clear();
        // Every valid position gets an empty neighbour list first, so the ActiveAdj lookups below
        // never miss for an id found in ActiveIndex.
        foreach (var n in validNodes)
        {
            int idx = orderIndex.TryGetValue(n.id, out int oi) ? oi : 0;
            ActiveIndex[n.id] = idx;
            ActiveAdj[idx] = new List<int>();
        }
        // An edge from 0 to 2 adds 2 under key 0 and, unless oneWay, 0 under key 2. A duplicated
        // edge adds the neighbour twice.
        foreach (var e in ActiveEdges)
        {
            if (ActiveIndex.TryGetValue(e.from, out int fi) && ActiveIndex.TryGetValue(e.to, out int ti))
            {
                ActiveAdj[fi].Add(ti);
                if (!e.oneWay) ActiveAdj[ti].Add(fi);
            }
        }

        _validNodesCache = validNodes;
        _unitCache = unit;

        // gObjs has one slot per graph.nodes entry, null where a node was skipped, so list
        // position i matches node position i for the manager.
        if (天赋管理器.Instance != null && graph != null)
        {
            var gObjs = new List<天赋>(graph.nodes.Count);
            foreach (var n in graph.nodes)
            {
                if (n != null && !string.IsNullOrEmpty(n.id) && _idToObj.TryGetValue(n.id, out var go))
                    gObjs.Add(go.GetComponent<天赋>());
                else
                    gObjs.Add(null);
            }
            天赋管理器.Instance.应用图形天赋(graph, gObjs);
        }

        // VFX is set up and the appear animation started only after all nodes and tables exist.
        InitializeVFX();

        if (enableAnimations && TalentUIAnimator.Instance != null)
        {
            TalentUIAnimator.Instance.播放节点出现动画(nodeContainer);
        }
    }

    /// <summary>
    /// Reuses or adds a TalentVFXManager on this object, points it at the mask and node container,
    /// and adopts its glow line material when it has one.
    /// </summary>
    private void InitializeVFX()
    {
        var vfxManager = GetComponent<TalentVFXManager>();
        if (vfxManager == null)
        {
            vfxManager = gameObject.AddComponent<TalentVFXManager>();
        }

        vfxManager.Initialize(maskContainer, nodeContainer);

        if (vfxManager.glowLineMaterial != null)
        {
            glowLineMaterial = vfxManager.glowLineMaterial;
        }
    }

    /// <summary>
    /// Redraws lines from the nodes and unit cached by the last Build and the _idToObj map it
    /// filled. Before any Build the cache is empty, so this does nothing.
    /// </summary>
    public void RefreshEdges()
    {
        if (graph == null || _validNodesCache == null || _validNodesCache.Count == 0) return;
        RenderEdges(_unitCache, _validNodesCache);
    }

    /// <summary>
    /// Keeps an edge only if both its from and to ids match a valid node by exact string. Each edge
    /// scans the node list twice, so cost grows with edges times nodes. A null edge list gives an
    /// empty result.
    /// </summary>
    private List<Edge> BuildFilteredEdges(List<Edge> edges, List<TalentNode> validNodes)
    {
        var filtered = new List<Edge>();
        if (edges == null) return filtered;
        foreach (var e in edges)
        {
            if (e == null) continue;
            bool hasFrom = validNodes.Exists(n => n.id == e.from);
            bool hasTo = validNodes.Exists(n => n.id == e.to);
            if (hasFrom && hasTo) filtered.Add(e);
        }
        return filtered;
    }

    /// <summary>
    /// Destroys every existing line under the edge layer and creates one new line per filtered edge
    /// whose two ends were spawned. Colour, material and animation depend on whether either end has
    /// points.
    /// </summary>
    private void RenderEdges(float unit, List<TalentNode> validNodes)
    {
        List<Edge> filteredEdges = BuildFilteredEdges(graph.edges, validNodes);
        // With no edges the old lines are left in place, because the clearing loop below is not
        // reached.
        if (edgeLayer == null || filteredEdges.Count == 0) return;

        if (linePrefab == null)
        {
            var lineGo = new GameObject("LinePrefab");
            var rt = lineGo.AddComponent<RectTransform>();
            var img = lineGo.AddComponent<Image>();
            img.color = lineColor;
            img.raycastTarget = false;
            rt.sizeDelta = new Vector2(100f, lineThickness);
            linePrefab = lineGo;
        }

        // Walks backward because DestroyImmediate shrinks childCount at once.
        for (int i = edgeLayer.childCount - 1; i >= 0; i--)
            UnityEngine.Object.DestroyImmediate(edgeLayer.GetChild(i).gameObject);

        int createdCount = 0;
        var edgeRt = edgeLayer as RectTransform;
        foreach (var e in filteredEdges)
        {
            if (!_idToObj.TryGetValue(e.from, out GameObject go1) || !_idToObj.TryGetValue(e.to, out GameObject go2)) continue;
            
            Vector2 aLocal = GetNodeAnchorLocal(go1, edgeRt);
            Vector2 bLocal = GetNodeAnchorLocal(go2, edgeRt);
            // An edge counts as active when either end has at least one point, not only when both
            // do.
            bool connected = IsEdgeActive(go1, go2);
            Color col = connected ? lineColorActive : lineColor;

            var lineGo = UnityEngine.Object.Instantiate(linePrefab, edgeLayer);
            lineGo.name = $"edge_{e.from}_{e.to}";
            Vector2 delta = bLocal - aLocal;

            // A prefab with UILineRenderer draws in edge-layer space between two endpoints. Any
            // other prefab is treated as an Image strip that is sized, moved and rotated per edge.
            var vectorLine = lineGo.GetComponent<UILineRenderer>();
            if (vectorLine != null)
            {
                var lineRt = lineGo.GetComponent<RectTransform>();
                if (lineRt != null)
                {
                    // The line's rect is stretched over the whole edge layer with no offset, scale
                    // or rotation, so the endpoints passed to SetEndpoints can be used as they are
                    // in edge-layer space.
                    lineRt.anchorMin = Vector2.zero;
                    lineRt.anchorMax = Vector2.one;
                    lineRt.pivot = new Vector2(0.5f, 0.5f);
                    lineRt.offsetMin = Vector2.zero;
                    lineRt.offsetMax = Vector2.zero;
                    lineRt.anchoredPosition = Vector2.zero;
                    lineRt.localScale = Vector3.one;
                    lineRt.localRotation = Quaternion.identity;
                }

                vectorLine.raycastTarget = false;
                vectorLine.thickness = lineThickness;
                vectorLine.caps = lineThickness;
                vectorLine.generateUV = true;

                var vfxManager = TalentVFXManager.Instance;
                // Active and inactive lines are both set to white with a glow multiplier of 5 and
                // differ in material. An inactive line is tinted lineColor only when the VFX
                // manager has no inactive material.
                if (connected && enableGlowEffect)
                {
                    vectorLine.color = Color.white;
                    vectorLine.glowWidthMultiplier = 5f;
                    if (vfxManager != null && vfxManager.glowLineMaterial != null)
                    {
                        vectorLine.material = vfxManager.glowLineMaterial;
                    }
                    else if (glowLineMaterial != null)
                    {
                        vectorLine.material = glowLineMaterial;
                    }
                }
                else
                {
                    vectorLine.color = Color.white;
                    vectorLine.glowWidthMultiplier = 5f;
                    if (vfxManager != null && vfxManager.inactiveLineMaterial != null)
                    {
                        vectorLine.material = vfxManager.inactiveLineMaterial;
                    }
                    else
                    {
                        vectorLine.color = col;
                    }
                }

                vectorLine.SetEndpoints(aLocal, bLocal);
            }
            else
            {
                // The strip is centred between the ends, as long as the distance and rotated to
                // the ends' angle. From (0,0) to (100,100) it is about 141.4 long, centred at
                // (50,50) and turned 45 degrees.
                var rt = lineGo.GetComponent<RectTransform>();
                if (rt != null)
                {
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    rt.pivot = new Vector2(0.5f, 0.5f);
                    rt.sizeDelta = new Vector2(delta.magnitude, lineThickness);
                    rt.anchoredPosition = (aLocal + bLocal) * 0.5f;
                    rt.localScale = Vector3.one;
                    rt.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
                }

                var img = lineGo.GetComponent<Image>();
                if (img != null)
                {
                    img.color = col;
                    img.maskable = true;
                    img.raycastTarget = false;
                    if (connected && enableGlowEffect && glowLineMaterial != null)
                    {
                        img.material = glowLineMaterial;
                    }
                }
            }

            // createdCount counts every line drawn, active or not, so the delay follows drawing
            // order. The fifth line created, for example, gets 4 × 0.05 = 0.2 seconds.
            if (connected && enableAnimations && TalentUIAnimator.Instance != null)
            {
                TalentUIAnimator.Instance.播放连线激活动画(lineGo, createdCount * 0.05f);
            }

            createdCount++;
        }
    }

    /// <summary>
    /// Returns the node's position in the node container's centre-anchored space, plus its anchor
    /// child's anchoredPosition when that child is set and is not the node's own rect. The node's
    /// scale and rotation are not applied. Missing pieces give (0,0).
    /// </summary>
    private static Vector2 GetNodeAnchorLocal(GameObject node, RectTransform edgeRt)
    {
        if (node == null || edgeRt == null) return Vector2.zero;

        var itemRt = node.GetComponent<RectTransform>();
        if (itemRt == null) return Vector2.zero;

        var anchor = node.GetComponent<LineAnchor>();
        if (anchor != null && anchor.anchor != null && anchor.anchor != itemRt)
        {
            Vector2 offset = anchor.anchor.anchoredPosition;
            return itemRt.anchoredPosition + offset;
        }

        return itemRt.anchoredPosition;
    }

    /// <summary>
    /// A node counts as learned when its `天赋` component has more than zero points; no component
    /// means not learned.
    /// </summary>
    private static bool IsNodeLearned(GameObject node)
    {
        var talent = node != null ? node.GetComponent<天赋>() : null;
        return talent != null && talent.当前点数 > 0;
    }

    private static bool IsEdgeActive(GameObject a, GameObject b)
    {
        return IsNodeLearned(a) || IsNodeLearned(b);
    }

    private static List<int> GetCurrentPoints()
    {
        天赋UI ui = 天赋管理器.Instance != null ? 天赋管理器.Instance.天赋UI : null;
        character c = ui != null ? ui.当前角色 : null;
        return (c != null) ? c.天赋 : null;
    }

    /// <summary>
    /// Decides whether the node at a graph.nodes position can take points. With no graph everything
    /// is open. With no learned points only the meditation node is open, or every node if there is
    /// none. Otherwise a node is open if it is partly ranked, or if any neighbour in ActiveAdj has
    /// points.
    /// </summary>
    public static bool IsIndexUnlocked(List<int> points, int index)
    {
        if (ActiveGraph == null) return true;
        int total = ActiveGraph.nodes.Count;
        if (index < 0 || index >= total) return false;
        if (ActiveGraph.nodes != null)
        {
            int gc = ActiveGraph.nodes.Count;
            // The index may be moved down by one when it has no adjacency entry and index-1 does.
            // The range check is then repeated on the adjusted value.
            if (index >= gc && (index - 1) >= 0 && (index - 1) < gc)
            {
                if (ActiveAdj.ContainsKey(index - 1)) index--;
            }
            else if (!ActiveAdj.ContainsKey(index) && (index - 1) >= 0 && ActiveAdj.ContainsKey(index - 1))
            {
                index--;
            }
        }
        if (index < 0 || index >= total) return false;
        // A point list shorter than the node count is handled like one with nothing learned.
        if (points == null || points.Count < total)
        {
            return (ActiveMeditationIndex < 0) || ActiveMeditationIndex >= total || index == ActiveMeditationIndex;
        }
        int sum = 0;
        HashSet<int> openSet = new HashSet<int>();
        // openSet collects every position that has at least one point, and sum totals all points.
        for (int i = 0; i < total; i++)
        {
            int v = (i < points.Count) ? points[i] : 0;
            if (v > 0) { openSet.Add(i); sum += v; }
        }
        if (sum == 0)
        {
            return (ActiveMeditationIndex < 0) || ActiveMeditationIndex >= total || index == ActiveMeditationIndex;
        }
        // A node with some points but below its maxRank stays open. A node already at maxRank
        // falls through to the neighbour check.
        if (index < points.Count && points[index] > 0 && points[index] < ActiveGraph.nodes[index].maxRank) 
        {
            return true;
        }
        // With points [0,3,0] and edges 0–1 and 1–2, index 2 has no points of its own but
        // neighbour 1 is in openSet, so it is open.
        if (ActiveAdj.TryGetValue(index, out var neighbors))
            foreach (var j in neighbors)
                if (openSet.Contains(j)) return true;
        return false;
    }

    /// <summary>
    /// Scans graph.nodes in order and returns the position of the first non-null node whose id
    /// contains "_meditation"; later matches are ignored.
    /// </summary>
    private static int FindMeditationIndex(TalentGraph g)
    {
        if (g == null || g.nodes == null) return -1;
        for (int i = 0; i < g.nodes.Count; i++)
        {
            string id = g.nodes[i] != null ? g.nodes[i].id : null;
            if (!string.IsNullOrEmpty(id) && id.Contains("_meditation")) return i;
        }
        return -1;
    }

    /// <summary>
    /// Copies one mod into the main bonus fields. Stats with a mapped attribute go through SetAttr,
    /// four skill stats through SetSkill, and any other stat sets 加成属性 to 无 and leaves 类型 as Build
    /// set it.
    /// </summary>
    private void MapStatModToTalent(StatMod mod, 天赋 talent)
    {
        if (talent == null || mod == null) return;
        
        float val = mod.value;
        bool isPercent = mod.scale == ModScale.Percent;
        
        // 属性类型映射
        void SetAttr(天赋.天赋加成属性 attr)
        {
            // An attribute mod always forces 类型 to `属性加成`, even on a Skill node.
            talent.加成属性 = attr;
            talent.类型 = 天赋.天赋类型.属性加成;
            // 判断是否应该用百分比模式
            bool shouldBePercent = isPercent || !(
                attr == 天赋.天赋加成属性.技能等级上限 ||
                attr == 天赋.天赋加成属性.防御 ||
                attr == 天赋.天赋加成属性.物理伤害 ||
                attr == 天赋.天赋加成属性.魔法伤害 ||
                attr == 天赋.天赋加成属性.火焰掌握 ||
                attr == 天赋.天赋加成属性.冰霜掌握 ||
                attr == 天赋.天赋加成属性.神圣掌握 ||
                attr == 天赋.天赋加成属性.黑暗掌握 ||
                attr == 天赋.天赋加成属性.雷电掌握 ||
                attr == 天赋.天赋加成属性.毒掌握 ||
                attr == 天赋.天赋加成属性.宠物掌握);
            // Percent mode is used for a Percent mod, or for a flat mod on any attribute outside
            // the listed eleven. A flat Hp mod of 60 therefore becomes percent.
            talent.是百分比 = shouldBePercent;
            
            if (shouldBePercent)
            {
                // A Percent value is divided by 100, so 3 becomes 0.03. A flat value put into
                // percent mode is not used: the node gets 0.02 at 环级 1 or below and 0.01 above.
                talent.加成浮点值 = isPercent ? val / 100f : (talent != null && talent.环级 <= 1 ? 0.02f : 0.01f);
                talent.加成整数值 = 0;
            }
            else
            {
                float convVal = val;
                // Small flat values from above 0 up to 20 are scaled: 防御 by 300 (5 gives 1500),
                // the damage and mastery attributes by 200 (3 gives 600). Values above 20, zero or
                // negative are kept as they are.
                if (!isPercent && convVal > 0f && convVal <= 20f)
                {
                    switch (attr)
                    {
                        case 天赋.天赋加成属性.防御:
                            convVal *= 300f;
                            break;
                        case 天赋.天赋加成属性.物理伤害:
                        case 天赋.天赋加成属性.魔法伤害:
                        case 天赋.天赋加成属性.火焰掌握:
                        case 天赋.天赋加成属性.冰霜掌握:
                        case 天赋.天赋加成属性.神圣掌握:
                        case 天赋.天赋加成属性.黑暗掌握:
                        case 天赋.天赋加成属性.雷电掌握:
                        case 天赋.天赋加成属性.毒掌握:
                        case 天赋.天赋加成属性.宠物掌握:
                            convVal *= 200f;
                            break;
                    }
                }
                // A whole-number result goes into 加成整数值, for example 2.5 × 300 = 750. A fractional
                // result goes into 加成浮点值, and the integer field is left unchanged.
                if (convVal % 1f == 0f) talent.加成整数值 = Mathf.RoundToInt(convVal);
                else talent.加成浮点值 = convVal;
            }
        }

        // 技能类型映射
        void SetSkill(天赋.技能加成类型 type)
        {
            // Skill mods set 类型 to `技能加成` and keep the mod's own percent flag.
            talent.类型 = 天赋.天赋类型.技能加成;
            talent.技能类型 = type;
            talent.是百分比 = isPercent;

            // 特殊 stores the value in the float field (divided by 100 if percent) and zeroes the
            // integer.
            if (type == 天赋.技能加成类型.特殊)
            {
                talent.加成浮点值 = isPercent ? val / 100f : val;
                talent.加成整数值 = 0;
            }
            else if (type == 天赋.技能加成类型.伤害加成 || type == 天赋.技能加成类型.存在时间 || type == 天赋.技能加成类型.消耗)
            {
                talent.加成浮点值 = isPercent ? val / 100f : val;
            }
            else
            {
                talent.加成整数值 = Mathf.RoundToInt(val);
            }
        }

        switch (mod.stat)
        {
            case StatType.Hp: SetAttr(天赋.天赋加成属性.hp); break;
            case StatType.Mp: SetAttr(天赋.天赋加成属性.mp); break;
            case StatType.HpRegen: SetAttr(天赋.天赋加成属性.hp回复); break;
            case StatType.MpRegen: SetAttr(天赋.天赋加成属性.mp回复); break;
            case StatType.MoveSpeed: SetAttr(天赋.天赋加成属性.移动速度); break;
            case StatType.Defense: SetAttr(天赋.天赋加成属性.防御); break;
            case StatType.PhysicalDamage: SetAttr(天赋.天赋加成属性.物理伤害); break;
            case StatType.MagicDamage: SetAttr(天赋.天赋加成属性.魔法伤害); break;
            case StatType.CritChance: SetAttr(天赋.天赋加成属性.暴击概率); break;
            case StatType.CritDamage: SetAttr(天赋.天赋加成属性.暴击伤害); break;
            case StatType.Dodge: SetAttr(天赋.天赋加成属性.闪避率); break;
            case StatType.Fire: SetAttr(天赋.天赋加成属性.火焰掌握); break;
            case StatType.Ice: SetAttr(天赋.天赋加成属性.冰霜掌握); break;
            case StatType.Holy: SetAttr(天赋.天赋加成属性.神圣掌握); break;
            case StatType.Dark: SetAttr(天赋.天赋加成属性.黑暗掌握); break;
            case StatType.Lightning: SetAttr(天赋.天赋加成属性.雷电掌握); break;
            case StatType.Poison: SetAttr(天赋.天赋加成属性.毒掌握); break;
            case StatType.Pet: SetAttr(天赋.天赋加成属性.宠物掌握); break;
            case StatType.Lifesteal: SetAttr(天赋.天赋加成属性.吸血); break;
            case StatType.Thorns: SetAttr(天赋.天赋加成属性.反弹伤害); break;
            case StatType.SkillLevelCap: SetAttr(天赋.天赋加成属性.技能等级上限); break;
            case StatType.CooldownReduction: SetAttr(天赋.天赋加成属性.冷却缩减); break;
            case StatType.ProjectileCount: SetSkill(天赋.技能加成类型.数量); break;
            case StatType.SkillDamage: SetSkill(天赋.技能加成类型.伤害加成); break;
            case StatType.SkillCost: SetSkill(天赋.技能加成类型.消耗); break;
            case StatType.Special: SetSkill(天赋.技能加成类型.特殊); break;
            default: talent.加成属性 = 天赋.天赋加成属性.无; break;
        }
    }

    /// <summary>
    /// Same attribute rules as MapStatModToTalent but written to the 额外 fields, and 类型 is never
    /// changed. Special is stored directly as 无 with the raw value. ProjectileCount, SkillDamage
    /// and SkillCost have no extra mapping and fall to 无.
    /// </summary>
    private void MapStatModToTalentExtra(StatMod mod, 天赋 talent)
    {
        if (talent == null || mod == null) return;
        
        float val = mod.value;
        bool isPercent = mod.scale == ModScale.Percent;
        
        // 属性类型映射 - 写入额外字段
        void SetAttr(天赋.天赋加成属性 attr)
        {
            talent.额外加成属性 = attr;
            bool shouldBePercent = isPercent || !(
                attr == 天赋.天赋加成属性.技能等级上限 ||
                attr == 天赋.天赋加成属性.防御 ||
                attr == 天赋.天赋加成属性.物理伤害 ||
                attr == 天赋.天赋加成属性.魔法伤害 ||
                attr == 天赋.天赋加成属性.火焰掌握 ||
                attr == 天赋.天赋加成属性.冰霜掌握 ||
                attr == 天赋.天赋加成属性.神圣掌握 ||
                attr == 天赋.天赋加成属性.黑暗掌握 ||
                attr == 天赋.天赋加成属性.雷电掌握 ||
                attr == 天赋.天赋加成属性.毒掌握 ||
                attr == 天赋.天赋加成属性.宠物掌握);
            talent.额外是百分比 = shouldBePercent;
            
            if (shouldBePercent)
            {
                talent.额外加成浮点值 = isPercent ? val / 100f : (talent != null && talent.环级 <= 1 ? 0.02f : 0.01f);
                talent.额外加成整数值 = 0;
            }
            else
            {
                float convVal = val;
                if (!isPercent && convVal > 0f && convVal <= 20f)
                {
                    switch (attr)
                    {
                        case 天赋.天赋加成属性.防御:
                            convVal *= 300f;
                            break;
                        case 天赋.天赋加成属性.物理伤害:
                        case 天赋.天赋加成属性.魔法伤害:
                        case 天赋.天赋加成属性.火焰掌握:
                        case 天赋.天赋加成属性.冰霜掌握:
                        case 天赋.天赋加成属性.神圣掌握:
                        case 天赋.天赋加成属性.黑暗掌握:
                        case 天赋.天赋加成属性.雷电掌握:
                        case 天赋.天赋加成属性.毒掌握:
                        case 天赋.天赋加成属性.宠物掌握:
                            convVal *= 200f;
                            break;
                    }
                }
                if (convVal % 1f == 0f) talent.额外加成整数值 = Mathf.RoundToInt(convVal);
                else talent.额外加成浮点值 = convVal;
            }
        }

        switch (mod.stat)
        {
            case StatType.Hp: SetAttr(天赋.天赋加成属性.hp); break;
            case StatType.Mp: SetAttr(天赋.天赋加成属性.mp); break;
            case StatType.HpRegen: SetAttr(天赋.天赋加成属性.hp回复); break;
            case StatType.MpRegen: SetAttr(天赋.天赋加成属性.mp回复); break;
            case StatType.MoveSpeed: SetAttr(天赋.天赋加成属性.移动速度); break;
            case StatType.Defense: SetAttr(天赋.天赋加成属性.防御); break;
            case StatType.PhysicalDamage: SetAttr(天赋.天赋加成属性.物理伤害); break;
            case StatType.MagicDamage: SetAttr(天赋.天赋加成属性.魔法伤害); break;
            case StatType.CritChance: SetAttr(天赋.天赋加成属性.暴击概率); break;
            case StatType.CritDamage: SetAttr(天赋.天赋加成属性.暴击伤害); break;
            case StatType.Dodge: SetAttr(天赋.天赋加成属性.闪避率); break;
            case StatType.Fire: SetAttr(天赋.天赋加成属性.火焰掌握); break;
            case StatType.Ice: SetAttr(天赋.天赋加成属性.冰霜掌握); break;
            case StatType.Holy: SetAttr(天赋.天赋加成属性.神圣掌握); break;
            case StatType.Dark: SetAttr(天赋.天赋加成属性.黑暗掌握); break;
            case StatType.Lightning: SetAttr(天赋.天赋加成属性.雷电掌握); break;
            case StatType.Poison: SetAttr(天赋.天赋加成属性.毒掌握); break;
            case StatType.Pet: SetAttr(天赋.天赋加成属性.宠物掌握); break;
            case StatType.Lifesteal: SetAttr(天赋.天赋加成属性.吸血); break;
            case StatType.Thorns: SetAttr(天赋.天赋加成属性.反弹伤害); break;
            case StatType.SkillLevelCap: SetAttr(天赋.天赋加成属性.技能等级上限); break;
            case StatType.CooldownReduction: SetAttr(天赋.天赋加成属性.冷却缩减); break;
            // A Special second mod keeps its value with 无 as the attribute: percent values are
            // divided by 100, flat values kept, and the integer field is zeroed.
            case StatType.Special:
                talent.额外加成属性 = 天赋.天赋加成属性.无;
                talent.额外是百分比 = isPercent;
                talent.额外加成浮点值 = isPercent ? val / 100f : val;
                talent.额外加成整数值 = 0;
                break;
            default: talent.额外加成属性 = 天赋.天赋加成属性.无; break;
        }
    }

    /// <summary>
    /// Turns a `天赋` back into at most one StatMod. A nonzero float becomes a Percent value times
    /// 100, so 0.03 gives 3. Otherwise the integer is used as Flat. Several skill types collapse to
    /// Special, so they do not map back exactly.
    /// </summary>
    private StatMod[] BuildModsFromTalent(天赋 t)
    {
        if (t == null) return new StatMod[0];
        var list = new List<StatMod>();
        if (t.类型 == 天赋.天赋类型.技能加成)
        {
            StatType stat = StatType.Special;
            switch (t.技能类型)
            {
                case 天赋.技能加成类型.数量: stat = StatType.ProjectileCount; break;
                case 天赋.技能加成类型.伤害加成: stat = StatType.SkillDamage; break;
                case 天赋.技能加成类型.消耗: stat = StatType.SkillCost; break;
                case 天赋.技能加成类型.存在时间: stat = StatType.Special; break;
                case 天赋.技能加成类型.穿透: stat = StatType.Special; break;
                case 天赋.技能加成类型.特殊: stat = StatType.Special; break;
                default: stat = StatType.Special; break;
            }
            // The scale depends only on whether the float is nonzero, not on 是百分比. A talent
            // holding only 加成整数值 always comes out Flat.
            ModScale scale = (t.加成浮点值 != 0f) ? ModScale.Percent : ModScale.Flat;
            float val = t.加成浮点值 != 0f ? t.加成浮点值 * 100f : (float)t.加成整数值;
            list.Add(new StatMod { stat = stat, value = val, scale = scale });
        }
        else
        {
            StatType stat = StatType.None;
            switch (t.加成属性)
            {
                case 天赋.天赋加成属性.hp: stat = StatType.Hp; break;
                case 天赋.天赋加成属性.mp: stat = StatType.Mp; break;
                case 天赋.天赋加成属性.hp回复: stat = StatType.HpRegen; break;
                case 天赋.天赋加成属性.mp回复: stat = StatType.MpRegen; break;
                case 天赋.天赋加成属性.防御: stat = StatType.Defense; break;
                case 天赋.天赋加成属性.物理伤害: stat = StatType.PhysicalDamage; break;
                case 天赋.天赋加成属性.魔法伤害: stat = StatType.MagicDamage; break;
                case 天赋.天赋加成属性.暴击概率: stat = StatType.CritChance; break;
                case 天赋.天赋加成属性.暴击伤害: stat = StatType.CritDamage; break;
                case 天赋.天赋加成属性.移动速度: stat = StatType.MoveSpeed; break;
                case 天赋.天赋加成属性.闪避率: stat = StatType.Dodge; break;
                case 天赋.天赋加成属性.火焰掌握: stat = StatType.Fire; break;
                case 天赋.天赋加成属性.冰霜掌握: stat = StatType.Ice; break;
                case 天赋.天赋加成属性.雷电掌握: stat = StatType.Lightning; break;
                case 天赋.天赋加成属性.神圣掌握: stat = StatType.Holy; break;
                case 天赋.天赋加成属性.黑暗掌握: stat = StatType.Dark; break;
                case 天赋.天赋加成属性.毒掌握: stat = StatType.Poison; break;
                case 天赋.天赋加成属性.宠物掌握: stat = StatType.Pet; break;
                case 天赋.天赋加成属性.吸血: stat = StatType.Lifesteal; break;
                case 天赋.天赋加成属性.反弹伤害: stat = StatType.Thorns; break;
                case 天赋.天赋加成属性.冷却缩减: stat = StatType.CooldownReduction; break;
                case 天赋.天赋加成属性.技能等级上限: stat = StatType.SkillLevelCap; break;
                default: stat = StatType.None; break;
            }
            ModScale scale = (t.加成浮点值 != 0f) ? ModScale.Percent : ModScale.Flat;
            float val = t.加成浮点值 != 0f ? t.加成浮点值 * 100f : (float)t.加成整数值;
            // An attribute with no StatType, including 无, yields an empty array and so a node
            // without mods.
            if (stat != StatType.None)
            {
                list.Add(new StatMod { stat = stat, value = val, scale = scale });
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Builds a grid graph from the manager's final talents for the current career, at most 60
    /// nodes and 10 per row. With no character, no talents or fewer than 20 usable entries it
    /// returns BuildPoeGraph instead.
    /// </summary>
    private TalentGraph BuildCareerGraph()
    {
        天赋UI ui = 天赋管理器.Instance != null ? 天赋管理器.Instance.天赋UI : null;
        character curChar = ui != null ? ui.当前角色 : null;
        if (curChar == null) return BuildPoeGraph();

        character.职业 profession = curChar.角色职业;
        天赋管理器 mgr = 天赋管理器.Instance;
        List<天赋> professionTalents = mgr != null ? mgr.获取职业最终天赋(profession) : null;
        if (professionTalents == null || professionTalents.Count == 0)
            return BuildPoeGraph();

        List<天赋> skillTalents = new List<天赋>();
        List<天赋> attrTalents = new List<天赋>();
        foreach (var t in professionTalents)
        {
            if (t == null) continue;
            if (t.类型 == 天赋.天赋类型.技能加成) skillTalents.Add(t);
            else attrTalents.Add(t);
        }

        // Skill talents go first and attribute talents are appended only until the count reaches
        // 20. With 14 skill and 30 attribute talents, 6 attribute ones are added.
        if (skillTalents.Count < 20 && attrTalents.Count > 0)
        {
            int needed = 20 - skillTalents.Count;
            skillTalents.AddRange(attrTalents.GetRange(0, Mathf.Min(needed, attrTalents.Count)));
        }
        if (skillTalents.Count < 20) return BuildPoeGraph();
        // Beyond 60, later entries are dropped.
        if (skillTalents.Count > 60) skillTalents = skillTalents.GetRange(0, 60);

        TalentGraph graph = ScriptableObject.CreateInstance<TalentGraph>();
        graph.career = profession;
        graph.unit = 95f;
        graph.nodes = new List<TalentNode>();
        graph.edges = new List<Edge>();

        int cols = 10;
        int total = skillTalents.Count;

        for (int i = 0; i < total; i++)
        {
            var t = skillTalents[i];
            // An empty talent name becomes "talent_i". Two talents with the same name give
            // duplicate ids, and Build keeps only the later object in _idToObj.
            var node = new TalentNode
            {
                id = string.IsNullOrEmpty(t.天赋名称) ? $"talent_{i}" : t.天赋名称,
                titleLocKey = t.天赋名称,
                descLocKey = t.天赋描述,
                type = t.类型 == 天赋.天赋类型.技能加成 ? TalentNodeType.Skill : TalentNodeType.Attribute,
                rarity = TalentRarity.Rare,
                cost = Mathf.Max(1, t.要求天赋点数),
                maxRank = t.最大点数,
                coord = new Vector2(i % cols, -(i / cols)),
                skillName = t.对应技能名,
                icon = t.图标,
                mods = BuildModsFromTalent(t),
                isSpecial = t.技能类型 == 天赋.技能加成类型.特殊
            };
            graph.nodes.Add(node);
        }

        // Each node links right unless it is in the last column or is the last node, and down
        // unless that row is last or the cell below is empty. With 23 nodes, node 19 has no right
        // edge and node 22 no down edge.
        int rows = Mathf.CeilToInt((float)total / cols);
        for (int i = 0; i < total; i++)
        {
            int col = i % cols;
            int row = i / cols;
            if (col < cols - 1 && i + 1 < total)
                graph.edges.Add(new Edge { from = graph.nodes[i].id, to = graph.nodes[i + 1].id, oneWay = false });
            if (row < rows - 1 && i + cols < total)
                graph.edges.Add(new Edge { from = graph.nodes[i].id, to = graph.nodes[i + cols].id, oneWay = false });
        }

        return graph;
    }

    /// <summary>
    /// Builds a fixed 60-node graph, 10 per row, tagged with the 战士 career, with one mod per node
    /// and right and down edges to neighbours.
    /// </summary>
    private TalentGraph BuildPoeGraph()
    {
        TalentGraph graph = ScriptableObject.CreateInstance<TalentGraph>();
        graph.career = character.职业.战士;
        graph.unit = 95f;
        graph.nodes = new List<TalentNode>();
        graph.edges = new List<Edge>();

        // Each tuple holds id, stat, value, scale, node type, rank, cost, skill name, isSpecial
        // and rarity. From the eighth item on, C# value tuples reach fields through Rest, which is
        // why the last three are read as Rest.Item1 to Rest.Item3.
        var specs = new[]
        {
            ("hp_core", StatType.Hp, 60f, ModScale.Flat, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("def_core", StatType.Defense, 8f, ModScale.Flat, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("phys_core", StatType.PhysicalDamage, 3f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("mag_core", StatType.MagicDamage, 3f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),

            ("crit_chance", StatType.CritChance, 0.4f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("crit_dmg", StatType.CritDamage, 2f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("move", StatType.MoveSpeed, 0.6f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("dodge", StatType.Dodge, 0.6f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("hp_regen", StatType.HpRegen, 0.5f, ModScale.Flat, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("mp_regen", StatType.MpRegen, 0.5f, ModScale.Flat, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),

            ("fire_mastery", StatType.Fire, 4f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("ice_mastery", StatType.Ice, 4f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("light_mastery", StatType.Lightning, 4f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("holy_mastery", StatType.Holy, 4f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("dark_mastery", StatType.Dark, 4f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("poison_mastery", StatType.Poison, 4f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("pet_mastery", StatType.Pet, 4f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("lifesteal", StatType.Lifesteal, 1.2f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("thorns", StatType.Thorns, 1.2f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),
            ("cdr", StatType.CooldownReduction, 0.6f, ModScale.Percent, TalentNodeType.Attribute, 20, 1,
                (string)null, false, TalentRarity.Normal),

            ("hp_big", StatType.Hp, 140f, ModScale.Flat, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("def_big", StatType.Defense, 18f, ModScale.Flat, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("phys_big", StatType.PhysicalDamage, 5f, ModScale.Percent, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("magic_big", StatType.MagicDamage, 5f, ModScale.Percent, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("crit_pack", StatType.CritChance, 1.2f, ModScale.Percent, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("critd_pack", StatType.CritDamage, 6f, ModScale.Percent, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("evade_pack", StatType.Dodge, 1f, ModScale.Percent, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("move_pack", StatType.MoveSpeed, 1f, ModScale.Percent, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("hp_regen_pack", StatType.HpRegen, 1.4f, ModScale.Flat, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),
            ("mp_regen_pack", StatType.MpRegen, 1.4f, ModScale.Flat, TalentNodeType.Attribute, 15, 2,
                (string)null, false, TalentRarity.Rare),

            ("proj_plus", StatType.ProjectileCount, 1.0f, ModScale.Flat, TalentNodeType.Skill, 10, 2,
                "连射", false, TalentRarity.Rare),
            ("skill_dmg", StatType.SkillDamage, 3.5f, ModScale.Percent, TalentNodeType.Skill, 10, 2,
                "奥数飞弹", false, TalentRarity.Rare),
            ("skill_cost", StatType.SkillCost, -2.5f, ModScale.Percent, TalentNodeType.Skill, 10, 2,
                "法术节流", false, TalentRarity.Rare),
            ("skill_duration", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Skill, 10, 2,
                "剑刃风暴", false, TalentRarity.Rare),
            ("skill_levelcap", StatType.SkillLevelCap, 1f, ModScale.Flat, TalentNodeType.Attribute, 10, 2,
                (string)null, false, TalentRarity.Rare),
            ("skill_cdr", StatType.CooldownReduction, 1f, ModScale.Percent, TalentNodeType.Skill, 10, 2,
                "战吼", false, TalentRarity.Rare),
            ("skill_pierce", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Skill, 10, 2,
                "附魔箭", false, TalentRarity.Rare),
            ("skill_dot", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Skill, 10, 2,
                "刨冰", false, TalentRarity.Rare),
            ("skill_heal", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Skill, 10, 2,
                "治疗术", false, TalentRarity.Rare),
            ("skill_mpheal", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Skill, 10, 2,
                "群体治愈", false, TalentRarity.Rare),

            ("fire_ignite", StatType.Fire, 6f, ModScale.Percent, TalentNodeType.Skill, 5, 3,
                "战神降临", true, TalentRarity.Legendary),
            ("ice_freeze", StatType.Ice, 6f, ModScale.Percent, TalentNodeType.Skill, 5, 3,
                "冰刃", true, TalentRarity.Legendary),
            ("lightning_shock", StatType.Lightning, 6f, ModScale.Percent, TalentNodeType.Skill, 5, 3,
                "雷暴", true, TalentRarity.Legendary),
            ("holy_guard", StatType.Holy, 6f, ModScale.Percent, TalentNodeType.Skill, 5, 3,
                "天使", true, TalentRarity.Legendary),
            ("dark_curse", StatType.Dark, 6f, ModScale.Percent, TalentNodeType.Skill, 5, 3,
                "陷害", true, TalentRarity.Legendary),
            ("poison_bleed", StatType.Poison, 6f, ModScale.Percent, TalentNodeType.Skill, 5, 3,
                "杀伐", true, TalentRarity.Legendary),
            ("pet_frenzy", StatType.Pet, 6f, ModScale.Percent, TalentNodeType.Skill, 5, 3,
                "亢奋与恶霸", true, TalentRarity.Legendary),
            ("lifesteal_master", StatType.Lifesteal, 3f, ModScale.Percent, TalentNodeType.Attribute, 10, 2,
                (string)null, false, TalentRarity.Rare),
            ("thorns_master", StatType.Thorns, 3f, ModScale.Percent, TalentNodeType.Attribute, 10, 2,
                (string)null, false, TalentRarity.Rare),
            ("cdr_master", StatType.CooldownReduction, 1.5f, ModScale.Percent, TalentNodeType.Attribute, 10, 2,
                (string)null, false, TalentRarity.Rare),

            ("keystone_berserk", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "斩杀", true, TalentRarity.Legendary),
            ("keystone_guardian", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "魔法盾", true, TalentRarity.Legendary),
            ("keystone_cyclone", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "剑刃风暴", true, TalentRarity.Legendary),
            ("keystone_savior", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "群体治愈", true, TalentRarity.Legendary),
            ("keystone_hunter", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "死亡连射", true, TalentRarity.Legendary),
            ("keystone_assassin", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "猫之舞", true, TalentRarity.Legendary),
            ("keystone_archmage", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "奥数飞弹", true, TalentRarity.Legendary),
            ("keystone_tactician", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "战吼", true, TalentRarity.Legendary),
            ("keystone_priest", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "治疗专精", true, TalentRarity.Legendary),
            ("keystone_alchemist", StatType.Special, 1f, ModScale.Flat, TalentNodeType.Keystone, 1, 4,
                "投掷", true, TalentRarity.Legendary),
        };

        int cols = 10;
        for (int i = 0; i < specs.Length; i++)
        {
            var s = specs[i];
            int col = i % cols;
            int row = -(i / cols);
            // The id doubles as the title and description key. maxRank is raised to at least 20,
            // so a keystone spec with rank 1 still gets 20. Cost comes from the seventh item.
            graph.nodes.Add(new TalentNode
            {
                id = s.Item1,
                titleLocKey = s.Item1,
                descLocKey = s.Item1,
                type = s.Item5,
                rarity = s.Rest.Item3,
                cost = s.Item7,
                maxRank = Mathf.Max(20, s.Item6),
                coord = new Vector2(col, row),
                skillName = s.Rest.Item1,
                mods = new[] { new StatMod { stat = s.Item2, value = s.Item3, scale = s.Item4 } },
                isSpecial = s.Rest.Item2
            });
        }

        // rows is 60 / 10 = 6. The right and down lookups stay in range only because the spec
        // count is a multiple of cols, so added entries must keep it one.
        int rows = specs.Length / cols;
        for (int i = 0; i < specs.Length; i++)
        {
            int col = i % cols;
            int row = i / cols;
            if (col < cols - 1)
                graph.edges.Add(new Edge { from = specs[i].Item1, to = specs[i + 1].Item1, oneWay = false });
            if (row < rows - 1)
                graph.edges.Add(new Edge { from = specs[i].Item1, to = specs[i + cols].Item1, oneWay = false });
        }

        return graph;
    }

    /// <summary>
    /// Loads from Resources under "TalentGraphs/" using the per-career asset name. A career without
    /// a name, or with no asset at that path, returns null.
    /// </summary>
    public static TalentGraph LoadGraphByCareer(character.职业 职业)
    {
        string graphAssetName = GetGraphAssetName(职业);
        if (string.IsNullOrEmpty(graphAssetName)) return null;
        var graph = Resources.Load<TalentGraph>("TalentGraphs/" + graphAssetName);
        return graph;
    }

    /// <summary>
    /// Maps each listed career to its asset name; any other value returns null, so
    /// LoadGraphByCareer returns null for it.
    /// </summary>
    private static string GetGraphAssetName(character.职业 职业)
    {
        switch (职业)
        {
            case character.职业.战士: return "TalentGraph_Warrior";
            case character.职业.弓箭手: return "TalentGraph_Archer";
            case character.职业.法师: return "TalentGraph_Mage";
            case character.职业.牧师: return "TalentGraph_Priest";
            case character.职业.刺客: return "TalentGraph_Assassin";
            case character.职业.守墓人: return "TalentGraph_Gravekeeper";
            case character.职业.炼金术士: return "TalentGraph_Alchemist";
            case character.职业.武僧: return "TalentGraph_Monk";
            case character.职业.忍者: return "TalentGraph_Ninja";
            case character.职业.暗影猎手: return "TalentGraph_ShadowHunter";
            case character.职业.死灵法师: return "TalentGraph_Necromancer";
            case character.职业.死亡骑士: return "TalentGraph_DeathKnight";
            case character.职业.猎人: return "TalentGraph_Hunter";
            case character.职业.精灵游侠: return "TalentGraph_ElfRanger";
            case character.职业.狂战士: return "TalentGraph_Berserker";
            case character.职业.骑士: return "TalentGraph_Knight";
            case character.职业.剑宗: return "TalentGraph_SwordSect";
            case character.职业.气宗: return "TalentGraph_QiSect";
            case character.职业.冰法师: return "TalentGraph_FrostMage";
            case character.职业.雷法师: return "TalentGraph_LightningMage";
            case character.职业.发明家: return "TalentGraph_Inventor";
            case character.职业.火焰术士: return "TalentGraph_Warlock";
            case character.职业.主教: return "TalentGraph_Bishop";
            case character.职业.神眷者: return "TalentGraph_GodChosen";
            default: return null;
        }
    }

    /// <summary>
    /// Searches every career and the four listed skill categories in order and returns the first
    /// matching icon. A SkillBase match uses 技能名 and a `被动技能` match uses 技能名字, and a match without
    /// an icon is skipped. The whole search repeats on each call.
    /// </summary>
    private static Sprite 查找技能图标(技能层级表 管理器, string 技能名)
    {
        if (管理器 == null || string.IsNullOrEmpty(技能名)) return null;
        string[] 类型列表 = new string[] { "普通攻击", "战技", "终结技", "被动技能" };
        var 职业列表 = Enum.GetValues(typeof(character.职业));
        foreach (character.职业 职业 in 职业列表)
        {
            foreach (var 类型 in 类型列表)
            {
                var 技能表 = 管理器.获得技能表(职业, 类型);
                if (技能表 == null) continue;
                for (int i = 0; i < 技能表.Count; i++)
                {
                    var go = 技能表[i];
                    if (go == null) continue;
                    var sb = go.GetComponent<SkillBase>();
                    if (sb != null && sb.技能名 == 技能名 && sb.icon != null) return sb.icon;
                    var bs = go.GetComponent<被动技能>();
                    if (bs != null && bs.技能名字 == 技能名 && bs.icon != null) return bs.icon;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Static cache shared by all instances, keyed by stat.
    /// </summary>
    private static Dictionary<StatType, Sprite> _属性图标缓存 = new Dictionary<StatType, Sprite>();

    /// <summary>
    /// Loads a sprite from "TalentIcons/" using a fixed name per stat. None returns null at once,
    /// and any stat not listed uses magic_damage.
    /// </summary>
    private static Sprite 获取属性图标(StatType stat)
    {
        if (stat == StatType.None) return null;
        Sprite cached;
        if (_属性图标缓存.TryGetValue(stat, out cached) && cached != null) return cached;

        string iconName;
        switch (stat)
        {
            case StatType.Hp: iconName = "health"; break;
            case StatType.Mp: iconName = "mana"; break;
            case StatType.HpRegen: iconName = "health_regeneration"; break;
            case StatType.MpRegen: iconName = "mana_regeneration"; break;
            case StatType.MoveSpeed: iconName = "agile"; break;
            case StatType.Defense: iconName = "durability"; break;
            case StatType.PhysicalDamage: iconName = "physical_damage"; break;
            case StatType.MagicDamage: iconName = "magic_damage"; break;
            case StatType.CritChance: iconName = "critical_strike_chance"; break;
            case StatType.CritDamage: iconName = "critical_strike_power"; break;
            case StatType.Dodge: iconName = "dodge"; break;
            case StatType.Fire: iconName = "element_fire"; break;
            case StatType.Ice: iconName = "element_ice"; break;
            case StatType.Lightning: iconName = "element_thunder"; break;
            case StatType.Holy: iconName = "element_light"; break;
            case StatType.Dark: iconName = "element_dark"; break;
            case StatType.Poison: iconName = "pharmaceutics"; break;
            case StatType.Pet: iconName = "hunting"; break;
            case StatType.Lifesteal: iconName = "health_drain"; break;
            case StatType.Thorns: iconName = "knockback_resistance"; break;
            case StatType.SkillLevelCap: iconName = "intelligence"; break;
            case StatType.CooldownReduction: iconName = "cooldown"; break;
            case StatType.ProjectileCount: iconName = "projectile_damage"; break;
            case StatType.SkillDamage: iconName = "magic_damage"; break;
            case StatType.SkillCost: iconName = "mana_drain"; break;
            case StatType.Special: iconName = "enchanting"; break;
            default: iconName = "magic_damage"; break;
        }

        Sprite icon = Resources.Load<Sprite>("TalentIcons/" + iconName);
        // Only successful loads are cached, so a missing sprite is looked up again on every call.
        if (icon != null) _属性图标缓存[stat] = icon;
        return icon;
    }
}
