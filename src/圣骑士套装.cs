/*
 * Paladin set: every 20 s, while at least one piece is worn, it picks one living teammate from the
 * player and revive layers and spawns a shield effect that follows them. With 5 pieces it chooses
 * the teammate with the lowest HP fraction, otherwise a random one. 圣骑士套装 passes a duration (4 s,
 * or 6 s from 3 pieces) and an instant heal ratio (25% at 4 pieces, 45% at 5) to 圣盾特效控制. That
 * controller extends the target's invincibility, heals them, builds the sprites and destroys
 * itself when time runs out. Three small behaviours animate those sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class 圣骑士套装 : 套装效果
{
    /// <summary>
    /// Next cast time. Start sets it, so the first shield comes 20 s after the component starts.
    /// </summary>
    [NonSerialized]
    public float 下次圣盾时间;

    const float 圣盾间隔 = 20f;
    const float 基础持续时间 = 4f;

    /// <summary>
    /// Static scratch list shared by all instances. It is cleared and refilled at the start of each
    /// cast, so its contents only mean something within one 施放圣盾 call.
    /// </summary>
    static readonly List<character> 队友缓存 = new List<character>(8);

    void Start()
    {
        下次圣盾时间 = Time.time + 圣盾间隔;
    }

    void Update()
    {
        if (释放人 == null || 套装件数 < 1) return;

        if (Time.time >= 下次圣盾时间)
        {
            施放圣盾();
            // The timer resets even when no teammate or target was found, so the next attempt
            // waits the full interval.
            下次圣盾时间 = Time.time + 圣盾间隔;
        }
    }

    void 施放圣盾()
    {
        if (释放人 == null) return;

        // 收集队友
        收集队友列表(队友缓存);

        if (队友缓存.Count == 0) return;

        // 选择目标：血量百分比最低的队友
        character 目标 = null;
        if (套装件数 >= 5)
        {
            // Starts at 1 and uses strict less-than, so a teammate at exactly full HP is never
            // picked; if every living teammate is at full HP, no shield is cast. Example: with
            // fractions 0.8 and 0.5, the 0.5 teammate is chosen.
            float 最低百分比 = 1f;
            for (int i = 0; i < 队友缓存.Count; i++)
            {
                character c = 队友缓存[i];
                if (c == null || c.true_hp <= 0L) continue;
                float 百分比 = (float)c.true_hp / (float)c.true_maxHP;
                if (百分比 < 最低百分比)
                {
                    最低百分比 = 百分比;
                    目标 = c;
                }
            }
        }
        else
        {
            // 随机选择一个队友
            队友缓存.RemoveAll(队友 => 队友 == null || 队友.true_hp <= 0L);
            // Null and dead entries are already removed, so the pick is only among living
            // teammates; Random.Range with ints excludes the upper bound.
            if (队友缓存.Count > 0)
            {
                int 索引 = UnityEngine.Random.Range(0, 队友缓存.Count);
                目标 = 队友缓存[索引];
            }
        }

        if (目标 != null)
        {
            应用圣盾(目标);
        }
    }

    static void 收集队友列表(List<character> 输出列表)
    {
        if (输出列表 == null) return;
        // Cleared first so entries from earlier casts never carry over.
        输出列表.Clear();
        if (层级.Instance == null) return;
        收集队友层(层级.Instance.玩家层, 输出列表);
        收集队友层(层级.Instance.复活区, 输出列表);
    }

    static void 收集队友层(Transform 层, List<character> 输出列表)
    {
        if (层 == null || 输出列表 == null) return;
        for (int i = 0; i < 层.childCount; i++)
        {
            Transform p = 层.GetChild(i);
            // Only children active in the hierarchy that carry a character component are counted.
            if (p == null || !p.gameObject.activeInHierarchy) continue;
            character c = p.GetComponent<character>();
            if (c != null) 输出列表.Add(c);
        }
    }

    void 应用圣盾(character 目标)
    {
        // 计算持续时间（三件+2秒）
        float 持续时间 = 基础持续时间;
        // Duration is 4 s base and 6 s from three pieces.
        if (套装件数 >= 3)
        {
            持续时间 += 2f;
        }

        float 回复比例 = 0f;
        // Heal ratio is 0.45 at five pieces, 0.25 at four, and none below that.
        if (套装件数 >= 5)
        {
            回复比例 = 0.45f;
        }
        else if (套装件数 >= 4)
        {
            回复比例 = 0.25f;
        }

        // 使用统一特效容器
        GameObject 圣盾容器 = AffixVFXHelper.创建统一特效容器(
            名称: "圣骑士圣盾",
            世界位置: 目标.transform.position,
            跟随目标: 目标.transform
        );

        // Without a container, neither invincibility nor healing is applied, because both happen
        // inside 初始化.
        if (圣盾容器 == null) return;

        圣盾特效控制 控制 = 圣盾容器.AddComponent<圣盾特效控制>();
        // Must follow AddComponent directly, because it sets the target and end time that Update
        // checks.
        控制.初始化(目标, 持续时间, 回复比例);
    }

    public override void 主描述刷新()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_圣骑士_基础", true, 0, true, false, null, null, true) ?? string.Empty;
        主描述 = string.Format(模板, 圣盾间隔, 基础持续时间);
    }

    public override void 三件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_圣骑士_3件", true, 0, true, false, null, null, true) ?? string.Empty;
        三件描述 = string.Format(模板, 2);
    }

    public override void 四件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_圣骑士_4件", true, 0, true, false, null, null, true) ?? string.Empty;
        四件描述 = string.Format(模板, 25);
    }

    public override void 五件效果()
    {
        string 模板 = I2.Loc.LocalizationManager.GetTranslation("套装_圣骑士_5件", true, 0, true, false, null, null, true) ?? string.Empty;
        五件描述 = string.Format(模板, 45);
    }
}

public class 圣盾特效控制 : MonoBehaviour
{
    private character 目标;
    private float 结束时间;
    private float 回复比例;
    private bool 已回复;
    private bool 原始无敌状态;
    private GameObject 圣盾光环;
    private GameObject 圣光柱;
    private static Sprite 缓存圆形精灵;
    private static Texture2D 缓存圆形纹理;
    private static Sprite 缓存圣盾精灵;
    private static Texture2D 缓存圣盾纹理;

    // 外部调用：初始化圣盾参数
    public void 初始化(character target, float duration, float healRatio)
    {
        目标 = target;
        结束时间 = Time.time + duration;
        回复比例 = healRatio;
        已回复 = false;

        // 施加无敌免死
        原始无敌状态 = 目标.无敌到期时间 > Time.time;
        // Max only ever extends invincibility: a longer existing expiry is kept, and removing the
        // shield later does not shorten it.
        目标.无敌到期时间 = Mathf.Max(目标.无敌到期时间, 结束时间);

        // 创建视觉效果
        创建圣盾视觉();

        // 即时回复
        if (回复比例 > 0f)
        {
            // Example: true_maxHP 1000 with ratio 0.25 gives 250; if true_hp is 900, the result is
            // capped at 1000.
            long 回复量 = character.安全四舍五入到Long(目标.true_maxHP * 回复比例);
            目标.true_hp = Math.Min(目标.true_hp + 回复量, 目标.true_maxHP);
            已回复 = true;
        }
    }

    private void 创建圣盾视觉()
    {
        // 圣盾光环：环形十字，缓慢旋转
        圣盾光环 = new GameObject("圣盾光环");
        圣盾光环.transform.SetParent(transform, false);
        圣盾光环.transform.localScale = Vector3.one * 0.8f;
        SpriteRenderer 光环渲染 = 圣盾光环.AddComponent<SpriteRenderer>();
        光环渲染.sprite = 创建圣盾精灵();
        光环渲染.color = new Color(1f, 0.88f, 0.35f, 0.75f);
        光环渲染.sortingOrder = 12;
        圣盾光环.AddComponent<圣盾旋转>();

        // 圣光柱：柔光，反向旋转
        圣光柱 = new GameObject("圣光柱");
        圣光柱.transform.SetParent(transform, false);
        圣光柱.transform.localScale = new Vector3(2.5f, 6f, 1f);
        SpriteRenderer 光柱渲染 = 圣光柱.AddComponent<SpriteRenderer>();
        光柱渲染.sprite = 创建圆形精灵();
        光柱渲染.color = new Color(1f, 0.95f, 0.6f, 0.35f);
        光柱渲染.sortingOrder = 11;
        圣光柱.AddComponent<圣光旋转>();

        // 圣光粒子：四颗绕目标上升
        for (int i = 0; i < 4; i++)
        {
            GameObject 粒子 = new GameObject("圣光粒子");
            粒子.transform.SetParent(transform, false);
            粒子.transform.localScale = Vector3.one * 0.5f;
            SpriteRenderer sr = 粒子.AddComponent<SpriteRenderer>();
            sr.sprite = 创建圆形精灵();
            sr.color = new Color(1f, 0.92f, 0.5f, 0.7f);
            sr.sortingOrder = 13;
            粒子.AddComponent<圣光粒子上升>().初始化(90f * i, 0.25f);
        }
    }

    void Update()
    {
        // Destroying this object also destroys the halo, pillar and particle children.
        // Invincibility needs no undo here, since its expiry was already set to at least 结束时间.
        if (目标 == null || Time.time >= 结束时间)
        {
            移除圣盾();
            return;
        }
    }

    private void 移除圣盾()
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    private Sprite 创建圆形精灵()
    {
        // The texture and sprite are static, so they are built once and shared by every shield
        // instance.
        if (缓存圆形精灵 != null) return 缓存圆形精灵;

        int 尺寸 = 16;
        Texture2D 纹理 = new Texture2D(尺寸, 尺寸, TextureFormat.ARGB32, false);
        Color[] 像素 = new Color[尺寸 * 尺寸];

        Vector2 中心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);
        float 半径 = 尺寸 / 2f;

        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                // Alpha falls linearly from 1 at the centre (8,8) to 0 at distance 8; for example,
                // pixel (4,8) is 4 away and gets 0.5.
                float 透明度 = Mathf.Clamp01(1f - 距离 / 半径);
                像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, 透明度);
            }
        }

        纹理.SetPixels(像素);
        纹理.Apply();
        纹理.wrapMode = TextureWrapMode.Clamp;
        纹理.filterMode = FilterMode.Bilinear;

        缓存圆形纹理 = 纹理;
        缓存圆形精灵 = Sprite.Create(纹理, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));

        return 缓存圆形精灵;
    }

    private Sprite 创建圣盾精灵()
    {
        if (缓存圣盾精灵 != null) return 缓存圣盾精灵;

        int 尺寸 = 64;
        Texture2D 纹理 = new Texture2D(尺寸, 尺寸, TextureFormat.ARGB32, false);
        Color[] 像素 = new Color[尺寸 * 尺寸];

        Vector2 中心 = new Vector2(尺寸 / 2f, 尺寸 / 2f);
        float 半径 = 尺寸 / 2f;

        // 圣盾符号：环形边框加“十”字形
        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                float 距离 = Vector2.Distance(new Vector2(x, y), 中心);
                float 透明度 = 0f;

                // With radius 32, the ring covers distances 22.4–28.8 at alpha 0.8, and the cross
                // covers pixels within 3 of either centre line and closer than 25.6. The ring test
                // runs first, so where the two overlap (22.4–25.6) the ring alpha wins.
                if (距离 > 半径 * 0.7f && 距离 < 半径 * 0.9f)
                {
                    透明度 = 0.8f; // 环形边框
                }
                else if ((Mathf.Abs(x - 中心.x) < 3f && 距离 < 半径 * 0.8f) ||
                         (Mathf.Abs(y - 中心.y) < 3f && 距离 < 半径 * 0.8f))
                {
                    透明度 = 0.9f; // 十字
                }

                像素[y * 尺寸 + x] = new Color(1f, 1f, 1f, 透明度);
            }
        }

        纹理.SetPixels(像素);
        纹理.Apply();
        纹理.wrapMode = TextureWrapMode.Clamp;
        纹理.filterMode = FilterMode.Bilinear;

        缓存圣盾纹理 = 纹理;
        缓存圣盾精灵 = Sprite.Create(纹理, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));

        return 缓存圣盾精灵;
    }
}

public class 圣盾旋转 : MonoBehaviour
{
    void Update()
    {
        // Turns +30°/s about z; 圣光旋转 turns the pillar the opposite way at 45°/s.
        transform.Rotate(0, 0, 30 * Time.deltaTime);
    }
}

public class 圣光旋转 : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(0, 0, -45 * Time.deltaTime);
    }
}

public class 圣光粒子上升 : MonoBehaviour
{
    private float 角度;
    private float 半径;
    private float 高度;

    public void 初始化(float 初始角度, float 环绕半径)
    {
        角度 = 初始角度;
        半径 = 环绕半径;
        高度 = 0f;
    }

    void Update()
    {
        // Height climbs 0.5 units/s and wraps after passing 1, a cycle of about 2 seconds. So y
        // runs from -0.5 to 0.5 and alpha from 0.7 down to 0. The angle never changes, so each
        // particle keeps a fixed x offset of cos(angle)·radius.
        高度 += 0.5f * Time.deltaTime;
        if (高度 > 1.0f) 高度 = 0f;

        float 角度弧度 = 角度 * Mathf.Deg2Rad;
        float x = Mathf.Cos(角度弧度) * 半径;
        float y = 高度 - 0.5f; // 从底部上升

        transform.localPosition = new Vector3(x, y, 0);

        // 淡出效果
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            Color color = sr.color;
            color.a = 0.7f * (1f - 高度);
            sr.color = color;
        }
    }
}
