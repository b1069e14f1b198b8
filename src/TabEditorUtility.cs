using UnityEngine;

/// <summary>
/// Layout helpers of the tab editor's notation area (NotationObjectController): the margin kept
/// around the notation objects and the placing of popups next to the object they edit.
/// </summary>
public static class TabEditorUtility
{
    /// <summary>Margin in canvas units around the notation objects (the sources give no value).</summary>
    public const float NotationObjectCtrlMarginWidth = 20f;

    /// <summary>
    /// The string instrument a tab's MIDI instrument stands for: bass and ukulele programs give
    /// Bass and Ukulele, anything else (or no program) Guitar. MusicXML numbers the programs from
    /// 1, General MIDI from 0.
    /// </summary>
    public static Instrument GetDominantMusicInstrumentType(MusicXMLUtils.Structure.MidiInstrument midiInstrument)
    {
        int program;
        if (midiInstrument == null || !int.TryParse(midiInstrument.MidiProgram, out program))
        {
            return Instrument.Guitar;
        }
        program -= 1;
        if (MidiUtilities.InstrumentIsBass(program))
        {
            return Instrument.Bass;
        }
        if (MidiUtilities.InstrumentIsUkulele(program))
        {
            return Instrument.Ukulele;
        }
        return Instrument.Guitar;
    }

    /// <summary>Moves the transform down from its parent's top by the padding.</summary>
    public static void SetPaddingTop(this Transform transform, float padding)
    {
        var position = transform.localPosition;
        position.y = -padding;
        transform.localPosition = position;
    }

    /// <summary>
    /// Puts a popup at the world position of the target (e.g. a tab event), then shifts it by the
    /// offset in its own anchored coordinates.
    /// </summary>
    public static void PositionWithAnchorsRelativeTo(this RectTransform popup, RectTransform target, Canvas canvas, Vector2 offset = default(Vector2))
    {
        popup.position = target.position;
        popup.anchoredPosition = popup.anchoredPosition + offset;
    }
}
