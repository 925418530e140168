/*
 * Runs a three-step pick screen for a class change or a rebirth. It shows three random portraits
 * for the target class `zy`, then three basic-attack candidates, then three 战技 or passive
 * candidates, and 选择立绘1/2/3 route each click by 当前阶段. A portrait pick takes one of two paths: it
 * builds a new character from the portrait prefab, copies progress, raises stats and moves
 * equipment, or, when 保持原形象 is set, it rewrites the existing character in place from a temporary
 * template. The final skill pick either keeps the original or destroys it in favour of the new
 * object, places the survivor, and clears the saved 原始角色 fields and mode flags. 刷新立绘 must run
 * before 开始转职, which reads 立绘序号1..3. 刷新随机普攻 or 刷新随机战技 must fill `jnb` before 选择技能 indexes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Holds the scene references for the pick screen and the state carried across the three phases.
/// That state is the picked indices, the receiving character 对应角色 and the saved original-character
/// data.
/// </summary>
public class 选择角色立绘 : MonoBehaviour
{
    /// <summary>
    /// Indices into the list from 返还角色表, filled by 刷新立绘. 开始转职 reads them again to instantiate the
    /// full prefab and stores the chosen one in 立绘索引.
    /// </summary>
    public int 立绘序号1;
    public int 立绘序号2;
    public int 立绘序号3;
    /// <summary>
    /// Containers for the preview copies; 刷新立绘 destroys their children before adding a new copy.
    /// </summary>
    public Transform 立绘层级1;
    public Transform 立绘层级2;
    public Transform 立绘层级3;
    /// <summary>
    /// Candidate skill images; 刷新单技能项目 writes child 0's text with the description and child 1's
    /// text with the localized name.
    /// </summary>
    public Image 技能层级1;
    public Image 技能层级2;
    public Image 技能层级3;
    public 角色表 角色表;
    /// <summary>
    /// Supplies the two class options (职业1/职业2, picked by 选择的转职1). It is shown or hidden by
    /// 同步流程宿主界面显示, and its 完成转职 is called on the final pick.
    /// </summary>
    public 转职UI 提示转职UI;
    /// <summary>
    /// 刷新随机普攻 moves the phase to 选择普攻 and 刷新随机战技 moves it to 选择战技. The three click handlers
    /// dispatch on it.
    /// </summary>
    public enum 阶段
    {
        选择立绘,
        选择普攻,
        选择战技
    }
    /// <summary>
    /// Target class; selects the portrait table, the portrait maximum and the skill lists passed to
    /// 技能表.获得技能表.
    /// </summary>
    public character.职业 zy;
    public 阶段 当前阶段;
    public 技能层级表 技能表;
    /// <summary>
    /// Current three skill candidates; 选择技能 picks entry 序号-1, so index 1..3 maps to 0..2.
    /// </summary>
    public List<GameObject> jnb;
    /// <summary>
    /// The character that receives picked skills: a fresh instance on the normal path, or the
    /// original character's GameObject on the keep-look path.
    /// </summary>
    public GameObject 对应角色;
    public List<仓库格子> 格子合集;
    public 背包管理 背包;
    public GameObject 文字提示;
    
    // 保存原始角色信息
    private Transform 原始角色父级;
    private 角色状态 原始角色状态;
    private character 原始角色引用;
    private character.职业 原始角色职业;
    
    // 保存是否保持原角色形象的选项
    public bool 保持原形象 = false;
    // 保存是否继承原属性的选项
    public bool 继承原属性 = false;
    // 转生模式（新系统）
    public bool 转生模式 = false;
    public int 转生目标品质 = 0;
    public int 转生目标次数 = 0;

    /// <summary>
    /// 先清空再随机 0..最大值-1，刷新三个候选立绘。
    /// </summary>
    public void 刷新立绘()
    {
        // Portrait containers are shown and skill images hidden, because the same screen is reused
        // for all three phases.
        文字提示.SetActive(true);
        立绘层级1.gameObject.SetActive(true);
        立绘层级2.gameObject.SetActive(true);
        立绘层级3.gameObject.SetActive(true);
        技能层级1.gameObject.SetActive(false);
        技能层级2.gameObject.SetActive(false);
        技能层级3.gameObject.SetActive(false);

        // Outside rebirth mode the class comes from the option chosen in 提示转职UI; in rebirth mode,
        // or with no 提示转职UI, `zy` keeps its current value.
        if (!转生模式&&提示转职UI != null&&提示转职UI.选择的转职1==true)
        {
            zy = 提示转职UI.职业1;
        }
        else if (!转生模式&&提示转职UI != null)
        {
            zy = 提示转职UI.职业2;
        }

        List<GameObject> 立绘组 = 返还角色表();
        if (立绘组 == null || 立绘组.Count == 0)
        {
            Debug.LogError($"[转生/转职] 职业 {zy} 没有可用立绘，无法继续。");
            return;
        }

        // The configured maximum is clamped to the list length so every drawn index is valid.
        // Example: maximum 12 with 8 prefabs gives 8, so indices fall in 0..7.
        int 立绘总数 = Mathf.Clamp(获取立绘最大值(), 1, 立绘组.Count);
        // Three draws without repeats when at least three portraits exist. With only 2, the third
        // slot repeats the last drawn index.
        var 安全立绘序号 = 生成安全立绘候选索引(立绘总数, 3);
        立绘序号1 = 安全立绘序号[0];
        立绘序号2 = 安全立绘序号[1];
        立绘序号3 = 安全立绘序号[2];

        // Destroy takes effect at the end of the frame, so the old preview stays a child until
        // then, next to the new copy.
        foreach (Transform item in 立绘层级1)
        {
            Destroy(item.gameObject);
        }
        创建立绘实例(立绘组[立绘序号1], 立绘层级1);

        foreach (Transform item in 立绘层级2)
        {
            Destroy(item.gameObject);
        }
        创建立绘实例(立绘组[立绘序号2], 立绘层级2);

        foreach (Transform item in 立绘层级3)
        {
            Destroy(item.gameObject);
        }
        创建立绘实例(立绘组[立绘序号3], 立绘层级3);
    }
    /// <summary>
    /// Maps the class to its portrait list, with several classes sharing one table (主教 uses the 牧师
    /// table). A class not listed returns a new empty list, which every caller shown treats as a
    /// failure.
    /// </summary>
    public List<GameObject> 返还角色表()
    {
        List<GameObject> 立绘组 = new List<GameObject>();
        switch (zy)
        {

            case character.职业.刺客:
            case character.职业.忍者:
            case character.职业.暗影猎手:
                立绘组 = 角色表.刺客立绘表;
                break;

            case character.职业.法师:
            case character.职业.冰法师:
            case character.职业.雷法师:
                立绘组 = 角色表.法师立绘表;
             break;

            case character.职业.炼金术士:
            case character.职业.发明家:
            case character.职业.火焰术士:
                立绘组 = 角色表.炼金术士立绘表;
                break;
            case character.职业.剑宗:
                立绘组 = 角色表.剑宗立绘表;
                break;
            case character.职业.精灵游侠:
                立绘组 = 角色表.精灵游侠立绘表;
                break;
            case character.职业.战士:
            case character.职业.狂战士:
                立绘组 = 角色表.战士立绘表;
                break;
            case character.职业.弓箭手:
            case character.职业.猎人:
                立绘组 = 角色表.弓箭手立绘表;
                break;
            case character.职业.骑士:
                立绘组 = 角色表.骑士立绘表;
                break;
            case character.职业.武僧:
            case character.职业.气宗:
                立绘组 = 角色表.武僧立绘表;
                break;
            case character.职业.牧师:
            case character.职业.神眷者:
                立绘组 = 角色表.牧师立绘表;
                break;
            case character.职业.死灵法师:
                立绘组 = 角色表.死灵法师立绘表;
                break;
            case character.职业.死亡骑士:
                立绘组 = 角色表.死亡骑士立绘表;
                break;
            case character.职业.主教:
                // 主教使用牧师立绘表
                立绘组 = 角色表.牧师立绘表;
                break;
            case character.职业.守墓人:
                立绘组 = 角色表.守墓人立绘表;
                break;


        }
        return 立绘组;
    }


    /// <summary>
    /// Instantiates only the visible child chosen by 获取可见立绘源, not the whole prefab, so the preview
    /// has none of the root's components. If that child has a SortingGroup, its order is set to 30.
    /// </summary>
    private void 创建立绘实例(GameObject 立绘预制体, Transform 目标层级)
    {
        Transform 可见立绘源 = 获取可见立绘源(立绘预制体);
        if (可见立绘源 == null || 目标层级 == null)
        {
            return;
        }

        SortingGroup 实例排序组 = Instantiate(可见立绘源, 目标层级).GetComponent<SortingGroup>();
        if (实例排序组 != null)
        {
            实例排序组.sortingOrder = 30;
        }
    }

    /// <summary>
    /// Returns the first active child that has any SpriteRenderer beneath it, inactive ones
    /// included. Otherwise it returns the first child, or the root when there are no children.
    /// Example: children A (inactive, sprites) and B (active, sprites) give B.
    /// </summary>
    private Transform 获取可见立绘源(GameObject 立绘预制体)
    {
        if (立绘预制体 == null || 立绘预制体.transform == null)
        {
            return null;
        }

        Transform 首个子节点 = null;
        for (int i = 0; i < 立绘预制体.transform.childCount; i++)
        {
            Transform 子节点 = 立绘预制体.transform.GetChild(i);
            if (子节点 == null)
            {
                continue;
            }

            if (首个子节点 == null)
            {
                首个子节点 = 子节点;
            }

            if (子节点.gameObject.activeSelf && 子节点.GetComponentsInChildren<SpriteRenderer>(true).Length > 0)
            {
                return 子节点;
            }
        }

        return 首个子节点 != null ? 首个子节点 : 立绘预制体.transform;
    }

    /// <summary>
    /// Configured portrait count per class, with 主教 grouped under 牧师 as in 返还角色表. A result of 0,
    /// which includes any class hitting default, falls back to the list length, and the return is
    /// at least 1. Example: configured 0 with 5 prefabs gives 5; an empty list gives 1.
    /// </summary>
    public int 获取立绘最大值()
    {

        int 立绘总数 = 0;
        switch (zy)
        {
            case character.职业.刺客:
            case character.职业.忍者:
            case character.职业.暗影猎手:
                立绘总数 = 角色表.刺客默认最大值;
                break;
            case character.职业.法师:
            case character.职业.冰法师:
            case character.职业.雷法师:
                立绘总数 = 角色表.法师默认最大值;
                break;
            case character.职业.炼金术士:
            case character.职业.发明家:
            case character.职业.火焰术士:
                立绘总数 = 角色表.炼金术士默认最大值;
                break;
            case character.职业.剑宗:
                立绘总数 = 角色表.剑宗默认最大值;
                break;
            case character.职业.精灵游侠:
                立绘总数 = 角色表.精灵游侠默认最大值;
                break;
            case character.职业.战士:
            case character.职业.狂战士:
                立绘总数 = 角色表.战士默认最大值;
                break;
            case character.职业.弓箭手:
            case character.职业.猎人:
                立绘总数 = 角色表.弓箭手默认最大值;
                break;
            case character.职业.骑士:
                立绘总数 = 角色表.骑士默认最大值;
                break;
            case character.职业.武僧:
            case character.职业.气宗:
                立绘总数 = 角色表.武僧默认最大值;
                break;
            case character.职业.牧师:
            case character.职业.主教:
            case character.职业.神眷者:
                立绘总数 = 角色表.牧师默认最大值;
                break;
            case character.职业.死灵法师:
                立绘总数 = 角色表.死灵法师默认最大值;
                break;
            case character.职业.死亡骑士:
                立绘总数 = 角色表.死亡骑士默认最大值;
                break;
            case character.职业.守墓人:
                立绘总数 = 角色表.守墓人默认最大值;
                break;
            default:
                break;


        }
        if (立绘总数==0)
        {
            立绘总数 = 返还角色表().Count;
        }
        立绘总数 = Mathf.Max(1, 立绘总数);
        return 立绘总数;

    }

    /// <summary>
    /// Draws from a pool of 0..可用最大值-1 and removes each drawn entry, so indices are distinct until
    /// the pool runs out; after that the last drawn index is repeated. Example: maximum 2, count 3
    /// can give [1, 0, 0]. Range's integer maximum is exclusive.
    /// </summary>
    private List<int> 生成安全立绘候选索引(int 立绘最大值, int 目标数量)
    {
        int 可用最大值 = Mathf.Max(1, 立绘最大值);
        List<int> 候选结果 = new List<int>(目标数量);
        List<int> 候选池 = new List<int>(可用最大值);
        for (int i = 0; i < 可用最大值; i++)
        {
            候选池.Add(i);
        }

        for (int i = 0; i < 目标数量; i++)
        {
            if (候选池.Count > 0)
            {
                int 选中位置 = UnityEngine.Random.Range(0, 候选池.Count);
                候选结果.Add(候选池[选中位置]);
                候选池.RemoveAt(选中位置);
            }
            else
            {
                候选结果.Add(候选结果.Count > 0 ? 候选结果[候选结果.Count - 1] : 0);
            }
        }

        return 候选结果;
    }

    /// <summary>
    /// In rebirth mode it hides 转生界面UI when present, or else the whole 提示转职UI object; otherwise it
    /// makes 提示转职UI active.
    /// </summary>
    private void 同步流程宿主界面显示()
    {
        if (提示转职UI == null)
        {
            return;
        }

        if (转生模式)
        {
            if (提示转职UI.转生界面UI != null)
            {
                提示转职UI.转生界面UI.SetActive(false);
            }
            else
            {
                提示转职UI.gameObject.SetActive(false);
            }
            return;
        }

        提示转职UI.gameObject.SetActive(true);
    }
    /// <summary>
    /// Button handler for slot 1; 选择立绘2 and 选择立绘3 are the same apart from the slot number. In the
    /// 选择战技 phase the host panel is not re-synced after the pick.
    /// </summary>
    public void 选择立绘1()
    {
        文字提示.SetActive(false);
        switch (当前阶段)
        {
            case 阶段.选择立绘:
                开始转职(1);
                // Runs even when 开始转职 returned early on an error.
                同步流程宿主界面显示();
                break;
            case 阶段.选择普攻:
                选择技能(1);
                同步流程宿主界面显示();
                break;
            case 阶段.选择战技:
                选择技能(1);
                break;
            default:
                return;
        }

    }

    public void 选择立绘2()
    {
        文字提示.SetActive(false);
        switch (当前阶段)
        {
            case 阶段.选择立绘:
                开始转职(2);
                同步流程宿主界面显示();
                break;
            case 阶段.选择普攻:
                选择技能(2);
                同步流程宿主界面显示();
                break;
            case 阶段.选择战技:
                选择技能(2);
                break;
            default:
                return;
        }      

    }
    public void 选择立绘3()
    {
        文字提示.SetActive(false);
        switch (当前阶段)
        {
            case 阶段.选择立绘:
                开始转职(3);
                同步流程宿主界面显示();
                break;
            case 阶段.选择普攻:
                选择技能(3);
                同步流程宿主界面显示();
                break;
            case 阶段.选择战技:
                选择技能(3);
                break;
            default:
                return;
        }
        

    }
    
    // 同步装备槽位引用，确保装备可用
    private void 同步装备槽位引用(character 角色)
    {
        if (角色 == null || 角色.装备层 == null) return;

        // 同步头盔
        if (角色.装备层.头盔 != null && 角色.装备层.头盔.childCount > 0)
        {
            EquipBase 头盔装备 = 角色.装备层.头盔.GetChild(0).GetComponent<EquipBase>();
            if (头盔装备 != null)
            {
                角色.头盔 = 头盔装备;
                头盔装备.穿戴者 = 角色;
            }
        }

        // 同步手套
        if (角色.装备层.手套 != null && 角色.装备层.手套.childCount > 0)
        {
            EquipBase 手套装备 = 角色.装备层.手套.GetChild(0).GetComponent<EquipBase>();
            if (手套装备 != null)
            {
                角色.手套 = 手套装备;
                手套装备.穿戴者 = 角色;
            }
        }

        // 同步衣服
        if (角色.装备层.衣服 != null && 角色.装备层.衣服.childCount > 0)
        {
            EquipBase 衣服装备 = 角色.装备层.衣服.GetChild(0).GetComponent<EquipBase>();
            if (衣服装备 != null)
            {
                角色.衣服 = 衣服装备;
                衣服装备.穿戴者 = 角色;
            }
        }

        // 同步裤子
        if (角色.装备层.裤子 != null && 角色.装备层.裤子.childCount > 0)
        {
            EquipBase 裤子装备 = 角色.装备层.裤子.GetChild(0).GetComponent<EquipBase>();
            if (裤子装备 != null)
            {
                角色.裤子 = 裤子装备;
                裤子装备.穿戴者 = 角色;
            }
        }

        // 同步鞋子
        if (角色.装备层.鞋子 != null && 角色.装备层.鞋子.childCount > 0)
        {
            EquipBase 鞋子装备 = 角色.装备层.鞋子.GetChild(0).GetComponent<EquipBase>();
            if (鞋子装备 != null)
            {
                角色.鞋子 = 鞋子装备;
                鞋子装备.穿戴者 = 角色;
            }
        }

        // 同步武器
        if (角色.装备层.武器 != null && 角色.装备层.武器.childCount > 0)
        {
            EquipBase 武器装备 = 角色.装备层.武器.GetChild(0).GetComponent<EquipBase>();
            if (武器装备 != null)
            {
                角色.武器 = 武器装备;
                武器装备.穿戴者 = 角色;
            }
        }

        // 同步副手
        if (角色.装备层.副手 != null && 角色.装备层.副手.childCount > 0)
        {
            EquipBase 副手装备 = 角色.装备层.副手.GetChild(0).GetComponent<EquipBase>();
            if (副手装备 != null)
            {
                角色.副手 = 副手装备;
                副手装备.穿戴者 = 角色;
            }
        }

        // 同步饰品
        if (角色.装备层.饰品 != null && 角色.装备层.饰品.childCount > 0)
        {
            EquipBase 饰品装备 = 角色.装备层.饰品.GetChild(0).GetComponent<EquipBase>();
            if (饰品装备 != null)
            {
                角色.饰品 = 饰品装备;
                饰品装备.穿戴者 = 角色;
            }
        }
    }

    // 处理转职时的装备转移
    public void 处理转职装备(character 原角色, character 新角色)
    {
        if (原角色 == null || 新角色 == null) return;
        
        // 确保新角色的装备层已初始化
        if (新角色.装备层 == null)
        {
            // 尝试从GamePlay获取装备层预制体来初始化
            if (GamePlay.Instance != null && GamePlay.Instance.装备层 != null)
            {
                // The new layer is parented under the new character and its 装备层 component becomes
                // the character's reference.
                GameObject 新装备层 = Instantiate(GamePlay.Instance.装备层, 新角色.transform);
                    新角色.装备层 = 新装备层.GetComponent<装备层>();
                Debug.Log($"[转职] 新角色装备层未初始化，已创建: {新角色.name}");
            }
            else
            {
                Debug.LogError("[转职] 无法初始化新角色装备层，GamePlay.Instance或装备层预制体为空");
                return;
            }
        }
        
        // 转移头盔装备
        转移装备槽(
            ref 原角色.头盔,
            ref 新角色.头盔,
            层 => 层.头盔,
            新角色
        );
        
        // 转移手套装备
        转移装备槽(
            ref 原角色.手套,
            ref 新角色.手套,
            层 => 层.手套,
            新角色
        );
        
        // 转移衣服装备
        转移装备槽(
            ref 原角色.衣服,
            ref 新角色.衣服,
            层 => 层.衣服,
            新角色
        );
        
        // 转移裤子装备
        转移装备槽(
            ref 原角色.裤子,
            ref 新角色.裤子,
            层 => 层.裤子,
            新角色
        );
        
        // 转移鞋子装备
        转移装备槽(
            ref 原角色.鞋子,
            ref 新角色.鞋子,
            层 => 层.鞋子,
            新角色
        );
        
        // 转移武器装备
        转移装备槽(
            ref 原角色.武器,
            ref 新角色.武器,
            层 => 层.武器,
            新角色
        );
        
        // 转移副手装备
        转移装备槽(
            ref 原角色.副手,
            ref 新角色.副手,
            层 => 层.副手,
            新角色
        );
        
        // 转移饰品装备
        转移装备槽(
            ref 原角色.饰品,
            ref 新角色.饰品,
            层 => 层.饰品,
            新角色
        );
        
        Debug.Log($"[转职] 装备转移完成: {原角色.name} -> {新角色.name}");
    }
    //点击立绘选择职业
    public void 开始转职(int 序号)
    {
        声音.Instance.播放UI按钮();
        
        // 保存当前角色品质
        int 保存的品质 = 0;
        // Quality is read from the character shown in the single-character panel; it stays 0 if
        // none is shown.
        if (层级.Instance.单独角色属性框.对应角色 != null)
        {
            保存的品质 = 层级.Instance.单独角色属性框.对应角色.品质;
            Debug.Log($"转职开始时保存品质: {保存的品质}");
        }

        // 保存原始角色信息
        if (层级.Instance.单独角色属性框.对应角色 != null)
        {
            // These saved values are used later by 选择技能's final branch to place the survivor,
            // restore 状态 and record the class pair.
            原始角色引用 = 层级.Instance.单独角色属性框.对应角色;
            Debug.Log($"保存原始角色引用: {原始角色引用.gameObject.name}");
            原始角色父级 = 层级.Instance.单独角色属性框.对应角色.transform.parent;
            // A root-level character falls back to 待战区 as its return parent.
            if (原始角色父级 == null)
            {
                Debug.LogWarning("原始角色父级为空，使用待战区作为默认父级");
                原始角色父级 = 层级.Instance.待战区;
            }
            原始角色职业 = 层级.Instance.单独角色属性框.对应角色.角色职业;
            原始角色状态 = 层级.Instance.单独角色属性框.对应角色.状态;
        }
        else
        {
            Debug.LogError("转职失败：无法获取原始角色信息");
            return;
        }
        
        // 根据是否保持原始角色形象选择不同的转职方式
        if (保持原形象)
        {
            // On this path the method ends after the core logic; this method does not start the
            // basic-attack phase.
            执行保持原形象转职核心逻辑(保存的品质);
        }
        else
        {
            // 不保持原始角色形象的转职逻辑
            if (层级.Instance.单独角色属性框.对应角色 == null)
            {
                Debug.LogError("转职失败：原角色引用为空");
                return;
            }

            character 原角色 = 层级.Instance.单独角色属性框.对应角色.GetComponent<character>();
            if (原角色 == null)
            {
                Debug.LogError("转职失败：原角色组件为空");
                return;
            }

            // Cleared first so a 序号 outside 1..3, which matches no case, leaves it null and is
            // caught below.
            对应角色 = null;
            List<GameObject> 立绘组 = 返还角色表();
            if (立绘组 == null || 立绘组.Count == 0)
            {
                Debug.LogError("转职失败：无法获取立绘表");
                return;
            }

            switch (序号)
            {
                case 1:
                    // The full prefab is instantiated here, unlike the preview, which copies only
                    // the visible child. The picked index and class are recorded on the component.
                    对应角色 = Instantiate(立绘组[立绘序号1]);
                    对应角色.GetComponent<character>().立绘索引 = 立绘序号1;
                    对应角色.GetComponent<character>().立绘职业 = zy;
                    对应角色.GetComponent<character>().立绘职业已设置 = true;
                    break;
                case 2:
                    对应角色 = Instantiate(立绘组[立绘序号2]);
                    对应角色.GetComponent<character>().立绘索引 = 立绘序号2;
                    对应角色.GetComponent<character>().立绘职业 = zy;
                    对应角色.GetComponent<character>().立绘职业已设置 = true;
                    break;
                case 3:
                    对应角色 = Instantiate(立绘组[立绘序号3]);
                    对应角色.GetComponent<character>().立绘索引 = 立绘序号3;
                    对应角色.GetComponent<character>().立绘职业 = zy;
                    对应角色.GetComponent<character>().立绘职业已设置 = true;
                    break;
            }

            if (对应角色 == null)
            {
                Debug.LogError("转职失败：无法创建新角色实例");
                return;
            }

            character 角色组件 = 对应角色.GetComponent<character>();
            if (角色组件 == null)
            {
                Debug.LogError("转职失败：新角色缺少character组件");
                Destroy(对应角色);
                return;
            }

            // Any exception while copying the ID is swallowed and the new instance keeps its own
            // ID.
            try { 角色组件.角色ID = 原角色.角色ID; } catch { }

            // With worldPositionStays false, the old character's localPosition, taken under its
            // own parent, is applied as a local offset under 待战区.
            对应角色.transform.SetParent(层级.Instance.待战区, false);

            Vector3 原角色位置 = 原角色.transform.localPosition;
            // A NaN or infinite coordinate in any axis resets the whole position to zero.
            if (float.IsNaN(原角色位置.x) || float.IsNaN(原角色位置.y) || float.IsNaN(原角色位置.z) ||
                float.IsInfinity(原角色位置.x) || float.IsInfinity(原角色位置.y) || float.IsInfinity(原角色位置.z))
            {
                原角色位置 = Vector3.zero;
                Debug.LogWarning("检测到无效的原角色位置，已重置为默认位置");
            }
            对应角色.transform.localPosition = 原角色位置;
            对应角色.transform.localScale = new Vector3(1f, 1f, 1f);

            // Empty container that 选择技能 instantiates picked skills into.
            GameObject 技能层实例 = new GameObject();
            技能层实例.name = "技能层";
            角色组件.技能表 = 技能层实例.transform;
            技能层实例.transform.SetParent(对应角色.transform);

            // Zero gravity and a solid collider while in 待战区; the final step resets gravity from
            // the destination parent.
            对应角色.GetComponent<Rigidbody2D>().gravityScale = 0;
            对应角色.GetComponent<CapsuleCollider2D>().isTrigger = false;

            角色组件.角色职业 = zy;
            角色组件.Cname = 原角色.Cname;
            角色组件.level = 原角色.level;
            角色组件.已保留职业 = 原角色.已保留职业;
            // Rebirth takes its target count clamped to 0..2; a class change keeps the old count.
            角色组件.转生次数 = 转生模式 ? Mathf.Clamp(转生目标次数, 0, 2) : 原角色.转生次数;
            角色组件.角色锁定 = 原角色.角色锁定;
            // Rebirth uses its target clamped to 1..10; a class change adds one to the saved
            // quality, capped at 8. Example: saved 3 gives 4, saved 8 stays 8, saved 0 gives 1.
            int 转职目标品质 = 转生模式
                ? Mathf.Clamp(转生目标品质, 1, 10)
                : Mathf.Clamp(保存的品质 + 1, 1, 8);
            角色组件.品质 = 转职目标品质;
            Debug.Log($"转职时设置新角色品质: {转职目标品质}");
            // Captured before 初始化属性 runs.
            int 原始等级 = 角色组件.level;

            // Name, level, quality and rebirth count are written again after 初始化属性 so they hold
            // whatever it writes. Rebirth starts again at level 1.
            角色组件.初始化属性();
            角色组件.Cname = 原角色.Cname;
            角色组件.level = 转生模式 ? 1 : 原始等级;
            角色组件.品质 = 转职目标品质;
            角色组件.转生次数 = 转生模式 ? Mathf.Clamp(转生目标次数, 0, 2) : 原角色.转生次数;
            // Talents are reset before stats are recomputed from the restored level.
            角色组件.初始化玩家天赋_重置为零();
            角色组件.根据等级计算属性();
            Debug.Log($"[转职] 根据等级计算属性后检查装备状态 - 头盔: {角色组件.头盔 != null}, 武器: {角色组件.武器 != null}, 衣服: {角色组件.衣服 != null}");

            // Rebirth starts with zero experience, a max experience recomputed for level 1, and
            // full HP and MP.
            if (转生模式)
            {
                角色组件.exp = 0;
                角色组件.根据等级计算最大经验值();
                角色组件.hp = 角色组件.maxhp;
                角色组件.mp = 角色组件.maxmp;
            }
            else
            {
                // A class change keeps whichever is larger, new or old, for crit, crit damage,
                // dodge, each mastery and defense. Example: old crit 0.3 and new 0.2 keep 0.3.
                float 旧暴击概率 = 原角色.暴击概率;
                float 旧暴击伤害 = 原角色.暴击伤害;
                float 旧闪避率 = 原角色.闪避率;

                角色组件.暴击概率 = Mathf.Max(角色组件.暴击概率, 旧暴击概率);
                角色组件.暴击伤害 = Mathf.Max(角色组件.暴击伤害, 旧暴击伤害);
                角色组件.闪避率 = Mathf.Max(角色组件.闪避率, 旧闪避率);

                角色组件.火焰掌握 = Math.Max(角色组件.火焰掌握, 原角色.火焰掌握);
                角色组件.冰霜掌握 = Math.Max(角色组件.冰霜掌握, 原角色.冰霜掌握);
                角色组件.雷电掌握 = Math.Max(角色组件.雷电掌握, 原角色.雷电掌握);
                角色组件.神圣掌握 = Math.Max(角色组件.神圣掌握, 原角色.神圣掌握);
                角色组件.黑暗掌握 = Math.Max(角色组件.黑暗掌握, 原角色.黑暗掌握);
                角色组件.毒掌握 = Math.Max(角色组件.毒掌握, 原角色.毒掌握);
                角色组件.宠物掌握 = Math.Max(角色组件.宠物掌握, 原角色.宠物掌握);
                角色组件.防御 = Math.Max(角色组件.防御, 原角色.防御);

            }
            Debug.Log($"转职完成后新角色品质: {角色组件.品质}");

            // Both the plain and the true_ pools are filled to their maximums after all stat
            // changes.
            角色组件.hp = 角色组件.maxhp;
            角色组件.true_hp = 角色组件.true_maxHP;
            角色组件.mp = 角色组件.maxmp;
            角色组件.true_mp = 角色组件.true_maxMP;

            // Rebirth sets quality once more and raises the skill level cap to the original's cap
            // plus 100.
            if (转生模式)
            {
                角色组件.品质 = 转职目标品质;
                角色组件.技能等级上限 = 原始角色引用.GetComponent<character>().技能等级上限 + 100;
            }
        }

        
        // On the new-instance path, equipment moves from the original to the new character before
        // the basic-attack candidates are shown.
        if (!保持原形象)
        {
            if (对应角色 != null && 原始角色引用 != null)
            {
                character 新角色 = 对应角色.GetComponent<character>();
                character 原角色 = 原始角色引用.GetComponent<character>();
                if (新角色 != null && 原角色 != null)
                {
                    处理转职装备(原角色, 新角色);
                    Debug.Log($"[转职] 装备转移后检查 - 新角色头盔: {新角色.头盔 != null}, 武器: {新角色.武器 != null}, 衣服: {新角色.衣服 != null}");
                }
            }
            刷新随机普攻();
        }
        
        
    }
    //刷新普攻
    public void 刷新随机普攻()
    {
        // The phase is set before the 技能表 check, so a missing table leaves an empty `jnb` that
        // 选择技能 then rejects.
        当前阶段 = 阶段.选择普攻;

        声音.Instance.播放UI按钮();
        立绘层级1.gameObject.SetActive(false);
        立绘层级2.gameObject.SetActive(false);
        立绘层级3.gameObject.SetActive(false);
        技能层级1.gameObject.SetActive(true);
        技能层级2.gameObject.SetActive(true);
        技能层级3.gameObject.SetActive(true);


        // 获取职业技能并赋值到技能层级
        jnb = new List<GameObject>();
        if (技能表 == null)
        {
            Debug.LogError("[转职/转生] 技能表未绑定，无法刷新普通攻击。");
            return;
        }
        // 生成安全技能候选 pads short lists, so fewer than three entries means the class had no usable
        // basic attack. In that case the images stay visible without being refreshed.
        jnb = 生成安全技能候选(技能表.获得技能表(zy, "普通攻击"), 3, "普通攻击");
        if (jnb.Count < 3)
        {
            return;
        }
        刷新单技能项目(技能层级1, jnb[0]);

        刷新单技能项目(技能层级2, jnb[1]);

        刷新单技能项目(技能层级3, jnb[2]);

    }

    /// <summary>
    /// Drops null entries, then takes the first 目标数量 in list order with no shuffle, repeating the
    /// last one when the list is short. Example: [A, null, B] gives [A, B, B]; an empty or null
    /// source gives an empty list.
    /// </summary>
    private List<GameObject> 生成安全技能候选(List<GameObject> 源技能, int 目标数量, string 技能类型)
    {
        List<GameObject> 有效技能 = new List<GameObject>();
        if (源技能 != null)
        {
            for (int i = 0; i < 源技能.Count; i++)
            {
                if (源技能[i] != null)
                {
                    有效技能.Add(源技能[i]);
                }
            }
        }

        List<GameObject> 候选结果 = new List<GameObject>(目标数量);
        if (有效技能.Count == 0)
        {
            Debug.LogError($"[转职/转生] 职业 {zy} 缺少{技能类型}技能候选，无法继续技能选择。");
            return 候选结果;
        }

        for (int i = 0; i < 目标数量; i++)
        {
            int 选中位置 = Mathf.Min(i, 有效技能.Count - 1);
            候选结果.Add(有效技能[选中位置]);
        }

        if (有效技能.Count < 目标数量)
        {
            Debug.LogWarning($"[转职/转生] 职业 {zy} 的{技能类型}候选不足{目标数量}个，已复用现有候选避免流程中断。");
        }

        return 候选结果;
    }

    

    // 通用的技能项目刷新方法
    public void 刷新单技能项目(Image 技能项, GameObject 技能)
    {
        if(技能项 == null || 技能 == null)
        {
            Debug.LogError("[转职/转生] 技能项或技能预制体为空，无法刷新技能显示。");
            return;
        }

        if (技能.GetComponent<SkillBase>())
        {
            技能项.sprite = 技能.GetComponent<SkillBase>().icon;
            技能.GetComponent<SkillBase>().生成描述();
            技能项.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = 技能.GetComponent<SkillBase>().完整描述;
            技能项.transform.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<SkillBase>().技能名, true);
        }
        else
        {
            技能项.sprite = 技能.GetComponent<被动技能>().icon;
            技能.GetComponent<被动技能>().生成描述();
            技能项.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = 技能.GetComponent<被动技能>().完整描述;
            技能项.transform.GetChild(1).GetComponent<TMPro.TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<被动技能>().技能名字, true);
        }
    }

    /// <summary>
    /// Checks the receiver, its 技能表 and the slot, then instantiates the picked prefab under 技能表. In
    /// the basic-attack phase it moves on to 战技; in the 战技 phase it finishes the flow.
    /// </summary>
    public void 选择技能(int 序号)
    {
        // 获取对应角色的character组件
        if (对应角色 == null)
        {
            Debug.LogError("对应角色为空，无法选择技能！");
            return;
        }

        character 角色组件 = 对应角色.GetComponent<character>();
        if (角色组件 == null)
        {
            Debug.LogError("对应角色缺少character组件，无法选择技能！");
            return;
        }

        // 确保技能表已初始化
        if (角色组件.技能表 == null)
        {
            Debug.LogError("对应角色的技能表为空，无法选择技能！");
            return;
        }

        if (jnb == null || 序号 < 1 || 序号 > jnb.Count || jnb[序号 - 1] == null)
        {
            Debug.LogError($"[转职/转生] 技能候选无效，无法选择第{序号}个技能。");
            return;
        }
        // Captured before the reset below clears 转生模式, since the achievement and tutorial checks
        // at the end need the values from before.
        bool 当前为转生流程 = 转生模式;
        bool 当前为最终选择 = 当前阶段 == 阶段.选择战技;

        // 实例化对应的技能预制体到角色控制器上
        if (jnb[序号 - 1].GetComponent<SkillBase>())
        {
            if (当前阶段 == 阶段.选择普攻)
            {
                Instantiate(jnb[序号 - 1], 角色组件.技能表);
            }
            else
            {
                Instantiate(jnb[序号 - 1], 角色组件.技能表);
            }
        }
        else
        {
            Instantiate(jnb[序号 - 1], 角色组件.技能表);

        }


        // 检查选择技能后角色的装备状态
        Debug.Log($"[转职] 选择技能后检查装备状态 - 头盔: {角色组件.头盔 != null}, 武器: {角色组件.武器 != null}, 衣服: {角色组件.衣服 != null}");
        
        // 从普攻技能选择跳转到随机战技
        if (当前阶段 == 阶段.选择普攻)
        {
            // 同步装备槽位引用
            if (对应角色 != null && 角色组件 != null)
            {
                if (角色组件.装备层 != null)
                {
                    // Re-reads slot references from the 装备层 transforms before the 战技 candidates
                    // are shown.
                    同步装备槽位引用(角色组件);
                }
            }
            刷新随机战技();

            Debug.Log($"[转职] 刷新随机战技后检查装备状态 - 头盔: {角色组件.头盔 != null}, 武器: {角色组件.武器 != null}, 衣服: {角色组件.衣服 != null}");
        }
        else
        {
            // 战技选择完成，直接转到最终操作窗口
            提示转职UI.完成转职();
            // The completion UI and the class unlock run before the survivor is chosen.
            图鉴解锁触发器.触发职业解锁(zy);
            对应角色.SetActive(true);
            
            // 根据是否保持原始角色形象执行不同的转职结束流程
            if (保持原形象)
            {
                if (继承原属性)
                {
                    // 继承原属性模式：使用原始角色（已经更新过属性）
                    Debug.Log("保持原形象+继承原属性：转职完成，角色为 " + 对应角色.name);
                    // The original was already rewritten in place, so only the panel reference is
                    // set.
                    层级.Instance.单独角色属性框.对应角色 = 原始角色引用;
                }
                else
                {
                    // 不继承原属性模式：原角色 + 新技能，新角色删除
                    Debug.Log("保持原形象+不继承原属性：将技能转移到原角色，然后删除新角色 " + 对应角色.name);
                    
                    // 将新创建的技能层级中的技能转移到原角色
                    if (原始角色引用 != null && 原始角色引用.技能表 != null && 对应角色.GetComponent<character>().技能表 != null)
                    {
                        Transform 原始技能层 = 原始角色引用.技能表;
                        Transform 新技能层 = 对应角色.GetComponent<character>().技能表;
                        
                        // 转移技能
                        for (int i = 新技能层.childCount - 1; i >= 0; i--)
                        {
                            新技能层.GetChild(i).SetParent(原始技能层);
                        }
                    }
                    
                    层级.Instance.单独角色属性框.对应角色 = 原始角色引用;
                    
                    // 删除新角色
                    if (对应角色 != null && 对应角色 != 原始角色引用.gameObject)
                    {
                        Destroy(对应角色);
                    }
                }
            }
            else
            {
                // 不保持原始角色形象的转职结束流程
                Debug.Log("不保持原形象：删除老角色，保留新角色 " + 对应角色.name);

                // 保存原角色的位置信息
                Transform 目标父级 = 原始角色父级 != null ? 原始角色父级 : 层级.Instance.单独角色属性框.对应角色.transform.parent;
                // Position is read from the character still shown in the panel, which is the
                // original at this point, and falls back to that character's parent when no parent
                // was saved.
                Vector3 原角色位置 = 层级.Instance.单独角色属性框.对应角色.transform.localPosition;
                
                // 检查位置是否有效
                if (float.IsNaN(原角色位置.x) || float.IsNaN(原角色位置.y) || float.IsNaN(原角色位置.z) ||
                    float.IsInfinity(原角色位置.x) || float.IsInfinity(原角色位置.y) || float.IsInfinity(原角色位置.z))
                {
                    原角色位置 = Vector3.zero;
                    Debug.LogWarning("检测到无效的角色位置，已重置为默认位置");
                }
                
                // 在删除前检查装备是否已转移
                if (原始角色引用 != null && 对应角色 != null)
                {
                    character 新角色 = 对应角色.GetComponent<character>();
                    if (新角色 != null)
                    {
                        // 检查是否有装备未转移
                        if (原始角色引用.头盔 != null || 原始角色引用.手套 != null || 原始角色引用.衣服 != null || 
                            原始角色引用.裤子 != null || 原始角色引用.鞋子 != null || 原始角色引用.武器 != null ||
                            原始角色引用.副手 != null || 原始角色引用.饰品 != null)
                        {
                            // Any slot field still set on the original triggers another 处理转职装备
                            // pass before the original is destroyed.
                            Debug.LogWarning("[转职] 检测到老角色还有装备未转移，再次尝试转移");
                            处理转职装备(原始角色引用, 新角色);
                        }
                    }
                }
                
                // 销毁老角色
                if (原始角色引用 != null && 原始角色引用.gameObject != null)
                {
                    Debug.Log("销毁老角色: " + 原始角色引用.gameObject.name);
                    // Destroy is deferred to the end of the frame, so the original still exists
                    // for the rest of this method.
                    Destroy(原始角色引用.gameObject);
                }

                // 将新角色设置到原角色位置
                层级.Instance.单独角色属性框.对应角色 = 对应角色.GetComponent<character>();
                // The local position is written straight after the reparent, so the world position
                // kept by SetParent does not last.
                对应角色.transform.SetParent(目标父级);
                对应角色.transform.localPosition = 原角色位置;
                对应角色.GetComponent<character>().缩放 = 1;
                // 只有当原角色状态不是默认值时才恢复状态
                if (原始角色状态 != default(角色状态))
                {
                    对应角色.GetComponent<character>().状态 = 原始角色状态;
                }
                else
                {
                    对应角色.GetComponent<character>().状态 = 角色状态.闲置;
                }
                
                // 根据所在区域设置重力
                if (目标父级 == 层级.Instance.待战区 || 目标父级 == 层级.Instance.复活区)
                {
                    // Gravity is off in 待战区 and 复活区 and on in any other parent.
                    对应角色.GetComponent<Rigidbody2D>().gravityScale = 0;
                }
                else
                {
                    对应角色.GetComponent<Rigidbody2D>().gravityScale = 1;
                }
            }

            // 重置保存的原始角色信息
            原始角色引用 = null;
            // Everything captured for this flow, plus the keep-look, inherit and rebirth options,
            // returns to defaults so the next flow starts clean.
            原始角色父级 = null;
            原始角色状态 = 角色状态.闲置;
            保持原形象 = false;
            继承原属性 = false;
            转生模式 = false;
            转生目标品质 = 0;
            转生目标次数 = 0;
            
            Debug.Log("转职完成，已清理所有保存的角色信息");
        }

        // Runs after both the intermediate and the final pick.
        层级.Instance.单独角色属性框.刷新();
        层级.Instance.角色框父级.刷新容器();
        // The achievement and tutorial hooks fire only on the final pick of a non-rebirth flow,
        // and any exception they throw is swallowed.
        if (当前为最终选择 && !当前为转生流程 && 层级.Instance.单独角色属性框.对应角色 != null)
        {
            try { Steam成就管理器.记录二阶转职(原始角色职业, 层级.Instance.单独角色属性框.对应角色.角色职业, 1); } catch { }
        }
        if (当前为最终选择 && !当前为转生流程)
        {
            try { 新手引导管理器.Instance?.转职完成(); } catch { }
        }
    }
    public void 刷新随机战技()
    {

        声音.Instance.播放UI按钮();
        当前阶段 = 阶段.选择战技;

        立绘层级1.gameObject.SetActive(false);
        立绘层级2.gameObject.SetActive(false);
        立绘层级3.gameObject.SetActive(false);
        技能层级1.gameObject.SetActive(true);
        技能层级2.gameObject.SetActive(true);
        技能层级3.gameObject.SetActive(true);
        // Range(0, 2) returns 0 or 1; 0 puts passives first and 1 puts 战技 first.
        int 随机数 = UnityEngine.Random.Range(0, 2);
        jnb = new List<GameObject>();

        if (技能表 == null)
        {
            Debug.LogError("[转职/转生] 技能表未绑定，无法刷新战技。");
            return;
        }
        List<GameObject> 获得战技 = 技能表.获得技能表(zy, "战技");
        List<GameObject> 获得被动 = 技能表.获得技能表(zy, "被动技能");

        bool 优先被动 = 随机数 == 0;
        List<GameObject> 主候选 = 随机数 == 0 ? 获得被动 : 获得战技;
        List<GameObject> 备选候选 = 优先被动 ? 获得战技 : 获得被动;
        string 主类型 = 优先被动 ? "被动技能" : "战技";
        string 备用类型 = 优先被动 ? "战技" : "被动技能";

        // The other list is used only when the first yields nothing, since a non-empty list is
        // always padded to three. Example: a roll of 1 for a class with no 战技 falls back to its
        // passives.
        jnb = 生成安全技能候选(主候选, 3, 主类型);
        if (jnb.Count < 3)
        {
            jnb = 生成安全技能候选(备选候选, 3, 备用类型);
        }
        if (jnb.Count < 3)
        {
            return;
        }
        刷新单技能项目(技能层级1, jnb[0]);

        刷新单技能项目(技能层级2, jnb[1]);

        刷新单技能项目(技能层级3, jnb[2]);

    }




    /// <summary>
    /// Requires 原始角色引用 to be set. A throwaway instance of the first portrait prefab, index 0
    /// whatever the slot picked, computes the new class's stats at the original level and saved
    /// quality plus one. The original then takes those stats, keeping the higher of old and new for
    /// protected values.
    /// </summary>
    private void 执行保持原形象转职核心逻辑(int 保存的品质)
    {
        List<GameObject> 立绘组 = 返还角色表();
        if (立绘组 == null || 立绘组.Count == 0)
        {
            Debug.LogError("转职失败：无法获取立绘表");
            return;
        }

        // 创建临时角色用于设置属性
        GameObject 临时角色 = Instantiate(立绘组[0]);
        临时角色.GetComponent<character>().角色职业 = zy;

        // 保存原始角色的基础属性
        int 原始等级 = 原始角色引用.level;
        string 原始名字 = 原始角色引用.Cname;

        // 先按转职前品质预览新职业属性，确认新保护后替换旧角色外观/职业。
        临时角色.GetComponent<character>().品质 = Mathf.Clamp(保存的品质 + 1, 1, 8);
        Debug.Log($"保持原形象转职时设置临时角色品质: {临时角色.GetComponent<character>().品质}");
        临时角色.GetComponent<character>().初始化属性();
        临时角色.GetComponent<character>().level = 原始等级;
        临时角色.GetComponent<character>().品质 = Mathf.Clamp(保存的品质 + 1, 1, 8);
        临时角色.GetComponent<character>().根据等级计算属性();

        // 兜底阶段：最终新角色必须同时高于旧角色与新职业基础档案。
        float 旧暴击概率 = 原始角色引用.暴击概率;
        float 旧暴击伤害 = 原始角色引用.暴击伤害;
        float 旧闪避率 = 原始角色引用.闪避率;
        character 保护属性角色 = 临时角色.GetComponent<character>();

        // Crit, crit damage and dodge on the template take the higher of template and original
        // before it is copied back.
        保护属性角色.暴击概率 = Mathf.Max(保护属性角色.暴击概率, 旧暴击概率);
        保护属性角色.暴击伤害 = Mathf.Max(保护属性角色.暴击伤害, 旧暴击伤害);
        保护属性角色.闪避率 = Mathf.Max(保护属性角色.闪避率, 旧闪避率);
        保护属性角色.已保留职业 = 原始角色引用.已保留职业;
        保护属性角色.转生次数 = 原始角色引用.转生次数;
        保护属性角色.exp = 原始角色引用.exp;
        保护属性角色.maxexp = 原始角色引用.maxexp;
        保护属性角色.isboy = 原始角色引用.isboy;
        // From here the receiver is the original object, so 清除所有技能 and later skill picks act on
        // it.
        对应角色 = 原始角色引用.gameObject;
        character 原角色组件 = 对应角色.GetComponent<character>();
        // The portrait class is recorded only the first time, so repeated changes keep the class
        // the look came from.
        if (!原角色组件.立绘职业已设置)
        {
            原角色组件.立绘职业 = 原角色组件.角色职业;
            原角色组件.立绘职业已设置 = true;
        }
        原角色组件.角色职业 = zy;

        // 第二步：清除原角色的所有技能
        清除所有技能();

        // 第三步：保存原角色的属性
        long 原始火焰掌握 = 原角色组件.火焰掌握;
        long 原始冰霜掌握 = 原角色组件.冰霜掌握;
        long 原始雷电掌握 = 原角色组件.雷电掌握;
        long 原始神圣掌握 = 原角色组件.神圣掌握;
        long 原始黑暗掌握 = 原角色组件.黑暗掌握;
        long 原始毒掌握 = 原角色组件.毒掌握;
        long 原始宠物掌握 = 原角色组件.宠物掌握;
        int 原始防御 = (int)原角色组件.防御;

        // 第四步：将保护后的保持形象模板属性继承给原角色
        继承角色属性(对应角色.GetComponent<character>(), 保护属性角色);

        // 第五步：恢复原始属性并与保持形象模板联合取高
        原角色组件.火焰掌握 = Math.Max(原角色组件.火焰掌握, 原始火焰掌握);
        原角色组件.冰霜掌握 = Math.Max(原角色组件.冰霜掌握, 原始冰霜掌握);
        原角色组件.雷电掌握 = Math.Max(原角色组件.雷电掌握, 原始雷电掌握);
        原角色组件.神圣掌握 = Math.Max(原角色组件.神圣掌握, 原始神圣掌握);
        原角色组件.黑暗掌握 = Math.Max(原角色组件.黑暗掌握, 原始黑暗掌握);
        原角色组件.毒掌握 = Math.Max(原角色组件.毒掌握, 原始毒掌握);
        原角色组件.宠物掌握 = Math.Max(原角色组件.宠物掌握, 原始宠物掌握);
        原角色组件.防御 = Math.Max(原角色组件.防御, 原始防御);

        // 第五步：确保角色的基本信息保持不变
        对应角色.GetComponent<character>().初始化玩家天赋_重置为零();
        对应角色.GetComponent<character>().Cname = 原始名字;
        对应角色.GetComponent<character>().level = 原始等级;
        对应角色.GetComponent<character>().品质 = Mathf.Clamp(保存的品质 + 1, 1, 8);
        Debug.Log($"保持原形象转职完成后老角色品质: {对应角色.GetComponent<character>().品质}");

        // The template has served its purpose once its values are copied.
        Destroy(临时角色);

        // 处理装备转移
        if (原始角色引用 != null)
        {
            character 原角色 = 原始角色引用;
            // Passes the same character as source and target.
            处理转职装备(原角色, 原角色);
        }
    }
    
    // 保持原始角色形象的转职逻辑（公开方法，供外部调用）
    public void 执行保持原形象转职()
    {
        声音.Instance.播放UI按钮();

        if (层级.Instance.单独角色属性框.对应角色 == null)
        {
            Debug.LogError("转职失败：原始角色引用为空");
            return;
        }
        
        if (提示转职UI.选择的转职1 == true)
        {
            zy = 提示转职UI.职业1;
        }
        else
        {
            zy = 提示转职UI.职业2;
        }

        // 保存原始角色信息
        原始角色引用 = 层级.Instance.单独角色属性框.对应角色;
        原始角色父级 = 原始角色引用.transform.parent;
        原始角色状态 = 原始角色引用.状态;

        // 记录旧职业强度，后续执行兜底保护
        int 保存的品质 = 原始角色引用.GetComponent<character>().品质;
        
        执行保持原形象转职核心逻辑(保存的品质);
        刷新随机普攻();
    }

    // 清除角色的所有技能
    private void 清除所有技能()
    {
        if (对应角色 != null && 对应角色.GetComponent<character>() != null && 对应角色.GetComponent<character>().技能表 != null)
        {
            // 清除技能表中的所有子对象（技能）
            for (int i = 对应角色.GetComponent<character>().技能表.childCount - 1; i >= 0; i--)
            {
                Destroy(对应角色.GetComponent<character>().技能表.GetChild(i).gameObject);
            }
        }
        else if (对应角色 != null && 对应角色.GetComponent<character>() != null)
        {
            // 如果技能表为空，创建一个新的空技能表
            GameObject 技能层实例 = new GameObject("技能层");
            对应角色.GetComponent<character>().技能表 = 技能层实例.transform;
            技能层实例.transform.SetParent(对应角色.transform);
        }
    }

    // 继承角色属性的方法
    private void 继承角色属性(character 目标角色, character 源角色)
    {
        // 继承基础属性
        目标角色.最大物理伤害 = 源角色.最大物理伤害;
        目标角色.最大魔法伤害 = 源角色.最大魔法伤害;
        目标角色.最小物理伤害 = 源角色.最小物理伤害;
        目标角色.最小魔法伤害 = 源角色.最小魔法伤害;
        目标角色.防御 = 源角色.防御;
        目标角色.移动速度 = 源角色.移动速度;
        目标角色.暴击概率 = 源角色.暴击概率;
        目标角色.暴击伤害 = 源角色.暴击伤害;
        目标角色.闪避率 = 源角色.闪避率;
        
        // 继承掌握属性
        目标角色.火焰掌握 = 源角色.火焰掌握;
        目标角色.冰霜掌握 = 源角色.冰霜掌握;
        目标角色.雷电掌握 = 源角色.雷电掌握;
        目标角色.神圣掌握 = 源角色.神圣掌握;
        目标角色.黑暗掌握 = 源角色.黑暗掌握;
        目标角色.毒掌握 = 源角色.毒掌握;
        目标角色.宠物掌握 = 源角色.宠物掌握;
        
        // 继承其他属性
        目标角色.maxhp = 源角色.maxhp;
        目标角色.maxmp = 源角色.maxmp;
        目标角色.hp = 源角色.hp;
        目标角色.mp = 源角色.mp;
        目标角色.吸血 = 源角色.吸血;
        目标角色.反弹伤害 = 源角色.反弹伤害;
        目标角色.hp回复 = 源角色.hp回复;
        目标角色.mp回复 = 源角色.mp回复;
        目标角色.冷却缩减 = 源角色.冷却缩减;
        目标角色.成长 = 源角色.成长;
        目标角色.品质 = 源角色.品质;
        目标角色.已保留职业 = 源角色.已保留职业;
        目标角色.转生次数 = 源角色.转生次数;
        目标角色.exp = 源角色.exp;
        目标角色.maxexp = 源角色.maxexp;
        目标角色.Cname = 源角色.Cname;
        目标角色.isboy = 源角色.isboy;
        目标角色.核心属性.Clear();
        foreach (character.属性 属性 in 源角色.核心属性)
        {
            目标角色.核心属性.Add(属性);
        }
        目标角色.职业匹配核心属性();
        目标角色.刷新被动和装备属性();
    }
    
    /// <summary>
    /// 通用的装备槽位转移方法
    /// </summary>
    /// <param name="原槽位">原角色装备槽位</param>
    /// <param name="新槽位">新角色装备槽位</param>
    /// <param name="获取新槽位Transform">获取新角色装备槽位Transform的委托</param>
    /// <param name="新角色">接收装备的新角色</param>
    private static void 转移装备槽(
        ref EquipBase 原槽位,
        ref EquipBase 新槽位,
        Func<装备层, Transform> 获取新槽位Transform,
        character 新角色)
    {
        // An empty source slot is skipped.
        if (原槽位 == null) return;
        
        EquipBase 装备 = 原槽位;
        
        // With no 装备层 or no slot transform, the item stays where it was and both fields are left
        // unchanged; only a log is written.
        if (新角色.装备层 != null)
        {
            // 获取新角色的装备槽位容器
            Transform 新槽位Parent = 获取新槽位Transform(新角色.装备层);
            
            if (新槽位Parent != null)
            {
                GameObject 被转移装备GO = 装备.gameObject;
                // Moves the item under the new slot at its origin, sets the wearer, stores it in
                // the new field, then clears the source field.
                装备.transform.SetParent(新槽位Parent);
                装备.transform.localPosition = Vector3.zero;
                装备.穿戴者 = 新角色;
                新槽位 = 装备;
                原槽位 = null;
                Debug.Log($"[转职] 装备已转移: {被转移装备GO.name} -> {新角色.name}");
            }
            else
            {
                Debug.LogWarning($"[转职] 新角色装备槽位Transform为空，无法转移装备: {装备.name}");
            }
        }
        else
        {
            Debug.LogError($"[转职] 新角色装备层为空，无法转移装备: {装备.name}");
        }
    }
}
