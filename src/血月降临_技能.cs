/*
 * Casts a moon and spreads tentacle and eye attachments across the living player and pet
 * characters. Each attachment is a pooled bullet set up as a 寄生物 that fires the matching
 * projectile. For pets, attachments go on the bullet layer and are driven by 血月附着缩放校正 in
 * world-follow mode. For other characters they stay as children of the host, with a local offset,
 * the prefab scale and sorting order 3. Damage growth per level comes from an optional 技能成长
 * component, with a fallback to fixed defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// 血月降临技能
/// 效果：为所有存活角色额外召唤触手/神眼子弹。
/// 宠物身上的触手/神眼挂到子弹层，由独立校正器按固定缩放跟随宿主；
/// 其他角色身上的附着物直接挂在宿主下。
/// 召唤上限是全队共享 35 个，而不是给每个目标单独各创建 35 个。
/// </summary>
public class 血月降临_技能 : SkillBase
{
    private const string 固定渲染层名称 = "Default";
    /// <summary>
    /// A single cast creates at most this many attachments in total, shared across all targets.
    /// </summary>
    private const int 血月附着物总上限 = 35;

    public GameObject 触手;
    public GameObject 月;
    public GameObject 神眼;
    public GameObject 触手子弹预制体;
    public GameObject 眼球子弹预制体;

    /// <summary>
    /// Returns Vector3.one for a null target. Any axis with magnitude below 0.0001 is replaced by
    /// 1.
    /// </summary>
    private static Vector3 获取安全LossyScale(Transform 目标)
    {
        if (目标 == null)
        {
            return Vector3.one;
        }

        Vector3 scale = 目标.lossyScale;
        if (Mathf.Abs(scale.x) < 0.0001f)
        {
            scale.x = 1f;
        }
        if (Mathf.Abs(scale.y) < 0.0001f)
        {
            scale.y = 1f;
        }
        if (Mathf.Abs(scale.z) < 0.0001f)
        {
            scale.z = 1f;
        }

        return scale;
    }

    private static void 应用忽略父级缩放的附着(GameObject 附着物, Transform 宿主, Vector3 期望局部偏移, Vector3 预制体本地缩放)
    {
        if (附着物 == null || 宿主 == null)
        {
            return;
        }

        // 这种召唤物会直接挂到子弹层，不再继续跟随宿主父级链。
        Transform 子弹层 = 层级.Instance != null ? 层级.Instance.子弹层 : null;
        if (子弹层 != null)
        {
            // Passing true keeps the spawn position in world space until the corrector moves the
            // object.
            附着物.transform.SetParent(子弹层, true);
        }

        血月附着缩放校正 校正器 = 附着物.GetComponent<血月附着缩放校正>();
        if (校正器 == null)
        {
            校正器 = 附着物.AddComponent<血月附着缩放校正>();
        }

        校正器.宿主 = 宿主;
        校正器.期望局部偏移 = 期望局部偏移;
        校正器.预制体本地缩放 = 预制体本地缩放;
        校正器.以世界坐标跟随 = true;
        校正器.enabled = true;
        // Syncing at once places the attachment before its first render instead of waiting for the
        // corrector's first LateUpdate.
        校正器.立即同步();
    }

    private static void 应用不高于宿主的渲染层级(GameObject 附着物, Transform 宿主)
    {
        if (附着物 == null)
        {
            return;
        }

        UnityEngine.Rendering.SortingGroup[] sortingGroups = 附着物.GetComponentsInChildren<UnityEngine.Rendering.SortingGroup>(true);
        for (int i = 0; i < sortingGroups.Length; i++)
        {
            UnityEngine.Rendering.SortingGroup sortingGroup = sortingGroups[i];
            if (sortingGroup == null)
            {
                continue;
            }

            sortingGroup.sortingLayerName = 固定渲染层名称;
            // Order 3 replaces the order 1 that 应用附着物渲染层级 set earlier during creation.
            sortingGroup.sortingOrder = 3;
        }

        SpriteRenderer[] spriteRenderers = 附着物.GetComponentsInChildren<SpriteRenderer>(true);
        if (spriteRenderers == null || spriteRenderers.Length == 0)
        {
            return;
        }

        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            SpriteRenderer spriteRenderer = spriteRenderers[i];
            if (spriteRenderer == null)
            {
                continue;
            }

            spriteRenderer.sortingLayerName = 固定渲染层名称;
            spriteRenderer.sortingOrder = 3;
        }
    }

    private static void 应用标准附着(GameObject 附着物, Transform 宿主, Vector3 期望局部偏移, Vector3 预制体本地缩放)
    {
        if (附着物 == null)
        {
            return;
        }

        血月附着缩放校正 校正器 = 附着物.GetComponent<血月附着缩放校正>();
        if (校正器 != null)
        {
            // A pooled instance can still carry a corrector from an earlier pet attachment.
            // Removing it stops that corrector's world-following and recycling.
            Destroy(校正器);
        }

        附着物.transform.localPosition = 期望局部偏移;
        附着物.transform.localScale = 预制体本地缩放;
        应用不高于宿主的渲染层级(附着物, 宿主);
    }

    private int 获取当前伤害倍率()
    {
        int 每级伤害成长 = 获取寄生物每级伤害成长(10);
        // For example, level 1 gives 100. Level 3 with the default growth of 10 gives 120.
        return 100 + Mathf.Max(0, 等级 - 1) * 每级伤害成长;
    }

    private int 获取寄生物每级伤害成长(int 默认值)
    {
        技能成长 成长 = GetComponent<技能成长>();
        if (成长 == null)
        {
            return 默认值;
        }

        // 伤害倍率 is preferred, then 升级倍率. Each is used only when positive and is rounded to an int.
        // Otherwise the caller's default applies.
        if (成长.伤害倍率 > 0)
        {
            return character.安全四舍五入到Int(成长.伤害倍率);
        }

        if (成长.升级倍率 > 0f)
        {
            return character.安全四舍五入到Int(成长.升级倍率);
        }

        return 默认值;
    }

    public override void 生成主描述()
    {
        string 伤害描述 = string.Format(
            I2.Loc.LocalizationManager.GetTranslation("技能_血月降临描述", true, 0, true, false, null, null, true),
            获取当前伤害倍率());

        string 上限描述 = I2.Loc.LocalizationManager.GetTranslation("技能_血月降临上限描述", true, 0, true, false, null, null, true);
        // A missing translation shows up as an empty string or as the key returned unchanged. In
        // either case the built-in text is used.
        if (string.IsNullOrEmpty(上限描述) || 上限描述 == "技能_血月降临上限描述")
        {
            上限描述 = "最多不超过35个触手/眼球";
        }

        主描述 = 伤害描述 + "\n" + 上限描述;
    }

    public override IEnumerator 释放技能()
    {
        if (触手 == null || 释放者 == null || 层级.Instance == null)
        {
            yield break;
        }

        // The moon is renamed "月亮" below, so this name acts as a marker. Casting again while that
        // moon exists does nothing.
        bool 已存在月 = 层级.Instance.子弹层 != null && 层级.Instance.子弹层.Find("月亮") != null;
        if (已存在月)
        {
            yield break;
        }

        // Waits one frame before spawning anything.
        yield return null;

        GameObject 月对象 = 子弹对象池辅助.创建子弹(月, 释放者.transform.position, Quaternion.identity, 层级.Instance.子弹层);
        if (月对象 == null)
        {
            yield break;
        }

        月对象.name = "月亮";
        月对象.transform.localPosition = new Vector3(-3.16f, -0.31f, 0f);
        // Slides the moon 1.74 units to the right along local x over 1 s.
        月对象.transform.DOLocalMove(new Vector3(-1.42f, -0.31f, 0f), 1f);

        List<GameObject> 附着目标列表 = 收集血月附着目标();
        if (附着目标列表.Count <= 0)
        {
            yield break;
        }

        // 全队共享一个总量上限，按目标数平均分配，不足部分顺延给前面的目标。
        int 总触手数 = 血月附着物总上限 / 附着目标列表.Count;
        // Example with 4 targets: 35/4 = 8 with remainder 3. The first three targets get 9 and the
        // last gets 8, for 35 in total. With more than 35 targets, only the first 35 get one each.
        int 总触手余数 = 血月附着物总上限 % 附着目标列表.Count;
        for (int i = 0; i < 附着目标列表.Count; i++)
        {
            GameObject 目标 = 附着目标列表[i];
            if (目标 == null)
            {
                continue;
            }

            int 本轮总数 = 总触手数 + (i < 总触手余数 ? 1 : 0);
            if (本轮总数 <= 0)
            {
                continue;
            }

            // An odd total favours tentacles: 9 splits into 5 tentacles and 4 eyes, and 1 gives 1
            // tentacle and 0 eyes.
            int 触手数量 = (本轮总数 + 1) / 2;
            int 眼球数量 = 本轮总数 / 2;

            创建触手(目标, 触手数量);
            创建眼球(目标, 眼球数量);
        }
    }

    private List<GameObject> 收集血月附着目标()
    {
        List<GameObject> 结果 = new List<GameObject>();
        // Players are added before pets, so players are first in line for the remainder.
        添加血月附着目标(结果, 层级.Instance != null ? 层级.Instance.玩家层 : null);
        添加血月附着目标(结果, 层级.Instance != null ? 层级.Instance.宠物区 : null);
        return 结果;
    }

    private void 添加血月附着目标(List<GameObject> 结果, Transform 容器)
    {
        if (结果 == null || 容器 == null)
        {
            return;
        }

        // Only direct children of each container are checked.
        foreach (Transform 子物体 in 容器)
        {
            if (子物体 == null || !子物体.gameObject.activeInHierarchy)
            {
                continue;
            }

            character 角色 = 子物体.GetComponent<character>();
            if (角色 == null || 角色.状态 == 角色状态.死亡 || 角色.true_hp <= 0)
            {
                continue;
            }

            结果.Add(子物体.gameObject);
        }
    }

    private void 创建触手(GameObject 目标, int 最大数量)
    {
        if (目标 == null || 触手 == null)
        {
            return;
        }

        character 主人 = 目标.GetComponent<character>();
        if (主人 == null)
        {
            主人 = 释放者;
        }

        // 获取可生成数量 may lower the requested count. Zero or less means nothing is spawned.
        int 生成数量 = 寄生物.获取可生成数量(目标, 主人, this, 最大数量);
        if (生成数量 <= 0)
        {
            return;
        }

        bool 是宠物附着物 = 主人 != null && 主人.类型 == character.角色类型.宠物;

        for (int i = 0; i < 生成数量; i++)
        {
            // Pets use the bullet layer when it exists. Otherwise the target itself becomes the
            // parent.
            Transform 生成父节点 = 是宠物附着物 && 层级.Instance != null && 层级.Instance.子弹层 != null
                ? 层级.Instance.子弹层
                : 目标.transform;
            GameObject 触手实例 = 子弹对象池辅助.创建子弹(触手, 目标.transform.position, Quaternion.identity, 生成父节点);
            if (触手实例 == null)
            {
                continue;
            }

            应用附着物渲染层级(触手实例, 1);

            // The prefab's scale is used rather than the instance's, so a pooled instance's
            // leftover scale does not carry over.
            Vector3 预制体触手缩放 = 触手.transform.localScale;
            float 随机角度 = Random.Range(0f, 180f);
            触手实例.transform.rotation = Quaternion.Euler(0f, 0f, 随机角度);

            float 弧度角度 = 随机角度 * Mathf.Deg2Rad;
            float xOffset = Mathf.Cos(弧度角度) * 0.05f;
            float yOffset = Mathf.Sin(弧度角度) * 0.05f;
            // The offset is 0.05 units in the direction of the random angle. For example, 90°
            // gives (0, 0.05) for a pet and (0, 0.55) for anyone else, whose tentacle sits 0.5
            // higher.
            Vector3 期望局部偏移 = 是宠物附着物
                ? new Vector3(xOffset, yOffset, 0f)
                : new Vector3(xOffset, yOffset + 0.5f, 0f);

            if (是宠物附着物)
            {
                // 宠物专属路径：挂到子弹层，由独立校正器按世界坐标和固定缩放跟随宿主。
                应用忽略父级缩放的附着(触手实例, 目标.transform, 期望局部偏移, 预制体触手缩放);
            }
            else
            {
                应用标准附着(触手实例, 目标.transform, 期望局部偏移, 预制体触手缩放);
            }

            寄生物 寄生 = 触手实例.GetComponent<寄生物>();
            if (寄生 != null)
            {
                寄生.父技能 = this;
                寄生.主人 = 主人;
                寄生.自动型 = true;
                寄生.技能等级 = 等级;
                // Tentacles default to a growth of 7 per level. Eyes default to 10.
                寄生.每级伤害成长 = 获取寄生物每级伤害成长(7);
                寄生.专属子弹 = 触手子弹预制体;

                // Without a set anchor, the instance's root is used as the fire point and as the
                // corrector's anchor.
                if (寄生.子弹锚点 == null)
                {
                    寄生.子弹锚点 = 触手实例.transform;
                }

                // Called only after every field above is set.
                寄生.应用错开发射计时();
            }
        }
    }

    private void 创建眼球(GameObject 目标, int 数量)
    {
        if (目标 == null || 神眼 == null)
        {
            return;
        }

        character 主人 = 目标.GetComponent<character>();
        if (主人 == null)
        {
            主人 = 释放者;
        }

        int 生成数量 = 寄生物.获取可生成数量(目标, 主人, this, 数量);
        if (生成数量 <= 0)
        {
            return;
        }

        bool 是宠物附着物 = 主人 != null && 主人.类型 == character.角色类型.宠物;
        // Eyes are 0.6 of the prefab scale in standard mode. In pet mode the corrector's fixed
        // scale replaces this value.
        Vector3 预制体眼球缩放 = 神眼.transform.localScale * 0.6f;

        for (int i = 0; i < 生成数量; i++)
        {
            Transform 生成父节点 = 是宠物附着物 && 层级.Instance != null && 层级.Instance.子弹层 != null
                ? 层级.Instance.子弹层
                : 目标.transform;
            GameObject 眼球 = 子弹对象池辅助.创建子弹(神眼, 目标.transform.position, Quaternion.identity, 生成父节点);
            if (眼球 == null)
            {
                continue;
            }

            应用附着物渲染层级(眼球, 1);

            // Eyes use a narrower random angle range than tentacles, 0 to 140 degrees instead of 0
            // to 180. Unlike tentacles, they get no extra vertical offset.
            float 随机角度 = Random.Range(0f, 140f);
            眼球.transform.rotation = Quaternion.Euler(0f, 0f, 随机角度);

            float 弧度角度 = 随机角度 * Mathf.Deg2Rad;
            float xOffset = Mathf.Cos(弧度角度) * 0.05f;
            float yOffset = Mathf.Sin(弧度角度) * 0.05f;
            Vector3 期望局部偏移 = new Vector3(xOffset, yOffset, 0f);

            if (是宠物附着物)
            {
                应用忽略父级缩放的附着(眼球, 目标.transform, 期望局部偏移, 预制体眼球缩放);
            }
            else
            {
                应用标准附着(眼球, 目标.transform, 期望局部偏移, 预制体眼球缩放);
            }

            寄生物 寄生 = 眼球.GetComponent<寄生物>();
            if (寄生 != null)
            {
                寄生.父技能 = this;
                寄生.主人 = 主人;
                寄生.自动型 = true;
                寄生.技能等级 = 等级;
                寄生.每级伤害成长 = 获取寄生物每级伤害成长(10);
                寄生.专属子弹 = 眼球子弹预制体;

                if (寄生.子弹锚点 == null)
                {
                    寄生.子弹锚点 = 眼球.transform;
                }

                寄生.应用错开发射计时();
            }
        }
    }

    /// <summary>
    /// Sets only the sorting order. The sorting layer is left as it is.
    /// </summary>
    private static void 应用附着物渲染层级(GameObject 附着物, int sortingOrder)
    {
        if (附着物 == null)
        {
            return;
        }

        SpriteRenderer[] spriteRenderers = 附着物.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            if (spriteRenderers[i] != null)
            {
                spriteRenderers[i].sortingOrder = sortingOrder;
            }
        }
    }
}
