/*
 * Fills and hides the codex's shared hover tooltip for one list entry. On pointer enter it checks
 * what the linked prefab 对应物 carries: a set (套装图鉴), an affix (词条base) or goods (Goodsbase),
 * checked in that order. It builds a title, a body and an origin line, each from the first
 * localization lookup or helper that yields text. It then writes the body with the origin on top
 * and measures it with TextMeshPro. While the text overflows the box, it tightens spacing and
 * merges "key: value" attribute lines into one, two, then three rows. Pointer exit hides the
 * tooltip; affix origin text is cached on the entry after its first lookup.
 */
using System;
using System.Collections.Generic;
using static EquipBase;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// Only one tooltip object exists, owned by 图鉴UI.instance, so every entry writes over whatever the
/// previous hover left in it.
/// </summary>
public class 纯文字项 : MonoBehaviour
{
    // 预设物
    public GameObject 对应物;
    // 文本组件
    public TextMeshProUGUI 居中文本;
    public TextMeshProUGUI 居左文本;
    public TextMeshProUGUI 居右文本;

    /// <summary>
    /// 预索引的搜索文本
    /// </summary>
    [NonSerialized]
    public string 图鉴搜索文本;
    /// <summary>
    /// 预索引的产地文本
    /// </summary>
    [NonSerialized]
    public string 图鉴产地文本;

    /// <summary>
    /// 图鉴提示区块完整文案。
    /// </summary>
    [NonSerialized]
    public string 图鉴完整产地文本;

    /// <summary>
    /// 该条目在当前图鉴列表中的显示顺序。
    /// </summary>
    [NonSerialized]
    public int 图鉴列表序号;

    /// <summary>
    /// Pointer-enter handler. It shows nothing, and does not throw, when the codex UI or its
    /// tooltip is absent.
    /// </summary>
    public void 鼠标进入()
    {
        // 检查图鉴UI和图鉴提示框是否存在
        if (图鉴UI.instance == null || 图鉴UI.instance.图鉴提示框 == null)
        {
            return;
        }
        
        // 获取图鉴提示框
        Transform 图鉴提示框Transform = 图鉴UI.instance.图鉴提示框.transform;
        
        // 获取图鉴提示框的标题与描述子对象
        TextMeshProUGUI 词条框标题 = 图鉴提示框Transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        // Relies on the tooltip's child order, with the title at child 0 and the description at
        // child 1; a tooltip with fewer than two children makes GetChild fail.
        TextMeshProUGUI 词条框描述 = 图鉴提示框Transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        
        // 根据对应对象的类型填充不同的信息
        string 名称 = "";
        string 描述 = "";
        // These stay empty when 对应物 is null or carries none of the three components, and the
        // tooltip is still shown, just blank.
        string 产地 = "";
        
        if (对应物 != null)
        {
            // 检查是否是套装
            套装图鉴 套装 = 对应物.GetComponent<套装图鉴>();
            // 检查是否是词条
            词条base 词条 = 对应物.GetComponent<词条base>();
            // 检查是否是物品
            Goodsbase 物品 = 对应物.GetComponent<Goodsbase>();
            
            // A prefab carrying several of these components is treated as a set first, then as an
            // affix, then as goods.
            if (套装 != null)
            {
                名称 = I2.Loc.LocalizationManager.GetTranslation(套装.套装名, true, 0, true, false, null, null, true);
                // GetTranslation can return the key itself or an empty string when a term is
                // missing; both cases fall back to rebuilding the name from the set's internal
                // name.
                if (string.IsNullOrEmpty(名称) || 名称 == 套装.套装名)
                {
                    string 套装解析名 = 套装.套装名;
                    // Strips the three-character "套装_" prefix and a trailing "套装" or "套", so
                    // "套装_X套装" and "X套" both become "X". The result is normalized through
                    // 图鉴UI.归一化历史套装名, tried as "套装_<name>套装", then as "套装_<name>", and finally
                    // shown bare.
                    if (套装解析名.StartsWith("套装_"))
                        套装解析名 = 套装解析名.Substring(3);
                    if (套装解析名.EndsWith("套装"))
                        套装解析名 = 套装解析名.Substring(0, 套装解析名.Length - 2);
                    else if (套装解析名.EndsWith("套"))
                        套装解析名 = 套装解析名.Substring(0, 套装解析名.Length - 1);
                    string 套装归一化 = 图鉴UI.归一化历史套装名(套装解析名);
                    名称 = 套装本地化文本(套装归一化, 套装解析名, "套装");
                    if (string.IsNullOrEmpty(名称))
                    {
                        名称 = I2.Loc.LocalizationManager.GetTranslation("套装_" + 套装归一化, true, 0, true, false, null, null, true);
                        if (string.IsNullOrEmpty(名称) || 名称 == "套装_" + 套装归一化)
                            名称 = 套装归一化;
                    }
                }
                
                // The set type comes from the linked 套装效果 when it has a real type; otherwise it is
                // parsed from the name.
                EquipBase.装备套装 套装类型 = 装备套装.无套装;
                if (套装.对应套装 != null && 套装.对应套装.套装类型 != 装备套装.无套装)
                {
                    套装类型 = 套装.对应套装.套装类型;
                }
                if (套装类型 == 装备套装.无套装 && !string.IsNullOrEmpty(套装.套装名))
                {
                    // This parse strips only the "套装" suffix, not a bare "套". A failed
                    // Enum.TryParse leaves the enum's zero value in 套装类型.
                    string 套装解析名 = 套装.套装名;
                    if (套装解析名.StartsWith("套装_"))
                        套装解析名 = 套装解析名.Substring(3);
                    if (套装解析名.EndsWith("套装"))
                        套装解析名 = 套装解析名.Substring(0, 套装解析名.Length - 2);
                    Enum.TryParse(图鉴UI.归一化历史套装名(套装解析名), out 套装类型);
                }
                if (套装类型 != 装备套装.无套装)
                {
                    // The drop-display set layer is the first source for the set description.
                    套装层 掉落层 = 掉落展示项信息.获取掉落提示用套装层();
                    if (掉落层 != null)
                        描述 = 掉落层.获取完整描述(套装类型);
                }

                // Second source: the linked set script, refreshed first. Each part becomes a
                // bullet line, and the 3/4/5-piece parts get "(0/3)", "(0/4)" or "(0/5)" appended,
                // because the codex shows no pieces as equipped.
                if (string.IsNullOrEmpty(描述) && 套装.对应套装)
                {
                    套装.对应套装.刷新描述();
                    System.Text.StringBuilder 描述构建器 = new System.Text.StringBuilder();
                    if (!string.IsNullOrEmpty(套装.对应套装.主描述))
                        描述构建器.Append("• " + 套装.对应套装.主描述);
                    if (!string.IsNullOrEmpty(套装.对应套装.三件描述))
                    {
                        if (描述构建器.Length > 0) 描述构建器.Append('\n');
                        描述构建器.Append("• " + 套装.对应套装.三件描述 + "(0/3)");
                    }
                    if (!string.IsNullOrEmpty(套装.对应套装.四件描述))
                    {
                        if (描述构建器.Length > 0) 描述构建器.Append('\n');
                        描述构建器.Append("• " + 套装.对应套装.四件描述 + "(0/4)");
                    }
                    if (!string.IsNullOrEmpty(套装.对应套装.五件描述))
                    {
                        if (描述构建器.Length > 0) 描述构建器.Append('\n');
                        描述构建器.Append("• " + 套装.对应套装.五件描述 + "(0/5)");
                    }
                    描述 = 描述构建器.ToString();
                }

                // Last source is localization keys alone. It reads "套装_<name>描述", then "描述1" to
                // "描述10", then the six trigger suffixes; each key is tried with the normalized
                // name before the raw one.
                if (string.IsNullOrEmpty(描述) && !string.IsNullOrEmpty(套装.套装名))
                {
                    string 归一化原始 = 套装.套装名;
                    if (归一化原始.StartsWith("套装_")) 归一化原始 = 归一化原始.Substring(3);
                    if (归一化原始.EndsWith("套装")) 归一化原始 = 归一化原始.Substring(0, 归一化原始.Length - 2);
                    string 套装归一化 = 图鉴UI.归一化历史套装名(归一化原始);

                    if (string.IsNullOrEmpty(描述))
                    {
                        System.Text.StringBuilder 描述构建器 = new System.Text.StringBuilder();

                        string 套装描述 = 套装本地化文本(套装归一化, 归一化原始, "描述");
                        if (!string.IsNullOrEmpty(套装描述))
                        {
                            描述构建器.Append("• " + 套装描述);
                        }

                        // All ten numbered keys are scanned, so gaps are allowed; for example, a
                        // set with only 描述2 and 描述5 still gets both lines.
                        for (int i = 1; i <= 10; i++)
                        {
                            string 动态描述 = 套装本地化文本(套装归一化, 归一化原始, "描述" + i);
                            if (string.IsNullOrEmpty(动态描述))
                                continue;
                            if (描述构建器.Length > 0) 描述构建器.Append('\n');
                            int 参数格式个数 = 0;
                            // Counts which of {0} to {4} appear and passes that many "x"
                            // arguments. Text that uses {1} without {0} counts 1 argument, so
                            // string.Format throws on index 1, and the catch leaves the line
                            // unformatted.
                            for (int j = 0; j < 5; j++)
                            {
                                if (动态描述.Contains("{" + j + "}")) 参数格式个数++;
                            }
                            if (参数格式个数 > 0)
                            {
                                string[] 占位参数 = new string[参数格式个数];
                                for (int j = 0; j < 参数格式个数; j++)
                                    占位参数[j] = "x";
                                try
                                {
                                    动态描述 = string.Format(动态描述, 占位参数);
                                }
                                catch
                                {
                                    // 格式化失败保持原样
                                }
                            }
                            描述构建器.Append("• " + 动态描述);
                        }

                        // Trigger descriptions are appended in this fixed order after the numbered
                        // ones, and each missing key is skipped.
                        string[] 套装效果键后缀 =
                        {
                            "攻击时描述", "受击时描述", "击杀时描述",
                            "防御时描述", "使用时描述", "移动时描述"
                        };
                        foreach (string 后缀 in 套装效果键后缀)
                        {
                            string 效果描述 = 套装本地化文本(套装归一化, 归一化原始, 后缀);
                            if (string.IsNullOrEmpty(效果描述))
                                continue;
                            if (描述构建器.Length > 0) 描述构建器.Append('\n');
                            int 格式化参数个数 = 0;
                            for (int j = 0; j < 5; j++)
                            {
                                if (效果描述.Contains("{" + j + "}"))
                                    格式化参数个数++;
                            }
                            if (格式化参数个数 > 0)
                            {
                                string[] 占位参数 = new string[格式化参数个数];
                                for (int j = 0; j < 格式化参数个数; j++)
                                    占位参数[j] = "x";
                                try
                                {
                                    效果描述 = string.Format(效果描述, 占位参数);
                                }
                                catch
                                {
                                    // 格式化失败时保持原样
                                }
                            }
                            描述构建器.Append("• " + 效果描述);
                        }
                        描述 = 描述构建器.ToString();
                    }
                }

                // The origin comes from the set's own sources first: the custom key, then the
                // list, then the single scene. Only when all are empty does it fall back to the
                // BOSS drop name found by parsing the normalized set name.
                产地 = 套装.获取产地显示文本();
                if (string.IsNullOrEmpty(产地))
                {
                    string 归一化原始 = 套装.套装名;
                    if (归一化原始.StartsWith("套装_")) 归一化原始 = 归一化原始.Substring(3);
                    if (归一化原始.EndsWith("套装")) 归一化原始 = 归一化原始.Substring(0, 归一化原始.Length - 2);
                    string 套装归一化 = 图鉴UI.归一化历史套装名(归一化原始);
                    if (Enum.TryParse(套装归一化, out 装备套装 解析后套装类型))
                    {
                        string Boss掉落 = 掉落信息服务.获取BOSS掉落名称(解析后套装类型);
                        if (!string.IsNullOrEmpty(Boss掉落))
                            产地 = Boss掉落;
                    }
                }
            }
            else if (词条 != null)
            {
                // Unique affixes get the localized "唯一" word appended in 【】 after the translated
                // name.
                名称 = I2.Loc.LocalizationManager.GetTranslation(词条.词条名称, true, 0, true, false, null, null, true);
                if (EquipBase.是唯一词条名称(词条.词条名称))
                {
                    string 唯一附加 = I2.Loc.LocalizationManager.GetTranslation("唯一", true, 0, true, false, null, null, true);
                    if (!string.IsNullOrWhiteSpace(唯一附加))
                        名称 = 名称 + "【" + 唯一附加 + "】";
                }
                描述 = 生成词条描述(词条);
                // The origin text is stored on the entry after the first lookup through 图鉴UI. An
                // empty result is not cached, so it is looked up again on every hover.
                产地 = 图鉴产地文本;
                if (string.IsNullOrEmpty(产地))
                {
                    产地 = 获取词条产地(词条.gameObject);
                    图鉴产地文本 = 产地;
                }
            }
            else if (物品 != null)
            {
                // Equipment shows its required attributes followed by its default-affix text, plus
                // its drop source; other goods only get a translated item name through GoodData.
                EquipBase 装备类型 = 对应物.GetComponent<EquipBase>();
                if (装备类型 != null)
                {
                    名称 = EquipBase.获取本地化显示名称(装备类型);
                    描述 = 掉落展示项信息.生成必出属性描述(装备类型);
                    string 默认词条描述 = 掉落展示项信息.生成默认词条描述(装备类型);
                    if (!string.IsNullOrEmpty(默认词条描述))
                    {
                        if (!string.IsNullOrEmpty(描述))
                            描述 += "\n";
                        描述 += 默认词条描述;
                    }
                    产地 = 掉落信息服务.获取装备掉落出处文本(装备类型);
                }
                else
                {
                    名称 = I2.Loc.LocalizationManager.GetTranslation(物品.GetComponent<GoodData>().物品名字, true, 0, true, false, null, null, true);
                }
                
                // The material display description from 锻造提示工具 replaces 描述 for every goods object,
                // equipment included.
                MaterialDisplayInfo 材料信息 = 锻造提示工具.获取材料显示信息(对应物);
                描述 = 材料信息.描述;
            }
        }
        
        // 显示提示框并应用文本
        图鉴UI.instance.图鉴提示框.SetActive(true);
        
        // Unity's overloaded bool test, so a destroyed TextMeshProUGUI is skipped as well as a
        // null one.
        if (词条框标题)
            词条框标题.text = 名称;
        
        if (词条框描述)
        {
            // 自动换行，避免超出边框
            string 去空行 = 去除空行(描述);
            // Blank lines are removed before the origin header is added, so the header and its
            // separator rule always survive.
            词条框描述.text = 拼接产地与描述(去空行, 产地);
            词条框描述.enableWordWrapping = true;
            词条框描述.overflowMode = TextOverflowModes.Truncate;
            // ForceMeshUpdate makes textInfo.lineCount reflect the new text before it is read;
            // without it the count would belong to the previous hover.
            词条框描述.ForceMeshUpdate();
            int 行数 = 词条框描述.textInfo.lineCount;

            // 修改行距：行数越多行距越紧；紧显时优先使用负行间距
            if (行数 >= 16)
            {
                // Five spacing tiers by line count: 16 or more, 12 or more, 8 or more, 4 or more,
                // fewer. For example, 10 lines gives spacing 0.98, adjustment 0 and a 112%
                // line-height tag. The same table is repeated after each merge pass.
                词条框描述.lineSpacing = 0.72f;
                词条框描述.lineSpacingAdjustment = -0.15f;
            }
            else if (行数 >= 12)
            {
                词条框描述.lineSpacing = 0.84f;
                词条框描述.lineSpacingAdjustment = -0.08f;
            }
            else if (行数 >= 8)
            {
                词条框描述.lineSpacing = 0.98f;
                词条框描述.lineSpacingAdjustment = 0f;
            }
            else if (行数 >= 4)
            {
                词条框描述.lineSpacing = 1.2f;
                词条框描述.lineSpacingAdjustment = 0.16f;
            }
            else
            {
                词条框描述.lineSpacing = 1.42f;
                词条框描述.lineSpacingAdjustment = 0.30f;
            }

            // 添加行高标签 - 根据行数动态调整
            string 文本内容 = 词条框描述.text;
            // The line-height tag is prepended after measuring, so the count that chose it was
            // taken without the tag. Later passes rebuild from the untagged text, so tags do not
            // pile up.
            string 行高标签 = "<line-height=" + 计算行高百分比(行数) + "%>";
            词条框描述.text = 行高标签 + 文本内容;

            // 强制刷新并检查是否超出边框
            词条框描述.ForceMeshUpdate();
            RectTransform 描述文本Rect = 词条框描述.rectTransform;
            // Truncate mode hides overflow but preferredHeight still reports the full height, so
            // comparing it with the rect height, with a 0.5 tolerance, detects text that was cut.
            if (词条框描述.preferredHeight > 描述文本Rect.rect.height + 0.5f)
            {
                // 方案1：合并属性行到一行（每段之间用分隔符连接）
                string 合并文本 = 合并属性行按段(去空行, 1);
                // First fallback joins all attribute lines into one row with the localized
                // separator. It rebuilds from the blank-stripped body, not from the tagged text
                // currently shown.
                词条框描述.text = 拼接产地与描述(合并文本, 产地);
                词条框描述.enableWordWrapping = true;
                词条框描述.overflowMode = TextOverflowModes.Truncate;
                词条框描述.ForceMeshUpdate();
                行数 = 词条框描述.textInfo.lineCount;

                // 重新应用间距
                if (行数 >= 16)
                {
                    词条框描述.lineSpacing = 0.72f;
                    词条框描述.lineSpacingAdjustment = -0.15f;
                }
                else if (行数 >= 12)
                {
                    词条框描述.lineSpacing = 0.84f;
                    词条框描述.lineSpacingAdjustment = -0.08f;
                }
                else if (行数 >= 8)
                {
                    词条框描述.lineSpacing = 0.98f;
                    词条框描述.lineSpacingAdjustment = 0f;
                }
                else if (行数 >= 4)
                {
                    词条框描述.lineSpacing = 1.2f;
                    词条框描述.lineSpacingAdjustment = 0.16f;
                }
                else
                {
                    词条框描述.lineSpacing = 1.42f;
                    词条框描述.lineSpacingAdjustment = 0.30f;
                }

                // 更新行高标签
                string 更新文本 = 词条框描述.text;
                string 新行高标签 = "<line-height=" + 计算行高百分比(行数) + "%>";
                词条框描述.text = 新行高标签 + 更新文本;

                // 再次检查是否超出，若仍超出则压缩为2段
                词条框描述.ForceMeshUpdate();
                RectTransform 二次检查Rect = 词条框描述.rectTransform;
                if (词条框描述.preferredHeight > 二次检查Rect.rect.height + 0.5f)
                {
                    // Second fallback spreads attribute lines over two rows; for example, 7 lines
                    // at ceil(7/2)=4 per row give rows of 4 and 3.
                    string 合并文本2 = 合并属性行按段(去空行, 2);
                    词条框描述.text = 拼接产地与描述(合并文本2, 产地);
                    词条框描述.enableWordWrapping = true;
                    词条框描述.overflowMode = TextOverflowModes.Truncate;
                    词条框描述.ForceMeshUpdate();
                    行数 = 词条框描述.textInfo.lineCount;

                    if (行数 >= 16)
                    {
                        词条框描述.lineSpacing = 0.72f;
                        词条框描述.lineSpacingAdjustment = -0.15f;
                    }
                    else if (行数 >= 12)
                    {
                        词条框描述.lineSpacing = 0.84f;
                        词条框描述.lineSpacingAdjustment = -0.08f;
                    }
                    else if (行数 >= 8)
                    {
                        词条框描述.lineSpacing = 0.98f;
                        词条框描述.lineSpacingAdjustment = 0f;
                    }
                    else if (行数 >= 4)
                    {
                        词条框描述.lineSpacing = 1.2f;
                        词条框描述.lineSpacingAdjustment = 0.16f;
                    }
                    else
                    {
                        词条框描述.lineSpacing = 1.42f;
                        词条框描述.lineSpacingAdjustment = 0.30f;
                    }

                    string 再更新文本 = 词条框描述.text;
                    string 再新行高标签 = "<line-height=" + 计算行高百分比(行数) + "%>";
                    词条框描述.text = 再新行高标签 + 再更新文本;

                    // 再次检查；若仍超出则压缩为3段
                    词条框描述.ForceMeshUpdate();
                    RectTransform 三次检查Rect = 词条框描述.rectTransform;
                    if (词条框描述.preferredHeight > 三次检查Rect.rect.height + 0.5f)
                    {
                        // Third and final fallback uses three rows. No check follows this pass, so
                        // any remaining overflow stays truncated.
                        string 合并文本3 = 合并属性行按段(去空行, 3);
                        词条框描述.text = 拼接产地与描述(合并文本3, 产地);
                        词条框描述.enableWordWrapping = true;
                    词条框描述.overflowMode = TextOverflowModes.Truncate;
                        词条框描述.ForceMeshUpdate();
                        行数 = 词条框描述.textInfo.lineCount;

                        if (行数 >= 16)
                        {
                            词条框描述.lineSpacing = 0.72f;
                            词条框描述.lineSpacingAdjustment = -0.15f;
                        }
                        else if (行数 >= 12)
                        {
                            词条框描述.lineSpacing = 0.84f;
                            词条框描述.lineSpacingAdjustment = -0.08f;
                        }
                        else if (行数 >= 8)
                        {
                            词条框描述.lineSpacing = 0.98f;
                            词条框描述.lineSpacingAdjustment = 0f;
                        }
                        else if (行数 >= 4)
                        {
                            词条框描述.lineSpacing = 1.2f;
                            词条框描述.lineSpacingAdjustment = 0.16f;
                        }
                        else
                        {
                            词条框描述.lineSpacing = 1.42f;
                            词条框描述.lineSpacingAdjustment = 0.30f;
                        }

                        string 再再更新文本 = 词条框描述.text;
                        string 再再新行高标签 = "<line-height=" + 计算行高百分比(行数) + "%>";
                        词条框描述.text = 再再新行高标签 + 再再更新文本;
                        // Final mesh update so the displayed geometry matches the last text and
                        // spacing.
                        词条框描述.ForceMeshUpdate();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Pointer-exit handler: it hides the shared tooltip and does nothing when the codex UI is
    /// missing.
    /// </summary>
    public void 鼠标离开()
    {
        // 检查图鉴UI和图鉴提示框是否存在
        if (图鉴UI.instance == null || 图鉴UI.instance.图鉴提示框 == null)
        {
            return;
        }
        
        // 关闭图鉴提示框
        图鉴UI.instance.图鉴提示框.SetActive(false);
    }
    
    // 生成词条描述 - 匹配图鉴文字格式
    private string 生成词条描述(词条base 词条)
    {
        // Source order: the preview description as given, then the raw preview description with
        // its placeholders turned into "x", then a template chosen by affix type.
        string 描述 = 词条描述工具.获取图鉴预览描述(词条);
        if (!string.IsNullOrWhiteSpace(描述))
            return 描述;

        描述 = 词条描述工具.获取图鉴预览原始描述(词条);

        if (string.IsNullOrEmpty(描述))
        {
            // 按词条类型生成模板描述
            switch (词条.类型)
            {
                case 词条base.词条类型.属性增伤:
                    // The holy-light affix has its own description key with a single placeholder.
                    if (词条.词条名称 == "词条_圣光强化")
                    {
                        string 圣光描述 = I2.Loc.LocalizationManager.GetTranslation("词条_圣光强化描述", true, 0, true, false, null, null, true);
                        if (!string.IsNullOrEmpty(圣光描述) && 圣光描述 != "词条_圣光强化描述")
                            描述 = string.Format(圣光描述, "x");
                    }
                    else
                    {
                        string 属性名称 = I2.Loc.LocalizationManager.GetTranslation(词条.属性关键词, true, 0, true, false, null, null, true);
                        string 模板 = I2.Loc.LocalizationManager.GetTranslation("武器词条_通用附加伤害", true, 0, true, false, null, null, true);
                        // The generic damage template is used only when both the template and the
                        // attribute keyword really translate, so a missing term leaves the
                        // description empty instead of showing raw keys.
                        if (!string.IsNullOrEmpty(模板) && 模板 != "武器词条_通用附加伤害" && !string.IsNullOrEmpty(属性名称) && 属性名称 != 词条.属性关键词)
                            描述 = string.Format(模板, 属性名称, "x");
                    }
                    break;
                case 词条base.词条类型.额外获得:
                    string 金币数量 = "x";
                    string 属性名 = I2.Loc.LocalizationManager.GetTranslation(词条.属性关键词, true, 0, true, false, null, null, true);
                    string 回复百分比 = "x";
                    string 金币模板 = I2.Loc.LocalizationManager.GetTranslation("武器词条_获得金币描述", true, 0, true, false, null, null, true);
                    // The gold template takes three arguments in order: amount "x", translated
                    // attribute name, and recovery percent "x".
                    if (!string.IsNullOrEmpty(金币模板) && 金币模板 != "武器词条_获得金币描述" && !string.IsNullOrEmpty(属性名) && 属性名 != 词条.属性关键词)
                        描述 = string.Format(金币模板, 金币数量, 属性名, 回复百分比);
                    break;
                case 词条base.词条类型.BUFF增伤:
                    string buff属性名 = I2.Loc.LocalizationManager.GetTranslation(词条.属性关键词, true, 0, true, false, null, null, true);
                    string 增伤比 = "x";
                    string buff模板 = I2.Loc.LocalizationManager.GetTranslation("武器词条_buff强化描述", true, 0, true, false, null, null, true);
                    if (!string.IsNullOrEmpty(buff模板) && buff模板 != "武器词条_buff强化描述" && !string.IsNullOrEmpty(buff属性名) && buff属性名 != 词条.属性关键词)
                        描述 = string.Format(buff模板, buff属性名, 增伤比);
                    break;
                case 词条base.词条类型.吸血:
                    string 伤害比 = "x";
                    string 吸血属性 = I2.Loc.LocalizationManager.GetTranslation("角色面板_吸血", true, 0, true, false, null, null, true);
                    string 吸血比例 = 格式化乘算文本(吸血属性, "x");
                    string 吸血模板 = I2.Loc.LocalizationManager.GetTranslation("武器词条_通用吸血", true, 0, true, false, null, null, true);
                    // The lifesteal ratio is the lifesteal label and "x" joined through the
                    // 图鉴_乘算格式 template. When that template is missing the ratio is empty, and no
                    // lifesteal description is produced.
                    if (!string.IsNullOrEmpty(吸血模板) && 吸血模板 != "武器词条_通用吸血" && !string.IsNullOrEmpty(吸血比例))
                        描述 = string.Format(吸血模板, 伤害比, 吸血比例);
                    break;
                case 词条base.词条类型.特殊效果:
                    if (词条.词条名称 == "词条_兽王虐杀")
                    {
                        string 宠物掌握 = I2.Loc.LocalizationManager.GetTranslation("角色面板_宠物掌握", true, 0, true, false, null, null, true);
                        string 属性名称 = I2.Loc.LocalizationManager.GetTranslation(词条.属性关键词, true, 0, true, false, null, null, true);
                        string 模板 = I2.Loc.LocalizationManager.GetTranslation("词条_兽王虐杀描述", true, 0, true, false, null, null, true);
                        // This affix shows its real percent: 属性增伤百分比 0.125 gives "12.50" and the
                        // doubled integer (int)25.0, which is "25". The cast truncates any
                        // fraction.
                        string 百分比数值 = (词条.属性增伤百分比 * 100).ToString("F2");
                        string 百分比二倍数值 = ((int)(词条.属性增伤百分比 * 100 * 2)).ToString();
                        if (!string.IsNullOrEmpty(模板) && 模板 != "词条_兽王虐杀描述" && !string.IsNullOrEmpty(宠物掌握) && 宠物掌握 != "角色面板_宠物掌握" && !string.IsNullOrEmpty(属性名称) && 属性名称 != 词条.属性关键词)
                            描述 = string.Format(模板, 宠物掌握, 百分比数值, 属性名称, 百分比二倍数值);
                    }
                    else
                    {
                        // Other special effects, and the default case, use the affix name's
                        // translation as the description, or empty when untranslated.
                        描述 = I2.Loc.LocalizationManager.GetTranslation(词条.词条名称, true, 0, true, false, null, null, true);
                        if (string.IsNullOrEmpty(描述) || 描述 == 词条.词条名称)
                            描述 = "";
                    }
                    break;
                default:
                    描述 = I2.Loc.LocalizationManager.GetTranslation(词条.词条名称, true, 0, true, false, null, null, true);
                    if (string.IsNullOrEmpty(描述) || 描述 == 词条.词条名称)
                        描述 = "";
                    break;
            }
        }
        else
        {
            // 将原始描述中的格式占位符替换为 x
            for (int i = 0; i <= 4; i++)
            {
                // For {0} to {4}, the forms with a half-width or full-width percent sign are
                // replaced first, then the bare placeholder, each with "x". Indices above 4 stay
                // in the text.
                string 占位符百分比 = "{" + i + "}%";
                string 占位符全角百分比 = "{" + i + "}％";
                string 占位符 = "{" + i + "}";

                描述 = 描述.Replace(占位符百分比, i == 0 ? "x%" : "x%");
                描述 = 描述.Replace(占位符全角百分比, i == 0 ? "x％" : "x％");
                描述 = 描述.Replace(占位符, i == 0 ? "x" : "x");
            }
        }
        
        // 添加品质信息
        string 品质文本 = 词条.品质 > 0 ? 词条.品质.ToString() : "";
        if (!string.IsNullOrEmpty(品质文本))
        {
            描述 += "\n" + 品质文本;
        }
        
        // 添加负面词条标记
        if (!词条.正面词条)
        {
            // Negative affixes get a localized marker line, and only when the term is translated.
            string 负面词条 = I2.Loc.LocalizationManager.GetTranslation("图鉴_负面词条", true, 0, true, false, null, null, true);
            if (!string.IsNullOrEmpty(负面词条) && 负面词条 != "图鉴_负面词条")
            {
                描述 += "\n" + 负面词条;
            }
        }
        
        // 获取词条部位信息
        string 部位文本 = 获取词条部位((词条 != null) ? 词条.gameObject : null);
        if (!string.IsNullOrEmpty(部位文本))
        {
            string 类型标签 = I2.Loc.LocalizationManager.GetTranslation("背包_类型", true, 0, true, false, null, null, true);
            if (!string.IsNullOrEmpty(类型标签) && 类型标签 != "背包_类型")
            {
                string 部位键值 = 格式化键值行(类型标签, 部位文本);
                string 部位行 = "<color=#FFD700>" + 部位键值 + "</color>";
                描述 = string.IsNullOrEmpty(描述) ? 部位行 : 部位行 + "\n" + 描述;
            }
        }
        
        // 清理重复的百分号
        if (!string.IsNullOrEmpty(描述))
        {
            // The fallback templates can carry their own percent sign after a value that already
            // ends in one, so doubles are collapsed.
            描述 = 清理重复百分号(描述);
        }
        
        return 描述;
    }
    
    /// <summary>
    /// 清理描述中重复的百分号
    /// </summary>
    /// <param name="文本">需要清理的文本</param>
    /// <returns>清理后的文本</returns>
    private string 清理重复百分号(string 文本)
    {
        // Repeats until no "%%" is left, because one Replace pass turns "%%%" into "%%". Each pass
        // shortens the text, so the loop ends.
        if (string.IsNullOrEmpty(文本))
            return 文本;
        
        // 清理重复的百分号
        while (文本.Contains("%%"))
        {
            文本 = 文本.Replace("%%", "%");
        }
        
        return 文本;
    }
    
    private int 计算行高百分比(int 行数)
    {
        // Line-height tag percentages use the same tiers as the spacing table: 84, 92, 112, 125,
        // and 145 below 4 lines.
        if (行数 >= 16)
            return 84;
        if (行数 >= 12)
            return 92;
        if (行数 >= 8)
            return 112;
        if (行数 >= 4)
            return 125;
        return 145;
    }

    /// <summary>
    /// 去除描述文本中的空行
    /// </summary>
    /// <param name="原文本">原始描述文本</param>
    /// <returns>去除空行后的文本</returns>
    private string 去除空行(string 原文本)
    {
        if (string.IsNullOrEmpty(原文本))
            return 原文本;

        // CRLF and lone CR are both turned into LF before splitting, so Windows and old Mac line
        // endings give the same lines.
        string[] 行 = 原文本.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
        System.Text.StringBuilder 结果 = new System.Text.StringBuilder();

        foreach (string 一行原始 in 行)
        {
            // 移除富文本标签后判断是否为空白行
            string 纯文本 = System.Text.RegularExpressions.Regex.Replace(一行原始, "<[^>]*>", "").Trim();
            if (string.IsNullOrEmpty(纯文本))
                continue;

            if (结果.Length > 0)
                结果.Append('\n');

            // 仅去除行尾多余空白
            结果.Append(一行原始.TrimEnd());
        }

        return 结果.ToString();
    }

    /// <summary>
    /// 将属性行合并成尽量少的行，避免自动换行截断。
    /// 段数越大分段越多，分隔符来自多语言表「图鉴_分隔符_属性列表」。
    /// </summary>
    /// <param name="文本">原始描述文本</param>
    /// <param name="段数">分隔成几行（1 或 2 或 3）</param>
    /// <returns>合并后的文本</returns>
    private string 合并属性行按段(string 文本, int 段数)
    {
        if (string.IsNullOrEmpty(文本))
            return 文本;

        // Without a translated separator, nothing is merged and the text comes back unchanged.
        string 分隔符 = 获取图鉴文本("图鉴_分隔符_属性列表");
        if (string.IsNullOrEmpty(分隔符))
            return 文本;

        string[] 原始行 = 文本.Split('\n');
        List<string> 非属性行 = new List<string>();
        List<string> 属性行 = new List<string>();

        foreach (string 行 in 原始行)
        {
            // 检查是否是属性行（包含 "：" 或 ":"）
            string 去标签 = 行.Trim();
            if (去标签.Length == 0)
                continue;

            // A trimmed line containing a full-width or ASCII colon and not starting with "•"
            // counts as an attribute line. Every other line, bullets included, keeps its order,
            // and the merged attribute rows are placed after them.
            if (去标签.Contains("：") || 去标签.Contains(":"))
            {
                if (!去标签.StartsWith("•"))  // 跳过项目符号开头的行
                {
                    属性行.Add(去标签);
                    continue;
                }
            }

            非属性行.Add(行);
        }

        // 如果属性行超过1个，合并为段数
        if (属性行.Count >= 2)
        {
            // With fewer than two attribute lines the original text is returned as is, so a retry
            // pass changes nothing.
            if (段数 <= 1)
            {
                string 合并行 = string.Join(分隔符, 属性行);
                非属性行.Add(合并行);
                return string.Join("\n", 非属性行);
            }

            // Rows are filled greedily with ceil(count/段数) lines each. With 2 attribute lines and
            // 段数 3, each row holds 1 and the loop stops at the third row, producing only 2 rows.
            int 每段数 = Mathf.CeilToInt((float)属性行.Count / 段数);
            for (int i = 0; i < 段数; i++)
            {
                int 起始 = i * 每段数;
                if (起始 >= 属性行.Count) break;

                int 数量 = Mathf.Min(每段数, 属性行.Count - 起始);
                List<string> 段 = 属性行.GetRange(起始, 数量);
                string 合并 = string.Join(分隔符, 段);
                非属性行.Add(合并);
            }
            return string.Join("\n", 非属性行);
        }

        return 文本;
    }

    private string 格式化产出副本行(string 模板, string 彩色产地)
    {
        // Returns empty when the 图鉴_产出副本 template is untranslated or lacks {0}, so the caller
        // falls back to the bare colored origin.
        if (string.IsNullOrEmpty(模板) || 模板 == "图鉴_产出副本")
            return string.Empty;
        if (模板.Contains("{0}"))
            return string.Format(模板, 彩色产地);
        return string.Empty;
    }

    private string 套装本地化文本(string 归一化名, string 原始名, string 后缀)
    {
        // Tries the normalized set name before the raw one and returns null, not empty, when
        // neither key translates; callers test with IsNullOrEmpty.
        string 文本 = I2.Loc.LocalizationManager.GetTranslation("套装_" + 归一化名 + 后缀, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(文本) && 文本 != "套装_" + 归一化名 + 后缀)
            return 文本;
        文本 = I2.Loc.LocalizationManager.GetTranslation("套装_" + 原始名 + 后缀, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(文本) && 文本 != "套装_" + 原始名 + 后缀)
            return 文本;
        return null;
    }

    /// <summary>
    /// 在描述正文前插入产出副本行（有产地时）。
    /// </summary>
    private string 拼接产地与描述(string 描述, string 产地)
    {
        // Layout is the origin line, a gray rule, then the body. With an empty body only the
        // origin line is returned, and with no origin the body passes through untouched.
        if (string.IsNullOrEmpty(产地))
            return 描述;

        string 副本模板 = I2.Loc.LocalizationManager.GetTranslation("图鉴_产出副本", true, 0, true, false, null, null, true);
        string 彩色产地 = "<color=#FFD700>" + 产地 + "</color>";
        string 副本行 = 格式化产出副本行(副本模板, 彩色产地);
        if (string.IsNullOrEmpty(副本行))
            副本行 = 彩色产地;
        if (string.IsNullOrEmpty(描述))
            return 副本行;

        return 副本行 + "\n<color=#808080>━━━━━━━━━━━━</color>\n" + 描述;
    }

    private string 获取词条部位(GameObject go)
    {
        // Both lookups return empty when the codex UI instance is absent, rather than failing.
        if (图鉴UI.instance == null)
            return "";

        return 图鉴UI.instance.获取词条部位文本(go);
    }

    private string 获取词条产地(GameObject go)
    {
        if (图鉴UI.instance == null)
            return "";

        return 图鉴UI.instance.获取词条产地文本(go);
    }

    private string 获取图鉴文本(string key)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        // Empty for a null key and for a missing term, which GetTranslation can report by
        // returning the key itself.
        string 文本 = I2.Loc.LocalizationManager.GetTranslation(key, true, 0, true, false, null, null, true);
        if (!string.IsNullOrEmpty(文本) && 文本 != key)
            return 文本;

        return string.Empty;
    }

    private string 格式化键值行(string 左值, string 右值)
    {
        string 模板 = 获取图鉴文本("图鉴_键值格式");
        // Returns empty unless the template has both {0} and {1}, which keeps string.Format from
        // failing on a short translation.
        if (string.IsNullOrEmpty(模板) || !模板.Contains("{0}") || !模板.Contains("{1}"))
            return string.Empty;

        return string.Format(模板, 左值, 右值);
    }

    private string 格式化乘算文本(string 左值, string 右值)
    {
        // Empty when either side is empty or the 图鉴_乘算格式 template lacks either placeholder; the
        // lifesteal case relies on this to skip its description.
        if (string.IsNullOrEmpty(左值) || string.IsNullOrEmpty(右值))
            return string.Empty;

        string 模板 = 获取图鉴文本("图鉴_乘算格式");
        if (string.IsNullOrEmpty(模板) || !模板.Contains("{0}") || !模板.Contains("{1}"))
            return string.Empty;

        return string.Format(模板, 左值, 右值);
    }

    /// <summary>
    /// Not serialized, so both colors reset to white whenever the component is created or loaded.
    /// </summary>
    [NonSerialized]
    public Color 图鉴边框原色 = Color.white;

    [NonSerialized]
    public Color 图鉴文本原色 = Color.white;
}
