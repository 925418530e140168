/*
 * Holds four skill prefab lists, one per drop tier, set in the Inspector; it has no logic.
 */
using System.Collections.Generic;
using UnityEngine;

public class 技能掉落 : MonoBehaviour
{
    public List<GameObject> 普通技能表;
    public List<GameObject> 优质技能表;
    public List<GameObject> 稀有技能表;
    public List<GameObject> 极品技能表;
}
