/*
 * Keeps a single persistent SteamManager that owns the Steam API lifecycle. After scene load it
 * creates itself and waits 3 seconds. Update then calls TryInit, which retries with exponential
 * backoff from 5 seconds up to a 60 second cap. Initialization is deferred during the post-load
 * protection period and, in production builds, while the battle screen is active. Retrying stops
 * for good when the native library is missing or the error text signals a client version mismatch.
 * Once initialized, Update pumps Steam callbacks every frame and refreshes the status text every 5
 * seconds. Static flags are shared by the instance and the static entry points: Shutdown clears
 * them, SoftReset shuts down and retries at once, and the fast-quit flag blocks any new
 * initialization.
 */
using System;
using UnityEngine;
using Steamworks;

namespace Steamworks
{
    /// <summary>
    /// Steam平台管理器。
    /// 封装 Steamworks.NET 的初始化与每帧回调泵送，
    /// 初始化失败时按指数退避重试。
    /// </summary>
    public class SteamManager : MonoBehaviour
    {
        // ==================== 初始化阶段级别常量 ====================
        private const float 登录状态缓存秒 = 5f;
        /// <summary>
        /// Minimum gap between status text refreshes in Update after initialization.
        /// </summary>
        private const float 状态摘要刷新间隔秒 = 5f;
        /// <summary>
        /// Added to the time in Awake, so the first automatic TryInit waits this long in unscaled
        /// time.
        /// </summary>
        private const float 启动延迟初始化秒 = 3f;
        /// <summary>
        /// While the post-load protection period is active, TryInit pushes its next attempt this
        /// far ahead and re-checks on that later call.
        /// </summary>
        private const float 读档保护期延后秒 = 2f;

        // ==================== Steam关闭请求回调 ====================
        private Callback<SteamShutdown_t> Steam关闭请求回调;

        #region 公共诊断属性

        /// <summary>
        /// Diagnostic text only. Almost every path overwrites it, and no logic in this class reads
        /// it back.
        /// </summary>
        public static string 最近状态摘要 { get; private set; } = "未初始化";
        /// <summary>
        /// Only ever set to "Init" by TryInit or "未初始化" by SoftReset.
        /// </summary>
        public static string 最近初始化方式 { get; private set; } = "未初始化";

        /// <summary>
        /// 上次初始化失败的原因是否为 Steam 客户端版本不兼容。
        /// 这种情况下无论重试多少次都无法成功，应提示玩家更新 Steam 客户端。
        /// </summary>
        public static bool 是Steam客户端版本不兼容 { get; private set; } = false;
        /// <summary>
        /// Steam版本不兼容的详细信息。
        /// </summary>
        public static string 版本不兼容详情 { get; private set; } = "";

        /// <summary>
        /// 缓存的登录状态，避免频繁调用 SteamUser.BLoggedOn() 造成性能下降。
        /// 缓存时长由 登录状态缓存秒 控制。
        /// </summary>
        private static bool 已缓存登录状态 = false;
        /// <summary>
        /// Together with 已缓存登录状态 and the expiry time below, forms the login cache that IsLoggedOn
        /// reads and 刷新登录状态缓存 writes.
        /// </summary>
        private static bool 缓存登录状态值 = false;
        private static float 下次登录状态刷新时间 = 0f;
        /// <summary>
        /// Set by the Steam shutdown callback and by PrepareForFastQuit. While true, TryInit, both
        /// EnsureInitialized overloads and ForceImmediateInitialize refuse to start the API, and
        /// SoftReset only shuts down.
        /// </summary>
        private static bool 快速退出中 = false;
        /// <summary>
        /// Records that SteamAPI.Init was entered, even if it returned false, so Shutdown still
        /// calls SteamAPI.Shutdown after a failed attempt.
        /// </summary>
        private static bool SteamAPI曾被调用 = false;
        /// <summary>
        /// Re-entrancy guard around the Init call. TryInit's finally block resets it, and Shutdown
        /// clears it too.
        /// </summary>
        private static bool 正在初始化 = false;

        /// <summary>
        /// Called after each successful Init. The null check prevents a second registration when
        /// the API is re-initialized without the old callback having been released.
        /// </summary>
        private void 注册Steam关闭请求回调()
        {
            if (Steam关闭请求回调 != null)
                return;

            // Callback.Create registers with Steamworks.NET. The handler runs from
            // SteamAPI.RunCallbacks in Update, on the main thread.
            Steam关闭请求回调 = Callback<SteamShutdown_t>.Create(收到Steam关闭请求);
        }

        /// <summary>
        /// Releases the callback; the field is cleared even if Dispose throws, so a later
        /// registration always creates a fresh callback.
        /// </summary>
        private void 释放Steam关闭请求回调()
        {
            if (Steam关闭请求回调 == null)
                return;

            try
            {
                Steam关闭请求回调.Dispose();
            }
            catch
            {
                // 回调释放失败不阻断应用退出。
            }
            Steam关闭请求回调 = null;
        }

        /// <summary>
        /// The quit flag is set first so Update stops retrying. If 应用退出守卫.请求退出 throws, the code
        /// falls back to Application.Quit.
        /// </summary>
        private void 收到Steam关闭请求(SteamShutdown_t 回调)
        {
            快速退出中 = true;
            最近状态摘要 = "收到Steam客户端关闭请求";
            try
            {
                应用退出守卫.请求退出("Steam客户端关闭请求");
            }
            catch
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// 检测 Steamworks.NET 错误是否为版本不兼容类型。
        /// "No SteamClient" 是最典型的症状，表示 DLL 与 Steam 客户端版本不匹配。
        /// </summary>
        private static bool 检测是否版本不兼容(string 错误信息)
        {
            // Matching is case-sensitive substring search. Any other message, including null or
            // empty, counts as a transient failure that gets retried.
            if (string.IsNullOrEmpty(错误信息)) return false;
            // Steamworks.NET 的典型错误信息
            if (错误信息.Contains("No SteamClient")) return true;
            if (错误信息.Contains("interface version")) return true;
            if (错误信息.Contains("INTERFACE_VERSION")) return true;
            return false;
        }

        #endregion

        #region 初始化

        /// <summary>
        /// 全局唯一的 SteamManager 引用。
        /// </summary>
        private static SteamManager instance;

        /// <summary>
        /// 尝试初始化 Steam API 的下一次触发时间。
        /// 游戏启动早期 SteamClient 可能尚未就绪，首次 Init() 会失败，
        /// 若不重试将使依赖 Steam 的功能永久不可用。
        /// </summary>
        private float 下次重试初始化时间;

        /// <summary>
        /// 连续重试计数。用于指数退避：
        ///   首次失败 → 5s后重试
        ///   连续失败 → 指数增长至上限
        /// </summary>
        private int 初始化重试次数;

        /// <summary>
        /// Steam API 是否已成功初始化。
        /// </summary>
        public static bool Initialized { get; private set; }

        /// <summary>
        /// 统计功能初始化尝试总次数。当前用于 Steam 状态诊断。
        /// </summary>
        public static int 初始化尝试总次数 { get; private set; }

        /// <summary>
        /// 统计功能初始化成功次数。当前用于 Steam 状态诊断。
        /// </summary>
        public static int 初始化成功次数 { get; private set; }

        /// <summary>
        /// Base and cap for 获取下次初始化重试间隔.
        /// </summary>
        private const float 初始化重试间隔秒 = 5f;
        private const float 初始化最大重试间隔秒 = 60f;

        /// <summary>
        /// 战斗期间 Steam 重试退避距离。
        /// </summary>
        private const float 战斗中延后重试秒 = 30f;

        /// <summary>
        /// 统计功能状态摘要刷新触发时间。当前用于 Steam 状态诊断。
        /// </summary>
        private float 下次状态摘要刷新时间;

        /// <summary>
        /// 场景加载后自动创建 SteamManager 挂载点。
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void AutoCreate()
        {
            // Returns early if an instance already exists; Awake separately destroys any duplicate
            // component.
            if (instance != null)
            {
                return;
            }

            // AddComponent runs Awake immediately, which also assigns instance and schedules the
            // delayed first attempt.
            GameObject go = new GameObject("SteamManager");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SteamManager>();
        }

        void Awake()
        {
            // A second SteamManager, for example one placed in a scene, destroys its own
            // GameObject so only the first survives.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
            // The quitting handler is static and removes itself when it runs. OnApplicationQuit
            // also calls Shutdown, which does no harm when called twice.
            Application.quitting += OnQuitting;
            // No Init happens here. Initialization is left to Update once the startup delay has
            // passed.
            最近状态摘要 = "等待延迟初始化Steam连接";
            // 启动阶段延后几秒再初始化。
            下次重试初始化时间 = Time.unscaledTime + 启动延迟初始化秒;
        }

        private static void OnQuitting()
        {
            Application.quitting -= OnQuitting;
            Shutdown();
        }

        #endregion

        #region 每帧驱动

        /// <summary>
        /// Before initialization, Update only schedules retries. After it, Update pumps callbacks
        /// and refreshes the status text, and exceptions from either are swallowed so the frame
        /// continues.
        /// </summary>
        void Update()
        {
            // RunCallbacks delivers queued Steam callbacks, including the shutdown request handled
            // by 收到Steam关闭请求.
            if (Initialized)
            {
                try
                {
                    // Steamworks.NET 常规轮询方式。
                    SteamAPI.RunCallbacks();
                }
                catch
                {
                    // 回调泵送异常不影响主循环。
                }
            }
            else if (!正在初始化 && Time.unscaledTime >= 下次重试初始化时间 && !快速退出中 && !应用退出守卫.是否正在退出 && !是Steam客户端版本不兼容)
            {
                // 游戏启动窗口常见 SteamClient 尚未就绪 → 延迟重试，
                // 避免「开局连不上 Steam，必须重开」的体验
                TryInit();
            }

            // Skips the status refresh whenever Init has not succeeded, including the frame where
            // an attempt just failed.
            if (!Initialized)
            {
                return;
            }

            try
            {
                // 诊断摘要限频刷新，避免状态文案产生频繁字符串分配。
                float 当前时间 = Time.unscaledTime;
                // Throttles the status text to once every 5 seconds; IsLoggedOn is also cached for
                // 5 seconds underneath.
                if (当前时间 >= 下次状态摘要刷新时间)
                {
                    最近状态摘要 = IsLoggedOn() ? "Steam API已初始化且账号已登录" : "Steam API已初始化，但玩家未登录或会话未就绪";
                    下次状态摘要刷新时间 = 当前时间 + 状态摘要刷新间隔秒;
                }
            }
            catch (Exception)
            {
                最近状态摘要 = "Steam 回调泵送失败";
            }
        }

        void OnApplicationQuit()
        {
            Shutdown();
        }

        /// <summary>
        /// Releases only the callback; the Steam API itself is shut down through Shutdown and the
        /// quit handlers.
        /// </summary>
        void OnDestroy()
        {
            释放Steam关闭请求回调();
        }

        #endregion

        #region 初始化/关闭

        /// <summary>
        /// 尝试初始化 Steam API（必须在主线程调用）。
        /// </summary>
        private void TryInit(bool 忽略战斗延后 = false)
        {
            // The guards run in a fixed order: already initialized, mid-initialization, quitting,
            // backoff time not reached, post-load protection, battle, then version
            // incompatibility. Only then does Init run.
            if (Initialized) return;
            if (正在初始化) return;
            if (快速退出中 || 应用退出守卫.是否正在退出)
            {
                最近状态摘要 = "应用退出中，跳过Steam初始化";
                return;
            }
            // TryInit enforces the backoff time itself, which is why ForceImmediateInitialize and
            // SoftReset zero it before calling in.
            if (Time.unscaledTime < 下次重试初始化时间)
            {
                return;
            }
            // This check runs even before the first attempt and moves the retry time 2 seconds
            // ahead each time it triggers.
            if (!忽略战斗延后 && 处于读档后性能保护期())
            {
                // 读档后的性能保护期内延后初始化。
                下次重试初始化时间 = Time.unscaledTime + 读档保护期延后秒;
                最近状态摘要 = "读档后性能保护期，延后Steam初始化";
                return;
            }

            // The battle deferral only applies after at least one attempt and leaves the retry
            // time unchanged, so Update keeps calling every frame and returns here until the
            // battle screen closes.
            if (!忽略战斗延后 && 应为性能延后初始化重试() && 初始化重试次数 > 0)
            {
                最近状态摘要 = "战斗中延后Steam初始化";
                return;
            }

            // 版本不兼容时不再重试
            if (是Steam客户端版本不兼容)
            {
                return;
            }

            // The counters go up before Init, so the first failure already counts as retry 1 in
            // the backoff calculation.
            正在初始化 = true;
            初始化重试次数++;
            初始化尝试总次数++;
            最近状态摘要 = "正在调用 SteamAPI.Init";
            最近初始化方式 = "Init";
            SteamAPI曾被调用 = true;
            try
            {
                // SteamAPI.Init returns false on an ordinary failure and throws in the cases
                // handled by the catch blocks below.
                Initialized = SteamAPI.Init();
                if (Initialized)
                {
                    初始化成功次数++;
                    初始化重试次数 = 0;   // 成功即重置退避计数
                    下次重试初始化时间 = 0f;
                    是Steam客户端版本不兼容 = false; // 成功即清除版本问题标志
                    版本不兼容详情 = "";
                    // Forces a fresh login check so values cached from a previous session are not
                    // reused.
                    刷新登录状态缓存(true);
                    注册Steam关闭请求回调();
                    最近状态摘要 = IsLoggedOn() ? "Steam API已初始化且账号已登录" : "Steam API已初始化，但玩家未登录或会话未就绪";
                }
                else
                {
                    // 指数退避：5s → 10s → 20s → 40s → 60s(上限)
                    下次重试初始化时间 = Time.unscaledTime + 获取下次初始化重试间隔();
                    最近状态摘要 = "SteamAPI.Init失败";
                }
            }
            catch (System.DllNotFoundException 动态链接库异常)
            {
                // 原生关联库缺失 → 视为不可恢复错误，停止重试
                是Steam客户端版本不兼容 = true;
                版本不兼容详情 = "DLL缺失: " + 动态链接库异常.Message;
                初始化重试次数 = 0;
                Initialized = false;
                // Cleared because the native library never loaded, so Shutdown takes its
                // cleanup-only path and does not call into it.
                SteamAPI曾被调用 = false;
                最近状态摘要 = "Steam DLL加载失败: " + 动态链接库异常.Message;
            }
            catch (Exception 异常)
            {
                string 异常信息 = 异常.Message;
                // 检测是否为版本不兼容
                if (检测是否版本不兼容(异常信息))
                {
                    // No retry time is scheduled; the flag alone stops further attempts.
                    是Steam客户端版本不兼容 = true;
                    版本不兼容详情 = 异常信息;
                    初始化重试次数 = 0;
                    最近状态摘要 = "Steam客户端版本不兼容: " + 异常信息;
                    Debug.LogError($"[SteamManager] Steam客户端版本不兼容! 错误: {异常信息}\n请玩家完全关闭Steam客户端后重新打开，确保Steam已更新到最新版本。");
                }
                else
                {
                    // Other exceptions are treated like a false return and wait out the same
                    // backoff.
                    Initialized = false;
                    下次重试初始化时间 = Time.unscaledTime + 获取下次初始化重试间隔();
                    最近状态摘要 = "SteamAPI.Init异常: " + 异常信息;
                }
            }
            finally
            {
                // Always clears the guard, so a thrown Init does not block later attempts.
                正在初始化 = false;
            }
        }

        /// <summary>
        /// 确保Steam已初始化；如果当前未初始化且不处于初始化重试窗口，则立即尝试执行一次初始化。
        /// </summary>
        /// <returns>是否已初始化</returns>
        public static bool EnsureInitialized()
        {
            return EnsureInitialized(false);
        }

        /// <summary>
        /// 确保 Steam 已初始化，可选地忽略战斗保护期延后。
        /// </summary>
        public static bool EnsureInitialized(bool 忽略战斗延后)
        {
            // Returns immediately if already initialized. Otherwise it may create the instance and
            // try once in the same call. The result reflects that attempt.
            if (Initialized) return true;
            if (快速退出中 || 应用退出守卫.是否正在退出)
            {
                最近状态摘要 = "应用退出中，拒绝Steam重新初始化";
                return false;
            }

            // 版本不兼容时禁止继续尝试
            if (是Steam客户端版本不兼容) return false;

            if (instance == null)
            {
                AutoCreate();
            }

            if (instance != null)
            {
                // 性能保护：战斗中 Steam 延迟初始化仅在没有忽略战斗标记时生效
                if (!忽略战斗延后 && instance.应为性能延后初始化重试())
                {
                    // Unlike TryInit's own battle check, this one applies even before the first
                    // attempt. It pushes the retry time to at least 30 seconds ahead, which also
                    // holds off Update.
                    instance.下次重试初始化时间 = Mathf.Max(instance.下次重试初始化时间, Time.unscaledTime + 战斗中延后重试秒);
                    最近状态摘要 = "战斗中延后Steam初始化";
                    return false;
                }

                // 达到退避窗口时主动重试一次，而不是只等后续 Update
                if (!正在初始化 && Time.unscaledTime >= instance.下次重试初始化时间)
                {
                    // TryInit may still return without calling Init, for example during the
                    // post-load protection period when 忽略战斗延后 is false.
                    instance.TryInit(忽略战斗延后);
                }
                else if (Time.unscaledTime < instance.下次重试初始化时间)
                {
                    最近状态摘要 = "Steam按需初始化冷却中";
                }
            }

            return Initialized;
        }

        /// <summary>
        /// 强制立即初始化 Steam，跳过退避等待。
        /// 如果已经初始化则直接返回true。
        /// </summary>
        public static bool ForceImmediateInitialize()
        {
            if (Initialized) return true;
            if (快速退出中 || 应用退出守卫.是否正在退出)
            {
                最近状态摘要 = "应用退出中，拒绝Steam强制初始化";
                return false;
            }

            // 版本不兼容时直接返回失败，不尝试
            if (是Steam客户端版本不兼容)
            {
                Debug.LogWarning("[SteamManager] Steam客户端版本不兼容，强制初始化也无法解决。请玩家更新Steam客户端。");
                return false;
            }

            if (instance == null)
            {
                AutoCreate();
            }

            if (instance == null) return false;

            // 重置退避等待，强制立即重试
            instance.下次重试初始化时间 = 0f;
            最近状态摘要 = "已请求立即重试Steam初始化";
            instance.TryInit(true);

            return Initialized;
        }

        /// <summary>
        /// 判断当前是否已登录 Steam。
        /// 会缓存结果 登录状态缓存秒，避免每帧调用 SteamUser.BLoggedOn()。
        /// </summary>
        public static bool IsLoggedOn()
        {
            // Returns false before initialization, otherwise a value at most 5 seconds old.
            if (!Initialized)
            {
                return false;
            }
            if (已缓存登录状态 && Time.unscaledTime < 下次登录状态刷新时间)
            {
                return 缓存登录状态值;
            }
            return 刷新登录状态缓存(false);
        }

        /// <summary>
        /// 登录状态缓存统一刷新入口。
        /// 强制刷新为真时无视缓存时效强制刷新，否则按登录状态缓存秒过期。
        /// </summary>
        private static bool 刷新登录状态缓存(bool 强制刷新)
        {
            // When not initialized, this still caches false for 5 seconds and marks the cache
            // valid.
            if (!Initialized)
            {
                已缓存登录状态 = true;
                缓存登录状态值 = false;
                下次登录状态刷新时间 = Time.unscaledTime + 登录状态缓存秒;
                return false;
            }
            // 非强制刷新时，缓存未过期直接返回缓存值
            if (!强制刷新 && 已缓存登录状态 && Time.unscaledTime < 下次登录状态刷新时间)
            {
                return 缓存登录状态值;
            }
            try
            {
                // If SteamUser.BLoggedOn throws, the result is cached as false for the normal 5
                // seconds.
                缓存登录状态值 = SteamUser.BLoggedOn();
            }
            catch
            {
                缓存登录状态值 = false;
            }
            已缓存登录状态 = true;
            下次登录状态刷新时间 = Time.unscaledTime + 登录状态缓存秒;
            return 缓存登录状态值;
        }

        /// <summary>
        /// 判断当前是否已初始化并可用于调用 Steam 功能。
        /// </summary>
        public static bool IsUsable()
        {
            return Initialized && IsLoggedOn();
        }

        /// <summary>
        /// 获取Steam诊断摘要。
        /// </summary>
        public static string GetDiagnosticSummary()
        {
            // If SteamAPI.IsSteamRunning throws, for example because the native library is
            // missing, this field stays "未知".
            string 运行状态 = "未知";
            try
            {
                运行状态 = SteamAPI.IsSteamRunning().ToString();
            }
            catch
            {
                // Steam 诊断信息读取失败时不影响主流程。
            }

            string 版本状态 = 是Steam客户端版本不兼容 ? $", 版本不兼容=是({版本不兼容详情})" : ", 版本不兼容=否";
            // The IsLoggedOn call here can refresh the login cache as a side effect.
            return $"Steam运行={运行状态}, Initialized={Initialized}, LoggedOn={IsLoggedOn()}, " +
                   $"尝试次数={初始化尝试总次数}, 成功次数={初始化成功次数}, 初始化方式={最近初始化方式}, 状态={最近状态摘要}" + 版本状态;
        }

        /// <summary>
        /// 判断当前是否因战斗或读档保护期而延后重试。
        /// </summary>
        public static bool IsRetryDeferredByBattle()
        {
            // True during the post-load protection period in any build, and while the battle
            // screen is active in production builds. False when there is no instance.
            return instance != null && instance.应为性能延后初始化重试();
        }

        /// <summary>
        /// 软重置入口：关闭 Steam API、清空统计与缓存状态后立即重新尝试初始化。
        /// </summary>
        public static void SoftReset()
        {
            SoftReset(false);
        }

        public static void SoftReset(bool 忽略战斗延后)
        {
            // While quitting, SoftReset only shuts down and skips the counter reset and
            // re-initialization.
            if (快速退出中 || 应用退出守卫.是否正在退出)
            {
                Shutdown();
                return;
            }
            快速退出中 = false;
            Shutdown();
            初始化尝试总次数 = 0;
            初始化成功次数 = 0;
            最近状态摘要 = "已请求Steam软重置";
            最近初始化方式 = "未初始化";
            已缓存登录状态 = false;
            缓存登录状态值 = false;
            下次登录状态刷新时间 = 0f;
            // Clearing the incompatibility flag makes SoftReset the only shown way to resume
            // retries after a DLL or version failure.
            是Steam客户端版本不兼容 = false;
            版本不兼容详情 = "";

            if (instance == null)
            {
                AutoCreate();
            }

            if (instance != null)
            {
                // Resetting the retry count restarts the backoff at 5 seconds. The immediate
                // TryInit can still be deferred unless 忽略战斗延后 is true.
                instance.初始化重试次数 = 0;
                instance.下次重试初始化时间 = 0f;
                instance.TryInit(忽略战斗延后);
            }
        }

        /// <summary>
        /// 计算下次初始化重试间隔（指数退避）。
        /// 失败越多 → 等待越久，最终上限60s。
        /// </summary>
        private float 获取下次初始化重试间隔()
        {
            // The count already includes the failed attempt. Counts 1 through 4 give 5, 10, 20 and
            // 40 seconds. Count 5 gives 80 seconds, which is capped to 60.
            int 退避指数 = Mathf.Max(0, 初始化重试次数 - 1);
            return Mathf.Min(
                初始化重试间隔秒 * Mathf.Pow(2f, 退避指数),
                初始化最大重试间隔秒);
        }

        /// <summary>
        /// 应用快速退出前关闭 Steam API，并阻止之后的重新初始化。
        /// </summary>
        public static void PrepareForFastQuit()
        {
            // The flag is set before Shutdown so the cleanup path reports the fast-quit status
            // text and later init requests are refused.
            快速退出中 = true;
            Debug.Log("[SteamManager] PrepareForFastQuit: 开始关闭Steam API。");
            Shutdown();
        }

        /// <summary>
        /// 在 Steam API 未被调用过时，仅清理静态状态。
        /// </summary>
        private static void 标记快速退出状态()
        {
            // Resets static state without calling into the native API. The status text depends on
            // whether a fast quit is in progress.
            Initialized = false;
            正在初始化 = false;
            SteamAPI曾被调用 = false;
            已缓存登录状态 = false;
            缓存登录状态值 = false;
            下次登录状态刷新时间 = 0f;
            最近状态摘要 = 快速退出中 ? "应用快速退出，Steam API状态已清理" : "Steam API未初始化";
        }

        /// <summary>
        /// 按需关闭 Steam API（通常在场景销毁或退出时调用）。
        /// 多次调用安全。SoftReset 内部会先调用 Shutdown()，
        /// 必须保证 Shutdown → Initialize 的往返序列正确工作。
        /// </summary>
        public static void Shutdown()
        {
            // The callback is released before the native shutdown, so no handler is left pointing
            // at a closed API.
            if (instance != null)
            {
                instance.释放Steam关闭请求回调();
            }

            // Takes the cleanup-only path when Init was never entered, so SteamAPI.Shutdown is
            // called only after an Init call.
            if (!Initialized && !SteamAPI曾被调用)
            {
                // 未调用过 SteamAPI 时只需同步清理静态状态。
                标记快速退出状态();
                return;
            }

            try
            {
                Debug.Log("[SteamManager] SteamAPI.Shutdown 开始。");
                SteamAPI.Shutdown();
                Debug.Log("[SteamManager] SteamAPI.Shutdown 完成。");
            }
            catch (Exception 异常)
            {
                最近状态摘要 = "SteamAPI.Shutdown异常: " + 异常.Message;
            }
            finally
            {
                // Runs whether or not SteamAPI.Shutdown threw. The status is set to "Steam API已关闭"
                // in both cases, replacing any exception text the catch wrote.
                SteamAPI曾被调用 = false;
                Initialized = false;
                正在初始化 = false;
                已缓存登录状态 = false;
                缓存登录状态值 = false;
                下次登录状态刷新时间 = 0f;
                最近状态摘要 = "Steam API已关闭";
            }
        }

        /// <summary>
        /// 是否处于读档后的性能保护期。
        /// </summary>
        private static bool 处于读档后性能保护期()
        {
            try
            {
                // Any exception from the save system counts as not being in the protection period.
                return 存档.处于读档后性能保护期(20f);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 判断本次Steam初始化是否应该延迟。
        /// 生产构建中战斗画面激活时延后；编辑器和Debug构建保持开发态诊断行为。
        /// </summary>
        private bool 应为性能延后初始化重试()
        {
            // The post-load protection check applies in every build. The battle check runs only
            // outside the editor and debug builds.
            if (处于读档后性能保护期())
            {
                return true;
            }

            if (Application.isEditor || Debug.isDebugBuild)
            {
                return false;
            }

            try
            {
                // Defers only while the battle screen object is active in the hierarchy; a missing
                // 层级 instance or screen counts as no battle.
                return 层级.Instance != null && 层级.Instance.战斗画面 != null && 层级.Instance.战斗画面.activeInHierarchy;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
