/// <summary>
/// 天赋配置里用到的标识。SpecialTalentIds：技能特殊天赋的技能名，天赋管理器.获取技能特殊浮点加成
/// 按它与天赋的 对应技能名 逐字比对。
/// </summary>
public static class TalentConfigManager
{
    /// <summary>
    /// Each value equals its own field name. Changing a string changes which talent's 对应技能名 it
    /// matches, while renaming only the field leaves the match alone.
    /// </summary>
    public static class SpecialTalentIds
    {
        /// <summary>
        /// Each _Pen key has one penetration getter in TalentEffectHelper, for example 获取青莲剑步穿透加成.
        /// </summary>
        public const string Skill_QingLianJianBu_Pen = "Skill_QingLianJianBu_Pen";
        public const string Skill_BaoPoJian_Pen = "Skill_BaoPoJian_Pen";
        public const string Skill_HunHuo_Pen = "Skill_HunHuo_Pen";
        public const string Skill_LeiTingKaiJia_Pen = "Skill_LeiTingKaiJia_Pen";
        public const string Skill_BaiGuHuJia_Pen = "Skill_BaiGuHuJia_Pen";
        public const string Skill_ShenShengHuJia_Heal = "Skill_ShenShengHuJia_Heal";
        public const string Skill_YueLiangJing_Heal = "Skill_YueLiangJing_Heal";
        /// <summary>
        /// The _Crit keys and the _CritRate key are read by crit-rate getters, and 获取技能暴击率加成 routes
        /// five skill names to them.
        /// </summary>
        public const string Skill_EMoShiYan_Crit = "Skill_EMoShiYan_Crit";
        public const string Skill_RanShaoGuangHuan_Crit = "Skill_RanShaoGuangHuan_Crit";
        public const string Skill_YanMoJiangLin_CritRate = "Skill_YanMoJiangLin_CritRate";
        public const string Skill_JiHuoShouXue_Crit = "Skill_JiHuoShouXue_Crit";
        public const string Skill_LeiDianLingYu_Crit = "Skill_LeiDianLingYu_Crit";
        /// <summary>
        /// _CritDmg keys feed crit-damage getters such as 获取龙息术暴击伤害加成.
        /// </summary>
        public const string Skill_DuYanGunGun_CritDmg = "Skill_DuYanGunGun_CritDmg";
        public const string Skill_LongXiShu_CritDmg = "Skill_LongXiShu_CritDmg";
        public const string Skill_ChiReHuJia_FireMastery = "Skill_ChiReHuJia_FireMastery";
        public const string Skill_ShenZhiYan_CritDmg = "Skill_ShenZhiYan_CritDmg";
        /// <summary>
        /// 获取技能冷却缩减加成 reaches the keys for 凋零领域, 球状闪电, 系统升级 and 神圣禁锢 through their getters.
        /// </summary>
        public const string Skill_DiaoLingLingYu_Cooldown = "Skill_DiaoLingLingYu_Cooldown";
        public const string Skill_ChiReHuJia_Cooldown = "Skill_ChiReHuJia_Cooldown";
        public const string Skill_QiuZhuangShanDian_Cooldown = "Skill_QiuZhuangShanDian_Cooldown";
        public const string Skill_XiTongShengJi_Cooldown = "Skill_XiTongShengJi_Cooldown";
        public const string Skill_ShenShengJinGu_Cooldown = "Skill_ShenShengJinGu_Cooldown";
    }
}
