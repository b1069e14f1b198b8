/*
 * Adapts a single 3D note block for the voice view. It places the block by local z, keeps labels
 * drawn over the filler and the note mesh, sizes the note and lyric labels, and decides whether
 * the note fills gradually. SetNoteWidth should come before SetGradualFillerParameters, because
 * the crossfade points are taken from the stored NoteWidth.
 */
using UnityEngine;

using MusicXMLUtils.Structure;

public class VoiceNote3DBlock : SingleNote3DBlock
{
    private const float NoteLabelMaximumPositionX = 0.6f;
    private const float RelativeCrossfadePointEnd = 0.9f;
    private const float RelativeCrossfadePointStart = 0.4f;
    private const float MaxNoteFillerColorFadeTimeMs = 150;

    [SerializeField] private TextMesh lyricsLabel;
    [SerializeField] private TextMesh lyricsLabelShadow;

    public bool SuccessfulEvent { private get; set; }

    /** Page coordinates **/
    private float position;
    /// <summary>
    /// Setting the position moves the block along local z, not x.
    /// </summary>
    public float Position
    {
        get => position;
        set
        {
            position = value;
            transform.SetLocalPositionZ(position);
        }
    }

    public VoiceNote3DExpression VoiceNote3DExpression;

    public int MidiNoteBase;
    public int MidiNoteOffset;

    private bool enoughTimeToFill; // Default is alright

    /// <summary>
    /// Higher orders draw on top: labels at 2, the filler and onset sprite at 1, and the note mesh
    /// at 0.
    /// </summary>
    public override void SetNoteGraphicsSortingOrder()
    {
        SetMeshRendererSortingOrder(NoteLabel, 2);
        SetMeshRendererSortingOrder(NoteLabelShadow, 2);
        SetMeshRendererSortingOrder(NoteFillerMeshFilter, 1);
        SetMeshRendererSortingOrder(NoteMeshFilter, 0);
        VoiceNote3DExpression.NoteOnset.SpriteRenderer.sortingOrder = 1; // Note onset is also below the lyrics
    }

    public override void SetNoteLabelText(string labelText, bool changeBaseText=true)
    {
        // Title text is not shown, so not updated
        NoteLabel.text = labelText;
        NoteLabelShadow.text = labelText;

        float noteLabelSize = 0.2f;

        NoteLabel.characterSize = noteLabelSize;
        NoteLabelShadow.characterSize = noteLabelSize;

        // UpdateLabels passes false, so it re-applies the stored text without rewriting it.
        if (changeBaseText) { NoteLabelText = labelText; }
    }
    
    public override void SetGradualFillerParameters(PlaybackTimeTo3DPositionMapper timeToPositionMapper, float musicScoreWidth, float playbackFetchInterval) 
    {
        TargetColor = (Color32) KeyboardFingerColor.SuccessfullChordColor();

        // E.g. an interval of 200 enables filling and 100 disables it; the comparison is strict,
        // so exactly 150 disables it.
        enoughTimeToFill = playbackFetchInterval > MaxNoteFillerColorFadeTimeMs;

        FillNoteGradually = NoteFillingEnabled && enoughTimeToFill; // Logic for pulling away default filling heavy tasks

        FillerWidth = musicScoreWidth; 

        this.TimeToPositionMapper = timeToPositionMapper; 

        // Maps the audio track's current playback position to x as the starting point for the
        // fill.
        PreviousPlaybackPositionX = TimeToPositionMapper.GetPosition(LanleTor.Instance.GetExerciseAudioTrack().CurrentPlaybackPositionInAir); // The latest playback position before we started this note

        // E.g. a width of 2 gives crossfade points at 0.8 and 1.8.
        CrossfadePointEnd = NoteWidth * RelativeCrossfadePointEnd;
        CrossfadePointStart = NoteWidth * RelativeCrossfadePointStart;
    }

    public override void SetNoteWidth(float musicScoreWidth, bool hasStartCap=true, bool hasEndCap=true)
    {
        NoteWidth = musicScoreWidth;

        HasStartCap = hasStartCap;
        HasEndCap = hasEndCap;

        var meshscaleFactors = GetMeshWidths(musicScoreWidth, hasStartCap, hasEndCap);

        SetNoteMeshHorizontalPositions(meshscaleFactors, NoteMesh);

        // A resized note starts with an empty filler.
        SetNoteFillerWidth(0, false, false);

        var width = musicScoreWidth * 0.5f;
        // E.g. width 3 puts the label at 0.6 and width 0.8 puts it at 0.4.
        width = Mathf.Min(width, NoteLabelMaximumPositionX);
        NoteLabel.transform.SetLocalPositionX(width);
    }

    public void SetNoteColor(Color32 color)
    {
        // A successful event that fills gradually keeps its fill colour; every other case takes
        // the new colour.
        if (!SuccessfulEvent || !FillNoteGradually) { SetNoteColor(color, true, false); }
    }

    public void SetNoteLyricsText(string labelText, bool changeBaseText=true)
    {
        // Title text is not shown, so not updated
        lyricsLabel.text = labelText;
        lyricsLabelShadow.text = labelText;

        float noteLabelSize = 0.2f;

        lyricsLabel.characterSize = noteLabelSize;
        lyricsLabelShadow.characterSize = noteLabelSize;
    }

    public override void UpdateLabels()
    {
        SetNoteLabelText(NoteLabelText, false);
    }
}
