/*
 * Keeps this object tied to a target in one of two modes. If 绑定目标 is set, its state is polled
 * every 0.15 seconds and this GameObject is destroyed once the target is inactive; following is
 * skipped in this mode. Otherwise this object follows _目标 plus the offset every frame.
 */
using UnityEngine;

/// <summary>
/// 幻化特效可选绑定组件：跟随目标位置，目标消失时清理伴生特效。
/// </summary>
public class 幻化特效生命周期绑定 : MonoBehaviour
{
    /// <summary>
    /// 绑定的目标对象：定期检查，失活时销毁自身
    /// </summary>
    public GameObject 绑定目标;

    private Transform _目标;
    private Vector3 _本地偏移;
    private bool _销毁时同步销毁;
    private GameObject _伴生特效;
    private float _下次检查时间;

    private const float 检查间隔 = 0.15f;

    public void 初始化(Transform 目标, Vector3 本地偏移, bool 销毁时同步销毁)
    {
        _目标 = 目标;
        _本地偏移 = 本地偏移;
        _销毁时同步销毁 = 销毁时同步销毁;
    }

    public void 设置伴生特效(GameObject 特效)
    {
        _伴生特效 = 特效;
    }

    void Update()
    {
        if (绑定目标 != null)
        {
            if (Time.time < _下次检查时间)
            {
                return;
            }

            _下次检查时间 = Time.time + 检查间隔;
            if (!绑定目标.activeInHierarchy)
            {
                Destroy(gameObject);
            }
            return;
        }

        // A destroyed Transform compares equal to null here. If 初始化 was never called, cleanup also
        // runs on the first frame.
        if (_目标 == null)
        {
            清理();
            return;
        }
        transform.position = _目标.position + _本地偏移;
    }

    private void 清理()
    {
        if (_伴生特效 != null)
        {
            Destroy(_伴生特效);
            _伴生特效 = null;
        }

        if (_销毁时同步销毁)
        {
            Destroy(gameObject);
            return;
        }

        // When the flag is off, only this component is removed and the GameObject stays.
        Destroy(this);
    }
}
