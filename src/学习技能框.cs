/*
 * Offers three random skills of one type (战技, 普通攻击, 终结技 or 被动技能) for the character shown in
 * 单独角色属性框 and adds the chosen one to that character. 打开 sets the character and type and rolls the
 * offer. Update then keeps the panel synced to the selected character every frame, rerolling only
 * when the character or type changes. The three Click_项目 handlers pass the chosen candidate to
 * 选择技能, which instantiates it under the character's 技能表.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 学习技能框 : MonoBehaviour
{
    public character.职业 zy;
    public character 目标角色;
    public Transform 容器;
    public 技能层级表 技能表;
    public List<GameObject> jnb;
    /// <summary>
    /// Positions in jnb of the three candidates on show, in slot order; set by 刷新.
    /// </summary>
    private int[] randomIndices;
    public Image 技能层级1;
    public Image 技能层级2;
    public Image 技能层级3;

    /// <summary>
    /// Character and type of the last successful 刷新, so 同步当前角色 can avoid rerolling the offer every
    /// frame.
    /// </summary>
    private character 上次刷新角色;
    private string 上次刷新类型;

    public string 类型 = "战技";

    private void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Runs every frame while visible, so the panel follows whichever character 单独角色属性框
        // currently shows.
        同步当前角色(false);
    }

    public void 打开(character 角色, string 技能类型)
    {
        // A null character hides the panel instead of opening it empty.
        if (角色 == null)
        {
            gameObject.SetActive(false);
            return;
        }

        目标角色 = 角色;
        zy = 角色.角色职业;
        类型 = 技能类型;
        gameObject.SetActive(true);
        刷新();
    }

    public void 同步当前角色(bool 强制刷新)
    {
        // Without the property panel there is no selected character to compare against, so the
        // current state is left as is.
        if (层级.Instance == null || 层级.Instance.单独角色属性框 == null)
        {
            return;
        }

        character 当前角色 = 层级.Instance.单独角色属性框.对应角色;
        if (当前角色 == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // A newly selected character who already fills this skill slot gets no offer and the panel
        // closes; otherwise the offer is rolled again for them.
        if (当前角色 != 目标角色)
        {
            目标角色 = 当前角色;
            zy = 当前角色.角色职业;
            if (已学习指定类型技能(当前角色, 类型))
            {
                gameObject.SetActive(false);
                return;
            }
            强制刷新 = true;
        }

        // Rerolls only when forced or when the last roll was for another character or type, which
        // keeps the shown choices stable across frames.
        if (强制刷新 || 上次刷新角色 != 目标角色 || 上次刷新类型 != 类型)
        {
            刷新();
        }
    }

    public void 刷新()
    {
        // Falls back to the character selected in 单独角色属性框 when none was set by 打开.
        if (目标角色 == null)
        {
            if (层级.Instance == null || 层级.Instance.单独角色属性框 == null)
            {
                gameObject.SetActive(false);
                return;
            }
            目标角色 = 层级.Instance.单独角色属性框.对应角色;
        }

        if (目标角色 == null)
        {
            gameObject.SetActive(false);
            return;
        }

        zy = 目标角色.角色职业;

        声音.Instance.播放UI按钮();
        jnb = new List<GameObject>();
        jnb = 技能表.获得技能表(zy, 类型);

        // Three distinct candidates are needed to fill the three slots, so a shorter or missing
        // list logs a warning and hides the panel.
        if (jnb == null || jnb.Count < 3)
        {
            Debug.LogWarning($"[学习技能框] 职业={zy} 类型={类型} 的候选技能不足，当前数量={jnb?.Count ?? 0}");
            gameObject.SetActive(false);
            return;
        }

            // Gives each index a random sort key and takes the first three, so the indices are
            // distinct; e.g. with 5 candidates this could yield [3, 0, 4].
            randomIndices = Enumerable.Range(0, jnb.Count).OrderBy(x => UnityEngine.Random.Range(0f, 1f)).Take(3).ToArray();

        刷新单技能项目(技能层级1, jnb[randomIndices[0]]);
        刷新单技能项目(技能层级2, jnb[randomIndices[1]]);
        刷新单技能项目(技能层级3, jnb[randomIndices[2]]);

        上次刷新角色 = 目标角色;
        上次刷新类型 = 类型;
    }

    /// <summary>
    /// Child 0 of the slot image gets the full description and child 1 the localized name under the
    /// key "技能_" plus the skill name; skills without SkillBase are read as 被动技能.
    /// </summary>
    public void 刷新单技能项目(Image 技能项, GameObject 技能)
    {

        if (技能.GetComponent<SkillBase>()) //如果是主动技能
        {
            技能项.sprite = 技能.GetComponent<SkillBase>().icon;
            技能.GetComponent<SkillBase>().生成描述();
            技能项.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 技能.GetComponent<SkillBase>().完整描述;
            技能项.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<SkillBase>().技能名);
        }
        else //如果是被动技能
        {
            技能项.sprite = 技能.GetComponent<被动技能>().icon;
            技能.GetComponent<被动技能>().生成描述();
            技能项.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = 技能.GetComponent<被动技能>().完整描述;
            技能项.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<被动技能>().技能名字);
        }
    }

    /// <summary>
    /// 序号 is 1-based; the character is synced first, and an index outside 1..jnb.Count does
    /// nothing.
    /// </summary>
    public void 选择技能(int 序号)
    {
        同步当前角色(false);
        if (目标角色 == null || jnb == null || 序号 <= 0 || 序号 > jnb.Count)
        {
            return;
        }

        // The instantiated copy is parented under the character's 技能表 transform and passed to the
        // unlock trigger; the panels are refreshed after the panel hides.
        图鉴解锁触发器.触发技能解锁(Instantiate(jnb[序号-1], 目标角色.技能表));
        层级.Instance.单独角色属性框.刷新();
        gameObject.SetActive(false);
        层级.Instance.角色框父级.刷新容器();
    }

    public void Click_关闭()
    {
        声音.Instance.播放UI按钮();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Each slot adds 1 to its stored index to match the 1-based 序号 that 选择技能 expects.
    /// </summary>
    public void Click_项目1() { 选择技能(randomIndices[0] + 1); }
    public void Click_项目2() { 选择技能(randomIndices[1] + 1); }
    public void Click_项目3() { 选择技能(randomIndices[2] + 1); }

    private bool 已学习指定类型技能(character 角色, string 技能类型)
    {
        if (角色 == null)
        {
            return false;
        }

        // Any type other than the four listed counts as not learned.
        switch (技能类型)
        {
            case "普通攻击":
                return 角色.普攻 != null;
            case "战技":
                return 角色.战技 != null;
            case "终结技":
                return 角色.终结技 != null;
            case "被动技能":
                return 角色.被动技能 != null;
            default:
                return false;
        }
    }
}
