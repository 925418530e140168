/*
 * Keeps a world-space health bar in step with its 角色: fill, "current/max" text, position and name.
 * Fill and text are rebuilt only when the current or maximum health changes. Position and name are
 * refreshed on a 0.05-second tick, with the offset scaled by the 设置UI scene scale. When health
 * reaches zero, a non-BOSS bar hides at once, while a dead BOSS bar shows 0 for 死亡延迟时间 seconds
 * before hiding.
 */
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class 血条 : MonoBehaviour
{
    public Image 图片;
    public TextMeshProUGUI 生命数字;
    public character 角色;
    public Vector3 偏移;
    public TextMeshProUGUI 名字;
    private float 死亡计时器;
    private bool 已开始死亡计时;
    private 设置UI _缓存设置UI;
    private float 死亡延迟时间 = 2f;

    private string _上次名字;
    /// <summary>
    /// -1 can never equal a positive health, so the first live frame always writes the fill and the
    /// text.
    /// </summary>
    private long _上次hp = -1L;
    private long _上次maxHP = -1L;
    private float _场景缩放 = 1f;
    private float _更新计时器;
    private const float _更新间隔 = 0.05f;

    void Update()
    {
        if ((bool)角色)
        {
            long num = 角色.获取有效当前生命();
            long num2 = 角色.获取显示用有效最大生命();
            if (num <= 0)
            {
                // A BOSS with health at or below zero that is not yet in the 死亡 state stays
                // visible, and its timer does not run.
                bool num3 = 角色.状态 == 角色状态.死亡;
                if (角色.类型 == character.角色类型.BOSS && num3 && !已开始死亡计时)
                {
                    已开始死亡计时 = true;
                    死亡计时器 = 0f;
                    图片.fillAmount = 0f;
                    if ((bool)GamePlay.Instance)
                    {
                        生命数字.text = "0/" + GamePlay.Instance.获取符号法显示文本(num2);
                    }
                    else
                    {
                        生命数字.text = "0/" + num2;
                    }
                    _上次hp = 0L;
                    _上次maxHP = num2;
                }
                else if (角色.类型 != character.角色类型.BOSS || num3 && 死亡计时器 >= 死亡延迟时间)
                {
                    ((Component)this).gameObject.SetActive(false);
                    return;
                }
                // The countdown grows by frame time. With 死亡延迟时间 = 2, the bar hides on the first
                // frame after two seconds have passed.
                if (已开始死亡计时)
                {
                    死亡计时器 += Time.deltaTime;
                }
            }
            else
            {
                // Health above zero resets the countdown, so a revived BOSS starts a fresh delay
                // after its next death.
                已开始死亡计时 = false;
                死亡计时器 = 0f;
                if (num != _上次hp || num2 != _上次maxHP)
                {
                    _上次hp = num;
                    _上次maxHP = num2;
                    // Divides as double before narrowing. Health 250 of 1000 gives a fill of 0.25,
                    // and a maximum of 0 or below gives an empty bar.
                    图片.fillAmount = ((_上次maxHP > 0) ? (float)((double)_上次hp / (double)_上次maxHP) : 0f);
                    if ((bool)GamePlay.Instance)
                    {
                        生命数字.text = GamePlay.Instance.获取符号法显示文本(_上次hp) + "/" + GamePlay.Instance.获取符号法显示文本(_上次maxHP);
                    }
                    else
                    {
                        生命数字.text = _上次hp + "/" + _上次maxHP;
                    }
                }
            }

            _更新计时器 += Time.deltaTime;
            if (_更新计时器 >= _更新间隔)
            {
                _更新计时器 = 0f;
                // The 设置UI lookup is retried on every tick until it succeeds. Until then, _场景缩放
                // keeps its last value, which starts at 1.
                if (_缓存设置UI == null && 层级.Instance != null && 层级.Instance.设置UI != null)
                {
                    _缓存设置UI = 层级.Instance.设置UI.GetComponent<设置UI>();
                }
                if (_缓存设置UI != null)
                {
                    _场景缩放 = _缓存设置UI.场景缩放;
                }
                ((Component)this).transform.position = ((Component)角色).transform.position + 偏移 * _场景缩放;
                if (角色.Cname != _上次名字)
                {
                    _上次名字 = 角色.Cname;
                    名字.text = _上次名字;
                }
            }
        }
        else
        {
            ((MonoBehaviour)this).StartCoroutine(延迟隐藏血条());
        }
    }

    /// <summary>
    /// Waits one frame and hides the bar only if 角色 is still null, so a character assigned during
    /// that frame keeps its bar.
    /// </summary>
    private IEnumerator 延迟隐藏血条()
    {
        yield return null;
        if (角色 == null)
        {
            ((Component)this).gameObject.SetActive(false);
        }
    }
}
