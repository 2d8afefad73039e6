// Stand-in for DOTween: the Ease values the game uses and their standard (Penner) curves.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        OutCubic,
        InBack,
        OutBack
    }

    internal static class EaseCurves
    {
        /// <summary>Eased progress for linear progress t in 0..1; overshoot drives the Back curves.</summary>
        public static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.OutCubic:
                    t -= 1f;
                    return t * t * t + 1f;
                case Ease.InBack:
                    return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
                default:
                    return t;
            }
        }
    }
}
