/*
 * Plants crops at the owner's feet on a repeating coroutine, started in OnEnable and stopped in
 * OnDisable. Each crop matures after a delay, then heals one random living teammate for a share of
 * max HP and, at four pieces, grants a timed damage boost. Living plants are tracked in 植物列表 and
 * capped at five, with the oldest destroyed first. Interval, maturity time and plants per cycle
 * depend on piece count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class 农夫套装 : 套装效果
{
    [Header("植物预制体")]
    public GameObject 植物预制体;

    [System.NonSerialized]
    public List<GameObject> 植物列表 = new List<GameObject>();

    private Coroutine _种植协程;
    /// <summary>
    /// Reused for each teammate pick so no new list is allocated per heal.
    /// </summary>
    private readonly List<character> _随机队友候选缓存 = new List<character>(8);

    // 基础参数
    private const float 基础种植间隔 = 12f;
    private const float 基础成熟时间 = 10f;
    private const float 三件减秒 = 3f;
    private const float 四件增伤持续秒 = 5f;
    private const float 治疗比例 = 0.45f;
    private const float 增伤比例 = 0.25f;
    private const int  最大植物数量 = 5;

    public float 获取种植间隔()
    {
        if (套装件数 >= 3)
        {
            // At three or more pieces, 12 − 3 gives 9 seconds, floored at 1.
            return Mathf.Max(1f, 基础种植间隔 - 三件减秒);
        }
        return 基础种植间隔;
    }

    public float 获取成熟时间()
    {
        if (套装件数 >= 3)
        {
            // At three or more pieces, 10 − 3 gives 7 seconds.
            return Mathf.Max(1f, 基础成熟时间 - 三件减秒);
        }
        return 基础成熟时间;
    }

    public int 获取每次种植数量()
    {
        return 套装件数 >= 5 ? 2 : 1;
    }

    public void 清理植物列表()
    {
        // Walks backwards so RemoveAt does not skip entries.
        for (int i = 植物列表.Count - 1; i >= 0; i--)
        {
            if (植物列表[i] == null)
            {
                植物列表.RemoveAt(i);
            }
        }
    }

    public void 注册植物(GameObject 植物)
    {
        if (植物 == null) return;
        植物列表.Add(植物);
    }

    private void OnEnable()
    {
        // The null check stops a second planting loop from starting; OnDisable clears the handle
        // so re-enabling restarts it.
        if (_种植协程 == null)
        {
            _种植协程 = StartCoroutine(定时种植协程());
        }
    }

    private void OnDisable()
    {
        if (_种植协程 != null)
        {
            StopCoroutine(_种植协程);
            _种植协程 = null;
        }
    }

    public void 尝试种植(Vector3 位置)
    {
        if (套装件数 < 1 || 植物预制体 == null)
        {
            return;
        }

        // 清理已被外部销毁的引用
        清理植物列表();

        // 超过上限时销毁最早一株
        if (植物列表.Count >= 最大植物数量)
        {
            // Only one plant is evicted per call; since each call adds one, this keeps the list at
            // five.
            GameObject 最早 = 植物列表[0];
            if (最早 != null)
            {
                Destroy(最早);
            }
            植物列表.RemoveAt(0);
        }

        // 种植位置为玩家脚下（Y轴固定到地面）
        Vector3 地面位置 = new Vector3(位置.x, -4.5f, 位置.z);
        // Spawned at the scene root with Y fixed at -4.5, whatever height was passed in.
        GameObject 植物 = Instantiate(植物预制体, 地面位置, Quaternion.identity);
        if (植物 == null)
        {
            return;
        }

        注册植物(植物);

        float 成熟等待 = 获取成熟时间();

        // 初始化农夫植物生长组件
        农夫植物生长 生长脚本 = 植物.GetComponent<农夫植物生长>();
        if (生长脚本 != null)
        {
            // The growth sprite and the maturity coroutine use the same duration, so the final
            // growth stage is reached about when the crop is harvested.
            生长脚本.设置生长时间(成熟等待);
        }

        // 启动成熟协程
        StartCoroutine(植物成熟协程(植物, 成熟等待));
    }

    private IEnumerator 定时种植协程()
    {
        while (true)
        {
            // The loop keeps running with no owner or no pieces; it just plants nothing until both
            // are present.
            if (套装件数 >= 1 && 释放人 != null)
            {
                int 本次数量 = 获取每次种植数量();
                for (int i = 0; i < 本次数量; i++)
                {
                    Vector3 玩家位置 = 释放人.transform.position;
                    // 如果有多株，左右各偏移一点
                    Vector3 偏移 = new Vector3(Random.Range(-0.8f, 0.8f), 0f, 0f);
                    尝试种植(玩家位置 + 偏移);
                }
            }

            float 间隔 = 获取种植间隔();
            yield return new WaitForSeconds(Mathf.Max(1f, 间隔));
        }
    }

    private IEnumerator 植物成熟协程(GameObject 植物, float 等待秒)
    {
        yield return new WaitForSeconds(等待秒);

        // A plant evicted or destroyed while waiting yields no heal.
        if (植物 == null) yield break;

        // 显示成熟后状态
        农夫植物生长 生长脚本 = 植物.GetComponent<农夫植物生长>();
        if (生长脚本 != null)
        {
            生长脚本.显示采集后();
            // Shows the harvested sprite for one second before the heal, only when the growth
            // component exists.
            yield return new WaitForSeconds(1f);
        }

        character 队友 = 获取随机队友();
        if (队友 != null)
        {
            // Heal is 45% of max HP with a minimum of 1, then adjusted by 应用白毛修女治疗加成 and capped at
            // max HP; for example, max HP 2000 heals 900.
            long 治疗量 = System.Math.Max(1, character.安全四舍五入到Long(队友.true_maxHP * 治疗比例));
            治疗量 = 队友.应用白毛修女治疗加成(治疗量);
            队友.true_hp = System.Math.Min(队友.true_maxHP, 队友.true_hp + 治疗量);

            GamePlay.Instance?.发射飞字(队友.transform.position, 伤害数字.伤害类型.治疗, "+" + 治疗量.ToString());

            // 4件：额外增伤
            if (套装件数 >= 4)
            {
                // Stores an end timestamp, so a repeat heal extends the boost to five seconds from
                // now rather than stacking it.
                队友.农夫套增伤结束时间 = Time.time + 四件增伤持续秒;
            }
        }

        // 移除列表并销毁植物
        植物列表.Remove(植物);
        Destroy(植物);
    }

    private character 获取随机队友()
    {
        if (层级.Instance == null || 层级.Instance.玩家层 == null)
        {
            return null;
        }

        _随机队友候选缓存.Clear();
        // Candidates are direct children of the player layer that are active, above 0 HP and not
        // in the death state.
        for (int i = 0; i < 层级.Instance.玩家层.childCount; i++)
        {
            Transform child = 层级.Instance.玩家层.GetChild(i);
            character c = child.GetComponent<character>();
            if (c != null && c.gameObject.activeInHierarchy && c.true_hp > 0 && c.状态 != 角色状态.死亡)
            {
                _随机队友候选缓存.Add(c);
            }
        }

        if (_随机队友候选缓存.Count == 0) return null;
        // The integer Random.Range excludes the upper bound, so the index stays within the list.
        int randomIndex = UnityEngine.Random.Range(0, _随机队友候选缓存.Count);
        return _随机队友候选缓存[randomIndex];
    }

    // 套装描述
    public override void 主描述刷新()
    {
        string 基础模板 = I2.Loc.LocalizationManager.GetTranslation("套装_农夫_基础");
        主描述 = 基础模板 ?? string.Empty;
    }

    public override void 三件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_农夫_三件");
        三件描述 = 成长模板 ?? string.Empty;
    }

    public override void 四件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_农夫_四件");
        四件描述 = 成长模板 ?? string.Empty;
    }

    public override void 五件效果()
    {
        string 成长模板 = I2.Loc.LocalizationManager.GetTranslation("套装_农夫_五件");
        五件描述 = 成长模板 ?? string.Empty;
    }
}
