/*
 * Clamps the magnitudes of local X and Y scale to 最大尺寸, keeping their signs and leaving Z alone.
 * It runs on enable, on a new limit, and in LateUpdate whenever the scale differs from the last
 * clamped value.
 */
using UnityEngine;

/// <summary>
/// 限制粒子 Shape 自动从渲染器推导出来的轴向发射半径。
/// </summary>
public class 单粒子尺寸限制器 : MonoBehaviour
{
    public float 最大尺寸 = 0.16f;

    private Vector3 _上次缩放;

    public void 设置上限(float 上限)
    {
        最大尺寸 = Mathf.Max(0f, 上限);
        _上次缩放 = Vector3.zero;
        应用限制();
    }

    private void OnEnable()
    {
        _上次缩放 = Vector3.zero;
        应用限制();
    }

    private void LateUpdate()
    {
        if (transform.localScale == _上次缩放)
        {
            return;
        }

        应用限制();
    }

    private void 应用限制()
    {
        var 当前缩放 = transform.localScale;
        var 目标缩放 = new Vector3(限制轴尺寸(当前缩放.x), 限制轴尺寸(当前缩放.y), 当前缩放.z);
        transform.localScale = 目标缩放;
        _上次缩放 = 目标缩放;
    }

    private float 限制轴尺寸(float 值)
    {
        var 限制值 = Mathf.Min(Mathf.Abs(值), 最大尺寸);
        if (值 < 0f)
        {
            return -限制值;
        }

        // With limit 0.16, 0.3 becomes 0.16, -0.3 becomes -0.16, 0.1 stays, and 0 stays 0.
        return 值 > 0f ? 限制值 : 0f;
    }
}
