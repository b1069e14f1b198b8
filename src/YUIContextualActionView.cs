using UniRx;
using UnityEngine;
using UnityEngine.UI;

using System;

/// <summary>
/// Represents an action that should be carried out either when the containing button menu is clicked or when this action's button is clicked.
/// A YUIContextualActionView is an individual action in the containing menu.
/// </summary>
public class YUIContextualActionView : YUIAbstractButton
{
    [SerializeField]
    private Text label;

    [SerializeField]
    private Image iconImage;

    /// <summary>
    /// The abstract action carried out by this view.
    /// </summary>
    private ContextualAction contextualAction;

    /// <summary>
    /// Used to get the icon sprite based off of the contextual action's icon key.
    /// </summary>
    private Func<ContextualActionIcon, Sprite> iconFactory;

    private Action selectionHandler;

    public void Initialize<TKey>(ContextualAction<TKey> contextualAction, Func<ContextualActionIcon, Sprite> iconFactory, IObserver<TKey> SelelectionObserver)
    {
        var selectionObserver = SelelectionObserver;
        this.contextualAction = contextualAction;
        this.iconFactory = iconFactory;
        this.selectionHandler = () =>
        {
            // The key is read at click time, so after a toggle the new key is emitted.
            selectionObserver.OnNext(contextualAction.Key);
        };

        // Each lock change enables or disables the button and refreshes the label and icon, which
        // is how toggled text appears. The subscription ends with this view.
        contextualAction.Locked.Subscribe(locked =>
        {
            SetInteractable(!locked);
            Populate();
        }).AddTo(this);
    }

    /// <inheritdoc />
    protected override void OnClick()
    {
        base.OnClick();
        this.selectionHandler();
    }

    private void Populate()
    {
        label.text = this.contextualAction.Label;
        iconImage.sprite = this.iconFactory(this.contextualAction.IconKey);
    }
}
