/*
 * Runs the title screen. On Start it picks the UI language, taking the saved ES3 "语言" key or, on
 * first run, the system locale. It applies that language to I2 localization, the dropdown and the
 * logo, and queues it for saving through 存档.排队保存. While enabled, a per-frame guard closes the
 * battle screen whenever the save system reports that the title state forbids battle, and one
 * frame after each enable it restarts child animators and video players. Every save-deletion path
 * extends the _开始游戏屏蔽截止时间 deadline and runs one shared teardown coroutine, so Click_开始游戏 ignores
 * clicks until both have passed. 刷新初始角色 rebuilds three random starter cards, and 关闭标题 dismisses
 * the title only once a new save actually holds a character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using TMPro;
using System.Linq;
using UnityEngine.Video;

public class 标题画面 : MonoBehaviour
{
    /// <summary>
    /// Handle of the running dialog teardown; while it is non-null Click_开始游戏 returns without doing
    /// anything.
    /// </summary>
    Coroutine _删除存档收尾协程;
    /// <summary>
    /// Handle of the battle guard loop; restarted in OnEnable and cleared in OnDisable or when the
    /// loop exits.
    /// </summary>
    Coroutine _标题态战斗守卫协程;
    /// <summary>
    /// Handle of the dice cooldown; a new reroll stops it so an older timer cannot re-enable the
    /// dice early.
    /// </summary>
    Coroutine _骰子协程;
    /// <summary>
    /// Re-entrancy flag for 刷新初始角色, reset in a finally block so an exception cannot leave rerolling
    /// locked.
    /// </summary>
    bool _正在刷新初始角色;
    /// <summary>
    /// Unscaled-time deadline before which Click_开始游戏 returns at once; 延长开始游戏屏蔽 only ever moves it
    /// later.
    /// </summary>
    float _开始游戏屏蔽截止时间;
    /// <summary>
    /// Seconds used both as the base start-button block and as the dice cooldown in 骰子.
    /// </summary>
    const float 删除存档开始游戏屏蔽时长 = 0.8f;

    public TMP_Dropdown 本地化;
    public GameObject 新角色0;
    public GameObject 新角色1;
    public GameObject 新角色2;
    public TMP_Dropdown 语言选择;
    public Sprite 英文;
    public Sprite 简体中文;
    public Sprite 繁体中文;
    public Sprite 日语;
    public Sprite 韩语;
    public Image logo;
    public 装备掉率配置 掉落管理;

    /// <summary>
    /// Returns how many portraits of a class may be rolled: the per-class default maximum from 角色表,
    /// or, when that is 0 or the class has no case, the length of that class's portrait list. For
    /// example, a configured 法师 maximum of 3 returns 3, while 0 with a 12-item list returns 12. A
    /// class with no case in either switch returns 0, and 创建随机角色项 treats any non-positive result as
    /// "use the whole list".
    /// </summary>
    public int 获取立绘最大值(character.职业 职业)
    {
        int max = 0;
        // 1. 从 CharacterTable 的默认最大值读取
        switch (职业)
        {
            case character.职业.弓箭手: max = 层级.Instance.角色表.弓箭手默认最大值; break;
            case character.职业.法师: max = 层级.Instance.角色表.法师默认最大值; break;
            case character.职业.战士: max = 层级.Instance.角色表.战士默认最大值; break;
            case character.职业.牧师: max = 层级.Instance.角色表.牧师默认最大值; break;
            case character.职业.刺客: max = 层级.Instance.角色表.刺客默认最大值; break;
            case character.职业.守墓人: max = 层级.Instance.角色表.守墓人默认最大值; break;
            case character.职业.炼金术士: max = 层级.Instance.角色表.炼金术士默认最大值; break;
            case character.职业.武僧: max = 层级.Instance.角色表.武僧默认最大值; break;
            case character.职业.骑士: max = 层级.Instance.角色表.骑士默认最大值; break;
        }
        if (max == 0)
        {
            // 2. 兜底策略：如果数值未设置，默认允许全图鉴
            List<GameObject> 当前立绘数据表 = new List<GameObject>();
            switch (职业)
            {
                case character.职业.弓箭手: 当前立绘数据表 = 层级.Instance.角色表.弓箭手立绘表; break;
                case character.职业.法师: 当前立绘数据表 = 层级.Instance.角色表.法师立绘表; break;
                case character.职业.战士: 当前立绘数据表 = 层级.Instance.角色表.战士立绘表; break;
                case character.职业.牧师: 当前立绘数据表 = 层级.Instance.角色表.牧师立绘表; break;
                case character.职业.刺客: 当前立绘数据表 = 层级.Instance.角色表.刺客立绘表; break;
                case character.职业.守墓人: 当前立绘数据表 = 层级.Instance.角色表.守墓人立绘表; break;
                case character.职业.炼金术士: 当前立绘数据表 = 层级.Instance.角色表.炼金术士立绘表; break;
                case character.职业.武僧: 当前立绘数据表 = 层级.Instance.角色表.武僧立绘表; break;
                case character.职业.骑士: 当前立绘数据表 = 层级.Instance.角色表.骑士立绘表; break;
            }
            max = 当前立绘数据表.Count;
        }
        return max;
    }

    /// <summary>
    /// Maps the OS language to a 存档.语言 value in three stages: Unity's Application.systemLanguage
    /// first, then culture-name prefixes if that language is not one of the ten cases, and finally
    /// Simplified Chinese. Exceptions in both stages are swallowed, so the method always returns a
    /// value.
    /// </summary>
    private static 存档.语言 检测系统语言()
    {
        // 优先基于 Unity 的 SystemLanguage 做稳定映射
        try
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.ChineseSimplified:
                    return 存档.语言.简体中文;
                case SystemLanguage.ChineseTraditional:
                    return 存档.语言.繁体中文;
                case SystemLanguage.Japanese:
                    return 存档.语言.日语;
                case SystemLanguage.Korean:
                    return 存档.语言.韩语;
                case SystemLanguage.English:
                    return 存档.语言.英文;
                case SystemLanguage.Thai:
                    return 存档.语言.泰语;
                case SystemLanguage.French:
                    return 存档.语言.法语;
                case SystemLanguage.Spanish:
                    return 存档.语言.西班牙语;
                case SystemLanguage.Portuguese:
                    return 存档.语言.葡萄牙语;
                case SystemLanguage.German:
                    return 存档.语言.德语;
            }
        }
        catch { }

        // 兜底：基于 .NET CultureInfo 做映射
        try
        {
            // Prefers InstalledUICulture and falls back to CurrentUICulture when it is null.
            var ci = System.Globalization.CultureInfo.InstalledUICulture ?? System.Globalization.CultureInfo.CurrentUICulture;
            string cultureName = ci?.Name;
            if (!string.IsNullOrEmpty(cultureName))
            {
                cultureName = cultureName.ToLowerInvariant();
                // Order matters. The script subtags zh-hant and zh-hans are tested first, the
                // Traditional regions next, and the bare "zh" catch-all last, so "zh-tw" becomes
                // Traditional while "zh-sg" becomes Simplified.
                if (cultureName.StartsWith("zh-hant")) return 存档.语言.繁体中文;
                if (cultureName.StartsWith("zh-hans")) return 存档.语言.简体中文;
                if (cultureName.StartsWith("zh-tw") || cultureName.StartsWith("zh-hk") || cultureName.StartsWith("zh-mo")) return 存档.语言.繁体中文;
                if (cultureName.StartsWith("zh")) return 存档.语言.简体中文;
                if (cultureName.StartsWith("ja")) return 存档.语言.日语;
                if (cultureName.StartsWith("ko")) return 存档.语言.韩语;
                if (cultureName.StartsWith("en")) return 存档.语言.英文;
                if (cultureName.StartsWith("th")) return 存档.语言.泰语;
                if (cultureName.StartsWith("fr")) return 存档.语言.法语;
                if (cultureName.StartsWith("es")) return 存档.语言.西班牙语;
                if (cultureName.StartsWith("pt")) return 存档.语言.葡萄牙语;
                if (cultureName.StartsWith("de")) return 存档.语言.德语;
            }
        }
        catch { }

        // 兜底：默认简体中文
        return 存档.语言.简体中文;
    }

    /// <summary>
    /// Pushes a language to GamePlay, I2 localization, the dropdown index and the logo sprite, but
    /// does not save it. Dropdown indices 0–9 assume the dropdown options are in this same order.
    /// Each null UI reference is skipped on its own, and a value with no case reaches default,
    /// which changes only GamePlay.Instance.语言.
    /// </summary>
    private void 应用语言(存档.语言 lang)
    {
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.语言 = lang;
        }

        switch (lang)
        {
            default:
                break;
            case 存档.语言.简体中文:
                I2.Loc.LocalizationManager.CurrentLanguage = "Chinese (Simplified)";
                if (语言选择 != null) 语言选择.value = 0;
                if (logo != null) logo.sprite = 简体中文;
                break;
            case 存档.语言.繁体中文:
                I2.Loc.LocalizationManager.CurrentLanguage = "Chinese (Traditional)";
                if (语言选择 != null) 语言选择.value = 1;
                if (logo != null) logo.sprite = 繁体中文;
                break;
            case 存档.语言.英文:
                I2.Loc.LocalizationManager.CurrentLanguage = "English";
                if (语言选择 != null) 语言选择.value = 2;
                if (logo != null) logo.sprite = 英文;
                break;
            case 存档.语言.日语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Japanese";
                if (语言选择 != null) 语言选择.value = 3;
                if (logo != null) logo.sprite = 日语;
                break;
            case 存档.语言.韩语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Korean";
                if (语言选择 != null) 语言选择.value = 4;
                if (logo != null) logo.sprite = 韩语;
                break;
            case 存档.语言.泰语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Thai";
                if (语言选择 != null) 语言选择.value = 5;
                // 目前没有对应的Logo图片，暂时使用英文
                if (logo != null) logo.sprite = 英文;
                break;
            case 存档.语言.法语:
                I2.Loc.LocalizationManager.CurrentLanguage = "French";
                if (语言选择 != null) 语言选择.value = 6;
                // 目前没有对应的Logo图片，暂时使用英文
                if (logo != null) logo.sprite = 英文;
                break;
            case 存档.语言.西班牙语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
                if (语言选择 != null) 语言选择.value = 7;
                // 目前没有对应的Logo图片，暂时使用英文
                if (logo != null) logo.sprite = 英文;
                break;
            case 存档.语言.葡萄牙语:
                I2.Loc.LocalizationManager.CurrentLanguage = "Portuguese";
                if (语言选择 != null) 语言选择.value = 8;
                // 目前没有对应的Logo图片，暂时使用英文
                if (logo != null) logo.sprite = 英文;
                break;
            case 存档.语言.德语:
                I2.Loc.LocalizationManager.CurrentLanguage = "German";
                if (语言选择 != null) 语言选择.value = 9;
                // 目前没有对应的Logo图片，暂时使用英文
                if (logo != null) logo.sprite = 英文;
                break;
        }
    }

    /// <summary>
    /// Only exceptions thrown by the 排队保存 call itself are caught here; they are logged instead of
    /// reaching the caller.
    /// </summary>
    private static void 安全保存语言设置(存档.语言 lang)
    {
        try
        {
            // Queued behind GamePlay's first-run write of the system language, which would
            // otherwise land later and undo the player's choice.
            存档.排队保存(f => f.Save<存档.语言>("语言", lang));
        }
        catch (Exception e)
        {
            Debug.LogError($"[标题画面] 保存语言设置失败: {e.Message}");
        }
    }

    /// <summary>
    /// Stopping any surviving handle before restarting keeps at most one guard loop running; the
    /// delayed effect refresh is started on every enable and is not tracked.
    /// </summary>
    void OnEnable()
    {
        if (_标题态战斗守卫协程 != null)
        {
            StopCoroutine(_标题态战斗守卫协程);
        }
        _标题态战斗守卫协程 = StartCoroutine(标题态战斗守卫());
        StartCoroutine(延迟刷新标题动态效果());
    }

    void OnDisable()
    {
        if (_标题态战斗守卫协程 != null)
        {
            StopCoroutine(_标题态战斗守卫协程);
            _标题态战斗守卫协程 = null;
        }
    }

    /// <summary>
    /// Polls once per frame while active. 阻止原因 keeps "标题态" only when the out call is
    /// short-circuited; otherwise the call overwrites it. When battle is forbidden and the battle
    /// screen is active, the guard cancels leftover transition state, clears the battle screen's
    /// return-to-title leftovers while it is still active, and only then deactivates it.
    /// </summary>
    IEnumerator 标题态战斗守卫()
    {
        while (isActiveAndEnabled)
        {
            string 阻止原因 = "标题态";
            bool 禁止进入战斗 = 层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.处于标题态禁止进入战斗(out 阻止原因);
            if (禁止进入战斗 &&
                层级.Instance != null &&
                层级.Instance.战斗画面 != null &&
                层级.Instance.战斗画面.activeInHierarchy)
            {
                Debug.LogWarning($"[标题] 标题态守卫检测到战斗画面异常激活，已强制关闭。原因={阻止原因}");
                层级.Instance.存档?.取消切换流程残留("标题态战斗守卫:" + 阻止原因);
                层级.Instance.战斗画面.GetComponent<战斗画面>()?.强制清理返回标题残留("标题态战斗守卫:" + 阻止原因);
                层级.Instance.战斗画面.SetActive(false);
            }
            yield return null;
        }
        // Clears the handle when the loop ends on its own.
        _标题态战斗守卫协程 = null;
    }

    /// <summary>
    /// The one-frame wait means the activeInHierarchy checks below see the hierarchy as it stands
    /// after this frame's activations.
    /// </summary>
    IEnumerator 延迟刷新标题动态效果()
    {
        // 等一帧后，再把背景与立绘动画重新起播一次。
        yield return null;
        刷新标题动态效果();
    }

    void 刷新标题动态效果()
    {
        重启标题动画器();
        重启标题视频播放器();
    }

    /// <summary>
    /// GetComponentsInChildren with true also returns animators under inactive parents, but the
    /// activeInHierarchy check skips them, as it does animators without a controller. Unscaled
    /// update mode keeps title animations running when Time.timeScale is 0. Rebind and Update(0)
    /// reset the animator before Play restarts it at normalized time 0.
    /// </summary>
    void 重启标题动画器()
    {
        Animator[] animators = GetComponentsInChildren<Animator>(true);
        foreach (Animator animator in animators)
        {
            if (animator == null)
            {
                continue;
            }

            if (animator.runtimeAnimatorController == null)
            {
                continue;
            }

            if (!animator.gameObject.activeInHierarchy)
            {
                continue;
            }

            animator.enabled = true;
            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            animator.Rebind();
            animator.Update(0f);
            animator.Play(0, -1, 0f);
        }
    }

    /// <summary>
    /// Forces looping on and calls Stop before Play, so each active child video restarts from the
    /// beginning instead of resuming.
    /// </summary>
    void 重启标题视频播放器()
    {
        VideoPlayer[] players = GetComponentsInChildren<VideoPlayer>(true);
        foreach (VideoPlayer player in players)
        {
            if (player == null)
            {
                continue;
            }

            if (!player.gameObject.activeInHierarchy)
            {
                continue;
            }

            player.isLooping = true;
            player.Stop();
            player.Play();
        }
    }

    /// <summary>
    /// Bootstraps the language. If ES3.KeyExists throws, for example on a corrupt file, the key
    /// counts as missing. On first run the detected language is queued for saving and then used
    /// directly rather than read back. If loading an existing key throws, the system language is
    /// used and queued for saving over the stored one. The chosen language is applied last,
    /// followed by GamePlay's hidden-button refresh.
    /// </summary>
    void Start()
    {
        bool hasLangKey = false;
        try
        {
            hasLangKey = ES3.KeyExists("语言");
        }
        catch (Exception e)
        {
            // 存档损坏时，ES3.KeyExists也会抛出异常（如ArgumentNullException）
            // 这种情况下也需要使用系统语言
            Debug.LogWarning($"[标题画面] 检查语言键时出错（存档可能损坏），使用系统语言: {e.Message}");
            hasLangKey = false;
        }

        存档.语言 initLang = 存档.语言.简体中文;
        bool wroteFirstRunLang = false;

        if (!hasLangKey)
        {
            // 首次启动：按系统语言写入默认值（外语用户可自动生效）
            try
            {
                initLang = 检测系统语言();
                wroteFirstRunLang = true;
                安全保存语言设置(initLang);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[标题画面] 保存语言设置失败(存档可能损坏): {e.Message}");
            }
        }

        存档.语言 savedLang = 存档.语言.简体中文;
        // If the first-run block threw before the flag was set, this falls through to ES3.Load,
        // which yields Simplified Chinese for a missing key.
        if (wroteFirstRunLang)
        {
            savedLang = initLang;
        }
        else
        {
            try
            {
                savedLang = ES3.Load<存档.语言>("语言", 存档.语言.简体中文);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[标题画面] 加载语言设置失败，使用系统语言: {e.Message}");
                savedLang = 检测系统语言();
                安全保存语言设置(savedLang);
            }
        }

        应用语言(savedLang);
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.更新隐藏按钮显示状态();
        }
    }

    /// <summary>
    /// Deletes the currently selected slot. Through 存档.安全写入存档 it removes the slot and home data,
    /// sets HaveSave false and DeletedSave true, resets SelectSave to 0, and deletes map unlock
    /// keys 0 to 12. The same changes are then mirrored into the "saveback.es3" file. Each optional
    /// key delete has its own try, so a missing key does not abort the rest. Backup failures are
    /// swallowed and main-file failures are logged, and the in-memory cleanup below runs in either
    /// case.
    /// </summary>
    public void 删除存档()
    {
        延长开始游戏屏蔽();
        int saveIndex = 层级.Instance.选择的存档;
        try
        {
            存档.安全写入存档(f =>
            {
                f.DeleteKey("Save" + saveIndex);
                try { f.DeleteKey("家园存档_新版_" + saveIndex); } catch { }
                f.Save("HaveSave" + saveIndex, false);
                f.Save("DeletedSave" + saveIndex, true);
                f.Save("SelectSave", 0);
                for (int i = 0; i <= 12; i++)
                {
                    try
                    {
                        f.DeleteKey($"Map.PermanentlyUnlocked.{saveIndex}.{i}");
                    }
                    catch { }
                }
            });

            try
            {
                var backupSettings = new ES3Settings("saveback.es3");
                ES3.DeleteKey("Save" + saveIndex, backupSettings);
                try { ES3.DeleteKey("家园存档_新版_" + saveIndex, backupSettings); } catch { }
                ES3.Save("HaveSave" + saveIndex, false, backupSettings);
                ES3.Save("DeletedSave" + saveIndex, true, backupSettings);
                ES3.Save("SelectSave", 0, backupSettings);
                for (int i = 0; i <= 12; i++)
                {
                    try
                    {
                        ES3.DeleteKey($"Map.PermanentlyUnlocked.{saveIndex}.{i}", backupSettings);
                    }
                    catch { }
                }
            }
            catch { }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[标题画面] 删除存档{saveIndex}时写入失败(存档可能损坏): {e.Message}");
        }

        // Only slot indexes 0–2 have an in-memory cache to clear, with index 0 mapping to 存档1;
        // other indexes go straight to the marker updates.
        switch (saveIndex)
        {
            case 0: 层级.Instance.存档.存档1 = null; break;
            case 1: 层级.Instance.存档.存档2 = null; break;
            case 2: 层级.Instance.存档.存档3 = null; break;
        }
        try { 层级.Instance.存档.标记存档槽存在_外部(saveIndex, false); } catch { }
        try { 层级.Instance.存档.序号 = 0; } catch { }
        // Passing true requests a slot-list refresh once the dialog has closed.
        启动删除存档界面收尾(true);
    }

    /// <summary>仅删除损坏的存档文件，不创建新空存档。</summary>
    public void 删除损坏存档文件()
    {
        // When deletion succeeds the list is refreshed here, with errors ignored, and again in the
        // teardown, because deleted is passed through as 需要刷新存档.
        延长开始游戏屏蔽();
        bool deleted = false;
        try
        {
            if (层级.Instance != null && 层级.Instance.存档 != null)
            {
                deleted = 层级.Instance.存档.尝试删除损坏存档文件();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[标题画面] 删除损坏存档文件失败: {e.Message}");
        }

        if (deleted)
        {
            // 刷新存档列表（删除损坏存档后）
            try
            {
                层级.Instance.存档.刷新存档();
            }
            catch { }
        }

        启动删除存档界面收尾(deleted);
    }
    /// <summary>
    /// Closes the dialog without changes, but still extends the block so the closing click cannot
    /// also hit the start button.
    /// </summary>
    public void 关闭存档()
    {
        延长开始游戏屏蔽();
        启动删除存档界面收尾(false);
    }

    /// <summary>
    /// Replaces any pending teardown so only one runs at a time. Extending the block here as well
    /// as in the callers does no harm, because the deadline only ever moves later.
    /// </summary>
    void 启动删除存档界面收尾(bool 需要刷新存档)
    {
        延长开始游戏屏蔽();
        if (_删除存档收尾协程 != null)
        {
            StopCoroutine(_删除存档收尾协程);
        }
        _删除存档收尾协程 = StartCoroutine(删除存档界面收尾协程(需要刷新存档));
    }

    /// <summary>
    /// For one frame plus end-of-frame, the dialog blocks raycasts without being interactable, then
    /// it is hidden. A CanvasGroup is added only when none exists, and only an added one is
    /// destroyed afterwards. The handle is cleared at the end, so a teardown that was replaced
    /// midway never clears the new handle.
    /// </summary>
    IEnumerator 删除存档界面收尾协程(bool 需要刷新存档)
    {
        GameObject 删除存档窗口 = 层级.Instance != null ? 层级.Instance.删除存档UI : null;
        if (删除存档窗口 != null)
        {
            CanvasGroup 临时拦截组 = 删除存档窗口.GetComponent<CanvasGroup>();
            bool 创建了临时拦截组 = false;
            if (临时拦截组 == null)
            {
                临时拦截组 = 删除存档窗口.AddComponent<CanvasGroup>();
                创建了临时拦截组 = true;
            }
            临时拦截组.interactable = false;
            临时拦截组.blocksRaycasts = true;

            yield return null;
            yield return new WaitForEndOfFrame();
            删除存档窗口.SetActive(false);

            if (创建了临时拦截组 && 临时拦截组 != null)
            {
                Destroy(临时拦截组);
            }
        }

        // Tells the save system the delete dialog has just closed; any exception is ignored.
        try { 层级.Instance?.存档?.标记删除弹窗刚关闭(); } catch { }

        if (需要刷新存档 && 层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.刷新存档();
        }

        // Once the handle is cleared, Click_开始游戏 is held back only by the time window, now 0.8 +
        // 0.25 = 1.05 s after the teardown ends.
        _删除存档收尾协程 = null;
        延长开始游戏屏蔽(0.25f);
    }
    public void Click_设置()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.设置UI.SetActive(true);
    }
    public void Click_排行榜()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.排行榜UI.SetActive(true);
    }
    public void Click_退出游戏()
    {
        声音.Instance.播放UI按钮();
        // 统一经由退出守卫出口退出游戏。
        应用退出守卫.请求退出("标题画面");
    }
    public void Click_商店()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.商店UI.SetActive(true);
    }
    public void Click_锻造()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.锻造UI.SetActive(true);
    }
    public void Click_招募()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.招募UI.SetActive(true);
    }
    /// <summary>
    /// Three guards run in order: the time window, a running teardown, and the delete dialog still
    /// being visible. Any one of them returns before the click sound plays. Otherwise the save
    /// container opens with a pop effect, the slots are refreshed and the start button is hidden
    /// until Click_返回第一页 shows it again.
    /// </summary>
    public void Click_开始游戏()
    {
        // 删除存档后的短暂窗口内，忽略开始按钮，避免骰子与开始按钮同点命中叠加触发。
        if (Time.unscaledTime < _开始游戏屏蔽截止时间)
        {
            return;
        }
        if (_删除存档收尾协程 != null)
        {
            return;
        }
        // 防止双击穿透：删除存档弹窗仍在显示时忽略开始按钮，避免同一次点击叠加触发。
        if (层级.Instance != null &&
            层级.Instance.删除存档UI != null &&
            层级.Instance.删除存档UI.activeInHierarchy)
        {
            return;
        }
        声音.Instance.播放UI按钮();
        层级.Instance.存档容器.SetActive(true);
        GamePlay.Instance.Q弹UI(层级.Instance.存档容器.transform);
        层级.Instance.存档.刷新存档();
        层级.Instance.开始游戏按钮.SetActive(false);


    }

    /// <summary>
    /// Sets the deadline to now + 0.8 s + max(0, extra) but never shortens a later one. At t=10 a
    /// plain call gives 10.8; a call at t=10.5 with 0.25 gives 11.55; a negative extra counts as 0.
    /// </summary>
    void 延长开始游戏屏蔽(float 额外时长 = 0f)
    {
        float 新截止时间 = Time.unscaledTime + 删除存档开始游戏屏蔽时长 + Mathf.Max(0f, 额外时长);
        if (新截止时间 > _开始游戏屏蔽截止时间)
        {
            _开始游戏屏蔽截止时间 = 新截止时间;
        }
    }
    public void Click_更新公告()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.更新公告.SetActive(true);
        GamePlay.Instance.Q弹UI(层级.Instance.更新公告.transform);
    }
        public void Click_攻略百科()
        {
            声音.Instance.播放UI按钮();
            Application.OpenURL("https://www.gamersky.com/z/desktop-raid/");
        }
        public void Click_QQ()
        {
            声音.Instance.播放UI按钮();
            Application.OpenURL("https://qm.qq.com/q/YOUR_GROUP_ID");
        }
        public void Click_职业介绍()
        {
            声音.Instance.播放UI按钮();
            Application.OpenURL("https://www.gamersky.com/handbook/202508/2003875.shtml");
        }
    public void Click_关闭_更新公告()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.更新公告.SetActive(false);
    }
    /// <summary>
    /// Converts persistentDataPath to backslashes and opens it with explorer.exe, so this works
    /// only where explorer.exe exists.
    /// </summary>
    public void Click_存档目录()
    {
        声音.Instance.播放UI按钮();

        string path = Application.persistentDataPath;
        path = path.Replace("/", "\\");
        System.Diagnostics.Process.Start("explorer.exe", path);
    }
    public void Click_加入愿望单()
    {
        声音.Instance.播放UI按钮();
        Application.OpenURL("steam://openurl/https://store.steampowered.com/app/YOUR_STEAM_APP_ID/_/?utm_source=ingamewishlist");
    }
    /// <summary>
    /// Matches the dropdown's selected option text against the native language names. Text that
    /// matches no case leaves the language unchanged, but the current GamePlay language is still
    /// saved again. Unlike 应用语言, it leaves the dropdown value alone and dereferences logo and
    /// GamePlay.Instance without null checks.
    /// </summary>
    public void Click_选择语言()
    {
        声音.Instance.播放UI按钮();

        string opt = 本地化.options[本地化.value].text;
        switch (opt)
        {
            case "简体中文":
                I2.Loc.LocalizationManager.CurrentLanguage = "Chinese (Simplified)";
                GamePlay.Instance.语言 = 存档.语言.简体中文;
                logo.sprite = 简体中文;
                break;
            case "繁体中文":
                I2.Loc.LocalizationManager.CurrentLanguage = "Chinese (Traditional)";
                GamePlay.Instance.语言 = 存档.语言.繁体中文;
                logo.sprite = 繁体中文;
                break;
            case "English":
                I2.Loc.LocalizationManager.CurrentLanguage = "English";
                GamePlay.Instance.语言 = 存档.语言.英文;
                logo.sprite = 英文;
                break;
            case "日本語":
                I2.Loc.LocalizationManager.CurrentLanguage = "Japanese";
                GamePlay.Instance.语言 = 存档.语言.日语;
                logo.sprite = 日语;
                break;
            case "한국어":
                I2.Loc.LocalizationManager.CurrentLanguage = "Korean";
                GamePlay.Instance.语言 = 存档.语言.韩语;
                logo.sprite = 韩语;
                break;
            case "ไทย":
                I2.Loc.LocalizationManager.CurrentLanguage = "Thai";
                GamePlay.Instance.语言 = 存档.语言.泰语;
                // 目前没有对应的Logo图片，暂时使用英文
                logo.sprite = 英文;
                break;
            case "Français":
                I2.Loc.LocalizationManager.CurrentLanguage = "French";
                GamePlay.Instance.语言 = 存档.语言.法语;
                // 目前没有对应的Logo图片，暂时使用英文
                logo.sprite = 英文;
                break;
            case "Español":
                I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";
                GamePlay.Instance.语言 = 存档.语言.西班牙语;
                // 目前没有对应的Logo图片，暂时使用英文
                logo.sprite = 英文;
                break;
            case "Português":
                I2.Loc.LocalizationManager.CurrentLanguage = "Portuguese";
                GamePlay.Instance.语言 = 存档.语言.葡萄牙语;
                // 目前没有对应的Logo图片，暂时使用英文
                logo.sprite = 英文;
                break;
            case "Deutsch":
                I2.Loc.LocalizationManager.CurrentLanguage = "German";
                GamePlay.Instance.语言 = 存档.语言.德语;
                // 目前没有对应的Logo图片，暂时使用英文
                logo.sprite = 英文;
                break;
        }

        安全保存语言设置(GamePlay.Instance.语言);
        GamePlay.Instance.更新隐藏按钮显示状态();
    }

    /// <summary>
    /// Returns to page one: hides page two and the save container, shows the start button again,
    /// and clears the save system's creating-new-save flag when a save system exists.
    /// </summary>
    public void Click_返回第一页()
    {
        声音.Instance.播放UI按钮();
        层级.Instance.标题第一页.SetActive(true);
        层级.Instance.标题第二页.SetActive(false);
        层级.Instance.存档容器.SetActive(false);
        层级.Instance.开始游戏按钮.SetActive(true);
        if (层级.Instance.存档 != null)
        {
            层级.Instance.存档.正在创建新存档 = false;
        }
    }

    /// <summary>
    /// Rerolls the three starter cards; a re-entrant call returns at once. Dice clicks are
    /// disabled, any running cooldown is stopped, the old cards are destroyed, and new cards are
    /// built for slots 0–2. The shake trigger is reset before being set, so a trigger still pending
    /// is not stacked. The cooldown then re-enables the dice after 0.8 s; an inactive object cannot
    /// start a coroutine, so in that case clicks are re-enabled at once, and also after any
    /// exception.
    /// </summary>
    public void 刷新初始角色()
    {
        if (_正在刷新初始角色)
        {
            return;
        }

        if (层级.Instance == null || 层级.Instance.标题第二页容器 == null)
        {
            Debug.LogError("[标题画面] 刷新初始角色失败：标题第二页容器为空");
            return;
        }

        _正在刷新初始角色 = true;
        try
        {
            设置标题骰子可点击(false);
            if (_骰子协程 != null)
            {
                StopCoroutine(_骰子协程);
                _骰子协程 = null;
            }

            清空标题选角预览();

            创建随机角色项(0);
            创建随机角色项(1);
            创建随机角色项(2);
            Animator 骰子动画 = 层级.Instance.标题骰子;
            if (骰子动画 != null)
            {
                骰子动画.ResetTrigger("摇一摇");
                骰子动画.SetTrigger("摇一摇");
            }

            if (isActiveAndEnabled)
            {
                _骰子协程 = StartCoroutine(骰子());
            }
            else
            {
                设置标题骰子可点击(true);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[标题画面] 刷新初始角色异常: {e.Message}");
            设置标题骰子可点击(true);
        }
        finally
        {
            _正在刷新初始角色 = false;
        }
    }

    /// <summary>
    /// DestroyImmediate, walking backwards so indices stay valid, empties the container before the
    /// new cards are instantiated into it in the same frame. The three character references are
    /// then dropped.
    /// </summary>
    void 清空标题选角预览()
    {
        Transform 预览容器 = 层级.Instance != null ? 层级.Instance.标题第二页容器 : null;
        if (预览容器 != null)
        {
            for (int i = 预览容器.childCount - 1; i >= 0; i--)
            {
                Transform child = 预览容器.GetChild(i);
                if (child != null)
                {
                    DestroyImmediate(child.gameObject);
                }
            }
        }

        新角色0 = null;
        新角色1 = null;
        新角色2 = null;
    }
    /// <summary>
    /// Cooldown: the dice stop taking raycasts for 0.8 s of scaled time, so a Time.timeScale of 0
    /// would hold it, then they take clicks again and the handle is cleared.
    /// </summary>
    public IEnumerator 骰子()
    {
        设置标题骰子可点击(false);
        yield return new WaitForSeconds(删除存档开始游戏屏蔽时长);
        设置标题骰子可点击(true);
        _骰子协程 = null;
    }

    /// <summary>
    /// Toggles raycastTarget on the dice's Image; it does nothing if the dice Animator or its Image
    /// is missing.
    /// </summary>
    void 设置标题骰子可点击(bool 可点击)
    {
        if (层级.Instance == null || 层级.Instance.标题骰子 == null)
        {
            return;
        }

        Image 骰子图像 = 层级.Instance.标题骰子.GetComponent<Image>();
        if (骰子图像 != null)
        {
            骰子图像.raycastTarget = 可点击;
        }
    }
    /// <summary>
    /// Builds one starter card under the page-two container and fills it from a random class,
    /// portrait, quality and skill set. Its children are reached by fixed indices: 1 holds the
    /// character, 2 the name, 3 the stats, 4 the skill icons, 6 a button image and label, 7 the
    /// class text, 8 the class icon and 9 an object toggled in non-release builds. These indices
    /// must match the card prefab. The created character is stored in 新角色0–2 according to 序号.
    /// </summary>
    public void 创建随机角色项(int 序号)
    {
        if (层级.Instance == null || 层级.Instance.标题第二页新角色UI == null || 层级.Instance.标题第二页容器 == null)
        {
            Debug.LogError("[标题画面] 创建随机角色项失败：必要的引用为空");
            return;
        }

        GameObject 列表项 = Instantiate(层级.Instance.标题第二页新角色UI, 层级.Instance.标题第二页容器);
        if (列表项 == null)
        {
            Debug.LogError("[标题画面] 创建随机角色项失败：无法实例化列表项");
            return;
        }

        创建角色预制体 列表项组件 = 列表项.GetComponent<创建角色预制体>();
        if (列表项组件 == null)
        {
            Debug.LogError("[标题画面] 创建随机角色项失败：列表项缺少创建角色预制体组件");
            Destroy(列表项);
            return;
        }

        // 随机职业
        int 随机职业数 = UnityEngine.Random.Range(0, 8);
        if (GamePlay.Instance.版本 != GamePlay.游戏版本.正式 && 序号 == 1)
        {
            随机职业数 = UnityEngine.Random.Range(0, 5); // 第二个角色只能拿前五个职业的角色
        }
        List<GameObject> 当前立绘数据表 = new List<GameObject>();
        character.职业 选中职业 = character.职业.刺客;
        switch (随机职业数)
        {
            case 0:
                当前立绘数据表 = 层级.Instance.角色表.弓箭手立绘表;
                选中职业 = character.职业.弓箭手;
                break;
            case 1:
                当前立绘数据表 = 层级.Instance.角色表.法师立绘表;
                选中职业 = character.职业.法师;
                break;
            case 2:
                当前立绘数据表 = 层级.Instance.角色表.战士立绘表;
                选中职业 = character.职业.战士;
                break;
            case 3:
                当前立绘数据表 = 层级.Instance.角色表.牧师立绘表;
                选中职业 = character.职业.牧师;
                break;
            case 4:
                当前立绘数据表 = 层级.Instance.角色表.刺客立绘表;
                选中职业 = character.职业.刺客;
                break;
            case 5:
                当前立绘数据表 = 层级.Instance.角色表.守墓人立绘表;
                选中职业 = character.职业.守墓人;
                break;
            case 6:
                当前立绘数据表 = 层级.Instance.角色表.炼金术士立绘表;
                选中职业 = character.职业.炼金术士;
                break;
            case 7:
                当前立绘数据表 = 层级.Instance.角色表.武僧立绘表;
                选中职业 = character.职业.武僧;
                break;
        }

        // A null or empty portrait list destroys the card at once, so no half-built card stays in
        // the container.
        if (当前立绘数据表 == null || 当前立绘数据表.Count == 0)
        {
            Debug.LogError($"[标题画面] 创建随机角色项失败：立绘表为空 {选中职业}");
            DestroyImmediate(列表项);
            return;
        }
        
        int 最大可选数 = 获取立绘最大值(选中职业);
        // With a maximum of 3 and 10 portraits, indices 0–2 are possible; a maximum of 15 is
        // clamped to 10; a non-positive maximum uses the whole list.
        int 限制数量 = 最大可选数 > 0 ? Mathf.Min(最大可选数, 当前立绘数据表.Count) : 当前立绘数据表.Count;
        int 随机立绘 = UnityEngine.Random.Range(0, 限制数量);
        
        GameObject 角色 = Instantiate(当前立绘数据表[随机立绘], 列表项.transform.GetChild(1));
        列表项组件.角色 = 角色;
        角色.transform.localPosition = new Vector3(0f, 0f, 0f);
        角色.transform.localScale = new Vector3(1f, 1f, 1f);

        // Turns off gravity, velocity and simulation and disables the capsule collider, so the
        // preview character stays still inside the UI and touches nothing.
        Rigidbody2D 刚体 = 角色.GetComponent<Rigidbody2D>();
        if (刚体 != null)
        {
            刚体.gravityScale = 0f;
            刚体.linearVelocity = Vector2.zero;
            刚体.angularVelocity = 0f;
            刚体.bodyType = RigidbodyType2D.Kinematic;
            刚体.simulated = false;
        }

        CapsuleCollider2D 碰撞体 = 角色.GetComponent<CapsuleCollider2D>();
        if (碰撞体 != null)
        {
            碰撞体.isTrigger = true;
            碰撞体.enabled = false;
        }


        switch (序号)
        {
            case 0:
                新角色0 = 角色;
                break;
            case 1:
                新角色1 = 角色;
                break;
            case 2:
                新角色2 = 角色;
                break;
        }

        // The wait and no-behaviour flags, class and quality are set before 初始化属性; quality is 1
        // with a 90% chance, otherwise 2. The portrait index and class are written after that
        // call.
        character 角色属性 = 角色.GetComponent<character>();
        角色属性.等待唤醒 = true;
        角色属性.允许行为 = false;
        角色属性.角色职业 = 选中职业;
        if (UnityEngine.Random.Range(0f, 100f) < 90f)
        {
            角色属性.品质 = 1;
        }
        else
        {
            角色属性.品质 = 2;
        }
        角色属性.初始化属性();
        角色属性.立绘索引 = 随机立绘;
        角色属性.立绘职业 = 角色属性.角色职业;
        角色属性.立绘职业已设置 = true;
        GamePlay.Instance.显示角色属性(列表项.transform.GetChild(3).GetChild(1), 角色属性);

        TMPro.TextMeshProUGUI 名字文本 = 列表项.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
        
        string 品质颜色初值;
        // Wraps the name in a TMP color tag chosen by quality; any value outside 1–6 gets the same
        // color as 7.
        switch (角色属性.品质)
        {
            case 1:
                品质颜色初值 = "<color=#FFFFFF>" + 角色属性.Cname + "</color>";
                break;
            case 2:
                品质颜色初值 = "<color=#ADF354>" + 角色属性.Cname + "</color>";
                break;
            case 3:
                品质颜色初值 = "<color=#A0E2FF>" + 角色属性.Cname + "</color>";
                break;
            case 4:
                品质颜色初值 = "<color=#EEC9F9>" + 角色属性.Cname + "</color>";
                break;
            case 5:
                品质颜色初值 = "<color=#F5C24D>" + 角色属性.Cname + "</color>";
                break;
            case 6:
                品质颜色初值 = "<color=#FF6266>" + 角色属性.Cname + "</color>";
                break;
            case 7:
                品质颜色初值 = "<color=#FF00CF>" + 角色属性.Cname + "</color>";
                break;
            default:
                品质颜色初值 = "<color=#FF00CF>" + 角色属性.Cname + "</color>";
                break;
        }
        
        名字文本.text = 品质颜色初值;

        // Yields 0, 1 or 2. Each card gets a random normal attack when that list is non-empty; 1
        // adds a battle skill, 2 adds a passive, and 0 adds nothing more. Passive icons and names
        // come from the 被动技能 component instead of SkillBase.
        int 随机技能 = UnityEngine.Random.Range(0, 3);

        List<GameObject> 可选普攻 = 层级.Instance.技能管理器.获得技能表(选中职业, "普通攻击");
        List<GameObject> 可选被动 = 层级.Instance.技能管理器.获得技能表(选中职业, "被动技能");
        List<GameObject> 可选战技 = 层级.Instance.技能管理器.获得技能表(选中职业, "战技");
        if (可选普攻 != null && 可选普攻.Count > 0)
        {
            int 普攻索引 = UnityEngine.Random.Range(0, 可选普攻.Count);
            var 普攻预制 = 可选普攻[普攻索引];
            GameObject 技能UI = Instantiate(层级.Instance.新角色UI技能图标, 列表项.transform.GetChild(4));
            技能UI.transform.GetChild(0).GetComponent<Image>().sprite = 普攻预制.GetComponent<SkillBase>().icon;
            string 技能名称文本 = I2.Loc.LocalizationManager.GetTranslation("技能_" + 普攻预制.GetComponent<SkillBase>().技能名);
            技能UI.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 技能名称文本;
            技能UI.GetComponent<技能图标UI>().对应技能 = 普攻预制;
            列表项组件.普攻 = 普攻预制;
        }
        if (随机技能 == 1 && 可选战技 != null && 可选战技.Count > 0)
        {
            int 战技索引 = UnityEngine.Random.Range(0, 可选战技.Count);
            var 战技预制 = 可选战技[战技索引];
            GameObject 技能UI = Instantiate(层级.Instance.新角色UI技能图标, 列表项.transform.GetChild(4));
            技能UI.transform.GetChild(0).GetComponent<Image>().sprite = 战技预制.GetComponent<SkillBase>().icon;
            string 技能名称文本 = I2.Loc.LocalizationManager.GetTranslation("技能_" + 战技预制.GetComponent<SkillBase>().技能名);
            技能UI.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 技能名称文本;
            技能UI.GetComponent<技能图标UI>().对应技能 = 战技预制;
            列表项组件.战技 = 战技预制;
        }
        if (随机技能 == 2 && 可选被动 != null && 可选被动.Count > 0)
        {
            int 被动索引 = UnityEngine.Random.Range(0, 可选被动.Count);
            var 被动预制 = 可选被动[被动索引];
            GameObject 技能UI = Instantiate(层级.Instance.新角色UI技能图标, 列表项.transform.GetChild(4));
            技能UI.transform.GetChild(0).GetComponent<Image>().sprite = 被动预制.GetComponent<被动技能>().icon;
            string 技能名称文本 = I2.Loc.LocalizationManager.GetTranslation("技能_" + 被动预制.GetComponent<被动技能>().技能名字);
            技能UI.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = 技能名称文本;
            技能UI.GetComponent<技能图标UI>().对应技能 = 被动预制;
            列表项组件.被动 = 被动预制;
        }

        // The class label is looked up under "职业_" plus the enum name.
        string 职业文本 = I2.Loc.LocalizationManager.GetTranslation("职业_" + 选中职业.ToString());
        
        // In non-release builds, 炼金术士, 武僧 and 守墓人 cards show child 9 and get the 不可以购买材质 sprite
        // with the "测试_解锁" label, while the other classes get the selectable look. In release
        // builds these children keep the prefab's state.
        if (GamePlay.Instance.版本 != GamePlay.游戏版本.正式)
        {
            // 炼金术士 / 武僧 / 守墓人
            if (选中职业 == character.职业.炼金术士 || 选中职业 == character.职业.武僧 || 选中职业 == character.职业.守墓人)
            {
                列表项.transform.GetChild(9).gameObject.SetActive(true);
                列表项.transform.GetChild(6).GetComponent<Image>().sprite = 列表项.GetComponent<创建角色预制体>().不可以购买材质;
                列表项.transform.GetChild(6).GetChild(0).GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("测试_解锁");
            }
            else
            {
                列表项.transform.GetChild(9).gameObject.SetActive(false);
                列表项.transform.GetChild(6).GetComponent<Image>().sprite = 列表项.GetComponent<创建角色预制体>().可以购买材质;
                列表项.transform.GetChild(6).GetChild(0).GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("角色_选择");
            }
        }

        列表项.transform.GetChild(3).GetChild(3).GetComponent<TextMeshProUGUI>().text = 角色属性.maxhp.ToString();
        列表项.transform.GetChild(3).GetChild(4).GetComponent<TextMeshProUGUI>().text = 角色属性.maxmp.ToString();

        列表项.transform.GetChild(7).GetComponent<TextMeshProUGUI>().text = 职业文本;
        列表项.transform.GetChild(8).GetComponent<Image>().sprite = 层级.Instance.获取图标(选中职业);
        列表项.transform.GetChild(7).GetComponent<global::职业文本>().职业 = 选中职业;
    }
    /// <summary>
    /// For a new save, returns early unless the player layer has children or the current profile's
    /// 玩家区 is non-empty. It then destroys the cards, resets to page one, deactivates the title
    /// (which triggers OnDisable and stops the guard), refreshes the character frames, creates a
    /// 新手引导管理器 when none exists, and deactivates again.
    /// </summary>
    public void 关闭标题(bool 新存档, bool 跳过存档操作 = false)
    {
        // 防呆兜底：新建存档但没有角色数据时，禁止进入战斗场景。
        if (新存档)
        {
            bool 有走打斗区角色 = 层级.Instance != null &&
                 层级.Instance.玩家层 != null &&
                 层级.Instance.玩家层.childCount > 0;
            var 新存档档案 = (层级.Instance != null && 层级.Instance.存档 != null)
                ? 层级.Instance.存档.获取当前玩家存档类()
                : null;
            bool 有档案持久角色 = 层级.Instance != null &&
                 层级.Instance.存档 != null &&
                 新存档档案 != null &&
                 新存档档案.玩家区 != null &&
                 新存档档案.玩家区.Count > 0;
            if (!有走打斗区角色 && !有档案持久角色)
            {
                Debug.LogWarning("[标题] 检测到新建存档在未创建角色时尝试关闭标题，已拦截进入战斗场景。");
                return;
            }
        }

        // Destroying inside foreach works here because Destroy defers removal to the end of the
        // frame, so the children being enumerated do not change.
        if (层级.Instance.标题第二页容器.childCount > 0)
        {
            foreach (Transform child in 层级.Instance.标题第二页容器)
            {
                Destroy(child.gameObject);
            }
        }
        Click_返回第一页();
        gameObject.SetActive(false);
        
        // 刷新主界面角色框，使城镇入口条件生效
        if (层级.Instance != null && 层级.Instance.角色框父级 != null)
        {
            层级.Instance.角色框父级.显示并刷新();
        }

        if (新手引导管理器.Instance == null)
        {
            new GameObject("新手引导管理器").AddComponent<新手引导管理器>();
        }

        // 创角完成后显式关闭标题，避免标题遮罩残留拦截场景热键。
        gameObject.SetActive(false);
    }
}
