/*
 * Collects a periodic tax for the owner. Every 20 s (10 s with four or more pieces), it counts
 * enemies with positive true_hp under the enemy layer and grants 钻石 equal to that count times 1,
 * or times 2 with three or more pieces. With five pieces, each living BOSS-type enemy also adds
 * 500 to 资源.情绪价值.
 */
using System;
using UnityEngine;

public class 执政官套装 : 套装效果
{

    [UnityEngine.SerializeField]
    private GameObject 征税粒子预制体;

    [NonSerialized]
    public float 下次征税时间 = 0f;

    private const float 基础征税间隔 = 20f;

    private const int 基础钻石数 = 1;

    private const int BOSS灵魂石 = 500;

    private const string 征税粒子路径 = "SetVFX/套装_执政官_征税特效";

    void Start()
    {

        下次征税时间 = Time.time + 基础征税间隔;
    }

    void Update()
    {
        if (释放人 == null || 套装件数 < 1)
        {
            return;
        }

        if (Time.time >= 下次征税时间)
        {
            执行征税();

            // The interval is chosen after the tax using the current piece count, so reaching four
            // pieces takes effect from the next wait.
            float 征税间隔 = 套装件数 >= 4 ? 10f : 基础征税间隔;
            下次征税时间 = Time.time + 征税间隔;
        }
    }

    private void 执行征税()
    {
        if (释放人 == null)
        {
            return;
        }

        int 每个敌人钻石 = 基础钻石数;
        if (套装件数 >= 3)
        {
            每个敌人钻石 += 1;
        }

        bool BOSS双倍 = 套装件数 >= 5;

        int 存活敌人数 = 0;
        int BOSS数量 = 0;
        Transform 敌人层 = 层级.Instance != null ? 层级.Instance.敌人层 : null;
        if (敌人层 == null) return;
        foreach (Transform 敌人对象 in 敌人层)
        {
            if (敌人对象 == null) continue;
            character 敌人 = 敌人对象.GetComponent<character>();
            // Living is judged only by true_hp > 0, with no check of the enemy's state.
            if (敌人 != null && 敌人.true_hp > 0)
            {
                存活敌人数++;

                if (BOSS双倍 && 敌人.类型 == character.角色类型.BOSS)
                {
                    BOSS数量++;
                }
            }
        }

        if (存活敌人数 > 0)
        {
            // Example: 6 living enemies with three pieces gives 12.
            int 钻石数量 = 存活敌人数 * 每个敌人钻石;

            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.增加钻石(钻石数量);
            }
        }

        if (BOSS数量 > 0 && BOSS双倍)
        {
            // Example: 2 living bosses give 1000; BOSS数量 stays 0 below five pieces.
            int BOSS灵魂石值 = BOSS数量 * BOSS灵魂石;

            if (GamePlay.Instance != null)
            {
                GamePlay.Instance.资源.情绪价值 += BOSS灵魂石值;
            }
        }
    }

    public override void 主描述刷新()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_执政官_基础");
        // Only the interval uses a constant; the 1 here and the other tiers' numbers are literals.
        主描述 = string.Format(描述 ?? string.Empty, 基础征税间隔, 1);
    }

    public override void 三件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_执政官_3件");
        三件描述 = string.Format(描述 ?? string.Empty, 1);
    }

    public override void 四件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_执政官_4件");
        四件描述 = string.Format(描述 ?? string.Empty, 10);
    }

    public override void 五件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_执政官_5件");
        五件描述 = string.Format(描述 ?? string.Empty, 500);
    }
}
