// Replacement for DOTween's easing: each Ease maps the fraction of time run, 0 to 1, to the fraction of
// the way gone, with Robert Penner's formulas.
using System;

namespace DG.Tweening {

    /// <summary>
    /// Only these twelve eases exist here. DOTween's enum has more, such as Unset, InExpo, InCirc,
    /// InElastic and InBounce.
    /// </summary>
    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InBack, OutBack, OutBounce }

    internal static class Easing {

        private const float Overshoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t) {
            switch (ease) {
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine:
                    return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InBack:
                    return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((Overshoot + 1f) * t + Overshoot) + 1f;
                case Ease.OutBounce:
                    return Bounce(t);
                default:
                    return t;
            }
        }

        /// <summary>Falls in and bounces three times, each lower, coming to rest at 1.</summary>
        private static float Bounce(float t) {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) {
                return n * t * t;
            }
            if (t < 2f / d) {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d) {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
