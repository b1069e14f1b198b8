using DG.Tweening;
using UnityEngine;

/// <summary>
/// The mission page's highlight of the task to play next: it grows to the given size across
/// (MakeGoToNextAnimation) and swells up and down around that size in height (ScaleOscillate),
/// together taking 0.7 s; a size of 1 brings the task back to its normal size.
/// </summary>
public static class TweenUtility
{
    private const float StepDuration = 0.35f;
    private const float OscillationAmount = 0.1f;

    public static Tweener MakeGoToNextAnimation(Transform target, float size)
    {
        return target.DOScaleX(size, StepDuration);
    }

    public static Tweener ScaleOscillate(Transform target, float size)
    {
        if (Mathf.Approximately(size, 1f))
        {
            return target.DOScaleY(size, StepDuration);
        }
        // Up past the size and back, ending at the size.
        target.SetLocalScaleY(size);
        return target.DOScaleY(size + OscillationAmount, StepDuration).SetLoops(2, LoopType.Yoyo);
    }
}
