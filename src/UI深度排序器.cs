/*
 * Reorders the active RectTransform children of this object so that children whose bottom edge (or
 * pivot) sits higher in world Y get lower sibling indices, and lower children are drawn later, on
 * top. Update runs a pass every frame or once per interval. 获取排序坐标 memoizes each child's
 * coordinate in 当前坐标缓存 for the length of one pass. When 仅变化时排序 is on, 检查位置是否变化 compares those
 * values against 上次坐标缓存, which is refilled only after a pass that reaches the sort, and the pass
 * is skipped when nothing moved.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UI动画深度排序器 - 基于底部坐标的深度排序
/// 将此脚本挂载到父物体上，它会自动排序其下所有子物体
/// </summary>
public class UI深度排序器 : MonoBehaviour
{
    [Header("排序设置")]
    [Tooltip("是否每帧更新排序")]
    public bool 每帧更新 = false;
    
    /// <summary>
    /// Read only while 每帧更新 is false; a value of 0 or less lets the interval check pass on every
    /// frame.
    /// </summary>
    [Tooltip("如果不是每帧更新，则按此间隔（秒）更新")]
    public float 更新间隔 = 0.1f;
    
    [Tooltip("是否使用底部坐标（否则使用轴心坐标）")]
    public bool 使用底部坐标 = true;
    
    /// <summary>
    /// Index into each sorted child's own children; it is used only when 图像在子物体 is set and that
    /// child has more than this many children.
    /// </summary>
    [Tooltip("子物体索引（通常是0，即第一个子物体）")]
    public int 子物体索引 = 0;
    
    [Tooltip("图像在子物体上（如果动画Image在child(0)，勾选此项）")]
    public bool 图像在子物体 = true;

    [Header("性能优化")]
    [Tooltip("只有当子物体位置变化时才重新排序")]
    public bool 仅变化时排序 = true;

    [Header("调试")]
    [Tooltip("显示调试信息")]
    public bool 显示调试信息 = false;

    // 缓存当前子物体列表
    private readonly List<RectTransform> 子物体列表 = new List<RectTransform>(64);
    /// <summary>
    /// Sorting happens in this copy, so 子物体列表 keeps the order in which the children were scanned.
    /// </summary>
    private readonly List<RectTransform> 排序缓冲列表 = new List<RectTransform>(64);
    /// <summary>
    /// Holds the coordinates from the last pass that sorted; 检查位置是否变化 compares against it.
    /// </summary>
    private readonly Dictionary<RectTransform, float> 上次坐标缓存 = new Dictionary<RectTransform, float>(64);
    /// <summary>
    /// Per-pass memo, so the many comparator calls in Sort do not recompute world corners for the
    /// same child.
    /// </summary>
    private readonly Dictionary<RectTransform, float> 当前坐标缓存 = new Dictionary<RectTransform, float>(64);
    /// <summary>
    /// Reused buffer for GetWorldCorners, so no array is allocated per child.
    /// </summary>
    private readonly Vector3[] 角点缓存 = new Vector3[4];
    private float 上次更新时间;

    private void Start()
    {
        // 初始化
        上次更新时间 = Time.time;
    }

    private void Update()
    {
        if (每帧更新)
        {
            排序子物体();
        }
        else
        {
            // 按间隔更新
            if (Time.time - 上次更新时间 >= 更新间隔)
            {
                排序子物体();
                // The timestamp is reset only after a pass runs, so passes are spaced at least
                // 更新间隔 seconds apart.
                上次更新时间 = Time.time;
            }
        }
    }

    /// <summary>
    /// 按底部Y坐标降序排序所有子物体
    /// Y坐标大的（上方）在前，Y坐标小的（下方）在后
    /// </summary>
    public void 排序子物体()
    {
        // Cleared first so coordinates memoized in an earlier pass are never reused after children
        // have moved.
        当前坐标缓存.Clear();
        子物体列表.Clear();

        // 获取所有子物体
        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform 子物体 = transform.GetChild(i) as RectTransform;
            // activeSelf reads only the child's own flag, so a child under an inactive branch
            // elsewhere still counts if its own flag is on.
            if (子物体 != null && 子物体.gameObject.activeSelf)
            {
                子物体列表.Add(子物体);
            }
        }

        // With zero or one active child there is nothing to order, and the coordinate snapshot is
        // left unchanged.
        if (子物体列表.Count <= 1)
            return;

        // 仅变化时排序
        if (仅变化时排序 && !检查位置是否变化())
            return;

        // 按底部Y坐标排序（从大到小，即从上到下）
        排序缓冲列表.Clear();
        排序缓冲列表.AddRange(子物体列表);
        排序缓冲列表.Sort((a, b) =>
        {
            float 坐标A = 获取排序坐标(a);
            float 坐标B = 获取排序坐标(b);
            // Comparing B to A gives descending order: with A at y=-50 and B at y=20 the result is
            // positive, so B comes first and gets the lower sibling index.
            return 坐标B.CompareTo(坐标A); // 降序
        });

        // 设置新的兄弟索引
        for (int i = 0; i < 排序缓冲列表.Count; i++)
        {
            RectTransform 子物体 = 排序缓冲列表[i];
            // Skips children already in place, so no hierarchy change or debug log happens for
            // them.
            if (子物体.GetSiblingIndex() != i)
            {
                子物体.SetSiblingIndex(i);

                if (显示调试信息)
                {
                    Debug.Log($"[UI深度排序] {子物体.name} -> Index: {i}, Y: {获取排序坐标(子物体)}");
                }
            }
        }
        
        // 更新坐标缓存
        if (仅变化时排序)
        {
            // The snapshot is taken only after a real sort, so the next change check compares
            // against the positions that produced the current order.
            上次坐标缓存.Clear();
            foreach (var kvp in 当前坐标缓存)
            {
                上次坐标缓存[kvp.Key] = kvp.Value;
            }
        }
    }

    /// <summary>
    /// 获取子物体的排序坐标（Y坐标）
    /// </summary>
    private float 获取排序坐标(RectTransform rt)
    {
        // A null entry sorts as if it sat at y=0.
        if (rt == null) return 0;

        float 缓存值;
        if (当前坐标缓存.TryGetValue(rt, out 缓存值))
        {
            return 缓存值;
        }

        float 计算值 = 计算排序坐标(rt);
        当前坐标缓存[rt] = 计算值;
        return 计算值;
    }

    private float 计算排序坐标(RectTransform rt)
    {
        // 思路：排序坐标用于“底部排序”，优先取图片所在子物体的底部 Y
        // 说明：如果动画Image在某个子物体上（图像在子物体=true），就必须读取该子物体的角点
        RectTransform 目标rect = rt;
        // Falls back to the child itself when the flag is off or the child has too few children.
        if (图像在子物体 && rt.childCount > 子物体索引)
        {
            RectTransform 图像rect = rt.GetChild(子物体索引) as RectTransform;
            if (图像rect != null)
                目标rect = 图像rect;
        }

        if (使用底部坐标)
        {
            // 取底部左下角坐标（索引0通常是左下角）
            目标rect.GetWorldCorners(角点缓存);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in world space,
            // so element 0 holds the bottom edge's world Y.
            return 角点缓存[0].y;
        }
        else
        {
            return 目标rect.position.y;
        }
    }

    /// <summary>
    /// 检查子物体位置是否变化（用于优化性能）
    /// </summary>
    private bool 检查位置是否变化()
    {
        // A different count means a child was added, removed or toggled, so a sort is needed
        // without checking coordinates.
        if (上次坐标缓存.Count != 子物体列表.Count)
            return true;

        foreach (var 子物体 in 子物体列表)
        {
            // Differences of 0.01 or less are ignored: a move from 5.000 to 5.008 does not trigger
            // a sort, one to 5.02 does.
            float 当前坐标 = 获取排序坐标(子物体);
            float 缓存坐标;

            if (!上次坐标缓存.TryGetValue(子物体, out 缓存坐标))
                return true;
            // 允许微小的浮点误差
            if (Mathf.Abs(缓存坐标 - 当前坐标) > 0.01f)
                return true;
        }

        return false;
    }

    /// <summary>
    /// 手动触发排序
    /// </summary>
    public void 立即排序()
    {
        // Still goes through the change check when 仅变化时排序 is on, so it may return without
        // reordering.
        排序子物体();
    }

    /// <summary>
    /// 当子物体位置发生大的变化时调用此方法强制更新
    /// </summary>
    public void 通知子物体变化()
    {
        // Emptying the snapshot makes the count check fail whenever there are two or more active
        // children, which forces the sort.
        上次坐标缓存.Clear();
        排序子物体();
    }
}
