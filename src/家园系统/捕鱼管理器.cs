/*
 * Runs the fishing mini-game on a UI canvas. It spawns 鱼行为 objects inside 鱼群容器, turns mouse clicks
 * into multi-target aimed attacks, pays 家园币 and combo bonuses on each capture, and derives every
 * talent effect from the levels stored in 家园管理器's save data. Each frame, Update prunes dead fish,
 * drives the aim cursor and click input while visuals may play, spawns fish on a timer and in
 * waves, times out the combo and fires the timed talents. Attacks go from 尝试执行瞄准攻击 into 点击鱼 and
 * then 捕获鱼, and the shared flags _正在执行范围攻击 and _正在执行自动捕获 tell the later steps whether they run
 * inside a batch. 激活 must follow Awake to compute talents and fill the pond; 停用 and OnDisable stop
 * coroutines and tear down fish and pooled effects. Sounds and most effects are skipped whenever
 * 家园管理器.可播放家园视觉表现 returns false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace 家园系统
{
    /// <summary>
    /// 捕鱼玩法管理：生成鱼群、瞄准攻击、天赋效果与特效表现。
    /// </summary>
    public class 捕鱼管理器 : MonoBehaviour
    {
        /// <summary>
        /// Name of the child GameObject that carries the dedicated fishing AudioSource. 初始化捕鱼音效播放器
        /// looks the child up by this name before creating a new one, so repeated initialisation
        /// reuses the same node.
        /// </summary>
        private const string 捕鱼音效节点名 = "__捕鱼SFX__";

        /// <summary>
        /// 鱼群容器 is the parent of every fish and pooled effect object, the target of screen shake
        /// and the space in which aim points and fish anchoredPosition values are compared. When
        /// left empty, 确保运行时引用 falls back to this component's own transform.
        /// </summary>
        [Header("容器引用")]
        public Transform 鱼群容器;
        /// <summary>
        /// Rectangle used for random spawn positions and for deciding whether the mouse is over the
        /// pond. When empty it falls back to 鱼群容器 or this object's RectTransform, and 确保渔场裁剪 adds a
        /// RectMask2D to it so effects are clipped to the pond.
        /// </summary>
        public RectTransform 生成区域;

        /// <summary>
        /// 家园币文本, 天赋面板 and 海域切换面板 are filled from 家园管理器.Instance by 确保运行时引用 when not assigned in
        /// the inspector; 连击文本 has no such fallback and the combo display is skipped while it is
        /// null.
        /// </summary>
        [Header("UI引用")]
        public TextMeshProUGUI 家园币文本;
        public TextMeshProUGUI 连击文本;
        /// <summary>
        /// Font applied to runtime floating text. When unassigned, 确保飞字字体就绪 searches the loaded TMP
        /// font assets by name and leaves it null if none match.
        /// </summary>
        public TMP_FontAsset 捕鱼飞字字体;
        public GameObject 天赋面板;
        public GameObject 图鉴面板;
        /// <summary>
        /// Target of the sea-switch fade. 获取切换遮罩组 adds a non-interactive CanvasGroup to it, unless
        /// the object carries a 海域选择UI component, in which case no fade is played.
        /// </summary>
        public GameObject 海域切换面板;

        [Header("预制体")]
        public GameObject 鱼预制体;
        /// <summary>
        /// Without this prefab 显示伤害飞字 returns immediately, so damage numbers disappear but damage
        /// is still dealt.
        /// </summary>
        public GameObject 伤害飞字预制体;
        /// <summary>
        /// Without this prefab 显示金币飞字 returns immediately; the coins are still credited in 捕获鱼.
        /// </summary>
        public GameObject 金币飞字预制体;

        /// <summary>
        /// Every clip is optional. Callers walk fallback chains (for example 暴击命中音效, then 闪电音效,
        /// then 电击音效) and play nothing when the whole chain is null.
        /// </summary>
        [Header("音效")]
        public AudioSource 捕鱼音效播放器;
        public AudioClip 普通命中音效;
        public AudioClip 暴击命中音效;
        public AudioClip 普通捕获强化音效;
        public AudioClip 双倍捕获音效;
        public AudioClip 三倍捕获音效;
        public AudioClip 花字金币音效;
        public AudioClip 花字大奖音效;
        public AudioClip 电击音效;
        public AudioClip 冰冻音效;
        public AudioClip 火焰音效;
        public AudioClip 闪电音效;
        public AudioClip 流星雨音效;
        public AudioClip 连击升级音效;
        public AudioClip 稀有捕获音效;
        public AudioClip 传说捕获音效;
        public AudioClip Boss捕获音效;

        /// <summary>
        /// Set by the first Awake and cleared in OnDestroy only when it still points at this
        /// instance; any later duplicate destroys its own GameObject.
        /// </summary>
        public static 捕鱼管理器 Instance { get; set; }

        private bool 可播放捕鱼视觉表现()
        {
            // Single gate for all fishing visuals and sounds. Effect spawners, 触发震动 and 播放音效
            // return early when this is false, and Update swaps to 隐藏后台表现 on those frames.
            return 家园管理器.可播放家园视觉表现();
        }

        private bool 面板激活(GameObject go)
        {
            return go != null && go.activeInHierarchy;
        }

        /// <summary>
        /// Gives a panel its own Canvas with overrideSorting at the given order, plus an enabled
        /// GraphicRaycaster so its buttons keep receiving clicks once it draws above the pond. A
        /// null panel is ignored.
        /// </summary>
        private void 设置面板排序(GameObject go, int sortingOrder)
        {
            if (go == null)
            {
                return;
            }

            // Canvas and raycaster are added only when missing, so calling this again on the same
            // panel just rewrites the sorting order.
            Canvas canvas = go.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = go.AddComponent<Canvas>();
            }

            canvas.overrideSorting = true;
            canvas.sortingOrder = sortingOrder;

            UnityEngine.UI.GraphicRaycaster raycaster = go.GetComponent<UnityEngine.UI.GraphicRaycaster>();
            if (raycaster == null)
            {
                raycaster = go.AddComponent<UnityEngine.UI.GraphicRaycaster>();
            }
            raycaster.enabled = true;
        }

        /// <summary>
        /// Lifts the three 家园管理器 panels to order 300 (家园遮挡面板排序) so they cover the pond and its
        /// effects. It does nothing until 家园管理器.Instance exists, which is why both Awake and 激活
        /// call it.
        /// </summary>
        private void 刷新遮挡面板排序()
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null)
            {
                return;
            }

            设置面板排序(mgr.捕鱼天赋面板, 家园遮挡面板排序);
            设置面板排序(mgr.海域选择面板, 家园遮挡面板排序);
            设置面板排序(mgr.旧版补偿面板, 家园遮挡面板排序);
        }

        /// <summary>
        /// Prepares an effect object to render as an ordinary child of 鱼群容器: any own Canvas is
        /// disabled so the pond's RectMask2D still clips it, and raycasting is switched off. This
        /// means effects never block clicks on fish or UI.
        /// </summary>
        private void 设置特效排序(GameObject go)
        {
            if (go == null)
            {
                return;
            }

            Canvas canvas = go.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.overrideSorting = false;
                canvas.enabled = false;
            }

            UnityEngine.UI.GraphicRaycaster raycaster = go.GetComponent<UnityEngine.UI.GraphicRaycaster>();
            if (raycaster != null)
            {
                raycaster.enabled = false;
            }

            // Includes inactive children so pooled prefabs with hidden parts also stop catching
            // raycasts once those parts are later shown.
            Graphic[] graphics = go.GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] != null)
                {
                    graphics[i].raycastTarget = false;
                }
            }

            // Effects parented to the container are moved to the end of the sibling list so they
            // draw above fish spawned earlier.
            if (go.transform.parent == 鱼群容器)
            {
                go.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Ensures the pond clips its children by adding a RectMask2D to 生成区域, or to 鱼群容器 when that
        /// is empty. It is idempotent, so calling it from several setup paths only ever adds one
        /// mask.
        /// </summary>
        private void 确保渔场裁剪()
        {
            RectTransform area = 生成区域;
            if (area == null)
            {
                area = 鱼群容器 as RectTransform;
            }

            if (area == null)
            {
                return;
            }

            if (area.GetComponent<UnityEngine.UI.RectMask2D>() == null)
            {
                area.gameObject.AddComponent<UnityEngine.UI.RectMask2D>();
            }
        }

        /// <summary>
        /// Effect alpha multiplier: 1 while visuals may play and 0.4 otherwise. Most spawners
        /// already return early when visuals are off, so the 0.4 mainly reaches effects whose
        /// coroutines were started while visible and are still fading.
        /// </summary>
        private float 获取捕鱼特效透明系数()
        {
            if (!可播放捕鱼视觉表现())
            {
                return 0.4f;
            }

            return 1f;
        }

        /// <summary>
        /// Returns a copy of the colour with only alpha scaled; for example alpha 0.9 becomes 0.36
        /// while visuals are off.
        /// </summary>
        private Color 应用捕鱼特效透明系数(Color 颜色)
        {
            颜色.a *= 获取捕鱼特效透明系数();
            return 颜色;
        }

        /// <summary>
        /// Runs every frame that visuals are off: it restores the system cursor, hides the aim
        /// rings and lines, hides the combo fire and cancels any running shake, so nothing stays
        /// frozen on screen.
        /// </summary>
        private void 隐藏后台表现()
        {
            恢复默认光标();
            隐藏瞄准视觉();

            if (_火焰特效 != null && _火焰特效.activeSelf)
            {
                _火焰特效.SetActive(false);
            }

            // The container is put back at the position recorded in 初始化特效 because 更新震动 does not
            // run while visuals are off and would otherwise leave it offset.
            if (_震动目标 != null)
            {
                _震动目标.anchoredPosition = _震动原始位置;
            }
            _震动时间 = 0f;
            _震动强度 = 0f;
        }

        /// <summary>
        /// Destroys every non-fish, non-pooled-text child of 鱼群容器, then forgets the image and
        /// splash pools and the aim and fire roots, since those objects were just destroyed.
        /// </summary>
        private void 清理后台临时视觉对象()
        {
            if (鱼群容器 == null)
            {
                return;
            }

            for (int i = 鱼群容器.childCount - 1; i >= 0; i--)
            {
                GameObject child = 鱼群容器.GetChild(i).gameObject;
                if (child == null)
                {
                    continue;
                }

                // Fish are kept because _活跃鱼 still references them, and objects with 捕鱼飞字池节点 are
                // kept because their queues still hold them.
                if (child.GetComponent<鱼行为>() != null)
                {
                    continue;
                }

                if (child.GetComponent<捕鱼飞字池节点>() != null)
                {
                    continue;
                }

                Destroy(child);
            }

            // The queues are cleared rather than destroyed one by one because their members were
            // children of the container and were removed by the loop above.
            _图片特效池.Clear();
            _水花池.Clear();
            _瞄准视觉根 = null;
            _火焰特效 = null;
        }

        /// <summary>
        /// Clears the batch flags and counters used by 尝试执行瞄准攻击 and 自动捕获. Called on activation,
        /// deactivation and cleanup so a stopped batch cannot leave 点击鱼 believing it is still
        /// inside a range attack.
        /// </summary>
        private void 重置捕获运行状态()
        {
            _正在执行范围攻击 = false;
            _正在执行自动捕获 = false;
            _范围攻击命中序号 = 0;
            _批量击杀计数 = 0;
            _批量最大震动 = 0f;
        }

        /// <summary>
        /// Enforces the singleton and builds everything that does not depend on save data. Talents
        /// and the initial fish fill wait for 激活.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
                Instance = this;
            else
            {
                Destroy(gameObject);
                return;
            }

            // References are resolved first because clipping, combo-text setup and 初始化特效 (which
            // records the shake target) all read 鱼群容器 and 生成区域.
            确保运行时引用();
            确保渔场裁剪();
            刷新遮挡面板排序();
            确保飞字字体就绪();
            确保连击文本层级最上();
            初始化特效();
            初始化瞄准光标();
            初始化捕鱼音效播放器();
        }

        /// <summary>
        /// Gives fishing sounds their own AudioSource on a dedicated child so they do not share a
        /// source with anything else on this GameObject. The source is then set to 2D with no
        /// doppler and priority 64.
        /// </summary>
        private void 初始化捕鱼音效播放器()
        {
            // A source found on this same GameObject is deliberately discarded and replaced by the
            // dedicated child.
            if (捕鱼音效播放器 != null && 捕鱼音效播放器.gameObject == gameObject)
            {
                捕鱼音效播放器 = null;
            }

            if (捕鱼音效播放器 == null)
            {
                Transform child = transform.Find(捕鱼音效节点名);
                if (child != null)
                {
                    捕鱼音效播放器 = child.GetComponent<AudioSource>();
                }

                if (捕鱼音效播放器 == null)
                {
                    GameObject sfxObject = new GameObject(捕鱼音效节点名);
                    sfxObject.transform.SetParent(transform, false);
                    捕鱼音效播放器 = sfxObject.AddComponent<AudioSource>();
                }
            }

            // Applied on every call, so a reused child source is also forced to non-looping,
            // non-autoplaying 2D playback.
            捕鱼音效播放器.playOnAwake = false;
            捕鱼音效播放器.loop = false;
            捕鱼音效播放器.spatialBlend = 0f;
            捕鱼音效播放器.dopplerLevel = 0f;
            捕鱼音效播放器.priority = 64;
        }

        /// <summary>
        /// Fills 捕鱼飞字字体 from any loaded TMP font asset whose name matches one of two names, taking
        /// the first match. It does nothing when a font is already set, and leaves the field null
        /// when no asset matches.
        /// </summary>
        private void 确保飞字字体就绪()
        {
            if (捕鱼飞字字体 != null) return;
            TMP_FontAsset[] allFonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            foreach (var f in allFonts)
            {
                if (f == null) continue;
                if (f.name == "heiti" || f.name == "heiti mb")
                {
                    捕鱼飞字字体 = f;
                    return;
                }
            }
        }

        /// <summary>
        /// Makes the combo text behave like other pond effects: clipped by the pond mask, not
        /// catching raycasts and drawn last among its siblings. 刷新连击UI calls it on every refresh,
        /// so the text stays on top after fish are spawned.
        /// </summary>
        private void 确保连击文本层级最上()
        {
            if (连击文本 == null)
            {
                return;
            }

            确保渔场裁剪();
            设置特效排序(连击文本.gameObject);
            连击文本.maskable = true;
            连击文本.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Builds the two cursor textures once: a pale blue idle cursor and a red one shown while
        /// some fish is inside the aim range.
        /// </summary>
        private void 初始化瞄准光标()
        {
            _瞄准光标普通 = 创建瞄准光标(new Color(0.72f, 0.9f, 1f, 1f));
            _瞄准光标命中 = 创建瞄准光标(new Color(1f, 0.38f, 0.32f, 1f));
        }

        /// <summary>
        /// Draws a 36×36 cursor with its centre at pixel 18: a 3-pixel-wide cross (offset within ±1
        /// on either axis), a ring between radius 10 and 12.2, and a centre dot of radius 1.2.
        /// Every other pixel is fully transparent.
        /// </summary>
        private Texture2D 创建瞄准光标(Color 颜色)
        {
            int 尺寸 = 36;
            int 中心 = 尺寸 / 2;
            Texture2D 贴图 = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
            贴图.filterMode = FilterMode.Bilinear;

            for (int y = 0; y < 尺寸; y++)
            {
                for (int x = 0; x < 尺寸; x++)
                {
                    float 横 = x - 中心;
                    float 纵 = y - 中心;
                    float 距离 = Mathf.Sqrt(横 * 横 + 纵 * 纵);
                    bool 十字线 = Mathf.Abs(横) <= 1f || Mathf.Abs(纵) <= 1f;
                    bool 外圈 = 距离 >= 10f && 距离 <= 12.2f;
                    bool 中心点 = 距离 <= 1.2f;
                    float alpha = (十字线 || 外圈 || 中心点) ? 1f : 0f;
                    贴图.SetPixel(x, y, new Color(颜色.r, 颜色.g, 颜色.b, alpha));
                }
            }

            贴图.Apply();
            return 贴图;
        }

        /// <summary>
        /// Creates runtime materials from shaders looked up by name, pre-fills the splash pool with
        /// eight objects and records the shake target and its rest position. A shader that is not
        /// found leaves its material null.
        /// </summary>
        private void 初始化特效()
        {
            // 加载水花 Shader
            Shader splashShader = Shader.Find("家园/WaterSplash");
            if (splashShader != null)
            {
                _水花材质 = new Material(splashShader);
                _水花材质.SetColor("_Color", new Color(0.4f, 0.75f, 1f, 0.9f));
            }

            // 加载连击火焰 Shader，随后加载天赋功能特效 Shader
            Shader fireShader = Shader.Find("家园/ComboFire");
            // The talent shaders are looked up only inside this branch, so when 家园/ComboFire is
            // missing, the electric, frost, fire vortex, lightning, meteor and poison materials
            // stay null; 创建特效对象 and 播放闪电链特效 then return without drawing.
            if (fireShader != null)
            {
                _火焰材质 = new Material(fireShader);

                Shader electricNetShader = Shader.Find("家园/ElectricNet");
                if (electricNetShader != null) { _电网材质 = new Material(electricNetShader); _电网材质.SetColor("_Color", new Color(0.3f, 0.7f, 1f, 0.55f)); _电网材质.SetFloat("_Intensity", 0.8f); }
                Shader frostShader = Shader.Find("家园/FrostEffect");
                if (frostShader != null) { _冰霜材质 = new Material(frostShader); _冰霜材质.SetColor("_CrystalColor", new Color(0.6f, 0.85f, 1f, 1f)); }
                Shader fireVortexShader = Shader.Find("家园/FireVortex");
                if (fireVortexShader != null) { _火焰旋涡材质 = new Material(fireVortexShader); _火焰旋涡材质.SetColor("_Color1", new Color(1f, 0.4f, 0f)); _火焰旋涡材质.SetColor("_Color2", new Color(1f, 0.9f, 0.2f)); }
                Shader lightningShader = Shader.Find("家园/LightningBolt");
                if (lightningShader != null) { _闪电材质 = new Material(lightningShader); _闪电材质.SetColor("_Color", new Color(0.4f, 0.7f, 1f, 1f)); }
                Shader meteorShader = Shader.Find("家园/MeteorShower");
                if (meteorShader != null) { _流星材质 = new Material(meteorShader); _流星材质.SetColor("_Color", new Color(1f, 0.5f, 0.1f)); }
                Shader poisonShader = Shader.Find("家园/PoisonFog");
                if (poisonShader != null) { _毒雾材质 = new Material(poisonShader); _毒雾材质.SetColor("_Color", new Color(0.2f, 0.8f, 0.1f)); }

                _火焰材质.SetColor("_Color1", new Color(1f, 0.3f, 0f, 1f));
                _火焰材质.SetColor("_Color2", new Color(1f, 0.9f, 0f, 1f));
            }

            // 预创建对象池
            for (int i = 0; i < 8; i++)
                _水花池.Enqueue(创建水花对象());

            // 震动目标：鱼群容器
            _震动目标 = 鱼群容器 as RectTransform;
            // The shake target is the container's RectTransform; when the container is a plain
            // Transform, shake is disabled because 更新震动 returns on a null target.
            if (_震动目标 == null)
                _震动目标 = 鱼群容器?.GetComponent<RectTransform>();
            // The rest position is captured once here, and both 更新震动 and 隐藏后台表现 snap the container
            // back to it.
            if (_震动目标 != null)
                _震动原始位置 = _震动目标.anchoredPosition;
        }

        /// <summary>
        /// Builds one inactive 80×80 splash circle under the container, using the splash material
        /// when it exists. Objects from here belong to _水花池 and are reused by 播放水花 and 水花动画.
        /// </summary>
        private GameObject 创建水花对象()
        {
            GameObject go = 创建图片特效对象("水花");
            go.transform.SetParent(鱼群容器, false);
            var rt = go.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(80, 80);
            var img = go.GetComponent<Image>();
            img.sprite = 获取圆形Sprite();
            if (_水花材质 != null) img.material = _水花材质;
            img.color = new Color(0.4f, 0.75f, 1f, 0.9f);
            img.raycastTarget = false;
            go.SetActive(false);
            return go;
        }
        /// <summary>
        /// Bare UI image object used by every pooled image effect. It is created with no parent;
        /// callers set the parent.
        /// </summary>
        private GameObject 创建图片特效对象(string 名称)
        {
            return new GameObject(名称, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        }

        /// <summary>
        /// Takes an image effect from _图片特效池, or creates one, and resets it to a centred,
        /// zero-sized, white, spriteless state under the container. Callers must set the size,
        /// sprite and colour themselves and hand the object back through 归还图片特效对象.
        /// </summary>
        private GameObject 获取图片特效对象(string 名称)
        {
            GameObject go = null;
            // Dequeues until a live object appears, because queued objects may have been destroyed
            // by 清理临时表现 and then compare equal to null.
            while (_图片特效池.Count > 0 && go == null)
            {
                go = _图片特效池.Dequeue();
            }

            if (go == null)
            {
                go = 创建图片特效对象(名称);
            }

            go.name = 名称;
            go.transform.SetParent(鱼群容器, false);
            go.SetActive(true);
            // Re-applied on every reuse so the object is clipped, non-raycasting and moved last
            // among its siblings.
            设置特效排序(go);

            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.localScale = Vector3.one;
                rt.localRotation = Quaternion.identity;
                rt.anchoredPosition3D = Vector3.zero;
                // Zero size means an effect whose caller forgets sizeDelta stays invisible instead
                // of showing a stale size.
                rt.sizeDelta = Vector2.zero;
            }

            Image img = go.GetComponent<Image>();
            if (img != null)
            {
                img.sprite = null;
                img.material = null;
                img.color = Color.white;
                img.raycastTarget = false;
            }

            return go;
        }

        /// <summary>
        /// Returns an image effect to _图片特效池 after clearing sprite, material, colour and transform,
        /// so the next user starts clean. The object is re-parented under 鱼群容器, so an effect moved
        /// elsewhere still comes back to the pond.
        /// </summary>
        private void 归还图片特效对象(GameObject go)
        {
            if (go == null)
            {
                return;
            }

            Image img = go.GetComponent<Image>();
            if (img != null)
            {
                img.sprite = null;
                img.material = null;
                img.color = Color.white;
                img.raycastTarget = false;
            }

            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.localScale = Vector3.one;
                rt.localRotation = Quaternion.identity;
                rt.anchoredPosition3D = Vector3.zero;
                rt.sizeDelta = Vector2.zero;
            }

            go.SetActive(false);
            go.transform.SetParent(鱼群容器, false);
            _图片特效池.Enqueue(go);
        }

        /// <summary>圆形水花粒子：Canvas 坐标系，5-7 颗圆点沿均匀分布角度飞出</summary>
        private void 播放圆形水花粒子(Vector3 位置)
        {
            // Particles start at the hit's world position and then move in anchoredPosition space.
            // With six particles the base angles are 60° apart, each jittered by up to ±20°.
            if (鱼群容器 == null) return;
            int 粒子数 = UnityEngine.Random.Range(5, 8);
            for (int i = 0; i < 粒子数; i++)
            {
                float 角度 = i * (360f / 粒子数) + UnityEngine.Random.Range(-20f, 20f);
                float 速度 = UnityEngine.Random.Range(55f, 110f);
                float 尺寸 = UnityEngine.Random.Range(8f, 18f);

                GameObject go = 获取图片特效对象("水花粒子");
                go.transform.position = 位置;
                go.transform.SetAsLastSibling();
                RectTransform rt = go.GetComponent<RectTransform>();
                rt.sizeDelta = Vector2.one * 尺寸;
                Image img = go.GetComponent<Image>();
                img.sprite = 获取圆形Sprite();
                img.raycastTarget = false;
                float 色调 = UnityEngine.Random.Range(0.3f, 0.55f);
                img.color = new Color(色调, UnityEngine.Random.Range(0.7f, 0.95f), 1f, 0.92f);

                Vector2 方向 = new Vector2(Mathf.Cos(角度 * Mathf.Deg2Rad), Mathf.Sin(角度 * Mathf.Deg2Rad));
                StartCoroutine(水花粒子飞出(go, rt, img, 方向 * 速度));
            }
        }

        /// <summary>
        /// Moves one splash particle for 0.3–0.5 s under a downward pull of 400 units/s², fading
        /// alpha linearly to 0 and shrinking to half scale, then returns it to the image pool.
        /// </summary>
        private IEnumerator 水花粒子飞出(GameObject go, RectTransform rt, Image img, Vector2 速度向量)
        {
            float t = 0f;
            float 持续 = UnityEngine.Random.Range(0.3f, 0.5f);
            Color 初色 = img.color;

            while (t < 持续)
            {
                t += Time.deltaTime;
                float ratio = t / 持续;
                // Gravity is applied to the velocity before the position update, so the particle
                // arcs downward even when it was launched upward.
                速度向量.y -= 400 * Time.deltaTime;
                rt.anchoredPosition += 速度向量 * Time.deltaTime;
                img.color = new Color(初色.r, 初色.g, 初色.b, 初色.a * (1f - ratio));
                rt.localScale = Vector3.one * (1f - ratio * 0.5f);
                yield return null;
            }
            归还图片特效对象(go);
        }

        /// <summary>
        /// Starts a play session. References and panel sorting are refreshed, sound is unmuted,
        /// stale batch state is cleared, talents are recalculated from the save, and the pond is
        /// filled. Talents are computed before the fill because _额外鱼数 raises the fill target.
        /// </summary>
        public void 激活()
        {
            确保运行时引用();
            刷新遮挡面板排序();
            _已激活 = true;
            _静音 = false;
            重置捕获运行状态();
            确保飞字字体就绪();
            确保连击文本层级最上();
            计算天赋效果();
            初始化瞄准视觉();
            // Coroutines cannot start on an inactive object, so when inactive the pond stays empty
            // until Update's timers or a later 激活 add fish.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(初始填充鱼群());
            }
        }

        /// <summary>
        /// Muting also stops any clip currently playing on the fishing source. Unmuting does not
        /// replay it; 播放音效 simply stops returning early.
        /// </summary>
        public void 设置静音(bool 静音)
        {
            _静音 = 静音;
            if (_静音 && 捕鱼音效播放器 != null)
            {
                捕鱼音效播放器.Stop();
            }
        }

        /// <summary>
        /// Fills missing references from fallbacks: the container defaults to this transform, the
        /// spawn area to the container's or this object's RectTransform, and the prefab, coin text
        /// and panels to the fields of the same role on 家园管理器.Instance. Fields already assigned are
        /// never overwritten.
        /// </summary>
        public void 确保运行时引用()
        {
            if (鱼群容器 == null)
            {
                鱼群容器 = transform;
            }

            if (生成区域 == null)
            {
                生成区域 = 鱼群容器 as RectTransform;
                if (生成区域 == null)
                {
                    生成区域 = GetComponent<RectTransform>();
                }
            }

            // The manager lookups are skipped when 家园管理器.Instance is still null, so calling this
            // again after the manager exists fills what was missed.
            var mgr = 家园管理器.Instance;
            if (鱼预制体 == null && mgr != null)
            {
                鱼预制体 = mgr.鱼预制体;
            }

            if (家园币文本 == null && mgr != null)
            {
                家园币文本 = mgr.家园币文本;
            }

            if (天赋面板 == null && mgr != null)
            {
                天赋面板 = mgr.捕鱼天赋面板;
            }

            if (海域切换面板 == null && mgr != null)
            {
                海域切换面板 = mgr.海域选择面板;
            }

            确保渔场裁剪();
        }

        /// <summary>
        /// Fills the pond gradually, one attempt every 0.04 s, instead of instantiating every fish
        /// in one frame.
        /// </summary>
        private IEnumerator 初始填充鱼群()
        {
            // The target is 35 plus talent extra fish, limited by the pond cap; with 最大鱼数 80 and 3
            // extra fish it spawns 38 fish over about 1.5 s.
            int 目标数 = Mathf.Min(35 + _额外鱼数, 最大鱼数 + _额外鱼数);
            for (int i = 0; i < 目标数; i++)
            {
                // Checked on each step because Update's timer and waves keep spawning during the
                // fill and must not push the pond past its cap.
                if (_活跃鱼.Count < 最大鱼数 + _额外鱼数)
                {
                    生成鱼();
                }
                yield return new WaitForSeconds(0.04f);
            }
        }

        /// <summary>
        /// Ends a play session: Update stops, sound is muted, batch state is cleared, the cursor
        /// and aim visuals are restored, and all fish and temporary effects are destroyed. A later
        /// 激活 refills from scratch.
        /// </summary>
        public void 停用()
        {
            _已激活 = false;
            设置静音(true);
            重置捕获运行状态();
            恢复默认光标();
            隐藏瞄准视觉();
            清理临时表现();
        }

        /// <summary>
        /// Runs whenever the component or its GameObject is disabled, so fish and effects never
        /// survive a hidden pond. _已激活 stays unchanged here.
        /// </summary>
        private void OnDisable()
        {
            设置静音(true);
            清理临时表现();
        }

        /// <summary>
        /// Stops every coroutine started by this component first, so no animation can touch an
        /// object after it is destroyed. It then resets run-time counters, destroys fish and every
        /// pooled object, and destroys remaining container children except the aim root and fish.
        /// </summary>
        private void 清理临时表现()
        {
            // Because this also stops the sea-switch coroutine, _海域切换协程 is cleared; 球状闪电协程 is
            // stopped too, which is why _当前球闪数量 is reset by hand.
            StopAllCoroutines();
            _海域切换协程 = null;
            _点击顿帧中 = false;
            _当前球闪数量 = 0;
            重置捕获运行状态();
            清空活跃鱼();
            清空对象池(_水花池);
            清空对象池(_图片特效池);
            清空对象池(_伤害飞字池);
            清空对象池(_金币飞字池);
            清空对象池(_捕获花字池);
            清空对象池(_大字提示池);
            if (鱼群容器 == null)
            {
                return;
            }

            for (int i = 鱼群容器.childCount - 1; i >= 0; i--)
            {
                GameObject child = 鱼群容器.GetChild(i).gameObject;
                if (child == null)
                {
                    continue;
                }

                // The aim root is kept because _瞄准圈RT and _瞄准线RT still reference its children;
                // they are reused on the next activation.
                if (_瞄准视觉根 != null && child == _瞄准视觉根)
                {
                    continue;
                }

                if (child.GetComponent<鱼行为>() != null)
                {
                    continue;
                }

                Destroy(child);
            }
        }

        /// <summary>
        /// Destroys every queued object and leaves the queue empty. Entries already destroyed are
        /// skipped by the null check.
        /// </summary>
        private void 清空对象池(Queue<GameObject> 池)
        {
            if (池 == null)
            {
                return;
            }

            while (池.Count > 0)
            {
                GameObject go = 池.Dequeue();
                if (go != null)
                {
                    Destroy(go);
                }
            }
        }

        /// <summary>
        /// Destroys the GameObject of every tracked fish and empties _活跃鱼. Used by teardown and by
        /// sea switching, which refills right after.
        /// </summary>
        private void 清空活跃鱼()
        {
            for (int i = 0; i < _活跃鱼.Count; i++)
            {
                鱼行为 鱼 = _活跃鱼[i];
                if (鱼 != null)
                {
                    Destroy(鱼.gameObject);
                }
            }
            _活跃鱼.Clear();
        }

        /// <summary>
        /// Runs only after 激活. Its work happens in a fixed order: prune dead fish, update aiming
        /// when visible, spawn on the timer and in waves, run the combo timeout, fire timed
        /// talents, and finally apply shake. Spawning and talents keep running while visuals are
        /// hidden; only presentation is skipped.
        /// </summary>
        private void Update()
        {
            if (!_已激活) return;

            // Pruning first keeps the spawn cap and the low-count boost based on live fish only.
            清理无效活跃鱼();

            bool 可见视觉表现 = 可播放捕鱼视觉表现();
            if (可见视觉表现)
            {
                // On the frame visuals become playable again, the combo label is redrawn because
                // 刷新连击UI hid the fire while visuals were off.
                if (!_上次可见视觉表现)
                {
                    刷新连击UI();
                }
                更新瞄准器状态();
            }
            else
            {
                隐藏后台表现();
            }
            _上次可见视觉表现 = 可见视觉表现;

            float dt = Time.deltaTime;
            _生成计时 += dt;

            // 动态补偿：场上鱼太少时加快刷新
            float 当前生成间隔 = 生成间隔;
            // With the defaults, fewer than 20 live fish halves the interval from 0.4 s to 0.2 s;
            // a multiplier below 1 is raised to 1 so the boost can never slow spawning.
            if (_活跃鱼.Count < 低鱼数阈值)
            {
                float 紧急倍率 = Mathf.Max(低鱼数生成速度倍率, 1f);
                当前生成间隔 /= 紧急倍率;
            }

            // The timer only resets when a fish is actually spawned, so at the cap it keeps
            // growing and a fish appears on the first frame a slot frees up.
            if (_生成计时 >= 当前生成间隔 && _活跃鱼.Count < 最大鱼数 + _额外鱼数)
            {
                _生成计时 = 0f;
                生成鱼();
            }

            // 波次生成：固定间隔刷新一批鱼
            _波次计时 += dt;
            // A wave starts every 8 s even while another wave coroutine is still running; each
            // wave stops itself at the cap.
            if (_波次计时 >= _波次间隔)
            {
                _波次计时 = 0f;
                StartCoroutine(生成波次());
            }

            // 连击超时
            if (_当前连击 > 0)
            {
                _连击计时 += dt;
                // When 是否满足自动捕鱼保连条件 holds, the combo timer is reset every frame, so the combo can
                // no longer time out.
                if (是否满足自动捕鱼保连条件())
                {
                    _连击计时 = 0f;
                }

                // The timeout is 连击超时 plus the talent extra; with 3 s and 0.6 s extra, the combo
                // drops to 0 after 3.6 s without a capture.
                if (_连击计时 >= 连击超时 + _连击超时额外)
                {
                    _当前连击 = 0;
                    刷新连击UI();
                }
            }

            // 自动捕获计时
            if (_有自动 && _自动间隔 > 0)
            {
                // The interval is only positive when some A-series talent has been learned; 计算天赋效果
                // then clamps it to 2.5–20 s.
                _自动计时 += dt;
                if (_自动计时 >= _自动间隔)
                {
                    _自动计时 = 0f;
                    自动捕获();
                }
            }

            // 天赋计时器
            if (_有陷阱)
            {
                _陷阱计时 += dt;
                if (_陷阱计时 >= _陷阱间隔)
                {
                    _陷阱计时 = 0f;
                    // Each timer expiry places 1–4 traps at independent random positions, each
                    // running its own 5-second coroutine.
                    for (int i = 0; i < _陷阱数量; i++)
                    放置陷阱();
                }
            }

            if (_有毒雾)
            {
                _毒雾计时 += dt;
                if (_毒雾计时 >= _毒雾间隔)
                {
                    _毒雾计时 = 0f;
                    释放毒雾();
                }
            }

            if (_有闪电风暴)
            {
                _闪电风暴计时 += dt;
                if (_闪电风暴计时 >= _闪电风暴间隔)
                {
                    _闪电风暴计时 = 0f;
                    闪电风暴();
                }
            }

            // 震动效果
            if (可见视觉表现)
            {
                // Shake runs only while visible; 隐藏后台表现 clears the shake state on hidden frames,
                // so it never resumes late.
                更新震动(dt);
            }
        }

        /// <summary>
        /// The combo-keeping rule applies only when auto capture is learned, the current sea
        /// unlocks no later than the sea with ID 保连截止海域ID, and every configured talent is at its
        /// maximum level. One unfinished talent, a missing save or missing configuration makes it
        /// false.
        /// </summary>
        private bool 是否满足自动捕鱼保连条件()
        {
            if (!_有自动)
            {
                return false;
            }

            var mgr = 家园管理器.Instance;
            if (mgr == null || mgr.天赋配置列表 == null)
            {
                return false;
            }

            海域配置 当前海域 = mgr.获取当前海域配置();
            if (当前海域 == null || !是否允许自动保连海域(mgr, 当前海域))
            {
                return false;
            }

            捕鱼存档 数据 = 获取捕鱼数据();
            if (数据 == null)
            {
                return false;
            }

            // Entries with an empty ID or a maximum level of 0 are skipped, so they cannot block
            // the rule.
            foreach (var cfg in mgr.天赋配置列表)
            {
                if (cfg == null || string.IsNullOrWhiteSpace(cfg.ID))
                {
                    continue;
                }

                int 最大等级 = 获取节点最大等级(cfg);
                if (最大等级 <= 0)
                {
                    continue;
                }

                // Stored levels above the maximum are clamped, so over-levelled legacy data still
                // counts as maxed.
                int 当前等级 = Mathf.Clamp(获取天赋等级(数据, cfg.ID), 0, 最大等级);
                if (当前等级 < 最大等级)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the unlock adventure level of the sea whose ID equals 保连截止海域ID and allows seas
        /// that unlock at or below it. When that sea is absent from the list, every sea is refused.
        /// </summary>
        private bool 是否允许自动保连海域(家园管理器 mgr, 海域配置 当前海域)
        {
            if (mgr == null || 当前海域 == null)
            {
                return false;
            }

            if (mgr.海域配置列表 == null || mgr.海域配置列表.Count == 0)
            {
                return false;
            }

            int 保连截止等级 = -1;
            for (int i = 0; i < mgr.海域配置列表.Count; i++)
            {
                海域配置 海域 = mgr.海域配置列表[i];
                if (海域 == null || string.IsNullOrEmpty(海域.ID))
                {
                    continue;
                }

                // The first matching entry wins; later duplicates with the same ID are ignored.
                if (海域.ID == 保连截止海域ID)
                {
                    保连截止等级 = 海域.解锁冒险等级;
                    break;
                }
            }

            if (保连截止等级 < 0)
            {
                return false;
            }

            return 当前海域.解锁冒险等级 <= 保连截止等级;
        }

        /// <summary>
        /// Per-frame aiming. While the mouse is over the unblocked pond it updates the aim centre,
        /// the cursor colour and the aim visuals, and a left click fires 尝试执行瞄准攻击. Otherwise the
        /// system cursor and hidden visuals are restored.
        /// </summary>
        private void 更新瞄准器状态()
        {
            _鼠标在海域内 = 鼠标在海域范围内();
            if (_鼠标在海域内)
            {
                Vector3 鼠标世界 = 获取鼠标世界位置();
                _当前瞄准中心本地 = 获取鼠标本地位置();
                // The "any fish in range" test walks every fish, so it is recomputed only every
                // third frame and the cached result drives the cursor in between. The initial
                // cache frame of -99 forces a recomputation on the first call.
                if (Time.frameCount - _命中检测缓存帧 >= 3)
                {
                    _命中检测结果重算(_当前瞄准中心本地);
                    _命中检测缓存帧 = Time.frameCount;
                }
                bool 有命中 = _命中检测缓存结果;
                应用瞄准光标(有命中);
                更新瞄准视觉(有命中, 鼠标世界);

                // The click uses the world position for effects; the hit test itself uses
                // _当前瞄准中心本地, which was just set.
                if (Input.GetMouseButtonDown(0))
                {
                    尝试执行瞄准攻击(鼠标世界);
                }
            }
            else
            {
                恢复默认光标();
                隐藏瞄准视觉();
            }
        }

        /// <summary>
        /// Sets the cached flag when any live fish lies within aim range of the centre or of an
        /// active sub-aimer point, returning at the first hit. Distances are compared squared to
        /// avoid square roots; fish anchoredPosition is used directly because fish are children of
        /// 鱼群容器, the space of the aim centre.
        /// </summary>
        private void _命中检测结果重算(Vector2 中心本地)
        {
            float 当前范围 = 当前瞄准范围();
            float 范围平方 = 当前范围 * 当前范围;
            _命中检测缓存结果 = false;
            for (int i = 0; i < _活跃鱼.Count; i++)
            {
                鱼行为 鱼 = _活跃鱼[i];
                if (鱼 == null || 鱼.已死亡)
                {
                    continue;
                }

                RectTransform rt = 鱼.transform as RectTransform;
                if (rt == null)
                {
                    continue;
                }

                Vector2 鱼本地 = rt.anchoredPosition;
                float 距离 = (鱼本地 - 中心本地).sqrMagnitude;
                if (距离 <= 范围平方)
                {
                    _命中检测缓存结果 = true;
                    return;
                }

                // The offsets here must match 收集瞄准点: two sub-aimers add points above and below,
                // four add left and right as well. A count of 3 behaves like 2, and 5 or 6 behave
                // like 4.
                float 偏移 = Mathf.Max(20f, _副瞄准器偏移);
                if (_副瞄准器数量 >= 2)
                {
                    float d2 = (鱼本地 - 中心本地 - Vector2.up * 偏移).sqrMagnitude;
                    if (d2 <= 范围平方) { _命中检测缓存结果 = true; return; }
                    d2 = (鱼本地 - 中心本地 - Vector2.down * 偏移).sqrMagnitude;
                    if (d2 <= 范围平方) { _命中检测缓存结果 = true; return; }
                }
                if (_副瞄准器数量 >= 4)
                {
                    float d2 = (鱼本地 - 中心本地 - Vector2.left * 偏移).sqrMagnitude;
                    if (d2 <= 范围平方) { _命中检测缓存结果 = true; return; }
                    d2 = (鱼本地 - 中心本地 - Vector2.right * 偏移).sqrMagnitude;
                    if (d2 <= 范围平方) { _命中检测缓存结果 = true; return; }
                }
            }
        }

        /// <summary>
        /// Builds the aim visuals once under the container: five rotating rings (one per possible
        /// aim point) and four lines from the centre to the sub-aimer points, all starting
        /// inactive. It is skipped while visuals are off, so 更新瞄准视觉 builds it lazily later.
        /// </summary>
        private void 初始化瞄准视觉()
        {
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (_瞄准视觉根 != null || 鱼群容器 == null)
            {
                return;
            }

            _瞄准视觉根 = new GameObject("瞄准视觉根", typeof(RectTransform));
            _瞄准视觉根.transform.SetParent(鱼群容器, false);
            _瞄准视觉根.transform.SetAsLastSibling();

            // Ring 0 marks the main aim point and is more opaque; the other four are reserved for
            // sub-aimers.
            for (int i = 0; i < 5; i++)
            {
                GameObject ring = new GameObject($"准星圈_{i}", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                ring.transform.SetParent(_瞄准视觉根.transform, false);
                RectTransform rt = ring.GetComponent<RectTransform>();
                Image img = ring.GetComponent<Image>();
                img.sprite = 获取环形Sprite();
                img.raycastTarget = false;
                img.color = new Color(0.5f, 0.85f, 1f, i == 0 ? 0.9f : 0.45f);
                ring.SetActive(false);
                _瞄准圈RT.Add(rt);
                _瞄准圈IMG.Add(img);
            }

            // A 2×2 white texture is enough for the lines; the colour and size come from the Image
            // and RectTransform.
            _瞄准线贴图 = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            _瞄准线贴图.filterMode = FilterMode.Bilinear;
            _瞄准线贴图.SetPixel(0, 0, Color.white);
            _瞄准线贴图.SetPixel(1, 0, Color.white);
            _瞄准线贴图.SetPixel(0, 1, Color.white);
            _瞄准线贴图.SetPixel(1, 1, Color.white);
            _瞄准线贴图.Apply();
            _瞄准线Sprite = Sprite.Create(_瞄准线贴图, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));

            for (int i = 0; i < 4; i++)
            {
                GameObject line = new GameObject($"准星连线_{i}", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                line.transform.SetParent(_瞄准视觉根.transform, false);
                RectTransform rt = line.GetComponent<RectTransform>();
                Image img = line.GetComponent<Image>();
                img.sprite = _瞄准线Sprite;
                img.raycastTarget = false;
                img.color = new Color(0.55f, 0.88f, 1f, 0.35f);
                line.SetActive(false);
                _瞄准线RT.Add(rt);
                _瞄准线IMG.Add(img);
            }
        }

        /// <summary>
        /// Places one ring per collected aim point and one line from the centre to each extra
        /// point, and colours them red-orange when a fish is in range and blue otherwise. Unused
        /// rings and lines are deactivated each frame.
        /// </summary>
        private void 更新瞄准视觉(bool 有命中, Vector3 中心世界)
        {
            if (!可播放捕鱼视觉表现())
            {
                隐藏瞄准视觉();
                return;
            }

            初始化瞄准视觉();
            if (_瞄准视觉根 == null)
            {
                return;
            }

            收集瞄准点(中心世界);
            float 当前范围 = 当前瞄准范围();
            // Ring scale pulses around 1: ±4% at 8 rad/s when idle and ±8% at 11 rad/s while a
            // fish is in range.
            float 脉冲 = 1f + Mathf.Sin(Time.time * (有命中 ? 11f : 8f)) * (有命中 ? 0.08f : 0.04f);

            for (int i = 0; i < _瞄准圈RT.Count; i++)
            {
                bool 可见 = i < _瞄准本地缓存.Count;
                _瞄准圈RT[i].gameObject.SetActive(可见);
                if (!可见)
                {
                    continue;
                }

                // With an aim range of 52, the main ring is drawn 104 wide and each sub ring about
                // 70 wide, before the pulse.
                float 比例 = i == 0 ? 2.0f : 1.35f;
                float 大小 = 当前范围 * 比例 * 脉冲;
                _瞄准圈RT[i].anchoredPosition = _瞄准本地缓存[i];
                _瞄准圈RT[i].sizeDelta = new Vector2(大小, 大小);
                _瞄准圈RT[i].localEulerAngles = new Vector3(0f, 0f, (i == 0 ? -1f : 1f) * Time.time * (有命中 ? 120f : 72f));

                Color c = 有命中
                    ? (i == 0 ? new Color(1f, 0.35f, 0.30f, 0.92f) : new Color(1f, 0.60f, 0.35f, 0.56f))
                    : (i == 0 ? new Color(0.5f, 0.86f, 1f, 0.92f) : new Color(0.5f, 0.80f, 1f, 0.46f));
                _瞄准圈IMG[i].color = c;
            }

            for (int i = 0; i < _瞄准线RT.Count; i++)
            {
                // Line i joins the centre to point i+1, so with only the centre point no line is
                // shown.
                bool 可见 = i + 1 < _瞄准本地缓存.Count;
                _瞄准线RT[i].gameObject.SetActive(可见);
                if (!可见)
                {
                    continue;
                }

                Vector2 起点 = _瞄准本地缓存[0];
                Vector2 终点 = _瞄准本地缓存[i + 1];
                Vector2 中点 = (起点 + 终点) * 0.5f;
                float 长度 = Vector2.Distance(起点, 终点);
                float 角度 = Mathf.Atan2(终点.y - 起点.y, 终点.x - 起点.x) * Mathf.Rad2Deg;

                _瞄准线RT[i].anchoredPosition = 中点;
                // Lines are at least 8 units long so a sub-aimer right next to the centre still
                // shows a stub.
                _瞄准线RT[i].sizeDelta = new Vector2(Mathf.Max(8f, 长度), 有命中 ? 6f : 4f);
                _瞄准线RT[i].localEulerAngles = new Vector3(0f, 0f, 角度);
                _瞄准线IMG[i].color = 有命中 ? new Color(1f, 0.52f, 0.36f, 0.70f) : new Color(0.55f, 0.88f, 1f, 0.35f);
            }
        }

        /// <summary>
        /// Deactivates every ring and line without destroying them; the null checks cover objects
        /// already destroyed by cleanup.
        /// </summary>
        private void 隐藏瞄准视觉()
        {
            for (int i = 0; i < _瞄准圈RT.Count; i++)
            {
                if (_瞄准圈RT[i] != null)
                {
                    _瞄准圈RT[i].gameObject.SetActive(false);
                }
            }

            for (int i = 0; i < _瞄准线RT.Count; i++)
            {
                if (_瞄准线RT[i] != null)
                {
                    _瞄准线RT[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// True only when the mouse converts to a point inside the spawn rect and no other UI is on
        /// top of it. The conversion uses the canvas camera from 获取UICamera, so it works for both
        /// overlay and camera canvases.
        /// </summary>
        private bool 鼠标在海域范围内()
        {
            if (生成区域 == null) return false;
            Camera uiCamera = 获取UICamera();
            // A false return here means the screen point could not be projected onto the rect's
            // plane.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(生成区域, Input.mousePosition, uiCamera, out Vector2 localPos))
            {
                return false;
            }
            if (!生成区域.rect.Contains(localPos))
            {
                return false;
            }
            // The blocking test runs last because it performs a full EventSystem raycast, the most
            // expensive step.
            if (是否被UI遮挡()) return false;
            return true;
        }

        /// <summary>
        /// Raycasts all UI at the mouse and treats the pond as blocked when the topmost hit is
        /// neither inside 生成区域 nor inside 鱼群容器. No EventSystem, or no hit at all, counts as not
        /// blocked. The result list is reused to avoid an allocation per frame.
        /// </summary>
        private bool 是否被UI遮挡()
        {
            var eventSystem = UnityEngine.EventSystems.EventSystem.current;
            if (eventSystem == null) return false;

            var pointerEventData = new UnityEngine.EventSystems.PointerEventData(eventSystem);
            pointerEventData.position = Input.mousePosition;
            _ui遮挡检测缓存.Clear();
            eventSystem.RaycastAll(pointerEventData, _ui遮挡检测缓存);
            if (_ui遮挡检测缓存.Count == 0) return false;

            // Only the first result is checked; it is the frontmost hit, so a panel in front of
            // the pond wins over fish behind it.
            GameObject hitObj = _ui遮挡检测缓存[0].gameObject;
            if (hitObj.transform.IsChildOf(生成区域) || hitObj == 生成区域.gameObject)
            {
                return false;
            }

            if (鱼群容器 != null)
            {
                if (hitObj.transform.IsChildOf(鱼群容器) || hitObj == 鱼群容器.gameObject)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Screen-space-overlay canvases need a null camera for RectTransformUtility; other modes
        /// use the canvas's worldCamera.
        /// </summary>
        private Camera 获取UICamera()
        {
            Canvas canvas = 生成区域 != null ? 生成区域.GetComponentInParent<Canvas>() : null;
            if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return null;
            }

            return canvas.worldCamera;
        }

        /// <summary>
        /// Mouse position projected into world space on the container's plane, used as the world
        /// origin for attack effects. It is the zero vector when the container has no
        /// RectTransform.
        /// </summary>
        private Vector3 获取鼠标世界位置()
        {
            RectTransform rectContainer = 鱼群容器 as RectTransform;
            if (rectContainer == null)
            {
                return Vector3.zero;
            }

            Camera uiCamera = 获取UICamera();
            RectTransformUtility.ScreenPointToWorldPointInRectangle(rectContainer, Input.mousePosition, uiCamera, out Vector3 worldPos);
            return worldPos;
        }

        /// <summary>
        /// Mouse position in the container's local space, the same space as fish anchoredPosition.
        /// It is the zero vector when the container has no RectTransform.
        /// </summary>
        private Vector2 获取鼠标本地位置()
        {
            RectTransform rectContainer = 鱼群容器 as RectTransform;
            if (rectContainer == null)
            {
                return Vector2.zero;
            }

            Camera uiCamera = 获取UICamera();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectContainer, Input.mousePosition, uiCamera, out Vector2 localPos);
            return localPos;
        }

        /// <summary>
        /// Switches the hardware cursor to the idle or hit texture and records that a custom cursor
        /// is active, so 恢复默认光标 knows to undo it.
        /// </summary>
        private void 应用瞄准光标(bool 命中)
        {
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            Texture2D targetCursor = 命中 ? _瞄准光标命中 : _瞄准光标普通;
            if (targetCursor == null)
            {
                return;
            }

            // The hot spot is the texture centre, so the crosshair rather than the top-left corner
            // marks the aim point.
            Cursor.SetCursor(targetCursor, new Vector2(targetCursor.width * 0.5f, targetCursor.height * 0.5f), CursorMode.Auto);
            _已设置瞄准光标 = true;
        }

        /// <summary>
        /// Resets the system cursor only when this component had changed it, which avoids
        /// overriding cursors set by other UI.
        /// </summary>
        private void 恢复默认光标()
        {
            if (!_已设置瞄准光标)
            {
                return;
            }

            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            _已设置瞄准光标 = false;
        }

        /// <summary>
        /// Base 40 plus the talent bonus, kept between 24 and 80; a bonus of 12 gives 52, and any
        /// bonus of 40 or more gives 80.
        /// </summary>
        private float 当前瞄准范围()
        {
            return Mathf.Clamp(_瞄准基础范围 + _瞄准范围加成, 24f, _瞄准范围上限);
        }

        /// <summary>
        /// Rebuilds the parallel world and local aim point lists: centre first, then up and down
        /// when there are two or more sub-aimers, then left and right when there are four or more.
        /// At most five points result, matching the five rings.
        /// </summary>
        private void 收集瞄准点(Vector3 中心世界)
        {
            _瞄准点缓存.Clear();
            _瞄准本地缓存.Clear();

            _瞄准点缓存.Add(中心世界);
            _瞄准本地缓存.Add(_当前瞄准中心本地);

            // 计算天赋效果 keeps the sub-aimer offset between 80 and 220, so the 20 floor only matters
            // before talents have been computed.
            float 偏移 = Mathf.Max(20f, _副瞄准器偏移);
            if (_副瞄准器数量 >= 2)
            {
                _瞄准点缓存.Add(中心世界 + Vector3.up * 偏移);
                _瞄准本地缓存.Add(_当前瞄准中心本地 + Vector2.up * 偏移);
                _瞄准点缓存.Add(中心世界 + Vector3.down * 偏移);
                _瞄准本地缓存.Add(_当前瞄准中心本地 + Vector2.down * 偏移);
            }

            if (_副瞄准器数量 >= 4)
            {
                _瞄准点缓存.Add(中心世界 + Vector3.left * 偏移);
                _瞄准本地缓存.Add(_当前瞄准中心本地 + Vector2.left * 偏移);
                _瞄准点缓存.Add(中心世界 + Vector3.right * 偏移);
                _瞄准本地缓存.Add(_当前瞄准中心本地 + Vector2.right * 偏移);
            }
        }

        /// <summary>
        /// Forces an immediate recomputation of the hit test at the current aim centre; the world
        /// position argument is not read.
        /// </summary>
        private bool 瞄准区域是否有鱼(Vector3 中心世界)
        {
            _命中检测结果重算(_当前瞄准中心本地);
            return _命中检测缓存结果;
        }

        /// <summary>
        /// Executes one aimed attack. Every live fish within range of any aim point is a candidate,
        /// ranked by its closest distance, and the nearest ones up to the hit limit are struck
        /// through 点击鱼 as a range-attack batch. Capture shakes are merged and the UI is refreshed
        /// once at the end.
        /// </summary>
        private void 尝试执行瞄准攻击(Vector3 中心世界)
        {
            // One attack per frame: a mouse click in Update and a direct 点击鱼 from a fish's own
            // click handler in the same frame produce only one attack.
            if (_最后瞄准攻击帧 == Time.frameCount)
            {
                return;
            }
            _最后瞄准攻击帧 = Time.frameCount;

            收集瞄准点(中心世界);
            float 当前范围 = 当前瞄准范围();
            float 范围平方 = 当前范围 * 当前范围;
            List<瞄准命中候选> 命中候选 = new List<瞄准命中候选>();

            for (int i = 0; i < _活跃鱼.Count; i++)
            {
                鱼行为 鱼 = _活跃鱼[i];
                if (鱼 == null || 鱼.已死亡)
                {
                    continue;
                }

                RectTransform rt = 鱼.transform as RectTransform;
                if (rt == null)
                {
                    continue;
                }

                Vector2 鱼本地 = rt.anchoredPosition;
                // A fish keeps the smallest squared distance over all aim points in range. If none
                // is in range the value stays at float.MaxValue and the fish is skipped.
                float 最近距离平方 = float.MaxValue;
                for (int k = 0; k < _瞄准本地缓存.Count; k++)
                {
                    float d2 = (鱼本地 - _瞄准本地缓存[k]).sqrMagnitude;
                    if (d2 > 范围平方)
                    {
                        continue;
                    }

                    if (d2 < 最近距离平方)
                    {
                        最近距离平方 = d2;
                    }
                }

                if (最近距离平方 >= float.MaxValue)
                {
                    continue;
                }

                命中候选.Add(new 瞄准命中候选
                {
                    目标鱼 = 鱼,
                    距离平方 = 最近距离平方
                });
            }

            if (命中候选.Count == 0)
            {
                return;
            }

            // Sorting by distance makes the hit order, and therefore the falloff index used in
            // 点击鱼, favour the fish closest to an aim point.
            命中候选.Sort((a, b) => a.距离平方.CompareTo(b.距离平方));
            // The limit is 5 plus the sub-aimer count, at least 1; with four sub-aimers up to 9
            // fish are hit, and extra candidates are ignored.
            int 上限 = Mathf.Max(1, _瞄准单次最大命中 + _副瞄准器数量);
            int 命中数量 = Mathf.Min(上限, 命中候选.Count);
            List<鱼行为> 选中目标 = new List<鱼行为>(命中数量);
            for (int i = 0; i < 命中数量; i++)
            {
                选中目标.Add(命中候选[i].目标鱼);
            }

            if (选中目标.Count == 0)
            {
                return;
            }

            // Feedback plays before damage, because 捕获鱼 destroys captured fish shortly afterwards
            // and the trails need their positions.
            播放瞄准攻击反馈(中心世界, 选中目标.Count);
            播放命中追踪反馈(选中目标);

            // 瞄准攻击：周期内合并震动，结束后统一触发
            _正在执行范围攻击 = true;
            _批量击杀计数 = 0;
            _批量最大震动 = 0f;
            try
            {
                for (int j = 0; j < 选中目标.Count; j++)
                {
                    // The hit index drives damage falloff in 点击鱼: the first target takes full
                    // damage and each later one 12% less.
                    _范围攻击命中序号 = j;
                    点击鱼(选中目标[j]);
                }
            }
            finally
            {
                _正在执行范围攻击 = false;
                _范围攻击命中序号 = 0;
                // Capture shakes from the whole batch are merged into one. The strongest recorded
                // strength is played once, for 0.15 s.
                if (_批量最大震动 > 0f)
                {
                    触发震动(_批量最大震动, 0.15f);
                }
                刷新UI();
                刷新连击UI();
            }
        }

        /// <summary>
        /// Draws a lightning trail from the nearest aim point to each of the first ten targets and
        /// briefly highlights them. Dead fish are skipped.
        /// </summary>
        private void 播放命中追踪反馈(List<鱼行为> targets)
        {
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (targets == null || targets.Count == 0)
            {
                return;
            }

            int trail = Mathf.Min(10, targets.Count);
            for (int i = 0; i < trail; i++)
            {
                鱼行为 鱼 = targets[i];
                if (鱼 == null || 鱼.已死亡)
                {
                    continue;
                }

                // The trail starts at whichever collected aim point is closest in world space, so
                // sub-aimer hits appear to come from their own crosshair.
                Vector3 fromPoint = _瞄准点缓存.Count > 0 ? _瞄准点缓存[0] : 鱼.transform.position;
                float minD = float.MaxValue;
                for (int k = 0; k < _瞄准点缓存.Count; k++)
                {
                    float d = Vector3.Distance(_瞄准点缓存[k], 鱼.transform.position);
                    if (d < minD)
                    {
                        minD = d;
                        fromPoint = _瞄准点缓存[k];
                    }
                }

                播放闪电链特效(fromPoint, 鱼.transform.position);
                鱼.播放锁定高亮(0.12f);
            }
        }

        /// <summary>
        /// Plays ripples and coloured bursts at each aim point, a shake scaled by hit count and the
        /// electric sound. Three or more hits switch the effect to the stronger orange style.
        /// </summary>
        private void 播放瞄准攻击反馈(Vector3 中心世界, int 命中数)
        {
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            float 当前范围 = 当前瞄准范围();
            for (int i = 0; i < _瞄准点缓存.Count; i++)
            {
                Vector3 p = _瞄准点缓存[i];
                播放涟漪环(p, 命中数 >= 3);
                播放天赋华彩(p, 命中数 >= 3 ? new Color(1f, 0.45f, 0.25f) : new Color(0.5f, 0.86f, 1f), 3, 当前范围 * 1.4f);
            }

            // Shake grows 0.55 per hit from 2.5, capped at 16, with duration growing 0.008 s per
            // hit; five hits give strength 5.25 for 0.10 s.
            float 震动强度 = Mathf.Clamp(2.5f + 命中数 * 0.55f, 2.5f, 16f);
            float 震动时间 = Mathf.Clamp(0.06f + 命中数 * 0.008f, 0.06f, 0.18f);
            触发震动(震动强度, 震动时间);

            if (电击音效 != null)
            {
                播放音效(电击音效, 1f, 1f);
            }

            // 点击顿帧 ends immediately, so the flag check only keeps extra coroutines from being
            // queued.
            if (!_点击顿帧中)
            {
                StartCoroutine(点击顿帧(0.032f));
            }
        }

        private IEnumerator 点击顿帧(float 时长)
        {
            // 自动范围捕获会高频触发，跳过全局 timeScale 顿帧，避免游戏节奏被拖慢。
            yield break;
        }

        /// <summary>
        /// Spawns one fish at a random point in the spawn area: it picks a rarity from the current
        /// sea's weights, picks a configured fish of that rarity, instantiates the prefab under
        /// 鱼群容器 and registers it in _活跃鱼. It returns silently when the prefab, container, manager,
        /// sea or fish list is missing.
        /// </summary>
        private void 生成鱼()
        {
            if (鱼预制体 == null) return;
            if (鱼群容器 == null) return;

            var mgr = 家园管理器.Instance;
            if (mgr == null) return;

            var 当前海域 = mgr.获取当前海域配置();
            if (当前海域 == null) return;

            // 随机抽取稀有度
            鱼类稀有度枚举 抽取稀有度 = 加权随机稀有度(当前海域.稀有度权重);

            // 从配置中随机选一种鱼
            var 可用鱼 = mgr.鱼类配置列表.FindAll(f => f.稀有度 == 抽取稀有度);
            // When no fish exists for the drawn rarity, a 普通 fish is used; when there is none
            // either, nothing is spawned.
            if (可用鱼.Count == 0)
            {
                可用鱼 = mgr.鱼类配置列表.FindAll(f => f.稀有度 == 鱼类稀有度枚举.普通);
            }
            if (可用鱼.Count == 0) return;

            var 选中 = 可用鱼[UnityEngine.Random.Range(0, 可用鱼.Count)];

            // 实例化
            GameObject go = Instantiate(鱼预制体, 鱼群容器);
            // A prefab without 鱼行为 gets one added, so every spawned fish can be tracked and hit.
            鱼行为 行为 = go.GetComponent<鱼行为>();
            if (行为 == null)
            {
                行为 = go.AddComponent<鱼行为>();
            }

            // 随机位置
            Vector2 出生点 = 随机位置();
            go.GetComponent<RectTransform>().anchoredPosition = 出生点;

            // 初始化
            行为.初始化(选中, 当前海域.鱼类品质系数);
            // Only fish registered here are found by aiming, auto capture and area talents.
            _活跃鱼.Add(行为);
        }

        /// <summary>
        /// Weighted draw over five rarities. Every weight except index 0 is scaled by 1 + _稀有加成.
        /// With weights {60,25,10,4,1} and a bonus of 0.5, the total is 120 and the cumulative
        /// bounds are 60, 97.5, 112.5, 118.5 and 120. Fewer than five weights always give 普通.
        /// </summary>
        private 鱼类稀有度枚举 加权随机稀有度(float[] 权重)
        {
            if (权重 == null || 权重.Length < 5)
            {
                return 鱼类稀有度枚举.普通;
            }

            float 总权重 = 0f;
            for (int i = 0; i < 5; i++)
            {
                float 加成 = i >= 1 ? (1f + _稀有加成) : 1f;
                总权重 += 权重[i] * 加成;
            }

            float 随机 = UnityEngine.Random.Range(0f, 总权重);
            float 累加 = 0f;
            for (int i = 0; i < 5; i++)
            {
                float 加成 = i >= 1 ? (1f + _稀有加成) : 1f;
                累加 += 权重[i] * 加成;
                if (随机 <= 累加)
                {
                    // The index is cast straight to the enum, so weight order must match enum
                    // values 0–4.
                    return (鱼类稀有度枚举)i;
                }
            }

            return 鱼类稀有度枚举.普通;
        }

        /// <summary>
        /// Uniform point inside the spawn rect, in that rect's local space; the caller assigns it
        /// as the fish's anchoredPosition.
        /// </summary>
        private Vector2 随机位置()
        {
            if (生成区域 == null)
            {
                return Vector2.zero;
            }

            Rect area = 生成区域.rect;
            float x = UnityEngine.Random.Range(area.xMin, area.xMax);
            float y = UnityEngine.Random.Range(area.yMin, area.yMax);
            return new Vector2(x, y);
        }

        /// <summary>玩家点击鱼</summary>
        public void 点击鱼(鱼行为 鱼)
        {
            if (鱼 == null || 鱼.已死亡) return;
            // Outside a batch, a direct click on a fish becomes an aimed attack centred on that
            // fish, so single clicks also get multi-target hits, falloff and merged shake. The
            // damage code below therefore only runs inside a batch.
            if (!_正在执行范围攻击)
            {
                RectTransform clickedRt = 鱼.transform as RectTransform;
                if (clickedRt != null)
                {
                    _当前瞄准中心本地 = clickedRt.anchoredPosition;
                }

                尝试执行瞄准攻击(鱼.transform.position);
                return;
            }

            // Base damage 15 plus the talent bonus (at most 10).
            int 伤害 = 15 + _额外伤害;
            bool 暴击 = false;

            // 范围攻击按命中序号递减伤害
            if (_正在执行范围攻击)
            {
                // Falloff drops 12% per hit index down to 35%; with 17 base damage the fourth
                // target (index 3) gets 17 × 0.64 = 10.88, rounded to 11, and every hit deals at
                // least 1.
                float 主目标增幅 = Mathf.Clamp(1f - _范围攻击命中序号 * 0.12f, 0.35f, 1f);
                伤害 = Mathf.Max(1, Mathf.RoundToInt(伤害 * 主目标增幅));
            }

            // 秒杀
            if (_秒杀概率 > 0 && UnityEngine.Random.value < _秒杀概率)
            {
                // 秒杀 and the double hit roll independently and each doubles damage, so both
                // together multiply it by 4.
                伤害 *= 2;
                暴击 = true;
            }

            // 双击
            if (UnityEngine.Random.value < 获取双击概率())
            {
                // Either doubling marks the hit as a crit, which selects the crit sound, stronger
                // ripples and the orange crit text.
                伤害 *= 2;
                暴击 = true;
            }

            鱼.受到伤害(伤害);
            // Auto-capture hits use 0.45× sound volume and lighter shake and skip the crit-only
            // visuals, since they fire many hits at once.
            bool 是否自动连续点击 = _正在执行自动捕获;
            float 特效倍率 = 是否自动连续点击 ? 0.45f : 1f;

            // 涟漪（暴击加强）
            播放涟漪环(鱼.transform.position, 暴击 && !是否自动连续点击);
            if (暴击 && !是否自动连续点击)
            {
                播放暴击圆爆(鱼.transform.position);
            }

            // 水花
            播放水花(鱼.transform.position);

            // 自动点击减半水花粒子，降低表现叠加带来的卡顿感
            if (!是否自动连续点击 || _范围攻击命中序号 % 2 == 0)
            {
                // During auto capture only even hit indices get round particles, halving the
                // particle count.
                播放圆形水花粒子(鱼.transform.position);
            }

            // 飞字
            显示伤害飞字(鱼.transform.position, 伤害, 暴击 && !是否自动连续点击);

            // 点击命中音效
            if (暴击)
            {
                // Crit sound falls back from 暴击命中音效 to 闪电音效 to 电击音效.
                AudioClip critClip = 暴击命中音效 != null ? 暴击命中音效 : 闪电音效 != null ? 闪电音效 : 电击音效;
                if (critClip != null)
                {
                    播放音效(critClip, 1.12f * 特效倍率, UnityEngine.Random.Range(1.02f, 1.12f));
                }
            }
            else
            {
                AudioClip normalClip = 普通命中音效 != null ? 普通命中音效 : 电击音效 != null ? 电击音效 : 声音.Instance?.普通捕获音效;
                if (normalClip != null)
                {
                    播放音效(normalClip, 0.95f * 特效倍率, UnityEngine.Random.Range(0.96f, 1.04f));
                }
            }

            // 震动（暴击更强）
            float 震动强度 = 暴击 ? 4f : 2f;
            // Per-hit shake is not merged into the batch maximum; it goes straight to 触发震动, which
            // keeps the larger of the current and new values.
            触发震动(是否自动连续点击 ? 震动强度 * 0.35f : 震动强度, 是否自动连续点击 ? 0.06f : 0.1f);

            // 天赋效果
            if (_电击范围 > 0)
            {
                // Electric damage triggers on every hit once any W00 level is learned, independent
                // of whether this hit killed the fish.
                电击攻击(鱼.transform.position);
            }

            if (_有冰霜 && !鱼.已死亡)
            {
                鱼.施加减速(_冰霜减速 * _元素加成, _冰霜持续);
            }

            if (_有灼烧 && !鱼.已死亡)
            {
                鱼.施加灼烧(Mathf.RoundToInt(_灼烧伤害值 * _元素加成), _灼烧持续);
            }

            // On-kill talents roll only when the struck fish ended up dead; each uses its own
            // independent roll.
            if (鱼.已死亡)
            {
                // The Contains check keeps a fish that another path has already captured and
                // removed from _活跃鱼 from paying out twice.
                if (_活跃鱼.Contains(鱼))
                {
                    捕获鱼(鱼);
                }

                if (_连锁概率 > 0 && UnityEngine.Random.value < _连锁概率)
                连锁攻击(鱼.transform.position, 伤害);

                if (_有冰冻爆发 && UnityEngine.Random.value < _冰冻概率 * _元素加成)
                冰冻爆发(鱼.transform.position);

                if (_有火焰风暴 && UnityEngine.Random.value < _火焰风暴概率)
                火焰风暴(鱼.transform.position);

                if (_有电网 && UnityEngine.Random.value < _电网概率)
                释放电网(鱼.transform.position);

                if (_有球闪 && UnityEngine.Random.value < _球闪概率)
                生成球状闪电(鱼.transform.position);

                if (_有流星雨 && UnityEngine.Random.value < _流星雨概率)
                流星雨();
            }

            // 穿透
            if (_穿透数 > 0)
            {
                // Penetration is a float from talents, capped at 6; flooring means 1.9 counts as
                // one extra target.
                int 可穿透数 = Mathf.FloorToInt(_穿透数);
                Vector3 原位置 = 鱼.transform.position;
                int 已穿透 = 0;
                // A copy is iterated because 捕获鱼 removes fish from _活跃鱼 while the loop runs.
                // Distance here is measured in world units, unlike the local-space aim test.
                var 候选 = new List<鱼行为>(_活跃鱼);
                foreach (var 附近 in 候选)
                {
                    if (附近 == 鱼 || 附近.已死亡) continue;
                    if (已穿透 >= 可穿透数) break;
                    if (Vector3.Distance(附近.transform.position, 原位置) < 100f + _额外范围)
                    {
                        附近.受到伤害(伤害);
                        播放水花(附近.transform.position);
                        显示伤害飞字(附近.transform.position, 伤害, false);
                        if (附近.已死亡)
                        {
                            捕获鱼(附近);
                        }
                        已穿透++;
                    }
                }
            }
        }

        /// <summary>捕获某鱼（点击杀死或 DOT 杀死）时统一奖励与清理</summary>
        private void 捕获鱼(鱼行为 鱼)
        {
            // Pays out and removes a dead fish: it computes coins, credits them and the capture
            // count, advances the combo, plays explosion, shake, sound, kill effects and text, may
            // roll a tsunami, then removes the fish from _活跃鱼 and destroys it after 0.1 s. It
            // returns without removal when the fish has no config or the manager is missing.
            var 配置 = 鱼.配置;
            if (配置 == null) return;

            var mgr = 家园管理器.Instance;
            if (mgr == null) return;

            // 计算奖励
            float 连击加成 = 获取连击加成();
            // The combo bonus is read before this capture increments the combo; at combo 10 with
            // no coin talent the multiplier is 1 × 1.25.
            float 金币倍率 = (1f + _金币加成) * (1f + 连击加成);

            // 双倍/三倍判定
            float 奖励倍率 = 1f;
            // Triple is rolled first; double is rolled only when triple fails, so the two never
            // stack.
            if (_三倍概率 > 0 && UnityEngine.Random.value < _三倍概率)
            {
                奖励倍率 = 3f;
            }
            else if (_双倍概率 > 0 && UnityEngine.Random.value < _双倍概率)
            {
                奖励倍率 = 2f;
            }

            float 品质倍率 = 鱼.品质系数;
            // A value-40 fish at quality 1, combo multiplier 1.25 and no double gives 40 × 1.25 ×
            // 0.25 × 12 = 150 coins from a player attack, but 40 × 1.25 × 0.25 × 3 = 37.5, rounded
            // to 38, from auto capture.
            long 基础金额 = (long)Mathf.RoundToInt(配置.价值 * 品质倍率 * 金币倍率 * 奖励倍率 * 0.25f * (_正在执行自动捕获 ? 3f : 12f));
            long 最终金额 = System.Math.Max(0, 基础金额);

            mgr.增加家园币(最终金额);
            mgr.存档数据.捕鱼数据.总捕获数++;

            // 连击（统计上限 10000）
            int 旧连击 = _当前连击;
            // The combo and the saved best combo are both capped at 连击统计上限 (10000).
            _当前连击 = Mathf.Min(连击统计上限, _当前连击 + 1);
            _连击计时 = 0f;
            if (_当前连击 > mgr.存档数据.捕鱼数据.最高连击)
            {
                mgr.存档数据.捕鱼数据.最高连击 = Mathf.Min(连击统计上限, _当前连击);
            }

            // 连击音效（只在里程碑时播放）
            if (连击升级音效 != null && (
                (旧连击 < 10 && _当前连击 >= 10) ||
                (旧连击 < 20 && _当前连击 >= 20) ||
                (旧连击 < 50 && _当前连击 >= 50) ||
                (旧连击 < 100 && _当前连击 >= 100)))
            {
                播放音效(连击升级音效, _正在执行自动捕获 ? 0.5f : 1f);
            }

            // The explosion size shrinks with the batch kill index, and auto capture adds two
            // extra steps so even its first kill uses a reduced particle count.
            int 批量层级 = _正在执行范围攻击 ? _批量击杀计数 : 0;
            if (_正在执行自动捕获)
            {
                批量层级 += 2; // 自动路径额外衰减，减少连续粒子创建
            }

            // 爆炸粒子
            播放捕获爆炸(鱼.transform.position, 配置.稀有度, 批量层级);

            // 屏幕震动：大鱼震动更强
            float 捕获震动强度;
            switch (配置.稀有度)
            {
                case 鱼类稀有度枚举.普通: 捕获震动强度 = 3f; break;
                case 鱼类稀有度枚举.稀有: 捕获震动强度 = 5f; break;
                case 鱼类稀有度枚举.史诗: 捕获震动强度 = 8f; break;
                case 鱼类稀有度枚举.传说: 捕获震动强度 = 12f; break;
                case 鱼类稀有度枚举.Boss: 捕获震动强度 = 20f; break;
                default: 捕获震动强度 = 3f; break;
            }
            if (_正在执行范围攻击)
            {
                // Inside a batch only the strongest capture shake is kept, and the caller plays it
                // once after the batch ends.
                _批量最大震动 = Mathf.Max(_批量最大震动, _正在执行自动捕获 ? 捕获震动强度 * 0.35f : 捕获震动强度);
            }
            else
            {
                // Epic and above shake for 0.25 s instead of 0.15 s; auto capture scales the
                // strength by 0.35 and the duration by 0.6.
                float 捕获震动间隔 = 配置.稀有度 >= 鱼类稀有度枚举.史诗 ? 0.25f : 0.15f;
                if (_正在执行自动捕获)
                {
                    捕获震动强度 *= 0.35f;
                    捕获震动间隔 *= 0.6f;
                }
                触发震动(捕获震动强度, 捕获震动间隔);
            }

            // 音效：按稀有度播放捕获音效
            float 捕获音效倍率 = _正在执行自动捕获 ? 0.5f : 1f;
            // Sounds are chosen by rarity, at half volume during auto capture. The two rarer tiers
            // play nothing when their clip is missing, while 普通 walks a five-step fallback chain.
            switch (配置.稀有度)
            {
                case 鱼类稀有度枚举.普通:
                    AudioClip normalClip = 普通捕获强化音效 != null ? 普通捕获强化音效 :
                                           火焰音效 != null ? 火焰音效 :
                                           闪电音效 != null ? 闪电音效 :
                                           电击音效 != null ? 电击音效 : 声音.Instance?.普通捕获音效;
                    if (normalClip != null) 播放音效(normalClip, 1.05f * 捕获音效倍率, UnityEngine.Random.Range(0.96f, 1.06f));
                    break;
                case 鱼类稀有度枚举.稀有:
                case 鱼类稀有度枚举.史诗:
                    if (稀有捕获音效 != null) 播放音效(稀有捕获音效, 1.1f * 捕获音效倍率, UnityEngine.Random.Range(1f, 1.1f));
                    break;
                case 鱼类稀有度枚举.传说:
                    if (传说捕获音效 != null) 播放音效(传说捕获音效, 1.15f * 捕获音效倍率, UnityEngine.Random.Range(1.02f, 1.12f));
                    break;
                case 鱼类稀有度枚举.Boss:
                    if (Boss捕获音效 != null) 播放音效(Boss捕获音效, 1.2f * 捕获音效倍率, UnityEngine.Random.Range(1.04f, 1.14f));
                    break;
            }

            // 倍率奖励音效
            if (奖励倍率 >= 3f)
            {
                AudioClip x3Clip = 三倍捕获音效 != null ? 三倍捕获音效 :
                                  传说捕获音效 != null ? 传说捕获音效 :
                                  Boss捕获音效;
                if (x3Clip != null) 播放音效(x3Clip, 1.25f * 捕获音效倍率, UnityEngine.Random.Range(1.06f, 1.16f));
            }
            else if (奖励倍率 >= 2f)
            {
                AudioClip x2Clip = 双倍捕获音效 != null ? 双倍捕获音效 :
                                  稀有捕获音效 != null ? 稀有捕获音效 :
                                  普通捕获强化音效;
                if (x2Clip != null) 播放音效(x2Clip, 1.12f * 捕获音效倍率, UnityEngine.Random.Range(1.02f, 1.1f));
            }

            // 击杀特效
            bool 精简击杀表现 = _正在执行自动捕获 && (_批量击杀计数 % 2 == 1);
            // During auto capture, kills at odd batch indices skip the kill effect and capture
            // text, so a batch of six shows them for three kills.
            if (!精简击杀表现)
            {
                播放击杀特效(鱼.transform.position, 配置.稀有度, 基础金额);
            }

            // 捕获花字
            if (!精简击杀表现)
            {
                显示捕获花字(鱼.transform.position, 配置.稀有度, 基础金额);
            }

            显示金币飞字(鱼.transform.position, 基础金额, 奖励倍率 > 1f);

            // 海啸
            if (!_正在执行范围攻击 && _海啸概率 > 0 && UnityEngine.Random.value < _海啸概率)
            海啸攻击();

            // 移除鱼
            _活跃鱼.Remove(鱼);
            // The delayed destroy leaves 0.1 s for effects started this frame that still read the
            // fish's transform.
            Destroy(鱼.gameObject, 0.1f);

            // Outside a batch the coin and combo UI update immediately. Inside one, the batch
            // caller refreshes at the end and the combo label updates only on multiples of 10, so
            // milestone colours appear mid-batch.
            if (!_正在执行范围攻击)
            {
                刷新UI();
                刷新连击UI();
            }
            else
            {
                _批量击杀计数++;
                if (_当前连击 % 10 == 0)
                {
                    刷新连击UI();
                }
            }
        }

        private float 获取双击概率()
        {
            return _双击概率;
        }

        /// <summary>
        /// Combo coin bonus by thresholds (+10% at 5, +25% at 10, +50% at 20, +100% at 50, +200% at
        /// 100) plus the S-series talent bonus, for example 0.25 + 0.05 = 0.30 at combo 12.
        /// </summary>
        private float 获取连击加成()
        {
            float 基础;
            if (_当前连击 >= 100) 基础 = 2.00f;
            else if (_当前连击 >= 50) 基础 = 1.00f;
            else if (_当前连击 >= 20) 基础 = 0.50f;
            else if (_当前连击 >= 10) 基础 = 0.25f;
            else if (_当前连击 >= 5) 基础 = 0.10f;
            else 基础 = 0f;

            return 基础 + _连击加成额外;
        }

        /// <summary>按价值自动捕获鱼</summary>
        private void 自动捕获()
        {
            // Pruning first keeps destroyed fish out of the value sort, whose comparer reads each
            // fish's 配置.
            清理无效活跃鱼();

            // 按价值降序，优先捕获高价值鱼
            int 上限 = Mathf.Max(1, _自动数量);
            // Fish are sorted by 配置.价值, highest first (missing config counts as 0), and the first
            // _自动数量 living ones are hit as one batch. Each hit still goes through 点击鱼, so a fish
            // is hit once but not necessarily killed.
            var 按价值排序 = new List<鱼行为>(_活跃鱼);
            按价值排序.Sort((a, b) => (b.配置?.价值 ?? 0).CompareTo(a.配置?.价值 ?? 0));

            int 已捕获数量 = 0;
            _正在执行范围攻击 = true;
            _正在执行自动捕获 = true;
            _批量击杀计数 = 0;
            _批量最大震动 = 0f;
            try
            {
                for (int i = 0; i < 按价值排序.Count && 已捕获数量 < 上限; i++)
                {
                    鱼行为 鱼 = 按价值排序[i];
                    if (鱼 == null || 鱼.已死亡) continue;
                    // The hit index counts only fish actually hit, so skipped dead fish do not
                    // push later targets into heavier falloff.
                    _范围攻击命中序号 = 已捕获数量;
                    点击鱼(鱼);
                    已捕获数量++;
                }
            }
            finally
            {
                // The finally block guarantees the batch flags are cleared and the merged shake
                // and UI refresh still happen even if a hit throws.
                _正在执行自动捕获 = false;
                _正在执行范围攻击 = false;
                _范围攻击命中序号 = 0;
                if (_批量最大震动 > 0f)
                {
                    触发震动(_批量最大震动, 0.15f);
                }
                刷新UI();
                刷新连击UI();
            }
        }

        /// <summary>获取捕鱼存档数据</summary>
        private 捕鱼存档 获取捕鱼数据()
        {
            // Returns null when the manager, its save or its fishing data is missing; callers
            // check for null.
            var mgr = 家园管理器.Instance;
            return mgr?.存档数据?.捕鱼数据;
        }

        /// <summary>与 <see cref="获取节点最大等级"/> 一致，供设置面板使用</summary>
        public static int 计算捕鱼天赋最大等级(捕鱼天赋配置 cfg)
        {
            if (cfg == null)
            {
                return 0;
            }

            // Talent C00 is fixed at one level, ahead of the single-level set and the node-type
            // rules.
            if (string.Equals(cfg.ID, "C00", System.StringComparison.Ordinal))
            {
                return 1;
            }

            if (!string.IsNullOrEmpty(cfg.ID) && 单级捕鱼天赋ID.Contains(cfg.ID))
            {
                return 1;
            }

            // Other talents take their cap from the node type: 基石 3, 显著 5, anything else 10.
            switch (cfg.节点类型)
            {
                case 天赋节点类型.基石:
                    return 3;
                case 天赋节点类型.显著:
                    return 5;
                default:
                    return 10;
            }
        }

        /// <summary>节点最大等级：单级天赋为 1 级，其余按节点类型</summary>
        private int 获取节点最大等级(捕鱼天赋配置 cfg)
        {
            return 计算捕鱼天赋最大等级(cfg);
        }

        /// <summary>
        /// Reads a talent level from the level table first, never below 0. When the table has no
        /// entry but the older unlocked list contains the ID, that counts as level 1; otherwise 0.
        /// </summary>
        private int 获取天赋等级(捕鱼存档 数据, string 天赋ID)
        {
            if (数据 == null || string.IsNullOrWhiteSpace(天赋ID))
            {
                return 0;
            }

            if (数据.天赋等级表 != null && 数据.天赋等级表.TryGetValue(天赋ID, out int 等级))
            {
                return Mathf.Max(0, 等级);
            }

            if (数据.已解锁天赋 != null && 数据.已解锁天赋.Contains(天赋ID))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Writes a level into both the level table and the unlocked list so the two stay in
        /// agreement; either collection is created when missing. A level of 0 or less removes the
        /// ID from both, which 获取天赋等级 then reads as 0.
        /// </summary>
        private void 设置天赋等级(捕鱼存档 数据, string 天赋ID, int 等级)
        {
            if (数据 == null || string.IsNullOrWhiteSpace(天赋ID))
            {
                return;
            }

            if (数据.天赋等级表 == null)
            {
                数据.天赋等级表 = new Dictionary<string, int>();
            }

            if (数据.已解锁天赋 == null)
            {
                数据.已解锁天赋 = new List<string>();
            }

            if (等级 <= 0)
            {
                数据.天赋等级表.Remove(天赋ID);
                数据.已解锁天赋.Remove(天赋ID);
                return;
            }

            数据.天赋等级表[天赋ID] = 等级;
            if (!数据.已解锁天赋.Contains(天赋ID))
            {
                数据.已解锁天赋.Add(天赋ID);
            }
        }

        /// <summary>
        /// Cost grows 20% per current level from the configured price (at least 1): with price 100,
        /// learning level 1 costs 100 and level 2 costs 120. The level is clamped to 0–30 and the
        /// result capped at int.MaxValue.
        /// </summary>
        private int 计算学习费用(捕鱼天赋配置 cfg, int 当前等级)
        {
            if (cfg == null)
            {
                return 0;
            }

            int safeLv = Mathf.Clamp(当前等级, 0, 30);
            long 费用 = (long)(Mathf.Max(1, cfg.价格) * System.Math.Pow(1.2, safeLv));
            if (费用 < 1L)
            {
                费用 = 1L;
            }
            if (费用 > int.MaxValue)
            {
                return int.MaxValue;
            }

            return (int)费用;
        }

        /// <summary>
        /// True when any talent with a level above 0 lists this ID among its prerequisites. Used to
        /// stop the last level of a prerequisite being refunded while something depends on it.
        /// </summary>
        private bool 有后续依赖已学习(捕鱼存档 数据, string 天赋ID)
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null || 数据 == null)
            {
                return false;
            }

            foreach (var cfg in mgr.天赋配置列表)
            {
                if (cfg == null || cfg.前置天赋 == null)
                {
                    continue;
                }

                if (获取天赋等级(数据, cfg.ID) <= 0)
                {
                    continue;
                }

                for (int i = 0; i < cfg.前置天赋.Length; i++)
                {
                    if (!string.IsNullOrEmpty(cfg.前置天赋[i]) && cfg.前置天赋[i] == 天赋ID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public int 获取天赋等级(string 天赋ID)
        {
            return 获取天赋等级(获取捕鱼数据(), 天赋ID);
        }

        /// <summary>
        /// Returns the cap for a configured talent ID; an unknown ID gives a null config and
        /// therefore 0.
        /// </summary>
        public int 获取天赋最大等级(string 天赋ID)
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null)
            {
                return 0;
            }

            var cfg = mgr.天赋配置列表.Find(t => t != null && t.ID == 天赋ID);
            return 获取节点最大等级(cfg);
        }

        /// <summary>
        /// Cost of the next level, or 0 when the talent is unknown, the save is missing or the
        /// talent is already maxed. 0 therefore also means "cannot learn", not "free".
        /// </summary>
        public int 获取天赋学习费用(string 天赋ID)
        {
            var mgr = 家园管理器.Instance;
            捕鱼存档 数据 = 获取捕鱼数据();
            if (mgr == null || 数据 == null)
            {
                return 0;
            }

            var cfg = mgr.天赋配置列表.Find(t => t != null && t.ID == 天赋ID);
            if (cfg == null)
            {
                return 0;
            }

            int 当前等级 = 获取天赋等级(数据, 天赋ID);
            int 最大等级 = 获取节点最大等级(cfg);
            if (当前等级 >= 最大等级)
            {
                return 0;
            }

            return 计算学习费用(cfg, 当前等级);
        }

        /// <summary>
        /// Refund for removing one level: half the cost paid for that level, at least 1. With price
        /// 100, level 2 refunds 120 / 2 = 60 and level 1 refunds 50.
        /// </summary>
        public int 获取天赋退回金额(string 天赋ID)
        {
            var mgr = 家园管理器.Instance;
            捕鱼存档 数据 = 获取捕鱼数据();
            if (mgr == null || 数据 == null)
            {
                return 0;
            }

            var cfg = mgr.天赋配置列表.Find(t => t != null && t.ID == 天赋ID);
            if (cfg == null)
            {
                return 0;
            }

            int 当前等级 = 获取天赋等级(数据, 天赋ID);
            if (当前等级 <= 0)
            {
                return 0;
            }

            int 上一级成本 = 计算学习费用(cfg, 当前等级 - 1);
            return Mathf.Max(1, 上一级成本 / 2);
        }

        /// <summary>根据已学天赋等级重新计算各项效果</summary>
        public void 计算天赋效果()
        {
            // Rebuilds every talent effect from scratch: all fields are reset to base values, each
            // configured talent with a level above 0 adds its contribution, and the totals are
            // rounded and clamped to fixed caps. Callers must re-run it after any level change, as
            // 解锁天赋 and 退回天赋 do. It returns without changes when the manager or save is missing.
            var mgr = 家园管理器.Instance;
            if (mgr == null) return;

            捕鱼存档 data = mgr.存档数据?.捕鱼数据;
            if (data == null) return;

            // 重置
            _额外伤害 = 0;
            // Resetting first makes the method idempotent: calling it twice gives the same result
            // rather than doubling the bonuses.
            _额外范围 = 0;
            _金币加成 = 0;
            _稀有加成 = 0;
            _额外鱼数 = 0;
            _穿透数 = 0;
            _秒杀概率 = 0;
            _双倍概率 = 0;
            _三倍概率 = 0;
            _双击概率 = 0;
            _自动间隔 = 0f;
            _自动数量 = 0;
            _有自动 = false;
            _连击加成额外 = 0;
            _连击超时额外 = 0;
            _连锁概率 = 0;
            _海啸概率 = 0;
            _电击范围 = 0;
            _有电网 = false;
            _电网概率 = 0;
            _电网持续 = 3f;
            _电网范围系数 = 1f;
            _有陷阱 = false;
            _陷阱间隔 = 15f;
            _陷阱数量 = 1;
            _雷神模式 = false;
            _有冰霜 = false;
            _冰霜减速 = 0.5f;
            _冰霜持续 = 2f;
            _有冰冻爆发 = false;
            _冰冻概率 = 0f;
            _有灼烧 = false;
            _灼烧伤害值 = 1;
            _灼烧持续 = 3f;
            _有火焰风暴 = false;
            _火焰风暴概率 = 0f;
            _有毒雾 = false;
            _毒雾间隔 = 12f;
            _元素加成 = 1f;
            _有流星雨 = false;
            _流星雨概率 = 0f;
            _额外连锁数 = 0;
            _有球闪 = false;
            _球闪概率 = 0f;
            _有闪电风暴 = false;
            _闪电风暴间隔 = 20f;
            _雷霆万钧 = false;
            _瞄准范围加成 = 0f;
            _副瞄准器数量 = 0;
            _副瞄准器偏移 = 120f;

            // These accumulators collect fractional per-level contributions that are rounded only
            // at the end, so several small talents can add up to one whole point.
            float 伤害偏移 = 0;
            float 穿透偏移 = 0;
            float 分裂偏移 = 0;
            float 引擎偏移 = 0;
            float 陷阱偏移 = 1f;
            float 串联偏移 = 0;
            float 副瞄偏移 = 0;
            bool 首显著已满 = false;
            bool 连击末期已满 = false;
            bool 引擎末期已满 = false;

            // Talents are processed in config list order, which matters for the multiplying
            // effects below.
            foreach (var cfg in mgr.天赋配置列表)
            {
                if (cfg == null || string.IsNullOrEmpty(cfg.ID)) continue;
                int maxLv = 获取节点最大等级(cfg);
                // Levels are clamped to the node's cap, so a save holding more levels than allowed
                // still adds only the maximum.
                int lv = Mathf.Clamp(获取天赋等级(data, cfg.ID), 0, maxLv);
                if (lv <= 0) continue;
                float f = lv;
                // 首个 A 系天赋开启自动捕获
                if (cfg.ID.Length > 0 && cfg.ID[0] == 'A' && !首显著已满)
                {
                    // The first A-series talent with any level in list order turns on auto capture
                    // with a 12 s base interval and one target; the A-series cases below then
                    // shorten the interval and raise the count.
                    首显著已满 = true;
                    _有自动 = true;
                    _自动间隔 = 12f;
                    引擎偏移 = 1f;
                }
                // Contributions scale linearly with level through f; IDs not listed here add
                // nothing.
                switch (cfg.ID)
                {
                            // D 火力集束
                            case "D00": 伤害偏移 += 0.2f * f; break;
                            case "D01": 伤害偏移 += 0.22f * f; break;
                            case "D02": 伤害偏移 += 0.28f * f; break;
                            case "D03": 穿透偏移 += 0.12f * f; break;
                            case "D04": _秒杀概率 += 0.003f * f; break;
                            case "D05": _秒杀概率 += 0.004f * f; break;
                            case "D06": 穿透偏移 += 0.16f * f; break;
                            case "D07": _秒杀概率 += 0.006f * f; break;
                            case "D08": 伤害偏移 += 0.45f * f; _秒杀概率 += 0.01f * f; break;

                            // E 额外投射
                            case "E00": 伤害偏移 += 0.18f * f; break;
                            case "E01": 伤害偏移 += 0.25f * f; break;
                            case "E02": 伤害偏移 += 0.32f * f; break;
                            case "E03": _双击概率 += 0.01f * f; break;
                            case "E04": _双击概率 += 0.01f * f; break;
                            case "E05": _双击概率 += 0.01f * f; break;
                            case "E06":
                                穿透偏移 += 0.15f * f;
                                break;
                            case "E07":
                                穿透偏移 += 0.2f * f;
                                break;
                            case "E08": _秒杀概率 += 0.005f * f; break;
                            case "E09": _秒杀概率 += 0.005f * f; break;
                            case "E10": 伤害偏移 += 0.5f * f; _秒杀概率 += 0.005f * f; break;

                            case "G00": _金币加成 += 0.015f * f; break;
                            case "G01": _金币加成 += 0.025f * f; break;
                            case "G02": _金币加成 += 0.035f * f; break;
                            case "G03": _双倍概率 += 0.012f * f; break;
                            case "G04": _三倍概率 += 0.008f * f; break;
                            case "G05": _稀有加成 += 0.025f * f; break;
                            case "G06": _稀有加成 += 0.02f * f; break;
                            case "G07": _稀有加成 += 0.015f * f; break;
                            case "G08": 分裂偏移 += 0.6f * f; break;
                            case "G09": _金币加成 += 0.1f * f; _稀有加成 += 0.05f * f; break;

                            // A 自动捕获（间隔/数量）
                            case "A00":
                                _自动间隔 -= 0.3f * f;
                                引擎偏移 += 0.25f * f;
                                break;
                            case "A01":
                                _自动间隔 -= 0.25f * f;
                                break;
                            case "A02":
                                _自动间隔 -= 0.3f * f;
                                break;
                            case "A03":
                                引擎偏移 += 0.35f * f;
                                break;
                            case "A04":
                                引擎偏移 += 0.35f * f;
                                break;
                            case "A05":
                                _自动间隔 -= 0.25f * f;
                                break;
                            case "A06":
                                _自动间隔 -= 0.2f * f;
                                break;
                            case "A07":
                                _自动间隔 -= 0.5f * f;
                                引擎偏移 += 0.4f * f;
                                if (lv >= maxLv)
                                    引擎末期已满 = true;
                                break;

                            // R 范围扇射
                            case "R00":
                                _额外范围 += 1f * f;
                                break;
                            case "R01":
                                _额外范围 += 1f * f;
                                break;
                            case "R02":
                                _额外范围 += 2f * f;
                                break;
                            case "R03":
                                分裂偏移 += 0.25f * f;
                                break;
                            case "R04":
                                _额外范围 += 2f * f;
                                break;
                            case "R05":
                                分裂偏移 += 0.3f * f;
                                break;
                            case "R06":
                                _额外范围 += 2f * f;
                                break;
                            case "R07":
                                _额外范围 += 3f * f;
                                break;
                            case "R08":
                                _额外范围 += 10f * f;
                                分裂偏移 += 0.8f * f;
                                break;
                            case "S00":
                                _连击超时额外 += 0.15f * f;
                                if (lv >= maxLv)
                                    连击末期已满 = true;
                                break;
                            case "S01":
                                _连击加成额外 += 0.015f * f;
                                break;
                            case "S02":
                                _连击加成额外 += 0.02f * f;
                                break;
                            case "S03":
                                _连击加成额外 += 0.02f * f;
                                break;
                            case "S04":
                                _瞄准范围加成 += 2f * f;
                                break;
                            case "S05":
                                _瞄准范围加成 += 2f * f;
                                break;
                            case "S06":
                                _连锁概率 += 0.02f * f;
                                break;
                            case "S07":
                                _海啸概率 += 0.04f * f;
                                break;

                            // W 雷霆万钧
                            case "W00": _电击范围 += 8f * f; break;
                            // W01 multiplies the electric range accumulated so far, so its effect
                            // depends on whether W00 appears earlier in the config list.
                            case "W01": _电击范围 *= 1f + 0.05f * f; break;
                            case "W02": _有电网 = true; _电网概率 += 0.01f * f; break;
                            case "W03": _有电网 = true; _电网持续 += 0.3f * f; _电网范围系数 += 0.08f * f; break;
                            case "W04": _有陷阱 = true; _陷阱间隔 -= 0.2f * f; break;
                            case "W05": _有陷阱 = true; _陷阱间隔 -= 0.8f * f; break;
                            case "W06": _有陷阱 = true; 陷阱偏移 += 0.08f * f; break;
                            // W07 turns on thunder mode and, like W01, multiplies the electric
                            // range accumulated so far, while also enabling nets and traps.
                            case "W07": _雷神模式 = true; _电击范围 *= 1f + 0.25f * f; _有电网 = true; _电网概率 += 0.03f * f; _有陷阱 = true; _陷阱间隔 -= 0.8f * f; 陷阱偏移 += 0.2f * f; break;

                            // M 元素汇流
                            case "M00": _有冰霜 = true; _冰霜减速 += 0.02f * f; _冰霜持续 += 0.15f * f; break;
                            case "M01": _有冰霜 = true; _冰霜减速 += 0.02f * f; break;
                            case "M02": _有冰冻爆发 = true; _冰冻概率 += 0.01f * f; break;
                            case "M03": _有灼烧 = true; _灼烧伤害值 += Mathf.RoundToInt(0.15f * f); _灼烧持续 += 0.12f * f; break;
                            case "M04": _有火焰风暴 = true; _火焰风暴概率 += 0.012f * f; break;
                            case "M05": _有毒雾 = true; _毒雾间隔 -= 0.4f * f; break;
                            case "M06": _元素加成 += 0.06f * f; break;
                            case "M07": _有流星雨 = true; _流星雨概率 += 0.02f * f; break;

                            // L 闪电风暴
                            case "L00":
                                串联偏移 += 0.2f * f;
                                副瞄偏移 += 0.15f * f;
                                break;
                            case "L01":
                                串联偏移 += 0.2f * f;
                                副瞄偏移 += 0.2f * f;
                                break;
                            case "L02":
                                _有球闪 = true;
                                _球闪概率 += 0.01f * f;
                                _副瞄准器偏移 += 5f * f;
                                break;
                            case "L03":
                                _有球闪 = true;
                                _球闪概率 += 0.015f * f;
                                break;
                            case "L04":
                                _有闪电风暴 = true;
                                _闪电风暴间隔 -= 0.4f * f;
                                break;
                            case "L05":
                                _有闪电风暴 = true;
                                _闪电风暴间隔 -= 0.7f * f;
                                break;
                            case "L06":
                                _雷霆万钧 = true;
                                串联偏移 += 0.5f * f;
                                _连锁概率 += 0.03f * f;
                                break;
                }
            }

            // 汇总并做总帽（终局上界：伤害≤10 / 穿透≤6 / 瞄准≤80）
            _额外伤害 = Mathf.Clamp(Mathf.RoundToInt(伤害偏移), 0, 10);
            // Extra damage above is the rounded sum capped at 10 (a 0.6 sum gives 1); penetration
            // stays fractional up to 6 and is floored only when used.
            _穿透数 = Mathf.Clamp(穿透偏移, 0f, 6f);
            // Extra fish from 分裂偏移: R08 alone at level 1 adds 0.8, which rounds to 1, raising both
            // the initial fill and the pond cap by one.
            _额外鱼数 = Mathf.Clamp(Mathf.RoundToInt(分裂偏移), 0, 12);
            _额外连锁数 = Mathf.Clamp(Mathf.RoundToInt(串联偏移), 0, 8);
            // Sub-aimers are rounded and capped at 6, but only counts of 2 and 4 add aim points; a
            // sum of 1.75 rounds to 2.
            _副瞄准器数量 = Mathf.Clamp(Mathf.RoundToInt(副瞄偏移), 0, 6);

            // 金币/稀有/概率总帽
            _金币加成 = Mathf.Clamp(_金币加成, 0f, 1.4f);
            _稀有加成 = Mathf.Clamp(_稀有加成, 0f, 1.1f);
            _秒杀概率 = Mathf.Clamp(_秒杀概率, 0f, 0.2f);
            _双倍概率 = Mathf.Clamp(_双倍概率, 0f, 0.35f);
            _三倍概率 = Mathf.Clamp(_三倍概率, 0f, 0.12f);
            _双击概率 = Mathf.Clamp(_双击概率, 0f, 0.4f);
            _连锁概率 = Mathf.Clamp(_连锁概率, 0f, 0.45f);
            _海啸概率 = Mathf.Clamp(_海啸概率, 0f, 0.2f);
            _瞄准范围加成 = Mathf.Clamp(_瞄准范围加成, 0f, 80f);
            _额外范围 = Mathf.Clamp(_额外范围, 0f, 120f);

            // 元素/雷网终局上限
            _电击范围 = Mathf.Clamp(_电击范围, 0f, 260f);
            _电网概率 = Mathf.Clamp(_电网概率, 0f, 0.28f);
            _电网持续 = Mathf.Clamp(_电网持续, 1f, 8f);
            _电网范围系数 = Mathf.Clamp(_电网范围系数, 1f, 2.5f);
            _冰霜减速 = Mathf.Clamp(_冰霜减速, 0.25f, 0.9f);
            _冰霜持续 = Mathf.Clamp(_冰霜持续, 1f, 6f);
            _冰冻概率 = Mathf.Clamp(_冰冻概率, 0f, 0.35f);
            _灼烧伤害值 = Mathf.Clamp(_灼烧伤害值, 1, 8);
            _灼烧持续 = Mathf.Clamp(_灼烧持续, 1f, 8f);
            _火焰风暴概率 = Mathf.Clamp(_火焰风暴概率, 0f, 0.3f);
            _毒雾间隔 = Mathf.Clamp(_毒雾间隔, 4f, 20f);
            _元素加成 = Mathf.Clamp(_元素加成, 1f, 2.2f);
            _流星雨概率 = Mathf.Clamp(_流星雨概率, 0f, 0.18f);
            _球闪概率 = Mathf.Clamp(_球闪概率, 0f, 0.22f);
            _闪电风暴间隔 = Mathf.Clamp(_闪电风暴间隔, 8f, 30f);
            _副瞄准器偏移 = Mathf.Clamp(_副瞄准器偏移, 80f, 220f);
            _连击超时额外 = Mathf.Clamp(_连击超时额外, 0f, 4f);
            _连击加成额外 = Mathf.Clamp(_连击加成额外, 0f, 0.8f);

            // Trap count and interval are clamped only when traps are enabled, so the values stay
            // unused otherwise.
            if (_有陷阱)
            {
                _陷阱数量 = Mathf.Clamp(Mathf.RoundToInt(陷阱偏移), 1, 4);
                _陷阱间隔 = Mathf.Clamp(_陷阱间隔, 5f, 20f);
            }

            if (_有自动)
            {
                // Example: A00 at level 1 gives 12 − 0.3 = 11.7 s, well inside the 2.5–20 s clamp.
                _自动间隔 = Mathf.Clamp(_自动间隔, 2.5f, 20f);
                if (连击末期已满 && 引擎末期已满)
                {
                    // With both S00 and A07 maxed, the auto interval is held at least 1.5 s below
                    // the combo timeout; with a 3 s timeout and 1.5 s extra, the interval is
                    // capped at 3 s so auto captures arrive before the combo would lapse. A limit
                    // of 0.5 s or less is ignored.
                    float 止毒上限 = 连击超时 + _连击超时额外 - 1.5f;
                    if (止毒上限 > 0.5f)
                    {
                        _自动间隔 = Mathf.Min(_自动间隔, 止毒上限);
                    }
                }
                // 引擎偏移 starts at 1 from the first A talent; A00 level 1 adds 0.25 (1.25 rounds to
                // 1) and A03 level 3 adds 1.05 (2.3 rounds to 2). The result stays between 1 and
                // 6.
                _自动数量 = Mathf.Clamp(Mathf.RoundToInt(Mathf.Max(1f, 引擎偏移)), 1, 6);
            }
        }

        /// <summary>解锁天赋（兼容旧入口）</summary>
        public bool 解锁天赋(string 天赋ID)
        {
            // Learns one more level of a talent. The checks run in order: talent exists, not
            // maxed, every non-empty prerequisite has at least level 1, enough 家园币. Only when all
            // pass is the cost deducted, the level written, effects recomputed, the save stored
            // and the unlock announced.
            var mgr = 家园管理器.Instance;
            if (mgr == null) return false;

            var cfg = mgr.天赋配置列表.Find(t => t.ID == 天赋ID);
            if (cfg == null) return false;

            捕鱼存档 data = mgr.存档数据.捕鱼数据;
            int currentLv = 获取天赋等级(data, 天赋ID);
            int maxLv = 获取节点最大等级(cfg);
            if (currentLv >= maxLv) return false;

            // 前置节点必须已学习（至少 1 级）
            if (cfg.前置天赋 != null)
            {
                foreach (var preId in cfg.前置天赋)
                {
                    if (string.IsNullOrEmpty(preId)) continue;
                    if (获取天赋等级(data, preId) <= 0) return false;
                }
            }

            int cost = 计算学习费用(cfg, currentLv);

            // Returning before deduction means a failed attempt never changes the save.
            if (mgr.存档数据.家园币 < cost) return false;

            mgr.存档数据.家园币 -= cost;
            设置天赋等级(data, 天赋ID, currentLv + 1);
            计算天赋效果();
            mgr.保存存档();
            家园管理器.通知天赋解锁(天赋ID);
            return true;
        }

        /// <summary>基于当前存档判断天赋是否可解锁（满级/前置/家园币）</summary>
        public bool 天赋是否可解锁(string 天赋ID)
        {
            // Read-only version of the 解锁天赋 checks for UI; it applies the same rules with the coin
            // check before prerequisites and changes nothing.
            var mgr = 家园管理器.Instance;
            if (mgr == null) return false;

            var cfg = mgr.天赋配置列表.Find(t => t.ID == 天赋ID);
            if (cfg == null) return false;

            捕鱼存档 data = mgr.存档数据.捕鱼数据;
            int currentLv = 获取天赋等级(data, 天赋ID);
            int maxLv = 获取节点最大等级(cfg);
            if (currentLv >= maxLv) return false;

            int cost = 计算学习费用(cfg, currentLv);
            if (mgr.存档数据.家园币 < cost) return false;

            if (cfg.前置天赋 != null)
            {
                foreach (var preId in cfg.前置天赋)
                {
                    if (string.IsNullOrEmpty(preId)) continue;
                    if (获取天赋等级(data, preId) <= 0) return false;
                }
            }

            return true;
        }

        /// <summary>退回天赋</summary>
        public bool 退回天赋(string 天赋ID)
        {
            // Removes one level and refunds half of that level's cost (at least 1), then
            // recomputes effects and saves. A talent at level 1 cannot be removed while any
            // learned talent depends on it; higher levels are always removable.
            var mgr = 家园管理器.Instance;
            if (mgr == null) return false;

            var cfg = mgr.天赋配置列表.Find(t => t.ID == 天赋ID);
            if (cfg == null) return false;

            捕鱼存档 data = mgr.存档数据.捕鱼数据;
            int currentLv = 获取天赋等级(data, 天赋ID);
            if (currentLv <= 0) return false;

            // 1 级时如有后续依赖则不能直接退
            if (currentLv == 1 && 有后续依赖已学习(data, 天赋ID))
            {
                return false;
            }

            // The cost of level currentLv − 1 is what was paid to reach the current level, so the
            // refund matches 获取天赋退回金额.
            int refund = Mathf.Max(1, 计算学习费用(cfg, currentLv - 1) / 2);

            设置天赋等级(data, 天赋ID, currentLv - 1);
            mgr.存档数据.家园币 += refund;
            计算天赋效果();
            mgr.保存存档();
            return true;
        }

        /// <summary>
        /// Read-only version of the refund rule: any level above 1 is refundable, and level 1 only
        /// when no learned talent depends on it.
        /// </summary>
        public bool 天赋是否可退回(string 天赋ID)
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null) return false;

            捕鱼存档 data = mgr.存档数据.捕鱼数据;
            int currentLv = 获取天赋等级(data, 天赋ID);
            if (currentLv <= 0) return false;
            if (currentLv > 1) return true;
            return !有后续依赖已学习(data, 天赋ID);
        }

        /// <summary>切换海域：清场、计时归零、重新填充鱼群</summary>
        public void 切换海域(string 海域ID)
        {
            // A switch already in progress is cancelled so two fades cannot interleave; the newest
            // request wins.
            if (_海域切换协程 != null)
            {
                StopCoroutine(_海域切换协程);
                _海域切换协程 = null;
            }

            // Coroutines cannot start while inactive, so the pond is reset synchronously; the
            // refill in 执行海域切换重刷 only starts when the object is active and 激活 has run.
            if (!isActiveAndEnabled)
            {
                执行海域切换重刷();
                return;
            }

            _海域切换协程 = StartCoroutine(海域切换过渡协程());
        }

        /// <summary>清场并重新填充鱼群</summary>
        private void 执行海域切换重刷()
        {
            // Destroys all fish and resets the spawn and wave timers, then refills with 初始填充鱼群
            // when activated. The new sea's config is read by 生成鱼 through the manager, so fish
            // spawned after this use it.
            清空活跃鱼();
            _生成计时 = 0f;
            _波次计时 = 0f;
            if (_已激活)
            {
                StartCoroutine(初始填充鱼群());
            }
        }

        /// <summary>海域切换：遮罩淡入、重刷鱼群、遮罩淡出</summary>
        private IEnumerator 海域切换过渡协程()
        {
            // Hidden visuals skip the fade entirely and just reset the pond.
            if (!可播放捕鱼视觉表现())
            {
                执行海域切换重刷();
                _海域切换协程 = null;
                yield break;
            }

            // The fade is optional; without a usable panel the pond is reset without a transition.
            CanvasGroup 遮罩组 = 获取切换遮罩组();
            if (遮罩组 != null)
            {
                遮罩组.alpha = 0f;
                遮罩组.gameObject.SetActive(true);
                yield return 淡化遮罩(遮罩组, 0f, 1f, 0.18f);
            }

            执行海域切换重刷();
            // One frame is yielded after the reset so the cleared pond is drawn under the fully
            // opaque mask before it fades out.
            yield return null;

            if (遮罩组 != null)
            {
                yield return 淡化遮罩(遮罩组, 1f, 0f, 0.22f);
                遮罩组.gameObject.SetActive(false);
            }

            _海域切换协程 = null;
        }

        /// <summary>
        /// Returns the fade group for 海域切换面板, adding one when missing, and makes it non-interactive
        /// and non-blocking so the fade never swallows clicks. Panels with 海域选择UI are excluded and
        /// give null.
        /// </summary>
        private CanvasGroup 获取切换遮罩组()
        {
            if (海域切换面板 == null)
            {
                return null;
            }

            // 海域选择面板自身不追加淡化遮罩
            if (海域切换面板.GetComponent<海域选择UI>() != null)
            {
                return null;
            }

            CanvasGroup 遮罩组 = 海域切换面板.GetComponent<CanvasGroup>();
            if (遮罩组 == null)
            {
                遮罩组 = 海域切换面板.AddComponent<CanvasGroup>();
            }

            遮罩组.interactable = false;
            遮罩组.blocksRaycasts = false;
            return 遮罩组;
        }

        /// <summary>
        /// Lerps alpha from one value to another over the given time using unscaled time, so the
        /// fade still plays when timeScale is 0. A non-positive duration jumps straight to the end
        /// value.
        /// </summary>
        private IEnumerator 淡化遮罩(CanvasGroup cg, float from, float to, float duration)
        {
            if (cg == null)
            {
                yield break;
            }

            if (duration <= 0f)
            {
                cg.alpha = to;
                yield break;
            }

            float t = 0f;
            cg.alpha = from;
            while (t < duration)
            {
                // Alpha is set to the exact end value after the loop because the last frame's
                // progress may stop short of 1.
                t += Time.unscaledDeltaTime;
                float p = Mathf.Clamp01(t / duration);
                cg.alpha = Mathf.Lerp(from, to, p);
                yield return null;
            }

            cg.alpha = to;
        }

        /// <summary>
        /// Shows the manager's current 家园币 in the coin label; it is skipped when the manager or
        /// label is missing.
        /// </summary>
        private void 刷新UI()
        {
            var mgr = 家园管理器.Instance;
            if (mgr == null) return;

            if (家园币文本 != null)
            {
                家园币文本.text = 家园工具.格式化数字(mgr.存档数据.家园币);
            }
        }

        /// <summary>
        /// Shows the combo label from a combo of 5 upward with the bonus percentage and a colour by
        /// tier (white, blue at 10, purple at 20, gold at 50, red at 100). It starts a pulse and
        /// updates the fire while visible, and hides label and fire below 5.
        /// </summary>
        private void 刷新连击UI()
        {
            确保连击文本层级最上();

            if (连击文本 != null)
            {
                // For example, combo 12 with no talent bonus shows the bonus as 25%.
                if (_当前连击 >= 5)
                {
                    float 加成百分比 = 获取连击加成() * 100f;
                    连击文本.text = 家园本地化.格式("家园新版_连击文本", "连击 {0}x (+{1:F0}%)", _当前连击, 加成百分比);
                    连击文本.gameObject.SetActive(true);

                    // 根据连击数设置颜色
                    var col = _当前连击 >= 100 ? new Color(1f, 0.1f, 0.1f) :
                              _当前连击 >= 50 ? new Color(1f, 0.85f, 0.2f) :
                              _当前连击 >= 20 ? new Color(0.7f, 0.3f, 1f) :
                              _当前连击 >= 10 ? new Color(0.3f, 0.6f, 1f) :
                              Color.white;
                    连击文本.color = col;

                    // A new pulse coroutine starts on every refresh; overlapping pulses each write
                    // the scale, and the latest one finishes last.
                    if (可播放捕鱼视觉表现())
                    {
                        StartCoroutine(连击脉冲());
                        更新连击火焰();
                    }
                    else
                    {
                        隐藏连击火焰();
                    }
                }
                else
                {
                    连击文本.gameObject.SetActive(false);
                    隐藏连击火焰();
                }
            }
        }

        /// <summary>
        /// Pops the combo label to a tier scale (1.2, 1.3 at 20, 1.4 at 50) and settles it back to
        /// 1 over 0.2 s along a damped cosine.
        /// </summary>
        private IEnumerator 连击脉冲()
        {
            if (!可播放捕鱼视觉表现())
            {
                yield break;
            }

            if (连击文本 == null) yield break;
            RectTransform rt = 连击文本.GetComponent<RectTransform>();
            if (rt == null) yield break;

            float 目标缩放 = _当前连击 >= 50 ? 1.4f : _当前连击 >= 20 ? 1.3f : 1.2f;
            rt.localScale = Vector3.one * 目标缩放;

            float t = 0f;
            while (t < 0.2f)
            {
                t += Time.deltaTime;
                float normal = t / 0.2f;
                // The cosine dips below 1 mid-pulse: with target 1.2 at the halfway point, scale
                // is 1 + 0.2 × 0.5 × cos(π) = 0.9.
                float pulse = 1f + (目标缩放 - 1f) * (1f - normal) * Mathf.Cos(normal * Mathf.PI * 2f);
                rt.localScale = Vector3.one * pulse;
                yield return null;
            }

            rt.localScale = Vector3.one;
        }

        private Sprite 获取环形Sprite()
        {
            if (_环形Sprite != null) return _环形Sprite;

            // The outer radius is 63 and the inner 52, each edge fading over 3 pixels. Built once
            // and cached.
            int 尺寸 = 128;
            Texture2D tex = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            float 中心 = 尺寸 / 2f;
            float 外径 = 中心 - 1f;
            float 内径 = 中心 - 12f;
            for (int y = 0; y < 尺寸; y++)
            {
                for (int x = 0; x < 尺寸; x++)
                {
                    // Adding 0.5 measures from pixel centres, so the ring is symmetric on an
                    // even-sized texture.
                    float dx = x - 中心 + 0.5f;
                    float dy = y - 中心 + 0.5f;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);

                    float outerAlpha = Mathf.Clamp01((外径 - dist) / 3f);
                    float innerAlpha = Mathf.Clamp01((dist - 内径) / 3f);
                    float alpha = outerAlpha * innerAlpha;

                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            tex.Apply();
            _环形Sprite = Sprite.Create(tex, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));
            return _环形Sprite;
        }

        /// <summary>
        /// Builds and caches a 32×32 white disc used by particles, splashes and shader effects.
        /// </summary>
        private Sprite 获取圆形Sprite()
        {
            if (_圆形Sprite != null) return _圆形Sprite;

            int 尺寸 = 32;
            Texture2D tex = new Texture2D(尺寸, 尺寸, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            float 中心 = 尺寸 / 2f;
            for (int y = 0; y < 尺寸; y++)
            {
                for (int x = 0; x < 尺寸; x++)
                {
                    float dx = x - 中心 + 0.5f;
                    float dy = y - 中心 + 0.5f;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // Alpha falls from 1 to 0 over one pixel at radius 14–15, giving a soft edge;
                    // the corners are fully transparent.
                    float alpha = Mathf.Clamp01(中心 - 1f - dist);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            tex.Apply();
            _圆形Sprite = Sprite.Create(tex, new Rect(0, 0, 尺寸, 尺寸), new Vector2(0.5f, 0.5f));
            return _圆形Sprite;
        }

        /// <summary>
        /// Shows a damage number at a world position using a pooled instance of the prefab, then
        /// animates it with 飞字弹跳动画_小丑牌, which returns it to the pool. Damage of 9999 or more shows
        /// a special label instead of the number.
        /// </summary>
        private void 显示伤害飞字(Vector3 位置, int 伤害, bool 暴击)
        {
            if (伤害飞字预制体 == null || 鱼群容器 == null) return;

            // 从池中获取或创建
            var go = 获取池化飞字对象(_伤害飞字池, 伤害飞字预制体, "伤害飞字");

            go.transform.position = 位置;
            // The shown talents never reach 9999 damage, so this branch depends on values coming
            // from elsewhere.
            bool 秒杀 = 伤害 >= 9999;

            var txt = go.GetComponentInChildren<TextMeshProUGUI>();
            var styleNode = go.GetComponent<捕鱼飞字池节点>();
            if (txt != null)
            {
                // The font search reruns here because font assets may load after Awake.
                if (捕鱼飞字字体 == null) 确保飞字字体就绪();
                if (捕鱼飞字字体 != null) txt.font = 捕鱼飞字字体;
                txt.raycastTarget = false;
                // The cached default size and colour are restored first so a reused instance does
                // not keep a previous crit's colour.
                if (styleNode != null)
                {
                    txt.fontSize = styleNode.默认字号;
                    txt.color = styleNode.默认颜色;
                }
                txt.fontStyle = FontStyles.Bold;
                txt.textWrappingMode = TextWrappingModes.NoWrap;
                if (秒杀)
                {
                    txt.text = "<size=60%>BOOM!</size>";
                    txt.color = new Color(1f, 0.05f, 0.90f);
                    txt.fontStyle = FontStyles.Bold | FontStyles.Italic;
                }
                else if (暴击)
                {
                    txt.text = $"{伤害}!";
                    txt.color = new Color(1f, 0.45f, 0f);
                    txt.fontStyle = FontStyles.Bold | FontStyles.Italic;
                }
                else
                {
                    txt.text = 伤害.ToString();
                    txt.color = Color.white;
                }
            }

            // The pool is passed along so the animation can return the object to the same queue.
            StartCoroutine(飞字弹跳动画_小丑牌(go, txt, 暴击, 秒杀, _伤害飞字池));
        }

        /// <summary>
        /// Shows "+amount" in coin text at a world position, enlarged 1.3× and gold when a double
        /// or triple multiplier applied, and animates it along an arc back into the pool.
        /// </summary>
        private void 显示金币飞字(Vector3 位置, long 数量, bool 倍率)
        {
            if (金币飞字预制体 == null || 鱼群容器 == null) return;

            // 从池中获取或创建
            var go = 获取池化飞字对象(_金币飞字池, 金币飞字预制体, "金币飞字");

            go.transform.position = 位置;

            var txt = go.GetComponentInChildren<TextMeshProUGUI>();
            var styleNode = go.GetComponent<捕鱼飞字池节点>();
            if (txt != null)
            {
                if (styleNode != null)
                {
                    txt.fontSize = styleNode.默认字号;
                    txt.color = styleNode.默认颜色;
                }
                // The default style is restored before the 1.3× enlargement, so repeated reuse
                // does not grow the font each time.
                txt.text = "+" + 家园工具.格式化数字(数量);
                if (倍率)
                {
                    txt.color = new Color(1f, 0.85f, 0.2f);
                    txt.fontSize *= 1.3f;
                }
            }

            StartCoroutine(金币飞字抛物线(go, _金币飞字池));
        }

        // ===================== 飞字对象池辅助 =====================

        private GameObject 获取池化飞字对象(Queue<GameObject> 池, GameObject 预制体, string 名称)
        {
            GameObject go = null;
            // Destroyed entries are skipped, as in the image pool.
            while (池.Count > 0 && go == null)
            {
                go = 池.Dequeue();
            }
            if (go == null)
            {
                go = Instantiate(预制体, 鱼群容器);
                // New instances get a 捕鱼飞字池节点 that caches the text's original size and colour,
                // used to reset reused instances.
                var nodeRef = go.GetComponent<捕鱼飞字池节点>();
                if (nodeRef == null)
                {
                    nodeRef = go.AddComponent<捕鱼飞字池节点>();
                }
                nodeRef.缓存默认样式(go.GetComponentInChildren<TextMeshProUGUI>(true));
            }
            else
            {
                // 从池中重新激活时，确保父节点正确
                go.transform.SetParent(鱼群容器, false);
            }
            // Activation, last-sibling order, effect sorting, transform reset and full alpha are
            // applied on every take so pooled text looks freshly made.
            go.name = 名称;
            go.SetActive(true);
            go.transform.SetAsLastSibling();
            设置特效排序(go);
            var rtGo = go.GetComponent<RectTransform>();
            if (rtGo != null)
            {
                rtGo.localScale = Vector3.one;
                rtGo.localRotation = Quaternion.identity;
                rtGo.anchoredPosition3D = Vector3.zero;
            }
            var cgGo = go.GetComponent<CanvasGroup>();
            if (cgGo != null) cgGo.alpha = 1f;
            return go;
        }

        /// <summary>
        /// Resets a text object and returns it to its queue. When the queue already holds its cap
        /// (128 for text, 24 for big captions), the object is destroyed instead.
        /// </summary>
        private void 归还池化飞字对象(Queue<GameObject> 池, GameObject go)
        {
            if (go == null) return;
            var cg = go.GetComponent<CanvasGroup>();
            if (cg != null) cg.alpha = 1f;
            var rt = go.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.localScale = Vector3.one;
                rt.localRotation = Quaternion.identity;
                rt.anchoredPosition3D = Vector3.zero;
            }
            go.SetActive(false);
            // 放回鱼群容器
            go.transform.SetParent(鱼群容器, false);
            // The cap is looked up from the queue's identity, so the same return path serves every
            // text queue.
            int 上限 = 获取对象池上限(池);
            if (池.Count >= 上限)
            {
                Destroy(go);
                return;
            }
            池.Enqueue(go);
        }

        /// <summary>与飞字/大字提示预制体结构一致的运行时节点（根 + T 子物体 TMP），供连击花字等直接从池取用</summary>
        private GameObject 创建运行时文本特效对象(string 名称)
        {
            // Builds a text effect without a prefab: a root with CanvasGroup and 捕鱼飞字池节点 plus a
            // 320×110 centred child holding bold, non-wrapping 42-pt TextMeshProUGUI. Caching the
            // default style lets later takes restore it.
            GameObject root = new GameObject(名称, typeof(RectTransform), typeof(CanvasGroup), typeof(捕鱼飞字池节点));
            root.transform.SetParent(鱼群容器, false);
            设置特效排序(root);

            GameObject child = new GameObject("T", typeof(RectTransform), typeof(TextMeshProUGUI));
            child.transform.SetParent(root.transform, false);

            var crt = child.GetComponent<RectTransform>();
            crt.anchorMin = new Vector2(0.5f, 0.5f);
            crt.anchorMax = new Vector2(0.5f, 0.5f);
            crt.pivot = new Vector2(0.5f, 0.5f);
            crt.sizeDelta = new Vector2(320, 110);
            crt.anchoredPosition = Vector2.zero;

            var tmp = child.GetComponent<TextMeshProUGUI>();
            if (捕鱼飞字字体 == null) 确保飞字字体就绪();
            if (捕鱼飞字字体 != null) tmp.font = 捕鱼飞字字体;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.fontStyle = FontStyles.Bold;
            tmp.raycastTarget = false;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.color = Color.white;
            tmp.fontSize = 42f;

            root.GetComponent<捕鱼飞字池节点>()?.缓存默认样式(tmp);
            return root;
        }

        /// <summary>
        /// Takes or creates a runtime text object from a queue and returns its text component
        /// through the out parameter, reset to the cached default size and colour in bold,
        /// non-raycasting, non-wrapping form. Unlike 获取池化飞字对象 it does not call 设置特效排序 on reuse.
        /// </summary>
        private GameObject 获取运行时文本特效对象(Queue<GameObject> 池, string 名称, out TextMeshProUGUI txt)
        {
            GameObject go = null;
            while (池.Count > 0 && go == null)
            {
                go = 池.Dequeue();
            }

            if (go == null)
            {
                go = 创建运行时文本特效对象(名称);
            }
            else
            {
                go.transform.SetParent(鱼群容器, false);
            }

            go.name = 名称;
            go.SetActive(true);
            go.transform.SetAsLastSibling();

            var rtGo = go.GetComponent<RectTransform>();
            if (rtGo != null)
            {
                rtGo.localScale = Vector3.one;
                rtGo.localRotation = Quaternion.identity;
                rtGo.anchoredPosition3D = Vector3.zero;
            }
            var cgGo = go.GetComponent<CanvasGroup>();
            if (cgGo != null) cgGo.alpha = 1f;

            txt = go.GetComponentInChildren<TextMeshProUGUI>(true);
            var styleNode = go.GetComponent<捕鱼飞字池节点>();
            if (txt != null)
            {
                if (捕鱼飞字字体 == null) 确保飞字字体就绪();
                if (捕鱼飞字字体 != null) txt.font = 捕鱼飞字字体;
                if (styleNode != null)
                {
                    txt.fontSize = styleNode.默认字号;
                    txt.color = styleNode.默认颜色;
                }
                txt.fontStyle = FontStyles.Bold;
                txt.raycastTarget = false;
                txt.textWrappingMode = TextWrappingModes.NoWrap;
            }

            return go;
        }

        /// <summary>
        /// Runtime text objects share the normal text return path, so the same caps apply.
        /// </summary>
        private void 归还运行时文本特效对象(Queue<GameObject> 池, GameObject go)
        {
            if (go == null) return;
            归还池化飞字对象(池, go);
        }

        /// <summary>
        /// Maps a queue to its cap: 96 for image and splash queues, 24 for big captions, 128 for
        /// every other text queue. Only 归还池化飞字对象 consults it.
        /// </summary>
        private int 获取对象池上限(Queue<GameObject> 池)
        {
            if (池 == _图片特效池 || 池 == _水花池)
            {
                return 图片特效池上限;
            }
            if (池 == _大字提示池)
            {
                return 大字池上限;
            }
            return 飞字池上限;
        }

        /// <summary>
        /// Animates a damage number in three phases sharing one duration: a 20% elastic pop, a 45%
        /// wobbling drift and a 35% fade and shrink, then returns it to its pool. The object is
        /// checked before every frame so a destroyed object ends the coroutine.
        /// </summary>
        private IEnumerator 飞字弹跳动画_小丑牌(GameObject go, TextMeshProUGUI txt, bool 暴击, bool 秒杀, Queue<GameObject> 池)
        {
            if (go == null) yield break;

            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt == null)
            {
                归还池化飞字对象(池, go);
                yield break;
            }

            CanvasGroup cg = go.GetComponent<CanvasGroup>();
            if (cg == null)
            {
                cg = go.AddComponent<CanvasGroup>();
                if (cg == null)
                {
                    归还池化飞字对象(池, go);
                    yield break;
                }
            }
            // Durations are 0.65 s normal, 0.9 s crit and 1.1 s for the special label; normal text
            // spends 0.13 s popping, about 0.29 s drifting and about 0.23 s fading.
            float 持续 = 秒杀 ? 1.1f : 暴击 ? 0.9f : 0.65f;
            float 峰值缩放 = 秒杀 ? 3.5f : 暴击 ? 2.8f : 2.0f;
            float 高度 = 秒杀 ? 130f : 暴击 ? 95f : 65f;
            float 偏移X = UnityEngine.Random.Range(-35f, 35f);
            float 旋转 = UnityEngine.Random.Range(-18f, 18f);

            rt.localScale = Vector3.zero;
            rt.localEulerAngles = new Vector3(0, 0, 旋转);
            if (go == null || rt == null || cg == null) yield break;
            cg.alpha = 1f;

            Vector2 起始 = rt.anchoredPosition;

            // === 弹跳阶段：快速放大 → 弹回 → 过冲震荡（安全检查，防止 MissingReference）===
            float 弹跳阶段时长 = 持续 * 0.2f;
            float t = 0f;
            while (t < 弹跳阶段时长)
            {
                if (go == null || rt == null || cg == null) yield break;
                float 比例 = t / 弹跳阶段时长;
                // The pop starts at scale 0 and ends at the peak, because cos(3.5π) is 0 at the
                // end; the 2^(-10r) term damps the overshoot. The drift phase then starts at scale
                // 1.
                float 弹跳缩放 = 峰值缩放 * (1f - Mathf.Pow(2f, -10f * 比例) * Mathf.Cos(比例 * Mathf.PI * 3.5f));
                rt.localScale = Vector3.one * Mathf.Max(0f, 弹跳缩放);
                rt.anchoredPosition = 起始 + new Vector2(偏移X * 比例 * 0.3f, 高度 * 比例 * 0.4f);

                if (txt != null && (暴击 || 秒杀))
                {
                    txt.color = Color.HSVToRGB(Time.time * 4f % 1f, 0.85f, 1f);
                }
                yield return null;
                t += Time.deltaTime;
            }

            // === 漂浮阶段：正弦摇摆 + 缓慢上浮 ===
            if (go == null || rt == null || cg == null) yield break;
            float 漂浮阶段时长 = 持续 * 0.45f;
            // The drift starts where the pop ended (30% of the sideways offset, 40% of the
            // height), so position stays continuous between phases.
            Vector2 位置2 = 起始 + new Vector2(偏移X * 0.3f, 高度 * 0.4f);
            t = 0f;
            while (t < 漂浮阶段时长)
            {
                if (go == null || rt == null || cg == null) yield break;
                float 比例 = t / 漂浮阶段时长;

                float 摇摆缩放 = 1f + Mathf.Sin(比例 * Mathf.PI * 2.5f) * 0.12f * (1f - 比例);
                rt.localScale = Vector3.one * 摇摆缩放;

                rt.anchoredPosition = 位置2 + new Vector2(偏移X * 比例 * 0.7f, 高度 * 0.4f * 比例);

                // The random start tilt eases to 0 while a small 4° wobble fades out.
                float 当前旋转 = 旋转 * (1f - 比例) + Mathf.Sin(比例 * Mathf.PI * 6f) * 4f * (1f - 比例);
                rt.localEulerAngles = new Vector3(0, 0, 当前旋转);

                if (txt != null && (暴击 || 秒杀))
                {
                    txt.color = Color.HSVToRGB(Time.time * 4f % 1f, 0.85f, 1f);
                }
                yield return null;
                t += Time.deltaTime;
            }

            // === 淡出阶段 ===
            if (go == null || rt == null || cg == null) yield break;
            float 淡出阶段时长 = 持续 * 0.35f;
            // The fade starts from wherever the drift ended and adds a further 25-unit rise.
            Vector2 位置3 = rt.anchoredPosition;
            t = 0f;
            while (t < 淡出阶段时长)
            {
                if (go == null || rt == null || cg == null) yield break;
                float 比例 = t / 淡出阶段时长;
                cg.alpha = 1f - 比例 * 比例;
                rt.localScale = Vector3.one * Mathf.Lerp(1f, 0.4f, 比例);
                rt.anchoredPosition = 位置3 + new Vector2(偏移X * 0.3f * 比例, 25f * 比例);
                yield return null;
                t += Time.deltaTime;
            }

            // 动画结束，归还对象池
            if (go != null) 归还池化飞字对象(池, go);
        }

        /// <summary>
        /// Shows a rarity label and the coin amount for captures of 稀有 and above, starts the coin
        /// chime, and animates the text from its own pool. Lower rarities show nothing here.
        /// </summary>
        private void 显示捕获花字(Vector3 位置, 鱼类稀有度枚举 稀有度, long 金币)
        {
            if (稀有度 < 鱼类稀有度枚举.稀有 || 鱼群容器 == null) return;
            播放花字金币连响(稀有度);

            // 从池中获取或创建
            GameObject go = 获取运行时文本特效对象(_捕获花字池, "捕获花字", out TextMeshProUGUI txt);

            go.transform.position = 位置;

            // 花字面积加大
            var rtTxt = txt != null ? txt.rectTransform : null;
            if (rtTxt != null)
            {
                rtTxt.sizeDelta = new Vector2(320, 110);
                rtTxt.anchoredPosition = new Vector2(0, 30);
            }

            if (txt != null)
            {
                txt.fontStyle = FontStyles.Bold | FontStyles.Italic;
            }

            string[] 标签列表 = new[] { 家园本地化.移除Emoji(家园本地化.取("家园新版_捕获标签_稀有", "稀有!")), 家园本地化.移除Emoji(家园本地化.取("家园新版_捕获标签_史诗", "史诗!!")), 家园本地化.移除Emoji(家园本地化.取("家园新版_捕获标签_传说", "传说!")), 家园本地化.移除Emoji(家园本地化.取("家园新版_捕获标签_BOSS击杀", "BOSS!")) };
            var 颜色列表 = new[] { new Color(0.35f, 0.65f, 1f), new Color(0.85f, 0.25f, 1f), new Color(1f, 0.88f, 0.1f), new Color(1f, 0.12f, 0.12f) };
            float[] 字号列表 = new[] { 34f, 38f, 42f, 48f };

            // Index 0 is 稀有 because 普通 returns early; the clamp keeps 3 for Boss and any higher
            // value.
            int 索引 = Mathf.Clamp((int)稀有度 - 1, 0, 3);
            txt.text = 标签列表[索引] + "\n<size=60%>+" + 家园工具.格式化数字(金币) + "</size>";
            txt.color = 颜色列表[索引];
            txt.fontSize = 字号列表[索引];

            StartCoroutine(捕获花字动画(go, txt, 稀有度));
        }

        /// <summary>
        /// Chooses a coin clip and a jackpot clip through fallbacks and starts the chime sequence
        /// when at least one exists.
        /// </summary>
        private void 播放花字金币连响(鱼类稀有度枚举 稀有度)
        {
            AudioClip coinClip = 花字金币音效 != null ? 花字金币音效 : 声音.Instance != null ? 声音.Instance.金币音效 : null;
            AudioClip jackpotClip = 花字大奖音效 != null ? 花字大奖音效 : 传说捕获音效 != null ? 传说捕获音效 : Boss捕获音效;
            if (coinClip == null && jackpotClip == null)
            {
                return;
            }

            StartCoroutine(花字金币连响协程(稀有度, coinClip, jackpotClip));
        }

        /// <summary>
        /// Plays the coin clip 2–5 times by rarity with rising pitch, then the jackpot clip for 传说
        /// and Boss. A Boss capture gives five hits 0.055 s apart at pitches 1.03 to 1.17, then the
        /// jackpot at volume 1.22.
        /// </summary>
        private IEnumerator 花字金币连响协程(鱼类稀有度枚举 稀有度, AudioClip coinClip, AudioClip jackpotClip)
        {
            int 连响次数 = 稀有度 switch
            {
                鱼类稀有度枚举.稀有 => 2,
                鱼类稀有度枚举.史诗 => 3,
                鱼类稀有度枚举.传说 => 4,
                鱼类稀有度枚举.Boss => 5,
                _ => 2
            };

            float 间隔 = 稀有度 >= 鱼类稀有度枚举.传说 ? 0.055f : 0.07f;
            for (int i = 0; i < 连响次数; i++)
            {
                if (coinClip != null)
                {
                    float 音高 = 1f + i * 0.035f + (稀有度 >= 鱼类稀有度枚举.传说 ? 0.03f : 0f);
                    播放音效(coinClip, 0.82f, 音高);
                }

                yield return new WaitForSeconds(间隔);
            }

            // The jackpot plays only after all coin hits, so it lands at the end of the roll.
            if (稀有度 >= 鱼类稀有度枚举.传说 && jackpotClip != null)
            {
                播放音效(jackpotClip,
                    稀有度 >= 鱼类稀有度枚举.Boss ? 1.22f : 1.1f,
                    UnityEngine.Random.Range(1.03f, 1.12f));
            }
        }

        /// <summary>
        /// Animates capture text: a 0.22 s pop with a damped cosine overshoot and a tilt easing to
        /// 0, a bobbing drift, then a 0.35 s fade while rising. 传说 and Boss text also cycles hue
        /// each frame. The object then goes back to the capture-text pool.
        /// </summary>
        private IEnumerator 捕获花字动画(GameObject go, TextMeshProUGUI txt, 鱼类稀有度枚举 稀有度)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            CanvasGroup cg = go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>();

            bool 传说以上 = 稀有度 >= 鱼类稀有度枚举.传说;
            float 持续 = 传说以上 ? 1.6f : 1.2f;

            rt.localScale = Vector3.zero;
            cg.alpha = 1f;
            Vector2 起始 = rt.anchoredPosition;
            float 旋转起 = UnityEngine.Random.Range(-12f, 12f);

            // 弹跳放大
            float 弹跳时长 = 0.22f;
            float t = 0f;
            while (t < 弹跳时长)
            {
                float p = t / 弹跳时长;
                // Scale starts near 0.75 for normal text and 0.6 for 传说 and above, and settles at
                // 1.25 and 1.4 respectively as the 2^(-12p) term dies out.
                float 缩放弹 = 1f + (传说以上 ? 0.4f : 0.25f) - Mathf.Pow(2f, -12f * p) * Mathf.Cos(p * Mathf.PI * 4f) * (传说以上 ? 0.4f : 0.25f);
                rt.localScale = Vector3.one * Mathf.Max(0f, 缩放弹);
                rt.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(旋转起, 0f, p));

                if (传说以上)
                {
                    txt.color = Color.HSVToRGB((Time.time * 3f) % 1f, 0.9f, 1f);
                }
                yield return null;
                t += Time.deltaTime;
            }

            // 漂浮
            float 漂浮时长 = 持续 - 弹跳时长 - 0.35f;
            // The drift lasts 1.2 − 0.22 − 0.35 = 0.63 s normally and 1.03 s for 传说 and above.
            t = 0f;
            while (t < 漂浮时长)
            {
                float p = t / 漂浮时长;
                rt.localScale = Vector3.one * (1f + Mathf.Sin(p * Mathf.PI * 3f) * 0.05f);
                rt.anchoredPosition = 起始 + new Vector2(0f, Mathf.Sin(p * Mathf.PI) * 20f);

                if (传说以上)
                {
                    txt.color = Color.HSVToRGB((Time.time * 3f + p) % 1f, 0.9f, 1f);
                }
                yield return null;
                t += Time.deltaTime;
            }

            // 淡出
            t = 0f;
            while (t < 0.35f)
            {
                float p = t / 0.35f;
                cg.alpha = 1f - p;
                rt.anchoredPosition = 起始 + new Vector2(0f, 20f + 40f * p);
                yield return null;
                t += Time.deltaTime;
            }

            // 归还对象池
            归还运行时文本特效对象(_捕获花字池, go);
        }

        /// <summary>
        /// Moves coin text along a 1-second arc with a random sideways drift, fades it over the
        /// last 40%, then returns it to the pool.
        /// </summary>
        private IEnumerator 金币飞字抛物线(GameObject go, Queue<GameObject> 池)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            if (rt == null)
            {
                归还池化飞字对象(池, go);
                yield break;
            }
            Vector2 起始 = rt.anchoredPosition;
            float 偏移X = UnityEngine.Random.Range(-60f, 60f);
            float t = 0f;
            float 持续 = 1f;

            while (t < 持续)
            {
                t += Time.deltaTime;
                float 比例 = t / 持续;

                // Height is 100p − 80p², peaking at 31.25 when p is 0.625 and ending at 20 when p
                // is 1.
                float y = 100f * 比例 - 80f * 比例 * 比例;
                rt.anchoredPosition = 起始 + new Vector2(偏移X * 比例, y);

                CanvasGroup cg = go.GetComponent<CanvasGroup>();
                if (cg == null)
                {
                    cg = go.AddComponent<CanvasGroup>();
                }
                // Alpha stays at 1 until 60% of the time, then falls linearly, reaching 0 at the
                // end.
                cg.alpha = 比例 > 0.6f ? 1f - (比例 - 0.6f) / 0.4f : 1f;

                yield return null;
            }

            归还池化飞字对象(池, go);
        }

        /// <summary>
        /// Public unregister for fish that leave the game by another path; the fish itself is not
        /// destroyed here.
        /// </summary>
        public void 移除鱼(鱼行为 鱼)
        {
            if (鱼 != null)
            {
                _活跃鱼.Remove(鱼);
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not skip entries, and removes destroyed fish and fish
        /// already marked dead.
        /// </summary>
        private void 清理无效活跃鱼()
        {
            for (int i = _活跃鱼.Count - 1; i >= 0; i--)
            {
                鱼行为 鱼 = _活跃鱼[i];
                if (鱼 == null || 鱼.已死亡)
                {
                    _活跃鱼.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Entry point for fish killed by damage over time outside 点击鱼; it pays out through the
        /// same 捕获鱼 path.
        /// </summary>
        public void 鱼被DOT击杀(鱼行为 鱼)
        {
            if (鱼 == null) return;
            捕获鱼(鱼);
        }

        // ===================== 特效系统 =====================

        /// <summary>创建涟漪环（暴击时更多更大）</summary>
        private void 播放涟漪环(Vector3 位置, bool 暴击)
        {
            // Spawns 2 expanding rings, 3 for a crit, staggered 0.07 s apart. Sizes grow from
            // 40/60 to 220/260 normally and to 340/380/420 for crits.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (鱼群容器 == null) return;
            int 环数量 = 暴击 ? 3 : 2;
            for (int i = 0; i < 环数量; i++)
            {
                GameObject ring = 获取图片特效对象("涟漪环");
                ring.transform.position = 位置;
                ring.transform.SetAsLastSibling();
                RectTransform rt = ring.GetComponent<RectTransform>();
                float 起始大小 = 40f + i * 20f;
                float 最终大小 = (暴击 ? 340f : 220f) + i * 40f;
                rt.sizeDelta = Vector2.one * 起始大小;
                Image img = ring.GetComponent<Image>();
                img.sprite = 获取环形Sprite();
                img.raycastTarget = false;
                img.color = 暴击 ? 应用捕鱼特效透明系数(new Color(1f, 0.6f, 0.1f, 0.9f - i * 0.2f)) : 应用捕鱼特效透明系数(new Color(0.4f, 0.85f, 1f, 0.8f - i * 0.2f));
                float 延迟 = i * 0.07f;
                // The staggered start goes through 涟漪环动画延迟 so every ring still returns to the
                // image pool.
                StartCoroutine(涟漪环动画延迟(ring, rt, img, 起始大小, 最终大小, 延迟));
            }
        }

        /// <summary>
        /// Waits the delay, then runs the ring animation to completion; a zero delay starts at
        /// once.
        /// </summary>
        private IEnumerator 涟漪环动画延迟(GameObject go, RectTransform rt, Image img, float 从, float 到, float 延迟)
        {
            if (延迟 > 0f) yield return new WaitForSeconds(延迟);
            yield return StartCoroutine(涟漪环动画(go, rt, img, 从, 到));
        }

        /// <summary>
        /// Grows a ring from one size to another over 0.45 s with quadratic ease-out and fades it
        /// linearly, then returns it to the image pool.
        /// </summary>
        private IEnumerator 涟漪环动画(GameObject go, RectTransform rt, Image img, float 从, float 到)
        {
            float t = 0f;
            float 持续 = 0.45f;
            while (t < 持续)
            {
                t += Time.deltaTime;
                float p = t / 持续;
                float ease = 1f - (1f - p) * (1f - p);
                rt.sizeDelta = Vector2.one * Mathf.Lerp(从, 到, ease);
                Color c = img.color;
                // Alpha is driven from 0.85 to 0 here, replacing whatever alpha the caller set;
                // only the caller's RGB is kept.
                c.a = Mathf.Lerp(0.85f, 0f, p);
                img.color = c;
                yield return null;
            }
            归还图片特效对象(go);
        }

        /// <summary>创建水花特效（从对象池获取）</summary>
        private void 播放水花(Vector3 位置)
        {
            // Takes a splash from _水花池, creating one when the queue is empty or holds a destroyed
            // object, and animates it at a world position.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (_水花池.Count == 0)
            {
                _水花池.Enqueue(创建水花对象());
            }

            GameObject go = _水花池.Dequeue();
            if (go == null)
                go = 创建水花对象();
            go.SetActive(true);
            go.transform.position = 位置;
            go.transform.SetAsLastSibling();
            StartCoroutine(水花动画(go));
        }

        /// <summary>
        /// Runs a splash for 0.5 s: the splash shader's _Expand and _Fade properties are driven
        /// when a rendering material exists, while the object scales from 1 to 1.8. It is then
        /// deactivated, reset to scale 1 and queued again.
        /// </summary>
        private IEnumerator 水花动画(GameObject go)
        {
            var img = go.GetComponent<Image>();
            var rt = go.GetComponent<RectTransform>();
            float t = 0f;
            float 持续 = 0.5f;

            // 获取渲染材质
            Material mat = img != null ? img.materialForRendering : null;

            // Without the splash shader the circle only grows and then vanishes at the end.
            while (t < 持续)
            {
                t += Time.deltaTime;
                float p = t / 持续;
                if (mat != null)
                {
                    mat.SetFloat("_Expand", p * 0.5f);
                    mat.SetFloat("_Fade", 1f - p);
                }

                // 同步放大 RectTransform
                float scale = 1f + p * 0.8f;
                rt.localScale = Vector3.one * scale;

                yield return null;
            }
            go.SetActive(false);
            rt.localScale = Vector3.one;
            _水花池.Enqueue(go);
        }

        /// <summary>暴击专属爆炸环（多重涟漪，增强视觉冲击）</summary>
        private void 播放暴击圆爆(Vector3 位置)
        {
            // Three staggered rings for crits: rings 0 and 2 use the ring sprite and ring 1 the
            // disc, and ring 2 is magenta. They expand to 280, 340 and 400.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (鱼群容器 == null) return;
            for (int i = 0; i < 3; i++)
            {
                GameObject ring = 获取图片特效对象("暴击圆爆");
                ring.transform.position = 位置;
                ring.transform.SetAsLastSibling();
                RectTransform rt = ring.GetComponent<RectTransform>();
                Image img = ring.GetComponent<Image>();
                img.sprite = i % 2 == 0 ? 获取环形Sprite() : 获取圆形Sprite();
                img.raycastTarget = false;
                img.color = i == 2 ? new Color(1f, 0.2f, 0.9f, 0.85f) : new Color(1f, 0.75f, 0.15f, 0.9f);
                float 起始 = 30f + i * 18f;
                float 终止 = 280f + i * 60f;
                StartCoroutine(涟漪环动画(ring, rt, img, 起始, 终止));
            }
        }

        /// <summary>天赋华彩：多重彩色涟漪</summary>
        private void 播放天赋华彩(Vector3 位置, Color 主色, int 圈数 = 3, float 基础大小 = 140f)
        {
            // Spawns several rings near a point, each jittered by up to 8 units, with hue stepping
            // 0.09 per ring from the base colour and full brightness. Ring sizes grow 65 per ring
            // from the base size, and starts are staggered 0.04 s.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (鱼群容器 == null) return;
            for (int i = 0; i < 圈数; i++)
            {
                GameObject ring = 获取图片特效对象("天赋华彩");
                ring.transform.position = 位置 + new Vector3(UnityEngine.Random.Range(-8f, 8f), UnityEngine.Random.Range(-8f, 8f), 0f);
                ring.transform.SetAsLastSibling();
                RectTransform rt = ring.GetComponent<RectTransform>();
                Image img = ring.GetComponent<Image>();
                img.sprite = i % 2 == 0 ? 获取环形Sprite() : 获取圆形Sprite();
                img.raycastTarget = false;

                Color.RGBToHSV(主色, out float h, out float s, out float _);
                // Only the hue and saturation of the base colour are used; value is forced to 1 so
                // darker inputs still glow.
                Color ringColor = Color.HSVToRGB((h + i * 0.09f) % 1f, Mathf.Clamp01(s + 0.15f), 1f);
                img.color = 应用捕鱼特效透明系数(new Color(ringColor.r, ringColor.g, ringColor.b, 0.85f - i * 0.12f));

                float 起始 = 24f + i * 14f;
                float 终止 = 基础大小 + i * 65f;
                StartCoroutine(涟漪环动画延迟(ring, rt, img, 起始, 终止, i * 0.04f));
            }
        }

        /// <summary>触发震动（叠加模式：取强度与时间的较大值）</summary>
        private void 触发震动(float 强度, float 持续时间)
        {
            // Shakes combine by taking the larger strength and the larger remaining time, so a
            // weak shake cannot shorten or weaken one already running. Calls while visuals are off
            // are dropped.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            _震动强度 = Mathf.Max(_震动强度, 强度);
            _震动时间 = Mathf.Max(_震动时间, 持续时间);
        }

        /// <summary>每帧更新震动偏移</summary>
        private void 更新震动(float dt)
        {
            // Offsets the container randomly around its rest position. Strength scales with
            // remaining time divided by 0.25, so shakes longer than 0.25 s start stronger than
            // their nominal strength: a (20, 0.5) shake starts at about ±39 units. At the end the
            // container snaps back and strength clears.
            if (_震动目标 == null) return;

            if (_震动时间 > 0)
            {
                _震动时间 -= dt;
                float p = _震动时间 > 0 ? _震动时间 / 0.25f : 0f;
                float ox = UnityEngine.Random.Range(-1f, 1f) * _震动强度 * p;
                float oy = UnityEngine.Random.Range(-1f, 1f) * _震动强度 * p;
                _震动目标.anchoredPosition = _震动原始位置 + new Vector2(ox, oy);

                if (_震动时间 <= 0)
                {
                    _震动目标.anchoredPosition = _震动原始位置;
                    _震动强度 = 0f;
                }
            }
        }

        /// <summary>更新连击火焰覆盖</summary>
        private void 更新连击火焰()
        {
            // Shows a flame overlay behind the combo text from combo 10, with intensity, speed and
            // colours by tier; below 10 it is hidden. Nothing is drawn when the fire material is
            // missing.
            if (!可播放捕鱼视觉表现())
            {
                隐藏连击火焰();
                return;
            }

            if (_火焰材质 == null || 连击文本 == null) return;

            if (_当前连击 >= 10)
            {
                if (_火焰特效 == null)
                {
                    // The overlay is created once as a child of the combo text, stretched 20 units
                    // past each side and 30 above, and set as first child so it draws behind the
                    // text.
                    _火焰特效 = new GameObject("连击火焰", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                    _火焰特效.transform.SetParent(连击文本.transform, false);
                    var rt = _火焰特效.GetComponent<RectTransform>();
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.offsetMin = new Vector2(-20, -10);
                    rt.offsetMax = new Vector2(20, 30);
                    rt.SetAsFirstSibling();
                    var img = _火焰特效.GetComponent<Image>();
                    img.material = _火焰材质;
                    img.color = new Color(1f, 1f, 1f, 0.8f);
                    img.raycastTarget = false;
                }
                _火焰特效.SetActive(true);

                // 按连击数调整火焰强度与速度
                float 强度 = _当前连击 >= 100 ? 2.5f : _当前连击 >= 50 ? 2.0f : _当前连击 >= 20 ? 1.5f : 1f;
                // Intensity steps 1, 1.5 at 20, 2 at 50 and 2.5 at 100; speed rises from 3 to 5 at
                // 50. The material is shared, so these values apply to the single overlay.
                _火焰材质.SetFloat("_Intensity", 强度);
                float 速度 = _当前连击 >= 50 ? 5f : 3f;
                _火焰材质.SetFloat("_Speed", 速度);

                // 100 & 50 火焰颜色分化
                if (_当前连击 >= 100)
                {
                    _火焰材质.SetColor("_Color1", new Color(0.8f, 0f, 0f));
                    _火焰材质.SetColor("_Color2", new Color(1f, 0.5f, 0f));
                }
                else if (_当前连击 >= 50)
                {
                    _火焰材质.SetColor("_Color1", new Color(0.8f, 0.2f, 1f));
                    _火焰材质.SetColor("_Color2", new Color(1f, 0.7f, 1f));
                }
                else
                {
                    _火焰材质.SetColor("_Color1", new Color(1f, 0.3f, 0f));
                    _火焰材质.SetColor("_Color2", new Color(1f, 0.9f, 0f));
                }
            }
            else
            {
                隐藏连击火焰();
            }
        }

        /// <summary>
        /// Hides the overlay without destroying it so it can be reused when the combo climbs again.
        /// </summary>
        private void 隐藏连击火焰()
        {
            if (_火焰特效 != null)
            {
                _火焰特效.SetActive(false);
            }
        }

        // ===================== 天赋功能实现 =====================

        /// <summary>波次生成：随机数量，精英波结束时震动</summary>
        private IEnumerator 生成波次()
        {
            // Spawns one wave with 0.15 s between fish. A 25% chance makes it an elite wave of 5–8
            // fish that ends with a shake; otherwise 6–11 fish. The wave stops early at the pond
            // cap.
            var mgr = 家园管理器.Instance;
            if (mgr == null) yield break;

            // 判断是否精英波
            bool 精英波 = UnityEngine.Random.value < 0.25f;
            int 波次数量 = 精英波 ? UnityEngine.Random.Range(5, 9) : UnityEngine.Random.Range(6, 12);

            for (int i = 0; i < 波次数量; i++)
            {
                if (_活跃鱼.Count >= 最大鱼数 + _额外鱼数) break;
                生成鱼();
                yield return new WaitForSeconds(0.15f);
            }

            // 精英波结束提示
            if (精英波)
            {
                触发震动(5f, 0.2f);
            }
        }

        /// <summary>连锁闪电：命中后弹射 3 次（天赋可增加）</summary>
        private void 连锁攻击(Vector3 起点, int 伤害)
        {
            // Bounces from the killed fish to the nearest living fish not yet hit within 150 +
            // extra range, 3 + extra chain times, dealing the original hit damage, doubled when
            // 雷霆万钧 is on. It stops early when no target is in range.
            int 弹射次数 = 3 + _额外连锁数;
            float 连锁范围 = 150f + _额外范围;
            HashSet<鱼行为> 已命中 = new HashSet<鱼行为>();
            int 连锁伤害 = _雷霆万钧 ? 伤害 * 2 : 伤害;
            Vector3 当前位置 = 起点;

            for (int i = 0; i < 弹射次数; i++)
            {
                鱼行为 最近目标 = null;
                float 最近距离 = float.MaxValue;

                // Captures happen after the search loop, so iterating _活跃鱼 directly is safe even
                // though 捕获鱼 removes entries.
                foreach (var 鱼 in _活跃鱼)
                {
                    if (鱼.已死亡 || 已命中.Contains(鱼)) continue;
                    float 距离 = Vector3.Distance(鱼.transform.position, 当前位置);
                    if (距离 < 连锁范围 && 距离 < 最近距离)
                    {
                        最近目标 = 鱼;
                        最近距离 = 距离;
                    }
                }

                if (最近目标 == null) break;

                已命中.Add(最近目标);
                播放闪电链特效(当前位置, 最近目标.transform.position);
                最近目标.受到伤害(连锁伤害);
                播放水花(最近目标.transform.position);
                显示伤害飞字(最近目标.transform.position, 连锁伤害, _雷霆万钧);

                if (最近目标.已死亡)
                {
                    捕获鱼(最近目标);
                }

                当前位置 = 最近目标.transform.position;
            }

            // 连锁结束特效
            播放天赋华彩(当前位置, new Color(0.45f, 0.80f, 1f), 4, 180f);
            播放音效(闪电音效, 1f, 1f);
        }

        /// <summary>海啸攻击：全场鱼 HP -1</summary>
        private void 海啸攻击()
        {
            // Hits every living fish for 1, capturing any that die, over a copy of the list
            // because 捕获鱼 modifies it. It is rolled only from captures outside batches.
            触发震动(15f, 0.4f);
            播放天赋华彩(鱼群容器.position, new Color(0.2f, 0.75f, 1f), 5, 260f);

            foreach (var 鱼 in new List<鱼行为>(_活跃鱼))
            {
                if (鱼 == null || 鱼.已死亡) continue;
                鱼.受到伤害(1);
                播放水花(鱼.transform.position);
                if (鱼.已死亡)
                {
                    捕获鱼(鱼);
                }
            }

        }

        /// <summary>电击攻击：范围内鱼受 1 点伤害并短暂麻痹（雷神模式 1.5 倍范围）</summary>
        private void 电击攻击(Vector3 位置)
        {
            // Hits every fish within the electric radius for 1 damage and applies a 0.3 s net.
            // Thunder mode multiplies the radius by 1.5, so 8 becomes 12. The visual is drawn at
            // 1.4× the radius.
            float 攻击范围 = _电击范围 * (_雷神模式 ? 1.5f : 1f);
            foreach (var 鱼 in new List<鱼行为>(_活跃鱼))
            {
                if (鱼 == null || 鱼.已死亡) continue;
                if (Vector3.Distance(鱼.transform.position, 位置) < 攻击范围)
                {
                    鱼.受到伤害(1);
                    鱼.施加电网(0.3f);
                    if (鱼.已死亡)
                    {
                        捕获鱼(鱼);
                    }
                }
            }

            生成Shader特效(位置, _电网材质, 攻击范围 * 1.4f, 0.5f);
            播放天赋华彩(位置, new Color(0.35f, 0.75f, 1f), 3, 攻击范围 * 0.9f);
            播放音效(电击音效, 1f, 1f);
        }

        /// <summary>释放电网：范围内鱼被电网定住</summary>
        private void 释放电网(Vector3 位置)
        {
            // Nets every fish within 150 × the range factor (150–375 units) for the talent
            // duration, without damage. The visual lasts as long as the net.
            float 攻击范围 = 150f * _电网范围系数;
            foreach (var 鱼 in _活跃鱼)
            {
                if (鱼 == null || 鱼.已死亡) continue;
                if (Vector3.Distance(鱼.transform.position, 位置) < 攻击范围)
                {
                    鱼.施加电网(_电网持续);
                }
            }
            生成Shader特效(位置, _电网材质, 攻击范围 * 1.2f, _电网持续);
            播放天赋华彩(位置, new Color(0.3f, 0.9f, 1f), 5, 攻击范围 * 1.2f);
            触发震动(6f, 0.15f);
            播放音效(电击音效, 1f, 1f);
        }

        /// <summary>放置陷阱：吸引附近鱼后爆发</summary>
        private void 放置陷阱()
        {
            // A trap is placed at a random local point of the spawn area and runs independently of
            // later traps.
            Vector2 位置 = 随机位置();
            StartCoroutine(陷阱协程(位置));
        }

        private IEnumerator 陷阱协程(Vector2 位置)
        {
            // The trap visual may be null when visuals are off or the electric material is
            // missing; the pull and burst still happen.
            GameObject go = 创建特效对象(位置, _电网材质, 120f);
            RectTransform rt = go != null ? go.GetComponent<RectTransform>() : null;

            float 吸引时间 = 5f;
            float 吸引范围 = 200f;
            float t = 0f;

            while (t < 吸引时间)
            {
                t += Time.deltaTime;

                // 特效脉冲
                if (rt != null)
                {
                    float 脉冲 = 1f + 0.15f * Mathf.Sin(t * 6f);
                    rt.sizeDelta = Vector2.one * 120f * 脉冲;
                }

                // 吸引范围内鱼
                foreach (var 鱼 in _活跃鱼)
                {
                    if (鱼 == null || 鱼.已死亡) continue;
                    // Fish under any control effect are not pulled, so frozen or netted fish stay
                    // put.
                    if (鱼.有任何控制状态) continue;

                    var 鱼RT = 鱼.GetComponent<RectTransform>();
                    if (鱼RT == null) continue;

                    float 距离 = Vector2.Distance(鱼RT.anchoredPosition, 位置);
                    // Fish closer than 10 units are left alone to avoid jitter at the centre; the
                    // others move 40 units/s toward it.
                    if (距离 < 吸引范围 && 距离 > 10f)
                    {
                        Vector2 方向 = (位置 - 鱼RT.anchoredPosition).normalized;
                        鱼RT.anchoredPosition += 方向 * 40f * Time.deltaTime;
                    }
                }

                yield return null;
            }

            // 爆发
            触发震动(8f, 0.2f);
            播放音效(电击音效, 1f, 1f);
            // After 5 s of pulling, every fish within 200 takes 2 damage, with a copy of the list
            // because captures remove entries.
            foreach (var 鱼 in new List<鱼行为>(_活跃鱼))
            {
                if (鱼 == null || 鱼.已死亡) continue;
                var 鱼RT = 鱼.GetComponent<RectTransform>();
                if (鱼RT == null) continue;

                float 距离 = Vector2.Distance(鱼RT.anchoredPosition, 位置);
                if (距离 < 吸引范围)
                {
                    鱼.受到伤害(2);
                    显示伤害飞字(鱼.transform.position, 2, true);
                    if (鱼.已死亡)
                    {
                        捕获鱼(鱼);
                    }
                }
            }

            // 归还到对象池
            归还图片特效对象(go);
        }

        /// <summary>冰冻爆发：范围内冻结</summary>
        private void 冰冻爆发(Vector3 位置)
        {
            // Freezes every fish within 200 for 2 s × element bonus (up to 4.4 s) and draws a
            // 400-wide frost effect.
            float 攻击范围 = 200f;
            float 冻结时间 = 2f * _元素加成;

            foreach (var 鱼 in _活跃鱼)
            {
                if (鱼 == null || 鱼.已死亡) continue;
                if (Vector3.Distance(鱼.transform.position, 位置) < 攻击范围)
                {
                    鱼.施加冰冻(冻结时间);
                }
            }

            生成Shader特效(位置, _冰霜材质, 400f, 1.5f);
            播放天赋华彩(位置, new Color(0.7f, 0.9f, 1f), 4, 240f);
            触发震动(8f, 0.2f);
            播放音效(冰冻音效, 1f, 1f);
        }

        /// <summary>火焰风暴：持续灼烧范围内鱼</summary>
        private void 火焰风暴(Vector3 位置)
        {
            StartCoroutine(火焰风暴协程(位置));
        }

        /// <summary>
        /// Three seconds of fire: roughly once per second, every fish within 180 takes 2 × element
        /// bonus damage, rounded (1.3 gives 3), plus a 2-second burn. The vortex fades over the
        /// last 30%.
        /// </summary>
        private IEnumerator 火焰风暴协程(Vector3 位置)
        {
            float 攻击范围 = 180f;
            GameObject 特效 = 创建特效对象(位置, _火焰旋涡材质, 350f);
            播放天赋华彩(位置, new Color(1f, 0.45f, 0.1f), 5, 260f);
            触发震动(10f, 0.3f);
            播放音效(火焰音效, 1f, 1f);

            float t = 0f;
            float 持续 = 3f;
            float tick = 0f;

            while (t < 持续)
            {
                t += Time.deltaTime;
                tick += Time.deltaTime;

                // Resetting tick to 0 rather than subtracting 1 drops leftover time, so damage
                // comes slightly less often than once per second.
                if (tick >= 1f)
                {
                    tick = 0f;
                    foreach (var 鱼 in new List<鱼行为>(_活跃鱼))
                    {
                        if (鱼 == null || 鱼.已死亡) continue;
                        if (Vector3.Distance(鱼.transform.position, 位置) < 攻击范围)
                        {
                            int 暴击伤害 = Mathf.RoundToInt(2 * _元素加成);
                            鱼.受到伤害(暴击伤害);
                            鱼.施加灼烧(1, 2f);
                            显示伤害飞字(鱼.transform.position, 暴击伤害, false);
                            if (鱼.已死亡)
                            {
                                捕获鱼(鱼);
                            }
                        }
                    }
                }

                if (特效 != null)
                {
                    // 最后 30% 时间淡出
                    var img = 特效.GetComponent<Image>();
                    if (img != null && t > 持续 * 0.7f)
                    {
                        float fade = 1f - (t - 持续 * 0.7f) / (持续 * 0.3f);
                        img.color = new Color(1f, 1f, 1f, fade);
                    }
                }

                yield return null;
            }

            if (特效 != null) Destroy(特效);
        }

        /// <summary>毒雾释放：范围内鱼持续中毒</summary>
        private void 释放毒雾()
        {
            // Poison fog lands at a random local point and poisons fish near it for five seconds.
            Vector2 位置 = 随机位置();
            StartCoroutine(毒雾协程(位置));
        }

        private IEnumerator 毒雾协程(Vector2 位置)
        {
            GameObject 特效 = 创建特效对象(位置, _毒雾材质, 500f);
            播放天赋华彩(new Vector3(位置.x, 位置.y, 0f), new Color(0.25f, 1f, 0.35f), 4, 280f);

            float t = 0f;
            float 持续 = 5f;
            float tick = 0f;

            while (t < 持续)
            {
                t += Time.deltaTime;
                tick += Time.deltaTime;

                // Once per second, every fish within 250 gets 1 poison for 3 s, so a fish staying
                // inside is refreshed continuously. The visual fades over the last 40%.
                if (tick >= 1f)
                {
                    tick = 0f;
                    foreach (var 鱼 in _活跃鱼)
                    {
                        if (鱼 == null || 鱼.已死亡) continue;
                        var 鱼RT = 鱼.GetComponent<RectTransform>();
                        if (鱼RT == null) continue;
                        if (Vector2.Distance(鱼RT.anchoredPosition, 位置) < 250f)
                        {
                            鱼.施加中毒(1, 3f);
                        }
                    }
                }

                if (特效 != null)
                {
                    var img = 特效.GetComponent<Image>();
                    if (img != null && t > 持续 * 0.6f)
                    {
                        float fade = 1f - (t - 持续 * 0.6f) / (持续 * 0.4f);
                        img.color = new Color(1f, 1f, 1f, fade);
                    }
                }

                yield return null;
            }

            if (特效 != null) Destroy(特效);
        }

        /// <summary>流星雨：全场伤害</summary>
        private void 流星雨()
        {
            StartCoroutine(流星雨协程());
        }

        private IEnumerator 流星雨协程()
        {
            // Covers the whole container with a stretched meteor overlay, hits every living fish
            // once for 3 × element bonus (1.3 gives 4), then fades the overlay over 1 s before
            // returning it to the image pool.
            if (鱼群容器 == null) yield break;
            GameObject 特效 = 获取图片特效对象("流星雨");
            特效.transform.SetAsLastSibling();
            RectTransform rt = 特效.GetComponent<RectTransform>();
            // The pooled object is re-anchored to stretch across the full container, replacing the
            // centred anchors from 获取图片特效对象.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            Image img = 特效.GetComponent<Image>();
            if (_流星材质 != null)
            {
                img.material = _流星材质;
            }
            img.color = 应用捕鱼特效透明系数(new Color(1f, 1f, 1f, 0.9f));
            img.raycastTarget = false;

            Vector3 Pos = 鱼群容器.position;
            播放天赋华彩(Pos, new Color(1f, 0.55f, 0.15f), 6, 320f);
            触发震动(20f, 0.5f);
            播放音效(流星雨音效, 1f, 1f);

            int 伤害 = Mathf.RoundToInt(3 * _元素加成);
            foreach (var 鱼 in new List<鱼行为>(_活跃鱼))
            {
                if (鱼 == null || 鱼.已死亡) continue;
                鱼.受到伤害(伤害);
                显示伤害飞字(鱼.transform.position, 伤害, true);
                if (鱼.已死亡)
                {
                    捕获鱼(鱼);
                }
            }

            // 渐变淡出
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime;
                if (img != null)
                {
                    // Alpha is recomputed each frame from the transparency factor, so the fade
                    // dims further if visuals go off mid-fade.
                    img.color = new Color(1f, 1f, 1f, 0.9f * 获取捕鱼特效透明系数() * (1f - t));
                }
                yield return null;
            }

            if (特效 != null) 归还图片特效对象(特效);
        }

        /// <summary>球状闪电（最大并发 3，每 0.15s 可命中一次；雷霆万钧伤害翻倍）</summary>
        private void 生成球状闪电(Vector3 位置)
        {
            // At most 3 balls exist at once; a roll beyond that is dropped, not queued.
            if (_当前球闪数量 >= 球闪并发上限) return;
            _当前球闪数量++;
            StartCoroutine(球状闪电协程(位置));
        }

        private IEnumerator 球状闪电协程(Vector3 起始位置)
        {
            // Each ball chases the nearest living fish at 150 units/s for 4 s, dealing 2 damage (4
            // with 雷霆万钧) at most once per 0.15 s while within 40 units. The finally block frees
            // its slot when the loop ends or throws.
            try
            {
                GameObject 闪电 = 创建特效对象(起始位置, _闪电材质, 80f);
                播放天赋华彩(起始位置, new Color(0.5f, 0.85f, 1f), 3, 150f);
                RectTransform rt = 闪电 != null ? 闪电.GetComponent<RectTransform>() : null;
                Vector3 当前位置 = 起始位置;
                float 下次可命中时间 = 0f;

                float t = 0f;
                float 持续 = 4f;

                while (t < 持续)
                {
                    t += Time.deltaTime;

                    // 寻找最近鱼
                    鱼行为 最近目标 = null;
                    float 最近距离 = float.MaxValue;

                    foreach (var 鱼 in _活跃鱼)
                    {
                        if (鱼 == null || 鱼.已死亡) continue;
                        float 距离 = Vector3.Distance(当前位置, 鱼.transform.position);
                        if (距离 < 最近距离)
                        {
                            最近目标 = 鱼;
                            最近距离 = 距离;
                        }
                    }

                    // 向目标移动
                    if (最近目标 != null)
                    {
                        Vector3 方向 = (最近目标.transform.position - 当前位置).normalized;
                        当前位置 += 方向 * 150f * Time.deltaTime;
                        if (闪电 != null)
                        {
                            闪电.transform.position = 当前位置;
                        }

                        // 碰撞伤害
                        if (最近距离 < 40f && Time.time >= 下次可命中时间)
                        {
                            // The cooldown is shared across targets, so a ball hits at most about
                            // 26 times in its 4 s life.
                            下次可命中时间 = Time.time + 球闪命中间隔;
                            int 伤害 = _雷霆万钧 ? 4 : 2;
                            最近目标.受到伤害(伤害);
                            显示伤害飞字(最近目标.transform.position, 伤害, true);
                            播放水花(最近目标.transform.position);
                            if (最近目标.已死亡)
                            {
                                捕获鱼(最近目标);
                            }
                            播放音效(闪电音效, 1f, 1f);
                        }
                    }

                    // 特效脉冲
                    if (rt != null)
                    {
                        float 脉冲 = 1f + 0.2f * Mathf.Sin(t * 12f);
                        rt.sizeDelta = Vector2.one * 80f * 脉冲;
                    }

                    yield return null;
                }

                if (闪电 != null) Destroy(闪电);
            }
            finally
            {
                _当前球闪数量 = Mathf.Max(0, _当前球闪数量 - 1);
            }
        }

        /// <summary>闪电风暴：随机劈中最多 10 条鱼（雷霆万钧伤害翻倍）</summary>
        private void 闪电风暴()
        {
            // Strikes up to 10 living fish chosen at random for 2 damage each (4 with 雷霆万钧),
            // drawing a bolt from 400 units above each target.
            触发震动(12f, 0.3f);
            播放天赋华彩(鱼群容器.position, new Color(0.45f, 0.85f, 1f), 6, 300f);
            播放音效(闪电音效, 1f, 1f);

            // 最多攻击 10 条鱼
            var 随机鱼 = new List<鱼行为>(_活跃鱼);
            int 目标数 = Mathf.Min(10, 随机鱼.Count);

            // 打乱顺序
            for (int i = 随机鱼.Count - 1; i > 0; i--)
            {
                // Fisher–Yates shuffle of a copy, so each fish is equally likely to be among the
                // first ten and none is picked twice.
                int j = UnityEngine.Random.Range(0, i + 1);
                var temp = 随机鱼[i];
                随机鱼[i] = 随机鱼[j];
                随机鱼[j] = temp;
            }

            for (int i = 0; i < 目标数; i++)
            {
                鱼行为 鱼 = 随机鱼[i];
                if (鱼 == null || 鱼.已死亡) continue;

                int 伤害 = _雷霆万钧 ? 4 : 2;
                鱼.受到伤害(伤害);
                显示伤害飞字(鱼.transform.position, 伤害, true);

                // 闪电特效（从上到下劈下）
                Vector3 起点 = 鱼.transform.position + Vector3.up * 400f;
                // The bolt is drawn before capture so the fish's position is still valid.
                播放闪电链特效(起点, 鱼.transform.position);

                if (鱼.已死亡)
                {
                    捕获鱼(鱼);
                }
            }
        }

        /// <summary>闪电链：使用对象池 + 渐隐</summary>
        private void 播放闪电链特效(Vector3 起点, Vector3 终点)
        {
            // Stretches a pooled image between two world points as a bolt 40 units thick, rotated
            // to the segment's angle, and fades it over 0.3 s. It needs the lightning material.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (鱼群容器 == null || _闪电材质 == null) return;

            GameObject go = 获取图片特效对象("闪电链");
            go.transform.SetAsLastSibling();
            Vector3 中点 = (起点 + 终点) / 2f;
            go.transform.position = 中点;

            // 计算长度和角度
            float 长度 = Vector3.Distance(起点, 终点);
            float 角度 = Mathf.Atan2(终点.y - 起点.y, 终点.x - 起点.x) * Mathf.Rad2Deg;

            var rt = go.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(长度, 40f);
            rt.localEulerAngles = new Vector3(0, 0, 角度);

            var img = go.GetComponent<Image>();
            img.material = _闪电材质;
            img.color = 应用捕鱼特效透明系数(new Color(0.5f, 0.8f, 1f, 0.9f));
            img.raycastTarget = false;

            // 渐变淡出
            StartCoroutine(特效淡出(go, 0.3f));
        }

        /// <summary>按稀有度播放击杀特效</summary>
        private void 播放击杀特效(Vector3 位置, 鱼类稀有度枚举 稀有度, long 金币)
        {
            // Adds rarity-specific kill effects: light pillars of growing height from 稀有 upward,
            // big captions for 传说 and Boss, and a burst of extra coin text for Boss. 普通 gets
            // nothing here.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            switch (稀有度)
            {
                case 鱼类稀有度枚举.稀有:
                    StartCoroutine(光柱特效(位置, new Color(0.3f, 0.5f, 1f, 0.8f), 250f));
                    播放音效(稀有捕获音效, 1f, 1f);
                    break;
                case 鱼类稀有度枚举.史诗:
                    StartCoroutine(光柱特效(位置, new Color(0.7f, 0.2f, 1f, 0.9f), 350f));
                    StartCoroutine(短暂慢动作(0.1f));
                    播放音效(稀有捕获音效, 1f, 1f);
                    break;
                case 鱼类稀有度枚举.传说:
                    StartCoroutine(光柱特效(位置, new Color(1f, 0.85f, 0.2f, 1f), 500f));
                    StartCoroutine(短暂慢动作(0.15f));
                    显示大字提示(位置, 家园本地化.取("家园新版_传说击杀", "传说!"), new Color(1f, 0.85f, 0.2f));
                    播放音效(传说捕获音效, 1f, 1f);
                    break;
                case 鱼类稀有度枚举.Boss:
                    StartCoroutine(光柱特效(位置, new Color(1f, 0.15f, 0.15f, 1f), 600f));
                    StartCoroutine(短暂慢动作(0.2f));
                    显示大字提示(位置, 家园本地化.取("家园新版_BOSS击杀", "BOSS击杀!"), new Color(1f, 0.2f, 0.1f));
                    // BOSS 金币雨：额外散射金币
                    for (int i = 0; i < 5; i++)
                    {
                        Vector3 偏移 = new Vector3(UnityEngine.Random.Range(-50f, 50f), UnityEngine.Random.Range(-30f, 30f), 0f);
                        // The five extra coin texts each show a fifth of the reward using integer
                        // division, so 103 coins shows 20 five times; they are display only and
                        // credit nothing.
                        显示金币飞字(位置 + 偏移, 金币 / 5, true);
                    }
                    播放音效(Boss捕获音效, 1f, 1f);
                    break;
            }
        }

        /// <summary>光柱特效（使用对象池替代 Instantiate/Destroy）</summary>
        private IEnumerator 光柱特效(Vector3 位置, Color 颜色, float 高度)
        {
            // Grows a pillar upward to the given height with ease-out while its width narrows from
            // 60 to 20 and alpha falls quadratically over 0.6 s, then returns it to the image
            // pool.
            if (!可播放捕鱼视觉表现())
            {
                yield break;
            }

            if (鱼群容器 == null) yield break;
            GameObject go = 获取图片特效对象("光柱");
            go.transform.position = 位置;
            go.transform.SetAsLastSibling();
            RectTransform rt = go.GetComponent<RectTransform>();
            Image img = go.GetComponent<Image>();
            img.color = 颜色;
            img.raycastTarget = false;
            float t = 0f;
            float 持续 = 0.6f;
            while (t < 持续)
            {
                t += Time.deltaTime;
                float p = t / 持续;
                float ease = 1f - (1f - p) * (1f - p);
                rt.sizeDelta = new Vector2(Mathf.Lerp(60, 20, p), Mathf.Lerp(0, 高度, ease));
                Color c = 颜色;
                c.a = 颜色.a * (1f - p * p);
                img.color = c;
                yield return null;
            }
            // 归还对象池
            归还图片特效对象(go);
        }

        /// <summary>短暂慢动作（当前不改变时间缩放）</summary>
        private IEnumerator 短暂慢动作(float 持续)
        {
            // Ends immediately; callers start it without waiting for it.
            yield break;
        }

        /// <summary>大字提示（使用对象池替代 Instantiate/Destroy）</summary>
        private void 显示大字提示(Vector3 位置, string 文本, Color 颜色)
        {
            // Shows a centred 42-pt caption 50 units above a world position from the caption pool
            // and animates it.
            if (鱼群容器 == null) return;
            GameObject go = 获取运行时文本特效对象(_大字提示池, "大字", out TextMeshProUGUI txt);
            go.transform.position = 位置 + Vector3.up * 50f;
            go.transform.SetAsLastSibling();
            if (txt != null)
            {
                txt.text = 文本;
                txt.fontSize = 42f;
                txt.fontStyle = FontStyles.Bold;
                txt.color = 应用捕鱼特效透明系数(颜色);
                txt.alignment = TextAlignmentOptions.Center;
                txt.textWrappingMode = TextWrappingModes.NoWrap;
                txt.raycastTarget = false;
            }
            StartCoroutine(大字动画(go));
        }

        private IEnumerator 大字动画(GameObject go)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            CanvasGroup cg = go.GetComponent<CanvasGroup>();
            if (cg == null) cg = go.AddComponent<CanvasGroup>();
            // Starts at 0.3 scale, pops to 1.2 in 0.2 s, settles to 1 in 0.1 s, holds 0.5 s, then
            // rises 60 units/s while fading over 0.4 s.
            rt.localScale = Vector3.one * 0.3f;

            // 弹出
            float t = 0f;
            while (t < 0.2f)
            {
                t += Time.deltaTime;
                float p = t / 0.2f;
                rt.localScale = Vector3.one * Mathf.Lerp(0.3f, 1.2f, p);
                yield return null;
            }
            t = 0f;
            while (t < 0.1f)
            {
                t += Time.deltaTime;
                rt.localScale = Vector3.one * Mathf.Lerp(1.2f, 1f, t / 0.1f);
                yield return null;
            }

            // 悬浮
            yield return new WaitForSeconds(0.5f);

            // 上浮 + 淡出
            t = 0f;
            while (t < 0.4f)
            {
                t += Time.deltaTime;
                float p = t / 0.4f;
                cg.alpha = 1f - p;
                rt.anchoredPosition += new Vector2(0, 60f * Time.deltaTime);
                yield return null;
            }
            // 归还对象池
            归还运行时文本特效对象(_大字提示池, go);
        }

        /// <summary>创建特效对象（从对象池获取）</summary>
        private GameObject 创建特效对象(Vector3 位置, Material 材质, float 大小)
        {
            // Takes a pooled disc with a shader material at a world position and size, tinted by
            // the transparency factor. It returns null when visuals are off, the container is
            // missing or the material is null, so callers must check.
            if (!可播放捕鱼视觉表现())
            {
                return null;
            }

            if (鱼群容器 == null || 材质 == null) return null;
            GameObject go = 获取图片特效对象("特效");
            go.transform.position = 位置;
            go.transform.SetAsLastSibling();
            go.GetComponent<RectTransform>().sizeDelta = Vector2.one * 大小;
            Image img = go.GetComponent<Image>();
            img.sprite = 获取圆形Sprite();
            img.material = 材质;
            img.color = 应用捕鱼特效透明系数(new Color(1f, 1f, 1f, 0.9f));
            img.raycastTarget = false;
            return go;
        }

        /// <summary>
        /// Same as the world-position overload, but positions by anchoredPosition in container
        /// space; used for traps and poison fog, whose positions come from 随机位置.
        /// </summary>
        private GameObject 创建特效对象(Vector2 位置2D, Material 材质, float 大小)
        {
            if (!可播放捕鱼视觉表现())
            {
                return null;
            }

            if (鱼群容器 == null || 材质 == null) return null;
            GameObject go = 获取图片特效对象("特效");
            go.transform.SetAsLastSibling();
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchoredPosition = 位置2D;
            rt.sizeDelta = Vector2.one * 大小;
            Image img = go.GetComponent<Image>();
            img.sprite = 获取圆形Sprite();
            img.material = 材质;
            img.color = 应用捕鱼特效透明系数(new Color(1f, 1f, 1f, 0.9f));
            img.raycastTarget = false;
            return go;
        }

        /// <summary>
        /// Spawns a shader effect and fades it out over the given time; nothing happens when the
        /// effect could not be created.
        /// </summary>
        private void 生成Shader特效(Vector3 位置, Material 材质, float 大小, float 持续)
        {
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            GameObject go = 创建特效对象(位置, 材质, 大小);
            if (go != null)
            {
                StartCoroutine(特效淡出(go, 持续));
            }
        }

        /// <summary>
        /// Keeps alpha at 0.9 × the transparency factor for the first 60% of the time, then drops
        /// linearly to 0, and returns the object to the image pool. For 0.5 s, alpha is 0.9 until
        /// 0.3 s and 0.45 at 0.4 s.
        /// </summary>
        private IEnumerator 特效淡出(GameObject go, float 持续)
        {
            Image img = go.GetComponent<Image>();
            float t = 0f;
            while (t < 持续)
            {
                t += Time.deltaTime;
                if (img != null)
                {
                    float 特效基础透明 = 0.9f * 获取捕鱼特效透明系数();
                    float a = t > 持续 * 0.6f ? (1f - (t - 持续 * 0.6f) / (持续 * 0.4f)) * 特效基础透明 : 特效基础透明;
                    img.color = new Color(1f, 1f, 1f, a);
                }
                yield return null;
            }
            // 归还对象池
            归还图片特效对象(go);
        }

                // ===================== 音效系统 =====================

        private const int 连击统计上限 = 10000;

        /// <summary>当前设置音量（未取得设置时退回默认值）</summary>
        private float 获取当前音效音量()
        {
            // Volume comes from the first available save setting, clamped to 0–1, else 0.8.
            if (层级.Instance != null && 层级.Instance.存档 != null && 层级.Instance.存档.系统存档 != null)
            {
                return Mathf.Clamp01(层级.Instance.存档.系统存档.音效音量);
            }

            if (声音.Instance != null && 声音.Instance.设置 != null)
            {
                return Mathf.Clamp01(声音.Instance.设置.音效音量);
            }

            return 0.8f;
        }

        /// <summary>仅给捕鱼玩法专用的 SFX 通道播放音效，不复用 声音.Instance.播放音效 全局入口。</summary>
        private void 播放音效(AudioClip clip, float 音量倍率 = 1f, float 音高 = 1f)
        {
            // Plays a clip on the dedicated fishing source through 声音.播放音效源. Nothing plays while
            // visuals are off, while muted or when the clip is null; a missing source is
            // re-created first.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (clip == null) return;

            if (_静音)
            {
                return;
            }

            if (捕鱼音效播放器 == null)
            {
                初始化捕鱼音效播放器();
            }

            if (捕鱼音效播放器 == null)
            {
                return;
            }

            声音.播放音效源(捕鱼音效播放器, clip, 音量倍率, 音高);
        }

        /// <summary>捕获时播放爆炸粒子</summary>
        private void 播放捕获爆炸(Vector3 位置, 鱼类稀有度枚举 稀有度, int 批量序号 = 0)
        {
            // Bursts circular particles from a capture: 10 for 普通 up to 50 for Boss, in a rarity
            // palette, with faster and bigger particles for higher rarities. The batch index
            // shrinks the count.
            if (!可播放捕鱼视觉表现())
            {
                return;
            }

            if (鱼群容器 == null) return;
            int 数量;
            switch (稀有度)
            {
                case 鱼类稀有度枚举.普通: 数量 = 10; break;
                case 鱼类稀有度枚举.稀有: 数量 = 18; break;
                case 鱼类稀有度枚举.史诗: 数量 = 26; break;
                case 鱼类稀有度枚举.传说: 数量 = 36; break;
                case 鱼类稀有度枚举.Boss: 数量 = 50; break;
                default: 数量 = 10; break;
            }

            // The count is multiplied by 0.55 per batch step with a floor of 3: a Boss at step 2
            // gives 50 × 0.3025 ≈ 15, and a 普通 at step 2 gives 3.
            int 实际数量 = 批量序号 <= 0 ? 数量 : Mathf.Max(3, Mathf.RoundToInt(数量 * Mathf.Pow(0.55f, 批量序号)));

            Color[] 爆炸颜色;
            switch (稀有度)
            {
                case 鱼类稀有度枚举.稀有:
                    爆炸颜色 = new[] { new Color(0.3f, 0.6f, 1f), new Color(0.5f, 0.85f, 1f), Color.white };
                    break;
                case 鱼类稀有度枚举.史诗:
                    爆炸颜色 = new[] { new Color(0.85f, 0.3f, 1f), new Color(1f, 0.5f, 1f), new Color(0.6f, 0.2f, 1f) };
                    break;
                case 鱼类稀有度枚举.传说:
                    爆炸颜色 = new[] { new Color(1f, 0.9f, 0.2f), new Color(1f, 0.6f, 0f), Color.white };
                    break;
                case 鱼类稀有度枚举.Boss:
                    爆炸颜色 = new[] { new Color(1f, 0.2f, 0.2f), new Color(1f, 0.6f, 0.1f), new Color(1f, 0.9f, 0.2f) };
                    break;
                default:
                    爆炸颜色 = new[] { new Color(0.4f, 0.85f, 1f), new Color(0.6f, 0.95f, 1f), Color.white };
                    break;
            }

            for (int i = 0; i < 实际数量; i++)
            {
                float 角度 = i * (360f / 实际数量) + UnityEngine.Random.Range(-15f, 15f);
                // Rarity raises the upper speed bound by 30 and the upper size bound by 4 per enum
                // step, for example up to 300 speed and 40 size for Boss.
                float 速度 = UnityEngine.Random.Range(80f, 180f + (int)稀有度 * 30f);
                float 尺寸 = UnityEngine.Random.Range(10f, 24f + (int)稀有度 * 4f);
                Color 颜色 = 爆炸颜色[UnityEngine.Random.Range(0, 爆炸颜色.Length)];

                GameObject go = 获取图片特效对象("爆炸粒子");
                go.transform.position = 位置;
                go.transform.SetAsLastSibling();
                RectTransform rt = go.GetComponent<RectTransform>();
                rt.sizeDelta = Vector2.one * 尺寸;
                Image img = go.GetComponent<Image>();
                img.sprite = 获取圆形Sprite();
                img.color = 颜色;
                img.raycastTarget = false;

                Vector2 方向 = new Vector2(Mathf.Cos(角度 * Mathf.Deg2Rad), Mathf.Sin(角度 * Mathf.Deg2Rad));
                StartCoroutine(爆炸粒子飞出(go, rt, img, 方向 * 速度, 颜色));
            }
        }

        /// <summary>
        /// Flies a particle for 0.4–0.7 s under 500 units/s² gravity, fading alpha quadratically
        /// and growing to 1.3× scale, then returns it to the image pool.
        /// </summary>
        private IEnumerator 爆炸粒子飞出(GameObject go, RectTransform rt, Image img, Vector2 速度向量, Color 初色)
        {
            float t = 0f;
            float 持续 = UnityEngine.Random.Range(0.4f, 0.7f);

            while (t < 持续)
            {
                t += Time.deltaTime;
                float ratio = t / 持续;

                // 加速下落
                速度向量.y -= 500 * Time.deltaTime;
                // Velocity is updated before position, as in 水花粒子飞出, giving a falling arc.
                rt.anchoredPosition += 速度向量 * Time.deltaTime;

                // 淡出
                float alpha = 1f - (ratio * ratio);
                img.color = new Color(初色.r, 初色.g, 初色.b, 初色.a * alpha);

                // 放大
                rt.localScale = Vector3.one * (1f + ratio * 0.3f);

                yield return null;
            }

            归还图片特效对象(go);
        }

        /// <summary>
        /// Tears down on destruction: effects and fish are cleared, the cursor restored, Instance
        /// released if it is this one, and every runtime material, texture and sprite created here
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            清理临时表现();
            恢复默认光标();

            if (Instance == this)
                Instance = null;

            if (_水花材质 != null) Destroy(_水花材质);
            if (_火焰材质 != null) Destroy(_火焰材质);
            if (_电网材质 != null) Destroy(_电网材质);
            if (_冰霜材质 != null) Destroy(_冰霜材质);
            if (_火焰旋涡材质 != null) Destroy(_火焰旋涡材质);
            if (_闪电材质 != null) Destroy(_闪电材质);
            if (_流星材质 != null) Destroy(_流星材质);
            if (_毒雾材质 != null) Destroy(_毒雾材质);

            if (_瞄准光标普通 != null) Destroy(_瞄准光标普通);
            if (_瞄准光标命中 != null) Destroy(_瞄准光标命中);
            if (_瞄准线Sprite != null) Destroy(_瞄准线Sprite);
            if (_瞄准线贴图 != null) Destroy(_瞄准线贴图);
            if (_瞄准视觉根 != null) Destroy(_瞄准视觉根);

            // For the cached sprites only the generated texture is destroyed here.
            if (_圆形Sprite != null) Destroy(_圆形Sprite.texture);
            if (_环形Sprite != null) Destroy(_环形Sprite.texture);
        }

        // ===================== 配置引用 =====================

        [Header("设置")]
        public int 最大鱼数 = 80;
        /// <summary>
        /// 最大鱼数 and 生成间隔 set the pond cap and the steady spawn rhythm; talents add _额外鱼数 on top of
        /// the cap.
        /// </summary>
        public float 生成间隔 = 0.4f;
        /// <summary>场上存活鱼低于此数量时，生成速度临时加快</summary>
        public int 低鱼数阈值 = 20;
        /// <summary>低鱼数时生成速度的倍率（实际间隔 = 生成间隔 / 本倍率）</summary>
        public float 低鱼数生成速度倍率 = 2f;

        /// <summary>连击超时（秒）</summary>
        public float 连击超时 = 3f;

        // 运行时状态
        private float _生成计时;
        /// <summary>
        /// Combo count, capped at 10000, and the seconds since the last capture; Update resets the
        /// combo when the timer passes the timeout.
        /// </summary>
        private int _当前连击;
        private float _连击计时;
        private bool _已激活;
        private bool _静音;
        private bool _正在执行范围攻击;
        private bool _正在执行自动捕获;
        /// <summary>
        /// Position of the current target within a batch; drives damage falloff in 点击鱼 and particle
        /// thinning during auto capture.
        /// </summary>
        private int _范围攻击命中序号;
        /// <summary>
        /// Number of kills so far in the current batch; it scales down explosion particles and
        /// decides which auto-capture kills skip effects.
        /// </summary>
        private int _批量击杀计数;
        /// <summary>
        /// Strongest capture shake recorded in the current batch; the batch caller plays it once at
        /// the end.
        /// </summary>
        private float _批量最大震动;

        // 瞄准
        private bool _鼠标在海域内;
        /// <summary>
        /// Aim centre in 鱼群容器 local space, updated each visible frame from the mouse or set to the
        /// clicked fish.
        /// </summary>
        private Vector2 _当前瞄准中心本地;
        private bool _命中检测缓存结果;
        private float _瞄准范围加成;
        private int _副瞄准器数量;
        private Texture2D _瞄准光标普通;
        private Texture2D _瞄准光标命中;
        private bool _已设置瞄准光标;
        private GameObject _瞄准视觉根;
        private Texture2D _瞄准线贴图;
        private Sprite _瞄准线Sprite;
        /// <summary>
        /// Guard for 点击顿帧; nothing sets it to true in 点击顿帧.
        /// </summary>
        private bool _点击顿帧中;

        // 天赋效果
        private int _额外伤害;
        private float _额外范围;
        private float _金币加成;
        private float _稀有加成;
        private int _额外鱼数;
        /// <summary>
        /// Fractional penetration count from talents, 0–6; 点击鱼 floors it.
        /// </summary>
        private float _穿透数;
        private float _秒杀概率;
        private float _双倍概率;
        private float _三倍概率;
        private float _双击概率;
        private float _自动间隔;
        private float _自动计时;
        private int _自动数量;
        private bool _有自动;
        private float _连击超时额外;
        private float _连击加成额外;
        private float _连锁概率;
        private float _海啸概率;
        private float _电击范围;
        private bool _有电网;
        private float _电网概率;
        private bool _有陷阱;
        private float _陷阱计时;
        private bool _雷神模式;
        private bool _有冰霜;
        private bool _有冰冻爆发;
        private bool _有灼烧;
        private bool _有火焰风暴;
        private bool _有毒雾;
        private float _毒雾计时;
        private bool _有流星雨;
        private int _额外连锁数;
        private bool _有球闪;
        private int _当前球闪数量;
        /// <summary>
        /// Limits concurrent balls; 生成球状闪电 increments the count and the coroutine's finally block
        /// decrements it.
        /// </summary>
        private const int 球闪并发上限 = 3;
        /// <summary>
        /// Minimum seconds between two hits from the same ball.
        /// </summary>
        private const float 球闪命中间隔 = 0.15f;
        private bool _有闪电风暴;
        private float _闪电风暴计时;
        private bool _雷霆万钧;

        // 特效材质
        private Material _水花材质;
        private Material _火焰材质;
        private Material _电网材质;
        private Material _冰霜材质;
        private Material _火焰旋涡材质;
        private Material _闪电材质;
        private Material _流星材质;
        private Material _毒雾材质;

        /// <summary>
        /// Caps on queued spare objects: image effects and splashes, floating text, and big
        /// captions.
        /// </summary>
        private const int 图片特效池上限 = 96;
        private const int 飞字池上限 = 128;
        private const int 大字池上限 = 24;

        private GameObject _火焰特效;
        private RectTransform _震动目标;
        private Vector2 _震动原始位置;
        private float _震动时间;
        private float _震动强度;
        private float _波次计时;

        private List<鱼行为> _活跃鱼 = new List<鱼行为>();
        /// <summary>
        /// Frame of the last aimed attack; -1 lets the very first click fire.
        /// </summary>
        private int _最后瞄准攻击帧 = -1;
        private readonly List<Vector3> _瞄准点缓存 = new List<Vector3>(5);
        private readonly List<Vector2> _瞄准本地缓存 = new List<Vector2>(5);
        /// <summary>
        /// Frame of the last hit-test recomputation; -99 forces one on the first aiming frame.
        /// </summary>
        private int _命中检测缓存帧 = -99;
        /// <summary>
        /// Aim radius before talents and the upper clamp applied with talent bonuses; 当前瞄准范围 also
        /// enforces a floor of 24.
        /// </summary>
        private float _瞄准基础范围 = 40f;
        private float _瞄准范围上限 = 80f;
        private int _瞄准单次最大命中 = 5; // 单次瞄准最多命中数（另加副瞄准器数量）
        /// <summary>
        /// Distance of sub-aimer points from the centre; reset to 120 and clamped to 80–220 by
        /// 计算天赋效果.
        /// </summary>
        private float _副瞄准器偏移 = 120f;

        private readonly List<RectTransform> _瞄准圈RT = new List<RectTransform>(5);
        private readonly List<Image> _瞄准圈IMG = new List<Image>(5);
        private readonly List<RectTransform> _瞄准线RT = new List<RectTransform>(4);
        private readonly List<Image> _瞄准线IMG = new List<Image>(4);

        // 天赋数值字段
        private float _电网持续 = 3f;
        /// <summary>
        /// The initial values in this group apply only until 计算天赋效果 first completes, which resets
        /// every one of them; for example the probabilities here start above 0 but are reset to 0.
        /// </summary>
        private float _电网范围系数 = 1f;
        private float _陷阱间隔 = 15f;
        private int _陷阱数量 = 1;
        private float _冰霜减速 = 0.5f;
        private float _冰霜持续 = 2f;
        private float _冰冻概率 = 0.15f;
        private int _灼烧伤害值 = 1;
        private float _灼烧持续 = 3f;
        private float _火焰风暴概率 = 0.20f;
        private float _毒雾间隔 = 12f;
        private float _元素加成 = 1f;
        private float _流星雨概率 = 0.15f;
        private float _球闪概率 = 0.10f;
        private float _闪电风暴间隔 = 20f;

        // 特效对象池
        private readonly Queue<GameObject> _水花池 = new Queue<GameObject>();
        private readonly Queue<GameObject> _图片特效池 = new Queue<GameObject>();
        private readonly Queue<GameObject> _伤害飞字池 = new Queue<GameObject>();
        private readonly Queue<GameObject> _金币飞字池 = new Queue<GameObject>();
        private readonly Queue<GameObject> _捕获花字池 = new Queue<GameObject>();
        private readonly Queue<GameObject> _大字提示池 = new Queue<GameObject>();

        /// <summary>
        /// Seconds between spawn waves.
        /// </summary>
        private float _波次间隔 = 8f;
        private readonly List<UnityEngine.EventSystems.RaycastResult> _ui遮挡检测缓存 = new List<UnityEngine.EventSystems.RaycastResult>();

        /// <summary>
        /// Pairs a candidate fish with its squared distance to the nearest aim point, so the
        /// candidates can be sorted nearest first.
        /// </summary>
        private class 瞄准命中候选
        {
            public 鱼行为 目标鱼;
            public float 距离平方;
        }

        /// <summary>只能学习 1 级的天赋 ID</summary>
        private static readonly HashSet<string> 单级捕鱼天赋ID = new HashSet<string>
        {
            "D08", "E10", "G03", "G09",
            "A00", "A07",
            "R08",
            "S06", "S07",
            "W00", "W02", "W03", "W04", "W06", "W07",
            "M00", "M02", "M03", "M04", "M05", "M06", "M07",
            "L02", "L03", "L04", "L06"
        };

        /// <summary>
        /// Running sea-switch fade, kept so a new switch can stop it; cleared when it ends or when
        /// cleanup stops all coroutines.
        /// </summary>
        private Coroutine _海域切换协程;
        /// <summary>
        /// Visibility on the previous frame, used to detect the frame visuals become playable
        /// again.
        /// </summary>
        private bool _上次可见视觉表现;
        /// <summary>
        /// Sorting order given to the blocking panels so they draw above the pond and its effects.
        /// </summary>
        private const int 家园遮挡面板排序 = 300;
        /// <summary>
        /// ID of the last sea where the all-talents-maxed rule keeps the combo alive; seas with a
        /// higher unlock level do not qualify.
        /// </summary>
        private const string 保连截止海域ID = "sea14";

        /// <summary>
        /// Cached generated sprites, built on first use by 获取圆形Sprite and 获取环形Sprite; their
        /// textures are destroyed in OnDestroy.
        /// </summary>
        private Sprite _圆形Sprite;
        private Sprite _环形Sprite;
    }
}
