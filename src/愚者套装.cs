/*
 * Every 40 seconds while the owner and at least one piece are present, fires a pulse around the
 * owner. The pulse calls 应用愚者降智 on each living enemy within a radius, plays effects, and starts a
 * per-enemy coroutine that draws a rotating mark above that enemy's head for 10 seconds. The
 * radius scales with the settings UI's 场景缩放. Piece count sets the flags passed to each enemy:
 * three pieces set the bool, four pieces pass the 0.6 ratio, and five pieces let legendary bosses
 * be affected. Disabling or destroying the component stops all running mark coroutines.
 */
using System.Collections;
using UnityEngine;

public class 愚者套装 : 套装效果
{
    private const float 降智触发间隔 = 40f;
    private const float 降智持续时间 = 10f;
    private const float 降智冷却延长倍率 = 1f;
    private const float 四件减伤比例 = 0.6f;
    private const float 基础影响半径 = 4f;

    private float 下次降智时间;

    void OnEnable()
    {
        // The timer resets in OnEnable, so each re-enable waits a full 40 s before the first
        // pulse.
        下次降智时间 = Time.time + 降智触发间隔;
    }

    void Update()
    {
        if (释放人 == null || 套装件数 < 1)
        {
            return;
        }

        if (Time.time < 下次降智时间)
        {
            return;
        }

        触发降智();
        // The next pulse is scheduled even when 触发降智 returns early because the enemy layer is
        // missing.
        下次降智时间 = Time.time + 降智触发间隔;
    }

    private void 触发降智()
    {
        if (层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            return;
        }

        bool 三件生效 = 套装件数 >= 3;
        float 减伤比例 = 套装件数 >= 4 ? 四件减伤比例 : 0f;
        bool 五件生效 = 套装件数 >= 5;
        float ui缩放系数 = 1f;
        if (层级.Instance.设置UI != null)
        {
            var 设置UI = 层级.Instance.设置UI.GetComponent<global::设置UI>();
            if (设置UI != null)
            {
                // The scale is floored at 0.5. For example, 场景缩放 0.3 gives a radius of 2, and 1.5
                // gives 6.
                ui缩放系数 = Mathf.Max(0.5f, 设置UI.场景缩放);
            }
        }
        float 有效半径 = 基础影响半径 * ui缩放系数;

        AffixVFXHelper.播放愚者降智特效(释放人.transform.position);
        int 受影响敌人数 = 0;

        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            Transform 单位 = 层级.Instance.敌人层.GetChild(i);
            if (单位 == null)
            {
                continue;
            }

            character 敌人 = 单位.GetComponent<character>();
            if (敌人 == null || 敌人.状态 == 角色状态.死亡 || 敌人.true_hp <= 0)
            {
                continue;
            }

            // Comparing squared distances avoids a square root; with radius 4, the squared
            // distance must not exceed 16.
            if ((敌人.transform.position - 释放人.transform.position).sqrMagnitude > 有效半径 * 有效半径)
            {
                continue;
            }

            Monster 怪物 = 敌人.GetComponent<Monster>();
            // Below five pieces, enemies whose Monster is flagged as a legendary boss are skipped
            // entirely, with no effect or mark.
            if (!五件生效 && 怪物 != null && 怪物.是传奇BOSS)
            {
                continue;
            }

            敌人.应用愚者降智(降智持续时间, 降智冷却延长倍率, 三件生效, 减伤比例);
            AffixVFXHelper.播放混乱特效(敌人.transform.position);
            // The coroutine runs on this component, so disabling the set stops every mark's
            // animation loop.
            StartCoroutine(生成敌人头顶混乱标记(敌人, 降智持续时间));
            受影响敌人数++;
        }
    }

    private IEnumerator 生成敌人头顶混乱标记(character 敌人, float 持续时间)
    {
        if (敌人 == null)
        {
            yield break;
        }

        // The container follows the enemy, offset 0.55 above it.
        GameObject 容器 = AffixVFXHelper.创建统一特效容器("愚者混乱标记", 敌人.transform.position + new Vector3(0, 0.55f, 0), 敌人.transform, new Vector3(0, 0.55f, 0));

        if (容器 == null)
        {
            yield break;
        }

        GameObject 圈 = BOSS_VFX辅助.创建2D粒子("混乱圈", BOSS_VFX辅助.获取圆形精灵(), new Color(0.75f, 0.2f, 1f, 0.6f), 0.22f, 容器.transform, Vector3.zero, 16);
        if (圈 == null)
        {
            // If the ring cannot be created, the empty container is destroyed so nothing is left
            // hanging on the enemy.
            Destroy(容器);
            yield break;
        }

        SpriteRenderer 圈SR = 圈.GetComponent<SpriteRenderer>();
        GameObject[] 符点 = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            符点[i] = BOSS_VFX辅助.创建2D粒子("符点", BOSS_VFX辅助.获取圆形精灵(), new Color(1f, 0.5f, 1f, 0.8f), 0.035f, 容器.transform, Vector3.zero, 17);
        }

        float 经过 = 0f;
        float 旋转 = 0f;

        while (经过 < 持续时间)
        {
            // The loop ends early once the enemy or the container has been destroyed.
            if (敌人 == null || 容器 == null)
            {
                break;
            }

            经过 += Time.deltaTime;
            旋转 += 120f * Time.deltaTime;

            if (圈 != null)
            {
                圈.transform.localRotation = Quaternion.Euler(0, 0, 旋转);
                float 淡出 = 1f - 经过 / 持续时间;
                // Alpha stays 0.6 until the last 20% of the duration, then falls linearly to 0.
                // For example, at 9 s of 10, 淡出 is 0.1, which gives alpha 0.3.
                float 透明度 = 淡出 < 0.2f ? 淡出 / 0.2f * 0.6f : 0.6f;
                if (圈SR != null)
                {
                    Color 颜色 = 圈SR.color;
                    颜色.a = 透明度;
                    圈SR.color = 颜色;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                if (符点[i] == null) continue;
                // The three dots sit 120 degrees apart on an ellipse with horizontal radius 0.1
                // and vertical radius 0.05, following the ring's rotation.
                float 角度 = (旋转 + 120f * i) * Mathf.Deg2Rad;
                float 半径 = 0.1f;
                符点[i].transform.localPosition = new Vector3(
                    Mathf.Cos(角度) * 半径,
                    Mathf.Sin(角度) * 半径 * 0.5f,
                    0f
                );
            }

            yield return null;
        }

        if (容器 != null)
        {
            Destroy(容器);
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    public override void 主描述刷新()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_愚者_基础");
        // The arguments are literals, not the constants, so the text does not follow edits to the
        // constants.
        主描述 = string.Format(描述 ?? string.Empty, 40, 100, 10);
    }

    public override void 三件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_愚者_3件");
        三件描述 = 描述 ?? string.Empty;
    }

    public override void 四件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_愚者_4件");
        四件描述 = string.Format(描述 ?? string.Empty, 60);
    }

    public override void 五件效果()
    {
        string 描述 = I2.Loc.LocalizationManager.GetTranslation("套装_愚者_5件");
        五件描述 = 描述 ?? string.Empty;
    }
}
