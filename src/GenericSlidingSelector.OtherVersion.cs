using System.Collections;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A generic selector with selectable options.
/// GenericSlidingSelector component goes to the prefab root.
/// GenericSlidingSelectorOption component goes to the prefab option.
/// </summary>
public class GenericSlidingSelector : MonoBehaviour
{
    private const float AnimationDuration = 0.4f;

    [SerializeField]
    private RectTransform slider;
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

    /// <summary>
    /// Get the selection index that has changed. Can be received before it is ready.
    /// </summary>
    public IObservable<int> SelectedIndex
    {
        // Reselecting the current option emits nothing. Subscribers added before Start first
        // receive 0, the property's initial value.
        get { return this.selectedOptionIndex.DistinctUntilChanged(); }
    }

    /// <summary>
    /// Sets the option selected at the start.
    /// </summary>
    /// <param name="startIndex">Index of option to select at the start.</param>
    public void Initialize(int startIndex)
    {
        // This only takes effect if called before Start finishes waiting for the end of the first
        // frame.
        this.startIndex = startIndex;
    }

    /// <summary>
    /// Waits one frame so that Initialize calls made right after instantiation still apply, and so
    /// that option positions are laid out before the slider moves to one.
    /// </summary>
    private IEnumerator Start()
    {
        // Wait for end of the first frame of execution.
        yield return new WaitForEndOfFrame();

        // Options are collected once, and only active children are found. Options added later get
        // no click handling.
        this.options = this.GetComponentsInChildren<GenericSlidingSelectorOption>();

        foreach (var option in this.options)
        {
            option
                .OnPointerClickAsObservable()
                .Subscribe(
                pointer =>
                {
                    // Selection uses each option's serialized Index, not its order among siblings,
                    // so indices should be unique.
                    OnOptionSelected(option.Index, this.shouldAnimateSelection);
                    SfxController.PlaySfx(SfxController.SoundEffect.BUTTON_CLICK, 1f, false);
                }) 
                .AddTo(option);
        }

        // Initial layouting.
        this.OnOptionSelected(this.startIndex, false);
    }

    private void OnOptionSelected(int index, bool animate)
    {
        // The index is published even when no option carries it. In that case every option gets
        // the default color and the slider stays where it is.
        this.selectedOptionIndex.Value = index;

        GenericSlidingSelectorOption optionToSelect = null;

        foreach (var option in this.options)
        {
            if (option.Index == index)
            {
                option.Color = this.activeColor;
                optionToSelect = option;
            }
            else
            {
                option.Color = this.defaultColor;
            }
        }

        // Move sliding background.
        if (optionToSelect != null) 
            this.SlideTo(optionToSelect.RectTransform, animate);
    }

    private void SlideTo(RectTransform optionToSelectRect, bool animate)
    {
        // Kill(false) leaves the slider where the previous animation stopped, and the new
        // animation continues from there.
        if (tweenerSequence != null) 
            tweenerSequence.Kill(false);

        if (animate)
        {
            tweenerSequence = DOTween.Sequence();

            tweenerSequence
                .Append(slider.DOMove(optionToSelectRect.position, AnimationDuration))
                .Join(slider.DOSizeDelta(optionToSelectRect.sizeDelta, AnimationDuration))
                .SetEase(Ease.OutCubic);
        }
        else
        {
            slider.sizeDelta = optionToSelectRect.sizeDelta;
            slider.position = optionToSelectRect.position;
        }
    }
}
