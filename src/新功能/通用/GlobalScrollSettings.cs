/*
 * Raises the scroll sensitivity of every ScrollRect to 80 and adds ForwardScrollToParent to each
 * EventTrigger object beneath one. Init runs once: it processes the scenes already open,
 * subscribes to sceneLoaded for later loads, and creates one persistent router object. Only
 * objects present when a scene finishes loading are processed. On quit the subscriptions are
 * removed and the flag cleared, so a later Init call sets everything up again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace 新功能.通用
{
    /// <summary>
    /// 全局通用脚本。
    /// 自动查找场景中所有 ScrollRect 并设置 scrollSensitivity = 80。
    /// 给其下带 EventTrigger 的子对象添加滚轮转发，修复滚轮事件对子对象失效的问题。
    /// </summary>
    public static class GlobalScrollSettings
    {
        private const float TargetScrollSensitivity = 80f;

        private static bool _initialized = false;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Init()
        {
            if (_initialized) return;
            _initialized = true;

            // Needed because sceneLoaded only fires for loads after the subscription, not for
            // scenes already open.
            ApplyToActiveScenes();
            SceneManager.sceneLoaded += OnSceneLoaded;

            Application.quitting += Cleanup;
            EnsureRouter();
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            ApplyToScene(scene);
        }

        private static void ApplyToActiveScenes()
        {
            int count = SceneManager.sceneCount;
            for (int i = 0; i < count; i++)
                ApplyToScene(SceneManager.GetSceneAt(i));
        }

        private static void ApplyToScene(Scene scene)
        {
            if (!scene.IsValid()) return;
            GameObject[] roots = scene.GetRootGameObjects();
            foreach (GameObject root in roots)
                ApplyToHierarchy(root);
        }

        /// <summary>
        /// 遍历场景中所有 ScrollRect，设置灵敏度，
        /// 并给其子对象（含 EventTrigger）添加 ForwardScrollToParent，
        /// 以便子对象拖动时转发 Scroll 事件给父 ScrollRect。
        /// </summary>
        private static void ApplyToHierarchy(GameObject root)
        {
            // Inactive objects are included. Nested ScrollRects each visit their own subtree, so a
            // trigger can be reached more than once.
            ScrollRect[] scrollRects = root.GetComponentsInChildren<ScrollRect>(true);
            foreach (ScrollRect sr in scrollRects)
            {
                sr.scrollSensitivity = TargetScrollSensitivity;
                AttachForwarders(sr); // 只给子对象加转发器
            }
        }

        private static void AttachForwarders(ScrollRect sr)
        {
            EventTrigger[] triggers = sr.transform.GetComponentsInChildren<EventTrigger>(true);
            foreach (EventTrigger et in triggers)
            {
                GameObject go = et.gameObject;
                // This check keeps repeated visits, from nested scroll views or scene reloads,
                // from adding a second forwarder.
                if (go.GetComponent<ForwardScrollToParent>() == null)
                    go.AddComponent<ForwardScrollToParent>();
            }
        }
        #region 常驻路由（已存在则不重建）
        private static void EnsureRouter()
        {
            // GameObject.Find matches only active objects by name. DontDestroyOnLoad keeps the
            // router alive across scene loads, so it is normally found and not rebuilt.
            if (GameObject.Find("__GlobalScrollRouter") == null)
            {
                GameObject go = new GameObject("__GlobalScrollRouter");
                UnityEngine.Object.DontDestroyOnLoad(go);
                go.AddComponent<GlobalScrollRouter>();
            }
        }
        #endregion

        private static void Cleanup()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Application.quitting -= Cleanup;
            _initialized = false;
        }
    }
}
