// Part of the small DOTween replacement written for this project: the easing curves (Robert
// Penner's equations, as DOTween uses them; Back with overshoot 1.70158).
using System;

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
                case Ease.Linear:
                    return x;
                case Ease.InQuad:
                    return x * x;
                case Ease.OutQuad:
                    return -x * (x - 2f);
                case Ease.InOutQuad:
                    return x < 0.5f ? 2f * x * x : -1f + (4f - 2f * x) * x;
                case Ease.InCubic:
                    return x * x * x;
                case Ease.OutCubic:
                    {
                        float y = x - 1f;
                        return y * y * y + 1f;
                    }
                case Ease.InOutCubic:
                    {
                        if (x < 0.5f) return 4f * x * x * x;
                        float y = 2f * x - 2f;
                        return 0.5f * y * y * y + 1f;
                    }
                case Ease.InBack:
                    return x * x * ((Overshoot + 1f) * x - Overshoot);
                case Ease.OutBack:
                    {
                        float y = x - 1f;
                        return y * y * ((Overshoot + 1f) * y + Overshoot) + 1f;
                    }
                case Ease.InOutBack:
                    {
                        float s = Overshoot * 1.525f;
                        float y = x * 2f;
                        if (y < 1f) return 0.5f * (y * y * ((s + 1f) * y - s));
                        y -= 2f;
                        return 0.5f * (y * y * ((s + 1f) * y + s) + 2f);
                    }
                default:
                    return x;
            }
        }
    }
}
