/*
 * Throttles Update so subclasses run 优化Update at most once per 更新间隔 seconds, starting on the first
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class 优化Update基类 : MonoBehaviour
{
	private float _下次更新时间;
    [Tooltip("Update调用间隔（秒），0=每帧")]
    public float 更新间隔 = 0.2f;

    protected abstract void 优化Update();

        protected virtual void Update()
{
            if (Time.time >= _下次更新时间)
            {
                // Counting from now, not the last due time, means a late frame pushes later calls
                // back instead of catching up.
                _下次更新时间 = Time.time + 更新间隔;
                优化Update();
            }
        }

}
