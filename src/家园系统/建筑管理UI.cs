/*
 * Shows the details of one building slot (icon, name, level, output or buff, upgrade cost,
 * demolish refund) and wires its upgrade, demolish and close buttons. OnEnable binds the buttons
 * once; 设置目标建筑 stores the slot in _目标 and redraws. Upgrading calls the manager and redraws, while
 * demolishing needs two clicks tracked by _等待拆除确认, which every redraw clears. Closing only
 * deactivates the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace 家园系统
{
    /// <summary>
    /// 建筑管理UI
    /// </summary>
    public class 建筑管理UI : MonoBehaviour
    {
        /// <summary>
        /// Any of these references may be left unassigned; every use below is null-checked, so a
        /// missing element is simply skipped.
        /// </summary>
        [Header("UI引用")]
        public Image 建筑图标;
        public TextMeshProUGUI 名称文本;
        public TextMeshProUGUI 等级文本;
        public TextMeshProUGUI 产出文本;
        public TextMeshProUGUI 消耗文本;
        public TextMeshProUGUI 升级费用文本;
        public TextMeshProUGUI 拆除返还文本;
        public Button 升级按钮;
        public Button 拆除按钮;
        public Button 关闭按钮;

        public Transform 入驻角色容器;  // 角色列表的容器

        private 建筑槽 _目标;
        /// <summary>
        /// Set on first binding and never cleared, so re-enabling the panel does not rebind or
        /// re-search the buttons.
        /// </summary>
        private bool _已绑定;
        /// <summary>
        /// Armed by the first demolish click and cleared by 刷新显示, so any redraw cancels a pending
        /// confirmation.
        /// </summary>
        private bool _等待拆除确认;

        /// <summary>
        /// Searches inactive children too, preferring a TextMeshPro label and falling back to a
        /// legacy Text; only the first match found is set.
        /// </summary>
        private static void 设置按钮文本(Button btn, string key, string fallback)
        {
            if (btn == null)
            {
                return;
            }
            TextMeshProUGUI tmp = btn.GetComponentInChildren<TextMeshProUGUI>(true);
            if (tmp != null)
            {
                tmp.text = 家园本地化.取(key, fallback);
                return;
            }
            Text text = btn.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                text.text = 家园本地化.取(key, fallback);
            }
        }

        /// <summary>
        /// 在OnEnable时绑定按钮事件（只绑定一次）；未指定关闭按钮时按名称在子物体中查找
        /// </summary>
        private void 确保绑定()
        {
            if (_已绑定)
            {
                return;
            }
            _已绑定 = true;

            if (关闭按钮 == null)
            {
                // Takes the first child button, inactive ones included, whose name contains "关闭"
                // or "Close" or is exactly "X".
                foreach (Button btn in GetComponentsInChildren<Button>(true))
                {
                    if (btn == null)
                    {
                        continue;
                    }
                    if (btn.name.Contains("关闭") || btn.name.Contains("Close") || btn.name == "X")
                    {
                        关闭按钮 = btn;
                        break;
                    }
                }
            }

            if (关闭按钮 == null)
            {
                Debug.LogWarning("[建筑管理UI] 未找到关闭按钮，请在场景/预制体中添加", this);
            }

            if (关闭按钮 != null)
            {
                // Clearing first also drops any listeners assigned in the Inspector, so each
                // button runs only this panel's handler.
                关闭按钮.onClick.RemoveAllListeners();
                关闭按钮.onClick.AddListener(关闭);
            }

            if (升级按钮 != null)
            {
                升级按钮.onClick.RemoveAllListeners();
                升级按钮.onClick.AddListener(点击升级);
            }

            if (拆除按钮 != null)
            {
                拆除按钮.onClick.RemoveAllListeners();
                拆除按钮.onClick.AddListener(点击拆除);
            }

            设置按钮文本(升级按钮, "家园新版_升级按钮", "升级");
            设置按钮文本(拆除按钮, "家园新版_拆除按钮", "拆除");
            设置按钮文本(关闭按钮, "通用_关闭", "关闭");
        }

        private void OnEnable()
        {
            确保绑定();
        }


        /// <summary>
        /// 设置目标建筑
        /// </summary>
        public void 设置目标建筑(建筑槽 槽位)
        {
            _目标 = 槽位;
            刷新显示();
        }

        /// <summary>
        /// 刷新显示
        /// </summary>
        private void 刷新显示()
        {
            // Returns before touching any UI when there is no target or config; the pending
            // demolish flag is left as it was.
            if (_目标 == null) return;

            建筑配置 配置 = _目标.获取配置();
            if (配置 == null) return;

            if (建筑图标 != null && 配置.图标 != null)
            {
                建筑图标.sprite = 配置.图标;
            }

            if (名称文本 != null)
            {
                名称文本.text = 家园本地化.建筑名称(配置);
            }

            if (等级文本 != null)
            {
                等级文本.text = string.Format("Lv.{0}", _目标.等级);
            }

            if (产出文本 != null)
            {
                string 产出词 = 家园本地化.取("词_产出", "产出");
                string 分钟词 = 家园本地化.取("词_分钟", "分钟");
                string 增益词 = 家园本地化.取("词_增益", "增益");
                string 提升词 = 家园本地化.取("技能提示_下一次提升", "提升到");
                if (配置.类型 == 建筑类型枚举.产出)
                {
                    int 当前产出 = _目标.获取产出量();
                    // Next-level output is base plus per-level gain times the current level, e.g.
                    // base 10, gain 5, level 2 gives 20; the text shows only its difference from
                    // the current output.
                    int 下级产出 = 配置.整数增益or产出 + (配置.升级_整数增益or产出 * _目标.等级);
                    // 入驻越多 产出间隔越短
                    int 入驻数 = Mathf.Max(1, _目标.获取入驻人数());
                    float 加速倍率 = Mathf.Clamp(1f - (0.1f * (入驻数 - 1)), 0.1f, 1f);
                    float 当前间隔 = 配置.产出间隔时间 * 加速倍率;
                    int 速度加成百分比 = Mathf.RoundToInt((1f - 加速倍率) * 100f);
                    string 入驻说明 = 家园本地化.格式("家园新版_建筑管理_产出说明",
                        "入驻{0}人，时间减少 {1}%", 入驻数, 速度加成百分比);
                    产出文本.text = string.Format("{0}: {1} / {2:0.#}{3} <color=#9fd>({4})</color>  <color=#4f4>{5} +{6}</color>",
                        产出词, 当前产出, 当前间隔, 分钟词, 入驻说明, 增益词, 下级产出 - 当前产出);
                }
                else if (配置.类型 == 建筑类型枚举.增益)
                {
                    // A positive float buff selects the percentage display (values times 100, no
                    // decimals); otherwise the integer buff values are shown.
                    if (配置.浮点数增益 > 0f)
                    {
                        float 当前值 = _目标.获取浮点值();
                        float 下级值 = 配置.浮点数增益 + (配置.升级_浮点数增益 * _目标.等级);
                        产出文本.text = string.Format("{0}: {1} +{2:F0}%  <color=#4f4>{3} +{4:F0}%</color>",
                            增益词, 家园本地化.增益属性名(配置.增益属性), 当前值 * 100f, 提升词, 下级值 * 100f);
                    }
                    else
                    {
                        int 当前值 = _目标.获取整数值();
                        int 下级值 = 配置.整数增益or产出 + (配置.升级_整数增益or产出 * _目标.等级);
                        产出文本.text = string.Format("{0}: {1} +{2}  <color=#4f4>{3} +{4}</color>",
                            增益词, 家园本地化.增益属性名(配置.增益属性), 当前值, 提升词, 下级值);
                    }
                }
                else
                {
                    // Types other than output and buff get an empty line rather than stale text.
                    产出文本.text = "";
                }
            }

            if (消耗文本 != null)
            {
                消耗文本.text = 家园本地化.建筑功能(配置);
            }

            // 升级费用
            int 升级金币 = 配置.升级金币 * _目标.等级;
            // Upgrade cost grows linearly with the current level, e.g. 100 gold per level at level
            // 3 costs 300.
            int 升级木材 = 配置.升级木材数量 * _目标.等级;
            if (升级费用文本 != null)
            {
                string 数量词 = 家园本地化.取("词_数量", "数量");
                string 金币词 = 家园本地化.取("通用_金币", "金币");
                升级费用文本.text = string.Format("{0} {1} {2}  {3}{4}",
                    家园本地化.木材名(配置.修建木材类型), 数量词, 升级木材, 家园工具.格式化数字(升级金币), 金币词);
            }

            // 拆除返还
            int 返还金币 = 配置.修建金币 / 2;
            if (拆除返还文本 != null)
            {
                拆除返还文本.text = 家园本地化.取("词_返还", "返还") + ": " + 家园工具.格式化数字(返还金币) + 家园本地化.取("通用_金币", "金币");
            }

            _等待拆除确认 = false;
        }

        /// <summary>
        /// 点击升级
        /// </summary>
        private void 点击升级()
        {
            if (_目标 == null) return;

            // If no manager instance exists the upgrade is skipped, but the panel still redraws.
            家园管理器.Instance?.升级建筑(_目标);
            刷新显示();
        }

        /// <summary>
        /// 点击拆除 需二次确认 避免误触拆掉已修建建筑
        /// </summary>
        private void 点击拆除()
        {
            if (_目标 == null) return;

            // The first click only arms the flag and shows the prompt; nothing is demolished yet.
            if (!_等待拆除确认)
            {
                _等待拆除确认 = true;
                建筑配置 配置 = _目标.获取配置();
                string 名称 = 配置 != null ? 家园本地化.建筑名称(配置) : 家园本地化.取("家园新版_建筑", "建筑");
                家园提示.显示(家园本地化.格式("家园新版_建筑管理_确认拆除", "再次点击确认拆除 {0}", 名称), 提示类型.信息);
                return;
            }

            // The second click demolishes and hides the panel; the flag stays set until the next
            // redraw.
            家园管理器.Instance?.拆除建筑(_目标);
            关闭();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void 关闭()
        {
            gameObject.SetActive(false);
        }
    }
}
