/*
 * After a 0.2 s delay, each pet under 宠物区 other than 黑山羊子嗣 either gets a new Buff object made from
 * 子弹 that records its added attack, or has its existing Buff refreshed. 调整兽血属性 applies only the
 * change, to both min and max damage, and a golden flash coroutine runs for each pet. The added
 * amount is worked out from the pet's max damage minus any bonus it already holds, so recasting
 * does not stack.
 */
using System;
using System.Collections;
using UnityEngine;

// 《激活兽血》：立即增加己方每只宠物的攻击力 10%/级，持续 3.5 秒
public class 激活兽血_技能 : SkillBase
{
    private const int 每级伤害加成 = 10;
    private const float 持续秒数 = 3.5f;
    private const string Buff对象名 = "激活兽血_BUFF";

    public override void 生成主描述()
    {
        // The displayed rate is level times 10, for example 30 at level 3, followed by the 3.5 s
        // duration line.
        float attackRate = GetComponent<SkillBase>().等级 * 每级伤害加成;
        string actionText = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_激活兽血描述"), attackRate);
        string durationText = string.Format(I2.Loc.LocalizationManager.GetTranslation("通用描述_持续秒数"), 持续秒数);
        GetComponent<SkillBase>().主描述 = actionText + "\n" + durationText;
    }

    public override IEnumerator 释放技能()
    {
        // 短暂延迟，让施法动作先完成
        yield return new WaitForSeconds(0.2f);
    
        // 检查宠物区是否有宠物
        if (层级.Instance.宠物区.childCount > 0)
        {
            // 给所有宠物添加攻击力加成
            foreach (Transform child in 层级.Instance.宠物区)
            {
                character character = child != null ? child.GetComponent<character>() : null;
                if (character == null || child.GetComponent<黑山羊子嗣标记>() != null)
                {
                    continue;
                }

                // The existing bonus is subtracted first so the base is the pet's damage without
                // this skill. Example at level 2: max physical 1200 with a 200 bonus gives base
                // 1000, rate 0.2, new bonus 200, so the change applied is 0 and only the countdown
                // resets to 3.5.
                失去BUFF降属性 existingBuff = 查找现有兽血Buff(character);
                long 战斗物理2 = existingBuff != null ? existingBuff.物理攻击 : 0L;
                long 战斗魔法2 = existingBuff != null ? existingBuff.魔法攻击 : 0L;
                long 战斗物理 = Math.Max(1L, character.true_最大物理伤害 - 战斗物理2);
                long 战斗魔法 = Math.Max(1L, character.true_最大魔法伤害 - 战斗魔法2);
                float 倍率 = GetComponent<SkillBase>().等级 * 每级伤害加成 / 100f;
                // Bases and bonuses are both kept at 1 or more, so a pet with tiny or zero damage
                // still gets +1.
                long 新物理加成 = Math.Max(1L, character.安全四舍五入到Long((double)战斗物理 * (double)倍率));
                long 新魔法加成 = Math.Max(1L, character.安全四舍五入到Long((double)战斗魔法 * (double)倍率));

                if (existingBuff != null)
                {
                    // Only the difference between the old and new bonus is applied, so the same
                    // Buff never raises the stats twice.
                    调整兽血属性(character, 新物理加成 - existingBuff.物理攻击, 新魔法加成 - existingBuff.魔法攻击);
                    existingBuff.目标 = character;
                    existingBuff.物理攻击 = 新物理加成;
                    existingBuff.魔法攻击 = 新魔法加成;
                    existingBuff.倒计数 = 持续秒数;
                }
                else
                {
                    // A new Buff is parented under the pet's buff container and centred on it. If
                    // it lacks 失去BUFF降属性 it is destroyed and the pet gets no bonus, because stats
                    // change only after the component is found.
                    GameObject buff = UnityEngine.Object.Instantiate(子弹, child.position, Quaternion.identity, character.buff);
                    buff.name = Buff对象名;
                    buff.transform.localPosition = Vector3.zero;
                    失去BUFF降属性 temp = buff.GetComponent<失去BUFF降属性>();
                    if (temp == null)
                    {
                        UnityEngine.Object.Destroy(buff);
                        continue;
                    }
                    temp.目标 = character;
                    temp.物理攻击 = 新物理加成;
                    temp.魔法攻击 = 新魔法加成;
                    temp.倒计数 = 持续秒数;
                    调整兽血属性(character, 新物理加成, 新魔法加成);
                }

                // 根据技能颜色设置金黄色
                StartCoroutine(宠物闪光(character, new Color(1f, 0.8f, 0.2f), 0.5f));
            }
        }
    }

    private static void 调整兽血属性(character character, long 物理变化, long 魔法变化)
    {
        if (character == null)
        {
            return;
        }

        // Min and max damage move by the same amount, each rounded through 安全四舍五入到Long and kept at
        // 1 or more.
        character.true_最大物理伤害 = Math.Max(1L, character.安全四舍五入到Long((double)character.true_最大物理伤害 + 物理变化));
        character.true_最小物理伤害 = Math.Max(1L, character.安全四舍五入到Long((double)character.true_最小物理伤害 + 物理变化));
        character.true_最大魔法伤害 = Math.Max(1L, character.安全四舍五入到Long((double)character.true_最大魔法伤害 + 魔法变化));
        character.true_最小魔法伤害 = Math.Max(1L, character.安全四舍五入到Long((double)character.true_最小魔法伤害 + 魔法变化));
    }

    private 失去BUFF降属性 查找现有兽血Buff(character character)
    {
        if (character == null || character.buff == null)
        {
            return null;
        }

        foreach (Transform item in character.buff)
        {
            if (item == null)
            {
                continue;
            }

            失去BUFF降属性 buff = item.GetComponent<失去BUFF降属性>();
            if (buff == null || buff.目标 != character)
            {
                continue;
            }

            // A Buff counts as this skill's when it targets this pet and is named 激活兽血_BUFF or
            // contains the 子弹 prefab's name; the first match is returned.
            if (item.name == Buff对象名 || item.name.Contains(子弹.name))
            {
                return buff;
            }
        }
        return null;
    }

    private IEnumerator 宠物闪光(character 角色, Color 闪光色, float 持续)
    {
        if (角色 == null || 角色.精灵表 == null || 角色.精灵表.Count == 0)
        {
            yield break;
        }

        // The original colours are saved first. The tint then rises to the flash colour over half
        // the duration and falls back over the other half; with 0.5 s, each half lasts 0.25 s.
        // Lerp clamps its factor, so a frame that overshoots lands on the end colour, and null
        // sprite entries are skipped throughout.
        Color[] 原色 = new Color[角色.精灵表.Count];
        for (int i = 0; i < 角色.精灵表.Count; i++)
        {
            if (角色.精灵表[i] != null)
            {
                原色[i] = 角色.精灵表[i].color;
            }
        }

        float 半程 = 持续 * 0.5f;
        float t = 0f;
        while (t < 半程)
        {
            t += Time.deltaTime;
            for (int i = 0; i < 角色.精灵表.Count; i++)
            {
                if (角色.精灵表[i] != null)
                {
                    角色.精灵表[i].color = Color.Lerp(原色[i], 闪光色, t / 半程);
                }
            }
            yield return null;
        }

        t = 0f;
        while (t < 半程)
        {
            t += Time.deltaTime;
            for (int i = 0; i < 角色.精灵表.Count; i++)
            {
                if (角色.精灵表[i] != null)
                {
                    角色.精灵表[i].color = Color.Lerp(闪光色, 原色[i], t / 半程);
                }
            }
            yield return null;
        }

        for (int i = 0; i < 角色.精灵表.Count; i++)
        {
            if (角色.精灵表[i] != null)
            {
                角色.精灵表[i].color = 原色[i];
            }
        }
    }
}
