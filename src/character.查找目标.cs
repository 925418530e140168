/*
 * Handles how a character picks its target and keeps player-type characters able to fight, plus a
 * few related helpers. 查找目标 works through a fixed priority order: taunt overrides, shadow-clone
 * sharing, then a nearest-by-distance search over a team layer. Some classes of target are
 * preferred in that search. 更新玩家允许战斗保底 runs per frame with a delta time. It re-arms idle or stuck
 * player characters and falls back to 重置战斗行为状态 when they stay stuck. That reset re-syncs tag,
 * physics layer and 目标层 through 同步阵营标签和层级 before searching again. The file also applies freeze and
 * stacking poison debuffs and builds a procedural smiley sprite.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using I2.Loc;
using UnityEngine.UIElements;
using System.Linq;
using DamageType = 伤害数字.伤害类型;

public partial class character : CharacterBase
{
    /// <summary>
    /// Builds a 96×96 RGBA texture pixel by pixel, then wraps it in a sprite with a centred pivot
    /// at 100 pixels per unit, so it is 0.96 world units across.
    /// </summary>
    private static Sprite 生成愚者降智笑脸Sprite()
    {
        const int 尺寸 = 96;
        Texture2D 贴图 = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
        贴图.filterMode = FilterMode.Bilinear;
        贴图.wrapMode = TextureWrapMode.Clamp;

        Color[] 像素 = new Color[尺寸 * 尺寸];
        for (int y = 0; y < 尺寸; y++)
        {
            for (int x = 0; x < 尺寸; x++)
            {
                // Maps pixel indices to the range -1..1. For example, x=0 gives u=-1, x=95 gives
                // u=1, and x=47 gives about -0.01.
                float u = ((x / (尺寸 - 1f)) - 0.5f) * 2f;
                float v = ((y / (尺寸 - 1f)) - 0.5f) * 2f;
                float 半径 = Mathf.Sqrt(u * u + v * v);
                // The mask is 1 inside radius 0.78 and 0 beyond 0.98, with a smooth edge between.
                // The corners, at radius about 1.41, end up fully transparent.
                float 圆形遮罩 = 1f - Mathf.SmoothStep(0.78f, 0.98f, 半径);

                // Pixels that are effectively outside the circle are cleared and skip all the
                // shading below.
                if (圆形遮罩 <= 0.001f)
                {
                    像素[y * 尺寸 + x] = Color.clear;
                    continue;
                }

                // Gives a vertical gradient: v=-1 (bottom row) gives the pink colour and v=1 (top
                // row) gives the yellow one.
                float 黄度 = Mathf.Clamp01((v + 1f) * 0.5f);
                Color 表盘颜色 = Color.Lerp(new Color(1f, 0.46f, 0.78f, 1f), new Color(1f, 0.95f, 0.33f, 1f), 黄度);
                // Darkening starts at radius 0.6 and reaches full weight at 0.95. It is scaled by
                // 0.45, so the rim blends at most 45% toward purple.
                float 环干涉阈值 = Mathf.Clamp01((半径 - 0.6f) / 0.35f);
                表盘颜色 = Color.Lerp(表盘颜色, new Color(0.36f, 0.09f, 0.5f, 1f), 环干涉阈值 * 0.45f);
                // Two round spots of radius 0.14 centred at u=∓0.3, v=0.2 are blended in fully at
                // their core, fading between distance 0.06 and 0.14.
                float 上侧腮红距离 = Mathf.Sqrt((u + 0.3f) * (u + 0.3f) + (v - 0.2f) * (v - 0.2f));
                if (上侧腮红距离 < 0.14f)
                {
                    float 腮红遮罩 = 1f - Mathf.SmoothStep(0.06f, 0.14f, 上侧腮红距离);
                    表盘颜色 = Color.Lerp(表盘颜色, new Color(0.2f, 0.95f, 1f, 1f), 腮红遮罩);
                }

                float 下侧腮红距离 = Mathf.Sqrt((u - 0.3f) * (u - 0.3f) + (v - 0.2f) * (v - 0.2f));
                if (下侧腮红距离 < 0.14f)
                {
                    float 腮红遮罩 = 1f - Mathf.SmoothStep(0.06f, 0.14f, 下侧腮红距离);
                    表盘颜色 = Color.Lerp(表盘颜色, new Color(1f, 0.2f, 0.75f, 1f), 腮红遮罩);
                }

                // The smile follows a parabola. Its centre line is at v=-0.26 for u=0 and at -0.18
                // for u=±0.5. The band is 0.08 thick on each side and limited to |u|<0.58.
                float 微笑中心Y = -0.26f + 0.32f * u * u;
                float 微笑距离 = Mathf.Abs(v - 微笑中心Y);
                if (Mathf.Abs(u) < 0.58f && 微笑距离 < 0.08f)
                {
                    float 微笑遮罩 = 1f - Mathf.SmoothStep(0.02f, 0.08f, 微笑距离);
                    表盘颜色 = Color.Lerp(表盘颜色, new Color(0.2f, 0.02f, 0.28f, 1f), 微笑遮罩);
                }

                // The eye tints are capped at a 45% blend, so they only shift the face colour
                // rather than replacing it.
                float 左眼距离 = Mathf.Sqrt((u + 0.45f) * (u + 0.45f) + (v + 0.05f) * (v + 0.05f));
                if (左眼距离 < 0.2f)
                {
                    float 眼睛遮罩 = 1f - Mathf.SmoothStep(0.08f, 0.2f, 左眼距离);
                    表盘颜色 = Color.Lerp(表盘颜色, new Color(1f, 0.35f, 0.55f, 1f), 眼睛遮罩 * 0.45f);
                }

                float 右眼距离 = Mathf.Sqrt((u - 0.45f) * (u - 0.45f) + (v + 0.05f) * (v + 0.05f));
                if (右眼距离 < 0.2f)
                {
                    float 眼睛遮罩 = 1f - Mathf.SmoothStep(0.08f, 0.2f, 右眼距离);
                    表盘颜色 = Color.Lerp(表盘颜色, new Color(1f, 0.42f, 0.68f, 1f), 眼睛遮罩 * 0.45f);
                }

                float alpha = Mathf.Clamp01(圆形遮罩);
                像素[y * 尺寸 + x] = new Color(表盘颜色.r, 表盘颜色.g, 表盘颜色.b, alpha);
            }
        }

        贴图.SetPixels(像素);
        // Apply uploads the pixel array to the texture; without it the SetPixels data would not
        // show up in the sprite.
        贴图.Apply();
        return Sprite.Create(贴图, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// Dead characters return and keep their old target. Each early return below sets 目标 directly.
    /// When nothing qualifies, 目标 ends up null.
    /// </summary>
    public void 查找目标()
    {
        if (状态 == 角色状态.死亡)
        {
            return;
        }
        if (角色队伍 == 队伍.怪物)
        {
            // For monsters, a non-null result overrides every rule below. It is also stored as
            // 嘲讽来源, so later calls keep following it through the next block.
            character 强力嘲讽角色 = 获取唯一强力嘲讽角色();
            if (强力嘲讽角色 != null)
            {
                目标 =强力嘲讽角色.gameObject;
                嘲讽来源 = 强力嘲讽角色.gameObject;
                return;
            }
        }
        if (嘲讽来源 != null)
        {
            // A taunt source is honoured only while its character has positive true_hp and is not
            // dead. Otherwise it is cleared and the normal search runs.
            character 嘲讽目标 = 嘲讽来源.GetComponent<character>();
            if (嘲讽目标 != null && 嘲讽目标.true_hp > 0 && 嘲讽目标.状态 != 角色状态.死亡)
            {
                目标 = 嘲讽来源;
                return;
            }
            嘲讽来源 = null;
        }
        // When 是影分身单位() holds, the unit copies its 宠物主人's target as long as that target is alive.
        // If not, it falls through to its own search.
        if (是影分身单位() && 宠物主人 != null && 宠物主人.目标 != null)
        {
            character 主人目标 = 宠物主人.目标.GetComponent<character>();
            if (主人目标 != null && 主人目标.true_hp > 0 && 主人目标.状态 != 角色状态.死亡)
            {
                目标 = 宠物主人.目标;
                return;
            }
        }
        // 优先目标层 is the layer searched in this call. Pets also overwrite the persistent 目标层 with
        // the opposing team's layer.
        Transform 优先目标层 = 目标层;
        if (类型 == 角色类型.宠物 && 层级.Instance != null)
        {
            if (角色队伍 == 队伍.玩家 && 层级.Instance.敌人层 != null)
            {
                目标层 = 层级.Instance.敌人层;
                优先目标层 = 目标层;
            }
            else if (角色队伍 != 队伍.玩家 && 层级.Instance.玩家层 != null)
            {
                目标层 = 层级.Instance.玩家层;
                优先目标层 = 目标层;
            }
        }
        // Non-pet monsters for which 愚者降智可互殴() holds search 敌人层 for this call only; 目标层 itself is
        // left unchanged.
        if (角色队伍 == 队伍.怪物 && 类型 != 角色类型.宠物 && 愚者降智可互殴() && 层级.Instance != null && 层级.Instance.敌人层 != null)
        {
            优先目标层 = 层级.Instance.敌人层;
        }
        // With no layer set, player-team characters default to 敌人层 and everyone else to 玩家层. The
        // choice is stored in 目标层 for later calls.
        if (优先目标层 == null)
        {
            优先目标层 = 层级.Instance != null ? 层级.Instance.玩家层 : null;
            if (角色队伍 == 队伍.玩家 && 层级.Instance != null)
            {
                优先目标层 = 层级.Instance.敌人层;
            }
            目标层 = 优先目标层;
        }
        if (优先目标层 == null)
        {
            目标 = null;
            return;
        }
        if (优先目标层.childCount > 0)
        {
            // Distances are compared as sqrMagnitude, which avoids square roots but keeps the same
            // ordering.
            float 最近距离 = float.PositiveInfinity;
            Transform 最佳目标 = null;
            Vector3 当前位置 = transform.position;
            int 子物体数量 = 优先目标层.childCount;
            // The check for a 魅魔 illusion among living units on the searched layer is cached in
            // two fields. It is rescanned at most once per second, and the result is shared by
            // later calls in that window.
            if (角色队伍 == 队伍.怪物 && 层级.Instance != null && 层级.Instance.宠物层 != null)
            {
                bool 目标层存在魅魔幻化;
                if (Time.time - _魅魔幻化检测时间戳 <= 1f)
                {
                    目标层存在魅魔幻化 = _魅魔幻化检测结果;
                }
                else
                {
                    _魅魔幻化检测时间戳 = Time.time;
                    _魅魔幻化检测结果 = false;
                    for (int 检测索引 = 0; 检测索引 < 优先目标层.childCount; 检测索引++)
                    {
                        Transform 检测目标 = 优先目标层.GetChild(检测索引);
                        character 幻化单位 = 检测目标.GetComponent<character>();
                        if (幻化单位 != null && 幻化单位.true_hp > 0 && 幻化单位.状态 != 角色状态.死亡
                            && 幻化效果辅助.检测幻化效果(幻化单位, 幻化效果类型.魅魔))
                        {
                            _魅魔幻化检测结果 = true;
                            break;
                        }
                    }
                    目标层存在魅魔幻化 = _魅魔幻化检测结果;
                }
                // When such an illusion exists, the monster targets the nearest living pet-type
                // unit in 宠物层. Finding one skips all the passes below.
                if (目标层存在魅魔幻化)
                {
                    最近距离 = float.PositiveInfinity;
                    for (int 宠物索引 = 0; 宠物索引 < 层级.Instance.宠物层.childCount; 宠物索引++)
                    {
                        Transform 宠物变换 = 层级.Instance.宠物层.GetChild(宠物索引);
                        character 宠物单位 = 宠物变换.GetComponent<character>();
                        if (宠物单位 == null || 宠物单位.true_hp <= 0 || 宠物单位.状态 == 角色状态.死亡 || 宠物单位.类型 != 角色类型.宠物)
                        {
                            continue;
                        }
                        float 宠物距离 = (宠物变换.position - 当前位置).sqrMagnitude;
                        if (宠物距离 < 最近距离)
                        {
                            最近距离 = 宠物距离;
                            最佳目标 = 宠物变换;
                        }
                    }
                }
            }
            // Monsters then prefer the nearest living player-type unit whose class is 战士, 骑士 or
            // 死亡骑士.
            if (最佳目标 == null && 角色队伍 == 队伍.怪物)
            {
                for (int i = 0; i < 子物体数量; i++)
                {
                    Transform 候选目标 = 优先目标层.GetChild(i);
                    // The searched layer can contain this character itself, for example a monster
                    // searching 敌人层, so it is skipped.
                    if (候选目标 == transform)
                    {
                        continue;
                    }
                    character 目标角色 = 候选目标.GetComponent<character>();
                    if (目标角色 == null || 目标角色.true_hp <= 0 || 目标角色.状态 == 角色状态.死亡 || 目标角色.类型 != 角色类型.玩家)
                    {
                        continue;
                    }
                    if (目标角色.角色职业 != 职业.战士 && 目标角色.角色职业 != 职业.骑士 && 目标角色.角色职业 != 职业.死亡骑士)
                    {
                        continue;
                    }
                    float 距离 = (候选目标.position - 当前位置).sqrMagnitude;
                    if (距离 < 最近距离)
                    {
                        最近距离 = 距离;
                        最佳目标 = 候选目标;
                    }
                }
            }
            // Player-team characters for which 是否为近战职业() is false prefer the nearest living BOSS.
            if (最佳目标 == null && 角色队伍 == 队伍.玩家 && !是否为近战职业())
            {
                for (int i = 0; i < 子物体数量; i++)
                {
                    Transform 候选目标 = 优先目标层.GetChild(i);
                    if (候选目标 == transform)
                    {
                        continue;
                    }
                    character 目标角色 = 候选目标.GetComponent<character>();
                    if (目标角色 == null || 目标角色.true_hp <= 0 || 目标角色.状态 == 角色状态.死亡 || 目标角色.类型 != 角色类型.BOSS)
                    {
                        continue;
                    }
                    float 距离 = (候选目标.position - 当前位置).sqrMagnitude;
                    if (距离 < 最近距离)
                    {
                        最近距离 = 距离;
                        最佳目标 = 候选目标;
                    }
                }
            }
            // The last pass takes the nearest living unit of any type or class.
            if (最佳目标 == null)
            {
                最近距离 = float.PositiveInfinity;
                for (int i = 0; i < 子物体数量; i++)
                {
                    Transform 候选目标 = 优先目标层.GetChild(i);
                    if (候选目标 == transform)
                    {
                        continue;
                    }
                    character 目标角色 = 候选目标.GetComponent<character>();
                    if (目标角色 == null || 目标角色.true_hp <= 0 || 目标角色.状态 == 角色状态.死亡)
                    {
                        continue;
                    }
                    float 距离 = (候选目标.position - 当前位置).sqrMagnitude;
                    if (距离 < 最近距离)
                    {
                        最近距离 = 距离;
                        最佳目标 = 候选目标;
                    }
                }
            }
            // An empty layer, or a layer with no living candidate, leaves the target null.
            if (最佳目标 != null)
            {
                目标 = 最佳目标.gameObject;
                return;
            }
            目标 = null;
            return;
        }
        目标 = null;
        return;
    }
    /// <summary>
    /// Runs only for player-type characters. Both timers reset whenever the character is dead,
    /// waiting to be woken, or not parented directly to 玩家层, 敌人层 or 宠物层.
    /// </summary>
    private void 更新玩家允许战斗保底(float deltaTime)
    {
        if (类型 != 角色类型.玩家)
        {
            return;
        }
        if (状态 == 角色状态.死亡 || 等待唤醒)
        {
            允许战斗保底计时器 = 0f;
            玩家战斗卡住计时器 = 0f;
            return;
        }
        bool 角色位于战斗层 = 层级.Instance != null
            && (transform.parent == 层级.Instance.玩家层 || transform.parent == 层级.Instance.敌人层 || transform.parent == 层级.Instance.宠物层);
        if (!角色位于战斗层)
        {
            允许战斗保底计时器 = 0f;
            玩家战斗卡住计时器 = 0f;
            return;
        }
        // While any enemy is alive, this wakes the character, points it at 敌人层 and restores the
        // Player tag. It also restores skills and retargets if needed, every frame.
        if (是否存在存活敌人())
        {
            等待唤醒 = false;
            if (层级.Instance != null && 层级.Instance.敌人层 != null)
            {
                目标层 = 层级.Instance.敌人层;
            }
            if (gameObject.tag != "Player")
            {
                gameObject.tag = "Player";
            }
            // An empty or missing skill table is instantiated. A populated table where all three
            // skill slots are null is refreshed instead.
            if (技能表 == null || 技能表.childCount == 0)
            {
                实例化技能();
            }
            else if (普攻 == null && 战技 == null && 终结技 == null)
            {
                刷新技能();
            }
            // States other than attacking, moving or hurt are forced to idle, so the state machine
            // can pick a new action.
            if (状态 != 角色状态.攻击 && 状态 != 角色状态.移动 && 状态 != 角色状态.受伤)
            {
                状态 = 角色状态.闲置;
            }
            if (!存在停止行为Debuff())
            {
                允许行为 = true;
            }
            if (目标 == null || !目标.activeInHierarchy)
            {
                查找目标();
            }
            if (当前待施法技能 == null && 允许行为)
            {
                获取待释放技能();
            }
        }
        if (!允许行为)
        {
            允许战斗保底计时器 += deltaTime;
            // 允许行为 must stay false for 10 seconds in total, for example about 600 frames at 60
            // fps. Then it is forced back on and the character retargets.
            if (允许战斗保底计时器 >= 10f)
            {
                允许行为 = true;
                if (状态 != 角色状态.受伤)
                {
                    状态 = 角色状态.闲置;
                }
                查找目标();
                允许战斗保底计时器 = 0f;
            }
        }
        else
        {
            允许战斗保底计时器 = 0f;
        }
        // 玩家需要战斗自愈 must hold for 1.2 seconds in a row. Any frame where it is false resets the
        // timer. Reaching the limit triggers a full reset and ends this update.
        if (玩家需要战斗自愈())
        {
            玩家战斗卡住计时器 += deltaTime;
            if (玩家战斗卡住计时器 >= 1.2f)
            {
                重置战斗行为状态();
                玩家战斗卡住计时器 = 0f;
                return;
            }
        }
        else
        {
            玩家战斗卡住计时器 = 0f;
        }
    }
    /// <summary>
    /// Adds a 2-second freeze as a pooled buff under the target's debuff node. All fields are set
    /// before activation, so the buff starts with this caster, target and duration.
    /// </summary>
    private void 尝试施加诸神冻结(character 目标)
    {
        if (目标 == null || 目标.状态 == 角色状态.死亡)
        {
            return;
        }
        if (层级.Instance == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.冻结 == null || 目标.debuff == null)
        {
            return;
        }
        GameObject Buff对象 = Buff.创建池化Buff(层级.Instance.buff层.冻结, 目标.debuff);
        if (Buff对象 == null)
        {
            return;
        }
        Buff 冻结Buff = Buff对象.GetComponent<Buff>();
        if (冻结Buff == null)
        {
            return;
        }
        冻结Buff.类型 = Buff.buff类型.冻结;
        冻结Buff.形式 = Buff.生效形式.停止行为;
        冻结Buff.触发角色 = 目标;
        冻结Buff.释放角色 = this;
        冻结Buff.持续时间 = 2f;
        冻结Buff.剩余时间 = 2f;
        冻结Buff.gameObject.SetActive(true);
        冻结Buff.池化激活();
        if (GamePlay.Instance != null)
        {
            // The floating text uses the 闪避 damage style with the translated freeze label.
            GamePlay.Instance.发射飞字(目标.transform.position, DamageType.闪避, LocalizationManager.GetTranslation("BUFF_冻结"));
        }
    }
    /// <summary>
    /// Adds or stacks poison on the target. A fresh buff starts at 1 stack, 15 seconds and the
    /// template's per-tick damage, with ticks every 0.5 seconds.
    /// </summary>
    private void 尝试施加毒师中毒(character 目标)
    {
        if (目标 == null || 目标.状态 == 角色状态.死亡)
        {
            return;
        }
        if (层级.Instance == null || 层级.Instance.buff层 == null || 层级.Instance.buff层.中毒 == null || 目标.debuff == null)
        {
            return;
        }
        Buff 中毒Buff模板 = 层级.Instance.buff层.中毒.GetComponent<Buff>();
        if (中毒Buff模板 == null)
        {
            return;
        }
        bool 是否复用中毒Buff;
        Buff 待施加中毒Buff = Buff.获取或创建可合并Buff(层级.Instance.buff层.中毒, 目标.debuff, out 是否复用中毒Buff);
        if (待施加中毒Buff == null)
        {
            return;
        }
        // Per-tick damage is read from the prefab template, not from the reused instance, so each
        // stack adds the base amount once. For example, template 10 with current 30 becomes 40.
        long 本次层毒伤害 = 中毒Buff模板.单次伤害;
        待施加中毒Buff.类型 = Buff.buff类型.中毒;
        待施加中毒Buff.形式 = Buff.生效形式.持续伤害;
        待施加中毒Buff.伤害间隔 = 0.5f;
        待施加中毒Buff.释放角色 = this;
        待施加中毒Buff.触发角色 = 目标;
        待施加中毒Buff.归属技能名 = "毒师套装";
        if (是否复用中毒Buff)
        {
            // Each reapplication extends both the total and remaining time by 15 seconds, up to a
            // cap of 5000 seconds.
            待施加中毒Buff.持续时间 = Mathf.Min(5000f, 待施加中毒Buff.持续时间 + 15f);
            待施加中毒Buff.剩余时间 = Mathf.Min(5000f, 待施加中毒Buff.剩余时间 + 15f);
            // Stacks are clamped to 0..500. At 500, damage stops growing and the count stays at
            // 500, while the duration still extends.
            int 当前层数 = Mathf.Clamp(待施加中毒Buff.层数, 0, 500);
            if (当前层数 < 500)
            {
                待施加中毒Buff.单次伤害 = 安全四舍五入到Long((double)待施加中毒Buff.单次伤害 + (double)本次层毒伤害);
            }
            待施加中毒Buff.层数 = Mathf.Min(500, 当前层数 + 1);
        }
        else
        {
            待施加中毒Buff.层数 = 1;
            待施加中毒Buff.持续时间 = 15f;
            待施加中毒Buff.剩余时间 = 15f;
            待施加中毒Buff.单次伤害 = 本次层毒伤害;
            // Only a newly created buff is repositioned and activated. A reused one is assumed to
            // be already active.
            待施加中毒Buff.transform.localPosition = Vector3.zero;
            待施加中毒Buff.池化激活();
            待施加中毒Buff.gameObject.SetActive(true);
        }
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.发射飞字(目标.transform.position, DamageType.绿色, LocalizationManager.GetTranslation("BUFF_中毒"));
        }
    }

    /// <summary>
    /// Preconditions: a player-type character, combat mode on, alive and awake, directly under a
    /// combat layer, not stopped by a debuff, and at least one enemy alive.
    /// </summary>
    private bool 玩家需要战斗自愈()
    {
        if (类型 != 角色类型.玩家 || 层级.Instance == null || GamePlay.Instance == null)
        {
            return false;
        }
        if (!GamePlay.Instance.战斗模式 || 状态 == 角色状态.死亡 || 等待唤醒)
        {
            return false;
        }
        if (transform.parent != 层级.Instance.玩家层 && transform.parent != 层级.Instance.宠物层 && transform.parent != 层级.Instance.敌人层)
        {
            return false;
        }
        if (存在停止行为Debuff())
        {
            return false;
        }
        if (!是否存在存活敌人())
        {
            return false;
        }
        // This flag is true when 目标层 is not 敌人层, meaning the character is aimed at the wrong
        // layer.
        bool 当前优先敌人层 = 层级.Instance.敌人层 != null && 目标层 != 层级.Instance.敌人层;
        bool 当前无技能 = 普攻 == null && 战技 == null && 终结技 == null;
        bool 当前无目标 = 目标 == null || !目标.activeInHierarchy;
        // Any one of these counts as stuck: wrong target layer, no skills at all, action disabled,
        // or idle without a live target.
        return 当前优先敌人层 || 当前无技能 || (允许行为 == false) || (状态 == 角色状态.闲置 && 当前无目标);
    }
    /// <summary>
    /// Returns on the first child of 敌人层 that is active in the hierarchy, not dead and has positive
    /// true_hp.
    /// </summary>
    private bool 是否存在存活敌人()
    {
        if (层级.Instance == null || 层级.Instance.敌人层 == null)
        {
            return false;
        }
        for (int i = 0; i < 层级.Instance.敌人层.childCount; i++)
        {
            Transform 敌人节点 = 层级.Instance.敌人层.GetChild(i);
            if (敌人节点 == null || !敌人节点.gameObject.activeInHierarchy)
            {
                continue;
            }
            character 敌人角色 = 敌人节点.GetComponent<character>();
            if (敌人角色 == null || 敌人角色.状态 == 角色状态.死亡 || 敌人角色.true_hp <= 0)
            {
                continue;
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Only active buffs count. A stun or freeze type counts even if its 形式 is something else.
    /// </summary>
    private bool 存在停止行为Debuff()
    {
        if (debuff == null)
        {
            return false;
        }
        for (int i = 0; i < debuff.childCount; i++)
        {
            Transform debuff子物体 = debuff.GetChild(i);
            if (debuff子物体 == null || !debuff子物体.gameObject.activeInHierarchy)
            {
                continue;
            }
            Buff debuffBuff = debuff子物体.GetComponent<Buff>();
            if (debuffBuff == null)
            {
                continue;
            }
            if (debuffBuff.类型 == Buff.buff类型.眩晕 || debuffBuff.类型 == Buff.buff类型.冻结 || debuffBuff.形式 == Buff.生效形式.停止行为)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Sets the layer depth-first on the root and every descendant, so all of the character's child
    /// colliders match it.
    /// </summary>
    private static void 设置角色层级递归(Transform 根节点, int 层级值)
    {
        if (根节点 == null)
        {
            return;
        }
        根节点.gameObject.layer = 层级值;
        for (int i = 0; i < 根节点.childCount; i++)
        {
            设置角色层级递归(根节点.GetChild(i), 层级值);
        }
    }
    /// <summary>
    /// Sets the tag from the team. It then resolves the Player and Monster layers by name;
    /// NameToLayer returns -1 for undefined names.
    /// </summary>
    protected void 同步阵营标签和层级()
    {
        bool 是玩家队伍 = 角色队伍 == 队伍.玩家;
        gameObject.tag = 是玩家队伍 ? "Player" : "Monster";
        int 玩家层 = LayerMask.NameToLayer("Player");
        int 怪物层 = LayerMask.NameToLayer("Monster");
        // If a layer name is undefined, the layer of the matching team's container object is used
        // instead.
        if (玩家层 < 0 && 层级.Instance != null && 层级.Instance.玩家层 != null)
        {
            玩家层 = 层级.Instance.玩家层.gameObject.layer;
        }
        if (怪物层 < 0 && 层级.Instance != null && 层级.Instance.敌人层 != null)
        {
            怪物层 = 层级.Instance.敌人层.gameObject.layer;
        }
        int 期望层 = 是玩家队伍 ? 玩家层 : 怪物层;
        if (期望层 >= 0)
        {
            设置角色层级递归(transform, 期望层);
        }
        if (玩家层 >= 0)
        {
            // These calls change the global Physics2D collision matrix. They turn off
            // player–player, monster–monster and player–monster contacts for every object on those
            // layers, not just this one.
            Physics2D.IgnoreLayerCollision(玩家层, 玩家层, true);
        }
        if (怪物层 >= 0)
        {
            Physics2D.IgnoreLayerCollision(怪物层, 怪物层, true);
        }
        if (玩家层 >= 0 && 怪物层 >= 0)
        {
            Physics2D.IgnoreLayerCollision(玩家层, 怪物层, true);
        }
        if (层级.Instance != null)
        {
            // Points 目标层 at the opposing team's layer, which 查找目标 falls back on.
            目标层 = 是玩家队伍 ? 层级.Instance.敌人层 : 层级.Instance.玩家层;
        }
    }
    /// <summary>
    /// Team and type are set first, because 同步阵营标签和层级 reads 角色队伍.
    /// </summary>
    public void 标记为玩家角色()
    {
        角色队伍 = 队伍.玩家;
        类型 = 角色类型.玩家;
        同步阵营标签和层级();
    }
    /// <summary>
    /// Dead or hurt states are forced to idle. Target, pending skill and all timers are cleared
    /// before tag and layer are re-synced.
    /// </summary>
    public void 重置战斗行为状态(bool 立即索敌 = true)
    {
        if (状态 == 角色状态.死亡 || 状态 == 角色状态.受伤)
        {
            状态 = 角色状态.闲置;
        }
        等待唤醒 = false;
        目标 = null;
        当前待施法技能 = null;
        技能选择计时器 = 0f;
        findCD = 0f;
        计时器 = 0f;
        允许战斗保底计时器 = 0f;
        同步阵营标签和层级();
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }
        if (rb != null)
        {
            // Only horizontal velocity is zeroed; vertical velocity is kept, so a falling
            // character keeps falling.
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            rb.angularVelocity = 0f;
        }
        // Action is enabled only if at least one skill slot is filled. Without skills, no
        // immediate search happens even when one is requested.
        允许行为 = 普攻 != null || 战技 != null || 终结技 != null;
        if (立即索敌 && 允许行为)
        {
            查找目标();
            // Starts the search cooldown at the per-type interval, so the next automatic search
            // does not repeat straight away.
            findCD = 获取当前索敌间隔();
            获取待释放技能();
        }
    }
    /// <summary>
    /// Per-type update intervals in seconds: pets 0.08, players 0.03, all others 0.05.
    /// </summary>
    private float 获取当前状态机更新间隔()
    {
        if (类型 == 角色类型.宠物)
        {
            return 0.08f;
        }
        return 类型 == 角色类型.玩家 ? 0.03f : 0.05f;
    }
    /// <summary>
    /// Search interval in seconds: pets 0.08, players 0.03, others 0.06.
    /// </summary>
    private float 获取当前索敌间隔()
    {
        if (类型 == 角色类型.宠物)
        {
            return 0.08f;
        }
        return 类型 == 角色类型.玩家 ? 0.03f : 0.06f;
    }
    /// <summary>
    /// Cache interval in seconds for checking whether a target is alive: pets 0.08, players 0.03,
    /// others 0.05.
    /// </summary>
    private float 获取当前存活目标检测缓存间隔()
    {
        if (类型 == 角色类型.宠物)
        {
            return 0.08f;
        }
        return 类型 == 角色类型.玩家 ? 0.03f : 0.05f;
    }
    /// <summary>
    /// Separation cache interval in seconds: pets 0.06, players 0.03, others 0.04.
    /// </summary>
    private float 获取当前分离缓存间隔()
    {
        if (类型 == 角色类型.宠物)
        {
            return 0.06f;
        }
        return 类型 == 角色类型.玩家 ? 0.03f : 0.04f;
    }
}
