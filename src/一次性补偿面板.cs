/*
 * Grants a one-time compensation of gold and diamonds once per save. Granting adds 补偿ID to the
 * save's 补偿已领取ID list, and both the visibility check and the grant refuse a save that already
 * lists it. 触发场景内补偿检查 collects every panel instance and waits a frame before showing or hiding
 * each one in a loaded scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 旧存档的一次性补偿面板。
/// 每个存档只发一次：领取后 补偿ID 记入 存档类.补偿已领取ID；新建的存档（新建存档不触发一次性补偿）
/// 不显示本面板，由 模式选择面板 决定发放（静默发放奖励）或只记为已领取。
/// </summary>
public class 一次性补偿面板 : MonoBehaviour
{
    public string 补偿ID = "comp_2026_02";
    public int 补偿金币;
    public int 补偿钻石;

    /// <summary>
    /// 切换存档槽时调用。检查推迟一帧，让同一调用里新建存档的标记先写好。
    /// </summary>
    public static void 触发场景内补偿检查()
    {
        // FindObjectsOfTypeAll also returns inactive objects and prefab assets, so hidden panels
        // can be reactivated; this is why the scene check later filters out assets.
        一次性补偿面板[] 面板列表 = Resources.FindObjectsOfTypeAll<一次性补偿面板>();
        if (面板列表 == null || 面板列表.Length == 0 || 层级.Instance == null)
        {
            return;
        }
        层级.Instance.StartCoroutine(延迟检查(面板列表));
    }

    private static IEnumerator 延迟检查(一次性补偿面板[] 面板列表)
    {
        yield return null;
        for (int i = 0; i < 面板列表.Length; i++)
        {
            // 只管场景里的面板，不动预制体资源。
            if (面板列表[i] != null && 面板列表[i].gameObject.scene.IsValid())
            {
                面板列表[i].gameObject.SetActive(面板列表[i].可领取());
            }
        }
    }

    /// <summary>
    /// 面板上的领取按钮：发放、存档并关闭面板。
    /// </summary>
    public void 点击领取()
    {
        if (!可领取())
        {
            gameObject.SetActive(false);
            return;
        }
        // The save is written right after the grant, so the recorded id persists.
        静默发放奖励();
        层级.Instance?.存档?.保存游戏();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 不经面板直接发放并记为已领取；已领取过的存档不再发放。存档由调用方保存。
    /// </summary>
    public void 静默发放奖励()
    {
        存档类 存档 = 获取当前存档();
        if (存档 == null || string.IsNullOrEmpty(补偿ID))
        {
            return;
        }
        if (存档.补偿已领取ID == null)
        {
            存档.补偿已领取ID = new List<string>();
        }
        if (存档.补偿已领取ID.Contains(补偿ID))
        {
            return;
        }
        // The id is recorded before currency is added. It stays recorded even when
        // GamePlay.Instance is null and nothing is granted.
        存档.补偿已领取ID.Add(补偿ID);

        GamePlay 游戏 = GamePlay.Instance;
        if (游戏 != null)
        {
            // Max with 0 keeps a negative amount from deducting currency.
            游戏.增加金币(Mathf.Max(0, 补偿金币));
            游戏.增加钻石(Mathf.Max(0, 补偿钻石));
            游戏.刷新资源();
        }
    }

    private bool 可领取()
    {
        存档类 存档 = 获取当前存档();
        return 存档 != null && !存档.新建存档不触发一次性补偿 && !string.IsNullOrEmpty(补偿ID)
            && (存档.补偿已领取ID == null || !存档.补偿已领取ID.Contains(补偿ID));
    }

    private static 存档类 获取当前存档()
    {
        if (层级.Instance == null || 层级.Instance.存档 == null)
        {
            return null;
        }
        return 层级.Instance.存档.获取当前玩家存档类();
    }
}
