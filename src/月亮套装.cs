/*
 * Ties MP regeneration and crescent projectiles to spellcasting, scaled by 套装件数. On each cast,
 * 结算施法回蓝并发射月牙弹幕 restores 2/4/6/8% of max MP, at least 1 point and capped at max MP, and then fires
 * 2 to 4 crescents. The crescents are spread evenly around 360°, launched 0.05 s apart by
 * coroutines, and each gets a 月牙弹幕控制 component initialized with its angle, multiplier, caster and
 * this set. Update reacts only when the piece count changes, and the trail material is built once
 * and shared across every instance.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class 月亮套装 : 套装效果
{
    private GameObject _月光光环;
    private int _上次件数 = 0;
    /// <summary>
    /// Static, so a single material is shared by every instance of this set and every crescent
    /// trail.
    /// </summary>
    private static Material _月牙拖尾材质;

    private static Material 获取月牙拖尾材质()
    {
        // Lazily cached; if the shader is not found it returns null and tries again on the next
        // call.
        if (_月牙拖尾材质 != null) return _月牙拖尾材质;

        Shader 拖尾Shader = Shader.Find("Sprites/Default");
        if (拖尾Shader == null) return null;

        _月牙拖尾材质 = new Material(拖尾Shader);
        Sprite 圆形贴图 = BOSS_VFX辅助.获取圆形精灵();
        if (圆形贴图 != null && 圆形贴图.texture != null)
        {
            _月牙拖尾材质.SetTexture("_MainTex", 圆形贴图.texture);
        }

        return _月牙拖尾材质;
    }

    void Update()
    {
        if (释放人 == null) return;

        // Acts only when the count changes, not every frame.
        if (套装件数 != _上次件数)
        {
            _上次件数 = 套装件数;
            if (套装件数 >= 1)
            {
                确保显示月光光环();
            }
            else
            {
                移除月光光环();
            }
        }
    }

    void OnDisable()
    {
        移除月光光环();
        // Resetting to 0 means that after re-enabling, the next Update sees a change and reapplies
        // the aura state.
        _上次件数 = 0;
    }

    void OnDestroy()
    {
        移除月光光环();
    }

    // ====== 月光光环 ======
    private void 确保显示月光光环()
    {
        // 月光光环特效已移除
    }

    private void 移除月光光环()
    {
        // Cleared after destruction, so repeated calls are no-ops.
        if (_月光光环 != null)
        {
            Destroy(_月光光环);
            _月光光环 = null;
        }
    }

    // ====== 月亮套装核心：施法回蓝 ======
    /// <summary>
    /// 获取施法回蓝比例
    /// 1件: 2%, 3件: 4%, 4件: 6%, 5件: 8%
    /// </summary>
    public float 获取施法回蓝比例()
    {
        if (套装件数 >= 5) return 0.08f;
        if (套装件数 >= 4) return 0.06f;
        if (套装件数 >= 3) return 0.04f;
        if (套装件数 >= 1) return 0.02f;
        return 0f;
    }

    /// <summary>
    /// 获取月牙弹幕数量（每次施法触发）
    /// 1件: 2, 3件: 2, 4件: 3, 5件: 4
    /// </summary>
    public int 获取月牙弹幕数量()
    {
        // One and three pieces both give 2 crescents; only four and five pieces add more.
        if (套装件数 >= 5) return 4;
        if (套装件数 >= 4) return 3;
        if (套装件数 >= 3) return 2;
        if (套装件数 >= 1) return 2;
        return 0;
    }

    /// <summary>
    /// 获取月牙弹幕伤害倍率
    /// 1件: 15%, 3件: 22%, 4件: 28%, 5件: 35%
    /// </summary>
    public float 获取月牙弹幕伤害倍率()
    {
        if (套装件数 >= 5) return 0.35f;
        if (套装件数 >= 4) return 0.28f;
        if (套装件数 >= 3) return 0.22f;
        if (套装件数 >= 1) return 0.15f;
        return 0f;
    }

    /// <summary>
    /// 施法时回蓝并发射月牙弹幕，返回值截断到int范围
    /// </summary>
    public int 结算施法回蓝(character 施法者)
    {
        long gain = 结算施法回蓝并发射月牙弹幕(施法者);
        // Only the upper bound is clamped, since the gain is never negative.
        return gain > int.MaxValue ? int.MaxValue : (int)gain;
    }

    /// <summary>
    /// 施法时回蓝并发射月牙弹幕，返回真实MP变化（避免int截断导致0表现）
    /// </summary>
    public long 结算施法回蓝并发射月牙弹幕(character 施法者)
    {
        if (施法者 == null || 套装件数 < 1) return 0L;

        // 计算回蓝量：真实最大MP × 回蓝比例（至少1点，避免四舍五入成0）
        long rawGain = character.安全四舍五入到Long(施法者.true_maxMP * 获取施法回蓝比例());
        // Example: max MP 20 at 2% gives 0.4, which rounds to 0 and is raised to 1; max MP 30
        // gives 0.6, which rounds to 1.
        long mpGain = System.Math.Max(1L, rawGain);

        // 记录回蓝前MP
        long oldMP = 施法者.true_mp;

        // MP增加
        施法者.true_mp = System.Math.Min(施法者.true_maxMP, 施法者.true_mp + mpGain);

        // 真实增加量
        long actualGain = System.Math.Max(0, 施法者.true_mp - oldMP);

        // 回蓝飘字（实际回蓝>0时触发）
        if (actualGain > 0)
        {
            // This uses the gain after capping, so at full MP no effect plays, but the crescents
            // below still fire.
            AffixVFXHelper.播放法力回复特效(施法者.transform.position, actualGain);
        }

        // 发射月牙弹幕
        发射螺旋月牙弹幕(施法者);
        // Returns the MP actually gained, not the requested amount.
        return actualGain;
    }

    /// <summary>
    /// 发射螺旋月牙弹幕，按数量均分初始角度并依次延迟发射
    /// </summary>
    private void 发射螺旋月牙弹幕(character 施法者)
    {
        if (施法者 == null) return;

        int 数量 = 获取月牙弹幕数量();
        float 伤害倍率 = 获取月牙弹幕伤害倍率();
        // The position is captured once, so delayed crescents still start where the caster stood
        // at cast time.
        Vector3 发射位置 = 施法者.transform.position;

        for (int i = 0; i < 数量; i++)
        {
            // Example: 3 crescents start at 0°, 120° and 240° with delays of 0, 0.05 and 0.10 s.
            float 初始角度 = (360f / 数量) * i;
            float 延迟 = i * 0.05f;

            StartCoroutine(延迟发射月牙弹幕(发射位置, 初始角度, 延迟, 伤害倍率, 施法者));
        }
    }

    private IEnumerator 延迟发射月牙弹幕(Vector3 起点, float 初始角度, float 延迟, float 伤害倍率, character 施法者)
    {
        yield return new WaitForSeconds(延迟);

        GameObject 月牙 = 创建月牙弹幕(起点, 初始角度);
        if (月牙 == null) yield break;

        // The controller is added after creation and receives this set as a back-reference.
        var 控制 = 月牙.AddComponent<月牙弹幕控制>();
        控制.初始化(初始角度, 伤害倍率, 施法者, this);
    }

    /// <summary>
    /// 创建月牙弹幕
    /// </summary>
    private GameObject 创建月牙弹幕(Vector3 位置, float 角度)
    {
        GameObject obj = new GameObject("月牙弹幕");

        // Parents the crescent to the bullet layer while keeping its world position, when that
        // layer exists; otherwise it stays at the scene root.
        Transform 弹幕层级 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (弹幕层级 != null)
        {
            obj.transform.SetParent(弹幕层级, true);
            obj.layer = 弹幕层级.gameObject.layer;
        }

        obj.transform.position = 位置;
        obj.transform.rotation = Quaternion.Euler(0, 0, 角度);

        SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
        sr.sprite = BOSS_VFX辅助.获取圆形精灵();
        sr.color = new Color(0.88f, 0.96f, 1f, 0.5f);
        sr.sortingOrder = 15;

        // The glow child's 0.45 scale is relative to this 0.026.
        obj.transform.localScale = Vector3.one * 0.026f;

        // 光晕层
        GameObject 光环 = new GameObject("光晕");
        光环.transform.SetParent(obj.transform, false);

        SpriteRenderer 光环SR = 光环.AddComponent<SpriteRenderer>();
        光环SR.sprite = BOSS_VFX辅助.获取圆形精灵();
        光环SR.color = new Color(0.65f, 0.88f, 1f, 0.1f);
        光环SR.sortingOrder = 14;

        光环.transform.localScale = Vector3.one * 0.45f;

        // Pulses the glow between 0.45 and 0.54 indefinitely, with each leg taking 0.92 s, and is
        // killed when the crescent is destroyed.
        光环.transform.DOScale(0.54f, 0.92f)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.InOutSine)
            .SetLink(obj);

        // 拖尾
        添加月牙拖尾(obj);

        return obj;
    }

    // 月牙拖尾 - 淡蓝色月光拖尾
    void 添加月牙拖尾(GameObject 月牙)
    {
        if (月牙 == null) return;

        TrailRenderer trail = 月牙.AddComponent<TrailRenderer>();
        trail.time = 0.25f;
        trail.startWidth = 0.018f;
        trail.endWidth = 0.002f;
        trail.minVertexDistance = 0.005f;

        // 月光拖尾：淡蓝→透明
        trail.startColor = new Color(0.85f, 0.96f, 1f, 0.42f);
        trail.endColor = new Color(0.65f, 0.88f, 1f, 0f);
        trail.sortingOrder = 14;

        Material 拖尾材质 = 获取月牙拖尾材质();
        if (拖尾材质 != null)
        {
            // Uses sharedMaterial so all trails reference the one cached material instead of each
            // getting its own copy.
            trail.sharedMaterial = 拖尾材质;
        }
        trail.textureMode = LineTextureMode.Tile;
    }



    // ====== 描述刷新方法 ======

    public override void 主描述刷新()
    {
        string 基础描述 = I2.Loc.LocalizationManager.GetTranslation("套装_月亮_基础");
        主描述 = 基础描述 ?? string.Empty;
    }

    public override void 三件效果()
    {
        string 成长描述 = I2.Loc.LocalizationManager.GetTranslation("套装_月亮_成长3");
        // Format arguments are the MP percent, again the percent, and the damage percent for three
        // pieces.
        三件描述 = string.Format(成长描述 ?? string.Empty, 4, 4, 22);

    }

    public override void 四件效果()
    {
        string 成长描述 = I2.Loc.LocalizationManager.GetTranslation("套装_月亮_成长3");
        四件描述 = string.Format(成长描述 ?? string.Empty, 6, 6, 28);

    }

    public override void 五件效果()
    {
        string 成长描述 = I2.Loc.LocalizationManager.GetTranslation("套装_月亮_成长3");
        五件描述 = string.Format(成长描述 ?? string.Empty, 8, 8, 35);

    }

}
