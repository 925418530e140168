/*
 * Drives a character card in the recruit and new-save screens. Both click handlers move the
 * attached 角色 into a scene layer and place it at a random spot scaled by the scene zoom. They then
 * build a 技能层 child holding copies of the skill prefabs, reset physics and mark it as a player
 * character. Click_购买角色 also checks gold and the party cap, charges 价格, and then refreshes or
 * closes the recruit UI. Click_创建角色 is the new-save path: it assigns an ID, gives a class weapon
 * through 创建专属武器 and notifies the save. Both clicks do nothing while child 9 of this card is
 * active.
 */
using I2.Loc;
using TMPro;
using System.Collections;
using UnityEngine;

public class 创建角色预制体 : MonoBehaviour
{
    public GameObject 角色;
    public GameObject 普攻;
    public GameObject 战技;
    public GameObject 被动;

    /// <summary>
    /// Gold charged by Click_购买角色, checked with 检查金币余额 before it is deducted.
    /// </summary>
    public int 价格;
    public TextMeshProUGUI 价格文本;
    public TextMeshProUGUI 等级;//界面UI有效
    public Sprite 可以购买材质;
    public Sprite 不可以购买材质;

    /// <summary>
    /// 为玩家创建对应职业的专属武器
    /// </summary>
    public void 创建专属武器()
    {
        if (角色 != null)
        {
            character 角色组件 = 角色.GetComponent<character>();

            // 获取装备掉率配置组件
            装备掉率配置 掉率配置 = 层级.Instance.标题画面.GetComponent<标题画面>().掉落管理;

            // 根据职业选择对应的武器预制体
            GameObject 武器预制体 = null;
            if (角色组件.角色职业 == character.职业.战士)
            {
                武器预制体 = 掉率配置.剑;
            }
            else if (角色组件.角色职业 == character.职业.弓箭手)
            {
                武器预制体 = 掉率配置.弓;
            }
            else if (角色组件.角色职业 == character.职业.法师)
            {
                武器预制体 = 掉率配置.杖;
            }

            if (武器预制体 != null)
            {
                // 使用对象池创建武器
                GameObject 武器 = 装备对象池辅助.创建装备(
                    武器预制体,
                    Vector3.zero,
                    层级.Instance.掉落层
                );

                if (武器 != null)
                {
                    // 获取武器的品质并生成随机属性
                    EquipBase 装备管理器 = 武器.GetComponent<EquipBase>();
                    if (装备管理器 != null)
                    {
                        // Level and quality are set before 生成随机装备数值 runs, so the stats are rolled
                        // after both are assigned.
                        装备管理器.等级 = 掉率配置.获取等级();
                        装备管理器.品质 = 掉率配置.判断品质();
                        装备管理器.生成随机装备数值(false);

                    }
                }

                // This log runs whenever a prefab was found, even if the pool returned no object.
                Debug.Log($"为{角色组件.角色职业}创建了专属武器");
            }
        }
    }

    public void Click_购买角色()
    {
        // While child 9 of this card is active, the click is ignored entirely.
        if (!transform.GetChild(9).gameObject.activeSelf)
        {
            声音.Instance.播放UI按钮();

            招募 招募组件 = 层级.Instance.招募UI != null ? 层级.Instance.招募UI.GetComponent<招募>() : null;
            // Without 招募UI the cap is 0, so the hire fails the cap check and shows the "full"
            // prompt.
            int 总人数 = 招募组件 != null ? 招募组件.获取总人数() : 0;
            int 当前人数 = 获取当前总人数();

            // 检查金币和人数
            if (GamePlay.Instance.检查金币余额(价格) && 当前人数 < 总人数)
            {
                // Gold is deducted only after both the gold check and the cap check pass.
                GamePlay.Instance.减少金币(价格);
                // 将招募的角色加入玩家层
                if (层级.Instance.玩家层.childCount + 层级.Instance.复活区.childCount < 4)
                {
                    // At most 4 characters go to 玩家层 plus 复活区. For example, with 3 in 玩家层 and 1 in
                    // 复活区 the sum is 4, so the new character goes to 待战区.
                    Debug.Log("设置玩家层");
                    // worldPositionStays is false, so the localPosition set below is measured from
                    // the layer.
                    角色.transform.SetParent(层级.Instance.玩家层, false);
                }
                else
                {
                    Debug.Log("设置待战层");
                    角色.transform.SetParent(层级.Instance.待战区, false);
                }

                //布局UI的缩放比例
                float 土地缩放比例 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
                float 图片y坐标 = -2.7f * 土地缩放比例;
                // Example: with 场景缩放 1.5, y is -4.05 and x is random in [-10.5, 10.5].
                float 图片x坐标 = Random.Range(-7f * 土地缩放比例, 7f * 土地缩放比例);

                // Requires child 0 of the character to carry a SortingGroup; its order is set to
                // 12.
                角色.transform.GetChild(0).GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = 12;

                // 设置角色的位置和缩放，使其符合土地系统的布局
                角色.transform.localPosition = new Vector3(图片x坐标, 图片y坐标, 0);
                角色.transform.localScale = new Vector3(1f, 1f, 1f);


                // 创建并设置技能层
                GameObject 技能层 = new GameObject();
                技能层.name = "技能层";
                // 技能表 is pointed at the new layer before the skill prefabs are instantiated under
                // it.
                角色.GetComponent<character>().技能表 = 技能层.transform;
                技能层.transform.SetParent(角色.transform);

                // Each of the three skill prefabs is optional; a null one is simply skipped.
                if (普攻 != null)
                {
                    GameObject 角色普攻 = Instantiate(普攻, 技能层.transform);
                }
                if (战技 != null)
                {
                    GameObject 角色战技 = Instantiate(战技, 技能层.transform);
                }
                if (被动 != null)
                {
                    GameObject 角色被动 = Instantiate(被动, 技能层.transform);
                }

                // 恢复刚体物理属性
                Rigidbody2D 刚体 = 角色.GetComponent<Rigidbody2D>();
                if (刚体 != null)
                {
                    // The body is reset to dynamic with gravity 1 and no leftover linear or
                    // angular velocity.
                    刚体.bodyType = RigidbodyType2D.Dynamic;
                    刚体.gravityScale = 1f;
                    刚体.linearVelocity = Vector2.zero;
                    刚体.angularVelocity = 0f;
                }

                // 恢复碰撞体
                CapsuleCollider2D 碰撞体 = 角色.GetComponent<CapsuleCollider2D>();

                // Turns the capsule back into a solid collider.
                碰撞体.isTrigger = false; // 恢复物理碰撞

                // 标记为玩家角色且重新启用行为
                character 角色组件 = 角色.GetComponent<character>();
                if (角色组件 != null)
                {
                    角色组件.标记为玩家角色();
                    角色组件.允许行为 = true;
                }

                //重新实例化技能下所有技能
                角色.GetComponent<character>().实例化技能();
                角色.GetComponent<character>().刷新被动和装备属性();
                角色.GetComponent<character>().开始回复();

                //播放进入场景提示UI
                GameObject 进入提示UI = Instantiate(层级.Instance.进入场景提示UI, 层级.Instance.子弹层);
                TextMeshProUGUI 文字 = 进入提示UI.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
                文字.text = LocalizationManager.GetTranslation("雇佣_招募成功") ;
                进入提示UI.transform.localPosition = new Vector3(0, 0, 0);

                // 重置当前刷新次数
                层级.Instance.招募UI.GetComponent<招募>().当前刷新次数 = 0;

                // 刷新初始角色列表
                层级.Instance.招募UI.GetComponent<招募>().刷新初始角色();

                // 清空角色框容器
                层级.Instance.角色框父级.刷新容器();

                // 关闭通用招募UI
                层级.Instance.招募UI.SetActive(false);

                // 猎头招募：关闭猎头窗口；普通招募隐藏角色框并检查是否重新打开招募界面。
                猎头招募 猎头实例 = GetComponentInParent<猎头招募>();
                // A card inside a 猎头招募 window closes that window. Otherwise the recruit frame is
                // hidden, and the recruit screen may reopen one frame later.
                if (猎头实例 != null)
                {
                    猎头实例.关闭窗口();
                }
                else
                {
                    // 招募界面显示（重新激活通用招募UI，刷新角色列表）
                    if (层级.Instance.招募角色框 != null)
                    {
                        层级.Instance.招募角色框.SetActive(false); // 先隐藏
                    }
                    检查并自动重新打开招募界面();
                }

                // 通知新手指引：雇佣完成
                if (新手引导管理器.Instance != null)
                {
                    新手引导管理器.Instance.购买角色完成();
                }

                // 建立人脉：雇用一名战友 +1
                try
                {
                    // Any exception from the achievement counter is swallowed, so the hire that
                    // has already happened still completes.
                    Steam成就管理器.记录简历招募(1);
                }
                catch { }
            }
            else if (当前人数 >= 总人数)
            {
                // The party-full check comes first, so this message shows even when gold is also
                // short.
                显示招募提示("招募_人数已满", "人数已满");
            }
            else
            {
                // Reached only when there is room but 检查金币余额 fails.
                显示招募提示("家园新版_金币不足", "金币不足");
            }


        }

    }

    /// <summary>
    /// New-save path. There is no gold or cap check, and the character always goes to 玩家层. Steps
    /// run in order: skills, layout reset, physics, ID and flags, collider and rigidbody enabled,
    /// weapon, then save notification.
    /// </summary>
    public void Click_创建角色()
    {
        if (!transform.GetChild(9).gameObject.activeSelf)
        {
            声音.Instance.播放UI按钮();
            角色.transform.SetParent(层级.Instance.玩家层, false);

            //布局UI的缩放比例
            float 土地缩放比例 = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;
            float 图片y坐标 = -2.7f * 土地缩放比例;
            float 图片x坐标 = Random.Range(-7f * 土地缩放比例, 7f * 土地缩放比例);

            // 设置角色的位置和缩放，使其符合土地系统的布局
            角色.transform.localPosition = new Vector3(图片x坐标, 图片y坐标, 0);
            角色.transform.localScale = new Vector3(1f, 1f, 1f);

            // 创建并设置技能层
            GameObject 技能层 = new GameObject();
            技能层.name = "技能层";
            角色.GetComponent<character>().技能表 = 技能层.transform;
            // Unlike Click_购买角色, the skill layer here is parented with worldPositionStays false.
            技能层.transform.SetParent(角色.transform, false);

            if (普攻 != null)
            {
                GameObject 角色普攻 = Instantiate(普攻, 技能层.transform);
            }
            if (战技 != null)
            {
                GameObject 角色战技 = Instantiate(战技, 技能层.transform);
            }
            if (被动 != null)
            {
                GameObject 角色被动 = Instantiate(被动, 技能层.transform);
            }

            // 自动还原布局（调用设置UI的还原布局功能）
            层级.Instance.设置UI.GetComponent<设置UI>().Click_还原布局();

            // 恢复刚体物理属性
            Rigidbody2D 刚体 = 角色.GetComponent<Rigidbody2D>();
            if (刚体 != null)
            {
                刚体.bodyType = RigidbodyType2D.Dynamic;
                刚体.gravityScale = 1f;
                刚体.linearVelocity = Vector2.zero;
                刚体.angularVelocity = 0f;
            }

            // 标记为玩家角色且重新启用行为，并保证碰撞体和刚体处于启用状态
            character 角色组件 = 角色.GetComponent<character>();
            if (角色组件 != null)
            {
                // 角色ID未分配时，从存档生成持久ID
                if (角色组件.角色ID <= 0 && 层级.Instance != null && 层级.Instance.存档 != null)
                {
                    // An ID is generated only when the current one is 0 or less. If 生成角色ID throws,
                    // the ID keeps its old value.
                    try { 角色组件.角色ID = 层级.Instance.存档.生成角色ID(); } catch { }
                }

                // 清除残留的等待唤醒标记
                角色组件.等待唤醒 = false;
                角色组件.标记为玩家角色();
                角色组件.允许行为 = true;
            }
            CapsuleCollider2D 碰撞体 = 角色.GetComponent<CapsuleCollider2D>();
            if (碰撞体 != null)
            {
                碰撞体.enabled = true;
                // The collider and the rigidbody simulation are explicitly switched back on here,
                // not just set to solid.
                碰撞体.isTrigger = false; // 恢复物理碰撞
            }
            if (刚体 != null)
            {
                刚体.simulated = true;
            }

            // 创建专属武器
            创建专属武器();

            if (层级.Instance != null && 层级.Instance.存档 != null)
            {
                // Notified last, after the weapon has been created.
                层级.Instance.存档.完成新建存档角色创建();
            }

        }

    }

    /// <summary>
    /// 检查是否需要自动重新打开招募界面
    /// </summary>
    private void 检查并自动重新打开招募界面()
    {
        // If none of the three recruit frames is active, the recruit screen is reopened on the
        // next frame through a coroutine.
        bool 是否有技能选择框激活 = false;

        // 检查所有技能选择框是否激活
        if (层级.Instance.招募角色框 != null && 层级.Instance.招募角色框.activeSelf)
            是否有技能选择框激活 = true;
        if (层级.Instance.招募角色框2 != null && 层级.Instance.招募角色框2.activeSelf)
            是否有技能选择框激活 = true;
        if (层级.Instance.招募角色框3 != null && 层级.Instance.招募角色框3.activeSelf)
            是否有技能选择框激活 = true;

        // 如果没有技能选择框激活，重新打开招募界面
        if (!是否有技能选择框激活)
        {
            // The coroutine runs on a long-lived host, so it is not tied to this card.
            UnityEngine.MonoBehaviour 协程宿主 = 获取协程宿主();
            if (协程宿主 != null)
            {
                协程宿主.StartCoroutine(延迟重新打开招募界面());
            }
            else
            {
                Debug.LogWarning("创建角色预制体: 未能找到协程宿主，无法自动重新打开招募界面");
            }
        }
    }

    private IEnumerator 延迟重新打开招募界面()
    {
        // Waiting one frame makes 招募UI reactivate only after the click handler has already
        // deactivated it.
        yield return null;

        if (层级.Instance?.招募UI != null)
        {
            层级.Instance.招募UI.SetActive(true);
            招募 招募组件 = 层级.Instance.招募UI.GetComponent<招募>();
            if (招募组件 != null)
            {
                招募组件.打开佣兵市场ui();
            }
        }
    }

    /// <summary>
    /// 获取当前招募总人数（玩家层 + 复活区 + 待战区）
    /// </summary>
    private int 获取当前总人数()
    {
        // Null-safe sum of children in 玩家层, 复活区 and 待战区. Each missing layer counts as 0.
        int 当前人数 = 0;
        if (层级.Instance?.玩家层 != null)
        {
            当前人数 += 层级.Instance.玩家层.childCount;
        }
        if (层级.Instance?.复活区 != null)
        {
            当前人数 += 层级.Instance.复活区.childCount;
        }
        if (层级.Instance?.待战区 != null)
        {
            当前人数 += 层级.Instance.待战区.childCount;
        }
        return 当前人数;
    }

    /// <summary>
    /// 显示招募提示文本（复用 招募.提示猎头没材料 文本框）
    /// </summary>
    private void 显示招募提示(string key, string fallback)
    {
        招募 招募组件 = 层级.Instance?.招募UI != null ? 层级.Instance.招募UI.GetComponent<招募>() : null;
        if (招募组件 == null || 招募组件.提示猎头没材料 == null)
        {
            return;
        }

        string 文本 = LocalizationManager.GetTranslation(key);
        // A missing translation, empty or returned as the key itself, ends up as empty text.
        if (string.IsNullOrEmpty(文本) || 文本 == key)
        {
            文本 = string.Empty;
        }

        招募组件.提示猎头没材料.SetActive(true);
        TextMeshProUGUI 文本组件 = 招募组件.提示猎头没材料.GetComponent<TextMeshProUGUI>();
        if (文本组件 != null)
        {
            文本组件.text = 文本;
        }
    }

    /// <summary>
    /// 获取可用于启动协程的宿主，防止对象正在销毁时调用失效
    /// </summary>
    private UnityEngine.MonoBehaviour 获取协程宿主()
    {
        if (层级.Instance != null)
        {
            // Preference order is the 层级 singleton, then GamePlay. This card is used only if it is
            // active and enabled; otherwise the result is null.
            return 层级.Instance;
        }

        if (GamePlay.Instance != null)
        {
            return GamePlay.Instance;
        }

        if (!isActiveAndEnabled)
        {
            return null;
        }

        return this;
    }
}
