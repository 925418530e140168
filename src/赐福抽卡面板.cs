/*
 * Runs a blessing card panel with two jobs: it keeps the auto-renew toggle and renewal price of
 * the player's active blessing in step with GamePlay and the save data, and, only when 启用抽卡模式 is
 * set, it runs a draw loop. A draw starts from a free button gated by a per-save-slot cooldown,
 * stored as UTC ticks in ES3, or from a paid reroll that spends coins; both run 抽卡协程, which rolls
 * a weighted quality, clones a random blessing prefab, scales its value and plays the reveal. The
 * drawn blessing is held in _当前抽到的赐福 until accept hands it to GamePlay or skip destroys it, and
 * _动效进行中 blocks new draws while a reveal runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0618

public class 赐福抽卡面板 : MonoBehaviour
{
    /// <summary>
    /// Member order matters: qualities are cast to int when handed to GamePlay.获得赐福 and cast back
    /// from GamePlay.赐福品质, so reordering would change which quality a stored number means.
    /// </summary>
    public enum 卡牌品质
    {
        普通,
        优质,
        精品,
        传说,
    }

    [Serializable]
    public class 品质配置
    {
        public 卡牌品质 品质;

        [Range(0f, 1f)]
        public float 权重 = 0.5f;

        public float 数值倍率 = 1f;

        public Color 光效颜色 = Color.white;
        public ParticleSystem 粒子特效;
    }

    [Header("模式")]
    [Tooltip("旧版抽卡功能开关。新版商店改为赐福直售，默认关闭。")]
    public bool 启用抽卡模式;

    [Header("赐福列表（与商店UI.赐福表对应）")]
    public List<GameObject> 赐福表;

    [Header("品质配置")]
    public List<品质配置> 品质列表;

    [Header("UI - 主界面")]
    public GameObject 待抽区;

    public GameObject 展示区;

    public Button 免费抽卡按钮;

    public Button 付费重抽按钮;

    public TextMeshProUGUI 冷却文本;

    public TextMeshProUGUI 重抽费用文本;

    public Toggle 自动续费勾;

    public TextMeshProUGUI 自动续费文本;

    public TextMeshProUGUI 续费价格文本;

    [Header("费用（可Inspector调整）")]
    public int 重抽金币费用 = 5000;

    public float 免费冷却秒数 = 1800f;

    [Header("UI - 卡牌展示")]
    public RectTransform 卡牌根节点;

    public Image 卡牌正面Image;

    public Image 卡牌背面Image;

    public Image 品质光效Image;

    public TextMeshProUGUI 卡牌名称文本;

    public TextMeshProUGUI 卡牌描述文本;

    public Button 接受按钮;

    public Button 跳过按钮;

    public TextMeshProUGUI 接受文本;

    public TextMeshProUGUI 跳过文本;

    public GameObject 暗色遮罩;

    [Header("卡牌发光Shader")]
    public Shader 卡牌发光Shader;

    [Header("屏幕震动（赋值Camera）")]
    public Transform 摄像机根节点;

    private 赐福base _当前抽到的赐福;

    private 卡牌品质 _当前品质;

    private float _当前数值倍率;

    private bool _动效进行中;

    /// <summary>
    /// Rest position of the card, captured in Awake; each reveal flies the card down from high on
    /// the screen back to this point.
    /// </summary>
    private Vector2 _卡牌初始位置;

    /// <summary>
    /// One material instance is created in Awake and reused for every reveal; 应用卡牌发光 only rewrites
    /// its properties.
    /// </summary>
    private Material _卡牌发光材质;

    /// <summary>
    /// Awake and OnEnable both call 绑定自动续费事件, and this flag keeps the toggle listener from being
    /// added twice.
    /// </summary>
    private bool _自动续费事件已绑定;
    private TextMeshProUGUI _品质标签文本;

    /// <summary>
    /// The key includes the save slot, so each slot keeps its own free-draw cooldown.
    /// </summary>
    private static string 存档Key_上次抽卡
    {
        get { return "赐福_上次免费抽卡Ticks_槽" + 获取当前存档槽(); }
    }

    private static int 获取当前存档槽()
    {
        // A live 存档 object is preferred; otherwise the slot index saved under "SelectSave" is
        // used, and slot 0 when neither is available or reading throws.
        var cf = UnityEngine.Object.FindFirstObjectByType<存档>();
        if (cf != null) return cf.序号;
        try { if (ES3.KeyExists("SelectSave")) return ES3.Load<int>("SelectSave", 0); }
        catch { }
        return 0;
    }

    private void Awake()
    {
        if (卡牌根节点 != null)
            _卡牌初始位置 = 卡牌根节点.anchoredPosition;
        if (卡牌发光Shader != null)
            _卡牌发光材质 = new Material(卡牌发光Shader);
        初始化品质标签引用();
        禁用动态文本自动本地化覆盖();
        绑定自动续费事件();
    }

    private void 绑定自动续费事件()
    {
        if (_自动续费事件已绑定 || 自动续费勾 == null)
            return;
        _自动续费事件已绑定 = true;
        自动续费勾.onValueChanged.AddListener((bool _) => click_自动续费改变());
    }

    private void OnEnable()
    {
        初始化品质标签引用();
        禁用动态文本自动本地化覆盖();
        绑定自动续费事件();
        if (自动续费勾 != null && GamePlay.Instance != null)
        {
            // SetIsOnWithoutNotify syncs the toggle to the runtime flag without firing
            // click_自动续费改变, so opening the panel does not write or save anything.
            自动续费勾.SetIsOnWithoutNotify(GamePlay.Instance.自动续费赐福);
            if (自动续费文本 != null)
                自动续费文本.text = LocalizationManager.GetTranslation("商店_自动续费赐福");
            刷新当前赐福续费价格();
        }
        // The auto-renew UI above is refreshed even when draw mode is off; only the draw areas are
        // hidden.
        if (!启用抽卡模式)
        {
            if (待抽区 != null) 待抽区.SetActive(false);
            if (展示区 != null) 展示区.SetActive(false);
            return;
        }
        刷新面板状态();
        配置展示文本样式();
    }

    private void OnDisable()
    {
        // Stopping the coroutines can leave a reveal half-done, so the busy flag is cleared here;
        // otherwise the panel would refuse every draw after being reopened.
        _动效进行中 = false;
        StopAllCoroutines();
    }

    private void 刷新当前赐福续费价格()
    {
        if (续费价格文本 == null || GamePlay.Instance == null) return;
        // With no active blessing the price text is blanked; otherwise the price is taken from the
        // active blessing's quality, not from the last drawn card.
        if (GamePlay.Instance.赐福 == GamePlay.全局赐福.无赐福)
        {
            续费价格文本.text = "";
            return;
        }
        int _p = 赐福抽卡面板.获取续费价格((赐福抽卡面板.卡牌品质)GamePlay.Instance.赐福品质);
        续费价格文本.text = 家园系统.家园工具.格式化数字(_p);
    }

    private void Update()
    {
        // The countdown is refreshed every frame only while the waiting area is showing.
        if (启用抽卡模式 && 待抽区 != null && 待抽区.activeSelf)
            刷新冷却倒计时();
    }

    public void click_免费抽卡()
    {
        if (启用抽卡模式 && !_动效进行中 && 免费冷却结束())
        {
            声音.Instance?.播放UI按钮();
            // The timestamp is written before the reveal starts, so the cooldown runs from the
            // moment the button was pressed.
            记录本次免费抽卡时间();
            开始抽卡动效();
        }
    }

    public void click_付费重抽()
    {
        if (!启用抽卡模式 || _动效进行中)
            return;
        // When coins are short the panel shakes and nothing is spent; any card already on show is
        // kept.
        if (!GamePlay.Instance.检查金币余额(重抽金币费用))
        {
            Debug.Log(LocalizationManager.GetTranslation("通用_金币不够"));
            transform.DOShakePosition(0.3f, 8f, 20);
            return;
        }
        GamePlay.Instance.减少金币(重抽金币费用);
        GamePlay.Instance.刷新资源();
        声音.Instance?.播放UI按钮();
        // A reroll throws away the card currently on display before rolling a new one.
        if (_当前抽到的赐福 != null)
        {
            Destroy(_当前抽到的赐福.gameObject);
        }
        _当前抽到的赐福 = null;
        开始抽卡动效();
    }

    public void click_接受赐福()
    {
        if (启用抽卡模式 && !(_当前抽到的赐福 == null))
        {
            声音.Instance?.播放UI按钮();
            // Ownership of the drawn blessing object passes to GamePlay here; the reference is
            // cleared so that a later skip or reroll cannot destroy it.
            GamePlay.Instance.获得赐福(_当前抽到的赐福, (int)_当前品质);
            _当前抽到的赐福 = null;
            切换到待抽区();
            刷新面板状态();
        }
    }

    public void click_跳过()
    {
        if (启用抽卡模式)
        {
            if (_当前抽到的赐福 != null)
            {
                Destroy(_当前抽到的赐福.gameObject);
                _当前抽到的赐福 = null;
            }
            声音.Instance?.播放UI按钮();
            切换到待抽区();
            刷新面板状态();
        }
    }

    public void click_自动续费改变()
    {
        if (GamePlay.Instance == null)
            return;

        // A missing toggle counts as off. The runtime flag is set first, then the save data, and
        // errors while saving are swallowed so the runtime flag still changes.
        bool on = 自动续费勾 != null && 自动续费勾.isOn;
        GamePlay.Instance.自动续费赐福 = on;
        try
        {
            var d = 层级.Instance?.存档?.获取当前玩家存档类();
            if (d != null)
                d.自动续费赐福 = on;
            层级.Instance?.存档?.保存游戏();
        }
        catch { }
    }

    public static int 获取续费价格(卡牌品质 品质)
    {
        // A positive saved renewal price wins over the quality table whatever the quality; the
        // coin price is checked before the home-coin price, and any exception falls through to the
        // table.
        try
        {
            var d = 层级.Instance?.存档?.获取当前玩家存档类();
            if (d != null)
            {
                if (d.赐福续费价格 > 0)
                    return Mathf.Max(0, d.赐福续费价格);
                if (d.赐福续费家园币价格 > 0)
                    return Mathf.Max(0, d.赐福续费家园币价格);
            }
        }
        catch { }
        switch (品质)
        {
            case 卡牌品质.普通:
                return 1000;
            case 卡牌品质.优质:
                return 3000;
            case 卡牌品质.精品:
                return 6000;
            case 卡牌品质.传说:
                return 10000;
            default:
                return 1000;
        }
    }

    private void 刷新续费价格显示()
    {
        if (续费价格文本 == null) return;
        int _p = 赐福抽卡面板.获取续费价格(_当前品质);
        续费价格文本.text = 家园系统.家园工具.格式化数字(_p);
    }

    private bool 免费冷却结束()
    {
        return 剩余冷却秒数() <= 0f;
    }

    private float 剩余冷却秒数()
    {
        try
        {
            // Example: with 免费冷却秒数 = 1800 and 600 seconds passed since the stored ticks, 1200 is
            // returned; a missing key, non-positive ticks or a read error all count as cooldown
            // finished.
            if (!ES3.KeyExists(存档Key_上次抽卡)) return 0f;
            long ticks = ES3.Load<long>(存档Key_上次抽卡, 0L);
            if (ticks <= 0) return 0f;
            DateTime last = new DateTime(ticks, DateTimeKind.Utc);
            double passed = (DateTime.UtcNow - last).TotalSeconds;
            return Mathf.Max(0f, 免费冷却秒数 - (float)passed);
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[赐福] 读取冷却时间失败(存档可能损坏): " + ex.Message);
            return 0f;
        }
    }

    private void 记录本次免费抽卡时间()
    {
        // The save is queued through 存档 rather than written directly; the callback stores the
        // current UTC ticks under the slot key.
        存档.排队保存(delegate (ES3File f)
        {
            f.Save(存档Key_上次抽卡, DateTime.UtcNow.Ticks);
        });
    }

    private void 刷新面板状态()
    {
        // Holding a drawn blessing decides which area shows: the display area with its buttons, or
        // the waiting area with its cooldown-gated free button.
        bool 已抽到 = _当前抽到的赐福 != null;
        if (待抽区 != null)
            待抽区.SetActive(!已抽到);
        if (展示区 != null)
            展示区.SetActive(已抽到);
        if (已抽到)
        {
            if (接受按钮 != null)
            {
                接受按钮.gameObject.SetActive(value: true);
                // The reveal animates the buttons up from zero scale, so scale is reset here in
                // case that animation was cut short.
                接受按钮.transform.localScale = Vector3.one;
            }
            if (跳过按钮 != null)
            {
                跳过按钮.gameObject.SetActive(value: true);
                跳过按钮.transform.localScale = Vector3.one;
            }
            if (暗色遮罩 != null)
                暗色遮罩.SetActive(value: true);
        }
        else
        {
            bool 免费可用 = 免费冷却结束();
            if (免费抽卡按钮 != null)
                免费抽卡按钮.interactable = 免费可用;
            刷新重抽按钮();
        }
        刷新当前赐福续费价格();
    }

    private void 刷新冷却倒计时()
    {
        float num = 剩余冷却秒数();
        if (冷却文本 == null)
            return;
        if (num <= 0f)
        {
            冷却文本.gameObject.SetActive(value: false);
            if (免费抽卡按钮 != null)
                免费抽卡按钮.interactable = true;
            return;
        }
        冷却文本.gameObject.SetActive(value: true);
        if (免费抽卡按钮 != null)
            免费抽卡按钮.interactable = false;
        // Example: 125.4 seconds left gives 2 minutes and 5 seconds, shown as "2:05"; minutes are
        // not capped, so 1800 shows as "30:00".
        int num2 = Mathf.FloorToInt(num / 60f);
        int num3 = Mathf.FloorToInt(num % 60f);
        string text = LocalizationManager.GetTranslation("雇佣_剩余时间");
        冷却文本.text = text + "：" + num2 + ":" + num3.ToString("00");
    }

    private void 刷新重抽按钮()
    {
        if (!(付费重抽按钮 == null))
        {
            if (重抽费用文本 != null)
            {
                string t = LocalizationManager.GetTranslation("通用_金币");
                重抽费用文本.text = 家园系统.家园工具.格式化数字(重抽金币费用) + " " + t;
            }
            // The reroll button stays clickable; the coin check happens only when it is pressed.
            付费重抽按钮.interactable = true;
        }
    }

    private void 切换到待抽区()
    {
        if (展示区 != null)
            展示区.SetActive(value: false);
        if (暗色遮罩 != null)
            暗色遮罩.SetActive(value: false);
        if (待抽区 != null)
            待抽区.SetActive(value: true);
    }

    private void 开始抽卡动效()
    {
        // With an empty or missing prefab list no coroutine starts, so the busy flag is never set.
        if (赐福表 != null && 赐福表.Count != 0)
        {
            StartCoroutine(抽卡协程());
        }
    }

    private IEnumerator 抽卡协程()
    {
        _动效进行中 = true;
        var 抽取结果 = 抽取品质();
        卡牌品质 品质 = 抽取结果.Item1;
        品质配置 品质Cfg = 抽取结果.Item2;
        _当前品质 = 品质;
        int idx = UnityEngine.Random.Range(0, 赐福表.Count);
        // The clone is parented under an inactive holder object, so it exists only as data for the
        // card and never shows in the scene.
        GameObject 持有容器 = new GameObject("临时赐福持有");
        持有容器.transform.SetParent(transform);
        持有容器.SetActive(false);
        GameObject 赐福副本 = UnityEngine.Object.Instantiate(赐福表[idx], 持有容器.transform);
        赐福base 赐福组件 = 赐福副本.GetComponent<赐福base>();
        if (赐福组件 == null)
        {
            UnityEngine.Object.Destroy(持有容器);
            _动效进行中 = false;
            yield break;
        }
        _当前数值倍率 = (品质Cfg != null) ? 品质Cfg.数值倍率 : 1f;
        // Example: 数值 5 with multiplier 1.5 gives 7.5, which Mathf.RoundToInt rounds to the even
        // value 8; with no quality config the multiplier is 1.
        赐福组件.数值 = Mathf.RoundToInt(赐福组件.数值 * _当前数值倍率);
        赐福组件.刷新描述();
        _当前抽到的赐福 = 赐福组件;
        if (暗色遮罩 != null)
        {
            暗色遮罩.SetActive(value: true);
            Image 遮罩Image = 暗色遮罩.GetComponent<Image>();
            if (遮罩Image != null)
            {
                遮罩Image.color = new Color(0f, 0f, 0f, 0f);
                遮罩Image.DOFade(0.6f, 0.3f);
            }
        }
        if (待抽区 != null)
            待抽区.SetActive(value: false);
        if (展示区 != null)
            展示区.SetActive(value: true);
        if (接受按钮 != null)
            接受按钮.gameObject.SetActive(value: false);
        if (跳过按钮 != null)
            跳过按钮.gameObject.SetActive(value: false);
        if (卡牌根节点 != null)
        {
            if (品质光效Image != null)
                品质光效Image.gameObject.SetActive(value: false);
            if (卡牌正面Image != null)
                卡牌正面Image.gameObject.SetActive(value: false);
            if (卡牌背面Image != null)
            {
                卡牌背面Image.gameObject.SetActive(value: true);
                Image 背面源Image = 赐福组件.GetComponent<Image>();
                Material matBg = (背面源Image != null) ? 背面源Image.material : null;
                if (matBg != null)
                    卡牌背面Image.material = matBg;
                卡牌背面Image.sprite = 赐福组件.背景图;
                卡牌背面Image.color = Color.white;
            }
            卡牌根节点.localScale = Vector3.one;
            Vector2 startPos = new Vector2(_卡牌初始位置.x, Screen.height * 0.7f);
            卡牌根节点.anchoredPosition = startPos;
            卡牌根节点.DOAnchorPos(_卡牌初始位置, 0.5f).SetEase(Ease.OutBack);
            // The wait is a little longer than the 0.5 second fly-in, so the flip starts after the
            // card has landed.
            yield return new WaitForSeconds(0.6f);
        }
        if (卡牌根节点 != null)
        {
            // Turning the card 90 degrees puts it edge-on; the back is swapped for the front at
            // that point, so the swap cannot be seen, and the card turns back to face the player.
            卡牌根节点.DORotate(new Vector3(90f, 0f, 0f), 0.25f).SetEase(Ease.InQuad);
            yield return new WaitForSeconds(0.26f);
            if (卡牌背面Image != null)
                卡牌背面Image.gameObject.SetActive(value: false);
            if (卡牌正面Image != null)
            {
                卡牌正面Image.gameObject.SetActive(value: true);
                卡牌正面Image.sprite = 赐福组件.背景图;
                卡牌正面Image.color = Color.white;
                Image 正面源Image = 赐福组件.GetComponent<Image>();
                Material matBg2 = (正面源Image != null) ? 正面源Image.material : null;
                if (matBg2 != null)
                    卡牌正面Image.material = matBg2;
                应用卡牌发光(品质, 品质Cfg);
            }
            if (品质光效Image != null)
            {
                品质光效Image.color = Color.white;
                品质光效Image.gameObject.SetActive(value: true);
            }
            卡牌根节点.DORotate(Vector3.zero, 0.25f).SetEase(Ease.OutQuad);
            yield return new WaitForSeconds(0.28f);
        }
        配置展示文本样式();
        更新品质标签文本(品质);
        if (卡牌名称文本 != null)
        {
            卡牌名称文本.text = LocalizationManager.GetTranslation("赐福_" + 赐福组件.赐福);
        }
        if (卡牌描述文本 != null)
        {
            string template = LocalizationManager.GetTranslation("赐福描述_" + 赐福组件.赐福);
            // The description template is filled with the scaled value, and a second line states a
            // fixed 30-minute duration.
            卡牌描述文本.text = string.Format(template, 赐福组件.数值) + "\n" + string.Format(LocalizationManager.GetTranslation("通用_持续分钟"), 30);
        }
        // Buttons appear only after the quality effect coroutine finishes, and the busy flag is
        // cleared last, so no accept, skip or new draw can happen mid-reveal.
        yield return StartCoroutine(播放品质特效(品质, 品质Cfg));
        if (接受按钮 != null)
        {
            接受按钮.gameObject.SetActive(value: true);
            if (接受文本 != null)
                接受文本.text = LocalizationManager.GetTranslation("背包_使用");
            接受按钮.transform.localScale = Vector3.zero;
            接受按钮.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
        }
        if (跳过按钮 != null)
        {
            跳过按钮.gameObject.SetActive(value: true);
            if (跳过文本 != null)
                跳过文本.text = LocalizationManager.GetTranslation("背包_取消");
            跳过按钮.transform.localScale = Vector3.zero;
            跳过按钮.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetDelay(0.1f);
        }
        _动效进行中 = false;
        yield break;
    }

    private IEnumerator 播放品质特效(卡牌品质 品质, 品质配置 品质Cfg)
    {
        // The configured particle system is switched on and played here; this method never stops
        // it.
        if (品质Cfg?.粒子特效 != null)
        {
            品质Cfg.粒子特效.gameObject.SetActive(value: true);
            品质Cfg.粒子特效.Play();
        }
        // Higher qualities get a stronger punch and a longer wait; the top two also shake the
        // screen, and legendary adds a flash before a final half-second pause.
        switch (品质)
        {
            case 卡牌品质.普通:
                if (卡牌根节点 != null)
                    卡牌根节点.DOPunchScale(Vector3.one * 0.1f, 0.4f, 5, 0.5f);
                yield return new WaitForSeconds(0.4f);
                break;
            case 卡牌品质.优质:
                if (卡牌根节点 != null)
                    卡牌根节点.DOPunchScale(Vector3.one * 0.2f, 0.5f, 8, 0.5f);
                yield return new WaitForSeconds(0.5f);
                break;
            case 卡牌品质.精品:
                if (卡牌根节点 != null)
                    卡牌根节点.DOPunchScale(Vector3.one * 0.35f, 0.6f, 10, 0.5f);
                震动屏幕(3f, 8);
                yield return new WaitForSeconds(0.6f);
                break;
            case 卡牌品质.传说:
                if (卡牌根节点 != null)
                    卡牌根节点.DOPunchScale(Vector3.one * 0.5f, 0.8f, 15, 0.5f);
                震动屏幕(6f, 15);
                yield return StartCoroutine(传说闪光());
                yield return new WaitForSeconds(0.5f);
                break;
        }
    }

    private IEnumerator 传说闪光()
    {
        // The glow image is turned yellow, brightened to 0.9 alpha and then dimmed to 0.3; without
        // that image there is no flash and no delay.
        if (!(品质光效Image == null))
        {
            品质光效Image.color = Color.yellow;
            品质光效Image.DOFade(0.9f, 0.1f);
            yield return new WaitForSeconds(0.12f);
            品质光效Image.DOFade(0.3f, 0.3f);
            yield return new WaitForSeconds(0.3f);
        }
    }

    private void 震动屏幕(float 强度, int 振动次数)
    {
        // When no camera root is set, the panel itself is shaken instead.
        if (摄像机根节点 != null)
        {
            摄像机根节点.DOShakePosition(0.4f, 强度, 振动次数);
        }
        else
        {
            transform.DOShakePosition(0.4f, 强度, 振动次数);
        }
    }

    private void 配置展示文本样式()
    {
        if (卡牌名称文本 != null)
        {
            // Colours and overflow are set in code on enable and at each reveal, so they override
            // whatever the prefab holds.
            卡牌名称文本.enableWordWrapping = true;
            卡牌名称文本.overflowMode = TextOverflowModes.Truncate;
            卡牌名称文本.color = new Color(0.92f, 0.93f, 0.96f, 1f);
        }
        if (卡牌描述文本 != null)
        {
            卡牌描述文本.enableWordWrapping = true;
            卡牌描述文本.overflowMode = TextOverflowModes.Truncate;
            卡牌描述文本.color = new Color(0.82f, 0.86f, 0.93f, 0.98f);
        }
    }

    /// <summary>
    /// The I2 Localize components on these texts are switched off so that they do not replace the
    /// text this panel writes at runtime with their fixed terms.
    /// </summary>
    private void 禁用动态文本自动本地化覆盖()
    {
        if (卡牌名称文本 != null)
        {
            Localize _lz = 卡牌名称文本.GetComponent<Localize>();
            if (_lz != null) _lz.enabled = false;
        }
        if (卡牌描述文本 != null)
        {
            Localize _lz2 = 卡牌描述文本.GetComponent<Localize>();
            if (_lz2 != null) _lz2.enabled = false;
        }
    }

    private void 初始化品质标签引用()
    {
        if (_品质标签文本 == null && 展示区 != null)
        {
            // The quality label is found through the InfoPanel/Badge path under the display area,
            // inactive children included, and is cached once found.
            Transform _panel = 展示区.transform.Find("InfoPanel");
            Transform _badge = _panel != null ? _panel.Find("Badge") : null;
            if (_badge != null)
            {
                _品质标签文本 = _badge.GetComponentInChildren<TextMeshProUGUI>(true);
            }
        }
        if (_品质标签文本 != null)
        {
            Localize _lz = _品质标签文本.GetComponent<Localize>();
            if (_lz != null) _lz.enabled = false;
        }
    }

    private void 更新品质标签文本(卡牌品质 品质)
    {
        初始化品质标签引用();
        if (_品质标签文本 == null) return;
        string _q;
        switch (品质)
        {
            case 卡牌品质.普通: _q = 取本地化或兜底("品质_普通", "普通"); break;
            case 卡牌品质.优质: _q = 取本地化或兜底("品质_优质", "优质"); break;
            case 卡牌品质.精品: _q = 取本地化或兜底("品质_史诗", "精品"); break;
            case 卡牌品质.传说: _q = 取本地化或兜底("品质_传说", "传说"); break;
            default: _q = 品质.ToString(); break;
        }
        _品质标签文本.text = _q;
    }

    private static string 取本地化或兜底(string key, string fallback)
    {
        string _v = LocalizationManager.GetTranslation(key);
        // A missing term is treated as either an empty result or one equal to the key, and the
        // given fallback is shown instead.
        if (string.IsNullOrEmpty(_v) || _v == key)
            return fallback ?? string.Empty;
        return _v;
    }

    private void 应用卡牌发光(卡牌品质 品质, 品质配置 品质Cfg)
    {
        // Without a glow shader there is no material, and the card keeps only the prefab's own
        // material.
        if (_卡牌发光材质 == null) return;
        if (品质光效Image != null)
        {
            品质光效Image.material = _卡牌发光材质;
            品质光效Image.color = Color.white;
        }
        Color glowColor;
        Color glowColor2;
        float intensity;
        float pulseSpeed;
        float edgeSoftness;
        float innerFade;
        float shineSpeed;
        float shineWidth;
        // The default branch serves legendary and any other value.
        switch (品质)
        {
            case 卡牌品质.普通:
                glowColor = new Color(0.5f, 0.5f, 0.6f, 1f);
                glowColor2 = new Color(0.3f, 0.3f, 0.5f, 1f);
                intensity = 1.2f;
                pulseSpeed = 1.5f;
                edgeSoftness = 0.2f;
                innerFade = 0.15f;
                shineSpeed = 0.4f;
                shineWidth = 0.06f;
                break;
            case 卡牌品质.优质:
                glowColor = new Color(0.1f, 0.5f, 1f, 1f);
                glowColor2 = new Color(0f, 0.8f, 0.9f, 1f);
                intensity = 1.8f;
                pulseSpeed = 2f;
                edgeSoftness = 0.18f;
                innerFade = 0.2f;
                shineSpeed = 0.5f;
                shineWidth = 0.07f;
                break;
            case 卡牌品质.精品:
                glowColor = new Color(0.7f, 0.1f, 1f, 1f);
                glowColor2 = new Color(1f, 0.2f, 0.6f, 1f);
                intensity = 2.5f;
                pulseSpeed = 2.5f;
                edgeSoftness = 0.15f;
                innerFade = 0.25f;
                shineSpeed = 0.6f;
                shineWidth = 0.08f;
                break;
            default:
                glowColor = new Color(1f, 0.85f, 0f, 1f);
                glowColor2 = new Color(1f, 0.3f, 0f, 1f);
                intensity = 3.5f;
                pulseSpeed = 3f;
                edgeSoftness = 0.12f;
                innerFade = 0.35f;
                shineSpeed = 0.8f;
                shineWidth = 0.1f;
                break;
        }

        // A quality config overrides only the primary glow colour; the second colour and all the
        // numbers still come from the table above.
        if (品质Cfg != null)
            glowColor = 品质Cfg.光效颜色;

        _卡牌发光材质.SetColor("_GlowColor", glowColor);
        _卡牌发光材质.SetColor("_GlowColor2", glowColor2);
        _卡牌发光材质.SetFloat("_GlowIntensity", intensity);
        _卡牌发光材质.SetFloat("_PulseSpeed", pulseSpeed);
        _卡牌发光材质.SetFloat("_EdgeSoftness", edgeSoftness);
        _卡牌发光材质.SetFloat("_InnerFade", innerFade);
        _卡牌发光材质.SetFloat("_ShineSpeed", shineSpeed);
        _卡牌发光材质.SetFloat("_ShineWidth", shineWidth);
        if (品质光效Image != null)
        {
            // The glow image's rect size is passed to the shader, so a resized image gets matching
            // glow geometry.
            Rect rect = 品质光效Image.rectTransform.rect;
            _卡牌发光材质.SetVector("_Size", new Vector4(rect.width, rect.height, 0f, 0f));
        }
    }

    private (卡牌品质, 品质配置) 抽取品质()
    {
        if (品质列表 == null || 品质列表.Count == 0)
            return (卡牌品质.普通, null);
        float num = 0f;
        foreach (品质配置 item in 品质列表)
            num += item.权重;
        // Example: weights 0.5, 0.3 and 0.2 give a total of 1.0; a roll of 0.65 passes the first
        // sum (0.5) and stops at the second (0.8), choosing the second quality.
        float num2 = UnityEngine.Random.value * num;
        float num3 = 0f;
        foreach (品质配置 item2 in 品质列表)
        {
            num3 += item2.权重;
            if (num2 <= num3)
                return (item2.品质, item2);
        }
        // Returns the first entry if no running sum reaches the roll.
        return (品质列表[0].品质, 品质列表[0]);
    }
}
