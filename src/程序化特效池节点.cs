/*
 * Tags a pooled effect with a key and returns one procedural effect budget unit on disable or
 * destroy, but only if 标记激活 ran since the last return.
 */
using UnityEngine;

/// <summary>
/// 运行时池节点的预算托管组件。
/// </summary>
public sealed class 程序化特效池节点 : MonoBehaviour
{
    private bool _已激活;

    public string 池键 { get; private set; }

    public void 初始化(string 键)
    {
        池键 = 键;
    }

    public void 标记激活()
    {
        _已激活 = true;
    }

    private void OnDisable()
    {
        回收预算();
    }

    private void OnDestroy()
    {
        回收预算();
    }

    private void 回收预算()
    {
        if (!_已激活)
        {
            return;
        }

        _已激活 = false;
        AffixVFXHelper.回收程序化特效预算();
    }
}
