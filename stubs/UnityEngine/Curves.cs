// Stand-in for UnityEngine's AnimationCurve (with Keyframe) and Gradient (with GradientColorKey,
// GradientAlphaKey, GradientMode): both evaluate for real (Hermite curves, blended or fixed
// colour keys).
using System;

namespace UnityEngine
{
    /// <summary>
    /// AnimationCurve and Gradient copy their key arrays and sort them by time on every set, and
    /// copy them on every get, so callers never share the stored arrays. Evaluate can then scan the
    /// keys in order and blend the pair around the requested time.
    /// </summary>
    public enum GradientMode { Blend = 0, Fixed = 1 }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set { m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public int length => m_Keys.Length;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float t = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }

        // Clamped at the ends; cubic Hermite between keys.
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            // This stub has no preWrapMode or postWrapMode, so times outside the keys always take
            // the end values. Unity clamps like this only under its default wrap mode and can loop
            // or ping-pong instead.
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 0; i < m_Keys.Length - 1; i++)
            {
                Keyframe a = m_Keys[i], b = m_Keys[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value; // a step
                // Keyframe here has no inWeight, outWeight or weightedMode, so every segment uses
                // the plain Hermite form with tangents scaled by the key spacing; Unity evaluates
                // keys with weighted tangents differently.
                float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
                return h00 * a.value + h10 * m0 + h01 * b.value + h11 * m1;
            }
            return last.value;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => SetKeys(value, m_AlphaKeys);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => SetKeys(m_ColorKeys, value);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = colorKeys == null || colorKeys.Length == 0 ? new[] { new GradientColorKey(Color.white, 0f) } : (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = alphaKeys == null || alphaKeys.Length == 0 ? new[] { new GradientAlphaKey(1f, 0f) } : (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        internal static Gradient TwoColors(Color start, Color end)
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                      new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(end.a, 1f) });
            return g;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = EvalColor(time);
            c.a = EvalAlpha(time);
            return c;
        }

        private Color EvalColor(float t)
        {
            GradientColorKey[] k = m_ColorKeys;
            if (t <= k[0].time) return k[0].color;
            for (int i = 0; i < k.Length - 1; i++)
            {
                if (t > k[i + 1].time) continue;
                if (mode == GradientMode.Fixed) return k[i + 1].color;
                float span = k[i + 1].time - k[i].time;
                return Color.LerpUnclamped(k[i].color, k[i + 1].color, span <= 0f ? 1f : (t - k[i].time) / span);
            }
            return k[k.Length - 1].color;
        }

        private float EvalAlpha(float t)
        {
            GradientAlphaKey[] k = m_AlphaKeys;
            if (t <= k[0].time) return k[0].alpha;
            for (int i = 0; i < k.Length - 1; i++)
            {
                if (t > k[i + 1].time) continue;
                if (mode == GradientMode.Fixed) return k[i + 1].alpha;
                float span = k[i + 1].time - k[i].time;
                return Mathf.LerpUnclamped(k[i].alpha, k[i + 1].alpha, span <= 0f ? 1f : (t - k[i].time) / span);
            }
            return k[k.Length - 1].alpha;
        }
    }
}
