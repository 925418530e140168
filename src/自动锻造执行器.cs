using System.Collections;
using UnityEngine;

/// <summary>
/// 锻造台UI 的自动锻造：锻造台UI.获取自动锻造器 按需挂到锻造台上并回填 锻造台。
/// 以锻造台第一格材料逐轮抽词条（每轮扣一份材料），抽到正面词条即提交到置入装备并停止，
/// 负面词条丢弃后继续；材料用尽、出错或调用 停止自动锻造 时结束，并恢复装备锁定状态。
/// </summary>
public class 自动锻造执行器 : MonoBehaviour
{
    public 锻造台UI 锻造台;
    public bool 自动锻造中;
    public float 每轮间隔秒 = 0.05f;

    private Coroutine 自动协程;

    public void 打开自动锻造面板()
    {
        if (锻造台 == null)
        {
            锻造台 = GetComponent<锻造台UI>();
        }
        if (锻造台 == null || 自动锻造中)
        {
            return;
        }
        if (锻造台.置入装备 == null)
        {
            锻造台.显示自动锻造提示(锻造台.本地化("自动锻造_UI_当前没有可操作装备"));
            return;
        }
        if (获取首个材料项() == null)
        {
            锻造台.显示自动锻造提示(锻造台.本地化("自动锻造_UI_材料扣减失败"));
            return;
        }
        自动锻造中 = true;
        锻造台.开始自动锻造上下文(锻造台.置入装备);
        自动协程 = StartCoroutine(自动锻造循环());
    }

    public void 停止自动锻造()
    {
        if (!自动锻造中 && 自动协程 == null)
        {
            return;
        }
        自动锻造中 = false;
        if (自动协程 != null)
        {
            StopCoroutine(自动协程);
            自动协程 = null;
        }
        if (锻造台 != null)
        {
            锻造台.结束自动锻造上下文();
        }
    }

    private void OnDisable()
    {
        停止自动锻造();
    }

    private 材料项 获取首个材料项()
    {
        if (锻造台 == null || 锻造台.锻造材料容器 == null)
        {
            return null;
        }
        foreach (Transform 子项 in 锻造台.锻造材料容器)
        {
            材料项 槽 = 子项.GetComponent<材料项>();
            if (槽 != null && 槽.材料 != null)
            {
                return 槽;
            }
        }
        return null;
    }

    private IEnumerator 自动锻造循环()
    {
        string 结果文本 = string.Empty;
        while (自动锻造中)
        {
            材料项 槽 = 获取首个材料项();
            if (槽 == null)
            {
                结果文本 = 锻造台.本地化("自动锻造_UI_材料扣减失败");
                break;
            }
            锻造材料base 材料 = 槽.材料;
            System.Collections.Generic.List<词条base> 词条池 = 锻造台.获取可锻造词条池预览(材料, 材料.锻造类型, 锻造台.置入装备);
            if (词条池 == null || 词条池.Count == 0)
            {
                结果文本 = 锻造台.本地化("自动锻造_UI_当前词条池为空");
                break;
            }
            // 替换类材料替换格子上指定的词条，其余材料追加。
            词条base 指定替换词条 = 槽.是否已经指定词条 ? 槽.特殊词条引用 : null;
            词条base 新词条;
            string 错误;
            if (!锻造台.自动锻造应用词条结果(材料.锻造类型, 槽, 材料.物品名字, 锻造台.获取随机词条(词条池), 指定替换词条, out 新词条, out 错误))
            {
                结果文本 = 错误;
                break;
            }
            if (新词条.正面词条)
            {
                if (!锻造台.自动锻造提交词条结果(材料.锻造类型, 指定替换词条, 新词条, out 错误))
                {
                    结果文本 = 错误;
                    break;
                }
                结果文本 = 锻造台.自动锻造最新结果文本;
                break;
            }
            锻造台.自动锻造丢弃词条结果(新词条);
            yield return new WaitForSeconds(每轮间隔秒);
        }
        自动协程 = null;
        停止自动锻造();
        if (!string.IsNullOrEmpty(结果文本))
        {
            锻造台.显示自动锻造提示(结果文本);
        }
    }
}
