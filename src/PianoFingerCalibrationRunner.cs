/*
 * Runs a piano calibration pass on a WelEvaluator. The constructor loads one alternative-mode
 * exercise per non-negative MIDI note and subscribes to single-note results. Each result either
 * retires a calibrated exercise or highlights a wrongly played key through the client. Dispose
 * unsubscribes and leaves alternative mode.
 */
using System.Collections.Generic;
using System.Linq;

using Drasaren.WelEvaluator;
using UniRx;


public class PianoFingerCalibrationRunner : System.IDisposable
{
    private readonly WelEvaluator m_WEval;
    private readonly IClient m_client;

    private readonly List<int> m_midiNotes;
    private readonly List<int> m_calibrableMidiNotes;
    private readonly List<int> m_notesNotCalibratedYet;

    private int? m_ongoingWrongFluke;
    private System.IDisposable m_noteEvaluatedSubscription;

    public PianoFingerCalibrationRunner(WelEvaluator welEvaluator, IEnumerable<int> midiNotes, IClient client)
    {
        m_WEval = welEvaluator;
        m_client = client;
        m_midiNotes = new List<int>(midiNotes);

        m_WEval.EnterAlternativeExercise();
        // Holds the event indices returned by LoadExercise, not MIDI notes; a -1 means a note
        // could not be loaded, and alternative mode is left before the exception is thrown.
        m_calibrableMidiNotes = m_midiNotes.Where(n => n >= 0).Select(n => m_WEval.LoadExercise(StaticExercise.CreateMidiOrPercussionNoteEventData(n, m_WEval.CurrentInstrument).GetEventData(null), -1, -1)).ToList();
        if (m_calibrableMidiNotes.Any(n => n == -1))
        {
            m_WEval.ExitAlternativeExercise();
            throw new System.ArgumentOutOfRangeException("midiNotes", "Some midi notes were out of range for piano finger calibration, skipping calibration!");
        }
        m_notesNotCalibratedYet = new List<int>(m_calibrableMidiNotes);
        m_WEval.ClearMidiBuffer();
        m_WEval.PauseEvaluation = false;
        m_WEval.SetEvaluatedStrings(m_notesNotCalibratedYet.ToArray());
        m_noteEvaluatedSubscription = m_WEval.singleNoteEvaluated.Subscribe(OnSingleNoteEvaluated);
    }

    /// <summary>
    /// Unsubscribes first, so results stop arriving before the evaluated strings are cleared and
    /// alternative mode is left.
    /// </summary>
    public void Dispose()
    {
        Disposable.SafeDispose(ref m_noteEvaluatedSubscription);
        m_WEval.SetEvaluatedStrings(null);
        m_WEval.ExitAlternativeExercise();
        m_WEval.ClearMidiBuffer();
    }

    private void OnSingleNoteEvaluated(PianoCalibrationEvaluationArgs args)
    {
        if (!args.Success && !args.ConfidentlyIncorrectNote)
            return;

        var midiNote = args.MidiNote;
        var loudestSingleNotePitchDeviationSemitones = args.LoudestSingleNotePitchDeviationSemitones;

        // Any earlier wrong-key highlight is cleared on every handled result, right or wrong.
        if (m_ongoingWrongFluke != null)
        {
            m_client.RemoveWrongKeyHighlighting(m_ongoingWrongFluke.Value);
            m_ongoingWrongFluke = null;
        }

        if (args.Success)
        {
            // Removes the event index by value, then narrows the evaluated set to the indices
            // still pending.
            m_notesNotCalibratedYet.Remove(args.evaluatorEventIndex);
            m_WEval.SetEvaluatedStrings(m_notesNotCalibratedYet.ToArray());
            m_client.NotePlayedCorrectly(midiNote);
        }
        else if(args.ConfidentlyIncorrectNote)
        {
            // Example: an expected 60 heard 2 semitones sharp gives 62; a key that is itself in
            // the calibration list is not highlighted.
            var wrongMidiNote = midiNote + loudestSingleNotePitchDeviationSemitones;
            if (m_midiNotes.Contains(wrongMidiNote))
            {
                m_ongoingWrongFluke = null;
            }
            else
            {
                m_client.HighlightWrongKey(wrongMidiNote);
                m_ongoingWrongFluke = wrongMidiNote;
            }
        }

        // Checked after every handled result, wrong-key results included.
        if (m_notesNotCalibratedYet.Count == 0)
        {
            m_client.CalibrationFinished();
        }
    }

    public interface IClient
    {
        void HighlightWrongKey(int midiNote);
        void RemoveWrongKeyHighlighting(int midiNote);
        void NotePlayedCorrectly(int midiNote);
        void CalibrationFinished();
    }

    public static readonly YLog Log = new YLog("PianoFingerCalibration", YLog.Level.Info);
}
