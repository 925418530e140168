/*
 * On pointer hover, this picks an unlock check and a hint key based on 副本类型. It asks 管理 to show
 * that hint, anchored to this object, only when the check fails. Leaving the pointer hides the
 * hint.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class 外域副本提示 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public 外域管理 管理;
    
    public 外域管理.外域副本 副本类型 = 外域管理.外域副本.法则神殿;
    public string 描述Key;
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        bool 满足 = false;
        string 提示Key = "外域解锁条件";
        if (副本类型 == 外域管理.外域副本.伊甸园)
        {
            满足 = 外域管理.满足伊甸园开启条件();
            提示Key = "伊甸园解锁条件";
        }
        else if (副本类型 == 外域管理.外域副本.南天门 || 副本类型 == 外域管理.外域副本.花果山)
        {
            满足 = 外域管理.东方神话DLC已激活();
            提示Key = "东方神话_DLC提示";
        }
        else if (副本类型 == 外域管理.外域副本.彩虹桥 || 副本类型 == 外域管理.外域副本.阿斯加德)
        {
            满足 = 外域管理.诸神黄昏DLC已激活();
            提示Key = "诸神黄昏_DLC提示";
        }
        else
        {
            满足 = 外域管理.满足外域开启条件();
            提示Key = "外域解锁条件";
        }
        if (满足)
        {
            return;
        }
        // If 管理 is unassigned, the null-conditional call skips the hint. The cast yields null when
        // this transform isn't a RectTransform.
        管理?.显示副本提示(提示Key, base.transform as RectTransform);
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        管理?.隐藏提示();
    }
}
