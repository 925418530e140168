// Stand-in for DOTween (DG.Tweening): the ease curves, each mapping a tween's time 0..1 to its progress
// (0 at the start, 1 at the end; Back and Elastic overshoot on the way).
using System;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        private const float HalfPi = (float)(Math.PI / 2);

        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((overshoot + 1f) * u + overshoot) + 1f; }
                case Ease.OutElastic:
                    {
                        // The overshoot argument is not used for this ease here, while DOTween
                        // reads it as the amplitude of Elastic eases; the period also stays fixed
                        // at 0.3 of the tween's time.
                        const float period = 0.3f;
                        return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - period / 4) * (2 * Math.PI) / period)) + 1f;
                    }
                case Ease.OutBounce: return OutBounce(t);
                case Ease.OutFlash:
                    {
                        // Eases out while flashing back and forth, the flashes fading as it nears the end.
                        int flashes = Math.Max(1, (int)Math.Round(overshoot));
                        float e = t * (2f - t);
                        float wave = Math.Abs((float)Math.Sin(t * Math.PI * flashes));
                        return e + (1f - e) * wave;
                    }
                default: return t;
            }
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
