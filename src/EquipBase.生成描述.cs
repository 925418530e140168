/*
 * Builds the tooltip text for one equipment item and stores it in several string fields. It
 * refreshes the gem values first, then adds one localized line to a local string for each positive
 * base stat; a stat the prefab check does not report as built in gets an extra marker after its
 * value. Gem bonuses go into 宝石描述表 and trait lines into 武器词条表. Both fields are cleared and rebuilt
 * on every call. Trait lines are picked by trait type and, for special effects, by trait name, and
 * each fills a LocalizationManager template with the trait's numbers. A drop-source line may then
 * be added to the base-stat string, which is stored in 完整描述. Some branches also write to 穿戴者 or
 * back onto a trait.
 */
using System;
using System.Linq;
using I2.Loc;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class EquipBase : EquipData
{
    /// <summary>
    /// Regenerates every description field from the item's current values. The optional flag only
    /// controls whether a set item with no 穿戴者 gets one filled from the scene. Pass false where the
    /// scene hierarchy is not available or the wearer must stay unset. The method keeps no state
    /// between calls apart from the fields it writes, so calling it twice in a row gives the same
    /// text, except where a trait's out-of-range value was rewritten on the first call.
    /// </summary>
    public void 生成描述(bool 允许回填穿戴者 = true)
    {
        // Both gem calls run before any 镶嵌_ field is read further down. The gem lines built later
        // therefore reflect the values as refreshed in this call. Moving these two calls below the
        // gem section would print the gem values as they stood before the refresh.
        this.标记镶嵌属性需要更新();
        this.刷新镶嵌属性();
        string text = this.装备主描述;
        // The set check only decides whether a wearer may be filled in. In both branches the local
        // text starts empty, so the stat lines that follow are the first content of the base-stat
        // string.
        if (this.套装 != 装备套装.无套装)
        {
            // The wearer is filled only when the caller allows it and no wearer is set yet. An
            // existing 穿戴者 is never replaced, and items that belong to no set never trigger the
            // scene lookup.
            if (允许回填穿戴者 && this.穿戴者 == null)
            {
                // Looks up the object named 层级, takes its 玩家层 transform and uses the character
                // component on that transform's first child as the wearer.
                this.穿戴者 = GameObject.Find("层级").GetComponent<层级>().玩家层.GetChild(0).GetComponent<character>();
            }
            text = "";
        }
        else
        {
            text = "";
        }
        // 职业限制 is assigned only when at least one class is listed. With an empty list, the field
        // keeps whatever value it held before this call rather than being cleared.
        if (this.限制职业.Count > 0)
        {
            // Each class enum value is turned into the key "职业_" plus its enum name and
            // translated. The names are joined with commas after the localized label, for example
            // "label:nameA,nameB", and the whole string is wrapped in one color tag.
            this.职业限制 = "<color=#F6C24E>" + this.本地化("装备_限制职业") + ":" + string.Join(",", this.限制职业.Select((character.职业 j) => LocalizationManager.GetTranslation("职业_" + j.ToString(), true, 0, true, false, null, null, true)).ToArray<string>()) + "</color>";
        }
        // The attack line appears when either bound is positive and always prints "min~max". For
        // example, a minimum of 0 and a maximum of 12 gives ":0~12".
        if (this.最大物理伤害 > 0L || this.最小物理伤害 > 0L)
        {
            text = string.Concat(new string[]
            {
                text,
                "\n",
                this.本地化("角色面板_物理攻击"),
                ":",
                this.最小物理伤害.ToString(),
                "~",
                this.最大物理伤害.ToString()
            });
            // Each stat line below follows the same pattern: add the line, then add the marker
            // string when the prefab check says this stat is not built into the prefab. The marker
            // comes right after the value and before the next newline, so it travels with the line
            // it marks.
            if (!this.属性是否为预制体固有(EquipBase.属性类型.物理伤害))
            {
                text += "​";
            }
        }
        // Same rule as physical attack: the magic range is shown if either end is above zero.
        if (this.最大魔法伤害 > 0L || this.最小魔法伤害 > 0L)
        {
            text = string.Concat(new string[]
            {
                text,
                "\n",
                this.本地化("角色面板_魔法攻击"),
                ":",
                this.最小魔法伤害.ToString(),
                "~",
                this.最大魔法伤害.ToString()
            });
            if (!this.属性是否为预制体固有(EquipBase.属性类型.魔法伤害))
            {
                text += "​";
            }
        }
        // Defense, like the other long fields here, must be strictly positive to be shown. Zero
        // and negative values produce no line at all.
        if (this.防御 > 0L)
        {
            text = text + "\n" + this.本地化("角色面板_防御") + ":" + this.防御;
            if (!this.属性是否为预制体固有(EquipBase.属性类型.防御))
            {
                text += "​";
            }
        }
        // Move speed is a float and goes through 格式化数值. Crit rate, crit damage, dodge and cooldown
        // use 格式化百分比 instead, so a change of helper changes how that stat appears.
        if (this.移动速度 > 0f)
        {
            text = text + "\n" + this.本地化("角色面板_移动速度") + ":" + this.格式化数值(this.移动速度);
            if (!this.属性是否为预制体固有(EquipBase.属性类型.移动速度))
            {
                text += "​";
            }
        }
        if (this.暴击概率 > 0f)
        {
            text = text + "\n" + this.本地化("角色面板_暴击率") + ":" + this.格式化百分比(this.暴击概率);
            if (!this.属性是否为预制体固有(EquipBase.属性类型.暴击概率))
            {
                text += "​";
            }
        }
        if (this.暴击伤害 > 0f)
        {
            text = text + "\n" + this.本地化("角色面板_暴击伤害") + ":" + this.格式化百分比(this.暴击伤害);
            if (!this.属性是否为预制体固有(EquipBase.属性类型.暴击伤害))
            {
                text += "​";
            }
        }
        // Each mastery line is wrapped in its own color tag. The gem section further down reuses
        // the same tag for the same element, so a maintainer changing one color should change
        // both.
        if (this.神圣掌握 > 0L)
        {
            text = text + "\n<color=#F6C24E>" + this.本地化("角色面板_神圣掌握") + ":" + this.格式化数值(this.神圣掌握) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.神圣掌握))
            {
                text += "​";
            }
        }
        if (this.黑暗掌握 > 0L)
        {
            text = text + "\n<color=#EFC9FA>" + this.本地化("角色面板_黑暗掌握") + ":" + this.格式化数值(this.黑暗掌握) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.黑暗掌握))
            {
                text += "​";
            }
        }
        if (this.火焰掌握 > 0L)
        {
            text = text + "\n<color=#FF6266>" + this.本地化("角色面板_火焰掌握") + ":" + this.格式化数值(this.火焰掌握) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.火焰掌握))
            {
                text += "​";
            }
        }
        if (this.冰霜掌握 > 0L)
        {
            text = text + "\n<color=#A0E2FF>" + this.本地化("角色面板_冰霜掌握") + ":" + this.格式化数值(this.冰霜掌握) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.冰霜掌握))
            {
                text += "​";
            }
        }
        if (this.雷电掌握 > 0L)
        {
            text = text + "\n<color=#F6C24E>" + this.本地化("角色面板_雷电掌握") + ":" + this.格式化数值(this.雷电掌握) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.雷电掌握))
            {
                text += "​";
            }
        }
        if (this.宠物掌握 > 0L)
        {
            text = text + "\n<color=#FF00CF>" + this.本地化("角色面板_宠物掌握") + ":" + this.格式化数值(this.宠物掌握) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.宠物掌握))
            {
                text += "​";
            }
        }
        if (this.毒掌握 > 0L)
        {
            text = text + "\n<color=#ADF354>" + this.本地化("角色面板_毒掌握") + ":" + this.格式化数值(this.毒掌握) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.毒掌握))
            {
                text += "​";
            }
        }
        if (this.闪避率 > 0f)
        {
            text = text + "\n" + this.本地化("角色面板_闪避率") + ":" + this.格式化百分比(this.闪避率);
            if (!this.属性是否为预制体固有(EquipBase.属性类型.闪避率))
            {
                text += "​";
            }
        }
        if (this.吸血 > 0L)
        {
            text = text + "\n<color=#FF6266>" + this.本地化("角色面板_吸血") + ":" + this.格式化数值(this.吸血) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.吸血))
            {
                text += "​";
            }
        }
        if (this.反弹伤害 > 0L)
        {
            text = text + "\n<color=#FF6266>" + this.本地化("角色面板_反弹伤害") + ":" + this.格式化数值(this.反弹伤害) + "</color>";
            if (!this.属性是否为预制体固有(EquipBase.属性类型.反弹伤害))
            {
                text += "​";
            }
        }
        // HP, MP and their regeneration lines print the raw long value with ToString, without a
        // formatting helper.
        if (this.hp > 0L)
        {
            text = text + "\n" + this.本地化("通用_生命值") + ":" + this.hp.ToString();
            if (!this.属性是否为预制体固有(EquipBase.属性类型.hp))
            {
                text += "​";
            }
        }
        if (this.mp > 0L)
        {
            text = text + "\n" + this.本地化("通用_魔法值") + ":" + this.mp.ToString();
            if (!this.属性是否为预制体固有(EquipBase.属性类型.mp))
            {
                text += "​";
            }
        }
        if (this.hp回复 > 0L)
        {
            text = text + "\n" + this.本地化("通用描述_生命回复") + ":" + this.hp回复.ToString();
            if (!this.属性是否为预制体固有(EquipBase.属性类型.hp回复))
            {
                text += "​";
            }
        }
        if (this.mp回复 > 0L)
        {
            text = text + "\n" + this.本地化("通用描述_魔法回复") + ":" + this.mp回复.ToString();
            if (!this.属性是否为预制体固有(EquipBase.属性类型.mp回复))
            {
                text += "​";
            }
        }
        if (this.冷却缩减 > 0f)
        {
            text = text + "\n" + this.本地化("角色面板_冷却缩减") + ":" + this.格式化百分比(this.冷却缩减);
            if (!this.属性是否为预制体固有(EquipBase.属性类型.冷却缩减))
            {
                text += "​";
            }
        }
        // Gem lines are collected in their own field, not in the local text. This field is cleared
        // here so that gem lines from an earlier call never pile up.
        this.宝石描述表 = "";
        // Flat gem bonuses such as attack, defense and HP are cast to int, which truncates. A
        // value of 12.7 therefore shows as "+12".
        if (this.镶嵌_物理伤害 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_物理攻击") + "+" + ((int)this.镶嵌_物理伤害).ToString();
        }
        if (this.镶嵌_魔法伤害 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_魔法攻击") + "+" + ((int)this.镶嵌_魔法伤害).ToString();
        }
        if (this.镶嵌_防御 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_防御") + "+" + ((int)this.镶嵌_防御).ToString();
        }
        // Move speed from gems goes through 格式化百分比, while the base move-speed line above uses
        // 格式化数值. The same stat can therefore look different in the two sections.
        if (this.镶嵌_移动速度 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_移动速度") + "+" + this.格式化百分比(this.镶嵌_移动速度);
        }
        if (this.镶嵌_暴击概率 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_暴击率") + "+" + this.格式化百分比(this.镶嵌_暴击概率);
        }
        if (this.镶嵌_暴击伤害 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_暴击伤害") + "+" + this.格式化百分比(this.镶嵌_暴击伤害);
        }
        if (this.镶嵌_闪避率 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_闪避率") + "+" + this.格式化百分比(this.镶嵌_闪避率);
        }
        if (this.镶嵌_火焰掌握 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#FF6266>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_火焰掌握") + "+" + this.格式化数值(this.镶嵌_火焰掌握) + "</color>";
        }
        if (this.镶嵌_冰霜掌握 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#A0E2FF>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_冰霜掌握") + "+" + this.格式化数值(this.镶嵌_冰霜掌握) + "</color>";
        }
        if (this.镶嵌_神圣掌握 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#F6C24E>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_神圣掌握") + "+" + this.格式化数值(this.镶嵌_神圣掌握) + "</color>";
        }
        if (this.镶嵌_黑暗掌握 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#EFC9FA>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_黑暗掌握") + "+" + this.格式化数值(this.镶嵌_黑暗掌握) + "</color>";
        }
        if (this.镶嵌_雷电掌握 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#F6C24E>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_雷电掌握") + "+" + this.格式化数值(this.镶嵌_雷电掌握) + "</color>";
        }
        if (this.镶嵌_毒掌握 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#ADF354>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_毒掌握") + "+" + this.格式化数值(this.镶嵌_毒掌握) + "</color>";
        }
        if (this.镶嵌_宠物掌握 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#FF00CF>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_宠物掌握") + "+" + this.格式化数值(this.镶嵌_宠物掌握) + "</color>";
        }
        if (this.镶嵌_吸血 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#FF6266>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_吸血") + "+" + this.格式化数值(this.镶嵌_吸血) + "</color>";
        }
        if (this.镶嵌_反弹伤害 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n<color=#FF6266>" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_反弹伤害") + "+" + this.格式化数值(this.镶嵌_反弹伤害) + "</color>";
        }
        if (this.镶嵌_hp > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("通用_生命值") + "+" + ((int)this.镶嵌_hp).ToString();
        }
        // The regeneration gem fields are compared with a long zero and then cast to int for
        // display.
        if (this.镶嵌_hp回复 > 0L)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("通用描述_生命回复") + "+" + ((int)this.镶嵌_hp回复).ToString();
        }
        if (this.镶嵌_mp > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("通用_魔法值") + "+" + ((int)this.镶嵌_mp).ToString();
        }
        if (this.镶嵌_mp回复 > 0L)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("通用描述_魔法回复") + "+" + ((int)this.镶嵌_mp回复).ToString();
        }
        if (this.镶嵌_冷却缩减 > 0f)
        {
            this.宝石描述表 = this.宝石描述表 + "\n" + this.本地化("锻造_镶嵌") + ":" + this.本地化("角色面板_冷却缩减") + "+" + this.格式化百分比(this.镶嵌_冷却缩减);
        }
        // The trait list is cleared here as well. text2 and text3 are declared once outside the
        // loop and are reassigned by each branch that uses them, so a value from one trait is
        // never read by a later one without first being set again.
        this.武器词条表 = "";
        string text2 = "";
        string text3 = "";
        // The unique-trait tag is fetched once and appended to the name of each trait that 是唯一词条
        // reports as unique.
        string 唯一词条标签 = this.获取唯一词条标签();
        if (this.词条列表.Count > 0)
        {
            foreach (词条base 词条base in this.词条列表)
            {
                bool 唯一 = this.是唯一词条(词条base);
                // Positive traits get one color tag around their bracketed localized name and
                // negative ones get another. The unique tag is added after the closing color tag.
                string 词条名文本 = "<color=#FF6266>[" + this.本地化(词条base.词条名称) + "]</color>";
                if (!词条base.正面词条)
                {
                    词条名文本 = "<color=#a6b6b9>[" + this.本地化(词条base.词条名称) + "]</color>";
                }
                if (唯一)
                {
                    词条名文本 += 唯一词条标签;
                }
                // The magic-immunity trait is matched by name before the type switch. It always
                // uses its fixed description, whatever type it carries.
                if (词条base.词条名称 == "词条_魔法免疫")
                {
                    this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + LocalizationManager.GetTranslation("词条_魔法免疫描述", true, 0, true, false, null, null, true);
                }
                else
                {
                    // Trait types not listed in this switch add nothing to 武器词条表, not even their
                    // name.
                    switch (词条base.类型)
                    {
                    case 词条base.词条类型.属性增伤:
                    {
                        // An explicit 属性关键词 on the trait wins. Only when it is empty is the key
                        // derived from the 属性增伤 enum.
                        string text6 = 词条base.属性关键词;
                        if (string.IsNullOrEmpty(text6))
                        {
                            // Seven enum values map to their own panel keys. Any other value,
                            // including physical, falls through to the physical attack key.
                            text6 = ((词条base.属性增伤 == 词条base.属性增伤_属性.火焰) ? "角色面板_火焰掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.冰霜) ? "角色面板_冰霜掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.雷电) ? "角色面板_雷电掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.神圣) ? "角色面板_神圣掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.黑暗) ? "角色面板_黑暗掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.魔法) ? "角色面板_魔法攻击" : ((词条base.属性增伤 == 词条base.属性增伤_属性.移速) ? "角色面板_移动速度" : "角色面板_物理攻击")))))));
                        }
                        this.本地化(text6);
                        // For this type the raw fraction is shown with two decimals and is not
                        // multiplied by 100. For example, 0.15 shows as "0.15".
                        string text7 = 词条base.属性增伤百分比.ToString("F2");
                        if (词条base.属性增伤 == 词条base.属性增伤_属性.移速)
                        {
                            // For move speed the value is scaled by 50 and written as a product
                            // with the translated mercenary-count label. For example, 0.1 becomes
                            // "5.00*" followed by that label.
                            float num = 词条base.属性增伤百分比 * 50f;
                            text7 = num.ToString("F2") + "*" + LocalizationManager.GetTranslation("雇佣_佣兵总数", true, 0, true, false, null, null, true);
                        }
                        // The name and the value text are passed to 生成通用附加伤害描述, which builds the
                        // rest of the line.
                        this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.生成通用附加伤害描述(词条base, text7);
                        break;
                    }
                    case 词条base.词条类型.吸血:
                    {
                        // Placeholder {1} receives the colored lifesteal label followed by "*" and
                        // the decay rate with two decimals. Placeholder {0} receives 自定义浮点一 times
                        // 100. For example, 0.05 gives "5.00".
                        string text8 = "<color=#FF6266>" + this.本地化("角色面板_吸血") + "*" + 词条base.吸血衰减率.ToString("F2") + "</color>";
                        float num = 词条base.自定义浮点一 * 100f;
                        string arg = num.ToString("F2");
                        this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("武器词条_通用吸血", true, 0, true, false, null, null, true), arg, text8);
                        break;
                    }
                    case 词条base.词条类型.特殊效果:
                    {
                        // Special-effect traits first try the shared description builder. When
                        // 应优先使用统一词条描述 accepts its result, that text plus the class tag is used,
                        // and the name switch below is skipped for this trait.
                        string text9 = this.生成统一词条描述(词条base);
                        if (this.应优先使用统一词条描述(词条base, text9))
                        {
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + text9 + this.获取职业专属标记(词条base.词条名称);
                            break;
                        }
                        string text10 = 词条base.词条名称;
                        float num;
                        // Trait names not listed in this switch add nothing to 武器词条表.
                        switch (text10)
                        {
                        case "武器词条_剑魂":
                        {
                            // Two placeholders are filled here. For example, 0.3 gives "30.00%"
                            // for {0}, and 自定义浮点一 of 0.5 gives the physical-attack label followed
                            // by "*50.00%" for {1}.
                            num = 词条base.属性增伤百分比 * 100f;
                            string arg2 = num.ToString("F2") + "%";
                            num = 词条base.自定义浮点一 * 100f;
                            string text6 = this.本地化("角色面板_物理攻击") + "*" + num.ToString("F2") + "%";
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("武器词条_剑魂描述", true, 0, true, false, null, null, true), arg2, text6);
                            break;
                        }
                        case "武器词条_追魂":
                        {
                            num = 词条base.属性增伤百分比 * 100f;
                            string arg5 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("武器词条_追魂描述", true, 0, true, false, null, null, true), arg5);
                            break;
                        }
                        // Both rituals share this branch, and the key is built as the trait name
                        // plus "描述". Three fractions are each multiplied by 100 and shown with two
                        // decimals, filling {0} to {2}.
                        case "武器词条_献祭仪式":
                        case "武器词条_祷告仪式":
                        {
                            num = 词条base.属性增伤百分比 * 100f;
                            string firstValue = num.ToString("F2");
                            num = 词条base.自定义浮点一 * 100f;
                            string secondValue = num.ToString("F2");
                            num = 词条base.自定义浮点二 * 100f;
                            string thirdValue = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation(text10 + "描述", true, 0, true, false, null, null, true), firstValue, secondValue, thirdValue);
                            break;
                        }
                        case "词条_兽王虐杀":
                        {
                            // The attribute key is resolved with the same rule as the 属性增伤 type:
                            // an explicit keyword first, otherwise the enum mapping.
                            string attributeKey = 词条base.属性关键词;
                            if (string.IsNullOrEmpty(attributeKey))
                            {
                                attributeKey = ((词条base.属性增伤 == 词条base.属性增伤_属性.火焰) ? "角色面板_火焰掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.冰霜) ? "角色面板_冰霜掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.雷电) ? "角色面板_雷电掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.神圣) ? "角色面板_神圣掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.黑暗) ? "角色面板_黑暗掌握" : ((词条base.属性增伤 == 词条base.属性增伤_属性.魔法) ? "角色面板_魔法攻击" : ((词条base.属性增伤 == 词条base.属性增伤_属性.移速) ? "角色面板_移动速度" : "角色面板_物理攻击")))))));
                            }
                            string attributeName = this.本地化(attributeKey);
                            string petName = this.本地化("角色面板_宠物掌握");
                            num = 词条base.属性增伤百分比 * 100f;
                            string percentText = num.ToString("F2");
                            // The scale is the fraction times 200, truncated to an int. For
                            // example, 0.25 gives "25.00%" as the pet percentage and "*50" after
                            // the attribute name.
                            string scaleText = ((int)(词条base.属性增伤百分比 * 200f)).ToString();
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("武器词条_通用附加伤害", true, 0, true, false, null, null, true), petName, percentText + "%") + "+" + attributeName + "*" + scaleText;
                            break;
                        }
                        case "词条_溢出":
                            // 目标生命 selects the health label when true and the mana label
                            // otherwise. 额外获得数量 is passed unformatted as {0}, and the chosen label
                            // as {1}.
                            text3 = (词条base.目标生命 ? this.本地化("通用_生命值") : this.本地化("通用_魔法值"));
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_溢出描述", true, 0, true, false, null, null, true), 词条base.额外获得数量, text3);
                            break;
                        case "词条_勒索":
                            // For 勒索 and 绩效奖金 the resource is diamonds only when 额外获得 is 钻石 and
                            // gold otherwise. The two traits differ only in the boolean given to
                            // 格式化资源获得描述.
                            text3 = ((词条base.额外获得 == 词条base.额外获得_资源.钻石) ? this.本地化("通用_钻石") : this.本地化("通用_金币"));
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.格式化资源获得描述(true, 词条base.额外获得数量, text3);
                            break;
                        case "词条_抗生素":
                            text3 = (词条base.目标生命 ? this.本地化("通用_生命值") : this.本地化("通用_魔法值"));
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_抗生素描述", true, 0, true, false, null, null, true), 词条base.额外获得数量, text3);
                            break;
                        case "词条_绩效奖金":
                            text3 = ((词条base.额外获得 == 词条base.额外获得_资源.钻石) ? this.本地化("通用_钻石") : this.本地化("通用_金币"));
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.格式化资源获得描述(false, 词条base.额外获得数量, text3);
                            break;
                        case "词条_骨折":
                            text3 = (词条base.目标生命 ? this.本地化("通用_生命值") : this.本地化("通用_魔法值"));
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_骨折描述", true, 0, true, false, null, null, true), 词条base.额外获得数量, text3);
                            break;
                        // 赔偿 and 保护费 both go through 格式化资源损失描述 with the health or mana label and
                        // differ only in its boolean argument.
                        case "词条_赔偿":
                            text3 = (词条base.目标生命 ? this.本地化("通用_生命值") : this.本地化("通用_魔法值"));
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.格式化资源损失描述(true, 词条base.额外获得数量, text3);
                            break;
                        case "词条_惊吓":
                            text3 = (词条base.目标生命 ? this.本地化("通用_生命值") : this.本地化("通用_魔法值"));
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_惊吓描述", true, 0, true, false, null, null, true), 词条base.额外获得数量, text3);
                            break;
                        case "词条_保护费":
                            text3 = (词条base.目标生命 ? this.本地化("通用_生命值") : this.本地化("通用_魔法值"));
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.格式化资源损失描述(false, 词条base.额外获得数量, text3);
                            break;
                        case "武器词条_左撇子":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("武器词条_左撇子描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "武器词条_武器淬毒":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("武器词条_武器淬毒描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_奢侈品":
                            // This trait shows the raw fraction with two decimals and no
                            // multiplication by 100, unlike its neighbours.
                            text2 = 词条base.属性增伤百分比.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_奢侈品描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_嫁祸":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_嫁祸描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_龟壳":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_龟壳描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_皇帝的新装":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_皇帝的新装描述", true, 0, true, false, null, null, true), text2);
                            break;
                        // Every name in this group uses the key "<name>描述" with a single {0}
                        // value, the fraction times 100 with two decimals. Adding a name here
                        // requires a matching localization key.
                        case "词条_稳重":
                        case "词条_无力":
                        case "词条_缺钙":
                        case "词条_毒刺":
                        case "词条_狼人血统":
                        case "词条_执行者":
                        case "词条_征服者":
                        case "词条_嗜血狂热":
                        case "词条_满月之力":
                        case "词条_穿透之力":
                        case "词条_召唤增幅":
                        case "词条_宠物协同":
                        case "词条_熔炉之心":
                        case "词条_治疗增幅":
                        case "词条_吸收体质":
                        case "词条_充沛魔力":
                        case "词条_荆棘之甲":
                        case "词条_生命涌泉":
                        case "词条_魔力泉源":
                        case "词条_冷却加速":
                        case "词条_坚韧":
                        case "词条_弱点猎手":
                        case "词条_元素亲和":
                        case "词条_破甲者":
                        case "词条_连击大师":
                        case "词条_暴击风暴":
                        case "词条_先手优势":
                        case "词条_末日审判":
                        case "词条_连锁反应":
                        case "词条_毒素扩散":
                        case "词条_双重打击":
                        case "词条_连锁冻结":
                        case "词条_闪避大师":
                        case "词条_生命之链":
                        case "词条_不屈意志":
                        case "词条_钻石探测":
                        case "词条_灵魂守卫":
                        case "词条_因果律":
                        case "词条_死灵铠甲":
                        case "词条_元素大师":
                        case "词条_命运齿轮":
                        case "词条_倔强":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation(text10 + "描述", true, 0, true, false, null, null, true), text2);
                            break;
                        // Same format as the group above, with the class-exclusive tag added after
                        // the description.
                        case "词条_凝固":
                        case "词条_合金圣光":
                        case "词条_致命暗袭":
                        case "词条_亡者之握":
                        case "词条_血怒狂化":
                        case "词条_球状闪电":
                        case "词条_雷霆链":
                        case "词条_元素炸弹":
                        case "词条_天使之翼":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation(text10 + "描述", true, 0, true, false, null, null, true), text2) + this.获取职业专属标记(text10);
                            break;
                        case "词条_堕落圣杯":
                        {
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // The dark-mastery label, "*", the percentage and a "%" sign are put
                            // together into one string, which fills the template's only
                            // placeholder.
                            string darkText = LocalizationManager.GetTranslation("角色面板_黑暗掌握", true, 0, true, false, null, null, true) + "*" + text2 + "%";
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_堕落圣杯描述", true, 0, true, false, null, null, true), darkText) + this.获取职业专属标记("词条_堕落圣杯");
                            break;
                        }
                        case "词条_冰球":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_冰球描述", true, 0, true, false, null, null, true), text2 + "%") + this.获取职业专属标记("词条_冰球");
                            break;
                        case "词条_智能圣杯":
                        case "词条_克莱因杯":
                        case "词条_万剑归宗":
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + LocalizationManager.GetTranslation(text10 + "描述", true, 0, true, false, null, null, true) + this.获取职业专属标记(text10);
                            break;
                        case "词条_色诱之术":
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + LocalizationManager.GetTranslation("词条_色诱之术描述", true, 0, true, false, null, null, true);
                            break;
                        // In these three the second value is 自定义浮点一 times 100 shown with no
                        // decimals. For example, 0.35 gives "35".
                        case "词条_狂暴打击":
                        case "词条_余震":
                        case "词条_镜像反射":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            num = 词条base.自定义浮点一 * 100f;
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation(text10 + "描述", true, 0, true, false, null, null, true), text2, num.ToString("F0"));
                            break;
                        // In this group the second value is 自定义浮点一 times 100 with two decimals,
                        // and no class tag is added.
                        case "词条_技能增幅":
                        case "词条_守护之力":
                        case "词条_时间裂缝":
                        case "词条_灵魂收割":
                        case "词条_星辰引力":
                        case "词条_虹吸领域":
                        case "词条_血之契约":
                        case "词条_铁壁":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            num = 词条base.自定义浮点一 * 100f;
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation(text10 + "描述", true, 0, true, false, null, null, true), text2, num.ToString("F2"));
                            break;
                        // Same two values as the group above, with the class-exclusive tag added
                        // after the description.
                        case "词条_穿甲弹":
                        case "词条_圣盾守护":
                        case "词条_气海爆发":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            num = 词条base.自定义浮点一 * 100f;
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation(text10 + "描述", true, 0, true, false, null, null, true), text2, num.ToString("F2")) + this.获取职业专属标记(text10);
                            break;
                        case "词条_致命一击":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            num = 词条base.自定义浮点一 * 100f;
                            // The second value here uses one decimal. For example, 自定义浮点一 of 0.5
                            // gives "50.0".
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_致命一击描述", true, 0, true, false, null, null, true), text2, num.ToString("F1"));
                            break;
                        case "词条_赌徒之心":
                        {
                            // Both values are scaled by 100 and shown with no decimals. For
                            // example, 0.3 and 0.5 give "30" and "50".
                            num = 词条base.属性增伤百分比 * 100f;
                            string chanceText = num.ToString("F0");
                            num = 词条base.自定义浮点一 * 100f;
                            string rateText = num.ToString("F0");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_赌徒之心描述", true, 0, true, false, null, null, true), chanceText, rateText);
                            break;
                        }
                        case "词条_影分身之术":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // The second value is 自定义浮点一 itself, not scaled, with no decimals. For
                            // example, 3 gives "3".
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_影分身之术描述", true, 0, true, false, null, null, true), text2, 词条base.自定义浮点一.ToString("F0")) + this.获取职业专属标记("词条_影分身之术");
                            break;
                        case "词条_灵魂裂变":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            num = 词条base.自定义浮点一 * 100f;
                            // This template is read through 获取描述文本 rather than directly from
                            // LocalizationManager.
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(this.获取描述文本("词条_灵魂裂变描述"), text2, num.ToString("F0")) + this.获取职业专属标记("词条_灵魂裂变");
                            break;
                        case "词条_自然共鸣箭":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // The second value is raised to at least 1 before display. For
                            // example, 0.5 shows as "1.0" and 2.5 as "2.5".
                            num = Mathf.Max(1f, 词条base.自定义浮点一);
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_自然共鸣箭描述", true, 0, true, false, null, null, true), text2, num.ToString("F1")) + this.获取职业专属标记("词条_自然共鸣箭");
                            break;
                        case "词条_烈焰风暴":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // The second value is 自定义浮点一 itself with one decimal, not scaled.
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_烈焰风暴描述", true, 0, true, false, null, null, true), text2, 词条base.自定义浮点一.ToString("F1")) + this.获取职业专属标记("词条_烈焰风暴");
                            break;
                        case "词条_神圣裁决":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(this.获取描述文本("词条_神圣裁决描述"), text2) + this.获取职业专属标记("词条_神圣裁决");
                            break;
                        case "词条_命运之刃":
                        case "词条_急救本能":
                        case "词条_灵魂虹吸":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // These three share the key "<name>描述", read through 获取描述文本, with one
                            // percentage value.
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(this.获取描述文本(text10 + "描述"), text2);
                            break;
                        case "词条_金币磁铁":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // Three placeholders are filled: the scaled percentage, the translated
                            // gold label, and 额外获得数量 as text.
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_金币磁铁描述", true, 0, true, false, null, null, true), text2, this.本地化("通用_金币"), 词条base.额外获得数量.ToString());
                            break;
                        case "词条_幸运星":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // The scaled value is handed to 获取幸运星实际描述, which returns the whole
                            // description.
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.获取幸运星实际描述(text2);
                            break;
                        case "词条_金牌":
                        case "词条_银牌":
                        case "词条_铜牌":
                        {
                            // All three medals share the 金牌 template. The effect name comes from
                            // translating 属性关键词 when it is set, or from the generic trait-effect
                            // key otherwise. 自定义浮点一 is shown with two decimals.
                            string effectName = (!string.IsNullOrEmpty(词条base.属性关键词)) ? LocalizationManager.GetTranslation(词条base.属性关键词, true, 0, true, false, null, null, true) : LocalizationManager.GetTranslation("通用_词条效果", true, 0, true, false, null, null, true);
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_金牌描述", true, 0, true, false, null, null, true), effectName, 词条base.自定义浮点一.ToString("F2"));
                            break;
                        }
                        case "词条_增加负面":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // This key is the trait name itself, without the "描述" suffix.
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_增加负面", true, 0, true, false, null, null, true), text2);
                            break;
                        // Off-hand and accessory names in this group use the key "<name>特效" with
                        // one scaled percentage.
                        case "副手_冰霜法球":
                        case "副手_猎人陷阱包":
                        case "副手_游侠徽记":
                        case "副手_奥术魔典":
                        case "副手_雷霆符文书":
                        case "副手_机械臂":
                        case "副手_钢铁壁垒":
                        case "副手_气功卷轴":
                        case "副手_死灵之书":
                        case "副手_金刚拳套":
                        case "饰品_龙牙项链":
                        case "饰品_守护者护符":
                        case "饰品_大地之心":
                        case "饰品_荆棘腰带":
                        case "饰品_幸运四叶草":
                        case "饰品_虚空之眼":
                        case "饰品_变形者面具":
                        case "饰品_魔力之源戒指":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation(text10 + "特效", true, 0, true, false, null, null, true), text2);
                            break;
                        // This group uses the "<name>特效" text as is, with no format arguments.
                        case "副手_精灵箭袋":
                        case "副手_圣光圣经":
                        case "副手_祝福香炉":
                        case "副手_神谕水晶":
                        case "副手_炼金药剂包":
                        case "副手_火焰催化剂":
                        case "副手_战争号角":
                        case "副手_忍者烟雾弹":
                        case "副手_暗影苦无袋":
                        case "饰品_时光沙漏":
                        case "饰品_灵魂链接项链":
                        case "饰品_凤凰羽毛":
                        case "饰品_命运骰子":
                        case "饰品_不屈意志项链":
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + LocalizationManager.GetTranslation(text10 + "特效", true, 0, true, false, null, null, true);
                            break;
                        case "副手_灵魂灯笼":
                            // The displayed number comes from 获取灵魂灯笼显示值 and is converted with
                            // plain ToString.
                            text2 = this.获取灵魂灯笼显示值(词条base).ToString();
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("副手_灵魂灯笼特效", true, 0, true, false, null, null, true), text2);
                            break;
                        case "饰品_血月徽章":
                            text2 = 词条base.自定义浮点一.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("饰品_血月徽章特效", true, 0, true, false, null, null, true), text2);
                            break;
                        case "饰品_雷霆手环":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            // A zero or negative fraction is shown as "12.00" instead. The trait's
                            // own value is left unchanged.
                            if (词条base.属性增伤百分比 <= 0f)
                            {
                                text2 = "12.00";
                            }
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("饰品_雷霆手环特效", true, 0, true, false, null, null, true), text2);
                            break;
                        case "饰品_刺客印记":
                            text2 = 词条base.属性增伤百分比.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("饰品_刺客印记特效", true, 0, true, false, null, null, true), text2);
                            break;
                        case "饰品_寒冰护盾戒指":
                        {
                            // A zero or negative rate is replaced by 0.12 for display only and not
                            // written back. For example, 0 shows as "12.00".
                            float shieldRate = 词条base.属性增伤百分比;
                            if (shieldRate <= 0f)
                            {
                                shieldRate = 0.12f;
                            }
                            num = shieldRate * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("饰品_寒冰护盾戒指特效", true, 0, true, false, null, null, true), text2);
                            break;
                        }
                        case "饰品_永恒之戒":
                        case "饰品_贤者之石":
                            // Both traits show 自定义浮点一 converted by 获取离散整数词条显示值 with 1 as its
                            // second argument.
                            text2 = this.获取离散整数词条显示值(词条base.自定义浮点一, 1).ToString();
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation(text10 + "特效", true, 0, true, false, null, null, true), text2);
                            break;
                        case "饰品_狂怒之戒":
                            num = 词条base.属性增伤百分比 * 100f;
                            // This trait uses no decimals. For example, 0.25 gives "25".
                            text2 = num.ToString("F0");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("饰品_狂怒之戒特效", true, 0, true, false, null, null, true), text2);
                            break;
                        case "武器词条_奎托斯之魂":
                        case "武器词条_梅林之魂":
                        case "武器词条_太阳之魂":
                        case "武器词条_雪女之魂":
                        case "武器词条_索尔之魂":
                        case "武器词条_天使之魂":
                        case "武器词条_堕天使之魂":
                        case "武器词条_神罚":
                        case "武器词条_萨满祭司":
                        case "武器词条_化学燃料":
                        case "武器词条_长跑冠军":
                            // Like the 属性增伤 type, this group passes the unscaled fraction with two
                            // decimals to 生成通用附加伤害描述.
                            text2 = 词条base.属性增伤百分比.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.生成通用附加伤害描述(词条base, text2);
                            break;
                        case "词条_替罪":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_替罪描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_诈死":
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + LocalizationManager.GetTranslation("词条_诈死描述", true, 0, true, false, null, null, true);
                            break;
                        case "词条_奉献":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_奉献描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_强力嘲讽":
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + LocalizationManager.GetTranslation("词条_强力嘲讽描述", true, 0, true, false, null, null, true);
                            break;
                        case "词条_剑神":
                            // 剑神 and 商业保险 show the raw fraction with no decimals. For example, 3
                            // gives "3".
                            text2 = 词条base.属性增伤百分比.ToString("F0");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_剑神描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_火焰剑":
                            text2 = 词条base.属性增伤百分比.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_火焰剑描述", true, 0, true, false, null, null, true), text2) + this.获取职业专属标记("词条_火焰剑");
                            break;
                        case "词条_兔子炸弹":
                            text2 = 词条base.属性增伤百分比.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_兔子炸弹描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_披萨":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_披萨描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_商业保险":
                            text2 = 词条base.属性增伤百分比.ToString("F0");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_商业保险描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_伪人":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_伪人描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_复活吧我的爱人":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_复活吧我的爱人描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_抢经验":
                            num = 词条base.属性增伤百分比 * 100f;
                            text2 = num.ToString("F2");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_抢经验描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_振金盾":
                            // The shield value is 自定义浮点一 itself, not scaled, with no decimals.
                            text2 = 词条base.自定义浮点一.ToString("F0");
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("词条_振金盾描述", true, 0, true, false, null, null, true), text2);
                            break;
                        case "词条_挖矿":
                        {
                            float num3 = 词条base.自定义浮点一;
                            // An interval outside 15 to 30 is replaced by 22.5 and stored back on
                            // the trait. Generating a description can therefore change the trait's
                            // data.
                            if (num3 < 15f || num3 > 30f)
                            {
                                num3 = 22.5f;
                                词条base.自定义浮点一 = num3;
                            }
                            // 套用占位词条描述 receives the key, an inline template whose placeholder is
                            // {1}, and the value formatted with "0.##". For example, 22.5 gives
                            // "22.5" and 20 gives "20".
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.套用占位词条描述("词条_挖矿描述", "每隔{1}秒获得1本低级经验书，但是造成的伤害降低50%", num3.ToString("0.##"));
                            break;
                        }
                        case "词条_触手":
                        {
                            float num3 = 词条base.自定义浮点一;
                            // Values outside 0.1 to 0.3 are reset to 0.2 and stored back on the
                            // trait, as in the mining case. The stored fraction is shown times
                            // 100, so 0.2 shows as "20".
                            if (num3 < 0.1f || num3 > 0.3f)
                            {
                                num3 = 0.2f;
                                词条base.自定义浮点一 = num3;
                            }
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.套用占位词条描述("词条_触手描述", "触手和眼球造成的伤害+{1}%", (num3 * 100f).ToString("0.##"));
                            break;
                        }
                        }
                        // Ends the special-effect case once the inner name switch has finished.
                        break;
                    }
                    case 词条base.词条类型.额外获得:
                    {
                        // Extra-gain traits prefer the shared description when it is accepted.
                        // Otherwise the whole line comes from 生成额外获得词条描述.
                        string text11 = this.生成统一词条描述(词条base);
                        if (this.应优先使用统一词条描述(词条base, text11))
                        {
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + text11;
                        }
                        else
                        {
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + this.生成额外获得词条描述(词条base);
                        }
                        break;
                    }
                    case 词条base.词条类型.BUFF增伤:
                    {
                        string text11 = this.生成统一词条描述(词条base);
                        if (this.应优先使用统一词条描述(词条base, text11))
                        {
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + text11;
                            break;
                        }
                        // As with other keywords, an explicit 属性关键词 wins. Otherwise the key
                        // follows the target debuff, and an unlisted debuff leaves the key empty.
                        string text12 = 词条base.属性关键词;
                        if (string.IsNullOrEmpty(text12))
                        {
                            switch (词条base.目标BUFF)
                            {
                            case 词条base.BUFF增伤_BUFF.燃烧:
                                text12 = "BUFF_燃烧";
                                break;
                            case 词条base.BUFF增伤_BUFF.冻结:
                                text12 = "BUFF_冻结";
                                break;
                            case 词条base.BUFF增伤_BUFF.流血:
                                text12 = "BUFF_流血";
                                break;
                            case 词条base.BUFF增伤_BUFF.眩晕:
                                text12 = "BUFF_眩晕";
                                break;
                            case 词条base.BUFF增伤_BUFF.中毒:
                                text12 = "BUFF_中毒";
                                break;
                            }
                        }
                        string text13 = "";
                        // The colored debuff name is set only for the five listed debuffs. For any
                        // other target it stays empty, which later rules out the buff template.
                        switch (词条base.目标BUFF)
                        {
                        case 词条base.BUFF增伤_BUFF.燃烧:
                            text13 = "<color=#FF6266>" + this.本地化(text12) + "</color>";
                            break;
                        case 词条base.BUFF增伤_BUFF.冻结:
                            text13 = "<color=#A0E2FF>" + this.本地化(text12) + "</color>";
                            break;
                        case 词条base.BUFF增伤_BUFF.流血:
                            text13 = "<color=#FF6266>" + this.本地化(text12) + "</color>";
                            break;
                        case 词条base.BUFF增伤_BUFF.眩晕:
                            text13 = "<color=#F6C24E>" + this.本地化(text12) + "</color>";
                            break;
                        case 词条base.BUFF增伤_BUFF.中毒:
                            text13 = "<color=#ADF354>" + this.本地化(text12) + "</color>";
                            break;
                        }
                        string text14 = this.格式化百分比(词条base.属性增伤百分比);
                        // Three texts are tried in order. First comes the trait's own "<name>描述"
                        // text, then the shared buff template, then the generic additional-damage
                        // template.
                        string key = 词条base.词条名称 + "描述";
                        string value = this.获取描述文本(key);
                        // A description that is blank, or that equals its key, is treated as
                        // missing.
                        if (!string.IsNullOrWhiteSpace(value) && value != key)
                        {
                            // If the description's placeholders do not match the single argument,
                            // string.Format throws FormatException. The catch then shows the
                            // description unformatted instead of breaking the whole tooltip.
                            try
                            {
                                this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(value, text14);
                                break;
                            }
                            catch
                            {
                                this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + value;
                                break;
                            }
                        }
                        string translation = LocalizationManager.GetTranslation("武器词条_buff强化描述", true, 0, true, false, null, null, true);
                        // The shared template is used only when it is translated and a colored
                        // debuff name exists. The debuff name fills {0} and the percentage fills
                        // {1}.
                        if (!string.IsNullOrEmpty(translation) && translation != "武器词条_buff强化描述" && !string.IsNullOrEmpty(text13))
                        {
                            this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(translation, text13, text14);
                            break;
                        }
                        // Last fallback: the generic template gets the colored name, which may be
                        // empty, and the percentage.
                        this.武器词条表 = this.武器词条表 + "\n" + 词条名文本 + string.Format(LocalizationManager.GetTranslation("武器词条_通用附加伤害", true, 0, true, false, null, null, true), text13, text14);
                        break;
                    }
                    }
                }
            }
        }
        // The drop-source text is requested for this item with both other arguments null. A blank
        // result adds nothing.
        string 掉落出处 = 掉落信息服务.获取装备掉落出处文本(this, null, null);
        if (!string.IsNullOrWhiteSpace(掉落出处))
        {
            string translation2 = LocalizationManager.GetTranslation("图鉴_产出副本", true, 0, true, false, null, null, true);
            // The gray line is appended only when the template is translated and contains a {0}
            // slot, so the source text always has a place to go. A blank line separates it from
            // the stats.
            if (!string.IsNullOrEmpty(translation2) && translation2 != "图鉴_产出副本" && translation2.Contains("{0}"))
            {
                text = text + "\n\n<color=#969696>" + string.Format(translation2, 掉落出处) + "</color>";
            }
        }
        // Only the base stats and the drop source end up in 完整描述. The class limit, gem and trait
        // texts stay in their own fields.
        this.完整描述 = text;
    }
}
