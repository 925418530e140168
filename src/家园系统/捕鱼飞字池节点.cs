/*
 * Two Unity components live here: a pooled floating-text node that snapshots a TextMeshPro label's
 * look and can put it back, and a panel for old-version building compensation. The panel finds its
 * amount label and button by child path when they are unassigned. It writes localized static text,
 * then computes the coin payout from the home manager's save data, and hides itself when nothing
 * can be claimed. Its click listener is added on enable and removed on disable, so each enabled
 * period holds one handler that passes the claim to the manager.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

namespace 家园系统
{
    /// <summary>
    /// 挂在每个池节点预制体上的脚本，作用：
    /// 1. 缓存该节点的字号、颜色、FontStyle、描边等默认外观
    /// 2. 取出节点后，调用 恢复默认样式() 还原到默认样式，避免上一次飘字
    ///    的字号/颜色/字形/描边残留影响当前这次飘字
    /// </summary>
    public class 捕鱼飞字池节点 : MonoBehaviour
    {
        public float 默认字号;
        public Color 默认颜色 = Color.white;
        public FontStyles 默认字形;
        public float 默认描边宽度;
        public Color 默认描边颜色 = Color.black;

        /// <summary>
        /// Call this while the label still has its prefab look; if it runs after a styled use, that
        /// styled look becomes the new default. A null label leaves the cached values unchanged.
        /// </summary>
        public void 缓存默认样式(TextMeshProUGUI 文本)
        {
            if (文本 == null) return;
            默认字号 = 文本.fontSize;
            默认颜色 = 文本.color;
            默认字形 = 文本.fontStyle;
            默认描边宽度 = 文本.outlineWidth;
            默认描边颜色 = 文本.outlineColor;
        }

        public void 恢复默认样式(TextMeshProUGUI 文本)
        {
            if (文本 == null) return;
            Color 默认 = 默认颜色;
            // Alpha is forced to 1 so a node that faded out on its last use comes back fully
            // visible.
            默认.a = 1f;
            Color 描边 = 默认描边颜色;
            // Mathf.Max keeps an outline alpha above 1 but raises anything lower to 1, so normal
            // 0–1 colours always end up opaque.
            描边.a = Mathf.Max(描边.a, 1f);
            文本.fontSize = 默认字号;
            文本.color = 默认;
            文本.fontStyle = 默认字形;
            文本.outlineWidth = 默认描边宽度;
            文本.outlineColor = 描边;
        }
    }

    /// <summary>
    /// 旧版补偿UI脚本
    /// </summary>
    public class 旧版补偿UI : MonoBehaviour
    {
        public TextMeshProUGUI 补偿数额文本;
        public Button 领取按钮;

        private void Awake()
        {
            自动绑定引用();
        }

        private static string 取I2文本(string key, string fallback)
        {
            string value = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false);
            // A missing key, or a translation that just echoes the key, gives the fallback text
            // rather than the key itself.
            if (!string.IsNullOrEmpty(value) && value != key)
            {
                return value;
            }

            return fallback;
        }

        /// <summary>
        /// An empty template gives an empty string. If string.Format throws, for example on a
        /// translated template that uses {3} when only three arguments are passed, the raw template
        /// is shown instead of breaking the panel.
        /// </summary>
        private static string 格式I2文本(string key, string fallback, params object[] args)
        {
            string template = 取I2文本(key, fallback);
            if (string.IsNullOrEmpty(template))
            {
                return string.Empty;
            }

            try
            {
                return string.Format(template, args);
            }
            catch
            {
                return template;
            }
        }

        /// <summary>
        /// Order matters: bind references, write the static labels, then let 刷新 overwrite the
        /// amount placeholder. The claimable check runs before AddListener, so a panel that hides
        /// itself never registers a handler. Its SetActive(false) triggers OnDisable, where
        /// RemoveListener does nothing.
        /// </summary>
        private void OnEnable()
        {
            自动绑定引用();
            // 先应用本地化静态文本
            应用静态文本本地化();

            刷新();
            if (!有可领取补偿())
            {
                // 没有补偿，直接关闭
                gameObject.SetActive(false);
                return;
            }

            if (领取按钮 != null)
            {
                // Paired with the RemoveListener in OnDisable; without it, each re-enable would
                // stack another call to 点击领取.
                领取按钮.onClick.AddListener(点击领取);
                
                // 按钮本身通常带了自带的文本控件用于显示“领取补偿”
                var tmp = 领取按钮.GetComponentInChildren<TextMeshProUGUI>(true);
                // The button label is looked up among inactive children as well, first as
                // TextMeshPro and then as a legacy Text, so either kind of prefab gets the
                // localized caption.
                if (tmp != null) tmp.text = 取I2文本("家园新版_领取补偿按钮", "领取补偿");
                else
                {
                    var txt = 领取按钮.GetComponentInChildren<UnityEngine.UI.Text>(true);
                    if (txt != null) txt.text = 取I2文本("家园新版_领取补偿按钮", "领取补偿");
                }
            }
        }

        /// <summary>
        /// 应用静态文本的本地化（I2语言包）
        /// </summary>
        private void 应用静态文本本地化()
        {
            // 标题
            var titleText = transform.Find("主体/标题")?.GetComponent<TextMeshProUGUI>();
            if (titleText != null)
            {
                titleText.text = 取I2文本("家园新版_旧版补偿标题", "建筑补偿");
            }

            // 说明
            var descText = transform.Find("主体/说明")?.GetComponent<TextMeshProUGUI>();
            if (descText != null)
            {
                descText.text = 取I2文本("家园新版_旧版补偿说明", "检测到您在旧版家园中已修建建筑。\n新版家园已全面升级，旧版建筑数据将被迁移。\n作为补偿，每点建筑总等级将获得 <color=#FFD700>3万金币</color>。");
            }

            // 补偿数额：在 刷新() 中刷新实际数值；这里只提供一个兜底占位
            if (补偿数额文本 != null && string.IsNullOrWhiteSpace(补偿数额文本.text))
            {
                // This is only filled when the label is blank, so text already set on the label is
                // left alone until 刷新 writes the real value.
                补偿数额文本.text = 取I2文本("家园新版_旧版补偿计算中", "补偿金额: 计算中...");
            }
        }

        private void OnDisable()
        {
            if (领取按钮 != null) 领取按钮.onClick.RemoveListener(点击领取);
        }

        private void 自动绑定引用()
        {
            if (补偿数额文本 == null) 补偿数额文本 = transform.Find("主体/补偿数额")?.GetComponent<TextMeshProUGUI>();
            if (领取按钮 == null) 领取按钮 = transform.Find("主体/领取补偿按钮")?.GetComponent<Button>();
        }

        /// <summary>
        /// A missing manager or save counts as nothing to claim. Both the building count and the
        /// total level must be positive.
        /// </summary>
        private bool 有可领取补偿()
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null || mgr.存档数据 == null) return false;
            // 只有 补偿建筑数 > 0 且 补偿总等级 > 0 时才有可领取补偿
            return mgr.存档数据.旧版补偿建筑数 > 0 && mgr.存档数据.旧版补偿总建筑等级 > 0;
        }

        /// <summary>
        /// Negative or missing save values are clamped to 0. Example: total level 12 gives 12 ×
        /// 30000 = 360000 coins. The L suffix makes the multiplication run in long, so large levels
        /// cannot overflow int.
        /// </summary>
        private void 刷新()
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null) return;

            int 补偿建筑数 = Mathf.Max(0, mgr.存档数据 != null ? mgr.存档数据.旧版补偿建筑数 : 0);
            int 补偿总等级 = Mathf.Max(0, mgr.存档数据 != null ? mgr.存档数据.旧版补偿总建筑等级 : 0);
            long 金币补偿 = 补偿总等级 * 30000L;

            if (补偿数额文本 != null)
            {
                // Placeholders in order: {0} formatted coin total, {1} building count, {2} total
                // level.
                补偿数额文本.text = 格式I2文本("家园新版_旧版补偿金额", "补偿金额: {0} 金币\n({1}个建筑，总等级{2} 乘以 3万)", 家园工具.格式化数字(金币补偿), 补偿建筑数, 补偿总等级);
            }
        }

        /// <summary>
        /// Only delegates to the manager; this panel neither closes nor refreshes itself here.
        /// </summary>
        private void 点击领取()
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null) return;

            mgr.领取旧版补偿();
        }
    }
}
