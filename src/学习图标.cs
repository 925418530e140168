/*
 * Button handler that, when 允许学习 is set, opens 学习框's skill picker for the selected character with
 * 技能类型 and hides every other 单纯隐藏的UI object.
 */
using UnityEngine;

public class 学习图标 : MonoBehaviour
{
    public character.职业 职业;

    public string 技能类型;
    
    public GameObject 学习框;

    public bool 允许学习;

    public void Click_学习技能()
    {
        if(允许学习)
        {
            学习框.GetComponent<学习技能框>().打开(层级.Instance.单独角色属性框.对应角色, 技能类型);
            foreach (GameObject item in GamePlay.Instance.控件.单纯隐藏的UI)
            {
                if (item != 学习框)
                {
                    item.SetActive(false);
                }
            }
        }
    }



}
