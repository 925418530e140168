/*
 * Each frame, places this object at a target's position plus an offset; with no target, it adopts
 * the caster of an attached 子弹Base and starts following on the next frame.
 */
using UnityEngine;

public class 子弹跟随 : MonoBehaviour
{
    public Transform 目标;
   public Vector3 偏移 = new Vector3(0, 0, 0);
    // Update is called once per frame
    void Update()
    {
        if (目标)
        {
            transform.position = 目标.position + 偏移;
        }
        else if (GetComponent<子弹Base>() && GetComponent<子弹Base>().释放人)
        {
            目标 = GetComponent<子弹Base>().释放人.transform;
        }
    }
}
