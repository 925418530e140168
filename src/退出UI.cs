/*
 * Runs the in-battle exit confirmation dialog. Each time it is enabled it shakes its scale and
 * saves at once. One button tears down the battle and returns to the title screen, and the other
 * asks the exit guard to quit.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class 退出UI : MonoBehaviour
{
    private void OnEnable()
    {
        transform.DOShakeScale(0.2f, 0.3f);

        // 弹出确认框的瞬间先保一次当前标题返回快照，防止被后续事件覆盖
        try
        {
            if (层级.Instance != null && 层级.Instance.存档 != null)
            {
                层级.Instance.存档.授权返回标题立即保存一次();
                层级.Instance.存档.立即保存游戏();
            }
        }
        catch
        {
            Debug.LogWarning("[退出UI] 弹出确认框时立即保存失败");
        }
    }

    public void Click_返回标题()
    {
        var 招募 = 层级.Instance.招募UI.GetComponent<招募>();
        Transform 容器trans = 招募.容器;
        // Empties the second child of each of the recruit container's first three slots; this
        // throws if any of them is missing.
        删除子级(容器trans.GetChild(0).GetChild(1));
        删除子级(容器trans.GetChild(1).GetChild(1));
        删除子级(容器trans.GetChild(2).GetChild(1));

        声音.Instance.播放UI按钮();
        层级.Instance.设置UI.SetActive(false);
        // 返回标题：立即取消传送/过场协程，避免继续创建角色
        层级.Instance.存档?.作废当前切换流程("返回标题");
        层级.Instance.存档?.取消切换流程残留("返回标题");
        层级.Instance.战斗画面.GetComponent<战斗画面>()?.强制清理返回标题残留("返回标题");
        层级.Instance.存档?.清理层级();
        层级.Instance.战斗画面.SetActive(false);


        层级.Instance.标题画面.SetActive(true);
        gameObject.SetActive(false);
        GamePlay.Instance.初始化游戏();

    }

    public void 删除子级(Transform t)
    {
        if (t.childCount > 0)
        {
            // Unity's Destroy takes effect at the end of the frame, so destroying children while
            // looping over them does not shift the loop.
            foreach (Transform c in t)
            {
                Destroy(c.gameObject);
            }
        }
    }
    public void Click_退出游戏()
    {
        声音.Instance.播放UI按钮();
        应用退出守卫.请求退出("战斗内退出UI");
    }
}
