/*
 * Moves a UI element's anchored position between two configured points with DOTween, forward to
 * "to" or back to "from". Awake replaces the configured values on any axis where they are equal
 * with the element's current position. Each play records its direction and fires onFinished when
 * its tween completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class DOTweenPosition : MonoBehaviour
{
    public enum PlayDirection
    {
        Forward,
        Reverse
    }

    [Header("Positions")]
    [SerializeField]
    private Vector3 from;

    [SerializeField]
    private Vector3 to;

    [Header("Animation")]
    [SerializeField]
    private AnimationCurve curve;

    [SerializeField]
    private float duration = 1f;

    [SerializeField]
    [Header("Actions")]
    private UnityEvent onFinished;

    private RectTransform rectTransform;

    private DOTweenPosition.PlayDirection direction;

    public DOTweenPosition.PlayDirection Direction
    {
        get
        {
            return this.direction;
        }
    }

    private void Awake()
    {
        this.rectTransform = base.GetComponent<RectTransform>();
        // For each axis where from and to match, both take the current position. For example, with
        // from (0, 100, 0) and to (0, -50, 0), x and z stay where the element is and only y moves.
        for (int i = 0; i < 3; i++)
        {
            if (this.from[i] == this.to[i])
            {
                this.from[i] = this.rectTransform.anchoredPosition3D[i];
                this.to[i] = this.rectTransform.anchoredPosition3D[i];
            }
        }
    }

    public void Play()
    {
        Vector3 to = this.to;
        this.direction = DOTweenPosition.PlayDirection.Forward;
        // DOAnchorPos takes a Vector2, so the z component of the target is dropped.
        this.rectTransform.DOAnchorPos(to, this.duration, false).OnComplete(delegate
        {
            this.onFinished.Invoke();
        });
    }

    public void PlayReverse()
    {
        Vector3 from = this.from;
        this.direction = DOTweenPosition.PlayDirection.Reverse;
        // Here the curve is applied as the easing, so it shapes the reverse motion.
        this.rectTransform.DOAnchorPos(from, this.duration, false).SetEase(this.curve).OnComplete(delegate
        {
            this.onFinished.Invoke();
        });
    }
}
