/*
 * Shows one child tooltip while the pointer is over this object and fills its second child's text
 * with an equipment level range. The range uses the map's current scene and the stored difficulty.
 * It comes from the first rule that applies, in this order: 外域 normal scenes, 古神墓地, 镜世界, 东方神话
 * scenes, DLC scenes, the map's drop-level table, then the global drop-rate config, else 1 to 1.
 */
using I2.Loc;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class 显示隐藏子提示 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public int 子序号;
    public 地图 地图;
    
    // 用于计算装备等级范围的场景和难度信息
    public 战斗画面.场景 选择场景;
    public int 难度;

    // Unity事件：鼠标进入时触发
    public void OnPointerEnter(PointerEventData eventData)
    {
        // The child is shown even when map data is missing; in that case its text is left
        // unchanged.
        transform.GetChild(子序号).gameObject.SetActive(true);

        if (地图 == null || 地图.关卡类 == null)
        {
            return;
        }

        // 临时保存当前场景，用于计算等级范围
        选择场景 = 地图.选择场景;
        TextMeshProUGUI 提示文字 = transform.GetChild(子序号).GetChild(1).GetComponent<TextMeshProUGUI>();

        var (最低等级, 最高等级, 掉落满级层数) = 计算装备等级范围(选择场景, 难度);
        string 文案模板 = I2.Loc.LocalizationManager.GetTranslation("地图_装备等级范围_提示", true);
        if (string.IsNullOrEmpty(文案模板) || 文案模板 == "地图_装备等级范围_提示")
        {
            文案模板 = "掉落装备：lv.{0}-lv.{1}（1-{2}层，满级在{3}层）";
        }

        // The template has four slots and the floor count fills both {2} and {3}; for example (5,
        // 80, 40) reads lv.5-lv.80, floors 1-40, max level at floor 40.
        提示文字.text = string.Format(文案模板, 最低等级, 最高等级, 掉落满级层数, 掉落满级层数);
    }

    // Unity事件：鼠标退出时触发
    public void OnPointerExit(PointerEventData eventData)
    {
        transform.GetChild(子序号).gameObject.SetActive(false);
    }

    // 计算装备等级范围（基于场景与难度）
    private (int 最低等级, int 最高等级, int 掉落满级层数) 计算装备等级范围(战斗画面.场景 场景, int 场景难度)
    {
        if (外域管理.是外域普通场景(场景) && 外域管理.尝试计算外域怪物基础等级(场景, 场景难度, 1, out int 外域最低等级))
        {
            int 外域最高等级 = 外域管理.获取外域满级层数(场景难度);
            // The second value is the fixed 外域满级, and the value from 获取外域满级层数 becomes the floor
            // count.
            return (Mathf.Max(1, 外域最低等级), 外域管理.外域满级, 外域最高等级);
        }

        // 古神墓地动态递增掉落等级
        if (场景 == 战斗画面.场景.古神墓地 &&
            外域管理.获取外域掉落等级范围(场景, 场景难度, 1, out int go最低, out int go最高))
        {
            // This scene reports the level range at floor 1 and a floor count of 1.
            return (go最低, go最高, 1);
        }

        if (场景 == 战斗画面.场景.镜世界 && 外域管理.尝试计算镜世界掉落等级(场景难度, 1, out int 镜世界最低等级, out int _))
        {
            int 镜世界最高等级 = 外域管理.获取外域满级层数(场景难度);
            return (Mathf.Max(1, 镜世界最低等级), 外域管理.外域满级, 镜世界最高等级);
        }

        if (外域管理.是东方神话场景(场景) && 外域管理.尝试计算东方神话掉落等级(场景难度, 1, out int 东方最低等级, out int _))
        {
            int 东方满级层数 = 外域管理.获取东方神话掉落满级层数(场景难度);
            // Queried a second time at the max-level floor to get the highest level.
            外域管理.尝试计算东方神话掉落等级(场景难度, 东方满级层数, out int _, out int 东方最高等级);
            return (Mathf.Max(1, 东方最低等级), Mathf.Max(1, 东方最高等级), 东方满级层数);
        }

        if (外域管理.是DLC场景(场景) && 外域管理.尝试计算DLC掉落等级(场景难度, 1, out int dlc最低等级, out int _))
        {
            // Queried at floor 8000 to get the highest level.
            外域管理.尝试计算DLC掉落等级(场景难度, 8000, out int _, out int dlc最高等级);
            int dlc满级层数 = 外域管理.获取DLC掉落满级层数(场景难度);
            return (Mathf.Max(1, dlc最低等级), dlc最高等级, dlc满级层数);
        }

        // 优先使用 Map_TABLE 中新增的 100 档掉落等级表
        if (地图 != null && 地图.启用掉落等级表驱动 && 地图.尝试查询掉落等级展示范围(场景, 场景难度, out int 最低等级, out int 最高等级, out int 满级层数))
        {
            // Clamps the values so the highest is never below the lowest and the floor count is at
            // least 1.
            return (Mathf.Max(1, 最低等级), Mathf.Max(最低等级, 最高等级), Mathf.Max(1, 满级层数));
        }

        if (GamePlay.Instance != null && GamePlay.Instance.掉率配置 != null)
        {
            // Queries floors 1 to 10000 and reports 10000 as the floor count.
            GamePlay.Instance.掉率配置.查询掉落等级范围(场景, 场景难度, 1, 10000, out int 最低, out int 最高);
            return (最低, 最高, 10000);
        }

        return (1, 1, 1);
    }
}
