/*
 * Holds one class's prefab lists for each skill type, set in the Inspector and merged by 技能层级表.
 */
using System.Collections.Generic;
using UnityEngine;

public class 技能表 : MonoBehaviour
{
    public List<GameObject> 普攻;
    public List<GameObject> 战技;
    public List<GameObject> 被动技能;
    public List<GameObject> 终结技;
}
