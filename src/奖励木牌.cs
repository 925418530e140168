/*
 * On enable, this shows or hides the reward button based on the saved 奖励领取 flag, then checks again
 * one second later. Clicking the board opens the store page and, on the first claim only, grants
 * 1000 coins, refreshes resources and saves.
 */
using UnityEngine;
using System.Collections;

public class 奖励木牌 : MonoBehaviour
{
    
    public GameObject 木牌;
    public GameObject 按钮;
    void OnEnable()
    {
        刷新材质();
        StartCoroutine(延迟刷新());
    }
    public IEnumerator 延迟刷新()
    {
        yield return new WaitForSeconds(1);
        刷新材质();
    }
    public void 刷新材质()
    {
        if (层级.Instance.奖励领取)
        {
            按钮.SetActive(false);
        }
        else
        {
            按钮.SetActive(true);
        }
    }
    
    public void Click_点击木牌()
    {
        声音.Instance.播放UI按钮();
        Application.OpenURL("steam://openurl/https://store.steampowered.com/app/STEAM_APP_ID/_/?utm_source=ingamewishlist");
        // The flag makes the reward one-time. It is set and saved before 刷新材质 runs, so the button
        // then hides.
        if (!层级.Instance.奖励领取)
        {
            层级.Instance.奖励领取 = true;
            GamePlay.Instance.增加金币(1000);
            GamePlay.Instance.刷新资源();
            层级.Instance.存档.保存游戏();
        }
        刷新材质();
    }
    public void Click_关闭()
    {
        声音.Instance.播放UI按钮();
        木牌.SetActive(false);
    }
    void OnDestroy()
    {
        StopAllCoroutines();
        木牌 = null;
        按钮 = null;
    }
}
