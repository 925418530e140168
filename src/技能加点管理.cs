/*
 * Drives one skill slot's upgrade button and hover tooltip for the character shown in 单独角色属性框. A
 * short left click upgrades once through 技能点击. Holding past 长按触发时间 makes Update upgrade repeatedly
 * through 尝试升级一次 until one attempt fails or the pointer is released. Each upgrade checks the level
 * requirement from 计算等级需求, the character's skill level cap, and the gold or diamond balance chosen
 * by 技能成长. It then spends the cost, calls 技能成长.升级 and adds one level. 鼠标进入 fills 技能对比提示 by
 * comparing the skill with a clone one level higher under 临时层, and 鼠标离开 hides the panel and
 * destroys those clones.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class 技能加点管理 : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Press state shared by the pointer callbacks and Update; times use Time.unscaledTime, so
    /// holding still counts while Time.timeScale is 0.
    /// </summary>
    private bool 正在按下 = false;
    private float 按下开始时间 = 0f;
    private bool 持续学习模式 = false;
    private float 上次学习时间 = 0f;

    /// <summary>
    /// Skill being upgraded, carrying 技能成长 plus SkillBase (active) or 被动技能 (passive); 获取升级前的技能描述
    /// reloads it from the sibling 技能图标UI.
    /// </summary>
    public GameObject 对应技能;
    public int 加点消耗;
    public string 升级前技能描述;
    public string 升级后技能描述;
    /// <summary>
    /// Preview clone made by 获取升级后的技能描述; the previous one is destroyed before each new clone.
    /// </summary>
    public GameObject 升级后技能;
    /// <summary>
    /// Both are written by 计算等级需求; 技能点击 reads 满足升级 as the last call left it, without recomputing.
    /// </summary>
    public int 等级需求;
    public bool 满足升级;
    public Transform 临时层;

    [Header("长按持续学习设置")]
    public float 长按触发时间 = 2f; // 长按2秒后开始持续学习
    /// <summary>
    /// Update checks this once per frame, so at most one upgrade happens per frame however small
    /// the interval is.
    /// </summary>
    public float 持续学习间隔 = 0.016f; // 持续学习时每次升级的间隔（秒）

    private const string 物理类型颜色 = "#FF8A65";
    private const string 魔法类型颜色 = "#59C7FF";
    private const string 召唤类型颜色 = "#7ED957";

    void Update()
    {
        // 持续学习逻辑
        if (正在按下 && 对应技能 != null)
        {
            // The hold switches to repeat mode only once, e.g. pressed at 10.0 s it starts
            // repeating from 12.0 s with the default 2 s.
            float 按下时长 = Time.unscaledTime - 按下开始时间;
            
            // 检查是否达到长按触发时间
            if (!持续学习模式 && 按下时长 >= 长按触发时间)
            {
                持续学习模式 = true;
                上次学习时间 = Time.unscaledTime;
            }
            
            // 执行持续学习
            if (持续学习模式 && Time.unscaledTime - 上次学习时间 >= 持续学习间隔)
            {
                上次学习时间 = Time.unscaledTime;

                // 执行一次学习
                if (!尝试升级一次())
                {
                    停止持续学习();
                }
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Only the left button starts timing, and each press starts back in single-click mode.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // 开始长按计时
            正在按下 = true;
            按下开始时间 = Time.unscaledTime;
            持续学习模式 = false;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // 如果不是持续学习模式，执行单次点击
            if (!持续学习模式)
            {
                技能点击();
            }
            
            // 停止持续学习
            停止持续学习();
        }
    }

    // 停止持续学习
    private void 停止持续学习()
    {
        正在按下 = false;
        持续学习模式 = false;
    }

    // 尝试升级一次技能
    private bool 尝试升级一次()
    {
        // 先检查是否满足条件
        计算等级需求();
        对应技能.GetComponent<技能成长>().计算升级消耗();

        if (!满足升级)
        {
            return false; // 不满足条件，停止升级
        }

        // 检查是否已达技能等级上限（10级 × 该技能品质）
        int 技能上限检查 = 层级.Instance.单独角色属性框.对应角色.技能等级上限;
        if (对应技能.GetComponent<SkillBase>())
        {
            if (对应技能.GetComponent<SkillBase>().等级 >= 技能上限检查)
            {
                return false; // 已达上限，停止升级
            }
        }
        else if (对应技能.GetComponent<被动技能>())
        {
            if (对应技能.GetComponent<被动技能>().等级 >= 技能上限检查)
            {
                return false; // 已达上限，停止升级
            }
        }

        bool 成功升级 = false;

        // 消耗金币 chooses the currency; the balance check comes before the deduction, so a short
        // balance spends nothing and returns false.
        if (对应技能.GetComponent<技能成长>().消耗金币)
        {
            if (GamePlay.Instance.检查金币余额(对应技能.GetComponent<技能成长>().升级消耗))
            {
                GamePlay.Instance.减少金币(对应技能.GetComponent<技能成长>().升级消耗);
                执行升级();
                成功升级 = true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            if (GamePlay.Instance.检查钻石余额(对应技能.GetComponent<技能成长>().升级消耗))
            {
                GamePlay.Instance.减少钻石(对应技能.GetComponent<技能成长>().升级消耗);
                执行升级();
                成功升级 = true;
            }
            else
            {
                return false;
            }
        }

        // After a success the slot's level text and the open tooltip are refreshed, so each
        // repeated step shows the new level and next cost.
        if (成功升级)
        {
            // 更新等级显示
            更新技能等级显示();
            // 刷新提示信息
            鼠标进入();
        }

        return 成功升级;
    }

    // 执行技能升级
    private void 执行升级()
    {
        // 技能成长.升级 runs before the level counter rises; a skill without SkillBase is taken as 被动技能.
        对应技能.GetComponent<技能成长>().升级();
        if (对应技能.GetComponent<SkillBase>())
        {
            对应技能.GetComponent<SkillBase>().等级 += 1;
        }
        else
        {
            对应技能.GetComponent<被动技能>().等级 += 1;
        }
    }

    // 更新技能等级显示
    private void 更新技能等级显示()
    {
        if (对应技能.GetComponent<SkillBase>())
        {
            // Child 2 of this slot holds the level label; the character's passive and equipment
            // stats are then recomputed for the new level.
            transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 对应技能.GetComponent<SkillBase>().等级.ToString();
        }
        else
        {
            transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 对应技能.GetComponent<被动技能>().等级.ToString();
        }
        层级.Instance.单独角色属性框.对应角色.刷新被动和装备属性();
    }

    // 临时层缓存：GameObject.Find是重操作，首次查找后缓存复用
    private static Transform _缓存临时层 = null;

    /// <summary>
    /// The static cache is shared by every slot; while no object named 临时层 exists it stays null and
    /// the search is retried on each call.
    /// </summary>
    public void 计算等级需求()
    {
        if (_缓存临时层 == null)
        {
            GameObject tempLayerObj = GameObject.Find("临时层");
            if (tempLayerObj != null)
            {
                _缓存临时层 = tempLayerObj.transform;
            }
        }
        临时层 = _缓存临时层;
        // Required character level is the skill level times 3 for passives and 战技, 2 for 普攻 and 5
        // for 终结技; e.g. a 战技 at level 4 needs character level 12.
        if(对应技能.GetComponent<被动技能>())
        {
            等级需求 = 对应技能.GetComponent<被动技能>().等级 * 3;
        }
        else
        {
            // A 技能种类 other than these three leaves 等级需求 at its previous value.
            switch(对应技能.GetComponent<SkillBase>().技能种类)
            {
                case SkillBase.种类.战技:
                    等级需求 = 对应技能.GetComponent<SkillBase>().等级 * 3;
                    break;
                case SkillBase.种类.普攻:
                    等级需求 = 对应技能.GetComponent<SkillBase>().等级 * 2;
                    break;
                case SkillBase.种类.终结技:
                    等级需求 = 对应技能.GetComponent<SkillBase>().等级 * 5;
                    break;
            }
        }
        
        if (层级.Instance.单独角色属性框.对应角色.level >= 等级需求)
        {
            满足升级 = true;
        }
        else
        {
            满足升级 = false;
        }

        // 检查是否已达技能等级上限（10级 × 该技能品质）
        int 技能上限 = 层级.Instance.单独角色属性框.对应角色.技能等级上限;
        if (对应技能.GetComponent<SkillBase>())
        {
            if (对应技能.GetComponent<SkillBase>().等级 >= 技能上限)
            {
                满足升级 = false;
            }
        }
        else if (对应技能.GetComponent<被动技能>())
        {
            if (对应技能.GetComponent<被动技能>().等级 >= 技能上限)
            {
                满足升级 = false;
            }
        }
    }

    public void 获取升级前的技能描述()
    {
        // Also reloads 对应技能 from the 技能图标UI on this object, so later steps use the skill this icon
        // currently shows.
        对应技能 = GetComponent<技能图标UI>().对应技能;
        if (对应技能.GetComponent<SkillBase>())
        {
            对应技能.GetComponent<SkillBase>().生成描述();
        }
        else
        {
            对应技能.GetComponent<被动技能>().生成描述();
        }
    }

    public void 获取升级后的技能描述()
    {
        // 清理上一个升级后技能实例，防止技能对象累积
        if (升级后技能)
        {
            Destroy(升级后技能);
        }

        // 获取技能等级上限
        int 技能等级上限 = 层级.Instance.单独角色属性框.对应角色.技能等级上限;

        if (对应技能.GetComponent<SkillBase>())
        {
            // The clone is raised one level, unless already at the cap, and then 技能成长.升级 is called
            // on it, so its description shows the next level's values without touching the real
            // skill.
            升级后技能 = Instantiate(对应技能, 临时层);
            // 如果当前技能等级已达上限，就不再增加等级（只显示当前状态）
            if (对应技能.GetComponent<SkillBase>().等级 < 技能等级上限)
            {
                升级后技能.GetComponent<SkillBase>().等级 += 1;
            }
            // The caster is copied over so the clone's description is built from the same owner.
            升级后技能.GetComponent<SkillBase>().释放者 = 对应技能.GetComponent<SkillBase>().释放者;
            升级后技能.GetComponent<技能成长>().升级();
            升级后技能.GetComponent<SkillBase>().生成描述();
        }
        else
        {
            升级后技能 = Instantiate(对应技能, 临时层);
            // 如果当前技能等级已达上限，就不再增加等级（只显示当前状态）
            if (对应技能.GetComponent<被动技能>().等级 < 技能等级上限)
            {
                升级后技能.GetComponent<被动技能>().等级 += 1;
            }
            升级后技能.GetComponent<技能成长>().升级();
            升级后技能.GetComponent<被动技能>().生成描述();
        }
    }

    public void 鼠标进入()
    {
        // 右键拖拽 HUD UI 时不弹技能对比提示（含本技能格子、下层提示框整条链传播）
        if (拖拽UI.正在右键拖拽任意UI)
        {
            return;
        }

        层级.Instance.技能对比提示框.SetActive(true);
        // Order matters: the descriptions, requirement and cost must be current before the panel
        // texts below read them.
        获取升级前的技能描述();
        获取升级后的技能描述();
        计算等级需求();
        技能对比提示 技能对比提示 = 层级.Instance.技能对比提示框.GetComponent<技能对比提示>();
        
        对应技能.GetComponent<技能成长>().计算升级消耗();

        // 检查是否达到技能等级上限（10级 × 该技能品质）
        int 技能等级上限 = 层级.Instance.单独角色属性框.对应角色.技能等级上限;
        bool 已达上限 = false;
        if (对应技能.GetComponent<SkillBase>())
        {
            已达上限 = 对应技能.GetComponent<SkillBase>().等级 >= 技能等级上限;
        }
        else if (对应技能.GetComponent<被动技能>())
        {
            已达上限 = 对应技能.GetComponent<被动技能>().等级 >= 技能等级上限;
        }

        // If a lookup yields empty text or echoes its key, the built-in Chinese text is used
        // instead.
        string 上限标记 = I2.Loc.LocalizationManager.GetTranslation("技能加点_已达上限");
        if (string.IsNullOrEmpty(上限标记) || 上限标记 == "技能加点_已达上限") 上限标记 = "已达上限";

        string 上限提示文本 = I2.Loc.LocalizationManager.GetTranslation("技能加点_等级上限提示");
        if (string.IsNullOrEmpty(上限提示文本) || 上限提示文本 == "技能加点_等级上限提示") 上限提示文本 = "技能等级上限：{0}";
        string 上限说明文本 = I2.Loc.LocalizationManager.GetTranslation("技能加点_上限说明");
        if (string.IsNullOrEmpty(上限说明文本) || 上限说明文本 == "技能加点_上限说明") 上限说明文本 = "(基础 10×品质 + 天赋加成)";

        // The cap line is appended to every state; e.g. a cap of 30 gives "技能等级上限：30" plus the
        // explanation in grey.
        string 上限行 = "\n<size=80%><color=#AAAAAA>" + string.Format(上限提示文本, 技能等级上限) + " " + 上限说明文本 + "</color></size>";

        // The cap takes priority over the level check; otherwise the character's level is shown
        // green or red against 等级需求, e.g. 8/12 in red.
        if (已达上限)
        {
            技能对比提示.等级需求.text = "<color=#FF6266>" + 上限标记 + "</color>" + 上限行;
        }
        else if (满足升级)
        {
            技能对比提示.等级需求.text = I2.Loc.LocalizationManager.GetTranslation("装备详情_等级需求") + ":" + 
                                        "<color=#ADF354>" + 层级.Instance.单独角色属性框.对应角色.level.ToString() + "</color>" +
                                        "/" + 等级需求.ToString() + 上限行;
        }
        else
        {
            技能对比提示.等级需求.text = I2.Loc.LocalizationManager.GetTranslation("装备详情_等级需求") + "：" + 
                                        "<color=#FF6266>" + 层级.Instance.单独角色属性框.对应角色.level.ToString() + "</color>" +
                                        "/" + 等级需求.ToString() + 上限行;
        }

        // The cost is coloured red when the balance cannot cover it and green when it can, and is
        // followed by the current balance.
        if (对应技能.GetComponent<技能成长>().消耗金币)
        {
            技能对比提示.消耗图标.sprite = 技能对比提示.金币;
            if (!GamePlay.Instance.检查金币余额(对应技能.GetComponent<技能成长>().升级消耗))
            {
                技能对比提示.消耗.text =  "<color=#FF6266>" + GamePlay.Instance.获取符号法显示文本(对应技能.GetComponent<技能成长>().升级消耗) + "</color>" + "/" + GamePlay.Instance.获取金币显示文本();
            }
            else
            {
                技能对比提示.消耗.text =  "<color=#ADF354>" + GamePlay.Instance.获取符号法显示文本(对应技能.GetComponent<技能成长>().升级消耗) + "</color>" + "/" + GamePlay.Instance.获取金币显示文本();
            }
        }
        else
        {
            技能对比提示.消耗图标.sprite = 技能对比提示.钻石;
            if (!GamePlay.Instance.检查钻石余额(对应技能.GetComponent<技能成长>().升级消耗))
            {
                技能对比提示.消耗.text = "<color=#FF6266>" + GamePlay.Instance.获取符号法显示文本(对应技能.GetComponent<技能成长>().升级消耗) + "</color>" + "/" + GamePlay.Instance.获取钻石显示文本();
            }
            else
            {
                技能对比提示.消耗.text = "<color=#ADF354>" + GamePlay.Instance.获取符号法显示文本(对应技能.GetComponent<技能成长>().升级消耗) + "</color>" + "/" + GamePlay.Instance.获取钻石显示文本();
            }
        }
        if (对应技能.GetComponent<SkillBase>())
        {
            SkillBase a = 对应技能.GetComponent<SkillBase>();
            技能对比提示.技能名字.text = I2.Loc.LocalizationManager.GetTranslation("技能_" + a.技能名);
            技能对比提示.原技能描述.GetComponent<TextMeshProUGUI>().text = a.完整描述;
            技能对比提示.升级后技能描述.GetComponent<TextMeshProUGUI>().text = 升级后技能.GetComponent<SkillBase>().完整描述;
            技能对比提示.原技能等级.GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("装备详情_当前等级") + "： Lv." + a.等级.ToString();
            // At the cap the clone keeps the current level, so the next-level line repeats it and
            // adds the cap mark.
            技能对比提示.升级后技能等级.GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("装备详情_下一等级") + "： Lv." + 升级后技能.GetComponent<SkillBase>().等级.ToString() + (已达上限 ? "（" + 上限标记 + "）" : "");
            技能对比提示.技能类型.text = 构建技能类型文本(a.类型);
        }
        else
        {
            被动技能 a =  对应技能.GetComponent<被动技能>();
            技能对比提示.技能名字.text = I2.Loc.LocalizationManager.GetTranslation("技能_" + a.技能名字);
            技能对比提示.原技能描述.GetComponent<TextMeshProUGUI>().text = a.完整描述;
            技能对比提示.升级后技能描述.GetComponent<TextMeshProUGUI>().text = 升级后技能.GetComponent<被动技能>().完整描述;
            技能对比提示.原技能等级.GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("装备详情_当前等级") + "： Lv." + a.等级.ToString();
            技能对比提示.升级后技能等级.GetComponent<TextMeshProUGUI>().text = I2.Loc.LocalizationManager.GetTranslation("装备详情_下一等级") + "： Lv." + 升级后技能.GetComponent<被动技能>().等级.ToString() + (已达上限 ? "（" + 上限标记 + "）" : "");
            技能对比提示.技能类型.text = 构建被动技能类型文本();
        }
        // Line spacing is recomputed after the texts change, because it depends on their line
        // count.
        技能对比提示.UpdateSpacing1();
        技能对比提示.UpdateSpacing2();
    }

    private string 构建技能类型文本(SkillBase.技能类型 类型)
    {
        // The enum name doubles as the localization key suffix and as the fallback text.
        string 类型Key = "技能_" + 类型.ToString();
        string 本地化类型 = I2.Loc.LocalizationManager.GetTranslation(类型Key);
        if (string.IsNullOrEmpty(本地化类型) || 本地化类型 == 类型Key) 本地化类型 = 类型.ToString();
        return "<color=" + 获取类型颜色(类型) + ">" + 本地化类型 + "</color>";
    }

    private string 构建被动技能类型文本()
    {
        string 类型Key = "技能_被动";
        string 本地化类型 = I2.Loc.LocalizationManager.GetTranslation(类型Key);
        if (string.IsNullOrEmpty(本地化类型) || 本地化类型 == 类型Key) 本地化类型 = "被动";
        return "<color=#FFD700>" + 本地化类型 + "</color>";
    }

    private string 获取类型颜色(SkillBase.技能类型 类型)
    {
        // An enum value without its own colour is drawn in white.
        switch (类型)
        {
            case SkillBase.技能类型.物理:
                return 物理类型颜色;
            case SkillBase.技能类型.魔法:
                return 魔法类型颜色;
            case SkillBase.技能类型.召唤:
                return 召唤类型颜色;
            default:
                return "#FFFFFF";
        }
    }

    /// <summary>
    /// A null skill counts as 物理; any pet mastery makes it 召唤 before the magic stats are checked;
    /// any magic damage, element mastery, mp or mp regen then makes it 魔法.
    /// </summary>
    private SkillBase.技能类型 推断被动技能类型(被动技能 技能)
    {
        if (技能 == null)
        {
            return SkillBase.技能类型.物理;
        }

        if (技能.宠物掌握 > 0)
        {
            return SkillBase.技能类型.召唤;
        }

        bool 魔法向被动 = 技能.最大魔法伤害 > 0 || 技能.最小魔法伤害 > 0 ||
            技能.火焰掌握 > 0 || 技能.冰霜掌握 > 0 || 技能.雷电掌握 > 0 ||
            技能.神圣掌握 > 0 || 技能.黑暗掌握 > 0 || 技能.毒掌握 > 0 ||
            技能.mp > 0 || 技能.mp回复 > 0;

        if (魔法向被动)
        {
            return SkillBase.技能类型.魔法;
        }

        return SkillBase.技能类型.物理;
    }

    public void 鼠标离开()
    {
        层级.Instance.技能对比提示框.SetActive(false);
        // Every child of 临时层 is destroyed here, including the preview clones made while hovering.
        if (临时层.childCount > 0)
        {
            foreach (Transform child in (临时层))
            {
                Destroy(child.gameObject);
            }
        }
    }

    public void 技能点击()
    {
        // 满足升级 comes from the last 计算等级需求 call (made by 鼠标进入 and 尝试升级一次), so a click without a
        // prior hover sees the stale value.
        if (满足升级)
        {
            // 检查是否已达技能等级上限（10级 × 该技能品质）
            int 技能上限检查 = 层级.Instance.单独角色属性框.对应角色.技能等级上限;
            if (对应技能.GetComponent<SkillBase>())
            {
                if (对应技能.GetComponent<SkillBase>().等级 >= 技能上限检查)
                {
                    return; // 已达上限，禁止升级
                }
            }
            else if (对应技能.GetComponent<被动技能>())
            {
                if (对应技能.GetComponent<被动技能>().等级 >= 技能上限检查)
                {
                    return; // 已达上限，禁止升级
                }
            }

            // If the chosen currency is short, nothing is spent and the level stays, but the label
            // and tooltip below are still refreshed.
            if (对应技能.GetComponent<技能成长>().消耗金币)
            {
                if (GamePlay.Instance.检查金币余额(对应技能.GetComponent<技能成长>().升级消耗))
                {
                    GamePlay.Instance.减少金币(对应技能.GetComponent<技能成长>().升级消耗);
                    对应技能.GetComponent<技能成长>().升级();
                    if (对应技能.GetComponent<SkillBase>())
                    {
                        对应技能.GetComponent<SkillBase>().等级 += 1;
                    }
                    else
                    {
                        对应技能.GetComponent<被动技能>().等级 += 1;
                    }
                }
            }
            else
            {
                if (GamePlay.Instance.检查钻石余额(对应技能.GetComponent<技能成长>().升级消耗))
                {
                    GamePlay.Instance.减少钻石(对应技能.GetComponent<技能成长>().升级消耗);
                    对应技能.GetComponent<技能成长>().升级();
                    if (对应技能.GetComponent<SkillBase>())
                    {
                        对应技能.GetComponent<SkillBase>().等级 += 1;
                    }
                    else
                    {
                        对应技能.GetComponent<被动技能>().等级 += 1;
                    }
                }
            }

            if (对应技能.GetComponent<SkillBase>())
            {
                transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 对应技能.GetComponent<SkillBase>().等级.ToString();
            }
            else
            {
                transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 对应技能.GetComponent<被动技能>().等级.ToString();
            }
            // The tooltip is rebuilt first so it shows the next level and cost; the character's
            // stats and property panel are updated after it.
            鼠标进入();
            层级.Instance.单独角色属性框.对应角色.刷新被动和装备属性();
            层级.Instance.单独角色属性框.刷新();
        }
    }
}
