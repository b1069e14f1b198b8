/*
 * Builds and runs the visible annotation box. Create instantiates a view from the prototype, fills
 * in the text, tag and color, and widens the content size fitter when overflow is allowed. It then
 * calls Setup, so the end-of-frame layout pass measures the filled-in text, and finally hooks
 * dismissal. Clicking the box or the anchor's Selectable calls Dismiss, which hides either the
 * whole tagged group or only this box. AnimatePointing loops a small nudge toward the target once
 * the box is ready.
 */
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// [Requires a UnityEngine::UI::Selectable in order to dismiss this annotation.]
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.Selectable))]
public sealed class YUIAnnotationView : YUIBubbleBoxView
{




    /// <summary>
    /// Distance in local units of each pointing nudge.
    /// </summary>
    private const float PointingAnimationOffset = 5f;


    [SerializeField]
    private Button selfSelectable;


    [SerializeField]
    private Text label;


    [SerializeField]
    private ContentSizeFitter selfContentSizeFitter;


    private string annotationTag;


    private Sequence pointingSequence;


    private static readonly GameObjectPrototype<YUIAnnotationView> prototype = new GameObjectPrototype<YUIAnnotationView>("YUIAnnotation");




    protected override float ArrowPaddingScaled
    {
        get
        {
            return 9.5f * this.Canvas.scaleFactor;
        }
    }




    public static YUIAnnotationView Create(string text, YUIFloatingBoxAnchor newAnchor, TooltipOptions newOptions, string tag, Color color)
    {
        YUIAnnotationView annotationView = YUIFloatingBoxView.Instantiate<YUIAnnotationView>(YUIAnnotationView.prototype, newAnchor, newOptions);
        annotationView.name = "[YUIAnnotation]";
        annotationView.label.text = text;
        annotationView.annotationTag = tag;
        annotationView.Color = color;
        bool hasOption = newOptions.HasOption(TooltipOptions.AllowContentOverflow);
        if (hasOption)
        {
            // Preferred horizontal fit lets the width follow the label's preferred width.
            annotationView.selfContentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        // Setup comes after the text is set, so its end-of-frame measurement includes the label.
        annotationView.Setup();
        annotationView.ConfigureDismissal();
        return annotationView;
    }




    public void Dismiss()
    {
        if (!YUIAnnotation.HandleGroupProperties(AnnotationGroupProperties.SingleMemberDismissesAll, this.annotationTag))
        {
            this.Show(false);
        }
    }




    public void AnimatePointing()
    {
        // Waits for OnReady, because defaultLocalPosition is recorded only when Anchor runs.
        OnReady.Subscribe(delegate (Unit _)
        {
            Vector3 vector = this.defaultLocalPosition;
            // Each case nudges the box toward the target, opposite the side it sits on; Center
            // adds nothing, so the loop runs without visible movement.
            switch (anchor.AnchorOfContent)
            {
                case YUIFloatingBoxAnchor.Side.Top:
                    vector += Vector3.down * PointingAnimationOffset;
                    break;
                case YUIFloatingBoxAnchor.Side.Right:
                    vector += Vector3.left * PointingAnimationOffset;
                    break;
                case YUIFloatingBoxAnchor.Side.Bottom:
                    vector += Vector3.up * PointingAnimationOffset;
                    break;
                case YUIFloatingBoxAnchor.Side.Left:
                    vector += Vector3.right * PointingAnimationOffset;
                    break;
            }
            if (this.pointingSequence != null)
            {
                this.pointingSequence.Kill(false);
            }
            this.pointingSequence = DOTween.Sequence();
            // Half a second toward the target and half a second back, repeating indefinitely (-1)
            // until the sequence is killed.
            this.pointingSequence.Append(this.selfRectTransform.DOLocalMove(vector, 0.5f, false).SetEase(Ease.InOutSine)).Append(this.selfRectTransform.DOLocalMove(this.defaultLocalPosition, 0.5f, false).SetEase(Ease.InOutSine)).SetLoops(-1);
        });
    }






    private void ConfigureDismissal()
    {
        this.selfSelectable.OnPointerClickAsObservable().Subscribe(delegate (PointerEventData _)
        {
            this.Dismiss();
        }).AddTo(this);
        if (base.anchor.TargetAsSelectable != null)
        {
            // AddTo(this) ends both click subscriptions when this view is destroyed.
            base.anchor.TargetAsSelectable.OnPointerClickAsObservable().Subscribe(delegate (PointerEventData _)
            {
                this.Dismiss();
            }).AddTo(this);
        }
    }
}
