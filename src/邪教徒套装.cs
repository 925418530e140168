/*
 * Set effect that, with at least one piece and a live 释放人, spawns a 邪恶法阵特效 at the caster's
 * position every 20 seconds. Piece count sets the circle's duration, pulse interval and
 * multiplier. Descriptions format I2 templates using the same constants.
 */
using UnityEngine;
using I2.Loc;

public class 邪教徒套装 : 套装效果
{
    [SerializeField] private GameObject 法阵粒子预制体;
    [System.NonSerialized] public float 下次召唤时间;
    
    private const float 基础召唤间隔 = 20f;
    private const float 四件脉冲间隔 = 0.5f;
    private const float 基础持续时间 = 4f;    // 基础持续时间
    private const float 基础脉冲间隔 = 1f;     // 基础脉冲间隔
    private const float 基础伤害倍率 = 2f;
    private const string 法阵粒子路径 = "SetVFX/套装_邪教徒_法阵特效";

    private void Start()
    {
        // The first summon comes 20 seconds after Start, not at once.
        下次召唤时间 = Time.time + 获取召唤间隔();
    }

    private void Update()
    {
        if (释放人 == null || 套装件数 < 1) return;
        
        if (Time.time >= 下次召唤时间)
        {
            召唤邪恶法阵();
            // The next summon is scheduled from the current time, so a frame delay shifts later
            // summons.
            下次召唤时间 = Time.time + 获取召唤间隔();
        }
    }

    private float 获取召唤间隔()
    {
        return 基础召唤间隔;
    }

    // 四件脉冲伤害频率提高
    private float 获取脉冲间隔()
    {
        if (套装件数 < 4) return 基础脉冲间隔;
        return 四件脉冲间隔;
    }

    private void 召唤邪恶法阵()
    {
        if (释放人 == null) return;

        var 法阵容器 = AffixVFXHelper.创建统一特效容器("邪恶法阵", 释放人.transform.position);
        if (法阵容器 == null) return;

        // Examples by piece count: 5 pieces give 6 seconds, 0.5-second pulses and multiplier 3; 3
        // pieces give 6 seconds, 1 second and 2; 1–2 pieces give 4 seconds, 1 second and 2.
        float 法阵持续 = 基础持续时间;
        if (套装件数 >= 3)
        {
            法阵持续 += 2f; // 3、4、5件套持续时间增加
        }

        float 脉冲间隔 = 获取脉冲间隔();
        int 脉冲伤害倍率 = 套装件数 >= 5 ? 3 : 2; // 5件套脉冲伤害3倍，其他2倍

        var 法阵组件 = 法阵容器.AddComponent<邪恶法阵特效>();
        法阵组件.初始化(释放人, 法阵持续, 脉冲间隔, 脉冲伤害倍率);
    }

    public override void 主描述刷新()
    {
        string 基础描述 = LocalizationManager.GetTranslation("套装_邪教徒_基础");
        主描述 = string.Format(基础描述 ?? string.Empty, 基础召唤间隔, 基础持续时间, 基础伤害倍率);
    }

    public override void 三件效果()
    {
        string 描述模板 = LocalizationManager.GetTranslation("套装_邪教徒_3件");
        三件描述 = string.Format(描述模板 ?? string.Empty, 2);
    }

    public override void 四件效果()
    {
        string 描述模板 = LocalizationManager.GetTranslation("套装_邪教徒_4件");
        四件描述 = string.Format(描述模板 ?? string.Empty, 0.5f);
    }

    public override void 五件效果()
    {
        string 描述模板 = LocalizationManager.GetTranslation("套装_邪教徒_5件");
        五件描述 = string.Format(描述模板 ?? string.Empty, 1.5f);
    }
}
