/*
 * Specialises a single 3D note block for the voice line. It fixes the line width, moves the block
 * vertically, and draws the filler above the note mesh. It sets up the filler either for gradual
 * filling during playback or for a fixed width after an auto-pause result. Gradual filling
 * requires a fill time above 150 ms.
 */
using System;
using Drasaren.WelEvaluator;
using UnityEngine;

public class VoiceNote3DBlock : SingleNote3DBlock
{
    private const float RelativeCrossfadePointEnd = .9f;
    private const float RelativeCrossfadePointStart = .4f;
    private const float MaxNoteFillerColorFadeTimeMs = 150f;

    public VoiceNote3DExpression VoiceNote3DExpression;

    public int MidiNoteBase;
    public int MidiNoteOffset;

    private const float lineWidth = .9f;
    private float verticalPosition;

    public override float LineWidth
    {
        get { return lineWidth; }
    }

    public float VerticalPosition
    {
        get
        {
            return verticalPosition;
        }

        set
        {
            verticalPosition = value;
            transform.SetPositionY(verticalPosition);
        }
    }

    private bool enoughTimeToFill;

    public override void SetNoteGraphicsSortingOrder()
    {
        // Filler order 1 draws over note mesh order 0, so the fill shows on top.
        SetMeshRendererSortingOrder(NoteFillerMeshFilter, 1);
        SetMeshRendererSortingOrder(NoteMeshFilter, 0);
        VoiceNote3DExpression.NoteOnset.SpriteRenderer.sortingOrder = 1;
    }

    public override void SetGradualFillerParameters(PlaybackTimeTo3DPositionMapper timeToPositionMapper, float width, float fillingTimeMs)
    {
        TargetColor = ScoreUIColorConfig.VoiceNoteFillerColor;

        // A fill time of 150 ms or less is not animated, so 120 ms leaves FillNoteGradually false
        // even with filling enabled.
        enoughTimeToFill = fillingTimeMs > MaxNoteFillerColorFadeTimeMs;
        FillNoteGradually = NoteFillingEnabled && enoughTimeToFill;

        FillerWidth = width;
        TimeToPositionMapper = timeToPositionMapper;
        // Tracking starts at the X that the mapper gives for the current in-air playback position.
        PreviousPlaybackPositionX = TimeToPositionMapper.GetPosition(LanleTor.TrackedPlaybackPositionSourceService.Instance.CurrentPlaybackPositionInAir);
        // Crossfade points are fractions of NoteWidth, so a 2-unit note gives a start of 0.8 and
        // an end of 1.8.
        CrossfadePointEnd = NoteWidth * RelativeCrossfadePointEnd;
        CrossfadePointStart = NoteWidth * RelativeCrossfadePointStart;
    }

    public void SetAutoPauseFillerParameters(EventSuccessAndTiming eventSuccessAndTiming,
        PlaybackTimeTo3DPositionMapper timeToPositionMapper)
    {
        // AcceptedDuration must have a value here, because reading Value of an empty nullable
        // throws.
        TimeSpan acceptedDuration = eventSuccessAndTiming.AcceptedDuration.Value;
        // For a 1000 ms event with 700 ms accepted, 300 ms remains, which exceeds 150, so the fill
        // is gradual.
        float timeToFillMs = (float)(eventSuccessAndTiming.Event.Time.Duration - acceptedDuration).TotalMilliseconds;

        FillNoteGradually = timeToFillMs > MaxNoteFillerColorFadeTimeMs;

        float actualEndPosition = timeToPositionMapper.GetPosition(eventSuccessAndTiming.Event.Time.Start + acceptedDuration);
        float startPosition = timeToPositionMapper.GetPosition(eventSuccessAndTiming.Event.Time.Start);
        float actualWidth = actualEndPosition - startPosition;

        // If the accepted width ends before the crossfade start, the note is shown in the disabled
        // colour and the underlying note colour fades.
        if (actualWidth < CrossfadePointStart)
        {
            SetNoteColor(ScoreUIColorConfig.DisabledNoteColor);
            ColorfadeUnderLyingNote();
        }

        SetNoteFillingToValue(actualWidth, acceptedDuration);
    }

    public override void SetNoteWidth(float noteWidth, bool hasStartCap = true, bool hasEndCap = true)
    {
        NoteWidth = noteWidth;

        HasStartCap = hasStartCap;
        HasEndCap = hasEndCap;

        Vector3 meshWidths = GetMeshWidths(noteWidth, hasStartCap, hasEndCap);
        SetNoteMeshHorizontalPositions(meshWidths, NoteMesh);

        // Each width change resets the filler to zero width with no caps.
        SetNoteFillerWidth(0, false, false);
    }

    public override void NoteColorFadeRoutine()
    {
        if (ColorFade < 1)
        {
            // ColorFade rises by about 10 per second, so a full fade takes roughly 0.1 s.
            ColorFade += Time.smoothDeltaTime * 10f;

            if (ColorFade >= 1)
            {
                PreviouslySetColor = TargetColor;
                NextApplicableColorFade = ColorFade;
            }
            else if (ColorFade > NextApplicableColorFade)
            {
                PreviouslySetColor = Color32.Lerp(StartColor, TargetColor, ColorFade);
                NextApplicableColorFade = ColorFade + 0.1f;
            }

            SetMeshColors(PreviouslySetColor, VertexColorBuffer, NoteMesh);
        }
    }

    public void SetNoteColor(Color32 noteColor)
    {
        // Applies the colour to all sub-meshes of the note.
        SetNoteColor(noteColor, consistingOfMultipleSubMeshes: true);
    }
}
