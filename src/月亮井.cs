/*
 * Once per second while enabled, adds the fixed amount 回复量 to the MP of every character under the
 * pet area and the player layer. Each gain is clamped to max MP and shown as floating text. The
 * amount is set from outside after the object spawns; 月亮井_技能 assigns it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using DG.Tweening;
using I2.Loc;

// 月亮井子弹脚本，负责定时为玩家及宠物回复MP
public class 月亮井 : MonoBehaviour
{
    // 回复量（回复点数，不是百分比）
    public int 回复量;
    // 距下次回复的剩余时间（秒）
    public float 时间 = 1f;

    void Update()
    {
        时间 -= Time.deltaTime;
        if (时间 <= 0f)
        {
            玩家回复();
            // The timer is reset to exactly 1 instead of carrying over the overshoot, so after a
            // long frame the leftover time is dropped.
            时间 = 1f;
        }
    }

    /// <summary>
    /// 为玩家和所有宠物回复MP
    /// </summary>
    public void 玩家回复()
    {

        // When either singleton is missing the tick does nothing, but Update still resets the
        // timer.
        if (层级.Instance == null || GamePlay.Instance == null) return;

        // 为宠物全体回复MP
        if (层级.Instance.宠物区 != null && 层级.Instance.宠物区.childCount > 0)
        {
            foreach (Transform child in 层级.Instance.宠物区)
            {
                character petCharacter = child != null ? child.GetComponent<character>() : null;
                if (petCharacter != null)
                {
                    petCharacter.true_mp += 回复量;
                    // The text shows the full amount even when the clamp below leaves a smaller
                    // actual gain.
                    GamePlay.Instance.发射飞字(child.position, 伤害数字.伤害类型.回蓝, 回复量.ToString());
                    if (petCharacter.true_mp > petCharacter.true_maxMP)
                        petCharacter.true_mp = petCharacter.true_maxMP;
                }
            }
        }

        // 为玩家回复MP
        if (层级.Instance.玩家层 != null && 层级.Instance.玩家层.childCount > 0)
        {
            foreach (Transform child in 层级.Instance.玩家层)
            {
                character playerCharacter = child != null ? child.GetComponent<character>() : null;
                if (playerCharacter != null)
                {
                    playerCharacter.true_mp += 回复量;
                    GamePlay.Instance.发射飞字(child.position, 伤害数字.伤害类型.回蓝, 回复量.ToString());
                    if (playerCharacter.true_mp > playerCharacter.true_maxMP)
                        playerCharacter.true_mp = playerCharacter.true_maxMP;
                }
            }
        }
    }
}
