// Stand-in for DOTween (DG.Tweening): DOTween's and DOVirtual's statics, and the hidden "[DOTween]"
// object whose Update moves every playing tween as the frame loop runs.
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Create<float, float, FloatOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, null);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.Create<Color, Color, ColorOptions>(getter, setter, endValue, duration, Color.LerpUnclamped, null);
        }

        /// <summary>Kills the playing tweens whose target or id is the given object; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (!t.active) continue;
                if (ReferenceEquals(t.target, targetOrId) || (t.id != null && t.id.Equals(targetOrId)))
                {
                    t.DoKill(complete);
                    count++;
                }
            }
            return count;
        }

        public static int TotalActiveTweens()
        {
            return TweenManager.Count;
        }

        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            TweenManager.Reserve(tweenersCapacity + sequencesCapacity);
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after a delay; by default on real time, so a time scale of 0 does not hold it.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence();
            s.AddInterval(delay);
            s.onComplete = callback;
            s.isIndependentUpdate = ignoreTimeScale;
            return s;
        }
    }

    /// <summary>The playing root tweens (tweens inside a sequence are moved by their sequence).</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent component;

        internal static int Count => tweens.Count;

        internal static void Add(Tween t)
        {
            EnsureComponent();
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static void Reserve(int capacity)
        {
            if (tweens.Capacity < capacity) tweens.Capacity = capacity;
        }

        internal static Tween[] Snapshot() => tweens.ToArray();

        internal static TweenerCore<T1, T2, TOptions> Create<T1, T2, TOptions>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            System.Func<T1, T2, float, T1> evaluate, object target) where TOptions : struct
        {
            TweenerCore<T1, T2, TOptions> t = new TweenerCore<T1, T2, TOptions>(getter, setter, endValue, duration, evaluate);
            t.target = target;
            Add(t);
            return t;
        }

        /// <summary>The "[DOTween]" object drives the tweens; where the world was torn down with it, its tweens go too, unrun.</summary>
        private static void EnsureComponent()
        {
            if (component != null) return;
            if (component is object)
            {
                foreach (Tween t in tweens) t.MarkKilled();
                tweens.Clear();
            }
            GameObject go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            component = go.AddComponent<DOTweenComponent>();
        }

        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            EnsureComponent();
            return component.StartCoroutine(routine);
        }

        /// <summary>One frame: links and gone targets are checked, then each playing tween moves on.</summary>
        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in Snapshot())
            {
                if (!t.active || t.parent != null) continue;
                if (t.linkTarget is object)
                {
                    if (t.linkTarget == null || (t.linkBehaviour == LinkBehaviour.KillOnDisable && !t.linkTarget.activeInHierarchy))
                    {
                        t.DoKill(false);
                        continue;
                    }
                }
                if (!t.isPlaying) continue;
                t.Advance((t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * t.timeScale);
                if (t.active && t.isComplete && t.autoKill) t.DoKill(false);
            }
        }

        internal static IEnumerator WaitForCompletion(Tween t)
        {
            while (t.active && !t.isComplete) yield return null;
        }
    }

    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }
}
