/*
 * Shows per-character damage and healing totals in a fixed pool of row objects under 容器, refreshed
 * every 0.2 s from Update. Rows are filled in child order, first from 层级.Instance.玩家层 and then
 * from 层级.Instance.复活区, skipping children without a character; unused rows are hidden. 清空DPS
 * zeroes both counters on the same two sets of characters and redraws at once.
 */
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
		int 已填行数 = 0;
		if (层级.Instance.玩家层.childCount > 0)
		{
			for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
			{
				character 角色 = 层级.Instance.玩家层.GetChild(i).GetComponent<character>();
				// Characters beyond the number of rows are not shown. Each row needs its name,
				// class and damage texts as its first three children.
				if (角色 != null && 已填行数 < this.容器.childCount)
				{
					Transform child = this.容器.GetChild(已填行数);
					TextMeshProUGUI 名字文本 = child.GetChild(0).GetComponent<TextMeshProUGUI>();
					TextMeshProUGUI 职业文本 = child.GetChild(1).GetComponent<TextMeshProUGUI>();
					TextMeshProUGUI 伤害文本 = child.GetChild(2).GetComponent<TextMeshProUGUI>();
					名字文本.text = 角色.Cname;
					职业文本.text = global::I2.Loc.LocalizationManager.GetTranslation("职业_" + 角色.角色职业.ToString(), true, 0, true, false, null, null, true);
					// Healing is appended in green only when positive. Damage 1200 with healing
					// 300 shows as the formatted "1200(+300)", with the +300 colored #24B000.
					if (角色.治疗统计 > 0L)
					{
						string 伤害 = GamePlay.Instance.格式化伤害数值显示(角色.伤害统计.ToString());
						string 治疗 = GamePlay.Instance.格式化伤害数值显示(角色.治疗统计.ToString());
						伤害文本.text = 伤害 + "(<color=#24B000>+" + 治疗 + "</color>)";
					}
					else
					{
						伤害文本.text = GamePlay.Instance.格式化伤害数值显示(角色.伤害统计.ToString());
					}
					child.gameObject.SetActive(true);
					已填行数++;
				}
			}
		}
		// Continues from 已填行数, so these characters follow the ones above.
		if (层级.Instance.复活区.childCount > 0)
		{
			for (int j = 0; j < 层级.Instance.复活区.childCount; j++)
			{
				character 角色 = 层级.Instance.复活区.GetChild(j).GetComponent<character>();
				if (角色 != null && 已填行数 < this.容器.childCount)
				{
					Transform child = this.容器.GetChild(已填行数);
					TextMeshProUGUI 名字文本 = child.GetChild(0).GetComponent<TextMeshProUGUI>();
					TextMeshProUGUI 职业文本 = child.GetChild(1).GetComponent<TextMeshProUGUI>();
					TextMeshProUGUI 伤害文本 = child.GetChild(2).GetComponent<TextMeshProUGUI>();
					名字文本.text = 角色.Cname;
					职业文本.text = global::I2.Loc.LocalizationManager.GetTranslation("职业_" + 角色.角色职业.ToString(), true, 0, true, false, null, null, true);
					if (角色.治疗统计 > 0L)
					{
						string 伤害 = GamePlay.Instance.格式化伤害数值显示(角色.伤害统计.ToString());
						string 治疗 = GamePlay.Instance.格式化伤害数值显示(角色.治疗统计.ToString());
						伤害文本.text = 伤害 + "(<color=#24B000>+" + 治疗 + "</color>)";
					}
					else
					{
						伤害文本.text = GamePlay.Instance.格式化伤害数值显示(角色.伤害统计.ToString());
					}
					child.gameObject.SetActive(true);
					已填行数++;
				}
			}
		}
		// Hides rows left over from an earlier, longer list.
		for (int k = 已填行数; k < this.容器.childCount; k++)
		{
			this.容器.GetChild(k).gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		this.更新计时器 += Time.deltaTime;
		if (this.更新计时器 >= 更新间隔)
		{
			// Resetting to zero rather than subtracting puts refreshes at least 0.2 s apart.
			this.更新计时器 = 0f;
			this.刷新显示();
		}
	}

	public Transform 容器;

	private float 更新计时器;

	private const float 更新间隔 = 0.2f;
}
