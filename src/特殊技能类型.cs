/*
 * Component that tags an object with one 特殊类型 value, defaulting to 无.
 */
using UnityEngine;

public class 特殊技能类型:MonoBehaviour{
    public enum 特殊类型{
        无=0,
        剑=1,
        法杖=2,
        黑暗=3,
        光明=4
    }
    public 特殊类型 类型;
}
