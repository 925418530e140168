/*
 * Animates one pooled coin or diamond pickup: it pops to a random side, settles, waits, then flies
 * to the matching HUD anchor. On arrival it adds its value, refreshes the resource display, plays
 * the pickup sound and returns to its pool. The running tween and coroutine are tracked, so
 * reinitialising, returning or disabling cancels them, and the value goes back to 1 each time.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class 货币拾取 : MonoBehaviour
{
    public enum 种类 { 金币, 钻石 }

    [Header("货币价值")]
    [Tooltip("该货币对象代表的实际价值，默认为1")]
    public int 货币价值 = 1;

    public 种类 物品种类;

    private Tween 当前移动动画;
    private Coroutine 弹动协程;
    private const float 动画复用阈值 = 0.1f;

    public void 设置价值(int 价值)
    {
        // Values below 1 become 1, so a pickup never adds zero or a negative amount.
        货币价值 = Mathf.Max(1, 价值);
    }

    public void 初始化()
    {
        // A pooled object can be reinitialised mid-animation, so the previous coroutine and tween
        // are stopped first.
        if (弹动协程 != null)
        {
            StopCoroutine(弹动协程);
        }
        当前移动动画?.Kill();
        弹动协程 = StartCoroutine(弹动());
    }

    public IEnumerator 弹动()
    {
        var rt = GetComponent<RectTransform>();
        Vector3 本地坐标 = rt.localPosition;
        // Rises 0.6 units at a random x offset over 0.5 seconds, drops back over 0.5 seconds, then
        // rests 1 second before flying, since the 1.5 second wait includes the drop.
        float x = Random.Range(-0.8f, 0.8f);
        当前移动动画?.Kill();
        当前移动动画 = rt.DOLocalMove(本地坐标 + new Vector3(x, 0.6f, 0), 0.5f);
        yield return new WaitForSeconds(0.5f);
        当前移动动画?.Kill();
        当前移动动画 = rt.DOLocalMove(new Vector3(本地坐标.x + x, 本地坐标.y, 0), 0.5f);
        yield return new WaitForSeconds(1.5f);

        if (物品种类 == 种类.金币)
        {
            优化移动动画(GamePlay.Instance.金币锚点.position, 1f, () =>
            {
                GamePlay.Instance.增加金币(货币价值);
                GamePlay.Instance.刷新资源();
                声音.Instance.播放SE(声音.Instance.拾取音效);
                回收到对象池();
            });
        }
        else
        {
            优化移动动画(GamePlay.Instance.钻石锚点.position, 1f, () =>
            {
                GamePlay.Instance.增加钻石(货币价值);
                GamePlay.Instance.刷新资源();
                声音.Instance.播放SE(声音.Instance.拾取音效);
                回收到对象池();
            });
        }
        弹动协程 = null;
    }

    /// <summary>
    /// 将对象回收到对象池
    /// </summary>
    private void 回收到对象池()
    {
        当前移动动画?.Kill();
        当前移动动画 = null;
        if (弹动协程 != null)
        {
            StopCoroutine(弹动协程);
            弹动协程 = null;
        }
        // 重置价值为默认值，防止复用时残留
        货币价值 = 1;

        if (物品种类 == 种类.金币)
        {
            货币对象池辅助.归还金币(gameObject);
        }
        else
        {
            货币对象池辅助.归还钻石(gameObject);
        }
    }

    /// <summary>
    /// 优化版移动动画（处理频繁调用问题）
    /// </summary>
    private void 优化移动动画(Vector3 目标位置, float 持续时间, System.Action 完成回调 = null)
    {
        RectTransform selfRect = GetComponent<RectTransform>();

        // When a tween is active and the object is already within 0.1 units of the target, no new
        // tween or callback is made.
        if (当前移动动画 != null && 当前移动动画.IsActive() &&
            Vector3.Distance(selfRect.position, 目标位置) < 动画复用阈值)
        {
            return;
        }

        当前移动动画?.Kill();

        当前移动动画 = selfRect.DOMove(目标位置, 持续时间);

        if (完成回调 != null)
        {
            当前移动动画.OnComplete(() => 完成回调());
        }
    }

    private void OnDisable()
    {
        if (弹动协程 != null)
        {
            StopCoroutine(弹动协程);
            弹动协程 = null;
        }
        当前移动动画?.Kill();
        当前移动动画 = null;
        // Disabling also resets the value, so a reused object starts at 1 until 设置价值 runs.
        货币价值 = 1;
    }
}
