/*
 * Deals damage from a projectile to hostile characters, with each character hit at most once per
 * enable. Hits come from trigger contacts or from 强制落点命中检测, which tests a circle at the current
 * position; both feed 尝试处理命中. That method filters to living hostile characters, and 应用命中伤害 rolls
 * crit, applies defense, lowers hp, shows a number, records stats and starts death or hurt.
 */
using UnityEngine;
using System.Collections.Generic;

public class 特殊子弹base:MonoBehaviour{
    public character 释放人;
    public float 伤害值;
    private const bool 开启剑魂调试日志 = false;
    public string 技能名 = "剑魂飞剑";
    /// <summary>
    /// Instance IDs already hit; cleared in OnEnable so a re-enabled projectile can hit the same
    /// targets again.
    /// </summary>
    private readonly HashSet<int> 已命中目标 = new HashSet<int>();
    /// <summary>
    /// Shared by all instances, so at most 24 colliders are checked per forced test.
    /// </summary>
    private static readonly Collider2D[] 落点命中缓存 = new Collider2D[24];

    /// <summary>
    /// A value that rounds below 最低值 becomes 最低值; with 最低值 of zero or less, negatives become 0.
    /// </summary>
    private static int 安全四舍五入到正伤害(double value, int 最低值=0){
        int v=character.安全四舍五入到Int(value);
        if(最低值<=0){
            return Mathf.Max(0,v);
        }
        return Mathf.Max(最低值,v);
    }

    void OnEnable(){
        已命中目标.Clear();
    }

    public void 强制落点命中检测(){
        if(释放人==null)return;
        Collider2D col=GetComponent<Collider2D>();
        float radius=0.5f;
        if(col!=null){
            // 一剑荡魂有宽度，窄巨物使用固定最小半径兜底，长阔巨物沿自身尺寸扩大。
            radius=Mathf.Max(0.3f,col.bounds.extents.x,col.bounds.extents.y);
        }
        // Radius example: extents (0.2, 1.5) give 1.5, and no collider gives 0.5.
        int count=Physics2D.OverlapCircleNonAlloc(transform.position,radius,落点命中缓存);
        for(int i=0;i<count;i++){
            尝试处理命中(落点命中缓存[i]);
        }
    }

    void OnTriggerEnter2D(Collider2D collision){
        尝试处理命中(collision);
    }

    private void 尝试处理命中(Collider2D collision){
        if(collision==null || 释放人==null)return;

        // The collider may belong to a child part of the character, hence the parent lookup.
        character target=collision.GetComponent<character>();
        if(target==null){
            target=collision.GetComponentInParent<character>();
        }
        if(target==null || target==释放人 || target.true_hp<=0 || target.状态==角色状态.死亡){
            return;
        }
        if(!是敌对目标(释放人,target)){
            return;
        }

        // Recorded before damage, so a trigger contact and a forced test on the same target hit
        // once.
        int targetId=target.GetInstanceID();
        if(已命中目标.Contains(targetId)){
            return;
        }
        已命中目标.Add(targetId);
        应用命中伤害(target);
    }

    private static bool 是敌对目标(character 攻击者,character 目标){
        if(攻击者==null || 目标==null)return false;
        if(攻击者==目标)return false;
        // NPCs are never hostile, on either side.
        if(攻击者.角色队伍==character.队伍.NPC || 目标.角色队伍==character.队伍.NPC)return false;
        // 只有“愚者 + 开启降智”允许怪物内部互殴，其余以队伍判定为准。
        if(攻击者.角色队伍==character.队伍.怪物 && 目标.角色队伍==character.队伍.怪物 && 攻击者!=目标 && 攻击者.愚者降智可互殴())return true;
        return 攻击者.角色队伍!=目标.角色队伍;
    }

    private void 应用命中伤害(character 目标){
        if(目标==null || 释放人==null){
            return;
        }

        float 暴击概率=character.计算实际暴击概率(释放人.true_暴击概率,0f);
        // Only the roll is capped at 0.7; the uncapped chance feeds the overflow bonus, so a 0.9
        // chance crits 70% of the time.
        bool 本次是否暴击=Mathf.Clamp(暴击概率,0f,0.7f)>UnityEngine.Random.value;
        // Base damage is at least 1 even for a zero 伤害值.
        int 白字伤害=安全四舍五入到正伤害(伤害值,1);
        if(本次是否暴击){
            float 溢出倍数=character.计算暴击率溢出加成(暴击概率,4.0f);
            float 暴击倍率=character.计算暴击倍率(释放人.true_暴击伤害,0f,溢出倍数);
            暴击倍率=character.计算爆抗后暴击倍率(目标,暴击倍率);
            白字伤害=安全四舍五入到正伤害((double)伤害值*暴击倍率,1);
            TalentEffectHelper.尝试触发月神祝福返蓝(释放人);
        }

        // 特殊子弹的“水平伤害”视为单次等级为 150 的物理伤害，按穿透比例计算后再吃防御。
        int 最终伤害=character.计算防御后伤害(目标,白字伤害,释放人,150f);
        if(最终伤害<=0){
            return;
        }

        // Subtracted in long and floored at 0.
        long 新血量=目标.true_hp-最终伤害;
        目标.true_hp=(新血量<=0)?0:新血量;

        if(GamePlay.Instance!=null){
            GamePlay.Instance.发射飞字(目标.transform.position,
                本次是否暴击?伤害数字.伤害类型.暴击:伤害数字.伤害类型.普通,
                最终伤害.ToString());
        }

        // 剑魂飞剑是独立弹道，不会复用 character.伤害 的统计链路，因此在命中结算时直接补录统计。
        伤害统计工具.记录伤害(
            释放人,
            目标,
            最终伤害,
            技能名,
            本次是否暴击,
            null,
            0,
            null,
            character.职业.刺客
        );
        剑宗伤害追踪器.记录特殊弹伤害(释放人,目标,技能名,白字伤害,最终伤害,本次是否暴击);

        // The killer is set before 开始死亡 runs.
        if(目标.true_hp<=0){
            目标.凶手=释放人;
            目标.开始死亡();
        }else{
            目标.开始受伤();
        }
    }
}
