/*
 * Runs as one coroutine, with 自动锻造中 as its run flag and 自动协程 as its handle; 打开自动锻造面板 starts it,
 * and 停止自动锻造 is the single exit that ends the 锻造台 context.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 锻造台UI 的自动锻造：锻造台UI.获取自动锻造器 按需挂到锻造台上并回填 锻造台。
/// 以锻造台第一格材料逐轮抽词条（每轮扣一份材料，格子用完后从工具小包扣同名材料），抽到正面词条即提交到置入装备并停止，
/// 负面词条丢弃后继续；锻造台上挂有 锻造目标模板 时改为提交模板认可的词条，直到模板达成、尝试次数用尽或连续无提升达到阈值；
/// 材料用尽、出错或调用 停止自动锻造 时结束，并恢复装备锁定状态。
/// </summary>
public class 自动锻造执行器 : MonoBehaviour
{
    public 锻造台UI 锻造台;
    public bool 自动锻造中;
    public float 每轮间隔秒 = 0.05f;

    private Coroutine 自动协程;

    public void 打开自动锻造面板()
    {
        // The 锻造台 reference is taken from the same object when it was not assigned.
        if (锻造台 == null)
        {
            锻造台 = GetComponent<锻造台UI>();
        }
        // A second open while a run is active is ignored.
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
        // The context is opened before the coroutine starts; every exit goes through 停止自动锻造, which
        // closes it.
        锻造台.开始自动锻造上下文(锻造台.置入装备);
        自动协程 = StartCoroutine(自动锻造循环());
    }

    public void 停止自动锻造()
    {
        // Returns at once when nothing is running, so repeated calls do nothing.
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
        // Disabling the object ends the run and closes the 锻造台 context.
        停止自动锻造();
    }

    private 材料项 获取首个材料项()
    {
        if (锻造台 == null || 锻造台.锻造材料容器 == null)
        {
            return null;
        }
        // Returns the first slot in child order that holds a material; empty slots are skipped.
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
        锻造目标模板 目标 = 锻造台.GetComponent<锻造目标模板>();
        int 尝试次数 = 0;
        int 无提升轮数 = 0;
        材料项 槽 = null;
        锻造材料base 材料 = null;
        System.Collections.Generic.List<词条base> 词条池 = null;
        词条base 指定替换词条 = null;
        while (自动锻造中 && (目标 == null || !目标.是否达成(锻造台.置入装备)))
        {
            // 格子里的材料用完后沿用上一轮的材料，由 自动锻造消耗一个材料 从工具小包扣，小包也没有时报材料扣减失败。
            槽 = 获取首个材料项() ?? 槽;
            // On the first round 槽 is set, because 打开自动锻造面板 refuses to start without a material
            // slot.
            if (槽.材料 != null)
            {
                材料 = 槽.材料;
                词条池 = 锻造台.获取可锻造词条池预览(材料, 材料.锻造类型, 锻造台.置入装备);
                // 替换类材料替换格子上指定的词条，其余材料追加。
                指定替换词条 = 槽.是否已经指定词条 ? 槽.特殊词条引用 : null;
            }
            if (词条池 == null || 词条池.Count == 0)
            {
                结果文本 = 锻造台.本地化("自动锻造_UI_当前词条池为空");
                break;
            }
            // The count before this round is kept to tell whether the round raised it.
            int 已满足数 = 目标 != null ? 目标.已满足必需词条数(锻造台.置入装备) : 0;
            词条base 新词条;
            string 错误;
            if (!锻造台.自动锻造应用词条结果(材料.锻造类型, 槽, 材料.物品名字, 锻造台.获取随机词条(词条池), 指定替换词条, out 新词条, out 错误))
            {
                结果文本 = 错误;
                break;
            }
            // 有锻造目标模板时按模板取舍词条，直到达成、尝试次数用尽或连续无提升达到阈值；没有时抽到正面词条即停。
            if (目标 != null ? 目标.词条合格(新词条) : 新词条.正面词条)
            {
                if (!锻造台.自动锻造提交词条结果(材料.锻造类型, 指定替换词条, 新词条, out 错误))
                {
                    结果文本 = 错误;
                    break;
                }
                结果文本 = 锻造台.自动锻造最新结果文本;
                if (目标 == null)
                {
                    break;
                }
            }
            else
            {
                锻造台.自动锻造丢弃词条结果(新词条);
            }
            if (目标 != null)
            {
                // A round that raises the satisfied count resets the counter; otherwise it grows,
                // so three non-improving rounds in a row give 3.
                无提升轮数 = 目标.已满足必需词条数(锻造台.置入装备) > 已满足数 ? 0 : 无提升轮数 + 1;
                if (++尝试次数 >= 目标.最大尝试次数 || 无提升轮数 >= 目标.连续无提升停机阈值)
                {
                    break;
                }
            }
            yield return new WaitForSeconds(每轮间隔秒);
        }
        // The handle is cleared first so 停止自动锻造 does not stop this coroutine during its last
        // lines.
        自动协程 = null;
        停止自动锻造();
        if (!string.IsNullOrEmpty(结果文本))
        {
            // Shown only when the run left a message.
            锻造台.显示自动锻造提示(结果文本);
        }
    }
}
