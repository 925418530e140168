/*
 * Holds one equipment item's stats as a Unity component, with fields set in the Inspector and two
 * private serialized floats exposed through pass-through properties.
 */
using System;
using UnityEngine;




public class EquipData : MonoBehaviour
{
	public const int 最大装备等级 = 5000;
	public string 装备名字;
	public string 装备主描述;
	public int 品质;
	public int 等级 = 1;
	public long 最大物理伤害 = 0;
	public long 最小物理伤害 = 0;
	public long 最大魔法伤害 = 0;
	public long 最小魔法伤害 = 0;
	public long 防御 = 0;
	/// <summary>
	/// Range only limits the Inspector slider, so values assigned from code are not clamped.
	/// </summary>
	[SerializeField,Range(0,1)]
	float _移动速度 = 0f;
	[Range(0, 1)]
	public float 暴击概率 = 0f;
	[SerializeField, Range(0, 3)]
	float _暴击伤害 = 0f;
	[Range(0, 1)]
	public float 闪避率 = 0f;
	[Range(0, 3)]
	public float 成长;
	public long 火焰掌握 = 0;
	public long 冰霜掌握 = 0;
	public long 神圣掌握 = 0;
	public long 黑暗掌握 = 0;
	public long 雷电掌握 = 0;
	public long 毒掌握 = 0;
	public long 宠物掌握 = 0;
	public long 吸血 = 0;
	public long 反弹伤害 = 0;
	public long hp = 0;
	public long hp回复 = 0;
	public long mp = 0;
	public long mp回复 = 0;
	public float 冷却缩减 = 0;
	public EquipBase.装备套装 套装 = EquipBase.装备套装.无套装;
	public EquipBase.武器类型 武器 = EquipBase.武器类型.无;

	public 镶嵌材料 镶嵌宝石1;
	public 镶嵌材料 镶嵌宝石2;
	public 镶嵌材料 镶嵌宝石3;
	public 镶嵌材料 镶嵌宝石4;
	public 镶嵌材料 镶嵌宝石5;
	public 镶嵌材料 镶嵌宝石6;
	public 镶嵌材料 镶嵌宝石7;

	public bool 开孔1 = false;
	public bool 开孔2 = false;
	public bool 开孔3 = false;
	public bool 开孔4 = false;
	public bool 开孔5 = false;
	public bool 开孔6 = false;
	public bool 开孔7 = false;

	public EquipBase.装备类型 类型 = EquipBase.装备类型.武器;

	/// <summary>
	/// Clamps a level into 1..最大装备等级: 0 gives 1 and 6000 gives 5000. The 等级 field is not clamped
	/// when assigned.
	/// </summary>
	public static int 限制装备等级(int 等级) => Mathf.Clamp(等级, 1, 最大装备等级);

	/// <summary>
	/// The setter stores any value as given, so the slider limits of 0..1 here and 0..3 for 暴击伤害 do
	/// not apply.
	/// </summary>
	public float 移动速度 { get => _移动速度;set => _移动速度=value; }
	public float 暴击伤害 { get => _暴击伤害; set => _暴击伤害 = value; }
}
