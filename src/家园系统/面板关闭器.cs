/*
 * Closes a UI panel when the button on the same object is clicked. Awake subscribes 关闭 to that
 * button; 关闭 either deactivates the assigned target or walks up at most five parents for a name
 * containing "面板" or "Panel". 是禁止关闭的对象 vetoes any object that holds a 家园管理器 or is an ancestor of
 * the 家园管理器 singleton. When nothing qualifies, a warning lists up to eight parent names from
 * 获取父链描述.
 */
using UnityEngine;
using UnityEngine.UI;

namespace 家园系统
{
    /// <summary>
    /// 关闭/返回按钮组件：
    /// 挂载到关闭/返回按钮上，点击时直接禁用指定面板。
    ///
    /// 使用方式：
    ///   1. 挂载到关闭/返回按钮上
    ///   2. 在 Inspector 中指定目标面板（不指定则关闭父级中最近的名称含"面板"或"Panel"的对象）
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class 面板关闭器 : MonoBehaviour
    {
        /// <summary>需要关闭的面板；为空时自动关闭父链中最近的一个名为"*面板*"或"*Panel*"的对象</summary>
        public GameObject 目标面板;

        private void Awake()
        {
            Button 按钮 = GetComponent<Button>();
            if (按钮 != null)
            {
                按钮.onClick.AddListener(关闭);
            }
        }

        /// <summary>判断目标是否为"家园核心"对象，这些对象一旦被关闭会导致家园 UI 清空</summary>
        private static bool 是禁止关闭的对象(GameObject go)
        {
            if (go == null)
            {
                return false;
            }

            // 直接匹配：家园管理器所在物体
            if (go.GetComponent<家园管理器>() != null)
            {
                return true;
            }

            // 向上溯源：家园管理器的各级父物体
            家园管理器 管理器 = 家园管理器.Instance;
            if (管理器 != null)
            {
                // Starts at the parent because the manager's own object was already caught by the
                // component check above.
                Transform 当前 = 管理器.transform.parent;
                while (当前 != null)
                {
                    if (当前.gameObject == go)
                    {
                        return true;
                    }
                    当前 = 当前.parent;
                }
            }

            return false;
        }

        private void 关闭()
        {
            if (目标面板 != null)
            {
                // [容错] 防止绑错时连带关掉家园核心
                if (是禁止关闭的对象(目标面板))
                {
                    Debug.LogWarning($"[面板关闭器] 目标面板是家园核心对象，拒绝关闭: {目标面板.name}", this);
                    return;
                }

                目标面板.SetActive(false);
                return;
            }

            // 从父级向上最多追溯 5 层，找第一个名为"*面板*"或"*Panel*"的对象
            // （过滤掉家园总根，避免误关）
            Transform 查找 = transform.parent;
            // Only levels 0 to 4 are checked; e.g. with Row → 种植面板 → Canvas above the button, Row
            // is skipped and 种植面板 is deactivated at level 1.
            for (int 层级 = 0; 查找 != null && 层级 < 5; 查找 = 查找.parent, 层级++)
            {
                // Break rather than skip, so no panel above a protected ancestor is ever reached.
                if (是禁止关闭的对象(查找.gameObject))
                {
                    // 已经追溯到家园核心层级，停止
                    break;
                }

                string 名称 = 查找.name;
                if (名称.Contains("面板") || 名称.Contains("Panel"))
                {
                    查找.gameObject.SetActive(false);
                    return;
                }
            }

            // 未找到可关闭的面板时只打印警告，提示绑定缺失，不禁用按钮自身
            Debug.LogWarning($"[面板关闭器] 未找到可安全关闭的面板，按钮: {name}，父链: {获取父链描述()}", this);
        }

        private string 获取父链描述()
        {
            System.Text.StringBuilder 描述 = new System.Text.StringBuilder();
            Transform 当前 = transform.parent;
            // Describes up to eight ancestors, more than the five searched, to show context in the
            // warning.
            for (int 层级 = 0; 当前 != null && 层级 < 8; 当前 = 当前.parent, 层级++)
            {
                if (描述.Length > 0)
                {
                    描述.Append(" → ");
                }

                描述.Append(当前.name);
            }

            return 描述.ToString();
        }
    }
}
