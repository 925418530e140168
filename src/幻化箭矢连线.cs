/*
 * Draws a two-point line from an arrow to its target that fades over a set lifetime. The
 * GameObject destroys itself when either end is gone or the lifetime is used up. 初始化 adds the
 * LineRenderer; without it, Update finds null transforms and destroys the object.
 */
using UnityEngine;

/// <summary>
/// 在箭矢与目标之间绘制一条连线，并随存活进度颜色渐变与消退。
/// 使用 LineRenderer，材质取自 幻化特效管理器。
/// </summary>
public class 幻化箭矢连线 : MonoBehaviour
{
    private Transform _箭矢;
    private Transform _目标;
    private LineRenderer _连线;
    private Gradient _颜色渐变;
    private float _存活时间;
    private float _已存活;

    public void 初始化(Transform 箭矢, Transform 目标, Gradient 颜色渐变, float 存活时间)
    {
        _箭矢 = 箭矢;
        _目标 = 目标;
        _颜色渐变 = 颜色渐变;
        _存活时间 = 存活时间;

        _连线 = gameObject.AddComponent<LineRenderer>();
        _连线.startWidth = 0.008f;
        _连线.endWidth = 0.002f;
        _连线.numCapVertices = 3;
        _连线.numCornerVertices = 2;
        _连线.useWorldSpace = true;
        _连线.positionCount = 2;
        _连线.sharedMaterial = 幻化特效管理器.获取箭矢连线材质();
        _连线.sortingLayerName = "Default";
        _连线.sortingOrder = 15;
    }

    void Update()
    {
        if (_箭矢 == null || _目标 == null)
        {
            Destroy(gameObject);
            return;
        }

        _已存活 += Time.deltaTime;
        // A lifetime of zero or less ends on the first frame, so the division below never divides
        // by zero.
        if (_已存活 >= _存活时间)
        {
            Destroy(gameObject);
            return;
        }

        _连线.SetPosition(0, _箭矢.position);
        _连线.SetPosition(1, _目标.position);

        // t runs from 0 to 1 over the lifetime, and the gradient alpha is scaled by 1 - t. Halfway
        // through, the line shows half the gradient's alpha; the end alpha of 0 fades it out
        // toward the target.
        float t = _已存活 / _存活时间;
        Color 颜色 = _颜色渐变.Evaluate(t);
        颜色.a *= (1f - t);
        _连线.startColor = 颜色;
        _连线.endColor = new Color(颜色.r, 颜色.g, 颜色.b, 0f);
    }
}
