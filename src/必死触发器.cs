/*
 * A 2D trigger that handles each character entering it according to the character's parent and
 * type. Characters under the player, standby or revive layers are moved back to a random spot and
 * survive. BOSS characters keep their x but are sent to a fixed y and also survive. Every other
 * character starts dying.
 */
using UnityEngine;

public class 必死触发器 : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    { 
        //检测OTHER是否有character脚本
        if (other.GetComponent<character>())
        {
            character otherCharacter = other.GetComponent<character>();
            float sceneScale = 层级.Instance.设置UI.GetComponent<设置UI>().场景缩放;

            // 【玩家角色】直接运回中间空位，不死亡（体验优先，安全网兜底）
            if (other.transform.parent == 层级.Instance.玩家层 ||
                other.transform.parent == 层级.Instance.待战区 ||
                other.transform.parent == 层级.Instance.复活区)
            {
                // Example: with scene scale 1.5, x is picked between -10.5 and 10.5, and local y
                // is set to 6.
                other.transform.localPosition = new Vector3(Random.Range(-7f * sceneScale, 7f * sceneScale), 6f, 0);
                return;
            }

            // 【BOSS怪物】传回上方循环，但绝不死亡（设计意图：BOSS从底部出发，走完底部真实路线后必须能回到上方）
            if (otherCharacter.类型 == character.角色类型.BOSS)
            {
                Vector3 bossPos = other.transform.localPosition;
                bossPos.y = -2.7f * sceneScale;
                other.transform.localPosition = bossPos;
                Debug.LogWarning($"[必死触发器] BOSS {otherCharacter.Cname} 触发必死区域，已传送回安全位置");
                return;
            }

            // 【普通怪物】正常死亡
            otherCharacter.开始死亡();
        }
    }
}
