/*
 * Places lyric labels for voice notes, drawing them from a pool and tracking each active one in
 * lyricsList. ShowLyricsForEvent collects an event's lyric texts, sets each label's x against the
 * note edges, stores the labels in the event's ClientData keyed by this component, then re-applies
 * heights and pushes overlapping earlier labels left. RemoveCurrentlyShownLyric and ClearLyrics
 * return labels to the pool. TransposeCurrentlyShownLyrics re-applies heights with a new semitone
 * shift.
 */
using System.Collections.Generic;
using UnityEngine;
using MusicXMLUtils.Structure;
using Zenject;

public class VoiceLyrics : MonoBehaviour
{
    private const float LyricsXPosOffset = 0.25f;
    private const float LyricsZPosOffset = 1;
    private const float ZPosDiffThreshold = 2;
    private const float XPosMargin = 0.5f;

    private const float CharacterSize = 0.2f;

    [SerializeField] private VoiceLyric voiceLyric;
    [SerializeField] private RectTransform voiceLyricPoolParent;

    /// <summary>
    /// Z used for every label while lyricsOnOneLine is true.
    /// </summary>
    public float OneLinePositionZ;
    
    private Pool<VoiceLyric> pool;
    private List<VoiceLyric> lyricsList;

    private int exercisePitchShiftSemitones;
    private float exerciseCenterNote;

    private float halfNoteStepInCoordinates;
    /// <summary>
    /// Starts true, so UpdateVerticalPositions puts every label at OneLinePositionZ.
    /// </summary>
    private bool lyricsOnOneLine = true;

    public enum SyllabicType
    {
        Single, // <- Default
        Begin,
        Middle,
        End
    }

    [Inject]
    public void Initialize(EvaluationEventsState noteHelper)
    {
        exerciseCenterNote = noteHelper.GetCenterNoteBetweenMinAndMaxNotes();
    }

    private void Awake()
    {
        halfNoteStepInCoordinates = VoiceBlocks.HalfNoteStepInCoordinates;
        
        exercisePitchShiftSemitones = 0; 

        // Replaces the serialized parent with this object's own RectTransform, which becomes the
        // parent of new pooled labels.
        voiceLyricPoolParent = base.GetComponent<RectTransform>();
        
        // GetVoiceLyric is the factory the pool calls to create labels.
        pool = new Pool<VoiceLyric>(GetVoiceLyric, 5, 0);
        
        lyricsList = new List<VoiceLyric>();
    }

    public void Show(bool yes)
    {
        gameObject.SetActive(yes);
    }

    public void TransposeCurrentlyShownLyrics(int newShiftValue)
    {
        exercisePitchShiftSemitones = newShiftValue;

        UpdateVerticalPositions();
    }

    /// <summary>
    /// With lyricsOnOneLine false, each label's z is (MIDI + shift − centre) × step + 1. E.g. MIDI
    /// 67, shift 2 and centre 64 give 5 steps + 1.
    /// </summary>
    void UpdateVerticalPositions()
    {
        for (int i = 0; i < lyricsList.Count; i++)
        {
            VoiceLyric lyric = lyricsList[i];

            float verticalPosition = lyricsOnOneLine ? OneLinePositionZ : (lyric.MidiNote + exercisePitchShiftSemitones - exerciseCenterNote) * halfNoteStepInCoordinates + LyricsZPosOffset;

            lyric.SetPositionZ(verticalPosition);
        }
    }

    /// <summary>
    /// Exactly two texts: the first starts inside the note's left edge and the second ends inside
    /// its right edge. One text, or three or more, all start at the left edge. The labels are stored
    /// together in the event's ClientData with this component as key.
    /// </summary>
    public void ShowLyricsForEvent(ExerciseEvent exerciseEvent, int midiNote, float noteLeftSideXPos, float noteRightSideXPos)
    {
        List<string> eventLyrics = GetEventLyrics(exerciseEvent);

        if (eventLyrics == null) { return; }

        // True for two or more texts; only exactly two split between the note edges.
        bool twoGivenLyrics = eventLyrics.Count > 1;

        List<VoiceLyric> shownLyrics = new List<VoiceLyric>();

        for (int i = 0; i < eventLyrics.Count; i++)
        {
            VoiceLyric lyric = SpawnLyricFromPool();

            lyric.MidiNote = midiNote;

            lyric.SetCharacterSize(CharacterSize);

            lyric.SetText(eventLyrics[i]);

            float xPos;

            if (twoGivenLyrics)
            {
                if (eventLyrics.Count == 2)
                {
                    // E.g. edges at 10 and 14 with a second label 1.5 wide put the first at 10.25
                    // and the second at 12.25.
                    xPos = i == 0 ? noteLeftSideXPos + LyricsXPosOffset : noteRightSideXPos - lyric.GetWidth() - LyricsXPosOffset;
                }
                else
                {
                    xPos = noteLeftSideXPos + LyricsXPosOffset;
                }
            }
            else
            {
                xPos = noteLeftSideXPos + LyricsXPosOffset;
            }

            lyric.SetPositionX(xPos);

            shownLyrics.Add(lyric);
        }

        // An event with no lyric texts stores nothing in ClientData.
        if (shownLyrics.Count > 0)
        {
            exerciseEvent.ClientData.Set(this, shownLyrics, false);
        }

        UpdateVerticalPositions();

        CheckAndFixOverlap();
    }

    /// <summary>
    /// Returns null only when the event has no Notes list; otherwise returns every non-null lyric
    /// text, in note order and then lyric order, which may be an empty list.
    /// </summary>
    public static List<string> GetEventLyrics(ExerciseEvent exerciseEvent)
    {
        IList<MusicScore.Note> notes = exerciseEvent.Notes;

        if (notes == null) { return null; }

        List<string> lyrics = new List<string>();

        for (int i = 0; i < notes.Count; i++)
        {
            if (notes[i].Lyrics != null)
            {
                for (int j = 0; j < notes[i].Lyrics.Length; j++)
                {
                    if (notes[i].Lyrics[j].Text != null)
                    {
                        string lyric = notes[i].Lyrics[j].Text;

                        lyrics.Add(lyric);
                    }
                }
            }
        }

        return lyrics;
    }

    /// <summary>
    /// The last recognised syllabic value across all notes and lyrics wins. Unrecognised strings
    /// keep the previous value, and Single is returned when none is found.
    /// </summary>
    public static SyllabicType GetSyllabic(ExerciseEvent exerciseEvent)
    {
        SyllabicType syllabic = SyllabicType.Single;

        IList<MusicScore.Note> notes = exerciseEvent.Notes;

        if (notes == null || notes.Count == 0) { return syllabic; }

        for (int i = 0; i < notes.Count; i++)
        {
            MusicScore.Note note = notes[i];

            if (note.Lyrics != null)
            {
                for (int j = 0; j < note.Lyrics.Length; j++)
                {
                    if (note.Lyrics[j].Syllabic != null)
                    {
                        string syllabicString = note.Lyrics[j].Syllabic;

                        switch (syllabicString)
                        {
                            case "begin": syllabic = SyllabicType.Begin; break;

                            case "middle": syllabic = SyllabicType.Middle; break;

                            case "end": syllabic = SyllabicType.End; break;
                        }
                    }
                }
            }
        }

        return syllabic;
    }

    /// <summary>
    /// Only the labels stored in the event's ClientData go back to the pool.
    /// </summary>
    public void RemoveCurrentlyShownLyric(ExerciseEvent exerciseEvent)
    {
        List<VoiceLyric> lyricsToBeDestroyed = exerciseEvent.ClientData.Get<List<VoiceLyric>>(this);

        if (lyricsToBeDestroyed != null)
        {
            for (int i = 0; i < lyricsToBeDestroyed.Count; i++)
            {
                // ReturnLyricToPool also removes each label from lyricsList, so overlap checks no
                // longer see it.
                ReturnLyricToPool(lyricsToBeDestroyed[i]);
            }

            exerciseEvent.ClientData.Clear<List<VoiceLyric>>(this);
        }
    }

    /// <summary>
    /// Goes from the newest label to the oldest. Any earlier label that overlaps horizontally and
    /// lies within 1 unit of z moves left by the overlap plus XPosMargin. E.g. an earlier label
    /// spanning 10 to 12 and a newer one starting at 11.5 give an overlap of −0.5, so the earlier
    /// label moves by −1.
    /// </summary>
    void CheckAndFixOverlap()
    {
        for (int i = lyricsList.Count - 1; i > 0; i--)
        {
            VoiceLyric lyric = lyricsList[i];

            float leftX = lyric.transform.position.x;
            float rightX = leftX + lyric.GetWidth();

            float z = lyric.transform.position.z;

            for (int j = i - 1; j >= 0; j--)
            {
                VoiceLyric prevLyric = lyricsList[j];

                float prevZ = prevLyric.transform.position.z;
                float prevLeftX = prevLyric.transform.position.x;
                float prevWidth = prevLyric.GetWidth();
                float prevRightX = prevLeftX + prevWidth;

                // Same line y-coordinate //
                if (leftX < prevRightX && prevLeftX < rightX && Mathf.Abs(z - prevZ) < 1f)
                {
                    Vector3 lyricLocalPos = prevLyric.gameObject.transform.localPosition;

                    // Negative when the labels overlap, so adding it moves the earlier label left.
                    float overlap = leftX - prevRightX;

                    prevLyric.gameObject.transform.SetLocalPositionX(lyricLocalPos.x + overlap - XPosMargin);
                }
            }
        }
    }

    VoiceLyric GetVoiceLyric()
    {
        // New labels start inactive; SpawnLyricFromPool activates them.
        VoiceLyric poolable = voiceLyricPoolParent.InstantiateUGUI<VoiceLyric>(voiceLyric, false);
        poolable.gameObject.SetActive(false);
        return poolable;
    }

    VoiceLyric SpawnLyricFromPool()
    {
        VoiceLyric lyric = pool.Get();

        lyricsList.Add(lyric);

        // Clears any text left from an earlier use before the caller sets the new text.
        lyric.SetText(string.Empty);

        lyric.gameObject.SetActive(true);

        return lyric;
    }

    void ReturnLyricToPool(VoiceLyric lyric)
    {
        lyricsList.Remove(lyric);

        lyric.gameObject.SetActive(false);

        pool.Return(lyric);
    }

    /// <summary>
    /// Returns every active label and empties lyricsList; ClientData entries on events are not
    /// cleared here.
    /// </summary>
    public void ClearLyrics()
    {
        for (int i = 0; i < lyricsList.Count; i++)
        {
            lyricsList[i].gameObject.SetActive(false);
            pool.Return(lyricsList[i]);
        }
        lyricsList.Clear();
    }
}
