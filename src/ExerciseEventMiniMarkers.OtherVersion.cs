/*
 * Draws a compact timeline of an exercise into a small texture, with one row per string (or a
 * split pitch range for piano) and a horizontal span per event, and hands that texture to the UI
 * component on the same object. RenderExercise and RenderTabMarkers reset the texture, draw yellow
 * vertical lines for sections or rehearsal marks, fill one-pixel-high bars for the notes, then
 * upload with RefreshTexture. RenderExercise also stores a MarkersDrawing, the color and row rules
 * for the current instrument, which RenderSingleEvent reuses to repaint one event later without
 * uploading. Every fill goes through a shared FillActionClass that writes pixels column by column
 * and can fade alpha toward a bar's end.
 */
using Drasaren.WelEvaluator;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Renders graphical representation of an exercise for minimap. Uses texture possibly rendered by UI.
/// </summary>
public class ExerciseEventMiniMarkers : MonoBehaviour
{
    /// <summary>
    /// Reused across renders while its height matches the needed row count; the row callbacks read
    /// its height, so it must exist before any marker is placed.
    /// </summary>
    Texture2D markersTexture;
    /// <summary>
    /// Set by RenderExercise and read by RenderSingleEvent, so RenderSingleEvent needs an earlier
    /// RenderExercise.
    /// </summary>
    MarkersDrawing markerDrawing;
    /// <summary>
    /// Filled by RenderExercise; MidiNoteToTextureVerticalPosition splits the texture into halves
    /// only when both ranges are non-null.
    /// </summary>
    Range<int> leftHandMidiNoteRange; // Only used with piano
    Range<int> rightHandMidiNoteRange; // Only used with piano

    public void RenderExercise(ExerciseSong song)
    {
        // Piano keeps this default of six rows; its rows come from the MIDI ranges rather than
        // from a string index.
        int stringCount = 6;
        if (ProfileManager.CurrentInstrument == Instrument.PIANO) {
            PianoKeysLighter.GetCurrentExerciseEventsMidiNoteRanges(
                song,
                out this.leftHandMidiNoteRange,
                out this.rightHandMidiNoteRange);

            this.markerDrawing = new MarkersDrawing(GetPianoColor, this.GetMidiNoteVerticalTexturePosition);
        }
        else
        {
            var openStringMidiNotes = song.GetWelEvaluator().GetOpenStringMidiNotes();
            // Negative open-string notes are left out, e.g. notes {40, 45, 50, 55, -1, -1} give
            // four rows.
            stringCount = openStringMidiNotes.Count(note => note >= 0);
            // Fretted instruments fade each bar toward its end, while piano bars keep a flat
            // alpha.
            this.markerDrawing = new MarkersDrawing(GetStringColor, this.GetStringVerticalTexturePosition, fadeOutEnd : true);
        }

        // Sizing comes before drawing because the vertical position callbacks read
        // markersTexture.height.
        var texture = SetupRenderingTexture(stringCount);
        ClearTexture(texture, ClearColor);
        // Section lines go down before the events, so note bars overwrite them where they cross.
        RenderSectionMarkers(song, texture);
        RenderAllExerciseEvents(song, markerDrawing, texture);
        // Pixel writes stay in the CPU copy until this upload.
        RefreshTexture();
    }

    public void RenderSingleEvent(ExerciseSong song, ExerciseEvent ev, Func<ExerciseEvent, int, Color> colorForString)
    {
        // Does not upload; the caller calls RefreshTexture, which lets several repaints share one
        // upload.
        MarkExerciseEvent(song, ev, this.markersTexture, colorForString, this.markerDrawing.VerticalPositionForString, this.markerDrawing.FadeOutEnd);
    }

    public void RenderTabMarkers(MusicScore.MusicScoreTab tab, MusicScoreTimeGrid timeGrid, TimeRange playbackRange)
    {
        // Counts every tuning entry, unlike RenderExercise, which skips negative open-string
        // notes.
        Texture2D texture = SetupRenderingTexture(tab.Tuning.OpenStringMidiNotes.Count);
        ClearTexture(texture, ClearColor);
        // markerDrawing is not changed here, so a later RenderSingleEvent still uses the rules
        // from the last RenderExercise.
        RenderTabMarkersToTexture(tab, timeGrid, playbackRange, texture);
        RefreshTexture();
    }

    public void RefreshTexture()
    {
        // Apply(false) uploads the pixel changes without building mipmaps, matching the
        // mipmap-free texture from CreateMarkersTexture.
        this.markersTexture.Apply(false);
    }

    Texture2D SetupRenderingTexture(Int32 height)
    {
        // A new texture is made only on first use or when the row count changes; otherwise the old
        // pixels stay until the caller clears them.
        if (this.markersTexture == null || this.markersTexture.height != height)
        {
            markersTexture = CreateMarkersTexture(height);
            SetTextureToRenderer(markersTexture);
        }
        return this.markersTexture;
    }

    void SetTextureToRenderer(Texture texture)
    {
        // A UITexture takes precedence; the UnityEngine.UI.Image path is used when no UITexture is
        // present.
        UITexture renderer = base.gameObject.GetComponent<UITexture>();
        if (renderer!= null)
        {
            renderer.material.mainTexture = texture;
            return;
        }

        base.gameObject.GetComponent<UnityEngine.UI.Image>().material.mainTexture = texture;
    }

    static void RenderSectionMarkers(ExerciseSong song, Texture2D texture)
    {
        var sectionsIndex = Enumerable.Range(0, song.GetSectionsCount());
        // Each section start becomes a 0..1 fraction of the playback range, which
        // DrawVerticalLines scales to a pixel column.
        var sectionsTimeFractionInExercise = sectionsIndex.Select(sectionIndex => song.GetFractionOnPlaybackRange(song.GetSectionStartTime(sectionIndex))).ToList();
        DrawVerticalLines(texture, sectionsTimeFractionInExercise, Color.yellow);
    }

    static void RenderAllExerciseEvents(ExerciseSong song, MarkersDrawing drawing, Texture2D texture)
    {
        int exerciseEventCount = song.GetExerciseEventCount();
        for (int i = 0; i < exerciseEventCount; i++)
        {
            MarkExerciseEvent(song, song[i], texture, drawing.ColorForString, drawing.VerticalPositionForString, drawing.FadeOutEnd);
        }
    }

    /// <summary>
    /// White with zero alpha, so cleared pixels are fully transparent.
    /// </summary>
    static readonly Color ClearColor = new Color(1f, 1f, 1f, 0f);
    /// <summary>
    /// One instance serves every fill; Prepare resets its texture, color and step before each
    /// rectangle.
    /// </summary>
    static readonly FillActionClass fillAction = new FillActionClass();

    static void MarkExerciseEvent(ExerciseSong song, ExerciseEvent ev, Texture2D texture, Func<ExerciseEvent, int, Color> colorForString, Func<ExerciseSong, ExerciseEvent, int, float> verticalPositionForString, bool fadeOutEnd)
    {
        if (ev.Type.IsMetaEvent())
        {
            return;
        }

        // Gives x and width in pixels; y and the height of 1 are placeholders, and the loop below
        // moves only y per string.
        var pos = GetTemporalPosition(ev.Time.Start, ev.Time.End, song.PlaybackRange, texture.width);
        // With fading, alpha drops by 1/(width+1) per column, e.g. a 9-pixel bar starting at alpha
        // 1 steps 1.0, 0.9 ... 0.2 and never reaches zero.
        float fadePerPixel = fadeOutEnd ? 1.0f / (pos.width + 1f) : 0f;

        int stringCount = ev.StringCount;
        IFrets strings = ev;
        for(int i = 0; i < stringCount; i++)
        {
            if (strings[i] < 0) // Unplayed string is not a marker
                continue;

            // The same rect is reused, so only the row changes between the strings of one event.
            pos.y = verticalPositionForString(song, ev, i);
            // Negating the positive fadePerPixel makes alpha decrease column by column.
            FillRectangle(texture,  pos, colorForString(ev, i), -fadePerPixel);
        }
    }

    static void RenderTabMarkersToTexture(MusicScore.MusicScoreTab tab, MusicScoreTimeGrid timeGrid, TimeRange playbackRange, Texture2D texture)
    {
        // Ticks become beats through ticks per quarter and then audio time through the time grid,
        // e.g. tick 960 at 480 ticks per quarter is beat 2.
        double beatsPerTick = 1.0d / tab.TicksPerQuarter;

        // Draw rehearsal mark positions
        var rehearsalMarkPositions = tab.TabMeasures
                                        .Where(measure => !string.IsNullOrEmpty(measure.GetRehearsalMark()))
                                        .Select(measure => timeGrid.GetAudioTimeForRolledOutBeatTime(measure.MeasureStartTick * beatsPerTick))
                                        .Select(time => (float)playbackRange.PositionToFractionOfRange(time))
                                        .ToList();

        DrawVerticalLines(texture, rehearsalMarkPositions, Color.yellow);

        // Draw tab events
        foreach (MusicScore.TabEvent tabEvent in tab.TabEvents)
        {
            // Calculate rectangle
            var rect = GetTemporalPosition(timeGrid.GetAudioTimeForRolledOutBeatTime(tabEvent.OnsetTick * beatsPerTick),
                                                     timeGrid.GetAudioTimeForRolledOutBeatTime(tabEvent.EndTick * beatsPerTick),
                                                     playbackRange,
                                                     texture.width);
            // Tab bars fade out for every instrument, with the same 1/(width+1) step as exercise
            // events.
            float fadePerPixel = -1f / (rect.width + 1);

            MusicScore.TabFrets frets = tabEvent.Frets;
            // A chord name, when present, colors every note of the event; otherwise the fixed
            // success color is used.
            Color? harmonyColor = new Color?();
            if (frets.Harmony != null)
            {
                harmonyColor = ColorHandler.GetChordPitchColor(frets.Harmony.GetDisplayString());
            }

            foreach (var tabNote in frets.Notes)
            {
                rect.y = StringIndexToTextureVerticalPosition(tabNote.StringAndFret.StringIndex, texture.height);
                var color = harmonyColor ?? ColorHandler.SuccessfullChordBlockColor;
                FillRectangle(texture, rect, color, fadePerPixel);
            }
        }
    }

    static Rect GetTemporalPosition(TimeSpan start, TimeSpan end, TimeRange playbackRange, Int32 textureWidth)
    {
        var rectangleStart = TimeToPixelPosition(start, playbackRange, textureWidth);
        var rectangleEnd = TimeToPixelPosition(end, playbackRange, textureWidth);
        return new Rect((float)rectangleStart, 0f, (float)(rectangleEnd - rectangleStart), 1f);
    }

    static float StringIndexToTextureVerticalPosition(Int32 stringIndex, Int32 textureHeight)
    {
        // Rows count down from the top because Texture2D row 0 is the bottom: with 6 rows, string
        // 0 is row 5 and string 5 is row 0, and higher indices clamp to row 0.
        Int32 position = textureHeight - 1 - stringIndex;
        return (position > 0f) ? position : 0;
    }

    static float MidiNoteToTextureVerticalPosition(Boolean useRightHandRange, Int32 midiNote, Int32 textureHeight, Range<Int32> leftHandRange, Range<Int32> rightHandRange)
    {
        Range<Int32> aeRange = useRightHandRange ? rightHandRange : leftHandRange;
        // Fraction of the hand's inclusive range, e.g. note 54 in 48..59 gives 6/12 = 0.5.
        Single fraction = (midiNote - aeRange.LowerBound) / (float)(aeRange.UpperBound - aeRange.LowerBound + 1);

        // With both ranges set, the left hand uses the lower half and the right hand the upper
        // half.
        Boolean isLeftAndRightHandVisible = rightHandRange != null && leftHandRange != null;

        if (isLeftAndRightHandVisible)
        {
            textureHeight = textureHeight / 2;
        }

        // Continuing the example with a 24-row texture: half height 12, floor(12 * 0.5) = 6, and
        // the right hand adds 12 to give row 18.
        var position = Mathf.FloorToInt(textureHeight * fraction);

        if (isLeftAndRightHandVisible && useRightHandRange)
        {
            position = position + textureHeight;
        }

        return position;
    }

    static double TimeToPixelPosition(TimeSpan time, TimeRange playbackRange, Int32 textureWidth)
    {
        // A fraction of the playback range scaled to the texture width, e.g. 0.25 of a 512-wide
        // texture is column 128.
        return playbackRange.PositionToFractionOfRange(time) * textureWidth;
    }

    static Color GetStringColor(ExerciseEvent ev, Int32 stringIndex)
    {
        // A named text event takes the chord's color on every string it marks.
        if (ev.Type == ExerciseEventType.TextEvent && !string.IsNullOrEmpty(ev.Name))
        {
            return ColorHandler.GetChordPitchColor(ev.Name);
        }

        var actions = FretsAndActions.GetActions(ev);
        // Muted strings take the X color before finger colors are considered.
        if (actions[stringIndex] == Action.MUTE)
        {
            return ColorHandler.XChordBlockColor;
        }

        ReadonlyArray<sbyte> fingers = ev.Fingers;
        return ColorHandler.GetStringColor(fingers[stringIndex]);
    }

    static Color GetPianoColor(ExerciseEvent ev, Int32 stringIndex)
    {
        ReadonlyArray<sbyte> fingers = ev.Fingers;
        // Fingers 5 and up mark the right hand (see GetMidiNoteVerticalTexturePosition); modulo 5
        // lets both hands share five colors, e.g. finger 7 uses color 2.
        return ColorHandler.GetSuccessColorCheckStringColor((sbyte)(fingers[stringIndex] % 5));
    }

    static Texture2D CreateMarkersTexture(Int32 height, Int32 width = 512)
    {
        // Point filtering keeps each pixel a hard-edged block when stretched, clamping stops edge
        // pixels from wrapping, and no mipmaps are made.
        Texture2D texture2D = new Texture2D(width, height, TextureFormat.ARGB32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        return texture2D;
    }

    static Texture2D ClearTexture(Texture2D texture, Color color)
    {
        return FillRectangle(texture, new Rect(0f, 0f, (float)texture.width, (float)texture.height), color, 0f);
    }

    static Texture2D FillRectangle(Texture2D texture, Rect rect, Color color, float alphaStep = 0f)
    {
        // The action from Prepare runs once per pixel, column by column, so in a one-row bar any
        // alpha step changes the color once per column.
        ForPixelsInRectangle(rect, fillAction.Prepare(texture, color, alphaStep));
        return texture;
    }

    /// <summary>
    /// Bundles the color rule, the row rule and the fade flag chosen for the current instrument.
    /// </summary>
    class MarkersDrawing
    {
        public readonly Func<ExerciseEvent, int, Color> ColorForString;
        public readonly Func<ExerciseSong, ExerciseEvent, int, float> VerticalPositionForString;
        public readonly bool FadeOutEnd;

        public MarkersDrawing(Func<ExerciseEvent, int, Color> colorForString, Func<ExerciseSong, ExerciseEvent, int, float> verticalPositionForString, bool fadeOutEnd = false)
        {
            ColorForString = colorForString;
            VerticalPositionForString = verticalPositionForString;
            FadeOutEnd = fadeOutEnd;
        }
    }

    class FillActionClass
    {
        float alphaStep;
        /// <summary>
        /// Color is a struct held by value here, so the per-pixel alpha change lasts only for this
        /// fill and restarts at the next Prepare.
        /// </summary>
        Color color;
        Texture2D texture;
        /// <summary>
        /// Created once so that every fill reuses the same delegate instead of allocating a new
        /// one.
        /// </summary>
        readonly Action<int, int> fillPixelAction;
        public FillActionClass()
        {
            fillPixelAction = FillPixel;
        }

        public Action<int, int> Prepare(Texture2D texture, Color color, float alphaStep)
        {
            this.texture = texture;
            this.color = color;
            this.alphaStep = alphaStep;
            return fillPixelAction;
        }
        void FillPixel(Int32 x, Int32 y)
        {
            texture.SetPixel(x, y, color);
            // Alpha changes after each written pixel, so the first pixel keeps the starting alpha.
            color.a += alphaStep;
        }
    }

    static Texture2D DrawVerticalLines(Texture2D texture, IList<float> positions, Color color)
    {
        Int32 width = texture.width;
        for (Int32 i = 0; i < positions.Count; i++)
        {
            // Positions are 0..1 fractions; each becomes a one-pixel-wide line over the full
            // height.
            var pos = new Rect(positions[i] * width, 0f, 1f, (float)texture.height);
            FillRectangle(texture, pos, color);
        }
        return texture;
    }

    static void ForPixelsInRectangle(Rect rect, Action<Int32, Int32> pixelAction)
    {
        // Bounds are truncated to integers, and xMax and yMax are exclusive.
        Int32 xMax = (Int32)rect.xMax;
        Int32 yMax = (Int32)rect.yMax;
        // X is the outer loop, so in one-row bars pixels run left to right and any fade follows
        // time.
        for (Int32 i = (Int32)rect.xMin; i < xMax; i++)
        {
            for (Int32 j = (Int32)rect.yMin; j < yMax; j++)
            {
                pixelAction(i, j);
            }
        }
    }

    float GetStringVerticalTexturePosition(ExerciseSong song, ExerciseEvent ev, Int32 stringIndex)
    {
        return StringIndexToTextureVerticalPosition(stringIndex, this.markersTexture.height);
    }

    float GetMidiNoteVerticalTexturePosition(ExerciseSong song, ExerciseEvent ev, Int32 stringIndex)
    {
        var fingers = ev.Fingers;
        // Fingers 0 to 4 count as left hand, 5 and up as right hand.
        var useRightHandRange = fingers[stringIndex] >= 5;
        var openStringMidiNotes = song.GetWelEvaluator().GetOpenStringMidiNotes();
        var frets = FretsAndActions.GetFrets(ev);
        // Pitch is the open-string note plus the fret, so piano events are laid out like strings
        // with fret offsets.
        var midiPitch = openStringMidiNotes[stringIndex] + frets[stringIndex];

        return MidiNoteToTextureVerticalPosition(useRightHandRange, midiPitch, this.markersTexture.height, this.leftHandMidiNoteRange, this.rightHandMidiNoteRange);
    }
}
