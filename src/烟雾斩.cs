/*
 * On use, the caster is tweened 0.5 units along x and back, 0.2 seconds each way, with
 * Monster–Player layer collisions ignored. The skill coroutine is started, and if
 * node_43_nin_exec_mark has points, nearby enemies are marked with a hit penalty.
 */
using DG.Tweening;
using UnityEngine;



public class 烟雾斩:SkillBase
{
    public float 高度;

    public override void 生成主描述()
    {
        主描述= I2.Loc.LocalizationManager.GetTranslation("技能_烟雾斩描述");
    }

    public override void 使用技能时行为()
    {
        播放动画();
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Monster"), LayerMask.NameToLayer("Player"), true);
        // Saved before the tween so the return leg goes back to the start.
        Vector3 老位置 = 释放者.transform.position;
        float 偏移值 = 0.5f;
        // Moves toward negative x when localScale.x is positive, and toward positive x otherwise.
        Vector3 莆边位置 = 释放者.transform.position + new Vector3(偏移值, 0, 0);
        if (释放者.transform.localScale.x > 0f)
        {
            莆边位置 = 释放者.transform.position - new Vector3(偏移值, 0, 0);
        }
        StartCoroutine(释放技能());
        应用烟雾减命中();
        DOTweenModulePhysics2D.DOMove(释放者.rb, 莆边位置, 0.2f, false)
            .OnComplete(() =>
            {
                DOTweenModulePhysics2D.DOMove(释放者.rb, 老位置, 0.2f, false)
                .OnComplete(() =>
                {
                    Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Monster"), LayerMask.NameToLayer("Player"), true);
                });
            });
        // The skill object itself is raised by 高度 after the tween is started.
        transform.position = new Vector3(transform.position.x, transform.position.y + 高度, transform.position.z);
    }

    private void 应用烟雾减命中()
    {
        if (释放者 == null || 天赋管理器.Instance == null)
        {
            return;
        }

        if (天赋管理器.Instance.获取天赋点数(释放者, "node_43_nin_exec_mark") <= 0)
        {
            return;
        }

        // The radius is at least 2.5, or attack range × 1.2 if larger: a range of 3 gives 3.6.
        float 判定半径 = 2.5f;
        if (释放者 != null)
        {
            判定半径 = Mathf.Max(判定半径, 释放者.获取攻击距离() * 1.2f);
        }
        Collider2D[] 命中敌人 = Physics2D.OverlapCircleAll(释放者.transform.position, 判定半径);
        foreach (Collider2D 命中 in 命中敌人)
        {
            character 敌人 = 命中.GetComponent<character>();
            if (敌人 == null || 敌人.角色队伍 == 释放者.角色队伍)
            {
                continue;
            }

            TalentEffectHelper.标记烟雾命中惩罚(敌人, 3f);
        }
    }
}
