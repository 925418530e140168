/*
 * Component holding two assignable effect objects, 睡觉特效 and 治疗特效.
 */
using UnityEngine;
public class 特殊效果层:MonoBehaviour{
    public GameObject 睡觉特效;
    public GameObject 治疗特效;
}
