using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace 家园系统
{
    /// <summary>
    /// 把"结构化 Tooltip 子节点引用"推到 种植槽 的静态字段（供各实例共享）。
    ///
    /// 挂点：
    ///   挂在 Tooltip 根节点上，本组件所在的 GameObject 即作为 种植槽.全局Tooltip根。
    ///
    /// 工作原理：
    ///   Awake 时把根节点和 5 个子节点引用赋值到静态字段，
    ///   写完后立即 Deactivate Tooltip 根。
    /// </summary>
    public class 种植槽Tooltip初始化器 : MonoBehaviour
    {
        [Header("结构化 Tooltip 子节点（由绑定工具自动赋值）")]
        public Image 图标节点;
        public TextMeshProUGUI 名称节点;
        public TextMeshProUGUI 状态节点;
        public TextMeshProUGUI 产出节点;
        public TextMeshProUGUI 家园币节点;

        /// <summary>手动刷新：把当前字段推到 种植槽 静态槽位，
        /// 用于挂载顺序混乱时的兜底刷新。
        /// </summary>
        public void 绑定到静态字段()
        {
            // Every instance writes the same static fields, so the last one to bind supplies the
            // tooltip parts for all planting slots.
            种植槽.全局Tooltip根 = gameObject;
            种植槽.全局Tooltip图标 = 图标节点;
            种植槽.全局Tooltip名称 = 名称节点;
            种植槽.全局Tooltip状态 = 状态节点;
            种植槽.全局Tooltip产出 = 产出节点;
            种植槽.全局Tooltip家园币 = 家园币节点;
        }

        private void Awake()
        {
            // Binding must come before deactivation. Awake runs only if this object starts active;
            // if it starts hidden, 绑定到静态字段 must be called by hand.
            绑定到静态字段();
            gameObject.SetActive(false);
        }
    }
}
