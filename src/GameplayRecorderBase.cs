using System;
using UniRx;
using UnityEngine;
using Privaren.Extensions;

/// <summary>
/// Simple implementation for base functions that are the same for all platforms.
/// </summary>
public abstract class GameplayRecorderBase : MonoBehaviour, IRecordingService
{
	private IDisposable waitingForSongEndScreenToEnd;

	public abstract string VideoURL { get; }
    public abstract bool ShouldDisplayEndRecordingPopup { get; }

	public ReactiveProperty<GameplayRecorderStatus> Status { get { return this.status; } }
	public Subject<string> OnRecordingDidFail { get { return onRecordingDidFail; } }

	private readonly ReactiveProperty<GameplayRecorderStatus> status = new ReactiveProperty<GameplayRecorderStatus>(GameplayRecorderStatus.Idle);
	private readonly UniRx.Subject<string> onRecordingDidFail = new UniRx.Subject<string>();

	public virtual bool CanRecord { get { return (bool)VariableDeclarations.Retention.GameplayRecording; } }
	public bool ShouldDisplayRecordingInstructions { get; private set; }

	public GameplayRecordingSession Session { get; private set; }

	/// <summary>
	/// Determines whether recording option should be displayed on the given song
	/// </summary>
    public bool ShouldDisplayRecordOptionForSong(Song song)
    {
		// Recording is offered only for unlicensed songs on plucked-string instruments, and only
		// when the platform can record.
		return CanRecord && song != null 
			&& !song.SongMeta.IsLicensed
			&& SongDataManager.IsUserAllowedToPlaySong(song) // Recording option is not displayed on songs pending to be unlocked.
			&& song.Instrument.IsPluckedStringInstrument();
	}

	public abstract void StopRecording(bool endResultPopupSeen);

	public virtual void StartRecording(bool shouldDisplayFirstTimeInstructions, GameplayRecordingSession session)
	{
		ShouldDisplayRecordingInstructions = false;
		Session = session;
	}

	/// <summary>
	/// Called when we consider a gameplay recording session to be done, 
	/// so we can clear the session instance (doesn't really do anything 
    /// besides cleanup for now, but could potentially do more).
	/// </summary>
    public virtual void FinishSession()
    {
        Session = null;
    }

	protected virtual void Awake ()
	{	
		ShouldDisplayRecordingInstructions = true;

		// When exiting from Main gameplay, stop recording if recording is still ongoing after
		// waiting for the song end screen to show itself
		MainGameplayController.MainGameplayExited.Subscribe (_ => OnExitMainGameplay ()).AddTo (this);
		// Status changes drive the session logging, so a session must be set before the status
		// moves to Recording.
		status.Subscribe (HandleStatusChange).AddTo (this);

        onRecordingDidFail.Subscribe(HandleReceivedError).AddTo(this);
	}

	private void HandleStatusChange(GameplayRecorderStatus status)
	{
        // With no session, status changes are not logged and FinishSession is never called from
        // here.
        if (Session == null)
        {
            // Recording is started from the menu button before starting the song, so at that point
            // there is no session instance! In that case we are just going to ignore all status changes.
            return;
        }

		switch (status)
		{
			case GameplayRecorderStatus.Recording:
                Session.RecordStart();
				break;

			case GameplayRecorderStatus.Stopping:
                // The finish popup is shown only for a user-initiated stop; in that case the
                // session is kept at Finished, so something else must call FinishSession.
                if (ShouldDisplayEndRecordingPopup && Session.WasStoppedByUserInput)
                {
                    SimpleMenuPage<GameplayRecordingFinishMenuPage>.Show();
                }
                Session.RecordEnd();
				break;

            case GameplayRecorderStatus.Finished:
                // This is the inverse of the Stopping check, so the session is cleared here
                // exactly when no finish popup was shown.
                if (!ShouldDisplayEndRecordingPopup || !Session.WasStoppedByUserInput)
                {
                    FinishSession();
                }
                break;
		}
	}

    private void HandleReceivedError(string error)
    {
        if (string.IsNullOrEmpty(error))
        {
            return;
        }
        GenericErrorPopup.Show(error, null);
    }

	private void OnExitMainGameplay()
	{
        // Instructions become eligible again on every gameplay exit, even when nothing is being
        // recorded.
        ShouldDisplayRecordingInstructions = true;

        // If recording is not happening, do not need to do anything
        if (Status.Value != GameplayRecorderStatus.Recording)
        {
			return;
        }

		// If recording is happening, i.e. this listener was not disposed, then we will need
		// to stop recording when user exits song
		if (this.waitingForSongEndScreenToEnd != null)
			this.waitingForSongEndScreenToEnd.Dispose ();

		// The wait fires on the first false after subscribing, meaning the end screen closed or is
		// not showing in Outcome mode. Any earlier wait is disposed first so only one can stop
		// recording.
		this.waitingForSongEndScreenToEnd = TryWaitForSongEndScreenToStopRecording ()
            .WhereFalse()
            .Take (1)
            .Subscribe (_ =>
            {
				// Only if we're still recording, let's stop recording
				if (Status.Value == GameplayRecorderStatus.Recording)
				{
                    // Marking the stop as automatic means Stopping skips the finish popup and
                    // Finished clears the session.
                    if (Session != null)
                        Session.WasStoppedByUserInput = false;
					StopRecording (true);
				}
			}).AddTo (this);

	}

	private static IObservable<bool> TryWaitForSongEndScreenToStopRecording()
	{
        // Return visibility of the SongOverviewAndEndMenu if possible
        if (VariableDeclarations.Engagement.SongOverviewAndEndMenu.Value)
        {
            // In overview mode, the page counts as the end screen only while it is visible in
            // Outcome mode.
            return MenuPage<SongOverviewAndEndMenuPage>.Visible
                .Select(visible => visible && MenuPage<SongOverviewAndEndMenuPage>.Instance.Mode == SongOverviewAndEndMenuPage.DisplayMode.Outcome);
        }
        return MenuPage<SongEndMenuPage>.Visible;
    }
}
