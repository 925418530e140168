/*
 * Counts down a lifetime each frame, then returns the object to the bullet pool when it is marked
 * as pooled, or destroys it otherwise.
 */
using UnityEngine;

/// <summary>
/// 子弹特效的自动删除组件
/// 支持原始创建和对象池模式两种管理
/// 在OnEnable时重置等待时间，确保对象池回收后能正确重新计时
/// </summary>
public class 删除自己 : MonoBehaviour
{
    public float 等待时间 = 1.5f;

    /// <summary>原始初始等待时间（Awake时记录）</summary>
    private float 默认等待时间;

    private void Awake()
    {
        // Awake runs before the first OnEnable, so the reset there always restores this recorded
        // value.
        默认等待时间 = 等待时间;
    }

    private void OnEnable()
    {
        // 对象池回收后重新激活时，重置等待时间
        等待时间 = 默认等待时间;
    }

    private void Update()
    {
        等待时间 -= Time.deltaTime;
        
        if (等待时间 <= 0)
        {
            // 优先使用对象池归还
            子弹池标记 池标记 = GetComponent<子弹池标记>();
            if (池标记 != null && 池标记.是否来自对象池())
            {
                子弹对象池辅助.归还子弹(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
