   /*
    * Tracks stacks from skill use. Each 使用技能时触发 adds a stack and resets an 8-second expiry, and
    * reaching 6 stacks enters 醉拳状态 with a length that grows with piece count. During that state,
    * 尝试触发醉拳连发 grants a capped number of extra casts at least 0.2 seconds apart. Update clears
    * expired stacks or ends the state. 酒气环绕 moves an object in a circle inside its parent.
    */
   using UnityEngine;
using I2.Loc;

public class 酒仙套装 : 套装效果
{
    [SerializeField] private GameObject 醉拳粒子预制体;
    [System.NonSerialized] public int 酒劲层数;        // 0-6，每使用技能+1
    [System.NonSerialized] public float 酒劲过期时间;   // 酒劲8秒内有效
    [System.NonSerialized] public bool 醉拳状态;        // 当前是否处于醉拳状态
    [System.NonSerialized] public float 醉拳结束时间;      // 醉拳状态何时结束
    [System.NonSerialized] public int 醉拳期间连发次数;    // 本次醉拳内已额外触发的技能次数
    [System.NonSerialized] public float 醉拳连发冷却到期时间;      // 醉拳期间下一次允许连发的时间
    
    private GameObject 醉拳特效;
    
    private const int 最大酒劲层数 = 6;
    private const float 酒劲持续时间 = 8f;   // 酒劲8秒内有效
    private const float 基础醉拳时间 = 4f;   // 4秒内触发技能立即重新使用（醉拳）
    private const float 醉拳连发最小间隔 = 0.2f;   // 醉拳状态下额外连发之间的最小时间间隔（防止极端帧率下无限叠加）
    
    private const string 醉拳粒子路径 = "SetVFX/套装_酒仙_醉拳特效";

    private void Update()
    {
        if (释放人 == null) return;

        // 酒劲过期
        if (酒劲层数 > 0 && Time.time > 酒劲过期时间)
        {
            酒劲层数 = 0;
        }

        // 醉拳状态过期
        if (醉拳状态 && Time.time > 醉拳结束时间)
        {
            醉拳状态 = false;
            酒劲层数 = 0;
            醉拳期间连发次数 = 0;
            醉拳连发冷却到期时间 = 0f;
            移除醉拳特效();
        }
    }

    /// <summary>
    /// 使用技能时触发酒劲（0-6层）
    /// </summary>
    public void 使用技能时触发()
    {
        if (套装件数 < 1) return;
        if (醉拳状态) return; // 已经在醉拳状态中不继续叠酒劲

        // Stacks stop growing during 醉拳状态, and entering that state resets them to zero, so the
        // count never passes 6.
        酒劲层数++;
        酒劲过期时间 = Time.time + 酒劲持续时间;

        if (酒劲层数 >= 最大酒劲层数)
        {
            进入醉拳状态();
        }
    }

    private void 进入醉拳状态()
    {
        醉拳状态 = true;
        酒劲层数 = 0;
        醉拳期间连发次数 = 0;
        醉拳连发冷却到期时间 = Time.time; // 允许立即触发第一次额外技能
        
        // 3/4/5件套延长醉拳时间
        float 醉拳持续时间 = 基础醉拳时间;
        // Length is 4 seconds plus a bonus: 5 pieces give 9 seconds, 4 give 7, 3 give 6, and 1–2
        // give 4.
        if (套装件数 >= 5)
        {
            醉拳持续时间 += 5f;
        }
        else if (套装件数 >= 4)
        {
            醉拳持续时间 += 3f;
        }
        else if (套装件数 >= 3)
        {
            醉拳持续时间 += 2f;
        }
        醉拳结束时间 = Time.time + 醉拳持续时间;
    }

    /// <summary>
    /// 尝试触发醉拳额外施法（仅醉拳期间，3/4/5件套时连发上限提升）
    /// </summary>
    public bool 尝试触发醉拳连发()
    {
        if (套装件数 < 1) return false;
        if (!醉拳状态) return false;
        if (Time.time < 醉拳连发冷却到期时间) return false;
        // The extra-cast cap per state is 2 for 1–2 pieces, then 3, 4 and 5 for 3, 4 and 5 pieces.
        int 每次醉拳触发次数 = 2;
        if (套装件数 >= 3)
            每次醉拳触发次数 = 3;
        if (套装件数 >= 4)
            每次醉拳触发次数 = 4;
        if (套装件数 >= 5)
            每次醉拳触发次数 = 5;


        if (醉拳期间连发次数 >= 每次醉拳触发次数) return false;

        醉拳期间连发次数++;
        // Each granted cast pushes the next allowed time 0.2 seconds ahead. Calls in between
        // return false without using up the cap.
        醉拳连发冷却到期时间 = Time.time + 醉拳连发最小间隔;
        return true;
    }

    private void OnDisable()
    {
        // Disabling resets all stack and state fields, so re-enabling starts with zero stacks.
        移除醉拳特效();
        醉拳状态 = false;
        酒劲层数 = 0;
        醉拳期间连发次数 = 0;
        醉拳连发冷却到期时间 = 0f;
        StopAllCoroutines();
    }

    private void OnDestroy()
    {
        移除醉拳特效();
        醉拳期间连发次数 = 0;
        醉拳连发冷却到期时间 = 0f;
        StopAllCoroutines();
    }

    private void 移除醉拳特效()
    {
        if (醉拳特效 != null)
        {
            Destroy(醉拳特效);
            醉拳特效 = null;
        }
    }

    public override void 主描述刷新()
    {
        string 基础描述 = LocalizationManager.GetTranslation("套装_酒仙_基础");
        主描述 = string.Format(基础描述 ?? string.Empty, 最大酒劲层数, 酒劲持续时间, 基础醉拳时间);
    }

    public override void 三件效果()
    {
        string 成长描述 = LocalizationManager.GetTranslation("套装_酒仙_成长");
        三件描述 = string.Format(成长描述 ?? string.Empty, 2);
    }

    public override void 四件效果()
    {
        string 成长描述 = LocalizationManager.GetTranslation("套装_酒仙_成长");
        四件描述 = string.Format(成长描述 ?? string.Empty, 3);
    }

    public override void 五件效果()
    {
        string 成长描述 = LocalizationManager.GetTranslation("套装_酒仙_成长");
        五件描述 = string.Format(成长描述 ?? string.Empty, 5);
    }
}

// 酒气粒子环绕
public class 酒气环绕 : MonoBehaviour
{
    private float 角度;
    private float 半径;
    private float 旋转速度;

    public void 初始化(float 初始角度, float 环绕半径, float 速度)
    {
        角度 = 初始角度;
        半径 = 环绕半径;
        旋转速度 = 速度;
    }

    void Update()
    {
        角度 += 旋转速度 * Time.deltaTime;
        float 弧度 = 角度 * Mathf.Deg2Rad;
        transform.localPosition = new Vector3(
            Mathf.Cos(弧度) * 半径,
            Mathf.Sin(弧度) * 半径,
            0f
        );
    }
}
