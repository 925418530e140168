/*
 * Makes the Button on this object call click_打开自动锻造 on a 锻造台UI found among its parents, searching
 * again on each click while none is set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class 自动锻造按钮入口 : MonoBehaviour
{
    [SerializeField] private 锻造台UI 锻造台;
    private Button 按钮;

    private void Awake()
    {
        绑定按钮();
    }

    private void Reset()
    {
        自动查找锻造台();
    }

    private void 绑定按钮()
    {
        if (按钮 == null)
        {
            按钮 = GetComponent<Button>();
        }

        自动查找锻造台();
        // Removing before adding keeps a single listener even if binding runs more than once.
        按钮.onClick.RemoveListener(点击自动锻造);
        按钮.onClick.AddListener(点击自动锻造);
    }

    private void 自动查找锻造台()
    {
        if (锻造台 == null)
        {
            // Passing true lets the search include inactive parent objects.
            锻造台 = GetComponentInParent<锻造台UI>(true);
        }
    }

    public void 点击自动锻造()
    {
        自动查找锻造台();

        if (锻造台 == null)
        {
            Debug.LogWarning("[自动锻造按钮] 未找到锻造台UI，无法打开自动锻造");
            return;
        }

        锻造台.click_打开自动锻造();
    }
}
