/*
 * Returns one unit of shared effect budget when destroyed, guarded so it happens once.
 */
using UnityEngine;

/// <summary>
/// 跨场景对象池持有的共享特效实例在销毁时回收预算。
/// </summary>
public class 共享特效预算回收器 : MonoBehaviour
{
    private bool _已回收;

    private void OnDestroy()
    {
        if (_已回收)
        {
            return;
        }

        _已回收 = true;
        BOSS_VFX辅助.回收共享特效预算(1);
    }
}
