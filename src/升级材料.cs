/*
 * Component holding a 职业 value and a required count.
 */
using UnityEngine;

public class 升级材料 : MonoBehaviour
{
    public character.职业 升级职业;
    public int 需求数量;
}
