/*
 * Toggles exercise playback. It pauses when LanleTor reports playing or all pauses removed, and
 * plays otherwise.
 */
using UnityEngine.UI;
using LanleTor;
using Zenject;

namespace ContentTest
{
	public class PauseToggle : ITogglePause
	{
		private ExerciseAudioTrack exerciseAudioTrackPlayback;

		public PauseToggle(ExerciseAudioTrack exerciseAudioTrackPlayback)
		{
			this.exerciseAudioTrackPlayback = exerciseAudioTrackPlayback;
		}

		public void TogglePause(bool showOverlur)
		{
			// On each call, the track from the constructor is replaced by the one
			// LanleTorInstaller holds at that moment.
			exerciseAudioTrackPlayback = LanleTorInstaller.GetAudioTrack();

			if (LanleTorInstaller.IsPlaying() || LanleTorInstaller.AllPausesRemoved())
				exerciseAudioTrackPlayback.Pause(BackingTrackPlayer.PauseReason.Base);
			else
				exerciseAudioTrackPlayback.Play();
		}

		public void ShowPauseTrigger() {}
	}
}
