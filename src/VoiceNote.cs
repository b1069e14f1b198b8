/*
 * Holds one pooled VoiceNote3DBlock for a voice note and forwards position, pitch, label, lyric,
 * colour, width, filler and onset settings to it. ReserveNote must run first, since every
 * forwarding method reads the VoiceNote3DBlock property. ReleaseNoteBlockInstance hands the block
 * back to the pool.
 */
using UnityEngine;

using static VoiceBlocks;

public class VoiceNote : MonoBehaviour
{
    [SerializeField] private GameObjectPool voiceNoteBlockPool;

    public VoiceNote3DBlock VoiceNote3DBlock { get; private set; }

    /// <summary>
    /// Copied into the block only when ReserveNote fetches it, so set this before reserving.
    /// </summary>
    public bool NoteFillingEnabled { private get; set; }

    /// <summary>
    /// Re-parents the pooled object under this note and resets its scale and local position, so a
    /// reused block does not keep earlier transforms.
    /// </summary>
    private VoiceNote3DBlock GetNoteBlockInstance()
    {
        GameObject voiceNoteGameObject = voiceNoteBlockPool.GetFromPool();

        Transform voiceNoteTransform = voiceNoteGameObject.transform;

        voiceNoteTransform.parent = this.transform;

        voiceNoteTransform.localScale = Vector3.one;

        voiceNoteTransform.localPosition = Vector3.zero;

        VoiceNote3DBlock noteBlock = voiceNoteGameObject.GetComponent<VoiceNote3DBlock>();

        noteBlock.enabled = true;

        noteBlock.NoteFillingEnabled = NoteFillingEnabled;

        return noteBlock;
    }

    public void ReleaseNoteBlockInstance()
    {
        GameObject voiceNoteGameObject = VoiceNote3DBlock.gameObject;

        VoiceNote3DBlock.enabled = false;

        voiceNoteBlockPool.ReturnToPool(voiceNoteGameObject);

        // The reset happens after the object is handed back, so it reaches the pool before its
        // position is cleared.
        voiceNoteGameObject.transform.localPosition = Vector3.zero;
    }

    public void SetNotesTiltAngle(float tilt)
    {
        // E.g. a tilt of 30 gives a local X rotation of −60.
        VoiceNote3DBlock.transform.SetLocalEulerAnglesX(tilt - 90);
    }

    public void SetNotePosition(float xCoordinate)
    {
        VoiceNote3DBlock.Position = xCoordinate;
    }

    /// <summary>
    /// Sets the same field as SetMidiNoteOffset.
    /// </summary>
    public void SetNotePositionTransposed(int offset)
    {
        VoiceNote3DBlock.MidiNoteOffset = offset;
    }

    public void SetNoteLabels(string[] labels)
    {
        // Only the first label is used; an empty array throws IndexOutOfRangeException.
        VoiceNote3DBlock.SetNoteLabelText(labels[0]);
    }

    public void SetMidiNoteBase(int midiNote)
    {
        VoiceNote3DBlock.MidiNoteBase = midiNote;
    }

    public void SetMidiNoteOffset(int midiNoteTransposeOffset)
    {
        VoiceNote3DBlock.MidiNoteOffset = midiNoteTransposeOffset;
    }

    public void SetNoteLyrics(string lyric)
    {
        VoiceNote3DBlock.SetNoteLyricsText(lyric);
    }

    public void UpdateNoteName()
    {
        // E.g. base 60 with offset 2 gives the name of MIDI note 62.
        var noteName = NoteNames.MidiNoteToNoteName(VoiceNote3DBlock.MidiNoteBase + VoiceNote3DBlock.MidiNoteOffset);

        VoiceNote3DBlock.SetNoteLabelText(noteName);

        VoiceNote3DBlock.UpdateLabels();
    }

    public void SetEventSuccess(bool successful)
    {
        VoiceNote3DBlock.SuccessfulEvent = successful;
    }

    public void SetNoteColor(Color32 color)
    {
        VoiceNote3DBlock.SetNoteColor(color);
    }

    public void SetNoteWidth(float musicScoreWidth)
    {
        VoiceNote3DBlock.SetNoteWidth(musicScoreWidth);
    }

    public void ReserveNote()
    {
        VoiceNote3DBlock = GetNoteBlockInstance();
    }

    public void SetGradualFillerParameters(PlaybackTimeTo3DVoicePositionMapper timeToPositionMapper, float musicScoreWidth, float playbackFetchInterval)
    {
        VoiceNote3DBlock.SetGradualFillerParameters(timeToPositionMapper, musicScoreWidth, playbackFetchInterval);
    }

    public void ShowOnsetNotation(OnsetNotationType? onsetNotationType)
    {
        VoiceNote3DBlock.VoiceNote3DExpression.ShowExpression(onsetNotationType);
    }
}
