/*
 * Positions and fades a UI box that floats beside a target element. A subclass calls Initialize to
 * store the anchor, options and starting alpha, then Setup, which at the end of the frame sizes
 * the box to its content plus padding, runs Anchor to place it on the chosen side of the target
 * and shift its pivot back inside the canvas, then sets isReady so OnReady subscribers can act.
 * Show and Fade drive the CanvasGroup alpha through a single DOTween tweener and deactivate the
 * object once a fade-out ends. YUIFloatingBoxAnchor carries the target, parent, side and offset
 * that Anchor reads.
 */
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;




/// <summary>
/// [Common base class of bubble-box alike things.]
/// </summary>
[RequireComponent(typeof(RectTransform), typeof(CanvasGroup), typeof(LayoutGroup))]
public abstract class YUIAbstractFloatingBox : MonoBehaviour
{




    [SerializeField]
    protected RectTransform selfRectTransform;


    [SerializeField]
    protected LayoutGroup selfLayoutGroup;


    [SerializeField]
    protected CanvasGroup selfCanvasGroup;


    /// <summary>
    /// Inner content whose measured rect size, plus selfLayoutGroup padding, becomes the outer size
    /// in Setup; it must also carry its own LayoutGroup, because GetPivotOffset reads that padding
    /// too.
    /// </summary>
    [SerializeField]
    protected RectTransform boxTransform;


    /// <summary>
    /// Holds subscriptions such as Setup's end-of-frame timer; OnDestroy disposes it, so a box
    /// destroyed before the frame ends never runs Anchor.
    /// </summary>
    protected readonly CompositeDisposable Disposables = new CompositeDisposable();


    protected YUIFloatingBoxAnchor anchor;


    protected TooltipOptions options;


    /// <summary>
    /// Local position recorded at the end of Anchor; animations such as AnimatePointing use it as
    /// their resting point.
    /// </summary>
    protected Vector3 defaultLocalPosition;


    /// <summary>
    /// Set to true by Setup's end-of-frame callback and never reset here; OnReady watches it.
    /// </summary>
    private readonly ReactiveProperty<bool> isReady = new ReactiveProperty<bool>();


    /// <summary>
    /// Last requested visibility, not the current alpha; Show compares against it, and it starts
    /// false.
    /// </summary>
    private readonly ReactiveProperty<bool> isVisible = new ReactiveProperty<bool>();


    private Canvas canvas;


    /// <summary>
    /// The one running alpha tween; Fade kills it before starting another, so two fades never
    /// overlap.
    /// </summary>
    private Tweener fadeTweener;




    /// <summary>
    /// [Returns an observable that will notify when this box is ready.]
    /// </summary>
    public UniRx.IObservable<Unit> OnReady
    {
        get
        {
            // Take(1) ends each subscription after its first notification, and ReactiveProperty
            // pushes its current value to each new subscriber.
            return isReady.WhereTrue().Take(1).Select((bool _) => Unit.Default);
        }
    }


    protected virtual float ArrowPaddingScaled
    {
        get
        {
            // Arrow clearance in scaled pixels, for example 19 at a scaleFactor of 2;
            // GetPivotOffset adds it to the padding on every side.
            return 9.5f * this.Canvas.scaleFactor;
        }
    }


    protected Canvas Canvas
    {
        get
        {
            // Caches the nearest parent Canvas; if none is found the field stays null and the
            // lookup repeats on the next access.
            if (this.canvas == null)
            {
                this.canvas = this.GetComponentInParent<Canvas>();
            }
            return this.canvas;
        }
    }


    protected RectTransform CanvasTransform
    {
        get
        {
            return (RectTransform)this.Canvas.transform;
        }
    }


    public virtual void Show(bool show)
    {
        this.Show(show, null);
    }


    public virtual void Show(bool show, Action onFinished)
    {
        // Repeated calls with the same value do nothing; since isVisible starts false, Show(false)
        // on a fresh box does not fade, whatever alpha Initialize set.
        if (this.isVisible.Value == show)
        {
            return;
        }
        if (show)
        {
            base.gameObject.SetActive(true);
        }
        // On a hide the callback deactivates the object through OnHidden. Because Fade kills the
        // previous tweener without completing it, a hide interrupted by Show never reaches
        // OnHidden and its onFinished is dropped.
        this.Fade(show ? 1f : 0f, show ? YUIAbstractFloatingBox.FadeInDuration : YUIAbstractFloatingBox.FadeOutDuration, delegate
        {
            if (!show)
            {
                this.OnHidden();
            }
            if (onFinished != null)
            {
                onFinished();
            }
        });
        // Raycast blocking changes at once, so a box that is fading out stops catching pointer
        // events immediately.
        this.selfCanvasGroup.blocksRaycasts = show;
        // Set before the fade ends, so a call made during a fade is compared against the new state
        // and can reverse it.
        this.isVisible.Value = show;
    }


    protected void Initialize(YUIFloatingBoxAnchor newAnchor, TooltipOptions newOptions, float alpha)
    {
        this.anchor = newAnchor;
        this.options = newOptions;
        this.selfCanvasGroup.alpha = alpha;
        // A zero pivot means bottom-left until Anchor sets the pivot for the chosen side.
        this.selfRectTransform.pivot = Vector2.zero;
    }




    /// <summary>
    /// [To be called by the subclass after it's done setting things up, e.g. at the end of Setup.
    /// We wait until the next screen refresh so that the layout is already calculated by Unity,
    /// then we call Anchor() and change isReady to true.]
    /// </summary>
    protected void Setup()
    {
        this.Disposables.Add(global::UniRx.Observable.TimerFrame(0, FrameCountType.EndOfFrame).Subscribe(delegate(long _)
        {
            RectOffset layoutGroupPadding = this.selfLayoutGroup.padding;
            // Outer size equals content size plus padding: content 120x40 with left/right padding
            // 8 and top/bottom 4 gives 136x48.
            this.selfRectTransform.sizeDelta = this.boxTransform.rect.size + new Vector2((float)(layoutGroupPadding.left + layoutGroupPadding.right), (float)(layoutGroupPadding.top + layoutGroupPadding.bottom));
            // Anchor must follow the resize, because GetPivotOffset reads the new rect size.
            this.Anchor();
            this.isReady.Value = true;
        }, delegate(Exception _)
        {
        }));
    }


    protected virtual void OnHidden()
    {
        // Reached only from Show's fade callback after a hide completes.
        base.gameObject.SetActive(false);
    }


    protected virtual void OnDestroy()
    {
        this.Disposables.Dispose();
    }




    /// <summary>
    /// [Moves this box in relation to its target, also fixes any overflow.]
    /// </summary>
    protected virtual void Anchor()
    {
        Vector2 pivot = this.anchor.Target.pivot;
        Vector2 sizeDelta = this.anchor.Target.sizeDelta;
        float offset = this.anchor.Offset;
        // Each case sets the pivot to the box edge facing the target, then adds to the box's
        // current localPosition the distance from the target's pivot to its facing edge plus
        // Offset. For Top, a target height of 40, pivot.y 0.5 and Offset 10 move the box by (0,
        // 30).
        switch (this.anchor.AnchorOfContent)
        {
            case YUIFloatingBoxAnchor.Side.Top:
                this.selfRectTransform.pivot = new Vector2(0.5f, 0f);
                this.selfRectTransform.localPosition += Vector3.Scale(sizeDelta, new Vector3(0f, 1f - pivot.y)) + Vector3.up * offset;
                this.selfLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                break;
            case YUIFloatingBoxAnchor.Side.Right:
                this.selfRectTransform.pivot = new Vector2(0f, 0.5f);
                this.selfRectTransform.localPosition += Vector3.Scale(sizeDelta, new Vector3(1f - pivot.x, 0f)) + Vector3.right * offset;
                this.selfLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
                break;
            case YUIFloatingBoxAnchor.Side.Bottom:
                this.selfRectTransform.pivot = new Vector2(0.5f, 1f);
                // Here the move is negative: a height of 40, pivot.y 0.5 and Offset 10 give (0,
                // -30).
                this.selfRectTransform.localPosition += Vector3.Scale(sizeDelta, new Vector3(0f, -pivot.y)) + Vector3.down * offset;
                this.selfLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                break;
            case YUIFloatingBoxAnchor.Side.Left:
                this.selfRectTransform.pivot = new Vector2(1f, 0.5f);
                this.selfRectTransform.localPosition += Vector3.Scale(sizeDelta, new Vector3(-pivot.x, 0f)) + Vector3.left * offset;
                this.selfLayoutGroup.childAlignment = TextAnchor.MiddleRight;
                break;
            // Center only recentres the pivot; position and Offset are left unchanged.
            case YUIFloatingBoxAnchor.Side.Center:
                this.selfRectTransform.pivot = new Vector2(0.5f, 0.5f);
                this.selfLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                break;
        }
        // Runs after the pivot is set, because GetPivotOffset measures from the pivot chosen
        // above.
        if (!this.options.HasOption(TooltipOptions.IgnoreViewportOverflow))
        {
            this.FixOverflow(this.GetPivotOffset());
        }
        // FixOverflow shifts only the pivot, so this is still the position set by the switch
        // above.
        this.defaultLocalPosition = this.selfRectTransform.localPosition;
    }




    /// <summary>
    /// [Fixes this box's pivot if it's getting out of bounds.]
    /// </summary>
    /// <param name="pivotOffset">The offset to move the pivot.</param>
    protected virtual void FixOverflow(Vector2 pivotOffset)
    {
        // Changing the pivot while localPosition stays slides the rect along that axis: a pivot.x
        // change of -0.3 on a box 200 wide moves it 60 units right.
        this.selfRectTransform.pivot += pivotOffset;
    }


    protected void Fade(float alpha, float duration, Action onFinished = null)
    {
        // Kill(false) stops the old tween without running its OnComplete callback.
        if (this.fadeTweener != null)
        {
            this.fadeTweener.Kill(false);
        }
        // Activated for every fade, a fade-out included, so the object is on while the tween runs.
        base.gameObject.SetActive(true);
        this.fadeTweener = this.selfCanvasGroup.DOFade(alpha, duration).OnComplete(delegate
        {
            // Unity's null check on this is true once the box is destroyed, so the callback is
            // skipped for a box destroyed mid-fade.
            if (this != null && onFinished != null)
            {
                onFinished();
            }
        });
    }


    private Vector2 GetPivotOffset()
    {
        float scaleFactor = this.Canvas.scaleFactor;
        // Sizes are multiplied by scaleFactor to compare with the world position read below;
        // pivotDistance is the scaled distance from the box's left and bottom edges to its pivot.
        Vector2 canvasSize = this.CanvasTransform.rect.size * scaleFactor;
        Vector2 boxSize = this.selfRectTransform.rect.size;
        Vector2 scaledBoxSize = boxSize * scaleFactor;
        Vector2 pivot = this.selfRectTransform.pivot;
        Vector2 pivotDistance = Vector2.Scale(scaledBoxSize, pivot);
        RectOffset padding = this.selfLayoutGroup.padding;
        RectOffset boxPadding = this.boxTransform.GetComponent<LayoutGroup>().padding;
        float arrowPaddingScaled = this.ArrowPaddingScaled;
        // Order is top, right, bottom, left; each entry adds the outer and inner layout padding to
        // the arrow clearance.
        float[] obligatoryPadding = new float[]
        {
            (float)(padding.top + boxPadding.top) + arrowPaddingScaled,
            (float)(padding.right + boxPadding.right) + arrowPaddingScaled,
            (float)(padding.bottom + boxPadding.bottom) + arrowPaddingScaled,
            (float)(padding.left + boxPadding.left) + arrowPaddingScaled
        };
        for (int i = 0; i < obligatoryPadding.Length; i++)
        {
            // Even indexes (top, bottom) are divided by box height and odd ones by width, turning
            // them into pivot fractions: 19.5 over a width of 200 gives 0.0975.
            obligatoryPadding[i] /= ((i % 2 == 0) ? boxSize.y : boxSize.x);
        }
        Vector2 result = Vector2.zero;
        switch (this.anchor.AnchorOfContent)
        {
            // The box sits above or below the target, so only horizontal overflow is corrected;
            // Anchor set pivot.x to 0.5, so minX and maxX are the left and right edges.
            case YUIFloatingBoxAnchor.Side.Top:
            case YUIFloatingBoxAnchor.Side.Bottom:
                {
                    float minX = this.selfRectTransform.position.x - pivotDistance.x;
                    float maxX = this.selfRectTransform.position.x + pivotDistance.x;
                    if (minX < 0f)
                    {
                        // Example at scale 1: width 200, position.x 40 gives minX -60 and a shift
                        // of -0.3, within the floor of -0.5 + 0.0975. The new pivot of 0.2 puts
                        // the left edge exactly at 0.
                        result.x = Mathf.Clamp(minX / scaledBoxSize.x, -pivot.x + obligatoryPadding[3], 0f);
                    }
                    else
                    {
                        if (maxX > canvasSize.x)
                        {
                            // Overflow past the right edge gives a positive shift that moves the
                            // box left. 50 units over a width of 200 gives 0.25, capped so that a
                            // pivot starting at 0.5 ends no higher than 1 minus the right padding
                            // fraction.
                            result.x = Mathf.Clamp((maxX - canvasSize.x) / scaledBoxSize.x, 0f, pivot.x - obligatoryPadding[1]);
                        }
                    }
                    break;
                }
            case YUIFloatingBoxAnchor.Side.Right:
            case YUIFloatingBoxAnchor.Side.Left:
                {
                    // Side anchors correct the vertical axis the same way: the bottom fraction
                    // (index 2) bounds a shift up, and the top fraction (index 0) bounds a shift
                    // down.
                    float minY = this.selfRectTransform.position.y - pivotDistance.y;
                    float maxY = this.selfRectTransform.position.y + pivotDistance.y;
                    if (minY < 0f)
                    {
                        result.y = Mathf.Clamp(minY / scaledBoxSize.y, -pivot.y + obligatoryPadding[2], 0f);
                    }
                    else
                    {
                        if (maxY > canvasSize.y)
                        {
                            result.y = Mathf.Clamp((maxY - canvasSize.y) / scaledBoxSize.y, 0f, pivot.y - obligatoryPadding[0]);
                        }
                    }
                    break;
                }
        }
        // Center matches no case, so its offset stays zero.
        return result;
    }


    /// <summary>
    /// Fade lengths in seconds for Show: 0.4 for fading in and 0.2 for fading out.
    /// </summary>
    public static readonly float FadeInDuration = 0.4f;


    public static readonly float FadeOutDuration = 0.2f;
}




/// <summary>
/// [Specifies where this box is anchored to.]
/// </summary>
public class YUIFloatingBoxAnchor
{




    /// <summary>
    /// Uses the Selectable's RectTransform as both target and parent, and keeps the Selectable
    /// itself as TargetAsSelectable.
    /// </summary>
    public YUIFloatingBoxAnchor(Selectable newTarget, YUIFloatingBoxAnchor.Side newAnchor, float offset) : this(newTarget, (RectTransform)newTarget.transform, newAnchor, offset)
    {
    }


    /// <summary>
    /// The target is its own parent here too; TargetAsSelectable comes from the target's own
    /// Selectable component, if it has one.
    /// </summary>
    public YUIFloatingBoxAnchor(RectTransform newTarget, YUIFloatingBoxAnchor.Side newAnchor, float offset) : this(newTarget, newTarget, newAnchor, offset)
    {
    }


    /// <summary>
    /// Runs after the chained constructor, replacing the Selectable that it looked up with the one
    /// passed in.
    /// </summary>
    public YUIFloatingBoxAnchor(Selectable newTarget, RectTransform newParent, YUIFloatingBoxAnchor.Side newAnchor, float offset) : this((RectTransform)newTarget.transform, newParent, newAnchor, offset)
    {
        this.TargetAsSelectable = newTarget;
    }


    public YUIFloatingBoxAnchor(RectTransform newTarget, RectTransform newParent, YUIFloatingBoxAnchor.Side newAnchor, float offset)
    {
        this.Target = newTarget;
        this.Parent = newParent;
        this.AnchorOfContent = newAnchor;
        this.Offset = offset;
        // The property is still null here, because every constructor that sets it does so after
        // chaining to this one, so the lookup always runs.
        if (this.TargetAsSelectable == null)
        {
            this.TargetAsSelectable = newTarget.GetComponent<Selectable>();
        }
    }




    /// <summary>
    /// [The target where this anchor will anchor this box to.]
    /// </summary>
    public RectTransform Target
    {
        get;
        private set;
    }




    /// <summary>
    /// [The parent of this anchor and its target.]
    /// </summary>
    public RectTransform Parent
    {
        get;
        private set;
    }




    /// <summary>
    ///  The target as a selectable object. Null if the target has none.
    /// </summary>
    public Selectable TargetAsSelectable
    {
        get;
        private set;
    }




    /// <summary>
    ///  Where this box will anchor to the Target.
    /// </summary>
    public YUIFloatingBoxAnchor.Side AnchorOfContent
    {
        get;
        private set;
    }




    /// <summary>
    /// [The amount of offset to move this box away from the target.]
    /// </summary>
    public float Offset
    {
        get;
        private set;
    }




    /// <summary>
    /// Return this.parent or the Target's parent page if no parent was provided.
    /// </summary>
    public RectTransform ParentOrDefault
    {
        get
        {
            // Falls back to the MenuPage lookup only when a null parent was passed to either
            // four-argument constructor; the shorter constructors always set a parent.
            return this.Parent ?? this.ParentMenuPageAsTransform;
        }
    }




    /// <summary>
    /// Return the Target's parent page as a transform.
    /// </summary>
    public RectTransform ParentMenuPageAsTransform
    {
        get
        {
            if (this.parentMenuPage == null)
            {
                // Needs a MenuPage on the target or one of its ancestors; the result is cached
                // after the first lookup.
                this.parentMenuPage = (RectTransform)this.Target.GetComponentInParent<MenuPage>().transform;
            }
            return this.parentMenuPage;
        }
    }




    private RectTransform parentMenuPage;




    /// <summary>
    /// Center has no opposite in Invert, and in Anchor it skips both the move and the overflow
    /// correction.
    /// </summary>
    public enum Side
    {
        Top,
        Right,
        Bottom,
        Left,
        Center
    }
}
