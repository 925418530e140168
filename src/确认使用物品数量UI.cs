/*
 * Implements a single shared confirmation dialog. 打开 stores the target item and callback, limits
 * the slider to between 1 and the item count capped by the per-use limit, and shows the dialog;
 * the slider then updates the label through 刷新标题. 是 clamps the chosen count against the current
 * stack and limit and invokes the callback once, while 否 discards it. Update closes the dialog if
 * the item disappears while it waits. Component references are resolved once in 初始化组件, which also
 * sets Instance.
 */
using System;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 使用物品确认弹窗：滑条调整数量并二次确认后再执行，取消则丢弃本次点击。
/// 预制体须包含子节点：
/// 描述（TMP）、数量Slider（含 TMPro「标题」显示当前数量）、是、否 Button。
/// </summary>
public class 确认使用物品数量UI : MonoBehaviour
{
    /// <summary>全局弹窗节点。</summary>
    public static 确认使用物品数量UI Instance { get; private set; }

    private TextMeshProUGUI _描述文本;
    private TextMeshProUGUI _数量文本;
    private Slider _数量滑条;
    private Button _是按钮;
    private Button _否按钮;
    private bool _已初始化;

    private Goodsbase _目标物品;
    private Action<int> _使用回调;
    private string _描述首行;
    /// <summary>
    /// int.MaxValue means there is no limit beyond the stack size.
    /// </summary>
    private int _单次使用上限 = int.MaxValue;
    /// <summary>
    /// This flag tells a dialog that was never opened apart from one whose item was destroyed.
    /// </summary>
    private bool _已打开过;

    private void Awake()
    {
        初始化组件();
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>获取全局弹窗（优先复用已有 Instance，否则在场景中查找，含未激活对象）。</summary>
    public static 确认使用物品数量UI 获取弹窗()
    {
        if (Instance != null)
            return Instance;
        // Awake does not run on an object that has never been active, so an inactive dialog found
        // here is initialized explicitly. Only the first match is used.
        var found = FindObjectsByType<确认使用物品数量UI>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        if (found.Length == 0 || found[0] == null)
            return null;
        Instance = found[0];
        Instance.初始化组件();
        return Instance;
    }

    private void 初始化组件()
    {
        // This guard ensures that repeated calls from Awake, 获取弹窗 and 打开 add the listeners only
        // once.
        if (_已初始化)
            return;
        Instance = this;
        _描述文本 = transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        var 数量容器 = transform.Find("数量Slider");
        _数量滑条 = 数量容器 != null ? 数量容器.GetComponent<Slider>() : null;
        var 标题Tr = 数量容器 != null ? 数量容器.Find("标题") : null;
        _数量文本 = 标题Tr != null ? 标题Tr.GetComponent<TextMeshProUGUI>() : null;
        // The slider and its 标题 are optional, but children named 是 and 否 must exist because their
        // Find results are dereferenced directly.
        _是按钮 = transform.Find("是").GetComponent<Button>();
        _否按钮 = transform.Find("否").GetComponent<Button>();
        if (_数量滑条 != null)
            _数量滑条.onValueChanged.AddListener(刷新标题);
        if (_是按钮 != null)
            _是按钮.onClick.AddListener(Click_是);
        if (_否按钮 != null)
            _否按钮.onClick.AddListener(Click_否);
        _已初始化 = true;
    }

    private void Update()
    {
        if (!gameObject.activeSelf)
            return;
        // 等待点击时物品可能被其他系统销毁；避免弹窗永久卡住
        if (_目标物品 == null && gameObject.activeInHierarchy)
        {
            // 从未打开过且没有回调时不处理
            if (_使用回调 == null && !_已打开过)
                return;
            gameObject.SetActive(false);
        }
    }

    /// <param name="描述首行">不含数量的描述</param>
    /// <param name="单次使用上限">0 表示仅按背包数量。</param>
    public void 打开(
        Goodsbase 物品,
        Action<int> 使用回调,
        string 描述首行,
        int 单次使用上限 = 0)
    {
        初始化组件();
        _目标物品 = 物品;
        _使用回调 = 使用回调;
        _已打开过 = true;
        // For example, with limit 0 and a stack of 7, the slider runs from 1 to 7. With limit 5 it
        // runs from 1 to 5 and starts at 5, and an empty or missing stack gives 1.
        _单次使用上限 = 单次使用上限 > 0 ? 单次使用上限 : int.MaxValue;
        int 初值 = Mathf.Min(Mathf.Max(1, 物品 != null ? 物品.数量 : 1), _单次使用上限);
        _数量滑条.wholeNumbers = true;
        _数量滑条.minValue = 1;
        _数量滑条.maxValue = 初值;
        // The value is set without notifying listeners, so 刷新标题 does not run before _描述首行 is set;
        // the label is refreshed explicitly afterwards.
        _数量滑条.SetValueWithoutNotify(初值);
        _描述首行 = 描述首行;
        刷新标题(初值);
        gameObject.SetActive(true);
    }

    private void 刷新标题(float 数值)
    {
        if (!_已初始化)
            return;
        int n = Mathf.RoundToInt(数值);
        string 标题 = LocalizationManager.GetTranslation("使用数量", true, 0, true, false, null, null, true);
        // If the translation is missing or comes back as the term itself, the built-in format is
        // used; either format must contain {0} for the count.
        if (string.IsNullOrEmpty(标题) || 标题 == "使用数量")
            标题 = "使用数量：{0}";
        string 数量标签 = string.Format(标题, n);
        if (_数量文本 != null)
        {
            _数量文本.text = 数量标签;
            if (_描述文本 != null)
                _描述文本.text = _描述首行;
        }
        else if (_描述文本 != null)
            _描述文本.text = _描述首行 + "\n" + 数量标签;
    }

    private void Click_是()
    {
        声音.Instance.播放UI按钮();
        int 用始 = Mathf.Max(1, Mathf.RoundToInt(_数量滑条.value));
        gameObject.SetActive(false);
        // The state is read and cleared before the callback runs, so a callback that reopens the
        // dialog keeps its new item and callback.
        var 回调 = _使用回调;
        var 物品 = _目标物品;
        _使用回调 = null;
        _目标物品 = null;
        if (物品 != null && 回调 != null)
        {
            int 背包余量 = Mathf.Max(1, 物品.数量);
            // For example, if the slider is at 5, the stack has since dropped to 3 and the limit
            // is 5, the callback receives 3.
            用始 = Mathf.Clamp(用始, 1, Mathf.Min(背包余量, _单次使用上限));
            回调(用始);
        }
    }

    private void Click_否()
    {
        声音.Instance.播放UI按钮();
        _使用回调 = null;
        _目标物品 = null;
        gameObject.SetActive(false);
    }
}
