/*
 * Passes an optional onset notation type to the attached onset display.
 */
using UnityEngine;

public class VoiceNote3DExpression : SingleNote3DExpression
{
    public VoiceNoteOnset NoteOnset;

    public void ShowExpression(OnsetNotationType? onsetType)
    {
        NoteOnset.SetOnset(onsetType);
    }
}
