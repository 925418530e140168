/*
 * Keeps one 套装效果 component per equipment set under this GameObject, counts how many of the owner's
 * equipped pieces belong to each set, and turns those counts into rich-text set descriptions. The
 * set fields are filled on demand by 自动绑定套装引用, which reuses a component already in the hierarchy
 * or creates a child GameObject named after the set. 统计套装, 获取完整描述, 获取套装件数 and 获取套装描述 run that
 * binding first, so callers need no setup. 统计套装 zeroes every counter and then adds one per
 * occupied slot of 主人 through 检测单个状态. The 套装件数 values left on the set components are the shared
 * state that the count and description methods read afterwards.
 */
using UnityEngine;

public class 套装层 : MonoBehaviour
{
    
    /// <summary>
    /// Character whose five equipment slots are read by 统计套装; when it is null or destroyed, a tally
    /// only zeroes the counters.
    /// </summary>
    public character 主人;

    
    /// <summary>
    /// Each set field below may be assigned in the inspector; any left null is found or created on
    /// first use by 自动绑定套装引用, under a child node named like the field.
    /// </summary>
    public 纵火者 纵火者;

    
    public 倒吊人 倒吊人;

    
    public 蛮王 蛮王;

    
    public 门之钥 门之钥;

    
    public 魔术师 魔术师;

    
    /// <summary>
    /// From here on the component types carry the 套装 suffix, but the field and the child node name
    /// passed to 获取或创建套装组件 are the bare name, so 雪王 lives on a node called 雪王.
    /// </summary>
    public 雪王套装 雪王;

    
    public 龙王套装 龙王;

    
    public 小丑套装 小丑;

    
    public 星辰祭司套装 星辰祭司;

    
    public 农夫套装 农夫;

    
    public 亡灵之主套装 亡灵之主;

    
    public 符卡套装 符卡;

    
    public 血族亲王套装 血族亲王;

    
    public 剑圣套装 剑圣;

    
    public 黑童话套装 黑童话;

    
    public 酒仙套装 酒仙;

    
    public 邪教徒套装 邪教徒;

    
    public 欺诈者套装 欺诈者;

    
    public 执政官套装 执政官;

    
    public 恶魔套装 恶魔;

    
    public 法老套装 法老;

    
    public 圣骑士套装 圣骑士;

    
    public 吸血鬼套装 吸血鬼;

    
    public 月亮套装 月亮;

    
    public 愚者套装 愚者;

    
    public 猎魔人套装 猎魔人;

    
    public 探险者套装 探险者;

    
    public 黑山羊套装 黑山羊;

    
    public 元素博士套装 元素博士;

    
    public 大圣套装 大圣;

    
    public 炼丹师套装 炼丹师;

    
    public 战神套装 战神;

    
    public 冰霜巨人套装 冰霜巨人;

    
    /// <summary>
    /// Last set field; it must be listed alongside the others in 自动绑定套装引用, 获取套装件数, 检测单个状态 and
    /// 获取新套装效果 so that it is bound, counted and described.
    /// </summary>
    public 毒师套装 毒师;

    
    /// <summary>
    /// Returns the component of type T for one set, searching, then reusing a named child, then
    /// creating one, so repeated calls never add a second component of the same type.
    /// </summary>
    private T 获取或创建套装组件<T>(string 节点名) where T : 套装效果
    {
        // The search includes inactive objects and this GameObject itself, and returns the first
        // match anywhere in the hierarchy, which need not sit under 节点名.
        T t = base.GetComponentInChildren<T>(true);
        if (t != null)
        {
            return t;
        }
        // With a plain name and no slash, Transform.Find looks only at direct children of this
        // object.
        Transform transform = base.transform.Find(节点名);
        if (transform == null)
        {
            GameObject gameObject = new GameObject(节点名);
            // Passing false keeps the new node's local position, rotation and scale at their
            // defaults relative to this object.
            gameObject.transform.SetParent(base.transform, false);
            transform = gameObject.transform;
        }
        // Reached when a node with the name exists but the hierarchy search found no T; the
        // component is added to that existing node instead of creating a second node.
        t = transform.GetComponent<T>();
        if (t == null)
        {
            t = transform.gameObject.AddComponent<T>();
        }
        return t;
    }

    
    /// <summary>
    /// Fills every set field that is still null, leaving inspector-assigned references untouched;
    /// it is idempotent, so the repeated calls from the public methods only do work the first time
    /// or after a component is destroyed.
    /// </summary>
    private void 自动绑定套装引用()
    {
        // Unity's equality treats a destroyed component as null, so a destroyed set component is
        // rebound here to another instance or to a freshly created one.
        if (this.纵火者 == null)
        {
            this.纵火者 = this.获取或创建套装组件<纵火者>("纵火者");
        }
        if (this.倒吊人 == null)
        {
            this.倒吊人 = this.获取或创建套装组件<倒吊人>("倒吊人");
        }
        if (this.蛮王 == null)
        {
            this.蛮王 = this.获取或创建套装组件<蛮王>("蛮王");
        }
        if (this.门之钥 == null)
        {
            this.门之钥 = this.获取或创建套装组件<门之钥>("门之钥");
        }
        if (this.魔术师 == null)
        {
            this.魔术师 = this.获取或创建套装组件<魔术师>("魔术师");
        }
        if (雪王 == null)
        {
            雪王 = this.获取或创建套装组件<雪王套装>("雪王");
        }
        if (龙王 == null)
        {
            龙王 = this.获取或创建套装组件<龙王套装>("龙王");
        }
        if (小丑 == null)
        {
            小丑 = this.获取或创建套装组件<小丑套装>("小丑");
        }
        if (星辰祭司 == null)
        {
            星辰祭司 = this.获取或创建套装组件<星辰祭司套装>("星辰祭司");
        }
        if (农夫 == null)
        {
            农夫 = this.获取或创建套装组件<农夫套装>("农夫");
        }
        if (亡灵之主 == null)
        {
            亡灵之主 = this.获取或创建套装组件<亡灵之主套装>("亡灵之主");
        }
        if (符卡 == null)
        {
            符卡 = this.获取或创建套装组件<符卡套装>("符卡");
        }
        if (血族亲王 == null)
        {
            血族亲王 = this.获取或创建套装组件<血族亲王套装>("血族亲王");
        }
        if (剑圣 == null)
        {
            剑圣 = this.获取或创建套装组件<剑圣套装>("剑圣");
        }
        if (黑童话 == null)
        {
            黑童话 = this.获取或创建套装组件<黑童话套装>("黑童话");
        }
        if (酒仙 == null)
        {
            酒仙 = this.获取或创建套装组件<酒仙套装>("酒仙");
        }
        if (邪教徒 == null)
        {
            邪教徒 = this.获取或创建套装组件<邪教徒套装>("邪教徒");
        }
        if (欺诈者 == null)
        {
            欺诈者 = this.获取或创建套装组件<欺诈者套装>("欺诈者");
        }
        if (执政官 == null)
        {
            执政官 = this.获取或创建套装组件<执政官套装>("执政官");
        }
        if (恶魔 == null)
        {
            恶魔 = this.获取或创建套装组件<恶魔套装>("恶魔");
        }
        if (法老 == null)
        {
            法老 = this.获取或创建套装组件<法老套装>("法老");
        }
        if (圣骑士 == null)
        {
            圣骑士 = this.获取或创建套装组件<圣骑士套装>("圣骑士");
        }
        if (吸血鬼 == null)
        {
            吸血鬼 = this.获取或创建套装组件<吸血鬼套装>("吸血鬼");
        }
        if (月亮 == null)
        {
            月亮 = this.获取或创建套装组件<月亮套装>("月亮");
        }
        if (愚者 == null)
        {
            愚者 = this.获取或创建套装组件<愚者套装>("愚者");
        }
        if (猎魔人 == null)
        {
            猎魔人 = this.获取或创建套装组件<猎魔人套装>("猎魔人");
        }
        if (探险者 == null)
        {
            探险者 = this.获取或创建套装组件<探险者套装>("探险者");
        }
        if (黑山羊 == null)
        {
            黑山羊 = this.获取或创建套装组件<黑山羊套装>("黑山羊");
        }
        if (元素博士 == null)
        {
            元素博士 = this.获取或创建套装组件<元素博士套装>("元素博士");
        }
        if (大圣 == null)
        {
            大圣 = this.获取或创建套装组件<大圣套装>("大圣");
        }
        if (炼丹师 == null)
        {
            炼丹师 = this.获取或创建套装组件<炼丹师套装>("炼丹师");
        }
        if (战神 == null)
        {
            战神 = this.获取或创建套装组件<战神套装>("战神");
        }
        if (冰霜巨人 == null)
        {
            冰霜巨人 = this.获取或创建套装组件<冰霜巨人套装>("冰霜巨人");
        }
        if (毒师 == null)
        {
            毒师 = this.获取或创建套装组件<毒师套装>("毒师");
        }
    }

    
    /// <summary>
    /// Recomputes the piece count of every set from the owner's current equipment; afterwards
    /// 获取套装件数 and the description builders read the new counts.
    /// </summary>
    public void 统计套装()
    {
        // Binding must come first because 检测单个状态 silently skips any set whose field is still null,
        // which would leave that set at zero.
        this.自动绑定套装引用();
        // Counters are zeroed before tallying; without this, each call would add on top of the
        // last, e.g. two pieces counted twice would read 4.
        this.取消全部套装统计();
        // Unity's bool conversion is false for a null or destroyed owner, in which case every set
        // simply stays at zero.
        if (主人)
        {
            // Each occupied slot adds one to its set, so one set can reach at most 5; e.g. helmet,
            // clothes and shoes of one set with trousers and gloves of another give counts 3 and
            // 2.
            if (主人.头盔)
            {
                this.检测单个状态(主人.头盔);
            }
            if (主人.衣服)
            {
                this.检测单个状态(主人.衣服);
            }
            if (主人.裤子)
            {
                this.检测单个状态(主人.裤子);
            }
            if (主人.鞋子)
            {
                this.检测单个状态(主人.鞋子);
            }
            if (主人.手套)
            {
                this.检测单个状态(主人.手套);
            }
        }
    }

    
    /// <summary>
    /// Zeroes 套装件数 on every 套装效果 found under this object, not only on those held in the fields, so
    /// stray or duplicate set components are reset as well.
    /// </summary>
    public void 取消全部套装统计()
    {
        
        // The true argument includes components on inactive child objects, which would otherwise
        // keep stale counts.
        套装效果[] componentsInChildren = base.GetComponentsInChildren<套装效果>(true);
        foreach (套装效果 套装效果 in componentsInChildren)
        {
            套装效果.套装件数 = 0;
        }
    }

    
    /// <summary>
    /// Builds the full tooltip text for one set: the main description followed by its 3-, 4- and
    /// 5-piece lines, each marked reached or not from a fresh tally.
    /// </summary>
    public string 获取完整描述(EquipBase.装备套装 t)
    {
        this.自动绑定套装引用();
        // Recounting here makes the thresholds reflect the equipment at the moment of the call
        // rather than the last explicit tally.
        this.统计套装();
        // A set not handled by 获取新套装效果 yields null, and the assembly below then returns an empty
        // string.
        套装效果 套装效果 = this.获取新套装效果(t);
        int 件数 = this.获取套装件数(t);
        return 套装层.组装套装完整描述(套装效果, 件数);
    }

    
    /// <summary>
    /// Formats one threshold line; e.g. 描述 "X", 件数 2, 阈值 3 gives
    /// "\n&lt;color=#969696&gt;X(2/3)&lt;/color&gt;", while 件数 4 with 阈值 3 uses #25FF00 and shows
    /// (4/3), since the count is not capped at the threshold.
    /// </summary>
    private static string 拼接件数行(string 描述, int 件数, int 阈值)
    {
        // The reached color is chosen once the count is at or above the threshold, so a 5-piece
        // tally marks all three lines as reached.
        string str = (件数 >= 阈值) ? "#25FF00" : "#969696";
        return string.Concat(new string[]
        {
            "\n<color=",
            str,
            ">",
            描述,
            "(",
            件数.ToString(),
            "/",
            阈值.ToString(),
            ")</color>"
        });
    }

    
    /// <summary>
    /// Concatenates the optional main description with the three threshold lines; each threshold
    /// line starts with a newline, so the result begins with one when 主描述 is empty.
    /// </summary>
    private static string 组装套装完整描述(套装效果 套, int 件数)
    {
        // Covers sets unknown to 获取新套装效果.
        if (套 == null)
        {
            return "";
        }
        // The component regenerates its description strings first, so the text read below is
        // current.
        套.刷新描述();
        // The main description is wrapped in a white color tag only when it has content; an empty
        // or null one contributes nothing.
        string str = string.IsNullOrEmpty(套.主描述) ? "" : ("<color=#FFFFFF>" + 套.主描述 + "</color>");
        // Thresholds are fixed at 3, 4 and 5; e.g. with 件数 3 the three-piece line is marked
        // reached and the others read (3/4) and (3/5) in the unreached color.
        return str + 套装层.拼接件数行(套.三件描述, 件数, 3) + 套装层.拼接件数行(套.四件描述, 件数, 4) + 套装层.拼接件数行(套.五件描述, 件数, 5);
    }

    
    /// <summary>
    /// Returns the count left by the last tally for one set; it does not recount, so the value is
    /// stale unless 统计套装 ran after the last equipment change.
    /// </summary>
    public int 获取套装件数(EquipBase.装备套装 t)
    {
        this.自动绑定套装引用();
        // Every case returns 0 when its component is missing, so an unbound set reads the same as
        // an unequipped one.
        switch (t)
        {
            case EquipBase.装备套装.纵火者:
                {
                    int result;
                    if (this.纵火者 != null)
                    {
                        result = this.纵火者.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.倒吊人:
                {
                    int result;
                    if (this.倒吊人 != null)
                    {
                        result = this.倒吊人.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.蛮王:
                {
                    int result;
                    if (this.蛮王 != null)
                    {
                        result = this.蛮王.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.魔术师:
                {
                    int result;
                    if (this.魔术师 != null)
                    {
                        result = this.魔术师.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.门之钥:
                {
                    int result;
                    if (this.门之钥 != null)
                    {
                        result = this.门之钥.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.雪王:
                {
                    int result;
                    if (雪王 != null)
                    {
                        result = 雪王.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.龙王:
                {
                    int result;
                    if (龙王 != null)
                    {
                        result = 龙王.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.小丑:
                {
                    int result;
                    if (小丑 != null)
                    {
                        result = 小丑.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.星辰祭司:
                {
                    int result;
                    if (星辰祭司 != null)
                    {
                        result = 星辰祭司.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.农夫:
                {
                    int result;
                    if (农夫 != null)
                    {
                        result = 农夫.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.亡灵之主:
                {
                    int result;
                    if (亡灵之主 != null)
                    {
                        result = 亡灵之主.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.符卡:
                {
                    int result;
                    if (符卡 != null)
                    {
                        result = 符卡.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.血族亲王:
                {
                    int result;
                    if (血族亲王 != null)
                    {
                        result = 血族亲王.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.剑圣:
                {
                    int result;
                    if (剑圣 != null)
                    {
                        result = 剑圣.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.黑童话:
                {
                    int result;
                    if (黑童话 != null)
                    {
                        result = 黑童话.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.酒仙:
                {
                    int result;
                    if (酒仙 != null)
                    {
                        result = 酒仙.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.邪教徒:
                {
                    int result;
                    if (邪教徒 != null)
                    {
                        result = 邪教徒.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.欺诈者:
                {
                    int result;
                    if (欺诈者 != null)
                    {
                        result = 欺诈者.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.执政官:
                {
                    int result;
                    if (执政官 != null)
                    {
                        result = 执政官.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.恶魔:
                {
                    int result;
                    if (恶魔 != null)
                    {
                        result = 恶魔.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.法老:
                {
                    int result;
                    if (法老 != null)
                    {
                        result = 法老.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.圣骑士:
                {
                    int result;
                    if (圣骑士 != null)
                    {
                        result = 圣骑士.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.吸血鬼:
                {
                    int result;
                    if (吸血鬼 != null)
                    {
                        result = 吸血鬼.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.月亮:
                {
                    int result;
                    if (月亮 != null)
                    {
                        result = 月亮.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.愚者:
                {
                    int result;
                    if (愚者 != null)
                    {
                        result = 愚者.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.猎魔人:
                {
                    int result;
                    if (猎魔人 != null)
                    {
                        result = 猎魔人.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.探险者:
                {
                    int result;
                    if (探险者 != null)
                    {
                        result = 探险者.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.黑山羊:
                {
                    int result;
                    if (黑山羊 != null)
                    {
                        result = 黑山羊.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.元素博士:
                {
                    int result;
                    if (元素博士 != null)
                    {
                        result = 元素博士.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.大圣:
                {
                    int result;
                    if (大圣 != null)
                    {
                        result = 大圣.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.炼丹师:
                {
                    int result;
                    if (炼丹师 != null)
                    {
                        result = 炼丹师.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.战神:
                {
                    int result;
                    if (战神 != null)
                    {
                        result = 战神.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.冰霜巨人:
                {
                    int result;
                    if (冰霜巨人 != null)
                    {
                        result = 冰霜巨人.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            case EquipBase.装备套装.毒师:
                {
                    int result;
                    if (毒师 != null)
                    {
                        result = 毒师.套装件数;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            // Any set value without a case here counts as 0.
            default:
                return 0;
        }
    }

    
    /// <summary>
    /// Returns one of the five description strings of a set, selected by 描述类型; unmatched sets or
    /// description types end at the final empty-string return.
    /// </summary>
    public string 获取套装描述(EquipBase.装备套装 t, 套装层.描述类型 描述类型)
    {
        this.自动绑定套装引用();
        switch (t)
        {
            // These cases read the strings stored on the component as they are, without calling
            // 刷新描述 first.
            case EquipBase.装备套装.纵火者:
                if (描述类型 == 套装层.描述类型.小描述)
                {
                    return this.纵火者.套装描述;
                }
                if (描述类型 == 套装层.描述类型.主描述)
                {
                    return this.纵火者.主描述;
                }
                if (描述类型 == 套装层.描述类型.三套描述)
                {
                    return this.纵火者.三件描述;
                }
                if (描述类型 == 套装层.描述类型.四套描述)
                {
                    return this.纵火者.四件描述;
                }
                if (描述类型 == 套装层.描述类型.五套描述)
                {
                    return this.纵火者.五件描述;
                }
                // Only reached when 描述类型 matches none of the five values; control then falls to
                // the empty-string return at the end.
                break;
            case EquipBase.装备套装.倒吊人:
                if (描述类型 == 套装层.描述类型.小描述)
                {
                    return this.倒吊人.套装描述;
                }
                if (描述类型 == 套装层.描述类型.主描述)
                {
                    return this.倒吊人.主描述;
                }
                if (描述类型 == 套装层.描述类型.三套描述)
                {
                    return this.倒吊人.三件描述;
                }
                if (描述类型 == 套装层.描述类型.四套描述)
                {
                    return this.倒吊人.四件描述;
                }
                if (描述类型 == 套装层.描述类型.五套描述)
                {
                    return this.倒吊人.五件描述;
                }
                break;
            case EquipBase.装备套装.蛮王:
                if (描述类型 == 套装层.描述类型.小描述)
                {
                    return this.蛮王.套装描述;
                }
                if (描述类型 == 套装层.描述类型.主描述)
                {
                    return this.蛮王.主描述;
                }
                if (描述类型 == 套装层.描述类型.三套描述)
                {
                    return this.蛮王.三件描述;
                }
                if (描述类型 == 套装层.描述类型.四套描述)
                {
                    return this.蛮王.四件描述;
                }
                if (描述类型 == 套装层.描述类型.五套描述)
                {
                    return this.蛮王.五件描述;
                }
                break;
            case EquipBase.装备套装.魔术师:
                if (描述类型 == 套装层.描述类型.小描述)
                {
                    return this.魔术师.套装描述;
                }
                if (描述类型 == 套装层.描述类型.主描述)
                {
                    return this.魔术师.主描述;
                }
                if (描述类型 == 套装层.描述类型.三套描述)
                {
                    return this.魔术师.三件描述;
                }
                if (描述类型 == 套装层.描述类型.四套描述)
                {
                    return this.魔术师.四件描述;
                }
                if (描述类型 == 套装层.描述类型.五套描述)
                {
                    return this.魔术师.五件描述;
                }
                break;
            case EquipBase.装备套装.门之钥:
                if (描述类型 == 套装层.描述类型.小描述)
                {
                    return this.门之钥.套装描述;
                }
                if (描述类型 == 套装层.描述类型.主描述)
                {
                    return this.门之钥.主描述;
                }
                if (描述类型 == 套装层.描述类型.三套描述)
                {
                    return this.门之钥.三件描述;
                }
                if (描述类型 == 套装层.描述类型.四套描述)
                {
                    return this.门之钥.四件描述;
                }
                if (描述类型 == 套装层.描述类型.五套描述)
                {
                    return this.门之钥.五件描述;
                }
                break;
            case EquipBase.装备套装.雪王:
                if (描述类型 == 套装层.描述类型.小描述)
                {
                    return 雪王.套装描述;
                }
                if (描述类型 == 套装层.描述类型.主描述)
                {
                    return 雪王.主描述;
                }
                if (描述类型 == 套装层.描述类型.三套描述)
                {
                    return 雪王.三件描述;
                }
                if (描述类型 == 套装层.描述类型.四套描述)
                {
                    return 雪王.四件描述;
                }
                if (描述类型 == 套装层.描述类型.五套描述)
                {
                    return 雪王.五件描述;
                }
                break;
            case EquipBase.装备套装.龙王:
                if (描述类型 == 套装层.描述类型.小描述)
                {
                    return 龙王.套装描述;
                }
                if (描述类型 == 套装层.描述类型.主描述)
                {
                    return 龙王.主描述;
                }
                if (描述类型 == 套装层.描述类型.三套描述)
                {
                    return 龙王.三件描述;
                }
                if (描述类型 == 套装层.描述类型.四套描述)
                {
                    return 龙王.四件描述;
                }
                if (描述类型 == 套装层.描述类型.五套描述)
                {
                    return 龙王.五件描述;
                }
                break;
            // This case checks for a missing component and regenerates the strings with 刷新描述
            // before choosing one.
            case EquipBase.装备套装.小丑:
                {
                    if (小丑 == null)
                    {
                        return "";
                    }
                    小丑.刷新描述();
                    if (描述类型 == 套装层.描述类型.小描述)
                    {
                        return 小丑.套装描述;
                    }
                    if (描述类型 == 套装层.描述类型.主描述)
                    {
                        return 小丑.主描述;
                    }
                    if (描述类型 == 套装层.描述类型.三套描述)
                    {
                        return 小丑.三件描述;
                    }
                    if (描述类型 == 套装层.描述类型.四套描述)
                    {
                        return 小丑.四件描述;
                    }
                    if (描述类型 == 套装层.描述类型.五套描述)
                    {
                        return 小丑.五件描述;
                    }
                    break;
                }
            // All these sets share one path: the component is looked up through 获取新套装效果,
            // refreshed, and the requested string returned, so adding a set only needs a label
            // here and a case in that lookup.
            case EquipBase.装备套装.酒仙:
            case EquipBase.装备套装.执政官:
            case EquipBase.装备套装.吸血鬼:
            case EquipBase.装备套装.欺诈者:
            case EquipBase.装备套装.月亮:
            case EquipBase.装备套装.法老:
            case EquipBase.装备套装.愚者:
            case EquipBase.装备套装.恶魔:
            case EquipBase.装备套装.猎魔人:
            case EquipBase.装备套装.邪教徒:
            case EquipBase.装备套装.圣骑士:
            case EquipBase.装备套装.星辰祭司:
            case EquipBase.装备套装.亡灵之主:
            case EquipBase.装备套装.符卡:
            case EquipBase.装备套装.血族亲王:
            case EquipBase.装备套装.剑圣:
            case EquipBase.装备套装.黑童话:
            case EquipBase.装备套装.农夫:
            case EquipBase.装备套装.探险者:
            case EquipBase.装备套装.黑山羊:
            case EquipBase.装备套装.元素博士:
            case EquipBase.装备套装.大圣:
            case EquipBase.装备套装.炼丹师:
            case EquipBase.装备套装.战神:
            case EquipBase.装备套装.冰霜巨人:
            case EquipBase.装备套装.毒师:
                {
                    套装效果 套装效果 = this.获取新套装效果(t);
                    // A null lookup yields an empty string rather than an exception.
                    if (套装效果 == null)
                    {
                        return "";
                    }
                    套装效果.刷新描述();
                    if (描述类型 == 套装层.描述类型.小描述)
                    {
                        return 套装效果.套装描述;
                    }
                    if (描述类型 == 套装层.描述类型.主描述)
                    {
                        return 套装效果.主描述;
                    }
                    if (描述类型 == 套装层.描述类型.三套描述)
                    {
                        return 套装效果.三件描述;
                    }
                    if (描述类型 == 套装层.描述类型.四套描述)
                    {
                        return 套装效果.四件描述;
                    }
                    if (描述类型 == 套装层.描述类型.五套描述)
                    {
                        return 套装效果.五件描述;
                    }
                    break;
                }
            default:
                break;
        }
        // Shared fallback for any set or description type not matched above.
        return "";
    }

    
    /// <summary>
    /// Adds one to the counter of the set that zb belongs to; zb must not be null, and the fields
    /// must already be bound, since a null field makes the piece count for nothing.
    /// </summary>
    public void 检测单个状态(EquipBase zb)
    {
        // There is no default case, so a set value without a label here is never counted and its
        // thresholds can never be reached.
        switch (zb.套装)
        {
            case EquipBase.装备套装.纵火者:
                if (this.纵火者 != null)
                {
                    this.纵火者.套装件数++;
                }
                break;
            case EquipBase.装备套装.倒吊人:
                if (this.倒吊人 != null)
                {
                    this.倒吊人.套装件数++;
                }
                break;
            case EquipBase.装备套装.蛮王:
                if (this.蛮王 != null)
                {
                    this.蛮王.套装件数++;
                }
                break;
            case EquipBase.装备套装.魔术师:
                if (this.魔术师 != null)
                {
                    this.魔术师.套装件数++;
                }
                break;
            case EquipBase.装备套装.门之钥:
                if (this.门之钥 != null)
                {
                    this.门之钥.套装件数++;
                }
                break;
            case EquipBase.装备套装.雪王:
                if (雪王 != null)
                {
                    雪王.套装件数++;
                }
                break;
            case EquipBase.装备套装.龙王:
                if (龙王 != null)
                {
                    龙王.套装件数++;
                }
                break;
            case EquipBase.装备套装.小丑:
                if (小丑 != null)
                {
                    小丑.套装件数++;
                }
                break;
            case EquipBase.装备套装.星辰祭司:
                if (星辰祭司 != null)
                {
                    星辰祭司.套装件数++;
                }
                break;
            case EquipBase.装备套装.农夫:
                if (农夫 != null)
                {
                    农夫.套装件数++;
                }
                break;
            case EquipBase.装备套装.亡灵之主:
                if (亡灵之主 != null)
                {
                    亡灵之主.套装件数++;
                }
                break;
            case EquipBase.装备套装.符卡:
                if (符卡 != null)
                {
                    符卡.套装件数++;
                }
                break;
            case EquipBase.装备套装.血族亲王:
                if (血族亲王 != null)
                {
                    血族亲王.套装件数++;
                }
                break;
            case EquipBase.装备套装.剑圣:
                if (剑圣 != null)
                {
                    剑圣.套装件数++;
                }
                break;
            case EquipBase.装备套装.黑童话:
                if (黑童话 != null)
                {
                    黑童话.套装件数++;
                }
                break;
            case EquipBase.装备套装.酒仙:
                if (酒仙 != null)
                {
                    酒仙.套装件数++;
                }
                break;
            case EquipBase.装备套装.邪教徒:
                if (邪教徒 != null)
                {
                    邪教徒.套装件数++;
                }
                break;
            case EquipBase.装备套装.欺诈者:
                if (欺诈者 != null)
                {
                    欺诈者.套装件数++;
                }
                break;
            case EquipBase.装备套装.执政官:
                if (执政官 != null)
                {
                    执政官.套装件数++;
                }
                break;
            case EquipBase.装备套装.恶魔:
                if (恶魔 != null)
                {
                    恶魔.套装件数++;
                }
                break;
            case EquipBase.装备套装.法老:
                if (法老 != null)
                {
                    法老.套装件数++;
                }
                break;
            case EquipBase.装备套装.圣骑士:
                if (圣骑士 != null)
                {
                    圣骑士.套装件数++;
                }
                break;
            case EquipBase.装备套装.吸血鬼:
                if (吸血鬼 != null)
                {
                    吸血鬼.套装件数++;
                }
                break;
            case EquipBase.装备套装.月亮:
                if (月亮 != null)
                {
                    月亮.套装件数++;
                }
                break;
            case EquipBase.装备套装.愚者:
                if (愚者 != null)
                {
                    愚者.套装件数++;
                }
                break;
            case EquipBase.装备套装.猎魔人:
                if (猎魔人 != null)
                {
                    猎魔人.套装件数++;
                }
                break;
            case EquipBase.装备套装.探险者:
                if (探险者 != null)
                {
                    探险者.套装件数++;
                }
                break;
            case EquipBase.装备套装.黑山羊:
                if (黑山羊 != null)
                {
                    黑山羊.套装件数++;
                }
                break;
            case EquipBase.装备套装.元素博士:
                if (元素博士 != null)
                {
                    元素博士.套装件数++;
                }
                break;
            case EquipBase.装备套装.大圣:
                if (大圣 != null)
                {
                    大圣.套装件数++;
                }
                break;
            case EquipBase.装备套装.炼丹师:
                if (炼丹师 != null)
                {
                    炼丹师.套装件数++;
                }
                break;
            case EquipBase.装备套装.战神:
                if (战神 != null)
                {
                    战神.套装件数++;
                }
                break;
            case EquipBase.装备套装.冰霜巨人:
                if (冰霜巨人 != null)
                {
                    冰霜巨人.套装件数++;
                }
                break;
            case EquipBase.装备套装.毒师:
                if (毒师 != null)
                {
                    毒师.套装件数++;
                }
                break;
        }
    }

    
    /// <summary>
    /// Maps a set value to its bound component through the base type; it does not bind on its own,
    /// so callers run 自动绑定套装引用 first or may receive null.
    /// </summary>
    private 套装效果 获取新套装效果(EquipBase.装备套装 t)
    {
        switch (t)
        {
            case EquipBase.装备套装.纵火者:
                return this.纵火者;
            case EquipBase.装备套装.倒吊人:
                return this.倒吊人;
            case EquipBase.装备套装.蛮王:
                return this.蛮王;
            case EquipBase.装备套装.魔术师:
                return this.魔术师;
            case EquipBase.装备套装.门之钥:
                return this.门之钥;
            case EquipBase.装备套装.雪王:
                return 雪王;
            case EquipBase.装备套装.龙王:
                return 龙王;
            case EquipBase.装备套装.小丑:
                return 小丑;
            case EquipBase.装备套装.星辰祭司:
                return 星辰祭司;
            case EquipBase.装备套装.农夫:
                return 农夫;
            case EquipBase.装备套装.亡灵之主:
                return 亡灵之主;
            case EquipBase.装备套装.符卡:
                return 符卡;
            case EquipBase.装备套装.血族亲王:
                return 血族亲王;
            case EquipBase.装备套装.剑圣:
                return 剑圣;
            case EquipBase.装备套装.黑童话:
                return 黑童话;
            case EquipBase.装备套装.酒仙:
                return 酒仙;
            case EquipBase.装备套装.邪教徒:
                return 邪教徒;
            case EquipBase.装备套装.欺诈者:
                return 欺诈者;
            case EquipBase.装备套装.执政官:
                return 执政官;
            case EquipBase.装备套装.恶魔:
                return 恶魔;
            case EquipBase.装备套装.法老:
                return 法老;
            case EquipBase.装备套装.圣骑士:
                return 圣骑士;
            case EquipBase.装备套装.吸血鬼:
                return 吸血鬼;
            case EquipBase.装备套装.月亮:
                return 月亮;
            case EquipBase.装备套装.愚者:
                return 愚者;
            case EquipBase.装备套装.猎魔人:
                return 猎魔人;
            case EquipBase.装备套装.探险者:
                return 探险者;
            case EquipBase.装备套装.黑山羊:
                return 黑山羊;
            case EquipBase.装备套装.元素博士:
                return 元素博士;
            case EquipBase.装备套装.大圣:
                return 大圣;
            case EquipBase.装备套装.炼丹师:
                return 炼丹师;
            case EquipBase.装备套装.战神:
                return 战神;
            case EquipBase.装备套装.冰霜巨人:
                return 冰霜巨人;
            case EquipBase.装备套装.毒师:
                return 毒师;
            default:
                // Callers treat this null as no set: 组装套装完整描述 and 获取套装描述 both return an empty
                // string for it.
                return null;
        }
    }

    
    /// <summary>
    /// Selects which string 获取套装描述 returns; note that the names differ from the fields they read.
    /// </summary>
    public enum 描述类型
    {
        
        /// <summary>
        /// Maps to the component's 套装描述 field.
        /// </summary>
        小描述,
        
        /// <summary>
        /// Maps to the component's 主描述 field, the same text 组装套装完整描述 puts at the top.
        /// </summary>
        主描述,
        
        /// <summary>
        /// Maps to 三件描述, the line tied to the threshold of 3 in the full description.
        /// </summary>
        三套描述,
        
        /// <summary>
        /// Maps to 四件描述, the line tied to the threshold of 4.
        /// </summary>
        四套描述,
        
        /// <summary>
        /// Maps to 五件描述, the line tied to the threshold of 5, which all five occupied slots are
        /// needed to reach.
        /// </summary>
        五套描述
    }
}
