/*
 * Times the system upgrade bonus: after 11 s it sets the target's 系统升级加成 to zero and destroys
 * itself; calling 开始激活 again restarts the countdown.
 */
using UnityEngine;
using System.Collections;

public class 系统升级消除 : MonoBehaviour
{
    public character 目标;
    public void 开始激活()
    {
        StopAllCoroutines();
        StartCoroutine(激活消除());
    }
    public IEnumerator 激活消除()
    {
        yield return new WaitForSeconds(11);
        
        if (目标 != null)
        {
            // 归零系统升级加成
            目标.系统升级加成 = 0f;
        }
        
        Destroy(gameObject);
    }
}
