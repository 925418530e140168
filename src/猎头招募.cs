/*
 * Rolls a random recruit into the first slot of 容器 each time this object is enabled, then lets the
 * player keep or dismiss it. 创建随机角色项 clears the slot's old portrait and skill icons, picks a class
 * and portrait, and instantiates the portrait. It sets quality through 获取品质, which reads and
 * updates a pity counter in the active save slot. It then draws skills, fills the name, class and
 * icon UI, and starts 延迟显示属性 to write HP, MP and stats a moment later. 要角色 passes the result to
 * the slot's purchase click, and 解雇角色 refunds 2 简历 and destroys the portrait. 关闭窗口 and 解雇角色 both
 * end in 检查并自动重新打开招募界面, which reopens the recruit UI one frame later on a host that stays active.
 */
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 猎头招募 : MonoBehaviour
{
    public 层级 层级;
    public Transform 容器;
    /// <summary>
    /// Holds the last portrait instance created, so that 解雇角色 can destroy it.
    /// </summary>
    public GameObject 新角色;

    /// <summary>
    /// Every enable rolls a fresh character, replacing whatever the slot showed before.
    /// </summary>
    private void OnEnable()
    {

        创建随机角色项();
    }



    public void 创建随机角色项()
    {
        // Only slot index 0 of 容器 is ever filled, and every child lookup below is relative to that
        // slot.
        int 指定的容器位置 = 0;

        if (容器 == null)
        {
            Debug.LogError("猎头招募: 容器为空!");
            return;
        }
        if (容器.childCount <= 指定的容器位置)
        {
            Debug.LogError("猎头招募: 容器子对象数量不足!");
            return;
        }
        创建角色预制体 创建角色 = 容器.GetChild(指定的容器位置).GetComponent<创建角色预制体>();

        if (创建角色 == null)
        {
            Debug.LogError("猎头招募: 无法获取创建角色预制体组件!");
            return;
        }

        // Skills are cleared first, so a slot that draws no 战技 or 被动 this time does not keep the
        // previous roll's.
        创建角色.普攻 = null;
        创建角色.战技 = null;
        创建角色.被动 = null;

        int 随机职业 = Random.Range(0, 8); // 0-7: 弓箭手, 法师, 战士, 牧师, 刺客, 守墓人, 炼金术士, 武僧

        // Outside the 正式 version the roll is redrawn from 0 to 4, so only the first five classes
        // in the switch can appear.
        if (GamePlay.Instance.版本 != GamePlay.游戏版本.正式)
        {
            随机职业 = Random.Range(0, 5);
        }

        List<GameObject> 立绘表 = new List<GameObject>();
        character.职业 职业类型 = character.职业.刺客; // 默认值

        switch (随机职业)
        {
            case 0:
                立绘表 = 层级.Instance.角色表.弓箭手立绘表;
                职业类型 = character.职业.弓箭手;
                break;
            case 1:
                立绘表 = 层级.Instance.角色表.法师立绘表;
                职业类型 = character.职业.法师;
                break;
            case 2:
                立绘表 = 层级.Instance.角色表.战士立绘表;
                职业类型 = character.职业.战士;
                break;
            case 3:
                立绘表 = 层级.Instance.角色表.牧师立绘表;
                职业类型 = character.职业.牧师;
                break;
            case 4:
                立绘表 = 层级.Instance.角色表.刺客立绘表;
                职业类型 = character.职业.刺客;
                break;
            case 5:
                立绘表 = 层级.Instance.角色表.守墓人立绘表;
                职业类型 = character.职业.守墓人;
                break;
            case 6:
                立绘表 = 层级.Instance.角色表.炼金术士立绘表;
                职业类型 = character.职业.炼金术士;
                break;
            case 7:
                立绘表 = 层级.Instance.角色表.武僧立绘表;
                职业类型 = character.职业.武僧;
                break;
        }
        // Object.Destroy is deferred to the end of the frame, so destroying children while
        // iterating them does not disturb the loop.
        if (容器.GetChild(指定的容器位置).GetChild(1).childCount > 0)//Layout_立绘
        {
            foreach (Transform child in 容器.GetChild(指定的容器位置).GetChild(1))
            {
                Object.Destroy(child.gameObject);
            }
        }
        if (容器.GetChild(指定的容器位置).GetChild(4).childCount > 0)//Layout_技能图标UI
        {
            foreach (Transform child in 容器.GetChild(指定的容器位置).GetChild(4))
            {
                Object.Destroy(child.gameObject);
            }
        }

        // The returned value is the exclusive upper bound for Random.Range; for example, a maximum
        // of 5 picks an index from 0 to 4.
        int 立绘最大值 = 获取立绘最大值(职业类型);
        int 随机立绘编号 = Random.Range(0, 立绘最大值);

        // The instance is stored both on the slot's 创建角色预制体 and locally, parented under the slot's
        // child 1, then reset to zero position and unit scale.
        GameObject 佣兵立绘 = 创建角色.角色 = Instantiate(立绘表[随机立绘编号], 容器.GetChild(指定的容器位置).GetChild(1));
        佣兵立绘.transform.localPosition = new Vector3(0, 0, 0);
        佣兵立绘.transform.localScale = new Vector3(1, 1, 1);
        Rigidbody2D 碰撞体 = 佣兵立绘.GetComponent<Rigidbody2D>();
        // Zero gravity and a kinematic body keep the portrait fixed in the UI instead of being
        // moved by physics.
        碰撞体.gravityScale = 0;
        碰撞体.bodyType = RigidbodyType2D.Kinematic;
        新角色 = 佣兵立绘;

        character 角色类 = 佣兵立绘.GetComponent<character>();
        // The portrait's first child is drawn at sorting order 12 within its SortingGroup, and
        // this is set before the character component is checked.
        佣兵立绘.transform.GetChild(0).GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = 12;
        if (角色类 == null)
        {
            Debug.LogError("猎头招募: 无法获取角色类组件!");
            return;
        }

        // Any exception while generating the ID is swallowed, leaving 角色ID unchanged and letting
        // setup continue.
        try { 角色类.角色ID = 层级.Instance.存档.生成角色ID(); } catch { }

        角色类.角色职业 = 职业类型;

        int 角色品质 = 获取品质();
        角色类.品质 = 角色品质;

        // Class, quality and level 1 are all assigned before 初始化属性 runs.
        角色类.level = 1;
        角色类.初始化属性();

        角色类.立绘索引 = 随机立绘编号;
        角色类.立绘职业 = 角色类.角色职业;
        角色类.立绘职业已设置 = true;

        var 姓名Text = ((Component)容器.GetChild(指定的容器位置)).transform.GetChild(2).GetComponent<TextMeshProUGUI>();
        // Qualities 1 to 6 each get their own rich-text color; 7 and any other value share the
        // last color.
        switch (角色类.品质)
        {
            case 1:
                姓名Text.text = $"<color=#FFFFFF>{角色类.Cname}</color>";
                break;
            case 2:
                姓名Text.text = $"<color=#ADF354>{角色类.Cname}</color>";
                break;
            case 3:
                姓名Text.text = $"<color=#A0E2FF>{角色类.Cname}</color>";
                break;
            case 4:
                姓名Text.text = $"<color=#EEC9F9>{角色类.Cname}</color>";
                break;
            case 5:
                姓名Text.text = $"<color=#F5C24D>{角色类.Cname}</color>";
                break;
            case 6:
                姓名Text.text = $"<color=#FF6266>{角色类.Cname}</color>";
                break;
            case 7:
                姓名Text.text = $"<color=#FF00CF>{角色类.Cname}</color>";
                break;
            default:
                姓名Text.text = $"<color=#FF00CF>{角色类.Cname}</color>";
                break;
        } // 随机技能数量

        // Integer Random.Range excludes the maximum, so this is 0, 1 or 2. With 0 the character
        // keeps only the normal attack, 1 adds a 战技 and 2 adds a 被动, so a character never gets
        // both.
        int 随机技能数量 = Random.Range(0, 3);

        // 获取对应职业的技能列表

        List<GameObject> 普攻列表 = 层级.Instance.技能管理器.获得技能表(职业类型, "普通攻击");
        List<GameObject> 战技列表 = 层级.Instance.技能管理器.获得技能表(职业类型, "战技");
        List<GameObject> 被动列表 = 层级.Instance.技能管理器.获得技能表(职业类型, "被动技能"); // 随机选择普攻

        // Every character gets exactly one normal attack drawn from its class list.
        int 随机普攻编号 = Random.Range(0, 普攻列表.Count);
        GameObject 普攻 = 普攻列表[随机普攻编号];

        // Each skill icon is instantiated under the slot's child 4. Its child 0 receives the icon
        // sprite and its child 1 the name localized under the "技能_" prefix.
        GameObject 技能图标UI = Instantiate(层级.Instance.新角色UI技能图标, 容器.GetChild(指定的容器位置).GetChild(4));
        ((Component)技能图标UI.transform.GetChild(0)).GetComponent<UnityEngine.UI.Image>().sprite = 普攻.GetComponent<SkillBase>().icon;

        string 技能名称 = I2.Loc.LocalizationManager.GetTranslation("技能_" +普攻.GetComponent<SkillBase>().技能名);

        ((TMPro.TMP_Text)((Component)技能图标UI.transform.GetChild(1)).GetComponent<TextMeshProUGUI>()).text = 技能名称;
        技能图标UI.GetComponent<global::技能图标UI>().对应技能 = 普攻;
        // The chosen skill object is bound to the new character as its caster and stored on both
        // the slot and the character.
        普攻.GetComponent<SkillBase>().释放者 = 角色类;
        创建角色.普攻 = 普攻;
        角色类.普攻 = 普攻.GetComponent<SkillBase>(); // 随机选择战技

        if (随机技能数量 == 1)
        {
            int 随机战技编号 = Random.Range(0, 战技列表.Count);
            GameObject 战技 = 战技列表[随机战技编号];

            GameObject 战技图标UI = Instantiate(层级.Instance.新角色UI技能图标, 容器.GetChild(指定的容器位置).GetChild(4));
            ((Component)战技图标UI.transform.GetChild(0)).GetComponent<UnityEngine.UI.Image>().sprite = 战技.GetComponent<SkillBase>().icon;

            string 战技名称 = I2.Loc.LocalizationManager.GetTranslation("技能_" +战技.GetComponent<SkillBase>().技能名);

            ((TMPro.TMP_Text)((Component)战技图标UI.transform.GetChild(1)).GetComponent<TextMeshProUGUI>()).text = 战技名称;
            战技图标UI.GetComponent<global::技能图标UI>().对应技能 = 战技;
            创建角色.战技 = 战技;
            战技.GetComponent<SkillBase>().释放者 = 角色类;
            角色类.战技 = 战技.GetComponent<SkillBase>();
        }


        // 随机选择被动
        if (随机技能数量 == 2)
        {
            int 随机被动编号 = Random.Range(0, 被动列表.Count);
            GameObject 被动技能= 被动列表[随机被动编号];

            GameObject 被动技能UI = Instantiate(层级.Instance.新角色UI技能图标, 容器.GetChild(指定的容器位置).GetChild(4));
            ((Component)被动技能UI.transform.GetChild(0)).GetComponent<UnityEngine.UI.Image>().sprite = 被动技能.GetComponent<global::被动技能>().icon;

            string 被动名称= I2.Loc.LocalizationManager.GetTranslation("技能_" +被动技能.GetComponent<global::被动技能>().技能名字);

            ((TMPro.TMP_Text)((Component)被动技能UI.transform.GetChild(1)).GetComponent<TextMeshProUGUI>()).text = 被动名称;
            被动技能UI.GetComponent<global::技能图标UI>().对应技能 = 被动技能;
            创建角色.被动 = 被动技能;
            角色类.被动技能 = 被动技能.GetComponent<global::被动技能>();
        } // 设置职业及职业图标文本

        // 获取本地化职业名称

        string 职业名称 = I2.Loc.LocalizationManager.GetTranslation("职业_" +职业类型.ToString());

        ((TMPro.TMP_Text)((Component)容器.GetChild(指定的容器位置).GetChild(7)).GetComponent<TextMeshProUGUI>()).text = 职业名称;
        ((Component)容器.GetChild(指定的容器位置).GetChild(7)).GetComponent<职业文本>().职业 = 职业类型;
        ((Component)容器.GetChild(指定的容器位置).GetChild(8)).GetComponent<UnityEngine.UI.Image>().sprite = 层级.Instance.获取图标(职业类型);
        ((Component)容器.GetChild(指定的容器位置).GetChild(9)).gameObject.SetActive(false); // 设置价格
        // Recruits from this window cost nothing; child 9 of the slot is hidden on the line above.
        创建角色.价格 = 0;

        // 最后更新所有属性显示，确保血量和能量值正确显示
        角色类.刷新被动和装备属性();
        // After 刷新被动和装备属性 recomputes the maximums, current HP and MP are filled up to them.
        角色类.true_hp = 角色类.true_maxHP;
        角色类.true_mp = 角色类.true_maxMP;


        // The slot index and the character are passed in, so the delayed coroutine writes to the
        // same slot and character this call built.
        StartCoroutine(延迟显示属性(指定的容器位置, 角色类));
    }

    /// <summary>
    /// Waits 0.05 seconds, then writes max HP and MP into children 3 and 4 of the slot's child 3.
    /// It then hands that child's child 1 to GamePlay.显示角色属性. The childCount &gt; 4 test guarantees
    /// that indices 3 and 4 exist, and either text is skipped if it has no TextMeshProUGUI.
    /// </summary>
    public IEnumerator 延迟显示属性(int 序号, character 角色类)
    {

        yield return new WaitForSeconds(0.05f); // 稍作等待，确保显示正确的属性值

        Transform 属性父级 = ((Component)容器.GetChild(序号)).transform.GetChild(3);

        // 手动设置血量和能量值
        if (属性父级 != null && 属性父级.childCount > 4)
        {
            TextMeshProUGUI 血量文本 = ((Component)属性父级.GetChild(3)).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI 能量文本 = ((Component)属性父级.GetChild(4)).GetComponent<TextMeshProUGUI>();
            if (血量文本 != null)
            {
                血量文本.text = 角色类.true_maxHP.ToString();
            }
            if (能量文本 != null)
            {
                能量文本.text = 角色类.true_maxMP.ToString();
            }
        }
        Transform 属性容器 = ((Component)容器.GetChild(序号)).transform.GetChild(3).GetChild(1);
        GamePlay.Instance.显示角色属性(属性容器, 角色类);
    }

    /// <summary>
    /// Fallback for 要角色: waits 0.01 seconds, then triggers the purchase on the 创建角色预制体 of this
    /// object's first child.
    /// </summary>
    public IEnumerator 延迟获得角色()
    {
        yield return new WaitForSeconds(0.01f);
        ((Component)((Component)this).transform.GetChild(0)).GetComponent<创建角色预制体>().Click_购买角色();
    }



    /// <summary>
    /// Plays the button sound, hides this window, then decides whether the recruit UI should come
    /// back.
    /// </summary>
    public void 关闭窗口()
    {
        声音.Instance.播放UI按钮();
        gameObject.SetActive(false);
        检查并自动重新打开招募界面();
    }

    /// <summary>
    /// 检查是否需要自动重新打开招募界面，特殊处理天赐招募
    /// </summary>
    private void 检查并自动重新打开招募界面()
    {
        // 检查其他UI是否都已关闭（包括天赐招募UI）
        bool 需要重新打开 = true;

        // 检查招募角色框
        if (层级.Instance.招募角色框 != null && 层级.Instance.招募角色框.activeSelf)
        {
            // Any one visible recruit frame blocks reopening, and a null frame counts as closed.
            需要重新打开 = false;
        }

        // 检查招募角色框2
        if (层级.Instance.招募角色框2 != null && 层级.Instance.招募角色框2.activeSelf)
        {
            需要重新打开 = false;
        }

        // 检查招募角色框3
        if (层级.Instance.招募角色框3 != null && 层级.Instance.招募角色框3.activeSelf)
        {
            需要重新打开 = false;
        }

        // 如果没有其他招募UI打开，则重新打开招募界面
        if (需要重新打开)
        {
            // The window is already inactive here, and Unity cannot start a coroutine on an
            // inactive object, so a longer-lived host runs it.
            MonoBehaviour 协程宿主 = 获取协程宿主();
            if (协程宿主 != null)
            {
                协程宿主.StartCoroutine(延迟重新打开招募界面());
            }
            else
            {
                Debug.LogWarning("猎头招募: 未能找到协程宿主，无法自动重新打开招募界面");
            }
        }
    }

    /// <summary>
    /// 延迟重新打开招募界面，确保天赐招募完全关闭
    /// </summary>
    private IEnumerator 延迟重新打开招募界面()
    {
        // 等待一帧确保所有UI状态更新完成
        yield return null;

        // 重新打开招募界面
        if (层级.Instance?.招募UI != null)
        {
            // The recruit UI is activated before its script is fetched; if it has no 招募 component
            // it simply opens without the extra call.
            层级.Instance.招募UI.SetActive(true);
            var 招募脚本 = 层级.Instance.招募UI.GetComponent<招募>();
            if (招募脚本 != null)
            {
                // 调用幸运集市方法来确保按钮位置正确
                招募脚本.打开幸运集市ui();
            }
        }
    }

    /// <summary>
    /// 获取可用的协程宿主
    /// </summary>
    private MonoBehaviour 获取协程宿主()
    {
        // 优先使用 层级 实例
        if (层级.Instance != null)
        {
            // The singletons are preferred because they stay active after this window hides. The
            // last fallback is this component, used only if it is still active and enabled;
            // otherwise the method returns null.
            return 层级.Instance;
        }

        // 其次使用 GamePlay 实例
        if (GamePlay.Instance != null)
        {
            return GamePlay.Instance;
        }

        // 最后尝试使用当前组件（如果还活跃）
        if (this.isActiveAndEnabled)
        {
            return this;
        }

        return null;
    }

    public int 获取品质()
    {
        // Draws a quality from 3 to 7 with a pity rule kept in the active save slot, where the
        // counter counts draws since the last 7. At 49 the draw is forced to 7 and the counter
        // resets, so at the latest every 50th draw is a 7. For example, counter 48 with a roll of
        // 0.6 gives 4 and counter 49, and the next call returns 7 without rolling. A missing save
        // returns 3 and touches no counter.
        存档 存档管理 = 层级.Instance.存档;

        // 获取当前角色池的引用
        存档类 当前存档 = 获取当前存档(存档管理);

        if (当前存档 == null)
        {
            Debug.LogError("猎头招募: 无法获取当前存档!");
            return 3; // 默认返回最低品质
        }

        // 检查是否触发50抽保底
        if (当前存档.角色品质7保底计数 >= 49)
        {
            当前存档.角色品质7保底计数 = 0; // 重置保底计数
            Debug.Log("猎头招募: 触发50抽保底，必出品质7!");
            return 7; // 保底出品质7
        }

        // Random.value lies in [0, 1], and a value of exactly 1 falls into the final else and
        // gives 7.
        float 随机值 = Random.value;
        int 获得品质;

        if (随机值 < 0.5f)          // 0-0.5 (50%) → 品质3
        {
            获得品质 = 3;
        }
        else if (随机值 < 0.7f)      // 0.5-0.7 (20%) → 品质4
        {
            获得品质 = 4;
        }
        else if (随机值 < 0.85f)     // 0.7-0.85 (15%) → 品质5
        {
            获得品质 = 5;
        }
        else if (随机值 < 0.95f)     // 0.85-0.95 (10%) → 品质6
        {
            获得品质 = 6;
        }
        else                        // 0.95-1.0 (5%) → 品质7
        {
            获得品质 = 7;
        }

        // 如果抽到品质7，重置保底计数
        if (获得品质 == 7)
        {
            当前存档.角色品质7保底计数 = 0;
            Debug.Log("猎头招募: 抽到品质7，重置保底计数");
        }
        else
        {
            // 增加保底计数
            当前存档.角色品质7保底计数++;
            Debug.Log($"猎头招募: 未抽到品质7，保底计数: {当前存档.角色品质7保底计数}/50");
        }

        return 获得品质;
    }

    // 辅助方法：获取当前存档类
    private 存档类 获取当前存档(存档 存档管理)
    {
        // Maps 序号 0, 1 and 2 to save slots 1, 2 and 3; any other index or a null manager gives
        // null, which 获取品质 reports as an error.
        if (存档管理 == null) return null;

        switch (存档管理.序号)
        {
            case 0:
                return 存档管理.存档1;
            case 1:
                return 存档管理.存档2;
            case 2:
                return 存档管理.存档3;
            default:
                return null;
        }
    }


    public void 解雇角色()
    {
        // Dismissing refunds 2 简历 only when the resource UI exists, while the window closes and
        // the stored portrait is destroyed either way.
        资源UI 资源UI = GamePlay.Instance != null ? GamePlay.Instance.资源 : null;
        if (资源UI != null)
        {
            资源UI.简历 += 2;
            资源UI.刷新资源();
        }

        gameObject.SetActive(false);

        if (新角色 != null)
        {
            Object.Destroy(新角色);
        }

        检查并自动重新打开招募界面();
    }

    /// <summary>
    /// Spawns a drop holding a new 佣兵简历 near the first object of the player layer after checking
    /// every GamePlay reference it needs. Any missing reference logs an error and spawns nothing.
    /// </summary>
    private void 创建佣兵简历掉落物()
    {
        if (GamePlay.Instance == null || GamePlay.Instance.库存管理 == null || GamePlay.Instance.库存管理.佣兵简历 == null)
        {
            Debug.LogError("简历碎片使用失败：GamePlay或佣兵简历为空");
            return;
        }
        
        if (GamePlay.Instance.掉率配置 == null || GamePlay.Instance.掉率配置.掉落物预制体 == null)
        {
            Debug.LogError("简历碎片使用失败：掉率配置或掉落物预制体为空");
            return;
        }
        GameObject 创建新物品 = Object.Instantiate(GamePlay.Instance.掉率配置.掉落物预制体, GamePlay.Instance.掉率配置.transform);
        
        // 先安全地设置位置
        Vector3 玩家位置 = Vector3.zero;
        // The offset is random within ±1 on x and y; with no player object, the point stays at the
        // origin before clamping.
        if (层级.Instance.玩家层.childCount > 0)
        {
            玩家位置 = 层级.Instance.玩家层.GetChild(0).position + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
        }
        
        // 使用屏幕适配钳制位置
        if (ScreenAdapter.Instance != null)
        {
            // ScreenAdapter keeps the point on screen with a 0.3 margin, and a NaN or infinite
            // result is not applied, so the drop keeps its instantiated position.
            玩家位置 = ScreenAdapter.Instance.钳制世界坐标(玩家位置, 0.3f);
        }
        
        // 验证位置合理性
        if (!float.IsNaN(玩家位置.x) && !float.IsNaN(玩家位置.y) && 
            !float.IsInfinity(玩家位置.x) && !float.IsInfinity(玩家位置.y))
        {
            创建新物品.transform.position = 玩家位置;
        }
        
        掉落物 掉落物 = 创建新物品.GetComponent<掉落物>();
        if (掉落物 != null)
        {
            // The inner item is cloned, stored as the drop's 装备, initialised, then moved under the
            // drop layer. Either auto-pickup or auto-sell sends the drop to 自动拾取装备方法 at once.
            GameObject 新物品 = 掉落物.装备 = Object.Instantiate(GamePlay.Instance.库存管理.佣兵简历);
            掉落物.初始化掉落物();
            新物品.transform.SetParent(层级.Instance.掉落层);
            if (GamePlay.Instance.库存管理 != null)
            {
                if (GamePlay.Instance.库存管理.自动拾取装备 || GamePlay.Instance.库存管理.自动出售装备)
                {
                    GamePlay.Instance.库存管理.自动拾取装备方法(掉落物);
                }
            }
            
            Debug.Log("简历碎片合成成功：获得佣兵简历");
        }
        else
        {
            Debug.LogError("简历碎片使用失败：掉落物缺少掉落物组件");
            // A drop without the 掉落物 component is destroyed, so no empty object remains.
            Object.Destroy(创建新物品);
        }
    }

    public void 要角色()
    {
        // The search includes inactive children, so a hidden slot is still found; only when none
        // exists does the delayed lookup on child 0 run.
        var 购买预制 = GetComponentInChildren<创建角色预制体>(true);
        if (购买预制 != null)
        {
            购买预制.Click_购买角色();
        }
        else
        {
            StartCoroutine(延迟获得角色());
        }
    }

    public void 不要角色()
    {
        解雇角色();
    }

    /// <summary>
    /// Uses the class's configured default maximum. When that is zero or negative, or the class
    /// matches no case, it falls back to the length of the class's portrait list. For example,
    /// 法师默认最大值 0 with 6 portraits gives 6, and unlisted classes use an empty list and give 0.
    /// </summary>
    private int 获取立绘最大值(character.职业 职业)
    {
        int 最大值 = 0;
        switch (职业)
        {
            case character.职业.弓箭手:
                最大值 = 层级.Instance.角色表.弓箭手默认最大值;
                break;
            case character.职业.法师:
                最大值 = 层级.Instance.角色表.法师默认最大值;
                break;
            case character.职业.战士:
                最大值 = 层级.Instance.角色表.战士默认最大值;
                break;
            case character.职业.牧师:
                最大值 = 层级.Instance.角色表.牧师默认最大值;
                break;
            case character.职业.刺客:
                最大值 = 层级.Instance.角色表.刺客默认最大值;
                break;
            case character.职业.守墓人:
                最大值 = 层级.Instance.角色表.守墓人默认最大值;
                break;
            case character.职业.炼金术士:
                最大值 = 层级.Instance.角色表.炼金术士默认最大值;
                break;
            case character.职业.武僧:
                最大值 = 层级.Instance.角色表.武僧默认最大值;
                break;
            case character.职业.骑士:
                最大值 = 层级.Instance.角色表.骑士默认最大值;
                break;
        }
        if (最大值 <= 0)
        {
            List<GameObject> 立绘表;
            switch (职业)
            {
                case character.职业.弓箭手:
                    立绘表 = 层级.Instance.角色表.弓箭手立绘表;
                    break;
                case character.职业.法师:
                    立绘表 = 层级.Instance.角色表.法师立绘表;
                    break;
                case character.职业.战士:
                    立绘表 = 层级.Instance.角色表.战士立绘表;
                    break;
                case character.职业.牧师:
                    立绘表 = 层级.Instance.角色表.牧师立绘表;
                    break;
                case character.职业.刺客:
                    立绘表 = 层级.Instance.角色表.刺客立绘表;
                    break;
                case character.职业.守墓人:
                    立绘表 = 层级.Instance.角色表.守墓人立绘表;
                    break;
                case character.职业.炼金术士:
                    立绘表 = 层级.Instance.角色表.炼金术士立绘表;
                    break;
                case character.职业.武僧:
                    立绘表 = 层级.Instance.角色表.武僧立绘表;
                    break;
                case character.职业.骑士:
                    立绘表 = 层级.Instance.角色表.骑士立绘表;
                    break;
                default:
                    立绘表 = new List<GameObject>();
                    break;
            }
            最大值 = 立绘表.Count;
        }
        return 最大值;
    }
}
