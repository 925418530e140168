/*
 * Shows a one-time mode choice to a player whose current save still has 新建存档不触发一次性补偿 set, and then
 * applies the choice. Button listeners and hover colours are reapplied on Awake, OnEnable and
 * 初始化并检查一次, and the last of these also decides visibility from the save. Picking 休闲 grants the
 * compensation through 旧补偿面板, while picking 生存 only records its id as claimed. Both paths then top
 * up starting resources, clear the flag, save, hide the panel, refresh resources and try the first
 * tutorial step.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class 模式选择面板 : MonoBehaviour
{
    [Header("UI 引用")]
    public GameObject 面板根;
    public Button 生存模式按钮;
    public Button 休闲模式按钮;

    [Header("悬停效果")]
    public 模式选择悬停效果 生存模式悬停效果;
    public 模式选择悬停效果 休闲模式悬停效果;
    public Color 生存描边颜色 = new Color(0.2f, 0.85f, 1f, 1f);
    public Color 休闲描边颜色 = new Color(1f, 0.78f, 0.2f, 1f);
    public Vector3 悬停缩放 = new Vector3(1.06f, 1.06f, 1f);

    [Header("补偿")]
    public 一次性补偿面板 旧补偿面板;
    public string 旧补偿ID = "comp_2026_02";
    /// <summary>
    /// Lets 绑定按钮 skip work once listeners are attached, and stays false when neither button is
    /// assigned.
    /// </summary>
    private bool _已绑定;

    // ===================================
    // 自动生命周期检测 (杜绝漏调用)
    // ===================================

    private void Awake()
    {
        绑定按钮();
        初始化悬停效果();
    }

    private void OnEnable()
    {
        // 当界面每次被激活时，检查绑定，防止失效
        绑定按钮();
        初始化悬停效果();
    }

    // 这个方法由初始化流程调用
    public void 初始化并检查一次()
    {
        绑定按钮();
        初始化悬停效果();
        if (!引用完整())
        {
            设置面板显示(false);
            return;
        }

        层级 p = 层级.Instance;
        存档类 j = p != null ? p.存档?.获取当前玩家存档类() : null;
        
        // The panel is shown only when a current save exists and still has the flag set, so a
        // missing 层级 or save hides it.
        bool should_show = (j != null && j.新建存档不触发一次性补偿);
        设置面板显示(should_show);
    }

    private bool 引用完整()
    {
        bool ready = 面板根 != null && 生存模式按钮 != null && 休闲模式按钮 != null &&
                     生存模式悬停效果 != null && 休闲模式悬停效果 != null && 旧补偿面板 != null;

        if (!ready)
        {
            Debug.LogError("[模式选择] 引用未完整绑定，请通过 Inspector/MCP 赋值：面板根、生存模式按钮、休闲模式按钮、生存/休闲悬停效果、旧补偿面板。", this);
        }

        return ready;
    }

    private void 设置面板显示(bool 显示)
    {
        var p = 面板根 != null ? 面板根 : gameObject;
        // The resource tip is closed only while the panel is visible in the hierarchy, before the
        // panel is deactivated.
        if (!显示 && p.activeInHierarchy)
        {
            关闭资源提示();
        }

        if (p.activeSelf != 显示)
        {
            p.SetActive(显示);
        }
    }

    private void OnDisable()
    {
        关闭资源提示();
    }

    private static void 关闭资源提示()
    {
        if (层级.Instance != null && 层级.Instance.资源提示框 != null)
        {
            层级.Instance.资源提示框.SetActive(false);
        }
    }

    private void 绑定按钮()
    {
        if (_已绑定 && 生存模式按钮 != null && 休闲模式按钮 != null)
        {
            return;
        }

        // Removing before adding keeps each button at one listener even though this runs again
        // from OnEnable.
        if (生存模式按钮 != null)
        {
            生存模式按钮.onClick.RemoveListener(选择生存模式);
            生存模式按钮.onClick.AddListener(选择生存模式);
        }

        if (休闲模式按钮 != null)
        {
            休闲模式按钮.onClick.RemoveListener(选择休闲模式);
            休闲模式按钮.onClick.AddListener(选择休闲模式);
        }

        // The early return needs both buttons, so with only one assigned this rebinds on every
        // call, which remove-then-add keeps to a single listener.
        _已绑定 = 生存模式按钮 != null || 休闲模式按钮 != null;
    }

    private void 初始化悬停效果()
    {
        if (生存模式悬停效果 != null)
        {
            生存模式悬停效果.描边颜色 = 生存描边颜色;
            生存模式悬停效果.悬停缩放 = 悬停缩放;
        }

        if (休闲模式悬停效果 != null)
        {
            休闲模式悬停效果.描边颜色 = 休闲描边颜色;
            休闲模式悬停效果.悬停缩放 = 悬停缩放;
        }
    }
    // ===================================
    // 按钮点击逻辑
    // ===================================

    public void 选择生存模式() { 完成选择(false); }
    public void 选择休闲模式() { 完成选择(true); }

    // 发放补偿 + 消除弹窗
    // ===================================

    private void 完成选择(bool 发放补偿)
    {
        var 层级实例 = 层级.Instance;
        var 存档 = 层级实例 != null ? 层级实例.存档 : null;
        var 存档类 = 存档 != null ? 存档.获取当前玩家存档类() : null;
        // Nothing happens unless the save still has the flag, so once a choice has been applied,
        // further clicks do nothing.
        if (存档类 == null || !存档类.新建存档不触发一次性补偿)
        {
            return;
        }
        if (!引用完整()) { return; }

        // 选择休闲模式时发放补偿，否则只标记为已领取
        if (发放补偿)
        {
            旧补偿面板.静默发放奖励();
        }
        else
        {
            // The panel's own 补偿ID takes precedence, and 旧补偿ID is the fallback when it is null or
            // empty. The id is added to the claimed list at most once.
            string 补偿Id = !string.IsNullOrEmpty(旧补偿面板.补偿ID) ? 旧补偿面板.补偿ID : 旧补偿ID;
            if (!string.IsNullOrEmpty(补偿Id))
            {
                if (存档类.补偿已领取ID == null) { 存档类.补偿已领取ID = new System.Collections.Generic.List<string>(); }
                if (!存档类.补偿已领取ID.Contains(补偿Id)) { 存档类.补偿已领取ID.Add(补偿Id); }
            }
        }

        // Resources are topped up before the flag is cleared and the game is saved, so the saved
        // file holds the raised values.
        补足新存档初始资源(存档类, GamePlay.Instance);
        存档类.新建存档不触发一次性补偿 = false;

        if (存档 != null)
        {
            存档.保存游戏();
        }

        设置面板显示(false);
        GamePlay.Instance?.资源?.刷新资源();
        GamePlay.Instance?.刷新资源();
        新手引导管理器.Instance?.尝试触发新手第一步对话();
    }

    private static void 补足新存档初始资源(存档类 存档, GamePlay 游戏)
    {
        if (存档.资源数据 == null) { 存档.资源数据 = new 资源存档类(); }
        var 资源 = 存档.资源数据;
        var UI资源 = 游戏 != null ? 游戏.资源 : null;

        // Each resource becomes the larger of 500 and either the live UI value or, without a UI,
        // the saved value; for example 120 becomes 500 and 800 stays 800. The results are then
        // copied back to the UI.
        资源.树枝 = Mathf.Max(UI资源 != null ? UI资源.树枝 : 资源.树枝, 500);
        资源.松木 = Mathf.Max(UI资源 != null ? UI资源.松木 : 资源.松木, 500);
        资源.橡木 = Mathf.Max(UI资源 != null ? UI资源.橡木 : 资源.橡木, 500);
        资源.胡桃 = Mathf.Max(UI资源 != null ? UI资源.胡桃 : 资源.胡桃, 500);
        资源.银木 = Mathf.Max(UI资源 != null ? UI资源.银木 : 资源.银木, 500);
        资源.水 = Mathf.Max(UI资源 != null ? UI资源.水 : 资源.水, 500);
        资源.废料 = Mathf.Max(UI资源 != null ? UI资源.废料 : 资源.废料, 500);

        if (UI资源 != null)
        {
            UI资源.树枝 = 资源.树枝;
            UI资源.松木 = 资源.松木;
            UI资源.橡木 = 资源.橡木;
            UI资源.胡桃 = 资源.胡桃;
            UI资源.银木 = 资源.银木;
            UI资源.水 = 资源.水;
            UI资源.废料 = 资源.废料;
        }

        if (游戏 != null)
        {
            // Gold is raised to at least 100000 only when its 十亿 counter is zero; with a nonzero
            // counter the lower part is left unchanged. Diamonds follow the same rule, and the
            // save then copies all four values from the game.
            if (游戏.金币十亿 == 0)
            {
                游戏.金币 = System.Math.Max(游戏.金币, 100000L);
            }
            if (游戏.钻石十亿 == 0)
            {
                游戏.钻石 = System.Math.Max(游戏.钻石, 100000L);
            }

            存档.金币 = 游戏.金币;
            存档.钻石 = 游戏.钻石;
            存档.金币十亿 = 游戏.金币十亿;
            存档.钻石十亿 = 游戏.钻石十亿;
        }
        else
        {
            if (存档.金币十亿 == 0)
            {
                存档.金币 = System.Math.Max(存档.金币, 100000L);
            }
            if (存档.钻石十亿 == 0)
            {
                存档.钻石 = System.Math.Max(存档.钻石, 100000L);
            }
        }
    }
}
