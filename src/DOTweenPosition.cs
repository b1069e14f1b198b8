/*
 * Slides a RectTransform's anchored position with DOTween, forward to `to` or back to `from`, and
 * invokes onFinished when each tween completes. Direction records which way was played last. Awake
 * must run before Play or PlayReverse because it fetches the RectTransform.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Script for animating instruments selection</summary>
public class DOTweenPosition : MonoBehaviour
{
    public enum PlayDirection
    {
        Forward,
        Reverse
    }

    public PlayDirection Direction => direction;

    [Header("Positions")]
    [SerializeField] private Vector3 from;
    [SerializeField] private Vector3 to;
    [SerializeField] private float duration = 1f;
    [Header("Animation")]
    [SerializeField] private AnimationCurve curve;
    [Header("Actions")]
    [SerializeField] private UnityEvent onFinished;

    private RectTransform rectTransform;
    private PlayDirection direction;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // An axis where from and to are equal is treated as not animated, and both take the
        // object's current value on that axis. For example, from (0,0,0) to (200,0,0) moves only x
        // and keeps the object's own y and z.
        for (int i = 0; i < 3; i++)
        {
            if (from[i] == to[i])
            {
                from[i] = rectTransform.anchoredPosition3D[i];
                to[i] = rectTransform.anchoredPosition3D[i];
            }
        }
    }

    public void Play()
    {
        var pos = to;
        direction = PlayDirection.Forward;
        rectTransform.DOAnchorPos(pos, duration).OnComplete(() => { onFinished.Invoke(); });
    }

    public void PlayReverse()
    {
        var pos = from;
        direction = PlayDirection.Reverse;
        rectTransform.DOAnchorPos(pos, duration).SetEase(curve).OnComplete(() => { onFinished.Invoke(); });
    }
}
