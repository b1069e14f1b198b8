/*
 * Draws a small horizontal overview of an exercise into a transparent texture: time runs along x,
 * and each string, piano note range or voice note range maps to a y band. RenderExercise and
 * RenderTabMarkers both size or reuse the shared markersTexture, clear it, draw yellow section
 * lines, fill one rectangle per note or chord, and upload the pixels with Apply. RenderExercise
 * also stores a MarkerDrawing, whose color and vertical-position delegates RenderSingleEvent
 * reuses later. The position helpers read markersTexture.height and NoteSpacing, so the texture
 * must be set up before any event is drawn.
 */
using System;
using System.Linq;
using UnityEngine;
using Privaren.Utilities;
using Zenject;
using Drasaren.WelEvaluator;

public class ExerciseEventMiniMarkers : MonoBehaviour
{
  /// <summary>
  /// Transparent black; ClearTexture fills the whole texture with it so earlier markers vanish
  /// before a redraw.
  /// </summary>
  private static readonly Color32 ClearColor = new Color32(0, 0, 0, 0);
  /// <summary>
  /// Texture width is this many times its height, so a 42-pixel-high texture is 1050 pixels wide.
  /// </summary>
  private const float AspectRatio = 25f;
  private const int VerticalLineWidth = 3;
  /// <summary>
  /// Pixel height of every note row and note rectangle; GetTemporalPosition also hard-codes a
  /// height of 5.
  /// </summary>
  private const int NoteHeight = 5;
  /// <summary>
  /// Gap between rows, rewritten by SetupRenderingTexture on each render: 4 for fewer than six
  /// rows, 2 otherwise.
  /// </summary>
  private int NoteSpacing;

  private Texture2D markersTexture;
  /// <summary>
  /// Per-instrument drawing strategy: a color for an event and note index, and a vertical pixel
  /// position for that index.
  /// </summary>
  private class MarkerDrawing {
  	public MarkerDrawing(Func<ExerciseEvent, int, Color> eventColor, Func<ExerciseData, ExerciseEvent, int, float> verticalPosition) {
  		EventColor = eventColor;
  		VerticalPositionForString = verticalPosition;
  	}
  	public MarkerDrawing(Func<ExerciseEvent, int, Color> eventColor, Func<ExerciseEvent, float> voiceNotePosition) {
  		EventColor = eventColor;
  		VerticalPositionForVoiceNote = voiceNotePosition;
  	}
  	public readonly Func<ExerciseEvent, int, Color> EventColor;
  	public readonly Func<ExerciseData, ExerciseEvent, int, float> VerticalPositionForString;
  	public readonly Func<ExerciseEvent, float> VerticalPositionForVoiceNote;
  }
  /// <summary>
  /// Set by RenderExercise and read by RenderSingleEvent, so RenderExercise must have run first.
  /// </summary>
  private MarkerDrawing markerDrawing;

  private Range<int> leftHandMidiNoteRange;
  private Range<int> rightHandMidiNoteRange;
  private Range<int> voiceNoteRange;

  /// <summary>
  /// Injected optionally, so it may be null; only the Voice branch of RenderExercise uses it, to
  /// find the MIDI range that voice notes are scaled into.
  /// </summary>
  private EvaluationEventsState voiceNoteHelper;

  [Inject]
  public void Initialize ([InjectOptional]  EvaluationEventsState helper) {
  	voiceNoteHelper = helper;
  }
  public void RenderExercise(ExerciseData exercise, TimeRange range)
  {
    // Number of horizontal bands; it fixes the texture height in SetupRenderingTexture.
    int rowCount;
    if (ProfileManager.CurrentInstrument == Instrument.Piano)
    {
      rowCount = 6;
      // Fills the left- and right-hand MIDI ranges that MidiNoteToTextureVerticalPosition scales
      // notes into.
      PianoKeysLighter.GetCurrentExerciseEventsMidiNoteRanges(LanleTor.Instance.GetExerciseSong(), out leftHandMidiNoteRange, out rightHandMidiNoteRange);
      markerDrawing = new MarkerDrawing(GetPianoColor, GetMidiNoteVerticalTexturePosition);
    }
    else if (ProfileManager.CurrentInstrument == Instrument.Voice)
    {
      rowCount = 6;
      voiceNoteHelper.FindExtremumMidiValues(out voiceNoteRange);
      markerDrawing = new MarkerDrawing(GetVoiceColor, GetVoiceNoteVerticalTexturePosition);
    }
    else
    {
      var tuningNotes = exercise.TuningNotes;
      // Only non-negative tuning notes count as rows, so a tuning of {40, 45, -1, 50} gives three
      // rows.
      rowCount = tuningNotes.Count(note => note >= 0);
      markerDrawing = new MarkerDrawing(GetStringColor, GetStringVerticalTexturePosition);
    }
    // Order matters: setup sets NoteSpacing and the texture size used by the position delegates,
    // clearing removes the previous drawing, section lines go under the events, and RefreshTexture
    // uploads the pixels.
    var texture = SetupRenderingTexture(rowCount);
    ClearTexture(texture);
    RenderSectionMarkers(exercise, range, texture);
    RenderAllExerciseEvents(exercise, range, markerDrawing, texture);
    RefreshTexture();
  }

  /// <summary>
  /// Draws one event over the current texture with a caller-chosen color and the vertical mapping
  /// stored by the last RenderExercise; it does not call Apply, so the change shows only after
  /// RefreshTexture.
  /// </summary>
  public void RenderSingleEvent(ExerciseData exercise, TimeRange range, ExerciseEvent exerciseEvent, Func<ExerciseEvent, int, Color> eventColor)
  {
    MarkExerciseEvent(exercise, range, exerciseEvent, markersTexture, eventColor, markerDrawing.VerticalPositionForString);
  }

  public void RenderTabMarkers(MusicScore.MusicScoreTab tab, MusicScoreTimeGrid timeGrid, TimeRange range)
  {
    Texture2D texture;
    {
      // One row per open string of the tab's tuning.
      var openStrings = tab.Tuning.OpenStringMidiNotes;
      texture = SetupRenderingTexture(openStrings.Length);
    }

    ClearTexture(texture);
    RenderTabMarkersToTexture(tab, timeGrid, range, texture);
    RefreshTexture();
  }

  public void RefreshTexture()
  {
    markersTexture.Apply(false);
  }

  /// <summary>
  /// Height is rowCount × (NoteHeight + NoteSpacing), held in the local named width: six rows give
  /// 6 × 7 = 42 pixels, four rows give 4 × 9 = 36. The texture is recreated only when its height
  /// changes; otherwise it is reused and ClearTexture wipes it.
  /// </summary>
  private Texture2D SetupRenderingTexture(int rowCount)
  {
    NoteSpacing = rowCount < 6 ? 4 : 2;
    var width = rowCount*(NoteHeight + NoteSpacing);
    if (markersTexture == null || markersTexture.height != width)
    {
      markersTexture = CreateMarkersTexture(width);
      SetTextureToRenderer(markersTexture);
    }
    return markersTexture;
  }

  /// <summary>
  /// Points the material of a UITexture component at the texture, or failing that the material of a
  /// UI Image on the same object.
  /// </summary>
  private void SetTextureToRenderer(Texture texture)
  {
    UITexture uiTexture = gameObject.GetComponent<UITexture>();
    if (uiTexture != null)
      uiTexture.material.mainTexture = texture;
    else
      gameObject.GetComponent<UnityEngine.UI.Image>().material.mainTexture = texture;
  }

  static private void RenderSectionMarkers(ExerciseData exercise, TimeRange range, Texture2D texture)
  {
    // With fewer than two parts there is no boundary to show.
    if(exercise.PartsInfo.Count < 2)
      return;

    // Each part's start becomes a fraction of the visible range, which DrawVerticalLines turns
    // into a pixel column.
    var positions = exercise.PartsInfo.Select(part => (float)range.PositionToFractionOfRange(part.Range.Start)).ToList();
    DrawVerticalLines(texture, positions, UnityEngine.Color.yellow);
  }

  private void RenderAllExerciseEvents(ExerciseData exercise, TimeRange range, MarkerDrawing drawing, Texture2D texture)
  {
    foreach(var exerciseEvent in exercise.EnumerateEvents())
      MarkExerciseEvent(exercise, range, exerciseEvent, texture, drawing.EventColor, drawing.VerticalPositionForString);
  }

  private void MarkExerciseEvent(ExerciseData exercise, TimeRange range, ExerciseEvent exerciseEvent, Texture2D texture,
    Func<ExerciseEvent, int, Color> eventColor, Func<ExerciseData, ExerciseEvent, int, float> verticalPosition)
  {
    // Meta events have no notes to draw.
    if(exerciseEvent.Type.IsMetaEvent())
      return;

    // The indexer gives each string's fret; a negative fret means the string is not played.
    var frets = (IFrets)exerciseEvent;
    if (exerciseEvent.ShouldDisplayAsChord())
    {
      // Finds the lowest and highest played string indexes; firstString stays -1 until a played
      // string is seen.
      int firstString = -1;
      int lastString = 0;
      for(int stringIndex = 0; stringIndex < exerciseEvent.StringCount; ++stringIndex)
      {
        if(frets[stringIndex] < 0)
          continue;
        lastString = stringIndex;
        if (firstString < 0)
          firstString = stringIndex;
      }
      var rect = GetTemporalPosition(exerciseEvent.Time.Start, exerciseEvent.Time.End, range, texture.width);
      float firstPosition = verticalPosition(exercise, exerciseEvent, firstString);
      float lastPosition = verticalPosition(exercise, exerciseEvent, lastString);
      if (PrivarenSettings.MirroredMode)
      {
        // Uses the mirrored string positions, as single notes do, so the bar's ends swap.
        int stringCount = ProfileManager.CurrentInstrument.GetStringCount();
        firstPosition = verticalPosition(exercise, exerciseEvent, stringCount - 1 - lastString);
        lastPosition = verticalPosition(exercise, exerciseEvent, stringCount - 1 - firstString);
      }
      // Higher string indexes sit lower in the texture, so the bar starts at lastString's row and
      // reaches firstString's row plus one note height. In a 42-pixel string texture, strings 1
      // and 4 give y = 8 and height = 29 − 8 + 5 = 26.
      rect.y = lastPosition;
      rect.height = firstPosition - lastPosition + NoteHeight;
      // The whole chord takes the color for index 0.
      FillRectangle(texture, rect, eventColor(exerciseEvent, 0), true);
    }
    else
    {
      for (int stringIndex = 0; stringIndex < exerciseEvent.StringCount; ++stringIndex)
      {
        if (frets[stringIndex] < 0)
          continue;
        // Each note ends at the event start plus its own duration, so notes within one event can
        // differ in length.
        var rect = GetTemporalPosition(exerciseEvent.Time.Start, exerciseEvent.Time.Start + exerciseEvent.DurationsPerNote[stringIndex], range, texture.width);
        //Reverse draw order if mirrored
        if (!PrivarenSettings.MirroredMode)
          rect.y = verticalPosition(exercise, exerciseEvent, stringIndex);
        else
          rect.y = verticalPosition(exercise, exerciseEvent, ProfileManager.CurrentInstrument.GetStringCount() - 1 - stringIndex);
        FillRectangle(texture, rect, eventColor(exerciseEvent, stringIndex), true);
      }
    }
  }

  private void RenderTabMarkersToTexture(MusicScore.MusicScoreTab tab, MusicScoreTimeGrid timeGrid, TimeRange range, Texture2D texture)
  {
    // Converts ticks to quarter-note beats: with 480 ticks per quarter, tick 960 is beat 2.
    var beatsPerTick = 1d / tab.TicksPerQuarter;

    // Lines mark measures carrying a rehearsal mark; the first such measure is skipped, so it gets
    // no line.
    var positions = tab.TabMeasures.Where(measure => !string.IsNullOrEmpty(measure.RehearsalMark)).Skip(1)
      .Select(measure => timeGrid.GetAudioTimeForRolledOutBeatTime(measure.MeasureStartTick*beatsPerTick))
      .Select(time => (float)range.PositionToFractionOfRange(time)).ToList();

    DrawVerticalLines(texture, positions, UnityEngine.Color.yellow);

    foreach (var tabEvent in tab.TabEvents)
    {
      var rect = GetTemporalPosition(timeGrid.GetAudioTimeForRolledOutBeatTime(tabEvent.OnsetTick * beatsPerTick),
        timeGrid.GetAudioTimeForRolledOutBeatTime(tabEvent.EndTick * beatsPerTick), range, texture.width);
      var tabFrets = tabEvent.Frets;

      // Events with harmony become one bar from the highest string index (lowest row) to the
      // lowest string index, colored by the chord's name; others get one success-colored block per
      // note.
      if (tabFrets.Harmony != null)
      {
        var color = KeyboardFingerColor.ChordColor(tabFrets.Harmony.GetDisplayString());
        float firstPosition = StringIndexToTextureVerticalPosition(tabFrets.GetMaximumStringIndex(), texture.height);
        float lastPosition = StringIndexToTextureVerticalPosition(tabFrets.GetMinimumStringIndex(), texture.height);
        rect.y = firstPosition;
        rect.height = lastPosition - firstPosition + NoteHeight;
        FillRectangle(texture, rect, color, true);
      }
      else
      {
        foreach (var note in tabFrets.Notes)
        {
          var color = KeyboardFingerColor.SuccessfullChordColor();
          rect.y = StringIndexToTextureVerticalPosition(note.StringAndFret.StringIndex, texture.height);
          FillRectangle(texture, rect, color, true);
        }
      }
    }
  }

  /// <summary>
  /// Returns a rectangle whose x is the start pixel and whose width reaches the end pixel, with y 0
  /// and height 5; callers set y afterwards. Times outside the range clamp to an edge, so an event
  /// wholly outside gets width 0 and FillRectangle skips it.
  /// </summary>
  private static Rect GetTemporalPosition(TimeSpan start, TimeSpan end, TimeRange range, int width)
  {
    float y = (float)TimeToPixelPosition(start, range, width);
    float height = (float)TimeToPixelPosition(end, range, width);

    return new Rect(y, 0, height - y, 5);
  }

  private float StringIndexToTextureVerticalPosition(int stringIndex, int textureHeight)
  {
    // Row 0 is at the top because texture y grows upward: with height 42 and spacing 2, index 0
    // gives 42 − 7 + 1 = 36 and index 5 gives 1. Half the spacing centers the note in its row, and
    // results below 0 are clamped.
    int position = textureHeight - (stringIndex + 1) * (NoteHeight + NoteSpacing) + NoteSpacing / 2;
    return Math.Max(position, 0);
  }

  private float MidiNoteToTextureVerticalPosition(bool rightHand, int midiNote)
  {
    // One row's height is held back so a note at the highest fraction still fits; 42 pixels with
    // spacing 2 leave 36.
    int availableHeight = markersTexture.height - (NoteHeight + NoteSpacing) + 1;
    var noteRange = rightHand ? rightHandMidiNoteRange : leftHandMidiNoteRange;
    // The divisor counts the range inclusively, so notes inside it give a fraction in [0, 1):
    // range 48–59 and note 53 give 5/12.
    float fraction = (((float)midiNote - noteRange.LowerBound) / (noteRange.UpperBound - noteRange.LowerBound + 1));
    // When both hands have ranges, each gets half the height and the right hand the upper half: 36
    // halves to 18, so note 53 maps to floor(18 × 5/12) = 7, or 25 for the right hand.
    bool bothHands = (rightHandMidiNoteRange != null && leftHandMidiNoteRange != null);
    if (bothHands)
      availableHeight /= 2;
    int position = Mathf.FloorToInt(availableHeight * fraction);
    if (bothHands && rightHand)
      position += availableHeight;
    return position;
  }
  private float VoiceNoteToTextureVerticalPosition(int midiNote)
  {
    int availableHeight = markersTexture.height - (NoteHeight + NoteSpacing) + 1;
    var noteRange = voiceNoteRange;
    float fraction = (((float)midiNote - noteRange.LowerBound) / (noteRange.UpperBound - noteRange.LowerBound + 1));
    int position = Mathf.FloorToInt(availableHeight * fraction);
    return position;
  }

  static private double TimeToPixelPosition(TimeSpan time, TimeRange range, int width)
  {
    // The fraction is clamped to [0, 1] before scaling, so any time maps inside the texture width.
    return Mathf.Clamp01((float)range.PositionToFractionOfRange(time)) * width;
  }

  private static Color GetStringColor(ExerciseEvent exerciseEvent, int stringIndex)
  {
    // Titled events take a color from their name rather than from fingering.
    if (exerciseEvent.Type == Drasaren.WelEvaluator.ExerciseEventType.TITLE && !string.IsNullOrEmpty(exerciseEvent.Name))
      return KeyboardFingerColor.ChordColor(exerciseEvent.Name);

    // Choked strings get their own color; other notes are colored by finger.
    var action = FretsAndActions.GetActions(exerciseEvent)[stringIndex];
    if (action == ActionType.Choke)
      return KeyboardFingerColor.XChordColor();

    return KeyboardFingerColor.FingeredPluckedStringNoteColor(exerciseEvent.Fingers[stringIndex]);
  }
  private static Color GetVoiceColor(ExerciseEvent exerciseEvent, int stringIndex)
  {
    // For voice, no strings nor fingering changes, so we can skip all of them since we don't touch the fingers table for it
    return KeyboardFingerColor.VoiceNoteColor();
  }

  private static Color GetPianoColor(ExerciseEvent exerciseEvent, int stringIndex)
  {
    // Finger values from 5 up are the right hand, so modulo 5 gives matching fingers of both hands
    // the same color: finger 7 uses color 2.
    return KeyboardFingerColor.FingeredPianoNoteColor((sbyte)(exerciseEvent.Fingers[stringIndex] % 5));
  }

  private static Texture2D CreateMarkersTexture(int height)
  {
    // Clamped wrapping stops bilinear sampling from pulling in pixels from the opposite edge.
    var texture = new Texture2D((int) (height*AspectRatio), height, TextureFormat.ARGB32, false);
    texture.filterMode = FilterMode.Bilinear;
    texture.wrapMode = TextureWrapMode.Clamp;
    return texture;
  }

  private static void ClearTexture(Texture2D texture)
  {
    FillRectangle(texture, new Rect(0, 0, texture.width, texture.height), ClearColor, false);
  }

  /// <summary>
  /// Edges are truncated to whole pixels before subtracting, so a rect from 10.7 to 13.2 becomes x
  /// = 10, width 3. A zero width returns early, so clamped or tiny events draw nothing.
  /// </summary>
  private static void FillRectangle(Texture2D texture, Rect rect, Color32 color, bool softenCorners)
  {
    int x = (int)rect.xMin;
    int y = (int)rect.yMin;
    int width = (int)rect.xMax - (int)rect.xMin;
    int height = (int)rect.yMax - (int)rect.yMin;

    if (width == 0)
      return;

    // Filled row by row, as SetPixels32 expects: index = row × width + column.
    Color32[] pixels = new Color32[width * height];

    for (int i = 0; i < pixels.Length; ++i)
      pixels[i] = color;

    // Corner pixels get a lower alpha to round the ends. Narrower blocks fade less so short notes
    // keep their shape: width 1 keeps alpha 225, while width 5 or more drops corners to 30.
    if (softenCorners)
    {
      if (width == 1)
        ColorCorners(pixels, width, new Color32(color.r, color.g, color.b, 225));
      else if (width == 2)
        ColorCorners(pixels, width, new Color32(color.r, color.g, color.b, 195));
      else if (width == 3)
      {
        ColorCorners(pixels, width, new Color32(color.r, color.g, color.b, 133));
        ColorSecondCorners(pixels, width, new Color32(color.r, color.g, color.b, 243));
      }
      else if (width == 4)
      {
        ColorCorners(pixels, width, new Color32(color.r, color.g, color.b, 73));
        ColorSecondCorners(pixels, width, new Color32(color.r, color.g, color.b, 230));
      }
      else if (width >= 5)
      {
        ColorCorners(pixels, width, new Color32(color.r, color.g, color.b, 30));
        ColorSecondCorners(pixels, width, new Color32(color.r, color.g, color.b, 186));
      }
    }

    texture.SetPixels32(x, y, width, height, pixels);
  }

  /// <summary>
  /// Sets the first and last pixels of the bottom and top rows; with width 1 these collapse to two
  /// pixels, hence the check.
  /// </summary>
  private static void ColorCorners(Color32[] pixels, int width, Color32 color)
  {
    pixels[0] = color;
    pixels[pixels.Length - 1] = color;
    if (width > 1)
    {
      pixels[width - 1] = color;
      pixels[pixels.Length - width] = color;
    }
  }

  /// <summary>
  /// Sets the pixels beside each corner, along its row and along its column.
  /// </summary>
  private static void ColorSecondCorners(Color32[] pixels, int width, Color32 color)
  {
    pixels[1] = color;
    pixels[width] = color;
    pixels[width * 2 - 1] = color;
    pixels[pixels.Length - 2 * width] = color;
    pixels[pixels.Length - width - 1] = color;
    pixels[pixels.Length - 2] = color;
    // For width 3, width − 2 is 1 and length − width + 1 is length − 2, both already set above, so
    // these two pixels are new only from width 4 on.
    if (width >= 4)
    {
      pixels[width - 2] = color;
      pixels[pixels.Length - width + 1] = color;
    }
  }

  private static void DrawVerticalLines(Texture2D texture, System.Collections.Generic.IList<float> positions, Color32 color)
  {
    var width = texture.width;

    for (int i = 0; i < positions.Count; ++i)
    {
      // The 3-pixel line ends just before the position pixel: at fraction 0.5 of a 1050-pixel
      // texture it covers columns 522 to 524. Lines near the left edge start at 0.
      var x = Mathf.Max((int)(positions[i] * width) - VerticalLineWidth, 0);
      Rect lineRect = new Rect(x, 0, VerticalLineWidth, texture.height);
      FillRectangle(texture, lineRect, color, false);
    }
  }

  private float GetStringVerticalTexturePosition(ExerciseData exercise, ExerciseEvent exerciseEvent, int stringIndex)
  {
    return StringIndexToTextureVerticalPosition(stringIndex, markersTexture.height);
  }
  private float GetMidiNoteVerticalTexturePosition(ExerciseData exercise, ExerciseEvent exerciseEvent, int stringIndex)
  {
    bool rightHand;
    // Finger values 0–4 are the left hand, 5 and above the right hand.
    rightHand = exerciseEvent.Fingers[stringIndex] >= 5;

    // The note is the row's tuning note plus the fret, so tuning 60 with fret 4 is MIDI 64.
    int midiNote = exercise.TuningNotes[stringIndex] + FretsAndActions.GetFrets(exerciseEvent)[stringIndex];
    return MidiNoteToTextureVerticalPosition(rightHand, midiNote);
  }
  private float GetVoiceNoteVerticalTexturePosition(ExerciseData exercise, ExerciseEvent exerciseEvent, int stringIndex)
  {
    // Same note derivation as for piano, scaled into the single voice range with no split by hand.
    int midiNote = exercise.TuningNotes[stringIndex] + FretsAndActions.GetFrets(exerciseEvent)[stringIndex];
    return VoiceNoteToTextureVerticalPosition(midiNote);
  }
}
