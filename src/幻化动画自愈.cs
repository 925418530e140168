/*
 * Samples the Animator's layer-0 state every 检查间隔 seconds. When neither the state hash nor the
 * normalized time has changed since the previous sample, it rebinds the Animator and restarts 闲置
 * from time 0.
 */
using UnityEngine;

/// <summary>
/// 覆盖对象的动画自愈守卫
/// 检测到 normalizedTime 冻结 0.5 秒后，调用 Rebind() 强制重播
/// 仅挂载在 应用仅外观 生成的覆盖对象上，不影响其他角色
/// </summary>
public class 幻化动画自愈 : MonoBehaviour
{
    private Animator _animator;
    private int _上次状态Hash;
    private float _上次状态时间;
    private float _上次检查时间;
    private const float 检查间隔 = 0.5f;

    private void OnEnable()
    {
        _animator = GetComponent<Animator>();
        _上次检查时间 = Time.time;
        _上次状态Hash = 0;
        // A value of -1 cannot match a real normalized time, so the first sample after enabling
        // never triggers a restart.
        _上次状态时间 = -1f;
    }

    private void Update()
    {
        if (_animator == null || !_animator.enabled || _animator.runtimeAnimatorController == null)
        {
            return;
        }

        if (Time.time - _上次检查时间 < 检查间隔)
        {
            return;
        }

        _上次检查时间 = Time.time;
        AnimatorStateInfo 当前状态 = _animator.GetCurrentAnimatorStateInfo(0);

        if (当前状态.shortNameHash == _上次状态Hash && Mathf.Approximately(当前状态.normalizedTime, _上次状态时间))
        {
            _animator.Rebind();
            _animator.Play("闲置", 0, 0f);
            Debug.Log("[幻化动画自愈] " + name + " 检测到动画卡死，已强制重播闲置");
        }

        // The sample is recorded even right after a restart, so the next check compares against
        // it.
        _上次状态Hash = 当前状态.shortNameHash;
        _上次状态时间 = 当前状态.normalizedTime;
    }
}
