// Stand-in for DOTween (DG.Tweening): the settings, sequence building and control calls on a tween
// (TweenSettingsExtensions, TweenExtensions). Settings on a killed tween are ignored, as DOTween does;
// timing settings on a tween already inside a sequence are ignored too.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.easeType = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeOvershoot = overshoot;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            // Zero becomes one loop, as in DOTween, but a count below -1 is kept as it is in this
            // stub, while DOTween turns it into -1 (infinite loops).
            if (t != null && t.active && t.parent == null) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.active && t.parent == null)
            {
                t.loops = loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && t.parent == null)
            {
                t.delay = delay;
                t.delayDone = delay <= 0f;
            }
            return t;
        }

        /// <summary>True: the tween runs on real time, unaffected by Time.timeScale.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null && t.active) t.id = id;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active) t.target = target;
            return t;
        }

        /// <summary>Ties the tween to a GameObject: killed when it is destroyed (or disabled, by choice).</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            return SetLink(t, gameObject, LinkBehaviour.KillOnDestroy);
        }

        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour) where T : Tween
        {
            if (t != null && t.active && gameObject != null)
            {
                t.linkTarget = gameObject;
                t.linkBehaviour = behaviour;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onUpdate = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onKill = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStepComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active) s.Add(s.duration, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && s.active) s.Add(s.LastInsertTime, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.active) s.Add(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.active) s.AddInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && s.active && callback != null) s.AddCallback(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s != null && s.active && callback != null) s.AddCallback(atPosition, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete it first jumps to its end and calls OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.DoKill(complete);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.isPlaying = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.isPlaying = false;
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active || t.parent != null) return;
            t.Restart();
            if (!includeDelay) t.delayDone = true;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        /// <summary>Length of the tween without its delay; with includeLoops, of all its loops (infinite: -1).</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (!includeLoops) return t.duration;
            // With infinite loops this stub gives -1, unlike DOTween, which gives Mathf.Infinity,
            // so a caller comparing the result against infinity never matches here.
            return t.loops < 0 ? -1f : t.FullDuration;
        }

        /// <summary>For a coroutine: yields until the tween has completed or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            if (t == null || !t.active) return null;
            return TweenManager.StartCoroutine(TweenManager.WaitForCompletion(t));
        }
    }
}
