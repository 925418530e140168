/*
 * Drives one character portrait in the party panel, showing HP, MP, EXP bars and numbers while the
 * character is alive, and a death overlay with a revive countdown while the character sits under
 * 层级.Instance.复活区. Update polls the bound character every frame and caches the last shown numbers,
 * so text is rebuilt only when a value changes. When the countdown in 检查复活倒计时 runs out, it
 * restores the character's stats, moves it back to 玩家层 and turns battle mode and spawning back on.
 * 初始化 must run after 角色 is set; it clones the character's visual into the portrait and creates the
 * skill icons. Clicking the portrait opens the backpack and points the single-character attribute
 * panel at this character.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 角色头像 : MonoBehaviour
{
    /// <summary>
    /// Update compares this against _上次绑定角色 each frame, so assigning a different character resets
    /// the display caches.
    /// </summary>
    public character 角色;
    public Transform 立绘;
    public Image 生命值条;
    public TextMeshProUGUI 生命数字;
    public TextMeshProUGUI 魔法数字;
    public TextMeshProUGUI 经验数字;
    public Image 魔法值条;
    public Image 经验值条;
    public TextMeshProUGUI 名称;
    public TextMeshProUGUI 等级;
    public TextMeshProUGUI 职业;
    public Transform 技能栏;
    public GameObject 技能预制体;
    /// <summary>
    /// Whole seconds left as last shown; also the length used to start a countdown that has no end
    /// time yet.
    /// </summary>
    public int 复活time = 30;
    public float 复活key = 1f;
    /// <summary>
    /// Denominator for the cooldown fill, so the fill goes from 1 down to 0 over this many seconds.
    /// </summary>
    public int 复活总时长 = 30;
    /// <summary>
    /// Time.time at which the countdown ends; any value at or below zero means no countdown has
    /// started.
    /// </summary>
    private float 复活结束时间戳 = -1f;
    public GameObject 死亡;
    public GameObject 复活UI;
    public Image 复活冷却;
    public TextMeshProUGUI 复活倒计时;
    public GameObject 蓝提示;
    /// <summary>
    /// MinValue sentinels never equal real values, so the first Update after a reset always writes
    /// every text.
    /// </summary>
    long _上次生命 = long.MinValue;
    long _上次最大生命 = long.MinValue;
    long _上次魔法 = long.MinValue;
    long _上次最大魔法 = long.MinValue;
    long _上次经验 = long.MinValue;
    long _上次最大经验 = long.MinValue;
    int _上次等级 = int.MinValue;
    character _上次绑定角色;
    void 重置头像显示缓存()
    {
        _上次生命 = long.MinValue;
        _上次最大生命 = long.MinValue;
        _上次魔法 = long.MinValue;
        _上次最大魔法 = long.MinValue;
        _上次经验 = long.MinValue;
        _上次最大经验 = long.MinValue;
        _上次等级 = int.MinValue;
    }
    /// <summary>
    /// Passing true also clears the timer, so the next death starts a fresh countdown instead of
    /// resuming an old end time.
    /// </summary>
    void 隐藏复活倒计时UI(bool 重置计时状态 = false)
    {
        if (复活UI != null && 复活UI.activeSelf)
        {
            复活UI.SetActive(false);
        }

        if (!重置计时状态)
        {
            return;
        }

        复活结束时间戳 = -1f;
        复活key = 0f;
        // A positive 复活总时长 is kept, for example 5 gives 5; zero or less falls back to 30, and the
        // result is never below 1.
        复活time = Mathf.Max(1, 复活总时长 > 0 ? 复活总时长 : 30);
        if (复活冷却 != null)
        {
            复活冷却.fillAmount = 0f;
        }
        if (复活倒计时 != null)
        {
            复活倒计时.text = string.Empty;
        }
    }
    void OnEnable()
    {
        // 蓝提示 must be assigned, since it is used without a null check here and in the two hover
        // handlers.
        蓝提示.SetActive(false);
        重置头像显示缓存();
    }
    public void 蓝鼠标进入()
    {
        蓝提示.SetActive(true);
    }
    public void 蓝鼠标退出()
    {
        蓝提示.SetActive(false);
    }
    void Update()
    {
        if (_上次绑定角色 != 角色)
        {
            _上次绑定角色 = 角色;
            重置头像显示缓存();
        }

        // Without a character or the hierarchy singletons, neither the death overlay nor the
        // countdown is shown.
        if (角色 == null || 角色.transform == null || 层级.Instance == null || 层级.Instance.复活区 == null)
        {
            隐藏复活倒计时UI(true);
            if (死亡.activeSelf) 死亡.SetActive(false);
            return;
        }

        // Being parented under 复活区 is the dead state; any other parent counts as alive.
        if (角色.transform.parent != 层级.Instance.复活区)
        {
            隐藏复活倒计时UI(true);
            if (死亡.activeSelf) 死亡.SetActive(false);
            long 当前生命 = 角色.true_hp;
            long 最大生命 = 角色.true_maxHP;
            long 当前魔法 = 角色.true_mp;
            long 最大魔法 = 角色.true_maxMP;
            long 经验 = 角色.exp;
            long 最大经验 = 角色.maxexp;
            int 当前等级 = 角色.level;

            // For example 50 of 200 HP gives 0.25; a maximum of 0 gives an empty bar instead of
            // dividing by zero.
            float 生命比例 = 最大生命 > 0 ? (float)当前生命 / (float)最大生命 : 0f;
            float 魔法比例 = 最大魔法 > 0 ? (float)当前魔法 / (float)最大魔法 : 0f;
            float 经验比例 = 最大经验 > 0 ? (float)经验 / (float)最大经验 : 0f;

            // Writing only on change avoids marking the image dirty every frame.
            if (!Mathf.Approximately(生命值条.fillAmount, 生命比例)) 生命值条.fillAmount = 生命比例;
            if (!Mathf.Approximately(魔法值条.fillAmount, 魔法比例)) 魔法值条.fillAmount = 魔法比例;
            if (!Mathf.Approximately(经验值条.fillAmount, 经验比例)) 经验值条.fillAmount = 经验比例;

            // Comparing against the cache avoids building a new string every frame.
            if (当前生命 != _上次生命 || 最大生命 != _上次最大生命)
            {
                生命数字.text = 当前生命 + "/" + 最大生命;
                _上次生命 = 当前生命;
                _上次最大生命 = 最大生命;
            }

            if (当前魔法 != _上次魔法 || 最大魔法 != _上次最大魔法)
            {
                魔法数字.text = 当前魔法 + "/" + 最大魔法;
                _上次魔法 = 当前魔法;
                _上次最大魔法 = 最大魔法;
            }

            if (经验 != _上次经验 || 最大经验 != _上次最大经验)
            {
                经验数字.text = 经验 + "/" + 最大经验;
                _上次经验 = 经验;
                _上次最大经验 = 最大经验;
            }

            if (当前等级 != _上次等级)
            {
                等级.text = 当前等级.ToString();
                _上次等级 = 当前等级;
            }
        }
        else
        {
            // Dead state: both bars are forced to zero and the texts show 0 over the current
            // maximum.
            if (!死亡.activeSelf) 死亡.SetActive(true);
            if (!Mathf.Approximately(生命值条.fillAmount, 0f)) 生命值条.fillAmount = 0f;
            if (!Mathf.Approximately(魔法值条.fillAmount, 0f)) 魔法值条.fillAmount = 0f;

            long 最大生命 = 角色.true_maxHP;
            long 最大魔法 = 角色.true_maxMP;

            // The cache is set to 0, so this text is written once on death and again only if the
            // maximum changes; on return to life the live branch sees a differing value and
            // rewrites it.
            if (_上次生命 != 0 || 最大生命 != _上次最大生命)
            {
                生命数字.text = "0/" + 最大生命;
                _上次生命 = 0;
                _上次最大生命 = 最大生命;
            }

            if (_上次魔法 != 0 || 最大魔法 != _上次最大魔法)
            {
                魔法数字.text = "0/" + 最大魔法;
                _上次魔法 = 0;
                _上次最大魔法 = 最大魔法;
            }

            if (!复活UI.activeSelf) 复活UI.SetActive(true);
            // The countdown only advances while Update calls it in the dead state; nothing else
            // drives it each frame.
            检查复活倒计时();
        }
    }
    //监听鼠标进入
    public void 鼠标进入()
    {
        // DOTween scale over 0.2 seconds; 鼠标离开 tweens back to 1.
        transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.2f);
    }
    /// <summary>
    /// Starts a countdown of at least one second, so 0 or a negative value becomes 1 second ending
    /// at Time.time + 1.
    /// </summary>
    public void 设置复活倒计时(int 秒数)
    {
        复活time = Mathf.Max(1, 秒数);
        复活总时长 = 复活time;
        复活key = 0f;
        复活结束时间戳 = Time.time + 复活time;
    }
    /// <summary>
    /// Does nothing unless the character is under 复活区; the first call after death without an end
    /// time starts one of 复活time seconds.
    /// </summary>
    public void 检查复活倒计时()
    {
        if (角色 == null || 角色.transform == null || 层级.Instance == null || 层级.Instance.复活区 == null)
        {
            return;
        }

        if (角色.transform.parent != 层级.Instance.复活区)
        {
            return;
        }

        if (复活结束时间戳 <= 0f)
        {
            复活结束时间戳 = Time.time + Mathf.Max(1, 复活time);
        }

        // For example, with the end at 100 and Time.time at 97.3, 2.7 seconds remain, the text
        // shows 3 and the fill is 2.7 / 30 = 0.09.
        float 剩余时间 = Mathf.Max(0f, 复活结束时间戳 - Time.time);
        复活time = Mathf.Max(0, Mathf.CeilToInt(剩余时间));
        复活冷却.fillAmount = 剩余时间 / Mathf.Max(1f, 复活总时长);
        复活倒计时.text = 复活time.ToString();

        // Only when the remaining time reaches zero does the code below revive the character.
        if (剩余时间 > 0f)
        {
            return;
        }

        // Defaults go back to 30 seconds for the next death.
        复活time = 30;
        复活总时长 = 30;
        复活key = 0f;
        复活结束时间戳 = -1f;
        // Revival restores full HP and MP, moves the character to 玩家层 at its local origin and
        // turns gravity and actions back on.
        角色.true_hp = 角色.true_maxHP;
        角色.true_mp = 角色.true_maxMP;
        角色.transform.SetParent(层级.Instance.玩家层);
        角色.transform.localPosition = new Vector3(0f, 0f, 0f);
        角色.GetComponent<Rigidbody2D>().gravityScale = 1;
        //允许行动
        角色.允许行为 = true;
        角色.等待唤醒 = false;
        隐藏复活倒计时UI(true);
        角色.状态 = 角色状态.闲置;
        角色.gameObject.SetActive(true);
        角色.清空自身所有Buff();
        角色.开始复活敌人Buff免疫();
        角色.刷新技能();
        角色.刷新被动和装备属性();
        // Battle mode is turned on, and spawning is turned back on unless a boss fight is running.
        if (!GamePlay.Instance.战斗模式)
        {
            GamePlay.Instance.战斗模式 = true;
        }
        if (!GamePlay.Instance.刷怪.刷怪开关 && !GamePlay.Instance.是BOSS战)
        {
            GamePlay.Instance.刷怪.刷怪开关 = true;
        }
        // Leaves the character under 玩家层 even if one of the calls above changed its parent.
        if (角色.transform.parent != 层级.Instance.玩家层) 角色.transform.SetParent(层级.Instance.玩家层);



    }
    //监听鼠标退出
    public void 鼠标离开()
    {
        transform.DOScale(new Vector3(1f, 1f, 1f), 0.2f);
    }

    public void 初始化()
    {
        角色.GetComponent<character>().改变颜色(character.角色颜色.普通);
        Transform 立绘源 = 获取头像立绘源();
        if (立绘源 == null)
        {
            Debug.LogWarning($"[角色头像] 找不到立绘源: 角色={角色?.Cname}, 职业={角色?.角色职业}");
            return;
        }
        // The cloned visual goes into a fresh container under 立绘, so the container can carry scale
        // and offset separately from the clone.
        GameObject 立绘容器 = 幻化UI立绘工具.创建立绘容器(立绘, "");

        GameObject 立绘prefab = Instantiate(立绘源.gameObject, 立绘容器.transform); //实例化立绘                                    

        UI立绘特效清理工具.处理为UI立绘(立绘prefab);

        if (角色.使用幻化)
        {
            // A source with negative x scale gets +1 and any other gets -1, so the container's x
            // sign is the opposite of the source's; the configured scale multiplies the base 0.6
            // and the offset is added to a 0.28 upward shift.
            float 幻化朝向符号 = 立绘源.localScale.x < 0 ? 1f : -1f;
            float 幻化缩放 = 1f;
            Vector3 幻化偏移 = Vector3.zero;
            幻化UI立绘工具.尝试获取配置(角色, out 幻化缩放, out 幻化偏移);
            立绘容器.transform.localScale = new Vector3(0.6f * 幻化朝向符号 * 幻化缩放, 0.6f * 幻化缩放, 0.6f * 幻化缩放);
            立绘容器.transform.localPosition = new Vector3(0, 0.28f, 0) + 幻化偏移;
            立绘prefab.transform.localScale = Vector3.one;
            立绘prefab.transform.localPosition = Vector3.zero;
        }
        else
        {
            立绘容器.transform.localScale = Vector3.one;
            立绘容器.transform.localPosition = Vector3.zero;
            立绘prefab.transform.localScale = new Vector3(1f, 1f, 1f);
            立绘prefab.transform.localPosition = new Vector3(0f, 0f, 0f);
        }

        var 立绘精灵容器 = 立绘prefab.GetComponent<UnityEngine.Rendering.SortingGroup>();
        if (立绘精灵容器 != null)
        {
            //让这个立绘的层级的层级高一点
            立绘精灵容器.sortingOrder = 12;
        }
        // Quality 1 to 7 each picks a name colour; any other value uses the same colour as 7.
        名称.text = 角色.品质 switch
        {
            1 => $"<color=#FFFFFF>{角色.Cname}</color>",
            2 => $"<color=#ADF354>{角色.Cname}</color>",
            3 => $"<color=#A0E2FF>{角色.Cname}</color>",
            4 => $"<color=#EEC9F9>{角色.Cname}</color>",
            5 => $"<color=#F5C24D>{角色.Cname}</color>",
            6 => $"<color=#FF6266>{角色.Cname}</color>",
            7 => $"<color=#FF00CF>{角色.Cname}</color>",
            _ => $"<color=#FF00CF>{角色.Cname}</color>"
        };
        等级.text = 角色.level.ToString();
        // The class name is shown through the localisation key "职业_" followed by the enum name.
        职业.text = I2.Loc.LocalizationManager.GetTranslation("职业_" + 角色.角色职业.ToString());
        //生成技能图标    
        角色.刷新技能();
        if (角色.普攻 != null)
        {
            创建技能图标(角色.普攻.gameObject);
        }
        if (角色.战技)
        {
            创建技能图标(角色.战技.gameObject);
        }
        if (角色.终结技)
        {
            创建技能图标(角色.终结技.gameObject);
        }

        if (角色.被动技能)
        {
            创建技能图标(角色.被动技能.gameObject);
        }
    }

    /// <summary>
    /// Picks what to clone: the 幻化 appearance layer when in use, else the first active child
    /// holding any SpriteRenderer (inactive ones included), else the first child, else the
    /// character root; it returns null only when the character is missing.
    /// </summary>
    Transform 获取头像立绘源()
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

        Transform 第一个子物体 = null;
        for (int i = 0; i < 角色.transform.childCount; i++)
        {
            Transform child = 角色.transform.GetChild(i);
            if (child == null)
            {
                continue;
            }

            if (第一个子物体 == null)
            {
                第一个子物体 = child;
            }

            if (child.gameObject.activeSelf && child.GetComponentsInChildren<SpriteRenderer>(true).Length > 0)
            {
                return child;
            }
        }

        if (第一个子物体 != null)
        {
            return 第一个子物体;
        }

        return 角色.transform;
    }
    /// <summary>
    /// The prefab must carry 技能图标UI and 同步技能进度UI, with images at children 0 and 1 and a text at
    /// child 2; an object without SkillBase must carry 被动技能.
    /// </summary>
    public void 创建技能图标(GameObject 技能)
    {
        GameObject 技能图标UI = Object.Instantiate(技能预制体, 技能栏);
        技能图标UI.GetComponent<技能图标UI>().对应技能 = 技能;
        if (技能.GetComponent<SkillBase>())
        {
            技能图标UI.GetComponent<同步技能进度UI>().对应技能 = 技能.GetComponent<SkillBase>();
            技能图标UI.transform.GetChild(0).GetComponent<Image>().sprite = 技能.GetComponent<SkillBase>().icon;
            技能图标UI.transform.GetChild(1).GetComponent<Image>().sprite = 技能.GetComponent<SkillBase>().icon;
            技能图标UI.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text
   = I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<SkillBase>().技能名);
        }
        else
        {
            技能图标UI.transform.GetChild(0).GetComponent<Image>().sprite = 技能.GetComponent<被动技能>().icon;
            技能图标UI.transform.GetChild(1).GetComponent<Image>().sprite = 技能.GetComponent<被动技能>().icon;
            技能图标UI.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text
        = I2.Loc.LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<被动技能>().技能名字);
        }



    }
    /// <summary>
    /// Hides every UI in 需要隐藏的UI, keeping the backpack if it is open; the attribute panel is
    /// refreshed only if it was closed or showed another character, otherwise the backpack is
    /// opened and the panel bound and refreshed.
    /// </summary>
    public void Click_点击头像()
    {
        ///先关闭所有UI
        控件 控件 = GamePlay.Instance.控件;
        声音.Instance.播放UI按钮();
        bool 背包已打开 = 层级.Instance.背包 != null && 层级.Instance.背包.activeSelf;
        foreach (GameObject item in 控件.需要隐藏的UI)
        {
            if (背包已打开 && item == 层级.Instance.背包)
            {
                continue;
            }

            item.SetActive(false);
        }

        if (背包已打开)
        {
            bool 原本已打开 = 层级.Instance.单独角色属性框.gameObject.activeSelf;
            层级.Instance.单独角色属性框.gameObject.SetActive(true);
            if (!原本已打开 || 层级.Instance.单独角色属性框.对应角色 != 角色)
            {
                层级.Instance.单独角色属性框.对应角色 = 角色;
                层级.Instance.单独角色属性框.刷新();
            }
        }
        else
        {
            GamePlay.Instance.Click_打开背包();
            层级.Instance.单独角色属性框.对应角色 = 角色;
            层级.Instance.单独角色属性框.刷新();
        }

        if (层级.Instance.天赋UI != null && 层级.Instance.天赋UI.activeSelf)
        {
            天赋UI 天赋UI = 层级.Instance.天赋UI.GetComponent<天赋UI>();
            if (天赋UI != null)
            {
                天赋UI.刷新(false);
            }
        }
    }
}
