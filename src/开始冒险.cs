/*
 * Implements a start-adventure button. While the title screen is creating a new save, the button
 * destroys itself. Otherwise it mirrors the auto-revive flag on a checkmark, and when that flag is
 * on outside the first tutorial step, it starts combat immediately. Starting combat goes through
 * 战斗画面 and then destroys the button, and OnDestroy also destroys the linked sleep-effect objects.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class 开始冒险 : MonoBehaviour
{
    public List<GameObject> 睡眠效果;
    public GameObject 勾;

    private bool 处于新建存档标题态()
    {
        // The title state counts as blocked in either of two cases: the save forbids entering
        // combat, or a new save is being created while the title screen is active. If any
        // singleton is null, the result is false.
        if (层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.处于标题态禁止进入战斗(out _))
            return true;
        return 层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.正在创建新存档
            && 层级.Instance.标题画面 != null && 层级.Instance.标题画面.activeInHierarchy;
    }

    void Start()
    {
        if (处于新建存档标题态())
        {
            Destroy(gameObject);
            return;
        }
        勾.SetActive(GamePlay.Instance.自动复活);
        if(GamePlay.Instance.自动复活)
        {
            if (新手引导管理器.Instance == null || !新手引导管理器.Instance.处于新手第一步)
                Click_开始冒险();
        }
    }
    private void OnDestroy()
    {
        if(睡眠效果.Count >0)
        {
            foreach(GameObject child in 睡眠效果)
            {
                Destroy(child);
            }
        }
    }

    public void Click_自动复活()
    {
        
        if (GamePlay.Instance.自动复活)
            GamePlay.Instance.自动复活 = false;
        else
            GamePlay.Instance.自动复活 = true;
        勾.SetActive(GamePlay.Instance.自动复活);
        // Toggling auto-revive saves the game at once, so the setting persists.
        层级.Instance.存档.保存游戏();
    }

    public void Click_开始冒险()
    {
        if (处于新建存档标题态())
        {
            Debug.LogWarning("[开始冒险] 已拦截标题态开始冒险");
            Destroy(gameObject);
            return;
        }
        var guide = 新手引导管理器.Instance;
        声音.Instance.播放UI按钮();
        // The tutorial is notified only after combat entry has started, and the scene UI is shown
        // afterwards.
        层级.Instance.战斗画面.GetComponent<战斗画面>().开始进入战斗();
        if (guide != null)
        {
            guide.第一场战斗开始();
        }
        层级.Instance.战斗画面.GetComponent<战斗画面>().显示进入场景UI();
        Destroy(gameObject);
    }
}
