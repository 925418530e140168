/*
 * A slot in a gem-combining panel that shows the material it holds and hands that material back to
 * the forging toolkit when removed. 刷新 shows or hides the icon, close button and quality-coloured
 * background together; it runs on enable and after each removal.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class 宝石合成台项 : MonoBehaviour
{
	public 镶嵌材料 对应材料;

	public Image 图标;

	public Image 背景颜色;

	public 锻造工具包 锻造工具包;

	public GameObject 关闭;

	public bool 是导出项;

	private void OnEnable()
	{
		刷新();
	}

	public void 刷新()
	{
		if (对应材料 != null)
		{
			if (图标 != null)
			{
				图标.sprite = 对应材料.图标;
				图标.gameObject.SetActive(value: true);
			}
			if (关闭 != null)
			{
				关闭.SetActive(value: true);
			}
			if (背景颜色 != null)
			{
				背景颜色.gameObject.SetActive(value: true);
				背景颜色.color = 锻造提示工具.获取品质背景颜色(对应材料.品质);
			}
		}
		else
		{
			if (图标 != null)
			{
				图标.gameObject.SetActive(value: false);
			}
			if (关闭 != null)
			{
				关闭.SetActive(value: false);
			}
			if (背景颜色 != null)
			{
				背景颜色.gameObject.SetActive(value: false);
			}
		}
	}

	public void click_删除材料()
	{
		声音.Instance.播放UI按钮();
		回归材料();
	}

	public void 回归材料()
	{
		// Does nothing when the slot is empty or the material's object is gone, so repeated
		// removal clicks are harmless.
		if (!(对应材料 == null) && !(对应材料.gameObject == null))
		{
			if (锻造工具包 != null)
			{
				锻造工具包.存放锻造材料(对应材料.gameObject);
			}
			对应材料 = null;
			刷新();
		}
	}

	public void 鼠标进入()
	{
		// During a drag, a non-export slot registers itself as the drop target instead of showing
		// a tooltip.
		if (锻造工具包.拖拽图片.activeSelf && !是导出项)
		{
			锻造工具包.鼠标落点项 = base.gameObject;
		}
		else if (对应材料 != null)
		{
			锻造提示工具.显示锻造格子提示(对应材料.GetComponent<Goodsbase>());
		}
	}

	public void 鼠标离开()
	{
		// Leaving clears the drop target and hides both tooltip panels, even if neither was shown.
		锻造工具包.鼠标落点项 = null;
		层级.Instance.物品提示.gameObject.SetActive(value: false);
		if (锻造材料提示框.instance != null)
		{
			锻造材料提示框.instance.gameObject.SetActive(value: false);
		}
	}
}
