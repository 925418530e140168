/*
 * Drives one roster entry in the team management panel for the character in 对应角色. Start hides the
 * warning, syncs the lock toggle and dismiss button, then subscribes the toggle, and each toggle
 * change saves the game. Deploy and withdraw move the character between the reserve area and the
 * player layer, with limits that count the player layer and revive area together. Dismiss fills
 * the shared prompt and stores the computed value on 层级.Instance. The quality display builds its
 * own material from a shader and destroys it in OnDestroy.
 */
using System.Collections;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class 队伍管理项 : MonoBehaviour
{
    public Transform 立绘容器;
    public TextMeshProUGUI 名字;
    public TextMeshProUGUI 等级;
    public TextMeshProUGUI 职业文本;
    public GameObject 解雇按钮;
    public Toggle 锁定开关;
    public character 对应角色;
    public Image 上场按钮; //点此上场
    public TextMeshProUGUI 上场文本;
    public GameObject 警告文本;
    public 队伍管理 队伍管理;
    [Header("品质光效")]
    public Image 品质背景;
    public TextMeshProUGUI 品质文本;
    /// <summary>
    /// Created lazily in 刷新品质显示 and owned by this item, so OnDestroy destroys it.
    /// </summary>
    private Material 品质背景材质;

    void Start()
    {
        警告文本.SetActive(false);
        刷新锁定显示();
        绑定锁定开关();
    }

    private void OnDestroy()
    {
        if (锁定开关 != null) {
            锁定开关.onValueChanged.RemoveListener(Click_角色锁定开关);
        }
        if (品质背景材质 != null) {
            Destroy(品质背景材质);
            品质背景材质 = null;
        }
    }

    public void 刷新锁定显示()
    {
        if (解雇按钮 != null) {
            // The dismiss button shows only for an unlocked bound character; with no character it
            // is hidden and the toggle reads off.
            解雇按钮.SetActive(对应角色 != null && !对应角色.角色锁定);
        }
        if (锁定开关 != null) {
            // Updating without notify keeps a display sync from calling Click_角色锁定开关, which would
            // change the flag again and trigger a save.
            锁定开关.SetIsOnWithoutNotify(对应角色 != null && 对应角色.角色锁定);
        }
    }

    public void 绑定锁定开关()
    {
        if (锁定开关 == null) {
            return;
        }
        // Removing before adding keeps exactly one listener when this is called more than once.
        锁定开关.onValueChanged.RemoveListener(Click_角色锁定开关);
        锁定开关.onValueChanged.AddListener(Click_角色锁定开关);
    }

    public void Click_角色锁定开关(bool 是否锁定)
    {
        if (对应角色 == null) {
            return;
        }
        对应角色.角色锁定 = 是否锁定;
        刷新锁定显示();
        // The save runs only when both the singleton and its save object exist.
        if (层级.Instance != null && 层级.Instance.存档 != null) {
            层级.Instance.存档.保存游戏();
        }
    }

    public void Click_查看详细资料()
    {
        // Does nothing when the backpack and the detail panel are both already open.
        if (层级.Instance.背包.activeSelf && 层级.Instance.单独角色属性框.gameObject.activeSelf) {
            return;
        }

        层级.Instance.单独角色属性框.gameObject.SetActive(true);
        队伍管理.选择角色 = 对应角色;
        层级.Instance.单独角色属性框.对应角色 = 对应角色;
        层级.Instance.单独角色属性框.刷新();
    }

    public void Click_上场()
    {
        if (对应角色.transform.parent == 层级.Instance.待战区) { //可以上场
            // The cap counts the player layer and the revive area together. For example, 3 on the
            // field plus 1 reviving makes 4, so a fifth deploy is refused.
            if (层级.Instance.玩家层.childCount + 层级.Instance.复活区.childCount >= 4) {
                警告文本.SetActive(true);
                警告文本.GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("队伍_最多出战4名佣兵");
                StartCoroutine(隐藏解雇());
                return;
            } else {
                对应角色.transform.SetParent(层级.Instance.玩家层);
                对应角色.GetComponent<Rigidbody2D>().gravityScale = 1;
                对应角色.transform.localScale = new Vector3(1, 1, 1);
                对应角色.gameObject.SetActive(true);

                float y = -4;//上场高度
                // The local position is x in [-7, 7] with a fixed y of -4 inside the player layer.
                float x = Random.Range(-7f, 7f);//只在双方出生范围内随机 
                对应角色.transform.localPosition = new Vector3(x, y, 0);
                对应角色.状态 = 角色状态.闲置;
                // Skills are instantiated only when the table is missing or empty, so a redeploy
                // does not duplicate them.
                if (对应角色.技能表 == null || 对应角色.技能表.childCount == 0) {
                    对应角色.实例化技能();
                }
                对应角色.刷新技能();
                对应角色.刷新被动和装备属性();
                // Behaviour is switched on only in combat mode and is otherwise left unchanged.
                if (GamePlay.Instance.战斗模式) {
                    对应角色.允许行为 = true;
                }
                队伍管理.刷新();
            }
        } else {
            // A total of 1 or fewer refuses the withdraw, so the last fielded character stays.
            if (层级.Instance.玩家层.childCount + 层级.Instance.复活区.childCount <= 1) {
                警告文本.SetActive(true);
                警告文本.GetComponent<TextMeshProUGUI>().text = LocalizationManager.GetTranslation("队伍_至少出战一个角色");
                StartCoroutine(隐藏解雇());
                return;
            } else {
                // Clears the target and buffs and stops behaviour and gravity before the character
                // is reparented and deactivated.
                对应角色.目标 = null;
                对应角色.状态 = 角色状态.闲置;
                对应角色.清空自身所有Buff();
                对应角色.允许行为 = false;
                对应角色.GetComponent<Rigidbody2D>().gravityScale = 0;
                对应角色.transform.SetParent(层级.Instance.待战区);
                对应角色.gameObject.SetActive(false);
                队伍管理.刷新();
            }
        }
        // Reached only after a successful move, because every refusal returns early.
        层级.Instance.角色框父级.刷新容器();
    }

    public void Click_解雇()
    {
        // A locked character cannot be dismissed even if this handler is called directly.
        if (对应角色 != null && 对应角色.角色锁定) {
            return;
        }
        //1.上阵数量>1，在待战区也可以解雇 2.在战场至少留一个角色
        if (层级.Instance.玩家层.childCount + 层级.Instance.复活区.childCount > 1 || (对应角色.transform.parent == 层级.Instance.待战区)) {
            层级.Instance.解雇提示框.SetActive(true);
            层级.Instance.预解雇员工 = 对应角色.gameObject;

            // Qualities 1 to 10 map to 1 + 0.5 × (quality − 1); any other quality keeps 1.
            float 品阶系数 = 1;
            switch (对应角色.品质) {
                case 1:
                    品阶系数 = 1;
                    break;
                case 2:
                    品阶系数 = 1.5f;
                    break;
                case 3:
                    品阶系数 = 2;
                    break;
                case 4:
                    品阶系数 = 2.5f;
                    break;
                case 5:
                    品阶系数 = 3;
                    break;
                case 6:
                    品阶系数 = 3.5f;
                    break;
                case 7:
                    品阶系数 = 4;
                    break;
                case 8:
                    品阶系数 = 4.5f;
                    break;
                case 9:
                    品阶系数 = 5;
                    break;
                case 10:
                    品阶系数 = 5.5f;
                    break;
            }

            // The value is (100 + level² × 1.8) × coefficient, truncated. For example, level 10 at
            // quality 3 gives (100 + 180) × 2 = 560.
            int 获得天赋值 = (int)((100 + 对应角色.level * 对应角色.level * 1.8f) * 品阶系数);
            string 名字 = "<color=#F6C24E>" + 对应角色.Cname + "</color>";
            // Prompt child 0 receives the description and child 1 the amount, so the prompt's
            // child order matters.
            层级.Instance.解雇提示框.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("队伍_献祭描述"), 名字);
            层级.Instance.解雇提示框.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = string.Format(LocalizationManager.GetTranslation("抽卡_获得"), 获得天赋值.ToString());
            // This value is stored on the singleton together with the pending character set above.
            层级.Instance.献祭值 = 获得天赋值;
        } else {
            警告文本.SetActive(true);
            警告文本.GetComponent<TextMeshProUGUI>().text =LocalizationManager.GetTranslation( "队伍_至少出战一个角色");
            StartCoroutine(隐藏解雇());
        }
    }

    public IEnumerator 隐藏解雇()
    {
        // Each warning starts its own coroutine that hides the text after 2 seconds.
        yield return new WaitForSeconds(2);
        警告文本.SetActive(false);
    }

    public void 刷新品质显示()
    {
        if (对应角色 == null || 品质背景 == null) {
            return;
        }

        int 当前品质 = 对应角色.品质;
        Color 品质色 = 获取品质颜色(当前品质);

        // The material is built once; if the shader is not found it stays null, the solid-colour
        // fallback is used, and the lookup is retried on the next call.
        if (品质背景材质 == null) {
            Shader qualityShader = Shader.Find("UI/QualityDreamBackground");
            if (qualityShader != null) {
                品质背景材质 = new Material(qualityShader);
                品质背景材质.name = "队伍管理项_品质背景";
                品质背景.material = 品质背景材质;
            }
        }

        // Reassigns the material if the image's material was replaced since it was created.
        if (品质背景材质 != null && 品质背景.material != 品质背景材质) {
            品质背景.material = 品质背景材质;
        }

        //品质传感器：把品质色转成整套光污染的主色、辅色和暗部基底，供 Shader 直接驱动。
        Color accentColor = 获取品质颜色(当前品质);
        // Quality 1 maps to 0 and quality 7 to 1, clamped. For example, quality 4 gives 0.5, so
        // the intensity is 2.25.
        float qualityRatio = Mathf.Clamp01((当前品质 - 1) / 6f);
        // Moves only 1% from black toward the quality colour, giving a near-black base.
        Color darkColor = Color.Lerp(Color.black, 品质色, 0.01f);

        if (品质背景材质 != null) {
            //材质控制的是UI发光核心；图片本身只保留库存Mask作为不可见剪影，避免再绘制旧的方形背景底图。
            品质背景.color = Color.white;
            品质背景材质.SetColor("_QualityColor", 品质色);
            品质背景材质.SetColor("_AccentColor", accentColor);
            品质背景材质.SetColor("_DarkColor", darkColor);
            品质背景材质.SetFloat("_Intensity", Mathf.Lerp(1f, 3.5f, qualityRatio));
            品质背景材质.SetFloat("_FlowSpeed", Mathf.Lerp(0.9f, 1.85f, qualityRatio));
            品质背景材质.SetFloat("_SparkleStrength", Mathf.Lerp(0.4f, 2.5f, qualityRatio));
            品质背景材质.SetFloat("_EdgeGlow", Mathf.Lerp(1f, 3.8f, qualityRatio));
        } else {
            //极端兜底：Shader不可用时仍按原mask图做纯色底板，避免敌我框没有品质提示。
            品质背景.color = 品质色;
        }

        if (品质文本 != null) {
            品质文本.text = 当前品质.ToString();
        }

    }

    private static Color 获取品质颜色(int 品质)
    {
        //这里沿用玩家看到的 1-7 品质颜色，作为敌我框内部蒙版和分段提示的统一色阶。
        string colorHex = 品质 switch {
            1 => "#8F8F8F",
            2 => "#ADF354",
            3 => "#A0E2FF",
            4 => "#EEC9F9",
            5 => "#F5C24D",
            6 => "#FF6266",
            7 => "#FFB6C1",
            _ => "#FFB6C1"
        };

        // Qualities outside 1 to 7 use the quality 7 colour, and white is returned if the parse
        // fails.
        return ColorUtility.TryParseHtmlString(colorHex, out Color color) ? color : Color.white;
    }
}
