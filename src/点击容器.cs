/*
 * Drives one storage slot, or the collection button, in the inventory UI and forwards clicks and
 * hover to 背包管理. A click opens the collection page or an unlocked slot; if the slot is locked and
 * gold suffices, it buys the next storage slot, saves, and notifies the tutorial. Hover scales the
 * slot and toggles an optional highlight.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class 点击容器 : MonoBehaviour
{
    public 背包管理 背包管理;
    public int 序号;
    public bool 解锁;
    public bool 作为藏品按钮;

    public int 金额;

    private Transform _悬停高亮;

    void Start()
    {
        // The highlight is the fourth child; slots with three or fewer children get none.
        _悬停高亮 = transform.childCount > 3 ? transform.GetChild(3) : null;
        if (_悬停高亮 != null) _悬停高亮.gameObject.SetActive(false);
    }

    public void clikc_this()
    {
        if (背包管理 == null || GamePlay.Instance == null) return;
        if (作为藏品按钮)
        {
            背包管理.Click_进入藏品页();
        }
        else if (解锁)
        {
            背包管理.Click_点击仓库格子(序号);
        }
        else if (GamePlay.Instance.检查金币余额(金额))
        {
            // The count before purchase is kept so the tutorial receives both old and new values.
            // Tutorial exceptions are swallowed after gold is spent and the game is saved.
            int 原已解锁仓库 = GamePlay.Instance.已解锁仓库;
            GamePlay.Instance.减少金币(金额);
            GamePlay.Instance.设置已解锁仓库(GamePlay.Instance.已解锁仓库 + 1);
            背包管理.Click_点击仓库格子(序号);
            层级.Instance.存档.保存游戏();
            try
            {
                新手引导管理器.Instance?.仓库扩展完成(
                    序号, 原已解锁仓库, GamePlay.Instance.已解锁仓库);
            }
            catch { }
        }
    }

    // 进入容器时调用
    public void 进入容器()
    {
        if (作为藏品按钮)
        {
            背包管理.鼠标进入容器 = this;
        }
        else if (解锁 && GamePlay.Instance != null && GamePlay.Instance.是否有效背包目标索引(序号))
        {
            // Only unlocked slots with a valid index become the hover target; 退出容器 clears it
            // unconditionally.
            背包管理.鼠标进入容器 = this;
        }
        transform.DOScale(1.1f, 0.1f);
        if (_悬停高亮 != null) _悬停高亮.gameObject.SetActive(true);
    }

    // 退出容器时调用
    public void 退出容器()
    {
        背包管理.鼠标进入容器 = null;
        transform.DOScale(1f, 0.1f);
        if (_悬停高亮 != null) _悬停高亮.gameObject.SetActive(false);
    }
}
