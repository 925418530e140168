// Stand-in for DOTween (DG.Tweening): the tween classes, their callbacks and the enums the scripts name.
// A tween moves its value as the frame loop runs (DOTween.cs drives it), calls its callbacks when it
// ends and is killed after that.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic,
        InQuart, OutQuart,
        InQuint,
        InBack, OutBack,
        OutElastic,
        OutBounce,
        OutFlash
    }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    public enum PathType { CatmullRom }

    public enum PathMode { Full3D }

    public enum ShakeRandomnessMode { Full }

    public enum LinkBehaviour { KillOnDisable, KillOnDestroy }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onComplete;
        public TweenCallback onUpdate;
        public TweenCallback onKill;
        public TweenCallback onStepComplete;

        /// <summary>False once the tween is killed.</summary>
        public bool active { get; internal set; } = true;

        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal float easeOvershoot = 1.70158f;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool isPlaying = true;
        internal Sequence parent;
        internal UnityEngine.GameObject linkTarget;
        internal LinkBehaviour linkBehaviour;

        internal float delayElapsed;
        internal bool delayDone;
        internal float position;
        internal int completedLoops;
        internal bool startupDone;
        internal bool isComplete;

        internal int LoopCount => loops < 0 ? -1 : Math.Max(1, loops);

        /// <summary>Length of all loops (no delay); infinite loops count once inside a sequence.</summary>
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * LoopCount;

        internal float DurationInSequence => delay + duration * Math.Max(1, loops);

        internal virtual void Startup() { }

        /// <summary>Shows the tween at a time inside one loop; backwards on the odd loops of a yoyo.</summary>
        internal abstract void ApplyLoop(int loopIndex, float local);

        /// <summary>Brings a started tween back to its start values without calling anything.</summary>
        internal abstract void Rewind();

        internal virtual void OnNewLoop(int loopIndex) { }

        internal bool IsBackwards(int loopIndex) => loopType == LoopType.Yoyo && loopIndex % 2 == 1;

        /// <summary>Moves a root tween on by a frame's time, its delay first.</summary>
        internal void Advance(float dt)
        {
            if (!delayDone)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
                delayDone = true;
            }
            Goto(position + dt);
        }

        /// <summary>Moves the tween to a position (no delay) of its whole run, calling the callbacks it passes.</summary>
        internal void Goto(float pos)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
                if (!active) return;
            }
            if (pos < 0f) pos = 0f;
            int loopsDone;
            float local;
            bool complete;
            if (duration <= 0f)
            {
                loopsDone = loops < 0 ? completedLoops + 1 : LoopCount;
                local = 0f;
                complete = loops >= 0;
            }
            else
            {
                if (loops >= 0 && pos >= FullDuration) pos = FullDuration;
                loopsDone = (int)Math.Floor(pos / duration);
                local = pos - loopsDone * duration;
                complete = loops >= 0 && loopsDone >= LoopCount;
                if (complete)
                {
                    loopsDone = LoopCount;
                    local = duration;
                }
            }
            if (loopsDone < completedLoops)
            {
                completedLoops = loopsDone;
                isComplete = false;
            }
            while (completedLoops < loopsDone)
            {
                ApplyLoop(completedLoops, duration);
                completedLoops++;
                Call(onStepComplete);
                if (!active) return;
                if (completedLoops < loopsDone || !complete) OnNewLoop(completedLoops);
            }
            if (!complete) ApplyLoop(completedLoops, local);
            position = pos;
            Call(onUpdate);
            if (complete && !isComplete)
            {
                isComplete = true;
                Call(onComplete);
            }
        }

        /// <summary>Back to the start, its delay again, playing.</summary>
        internal void Restart()
        {
            if (startupDone) Rewind();
            position = 0f;
            completedLoops = 0;
            isComplete = false;
            delayElapsed = 0f;
            delayDone = delay <= 0f;
            isPlaying = true;
        }

        internal void DoKill(bool complete)
        {
            if (!active || parent != null) return;
            if (complete && !isComplete)
            {
                if (loops < 0) loops = completedLoops + 1;
                Goto(FullDuration);
            }
            MarkKilled();
            TweenManager.Remove(this);
            Call(onKill);
        }

        internal virtual void MarkKilled()
        {
            active = false;
        }

        /// <summary>A callback's fault is logged and the tween goes on, as DOTween's safe mode does.</summary>
        internal static void Call(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        internal float Evaluate(float t) => EaseCurves.Evaluate(easeType, t, easeOvershoot);
    }

    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastInsertTime;
        private float seqTime;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void Add(float time, Tween t)
        {
            // A sequence that has already started still takes new elements here, because only
            // active is checked. DOTween locks a sequence once it starts and refuses later
            // additions.
            if (t == null || !t.active || t.parent != null || t == this) return;
            t.parent = this;
            t.isPlaying = true;
            TweenManager.Remove(t);
            items.Add(new Item { time = time, tween = t });
            lastInsertTime = time;
            duration = Math.Max(duration, time + t.DurationInSequence);
            items.Sort((a, b) => a.time.CompareTo(b.time));
        }

        internal void AddCallback(float time, TweenCallback callback)
        {
            items.Add(new Item { time = time, callback = callback });
            lastInsertTime = time;
            duration = Math.Max(duration, time);
            items.Sort((a, b) => a.time.CompareTo(b.time));
        }

        internal void AddInterval(float interval)
        {
            lastInsertTime = duration;
            duration += interval;
        }

        internal float LastInsertTime => lastInsertTime;

        internal override void ApplyLoop(int loopIndex, float local)
        {
            float t = duration > 0f ? local / duration : 1f;
            if (IsBackwards(loopIndex)) t = 1f - t;
            if (easeType != Ease.Linear) t = Evaluate(t);
            RunTo(t * duration);
        }

        private void RunTo(float to)
        {
            if (to >= seqTime)
            {
                for (int i = 0; i < items.Count && active; i++)
                {
                    Item item = items[i];
                    if (item.callback != null)
                    {
                        if (!item.fired && item.time <= to)
                        {
                            item.fired = true;
                            Call(item.callback);
                        }
                        continue;
                    }
                    Tween t = item.tween;
                    float childPos = to - item.time - t.delay;
                    if (childPos < 0f && !t.startupDone) continue;
                    float full = t.duration * Math.Max(1, t.loops);
                    if (childPos > full) childPos = full;
                    if (t.isComplete && childPos >= full) continue;
                    GotoChild(t, childPos);
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && active; i--)
                {
                    Item item = items[i];
                    if (item.callback != null)
                    {
                        if (item.fired && item.time > to)
                        {
                            item.fired = false;
                            Call(item.callback);
                        }
                        continue;
                    }
                    Tween t = item.tween;
                    if (!t.startupDone) continue;
                    float childPos = to - item.time - t.delay;
                    if (childPos < 0f) childPos = 0f;
                    if (childPos >= t.position) continue;
                    GotoChild(t, childPos);
                }
            }
            seqTime = to;
        }

        private static void GotoChild(Tween t, float pos)
        {
            int loops = t.loops;
            if (loops < 0) t.loops = 1;
            t.Goto(pos);
            t.loops = loops;
        }

        internal override void OnNewLoop(int loopIndex)
        {
            if (loopType == LoopType.Restart) Rewind();
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item item = items[i];
                item.fired = false;
                Tween t = item.tween;
                if (t == null || !t.startupDone) continue;
                t.Rewind();
                t.position = 0f;
                t.completedLoops = 0;
                t.isComplete = false;
            }
            seqTime = 0f;
        }

        internal override void MarkKilled()
        {
            base.MarkKilled();
            foreach (Item item in items)
            {
                if (item.tween != null) item.tween.MarkKilled();
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween of one value: read at its start, then written through the setter each frame.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : DG.Tweening.Tweener where TPlugOptions : struct
    {
        public T1 startValue;
        public T2 endValue;
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal Func<T1, T2, float, T1> evaluate;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> evaluate)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.evaluate = evaluate;
        }

        internal override void Startup()
        {
            if (!TargetAlive()) return;
            try
            {
                startValue = getter();
            }
            catch (Exception)
            {
                KillQuietly();
            }
        }

        internal override void ApplyLoop(int loopIndex, float local)
        {
            float t = duration > 0f ? local / duration : 1f;
            if (IsBackwards(loopIndex)) t = 1f - t;
            Set(evaluate(startValue, endValue, Evaluate(t)));
        }

        internal override void Rewind()
        {
            Set(evaluate(startValue, endValue, 0f));
        }

        private void Set(T1 value)
        {
            if (!TargetAlive()) return;
            try
            {
                setter(value);
            }
            catch (Exception)
            {
                KillQuietly();
            }
        }

        private bool TargetAlive()
        {
            if (target is UnityEngine.Object o && o == null)
            {
                KillQuietly();
                return false;
            }
            return true;
        }

        /// <summary>DOTween's safe mode: a tween whose target is gone is killed; inside a sequence it is skipped.</summary>
        private void KillQuietly()
        {
            if (parent == null) DoKill(false);
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }
}
