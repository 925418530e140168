/*
 * Gives the boss six special attacks and runs one of them at random each time 执行特殊攻击 is called.
 * Every attack first sets 状态 to 角色状态.攻击. The three instant attacks move the boss, release the
 * skill and return to idle after one second through Invoke("恢复闲置状态"). The three staged attacks
 * build DOTween sequences, and each sequence's OnComplete sets 状态 back to 闲置. All distances are
 * multiplied by 设置?.场景缩放, which falls back to 1 when 设置 is null.
 */
using UnityEngine;
using DG.Tweening;

public class 传奇BOSS_龙 : 传奇BOSS基类
{
    protected override void 极境强化初始化()
    {
        极境狂暴频率加成 = 3.2f;
        极境复活次数上限 = 1;
    }

    protected override void 执行特殊攻击()
    {
        // Random.value is in [0,1], so the chances are 15% each for the first four attacks and 20%
        // each for the last two. For example, a roll of 0.7 runs 执行华丽天空震击.
        var roll = UnityEngine.Random.value;
        if (roll < 0.15f)
        {
            执行华丽冲刺连击();
        }
        else if (roll < 0.3f)
        {
            执行瞬移突袭();
        }
        else if (roll < 0.45f)
        {
            执行华丽旋风斩();
        }
        else if (roll < 0.6f)
        {
            执行震地冲击波();
        }
        else if (roll < 0.8f)
        {
            执行华丽天空震击();
        }
        else
        {
            执行华丽终结技();
        }
    }

    void 执行华丽冲刺连击()
    {
        状态 = 角色状态.攻击;
        播放传奇蓄力签名(new Color(1f, 0.55f, 0.12f, 1f), 0.22f, 0.12f, 0.9f);
        设置朝向();
        释放技能并检查玩家死亡();
        播放传奇重击签名(new Color(1f, 0.45f, 0.1f, 1f), 1.1f, 0.28f);
        // Invoke looks up the method by its string name, so renaming 恢复闲置状态 would silently stop
        // this attack from ever returning to idle.
        Invoke("恢复闲置状态", 1f);
    }

    void 执行瞬移突袭()
    {
        状态 = 角色状态.攻击;
        播放传奇蓄力签名(new Color(1f, 0.35f, 0.08f, 1f), 0.18f, 0.1f, 0.7f);
        Vector3 玩家位置 = 获取玩家中心位置();
        // Picks a random point on a circle of radius 1.8 × scale around the player. For example,
        // an angle of 90° at scale 1 gives the offset (0, 1.8).
        float randomAngle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
        Vector3 randomOffset = new Vector3(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle), 0f) * 1.8f * (设置?.场景缩放 ?? 1f);
        Vector3 targetPosition = 限制位置范围(玩家位置 + randomOffset);
        // The position is set directly with no tween, so the boss appears there at once before the
        // hit effect plays.
        transform.localPosition = targetPosition;
        播放传奇重击签名(new Color(1f, 0.4f, 0.05f, 1f), 1.25f, 0.26f);
        设置朝向();
        释放技能并检查玩家死亡();
        Invoke("恢复闲置状态", 1f);
    }

    void 执行华丽旋风斩()
    {
        状态 = 角色状态.攻击;
        Vector3 玩家位置 = 限制位置范围(获取玩家中心位置());
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // Timeline: the move takes 0–0.5s, the spin starts at 0.5s, hits land at 1.0s, 1.5s and
        // 2.0s, the finisher fires at 2.5s, and idle follows at 3.0s.
        Sequence spinSequence = DOTween.Sequence();
        
        spinSequence.Append(transform.DOLocalMove(玩家位置, 0.5f).SetEase(Ease.OutQuart))
                    .AppendCallback(() => {
                        播放传奇蓄力签名(new Color(1f, 0.6f, 0.18f, 1f), 0.45f, 0.16f, 1.2f);
                        GetComponent<Animator>()?.SetTrigger("攻击");
                        // The spin and the punch scale run outside the sequence. Their 2s length
                        // is what lets them end exactly when the finishing callback fires.
                        transform.DORotate(new Vector3(0, 0, 1080), 2f, RotateMode.FastBeyond360).SetEase(Ease.OutQuart);
                        transform.DOPunchScale(Vector3.one * 0.4f, 2f, 10, 0.8f);
                        安全摄像机震动(2f, 0.2f * 缩放值, 15);
                    })
                    .AppendInterval(0.5f)
                    .AppendCallback(() => 释放技能并检查玩家死亡())
                    .AppendInterval(0.5f)
                    .AppendCallback(() => 释放技能并检查玩家死亡())
                    .AppendInterval(0.5f)
                    .AppendCallback(() => 释放技能并检查玩家死亡())
                    .AppendInterval(0.5f)
                    .AppendCallback(() => {
                        // Clears whatever rotation the 1080° spin left behind, so the finisher
                        // starts upright.
                        transform.rotation = Quaternion.identity;
                        GetComponent<Animator>()?.SetTrigger("攻击");
                        播放传奇重击签名(new Color(1f, 0.5f, 0.12f, 1f), 1.45f, 0.36f);
                        transform.DOPunchScale(Vector3.one * 0.6f, 0.5f, 8, 1f);
                        播放攻击表现(true);
                        if (战技 != null)
                        {
                            战技.释放者 = this;
                            战技.开始释放技能();
                        }
                        检查所有玩家生命值();
                    })
                    .AppendInterval(0.5f)
                    .OnComplete(() => {
                        状态 = 角色状态.闲置;
                    });
    }

    void 执行震地冲击波()
    {
        状态 = 角色状态.攻击;
        播放传奇蓄力签名(new Color(1f, 0.48f, 0.15f, 1f), 0.24f, 0.12f, 1f);
        Vector3 玩家位置 = 获取玩家中心位置();
        // Normalizing a zero vector gives zero. This check therefore catches the case where the
        // boss stands on the player, and it falls back to pushing along +x.
        Vector3 direction = (玩家位置 - transform.localPosition).normalized;
        if (direction.magnitude < 0.1f)
        {
            direction = Vector3.right;
        }
        // Places the boss 2 × scale back from the player on the boss's own side. For example, a
        // boss at (0,0), a player at (5,0) and scale 1 give (3,0).
        Vector3 targetPosition = 限制位置范围(玩家位置 + direction * -2f * (设置?.场景缩放 ?? 1f));
        transform.localPosition = targetPosition;
        播放传奇重击签名(new Color(1f, 0.38f, 0.08f, 1f), 1.3f, 0.3f);
        设置朝向();
        释放技能并检查玩家死亡();
        播放攻击表现(true);
        Invoke("恢复闲置状态", 1f);
    }

    void 执行华丽天空震击()
    {
        状态 = 角色状态.攻击;
        Vector3 玩家位置 = 获取玩家中心位置();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // Rises to 4 × scale above the player, with z forced to 0.
        Vector3 高空位置 = 限制位置范围(new Vector3(玩家位置.x, 玩家位置.y + 4f * 缩放值, 0f));
        
        Sequence sequence = DOTween.Sequence();
        
        sequence.Append(transform.DOLocalMove(高空位置, 0.8f).SetEase(Ease.OutQuart))
                .AppendCallback(() => {
                    播放传奇蓄力签名(new Color(1f, 0.62f, 0.22f, 1f), 0.5f, 0.2f, 1.25f);
                    设置朝向();
                    GetComponent<Animator>()?.SetTrigger("攻击");
                    安全摄像机震动(1.5f, 0.3f * 缩放值, 20);
                    transform.DOShakeRotation(1.5f, 15f, 15, 90f, true);
                    transform.DOPunchScale(Vector3.one * 0.5f, 1.5f, 8, 1f);
                });
        
        sequence.AppendInterval(1.5f)
                .AppendCallback(() => {
                    // 玩家位置 was captured when the attack began, so the dive lands where the player
                    // was then, not where the player is now.
                    Vector3 落地位置 = 限制位置范围(玩家位置);
                    // This 0.3s move is not appended to the sequence. It runs during the following
                    // 0.3s interval and ends when the impact callback fires.
                    transform.DOLocalMove(落地位置, 0.3f).SetEase(Ease.InQuart);
                    transform.DOPunchScale(Vector3.one * 0.8f, 0.3f, 10, 1f);
                });
        
        sequence.AppendInterval(0.3f)
                .AppendCallback(() => {
                    GetComponent<Animator>()?.SetTrigger("攻击");
                    播放传奇重击签名(new Color(1f, 0.45f, 0.08f, 1f), 1.7f, 0.42f);
                    播放攻击表现(true);
                    安全摄像机震动(1f, 0.5f * 缩放值, 30);
                    
                    if (战技 != null)
                    {
                        战技.释放者 = this;
                        战技.开始释放技能();
                    }
                    
                    执行击飞效果();
                    
                    transform.DOPunchScale(Vector3.one * 1f, 1f, 12, 1f);
                });
        
        // The whole attack takes 0.8 + 1.5 + 0.3 + 1 = 3.6s before the boss returns to idle.
        sequence.AppendInterval(1f)
                .OnComplete(() => {
                    状态 = 角色状态.闲置;
                });
    }

    void 执行华丽终结技()
    {
        状态 = 角色状态.攻击;
        Vector3 玩家位置 = 获取玩家中心位置();
        float 缩放值 = 设置?.场景缩放 ?? 1f;
        // Hovers 3 × scale above the player for a 2s charge before the strike.
        Vector3 高空位置 = 限制位置范围(new Vector3(玩家位置.x, 玩家位置.y + 3f * 缩放值, 0f));

        Sequence sequence = DOTween.Sequence();
        
        sequence.Append(transform.DOLocalMove(高空位置, 1.2f).SetEase(Ease.OutQuart))
                .AppendCallback(() => {
                    播放传奇蓄力签名(new Color(1f, 0.72f, 0.3f, 1f), 0.65f, 0.22f, 1.35f);
                    设置朝向();
                    GetComponent<Animator>()?.SetTrigger("攻击");
                    安全摄像机震动(2f, 0.1f * 缩放值, 10);
                    transform.DOPunchScale(Vector3.one * 0.3f, 2f, 5, 0.8f);
                });
        
        sequence.AppendInterval(2f)
                .AppendCallback(() => {
                    GetComponent<Animator>()?.SetTrigger("攻击");
                    播放传奇重击签名(new Color(1f, 0.55f, 0.15f, 1f), 1.9f, 0.5f);
                    安全摄像机震动(0.5f, 0.4f * 缩放值, 25);
                    
                    执行全屏伤害(0.3f);
                    
                    if (战技 != null)
                    {
                        战技.释放者 = this;
                        战技.开始释放技能();
                    }
                    
                    transform.DOPunchScale(Vector3.one * 0.6f, 0.5f, 8, 1f);
                });
        
        sequence.AppendInterval(0.5f)
                .AppendCallback(() => {
                    // The return target is also based on the player position captured at the
                    // start, offset to the right by 1.5 × scale.
                    Vector3 returnPosition = 限制位置范围(玩家位置 + Vector3.right * 1.5f * 缩放值);
                    transform.DOLocalMove(returnPosition, 0.8f).SetEase(Ease.InQuart);
                });
        
        // The total length is 1.2 + 2 + 0.5 + 0.8 = 4.5s. The return move finishes just as
        // OnComplete sets idle.
        sequence.AppendInterval(0.8f)
                .OnComplete(() => {
                    状态 = 角色状态.闲置;
                });
    }
}
