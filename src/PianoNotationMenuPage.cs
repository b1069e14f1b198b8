/*
 * A menu page where a piano player picks a notation style; the choice is returned through the
 * callback given to Show. An injected observable tracks whether input comes from MIDI. Without
 * MIDI, the computer keyboard page is shown first and the callback runs after it completes.
 */
using System;
using UniRx;
using UnityEngine;
using Zenject;

public class PianoNotationMenuPage : AnimatedMenuPage<PianoNotationMenuPage> {
	private Action<OnboardingState.PianoNotations> callback;
	private bool midiInput;

	[Inject]
	public void Initialize(UniRx.IObservable<UserInputType> inputObservable) {
		// Keeps the latest input type; AddTo(this) ties the subscription's lifetime to the page.
		inputObservable.Subscribe(type => {
			midiInput = type == UserInputType.MIDI;
		}).AddTo(this);
	}

	public static void Show(Action<OnboardingState.PianoNotations> callback) {
		CreateInstance();
		Instance.ShowInstance(callback);
	}

	private void ShowInstance(Action<OnboardingState.PianoNotations> callback) {
		Open();
		// The callback is stored only after Open, and the button handlers rely on it being set.
		this.callback = callback;
	}

	public static void Hide() {
		if(Instance == null) {
			return;
		}

		Instance.Close();
	}

	public void OnStandardNotationSelected() {
		OnButtonPressed(OnboardingState.PianoNotations.StandardNotation);
	}

	public void OnPrivarenNotationSelected() {
		OnButtonPressed(OnboardingState.PianoNotations.PrivarenNotation);
	}

	private void OnButtonPressed(OnboardingState.PianoNotations pianoNotation) {
		if(midiInput) {
			callback(pianoNotation);
		} else {
			ComputerKeyboardMenuPage.ShowAsync(false).Subscribe(unit => callback(pianoNotation));
		}
	}

	public override void OnBackPressed() {
		base.OnBackPressed();
		// Going back reports Unknown so the caller can tell that no notation was chosen.
		callback(OnboardingState.PianoNotations.Unknown);
	}
}
