// Part of the small DOTween replacement written for this project: the easing curves the game uses
// (Robert Penner's equations, as DOTween uses them; Back with overshoot 1.70158).
namespace DG.Tweening.Core
{
    internal static class EaseCurve
    {
        private const float Overshoot = 1.70158f;

        /// <summary>Eased progress for the linear progress x (0..1).</summary>
        internal static float Evaluate(Ease ease, float x)
        {
            if (x <= 0f) return 0f;
            if (x >= 1f) return 1f;
            switch (ease)
            {
                case Ease.OutQuad:
                    return -x * (x - 2f);
                case Ease.OutCubic:
                    {
                        float y = x - 1f;
                        return y * y * y + 1f;
                    }
                case Ease.InBack:
                    return x * x * ((Overshoot + 1f) * x - Overshoot);
                case Ease.OutBack:
                    {
                        float y = x - 1f;
                        return y * y * ((Overshoot + 1f) * y + Overshoot) + 1f;
                    }
                default:
                    return x;
            }
        }
    }
}
