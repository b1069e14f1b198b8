/*
 * Creates small floating message boxes placed on one side of a UI element, with the arrow on the
 * opposite side pointing back at it. Create instantiates a shared prototype loaded from Resources,
 * stores the settings and defers placement by one frame through Setup. Anchor then computes the
 * position and picks the arrow, and Show fades the box in, optionally looping a pointing move. An
 * annotation bound to a trigger Selectable is toggled by taps on mobile or by hover on standalone
 * and is only deactivated when hidden. An annotation without a trigger is destroyed when hidden.
 * Static registries group annotations by tag so that, when the group's attribute is set,
 * dismissing one member dismisses the whole group.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIAnnotationAnchor = YUIFloatingBoxAnchor.Side;
using UIAnnotationGroupAttrs = AnnotationGroupProperties;

[RequireComponent(typeof(RectTransform), typeof(CanvasGroup), typeof(Selectable))]
public sealed class UIAnnotation : MonoBehaviour
{
    private static readonly YLog Log = new YLog("UIAnnotation");
    /// <summary>
    /// This is the distance, in local units, that the pointing loop moves the box toward the parent
    /// and back.
    /// </summary>
    private const float PointingOffset = 5F;

    /// <summary>
    /// Tags are keyed here by RegisterGroup. Tag refuses any key that is missing, so every tagged
    /// annotation has both a member list and attributes.
    /// </summary>
    private static readonly Dictionary<string, List<UIAnnotation>>      TaggedGroups     = new Dictionary<string, List<UIAnnotation>>();
    private static readonly Dictionary<string, UIAnnotationGroupAttrs> GroupAttributes  = new Dictionary<string, UIAnnotationGroupAttrs>();

    private static UIAnnotation prototype;
    
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Button selfSelectable;
    [SerializeField] private Text label;
    [SerializeField] private HorizontalLayoutGroup mainLayoutGroup;
    [SerializeField] private Image boxImage;
    
    [SerializeField, Tooltip("Indices should go like: 0 -> Top, 1 -> Right, 2 -> Bottom, 3 -> Left")]
    private RectTransform[] arrows;
    
    [SerializeField, Tooltip("Indices should go like: 0 -> Top, 1 -> Right, 2 -> Bottom, 3 -> Left")]
    private Image[] arrowImages;

    private RectTransform parent;
    private UIAnnotationAnchor anchor;
    private float anchorOffset;

    private Vector3 defaultLocalPosition;

    private bool isShownOnStart = true;
    private bool shouldUsePointingAnimation;
    private bool wasDismissed;
    private Selectable trigger;
    private string annotationTag;
    private Tweener fadeTweener;
    private Sequence pointingSequence;

    private CompositeDisposable disposables = new CompositeDisposable();
    
    /// <summary>
    /// The prototype is loaded from Resources by the class name on first use and then cached.
    /// </summary>
    private static UIAnnotation Prototype
    {
        get { return prototype == null ? (prototype = Resources.Load<UIAnnotation>(nameof(UIAnnotation))) : prototype; }
    }
    
    public bool IsVisible
    {
        get;
        private set;
    }

    /// <summary>
    /// Setting the colour tints the box and every arrow so they match.
    /// </summary>
    private Color Color
    {
        set
        {
            boxImage.color = value;

            foreach (var arrowImage in arrowImages)
            {
                arrowImage.color = value;
            }
        }

        get { return boxImage.color; }
    }

    private string Message
    {
        set { label.text = value; }
    }

    /// <summary>
    /// Placement is not done here. Setup waits one frame so layout can settle before Anchor reads
    /// sizes.
    /// </summary>
    public static UIAnnotation Create(RectTransform parent, string message, UIAnnotationAnchor anchor, bool usePointingAnimation, float anchorOffset = 0F, Color32? color = null)
    {
        var annotation = parent.InstantiateUGUI(Prototype);
        annotation.parent = parent;
        annotation.name = "[UIAnnotation]";
        annotation.anchor = anchor;
        annotation.anchorOffset = anchorOffset;
        annotation.shouldUsePointingAnimation = usePointingAnimation;
        annotation.Message = message;

        if (color != null)
        {
            annotation.Color = color.Value;
        }
        
        annotation.Setup();

        return annotation;
    }
    public static UIAnnotation Create(Selectable owner, string message, UIAnnotationAnchor anchor, bool isShownOnStart, bool usePointingAnimation, float anchorOffset = 0F, Color32? color = null)
    {
        // The flag set below still takes effect because Setup reads it only when its one-frame
        // timer fires.
        var annotation = Create(owner.GetComponent<RectTransform>(), message, anchor, usePointingAnimation, anchorOffset, color);
        annotation.isShownOnStart = isShownOnStart;
        annotation.SetTrigger(owner);

        return annotation;
    }
    
    /// <summary>
    /// Registering again keeps the existing members and only replaces the attributes.
    /// </summary>
    public static string RegisterGroup(string groupTag, UIAnnotationGroupAttrs attributes)
    {
        if (!TaggedGroups.ContainsKey(groupTag))
        {
            TaggedGroups.Add(groupTag, new List<UIAnnotation>());
        }
        
        GroupAttributes[groupTag] = attributes;
        
        return groupTag;
    }

    /// <summary>
    /// Tagging with a new tag moves the annotation out of its old group first. An empty tag throws.
    /// An unregistered tag is logged and the annotation is left as it was.
    /// </summary>
    public UIAnnotation Tag(string tag)
    {
        if (string.IsNullOrEmpty(tag))
        {
            throw new ArgumentException("[UIAnnotation] The provided tag should have a non-empty value.");
        }
        
        if (tag.Equals(annotationTag))
        {
            Log.Warning("The annotation is already tagged with '{0}'.", tag);
            
            return this;
        }
        
        if (!TaggedGroups.ContainsKey(tag))
        {
            Log.Error("Can't tag this annotation because there's no group registered for the tag '{0}'.", tag);

            return this;
        }
        
        Untag();
        TaggedGroups[tag].Add(this);
        
        annotationTag = tag;

        return this;
    }
    
    public void Dismiss()
    {
        if (!IsVisible)
        {
            return;
        }

        // When the group dismisses all, the annotation is hidden through the group call, which
        // includes this member. Otherwise only this annotation is hidden.
        var shouldDismiss = !TryApplyingGroupAttribute(UIAnnotationGroupAttrs.SingleMemberDismissesAll);

        if (shouldDismiss)
        {
            OnDismissed();
        }
    }
    
    private void Start()
    {
        // An annotation not yet shown starts transparent and inactive, so Fade has a zero-alpha
        // start point.
        if (!IsVisible)
        {
            canvasGroup.alpha = 0F;
            gameObject.SetActive(false);
        }

        selfSelectable.onClick.AddListener(Dismiss);
    }

    /// <summary>
    /// IsVisible changes at once, before the fade ends, so repeated calls with the same value do
    /// nothing while a fade is running.
    /// </summary>
    private void Show(bool show)
    {
        if (IsVisible == show)
        {
            return;
        }
        
        if (show)
        {
            rectTransform.localPosition = defaultLocalPosition;
            Fade(1F);
        }
        else
        {
            Fade(0F, () =>
            {
                // An annotation with a trigger can be shown again, so it is only deactivated. An
                // annotation without one is destroyed.
                if (trigger != null)
                {
                    gameObject.SetActive(false);
                    if (pointingSequence != null)
                    {
                        pointingSequence.Kill(false);
                    }
                }
                else
                {
                    Destroy(gameObject);
                }
            });
        }

        IsVisible = show;
    }

    /// <summary>
    /// The offset points back at the parent. For example, a Top annotation dips 5 units down and
    /// returns, 0.5 seconds each way, looping without end.
    /// </summary>
    private void AnimatePointing()
    {
        var pointingPosition = defaultLocalPosition;

        switch (anchor)
        {
            case UIAnnotationAnchor.Top: pointingPosition += Vector3.down * PointingOffset; break;
            case UIAnnotationAnchor.Right: pointingPosition += Vector3.left * PointingOffset; break;
            case UIAnnotationAnchor.Bottom: pointingPosition += Vector3.up * PointingOffset; break;
            case UIAnnotationAnchor.Left: pointingPosition += Vector3.right * PointingOffset; break;
        }

        if (pointingSequence != null)
        {
            pointingSequence.Kill(false);
        }

        pointingSequence = DOTween.Sequence()
            .Append(rectTransform.DOLocalMove(pointingPosition, 0.5F).SetEase(Ease.InOutSine))
            .Append(rectTransform.DOLocalMove(defaultLocalPosition, 0.5F).SetEase(Ease.InOutSine))
            .SetLoops(-1);
    }

    private void Setup()
    {
        // We need to wait until arrows get activated and everything resizes
        this.disposables.Add(Observable.TimerFrame(1, FrameCountType.EndOfFrame).Subscribe(_ =>
        {
            Anchor();

            // When not shown on start, the annotation stays hidden until its trigger shows it.
            if (isShownOnStart)
            {
                Show(true);

                if (shouldUsePointingAnimation)
                {
                    AnimatePointing();
                }
            }
        }));
    }

    /// <summary>
    /// The parent's pivot is used as the local origin, and the box pivot is set on the edge that
    /// faces the parent. For example, with a parent of size 100×40 and pivot (0.5, 0.5), Top gives
    /// pivot (0.5, 0) and position (0, 20 + anchorOffset), so the box's bottom edge sits on the
    /// parent's top edge.
    /// </summary>
    private void Anchor()
    {
        var parentPivot = parent.pivot;
        var parentSize  = parent.sizeDelta;
        
        rectTransform.localPosition = Vector2.zero;
        
        switch (anchor)
        {
            case UIAnnotationAnchor.Top:
                
                rectTransform.pivot = new Vector2(0.5F, 0F);
                rectTransform.localPosition += Vector3.Scale(parentSize, new Vector3(0F, 1F - parentPivot.y)) + (Vector3.up * anchorOffset);
                mainLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                break;
               
            case UIAnnotationAnchor.Right:
                
                rectTransform.pivot = new Vector2(0F, 0.5F);
                rectTransform.localPosition += Vector3.Scale(parentSize, new Vector3(1F - parentPivot.x, 0F)) + (Vector3.right * anchorOffset);
                mainLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
                break;
            
            case UIAnnotationAnchor.Bottom:
                
                rectTransform.pivot = new Vector2(0.5F, 1F);
                rectTransform.localPosition += -Vector3.Scale(parentSize, new Vector3(0F, parentPivot.y)) + (Vector3.down * anchorOffset);
                mainLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                break;
            
            case UIAnnotationAnchor.Left:
                
                rectTransform.pivot = new Vector2(1F, 0.5F);
                rectTransform.localPosition += -Vector3.Scale(parentSize, new Vector3(parentPivot.x, 0F)) + (Vector3.left * anchorOffset);
                mainLayoutGroup.childAlignment = TextAnchor.MiddleRight;
                break;
        }
        
        // Show and AnimatePointing both return to this stored position.
        defaultLocalPosition = rectTransform.localPosition;

        var oppositeAnchor = anchor.GetOppposite();

        // The arrows array is indexed by the enum value, so its order must match the enum values.
        // Only the arrow on the opposite side is active; for example, a Top box shows its Bottom
        // arrow, pointing down at the parent.
        foreach (UIAnnotationAnchor valAnchor in Enum.GetValues(typeof(UIAnnotationAnchor)))
        {
            arrows[(int) valAnchor].gameObject.SetActive(valAnchor == oppositeAnchor);
        }
    }

    private void SetTrigger(Selectable owner)
    {
        trigger = owner;

        // On mobile, each tap on the trigger toggles visibility. On standalone, hover is wired now
        // only when the annotation starts hidden; otherwise it is wired after the first dismissal.
        if (PlatformDefines.Mobile)
        {
            disposables.Add(trigger.OnPointerClickAsObservable().Subscribe(_ => Show(!IsVisible)));
        }
        else if (!isShownOnStart)
        {
            TryEnablingStandaloneInteraction();
        }
    }

    private void OnDismissed()
    {
        Show(false);

        // The flag keeps the hover subscriptions from being added more than once.
        if (!wasDismissed)
        {
            OnDismissedFirstTime();
        }

        wasDismissed = true;
    }
    
    private void OnDismissedFirstTime()
    {
        if (isShownOnStart)
        {
            TryEnablingStandaloneInteraction();
        }
    }
    
    private void OnDestroy()
    {
        Untag();
        disposables.Dispose();
    }
    
    private void Untag()
    {
        if (string.IsNullOrEmpty(annotationTag))
        {
            return;
        }

        // The group list is found through the stored tag, which Tag only sets for a registered
        // group.
        TaggedGroups[annotationTag].Remove(this);
        annotationTag = null;
    }

    private void TryEnablingStandaloneInteraction()
    {
        if (!PlatformDefines.Standalone || trigger == null)
        {
            return;
        }

        // After this, the annotation takes no clicks and lets raycasts pass through, so its
        // visibility follows pointer enter and exit on the trigger.
        selfSelectable.interactable = canvasGroup.blocksRaycasts = false;
        disposables.Add(trigger.OnPointerEnterAsObservable().Subscribe(_ => Show(true)));
        disposables.Add(trigger.OnPointerExitAsObservable().Subscribe(_ => Dismiss()));
    }
    
    private bool TryApplyingGroupAttribute(UIAnnotationGroupAttrs attributeValue)
    {
        if (string.IsNullOrEmpty(annotationTag))
        {
            return false;
        }

        // This is a bit-flag test against the group's registered attributes.
        var hasAttribute = ((GroupAttributes[this.annotationTag] & attributeValue) != 0);
        
        if (!hasAttribute)
        {
            return false;
        }
        
        var groupMembers = TaggedGroups[annotationTag];
        
        switch (attributeValue)
        {
            case UIAnnotationGroupAttrs.SingleMemberDismissesAll:
            {
                // Every member is hidden, this one included. Members that are already hidden
                // return early in Show.
                groupMembers.ForEach(a => a.OnDismissed());
                break;
            }
        }

        return true;
    }
    
    /// <summary>
    /// The running fade is killed so two fades never run at once. The object is activated so a
    /// fade-in can be seen. The `this != null` check uses Unity's destroyed-object test to skip the
    /// callback after the object has been destroyed.
    /// </summary>
    private void Fade(float alpha, Action onFadeCompleted = null)
    {
        if (fadeTweener != null)
        {
            fadeTweener.Kill();
        }

        gameObject.SetActive(true);

        fadeTweener = canvasGroup.DOFade(alpha, 0.25F).OnComplete(() =>
        {
            if (this != null && onFadeCompleted != null)
            {
                onFadeCompleted();
            }
        });
    }
}
