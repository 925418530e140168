/*
 * Drives a character detail panel for 对应角色. 刷新 rebuilds the panel: a copy of the character's
 * portrait, the eight equipment slots, the name, level and job texts, the quality badge and a
 * four-entry skill bar, then sets the transfer and rebirth buttons. Update keeps the HP, MP and
 * experience bars, the quality badge and the attribute list current. It rewrites text only when
 * cached values change, and it throttles the attribute rebuild and skill-upgrade checks with
 * unscaled timers. The quality badge uses a shader material and a copied font material, both made
 * at runtime and destroyed in OnDestroy. Button handlers open the talent, rename, transfer and
 * rebirth screens; one-click equip either hands off to 库存管理 or runs a local coroutine that swaps
 * in the highest-scoring warehouse item for each slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



    /// <summary>
    /// Update and 刷新 do nothing while 对应角色 is null, so assign the character before calling 刷新 and
    /// the panel stays blank until then.
    /// </summary>
    public class 大角色属性框 : MonoBehaviour
    {

        public character 对应角色;//打开这个UI时界面上要显示的对应的角色

        public Transform 立绘层;//立绘的显示

        public 仓库格子 头;//显示的装备内容
        public 仓库格子 手;
        public 仓库格子 上衣;
        public 仓库格子 下衣;
        public 仓库格子 脚;
        public 仓库格子 饰品;
        public 仓库格子 武器;
        public 仓库格子 副手;
        /// <summary>
        /// Default empty-slot sprites for the offhand slot. When left unassigned, they are captured
        /// from the weapon slot's and offhand slot's blank sprites the first time 刷新副手空槽图标 runs.
        /// </summary>
        public Sprite 武器图标;
        public Sprite 盾牌图标;

        public TextMeshProUGUI 名称;//头像右侧显示的名称文本
        public TextMeshProUGUI 等级;//头像右侧显示的等级文本
        public TextMeshProUGUI 职业;//头像右侧显示的职业文本

        public TextMeshProUGUI 生命数字;//右侧生命文本
        public TextMeshProUGUI 魔法数字;//右侧魔法文本
        public TextMeshProUGUI 经验数字;//右侧等级文本

        public Image 品质背景颜色;
        public TextMeshProUGUI 品质文本;

        public Image 生命值条;//右侧生命值条
        public Image 魔法值条;//右侧魔法值条
        public Image 经验值条;//右侧等级值条

        public 属性容器 属性容器;//下方属性显示的容器
        public Transform 技能栏;//右侧的技能栏，显示的用来放置下面的技能预制体
        public GameObject 技能预制体;//技能的显示样式
        public GameObject 学习预制体;//学习中的样式，当没有学习过角色的相关技能时显示

        /// <summary>
        /// 刷新 overwrites this with the portrait copy it instantiates, so after the first refresh it
        /// holds that instance.
        /// </summary>
        public GameObject lh;//立绘预制体
        public GameObject 关闭;
        public 控件 控件;//界面中转职函数隐藏跳转对象会用到控件脚本中存储的已经打开的UI

        public GameObject 转职提示UI;//选择转职界面
        public GameObject 转职按钮;//打开转职界面的按钮
        public GameObject 转生按钮;//打开转生界面的按钮
        public GameObject 转生界面UI;//转生界面
        /// <summary>
        /// If left empty in the inspector, 同步转生界面控制器 takes it from the 转职UI component on 转生界面UI.
        /// </summary>
        public 转职UI 转生界面控制器;

        public Material 灰色;//无法使用时转职按钮的UI效果
        public Material 普通;//转职按钮可以使用的UI灰度
        public GameObject 等级不够提示;//鼠标移上转职按钮进行提示

        /// <summary>
        /// Only jobs listed here can make 允许显示转职按钮 return true.
        /// </summary>
        public List<character.职业> 可转职职业表;//根据人物职业展示可转职业
        public GameObject 学习技能框;//显示技能可升级等级文本内容
        public GameObject 改名框;//显示的改名界面
        
        /// <summary>
        /// These intervals and next-due times throttle Update: attributes rebuild at most every
        /// 0.25 s and skill upgrade badges at most every 0.2 s. Because they use unscaled time,
        /// they keep ticking while Time.timeScale is zero.
        /// </summary>
        private float 属性刷新间隔 = 0.25f;
        private float 下次属性刷新时间;
        private float 技能提示刷新间隔 = 0.2f;
        private float 下次技能提示刷新时间;
        /// <summary>
        /// Snapshot that 需要刷新技能可升级提示 compares against to catch level, skill cap or currency changes
        /// between timed refreshes. The starting values are sentinels that 记录技能提示刷新快照 overwrites on
        /// the first refresh.
        /// </summary>
        private int 上次角色等级 = -1;
        private int 上次技能等级上限 = -1;
        private long 上次金币 = long.MinValue;
        private long 上次钻石 = long.MinValue;
        /// <summary>
        /// What the bars and badge last showed. Update compares against these so TextMeshPro text
        /// is reassigned only on change; the long.MinValue and int.MinValue values force a rewrite
        /// after 重置面板数值缓存 or a character switch.
        /// </summary>
        private character 上次显示角色;
        private long 上次显示最大生命 = long.MinValue;
        private long 上次显示最大魔法 = long.MinValue;
        private long 上次显示经验 = long.MinValue;
        private long 上次显示最大经验 = long.MinValue;
        private int 上次显示品质 = int.MinValue;
        /// <summary>
        /// Materials this component creates with new Material and owns; OnDestroy releases them.
        /// </summary>
        private Material 品质背景材质;
        private Material 品质文本材质;
        /// <summary>
        /// Lazily cached lookups so GetComponent runs once instead of on every bind or refresh.
        /// </summary>
        private Button 转生按钮组件;
        private 皮肤特效UI _皮肤特效UI;

        /// <summary>
        /// Runs each time the panel is shown. It rebinds the rebirth click, resolves the rebirth
        /// controller and finds the quality widgets, then hides the transfer prompt, the rebirth
        /// screen and the rebirth button. The button stays hidden until 刷新 calls 刷新转生按钮.
        /// </summary>
        private void OnEnable()
        {
            绑定转生按钮事件();
            同步转生界面控制器();
            确保品质组件绑定();
            if (转职提示UI != null)
            {
                转职提示UI.SetActive(false);
            }
            // When a controller is known, its own GameObject is hidden; 转生界面UI is only the
            // fallback when no controller could be resolved.
            if (转生界面控制器 != null)
            {
                转生界面控制器.gameObject.SetActive(false);
            }
            else if (转生界面UI != null)
            {
                转生界面UI.SetActive(false);
            }
            if (转生按钮 != null)
            {
                转生按钮.SetActive(false);
            }
            // Clearing the cache makes the next Update rewrite HP, MP, experience and quality even
            // if the same character is still assigned.
            重置面板数值缓存();
            刷新皮肤特效入口();
        }

        /// <summary>
        /// Runtime materials are not freed along with the GameObject, so both are destroyed here
        /// and the fields cleared.
        /// </summary>
        private void OnDestroy()
        {
            if (品质背景材质 != null)
            {
                Destroy(品质背景材质);
                品质背景材质 = null;
            }
            if (品质文本材质 != null)
            {
                Destroy(品质文本材质);
                品质文本材质 = null;
            }
        }

        /// <summary>
        /// Called from both OnEnable and 刷新; it only logs a warning when the button or its Button
        /// component is missing.
        /// </summary>
        private void 绑定转生按钮事件()
        {
            if (转生按钮 == null)
            {
                Debug.LogWarning("[转生] 角色属性栏未强绑定转生按钮");
                return;
            }
            if (转生按钮组件 == null)
            {
                转生按钮组件 = 转生按钮.GetComponent<Button>();
            }
            if (转生按钮组件 == null)
            {
                Debug.LogWarning("[转生] 转生按钮缺少 Button 组件");
                return;
            }
            // Removing before adding keeps a single copy of this listener, even though the method
            // runs on every enable and every refresh.
            转生按钮组件.onClick.RemoveListener(Click_转生按钮);
            转生按钮组件.onClick.AddListener(Click_转生按钮);
        }

        private void 同步转生界面控制器()
        {
            // Only fills the controller when the inspector left it empty, so an explicit
            // assignment wins.
            if (转生界面控制器 == null && 转生界面UI != null)
            {
                转生界面控制器 = 转生界面UI.GetComponent<转职UI>();
            }
        }

        /// <summary>
        /// Resets only the bar and badge cache; the skill-hint snapshot and timers are left as they
        /// are.
        /// </summary>
        private void 重置面板数值缓存()
        {
            上次显示角色 = null;
            上次显示最大生命 = long.MinValue;
            上次显示最大魔法 = long.MinValue;
            上次显示经验 = long.MinValue;
            上次显示最大经验 = long.MinValue;
            上次显示品质 = int.MinValue;
        }
        /// <summary>
        /// Shows the talent screen through the 层级 singleton and asks its 天赋UI to refresh.
        /// </summary>
        public void click_天赋()
        {
            声音.Instance.播放UI按钮();
            层级.Instance.天赋UI.SetActive(true);
            层级.Instance.天赋UI.GetComponent<天赋UI>().刷新();
        }
        /// <summary>
        /// Checks the rename-card balance through 资源 first and only counts the inventory item when
        /// 资源 is null. With neither available, or with no card, the rename box stays closed and
        /// only a log line is written.
        /// </summary>
        public void Click_改名()
        {
            声音.Instance.播放UI按钮();

            bool 有足够改名卡 = false;
            if (GamePlay.Instance != null && GamePlay.Instance.资源 != null)
            {
                有足够改名卡 = GamePlay.Instance.资源.判断是否有足够(1, 资源UI.资源类型.改名卡);
            }
            else if (GamePlay.Instance != null && GamePlay.Instance.库存管理 != null)
            {
                有足够改名卡 = GamePlay.Instance.库存管理.获取物品数量("道具_改名卡") > 0;
            }

            if (有足够改名卡)
            {
                改名框.SetActive(true);
            }
            else
            {
                Debug.Log("没有改名卡，无法改名");
            }
        }
        
        /// <summary>
        /// Polls the character every frame, but only while one is assigned.
        /// </summary>
        private void Update()
        {
            if(对应角色 != null)
            {
                // Switching characters invalidates the cache, so every bar is rewritten for the
                // new character.
                if (上次显示角色 != 对应角色)
                {
                    上次显示角色 = 对应角色;
                    上次显示最大生命 = long.MinValue;
                    上次显示最大魔法 = long.MinValue;
                    上次显示经验 = long.MinValue;
                    上次显示最大经验 = long.MinValue;
                    上次显示品质 = int.MinValue;
                }

                long 当前最大生命 = 对应角色.true_maxHP;
                long 当前最大魔法 = 对应角色.true_maxMP;
                long 当前经验 = 对应角色.exp;
                long 当前最大经验 = 对应角色.maxexp;

                // Both halves of the HP text are the maximum, and the bar is either full or empty:
                // a maximum of 1500 shows 1500/1500 with fillAmount 1, and 0 shows 0/0 with
                // fillAmount 0. MP below follows the same pattern.
                if (当前最大生命 != 上次显示最大生命)
                {
                    生命值条.fillAmount = 当前最大生命 > 0 ? 1f : 0f;
                    生命数字.text = 当前最大生命.ToString() + "/" + 当前最大生命.ToString();
                    上次显示最大生命 = 当前最大生命;
                }

                if (当前最大魔法 != 上次显示最大魔法)
                {
                    魔法值条.fillAmount = 当前最大魔法 > 0 ? 1f : 0f;
                    魔法数字.text = 当前最大魔法.ToString() + "/" + 当前最大魔法.ToString();
                    上次显示最大魔法 = 当前最大魔法;
                }

                // Experience is the one bar with a real ratio. exp 300 of maxexp 1200 gives
                // fillAmount 0.25, and a maxexp of 0 or less gives 0 instead of dividing by zero.
                if (当前经验 != 上次显示经验 || 当前最大经验 != 上次显示最大经验)
                {
                    经验值条.fillAmount = 当前最大经验 > 0 ? (float)当前经验 / 当前最大经验 : 0f;
                    经验数字.text = 当前经验.ToString() + "/" + 当前最大经验.ToString();
                    上次显示经验 = 当前经验;
                    上次显示最大经验 = 当前最大经验;
                }

                // The badge is redrawn only when the quality differs from the one 刷新品质显示 last
                // recorded.
                if (对应角色.品质 != 上次显示品质)
                {
                    刷新品质显示();
                }

                //背包打开追踪时记录各阶段耗时
                bool 追踪中 = 背包管理.调试_背包打开追踪中;
                // Timing only starts while the bag-open trace is active. A stage is logged as an
                // error only when it takes 10 ms or more, and each 开始 marker is paired with a
                // matching 结束 marker.
                System.Diagnostics.Stopwatch 阶段计时 = null;
                if (追踪中)
                {
                    背包管理.调试标记背包阶段开始("大角色属性框.Update");
                    背包管理.调试标记背包阶段开始("character.刷新技能");
                    阶段计时 = System.Diagnostics.Stopwatch.StartNew();
                }
                // Skills are refreshed every frame without throttling, unlike the attribute
                // rebuild below.
                对应角色.刷新技能();
                if (阶段计时 != null)
                {
                    阶段计时.Stop();
                    if (阶段计时.ElapsedMilliseconds >= 10)
                    {
                        Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s character.刷新技能 | 角色={对应角色.Cname} | 耗时={阶段计时.ElapsedMilliseconds}ms");
                    }
                    背包管理.调试标记背包阶段结束("character.刷新技能");
                    阶段计时 = null;
                }
                // Attributes rebuild only when the 0.25 s timer is due and the container is active
                // in the hierarchy. The character recomputes passive and equipment attributes
                // first, then GamePlay redraws them into the container.
                if (Time.unscaledTime >= 下次属性刷新时间 && 属性容器 != null && 属性容器.gameObject.activeInHierarchy)
                {
                    下次属性刷新时间 = Time.unscaledTime + 属性刷新间隔;
                    if (追踪中)
                    {
                        背包管理.调试标记背包阶段开始("character.刷新被动和装备属性");
                        阶段计时 = System.Diagnostics.Stopwatch.StartNew();
                    }
                    对应角色.刷新被动和装备属性();
                    if (阶段计时 != null)
                    {
                        阶段计时.Stop();
                        if (阶段计时.ElapsedMilliseconds >= 10)
                        {
                            Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s character.刷新被动和装备属性 | 角色={对应角色.Cname} | 耗时={阶段计时.ElapsedMilliseconds}ms");
                        }
                        背包管理.调试标记背包阶段结束("character.刷新被动和装备属性");
                        阶段计时 = null;
                    }
                    GamePlay.Instance.显示角色属性(属性容器.transform, 对应角色);
                }
                // Badges update when the 0.2 s timer fires or a tracked value changes. The
                // snapshot is taken after drawing, so the next change check compares against what
                // was just shown.
                if (需要刷新技能可升级提示())
                {
                    刷新技能可升级提示();
                    下次技能提示刷新时间 = Time.unscaledTime + 技能提示刷新间隔;
                    记录技能提示刷新快照();
                }
                if (追踪中)
                {
                    背包管理.调试标记背包阶段结束("大角色属性框.Update");
                }
            }
        }
        /// <summary>
        /// Full rebuild for 对应角色; call it after assigning a character or after its equipment or
        /// skills change. The trace stage markers wrap the body even when no character is set.
        /// </summary>
        public void 刷新()
        {
            绑定转生按钮事件();
            背包管理.调试标记背包阶段开始("大角色属性框.刷新");
            System.Diagnostics.Stopwatch 刷新计时 = null;
            if (背包管理.调试_背包打开追踪中)
            {
                刷新计时 = System.Diagnostics.Stopwatch.StartNew();
            }
            if(对应角色!=null)
            {
                int 旧立绘数 = 立绘层 != null ? 立绘层.childCount : -1;
                //清空立绘层
                if(立绘层.childCount > 0)
                {
                    // Destroy is deferred to the end of the frame, so the old portraits still
                    // exist while the new container is added, and iterating the transform while
                    // destroying does not skip children.
                    foreach (Transform ja in 立绘层)
                    {
                        Destroy(ja.gameObject);
                    }
                }
                if (刷新计时 != null)
                {
                    Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 属性框.刷新-清理旧立绘 | 角色={对应角色.Cname} | 旧立绘数={旧立绘数} | 耗时={刷新计时.ElapsedMilliseconds}ms");
                }
                // The container carries the skin's scale and offset, so the copied portrait itself
                // can stay at unit scale and the origin.
                Transform 立绘源节点 = 获取立绘源节点();
                GameObject 立绘容器 = new GameObject("UI立绘容器");
                立绘容器.transform.SetParent(立绘层, false);
                立绘容器.transform.localRotation = Quaternion.identity;
                //在立绘层中生成一个当前角色的立绘预制体
                lh = Instantiate(立绘源节点.gameObject, 立绘容器.transform);
                UI立绘特效清理工具.处理为UI立绘(lh, false);

                // With a skin, the container gets its scale from 计算幻化UI立绘缩放 and sits 0.25 units up
                // plus the skin's configured offset. Without a skin, both the container and the
                // copy are reset to identity.
                if (对应角色.使用幻化)
                {
                    Vector3 立绘缩放 = 计算幻化UI立绘缩放(立绘源节点);
                    Vector3 立绘偏移 = 获取幻化UI立绘偏移();
                    立绘容器.transform.localScale = 立绘缩放;
                    立绘容器.transform.localPosition = new Vector3(0f, 0.25f, 0f) + 立绘偏移;
                    lh.transform.localScale = Vector3.one;
                    lh.transform.localPosition = Vector3.zero;
                }
                else
                {
                    立绘容器.transform.localScale = Vector3.one;
                    立绘容器.transform.localPosition = Vector3.zero;
                    lh.transform.localScale = Vector3.one;
                    lh.transform.localPosition = Vector3.zero;
                }
                //获取立绘的层级分组
                var sg = lh.GetComponent<SortingGroup>();
                //如果有分组则把层级改高
                //这么做原因在背包等正常打开的ui中
                //UI打开前已经将背包中心点移动到了正常位置
                //如果位置错误则显示错误，强行修正肯定是错的，所以通过层级强行覆盖
                if (sg != null)
                {
                    sg.sortingOrder = 19;
                }
                if (刷新计时 != null)
                {
                    int 精灵数 = lh != null ? lh.GetComponentsInChildren<SpriteRenderer>(true).Length : -1;
                    Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 属性框.刷新-重建立绘完成 | 角色={对应角色.Cname} | 立绘源={(立绘源节点 != null ? 立绘源节点.name : "-")} | 精灵数={精灵数} | 耗时={刷新计时.ElapsedMilliseconds}ms");
                }
                //幻化皮肤有自己的材质，不替换
                if (!对应角色.使用幻化)
                {
                    // 获取所有SpriteRenderer并应用普通材质
                    var 所有渲染器 = lh.GetComponentsInChildren<SpriteRenderer>(true);
                    // Only non-skin portraits receive GamePlay's plain material, set as
                    // sharedMaterial on every renderer including inactive ones. If that material
                    // is missing, the renderers keep whatever the copy had.
                    Material 普通材质 = GamePlay.Instance?.普通材质;
                    if (普通材质 != null)
                    {
                        foreach (var 渲染器 in 所有渲染器)
                        {
                            if (渲染器 != null)
                            {
                                渲染器.sharedMaterial = 普通材质;
                            }
                        }
                    }
                }

                //将角色书包中对应组件的物品图片加载到装备栏

                //判断该部位是否存在，如果存在则刷新不存在则显示空
                if (对应角色.头盔!=null)
                {
                    头.装备物品 = 对应角色.头盔.gameObject;
                    头.放置装备实例(头);
                    头.刷新物品();
                }
                else
                {
                    头.显示空();
                }
                if (对应角色.手套 != null)
                {
                    手.装备物品 = 对应角色.手套.gameObject;
                    手.放置装备实例(手);
                    手.刷新物品();
                }
                else
                {
                    手.显示空();
                }
                if (对应角色.衣服 != null)
                {
                    上衣.装备物品 = 对应角色.衣服.gameObject;
                    上衣.放置装备实例(上衣);
                    上衣.刷新物品();
                }
                else
                {
                    上衣.显示空();
                }
                if (对应角色.裤子 != null)
                {
                    下衣.装备物品 = 对应角色.裤子.gameObject;
                    下衣.放置装备实例(下衣);
                    下衣.刷新物品();
                }
                else
                {
                    下衣.显示空();
                }
                if (对应角色.鞋子 != null)
                {
                    脚.装备物品 = 对应角色.鞋子.gameObject;
                    脚.放置装备实例(脚);
                    脚.刷新物品();
                }
                else
                {
                    脚.显示空();
                }
                if (对应角色.饰品 != null)
                {
                    饰品.装备物品 = 对应角色.饰品.gameObject;
                    饰品.放置装备实例(饰品);
                    饰品.刷新物品();
                }
                else
                {
                    饰品.显示空();
                }
                if (对应角色.武器 != null)
                {
                    武器.装备物品 = 对应角色.武器.gameObject;
                    武器.放置装备实例(武器);
                    武器.刷新物品();
                }
                else
                {
                    武器.显示空();
                }
                if (对应角色.副手 != null)
                {
                    副手.装备物品 = 对应角色.副手.gameObject;
                    副手.放置装备实例(副手);
                    副手.刷新物品();
                }
                else
                {
                    副手.显示空();
                    刷新副手空槽图标();
                }
                if (刷新计时 != null)
                {
                    Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 属性框.刷新-装备槽刷新完成 | 角色={对应角色.Cname} | 耗时={刷新计时.ElapsedMilliseconds}ms");
                }
                //在左上角的信息框中刷新角色名称等级和职业
                if (对应角色.品质 == 1)
                {
                    名称.text = "<color=#FFFFFF>" + 对应角色.Cname + "</color>";
                }
                else if (对应角色.品质 == 2)
                {
                    名称.text = "<color=#ADF354>" + 对应角色.Cname + "</color>";
                }
                else if (对应角色.品质 == 3)
                {
                    名称.text = "<color=#A0E2FF>" + 对应角色.Cname + "</color>";
                }
                else if (对应角色.品质 == 4)
                {
                    名称.text = "<color=#EEC9F9>" + 对应角色.Cname + "</color>";
                }
                else if (对应角色.品质 == 5)
                {
                    名称.text = "<color=#F5C24D>" + 对应角色.Cname + "</color>";
                }
                else if (对应角色.品质 == 6)
                {
                    名称.text = "<color=#FF6266>" + 对应角色.Cname + "</color>";
                }
                else if (对应角色.品质 == 7)
                {
                    名称.text = "<color=#FFB6C1>" + 对应角色.Cname + "</color>";
                }
                else
                {
                    名称.text = "<color=#FFB6C1>" + 对应角色.Cname + "</color>";
                }
                等级.text = "Lv." + 对应角色.level.ToString();
                // The job label comes from the localisation key 职业_ followed by the job enum's
                // name.
                职业.text = LocalizationManager.GetTranslation("职业_" + 对应角色.角色职业.ToString());
                // This call also records 上次显示品质, so Update does not redraw the badge again on the
                // next frame.
                刷新品质显示();
                对应角色.刷新技能();
                //清空技能栏当前显示的技能
                if(技能栏.childCount > 0)
                {
                    foreach (Transform fg in 技能栏)
                    {
                        Destroy(fg.gameObject);
                    }
                }
                if (刷新计时 != null)
                {
                    Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 属性框.刷新-清理技能栏完成 | 角色={对应角色.Cname} | 耗时={刷新计时.ElapsedMilliseconds}ms");
                }
                //普通攻击单独进行判断
                //如果角色身上已经学习了技能则显示技能
                if (对应角色.普攻)
                {
                    创建技能图标(对应角色.普攻.gameObject);
                }
                else//如果角色身上未学习技能则显示学习
                {
                    创建学习图标(对应角色.角色职业, "普通攻击");
                }
                //与普通攻击相同
                if (对应角色.战技)
                {
                    创建技能图标(对应角色.战技.gameObject);
                }
                else
                {
                    创建学习图标(对应角色.角色职业, "战技");
                }
                //与普通攻击相同
                if (对应角色.终结技)
                {
                    创建技能图标(对应角色.终结技.gameObject);
                }
                else
                {
                    创建学习图标(对应角色.角色职业, "终结技");
                }
                //与普通攻击相同
                if (对应角色.被动技能)
                {
                    创建技能图标(对应角色.被动技能.gameObject);
                }
                else
                {
                    创建学习图标(对应角色.角色职业, "被动技能");
                }
                if (刷新计时 != null)
                {
                    Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 属性框.刷新-重建技能栏完成 | 角色={对应角色.Cname} | 技能栏子项={技能栏.childCount} | 耗时={刷新计时.ElapsedMilliseconds}ms");
                }
                
                //通过能否转职来判断是否显示转职按钮
                if(允许显示转职按钮(对应角色))
                {
                    转职按钮.SetActive(true);
                    //获取转职按钮的button组件，如果当前角色等级不达标则将其关闭转职
                    Button 按钮 = 转职按钮.GetComponent<Button>();
                    Image 转职按钮图片 = 转职按钮.GetComponent<Image>();
                    bool 允许转职 = 对应角色.level >= 50;
                    if (按钮)
                    {
                        按钮.interactable = 允许转职;
                    }
                    Material 按钮材质 = 允许转职 ? 普通 : 灰色;
                    if (转职按钮图片 && 按钮材质)
                    {
                        转职按钮图片.material = 按钮材质;
                    }
                    foreach (Image 子图片 in 转职按钮.GetComponentsInChildren<Image>(true))
                    {
                        if (子图片 && 按钮材质)
                        {
                            子图片.material = 按钮材质;
                        }
                    }
                }
                else
                {
                    转职按钮.SetActive(false);
                }

                // The rebirth button is shown or hidden from 满足转生条件 on each rebuild.
                刷新转生按钮();

                // Rebuilds attributes immediately so the panel does not wait for the Update timer.
                // Setting 下次属性刷新时间 then pushes the next Update rebuild a full interval out.
                if (属性容器 != null && 属性容器.gameObject.activeInHierarchy)
                {
                    对应角色.刷新被动和装备属性();
                    GamePlay.Instance.显示角色属性(属性容器.transform, 对应角色);
                    下次属性刷新时间 = Time.unscaledTime + 属性刷新间隔;
                }

                // Badges are recomputed and the snapshot and timer reset, so Update does not
                // repeat the same work on the next frame.
                刷新技能可升级提示();
                记录技能提示刷新快照();
                下次技能提示刷新时间 = Time.unscaledTime + 技能提示刷新间隔;
                刷新皮肤特效入口();

                // An open learn-skill box is resynced to the current character.
                if (学习技能框 != null && 学习技能框.activeSelf)
                {
                    学习技能框.GetComponent<学习技能框>().同步当前角色(true);
                }
                if (刷新计时 != null)
                {
                    刷新计时.Stop();
                    Debug.LogError($"[背包打开追踪] 会话#{背包管理.调试_背包打开追踪序号} 打开后{背包管理.获取背包打开追踪已持续秒数():F3}s 属性框.刷新-总完成 | 角色={对应角色.Cname} | 总耗时={刷新计时.ElapsedMilliseconds}ms");
                }
            }
            背包管理.调试标记背包阶段结束("大角色属性框.刷新");
        }

        /// <summary>
        /// Finds the skin effect component once and caches it, searching children including
        /// inactive ones and then a direct child named 皮肤特效. It passes the current character on and
        /// does nothing when neither search succeeds.
        /// </summary>
        private void 刷新皮肤特效入口()
        {
            if (_皮肤特效UI == null)
            {
                _皮肤特效UI = GetComponentInChildren<皮肤特效UI>(true);
            }
            if (_皮肤特效UI == null)
            {
                Transform 皮肤特效节点 = transform.Find("皮肤特效");
                if (皮肤特效节点 != null)
                {
                    _皮肤特效UI = 皮肤特效节点.GetComponent<皮肤特效UI>();
                }
            }
            if (_皮肤特效UI != null)
            {
                _皮肤特效UI.刷新(对应角色);
            }
        }


        /// <summary>
        /// Picks the offhand placeholder: the weapon sprite for the jobs in 允许副手显示武器空槽, and the
        /// shield sprite for other jobs or no character. A null chosen sprite leaves the current
        /// one unchanged.
        /// </summary>
        public void 刷新副手空槽图标()
        {
            if (副手 == null || 副手.空白 == null)
            {
                return;
            }
            确保副手空槽默认图标();
            Sprite 默认空槽图标 = 允许副手显示武器空槽(对应角色) ? 武器图标 : 盾牌图标;
            if (默认空槽图标 != null)
            {
                副手.空白.sprite = 默认空槽图标;
            }
        }

        /// <summary>
        /// Fills missing defaults from the slots' current blank sprites, so sprites assigned in the
        /// inspector take priority.
        /// </summary>
        private void 确保副手空槽默认图标()
        {
            if (武器图标 == null && 武器 != null && 武器.空白 != null)
            {
                武器图标 = 武器.空白.sprite;
            }
            if (盾牌图标 == null && 副手 != null && 副手.空白 != null)
            {
                盾牌图标 = 副手.空白.sprite;
            }
        }

        /// <summary>
        /// Warrior, berserker, assassin, ninja and shadow hunter show a weapon placeholder in the
        /// offhand slot; every other job returns false.
        /// </summary>
        private bool 允许副手显示武器空槽(character 角色)
        {
            if (角色 == null)
            {
                return false;
            }
            switch (角色.角色职业)
            {
                case character.职业.战士:
                case character.职业.狂战士:
                case character.职业.刺客:
                case character.职业.忍者:
                case character.职业.暗影猎手:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fallback lookup by child path for when the inspector fields are empty; a missing path
        /// leaves the field null, and callers skip that part.
        /// </summary>
        private void 确保品质组件绑定()
        {
            if (品质背景颜色 == null)
            {
                Transform bg = transform.Find("品质/品质背景颜色");
                if (bg != null)
                {
                    品质背景颜色 = bg.GetComponent<Image>();
                }
            }
            if (品质文本 == null)
            {
                Transform txt = transform.Find("品质/品质文本");
                if (txt != null)
                {
                    品质文本 = txt.GetComponent<TextMeshProUGUI>();
                }
            }
        }

        /// <summary>
        /// Writes the quality number, restyles the text and background, then records the value so
        /// Update's comparison stops triggering.
        /// </summary>
        private void 刷新品质显示()
        {
            if (对应角色 == null)
            {
                return;
            }
            确保品质组件绑定();
            int 品质 = 对应角色.品质;
            if (品质文本 != null)
            {
                品质文本.text = 品质.ToString();
                应用品质文本材质(品质);
            }
            if (品质背景颜色 != null)
            {
                应用品质背景材质(品质);
            }
            上次显示品质 = 品质;
        }

        /// <summary>
        /// The shader material is created once and reused. If Shader.Find returns null, the image
        /// is only tinted with the main quality colour.
        /// </summary>
        private void 应用品质背景材质(int 品质)
        {
            if (品质背景颜色 == null)
            {
                return;
            }

            if (品质背景材质 == null)
            {
                Shader 背景着色器 = Shader.Find("UI/QualityDreamBackground");
                if (背景着色器 != null)
                {
                    品质背景材质 = new Material(背景着色器);
                    品质背景材质.name = "品质梦幻动态背景";
                    品质背景颜色.material = 品质背景材质;
                }
            }

            if (品质背景材质 != null && 品质背景颜色.material != 品质背景材质)
            {
                品质背景颜色.material = 品质背景材质;
            }

            Color 主色 = 获取品质颜色(品质);
            Color 背景点缀 = 获取品质背景点缀颜色(品质);
            // Quality maps to 0..1 as (quality - 1) / 6, clamped. Quality 4 gives 0.5, so
            // intensity is Lerp(1, 3.5, 0.5) = 2.25 and flow speed 1.375; quality 1 or below gives
            // 0, and 7 or above gives 1.
            float 强度系数 = Mathf.Clamp01((品质 - 1) / 6f);
            // The dark colour is black moved 1% towards the main colour.
            Color 暗色 = Color.Lerp(Color.black, 主色, 0.01f);
            if (品质背景材质 != null)
            {
                // A white image colour keeps the Image tint from altering the colours the shader
                // computes.
                品质背景颜色.color = Color.white;
                品质背景材质.SetColor("_QualityColor", 主色);
                品质背景材质.SetColor("_AccentColor", 背景点缀);
                品质背景材质.SetColor("_DarkColor", 暗色);
                品质背景材质.SetFloat("_Intensity", Mathf.Lerp(1f, 3.5f, 强度系数));
                品质背景材质.SetFloat("_FlowSpeed", Mathf.Lerp(0.9f, 1.85f, 强度系数));
                品质背景材质.SetFloat("_SparkleStrength", Mathf.Lerp(0.4f, 2.5f, 强度系数));
                品质背景材质.SetFloat("_EdgeGlow", Mathf.Lerp(1f, 3.8f, 强度系数));
            }
            else
            {
                品质背景颜色.color = 主色;
            }
        }

        private void 应用品质文本材质(int 品质)
        {
            if (品质文本 == null)
            {
                return;
            }

            // The font material is copied once per panel so the outline and glow do not change
            // every text that shares the font. Without a font material the text takes the plain
            // quality text colour instead.
            if (品质文本材质 == null && 品质文本.fontSharedMaterial != null)
            {
                品质文本材质 = new Material(品质文本.fontSharedMaterial);
                品质文本材质.name = "品质文本动态材质";
            }

            if (品质文本材质 == null)
            {
                品质文本.enableVertexGradient = false;
                品质文本.color = 获取品质文字颜色(品质);
                return;
            }

            if (品质文本.fontSharedMaterial != 品质文本材质)
            {
                品质文本.fontSharedMaterial = 品质文本材质;
            }

            // Same 0..1 scale as the background: quality 1 gives 0 and quality 7 gives 1.
            float 强度系数 = Mathf.Clamp01((品质 - 1) / 6f);
            // White vertex colour so it does not darken the gradient.
            品质文本.color = Color.white;
            品质文本.enableVertexGradient = true;
            Color 顶部 = 获取品质文字顶部颜色(品质);
            Color 底部 = 获取品质文字底部颜色(品质);
            // VertexGradient takes top-left, top-right, bottom-left, bottom-right, so this is a
            // vertical gradient from the top colour to the bottom colour.
            品质文本.colorGradient = new VertexGradient(顶部, 顶部, 底部, 底部);
            品质文本材质.SetColor("_FaceColor", 获取品质文字颜色(品质));
            品质文本材质.SetColor("_OutlineColor", 获取品质文字描边颜色(品质));
            // The outline widens from 0.15 at quality 1 to 0.25 at quality 7, and glow power rises
            // from 0.1 to 0.45. GLOW_ON is enabled so the TextMeshPro shader draws the glow.
            品质文本材质.SetFloat("_OutlineWidth", Mathf.Lerp(0.15f, 0.25f, 强度系数));
            品质文本材质.EnableKeyword("GLOW_ON");
            品质文本材质.SetColor("_GlowColor", 获取品质文字发光颜色(品质));
            品质文本材质.SetFloat("_GlowPower", Mathf.Lerp(0.1f, 0.45f, 强度系数));
        }

        /// <summary>
        /// Each colour table maps qualities 1 to 7 and sends any other value to the quality 7
        /// entry. A string that fails to parse falls back to white, or to black for the outline and
        /// background-accent tables.
        /// </summary>
        private Color 获取品质颜色(int 品质)
        {
            string 色值;
            switch (品质)
            {
                case 1: 色值 = "#8F8F8F"; break; //奇迹
                case 2: 色值 = "#ADF354"; break; //灿烂
                case 3: 色值 = "#A0E2FF"; break; //命运
                case 4: 色值 = "#EEC9F9"; break; //不朽
                case 5: 色值 = "#F5C24D"; break; //永恒
                case 6: 色值 = "#FF6266"; break; //绝世
                case 7: 色值 = "#FFB6C1"; break; //神话
                default: 色值 = "#FFB6C1"; break;
            }
            Color 颜色;
            return ColorUtility.TryParseHtmlString(色值, out 颜色) ? 颜色 : Color.white;
        }

        /// <summary>
        /// Face colour written into the copied font material for the quality digit.
        /// </summary>
        private Color 获取品质文字颜色(int 品质)
        {
            string 色值;
            switch (品质)
            {
                case 1: 色值 = "#4A2600"; break; //奇迹 深赭棕
                case 2: 色值 = "#4B003D"; break; //灿烂 极深紫
                case 3: 色值 = "#5A2600"; break; //命运 深焦橙
                case 4: 色值 = "#00263A"; break; //不朽 极深蓝
                case 5: 色值 = "#1E0048"; break; //永恒 极深紫蓝
                case 6: 色值 = "#001F35"; break; //绝世 极深海蓝
                case 7: 色值 = "#4A2600"; break; //神话 深赭棕
                default: 色值 = "#4A2600"; break;
            }
            Color 颜色;
            return ColorUtility.TryParseHtmlString(色值, out 颜色) ? 颜色 : Color.white;
        }

        /// <summary>
        /// Top row of the digit's vertex gradient; 获取品质文字底部颜色 supplies the bottom row.
        /// </summary>
        private Color 获取品质文字顶部颜色(int 品质)
        {
            string 色值;
            switch (品质)
            {
                case 1: 色值 = "#3A2100"; break; //奇迹 暗焦棕
                case 2: 色值 = "#650052"; break; //灿烂 深紫粉
                case 3: 色值 = "#743300"; break; //命运 深褐橙
                case 4: 色值 = "#00334D"; break; //不朽 深钢蓝
                case 5: 色值 = "#2A0066"; break; //永恒 深靛紫
                case 6: 色值 = "#00345A"; break; //绝世 深海蓝
                case 7: 色值 = "#643400"; break; //神话 深橙棕
                default: 色值 = "#643400"; break;
            }
            Color 颜色;
            return ColorUtility.TryParseHtmlString(色值, out 颜色) ? 颜色 : Color.white;
        }

        private Color 获取品质文字底部颜色(int 品质)
        {
            string 色值;
            switch (品质)
            {
                case 1: 色值 = "#160C00"; break; //奇迹 近黑焦棕
                case 2: 色值 = "#260020"; break; //灿烂 极深紫粉
                case 3: 色值 = "#2A1200"; break; //命运 极深枣红
                case 4: 色值 = "#00131E"; break; //不朽 极深灰蓝
                case 5: 色值 = "#10002A"; break; //永恒 近黑靛紫
                case 6: 色值 = "#001421"; break; //绝世 极深蓝
                case 7: 色值 = "#2C1600"; break; //神话 极深褐橙
                default: 色值 = "#2C1600"; break;
            }
            Color 颜色;
            return ColorUtility.TryParseHtmlString(色值, out 颜色) ? 颜色 : Color.white;
        }

        /// <summary>
        /// Outline colour set as _OutlineColor on the copied font material.
        /// </summary>
        private Color 获取品质文字描边颜色(int 品质)
        {
            string 色值;
            switch (品质)
            {
                case 1: 色值 = "#FFF6C2"; break; //奇迹 浅金米
                case 2: 色值 = "#FFE2FA"; break; //灿烂 浅粉玫
                case 3: 色值 = "#FFF0B5"; break; //命运 浅香草
                case 4: 色值 = "#D8FFFF"; break; //不朽 浅冰青
                case 5: 色值 = "#EEE5FF"; break; //永恒 浅薰衣草
                case 6: 色值 = "#D9FFFF"; break; //绝世 霜蓝白
                case 7: 色值 = "#FFF4B2"; break; //神话 浅金杏
                default: 色值 = "#FFF4B2"; break;
            }
            Color 颜色;
            return ColorUtility.TryParseHtmlString(色值, out 颜色) ? 颜色 : Color.black;
        }

        /// <summary>
        /// Every case yields the same glow colour, so glow varies by quality only through
        /// _GlowPower.
        /// </summary>
        private Color 获取品质文字发光颜色(int 品质)
        {
            string 色值;
            switch (品质)
            {
                case 1: 色值 = "#FFFFFF"; break; //奇迹 纯白柔光
                case 2: 色值 = "#FFFFFF"; break; //灿烂 纯白柔光
                case 3: 色值 = "#FFFFFF"; break; //命运 纯白柔光
                case 4: 色值 = "#FFFFFF"; break; //不朽 纯白柔光
                case 5: 色值 = "#FFFFFF"; break; //永恒 纯白柔光
                case 6: 色值 = "#FFFFFF"; break; //绝世 纯白柔光
                case 7: 色值 = "#FFFFFF"; break; //神话 纯白柔光
                default: 色值 = "#FFFFFF"; break;
            }
            Color 颜色;
            return ColorUtility.TryParseHtmlString(色值, out 颜色) ? 颜色 : Color.white;
        }

        private Color 获取品质点缀颜色(int 品质)
        {
            string 色值;
            switch (品质)
            {
                case 1: 色值 = "#565656"; break; //奇迹 烟灰银
                case 2: 色值 = "#285A18"; break; //灿烂 亮紫白
                case 3: 色值 = "#D5F7FF"; break; //命运 冰蓝白
                case 4: 色值 = "#FFD6FF"; break; //不朽 粉紫白
                case 5: 色值 = "#FFF2A6"; break; //永恒 冷金白
                case 6: 色值 = "#FFD29A"; break; //绝世 橙蓝白
                case 7: 色值 = "#80F7FF"; break; //神话 青紫白
                default: 色值 = "#80F7FF"; break;
            }
            Color 颜色;
            return ColorUtility.TryParseHtmlString(色值, out 颜色) ? 颜色 : Color.white;
        }

        /// <summary>
        /// Accent colour passed to the background shader as _AccentColor.
        /// </summary>
        private Color 获取品质背景点缀颜色(int 品质)
        {
            string 色值;
            switch (品质)
            {
                case 1: 色值 = "#3A3A3A"; break; //奇迹 深烟灰
                case 2: 色值 = "#2C6A1E"; break; //灿烂 紫罗兰深点缀
                case 3: 色值 = "#0071A8"; break; //命运 天蓝深点缀
                case 4: 色值 = "#8A2FA2"; break; //不朽 洋粉深点缀
                case 5: 色值 = "#A45C00"; break; //永恒 金橙深点缀
                case 6: 色值 = "#8D1010"; break; //绝世 赤蓝深点缀
                case 7: 色值 = "#B84080"; break; //神话 青紫深点缀
                default: 色值 = "#B84080"; break;
            }
            Color 颜色;
            return ColorUtility.TryParseHtmlString(色值, out 颜色) ? 颜色 : Color.black;
        }

        /// <summary>
        /// Chooses which child of the character to copy as the portrait. A skinned character uses
        /// its __幻化外观层 child when it exists, otherwise it falls back to the normal search.
        /// </summary>
        private Transform 获取立绘源节点()
        {
            if (对应角色 == null || 对应角色.transform == null)
            {
                return null;
            }

            if (对应角色.使用幻化)
            {
                Transform 幻化层 = 对应角色.transform.Find("__幻化外观层");
                if (幻化层 != null)
                {
                    return 幻化层;
                }
            }

            Transform 首个可显示子节点 = null;
            // Returns the first active child with a SpriteRenderer anywhere below it, counting
            // inactive renderers. If none qualifies the first child is used, and with no children
            // the result is null.
            for (int i = 0; i < 对应角色.transform.childCount; i++)
            {
                Transform 子节点 = 对应角色.transform.GetChild(i);
                if (子节点 == null)
                {
                    continue;
                }
                if (首个可显示子节点 == null)
                {
                    首个可显示子节点 = 子节点;
                }
                if (子节点.gameObject.activeSelf && 子节点.GetComponentsInChildren<SpriteRenderer>(true).Length > 0)
                {
                    return 子节点;
                }
            }

            return 首个可显示子节点;
        }

        /// <summary>
        /// Follows 当前幻化ID to the skin prefab's 幻化皮肤偏移 and reads its portrait scale. Any missing
        /// link returns 1, and a configured value is floored at 0.01.
        /// </summary>
        private float 获取幻化UI立绘缩放()
        {
            if (对应角色 == null || !对应角色.使用幻化 || string.IsNullOrWhiteSpace(对应角色.当前幻化ID))
            {
                return 1f;
            }

            幻化base 当前幻化 = 幻化管理器.Instance != null
                ? 幻化管理器.Instance.查找幻化(对应角色.当前幻化ID)
                : null;
            GameObject 幻化预制体 = 当前幻化 != null ? 当前幻化.获取幻化预制体() : null;
            if (幻化预制体 == null)
            {
                return 1f;
            }

            幻化皮肤偏移 偏移配置 = 幻化预制体.GetComponent<幻化皮肤偏移>();
            if (偏移配置 == null)
            {
                return 1f;
            }

            return Mathf.Max(0.01f, 偏移配置.属性框立绘缩放);
        }

        /// <summary>
        /// Same lookup chain as the scale; any missing link gives no offset.
        /// </summary>
        private Vector3 获取幻化UI立绘偏移()
        {
            if (对应角色 == null || !对应角色.使用幻化 || string.IsNullOrWhiteSpace(对应角色.当前幻化ID))
            {
                return Vector3.zero;
            }

            幻化base 当前幻化 = 幻化管理器.Instance != null
                ? 幻化管理器.Instance.查找幻化(对应角色.当前幻化ID)
                : null;
            GameObject 幻化预制体 = 当前幻化 != null ? 当前幻化.获取幻化预制体() : null;
            if (幻化预制体 == null)
            {
                return Vector3.zero;
            }

            幻化皮肤偏移 偏移配置 = 幻化预制体.GetComponent<幻化皮肤偏移>();
            return 偏移配置 != null ? 偏移配置.属性框立绘偏移 : Vector3.zero;
        }

        /// <summary>
        /// Multiplies the source node's scale by 0.6 times the skin multiplier and flips x relative
        /// to the source. Source (-2, 2, 1) with multiplier 1.5 gives a base of 0.9 and a result of
        /// (1.8, 1.8, 0.9); source (1, 1, 1) with multiplier 1 gives (-0.6, 0.6, 0.6).
        /// </summary>
        private Vector3 计算幻化UI立绘缩放(Transform 立绘源节点)
        {
            float 倍率 = 获取幻化UI立绘缩放();
            Vector3 源缩放 = 立绘源节点 != null ? 立绘源节点.localScale : Vector3.one;
            // A NaN, infinite or all-near-zero source scale falls back to a uniform 0.6 times the
            // multiplier, at least 0.01, with x negated.
            if (float.IsNaN(源缩放.x) || float.IsNaN(源缩放.y) || float.IsNaN(源缩放.z) ||
                float.IsInfinity(源缩放.x) || float.IsInfinity(源缩放.y) || float.IsInfinity(源缩放.z) ||
                (Mathf.Abs(源缩放.x) < 0.0001f && Mathf.Abs(源缩放.y) < 0.0001f && Mathf.Abs(源缩放.z) < 0.0001f))
            {
                float 安全缩放 = Mathf.Max(0.01f, 0.6f * 倍率);
                return new Vector3(-安全缩放, 安全缩放, 安全缩放);
            }

            float 基础缩放 = 0.6f * 倍率;
            float x方向 = 源缩放.x < 0f ? 1f : -1f;
            return new Vector3(
                Mathf.Max(0.0001f, Mathf.Abs(源缩放.x)) * 基础缩放 * x方向,
                Mathf.Max(0.0001f, Mathf.Abs(源缩放.y)) * 基础缩放,
                Mathf.Max(0.0001f, Mathf.Abs(源缩放.z)) * 基础缩放
            );
        }
        
        //该函数在检索到角色未学习技能时调用
        public void 创建学习图标(character.职业 zy,string 技能类型)
        {
            //读取学习预制体到技能栏上
            GameObject 学习图标对象 = Instantiate(this.学习预制体, this.技能栏);
            // The learn icon relies on child order: 0 is the level label, 1 is shown when the
            // skill can be learned and 2 when it is locked, so the prefab needs at least three
            // children.
            学习图标对象.GetComponent<学习图标>().职业 = zy;
            //储存当前显示学习技能的类型
            学习图标对象.GetComponent<学习图标>().技能类型 = 技能类型;
            //传递当前界面下的学习技能框用来对其进行修改操作
            学习图标对象.GetComponent<学习图标>().学习框 = 学习技能框;
            // 解锁等级：普攻=1，终结技=20，其余=10
            int 要求等级 = 10;
            if (技能类型 == "普通攻击")
            {
                要求等级 = 1;
            }
            if (技能类型 == "终结技")
            {
                要求等级 = 20;
            }
            设置技能解锁文本(学习图标对象, 要求等级);

            // With unlock levels of 1, 10 and 20, a level 15 character can learn 普通攻击, 战技 and
            // 被动技能, but not 终结技 yet.
            if (对应角色.level >= 要求等级)
            {
                学习图标对象.GetComponent<学习图标>().允许学习 = true;
                学习图标对象.transform.GetChild(1).gameObject.SetActive(true);
                学习图标对象.transform.GetChild(2).gameObject.SetActive(false);
            }
            else
            {
                //角色等级不足要求等级时不允许学习
                学习图标对象.GetComponent<学习图标>().允许学习 = false;
                学习图标对象.transform.GetChild(1).gameObject.SetActive(false);
                学习图标对象.transform.GetChild(2).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The translated template must contain {0}. An empty result, the key itself or a template
        /// without {0} falls back to Lv.{0}, so 20 reads Lv.20. The label is then stretched over
        /// the lower 48% of the icon with 2-unit side margins and auto-sized between 12 and 18.
        /// </summary>
        private void 设置技能解锁文本(GameObject 图标, int 要求等级)
        {
            if (图标 == null || 图标.transform.childCount == 0)
            {
                return;
            }
            TextMeshProUGUI 等级文本 = 图标.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            if (等级文本 == null)
            {
                return;
            }
            string 格式模板 = LocalizationManager.GetTranslation("技能_解锁等级", true);
            if (string.IsNullOrEmpty(格式模板) || 格式模板 == "技能_解锁等级" || 格式模板.IndexOf("{0}", StringComparison.Ordinal) < 0)
            {
                格式模板 = "Lv.{0}";
            }
            等级文本.text = string.Format(格式模板, 要求等级);
            等级文本.alignment = TextAlignmentOptions.Center;
            等级文本.enableWordWrapping = false;
            等级文本.overflowMode = TextOverflowModes.Overflow;
            等级文本.enableAutoSizing = true;
            等级文本.fontSizeMin = 12f;
            等级文本.fontSizeMax = 18f;
            RectTransform 文本框 = 等级文本.rectTransform;
            文本框.anchorMin = new Vector2(0f, 0f);
            文本框.anchorMax = new Vector2(1f, 0.48f);
            文本框.pivot = new Vector2(0.5f, 0.5f);
            文本框.offsetMin = new Vector2(2f, 1f);
            文本框.offsetMax = new Vector2(-2f, 0f);
        }
        
        //转职按钮打开转职UI
        public void Click_转职按钮()
        {
            // The click re-checks eligibility: an ineligible character hides the button, and one
            // below level 50 gets the level tip instead of the prompt. Otherwise the prompt opens
            // and every other entry of 单纯隐藏的UI is deactivated.
            声音.Instance.播放UI按钮();
            if (!允许显示转职按钮(对应角色))
            {
                if (转职按钮 != null)
                {
                    转职按钮.SetActive(false);
                }
                return;
            }
            if (对应角色 != null && 对应角色.level < 50)
            {
                转职按钮_鼠标进入();
                return;
            }
            //显示选择UI
            转职提示UI.SetActive(true);
            foreach (GameObject UI in GamePlay.Instance.控件.单纯隐藏的UI)
            {
                if (UI != 转职提示UI)
                {
                    UI.SetActive(false);
                }
            }
       
        }

        /// <summary>
        /// 打开转生界面
        /// </summary>
        public void Click_转生按钮()
        {
            声音.Instance.播放UI按钮();
            // A character that no longer qualifies only gets its button state refreshed, and the
            // screen is not opened.
            if (对应角色 == null || !满足转生条件(对应角色))
            {
                刷新转生按钮();
                return;
            }

            同步转生界面控制器();
            if (转生界面控制器 == null)
            {
                Debug.LogWarning("[转生] 请在角色属性栏上强绑定转生界面控制器");
                return;
            }

            if (转职提示UI != null)
            {
                转职提示UI.SetActive(false);
            }
            // The transfer prompt is closed first so the two screens are not open together.
            转生界面控制器.打开转生界面();

            GameObject 转生面板 = 转生界面控制器.gameObject;
            foreach (GameObject 单隐藏UI in GamePlay.Instance.控件.单纯隐藏的UI)
            {
                // Null entries, this panel, the rebirth controller's object and 转生界面UI are
                // skipped, so the rebirth screen and this panel stay active.
                if (单隐藏UI == null || 单隐藏UI == gameObject || 单隐藏UI == 转生面板 || 单隐藏UI == 转生界面UI)
                {
                    continue;
                }
                单隐藏UI.SetActive(false);
            }
        }

        /// <summary>
        /// 刷新转生按钮的显示
        /// </summary>
        private void 刷新转生按钮()
        {
            if (转生按钮 == null)
            {
                return;
            }

            // Without a character, or without meeting the conditions, the button is hidden.
            bool 显示 = 对应角色 != null && 满足转生条件(对应角色);
            转生按钮.SetActive(显示);
        }

        /// <summary>
        /// Transfer is offered only while 转生次数 is 0 or less, so a reborn character never sees the
        /// button.
        /// </summary>
        private bool 允许显示转职按钮(character 角色)
        {
            if (角色 == null)
            {
                return false;
            }
            if (!可转职职业表.Contains(角色.角色职业))
            {
                return false;
            }
            if (角色.已保留职业)
            {
                return false;
            }
            return 角色.转生次数 <= 0;
        }

        private bool 满足转生条件(character 角色)
        {
            if (角色 == null)
            {
                return false;
            }
            // 两次转生之后不再显示转生按钮
            if (角色.转生次数 >= 2)
            {
                return false;
            }
            // The required level comes from 转职UI for this character; if it returned 80, a
            // character with one rebirth at level 79 gets false and at 80 gets true.
            int 需求等级 = 转职UI.获取转生需求等级(角色);
            return 角色.level >= 需求等级;
        }


        /// <summary>
        /// 创建对应技能的显示
        /// </summary>
        /// <param name="技能"></param>
        public void 创建技能图标(GameObject 技能)
        {
            // Skill cells rely on child order: 0 is the icon Image, 1 the name text, 2 the level
            // text and 3 the upgrade badge that 刷新技能可升级提示 toggles later.
            GameObject 技能预制图标 = Instantiate(技能预制体, 技能栏);
        
            //将角色角色组件中的技能物品拖入到图标中储存
            技能预制图标.GetComponent<技能图标UI>().对应技能 = 技能;
            //计算玩家升级该技能需要的金币
            技能.GetComponent<技能成长>().计算升级消耗();
            //储存当前技能
            技能预制图标.GetComponent<技能加点管理>().对应技能 = 技能;
            //计算技能需要的等级需求
            技能预制图标.GetComponent<技能加点管理>().计算等级需求();

            //判断金币或钻石如果可以升级技能则显示升级图标
            //因为放的位置不一样，这里区分两种类型
            bool 余额足够 = 技能.GetComponent<技能成长>().消耗金币
                ? GamePlay.Instance.检查金币余额(技能.GetComponent<技能成长>().升级消耗)
                : GamePlay.Instance.检查钻石余额(技能.GetComponent<技能成长>().升级消耗);
            // The badge shows only when the balance covers the upgrade cost in the skill's
            // currency, the level meets 等级需求 and the skill is below the character's 技能等级上限. With a
            // cap of 10, a level 10 skill shows no badge.
            bool 等级足够 = 对应角色.level >= 技能预制图标.GetComponent<技能加点管理>().等级需求;
            int 技能等级上限 = 对应角色.技能等级上限;
            bool 已达到等级上限 = false;
            // A skill without SkillBase is read as 被动技能 for both the cap check and the display
            // below.
            if (技能.GetComponent<SkillBase>())
            {
                已达到等级上限 = 技能.GetComponent<SkillBase>().等级 >= 技能等级上限;
            }
            else
            {
                已达到等级上限 = 技能.GetComponent<被动技能>().等级 >= 技能等级上限;
            }
            bool 金币和等级满足 = 余额足够 && 等级足够 && !已达到等级上限;
            技能预制图标.transform.GetChild(3).gameObject.SetActive(金币和等级满足);

            //因为普攻或者技能不一样有时候会判断涉及到不一样的组件
            //所以普攻或技能需要分开判断这样可以避免不存在组件上无法取得对应值的问题
            if (技能.GetComponent<SkillBase>())
            {
                技能预制图标.transform.GetChild(0).GetComponent<Image>().sprite = 技能.GetComponent<SkillBase>().icon;
                //通过技能名翻译显示的名称
                技能预制图标.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<SkillBase>().技能名);
                //直接在旁边将技能等级显示出来
                技能预制图标.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 技能.GetComponent<SkillBase>().等级.ToString();
            }
            else
            {
                技能预制图标.transform.GetChild(0).GetComponent<Image>().sprite = 技能.GetComponent<被动技能>().icon;
                //通过技能名字翻译显示的名称
                技能预制图标.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("技能_" + 技能.GetComponent<被动技能>().技能名字);
                //直接在旁边将技能等级显示出来
                技能预制图标.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = 技能.GetComponent<被动技能>().等级.ToString();
            }
        }

        //鼠标进入转职按钮部分
        public void 转职按钮_鼠标进入()
        {
            // The tip only appears below level 50; it needs a character, the button and the tip
            // object.
            if (对应角色 == null || 转职按钮 == null || 等级不够提示 == null)
            {
                return;
            }
            if (对应角色.level >= 50)
            {
                return;
            }

            等级不够提示.SetActive(true);
            刷新转职等级不够文本();
        }

        /// <summary>
        /// Builds text such as 需要 Lv.50 from the translated word with trailing spaces trimmed,
        /// falling back to 需要 when the key is untranslated. It also hides every child of the tip so
        /// only this text shows.
        /// </summary>
        private void 刷新转职等级不够文本()
        {
            string 需要文本 = LocalizationManager.GetTranslation("通用_需要", true);
            if (string.IsNullOrEmpty(需要文本) || 需要文本 == "通用_需要")
            {
                需要文本 = "需要";
            }
            TextMeshProUGUI 文本 = 等级不够提示.GetComponent<TextMeshProUGUI>();
            if (文本 != null)
            {
                文本.text = 需要文本.TrimEnd() + " Lv." + 50.ToString();
            }
            for (int i = 0; i < 等级不够提示.transform.childCount; i++)
            {
                Transform 节点 = 等级不够提示.transform.GetChild(i);
                if (节点 != null)
                {
                    节点.gameObject.SetActive(false);
                }
            }
        }
        //鼠标离开转职按钮
        public void 转职按钮_鼠标离开()
        {
            if (等级不够提示 == null)
            {
                return;
            }
            // Hides the tip regardless of level, pairing with 转职按钮_鼠标进入.
            等级不够提示.SetActive(false);
        }
        
        //点击大立绘按钮后关闭当前UI
        public void Click_关闭角色属性()
        {
            声音.Instance.播放UI按钮();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns true as soon as the timer is due, without reading currencies. Otherwise it
        /// compares level, skill cap, and the combined gold and diamond totals with the snapshot.
        /// </summary>
        private bool 需要刷新技能可升级提示()
        {
            if (技能栏 == null || 对应角色 == null)
            {
                return false;
            }
            if (Time.unscaledTime >= 下次技能提示刷新时间)
            {
                return true;
            }
            long 当前金币 = 获取当前金币总额();
            long 当前钻石 = 获取当前钻石总额();
            return 上次角色等级 != 对应角色.level
                || 上次技能等级上限 != 对应角色.技能等级上限
                || 上次金币 != 当前金币
                || 上次钻石 != 当前钻石;
        }

        private void 记录技能提示刷新快照()
        {
            if (对应角色 == null)
            {
                return;
            }
            上次角色等级 = 对应角色.level;
            上次技能等级上限 = 对应角色.技能等级上限;
            上次金币 = 获取当前金币总额();
            上次钻石 = 获取当前钻石总额();
        }

        private long 获取当前金币总额()
        {
            if (GamePlay.Instance == null)
            {
                return 0;
            }
            // Combines the billions counter with the remainder: 3 billions and 250,000,000 gives
            // 3,250,000,000. The long literal keeps the product in 64-bit arithmetic.
            return GamePlay.Instance.金币十亿 * 1000000000L + GamePlay.Instance.金币;
        }

        private long 获取当前钻石总额()
        {
            if (GamePlay.Instance == null)
            {
                return 0;
            }
            return GamePlay.Instance.钻石十亿 * 1000000000L + GamePlay.Instance.钻石;
        }

        //根据金币和钻石的数量刷新当前技能栏中每个技能的可操作按钮状态
        private void 刷新技能可升级提示()
        {
            // Applies the same test as 创建技能图标 to existing cells. Cells with three or fewer
            // children are skipped, and cells without a manager, skill or 技能成长 get their badge
            // turned off; requirement and cost are recomputed before each test.
            if (技能栏 == null || 对应角色 == null || GamePlay.Instance == null)
            {
                return;
            }
            int 技能等级上限 = 对应角色.技能等级上限;
            foreach (Transform 技能格 in 技能栏)
            {
                if (技能格 == null || 技能格.childCount <= 3)
                {
                    continue;
                }
                技能加点管理 管理器 = 技能格.GetComponent<技能加点管理>();
                if (管理器 == null || 管理器.对应技能 == null)
                {
                    技能格.GetChild(3).gameObject.SetActive(false);
                    continue;
                }

                技能成长 成长 = 管理器.对应技能.GetComponent<技能成长>();
                if (成长 == null)
                {
                    技能格.GetChild(3).gameObject.SetActive(false);
                    continue;
                }

                管理器.计算等级需求();
                成长.计算升级消耗();

                bool 等级足够 = 对应角色.level >= 管理器.等级需求;
                bool 余额足够 = 成长.消耗金币
                    ? GamePlay.Instance.检查金币余额(成长.升级消耗)
                    : GamePlay.Instance.检查钻石余额(成长.升级消耗);
                bool 已达到等级上限 = false;
                if (管理器.对应技能.GetComponent<SkillBase>() != null)
                {
                    已达到等级上限 = 管理器.对应技能.GetComponent<SkillBase>().等级 >= 技能等级上限;
                }
                else
                {
                    被动技能 被动 = 管理器.对应技能.GetComponent<被动技能>();
                    if (被动 != null)
                    {
                        已达到等级上限 = 被动.等级 >= 技能等级上限;
                    }
                }

                bool 应显示 = 等级足够 && 余额足够 && !已达到等级上限;
                技能格.GetChild(3).gameObject.SetActive(应显示);
            }
        }

        //这里用来控制一键穿戴功能
        public void Click_一键穿戴()
        {
            // When 库存管理 exists the work is delegated and the local coroutine never starts. This
            // panel's character is copied onto 单独角色属性框 first, so the delegated call sees it there.
            声音.Instance.播放UI按钮();
            
            if (对应角色 == null)
            {
                Debug.LogWarning("[一键穿戴] 对应角色为空");
                return;
            }
            
            if (GamePlay.Instance == null)
            {
                Debug.LogWarning("[一键穿戴] GamePlay实例为空");
                return;
            }
            

            //调用库存管理的一键穿戴功能（背包式 - 从所有仓库库存中穿戴装备）
            if (GamePlay.Instance.库存管理 != null)
            {
                // 确保使用正确的角色进行穿戴
                if (层级.Instance != null && 层级.Instance.单独角色属性框 != null)
                {
                    层级.Instance.单独角色属性框.对应角色 = 对应角色;
                }

                GamePlay.Instance.库存管理.Click_一键穿戴();
                return;
            }

            // 如果库存管理不可用，使用本地备用方案
            StartCoroutine(执行一键穿戴());
        }
        
        //执行一键穿戴的协程
        private IEnumerator 执行一键穿戴()
        {
            // Walks the eight slot types and equips the best candidate for each, pausing 0.05 s of
            // scaled time after each success. Afterwards the panel and attributes are refreshed
            // and a summary is logged.
            int 穿戴数量 = 0;
            StringBuilder 穿戴记录 = new StringBuilder();
            穿戴记录.AppendLine("[一键穿戴] 开始为 " + 对应角色.Cname + " 穿戴装备");
            
            //需要检查的装备类型
            List<EquipBase.装备类型> 要检查的类型 = new List<EquipBase.装备类型>
            {
                EquipBase.装备类型.武器,
                EquipBase.装备类型.衣服,
                EquipBase.装备类型.裤子,
                EquipBase.装备类型.头盔,
                EquipBase.装备类型.鞋子,
                EquipBase.装备类型.手套,
                EquipBase.装备类型.饰品,
                EquipBase.装备类型.副手
            };
            
            //为每个装备类型查找最佳装备
            foreach (EquipBase.装备类型 装备类型 in 要检查的类型)
            {
                GameObject 最佳装备 = 查找最佳装备(装备类型);
                if (最佳装备 != null && 穿戴装备到角色(最佳装备, 装备类型))
                {
                    穿戴数量++;
                    穿戴记录.AppendLine($"  ✓ {获取装备类型名称(装备类型)}: {最佳装备.GetComponent<EquipBase>()?.装备名字 ?? "未知装备"} (品质{最佳装备.GetComponent<EquipBase>()?.品质}, 等级{最佳装备.GetComponent<EquipBase>()?.等级})");
                    yield return new WaitForSeconds(0.05f);
                }
            }
            
            //刷新UI
            刷新();
            对应角色.刷新被动和装备属性();
            
            //输出最终记录
            穿戴记录.AppendLine($"[一键穿戴] 完成，共穿戴 {穿戴数量} 件装备");
            Debug.Log(穿戴记录.ToString());
            
            if (穿戴数量 > 0)
            {
                Debug.Log($"<color=green>成功为 {对应角色.Cname} 穿戴了 {穿戴数量} 件装备！</color>");
            }
            else
            {
                Debug.Log($"<color=yellow>背包中没有找到更好的装备</color>");
            }
        }
        
        //计算装备评分：品质 >> 等级 >> 词条 >> 战力匹配
        private int 计算装备评分(EquipBase 装备)
        {
            // Adds quality, level, affix and job-match terms. Quality 5, level 40 and 3 affixes
            // give 1,000,000 + 200,000 + 6,000 = 1,206,000; a physical job then adds 18,000 per
            // point of physical sum, so a sum of 100 adds 1,800,000 before crit.
            if (装备 == null)
            {
                return 0;
            }

            long 品质分 = (long)装备.品质 * 200000L;
            long 等级分 = (long)装备.等级 * 5000L;
            long 词条分 = (long)(装备.词条列表 != null ? 装备.词条列表.Count : 0) * 2000L;
            // Socket damage counts double and is rounded before being added to the min and max
            // damage.
            long 基础属性和 = (long)装备.最大物理伤害 + 装备.最小物理伤害 + Mathf.RoundToInt(装备.镶嵌_物理伤害 * 2f);
            long 基础魔法和 = (long)装备.最大魔法伤害 + 装备.最小魔法伤害 + Mathf.RoundToInt(装备.镶嵌_魔法伤害 * 2f);
            long 战力匹配 = 0;

            if (对应角色 != null)
            {
                // The character's core attributes are matched to its job before being read, so the
                // branch below uses current data.
                对应角色.职业匹配核心属性();
                bool 是物理职业 = 对应角色.核心属性 != null && 对应角色.核心属性.Contains(character.属性.物理攻击);
                bool 是魔法职业 = 对应角色.核心属性 != null && 对应角色.核心属性.Contains(character.属性.魔法攻击);
                // A job whose core attributes include exactly one of physical or magic attack gets
                // that side weighted 18,000 plus its secondary stats. A job with both, or neither,
                // takes the larger sum at 12,000.
                if (是物理职业 && !是魔法职业)
                {
                    战力匹配 += 基础属性和 * 18000L;
                    战力匹配 += Mathf.RoundToInt(装备.暴击概率 * 1000f) * 120L;
                    战力匹配 += Mathf.RoundToInt(装备.暴击伤害 * 1000f) * 80L;
                }
                else if (是魔法职业 && !是物理职业)
                {
                    战力匹配 += 基础魔法和 * 18000L;
                    战力匹配 += 装备.mp * 500L;
                    战力匹配 += Mathf.RoundToInt(装备.冷却缩减 * 1000f) * 120L;
                }
                else
                {
                    战力匹配 += System.Math.Max(基础属性和, 基础魔法和) * 12000L;
                }
            }

            long 评分 = 品质分 + 等级分 + 词条分 + 战力匹配;
            // Totals above int.MaxValue are clamped, so very strong items can tie at the maximum,
            // and the first one found then wins.
            return 评分 > int.MaxValue ? int.MaxValue : (int)评分;
        }
        
        //查找最佳装备
        private GameObject 查找最佳装备(EquipBase.装备类型 装备类型)
        {
            GameObject 最佳装备 = null;
            int 最佳评分 = -1;

            //遍历所有仓库找到最佳装备
            for (int i = 1; i <= GamePlay.Instance.已解锁仓库; i++)
            {
                Transform 容器 = GamePlay.Instance.查找仓库容器(i);
                if (容器 == null)
                {
                    continue;
                }

                foreach (Transform 格子物 in 容器)
                {
                    仓库格子 格子 = 格子物.GetComponent<仓库格子>();
                    if (格子 == null)
                    {
                        continue;
                    }
                    
                    //检查是否是装备
                    GameObject 物品 = 格子.获取对应物品(i);
                    if (物品 == null)
                    {
                        continue;
                    }
                    
                    EquipBase 装备 = 物品.GetComponent<EquipBase>();
                    if (装备 == null)
                    {
                        continue;
                    }
                    
                    //检查装备类型是否匹配
                    if (装备.类型 != 装备类型)
                    {
                        continue;
                    }
                    
                    //检查职业限制
                    if (装备.限制职业.Count > 0 && !装备.限制职业.Contains(对应角色.角色职业))
                    {
                        continue;
                    }
                    
                    //检查等级需求
                    if (装备.限制等级 > 对应角色.level)
                    {
                        continue;
                    }

                    //计算评分：品质 >> 等级 >> 词条 >> 伤害匹配
                    int 评分 = 计算装备评分(装备);

                    //更新最佳装备
                    if (评分 > 最佳评分)
                    {
                        最佳评分 = 评分;
                        最佳装备 = 物品;
                    }
                }
            }
            
            return 最佳装备;
        }
        
        //穿戴装备到角色
        private bool 穿戴装备到角色(GameObject 装备物品, EquipBase.装备类型 装备类型)
        {
            if (装备物品 == null || 对应角色 == null)
            {
                return false;
            }
            
            try
            {
                EquipBase 装备 = 装备物品.GetComponent<EquipBase>();
                if (装备 == null)
                {
                    return false;
                }
                
                //获取对应的装备放置位置
                Transform 装备位置 = null;
                // Maps the slot type to the matching 装备层 transform; a type with no case, or a
                // missing transform, returns false.
                switch (装备类型)
                {
                    case EquipBase.装备类型.头盔:
                        装备位置 = 对应角色.装备层.头盔;
                        break;
                    case EquipBase.装备类型.手套:
                        装备位置 = 对应角色.装备层.手套;
                        break;
                    case EquipBase.装备类型.衣服:
                        装备位置 = 对应角色.装备层.衣服;
                        break;
                    case EquipBase.装备类型.裤子:
                        装备位置 = 对应角色.装备层.裤子;
                        break;
                    case EquipBase.装备类型.鞋子:
                        装备位置 = 对应角色.装备层.鞋子;
                        break;
                    case EquipBase.装备类型.武器:
                        装备位置 = 对应角色.装备层.武器;
                        break;
                    case EquipBase.装备类型.副手:
                        装备位置 = 对应角色.装备层.副手;
                        break;
                    case EquipBase.装备类型.饰品:
                        装备位置 = 对应角色.装备层.饰品;
                        break;
                }
                
                if (装备位置 == null)
                {
                    return false;
                }
                
                //先卸下当前装备（如果存在）
                if (装备位置.childCount > 0)
                {
                    Transform 当前装备 = 装备位置.GetChild(0);
                    if (当前装备 != null)
                    {
                        //将当前装备放回背包
                        卸下装备到背包(当前装备.gameObject);
                        if (!上次卸下成功)
                        {
                            return false;
                        }
                    }
                }
                
                //穿戴新装备
                装备物品.transform.SetParent(装备位置);
                装备.穿戴者 = 对应角色;
                
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[一键穿戴] 穿戴装备失败: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// Carries the result of 卸下装备到背包 back to its caller. It is reset to false at the start of
        /// each call and set to true only when a free cell took the item.
        /// </summary>
        private bool 上次卸下成功;

        //卸下装备到背包
        private void 卸下装备到背包(GameObject 装备物品)
        {
            上次卸下成功 = false;
            if (装备物品 == null) return;
            
            try
            {
                //遍历所有仓库寻找空闲格子
                for (int i = 1; i <= GamePlay.Instance.已解锁仓库; i++)
                {
                    Transform 容器 = GamePlay.Instance.查找仓库容器(i);
                    if (容器 == null) continue;
                    
                    foreach (Transform 格子物 in 容器)
                    {
                        仓库格子 格子 = 格子物.GetComponent<仓库格子>();
                        if (格子 == null)
                        {
                            continue;
                        }
                        
                        //找到空闲格子
                        if (!格子.检测对应物品存在(i))
                        {
                            格子.储存物品(i, 装备物品);
                            上次卸下成功 = true;
                            return;
                        }
                    }
                }
                
                //如果背包满了
                Debug.LogWarning($"[一键穿戴] 背包已满，无法卸下装备: {装备物品.name}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[一键穿戴] 卸下装备失败: {ex.Message}");
            }
        }
        
        //获取装备类型名称
        private string 获取装备类型名称(EquipBase.装备类型 类型)
        {
            // Readable slot names used in the coroutine's log lines; unknown types read 未知.
            switch (类型)
            {
                case EquipBase.装备类型.武器: return "武器";
                case EquipBase.装备类型.副手: return "副手";
                case EquipBase.装备类型.头盔: return "头盔";
                case EquipBase.装备类型.衣服: return "衣服";
                case EquipBase.装备类型.裤子: return "裤子";
                case EquipBase.装备类型.鞋子: return "鞋子";
                case EquipBase.装备类型.手套: return "手套";
                case EquipBase.装备类型.饰品: return "饰品";
                default: return "未知";
            }
        }

    }
