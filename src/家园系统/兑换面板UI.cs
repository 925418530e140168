/*
 * Converts the player's 家园币 into gold, diamonds or soul stones at fixed per-step rates. The slider
 * counts whole steps: each step costs 消耗单位[mode] 家园币 and yields 产出单位[mode] of the output. Its
 * range comes from the saved balance and a global cap. OnEnable binds references once, sets the
 * static labels, then re-enters the current mode. Re-entering the mode resets the slider to 45%
 * and refreshes the preview and balance. Update re-ranges the slider when the balance changes, and
 * 执行兑换 re-checks the balance, deducts, grants, saves and resets the slider to 1.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using 新功能.通用;

namespace 家园系统
{
    public class 兑换面板UI : MonoBehaviour
    {
        [Header("Tab 按钮")]
        public Button Tab_家园币转金币;
        public Button Tab_家园币转钻石;
        public Button Tab_家园币转灵魂石;

        [Header("滑条")]
        public Slider 数量滑条;
        public TextMeshProUGUI 当前数量文本;
        public TextMeshProUGUI 汇率说明;

        [Header("快捷按钮")]
        public Button 快捷_25;
        public Button 快捷_50;
        public Button 快捷_75;
        public Button 快捷_最大;

        [Header("预览")]
        public TextMeshProUGUI 消耗数量文本;
        public TextMeshProUGUI 消耗类型文本;
        public TextMeshProUGUI 产出数量文本;
        public TextMeshProUGUI 产出类型文本;
        public TextMeshProUGUI 余额文本;

        [Header("操作")]
        public Button 兑换按钮;
        public Button 关闭按钮;

        private bool _已绑定;
        /// <summary>
        /// Kept across disable and enable, so reopening the panel returns to the last tab. Its
        /// integer value indexes the three rate arrays below.
        /// </summary>
        private 兑换模式 _当前模式 = 兑换模式.家园币转金币;

        // 汇率定义：每步消耗 消耗单位 家园币，产出 产出单位
        //   家园币转金币  : 1 家园币 = 1 金币
        //   家园币转钻石  : 100 家园币 = 6 钻石
        //   家园币转灵魂石: 100 家园币 = 10 灵魂石
        private static readonly long[] 消耗单位 = { 1, 100, 100 };
        /// <summary>
        /// All three arrays are indexed by the integer value of 兑换模式, so their entries must stay in
        /// enum order. For example, diamond mode (index 1) with 3 steps consumes 300 and yields 18.
        /// 倍率文本 is only passed on as display text and never enters a calculation.
        /// </summary>
        private static readonly long[] 产出单位 = { 1, 6, 10 };
        private static readonly string[] 倍率文本 = { "1", "0.06", "0.10" };

        /// <summary>
        /// Divided by the per-step cost in 计算最大步数, giving 10,000,000,000 steps in gold mode and
        /// 100,000,000 in the two modes that cost 100 per step.
        /// </summary>
        private const long 最大兑换家园币 = 1_0000_0000_00L; // 100亿

        private static readonly Color Tab激活色 = new Color(0.18f, 0.45f, 0.72f, 1f);
        private static readonly Color Tab未激活色 = new Color(0.18f, 0.22f, 0.30f, 1f);

        /// <summary>兑换模式枚举</summary>
        private enum 兑换模式
        {
            家园币转金币,
            家园币转钻石,
            家园币转灵魂石,
        }

        /// <summary>确保引用查找与事件绑定只执行一次</summary>
        private void 确保绑定()
        {
            // Because of the flag, each enable after the first skips lookup and rebinding, so
            // references are resolved only once per component lifetime.
            if (_已绑定) return;
            _已绑定 = true;
            自动查找引用();
            绑定事件();
        }

        // ================== 自动查找引用 ==================
        private void 自动查找引用()
        {
            Transform t = transform;
            // ??= keeps any reference already assigned in the inspector and only fills null
            // fields. A missing child leaves the field null, and every later use checks for null.
            Tab_家园币转金币 ??= t.Find("Tab栏/Tab_家园币转金币")?.GetComponent<Button>();
            Tab_家园币转钻石 ??= t.Find("Tab栏/Tab_家园币转钻石")?.GetComponent<Button>();
            Tab_家园币转灵魂石 ??= t.Find("Tab栏/Tab_家园币转灵魂石")?.GetComponent<Button>();
            // Only tried when the first path found nothing.
            Tab_家园币转灵魂石 ??= t.Find("Tab栏/Tab_家园点转灵魂石")?.GetComponent<Button>(); // 兼容旧路径

            数量滑条 ??= t.Find("滑条区域/数量滑条")?.GetComponent<Slider>();
            当前数量文本 ??= t.Find("滑条区域/滑条顶行/当前数量文本")?.GetComponent<TextMeshProUGUI>();
            汇率说明 ??= t.Find("汇率说明")?.GetComponent<TextMeshProUGUI>();

            快捷_25 ??= t.Find("快捷按钮行/快捷_25%")?.GetComponent<Button>();
            快捷_50 ??= t.Find("快捷按钮行/快捷_50%")?.GetComponent<Button>();
            快捷_75 ??= t.Find("快捷按钮行/快捷_75%")?.GetComponent<Button>();
            快捷_最大 ??= t.Find("快捷按钮行/快捷_最大")?.GetComponent<Button>();

            // If the preview container is missing, the ?. chain leaves all four preview texts
            // null.
            Transform preview = t.Find("预览区域");
            消耗数量文本 ??= preview?.Find("消耗列/消耗数量文本")?.GetComponent<TextMeshProUGUI>();
            消耗类型文本 ??= preview?.Find("消耗列/消耗类型文本")?.GetComponent<TextMeshProUGUI>();
            产出数量文本 ??= preview?.Find("产出列/产出数量文本")?.GetComponent<TextMeshProUGUI>();
            产出类型文本 ??= preview?.Find("产出列/产出类型文本")?.GetComponent<TextMeshProUGUI>();
            余额文本 ??= t.Find("余额文本")?.GetComponent<TextMeshProUGUI>();

            兑换按钮 ??= t.Find("兑换按钮")?.GetComponent<Button>();
            关闭按钮 ??= t.Find("关闭按钮")?.GetComponent<Button>();
        }

        /// <summary>绑定所有按钮事件</summary>
        private void 绑定事件()
        {
            // Clearing listeners first means the handlers added from code are not stacked twice on
            // the same event.
            Tab_家园币转金币?.onClick.RemoveAllListeners();
            Tab_家园币转金币?.onClick.AddListener(() => 切换模式(兑换模式.家园币转金币));

            Tab_家园币转钻石?.onClick.RemoveAllListeners();
            Tab_家园币转钻石?.onClick.AddListener(() => 切换模式(兑换模式.家园币转钻石));

            Tab_家园币转灵魂石?.onClick.RemoveAllListeners();
            Tab_家园币转灵魂石?.onClick.AddListener(() => 切换模式(兑换模式.家园币转灵魂石));

            数量滑条?.onValueChanged.RemoveAllListeners();
            // The slider's change event is what drives the preview, since 设置滑条步数 only assigns the
            // value.
            数量滑条?.onValueChanged.AddListener(_ => 刷新预览());

            快捷_25?.onClick.RemoveAllListeners();
            快捷_25?.onClick.AddListener(() => 设置快捷比例(0.25f));

            快捷_50?.onClick.RemoveAllListeners();
            快捷_50?.onClick.AddListener(() => 设置快捷比例(0.50f));

            快捷_75?.onClick.RemoveAllListeners();
            快捷_75?.onClick.AddListener(() => 设置快捷比例(0.75f));

            快捷_最大?.onClick.RemoveAllListeners();
            快捷_最大?.onClick.AddListener(() => 设置快捷比例(1.00f));

            兑换按钮?.onClick.RemoveAllListeners();
            兑换按钮?.onClick.AddListener(执行兑换);

            关闭按钮?.onClick.RemoveAllListeners();
            // Closing only deactivates the object, so the next OnEnable re-runs the labels and the
            // mode switch.
            关闭按钮?.onClick.AddListener(() => gameObject.SetActive(false));
        }

        private void OnEnable()
        {
            // Binding must come first so the labels and the mode switch work on resolved
            // references.
            确保绑定();
            刷新静态文案();
            切换模式(_当前模式);
        }

        private string 当前消耗名称()
        {
            return 家园本地化.取("家园新版_家园币", "家园币");
        }

        private string 当前产出名称()
        {
            switch (_当前模式)
            {
                case 兑换模式.家园币转金币:
                    return 家园本地化.取("通用_金币", "金币");
                case 兑换模式.家园币转钻石:
                    return 家园本地化.取("通用_钻石", "钻石");
                case 兑换模式.家园币转灵魂石:
                    return 家园本地化.取("材料_灵魂石", "灵魂石");
                default:
                    return string.Empty;
            }
        }

        private string 当前汇率文本()
        {
            int i = (int)_当前模式;
            // In soul-stone mode this passes 100, the 家园币 name, 10, the soul-stone name and
            // "0.10".
            return 家园本地化.兑换汇率文本(消耗单位[i], 当前消耗名称(), 产出单位[i], 当前产出名称(), 倍率文本[i]);
        }

        private void 设置按钮文本(Button btn, string key, string fallback)
        {
            if (btn == null) return;
            // Passing true also finds the label when it is inactive.
            var tmp = btn.GetComponentInChildren<TextMeshProUGUI>(true);
            if (tmp != null) tmp.text = 家园本地化.取(key, fallback);
        }

        private static void 设置按钮文本硬编码(Button btn, string text)
        {
            if (btn == null) return;
            var tmp = btn.GetComponentInChildren<TextMeshProUGUI>(true);
            if (tmp != null) tmp.text = text;
        }

        private void 刷新静态文案()
        {
            设置按钮文本(Tab_家园币转金币, "通用_金币", "金币");
            设置按钮文本(Tab_家园币转钻石, "通用_钻石", "钻石");
            设置按钮文本(Tab_家园币转灵魂石, "材料_灵魂石", "灵魂石");
            // 快捷按钮：只显示百分比数字
            设置按钮文本硬编码(快捷_25, "25%");
            设置按钮文本硬编码(快捷_50, "50%");
            设置按钮文本硬编码(快捷_75, "75%");
            设置按钮文本(快捷_最大, "家园新版_兑换快捷_最大", "最大");
            设置按钮文本(兑换按钮, "家园新版_底栏_兑换", "兑换");
            设置按钮文本(关闭按钮, "通用_关闭", "关闭");

            Transform t = transform;
            // These labels are looked up by path on every refresh and are not cached in fields.
            var title = t.Find("标题")?.GetComponent<TextMeshProUGUI>();
            if (title != null) title.text = 家园本地化.取("家园新版_兑换标题", "资源兑换");
            var sliderLabel = t.Find("滑条区域/滑条顶行/滑条标签")?.GetComponent<TextMeshProUGUI>();
            if (sliderLabel != null) sliderLabel.text = 家园本地化.取("家园新版_兑换数量标签", "兑换数量（家园币）");
            var costLabel = t.Find("预览区域/消耗列/消耗标签")?.GetComponent<TextMeshProUGUI>();
            if (costLabel != null) costLabel.text = 家园本地化.取("家园新版_兑换消耗标签", "消耗");
            var gainLabel = t.Find("预览区域/产出列/产出标签")?.GetComponent<TextMeshProUGUI>();
            if (gainLabel != null) gainLabel.text = 家园本地化.取("家园新版_兑换产出标签", "获得");
        }

        // ================== 动态计算最大步数 ==================
        // 玩家最多可兑换的家园币上限 = min(上限100亿, 当前拥有的家园币)
        // 最大步数 = 最大家园币 / 每步家园币单位（至少为 1）
        private long 计算最大步数()
        {
            // Example in diamond mode with a balance of 250: 250/100 = 2 and the cap gives
            // 100,000,000, so the minimum is 2. With a balance of 50 the result is 0, which is
            // raised to 1. The slider therefore always allows one step even when it is
            // unaffordable, and 执行兑换 handles the shortfall.
            int i = (int)_当前模式;
            long perStepCost = 消耗单位[i];
            long curResource = 获取当前资源量();
            long maxByRes = curResource / perStepCost;
            long maxByOverall = 最大兑换家园币 / perStepCost;
            long result = Math.Min(maxByRes, maxByOverall);
            return Math.Max(1L, result);
        }

        // ================== 滑条 ==================
        private void 刷新滑条上限()
        {
            if (数量滑条 == null) return;
            // The long step count is stored in the slider's float range.
            float maxVal = 计算最大步数();
            数量滑条.minValue = 0;
            数量滑条.maxValue = maxVal;
            数量滑条.wholeNumbers = true;
            // 如果当前值超出新上限，夹到新上限
            if (数量滑条.value > maxVal)
                数量滑条.value = maxVal;
            // The minimum is 0, so the user can still drag to 0, but every range refresh pushes
            // the value back up to at least 1.
            if (数量滑条.value < 1)
                数量滑条.value = 1;
        }

        private void 切换模式(兑换模式 模式)
        {
            _当前模式 = 模式;
            刷新Tab颜色();

            // 刷新滑条上限（根据新模式的汇率重算）
            刷新滑条上限();

            // 默认 45%
            if (数量滑条 != null)
            {
                // Example: with a maximum of 2 steps, 2 × 0.45 = 0.9 rounds to 1.
                设置滑条步数(按比例计算步数(计算最大步数(), 0.45));
            }

            // 汇率说明
            if (汇率说明 != null)
                汇率说明.text = 家园本地化.格式("家园新版_汇率说明", "<color=#FFD873>汇率：</color>  {0}", new object[] { 当前汇率文本() });

            刷新余额();
            刷新预览();
        }

        private void Update()
        {
            // 每帧轻量检查最大步数是否变化，变化时刷新滑条上限
            if (isActiveAndEnabled && 数量滑条 != null)
            {
                // This polls every frame so that balance changes made elsewhere update the range.
                // The 0.5 tolerance compares the float maximum with a whole number. The current
                // value is only clamped here, not reset to 45%.
                float newMax = 计算最大步数();
                if (Mathf.Abs(数量滑条.maxValue - newMax) > 0.5f)
                    刷新滑条上限();
            }
        }

        private void 刷新Tab颜色()
        {
            void 设色(Button btn, bool 激活)
            {
                if (btn == null) return;
                var img = btn.GetComponent<Image>();
                if (img != null) img.color = 激活 ? Tab激活色 : Tab未激活色;
            }
            设色(Tab_家园币转金币, _当前模式 == 兑换模式.家园币转金币);
            设色(Tab_家园币转钻石, _当前模式 == 兑换模式.家园币转钻石);
            设色(Tab_家园币转灵魂石, _当前模式 == 兑换模式.家园币转灵魂石);
        }

        private void 设置快捷比例(float 比例)
        {
            if (数量滑条 == null) return;
            long maxSteps = 计算最大步数();
            // The explicit refresh covers the case where the slider already held that value and
            // its change event does not fire.
            设置滑条步数(按比例计算步数(maxSteps, 比例));
            刷新预览();
        }

        private long 按比例计算步数(long 最大步数, double 比例)
        {
            // The ratio is clamped to [0, 1]. Midpoints round away from zero, so 3 steps × 0.5 =
            // 1.5 becomes 2. The result is then clamped to [1, maximum].
            double safeScale = Math.Max(0.0, Math.Min(1.0, 比例));
            long steps = (long)Math.Round(最大步数 * safeScale, MidpointRounding.AwayFromZero);
            return Math.Max(1L, Math.Min(最大步数, steps));
        }

        private void 设置滑条步数(long 步数)
        {
            if (数量滑条 == null) return;
            // wholeNumbers=true 让滑条值直接等于整数步数
            数量滑条.value = 步数;
            // onValueChanged 会触发 刷新预览
        }

        private void 刷新预览()
        {
            if (数量滑条 == null) return;
            int i = (int)_当前模式;
            // wholeNumbers keeps the float value integral, so the cast loses nothing.
            long steps = (long)数量滑条.value;

            // 消耗 = steps × 消耗单位
            long consumeAmt = steps * 消耗单位[i];
            // 产出 = steps × 产出单位
            long produceAmt = steps * 产出单位[i];

            // 当选数量 = 消耗家园币数
            if (当前数量文本 != null)
                当前数量文本.text = 家园工具.格式化数字(consumeAmt);

            // 消耗列
            if (消耗数量文本 != null)
                消耗数量文本.text = 家园工具.格式化数字(consumeAmt);
            if (消耗类型文本 != null)
                消耗类型文本.text = 当前消耗名称();

            // 产出列
            if (产出数量文本 != null)
                产出数量文本.text = 家园工具.格式化数字(produceAmt);
            if (产出类型文本 != null)
                产出类型文本.text = 当前产出名称();

            if (兑换按钮 != null)
                兑换按钮.interactable = (steps > 0);

            // The balance is refreshed together with every preview update.
            刷新余额();
        }

        private void 刷新余额()
        {
            if (余额文本 == null) return;
            long amount = 获取当前资源量();
            余额文本.text = 家园本地化.格式("家园新版_当前余额", "当前{0}：<color=#FFD873>{1}</color>", new object[] { 当前消耗名称(), 家园工具.格式化数字(amount) });
        }

        private long 获取当前资源量()
        {
            var mgr = 家园管理器.Instance;
            // Without a manager or save data the balance reads as 0, which makes the maximum 1
            // step.
            if (mgr == null || mgr.存档数据 == null) return 0;
            // 兑换一律基于家园币，且可兑换家园币上限 = 100亿
            return mgr.存档数据.家园币;
        }

        private void 执行兑换()
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null || mgr.存档数据 == null || 数量滑条 == null)
            {
                return;
            }

            int i = (int)_当前模式;
            // The value is re-clamped to the current maximum because the balance may have dropped
            // since the last Update.
            long steps = (long)数量滑条.value;

            // 兑换上限：最多可兑换的家园币 = min(家园币上限, 玩家当前拥有的家园币)
            long maxSteps = 计算最大步数();
            if (steps > maxSteps) steps = maxSteps;
            if (steps <= 0) return;

            long curResource = 获取当前资源量();

            // 消耗 = steps × 消耗单位
            long consumeAmt = steps * 消耗单位[i];

            // 余额不足 → 降级到余额能换的步数
            if (curResource < consumeAmt)
            {
                // Example: balance 150 in diamond mode with 2 steps. 200 exceeds 150, so the steps
                // drop to 150/100 = 1 and the cost to 100.
                steps = curResource / 消耗单位[i];
                consumeAmt = steps * 消耗单位[i];

                if (steps <= 0)
                {
                    家园提示.显示(家园本地化.取("家园新版_家园币不足", "家园币不足"), 提示类型.失败);
                    return;
                }
            }

            // 产出 = steps × 产出单位
            long returnAmt = steps * 产出单位[i];

            // 扣除家园币
            bool consumed = mgr.消耗家园币(consumeAmt);

            // Output is granted only after the manager reports a successful deduction. On failure
            // nothing is given.
            if (!consumed)
            {
                家园提示.显示(家园本地化.取("家园新版_家园币不足", "家园币不足"), 提示类型.失败);
                return;
            }

            // 发放产出
            switch (_当前模式)
            {
                case 兑换模式.家园币转金币:
                    家园工具.增加金币(returnAmt);
                    break;
                case 兑换模式.家园币转钻石:
                    家园工具.增加钻石(returnAmt);
                    break;
                case 兑换模式.家园币转灵魂石:
                    家园工具.发放产出(家园产出类型.灵魂石, returnAmt);
                    break;
            }

            // 音效（兑换）
            if (家园管理器.可播放家园音效())
            {
                声音.Instance?.播放SE(声音.Instance?.金币音效);
            }

            家园提示.显示(家园本地化.格式("家园新版_兑换成功", "兑换成功！消耗 {0} {1}，获得 {2} {3}", new object[] { 家园工具.格式化数字(consumeAmt), 当前消耗名称(), 家园工具.格式化数字(returnAmt), 当前产出名称() }), 提示类型.成功);
            // Saving happens after both the deduction and the grant have been applied.
            mgr.保存存档();
            // 兑换后刷新滑条上限（因为家园币减少了）
            if (数量滑条 != null)
            {
                刷新滑条上限();
                // After an exchange the slider resets to 1 step rather than 45%.
                数量滑条.value = 1;
            }
            刷新余额();
            刷新预览();
        }
    }
}
