using System;
using UnityEngine.EventSystems;

public class YUIButton : YUIAbstractButton
{
    private Action doOnClick;

    /// <summary>
    /// Overrides the click feedback flags inherited from the base button.
    /// </summary>
    public void Customize(bool doesMakeClickSound, bool doesPunchScaling, bool doesColorHighlighting)
    {
        this.doesMakeClickSound = doesMakeClickSound;
        this.doesPunchScaling = doesPunchScaling;
        this.doesColorHighlighting = doesColorHighlighting;
    }

    /// <summary>
    /// Sets the method to be executed when this button is clicked.
    /// </summary>
    /// <param name="callback">The method to execute on click.</param>
    public void DoOnClick(Action callback)
    {
        // Replaces any earlier callback; only one handler is kept, and null means clicks do
        // nothing extra.
        doOnClick = callback;
    }

    /// <inheritdoc />
    public override void OnPointerClick(PointerEventData eventData)
    {
        // Base click feedback runs before the custom callback.
        base.OnPointerClick(eventData);
        doOnClick?.Invoke();
    }

    /// <inheritdoc />
    protected override void Awake()
    {
        base.Awake();
        InitializeComponent();
    }
}
