/*
 * Draws a straight UI line as one quad from start to end. SetEndpoints moves both ends and marks
 * the mesh for rebuilding.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class UILineRenderer : MaskableGraphic
{
    public float thickness = 6f;
    public float caps = 6f;

    // 发光效果相关参数
    [Tooltip("发光宽度倍数，>1时线条更宽以显示shader发光效果")]
    public float glowWidthMultiplier = 1.0f;

    [Tooltip("是否生成UV坐标供shader使用")]
    public bool generateUV = true;

    public Vector2 start;
    public Vector2 end;

    public void SetEndpoints(Vector2 a, Vector2 b)
    {
        start = a; end = b;
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        var dir = end - start;
        // Ends closer than 0.1 units leave the mesh empty.
        if (dir.magnitude < 0.1f) return;

        // 增加线条宽度以显示发光效果
        var halfThick = (thickness * 0.5f) * glowWidthMultiplier;

        var nrm = new Vector2(-dir.y, dir.x).normalized * halfThick;
        var tang = dir.normalized;
        // Width and caps both scale: with thickness 6, caps 6 and a multiplier of 1.5, the quad is
        // 9 wide and extends 9 units past each end.
        var cap = caps * glowWidthMultiplier; // 同时增加线帽长度

        var p0 = start - nrm - tang * cap;
        var p1 = start + nrm - tang * cap;
        var p2 = end + nrm + tang * cap;
        var p3 = end - nrm + tang * cap;

        var v = UIVertex.simpleVert;
        v.color = color;

        if (generateUV)
        {
            // 为shader提供UV坐标，便于计算流光效果
            v.position = p0; v.uv0 = new Vector4(0f, 0f, 0f, 0f); vh.AddVert(v);
            v.position = p1; v.uv0 = new Vector4(0f, 1f, 0f, 0f); vh.AddVert(v);
            v.position = p2; v.uv0 = new Vector4(1f, 1f, 0f, 0f); vh.AddVert(v);
            v.position = p3; v.uv0 = new Vector4(1f, 0f, 0f, 0f); vh.AddVert(v);
        }
        else
        {
            // 不生成UV坐标
            v.position = p0; vh.AddVert(v);
            v.position = p1; vh.AddVert(v);
            v.position = p2; vh.AddVert(v);
            v.position = p3; vh.AddVert(v);
        }

        // Two triangles over the corners in the order they were added cover the quad.
        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(0, 2, 3);
    }
}
