/*
 * Drives one gem socket on the forging panel, mapping 镶嵌索引 (1–7) to the matching 镶嵌宝石N and 开孔N
 * fields of 锻造台.置入装备. 刷新镶嵌 decides whether the slot is locked, open and empty for dropping,
 * holding a gem, or waiting for a paid opening, then toggles the child objects to match. It caches
 * the last quality, gem and opening state, so repeated refreshes return early until something
 * changes or 标记需要刷新 clears that cache. Removing a gem, opening the slot and right-click removal
 * all write back to the equipment, refresh the slot and save the game.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class 镶嵌项 : MonoBehaviour
{
    public 镶嵌材料 材料;
    public Image 图标;
    public GameObject 开孔;
    public GameObject 锁;
    public int 镶嵌索引;
    public int 开孔费用;
    public Image 颜色项;
    public 锻造台UI 锻造台;
    public bool 允许放入;
    public GameObject 关闭;
    public Image 背景颜色;
    public GameObject 强化按钮;
    
    /// <summary>
    /// These flags record what was last shown; only 上次装备品质, 上次材料引用 and 上次开孔状态 feed the early-return
    /// check in 刷新镶嵌.
    /// </summary>
    private bool 上次锁状态 = false;
    private bool 上次允许放入状态 = false;
    private bool 上次图标显示状态 = false;
    private bool 上次开孔显示状态 = false;
    private bool 上次关闭显示状态 = false;
    private bool 上次颜色项显示状态 = false;
    private 镶嵌材料 上次材料引用 = null;
    private bool 上次开孔状态 = false;
    private bool 当前进入 = false;
    public 锻造工具包 锻造包;
    private Button 强化按钮组件;
    private bool 已绑定强化按钮;
    /// <summary>
    /// Starting at -1, together with 需要刷新UI starting true, makes the first refresh run in full.
    /// </summary>
    private int 上次装备品质 = -1;

    private bool 需要刷新UI = true;
    
    void Start()
    {
        计算开孔费用();
        自动绑定锻造台();
        初始化强化按钮();
        刷新镶嵌();
    }
    
    void 自动绑定锻造台()
    {
        if (锻造台 == null)
        {
            // Includes inactive objects, so a hidden forging panel is still found.
            锻造台 = FindFirstObjectByType<锻造台UI>(FindObjectsInactive.Include);
        }
    }
    
    void 初始化强化按钮()
    {
        // 刷新强化按钮显示 calls this on every full refresh, so the flag stops repeated binding; removing
        // the listener before adding it also keeps a single click handler.
        if (已绑定强化按钮) return;
        if (强化按钮 == null)
        {
            // When nothing is assigned in the inspector, falls back to a child named 升级按钮, then
            // one named 强化.
            Transform btn = transform.Find("升级按钮") ?? transform.Find("强化");
            if (btn != null)
                强化按钮 = btn.gameObject;
        }
        if (强化按钮 == null) return;
        强化按钮组件 = 强化按钮.GetComponent<Button>();
        if (强化按钮组件 != null)
        {
            强化按钮组件.onClick.RemoveListener(click_强化);
            强化按钮组件.onClick.AddListener(click_强化);
        }
        已绑定强化按钮 = true;
    }
    
    void 计算开孔费用()
    {
        // Only indexes 1–4 get a fee here; any other index keeps its serialized value.
        switch (镶嵌索引)
        {
            case 1: 开孔费用 = 5000; break;
            case 2: 开孔费用 = 15000; break;
            case 3: 开孔费用 = 35000; break;
            case 4: 开孔费用 = 70000; break;
            default: break;
        }
    }
    
    public void 删掉材料()
    {
        // With no equipment, only the local display is cleared: nothing goes back to 锻造包, nothing
        // is written to the equipment and nothing is saved.
        if (锻造台 == null || 锻造台.置入装备 == null)
        {
            材料 = null;
            图标.gameObject.SetActive(false);
            背景颜色.gameObject.SetActive(false);
            return;
        }
        镶嵌材料 oldMaterial = null;
        switch (镶嵌索引)
        {
            case 1: oldMaterial = 锻造台.置入装备.镶嵌宝石1; break;
            case 2: oldMaterial = 锻造台.置入装备.镶嵌宝石2; break;
            case 3: oldMaterial = 锻造台.置入装备.镶嵌宝石3; break;
            case 4: oldMaterial = 锻造台.置入装备.镶嵌宝石4; break;
            case 5: oldMaterial = 锻造台.置入装备.镶嵌宝石5; break;
            case 6: oldMaterial = 锻造台.置入装备.镶嵌宝石6; break;
            case 7: oldMaterial = 锻造台.置入装备.镶嵌宝石7; break;
        }
        
        // Equals(null) catches a destroyed Unity object whose C# reference is still non-null, so
        // only a live gem is handed back to 锻造包.
        if (oldMaterial != null && oldMaterial.gameObject != null && !oldMaterial.gameObject.Equals(null) && 锻造包 != null)
        {
            锻造包.存放锻造材料(oldMaterial.gameObject);
        }
        
        // The slot is cleared only after the gem has been stored, so the object stored is the one
        // read above.
        switch (镶嵌索引)
        {
            case 1: 锻造台.置入装备.镶嵌宝石1 = null; break;
            case 2: 锻造台.置入装备.镶嵌宝石2 = null; break;
            case 3: 锻造台.置入装备.镶嵌宝石3 = null; break;
            case 4: 锻造台.置入装备.镶嵌宝石4 = null; break;
            case 5: 锻造台.置入装备.镶嵌宝石5 = null; break;
            case 6: 锻造台.置入装备.镶嵌宝石6 = null; break;
            case 7: 锻造台.置入装备.镶嵌宝石7 = null; break;
        }
        
        材料 = null;
        if (图标 != null && 图标.gameObject != null)
        {
            图标.gameObject.SetActive(false);
        }
        if (背景颜色 != null && 背景颜色.gameObject != null)
        {
            背景颜色.gameObject.SetActive(false);
        }
        
        刷新镶嵌();
        if (锻造台.置入装备 != null)
        {
            锻造台.置入装备.标记镶嵌属性需要更新();
            锻造台.置入装备.刷新镶嵌属性();
        }

        if (层级.Instance?.存档 != null)
        {
            层级.Instance.存档.保存游戏();
        }
    }
    
    public void click_图标()
    {
        // Acts only while the opening prompt is visible, which 刷新镶嵌 shows only for an unlocked,
        // empty, unopened slot.
        if (锻造台?.置入装备 == null || !开孔.activeSelf) return;

        // If the balance is too low, only the error sound plays; the slot is still refreshed and
        // the game still saved.
        if (GamePlay.Instance.检查钻石余额(开孔费用))
        {
            GamePlay.Instance.减少钻石(开孔费用);
            声音.Instance.播放SE(声音.Instance.拾取音效);
            switch (镶嵌索引)
            {
                case 1: 锻造台.置入装备.开孔1 = true; break;
                case 2: 锻造台.置入装备.开孔2 = true; break;
                case 3: 锻造台.置入装备.开孔3 = true; break;
                case 4: 锻造台.置入装备.开孔4 = true; break;
                case 5: 锻造台.置入装备.开孔5 = true; break;
                case 6: 锻造台.置入装备.开孔6 = true; break;
                case 7: 锻造台.置入装备.开孔7 = true; break;
            }
            标记需要刷新();
        }
        else
        {
            声音.Instance.播放SE(声音.Instance.错误UI);
        }
        刷新镶嵌();
        层级.Instance.存档.保存游戏();
    }
    
    public void 刷新镶嵌()
    {
        自动绑定锻造台();

        // Returns early only when quality, live gem and opening flag all match the cache, the
        // cached gem is not destroyed, and 材料 still equals the slot's gem. For example, quality
        // rising from 3 to 5 at index 4 fails the first test, so the slot is redrawn unlocked.
        if (!需要刷新UI && 锻造台?.置入装备 != null)
        {
            int 当前品质_cache = 锻造台.置入装备.品质;
            镶嵌材料 当前材料_cache = 获取当前镶嵌材料();
            bool 当前开孔状态_cache = 获取当前开孔状态();

            bool 材料已销毁 = 上次材料引用 != null && (上次材料引用.gameObject == null || 上次材料引用.Equals(null));
            bool 材料已改变 = 当前材料_cache != 材料;

            if (当前品质_cache == 上次装备品质 &&
                当前材料_cache == 上次材料引用 &&
                当前开孔状态_cache == 上次开孔状态 &&
                !材料已销毁 &&
                !材料已改变)
            {
                return;
            }
        }

        bool 需要锁 = false;
        bool 允许放 = false;
        bool 显示图标 = false;
        bool 显示开孔 = false;
        bool 显示关闭 = false;
        bool 显示颜色项 = false;

        // 材料 is set again only by 显示镶嵌, so a locked slot keeps 材料 null even if the equipment has a
        // gem stored there.
        材料 = null;
        
        if (锻造台.置入装备)
        {
            int item品质 = 锻造台.置入装备.品质;
            // Slot N unlocks at equipment quality N. Quality 3 locks indexes 4–7 and leaves 1–3
            // usable.
            if (item品质 < 镶嵌索引)
            {
                需要锁 = true;
                上次装备品质 = item品质;
                上次材料引用 = 获取当前镶嵌材料();
                上次开孔状态 = 获取当前开孔状态();
            }
            else
            {
                镶嵌材料 当前材料 = 获取当前镶嵌材料();
                bool 是否开孔 = 获取当前开孔状态();
                // A present gem takes priority. An opened empty slot accepts drops, and an
                // unopened one shows the opening prompt.
                if (当前材料)
                {
                    显示镶嵌(当前材料);
                    显示图标 = true;
                    显示颜色项 = true;
                    显示关闭 = true;
                }
                else if (是否开孔)
                {
                    允许放 = true;
                }
                else
                {
                    显示开孔 = true;
                }
                上次装备品质 = item品质;
                上次材料引用 = 获取当前镶嵌材料();
                上次开孔状态 = 获取当前开孔状态();
            }
        }
        else
        {
            // With no equipment, every element is hidden and nothing is cached, so the next
            // refresh also runs in full.
            需要锁 = false;
            显示开孔 = false;
            允许放 = false;
        }

        锁.SetActive(需要锁);
        上次锁状态 = 需要锁;
        允许放入 = 允许放;
        上次允许放入状态 = 允许放;
        图标.gameObject.SetActive(显示图标);
        上次图标显示状态 = 显示图标;
        开孔.gameObject.SetActive(显示开孔);
        上次开孔显示状态 = 显示开孔;
        关闭.SetActive(显示关闭);
        上次关闭显示状态 = 显示关闭;
        颜色项.gameObject.SetActive(显示颜色项);
        上次颜色项显示状态 = 显示颜色项;
        if (背景颜色 != null)
        {
            背景颜色.gameObject.SetActive(显示图标);
        }
        刷新强化按钮显示();
        需要刷新UI = false;
    }
    
    镶嵌材料 获取当前镶嵌材料()
    {
        // Returns null for no equipment, an index outside 1–7, or a gem Unity has destroyed, so
        // callers treat all three as an empty slot.
        if (锻造台?.置入装备 == null) return null;

        镶嵌材料 cached;
        switch (镶嵌索引)
        {
            case 1: cached = 锻造台.置入装备.镶嵌宝石1; break;
            case 2: cached = 锻造台.置入装备.镶嵌宝石2; break;
            case 3: cached = 锻造台.置入装备.镶嵌宝石3; break;
            case 4: cached = 锻造台.置入装备.镶嵌宝石4; break;
            case 5: cached = 锻造台.置入装备.镶嵌宝石5; break;
            case 6: cached = 锻造台.置入装备.镶嵌宝石6; break;
            case 7: cached = 锻造台.置入装备.镶嵌宝石7; break;
            default: return null;
        }

        if (cached == null) return null;

        if (cached.gameObject == null || cached.Equals(null))
        {
            return null;
        }

        return cached;
    }
    
    bool 获取当前开孔状态()
    {
        if (锻造台?.置入装备 == null) return false;
        switch (镶嵌索引)
        {
            case 1: return 锻造台.置入装备.开孔1;
            case 2: return 锻造台.置入装备.开孔2;
            case 3: return 锻造台.置入装备.开孔3;
            case 4: return 锻造台.置入装备.开孔4;
            case 5: return 锻造台.置入装备.开孔5;
            case 6: return 锻造台.置入装备.开孔6;
            case 7: return 锻造台.置入装备.开孔7;
            default: return false;
        }
    }
    
    public void 标记需要刷新()
    {
        需要刷新UI = true;
        // Clearing the cached gem and quality keeps the next 刷新镶嵌 from matching the cache.
        上次材料引用 = null;
        上次装备品质 = -1;
    }
    
    public void 显示镶嵌(镶嵌材料 xq)
    {
        if (xq == null || xq.Equals(null) || xq.gameObject == null) return;
        if (锻造台?.置入装备 != null)
        {
            // A gem other than the one stored in this slot is ignored. With no equipment in place,
            // any gem passed in is shown.
            bool 匹配 = false;
            switch (镶嵌索引)
            {
                case 1: 匹配 = 锻造台.置入装备.镶嵌宝石1 == xq; break;
                case 2: 匹配 = 锻造台.置入装备.镶嵌宝石2 == xq; break;
                case 3: 匹配 = 锻造台.置入装备.镶嵌宝石3 == xq; break;
                case 4: 匹配 = 锻造台.置入装备.镶嵌宝石4 == xq; break;
                case 5: 匹配 = 锻造台.置入装备.镶嵌宝石5 == xq; break;
                case 6: 匹配 = 锻造台.置入装备.镶嵌宝石6 == xq; break;
                case 7: 匹配 = 锻造台.置入装备.镶嵌宝石7 == xq; break;
            }
            if (!匹配) return;
        }
        材料 = xq;
        背景颜色.gameObject.SetActive(true);
        // The background colour follows the gem's quality.
        背景颜色.color = 锻造提示工具.获取品质背景颜色(xq.品质);
        图标.gameObject.SetActive(true);
        关闭.SetActive(true);
        图标.sprite = xq.图标;
    }
    
    public void click_删掉()
    {
        声音.Instance.播放UI按钮();
        删掉材料();
    }
    
    public 镶嵌材料 获取当前材料引用()
    {
        return 获取当前镶嵌材料();
    }
    
    public void click_强化()
    {
        if (锻造台 == null) return;
        镶嵌材料 材料 = 获取当前镶嵌材料();
        // The upgrade panel opens only for gem quality 7 through 19, the same range 刷新强化按钮显示 uses
        // to show the button.
        if (材料 == null || 材料.品质 < 7 || 材料.品质 >= 20) return;

        声音.Instance?.播放UI按钮();
        锻造台.打开升级宝石面板(this);
    }
    
    void Update()
    {
        // Right-clicking while the pointer is over the slot removes the gem, but only when
        // equipment is present and a gem is currently displayed.
        if (当前进入 && Input.GetKeyDown(KeyCode.Mouse1))
        {
            if (锻造台?.置入装备 == null || 材料 == null) return;

            声音.Instance.播放UI按钮();
            删掉材料();
        }
    }
    
    public void 鼠标进入()
    {
        当前进入 = true;
        // While a drag image is active, hovering registers this slot as the drop target and shows
        // no tooltip.
        if (锻造包 != null && 锻造包.拖拽图片 != null && 锻造包.拖拽图片.activeSelf)
        {
            锻造包.鼠标落点项 = gameObject;
            return;
        }

        锻造提示工具.显示锻造格子提示(材料 != null ? 材料.GetComponent<Goodsbase>() : null);
    }
    
    public void 鼠标离开()
    {
        当前进入 = false;
        // Clearing the drop target here keeps a later drop from landing on a slot the pointer has
        // already left.
        if (锻造包 != null)
        {
            锻造包.鼠标落点项 = null;
        }
        层级.Instance.物品提示.gameObject.SetActive(false);

        if (锻造材料提示框.instance != null)
        {
            锻造材料提示框.instance.gameObject.SetActive(false);
        }
    }
    
    void 刷新强化按钮显示()
    {
        初始化强化按钮();
        if (强化按钮 == null) return;

        镶嵌材料 mat = 获取当前镶嵌材料();
        bool 可显示 = mat != null && mat.品质 >= 7 && mat.品质 < 20 && 锻造台?.置入装备 != null;
        强化按钮.SetActive(可显示);
    }
}
