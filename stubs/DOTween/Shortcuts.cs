// Stand-in for DOTween (DG.Tweening): the DO* shortcuts on Unity's transforms, renderers and UI
// (ShortcutExtensions, DOTweenModuleUI, DOTweenModuleSprite). Each tween reads its start value when
// it starts and has its target set, so DOKill / DOTween.Kill(target) finds it.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(() => target.position, x => target.position = x, endValue, duration, snapping, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.position, x => target.position = x, 1, endValue, duration, snapping, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return V3(() => target.localPosition, x => target.localPosition = x, endValue, duration, snapping, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.localPosition, x => target.localPosition = x, 0, endValue, duration, snapping, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.localPosition, x => target.localPosition = x, 1, endValue, duration, snapping, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V3(() => target.localScale, x => target.localScale = x, endValue, duration, false, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
        {
            return Axis(() => target.localScale, x => target.localScale = x, 0, endValue, duration, false, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
        {
            return Axis(() => target.localScale, x => target.localScale = x, 1, endValue, duration, false, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                Quaternion start = Quaternion.identity;
                return TweenManager.Create<Vector3, Vector3, VectorOptions>(
                    () => { start = target.rotation; return Vector3.zero; },
                    x => target.rotation = start * Quaternion.Euler(x),
                    endValue, duration, Vector3.LerpUnclamped, target);
            }
            return Rotation(() => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, mode, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                Quaternion start = Quaternion.identity;
                return TweenManager.Create<Vector3, Vector3, VectorOptions>(
                    () => { start = target.localRotation; return Vector3.zero; },
                    x => target.localRotation = start * Quaternion.Euler(x),
                    endValue, duration, Vector3.LerpUnclamped, target);
            }
            return Rotation(() => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, mode, target);
        }

        /// <summary>Jumps to endValue in numJumps hops of jumpPower height (a sequence, as in DOTween).</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            int jumps = Math.Max(1, numJumps);
            Vector3 up = Vector3.up * jumpPower;
            TweenerCore<Vector3, Vector3, VectorOptions> hop = V3(() => target.position, x => target.position = x, endValue, duration, snapping, target);
            Func<Vector3, Vector3, float, Vector3> line = hop.evaluate;
            hop.evaluate = (a, b, t) =>
            {
                float f = t * jumps;
                f -= (float)Math.Floor(f);
                if (t >= 1f) f = 0f;
                return line(a, b, t) + up * (4f * f * (1f - f));
            };
            hop.easeType = Ease.Linear;
            Sequence s = DOTween.Sequence();
            s.target = target;
            s.Append(hop);
            return s;
        }

        /// <summary>Moves through the waypoints on a Catmull-Rom curve from where the target stands, at even speed.</summary>
        public static TweenerCore<Vector3, Vector3[], VectorOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.CatmullRom,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            return Path(() => target.position, x => target.position = x, path, duration, resolution, target);
        }

        public static TweenerCore<Vector3, Vector3[], VectorOptions> DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.CatmullRom,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            return Path(() => target.localPosition, x => target.localPosition = x, path, duration, resolution, target);
        }

        /// <summary>Swings the scale towards punch and back, vibrato times, ending where it began.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity, target);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return Shake(() => target.position, x => target.position = x, new Vector3(strength, strength, strength), duration, fadeOut, target);
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return Shake(() => target.position, x => target.position = x, strength, duration, fadeOut, target);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f,
            bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return Shake(() => target.localEulerAngles, x => target.localEulerAngles = x, new Vector3(strength, strength, strength), duration, fadeOut, target);
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return Shake(() => target.localScale, x => target.localScale = x, new Vector3(strength, strength, strength), duration, fadeOut, target);
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> V3(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping, object target)
        {
            Func<Vector3, Vector3, float, Vector3> lerp = Vector3.LerpUnclamped;
            if (snapping)
                lerp = (a, b, t) => { Vector3 v = Vector3.LerpUnclamped(a, b, t); return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)); };
            return TweenManager.Create<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, lerp, target);
        }

        /// <summary>Tweens one axis (0 x, 1 y) of a vector; the other axes keep what they hold each frame.</summary>
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration, bool snapping, object target)
        {
            return TweenManager.Create<Vector3, Vector3, VectorOptions>(getter, x =>
            {
                Vector3 v = getter();
                v[axis] = snapping ? (float)Math.Round(x[axis]) : x[axis];
                setter(v);
            }, new Vector3(endValue, endValue, endValue), duration, Vector3.LerpUnclamped, target);
        }

        private static TweenerCore<Vector3, Vector3, VectorOptions> Rotation(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, RotateMode mode, object target)
        {
            return TweenManager.Create<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, (a, b, t) =>
            {
                if (mode == RotateMode.Fast)
                {
                    // The short way round on each axis.
                    b = new Vector3(a.x + ShortAngle(a.x, b.x), a.y + ShortAngle(a.y, b.y), a.z + ShortAngle(a.z, b.z));
                }
                return Vector3.LerpUnclamped(a, b, t);
            }, target);
        }

        private static float ShortAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        private static TweenerCore<Vector3, Vector3[], VectorOptions> Path(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] path, float duration, int resolution, object target)
        {
            CatmullRomPath curve = new CatmullRomPath(Math.Max(1, resolution));
            return TweenManager.Create<Vector3, Vector3[], VectorOptions>(getter, setter, path, duration, curve.Evaluate, target);
        }

        internal static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity, object target)
        {
            int swings = Math.Max(1, vibrato);
            float elastic = Math.Max(0f, Math.Min(1f, elasticity));
            return TweenManager.Create<Vector3, Vector3, VectorOptions>(getter, setter, punch, duration, (a, p, t) =>
            {
                if (t >= 1f) return a;
                float s = (float)Math.Sin(Math.PI * swings * t);
                if (s < 0f) s *= elastic;
                return a + p * (s * (1f - t));
            }, target);
        }

        private static readonly System.Random shakeRandom = new System.Random();

        /// <summary>
        /// Each frame takes a fresh random offset of up to strength on each axis, fading linearly
        /// to none when fadeOut is set. The callers' vibrato, randomness, snapping and
        /// randomnessMode never reach this code, whereas DOTween uses vibrato and randomness to
        /// shape the shake.
        /// </summary>
        internal static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 strength, float duration, bool fadeOut, object target)
        {
            return TweenManager.Create<Vector3, Vector3, VectorOptions>(getter, setter, strength, duration, (a, s, t) =>
            {
                if (t >= 1f) return a;
                float k = fadeOut ? 1f - t : 1f;
                Vector3 r = new Vector3((float)(shakeRandom.NextDouble() * 2 - 1), (float)(shakeRandom.NextDouble() * 2 - 1), (float)(shakeRandom.NextDouble() * 2 - 1));
                return a + Vector3.Scale(r, s) * k;
            }, target);
        }

        internal static TweenerCore<Color, Color, ColorOptions> ColorTween(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, object target)
        {
            return TweenManager.Create<Color, Color, ColorOptions>(getter, setter, endValue, duration, Color.LerpUnclamped, target);
        }

        /// <summary>Tweens only the alpha of a colour; the other channels keep what they hold each frame.</summary>
        internal static TweenerCore<Color, Color, ColorOptions> Fade(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration, object target)
        {
            return TweenManager.Create<Color, Color, ColorOptions>(getter, x =>
            {
                Color c = getter();
                c.a = x.a;
                setter(c);
            }, new Color(0f, 0f, 0f, endValue), duration, (a, b, t) => new Color(a.r, a.g, a.b, a.a + (b.a - a.a) * t), target);
        }
    }

    /// <summary>A Catmull-Rom curve through a start point and waypoints, walked at even speed.</summary>
    internal sealed class CatmullRomPath
    {
        private readonly int resolution;
        private Vector3 builtFrom;
        private Vector3[] builtFor;
        private Vector3[] points;
        private float[] lengths;

        internal CatmullRomPath(int resolution)
        {
            this.resolution = resolution;
        }

        internal Vector3 Evaluate(Vector3 start, Vector3[] waypoints, float t)
        {
            if (waypoints == null || waypoints.Length == 0) return start;
            if (points == null || builtFor != waypoints || builtFrom != start) Build(start, waypoints);
            float total = lengths[lengths.Length - 1];
            if (total <= 0f) return t <= 0f ? start : waypoints[waypoints.Length - 1];
            float d = Math.Max(0f, Math.Min(1f, t)) * total;
            int i = Array.BinarySearch(lengths, d);
            if (i >= 0) return points[i];
            i = ~i;
            if (i <= 0) return points[0];
            if (i >= points.Length) return points[points.Length - 1];
            float seg = lengths[i] - lengths[i - 1];
            float f = seg > 0f ? (d - lengths[i - 1]) / seg : 0f;
            return Vector3.LerpUnclamped(points[i - 1], points[i], f);
        }

        private void Build(Vector3 start, Vector3[] waypoints)
        {
            builtFrom = start;
            builtFor = waypoints;
            List<Vector3> knots = new List<Vector3> { start };
            knots.AddRange(waypoints);
            int steps = resolution * 4;
            List<Vector3> samples = new List<Vector3> { start };
            for (int s = 0; s < knots.Count - 1; s++)
            {
                Vector3 p0 = knots[Math.Max(0, s - 1)];
                Vector3 p1 = knots[s];
                Vector3 p2 = knots[s + 1];
                Vector3 p3 = knots[Math.Min(knots.Count - 1, s + 2)];
                for (int k = 1; k <= steps; k++)
                {
                    float u = (float)k / steps;
                    float u2 = u * u, u3 = u2 * u;
                    samples.Add(0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3));
                }
            }
            points = samples.ToArray();
            lengths = new float[points.Length];
            for (int i = 1; i < points.Length; i++) lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return ShortcutExtensions.ColorTween(() => target.color, x => target.color = x, endValue, duration, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return ShortcutExtensions.Fade(() => target.color, x => target.color = x, endValue, duration, target);
        }
    }

    public static class DOTweenModulePhysics2D
    {
        /// <summary>Moves the body's object (no physics runs here, so the body stands where its transform does).</summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOMove(this Rigidbody2D target, Vector2 endValue, float duration, bool snapping = false)
        {
            Transform t = target.transform;
            return TweenManager.Create<Vector2, Vector2, VectorOptions>(() => t.position, x => t.position = new Vector3(x.x, x.y, t.position.z),
                endValue, duration, Vector2.LerpUnclamped, target);
        }
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.ColorTween(() => target.color, x => target.color = x, endValue, duration, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Fade(() => target.color, x => target.color = x, endValue, duration, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenManager.Create<float, float, FloatOptions>(() => target.alpha, x => target.alpha = x, endValue, duration, (a, b, t) => a + (b - a) * t, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            // snapping is never used here, nor in DOAnchorPosY, DOSizeDelta or the Rigidbody2D
            // DOMove. In DOTween, snapping set to true rounds the tweened values to whole numbers.
            return TweenManager.Create<Vector2, Vector2, VectorOptions>(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, Vector2.LerpUnclamped, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.Create<Vector2, Vector2, VectorOptions>(() => target.anchoredPosition, x =>
            {
                Vector2 v = target.anchoredPosition;
                v.y = x.y;
                target.anchoredPosition = v;
            }, new Vector2(0f, endValue), duration, Vector2.LerpUnclamped, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Create<Vector2, Vector2, VectorOptions>(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, Vector2.LerpUnclamped, target);
        }
    }
}
