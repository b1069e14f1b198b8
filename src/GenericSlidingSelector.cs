using System.Linq;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine;
using System.Collections;

/// <summary>
/// Summary: The GenericSlidingSelector is a generic UI component that highlights an active option and provides basic visuals to help the user identify the active option.
/// The class relies on contextual knowledge related to GenericSlidingSelectorOption which is the UI component that is may be selected by the user.
/// </summary>
public class GenericSlidingSelector : MonoBehaviour
{
    private const float AnimationDuration = 0.4f;

    /// <summary>
    /// Summary: the rect transform of the element responsible for automatically animating and highlighting the active option to the user
    /// </summary>
    [SerializeField]
    private RectTransform slider;

    /// <summary>
    /// Summary: The default index selected by the user may be determined by this member.
    /// Mechanica: Once the class has been assigned Initialize(int newStartIndex) the slider will slide to the Option mapping to the index and set that option to be active by setting the option to be highlighted and checked.
    /// </summary>
    [SerializeField]
    private int startIndex;

    [SerializeField]
    private Color defaultColor;

    [SerializeField]
    private Color activeColor;

    private Sequence tweenerSequence;

    private GenericSlidingSelectorOption[] options;

    [SerializeField]
    private bool shouldAnimateSelection = true;

    private readonly ReactiveProperty<int> selectedOptionIndex = new ReactiveProperty<int>();

    public IObservable<int> SelectedIndex
    {
        // Subscribers get the current index at once, which is 0 until the first selection.
        get { return selectedOptionIndex.DistinctUntilChanged(); }
    }

    public void Initialize(int newStartIndex)
    {
        startIndex = newStartIndex;
    }

    public void Select(int index, bool shouldAnimate)
    {
        OnOptionSelected(index, shouldAnimate);
    }

    private IEnumerator Start()
    {
        // Options are collected and snapped only after the frame ends, so positions and sizes are
        // read after layout.
        yield return new WaitForEndOfFrame();

        // Select must not be called before this runs, since options is null until then.
        options = GetComponentsInChildren<GenericSlidingSelectorOption>();
        foreach (var option in options)
        {
            option
                .OnPointerClickAsObservable()
                .Subscribe(opt =>
                {
                    OnOptionSelected(option.Index, shouldAnimateSelection);
                })
                .AddTo(option);
        }

        // Initialize only changes the first selection if it is called before this point.
        OnOptionSelected(startIndex, false);
    }

    private void OnOptionSelected(int index, bool shouldAnimate)
    {
        // An index that matches no option is still published. All options then get defaultColor
        // and the slider stays put.
        selectedOptionIndex.Value = index;

        GenericSlidingSelectorOption activeOption = null;
        foreach (var option in options)
        {
            if (option.Index == index)
            {
                option.Color = activeColor;
                activeOption = option;
            }
            else
            {
                option.Color = defaultColor;
            }
        }

        if (activeOption != null)
        {
            SlideTo(activeOption.RectTransform, shouldAnimate);
        }
    }

    private void SlideTo(RectTransform target, bool shouldAnimate)
    {
        if (tweenerSequence != null)
        {
            // Stops a previous slide so a quick second tap doesn't fight the first.
            tweenerSequence.Kill();
        }

        if (shouldAnimate)
        {
            tweenerSequence = DG.Tweening.DOTween.Sequence();
            // The ease is set on the sequence, so the move and resize share one curve.
            tweenerSequence.Append(slider.DOMove(target.position, AnimationDuration)).Join(slider.DOSizeDelta(target.sizeDelta, AnimationDuration)).SetEase(Ease.OutCubic);
        }
        else
        {
            slider.sizeDelta = target.sizeDelta;
            slider.position = target.position;
        }
    }
}
