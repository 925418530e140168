/*
 * A wandering pickup switches at random between idling and walking, and each switch adds to the
 * coins it holds. It pays those coins out when clicked, or on its own once they pass 1000. Update
 * counts down a 4 to 6 second timer, and the coin label is refreshed through GamePlay's formatter
 * when that instance exists. Facing is kept both in 当前朝向 and in the sign of localScale.x. The
 * payout can first set off an area blast on nearby enemies when the owner has the rabbit-bomb
 * affix, then drops coins, plays a sound and destroys the object.
 */
using System;
using UnityEngine;
using TMPro;

public class 兔子 : MonoBehaviour
{
    public enum 兔子状态 { 闲置, 移动 }
    public 兔子.兔子状态 当前状态;
    public float 状态计时器;
    public float 速度 = 1f;
    /// <summary>
    /// Holds the last randomly chosen interval; 状态计时器 counts down from it.
    /// </summary>
    private float 切换间隔;

    /// <summary>
    /// 1 walks right and -1 walks left, since it multiplies the Vector3.right step in Update.
    /// </summary>
    private int 当前朝向 = 1;
    private Animator 动画控制器;

    public character 拥有者;
    public int 收获金币 = 1;

    public Material 普通材质;
    public Material 选中材质;
    public SpriteRenderer 兔子图片;

    public TextMeshProUGUI 金币文本;
    void Start()
    {
        动画控制器 = GetComponent<Animator>();
        
        切换状态(兔子状态.闲置);
        重置计时器();

        金币文本.text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(收获金币) : 收获金币.ToString();
    }

    void Update()
    {
        状态计时器 -= Time.deltaTime;
        if (状态计时器 <= 0)
        {
            // The integer Range excludes its max, so it returns 0 or 1 and each state has a 50%
            // chance.
            兔子状态 新状态 = (UnityEngine.Random.Range(0, 2) == 0) ? 兔子状态.闲置 : 兔子状态.移动;
            切换状态(新状态);
            // 状态切换的时候 增加金币
            收获金币 +=5;
            // Starting from 1, the reward first exceeds 1000 after 200 switches (1 + 5 × 200 =
            // 1001).
            if (收获金币 > 1000)
            {
                // 爆炸
                结算金币并销毁(true);
            }
            重置计时器();
            
            金币文本.text = GamePlay.Instance != null ? GamePlay.Instance.获取符号法显示文本(收获金币) : 收获金币.ToString();
        }

        if (当前状态 == 兔子状态.移动)
        {
            transform.Translate(Vector3.right * 当前朝向 * 速度 * Time.deltaTime);
        }


        // The label inherits the parent's mirrored x scale, so giving it its own -1 cancels the
        // flip and keeps the text readable.
        if (transform.localScale.x < 0)
        {
            金币文本.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            金币文本.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    #region 状态控制方法

    private void 切换状态(兔子状态 新状态)
    {
        当前状态 = 新状态;

        // 切换动画
        动画控制器.ResetTrigger("闲置");
        动画控制器.ResetTrigger("移动");


        switch (当前状态)
        {
            case 兔子状态.闲置:
                动画控制器.SetTrigger("闲置");
                break;
            case 兔子状态.移动:
                动画控制器.SetTrigger("移动");
                设置朝向(UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1);
                break;
        }
    }

    private void 设置朝向(int 朝向)
    {
        当前朝向 = 朝向;
        Vector3 scale = transform.localScale;
        // Abs keeps the existing size and only the sign changes, e.g. scale.x 2 with facing -1
        // becomes -2.
        scale.x = Mathf.Abs(scale.x) * 当前朝向;
        transform.localScale = scale;
    }

    private void 重置计时器()
    {
        切换间隔 = UnityEngine.Random.Range(4f, 6f);
        状态计时器 = 切换间隔;
    }
    #endregion


    void OnCollisionEnter2D(Collision2D collision)
    {
        // Only an object named exactly 空气墙 turns the rabbit around.
        if (collision.gameObject.name == "空气墙")
        {
            设置朝向(-当前朝向);
        }
    }

    // 鼠标进入
    public void 鼠标进入()
    {
        兔子图片.sharedMaterial = 选中材质;
    }
    // 鼠标离开
    public void 鼠标离开()
    {
        兔子图片.sharedMaterial = 普通材质;
    }

    // 鼠标点击
    public void 鼠标点击()
    {
        结算金币并销毁(true);
    }

    private void 结算金币并销毁(bool 触发爆炸)
    {
        if (触发爆炸)
        {
            尝试触发兔子炸弹();
        }

        GamePlay.Instance.掉率配置.掉落金币(收获金币, transform.position);
        // 播放金币音效
        声音.Instance.播放SE(声音.Instance.金币音效);
        Destroy(gameObject);
    }

    private void 尝试触发兔子炸弹()
    {
        // With no owner or no enemy layer, the blast is skipped silently.
        if (拥有者 == null || 层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            return;
        }

        词条base affix = 拥有者.获取最高数值词条("词条_兔子炸弹");
        if (affix == null)
        {
            return;
        }

        // Damage is fire mastery times the affix percentage, rounded and raised to at least 1,
        // e.g. 200 × 0.5 = 100, while 0.3 rounds to 0 and becomes 1.
        int 爆炸伤害 = Mathf.Max(1, character.安全四舍五入到Int((double)拥有者.true_火焰掌握 * (double)affix.属性增伤百分比));
        AffixVFXHelper.播放兔子炸弹特效(transform.position);

        foreach (Transform item in 层级.Instance.敌人层)
        {
            character 目标 = item.GetComponent<character>();
            // Only living enemies within 3 units of the rabbit are hit.
            if (目标 == null || 目标.状态 == 角色状态.死亡 || Vector3.Distance(transform.position, 目标.transform.position) > 3f)
            {
                continue;
            }

            int 实际伤害 = character.计算防御后伤害(目标, 爆炸伤害, 拥有者, 150f, -1f, true, false);
            if (实际伤害 <= 0)
            {
                continue;
            }

            伤害统计工具.记录伤害(拥有者, 目标, 实际伤害, "兔子炸弹", false, null, 0, null, character.职业.刺客, null, false);
            long remainHp = 目标.true_hp - 实际伤害;
            // HP is clamped at zero, and a target that reaches zero records the owner as killer
            // before its death starts.
            目标.true_hp = remainHp <= 0L ? 0L : remainHp;
            if (目标.true_hp <= 0L)
            {
                目标.true_hp = 0L;
                目标.凶手 = 拥有者;
                目标.开始死亡();
            }
            else
            {
                目标.开始受伤();
            }
        }
    }
}
