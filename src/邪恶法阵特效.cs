   /*
    * Runs a timed ground circle placed by 邪教徒套装. 初始化 stores the caster, lifetime, pulse interval
    * and multiplier, then builds the visuals. Update fires 执行脉冲 once per interval until the end
    * time, then destroys the object. Each pulse damages enemy-layer characters within radius 2
    * after defense and records the hit with 伤害统计工具; it heals player-layer characters by the raw
    * amount. Generated textures and the Resources prefab are cached in static fields shared by all
    * instances. 法阵旋转 and 暗影粒子漂移 animate the pattern and its orbiting dots.
    */
   using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class 邪恶法阵特效 : MonoBehaviour
{
    private character 释放人;
    private float 持续时间;
    private float 脉冲间隔;
    private float 伤害倍率;
    private float 结束时间;
    private float 下次脉冲时间;
    private GameObject 法阵图案;
    /// <summary>
    /// Static caches persist across instances, so each texture is generated once per run and the
    /// prefab is loaded once it is found.
    /// </summary>
    private static GameObject 法阵粒子预制体缓存;
    private static Sprite 缓存圆形精灵;
    private static Texture2D 缓存圆形纹理;
    private static Sprite 缓存法阵精灵;
    private static Texture2D 缓存法阵纹理;
    private const string 法阵粒子路径 = "SetVFX/套装_邪教徒_法阵特效";

    public void 初始化(character 角色, float 时长, float 间隔, float 倍率)
    {
        释放人 = 角色;
        持续时间 = 时长;
        脉冲间隔 = 间隔;
        伤害倍率 = 倍率;
        
        // Times are absolute Time.time values. The first pulse comes one interval after creation,
        // not immediately.
        结束时间 = Time.time + 持续时间;
        下次脉冲时间 = Time.time + 脉冲间隔;
        
        创建法阵视觉();
    }

    private void 创建法阵视觉()
    {
        // 预制体粒子（资源存在时叠加在法阵上）
        GameObject 粒子预制体 = 获取法阵粒子预制体();
        if (粒子预制体 != null)
        {
            // Instantiated as a child with its local transform kept, so it centers on the circle.
            // It is skipped when the resource is absent.
            Instantiate(粒子预制体, transform, false);
        }

        // 法阵图案：十字光圈，缓慢旋转
        法阵图案 = new GameObject("法阵图案");
        法阵图案.transform.SetParent(transform, false);
        var 图案渲染 = 法阵图案.AddComponent<SpriteRenderer>();
        图案渲染.sprite = 创建法阵精灵();
        图案渲染.color = new Color(0.55f, 0.1f, 0.75f, 0.8f);
        图案渲染.sortingOrder = 4;
        法阵图案.AddComponent<法阵旋转>();

        // 暗影粒子：六颗环绕法阵漂移
        for (int i = 0; i < 6; i++)
        {
            var 暗影 = new GameObject("暗影粒子");
            暗影.transform.SetParent(transform, false);
            暗影.transform.localScale = Vector3.one * 0.35f;
            var sr = 暗影.AddComponent<SpriteRenderer>();
            sr.sprite = 创建圆形精灵();
            sr.color = new Color(0.3f, 0f, 0.45f, 0.7f);
            sr.sortingOrder = 5;
            // Six dots start at 0, 60, …, 300 degrees and orbit at radius 0.3 and 45 degrees per
            // second.
            暗影.AddComponent<暗影粒子漂移>().初始化(60f * i, 0.3f, 45f);
        }
    }

    private void Update()
    {
        // The end check runs first, so a pulse due on the expiry frame does not fire.
        if (Time.time >= 结束时间)
        {
            Destroy(gameObject);
            return;
        }

        if (Time.time >= 下次脉冲时间)
        {
            执行脉冲();
            // The next pulse is scheduled from the current time, so a late frame pushes later
            // pulses back instead of firing extra pulses to catch up.
            下次脉冲时间 = Time.time + 脉冲间隔;
        }
    }

    private void 执行脉冲()
    {
        if (释放人 == null) return;

        // The amount is 黑暗掌握 times the multiplier, rounded by 安全四舍五入到Int. For example, 40 × 2
        // gives 80, which is used both as the damage before defense and as the heal.
        int 脉冲伤害 = character.安全四舍五入到Int(释放人.黑暗掌握 * 伤害倍率);

        // 法阵范围伤害敌人，治疗玩家
        float 范围 = 2f;
        var 碰撞器列表 = Physics2D.OverlapCircleAll(transform.position, 范围);
        foreach (var 碰撞器 in 碰撞器列表)
        {
            var 目标角色 = 碰撞器.GetComponent<character>();
            if (目标角色 == null) continue;

            int 层 = 目标角色.gameObject.layer;

            if (层 == LayerMask.NameToLayer("敌人"))
            {
                int 实际伤害 = character.计算防御后伤害(目标角色, 脉冲伤害, 释放人, 150f);
                if (实际伤害 > 0)
                {
                    SkillBase sourceSkill = (释放人 != null) ? 释放人.当前待施法技能 : null;
                    // Damage is credited to the caster's pending skill name. It falls back to
                    // "邪恶法阵" when there is no pending skill or its name is empty.
                    string skillName = (sourceSkill != null && !string.IsNullOrEmpty(sourceSkill.技能名)) ? sourceSkill.技能名 : "邪恶法阵";
                    伤害统计工具.记录伤害(
                        释放人,
                        目标角色,
                        实际伤害,
                        skillName,
                        false,
                        技能引用: sourceSkill,
                        归属玩家职业: character.职业.刺客
                    );
                    // Damage is subtracted as a long and floored at zero.
                    目标角色.true_hp = System.Math.Max(0L, 目标角色.true_hp - 实际伤害);
                }
            }
            else if (层 == LayerMask.NameToLayer("玩家"))
            {
                // 治疗友方
                目标角色.true_hp = System.Math.Min(目标角色.true_hp + 脉冲伤害, 目标角色.true_maxHP);
            }
        }
    }

    /// <summary>
    /// Grows obj from 0.35 to 1.35 scale over 0.5 seconds while its alpha falls from 0.6 to near
    /// zero, then destroys it.
    /// </summary>
    private IEnumerator 脉冲扩散(GameObject obj, SpriteRenderer sr)
    {
        float 时长 = 0.5f;
        float 计时 = 0f;
        Vector3 初始大小 = Vector3.one * 0.35f;
        Vector3 最终大小 = Vector3.one * 1.35f;

        while (计时 < 时长)
        {
            float 进度 = 计时 / 时长;
            obj.transform.localScale = Vector3.Lerp(初始大小, 最终大小, 进度);
            
            Color 颜色 = sr.color;
            颜色.a = 0.6f * (1f - 进度);
            sr.color = 颜色;
            
            计时 += Time.deltaTime;
            yield return null;
        }

        Destroy(obj);
    }

    private Sprite 创建圆形精灵()
    {
        if (缓存圆形精灵 != null)
        {
            return 缓存圆形精灵;
        }

        int 大小 = 32;
        var 纹理 = new Texture2D(大小, 大小, TextureFormat.ARGB32, false);
        var 像素 = new Color[大小 * 大小];
        var 中心 = new Vector2(大小 / 2f, 大小 / 2f);
        float 半径 = 大小 / 2f;

        for (int y = 0; y < 大小; y++)
        {
            for (int x = 0; x < 大小; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                // Alpha falls linearly from 1 at the center to 0 at the 16-pixel radius. For
                // example, a pixel 8 pixels out gets 0.5.
                float Alpha = Mathf.Clamp01(1f - (距离 / 半径));
                像素[y * 大小 + x] = new Color(1f, 1f, 1f, Alpha);
            }
        }

        纹理.SetPixels(像素);
        纹理.Apply();
        纹理.wrapMode = TextureWrapMode.Clamp;
        纹理.filterMode = FilterMode.Bilinear;

        缓存圆形纹理 = 纹理;
        // The pivot is centered. Sprite.Create's default 100 pixels per unit makes this 32-pixel
        // sprite 0.32 units wide before scaling.
        缓存圆形精灵 = Sprite.Create(纹理, new Rect(0, 0, 大小, 大小), new Vector2(0.5f, 0.5f));
        return 缓存圆形精灵;
    }

    // 法阵图案精灵（十字光圈）
    private Sprite 创建法阵精灵()
    {
        if (缓存法阵精灵 != null)
        {
            return 缓存法阵精灵;
        }

        int 大小 = 64;
        var 纹理 = new Texture2D(大小, 大小, TextureFormat.ARGB32, false);
        var 像素 = new Color[大小 * 大小];
        var 中心 = new Vector2(大小 / 2f, 大小 / 2f);
        float 半径 = 大小 / 2f;

        for (int y = 0; y < 大小; y++)
        {
            for (int x = 0; x < 大小; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                float Alpha = 0f;

                // 外圈
                if (距离 > 半径 * 0.8f && 距离 < 半径 * 0.95f)
                {
                    Alpha = 0.8f;
                }
                // 内圈
                else if (距离 > 半径 * 0.5f && 距离 < 半径 * 0.6f)
                {
                    Alpha = 0.6f;
                }
                // 十字线
                else if (Mathf.Abs(x - 中心.x) < 2f && 距离 < 半径 * 0.7f)
                {
                    Alpha = 0.7f;
                }
                else if (Mathf.Abs(y - 中心.y) < 2f && 距离 < 半径 * 0.7f)
                {
                    Alpha = 0.7f;
                }

                // Pixels are white, so SpriteRenderer.color alone sets the final tint.
                像素[y * 大小 + x] = new Color(1f, 1f, 1f, Alpha);
            }
        }

        纹理.SetPixels(像素);
        纹理.Apply();
        纹理.wrapMode = TextureWrapMode.Clamp;
        纹理.filterMode = FilterMode.Bilinear;

        缓存法阵纹理 = 纹理;
        缓存法阵精灵 = Sprite.Create(纹理, new Rect(0, 0, 大小, 大小), new Vector2(0.5f, 0.5f));
        return 缓存法阵精灵;
    }

    private GameObject 获取法阵粒子预制体()
    {
        if (法阵粒子预制体缓存 != null)
        {
            return 法阵粒子预制体缓存;
        }

        // Resources.Load yields null for a missing asset. Because only non-null results pass the
        // cache check, the load is retried on each later call.
        法阵粒子预制体缓存 = Resources.Load<GameObject>(法阵粒子路径);
        return 法阵粒子预制体缓存;
    }
}

public class 法阵旋转 : MonoBehaviour
{
    void Update()
    {
        // 法阵缓慢旋转
        transform.Rotate(0, 0, 20 * Time.deltaTime);
    }
}

// 暗影粒子环绕漂移
public class 暗影粒子漂移 : MonoBehaviour
{
    private float 角度;
    private float 半径;
    private float 速度;

    public void 初始化(float 初始角度, float 环绕半径, float 旋转速度)
    {
        角度 = 初始角度;
        半径 = 环绕半径;
        速度 = 旋转速度;
    }

    void Update()
    {
        // The angle is kept in degrees and converted to radians each frame. The position is a
        // circle in the parent's local space.
        角度 += 速度 * Time.deltaTime;
        float 弧度 = 角度 * Mathf.Deg2Rad;
        transform.localPosition = new Vector3(
            Mathf.Cos(弧度) * 半径,
            Mathf.Sin(弧度) * 半径,
            0f
        );
    }
}
