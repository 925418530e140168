/*
 * Handles the hover tooltip and the tint for one tier button of the boss's extreme-tier selector.
 * On pointer enter it picks a tooltip panel, compares this button's tier with the highest
 * selectable tier and fills the panel's one or two text children with localized rich text. Pointer
 * exit hides the panel. 刷新按钮状态 greys out the image when the tier is locked. The tooltip appears
 * only while 传奇BOSSUI.Instance exists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class 极境按钮提示 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Tier 10 is shown as "S", and its unlock condition names tier 9.
    /// </summary>
    public int 档位;
    private Image _image;
    
    void Start()
    {
        _image = GetComponent<Image>();
    }

    /// <summary>
    /// The boss UI's panel is preferred and the codex panel is the fallback; returns null if
    /// neither is set.
    /// </summary>
    GameObject 获取提示框()
    {
        if (传奇BOSSUI.Instance != null && 传奇BOSSUI.Instance.极境提示框 != null)
        {
            return 传奇BOSSUI.Instance.极境提示框;
        }

        if (图鉴UI.instance != null && 图鉴UI.instance.图鉴提示框 != null)
        {
            return 图鉴UI.instance.图鉴提示框;
        }

        return null;
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (传奇BOSSUI.Instance == null)
        {
            return;
        }
        int 最高可选 = 传奇BOSSUI.Instance.获取极境最高可选档位_公开();
        // A tier at or below the highest selectable tier can be challenged; for example, with a
        // highest of 3, tier 4 shows the unlock text instead.
        bool 可挑战 = 档位 <= 最高可选;
        GameObject 提示框 = 获取提示框();
        if (提示框 == null)
        {
            return;
        }

        Transform 提示框Transform = 提示框.transform;
        TextMeshProUGUI 提示框文本 = 提示框Transform.childCount > 0 ? 提示框Transform.GetChild(0).GetComponent<TextMeshProUGUI>() : null;
        TextMeshProUGUI 提示框第二行文本 = 提示框Transform.childCount > 1 ? 提示框Transform.GetChild(1).GetComponent<TextMeshProUGUI>() : null;
        // The single-text style applies when the panel has a first text component but no second
        // one.
        bool 使用单文本样式 = 提示框第二行文本 == null && 提示框文本 != null;

        string 档位文本 = 档位 == 10 ? "S" : 档位.ToString();
        string 极境标题 = 取翻译("传奇BOSSUI_极镜");
        string 极境名称 = 极境标题 + 档位文本;
        string 挑战警告 = 取翻译("传奇BOSS_极境挑战警告");
        string 警告标题 = 取翻译("传奇BOSSUI_警告标题");
        string 解锁条件标题 = 取翻译("传奇BOSSUI_解锁条件标题");
        string 未解锁底文 = 取翻译("通用_未解锁");
        string 极境解锁文本 = 取翻译("传奇BOSSUI_极镜解锁");
        string 文本;
        if (可挑战)
        {
            文本 = "<line-height=115%><color=#FF4C4C><b>" + 警告标题 + "：</b>" + 挑战警告 + "</color></line-height>";
        }
        else
        {
            // Tier 1 uses a fixed condition, and other tiers name the previous tier: tier 5 gives
            // the title plus "4".
            string 解锁条件内容 = 档位 == 1 ? 取翻译("传奇BOSS_极境解锁条件内容") : string.Format(取翻译("传奇BOSS_极境前置条件"), 极境标题 + (档位 == 10 ? "9" : (档位 - 1).ToString()));
            string 极镜解锁原文 = I2.Loc.LocalizationManager.GetTranslation("传奇BOSSUI_极镜解锁", true, 0, true, false, null, null, true);
            string 解锁说明;
            // A missing translation gives "title：condition", a translation with {0} gets the
            // condition inserted, and any other translation has it appended on a new line.
            if (string.IsNullOrEmpty(极镜解锁原文) || 极镜解锁原文 == "传奇BOSSUI_极镜解锁")
            {
                解锁说明 = 解锁条件标题 + "：" + 解锁条件内容;
            }
            else if (极镜解锁原文.Contains("{0}"))
            {
                解锁说明 = string.Format(极镜解锁原文, 解锁条件内容);
            }
            else
            {
                解锁说明 = 极镜解锁原文 + "\n" + 解锁条件标题 + "：" + 解锁条件内容;
            }
            文本 = $"<line-height=120%><color=#C8C8C8><b>{未解锁底文}</b></color>\n<color=#FFD27A>{解锁说明}</color>\n<color=#FF6B6B><size=88%>{警告标题 + "：" + 挑战警告}</size></color></line-height>";
        }

        提示框.SetActive(true);
        // The single-text layout rebuilds the whole text into the first child, so 文本 is not used.
        if (使用单文本样式)
        {
            string 单文本 = 可挑战
                ? $"<line-height=106%><size=98%><b>{极境名称}</b></size>\n<size=82%><color=#C8C8C8>{极境解锁文本}</color></size>\n<size=82%><color=#FF6B6B>{警告标题}：{挑战警告}</color></size></line-height>"
                : $"<line-height=106%><size=98%><b>{极境名称}</b></size>\n<size=82%><color=#C8C8C8>{未解锁底文}</color></size>\n<size=86%><color=#FFD27A>{解锁条件标题}：{(档位 == 1 ? 取翻译("传奇BOSS_极境解锁条件内容") : string.Format(取翻译("传奇BOSS_极境前置条件"), 极境标题 + (档位 == 10 ? "9" : (档位 - 1).ToString())))}</color></size>\n<size=82%><color=#FF6B6B>{警告标题}：{挑战警告}</color></size></line-height>";
            提示框文本.text = 单文本;
        }
        else
        {
            if (提示框文本) 提示框文本.text = 极境名称;
            if (提示框第二行文本) 提示框第二行文本.text = 文本;
        }
    }

    static string 取翻译(string key)
    {
        var 值 = I2.Loc.LocalizationManager.GetTranslation(key);
        // Falls back to the key itself when the translation is blank or echoes the key.
        return string.IsNullOrWhiteSpace(值) || 值 == key ? key : 值;
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        // Hides whichever panel is found now, not necessarily the one shown on enter.
        GameObject 提示框 = 获取提示框();
        if (提示框 != null)
        {
            提示框.SetActive(false);
        }
    }

    public void 刷新按钮状态(bool 已解锁)
    {
        // Fetches the image lazily in case this is called before Start.
        if (_image == null) 
        {
            _image = GetComponent<Image>();
        }

        if (_image != null)
        {
            _image.color = 已解锁 ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1f);
        }
    }
}
