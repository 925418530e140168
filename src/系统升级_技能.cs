/*
 * Gives a timed bonus to mechanical pets under the pet layer. After a 0.5 s delay, each mechanical
 * child gets 系统升级加成 = 0.35 + 0.15 per level. Any earlier 系统升级消除 effect under it is destroyed. A
 * new effect is then spawned under its buff node and started so that it can reset the bonus later.
 * The description shows the same percentage and an 11 s duration, which matches the wait in
 * 系统升级消除.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

public class 系统升级_技能: SkillBase
{
    public override void 生成主描述()
    {
        // 系统升级基础 35%，每级额外 15%。
        int 加成 = 35 + 等级 * 15;
        string 技能描述 = string.Format(LocalizationManager.GetTranslation("技能_系统升级描述"), 加成);
        // 合并时间文本，插(11)
        string 合并文本 = 技能描述 + "\n" + string.Format(LocalizationManager.GetTranslation("通用描述_持续秒数"), 11f);
        // 最终输出
        主描述 = 合并文本;
    }
    public override IEnumerator 释放技能()
    {
        yield return new WaitForSeconds(0.5f);
        foreach (Transform c in 层级.Instance.宠物区)
        {
            // 只给机械种族加成，其他种族不生效
            if (c.GetComponent<character>().种族 == character.角色种族.机械)
            {
                // 基础 35%，每级 +15%
                c.GetComponent<character>().系统升级加成 = 0.35f + 等级 * 0.15f;
                // 清理旧特效
                if (c.transform.GetComponentInChildren<系统升级消除>())
                    Destroy(c.transform.GetComponentInChildren<系统升级消除>().gameObject);
                // 播放特效
                GameObject 实例 = 子弹对象池辅助.创建子弹(子弹, c.transform.position, Quaternion.identity, c.GetComponent<character>().buff);
                // A failed pool spawn ends the whole loop, so pets later in the layer get the
                // bonus value only if they were reached earlier.
                if (实例 == null)
                {
                    yield break;
                }
                实例.transform.localPosition = new Vector3(0f, 0f, 0f);
                系统升级消除 数据 = 实例.GetComponent<系统升级消除>();
                if (数据 != null)
                {
                    数据.目标 = c.GetComponent<character>();
                    数据.开始激活();
                }
            }
        }
    }
}
