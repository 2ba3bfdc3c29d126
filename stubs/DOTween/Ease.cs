// Replacement for DOTween's easing: each Ease maps the fraction of time run, 0 to 1, to the fraction of
// the way gone, with Robert Penner's formulas.
namespace DG.Tweening {

    public enum Ease { Linear, OutQuad, InBack, OutBack }

    internal static class Easing {

        private const float Overshoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t) {
            switch (ease) {
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InBack:
                    return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((Overshoot + 1f) * t + Overshoot) + 1f;
                default:
                    return t;
            }
        }
    }
}
