/*
 * Skill and growth components: description builders that read localized text, an arrow-rain skill
 * that spawns one pooled bullet, and three summon skills that create pets beside the caster
 * through 创建并初始化宠物. Each summon uses the same level formulas in its description and its 宠物生成配置, so
 * the two must change together.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class 爆破_成长 : 技能成长
{
    public override void 生成主描述()
    {
        // Writes onto the SkillBase on the same object.
        GetComponent<SkillBase>().主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_爆破箭描述");
    }
}

public class 箭矢雨_技能 : SkillBase
{
    public override void 生成主描述()
    {
        主描述 = I2.Loc.LocalizationManager.GetTranslation("技能_箭矢雨描述");
    }

    public override IEnumerator 释放技能()
    {
        // The target is read after the 0.2 second delay, so a target lost during it puts the rain
        // at the caster.
        yield return new WaitForSeconds(0.2f);
        if (释放者.目标)
        {
            // 生成箭矢雨子弹（有目标时）
            GameObject arrowRain = 子弹对象池辅助.创建子弹(子弹, 释放者.目标.transform.position, Quaternion.identity, 层级.Instance.子弹层);
            if (arrowRain == null)
            {
                // A failed pool creation ends the cast quietly.
                yield break;
            }
            同步子级(arrowRain.transform);
            // It starts at 30 % size and grows to full over 0.3 seconds with an overshooting ease.
            arrowRain.transform.localScale = Vector3.one * 0.3f;
            arrowRain.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
        }
        else
        {
            // 生成箭矢雨子弹（无目标时）
            GameObject arrowRain = 子弹对象池辅助.创建子弹(子弹, 释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
            if (arrowRain == null)
            {
                yield break;
            }
            同步子级(arrowRain.transform);
            arrowRain.transform.localScale = Vector3.one * 0.3f;
            arrowRain.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
        }
    }
}

public class 致残升级 : 技能成长
{
    public override void 生成主描述()
    {
        // The rate starts at 20 and rises 5 per level of 被动: level 2 shows 30.
        int debuffRate = 20 + 被动.等级 * 5;
        string buffName = I2.Loc.LocalizationManager.GetTranslation("BUFF_减速");
        string useSkill = I2.Loc.LocalizationManager.GetTranslation("技能_使用技能");
        var passive = GetComponent<被动技能>();
        // The text goes to the 被动技能 on this object, with the use-skill line first.
        passive.主描述 = useSkill + "\n" + string.Format(I2.Loc.LocalizationManager.GetTranslation("通用_上BUFF"), debuffRate, buffName);
    }
}

public class 毒蛇_技能 : SkillBase
{
    public override void 生成主描述()
    {
        string snakeName = 严格本地化("技能_毒蛇", "");
        string summonText = 严格本地化格式("技能_通用召唤", "", new object[] { 子弹数量, snakeName });
        string durationText = 严格本地化格式("通用描述_持续秒数", "", new object[] { 15 });
        // Level 0 shows 120 for both health and attack.
        int hpRate = (int)((1.2f + 等级 * 0.1f) * 100f);
        int atkRate = (int)((1.2f + 等级 * 0.1f) * 100f);
        string inheritText = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", hpRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 30) });
        inheritText += 召唤继承属性描述("角色面板_物理攻击", "宠物描述_主人物理攻击", atkRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 3) });
        主描述 = summonText + "\n" + durationText + inheritText;
    }

    public override IEnumerator 释放技能()
    {
        // A caster that may not own summons gets no pets.
        if (!可作为召唤主人(释放者))
        {
            yield break;
        }

        // Uses the 稀少 tier, unlike the panda's 精英终结技, and sets no level sync.
        var config = new 宠物生成配置
        {
            名称 = "毒蛇",
            继承类型 = 宠物继承类型.物理继承,
            使用倍率档 = true,
            倍率档 = 宠物倍率档.稀少,
            生命使用主人最大生命 = true,
            生命继承倍率 = 1.2f + 等级 * 0.1f,
            攻击继承倍率 = 1.2f + 等级 * 0.1f,
            宠物掌握生命系数 = 30f,
            宠物掌握攻击系数 = 3f
        };

        // The count is 子弹数量, with no check against pets already present.
        for (int i = 0; i < 子弹数量; i++)
        {
            // 计算召唤位置，使用随机偏移量防止完全重叠
            float randomOffsetX = Random.Range(-0.5f, 0.5f);
            Vector3 spawnPosition = 释放者.transform.position + new Vector3(randomOffsetX, 0, 0);

            Monster summonedMonster = 创建并初始化宠物(子弹, spawnPosition, config);
            if (summonedMonster == null)
            {
                // One failed creation ends the cast; the remaining pets are not tried.
                yield break;
            }

            summonedMonster.允许行为 = true;
            // Spawns are spaced 0.3 seconds apart.
            yield return 协程优化工具.等待(0.3f);
        }
    }
}

public class 白狼_技能 : SkillBase
{
    public override void 生成主描述()
    {
        string wolfName = 本地化("技能_白狼", "");
        string summonText = 严格本地化格式("技能_通用召唤", "", new object[] { 子弹数量, wolfName });
        // Same formulas as 毒蛇_技能, with a longer duration in the text.
        string durationText = 严格本地化格式("通用描述_持续秒数", "", new object[] { 18 });
        int hpRate = (int)((1.2f + 等级 * 0.1f) * 100f);
        int atkRate = (int)((1.2f + 等级 * 0.1f) * 100f);
        string inheritText = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", hpRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 30) });
        inheritText += 召唤继承属性描述("角色面板_物理攻击", "宠物描述_主人物理攻击", atkRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 3) });
        主描述 = summonText + "\n" + durationText + inheritText;
    }

    public override IEnumerator 释放技能()
    {
        if (!可作为召唤主人(释放者))
        {
            yield break;
        }

        var config = new 宠物生成配置
        {
            名称 = "白狼",
            继承类型 = 宠物继承类型.物理继承,
            使用倍率档 = true,
            倍率档 = 宠物倍率档.稀少,
            生命使用主人最大生命 = true,
            生命继承倍率 = 1.2f + 等级 * 0.1f,
            攻击继承倍率 = 1.2f + 等级 * 0.1f,
            宠物掌握生命系数 = 30f,
            宠物掌握攻击系数 = 3f
        };

        for (int i = 0; i < 子弹数量; i++)
        {
            // 计算召唤位置，使用随机偏移量防止完全重叠
            float randomOffsetX = Random.Range(-0.5f, 0.5f);
            Vector3 spawnPosition = 释放者.transform.position + new Vector3(randomOffsetX, 0, 0);

            Monster summonedMonster = 创建并初始化宠物(子弹, spawnPosition, config);
            if (summonedMonster == null)
            {
                yield break;
            }

            var summonedCharacter = summonedMonster;
            // Wolves get at least 1.6 times the caster's speed; a caster at 5 gives 8 unless the
            // wolf is already faster.
            float wolfSpeed = Mathf.Max(summonedCharacter.移动速度, 释放者.true_移动速度 * 1.6f);
            // All three speed fields are written with the same value so they agree.
            summonedCharacter.移动速度 = wolfSpeed;
            summonedCharacter.true_移动速度 = wolfSpeed;
            summonedCharacter.速度记录 = wolfSpeed;
            summonedMonster.允许行为 = true;
            yield return 协程优化工具.等待(0.3f);
        }
    }
}

public class 野猪_技能 : SkillBase
{
    public override void 生成主描述()
    {
        string boarName = 本地化("技能_野猪", "");
        string summonText = 严格本地化格式("技能_通用召唤", "", new object[] { 子弹数量, boarName });
        string durationText = 严格本地化格式("通用描述_持续秒数", "", new object[] { 20 });
        // Health rises 0.2 per level against attack's 0.1: level 0 shows 150 and 120.
        int hpRate = (int)((1.5f + 等级 * 0.2f) * 100f);
        int atkRate = (int)((1.2f + 等级 * 0.1f) * 100f);
        string inheritText = 召唤继承属性描述("通用_生命值", "宠物描述_主人生命值", hpRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 50) });
        inheritText += 召唤继承属性描述("角色面板_物理攻击", "宠物描述_主人物理攻击", atkRate, new 召唤属性加成项[] { 召唤加成("角色面板_宠物掌握", 3) });
        主描述 = summonText + "\n" + durationText + inheritText;
    }

    public override IEnumerator 释放技能()
    {
        if (!可作为召唤主人(释放者))
        {
            yield break;
        }

        // These values must match the description above: 150 % health and 120 % attack at level 0,
        // with pet-mastery coefficients 50 and 3.
        var config = new 宠物生成配置
        {
            名称 = "野猪",
            继承类型 = 宠物继承类型.物理继承,
            使用倍率档 = true,
            倍率档 = 宠物倍率档.稀少,
            生命使用主人最大生命 = true,
            生命继承倍率 = 1.5f + 等级 * 0.2f,
            攻击继承倍率 = 1.2f + 等级 * 0.1f,
            宠物掌握生命系数 = 50f,
            宠物掌握攻击系数 = 3f
        };

        for (int i = 0; i < 子弹数量; i++)
        {
            // 计算召唤位置，使用随机偏移量防止完全重叠
            float randomOffsetX = Random.Range(-0.5f, 0.5f); // 随机X轴偏移
            Vector3 spawnPosition = 释放者.transform.position + new Vector3(randomOffsetX, 0, 0);

            Monster summonedMonster = 创建并初始化宠物(子弹, spawnPosition, config);
            if (summonedMonster == null)
            {
                yield break;
            }

            summonedMonster.允许行为 = true;
            yield return 协程优化工具.等待(0.3f);
        }
    }
}
