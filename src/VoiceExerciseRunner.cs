/*
 * Connects an evaluator to a client. The constructor forwards the evaluator's state updates and
 * per-event results to the client. Other methods toggle pausing or set up detection of a single
 * MIDI note. Dispose ends the forwarding and clears the evaluator's buffered note and active
 * events.
 */
using System;
using UniRx;
using MusicScore;

public class VoiceExerciseRunner : IDisposable
{
	public interface IClient
	{
		void HandleVoiceEvaluationUpdate(Drasaren.WelEvaluator.VoiceEvaluationState voiceEvaluationState);
		void HandleEventEvaluated(Drasaren.WelEvaluator.EventSuccessAndTiming eventSuccessAndTiming);
	}

	private readonly Drasaren.WelEvaluator.WelEvaluator _welEvaluator;
	private readonly IClient _client;
	private readonly CompositeDisposable _disposables = new CompositeDisposable();
	
	public VoiceExerciseRunner(Drasaren.WelEvaluator.WelEvaluator welEvaluator, IClient client)
	{
		_welEvaluator = welEvaluator;
		_client = client;
		
		_disposables.Add(_welEvaluator.voiceEvaluationStateUpdated.Subscribe(client.HandleVoiceEvaluationUpdate));
		_disposables.Add(_welEvaluator.eventEvaluated.Subscribe(client.HandleEventEvaluated));
	}

	public void PauseEvaluating()
	{
		_welEvaluator.PauseEvaluation = true;
	}

	public void ResumeEvaluating()
	{
		_welEvaluator.PauseEvaluation = false;
	}

	public void SetupMidiNodeToDetect(int midiNote, float tolerance)
	{
		// The evaluation state is swapped while paused: active events are cleared, one note is
		// buffered, and its returned index becomes the only active event. Evaluation and the MIDI
		// buffer are then reset before resuming.
		_welEvaluator.PauseEvaluation = true;
		_welEvaluator.setActiveEventsForEvaluation(null);
		var notes = new System.Collections.Generic.List<int>();
		var note = SingleNoteEvent.Create(midiNote, _welEvaluator.CurrentLatencyCompensation, 0f, tolerance);
		var notei = (_welEvaluator.BufferSingleMidiNote(note.ToExerciseEvent(null), -1, -1));
		notes.Add(notei);
		_welEvaluator.setActiveEventsForEvaluation(notes.ToArray());
		_welEvaluator.ResetEvaluationAndTuning(null);
		_welEvaluator.ClearMidiBuffer();
		_welEvaluator.PauseEvaluation = false;
	}

	public void Dispose()
	{
		// Clear disposes both subscriptions. The evaluator is left unpaused with no active events.
		_disposables.Clear();
		_welEvaluator.ClearMidiBuffer();
		_welEvaluator.setActiveEventsForEvaluation(null);
		_welEvaluator.PauseEvaluation = false;
	}
}
