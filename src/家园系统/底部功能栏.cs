/*
 * Runs the home screen's bottom bar. At Start it fills any button or badge reference left empty by
 * searching descendants by name, then replaces each button's click handler with one that forwards
 * to the 家园管理器 or 家园背包管理器 singleton, then writes localized labels. Labels are written again on
 * every OnEnable. Once a second, Update refreshes the harvest badge from the manager's
 * mature-count text and the exchange red dot from coins versus item costs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using I2.Loc;

namespace 家园系统
{
    /// <summary>
    /// 底部功能栏
    /// 自动绑定5个按钮：天赋、一键收获、兑换、海域、仓库
    /// </summary>
    public class 底部功能栏 : MonoBehaviour
    {
        public Button 天赋按钮;
        public Button 一键收获按钮;
        public Button 兑换按钮;
        public Button 海域按钮;
        public Button 仓库按钮;

        [Header("场景引用-角标")]
        public GameObject 收获角标;
        public GameObject 兑换红点;

        private TextMeshProUGUI _收获角标文本;
        /// <summary>
        /// Collects deltaTime and resets to 0 after each refresh, so badges update about once a
        /// second; the overshoot past 1 s is dropped.
        /// </summary>
        private float _刷新计时 = 0f;

        private void Start()
        {
            自动绑定按钮();
            覆盖按钮事件(天赋按钮, 点击天赋);
            覆盖按钮事件(一键收获按钮, 点击一键收获);
            覆盖按钮事件(兑换按钮, 点击兑换);
            覆盖按钮事件(海域按钮, 点击海域);
            覆盖按钮事件(仓库按钮, 点击仓库);
            // On first activation, OnEnable runs before Start, while auto-bound buttons are still
            // null and get skipped. This call after binding labels them.
            刷新按钮本地化();

            if (收获角标 != null)
            {
                // Cached once; the badge text is written on each refresh.
                _收获角标文本 = 收获角标.GetComponentInChildren<TextMeshProUGUI>();
            }
        }

        private void OnEnable() { 刷新按钮本地化(); }

        private void 刷新按钮本地化()
        {
            设置按钮文本(天赋按钮, "家园新版_底栏_天赋", "天赋");
            设置按钮文本(一键收获按钮, "家园新版_底栏_一键收获", "一键收获");
            设置按钮文本(兑换按钮, "家园新版_底栏_兑换", "兑换");
            设置按钮文本(海域按钮, "家园新版_底栏_海域", "海域");
            设置按钮文本(仓库按钮, "主UI_仓库", "仓库");
        }

        private void 自动绑定按钮()
        {
            // Tries "<name>按钮" first, then the bare name. Each search takes the first depth-first
            // match.
            if (天赋按钮 == null) 天赋按钮 = 查找子孙按钮("天赋按钮") ?? 查找子孙按钮("天赋");
            if (一键收获按钮 == null) 一键收获按钮 = 查找子孙按钮("一键收获按钮") ?? 查找子孙按钮("一键收获");
            if (兑换按钮 == null) 兑换按钮 = 查找子孙按钮("兑换按钮") ?? 查找子孙按钮("兑换");
            if (海域按钮 == null) 海域按钮 = 查找子孙按钮("海域按钮") ?? 查找子孙按钮("海域");
            if (仓库按钮 == null) 仓库按钮 = 查找子孙按钮("仓库按钮") ?? 查找子孙按钮("仓库");

            if (收获角标 == null)
            {
                var t = 查找子孙节点("收获角标");
                if (t != null) 收获角标 = t.gameObject;
            }

            if (兑换红点 == null)
            {
                var t = 查找子孙节点("兑换红点");
                if (t != null) 兑换红点 = t.gameObject;
            }
        }

        private void 覆盖按钮事件(Button 按钮, UnityEngine.Events.UnityAction 回调)
        {
            if (按钮 == null || 回调 == null) return;
            // A new onClick event drops every listener set in the Inspector or elsewhere, so each
            // button runs only the handler given here.
            按钮.onClick = new Button.ButtonClickedEvent();
            按钮.onClick.AddListener(回调);
        }

        private Button 查找子孙按钮(string 名称)
        {
            var t = 查找子孙节点(名称);
            return t != null ? t.GetComponent<Button>() : null;
        }

        private Transform 查找子孙节点(string 名称)
        {
            // The search starts at the children, so the bar's own object never matches, and
            // descends depth-first in child order.
            for (int i = 0; i < transform.childCount; i++)
            {
                var t = 递归查找节点(transform.GetChild(i), 名称);
                if (t != null) return t;
            }
            return null;
        }

        private Transform 递归查找节点(Transform 当前节点, string 名称)
        {
            if (当前节点 == null) return null;
            if (当前节点.name == 名称) return 当前节点;
            for (int i = 0; i < 当前节点.childCount; i++)
            {
                var t = 递归查找节点(当前节点.GetChild(i), 名称);
                if (t != null) return t;
            }
            return null;
        }

        private static void 设置按钮文本(Button btn, string key, string fallback)
        {
            if (btn == null) return;
            string translated = 家园本地化.取(key, fallback);
            // 挂 I2 Localize：切语言时 OnLocalize 会按 Term 自动刷新文本
            foreach (var loc in btn.GetComponentsInChildren<I2.Loc.Localize>(true))
            {
                if (loc == null) continue;
                // Every Localize component under the button gets the key as its Term and refreshes
                // at once, so a later language switch retranslates it.
                loc.Term = key;
                loc.enabled = true;
                loc.OnLocalize(true);
            }
            // Every TextMeshPro and legacy Text under the button, not just one label, is then set
            // directly to the same translated string.
            foreach (var tmp in btn.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                if (tmp != null) tmp.text = translated;
            }
            foreach (var legacy in btn.GetComponentsInChildren<Text>(true))
            {
                if (legacy != null) legacy.text = translated;
            }
        }

        private void Update()
        {
            _刷新计时 += Time.deltaTime;
            if (_刷新计时 < 1f) return;
            _刷新计时 = 0f;

            刷新角标();
        }

        private void 刷新角标()
        {
            var 管理器 = 家园管理器.Instance;
            // Badges stay as they are until both the manager and its save data exist.
            if (管理器 == null || 管理器.存档数据 == null) return;

            if (收获角标 != null)
            {
                int 成熟数 = 0;
                var txt = 管理器.成熟数文本;
                // The mature count comes from the manager's displayed text. Missing or non-numeric
                // text leaves 0 (TryParse writes 0 on failure), which hides the badge.
                if (txt != null) int.TryParse(txt.text, out 成熟数);
                if (成熟数 > 0)
                {
                    收获角标.SetActive(true);
                    if (_收获角标文本 != null) _收获角标文本.text = 成熟数.ToString();
                }
                else
                {
                    收获角标.SetActive(false);
                }
            }

            if (兑换红点 != null)
            {
                bool 有可兑换 = false;
                if (管理器.兑换配置列表 != null)
                {
                    // The dot lights if coins cover any single item. Example: 30 coins against
                    // costs 50 and 20 turns it on at the second item.
                    foreach (var 商品 in 管理器.兑换配置列表)
                    {
                        if (管理器.存档数据.家园币 >= 商品.消耗数量)
                        {
                            有可兑换 = true;
                            break;
                        }
                    }
                }
                兑换红点.SetActive(有可兑换);
            }
        }

        private void 点击天赋()
        {
            var 管理器 = 家园管理器.Instance;
            if (管理器 != null && 管理器.捕鱼天赋面板 != null)
            {
                // The talent and exchange buttons toggle their panels: a second click closes what
                // the first opened.
                管理器.捕鱼天赋面板.SetActive(!管理器.捕鱼天赋面板.activeSelf);
            }
        }

        private void 点击一键收获()
        {
            var 管理器 = 家园管理器.Instance;
            if (管理器 != null) 管理器.一键收获();
        }

        private void 点击兑换()
        {
            var 管理器 = 家园管理器.Instance;
            if (管理器 != null && 管理器.兑换面板 != null)
            {
                管理器.兑换面板.SetActive(!管理器.兑换面板.activeSelf);
            }
        }

        private void 点击海域()
        {
            var 管理器 = 家园管理器.Instance;
            if (管理器 == null) return;
            管理器.尝试打开海域选择面板();
        }

        private void 点击仓库()
        {
            var bag = 家园背包管理器.Instance;
            // The warehouse button goes to the backpack manager singleton, not to 家园管理器; nothing
            // happens while it is absent.
            if (bag != null) bag.打开背包();
        }
    }
}
