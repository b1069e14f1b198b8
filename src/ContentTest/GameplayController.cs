/*
 * Carries out playback commands for the content test. Tempo steps and one-bar seeks act on the
 * exercise audio track, while reload and returning to file selection are passed to MainController.
 */
using System;
using UnityEngine;
using UniRx;
using Zenject;

namespace ContentTest
{
	public class GameplayController : IGameplayController
	{
		private readonly ExerciseAudioTrack exerciseAudioTrack;
		private readonly IExerciseSong currentSong;
		private readonly MainController mainController;
		private readonly double defaultPlaybackSpeed;
		
		[Inject]
		public GameplayController(MainController MainController, ExerciseAudioTrack exerciseAudioTrack, IExerciseSong currentSong)
		{
			this.currentSong = currentSong;
			this.exerciseAudioTrack = exerciseAudioTrack;
			mainController = MainController;
			// Captured once here, so every tempo step is a tenth of the starting speed, not of the
			// current one.
			defaultPlaybackSpeed = exerciseAudioTrack.PlaybackSpeed;
		}

		public void Reload()
		{
			mainController.Reload();
		}

		public void ModifyTempo(bool increase)
		{
			// Example: with a default of 1.0 and a current speed of 1.2, an increase gives 1.2 +
			// 0.1 = 1.3.
			double playbackSpeedDelta = (increase ? 1 : -1) * defaultPlaybackSpeed * 0.1f;
			double playbackSpeed      = exerciseAudioTrack.PlaybackSpeed + playbackSpeedDelta;
			exerciseAudioTrack.SetPlaybackSpeed((float) playbackSpeed);
		}

		public void MoveOneBar(bool forward)
		{
			TimeSpan                    currentAudioTime = exerciseAudioTrack.CurrentPlaybackPosition;
			MusicScoreTimeGrid.MusicScoreTimeSyncPoint currentSyncPoint = currentSong.ExerciseData.TimeGrid.GetCurrentSyncPointAtAudioTime(currentAudioTime);
			// The bar length comes from the sync point in effect at the current audio time; for
			// example, 4 beats per measure at 2 beats per second gives a 2-second jump.
			double barTimeInSeconds = currentSyncPoint.beatsPerMeasure / currentSyncPoint.beatsPerSecond;
			TimeSpan                    deltaTime        = TimeSpan.FromSeconds((forward ? 1 : -1) * barTimeInSeconds);
			TimeSpan                    newAudioTime     = currentAudioTime + deltaTime;
			exerciseAudioTrack.SeekPlaybackPosition(newAudioTime, true, false);
		}

		public void GoBackToFileSelection()
		{
			mainController.GoBackToFileSelection();
		}
	}
}
