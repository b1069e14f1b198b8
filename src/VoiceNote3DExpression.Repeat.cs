/// <summary>
/// Forwards an optional onset notation type to the note's onset display.
/// </summary>
public class VoiceNote3DExpression : SingleNote3DExpression
{
    public VoiceNoteOnset NoteOnset;

    public void ShowExpression(OnsetNotationType? note)
    {
        NoteOnset.SetOnset(note);
    }
}
