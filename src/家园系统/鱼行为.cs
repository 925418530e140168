/*
 * A clickable fish on a Unity UI canvas that wanders inside its parent rect, takes damage, carries
 * timed status effects and plays its own entrance, hit and death animations. 初始化 sets it up from a
 * 鱼类配置: health scaled by the sea quality factor, a size picked by rarity, and a glow material
 * shared per rarity. Update moves the fish, bounces it off the parent's edges and ticks status
 * timers. While 家园管理器.可播放家园视觉表现 is false it steps in 0.1 s chunks and drops the purely visual
 * motion. Clicks and deaths are forwarded to the owning 捕鱼管理器. Any effect that writes to the
 * material goes through 获取可写材质, and 释放实例材质 throws that copy away on re-init, disable and destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace 家园系统
{
    public class 鱼行为 : MonoBehaviour, IPointerClickHandler
    {
        [Header("UI引用")]
        public Image 鱼图标;
        public Image 血条填充;
        public GameObject 血条容器;

        /// <summary>
        /// Health; _最大生命 is at least 1, so the ratio in 刷新血条 never divides by zero. _当前生命 can go
        /// below zero on the killing hit.
        /// </summary>
        private int _当前生命;
        private int _最大生命;
        private RectTransform _rect;
        private Vector2 _移动方向;
        private float _换向计时;
        private float _换向间隔;
        /// <summary>
        /// Rarity size from 初始化. localScale.x carries it as +size or −size to mirror the sprite for
        /// facing, and y is always +size.
        /// </summary>
        private float _基础缩放;
        private bool _面朝右 = true;
        /// <summary>
        /// The parent RectTransform, used as the swim area. When the parent has no RectTransform
        /// this is null and no edge check runs.
        /// </summary>
        private RectTransform _边界;
        /// <summary>
        /// Per-fish copy of the shared material, owned and destroyed by this fish; null until an
        /// effect needs to write to it.
        /// </summary>
        private Material _材质;
        /// <summary>
        /// Entry from the static per-rarity cache; it is shared with other fish and is never
        /// destroyed here.
        /// </summary>
        private Material _共享材质引用;
        private 捕鱼管理器 _所属管理器;

        private float _击退时间;
        private Vector2 _击退方向;
        private float _抖动时间;
        private int _抖动次数;
        private float _摆尾相位;
        private float _摆尾速度;
        private float _加速时间;
        private float _当前速度;
        private float _目标速度;
        /// <summary>
        /// Time collected while hidden, spent as a single update step once it reaches 隐藏更新间隔秒.
        /// </summary>
        private float _隐藏更新累计;
        private const float 隐藏更新间隔秒 = 0.1f;

        private bool _被冰冻;
        private float _冰冻剩余;
        private bool _被减速;
        private float _减速比例;
        private float _减速剩余;
        private bool _被灼烧;
        private int _灼烧伤害;
        private float _灼烧剩余;
        private float _灼烧tick计时;
        private bool _被电网困住;
        private float _电网剩余;
        private bool _被中毒;
        private int _中毒伤害;
        private float _中毒剩余;
        private float _中毒tick计时;
        private GameObject _状态特效;
        /// <summary>
        /// Set by 受到伤害 on the killing hit and read by 死亡动画 to decide whether to report a DOT kill.
        /// </summary>
        private bool _DOT触发死亡;

        /// <summary>
        /// Handles kept so a new flash or highlight stops the running one before starting its own.
        /// </summary>
        private Coroutine _闪白协程句柄;
        private Coroutine _锁定高亮协程句柄;

        /// <summary>
        /// Static cache keyed by the clamped rarity index and shared by every fish. An entry Unity
        /// has destroyed compares equal to null and is rebuilt in 应用Shader材质.
        /// </summary>
        private static readonly Dictionary<int, Material> _共享FishWater材质缓存 = new Dictionary<int, Material>();
        /// <summary>
        /// Indexed by the rarity as int. Entry 0 has alpha 0 and strength 0, so the lowest rarity
        /// shows no glow.
        /// </summary>
        private static readonly Color[] 稀有度光晕色 = new Color[]
        {
            new Color(0.6f, 0.6f, 0.6f, 0f),
            new Color(0.3f, 0.5f, 1f, 1f),
            new Color(0.7f, 0.2f, 1f, 1f),
            new Color(1f, 0.85f, 0.2f, 1f),
            new Color(1f, 0.15f, 0.15f, 1f)
        };
        private static readonly float[] 稀有度光晕强度 = new float[] { 0f, 0.25f, 0.45f, 0.65f, 0.9f };

        public float 品质系数 { get; private set; } = 1f;

        public 鱼类配置 配置 { get; private set; }
        public bool 已死亡 { get; private set; }

        /// <summary>
        /// May be called again on a fish already in use, so every piece of state is reset here.
        /// Example: 生命值 10 with factor 1.5 gives 15; factor 0 rounds to 0 and Mathf.Max raises it
        /// to 1.
        /// </summary>
        public void 初始化(鱼类配置 cfg, float 海域品质系数 = 1f)
        {
            配置 = cfg;
            品质系数 = 海域品质系数;
            _所属管理器 = 获取所属管理器();

            _最大生命 = Mathf.Max(1, Mathf.RoundToInt(cfg.生命值 * 海域品质系数));
            _当前生命 = _最大生命;
            已死亡 = false;
            _DOT触发死亡 = false;

            // Stops invokes and coroutines left from an earlier run, such as a death animation
            // that would otherwise destroy the reused object, and drops any material copy before
            // the new material is set.
            CancelInvoke();
            StopAllCoroutines();
            释放实例材质();

            _rect = GetComponent<RectTransform>();
            if (_rect == null)
                _rect = gameObject.AddComponent<RectTransform>();

            if (鱼图标 == null)
                鱼图标 = GetComponent<Image>();
            if (鱼图标 == null)
                鱼图标 = gameObject.AddComponent<Image>();

            if (cfg.图标 != null)
                鱼图标.sprite = cfg.图标;
            // Sizes the rect to the sprite's pixels; the rarity scale below then multiplies that
            // size.
            鱼图标.SetNativeSize();

            应用Shader材质(cfg);

            float 基础尺寸;
            // Example: a 100-pixel sprite on a Boss shows at 360 units. Unknown rarities use the
            // 稀有 size.
            switch (cfg.稀有度)
            {
                case 鱼类稀有度枚举.普通: 基础尺寸 = 1.44f; break;
                case 鱼类稀有度枚举.稀有: 基础尺寸 = 1.8f; break;
                case 鱼类稀有度枚举.史诗: 基础尺寸 = 2.16f; break;
                case 鱼类稀有度枚举.传说: 基础尺寸 = 2.7f; break;
                case 鱼类稀有度枚举.Boss: 基础尺寸 = 3.6f; break;
                default: 基础尺寸 = 1.8f; break;
            }
            _基础缩放 = 基础尺寸;
            _rect.localScale = Vector3.one * _基础缩放;

            if (血条容器 != null)
                血条容器.SetActive(false);

            // Random tail speed and phase keep fish from wobbling in step.
            _摆尾速度 = Random.Range(4f, 7f);
            _摆尾相位 = Random.Range(0f, Mathf.PI * 2f);

            _目标速度 = cfg.速度;
            // Setting the current speed equal to the target skips the ramp-up. 随机换向 then rolls a
            // new target within ±20% and sets the facing that 入场动画 reads.
            _当前速度 = _目标速度;
            随机换向();

            _边界 = transform.parent as RectTransform;

            StartCoroutine(入场动画());
        }

        private void 应用Shader材质(鱼类配置 cfg)
        {
            // Shader.Find returns null when the shader is not available. The fish then keeps its
            // default material, and later effects fall back to tinting the Image color.
            Shader shader = Shader.Find("家园/FishWater");
            if (shader == null) return;

            // Clamped, so any rarity value above the table maps to its last entry.
            int 品质 = Mathf.Clamp((int)cfg.稀有度, 0, 稀有度光晕强度.Length - 1);

            // 同稀有度共享材质，避免每条鱼都 new Material
            if (!_共享FishWater材质缓存.TryGetValue(品质, out Material sharedMat) || sharedMat == null)
            {
                sharedMat = new Material(shader);
                sharedMat.SetFloat("_WaveSpeed", 2.0f + 品质 * 0.15f);
                sharedMat.SetFloat("_WaveAmp",   0.015f);
                sharedMat.SetFloat("_WaveFreq",  10f + 品质);
                sharedMat.SetFloat("_HitFlash",   0f);
                sharedMat.SetFloat("_Dissolve",   0f);
                sharedMat.SetFloat("_GlowIntensity", 稀有度光晕强度[品质]);
                sharedMat.SetColor("_GlowColor", 稀有度光晕色[品质]);
                sharedMat.SetFloat("_GlowSpeed", 品质 >= 3 ? 3f : 2f);
                _共享FishWater材质缓存[品质] = sharedMat;
            }

            // The fish starts on the shared material; 获取可写材质 makes a copy only when something has
            // to write a property.
            _共享材质引用 = sharedMat;
            _材质 = null;
            鱼图标.material = sharedMat;
        }

        /// <summary>
        /// Returns the per-fish copy and creates it on first use, assigning it to the Image.
        /// Returns null when there is no icon or no shared material; callers then use color tints
        /// instead.
        /// </summary>
        private Material 获取可写材质()
        {
            if (鱼图标 == null) return null;
            if (_材质 != null) return _材质;
            if (_共享材质引用 == null) return null;

            _材质 = new Material(_共享材质引用);
            鱼图标.material = _材质;
            return _材质;
        }

        private void 恢复共享材质()
        {
            if (鱼图标 != null && _共享材质引用 != null)
                鱼图标.material = _共享材质引用;
        }

        /// <summary>
        /// Destroys only the fish's own copy and puts the shared material back on the Image.
        /// </summary>
        private void 释放实例材质()
        {
            if (_材质 != null)
            {
                Object.Destroy(_材质);
                _材质 = null;
            }
            恢复共享材质();
        }

        /// <summary>
        /// Fades alpha from 0 to 1 and grows the fish from 0.3× to full scale over 0.4 s with a
        /// cubic ease-out. Example: at p = 0.5, eased = 1 − 0.5³ = 0.875.
        /// </summary>
        private IEnumerator 入场动画()
        {
            float t = 0f;
            Color c = 鱼图标.color;
            c.a = 0f;
            鱼图标.color = c;
            Vector3 目标缩放 = _rect.localScale;
            // Applies the facing sign to x, so the fish grows already facing its first swim
            // direction.
            目标缩放.x = Mathf.Abs(目标缩放.x) * (_面朝右 ? 1 : -1);
            _rect.localScale = 目标缩放 * 0.3f;

            while (t < 0.4f)
            {
                t += Time.deltaTime;
                float p = t / 0.4f;
                float eased = 1f - Mathf.Pow(1f - p, 3f);
                c.a = eased;
                鱼图标.color = c;
                _rect.localScale = Vector3.Lerp(目标缩放 * 0.3f, 目标缩放, eased);
                yield return null;
            }

            c.a = 1f;
            鱼图标.color = c;
            _rect.localScale = 目标缩放;
        }

        private void Update()
        {
            if (已死亡) return;

            bool 前台显示 = 家园管理器.可播放家园视觉表现();

            float deltaTime = Time.deltaTime;

            // 捕鱼板块隐藏（市场/打工/背包等覆盖）时将游动更新降频，仅累积 0.1s 才跑一次，
            // 既缓解 3 海域速度叠加带来的 CPU 压力，也避免位置积分的低帧率步进效应。
            if (!前台显示)
            {
                // Example: at 60 fps (about 0.0167 s per frame), six frames add up to about 0.1 s,
                // which then runs as one step with deltaTime ≈ 0.1.
                _隐藏更新累计 += deltaTime;
                if (_隐藏更新累计 < 隐藏更新间隔秒)
                    return;
                deltaTime = _隐藏更新累计;
                _隐藏更新累计 = 0f;
            }
            else
            {
                _隐藏更新累计 = 0f;
            }

            // Status timers tick before the freeze check, so frozen or netted fish still count
            // down and still take DOT damage.
            更新状态效果(deltaTime);

            // Freeze and net stop all movement, steering and edge checks for the frame.
            if (_被冰冻 || _被电网困住)
                return;
            // Example: a slow ratio of 0.4 leaves 0.6 of the target speed.
            float 速度倍率 = _被减速 ? (1f - _减速比例) : 1f;

            // 插值逼近：平滑到位，同时不会因为瞬间加速把鱼往上一弹，也不会突然停止
            _当前速度 = Mathf.Lerp(_当前速度, _目标速度 * 速度倍率, deltaTime * 3f);

            // The configured speed is scaled by 30 into canvas units per second. Example: speed 2
            // moves 60 units/s along the unit-length direction.
            float 游动距离 = _当前速度 * 30f;

            if (前台显示 && _击退时间 > 0)
            {
                _击退时间 -= deltaTime;
                // The push force falls from 200 to 0 as the remaining time goes from 0.15 s to 0.
                // Example: 0.075 s left gives 100 units/s away from the swim direction.
                float 躲避力 = Mathf.Lerp(0, 200, _击退时间 / 0.15f);
                _rect.anchoredPosition += _击退方向 * 躲避力 * deltaTime;
            }
            else if (!前台显示)
            {
                // 非前台不应保留残留击退计时；否则回到前台时可能立即补播一次瞬移式躲避
                _击退时间 = 0f;
            }

            if (前台显示 && _抖动时间 > 0)
            {
                _抖动时间 -= deltaTime;
                // The amplitude shrinks with the remaining time: 0.12 s gives 1.8 units. The sine
                // argument grows with the frame counter so the offset jitters.
                float 抖幅 = _抖动时间 * 15f;
                float offsetX = Mathf.Sin(_抖动次数 * 40f * _抖动时间) * 抖幅;
                _rect.anchoredPosition += new Vector2(offsetX, 0);
                _抖动次数++;
            }
            else if (!前台显示)
            {
                _抖动时间 = 0f;
                _抖动次数 = 0;
            }

            _rect.anchoredPosition += _移动方向 * 游动距离 * deltaTime;

            if (前台显示)
            {
                // Tail wobble of ±8°, mirrored by facing so the swing matches the flipped sprite.
                _摆尾相位 += deltaTime * _摆尾速度;
                float 摆尾角度 = Mathf.Sin(_摆尾相位) * 8f;
                Vector3 旋转 = _rect.localEulerAngles;
                旋转.z = 摆尾角度 * (_面朝右 ? 1 : -1);
                _rect.localEulerAngles = 旋转;
            }
            else
            {
                // 隐藏态同样不继续播旋转动画
                Vector3 静止旋转 = _rect.localEulerAngles;
                // Only writes the rotation when it isn't already flat, which avoids a transform
                // write on every hidden step.
                if (!Mathf.Approximately(静止旋转.z, 0f))
                {
                    静止旋转.z = 0f;
                    _rect.localEulerAngles = 静止旋转;
                }
            }

            // 碰到边界后立即升到1.5倍，让鱼迅速离开边缘
            if (_边界 != null)
            {
                Vector2 pos = _rect.anchoredPosition;
                Rect 边界 = _边界.rect;
                bool 碰边 = false;

                // A 20-unit margin on each side. Abs forces the axis to point inward whatever its
                // old sign was, and the axes are checked separately, so a corner flips both.
                if (pos.x < 边界.xMin + 20)
                {
                    _移动方向.x = Mathf.Abs(_移动方向.x);
                    碰边 = true;
                }
                if (pos.x > 边界.xMax - 20)
                {
                    _移动方向.x = -Mathf.Abs(_移动方向.x);
                    碰边 = true;
                }
                if (pos.y < 边界.yMin + 20)
                {
                    _移动方向.y = Mathf.Abs(_移动方向.y);
                    碰边 = true;
                }
                if (pos.y > 边界.yMax - 20)
                {
                    _移动方向.y = -Mathf.Abs(_移动方向.y);
                    碰边 = true;
                }

                if (碰边)
                {
                    更新朝向();
                    // The 1.5× boost then decays back toward the target through the Lerp on later
                    // frames.
                    _当前速度 = _目标速度 * 1.5f; // 瞬间拉到1.5倍
                }
            }

            _换向计时 += deltaTime;
            if (_换向计时 >= _换向间隔)
            {
                随机换向();
            }
        }

        /// <summary>
        /// Picks a random direction, squashes y to 30% and normalises again, so paths are mostly
        /// horizontal. Example: (0.6, 0.8) → (0.6, 0.24) → about (0.93, 0.37). Also rolls the next
        /// interval (2–5 s) and the target speed (±20% of config).
        /// </summary>
        private void 随机换向()
        {
            _移动方向 = Random.insideUnitCircle.normalized;
            _移动方向.y *= 0.3f;
            _移动方向 = _移动方向.normalized;
            _换向计时 = 0f;
            _换向间隔 = Random.Range(2f, 5f);
            _目标速度 = 配置 != null ? 配置.速度 * Random.Range(0.8f, 1.2f) : 1f;
            更新朝向();
        }

        /// <summary>
        /// Facing follows the sign of x; zero counts as right. A flip is animated only when visuals
        /// are playing; otherwise the scale snaps, and y is reset to the base size as well.
        /// </summary>
        private void 更新朝向()
        {
            bool 新朝向 = _移动方向.x >= 0;
            if (新朝向 != _面朝右)
            {
                _面朝右 = 新朝向;
                if (家园管理器.可播放家园视觉表现())
                {
                    StartCoroutine(平滑翻转());
                }
                else
                {
                    Vector3 s = _rect.localScale;
                    s.x = Mathf.Abs(_基础缩放) * (_面朝右 ? 1 : -1);
                    s.y = Mathf.Abs(_基础缩放);
                    _rect.localScale = s;
                }
            }
        }

        /// <summary>
        /// Lerps only x from its current value to ±size over 0.15 s, so a squash running at the
        /// same time keeps control of y.
        /// </summary>
        private IEnumerator 平滑翻转()
        {
            float t = 0f;
            float 起始X = _rect.localScale.x;
            float 目标X = Mathf.Abs(_基础缩放) * (_面朝右 ? 1 : -1);

            while (t < 0.15f)
            {
                t += Time.deltaTime;
                float p = t / 0.15f;
                Vector3 s = _rect.localScale;
                s.x = Mathf.Lerp(起始X, 目标X, p);
                _rect.localScale = s;
                yield return null;
            }
            Vector3 final = _rect.localScale;
            final.x = 目标X;
            _rect.localScale = final;
        }

        /// <summary>
        /// Caches the manager, looking first in the parents and then at the singleton. It can still
        /// return null, so every caller uses ?.
        /// </summary>
        private 捕鱼管理器 获取所属管理器()
        {
            if (_所属管理器 != null)
                return _所属管理器;

            _所属管理器 = GetComponentInParent<捕鱼管理器>();
            if (_所属管理器 == null && 捕鱼管理器.Instance != null)
                _所属管理器 = 捕鱼管理器.Instance;
            return _所属管理器;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (已死亡) return;
            // The pulse starts before the manager call, so the feedback plays whatever the manager
            // then does.
            StartCoroutine(点击脉冲反馈());
            获取所属管理器()?.点击鱼(this);
        }

        /// <summary>
        /// Over 0.18 s, x rises to 1.45× in the first 30% and returns to 1× in the rest, while y =
        /// 2 − scale squashes against it. At the peak, y is 0.55× the size.
        /// </summary>
        private IEnumerator 点击脉冲反馈()
        {
            float absScale = Mathf.Abs(_基础缩放);
            float t = 0f;
            float 持续 = 0.18f;
            float 峰值 = 1.45f;

            while (t < 持续)
            {
                t += Time.deltaTime;
                float p = t / 持续;
                // 先涨后缩：t<0.3 涨到峰值，后(0.3~1) 回到 1
                float scale = p < 0.3f
                    ? Mathf.Lerp(1f, 峰值, p / 0.3f)
                    : Mathf.Lerp(峰值, 1f, (p - 0.3f) / 0.7f);
                Vector3 s = _rect.localScale;
                s.x = absScale * scale * (_面朝右 ? 1 : -1);
                s.y = absScale * (2f - scale);
                _rect.localScale = s;
                yield return null;
            }

            Vector3 final = _rect.localScale;
            final.x = absScale * (_面朝右 ? 1 : -1);
            final.y = absScale;
            _rect.localScale = final;
        }

        /// <summary>
        /// Ignored after death. Each hit restarts the shake, knockback and squash and bursts speed
        /// to 2.5× the target; dot触发 only marks how a killing hit is reported.
        /// </summary>
        public void 受到伤害(int 伤害, bool dot触发 = false)
        {
            if (已死亡) return;
            _当前生命 -= 伤害;
            刷新血条();

            // On the first hit this creates the material copy. Without a shader material the icon
            // turns red and goes back to white after 0.1 s through Invoke.
            if (获取可写材质() != null)
            {
                if (_闪白协程句柄 != null)
                    StopCoroutine(_闪白协程句柄);
                _闪白协程句柄 = StartCoroutine(闪白协程());
            }
            else if (鱼图标 != null)
            {
                鱼图标.color = Color.red;
                CancelInvoke("恢复颜色");
                Invoke("恢复颜色", 0.1f);
            }

            _抖动时间 = 0.12f;
            _抖动次数 = 0;
            _击退时间 = 0.15f;
            // Knockback is directed opposite to the current swim direction.
            _击退方向 = -_移动方向.normalized;

            StartCoroutine(受击弹性());

            // 收到攻击后加速挣扎
            _当前速度 = _目标速度 * 2.5f;

            // 已死亡 stops Update and further damage. _DOT触发死亡 must be set before StartCoroutine,
            // because the coroutine runs to its first yield immediately and reads it there.
            if (_当前生命 <= 0)
            {
                已死亡 = true;
                // 记录死因：DOT 击杀与普通击杀区分
                _DOT触发死亡 = dot触发;
                StartCoroutine(死亡动画());
            }
        }

        /// <summary>
        /// _HitFlash drops linearly from 0.8 to 0 over 0.15 s.
        /// </summary>
        private IEnumerator 闪白协程()
        {
            Material 材质 = 获取可写材质();
            if (材质 == null)
                yield break;
            材质.SetFloat("_HitFlash", 0.8f);
            float t = 0f;
            while (t < 0.15f)
            {
                t += Time.deltaTime;
                float flash = Mathf.Lerp(0.8f, 0f, t / 0.15f);
                材质.SetFloat("_HitFlash", flash);
                yield return null;
            }
            材质.SetFloat("_HitFlash", 0f);
        }

        /// <summary>
        /// Over 0.2 s, x swells and y squashes along sin(πp). At p = 0.5, x is 1.25× and y is 0.85×
        /// the base size; both end exactly at the base size.
        /// </summary>
        private IEnumerator 受击弹性()
        {
            float t = 0f;
            float abs缩放 = Mathf.Abs(_基础缩放);
            while (t < 0.2f)
            {
                t += Time.deltaTime;
                float p = t / 0.2f;
                float 弹性 = abs缩放 * (1f + Mathf.Sin(p * Mathf.PI) * 0.25f);
                float squash = abs缩放 * (1f - Mathf.Sin(p * Mathf.PI) * 0.15f);
                Vector3 s = _rect.localScale;
                s.x = 弹性 * (_面朝右 ? 1 : -1);
                s.y = squash;
                _rect.localScale = s;
                yield return null;
            }
            Vector3 final = _rect.localScale;
            final.x = abs缩放 * (_面朝右 ? 1 : -1);
            final.y = abs缩放;
            _rect.localScale = final;
        }

        private void 恢复颜色()
        {
            if (鱼图标 != null)
                鱼图标.color = Color.white;
        }

        /// <summary>
        /// Coroutines cannot start on an inactive object, so the call is skipped then. A repeat
        /// call stops the running highlight before starting a new one.
        /// </summary>
        public void 播放锁定高亮(float 持续 = 0.12f)
        {
            if (!gameObject.activeInHierarchy)
                return;

            if (_锁定高亮协程句柄 != null)
                StopCoroutine(_锁定高亮协程句柄);
            _锁定高亮协程句柄 = StartCoroutine(锁定高亮协程(持续));
        }

        private IEnumerator 锁定高亮协程(float 持续)
        {
            if (鱼图标 == null)
                yield break;

            Color 原色 = 鱼图标.color;
            float 原发光 = 0f;
            Material 材质 = 获取可写材质();
            bool 有材质 = 材质 != null;
            if (有材质)
                原发光 = 材质.GetFloat("_GlowIntensity");

            float t = 0f;
            // Clamped to at least 0.05 s.
            持续 = Mathf.Max(0.05f, 持续);
            while (t < 持续)
            {
                t += Time.deltaTime;
                float p = t / 持续;
                // Triangle pulse: 0 at p = 0, 1 at p = 0.5, 0 at p = 1. The color moves up to 85%
                // toward warm yellow and the glow rises by up to 1.35.
                float 脉冲 = 1f - Mathf.Abs(0.5f - p) * 2f;
                鱼图标.color = Color.Lerp(原色, new Color(1f, 0.92f, 0.45f, 1f), 脉冲 * 0.85f);
                if (有材质)
                    材质.SetFloat("_GlowIntensity", Mathf.Lerp(原发光, 原发光 + 1.35f, 脉冲));
                yield return null;
            }

            鱼图标.color = 原色;
            if (有材质)
                材质.SetFloat("_GlowIntensity", 原发光);
        }

        /// <summary>
        /// Reports a DOT kill first, then swells to 1.3× over 0.1 s. Over the next 0.6 s it
        /// dissolves, shrinks to half of the swollen size (0.65× the start) and turns 30°. The
        /// final Destroy leads to OnDestroy, which removes the fish from its manager.
        /// </summary>
        private IEnumerator 死亡动画()
        {
            if (_DOT触发死亡)
                获取所属管理器()?.鱼被DOT击杀(this);

            float t = 0f;
            Vector3 起始缩放 = _rect.localScale;
            Vector3 膨胀 = 起始缩放 * 1.3f;
            // 先膨胀再溶解
            while (t < 0.10f)
            {
                t += Time.deltaTime;
                _rect.localScale = Vector3.Lerp(起始缩放, 膨胀, t / 0.10f);
                yield return null;
            }

            t = 0f;
            float 溶解时间 = 0.6f;
            while (t < 溶解时间)
            {
                t += Time.deltaTime;
                float p = t / 溶解时间;

                // Creates the material copy on the first dissolve frame if no effect made one
                // earlier.
                Material 材质 = 获取可写材质();
                if (材质 != null)
                {
                    材质.SetFloat("_Dissolve", p);
                    材质.SetFloat("_GlowIntensity", Mathf.Lerp(0F, 2F, p));
                    材质.SetColor("_GlowColor", new Color(0f, 0.8f, 1f));
                }
                else if (鱼图标 != null)
                {
                    // 没有 Shader 材质时通过透明度淡出
                    鱼图标.color = new Color(1f, 1f, 1f, 1f - p);
                }

                _rect.localScale = Vector3.Lerp(膨胀, 膨胀 * 0.5f, p);
                _rect.localEulerAngles = new Vector3(0, 0, p * 30f);
                yield return null;
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Fill follows the health ratio. The color runs green above half, yellow at 0.5 and red at
        /// 0; for example, 75% is halfway between yellow and green.
        /// </summary>
        private void 刷新血条()
        {
            if (血条填充 == null || 配置 == null)
                return;
            float 百分比 = (float)_当前生命 / (float)_最大生命;
            血条填充.fillAmount = 百分比;

            if (百分比 > 0.5f)
                血条填充.color = Color.Lerp(Color.yellow, Color.green, (百分比 - 0.5f) * 2f);
            else
                血条填充.color = Color.Lerp(Color.red, Color.yellow, 百分比 * 2f);
        }

        /// <summary>
        /// Each effect has its own timer. DOT damage lands once the tick timer reaches 1 s; the
        /// timer then resets to 0 and any extra time is lost. A killing tick returns at once, so no
        /// later effect is processed for a dead fish.
        /// </summary>
        private void 更新状态效果(float dt)
        {
            if (_被冰冻)
            {
                _冰冻剩余 -= dt;
                if (_冰冻剩余 <= 0f)
                {
                    _被冰冻 = false;
                    清除状态色调();
                }
            }
            if (_被电网困住)
            {
                _电网剩余 -= dt;
                if (_电网剩余 <= 0f)
                {
                    _被电网困住 = false;
                    清除状态色调();
                }
            }
            if (_被减速)
            {
                _减速剩余 -= dt;
                if (_减速剩余 <= 0f)
                {
                    _被减速 = false;
                    _减速比例 = 0f;
                    清除状态色调();
                }
            }
            if (_被灼烧)
            {
                _灼烧剩余 -= dt;
                _灼烧tick计时 += dt;
                // Example: a burn of 3 lasting 3.5 s ticks at about 1, 2 and 3 s for 9 total
                // damage, then ends.
                if (_灼烧tick计时 >= 1f)
                {
                    _灼烧tick计时 = 0f;
                    受到伤害(_灼烧伤害, dot触发: true);
                    // 灼烧致死：按 DOT 击杀处理，停止后续状态更新
                    if (已死亡) { _被灼烧 = false; return; }
                }
                if (_灼烧剩余 <= 0f)
                {
                    _被灼烧 = false;
                    _灼烧伤害 = 0;
                    清除状态色调();
                }
            }
            if (_被中毒)
            {
                _中毒剩余 -= dt;
                _中毒tick计时 += dt;
                if (_中毒tick计时 >= 1f)
                {
                    _中毒tick计时 = 0f;
                    受到伤害(_中毒伤害, dot触发: true);
                    // 中毒致死：同上
                    if (已死亡) { _被中毒 = false; return; }
                }
                if (_中毒剩余 <= 0f)
                {
                    _被中毒 = false;
                    _中毒伤害 = 0;
                    清除状态色调();
                }
            }
        }

        /// <summary>
        /// Reapplying keeps the longer remaining time, so a shorter freeze never cuts one already
        /// running.
        /// </summary>
        public void 施加冰冻(float 持续)
        {
            _被冰冻 = true;
            _冰冻剩余 = Mathf.Max(_冰冻剩余, 持续);
            Material mat0 = 获取可写材质();
            if (mat0 != null)
            {
                mat0.SetColor("_GlowColor", new Color(0.5f, 0.85f, 1f));
                mat0.SetFloat("_GlowIntensity", 0.8f);
            }
            if (鱼图标 != null)
                鱼图标.color = new Color(0.85f, 0.93f, 1f, 1f);
        }

        /// <summary>
        /// Keeps the stronger ratio and the longer duration of the current and new slows.
        /// </summary>
        public void 施加减速(float 比例, float 持续)
        {
            _被减速 = true;
            _减速比例 = Mathf.Max(_减速比例, 比例);
            _减速剩余 = Mathf.Max(_减速剩余, 持续);
            Material mat1 = 获取可写材质();
            if (mat1 != null)
            {
                mat1.SetColor("_GlowColor", new Color(0.4f, 0.7f, 1f));
                mat1.SetFloat("_GlowIntensity", 0.6f);
            }
            if (鱼图标 != null)
                鱼图标.color = new Color(0.9f, 0.95f, 1f, 1f);
        }

        /// <summary>
        /// Keeps the larger damage and the longer duration. The tick timer restarts, so the next
        /// burn tick comes a full second after reapplying.
        /// </summary>
        public void 施加灼烧(int 伤害, float 持续)
        {
            _被灼烧 = true;
            _灼烧伤害 = Mathf.Max(_灼烧伤害, 伤害);
            _灼烧剩余 = Mathf.Max(_灼烧剩余, 持续);
            _灼烧tick计时 = 0f;
            Material mat2 = 获取可写材质();
            if (mat2 != null)
            {
                mat2.SetColor("_GlowColor", new Color(1f, 0.4f, 0.1f));
                mat2.SetFloat("_GlowIntensity", 0.7f);
                mat2.SetFloat("_GlowSpeed", 5f);
            }
            if (鱼图标 != null)
                鱼图标.color = new Color(1f, 0.9f, 0.8f, 1f);
        }

        public void 施加电网(float 持续)
        {
            _被电网困住 = true;
            _电网剩余 = Mathf.Max(_电网剩余, 持续);
            Material mat3 = 获取可写材质();
            if (mat3 != null)
            {
                mat3.SetColor("_GlowColor", new Color(0.3f, 0.7f, 1f));
                mat3.SetFloat("_GlowIntensity", 0.9f);
                mat3.SetFloat("_GlowSpeed", 8f);
            }
            if (鱼图标 != null)
                鱼图标.color = new Color(0.88f, 0.95f, 1f, 1f);
        }

        /// <summary>
        /// Same merge rules as burn: larger damage, longer duration, and the tick timer restarts.
        /// </summary>
        public void 施加中毒(int 伤害, float 持续)
        {
            _被中毒 = true;
            _中毒伤害 = Mathf.Max(_中毒伤害, 伤害);
            _中毒剩余 = Mathf.Max(_中毒剩余, 持续);
            _中毒tick计时 = 0f;
            Material mat4 = 获取可写材质();
            if (mat4 != null)
            {
                mat4.SetColor("_GlowColor", new Color(0.2f, 0.9f, 0.1f));
                mat4.SetFloat("_GlowIntensity", 1f);
            }
            if (鱼图标 != null)
                鱼图标.color = new Color(0.85f, 1f, 0.85f, 1f);
        }

        /// <summary>
        /// Does nothing while any effect is still active. Once all have ended, it restores the
        /// rarity glow on the fish's copy, leaving the copy in place, and resets the tint to white.
        /// </summary>
        private void 清除状态色调()
        {
            if (_被冰冻 || _被减速 || _被灼烧 || _被电网困住 || _被中毒)
                return;

            if (_材质 != null && 配置 != null)
            {
                int 品质 = (int)配置.稀有度;
                if (品质 >= 0 && 品质 < 稀有度光晕强度.Length)
                {
                    _材质.SetFloat("_GlowIntensity", 稀有度光晕强度[品质]);
                    _材质.SetColor("_GlowColor", 稀有度光晕色[品质]);
                    _材质.SetFloat("_GlowSpeed", 品质 >= 3 ? 3f : 2f);
                }
            }
            if (鱼图标 != null)
                鱼图标.color = Color.white;
        }

        /// <summary>
        /// Stops every invoke and coroutine, including a running death animation, and drops the
        /// material copy.
        /// </summary>
        private void OnDisable()
        {
            CancelInvoke();
            StopAllCoroutines();
            释放实例材质();
        }

        /// <summary>
        /// Only freeze and net count; slow, burn and poison do not.
        /// </summary>
        public bool 有任何控制状态 => _被冰冻 || _被电网困住;

        /// <summary>
        /// Coroutines are not stopped here, because a destroyed object no longer runs them.
        /// </summary>
        private void OnDestroy()
        {
            CancelInvoke();
            释放实例材质();
            // 鱼异常消失（例如关页面清理）时，从所属海域的列表里摘掉，避免完场结算遍历到 destroyed 引用
            获取所属管理器()?.移除鱼(this);
        }
    }
}
