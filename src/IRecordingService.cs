/*
 * A gameplay recording service that publishes its status as a ReactiveProperty and pushes failure
 * messages through a Subject. Flags say whether instructions, the end popup or a song's record
 * option should be shown. Calls start and stop recording and finish the session.
 */
using UniRx;

public interface IRecordingService
{
	ReactiveProperty<GameplayRecorderStatus> Status { get; }
	Subject<string> OnRecordingDidFail { get; }
	string VideoURL { get; }
	bool CanRecord { get; }
	bool ShouldDisplayRecordingInstructions { get; }
	bool ShouldDisplayEndRecordingPopup { get; }
	GameplayRecordingSession Session { get; }
	bool ShouldDisplayRecordOptionForSong(Song song);
	void StartRecording(bool enableYoutubeRecording, GameplayRecordingSession session);
	void StopRecording(bool demoModeContext); 
	void FinishSession();
}
