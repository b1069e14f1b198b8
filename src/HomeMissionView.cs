/*
 * Mission view that fills the title and sets the slider to the completion rate after the base
 * fill.
 */
#pragma warning disable 0649
using UnityEngine;
using UnityEngine.UI;

public class HomeMissionView : HomeMissionViewBase
{
    [SerializeField] private Slider progressSlider;

    protected override void Populate(bool skipAnimation)
    {
        base.Populate(skipAnimation);

        title.text = Mission.Title;
        progressSlider.value = Mission.CompletionRate;
    }
}
