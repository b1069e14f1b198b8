using UnityEngine;

/// <summary>
/// One note in voice line, holding <see cref="VoiceNote3DBlock"/>, handling pool allocation, collecting and
/// positioning.
/// </summary>
public class VoiceNote : MonoBehaviour
{
    [SerializeField]
    private GameObjectPool voiceNoteBlockPool;

    /// <summary>
    /// This is null until ReserveNote runs, and every method below that touches the block requires
    /// it.
    /// </summary>
    public VoiceNote3DBlock VoiceNote3DBlock { get; private set; }

    /// <summary>
    /// Gets If the voice note is explicitly tagged for filling or not.
    /// </summary>
    public bool NoteFillingEnabled { get; set; }

    /// <summary>
    /// Get a new <see cref="VoiceNote3DBlock"/> instance from the pool.
    /// </summary>
    /// <returns>A reference to the created note block.</returns>
    private VoiceNote3DBlock GetNoteBlockInstance()
    {
        GameObject noteObject = voiceNoteBlockPool.GetFromPool();

        Transform instanceTransform = noteObject.transform;
        // The pooled block is re-parented and reset to unit scale and zero position, so nothing
        // from its previous owner carries over.
        instanceTransform.parent = transform;

        instanceTransform.localScale = Vector3.one;
        instanceTransform.localPosition = Vector3.zero;

        var voiceNoteBlock = noteObject.GetComponent<VoiceNote3DBlock>();
        voiceNoteBlock.enabled = true;
        // The flag is copied when the block is reserved. Changing NoteFillingEnabled later does
        // not affect the current block.
        voiceNoteBlock.NoteFillingEnabled = NoteFillingEnabled;

        return voiceNoteBlock;
    }

    /// <summary>
    /// Release note instance to the specified pool.
    /// </summary>
    public void ReleaseNoteBlockInstance()
    {
        // The property keeps pointing at the released block, so ReserveNote must run again before
        // the setters are used. Its position is reset after it is returned to the pool.
        GameObject noteBlockGameObject = VoiceNote3DBlock.gameObject;
        VoiceNote3DBlock.enabled = false;
        voiceNoteBlockPool.ReturnToPool(noteBlockGameObject);

        noteBlockGameObject.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Set notes tilt angle.
    /// </summary>
    /// <param name="midiAngle">Midi angle.</param>
    public void SetNotesTiltAngle(float midiAngle)
    {
        // The -90 offset means a midiAngle of 90 gives no Z rotation.
        VoiceNote3DBlock.transform.SetRotationZ(midiAngle - 90f);
    }

    /// <summary>
    /// Set Y position of the note.
    /// </summary>
    /// <param name="yPosition">Y position.</param>
    public void SetNoteVerticalPosition(float yPosition)
    {
        VoiceNote3DBlock.VerticalPosition = yPosition;
    }

    /// <summary>
    /// Set note position transposed.
    /// </summary>
    /// <param name="positionTransposed">Transposed position.</param>
    public void SetNotePositionTransposed(int positionTransposed)
    {
        // This writes the same field as SetMidiNoteOffset, so whichever call comes last wins.
        VoiceNote3DBlock.MidiNoteOffset = positionTransposed;
    }

    /// <summary>
    /// Set midi note base.
    /// </summary>
    /// <param name="midiNoteBase">Midi note base.</param>
    public void SetMidiNoteBase(int midiNoteBase)
    {
        VoiceNote3DBlock.MidiNoteBase = midiNoteBase;
    }

    /// <summary>
    /// Set midi note offset.
    /// </summary>
    /// <param name="midiNoteOffset">Midi note offset.</param>
    public void SetMidiNoteOffset(int midiNoteOffset)
    {
        VoiceNote3DBlock.MidiNoteOffset = midiNoteOffset;
    }

    /// <summary>
    /// Set note color.
    /// </summary>
    /// <param name="noteColor">New note color.</param>
    public void SetNoteColor(Color32 noteColor)
    {
        VoiceNote3DBlock.SetNoteColor(noteColor);
    }

    public void SetNoteWidth(float noteWidth)
    {
        VoiceNote3DBlock.SetNoteWidth(noteWidth);
    }

    /// <summary>
    /// Reserve the note from pool.
    /// </summary>
    public void ReserveNote()
    {
        VoiceNote3DBlock = GetNoteBlockInstance();
    }

    public void SetGradualFillerParameters(PlaybackTimeTo3DVoicePositionMapper timeToPositionMapper, float width, float fillingTimeMs)
    {
        VoiceNote3DBlock.SetGradualFillerParameters(timeToPositionMapper, width, fillingTimeMs);
    }

    public void ShowOnsetNotation(OnsetNotationType? onsetNotationType)
    {
        VoiceNote3DBlock.VoiceNote3DExpression.ShowExpression(onsetNotationType);
    }
}
