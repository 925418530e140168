/*
 * Limits a bullet's lifetime. When enabled with 启用自动销毁 set, it starts a coroutine that waits 销毁时间
 * seconds, then either returns the object to the bullet pool or destroys it. Disabling stops the
 * pending coroutine, so a pooled bullet restarts the full wait each time it is re-enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// 限时销毁组件 - 挂在子弹上，限制子弹最大存在时间
/// </summary>
public class 限时销毁 : MonoBehaviour
{
    public float 销毁时间 = 5f;

    public bool 优先回收对象池 = true;
    public bool 启用自动销毁 = false; // 是否启用自动销毁

    // 协程引用，用于生命周期安全管理
    private Coroutine 删除协程;

    void OnEnable()
    {
        if (启用自动销毁)
        {
            if (删除协程 != null)
                StopCoroutine(删除协程);
            删除协程 = StartCoroutine(删除());
        }
    }

    public IEnumerator 删除()
    {
        if (!启用自动销毁)
            yield break; // 如果未启用自动销毁，则直接退出协程

        yield return new WaitForSeconds(销毁时间);

        if (优先回收对象池)
        {
            子弹池标记 池标记 = GetComponentInParent<子弹池标记>();
            if (池标记 != null && 池标记.是否来自对象池())
            {
                // This returns the marker's object, which may be a parent of this one, rather than
                // this component's own object.
                子弹对象池辅助.归还子弹(池标记.gameObject);
                yield break;
            }
        }

        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // 清理所有协程
        StopAllCoroutines();
    }

    void OnDisable()
    {
        if (删除协程 != null)
        {
            StopCoroutine(删除协程);
            删除协程 = null;
        }
    }
}
