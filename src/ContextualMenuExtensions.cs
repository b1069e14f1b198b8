/*
 * Extension helpers that build a contextual menu or rich label dialog anchored to a Selectable.
 * Each passes the chosen side and offset into a new YUIFloatingBoxAnchor, with null as its second
 * argument.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public static class ContextualMenuExtensions
{
    public static YUIContextualMenu<TKey> BindContextualMenu<TKey>(this Selectable @this, System.Collections.Generic.List<ContextualAction<TKey>> Actions, YUIFloatingBoxAnchor.Side AnchorPos = YUIFloatingBoxAnchor.Side.Top, float Offset = 0)
    {
        // Nothing is shown yet; the menu creates its view the first time it is shown.
        return new YUIContextualMenu<TKey>(Actions, new YUIFloatingBoxAnchor(@this, null, AnchorPos, Offset));
    }

    public static RichLabelDialog CreateRichLabelDialog(this Selectable @this, ExerciseDataNew label, System.Collections.Generic.List<COcPRfe> Actions, YUIFloatingBoxAnchor.Side AnchorPos = YUIFloatingBoxAnchor.Side.Top, float Offset = 0)
    {
        // Forwards to the overload below with a null model.
        return CreateRichLabelDialog(@this, label, null, Actions, AnchorPos, Offset);
    }

    public static RichLabelDialog SingleMenuRichLabelDialog(this Selectable @this, Song label, System.Collections.Generic.List<COcPRfe> Actions, YUIFloatingBoxAnchor.Side AnchorPos = YUIFloatingBoxAnchor.Side.Top, float Offset = 0)
    {
        // Forwards with a null model; the overload it reaches builds the same RichLabelDialog type
        // as CreateRichLabelDialog, differing only in taking a Song as the label.
        return SingleMenuRichLabelDialog(@this, label, null, Actions, AnchorPos, Offset);
    }

    public static RichLabelDialog CreateRichLabelDialog(this Selectable @this, ExerciseDataNew label, Privaren.Models.SongTask model, System.Collections.Generic.List<COcPRfe> Actions, YUIFloatingBoxAnchor.Side AnchorPos = YUIFloatingBoxAnchor.Side.Top, float Offset = 0)
    {
        return new RichLabelDialog(label, model, Actions, new YUIFloatingBoxAnchor(@this, null, AnchorPos, Offset));
    }

    public static RichLabelDialog SingleMenuRichLabelDialog(this Selectable @this, Song label, Privaren.Models.SongTask model, System.Collections.Generic.List<COcPRfe> Actions, YUIFloatingBoxAnchor.Side AnchorPos = YUIFloatingBoxAnchor.Side.Top, float Offset = 0)
    {
        return new RichLabelDialog(label, model, Actions, new YUIFloatingBoxAnchor(@this, null, AnchorPos, Offset));
    }
}
