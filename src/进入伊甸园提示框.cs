/*
 * A yes/no dialog. Awake registers it as the static Instance and wires child buttons named 是 and
 * 否. Choosing 是 hides the dialog, sets the battle screen's difficulty and current dungeon for the
 * 伊甸园 scene, enters that scene, notifies the tutorial manager and hides the enclosing 地图. Choosing
 * 否 only hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class 进入伊甸园提示框 : MonoBehaviour
{
    public static 进入伊甸园提示框 Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        Transform 是按钮 = transform.Find("是");
        Transform 否按钮 = transform.Find("否");
        if (是按钮 != null)
        {
            Button btn = 是按钮.GetComponent<Button>();
            if (btn != null)
            {
                btn.onClick.AddListener(Click_是);
            }
        }

        if (否按钮 != null)
        {
            Button btn = 否按钮.GetComponent<Button>();
            if (btn != null)
            {
                btn.onClick.AddListener(Click_否);
            }
        }
    }

    /// <summary>
    /// Instance is cleared only if it still points here, so a newer dialog registered later is left
    /// in place.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void 显示提示框()
    {
        gameObject.SetActive(true);
    }

    public void 隐藏提示框()
    {
        gameObject.SetActive(false);
    }

    private void Click_是()
    {
        声音.Instance.播放UI按钮();
        隐藏提示框();

        战斗画面 战斗画面组件 = 层级.Instance != null && 层级.Instance.战斗画面 != null
            ? 层级.Instance.战斗画面.GetComponent<战斗画面>()
            : null;
        // With no battle screen component, the method stops here; the dialog is already hidden but
        // the map stays visible.
        if (战斗画面组件 == null)
        {
            return;
        }

        // The stored difficulty and the current dungeon are set before 进入场景 is called with the
        // arguments 1, 1.
        战斗画面组件.当前场景难度 = 外域管理.获取外域难度选择记录(战斗画面.场景.伊甸园);
        外域管理.根据场景设置当前副本(战斗画面.场景.伊甸园);

        战斗画面组件.进入场景(战斗画面.场景.伊甸园, 1, 1);
        // Any exception from the tutorial notification is swallowed, so the map below is still
        // hidden.
        try
        {
            新手引导管理器.Instance?.切换场景完成();
        }
        catch
        {
        }
        
        地图 地图组件 = GetComponentInParent<地图>();
        if (地图组件 != null)
        {
            if (地图组件.关卡信息 != null)
            {
                地图组件.关卡信息.SetActive(false);
            }
            地图组件.gameObject.SetActive(false);
        }
    }

    private void Click_否()
    {
        声音.Instance.播放UI按钮();
        隐藏提示框();
    }
}
