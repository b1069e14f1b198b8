using DG.Tweening;
using UnityEngine;

/// <summary>
/// The tweens that start each confetti particle of a burst: it pops in from nothing and spins.
/// </summary>
public static class ConfettiParticleTweens
{
    public static void ScaleIn(RectTransform particle, float time)
    {
        particle.DOKill();
        particle.localScale = Vector3.zero;
        particle.DOScale(Vector3.one, time);
    }

    /// <summary>One full turn about the particle's own z axis, over and over, each in 4 x time.</summary>
    public static void Spin(RectTransform particle, float time)
    {
        particle.DOLocalRotate(new Vector3(0f, 0f, 360f), time * 4f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Restart);
    }
}
