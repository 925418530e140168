/*
 * Drives one animal's UI node in the home farm: it binds its child UI references, shows the stage
 * sprite and quality material, runs a random idle/move/sleep loop and handles petting input with
 * pop-up text. 初始化 must supply the save data and the 养殖管理器 before anything runs; until then,
 * display refresh, state-machine start and emoticon checks return early. Each state-machine pass
 * first tries to reach and eat a reserved fruit, then to eat from the feed store, then rolls
 * sleep, move or idle weighted by the hunger value. Movement follows a curved Bezier path, adds
 * the manager's avoidance offset and is clamped to the manager's range every frame. The static
 * press flag is shared by all animals, so holding the left button and sweeping across several of
 * them pets each one lightly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace 家园系统
{
    public class 动物行为 : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Each value maps one-to-one to a trigger name field through 切换状态.
        /// </summary>
        private enum 动物行为状态
        {
            闲置 = 0,
            移动 = 1,
            睡觉 = 2
        }

        [Header("动画触发器")]
        public string 闲置触发器 = "闲置";
        public string 移动触发器 = "移动";
        public string 睡觉触发器 = "睡觉";

        [Header("行为状态机")]
        public bool 启用随机状态机 = true;
        /// <summary>
        /// Each Vector2 is read as a (min, max) pair by 随机范围, which orders the two ends first, so
        /// reversed values still work and equal values give a fixed duration.
        /// </summary>
        public Vector2 闲置时长范围 = new Vector2(1.2f, 4.8f);
        public Vector2 移动时长范围 = new Vector2(1.6f, 4.6f);
        public Vector2 睡觉时长范围 = new Vector2(2.2f, 8.2f);
        [Range(0.05f, 0.6f)]
        public float 默认睡觉概率 = 0.2f;

        [Header("自然漫游")]
        public Vector2 漫游半径范围 = new Vector2(70f, 180f);
        [Range(0f, 0.45f)]
        public float 路径弯曲强度 = 0.18f;
        public Vector2 移动停顿范围 = new Vector2(0.05f, 0.24f);
        [Range(20f, 120f)]
        public float 吃果实到达距离 = 52f;
        [Range(0f, 1f)]
        public float 兴趣点移动概率 = 0.32f;

        [Header("群体避让")]
        [Range(24f, 120f)]
        public float 避让作用半径 = 68f;
        [Range(0.4f, 4f)]
        public float 避让最大偏移 = 2f;

        [Header("品质描边")]
        public bool 使用品质描边 = true;

        [Header("UI引用")]
        public Image 动物图标;
        public TextMeshProUGUI 品质文本;
        public GameObject 幼体标记;
        public ParticleSystem 成长特效;

        [Header("状态表情")]
        public GameObject 心情特效容器;

        /// <summary>
        /// Static, so one value is shared by every animal: a left press on any animal sets it and a
        /// left release on any animal clears it; while it is set, the pointer entering another
        /// animal triggers light petting.
        /// </summary>
        private static bool _正在滑动交互 = false;
        private 动物存档 _动物数据;
        private 养殖管理器 _管理器;
        private RectTransform _rectTransform;
        private Animator _立绘动画器;
        /// <summary>
        /// Taken from the icon in 缓存立绘动画器; facing and the petting pulse both derive from its
        /// absolute x so flips never change size.
        /// </summary>
        private Vector3 _立绘基础缩放 = Vector3.one;
        private Coroutine _状态机协程;
        private Image _根节点背景图;
        /// <summary>
        /// While false, the state machine stays idle and yields every frame, and an active 移动到目标
        /// loop ends and snaps to its target.
        /// </summary>
        private bool _允许漫游 = true;
        /// <summary>
        /// Set to 0.9..1.16 in 初始化; move durations are divided by max(0.65, this), so a 1.1 animal
        /// finishes a 1.2 s move in about 1.09 s.
        /// </summary>
        private float _个体速度倍率 = 1f;
        private System.Random _随机;
        private 动物行为状态 _当前状态 = 动物行为状态.闲置;
        /// <summary>
        /// Forces the first 切换状态 to fire its trigger even though _当前状态 already starts as 闲置.
        /// </summary>
        private bool _已进入状态 = false;
        private static Sprite _默认UI占位图标;
        private static TMP_FontAsset _反馈字体;
        /// <summary>
        /// Set when 启动行为协程 runs while the component is inactive, and by OnDisable when it stops a
        /// running loop; OnEnable checks these to restart.
        /// </summary>
        private bool _待启动协程 = false;
        private bool _待刷新品质描边 = false;

        private static string L(string key, string fallback) => 家园本地化.取(key, fallback);

        private void Awake()
        {
            // Binding in Awake lets references exist before 初始化, which binds again anyway.
            _rectTransform = GetComponent<RectTransform>();
            自动绑定默认引用();
        }

        private void OnEnable()
        {
            // Restarts only when a start was deferred or interrupted, and only once 初始化 has
            // supplied both the data and the manager.
            if (_待启动协程 || _待刷新品质描边)
            {
                if (_动物数据 != null && _管理器 != null)
                {
                    启动行为协程();
                }
            }
        }

        private void OnDisable()
        {
            if (_状态机协程 != null)
            {
                StopCoroutine(_状态机协程);
                _状态机协程 = null;
                // Marks a restart as pending so OnEnable begins a fresh loop, including its
                // initial random delay.
                _待启动协程 = true;
            }
            // Removes any live hearts and emoticon so none remain if the node is enabled again.
            清理运行时表情();
        }

        private void LateUpdate()
        {
            // Runs every frame after Update, so a position moved by any code is pulled back inside
            // the manager's range and the corrected value is written into the save data.
            强制约束在行动范围内();
            if (家园管理器.可播放家园视觉表现())
            {
                更新表情状态();
            }
        }

        private void 更新表情状态()
        {
            if (_动物数据 == null || _管理器 == null || 心情特效容器 == null)
            {
                return;
            }

            // The gate uses 家园工具's timestamp, not Unity time; petting pushes it 2 s ahead so an
            // emoticon does not appear on top of a petting heart.
            double 当前时间 = 家园工具.当前时间戳();
            if (当前时间 < _下次表情检定时间)
            {
                return;
            }

            // 很低频的表情检查 (3-8秒检查一次，降低补口中的性能开销)
            _下次表情检定时间 = 当前时间 + 随机值(3f, 8f);

            // The timer has already been advanced, so while an emoticon is still playing the next
            // check waits a further 3–8 s.
            if (_当前表情实例 != null)
            {
                return; // 仍有表情在表演中
            }

            // Checked in priority order: hunger under 30 wins, then mood under 40, then a 40%
            // chance of the happy face only when mood ≥ 90 and hunger ≥ 80. With hunger 25 and
            // mood 95 the result is the first face.
            string 表情文本 = null;
            if (_动物数据.饥饿值 < 30)
            {
                表情文本 = "T_T";
            }
            else if (_动物数据.心情值 < 40)
            {
                表情文本 = "-_-";
            }
            else if (_动物数据.心情值 >= 90 && _动物数据.饥饿值 >= 80 && 随机值01() < 0.4f)
            {
                表情文本 = "^_^";
            }

            if (表情文本 != null)
            {
                StartCoroutine(播放表情动画(表情文本));
            }
        }

        /// <summary>
        /// Pops from scale 0 to 1.2 over 0.2 s, snaps to 1, holds 1.5 s, then rises 20 units while
        /// fading over 0.5 s and destroys itself; it runs on scaled time, so it stalls while time
        /// scale is zero.
        /// </summary>
        private IEnumerator 播放表情动画(string emojiText)
        {
            if (!家园管理器.可播放家园视觉表现() || 心情特效容器 == null) yield break;

            // Stored in a field so 更新表情状态 skips while it lives and 清理运行时表情 can destroy it
            // mid-animation.
            _当前表情实例 = new GameObject("表情文字");
            _当前表情实例.transform.SetParent(心情特效容器.transform, false);
            
            RectTransform rt = _当前表情实例.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(128, 44);
            rt.anchoredPosition = Vector2.zero;

            TextMeshProUGUI text = _当前表情实例.AddComponent<TextMeshProUGUI>();
            text.text = emojiText;
            TMP_FontAsset 反馈字体 = 获取反馈字体();
            if (反馈字体 != null)
            {
                text.font = 反馈字体;
            }
            text.fontSize = 24;
            text.alignment = TextAlignmentOptions.Center;
            text.raycastTarget = false;
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;

            // 樱花系文字配色
            text.color = new Color32(255, 240, 247, 255);   // 白粉填充
            text.outlineWidth = 0.2f;
            text.outlineColor = new Color32(255, 142, 188, 255); // 粉紫描边

            // 弹出动效
            float t = 0f;
            while (t < 0.2f)
            {
                t += Time.deltaTime;
                rt.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * 1.2f, t / 0.2f);
                yield return null;
            }
            rt.localScale = Vector3.one;

            // 停留温和表现 1.5s
            yield return new WaitForSeconds(1.5f);

            // 消散淡出
            t = 0f;
            Vector2 startPos = rt.anchoredPosition;
            while (t < 0.5f)
            {
                t += Time.deltaTime;
                float ratio = t / 0.5f;
                rt.anchoredPosition = startPos + Vector2.up * (20f * ratio);
                Color c = text.color;
                c.a = 1f - ratio;
                text.color = c;
                yield return null;
            }

            // Null if the cleanup already destroyed it during the animation.
            if (_当前表情实例 != null)
            {
                Destroy(_当前表情实例);
                _当前表情实例 = null;
            }
        }

        private void OnDestroy()
        {
            // Stops the state machine, hearts, scale pulses and emoticon coroutines together
            // before the runtime objects are removed.
            StopAllCoroutines();
            _状态机协程 = null;
            _抚摸反馈协程 = null;
            清理运行时表情();
        }

        /// <summary>
        /// 自动从子节点中寻找绑定 UI 组件 (不需要在 Prefab 上手动拖拽绑定)
        /// </summary>
        public void 自动绑定默认引用()
        {
            // Each reference is looked up only when still null, so values assigned in the
            // inspector are kept and repeated calls change nothing already bound.
            if (_根节点背景图 == null)
            {
                _根节点背景图 = GetComponent<Image>();
            }

            if (动物图标 == null)
            {
                // The icon is the first child's Image; the child named 立绘 is used only when that
                // child has no Image.
                Transform iconTrans = transform.childCount > 0 ? transform.GetChild(0) : null;
                动物图标 = iconTrans != null ? iconTrans.GetComponent<Image>() : null;

                if (动物图标 == null)
                {
                    动物图标 = transform.Find("立绘")?.GetComponent<Image>();
                }
            }

            if (品质文本 == null)
            {
                品质文本 = transform.Find("品质")?.GetComponent<TextMeshProUGUI>();
            }

            if (幼体标记 == null)
            {
                Transform markTrans = transform.Find("幼体标记");
                if (markTrans != null)
                {
                    幼体标记 = markTrans.gameObject;
                }
            }

            if (心情特效容器 == null)
            {
                Transform effectTrans = transform.Find("心情特效容器");
                if (effectTrans != null)
                {
                    心情特效容器 = effectTrans.gameObject;
                }
                else
                {
                    // When no container exists one is created, anchored at the node's top centre
                    // and raised 20 units, so emoticons and hearts always have a parent.
                    心情特效容器 = new GameObject("心情特效容器");
                    心情特效容器.transform.SetParent(transform, false);
                    RectTransform rt = 心情特效容器.AddComponent<RectTransform>();
                    rt.anchorMin = new Vector2(0.5f, 1f);
                    rt.anchorMax = new Vector2(0.5f, 1f);
                    rt.anchoredPosition = new Vector2(0, 20f);
                }
            }

            // Re-cached after binding because the animator and base scale both come from whichever
            // icon was found.
            缓存立绘动画器();
            刷新悬浮UI显示();
        }

        public void 初始化(动物存档 数据, 养殖管理器 管理器)
        {
            _动物数据 = 数据;
            _管理器 = 管理器;
            // The seed mixes the ID hash, or the instance ID when there is no ID, with the tick
            // count, so each animal and each run gets a different sequence.
            _随机 = new System.Random((数据?.唯一ID?.GetHashCode() ?? GetInstanceID()) ^ System.Environment.TickCount);
            自动绑定默认引用();
            刷新显示();
            _个体速度倍率 = 随机值(0.9f, 1.16f);
            _管理器?.标记动物层级已脏();
            // Called last so the loop starts with data, references, display and speed already set.
            启动行为协程();
        }

        private void 启动行为协程()
        {
            // An inactive component cannot start coroutines, so the start is deferred to OnEnable.
            if (!isActiveAndEnabled)
            {
                _待启动协程 = true;
                _待刷新品质描边 = true;
                return;
            }

            _待启动协程 = false;
            _待刷新品质描边 = false;

            if (_状态机协程 != null)
            {
                // Stops any previous loop so calling 初始化 again never leaves two loops moving the
                // same animal.
                StopCoroutine(_状态机协程);
            }
            _状态机协程 = StartCoroutine(状态机协程());
            // The quality outline is applied one frame after the loop starts.
            StartCoroutine(延迟刷新品质描边());
        }

        private IEnumerator 延迟刷新品质描边()
        {
            yield return null;
            刷新品质描边();
        }

        private void 刷新显示()
        {
            if (_动物数据 == null || _管理器 == null) return;

            动物配置 cfg = _管理器.获取动物配置(_动物数据.类型);

            // The sprite is set only when no animator controller drives the icon: adults use the
            // adult sprite, everything else (including adults without one) uses the juvenile
            // sprite, and the placeholder is used only when the icon has no sprite at all.
            if (_立绘动画器 == null || _立绘动画器.runtimeAnimatorController == null)
            {
                if (动物图标 != null)
                {
                    if (cfg != null && _动物数据.阶段 == 动物阶段.成年 && cfg.成年体图标 != null)
                    {
                        动物图标.sprite = cfg.成年体图标;
                    }
                    else if (cfg != null && cfg.幼体图标 != null)
                    {
                        动物图标.sprite = cfg.幼体图标;
                    }
                    else if (动物图标.sprite == null)
                    {
                        动物图标.sprite = 获取默认UI占位图标();
                    }
                }
            }

            // 阶段标记
            if (幼体标记 != null)
            {
                幼体标记.SetActive(_动物数据.阶段 == 动物阶段.幼体);
            }

            // 品质文本
            if (品质文本 != null)
            {
                品质文本.text = string.Format("{0} {1}", 家园本地化.取("词_品质", "品质"), _动物数据.品质);
            }

            // This deactivates the quality text and juvenile marker again, so the values set above
            // remain hidden.
            刷新悬浮UI显示();
        }

        private Sprite 获取默认UI占位图标()
        {
            // Cached in a static field and shared by every animal after the first lookup.
            if (_默认UI占位图标 == null)
            {
                _默认UI占位图标 = Resources.GetBuiltinResource<Sprite>("UI/Skin/UISprite.psd");
            }

            return _默认UI占位图标;
        }

        private TMP_FontAsset 获取反馈字体()
        {
            if (_反馈字体 != null)
            {
                return _反馈字体;
            }

            // Searches every loaded TMP font asset for the first name, and only then for the
            // second; a match is cached statically, while a miss returns null and searches again
            // on the next call, leaving callers on TMP's default font.
            TMP_FontAsset[] 字体资源 = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            for (int i = 0; i < 字体资源.Length; i++)
            {
                TMP_FontAsset 字体 = 字体资源[i];
                if (字体 == null)
                {
                    continue;
                }

                if (字体.name == "heiti mb")
                {
                    _反馈字体 = 字体;
                    return _反馈字体;
                }
            }

            for (int i = 0; i < 字体资源.Length; i++)
            {
                TMP_FontAsset 字体 = 字体资源[i];
                if (字体 == null)
                {
                    continue;
                }

                if (字体.name == "heiti")
                {
                    _反馈字体 = 字体;
                    break;
                }
            }

            return _反馈字体;
        }

        private void 缓存立绘动画器()
        {
            _立绘动画器 = null;
            if (动物图标 != null)
            {
                _立绘动画器 = 动物图标.GetComponent<Animator>();
                // Recorded even without an animator, since facing and petting scale depend on it.
                _立绘基础缩放 = 动物图标.transform.localScale;
            }
        }

        private void 刷新悬浮UI显示()
        {
            // 1. 根节点是像素探测容器，绝不能被染色；透明背景图直接隐藏
            if (_根节点背景图 != null && _根节点背景图 != 动物图标)
            {
                Color c = _根节点背景图.color;
                if (c.a != 0f)
                {
                    c.a = 0f;
                    _根节点背景图.color = c;
                }
            }

            // 2. 默认隐藏文本和标记
            if (品质文本 != null) 品质文本.gameObject.SetActive(false);
            if (幼体标记 != null) 幼体标记.SetActive(false);
        }

        private void 刷新品质描边()
        {
            // Removes every Outline and Shadow on the icon, then swaps its material for the one
            // 家园管理器 returns for this quality.
            if (_动物数据 == null || 动物图标 == null || !使用品质描边) return;

            Outline existingOutline = 动物图标.GetComponent<Outline>();
            // DestroyImmediate removes the components at once instead of at the end of the frame,
            // before the material is assigned.
            if (existingOutline != null) DestroyImmediate(existingOutline);

            Shadow[] 旧阴影 = 动物图标.GetComponents<Shadow>();
            if (旧阴影 != null && 旧阴影.Length > 0)
            {
                for (int i = 0; i < 旧阴影.Length; i++)
                {
                    if (旧阴影[i] != null) DestroyImmediate(旧阴影[i]);
                }
            }

            // Quality is clamped, so 9 asks for material 7 and 0 asks for material 1; a missing
            // material logs a warning and restores the default.
            int 品质 = Mathf.Clamp(_动物数据.品质, 1, 7);
            Material 等级材质 = null;
            
            家园管理器 实例 = 家园管理器.Instance;
            if (实例 != null)
            {
                等级材质 = 实例.获取家园等级材质(品质);
            }

            if (等级材质 != null)
            {
                动物图标.material = 等级材质;
            }
            else
            {
                Debug.LogWarning($"[动物描边] 找不到品质{品质}的材质，使用默认");
                动物图标.material = null;
            }
        }

        private Color 获取品质颜色(int 品质)
        {
            // Maps quality 1..7 to an opaque colour; any other value gives white.
            switch (品质)
            {
                case 1: return new Color(1f, 1f, 1f, 1f);        // 白 - 不透明
                case 2: return new Color(0.3f, 1f, 0.3f, 1f);    // 绿 - 不透明
                case 3: return new Color(0.3f, 0.6f, 1f, 1f);    // 蓝 - 不透明
                case 4: return new Color(0.8f, 0.3f, 1f, 1f);    // 紫 - 不透明
                case 5: return new Color(1f, 0.6f, 0f, 1f);      // 橙 - 不透明
                case 6: return new Color(1f, 0.2f, 0.2f, 1f);    // 红 - 不透明
                case 7: return new Color(1f, 0.85f, 0f, 1f);     // 黄金 - 不透明
                default: return new Color(1f, 1f, 1f, 1f);       // 默认白 - 不透明
            }
        }

        // === 点击交互 ===
        public void OnPointerDown(PointerEventData eventData)
        {
            // A null event counts as a left press.
            if (eventData == null || eventData.button == PointerEventData.InputButton.Left)
            {
                _正在滑动交互 = true;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData == null || eventData.button == PointerEventData.InputButton.Left)
            {
                _正在滑动交互 = false;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Light petting is sent only while some animal is held down and the pointer sweeps
            // onto this one.
            if (_正在滑动交互 && _动物数据 != null)
            {
                _管理器?.抚摸动物(_动物数据.唯一ID, false);
                触发抚摸反馈(false);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_动物数据 == null) return;

            // A left click sends strong petting; a right click asks the manager to open this
            // animal's attribute panel.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _管理器?.抚摸动物(_动物数据.唯一ID, true);
                触发抚摸反馈(true);
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                _管理器?.打开动物属性框(_动物数据.唯一ID);
            }
        }

        private void 触发抚摸反馈(bool 强反馈)
        {
            if (!家园管理器.可播放家园视觉表现() || 心情特效容器 == null) return;

            // Unscaled time keeps the throttle working when the game is paused; the gap after this
            // call is 0.08 s for strong feedback and 0.18 s for light.
            float 当前时间 = Time.unscaledTime;
            float 最小间隔 = 强反馈 ? 0.08f : 0.18f;
            if (当前时间 < _下次抚摸反馈时间)
            {
                return;
            }

            _下次抚摸反馈时间 = 当前时间 + 最小间隔;
            _下次表情检定时间 = 家园工具.当前时间戳() + 2.0;

            // Only one heart plays at a time: the previous heart coroutine is stopped and its
            // objects destroyed before a new one starts.
            if (_抚摸反馈协程 != null)
            {
                StopCoroutine(_抚摸反馈协程);
                _抚摸反馈协程 = null;
            }

            清理抚摸反馈实例();
            _抚摸反馈协程 = StartCoroutine(播放抚摸反馈(强反馈));
        }

        private IEnumerator 播放抚摸反馈(bool 强反馈)
        {
            if (动物图标 != null)
            {
                // The scale pulse runs alongside the heart and is not awaited; strong feedback
                // peaks at 1.12 over 0.22 s, light at 1.08 over 0.16 s.
                StartCoroutine(播放抚摸缩放动画(强反馈 ? 1.12f : 1.08f, 强反馈 ? 0.22f : 0.16f));
            }

            yield return 播放单个爱心(0, 1, 强反馈);
            _抚摸反馈协程 = null;
        }

        private IEnumerator 播放抚摸缩放动画(float 峰值缩放, float 时长)
        {
            if (动物图标 == null) yield break;

            Transform 目标 = 动物图标.transform;
            Vector3 起始缩放 = _立绘基础缩放;
            // Keeps the icon's current facing sign while using the base magnitude, so a pulse
            // never flips the animal.
            起始缩放.x = Mathf.Sign(目标.localScale.x) * Mathf.Abs(_立绘基础缩放.x);
            float 已过时间 = 0f;
            while (已过时间 < 1f)
            {
                已过时间 += Time.unscaledDeltaTime / Mathf.Max(0.01f, 时长);
                float 曲线 = Mathf.Sin(Mathf.Clamp01(已过时间) * Mathf.PI);
                Vector3 当前缩放 = 起始缩放;
                // A sine curve rises from 1 to the peak and back over the duration; y reaches only
                // 90% of the curve, so a 1.12 peak stretches y to about 1.108.
                当前缩放.x = Mathf.Sign(起始缩放.x) * Mathf.Abs(起始缩放.x) * Mathf.Lerp(1f, 峰值缩放, 曲线);
                当前缩放.y = 起始缩放.y * Mathf.Lerp(1f, 峰值缩放, 曲线 * 0.9f);
                当前缩放.z = 起始缩放.z;
                目标.localScale = 当前缩放;
                yield return null;
            }

            目标.localScale = 起始缩放;
        }

        private IEnumerator 播放单个爱心(int 索引, int 总数, bool 强反馈)
        {
            if (心情特效容器 == null) yield break;

            GameObject go = new GameObject($"抚摸爱心_{索引}");
            // Registered before setup so 清理抚摸反馈实例 can destroy it if the heart is interrupted.
            _抚摸反馈实例.Add(go);
            go.transform.SetParent(心情特效容器.transform, false);

            RectTransform rt = go.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(188, 56);
            // With several hearts they spread from -20 to 20: index 0 of 3 gives -20, so its start
            // x is -7; a single heart sits at 0.
            float 横向偏移 = 总数 <= 1 ? 0f : Mathf.Lerp(-20f, 20f, (float)索引 / (总数 - 1));
            float 起始高度 = 强反馈 ? 12f : 8f;
            rt.anchoredPosition = new Vector2(横向偏移 * 0.35f, 起始高度 + 索引 * 4f);
            rt.localScale = Vector3.zero;

            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            text.text = "(^_^)";
            text.fontSize = 强反馈 ? 24 : 22;
            text.alignment = TextAlignmentOptions.Center;
            text.raycastTarget = false;
            TMP_FontAsset 反馈字体 = 获取反馈字体();
            if (反馈字体 != null)
            {
                text.font = 反馈字体;
            }
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.enableVertexGradient = true;
            text.colorGradient = new VertexGradient(
                new Color32(255, 244, 250, 255),
                new Color32(255, 214, 234, 255),
                new Color32(255, 123, 179, 255),
                new Color32(255, 163, 199, 255));
            text.outlineWidth = 0.3f;
            text.outlineColor = new Color32(255, 255, 255, 255);
            text.faceColor = new Color32(255, 155, 198, 255);

            Shadow 阴影 = go.AddComponent<Shadow>();
            阴影.effectColor = new Color(1f, 0.78f, 0.9f, 0.72f);
            阴影.effectDistance = new Vector2(0, -3f);

            Vector2 起点 = rt.anchoredPosition;
            // Rises 72 units for strong feedback and 56 for light, with cubic ease-out and a sine
            // sway of 10 or 6 units on top.
            Vector2 终点 = 起点 + new Vector2(横向偏移, 强反馈 ? 72f : 56f);
            float 横向摆动幅度 = 强反馈 ? 10f : 6f;
            float 时长 = 强反馈 ? 0.78f : 0.62f;
            float 旋转幅度 = 强反馈 ? 14f : 9f;
            float 已过时间 = 0f;

            while (已过时间 < 1f)
            {
                已过时间 += Time.unscaledDeltaTime / Mathf.Max(0.01f, 时长);
                float t = Mathf.Clamp01(已过时间);
                float 缓出 = 1f - Mathf.Pow(1f - t, 3f);
                float 摆动 = Mathf.Sin(t * Mathf.PI * 1.15f + 索引 * 0.55f) * 横向摆动幅度;
                rt.anchoredPosition = Vector2.LerpUnclamped(起点, 终点, 缓出) + new Vector2(摆动, 0f);
                rt.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0f, 索引 % 2 == 0 ? -旋转幅度 : 旋转幅度, t));

                // Smoothstep to 1.15 over the first 22% of time, then a linear fall to 0.92: t =
                // 0.11 gives 0.575 and t = 0.61 gives 1.035.
                float 缩放 = t < 0.22f ? Mathf.SmoothStep(0f, 1.15f, t / 0.22f) : Mathf.Lerp(1.15f, 0.92f, (t - 0.22f) / 0.78f);
                rt.localScale = Vector3.one * 缩放;

                float 透明 = 1f;

                UnityEngine.Color32 faceColor = text.faceColor;
                faceColor.a = (byte)Mathf.RoundToInt(透明 * 255f);
                text.faceColor = faceColor;

                UnityEngine.Color32 outlineColor = text.outlineColor;
                outlineColor.a = (byte)Mathf.RoundToInt(透明 * 255f);
                text.outlineColor = outlineColor;

                UnityEngine.Color shadow = 阴影.effectColor;
                shadow.a = 透明 * 0.75f;
                阴影.effectColor = shadow;
                yield return null;
            }

            // Removed from the list before destroying; if cleanup already destroyed it, Unity's
            // null check skips the Destroy.
            _抚摸反馈实例.Remove(go);
            if (go != null)
            {
                Destroy(go);
            }
        }

        private void 清理运行时表情()
        {
            if (_抚摸反馈协程 != null)
            {
                StopCoroutine(_抚摸反馈协程);
                _抚摸反馈协程 = null;
            }

            清理抚摸反馈实例();

            if (_当前表情实例 != null)
            {
                Destroy(_当前表情实例);
                _当前表情实例 = null;
            }
        }

        private void 清理抚摸反馈实例()
        {
            // Destroys each tracked heart and then clears the list, so a later cleanup never
            // touches stale entries.
            for (int i = _抚摸反馈实例.Count - 1; i >= 0; i--)
            {
                GameObject 实例 = _抚摸反馈实例[i];
                if (实例 != null)
                {
                    Destroy(实例);
                }
            }
            _抚摸反馈实例.Clear();
        }

        // === 动画状态 ===
        private IEnumerator 状态机协程()
        {
            // With the random machine off, the animal enters idle once and the loop ends.
            if (!启用随机状态机)
            {
                切换状态(动物行为状态.闲置);
                yield break;
            }

            // The random initial delay keeps animals that start together from switching in step.
            yield return new WaitForSeconds(随机值(0.1f, 2.6f));
            切换状态(动物行为状态.闲置);

            while (true)
            {
                if (!_允许漫游)
                {
                    切换状态(动物行为状态.闲置);
                    yield return null;
                    continue;
                }

                养殖管理器.投喂目标 食物目标;

                // Each pass tries options in order: reach and eat a reserved fruit, eat from the
                // feed store in place, then roll a random state.
                if (尝试获取觅食目标(out 食物目标))
                {
                    切换状态(动物行为状态.移动);
                    float 觅食移动时间 = 随机值(0.85f, 1.7f) / Mathf.Max(0.65f, _个体速度倍率);
                    yield return 移动到目标(食物目标.位置, 觅食移动时间);
                    Vector2 到达位置 = 获取当前位置();
                    // After arrival the manager decides whether the fruit is within reach; if
                    // eating fails, the reservation held under this animal's ID is released.
                    if (!(_管理器?.尝试让动物吃掉果实(_动物数据.唯一ID, 食物目标.唯一ID, 到达位置, 吃果实到达距离) ?? false))
                    {
                        _管理器?.释放投喂目标预约(食物目标.唯一ID, _动物数据.唯一ID);
                    }
                    保存当前位置();
                    yield return new WaitForSeconds(随机值(0.18f, 0.72f));
                    continue;
                }

                if (尝试从饲料仓库喂食())
                {
                    yield return new WaitForSeconds(随机值(0.3f, 0.9f));
                    continue;
                }
                
                // 饥饿驱动逻辑：饥饿值越高，越倾向于静止睡觉；饥饿值低时频繁走动寻食
                float 饥饿比例 = Mathf.Clamp01((_动物数据?.饥饿值 ?? 100f) / 100f);
                
                // 计算动态概率系数
                float 睡觉概率 = Mathf.Lerp(0.05f, 默认睡觉概率, 饥饿比例);
                // A single roll is compared against cumulative thresholds: at hunger 100, sleep
                // 0.2, move 0.35 and idle 0.45; at hunger 0, sleep 0.05, move 0.55 and idle 0.40.
                // Missing data counts as 100.
                float 移动概率 = Mathf.Lerp(0.55f, 0.35f, 饥饿比例);

                float 随机值Val = 随机值01();

                if (随机值Val < 睡觉概率)
                {
                    切换状态(动物行为状态.睡觉);
                    yield return new WaitForSeconds(随机范围(睡觉时长范围));
                }
                else if (随机值Val < 睡觉概率 + 移动概率)
                {
                    切换状态(动物行为状态.移动);
                    // The point-of-interest chance is rolled separately from the state roll, using
                    // the same generator.
                    Vector2 目标点 = 随机值01() < 兴趣点移动概率 ? 获取兴趣点目标() : 获取随机漫游目标();
                    float 移动时间 = 随机范围(移动时长范围) / Mathf.Max(0.65f, _个体速度倍率);
                    yield return 移动到目标(目标点, 移动时间);
                    保存当前位置();
                    yield return new WaitForSeconds(随机范围(移动停顿范围));
                }
                else
                {
                    切换状态(动物行为状态.闲置);
                    yield return new WaitForSeconds(随机范围(闲置时长范围));
                }
            }
        }

        private void 切换状态(动物行为状态 新状态)
        {
            // Repeating the current state does nothing, so the same trigger is not fired again on
            // every idle pass.
            if (_已进入状态 && _当前状态 == 新状态) return;
            _当前状态 = 新状态;
            _已进入状态 = true;

            switch (新状态)
            {
                case 动物行为状态.闲置:
                    触发动画(闲置触发器);
                    break;
                case 动物行为状态.移动:
                    触发动画(移动触发器);
                    break;
                case 动物行为状态.睡觉:
                    触发动画(睡觉触发器);
                    break;
            }
        }

        private void 触发动画(string triggerName)
        {
            if (string.IsNullOrEmpty(triggerName) || _立绘动画器 == null) return;
            // All three triggers are cleared first so one left queued by an earlier call cannot
            // fire after the new one.
            _立绘动画器.ResetTrigger(闲置触发器);
            _立绘动画器.ResetTrigger(移动触发器);
            _立绘动画器.ResetTrigger(睡觉触发器);
            _立绘动画器.SetTrigger(triggerName);
        }

        private float 随机范围(Vector2 range)
        {
            float min = Mathf.Min(range.x, range.y);
            float max = Mathf.Max(range.x, range.y);
            return 随机值(min, max);
        }

        private float 随机值(float min, float max)
        {
            if (_随机 == null)
            {
                _随机 = new System.Random(GetInstanceID() ^ System.Environment.TickCount);
            }
            // An empty or reversed range returns min instead of a negative span.
            if (max <= min) return min;
            return min + (float)_随机.NextDouble() * (max - min);
        }

        private float 随机值01()
        {
            if (_随机 == null)
            {
                _随机 = new System.Random(GetInstanceID() ^ System.Environment.TickCount);
            }
            return (float)_随机.NextDouble();
        }

        // === 行为 ===
        private IEnumerator 移动到目标(Vector2 目标点, float 移动时间)
        {
            // Moves along a quadratic Bezier with smoothstep timing, adding avoidance and clamping
            // each frame; it runs on scaled time and ends by snapping to the clamped target.
            float 已移动时间 = 0;
            Vector2 起点 = 获取当前位置();
            目标点 = 限制在边界内(目标点);
            设置朝向(目标点.x < 起点.x);

            Vector2 中点 = 生成弯曲中点(起点, 目标点);
            Vector2 上一帧位置 = 起点;

            while (已移动时间 < 移动时间 && _允许漫游)
            {
                已移动时间 += Time.deltaTime;
                float 线性进度 = Mathf.Clamp01(已移动时间 / Mathf.Max(0.01f, 移动时间));
                // Smoothstep 3t² − 2t³ eases both ends: t = 0.25 gives about 0.156 and t = 0.5
                // gives 0.5.
                float 平滑进度 = 线性进度 * 线性进度 * (3f - 2f * 线性进度);
                Vector2 当前位置 = 二次贝塞尔(起点, 中点, 目标点, 平滑进度);

                if (_管理器 != null && _动物数据 != null)
                {
                    Vector2 避让偏移 = _管理器.计算动物局部避让偏移(_动物数据.唯一ID, 当前位置, 避让作用半径, 避让最大偏移);
                    当前位置 += 避让偏移;
                }
                当前位置 = 限制在边界内(当前位置);

                Vector2 本帧方向 = 当前位置 - 上一帧位置;
                // The square of 0.02, so facing changes only when the animal moves more than 0.02
                // units in a frame, which stops flicker when it is nearly still.
                if (本帧方向.sqrMagnitude > 0.0004f)
                {
                    设置朝向(本帧方向.x < 0f);
                }
                上一帧位置 = 当前位置;

                if (_rectTransform != null)
                {
                    _rectTransform.anchoredPosition = 当前位置;
                }
                else
                {
                    transform.localPosition = 当前位置;
                }

                // Position changed, so the manager is told the animal's layer order may need
                // refreshing.
                _管理器?.标记动物层级已脏();
                yield return null;
            }

            if (_rectTransform != null)
            {
                // The final position is the clamped target without any avoidance offset.
                _rectTransform.anchoredPosition = 目标点;
            }
            else
            {
                transform.localPosition = 目标点;
            }
            _管理器?.标记动物层级已脏();
        }

        private void 设置朝向(bool 朝左)
        {
            if (动物图标 == null) return;
            // Flips only the sign of x and restores y and z to the base scale.
            float 绝对宽度 = Mathf.Abs(_立绘基础缩放.x);
            Vector3 缩放 = _立绘基础缩放;
            缩放.x = 朝左 ? -绝对宽度 : 绝对宽度;
            动物图标.transform.localScale = 缩放;
        }

        private bool 尝试获取觅食目标(out 养殖管理器.投喂目标 目标)
        {
            目标 = default;
            if (_动物数据 == null || _管理器 == null) return false;
            if (!_管理器.动物需要觅食(_动物数据)) return false;
            return _管理器.尝试获取最近投喂果实(获取当前位置(), out 目标, _动物数据.唯一ID);
        }

        /// <summary>
        /// Eats on the spot from a manager-chosen fruit type, with no movement.
        /// </summary>
        private bool 尝试从饲料仓库喂食()
        {
            if (_动物数据 == null || _管理器 == null) return false;
            if (!_管理器.动物需要觅食(_动物数据)) return false;
            果实类型 类型;
            if (!_管理器.尝试获取自动喂食果实(out 类型)) return false;
            Vector2 当前位置 = 获取当前位置();
            return _管理器.尝试让动物吃掉果实(_动物数据.唯一ID, 类型, 当前位置);
        }

        private Vector2 获取当前位置()
        {
            if (_rectTransform != null)
            {
                return _rectTransform.anchoredPosition;
            }
            return transform.localPosition;
        }

        private Vector2 获取随机漫游目标()
        {
            Vector2 当前位置 = _rectTransform != null ? _rectTransform.anchoredPosition : (Vector2)transform.localPosition;
            // Without a manager the animal stays where it is.
            float 最小半径 = Mathf.Max(20f, Mathf.Min(漫游半径范围.x, 漫游半径范围.y));
            float 最大半径 = Mathf.Max(最小半径 + 5f, Mathf.Max(漫游半径范围.x, 漫游半径范围.y));

            if (_管理器 == null)
            {
                return 当前位置;
            }

            return _管理器.获取自然漫游目标(_动物数据?.唯一ID, 当前位置, 最小半径, 最大半径);
        }

        private Vector2 获取兴趣点目标()
        {
            Vector2 当前位置 = _rectTransform != null ? _rectTransform.anchoredPosition : (Vector2)transform.localPosition;
            if (_管理器 == null) return 当前位置;

            // The point-of-interest search radius is at least 80, and otherwise the larger wander
            // radius.
            float 兴趣点半径 = Mathf.Max(80f, Mathf.Max(漫游半径范围.x, 漫游半径范围.y));
            return _管理器.获取兴趣点目标(_动物数据?.唯一ID, 当前位置, 兴趣点半径);
        }

        private Vector2 生成弯曲中点(Vector2 起点, Vector2 目标点)
        {
            Vector2 直线中点 = (起点 + 目标点) * 0.5f;
            Vector2 方向 = 目标点 - 起点;
            float 距离 = 方向.magnitude;
            if (距离 < 0.01f)
            {
                return 直线中点;
            }

            // The control point is moved along the perpendicular by a random signed amount in
            // ±distance×strength; a move from (0,0) to (100,0) at 0.18 puts it at (50, y) with y
            // in −18..18.
            Vector2 法线 = new Vector2(-方向.y, 方向.x).normalized;
            float 弯曲量 = 距离 * Mathf.Clamp01(路径弯曲强度);
            float 方向符号 = 随机值(-弯曲量, 弯曲量);
            Vector2 弯曲中点 = 直线中点 + 法线 * 方向符号;
            return 限制在边界内(弯曲中点);
        }

        private static Vector2 二次贝塞尔(Vector2 a, Vector2 b, Vector2 c, float t)
        {
            float u = 1f - t;
            // At t = 0.5 this gives 0.25a + 0.5b + 0.25c, so the path's widest deviation is half
            // the control-point offset: 18 gives 9.
            return u * u * a + 2f * u * t * b + t * t * c;
        }

        private Vector2 限制在边界内(Vector2 位置)
        {
            if (_管理器 == null) return 位置;
            // Uses the manager's clamp with a margin of 20.
            return _管理器.限制到行动范围内(位置, 20f);
        }

        private void 强制约束在行动范围内()
        {
            if (_管理器 == null) return;

            Vector2 当前位置 = 获取当前位置();
            Vector2 修正后位置 = 限制在边界内(当前位置);
            // A correction of 0.01 units or less is ignored to avoid writes every frame.
            if ((修正后位置 - 当前位置).sqrMagnitude <= 0.0001f)
            {
                return;
            }

            if (_rectTransform != null)
            {
                _rectTransform.anchoredPosition = 修正后位置;
            }
            else
            {
                transform.localPosition = 修正后位置;
            }
            _管理器?.标记动物层级已脏();

            // Updates the save-data fields only; unlike 保存当前位置, it does not call the manager's
            // 保存动物位置.
            if (_动物数据 != null)
            {
                _动物数据.位置X = 修正后位置.x;
                _动物数据.位置Y = 修正后位置.y;
            }
        }

        private void 保存当前位置()
        {
            if (_动物数据 != null)
            {
                Vector2 当前位置 = _rectTransform != null ? _rectTransform.anchoredPosition : (Vector2)transform.localPosition;
                _动物数据.位置X = 当前位置.x;
                _动物数据.位置Y = 当前位置.y;
                // Sends the position to the manager as well as writing it into the save data.
                _管理器?.保存动物位置(_动物数据.唯一ID, 当前位置);
            }
        }

        // === 成长动画 ===
        public void 播放成长特效()
        {
            // The display refresh runs even when visual effects are suppressed, so the sprite and
            // stage marker always follow growth.
            刷新显示();

            if (!家园管理器.可播放家园视觉表现())
            {
                return;
            }

            if (成长特效 != null)
            {
                成长特效.Play();
            }
            StartCoroutine(成长缩放动画());
        }

        private IEnumerator 成长缩放动画()
        {
            Vector3 原始缩放 = transform.localScale;
            float 时长 = 0.5f;
            float t = 0;

            while (t < 1f)
            {
                t += Time.deltaTime / 时长;
                // The root transform swells to 1.3× at mid-animation and returns over 0.5 s of
                // scaled time, then is restored exactly.
                float 缩放 = 1f + Mathf.Sin(t * Mathf.PI) * 0.3f;
                transform.localScale = 原始缩放 * 缩放;
                yield return null;
            }
            transform.localScale = 原始缩放;
        }

        /// <summary>
        /// Compared against 家园工具's double timestamp.
        /// </summary>
        private double _下次表情检定时间;
        private GameObject _当前表情实例;
        private Coroutine _抚摸反馈协程;
        /// <summary>
        /// Holds Time.unscaledTime, unlike the emoticon timer above.
        /// </summary>
        private float _下次抚摸反馈时间;
        private readonly List<GameObject> _抚摸反馈实例 = new List<GameObject>();
    }
}
