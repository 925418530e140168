/*
 * Buys a fixed number of diamonds for a gold price; only when the balance check passes are gold
 * taken, diamonds added, resources refreshed and a sound played.
 */
using UnityEngine;

public class 购买钻石 : MonoBehaviour
{
    public int 钻石;
    public int 价格;

    public void Click_购买()
    {
        if (GamePlay.Instance.检查金币余额(价格))
        {
            GamePlay.Instance.减少金币(价格);
            GamePlay.Instance.增加钻石(钻石);
            GamePlay.Instance.刷新资源();
            声音.Instance.播放SE(声音.Instance.金币音效);
        }
    }
}
