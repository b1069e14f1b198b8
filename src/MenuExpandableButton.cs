/*
 * A menu button that expands to reveal a row of child MenuButtons, one per action in its
 * OnClickMenuExpandableButtonAction. The children share this button's own inner highlight. While
 * this button is focused, Update eases the expandable area open and fades it in. Unfocusing it
 * also clears the inner highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Drasaren.DSPUtilities;

public class MenuExpandableButton : MenuButtonBase<OnClickMenuExpandableButtonAction>
{
    public LayoutElement ExpandableArea;
    public RectTransform ButtonContainer;
    public CanvasGroup ExpandableCanvasGroup;

    public MenuButtonHighlight Highlight;
    public MenuButton ButtonPrefab;
    List<MenuButton> buttons = new List<MenuButton>();

    protected override void Initialize()
    {
        Text.text = ButtonAction.Text;
        foreach (var action in ButtonAction.Actions)
        {
            // Every child is initialized with the inner Highlight, so selecting one child
            // unfocuses its siblings.
            var curButton = InstantiateExtensions.InstantiateAndPrepare(ButtonContainer, ButtonPrefab);
            curButton.Initialize(Highlight, action);

            buttons.Add(curButton);
        }
    }

    protected override void FireCallback()
    {
        // Focusing the group clicks its default child, else its first. With no actions, this index throws.
        int index = System.Array.FindIndex(ButtonAction.Actions, action => action.IsDefault);
        buttons[index >= 0 ? index : 0].OnClicked();
    }

    void Update()
    {
        // Target width is the full container width when focused and 0 otherwise.
        float destPreferredWidth = Focused ? ButtonContainer.rect.width : 0;
        float? newPreferredWidth = Interpolation.Step(ExpandableArea.preferredWidth, destPreferredWidth);
        {
            if (newPreferredWidth.HasValue)
            {
                ExpandableArea.preferredWidth = newPreferredWidth.Value;
                // Alpha follows the opening fraction. For example, 60 of a 120-wide container
                // gives 0.5.
                ExpandableCanvasGroup.alpha = newPreferredWidth.Value / ButtonContainer.rect.width;
            }
        }
    }

    protected override void Unfocus()
    {
        base.Unfocus();
        // Clearing here also runs the focused child's Unfocus. It runs on the first Initialize
        // too, because the base Initialize unfocuses first.
        this.Highlight.Clear();
    }
}
