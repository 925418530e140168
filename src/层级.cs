/*
 * A scene-wide singleton holds Inspector references to title, battle, inventory and management UI
 * objects, battle layers and job icons, and exposes them through Instance, which Awake sets.
 * Dismissing a character runs Click_解雇角色. It drops the character's equipment through 掉落角色装备,
 * clears home residence through 清除角色建筑入驻, credits 献祭值 as soul stones and destroys the object. It
 * then refreshes the roster and team UI a frame later in 等待删除. Static helpers clamp battle effect
 * sorting orders. The remaining lookups map a job to its icon, localized description and two
 * promotion jobs.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using I2.Loc;

public class 层级 : MonoBehaviour
{
    /// <summary>
    /// 战斗角色和技能的安全基础层级。敌人、玩家、宠物等战斗单位统一在这一层及以上排序。
    /// </summary>
    public const int 战斗角色基础层级 = 12;

    /// <summary>
    /// 战斗中所有粒子、飞字、buff 光圈、投射物等特效的最高排序层级。
    /// </summary>
    public const int 战斗特效最高层级 = 20;

    /// <summary>
    /// 将单个特效的排序层级限制在战斗特效最高层级以内。
    /// </summary>
    /// <param name="sortingOrder">原始排序层级。</param>
    /// <returns>不超过战斗特效最高层级的排序值。</returns>
    public static int 限制战斗特效层级(int sortingOrder)
    {
        // Only an upper bound is applied: 25 becomes 20, while 15 and any negative value pass
        // through unchanged.
        return Mathf.Min(sortingOrder, 战斗特效最高层级);
    }

    /// <summary>
    /// 将特效排序层级至少提升到指定层级，并统一限制最高层级。
    /// </summary>
    /// <param name="当前层级">当前排序层级。</param>
    /// <param name="最低层级">需要保证达到的最低排序层级。</param>
    /// <returns>被提升并限制后的排序值。</returns>
    public static int 提升并限制战斗特效层级(int 当前层级, int 最低层级)
    {
        // The clamp runs after the raise, so the cap wins over the minimum. Current 5 with minimum
        // 12 gives 12, but current 15 with minimum 25 gives 20.
        return 限制战斗特效层级(Mathf.Max(当前层级, 最低层级));
    }

    /// <summary>
    /// Stays null until Awake runs, and each Awake overwrites it, so with several instances the
    /// last one to wake is returned.
    /// </summary>
    public static 层级 Instance { get; private set; }
    public 存档 存档;
    public 角色表 角色表;
    public 技能层级表 技能管理器;
    public 特殊效果层 特殊效果;
    public Transform 屏幕UI;
    public CanvasScaler 主画布缩放器;
    public GameObject 标题画面;
    public GameObject 标题第一页;
    public GameObject 标题第二页;
    public GameObject 存档容器;
    public GameObject 更新公告;
    public GameObject 开始游戏按钮;
    public Transform 标题第二页容器;
    public Animator 标题骰子;
    public GameObject 标题第二页新角色UI;
    public GameObject 新角色UI技能图标;

    /// <summary>
    /// Written only by 获取两个升级职业. Callers read both fields after calling it, and a job without a
    /// branch there leaves the previous values in place.
    /// </summary>
    public character.职业 升级职业1;
    public character.职业 升级职业2;



    public GameObject 战斗画面;
    public GameObject 进入场景提示UI;
    // 财产
    public TextMeshProUGUI 钻石金额;
    public TextMeshProUGUI 金币金额;
    public TextMeshProUGUI 冒险等级;
    // 队员
    public 角色框父级 角色框父级;
    public 大角色属性框 单独角色属性框;
    // 背包
    public GameObject 仓库格子UI;
    public GameObject 装备提示框;
    public GameObject 背包;

    public GameObject 小提示框;
    public GameObject 不可拖拽提示框;
    public GameObject 介绍提示框;

    public GameObject 设置UI;
    public GameObject 退出UI;
    public GameObject 技能对比提示框;

    //解雇框
    public GameObject 解雇提示框;
    public GameObject 预解雇员工;

    public GameObject 队伍管理ui;

    public bool 奖励领取;

    public GameObject 招募UI;
    public GameObject 商店UI;
    public GameObject 冒险UI;
    public GameObject 排行榜UI;
    public GameObject 地图UI;
    public GameObject 删除存档UI;
    public int 选择的存档;

    public GameObject 招募读条框;
    public GameObject 招募角色框;
    public GameObject 招募角色框2;
    public GameObject 招募角色框3;

    public bool 招募三连简历模式;

    public GameObject 锻造UI;
    public GameObject 资源UI;
    public GameObject 天赋UI;

    public GameObject 护盾特效预制体;

    public Transform 敌人层;
    public Transform 玩家层;
    public Transform 子弹层;
    public Transform 飞字层;
    public Transform 场景层;
    public Transform 待战区;
    public Transform 复活区;
    public Transform 宠物区;
    public Transform 宠物层;
    public Transform 兔子层;
    public buff层级 buff层;
    public Transform 物品提示;

    public GameObject 转职UI;



    public Transform 掉落层;
    public GameObject 木牌锚点;
    public GameObject 家园UI;
    public GameObject 任务UI;

    public GameObject 资源提示框;
    public GameObject 图鉴ui;
    public Sprite 骑士;
    public Sprite 战士;
    public Sprite 狂战士;
    public Sprite 神眷者;
    public Sprite 牧师;
    public Sprite 主教;
    public Sprite 刺客;
    public Sprite 忍者;
    public Sprite 暗影猎手;
    public Sprite 守墓人;
    public Sprite 死亡骑士;
    public Sprite 死灵法师;
    public Sprite 弓箭手;
    public Sprite 猎人;
    public Sprite 精灵游侠;
    public Sprite 武僧;
    public Sprite 剑宗;
    public Sprite 气宗;
    public Sprite 法师;
    public Sprite 冰法师;
    public Sprite 雷法师;
    public Sprite 炼金术士;
    public Sprite 发明家;
    public Sprite 火焰术士;


    /// <summary>
    /// Click_解雇角色 adds this value to the soul stone resource when it is positive but never resets
    /// it, so other code must set it before each dismissal.
    /// </summary>
    public int 献祭值;
    public GameObject 灵魂石;

    public 装备掉率配置 掉率管理;
    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
    }

    public void Click_解雇角色()
    {
        // Equipment is dropped before the Destroy below, so every item is already moved under 掉落层
        // and unequipped when the character object is removed.
        声音.Instance.播放UI按钮();
        if (预解雇员工 != null)
        {
            CharacterBase 角色基础 = 预解雇员工.GetComponent<CharacterBase>();
            if (角色基础 != null)
            {
                掉落角色装备(角色基础, 预解雇员工.transform.position);
            }
            //清除角色在家园中的入驻信息，避免角色被删除后家园仍显示其ID或技能
            character 角色数据 = 预解雇员工.GetComponent<character>();
            if (角色数据 != null)
            {
                清除角色建筑入驻(角色数据);
            }
        }
        // Zero or negative values credit nothing, and the credit is skipped silently when GamePlay
        // or its resource object is missing.
        if (献祭值 > 0)
        {
            if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
            {
                GamePlay.Instance.资源.灵魂石 += 献祭值;
                GamePlay.Instance.资源.刷新资源();
            }
        }
        Destroy(预解雇员工);
        解雇提示框.SetActive(false);
        // Destroy takes effect after the current frame's update, so the refresh waits until the
        // frame ends; the roster and team lists then no longer contain the dismissed character.
        StartCoroutine(等待删除());
    }

    /// <summary>
    /// 清除角色在家园建筑槽中的入驻引用，防止角色被解雇/删除后家园仍显示其ID或技能
    /// </summary>
    /// <param name="目标角色">被解雇或删除的角色</param>
    private void 清除角色建筑入驻(character 目标角色)
    {
        if (目标角色 == null) return;

        // 清除建筑项槽位引用
        if (目标角色.正在入驻 != null)
        {
            建筑项 建筑 = 目标角色.正在入驻;
            // Only indexes 1 to 4 map to a building slot; any other index, such as -1, clears no
            // slot but still resets the character's own link below.
            switch (目标角色.入驻序号)
            {
                case 1: 建筑.入住角色1 = null; break;
                case 2: 建筑.入住角色2 = null; break;
                case 3: 建筑.入住角色3 = null; break;
                case 4: 建筑.入住角色4 = null; break;
            }
            目标角色.正在入驻 = null;
            目标角色.入驻序号 = -1;
        }

        // 清除家园存档中该角色ID的入驻记录
        if (家园系统.家园管理器.Instance == null) return;

        // This second pass works on the home save data, which stores residents as strings rather
        // than object references, so it is needed even after the building link is cleared.
        List<家园系统.建筑槽> 所有槽位 = 家园系统.家园管理器.Instance.获取所有建筑槽();
        if (所有槽位 == null) return;

        // 同时匹配角色ID和角色名（兼容不同入驻存储方式）
        string 角色ID字符串 = 目标角色.角色ID.ToString();
        bool 已修改 = false;
        foreach (家园系统.建筑槽 槽 in 所有槽位)
        {
            if (槽.入驻角色 == null) continue;
            for (int i = 0; i < 槽.入驻角色.Length; i++)
            {
                if (string.IsNullOrEmpty(槽.入驻角色[i])) continue;
                // An entry matches either the ID as text (ID 7 matches "7") or the GameObject
                // name. Every matching entry in every slot is cleared, duplicates included.
                if (槽.入驻角色[i] == 角色ID字符串 || 槽.入驻角色[i] == 目标角色.name)
                {
                    槽.入驻角色[i] = null;
                    已修改 = true;
                }
            }
        }
        // Saving happens only when at least one entry was cleared, so dismissing a character who
        // lived nowhere writes nothing.
        if (已修改)
        {
            家园系统.家园管理器.Instance.保存存档();
        }
    }
    public void 掉落角色装备(CharacterBase 角色, Vector3 掉落位置)
    {
        if(ScreenAdapter.Instance!=null){
            // The position is pulled inside the screen bounds with a 0.3 margin before anything
            // else, so drops never spawn off screen.
            掉落位置=ScreenAdapter.Instance.钳制世界坐标(掉落位置, 0.3f);
        }
        // On an early return the equipment slots are left filled, because slot clearing happens
        // only at the end of this method.
        if (角色 == null || 掉率管理 == null || 掉率管理.掉落物预制体 == null) return;

        // Slot order fixes the order in which drop objects are created: helmet, gloves, body,
        // legs, shoes, weapon, off-hand, accessory. Empty slots are skipped.
        EquipBase[] 装备列表 = new EquipBase[]
        {
            角色.头盔, 角色.手套, 角色.衣服, 角色.裤子,
            角色.鞋子, 角色.武器, 角色.副手, 角色.饰品
        };

        int 掉落计数 = 0;
        foreach (EquipBase 装备 in 装备列表)
        {
            if (装备 != null)
            {
                // 创建掉落物实例
                GameObject 掉落物实例=Instantiate(掉率管理.掉落物预制体, 掉率管理.transform);

                // A NaN or infinite coordinate leaves the drop at its instantiated position
                // instead of writing an invalid position into the transform.
                if(!float.IsNaN(掉落位置.x)&&!float.IsNaN(掉落位置.y)&&!float.IsInfinity(掉落位置.x)&&!float.IsInfinity(掉落位置.y)){
                    掉落物实例.transform.position=掉落位置;
                }
                掉落物 掉落物组件 = 掉落物实例.GetComponent<掉落物>();
                // The drop object must have its equipment assigned before 初始化掉落物 is called, since
                // the initializer is handed the equipment object here.
                掉落物组件.装备 = 装备.gameObject;
                掉落物组件.初始化掉落物();
                // Moving the item to 掉落层 detaches it from wherever it was parented, so it stays in
                // the scene once the character is destroyed.
                装备.transform.SetParent(掉落层);

                //根据背包设置决定是否自动拾取或出售
                if (GamePlay.Instance.库存管理 != null)
                {
                    // Either the auto-pickup flag or the auto-sell flag routes the drop through
                    // 自动拾取装备方法, which receives the drop component created above.
                    if (GamePlay.Instance.库存管理.自动拾取装备 || GamePlay.Instance.库存管理.自动出售装备)
                    {
                        GamePlay.Instance.库存管理.自动拾取装备方法(掉落物组件);
                    }
                }
                
                掉落计数=掉落计数+1;
            }
        }

        // 清空角色装备槽
        角色.头盔 = null;
        // Clearing all eight slots leaves the character with no references to items that now
        // belong to the drop layer.
        角色.手套 = null;
        角色.衣服 = null;
        角色.裤子 = null;
        角色.鞋子 = null;
        角色.武器 = null;
        角色.副手 = null;
        角色.饰品 = null;
    }
    public IEnumerator 等待删除()
    {
        yield return new WaitForEndOfFrame();
        角色框父级.刷新容器();
        // Needs a 队伍管理 component on 队伍管理ui; the roster refresh runs first, then the team panel.
        队伍管理ui.GetComponent<队伍管理>().刷新();
    }

    public void Click_取消解雇()
    {
        // Cancelling plays the error sound instead of the normal button sound and only hides the
        // dialog. 预解雇员工 is left as it was.
        声音.Instance.播放SE(声音.Instance.错误UI);
        解雇提示框.SetActive(false);
    }
    /// <summary>
    /// Covers the twenty-four jobs with an icon field. Any other value, or an icon field left
    /// unassigned in the Inspector, returns null.
    /// </summary>
    public Sprite 获取图标(character.职业 职业)
    {
        Sprite 图片 = null;
        switch (职业)
        {
            case character.职业.战士:
            图片 = 战士;
            break;
            case character.职业.狂战士:
            图片 = 狂战士;
            break;
            case character.职业.骑士:
            图片 = 骑士;
            break;
            case character.职业.牧师: 
            图片 = 牧师;
            break;
            case character.职业.主教:
            图片 = 主教;
            break;
            case character.职业.神眷者:
            图片 = 神眷者;
            break;
            case character.职业.刺客:
            图片 = 刺客;
            break;
            case character.职业.暗影猎手:
            图片 = 暗影猎手;
            break;
            case character.职业.忍者:
            图片 = 忍者;
            break;
            case character.职业.守墓人:
            图片 = 守墓人;
            break;
            case character.职业.死亡骑士:
            图片 = 死亡骑士;
            break;
            case character.职业.死灵法师:
            图片 = 死灵法师;
            break;
            case character.职业.弓箭手:
            图片 = 弓箭手;
            break;
            case  character.职业.猎人:
            图片 = 猎人;
            break;
            case  character.职业.精灵游侠:
            图片 = 精灵游侠;
            break;
            case  character.职业.武僧:
            图片 = 武僧;
            break;
            case  character.职业.剑宗:
            图片 = 剑宗;
            break;
            case  character.职业.气宗:
            图片 = 气宗;
            break;
            case  character.职业.法师:
            图片 = 法师;
            break;
            case  character.职业.冰法师:
            图片 = 冰法师;
            break;
            case  character.职业.雷法师:
            图片 = 雷法师;
            break;
            case  character.职业.炼金术士:
            图片 = 炼金术士;
            break;
            case  character.职业.发明家:
            图片 = 发明家;
            break;
            case  character.职业.火焰术士:
            图片 = 火焰术士;
            break;
        }
        return 图片;
    }
    /// <summary>
    /// Each key has the form "职业_" + job name + "描述", looked up through I2 Localization. A job
    /// outside the switch returns null.
    /// </summary>
    public string 获取职业描述(character.职业 职业)
    {
        string 描述 = null;
        switch (职业)
        {
            case character.职业.战士:
            描述 = LocalizationManager.GetTranslation("职业_战士描述");
            break;
            case character.职业.狂战士:
            描述 = LocalizationManager.GetTranslation("职业_狂战士描述");
            break;
            case character.职业.骑士:
            描述 = LocalizationManager.GetTranslation("职业_骑士描述");
            break;
            case character.职业.牧师: 
            描述 = LocalizationManager.GetTranslation("职业_牧师描述");
            break;
            case character.职业.主教:
            描述 = LocalizationManager.GetTranslation("职业_主教描述");
            break;
            case character.职业.神眷者:
            描述 = LocalizationManager.GetTranslation("职业_神眷者描述");
            break;
            case character.职业.刺客:
            描述 = LocalizationManager.GetTranslation("职业_刺客描述");
            break;
            case character.职业.暗影猎手:
            描述 = LocalizationManager.GetTranslation("职业_暗影猎手描述");
            break;
            case character.职业.忍者:
            描述 = LocalizationManager.GetTranslation("职业_忍者描述");
            break;
            case character.职业.守墓人:
            描述 = LocalizationManager.GetTranslation("职业_守墓人描述");
            break;
            case character.职业.死亡骑士:
            描述 = LocalizationManager.GetTranslation("职业_死亡骑士描述");
            break;
            case character.职业.死灵法师:
            描述 = LocalizationManager.GetTranslation("职业_死灵法师描述");
            break;
            case character.职业.弓箭手:
            描述 = LocalizationManager.GetTranslation("职业_弓箭手描述");
            break;
            case  character.职业.猎人:
            描述 = LocalizationManager.GetTranslation("职业_猎人描述");
            break;
            case  character.职业.精灵游侠:
            描述 = LocalizationManager.GetTranslation("职业_精灵游侠描述");
            break;
            case  character.职业.武僧:
            描述 = LocalizationManager.GetTranslation("职业_武僧描述");
            break;
            case  character.职业.剑宗:
            描述 = LocalizationManager.GetTranslation("职业_剑宗描述");
            break;
            case  character.职业.气宗:
            描述 = LocalizationManager.GetTranslation("职业_气宗描述");
            break;
            case  character.职业.法师:
            描述 = LocalizationManager.GetTranslation("职业_法师描述");
            break;
            case  character.职业.冰法师:
            描述 = LocalizationManager.GetTranslation("职业_冰法师描述");
            break;
            case  character.职业.雷法师:
            描述 = LocalizationManager.GetTranslation("职业_雷法师描述");
            break;
            case  character.职业.炼金术士:
            描述 = LocalizationManager.GetTranslation("职业_炼金术士描述");
            break;
            case  character.职业.发明家:
            描述 = LocalizationManager.GetTranslation("职业_发明家描述");
            break;
            case  character.职业.火焰术士:
            描述 = LocalizationManager.GetTranslation("职业_火焰术士描述");
            break;
        }
        return 描述;
    }

    /// <summary>
    /// Only the eight base jobs have branches, for example 法师 gives 冰法师 and 雷法师. Passing a promoted
    /// job changes neither field, so callers would read stale values.
    /// </summary>
    public void 获取两个升级职业(character.职业 职业)
    {
        switch (职业)
        {
            case character.职业.战士:
            升级职业1 = character.职业.狂战士;
            升级职业2 = character.职业.骑士;
            break;
            case character.职业.牧师:
            升级职业1 = character.职业.主教;
            升级职业2 = character.职业.神眷者;
            break;
            case character.职业.刺客:
            升级职业1 = character.职业.暗影猎手;
            升级职业2 = character.职业.忍者;
            break;
            case character.职业.守墓人:
            升级职业1 = character.职业.死灵法师;
            升级职业2 = character.职业.死亡骑士;
            break;
            case  character.职业.弓箭手:
            升级职业1 = character.职业.猎人;
            升级职业2 = character.职业.精灵游侠;
            break;
            case  character.职业.武僧:
            升级职业1 = character.职业.剑宗;
            升级职业2 = character.职业.气宗;
            break;
            case  character.职业.法师:
            升级职业1 = character.职业.冰法师;
            升级职业2 = character.职业.雷法师;
            break;
            case  character.职业.炼金术士:
            升级职业1 = character.职业.发明家;
            升级职业2 = character.职业.火焰术士;
            break;
        }
    }
    /// <summary>
    /// Each of the three recruit panels is null-checked on its own, so a missing panel does not
    /// stop the others from closing.
    /// </summary>
    public void 关闭招募角色框全部()
    {
        if (招募角色框 != null)
        {
            招募角色框.SetActive(false);
        }
        if (招募角色框2 != null)
        {
            招募角色框2.SetActive(false);
        }
        if (招募角色框3 != null)
        {
            招募角色框3.SetActive(false);
        }
    }
    void OnDestroy()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 清空引用
        存档 = null;
        角色表 = null;
        技能管理器 = null;
        特殊效果 = null;
    }
}
