/*
 * Represents one node of the talent tree UI, bound to a 天赋 through 对应天赋. 刷新 resolves the node's
 * icon, searching skill icons for skill-bonus talents with static caches shared by all nodes. It
 * also decides, from the current character, level, remaining points and TalentGraphRuntime unlock
 * state, whether the learn button appears, and tints or grays the icon and background. 鼠标进入 and
 * 鼠标离开 show and hide the manager's shared tooltip. 学习天赋 repeats the checks against live data,
 * writes the new point count into the character's 天赋 list at the node's graph index, then
 * refreshes stats and UI, saves, and notifies achievements, tutorial and effects.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 天赋项 : MonoBehaviour
{
    [Header("UI组件引用")]
    public Image icon;
    public TextMeshProUGUI 当前点数;
    public GameObject 学习按钮;

    [Header("数据引用")]
    public 天赋 对应天赋;

    [Header("节点连线锚点")]
    public LineAnchor 锚点; // 预留给图谱连线用

    /// <summary>
    /// Static, so any icon found is shared by every node. Entries are keyed by whichever name
    /// string matched, and a stored sprite that has become null is searched for again.
    /// </summary>
    private static Dictionary<string, Sprite> 技能图标缓存 = new Dictionary<string, Sprite>();
    /// <summary>
    /// Names that once found nothing are skipped by 刷新 on every later refresh, even for another
    /// character.
    /// </summary>
    private static HashSet<string> 搜索失败记录 = new HashSet<string>();

    // ==================================================================
    // 1. 核心刷新逻辑
    // ==================================================================
    public void 刷新()
    {
        // Returning here leaves the icon, point text and button as they were.
        if (对应天赋 == null) return;

        var mgr = 天赋管理器.Instance;
        天赋UI ui = mgr != null ? mgr.天赋UI : null;
        character chara = ui != null ? ui.当前角色 : null;

        Sprite icoToShow = (对应天赋 != null) ? 对应天赋.图标 : null;

        // 尝试为技能类型天赋自动查找技能图标（优先使用 对应技能名，然后退回到 标题本地化Key 或 翻译后的标题）
        if (对应天赋 != null && 对应天赋.类型 == 天赋.天赋类型.技能加成)
        {
            // Candidates are tried in order: skill name, raw title key, then translated title. The
            // first one that yields a sprite wins.
            string[] candidates = new string[] {
                对应天赋.对应技能名,
                对应天赋.标题本地化Key,
                I2.Loc.LocalizationManager.GetTranslation(对应天赋.标题本地化Key)
            };

            foreach (var c in candidates)
            {
                if (string.IsNullOrEmpty(c)) continue;
                if (搜索失败记录.Contains(c)) continue;

                var found = 获取技能图标(chara, c);
                if (found != null)
                {
                    icoToShow = found;
                    break;
                }
            }
        }

        // When no sprite is found, the icon keeps its current sprite instead of being cleared.
        if (icoToShow != null) icon.sprite = icoToShow;

        if (icon.sprite != null && icon.sprite.texture != null)
        {
            // filterMode is a texture setting, so this changes every sprite drawn from the same
            // texture.
            icon.sprite.texture.filterMode = FilterMode.Point;
        }

        // Shows points as current/max, for example "2/5".
        当前点数.text = $"{对应天赋.当前点数}/{对应天赋.最大点数}";
        // 仅允许自家角色学习（队伍=0）
        bool canLearn = 对应天赋 != null &&
                    对应天赋.当前点数 < 对应天赋.最大点数 &&
                        chara != null &&
                    chara.角色队伍 == character.队伍.玩家 &&
                    chara.level >= 对应天赋.等级要求 &&
                    ui.剩余天赋点 >= 对应天赋.获取下一次升级消耗();

        // ---------- 基于 TalentGraph 的解锁判定 ----------
        int idxCheck = -1;
        // The graph index comes from TalentNodeClick, then the name lookup in ActiveIndex, then
        // the sibling position. 学习天赋 resolves it in the same order, so the node checked for unlock
        // is the one it writes.
        var clickCheck = GetComponent<TalentNodeClick>();
        if (clickCheck != null) idxCheck = clickCheck.index;
        if (idxCheck < 0 && 对应天赋 != null && !string.IsNullOrEmpty(对应天赋.天赋名称) && TalentGraphRuntime.ActiveIndex.TryGetValue(对应天赋.天赋名称, out var gi)) idxCheck = gi;
        if (idxCheck < 0) idxCheck = transform.GetSiblingIndex();
        bool unlocked = TalentGraphRuntime.IsIndexUnlocked(chara != null ? chara.天赋 : null, idxCheck);

        // ---------- 学习按钮显示逻辑 ----------
        bool isMaxed = 对应天赋 != null && 对应天赋.当前点数 >= 对应天赋.最大点数;
        // The button appears only when the node can take a point now and the graph has it
        // unlocked.
        学习按钮.SetActive(!isMaxed && canLearn && unlocked);

        // ---------- 视觉效果逻辑 ----------
        Image bgImg = GetComponent<Image>();

        // showColor marks nodes that can take another point right now.
        bool showColor = (canLearn && unlocked);
        // A node counts as learned once it has at least one point.
        bool isLearned = 对应天赋 != null && 对应天赋.当前点数 > 0;
        // 纯工具类天赋（禅定 Meditation）：无点数但在 GraphDef 中被解锁时，显示原色而非灰化
        bool isMeditation = 对应天赋 != null && !string.IsNullOrEmpty(对应天赋.天赋名称) && 对应天赋.天赋名称.Contains("_meditation");

        // 1) 图标图片：已学习时显示原色，可学习时按环级使用图标材质，否则灰化
        if (icon != null)
        {
            if (isLearned)
            {
                icon.color = Color.white;
                if (showColor && mgr != null)
                {
                    if (mgr.图标材质 != null && mgr.图标材质.Count > 0)
                    {
                        // The ring level picks the material and is clamped: with three materials,
                        // 环级 5 uses index 2 and a negative value uses index 0.
                        int mi = Mathf.Clamp(对应天赋.环级, 0, mgr.图标材质.Count - 1);
                        icon.material = mgr.图标材质[mi];
                    }
                    else
                    {
                        icon.material = null;
                    }
                }
                else
                {
                    // Learned nodes that cannot take another point keep the default material in
                    // full color.
                    icon.material = null;
                }
            }
            else if (isMeditation && unlocked)
            {
                icon.material = null;
                icon.color = Color.white;
            }
            else
            {
                // 优先使用管理器的灰色材质（若已创建）
                if (ui != null && ui.灰色材质 != null)
                    icon.material = ui.灰色材质;
                else
                    icon.color = new Color(0.7f, 0.7f, 0.7f, 1f);
            }
        }

        // 2) 节点背景图（基础图标）同样处理
        if (bgImg != null)
        {
            // The background follows the same learned, meditation and gray rules as the icon, but
            // never gets a ring material.
            if (isLearned)
            {
                bgImg.color = Color.white;
                bgImg.material = null;
            }
            else if (isMeditation && unlocked)
            {
                bgImg.material = null;
                bgImg.color = Color.white;
            }
            else
            {
                if (ui != null && ui.灰色材质 != null)
                    bgImg.material = ui.灰色材质;
                else
                    bgImg.color = new Color(0.7f, 0.7f, 0.7f, 1f);
            }
        }

        // 调用节点视觉增强（光环和SpotLight）
        if (TalentVFXManager.Instance != null && 对应天赋 != null)
        {
            // Talent names containing keystone get the stronger glow.
            bool highCircle = !string.IsNullOrEmpty(对应天赋.天赋名称) && 对应天赋.天赋名称.Contains("keystone");
            TalentVFXManager.Instance.ApplyNodeGlow(gameObject, 对应天赋.当前点数, 对应天赋.最大点数, highCircle);
        }

        // 3) 绑定学习按钮点击
        var btn = 学习按钮 ? 学习按钮.GetComponent<Button>() : null;
        // Only nodes without a TalentNodeClick get this binding. Listeners are cleared first, so
        // repeated 刷新 calls leave a single handler.
        if (btn != null && GetComponent<TalentNodeClick>() == null)
        {
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => 学习天赋());
        }
    }

    /// <summary>
    /// Searches the character's four equipped skills, then the skill manager's lists for the
    /// character's class, then every class. It caches any hit by name and records a miss when all
    /// fail.
    /// </summary>
    private Sprite 获取技能图标(character 角色, string 技能名)
    {
        if (string.IsNullOrEmpty(技能名)) return null;
        if (技能图标缓存.TryGetValue(技能名, out Sprite cached) && cached != null) return cached;

        // Exceptions during the equipped-skill check are swallowed, and the search continues with
        // the manager lists.
        try
        {
            if (角色 != null)
            {
                if (角色.普攻 != null && 角色.普攻.技能名 == 技能名 && 角色.普攻.icon != null) { 技能图标缓存[技能名] = 角色.普攻.icon; return 角色.普攻.icon; }
                if (角色.战技 != null && 角色.战技.技能名 == 技能名 && 角色.战技.icon != null) { 技能图标缓存[技能名] = 角色.战技.icon; return 角色.战技.icon; }
                if (角色.终结技 != null && 角色.终结技.技能名 == 技能名 && 角色.终结技.icon != null) { 技能图标缓存[技能名] = 角色.终结技.icon; return 角色.终结技.icon; }
                if (角色.被动技能 != null && 角色.被动技能.技能名字 == 技能名 && 角色.被动技能.icon != null) { 技能图标缓存[技能名] = 角色.被动技能.icon; return 角色.被动技能.icon; }
            }
        }
        catch (Exception) { }

        // Without 层级 or its skill manager, the search ends as a recorded miss.
        var skillMgr = 层级.Instance != null ? 层级.Instance.技能管理器 : null;
        if (skillMgr != null)
        {
            string[] groups = { "普通攻击", "战技", "终结技", "被动技能" };
            foreach (var g in groups)
            {
                // Class-specific lists are skipped when no character is given; the all-class loop
                // below still runs.
                var list = (角色 != null) ? skillMgr.获得技能表(角色.角色职业, g) : null;
                if (list == null) continue;
                for (int i = 0; i < list.Count; i++)
                {
                    var go = list[i]; if (go == null) continue;
                    var sb = go.GetComponent<SkillBase>();
                    // Active skills match on 技能名 and passive skills on 技能名字.
                    if (sb != null && sb.技能名 == 技能名 && sb.icon != null) { 技能图标缓存[技能名] = sb.icon; return sb.icon; }
                    var ps = go.GetComponent<被动技能>();
                    if (ps != null && ps.技能名字 == 技能名 && ps.icon != null) { 技能图标缓存[技能名] = ps.icon; return ps.icon; }
                }
            }

            foreach (character.职业 prof in Enum.GetValues(typeof(character.职业)))
            {
                foreach (var g in groups)
                {
                    var list = skillMgr.获得技能表(prof, g);
                    if (list == null) continue;
                    for (int i = 0; i < list.Count; i++)
                    {
                        var go = list[i]; if (go == null) continue;
                        var sb = go.GetComponent<SkillBase>();
                        if (sb != null && sb.技能名 == 技能名 && sb.icon != null) { 技能图标缓存[技能名] = sb.icon; return sb.icon; }
                        var ps = go.GetComponent<被动技能>();
                        if (ps != null && ps.技能名字 == 技能名 && ps.icon != null) { 技能图标缓存[技能名] = ps.icon; return ps.icon; }
                    }
                }
            }
        }

        if (!搜索失败记录.Contains(技能名)) 搜索失败记录.Add(技能名);
        return null;
    }

    /// <summary>
    /// Needs the manager, its tooltip and a bound talent; otherwise hovering does nothing.
    /// </summary>
    public void 鼠标进入()
    {
        var mgr = 天赋管理器.Instance;
        if (mgr == null || mgr.天赋提示框 == null || 对应天赋 == null) return;

        mgr.天赋提示框.gameObject.SetActive(true);
        var tip = mgr.天赋提示框.GetComponent<天赋提示框>();
        if (tip != null)
        {
            tip.刷新显示(对应天赋);
        }

        if (TalentUIAnimator.Instance != null)
            TalentUIAnimator.Instance.播放悬停进入动画(gameObject);
    }

    /// <summary>
    /// Hiding does not depend on 对应天赋, so leaving closes the tooltip whenever the manager has one.
    /// </summary>
    public void 鼠标离开()
    {
        var mgr = 天赋管理器.Instance;
        if (mgr != null && mgr.天赋提示框 != null)
        {
            mgr.天赋提示框.gameObject.SetActive(false);
        }

        if (TalentUIAnimator.Instance != null)
            TalentUIAnimator.Instance.播放悬停退出动画(gameObject);
    }

    /// <summary>
    /// 学习当前天赋，解锁状态由 TalentGraphRuntime 验证
    /// </summary>
    public void 学习天赋()
    {
        var mgr = 天赋管理器.Instance;
        var ui = mgr != null ? mgr.天赋UI : null;
        var chara = ui != null ? ui.当前角色 : null;

        // The checks from 刷新 are repeated here because state may have changed since the button was
        // shown.
        if (对应天赋 == null || ui == null || chara == null) return;

        if (chara.角色队伍 != character.队伍.玩家) return;
        if (对应天赋.当前点数 >= 对应天赋.最大点数) return;
        if (chara.level < 对应天赋.等级要求) return;

        // Remaining points are recomputed and stored back on the UI before being compared with the
        // next cost.
        int 实时剩余点数 = ui.计算实时剩余天赋点();
        ui.剩余天赋点 = 实时剩余点数;
        if (实时剩余点数 < 对应天赋.获取下一次升级消耗()) return;

        var talentList = mgr.获取职业最终天赋(chara.角色职业);
        if (talentList == null || talentList.Count == 0) return;

        int idx = -1;
        var click = GetComponent<TalentNodeClick>();
        if (click != null) idx = click.index;
        if (idx < 0 && 对应天赋 != null && !string.IsNullOrEmpty(对应天赋.天赋名称) && TalentGraphRuntime.ActiveIndex.TryGetValue(对应天赋.天赋名称, out var tiGraph)) idx = tiGraph;
        if (idx < 0) idx = transform.GetSiblingIndex();

        // The node index must fall inside this class's final talent list and be unlocked in the
        // graph.
        if (idx < 0 || idx >= talentList.Count) return;
        if (!TalentGraphRuntime.IsIndexUnlocked(chara != null ? chara.天赋 : null, idx)) return;

        if (chara.天赋 == null) chara.天赋 = new List<int>();
        // The list is padded with zeros up to the talent count: 3 entries against 5 talents
        // appends two, so index 4 can be written.
        if (chara.天赋.Count < talentList.Count)
        {
            int diff = talentList.Count - chara.天赋.Count;
            for (int k = 0; k < diff; k++) chara.天赋.Add(0);
        }

        对应天赋.当前点数 = Mathf.Min(对应天赋.当前点数 + 1, 对应天赋.最大点数);
        // The list stores the absolute point count for each node, not an increment.
        chara.天赋[idx] = 对应天赋.当前点数;

        // Failures in the stat refresh are swallowed, so the UI refresh and save below still run.
        try
        {
            chara.刷新被动和装备属性();
            if (层级.Instance != null && 层级.Instance.单独角色属性框 != null)
            {
                层级.Instance.单独角色属性框.刷新();
            }
        }
        catch (Exception) { }

        ui.刷新(false);

        if (mgr.天赋提示框 != null && mgr.天赋提示框.gameObject.activeSelf)
        {
            mgr.天赋提示框.GetComponent<天赋提示框>().刷新显示(对应天赋);
        }

        if (层级.Instance != null && 层级.Instance.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }

        // 学完一个天赋（解锁新演化节点）→ 请求立即评估「千般变化」等天赋成就
        try { Steam成就管理器.请求立即评估成就(); } catch { /* singleton 不存在 */ }

        // 教程：触发天赋觉醒完成 + 通知学习天赋数量
        try
        {
            新手引导管理器.Instance?.天赋觉醒完成();
            // Counts nodes that have any points: [2, 0, 1] gives 2.
            int totalLearned = chara.天赋 != null
                ? chara.天赋.FindAll(x => x > 0).Count
                : 0;
            新手引导管理器.Instance?.通知天赋节点变化(totalLearned);
        }
        catch { }

        // Graph edges are refreshed only from the learn animation's completion callback.
        if (TalentUIAnimator.Instance != null)
            TalentUIAnimator.Instance.播放学习动画(gameObject, () =>
            {
                if (ui != null && ui.runtime != null)
                {
                    ui.runtime.RefreshEdges();
                }
            });

        // The burst effect starts right away, alongside the learn animation.
        if (TalentVFXManager.Instance != null)
            TalentVFXManager.Instance.PlayLearnBurst(gameObject);
    }
}
