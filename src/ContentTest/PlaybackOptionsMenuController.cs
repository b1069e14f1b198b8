/*
 * Maps keyboard shortcuts to playback commands for as long as this object lives. Up and Down
 * change tempo, Left and Right seek one bar, Space toggles pause, Escape returns to file
 * selection, and R with a modifier reloads. All subscriptions share one CompositeDisposable, so
 * Dispose stops every shortcut at once.
 */
using System;
using Zenject;
using UniRx;

namespace ContentTest
{
	public class PlaybackOptionsMenuController : IDisposable
	{
		private readonly UniRx.CompositeDisposable editorPlaybackSpeedInputDisposables;

		[Inject]
		public PlaybackOptionsMenuController(ITogglePause playbackControl, IGameplayController gameplayController, IInputManager inputManager)
		{
			editorPlaybackSpeedInputDisposables = new UniRx.CompositeDisposable();
			inputManager.KeyDown(UnityEngine.KeyCode.UpArrow)        .Subscribe(_ => gameplayController.ModifyTempo(true )).AddTo(editorPlaybackSpeedInputDisposables);
			inputManager.KeyDown(UnityEngine.KeyCode.DownArrow)      .Subscribe(_ => gameplayController.ModifyTempo(false)).AddTo(editorPlaybackSpeedInputDisposables);
			inputManager.KeyDown(UnityEngine.KeyCode.LeftArrow)      .Subscribe(_ => gameplayController.MoveOneBar(false) ).AddTo(editorPlaybackSpeedInputDisposables);
			inputManager.KeyDown(UnityEngine.KeyCode.RightArrow)     .Subscribe(_ => gameplayController.MoveOneBar(true)  ).AddTo(editorPlaybackSpeedInputDisposables);
			inputManager.KeyDown(UnityEngine.KeyCode.Space)          .Subscribe(_ => playbackControl.TogglePause(true)    ).AddTo(editorPlaybackSpeedInputDisposables);
			inputManager.KeyDown(UnityEngine.KeyCode.Escape)         .Subscribe(_ => gameplayController.GoBackToFileSelection()).AddTo(editorPlaybackSpeedInputDisposables);
			// In the editor reload needs Ctrl or Cmd with R, elsewhere Alt with R. One modifier is
			// always passed, which satisfies the non-empty check in IsKeyCombinationHeld.
			inputManager.CombinationDown(UnityEngine.KeyCode.R, PlatformDefines.Editor ? KeyModifier.CtrlOrCmd : KeyModifier.Alt)
			            .Subscribe(_ => gameplayController.Reload()          ).AddTo(editorPlaybackSpeedInputDisposables);
		}

		public void Dispose()
		{
			editorPlaybackSpeedInputDisposables.Dispose();
		}
	}
}
