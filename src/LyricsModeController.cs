/*
 * Holds the lyrics display mode, toggling between Karaoke and Off and broadcasting each change
 * through a static stream shared by all instances. Once Initialize has run, each gameplay entry
 * resets the mode to Karaoke and republishes it, and Dispose ends that subscription.
 */
using UnityEngine;
using UniRx;
using Zenject;
using MusicRepresentations;
using MusicScore;
using System;

public class LyricsModeController : ILyricsModeSwitcher, IDisposable, IInitializable
{
	private static readonly Subject<LyricsMode> lyricsModeSwitched = new Subject<LyricsMode>();
	public static readonly UniRx.IObservable<LyricsMode> LyricsModeSwitched = lyricsModeSwitched;

	private LyricsMode currentMode = LyricsMode.Karaoke;
	private readonly UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();

	public LyricsMode CurrentMode { get => currentMode; }

	public void Initialize()
	{
		MainGameplayController.MainGameplayEntered.Subscribe(OnMainGameplayEntered).AddTo(disposables);
	}

	public void Dispose()
	{
		disposables.Dispose();
	}

	public void SwitchMode()
	{
		LyricsMode newValue = currentMode == LyricsMode.Karaoke ? LyricsMode.Off : LyricsMode.Karaoke;
		currentMode = newValue;
		lyricsModeSwitched.OnNext(newValue);
	}

	public void ShowLyrics()
	{
		// Voice players get the voice lyrics page, and every other instrument gets the 2D one.
		if (ProfileManager.CurrentInstrument == Instrument.Voice)
		{
			VoiceLyricsMenuPage.Show();
		}
		else
		{
			Lyrics2DMenuPage.Show();
		}
	}

	private void Reset()
	{
		currentMode = LyricsMode.Karaoke;
		lyricsModeSwitched.OnNext(currentMode);
	}

	private void OnMainGameplayEntered(Unit unit)
	{
		Reset();
	}
}
