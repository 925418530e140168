/*
 * Carries offline earnings totals and shows them either in a panel or, when no panel instance
 * exists, as a single info prompt. The first instance to wake becomes the static instance, and
 * later duplicates destroy their GameObject. 显示 is static, so callers need no reference. Labels
 * are filled through 家园本地化 with Chinese fallback templates, and durations appear as seconds,
 * minutes, or hours plus minutes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace 家园系统
{
    /// <summary>
    /// 离线收益汇总数据
    /// </summary>
    public class 离线收益汇总数据
    {
        public long 离线时长秒;
        /// <summary>
        /// A fraction, shown as a percentage: 0.5 displays as "50%".
        /// </summary>
        public float 离线效率;
        public long 植物生长进度秒;
        public long 动物产出金币;
        public int 消耗饲料数量;
    }

    /// <summary>
    /// 离线收益汇总UI控制器
    /// </summary>
    public class 离线收益汇总UI : MonoBehaviour
    {
        private static 离线收益汇总UI _instance;

        [Header("UI引用")]
        public GameObject 面板根节点;
        public TextMeshProUGUI 时长文本;
        public TextMeshProUGUI 效率文本;
        public TextMeshProUGUI 种植收益文本;
        public TextMeshProUGUI 养殖产出文本;
        public TextMeshProUGUI 饲料消耗文本;
        public Button 确认按钮;

        private static string L(string key, string fallback) { return 家园本地化.取(key, fallback); }
        private static string LF(string key, string fallback, params object[] args) { return 家园本地化.格式(key, fallback, args); }

        private void Awake()
        {
            // A second copy destroys its whole GameObject, not just this component.
            if (_instance == null)
            {
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            if (确认按钮 != null)
            {
                // Clicking confirm only hides the panel.
                确认按钮.onClick.AddListener(关闭);
            }
        }

        /// <summary>
        /// 显示离线收益面板
        /// </summary>
        public static void 显示(离线收益汇总数据 数据)
        {
            // Without a panel, the summary always includes the duration and adds each other line
            // only when its value is positive. The panel path shows all five fields even when they
            // are zero.
            if (_instance == null)
            {
                // 如果单例不存在，直接通过提示面板显示（简化版）
                string 摘要 = LF("家园新版_离线收益_欢迎回来", "欢迎回来！\n离线时长：{0}", FormatTimeStatic(数据.离线时长秒));
                if (数据.植物生长进度秒 > 0)
                    摘要 += "\n" + LF("家园新版_离线收益_植物推进", "植物生长推进：{0}", FormatTimeStatic(数据.植物生长进度秒));
                if (数据.动物产出金币 > 0)
                    摘要 += "\n" + LF("家园新版_离线收益_动物待收", "动物新增待收收益：{0}", 数据.动物产出金币);
                if (数据.消耗饲料数量 > 0)
                    摘要 += "\n" + LF("家园新版_离线收益_消耗饲料", "消耗饲料：{0}", 数据.消耗饲料数量);
                家园提示.显示(摘要, 提示类型.信息);
                return;
            }

            // Shows the assigned root if there is one, otherwise this component's own object,
            // matching what 关闭 hides.
            if (_instance.面板根节点 != null)
                _instance.面板根节点.SetActive(true);
            else
                _instance.gameObject.SetActive(true);

            _instance.刷新显示(数据);
        }

        private void 刷新显示(离线收益汇总数据 数据)
        {
            if (时长文本 != null)
            {
                时长文本.text = FormatTimeStatic(数据.离线时长秒);
            }

            if (效率文本 != null)
            {
                // F0 rounds to a whole number: 0.755 becomes 75.5, which is shown as "76".
                效率文本.text = LF("家园新版_离线收益_效率", "{0}%", (数据.离线效率 * 100).ToString("F0"));
            }

            if (种植收益文本 != null)
            {
                种植收益文本.text = LF("家园新版_离线收益_植物推进", "植物生长推进：{0}", FormatTimeStatic(数据.植物生长进度秒));
            }

            if (养殖产出文本 != null)
            {
                养殖产出文本.text = LF("家园新版_离线收益_动物待收带符号", "动物新增待收收益：+{0}", 数据.动物产出金币);
            }

            if (饲料消耗文本 != null)
            {
                饲料消耗文本.text = LF("家园新版_离线收益_消耗饲料带符号", "消耗饲料：-{0}", 数据.消耗饲料数量);
            }
        }

        /// <summary>
        /// Example: 3725 seconds gives 1 hour and (3725 % 3600) / 60 = 2 minutes, so "1小时 2分钟".
        /// Leftover seconds are dropped, 600 gives "10分钟", and negative values fall into the
        /// seconds branch.
        /// </summary>
        private static string FormatTimeStatic(long seconds)
        {
            if (seconds < 60) return LF("家园新版_时间_秒", "{0}秒", seconds);
            if (seconds < 3600) return LF("家园新版_时间_分钟", "{0}分钟", seconds / 60);
            return LF("家园新版_时间_小时分钟", "{0}小时 {1}分钟", seconds / 3600, (seconds % 3600) / 60);
        }

        public void 关闭()
        {
            if (面板根节点 != null)
                面板根节点.SetActive(false);
            else
                gameObject.SetActive(false);
        }
    }
}
