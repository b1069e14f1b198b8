/*
 * Runs a single-exercise mini game on top of a WelEvaluator. It loads one exercise from fret or
 * MIDI data, picks which strings the evaluator scores, and turns each evaluated string-level event
 * into either a success call or a level update on its client. For a plucked instrument whose
 * exercise is one open string, it also loads a muted exercise per other string and treats any of
 * them scoring at least the main level as a possible plucking mistake.
 */
using System;
using System.Linq;
using MusicRepresentations;
using Drasaren.WelEvaluator;
using UniRx;

public class MiniGameEvaluator : IDisposable
{
    private static readonly ActionType[] s_dummyActions = new ActionType[6];
    private static readonly TimeSpan s_oneSecondDuration = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Open-string pitches for LoadMidiData; they start at 36, are only ever lowered, all six
    /// together, and the lowering persists for later loads on this instance.
    /// </summary>
    private sbyte[] m_openStringList = { 36, 36, 36, 36, 36, 36 };

    private readonly WelEvaluator m_WEval;
    private readonly Instrument m_instrument;
    private readonly float m_difficultyThreshold;
    private readonly bool m_isPlucked;
    private readonly IClient m_client;
    private readonly CompositeDisposable m_disposables;

    private UserInputType m_userInputType;
    private bool m_open;
    private int? m_openSingleStringIndex;

    public MiniGameEvaluator(WelEvaluator welEvaluator, Instrument instrument, float difficultyThreshold, UniRx.IObservable<UserInputType> diffManagerDifficulty, IClient client)
    {
        m_disposables = new CompositeDisposable();

        m_WEval = welEvaluator;
        m_instrument = instrument;
        m_difficultyThreshold = difficultyThreshold;
        m_isPlucked = m_instrument.IsPluckedStringInstrument();
        m_client = client;
        // For TapOnce input the modifier is fixed at twice the threshold, which exceeds any
        // positive threshold; otherwise it follows TotalSuccess, switching to the newest inner
        // stream on each input change.
        var difficultyModifier = diffManagerDifficulty.Select(
            input => (input == UserInputType.TapOnce)
                ? Observable.Return(2 * difficultyThreshold)
                : m_WEval.TotalSuccess
        ).Switch();

        m_disposables.Add(diffManagerDifficulty.Subscribe(diff => m_userInputType = diff));
        // WithLatestFrom drops string-level events that arrive before the difficulty modifier has
        // produced any value.
        m_disposables.Add(m_WEval.ExerciseatedStringLevels.WithLatestFrom(difficultyModifier, UniRx.Tuple.Create)
            .Subscribe(t => OnEvaluationEvent(t.Item1, t.Item2)));
    }

    public void Dispose()
    {
        m_WEval.SetEvaluatedStrings(null);
        m_disposables.Clear();
    }

    public int[] LoadMidiData(sbyte[] midiData, string exerciseFilename)
    {
        if (m_instrument.IsTunable())
            throw new InvalidOperationException("LoadMidiData should not be used for tunable instruments");

        // Min throws if every entry is -1. Example: notes 40 and 33 give 33, below 36, so every
        // open string becomes 33 and 40 later becomes fret 7.
        var nextMinNote = midiData.Where(n => n != -1).Min();
        if (nextMinNote < m_openStringList[0])
        {
            m_openStringList.Fill(nextMinNote);
        }

        m_WEval.SetOpenStringMidiNotes(m_openStringList, -1);

        // Entries are converted in place by position, so midiData may hold at most six entries and
        // the caller's array is changed.
        for (int i = 0; i < midiData.Length; i++)
        {
            if (midiData[i] != -1)
                midiData[i] = (sbyte) Math.Max(-1, midiData[i] - m_openStringList[i]);
        }

        return LoadFretData(midiData, exerciseFilename);
    }

    public int[] LoadFretData(sbyte[] frets, string exerciseFilename)
    {
        // "X" in any letter case marks an open exercise, which turns off the plucking-mistake
        // check in OnEvaluationEvent.
        m_open = exerciseFilename.Equals("X", StringComparison.OrdinalIgnoreCase);

        m_WEval.clearExercise();

        m_WEval.LoadExercise(new StaticExercise
        {
            time = TimeRange.FromStartAndDuration(s_oneSecondDuration, s_oneSecondDuration),
            frets = frets,
            actions = s_dummyActions,
            Name = exerciseFilename
        }.GetEventData(null), -1, -1);

        var exercise = m_WEval.evaluatorEvents[0];
        m_openSingleStringIndex = null;
        if (m_isPlucked && exercise.pitchedStringCount == 1)
        {
            int activeString = exercise.getSingleNoteActiveStringId();
            if (frets[activeString] == 0)
                m_openSingleStringIndex = activeString;
        }

        // Only exercise 0 is scored unless a plucked instrument plays a single string at fret 0;
        // then every string is scored, six for guitar and four for any other instrument.
        if (!m_openSingleStringIndex.HasValue)
        {
            m_WEval.SetEvaluatedStrings(new int[1]);
            return new int[1];
        }
        else
        {
            int stringCount = m_instrument == Instrument.Guitar ? 6 : 4;
            LoadMutedStringExercises(stringCount);
            m_WEval.SetEvaluatedStrings(Enumerable.Range(0, stringCount).ToArray());
            return Enumerable.Range(0, stringCount).ToArray();
        }
    }

    private void LoadMutedStringExercises(int stringCount)
    {
        // Each extra exercise has only string i at fret 0 and the rest at -1, loaded in string
        // order after the main exercise.
        for (int i = 0; i < stringCount; i++)
        {
            if (i == m_openSingleStringIndex)
                continue;

            var frets = new sbyte[6];
            frets.Fill((sbyte)-1);
            frets[i] = 0;

            m_WEval.LoadExercise(new StaticExercise
            {
                time = TimeRange.FromStartAndDuration(s_oneSecondDuration, s_oneSecondDuration),
                frets = frets,
                actions = s_dummyActions,
                Name = i.ToString()
            }.GetEventData(null), -1, -1);
        }
    }

    private void OnEvaluationEvent(KeyedList<int, EvaluatedStringLevels> input, float difficultyModifier)
    {
        if (!m_client.ShouldEvaluate())
            return;

        var favorTotal = m_userInputType == UserInputType.TapOnce || difficultyModifier > m_difficultyThreshold;

        EvaluatedStringLevels totalLevels;
        if (!input.TryGetValue(0, out totalLevels))
        {
            return;
        }

        var possiblePluckingMistake = m_isPlucked && !m_open
                                      && DetermineMutedStrings(input, totalLevels);
        
        var correctTotal = favorTotal && !possiblePluckingMistake;
        // Success needs a correct total and all levels at or above 70; otherwise the client gets
        // the levels and the correctness flag.
        if (correctTotal && IsLevelsHighEnough(totalLevels))
        {
            m_client.OnSuccess();
        }
        else
        {
            m_client.UpdateStringLevels(totalLevels, correctTotal);
        }
    }

    // Determine if a muted string was played correctly accidentally because plucking
    // was too strong (too close to bridge)
    private bool DetermineMutedStrings(KeyedList<int, EvaluatedStringLevels> input, EvaluatedStringLevels totalLevels)
    {
        const int highE = 0;
        if (m_openSingleStringIndex.HasValue)
        {
            float totalLevel = totalLevels.TotalLevel;
            // Checks keys 1 to 5 and stops at the first missing one, so a four-string set checks 1
            // to 3. Any entry whose level reaches the total, such as 65 against 60, counts as a
            // mistake.
            for (int i = highE + 1; i < 6; i++)
            {
                EvaluatedStringLevels currentStringLevels;
                if (!input.TryGetValue(i, out currentStringLevels))
                    break;
                if (totalLevel <= currentStringLevels.Levels[currentStringLevels.SingleStringIndex.Value])
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool IsLevelsHighEnough(EvaluatedStringLevels stringLevels)
    {
        var exercise = m_WEval.evaluatorEvents[0];

        var fretsAndActions = exercise.FretsAndActions;
        for (var i = 0; i < 6; ++i)
        {
            // Every string the exercise uses, meaning its fret is not -1, needs a level of at
            // least 70, and so does the total; one string at 69 fails the check.
            if (((IFrets)fretsAndActions)[i] != -1 && stringLevels.Levels[i] < 70f)
                    return false;
        }
        return stringLevels.TotalLevel >= 70f;
    }


    public interface IClient
    {
        bool ShouldEvaluate();
        void OnSuccess();

        void UpdateStringLevels(EvaluatedStringLevels stringLevels, bool correctTotal);
    }
}
