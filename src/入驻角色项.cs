/*
 * Drives one stationed-character slot in the building info panel: either an empty state or a
 * character's name, level, job and a live portrait copy. 显示角色 stores the character, clones either
 * a skin prefab loaded from Resources or a visible child layer of the character's scene object,
 * then sizes and positions the clone inside a frame and gives it a SortingGroup above the parent
 * canvas. 点击卸下佣兵 clears the character from new-style building slots (matched by ID or name string)
 * or from old-style 建筑项 fields, then saves, recalculates caps and clamps HP/MP. 打开选择角色 writes this
 * slot's index and character into 建筑信息UI before the picker is used.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class 入驻角色项 : MonoBehaviour
{
    public GameObject 有角色UI, 卸下按钮;
    public Transform 立绘容器;
    public TextMeshProUGUI 角色名字, 等级, 职业;
    public GameObject 无角色UI;
    public 建筑信息 建筑信息UI;
    public character 角色;
    /// <summary>
    /// Falls back when the lookup returns empty text or echoes the key back unchanged.
    /// </summary>
    private static string LOr(string key, string fallback)
    {
        string t = I2.Loc.LocalizationManager.GetTranslation(key);
        return (!string.IsNullOrEmpty(t) && t != key) ? t : fallback;
    }


    private void OnEnable()
    {
        刷新卸下按钮显隐();
    }

    private void 刷新卸下按钮显隐()
    {
        // The unload button is shown exactly when a character is held; every path that sets or
        // clears 角色 calls this.
        if (卸下按钮 != null) 卸下按钮.SetActive(角色 != null);
    }
    public void 显示角色(character 对应角色)
    {
        角色 = 对应角色;
        刷新卸下按钮显隐();

        有角色UI.SetActive(true);
        无角色UI.SetActive(false);

        角色名字.text = 对应角色.Cname;
        等级.text = $"Lv.{对应角色.level}";
        // Builds a key such as "职业_" followed by the job enum's name; the enum's own text is shown
        // if no translation exists.
        职业.text = LOr("职业_" + 对应角色.角色职业, 对应角色.角色职业.ToString());
        // 清除旧立绘
        if (立绘容器.childCount > 0)
        {
            // Only the first child is removed, and Destroy takes effect at the end of the frame,
            // so the old portrait is still a child while the new frame is created.
            Destroy(立绘容器.GetChild(0).gameObject);
        }

        对应角色.改变颜色(character.角色颜色.普通);
        
        bool 使用幻化特效 = false;
        Vector3 立绘源缩放 = Vector3.one;
        GameObject 新立绘 = null;

        GameObject 立绘框 = 幻化UI立绘工具.创建立绘容器(立绘容器, "");

        // First choice is a skin prefab loaded from 当前幻化资源路径; the skin layout is applied only if
        // that load succeeds.
        if (对应角色.使用幻化 && !string.IsNullOrEmpty(对应角色.当前幻化资源路径))
        {
            GameObject 幻化预制体 = Resources.Load<GameObject>(对应角色.当前幻化资源路径);
            if (幻化预制体 != null)
            {
                新立绘 = Instantiate(幻化预制体, 立绘框.transform);
                立绘源缩放 = 幻化预制体.transform.localScale;
                使用幻化特效 = true;
            }
        }

        // Otherwise a visible layer of the character's scene object is cloned, and the skin layout
        // is used only when that layer is the __幻化外观层 child.
        if (新立绘 == null)
        {
            Transform 幻化Root = 获取可见立绘源();
            if (对应角色.使用幻化 && 幻化Root == 对应角色.transform.Find("__幻化外观层"))
            {
                使用幻化特效 = true;
            }
            新立绘 = Instantiate(幻化Root.gameObject, 立绘框.transform);
            立绘源缩放 = 幻化Root.localScale;
        }
        UI立绘特效清理工具.处理为UI立绘(新立绘);
        新立绘.SetActive(true);
        新立绘.transform.localRotation = Quaternion.identity;

        // Renderers are re-enabled including inactive ones, since the clone copies whatever
        // enabled state its source had.
        SpriteRenderer[] 子立绘数组 = 新立绘.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < 子立绘数组.Length; i++)
        {
            if (子立绘数组[i] != null)
            {
                子立绘数组[i].enabled = true;
            }
        }

        var 动画组件 = 新立绘.GetComponent<Animator>();
        if (动画组件 != null)
        {
            动画组件.enabled = true;
            // Skin animators and normal ones use different state names; playback restarts at time
            // 0 on layer 0.
            动画组件.Play(使用幻化特效 ? "闲置" : "IDLE", 0, 0f);
        }

        // Worked values: skins get 30 × 0.2 = 6 as Y offset, normal portraits 50 × -0.35 = -17.5.
        float 基准倍率 = 使用幻化特效 ? 30f : 50f;
        float 位置修正系数 = 使用幻化特效 ? 0.2f : -0.35f;
        float Y轴偏移 = 基准倍率 * 位置修正系数;
        Vector3 立绘框位置 = new Vector3(0f, Y轴偏移, 0f);
        Vector3 缩放 = 计算UI立绘缩放(立绘源缩放, 基准倍率);

        if (使用幻化特效)
        {
            float 额外缩放 = 1f;
            Vector3 偏移 = Vector3.zero;
            幻化皮肤偏移 皮肤偏移 = 新立绘.GetComponent<幻化皮肤偏移>();
            if (皮肤偏移 != null)
            {
                // Component values win over 尝试获取配置; the extra scale is floored at 0.01 so the
                // portrait never collapses to zero.
                额外缩放 = Mathf.Max(0.01f, 皮肤偏移.UI立绘缩放);
                偏移 = 皮肤偏移.UI立绘偏移;
            }
            else
            {
                幻化UI立绘工具.尝试获取配置(对应角色, out 额外缩放, out 偏移);
            }
            // Skin portraits are mirrored horizontally on top of the sign already taken from the
            // source scale.
            缩放.x = -缩放.x;
            
            缩放 = 缩放 * 额外缩放;
            // X and Y offsets are in units of 基准倍率 while Z is used raw: an offset of (0.1, -0.2,
            // 0) adds (3, -6, 0), moving (0, 6, 0) to (3, 0, 0).
            立绘框位置 += new Vector3(偏移.x * 基准倍率, 偏移.y * 基准倍率, 偏移.z);
        }

        立绘框.transform.localScale = 缩放;
        立绘框.transform.localPosition = 立绘框位置;

        // The frame carries all scale and position, so the clone itself is reset to identity local
        // scale and zero position.
        新立绘.transform.localScale = Vector3.one;
        新立绘.transform.localPosition = Vector3.zero;

        配置UI立绘排序(新立绘);
    }
    
    /// <summary>
    /// Order of choice: the __幻化外观层 child when a skin is active, then the first active child with
    /// any SpriteRenderer below it, then the first child, then the root.
    /// </summary>
    private Transform 获取可见立绘源()
    {
        if (角色 == null || 角色.transform == null)
        {
            return null;
        }

        if (角色.使用幻化)
        {
            Transform 幻化外观层 = 角色.transform.Find("__幻化外观层");
            if (幻化外观层 != null)
            {
                return 幻化外观层;
            }
        }

        Transform 备用父节点 = null;
        for (int 序号 = 0; 序号 < 角色.transform.childCount; 序号++)
        {
            Transform 候选层 = 角色.transform.GetChild(序号);
            if (候选层 == null)
            {
                continue;
            }

            if (备用父节点 == null)
            {
                备用父节点 = 候选层;
            }

            // GetComponentsInChildren with true also counts renderers on inactive descendants.
            if (候选层.gameObject.activeSelf && 候选层.GetComponentsInChildren<SpriteRenderer>(true).Length > 0)
            {
                return 候选层;
            }
        }

        return 备用父节点 != null ? 备用父节点 : 角色.transform;
    }
    
    /// <summary>
    /// 配置UI立绘排序
    /// EN: Configure the UI Portrait sort
    /// </summary>
    /// <param name="立绘对象">须查看的立绘对象</param>
    private void 配置UI立绘排序(GameObject 立绘对象)
    {
        if (立绘对象 == null) return;
        
        var sortingGroup = 立绘对象.GetComponent<UnityEngine.Rendering.SortingGroup>();
        if (sortingGroup == null)
        {
            sortingGroup = 立绘对象.AddComponent<UnityEngine.Rendering.SortingGroup>();
        }
        
        var canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            sortingGroup.sortingLayerID = canvas.sortingLayerID;
            // One above the canvas order on the same layer, so the sprite portrait draws over that
            // canvas's UI; with no canvas, 1000 is used.
            sortingGroup.sortingOrder = canvas.sortingOrder + 1;
        }
        else
        {
            sortingGroup.sortingOrder = 1000;
        }
    }

    /// <summary>
    /// 计算UI立绘缩放
    /// EN: Calculate the UI Portrait Scale
    /// </summary>
    private static Vector3 计算UI立绘缩放(Vector3 源缩放, float 基准倍率)
    {
        // Invalid means any NaN or infinite axis, or all three axes within 0.0001 of zero; then a
        // uniform positive scale is used.
        bool 缩放无效 = float.IsNaN(源缩放.x) || float.IsNaN(源缩放.y) || float.IsNaN(源缩放.z)
                     || float.IsInfinity(源缩放.x) || float.IsInfinity(源缩放.y) || float.IsInfinity(源缩放.z)
                     || (Mathf.Abs(源缩放.x) < 0.0001f && Mathf.Abs(源缩放.y) < 0.0001f && Mathf.Abs(源缩放.z) < 0.0001f);
        if (缩放无效)
        {
            return Vector3.one * 基准倍率;
        }

        // Only the sign of each source axis is kept: source (-2, 0.5, 1) with 基准倍率 50 gives (-50,
        // 50, 50).
        return new Vector3(
            源缩放.x < 0f ? -基准倍率 : 基准倍率,
            源缩放.y < 0f ? -基准倍率 : 基准倍率,
            源缩放.z < 0f ? -基准倍率 : 基准倍率);
    }
    public void 隐藏角色()
    {
        角色 = null;
        刷新卸下按钮显隐();

        有角色UI.SetActive(false);
        无角色UI.SetActive(true);
    }

    public void 点击卸下佣兵()
    {
        if (角色 == null)
        {
            刷新卸下按钮显隐();
            return;
        }
        character 被卸下佣兵 = 角色;
        声音.Instance?.播放UI按钮();

        // A set 当前建筑槽 selects the new slot system; otherwise the old building fields are cleared.
        if (建筑信息UI != null && 建筑信息UI.当前建筑槽 != null)
        {
            从新版建筑槽卸下(被卸下佣兵);
            建筑信息UI.刷新建筑信息_新版(建筑信息UI.当前建筑槽);
        }
        else
        {
            从旧版建筑卸下(被卸下佣兵);
            建筑信息UI?.刷新建筑信息();
        }
        
        // Saving and reapplying building buffs happen after the character was removed, so the
        // saved data no longer holds the assignment.
        if (家园系统.家园管理器.Instance != null)
        {
            家园系统.家园管理器.Instance.保存存档();
            家园系统.家园管理器.Instance.应用建筑增益到资源();
        }

        if (被卸下佣兵 != null)
        {
            被卸下佣兵.刷新被动和装备属性();
            // Stats are refreshed first because the maxima can drop; then HP/MP are clamped, e.g.
            // 120 HP with max 100 becomes 100, and -5 becomes 0.
            被卸下佣兵.true_hp = Math.Max(0, Math.Min(被卸下佣兵.true_hp, 被卸下佣兵.true_maxHP));
            被卸下佣兵.true_mp = Math.Max(0, Math.Min(被卸下佣兵.true_mp, 被卸下佣兵.true_maxMP));
        }

        // 卸下立即重算情绪价值上限
        if (建筑信息UI != null && 建筑信息UI.家园UI != null)
        {
            建筑信息UI.家园UI.计算情绪价值上限();
        }

        if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
        {
            GamePlay.Instance.资源.刷新资源();
        }
    }

    private void 从旧版建筑卸下(character 目标角色)
    {
        if (目标角色 == null) return;

        建筑项 旧入驻建筑 = 目标角色.正在入驻;
        if (旧入驻建筑 == null) return;

        // 入驻序号 1 to 4 maps to 入住角色1 to 入住角色4; a field is cleared only if it still points at this
        // character.
        switch (目标角色.入驻序号)
        {
            case 1:
                if (旧入驻建筑.入住角色1 == 目标角色) 旧入驻建筑.入住角色1 = null;
                break;
            case 2:
                if (旧入驻建筑.入住角色2 == 目标角色) 旧入驻建筑.入住角色2 = null;
                break;
            case 3:
                if (旧入驻建筑.入住角色3 == 目标角色) 旧入驻建筑.入住角色3 = null;
                break;
            case 4:
                if (旧入驻建筑.入住角色4 == 目标角色) 旧入驻建筑.入住角色4 = null;
                break;
            default:
                // For any other number the slot is inferred from this item's position in the panel
                // (0 to 3); -1 matches no branch.
                int 槽位 = 建筑信息UI != null ? 建筑信息UI.获取槽位序号(this) : -1;
                if (槽位 == 0 && 旧入驻建筑.入住角色1 == 目标角色) 旧入驻建筑.入住角色1 = null;
                else if (槽位 == 1 && 旧入驻建筑.入住角色2 == 目标角色) 旧入驻建筑.入住角色2 = null;
                else if (槽位 == 2 && 旧入驻建筑.入住角色3 == 目标角色) 旧入驻建筑.入住角色3 = null;
                else if (槽位 == 3 && 旧入驻建筑.入住角色4 == 目标角色) 旧入驻建筑.入住角色4 = null;
                break;
        }

        // The character's link and number are reset even when no building field matched.
        目标角色.正在入驻 = null;
        目标角色.入驻序号 = -1;
    }

    private void 从新版建筑槽卸下(character 目标角色)
    {
        if (目标角色 == null || 家园系统.家园管理器.Instance == null) return;

        List<家园系统.建筑槽> 所有槽 = 家园系统.家园管理器.Instance.获取所有建筑槽();
        if (所有槽 == null) return;

        // Every slot in every building is scanned, so all entries naming this character by ID or
        // GameObject name are cleared.
        string 目标角色ID = 目标角色.角色ID.ToString();
        foreach (家园系统.建筑槽 槽 in 所有槽)
        {
            if (槽 == null || 槽.入驻角色 == null) continue;
            for (int i = 0; i < 槽.入驻角色.Length; i++)
            {
                if (string.IsNullOrEmpty(槽.入驻角色[i])) continue;
                if (槽.入驻角色[i] == 目标角色ID || 槽.入驻角色[i] == 目标角色.name)
                {
                    槽.入驻角色[i] = null;
                }
            }
        }

        目标角色.正在入驻 = null;
        目标角色.入驻序号 = -1;
    }

    public void 打开选择角色()
    {
        建筑信息UI.当前页索引 = 0;
        建筑信息UI.选择角色ui.SetActive(true);
        // Tweens the panel's first child to anchored Y 240 over 0.2 seconds while the picker
        // opens.
        建筑信息UI.transform.GetChild(0).GetComponent<RectTransform>().DOAnchorPosY(240, 0.2f);
        建筑信息UI.刷新选择角色();
        建筑信息UI.当前选择入驻角色项 = this;
        建筑信息UI.当前选择角色索引 = 建筑信息UI.获取槽位序号(this);
        if (建筑信息UI.当前选择角色索引 < 0)
        {
            // If the panel cannot find this item, the sibling index is used, clamped to 0..3.
            建筑信息UI.当前选择角色索引 = Mathf.Clamp(transform.GetSiblingIndex(), 0, 3);
        }

        if (建筑信息UI.当前建筑槽 != null)
        {
            建筑信息UI.当前选择建筑 = null;
            if (角色 != null)
            {
                建筑信息UI.当前入驻角色项_角色 = 角色;
                // 入驻序号 is stored 1-based: slot index 0 becomes 1, which is the numbering the
                // old-style unload switch reads.
                角色.入驻序号 = 建筑信息UI.当前选择角色索引 + 1;
            }
            else
            {
                建筑信息UI.当前入驻角色项_角色 = null;
            }
            // In the new slot system the building link on the character is not set here.
            return;
        }

        // The old system takes the building from 建筑容器 at the position stored in 家园UI.选择建筑索引.
        建筑信息UI.当前选择建筑 = 建筑信息UI.家园UI.建筑容器.GetChild(建筑信息UI.家园UI.选择建筑索引)
            .GetComponent<建筑项>();
        if (角色 != null)
        {
            建筑信息UI.当前入驻角色项_角色 = 角色;
            角色.入驻序号 = 建筑信息UI.当前选择角色索引 + 1;
            角色.正在入驻 = 建筑信息UI.当前选择建筑;
        }
        else
        {
            建筑信息UI.当前入驻角色项_角色 = null;
        }
    }
}
