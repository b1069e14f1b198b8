/*
 * Expands a top button to reveal child MenuButtons that share their own inner highlight. Focusing
 * it clicks the default child, and unfocusing clears the inner highlight.
 */
using Drasaren.DSPUtilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class MenuExpandableButton : MenuButtonBase<ExpandableMenuButtonAction>
{
    public LayoutElement ExpandableArea;
    public RectTransform ButtonContainer;
    public CanvasGroup ExpandableCanvasGroup;
    public MenuButtonHighlight Highlight;

    public MenuButton ButtonPrefab;

    private MenuButton defaultButton;
    private List<MenuButton> buttons = new List<MenuButton>();

    protected override void Initialize()
    {
        Text.text = ButtonAction.Text;

        foreach (MenuButtonAction action in ButtonAction.Actions)
        {
            // Each child action gets its own button instance under ButtonContainer.
            MenuButton button = InstantiationExtensions.InstantiateAndPrepare<MenuButton>(ButtonContainer, ButtonPrefab, false, null);
            button.Initialize(Highlight, action);
            if (action.IsDefault)
            {
                defaultButton = button;
            }

            buttons.Add(button);
        }

        // With no action flagged as default, the first child is used.
        if (defaultButton == null)
        {
            defaultButton = buttons[0];
        }
    }

    protected override void FireCallback()
    {
        // Focusing the parent also opens its default child.
        defaultButton.OnClicked();
    }

    private void Update()
    {
        // The area grows toward the container's width while focused and shrinks to 0 otherwise.
        // Alpha follows the fraction, so 60 of 200 gives 0.3.
        float endWidth = Focused ? ButtonContainer.rect.width : 0;
        float? newPosition = Interpolation.Step(ExpandableArea.preferredWidth, endWidth);
        if (newPosition.HasValue)
        {
            ExpandableArea.preferredWidth = newPosition.Value;
            ExpandableCanvasGroup.alpha = newPosition.Value / ButtonContainer.rect.width;
        }
    }

    protected override void Unfocus()
    {
        base.Unfocus();

        // Clearing the inner highlight unfocuses whichever child was active.
        Highlight.Clear();
    }
}
