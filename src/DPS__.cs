using TMPro;
using UnityEngine;

public class DPS统计 : MonoBehaviour
{
	public void Click_清空()
	{
		声音.Instance.播放UI按钮();
		this.清空DPS();
	}

	public void 清空DPS()
	{
		for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
		{
			character component = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
			if (component != null)
			{
				component.伤害统计 = 0L;
				component.治疗统计 = 0L;
			}
		}
		for (int j = 0; j < 层级.Instance.复活区.childCount; j++)
		{
			character component2 = 层级.Instance.复活区.GetChild(j).GetComponent<character>();
			if (component2 != null)
			{
				component2.伤害统计 = 0L;
				component2.治疗统计 = 0L;
			}
		}
		this.刷新显示();
	}

	public void 刷新显示()
	{
		int num = 0;
		if (层级.Instance.玩家层.childCount > 0)
		{
			for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
			{
				character component = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
				if (component != null && num < this.容器.childCount)
				{
					Transform child = this.容器.GetChild(num);
					TextMeshProUGUI component2 = child.GetChild(0).GetComponent<TextMeshProUGUI>();
					TextMeshProUGUI component3 = child.GetChild(1).GetComponent<TextMeshProUGUI>();
					TextMeshProUGUI component4 = child.GetChild(2).GetComponent<TextMeshProUGUI>();
					component2.text = component.Cname;
					component3.text = global::I2.Loc.LocalizationManager.GetTranslation("职业_" + component.角色职业.ToString(), true, 0, true, false, null, null, true);
					if (component.治疗统计 > 0L)
					{
						string text = GamePlay.Instance.格式化伤害数值显示(component.伤害统计.ToString());
						string text2 = GamePlay.Instance.格式化伤害数值显示(component.治疗统计.ToString());
						component4.text = text + "(<color=#24B000>+" + text2 + "</color>)";
					}
					else
					{
						string text3 = GamePlay.Instance.格式化伤害数值显示(component.伤害统计.ToString());
						component4.text = text3;
					}
					child.gameObject.SetActive(true);
					num++;
				}
			}
		}
		if (层级.Instance.复活区.childCount > 0)
		{
			for (int j = 0; j < 层级.Instance.复活区.childCount; j++)
			{
				character component5 = 层级.Instance.复活区.GetChild(j).GetComponent<character>();
				if (component5 != null && num < this.容器.childCount)
				{
					Transform child2 = this.容器.GetChild(num);
					TextMeshProUGUI component6 = child2.GetChild(0).GetComponent<TextMeshProUGUI>();
					TextMeshProUGUI component7 = child2.GetChild(1).GetComponent<TextMeshProUGUI>();
					TextMeshProUGUI component8 = child2.GetChild(2).GetComponent<TextMeshProUGUI>();
					component6.text = component5.Cname;
					component7.text = global::I2.Loc.LocalizationManager.GetTranslation("职业_" + component5.角色职业.ToString(), true, 0, true, false, null, null, true);
					if (component5.治疗统计 > 0L)
					{
						string text4 = GamePlay.Instance.格式化伤害数值显示(component5.伤害统计.ToString());
						string text5 = GamePlay.Instance.格式化伤害数值显示(component5.治疗统计.ToString());
						component8.text = text4 + "(<color=#24B000>+" + text5 + "</color>)";
					}
					else
					{
						string text6 = GamePlay.Instance.格式化伤害数值显示(component5.伤害统计.ToString());
						component8.text = text6;
					}
					child2.gameObject.SetActive(true);
					num++;
				}
			}
		}
		for (int k = num; k < this.容器.childCount; k++)
		{
			this.容器.GetChild(k).gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		this.更新计时器 += Time.deltaTime;
		if (this.更新计时器 >= 更新间隔)
		{
			this.更新计时器 = 0f;
			this.刷新显示();
		}
	}

	public Transform 容器;

	private float 更新计时器;

	private const float 更新间隔 = 0.2f;
}
